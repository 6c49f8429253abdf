/*
 * Turns a finished EiSmartLineTool run into a pass/fail result and display graphics. A run passes
 * only when it was accepted and produced at least one class-matched line. Matched segments are
 * drawn in magenta and labelled with their class name, unmatched segments in dark red and labelled
 * with their index, and the search region in orange when enabled. Two internal accessors read the
 * interop tool's expected line normal, one as a record graphic and one as an angle whose
 * normalization mode is mapped between two enum families.
 */
using Cognex.Vision;
using Cognex.Vision.SmartLine;
using Cognex.VisionPro;
using Cognex.VisionPro.SmartLine;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace RalveLix
{
    public class EiSmartLineToolResult : ToolResult
    {
        [JsonIgnore]
        [XmlIgnore]
        internal CompositeShape OMXAngleGraphic
        {
            get
            {
                // Returns null for any other tool type. Otherwise it adds three bits to
                // CurrentRecordEnable, leaving them set afterwards, builds a new current record
                // and takes its "ExpectedLineNormal" content. The as cast yields null if that
                // content is not a CompositeShape.
                if (Tool is not EiSmartLineTool smartLineTool) return null;
                smartLineTool.VisionInteropTool.CurrentRecordEnable |= SmartLineCurrentRecordConstants.InputImage | SmartLineCurrentRecordConstants.SortedSpecifiedLineNormal | SmartLineCurrentRecordConstants.SpecifiedLineNormal;
                return smartLineTool.VisionInteropTool.CreateCurrentRecord().SubRecords["InputImage"].SubRecords["ExpectedLineNormal"].Content as CompositeShape;
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        internal CogCoordinateSpaceAngle Angle
        {
            get
            {
                // Each read builds a new angle from the operator's ExpectedLineNormal. Angle and
                // space name are copied, and the three normalization modes are mapped by name. Any
                // other mode leaves the new object's initial mode.
                if (Tool is not EiSmartLineTool smartLineTool) return null;

                smartLineTool.CreateCurrentRecord();
                Cognex.VisionPro.CogCoordinateSpaceAngle angle = new Cognex.VisionPro.CogCoordinateSpaceAngle();
                angle.Angle = smartLineTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.Angle;
                angle.SelectedSpaceName = smartLineTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.SelectedSpaceName;
                switch (smartLineTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.NormalizationMode)
                {
                    case CoordinateSpaceAngleNormalizationModeConstants.NormalizeNone: { angle.NormalizationMode = CogCoordinateSpaceAngleNormalizationModeConstants.NormalizeNone; break; }
                    case CoordinateSpaceAngleNormalizationModeConstants.NormalizeNegative: { angle.NormalizationMode = CogCoordinateSpaceAngleNormalizationModeConstants.NormalizeNegative; break; }
                    case CoordinateSpaceAngleNormalizationModeConstants.NormalizeNonnegative: { angle.NormalizationMode = CogCoordinateSpaceAngleNormalizationModeConstants.NormalizeNonnegative; break; }
                }
                return angle;
            }
            set
            {
                // Does nothing for other tool types. Otherwise it writes directly into the
                // operator's ExpectedLineNormal, mapping the normalization mode by name in the
                // opposite direction.
                if (Tool is not EiSmartLineTool smartLineTool) return;

                smartLineTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.Angle = value.Angle;
                smartLineTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.SelectedSpaceName = value.SelectedSpaceName;
                switch (value.NormalizationMode)
                {
                    case CogCoordinateSpaceAngleNormalizationModeConstants.NormalizeNonnegative: { smartLineTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.NormalizationMode = CoordinateSpaceAngleNormalizationModeConstants.NormalizeNonnegative; break; }
                    case CogCoordinateSpaceAngleNormalizationModeConstants.NormalizeNegative: { smartLineTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.NormalizationMode = CoordinateSpaceAngleNormalizationModeConstants.NormalizeNegative; break; }
                    case CogCoordinateSpaceAngleNormalizationModeConstants.NormalizeNone: { smartLineTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.NormalizationMode = CoordinateSpaceAngleNormalizationModeConstants.NormalizeNone; break; }
                }
            }
        }

        public EiSmartLineToolResult() { }
        public EiSmartLineToolResult(string name, string parentName, bool passed, int number) : base(name, parentName, passed, number)
        {
            // Records which tool type this result describes.
            m_toolType = typeof(EiSmartLineTool);
        }

        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);

            // Reset first, so every path that does not reach the accepted branch ends as failed.
            Passed = false;
            if (ToolRan)
            {
                if (Tool is EiSmartLineTool SmartLine && SmartLine.RunStatus.Result == CogToolResultConstants.Accept)
                {
                    // Only matched lines decide the result: a run with unmatched segments alone
                    // fails. Inside the matched loop Passed is therefore always true, while in the
                    // unmatched loop it can be false.
                    Passed = SmartLine.SmartLineClassResults.Count > 0;

                    if (SmartLine.SmartLineClassResults.Count > 0 && SmartLine.ShowMatchedLineSegments)
                    {
                        foreach (var matchedResult in SmartLine.SmartLineClassResults)
                        {
                            // This is the segment held in the tool's results collection, so
                            // setting its color also changes the tool's result object.
                            CogLineSegment graphicInteractive = matchedResult.LineSegment;
                            graphicInteractive.Color = CogColorConstants.Magenta;
                            jobResult?.AddStaticGraphic(graphicInteractive, "SmartLine", Passed ? GraphicType.Pass : GraphicType.Fail, false, tool);

                            var label = new CogGraphicLabel();
                            label.SetXYText(graphicInteractive.MidpointX, graphicInteractive.MidpointY, matchedResult.ClassName);
                            label.SelectedSpaceName = graphicInteractive.SelectedSpaceName;
                            label.Color = CogColorConstants.Magenta;
                            label.Font = GlobalConstants.DefaultGraphicFont;
                            label.Alignment = CogGraphicLabelAlignmentConstants.TopLeft;
                            label.Offset = -3.0;

                            // Labels are counter-rotated only when the space rotation is more than
                            // a quarter turn either way. For example, 2.5 rad gives a label
                            // rotation of -2.5, while 0.3 rad leaves the label unrotated.
                            var rotation = ((CogTransform2DLinear)SmartLine.InputImage.GetTransform("#", graphicInteractive.SelectedSpaceName)).Rotation;
                            if (rotation > Math.PI / 2.0 || rotation < -Math.PI / 2.0)
                            {
                                label.Rotation = -rotation;
                            }
                            else
                            {
                                label.Rotation = 0.0;
                            }

                            jobResult?.AddStaticGraphic(label, "SmartLine", Passed ? GraphicType.Pass : GraphicType.Fail, false, tool);
                        }
                    }

                    if (SmartLine.SmartLineUnmatchedResults.Count > 0 && SmartLine.ShowUnmatchedLineSegments)
                    {
                        // Pairs each segment with its position so that the label "Unmatched[i]"
                        // matches the "Unmatched[^]" index in the tool's output properties.
                        foreach (var (lineSegment, i) in SmartLine.SmartLineUnmatchedResults.Select((segment, i) => (segment, i)))
                        {
                            // Recolors the stored segment itself, as for matched lines.
                            lineSegment.Color = CogColorConstants.DarkRed;
                            jobResult?.AddStaticGraphic(lineSegment, "SmartLine", Passed ? GraphicType.Pass : GraphicType.Fail, false, tool);

                            var label = new CogGraphicLabel();
                            label.SetXYText(lineSegment.MidpointX, lineSegment.MidpointY, "Unmatched[" + i + "]");
                            label.SelectedSpaceName = lineSegment.SelectedSpaceName;
                            label.Color = CogColorConstants.DarkRed;
                            label.Font = GlobalConstants.DefaultGraphicFont;
                            label.Alignment = CogGraphicLabelAlignmentConstants.TopLeft;
                            label.Offset = -3.0;

                            var rotation = ((CogTransform2DLinear)SmartLine.InputImage.GetTransform("#", lineSegment.SelectedSpaceName)).Rotation;
                            if (rotation > Math.PI / 2.0 || rotation < -Math.PI / 2.0)
                            {
                                label.Rotation = -rotation;
                            }
                            else
                            {
                                label.Rotation = 0.0;
                            }

                            jobResult?.AddStaticGraphic(label, "SmartLine", Passed ? GraphicType.Pass : GraphicType.Fail, false, tool);
                        }
                    }

                    // Drawing is skipped when config is null. Any exception raised while drawing
                    // is logged with the interop region's type name, and Process carries on.
                    if (SmartLine.ShowSearchRegion)
                    {
                        try
                        {
                            config?.DrawSearchRegion(Tool, SmartLine.Region, jobResult, Passed, SmartLine.InputImage, CogColorConstants.Orange);
                        }
                        catch
                        {
                            Log.ErrorFormat("Unable to convert {0} region for display.", SmartLine.VisionInteropTool.Region.GetType().ToString());
                        }
                    }
                }
            }
        }
    }
}
