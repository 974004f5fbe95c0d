/*
 * Gathers the settings for writing vector layers of the main map viewer to files: which layers,
 * the output format, the options, the target folder and the coordinate system. These are stored in
 * the object returned by formMain.GetPOIStore(). On Load the form fills the layer list and the
 * format combo, then restores the stored choices. Those assignments raise the change handlers that
 * the constructor wired, so the list's check marks follow the restored layer mode. The three
 * layer-mode checkboxes exclude each other, and two of them also reset the coordinate system. OK
 * saves with validation and sets the store's enabled flag, while any other close saves without
 * checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

/// <summary>
/// The popup keeps no export logic of its own; other code reads the result through GetPOIStore()
/// and GetCoordinateSystem().
/// </summary>
public class FormExportLayers : MyPopup
{
    private FormMain formMain;

    /// <summary>
    /// System layer names, matched case-insensitively; only the keys are read, and each value is a
    /// fixed 8.
    /// </summary>
    private Dictionary<string, int> systemLayers;

    /// <summary>
    /// These values are the combo indices, each equal to its entry's position in formats, so index
    /// 5 in cmbFormat_SelectedIndexChanged is FormatGeoPackage.
    /// </summary>
    internal const int FormatShapefile = 0;

    internal const int FormatDxf = 1;

    internal const int FormatCsv = 2;

    internal const int FormatGml = 3;

    internal const int FormatGeoJson = 4;

    internal const int FormatGeoPackage = 5;

    private StatusButton csButton;

    /// <summary>
    /// The coordinate system shown on csButton; it is set only through SetCoordinateSystem, so the
    /// button text stays in step with it.
    /// </summary>
    private TGIS_CSCoordinateSystem coordinateSystem;

    private IContainer components;

    private Label lblLayers;

    private NCheckBox chkSelectAllLayers;

    private NButton btnCancel;

    private NButton btnOK;

    private ThemedListBox lstLayers;

    private NCheckBox chkAllSysemLayers;

    private Label lblFormat;

    private ComboBoxWithDefaultText cmbFormat;

    private StyledToolbar barFolder;

    private NCommand pageCommandTwo;

    private CaptionTextBox txtFolder;

    private Label lblFolder;

    private NCheckBox chkSelectedOnly;

    private NCheckBox chkIgnoreEmptyLayer;

    private NCheckBox chkUseOneFile;

    private Label lblFilename;

    private CaptionTextBox txtFilename;

    private NCheckBox chkOverwriteFiles;

    private NCheckBox chkCurrentLayer;

    private Label lblCS;

    /// <summary>
    /// The order must match the Format constants, because the combo index is stored as formatIndex
    /// and compared against them.
    /// </summary>
    private string[] formats = new string[]
    {
        "Shapefile (*.shp)",
        "AutoCAD DXF (*.dxf)",
        "Comma Separated Values (point layers only) (*.csv)",
        "Geographic Markup Language (*.xml)",
        "GeoJSON (*.json)",
        Localizer2.GetLocalizedString("10118") + " (*.gpkg)"
    };

    /// <summary>
    /// CreateCsButton must follow InitializeComponent because it sizes and places itself from
    /// cmbFormat and lblCS. OnPopupHidden is called here once only to attach the event handlers.
    /// </summary>
    public FormExportLayers()
    {
        HelpIndex = 246;
        formMain = AppContext.MainForm;
        InitializeComponent();
        csButton = CreateCsButton();
        FormMain.ApplyButtonTheme(this);
        OnPopupShown();
        OnPopupHidden();
    }

    /// <summary>
    /// Closing is hooked only for a non-null popup; it is what saves settings when the popup closes
    /// by any route other than OK.
    /// </summary>
    public override void SetPopup(NPopup popup)
    {
        base.SetPopup(popup);
        if (popup != null)
        {
            popup.Closing += Popup_Closing;
        }
    }

    protected override void OnPopupShown()
    {
        Title = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("10396"));
        lblLayers.Text = Localizer2.GetLocalizedString("7961") + AppConstants.ColonSeparator();
        chkCurrentLayer.Text = Localizer2.GetLocalizedString("6985");
        chkAllSysemLayers.Text = Localizer2.GetLocalizedString("1326");
        if (formMain.IsEpanetEngine())
        {
            chkAllSysemLayers.Text = ModelConstants.ToLegacyTitle(chkAllSysemLayers.Text, false);
        }
        chkSelectAllLayers.Text = Localizer2.GetLocalizedString("997");
        lblFormat.Text = Localizer2.GetLocalizedString("1066") + AppConstants.ColonSeparator();
        chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
        chkIgnoreEmptyLayer.Text = Localizer2.GetLocalizedString("10408");
        chkUseOneFile.Text = Localizer2.GetLocalizedString("10409");
        lblFilename.Text = Localizer2.GetLocalizedString("175");
        lblFolder.Text = Localizer2.GetLocalizedString("10410") + AppConstants.ColonSeparator();
        chkOverwriteFiles.Text = Localizer2.GetLocalizedString("10411");
        lblCS.Text = Localizer2.GetLocalizedString("488") + AppConstants.ColonSeparator();
        lblCS.AutoSize = true;
        btnOK.Text = Localizer2.GetLocalizedString("165");
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("218");
        pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("10412");
        LayoutHelpers.AlignRightOf(barFolder, txtFolder);
    }

    private StatusButton CreateCsButton()
    {
        StatusButton statusButton = FormMain.CreateStatusButton();
        statusButton.TrimText = true;
        statusButton.UseHoverColor = true;
        statusButton.HoverColor = NUIManager.Palette.Window;
        statusButton.FlatStyle = FlatStyle.Standard;
        statusButton.Tag = 13;
        statusButton.Click += CsButton_Click;
        Controls.Add(statusButton);
        statusButton.Size = cmbFormat.Size;
        // The button sits 6 pixels below the CS label, with the same width and height as the
        // format combo.
        statusButton.Location = new Point(cmbFormat.Left, lblCS.Bounds.Bottom + 6);
        return statusButton;
    }

    internal TGIS_CSCoordinateSystem GetCoordinateSystem()
    {
        return coordinateSystem;
    }

    /// <summary>
    /// The button stays locked while the modal dialog is open. The dialog's selection is read
    /// before Dispose, and it is applied only on DialogResult.OK, so Cancel leaves the current
    /// system as it was.
    /// </summary>
    private void CsButton_Click(object sender, EventArgs e)
    {
        try
        {
            csButton.Locked = true;
            FormCS formCS = new FormCS(formMain, coordinateSystem, false);
            DialogResult dialogResult = formCS.ShowDialog();
            TGIS_CSCoordinateSystem selectedCS = formCS.selectedSystem;
            formCS.Dispose();
            csButton.Locked = false;
            if (dialogResult == DialogResult.OK)
            {
                SetCoordinateSystem(selectedCS);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// The button text comes from the main form's status formatter, and Refresh repaints it at
    /// once.
    /// </summary>
    private void SetCoordinateSystem(TGIS_CSCoordinateSystem cs)
    {
        coordinateSystem = cs;
        csButton.Text = formMain.FormatCsStatus(cs);
        csButton.Refresh();
    }

    protected override void OnPopupHidden()
    {
        Load += FormExportLayers_Load;
        chkCurrentLayer.CheckedChanged += chkCurrentLayer_CheckedChanged;
        chkSelectAllLayers.CheckedChanged += chkSelectAllLayers_CheckedChanged;
        chkAllSysemLayers.CheckedChanged += chkAllSysemLayers_CheckedChanged;
        cmbFormat.SelectedIndexChanged += cmbFormat_SelectedIndexChanged;
        chkUseOneFile.CheckedChanged += chkUseOneFile_CheckedChanged;
        pageCommandTwo.Click += pageCommandTwo_Click;
        btnOK.Click += btnOK_Click;
        btnCancel.Click += btnCancel_Click;
    }

    /// <summary>
    /// The browse dialog starts in the first non-empty folder of three: the text box, then
    /// formMain.gclass1_0.string_104 when gclass1_0 exists, then locationPaths.GetPath(8).
    /// </summary>
    private void pageCommandTwo_Click(object sender, CommandEventArgs e)
    {
        string str = txtFolder.Text;
        if (string.IsNullOrEmpty(str) && formMain.gclass1_0 != null)
        {
            str = formMain.gclass1_0.string_104;
        }
        if (string.IsNullOrEmpty(str))
        {
            str = formMain.locationPaths.GetPath(8);
        }
        formMain.GetPOIStore().SelectFile(pageCommandTwo.Properties.TooltipText, txtFolder, str, formMain, null);
    }

    private void cmbFormat_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The single-file option is offered only for GeoPackage, and overwrite is offered for
        // every format except GeoPackage.
        chkUseOneFile.Enabled = cmbFormat.SelectedIndex == 5;
        chkOverwriteFiles.Enabled = cmbFormat.SelectedIndex != 5;
        UpdateFilenameEnabled();
    }

    private void UpdateFilenameEnabled()
    {
        // The filename box is enabled only when the single-file option is both enabled and
        // checked, so switching away from GeoPackage disables it even if the box stays checked.
        lblFilename.Enabled = txtFilename.Enabled = chkUseOneFile.Enabled && chkUseOneFile.Checked;
    }

    private void Popup_Closing(object sender, CancelEventArgs e)
    {
        // LoadSettings clears enabled and btnOK_Click sets it just before closing. So this save
        // without checks runs only for Cancel or any other close, and the choices are still
        // remembered.
        if (!formMain.GetPOIStore().enabled)
        {
            SaveSettings(validate: false);
        }
    }

    private void FormExportLayers_Load(object sender, EventArgs e)
    {
        AppHelpers.ResizeCheckAndRadioButtons(this);
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        // System layers must load before LoadSettings, because the system-layer mode checks items
        // against this dictionary.
        LoadSystemLayers();
        LoadLayers();
        NListBoxItemCollection items = cmbFormat.Items;
        TGIS_CSCoordinateSystem savedCs;
        object[] formatItems = formats;
        items.AddRange(formatItems);
        LoadSettings(out savedCs);
        // This replaces any coordinate system that the checkbox handlers set during LoadSettings
        // with the one LoadSettings returns.
        SetCoordinateSystem(savedCs);
    }

    private void LoadSettings(out TGIS_CSCoordinateSystem cs)
    {
        TGIS_CSCoordinateSystem loadedCs = null;
        // Resetting the flag here means a later close counts as not confirmed unless OK sets it
        // again.
        formMain.GetPOIStore().enabled = false;
        Dictionary<string, int> layerNames = formMain.GetPOIStore().CountUniqueLayers();
        // Setting the index raises SelectedIndexChanged, which updates which options are enabled
        // before the checkboxes below are restored.
        cmbFormat.SelectedIndex = formMain.GetPOIStore().formatIndex;
        chkSelectedOnly.Checked = formMain.GetPOIStore().selectedOnly;
        chkIgnoreEmptyLayer.Checked = formMain.GetPOIStore().requireFeatures;
        chkUseOneFile.Checked = formMain.GetPOIStore().singleFileOutput;
        txtFilename.Text = formMain.GetPOIStore().baseName;
        chkOverwriteFiles.Checked = formMain.GetPOIStore().overwriteExisting;
        txtFolder.Text = formMain.GetPOIStore().outputFolder;
        // Each of these three assignments raises its handler, and a handler that checks one mode
        // unchecks the other two. Because select-all is assigned last, when several stored modes
        // are true the last one assigned wins.
        chkCurrentLayer.Checked = formMain.GetPOIStore().includeAttributes;
        chkAllSysemLayers.Checked = formMain.GetPOIStore().keepSource;
        chkSelectAllLayers.Checked = formMain.GetPOIStore().reprojectLayers;
        if (chkSelectAllLayers.Checked)
        {
            CheckAllLayers(check: true);
            if (lstLayers.Items.Count > 0)
            {
                // Items are inserted at the top, so item 0 is the last eligible layer in the
                // viewer's order.
                loadedCs = GetLayerCS(lstLayers.Items[0].Text);
            }
        }
        else if (chkAllSysemLayers.Checked)
        {
            CheckLayers(systemLayers);
            // For an empty dictionary, FirstOrDefault gives a null key, and GetLayerCS then falls
            // back to the viewer's coordinate system whether the lookup fails or throws.
            loadedCs = GetLayerCS(systemLayers.FirstOrDefault().Key);
        }
        else if (chkCurrentLayer.Checked)
        {
            // The handler is called directly so the current layer's check mark and coordinate
            // system are applied even if the assignment above raised no event.
            chkCurrentLayer_CheckedChanged(null, null);
            if (formMain.GetCurrentLayer() != null)
            {
                loadedCs = formMain.GetCurrentLayer().CS;
            }
        }
        else
        {
            // With no mode checked, the stored layer names from CountUniqueLayers are checked
            // again.
            CheckLayers(layerNames);
            loadedCs = GetLayerCS(layerNames.FirstOrDefault().Key);
        }
        // A stored selected-only flag is kept only if some checked vector layer still has a
        // selection.
        if (chkSelectedOnly.Checked)
        {
            ValidateSelectedOnly();
        }
        // When no layer supplied a coordinate system, the map viewer's own system is used.
        if (loadedCs != null)
        {
            cs = loadedCs;
        }
        else
        {
            cs = formMain.tgis_ViewerWnd_0.CS;
        }
    }

    /// <summary>
    /// A missing layer or an exception from the lookup both fall back to the viewer's coordinate
    /// system, so this never returns the result of a failed search.
    /// </summary>
    private TGIS_CSCoordinateSystem GetLayerCS(string layerName)
    {
        try
        {
            TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, layerName);
            if (layer != null)
            {
                return layer.CS;
            }
        }
        catch
        {
        }
        return formMain.tgis_ViewerWnd_0.CS;
    }

    /// <summary>
    /// The loop stops at the first checked vector layer with selected shapes. Layers that are not
    /// TGIS_LayerVector never count.
    /// </summary>
    private void ValidateSelectedOnly()
    {
        bool flag = false;
        for (int i = 0; i < lstLayers.Items.Count; i++)
        {
            if (lstLayers.Items[i].Checked && formMain.tgis_ViewerWnd_0.Get(lstLayers.Items[i].Text) is TGIS_LayerVector layer && AppHelpers.HasSelectedShapes(layer))
            {
                flag = true;
                break;
            }
        }
        if (!flag)
        {
            chkSelectedOnly.Checked = false;
        }
    }

    /// <summary>
    /// The checks run in this order: at least one layer, then a filename for GeoPackage, then a
    /// non-empty folder, then an existing folder. Fields written before a failing check are already
    /// in the store, but SaveAll runs only when every check passes. With validate false, nothing is
    /// refused.
    /// </summary>
    private bool SaveSettings(bool validate)
    {
        formMain.GetPOIStore().layerNames.Clear();
        for (int i = 0; i < lstLayers.Items.Count; i++)
        {
            if (lstLayers.Items[i].Checked)
            {
                formMain.GetPOIStore().layerNames.Add(lstLayers.Items[i].Text);
            }
        }
        // The non-short-circuit & evaluates both sides. With validate false the condition is
        // always false, so an empty layer list is stored silently.
        if (formMain.GetPOIStore().layerNames.Count == 0 & validate)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"), MessageBoxIcon.Hand);
            lstLayers.Focus();
            return false;
        }
        formMain.GetPOIStore().formatIndex = cmbFormat.SelectedIndex;
        formMain.GetPOIStore().selectedOnly = chkSelectedOnly.Checked;
        formMain.GetPOIStore().requireFeatures = chkIgnoreEmptyLayer.Checked;
        formMain.GetPOIStore().singleFileOutput = chkUseOneFile.Checked;
        formMain.GetPOIStore().overwriteExisting = chkOverwriteFiles.Checked;
        formMain.GetPOIStore().reprojectLayers = chkSelectAllLayers.Checked;
        formMain.GetPOIStore().includeAttributes = chkCurrentLayer.Checked;
        formMain.GetPOIStore().keepSource = chkAllSysemLayers.Checked;
        if (formMain.GetPOIStore().IsGeoPackageOutput())
        {
            // Only the bare name is kept: for example, " out.gpkg " is trimmed to "out.gpkg", and
            // the extension is removed to leave "out".
            string fileName = Path.GetFileNameWithoutExtension(txtFilename.Text.Trim());
            if (string.IsNullOrEmpty(fileName) & validate)
            {
                FormMessage.ShowTextWithIcon(AppHelpers.FormatCaption(lblFilename.Text), MessageBoxIcon.Hand);
                txtFilename.Focus();
                return false;
            }
            formMain.GetPOIStore().baseName = fileName;
        }
        if (string.IsNullOrEmpty(txtFolder.Text) & validate)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("190"), MessageBoxIcon.Hand);
            txtFolder.Focus();
            return false;
        }
        // The existence test uses the untrimmed text, but the trimmed text is what gets stored
        // below.
        if (!Directory.Exists(txtFolder.Text) & validate)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("602"), txtFolder.Text), MessageBoxIcon.Hand);
            txtFolder.Focus();
            return false;
        }
        formMain.GetPOIStore().outputFolder = txtFolder.Text.Trim();
        formMain.SaveAll();
        return true;
    }

    /// <summary>
    /// When gclass1_0 is null or returns no list, the dictionary stays empty, and the system-layer
    /// mode then unchecks every item.
    /// </summary>
    private void LoadSystemLayers()
    {
        List<string> systemLayerNames = formMain.gclass1_0?.method_148(false);
        systemLayers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        if (systemLayerNames != null)
        {
            foreach (string item in systemLayerNames)
            {
                // Add throws on a name that repeats when case is ignored.
                systemLayers.Add(item, 8);
            }
        }
    }

    private void LoadLayers()
    {
        for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            // A layer is listed if it is vector or can be converted to vector, and if its
            // TagInternal is not 1.
            if (formMain.tgis_ViewerWnd_0.Items.get_Items(i) is TGIS_Layer tGIS_Layer
                && (tGIS_Layer is TGIS_LayerVector || formMain.TryConvertToVectorLayer(tGIS_Layer, out TGIS_LayerVector _))
                && tGIS_Layer.TagInternal != 1)
            {
                if (lstLayers.Items.Count == 0)
                {
                    lstLayers.Items.Add(tGIS_Layer.Name);
                }
                else
                {
                    // Inserting at the top reverses the viewer's order. For example, viewer layers
                    // A, B, C appear in the list as C, B, A.
                    lstLayers.Items.Insert(0, tGIS_Layer.Name);
                }
            }
        }
    }

    private void chkSelectAllLayers_CheckedChanged(object sender, EventArgs e)
    {
        // Unchecking select all clears every item. Checking it clears the other two modes first,
        // since unchecking system layers clears every item.
        if (chkSelectAllLayers.Checked)
        {
            chkAllSysemLayers.Checked = false;
            chkCurrentLayer.Checked = false;
        }
        CheckAllLayers(chkSelectAllLayers.Checked);
    }

    private void CheckAllLayers(bool check)
    {
        for (int i = 0; i < lstLayers.Items.Count; i++)
        {
            lstLayers.Items[i].Checked = check;
        }
    }

    /// <summary>
    /// Checking this box checks exactly the items found in systemLayers and takes the coordinate
    /// system from its first entry.
    /// </summary>
    private void chkAllSysemLayers_CheckedChanged(object sender, EventArgs e)
    {
        if (chkAllSysemLayers.Checked)
        {
            chkCurrentLayer.Checked = false;
            chkSelectAllLayers.Checked = false;
            CheckLayers(systemLayers);
            TGIS_CSCoordinateSystem cS = GetLayerCS(systemLayers.FirstOrDefault().Key);
            SetCoordinateSystem(cS);
        }
        else
        {
            CheckLayers();
        }
    }

    /// <summary>
    /// A null argument unchecks every item. Names are matched with the dictionary's own comparer,
    /// so the match is case-insensitive for systemLayers but not for the one-entry dictionary built
    /// in chkCurrentLayer_CheckedChanged.
    /// </summary>
    private void CheckLayers(Dictionary<string, int> layers = null)
    {
        try
        {
            for (int i = 0; i < lstLayers.Items.Count; i++)
            {
                if (layers != null && layers.ContainsKey(lstLayers.Items[i].Text))
                {
                    lstLayers.Items[i].Checked = true;
                }
                else
                {
                    lstLayers.Items[i].Checked = false;
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Unchecking this box leaves the check marks as they are, unlike the other two modes.
    /// </summary>
    private void chkCurrentLayer_CheckedChanged(object sender, EventArgs e)
    {
        if (chkCurrentLayer.Checked)
        {
            chkAllSysemLayers.Checked = false;
            chkSelectAllLayers.Checked = false;
            if (formMain.GetCurrentLayer() is TGIS_LayerVector currentLayer)
            {
                Dictionary<string, int> layerNames = new Dictionary<string, int>();
                layerNames.Add(currentLayer.Name, 8);
                CheckLayers(layerNames);
                SetCoordinateSystem(currentLayer.CS);
            }
            else
            {
                // With no current vector layer nothing is checked, and the coordinate system is
                // left unchanged.
                CheckAllLayers(check: false);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Each SetChildIndex(…, 0) call moves that control to the front in turn, so lblCS, set last,
    /// ends up frontmost.
    /// </summary>
    private void InitializeComponent()
    {
        lblLayers = new Label();
        chkSelectAllLayers = new NCheckBox();
        btnCancel = new NButton();
        btnOK = new NButton();
        lstLayers = new ThemedListBox();
        chkAllSysemLayers = new NCheckBox();
        lblFormat = new Label();
        cmbFormat = new ComboBoxWithDefaultText();
        barFolder = new StyledToolbar();
        pageCommandTwo = new NCommand();
        txtFolder = new CaptionTextBox();
        lblFolder = new Label();
        chkSelectedOnly = new NCheckBox();
        chkIgnoreEmptyLayer = new NCheckBox();
        chkUseOneFile = new NCheckBox();
        lblFilename = new Label();
        txtFilename = new CaptionTextBox();
        chkOverwriteFiles = new NCheckBox();
        chkCurrentLayer = new NCheckBox();
        lblCS = new Label();
        SuspendLayout();
        lblLayers.Location = new Point(12, 29);
        lblLayers.Name = "lblLayers";
        lblLayers.Size = new Size(88, 13);
        lblLayers.TabIndex = 23;
        lblLayers.Text = "Layers:";
        chkSelectAllLayers.ButtonProperties.BorderOffset = 2;
        chkSelectAllLayers.Location = new Point(10, 399);
        chkSelectAllLayers.Name = "chkSelectAllLayers";
        chkSelectAllLayers.Size = new Size(75, 15);
        chkSelectAllLayers.TabIndex = 3;
        chkSelectAllLayers.Text = "Select &all";
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(486, 395);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 22;
        btnCancel.Text = "&Cancel";
        btnOK.Location = new Point(405, 395);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(75, 23);
        btnOK.TabIndex = 21;
        btnOK.Text = "&OK";
        lstLayers.CheckBoxDataMember = "";
        lstLayers.CheckBoxes = true;
        lstLayers.Location = new Point(12, 45);
        lstLayers.Name = "lstLayers";
        lstLayers.Size = new Size(193, 304);
        lstLayers.TabIndex = 0;
        chkAllSysemLayers.ButtonProperties.BorderOffset = 2;
        chkAllSysemLayers.Location = new Point(10, 377);
        chkAllSysemLayers.Name = "chkAllSysemLayers";
        chkAllSysemLayers.Size = new Size(75, 15);
        chkAllSysemLayers.TabIndex = 2;
        chkAllSysemLayers.Text = "Select &all";
        lblFormat.Location = new Point(214, 29);
        lblFormat.Name = "lblFormat";
        lblFormat.Size = new Size(88, 13);
        lblFormat.TabIndex = 25;
        lblFormat.Text = "Format";
        cmbFormat.DefaultText = null;
        cmbFormat.ListProperties.CheckBoxDataMember = "";
        cmbFormat.ListProperties.DataSource = null;
        cmbFormat.ListProperties.DisplayMember = "";
        cmbFormat.Location = new Point(216, 45);
        cmbFormat.Name = "cmbFormat";
        cmbFormat.Size = new Size(299, 21);
        cmbFormat.TabIndex = 7;
        barFolder.BackgroundType = BackgroundType.Transparent;
        barFolder.Commands.AddRange(new NCommand[] { pageCommandTwo });
        barFolder.HasGripper = false;
        barFolder.Location = new Point(509, 253);
        barFolder.Name = "barFolder";
        barFolder.Size = new Size(26, 26);
        barFolder.Tag = "";
        pageCommandTwo.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        txtFolder.Caption = null;
        txtFolder.SetPasteFilterEnabled(false);
        txtFolder.Location = new Point(216, 256);
        txtFolder.Name = "txtFolder";
        txtFolder.Size = new Size(299, 19);
        txtFolder.TabIndex = 14;
        lblFolder.AutoSize = true;
        lblFolder.Location = new Point(214, 240);
        lblFolder.Name = "lblFolder";
        lblFolder.Size = new Size(92, 13);
        lblFolder.TabIndex = 30;
        lblFolder.Text = "Destination Folder";
        chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        chkSelectedOnly.Location = new Point(214, 74);
        chkSelectedOnly.Name = "chkSelectedOnly";
        chkSelectedOnly.Size = new Size(161, 15);
        chkSelectedOnly.TabIndex = 8;
        chkSelectedOnly.Text = "Selected entity only";
        chkIgnoreEmptyLayer.ButtonProperties.BorderOffset = 2;
        chkIgnoreEmptyLayer.Location = new Point(214, 96);
        chkIgnoreEmptyLayer.Name = "chkIgnoreEmptyLayer";
        chkIgnoreEmptyLayer.Size = new Size(161, 15);
        chkIgnoreEmptyLayer.TabIndex = 9;
        chkIgnoreEmptyLayer.Text = "Ignore empty layers";
        chkUseOneFile.ButtonProperties.BorderOffset = 2;
        chkUseOneFile.Location = new Point(214, 118);
        chkUseOneFile.Name = "chkUseOneFile";
        chkUseOneFile.Size = new Size(185, 15);
        chkUseOneFile.TabIndex = 11;
        chkUseOneFile.Text = "Expor to one file";
        lblFilename.Location = new Point(246, 138);
        lblFilename.Name = "lblFilename";
        lblFilename.Size = new Size(88, 13);
        lblFilename.TabIndex = 33;
        lblFilename.Text = "Folder";
        txtFilename.Caption = null;
        txtFilename.SetPasteFilterEnabled(false);
        txtFilename.Location = new Point(249, 154);
        txtFilename.Name = "txtFilename";
        txtFilename.Size = new Size(160, 19);
        txtFilename.TabIndex = 12;
        chkOverwriteFiles.ButtonProperties.BorderOffset = 2;
        chkOverwriteFiles.Location = new Point(214, 282);
        chkOverwriteFiles.Name = "chkOverwriteFiles";
        chkOverwriteFiles.Size = new Size(75, 15);
        chkOverwriteFiles.TabIndex = 15;
        chkOverwriteFiles.Text = "Overwrite existing file(s) if any";
        chkCurrentLayer.ButtonProperties.BorderOffset = 2;
        chkCurrentLayer.Location = new Point(10, 355);
        chkCurrentLayer.Name = "chkCurrentLayer";
        chkCurrentLayer.Size = new Size(128, 15);
        chkCurrentLayer.TabIndex = 1;
        chkCurrentLayer.Text = "Current layer";
        lblCS.Location = new Point(214, 180);
        lblCS.Name = "lblCS";
        lblCS.Size = new Size(88, 13);
        lblCS.TabIndex = 36;
        lblCS.Text = "Folder";
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(lblCS);
        Controls.Add(chkCurrentLayer);
        Controls.Add(chkOverwriteFiles);
        Controls.Add(lblFilename);
        Controls.Add(txtFilename);
        Controls.Add(chkUseOneFile);
        Controls.Add(chkSelectedOnly);
        Controls.Add(chkIgnoreEmptyLayer);
        Controls.Add(lblFolder);
        Controls.Add(barFolder);
        Controls.Add(txtFolder);
        Controls.Add(cmbFormat);
        Controls.Add(lblFormat);
        Controls.Add(chkAllSysemLayers);
        Controls.Add(lblLayers);
        Controls.Add(chkSelectAllLayers);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(lstLayers);
        Margin = new Padding(2);
        Name = "FormExportLayers";
        Size = new Size(570, 428);
        Controls.SetChildIndex(lstLayers, 0);
        Controls.SetChildIndex(btnOK, 0);
        Controls.SetChildIndex(btnCancel, 0);
        Controls.SetChildIndex(chkSelectAllLayers, 0);
        Controls.SetChildIndex(lblLayers, 0);
        Controls.SetChildIndex(chkAllSysemLayers, 0);
        Controls.SetChildIndex(lblFormat, 0);
        Controls.SetChildIndex(cmbFormat, 0);
        Controls.SetChildIndex(txtFolder, 0);
        Controls.SetChildIndex(barFolder, 0);
        Controls.SetChildIndex(lblFolder, 0);
        Controls.SetChildIndex(chkIgnoreEmptyLayer, 0);
        Controls.SetChildIndex(chkSelectedOnly, 0);
        Controls.SetChildIndex(chkUseOneFile, 0);
        Controls.SetChildIndex(txtFilename, 0);
        Controls.SetChildIndex(lblFilename, 0);
        Controls.SetChildIndex(chkOverwriteFiles, 0);
        Controls.SetChildIndex(chkCurrentLayer, 0);
        Controls.SetChildIndex(lblCS, 0);
        ResumeLayout(false);
        PerformLayout();
    }

    private void chkUseOneFile_CheckedChanged(object sender, EventArgs e)
    {
        UpdateFilenameEnabled();
    }

    /// <summary>
    /// A failed validation keeps the popup open with focus on the faulty field. On success, enabled
    /// is set before closing so that Popup_Closing does not save a second time.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        if (!SaveSettings(validate: true))
        {
            return;
        }
        formMain.GetPOIStore().enabled = true;
        ClosePopup();
    }

    /// <summary>
    /// Closing still runs Popup_Closing, which stores the current choices without validation.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
        ClosePopup();
    }
}
