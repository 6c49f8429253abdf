/*
 * Keeps the tray-inspection job configuration and this panel's controls in step. OnJobComplete
 * copies configuration values into the controls, and common_ValueChanged writes user edits back,
 * choosing what to update by which control raised the event. The tray combo and region up-down
 * pick one region, which is passed to the configuration for display. The same pair chooses which
 * region images to save; region 0 stands for every region of the tray. Each image file is named
 * from the displayed result's serial number and acquisition time, and it is written on a
 * background task.
 */
using Cognex.VisionPro;
using RalveLix;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RalveLix.ToolSettingsContent
{
  public partial class TraySettingPanel : ToolSettingPanel
  {
    public TraySettingPanel() { Initialize(); }

    public TraySettingPanel(JobContainer job, string title, bool multiTools = false, bool allowCreateAdd = true) : base(job, title, multiTools, allowCreateAdd) { Initialize(); }

    private void Initialize()
    {
      InitializeComponent();
      this.Refresh();
    }

    /// <summary>
    /// This is null when there is no job container or its configuration is of another type. Each
    /// handler below returns early in that case.
    /// </summary>
    public TrayInspectJobConfiguration JobConfiguration => JobContainer?.JobConfiguration as TrayInspectJobConfiguration;

    public override void OnJobComplete()
    {
      if (JobConfiguration == null) return;

      try
      {
        // set up the tool to display the right values for the chosen job
        // the tool should now contain the right settings
        nudAcceptableMissing.Value = JobConfiguration.AcceptableMissing;

        // The three modes map one-to-one onto the three radio buttons, so exactly one of them ends
        // up checked.
        rdoDefaultPartPresent.Checked = JobConfiguration.PartPresentCheckMode == TrayPartPresentMode.Normal;
        rdoForcePartPresent.Checked = JobConfiguration.PartPresentCheckMode == TrayPartPresentMode.All;
        rdoSkipPartPresent.Checked = JobConfiguration.PartPresentCheckMode == TrayPartPresentMode.None;

        chkDrawToolGraphics.Checked = JobConfiguration.DrawToolGraphics;

        cmbTray.DataSource = JobConfiguration.TrayNames;
        lblSaveRegionImage.Enabled = !JobConfiguration.DoNotExtractRegionImages;      // enable/disable retrieval of region images

        // This is called directly because SelectionChangeCommitted fires only for user choices,
        // not when the data source is set in code. Without it, the region limits would stay based
        // on the previous job's tray.
        UpdateRegionCountLimit();
      }
      catch (Exception ex)
      {
        Log.Error($"Exception in TraySettingPanel.OnJobComplete: {ex.Message}", ex);
      }
    }

    /// <summary>
    /// Region 0 is always allowed. For a known tray with 12 regions the range is 0 to 12. A tray
    /// with a count of 0 still gets a maximum of 1. With no selected tray, or a tray missing from
    /// RegionCounts, the control is disabled and its maximum is 1.
    /// </summary>
    private void UpdateRegionCountLimit()
    {
      nudRegion.Minimum = 0;
      if ((cmbTray.SelectedValue is string tray) && (JobConfiguration?.RegionCounts?.ContainsKey(tray) == true))
      {
        nudRegion.Enabled = true;
        nudRegion.Maximum = Math.Max(1, JobConfiguration.RegionCounts[tray]);
      }
      else
      {
        nudRegion.Enabled = false;
        nudRegion.Maximum = 1;
      }
    }

    private void common_ValueChanged(object sender, EventArgs e)
    {
      if (JobConfiguration == null) return;

      if ((sender == rdoDefaultPartPresent) || (sender == rdoForcePartPresent) || (sender == rdoSkipPartPresent))
      {
        // The numbers follow the enum's declaration order: 0 is Normal, 1 is All and 2 is None.
        // For example, checking Skip gives 2, which is None.
        JobConfiguration.PartPresentCheckMode = (TrayPartPresentMode)(rdoDefaultPartPresent.Checked ? 0 : (rdoForcePartPresent.Checked ? 1 : 2));
        // The part-present input image is marked required unless the mode is None. The property
        // entry is looked up through the tool type rather than through this job.
        var partPresentProperty = VisionProToolProperties.ToolProperties[typeof(TemplateTrayInspect.TrayTool)].Find(p => p.Path == "PartPresentInputImage");
        partPresentProperty.Required = JobConfiguration.PartPresentCheckMode != TrayPartPresentMode.None;
      }
      else if (sender == chkDrawToolGraphics)
      {
        JobConfiguration.DrawToolGraphics = chkDrawToolGraphics.Checked;
      }
      else if (sender == nudAcceptableMissing)
      {
        JobConfiguration.AcceptableMissing = (int)nudAcceptableMissing.Value;
      }
      else if (sender == cmbTray)
      {
        UpdateRegionCountLimit();
        CauseSingleRegionDisplay();
      }
      else if (sender == nudRegion)
      {
        CauseSingleRegionDisplay();
      }
    }
    
    private void CauseSingleRegionDisplay()
    {
      if (JobConfiguration == null) return;

      if (cmbTray.SelectedValue is string tray)
        JobConfiguration.RegionSelectionChanged(tray, (int)nudRegion.Value);
    }

    private void lblSaveRegionImage_MouseClick(object sender, MouseEventArgs e)
    {
      if (JobContainer == null) return;

      // The tray and region are captured when the click happens, so a later menu choice saves what
      // was selected at that moment.
      if (!(cmbTray.SelectedValue is string selectedTray)) return;
      var selectedRegionID = (int)nudRegion.Value;

      if (e.Button == MouseButtons.Left)
      {
        SaveImage(false, selectedTray, selectedRegionID);
      }
      else if (e.Button == MouseButtons.Right)
      {
        var mnu = new ContextMenu();
        // This menu item is disabled when the part-present check is skipped.
        mnu.MenuItems.Add(new MenuItem("Save Part Present Image", (s, ev) => SaveImage(true, selectedTray, selectedRegionID))
        {
          Enabled = JobConfiguration.PartPresentCheckMode != TrayPartPresentMode.None
        });
        mnu.Show((Control)sender, e.Location);
      }
    }

    private async void SaveImage(bool partPresent, string selectedTray, int selectedRegionID)
    {
      // Region 0 asks for one folder and then saves regions 1 through the tray's count into it,
      // one after another. For example, a count of 3 saves regions 1, 2 and 3. Any other region ID
      // saves only that region, and SaveSingleImage asks for its folder.
      if (selectedRegionID == 0)    // acquire all images for the selected tray.
      {
        var cfg = JobConfiguration;
        if ((cfg == null) || (cfg.RegionCounts?.ContainsKey(selectedTray) != true))
        {
          Log.Error("cannot find selected tray information, please re-run the job");
          return;
        }

        // ask for a folder.
        var folderDlg = new FolderBrowserDialog()
        {
          RootFolder = Environment.SpecialFolder.MyComputer,
          SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
          ShowNewFolderButton = true,
          Description = "Select folder to save image"
        };

        if (folderDlg.ShowDialog() != DialogResult.OK) return;
        string folder = folderDlg.SelectedPath;

        // save all images for the selected tray at once, after popping the selection dialog box.
        int max = JobConfiguration.RegionCounts[selectedTray];
        for (int regionID = 1; regionID <= max; ++regionID)
        {
          Log.Info($"saving image {regionID} of {max}... ");
          var image = cfg.GetRegionImage(partPresent, selectedTray, regionID);
          await SaveSingleImage(partPresent, selectedTray, regionID, image, folder);
        }

        Log.Info($"done saving region images");
      }
      else
      {
        var image = JobConfiguration.GetRegionImage(partPresent, selectedTray, selectedRegionID);
        await SaveSingleImage(partPresent, selectedTray, selectedRegionID, image);

        Log.Info($"done saving region image");
      }
    }

    // only save one image. does not really care if the image comes from selected tray or if it has a fail.
    // folder can be null
    private async Task SaveSingleImage(bool partPresent, string selectedTray, int regionID, ICogImage image, string folder = null)           
    {
      // A missing image is logged and skipped, so in the save-all loop the following regions still
      // get saved.
      if (image == null)
      {
        Log.Error("could not retrieve requested image");
        return;
      }

      if (folder == null)
      {
        // ask for a folder.
        var folderDlg = new FolderBrowserDialog()
        {
          RootFolder = Environment.SpecialFolder.MyComputer,
          SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
          ShowNewFolderButton = true,
          Description = "Select folder to save image"
        };

        if (folderDlg.ShowDialog() != DialogResult.OK) return;            // user canceled selecting folder to save

        folder = folderDlg.SelectedPath;
      }

      var camera = (CameraConfig)JobContainer.Camera;
      var result = RalveLix.EiService.mainForm.GetResultDisplay(camera).DisplayedResult;      // for part serial
      var serial = string.Empty;
      if (!string.IsNullOrWhiteSpace(result.PartSerialNumber))
      {
        // A serial number that contains characters not allowed in file names is logged and left
        // out, so the name then starts with the timestamp.
        if (result.PartSerialNumber.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
          Log.Error(camera.Format("Part serial number [{0}] contains invalid characters!", result.PartSerialNumber));
        }
        else
        {
          serial = result.PartSerialNumber + "_";
        }
      }

      serial += result.AcquisitionTime.ToString(GlobalConstants.FileStampFormat);
      // 16-bit range images are saved as Tiff and all others as Bmp. The extension is the
      // lowercased enum name, "tiff" or "bmp". For example, serial A1, tray T1, region 3 and a
      // part-present image give "A1_<stamp>_T1_3_PP.tiff".
      var format = image is CogImage16Range ? SaveImageFormat.Tiff : SaveImageFormat.Bmp;
      string extension = Enum.GetName(typeof(SaveImageFormat), format).ToLower();
      string filename = Path.Combine(folder, string.Format("{0}_{1}_{2}{3}.{4}", serial, selectedTray, regionID, partPresent ? "_PP" : string.Empty, extension));
      // The file write runs on a thread-pool task so the UI thread is not blocked while it saves.
      await Task.Run(() => JobResult.SaveImageFile(image, filename, format, 0, 75));
    }
  }
}
