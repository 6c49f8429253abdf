/*
 * Builds the settings view for a job that runs a pre-processing tool block, a ViDi tool and a
 * post-processing tool block, adding their panels to the inspection settings group in that order.
 * LoadToolSettings creates the panels and wires the create, delete and edit events of the two tool
 * block editors to handlers that write back into JobContainer.ToolBlocks. Slot 0 holds the
 * pre-processing block and slot 1 the post-processing block, and each handler touches only its own
 * slot. When a post-processing block is created, its input terminals are seeded from the first
 * stream of the ViDi workspace.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using RalveLix.ToolSettingsContent;
using log4net;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;

namespace RalveLix
{
    public class ViDiTemplateDisplay : CommonTemplateDisplay
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Container made in InitializeComponent and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public ViDiTemplateDisplay() : base()
        {
            InitializeComponent();
        }
        protected override void LoadToolSettings()
        {
            ToolSettingPanel preProcessingToolSettingPanel = new ToolSettingPanel(JobContainer, "Pre Processing", false, true);           

            // The editor starts from whatever block is in slot 0, which may be null after a
            // delete; its events keep slot 0 in step with the editor.
            ToolBlockSetting preToolBlockSetting = new ToolBlockSetting(JobContainer.ToolBlocks[0], null, JobContainer);
            preToolBlockSetting.AllowCreateDelete = true;
            preToolBlockSetting.ToolBlockCreated += PreSetting_ToolBlockCreated;
            preToolBlockSetting.ToolBlockDeleted += PreSetting_ToolBlockDeleted;
            preToolBlockSetting.ToolBlockEdited += PreSetting_ToolBlockEdited;

            preProcessingToolSettingPanel.Add(preToolBlockSetting, true);
            InspectionSettingsDisplay.ToolSettingsGroup.Add(preProcessingToolSettingPanel);

            // A null configuration passes the cast and skips the ViDi panel. A configuration of
            // any other type throws InvalidCastException here, so no panels after the
            // pre-processing one are added.
            ViDiJobConfiguration viDiJobConfiguration = (ViDiJobConfiguration)m_jobContainer.JobConfiguration;
            if (viDiJobConfiguration != null)
            {
                ToolSettingPanel viDiToolSettingPanel = new ToolSettingPanel(JobContainer, "ViDi", false, true);

                ViDiToolSetting viDiToolSetting = new ViDiToolSetting(viDiJobConfiguration.ViDiTool, null, JobContainer);
                viDiToolSettingPanel.Add(viDiToolSetting, true);
                InspectionSettingsDisplay.ToolSettingsGroup.Add(viDiToolSettingPanel);

                // Image selection is switched off on the ViDi panel after it has been added to the
                // group.
                viDiToolSettingPanel.EnableImageSelection = false;

                viDiToolSetting.UpdateDisplay();
            }

            ToolSettingPanel postProcessingToolSettingPanel = new ToolSettingPanel(JobContainer, "Post Processing", false, true);

            // Mirrors the pre-processing setup, but bound to slot 1 and to the Post handlers.
            ToolBlockSetting postToolBlockSetting = new ToolBlockSetting(JobContainer.ToolBlocks[1], null, JobContainer);
            postToolBlockSetting.AllowCreateDelete = true;
            postToolBlockSetting.ToolBlockCreated += PostSetting_ToolBlockCreated;
            postToolBlockSetting.ToolBlockDeleted += PostSetting_ToolBlockDeleted;
            postToolBlockSetting.ToolBlockEdited += PostSetting_ToolBlockEdited;

            postProcessingToolSettingPanel.Add(postToolBlockSetting, true);
            InspectionSettingsDisplay.ToolSettingsGroup.Add(postProcessingToolSettingPanel);
        }

        [ExcludeFromCodeCoverage]
        private void PostSetting_ToolBlockEdited(object sender, EventArgs e)
        {
            if (JobContainer != null)
            {
                // The sender is cast without a type check, so this throws if it is not a
                // ToolBlockSetting or its Tool is not a CogToolBlock. Links are refreshed only
                // after the slot holds the edited block.
                JobContainer.ToolBlocks[1] = (CogToolBlock)((ToolBlockSetting)sender).Tool;
                VisionProToolProperties.UpdateLinks(JobContainer.ToolBlocks[1], true);
            }
        }
        [ExcludeFromCodeCoverage]
        private void PreSetting_ToolBlockEdited(object sender, EventArgs e)
        {
            if (JobContainer != null)
            {
                JobContainer.ToolBlocks[0] = (CogToolBlock)((ToolBlockSetting)sender).Tool;
                VisionProToolProperties.UpdateLinks(JobContainer.ToolBlocks[0], true);
            }
        }
        [ExcludeFromCodeCoverage]
        private void PostSetting_ToolBlockDeleted(object sender, EventArgs e)
        {
            if (JobContainer != null)
            {
                // Slot 1 stays null until a new block is created, so later readers of
                // ToolBlocks[1] must allow for null.
                JobContainer.ToolBlocks[1] = null;
            }
        }
        [ExcludeFromCodeCoverage]
        private void PreSetting_ToolBlockDeleted(object sender, EventArgs e)
        {
            if (JobContainer != null)
            {
                JobContainer.ToolBlocks[0] = null;
            }
        }
        [ExcludeFromCodeCoverage]
        private void PostSetting_ToolBlockCreated(object sender, EventArgs e)
        {
            if (sender != null && sender is ToolBlockSetting)
            {
                CogToolBlock toolBlock = ((ToolBlockSetting)sender).ToolBlock;
                if (toolBlock != null && JobContainer != null)
                {
                    // The block is stored before it is named and given terminals, so slot 1
                    // already holds it even if a later step throws.
                    JobContainer.ToolBlocks[1] = toolBlock;
                    toolBlock.Name = "PostProcessing";
                    // Every new post-processing block gets an InputImage terminal typed ICogImage,
                    // whatever the workspace holds.
                    toolBlock.Inputs.Add(new CogToolBlockTerminal("InputImage", typeof(ICogImage)));
                    if (JobContainer != null && JobContainer.JobConfiguration != null)
                    {
                        ViDiJobConfiguration viDiJobConfiguration = (ViDiJobConfiguration)JobContainer.JobConfiguration;
                        // Only the first stream is used. With no workspace or zero streams, the
                        // block keeps just the InputImage terminal and PostToolBlockInfo is left
                        // unchanged.
                        if(viDiJobConfiguration.ViDiTool.Workspace!=null && viDiJobConfiguration.ViDiTool.Workspace.Streams.Count>0)
                        {
                            ViDi2.IStream stream = viDiJobConfiguration.ViDiTool.Workspace.Streams.ElementAt(0);

                            if (stream != null)
                            {
                                // Adds or updates terminals on the block for each tool in the
                                // stream's recursive tool list, before the stream info is recorded
                                // below.
                                foreach (ViDi2.ITool tool in ViDiTool.GetToolListRecursive(stream, null))
                                {
                                    viDiJobConfiguration.CreateOrUpdatePostProcessingTerminals(null, toolBlock, tool, null);
                                }

                                viDiJobConfiguration.PostToolBlockInfo = viDiJobConfiguration.GetViDiToolInfo(stream);
                            }
                        }                     
                    }
                }
            }
        }
        [ExcludeFromCodeCoverage]
        private void PreSetting_ToolBlockCreated(object sender, EventArgs e)
        {
            if (sender != null && sender is ToolBlockSetting)
            {
                CogToolBlock toolBlock = ((ToolBlockSetting)sender).ToolBlock;
                if (toolBlock != null && JobContainer != null)
                {
                    toolBlock.Name = "PreProcessing";
                    // Unlike the post handler, the block goes into slot 0 only after validation
                    // returns, so if validation throws, slot 0 keeps its previous value.
                    VisionProToolProperties.ValidatePreProcessingToolBlock(toolBlock);
                    
                    JobContainer.ToolBlocks[0] = toolBlock;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit dispose, not from a finalizer, and
            // the base class always runs afterwards.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the components container and makes the control inherit its parent's scaling
        /// mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
        }
    }
}
