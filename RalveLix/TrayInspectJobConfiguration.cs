using Cognex.VisionPro;
using Cognex.VisionPro.ImageProcessing;
using Cognex.VisionPro.ToolBlock;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using TemplateTrayInspect;

namespace RalveLix
{
    /// <summary>
    /// Tray inspection on four tool blocks (TrayToolBlocks): the tray definitions block holds the trays (TrayTool, where
    /// the Trays panel adds them), each laying numbered pockets over the images of the pre-processing block's image
    /// inputs (those the Trays panel offers, under their names); the image of each pocket runs through
    /// the pocket inspection block and, as PartPresentCheckMode says, through the part-present block (Accept: a part is
    /// there). A pocket without its part is missing; the job fails on a pocket whose part is there but fails
    /// inspection, or on more missing pockets than AcceptableMissing.
    /// </summary>
    public class TrayInspectJobConfiguration : CommonJobConfiguration
    {
        private const string PocketGraphics = "POCKETS";
        private static readonly string[] BlockNames = { "PreProcessing", "TrayDefinitions", "PocketInspection", "PartPresentCheck" };
        private readonly List<Pocket> pockets = new List<Pocket>();
        private JobResult lastResult;
        private string selectedTray;
        private int selectedRegion;

        public override string TemplateName
        {
            get => "TrayInspect";
            [ExcludeFromCodeCoverage]
            set { }
        }

        public int AcceptableMissing { get; set; }
        public TrayPartPresentMode PartPresentCheckMode { get; set; }
        public bool DrawToolGraphics { get; set; } = true;
        public bool DisplayLabels { get; set; } = true;
        public TrayDisplayMode DisplayMode { get; set; }
        public bool DoNotExtractRegionImages { get; set; }
        public CSharpScriptDefinition PreProcessingScripts { get; set; } = new CSharpScriptDefinition();
        public CSharpScriptDefinition InspectScripts { get; set; } = new CSharpScriptDefinition();
        public CSharpScriptDefinition PartPresentScripts { get; set; } = new CSharpScriptDefinition();

        /// <summary>
        /// The verdict of the pocket in hand, which the pocket's script reads and sets (TrayScriptObject.PocketPassed).
        /// </summary>
        [JsonIgnore, XmlIgnore]
        public bool PocketPassedForScripts { get; set; }

        [JsonIgnore, XmlIgnore]
        public CogToolBlock PreProcessingBlock => JobContainer.ToolBlocks[TrayToolBlocks.PreProcessing];

        [JsonIgnore, XmlIgnore]
        public CogToolBlock TrayDefinitionsBlock => JobContainer.ToolBlocks[TrayToolBlocks.TrayDefinitions];

        [JsonIgnore, XmlIgnore]
        public List<string> TrayNames => Trays.Select(t => t.Name).ToList();

        /// <summary>
        /// The number of pockets of each tray in the last run.
        /// </summary>
        [JsonIgnore, XmlIgnore]
        public Dictionary<string, int> RegionCounts => pockets.GroupBy(p => p.Tray).ToDictionary(g => g.Key, g => g.Count());

        /// <summary>
        /// Raised when a run or a region selection changed the last result.
        /// </summary>
        public event EventHandler JobResultUpdated;

        private IEnumerable<TrayTool> Trays => VisionProToolProperties.GetToolsByType<TrayTool>(TrayDefinitionsBlock, false)
            .Where(t => !TrayDefinitionsBlock.DisabledTools.Contains(t));

        public override bool Initialize()
        {
            base.Initialize();
            foreach (var scripts in new[] { Scripts, PreProcessingScripts, InspectScripts, PartPresentScripts })
            {
                scripts.ScriptObjectBaseType = typeof(TrayScriptObject);
                AddScriptIncludes(scripts);
            }
            if (JobContainer == null)
            {
                return false;
            }
            while (JobContainer.ToolBlocks.Count < TrayToolBlocks.NumRequiredBlocks)
            {
                JobContainer.ToolBlocks.Add(new CogToolBlock { Name = BlockNames[JobContainer.ToolBlocks.Count] });
            }
            JobContainer.ToolBlocks.ForEach(block => VisionProToolProperties.UpdateLinks(block));
            return true;
        }

        public override void RunJob(JobResult jobResult)
        {
            pockets.Clear();
            RunToolBlock(ref jobResult, PreProcessingBlock, updatePassed: true);
            PreProcessingScripts.Run(jobResult, JobContainer);
            // The trays' block takes the pre-processing block's image inputs, in its order: the same images by position
            // and the same names for the images the trays are bound to.
            foreach (var terminal in TrayDefinitionsBlock.Inputs.Where(t => typeof(ICogImage).IsAssignableFrom(t.ValueType)).ToList())
            {
                TrayDefinitionsBlock.Inputs.Remove(terminal);
            }
            foreach (var terminal in PreProcessingBlock.Inputs.Where(t => typeof(ICogImage).IsAssignableFrom(t.ValueType)))
            {
                TrayDefinitionsBlock.Inputs.Add(new CogToolBlockTerminal(terminal.Name, terminal.ValueType));
            }
            RunToolBlock(ref jobResult, TrayDefinitionsBlock, updatePassed: true);
            foreach (var tray in Trays.Where(t => t.RunStatus.Result == CogToolResultConstants.Accept))
            {
                var regions = TrayRegions(tray, tray.InspectionExtents, tray.InspectionRegionShape).ToList();
                var partPresentRegions = tray.IndependentPartPresentRegions
                    ? TrayRegions(tray, tray.PartPresentExtents, tray.PartPresentRegionShape).ToList() : regions;
                for (int i = 0; i < regions.Count; i++)
                {
                    var pocket = new Pocket
                    {
                        Tray = tray.Name, Region = regions[i], Image = tray.InspectionInputImage,
                        PartPresentRegion = partPresentRegions[i], PartPresentImage = tray.PartPresentInputImage
                    };
                    // The pocket's verdict, as each section's script reads and sets it (TrayScriptObject.PocketPassed).
                    PocketPassedForScripts = RunPocketBlock(jobResult, TrayToolBlocks.PocketInspection, pocket.Image, regions[i]);
                    InspectScripts.Run(jobResult, JobContainer);
                    pocket.Passed = PocketPassedForScripts;
                    if (PartPresentCheckMode == TrayPartPresentMode.All
                        || (PartPresentCheckMode == TrayPartPresentMode.Normal && !pocket.Passed))
                    {
                        PocketPassedForScripts = RunPocketBlock(jobResult, TrayToolBlocks.PartPresentCheck,
                            pocket.PartPresentImage, pocket.PartPresentRegion);
                        PartPresentScripts.Run(jobResult, JobContainer);
                        pocket.Missing = !PocketPassedForScripts;
                    }
                    jobResult.ToolResults.Add(new ToolResult($"{tray.Name}.{pocket.Region.Name}", tray.Name,
                        pocket.Passed && !pocket.Missing, i));
                    pockets.Add(pocket);
                }
            }
            if (pockets.Count(p => p.Missing) > AcceptableMissing || pockets.Any(p => !p.Passed && !p.Missing))
            {
                jobResult.Passed = false;
            }
            lastResult = jobResult;
            DrawPockets(jobResult);
            JobResultUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows one pocket of a tray (regionID 1 and up) or every pocket (0) on the last result.
        /// </summary>
        public void RegionSelectionChanged(string tray, int regionID)
        {
            selectedTray = tray;
            selectedRegion = regionID;
            if (lastResult == null)
            {
                return;
            }
            lastResult.GraphicCollections.RemoveAll(g => g.Name == PocketGraphics);
            DrawPockets(lastResult);
            var display = EiService.mainForm?.GetResultDisplay(JobContainer?.Camera);
            if (display?.DisplayedResult == lastResult)
            {
                display.ShowResult(lastResult);
            }
            JobResultUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The image of a pocket (regionID from 1) of a tray in the last run, or of its part-present region; null when
        /// there is none or region images are not extracted.
        /// </summary>
        public ICogImage GetRegionImage(bool partPresent, string tray, int regionID)
        {
            var pocket = pockets.FirstOrDefault(p => p.Tray == tray && p.Region.Name == regionID.ToString());
            var image = partPresent ? pocket?.PartPresentImage : pocket?.Image;
            return image == null || DoNotExtractRegionImages
                ? null : RegionImage(image, (partPresent ? pocket.PartPresentRegion : pocket.Region).Region.Value);
        }

        /// <summary>
        /// The pockets of a dynamic location array: one of the given shape at each pose (CogTransform2DLinear) of the
        /// tray's InputLocationArray.
        /// </summary>
        public virtual IEnumerable<CogRegionAndLabel> GetRegionsForLocationArray(TrayTool t, TrayRegionBase shape) =>
            t.InputLocationArray.OfType<CogTransform2DLinear>()
                .Select((p, i) => GetRegionAtPosition(shape, i, p.TranslationX, p.TranslationY, p.Rotation));

        /// <summary>
        /// The pocket numbered index + 1: a region of the given shape centred at x, y and rotated by rotation.
        /// </summary>
        public static CogRegionAndLabel GetRegionAtPosition(TrayRegionBase shape, int index, double x, double y, double rotation)
        {
            string name = (index + 1).ToString();
            return new CogRegionAndLabel
            {
                Name = name,
                Centroid = new CogTransform2DLinear { TranslationX = x, TranslationY = y, Rotation = rotation },
                Region = shape?.GetCogRegion(x, y, rotation),
                Label = new Lazy<CogGraphicLabel>(() => new CogGraphicLabel
                {
                    Color = CogColorConstants.Blue, BackgroundColor = CogColorConstants.Black, Text = name, X = x, Y = y,
                    Font = new Font(GlobalConstants.DefaultGraphicFont, FontStyle.Bold)
                })
            };
        }

        private IEnumerable<CogRegionAndLabel> TrayRegions(TrayTool tray, TrayExtentsBase extents, TrayRegionBase shape) =>
            tray.UseDynamicLocationArray ? GetRegionsForLocationArray(tray, shape) : extents.GetRegions(shape);

        /// <summary>
        /// Runs a pocket block on the image of a region (without an image, none chosen, on none); true when it accepts.
        /// </summary>
        private bool RunPocketBlock(JobResult jobResult, int block, ICogImage image, CogRegionAndLabel region)
        {
            var toolBlock = JobContainer.ToolBlocks[block];
            RunToolBlock(ref jobResult, toolBlock, false, DrawToolGraphics, image == null ? null : RegionImage(image, region.Region.Value),
                jobImages: false);
            return jobResult.ToolBlockResults[toolBlock] == CogToolResultConstants.Accept;
        }

        /// <summary>
        /// The upright image of a rectangle region, or of the square around a circle region.
        /// </summary>
        private static ICogImage RegionImage(ICogImage image, ICogRegion region)
        {
            var rectangle = region as CogRectangleAffine;
            if (region is CogCircle circle)
            {
                rectangle = new CogRectangleAffine
                {
                    CenterX = circle.CenterX, CenterY = circle.CenterY, SideXLength = 2 * circle.Radius, SideYLength = 2 * circle.Radius
                };
            }
            return new CogAffineTransform().Execute(image, rectangle, out _);
        }

        /// <summary>
        /// Draws the pockets of the last run (the selected one only, once one is selected) green when they passed, red
        /// when they failed and yellow when missing: in Normal display mode as pass or fail graphics, otherwise as graphics
        /// always shown, all of them or the passed or failed ones only.
        /// </summary>
        private void DrawPockets(JobResult jobResult)
        {
            foreach (var pocket in pockets.Where(p =>
                selectedRegion == 0 || (p.Tray == selectedTray && p.Region.Name == selectedRegion.ToString())))
            {
                bool passed = pocket.Passed && !pocket.Missing;
                if ((DisplayMode == TrayDisplayMode.PassOnly && !passed) || (DisplayMode == TrayDisplayMode.FailOnly && passed))
                {
                    continue;
                }
                var graphics = new List<ICogGraphic> { pocket.Region.Region.Value };
                graphics[0].Color = passed ? CogColorConstants.Green : pocket.Missing ? CogColorConstants.Yellow : CogColorConstants.Red;
                if (DisplayLabels)
                {
                    graphics.Add(pocket.Region.Label.Value);
                }
                var type = DisplayMode == TrayDisplayMode.Normal
                    ? (passed ? GraphicType.Accept : GraphicType.Reject) : GraphicType.ImageView;
                jobResult.AddStaticGraphic(graphics, PocketGraphics, type);
            }
        }

        /// <summary>
        /// A pocket of the last run: its tray, regions, the images they lie on and its verdict.
        /// </summary>
        private class Pocket
        {
            public string Tray;
            public CogRegionAndLabel Region, PartPresentRegion;
            public ICogImage Image, PartPresentImage;
            public bool Passed, Missing;
        }
    }
}
