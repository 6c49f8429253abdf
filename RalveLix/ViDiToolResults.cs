/*
 * Turns one run of a ViDiTool into per-tool results for the job. ViDiToolResult walks the tool's
 * red, green, blue and blue-read result dictionaries in that order. For each key it builds a typed
 * result, gives it its own ToolRan, Tool, Parent and config, processes it with the key as
 * groupName and appends it to jobResult.ToolResults. The red and green Process methods call the
 * base Process, mark themselves failed, and read their entry only when Tool is a ViDiTool holding
 * that key. Their fields then feed database features, a coloured corner line and overlays, which
 * are added as static graphics when the tool's Show switch is on.
 */
using Cognex.VisionPro;
using RalveLix.Database;
using System.Collections.Generic;
using System.Linq;

namespace RalveLix
{
    /// <summary>
    /// The result of one ViDi tool (one entry of a ViDiTool's results, named by groupName in Process), with the text
    /// it writes in the image corner and its graphics over the image.
    /// </summary>
    public abstract class ViDiToolResultBase : ToolResult
    {
        protected ViDiToolResultBase()
        {
        }

        protected ViDiToolResultBase(string name, string parentName, bool passed, int number = -1) : base(name, parentName, passed, number)
        {
        }

        /// <summary>
        /// The lines this result writes in the image corner from top down; top moves below them.
        /// </summary>
        public virtual CogGraphicInteractiveCollection GetCornerGraphics(ref int top) => new CogGraphicInteractiveCollection();

        /// <summary>
        /// Returns a new empty collection. Overrides start from it and add their shapes, so every
        /// call gives a fresh collection.
        /// </summary>
        public virtual CogGraphicInteractiveCollection GetGraphics(ICogImage img) => new CogGraphicInteractiveCollection();

        /// <summary>
        /// Puts the text at x 10 in the "#" space at the current top, then moves top down by
        /// GlobalSettings.VerticalFontSpacing, so that successive calls stack lines. With top 10
        /// and a spacing of 20, two labels land at y 10 and 30, and top ends at 50.
        /// </summary>
        protected CogGraphicLabel CornerLabel(string text, CogColorConstants color, ref int top)
        {
            var label = new CogGraphicLabel { SelectedSpaceName = "#", Font = GlobalConstants.DefaultGraphicFont, Color = color, Text = text, Alignment = CogGraphicLabelAlignmentConstants.TopLeft, X = 10, Y = top };
            top += GlobalSettings.VerticalFontSpacing;
            return label;
        }
    }

    /// <summary>
    /// A red (Analyze) tool: its score against the threshold and the defect regions; fails on a Fail verdict.
    /// </summary>
    public class ViDiRedToolResult : ViDiToolResultBase
    {
        public double Score { get; set; }
        /// <summary>
        /// The defaults stand until Process finds the key: Score 0, Result Unclassified and no
        /// regions, so such a result draws no outlines.
        /// </summary>
        public ViDiResult Result { get; set; } = ViDiResult.Unclassified;
        public List<ViDiRegion> Regions { get; set; } = new List<ViDiRegion>();

        public ViDiRedToolResult()
        {
        }

        public ViDiRedToolResult(string name, string parentName, bool passed, int number = -1) : base(name, parentName, passed, number)
        {
            m_toolType = typeof(ViDiRedResult);
        }

        protected override void CollectFeatures()
        {
            // Reads Score and Result as they stand when called, so before Process the features
            // carry the defaults 0 and Unclassified.
            _features = new List<DatabaseFeature>
            {
                new DatabaseFeature { FeatureType = FeatureType.Measurement, Name = "Score", Description = "Red Score", Value = Score, MinRange = 0, MaxRange = 1 },
                new DatabaseFeature { FeatureType = FeatureType.Text, Name = "Result", Description = "Red Result", ValueText = Result.ToString() }
            };
        }

        public override CogGraphicInteractiveCollection GetCornerGraphics(ref int top)
        {
            var graphics = base.GetCornerGraphics(ref top);
            // The colour follows Passed, not Result, so an Unclassified verdict draws green, for
            // example "[Tool1] Score: 0.873 (Unclassified)".
            graphics.Add(CornerLabel($"[{ToolName}] Score: {Score:0.000} ({Result})", Passed ? CogColorConstants.Green : CogColorConstants.Red, ref top));
            return graphics;
        }

        public override CogGraphicInteractiveCollection GetGraphics(ICogImage img)
        {
            var graphics = base.GetGraphics(img);
            foreach (var region in Regions)
            {
                // Each outline is a deep copy of the region's Outer polygon, so setting its space
                // and colour leaves the stored region unchanged. With a null image the outlines go
                // into "#".
                var outline = (CogPolygon)CogSerializer.DeepCopyObject(region.Outer);
                outline.SelectedSpaceName = img?.SelectedSpaceName ?? "#";
                outline.Color = CogColorConstants.Red;
                graphics.Add(outline);
            }
            return graphics;
        }

        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);
            // Passed is cleared before the lookup. A tool that is not a ViDiTool, a null groupName
            // or an absent key therefore leaves the result failed, with its other fields
            // untouched.
            Passed = false;
            if (Tool is ViDiTool vt && groupName != null && vt.RedToolResults.ContainsKey(groupName))
            {
                var r = vt.RedToolResults[groupName];
                Score = r.Score;
                Result = r.Result;
                Regions = r.Regions;
                // Only a Fail verdict fails the result; Unclassified passes.
                Passed = Result != ViDiResult.Fail;
                if (vt.ShowRedGraphics)
                {
                    jobResult.AddStaticGraphic(GetGraphics(vt.InputImage), "ViDi", GraphicType.ImageView, false, tool);
                }
            }
        }
    }

    /// <summary>
    /// A green (Classify) tool: its best tag; fails when it found none.
    /// </summary>
    public class ViDiGreenToolResult : ViDiToolResultBase
    {
        public ViDiTag BestTag { get; set; }
        /// <summary>
        /// Tags starts as an empty list, so the tag names in CollectFeatures can be listed even
        /// before Process has run.
        /// </summary>
        public List<ViDiTag> Tags { get; set; } = new List<ViDiTag>();

        public ViDiGreenToolResult()
        {
        }

        public ViDiGreenToolResult(string name, string parentName, bool passed, int number = -1) : base(name, parentName, passed, number)
        {
            m_toolType = typeof(ViDiGreenResult);
        }

        protected override void CollectFeatures()
        {
            _features = new List<DatabaseFeature>
            {
                new DatabaseFeature { FeatureType = FeatureType.Descriptive, Name = "Class", Description = "Green Best Tag", ValueText = BestTag?.Name, PossibleClasses = Tags.Select(t => t.Name).ToList() },
                new DatabaseFeature { FeatureType = FeatureType.Measurement, Name = "Score", Description = "Green Best Tag Score", Value = BestTag?.Score ?? 0, MinRange = 0, MaxRange = 1 }
            };
        }

        public override CogGraphicInteractiveCollection GetCornerGraphics(ref int top)
        {
            var graphics = base.GetCornerGraphics(ref top);
            // When Passed, the line shows the tag name and score, for example "[Tool1] Tag: good
            // (0.912)"; otherwise it shows "[Tool1] No Tag" in red.
            graphics.Add(CornerLabel(Passed ? $"[{ToolName}] Tag: {BestTag.Name} ({BestTag.Score:0.000})" : $"[{ToolName}] No Tag", Passed ? CogColorConstants.Green : CogColorConstants.Red, ref top));
            return graphics;
        }

        public override CogGraphicInteractiveCollection GetGraphics(ICogImage img)
        {
            var graphics = base.GetGraphics(img);
            // Draws a copy of the best tag's view rectangle only when both the tag and the
            // rectangle exist; in every other case the green result draws nothing.
            if (BestTag?.ViewRectangle != null)
            {
                var rectangle = BestTag.ViewRectangle.Copy(CogCopyShapeConstants.All);
                rectangle.SelectedSpaceName = img?.SelectedSpaceName ?? "#";
                graphics.Add(rectangle);
            }
            return graphics;
        }

        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);
            Passed = false;
            if (Tool is ViDiTool vt && groupName != null && vt.GreenToolResults.ContainsKey(groupName))
            {
                var r = vt.GreenToolResults[groupName];
                BestTag = r.BestTag;
                Tags = r.Tags;
                // A tag counts only with a name: a null BestTag, or a tag whose Name is null,
                // fails the result.
                Passed = BestTag?.Name != null;
                if (vt.ShowGreenGraphics)
                {
                    jobResult.AddStaticGraphic(GetGraphics(vt.InputImage), "ViDi", GraphicType.ImageView, false, tool);
                }
            }
        }
    }

    /// <summary>
    /// A ViDiTool of a tool block: passes when its run was accepted, and adds the result of each of its ViDi tools
    /// to the job result.
    /// </summary>
    public class ViDiToolResult : ViDiToolResultBase
    {
        public ViDiToolResult()
        {
        }

        public ViDiToolResult(string name, string parentName, bool passed, int number = -1) : base(name, parentName, passed, number)
        {
            m_toolType = typeof(ViDiTool);
        }

        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);
            if (Tool is ViDiTool vt)
            {
                // One counter numbers the results across all four kinds, in dictionary key order.
                // With two red keys and one green key the numbers are 0 and 1 (red), then 2
                // (green), and blue continues at 3.
                int i = 0;
                vt.RedToolResults.Keys.ForEach(key => Add(new ViDiRedToolResult(key, ToolName, false, i++), key, jobResult));
                vt.GreenToolResults.Keys.ForEach(key => Add(new ViDiGreenToolResult(key, ToolName, false, i++), key, jobResult));
                vt.BlueToolResults.Keys.ForEach(key => Add(new ViDiBlueToolResult(key, ToolName, false, i++), key, jobResult));
                vt.BlueReadToolResults.Keys.ForEach(key => Add(new ViDiBlueReadToolResult(key, ToolName, false, i++), key, jobResult));
            }
        }

        private void Add(ViDiToolResultBase result, string key, JobResult jobResult)
        {
            // ToolRan is copied before Process so the child sees whether the ViDiTool ran. The
            // child is appended only after its Process, so any static graphics it adds reach
            // jobResult first.
            result.ToolRan = ToolRan;
            result.Process(Tool, Parent, m_config, jobResult, key);
            jobResult.ToolResults.Add(result);
        }
    }
}
