/*
 * Runs a job through its first VisionPro tool block and fails it when any tool result shows a
 * problem; Initialize prepares scripting and tool links for that block.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using RalveLix.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


namespace RalveLix
{
    public class RalveLixJobConfiguration : CommonJobConfiguration
    {
        /// <summary>
        /// Template name
        /// </summary>
        public override string TemplateName
        {
            get
            {
                return "RalveLix";
            }

            [ExcludeFromCodeCoverage]
            set { }
        }


        public override void RunJob(JobResult jobResult)
        {
            RunToolBlock(ref jobResult, JobContainer.ToolBlocks[0]);

            if (jobResult.Passed)
            {
                // A tool fails the job if it neither ran nor was skipped, or ran and did not pass;
                // this check only ever turns a pass into a fail.
                if (jobResult.ToolResults.Any(x => (!x.ToolRan && !x.Skipped) || (x.ToolRan && !x.Passed)))
                {
                    jobResult.Passed = false;
                }
            }
        }


        /// <summary>
        /// Called after configuring parameters or loading from storage.
        /// </summary>
        /// <returns>True if successful</returns>
        public override bool Initialize()
        {
            base.Initialize();

            // setup scripting environment
            Scripts.ScriptObjectBaseType = typeof(JobScriptObject);

            // Script setup above has already happened when this returns false for a missing
            // container or empty tool block list.
            if (JobContainer == null || JobContainer.ToolBlocks.Count < 1)
            {
                return false;
            }

            CogToolBlock toolBlock = JobContainer.ToolBlocks[0];

            // update tool links
            VisionProToolProperties.UpdateLinks(toolBlock);

            // everything is go
            return true;
        }
    }
}
