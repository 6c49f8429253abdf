/*
 * UI-level tests that drive the program's real main window, which runs on its own STA thread and
 * is shared by every test through a class fixture. All access to the form is sent to that thread
 * through ProgramWindow.On, and exceptions raised there reach the test unwrapped. Tests run jobs
 * on a file-backed camera image and reach the tray editor's private controls by reflection. They
 * also save and reopen job archives, check data storage and FTP upload, and start separate
 * processes that answer over named pipes. Each test first resets the folders and builds a new job,
 * because all tests share the one window.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.Blob;
using Cognex.VisionPro.ImageFile;
using Cognex.VisionPro.PMAlign;
using Cognex.VisionPro.ToolBlock;
using Newtonsoft.Json;
using RalveLix.Configuration;
using RalveLix.DisplayControls;
using RalveLix.Server;
using RalveLix.ToolSettingsContent;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TemplateTrayInspect;
using Xunit;
using static RalveLix.Tests.TestEnvironment;

namespace RalveLix.Tests
{
    /// <summary>
    /// The program's main window (instance 5) on a thread of its own, as the program starts it.
    /// </summary>
    public sealed class ProgramWindow : IDisposable
    {
        /// <summary>
        /// Assigned only after the window has been shown, so callers receive a window whose message
        /// loop is already running.
        /// </summary>
        public readonly MainWindow Form;

        public ProgramWindow()
        {
            // Signalled from Shown; Invoke on the form would fail before its handle exists and its
            // loop runs.
            var shown = new ManualResetEvent(false);
            MainWindow form = null;
            var thread = new Thread(() =>
            {
                // The form is created on the new thread, so that thread's Application.Run owns its
                // messages.
                form = new MainWindow(5);
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits up to 30 seconds for the window to show.
            Assert.True(shown.WaitOne(30000), "main window did not show");
            Form = form;
        }

        /// <summary>
        /// Runs the action on the window's thread and returns its result; the inner exception is
        /// rethrown, so the test sees the original error, such as the "is not licensed" message
        /// checked later.
        /// </summary>
        public T On<T>(Func<T> action)
        {
            try
            {
                return (T)Form.Invoke(action);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Closing the form ends Application.Run and lets the window's thread finish.
        /// </summary>
        public void Dispose() => Form.Invoke((Action)Form.Close);
    }

    /// <summary>
    /// The inspection program's jobs, driven through the main window and the classes it joins.
    /// </summary>
    public class ProgramTests : IClassFixture<ProgramWindow>
    {
        readonly ProgramWindow window;
        readonly MainWindow form;

        /// <summary>
        /// xUnit builds a new instance for every test, so the folders are reset before each one
        /// while the window stays the same.
        /// </summary>
        public ProgramTests(ProgramWindow window)
        {
            ResetFolders();
            this.window = window;
            form = window.Form;
        }

        /// <summary>
        /// Writes a grey image with a white square to file.
        /// </summary>
        static void Square(string file)
        {
            // 40 by 40 pixels, black, with a white 20 by 20 square at (10, 10).
            using (var bitmap = new Bitmap(40, 40))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var image = new CogImageFile())
            {
                graphics.Clear(Color.Black);
                graphics.FillRectangle(Brushes.White, 10, 10, 20, 20);
                // The image file is written and then closed when the using block disposes it.
                image.Open(file, CogImageFileModeConstants.Write);
                image.Append(new CogImage8Grey(bitmap));
            }
        }

        /// <summary>
        /// A new RalveLix job whose tool block holds a Blob and a PMAlign tool, run on the camera's image.
        /// </summary>
        JobResult RunJob(string script = "")
        {
            // Rewrites the same temporary file on every call, then clears the camera's file list
            // so that acquisition returns only this image.
            string file = Path.Combine(Path.GetTempPath(), "square.bmp");
            Square(file);
            return window.On(() =>
            {
                form.NewJob(typeof(RalveLixJobConfiguration));
                form.Job.ToolBlocks[0].Tools.Add(new CogBlobTool());
                form.Job.ToolBlocks[0].Tools.Add(new CogPMAlignTool());
                form.Job.JobConfiguration.Scripts.Code = script;
                form.Camera.Device.Files.Clear();
                form.Camera.Device.Files.Add(file);
                return form.Run(form.Camera.Device.Acquire());
            });
        }

        /// <summary>
        /// Returns every control below the given one, each directly before its own children; the
        /// root itself is not included.
        /// </summary>
        static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

        [Fact]
        public void ProgramStartsAnswersVersionOnItsPipeAndTellsTheServiceWhenClosed()
        {
            // Starts a separate program process as instance 5 and polls its pipe, 500 ms per
            // request for up to 30 seconds, until it reports the expected version.
            var program = StartMono("RalveLix.exe", "--source=Registry --instance=5");
            try
            {
                Assert.True(WaitFor(() => PipeClient.SendRequest(5, "VERSION;", 500, out var version) && version == "0.0.0.0", 30), "no VERSION answer");
            }
            finally
            {
                // Killed in finally, so the process never outlives the test.
                program.Kill();
            }

            // A local service pipe server records whether instance 5 reported a clean shutdown
            // when a second window of that instance was shown and then closed.
            var service = new ServicePipeServer();
            service.Start();
            try
            {
                window.On(() =>
                {
                    var second = new MainWindow(5);
                    second.Show();
                    second.Close();
                    // Sets EiService.mainForm to the fixture's window; the assignment's value also
                    // serves as the lambda's result.
                    return EiService.mainForm = form;
                });
                Assert.True(service.CleanShutdown[5]);
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void EachTemplateGetsItsSettingsScreen_UnlicensedOnesAreRefused()
        {
            // Every concrete subclass of CommonJobConfiguration in its assembly counts as a
            // template.
            var templates = typeof(CommonJobConfiguration).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(CommonJobConfiguration)) && !t.IsAbstract);
            foreach (var type in templates)
            {
                // The error is recorded instead of failing the test; whether it is expected
                // depends on the template's licence.
                var error = Record.Exception(() => window.On(() => { form.NewJob(type); return 0; }));
                var config = (CommonJobConfiguration)Activator.CreateInstance(type);
                if (!config.Licensed)
                {
                    Assert.Contains("is not licensed", error?.Message);
                    continue;
                }
                Assert.Null(error);
                var panels = window.On(() =>
                {
                    var all = All(form).OfType<CommonTemplateDisplay>().Single().InspectionSettingsDisplay.ToolSettingsGroup.OfType<ToolSettingPanel>().ToList();
                    // Every panel tied to a tool type adds one tool, and then every panel is
                    // expanded so that its contents exist.
                    all.Where(p => p.ToolType != null).ToList().ForEach(p => p.AddTool());
                    all.ForEach(p => p.Expand(true));
                    return all;
                });
                // Custom has two leading panels and the other templates three, and TrayInspect's
                // headings differ from the rest.
                Assert.Equal(type == typeof(CustomJobConfiguration) ? new[] { "Custom ToolBlock", "Scripting" }
                    : type == typeof(TrayInspectJobConfiguration) ? new[] { "Edit PreProcessing", "Image Calibration", "Image Filtering" } : new[] { "Edit ToolBlock", "Calibration", "Image Filtering" },
                    panels.Take(type == typeof(CustomJobConfiguration) ? 2 : 3).Select(p => p.Controls[0].Text));
                // The Trays panel shows the trays the job has (none yet).
                Assert.All(panels.Where(p => !(p is TraySettingPanel)), p => Assert.True(p.Expanded && p.Contents.Count > 0));
                // For each tool block, the number of panels equals its number of tools.
                Assert.All(panels.Where(p => p.ToolType != null).GroupBy(p => p.ToolBlock), g => Assert.Equal(g.Count(), g.Key.Tools.Count));
                // Each script editor's first control fills its client area.
                Assert.All(panels.SelectMany(p => p.Contents).OfType<ScriptSetting>(), s => Assert.Equal(s.ClientSize, s.Controls[0].Size));
            }
            // Only these three templates are licensed.
            Assert.Equal(new[] { "Custom", "RalveLix", "TrayInspect" }, templates
                .Select(t => (CommonJobConfiguration)Activator.CreateInstance(t)).Where(c => c.Licensed).Select(c => c.TemplateName).OrderBy(n => n));
        }

        /// <summary>
        /// A new TrayInspect job with one tray made by the Trays panel's Add, its input images chosen in the panel's
        /// editor and run so the result display shows its image; the panel's editor of the tray.
        /// </summary>
        (TrayTool Tray, TraySettingPanel Panel, TraySetting Editor) TrayScreen()
        {
            return window.On(() =>
            {
                // An 80 by 40 image is run later so the tray receives its input.
                var image = new CogImage8Grey(80, 40);
                form.NewJob(typeof(TrayInspectJobConfiguration));
                var panel = All(form).OfType<TraySettingPanel>().Single();
                panel.AddTool();
                var editor = (TraySetting)panel.Contents.Single();
                var tray = (TrayTool)editor.Tool;
                tray.Name = "Tray";
                foreach (var selector in new[] { "cmbInspectionImage", "cmbPartPresentImage" }.Select(name => Field<InputSelectorControl>(editor, name)))
                {
                    selector.SelectedItem = "InputImage";
                    // Programmatic selection does not raise SelectionChangeCommitted, so the
                    // protected handler is invoked as a user's choice would invoke it.
                    typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(selector, new object[] { EventArgs.Empty });
                }
                form.Run(image);
                // Confirms the selectors bound the tray's part-present input to the image that was
                // run.
                Assert.Same(image, tray.PartPresentInputImage);
                return (tray, panel, editor);
            });
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null and the
        /// call throw.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Chooses an arrangement with circle pockets in the tray editor, as its two lists do.
        /// </summary>
        static void Arrange(TraySetting editor, string arrangement)
        {
            // FindStringExact returns -1 for an item that is not in the list, which would clear
            // the selection.
            foreach (var (list, item) in new[] { ("cmbCreateMode", arrangement), ("cmbCreateShape", "Circle") })
            {
                Field<ComboBox>(editor, list).SelectedIndex = Field<ComboBox>(editor, list).FindStringExact(item);
            }
            // After both lists are set, the editor's shape-changed handler is called directly.
            editor.SelectedShape_Changed(null, EventArgs.Empty);
        }

        [Fact]
        public void TraysPanel_TheEditorSetsArrangementAndPocketShape_TheOutlineIsEditedOnTheResultDisplay_LabelsAndDisplayMode()
        {
            var (tray, panel, editor) = TrayScreen();
            var config = (TrayInspectJobConfiguration)form.Job.JobConfiguration;
            // The tray is the only tool in block 1; block 0 holds no tray tools.
            Assert.Same(tray, form.Job.ToolBlocks[1].Tools.Cast<ICogTool>().Single());   // the tray definitions block
            Assert.Empty(form.Job.ToolBlocks[0].Tools.OfType<TrayTool>());
            window.On(() => { Arrange(editor, "Grid"); return 0; });
            Assert.Equal("TrayExtentsGrid", tray.InspectionExtents.GetType().Name);
            Assert.Equal("TrayRegionCircle", tray.InspectionRegionShape.GetType().Name);
            var outline = (CogRectangleAffine)tray.InspectionExtents.ExtentsShape;
            // The centre is recorded before editing so the move can be measured.
            double x = outline.CenterX;

            window.On(() =>
            {
                // A left click starts boundary editing on the result display; Move(5, 2) shifts
                // it, and EndEdit(true) commits the change, so both the centre and the
                // part-present outline move by 5 in x.
                editor.EditInspectionBoundary_MouseClick(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                form.ResultDisplay.Move(5, 2);
                form.ResultDisplay.EndEdit(true);
                return 0;
            });
            Assert.Equal(x + 5, ((CogRectangleAffine)tray.InspectionExtents.ExtentsShape).CenterX);
            Assert.Equal(x + 5, ((CogRectangleAffine)tray.PartPresentExtents.ExtentsShape).CenterX);

            window.On(() =>
            {
                // Ticking these controls writes straight to the job configuration.
                Field<CheckBox>(editor, "chkDisplayLabels").Checked = true;
                Field<RadioButton>(editor, "rdoDisplayFailOnly").Checked = true;
                return 0;
            });
            Assert.True(config.DisplayLabels);
            Assert.Equal(TrayDisplayMode.FailOnly, config.DisplayMode);

            // Online the tray's settings are locked; offline again they are editable.
            Assert.Equal((false, true), window.On(() =>
            {
                // Online disables the editor; Offline enables it again.
                editor.OnModeChanged(CameraMode.Online);
                bool online = editor.Enabled;
                editor.OnModeChanged(CameraMode.Offline);
                return (online, editor.Enabled);
            }));
        }

        [Fact]
        public void TraysPanel_ACircleTraysOutlineIsDrawnAndMovedOnTheResultDisplay_AndTheNextRunUsesIt()
        {
            var (tray, _, editor) = TrayScreen();
            double x0 = window.On(() =>
            {
                Arrange(editor, "Circle");
                double x = ((CogEllipse)tray.InspectionExtents.ExtentsShape).CenterX;
                editor.EditInspectionBoundary_MouseClick(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                form.ResultDisplay.Move(5, 2);
                return x;
            });
            var circle = (CogEllipse)tray.InspectionExtents.ExtentsShape;
            Assert.Equal(x0 + 5, circle.CenterX);
            // Reads the displayed pixel at the circle's rightmost point; a colour other than black
            // means the outline was drawn there.
            var drawn = window.On(() => ((Bitmap)Field<PictureBox>(form.ResultDisplay, "picture").Image).GetPixel((int)(circle.CenterX + circle.RadiusX), (int)circle.CenterY));
            Assert.NotEqual(Color.Black.ToArgb(), drawn.ToArgb());

            // The edit is committed before the next run, whose first pocket must then sit at the
            // circle's rightmost x (centre plus radius) to six decimal places.
            var result = window.On(() => { form.ResultDisplay.EndEdit(true); return form.Run(new CogImage8Grey(80, 40)); });
            var pocket = result.GraphicCollections.First(g => g.Name == "POCKETS").Graphics[0];
            Assert.Equal(circle.CenterX + circle.RadiusX, ((CogCircle)pocket).CenterX, 6);
        }

        [Fact]
        public void TraysPanel_SaveRegionImage_NamesTheFileBySerialTimeTrayAndRegion()
        {
            var (tray, panel, _) = TrayScreen();
            string folder = Path.Combine(Path.GetTempPath(), "regions");
            Directory.CreateDirectory(folder);
            // Empties the folder so that any file found later comes from this save.
            Array.ForEach(Directory.GetFiles(folder), File.Delete);
            var result = form.ResultDisplay.DisplayedResult;
            result.PartSerialNumber = "AB";
            var save = typeof(TraySettingPanel).GetMethod("SaveSingleImage", BindingFlags.NonPublic | BindingFlags.Instance);
            // Calls the private save with true, the tray name "Tray", region 4, an 8 by 8 image
            // and the folder.
            window.On(() => save.Invoke(panel, new object[] { true, "Tray", 4, new CogImage8Grey(8, 8), folder }));
            // The expected name is made from the serial, the acquisition time, the tray, the
            // region and "PP", for example "AB_<stamp>_Tray_4_PP.bmp".
            string expected = $"AB_{result.AcquisitionTime.ToString(GlobalConstants.FileStampFormat)}_Tray_4_PP.bmp";
            // Polls for up to 5 seconds; on failure the message lists the files that are there.
            Assert.True(WaitFor(() => File.Exists(Path.Combine(folder, expected)), 5), string.Join(",", Directory.GetFiles(folder)));
        }

        [Fact]
        public void JobRunsOnTheCameraImage_ResultDisplayShowsIt()
        {
            var result = RunJob();

            Assert.True(result.Passed);
            Assert.Same(result, form.ResultDisplay.DisplayedResult);
            // Tool results follow the order in which the tools were added.
            Assert.Equal(new[] { "CogBlobTool", "CogPMAlignTool" }, result.ToolResults.Select(r => r.ToolName));
            Assert.Equal(40, result.Images.Single().Width);
        }

        [Fact]
        public void JobIsSavedAndOpenedWithItsSettingsToolBlocksAndFiles()
        {
            string path = Path.Combine(Path.GetTempPath(), "saved.job"), notes = Path.Combine(Path.GetTempPath(), "notes.txt");
            File.WriteAllText(notes, "workspace");
            window.On(() =>
            {
                form.NewJob(typeof(RalveLixJobConfiguration));
                form.Job.JobConfiguration.JobName = "Bottles";
                form.Job.JobConfiguration.Scripts.Code = "Passed = true;";
                form.Job.ToolBlocks[0].Tools.Add(new CogBlobTool { Name = "Blobs" });
                // The notes file is added to the job so that saving packs it and reopening
                // restores its content.
                form.Job.AddOrUpdateFilePath("notes.txt", notes);
                form.Job.Save(path);
                // Reopening from disk replaces the current job, so the assertions below read only
                // what was saved.
                form.SetJob(JobContainer.Open(path, form.Camera));
                return 0;
            });

            var job = form.Job;
            Assert.IsType<RalveLixJobConfiguration>(job.JobConfiguration);
            Assert.Equal(new[] { "Bottles", "Passed = true;" }, new[] { job.JobConfiguration.JobName, job.JobConfiguration.Scripts.Code });
            Assert.Equal("Blobs", job.ToolBlocks[0].Tools.Single().Name);
            Assert.Equal("workspace", File.ReadAllText(job.AdditionalFiles.Single().FilePath));

            // Replaces job.json inside the archive with an unlicensed configuration, written with
            // a type name, so that Open must refuse it.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
            {
                zip.GetEntry("job.json").Delete();
                using (var writer = new StreamWriter(zip.CreateEntry("job.json").Open()))
                {
                    writer.Write(JsonConvert.SerializeObject(new EdgeLearningJobConfiguration(), typeof(CommonJobConfiguration), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }));
                }
            }
            Assert.Contains("not licensed", Assert.Throws<InvalidOperationException>(() => JobContainer.Open(path, form.Camera)).Message);
        }

        [Fact]
        public void JobScriptReadsAndSetsThePassThroughItsScriptObject()
        {
            // The script inverts the pass: the square passes on its own, so this run fails.
            Assert.False(RunJob("Passed = !Passed && JobResult.ToolResults.Count == 2;").Passed);
            // A second run on the same image fails too, because the script stays in place.
            Assert.True(window.On(() => form.Run(form.Camera.Device.Acquire())).Passed == false);
            window.On(() => form.Job.JobConfiguration.Scripts.Code = "Passed = undefinedName;");
            // A script that does not compile surfaces as an exception whose message contains
            // "Script:".
            Assert.Contains("Script:", Record.Exception(() => window.On(() => form.Run(form.Camera.Device.Acquire()))).Message);
        }

        [Fact]
        public void ResultLandsInDataStorageAndTheFtpWorkerUploadsIt()
        {
            var result = RunJob();

            // Results are stored under camera, "Images", job, date and hour folders; exactly one
            // XML file is expected.
            var xml = Directory.GetFiles(Path.Combine(GlobalConstants.Common.DataStorageDir, "Cam1", "Images", "Job1", result.TimeStamp.ToString("yyyy-MM-dd"), result.TimeStamp.ToString("HH")), "*.xml").Single();
            using (var stream = File.OpenRead(xml))
            {
                var saved = Server.JobResult.LoadFromStream(stream);
                Assert.Equal(new object[] { "Cam1", "Job1", true }, new object[] { saved.CameraName, saved.JobName, saved.Passed });
            }
            Assert.True(DataStorage.GetImageNamesFromXml(new FileInfo(xml), FileType.ACQ).Single().Exists);
            // The affected image must keep the 40 by 40 size of the acquired square.
            var affected = DataStorage.GetImageNamesFromXml(new FileInfo(xml), FileType.AFF).Single();
            using (var image = new Bitmap(affected.FullName))
            {
                Assert.Equal(new Size(40, 40), image.Size);
            }

            using (var ftp = new FtpServer())
            {
                WriteCamera("Cam1");
                // Writes the camera and the FTP client settings before the worker starts, so the
                // worker reads them at startup.
                new FTPClientConfig { Server = "127.0.0.1", User = "user", Password = "secret", TargetSubdirectory = "results", FilePath = FTPWorker.FTPConfigFileName }.Save();
                var worker = StartMono("Server.FTPWorker.exe");
                try
                {
                    // The upload must mirror the path below DataStorageDir inside the "results"
                    // folder; the test waits up to 60 seconds for both files.
                    string uploaded = Path.Combine(ftp.Root, "results", xml.Substring(GlobalConstants.Common.DataStorageDir.Length + 1));
                    Assert.True(WaitFor(() => File.Exists(uploaded) && File.Exists(Path.Combine(Path.GetDirectoryName(uploaded), affected.Name)), 60), "result not uploaded");
                    // The worker is asked to shut down over its pipe and must exit within 20
                    // seconds; the finally block kills it if it has not.
                    Assert.True(new WorkerPipeClient("FTP").Shutdown());
                    Assert.True(worker.WaitForExit(20000));
                }
                finally
                {
                    if (!worker.HasExited) worker.Kill();
                }
            }
        }

        [Fact]
        public void OnlineTheCameraRunsTheJobOnEachImage()
        {
            RunJob();
            // With a 200 ms interval, going online must produce a new result within 10 seconds.
            window.On(() => { form.Camera.Device.Interval = 200; form.GoOnline(true); return 0; });
            var first = form.Job.LastResult;
            Assert.True(WaitFor(() => form.Job.LastResult != first, 10), "no run online");
            window.On(() => { form.GoOnline(false); return 0; });
            Assert.Equal(CameraMode.Offline, form.Camera.Mode);
        }

        [Fact]
        public void InputSelectorBindsAnOwnToolsImageToTheChosenBlockInput()
        {
            // A block with two image inputs; the sorter's setting lists both inputs, and
            // committing "Second" binds the sorter's InputImage to that input.
            var block = new CogToolBlock();
            block.Inputs.Add(new CogToolBlockTerminal("InputImage", typeof(ICogImage)));
            block.Inputs.Add(new CogToolBlockTerminal("Second", typeof(ICogImage)));
            var sorter = new ResultSorterTool();
            block.Tools.Add(sorter);
            var setting = (ImageToolSetting)ToolSettingContent.Create(sorter, block, null);
            setting.UpdateDisplay();
            var selector = setting.Controls.OfType<InputSelectorControl>().Single();
            Assert.Equal(new object[] { "InputImage", "Second" }, selector.Items.Cast<object>());

            selector.SelectedItem = "Second";
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(selector, new object[] { EventArgs.Empty });
            Assert.Equal("Second", sorter.DataBindings["InputImage"]);
        }
    }
}
