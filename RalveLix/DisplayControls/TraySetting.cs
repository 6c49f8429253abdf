/*
 * Builds a settings panel for a tray inspection tool: how pockets are arranged, what shape each
 * pocket region has, optional separate part-present regions, the two input images and how results
 * are displayed. The constructor stores the tool and job, binds the option combos and fills the
 * controls. UpdateDisplay copies tool state into the controls while the tool's Changed
 * notifications are held, and the control handlers write edits back through PropertyInfo objects
 * kept in each control's Tag. Tool changes come back through Tool_Changed, which may redraw and
 * queue a fresh UpdateDisplay on the main thread. Graphical edits run on the camera's result
 * display: the Editing flag attaches that display's edit events, EditingPartPresentExtents picks
 * which region set follows the dragged shape, and Boundary_Changed and DrawRegions paint the
 * regions into named graphic groups.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.Blob;
using Cognex.VisionPro.Caliper;
using Cognex.VisionPro.ID;
using Cognex.VisionPro.PMAlign;
using RalveLix;
using RalveLix.ToolSettingsContent;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace RalveLix.DisplayControls
{
    /// <summary>
    /// m_tool, m_job, m_parent, m_toolType, Panel, Tool, lblNote and Log are used here without
    /// being declared in this class, so they come from ToolSettingContent.
    /// </summary>
    public class TraySetting : ToolSettingContent
    {
        /// <summary>
        /// Backing flag for Editing. It is written only through that property, so the flag and the
        /// result display subscriptions change together.
        /// </summary>
        private bool editing_;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Null while there is no job; callers test for null before use.
        /// </summary>
        protected TrayInspectJobConfiguration JobConfiguration
        {
            get
            {
                if (m_job == null) return null;
                // The direct cast means a job whose configuration is some other type throws
                // InvalidCastException here instead of yielding null.
                return (TrayInspectJobConfiguration)m_job.JobConfiguration;
            }
        }
        /// <summary>
        /// This panel manages its own bindings, so copying data bindings is skipped.
        /// </summary>
        public override bool SkipCopyingDataBindings              { get { return true; } }
        /// <summary>
        /// The given tool and type are ignored; a new tray tool is always returned.
        /// </summary>
        public override ICogTool CreateTool(ICogTool tool, Type toolType = null)
        {
            return new TemplateTrayInspect.TrayTool();
        }
        /// <summary>
        /// This looks up the result display for the job's camera on every access, so it can change
        /// between reads.
        /// </summary>
        protected ImageResultDisplay IRD
        {
            get
            {
                // No job, or a camera that is not a CameraConfig, gives null. The Editing setter,
                // DrawRegions and both edit entry points guard against that before they use the
                // display.
                if (m_job != null && m_job.Camera is CameraConfig cam)
                    return EiService.mainForm.GetResultDisplay(cam);
                return null;
            }
        }
        /// <summary>
        /// Tool_Changed, OnModeChanged, PrecisionEditor_ShapeChanged, Boundary_Changed and
        /// DrawRegions all read this flag to tell a live graphical edit from ordinary use.
        /// </summary>
        private bool Editing
        {
            get { return editing_; }
            // Setting this property also attaches or detaches the result display's edit events, so
            // it must toggle between true and false. Setting true twice without a false between
            // would subscribe the handlers twice. The edit entry points set it false first for
            // that reason.
            set
            {
                editing_ = value;
                // With no result display the flag still changes, but no handlers are attached. A
                // later false then has nothing to detach.
                if (IRD != null)
                {
                    if (editing_)
                    {
                        IRD.ShapeChanged  += Boundary_Changed;
                        IRD.EditAccepted  += ImageResultDisplay_EditAccepted;
                        IRD.EditCanceled  += ImageResultDisplay_EditCanceled;
                    }
                    else
                    {
                        IRD.ShapeChanged  -= Boundary_Changed;
                        IRD.EditAccepted  -= ImageResultDisplay_EditAccepted;
                        IRD.EditCanceled  -= ImageResultDisplay_EditCanceled;
                    }
                }
            }
        }
        /// <summary>
        /// The two edit entry points set this just before BeginEdit: false for the inspection edit
        /// and true for the part-present edit. It is not reset when an edit ends, so it only
        /// matters together with Editing. The exception is EditAccepted, which reads it after
        /// Editing is cleared to decide whether to copy extents.
        /// </summary>
        private bool EditingPartPresentExtents          { get; set; }
        /// <summary>
        /// True only when the camera's result display shows a result that holds at least one image.
        /// </summary>
        private bool HaveJobAndImage
        {
            get
            {
                if (m_job != null && m_job.Camera is CameraConfig cam)
                {
                    var ird = EiService.mainForm.GetResultDisplay(cam);
                    if (ird != null)
                    {
                        JobResult displayedResult = ird.DisplayedResult;
                        if (displayedResult != null) return displayedResult.ImageCount > 0;
                    }
                }
                return false;
            }
        }
        public TraySetting() : base()
        {
            // Only the designer uses this constructor; any runtime use throws.
            throw new NotImplementedException("This constructor only exists for designer to render the control, do not use!");
        }

        /// <summary>
        /// InitializeComponent runs first so every control exists. The fields are set before
        /// SetupDataSources and UpdateDisplay because both read m_tool and m_job. m_toolType is
        /// recorded even when tool is null.
        /// </summary>
        public TraySetting(TemplateTrayInspect.TrayTool tool, ICogTool parent, JobContainer job)
        {
            InitializeComponent();
            m_toolType  = typeof(TemplateTrayInspect.TrayTool);
            m_tool      = tool;
            m_job       = job;
            m_parent    = parent;

            // Without a tool, data sources and the first display refresh are skipped, and
            // Tool_Changed is never subscribed.
            if (tool != null)
            {
                lblNote.Text = m_tool.Name;

                // Binding must come before UpdateDisplay, which selects combo entries by their
                // index in the same sorted option lists that are bound here.
                SetupDataSources();
                UpdateDisplay();
            }
        }

        #region Setup UI Components Data Sources
        /// <summary>
        /// Rebinds the mode combo and both shape combos to option lists sorted by DisplayName, and
        /// subscribes to the tool's Changed event. UpdateDisplay depends on this sort order,
        /// because it rebuilds the same sorted lists and uses a type's position in them as the
        /// combo index.
        /// </summary>
        private void SetupDataSources()
        {
            if (!(m_tool is TemplateTrayInspect.TrayTool tool))
                return;

            // Removing before adding keeps a single subscription if this method runs again.
            tool.Changed -= Tool_Changed;
            tool.Changed += Tool_Changed;

            // For example, options named "B" and "A" are listed as A at index 0 and B at index 1,
            // both in the combo and in every later lookup.
            var shapeOptionsMode = TemplateTrayInspect.TrayExtentsBase.GetOptions().OrderBy(o => o.DisplayName).ToList();
            // DataSource is cleared before reassignment so the combo rebinds to the new list.
            cmbCreateMode.DataSource = null;
            cmbCreateMode.DataSource = shapeOptionsMode;
            cmbCreateMode.DisplayMember = "DisplayName";

            var shapeOptionsShape = TemplateTrayInspect.TrayRegionBase.GetOptions().OrderBy(o => o.DisplayName).ToList();
            // The shape combo is cleared and rebound the same way as the mode combo above.
            cmbCreateShape.DataSource = null;
            cmbCreateShape.DataSource = shapeOptionsShape;
            cmbCreateShape.DisplayMember = "DisplayName";

            cmbPPShape.DataSource = null;
            // The part-present combo gets its own list copy so its selection does not follow the
            // inspection shape combo through a shared binding.
            cmbPPShape.DataSource = shapeOptionsShape.ToList();
            cmbPPShape.DisplayMember = "DisplayName";
        }

        /// <summary>
        /// Flags are combined with OR and tested with AND, so one notification can carry several
        /// flags and match both masks.
        /// </summary>
        private void Tool_Changed(object sender, CogChangedEventArgs e)
        {
            // Changes whose state flags hit this mask redraw the region graphics before the
            // display refresh below is considered.
            const long flags     = TemplateTrayInspect.TrayTool.SfInspectionExtents | TemplateTrayInspect.TrayTool.SfInspectionRegionShape | TemplateTrayInspect.TrayTool.SfPartPresentExtents | TemplateTrayInspect.TrayTool.SfPartPresentRegionShape | TemplateTrayInspect.TrayTool.SfIndependentPartPresentRegions;
            // Changes carrying any of these flags stop after the redraw and never queue an
            // UpdateDisplay.
            const long skipFlags = TemplateTrayInspect.TrayTool.SfInspectionInputImage | TemplateTrayInspect.TrayTool.SfPartPresentInputImage;

            if (!(m_tool is TemplateTrayInspect.TrayTool))
                return;

            // No redraw or panel refresh happens while the camera is online.
            if (m_job.Camera.Mode == CameraMode.Online)
                return;

            // While a graphical edit is open, the ShapeChanged subscription added by Editing
            // drives redraws, so tool notifications are ignored here.
            if (Editing) // We are actively editing the shape
                return;

            // Passing null sender and args makes Boundary_Changed take its plain DrawRegions path
            // instead of the temporary-shape path.
            if ((e.StateFlags & flags) != 0)
            {
                Boundary_Changed(null, null);
            }

            // For example, a change flagged SfInspectionExtents | SfInspectionInputImage reaches
            // the redraw step above and then stops here. SfInspectionExtents alone also queues
            // UpdateDisplay.
            if ((e.StateFlags & skipFlags) != 0)
                return;

            // Changed can fire off the UI thread, so the refresh is marshalled to the main thread
            // before any control is touched.
            EiService.MainThread.Invoke(new Action(UpdateDisplay));
        }
        #endregion

        #region Overrides
        public override void OnModeChanged(CameraMode mode)
        {
            // Offline enables the panel. Live enables it only while a graphical edit is open. Live
            // outside an edit, Online, and any other mode disable it.
            if (mode == CameraMode.Offline || (mode == CameraMode.Live && Editing))
                Enabled = true;
            else
                Enabled = false;
        }

        /// <summary>
        /// Copies the tool's state into the controls. Visibility is set from the dynamic-array flag
        /// first. Changed is then suspended while the combos, checkboxes and up-downs are filled,
        /// the independent part-present flag is enforced, and the input selectors, edit labels and
        /// count and option controls are prepared. Finally Changed is resumed and the control is
        /// resized.
        /// </summary>
        public override void UpdateDisplay()
        {
            if (!(m_tool is TemplateTrayInspect.TrayTool tool))
                return;

            // A collapsed or missing panel is not refreshed at all. The layout sizing at the end
            // also depends on Panel being non-null.
            if (Panel == null || !Panel.Expanded)
                return;

            // With a dynamic array, the array selector panel is shown and the mode combo, the edit
            // labels and the quantity, inspection option and part-present option panels are
            // hidden. A fixed array reverses this.
            rdoDynamicArray.Checked           = tool.UseDynamicLocationArray;
            pnlDynamicArray.Visible           = tool.UseDynamicLocationArray;
            cmbCreateMode.Visible             = !tool.UseDynamicLocationArray;
            lblEditBoundary.Visible           = !tool.UseDynamicLocationArray;
            pnlInspectionQuantity.Visible     = !tool.UseDynamicLocationArray;
            pnlInspectionOptions.Visible      = !tool.UseDynamicLocationArray;
            pnlPPOptions.Visible              = !tool.UseDynamicLocationArray;
            lblEditPartPresent.Visible        = !tool.UseDynamicLocationArray;

            // This label is set here and nowhere else, so it changes only when UpdateDisplay runs.
            lblNumRegions.Text = $"Tray pocket count: {tool.RegionCount}";

            // Every Changed source is suspended while controls are filled. Assigning
            // SelectedIndex, Checked and Value fires the control handlers, which write back into
            // the tool; without suspension each write would raise Changed and re-enter this
            // method.
            tool.SuspendChangedEvent();
            tool.InspectionExtents?.SuspendChangedEvent();
            tool.InspectionRegionShape?.SuspendChangedEvent();
            tool.PartPresentExtents?.SuspendChangedEvent();
            tool.PartPresentRegionShape?.SuspendChangedEvent();

            // Setup region shape controls
            var shapeOptions = TemplateTrayInspect.TrayRegionBase.GetOptions()
                .OrderBy(o => o.DisplayName).ToList();
            // The combo lists hold the same options in the same DisplayName order, so an index in
            // this list is the combo index. A null shape or an unlisted type gives IndexOf -1,
            // which clears the selection.
            cmbCreateShape.SelectedIndex = shapeOptions.Select(o => o.ItemType).ToList()
                .IndexOf(tool.InspectionRegionShape?.GetType());
            // cmbPPShape was bound to a copy of the same sorted list, so the same index mapping
            // applies to it.
            cmbPPShape.SelectedIndex     = shapeOptions.Select(o => o.ItemType).ToList()
                .IndexOf(tool.PartPresentRegionShape?.GetType());

            // Mode and shape can only be chosen once a displayed result holds at least one image,
            // because creating shapes sizes them from the inspection image.
            cmbCreateMode.Enabled  = HaveJobAndImage;
            cmbCreateShape.Enabled = HaveJobAndImage;

            // Setup part present region option controls
            var hasFixedArray               = !tool.IsInputLocationArrayACollectionOfRegions;
            cmbCreateShape.Visible          = hasFixedArray;
            lblOf.Visible                   = hasFixedArray;
            pnlInspectionSize.Visible       = hasFixedArray;

            // Independent part-present regions are only kept for fixed arrays. When the input
            // array is a collection of regions, this write turns the flag off on the tool itself,
            // not only in the UI.
            tool.IndependentPartPresentRegions &= hasFixedArray;
            // Checked is read from the tool after the write above. For a collection of regions the
            // checkbox is therefore hidden and unchecked. If the value changes,
            // chkIndependentPartPresent_CheckedChanged fires, and its write back happens while
            // Changed is suspended.
            chkIndependentPartPresent.Visible   = hasFixedArray;
            chkIndependentPartPresent.Checked   = tool.IndependentPartPresentRegions;
            // With independent regions off, the part-present shape combo and size panel are
            // disabled and hidden, so part-present regions are not sized separately in this panel.
            cmbPPShape.Enabled                  = tool.IndependentPartPresentRegions;
            pnlPPSizes.Enabled                  = tool.IndependentPartPresentRegions;
            pnlPartPresentShape.Visible         = tool.IndependentPartPresentRegions;
            pnlPPSizes.Visible                  = tool.IndependentPartPresentRegions;

            // The shapes are copied into locals because C# cannot pass a property by ref. The
            // setup methods never assign through the ref, so the tool's properties are left as
            // they are.
            var inspectionShape = tool.InspectionRegionShape;
            if (inspectionShape != null)
                SetupPocketSizeControls(ref inspectionShape);           // Setup the particular shape controls
            var partPresentShape = tool.PartPresentRegionShape;
            if (partPresentShape != null)
                SetupPPSizeControls(ref partPresentShape);

            // Setup options controls
            if (JobConfiguration != null)
            {
                // Each radio assignment can fire DisplayOptions_CheckedChanged, which stores the
                // mode of whichever button is checked at that moment. After all four assignments
                // that is the mode read here, so the configuration ends unchanged.
                chkDisplayLabels.Checked = JobConfiguration.DisplayLabels;
                rdoDisplayNormal.Checked = JobConfiguration.DisplayMode == TrayDisplayMode.Normal;
                rdoDisplayAll.Checked    = JobConfiguration.DisplayMode == TrayDisplayMode.All;
                rdoDisplayPassOnly.Checked = JobConfiguration.DisplayMode == TrayDisplayMode.PassOnly;
                rdoDisplayFailOnly.Checked = JobConfiguration.DisplayMode == TrayDisplayMode.FailOnly;

                // Setup input selectors
                cmbInspectionImage.DestinationPath = "InspectionInputImage";
                cmbInspectionImage.ToolBlock       = JobConfiguration.PreProcessingBlock;
                cmbInspectionImage.Tool            = tool;
                cmbInspectionImage.UpdateDisplay();

                cmbPartPresentImage.DestinationPath = "PartPresentInputImage";
                cmbPartPresentImage.ToolBlock       = JobConfiguration.PreProcessingBlock;
                cmbPartPresentImage.Tool            = tool;
                cmbPartPresentImage.UpdateDisplay();
            }
            else
            {
                chkDisplayLabels.Enabled   = false;
                rdoDisplayNormal.Enabled   = false;
                rdoDisplayPassOnly.Enabled = false;
                rdoDisplayFailOnly.Enabled = false;
            }

            // Setup dynamic array
            if (tool.UseDynamicLocationArray)
            {
                // "InputLocationArray" matches the tool property that DrawRegions reads in dynamic
                // mode. This block also runs without a configuration, and the null-conditional
                // then leaves ToolBlock null. Only this selector sets AllowNone.
                cmbDynamicArray.DestinationPath = "InputLocationArray";
                cmbDynamicArray.ToolBlock       = JobConfiguration?.PreProcessingBlock;
                cmbDynamicArray.Tool            = tool;
                cmbDynamicArray.AllowNone       = true;
                cmbDynamicArray.UpdateDisplay();
            }
            else
            {
                // Editing the inspection region needs an image, an arrangement and a shape all
                // present.
                lblEditBoundary.Enabled     = tool.InspectionInputImage != null &&
                                              tool.InspectionExtents != null &&
                                              tool.InspectionRegionShape != null;
                // The part-present label needs the independent flag, extents and a shape, but not
                // an image, because EditTrayPartPresentBoundary checks the part-present image
                // itself. In Windows Forms a disabled label raises no mouse events, so these
                // Enabled values gate the click handlers.
                lblEditPartPresent.Enabled  = tool.IndependentPartPresentRegions &&
                                              tool.PartPresentExtents != null &&
                                              tool.PartPresentRegionShape != null;

                // Setup number of region/rows/cols controls
                var listExtensions = TemplateTrayInspect.TrayExtentsBase.GetOptions()
                    .OrderBy(o => o.DisplayName).ToList();
                // The mode combo uses the same type-to-index mapping as the shape combos, against
                // the extents option list sorted the way SetupDataSources sorted it.
                cmbCreateMode.SelectedIndex = listExtensions.Select(o => o.ItemType).ToList()
                    .IndexOf(tool.InspectionExtents?.GetType());

                var inspectionExtents = tool.InspectionExtents;
                if (inspectionExtents != null)
                {
                    SetupPocketCountsControls(ref inspectionExtents);  // Setup the particular extents controls
                    SetupPocketOptionalControls(ref inspectionExtents); // Setup optional controls
                }

                // Part-present option checkboxes are prepared whenever part-present extents exist,
                // even with independent regions off. The lines below then hide their panel in that
                // case.
                var partPresentExtents = tool.PartPresentExtents;
                if (partPresentExtents != null)
                    SetupPPOptionalControls(ref partPresentExtents);

                // For the fixed-array case these lines override the visibility set near the top of
                // the method, so the part-present options and edit label show only with
                // independent regions on.
                pnlPPOptions.Enabled = tool.IndependentPartPresentRegions;
                pnlPPOptions.Visible = tool.IndependentPartPresentRegions;
                lblEditPartPresent.Visible = tool.IndependentPartPresentRegions;
            }

            // Child objects resume silently, and only the tool raises one Changed at the end.
            // Tool_Changed is then entered once instead of once per child.
            tool.InspectionExtents?.ResumeAndDoNotRaiseChangedEvent();
            tool.InspectionRegionShape?.ResumeAndDoNotRaiseChangedEvent();
            tool.PartPresentExtents?.ResumeAndDoNotRaiseChangedEvent();
            tool.PartPresentRegionShape?.ResumeAndDoNotRaiseChangedEvent();
            // This raises Changed from inside UpdateDisplay. Tool_Changed then queues another
            // UpdateDisplay on the main thread unless a skip flag is set or editing is active.
            tool.ResumeAndRaiseChangedEvent();

            // The control height follows the table layout bottom, and the host panel grows to fit
            // with a 3 pixel margin each.
            Height = pnlTableLayout.Bottom + 3;
            Panel.Height = Bottom + 3;
        }

        /// <summary>
        /// Shows one checkbox for each known optional key of the inspection extents and binds it to
        /// that property. All three are hidden first, so switching to an extents type that lacks an
        /// option hides its box.
        /// </summary>
        private void SetupPocketOptionalControls(ref TemplateTrayInspect.TrayExtentsBase extents)
        {
            if (extents == null)
                return;

            // Options are matched by the display key strings of the extents type. Keys not listed
            // here are ignored, and checkboxes for absent keys stay hidden.
            var options = extents.GetOptionalProperties();
            chkPocketRotate.Visible         = false;
            chkPocketCheckerboard.Visible   = false;
            chkPocketOffsetFirstRow.Visible = false;
            foreach (var kvp in options)
            {
                // Keys are compared with ==, which is exact and case-sensitive. A key spelled any
                // other way falls through every branch, and its checkbox stays hidden.
                if (kvp.Key == "Rotate Rectangle Regions")
                {
                    // The PropertyInfo is stored in Tag so the CheckedChanged handler can write
                    // back to whichever extents type is current without knowing its members.
                    chkPocketRotate.Tag      = kvp.Value;
                    // The cast assumes the option property is bool; any other type throws
                    // InvalidCastException.
                    chkPocketRotate.Checked  = (bool)kvp.Value.GetValue(extents);
                    chkPocketRotate.Visible  = true;
                }

                if (kvp.Key == "Checkerboard")
                {
                    chkPocketCheckerboard.Tag      = kvp.Value;
                    chkPocketCheckerboard.Checked  = (bool)kvp.Value.GetValue(extents);
                    chkPocketCheckerboard.Visible  = true;
                }

                if (kvp.Key == "Offset First Row")
                {
                    chkPocketOffsetFirstRow.Tag      = kvp.Value;
                    chkPocketOffsetFirstRow.Checked  = (bool)kvp.Value.GetValue(extents);
                    chkPocketOffsetFirstRow.Visible  = true;
                    // Offset First Row is only editable while Checkerboard is checked. The
                    // comparison reads chkPocketCheckerboard, which is only current if the
                    // Checkerboard key came earlier in the dictionary.
                    chkPocketOffsetFirstRow.Enabled  = chkPocketCheckerboard.Checked;
                }
            }
        }

        /// <summary>
        /// Shows the width, height or diameter up-down that the inspection shape exposes, each
        /// bound to its size property. For a shape whose size properties hold only a "Diameter"
        /// key, the width and height pairs stay hidden and only the diameter pair shows.
        /// </summary>
        private void SetupPocketSizeControls(ref TemplateTrayInspect.TrayRegionBase region)
        {
            if (region == null)
                return;

            // Size properties are matched by key the same way. The value is unboxed as double, and
            // the designer range on these up-downs is 0.01 to 100000.
            var properties = region.GetSizeProperties();

            // Setup controls
            lblPocketWidth.Visible    = false;
            nudPocketWidth.Visible    = false;
            lblPocketHeight.Visible   = false;
            nudPocketHeight.Visible   = false;
            lblPocketDiameter.Visible = false;
            nudPocketDiameter.Visible = false;
            foreach (var kvp in properties)
            {
                if (kvp.Key == "Width")
                {
                    // Tag is stored before Value because assigning Value raises ValueChanged, and
                    // nudPocketWidth_ValueChanged writes through whatever PropertyInfo the Tag
                    // holds. With Tag set first, that write returns the value just read to the
                    // same property while UpdateDisplay holds Changed.
                    nudPocketWidth.Tag   = kvp.Value;
                    nudPocketWidth.Value = (double)kvp.Value.GetValue(region);
                    lblPocketWidth.Visible    = true;
                    nudPocketWidth.Visible    = true;
                }

                if (kvp.Key == "Height")
                {
                    nudPocketHeight.Tag = kvp.Value;
                    nudPocketHeight.Value = (double)kvp.Value.GetValue(region);
                    lblPocketHeight.Visible   = true;
                    nudPocketHeight.Visible   = true;
                }

                if (kvp.Key == "Diameter")
                {
                    nudPocketDiameter.Tag   = kvp.Value;
                    nudPocketDiameter.Value = (double)kvp.Value.GetValue(region);
                    lblPocketDiameter.Visible = true;
                    nudPocketDiameter.Visible = true;
                }
            }
        }

        /// <summary>
        /// Shows the count, column and row up-downs for the keys the inspection extents expose. An
        /// extents type with "# Cols" and "# Rows" but no "Count" key shows the two grid pairs and
        /// leaves the count pair hidden.
        /// </summary>
        private void SetupPocketCountsControls(ref TemplateTrayInspect.TrayExtentsBase extents)
        {
            if (extents == null)
                return;

            // Count properties are unboxed as int. The designer range on these up-downs is 2 to
            // 1000, so a smaller or larger stored value lies outside what the control allows.
            var properties = extents.GetCountProperties();

            // Setup controls
            lblPocketCount.Visible = false;
            nudPocketCount.Visible = false;
            lblPocketCols.Visible  = false;
            nudPocketCols.Visible  = false;
            lblPocketRows.Visible  = false;
            nudPocketRows.Visible  = false;
            foreach (var kvp in properties)
            {
                if (kvp.Key == "Count")
                {
                    nudPocketCount.Tag   = kvp.Value;
                    // The int read from the property is widened to the up-down's double Value. The
                    // matching handler casts it back to int when it writes.
                    nudPocketCount.Value = (int)kvp.Value.GetValue(extents);
                    lblPocketCount.Visible = true;
                    nudPocketCount.Visible = true;
                }

                if (kvp.Key == "# Cols")
                {
                    nudPocketCols.Tag   = kvp.Value;
                    nudPocketCols.Value = (int)kvp.Value.GetValue(extents);
                    lblPocketCols.Visible  = true;
                    nudPocketCols.Visible  = true;
                }

                if (kvp.Key == "# Rows")
                {
                    nudPocketRows.Tag   = kvp.Value;
                    nudPocketRows.Value = (int)kvp.Value.GetValue(extents);
                    lblPocketRows.Visible  = true;
                    nudPocketRows.Visible  = true;
                }
            }
        }

        /// <summary>
        /// Mirrors SetupPocketOptionalControls for the part-present extents, using the same three
        /// keys. It binds the PP checkboxes, whose handlers write to PartPresentExtents instead.
        /// </summary>
        private void SetupPPOptionalControls(ref TemplateTrayInspect.TrayExtentsBase extents)
        {
            if (extents == null)
                return;

            var options = extents.GetOptionalProperties();

            // Setup controls
            chkPPRotate.Visible         = false;
            chkPPCheckerboard.Visible   = false;
            chkPPOffsetFirstRow.Visible = false;
            foreach (var kvp in options)
            {
                if (kvp.Key == "Rotate Rectangle Regions")
                {
                    chkPPRotate.Tag      = kvp.Value;
                    chkPPRotate.Checked  = (bool)kvp.Value.GetValue(extents);
                    chkPPRotate.Visible  = true;
                }

                if (kvp.Key == "Checkerboard")
                {
                    chkPPCheckerboard.Tag      = kvp.Value;
                    chkPPCheckerboard.Checked  = (bool)kvp.Value.GetValue(extents);
                    chkPPCheckerboard.Visible  = true;
                }

                if (kvp.Key == "Offset First Row")
                {
                    chkPPOffsetFirstRow.Tag      = kvp.Value;
                    chkPPOffsetFirstRow.Checked  = (bool)kvp.Value.GetValue(extents);
                    chkPPOffsetFirstRow.Visible  = true;
                }
            }
        }

        /// <summary>
        /// Mirrors SetupPocketSizeControls for the part-present shape. The PP up-downs' handlers
        /// write to PartPresentRegionShape.
        /// </summary>
        private void SetupPPSizeControls(ref TemplateTrayInspect.TrayRegionBase region)
        {
            if (region == null)
                return;

            var properties = region.GetSizeProperties();

            // Setup controls
            lblPPWidth.Visible    = false;
            nudPPWidth.Visible    = false;
            lblPPHeight.Visible   = false;
            nudPPHeight.Visible   = false;
            lblPPDiameter.Visible = false;
            nudPPDiameter.Visible = false;
            foreach (var kvp in properties)
            {
                if (kvp.Key == "Width")
                {
                    nudPPWidth.Tag   = kvp.Value;
                    nudPPWidth.Value = (double)kvp.Value.GetValue(region);
                    lblPPWidth.Visible    = true;
                    nudPPWidth.Visible    = true;
                }

                if (kvp.Key == "Height")
                {
                    nudPPHeight.Tag = kvp.Value;
                    nudPPHeight.Value = (double)kvp.Value.GetValue(region);
                    lblPPHeight.Visible   = true;
                    nudPPHeight.Visible   = true;
                }

                if (kvp.Key == "Diameter")
                {
                    nudPPDiameter.Tag   = kvp.Value;
                    nudPPDiameter.Value = (double)kvp.Value.GetValue(region);
                    lblPPDiameter.Visible = true;
                    nudPPDiameter.Visible = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// This handler is shared by the arrangement, shape and part-present shape combos. It stops
        /// when no shape is chosen, or when independent part-present regions are on and their shape
        /// is unset.
        /// </summary>
        public void SelectedShape_Changed(object sender, EventArgs e)
        {
            // The combos raise SelectionChangeCommitted, which Windows Forms raises for user
            // choices and not for a SelectedIndex set in code. UpdateDisplay's own index
            // assignments therefore do not re-enter this handler.
            if (!(m_tool is TemplateTrayInspect.TrayTool tool))
                return;

            // A missing mode is allowed and passed on. SynchronizeSelectedModeAndTool then leaves
            // the extents as they are.
            var selectedMode    = cmbCreateMode.SelectedItem as TemplateTrayInspect.SelectableListItemInfo;
            var selectedShape   = cmbCreateShape.SelectedItem as TemplateTrayInspect.SelectableListItemInfo;
            if (selectedShape == null)
                return;

            var selectedPPShape = cmbPPShape.SelectedItem as TemplateTrayInspect.SelectableListItemInfo;
            if (tool.IndependentPartPresentRegions && selectedPPShape == null)
                return;

            // Changed is held for the whole synchronization so the tool reports one change after
            // the extents and shapes are replaced.
            tool.SuspendChangedEvent();
            
            // With independent regions off, selectedPPShape may be null, and synchronization then
            // keeps the current part-present shape.
            SynchronizeSelectedModeAndTool(selectedMode, selectedShape, selectedPPShape);

            tool.ResumeAndRaiseChangedEvent();

            // UpdateDisplay is called directly as well, because Tool_Changed may skip its own
            // refresh while editing or online.
            UpdateDisplay();
        }

        /// <summary>
        /// Brings the tool's extents and shapes in line with the chosen items, inspection first and
        /// part-present second, and sizes new objects from the image bounds. shape must not be
        /// null, and every caller here checks that first. A missing inspection image logs and
        /// changes nothing. A missing part-present image logs after the inspection changes have
        /// already been applied.
        /// </summary>
        private void SynchronizeSelectedModeAndTool(TemplateTrayInspect.SelectableListItemInfo mode,
                                                    TemplateTrayInspect.SelectableListItemInfo shape,
                                                    TemplateTrayInspect.SelectableListItemInfo shapePP)
        {
            if (!(m_tool is TemplateTrayInspect.TrayTool tool))
                return;

            if (tool.InspectionInputImage == null)
            {
                ToolSettingContent.Log.Error("No Inspection image. Please select an image or shapshot/re-run job.");
                return;
            }

            // The image corners are mapped from pixel space into the image's selected space, so
            // default sizes and centers are in the same units as the regions. With corners at
            // (0,0) and (640,480) and an identity transform, width is 640 and height 480.
            tool.InspectionInputImage.GetTransform(".", "#").MapPoint(0, 0, out var minX, out var minY);
            tool.InspectionInputImage.GetTransform(".", "#").MapPoint(tool.InspectionInputImage.Width,
                                                                      tool.InspectionInputImage.Height,
                                                                      out var maxX, out var maxY);
            // Abs keeps width and height positive when the transform flips an axis.
            var width  = Math.Abs(maxX - minX);
            var height = Math.Abs(maxY - minY);

            // Check mode (i.e. region configuration)
            if (mode != null)
            {
                // Extents are only replaced when the selected arrangement differs in type, so an
                // unchanged choice keeps the user's existing layout.
                if (tool.InspectionExtents?.GetType() != mode.ItemType)
                {
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // item type. An instance that is not a TrayExtentsBase is dropped, and the old
                    // extents stay.
                    if (Activator.CreateInstance(mode.ItemType) is TemplateTrayInspect.TrayExtentsBase tExt)
                        tool.InspectionExtents = tExt;
                }
            }

            // Check shape
            if (tool.InspectionRegionShape == null ||
                tool.InspectionRegionShape?.GetType() != shape.ItemType)
            {
                // A new shape gets a default size of one tenth of the image. On a 640 by 480 image
                // that is 64 by 48.
                if (Activator.CreateInstance(shape.ItemType) is TemplateTrayInspect.TrayRegionBase tShape)
                {
                    tShape.SetDefaultWidthHeight(width * .1, height * .1);
                    tool.InspectionRegionShape = tShape;
                }
            }

            // Check for proper shape defaults
            if (tool.InspectionExtents?.ShapeInitialized == false &&
                tool.InspectionRegionShape != null)
            {
                // The default extent span leaves room for one shape, so the outer regions stay
                // inside the image. With width 640 and a 64 wide shape the span is 576; a shape
                // wider than the image falls back to the full width.
                var tempW = width - tool.InspectionRegionShape.GetShapeWidth();
                // This block runs only when extents exist and report ShapeInitialized as false;
                // null extents give null from ?. and skip it. A 700 wide shape on a 640 wide image
                // gives -60, so the span falls back to 640.
                if (tempW < 0)
                    tempW = width;
                // Height follows the same rule: a 48 tall shape on a 480 tall image gives a span
                // of 432.
                var tempH = height - tool.InspectionRegionShape.GetShapeHeight();
                if (tempH < 0)
                    tempH = height;

                // Default extents are centered on the image midpoint and only applied while the
                // extents report ShapeInitialized as false.
                tool.InspectionExtents.SetDefaultExtents((minX + maxX) / 2, (minY + maxY) / 2, tempW, tempH);
            }

            // Check part present region
            if (tool.PartPresentInputImage == null)
            {
                // Returning here keeps the inspection extents and shape set above and skips only
                // the part-present steps.
                ToolSettingContent.Log.Error("No part present image. Please select an image or snapshot/re-run job.");
                return;
            }

            tool.PartPresentInputImage.GetTransform(".", "#").MapPoint(0, 0, out var minXP, out var minYP);
            tool.PartPresentInputImage.GetTransform(".", "#").MapPoint(tool.PartPresentInputImage.Width,
                                                                       tool.PartPresentInputImage.Height,
                                                                       out var maxXP, out var maxYP);
            // Part-present bounds come from the part-present image's own transform, so its default
            // extents can differ from the inspection ones when the two images differ.
            var widthP  = Math.Abs(maxXP - minXP);
            var heightP = Math.Abs(maxYP - minYP);

            // Check part present mode (i.e. region configuration)
            if ((tool.InspectionExtents != null && tool.PartPresentExtents == null) ||
                (tool.PartPresentExtents != null && tool.PartPresentExtents.GetType() != tool.InspectionExtents.GetType()))
            {
                // The part-present extents become a Copy of the inspection extents when they are
                // missing or use a different arrangement type. An existing set of the same type
                // keeps its own layout.
                tool.PartPresentExtents = tool.InspectionExtents.Copy();
            }

            // Check part present shapes
            if (shapePP != null && tool.IndependentPartPresentRegions)
            {
                // A new part-present shape is created only for independent regions with a chosen
                // shape, and only when its type differs. Otherwise the current shape stays.
                if (tool.PartPresentRegionShape == null || tool.PartPresentRegionShape.GetType() != shapePP.ItemType)
                {
                    if (Activator.CreateInstance(shapePP.ItemType) is TemplateTrayInspect.TrayRegionBase shape2)
                    {
                        // The part-present default size is one tenth of the inspection image, not
                        // of the part-present image.
                        shape2.SetDefaultWidthHeight(width * .1, height * .1);
                        tool.PartPresentRegionShape = shape2;
                    }
                }
            }

            // Check part present defaults
            if (tool.PartPresentExtents?.ShapeInitialized == false && tool.PartPresentRegionShape != null)
            {
                // This uses the same span rule as the inspection defaults, measured on the
                // part-present image.
                var tempW = widthP - tool.PartPresentRegionShape.GetShapeWidth();
                if (tempW < 0)
                    tempW = widthP;
                var tempH = heightP - tool.PartPresentRegionShape.GetShapeHeight();
                if (tempH < 0)
                    tempH = heightP;

                // With a 640 by 480 part-present image at the origin and a 64 by 48 shape, the
                // extents are centered at (320, 240) with a span of 576 by 432.
                tool.PartPresentExtents.SetDefaultExtents((minXP + maxXP) / 2, (minYP + maxYP) / 2, tempW, tempH);
            }
        }

        /// <summary>
        /// This builds the right-click menu for an edit label. Graphical Edit opens the region editor
        /// of the clicked label: part-present for its label, inspection otherwise. Precision Edit is
        /// offered only when the extents supply an editor type and the control is hosted in a panel.
        /// </summary>
        private void HandleRightClick(object sender, MouseEventArgs e,
                                      string title, Type editorType, ICogShape shape)
        {
            var menu = new ContextMenu();
            menu.MenuItems.Add(new MenuItem("Graphical Edit", (s, ev) =>
            {
                if (sender == lblEditPartPresent)
                    EditTrayPartPresentBoundary();
                else
                    EditTrayInspectionBoundary();
            }));
            // Precision editing needs Panel because the editor window is aligned against it below.
            if (Panel != null && editorType != null)
            {
                menu.MenuItems.Add(new MenuItem("Precision Edit", (s, ev) =>
                {
                    // Close all other precision editors
                    if (CloseableDisplay.DisplayVisible(typeof(RegionEditDisplay)))
                        CloseableDisplay.VisibleDisplays.OfType<RegionEditDisplay>().FirstOrDefault()?.Close();
                    // The as-cast gives null when the created or activated display is not a
                    // RegionEditDisplay, and the next check handles that.
                    var regEdit = CloseableDisplay.CreateOrActivateCloseableDisplay(
                        typeof (RegionEditDisplay)) as RegionEditDisplay;
                    // Handlers are attached only when the editor accepts the type and shape.
                    // RegionEditor_Closed removes them and disposes the editor.
                    if (regEdit != null && regEdit.SetTypeAndShape(editorType, shape))
                    {
                        // The Closed and Shape.Changed handlers are attached before Show, so no
                        // change made in the editor is missed.
                        regEdit.Closed += RegionEditor_Closed;
                        regEdit.Shape.Changed += PrecisionEditor_ShapeChanged;
                        regEdit.AlignDisplay(Panel, System.Drawing.ContentAlignment.TopRight, System.Drawing.ContentAlignment.TopLeft);
                        regEdit.Title = title;
                        regEdit.Show();
                    }
                }));
            }
            else
            {
                // A disabled item keeps the menu layout the same when precision editing is not
                // available.
                menu.MenuItems.Add(new MenuItem("Precision Edit") {Enabled = false});
            }
            // e.Location is relative to the clicked label, so the menu opens where the user
            // clicked. The cast expects sender to be a Control.
            menu.Show((Control)sender, e.Location);
        }

        #region Edit Controls Events
        /// <summary>
        /// A left click starts a graphical edit and a right click opens the edit menu; other
        /// buttons do nothing. The menu title includes the tool name, so a tool named "Tray1" gives
        /// "Edit Tray1 Shape".
        /// </summary>
        public void EditInspectionBoundary_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                EditTrayInspectionBoundary();
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (m_tool is TemplateTrayInspect.TrayTool tool)
                    HandleRightClick(sender, e, "Edit " + tool.Name + " Shape", 
                                                tool.InspectionExtents?.EditorType, tool.InspectionExtents.ExtentsShape);
            }
        }

        [ExcludeFromCodeCoverage]
        private void RegionEditor_Closed(object sender, EventArgs e)
        {
            // The editor raising Closed is the one being detached and disposed. Its Shape must
            // still be reachable here to remove the change handler.
            var regEdit = (RegionEditDisplay) sender;
            regEdit.Closed      -= RegionEditor_Closed;
            regEdit.Shape.Changed -= PrecisionEditor_ShapeChanged;
            regEdit.Dispose();
        }

        /// <summary>
        /// A forced draw passes both draw conditions in DrawRegions, so both inspection and
        /// part-present regions are repainted.
        /// </summary>
        private void PrecisionEditor_ShapeChanged(object sender, CogChangedEventArgs e)
        {
            // Precision-editor changes redraw all regions only outside a graphical edit. During a
            // graphical edit, Boundary_Changed already redraws.
            if (!Editing)
                DrawRegions(null, null, true);
        }

        /// <summary>
        /// Handles the mouse buttons the same way as the inspection label, but for the part-present
        /// region and its extents.
        /// </summary>
        public void EditPartPresentBoundary_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                EditTrayPartPresentBoundary();
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (m_tool is TemplateTrayInspect.TrayTool tool)
                    HandleRightClick(sender, e, "Edit " + tool.Name + " Shape", 
                                                tool.PartPresentExtents?.EditorType, 
                                                tool.PartPresentExtents.ExtentsShape);
            }
        }

        protected void EditBoundaryGraphically(ICogImage image, TemplateTrayInspect.TrayExtentsBase extents)
        {
        }

        protected void EditTrayInspectionBoundary()
        {
            // Ends any open edit, checks the image and both selections, and synchronizes the tool.
            // It then preselects the extents shape, attaches the display events and begins the
            // edit on the inspection image.
            if (!(m_tool is TemplateTrayInspect.TrayTool tool))
                return;

            // Editing is cleared first so the result display handlers are detached before they may
            // be attached again below, keeping a single subscription.
            Editing = false;

            // The checks come after Editing is cleared, so a failed start still leaves no earlier
            // edit handlers attached.
            if (tool.InspectionInputImage == null)
            {
                ToolSettingContent.Log.Error("No Inspection image. Please select an image.");
                return;
            }

            // Both selections are required here, while SelectedShape_Changed accepts a missing
            // mode.
            if (!(cmbCreateMode.SelectedItem is TemplateTrayInspect.SelectableListItemInfo selectedMode) ||
                !(cmbCreateShape.SelectedItem is TemplateTrayInspect.SelectableListItemInfo selectedShape))
            {
                ToolSettingContent.Log.Error("Invalid inspection region configuration. " +
                                             "Please select an arrangement and shape for the inspection region");
                return;
            }

            // Need to create (an empty) InspectionExtents and TrayRegionBase
            SynchronizeSelectedModeAndTool(selectedMode, selectedShape, null);

            // Synchronization can still leave the extents null, for example when the mode item's
            // type does not produce a TrayExtentsBase, so they are checked again.
            if (tool.InspectionExtents == null)
            {
                ToolSettingContent.Log.Error("No inspection region defined. Please define the inspection region");
                return;
            }

            // The extents shape is preselected so its handles are active as soon as the edit
            // begins.
            if (tool.InspectionExtents.ExtentsShape is ICogGraphicInteractive inter)
                inter.Selected = true;

            // Editing must be true before BeginEdit so the ShapeChanged, EditAccepted and
            // EditCanceled handlers are attached when the display starts raising them.
            Editing = true;
            // False routes the dragged shape to the inspection regions in Boundary_Changed and
            // DrawRegions.
            EditingPartPresentExtents = false;
            // BeginEdit receives the extents object and the PropertyInfo of its ExtentsShape
            // property, so the display edits that property on this extents instance.
            IRD?.BeginEdit(tool.InspectionInputImage, tool.InspectionExtents, 
                           typeof(TemplateTrayInspect.TrayExtentsBase).GetProperty("ExtentsShape"), 
                           false, false);

            // This draws the regions once at the start, before any shape change arrives.
            Boundary_Changed(null, null);
        }

        protected void EditTrayPartPresentBoundary()
        {
            // Follows the same sequence as the inspection edit, on the part-present image and
            // extents. It also checks that a part-present shape is chosen when the regions are
            // independent.
            if (!(m_tool is TemplateTrayInspect.TrayTool tool))
                return;

            // This path needs the result display up front because BeginEdit below is called
            // without a null check.
            if (IRD == null)
                return;

            // Editing is cleared only after the display check, so a missing display returns with
            // the edit state untouched.
            Editing = false;

            if (tool.PartPresentInputImage == null)
            {
                ToolSettingContent.Log.Error("No Part Present image. Please select an image.");
                return;
            }

            // The inspection selections are also required because synchronization handles the
            // inspection extents and shape before the part-present ones.
            if (!(cmbCreateMode.SelectedItem is TemplateTrayInspect.SelectableListItemInfo selectedMode) ||
                !(cmbCreateShape.SelectedItem is TemplateTrayInspect.SelectableListItemInfo selectedShape))
            {
                ToolSettingContent.Log.Error("Invalid inspection region configuration. " +
                                             "Please select an arrangement and shape for the inspection region");
                return;
            }

            var selectedShapePP = cmbPPShape.SelectedItem as TemplateTrayInspect.SelectableListItemInfo;
            if (tool.IndependentPartPresentRegions && selectedShapePP == null)
            {
                ToolSettingContent.Log.Error("Invalid part present shape selected. " +
                                             "Please select shape for the part present regions");
                return;
            }

            // Need to create (an empty) PartPresentExtents and TrayRegionBase
            SynchronizeSelectedModeAndTool(selectedMode, selectedShape, selectedShapePP);

            // Without inspection extents, synchronization has nothing to copy, so the part-present
            // extents can still be null here.
            if (tool.PartPresentExtents == null)
            {
                ToolSettingContent.Log.Error("No part present region defined. Please define the part present region");
                return;
            }

            if (tool.PartPresentExtents.ExtentsShape is ICogGraphicInteractive inter)
                inter.Selected = true;

            Editing = true;
            // This flag tells Boundary_Changed and DrawRegions to route the live shape to the
            // part-present regions.
            EditingPartPresentExtents = true;
            IRD.BeginEdit(tool.PartPresentInputImage, tool.PartPresentExtents, 
                          typeof(TemplateTrayInspect.TrayExtentsBase).GetProperty("ExtentsShape"), false, false);

            // With EditingPartPresentExtents true, this first draw paints only the part-present
            // regions, and only when they are independent.
            Boundary_Changed(null, null);
        }

        private void ImageResultDisplay_EditCanceled(object sender, EventArgs e)
        {
            // Cancelling the graphical edit also closes any open precision editor so it cannot
            // change a shape that is no longer being edited.
            if (CloseableDisplay.DisplayVisible(typeof(RegionEditDisplay)))
                CloseableDisplay.VisibleDisplays.OfType<RegionEditDisplay>().FirstOrDefault()?.Close();

            // Clearing the flag detaches ShapeChanged, EditAccepted and EditCanceled, so later
            // events from the display no longer reach this panel.
            Editing = false;

            Boundary_Changed(null, null);
        }

        private void ImageResultDisplay_EditAccepted(object sender, EventArgs e)
        {
            if (CloseableDisplay.DisplayVisible(typeof(RegionEditDisplay)))
                CloseableDisplay.VisibleDisplays.OfType<RegionEditDisplay>().FirstOrDefault()?.Close();

            // The precision editor is closed before this type check, so it closes even when the
            // tool is not a tray tool.
            if (!(m_tool is TemplateTrayInspect.TrayTool tool))
                return;

            // Editing is cleared before copying, so the final Boundary_Changed draws through the
            // plain path, which does nothing unless forced.
            Editing = false;

            // When part-present regions are not independent, accepting an inspection edit copies
            // the inspection extents onto the part-present extents so both stay identical.
            if (!EditingPartPresentExtents && !tool.IndependentPartPresentRegions)
                tool.PartPresentExtents = tool.InspectionExtents.Copy();

            Boundary_Changed(null, null);
        }

        /// <summary>
        /// Handles ShapeChanged from the result display during an edit, and is also called with
        /// null arguments from this class. Because of the HaveJobAndImage check, nothing is drawn
        /// until a result holding an image is displayed.
        /// </summary>
        private void Boundary_Changed(object sender, CogChangedEventArgs e)
        {
            if (!(m_tool is TemplateTrayInspect.TrayTool))
                return;

            if (!HaveJobAndImage)
                return;

            // During an edit, the sender is the shape being dragged. It is drawn in place of the
            // stored extents shape so regions follow the drag before the edit is accepted.
            if (Editing && sender is ICogShape shape)
            {
                // The precision editor is pointed at the dragged shape first, so its fields follow
                // the drag along with the redrawn regions.
                UpdatePrecisionEditorWindowShape(shape);

                // The shape goes to the temporary parameter of the region set being edited. The
                // other set, if drawn at all, uses its stored shape.
                if (EditingPartPresentExtents)
                    DrawRegions(null, shape);
                else
                    DrawRegions(shape);
            }
            else
                DrawRegions();
        }

        /// <summary>
        /// Only the first visible RegionEditDisplay is updated. When none is visible, nothing
        /// happens.
        /// </summary>
        private void UpdatePrecisionEditorWindowShape(ICogShape shape)
        {
            if (CloseableDisplay.DisplayVisible(typeof(RegionEditDisplay)))
            {
                var precEditor = CloseableDisplay.VisibleDisplays.OfType<RegionEditDisplay>().FirstOrDefault();
                // The handler is removed before the swap and re-added to the new shape, so the
                // precision editor listens to exactly one shape and an old shape's changes cannot
                // trigger redraws.
                precEditor.Shape.Changed -= PrecisionEditor_ShapeChanged;
                precEditor.Shape = shape;
                precEditor.Shape.Changed += PrecisionEditor_ShapeChanged;
            }
        }

        /// <summary>
        /// Regions are redrawn only while editing or when forced. Inspection regions are drawn
        /// solid at 3 pixels and part-present regions dashed. Both use the REGION_SHAPES group,
        /// which is cleared on each call, while labels go to REGION_LABELS, which is not cleared
        /// here.
        /// </summary>
        private void DrawRegions(ICogShape temporaryInspectionShape = null, ICogShape temporaryPartPresentShape = null,
                                 bool forceDraw = false)
        {
            // Clears both region graphic groups and repaints inspection regions, part-present
            // regions or both. An inspection edit draws only inspection regions, a part-present
            // edit draws only part-present ones, and a forced draw paints both. Temporary shapes
            // replace the stored shapes for the set being edited.
            if (!(m_tool is TemplateTrayInspect.TrayTool tool))
                return;

            if (!HaveJobAndImage)
                return;

            if (IRD == null)
                return;

            // Outside an edit nothing is drawn unless forced, so routine tool changes do not
            // overwrite result graphics.
            if (!forceDraw && !Editing)
                return;

            IRD.ClearGraphics("REGION_SHAPES");
            IRD.ClearGraphics("REGION_LABELS");

            // Both groups are cleared before this check, so a missing inspection image leaves no
            // region graphics at all, including part-present ones.
            if (tool.InspectionInputImage == null)
                return;

            if (forceDraw || (Editing && !EditingPartPresentExtents))
            {
                IEnumerable<TemplateTrayInspect.CogRegionAndLabel> regions;
                // A fixed array builds regions from the extents, passing the temporary shape used
                // during a drag. A dynamic array takes regions from the input location array via
                // the job configuration.
                if (!(tool.UseDynamicLocationArray))
                {
                    if (tool.InspectionExtents == null)
                        return;

                    regions = tool.InspectionExtents.GetRegions(tool.InspectionRegionShape, 
                                                                temporaryInspectionShape);
                }
                else
                {
                    if (tool.InputLocationArray == null)
                        return;

                    // In dynamic mode both region sets come from the same location array and
                    // differ only in the shape passed. Temporary shapes are not used.
                    regions = JobConfiguration.GetRegionsForLocationArray(tool, 
                                                                          tool.InspectionRegionShape);
                }

                // Each region adds its shape to REGION_SHAPES and, with labels on, its label to
                // REGION_LABELS. Both groups are cleared at the start of every call.
                foreach (var region in regions)
                {
                    var inter = region.Region.Value as ICogGraphicInteractive;
                    // Each graphic takes the image's selected space so it lines up with the
                    // regions in the same coordinates as the image.
                    inter.SelectedSpaceName = tool.InspectionInputImage.SelectedSpaceName;
                    inter.LineStyle = CogGraphicLineStyleConstants.Solid;
                    // The width is set in screen pixels, so the outline keeps the same thickness
                    // at any zoom.
                    inter.LineWidthInScreenPixels = 3;
                    IRD.AddStaticGraphic(inter, "REGION_SHAPES");

                    // DisplayLabels is read for each region, so a change to it shows at the next
                    // draw without any other refresh.
                    if (JobConfiguration.DisplayLabels)
                    {
                        var lab = region.Label.Value;
                        lab.SelectedSpaceName = tool.InspectionInputImage.SelectedSpaceName;
                        IRD.AddStaticGraphic(lab, "REGION_LABELS");
                    }
                }
            }

            // Part-present regions are drawn only when they are independent, have extents (for a
            // fixed array) and have an image.
            if (!(tool.IndependentPartPresentRegions) ||
                (!(tool.UseDynamicLocationArray) && tool.PartPresentExtents == null) ||
                  tool.PartPresentInputImage == null)
            {
                return;
            }

            // For example, during a part-present edit the inspection block above is skipped and
            // this block draws the dragged shape. During an inspection edit this block is skipped.
            if (forceDraw || (Editing && EditingPartPresentExtents))
            {
                IEnumerable<TemplateTrayInspect.CogRegionAndLabel> regions;
                if (!(tool.UseDynamicLocationArray))
                {
                    if (tool.InspectionExtents == null)
                        return;

                    regions = tool.PartPresentExtents.GetRegions(tool.PartPresentRegionShape, 
                                                                 temporaryPartPresentShape);
                }
                else
                {
                    if (tool.InputLocationArray == null)
                        return;

                    regions = JobConfiguration.GetRegionsForLocationArray(tool, 
                                                                          tool.PartPresentRegionShape);
                }

                foreach (var region in regions)
                {
                    var inter = region.Region.Value as ICogGraphicInteractive;
                    inter.SelectedSpaceName = tool.PartPresentInputImage.SelectedSpaceName;
                    // Part-present outlines are dashed and keep the graphic's own line width,
                    // which sets them apart from the solid 3 pixel inspection outlines.
                    inter.LineStyle = CogGraphicLineStyleConstants.Dash;
                    IRD.AddStaticGraphic(inter, "REGION_SHAPES");

                    if (JobConfiguration.DisplayLabels)
                    {
                        var lab = region.Label.Value;
                        lab.SelectedSpaceName = tool.PartPresentInputImage.SelectedSpaceName;
                        // The PP- prefix separates part-present labels from inspection labels,
                        // which may share the same text.
                        lab.Text = "PP-" + lab.Text;
                        // With labels on, a label whose text is "A1" is added as "PP-A1".
                        IRD.AddStaticGraphic(lab, "REGION_LABELS");
                    }
                }
            }
        }

        private void nudPocketCount_ValueChanged(object sender, EventArgs e)
        {
            // Each value handler writes through the PropertyInfo kept in the control's Tag by the
            // setup methods. Nothing is written before setup has stored one, or when the target
            // object is missing.
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                // InspectionExtents is read on each event, so after SynchronizeSelectedModeAndTool
                // replaces the extents, the write goes to the new object.
                var option = tool.InspectionExtents;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            // The up-down value is converted to int because the count properties
                            // were read as int.
                            ctlTagProp.SetValue(option, (int) nudPocketCount.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The designer range of 2 to 1000 bounds the column counts a user can enter here.
        /// </summary>
        private void nudPocketCols_ValueChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.InspectionExtents;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, (int) nudPocketCols.Value);
                        }
                    }
                }
            }
        }

        private void nudPocketRows_ValueChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.InspectionExtents;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, (int) nudPocketRows.Value);
                        }
                    }
                }
            }
        }

        private void nudPocketWidth_ValueChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                // DrawRegions passes this shape to GetRegions for the inspection regions, so the
                // next draw uses the new width.
                var option = tool.InspectionRegionShape;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            // Sizes are written as double to match how they were read in
                            // SetupPocketSizeControls.
                            ctlTagProp.SetValue(option, (double) nudPocketWidth.Value);
                        }
                    }
                }
            }
        }

        private void nudPocketHeight_ValueChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.InspectionRegionShape;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, (double) nudPocketHeight.Value);
                        }
                    }
                }
            }
        }

        private void nudPocketDiameter_ValueChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.InspectionRegionShape;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, (double) nudPocketDiameter.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checkbox handlers write the bool Checked straight into the option property. The setup
        /// methods read these properties as bool, so the types match.
        /// </summary>
        private void chkPocketRotate_CheckedChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.InspectionExtents;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, chkPocketRotate.Checked);
                        }
                    }
                }
            }
        }

        private void chkPocketCheckerboard_CheckedChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.InspectionExtents;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            // Offset First Row is enabled or disabled only in
                            // SetupPocketOptionalControls, so it follows this box once
                            // UpdateDisplay runs again.
                            ctlTagProp.SetValue(option, chkPocketCheckerboard.Checked);
                        }
                    }
                }
            }
        }

        private void chkPocketOffsetFirstRow_CheckedChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.InspectionExtents;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, chkPocketOffsetFirstRow.Checked);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Part-present size handlers write into PartPresentRegionShape and return silently while
        /// no part-present shape exists.
        /// </summary>
        private void nudPPWidth_ValueChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.PartPresentRegionShape;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, (double) nudPPWidth.Value);
                        }
                    }
                }
            }
        }

        private void nudPPHeight_ValueChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.PartPresentRegionShape;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, (double) nudPPHeight.Value);
                        }
                    }
                }
            }
        }

        private void nudPPDiameter_ValueChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.PartPresentRegionShape;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, (double) nudPPDiameter.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Part-present option handlers write into PartPresentExtents, mirroring the inspection
        /// handlers.
        /// </summary>
        private void chkPPRotate_CheckedChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.PartPresentExtents;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, chkPPRotate.Checked);
                        }
                    }
                }
            }
        }

        private void chkPPCheckerboard_CheckedChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.PartPresentExtents;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, chkPPCheckerboard.Checked);
                        }
                    }
                }
            }
        }

        private void chkPPOffsetFirstRow_CheckedChanged(object sender, EventArgs e)
        {
            if (Tool is TemplateTrayInspect.TrayTool tool)
            {
                var option = tool.PartPresentExtents;
                if (option != null)
                {
                    if (sender is Control control)
                    {
                        if (control.Tag is PropertyInfo ctlTagProp)
                        {
                            ctlTagProp.SetValue(option, chkPPOffsetFirstRow.Checked);
                        }
                    }
                }
            }
        }

        private void chkIndependentPartPresent_CheckedChanged(object sender, EventArgs e)
        {
            // Changing this flag does not refresh the panel here. The tool's Changed event drives
            // the refresh through Tool_Changed.
            if (Tool is TemplateTrayInspect.TrayTool tool)
                tool.IndependentPartPresentRegions = chkIndependentPartPresent.Checked;
        }

        /// <summary>
        /// The setting is only stored here. Regions show the new label setting at the next
        /// DrawRegions call.
        /// </summary>
        private void chkDisplayLabels_CheckedChanged(object sender, EventArgs e)
        {
            if (JobConfiguration == null)
                return;

            JobConfiguration.DisplayLabels = chkDisplayLabels.Checked;
        }

        /// <summary>
        /// All four display radio buttons share this handler. It also runs for the button being
        /// unchecked, but the chain always stores the mode of whichever button is checked.
        /// </summary>
        private void DisplayOptions_CheckedChanged(object sender, EventArgs e)
        {
            if (JobConfiguration == null)
                return;

            // Clicking "Fail only" while "Normal" is checked fires this handler twice, once for
            // each button. Both times Fail only is the checked button, so FailOnly is stored.
            if (rdoDisplayNormal.Checked)
                JobConfiguration.DisplayMode = TrayDisplayMode.Normal;
            else if (rdoDisplayAll.Checked)
                JobConfiguration.DisplayMode = TrayDisplayMode.All;
            else if (rdoDisplayPassOnly.Checked)
                JobConfiguration.DisplayMode = TrayDisplayMode.PassOnly;
            else if (rdoDisplayFailOnly.Checked)
                JobConfiguration.DisplayMode = TrayDisplayMode.FailOnly;
        }

        private void btnDrawAllRegions_Click(object sender, EventArgs e)
        {
            // Forcing the draw shows every region once, even when no edit is active.
            DrawRegions(null, null, true);
        }

        /// <summary>
        /// Only the dynamic button is wired. Checking Fixed Array unchecks it and arrives here with
        /// Checked false.
        /// </summary>
        private void DynamicArray_CheckedChanged(object sender, EventArgs e)
        {
            // UpdateDisplay is called directly so the visibility follows the radio at once, even
            // when the tool is not a tray tool.
            if (base.Tool is TemplateTrayInspect.TrayTool tool)
                tool.UseDynamicLocationArray = rdoDynamicArray.Checked;

            UpdateDisplay();
        }
        #endregion

        /// <summary>
        /// Disposes the designer components, removes the tool subscription, and then lets the base
        /// class dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            // The tool outlives this control, so the Changed subscription is removed here to stop
            // it calling into a disposed control.
            if (disposing)
            {
                if (m_tool is TemplateTrayInspect.TrayTool tool)
                    tool.Changed -= Tool_Changed;
            }

            base.Dispose(disposing);
        }

        #region Designer Generated Code
        /// <summary>
        ///      Required method for Designer support - do not modify
        ///      the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            cmbCreateMode = new EiComboBox();
            cmbCreateShape = new EiComboBox();
            lblOf = new Label();
            lblNumRegions = new Label();
            chkIndependentPartPresent = new CheckBox();
            lblEditBoundary = new Label();
            lblEditPartPresent = new Label();
            pnlTableLayout = new TableLayoutPanel();
            pnlDynamicArray = new Panel();
            lblArraySelector = new Label();
            cmbDynamicArray = new InputSelectorControl();
            pnlInspectionQuantity = new Panel();
            nudPocketCount = new EiUpDown();
            lblPocketCount = new Label();
            nudPocketRows = new EiUpDown();
            lblPocketRows = new Label();
            nudPocketCols = new EiUpDown();
            lblPocketCols = new Label();
            pnlInspectionSize = new Panel();
            nudPocketDiameter = new EiUpDown();
            lblPocketDiameter = new Label();
            nudPocketHeight = new EiUpDown();
            lblPocketHeight = new Label();
            nudPocketWidth = new EiUpDown();
            lblPocketWidth = new Label();
            pnlInspectionOptions = new Panel();
            chkPocketOffsetFirstRow = new CheckBox();
            chkPocketCheckerboard = new CheckBox();
            chkPocketRotate = new CheckBox();
            pnlCheckIndependentPP = new Panel();
            pnlPartPresentShape = new Panel();
            lblPartPresentShape = new Label();
            cmbPPShape = new EiComboBox();
            pnlPPSizes = new Panel();
            nudPPDiameter = new EiUpDown();
            lblPPDiameter = new Label();
            nudPPHeight = new EiUpDown();
            lblPPHeight = new Label();
            nudPPWidth = new EiUpDown();
            lblPPWidth = new Label();
            pnlPPOptions = new Panel();
            chkPPOffsetFirstRow = new CheckBox();
            chkPPCheckerboard = new CheckBox();
            chkPPRotate = new CheckBox();
            pnlDisplayOptions = new Panel();
            rdoDisplayAll = new RadioButton();
            btnDrawAllRegions = new Button();
            chkDisplayLabels = new CheckBox();
            rdoDisplayFailOnly = new RadioButton();
            rdoDisplayPassOnly = new RadioButton();
            lblDisplayOptions = new Label();
            rdoDisplayNormal = new RadioButton();
            cmbPartPresentImage = new InputSelectorControl();
            label6 = new Label();
            cmbInspectionImage = new InputSelectorControl();
            label5 = new Label();
            rdoFixedArray = new RadioButton();
            rdoDynamicArray = new RadioButton();
            pnlTableLayout.SuspendLayout();
            pnlDynamicArray.SuspendLayout();
            pnlInspectionQuantity.SuspendLayout();
            pnlInspectionSize.SuspendLayout();
            pnlInspectionOptions.SuspendLayout();
            pnlCheckIndependentPP.SuspendLayout();
            pnlPartPresentShape.SuspendLayout();
            pnlPPSizes.SuspendLayout();
            pnlPPOptions.SuspendLayout();
            pnlDisplayOptions.SuspendLayout();
            SuspendLayout();
            // 
            // lblNote
            // 
            lblNote.Size = new System.Drawing.Size(141, 20);
            lblNote.Text = "Tray Region Setup";
            lblNote.Visible = false;
            // 
            // cmbCreateMode
            // 
            cmbCreateMode.AutoSizeDropDownWidth = true;
            cmbCreateMode.FormattingEnabled = true;
            cmbCreateMode.Location = new System.Drawing.Point(127, 57);
            cmbCreateMode.Name = "cmbCreateMode";
            cmbCreateMode.Size = new System.Drawing.Size(88, 21);
            cmbCreateMode.TabIndex = 1;
            cmbCreateMode.Text = "Grid";
            cmbCreateMode.SelectionChangeCommitted += SelectedShape_Changed;
            // 
            // cmbCreateShape
            // 
            cmbCreateShape.AutoSizeDropDownWidth = true;
            cmbCreateShape.FormattingEnabled = true;
            cmbCreateShape.Location = new System.Drawing.Point(127, 81);
            cmbCreateShape.Name = "cmbCreateShape";
            cmbCreateShape.Size = new System.Drawing.Size(89, 21);
            cmbCreateShape.TabIndex = 2;
            cmbCreateShape.Text = "Rectangles";
            cmbCreateShape.SelectionChangeCommitted += SelectedShape_Changed;
            // 
            // lblOf
            // 
            lblOf.Location = new System.Drawing.Point(105, 81);
            lblOf.Name = "lblOf";
            lblOf.Size = new System.Drawing.Size(18, 21);
            lblOf.TabIndex = 474;
            lblOf.Text = "of";
            lblOf.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblNumRegions
            // 
            lblNumRegions.AutoSize = true;
            lblNumRegions.Location = new System.Drawing.Point(3, 324);
            lblNumRegions.Margin = new Padding(3);
            lblNumRegions.Name = "lblNumRegions";
            lblNumRegions.Size = new System.Drawing.Size(156, 13);
            lblNumRegions.TabIndex = 483;
            lblNumRegions.Text = "Number of Inspection Regions: ";
            // 
            // chkIndependentPartPresent
            // 
            chkIndependentPartPresent.AutoSize = true;
            chkIndependentPartPresent.CausesValidation = false;
            chkIndependentPartPresent.Checked = true;
            chkIndependentPartPresent.CheckState = CheckState.Checked;
            chkIndependentPartPresent.Location = new System.Drawing.Point(3, 3);
            chkIndependentPartPresent.Name = "chkIndependentPartPresent";
            chkIndependentPartPresent.Size = new System.Drawing.Size(189, 17);
            chkIndependentPartPresent.TabIndex = 489;
            chkIndependentPartPresent.Text = "Independent Part Present Regions";
            chkIndependentPartPresent.UseVisualStyleBackColor = true;
            chkIndependentPartPresent.CheckedChanged += chkIndependentPartPresent_CheckedChanged;
            // 
            // lblEditBoundary
            // 
            lblEditBoundary.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            lblEditBoundary.BorderStyle = BorderStyle.FixedSingle;
            lblEditBoundary.Enabled = false;
            lblEditBoundary.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblEditBoundary.ForeColor = System.Drawing.Color.Black;
            lblEditBoundary.Location = new System.Drawing.Point(3, 33);
            lblEditBoundary.Name = "lblEditBoundary";
            lblEditBoundary.Size = new System.Drawing.Size(215, 23);
            lblEditBoundary.TabIndex = 491;
            lblEditBoundary.Text = "✎ Edit Inspection Region";
            lblEditBoundary.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            lblEditBoundary.MouseClick += EditInspectionBoundary_MouseClick;
            // 
            // lblEditPartPresent
            // 
            lblEditPartPresent.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            lblEditPartPresent.BorderStyle = BorderStyle.FixedSingle;
            lblEditPartPresent.Enabled = false;
            lblEditPartPresent.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblEditPartPresent.ForeColor = System.Drawing.Color.Black;
            lblEditPartPresent.Location = new System.Drawing.Point(3, 298);
            lblEditPartPresent.Name = "lblEditPartPresent";
            lblEditPartPresent.Size = new System.Drawing.Size(215, 23);
            lblEditPartPresent.TabIndex = 494;
            lblEditPartPresent.Text = "✎ Edit Part Present Region";
            lblEditPartPresent.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            lblEditPartPresent.MouseClick += EditPartPresentBoundary_MouseClick;
            // 
            // pnlTableLayout
            // 
            pnlTableLayout.AutoSize = true;
            pnlTableLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            pnlTableLayout.ColumnCount = 1;
            pnlTableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            pnlTableLayout.Controls.Add(pnlDynamicArray, 0, 0);
            pnlTableLayout.Controls.Add(lblEditBoundary, 0, 1);
            pnlTableLayout.Controls.Add(pnlInspectionQuantity, 0, 3);
            pnlTableLayout.Controls.Add(pnlInspectionSize, 0, 4);
            pnlTableLayout.Controls.Add(pnlInspectionOptions, 0, 5);
            pnlTableLayout.Controls.Add(pnlCheckIndependentPP, 0, 6);
            pnlTableLayout.Controls.Add(pnlPartPresentShape, 0, 7);
            pnlTableLayout.Controls.Add(pnlPPSizes, 0, 8);
            pnlTableLayout.Controls.Add(pnlPPOptions, 0, 9);
            pnlTableLayout.Controls.Add(lblEditPartPresent, 0, 10);
            pnlTableLayout.Controls.Add(lblNumRegions, 0, 11);
            pnlTableLayout.Controls.Add(pnlDisplayOptions, 0, 12);
            pnlTableLayout.Location = new System.Drawing.Point(0, 107);
            pnlTableLayout.Name = "pnlTableLayout";
            pnlTableLayout.RowCount = 13;
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.RowStyles.Add(new RowStyle());
            pnlTableLayout.Size = new System.Drawing.Size(221, 405);
            pnlTableLayout.TabIndex = 496;
            // 
            // pnlDynamicArray
            // 
            pnlDynamicArray.AutoSize = true;
            pnlDynamicArray.Controls.Add(lblArraySelector);
            pnlDynamicArray.Controls.Add(cmbDynamicArray);
            pnlDynamicArray.Dock = DockStyle.Fill;
            pnlDynamicArray.Location = new System.Drawing.Point(3, 3);
            pnlDynamicArray.Name = "pnlDynamicArray";
            pnlDynamicArray.Size = new System.Drawing.Size(215, 27);
            pnlDynamicArray.TabIndex = 503;
            // 
            // lblArraySelector
            // 
            lblArraySelector.AutoSize = true;
            lblArraySelector.Location = new System.Drawing.Point(5, 6);
            lblArraySelector.Name = "lblArraySelector";
            lblArraySelector.Size = new System.Drawing.Size(71, 13);
            lblArraySelector.TabIndex = 507;
            lblArraySelector.Text = "Source Array:";
            // 
            // cmbDynamicArray
            // 
            cmbDynamicArray.AutoSizeDropDownWidth = true;
            cmbDynamicArray.DestinationPath = null;
            cmbDynamicArray.FormattingEnabled = true;
            cmbDynamicArray.LinkType = PropertyUsage.StringPath | PropertyUsage.LocationArray;
            cmbDynamicArray.Location = new System.Drawing.Point(79, 3);
            cmbDynamicArray.Name = "cmbDynamicArray";
            cmbDynamicArray.Size = new System.Drawing.Size(133, 21);
            cmbDynamicArray.TabIndex = 506;
            cmbDynamicArray.Tool = null;
            cmbDynamicArray.ToolBlock = null;
            // 
            // pnlInspectionQuantity
            // 
            pnlInspectionQuantity.Controls.Add(nudPocketCount);
            pnlInspectionQuantity.Controls.Add(lblPocketCount);
            pnlInspectionQuantity.Controls.Add(nudPocketRows);
            pnlInspectionQuantity.Controls.Add(lblPocketRows);
            pnlInspectionQuantity.Controls.Add(nudPocketCols);
            pnlInspectionQuantity.Controls.Add(lblPocketCols);
            pnlInspectionQuantity.Dock = DockStyle.Fill;
            pnlInspectionQuantity.Location = new System.Drawing.Point(0, 56);
            pnlInspectionQuantity.Margin = new Padding(0);
            pnlInspectionQuantity.Name = "pnlInspectionQuantity";
            pnlInspectionQuantity.Size = new System.Drawing.Size(221, 30);
            pnlInspectionQuantity.TabIndex = 499;
            // 
            // nudPocketCount
            // 
            nudPocketCount.DecimalPlaces = 0;
            nudPocketCount.Location = new System.Drawing.Point(56, 5);
            nudPocketCount.Maximum = 1000d;
            nudPocketCount.Minimum = 2d;
            nudPocketCount.Name = "nudPocketCount";
            nudPocketCount.Size = new System.Drawing.Size(48, 20);
            nudPocketCount.TabIndex = 1;
            nudPocketCount.Value = 1000d;
            nudPocketCount.Visible = false;
            nudPocketCount.ValueChanged += nudPocketCount_ValueChanged;
            // 
            // lblPocketCount
            // 
            lblPocketCount.Location = new System.Drawing.Point(5, 5);
            lblPocketCount.Name = "lblPocketCount";
            lblPocketCount.Size = new System.Drawing.Size(50, 20);
            lblPocketCount.TabIndex = 0;
            lblPocketCount.Text = "Count";
            lblPocketCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPocketCount.Visible = false;
            // 
            // nudPocketRows
            // 
            nudPocketRows.DecimalPlaces = 0;
            nudPocketRows.Location = new System.Drawing.Point(168, 5);
            nudPocketRows.Maximum = 1000d;
            nudPocketRows.Minimum = 2d;
            nudPocketRows.Name = "nudPocketRows";
            nudPocketRows.Size = new System.Drawing.Size(48, 20);
            nudPocketRows.TabIndex = 5;
            nudPocketRows.Value = 1000d;
            nudPocketRows.Visible = false;
            nudPocketRows.ValueChanged += nudPocketRows_ValueChanged;
            // 
            // lblPocketRows
            // 
            lblPocketRows.Location = new System.Drawing.Point(117, 5);
            lblPocketRows.Name = "lblPocketRows";
            lblPocketRows.Size = new System.Drawing.Size(50, 20);
            lblPocketRows.TabIndex = 4;
            lblPocketRows.Text = "# Rows";
            lblPocketRows.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPocketRows.Visible = false;
            // 
            // nudPocketCols
            // 
            nudPocketCols.DecimalPlaces = 0;
            nudPocketCols.Location = new System.Drawing.Point(56, 5);
            nudPocketCols.Maximum = 1000d;
            nudPocketCols.Minimum = 2d;
            nudPocketCols.Name = "nudPocketCols";
            nudPocketCols.Size = new System.Drawing.Size(48, 20);
            nudPocketCols.TabIndex = 3;
            nudPocketCols.Value = 1000d;
            nudPocketCols.Visible = false;
            nudPocketCols.ValueChanged += nudPocketCols_ValueChanged;
            // 
            // lblPocketCols
            // 
            lblPocketCols.Location = new System.Drawing.Point(5, 5);
            lblPocketCols.Name = "lblPocketCols";
            lblPocketCols.Size = new System.Drawing.Size(50, 20);
            lblPocketCols.TabIndex = 2;
            lblPocketCols.Text = "# Cols";
            lblPocketCols.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPocketCols.Visible = false;
            // 
            // pnlInspectionSize
            // 
            pnlInspectionSize.Controls.Add(nudPocketDiameter);
            pnlInspectionSize.Controls.Add(lblPocketDiameter);
            pnlInspectionSize.Controls.Add(nudPocketHeight);
            pnlInspectionSize.Controls.Add(lblPocketHeight);
            pnlInspectionSize.Controls.Add(nudPocketWidth);
            pnlInspectionSize.Controls.Add(lblPocketWidth);
            pnlInspectionSize.Dock = DockStyle.Fill;
            pnlInspectionSize.Location = new System.Drawing.Point(0, 86);
            pnlInspectionSize.Margin = new Padding(0);
            pnlInspectionSize.Name = "pnlInspectionSize";
            pnlInspectionSize.Size = new System.Drawing.Size(221, 30);
            pnlInspectionSize.TabIndex = 498;
            // 
            // nudPocketDiameter
            // 
            nudPocketDiameter.DecimalPlaces = 1;
            nudPocketDiameter.FormatString = "0.#";
            nudPocketDiameter.Location = new System.Drawing.Point(56, 5);
            nudPocketDiameter.Maximum = 100000d;
            nudPocketDiameter.Minimum = 0.01;
            nudPocketDiameter.Name = "nudPocketDiameter";
            nudPocketDiameter.Size = new System.Drawing.Size(55, 20);
            nudPocketDiameter.TabIndex = 5;
            nudPocketDiameter.Value = 1000d;
            nudPocketDiameter.Visible = false;
            nudPocketDiameter.ValueChanged += nudPocketDiameter_ValueChanged;
            // 
            // lblPocketDiameter
            // 
            lblPocketDiameter.Location = new System.Drawing.Point(5, 5);
            lblPocketDiameter.Name = "lblPocketDiameter";
            lblPocketDiameter.Size = new System.Drawing.Size(50, 20);
            lblPocketDiameter.TabIndex = 4;
            lblPocketDiameter.Text = "Diameter";
            lblPocketDiameter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPocketDiameter.Visible = false;
            // 
            // nudPocketHeight
            // 
            nudPocketHeight.DecimalPlaces = 1;
            nudPocketHeight.FormatString = "0.#";
            nudPocketHeight.Location = new System.Drawing.Point(161, 5);
            nudPocketHeight.Maximum = 100000d;
            nudPocketHeight.Minimum = 0.01;
            nudPocketHeight.Name = "nudPocketHeight";
            nudPocketHeight.Size = new System.Drawing.Size(55, 20);
            nudPocketHeight.TabIndex = 3;
            nudPocketHeight.Value = 1000d;
            nudPocketHeight.Visible = false;
            nudPocketHeight.ValueChanged += nudPocketHeight_ValueChanged;
            // 
            // lblPocketHeight
            // 
            lblPocketHeight.Location = new System.Drawing.Point(110, 5);
            lblPocketHeight.Name = "lblPocketHeight";
            lblPocketHeight.Size = new System.Drawing.Size(50, 20);
            lblPocketHeight.TabIndex = 2;
            lblPocketHeight.Text = "Height";
            lblPocketHeight.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPocketHeight.Visible = false;
            // 
            // nudPocketWidth
            // 
            nudPocketWidth.DecimalPlaces = 1;
            nudPocketWidth.FormatString = "0.#";
            nudPocketWidth.Location = new System.Drawing.Point(56, 5);
            nudPocketWidth.Maximum = 100000d;
            nudPocketWidth.Minimum = 0.01;
            nudPocketWidth.Name = "nudPocketWidth";
            nudPocketWidth.Size = new System.Drawing.Size(55, 20);
            nudPocketWidth.TabIndex = 1;
            nudPocketWidth.Value = 1000d;
            nudPocketWidth.Visible = false;
            nudPocketWidth.ValueChanged += nudPocketWidth_ValueChanged;
            // 
            // lblPocketWidth
            // 
            lblPocketWidth.Location = new System.Drawing.Point(5, 5);
            lblPocketWidth.Name = "lblPocketWidth";
            lblPocketWidth.Size = new System.Drawing.Size(50, 20);
            lblPocketWidth.TabIndex = 0;
            lblPocketWidth.Text = "Width";
            lblPocketWidth.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPocketWidth.Visible = false;
            // 
            // pnlInspectionOptions
            // 
            pnlInspectionOptions.Controls.Add(chkPocketOffsetFirstRow);
            pnlInspectionOptions.Controls.Add(chkPocketCheckerboard);
            pnlInspectionOptions.Controls.Add(chkPocketRotate);
            pnlInspectionOptions.Dock = DockStyle.Fill;
            pnlInspectionOptions.Location = new System.Drawing.Point(0, 116);
            pnlInspectionOptions.Margin = new Padding(0);
            pnlInspectionOptions.Name = "pnlInspectionOptions";
            pnlInspectionOptions.Size = new System.Drawing.Size(221, 45);
            pnlInspectionOptions.TabIndex = 501;
            // 
            // chkPocketOffsetFirstRow
            // 
            chkPocketOffsetFirstRow.AutoSize = true;
            chkPocketOffsetFirstRow.Location = new System.Drawing.Point(110, 25);
            chkPocketOffsetFirstRow.Name = "chkPocketOffsetFirstRow";
            chkPocketOffsetFirstRow.Size = new System.Drawing.Size(101, 17);
            chkPocketOffsetFirstRow.TabIndex = 2;
            chkPocketOffsetFirstRow.Text = "Offset First Row";
            chkPocketOffsetFirstRow.UseVisualStyleBackColor = true;
            chkPocketOffsetFirstRow.Visible = false;
            chkPocketOffsetFirstRow.CheckedChanged += chkPocketOffsetFirstRow_CheckedChanged;
            // 
            // chkPocketCheckerboard
            // 
            chkPocketCheckerboard.AutoSize = true;
            chkPocketCheckerboard.Location = new System.Drawing.Point(11, 25);
            chkPocketCheckerboard.Name = "chkPocketCheckerboard";
            chkPocketCheckerboard.Size = new System.Drawing.Size(93, 17);
            chkPocketCheckerboard.TabIndex = 1;
            chkPocketCheckerboard.Text = "Checkerboard";
            chkPocketCheckerboard.UseVisualStyleBackColor = true;
            chkPocketCheckerboard.Visible = false;
            chkPocketCheckerboard.CheckedChanged += chkPocketCheckerboard_CheckedChanged;
            // 
            // chkPocketRotate
            // 
            chkPocketRotate.AutoSize = true;
            chkPocketRotate.Location = new System.Drawing.Point(11, 5);
            chkPocketRotate.Name = "chkPocketRotate";
            chkPocketRotate.Size = new System.Drawing.Size(100, 17);
            chkPocketRotate.TabIndex = 0;
            chkPocketRotate.Text = "Rotate Regions";
            chkPocketRotate.UseVisualStyleBackColor = true;
            chkPocketRotate.Visible = false;
            chkPocketRotate.CheckedChanged += chkPocketRotate_CheckedChanged;
            // 
            // pnlCheckIndependentPP
            // 
            pnlCheckIndependentPP.AutoSize = true;
            pnlCheckIndependentPP.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            pnlCheckIndependentPP.Controls.Add(chkIndependentPartPresent);
            pnlCheckIndependentPP.Location = new System.Drawing.Point(3, 164);
            pnlCheckIndependentPP.Name = "pnlCheckIndependentPP";
            pnlCheckIndependentPP.Size = new System.Drawing.Size(195, 23);
            pnlCheckIndependentPP.TabIndex = 497;
            // 
            // pnlPartPresentShape
            // 
            pnlPartPresentShape.AutoSize = true;
            pnlPartPresentShape.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            pnlPartPresentShape.Controls.Add(lblPartPresentShape);
            pnlPartPresentShape.Controls.Add(cmbPPShape);
            pnlPartPresentShape.Dock = DockStyle.Fill;
            pnlPartPresentShape.Location = new System.Drawing.Point(3, 193);
            pnlPartPresentShape.Name = "pnlPartPresentShape";
            pnlPartPresentShape.Size = new System.Drawing.Size(215, 27);
            pnlPartPresentShape.TabIndex = 497;
            // 
            // lblPartPresentShape
            // 
            lblPartPresentShape.Location = new System.Drawing.Point(3, 3);
            lblPartPresentShape.Name = "lblPartPresentShape";
            lblPartPresentShape.Size = new System.Drawing.Size(110, 21);
            lblPartPresentShape.TabIndex = 498;
            lblPartPresentShape.Text = "Part Present Shape:";
            lblPartPresentShape.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmbPPShape
            // 
            cmbPPShape.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            cmbPPShape.AutoSizeDropDownWidth = true;
            cmbPPShape.FormattingEnabled = true;
            cmbPPShape.Location = new System.Drawing.Point(123, 3);
            cmbPPShape.Name = "cmbPPShape";
            cmbPPShape.Size = new System.Drawing.Size(89, 21);
            cmbPPShape.TabIndex = 497;
            cmbPPShape.Text = "Rectangles";
            cmbPPShape.SelectionChangeCommitted += SelectedShape_Changed;
            // 
            // pnlPPSizes
            // 
            pnlPPSizes.Controls.Add(nudPPDiameter);
            pnlPPSizes.Controls.Add(lblPPDiameter);
            pnlPPSizes.Controls.Add(nudPPHeight);
            pnlPPSizes.Controls.Add(lblPPHeight);
            pnlPPSizes.Controls.Add(nudPPWidth);
            pnlPPSizes.Controls.Add(lblPPWidth);
            pnlPPSizes.Dock = DockStyle.Fill;
            pnlPPSizes.Location = new System.Drawing.Point(0, 223);
            pnlPPSizes.Margin = new Padding(0);
            pnlPPSizes.Name = "pnlPPSizes";
            pnlPPSizes.Size = new System.Drawing.Size(221, 30);
            pnlPPSizes.TabIndex = 500;
            // 
            // nudPPDiameter
            // 
            nudPPDiameter.DecimalPlaces = 1;
            nudPPDiameter.FormatString = "0.#";
            nudPPDiameter.Location = new System.Drawing.Point(56, 5);
            nudPPDiameter.Maximum = 100000d;
            nudPPDiameter.Minimum = 0.01;
            nudPPDiameter.Name = "nudPPDiameter";
            nudPPDiameter.Size = new System.Drawing.Size(55, 20);
            nudPPDiameter.TabIndex = 5;
            nudPPDiameter.Value = 1000d;
            nudPPDiameter.Visible = false;
            nudPPDiameter.ValueChanged += nudPPDiameter_ValueChanged;
            // 
            // lblPPDiameter
            // 
            lblPPDiameter.Location = new System.Drawing.Point(5, 5);
            lblPPDiameter.Name = "lblPPDiameter";
            lblPPDiameter.Size = new System.Drawing.Size(50, 20);
            lblPPDiameter.TabIndex = 4;
            lblPPDiameter.Text = "Diameter";
            lblPPDiameter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPPDiameter.Visible = false;
            // 
            // nudPPHeight
            // 
            nudPPHeight.DecimalPlaces = 1;
            nudPPHeight.FormatString = "0.#";
            nudPPHeight.Location = new System.Drawing.Point(161, 5);
            nudPPHeight.Maximum = 100000d;
            nudPPHeight.Minimum = 0.01;
            nudPPHeight.Name = "nudPPHeight";
            nudPPHeight.Size = new System.Drawing.Size(55, 20);
            nudPPHeight.TabIndex = 3;
            nudPPHeight.Value = 1000d;
            nudPPHeight.Visible = false;
            nudPPHeight.ValueChanged += nudPPHeight_ValueChanged;
            // 
            // lblPPHeight
            // 
            lblPPHeight.Location = new System.Drawing.Point(110, 5);
            lblPPHeight.Name = "lblPPHeight";
            lblPPHeight.Size = new System.Drawing.Size(50, 20);
            lblPPHeight.TabIndex = 2;
            lblPPHeight.Text = "Height";
            lblPPHeight.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPPHeight.Visible = false;
            // 
            // nudPPWidth
            // 
            nudPPWidth.DecimalPlaces = 1;
            nudPPWidth.FormatString = "0.#";
            nudPPWidth.Location = new System.Drawing.Point(56, 5);
            nudPPWidth.Maximum = 100000d;
            nudPPWidth.Minimum = 0.01;
            nudPPWidth.Name = "nudPPWidth";
            nudPPWidth.Size = new System.Drawing.Size(55, 20);
            nudPPWidth.TabIndex = 1;
            nudPPWidth.Value = 1000d;
            nudPPWidth.Visible = false;
            nudPPWidth.ValueChanged += nudPPWidth_ValueChanged;
            // 
            // lblPPWidth
            // 
            lblPPWidth.Location = new System.Drawing.Point(5, 5);
            lblPPWidth.Name = "lblPPWidth";
            lblPPWidth.Size = new System.Drawing.Size(50, 20);
            lblPPWidth.TabIndex = 0;
            lblPPWidth.Text = "Width";
            lblPPWidth.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPPWidth.Visible = false;
            // 
            // pnlPPOptions
            // 
            pnlPPOptions.Controls.Add(chkPPOffsetFirstRow);
            pnlPPOptions.Controls.Add(chkPPCheckerboard);
            pnlPPOptions.Controls.Add(chkPPRotate);
            pnlPPOptions.Dock = DockStyle.Fill;
            pnlPPOptions.Location = new System.Drawing.Point(0, 253);
            pnlPPOptions.Margin = new Padding(0);
            pnlPPOptions.Name = "pnlPPOptions";
            pnlPPOptions.Size = new System.Drawing.Size(221, 45);
            pnlPPOptions.TabIndex = 502;
            // 
            // chkPPOffsetFirstRow
            // 
            chkPPOffsetFirstRow.AutoSize = true;
            chkPPOffsetFirstRow.Enabled = false;
            chkPPOffsetFirstRow.Location = new System.Drawing.Point(110, 25);
            chkPPOffsetFirstRow.Name = "chkPPOffsetFirstRow";
            chkPPOffsetFirstRow.Size = new System.Drawing.Size(101, 17);
            chkPPOffsetFirstRow.TabIndex = 2;
            chkPPOffsetFirstRow.Text = "Offset First Row";
            chkPPOffsetFirstRow.UseVisualStyleBackColor = true;
            chkPPOffsetFirstRow.Visible = false;
            chkPPOffsetFirstRow.CheckedChanged += chkPPOffsetFirstRow_CheckedChanged;
            // 
            // chkPPCheckerboard
            // 
            chkPPCheckerboard.AutoSize = true;
            chkPPCheckerboard.Enabled = false;
            chkPPCheckerboard.Location = new System.Drawing.Point(11, 25);
            chkPPCheckerboard.Name = "chkPPCheckerboard";
            chkPPCheckerboard.Size = new System.Drawing.Size(93, 17);
            chkPPCheckerboard.TabIndex = 1;
            chkPPCheckerboard.Text = "Checkerboard";
            chkPPCheckerboard.UseVisualStyleBackColor = true;
            chkPPCheckerboard.Visible = false;
            chkPPCheckerboard.CheckedChanged += chkPPCheckerboard_CheckedChanged;
            // 
            // chkPPRotate
            // 
            chkPPRotate.AutoSize = true;
            chkPPRotate.Location = new System.Drawing.Point(11, 5);
            chkPPRotate.Name = "chkPPRotate";
            chkPPRotate.Size = new System.Drawing.Size(100, 17);
            chkPPRotate.TabIndex = 0;
            chkPPRotate.Text = "Rotate Regions";
            chkPPRotate.UseVisualStyleBackColor = true;
            chkPPRotate.Visible = false;
            chkPPRotate.CheckedChanged += chkPPRotate_CheckedChanged;
            // 
            // pnlDisplayOptions
            // 
            pnlDisplayOptions.Controls.Add(rdoDisplayAll);
            pnlDisplayOptions.Controls.Add(btnDrawAllRegions);
            pnlDisplayOptions.Controls.Add(chkDisplayLabels);
            pnlDisplayOptions.Controls.Add(rdoDisplayFailOnly);
            pnlDisplayOptions.Controls.Add(rdoDisplayPassOnly);
            pnlDisplayOptions.Controls.Add(lblDisplayOptions);
            pnlDisplayOptions.Controls.Add(rdoDisplayNormal);
            pnlDisplayOptions.Dock = DockStyle.Fill;
            pnlDisplayOptions.Location = new System.Drawing.Point(0, 340);
            pnlDisplayOptions.Margin = new Padding(0);
            pnlDisplayOptions.Name = "pnlDisplayOptions";
            pnlDisplayOptions.Size = new System.Drawing.Size(221, 65);
            pnlDisplayOptions.TabIndex = 503;
            // 
            // rdoDisplayAll
            // 
            rdoDisplayAll.AutoSize = true;
            rdoDisplayAll.Location = new System.Drawing.Point(172, 3);
            rdoDisplayAll.Name = "rdoDisplayAll";
            rdoDisplayAll.Size = new System.Drawing.Size(36, 17);
            rdoDisplayAll.TabIndex = 6;
            rdoDisplayAll.Text = "All";
            rdoDisplayAll.UseVisualStyleBackColor = true;
            rdoDisplayAll.CheckedChanged += DisplayOptions_CheckedChanged;
            // 
            // btnDrawAllRegions
            // 
            btnDrawAllRegions.Location = new System.Drawing.Point(7, 39);
            btnDrawAllRegions.Name = "btnDrawAllRegions";
            btnDrawAllRegions.Size = new System.Drawing.Size(90, 23);
            btnDrawAllRegions.TabIndex = 5;
            btnDrawAllRegions.Text = "Draw All Once";
            btnDrawAllRegions.UseVisualStyleBackColor = true;
            btnDrawAllRegions.Click += btnDrawAllRegions_Click;
            // 
            // chkDisplayLabels
            // 
            chkDisplayLabels.AutoSize = true;
            chkDisplayLabels.Location = new System.Drawing.Point(7, 22);
            chkDisplayLabels.Name = "chkDisplayLabels";
            chkDisplayLabels.Size = new System.Drawing.Size(57, 17);
            chkDisplayLabels.TabIndex = 4;
            chkDisplayLabels.Text = "Labels";
            chkDisplayLabels.UseVisualStyleBackColor = true;
            chkDisplayLabels.CheckedChanged += chkDisplayLabels_CheckedChanged;
            // 
            // rdoDisplayFailOnly
            // 
            rdoDisplayFailOnly.AutoSize = true;
            rdoDisplayFailOnly.Location = new System.Drawing.Point(147, 22);
            rdoDisplayFailOnly.Name = "rdoDisplayFailOnly";
            rdoDisplayFailOnly.Size = new System.Drawing.Size(63, 17);
            rdoDisplayFailOnly.TabIndex = 3;
            rdoDisplayFailOnly.Text = "Fail only";
            rdoDisplayFailOnly.UseVisualStyleBackColor = true;
            rdoDisplayFailOnly.CheckedChanged += DisplayOptions_CheckedChanged;
            // 
            // rdoDisplayPassOnly
            // 
            rdoDisplayPassOnly.AutoSize = true;
            rdoDisplayPassOnly.Location = new System.Drawing.Point(71, 22);
            rdoDisplayPassOnly.Name = "rdoDisplayPassOnly";
            rdoDisplayPassOnly.Size = new System.Drawing.Size(70, 17);
            rdoDisplayPassOnly.TabIndex = 2;
            rdoDisplayPassOnly.Text = "Pass only";
            rdoDisplayPassOnly.UseVisualStyleBackColor = true;
            rdoDisplayPassOnly.CheckedChanged += DisplayOptions_CheckedChanged;
            // 
            // lblDisplayOptions
            // 
            lblDisplayOptions.AutoSize = true;
            lblDisplayOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblDisplayOptions.Location = new System.Drawing.Point(4, 5);
            lblDisplayOptions.Name = "lblDisplayOptions";
            lblDisplayOptions.Size = new System.Drawing.Size(99, 13);
            lblDisplayOptions.TabIndex = 1;
            lblDisplayOptions.Text = "Display Options:";
            // 
            // rdoDisplayNormal
            // 
            rdoDisplayNormal.AutoSize = true;
            rdoDisplayNormal.Checked = true;
            rdoDisplayNormal.Location = new System.Drawing.Point(108, 3);
            rdoDisplayNormal.Name = "rdoDisplayNormal";
            rdoDisplayNormal.Size = new System.Drawing.Size(58, 17);
            rdoDisplayNormal.TabIndex = 0;
            rdoDisplayNormal.TabStop = true;
            rdoDisplayNormal.Text = "Normal";
            rdoDisplayNormal.UseVisualStyleBackColor = true;
            rdoDisplayNormal.CheckedChanged += DisplayOptions_CheckedChanged;
            // 
            // cmbPartPresentImage
            // 
            cmbPartPresentImage.AutoSizeDropDownWidth = true;
            cmbPartPresentImage.DestinationPath = null;
            cmbPartPresentImage.FormattingEnabled = true;
            cmbPartPresentImage.LinkType = PropertyUsage.None;
            cmbPartPresentImage.Location = new System.Drawing.Point(100, 28);
            cmbPartPresentImage.Name = "cmbPartPresentImage";
            cmbPartPresentImage.Size = new System.Drawing.Size(116, 21);
            cmbPartPresentImage.TabIndex = 498;
            cmbPartPresentImage.Tool = null;
            cmbPartPresentImage.ToolBlock = null;
            // 
            // label6
            // 
            label6.Location = new System.Drawing.Point(4, 28);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(97, 21);
            label6.TabIndex = 500;
            label6.Text = "Part Present Image";
            label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmbInspectionImage
            // 
            cmbInspectionImage.AutoSizeDropDownWidth = true;
            cmbInspectionImage.DestinationPath = null;
            cmbInspectionImage.FormattingEnabled = true;
            cmbInspectionImage.LinkType = PropertyUsage.None;
            cmbInspectionImage.Location = new System.Drawing.Point(100, 4);
            cmbInspectionImage.Name = "cmbInspectionImage";
            cmbInspectionImage.Size = new System.Drawing.Size(116, 21);
            cmbInspectionImage.TabIndex = 497;
            cmbInspectionImage.Tool = null;
            cmbInspectionImage.ToolBlock = null;
            // 
            // label5
            // 
            label5.Location = new System.Drawing.Point(4, 4);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(97, 21);
            label5.TabIndex = 499;
            label5.Text = "Inspection Image";
            label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // rdoFixedArray
            // 
            rdoFixedArray.AutoSize = true;
            rdoFixedArray.Checked = true;
            rdoFixedArray.Location = new System.Drawing.Point(11, 58);
            rdoFixedArray.Name = "rdoFixedArray";
            rdoFixedArray.Size = new System.Drawing.Size(77, 17);
            rdoFixedArray.TabIndex = 501;
            rdoFixedArray.TabStop = true;
            rdoFixedArray.Text = "Fixed Array";
            rdoFixedArray.UseVisualStyleBackColor = true;
            // 
            // rdoDynamicArray
            // 
            rdoDynamicArray.AutoSize = true;
            rdoDynamicArray.Location = new System.Drawing.Point(10, 82);
            rdoDynamicArray.Name = "rdoDynamicArray";
            rdoDynamicArray.Size = new System.Drawing.Size(93, 17);
            rdoDynamicArray.TabIndex = 502;
            rdoDynamicArray.Text = "Dynamic Array";
            rdoDynamicArray.UseVisualStyleBackColor = true;
            rdoDynamicArray.CheckedChanged += DynamicArray_CheckedChanged;
            // 
            // TraySetting
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = System.Drawing.Color.White;
            Controls.Add(rdoDynamicArray);
            Controls.Add(rdoFixedArray);
            Controls.Add(cmbPartPresentImage);
            Controls.Add(label6);
            Controls.Add(cmbInspectionImage);
            Controls.Add(label5);
            Controls.Add(pnlTableLayout);
            Controls.Add(lblOf);
            Controls.Add(cmbCreateShape);
            Controls.Add(cmbCreateMode);
            Name = "TraySetting";
            Size = new System.Drawing.Size(221, 518);
            Controls.SetChildIndex(cmbCreateMode, 0);
            Controls.SetChildIndex(cmbCreateShape, 0);
            Controls.SetChildIndex(lblOf, 0);
            Controls.SetChildIndex(pnlTableLayout, 0);
            Controls.SetChildIndex(label5, 0);
            Controls.SetChildIndex(cmbInspectionImage, 0);
            Controls.SetChildIndex(label6, 0);
            Controls.SetChildIndex(cmbPartPresentImage, 0);
            Controls.SetChildIndex(lblNote, 0);
            Controls.SetChildIndex(rdoFixedArray, 0);
            Controls.SetChildIndex(rdoDynamicArray, 0);
            pnlTableLayout.ResumeLayout(false);
            pnlTableLayout.PerformLayout();
            pnlDynamicArray.ResumeLayout(false);
            pnlDynamicArray.PerformLayout();
            pnlInspectionQuantity.ResumeLayout(false);
            pnlInspectionSize.ResumeLayout(false);
            pnlInspectionOptions.ResumeLayout(false);
            pnlInspectionOptions.PerformLayout();
            pnlCheckIndependentPP.ResumeLayout(false);
            pnlCheckIndependentPP.PerformLayout();
            pnlPartPresentShape.ResumeLayout(false);
            pnlPPSizes.ResumeLayout(false);
            pnlPPOptions.ResumeLayout(false);
            pnlPPOptions.PerformLayout();
            pnlDisplayOptions.ResumeLayout(false);
            pnlDisplayOptions.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Arrangement combo bound to the extents options. A user choice goes to
        /// SelectedShape_Changed, and its selected item is also read when either edit starts.
        /// </summary>
        private EiComboBox cmbCreateMode;
        /// <summary>
        /// Inspection shape combo with the same handler. A selection in it is required by both edit
        /// entry points.
        /// </summary>
        private EiComboBox cmbCreateShape;
        private Label lblOf;
        private Label lblNumRegions;
        /// <summary>
        /// The designer default is checked, but UpdateDisplay overwrites it from the tool, and its
        /// CheckedChanged writes the flag back.
        /// </summary>
        private CheckBox chkIndependentPartPresent;
        private Label lblEditBoundary;
        private Label lblEditPartPresent;
        private TableLayoutPanel pnlTableLayout;
        /// <summary>
        /// Part-present shape combo, bound to its own copy of the shape options and wired to
        /// SelectedShape_Changed like the other two combos.
        /// </summary>
        private EiComboBox cmbPPShape;
        private Panel pnlCheckIndependentPP;
        private Panel pnlPartPresentShape;
        private Label lblPartPresentShape;
        private Panel pnlInspectionSize;
        private EiUpDown nudPocketWidth;
        private Label lblPocketWidth;
        private EiUpDown nudPocketDiameter;
        private Label lblPocketDiameter;
        private EiUpDown nudPocketHeight;
        private Label lblPocketHeight;
        private Panel pnlInspectionQuantity;
        private EiUpDown nudPocketRows;
        private Label lblPocketRows;
        private EiUpDown nudPocketCols;
        private Label lblPocketCols;
        /// <summary>
        /// Count up-down with a designer range of 2 to 1000. It is shown only for extents that
        /// expose a "Count" key.
        /// </summary>
        private EiUpDown nudPocketCount;
        private Label lblPocketCount;
        private Panel pnlPPSizes;
        private EiUpDown nudPPDiameter;
        private Label lblPPDiameter;
        private EiUpDown nudPPHeight;
        private Label lblPPHeight;
        private EiUpDown nudPPWidth;
        private Label lblPPWidth;
        private Panel pnlPPOptions;
        private CheckBox chkPPOffsetFirstRow;
        private CheckBox chkPPCheckerboard;
        private CheckBox chkPPRotate;
        private Panel pnlInspectionOptions;
        private CheckBox chkPocketOffsetFirstRow;
        private CheckBox chkPocketCheckerboard;
        private CheckBox chkPocketRotate;
        private Panel pnlDisplayOptions;
        private CheckBox chkDisplayLabels;
        private RadioButton rdoDisplayFailOnly;
        private RadioButton rdoDisplayPassOnly;
        private Label lblDisplayOptions;
        private RadioButton rdoDisplayNormal;
        /// <summary>
        /// Draws every region once through a forced DrawRegions call.
        /// </summary>
        private Button btnDrawAllRegions;
        /// <summary>
        /// Part-present image selector, configured in UpdateDisplay with the
        /// "PartPresentInputImage" path.
        /// </summary>
        private InputSelectorControl cmbPartPresentImage;
        private Label label6;
        private InputSelectorControl cmbInspectionImage;
        private Label label5;
        /// <summary>
        /// Fixed Array has no handler of its own. Choosing it unchecks the dynamic radio, whose
        /// handler then stores false.
        /// </summary>
        private RadioButton rdoFixedArray;
        private RadioButton rdoDynamicArray;
        private Panel pnlDynamicArray;
        private Label lblArraySelector;
        /// <summary>
        /// Selector for the dynamic location array. Its link type combines the StringPath and
        /// LocationArray usages, while the two image selectors use None.
        /// </summary>
        private InputSelectorControl cmbDynamicArray;
        /// <summary>
        /// Shares DisplayOptions_CheckedChanged with the other three display radios.
        /// </summary>
        private RadioButton rdoDisplayAll;

        #endregion        
    }
}
