using Microsoft.CSharp;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalveLix
{
    /// <summary>
    /// A job's C# script: the assemblies and namespaces it uses, and the class its script object derives from
    /// (JobScriptObject or a template's own), and its code: the body of the script object's Run, which runs after
    /// each run of the job.
    /// </summary>
    public class CSharpScriptDefinition
    {
        private string compiledCode;
        private Type compiledType;

        [JsonIgnore]
        public Type ScriptObjectBaseType { get; set; } = typeof(JobScriptObject);
        [JsonIgnore]
        public List<IncludeDefinition> Includes { get; } = new List<IncludeDefinition>();
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// Runs the code on a job's result through a script object of ScriptObjectBaseType, compiled at run time
        /// (again only when the code changed); a compile error is thrown with the compiler's messages.
        /// </summary>
        public void Run(JobResult jobResult, JobContainer jobContainer)
        {
            if (string.IsNullOrWhiteSpace(Code))
            {
                return;
            }
            if (compiledCode != Code)
            {
                string baseType = ScriptObjectBaseType.FullName;
                string source = string.Concat(Includes.Select(i => $"using {i.Namespace};\n"))
                    + $"public class Script : {baseType} {{ public Script(RalveLix.JobResult r, RalveLix.JobContainer c) : base(r, c) {{ }}\n"
                    + $"public override void Run() {{\n{Code}\n}} }}";
                var options = new CompilerParameters { GenerateInMemory = true };
                options.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", typeof(JobScriptObject).Assembly.Location, typeof(Server.JobResult).Assembly.Location, ScriptObjectBaseType.Assembly.Location });
                options.ReferencedAssemblies.AddRange(Includes.Select(i => Path.Combine(GlobalConstants.ExePath, i.Assembly)).ToArray());
                var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
                if (compiled.Errors.HasErrors)
                {
                    throw new InvalidOperationException("Script: " + string.Join("; ", compiled.Errors.Cast<CompilerError>().Select(e => e.ErrorText)));
                }
                compiledType = compiled.CompiledAssembly.GetType("Script");
                compiledCode = Code;
            }
            ((JobScriptObject)Activator.CreateInstance(compiledType, jobResult, jobContainer)).Run();
        }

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
        /// The job's pass or fail in this run.
        /// </summary>
        public bool Passed { get => JobResult.Passed; set => JobResult.Passed = value; }

        /// <summary>
        /// The script's code.
        /// </summary>
        public virtual void Run()
        {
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
