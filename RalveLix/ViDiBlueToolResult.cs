/*
 * Holds the outcome of a ViDi Blue locate step for one named group: the matches with their poses
 * and features, plus the features no match claimed. Process copies both lists from the tool's
 * BlueToolResults entry for the group, swaps any null list for an empty one, and passes when at
 * least one match exists. The match count feeds both the stored database feature and the corner
 * label. GetGraphics draws an axes frame and a label at each match pose, a marker per matched
 * feature and a yellow marker per unmatched feature. When the tool's locate-graphics flag is set,
 * Process adds these drawings to the job result.
 */
using Cognex.VisionPro;
using System.Collections.Generic;

namespace RalveLix
{
    public class ViDiBlueToolResult : ViDiToolResultBase
    {
        /// <summary>
        /// Both lists are public fields that Process replaces wholesale rather than fills.
        /// </summary>
        public List<ViDiBlueMatch> ViDiMatches = new List<ViDiBlueMatch>();
        public List<ViDiBlueFeature> ViDiUnmatchedFeatures = new List<ViDiBlueFeature>();

        /// <summary>
        /// Stores one numeric feature equal to the match count at call time, which is zero before
        /// Process has run.
        /// </summary>
        protected override void CollectFeatures()
        {
            _features = new List<Database.DatabaseFeature>
            {
                new Database.DatabaseFeature
                {
                    FeatureType = Database.FeatureType.Value,
                    Name = "MatchCount",
                    Description = "Match Count",
                    Value = this.ViDiMatches.Count
                }
            };
        }

        public ViDiBlueToolResult() : base() { }
        public ViDiBlueToolResult(string name, string parentName, bool passed, int number)
            : base(name, parentName, passed, number)
        {
            // Only this constructor sets m_toolType; the parameterless one leaves it to the base
            // class.
            m_toolType = typeof(ViDiBlueResult);
        }

        public override CogGraphicInteractiveCollection GetCornerGraphics(ref int top)
        {
            CogGraphicInteractiveCollection graphics = base.GetCornerGraphics(ref top);

            // Text describing the tool instance
            CogGraphicLabel toolName = new CogGraphicLabel
            {
                SelectedSpaceName = "#",
                Font = GlobalConstants.DefaultGraphicFont,
                Color = Passed ? CogColorConstants.Green : CogColorConstants.Red,
                Text = $"[{this.ToolName}] Found: {this.ViDiMatches.Count} match{(this.ViDiMatches.Count > 1 ? "es" : string.Empty)}",
                Alignment = CogGraphicLabelAlignmentConstants.TopLeft,
                X = 10,
                Y = top
            };
            // The label is green only when Passed is true. Its text adds "es" only for counts
            // above one, so zero reads "Found: 0 match" and three reads "Found: 3 matches".
            graphics.Add(toolName);
            top += GlobalSettings.VerticalFontSpacing;

            return graphics;
        }

        public override CogGraphicInteractiveCollection GetGraphics(Cognex.VisionPro.ICogImage img)
        {
            CogGraphicInteractiveCollection gics = base.GetGraphics(img);

            foreach (var match in ViDiMatches)
            {
                // The axes sit at the match's pose translation and turn by its rotation, showing
                // where and how the model was located.
                CogCoordinateAxes axis = new CogCoordinateAxes
                {
                    SelectedSpaceName = img?.SelectedSpaceName ?? "#",
                    OriginX = match.Pose.TranslationX,
                    OriginY = match.Pose.TranslationY,
                    Rotation = match.Pose.Rotation,
                };
                gics.Add(axis);

                // Tool name label
                CogGraphicLabel label = new CogGraphicLabel
                {
                    SelectedSpaceName = img?.SelectedSpaceName ?? "#",
                    X = match.Pose.TranslationX,
                    Y = match.Pose.TranslationY,
                    Rotation = match.Pose.Rotation,
                    Alignment = CogGraphicLabelAlignmentConstants.TopLeft,
                    Text = " " + match.ToolName,
                    Font = axis.XAxisLabel.Font
                };
                gics.Add(label);

                // Matched features use the marker's default colour, which sets them apart from the
                // yellow unmatched markers below.
                foreach (ViDiBlueFeature vf in match.Features)
                {
                    // Feature hit marker
                    CogPointMarker marker = new CogPointMarker
                    {
                        SelectedSpaceName = img?.SelectedSpaceName ?? "#",
                        X = vf.Position.X,
                        Y = vf.Position.Y,
                    };
                    gics.Add(marker);
                }
            };

            // Add markers for unmatched features
            foreach (ViDiBlueFeature vf in ViDiUnmatchedFeatures)
            {
                CogPointMarker marker = new CogPointMarker
                {
                    SelectedSpaceName = img?.SelectedSpaceName ?? "#",
                    X = vf.Position.X,
                    Y = vf.Position.Y,
                    Color = CogColorConstants.Yellow,
                };
                gics.Add(marker);
            }

            return gics;
        }

        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);
            // Resets Passed after base processing, so only the lookup below can make the result
            // pass.
            Passed = false;

            if (Tool is ViDiTool vt && groupName != null)
            {
                // Unlike the read result, a group entry with empty or null lists still takes this
                // branch. Nulls become empty lists so the later Count calls and loops work.
                if (vt.BlueToolResults != null && vt.BlueToolResults.ContainsKey(groupName))
                {
                    ViDiBlueResult r = vt.BlueToolResults[groupName];
                    ViDiMatches = r.Matches ?? new List<ViDiBlueMatch>();
                    ViDiUnmatchedFeatures = r.UnmatchedFeatures ?? new List<ViDiBlueFeature>();
                    // Example: two matches pass; zero matches fail, even though any unmatched
                    // features are still kept and drawn.
                    Passed = ViDiMatches.Count > 0;
                }
                else
                {
                    ViDiMatches = new List<ViDiBlueMatch>();
                    ViDiUnmatchedFeatures = new List<ViDiBlueFeature>();
                    Passed = false;
                }

                // The drawings are built against the tool's input image so markers line up with
                // its coordinate space.
                if (vt.ShowBlueLocateGraphics)
                {
                    jobResult.AddStaticGraphic(GetGraphics(vt.InputImage), "ViDi", GraphicType.ImageView, false, tool);
                }
            }
        }
    }
}
