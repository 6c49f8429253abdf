/*
 * Extends the edge-learning template display so that, after the base panels load, it adds setting
 * panels for the SmartLine, EiSmartLine and Trevista tools found in the job container's first tool
 * block. The components container created in InitializeComponent is disposed before the base
 * control.
 */
using log4net;
using Cognex.VisionPro.SmartLine;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.Trevista;
using System.Reflection;

namespace RalveLix
{
    /// <summary>
    /// The combination of an Image Source, SmartLine Tool, and additional static
    /// graphics to represent all Trevista Job tool data.
    /// </summary>
    public class TrevistaTemplateDisplay : EdgeLearningTemplateDisplay
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private System.ComponentModel.IContainer components;

        public TrevistaTemplateDisplay() : base()
        {
            InitializeComponent();
        }

        protected override void LoadToolSettings()
        {
            base.LoadToolSettings();
            // Add Trevista Tool Settings
            CogToolBlock toolBlock = JobContainer.ToolBlocks[0];
            // Panels appear in the order added here, after any panels from the base; only this one
            // passes the extra true argument.
            AddToolSettingPanel<CogSmartLineTool>(toolBlock, "Old SmartLine Tool", "", true);
            AddToolSettingPanel<EiSmartLineTool>(toolBlock, "EiSmartLine Tool", "");
            AddToolSettingPanel<Cognex.VisionPro.Trevista.CogTrevistaTool>(toolBlock, "Trevista Tool", "");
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
