using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace RalveLix
{
    /// <summary>
    /// What every template's job configuration shares: its licence, its start (Initialize), the check before going
    /// online, its run (RunJob) and the helpers the runs use: running a tool block on the job's images, tool block
    /// terminals, search-region graphics, settings bound to a tool and the result sorter's hooks.
    /// </summary>
    public abstract class CommonJobConfiguration
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(CommonJobConfiguration));

        /// <summary>
        /// Image keys of a tool block's node in a script's tool tree.
        /// </summary>
        protected const string CogToolBlockImageKey = "CogToolBlock";
        protected const string CogToolBlockSelectedImageKey = "CogToolBlockSelected";

        public abstract string TemplateName { get; set; }

        public string JobName { get; set; } = "Job1";

        /// <summary>
        /// The job runs on range images (its screen adds the 3D panels).
        /// </summary>
        public bool IsJob3D { get; set; }

        /// <summary>
        /// Tools take the block's images by position only: no image choice on the screen.
        /// </summary>
        public bool UseStrictToolLinkage { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public string JobNameAnnotated => $"{JobName} ({TemplateName})";

        /// <summary>
        /// False when the template needs a licence this machine lacks: a job of it is then neither created nor
        /// opened (JobContainer) nor put online (OkToGoOnline).
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public virtual bool Licensed => true;

        [JsonIgnore]
        [XmlIgnore]
        public JobContainer JobContainer { get; set; }

        /// <summary>
        /// The job's C# script.
        /// </summary>
        public CSharpScriptDefinition Scripts { get; set; } = new CSharpScriptDefinition();

        /// <summary>
        /// Settings the job keeps for one tool of one tool block (see GetToolBoundSetting), as invariant text.
        /// </summary>
        public Dictionary<string, string> ToolBoundSettings { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The name of the image the result display shows.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public string SelectedImageName { get; set; }

        /// <summary>
        /// Called after configuring parameters or loading from storage: gives the job's script its includes.
        /// </summary>
        public virtual bool Initialize()
        {
            AddScriptIncludes(Scripts);
            return true;
        }

        /// <summary>
        /// Called before going online; refuses an unlicensed template.
        /// </summary>
        public virtual bool OkToGoOnline(out string message)
        {
            bool licensed = Licensed;
            message = licensed ? string.Empty : $"The {TemplateName} template is not licensed";
            return licensed;
        }

        /// <summary>
        /// Runs the job on the images of jobResult and fills it in.
        /// </summary>
        public abstract void RunJob(JobResult jobResult);

        /// <summary>
        /// The assemblies and namespaces every job script uses: VisionPro and the program.
        /// </summary>
        public virtual void AddScriptIncludes(CSharpScriptDefinition scriptDefinition)
        {
            scriptDefinition.AddInclude(new IncludeDefinition("Cognex.VisionPro", Path.GetFileName(typeof(ICogImage).Assembly.Location)));
            scriptDefinition.AddInclude(new IncludeDefinition("RalveLix", Path.GetFileName(typeof(JobScriptObject).Assembly.Location)));
        }

        /// <summary>
        /// Adds the template's own nodes (beyond the job's tool blocks) to a script's tool tree.
        /// </summary>
        public virtual void AddToolNodes(TreeView tree, CSharpScriptDefinition script)
        {
        }

        /// <summary>
        /// Runs a tool block on the job's images (or on toolBlockImageInput, or with jobImages false on it alone): its
        /// image input terminals take the images in order (a terminal past them none) and hand them on to the image
        /// inputs of its tools (VisionProToolProperties), a tool of EiToolBase taking the terminal its DataBindings
        /// name instead; with FilterConnectionMode.ON a tool input only takes an image of a type it supports (and is
        /// left empty otherwise). Records the block's result, and on request a ToolResult for every tool, the tools'
        /// last-run records and the block's pass or fail in jobResult.Passed.
        /// </summary>
        protected void RunToolBlock(ref JobResult jobResult, CogToolBlock toolBlock, bool addToolResults = true, bool addRecords = true,
            ICogImage toolBlockImageInput = null, VisionProToolProperties.FilterConnectionMode filterConnections = VisionProToolProperties.FilterConnectionMode.OFF,
            bool updatePassed = false, bool jobImages = true)
        {
            var images = toolBlockImageInput != null || !jobImages ? new List<ICogImage> { toolBlockImageInput } : jobResult.Images;
            var imageTerminals = toolBlock.Inputs.Where(t => typeof(ICogImage).IsAssignableFrom(t.ValueType)).ToList();
            for (int i = 0; i < imageTerminals.Count; i++)
            {
                imageTerminals[i].Value = images.ElementAtOrDefault(i);
            }

            foreach (ICogTool tool in toolBlock.Tools)
            {
                var imageInputs = VisionProToolProperties.ToolProperties[tool.GetType()]
                    .Where(p => (p.Direction == ToolPropertyDirection.Input || p.Direction == ToolPropertyDirection.SensorIn) && typeof(ICogImage).IsAssignableFrom(p.ValueType))
                    .ToList();
                for (int i = 0; i < imageInputs.Count; i++)
                {
                    var terminal = tool is EiToolBase eiTool && eiTool.DataBindings.TryGetValue(imageInputs[i].Path, out string source)
                        ? toolBlock.Inputs[source]
                        : imageTerminals.ElementAtOrDefault(i);
                    if (terminal != null)
                    {
                        bool connected = filterConnections == VisionProToolProperties.FilterConnectionMode.OFF
                            || VisionProToolProperties.Supports(imageInputs[i].SupportedImageTypes, terminal.Value as ICogImage);
                        tool.GetType().GetProperty(imageInputs[i].Path).SetValue(tool, connected ? terminal.Value : null);
                    }
                }
                if (tool is ResultSorterTool sorter)
                {
                    sorter.JobConfiguration = this;
                }
            }

            // A tool that runs gets a new RunStatus.
            var lastRunStatus = toolBlock.Tools.ToDictionary(t => t, t => t.RunStatus);
            toolBlock.Run();
            jobResult.ToolBlockResults[toolBlock] = toolBlock.RunStatus.Result;

            for (int i = 0; i < toolBlock.Tools.Count; i++)
            {
                ICogTool tool = toolBlock.Tools[i];
                if (addToolResults)
                {
                    var toolResult = ToolResult.Create(tool, toolBlock.Name, i);
                    toolResult.ToolRan = tool.RunStatus != lastRunStatus[tool];
                    toolResult.Skipped = toolBlock.DisabledTools.Contains(tool);
                    toolResult.Process(tool, toolBlock, this, jobResult);
                    jobResult.ToolResults.Add(toolResult);
                }
                if (addRecords)
                {
                    jobResult.Records.Add(tool.CreateLastRunRecord());
                }
            }

            if (updatePassed && toolBlock.RunStatus.Result != CogToolResultConstants.Accept)
            {
                jobResult.Passed = false;
            }
        }

        /// <summary>
        /// Sets the value of a tool block's input terminal, adding the terminal (of valueType, else of the value's
        /// type) when the block has none of that name.
        /// </summary>
        protected void CreateOrUpdateInputTerminal(CogToolBlock toolBlock, string name, object value, Type valueType = null)
        {
            if (!toolBlock.Inputs.Contains(name))
            {
                toolBlock.Inputs.Add(new CogToolBlockTerminal(name, valueType ?? value?.GetType() ?? typeof(object)));
            }
            toolBlock.Inputs[name].Value = value;
        }

        /// <summary>
        /// A tool block's tags are its output terminals: each becomes a ToolResult that carries its value.
        /// </summary>
        protected void ProcessToolBlockTags(CogToolBlock toolBlock, ref JobResult jobResult)
        {
            foreach (var tag in toolBlock.Outputs)
            {
                jobResult.ToolResults.Add(new ToolBlockTagResult(tag, toolBlock.Name));
            }
        }

        /// <summary>
        /// Draws a copy of a tool's search region in the given colour, in the space of the image the tool ran on, as
        /// an Accept or Reject graphic of the tool.
        /// </summary>
        public void DrawSearchRegion(object tool, ICogRegion region, JobResult jobResult, bool passed, ICogImage image, CogColorConstants color)
        {
            if (region == null)
            {
                return;
            }
            var graphic = (ICogRegion)CogSerializer.DeepCopyObject(region);
            graphic.Color = color;
            if (graphic.SelectedSpaceName == "." && image != null)
            {
                graphic.SelectedSpaceName = image.SelectedSpaceName;
            }
            jobResult?.AddStaticGraphic(graphic, "SearchRegion", passed ? GraphicType.Accept : GraphicType.Reject, false, tool);
        }

        /// <summary>
        /// The job's own settings (e.g. a panel's "..._Visible"), as invariant text.
        /// </summary>
        public Dictionary<string, string> JobSettings { get; set; } = new Dictionary<string, string>();

        public T GetJobSetting<T>(string name, T defaultValue) =>
            JobSettings.TryGetValue(name, out string value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

        public T GetToolBoundSetting<T>(object tool, ICogTool parent, string name, T defaultValue) =>
            ToolBoundSettings.TryGetValue(ToolBoundKey(tool, parent, name), out string value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

        public void SetToolBoundSetting<T>(object tool, ICogTool parent, string name, T value) =>
            ToolBoundSettings[ToolBoundKey(tool, parent, name)] = Convert.ToString(value, CultureInfo.InvariantCulture);

        private static string ToolBoundKey(object tool, ICogTool parent, string name) => $"{parent?.Name}.{(tool as ICogTool)?.Name}.{name}";

        /// <summary>
        /// The points a result sorter orders its input by, keyed by input position. A template whose tools give
        /// sortable results maps them; there is nothing to sort otherwise.
        /// </summary>
        public virtual Dictionary<int, ResultSorterTool.ResultPoint> CreateResultPointMap(ResultSorterTool resultTool) =>
            new Dictionary<int, ResultSorterTool.ResultPoint>();

        /// <summary>
        /// The sorter's input in the order of the map's keys; unchanged when the template does not sort it.
        /// </summary>
        public virtual IList BuildResultSorterOutput(ResultSorterTool resultTool, Dictionary<int, ResultSorterTool.ResultPoint> resultPointCollection) =>
            resultTool.InputCollection;
    }

    /// <summary>
    /// Bead inspection: the general job (one tool block) whose result sorter orders what the tools find along the
    /// bead; BeadInspectViDi gives it ViDi's matches and regions.
    /// </summary>
    public abstract class BeadInspectJobConfiguration : RalveLixJobConfiguration
    {
    }
}
