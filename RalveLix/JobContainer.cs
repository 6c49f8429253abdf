using Cognex.VisionPro.ToolBlock;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalveLix
{
    /// <summary>
    /// A job of one camera: its template's configuration, its tool blocks and the files it carries (a ViDi
    /// workspace, ...). A template whose configuration is not licensed gets no job.
    /// </summary>
    public class JobContainer
    {
        public JobContainer(CommonJobConfiguration jobConfiguration, CameraConfig camera)
        {
            if (!jobConfiguration.Licensed)
            {
                throw new InvalidOperationException($"The {jobConfiguration.TemplateName} template is not licensed");
            }
            JobConfiguration = jobConfiguration;
            jobConfiguration.JobContainer = this;
            Camera = camera;
        }

        public CommonJobConfiguration JobConfiguration { get; }
        public CameraConfig Camera { get; }
        public List<CogToolBlock> ToolBlocks { get; } = new List<CogToolBlock>();
        public List<AdditionalFileInfo> AdditionalFiles { get; } = new List<AdditionalFileInfo>();

        /// <summary>
        /// Copies the content of one of the job's files into stream; false when the file is gone.
        /// </summary>
        public bool GetAdditionalFileStream(AdditionalFileInfo info, Stream stream)
        {
            if (!File.Exists(info.FilePath))
            {
                return false;
            }
            using (var file = File.OpenRead(info.FilePath))
            {
                file.CopyTo(stream);
            }
            return true;
        }

        /// <summary>
        /// The job carries the file at filePath under the name fileNameInZip (replacing a file of that name).
        /// </summary>
        public AdditionalFileInfo AddOrUpdateFilePath(string fileNameInZip, string filePath)
        {
            var info = AdditionalFiles.FirstOrDefault(x => x.FileNameInZip == fileNameInZip);
            if (info == null)
            {
                AdditionalFiles.Add(info = new AdditionalFileInfo { FileNameInZip = fileNameInZip });
            }
            info.FilePath = filePath;
            return info;
        }

        public void DeleteFilePath(string fileNameInZip) => AdditionalFiles.RemoveAll(x => x.FileNameInZip == fileNameInZip);
    }

    /// <summary>
    /// A file a job carries: its name in the saved job and where its content is.
    /// </summary>
    public class AdditionalFileInfo
    {
        public string FileNameInZip { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// A camera of the program, by name.
    /// </summary>
    public class CameraConfig
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Every message is prefixed with the camera name, e.g. "Camera [Cam1] loading...".
        /// </summary>
        public string Format(string format, params object[] args) => string.Format("Camera [{0}] {1}", Name, string.Format(format, args));
    }
}
