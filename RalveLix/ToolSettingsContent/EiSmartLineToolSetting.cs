/*
 * Provides a settings panel for an EiSmartLineTool. The constructor stores the tool, parent and
 * job, then UpdateDisplay copies the tool's three show flags into check boxes, but only when a
 * result exists. Each check box writes its flag back to the tool under the same condition. The
 * region button opens the camera's result display so the search region can be edited as a line. It
 * then stores the edited region on the tool and the edited normal angle on the result, and
 * refreshes. CreateTool builds a new tool with last-run recording set to All.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cognex.VisionPro;
using Cognex.Vision;
using Cognex.VisionPro.Trevista;

namespace RalveLix.ToolSettingsContent
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class EiSmartLineToolSetting : ImageToolSetting
    {
        private System.ComponentModel.IContainer components;
        private Label lblEditTool;
        private CheckBox chkSearchRegion;
        private CheckBox chkMatchedLineSegments;
        private CheckBox chkUnmatchedLineSegments;
        private Label lblEditSearch;

        /// <summary>
        /// Throws unconditionally, so a working control comes only from the constructor that takes
        /// a tool.
        /// </summary>
        public EiSmartLineToolSetting()
        {
            // Designer only
            throw new NotImplementedException("This constructor only exists for designer to render the control, do not use!");
        }

        /// <summary>
        /// Null when no result is available; every handler here treats that as nothing to do.
        /// </summary>
        protected EiSmartLineToolResult Result => CastToolResult<EiSmartLineToolResult>(null);

        public EiSmartLineToolSetting(EiSmartLineTool tool, ICogTool parent, JobContainer job )
        {
            // Runs first because UpdateDisplay writes into the check boxes created here; a null
            // tool leaves them at their designer defaults.
            InitializeComponent();
            m_toolType = typeof(EiSmartLineTool);
            m_tool = tool;
            m_job = job;
            m_parent = parent;
            if (m_tool == null)
                return;
            lblNote.Text = m_tool.Name;
            UpdateDisplay();
        }

        public override void UpdateDisplay()
        {
            m_result = null;
            if (Result != null)
            {
                base.UpdateDisplay();
                // Setting Checked raises CheckedChanged when the value changes, so the handler
                // then writes the same flag back to the tool.
                chkMatchedLineSegments.Checked = ((EiSmartLineTool)m_tool).ShowMatchedLineSegments;
                chkSearchRegion.Checked = ((EiSmartLineTool)m_tool).ShowSearchRegion;
                chkUnmatchedLineSegments.Checked = ((EiSmartLineTool)m_tool).ShowUnmatchedLineSegments;
            }
        }
        public override ICogTool CreateTool(ICogTool tool, Type toolType = null)
        {

            var tTool = new EiSmartLineTool();
            // The test always matches the tool just created, so every tool made here gets last-run
            // recording set to All.
            if (tTool is EiSmartLineTool cTool)
                cTool.VisionInteropTool.LastRunRecordEnable = Cognex.Vision.SmartLine.SmartLineLastRunRecordConstants.All;
            return tTool;
        }

        /// <summary>
        /// Returns early when there is no result or no CameraConfig camera. It also returns when
        /// reading the tool's region throws, and logs only in that last case.
        /// </summary>
        private async void lblEditSearch_Click(object sender, EventArgs e)
        {
            var sLine = (EiSmartLineTool)m_tool;
            if (Result == null)
                return;
            var config = (m_job?.Camera as CameraConfig);
            if (config == null)
                return;

            var resultDisplay = EiService.mainForm.GetResultDisplay(config);
            Cognex.VisionPro.ICogRegion startRegion;
            try
            {
                startRegion = sLine.Region;
            }
            catch 
            {
                Log.ErrorFormat("Unable to edit {0} region in main display, make changes via control.",
                    sLine.VisionInteropTool.Region.GetType().ToString());
                return;
            }

            // The line normal graphic starts at the result's angle and is fitted to the bounds of
            // the result's angle graphic, so editing begins where the angle is currently drawn.
            var omxShape = Result.OMXAngleGraphic;
            var mgr = new Cognex.VisionPro.LineMax.Implementation.Internal.CogLineNormalGraphicManager();
            mgr.NormalAngle = Result.Angle;
            mgr.LineNormalGraphic.FitToBoundingBox(
                Cognex.VisionPro.CogCoreConverters.MakeCogRectangle(omxShape.EnclosingRectangle(CopyShapeConstants.GeometryOnly)));
            bool newRegion = false;
            ICogGraphicInteractive graphic = null;
            var tryAcceptEdit = await resultDisplay.BeginEditAsync(
                sLine.InputImage,
                startRegion,
                mgr.LineNormalGraphic,
                shape_t =>
                {
                    // Called when the display needs a new shape. It copies from the tool's region,
                    // or from the line normal graphic when there is none, makes the copy
                    // interactive, and sets newRegion so that accepting stores it.
                    var regionIn = (ICogGraphicInteractive)sLine.Region;
                    if (regionIn == null)
                        regionIn = mgr.LineNormalGraphic;
                    graphic = VisionProToolProperties.CreateGraphic(shape_t, regionIn);
                    newRegion = true;
                    if (graphic != null)
                        graphic.Interactive = true;
                    return graphic;
                },
                Cognex.VisionPro.CogRegionEditAllowedShapeConstants.Line);
            if (tryAcceptEdit == true) // User has pressed accept (green check-mark) to finish editing
            {
                // If no factory-made shape exists, the region read before editing is set back. In
                // both cases the edited angle and the manager graphic's bounds are copied back to
                // the result.
                if (newRegion)
                    sLine.Region = (Cognex.VisionPro.ICogRegion)graphic;
                else // Restore region as it was before
                    sLine.Region = startRegion;
                Result.Angle = mgr.NormalAngle;
                omxShape.FitToBoundingBox(Cognex.VisionPro.CogCoreConverters.MakeRectangle(
                    mgr.LineNormalGraphic.EnclosingRectangle(Cognex.VisionPro.CogCopyShapeConstants.GeometryOnly)));
            }
            else // User has pressed cancel (red X mark) to finish editing
            {
            }
            UpdateDisplay();
        }

        private void lblEditTool_Click(object sender, EventArgs e)
        {
            Panel.EditTool();
        }

        private void chkSearchRegion_CheckedChanged(object sender, EventArgs e)
        {
            if (Result != null)
                ((EiSmartLineTool)m_tool).ShowSearchRegion = chkSearchRegion.Checked;
        }

        private void chkMatchedLineSegments_CheckedChanged(object sender, EventArgs e)
        {
            if (Result != null)
                ((EiSmartLineTool)m_tool).ShowMatchedLineSegments = chkMatchedLineSegments.Checked;
        }

        private void chkUnmatchedLineSegments_CheckedChanged(object sender, EventArgs e)
        {
            if (Result != null)
                ((EiSmartLineTool)m_tool).ShowUnmatchedLineSegments = chkUnmatchedLineSegments.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each SetChildIndex call moves a control to index 0, so lblEditSearch, moved last, ends
        /// up in front of the others.
        /// </summary>
        private void InitializeComponent()
        {
            lblEditTool = new Label();
            chkSearchRegion = new CheckBox();
            chkMatchedLineSegments = new CheckBox();
            chkUnmatchedLineSegments = new CheckBox();
            lblEditSearch = new Label();
            SuspendLayout();
            // 
            // lblEditTool
            // 
            lblEditTool.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lblEditTool.BorderStyle = BorderStyle.FixedSingle;
            lblEditTool.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblEditTool.ForeColor = Color.Black;
            lblEditTool.Location = new Point(99, 38);
            lblEditTool.Margin = new Padding(0);
            lblEditTool.Name = "lblEditTool";
            lblEditTool.Size = new Size(110, 23);
            lblEditTool.TabIndex = 202;
            lblEditTool.Text = "Configure...";
            lblEditTool.TextAlign = ContentAlignment.MiddleCenter;
            lblEditTool.Click += new EventHandler(lblEditTool_Click);
            // 
            // chkSearchRegion
            // 
            chkSearchRegion.AutoSize = true;
            chkSearchRegion.Location = new Point(3, 70);
            chkSearchRegion.Name = "chkSearchRegion";
            chkSearchRegion.Size = new Size(127, 17);
            chkSearchRegion.TabIndex = 240;
            chkSearchRegion.Text = "Show Search Region";
            chkSearchRegion.TextAlign = ContentAlignment.TopLeft;
            chkSearchRegion.UseVisualStyleBackColor = true;
            chkSearchRegion.CheckedChanged += new EventHandler(chkSearchRegion_CheckedChanged);
            // 
            // chkMatchedLineSegments
            // 
            chkMatchedLineSegments.AutoSize = true;
            chkMatchedLineSegments.Location = new Point(3, 90);
            chkMatchedLineSegments.Name = "chkMatchedLineSegments";
            chkMatchedLineSegments.Size = new Size(171, 17);
            chkMatchedLineSegments.TabIndex = 240;
            chkMatchedLineSegments.Text = "Show Matched Line Segments";
            chkMatchedLineSegments.TextAlign = ContentAlignment.TopLeft;
            chkMatchedLineSegments.UseVisualStyleBackColor = true;
            chkMatchedLineSegments.CheckedChanged += new EventHandler(chkMatchedLineSegments_CheckedChanged);
            // 
            // chkUnmatchedLineSegments
            // 
            chkUnmatchedLineSegments.AutoSize = true;
            chkUnmatchedLineSegments.Location = new Point(3, 110);
            chkUnmatchedLineSegments.Name = "chkUnmatchedLineSegments";
            chkUnmatchedLineSegments.Size = new Size(171, 17);
            chkUnmatchedLineSegments.TabIndex = 240;
            chkUnmatchedLineSegments.Text = "Show Unmatched Line Segments";
            chkUnmatchedLineSegments.TextAlign = ContentAlignment.TopLeft;
            chkUnmatchedLineSegments.UseVisualStyleBackColor = true;
            chkUnmatchedLineSegments.CheckedChanged += new EventHandler(chkUnmatchedLineSegments_CheckedChanged);
            // 
            // lblEditSearch
            // 
            lblEditSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lblEditSearch.BorderStyle = BorderStyle.FixedSingle;
            lblEditSearch.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblEditSearch.ForeColor = Color.Black;
            lblEditSearch.Location = new Point(4, 38);
            lblEditSearch.Margin = new Padding(0);
            lblEditSearch.Name = "lblEditSearch";
            lblEditSearch.Size = new Size(84, 23);
            lblEditSearch.TabIndex = 266;
            lblEditSearch.Text = "✎ Region";
            lblEditSearch.TextAlign = ContentAlignment.MiddleCenter;
            lblEditSearch.Click += new EventHandler(lblEditSearch_Click);
            // 
            // EiSmartLineToolSetting
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = Color.White;
            Controls.Add(lblEditSearch);
            Controls.Add(chkUnmatchedLineSegments);
            Controls.Add(chkMatchedLineSegments);
            Controls.Add(chkSearchRegion);
            Controls.Add(lblEditTool);
            Name = "EiSmartLineToolSetting";
            Size = new Size(209, 130);
            Controls.SetChildIndex(cmbInputImage, 0);
            Controls.SetChildIndex(lblNote, 0);
            Controls.SetChildIndex(lblEditTool, 0);
            Controls.SetChildIndex(chkSearchRegion, 0);
            Controls.SetChildIndex(chkMatchedLineSegments, 0);
            Controls.SetChildIndex(chkUnmatchedLineSegments, 0);
            Controls.SetChildIndex(lblEditSearch, 0);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
