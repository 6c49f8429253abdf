using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveLix
{
    /// <summary>
    /// A job's C# script: the assemblies and namespaces it uses, and the class its script object derives from
    /// (JobScriptObject or a template's own).
    /// </summary>
    public class CSharpScriptDefinition
    {
        public Type ScriptObjectBaseType { get; set; } = typeof(JobScriptObject);
        public List<IncludeDefinition> Includes { get; } = new List<IncludeDefinition>();

        /// <summary>
        /// Adds an include unless the script already has one of that namespace.
        /// </summary>
        public void AddInclude(IncludeDefinition include)
        {
            if (!Includes.Any(x => x.Namespace == include.Namespace))
            {
                Includes.Add(include);
            }
        }
    }

    /// <summary>
    /// A namespace a script uses ("using") and the assembly file that holds it.
    /// </summary>
    public class IncludeDefinition
    {
        public IncludeDefinition(string nameSpace, string assembly)
        {
            Namespace = nameSpace;
            Assembly = assembly;
        }

        public string Namespace { get; }
        public string Assembly { get; }
    }

    /// <summary>
    /// What a job's script works on: the job and the result of the run.
    /// </summary>
    public class JobScriptObject
    {
        public JobScriptObject()
        {
        }

        public JobScriptObject(JobResult jobResult, JobContainer jobContainer)
        {
            JobResult = jobResult;
            JobContainer = jobContainer;
        }

        public JobResult JobResult { get; }
        public JobContainer JobContainer { get; }

        /// <summary>
        /// Whether the job passes.
        /// </summary>
        public bool Passed
        {
            get => JobResult.Passed;
            set => JobResult.Passed = value;
        }

        /// <summary>
        /// Adds the members a script commonly uses to its function tree.
        /// </summary>
        public virtual void GetCommonFunctions(System.Windows.Forms.TreeNode commonFunctionNode, JobContainer job)
        {
            commonFunctionNode.Nodes.Add(new QuickAccessNode("bool " + nameof(Passed), nameof(Passed), Results.None));
        }
    }
}
