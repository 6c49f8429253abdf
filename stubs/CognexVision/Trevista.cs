// Stand-in for VisionPro's Trevista tool (Cognex.VisionPro.Trevista and .Internal), written from the
// product's callers in RalveLix (TrevistaToolResult, TrevistaJobConfiguration, TrevistaToolSetting). No
// Trevista licence exists on these machines: every run ends in Error, the tool not being licensed, and
// makes no output image.
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro.Trevista
{
    public enum CogTrevistaProcessorTypeConstants { TTPSonly, CPUOnly, GPUIfAvailable }

    /// <summary>
    /// The outputs, in the order CogEnabledImagesListBox lists them.
    /// </summary>
    public enum CogTrevistaOutputImageConstants { Contour, Depth, Greyscale, ShapeHorizontal, ShapeVertical }

    public static class CogTrevista
    {
        /// <summary>
        /// These machines have no GPU for Trevista.
        /// </summary>
        public static bool IsGpuAvailable => false;
    }

    /// <summary>
    /// The settings of one output image; Changed reports SfEnabled, SfBlackLevel or SfWhiteLevel.
    /// </summary>
    [Serializable]
    public class CogTrevistaCommonImageParams
    {
        public const long SfEnabled = 1, SfBlackLevel = 4, SfWhiteLevel = 8;
        private bool enabled;
        private double blackLevel, whiteLevel;

        internal CogTrevistaCommonImageParams(string name, bool enabled, double blackLevel, double whiteLevel)
        {
            Name = name;
            this.enabled = enabled;
            this.blackLevel = blackLevel;
            this.whiteLevel = whiteLevel;
        }

        [field: NonSerialized]
        public event CogChangedEventHandler Changed;

        internal string Name { get; }
        public bool Enabled { get => enabled; set { enabled = value; Changed?.Invoke(this, new CogChangedEventArgs(SfEnabled)); } }
        public double BlackLevel { get => blackLevel; set { blackLevel = value; Changed?.Invoke(this, new CogChangedEventArgs(SfBlackLevel)); } }
        public double WhiteLevel { get => whiteLevel; set { whiteLevel = value; Changed?.Invoke(this, new CogChangedEventArgs(SfWhiteLevel)); } }
    }

    [Serializable]
    public class CogTrevistaRunParams
    {
        public CogTrevistaProcessorTypeConstants ProcessorType { get; set; } = CogTrevistaProcessorTypeConstants.CPUOnly;

        /// <summary>
        /// One entry per CogTrevistaOutputImageConstants value, in its order; Depth starts disabled.
        /// </summary>
        internal CogTrevistaCommonImageParams[] ImageParams { get; } =
        {
            new CogTrevistaCommonImageParams("Contour", true, 0, 0.5),
            new CogTrevistaCommonImageParams("Depth", false, -1, 1),
            new CogTrevistaCommonImageParams("Greyscale", true, 0, 1),
            new CogTrevistaCommonImageParams("ShapeHorizontal", true, -0.5, 0.5),
            new CogTrevistaCommonImageParams("ShapeVertical", true, -0.5, 0.5)
        };

        /// <summary>
        /// Null: no run made an output.
        /// </summary>
        public int[] CreateFloatHistogram(CogTrevistaOutputImageConstants image, int bins, out double binWidth, out double firstBinCenter, bool required)
        {
            binWidth = firstBinCenter = 0;
            return null;
        }
    }

    public class CogTrevistaResult
    {
        public ICogImage ContourImage { get; }
        public ICogImage DepthImage { get; }
        public ICogImage GreyscaleImage { get; }
        public ICogImage ShapeHorizontalImage { get; }
        public ICogImage ShapeVerticalImage { get; }
    }

    [Serializable]
    public class CogTrevistaTool : CogImageToolBase
    {
        public CogTrevistaTool() { }
        public CogTrevistaTool(CogTrevistaTool other)
        {
            Name = other.Name;
            InputImage = other.InputImage;
            RunParams = (CogTrevistaRunParams)CogSerializer.DeepCopyObject(other.RunParams);
        }
        protected CogTrevistaTool(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CogTrevistaRunParams RunParams { get; private set; } = new CogTrevistaRunParams();

        public CogTrevistaResult Result => null;

        protected override object Clone() => new CogTrevistaTool(this);

        protected override CogToolResultConstants InternalRun(ref string message) => Unlicensed.Run(this, ref message);
    }

    /// <summary>
    /// A plain panel: it is given a histogram and draws nothing.
    /// </summary>
    public class CogTrevistaHistPanel : Control
    {
        public void SetHistParms(int[] histogram, double binWidth, double firstBinCenter, double blackLevel, double whiteLevel) { }
    }

    /// <summary>
    /// A plain editor holding only the controls the settings reach into: a split container
    /// "mainSplitContainer" whose first child control holds a two-page TabControl "tabControl"
    /// (Mono lists the two panels in the other order, so it is not always Panel1).
    /// </summary>
    public class CogTrevistaEditV2 : Control
    {
        public CogTrevistaEditV2()
        {
            var split = new SplitContainer { Name = "mainSplitContainer", Dock = DockStyle.Fill };
            var tabs = new TabControl { Name = "tabControl", Dock = DockStyle.Fill };
            tabs.TabPages.Add("Settings");
            tabs.TabPages.Add("Images");
            split.Controls[0].Controls.Add(tabs);
            Controls.Add(split);
        }
    }
}

namespace Cognex.VisionPro.Trevista.Internal
{
    /// <summary>
    /// Lists a run's output images, checked when enabled; selecting one raises
    /// SelectedEnabledImageChanged.
    /// </summary>
    public class CogEnabledImagesListBox : CheckedListBox
    {
        private CogTrevistaRunParams runParams;

        public CogEnabledImagesListBox()
        {
            SelectedIndexChanged += (s, e) => SelectedEnabledImageChanged?.Invoke(this, EventArgs.Empty);
            ItemCheck += (s, e) =>
            {
                if (runParams != null)
                    runParams.ImageParams[e.Index].Enabled = e.NewValue == CheckState.Checked;
            };
        }

        public event EventHandler SelectedEnabledImageChanged;

        public CogTrevistaCommonImageParams SelectedImageParams => SelectedIndex < 0 ? null : runParams?.ImageParams[SelectedIndex];

        public string SelectedImageParamsName => SelectedImageParams?.Name ?? string.Empty;

        public void SetSubjectAndInitialize(CogTrevistaRunParams subject)
        {
            runParams = null;
            Items.Clear();
            foreach (var p in subject.ImageParams)
                Items.Add(p.Name, p.Enabled);
            runParams = subject;
            SelectedIndex = Items.Count > 0 ? 0 : -1;
        }
    }

    /// <summary>
    /// A plain editor of the object set as Subject.
    /// </summary>
    public class CogDynamicEdit : Control
    {
        public object Subject { get; set; }
    }
}
