namespace RalveLix.ConfigurationUtil
{
    partial class CameraPortInstanceControl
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
            this.nudCamPortApp = new System.Windows.Forms.NumericUpDown();
            this.lblCamPort = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.listCamPort = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.nudCamPortApp)).BeginInit();
            this.SuspendLayout();
            // 
            // nudCamPortApp
            // 
            this.nudCamPortApp.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nudCamPortApp.Location = new System.Drawing.Point(451, 1);
            this.nudCamPortApp.Name = "nudCamPortApp";
            this.nudCamPortApp.Size = new System.Drawing.Size(43, 21);
            this.nudCamPortApp.TabIndex = 12;
            this.nudCamPortApp.ValueChanged += new System.EventHandler(this.nudCamPortApp_ValueChanged);
            // 
            // lblCamPort
            // 
            this.lblCamPort.AutoSize = true;
            this.lblCamPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCamPort.Location = new System.Drawing.Point(2, 5);
            this.lblCamPort.Name = "lblCamPort";
            this.lblCamPort.Size = new System.Drawing.Size(147, 13);
            this.lblCamPort.TabIndex = 10;
            this.lblCamPort.Text = "Camera Port #1 Cameras";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(409, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 15);
            this.label1.TabIndex = 14;
            this.label1.Text = "App #";
            // 
            // listCamPort
            // 
            this.listCamPort.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listCamPort.FullRowSelect = true;
            this.listCamPort.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listCamPort.HideSelection = false;
            this.listCamPort.Location = new System.Drawing.Point(6, 24);
            this.listCamPort.MultiSelect = false;
            this.listCamPort.Name = "listCamPort";
            this.listCamPort.ShowItemToolTips = true;
            this.listCamPort.Size = new System.Drawing.Size(488, 36);
            this.listCamPort.TabIndex = 15;
            this.listCamPort.UseCompatibleStateImageBehavior = false;
            this.listCamPort.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 460;
            // 
            // CameraPortInstanceControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.listCamPort);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.nudCamPortApp);
            this.Controls.Add(this.lblCamPort);
            this.Name = "CameraPortInstanceControl";
            this.Size = new System.Drawing.Size(495, 65);
            ((System.ComponentModel.ISupportInitialize)(this.nudCamPortApp)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NumericUpDown nudCamPortApp;
        private System.Windows.Forms.Label lblCamPort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listCamPort;
        private System.Windows.Forms.ColumnHeader columnHeader1;
    }
}
