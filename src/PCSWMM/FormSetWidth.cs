/*
 * Computes subcatchment overland flow width or length by setting up a Scripts.PySetWidth run from
 * either a typed fixed flow length or a chosen polygon flow-path layer. On load, the form picks
 * the target subcatchment layer, lists the candidate polygon layers and builds grid columns
 * labelled for the project's unit system. Apply validates the input, runs the tool with model
 * updating, refreshes the main form, shows a text report and closes. Analyze runs the tool without
 * updating and switches to a results grid, and a second press of that same button writes the grid
 * values onto the shapes. Grid selection is mirrored to the map through a pending flag, and a
 * changed flow-path layer choice is saved back to formMain.gclass1_0.string_131.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM
{
    public class FormSetWidth : HelpAwareForm
    {
        /// <summary>
        /// Area and length conversion factors. For example, 43560 square feet divided by 3.2808399
        /// squared (about 10.7639) gives about 4046.86 square meters per acre.
        /// </summary>
        public const double FeetPerMeter = 3.2808399;
        public const double SquareFeetPerAcre = 43560.0D;
        public const double SquareMetersPerAcre = 4046.8564453125D;
        public const double SquareMetersPerHectare = 10000.0D;
        public const double SquareFeetPerHectare = 107639.1015625D;
        /// <summary>
        /// Grid column positions, matching the five entries of columnHeaders. ApplyResults reads
        /// the same positions as literal indices: 0 for the shape id, 2 for length and 4 for width.
        /// </summary>
        private const int NameColumn = 0;
        private const int AreaColumn = 1;
        private const int LengthColumn = 2;
        private const int WidthColumn = 4;
        private FormMain formMain;
        private TGIS_LayerVector subcatchLayer;
        private TGIS_LayerVector flowpathLayer;
        /// <summary>
        /// Set by ResolveTargetLayer. It chooses how shapes are looked up (through runoff settings
        /// or through gclass27_0) and whether "Width" or "Length" is the field written.
        /// </summary>
        private bool isArmSubcatchments;
        private NCommand optionsPopupCommand;
        private Scripts.PySetWidth setWidthTool;
        /// <summary>
        /// Raised by grid_SelectedIndexChanged and cleared by SyncMapSelection. This lets a mouse
        /// or key release push one map update instead of one update per index change.
        /// </summary>
        private bool selectionChanged;
        private IContainer components;
        private NCheckBox chkSelectedOnly;
        private NButton btnCancel;
        private NButton btnOK;
        private Label timeLabel;
        private NRadioButton optFixedLength;
        private NRadioButton optFromLayer;
        private CaptionTextBox txtLength;
        private Label label2;
        private ItemGridControl cmbLayer;
        private Label lblTitle;
        private NButton btnReport;
        private NButton btnCopy;
        private Panel pnlResults;
        private NCheckBox chkCenterSelection;
        private Label lblResults;
        private NButton btnAnalyze;
        private NCommand pageCommandOne;
        private NListView grid;
        private Panel pnlMain;
        private StyledToolbar barLayer;
        private NCommand pageCommandTwo;
        private NCommand pageCommandThree;
        private TimedContextMenu contextMenu;
        private readonly string flowpathLayerName = Localizer2.GetLocalizedString("7102");
        /// <summary>
        /// Five localized headers. Entry 0 is used as it is, entry 1 is formatted with the area
        /// unit, and entries 2 to 4 are formatted with the length unit in AddGridColumns.
        /// </summary>
        private readonly string[] columnHeaders = new string[] {Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("7103"), Localizer2.GetLocalizedString("6641"), Localizer2.GetLocalizedString("7104"), Localizer2.GetLocalizedString("7105")};

        public FormSetWidth(FormMain mainForm)
        {
            this.HelpTopic = 81;
            // InitializeComponent must run before setText, because setText writes to the controls
            // it creates.
            this.InitializeComponent();
            this.setText();
            this.formMain = mainForm;
            this.Owner = (Form) mainForm;
            FormMain.ApplyButtonTheme((Form) this);
            if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
                this.lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
            LayoutHelpers.AlignRightOf(this.barLayer, this.cmbLayer);
            // Shrinks the client area to the Cancel button's extent plus a 12-pixel margin. This
            // hides pnlResults, which the designer places at x 573, until ShowResults moves it
            // into view.
            this.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
            // Adds a third command to barLayer after the toolbar has been aligned.
            this.AddUpdateCommand();
        }

        /// <summary>
        /// Moves the layer list and the length box only when the radio button's text has grown past
        /// them. For example, optFromLayer at x 63 with width 129 ends at 192, giving left 198;
        /// since cmbLayer sits at 195, both controls move to x 198 and the toolbar is realigned.
        /// </summary>
        private void AlignLayerControls()
        {
            int left = this.optFromLayer.Bounds.Right + 6;
            if (this.cmbLayer.Location.X >= left)
                return;
            this.cmbLayer.Location = new Point(left, this.cmbLayer.Location.Y);
            this.txtLength.Location = new Point(left, this.txtLength.Location.Y);
            LayoutHelpers.AlignRightOf(this.barLayer, this.cmbLayer);
        }

        protected override void setText()
        {
            this.chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
            this.btnCancel.Text = Localizer2.GetLocalizedString("3");
            this.btnOK.Text = Localizer2.GetLocalizedString("31");
            this.optFixedLength.Text = Localizer2.GetLocalizedString("7106");
            this.optFromLayer.Text = Localizer2.GetLocalizedString("7107");
            this.label2.Text = Localizer2.GetLocalizedString("7108");
            this.btnReport.Text = Localizer2.GetLocalizedString("1360");
            this.btnCopy.Text = Localizer2.GetLocalizedString("451");
            this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
            this.lblResults.Text = string.Empty;
            this.btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
            this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("13");
            this.Text = Localizer2.GetLocalizedString("7110");
            this.lblTitle.Text = Localizer2.GetLocalizedString("7111");
            this.timeLabel.Text = Localizer2.GetLocalizedString("7112");
            this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("218");
            this.pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("7113");
            this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("220");
            this.pageCommandThree.Properties.TooltipText = Localizer2.GetLocalizedString("7114");
        }

        /// <summary>
        /// Load handler. The order matters: the target layer is resolved before its selection is
        /// checked, and the layer list is filled before the default option is chosen.
        /// </summary>
        private void FormSetWidth_Load(object sender, EventArgs e)
        {
            NUIManager.ApplyPalette((Control) this);
            this.BackColor = NUIManager.Palette.Control;
            this.pageCommandTwo.Click += new CommandEventHandler(this.pageCommandTwo_Click);
            this.pageCommandThree.Click += new CommandEventHandler(this.pageCommandThree_Click);
            this.txtLength.Enter += new EventHandler(this.txtLength_Enter);
            // Sets subcatchLayer, which HasSelectedShapes reads on the next line.
            this.ResolveTargetLayer();
            // The "selected only" checkbox is enabled and checked only when the target layer
            // already has selected shapes. RunTool honours the checkbox only while it is enabled.
            if (AppHelpers.HasSelectedShapes(this.subcatchLayer))
            {
                this.chkSelectedOnly.Enabled = true;
                this.chkSelectedOnly.Checked = true;
            }
            else
                this.chkSelectedOnly.Enabled = false;
            FormSetWidth.FillLayerChoices(this.cmbLayer);
            // When at least one polygon layer is listed, the flow-path option is preferred.
            // Otherwise, fixed length is the only usable choice.
            if (this.cmbLayer.items.method_2() > 0)
                this.SelectFlowpathLayer();
            else
            {
                this.optFixedLength.Checked = true;
                this.txtLength.Focus();
            }
            this.AddGridColumns();
            AppHelpers.StyleListView(this.grid);
            this.pnlResults.Visible = false;
            this.btnCopy.Visible = false;
            this.btnReport.Visible = false;
            // Filters keystrokes in the length box through the shared decimal key handler.
            this.txtLength.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
            AppHelpers.ResizeCheckAndRadioButtons((Control) this.pnlMain);
            AppHelpers.ResizeCheckAndRadioButtons((Control) this.pnlResults);
            // Runs last, after the radio buttons have been resized to their localized text.
            this.AlignLayerControls();
        }

        /// <summary>
        /// Builds the five grid columns. Unit labels follow the project's unit system, SI or
        /// otherwise.
        /// </summary>
        private void AddGridColumns()
        {
            string areaUnit;
            string lengthUnit;
            if (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
            {
                lengthUnit = AppConstants.ApplyLabel;
                areaUnit = Localizer2.GetLocalizedString("7996");
            }
            else
            {
                lengthUnit = AppConstants.CancelLabel;
                areaUnit = Localizer2.GetLocalizedString("7995");
            }
            for (int index = 0; index < this.columnHeaders.Length; ++index)
            {
                string header;
                if (index == 0 || index == 2)
                {
                    if (index == 2)
                        header = string.Format(this.columnHeaders[index], lengthUnit);
                    else
                        header = this.columnHeaders[index];
                }
                else if (index == 1)
                    header = string.Format(this.columnHeaders[index], areaUnit);
                else
                    header = string.Format(this.columnHeaders[index], lengthUnit);
                this.grid.Columns.Add("col" + (object) index, header);
                // Columns 0 and 2 sort as text and the others sort numerically. ApplyResults also
                // treats the column 2 cell as text and may strip a trailing " (" part from it.
                if (index == 0 || index == 2)
                    this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[index], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Text, true));
                else
                    this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[index], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Numeric, true));
            }
        }

        /// <summary>
        /// Checks the flow-path option, then tries to select the stored layer name in the list,
        /// ignoring case and surrounding spaces. When the stored name is empty or not listed, the
        /// list selection is left unchanged.
        /// </summary>
        private void SelectFlowpathLayer()
        {
            this.optFromLayer.Checked = true;
            if (string.IsNullOrEmpty(this.formMain.gclass1_0.string_131))
                return;
            int index = 0;
            while (index < this.cmbLayer.items.method_2() && !AppHelpers.EqualsIgnoreCaseTrimmed(this.cmbLayer.items.method_10(index).GetText(), this.formMain.gclass1_0.string_131))
                ++index;
            if (index < this.cmbLayer.items.method_2())
                this.cmbLayer.SelectedIndex(index);
        }

        /// <summary>
        /// Static, so it reads the main form from AppContext rather than from an instance. It lists
        /// only vector layers whose GetLayerNameIndex is above 9 and whose default shape type is
        /// Polygon.
        /// </summary>
        internal static void FillLayerChoices(ItemGridControl layerList)
        {
            FormMain mainForm = AppContext.MainForm;
            for (int index = 0; index < mainForm.tgis_ViewerWnd_0.Items.Count; ++index)
            {
                TGIS_LayerVector layer = mainForm.tgis_ViewerWnd_0.Items.get_Items(index) as TGIS_LayerVector;
                if (layer != null && mainForm.GetLayerNameIndex(layer.Name) > 9 && layer.DefaultShapeType == TGIS_ShapeType.Polygon)
                    layerList.items.AddText(layer.Name);
            }
        }

        /// <summary>
        /// Uses the current layer when runoff settings recognise it as a subcatchment layer.
        /// Otherwise, it falls back to the viewer layer named AppConstants.ObjectTypeNames[0].
        /// </summary>
        private void ResolveTargetLayer()
        {
            if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(this.formMain.GetCurrentLayer()))
            {
                this.subcatchLayer = (TGIS_LayerVector) this.formMain.GetCurrentLayer();
                this.isArmSubcatchments = true;
            }
            else
            {
                this.subcatchLayer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
                this.isArmSubcatchments = false;
            }
        }

        /// <summary>
        /// Entering the length box selects fixed length, and optFixedLength_CheckedChanged moves
        /// focus back to the box. Either control therefore activates the other.
        /// </summary>
        private void txtLength_Enter(object sender, EventArgs e)
        {
            this.optFixedLength.Checked = true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // While either run-manager check reports true, only its help is shown and nothing is
            // computed.
            if (this.formMain.GetRealtimeRunManager().method_0() || this.formMain.GetRealtimeRunManager().method_1())
            {
                this.formMain.GetRealtimeRunManager().ShowHelp();
            }
            else
            {
                if (!this.ValidateInput())
                    return;
                try
                {
                    AppHelpers.ShowWaitCursor();
                    this.RunTool(true);
                    this.formMain.RefreshStatusSafe(true);
                    this.formMain.RefreshStableView();
                    this.formMain.RefreshAttributesAsync();
                    // ShowReport opens a modal editor, so the form closes only after the report is
                    // dismissed.
                    this.ShowReport();
                    // Saves the flow-path layer choice only when a list entry is selected and it
                    // differs from the stored name.
                    if (this.cmbLayer.SelectedIndex() >= 0 && !AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.string_131, this.cmbLayer.Text))
                    {
                        this.formMain.gclass1_0.string_131 = this.cmbLayer.Text;
                        this.formMain.gclass1_0.method_115();
                    }
                }
                finally
                {
                    AppHelpers.ResetCursor();
                }
                // Not reached if RunTool or the refresh calls throw. In that case the finally
                // block restores the cursor and the exception propagates.
                this.Close();
            }
        }

        /// <summary>
        /// A new tool object is created for each run. Both the parsed length and the layer name are
        /// always passed in, and UseFlowpathLayer decides which one counts. ShowResult then fills
        /// the grid, which ShowResults, ApplyResults and ShowReport read afterwards.
        /// </summary>
        private void RunTool(bool updateModel)
        {
            this.setWidthTool = new Scripts.PySetWidth();
            this.setWidthTool.UseFlowpathLayer = this.optFromLayer.Checked;
            // ParseDoubleOrZero is used here because ValidateInput has already rejected bad text
            // when fixed length is chosen.
            this.setWidthTool.FlowLength = AppHelpers.ParseDoubleOrZero(this.txtLength.Text);
            this.setWidthTool.FlowpathLayer = this.cmbLayer.Text;
            this.setWidthTool.ToARMSubcatchments = this.isArmSubcatchments;
            this.setWidthTool.UpdateModel = updateModel;
            this.setWidthTool.SetEntitiesFromGUI(this.chkSelectedOnly.Enabled && this.chkSelectedOnly.Checked, this.subcatchLayer);
            this.setWidthTool.Run();
            this.setWidthTool.ShowResult(this.grid);
        }

        /// <summary>
        /// Returns true only when the chosen option's inputs pass and the expression-field prompt
        /// does not cancel. Each failure shows a message and focuses the field at fault, except
        /// when neither option is checked, which fails silently.
        /// </summary>
        private bool ValidateInput()
        {
            string fieldName;
            if (this.optFixedLength.Checked)
            {
                if (string.IsNullOrEmpty(this.txtLength.Text))
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7115"), MessageBoxIcon.Hand);
                    this.txtLength.Focus();
                    return false;
                }
                bool flag = true;
                try
                {
                    if (Convert.ToDouble(this.txtLength.Text) <= 0.0)
                        flag = false;
                }
                catch
                {
                    flag = false;
                }
                if (!flag)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7116"), this.txtLength.Text), MessageBoxIcon.Hand);
                    this.txtLength.Focus();
                    this.txtLength.SelectAll();
                    return false;
                }
            }
            else
            {
                if (!this.optFromLayer.Checked)
                    return false;
                bool fieldAdded;
                // The fieldAdded result is not needed here, because ValidateFlowpathLayer
                // refreshes the shapes itself when it adds the field.
                if (!this.ValidateFlowpathLayer(out fieldAdded))
                    return false;
            }
            // The same rule picks the field in ApplyResults: "Width" when the map is ready and the
            // target is not a subcatchment layer from runoff settings, otherwise "Length".
            if (this.formMain.IsMapReady && !this.isArmSubcatchments)
                fieldName = "Width";
            else
                fieldName = "Length";
            // A true result from PromptExpressionFields blocks the run.
            if (this.formMain.PromptExpressionFields(this.Text, this.subcatchLayer, new string[] {fieldName}, (Form) this))
                return false;
            return true;
        }

        /// <summary>
        /// Stores the layer found by the list text in flowpathLayer. When that layer lacks a "Name"
        /// field, it asks the user; on Yes it adds the first junction field definition and
        /// refreshes the shape names, and on No it fails.
        /// </summary>
        private bool ValidateFlowpathLayer(out bool fieldAdded)
        {
            fieldAdded = false;
            this.flowpathLayer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(this.cmbLayer.Text);
            if (string.IsNullOrEmpty(this.cmbLayer.Text) || this.flowpathLayer == null)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7117"), MessageBoxIcon.Hand);
                this.cmbLayer.Focus();
                return false;
            }
            if (this.flowpathLayer.FindFieldInternal("Name") < 0)
            {
                if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("6090"), "Name", this.cmbLayer.Text) + "\r\n\r\n" + Localizer2.GetLocalizedString("2302"), MessageButtons.YesNo, MessageBoxIcon.Question) != Utility.DlgResult.Yes)
                    return false;
                VectorLayerExtensions.AddDefinedField(this.flowpathLayer, FieldCatalog.GetJunctionFields()[0]);
                this.RefreshShapes(this.flowpathLayer);
                fieldAdded = true;
            }
            return true;
        }

        /// <summary>
        /// Makes each shape editable and refreshes its name through the map panel. Any exception is
        /// swallowed, which ends the loop at the shape that failed.
        /// </summary>
        private void RefreshShapes(TGIS_LayerVector layer)
        {
            if (layer == null)
                return;
            try
            {
                foreach (long uid in AppHelpers.GetAllShapeIds(layer))
                {
                    TGIS_Shape shape = layer.GetShape(uid).MakeEditable();
                    this.formMain.MapPanel.UpdateShapeName(shape);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a toolbar command whose click handler is optionsPopupCommand_Click.
        /// </summary>
        private void AddUpdateCommand()
        {
            this.optionsPopupCommand = new NCommand();
            this.optionsPopupCommand.Properties.ImageInfo.Image = (Image) Properties.Resources._16_pull_h;
            this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("492");
            this.optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10223");
            this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
            this.barLayer.Commands.Add(this.optionsPopupCommand);
        }

        /// <summary>
        /// Two-state button. While its text differs from AppConstants.ErrorDialogTitle, a press
        /// validates, runs the tool without updating the model and shows results. ShowResults then
        /// sets that title as the text, so the next press applies the grid values instead.
        /// </summary>
        private void btnAnalyze_Click(object sender, EventArgs e)
        {
            if (this.btnAnalyze.Text == AppConstants.ErrorDialogTitle)
            {
                if (this.formMain.GetRealtimeRunManager().method_0() || this.formMain.GetRealtimeRunManager().method_1())
                {
                    this.formMain.GetRealtimeRunManager().ShowHelp();
                }
                else
                {
                    this.ApplyResults();
                    // Disabled after applying, so the same results cannot be written twice.
                    this.btnAnalyze.Enabled = false;
                    this.btnCancel.Text = AppConstants.WarningDialogTitle;
                }
            }
            else
            {
                if (!this.ValidateInput())
                    return;
                try
                {
                    AppHelpers.ShowWaitCursor();
                    this.RunTool(false);
                    this.ShowResults();
                }
                finally
                {
                    AppHelpers.ResetCursor();
                }
            }
        }

        /// <summary>
        /// Swaps the input panel for the results panel and hides Apply. The panel is placed at a
        /// scaled (15, 10), and the label shows the grid's row count.
        /// </summary>
        private void ShowResults()
        {
            this.pnlResults.BringToFront();
            this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
            this.pnlResults.Visible = true;
            this.btnCopy.Visible = true;
            this.btnReport.Visible = true;
            this.pnlMain.Visible = false;
            this.btnOK.Visible = false;
            this.btnAnalyze.Text = AppConstants.ErrorDialogTitle;
            this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("7118"), this.grid.Items.Count);
            this.Refresh();
            this.ArrangeResultButtons();
        }

        /// <summary>
        /// Lays the buttons out left to right with 6-pixel gaps, fits the client area, then centres
        /// the form on the primary screen's working area. For example, Report at x 313 with width
        /// 75 ends at 388, so Analyze starts at 394 and ends at 469, and Cancel starts at 475 and
        /// ends at 550, giving a client width of 562.
        /// </summary>
        private void ArrangeResultButtons()
        {
            int analyzeLeft = this.btnReport.Bounds.Right + 6;
            this.btnAnalyze.Location = new Point(analyzeLeft, this.btnReport.Location.Y);
            int cancelLeft = this.btnAnalyze.Bounds.Right + 6;
            this.btnCancel.Location = new Point(cancelLeft, this.btnReport.Location.Y);
            this.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
            int left = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
            this.Location = new Point(left, (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2);
        }

        /// <summary>
        /// Lets the user open a polygon layer file through Form2DSetup.ChooseLayerFile. If the
        /// loaded layer has no field named "Name" (the scan reaches Fields.Count), an error message
        /// is shown. Any exception goes to the error dialog.
        /// </summary>
        private void pageCommandTwo_Click(object sender, EventArgs e)
        {
            try
            {
                string caption = string.Format(Localizer2.GetLocalizedString("8860"), AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("7102")));
                string description = Localizer2.GetLocalizedString("7119");
                string layerName = Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Polygon, caption, description, this.cmbLayer);
                if (string.IsNullOrEmpty(layerName))
                    return;
                TGIS_LayerVector layer = this.formMain.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector;
                if (layer == null)
                    return;
                int index = 0;
                while (index < layer.Fields.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(layer.FieldInfo(index).Name, "Name"))
                    ++index;
                if (index != layer.Fields.Count)
                    return;
                FormMessage.ShowTextWithIcon((layer.Name + Localizer2.GetLocalizedString("7121")).Trim() + Localizer2.GetLocalizedString("7123"), MessageBoxIcon.Hand);
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        private void optFixedLength_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.optFixedLength.Checked)
                return;
            this.txtLength.Focus();
        }

        /// <summary>
        /// Checking the box zooms through the main form. Unchecking it only returns focus to the
        /// grid.
        /// </summary>
        private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkCenterSelection.Checked)
                this.formMain.ZoomToLayers(true);
            this.grid.Focus();
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            // Only method_0 is checked here, unlike the Apply and Analyze paths, which also check
            // method_1.
            if (this.formMain.GetRealtimeRunManager().method_0())
            {
                this.formMain.GetRealtimeRunManager().ShowHelp();
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                FormCheckOutlet.AppendColumnHeaders(this.grid, stringBuilder);
                FormCheckOutlet.AppendRowValues(this.grid, stringBuilder);
                // The clipboard text is the grid's header row followed by its row values, both
                // built by FormCheckOutlet.
                Clipboard.SetText(stringBuilder.ToString());
                this.grid.Focus();
            }
        }

        private void btnReport_Click(object sender, EventArgs e)
        {
            if (this.formMain.GetRealtimeRunManager().method_0())
            {
                this.formMain.GetRealtimeRunManager().ShowHelp();
            }
            else
            {
                this.ShowReport();
                this.grid.Focus();
            }
        }

        private void grid_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Pushes any pending selection to the map before the context menu can open.
                if (this.selectionChanged)
                    this.SyncMapSelection();
                if (e == null || e.Button != MouseButtons.Right)
                    return;
                this.contextMenu.Show(sender, Cursor.Position);
            }
            catch (Exception ex)
            {
                // Exceptions are only written to the console.
                Console.Write(ex.ToString());
            }
        }

        private void grid_KeyUp(object sender, KeyEventArgs e)
        {
            if (!this.selectionChanged)
                return;
            this.SyncMapSelection();
        }

        private void grid_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.selectionChanged = true;
        }

        /// <summary>
        /// Clears the pending flag first, then selects the highlighted rows' shapes on the map,
        /// centring them when chkCenterSelection is checked. Shapes come from runoff settings
        /// within subcatchLayer, or from the selection's own item lookup.
        /// </summary>
        private void SyncMapSelection()
        {
            this.selectionChanged = false;
            ShapeSelection selection = new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, (Action) null);
            if (this.isArmSubcatchments)
            {
                selection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(this.formMain.GetRunoffSettings().GetShape), this.subcatchLayer, null);
            }
            else
            {
                selection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(selection.GetShapeByItem), null, null);
            }
        }

        /// <summary>
        /// Writes each grid row back onto its shape. Rows whose shape id cannot be found add a line
        /// to the error text instead, and only found shapes advance the progress counter. The main
        /// form is refreshed afterwards, and any errors are logged.
        /// </summary>
        private void ApplyResults()
        {
            StringBuilder stringBuilder = new StringBuilder();
            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7005"), this.grid.Items.Count, false);
            List<LyrProp.TField> fieldList;
            string fieldName;
            if (this.formMain.IsMapReady && !this.isArmSubcatchments)
                fieldName = "Width";
            else
                fieldName = "Length";
            // The field list is looked up once and passed to every SetShapeAttribute call.
            fieldList = LayerFieldConfig.GetFieldsByAttribute(this.subcatchLayer, fieldName);
            for (int index = 0; index < this.grid.Items.Count; ++index)
            {
                string shapeId = this.grid.Items[index].SubItems[0].Text;
                TGIS_Shape shape = !this.isArmSubcatchments ? this.formMain.gclass27_0.method_55(shapeId) : this.formMain.GetRunoffSettings().GetShape(shapeId);
                if (shape == null)
                    stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2658"), shapeId));
                else
                {
                    shape = shape.MakeEditable();
                    if (this.formMain.IsMapReady && !this.isArmSubcatchments)
                        this.formMain.SetShapeAttribute(shape, fieldName, this.grid.Items[index].SubItems[4].Text, true, fieldList, false);
                    else {
                        var length = this.grid.Items[index].SubItems[2].Text;
                        // Keeps only the number before " (". For example, "80 (abc)" becomes "80".
                        // A match at position 0 is ignored, so such text is written unchanged.
                        int unitsStart = length.IndexOf(" (");
                        if (unitsStart > 0)
                            length = length.Substring(0, unitsStart);
                        this.formMain.SetShapeAttribute(shape, fieldName, length, true, fieldList, false);
                    }
                    progress.Increment(0);
                }
            }
            progress.Finish();
            this.formMain.RefreshStatusSafe(true);
            this.formMain.AddFieldExpression(this.subcatchLayer, fieldName);
            this.formMain.RefreshStableView();
            this.formMain.RefreshAttributesAsync();
            string errors = stringBuilder.ToString();
            if (string.IsNullOrEmpty(errors))
                return;
            this.formMain.WriteLogMessage(errors, AppConstants.ApplicationTitle);
        }

        /// <summary>
        /// The report has a header line, a line with the row count and units, the column headers, a
        /// dashed separator and the rows. An empty grid shows a message instead.
        /// </summary>
        private void ShowReport()
        {
            if (this.grid.Items.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("7126"), this.formMain.gclass1_0.string_124));
                stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("7127"), this.grid.Items.Count, this.formMain.GetUnitsText()));
                FormCheckOutlet.AppendColumnHeaders(this.grid, stringBuilder);
                stringBuilder.AppendLine("--------------------------------------------------------------------------------");
                FormCheckOutlet.AppendRowValues(this.grid, stringBuilder);
                this.OpenReport(stringBuilder);
            }
            else
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6921"), MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Opens a modal, read-only-style editor without its action button, titled with this form's
        /// text.
        /// </summary>
        private void OpenReport(StringBuilder report)
        {
            FormTextEditor formTextEditor = new FormTextEditor(this.formMain, true, this.Text);
            formTextEditor.showActionButton = false;
            formTextEditor.SetEditorText(report.ToString());
            formTextEditor.ShowDialog();
        }

        /// <summary>
        /// Selecting every row raises grid_SelectedIndexChanged, which sets the pending flag that
        /// the check below relies on.
        /// </summary>
        private void pageCommandOne_Click(object sender, CommandEventArgs e)
        {
            for (int index = 0; index < this.grid.Items.Count; ++index)
                this.grid.Items[index].Selected = true;
            this.grid.Refresh();
            if (this.selectionChanged)
                this.SyncMapSelection();
            this.grid.Focus();
        }

        /// <summary>
        /// Clears the shortcut, detaches the owner and disposes the context menu. The layer choice
        /// is then saved, as in btnOK_Click, when an entry is selected and differs from the stored
        /// name.
        /// </summary>
        private void FormSetWidth_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.pageCommandOne.Properties.Shortcut = (NShortcut) null;
            this.Owner = (Form) null;
            AppHelpers.DisposeContextMenu((NContextMenu) this.contextMenu);
            if (this.cmbLayer.SelectedIndex() < 0 || AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.string_131, this.cmbLayer.Text))
                return;
            this.formMain.gclass1_0.string_131 = this.cmbLayer.Text;
            this.formMain.gclass1_0.method_115();
        }

        /// <summary>
        /// Creates a new polygon flow-path layer with a blue line style and a 50-character "Name"
        /// string field, stores its name and closes. Close runs FormSetWidth_FormClosing, which
        /// writes cmbLayer.Text over this name when a list entry is selected and differs.
        /// </summary>
        private void pageCommandThree_Click(object sender, EventArgs e)
        {
            string desc = Localizer2.GetLocalizedString("7128");
            TGIS_LayerVector layerVector;
            if (!MeshBuilder.PromptNewLayer(TGIS_ShapeType.Polygon, this.flowpathLayerName, desc, out layerVector, true))
                return;
            layerVector.Params.Line.Color = ConversionExtensions.ToTatukColor(Color.CornflowerBlue);
            layerVector.Params.Line.Width = -3;
            layerVector.AddField("Name", TGIS_FieldType.String, 50, 0);
            this.formMain.gclass1_0.string_131 = layerVector.Name;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. pnlResults sits at x 573 and the client area is 1250 wide here, before
        /// the constructor shrinks the form to the input area.
        /// </summary>
        private void InitializeComponent()
        {
            chkSelectedOnly = new NCheckBox();
            btnCancel = new NButton();
            btnOK = new NButton();
            timeLabel = new Label();
            optFixedLength = new NRadioButton();
            optFromLayer = new NRadioButton();
            txtLength = new CaptionTextBox();
            label2 = new Label();
            cmbLayer = new ItemGridControl();
            lblTitle = new Label();
            btnReport = new NButton();
            btnCopy = new NButton();
            pnlResults = new Panel();
            grid = new NListView();
            chkCenterSelection = new NCheckBox();
            lblResults = new Label();
            btnAnalyze = new NButton();
            contextMenu = new TimedContextMenu();
            pageCommandOne = new NCommand();
            pnlMain = new Panel();
            barLayer = new StyledToolbar();
            pageCommandTwo = new NCommand();
            pageCommandThree = new NCommand();
            pnlResults.SuspendLayout();
            pnlMain.SuspendLayout();
            SuspendLayout();
            // 
            // chkSelectedOnly
            // 
            chkSelectedOnly.ButtonProperties.BorderOffset = 2;
            chkSelectedOnly.Location = new Point(28, 153);
            chkSelectedOnly.Name = "chkSelectedOnly";
            chkSelectedOnly.Size = new Size(273, 17);
            chkSelectedOnly.TabIndex = 7;
            chkSelectedOnly.Text = "Selected entities only";
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(443, 184);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 14;
            btnCancel.Text = "&Cancel";
            // 
            // btnOK
            // 
            btnOK.Location = new Point(281, 184);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 10;
            btnOK.Text = "Apply";
            btnOK.Click += new EventHandler(btnOK_Click);
            // 
            // timeLabel
            // 
            timeLabel.AutoSize = true;
            timeLabel.Location = new Point(25, 39);
            timeLabel.Name = "lbl";
            timeLabel.Size = new Size(0, 13);
            timeLabel.TabIndex = 14;
            // 
            // optFixedLength
            // 
            optFixedLength.ButtonProperties.BorderOffset = 2;
            optFixedLength.Location = new Point(63, 128);
            optFixedLength.Name = "optFixedLength";
            optFixedLength.Size = new Size(113, 17);
            optFixedLength.TabIndex = 5;
            optFixedLength.Text = "Fixed length";
            optFixedLength.CheckedChanged += new EventHandler(optFixedLength_CheckedChanged);
            // 
            // optFromLayer
            // 
            optFromLayer.ButtonProperties.BorderOffset = 2;
            optFromLayer.Location = new Point(63, 100);
            optFromLayer.Name = "optFromLayer";
            optFromLayer.Size = new Size(129, 17);
            optFromLayer.TabIndex = 1;
            optFromLayer.Text = "Flow path layer";
            // 
            // txtLength
            // 
            txtLength.Caption = null;
            txtLength.SetPasteFilterEnabled(false);
            txtLength.Location = new Point(195, 128);
            txtLength.Name = "txtLength";
            txtLength.Size = new Size(75, 18);
            txtLength.TabIndex = 6;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(25, 77);
            label2.Name = "label2";
            label2.Size = new Size(169, 13);
            label2.TabIndex = 25;
            label2.Text = "Overland flow length is defined by:";
            // 
            // cmbLayer
            // 
            cmbLayer.IsHighlighted(false);
            cmbLayer.HighlightColor(Color.White);
            cmbLayer.Caption(null);
            cmbLayer.PopupWidth(181);
            cmbLayer.IsActive(true);
            cmbLayer.Location = new Point(195, 100);
            cmbLayer.Name = "cmbLayer";
            cmbLayer.Size = new Size(181, 19);
            cmbLayer.TabIndex = 2;
            // 
            // lblTitle
            // 
            lblTitle.AutoSize = true;
            lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTitle.Location = new Point(25, 19);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(173, 13);
            lblTitle.TabIndex = 28;
            lblTitle.Text = "Compute subcatchment width";
            // 
            // btnReport
            // 
            btnReport.Location = new Point(313, 416);
            btnReport.Name = "btnReport";
            btnReport.Size = new Size(75, 23);
            btnReport.TabIndex = 12;
            btnReport.Text = "&Report";
            btnReport.Click += new EventHandler(btnReport_Click);
            // 
            // btnCopy
            // 
            btnCopy.Location = new Point(232, 416);
            btnCopy.Name = "btnCopy";
            btnCopy.Size = new Size(75, 23);
            btnCopy.TabIndex = 11;
            btnCopy.Text = "Copy";
            btnCopy.Click += new EventHandler(btnCopy_Click);
            // 
            // pnlResults
            // 
            pnlResults.Controls.Add(grid);
            pnlResults.Controls.Add(chkCenterSelection);
            pnlResults.Controls.Add(lblResults);
            pnlResults.Location = new Point(573, 39);
            pnlResults.Name = "pnlResults";
            pnlResults.Size = new Size(540, 395);
            pnlResults.TabIndex = 61;
            // 
            // grid
            // 
            grid.AlternateRowColorBackColor = Color.Empty;
            grid.AlternateRows = true;
            grid.BackColor = Color.FromArgb(245, 245, 245);
            grid.ForeColor = Color.Red;
            grid.FullRowSelect = true;
            grid.GridLines = true;
            grid.HeaderHeight = 32;
            grid.HideSelection = false;
            grid.Location = new Point(2, 34);
            grid.Name = "grid";
            grid.Size = new Size(536, 359);
            grid.TabIndex = 9;
            grid.UseCompatibleStateImageBehavior = false;
            grid.View = View.Details;
            grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
            grid.KeyUp += new KeyEventHandler(grid_KeyUp);
            grid.MouseUp += new MouseEventHandler(grid_MouseUp);
            // 
            // chkCenterSelection
            // 
            chkCenterSelection.ButtonProperties.BorderOffset = 2;
            chkCenterSelection.Location = new Point(433, 9);
            chkCenterSelection.Name = "chkCenterSelection";
            chkCenterSelection.Size = new Size(107, 17);
            chkCenterSelection.TabIndex = 8;
            chkCenterSelection.Text = "Center selection";
            chkCenterSelection.CheckedChanged += new EventHandler(chkCenterSelection_CheckedChanged);
            // 
            // lblResults
            // 
            lblResults.AutoSize = true;
            lblResults.Location = new Point(3, 2);
            lblResults.Name = "lblResults";
            lblResults.Size = new Size(29, 13);
            lblResults.TabIndex = 53;
            lblResults.Text = "label";
            // 
            // btnAnalyze
            // 
            btnAnalyze.Location = new Point(362, 184);
            btnAnalyze.Name = "btnAnalyze";
            btnAnalyze.Size = new Size(75, 23);
            btnAnalyze.TabIndex = 13;
            btnAnalyze.Text = "Analyze...";
            btnAnalyze.Click += new EventHandler(btnAnalyze_Click);
            // 
            // contextMenu
            // 
            contextMenu.Commands.AddRange(new NCommand[] { pageCommandOne });
            contextMenu.MenuOptions.ColumnOnLeft = false;
            // 
            // pageCommandOne
            // 
            pageCommandOne.Properties.Shortcut = new NShortcut(65, 131072);
            pageCommandOne.Properties.Text = "Select All";
            pageCommandOne.Click += new CommandEventHandler(pageCommandOne_Click);
            // 
            // pnlMain
            // 
            pnlMain.Controls.Add(barLayer);
            pnlMain.Controls.Add(cmbLayer);
            pnlMain.Controls.Add(lblTitle);
            pnlMain.Controls.Add(timeLabel);
            pnlMain.Controls.Add(chkSelectedOnly);
            pnlMain.Controls.Add(optFixedLength);
            pnlMain.Controls.Add(optFromLayer);
            pnlMain.Controls.Add(txtLength);
            pnlMain.Controls.Add(label2);
            pnlMain.Location = new Point(0, 0);
            pnlMain.Name = "pnlMain";
            pnlMain.Size = new Size(518, 178);
            pnlMain.TabIndex = 64;
            // 
            // barLayer
            // 
            barLayer.BackgroundType = BackgroundType.Standard;
            barLayer.Commands.AddRange(new NCommand[] { pageCommandTwo, pageCommandThree });
            barLayer.HasGripper = false;
            barLayer.Location = new Point(382, 97);
            barLayer.Name = "barLayer";
            barLayer.Size = new Size(48, 26);
            barLayer.Tag = "";
            // 
            // pageCommandTwo
            // 
            pageCommandTwo.Properties.ImageInfo.Image = Properties.Resources._16_openProject;
            // 
            // pageCommandThree
            // 
            pageCommandThree.Properties.ImageInfo.Image = Properties.Resources._16_newProject;
            // 
            // FormSetWidth
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(1250, 487);
            Controls.Add(pnlMain);
            Controls.Add(btnAnalyze);
            Controls.Add(btnReport);
            Controls.Add(btnCopy);
            Controls.Add(pnlResults);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Name = "FormSetWidth";
            Text = "Set Flow Length/Width";
            FormClosing += new FormClosingEventHandler(FormSetWidth_FormClosing);
            Load += new EventHandler(FormSetWidth_Load);
            pnlResults.ResumeLayout(false);
            pnlResults.PerformLayout();
            pnlMain.ResumeLayout(false);
            pnlMain.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Returns early when validation fails or when the "Name" field was just added, because
        /// ValidateFlowpathLayer already refreshed the shapes in that case. Shape names are
        /// therefore refreshed once either way.
        /// </summary>
        private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
        {
            bool fieldAdded;
            if (!this.ValidateFlowpathLayer(out fieldAdded) || fieldAdded)
                return;
            this.RefreshShapes(this.flowpathLayer);
        }
    }
}
