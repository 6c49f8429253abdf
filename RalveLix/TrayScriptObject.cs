/*
 * Lets tray inspection scripts read and set a pocket pass flag that lives on the job's tray
 * inspection configuration. It also adds that flag to the script editor's common function tree,
 * placed right after the job pass entry.
 */
using System.Linq;

namespace RalveLix
{
    public class TrayScriptObject : JobScriptObject
    {
        public TrayScriptObject()
        {
        }

        public TrayScriptObject(JobResult jr, JobContainer jc) : base(jr, jc)
        {
        }
        
        public bool PocketPassed
        {
            // Both accessors cast the job configuration to TrayInspectJobConfiguration, so they
            // throw InvalidCastException for any other configuration type.
            get => ((TrayInspectJobConfiguration)base.JobContainer.JobConfiguration).PocketPassedForScripts;
            set => ((TrayInspectJobConfiguration)base.JobContainer.JobConfiguration).PocketPassedForScripts = value;
        }


        /// <summary>
        /// Script에서 함수를 선택하기 쉽게 만들어 주기 위한 TreeNode 작성
        /// </summary>
        public override void GetCommonFunctions(System.Windows.Forms.TreeNode commonFunctionNode, JobContainer job)
        {
            base.GetCommonFunctions(commonFunctionNode, job);

            // Looks for the base entry labelled "bool Passed" and relabels it "Job Passed" so it
            // reads apart from the pocket flag.
            var passedNode = commonFunctionNode.Nodes.OfType<System.Windows.Forms.TreeNode>().FirstOrDefault(x => x.Text == "bool " + nameof(Passed));

            // -1 marks that no such entry was found, so the pocket node is appended at the end
            // instead.
            int insertIndex = -1;
            if (passedNode != null)
            {
                passedNode.Text = "Job " + nameof(Passed);
                insertIndex = passedNode.Index;
            }

            var pocketPassedNode = new QuickAccessNode("Pocket Passed", nameof(PocketPassed), Results.None);

            if(insertIndex >= 0)
            {
                // For example, if the passed entry sits at index 3, the pocket node goes to index
                // 4, directly below it.
                commonFunctionNode.Nodes.Insert(insertIndex + 1, pocketPassedNode);
            }
            else
            {
                commonFunctionNode.Nodes.Add(pocketPassedNode);
            }
        }

    }
}
