using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using log4net;
using Newtonsoft.Json;
using RalveLix.Database;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace RalveLix
{
    /// <summary>
    /// The result of one tool in a job run, a record under the job result. A derived class handles one tool type,
    /// which its constructor names in m_toolType, and adds its verdict, features and graphics in Process.
    /// </summary>
    public class ToolResult : ICogRecord
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(ToolResult));

        /// <summary>
        /// The ToolResult class of each tool type, from the tool type each class names.
        /// </summary>
        private static readonly Dictionary<Type, Type> ResultTypes = typeof(ToolResult).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(ToolResult)) && !t.IsAbstract && t.GetConstructor(new[] { typeof(string), typeof(string), typeof(bool), typeof(int) }) != null)
            .Select(t => (ToolResult)Activator.CreateInstance(t, string.Empty, null, false, -1))
            .Where(r => r.m_toolType != null)
            .ToDictionary(r => r.m_toolType, r => r.GetType());

        protected CommonJobConfiguration m_config;
        protected Type m_toolType;
        protected List<DatabaseFeature> _features = new List<DatabaseFeature>();

        public ToolResult()
        {
        }

        public ToolResult(string name, string parentName, bool passed, int number = -1)
        {
            ToolName = name;
            ParentName = parentName;
            Passed = passed;
            Number = number;
        }

        /// <summary>
        /// A new result of the class that handles the tool's type (or a base type of it), else a plain ToolResult.
        /// </summary>
        public static ToolResult Create(ICogTool tool, string parentName, int number)
        {
            var type = tool.GetType();
            while (type != null && !ResultTypes.ContainsKey(type))
            {
                type = type.BaseType;
            }
            return type == null ? new ToolResult(tool.Name, parentName, false, number) : (ToolResult)Activator.CreateInstance(ResultTypes[type], tool.Name, parentName, false, number);
        }

        public string ToolName { get; set; }
        public string ParentName { get; set; }
        public bool Passed { get; set; }
        /// <summary>
        /// The tool's place in its run order.
        /// </summary>
        public int Number { get; set; }
        public bool ToolRan { get; set; }
        /// <summary>
        /// The tool was left out of the run (disabled in its tool block).
        /// </summary>
        public bool Skipped { get; set; }
        public Type ToolType => m_toolType;

        [JsonIgnore]
        [XmlIgnore]
        public object Tool { get; private set; }

        [JsonIgnore]
        [XmlIgnore]
        public ICogTool Parent { get; private set; }

        public List<DatabaseFeature> Features
        {
            get
            {
                CollectFeatures();
                return _features;
            }
        }

        public string RecordKey { get => ToolName; set => ToolName = value; }
        public object Content => Tool;
        public CogRecords SubRecords { get; } = new CogRecords();

        /// <summary>
        /// Fills _features from the last Process; a plain tool result has none.
        /// </summary>
        protected virtual void CollectFeatures()
        {
        }

        /// <summary>
        /// Takes the tool (of a tool block, parent) and the configuration of the job run; passes when the tool's last
        /// run was accepted. groupName picks one of a tool's several results.
        /// </summary>
        public virtual void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            Tool = tool;
            Parent = parent;
            m_config = config;
            Passed = (tool as ICogTool)?.RunStatus.Result == CogToolResultConstants.Accept;
        }

        /// <summary>
        /// Redraws the result's graphics for another image of the job result; false when nothing changed.
        /// </summary>
        public virtual bool AdjustGraphics(object tool, JobResult jobResult, string imageName, ref string modifiedGroup) => false;
    }

    /// <summary>
    /// An output terminal (a tag) of a tool block and its value after the run.
    /// </summary>
    public class ToolBlockTagResult : ToolResult
    {
        public ToolBlockTagResult(CogToolBlockTerminal tag, string parentName) : base(tag.Name, parentName, true)
        {
            Value = tag.Value;
        }

        public object Value { get; }

        protected override void CollectFeatures()
        {
            var feature = new DatabaseFeature { Name = ToolName, Description = $"{ParentName} output {ToolName}" };
            if (Value is IConvertible number && !(Value is string))
            {
                feature.FeatureType = FeatureType.Value;
                feature.Value = number.ToDouble(CultureInfo.InvariantCulture);
            }
            else
            {
                feature.FeatureType = FeatureType.Text;
                feature.ValueText = Value?.ToString();
            }
            _features = new List<DatabaseFeature> { feature };
        }
    }
}

namespace RalveLix.Database
{
    /// <summary>
    /// What a feature holds: descriptive text (a class), a measurement (a score), a value (a count) or text.
    /// </summary>
    public enum FeatureType
    {
        Descriptive,
        Measurement,
        Value,
        Text
    }

    public enum FeatureValueType
    {
        String
    }

    public enum FeatureStatus
    {
        Good,
        Bad
    }

    /// <summary>
    /// One feature of a tool result as the result database stores it.
    /// </summary>
    public class DatabaseFeature
    {
        public FeatureType FeatureType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public FeatureValueType Type { get; set; }
        public FeatureStatus Status { get; set; }
        /// <summary>
        /// The classes a Descriptive feature can take.
        /// </summary>
        public List<string> PossibleClasses { get; set; }
        public string ValueText { get; set; }
        public double Value { get; set; }
        public double MinRange { get; set; }
        public double MaxRange { get; set; }
    }
}
