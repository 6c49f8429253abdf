// Stand-in for the ViDi2 local runtime (ViDi2.Runtime, ViDi2.Runtime.Local, ViDi2.Local), written from
// the product's callers in 012 (ViDiTool builds the Control, loads workspaces from the job's files and
// runs their streams through ViDiWorker).
//
// A workspace is an XML document this stand-in defines, for example:
//   <workspace name="Parts">                                   name optional
//     <stream name="default">
//       <tool name="Analyze" type="Red" threshold="0.5"/>      score = mean grey level (0..1)
//       <tool name="Classify" type="Green" tags="Dark,Bright"/> tags ordered dark to bright
//       <tool name="Locate" type="Blue" model="Part"/>         finds the bright pixels
//       <tool name="Read" type="BlueRead" text="AB12"/>        reads text over the bright pixels
//     </stream>
//   </workspace>
// Tools may nest (children run after their parent). Every tool looks at the whole image.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ViDi2.Local
{
    public enum GpuMode { Auto }
}

namespace ViDi2.Runtime
{
    public interface IWorkspace : ViDi2.IWorkspace
    {
    }

    public interface IWorkspaceList
    {
        /// <summary>
        /// Reads a workspace document from the stream; throws ViDi2.RuntimeException on a bad one.
        /// </summary>
        IWorkspace Add(string name, Stream stream);
        void Remove(string name);
        bool Contains(ViDi2.IWorkspace workspace);
    }

    public interface IRedTool : ITool
    {
    }

    public interface IGreenTool : ITool
    {
    }
}

namespace ViDi2.Runtime.Local
{
    public class LibraryAccess
    {
        public LibraryAccess(bool debug) { }
    }

    /// <summary>
    /// The runtime: one compute device (the CPU) and the loaded workspaces.
    /// </summary>
    public class Control : IControl
    {
        private readonly StringBuilder log = new StringBuilder();

        public Control(LibraryAccess access, ViDi2.Local.GpuMode gpuMode, List<int> gpus, bool debugLogging)
        {
            log.AppendLine("ViDi2 stand-in runtime started on 1 compute device (CPU)");
        }

        public List<IComputeDevice> ComputeDevices { get; } = new List<IComputeDevice> { new Device() };

        public IWorkspaceList Workspaces { get; } = new WorkspaceList();

        public XmlDocument LogMessages
        {
            get
            {
                var doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("log")).InnerText = log.ToString();
                return doc;
            }
        }

        public void OptimizedGPUMemory(ulong bytes) => log.AppendLine($"optimized GPU memory {bytes} bytes (no GPU)");

        public void GlobalConfig(string config) => log.AppendLine("global config " + config);

        public void Dispose() { }

        private class Device : IComputeDevice
        {
            public int Index => 0;
            public string Name => "CPU";
        }

        private class WorkspaceList : IWorkspaceList
        {
            private readonly Dictionary<string, Workspace> loaded = new Dictionary<string, Workspace>();

            public IWorkspace Add(string name, System.IO.Stream stream)
            {
                var ws = new Workspace(name, stream);
                loaded[name] = ws;
                return ws;
            }

            public void Remove(string name) => loaded.Remove(name);

            public bool Contains(ViDi2.IWorkspace workspace) => loaded.ContainsValue(workspace as Workspace);
        }
    }

    internal class Workspace : IWorkspace
    {
        public Workspace(string name, System.IO.Stream stream)
        {
            UniqueName = name;
            XElement root;
            try
            {
                root = XDocument.Load(stream).Root;
            }
            catch (XmlException ex)
            {
                throw new RuntimeException("not a workspace: " + ex.Message);
            }
            if (root?.Name != "workspace")
                throw new RuntimeException("not a workspace: the root element must be <workspace>");
            DisplayName = (string)root.Attribute("name") ?? name;
            Streams = root.Elements("stream").Select(s => (ViDi2.IStream)new LocalStream(s)).ToList();
        }

        public string UniqueName { get; }
        public string DisplayName { get; }
        public IList<ViDi2.IStream> Streams { get; }
    }

    internal class LocalStream : ViDi2.IStream
    {
        public LocalStream(XElement e)
        {
            Name = (string)e.Attribute("name") ?? "default";
            Tools = e.Elements("tool").Select(Tool.Parse).ToList();
        }

        public string Name { get; }
        public IList<ITool> Tools { get; }

        public ISample CreateSample() => new Sample(this);

        public ISample Process(IImage image, string parameters, List<int> gpus)
        {
            var sample = CreateSample();
            sample.AddImage(image);
            sample.Process(null, gpus);
            return sample;
        }
    }

    internal class Sample : ISample
    {
        private readonly LocalStream stream;
        private readonly List<IImage> images = new List<IImage>();

        public Sample(LocalStream stream) { this.stream = stream; }

        public IDictionary<string, IMarking> Markings { get; } = new Dictionary<string, IMarking>();

        public void AddImage(IImage image) => images.Add(image);

        public void Process(ITool tool, List<int> gpus)
        {
            if (images.Count == 0)
                throw new RuntimeException("the sample holds no image");
            var stats = images.Select(ImageStats.Of).ToList();
            foreach (Tool t in (tool == null ? stream.Tools : new[] { tool }).SelectMany(Tool.Flatten))
            {
                var marking = new Marking { ToolName = t.Name, ToolType = t.Type };
                foreach (var s in stats)
                    marking.Views.Add(t.Run(s, marking));
                Markings[t.Name] = marking;
            }
        }
    }

    internal class Marking : IMarking
    {
        public string ToolName { get; set; }
        public ToolType ToolType { get; set; }
        public IList<IView> Views { get; } = new List<IView>();
    }
}
