// Stand-in for the ViDi2 runtime's public interfaces (control, workspace, stream, tool, sample,
// marking and the red/green/blue views), written from the product's callers in RalveLix (ViDiTool,
// ViDiWorker, ViDiViDiBlue, TemplateViDi, ViDiTag, ViDi2Extensions, ViDiJobConfiguration).
using System.Collections.Generic;

namespace ViDi2
{
    public enum ToolType { Red, Green, Blue, BlueRead }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class NotInitializedException : Exception
    {
        public NotInitializedException(string message) : base(message) { }
    }

    public interface IComputeDevice
    {
        int Index { get; }
        string Name { get; }
    }

    public interface IControl : System.IDisposable
    {
        List<IComputeDevice> ComputeDevices { get; }
        /// <summary>
        /// What the runtime logged since it started, one message per line.
        /// </summary>
        System.Xml.XmlDocument LogMessages { get; }
    }

    public interface IWorkspace
    {
        string UniqueName { get; }
        /// <summary>
        /// The document's own name attribute, or the name it was loaded under.
        /// </summary>
        string DisplayName { get; }
        IList<IStream> Streams { get; }
    }

    public interface IStream
    {
        string Name { get; }
        /// <summary>
        /// The top-level tools; each may have children.
        /// </summary>
        IList<ITool> Tools { get; }
        ISample CreateSample();
        /// <summary>
        /// Runs every tool of the stream on one image.
        /// </summary>
        ISample Process(IImage image, string parameters, List<int> gpus);
    }

    public interface ITool
    {
        string Name { get; }
        ToolType Type { get; }
        IList<ITool> Children { get; }
    }

    public interface ISample
    {
        void AddImage(IImage image);
        /// <summary>
        /// Runs the given tool and its children, or every tool of the stream when tool is null,
        /// on all images added; fills Markings, keyed by tool name.
        /// </summary>
        void Process(ITool tool, List<int> gpus);
        IDictionary<string, IMarking> Markings { get; }
    }

    /// <summary>
    /// What one tool found in a sample: one view per image.
    /// </summary>
    public interface IMarking
    {
        string ToolName { get; }
        ToolType ToolType { get; }
        IList<IView> Views { get; }
    }

    public interface IView
    {
        IMarking Parent { get; }
        /// <summary>
        /// Maps view coordinates to image pixels.
        /// </summary>
        Matrix Pose { get; }
        Size Size { get; }
    }

    public interface IRegion
    {
        string Name { get; }
        double Score { get; }
        Point Center { get; }
        double Area { get; }
        double Perimeter { get; }
        IList<Point> Outer { get; }
    }

    public interface IScoreMap
    {
        string Name { get; }
        string Color { get; }
        double Scale { get; }
        IImage Data { get; }
    }

    public interface IRedView : IView
    {
        double Score { get; }
        /// <summary>
        /// A score below Lower is good, at or above Upper is bad.
        /// </summary>
        Interval Threshold { get; }
        IList<IRegion> Regions { get; }
        IList<IScoreMap> ScoreMaps { get; }
    }

    public interface ITag
    {
        string Name { get; }
        double Score { get; }
        string Color { get; }
    }

    public interface IGreenView : IView
    {
        ITag BestTag { get; }
        IList<ITag> Tags { get; }
    }

    public interface IFeature
    {
        string Name { get; }
        Point Position { get; }
        Size Size { get; }
        double Score { get; }
        double Angle { get; }
    }

    public interface IMatch
    {
        string ModelName { get; }
    }

    public interface INodeModelMatch : IMatch
    {
        double Score { get; }
        double Scale { get; }
        double Orientation { get; }
        double AspectRatio { get; }
        double Shear { get; }
        Matrix Pose { get; }
        IList<IFeature> Features { get; }
    }

    public interface ILayoutModelMatchRegion
    {
        string Name { get; }
        Point Origin { get; }
        Size Size { get; }
        IList<IFeature> Features { get; }
        int Occurrences { get; }
    }

    public interface ILayoutModelMatch : IMatch
    {
        IList<ILayoutModelMatchRegion> Regions { get; }
        IList<IFeature> Features { get; }
    }

    public interface IReadModelMatch : IMatch
    {
        string PrettifiedString { get; }
    }

    public interface IBlueView : IView
    {
        IList<IFeature> Features { get; }
        IList<IMatch> Matches { get; }
    }
}
