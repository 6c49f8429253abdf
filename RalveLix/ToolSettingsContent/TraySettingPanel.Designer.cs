namespace RalveLix.ToolSettingsContent
{
    partial class TraySettingPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            nudAcceptableMissing = new RalveLix.EiUpDown();
            label2 = new System.Windows.Forms.Label();
            cmbTray = new EiComboBox();
            label3 = new System.Windows.Forms.Label();
            nudRegion = new RalveLix.EiUpDown();
            label4 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            chkDrawToolGraphics = new System.Windows.Forms.CheckBox();
            rdoDefaultPartPresent = new System.Windows.Forms.RadioButton();
            rdoForcePartPresent = new System.Windows.Forms.RadioButton();
            rdoSkipPartPresent = new System.Windows.Forms.RadioButton();
            lblPartPresentCheck = new System.Windows.Forms.Label();
            lblSaveRegionImage = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // toolNumber
            // 
            toolNumber.Location = new System.Drawing.Point(4, 217);
            toolNumber.TabIndex = 6;
            // 
            // lblEditTool
            // 
            lblEditTool.Location = new System.Drawing.Point(45, 219);
            // 
            // btnAddTool
            // 
            btnAddTool.Location = new System.Drawing.Point(141, 214);
            btnAddTool.TabIndex = 7;
            // 
            // btnDeleteTool
            // 
            btnDeleteTool.Location = new System.Drawing.Point(198, 214);
            btnDeleteTool.TabIndex = 8;
            // 
            // label1
            // 
            label1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            label1.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label1.Location = new System.Drawing.Point(1, 22);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(219, 19);
            label1.TabIndex = 275;
            label1.Text = "COMMON SETTINGS";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label9
            // 
            label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label9.Location = new System.Drawing.Point(3, 42);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(124, 20);
            label9.TabIndex = 301;
            label9.Text = "Max Acceptable Missing";
            label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudAcceptableMissing
            // 
            nudAcceptableMissing.DecimalPlaces = 0;
            nudAcceptableMissing.FormatString = "0";
            nudAcceptableMissing.Location = new System.Drawing.Point(133, 42);
            nudAcceptableMissing.Maximum = 255D;
            nudAcceptableMissing.Name = "nudAcceptableMissing";
            nudAcceptableMissing.Size = new System.Drawing.Size(50, 20);
            nudAcceptableMissing.TabIndex = 2;
            nudAcceptableMissing.ValueChanged += common_ValueChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(119, 146);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(41, 13);
            label2.TabIndex = 306;
            label2.Text = "Region";
            // 
            // cmbTray
            // 
            cmbTray.AutoSizeDropDownWidth = true;
            cmbTray.FormattingEnabled = true;
            cmbTray.Location = new System.Drawing.Point(37, 143);
            cmbTray.Name = "cmbTray";
            cmbTray.Size = new System.Drawing.Size(76, 21);
            cmbTray.TabIndex = 4;
            cmbTray.SelectionChangeCommitted += common_ValueChanged;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(3, 146);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(28, 13);
            label3.TabIndex = 305;
            label3.Text = "Tray";
            // 
            // nudRegion
            // 
            nudRegion.DecimalPlaces = 0;
            nudRegion.FormatString = "0";
            nudRegion.Location = new System.Drawing.Point(160, 144);
            nudRegion.Maximum = 1000D;
            nudRegion.Minimum = 0D;
            nudRegion.Name = "nudRegion";
            nudRegion.Size = new System.Drawing.Size(50, 20);
            nudRegion.TabIndex = 5;
            nudRegion.ValueChanged += common_ValueChanged;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(3, 127);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(155, 13);
            label4.TabIndex = 307;
            label4.Text = "View Results for Single Region:";
            // 
            // label7
            // 
            label7.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            label7.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label7.Location = new System.Drawing.Point(0, 192);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(221, 19);
            label7.TabIndex = 312;
            label7.Text = "TRAY DEFINITIONS";
            label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // chkDrawToolGraphics
            // 
            chkDrawToolGraphics.AutoSize = true;
            chkDrawToolGraphics.Location = new System.Drawing.Point(5, 106);
            chkDrawToolGraphics.Name = "chkDrawToolGraphics";
            chkDrawToolGraphics.Size = new System.Drawing.Size(134, 17);
            chkDrawToolGraphics.TabIndex = 313;
            chkDrawToolGraphics.Text = "Draw All Tool Graphics";
            chkDrawToolGraphics.UseVisualStyleBackColor = true;
            chkDrawToolGraphics.CheckedChanged += common_ValueChanged;
            // 
            // rdoDefaultPartPresent
            // 
            rdoDefaultPartPresent.AutoSize = true;
            rdoDefaultPartPresent.Location = new System.Drawing.Point(6, 83);
            rdoDefaultPartPresent.Name = "rdoDefaultPartPresent";
            rdoDefaultPartPresent.Size = new System.Drawing.Size(93, 17);
            rdoDefaultPartPresent.TabIndex = 315;
            rdoDefaultPartPresent.TabStop = true;
            rdoDefaultPartPresent.Text = "If Inspect Fails";
            rdoDefaultPartPresent.UseVisualStyleBackColor = true;
            rdoDefaultPartPresent.CheckedChanged += common_ValueChanged;
            // 
            // rdoForcePartPresent
            // 
            rdoForcePartPresent.AutoSize = true;
            rdoForcePartPresent.Location = new System.Drawing.Point(108, 83);
            rdoForcePartPresent.Name = "rdoForcePartPresent";
            rdoForcePartPresent.Size = new System.Drawing.Size(52, 17);
            rdoForcePartPresent.TabIndex = 316;
            rdoForcePartPresent.TabStop = true;
            rdoForcePartPresent.Text = "Force";
            rdoForcePartPresent.UseVisualStyleBackColor = true;
            // 
            // rdoSkipPartPresent
            // 
            rdoSkipPartPresent.AutoSize = true;
            rdoSkipPartPresent.Location = new System.Drawing.Point(166, 83);
            rdoSkipPartPresent.Name = "rdoSkipPartPresent";
            rdoSkipPartPresent.Size = new System.Drawing.Size(46, 17);
            rdoSkipPartPresent.TabIndex = 317;
            rdoSkipPartPresent.TabStop = true;
            rdoSkipPartPresent.Text = "Skip";
            rdoSkipPartPresent.UseVisualStyleBackColor = true;
            rdoSkipPartPresent.CheckedChanged += common_ValueChanged;
            // 
            // lblPartPresentCheck
            // 
            lblPartPresentCheck.Location = new System.Drawing.Point(3, 67);
            lblPartPresentCheck.Name = "lblPartPresentCheck";
            lblPartPresentCheck.Size = new System.Drawing.Size(155, 13);
            lblPartPresentCheck.TabIndex = 318;
            lblPartPresentCheck.Text = "Part Present Check:";
            // 
            // lblSaveRegionImage
            // 
            lblSaveRegionImage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            lblSaveRegionImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lblSaveRegionImage.Enabled = false;
            lblSaveRegionImage.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblSaveRegionImage.ForeColor = System.Drawing.Color.Black;
            lblSaveRegionImage.Location = new System.Drawing.Point(3, 167);
            lblSaveRegionImage.Name = "lblSaveRegionImage";
            lblSaveRegionImage.Size = new System.Drawing.Size(215, 23);
            lblSaveRegionImage.TabIndex = 495;
            lblSaveRegionImage.Text = "💾 Save Region Image";
            lblSaveRegionImage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            lblSaveRegionImage.MouseClick += lblSaveRegionImage_MouseClick;
            // 
            // TraySettingPanel
            // 
            AllowCreateAdd = true;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            Controls.Add(lblSaveRegionImage);
            Controls.Add(lblPartPresentCheck);
            Controls.Add(rdoSkipPartPresent);
            Controls.Add(rdoForcePartPresent);
            Controls.Add(rdoDefaultPartPresent);
            Controls.Add(chkDrawToolGraphics);
            Controls.Add(label7);
            Controls.Add(label4);
            Controls.Add(label2);
            Controls.Add(cmbTray);
            Controls.Add(label3);
            Controls.Add(nudRegion);
            Controls.Add(label9);
            Controls.Add(nudAcceptableMissing);
            Controls.Add(label1);
            MultiTools = true;
            Name = "TraySettingPanel";
            Size = new System.Drawing.Size(221, 240);
            Controls.SetChildIndex(lblEditTool, 0);
            Controls.SetChildIndex(toolNumber, 0);
            Controls.SetChildIndex(btnAddTool, 0);
            Controls.SetChildIndex(btnDeleteTool, 0);
            Controls.SetChildIndex(label1, 0);
            Controls.SetChildIndex(nudAcceptableMissing, 0);
            Controls.SetChildIndex(label9, 0);
            Controls.SetChildIndex(nudRegion, 0);
            Controls.SetChildIndex(label3, 0);
            Controls.SetChildIndex(cmbTray, 0);
            Controls.SetChildIndex(label2, 0);
            Controls.SetChildIndex(label4, 0);
            Controls.SetChildIndex(label7, 0);
            Controls.SetChildIndex(chkDrawToolGraphics, 0);
            Controls.SetChildIndex(rdoDefaultPartPresent, 0);
            Controls.SetChildIndex(rdoForcePartPresent, 0);
            Controls.SetChildIndex(rdoSkipPartPresent, 0);
            Controls.SetChildIndex(lblPartPresentCheck, 0);
            Controls.SetChildIndex(lblSaveRegionImage, 0);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        protected System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label9;
        private EiUpDown nudAcceptableMissing;
        private System.Windows.Forms.Label label2;
        private EiComboBox cmbTray;
        private System.Windows.Forms.Label label3;
        private EiUpDown nudRegion;
        private System.Windows.Forms.Label label4;
        protected System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox chkDrawToolGraphics;
        private System.Windows.Forms.RadioButton rdoDefaultPartPresent;
        private System.Windows.Forms.RadioButton rdoForcePartPresent;
        private System.Windows.Forms.RadioButton rdoSkipPartPresent;
        private System.Windows.Forms.Label lblPartPresentCheck;
        private System.Windows.Forms.Label lblSaveRegionImage;
    }
}
