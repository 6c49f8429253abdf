using Cognex.VisionPro;
using Cognex.VisionPro.Display;
using Cognex.VisionPro.ToolBlock;
using RalveLix;
using System.Diagnostics.CodeAnalysis;

namespace RalveLix
{
    public class CustomJobConfiguration : CommonJobConfiguration
    {
        //constructors, deconstructors, and initialize methods
        #region Constructors / Initialization / Deconstructors

        public override string TemplateName
        {
            get
            {
                return "Custom";
            }
            [ExcludeFromCodeCoverage]
            set
            {

            }
        }

        //Mandatory: Initialize custom fields that their initial value depends on job.
        public override bool Initialize()
        {
            base.Initialize();

            //Mandatory: Set this job configuration run on JobScriptObject.
            //If you inherit the JobScriptObject class to implement self defined
            //script object, you should replace JobScriptObject by self defined
            //script object type.
            Scripts.ScriptObjectBaseType = typeof(JobScriptObject);

            // RunJob and the settings panel always index slot 0, so the list must hold at least
            // one entry. A null placeholder is added here and filled below.
            if (JobContainer.ToolBlocks.Count == 0)
            {
                JobContainer.ToolBlocks.Add(null);
            }

            // This also replaces a slot left null after the operator deleted the block, so every
            // initialized job starts with a runnable block.
            if(JobContainer.ToolBlocks[0] == null)
            {
                JobContainer.ToolBlocks[0] = new CogToolBlock() { Name = "ToolBlock" };
            }

            return true;
        }
        #endregion Constructors / Initialization / Deconstructors

        //Methods that defines whether job can change state
        #region Job state change
        public override bool OkToGoOnline(out string message)
        {
            message = string.Empty;
            return true;
        }
        #endregion

        //Methods that defines run sequence
        #region Run sequence
        //Mandatory: Implement the core job process here.
        public override void RunJob(JobResult jobResult)
        {
            // Slot 0 is null after a delete in the settings panel, and the run then adds no
            // ToolResult.
            if (JobContainer.ToolBlocks[0] != null)
            {
                RunToolBlock(ref jobResult, JobContainer.ToolBlocks[0], true, true, null, VisionProToolProperties.FilterConnectionMode.ON, true);
                // Only Accept counts as a pass, and any other tool result fails the job.
                bool passed = (jobResult.ToolBlockResults[JobContainer.ToolBlocks[0]]) == Cognex.VisionPro.CogToolResultConstants.Accept;
                jobResult.ToolResults.Add(new ToolResult("Custom", null, passed, -1));
            }
        }
        #endregion Run sequence
    }
}
