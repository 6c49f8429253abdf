/*
 * Shows a settings editor for the single custom tool block held in JobContainer.ToolBlocks[0] and
 * keeps that slot in step with changes made in the editor. LoadToolSettings builds a panel with
 * one ToolBlockSetting bound to slot 0, hooks its create, delete and edit events, and adds the
 * panel to the inspection settings group. Each handler writes its change back into slot 0, and
 * RunJob reads the block from that slot.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.Display;
using Cognex.VisionPro.ImageFile;
using Cognex.VisionPro.ImageProcessing;
using Cognex.VisionPro.ToolBlock;
using RalveLix;
using RalveLix.Settings.InspectionSettingPanels;
using RalveLix.ToolSettingsContent;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Windows.Forms;

namespace RalveLix
{
    public partial class CustomTemplateDisplay : CommonTemplateDisplay
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructors and destructors

        public CustomTemplateDisplay()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Tool setting event handler

        protected override void LoadToolSettings()
        {
            try
            {
                ToolSettingPanel toolSettingPanel = new ToolSettingPanel(JobContainer, "Custom ToolBlock", false, true);

                // Binds the editor to slot 0, the same block RunJob runs, and turns off create and
                // delete in this control.
                ToolBlockSetting toolBlockSetting = new ToolBlockSetting(JobContainer.ToolBlocks[0], null, JobContainer)
                {
                    AllowCreateDelete = false
                };
                toolBlockSetting.ToolBlockCreated += new EventHandler(PreSetting_ToolBlockCreated);
                toolBlockSetting.ToolBlockDeleted += new EventHandler(PreSetting_ToolBlockDeleted);
                toolBlockSetting.ToolBlockEdited += new EventHandler(PreSetting_ToolBlockEdited);
                toolSettingPanel.Add(toolBlockSetting, true);

                InspectionSettingsDisplay.ToolSettingsGroup.Add(toolSettingPanel);
            }
            catch (Exception ex)
            {
                // Any exception while building the panel is logged with the job name and not
                // rethrown, so the display still loads without these tool settings.
                Log.Error(String.Format("Unable to load custom ToolBlock for job [{0}]", JobContainer.JobConfiguration.JobNameAnnotated), ex);
            }
        }

        #endregion

        #region ToolBlock event handler

        [ExcludeFromCodeCoverage]
        private void PreSetting_ToolBlockEdited(object sender, EventArgs e)
        {
            if(JobContainer != null)
            {
                // The edited Tool is cast back to CogToolBlock and replaces slot 0, so the next
                // run uses it.
                JobContainer.ToolBlocks[0] = (CogToolBlock)((ToolBlockSetting)sender).Tool;
            }
        }
        [ExcludeFromCodeCoverage]
        private void PreSetting_ToolBlockDeleted(object sender, EventArgs e)
        {
            if (JobContainer != null)
            {
                // The slot is set to null rather than removed, so index 0 stays valid; RunJob
                // skips a null slot and adds no result.
                JobContainer.ToolBlocks[0] = null;
            }
        }
        [ExcludeFromCodeCoverage]
        private void PreSetting_ToolBlockCreated(object sender, EventArgs e)
        {
            if (sender != null && sender is ToolBlockSetting)
            {
                CogToolBlock toolBlock = ((ToolBlockSetting)sender).ToolBlock;
                if(toolBlock != null && JobContainer != null)
                {
                    // A new block is renamed and passed through ValidatePreProcessingToolBlock
                    // before it is stored in slot 0.
                    toolBlock.Name = "CustomToolGroup";
                    VisionProToolProperties.ValidatePreProcessingToolBlock(toolBlock);
                    JobContainer.ToolBlocks[0] = toolBlock;
                }
            }
        }

        #endregion ToolBlock event handler
    }
}
