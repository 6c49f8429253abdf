/*
 * Shared helpers for the tests: a log4net memory appender that captures every message the code
 * under test logs, a folder reset, polling with a deadline, writers for result and camera files in
 * the layout the programs read, a way to start a Mono executable, and a local FTP server process.
 * The assembly attribute turns off xUnit's parallel runs, because all tests share the same machine
 * folders, the same log capture and static settings.
 */
using log4net.Appender;
using log4net.Config;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalveLix.Tests
{
    /// <summary>
    /// The programs keep their settings and results in fixed machine folders; each test starts from empty ones.
    /// </summary>
    static class TestEnvironment
    {
        /// <summary>
        /// ResetFolders clears the captured events, and Logged and the tests search their rendered
        /// messages.
        /// </summary>
        public static readonly MemoryAppender LogEvents = new MemoryAppender();

        static TestEnvironment()
        {
            // Attaches the appender to log4net's root logger once, when this class is first used;
            // messages logged before that are not captured.
            BasicConfigurator.Configure(LogEvents);
        }

        public static void ResetFolders()
        {
            // Deleting recursively and recreating gives each test empty settings and data folders.
            foreach (var dir in new[] { GlobalConstants.CameraSettingsRoot, GlobalConstants.Common.DataStorageDir })
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                Directory.CreateDirectory(dir);
            }
            // Clearing the captured events makes Logged find only messages written during the
            // current test.
            LogEvents.Clear();
        }

        public static bool Logged(string text) => LogEvents.GetEvents().Any(e => e.RenderedMessage.Contains(text));

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before the deadline, so it runs at least once even with 0
            // seconds and a true result returns at once; otherwise it is retried every 100 ms
            // until the wall-clock deadline passes.
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Writes a job result as the inspection program saves it, with one ACQ and one AFF image.
        /// </summary>
        public static string WriteResult(string camera, string job, string name)
        {
            var dir = ResultDir(camera, job);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + "_ACQ.bmp"), "acquired");
            File.WriteAllText(Path.Combine(dir, name + "_AFF.jpg"), "graphics");
            // The XML names both image files relative to its folder, and its path is what the
            // method returns.
            var xml = Path.Combine(dir, name + ".xml");
            File.WriteAllText(xml, $"<JobResult><CameraName>{camera}</CameraName><JobName>{job}</JobName><Passed>true</Passed>" +
                $"<ImageFiles><Image Type=\"ACQ\">{name}_ACQ.bmp</Image><Image Type=\"AFF\">{name}_AFF.jpg</Image></ImageFiles></JobResult>");
            return xml;
        }

        /// <summary>
        /// Today's date in yyyy-MM-dd form under the camera's Images folder for the job, plus a
        /// fixed "10" subfolder, so a written result is dated today in any run.
        /// </summary>
        public static string ResultDir(string camera, string job) =>
            Path.Combine(GlobalConstants.Common.DataStorageDir, camera, "Images", job, DateTime.Today.ToString("yyyy-MM-dd"), "10");

        /// <summary>
        /// The .cam file holds only the camera's name.
        /// </summary>
        public static void WriteCamera(string camera) =>
            File.WriteAllText(Path.Combine(GlobalConstants.CameraSettingsRoot, camera + ".cam"), $"<CameraConfiguration><CameraName>{camera}</CameraName></CameraConfiguration>");

        public static Process StartMono(string exe, string args = "")
        {
            // The working directory is the programs' folder, and MONO_IOMAP=all lets Mono resolve
            // file names whose case or separators differ.
            var info = new ProcessStartInfo("mono", $"{exe} {args}") { WorkingDirectory = GlobalConstants.ExePath, UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }
    }

    /// <summary>
    /// A real FTP server (Debian's python3-pyftpdlib) on 127.0.0.1:21 with user "user", password "secret".
    /// </summary>
    sealed class FtpServer : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form, 32 hex digits, gives each server its own empty root under the temp
        /// folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ralvelix-ftp-" + Guid.NewGuid().ToString("N"));
        readonly Process _process;

        public FtpServer()
        {
            Directory.CreateDirectory(Root);
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p 21 -u user -P secret -w -d {Root}") { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is redirected and read asynchronously so the server cannot block
            // writing to a full pipe.
            _process.BeginErrorReadLine();
            // A successful connection to port 21 shows the server is listening; a SocketException
            // means not yet, and the wait gives up after 10 seconds.
            Assert.True(TestEnvironment.WaitFor(() => { try { using (new TcpClient("127.0.0.1", 21)) return true; } catch (SocketException) { return false; } }, 10), "FTP server did not start");
        }

        public void Dispose()
        {
            // The process is killed and awaited before the root is deleted, so it no longer holds
            // files there.
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
