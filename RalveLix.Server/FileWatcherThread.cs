/*
 * Keeps the workers' file caches in step with the .xml files under one folder tree. Start checks
 * the folder and launches a background thread that owns a FileSystemWatcher and blocks until Stop
 * sets the terminate event. The watcher raises its events on thread-pool threads, and the handlers
 * pass each path to CacheFile or UnCacheFile on every entry in Program.Workers. A file that is
 * still locked when it is created is parked in _waitingForClose, and it is cached on a later
 * Changed event once it can be opened exclusively.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace RalveLix.Server
{
    class FileWatcherThread
    {

        #region Logging

        static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        private Thread _thread;
        /// <summary>
        /// Set only by Stop; the watcher thread blocks on it and disposes it once the wait ends.
        /// </summary>
        ManualResetEvent terminate = new ManualResetEvent(false);

        /// <summary>
        /// Holds the full paths of created files that could not be opened exclusively when their
        /// Created event arrived. A path is removed only when a later Changed event finds the file
        /// openable and caches it.
        /// </summary>
        List<String> _waitingForClose = new List<string>();

        /// <summary>
        /// Set by Start, then read by the thread to configure the watcher and by OnRenamed as a
        /// prefix test.
        /// </summary>
        string folderToWatch;

        /// <summary>
        /// Returns false without starting a thread when the path is null, blank or not an existing
        /// directory, or when starting the thread throws. True only means the thread was started,
        /// because errors while setting up the watcher are logged on that thread and are not
        /// reported back.
        /// </summary>
        public Boolean Start(String folderToWatch)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(folderToWatch) || !Directory.Exists(folderToWatch))
                {
                    Log.ErrorFormat("File watcher invalid folder to watch: [{0}]", folderToWatch);
                    return false;
                }

                Log.InfoFormat("Starting file watcher for [{0}]", folderToWatch);

                this.folderToWatch = folderToWatch;

                _thread = new Thread(_Run);
                // Marked as background so that the thread never keeps the process alive on its
                // own.
                _thread.IsBackground = true;
                _thread.Name = "Worker";
                _thread.Start();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Exception starting FileWatcherThread: {0}", ex.Message), ex);
                WorkerBase.FlushLogs();
            }

            return false;
        }

        public void Stop()
        {
            terminate.Set();
        }

        private void _Run()
        {
            try
            {
                Log.Debug("File watcher thread starting");

                using (var watcher = new FileSystemWatcher())
                {
                    Log.DebugFormat("Setting file watcher to watch [{0}]...", folderToWatch);

                    watcher.Path = folderToWatch;
                    // Subdirectories are included, so the paths passed to the workers can lie
                    // anywhere below folderToWatch.
                    watcher.IncludeSubdirectories = true;

                    /* Watch for changes in LastAccess and LastWrite times, and
                       the renaming of files or directories. */
                    watcher.NotifyFilter = NotifyFilters.LastAccess
                                         | NotifyFilters.LastWrite
                                         | NotifyFilters.FileName
                                         | NotifyFilters.DirectoryName;

                    // Only watch XML files.
                    watcher.Filter = "*.xml";

                    // Add event handlers.
                    watcher.Created += new FileSystemEventHandler(OnChanged);
                    watcher.Changed += new FileSystemEventHandler(OnChanged);
                    watcher.Deleted += new FileSystemEventHandler(OnChanged);
                    watcher.Renamed += new RenamedEventHandler(OnRenamed);

                    // Begin watching.
                    watcher.EnableRaisingEvents = true;

                    Log.DebugFormat("File watcher events enabled...");

                    WorkerBase.FlushLogs();

                    // Blocks until Stop sets terminate, and the loop condition re-checks the event
                    // without waiting. The using block then ends, which disposes the watcher and
                    // stops event delivery.
                    do
                    {
                        WaitHandle.WaitAny(new WaitHandle[] { terminate });
                    }
                    while (!terminate.WaitOne(0));

                    terminate.Dispose();

                    Log.Debug("File watcher thread shutting down...");
                    WorkerBase.FlushLogs();
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Exception in FileWatcherThread: {0}", ex.Message), ex);
                WorkerBase.FlushLogs();
            }
        }

        // Define the event handlers.
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            // Any exception from the workers is logged together with the path and then swallowed,
            // and the logs are flushed on every path out of this handler.
            try
            {
                if (e.ChangeType == WatcherChangeTypes.Created)
                {
                    if (IsFileAccessible(e.FullPath))
                    {
                        Log.DebugFormat("Adding file [{0}] to cache...", e.FullPath);

                        RalveLix.Server.Program.Workers.ForEach(x => x.CacheFile(e.FullPath));
                    }
                    else
                    {
                        Log.DebugFormat("File [{0}] is in use, adding to close list...", e.FullPath);

                        _waitingForClose.Add(e.FullPath);
                    }
                }
                else if (e.ChangeType == WatcherChangeTypes.Changed)
                {
                    // Only paths parked at creation are acted on here. A Changed event for a file
                    // that was cached when it was created just logs an error, and the file is not
                    // cached again. A file that is still locked stays in the list, so a later
                    // Changed event can still cache it.
                    if (_waitingForClose.Contains(e.FullPath))
                    {
                        if (IsFileAccessible(e.FullPath))
                        {
                            Log.DebugFormat("File [{0}] now changed, removing from close list and caching...", e.FullPath);
                            
                            _waitingForClose.Remove(e.FullPath);

                            RalveLix.Server.Program.Workers.ForEach(x => x.CacheFile(e.FullPath));
                        }
                        else
                        {
                            Log.ErrorFormat("File [{0}] still in use, file will not be cached!", e.FullPath);
                        }
                    }
                    else
                    {
                        Log.ErrorFormat("File [{0}] changed, but not in close list!", e.FullPath);
                    }
                }
                else if (e.ChangeType == WatcherChangeTypes.Deleted)
                {
                    Log.DebugFormat("File [{0}] deleted, removing from cache...", e.FullPath);

                    // Every worker is told to uncache the path, whether or not it was ever cached.
                    RalveLix.Server.Program.Workers.ForEach(x => x.UnCacheFile(e.FullPath));
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Could not cache file [{0}]: {1}", e.FullPath, ex.Message), ex);
            }

            WorkerBase.FlushLogs();
        }

        /// <summary>
        /// Opens the file for read and write with no sharing and closes it at once. Any exception,
        /// such as a sharing violation, a missing file or denied access, counts as not accessible.
        /// </summary>
        bool IsFileAccessible(String fullPath)
        {
            try
            {
                using (FileStream fs = File.Open(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uncaches the old path on every worker. The new path is cached only when it starts with
        /// folderToWatch as a plain string prefix, so a rename that moves a file out of the tree
        /// only uncaches it. Exceptions are logged and swallowed.
        /// </summary>
        private void OnRenamed(object source, RenamedEventArgs e)
        {

            try
            {
                RalveLix.Server.Program.Workers.ForEach(x => x.UnCacheFile(e.OldFullPath));

                if (e.FullPath.StartsWith(folderToWatch))
                {
                    RalveLix.Server.Program.Workers.ForEach(x => x.CacheFile(e.FullPath));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not remove file from cache.", ex);
            }
        }
    }
}
