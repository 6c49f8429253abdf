/*
 * Wraps the result of a CogSmartLineTool. Its properties expose the tool's input image, search
 * region, expected line-normal angle and two display switches, converting between VisionPro Cog
 * types and the Cognex.Vision interop objects the tool holds. Process first runs the base
 * processing. It then marks the result passed when an accepted run produced at least one segment,
 * and adds magenta segment and class-label graphics plus an optional orange search region to the
 * JobResult. ShowMatchedLineSegments is kept as a record flag on the tool itself, while
 * ShowSearchRegion is kept as a tool-bound setting in m_config.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.SmartLine;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace RalveLix
{
    public class SmartLineToolResult : ToolResult
    {
        /// <summary>
        /// OI sequence uses the "Input ICogImage" in popups declared in RalveLix::Components::SmartLine.
        /// Any changes to InputImage's name must be accompanied by a change to the OI sequence XML file.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public ICogImage InputImage
        {
            get
            {
                // With no tool bound this returns null, so drawing code that uses InputImage must
                // run only after Process has set Tool.
                if (Tool != null)
                {
                    return ((CogSmartLineTool)Tool).InputImage;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// OI sequence uses the "Input ICogRegion" declared in RalveLix::Components::SmartLine::Search Region.
        /// Any changes to Region's name must be accompanied by a change to the OI sequence XML file. 
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public ICogRegion Region
        {
            get
            {
                // The tool keeps its region as an interop object, so the getter converts it to an
                // ICogRegion on each read and returns a new object, not a live reference.
                if (Tool is CogSmartLineTool cogTool)
                {
                    return CogCoreConverters.MakeCogRegion(cogTool.VisionInteropTool.Region);
                }
                return null;
            }
            set
            {
                if (Tool is CogSmartLineTool cogTool)
                {
                    // Writes go straight to the interop tool; when Tool is not a CogSmartLineTool
                    // the assigned value is silently dropped.
                    cogTool.VisionInteropTool.Region = CogCoreConverters.MakeRegion(value);
                }
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        internal Cognex.Vision.CompositeShape OMXAngleGraphic
        {
            get
            {
                if (Tool is CogSmartLineTool cogTool)
                {
                    // The flags are added with |= so any record bits already enabled on the tool
                    // stay set, and they are set before CreateCurrentRecord so the record is built
                    // with them.
                    cogTool.VisionInteropTool.CurrentRecordEnable |= Cognex.Vision.SmartLine.SmartLineCurrentRecordConstants.MakeThisRecordAvailableToOperatorInformation |
                                                                    Cognex.Vision.SmartLine.SmartLineCurrentRecordConstants.MakeThisRecordAvailableForSearchRegionModification;
                    var currentRecord = cogTool.VisionInteropTool.CreateCurrentRecord();
                    // Walks the record tree InputImage, then ExpectedLineNormal, and casts its
                    // content to a CompositeShape; a missing key or other content type throws here
                    // rather than returning null.
                    var compositeShape = (Cognex.Vision.CompositeShape)currentRecord.SubRecords["InputImage"].SubRecords["ExpectedLineNormal"].Content;
                    return compositeShape;
                }
                else
                {
                    return null;
                }
            }
        }
        [JsonIgnore]
        [XmlIgnore]
        internal CogCoordinateSpaceAngle Angle
        {
            get
            {
                if (Tool is CogSmartLineTool cogTool)
                {
                    cogTool.CreateCurrentRecord();
                    // Builds a fresh CogCoordinateSpaceAngle from the interop expected line
                    // normal, so changing the returned object does not change the tool; write it
                    // back through the setter.
                    CogCoordinateSpaceAngle expectedAngle = new CogCoordinateSpaceAngle
                    {
                        Angle = cogTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.Angle,
                        SelectedSpaceName = cogTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.SelectedSpaceName
                    };
                    // Maps each interop normalization mode to the Cog constant of the same name; a
                    // mode outside these three leaves NormalizationMode as set by the constructor.
                    switch (cogTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.NormalizationMode)
                    {
                        case Cognex.Vision.CoordinateSpaceAngleNormalizationModeConstants.Closed360:
                            expectedAngle.NormalizationMode = CogCoordinateSpaceAngleNormalizationModeConstants.Closed360;
                            break;
                        case Cognex.Vision.CoordinateSpaceAngleNormalizationModeConstants.ClosedHalf:
                            expectedAngle.NormalizationMode = CogCoordinateSpaceAngleNormalizationModeConstants.ClosedHalf;
                            break;
                        case Cognex.Vision.CoordinateSpaceAngleNormalizationModeConstants.None:
                            expectedAngle.NormalizationMode = CogCoordinateSpaceAngleNormalizationModeConstants.None;
                            break;
                    }
                    return expectedAngle;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // OI sequence uses the "ExpectedAngle" in RalveLix::Components::SmartLine.
                // Any changes to ExpectedAngle's name must be accompanied by a change to the OI sequence XML file.
                if (Tool is CogSmartLineTool cogTool)
                {
                    // Copies angle and space name first, then maps the normalization mode back
                    // through the mirror image of the getter's switch.
                    cogTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.Angle = value.Angle;
                    cogTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.SelectedSpaceName = value.SelectedSpaceName;
                    switch (value.NormalizationMode)
                    {
                        case CogCoordinateSpaceAngleNormalizationModeConstants.None:
                            cogTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.NormalizationMode = Cognex.Vision.CoordinateSpaceAngleNormalizationModeConstants.None;
                            break;
                        case CogCoordinateSpaceAngleNormalizationModeConstants.ClosedHalf:
                            cogTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.NormalizationMode = Cognex.Vision.CoordinateSpaceAngleNormalizationModeConstants.ClosedHalf;
                            break;
                        case CogCoordinateSpaceAngleNormalizationModeConstants.Closed360:
                            cogTool.VisionInteropTool.LineMaxOperator.ExpectedLineNormal.NormalizationMode = Cognex.Vision.CoordinateSpaceAngleNormalizationModeConstants.Closed360;
                            break;
                    }
                }
            }
        }

        public bool ShowSearchRegion
        {
            get
            {
                // Without a tool the switch reads false, and a missing stored setting also falls
                // back to false.
                if (Tool != null)
                    return m_config.GetToolBoundSetting(Tool, Parent, "ShowSearchRegion", false);
                else
                    return false;
            }
            set
            {
                // OI sequence uses the "Show Search Region" declared in RalveLix::Components::SmartLine::Search Region.
                // Any changes to Show Search Region's name must be accompanied by a change to the OI sequence XML file.
                if (Tool != null)
                    m_config.SetToolBoundSetting(Tool, Parent, "ShowSearchRegion", value);
            }
        }
        public bool ShowMatchedLineSegments
        {
            // Reads the StoreMatchedLineSegments bit of LastRunRecordEnable; setting it or
            // clearing it changes what the tool stores on its next run, which Process then draws.
            get => Tool is CogSmartLineTool cogTool ? (cogTool.VisionInteropTool.LastRunRecordEnable & Cognex.Vision.SmartLine.SmartLineLastRunRecordConstants.StoreMatchedLineSegments) != 0 : false;
            set
            {
                if (Tool is CogSmartLineTool cogTool)
                {
                    if (value)
                        cogTool.VisionInteropTool.LastRunRecordEnable |= Cognex.Vision.SmartLine.SmartLineLastRunRecordConstants.StoreMatchedLineSegments;
                    else
                        cogTool.VisionInteropTool.LastRunRecordEnable &= ~Cognex.Vision.SmartLine.SmartLineLastRunRecordConstants.StoreMatchedLineSegments;
                }
            }
        }

        public SmartLineToolResult() : base()
        {
        }
        public SmartLineToolResult(string name, string parentName, bool passed, int number) : base(name, parentName, passed, number)
        {
            // Only this constructor sets m_toolType; the parameterless one leaves the base value.
            m_toolType = typeof(CogSmartLineTool);
        }

        /// <summary>
        /// This function gives the basic result output from which each
        /// editor can draw the needed information on its own graphics. 
        /// </summary>
        /// <param name="tool"></param>
        /// <param name="jobResult"></param>
        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            // The base call binds Tool and ToolRan, which every check below depends on, so it must
            // come first.
            base.Process(tool, parent, config, jobResult, groupName);

            Passed = false;
            // Passed is reset before the check, so a run that did not happen, a different tool
            // type or a non-Accept status all leave the result failed.
            if (ToolRan && Tool is CogSmartLineTool cogTool && cogTool.RunStatus.Result == CogToolResultConstants.Accept)
            {
                // Only results carrying a SegmentResult count; for example three results with one
                // SegmentResult give one segment and Passed true.
                var segments = cogTool.Results.Where(result => result.SegmentResult != null)
                                              .ToList();
                Passed = segments.Count > 0;
                if (segments.Count > 0 && ShowMatchedLineSegments)
                {
                    foreach (var segmentResult in segments)
                    {
                        // Each segment line is taken from the result's SmartLineMaxResult and
                        // drawn in magenta; a null jobResult skips all drawing.
                        var lineSegment = segmentResult.SmartLineMaxResult.GetLineSegment();
                        lineSegment.Color = CogColorConstants.Magenta;
                        jobResult?.AddStaticGraphic(lineSegment, "SmartLine", Passed ? GraphicType.Right : GraphicType.Wrong, false, tool);
                        var label = new CogGraphicLabel();
                        // The label shows the segment's class at the segment midpoint, in the same
                        // coordinate space as the line so both move together.
                        label.SetXYText(lineSegment.MidpointX, lineSegment.MidpointY, segmentResult.SegmentResult.Class);
                        label.SelectedSpaceName = lineSegment.SelectedSpaceName;
                        label.Color = CogColorConstants.Magenta;
                        label.Font = GlobalConstants.DefaultGraphicFont;
                        label.Alignment = CogGraphicLabelAlignmentConstants.BottomLeft;
                        label.Offset = -3;
                        // Gets the rotation of the transform from the segment's space to the
                        // image's pixel space "#".
                        var rotation = ((CogTransform2DLinear)InputImage.GetTransform("#", lineSegment.SelectedSpaceName)).Rotation;
                        // Beyond plus or minus 90 degrees the label is counter-rotated; for
                        // example rotation 2.0 rad is above 1.571 and gives label rotation -2.0,
                        // while 1.0 rad gives 0.
                        if (rotation > Math.PI / 2 || rotation < -Math.PI / 2)
                        {
                            label.Rotation = -rotation;
                        }
                        else
                        {
                            label.Rotation = 0;
                        }
                        jobResult?.AddStaticGraphic(label, "SmartLine", Passed ? GraphicType.Right : GraphicType.Wrong, false, tool);
                    }
                }
                if (ShowSearchRegion)
                {
                    try
                    {
                        // Region converts the interop region here, inside the try, so a failed
                        // conversion or draw is caught below.
                        config?.DrawSearchRegion(Tool, Region, jobResult, Passed, InputImage, CogColorConstants.Orange);
                    }
                    catch
                    {
                        // The exception is not rethrown; only the interop region's type is logged
                        // and the result keeps its Passed value.
                        Log.ErrorFormat("Unable to convert {0} region for display.", cogTool.VisionInteropTool.Region.GetType().ToString());
                    }
                }
            }
        }
    }
}
