using log4net;
using log4net.Appender;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace RalveLix
{
    /// <summary>
    /// Helpers shared by the inspection program and the server.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Rolled log files older than this are removed by CleanupLogs.
        /// </summary>
        public const int LogRetentionDays = 30;

        public static double InstalledMemoryMB => new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory / 1048576.0;

        public static double WorkingSetMB => Process.GetCurrentProcess().WorkingSet64 / 1048576.0;

        /// <summary>
        /// Writes out what the buffering appenders hold.
        /// </summary>
        public static void FlushLogs()
        {
            foreach (var appender in LogManager.GetRepository().GetAppenders().OfType<BufferingAppenderSkeleton>())
            {
                appender.Flush();
            }
        }

        /// <summary>
        /// Deletes the rolled files of every file appender (Service.txt.1, ...) older than LogRetentionDays.
        /// </summary>
        public static void CleanupLogs()
        {
            var fileAppenders = LogManager.GetRepository().GetAppenders().OfType<BufferingForwardingAppender>()
                .SelectMany(x => x.Appenders.OfType<FileAppender>());
            foreach (var appender in fileAppenders.Where(x => x.File != null))
            {
                var log = new FileInfo(appender.File);
                if (!log.Directory.Exists) continue;
                foreach (var old in log.Directory.GetFiles(log.Name + ".*").Where(x => x.LastWriteTime < DateTime.Now.AddDays(-LogRetentionDays)))
                {
                    old.Delete();
                }
            }
        }

        /// <summary>
        /// A VisionPro object (a shape, a transform, ...) as text, for XML: the Base64 of its .NET binary
        /// serialization, which is how VisionPro objects serialize.
        /// </summary>
        public static string CogObjectToString(object obj)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static T CogObjectFromString<T>(string text)
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(text)))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// Copies an image's pixels row by row between two buffers whose rows are srcStep and dstStride bytes apart.
        /// </summary>
        public static void CopyImageMemory(IntPtr dst, IntPtr src, int width, int height, int dstStride, int srcStep, int bytesPerPixel)
        {
            var row = new byte[width * bytesPerPixel];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(src + y * srcStep, row, 0, row.Length);
                Marshal.Copy(row, 0, dst + y * dstStride, row.Length);
            }
        }

        public static string GetTempFilePathWithExtension(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

        /// <summary>
        /// Starts the program again with the same arguments and ends this process.
        /// </summary>
        public static void Restart()
        {
            Process.Start(Assembly.GetEntryAssembly().Location, string.Join(" ", Environment.GetCommandLineArgs().Skip(1)));
            Environment.Exit(0);
        }
    }
}
