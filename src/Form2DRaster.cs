/*
 * Collects a raster type, an optional snap raster layer, an output extent option, a cell size and
 * an output path, then hands them to a Py2DCreateRaster. The dialog closes only when creation
 * succeeds. The constructor's setText builds the extent command strip and fills the raster type
 * list, which GetRasterTypeOptions assembles and other code can also reuse. Load restores the last
 * choices from static fields, and FormClosing writes them back. Because those fields are static,
 * the choices carry over to the next instance of the dialog within the same process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM.Scripts;
using TatukGIS.NDK;

using Nevron.UI.WinForm.Controls;

/// <summary>
/// A class to create a new 2D raster.
/// </summary>
public class Form2DRaster : HelpAwareForm {
    #region Fields

    /// <summary>
    /// Key of the maximum depth DEM raster type.
    /// </summary>
    internal const string DemMaxDepthKey = "DEMMaxDepth";

    /// <summary>
    /// Key of the depth DEM raster type.
    /// </summary>
    internal const string DemDepthKey = "DEMDepth";

    /// <summary>
    /// Last raster type.
    /// </summary>
    private static int lastRasterTypeIndex = 0;

    /// <summary>
    /// Last cell size.
    /// </summary>
    private static string lastCellSize = "1";

    /// <summary>
    /// Last snap dem index.
    /// </summary>
    private static int lastSnapLayerIndex = -1;

    /// <summary>
    /// Last output extent option, 0, 1 or 2.
    /// </summary>
    private static int lastExtentOption = 0;

    /// <summary>
    /// Path to a DEM.
    /// </summary>
    private static string lastDemPath = "";

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Form2DRaster"/> class.
    /// </summary>
    public Form2DRaster() {
        HelpTopic = 243;
        InitializeComponent();
        formMain = AppContext.MainForm;
        this.Owner = formMain;

        AppHelpers.ConfigureDialog(this, btnCreate, btnCancel, FormMain.ApplyButtonTheme);
        // setText must run after InitializeComponent because it writes to the designer controls
        // and positions the new command strip relative to them; it must also run before
        // attachEventHandlers and Load, which use setOperationCommands.
        setText();
        attachEventHandlers();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Wires the form's events; the cell size box only passes keys accepted by the decimal key
    /// filter.
    /// </summary>
    protected override void attachEventHandlers() {
        base.Load += this.Form2DRaster_Load;
        this.FormClosing += this.Form2DRaster_FormClosing;
        optionsPopupCommand.Click += this.optionsPopupCommand_Click;
        btnCreate.Click += this.btnCreate_Click;
        txtCellsize.KeyPress += AppHelpers.HandleDecimalKeyPress;
        cmbSnapLayer.SelectedIndexChanged += this.cmbSnapLayer_SelectedIndexChanged;
    }

    /// <summary>
    /// Handles the Click event of the btnCreate control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The e.</param>
    private void btnCreate_Click(object sender, EventArgs e) {
        // Stays null unless one of the first two raster types is chosen, so CreateRaster receives
        // a grid only for those types.
        TGIS_LayerPixel snapRaster = null;
        //make sure there is a snap grid
        if (cmbRasterType.SelectedIndex < 2) {
            // Indexes 0 and 1 are the two DEM-derived types that GetRasterTypeOptions adds first,
            // and they need the mesh builder's DEM layer as a grid. If that layer is not found,
            // the error names it through the {0} placeholder, the 2D setup dialog opens and
            // nothing is created.
            if (!formMain.GetTransectManager().TryGetGridLayer(formMain.GetMeshBuilder().DemLayerName, out snapRaster)) {
                string message = "\r\n" + Localizer2.GetLocalizedString("10853");
                FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetErrorPrefix() + message, formMain.GetMeshBuilder().DemLayerName), MessageBoxIcon.Hand);
                formMain.Show2DSetupDialog();
                return;
            }
        }
        if (!ValidateInput()) {
            return; //failed
        }

        var cr = new Py2DCreateRaster();
        // ValidateInput has already rejected values that are zero, negative or unparseable (those
        // parse to 0), so this is positive.
        cr.CellSize = AppHelpers.ParseDoubleOrZero(txtCellsize.Text);
        cr.OutRasterFilePath = txtDEMPath.Text;
        // OtherLayer is the default and only changes when a real snap layer is chosen. Set A gives
        // SnapRaster and Intersection gives Intersection; with Union checked the value stays
        // OtherLayer.
        cr.OutputExtent = PyOutputExtent.OtherLayer;
        cr.SnapRasterLayer = cmbSnapLayer.Text;
        // This is a fallback only; when the selected combo item carries a RasterTypeItem tag, its
        // Name replaces the visible text. Examples are "DEMMaxDepth", "WSE" or "Depth/Max Depth".
        cr.RasterType = cmbRasterType.Text;
        if (cmbSnapLayer.SelectedIndex > 0) {
            if (setOperationCommands.GetSetACommand().Checked) {
                cr.OutputExtent = PyOutputExtent.SnapRaster;
            }
            else if (setOperationCommands.GetIntersectionCommand().Checked) {
                cr.OutputExtent = PyOutputExtent.Intersection;
            }
        }
        if (cmbRasterType.SelectedIndex >= 0) {
            var tag = cmbRasterType.Items[cmbRasterType.SelectedIndex].Tag as RasterTypeItem;
            if (tag != null) {
                cr.RasterType = tag.Name;
            }
        }
        // The selected index is passed unchanged; it matches the position in GetRasterTypeOptions
        // because FillRasterTypes adds exactly one combo entry per list item. On failure the
        // dialog stays open so the user can correct the inputs.
        if (cr.CreateRaster(cmbRasterType.SelectedIndex, snapRaster)) {
            Close();
        }
    }

    /// <summary>
    /// Handles the Load event of the Form2DRaster control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void Form2DRaster_Load(object sender, EventArgs e) {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        // Shows up to 18 entries in the raster type drop-down without scrolling.
        cmbRasterType.DropDownItems = 18;
        this.LoadSettings();
    }

    /// <summary>
    /// Handles the FormClosing event of the Form2DRaster control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="FormClosingEventArgs"/> instance containing the event data.</param>
    private void Form2DRaster_FormClosing(object sender, FormClosingEventArgs e) {
        // Runs on every close, Cancel included, so typed values are kept even when no raster was
        // created.
        SaveSettings();        
    }

    /// <summary>
    /// Sets the language-specific words in the control's interface.
    /// </summary>
    protected override void setText() {
        lblTitle.Text = this.Text = Localizer2.GetLocalizedString("10146");
        lblNote.Text = Localizer2.GetLocalizedString("10257") + AppConstants.SentenceEnd();

        lblRasterType.Text = Localizer2.GetLocalizedString("10377") + AppConstants.ColonSeparator();
        lblDEM.Text = Localizer2.GetLocalizedString("9129") + AppConstants.ColonSeparator();
        lblCellsize.Text = Localizer2.GetLocalizedString("9172") + AppConstants.ColonSeparator();
        lblUnits.Text = formMain.GetUnitsForCs(formMain.tgis_ViewerWnd_0.CS);

        btnCreate.Text = Localizer2.GetLocalizedString("598"); // Create
        btnCancel.Text = Localizer2.GetLocalizedString("32"); // Cancel
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9130");

        lblSnapLayer.Text = Localizer2.GetLocalizedString("10148") + AppConstants.ColonSeparator();
        // For Chinese the title gets a bold font built from the form's own font name and size.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese) {
            this.lblTitle.Font = new System.Drawing.Font(this.Font.Name, this.Font.Size, System.Drawing.FontStyle.Bold);
        }

        // The strip is created here rather than in InitializeComponent, so anything that uses
        // setOperationCommands must run after setText.
        setOperationCommands = new SetOperationCommands();
        this.Controls.Add(setOperationCommands);
        // The strip sits in barDEM's column, and its Y is cmbSnapLayer's Y minus the gap between
        // the txtDEMPath and barDEM rows. With the designer values, X = 482 and Y = 102 − (163 −
        // 160) = 99.
        setOperationCommands.Location = new System.Drawing.Point(barDEM.Location.X, cmbSnapLayer.Location.Y - (txtDEMPath.Location.Y - barDEM.Location.Y));
        var align = Localizer2.GetLocalizedString("10134") + AppConstants.ColonSeparator();
        // Tooltips use HTML markup: a bold "label: option" heading followed by a localized
        // description.
        setOperationCommands.GetIntersectionCommand().Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", align + Localizer2.GetLocalizedString("10135")) + Localizer2.GetLocalizedString("10258");
        setOperationCommands.GetUnionCommand().Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", align + Localizer2.GetLocalizedString("1706")) + Localizer2.GetLocalizedString("10259");
        setOperationCommands.GetUnionCommand().Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_set_b;
        FillRasterTypes();        
    }


    /// <summary>
    /// Builds the ordered raster type list. It starts with two DEM-derived types, then fixed result
    /// fields, then per-mesh fields, then aggregated current/max pairs. rasterTypeCount excludes
    /// the aggregated pairs. Each item's Index is its final list position.
    /// </summary>
    internal static List<RasterTypeItem> GetRasterTypeOptions(out int rasterTypeCount) {
        var state = new RasterBuildState();
        state.Items = new List<RasterTypeItem>();

        FormMain formMain = AppContext.MainForm;
        // The unit system is used as an index into each field's Suffixes array, which picks the
        // unit shown after the caption.
        state.UnitSystem = (int)formMain.GetProject().UnitSystem;
        string str = Localizer2.GetLocalizedString("10260") + AppConstants.WordSpacing() + MeshBuilder.NodeFields()[(int)TransectManager2.Category.MaxDepth].CaptionText;
        // The caption and suffix come from the MaxDepth field, while the source key is the
        // MaxHydHead field's layer field name. The next item likewise pairs a WaterDepth caption
        // with the HydHead field.
        state.Current = new RasterTypeItem(DemMaxDepthKey, str + MeshBuilder.NodeFields()[(int)TransectManager2.Category.MaxDepth].Suffixes[state.UnitSystem], MeshBuilder.NodeFields()[(int)TransectManager2.Category.MaxHydHead].GetLayerFieldName());
        state.Items.Add(state.Current);

        str = Localizer2.GetLocalizedString("10260") + AppConstants.WordSpacing() + MeshBuilder.NodeFields()[(int)TransectManager2.Category.WaterDepth].CaptionText;
        state.Current = new RasterTypeItem(DemDepthKey, str + MeshBuilder.NodeFields()[(int)TransectManager2.Category.MaxDepth].Suffixes[state.UnitSystem], MeshBuilder.NodeFields()[(int)TransectManager2.Category.HydHead].GetLayerFieldName());
        state.Items.Add(state.Current);

        // AddRasterType leaves the new item in state.Current, so the following line marks that
        // item as the start of a group.
        AddRasterType("Elevation", MeshBuilder.NodeFields()[(int)TransectManager2.Category.InvertElev], ref state);
        state.Current.IsGroupHeader = true;
        AddRasterType("Depth", MeshBuilder.NodeFields()[(int)TransectManager2.Category.WaterDepth], ref state);
        AddRasterType("WSE", MeshBuilder.NodeFields()[(int)TransectManager2.Category.HydHead], ref state);
        AddRasterType("Velocity", MeshBuilder.NodeFields()[(int)TransectManager2.Category.Velocity], ref state);
        AddRasterType("MaxDepth", MeshBuilder.NodeFields()[(int)TransectManager2.Category.MaxDepth], ref state);
        state.Current.IsGroupHeader = true;
        AddRasterType("MaxWSE", MeshBuilder.NodeFields()[(int)TransectManager2.Category.MaxHydHead], ref state);
        AddRasterType("MaxVelocity", MeshBuilder.NodeFields()[(int)TransectManager2.Category.MaxVelocity], ref state);
        // At this point the list holds 9 items: 2 DEM-derived and 7 fixed fields.
        rasterTypeCount = state.Items.Count;

        // When present, these fields are appended under their caption, except those whose
        // ShortName starts with "MM_" or "AM_".
        if (formMain.GetMeshBuilder().gclass38_9 != null) {
            for (int i = 0; i < formMain.GetMeshBuilder().gclass38_9.Length; i++) {
                string text = formMain.GetMeshBuilder().gclass38_9[i].ShortName;
                if (!text.StartsWith("MM_") && !text.StartsWith("AM_")) {
                    AddRasterType(null, formMain.GetMeshBuilder().gclass38_9[i], ref state);
                    // Only entry 0 becomes a header, and only if it was not skipped; if it starts
                    // with "MM_" or "AM_", this group gets no header.
                    if (i == 0) {
                        state.Current.IsGroupHeader = true;
                    }
                }
            }
            // Recounted here so the aggregated pairs added below stay outside rasterTypeCount.
            rasterTypeCount = state.Items.Count;
            // Aggregated pairs are offered only when this string does not start with "Mass ". The
            // cell style's label is null until a 2D animation attribute is chosen.
            if (!((formMain.ModelBridge.FifthStyle.string_1 ?? string.Empty).StartsWith("Mass "))) {
                string aggregateStatic = Localizer2.GetLocalizedString("5305") + AppConstants.WordSpacing();
                // The loop starts at 3 and steps by 2, so it visits entries 3, 5, 7 and so on. A
                // caption X that does not start with "Mass " produces Name "X/Max X" and display
                // text "X/" + localized prefix + X.
                for (int i = 3; i < formMain.MapPanel.gclass38_10.Length; i += 2) {
                    string text = formMain.MapPanel.gclass38_10[i].CaptionText;
                    if (!text.StartsWith("Mass ")) {
                        AddRasterType(text + "/Max " + text, formMain.MapPanel.gclass38_10[i], ref state);
                        state.Current.DisplayText = text + "/" + aggregateStatic + text;
                    }
                }
            }
                        
        }
        // Numbers the items by position so that Index equals the combo index set up in
        // FillRasterTypes.
        for (int j = 0; j< state.Items.Count; j++) {
            state.Items[j].Index = j;
        }
        return state.Items;
    }

    /// <summary>
    /// Adds a raster type for the given field to the list being built.
    /// </summary>
    private static void AddRasterType(string name, FieldCatalog.FieldDefinition field, ref RasterBuildState state) {
        // With no explicit name, the caption is used, so the Name matches the visible label
        // without its unit.
        if (name == null) {
            name = field.CaptionText;
        }
        // The display text is the caption followed by the unit suffix for the current unit system.
        state.Current = new RasterTypeItem(name, field.CaptionText + field.Suffixes[state.UnitSystem], field.GetLayerFieldName());
        state.Items.Add(state.Current);
    }

    private void FillRasterTypes() {
        System.Collections.Generic.List<RasterTypeItem> list = GetRasterTypeOptions(out int rasterTypeCount);
        for (int i = 0; i < list.Count; i++) {
            int num;
            // A header item is shown as a separator in its own slot, so combo indices stay equal
            // to list indices. The separator still receives the item's Text and Tag.
            if (list[i].IsGroupHeader) {
                var separator = new SeparatorListItem(false);
                num = this.cmbRasterType.Items.Add(separator);
            }
            else {
                num = this.cmbRasterType.Items.Add(list[i]);
            }
            cmbRasterType.Items[num].Text = list[i].DisplayText;
            cmbRasterType.Items[num].Tag = list[i];
        }
  
    }

    /// <summary>
    /// Transfers the stored fields to the control.
    /// </summary>
    private void LoadSettings() {        
        // The index defaults to 0, the first DEM-derived type, the first time the dialog opens.
        cmbRasterType.SelectedIndex = lastRasterTypeIndex;
        // Filling the snap list can raise SelectedIndexChanged, which may click Set A and
        // overwrite the cell size from the layer. The extent option and cell size restored below
        // therefore take precedence.
        FillSnapLayers();

        // The extent commands are enabled only for a real layer; index 0 is the placeholder
        // caption.
        setOperationCommands.SetCommandsEnabled(cmbSnapLayer.SelectedIndex > 0);
        // Stored codes are 0 for Set A, 1 for Intersection and anything else for Union, matching
        // SaveSettings.
        if (lastExtentOption == 0) {
            setOperationCommands.GetSetACommand().PerformClick();
        }
        else if (lastExtentOption == 1) {
            setOperationCommands.GetIntersectionCommand().PerformClick();
        }
        else {
            setOperationCommands.GetUnionCommand().PerformClick();
        }

        // When the stored cell size is empty, any value filled in from the snap layer is kept.
        if (!string.IsNullOrEmpty(lastCellSize)) {
            this.txtCellsize.Text = lastCellSize;
        }
        this.txtDEMPath.Text = lastDemPath;
    }

    /// <summary>
    /// Fills the snap layer combo box with a list of rasters.
    /// </summary>
    private void FillSnapLayers() {
        // Entry 0 is a placeholder caption and the file layer names follow it, so every index
        // greater than 0 is a real layer.
        cmbSnapLayer.Items.Clear();
        cmbSnapLayer.Items.Add(FormMain.InfoCaption());
        ViewerExtensions.CopyFileLayerNames(cmbSnapLayer, AppContext.MainForm.tgis_ViewerWnd_0);

        // The stored index starts at −1; in that case the entry whose name matches the mesh
        // builder's DEM layer is selected instead.
        cmbSnapLayer.SelectedIndex = lastSnapLayerIndex;
        if (cmbSnapLayer.SelectedIndex < 0) {
            cmbSnapLayer.SelectMatchingItem(formMain.GetMeshBuilder().DemLayerName);
        }
    }

    /// <summary>
    /// Stores the control's fields.
    /// </summary>
    private void SaveSettings() {
        lastRasterTypeIndex = cmbRasterType.SelectedIndex;
        lastCellSize = txtCellsize.Text;
        lastDemPath = txtDEMPath.Text;
        lastSnapLayerIndex = cmbSnapLayer.SelectedIndex;
        // Saved as 0, 1 or 2 so that LoadSettings can click the same command on the next open.
        if (setOperationCommands.GetSetACommand().Checked) {
            lastExtentOption = 0;
        }
        else if (setOperationCommands.GetIntersectionCommand().Checked) {
            lastExtentOption = 1;
        }
        else {
            lastExtentOption = 2;
        }
    }

    /// <summary>
    /// Handles the Click event of the optionsPopupCommand control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="Nevron.UI.WinForm.Controls.CommandEventArgs"/> instance containing the event data.</param>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e) {
        // Opens a save dialog that fills txtDEMPath. The DEM label is passed without its unit
        // suffix, together with the raster type text plus " raster".
        FormPoints2DEM.ShowSaveDialog(txtDEMPath, AppHelpers.StripUnitSuffix(lblDEM.Text), cmbRasterType.Text + " raster", null);
    }

    /// <summary>
    /// Handles the SelectedIndexChanged event of the cmbSnapLayer control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void cmbSnapLayer_SelectedIndexChanged(object sender, EventArgs e) {
        setOperationCommands.SetCommandsEnabled(cmbSnapLayer.SelectedIndex > 0);
        if (cmbSnapLayer.SelectedIndex > 0) {
            // Only pixel layers trigger this: selecting one switches to Set A and copies its cell
            // width into the cell size. Other layer types leave both unchanged.
            if (VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, cmbSnapLayer.Text) is TGIS_LayerPixel pixelLayer) {
                setOperationCommands.GetSetACommand().PerformClick();
                this.txtCellsize.Text = VectorLayerExtensions.GetPixelCellWidth(pixelLayer).ToString();
            }
        }
    }

    /// <summary>
    /// Validates the form input.
    /// </summary>
    /// <returns></returns>
    private bool ValidateInput() {
        // The checks run in order (raster type, then cell size, then output path), and the first
        // failure shows a message, moves focus where relevant and stops.
        if (cmbRasterType.SelectedIndex < 0) {
            FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblRasterType.Text), MessageBoxIcon.Hand);
            cmbRasterType.Focus();
            return false;
        }

        if (AppHelpers.ParseDoubleOrZero(txtCellsize.Text) <= 0) {
            FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblCellsize.Text), MessageBoxIcon.Hand);
            this.txtCellsize.Focus();
            return false;
        }

        // The path check shows its own messages, so none is shown here.
        if (!FormPoints2DEM.ValidateDemPath(txtDEMPath)) {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and lays out the form's controls.
    /// </summary>
    private void InitializeComponent() {
        lblTitle = new Label();
        lblNote = new Label();
        cmbSnapLayer = new ComboBoxWithDefaultText();
        lblSnapLayer = new Label();
        cmbRasterType = new ComboBoxWithDefaultText();
        lblRasterType = new Label();
        lblUnits = new Label();
        txtCellsize = new CaptionTextBox();
        lblCellsize = new Label();
        btnCancel = new NButton();
        btnCreate = new NButton();
        barDEM = new StyledToolbar();
        optionsPopupCommand = new NCommand();
        txtDEMPath = new CaptionTextBox();
        lblDEM = new Label();
        this.SuspendLayout();
        // 
        // lblTitle
        // 
        lblTitle.AutoSize = true;
        lblTitle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblTitle.Location = new Point(25, 19);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(73, 13);
        lblTitle.TabIndex = 71;
        lblTitle.Text = "Merge DEM";
        // 
        // lblNote
        // 
        lblNote.Location = new Point(25, 39);
        lblNote.Name = "lblNote";
        lblNote.Size = new Size(523, 30);
        lblNote.TabIndex = 70;
        // 
        // cmbSnapLayer
        // 
        cmbSnapLayer.DefaultText = null;
        cmbSnapLayer.ListProperties.CheckBoxDataMember = "";
        cmbSnapLayer.ListProperties.DataSource = null;
        cmbSnapLayer.ListProperties.DisplayMember = "";
        cmbSnapLayer.Location = new Point(168, 102);
        cmbSnapLayer.Name = "cmbSnapLayer";
        cmbSnapLayer.Size = new Size(308, 21);
        cmbSnapLayer.TabIndex = 2;
        // 
        // lblSnapLayer
        // 
        lblSnapLayer.AutoSize = true;
        lblSnapLayer.Location = new Point(25, 105);
        lblSnapLayer.Name = "lblSnapLayer";
        lblSnapLayer.Size = new Size(64, 13);
        lblSnapLayer.TabIndex = 83;
        lblSnapLayer.Text = "Snap raster:";
        // 
        // cmbRasterType
        // 
        cmbRasterType.DefaultText = null;
        cmbRasterType.ListProperties.CheckBoxDataMember = "";
        cmbRasterType.ListProperties.DataSource = null;
        cmbRasterType.ListProperties.DisplayMember = "";
        cmbRasterType.Location = new Point(168, 72);
        cmbRasterType.Name = "cmbRasterType";
        cmbRasterType.Size = new Size(308, 21);
        cmbRasterType.TabIndex = 1;
        // 
        // lblRasterType
        // 
        lblRasterType.AutoSize = true;
        lblRasterType.Location = new Point(25, 75);
        lblRasterType.Name = "lblRasterType";
        lblRasterType.Size = new Size(61, 13);
        lblRasterType.TabIndex = 85;
        lblRasterType.Text = "Raster type";
        // 
        // lblUnits
        // 
        lblUnits.AutoSize = true;
        lblUnits.Location = new Point(318, 135);
        lblUnits.Name = "lblUnits";
        lblUnits.Size = new Size(15, 13);
        lblUnits.TabIndex = 102;
        lblUnits.Text = "m";
        // 
        // txtCellsize
        // 
        txtCellsize.Caption = null;
        txtCellsize.SetPasteFilterEnabled(false);
        txtCellsize.Location = new Point(168, 133);
        txtCellsize.Name = "txtCellsize";
        txtCellsize.Size = new Size(144, 19);
        txtCellsize.TabIndex = 9;
        // 
        // lblCellsize
        // 
        lblCellsize.AutoSize = true;
        lblCellsize.Location = new Point(25, 135);
        lblCellsize.Name = "lblCellsize";
        lblCellsize.Size = new Size(48, 13);
        lblCellsize.TabIndex = 101;
        lblCellsize.Text = "Cell size:";
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(486, 204);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 18;
        btnCancel.Text = "&Cancel";
        // 
        // btnCreate
        // 
        btnCreate.Location = new Point(405, 204);
        btnCreate.Name = "btnCreate";
        btnCreate.Size = new Size(75, 23);
        btnCreate.TabIndex = 17;
        btnCreate.Text = "Create";
        // 
        // barDEM
        // 
        barDEM.BackgroundType = BackgroundType.Transparent;
        barDEM.Commands.AddRange(new NCommand[] { optionsPopupCommand });
        barDEM.HasGripper = false;
        barDEM.Location = new Point(482, 160);
        barDEM.Name = "barDEM";
        barDEM.Size = new Size(26, 26);
        barDEM.Tag = "";
        // 
        // optionsPopupCommand
        // 
        optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // txtDEMPath
        // 
        txtDEMPath.Caption = null;
        txtDEMPath.SetPasteFilterEnabled(false);
        txtDEMPath.Location = new Point(168, 163);
        txtDEMPath.Name = "txtDEMPath";
        txtDEMPath.Size = new Size(308, 19);
        txtDEMPath.TabIndex = 10;
        // 
        // lblDEM
        // 
        lblDEM.AutoSize = true;
        lblDEM.Location = new Point(25, 165);
        lblDEM.Name = "lblDEM";
        lblDEM.Size = new Size(76, 13);
        lblDEM.TabIndex = 100;
        lblDEM.Text = "Save DEM as:";
        // 
        // Form2DRaster
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(573, 239);
        this.Controls.Add(lblUnits);
        this.Controls.Add(txtCellsize);
        this.Controls.Add(lblCellsize);
        this.Controls.Add(btnCancel);
        this.Controls.Add(btnCreate);
        this.Controls.Add(barDEM);
        this.Controls.Add(txtDEMPath);
        this.Controls.Add(lblDEM);
        this.Controls.Add(cmbRasterType);
        this.Controls.Add(lblRasterType);
        this.Controls.Add(cmbSnapLayer);
        this.Controls.Add(lblSnapLayer);
        this.Controls.Add(lblTitle);
        this.Controls.Add(lblNote);
        this.Name = "Form2DRaster";
        this.Text = "Form2DRaster";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion Methods

    #region Nested Types

    /// <summary>
    /// Passed by ref so the caller sees AddRasterType's change to Current; without ref, the added
    /// items would still appear in the shared list but Current would stay stale.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct RasterBuildState {
        public RasterTypeItem Current;
        public int UnitSystem;
        public List<RasterTypeItem> Items;
    }
    #endregion Nested Types

    /// <summary>
    /// The component container for the form.
    /// </summary>
    private IContainer components = new System.ComponentModel.Container();
    private Label lblTitle;
    private Label lblNote;
    private ComboBoxWithDefaultText cmbSnapLayer;
    private Label lblSnapLayer;
    private ComboBoxWithDefaultText cmbRasterType;
    private Label lblRasterType;
    private Label lblUnits;
    private CaptionTextBox txtCellsize;
    private Label lblCellsize;
    private NButton btnCancel;
    private NButton btnCreate;
    private StyledToolbar barDEM;
    private NCommand optionsPopupCommand;
    private CaptionTextBox txtDEMPath;
    private Label lblDEM;
    /// <summary>
    /// The application's main form, taken from AppContext in the constructor and also set as this
    /// dialog's Owner.
    /// </summary>
    private FormMain formMain;
    /// <summary>
    /// Created in setText rather than InitializeComponent; it holds the Set A, Intersection and
    /// Union extent commands.
    /// </summary>
    private SetOperationCommands setOperationCommands;
}

/// <summary>
/// A single raster type entry. Name is passed to the raster creator, DisplayText labels the combo
/// entry, SourceKey holds a layer field name, IsGroupHeader marks a separator slot and Index is the
/// entry's list position.
/// </summary>
internal class RasterTypeItem {
    internal RasterTypeItem(string name, string displayText, string sourceKey) {
        this.Name = name;
        this.DisplayText = displayText;
        this.SourceKey = sourceKey;
    }
    /// <summary>
    /// Returns Name, not DisplayText; FillRasterTypes sets the visible combo text explicitly.
    /// </summary>
    public override string ToString() => this.Name;
    internal string Name;
    internal string DisplayText;
    internal string SourceKey;
    internal bool IsGroupHeader;
    internal int Index;
}
