/*
 * Wraps a classify tool so its last classification can be read, judged, drawn and stored. Process
 * first calls the base Process, then passes the result only when the tool ran, was accepted and
 * gave at least one class result whose top class is listed in AcceptClasses. After that it can
 * draw the search region and a colored result label. ShowSearchRegion and AcceptClasses are kept
 * in the job configuration, keyed by tool and parent, while ShowResult is a flag bit on the tool
 * itself. CollectFeatures turns FoundClass and FoundScore into database features, and setting
 * InputImage reruns the trained pattern to refresh Predictions.
 */
using Cognex.Vision.ViDiEL;
using Cognex.Vision.ViDiEL.Implementation;
using Cognex.VisionPro;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.ViDiEL;
using RalveLix.Database;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;

namespace RalveLix
{
    public class ClassifyToolResult : ToolResult
    {
        /// <summary>
        /// Latest ClassifyResult. Process sets it from the tool's own result, and UpdatePredictions
        /// sets it by running the pattern directly. It is reached only through Predictions, which
        /// hides it while Tool is null.
        /// </summary>
        private ClassifyResult m_predictions;

        /// <summary>
        /// Builds exactly two features, the found class and its score, and both take Good or Bad
        /// from Passed, so they reflect the last Process call. The class feature lists the
        /// pattern's class names as possible values; if Tool is not a CogClassifyTool, the
        /// null-conditional makes PossibleClasses null, and FoundClass and FoundScore fall back to
        /// "N/A" and -1.
        /// </summary>
        protected override void CollectFeatures()
        {
            _features = new List<DatabaseFeature>
                {
                    new DatabaseFeature
                    {
                            FeatureType = FeatureType.Descriptive,
                            Name = "Class",
                            Description = "Found class",
                            Type = FeatureValueType.String,
                            Status = Passed ? FeatureStatus.Good : FeatureStatus.Bad,
                            PossibleClasses = (Tool as CogClassifyTool)?.VisionInteropTool.Pattern.Classes.Select(x=>x.Class).ToList(),
                            ValueText = FoundClass
                    },
                    new DatabaseFeature
                    {
                        FeatureType = FeatureType.Measurement,
                        Name = "Score",
                        Description = "Found class score",
                        Type = FeatureValueType.String,
                        Status = Passed ? FeatureStatus.Good : FeatureStatus.Bad,
                        Value = FoundScore,
                        MinRange = 0,
                        MaxRange = 1
                    }
                };
        }

        /// <summary>
        /// Both accessors cast Tool directly to CogClassifyTool, so a non-null Tool of another type
        /// throws instead of giving null.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public ICogImage InputImage
        {
            get
            {
                if (Tool != null)
                {
                    return ((CogClassifyTool)Tool).InputImage;
                }
                return null;
            }
            // With a tool present, each assignment at once reruns UpdatePredictions, so
            // Predictions follows the image set here. Without a tool the value is dropped.
            set
            {
                if (Tool != null)
                {
                    ((CogClassifyTool)Tool).InputImage = value;
                    UpdatePredictions();
                }
            }
        }

        /// <summary>
        /// Converts between the pattern's interop rectangle and a CogRectangle. The getter's cast
        /// expects the pattern region to be an axis-aligned Rectangle. Without a classify tool the
        /// getter gives null and the setter does nothing.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public CogRectangle Region
        {
            get
            {
                CogClassifyTool tool = (Tool as CogClassifyTool);
                if (tool != null)
                {
                    return CogCoreConverters.MakeCogRectangle((Cognex.Vision.Rectangle)tool.VisionInteropTool.Pattern.Region);
                }
                return null;
            }
            set
            {
                CogClassifyTool tool = (Tool as CogClassifyTool);
                if (tool != null)
                {
                    tool.VisionInteropTool.Pattern.Region = CogCoreConverters.MakeRectangle(value);
                }

            }
        }

        /// <summary>
        /// UpdatePredictions uses this check to avoid executing a pattern that is missing or
        /// untrained.
        /// </summary>
        public bool Trained
        {
            get
            {
                return Tool != null && ((CogClassifyTool)Tool).VisionInteropTool.Pattern != null && ((CogClassifyTool)Tool).VisionInteropTool.Pattern.Trained;
            }
        }

        /// <summary>
        /// Stored per tool and parent under the key "ShowSearchRegion", defaulting to false.
        /// Without a tool it reads false and writes are discarded.
        /// </summary>
        public bool ShowSearchRegion
        {
            get
            {
                return Tool != null && m_config.GetToolBoundSetting<bool>(Tool, Parent, "ShowSearchRegion", false);
            }
            set
            {
                if (Tool != null)
                {
                    m_config.SetToolBoundSetting(Tool, Parent, "ShowSearchRegion", value);
                }
            }
        }

        public string FoundClass
        {
            get
            {
                // Gives "N/A" when there is no classify tool, no ClassifyResult, or an empty
                // ClassResults list.
                if ((Tool as CogClassifyTool)?.VisionInteropTool.Result is ClassifyResult result && result.ClassResults.Count > 0)
                {
                    // The first class result is taken as the found class.
                    return result.ClassResults[0].Class;
                }
                return "N/A";
            }
            // Assignments are ignored; the value is always read back from the tool's current
            // result.
            set { }
        }

        public double FoundScore
        {
            get
            {
                // Uses the same first class result as FoundClass, so the class and score always
                // come from one entry. The fallback is -1.
                if ((Tool as CogClassifyTool)?.VisionInteropTool.Result is ClassifyResult result && result.ClassResults.Count > 0)
                {
                    return result.ClassResults[0].Score;
                }
                return -1;
            }
            set { }
        }

        /// <summary>
        /// Kept as the Result bit of the tool's LastRunRecordEnable flags, not in the job
        /// configuration.
        /// </summary>
        public bool ShowResult
        {
            get
            {
                CogClassifyTool tool = (Tool as CogClassifyTool);
                return tool != null && (tool.VisionInteropTool.LastRunRecordEnable & ClassifyLastRunRecordConstants.Result) != 0;
            }
            set
            {
                CogClassifyTool tool = (Tool as CogClassifyTool);
                if (tool != null)
                {
                    if (value)
                    {
                        // Only the Result bit is set or cleared; any other enabled record flags
                        // stay as they were.
                        tool.VisionInteropTool.LastRunRecordEnable |= ClassifyLastRunRecordConstants.Result;
                    }
                    else
                    {
                        tool.VisionInteropTool.LastRunRecordEnable &= ~ClassifyLastRunRecordConstants.Result;
                    }
                }
            }
        }

        /// <summary>
        /// Held as one comma-joined string with the default "OK". For example, ["OK", "Good"] is
        /// stored as "OK,Good" and read back as two entries. Split does no trimming, so a stored
        /// "OK, Good" yields " Good", which never equals a class "Good" in Process.
        /// </summary>
        public List<string> AcceptClasses
        {
            get
            {
                if (Tool != null)
                {

                    return m_config.GetToolBoundSetting<string>(Tool, Parent, "AcceptClasses", "OK").Split(',').ToList();
                }
                else
                {
                    return new List<string> { "OK" };
                }
            }
            set
            {
                if (Tool != null)
                {
                    string val = string.Join(",", value);
                    m_config.SetToolBoundSetting(Tool, Parent, "AcceptClasses", val);
                }
            }
        }

        /// <summary>
        /// Gives null while Tool is null even if m_predictions still holds an older result, and the
        /// setter ignores values until a tool is present.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public ClassifyResult Predictions
        {
            get
            {
                if (Tool != null)
                {
                    return m_predictions;
                }
                return null;
            }

            set
            {
                if (Tool != null)
                {
                    m_predictions = value;
                }
            }
        }

        /// <summary>
        /// Unlike the four-argument constructor, this one does not assign m_toolType.
        /// </summary>
        public ClassifyToolResult()
        {
        }

        /// <summary>
        /// Hands name, parentName, passed and number to the base and records CogClassifyTool as the
        /// expected tool type.
        /// </summary>
        public ClassifyToolResult(string name, string parentName, bool passed, int number) : base(name, parentName, passed, number)
        {
            m_toolType = typeof(CogClassifyTool);
        }

        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);

            // Resetting first means that every path which skips the checks below leaves the result
            // failed.
            Passed = false;

            CogClassifyTool cogTool = Tool as CogClassifyTool;

            if (cogTool != null)
            {
                Passed = false;

                // All four conditions must hold, checked left to right so that Result is not read
                // before its null check. Predictions is only updated here, so a rejected run keeps
                // the previous predictions.
                if (ToolRan && cogTool.RunStatus.Result == CogToolResultConstants.Accept && cogTool.VisionInteropTool.Result != null && cogTool.VisionInteropTool.Result.ClassResults.Count > 0)
                {
                    Predictions = cogTool.VisionInteropTool.Result;

                    // Passes if the top class equals any entry, using exact, case-sensitive string
                    // comparison. With AcceptClasses ["OK", "Good"], a top class "Good" passes and
                    // "ok" fails.
                    foreach (string classLabel in AcceptClasses)
                    {
                        if (cogTool.VisionInteropTool.Result.ClassResults[0].Class == classLabel)
                        {
                            Passed = true;
                        }
                    }

                    // Drawing happens only inside the accepted branch, so a rejected or unrun tool
                    // shows neither the region nor the label.
                    if (ShowSearchRegion)
                    {
                        config?.DrawSearchRegion(Tool, Region, jobResult, Passed, InputImage, CogColorConstants.Cyan);
                    }
                    if (ShowResult)
                    {
                        // Creates a fresh last-run record and takes the label stored under
                        // InputImage/Result. ShowResult has just confirmed that the Result record
                        // flag is set.
                        CogGraphicLabel label = (CogGraphicLabel)cogTool.CreateLastRunRecord().SubRecords["InputImage"].SubRecords["Result"].Content;
                        // Puts the label in space "#", so X = 10 and Y = 20 below are measured in
                        // that space.
                        label.SelectedSpaceName = "#";
                        label.Font = GlobalConstants.DefaultGraphicFont;
                        label.Color = Passed ? CogColorConstants.Green : CogColorConstants.Red;
                        label.Alignment = CogGraphicLabelAlignmentConstants.TopLeft;
                        label.X = 10;
                        label.Y = 20;


                        // The label is filed under the "Classify" group as an Accept or Reject
                        // graphic and tied to the tool object.
                        jobResult?.AddStaticGraphic(label, "Classify", Passed ? GraphicType.Accept : GraphicType.Reject, false, tool);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the trained pattern directly on the converted input image, outside a tool run.
        /// Predictions becomes null when no trained pattern exists.
        /// </summary>
        public void UpdatePredictions()
        {
            if (Trained)
            {
                Predictions = ((CogClassifyTool)Tool).VisionInteropTool.Pattern.Execute(CogCoreConverters.MakeIImage(InputImage), null);
            }
            else
            {
                Predictions = null;
            }
        }
    }
}
