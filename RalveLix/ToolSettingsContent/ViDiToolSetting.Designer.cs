namespace RalveLix.ToolSettingsContent
{
    partial class ViDiToolSetting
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
            this.btnLoadWorkspace = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.chkShowRed = new System.Windows.Forms.CheckBox();
            this.chkShowGreen = new System.Windows.Forms.CheckBox();
            this.chkShowBlueLocate = new System.Windows.Forms.CheckBox();
            this.chkShowBlueRead = new System.Windows.Forms.CheckBox();
            this.chkShowCornerText = new System.Windows.Forms.CheckBox();
            this.nudImages = new RalveLix.EiUpDown();
            this.cmbInputImage2 = new RalveLix.InputSelectorControl();
            this.cmbInputImage3 = new RalveLix.InputSelectorControl();
            this.cmbInputImage4 = new RalveLix.InputSelectorControl();
            this.cmbInputImage5 = new RalveLix.InputSelectorControl();
            this.cmbInputImage6 = new RalveLix.InputSelectorControl();
            this.cmbInputImage7 = new RalveLix.InputSelectorControl();
            this.cmbInputImage8 = new RalveLix.InputSelectorControl();
            this.cmbGPU = new System.Windows.Forms.ComboBox();
            this.lblGPU = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnLoadWorkspace
            // 
            this.btnLoadWorkspace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.btnLoadWorkspace.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnLoadWorkspace.Location = new System.Drawing.Point(5, 186);
            this.btnLoadWorkspace.Name = "btnLoadWorkspace";
            this.btnLoadWorkspace.Size = new System.Drawing.Size(202, 23);
            this.btnLoadWorkspace.TabIndex = 1;
            this.btnLoadWorkspace.Text = "Load Workspace";
            this.btnLoadWorkspace.UseVisualStyleBackColor = true;
            this.btnLoadWorkspace.Click += new System.EventHandler(this.btnLoadWorkspace_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.lblStatus.Location = new System.Drawing.Point(5, 213);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(202, 45);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "Click above to load workspace.";
            // 
            // chkShowRed
            // 
            this.chkShowRed.AutoSize = true;
            this.chkShowRed.Location = new System.Drawing.Point(5, 293);
            this.chkShowRed.Name = "chkShowRed";
            this.chkShowRed.Size = new System.Drawing.Size(131, 17);
            this.chkShowRed.TabIndex = 8;
            this.chkShowRed.Text = "Red Analyze Graphics";
            this.chkShowRed.UseVisualStyleBackColor = true;
            // 
            // chkShowGreen
            // 
            this.chkShowGreen.AutoSize = true;
            this.chkShowGreen.Location = new System.Drawing.Point(5, 311);
            this.chkShowGreen.Name = "chkShowGreen";
            this.chkShowGreen.Size = new System.Drawing.Size(138, 17);
            this.chkShowGreen.TabIndex = 9;
            this.chkShowGreen.Text = "Green Classify Graphics";
            this.chkShowGreen.UseVisualStyleBackColor = true;
            // 
            // chkShowBlueLocate
            // 
            this.chkShowBlueLocate.AutoSize = true;
            this.chkShowBlueLocate.Location = new System.Drawing.Point(5, 329);
            this.chkShowBlueLocate.Name = "chkShowBlueLocate";
            this.chkShowBlueLocate.Size = new System.Drawing.Size(128, 17);
            this.chkShowBlueLocate.TabIndex = 10;
            this.chkShowBlueLocate.Text = "Blue Locate Graphics";
            this.chkShowBlueLocate.UseVisualStyleBackColor = true;
            // 
            // chkShowBlueRead
            // 
            this.chkShowBlueRead.AutoSize = true;
            this.chkShowBlueRead.Location = new System.Drawing.Point(5, 347);
            this.chkShowBlueRead.Name = "chkShowBlueRead";
            this.chkShowBlueRead.Size = new System.Drawing.Size(121, 17);
            this.chkShowBlueRead.TabIndex = 11;
            this.chkShowBlueRead.Text = "Blue Read Graphics";
            this.chkShowBlueRead.UseVisualStyleBackColor = true;
            // 
            // chkShowCornerText
            // 
            this.chkShowCornerText.AutoSize = true;
            this.chkShowCornerText.Location = new System.Drawing.Point(5, 365);
            this.chkShowCornerText.Name = "chkShowCornerText";
            this.chkShowCornerText.Size = new System.Drawing.Size(111, 17);
            this.chkShowCornerText.TabIndex = 12;
            this.chkShowCornerText.Text = "Show Corner Text";
            this.chkShowCornerText.UseVisualStyleBackColor = true;
            // 
            // cmbInputImage2
            // 
            this.cmbInputImage2.AutoSizeDropDownWidth = true;
            this.cmbInputImage2.DestinationPath = null;
            this.cmbInputImage2.FormattingEnabled = true;
            this.cmbInputImage2.LinkType = RalveLix.PropertyUsage.CogImage8Grey;
            this.cmbInputImage2.Location = new System.Drawing.Point(40, 23);
            this.cmbInputImage2.Name = "cmbInputImage2";
            this.cmbInputImage2.Size = new System.Drawing.Size(120, 21);
            this.cmbInputImage2.TabIndex = 13;
            this.cmbInputImage2.Tool = null;
            this.cmbInputImage2.ToolBlock = null;
            // 
            // nudImages
            // 
            this.nudImages.DecimalPlaces = 0;
            this.nudImages.FormatString = "0";
            this.nudImages.Location = new System.Drawing.Point(169, 0);
            this.nudImages.Maximum = 8D;
            this.nudImages.MaximumInclusive = false;
            this.nudImages.Minimum = 1D;
            this.nudImages.Name = "nudImages";
            this.nudImages.Size = new System.Drawing.Size(39, 20);
            this.nudImages.TabIndex = 14;
            this.nudImages.Value = 1D;
            // 
            // cmbInputImage3
            // 
            this.cmbInputImage3.AutoSizeDropDownWidth = true;
            this.cmbInputImage3.DestinationPath = null;
            this.cmbInputImage3.FormattingEnabled = true;
            this.cmbInputImage3.LinkType = RalveLix.PropertyUsage.CogImage8Grey;
            this.cmbInputImage3.Location = new System.Drawing.Point(40, 46);
            this.cmbInputImage3.Name = "cmbInputImage3";
            this.cmbInputImage3.Size = new System.Drawing.Size(120, 21);
            this.cmbInputImage3.TabIndex = 15;
            this.cmbInputImage3.Tool = null;
            this.cmbInputImage3.ToolBlock = null;
            // 
            // cmbInputImage4
            // 
            this.cmbInputImage4.AutoSizeDropDownWidth = true;
            this.cmbInputImage4.DestinationPath = null;
            this.cmbInputImage4.FormattingEnabled = true;
            this.cmbInputImage4.LinkType = RalveLix.PropertyUsage.CogImage8Grey;
            this.cmbInputImage4.Location = new System.Drawing.Point(40, 69);
            this.cmbInputImage4.Name = "cmbInputImage4";
            this.cmbInputImage4.Size = new System.Drawing.Size(120, 21);
            this.cmbInputImage4.TabIndex = 16;
            this.cmbInputImage4.Tool = null;
            this.cmbInputImage4.ToolBlock = null;
            // 
            // cmbInputImage5
            // 
            this.cmbInputImage5.AutoSizeDropDownWidth = true;
            this.cmbInputImage5.DestinationPath = null;
            this.cmbInputImage5.FormattingEnabled = true;
            this.cmbInputImage5.LinkType = RalveLix.PropertyUsage.CogImage8Grey;
            this.cmbInputImage5.Location = new System.Drawing.Point(40, 92);
            this.cmbInputImage5.Name = "cmbInputImage5";
            this.cmbInputImage5.Size = new System.Drawing.Size(120, 21);
            this.cmbInputImage5.TabIndex = 17;
            this.cmbInputImage5.Tool = null;
            this.cmbInputImage5.ToolBlock = null;
            // 
            // cmbInputImage6
            // 
            this.cmbInputImage6.AutoSizeDropDownWidth = true;
            this.cmbInputImage6.DestinationPath = null;
            this.cmbInputImage6.FormattingEnabled = true;
            this.cmbInputImage6.LinkType = RalveLix.PropertyUsage.CogImage8Grey;
            this.cmbInputImage6.Location = new System.Drawing.Point(40, 115);
            this.cmbInputImage6.Name = "cmbInputImage6";
            this.cmbInputImage6.Size = new System.Drawing.Size(120, 21);
            this.cmbInputImage6.TabIndex = 18;
            this.cmbInputImage6.Tool = null;
            this.cmbInputImage6.ToolBlock = null;
            // 
            // cmbInputImage7
            // 
            this.cmbInputImage7.AutoSizeDropDownWidth = true;
            this.cmbInputImage7.DestinationPath = null;
            this.cmbInputImage7.FormattingEnabled = true;
            this.cmbInputImage7.LinkType = RalveLix.PropertyUsage.CogImage8Grey;
            this.cmbInputImage7.Location = new System.Drawing.Point(40, 138);
            this.cmbInputImage7.Name = "cmbInputImage7";
            this.cmbInputImage7.Size = new System.Drawing.Size(120, 21);
            this.cmbInputImage7.TabIndex = 19;
            this.cmbInputImage7.Tool = null;
            this.cmbInputImage7.ToolBlock = null;
            // 
            // cmbInputImage8
            // 
            this.cmbInputImage8.AutoSizeDropDownWidth = true;
            this.cmbInputImage8.DestinationPath = null;
            this.cmbInputImage8.FormattingEnabled = true;
            this.cmbInputImage8.LinkType = RalveLix.PropertyUsage.CogImage8Grey;
            this.cmbInputImage8.Location = new System.Drawing.Point(41, 161);
            this.cmbInputImage8.Name = "cmbInputImage8";
            this.cmbInputImage8.Size = new System.Drawing.Size(119, 21);
            this.cmbInputImage8.TabIndex = 20;
            this.cmbInputImage8.Tool = null;
            this.cmbInputImage8.ToolBlock = null;
            // 
            // cmbGPU
            // 
            this.cmbGPU.Location = new System.Drawing.Point(84, 271);
            this.cmbGPU.Name = "cmbGPU";
            this.cmbGPU.Size = new System.Drawing.Size(122, 21);
            this.cmbGPU.TabIndex = 21;
            this.cmbGPU.SelectionChangeCommitted += new System.EventHandler(this.cmbGPU_SelectionChangeCommitted);
            // 
            // lblGPU
            // 
            this.lblGPU.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.lblGPU.Location = new System.Drawing.Point(3, 273);
            this.lblGPU.Name = "lblGPU";
            this.lblGPU.Size = new System.Drawing.Size(84, 20);
            this.lblGPU.TabIndex = 22;
            this.lblGPU.Text = "HDM Tool GPU";
            // 
            // ViDiToolSetting
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cmbGPU);
            this.Controls.Add(this.lblGPU);
            this.Controls.Add(this.cmbInputImage8);
            this.Controls.Add(this.cmbInputImage7);
            this.Controls.Add(this.cmbInputImage6);
            this.Controls.Add(this.cmbInputImage5);
            this.Controls.Add(this.cmbInputImage4);
            this.Controls.Add(this.cmbInputImage3);
            this.Controls.Add(this.nudImages);
            this.Controls.Add(this.cmbInputImage2);
            this.Controls.Add(this.chkShowCornerText);
            this.Controls.Add(this.chkShowBlueRead);
            this.Controls.Add(this.chkShowBlueLocate);
            this.Controls.Add(this.chkShowGreen);
            this.Controls.Add(this.chkShowRed);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnLoadWorkspace);
            this.Name = "ViDiToolSetting";
            this.Size = new System.Drawing.Size(209, 385);
            this.Controls.SetChildIndex(this.cmbInputImage, 0);
            this.Controls.SetChildIndex(this.lblNote, 0);
            this.Controls.SetChildIndex(this.btnLoadWorkspace, 0);
            this.Controls.SetChildIndex(this.lblStatus, 0);
            this.Controls.SetChildIndex(this.chkShowRed, 0);
            this.Controls.SetChildIndex(this.chkShowGreen, 0);
            this.Controls.SetChildIndex(this.chkShowBlueLocate, 0);
            this.Controls.SetChildIndex(this.chkShowBlueRead, 0);
            this.Controls.SetChildIndex(this.chkShowCornerText, 0);
            this.Controls.SetChildIndex(this.cmbInputImage2, 0);
            this.Controls.SetChildIndex(this.nudImages, 0);
            this.Controls.SetChildIndex(this.cmbInputImage3, 0);
            this.Controls.SetChildIndex(this.cmbInputImage4, 0);
            this.Controls.SetChildIndex(this.cmbInputImage5, 0);
            this.Controls.SetChildIndex(this.cmbInputImage6, 0);
            this.Controls.SetChildIndex(this.cmbInputImage7, 0);
            this.Controls.SetChildIndex(this.cmbInputImage8, 0);
            this.Controls.SetChildIndex(this.lblGPU, 0);
            this.Controls.SetChildIndex(this.cmbGPU, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button btnLoadWorkspace;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.CheckBox chkShowRed;
        private System.Windows.Forms.CheckBox chkShowGreen;
        private System.Windows.Forms.CheckBox chkShowBlueLocate;
        private System.Windows.Forms.CheckBox chkShowBlueRead;
        private System.Windows.Forms.CheckBox chkShowCornerText;
        private EiUpDown nudImages;
        private InputSelectorControl cmbInputImage2;
        private System.Windows.Forms.ComboBox cmbGPU;
        private System.Windows.Forms.Label lblGPU;
        private InputSelectorControl cmbInputImage3;
        private InputSelectorControl cmbInputImage4;
        private InputSelectorControl cmbInputImage7;
        private InputSelectorControl cmbInputImage6;
        private InputSelectorControl cmbInputImage5;
        private InputSelectorControl cmbInputImage8;
    }
}
