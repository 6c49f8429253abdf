using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace RalveLix
{
    /// <summary>
    /// Kinds of image saved with a job result: ACQ the acquired image, AFF the image with the result graphics.
    /// </summary>
    public enum FileType
    {
        ACQ,
        AFF
    }

    public enum SaveImageFormat
    {
        Bmp,
        Jpeg,
        Tiff
    }

    /// <summary>
    /// An image file named by a job result.
    /// </summary>
    public class ResultImageFile
    {
        [XmlAttribute]
        public FileType Type { get; set; }

        /// <summary>
        /// The file name, relative to the result file's folder.
        /// </summary>
        [XmlText]
        public string FileName { get; set; }
    }

    public static class DataStorage
    {
        /// <summary>
        /// The image files of one type that a result file names, with their full paths.
        /// </summary>
        public static List<FileInfo> GetImageNamesFromXml(FileInfo resultFile, FileType type)
        {
            var images = XDocument.Load(resultFile.FullName).Descendants("Image")
                .Where(x => (string)x.Attribute("Type") == type.ToString());
            return images.Select(x => new FileInfo(Path.Combine(resultFile.DirectoryName, x.Value))).ToList();
        }
    }
}

namespace RalveLix.Server
{
    /// <summary>
    /// The result of one run of a job, stored as XML beside its images under
    /// DataStorageDir\Camera\Images\Job\Date\Hour: the part the server reads. The inspection program's
    /// RalveLix.JobResult (in RalveLix.exe, with the images, tool results and graphics of the run) derives from it.
    /// </summary>
    public class JobResult
    {
        public string CameraName { get; set; }
        public string JobName { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool Passed { get; set; }

        [XmlArrayItem("Image")]
        public List<ResultImageFile> ImageFiles { get; set; } = new List<ResultImageFile>();

        /// <summary>
        /// Null when there is no stream or it holds no job result.
        /// </summary>
        public static JobResult LoadFromStream(Stream stream)
        {
            if (stream == null) return null;
            try
            {
                return (JobResult)new XmlSerializer(typeof(JobResult)).Deserialize(stream);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
