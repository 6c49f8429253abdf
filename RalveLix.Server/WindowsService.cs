/*
 * Service object run by ServiceBase.Run in Main. OnStart sets up logging and returns without
 * starting anything if configuration failed to load. Otherwise it starts the monitor, the workers
 * and then the file watcher; the watcher still starts if the first two throw. OnStop stops the
 * workers, then the monitor, and then signals the watcher thread.
 */
using log4net;
using log4net.Config;
using System;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;

namespace RalveLix.Server
{
    public class WindowsService : System.ServiceProcess.ServiceBase
    {
        static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created together with the service object and started only in OnStart.
        /// </summary>
        FileWatcherThread fileWatcher = new FileWatcherThread();

        protected override void OnStart(string[] args)
        {
            XmlConfigurator.Configure();
            
            WorkerBase.SetLogFileName(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Cognex\RalveLix\ServerLogs\Service.txt"));

            Log.Info("Windows service starting...");

            WorkerBase.FlushLogs();

            if (WorkerBase.Config == null) return;

            try
            {
                Log.Info("Starting RalveLix Monitor...");
                WorkerBase.FlushLogs();
                RalveLix.Server.Program.MonitorRalveLix();

                Program.StartServices();
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Exception starting service host: {0}", ex.Message), ex);
                WorkerBase.FlushLogs();
            }

            Log.Debug("Starting file watcher...");
            if( ! fileWatcher.Start(WorkerBase.Config.FileWatchDirectoryPath ) )
            {
                Log.Error("Filewatcher.Start failed");
            }

            WorkerBase.FlushLogs();
        }

        protected override void OnStop()
        {
            Log.Info("Windows service stopping...");

            Program.StopServices();
            Program.StopMonitorRalveLix();
            fileWatcher.Stop();

            WorkerBase.FlushLogs();
        }
    }
}
