/*
 * Settings panel for a ViDi tool: it binds the checkboxes and the image-count spinner to tool
 * properties, wires up to eight image input selectors, lists the loaded workspace's streams and
 * tools, offers a GPU choice and loads a workspace file chosen by the user. UpdateDisplay does all
 * layout on the main thread, stacking controls vertically from the tool's ImageCount and whether
 * the tool has HDM tools. Clicking the load button subscribes OnToolChanged to the tool, and it
 * re-expands the panel whenever a change carries the workspace state flag. The workspace itself is
 * read and loaded on a background task through the job's file tracking.
 */
#pragma warning disable CS8625

using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.ToolGroup;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ViDi2;

namespace RalveLix.ToolSettingsContent
{
    /// <summary>
    /// This class is the ToolSettings control for the TemplateViDi Tool.
    /// </summary>
    public partial class ViDiToolSetting : ImageToolSetting
    {
        /// <summary>
        /// Built lazily by InputSelectors and never rebuilt afterwards.
        /// </summary>
        private List<InputSelectorControl>? _inputSelectorControls = null;

        /// <summary>
        /// Intended to use only with the GUI designer; never intended to be called.
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        public ViDiToolSetting() : base()
        {
            throw new NotImplementedException("This constructor only exists for designer to render the control, do not use!");
        }


        /// <summary>
        /// Position in this list is the number after "InputImage" minus one: the inherited
        /// cmbInputImage is at index 0, and cmbInputImage2 through cmbInputImage8 are at indexes 1
        /// to 7.
        /// </summary>
        protected List<InputSelectorControl> InputSelectors
        {
            get
            {
                // The list is filled on first read, so it must not be read before
                // InitializeComponent, or it would keep null entries for the designer controls.
                if (_inputSelectorControls == null)
                {
                    _inputSelectorControls = new List<InputSelectorControl>()
                    {
                        cmbInputImage,
                        cmbInputImage2,
                        cmbInputImage3,
                        cmbInputImage4,
                        cmbInputImage5,
                        cmbInputImage6,
                        cmbInputImage7,
                        cmbInputImage8
                    };
                }

                return _inputSelectorControls;
            }
        }

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="tool">Tool to show settings for</param>
        /// <param name="parent">If inside a ToolBlock, the VisionPro algorithm containing this tool. Otherwise, null.</param>
        public ViDiToolSetting(ViDiTool tool, ICogTool parent, JobContainer job)
        {
            // Must come first, because the bindings below take the controls that it creates.
            InitializeComponent();

            // Each property is found by name through reflection, so renaming a ViDiTool property
            // makes GetProperty return null for that binding.
            AddPropertyBinding1Limit(SourceType.CogTool, typeof(ViDiTool).GetProperty("ShowRedGraphics"), chkShowRed);
            AddPropertyBinding1Limit(SourceType.CogTool, typeof(ViDiTool).GetProperty("ShowGreenGraphics"), chkShowGreen);
            AddPropertyBinding1Limit(SourceType.CogTool, typeof(ViDiTool).GetProperty("ShowBlueLocateGraphics"), chkShowBlueLocate);
            AddPropertyBinding1Limit(SourceType.CogTool, typeof(ViDiTool).GetProperty("ShowBlueReadGraphics"), chkShowBlueRead);
            AddPropertyBinding1Limit(SourceType.CogTool, typeof(ViDiTool).GetProperty("ShowCornerText"), chkShowCornerText);

            AddPropertyBinding1Limit(SourceType.CogTool, typeof(ViDiTool).GetProperty("ImageCount"), nudImages, default, default, true);

            m_toolType = typeof(ViDiTool);

            this.m_tool = tool;
            this.m_job = job;
            this.m_parent = parent;

            // With no tool, the fields are still set but the note label and the layout are left as
            // the designer made them.
            if (m_tool == null) return;

            lblNote.Text = m_tool.Name;

            // Update the controls to match the tool's property settings:
            UpdateDisplay();
        }

        /// <summary>
        /// The GPU combo holds "&lt;Auto&gt;" plus this many device entries, so an item count of 5
        /// shows that the list was already built.
        /// </summary>
        public const int MAX_GPUS_SUPPORTED = 4;

        /// <summary>
        /// Appends one formatted line per tool, depth first, with {0} as the name and {1} as the
        /// type; each level puts indent before the prefix, so with "    " and "  " a child gets six
        /// spaces and a grandchild eight.
        /// </summary>
        private void GetToolNamesRecursive(ITool root, ref StringBuilder sb, string format, string prefix, string indent)
        {
            sb.AppendFormat(prefix + format, root.Name, root.Type);

            foreach (var child in root.Children)
            {
                GetToolNamesRecursive(child, ref sb, format, indent + prefix, indent);
            }
        }

        /// <summary>
        /// Update all the controls to reflect the current tool state.
        /// </summary>
        public override void UpdateDisplay()
        {
            // The whole refresh is passed to EiService.MainThread.Invoke, so callers need not be
            // on the UI thread.
            EiService.MainThread.Invoke(new Action(() =>
            {
                base.UpdateDisplay();
                if (m_tool is ViDiTool vt)
                {
                    // Layout is only worked out while the panel is expanded; a collapsed panel
                    // keeps its last layout.
                    if (Panel?.Expanded == true)
                    {
                        // Selects the tool's extra image inputs: image-usage inputs other than the
                        // primary "InputImage", which the base class handles.
                        var inputImages = VisionProToolProperties.ToolProperties[vt.GetType()].Where(x => x.Direction == ToolPropertyDirection.Input && x.DisplayName != "InputImage" && x.Usage == PropertyUsage.Image).ToList();

                        foreach (ToolPropertyInfo info in inputImages)
                        {
                            if (info != null && EnableImageSelection)
                            {
                                // For example "InputImage3" leaves "3", which goes to selector
                                // index 2; a name without a numeric suffix fails TryParse and is
                                // skipped.
                                string indexStr = info.DisplayName.Substring("InputImage".Length);
                                if (int.TryParse(indexStr, out int index))
                                {
                                    InputSelectors[index - 1].Tool = vt;
                                    InputSelectors[index - 1].ToolBlock = m_parent as CogToolBlock;
                                    InputSelectors[index - 1].LinkType = info.Usage;
                                    InputSelectors[index - 1].DestinationPath = info.Path;
                                    InputSelectors[index - 1].UpdateDisplay();
                                    // Removing before adding keeps exactly one subscription no
                                    // matter how often the display is refreshed.
                                    InputSelectors[index - 1].SelectionChangeCommitted -= InputImage_SelectionChangeCommitted;
                                    InputSelectors[index - 1].SelectionChangeCommitted += InputImage_SelectionChangeCommitted;
                                }
                            }
                        }

                        if (vt.Workspace != null)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat("Workspace: {0}{1}", vt.GetWorkspaceDisplayName(vt.Workspace), Environment.NewLine);

                            foreach (var stream in vt.Workspace.Streams)
                            {
                                sb.AppendFormat("  Stream: {0}{1}", stream.Name, Environment.NewLine);

                                foreach (var tool in stream.Tools)
                                {
                                    GetToolNamesRecursive(tool, ref sb, "{1} Tool: {0}" + Environment.NewLine, "    ", "  ");
                                }
                            }

                            // The label ends up auto-sized to the new multi-line text, so its
                            // Bottom, used below, follows the length of the tool list.
                            lblStatus.AutoSize = false;
                            lblStatus.Text = sb.ToString();
                            lblStatus.AutoSize = true;
                        }
                        else
                        {
                            lblStatus.Text = "Click above to load workspace.";
                        }

                        // Shows the first ImageCount selectors and hides the rest; this indexing
                        // depends on ImageCount staying between 1 and the eight selectors.
                        for (int k = 0; k < vt.ImageCount; k++)
                        {
                            InputSelectors[k].Visible = true;
                        }

                        for (int k = vt.ImageCount; k < InputSelectors.Count; k++)
                        {
                            InputSelectors[k].Visible = false;
                        }

                        // Controls stack downward with 3-pixel gaps: the load button goes under
                        // the last visible selector and the status label under the button.
                        int height = InputSelectors[vt.ImageCount - 1].Bottom;
                        btnLoadWorkspace.Top = height + 3;
                        lblStatus.Top = btnLoadWorkspace.Bottom + 3;

                        // The checkboxes start under the status label, or under the GPU row when
                        // that row is shown.
                        int chkShowRedTop = lblStatus.Bottom + 3;

                        if (vt.HasHDMTools)
                        {
                            lblGPU.Visible = true;
                            cmbGPU.Visible = true;
                            lblGPU.Top = lblStatus.Bottom + 3;
                            cmbGPU.Top = lblGPU.Top;
                            chkShowRedTop = lblGPU.Bottom + 3;
                            var activeGPUs = ViDiTool.AvailableComputeDevices;

                            int maxAvailableGpuIndex = activeGPUs.Count - 1;
                            // The list is rebuilt only when its size is wrong: "<Auto>", then
                            // installed devices, then placeholders up to the maximum; with two
                            // GPUs that gives "<Auto>", "0: …", "1: …", "2: <Not Installed>", "3:
                            // <Not Installed>".
                            if (cmbGPU.Items.Count != MAX_GPUS_SUPPORTED + 1)
                            {
                                cmbGPU.Items.Clear();
                                cmbGPU.Items.Add("<Auto>");
                                cmbGPU.Items.AddRange(ViDiTool.AvailableComputeDevices.Select(x => $"{x.Index}: {x.Name}").ToArray());
                                for (int k = activeGPUs.Count; k < MAX_GPUS_SUPPORTED; k++)
                                {
                                    cmbGPU.Items.Add($"{k}: <Not Installed>");
                                }
                            }

                            // A device missing from this PC is only logged; the selection below
                            // still shows its placeholder entry.
                            if (vt.SelectedComputeDevices.Count > 0 && vt.SelectedComputeDevices[0] > maxAvailableGpuIndex)
                            {
                                Log.Error($"Workspace [{vt.GetWorkspaceDisplayName(vt.Workspace)}] has specified GPU [{vt.SelectedComputeDevices[0]}] which is missing on this PC, installed GPUs: [{string.Join(",", ViDiTool.AvailableComputeDevices.Select(x => $"{x.Index}: {x.Name}").ToArray())}]");
                            }

                            // Only the first selected device is shown, at combo index device plus
                            // one, so device 1 selects item 2; an empty list selects "<Auto>".
                            if (vt.SelectedComputeDevices.Count > 0)
                            {
                                cmbGPU.SelectedIndex = vt.SelectedComputeDevices[0] + 1;
                            }
                            else
                            {
                                cmbGPU.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            lblGPU.Visible = false;
                            cmbGPU.Visible = false;
                        }

                        // Checkboxes sit 18 pixels apart, and the control's height ends at the
                        // last visible one.
                        chkShowRed.Top = chkShowRedTop;
                        chkShowGreen.Top = chkShowRed.Top + 18;
                        chkShowBlueLocate.Top = chkShowGreen.Top + 18;
                        chkShowBlueRead.Top = chkShowBlueLocate.Top + 18;
                        // The corner-text option is only offered when the job has a
                        // ViDiJobConfiguration.
                        if (m_job != null && m_job.JobConfiguration is ViDiJobConfiguration)
                        {
                            chkShowCornerText.Visible = true;
                            chkShowCornerText.Top = chkShowBlueRead.Top + 18;
                            Height = chkShowCornerText.Bottom;
                        }
                        else
                        {
                            chkShowCornerText.Visible = false;
                            Height = chkShowBlueRead.Bottom;
                        }

                        // The hosting panel grows or shrinks to the control's new bottom edge.
                        Panel.Height = Bottom;
                    }
                }
            }));
        }

        private void OnToolChanged(object sender, CogChangedEventArgs e)
        {
            // Only changes carrying the workspace flag are handled; all other tool changes are
            // ignored here.
            if ((e.StateFlags & ViDiTool.SfWorkspace) == ViDiTool.SfWorkspace)
            {
                // Collapse and re-expand the panel to refresh its layout:
                Panel.Expand(false);
                Panel.Expand(true);
            }
        }

        private void btnLoadWorkspace_Click(object sender, EventArgs e)
        {
            // The button does nothing unless the tool is a ViDiTool and the job exists with a
            // CameraConfig camera.
            if (m_tool is ViDiTool vt && m_job != null && m_job.Camera is CameraConfig cam)
            {
                // Removing before adding prevents duplicate handlers after repeated clicks.
                m_tool.Changed -= OnToolChanged;
                m_tool.Changed += OnToolChanged;
                using (var ofd = new OpenFileDialog())
                {
                    ofd.Filter = "ViDi Workspace|*.vrws";

                    var result = ofd.ShowDialog();

                    if (result != DialogResult.OK) return;

                    string filename = ofd.FileName;

                    // The load runs off the UI thread, so the click handler returns as soon as the
                    // task starts.
                    Task.Run(() =>
                    {
                        Log.Info(cam.Format("Loading ViDi workspace file: {0}...", filename));

                        string? oldFileName = vt.WorkspaceFileName;

                        // Delete tracking for the old file
                        if (!string.IsNullOrEmpty(oldFileName))
                        {
                            // The old workspace file stops being tracked by the job before the new
                            // one is added.
                            m_job.DeleteFilePath(oldFileName);
                        }

                        // The new file is tracked under its bare name, with the full path given as
                        // its source.
                        string newFileName = Path.GetFileName(filename);

                        // Add tracking for the new file
                        var newFileInfo = m_job.AddOrUpdateFilePath(newFileName, filename);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The workspace is loaded from the job's stored copy rather than
                            // straight from the chosen path, and its name comes from FileNameInZip
                            // without the extension.
                            if (newFileInfo != null && m_job.GetAdditionalFileStream(newFileInfo, ms))
                            {
                                string workspaceName = Path.GetFileNameWithoutExtension(newFileInfo.FileNameInZip);

                                // Rewinds the stream to its start before LoadWorkspaceFromStream
                                // reads it.
                                ms.Seek(0, SeekOrigin.Begin);
                                vt.LoadWorkspaceFromStream(workspaceName, ms);

                                // The tool's file name is updated only after a successful load.
                                vt.WorkspaceFileName = newFileName;
                            }
                        }
                    });
                }
            }
        }

        private void cmbGPU_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (sender == cmbGPU)
            {
                var vt = m_tool as ViDiTool;
                if (vt != null)
                {
                    // Turns the combo index back into a device number: item 0 gives -1, which
                    // leaves the list empty for automatic choice, and item k gives device k-1.
                    int gpu = cmbGPU.SelectedIndex - 1;
                    vt.SelectedComputeDevices.Clear();
                    // Placeholder entries for devices that are not installed pass this check,
                    // since it only compares against MAX_GPUS_SUPPORTED.
                    if (gpu >= 0 && gpu < MAX_GPUS_SUPPORTED)
                    {
                        vt.SelectedComputeDevices.Add(gpu);
                        cmbGPU.SelectedIndex = gpu + 1;
                    }
                    else
                    {
                        cmbGPU.SelectedIndex = 0;
                    }
                }
            }
        }
    }
}
