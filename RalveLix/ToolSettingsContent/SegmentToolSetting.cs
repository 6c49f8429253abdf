/*
 * Provides the settings panel for a segmentation tool within a job: it shows the tool's name, two
 * check boxes for what the result displays, and a label that opens the tool editor. The
 * constructor stores the tool, parent and job in inherited fields and refreshes the display.
 * AttachEvents and DetachEvents hook the tool pattern's Changed event, so each pattern change
 * triggers another refresh. UpdateDisplay runs on the main thread and copies the result's display
 * flags into the check boxes, while the check box handlers copy them back. Result is re-fetched on
 * each read, and each member that uses it skips its work when it is null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cognex.Vision;
using Cognex.Vision.ViDiEL;
using Cognex.VisionPro;
using Cognex.VisionPro.ToolGroup;
using Cognex.VisionPro.ViDiEL;

using RalveLix;
using RalveLix.DisplayControls;
using RalveLix.Security;

namespace RalveLix.ToolSettingsContent
{
    public class SegmentToolSetting : ImageToolSetting
    {
        #region Windows Form Designer generated code 
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblEditTrain;
        private System.Windows.Forms.CheckBox chkShowHeatmap;
        private System.Windows.Forms.CheckBox chkShowSearchRegion;
        #endregion

        /// <summary>
        /// Exists only so the designer can create the control; the constructor taking a tool is the
        /// one to use at run time.
        /// </summary>
        public SegmentToolSetting()
        {
            throw new NotImplementedException("This constructor only exists for designer to render the control, do not use!");
        }

        /// <summary>
        /// Calls CastToolResult on every read, so it can yield null, which each caller checks.
        /// </summary>
        protected SegmentToolResult Result
        {
            get { return CastToolResult<SegmentToolResult>(null); }
        }

        /// <summary>
        /// A null tool leaves the panel with its designer defaults, with no name shown and no
        /// refresh.
        /// </summary>
        public SegmentToolSetting(CogSegmentTool tool, ICogTool parent, JobContainer job)
        {
            InitializeComponent();
            m_toolType = typeof(CogSegmentTool);
            m_tool = tool;
            m_job = job;
            m_parent = parent;
            if (m_tool == null)
                return;
            this.lblNote.Text = m_tool.Name;
            UpdateDisplay();
        }

        #region Tool Setting Content Interface
        public override void UpdateDisplay()
        {
            // Control updates are marshalled onto the main thread, since this also runs from the
            // pattern Changed event; m_result is cleared before Result is read.
            EiService.MainThread.Invoke(() =>
            {
                m_result = null;
                if (Result != null)
                {
                    base.UpdateDisplay();
                    // Changing Checked raises the CheckedChanged handlers, which write the same
                    // value back into Result.
                    this.chkShowSearchRegion.Checked = Result.ShowSearchRegion;
                    this.chkShowHeatmap.Checked = Result.ShowHeatmap;                 
                }
            });           
        }

        /// <summary>
        /// Both parameters are ignored; the new tool always records every last-run item.
        /// </summary>
        public override ICogTool CreateTool(ICogTool tool, Type toolType = null)
        {
            return new CogSegmentTool
            {
                VisionInteropTool = { LastRunRecordEnable = SegmentLastRunRecordConstants.All },
            };
        }

        /// <summary>
        /// Each call adds the handler once more, so it should be paired with one DetachEvents call.
        /// </summary>
        public override void AttachEvents()
        {
            if (m_tool is CogSegmentTool tool)
            {
                tool.VisionInteropTool.Pattern.Changed += patternChanged;
            }
        }

        public override void DetachEvents()
        {
            if (m_tool is CogSegmentTool tool)
            {
                tool.VisionInteropTool.Pattern.Changed -= patternChanged;
            }
        }
        #endregion
        private void patternChanged(object sender, Cognex.Vision.ChangedEventArgs e)
        {
            UpdateDisplay();
        }

        private void lblEditTrain_Click(object sender, EventArgs e)
        {
            Panel.EditTool();
        }

        private void chkShowHeatmap_CheckedChanged(object sender, EventArgs e)
        {
            // Without a result the flag has nowhere to go, so clicking only changes the box.
            if(Result != null)
            {
                Result.ShowHeatmap = this.chkShowHeatmap.Checked;              
            }
        }

        private void chkShowSearchRegion_CheckedChanged(object sender, EventArgs e)
        {
            if (Result != null)
            {
                Result.ShowSearchRegion = this.chkShowSearchRegion.Checked;                
            }
        }

        #region Windows Form Designer generated code 

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblEditTrain = new System.Windows.Forms.Label();
            this.chkShowHeatmap = new System.Windows.Forms.CheckBox();
            this.chkShowSearchRegion = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lblEditTrain
            // 
            this.lblEditTrain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblEditTrain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblEditTrain.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEditTrain.ForeColor = System.Drawing.Color.Black;
            this.lblEditTrain.Location = new System.Drawing.Point(50, 38);
            this.lblEditTrain.Margin = new System.Windows.Forms.Padding(0);
            this.lblEditTrain.Name = "lblEditTrain";
            this.lblEditTrain.Size = new System.Drawing.Size(110, 23);
            this.lblEditTrain.TabIndex = 202;
            this.lblEditTrain.Text = "Configure...";
            this.lblEditTrain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblEditTrain.Click += new System.EventHandler(this.lblEditTrain_Click);
            // 
            // chkShowHeatmap
            // 
            this.chkShowHeatmap.AutoSize = true;
            this.chkShowHeatmap.Location = new System.Drawing.Point(3, 90);
            this.chkShowHeatmap.Name = "chkShowHeatmap";
            this.chkShowHeatmap.Size = new System.Drawing.Size(99, 17);
            this.chkShowHeatmap.TabIndex = 240;
            this.chkShowHeatmap.Text = "Show Heatmap";
            this.chkShowHeatmap.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkShowHeatmap.UseVisualStyleBackColor = true;
            this.chkShowHeatmap.CheckedChanged += new System.EventHandler(this.chkShowHeatmap_CheckedChanged);
            // 
            // chkShowSearchRegion
            // 
            this.chkShowSearchRegion.AutoSize = true;
            this.chkShowSearchRegion.Location = new System.Drawing.Point(3, 70);
            this.chkShowSearchRegion.Name = "chkShowSearchRegion";
            this.chkShowSearchRegion.Size = new System.Drawing.Size(127, 17);
            this.chkShowSearchRegion.TabIndex = 241;
            this.chkShowSearchRegion.Text = "Show Search Region";
            this.chkShowSearchRegion.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkShowSearchRegion.UseVisualStyleBackColor = true;
            this.chkShowSearchRegion.CheckedChanged += new System.EventHandler(this.chkShowSearchRegion_CheckedChanged);
            // 
            // SegmentToolSetting
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.chkShowSearchRegion);
            this.Controls.Add(this.chkShowHeatmap);
            this.Controls.Add(this.lblEditTrain);
            this.Name = "SegmentToolSetting";
            this.Size = new System.Drawing.Size(209, 110);
            this.Controls.SetChildIndex(this.cmbInputImage, 0);
            this.Controls.SetChildIndex(this.lblNote, 0);
            this.Controls.SetChildIndex(this.lblEditTrain, 0);
            this.Controls.SetChildIndex(this.chkShowHeatmap, 0);
            this.Controls.SetChildIndex(this.chkShowSearchRegion, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Disposes the designer component container before the base control cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
