// Stand-in for VisionPro's Vision interop (CogCoreConverters) and its tools over Cognex.Vision:
// Cognex.VisionPro.ViDiEL (CogClassifyTool, CogSegmentTool) and Cognex.VisionPro.SmartLine
// (CogSmartLineTool), written from the product's callers in RalveLix (the Classify, Segment,
// SmartLine and EiSmartLine tool results and settings, TrevistaJobConfiguration). Each tool holds its
// Cognex.Vision tool as VisionInteropTool. These tools are sold behind VisionPro's Edge Learning and
// SmartLine licences, which these machines lack: every run ends in Error, the tool not being licensed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Cognex.Vision;
using Cognex.Vision.SmartLine;
using Cognex.Vision.ViDiEL;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro
{
    /// <summary>
    /// Converts shapes and images between VisionPro and Cognex.Vision (coordinates as they are).
    /// </summary>
    public static class CogCoreConverters
    {
        public static Vision.IImage MakeIImage(ICogImage image) => image == null ? null : new CogIImage(image);

        public static Rectangle MakeRectangle(CogRectangle r) =>
            r == null ? null : new Rectangle(r.X, r.Y, r.Width, r.Height);

        public static CogRectangle MakeCogRectangle(Rectangle r) =>
            r == null ? null : new CogRectangle { X = r.X, Y = r.Y, Width = r.Width, Height = r.Height };

        public static RectangleAffine MakeRectangleAffine(CogRectangleAffine r) => r == null ? null : new RectangleAffine
        {
            CenterX = r.CenterX, CenterY = r.CenterY, SideXLength = r.SideXLength, SideYLength = r.SideYLength, Rotation = r.Rotation, Skew = r.Skew
        };

        public static CogRectangleAffine MakeCogRectangleAffine(RectangleAffine r) => r == null ? null : new CogRectangleAffine
        {
            CenterX = r.CenterX, CenterY = r.CenterY, SideXLength = r.SideXLength, SideYLength = r.SideYLength, Rotation = r.Rotation, Skew = r.Skew
        };

        /// <summary>
        /// Rectangles, affine rectangles and line segments convert; other regions throw
        /// NotSupportedException.
        /// </summary>
        public static Shape MakeRegion(ICogRegion region) => region switch
        {
            null => null,
            CogRectangle r => MakeRectangle(r),
            CogRectangleAffine r => MakeRectangleAffine(r),
            CogLineSegment l => new LineSegment { StartX = l.StartX, StartY = l.StartY, EndX = l.EndX, EndY = l.EndY },
            _ => throw new NotSupportedException($"region {region.GetType()} cannot be converted")
        };

        public static ICogRegion MakeCogRegion(Shape shape) => shape switch
        {
            null => null,
            Rectangle r => MakeCogRectangle(r),
            RectangleAffine r => MakeCogRectangleAffine(r),
            LineSegment l => new CogLineSegment { StartX = l.StartX, StartY = l.StartY, EndX = l.EndX, EndY = l.EndY },
            _ => throw new NotSupportedException($"shape {shape.GetType()} cannot be converted")
        };
    }

    internal static class Unlicensed
    {
        /// <summary>
        /// Ends a licensed tool's run: Error, with the message that the tool is not licensed.
        /// </summary>
        public static CogToolResultConstants Run(CogToolBase tool, ref string message)
        {
            message = $"{tool.GetType().Name} is not licensed";
            return CogToolResultConstants.Error;
        }
    }
}

namespace Cognex.VisionPro.ViDiEL
{
    [Serializable]
    public class CogClassifyTool : CogImageToolBase
    {
        public CogClassifyTool() { }
        public CogClassifyTool(CogClassifyTool other)
        {
            Name = other.Name;
            InputImage = other.InputImage;
            VisionInteropTool = (ClassifyTool)CogSerializer.DeepCopyObject(other.VisionInteropTool);
        }
        protected CogClassifyTool(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ClassifyTool VisionInteropTool { get; private set; } = new ClassifyTool();

        protected override object Clone() => new CogClassifyTool(this);

        protected override CogToolResultConstants InternalRun(ref string message) => Unlicensed.Run(this, ref message);
    }

    [Serializable]
    public class CogSegmentTool : CogImageToolBase
    {
        public CogSegmentTool() { }
        public CogSegmentTool(CogSegmentTool other)
        {
            Name = other.Name;
            InputImage = other.InputImage;
            VisionInteropTool = (SegmentTool)CogSerializer.DeepCopyObject(other.VisionInteropTool);
        }
        protected CogSegmentTool(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public SegmentTool VisionInteropTool { get; set; } = new SegmentTool();

        public List<SegmentResult> Results => VisionInteropTool.Results;

        protected override object Clone() => new CogSegmentTool(this);

        protected override CogToolResultConstants InternalRun(ref string message) => Unlicensed.Run(this, ref message);
    }
}

namespace Cognex.VisionPro.SmartLine
{
    public class CogSmartLineSegmentResult
    {
        public string Class { get; set; }
    }

    public class CogSmartLineMaxResult
    {
        /// <summary>
        /// Always null here, whereas in VisionPro's SmartLine tool it gives the line segment that
        /// was found.
        /// </summary>
        public CogLineSegment GetLineSegment() => null;
    }

    public class CogSmartLineResult
    {
        public CogSmartLineSegmentResult SegmentResult { get; set; }
        public CogSmartLineMaxResult SmartLineMaxResult { get; set; }
    }

    [Serializable]
    public class CogSmartLineTool : CogImageToolBase
    {
        [NonSerialized] private List<CogSmartLineResult> results = new List<CogSmartLineResult>();

        public CogSmartLineTool() { }
        public CogSmartLineTool(CogSmartLineTool other)
        {
            Name = other.Name;
            InputImage = other.InputImage;
            VisionInteropTool = (SmartLineTool)CogSerializer.DeepCopyObject(other.VisionInteropTool);
        }
        protected CogSmartLineTool(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public SmartLineTool VisionInteropTool { get; private set; } = new SmartLineTool();

        /// <summary>
        /// This stays an empty list, since no run here ever fills it, whereas VisionPro's tool
        /// holds the results of its last run.
        /// </summary>
        public List<CogSmartLineResult> Results => results ??= new List<CogSmartLineResult>();

        protected override object Clone() => new CogSmartLineTool(this);

        protected override CogToolResultConstants InternalRun(ref string message) => Unlicensed.Run(this, ref message);
    }
}
