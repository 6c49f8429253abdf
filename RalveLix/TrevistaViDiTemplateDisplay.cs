using log4net;
using Cognex.VisionPro.ToolBlock;
using System.Reflection;

namespace RalveLix
{
    /// <summary>
    /// The combination of an Image Source, ViDi Tool, Trevista Tool, and additional static
    /// graphics to represent all Edge Learning Job tool data.
    /// </summary>
    public class TrevistaViDiTemplateDisplay : TrevistaTemplateDisplay
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private System.ComponentModel.IContainer components;

        public TrevistaViDiTemplateDisplay() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Base panels are added first and the ViDi panel after them. Reads ToolBlocks[0], so the
        /// job must hold at least one tool block.
        /// </summary>
        protected override void LoadToolSettings()
        {
            base.LoadToolSettings();
            // Add ViDi Tool Settings
            CogToolBlock toolBlock = JobContainer.ToolBlocks[0];
            AddToolSettingPanel<ViDiTool>(toolBlock, "ViDi", "");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
        }
    }
}
