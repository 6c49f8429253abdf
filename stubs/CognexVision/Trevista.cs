// Stand-in for VisionPro's Trevista tool (Cognex.VisionPro.Trevista and .Internal), written from the
// product's callers in 002 (TrevistaToolResult, TrevistaJobConfiguration, TrevistaToolSetting). The
// shape-from-shading is plain: from the grey levels g (0..1) of the input the tool computes
// Greyscale = g, ShapeHorizontal/ShapeVertical = the central differences of g along x/y,
// Contour = their magnitude and Depth = ShapeHorizontal summed along each row; each enabled output is
// made an 8-bit image by mapping its BlackLevel..WhiteLevel to 0..255.
using System;
using System.Linq;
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
        [NonSerialized] internal float[][,] LastOutputs;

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
        /// A histogram of the last run's values of one output over their range, in the given number
        /// of bins; null when that output was not made.
        /// </summary>
        public int[] CreateFloatHistogram(CogTrevistaOutputImageConstants image, int bins, out double binWidth, out double firstBinCenter, bool required)
        {
            binWidth = firstBinCenter = 0;
            var values = LastOutputs?[(int)image]?.Cast<float>().ToList();
            if (values == null || bins < 1)
                return null;
            double min = values.Min();
            binWidth = Math.Max(values.Max() - min, 1e-6) / bins;
            firstBinCenter = min + binWidth / 2;
            var histogram = new int[bins];
            foreach (var v in values)
                histogram[Math.Min(bins - 1, (int)((v - min) / binWidth))]++;
            return histogram;
        }
    }

    public class CogTrevistaResult
    {
        public ICogImage ContourImage { get; internal set; }
        public ICogImage DepthImage { get; internal set; }
        public ICogImage GreyscaleImage { get; internal set; }
        public ICogImage ShapeHorizontalImage { get; internal set; }
        public ICogImage ShapeVerticalImage { get; internal set; }
    }

    /// <summary>
    /// Makes the enabled outputs from InputImage: Accept once made, Error without an image.
    /// </summary>
    [Serializable]
    public class CogTrevistaTool : CogImageToolBase
    {
        [NonSerialized] private CogTrevistaResult result;

        public CogTrevistaTool() { }
        public CogTrevistaTool(CogTrevistaTool other)
        {
            Name = other.Name;
            InputImage = other.InputImage;
            RunParams = (CogTrevistaRunParams)CogSerializer.DeepCopyObject(other.RunParams);
        }
        protected CogTrevistaTool(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CogTrevistaRunParams RunParams { get; private set; } = new CogTrevistaRunParams();

        /// <summary>
        /// The images of the last run; a disabled output is null.
        /// </summary>
        public CogTrevistaResult Result => result;

        protected override object Clone() => new CogTrevistaTool(this);

        protected override CogToolResultConstants InternalRun(ref string message)
        {
            result = null;
            RunParams.LastOutputs = null;
            if (base.InternalRun(ref message) != CogToolResultConstants.Accept)
                return CogToolResultConstants.Error;
            var g = Vision.Pixels.Grey(InputImage);
            int h = g.GetLength(0), w = g.GetLength(1);
            var raw = Enumerable.Range(0, 5).Select(_ => new float[h, w]).ToArray();
            for (int y = 0; y < h; y++)
            {
                float depth = 0;
                for (int x = 0; x < w; x++)
                {
                    float dx = (g[y, Math.Min(w - 1, x + 1)] - g[y, Math.Max(0, x - 1)]) / 2;
                    float dy = (g[Math.Min(h - 1, y + 1), x] - g[Math.Max(0, y - 1), x]) / 2;
                    raw[(int)CogTrevistaOutputImageConstants.Contour][y, x] = (float)Math.Sqrt(dx * dx + dy * dy);
                    raw[(int)CogTrevistaOutputImageConstants.Depth][y, x] = depth += dx;
                    raw[(int)CogTrevistaOutputImageConstants.Greyscale][y, x] = g[y, x];
                    raw[(int)CogTrevistaOutputImageConstants.ShapeHorizontal][y, x] = dx;
                    raw[(int)CogTrevistaOutputImageConstants.ShapeVertical][y, x] = dy;
                }
            }
            var images = new ICogImage[5];
            for (int i = 0; i < 5; i++)
            {
                var p = RunParams.ImageParams[i];
                if (!p.Enabled)
                {
                    raw[i] = null;
                    continue;
                }
                var pixels = new byte[h, w];
                double scale = 255 / Math.Max(p.WhiteLevel - p.BlackLevel, 1e-6);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        pixels[y, x] = (byte)Math.Max(0, Math.Min(255, Math.Round((raw[i][y, x] - p.BlackLevel) * scale)));
                images[i] = Vision.Pixels.Image(pixels);
            }
            RunParams.LastOutputs = raw;
            result = new CogTrevistaResult
            {
                ContourImage = images[0], DepthImage = images[1], GreyscaleImage = images[2], ShapeHorizontalImage = images[3], ShapeVerticalImage = images[4]
            };
            return CogToolResultConstants.Accept;
        }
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
