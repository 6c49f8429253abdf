/*
 * Exercises the server side end to end: the service host that launches enabled worker executables,
 * the monitor that restarts a program instance that died unless it first sent a clean-shutdown
 * notice on the service pipe, request parsing, the file watcher that forwards result-file changes
 * to workers over their pipes, worker discovery by file name, config loading, and the file
 * worker's folder scan. Every test starts from the empty folders made by ResetFolders, and most
 * tests wait on captured log messages or pipe replies through WaitFor, so they depend on the exact
 * wording the server logs.
 */
using Microsoft.Win32;
using RalveLix.Configuration;
using RalveLix.Server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using static RalveLix.Tests.TestEnvironment;

namespace RalveLix.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and no test
        /// sees files or captured log events left by another.
        /// </summary>
        public ServerTests()
        {
            ResetFolders();
        }

        [Fact]
        public void ServiceRunStartsEnabledWorkerAndStopsItOnSigterm()
        {
            // An empty file named after the worker executable plus ".enabled" marks the FTP worker
            // as one the service should start.
            File.WriteAllText(Path.Combine(GlobalConstants.CameraSettingsRoot, "Server.FTPWorker.enabled"), "");
            // A fresh lock-file path keeps an earlier run's lock from blocking startup, and
            // --no-daemon keeps the service in the foreground, so this Process is the service
            // itself and can be signalled and awaited.
            var info = new ProcessStartInfo("mono-service", $"-d:{GlobalConstants.ExePath} -l:{Path.GetTempFileName()}.lock --no-daemon RalveLix.Server.exe") { UseShellExecute = false };
            // MONO_IOMAP=all lets Mono resolve file names whose case or separators differ from
            // those on disk.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            var service = Process.Start(info);
            var worker = new WorkerPipeClient("FTP");
            try
            {
                // The worker answers on its own pipe only once the service has launched it; the
                // poll allows up to 30 seconds.
                Assert.True(WaitFor(() => worker.Running(), 30), "worker did not start");
                // server.cfg was removed by the reset, so its presence shows the service wrote it
                // during startup.
                Assert.True(File.Exists(Path.Combine(GlobalConstants.CameraSettingsRoot, "server.cfg")));
            }
            finally
            {
                // SIGTERM is sent in finally so the service is stopped even when an assertion
                // fails; the wait only lets kill finish sending the signal.
                Process.Start("kill", $"-TERM {service.Id}").WaitForExit();
            }
            // The service must exit within 30 seconds of SIGTERM and, within a further 10, its
            // worker process must be gone too.
            Assert.True(service.WaitForExit(30000), "service did not stop");
            Assert.True(WaitFor(() => Process.GetProcessesByName("Server.FTPWorker").Length == 0, 10), "worker did not exit");
        }

        [Fact]
        public void MonitorRestartsOnlyAnInstanceThatDiedWithoutNotice()
        {
            // Other tests change the shared settings of this process.
            GlobalConstants.Common.DesiredInstances = 2;
            GlobalConstants.Common.StartWithWindows = true;
            // A restart delay of 0 lets the restart happen inside the test's 30-second wait; the
            // value is deleted again in finally.
            var key = Registry.LocalMachine.CreateSubKey(@"Software\Cognex\RalveLix");
            key.SetValue("AutoRestartDelay", 0);
            // Instance 1 keeps running beside instance 2.
            var running = new PipeServer { Instance = 1 };
            // Each PipeServer plays a running program instance and answers only VERSION, with a
            // fixed reply.
            running.Actions.Add("VERSION", (ss, log, args) => ss.WriteString("1.0"));
            running.Start();
            var instance = new PipeServer { Instance = 2 };
            instance.Actions.Add("VERSION", (ss, log, args) => ss.WriteString("1.0"));
            instance.Start();
            // The monitor keeps running after this call returns and is stopped by
            // StopMonitorRalveLix in finally.
            Program.MonitorRalveLix();
            try
            {
                // Waiting for this message ensures the monitor has seen instance 2 running before
                // the instance is stopped.
                Assert.True(WaitFor(() => Logged("instance 2 started again"), 20), "monitor did not see the instance");
                // The notice reaches the service pipe before instance 2's pipe closes, so the
                // monitor finds the clean-shutdown flag set when it sees the instance gone.
                Assert.True(PipeClient.SendRequestEx("EI-SERVICE", "CLEAN_SHUTDOWN,2;", 2000, out var reply));
                Assert.Equal("OK", reply);
                instance.Stop();
                Assert.True(WaitFor(() => Logged("instanceRunning False"), 20));
                // No "Delaying" message means no restart was scheduled for the cleanly closed
                // instance.
                Assert.False(Logged("Delaying"), "an instance that closed cleanly was restarted");

                // Starting the fake instance again makes the monitor log a second "started again";
                // counting to two waits for this one, not the earlier message.
                instance.Start();
                Assert.True(WaitFor(() => LogEvents.GetEvents().Count(e => e.RenderedMessage.Contains("instance 2 started again")) == 2, 20));
                // This stop sends no notice, so the monitor must treat it as a death and launch
                // the real program.
                instance.Stop();
                Assert.True(WaitFor(() => Logged("RalveLix processes started"), 30), "the instance was not restarted");
                // Single also proves only one launch was logged, so the earlier clean shutdown
                // caused none; the pid sits in brackets at the end, so "...[1234]" gives "1234".
                var started = LogEvents.GetEvents().Select(e => e.RenderedMessage).Single(m => m.StartsWith("CreateProcessAsUser Suceeded"));
                var pid = started.Substring(started.IndexOf('[') + 1).TrimEnd(']');
                // Right after launch the command line may not yet name the program, so it is
                // polled before the instance argument is checked.
                Assert.True(WaitFor(() => File.ReadAllText($"/proc/{pid}/cmdline").Contains("RalveLix.exe"), 10));
                Assert.Contains("--instance=2", File.ReadAllText($"/proc/{pid}/cmdline"));
            }
            finally
            {
                // The monitor is stopped first so it cannot launch another instance while the fake
                // pipes and the registry value are removed.
                Program.StopMonitorRalveLix();
                instance.Stop();
                running.Stop();
                key.DeleteValue("AutoRestartDelay");
                // The monitor started the real program (instance 2).
                Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(id => id.All(char.IsDigit) && File.ReadAllText($"/proc/{id}/cmdline").Contains("RalveLix.exe"))
                    .ToList().ForEach(id => Process.GetProcessById(int.Parse(id)).Kill());
            }
        }

        [Fact]
        public void ServicePipeAcceptsCleanShutdownOfValidInstancesOnly()
        {
            var pipe = new ServicePipeServer();
            pipe.Start();
            try
            {
                // Send returns null when no reply arrives within 2000 ms.
                string Send(string request) => PipeClient.SendRequestEx("EI-SERVICE", request, 2000, out var reply) ? reply : null;
                // Accepted instance numbers run 0 to 6; each accepted notice answers OK and sets
                // that slot of CleanShutdown.
                Assert.Equal("OK", Send("CLEAN_SHUTDOWN,6;"));
                Assert.True(pipe.CleanShutdown[6]);
                Assert.Equal("OK", Send("CLEAN_SHUTDOWN,0;"));
                // A missing or non-numeric argument, a number outside 0 to 6 such as 7 or -1, and
                // an unknown action all answer NOK and set nothing.
                Assert.Equal("NOK", Send("CLEAN_SHUTDOWN;"));
                Assert.Equal("NOK", Send("CLEAN_SHUTDOWN,two;"));
                Assert.Equal("NOK", Send("CLEAN_SHUTDOWN,7;"));
                Assert.Equal("NOK", Send("CLEAN_SHUTDOWN,-1;"));
                Assert.Equal("NOK", Send("RESTART;"));
                // Seven slots, indexes 0 to 6, with only the two accepted notices, 6 and 0, set.
                Assert.Equal(new[] { true, false, false, false, false, false, true }, pipe.CleanShutdown);
            }
            finally
            {
                pipe.Stop();
            }
        }

        [Fact]
        public void RequestsSplitIntoActionAndArguments()
        {
            // The trailing semicolon ends the request and belongs to no field; commas split the
            // action from its arguments.
            Assert.Equal(new[] { "VERSION" }, PipeServer.ParseRequest("VERSION;"));
            Assert.Equal(new[] { "CLEAN_SHUTDOWN", "3" }, PipeServer.ParseRequest("CLEAN_SHUTDOWN,3;"));
            // A double-quoted field keeps its commas and loses its quotes, so this request gives
            // three fields.
            Assert.Equal(new[] { "CACHE_FILE", "/data/a,b.xml", "x" }, PipeServer.ParseRequest("CACHE_FILE,\"/data/a,b.xml\",x;"));
        }

        /// <summary>
        /// A worker that records the notices its pipe receives.
        /// </summary>
        class RecordingWorker : WorkerBase
        {
            public override string WorkerName => "FTP";
            public readonly List<string> Notices = new List<string>();
            /// <summary>
            /// The pipe server calls these on its own thread while the test thread polls Received,
            /// so every access to Notices takes the lock.
            /// </summary>
            public override void CacheFile(string path) { lock (Notices) Notices.Add("CACHE " + path); }
            public override void UnCacheFile(string path) { lock (Notices) Notices.Add("UNCACHE " + path); }
            public bool Received(string notice) { lock (Notices) return Notices.Contains(notice); }
        }

        [Fact]
        public void FileWatcherSendsResultFileChangesToEachWorker()
        {
            var worker = new RecordingWorker();
            var pipe = new WorkerPipeServer(worker);
            pipe.Start();
            var watcher = new FileWatcherThread();
            try
            {
                // The watcher sends to the workers in Program.Workers, so FTP must be listed for
                // this pipe to get any notice.
                Assert.Contains(Program.Workers, w => w.WorkerName == "FTP");
                Directory.CreateDirectory(ResultDir("Cam1", "Job1"));
                Assert.True(watcher.Start(WorkerBase.Config.FileWatchDirectoryPath));
                // The pause gives the watcher time to begin watching, so the first file's creation
                // is not missed.
                System.Threading.Thread.Sleep(1000);
                var xml = WriteResult("Cam1", "Job1", "r1");
                Assert.True(WaitFor(() => worker.Received("CACHE " + xml), 10), "created file not cached");
                // A rename must reach the worker as an uncache of the old path and a cache of the
                // new one.
                var renamed = Path.Combine(Path.GetDirectoryName(xml), "r2.xml");
                File.Move(xml, renamed);
                Assert.True(WaitFor(() => worker.Received("UNCACHE " + xml) && worker.Received("CACHE " + renamed), 10), "rename not passed on");
                // Deleting the file must send an uncache for its last path.
                File.Delete(renamed);
                Assert.True(WaitFor(() => worker.Received("UNCACHE " + renamed), 10), "deleted file not uncached");
            }
            finally
            {
                watcher.Stop();
                pipe.Stop();
            }
        }

        [Fact]
        public void WorkerExecutablesAreFoundByName()
        {
            // Group 1 captures the name between "Server." and "Worker.exe", so
            // "Server.FTPWorker.exe" gives "FTP"; the service's own executable and a .config file
            // beside a worker must not match.
            Assert.Equal("FTP", Program.workerProcessRegex.Match("Server.FTPWorker.exe").Groups[1].Value);
            Assert.False(Program.workerProcessRegex.IsMatch("RalveLix.Server.exe"));
            Assert.False(Program.workerProcessRegex.IsMatch("Server.FTPWorker.exe.config"));
        }

        [Fact]
        public void ConfigKeepsPasswordEncryptedAndReadsOldPlainPassword()
        {
            var path = Path.Combine(GlobalConstants.CameraSettingsRoot, "FTPClient.cfg");
            // An older file layout: the password in a lower-case element as plain text, plus an
            // element the config class does not know.
            File.WriteAllText(path, "<FTPClientConfig><Server>host</Server><password>old secret</password><Unknown>1</Unknown></FTPClientConfig>");
            var config = ConfigBase.LoadFromFile<FTPClientConfig>(path, out bool created);
            // created is false because the file already existed.
            Assert.False(created);
            Assert.Equal("host", config.Server);
            Assert.Equal("old secret", config.Password);

            // Saving writes the password only in encrypted form, and loading decrypts it back to
            // the same text.
            config.Save();
            Assert.DoesNotContain("old secret", File.ReadAllText(path));
            Assert.Equal("old secret", ConfigBase.LoadFromFile<FTPClientConfig>(path, out _).Password);
            Assert.Equal("", GlobalConstants.Decrypt(GlobalConstants.Encrypt("")));

            // A missing file yields a config with its defaults, such as MaxAttempts 5, and nothing
            // is written unless createIfMissing is true, which saves the file and reports created.
            var missing = Path.Combine(GlobalConstants.CameraSettingsRoot, "new.cfg");
            Assert.Equal(5, ConfigBase.LoadFromFile<FTPClientConfig>(missing, out created).MaxAttempts);
            Assert.False(created || File.Exists(missing));
            ConfigBase.LoadFromFile<FTPClientConfig>(missing, out created, createIfMissing: true);
            Assert.True(created && File.Exists(missing));
        }

        /// <summary>
        /// A file worker that records which result files it is given.
        /// </summary>
        class ListingWorker : FileWorker
        {
            /// <summary>
            /// Holds "camera/job/file" for each result file, in the order the scan hands them over.
            /// </summary>
            public readonly List<string> Processed = new List<string>();
            /// <summary>
            /// The config is set directly so the test controls the last-submitted dates and where
            /// the config is saved.
            /// </summary>
            public ListingWorker(FileWorkerConfig config) { _config = config; }
            /// <summary>
            /// Each call runs one pass of the worker's loop.
            /// </summary>
            public void Scan() => DoLoop();
            protected override DataSubmitResult ProcessResultFile(FileInfo resultFile, CameraConfiguration cam, string jobName)
            {
                Processed.Add($"{cam.CameraName}/{jobName}/{resultFile.Name}");
                return DataSubmitResult.Success;
            }
        }

        [Fact]
        public void FileWorkerScansNewDateFoldersAndForgetsRemovedJobs()
        {
            // A .cam file declares Cam1 so the scan covers its job folders.
            WriteCamera("Cam1");
            WriteResult("Cam1", "Job1", "today");
            var images = Path.Combine(GlobalConstants.Common.DataStorageDir, "Cam1", "Images", "Job1");
            // Two folders that must not be scanned: one dated before the stored last-submitted
            // date, and one whose name is not a date.
            foreach (var folder in new[] { "2020-01-01", "not a date" })
            {
                Directory.CreateDirectory(Path.Combine(images, folder, "10"));
                File.WriteAllText(Path.Combine(images, folder, "10", "old.xml"), "<JobResult/>");
            }
            var config = new FileWorkerConfig { FilePath = Path.Combine(GlobalConstants.CameraSettingsRoot, "worker.cfg") };
            config.SetLastSubmitted("Cam1", "Job1", new DateTime(2021, 1, 1));
            // RemovedJob has a date but no folder, so the scan should drop it from the config and
            // save that.
            config.SetLastSubmitted("Cam1", "RemovedJob", new DateTime(2021, 1, 1));
            var worker = new ListingWorker(config);

            worker.Scan();

            // Only today's result is handed over: the older date folder precedes the last
            // submission and the non-date folder is skipped.
            Assert.Equal(new[] { "Cam1/Job1/today.xml" }, worker.Processed);
            Assert.Equal(new[] { "Job1" }, config.LastSubmittedDates.Select(x => x.JobName));
            Assert.DoesNotContain("RemovedJob", File.ReadAllText(config.FilePath));

            // A date folder more than a day old is scanned once a session.
            Directory.CreateDirectory(Path.Combine(images, "2021-06-01", "10"));
            File.WriteAllText(Path.Combine(images, "2021-06-01", "10", "marked.xml"), "<JobResult/>");
            // A date folder older than a day but after the last submission is taken by the first
            // of these two scans only, so marked.xml appears once.
            worker.Scan();
            worker.Scan();
            Assert.Single(worker.Processed, p => p == "Cam1/Job1/marked.xml");
        }
    }
}
