/*
 * Runs a vision job on the newest image: an optional pre tool block, then a ViDi workspace, then
 * an optional post tool block. Initialize creates the ViDiTool and copies the saved display flags
 * into it. It subscribes to the tool's Changed event so later flag edits flow back, and it loads
 * the first .vrws file found in the job container. RunJob sets the pass state from the ViDi run
 * and gathers each ViDi tool's results under a "Workspace" record. It exposes those values as post
 * tool block input terminals and finally draws graphics from that record. OkToGoOnline needs a
 * loaded workspace with at least one stream, and, when a post tool block exists, the first
 * stream's tool list must equal PostToolBlockInfo.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using ViDi2;
using ViDi2.Runtime;
using static RalveLix.Utils;

namespace RalveLix
{
    public class ViDiJobConfiguration : CommonJobConfiguration
    {
        /// <summary>
        /// Display toggles saved with the job. Initialize copies them into the ViDiTool, and
        /// ViDiTool_Changed copies them back whenever the tool raises Changed.
        /// </summary>
        public bool ShowRedGraphics { get; set; } = true;
        public bool ShowGreenGraphics { get; set; } = true;
        public bool ShowBlueLocateGraphics { get; set; } = true;
        public bool ShowBlueReadGraphics { get; set; } = true;
        public bool ShowCornerText { get; set; } = true;
        /// <summary>
        /// Expected type and name of each tool in the first workspace stream. OkToGoOnline compares
        /// it in order with SequenceEqual, which uses ViDiToolInfo.Equals. A renamed, retyped,
        /// added or reordered tool therefore blocks going online while a post tool block is
        /// configured.
        /// </summary>
        public List<ViDiToolInfo> PostToolBlockInfo { get; set; } = new List<ViDiToolInfo>();

        #region Constants

        /// <summary>
        /// Suffixes joined to a tool name and an entry index to name post tool block input
        /// terminals. For example, tool "Defects" with region index 2 gives "Defects" + "_Regions"
        /// + "2" + "_Score" = "Defects_Regions2_Score". Count terminals use fixed literals such as
        /// "Defects_Regions_Count".
        /// </summary>
        private const string _Regions = "_Regions";
        private const string _Tags = "_Tags";
        private const string _Count = "_Count";
        private const string _Matches = "_Matches";
        private const string _Score = "_Score";
        private const string _BestTag = "_BestTag";
        private const string _Result = "_Result";
        private const string _Name = "_Name";
        private const string _Color = "_Color";
        private const string _Area = "_Area";
        private const string _Perimeter = "_Perimeter";
        private const string _Outer = "_Outer";
        private const string _FoundText = "_FoundText";
        private const string _TranslationX = "_TranslationX";
        private const string _TranslationY = "_TranslationY";
        private const string _Rotation = "_Rotation";
        private const string _Aspect = "_Aspect";
        private const string _Scaling = "_Scaling";
        private const string _Skew = "_Skew";

        #endregion Constants

        /// <summary>
        /// Read live from the tool on each access and kept out of both XML and JSON output.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public override bool Licensed => ViDiTool.IsLicensed;

        /// <summary>
        /// Not written to XML. It is created on demand in Initialize and in RunJob through the ??=
        /// assignment.
        /// </summary>
        [XmlIgnore]
        public ViDiTool ViDiTool { get; private set; }

        /// <summary>
        /// Always reports "ViDi". The setter throws away any assigned value, so loading saved
        /// settings cannot change it.
        /// </summary>
        public override string TemplateName { get => "ViDi"; set { } }

        /// <summary>
        /// The method is static, so this call goes to the ViDiTool type and not to any job's
        /// instance.
        /// </summary>
        public static void OnUnload()
        {
            ViDiTool.Uninitialize();
        }

        public override bool Initialize()
        {
            base.Initialize();

            Scripts.ScriptObjectBaseType = typeof(JobScriptObject);

            // ??= reuses a tool that already exists, so calling Initialize again keeps the loaded
            // workspace and only refreshes the flags.
            ViDiTool ??= new ViDiTool();
            if (ViDiTool is not null)
            {
                ViDiTool.ShowRedGraphics = ShowRedGraphics;
                ViDiTool.ShowGreenGraphics = ShowGreenGraphics;
                ViDiTool.ShowBlueLocateGraphics = ShowBlueLocateGraphics;
                ViDiTool.ShowBlueReadGraphics = ShowBlueReadGraphics;
                ViDiTool.ShowCornerText = ShowCornerText;
                ViDiTool.Changed += ViDiTool_Changed;

                // Takes the first additional file whose name in the zip ends in .vrws. ToUpper
                // makes the extension test case-insensitive, and any further workspace files are
                // ignored.
                var workspaceFile = JobContainer.AdditionalFiles
                    .Where(x => x.FileNameInZip.ToUpper().EndsWith(".VRWS"))
                    .FirstOrDefault();

                using var tempStream = new MemoryStream();
                // A workspace loads only when a file was found and its bytes were copied into
                // tempStream. Otherwise Workspace stays unset, and OkToGoOnline will report "No
                // workspace loaded".
                if (workspaceFile is not null && JobContainer.GetAdditionalFileStream(workspaceFile, tempStream))
                {
                    // The workspace is named from the file name without its extension, so
                    // "Parts.vrws" gives "Parts". The full zip name is kept in WorkspaceFileName.
                    var fileName = Path.GetFileNameWithoutExtension(workspaceFile.FileNameInZip);
                    // Rewinds the stream to the start after the copy so the load reads the data
                    // from the beginning.
                    tempStream.Seek(0, SeekOrigin.Begin);
                    ViDiTool.LoadWorkspaceFromStream(fileName, tempStream);
                    ViDiTool.WorkspaceFileName = workspaceFile.FileNameInZip;
                }
            }
            // Returns true even when no workspace was found; that case is caught later by
            // OkToGoOnline.
            return true;
        }

        /// <summary>
        /// Copies the tool's current flags back into this configuration, so toggles changed on the
        /// tool are saved with the job.
        /// </summary>
        private void ViDiTool_Changed(object sender, Cognex.VisionPro.CogChangedEventArgs e)
        {
            if (sender is ViDiTool tool)
            {
                ShowRedGraphics = tool.ShowRedGraphics;
                ShowGreenGraphics = tool.ShowGreenGraphics;
                ShowBlueLocateGraphics = tool.ShowBlueLocateGraphics;
                ShowBlueReadGraphics = tool.ShowBlueReadGraphics;
                ShowCornerText = tool.ShowCornerText;
            }
        }

        public override bool OkToGoOnline(out string message)
        {
            // The checks run in order and stop at the first failure, whose text goes to the caller
            // through message.
            if (ViDiTool.Workspace is null)
            {
                message = "No workspace loaded";
                return false;
            }
            // Count() < 1 means the workspace has no stream at all. Later steps use ElementAt(0)
            // on this collection.
            if (ViDiTool.Workspace.Streams.Count() < 1)
            {
                message = "No streams in ViDi workspace";
                return false;
            }
            // Index 1 holds the post tool block. Its terminals depend on the workspace's tool
            // names, so the tool list is checked only when that block exists.
            if (JobContainer.ToolBlocks[1] is not null)
            {
                // Only the first stream is compared. Tools in any other stream do not affect this
                // check.
                List<ViDiToolInfo> viDiToolInfo = GetViDiToolInfo(ViDiTool.Workspace.Streams.ElementAt(0));

                if (!PostToolBlockInfo.SequenceEqual(viDiToolInfo))
                {
                    message = "ViDi Tool Configuration does not match!";
                    return false;
                }
            }
            message = string.Empty;
            return true;
        }

        public override void RunJob(JobResult jobResult)
        {
            ViDiTool ??= new ViDiTool();
            // Nothing runs without at least one image, but CreateGraphics below still runs over
            // whatever records jobResult already holds.
            if (JobContainer != null && jobResult != null && jobResult.ImageCount > 0)
            {
                #region Pre Tool Block

                // Index 0 holds the pre tool block. Its outcome is recorded only as its own "Pre"
                // ToolResult and does not set jobResult.Passed.
                if (JobContainer.ToolBlocks[0] is not null)
                {
                    var preToolBlock = JobContainer.ToolBlocks[0];
                    // Renames the block before it runs, so its ToolResult is always listed as
                    // "PreToolBlock".
                    preToolBlock.Name = "PreToolBlock";
                    RunToolBlock(ref jobResult, preToolBlock);

                    // add tool result for pre tool block
                    bool toolPassed =
                        jobResult.ToolBlockResults[preToolBlock] == Cognex.VisionPro.CogToolResultConstants.Accept;
                    jobResult.ToolResults.Add(new ToolResult("Pre", preToolBlock.Name, toolPassed));
                }

                #endregion Pre Tool Block

                #region ViDi

                // The last image in the list is the one fed to ViDi. Without a workspace the job
                // fails and no ViDi results are recorded.
                if (ViDiTool.Workspace is not null)
                {
                    //set input image
                    ViDiTool.InputImage = jobResult.Images[jobResult.ImageCount - 1];

                    // run
                    ViDiTool.Run();

                    // Passed is decided only by the ViDi run status here. Later, the post tool
                    // block can only turn it from true to false.
                    if (ViDiTool.RunStatus.Result == Cognex.VisionPro.CogToolResultConstants.Accept)
                    {
                        jobResult.Passed = true;
                    }
                    else
                    {
                        jobResult.Passed = false;
                    }
                    // Builds the "Workspace" record that CreateGraphics later reads. The post tool
                    // block inputs are filled separately, straight from the ViDiTool result
                    // dictionaries.
                    CreateAndAddViDiJobResults(ref jobResult);
                }
                else
                {
                    jobResult.Passed = false;
                }

                #endregion ViDi

                #region Post Tool Block

                if (JobContainer.ToolBlocks[1] is not null)
                {
                    var postToolBlock = JobContainer.ToolBlocks[1];
                    // Uses the same last image that ViDi processed, so the post block works on the
                    // image ViDi inspected.
                    ICogImage postImageInput = jobResult.ImageCount > 0 ? jobResult.Images[jobResult.ImageCount - 1] : null;

                    // The image terminal is set before AssignPostToolBlockInputs clears inputs.
                    // That method skips image-typed inputs, so the image survives the clearing.
                    CreateOrUpdateInputTerminal(postToolBlock, "InputImage", postImageInput, typeof(ICogImage));
                    // Must run before the block runs, so the script sees this run's ViDi values
                    // rather than the previous run's.
                    AssignPostToolBlockInputs(ref jobResult);

                    RunToolBlock(ref jobResult, postToolBlock, toolBlockImageInput: postImageInput);

                    // add tool result for post tool block
                    bool toolPassed =
                        jobResult.ToolBlockResults[postToolBlock] == Cognex.VisionPro.CogToolResultConstants.Accept;
                    jobResult.ToolResults.Add(new ToolResult("Post", postToolBlock.Name, toolPassed));

                    // process and create tool result for tool block tags
                    ProcessToolBlockTags(postToolBlock, ref jobResult);

                    // add image if post tool block has image outputs, use the first image found
                    CogToolBlockTerminal postTerminal = null;
                    // Picks the first image-typed output in the block's output order. Any later
                    // image outputs are not added.
                    foreach (var outputTerminal in postToolBlock.Outputs)
                    {
                        if (typeof(ICogImage).IsAssignableFrom(outputTerminal.ValueType))
                        {
                            postTerminal = outputTerminal;
                            break;
                        }
                    }
                    if (postTerminal is not null)
                    {
                        ICogImage image = postTerminal.Value as ICogImage;
                        if (image is not null)
                        {
                            VisionProToolProperties.CreatePixelSpace(image);
                            jobResult.Images.Add(image);
                        }
                    }

                    // Only an Error result from the post block fails a passing job. A Reject
                    // leaves Passed unchanged, though it does show in the "Post" ToolResult.
                    if (jobResult.Passed && jobResult.ToolBlockResults[postToolBlock] == Cognex.VisionPro.CogToolResultConstants.Error)
                    {
                        jobResult.Passed = false;
                    }
                }

                #endregion Post Tool Block
            }

            // Runs on every call, even when the guard above skipped the whole job.
            CreateGraphics(ref jobResult);
        }

        /// <summary>
        /// A null stream gives an empty list. Otherwise there is one entry per tool, in the order
        /// GetToolListRecursive returns them, and that order matters for the SequenceEqual check in
        /// OkToGoOnline.
        /// </summary>
        public List<ViDiToolInfo> GetViDiToolInfo(IStream stream)
        {
            List<ViDiToolInfo> viDiToolInfo = new List<ViDiToolInfo>();
            if (stream is null)
            { return viDiToolInfo; }

            foreach (var tool in ViDiTool.GetToolListRecursive(stream))
            {
               ViDiToolInfo viDiTool = new ViDiToolInfo()
                {
                    ToolType = tool.GetType().Name,
                    Name = tool.Name
                };
                viDiToolInfo.Add(viDiTool);
            }
            return viDiToolInfo;
        }

        /// <summary>
        /// Writes the latest results of one ViDi tool into the block's input terminals. Only the
        /// first matching branch (red, green, blue read, blue) runs before returning. If the tool's
        /// name is missing from the matching result dictionary, nothing is written, and its
        /// terminals keep the null set by AssignPostToolBlockInputs.
        /// </summary>
        public void CreateOrUpdatePostProcessingTerminals(JobResult jobResult, CogToolBlock block, ITool tool, IView view = null)
        {
            if (tool is IRedTool && ViDiTool.RedToolResults is not null && ViDiTool.RedToolResults.ContainsKey(tool.Name))
            {
                var redToolResult = ViDiTool.RedToolResults[tool.Name];

                // A dictionary entry that holds null gives Unclassified and a score of 0.
                var result = redToolResult?.Result ?? ViDiResult.Unclassified;
                var score = redToolResult?.Score ?? 0.0;

                var resultName = tool.Name + _Result;
                var scoreName = tool.Name + _Score;

                // The result is stored as the enum member's name string, not as the enum value.
                CreateOrUpdateInputTerminal(block, resultName, Enum.GetName(typeof(ViDiResult), result));
                CreateOrUpdateInputTerminal(block, scoreName, score);

                var count = redToolResult?.Regions?.Count ?? 0;
                CreateOrUpdateInputTerminal(block, tool.Name + "_Regions_Count", count);

                // With no regions, index 0 terminals still get zero values and an empty polygon,
                // so scripts that read Regions0 find a value on every run.
                if (count == 0)
                {
                    CreateOrUpdateInputTerminal(block, tool.Name + _Regions + 0.ToString() + _Score, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Regions + 0.ToString() + _Area, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Regions + 0.ToString() + _Perimeter, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Regions + 0.ToString() + _Outer, new Cognex.VisionPro.CogPolygon());
                    return;
                }

                // Writes one set of terminals per region, 0 to count-1. Terminals for higher
                // indices left from an earlier, larger run keep the null set by the clearing step.
                for (int i = 0; i < count; i++)
                {
                    CreateOrUpdateInputTerminal(block, tool.Name + _Regions + i.ToString() + _Score, redToolResult.Regions[i].Score);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Regions + i.ToString() + _Area, redToolResult.Regions[i].Area);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Regions + i.ToString() + _Perimeter, redToolResult.Regions[i].Perimeter);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Regions + i.ToString() + _Outer, redToolResult.Regions[i].Outer);
                }

                return;
            }
            if (tool is IGreenTool && ViDiTool.GreenToolResults is not null && ViDiTool.GreenToolResults.ContainsKey(tool.Name))
            {
                var greenToolResult = ViDiTool.GreenToolResults[tool.Name];

                var bestName = tool.Name + "_BestTag_Name";
                var bestColor = tool.Name + "_BestTag_Color";
                var bestScore = tool.Name + "_BestTag_Score";

                // A missing best tag gives a score of 0 and empty name and color strings.
                CreateOrUpdateInputTerminal(block, bestScore, greenToolResult?.BestTag?.Score ?? 0.0);
                CreateOrUpdateInputTerminal(block, bestName, greenToolResult?.BestTag?.Name ?? string.Empty);
                CreateOrUpdateInputTerminal(block, bestColor, greenToolResult?.BestTag?.Color ?? string.Empty, typeof(string));

                var count = greenToolResult?.Tags?.Count ?? 0;
                CreateOrUpdateInputTerminal(block, tool.Name + "_Tags_Count", count);

                // As with regions, index 0 tag terminals are filled with blanks when no tags
                // exist.
                if (count == 0)
                {
                    CreateOrUpdateInputTerminal(block, tool.Name + _Tags + 0.ToString() + _Score, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Tags + 0.ToString() + _Name, string.Empty);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Tags + 0.ToString() + _Color, string.Empty);
                    return;
                }

                for (int i = 0; i < count; i++)
                {
                    CreateOrUpdateInputTerminal(block, tool.Name + _Tags + i.ToString() + _Score, greenToolResult.Tags[i].Score);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Tags + i.ToString() + _Name, greenToolResult.Tags[i].Name ?? string.Empty);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Tags + i.ToString() + _Color, greenToolResult.Tags[i].Color ?? string.Empty);
                }

                return;
            }
            // The blue read and blue branches are told apart by tool.Type, not by interface. Only
            // the read branch writes FoundText.
            if (tool.Type == ToolType.BlueRead && ViDiTool.BlueReadToolResults is not null && ViDiTool.BlueReadToolResults.ContainsKey(tool.Name))
            {
                var matches = ViDiTool.BlueReadToolResults[tool.Name].Matches;

                // A null Matches collection counts as zero matches, so the zero-filled index 0
                // terminals are written.
                var count = matches is not null ? matches.Count() : 0;
                CreateOrUpdateInputTerminal(block, tool.Name + "_Matches_Count", count);

                if (count == 0)
                {
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _FoundText, string.Empty);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Score, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _TranslationX, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _TranslationY, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Rotation, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Aspect, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Scaling, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Skew, 0.0);
                    return;
                }

                for (int i = 0; i < count; i++)
                {
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _FoundText, matches[i].FoundText);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Score, matches[i].Score);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _TranslationX, matches[i].Pose.TranslationX);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _TranslationY, matches[i].Pose.TranslationY);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Rotation, matches[i].Pose.Rotation);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Aspect, matches[i].Pose.Aspect);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Scaling, matches[i].Pose.Scaling);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Skew, matches[i].Pose.Skew);
                }

                return;
            }
            // Same layout as the read branch but without FoundText. The seven pose and score
            // terminals per match are named the same way.
            if (tool.Type == ToolType.Blue && ViDiTool.BlueToolResults is not null && ViDiTool.BlueToolResults.ContainsKey(tool.Name))
            {
                var matches = ViDiTool.BlueToolResults[tool.Name].Matches;

                var count = matches is not null ? matches.Count() : 0;
                CreateOrUpdateInputTerminal(block, tool.Name + "_Matches_Count", count);

                if (count == 0)
                {
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Score, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _TranslationX, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _TranslationY, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Rotation, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Aspect, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Scaling, 0.0);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + 0.ToString() + _Skew, 0.0);
                    return;
                }

                for (int i = 0; i < count; i++)
                {
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Score, matches[i].Score);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _TranslationX, matches[i].Pose.TranslationX);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _TranslationY, matches[i].Pose.TranslationY);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Rotation, matches[i].Pose.Rotation);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Aspect, matches[i].Pose.Aspect);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Scaling, matches[i].Pose.Scaling);
                    CreateOrUpdateInputTerminal(block, tool.Name + _Matches + i.ToString() + _Skew, matches[i].Pose.Skew);
                }

                return;
            }
        }

        /// <summary>
        /// Fills the post tool block inputs from this run's ViDi results. It does nothing when the
        /// camera or the post block is missing, and logs a warning when no workspace is loaded.
        /// </summary>
        private void AssignPostToolBlockInputs(ref JobResult jobResult)
        {
            if (JobContainer is null || JobContainer.Camera is null || JobContainer.ToolBlocks[1] is null)
            {
                return;
            }

            if (ViDiTool is not null && ViDiTool.Workspace is null)
            {
                Log.Warn(JobContainer.Camera.Format("unable to assign PostToolBlock inputs, ViDi workspace is not loaded!"));
                return;
            }

            // Clears every non-image input first, so a tool with no result this run leaves nulls
            // instead of the previous run's values.
            var block = JobContainer.ToolBlocks[1];
            //clear out all non-image inputs
            foreach (var inputTerminal in block.Inputs)
            {
                if (!typeof(ICogImage).IsAssignableFrom(inputTerminal.ValueType))
                {
                    inputTerminal.Value = null;
                }
            }

            //create input terminals based on individual entities from ViDi jobresults
            foreach (ITool tool in ViDiTool.GetToolListRecursive(ViDiTool.Workspace.Streams.ElementAt(0)))
            {
                // One call per tool in the first stream, the same list that OkToGoOnline checked
                // against PostToolBlockInfo.
                CreateOrUpdatePostProcessingTerminals(jobResult, block, tool);                
            }
        }

        /// <summary>
        /// Wraps each ViDi tool's results in a result object. Each object is added both to
        /// jobResult.ToolResults and to one record keyed "Workspace", which is the key
        /// CreateGraphics looks for.
        /// </summary>
        protected void CreateAndAddViDiJobResults(ref JobResult jobResult)
        {
            var record = ViDiTool.CreateLastRunRecord();
            record.RecordKey = "Workspace";

            //add direct tool results
            int i = 0;
            // The index i carries across all four categories, so indices are unique and follow the
            // order red, green, blue, blue read. For example, two red and one green tool get 0, 1
            // and 2.
            if (ViDiTool.RedToolResults is not null)
            {
                foreach (var resultKey in ViDiTool.RedToolResults.Keys)
                {
                    ViDiRedToolResult result = new ViDiRedToolResult(resultKey, null, false, i++);
                    result.Process(ViDiTool, null, this, jobResult, resultKey);

                    jobResult.ToolResults.Add(result);
                    // SubRecords is what CreateGraphics walks, so a result left out of it would
                    // get no graphics.
                    record.SubRecords.Add(result);
                }
            }
            if (ViDiTool.GreenToolResults is not null)
            {
                foreach (var resultKey in ViDiTool.GreenToolResults.Keys)
                {
                    ViDiGreenToolResult result = new ViDiGreenToolResult(resultKey, null, false, i++);
                    result.Process(ViDiTool, null, this, jobResult, resultKey);

                    jobResult.ToolResults.Add(result);
                    record.SubRecords.Add(result);
                }
            }
            if (ViDiTool.BlueToolResults is not null)
            {
                foreach (var resultKey in ViDiTool.BlueToolResults.Keys)
                {
                    ViDiBlueToolResult result = new ViDiBlueToolResult(resultKey, null, false, i++);
                    result.Process(ViDiTool, null, this, jobResult, resultKey);

                    jobResult.ToolResults.Add(result);
                    record.SubRecords.Add(result);
                }
            }
            if (ViDiTool.BlueReadToolResults is not null)
            {
                foreach (var resultKey in ViDiTool.BlueReadToolResults.Keys)
                {
                    ViDiBlueReadToolResult result = new ViDiBlueReadToolResult(resultKey, null, false, i++);
                    result.Process(ViDiTool, null, this, jobResult, resultKey);

                    jobResult.ToolResults.Add(result);
                    record.SubRecords.Add(result);
                }
            }

            jobResult.Records.Add(record);
        }

        /// <summary>
        /// top is passed by ref so GetCornerGraphics can move it down and each result's corner text
        /// stacks below the one before.
        /// </summary>
        protected void CreateViDiToolResultGraphics(ref JobResult jobResult, ViDiToolResultBase result, ref int top)
        {
            if (ShowCornerText)
            {
                jobResult.AddStaticGraphic(result.GetCornerGraphics(ref top), "CornerText", result.Passed ? GraphicType.Accept : GraphicType.Reject);
            }

            // Corner text follows this configuration's ShowCornerText. The overlays for each
            // category follow the ViDiTool's own flags instead.
            if ((result is ViDiRedToolResult && ViDiTool.ShowRedGraphics) ||
                (result is ViDiGreenToolResult && ViDiTool.ShowGreenGraphics) ||
                (result is ViDiBlueToolResult && ViDiTool.ShowBlueLocateGraphics) ||
                (result is ViDiBlueReadToolResult && ViDiTool.ShowBlueReadGraphics))
            {
                // Overlays are drawn over the result's tool's input image, which is the image fed
                // to ViDi in RunJob.
                jobResult.AddStaticGraphic(result.GetGraphics(((ViDiTool)result.Tool).InputImage), "ViDiResult", result.Passed ? GraphicType.Accept : GraphicType.Reject);
            }
        }

        public override void AddToolNodes(TreeView tree, CSharpScriptDefinition script)
        {
            EiService.MainThread.Invoke(() => // need to do this on main thread since this may be on wrong thread.
            {
                // Only a post tool block node is added, under the key "TbPost". No node is added
                // for the pre tool block.
                tree.Nodes.Add(new ToolNode(this, script, ResourceText.PostToolBlock, "TbPost", ResourceText.PostToolBlockDescription, imageKey: CogToolBlockImageKey, selectedImageKey: CogToolBlockSelectedImageKey));
            });
        }

        public void CreateGraphics(ref JobResult jobResult)
        {
            // Corner text starts 20 units down and moves further down for each result drawn.
            var top = 20;
            try
            {
                foreach (var record in jobResult.Records)
                {
                    // Only the record created by CreateAndAddViDiJobResults carries this key.
                    // Other records, such as tool block records, are skipped.
                    if (record.RecordKey == "Workspace")
                    {
                        foreach (var result in record.SubRecords.OfType<ViDiToolResultBase>())
                        {
                            CreateViDiToolResultGraphics(ref jobResult, result, ref top);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged and swallowed, so the remaining graphics for this run
                // are dropped but RunJob still returns normally.
                Log.Fatal(string.Format("Exception processing image result: {0}", ex.Message), ex);
            }
        }
    }
}
