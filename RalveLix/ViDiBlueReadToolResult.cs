/*
 * Turns a ViDi Blue Read result for one named group into a pass/fail record, a stored text feature
 * and on-image graphics. Process runs the base processing, looks up the group's entry in the
 * tool's BlueReadToolResults, copies its matches and joins their texts into FoundText. FoundText
 * is the state the other members share: CollectFeatures stores it, and GetCornerGraphics colours
 * its label by whether it is empty. GetGraphics draws a box and a name for every feature of every
 * match. Process adds those drawings to the job result when the tool's read-graphics flag is set.
 */
using Cognex.VisionPro;
using System.Collections.Generic;
using System.Linq;

namespace RalveLix
{
    public class ViDiBlueReadToolResult : ViDiToolResultBase
    {
        public bool FoundModel { get; set; }
        public string FoundText { get; set; } = string.Empty;
        public List<ViDiBlueReadMatch> ViDiMatches { get; set; } = new List<ViDiBlueReadMatch>();

        /// <summary>
        /// Stores a single text feature holding whatever FoundText contains at call time, which
        /// stays empty until Process finds matches.
        /// </summary>
        protected override void CollectFeatures()
        {
            _features = new List<Database.DatabaseFeature>
            {
                new Database.DatabaseFeature
                {
                    FeatureType = Database.FeatureType.Text,
                    Name = "FoundText",
                    Description = "Blue Read Found Text",
                    ValueText = this.FoundText
                }
            };
        }

        public ViDiBlueReadToolResult() : base() { }
        public ViDiBlueReadToolResult(string name, string parentName, bool passed, int number)
            : base(name, parentName, passed, number)
        {
            // Only this constructor sets m_toolType; the parameterless one leaves it to the base
            // class.
            m_toolType = typeof(ViDiBlueReadResult);
        }
        public override CogGraphicInteractiveCollection GetCornerGraphics(ref int top)
        {
            CogGraphicInteractiveCollection graphics = base.GetCornerGraphics(ref top);

            // The label judges success by non-empty text rather than by Passed. One match with
            // empty text gives "No Read" in red even though Passed is true. Two such matches join
            // to a bare newline, whose length is above zero, so they show as a blue read.
            bool found = FoundText.Length > 0;

            // Text describing the tool instance
            CogGraphicLabel toolName = new CogGraphicLabel
            {
                SelectedSpaceName = "#",
                Font = GlobalConstants.DefaultGraphicFont,
                Text = found ? $"[{this.ToolName}] Read: [{this.FoundText}]" : $"[{this.ToolName}] No Read",
                Color = found ? CogColorConstants.Blue : CogColorConstants.Red,
                Alignment = CogGraphicLabelAlignmentConstants.TopLeft,
                X = 10,
                Y = top
            };
            graphics.Add(toolName);
            // Advances the shared vertical cursor so the next corner label is drawn below this
            // one.
            top += GlobalSettings.VerticalFontSpacing;

            return graphics;
        }

        public override CogGraphicInteractiveCollection GetGraphics(Cognex.VisionPro.ICogImage img)
        {
            CogGraphicInteractiveCollection gics = base.GetGraphics(img);

            foreach (var match in ViDiMatches)
            {
                // Each feature gets its own rectangle centred on and sized to that feature.
                // Rotation and skew come from the match's pose, so all boxes of one match share an
                // orientation, and a missing pose gives zero for both.
                foreach (ViDiBlueFeature vf in match.Features)
                {
                    CogRectangleAffine rect = new CogRectangleAffine
                    {
                        SelectedSpaceName = img?.SelectedSpaceName ?? "#",
                        CenterX = vf.Position.X,
                        CenterY = vf.Position.Y,
                        SideXLength = vf.Size.Width,
                        SideYLength = vf.Size.Height,
                        Rotation = match?.Pose?.Rotation ?? 0,
                        Skew = match?.Pose?.Skew ?? 0
                    };
                    gics.Add(rect);

                    // Feature name label
                    CogGraphicLabel label = new CogGraphicLabel
                    {
                        SelectedSpaceName = img?.SelectedSpaceName ?? "#",
                        Font = GlobalConstants.DefaultGraphicFont,
                        X = vf.Position.X,
                        Y = vf.Position.Y,
                        Text = vf.Name,
                    };
                    gics.Add(label);
                };
            };
            return gics;
        }
        public override void Process(object tool, Cognex.VisionPro.ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);
            // Resets Passed after base processing, so the result fails unless the lookup below
            // finds a non-empty match list.
            Passed = false;

            // When the tool is not a ViDiTool or no group name is given, nothing below runs.
            // Passed stays false, and the matches and text from before are kept.
            if (Tool is ViDiTool vt && groupName != null)
            {
                // All three conditions must hold: the dictionary exists, it has the group, and the
                // group has at least one match. An empty match list takes the else branch.
                if (vt.BlueReadToolResults != null && vt.BlueReadToolResults.ContainsKey(groupName) &&
                    vt.BlueReadToolResults[groupName].Matches != null && vt.BlueReadToolResults[groupName].Matches.Count > 0)
                {
                    ViDiBlueReadResult r = vt.BlueReadToolResults[groupName];
                    ViDiMatches = r.Matches;
                    // Example: matches reading "AB" and "12" give "AB", a newline, then "12".
                    // Matches keep their list order.
                    FoundText = string.Join(System.Environment.NewLine, ViDiMatches.Select(m => m.FoundText));
                    Passed = true;
                }
                else
                {
                    ViDiMatches = new List<ViDiBlueReadMatch>();
                    FoundText = string.Empty;
                    Passed = false;
                }

                // FoundModel is true when any match reports a found model, separately from Passed.
                FoundModel = ViDiMatches.Count(x => x.FoundModel) > 0;

                if (vt.ShowBlueReadGraphics)
                {
                    // The graphics are built against the tool's input image so they share its
                    // coordinate space.
                    jobResult.AddStaticGraphic(GetGraphics(vt.InputImage), "ViDi", GraphicType.ImageView, false, tool);
                }
            }
        }
    }
}
