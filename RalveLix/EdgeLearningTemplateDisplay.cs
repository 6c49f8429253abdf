/*
 * Template display for edge-learning jobs. After the base has loaded its tool settings, it adds
 * classify and segment tool setting panels for the first tool block in the job container.
 */
using log4net;
using System.Diagnostics.CodeAnalysis;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.ViDiEL;

namespace RalveLix
{
    public partial class EdgeLearningTemplateDisplay : RalveLixTemplateDisplay
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected override void LoadToolSettings()
        {
            base.LoadToolSettings();
            // Only ToolBlocks[0] gets the extra panels.
            CogToolBlock toolBlock = JobContainer.ToolBlocks[0];

            AddToolSettingPanel<CogClassifyTool>(toolBlock, "Classify Tool");
            AddToolSettingPanel<CogSegmentTool>(toolBlock, "Segment Tool");
        }

    }
}
