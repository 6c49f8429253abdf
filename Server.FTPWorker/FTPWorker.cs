/*
 * Runs a worker process that uploads job result files and their image files to an FTP server. Main
 * hands the static Instance to StartupAndRun. BeforeLoop and OnResume reload the config and
 * connect the single shared client. CacheFile sets _filesChanged, which GetWaitHandles adds to the
 * base wait list, so the loop wakes and calls ProcessResultFile for each result. Trace messages
 * from the FTP library are buffered in a static list and written to the log only when a warning or
 * error arrives.
 */
using RalveLix.Configuration;
using RalveLix.Server;
using FluentFTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using static RalveLix.GlobalConstants;

namespace RalveLix.Server
{
    public class FTPWorker : FileWorker
    {
        #region Private Members
        /// <summary>
        /// A single client is used for every upload, and its trace output goes to the static
        /// OnFTPLogEvent handler.
        /// </summary>
        private readonly FtpClient _client = new FtpClient { OnLogEvent = OnFTPLogEvent };
        private FTPClientConfig _FTPConfig;
        #endregion

        #region Public Members
        public override string WorkerName { get; } = "FTP";

        public static readonly string FTPConfigFileName = Path.Combine(CameraSettingsRoot, "FTPClient.cfg");
        protected static WorkerBase Instance = new FTPWorker();
        /// <summary>
        /// Shared by all instances because OnFTPLogEvent is static; it is cleared before each
        /// upload batch and after each warning or error dump.
        /// </summary>
        private static List<string> _ftpTraceMessages = new List<string>();
        #endregion
        #region Public Methods
        private static void Main(string[] args) => StartupAndRun(Instance, args);

        protected override void OnResume()
        {
            base.OnResume();
            if (CreateFTPInterface(out var exception))
            {
                Log.Info($"Resumed FTPClient");
            }
            else
            {
                Log.Error($"Error resuming FTPClient: {exception.Message}", exception);
            }
        }
        /// <summary>
        /// Works on its own short-lived client rather than _client, so testing settings leaves the
        /// worker's connection alone; a non-blank targetDirectory that does not exist is created on
        /// the server.
        /// </summary>
        public static DataSubmitResult TestConnection(string server, string username, string password, string targetDirectory, out string message)
        {
            try
            {
                using (var client = new FtpClient())
                {
                    if (ConnectToFTPServer(client, server, username, password, out var exception))
                    {
                        if (!string.IsNullOrWhiteSpace(targetDirectory) && !client.DirectoryExists(targetDirectory))
                        {
                            client.CreateDirectory(targetDirectory);
                        }
                        client.Disconnect();
                        message = "Success";
                        return DataSubmitResult.Success;
                    }

                    message = exception.Message;
                    return DataSubmitResult.Failure;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return DataSubmitResult.Failure;
            }
        }

        /// <summary>
        /// Reports failure through the out exception and a false result instead of throwing;
        /// maxAttempts becomes the client's RetryAttempts, 3 unless given.
        /// </summary>
        private static bool ConnectToFTPServer(FtpClient client, string server, string username, string password, out Exception exception, int maxAttempts = 3)
        {
            try
            {
                client.Credentials.UserName = username;
                client.Credentials.Password = password;
                client.Host = server;
                client.RetryAttempts = maxAttempts;
                client.Connect();
                exception = null;
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Loads the config from file on every call, so a start or resume picks up edited settings;
        /// the base _config and the typed _FTPConfig are set to the same object.
        /// </summary>
        private bool CreateFTPInterface(out Exception exception)
        {
            _config = ConfigBase.LoadFromFile<FTPClientConfig>(FTPConfigFileName, out _);
            _FTPConfig = (FTPClientConfig)_config;

            return ConnectToFTPServer(_client, _FTPConfig.Server, _FTPConfig.User, _FTPConfig.Password, out exception, _FTPConfig.MaxAttempts);
        }

        protected override void BeforeLoop(string[] args)
        {
            if (CreateFTPInterface(out var exception))
            {
                Log.Info($"Started FTPClient");
            }
            else
            {
                Log.Error($"Error starting FTPClient: {exception.Message}", exception);
            }
        }
        
        /// <summary>
        /// The path is not used; setting the event only wakes the loop, which then rescans for
        /// results.
        /// </summary>
        public override void CacheFile(string path)
        {
            _filesChanged.Set();
        }

        protected override DataSubmitResult ProcessResultFile(FileInfo resultFile, CameraConfiguration cam, string jobName)
        {
            // Only results written after the last recorded submit for this camera and job are
            // handled; older ones are logged as skipped and still count as Success.
            if (resultFile.LastWriteTime > _FTPConfig.GetLastSubmitted(cam.CameraName, jobName))
            {
                Log.InfoFormat("Processing job result {0}", resultFile.FullName);
                FileStream stream = null;
                // Opens with FileShare.None so the file is read only when no other handle holds
                // it; every failed try sleeps, so MaxAttempts 3 with RetryDelaySeconds 5 can wait
                // 15 seconds.
                for (int i = 1; stream == null && i <= _FTPConfig.MaxAttempts; i++)
                {
                    try
                    {
                        stream = resultFile.Open(FileMode.Open, FileAccess.Read, FileShare.None);
                    }
                    catch (IOException)
                    {
                        stream = null;
                        Log.Error($"Failed to open result file, in use!  Delaying {_FTPConfig.RetryDelaySeconds} seconds...");
                        Thread.Sleep(TimeSpan.FromSeconds(_FTPConfig.RetryDelaySeconds));
                    }
                }
                var jobResult = JobResult.LoadFromStream(stream);
                // The null check covers the case where every open attempt failed.
                stream?.Close();

                if (jobResult != null)
                {
                    // Files go to the folder of the first ACQ image if there is one, otherwise to
                    // the result file's own folder.
                    string uploadDirectory = resultFile.DirectoryName;
                    var imageNames = DataStorage.GetImageNamesFromXml(resultFile, FileType.ACQ);
                    var sdImageNames = DataStorage.GetImageNamesFromXml(resultFile, FileType.AFF);
                    if (imageNames != null && imageNames.Count > 0)
                    {
                        uploadDirectory = imageNames[0].DirectoryName;
                    }

                    // Strips the DataStorageDir prefix and edge separators, then joins with
                    // TargetSubdirectory; with DataStorageDir D:\Data, folder D:\Data\Cam1\Job and
                    // target up, remoteDir is up\Cam1\Job. The folder must start with
                    // DataStorageDir for the Substring to hold.
                    string remoteDir = Path.Combine(_FTPConfig.TargetSubdirectory, uploadDirectory.Substring(Common.DataStorageDir.Length).Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    var filesToUpload = new List<string>();
                    // The result file comes first, then the ACQ images, then the AFF images.
                    filesToUpload.Add(resultFile.FullName);
                    if (imageNames != null) filesToUpload.AddRange(imageNames.Select(f => f.FullName).ToList());
                    if (sdImageNames != null) filesToUpload.AddRange(sdImageNames.Select(f => f.FullName).ToList());

                    Log.Info($"Found {filesToUpload.Count} files to upload to {remoteDir}: [{string.Join(", ", filesToUpload)}]");

                    try
                    {
                        // Retries until connected, checking the terminate and pause handles for 1
                        // ms on each pass, so a stop or pause request returns Paused instead of
                        // spinning on; a throwing Connect lands in the catch below.
                        while (!_client.IsConnected)
                        {
                            if (_terminate.WaitOne(1) || _pause.WaitOne(1))
                            {
                                return DataSubmitResult.Paused;
                            }
                            Log.Error("FTP Client, not connected, attempting to reconnect...");
                            _client.Connect();
                            if (_client.IsConnected)
                            {
                                Log.Info("FTP Client connected successfully");
                            }
                            else
                            {
                                Log.Error("FTP Client connection failed");
                            }
                        }

                        // Clearing here means a warning or error raised by this upload dumps only
                        // this batch's trace lines.
                        ClearTraceLog();
                        // Existing remote files are skipped, missing remote folders are created,
                        // each transfer is verified with retry, and any error throws.
                        var uploads = _client.UploadFiles(filesToUpload, remoteDir, FtpRemoteExists.Skip, true, FtpVerify.Retry, FtpError.Throw);
                        // Deletion and the timestamp update happen only when the upload count
                        // equals the list count; otherwise the last-submitted time stays put and
                        // the file is still newer on a later pass.
                        if (uploads == filesToUpload.Count)
                        {
                            Log.Info($"Uploaded {uploads} files successfully");
                            if (_FTPConfig.DeleteAfterUpload)
                            {
                                foreach (var file in filesToUpload)
                                {
                                    try
                                    {
                                        // A failed delete is logged and does not stop the other
                                        // deletes or the timestamp update.
                                        File.Delete(file);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error("Exception deleting file [" + file + "] after FTP upload: " + ex.Message, ex);
                                    }
                                }
                            }
                            _FTPConfig.SetLastSubmitted(cam.CameraName, jobName, resultFile.LastWriteTime);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Unexpected exception uploading files: {ex.Message}", ex);
                    }

                    return DataSubmitResult.Success;
                }
                // Reached when the stream held no loadable job result.
                Log.ErrorFormat("Unable to load job result from file [{0}]", resultFile.FullName);
                return DataSubmitResult.Failure;
            }
            Log.InfoFormat("Skipping job result {0}", resultFile.FullName);
            return DataSubmitResult.Success;
        }

        protected override WaitHandle[] GetWaitHandles() => base.GetWaitHandles().Concat(new WaitHandle[] { _filesChanged }).ToArray();

        /// <summary>
        /// Saves the config object whose last-submitted times were updated during uploads, then
        /// releases the event and the client; _FTPConfig is null if no config was ever loaded.
        /// </summary>
        protected override void CleanupOnExit()
        {
            base.CleanupOnExit();

            _FTPConfig?.Save();
            _filesChanged.Dispose();
            _client.Dispose();
        }
        #endregion
        #region Private Methods

        private static void ClearTraceLog()
        {
            _ftpTraceMessages.Clear();
        }

        /// <summary>
        /// Verbose and Info messages are only buffered with a tag. A Warn or Error first writes
        /// every buffered line at Info level and clears the buffer, then logs the event at its own
        /// level and flushes the logs, so context appears only around problems.
        /// </summary>
        private static void OnFTPLogEvent(FtpTraceLevel level, string message)
        {
            switch (level)
            {
                case FtpTraceLevel.Verbose:
                    _ftpTraceMessages.Add("[FTP  VERB] - " + message);
                    break;
                case FtpTraceLevel.Info:
                    _ftpTraceMessages.Add("[FTP  INFO] - " + message);
                    break;
                case FtpTraceLevel.Warn:
                    foreach (string m in _ftpTraceMessages)
                    {
                        Log.Info(m);
                    }
                    ClearTraceLog();
                    Log.Warn("[FTP  WARN] - " + message);
                    Utils.FlushLogs();
                    break;
                case FtpTraceLevel.Error:
                    foreach (string m in _ftpTraceMessages)
                    {
                        Log.Info(m);
                    }
                    ClearTraceLog();
                    Log.Error("[FTP ERROR] - " + message);
                    Utils.FlushLogs();
                    break;
            }
        }
        #endregion
    }
}
