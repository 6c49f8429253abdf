namespace RalveLix
{
    public partial class TrayInspectELTemplateDisplay
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Initializes a new instance of the <see cref="TrayInspectELTemplateDisplay"/> class.
        /// </summary>
        public TrayInspectELTemplateDisplay()
        {
            this.InitializeComponent();
        }

        protected override void LoadExtraToolSettingsForPreProcessing(Cognex.VisionPro.ToolBlock.CogToolBlock toolBlock, string visiblePrefix)
        {
            base.LoadExtraToolSettingsForPreProcessing(toolBlock, visiblePrefix);

            this.AddToolSettingPanel<Cognex.VisionPro.ViDiEL.CogClassifyTool>(toolBlock, "Classify Tool", visiblePrefix);
            this.AddToolSettingPanel<Cognex.VisionPro.ViDiEL.CogSegmentTool>(toolBlock, "Segment Tool", visiblePrefix);
        }

        protected override void LoadExtraToolSettingsForPocketInspections(Cognex.VisionPro.ToolBlock.CogToolBlock toolBlock, string visiblePrefix)
        {
            base.LoadExtraToolSettingsForPocketInspections(toolBlock, visiblePrefix);

            this.AddToolSettingPanel<Cognex.VisionPro.ViDiEL.CogClassifyTool>(toolBlock, "Classify Tool", visiblePrefix);
            this.AddToolSettingPanel<Cognex.VisionPro.ViDiEL.CogSegmentTool>(toolBlock, "Segment Tool", visiblePrefix);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
        }
        #endregion
    }
}
