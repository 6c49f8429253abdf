// The program's main window: a job of one camera, its template's settings screen beside the result display.
using Cognex.VisionPro;
using log4net;
using RalveLix.DisplayControls;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalveLix
{
    /// <summary>
    /// The main window: the Job menu creates a job of a template, opens and saves jobs, loads the camera's image
    /// files, runs the job once or puts it online; the job's settings screen is on the left, its result on the right.
    /// </summary>
    public class MainWindow : Form
    {
        private readonly int instance;
        private readonly SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
        private readonly ToolStripMenuItem online = new ToolStripMenuItem("Online") { CheckOnClick = true };

        public MainWindow(int instance)
        {
            this.instance = instance;
            EiService.mainForm = this;
            EiService.MainThread = new MainThreadInvoker(this);
            Text = $"RalveLix - instance {instance}";
            Size = new Size(1100, 800);
            var menu = new MenuStrip();
            var job = new ToolStripMenuItem("Job");
            var create = new ToolStripMenuItem("New");
            foreach (var type in typeof(CommonJobConfiguration).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(CommonJobConfiguration)) && !t.IsAbstract))
            {
                create.DropDownItems.Add(((CommonJobConfiguration)Activator.CreateInstance(type)).TemplateName, null, (s, e) => Guard(() => NewJob(type)));
            }
            online.CheckedChanged += (s, e) => Guard(() => GoOnline(online.Checked));
            job.DropDownItems.AddRange(new ToolStripItem[] { create,
                new ToolStripMenuItem("Open...", null, (s, e) => Guard(() => Ask(new OpenFileDialog(), f => SetJob(JobContainer.Open(f, Camera))))),
                new ToolStripMenuItem("Save...", null, (s, e) => Guard(() => Ask(new SaveFileDialog(), f => Job.Save(f)))),
                new ToolStripMenuItem("Load Images...", null, (s, e) => Guard(() => LoadImages())),
                new ToolStripMenuItem("Run", null, (s, e) => Guard(() => Run(Camera.Device.Acquire()))),
                online,
                new ToolStripMenuItem("Exit", null, (s, e) => Close()) });
            menu.Items.Add(job);
            split.Panel2.Controls.Add(ResultDisplay);
            Controls.Add(split);
            Controls.Add(menu);
            split.SplitterDistance = 300;
            Camera.Device.ImageAcquired += (s, image) => BeginInvoke((Action)(() => Guard(() => Run(image))));
        }

        public CameraConfig Camera { get; } = new CameraConfig { Name = "Cam1" };
        public JobContainer Job { get; private set; }
        public ImageResultDisplay ResultDisplay { get; } = new ImageResultDisplay { Dock = DockStyle.Fill };

        public ImageResultDisplay GetResultDisplay(ICameraConfig camera) => ResultDisplay;

        private CommonTemplateDisplay templateDisplay;

        /// <summary>
        /// A new job of the template (refused when it is not licensed).
        /// </summary>
        public void NewJob(Type template) => SetJob(JobContainer.Create((CommonJobConfiguration)Activator.CreateInstance(template), Camera));

        /// <summary>
        /// Shows the job's settings screen: the template display named after its configuration or one it derives from.
        /// </summary>
        public void SetJob(JobContainer job)
        {
            var type = job.JobConfiguration.GetType();
            Type display;
            while ((display = type.Assembly.GetType(type.FullName.Replace("JobConfiguration", "TemplateDisplay"))) == null)
            {
                type = type.BaseType;
            }
            online.Checked = false;
            Job = job;
            split.Panel1.Controls.Clear();
            split.Panel1.Controls.Add(new Label { Text = job.JobConfiguration.JobNameAnnotated, Dock = DockStyle.Top });
            templateDisplay = (CommonTemplateDisplay)Activator.CreateInstance(display);
            templateDisplay.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(templateDisplay);
            templateDisplay.BringToFront();
            templateDisplay.JobContainer = job;
        }

        public void LoadImages()
        {
            using (var dialog = new OpenFileDialog { Multiselect = true, Filter = "Images|*.bmp;*.png;*.jpg;*.tif|All files|*.*" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Camera.Device.Files.Clear();
                    Camera.Device.Files.AddRange(dialog.FileNames);
                }
            }
        }

        /// <summary>
        /// Runs the job on an image and shows its result; Live only shows the image.
        /// </summary>
        public JobResult Run(ICogImage image)
        {
            if (image == null || Job == null || Camera.Mode == CameraMode.Live)
            {
                ResultDisplay.ShowImage(image);
                return null;
            }
            var result = Job.Run(image);
            ResultDisplay.ShowResult(result);
            if (Camera.Mode != CameraMode.Online)
            {
                // The open settings panels follow the result now shown (the Trays panel's editor needs its image).
                templateDisplay.InspectionSettingsDisplay.ToolSettingsGroup.RefreshPanels(true);
            }
            return result;
        }

        /// <summary>
        /// Online the camera acquires on its own and the job runs on each image; refused when the job is not ready.
        /// </summary>
        public void GoOnline(bool go)
        {
            string message = "No job";
            if (go && (Job == null || !Job.JobConfiguration.OkToGoOnline(out message)))
            {
                online.Checked = false;
                throw new InvalidOperationException(message);
            }
            Camera.Mode = go ? CameraMode.Online : CameraMode.Offline;
        }

        /// <summary>
        /// Tells the server this instance closes on purpose.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Camera.Mode = CameraMode.Offline;
            PipeClient.SendRequestEx("EI-SERVICE", $"CLEAN_SHUTDOWN,{instance};", 2000, out _);
            base.OnFormClosed(e);
        }

        private static void Ask(FileDialog dialog, Action<string> use)
        {
            dialog.Filter = "RalveLix job|*.job|All files|*.*";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                use(dialog.FileName);
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(MainWindow)).Error(ex.Message, ex);
                MessageBox.Show(ex.Message, GlobalSettings.AppName);
            }
        }
    }
}

namespace RalveLix.DisplayControls
{
    /// <summary>
    /// Shows an image or a job result: the image with the result's graphics, the verdict, and the result of each
    /// tool with its features. A shape is edited on it (BeginEditAsync): dragged with the mouse, or replaced by a
    /// shape of another allowed kind, until Accept or Cancel.
    /// </summary>
    public class ImageResultDisplay : UserControl
    {
        private readonly PictureBox picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Black };
        private readonly ListBox tools = new ListBox { Dock = DockStyle.Bottom, Height = 160 };
        private readonly FlowLayoutPanel editBar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30, Visible = false };
        private readonly ComboBox shapes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private ICogImage image;
        private ICogGraphicInteractive editShape, editExtra;
        private System.Threading.Tasks.TaskCompletionSource<bool> edit;
        private Func<CogRegionEditAllowedShapeConstants, ICogGraphicInteractive> createShape;
        private readonly Dictionary<string, List<ICogGraphic>> staticGraphics = new Dictionary<string, List<ICogGraphic>>();
        private Point? dragFrom;
        private double movedX, movedY;

        public ImageResultDisplay()
        {
            var accept = new Button { Text = "Accept", BackColor = Color.LightGreen };
            var cancel = new Button { Text = "Cancel", BackColor = Color.LightPink };
            accept.Click += (s, e) => EndEdit(true);
            cancel.Click += (s, e) => EndEdit(false);
            shapes.SelectionChangeCommitted += (s, e) => ChooseShape((CogRegionEditAllowedShapeConstants)shapes.SelectedItem);
            editBar.Controls.AddRange(new Control[] { accept, cancel, shapes });
            Controls.AddRange(new Control[] { picture, tools, editBar });
            picture.MouseDown += (s, e) => dragFrom = e.Location;
            picture.MouseUp += (s, e) => dragFrom = null;
            picture.MouseMove += (s, e) => Drag(e.Location);
        }

        public JobResult DisplayedResult { get; private set; }

        /// <summary>
        /// Raised on each move of the shape that BeginEdit edits, and when its edit is accepted or canceled.
        /// </summary>
        public event CogChangedEventHandler ShapeChanged;
        public event EventHandler EditAccepted;
        public event EventHandler EditCanceled;

        public void ClearGraphics(string name)
        {
            staticGraphics.Remove(name);
            Redraw();
        }

        public void AddStaticGraphic(ICogGraphic graphic, string name)
        {
            if (!staticGraphics.TryGetValue(name, out var graphics)) staticGraphics[name] = graphics = new List<ICogGraphic>();
            graphics.Add(graphic);
            Redraw();
        }

        /// <summary>
        /// Edits the shape that property holds on subject in place over image; EditAccepted or EditCanceled ends it.
        /// </summary>
        public void BeginEdit(ICogImage image, object subject, PropertyInfo property, bool allowShapeChange, bool showExtra)
        {
            BeginEditAsync(image, (ICogShape)property.GetValue(subject), null, null, 0).ContinueWith(
                t => (t.Result ? EditAccepted : EditCanceled)?.Invoke(this, EventArgs.Empty), TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Shows image alone (its static graphics cleared).
        /// </summary>
        public void ShowImage(ICogImage image)
        {
            this.image = image;
            DisplayedResult = null;
            staticGraphics.Clear();
            tools.Items.Clear();
            Redraw();
        }

        public void ShowResult(JobResult result)
        {
            ShowImage(result.Images.FirstOrDefault());
            DisplayedResult = result;
            tools.Items.Add($"{result.JobName}: {(result.Passed ? "PASS" : "FAIL")}");
            foreach (var tool in result.ToolResults)
            {
                tools.Items.Add($"  {tool.ToolName}: {(tool.Passed ? "PASS" : "FAIL")}");
                tools.Items.AddRange(tool.Features.Select(f => (object)$"    {f.Name} = {f.ValueText ?? f.Value.ToString()}").ToArray());
            }
            Redraw();
        }

        /// <summary>
        /// Edits region in place over image (with a further graphic, e.g. a direction): true when the user
        /// accepts, false on cancel (which moves it back) or when another edit begins. Choosing another allowed kind
        /// of shape replaces the edited one by createShape's; on accept the caller takes region or the shape
        /// createShape made.
        /// </summary>
        public System.Threading.Tasks.Task<bool> BeginEditAsync(ICogImage image, ICogShape region, ICogGraphicInteractive extra,
            Func<CogRegionEditAllowedShapeConstants, ICogGraphicInteractive> createShape, CogRegionEditAllowedShapeConstants allowed)
        {
            EndEdit(false);
            this.image = image;
            editShape = region;
            editExtra = extra;
            this.createShape = createShape;
            movedX = movedY = 0;
            shapes.Items.Clear();
            shapes.Items.AddRange(Enum.GetValues(typeof(CogRegionEditAllowedShapeConstants)).Cast<CogRegionEditAllowedShapeConstants>()
                .Where(k => k != CogRegionEditAllowedShapeConstants.All && allowed.HasFlag(k)).Cast<object>().ToArray());
            editBar.Visible = true;
            edit = new System.Threading.Tasks.TaskCompletionSource<bool>();
            Redraw();
            return edit.Task;
        }

        /// <summary>
        /// The edited shape becomes a new one of the kind.
        /// </summary>
        public void ChooseShape(CogRegionEditAllowedShapeConstants kind)
        {
            editShape = createShape(kind) ?? editShape;
            Redraw();
        }

        public void EndEdit(bool accept)
        {
            editBar.Visible = false;
            if (!accept) Move(-movedX, -movedY);
            editShape = editExtra = null;
            edit?.TrySetResult(accept);
            Redraw();
        }

        /// <summary>
        /// Moves the edited shape by the mouse's move, in the shape's own space.
        /// </summary>
        private void Drag(Point to)
        {
            if (dragFrom == null || editShape == null || image == null) return;
            double scale = Math.Min((double)picture.Width / image.Width, (double)picture.Height / image.Height);
            var toShape = image.GetTransform(editShape.SelectedSpaceName == "." ? image.SelectedSpaceName : editShape.SelectedSpaceName, "#");
            toShape.MapPoint(dragFrom.Value.X / scale, dragFrom.Value.Y / scale, out double x0, out double y0);
            toShape.MapPoint(to.X / scale, to.Y / scale, out double x1, out double y1);
            Move(x1 - x0, y1 - y0);
            dragFrom = to;
        }

        public void Move(double dx, double dy)
        {
            switch (editShape)
            {
                case CogRectangle r: r.X += dx; r.Y += dy; break;
                case CogCircle c: c.CenterX += dx; c.CenterY += dy; break;
                case CogEllipse e: e.CenterX += dx; e.CenterY += dy; break;
                case CogRectangleAffine a: a.CenterX += dx; a.CenterY += dy; break;
                case CogCircularArc a: a.CenterX += dx; a.CenterY += dy; break;
                case CogCircularAnnulusSection a: a.CenterX += dx; a.CenterY += dy; break;
                case CogLineSegment l: l.StartX += dx; l.StartY += dy; l.EndX += dx; l.EndY += dy; break;
            }
            movedX += dx;
            movedY += dy;
            ShapeChanged?.Invoke(editShape, new CogChangedEventArgs(0));
            Redraw();
        }

        private void Redraw()
        {
            var old = picture.Image;
            picture.Image = image == null ? null : ResultGraphics.Draw(DisplayedResult, image);
            if (picture.Image != null && (editShape != null || staticGraphics.Count > 0))
            {
                using (var g = Graphics.FromImage(picture.Image))
                {
                    foreach (var graphic in staticGraphics.Values.SelectMany(l => l)) ResultGraphics.Draw(g, image, graphic);
                    if (editShape != null) ResultGraphics.Draw(g, image, editShape);
                    if (editExtra is CogCompositeShape extra) ResultGraphics.Draw(g, image, extra.EnclosingRectangle(CogCopyShapeConstants.GeometryOnly));
                }
            }
            old?.Dispose();
        }
    }
}
