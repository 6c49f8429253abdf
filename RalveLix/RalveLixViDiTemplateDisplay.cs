using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using log4net;
using System.Reflection;
using System.Windows.Forms;

namespace RalveLix
{
    /// <summary>
    /// Class that handles job display for ViDi job.
    /// </summary>
    public partial class RalveLixViDiTemplateDisplay : RalveLixTemplateDisplay
    {
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);



        /// <summary>
        /// Constructor
        /// </summary>
        public RalveLixViDiTemplateDisplay()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Load all tool settings panels
        /// </summary>
        protected override void LoadToolSettings()
        {
            // Base panels load first, so the ViDi panel always comes last. This call is outside
            // the base try/catch, so its exceptions propagate.
            base.LoadToolSettings();

            CogToolBlock toolBlock = JobContainer.ToolBlocks[0];
            AddToolSettingPanel<ViDiTool>(toolBlock, "ViDi");
        }
    }
}
