using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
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
        public JobResult LastResult { get; private set; }

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, Formatting = Formatting.Indented };

        /// <summary>
        /// A new job of the template (licence checked, see the constructor) with an empty tool block (a ViDi job's
        /// pre-processing block, its post-processing slot left empty), then initialized.
        /// </summary>
        public static JobContainer Create(CommonJobConfiguration jobConfiguration, CameraConfig camera)
        {
            var job = new JobContainer(jobConfiguration, camera);
            job.ToolBlocks.Add(new CogToolBlock { Name = "ToolBlock" });
            if (jobConfiguration is ViDiJobConfiguration) job.ToolBlocks.Add(null);
            jobConfiguration.Initialize();
            return job;
        }

        /// <summary>
        /// Runs the job on an image, then its script; the result is kept as LastResult and saved to data storage.
        /// </summary>
        public JobResult Run(ICogImage image)
        {
            var result = new JobResult { CameraName = Camera.Name, JobName = JobConfiguration.JobName, TimeStamp = DateTime.Now };
            result.Images.Add(image);
            JobConfiguration.RunJob(result);
            JobConfiguration.Scripts.Run(result, this);
            LastResult = result;
            result.Save();
            return result;
        }

        /// <summary>
        /// Saves the job as a zip: its configuration as job.json, each tool block as ToolBlockN.vpp (CogSerializer;
        /// an empty entry for a slot left null) and its additional files under their names.
        /// </summary>
        public void Save(string path)
        {
            File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("job.json").Open()))
                {
                    writer.Write(JsonConvert.SerializeObject(JobConfiguration, typeof(CommonJobConfiguration), JsonSettings));
                }
                for (int i = 0; i < ToolBlocks.Count; i++)
                {
                    using (var stream = zip.CreateEntry($"ToolBlock{i}.vpp").Open())
                    {
                        if (ToolBlocks[i] != null) CogSerializer.SaveObjectToStream(ToolBlocks[i], stream);
                    }
                }
                foreach (var file in AdditionalFiles)
                {
                    using (var stream = zip.CreateEntry(file.FileNameInZip).Open())
                    {
                        GetAdditionalFileStream(file, stream);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a job saved by Save (refused when its template is not licensed); its additional files are
        /// unpacked into a folder of their own.
        /// </summary>
        public static JobContainer Open(string path, CameraConfig camera)
        {
            using (var zip = ZipFile.OpenRead(path))
            {
                string json = new StreamReader(zip.GetEntry("job.json").Open()).ReadToEnd();
                var job = new JobContainer(JsonConvert.DeserializeObject<CommonJobConfiguration>(json, JsonSettings), camera);
                string folder = Path.Combine(Path.GetTempPath(), "RalveLix", Guid.NewGuid().ToString());
                Directory.CreateDirectory(folder);
                foreach (var entry in zip.Entries.Where(e => e.Name != "job.json"))
                {
                    using (var stream = entry.Open())
                    {
                        if (entry.Name.StartsWith("ToolBlock") && entry.Name.EndsWith(".vpp"))
                        {
                            job.ToolBlocks.Add(entry.Length == 0 ? null : (CogToolBlock)CogSerializer.LoadObjectFromStream(stream));
                            continue;
                        }
                        string file = Path.Combine(folder, entry.Name);
                        using (var copy = File.Create(file)) stream.CopyTo(copy);
                        job.AddOrUpdateFilePath(entry.Name, file);
                    }
                }
                job.JobConfiguration.Initialize();
                return job;
            }
        }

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
    public interface ICameraConfig
    {
        string Name { get; }
    }

    public class CameraConfig : ICameraConfig
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The camera the job's images come from, and its mode.
        /// </summary>
        public FileCamera Device { get; } = new FileCamera();
        public CameraMode Mode { get => Device.Mode; set => Device.Mode = value; }

        /// <summary>
        /// Every message is prefixed with the camera name, e.g. "Camera [Cam1] loading...".
        /// </summary>
        public string Format(string format, params object[] args) => string.Format("Camera [{0}] {1}", Name, string.Format(format, args));
    }
}
