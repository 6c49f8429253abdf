/*
 * Runs the FTP worker executable as its own process against an FtpServer started in the test, and
 * steers it through a WorkerPipeClient named FTP. The worker reads its settings from
 * FTPWorker.FTPConfigFileName, so the configuration is saved before each start. Uploads are looked
 * for at the path Uploaded builds under the server's root.
 */
using RalveLix.Configuration;
using RalveLix.Server;
using System;
using System.IO;
using Xunit;
using static RalveLix.Tests.TestEnvironment;

namespace RalveLix.Tests
{
    public class FTPWorkerTests
    {
        public FTPWorkerTests()
        {
            ResetFolders();
        }

        /// <summary>
        /// The path is root, target subdirectory, camera, Images, job, today's date as yyyy-MM-dd,
        /// the folder "10", then the file name.
        /// </summary>
        static string Uploaded(FtpServer ftp, string camera, string job, string file) =>
            Path.Combine(ftp.Root, "results", camera, "Images", job, DateTime.Today.ToString("yyyy-MM-dd"), "10", file);

        [Fact]
        public void WorkerRetriesARefusedLoginAndUploadsResultsWithTheirImages()
        {
            using (var ftp = new FtpServer())
            {
                WriteCamera("Cam1");
                var config = new FTPClientConfig { Server = "127.0.0.1", User = "user", Password = "wrong", DeleteAfterUpload = true, TargetSubdirectory = "results", FilePath = FTPWorker.FTPConfigFileName };
                config.Save();
                var first = WriteResult("Cam1", "Job1", "r1");
                var process = StartMono("Server.FTPWorker.exe");
                var worker = new WorkerPipeClient("FTP");
                try
                {
                    Assert.True(WaitFor(() => worker.Running(), 30), "worker did not start");
                    // Two seconds give the worker time to try the refused login; it must still
                    // answer over the pipe afterwards.
                    System.Threading.Thread.Sleep(2000);
                    Assert.True(worker.Running(), "a refused login stopped the worker");
                    Assert.False(File.Exists(Uploaded(ftp, "Cam1", "Job1", "r1.xml")));
                    Assert.True(worker.Shutdown());
                    Assert.True(process.WaitForExit(20000), "worker did not exit");

                    // Started again with the right password, the worker uploads what is waiting.
                    config.Password = "secret";
                    config.Save();
                    process = StartMono("Server.FTPWorker.exe");
                    // One result, r1, yields three uploads: the xml file and its _ACQ.bmp and
                    // _AFF.jpg images. With DeleteAfterUpload set, the local file is removed
                    // afterwards.
                    Assert.True(WaitFor(() => File.Exists(Uploaded(ftp, "Cam1", "Job1", "r1_AFF.jpg")), 60), "result not uploaded");
                    Assert.True(File.Exists(Uploaded(ftp, "Cam1", "Job1", "r1.xml")) && File.Exists(Uploaded(ftp, "Cam1", "Job1", "r1_ACQ.bmp")));
                    Assert.True(WaitFor(() => !File.Exists(first), 5), "uploaded result not deleted");

                    System.Threading.Thread.Sleep(1100);
                    var second = WriteResult("Cam1", "Job1", "r2");
                    // The second result is handed over through the pipe while the worker runs, not
                    // picked up at start-up.
                    Assert.True(worker.CacheFile(second));
                    Assert.True(WaitFor(() => File.Exists(Uploaded(ftp, "Cam1", "Job1", "r2_AFF.jpg")), 60), "cached result not uploaded");
                    Assert.True(worker.Pause());
                    Assert.True(worker.Resume());
                    Assert.True(worker.UnCacheFile(second));
                    Assert.True(worker.RefreshCache());
                    Assert.True(worker.Shutdown());
                    Assert.True(process.WaitForExit(20000), "worker did not exit");
                    // Job1 was not in the saved settings, so after shutdown the worker has written
                    // to its configuration file.
                    Assert.Contains("Job1", File.ReadAllText(FTPWorker.FTPConfigFileName));
                }
                finally
                {
                    // process holds the last worker started, so that one is killed if an assert
                    // failed first.
                    if (!process.HasExited) process.Kill();
                }
            }
        }
    }
}
