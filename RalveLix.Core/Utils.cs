using log4net;
using log4net.Appender;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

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
    }
}
