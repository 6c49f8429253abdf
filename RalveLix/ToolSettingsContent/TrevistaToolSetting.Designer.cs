using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cognex.VisionPro;
using Cognex.VisionPro.Trevista;
using Cognex.VisionPro.Trevista.Internal;

namespace RalveLix.ToolSettingsContent
{
	public class TrevistaToolSetting : ImageToolSetting
	{
		private CogTrevistaCommonImageParams mCachedImageParams;
		private IContainer components;
		private Button btnEnterExpertMode;
		private RadioButton radCPU;
		private RadioButton radGPU;
		private GroupBox grpProcessingMode;
		private Label lblGPUDetected;
		private Label lblGPUDetectedValue;
		private GroupBox grpInputImageInfo;
		private Label lblImageScanTypeValue;
		private Label lblLightSequenceModeValue;
		private Label lblLightSequenceMode;
		private Label lblImageScanType;
		private CogEnabledImagesListBox lstImages;
		private CogDynamicEdit cdeImageSettings;
		private CogTrevistaHistPanel cthPanel;
		private GroupBox grpImageSettings;

	public TrevistaToolSetting()
	: base()
	{
		throw new System.NotImplementedException("This constructor only exists for designer to render the control, do not use!");
	}

	protected TrevistaToolResult Result
	{
		get
		{
			return this.CastToolResult<TrevistaToolResult>(null);
		}
	}

	public TrevistaToolSetting(CogTrevistaTool tool, ICogTool parent, RalveLix.JobContainer job)
	{
		this.InitializeComponent();

		this.m_toolType = typeof(CogTrevistaTool);
		this.m_tool = tool;
		this.m_job = job;
		this.m_parent = parent;

		if ((this.m_tool == null))
		{
			return ;
		}

		this.lblNote.Text = this.m_tool.Name;
		this.UpdateDisplay();

	}

	public override void UpdateDisplay()
	{
		this.m_result = null;

		if ((this.Result != null))
		{
			base.UpdateDisplay();

			CogTrevistaTool cogTrevistaTool = (this.m_tool as CogTrevistaTool);
			if ((cogTrevistaTool != null))
			{
				if (((this.Panel != null) && this.Panel.Expanded))
				{
					this.lblGPUDetectedValue.Text = CogTrevista.IsGpuAvailable ? "True" : "False";
					switch (this.Result.ProcessingMode)
					{
						case CogTrevistaProcessorTypeConstants.CPUOnly:
							this.radCPU.Checked = true;
							break;
						case CogTrevistaProcessorTypeConstants.GPUIfAvailable:
							this.radGPU.Checked = true;
							break;
						default:
							this.radCPU.Checked = true;
							break;
					}

					// Input Image Information
					CogImage8Interlaced cogImage8Interlaced = (cogTrevistaTool.InputImage as CogImage8Interlaced);
					if ((cogImage8Interlaced != null))
					{
						switch (cogImage8Interlaced.ScanType)
						{
							case CogImageInterlacedScanTypeConstants.AreaScan:
								this.lblImageScanTypeValue.Text = "Area Scan";
								break;
							case CogImageInterlacedScanTypeConstants.LineScan:
								this.lblImageScanTypeValue.Text = "Line Scan";
								break;
							default:
								this.lblImageScanTypeValue.Text = ("Unknown" + cogImage8Interlaced.ScanType.ToString());
								break;
						}
						switch (cogImage8Interlaced.LightingSequenceType)
						{
							case CogImageInterlacedLightingSequenceTypeConstants.Diagonal:
								this.lblLightSequenceModeValue.Text = "Diagonal";
								break;
							case CogImageInterlacedLightingSequenceTypeConstants.Axial:
								this.lblLightSequenceModeValue.Text = "Axial";
								break;
							default:
								this.lblLightSequenceModeValue.Text = ("Unknown" + cogImage8Interlaced.LightingSequenceType.ToString());
								break;
						}
					}
					else
					{
						this.lblImageScanTypeValue.Text = "No Image";
						this.lblLightSequenceModeValue.Text = "No Image";
					}

					ResizePanel();
					DrawSelectedHist();

					// Advanced Settings
					this.btnEnterExpertMode.Enabled = RalveLix.GlobalSettings.EngineerLevel;
				}
			}
		}
	}

		public override ICogTool CreateTool(ICogTool tool, System.Type toolType = null)
		{
			return base.CreateTool(tool, toolType);
		}


		public override void AttachSubject()
		{
			this.lstImages.SelectedEnabledImageChanged -= new System.EventHandler(this.lstImages_SelectedEnabledImageChanged);
			CogTrevistaTool cogTrevistaTool = (this.m_tool as CogTrevistaTool);
			if ((cogTrevistaTool != null))
			{
				this.lstImages.SetSubjectAndInitialize(cogTrevistaTool.RunParams);
			}
			this.grpImageSettings.Text = this.lstImages.SelectedImageParamsName;
			this.cdeImageSettings.Subject = this.lstImages.SelectedImageParams;
			this.lstImages.SelectedEnabledImageChanged += new System.EventHandler(this.lstImages_SelectedEnabledImageChanged);
		}

		private void RadCPU_CheckedChanged(object sender, System.EventArgs e)
		{
			if (((this.Result != null) && this.radCPU.Checked))
			{
				this.Result.ProcessingMode = CogTrevistaProcessorTypeConstants.CPUOnly;
			}
		}

		private void RadGPU_CheckedChanged(object sender, System.EventArgs e)
		{
			if (((this.Result != null) && this.radGPU.Checked))
			{
				this.Result.ProcessingMode = CogTrevistaProcessorTypeConstants.GPUIfAvailable;
			}
		}

		private void btnEnterExpertMode_Click(object sender, System.EventArgs e)
		{
			this.Panel.EditTool();

			if (RalveLix.DisplayControls.CloseableDisplay.DisplayVisible(typeof(RalveLix.DisplayControls.ToolEditDisplay)))
			{
				RalveLix.DisplayControls.ToolEditDisplay toolEditDisplay = RalveLix.DisplayControls.CloseableDisplay.VisibleDisplays.OfType<RalveLix.DisplayControls.ToolEditDisplay>().FirstOrDefault<RalveLix.DisplayControls.ToolEditDisplay>();
				CogTrevistaEditV2 trevistaEdit = (toolEditDisplay.EditControl as CogTrevistaEditV2);
				(trevistaEdit.Controls["mainSplitContainer"].Controls[0].Controls["tabControl"] as TabControl).SelectedIndex = 1;
			}
		}

		private void lstImages_SelectedEnabledImageChanged(object sender, System.EventArgs e)
		{
			this.grpImageSettings.Text = this.lstImages.SelectedImageParamsName;
			this.cdeImageSettings.Subject = this.lstImages.SelectedImageParams;

			if (this.mCachedImageParams != null)
			{
				this.mCachedImageParams.Changed -= new CogChangedEventHandler(this.ImageParamsValuesChanged);
			}

			this.mCachedImageParams = this.lstImages.SelectedImageParams;

			if (this.mCachedImageParams != null)
			{
				this.mCachedImageParams.Changed += new CogChangedEventHandler(this.ImageParamsValuesChanged);
			}

			this.ResizePanel();
			this.DrawSelectedHist();
		}

		private void ImageParamsValuesChanged(object sender, CogChangedEventArgs e)
		{
			if ((e.StateFlags & 13L) != 0)
			{
				DrawSelectedHist();
			}
		}

		/// <summary>
		/// Resizes the TrevistaToolSetting control and the Panel based on the selected input image type
		/// </summary>
		private void ResizePanel()
		{
			if (this.lstImages.SelectedImageParamsName == "Depth")
			{
				this.Panel.Height = this.grpImageSettings.Height + 270;
				this.Height = this.grpImageSettings.Height + 220;
			}
			else
			{
				this.Panel.Height = this.grpImageSettings.Height + 270;
				this.Height = this.grpImageSettings.Height + 220;
			}
		}

		private void DrawSelectedHist()
		{
			RalveLix.EiService.MainThread.Invoke(new Action(() =>
				{

					CogTrevistaTool trevistaTool = (this.m_tool as CogTrevistaTool);
					if (trevistaTool != null && m_tool != null && this.lstImages.SelectedIndex >= 0 && this.lstImages.SelectedImageParams.Enabled)
					{
						CogTrevistaOutputImageConstants whichImage = (CogTrevistaOutputImageConstants)this.lstImages.SelectedIndex;

						double binWidth;
						double firstBinCenter;
						int[] histData = trevistaTool.RunParams.CreateFloatHistogram(whichImage, this.cthPanel.Width - 8, out binWidth, out firstBinCenter, true /* histogram required */);

						this.cthPanel.SetHistParms(histData, binWidth, firstBinCenter, this.lstImages.SelectedImageParams.BlackLevel, this.lstImages.SelectedImageParams.WhiteLevel);
					}
					else
					{
						this.cthPanel.SetHistParms(null, 0.0, 0.0, 0.0, 0.0);
					}
					this.cthPanel.BringToFront();
				})
			);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			if (disposing && this.mCachedImageParams != null)
			{
				this.mCachedImageParams.Changed -= new CogChangedEventHandler(this.ImageParamsValuesChanged);
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.btnEnterExpertMode = new Button();
			this.radCPU = new RadioButton();
			this.radGPU = new RadioButton();
			this.grpProcessingMode = new GroupBox();
			this.lblGPUDetected = new Label();
			this.lblGPUDetectedValue = new Label();
			this.grpInputImageInfo = new GroupBox();
			this.lblImageScanTypeValue = new Label();
			this.lblLightSequenceModeValue = new Label();
			this.lblLightSequenceMode = new Label();
			this.lblImageScanType = new Label();
			this.lstImages = new CogEnabledImagesListBox();
			this.cdeImageSettings = new CogDynamicEdit();
			this.cthPanel = new CogTrevistaHistPanel();
			this.grpImageSettings = new GroupBox();
			this.grpProcessingMode.SuspendLayout();
			this.grpInputImageInfo.SuspendLayout();
			this.grpImageSettings.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnEnterExpertMode
			// 
			this.btnEnterExpertMode.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.btnEnterExpertMode.Location = new Point(3, 453);
			this.btnEnterExpertMode.Name = "btnEnterExpertMode";
			this.btnEnterExpertMode.Size = new Size(215, 23);
			this.btnEnterExpertMode.TabIndex = 220;
			this.btnEnterExpertMode.Text = "Advanced Settings";
			this.btnEnterExpertMode.UseVisualStyleBackColor = true;
			this.btnEnterExpertMode.Click += new System.EventHandler(this.btnEnterExpertMode_Click);
			// 
			// radCPU
			// 
			this.radCPU.AutoSize = true;
			this.radCPU.Location = new Point(6, 17);
			this.radCPU.Name = "radCPU";
			this.radCPU.Size = new Size(71, 17);
			this.radCPU.TabIndex = 221;
			this.radCPU.TabStop = true;
			this.radCPU.Text = "CPU Only";
			this.radCPU.UseVisualStyleBackColor = true;
			this.radCPU.CheckedChanged += new System.EventHandler(this.RadCPU_CheckedChanged);
			// 
			// radGPU
			// 
			this.radGPU.AutoSize = true;
			this.radGPU.Location = new Point(90, 17);
			this.radGPU.Name = "radGPU";
			this.radGPU.Size = new Size(101, 17);
			this.radGPU.TabIndex = 222;
			this.radGPU.TabStop = true;
			this.radGPU.Text = "GPU if available";
			this.radGPU.UseVisualStyleBackColor = true;
			this.radGPU.CheckedChanged += new System.EventHandler(this.RadGPU_CheckedChanged);
			// 
			// grpProcessingMode
			// 
			this.grpProcessingMode.Controls.Add(this.radCPU);
			this.grpProcessingMode.Controls.Add(this.radGPU);
			this.grpProcessingMode.Location = new Point(203, 50);
			this.grpProcessingMode.Name = "grpProcessingMode";
			this.grpProcessingMode.Size = new Size(200, 40);
			this.grpProcessingMode.TabIndex = 223;
			this.grpProcessingMode.TabStop = false;
			this.grpProcessingMode.Text = "ProcessingMode";
			this.grpProcessingMode.Visible = false;
			// 
			// lblGPUDetected
			// 
			this.lblGPUDetected.AutoSize = true;
			this.lblGPUDetected.Location = new Point(209, 30);
			this.lblGPUDetected.Name = "lblGPUDetected";
			this.lblGPUDetected.Size = new Size(80, 13);
			this.lblGPUDetected.TabIndex = 224;
			this.lblGPUDetected.Text = "GPU Detected:";
			this.lblGPUDetected.Visible = false;
			// 
			// lblGPUDetectedValue
			// 
			this.lblGPUDetectedValue.AutoSize = true;
			this.lblGPUDetectedValue.Location = new Point(290, 30);
			this.lblGPUDetectedValue.Name = "lblGPUDetectedValue";
			this.lblGPUDetectedValue.Size = new Size(29, 13);
			this.lblGPUDetectedValue.TabIndex = 225;
			this.lblGPUDetectedValue.Text = "True";
			this.lblGPUDetectedValue.Visible = false;
			// 
			// grpInputImageInfo
			// 
			this.grpInputImageInfo.Controls.Add(this.lblImageScanTypeValue);
			this.grpInputImageInfo.Controls.Add(this.lblLightSequenceModeValue);
			this.grpInputImageInfo.Controls.Add(this.lblLightSequenceMode);
			this.grpInputImageInfo.Controls.Add(this.lblImageScanType);
			this.grpInputImageInfo.Location = new Point(4, 30);
			this.grpInputImageInfo.Name = "grpInputImageInfo";
			this.grpInputImageInfo.Size = new Size(215, 60);
			this.grpInputImageInfo.TabIndex = 226;
			this.grpInputImageInfo.TabStop = false;
			this.grpInputImageInfo.Text = "Input Image Information";
			// 
			// lblImageScanTypeValue
			// 
			this.lblImageScanTypeValue.AutoSize = true;
			this.lblImageScanTypeValue.Location = new Point(130, 20);
			this.lblImageScanTypeValue.Name = "lblImageScanTypeValue";
			this.lblImageScanTypeValue.Size = new Size(53, 13);
			this.lblImageScanTypeValue.TabIndex = 3;
			this.lblImageScanTypeValue.Text = "No Image";
			// 
			// lblLightSequenceModeValue
			// 
			this.lblLightSequenceModeValue.AutoSize = true;
			this.lblLightSequenceModeValue.Location = new Point(130, 40);
			this.lblLightSequenceModeValue.Name = "lblLightSequenceModeValue";
			this.lblLightSequenceModeValue.Size = new Size(53, 13);
			this.lblLightSequenceModeValue.TabIndex = 2;
			this.lblLightSequenceModeValue.Text = "No Image";
			// 
			// lblLightSequenceMode
			// 
			this.lblLightSequenceMode.AutoSize = true;
			this.lblLightSequenceMode.Location = new Point(7, 40);
			this.lblLightSequenceMode.Name = "lblLightSequenceMode";
			this.lblLightSequenceMode.Size = new Size(112, 13);
			this.lblLightSequenceMode.TabIndex = 1;
			this.lblLightSequenceMode.Text = "Light Sequence Mode";
			// 
			// lblImageScanType
			// 
			this.lblImageScanType.AutoSize = true;
			this.lblImageScanType.Location = new Point(7, 20);
			this.lblImageScanType.Name = "lblImageScanType";
			this.lblImageScanType.Size = new Size(91, 13);
			this.lblImageScanType.TabIndex = 0;
			this.lblImageScanType.Text = "Image Scan Type";
			// 
			// lstImages
			// 
			this.lstImages.AutoSize = true;
			this.lstImages.Location = new Point(3, 96);
			this.lstImages.Name = "lstImages";
			this.lstImages.Size = new Size(215, 90);
			this.lstImages.TabIndex = 0;
			// 
			// cdeImageSettings
			// 
			this.cdeImageSettings.AutoSize = true;
			this.cdeImageSettings.Dock = DockStyle.Fill;
			this.cdeImageSettings.Location = new Point(3, 16);
			this.cdeImageSettings.Name = "cdeImageSettings";
			this.cdeImageSettings.Size = new Size(209, 241);
			this.cdeImageSettings.TabIndex = 228;
			// 
			// cthPanel
			// 
			this.cthPanel.Location = new Point(12, 122);
			this.cthPanel.Name = "cthPanel";
			this.cthPanel.Size = new Size(197, 119);
			this.cthPanel.TabIndex = 229;
			// 
			// grpImageSettings
			// 
			this.grpImageSettings.AutoSize = true;
			this.grpImageSettings.Controls.Add(this.cdeImageSettings);
			this.grpImageSettings.Controls.Add(this.cthPanel);
			this.grpImageSettings.Location = new Point(3, 190);
			this.grpImageSettings.Name = "grpImageSettings";
			this.grpImageSettings.Size = new Size(215, 260);
			this.grpImageSettings.TabIndex = 227;
			this.grpImageSettings.TabStop = false;
			this.grpImageSettings.Text = "ImageType";
			// 
			// TrevistaToolSetting
			// 
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.BackColor = Color.White;
			this.Controls.Add(this.grpImageSettings);
			this.Controls.Add(this.grpInputImageInfo);
			this.Controls.Add(this.lblGPUDetectedValue);
			this.Controls.Add(this.lblGPUDetected);
			this.Controls.Add(this.grpProcessingMode);
			this.Controls.Add(this.btnEnterExpertMode);
			this.Controls.Add(this.lstImages);
			this.Name = "TrevistaToolSetting";
			this.Size = new Size(209, 480);
			this.Controls.SetChildIndex(this.lstImages, 0);
			this.Controls.SetChildIndex(this.cmbInputImage, 0);
			this.Controls.SetChildIndex(this.lblNote, 0);
			this.Controls.SetChildIndex(this.btnEnterExpertMode, 0);
			this.Controls.SetChildIndex(this.grpProcessingMode, 0);
			this.Controls.SetChildIndex(this.lblGPUDetected, 0);
			this.Controls.SetChildIndex(this.lblGPUDetectedValue, 0);
			this.Controls.SetChildIndex(this.grpInputImageInfo, 0);
			this.Controls.SetChildIndex(this.grpImageSettings, 0);
			this.grpProcessingMode.ResumeLayout(false);
			this.grpProcessingMode.PerformLayout();
			this.grpInputImageInfo.ResumeLayout(false);
			this.grpInputImageInfo.PerformLayout();
			this.grpImageSettings.ResumeLayout(false);
			this.grpImageSettings.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private delegate void UpdateDisplayDelegate();
	}
}
