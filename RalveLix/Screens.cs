// The program's screens: a template's settings screen of tool panels, the tool settings, the small controls and
// dialogs the panels use, each in its plainest form.
using Cognex.VisionPro;
using Cognex.VisionPro.CalibFix;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.ImageProcessing;
using Cognex.VisionPro.ToolBlock;
using log4net;
using RalveLix.DisplayControls;
using RalveLix.Settings.InspectionSettingPanels;
using RalveLix.ToolSettingsContent;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RalveLix
{
    /// <summary>
    /// The program as a whole: its start.
    /// </summary>
    public static class EiService
    {
        /// <summary>
        /// Runs work on the program's main thread, the one its windows live on.
        /// </summary>
        public static MainThreadInvoker MainThread { get; set; } = new MainThreadInvoker(null);

        public static MainWindow mainForm { get; set; }

        /// <summary>
        /// RalveLix.exe --source=Registry --instance=N: instance N of the program, answering VERSION on its pipe
        /// (EI-N); a deliberate exit tells the server (CLEAN_SHUTDOWN,N; to EI-SERVICE).
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            string instanceArg = args.FirstOrDefault(a => a.StartsWith("--instance="));
            int instance = instanceArg == null ? 1 : int.Parse(instanceArg.Substring("--instance=".Length));
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var pipe = StartPipe(instance);
            Application.Run(new MainWindow(instance));
            pipe.Stop();
        }

        public static PipeServer StartPipe(int instance)
        {
            var pipe = new PipeServer { Instance = instance };
            pipe.Actions.Add("VERSION", (ss, log, args) => ss.WriteString(Assembly.GetExecutingAssembly().GetName().Version.ToString()));
            pipe.Start();
            LogManager.GetLogger(typeof(EiService)).Info($"Instance {instance} answers on pipe {pipe.PipeName}");
            return pipe;
        }
    }

    /// <summary>
    /// Runs work on the thread of the window it is given (the program's main window); without one, on the
    /// calling thread.
    /// </summary>
    public class MainThreadInvoker
    {
        private readonly Control window;

        public MainThreadInvoker(Control window)
        {
            this.window = window;
        }

        private readonly List<Action> running = new List<Action>();

        /// <summary>
        /// Runs action; an action asked for again from inside its own run (a refresh that raises the change it
        /// refreshes on) is not run twice.
        /// </summary>
        public void Invoke(Action action)
        {
            if (window?.InvokeRequired == true)
            {
                window.Invoke(new Action(() => Invoke(action)));
                return;
            }

            lock (running)
            {
                if (running.Contains(action)) return;
                running.Add(action);
            }
            try
            {
                action();
            }
            finally
            {
                lock (running) running.Remove(action);
            }
        }
    }

    /// <summary>
    /// A node of a job script's tool tree: a tool block or tool the script can reach.
    /// </summary>
    public class ToolNode : TreeNode
    {
        public ToolNode(CommonJobConfiguration job, CSharpScriptDefinition script, string text, string name, string toolTip, string imageKey = null, string selectedImageKey = null) : base(text)
        {
            Job = job;
            Script = script;
            Name = name;
            ToolTipText = toolTip;
            ImageKey = imageKey;
            SelectedImageKey = selectedImageKey;
        }

        public CommonJobConfiguration Job { get; }
        public CSharpScriptDefinition Script { get; }
    }

    /// <summary>
    /// Texts the screens show.
    /// </summary>
    public static class ResourceText
    {
        public const string PostToolBlock = "Post Tool Block";
        public const string PostToolBlockDescription = "The tool block that runs after the ViDi tool, on its results";
    }

    /// <summary>
    /// The editor of a ViDiTool.
    /// </summary>
    public class ViDiToolEdit : Control
    {
    }

    /// <summary>
    /// A template's settings screen: the panels of its tools (LoadToolSettings) and the panel of its script.
    /// </summary>
    public class CommonTemplateDisplay : UserControl
    {
        protected JobContainer m_jobContainer;

        public CommonTemplateDisplay()
        {
            InspectionSettingsDisplay = new InspectionSettingsDisplay { Dock = DockStyle.Fill };
            Controls.Add(InspectionSettingsDisplay);
        }

        public InspectionSettingsDisplay InspectionSettingsDisplay { get; }

        public JobContainer JobContainer
        {
            get => m_jobContainer;
            set
            {
                m_jobContainer = value;
                LoadToolSettings();
                AddScriptSettingPanel(value.JobConfiguration.Scripts, "Scripting", "");
            }
        }

        protected virtual void LoadToolSettings()
        {
        }

        /// <summary>
        /// A panel of the tools of type T in the tool block, each shown by the setting whose constructor takes a T
        /// (else a plain ImageToolSetting); the panel's Add button puts a new T into the block.
        /// </summary>
        protected ToolSettingPanel AddToolSettingPanel<T>(CogToolBlock toolBlock, string title, string prefix = "", bool expanded = false, bool enableImageSelection = true, bool defaultVisible = true) where T : ICogTool
        {
            if (!JobContainer.JobConfiguration.GetJobSetting(prefix + title + "_Visible", defaultVisible))
            {
                return null;
            }
            var panel = new ToolSettingPanel(JobContainer, prefix + title) { EnableImageSelection = enableImageSelection, ToolType = typeof(T), ToolBlock = toolBlock };
            foreach (T tool in toolBlock.Tools.OfType<T>())
            {
                panel.Add(ToolSettingContent.Create(tool, toolBlock, JobContainer), true);
            }
            panel.Expand(expanded);
            InspectionSettingsDisplay.ToolSettingsGroup.Add(panel);
            return panel;
        }

        protected ToolSettingPanel AddToolBlockSettingPanel(CogToolBlock toolBlock, JobContainer job, string title, EventHandler edited, bool allowCreateDelete, bool expanded, bool enableImageSelection)
        {
            var panel = new ToolSettingPanel(job, title) { EnableImageSelection = enableImageSelection };
            var setting = new ToolBlockSetting(toolBlock, null, job) { AllowCreateDelete = allowCreateDelete };
            if (edited != null)
            {
                setting.ToolBlockEdited += edited;
            }
            panel.Add(setting, true);
            panel.Expand(expanded);
            InspectionSettingsDisplay.ToolSettingsGroup.Add(panel);
            return panel;
        }

        /// <summary>
        /// The panel of the block's calibration (fixture) tools.
        /// </summary>
        protected ToolSettingPanel AddCalibratePanel(CommonJobConfiguration config, CogToolBlock toolBlock, string prefix) =>
            AddToolSettingPanel<CogFixtureTool>(toolBlock, "Calibration", prefix);

        /// <summary>
        /// The panel of the block's image filter tools; edited is raised when one of them has been edited.
        /// </summary>
        protected ToolSettingPanel AddFilterPanel(CogToolBlock toolBlock, string title, EventHandler edited)
        {
            var panel = AddToolSettingPanel<CogIPOneImageTool>(toolBlock, title);
            panel.ToolEdited += edited;
            return panel;
        }

        /// <summary>
        /// The panel of the tool blocks the block holds.
        /// </summary>
        protected ToolSettingPanel AddCustomToolBlockPanel(CogToolBlock toolBlock, string title) => AddToolSettingPanel<CogToolBlock>(toolBlock, title);

        protected ToolSettingPanel AddScriptSettingPanel(CSharpScriptDefinition scripts, string title, string prefix)
        {
            var panel = new ToolSettingPanel(JobContainer, prefix + title) { EnableImageSelection = false };
            panel.Add(new ScriptSetting(scripts), false);
            InspectionSettingsDisplay.ToolSettingsGroup.Add(panel);
            return panel;
        }

        /// <summary>
        /// The job runs the edited block, linked to the job's image.
        /// </summary>
        protected void TbSetting_ToolBlockEdited(object sender, EventArgs e)
        {
            var toolBlock = ((ToolBlockSetting)sender).ToolBlock;
            VisionProToolProperties.UpdateLinks(toolBlock);
            JobContainer.ToolBlocks[0] = toolBlock;
        }

        protected void FilterSetting_ToolBlockEdited(object sender, EventArgs e) => VisionProToolProperties.UpdateLinks(JobContainer.ToolBlocks[0]);
    }

    /// <summary>
    /// Chooses the tool block input terminal an image input of a tool (its DestinationPath) takes.
    /// </summary>
    public class InputSelectorControl : ComboBox
    {
        public ICogTool Tool { get; set; }
        public CogToolBlock ToolBlock { get; set; }
        public PropertyUsage LinkType { get; set; }
        public string DestinationPath { get; set; }
        public bool AutoSizeDropDownWidth { get; set; }
        public bool AllowNone { get; set; }

        public void UpdateDisplay()
        {
            Items.Clear();
            if (ToolBlock == null)
            {
                return;
            }
            Items.AddRange(ToolBlock.Inputs.Where(t => typeof(ICogImage).IsAssignableFrom(t.ValueType)).Select(t => (object)t.Name).ToArray());
            DropDownWidth = AutoSizeDropDownWidth ? Math.Max(Width, Items.Cast<string>().Select(i => TextRenderer.MeasureText(i, Font).Width).DefaultIfEmpty().Max()) : Width;
            SelectedItem = Tool is EiToolBase tool && DestinationPath != null && tool.DataBindings.TryGetValue(DestinationPath, out string source) ? source : null;
        }

        /// <summary>
        /// The chosen block input becomes the source of the tool's DestinationPath.
        /// </summary>
        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            if (Tool is EiToolBase tool && SelectedItem != null)
            {
                tool.DataBindings[DestinationPath] = (string)SelectedItem;
            }
            base.OnSelectionChangeCommitted(e);
        }
    }

    /// <summary>
    /// A number box of double values shown in FormatString; without MaximumInclusive the values stay one step
    /// below Maximum.
    /// </summary>
    public class EiUpDown : NumericUpDown
    {
        private double maximum = 100;
        private bool maximumInclusive = true;

        public string FormatString { get; set; }
        public bool MaximumInclusive { get => maximumInclusive; set { maximumInclusive = value; Maximum = maximum; } }
        public new double Maximum { get => maximum; set { maximum = value; base.Maximum = (decimal)value - (maximumInclusive ? 0 : Increment); } }
        public new double Minimum { get => (double)base.Minimum; set => base.Minimum = (decimal)value; }
        public new double Value { get => (double)base.Value; set => base.Value = (decimal)value; }

        protected override void UpdateEditText() => Text = Value.ToString(FormatString);
    }

    /// <summary>
    /// A titled panel of settings: its header shows or hides them (and the panel's own controls, if it has any, above
    /// them); Add makes a new tool of its ToolType.
    /// </summary>
    public class ToolSettingPanel : UserControl
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(ToolSettingPanel));
        protected Label lblEditTool = new Label { Visible = false };
        protected Label toolNumber = new Label { Visible = false };
        protected Button btnAddTool = new Button { Visible = false };
        protected Button btnDeleteTool = new Button { Visible = false };
        private const int HeaderHeight = 26;
        private readonly Button header = new Button { Dock = DockStyle.Top, Height = HeaderHeight, TextAlign = ContentAlignment.MiddleLeft };
        private readonly Button add = new Button { Text = "Add", Width = 50, Height = HeaderHeight - 4, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly List<ToolSettingContent> contents = new List<ToolSettingContent>();

        public ToolSettingPanel(JobContainer job, string title, bool multiTools = false, bool allowCreateAdd = true)
        {
            Job = job;
            Width = 240;
            BorderStyle = BorderStyle.FixedSingle;
            MultiTools = multiTools;
            AllowCreateAdd = allowCreateAdd;
            header.Text = title;
            header.Click += (s, e) => Expand(!Expanded);
            add.Click += (s, e) => AddTool();
            Controls.Add(header);
            Controls.AddRange(new Control[] { lblEditTool, toolNumber, btnAddTool, btnDeleteTool });
            header.Controls.Add(add);
            add.Left = Width - add.Width - 8;
            Expand(false);
        }

        public ToolSettingPanel() : this(null, "")
        {
        }

        public JobContainer Job { get; }
        public JobContainer JobContainer => Job;
        public bool AllowCreateAdd { get; set; }
        public bool MultiTools { get; set; }
        public bool Expanded { get; private set; }
        public bool EnableImageSelection { get; set; } = true;
        public Type ToolType { get; set; }
        public CogToolBlock ToolBlock { get; set; }
        public IReadOnlyList<ToolSettingContent> Contents => contents;

        /// <summary>
        /// Raised when a tool of the panel has been edited in its editor.
        /// </summary>
        public event EventHandler ToolEdited;

        public void Add(ToolSettingContent content, bool attachEvents)
        {
            content.Panel = this;
            contents.Add(content);
            Controls.Add(content);
            content.AttachSubject();
            if (attachEvents)
            {
                content.AttachEvents();
            }
            Expand(Expanded);
        }

        public void RemoveAt(int index)
        {
            Controls.Remove(contents[index]);
            contents.RemoveAt(index);
        }

        public void Expand(bool expand)
        {
            Expanded = expand;
            add.Visible = ToolType != null && AllowCreateAdd;
            int top = Math.Max(HeaderHeight, Controls.Cast<Control>().Where(c => !(c is ToolSettingContent))
                .Except(new Control[] { header, lblEditTool, toolNumber, btnAddTool, btnDeleteTool }).Select(c => c.Bottom).DefaultIfEmpty(0).Max());
            contents.ForEach(c => { c.Top = top; top += c.Height; });
            Height = expand ? top + 4 : HeaderHeight;
            if (expand)
            {
                contents.ForEach(c => c.UpdateDisplay());
            }
        }

        /// <summary>
        /// Called after each run of the panel's job.
        /// </summary>
        public virtual void OnJobComplete()
        {
        }

        public void AddTool()
        {
            ICogTool tool = ToolSettingContent.Create(null, ToolBlock, Job, ToolType).CreateTool(null, ToolType);
            ToolBlock.Tools.Add(tool);
            Add(ToolSettingContent.Create(tool, ToolBlock, Job), true);
            Expand(true);
        }

        /// <summary>
        /// Opens the editor of the panel's (first) tool; ToolEdited follows its close.
        /// </summary>
        public void EditTool()
        {
            var content = contents.FirstOrDefault();
            if (content?.Tool == null)
            {
                return;
            }
            var display = (ToolEditDisplay)CloseableDisplay.CreateOrActivateCloseableDisplay(typeof(ToolEditDisplay));
            display.Edit(content.Tool, () =>
            {
                content.OnToolEdited();
                ToolEdited?.Invoke(content, EventArgs.Empty);
                content.UpdateDisplay();
            });
        }
    }

    /// <summary>
    /// The marks of a pass and a fail in the screens' texts.
    /// </summary>
    public static class Strings
    {
        public const string PassSymbol = " \u2714";
        public const string FailSymbol = " \u2718";
    }

    public class EiComboBox : ComboBox
    {
        public bool AutoSizeDropDownWidth { get; set; }
    }

    /// <summary>
    /// A heading between the panels of a settings screen.
    /// </summary>
    public class ToolSettingBanner : Label
    {
        public ToolSettingBanner()
        {
            Font = new Font(Font, FontStyle.Bold);
            Height = 24;
        }

        public string Title { get => Text; set => Text = value; }
    }

    /// <summary>
    /// The program's own tools the panels show; each runs on its input image.
    /// </summary>
    [Serializable] public class ImageMaskTool : CogImageToolBase { public ImageMaskTool() { } protected ImageMaskTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class PointFeaturesFinderTool : CogImageToolBase { public PointFeaturesFinderTool() { } protected PointFeaturesFinderTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class PoseComputeTool : CogImageToolBase { public PoseComputeTool() { } protected PoseComputeTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class Geometry2DTool : CogImageToolBase { public Geometry2DTool() { } protected Geometry2DTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class CrossSectionTool : CogImageToolBase { public CrossSectionTool() { } protected CrossSectionTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class EiCopyRegionTool : CogImageToolBase { public EiCopyRegionTool() { } protected EiCopyRegionTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class ParallelTool : CogImageToolBase { public ParallelTool() { } protected ParallelTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class Fixture3DTool : CogImageToolBase { public Fixture3DTool() { } protected Fixture3DTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class Geometry3DTool : CogImageToolBase { public Geometry3DTool() { } protected Geometry3DTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class PlaneFixture3DTool : CogImageToolBase { public PlaneFixture3DTool() { } protected PlaneFixture3DTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class RangeImageSliceTool : CogImageToolBase { public RangeImageSliceTool() { } protected RangeImageSliceTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
    [Serializable] public class PlaneFlatnessTool : CogImageToolBase { public PlaneFlatnessTool() { } protected PlaneFlatnessTool(SerializationInfo i, StreamingContext c) : base(i, c) { } }
}

namespace RalveLix.Settings.InspectionSettingPanels
{
    /// <summary>
    /// The scrolling column of a settings screen's panels.
    /// </summary>
    public class InspectionSettingsDisplay : FlowLayoutPanel
    {
        public InspectionSettingsDisplay()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            AutoScroll = true;
        }

        public ControlCollection ToolSettingsGroup => Controls;
    }
}

namespace RalveLix.ToolSettingsContent
{
    public enum SourceType
    {
        CogTool
    }

    /// <summary>
    /// The settings of one tool in a panel.
    /// </summary>
    public class ToolSettingContent : UserControl
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(ToolSettingContent));

        protected Type m_toolType;
        protected ICogTool m_tool;
        protected ICogTool m_parent;
        protected JobContainer m_job;
        protected ToolResult m_result;
        protected Label lblNote = new Label { Location = new Point(3, 3), Size = new Size(100, 17) };
        private readonly List<(PropertyInfo Property, Control Control, bool Refresh)> bindings = new List<(PropertyInfo, Control, bool)>();

        public ToolSettingContent()
        {
            Controls.Add(lblNote);
        }

        public ToolSettingPanel Panel { get; set; }
        public ICogTool Tool => m_tool;
        public bool EnableImageSelection => Panel?.EnableImageSelection ?? true;

        /// <summary>
        /// The setting of the tool's type (toolType without a tool): the setting class whose constructor takes (tool,
        /// parent, job), else an ImageToolSetting.
        /// </summary>
        public static ToolSettingContent Create(ICogTool tool, ICogTool parent, JobContainer job, Type toolType = null)
        {
            toolType ??= tool.GetType();
            var type = typeof(ToolSettingContent).Assembly.GetTypes().FirstOrDefault(t => typeof(ToolSettingContent).IsAssignableFrom(t)
                && t.GetConstructors().Any(c => c.GetParameters().Length == 3 && c.GetParameters()[0].ParameterType == toolType));
            return type != null ? (ToolSettingContent)Activator.CreateInstance(type, tool, parent, job) : new ImageToolSetting(tool, parent, job) { m_toolType = toolType };
        }

        public static ToolSettingContent CreateContent(ICogTool tool, ICogTool parent, JobContainer job) => Create(tool, parent, job);

        /// <summary>
        /// The tool's result in the job's last run.
        /// </summary>

        protected T CastToolResult<T>(JobResult jobResult = null) where T : ToolResult
        {
            m_result ??= (jobResult ?? m_job?.LastResult)?.ToolResults.FirstOrDefault(r => r.Tool == m_tool);
            return m_result as T;
        }

        public virtual void UpdateDisplay()
        {
            foreach (var (property, control, _) in bindings.Where(b => m_tool != null))
            {
                object value = property.GetValue(m_tool);
                if (control is CheckBox check) check.Checked = (bool)value;
                if (control is EiUpDown upDown) upDown.Value = Convert.ToDouble(value);
            }
        }

        public virtual bool SkipCopyingDataBindings => false;

        public virtual void OnModeChanged(CameraMode mode)
        {
        }

        public virtual ICogTool CreateTool(ICogTool tool, Type toolType = null) => (ICogTool)Activator.CreateInstance(toolType ?? m_toolType);

        public virtual void AttachEvents()
        {
        }

        public virtual void DetachEvents()
        {
        }

        public virtual void AttachSubject()
        {
        }

        public virtual void OnToolEdited()
        {
        }

        /// <summary>
        /// Binds a property of the tool to a check box or number box (within minimum and maximum when given):
        /// a change of the control sets it, with refresh the display is brought up to date after.
        /// </summary>
        protected void AddPropertyBinding1Limit(SourceType source, PropertyInfo property, Control control, object minimum = null, object maximum = null, bool refresh = false)
        {
            bindings.Add((property, control, refresh));
            if (control is CheckBox check) check.CheckedChanged += (s, e) => SetBound(property, check.Checked, refresh);
            if (control is EiUpDown upDown)
            {
                if (minimum != null) upDown.Minimum = Convert.ToDouble(minimum);
                if (maximum != null) upDown.Maximum = Convert.ToDouble(maximum);
                upDown.ValueChanged += (s, e) => SetBound(property, Convert.ChangeType(upDown.Value, property.PropertyType), refresh);
            }
        }

        private void SetBound(PropertyInfo property, object value, bool refresh)
        {
            if (m_tool == null || Equals(property.GetValue(m_tool), value)) return;
            property.SetValue(m_tool, value);
            if (refresh) UpdateDisplay();
        }
    }

    /// <summary>
    /// The settings of a tool that runs on an image: its name and the block input its image comes from.
    /// </summary>
    public class ImageToolSetting : ToolSettingContent
    {
        protected InputSelectorControl cmbInputImage = new InputSelectorControl { Location = new Point(105, 0), Width = 100, DropDownStyle = ComboBoxStyle.DropDownList };

        public ImageToolSetting()
        {
            Size = new Size(209, 24);
            Controls.Add(cmbInputImage);
        }

        public ImageToolSetting(ICogTool tool, ICogTool parent, JobContainer job) : this()
        {
            m_toolType = tool?.GetType();
            m_tool = tool;
            m_parent = parent;
            m_job = job;
            lblNote.Text = tool?.Name;
        }

        public override void UpdateDisplay()
        {
            base.UpdateDisplay();
            cmbInputImage.Visible = EnableImageSelection && m_tool is EiToolBase;
            cmbInputImage.Tool = m_tool;
            cmbInputImage.ToolBlock = m_parent as CogToolBlock;
            cmbInputImage.DestinationPath ??= "InputImage";
            cmbInputImage.UpdateDisplay();
        }

        /// <summary>
        /// A selector's choice, which the selector has bound to the tool's input already.
        /// </summary>
        protected void InputImage_SelectionChangeCommitted(object sender, EventArgs e)
        {
        }
    }

    /// <summary>
    /// A tool block of the job: edit it, and with AllowCreateDelete make a new one or remove it.
    /// </summary>
    public class ToolBlockSetting : ToolSettingContent
    {
        private readonly Button create = new Button { Text = "Create", Location = new Point(80, 3) };
        private readonly Button delete = new Button { Text = "Delete", Location = new Point(155, 3), Width = 50 };

        public ToolBlockSetting(CogToolBlock toolBlock, ICogTool parent, JobContainer job)
        {
            m_toolType = typeof(CogToolBlock);
            m_tool = toolBlock;
            m_parent = parent;
            m_job = job;
            Size = new Size(209, 30);
            Controls.Remove(lblNote);
            var edit = new Button { Text = "Edit...", Location = new Point(3, 3) };
            edit.Click += (s, e) => Panel.EditTool();
            create.Click += (s, e) =>
            {
                m_tool = CreateTool(null);
                ToolBlockCreated?.Invoke(this, EventArgs.Empty);
            };
            delete.Click += (s, e) =>
            {
                m_tool = null;
                ToolBlockDeleted?.Invoke(this, EventArgs.Empty);
            };
            Controls.AddRange(new Control[] { edit, create, delete });
        }

        public event EventHandler ToolBlockCreated;
        public event EventHandler ToolBlockDeleted;
        public event EventHandler ToolBlockEdited;

        public CogToolBlock ToolBlock => (CogToolBlock)m_tool;
        public bool AllowCreateDelete { get; set; }

        public override void UpdateDisplay()
        {
            create.Visible = delete.Visible = AllowCreateDelete;
        }

        public override void OnToolEdited() => ToolBlockEdited?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The job's C# script: the body of its Run, with the script object's members (Passed, JobResult,
    /// JobContainer) at hand.
    /// </summary>
    public class ScriptSetting : ToolSettingContent
    {
        public ScriptSetting(CSharpScriptDefinition scripts)
        {
            Size = new Size(230, 160);
            Controls.Remove(lblNote);
            // Sized as well as docked: Mono gives a docked box its own size back when the window creates it.
            var code = new TextBox { Multiline = true, Size = ClientSize, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Font = new Font(FontFamily.GenericMonospace, 9), Text = scripts.Code };
            code.TextChanged += (s, e) => scripts.Code = code.Text;
            Controls.Add(code);
        }
    }
}

namespace RalveLix.DisplayControls
{
    /// <summary>
    /// A window of which the program shows one of each kind.
    /// </summary>
    public class CloseableDisplay : Form
    {
        protected Label lblTitle = new Label { Dock = DockStyle.Top, Height = 20 };

        public CloseableDisplay()
        {
            Controls.Add(lblTitle);
        }

        public string Title { get => lblTitle.Text; set => Text = lblTitle.Text = value; }

        /// <summary>
        /// Places the window with its corner mine beside the corner theirs of control.
        /// </summary>
        public void AlignDisplay(Control control, ContentAlignment theirs, ContentAlignment mine)
        {
            var r = control.RectangleToScreen(control.ClientRectangle);
            int x = theirs.ToString().EndsWith("Right") ? r.Right : theirs.ToString().EndsWith("Left") ? r.Left : r.Left + r.Width / 2;
            int y = theirs.ToString().StartsWith("Bottom") ? r.Bottom : theirs.ToString().StartsWith("Top") ? r.Top : r.Top + r.Height / 2;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(mine.ToString().EndsWith("Right") ? x - Width : x, mine.ToString().StartsWith("Bottom") ? y - Height : y);
        }

        public static List<CloseableDisplay> VisibleDisplays { get; } = new List<CloseableDisplay>();

        public static bool DisplayVisible(Type type) => VisibleDisplays.Any(d => d.GetType() == type);

        public static CloseableDisplay CreateOrActivateCloseableDisplay(Type type)
        {
            var display = VisibleDisplays.FirstOrDefault(d => d.GetType() == type) ?? (CloseableDisplay)Activator.CreateInstance(type);
            VisibleDisplays.Remove(display);
            VisibleDisplays.Add(display);
            return display;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            VisibleDisplays.Remove(this);
            base.OnFormClosed(e);
        }
    }

    /// <summary>
    /// Edits one tool: in its own editor when it names one, else in a property grid.
    /// </summary>
    public class ToolEditDisplay : CloseableDisplay
    {
        private Action closed;

        public ToolEditDisplay()
        {
            FormClosed += (s, e) => closed();
        }

        public Control EditControl { get; private set; }

        public void Edit(ICogTool tool, Action closed)
        {
            this.closed = closed;
            Controls.Clear();
            var editorType = tool is EiToolBase eiTool ? eiTool.EditControl : null;
            EditControl = editorType != null ? (Control)Activator.CreateInstance(editorType) : new PropertyGrid { SelectedObject = tool };
            EditControl.Dock = DockStyle.Fill;
            Controls.Add(EditControl);
            Text = tool.Name;
            Show();
        }
    }

    /// <summary>
    /// Asks for a line of text.
    /// </summary>
    public class TextInputDialog : CloseableDisplay
    {
        private readonly TextBox text = new TextBox { Dock = DockStyle.Top };
        private readonly Label prompt = new Label { Dock = DockStyle.Top };

        public TextInputDialog()
        {
            Size = new Size(320, 120);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.AddRange(new Control[] { ok, text, prompt });
            AcceptButton = ok;
        }

        public string Input => text.Text;

        public Task<DialogResult> GetTextInputAsync(string message, string title)
        {
            prompt.Text = message;
            Text = title;
            return Task.FromResult(ShowDialog());
        }
    }
}

namespace RalveLix.Utility
{
}

namespace RalveLix.DisplayControls
{
    /// <summary>
    /// The displays' shared log.
    /// </summary>
    public static class EiDisplay
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(EiDisplay));
    }
}

namespace RalveLix
{
    public static class ToolSettingsGroupExtensions
    {
        /// <summary>
        /// Each settings panel takes the job's last result (shown again when open).
        /// </summary>
        public static void RefreshPanels(this Control.ControlCollection panels, bool expandedOnly)
        {
            foreach (var panel in panels.OfType<ToolSettingPanel>().Where(p => p.Expanded || !expandedOnly))
            {
                panel.OnJobComplete();
                panel.Expand(panel.Expanded);
            }
        }
    }
}
