/*
 * Settings panel for one classify tool: it shows a grid row per pattern class, accept and reject
 * class lists, a model-health bar and the last run's result, and it lets the user add classes,
 * train a class from the current input image and move classes between the lists. UpdateDisplay
 * rebuilds all of this from Result and from the tool's pattern, and patternChanged calls it after
 * AttachEvents has subscribed to the pattern's Changed event. The Add Class and Train handlers
 * only change the pattern and never call UpdateDisplay themselves, so their effect reaches the
 * screen through that event path or a later refresh. The move buttons and check boxes write
 * straight into Result.
 */
using Cognex.Vision;
using Cognex.Vision.Implementation;
using Cognex.Vision.ViDiEL;
using Cognex.VisionPro;
using Cognex.VisionPro.ViDiEL;
using RalveLix;
using RalveLix.DisplayControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RalveLix.ToolSettingsContent
{
    /// <summary>
    /// Settings panel for one CogClassifyTool. It keeps a grid row per pattern class and splits the
    /// classes into accept and reject lists. It also shows model health and the last run.
    /// </summary>
    public class ClassifyToolSetting : ImageToolSetting
    {
        /// <summary>
        /// One bound row per pattern class, matched by class name through trainClass. UpdateDisplay
        /// adds rows for new classes, updates existing ones in place and removes rows whose class
        /// has left the pattern.
        /// </summary>
        protected BindingList<ClassifyClassSourceItem> m_classesSource;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblEditClasses;
        private System.Windows.Forms.DataGridView dgvClasses;
        private System.Windows.Forms.Label lblAddClass;
        private System.Windows.Forms.ProgressBar pbModelHealth;
        private System.Windows.Forms.Label lblModelHealth;
        private System.Windows.Forms.Label lblInsufficientData;
        private System.Windows.Forms.CheckBox chkShowSearchRegion;
        private System.Windows.Forms.CheckBox chkShowResult;
        private System.Windows.Forms.ListBox lstAcceptClasses;
        private System.Windows.Forms.Label lblAcceptClasses;
        private System.Windows.Forms.Label lblLastRun;
        private System.Windows.Forms.Label lblLastRunResult;
        /// <summary>
        /// Bound to predictedScore, so it shows a 0 to 100 percentage, or -1 when the last
        /// prediction has no entry for the class.
        /// </summary>
        private RalveLix.DisplayControls.DataGridViewProgressColumn colPredicted;
        /// <summary>
        /// Bound to trainClass, so each button's text is the class name, and dgvClasses_CellClick
        /// reads that text from Cells[1] to find the class to label.
        /// </summary>
        private System.Windows.Forms.DataGridViewButtonColumn colTrain;
        private System.Windows.Forms.DataGridViewTextBoxColumn colNumTrained;
        private System.Windows.Forms.ListBox lstRejectClasses;
        private System.Windows.Forms.Button btnAcceptClass;
        private System.Windows.Forms.Button btnRejectClass;
        private System.Windows.Forms.Label lblRejectClasses;

        /// <summary>
        /// Used with message 1040 (PBM_SETSTATE) to colour pbModelHealth. The wParam is 1
        /// normal/green, 2 error/red or 3 paused/yellow.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern Int32 SendMessage(
            IntPtr hWnd,            // handle to destination window
            int Msg,                // message
            IntPtr wParam,          // first message parameter
            string lParam           // second message parameter
            );

        public ClassifyToolSetting()
        {

            // Designer-only constructor.
            throw new NotImplementedException("This constructor only exists for designer to render the control, do not use!");
        }
        /// <summary>
        /// UpdateDisplay sets m_result to null before it reads this property. Every other member
        /// reads it as is.
        /// </summary>
        protected ClassifyToolResult Result => CastToolResult<ClassifyToolResult>();
        /// <summary>
        /// The grid is bound before the null check, so a panel without a tool still has an empty
        /// data source.
        /// </summary>
        public ClassifyToolSetting(CogClassifyTool tool, ICogTool parent, JobContainer job) : base()
        {
            // Must run first, because it creates dgvClasses, the lists and the labels that the
            // next lines and UpdateDisplay use.
            InitializeComponent();
            m_toolType = typeof(CogClassifyTool);
            m_tool = tool;
            m_job = job;
            m_parent = parent;

            m_classesSource = new BindingList<ClassifyClassSourceItem>();
            dgvClasses.DataSource = m_classesSource;
                
            if (m_tool == null)
                return;

            // lblNote is set only when a tool was given, so a null tool leaves the base label and
            // the grid empty.
            lblNote.Text = m_tool.Name;
            UpdateDisplay();
        }

        public override void UpdateDisplay()
        {
            // Whole refresh runs through EiService.MainThread.Invoke, including calls coming from
            // pattern Changed events.
            EiService.MainThread.Invoke(new Action(() =>
            {
                m_result = null;
                // With a null Result nothing is refreshed, not even the base display.
                if (Result != null)
                {
                    base.UpdateDisplay();
                    if (!(m_tool is CogClassifyTool tool))
                        return;

                    // Lists, grid and sizes are rebuilt only while the panel is expanded.
                    if (Panel?.Expanded == true)
                    {
                        // Selections are kept as text, because clearing the lists below drops
                        // them.
                        string priorSelectedAccept = lstAcceptClasses.SelectedItem?.ToString();
                        string priorSelectedReject = lstRejectClasses.SelectedItem?.ToString();
                        lstAcceptClasses.Items.Clear();
                        lstRejectClasses.Items.Clear();
                        foreach (var item in tool.VisionInteropTool.Pattern.Classes)
                        {
                            // Rows are matched to classes by name. Existing rows are updated in
                            // place so the grid keeps them, and new classes get a new row.
                            if (!m_classesSource.Any((ClassifyClassSourceItem classItem) => classItem.trainClass == item.Class))
                            {
                                ClassifyClassSourceItem row = new ClassifyClassSourceItem();
                                // Score is scaled to a percent with Math.Round's default to-even
                                // rounding: 0.876 gives 88 and 0.125 gives 12. A class with no
                                // prediction shows -1.
                                var predictedItemMatch = Result.Predictions?.ClassResults.FirstOrDefault((ClassifyClassResult predictedItem) => predictedItem.Class == item.Class);
                                if (predictedItemMatch != null)
                                    row.predictedScore = (int)Math.Round(predictedItemMatch.Score * 100, 0);
                                else
                                    row.predictedScore = -1;
                                row.trainClass = item.Class;
                                // Counts labeled images whose ClassId equals this class's Id and
                                // stores the count as text. With images labeled 1, 1 and 2, class
                                // Id 1 shows "2".
                                row.numTrained = tool.VisionInteropTool.Pattern.LabeledImages.Count((ClassifyTrainItem trainItem) => trainItem.ClassId == item.Id).ToString();
                                m_classesSource.Add(row);
                            }
                            else
                            {
                                // First finds a row here, because the Any check above has just
                                // found one with this name.
                                ClassifyClassSourceItem row = m_classesSource.First((ClassifyClassSourceItem classItem) => classItem.trainClass == item.Class);
                                // Same scoring as for a new row, so a refreshed prediction
                                // replaces the old percentage or resets it to -1.
                                var predictedItemMatch = Result.Predictions?.ClassResults.FirstOrDefault((ClassifyClassResult predictedItem) => predictedItem.Class == item.Class);
                                if (predictedItemMatch != null)
                                    row.predictedScore = (int)Math.Round(predictedItemMatch.Score * 100, 0);
                                else
                                    row.predictedScore = -1;
                                row.numTrained = tool.VisionInteropTool.Pattern.LabeledImages.Count((ClassifyTrainItem trainItem) => trainItem.ClassId == item.Id).ToString();
                            }

                            // Every class lands in exactly one list: accept if named in
                            // AcceptClasses, reject otherwise.
                            if (Result.AcceptClasses.Contains(item.Class))
                                lstAcceptClasses.Items.Add(item.Class);
                            else
                                lstRejectClasses.Items.Add(item.Class);
                        }
                        // Both lists were rebuilt, so the earlier selection is restored by class
                        // text.
                        if (priorSelectedAccept != null) lstAcceptClasses.SelectedItem = priorSelectedAccept;
                        if (priorSelectedReject != null) lstRejectClasses.SelectedItem = priorSelectedReject;

                        // clean up
                        foreach (var classItem in m_classesSource.ToList())
                        {
                            if (!tool.VisionInteropTool.Pattern.Classes.Any((ClassifyClassItem item) => item.Class == classItem.trainClass))
                                m_classesSource.Remove(classItem);
                        }

                        // Health needs both a trained Result and a TrainResult on the pattern. If
                        // either is missing, "Insufficient Data" is shown.
                        if (Result.Trained && tool.VisionInteropTool.Pattern.TrainResult != null)
                        {
                            var pattern = tool.VisionInteropTool.Pattern;
                            // Counts distinct ClassIds among labeled images. Health is shown only
                            // when at least two classes have training images; otherwise
                            // "Insufficient Data" is shown.
                            int? numClassesTrained = pattern?.LabeledImages?.GroupBy((ClassifyTrainItem trainItem) => trainItem.ClassId).Count();
                            if ((numClassesTrained ?? 0) > 1)
                            {
                                pbModelHealth.Visible = true;
                                lblInsufficientData.Visible = false;

                                // Minimum is raised to the health percentage, Value is set to it,
                                // and Minimum goes back to 0. The cast truncates, so health 0.728
                                // gives Value 72.
                                pbModelHealth.Minimum = (int)(tool.VisionInteropTool.Pattern.TrainResult.ModelHealth * 100.0);
                                // Going through Minimum keeps Value in range: a WinForms
                                // ProgressBar that gets a Minimum above its Maximum raises Maximum
                                // to match, so a health above 1.0 does not make the Value
                                // assignment throw.
                                pbModelHealth.Value = pbModelHealth.Minimum;
                                pbModelHealth.Minimum = 0;
                                // Bands: below 33 is red, 33 to 65 is yellow, 66 to 100 is green.
                                // A Value above 100 leaves the bar state unchanged.
                                if (pbModelHealth?.Value < 33)
                                    SendMessage(pbModelHealth.Handle, 1040, (IntPtr)2, ""); // red
                                else if (pbModelHealth?.Value < 66)
                                    SendMessage(pbModelHealth.Handle, 1040, (IntPtr)3, ""); // yellow
                                else if (pbModelHealth?.Value <= 100)
                                    SendMessage(pbModelHealth.Handle, 1040, (IntPtr)1, ""); // green
                            }
                            else
                            {
                                // Fewer than two labeled classes: the bar is hidden and the text
                                // shown in its place.
                                pbModelHealth.Visible = false;
                                lblInsufficientData.Visible = true;
                            }
                        }
                        else
                        {
                            pbModelHealth.Visible = false;
                            lblInsufficientData.Visible = true;
                        }

                        // Accept and reject lists can be edited only once the model is trained.
                        if (Result.Trained)
                        {
                            lstAcceptClasses.Enabled = true;
                            lstRejectClasses.Enabled = true;
                        }
                        else
                        {
                            lstAcceptClasses.Enabled = false;
                            lstRejectClasses.Enabled = false;
                        }

                        // A move button is enabled only after training and while its source list
                        // has a selection.
                        if (lstAcceptClasses.Items.Count > 0 && lstAcceptClasses.SelectedIndex >= 0 && Result.Trained == true)
                            btnRejectClass.Enabled = true;
                        else
                            btnRejectClass.Enabled = false;

                        // btnAcceptClass moves the selected reject class to the accept list, so it
                        // depends on the reject list's selection.
                        if (lstRejectClasses.Items.Count > 0 && lstRejectClasses.SelectedIndex >= 0 && Result.Trained == true)
                            btnAcceptClass.Enabled = true;
                        else
                            btnAcceptClass.Enabled = false;

                        // A null interop Result makes the comparison false, so the label falls
                        // back to "N/A".
                        if (tool.VisionInteropTool.Result?.ClassResults.Count > 0)
                        {
                            // FoundScore is shown with two decimals: 0.8765 shows as "0.88".
                            // Anything but Passed == true gets the fail symbol in red.
                            lblLastRunResult.Text = Result.FoundClass + " (" + (Math.Round(Result.FoundScore, 2)).ToString("F") + ")";
                            if (Result.Passed == true)
                            {
                                lblLastRunResult.Text += Strings.PassSymbol;
                                lblLastRunResult.ForeColor = System.Drawing.Color.Green;
                            }
                            else
                            {
                                lblLastRunResult.Text += Strings.FailSymbol;
                                lblLastRunResult.ForeColor = System.Drawing.Color.Red;
                            }
                        }
                        else
                        {
                            // The colour from the last pass or result is kept as it is.
                            lblLastRunResult.Text = "N/A";
                        }

                        // Setting Checked fires the CheckedChanged handlers, which write the same
                        // value back into Result.
                        chkShowSearchRegion.Checked = Result.ShowSearchRegion;
                        chkShowResult.Checked = Result.ShowResult;

                        // Panel grows 22 per class. With 3 classes the panel is 390, the control
                        // 340 and the grid 100, matching the designer sizes.
                        Panel.Height = 324 + 22 * tool.VisionInteropTool.Pattern.Classes.Count;
                        Height = Panel.Height - 50;
                        dgvClasses.Height = Height-240;

                    }
                }
            }));
        }

        /// <summary>
        /// Returns a new tool with two starting classes. Nothing links it to this panel's m_tool.
        /// </summary>
        public override ICogTool CreateTool(ICogTool tool, Type toolType = null)
        {
            // Arguments are not used. Every new tool starts with the classes "OK" and "NG".
            var newTool = new CogClassifyTool();

            if (newTool is CogClassifyTool clsTool)
            {
                clsTool.VisionInteropTool.Pattern.AddClass("OK");
                clsTool.VisionInteropTool.Pattern.AddClass("NG");
                clsTool.VisionInteropTool.LastRunRecordEnable = (ClassifyLastRunRecordConstants)1;
            }
            return newTool;
        }
        public override void AttachEvents()
        {
            // Nothing is subscribed unless m_tool is a CogClassifyTool, and DetachEvents applies
            // the same test, so the two stay paired.
            if (m_tool is CogClassifyTool tool)
            {
                // Detach removes a new delegate for the same method and target, which equals this
                // one.
                tool.VisionInteropTool.Pattern.Changed += new EventHandler<ChangedEventArgs>(patternChanged);
            }
        }
        public override void DetachEvents()
        {
            if (m_tool is CogClassifyTool tool)
            {
                tool.VisionInteropTool.Pattern.Changed -= new EventHandler<ChangedEventArgs>(patternChanged);
            }
        }
        /// <summary>
        /// Runs on whatever thread raises Changed. UpdatePredictions is called on that thread, and
        /// only UpdateDisplay moves itself to the main thread.
        /// </summary>
        private void patternChanged(object sender, ChangedEventArgs e)
        {
            // Predictions are refreshed before the display, so the grid reads the new scores.
            if ((e.StateFlags & 16L) != 0L)
            {
                // Called before UpdateDisplay, so the grid built in the same pass reads the new
                // prediction scores.
                Result.UpdatePredictions();
            }

            // Display is skipped only when both bits of 40 (8 and 32) are set. Flags 40 or 56 skip
            // the refresh, but 8 alone still refreshes.
            if ((e.StateFlags & 40L) != 40L)
            {
                UpdateDisplay();
            }
        }
        /// <summary>
        /// The dialog result is awaited, so the UI thread stays free while the dialog is open.
        /// Cancel or any other result ends the handler without changes.
        /// </summary>
        private async void lblAddClass_Click(object sender, EventArgs e)
        {
            // The dialog is disposed when this handler ends, after the input has been read.
            using var tid = CloseableDisplay.CreateOrActivateCloseableDisplay(typeof(TextInputDialog)) as TextInputDialog;
            DialogResult dr = await tid.GetTextInputAsync("Please enter new class name", "Add New Class");

            if (dr != DialogResult.OK)
                return;

            if (!(m_tool is CogClassifyTool tool))
                return;

            // Empty or whitespace-only names are ignored.
            if (tool.VisionInteropTool.Pattern != null && !string.IsNullOrWhiteSpace(tid.Input))
            {
                // Adds the class to the pattern only. The grid and lists show it on the next
                // UpdateDisplay, such as one driven by patternChanged.
                tool.VisionInteropTool.Pattern.AddClass(tid.Input);
            }
        }
        private void lblEditClasses_Click(object sender, EventArgs e)
        {
            Panel.EditTool();
        }

        private void dgvClasses_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only the Train button column reacts; header clicks (RowIndex -1) are ignored.
            // Nothing happens without an input image.
            if (e.ColumnIndex == dgvClasses.Columns["colTrain"].Index && e.RowIndex != -1)
            {
                // The image currently in Result is the one that gets labeled. With no image,
                // clicking a Train button does nothing.
                if (Result.InputImage != null)
                {
                    if (m_tool is CogClassifyTool tool)
                    {
                        // Changed events are held back while the image and its label are added.
                        // The suspender is disposed before Train so training runs without it.
                        ChangedEventSuspender s = new ChangedEventSuspender(tool?.VisionInteropTool.Pattern);
                        // AddImage returns the id that AddTrainItem pairs with the class id found
                        // below.
                        var imageId = tool.VisionInteropTool.Pattern.AddImage(CogCoreConverters.MakeIImage(Result.InputImage));
                        // Cells[1] is colTrain, whose button text is the row's class name bound
                        // from trainClass.
                        var classId = tool.VisionInteropTool.Pattern.Classes.First((ClassifyClassItem classItem) => classItem.Class == dgvClasses.Rows[e.RowIndex].Cells[1].Value.ToString()).Id;
                        // Links the new image to the clicked row's class, which raises that
                        // class's count in the grid after the next refresh.
                        tool.VisionInteropTool.Pattern.AddTrainItem(imageId, classId);
                        s.Dispose();
                        // Training runs on this call after the suspender is disposed, so any
                        // Changed events it raises are not held back.
                        tool.VisionInteropTool.Pattern.Train();
                    }
                }
            }
        }
    
        /// <summary>
        /// Override the dgvClasses SelectionChanged event to remove default behavior of selecting 1 cell on init
        /// </summary>
        private void dgvClasses_SelectionChanged(object sender, EventArgs e)
        {
            // Keeps the grid with no highlighted cell, including the one chosen on first load.
            dgvClasses.ClearSelection();
        }

        private void chkShowSearchRegion_CheckedChanged(object sender, EventArgs e)
        {
            // Before a Result exists, the box's state is not stored anywhere.
            if (Result != null)
            {
                Result.ShowSearchRegion = chkShowSearchRegion.Checked;
            }
        }

        private void chkShowResult_CheckedChanged(object sender, EventArgs e)
        {
            if (Result != null)
            {
                Result.ShowResult = chkShowResult.Checked;
            }
        }

        private void btnAcceptClass_Click(object sender, EventArgs e)
        {
            // Without a selected reject class the click does nothing.
            if (lstRejectClasses.SelectedItem != null)
            {
                string selected = lstRejectClasses.SelectedItem.ToString();
                // The edited list goes back through the AcceptClasses setter. The list boxes are
                // moved by hand instead of being rebuilt.
                List<string> accepted = Result.AcceptClasses;
                accepted.Add(selected);
                Result.AcceptClasses = accepted;

                // Selecting the moved item in the accept list fires
                // lstAcceptClasses_SelectedIndexChanged. That clears the reject selection and
                // enables only btnRejectClass.
                lstRejectClasses.Items.Remove(lstRejectClasses.SelectedItem);
                lstAcceptClasses.Items.Add(selected);
                lstAcceptClasses.SelectedItem = selected;
            }
        }

        private void btnRejectClass_Click(object sender, EventArgs e)
        {
            if (lstAcceptClasses.SelectedItem != null)
            {
                string selected = lstAcceptClasses.SelectedItem.ToString();
                // Removing a name that is not in the list leaves it unchanged, and the same list
                // is still written back through the setter.
                List<string> accepted = Result.AcceptClasses;
                accepted.Remove(selected);
                Result.AcceptClasses = accepted;

                // Mirror of btnAcceptClass_Click. The new selection in the reject list enables
                // only btnAcceptClass.
                lstAcceptClasses.Items.Remove(lstAcceptClasses.SelectedItem);
                lstRejectClasses.Items.Add(selected);
                lstRejectClasses.SelectedItem = selected;
            }
        }

        private void lstAcceptClasses_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAcceptClasses.SelectedIndex >= 0)
            {
                // Selecting in one list clears the other, so only one move button is enabled. The
                // cleared list's handler then sees index -1 and does nothing.
                lstRejectClasses.ClearSelected();
                btnAcceptClass.Enabled = false;
                btnRejectClass.Enabled = true;
            }
        }

        private void lstRejectClasses_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstRejectClasses.SelectedIndex >= 0)
            {
                lstAcceptClasses.ClearSelected();
                btnRejectClass.Enabled = false;
                btnAcceptClass.Enabled = true;
            }
        }

        /// <summary>
        /// Grid row for one class. Each setter raises PropertyChanged so the bound cells update
        /// when UpdateDisplay changes a row.
        /// </summary>
        protected class ClassifyClassSourceItem : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing fields for the bound properties. The setters store a value and raise
            /// PropertyChanged even when it is unchanged.
            /// </summary>
            private int m_predictedScore;
            private string m_trainClass;
            private string m_numTrained;

            /// <summary>
            /// Property names are lowercase to match the DataPropertyName strings given to the grid
            /// columns, so renaming one breaks that column's binding.
            /// </summary>
            public int predictedScore
            {
                get => m_predictedScore;
                set
                {
                    m_predictedScore = value;
                    NotifyPropertyChanged(nameof(predictedScore));
                }
            }

            public string trainClass
            {
                get => m_trainClass;
                set
                {
                    m_trainClass = value;
                    NotifyPropertyChanged(nameof(trainClass));
                }
            }

            public string numTrained
            {
                get => m_numTrained;
                set
                {
                    m_numTrained = value;
                    NotifyPropertyChanged(nameof(numTrained));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string name)
            {
                // With no listener attached, such as before the row is added to the bound list, no
                // event is raised.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes any designer container before the base control runs its own disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every child control, binds the grid columns to the row properties by
        /// name and wires the click, selection and check handlers. The constructor calls it before
        /// anything else touches these fields.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.lblEditClasses = new System.Windows.Forms.Label();
            this.dgvClasses = new System.Windows.Forms.DataGridView();
            this.colPredicted = new RalveLix.DisplayControls.DataGridViewProgressColumn();
            this.colTrain = new System.Windows.Forms.DataGridViewButtonColumn();
            this.colNumTrained = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lblAddClass = new System.Windows.Forms.Label();
            this.pbModelHealth = new System.Windows.Forms.ProgressBar();
            this.lblModelHealth = new System.Windows.Forms.Label();
            this.lblInsufficientData = new System.Windows.Forms.Label();
            this.chkShowSearchRegion = new System.Windows.Forms.CheckBox();
            this.chkShowResult = new System.Windows.Forms.CheckBox();
            this.lstAcceptClasses = new System.Windows.Forms.ListBox();
            this.lblAcceptClasses = new System.Windows.Forms.Label();
            this.lblLastRun = new System.Windows.Forms.Label();
            this.lblLastRunResult = new System.Windows.Forms.Label();
            this.lstRejectClasses = new System.Windows.Forms.ListBox();
            this.btnAcceptClass = new System.Windows.Forms.Button();
            this.btnRejectClass = new System.Windows.Forms.Button();
            this.lblRejectClasses = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvClasses)).BeginInit();
            this.SuspendLayout();
            // 
            // lblEditClasses
            // 
            this.lblEditClasses.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblEditClasses.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblEditClasses.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEditClasses.ForeColor = System.Drawing.Color.Black;
            this.lblEditClasses.Location = new System.Drawing.Point(108, 130);
            this.lblEditClasses.Margin = new System.Windows.Forms.Padding(0);
            this.lblEditClasses.Name = "lblEditClasses";
            this.lblEditClasses.Size = new System.Drawing.Size(105, 25);
            this.lblEditClasses.TabIndex = 202;
            this.lblEditClasses.Text = "Edit Classes";
            this.lblEditClasses.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblEditClasses.Click += new System.EventHandler(this.lblEditClasses_Click);
            // 
            // dgvClasses
            // 
            this.dgvClasses.AllowUserToAddRows = false;
            this.dgvClasses.AllowUserToDeleteRows = false;
            this.dgvClasses.AllowUserToResizeColumns = false;
            this.dgvClasses.AllowUserToResizeRows = false;
            this.dgvClasses.BackgroundColor = System.Drawing.Color.White;
            this.dgvClasses.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvClasses.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgvClasses.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvClasses.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvClasses.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvClasses.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colPredicted,
            this.colTrain,
            this.colNumTrained});
            this.dgvClasses.Location = new System.Drawing.Point(3, 24);
            this.dgvClasses.Name = "dgvClasses";
            this.dgvClasses.RowHeadersVisible = false;
            this.dgvClasses.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dgvClasses.Size = new System.Drawing.Size(205, 100);
            this.dgvClasses.TabIndex = 225;
            this.dgvClasses.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvClasses_CellClick);
            this.dgvClasses.SelectionChanged += new System.EventHandler(this.dgvClasses_SelectionChanged);
            // 
            // colPredicted
            // 
            this.colPredicted.DataPropertyName = "predictedScore";
            this.colPredicted.HeaderText = "Match Prediction";
            this.colPredicted.Name = "colPredicted";
            this.colPredicted.ReadOnly = true;
            this.colPredicted.Width = 60;
            // 
            // colTrain
            // 
            this.colTrain.DataPropertyName = "trainClass";
            this.colTrain.HeaderText = "Train Class";
            this.colTrain.Name = "colTrain";
            // 
            // colNumTrained
            // 
            this.colNumTrained.DataPropertyName = "numTrained";
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.colNumTrained.DefaultCellStyle = dataGridViewCellStyle2;
            this.colNumTrained.HeaderText = "Num Trained";
            this.colNumTrained.Name = "colNumTrained";
            this.colNumTrained.ReadOnly = true;
            this.colNumTrained.Width = 45;
            // 
            // lblAddClass
            // 
            this.lblAddClass.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblAddClass.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblAddClass.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAddClass.ForeColor = System.Drawing.Color.Black;
            this.lblAddClass.Location = new System.Drawing.Point(3, 130);
            this.lblAddClass.Margin = new System.Windows.Forms.Padding(0);
            this.lblAddClass.Name = "lblAddClass";
            this.lblAddClass.Size = new System.Drawing.Size(105, 25);
            this.lblAddClass.TabIndex = 226;
            this.lblAddClass.Text = "Add Class";
            this.lblAddClass.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblAddClass.Click += new System.EventHandler(this.lblAddClass_Click);
            // 
            // pbModelHealth
            // 
            this.pbModelHealth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbModelHealth.ForeColor = System.Drawing.Color.Yellow;
            this.pbModelHealth.Location = new System.Drawing.Point(78, 161);
            this.pbModelHealth.Name = "pbModelHealth";
            this.pbModelHealth.Size = new System.Drawing.Size(130, 23);
            this.pbModelHealth.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbModelHealth.TabIndex = 227;
            // 
            // lblModelHealth
            // 
            this.lblModelHealth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblModelHealth.AutoSize = true;
            this.lblModelHealth.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblModelHealth.Location = new System.Drawing.Point(3, 166);
            this.lblModelHealth.Name = "lblModelHealth";
            this.lblModelHealth.Size = new System.Drawing.Size(73, 13);
            this.lblModelHealth.TabIndex = 228;
            this.lblModelHealth.Text = "Model Health:";
            // 
            // lblInsufficientData
            // 
            this.lblInsufficientData.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblInsufficientData.AutoSize = true;
            this.lblInsufficientData.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInsufficientData.Location = new System.Drawing.Point(78, 166);
            this.lblInsufficientData.Name = "lblInsufficientData";
            this.lblInsufficientData.Size = new System.Drawing.Size(84, 13);
            this.lblInsufficientData.TabIndex = 229;
            this.lblInsufficientData.Text = "Insufficient Data";
            // 
            // chkShowSearchRegion
            // 
            this.chkShowSearchRegion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkShowSearchRegion.AutoSize = true;
            this.chkShowSearchRegion.Location = new System.Drawing.Point(3, 300);
            this.chkShowSearchRegion.Name = "chkShowSearchRegion";
            this.chkShowSearchRegion.Size = new System.Drawing.Size(127, 17);
            this.chkShowSearchRegion.TabIndex = 249;
            this.chkShowSearchRegion.Text = "Show Search Region";
            this.chkShowSearchRegion.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkShowSearchRegion.UseVisualStyleBackColor = true;
            this.chkShowSearchRegion.CheckedChanged += new System.EventHandler(this.chkShowSearchRegion_CheckedChanged);
            // 
            // chkShowResult
            // 
            this.chkShowResult.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkShowResult.AutoSize = true;
            this.chkShowResult.Location = new System.Drawing.Point(3, 320);
            this.chkShowResult.Name = "chkShowResult";
            this.chkShowResult.Size = new System.Drawing.Size(126, 17);
            this.chkShowResult.TabIndex = 240;
            this.chkShowResult.Text = "Show Matched Class";
            this.chkShowResult.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkShowResult.UseVisualStyleBackColor = true;
            this.chkShowResult.CheckedChanged += new System.EventHandler(this.chkShowResult_CheckedChanged);
            // 
            // lstAcceptClasses
            // 
            this.lstAcceptClasses.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lstAcceptClasses.FormattingEnabled = true;
            this.lstAcceptClasses.Location = new System.Drawing.Point(3, 210);
            this.lstAcceptClasses.Name = "lstAcceptClasses";
            this.lstAcceptClasses.Size = new System.Drawing.Size(90, 69);
            this.lstAcceptClasses.TabIndex = 241;
            this.lstAcceptClasses.SelectedIndexChanged += new System.EventHandler(this.lstAcceptClasses_SelectedIndexChanged);
            // 
            // lblAcceptClasses
            // 
            this.lblAcceptClasses.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblAcceptClasses.AutoSize = true;
            this.lblAcceptClasses.Location = new System.Drawing.Point(4, 190);
            this.lblAcceptClasses.Name = "lblAcceptClasses";
            this.lblAcceptClasses.Size = new System.Drawing.Size(80, 13);
            this.lblAcceptClasses.TabIndex = 242;
            this.lblAcceptClasses.Text = "Accept Classes";
            // 
            // lblLastRun
            // 
            this.lblLastRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLastRun.AutoSize = true;
            this.lblLastRun.Location = new System.Drawing.Point(4, 283);
            this.lblLastRun.Name = "lblLastRun";
            this.lblLastRun.Size = new System.Drawing.Size(53, 13);
            this.lblLastRun.TabIndex = 243;
            this.lblLastRun.Text = "Last Run:";
            // 
            // lblLastRunResult
            // 
            this.lblLastRunResult.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLastRunResult.AutoSize = true;
            this.lblLastRunResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLastRunResult.Location = new System.Drawing.Point(57, 282);
            this.lblLastRunResult.Name = "lblLastRunResult";
            this.lblLastRunResult.Size = new System.Drawing.Size(29, 15);
            this.lblLastRunResult.TabIndex = 244;
            this.lblLastRunResult.Text = "N/A";
            // 
            // lstRejectClasses
            // 
            this.lstRejectClasses.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lstRejectClasses.FormattingEnabled = true;
            this.lstRejectClasses.Location = new System.Drawing.Point(118, 210);
            this.lstRejectClasses.Name = "lstRejectClasses";
            this.lstRejectClasses.Size = new System.Drawing.Size(90, 69);
            this.lstRejectClasses.TabIndex = 245;
            this.lstRejectClasses.SelectedIndexChanged += new System.EventHandler(this.lstRejectClasses_SelectedIndexChanged);
            // 
            // btnAcceptClass
            // 
            this.btnAcceptClass.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAcceptClass.Location = new System.Drawing.Point(93, 222);
            this.btnAcceptClass.Name = "btnAcceptClass";
            this.btnAcceptClass.Size = new System.Drawing.Size(25, 23);
            this.btnAcceptClass.TabIndex = 246;
            this.btnAcceptClass.Text = "<-";
            this.btnAcceptClass.UseVisualStyleBackColor = true;
            this.btnAcceptClass.Click += new System.EventHandler(this.btnAcceptClass_Click);
            // 
            // btnRejectClass
            // 
            this.btnRejectClass.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRejectClass.Location = new System.Drawing.Point(93, 246);
            this.btnRejectClass.Name = "btnRejectClass";
            this.btnRejectClass.Size = new System.Drawing.Size(25, 23);
            this.btnRejectClass.TabIndex = 247;
            this.btnRejectClass.Text = "->";
            this.btnRejectClass.UseVisualStyleBackColor = true;
            this.btnRejectClass.Click += new System.EventHandler(this.btnRejectClass_Click);
            // 
            // lblRejectClasses
            // 
            this.lblRejectClasses.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblRejectClasses.AutoSize = true;
            this.lblRejectClasses.Location = new System.Drawing.Point(119, 190);
            this.lblRejectClasses.Name = "lblRejectClasses";
            this.lblRejectClasses.Size = new System.Drawing.Size(77, 13);
            this.lblRejectClasses.TabIndex = 248;
            this.lblRejectClasses.Text = "Reject Classes";
            // 
            // ClassifyToolSetting
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.chkShowSearchRegion);
            this.Controls.Add(this.lblRejectClasses);
            this.Controls.Add(this.btnRejectClass);
            this.Controls.Add(this.btnAcceptClass);
            this.Controls.Add(this.lstRejectClasses);
            this.Controls.Add(this.lblLastRunResult);
            this.Controls.Add(this.lblLastRun);
            this.Controls.Add(this.lblAcceptClasses);
            this.Controls.Add(this.lstAcceptClasses);
            this.Controls.Add(this.chkShowResult);
            this.Controls.Add(this.lblInsufficientData);
            this.Controls.Add(this.lblModelHealth);
            this.Controls.Add(this.pbModelHealth);
            this.Controls.Add(this.lblAddClass);
            this.Controls.Add(this.dgvClasses);
            this.Controls.Add(this.lblEditClasses);
            this.Name = "ClassifyToolSetting";
            this.Size = new System.Drawing.Size(209, 340);
            this.Controls.SetChildIndex(this.cmbInputImage, 0);
            this.Controls.SetChildIndex(this.lblNote, 0);
            this.Controls.SetChildIndex(this.lblEditClasses, 0);
            this.Controls.SetChildIndex(this.dgvClasses, 0);
            this.Controls.SetChildIndex(this.lblAddClass, 0);
            this.Controls.SetChildIndex(this.pbModelHealth, 0);
            this.Controls.SetChildIndex(this.lblModelHealth, 0);
            this.Controls.SetChildIndex(this.lblInsufficientData, 0);
            this.Controls.SetChildIndex(this.chkShowSearchRegion, 0);
            this.Controls.SetChildIndex(this.chkShowResult, 0);
            this.Controls.SetChildIndex(this.lstAcceptClasses, 0);
            this.Controls.SetChildIndex(this.lblAcceptClasses, 0);
            this.Controls.SetChildIndex(this.lblLastRun, 0);
            this.Controls.SetChildIndex(this.lblLastRunResult, 0);
            this.Controls.SetChildIndex(this.lstRejectClasses, 0);
            this.Controls.SetChildIndex(this.btnAcceptClass, 0);
            this.Controls.SetChildIndex(this.btnRejectClass, 0);
            this.Controls.SetChildIndex(this.lblRejectClasses, 0);
            ((System.ComponentModel.ISupportInitialize)(this.dgvClasses)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
