// Stand-in for the ViDi2 local runtime (ViDi2.Runtime, ViDi2.Runtime.Local, ViDi2.Local), written from
// the product's callers in RalveLix (ViDiTool builds the Control, loads workspaces from the job's files and
// runs their streams through ViDiWorker). No ViDi licence exists on these machines: the runtime refuses
// as an unlicensed one does, making a Control raises ViDi2.LicenseException, so no workspace is loaded
// and no stream runs.
using System.Collections.Generic;
using System.IO;
using System.Xml;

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
    /// The runtime: without a licence it cannot be made.
    /// </summary>
    public class Control : IControl
    {
        public Control(LibraryAccess access, ViDi2.Local.GpuMode gpuMode, List<int> gpus, bool debugLogging)
        {
            throw new LicenseException("No ViDi license found");
        }

        public List<IComputeDevice> ComputeDevices { get; }

        public IWorkspaceList Workspaces { get; }

        public XmlDocument LogMessages { get; }

        public void OptimizedGPUMemory(ulong bytes) { }

        public void GlobalConfig(string config) { }

        public void Dispose() { }
    }
}
