/*
 * Merges the checked raster layers of the main map into one DEM file. The user picks source
 * layers, an output coordinate system, an optional snap raster, an extent and a cell size. The
 * extent comes from the snap raster or from the union or intersection of the checked layers, each
 * reprojected into the output system. On Merge the inputs are validated, the layers are reopened
 * from their files in a hidden viewer set to the output system, and their cell sizes are compared.
 * The viewer is then exported with a column count taken from the extent width and cell size, and
 * the result goes to LayerContext. Static fields carry the entries between openings: Load restores
 * them and FormClosing saves them.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;


public class FormMergeDEM : HelpAwareForm
{
    /// <summary>
    /// These static fields keep their values for the life of the process, so a reopened dialog
    /// shows the last cell size, snap choice, path and extent. FormMergeDEM_Load restores them and
    /// FormMergeDEM_FormClosing stores them.
    /// </summary>
    private static string savedCellSize = "";
    private static int savedSnapLayerIndex = 0;
    private FormMain formMain;
    /// <summary>
    /// Target coordinate system for extents, cell size and the merge viewer. SetOutputCS keeps it
    /// in step with csButton and lblUnits.
    /// </summary>
    private TGIS_CSCoordinateSystem outputCS;
    private StatusButton csButton;
    /// <summary>
    /// Hidden viewer that holds fresh copies of the source layers only while a merge runs; the
    /// export reads from it.
    /// </summary>
    private TGIS_ViewerWnd mergeViewer;
    /// <summary>
    /// Snap/intersection/union command strip. It is created in LocalizeControls, so it exists
    /// before Load or any handler uses it.
    /// </summary>
    private SetOperationCommands extentCommands;
    private IContainer components;
    private Label lblUnits;
    private CaptionTextBox txtCellsize;
    private Label lblCellsize;
    private NButton btnCancel;
    private NButton btnMerge;
    private StyledToolbar barDEM;
    private NCommand optionsPopupCommand;
    private CaptionTextBox txtDEMPath;
    private Label lblDEM;
    private Label lblTitle;
    private Label lblNote;
    private ThemedListBox lstSourceLyrs;
    private Label lblSourceLyrs;
    private Label lblCS;
    private Label lblSnapLayer;
    private ItemGridControl cmbSnapLayer;
    private Label lblOutputExtent;
    private Label lblMinX;
    private CaptionTextBox txtMinX;
    private CaptionTextBox txtMaxX;
    private Label lblMaxX;
    private CaptionTextBox txtMinY;
    private Label lblMinY;
    private CaptionTextBox txtMaxY;
    private Label lblMaxY;
    private NCheckBox chkAll;
    private static string savedDemPath;
    private static string savedMaxX;
    private static string savedMinX;
    private static string savedMaxY;
    private static string savedMinY;
    /// <summary>
    /// The order matters: LocalizeControls creates extentCommands and wires chkAll, and
    /// CreateCsButton sizes itself from lstSourceLyrs, which InitializeComponent has already built.
    /// </summary>
    public FormMergeDEM()
    {
        HelpTopic = 0x43;
        InitializeComponent();
        formMain = AppContext.MainForm;
        Owner = formMain;
        // The theme callback is built once and cached in HandlerCache, so every dialog passes the
        // same delegate instance.
        AppHelpers.ConfigureDialog(this, btnMerge, btnCancel, HandlerCache.MainFormAction ?? (HandlerCache.MainFormAction = new Action<Form>(FormMain.ApplyButtonTheme)));
        LocalizeControls();
        csButton = CreateCsButton();
        CreateMergeViewer();
        attachEventHandlers();
        // Places the browse toolbar beside the path box; LocalizeControls later measures from that
        // toolbar's position.
        LayoutHelpers.AlignRightOf(barDEM, txtDEMPath);
    }

    private void FormMergeDEM_Shown(object sender, EventArgs e)
    {
        // Centers the button vertically on the label. For example, a 21 px button and a 13 px
        // label give a top 4 px above the label's top.
        csButton.Location = new Point(lstSourceLyrs.Location.X, lblCS.Location.Y - ((csButton.Height - lblCS.Height) / 2));
    }

    protected override void attachEventHandlers()
    {
        base.Load += new EventHandler(FormMergeDEM_Load);
        base.FormClosing += new FormClosingEventHandler(FormMergeDEM_FormClosing);
        optionsPopupCommand.Click += new CommandEventHandler(optionsPopupCommand_Click);
        btnMerge.Click += new EventHandler(btnMerge_Click);
        // The cached handlers mean the same delegate instances are attached every time. The cell
        // size box gets the decimal filter and the four extent boxes get the numeric filter.
        txtCellsize.KeyPress += HandlerCache.CellsizeKeyPress ?? (HandlerCache.CellsizeKeyPress = new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress));
        this.Shown += new EventHandler(FormMergeDEM_Shown);
        txtMaxX.KeyPress += HandlerCache.ExtentKeyPress ?? (HandlerCache.ExtentKeyPress = new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress));
        txtMinX.KeyPress += HandlerCache.ExtentKeyPress ?? (HandlerCache.ExtentKeyPress = new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress));
        txtMaxY.KeyPress += HandlerCache.ExtentKeyPress ?? (HandlerCache.ExtentKeyPress = new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress));
        txtMinY.KeyPress += HandlerCache.ExtentKeyPress ?? (HandlerCache.ExtentKeyPress = new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress));
        // ItemGridControl exposes event subscription as a method call rather than a += event.
        cmbSnapLayer.SelectedIndexChanged(new EventHandler(cmbSnapLayer_SelectedIndexChanged));
        lstSourceLyrs.CheckedChanged += lstSourceLyrs_CheckedChanged;
    }

    /// <summary>
    /// When a layer is checked or unchecked, the extent is recomputed with whichever set operation
    /// is active. If neither intersection nor union is checked, for example in snap mode, the
    /// fields are left alone.
    /// </summary>
    private void lstSourceLyrs_CheckedChanged(object sender, NListBoxItemCheckEventArgs e)
    {
        if (extentCommands.GetIntersectionCommand().Checked)
        {
            UpdateExtentFromSources(false);
        }
        else if (extentCommands.GetUnionCommand().Checked)
        {
            UpdateExtentFromSources(true);
        }
    }

    private void cmbSnapLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Index 0 is the caption entry added in Load, so only indexes above 0 are real layers.
        if (cmbSnapLayer.SelectedIndex() > 0)
        {
            // The layer is looked up by its display name in the main viewer. A layer that is not a
            // pixel layer yields null and is skipped.
            TGIS_LayerPixel snapLayer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, cmbSnapLayer.Text) as TGIS_LayerPixel;
            if (snapLayer != null)
            {
                // Switches the strip to snap mode first, so a later source check change does not
                // overwrite the snap extent.
                extentCommands.GetSetACommand().PerformClick();
                SetOutputCS(snapLayer.CS);
                SetExtentFields(snapLayer.Extent);
                // This runs after SetOutputCS, whose UpdateCellSize call also writes txtCellsize,
                // so the snap layer's own pixel width is the value that remains.
                txtCellsize.Text = VectorLayerExtensions.GetPixelCellWidth(snapLayer).ToString();
            }
        }
        // The set operation commands can be used only while a real snap layer is chosen.
        extentCommands.SetCommandsEnabled(cmbSnapLayer.SelectedIndex() > 0);
    }

    private void CreateMergeViewer()
    {
        mergeViewer = new TGIS_ViewerWnd();
        mergeViewer.Size = new Size(0x120, 0x120);
        // The viewer is placed outside the client area, so it is never seen yet can host layers
        // for the export.
        mergeViewer.Location = new Point(-999, -999);
        this.Controls.Add(mergeViewer);
    }

    private StatusButton CreateCsButton()
    {
        StatusButton statusButton = FormMain.CreateStatusButton();
        statusButton.TrimText = true;
        statusButton.UseHoverColor = true;
        statusButton.HoverColor = Color.White;
        statusButton.FlatStyle = FlatStyle.Standard;
        statusButton.Click += new EventHandler(csButton_Click);
        statusButton.TabIndex = 3;
        base.Controls.Add(statusButton);
        statusButton.Width = lstSourceLyrs.Width;
        // A 21 px design height, scaled to the current vertical DPI factor.
        statusButton.Height = AppHelpers.ScaleVertical(0x15);
        return statusButton;
    }

    private void SetOutputCS(TGIS_CSCoordinateSystem cs)
    {
        outputCS = cs;
        csButton.Text = formMain.FormatCsStatus(outputCS);
        csButton.Refresh();
        lblUnits.Text = formMain.GetUnitsForCs(outputCS);
        // Any change of output system recomputes the cell size in the new units.
        UpdateCellSize();
    }

    /// <summary>
    /// Derives a default cell size in output units from the first listed layer, checked or not.
    /// </summary>
    private void UpdateCellSize()
    {
        if (lstSourceLyrs.Items.Count > 0)
        {
            // Takes the first list item by name; it does not look at the checked state.
            TGIS_LayerPixel lpx = (TGIS_LayerPixel)formMain.tgis_ViewerWnd_0.Get(lstSourceLyrs.Items[0].Text);
            // A missing CS is replaced on the main map's layer itself, so the ToCS calls below
            // have a system to convert from.
            if (lpx.CS == null)
            {
                lpx.CS = new TGIS_CSUnknownCoordinateSystem();
            }
            // Native pixel width. For example, an extent of 0 to 1000 over 500 columns gives 2.
            var dist = (lpx.Extent.XMax - lpx.Extent.XMin) / lpx.BitWidth;
            TGIS_Point corner = new TGIS_Point(lpx.Extent.XMin, lpx.Extent.YMax);
            TGIS_Point point2 = new TGIS_Point(corner.X + dist, corner.Y);
            // Both points are one pixel apart along the top edge. After reprojection, their X
            // difference is one pixel's width in output units, which only approximates the width
            // away from that corner.
            corner = lpx.CS.ToCS(outputCS, corner);
            point2 = lpx.CS.ToCS(outputCS, point2);
            dist = point2.X - corner.X;
            txtCellsize.Text = dist.ToString();
        }
    }

    /// <summary>
    /// Runs after the constructor, so chkAll and the snap combo handlers are already attached when
    /// the values below are set.
    /// </summary>
    private void FormMergeDEM_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        lstSourceLyrs.CheckBoxes = true;
        lstSourceLyrs.CheckStyle = default(CheckStyle);
        int index = 0;
        TGIS_Layer item;
        List<TGIS_Layer> layers = LayerUtils.GetViewerLayers(formMain.tgis_ViewerWnd_0, false);
        for (index = 0; index < layers.Count; index++)
        {
            item = layers[index];
            // Only grid layers are offered as sources.
            if (TransectManager2.IsGridLayer(item))
            {
                lstSourceLyrs.Items.Add(item.Name);
            }
        }
        // Checks every listed layer through chkAll_CheckedChanged.
        chkAll.Checked = true;
        // Starts from the main map's system. This also computes an initial cell size from the
        // first source layer.
        SetOutputCS(formMain.tgis_ViewerWnd_0.CS);
        // The caption entry takes index 0, and the real layers registered next start at index 1.
        cmbSnapLayer.items.AddText(FormMain.InfoCaption());
        ViewerExtensions.RegisterFileLayerNames(cmbSnapLayer, AppContext.MainForm.tgis_ViewerWnd_0);
        cmbSnapLayer.SelectedIndex(savedSnapLayerIndex);
        extentCommands.SetCommandsEnabled(cmbSnapLayer.SelectedIndex() > 0);
        // A saved cell size overrides the one computed by SetOutputCS. An empty saved value keeps
        // the computed one.
        if (!string.IsNullOrEmpty(savedCellSize))
        {
            txtCellsize.Text = savedCellSize;
        }
        // The saved texts are assigned after the snap index, so they take precedence over anything
        // the snap selection filled in.
        txtDEMPath.Text = savedDemPath;
        txtMaxX.Text = savedMaxX;
        txtMinX.Text = savedMinX;
        txtMaxY.Text = savedMaxY;
        txtMinY.Text = savedMinY;
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    private void FormMergeDEM_FormClosing(object sender, FormClosingEventArgs e)
    {
        savedCellSize = txtCellsize.Text;
        savedDemPath = txtDEMPath.Text;
        savedSnapLayerIndex = cmbSnapLayer.SelectedIndex();
        savedMaxX = txtMaxX.Text;
        savedMinX = txtMinX.Text;
        savedMaxY = txtMaxY.Text;
        savedMinY = txtMinY.Text;
        // Releases the layers the merge viewer opened.
        mergeViewer.Close();
    }

    /// <summary>
    /// Replaces the designer texts with localized strings and adjusts the layout that depends on
    /// text length. It also creates and wires the extent command strip.
    /// </summary>
    private void LocalizeControls()
    {
        lblTitle.Text = this.Text = Localizer2.GetLocalizedString("9169");
        lblNote.Text = Localizer2.GetLocalizedString("9170");
        lblSourceLyrs.Text = Localizer2.GetLocalizedString("9171") + AppConstants.ColonSeparator();
        lblDEM.Text = Localizer2.GetLocalizedString("9129") + AppConstants.ColonSeparator();
        lblCS.Text = Localizer2.GetLocalizedString("488") + AppConstants.ColonSeparator();
        lblCellsize.Text = Localizer2.GetLocalizedString("9172") + AppConstants.ColonSeparator();
        lblUnits.Text = string.Empty;
        btnMerge.Text = Localizer2.GetLocalizedString("9173");
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9130");
        chkAll.Text = Localizer2.GetLocalizedString("13");
        chkAll.CheckedChanged += new EventHandler(chkAll_CheckedChanged);
        lblSnapLayer.Text = Localizer2.GetLocalizedString("10148") + AppConstants.ColonSeparator();
        lblOutputExtent.Text = Localizer2.GetLocalizedString("10134") + AppConstants.ColonSeparator();
        string str = Localizer2.GetLocalizedString("5305") + AppConstants.WordSpacing();
        lblMaxX.Text = str + "X:";
        lblMaxY.Text = str + "Y:";
        // Chinese uses a different string for the minimum label, and other languages title-case
        // theirs.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            str = Localizer2.GetLocalizedString("4733") + AppConstants.WordSpacing();
        }
        else
        {
            str = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4337")) + AppConstants.WordSpacing();
        }
        lblMinX.Text = str + "X:";
        lblMinY.Text = str + "Y:";
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
        }
        // Widens Merge to fit its text plus 12 px and keeps a 6 px gap to Cancel. For example,
        // with a text width of 90 the width becomes 102, over the designed 75, and X becomes the
        // Cancel X minus 108.
        int width = AppHelpers.MeasureTextWidth(btnMerge.Text, btnMerge.Font) + 12;
        if (width > btnMerge.Width)
        {
            btnMerge.Width = width;
            btnMerge.Location = new Point(btnCancel.Location.X - 6 - width, btnCancel.Location.Y);
        }
        extentCommands = new SetOperationCommands();
        this.Controls.Add(extentCommands);
        // Keeps the same vertical offset against the snap combo that barDEM has against the path
        // box. With the designer positions, 217 − (371 − 368) gives Y = 214.
        extentCommands.Location = new Point(barDEM.Location.X, cmbSnapLayer.Location.Y - (txtDEMPath.Location.Y - barDEM.Location.Y));
        extentCommands.GetSetACommand().Click += new CommandEventHandler(SnapExtentCommand_Click);
        extentCommands.GetIntersectionCommand().Click += new CommandEventHandler(IntersectionCommand_Click);
        extentCommands.GetUnionCommand().Click += new CommandEventHandler(UnionCommand_Click);
        str = Localizer2.GetLocalizedString("10134") + AppConstants.ColonSeparator();
        // The tooltip is a bold heading made of the extent label and the operation name, followed
        // by a blank line and the description, in the markup the command tooltips render.
        extentCommands.GetIntersectionCommand().Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", str + Localizer2.GetLocalizedString("10135")) + Localizer2.GetLocalizedString("10136");
        extentCommands.GetUnionCommand().Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", str + Localizer2.GetLocalizedString("997")) + Localizer2.GetLocalizedString("10137");
    }

    /// <summary>
    /// Sets each list item's check to match chkAll. Each change can raise
    /// lstSourceLyrs_CheckedChanged and recompute the extent.
    /// </summary>
    private void chkAll_CheckedChanged(object sender, EventArgs e)
    {
        for (int index = 0; index < lstSourceLyrs.Items.Count; index++)
        {
            lstSourceLyrs.Items[index].Checked = chkAll.Checked;
        }
    }

    /// <summary>
    /// Fills the extent fields from the checked layers. Any exception is caught and the fields keep
    /// their previous values.
    /// </summary>
    private void UpdateExtentFromSources(bool union)
    {
        try
        {
            List<TGIS_LayerPixel> source = GetCheckedLayers();
            // With nothing checked the fields stay as they are, which also meets CombineExtents'
            // need for at least one layer.
            if (source.Count != 0)
            {
                TGIS_Extent combinedExtent = CombineExtents(source, union);
                SetExtentFields(combinedExtent);
            }
        }
        catch
        {
        }
    }

    private void SetExtentFields(TGIS_Extent extent)
    {
        txtMinX.Text = extent.XMin.ToString();
        txtMaxX.Text = extent.XMax.ToString();
        txtMinY.Text = extent.YMin.ToString();
        txtMaxY.Text = extent.YMax.ToString();
    }

    /// <summary>
    /// Folds the layers' extents, taken in the output system, pairwise, starting from the first
    /// one. For example, [0,100]x[0,100] and [50,150]x[20,80] give [0,150]x[0,100] as a union and
    /// [50,100]x[20,80] as an intersection.
    /// </summary>
    private TGIS_Extent CombineExtents(List<TGIS_LayerPixel> layers, bool union)
    {
        TGIS_LayerPixel lpx = layers[0];
        TGIS_Extent outputExtent = GetExtentInOutputCS(lpx);
        for (int index = 1; index < layers.Count; index++)
        {
            lpx = layers[index];
            if (union)
            {
                outputExtent = TGIS_Utils.GisMaxExtent(outputExtent, GetExtentInOutputCS(lpx));
            }
            else
            {
                outputExtent = TGIS_Utils.GisCommonExtent(outputExtent, GetExtentInOutputCS(lpx));
            }
        }
        return outputExtent;
    }

    /// <summary>
    /// Reprojects only when an output system is set and differs from the layer's. Otherwise it
    /// returns the native extent.
    /// </summary>
    private TGIS_Extent GetExtentInOutputCS(TGIS_LayerPixel layer)
    {
        if ((outputCS != null) && !AppHelpers.SameCoordinateSystem(outputCS, layer.CS))
        {
            return outputCS.ExtentFromCS(layer.CS, layer.Extent);
        }
        return layer.Extent;
    }

    /// <summary>
    /// The inputs are validated before any UI state changes, so a rejected input leaves the form
    /// fully enabled.
    /// </summary>
    private void btnMerge_Click(object sender, EventArgs e)
    {
        List<TGIS_LayerPixel> layers = GetCheckedLayers();
        TGIS_Extent extent;
        if (ValidateInputs(layers, out extent))
        {
            try
            {
                // Disables the form while the export runs but re-enables Cancel.
                this.Enabled = false;
                btnCancel.Enabled = true;
                AppHelpers.ShowWaitCursor();
                MergeLayers(layers, extent);
                this.Enabled = true;
                Close();
            }
            catch (Exception exception)
            {
                AppHelpers.ShowErrorDialog(exception, null);
            }
            finally
            {
                // Runs on success and on error alike, so the form and cursor are restored even
                // when MergeLayers throws.
                this.Enabled = true;
                AppHelpers.ResetCursor();
            }
        }
    }

    /// <summary>
    /// Requires a non-empty list and a validated extent from ValidateInputs. Returns early without
    /// writing a file if the user declines the cell size warning.
    /// </summary>
    private void MergeLayers(List<TGIS_LayerPixel> layers, TGIS_Extent extent)
    {
        LoadLayersIntoViewer(layers);
        string path;
        // Compares the layers now in mergeViewer, so LoadLayersIntoViewer must run first.
        CheckCellSizes(out var warning);
        if ((warning != null) && ((FormMessage.ShowTextWithKindAndIcon(warning + "\r\n\r\n" + Localizer2.GetLocalizedString("604") + AppConstants.QuestionMarkText(), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)))
        {
            return;
        }
        double cellSize = AppHelpers.ParseDoubleOrZero(txtCellsize.Text);
        // The column count is truncated. For example, an extent from 1000 to 2000 with a cell size
        // of 3 gives 333 columns.
        int columns = (int)((extent.XMax - extent.XMin) / cellSize);
        path = txtDEMPath.Text;
        ImageExporter class2 = new ImageExporter(mergeViewer);
        class2.ExportLayerToImage(path, extent, columns, 0, 0x60, 0, true);
        // Hands the new file to LayerContext and names the first checked layer as the target
        // before saving and refreshing.
        LayerContext.Instance.Initialize(path, null);
        LayerContext.Instance.targetName = layers[0]?.Name;
        LayerContext.Instance.SaveAndRefresh(null);
    }

    /// <summary>
    /// Rebuilds mergeViewer from the files behind the checked layers rather than the layer objects
    /// of the main map.
    /// </summary>
    private void LoadLayersIntoViewer(List<TGIS_LayerPixel> layers)
    {
        // Clears any layers left from an earlier attempt.
        mergeViewer.Close();
        TGIS_Layer layer;
        TGIS_CSCoordinateSystem cs;
        string path;
        // Walks the list backwards, so the first checked layer is added last.
        for (int index = layers.Count - 1; index >= 0; index--)
        {
            path = layers[index].Path;
            cs = layers[index].CS;
            layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
            mergeViewer.Add(layer);
            // The layer is looked up again by name after Add and given the source layer's CS, so
            // each copy keeps its original system.
            layer = VectorLayerExtensions.FindLayerByName(mergeViewer, layer.Name);
            layer.CS = cs;
            if (!layer.Active)
            {
                layer.Active = true;
            }
        }
        // The viewer's output system is set after all layers are loaded, so the export renders
        // them in outputCS.
        mergeViewer.CS = outputCS;
        mergeViewer.FullExtent();
        ViewerExtensions.InvalidateMapSafe(mergeViewer);
    }

    /// <summary>
    /// Reports layers whose native pixel width differs from that of the viewer's first item by more
    /// than 1 percent, one line per layer. The warning stays null when the widths agree or only one
    /// layer is loaded.
    /// </summary>
    private void CheckCellSizes(out string warning)
    {
        // Reads item 0 before counting, so the viewer must hold at least one layer.
        TGIS_LayerPixel lpx = (TGIS_LayerPixel)mergeViewer.Items.get_Items(0);
        var builder = new System.Text.StringBuilder();
        warning = null;
        if (mergeViewer.Items.Count > 1)
        {
            var d = (lpx.Extent.XMax - lpx.Extent.XMin) / lpx.BitWidth;
            // For example, a reference width of 2.0 gives a tolerance of 0.02, so 2.05 is reported
            // and 2.01 is not.
            var tolerance = d / 100.0;
            for (int index = 1; index < mergeViewer.Items.Count; index++)
            {
                lpx = (TGIS_LayerPixel)mergeViewer.Items.get_Items(index);
                double cellSize = (lpx.Extent.XMax - lpx.Extent.XMin) / lpx.BitWidth;
                if (Math.Abs(cellSize - d) > tolerance)
                {
                    builder.AppendLine(string.Format(Localizer2.GetLocalizedString("9174"), lpx.Name) + AppConstants.ColonSeparator() + cellSize.ToString());
                }
            }
            if (builder.Length > 0)
            {
                warning = builder.ToString();
            }
        }
    }

    /// <summary>
    /// Returns the checked layers in list order, each looked up by name in the main viewer.
    /// </summary>
    private List<TGIS_LayerPixel> GetCheckedLayers()
    {
        List<TGIS_LayerPixel> layers = new List<TGIS_LayerPixel>();
        for (int index = 0; index < lstSourceLyrs.Items.Count; index++)
        {
            if (lstSourceLyrs.Items[index].Checked)
            {
                TGIS_LayerPixel lpx = (TGIS_LayerPixel)formMain.tgis_ViewerWnd_0.Get(lstSourceLyrs.Items[index].Text);
                layers.Add(lpx);
            }
        }
        return layers;
    }

    /// <summary>
    /// Checks in a fixed order and stops at the first failure: sources, cell size, X range, Y
    /// range, then path. It focuses the offending control, and the extent is only partly filled
    /// when it returns false.
    /// </summary>
    private bool ValidateInputs(List<TGIS_LayerPixel> layers, out TGIS_Extent extent)
    {
        extent = new TGIS_Extent();
        switch (layers.Count)
        {
            case 0:
                {
                    string str = AppHelpers.FormatTitle(lblSourceLyrs.Text);
                    FormMessage.ShowTextWithIcon(str, MessageBoxIcon.Hand);
                    lstSourceLyrs.Focus();
                    return false;
                }
        }
        // Text that does not parse counts as 0 and is rejected along with negative values.
        if (AppHelpers.ParseDoubleOrZero(txtCellsize.Text) <= 0.0)
        {
            string message = AppHelpers.FormatTitle(lblCellsize.Text);
            FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
            txtCellsize.Focus();
            return false;
        }
        extent.XMax = AppHelpers.ParseDoubleOrZero(txtMaxX.Text);
        extent.XMin = AppHelpers.ParseDoubleOrZero(txtMinX.Text);
        // Equal bounds are rejected as well, since a zero width would give zero columns.
        if (extent.XMax <= extent.XMin)
        {
            string xMessage = AppHelpers.StripUnitSuffix(lblOutputExtent.Text);
            xMessage = string.Format(Localizer2.GetLocalizedString("9608"), xMessage.ToLower());
            FormMessage.ShowTextWithIcon(xMessage, MessageBoxIcon.Hand);
            txtMaxX.Focus();
            return false;
        }
        extent.YMax = AppHelpers.ParseDoubleOrZero(txtMaxY.Text);
        extent.YMin = AppHelpers.ParseDoubleOrZero(txtMinY.Text);
        if (extent.YMax <= extent.YMin)
        {
            string yMessage = AppHelpers.StripUnitSuffix(lblOutputExtent.Text);
            yMessage = string.Format(Localizer2.GetLocalizedString("9608"), yMessage.ToLower());
            FormMessage.ShowTextWithIcon(yMessage, MessageBoxIcon.Hand);
            txtMaxY.Focus();
            return false;
        }
        if (!FormPoints2DEM.ValidateDemPath(txtDEMPath))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Lets the user pick the output file into txtDEMPath, using the DEM label without its suffix
    /// as the caption.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        LayerContext.Instance.ChooseDemOutput(txtDEMPath, AppHelpers.StripUnitSuffix(lblDEM.Text), null);
    }

    private void csButton_Click(object sender, EventArgs e)
    {
        try
        {
            // Locks the button while the chooser dialog is open.
            csButton.Locked = true;
            // The chooser is seeded with the current output system. The selected system is read
            // before Dispose, and outputCS only changes when the user presses OK.
            FormCS scs = new FormCS(formMain, outputCS, false)
            {
                Owner = this
            };
            DialogResult result = scs.ShowDialog();
            TGIS_CSCoordinateSystem selectedCS = scs.selectedSystem;
            scs.Dispose();
            csButton.Locked = false;
            if (result == DialogResult.OK)
            {
                SetOutputCS(selectedCS);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. Most Text values set here are replaced in LocalizeControls.
    /// </summary>
    private void InitializeComponent()
    {
        lblUnits = new Label();
        lblCellsize = new Label();
        btnCancel = new NButton();
        btnMerge = new NButton();
        barDEM = new StyledToolbar();
        optionsPopupCommand = new NCommand();
        lblDEM = new Label();
        lblTitle = new Label();
        lblNote = new Label();
        lstSourceLyrs = new ThemedListBox();
        lblSourceLyrs = new Label();
        lblCS = new Label();
        txtCellsize = new CaptionTextBox();
        txtDEMPath = new CaptionTextBox();
        lblSnapLayer = new Label();
        cmbSnapLayer = new ItemGridControl();
        lblOutputExtent = new Label();
        lblMinX = new Label();
        txtMinX = new CaptionTextBox();
        txtMaxX = new CaptionTextBox();
        lblMaxX = new Label();
        txtMinY = new CaptionTextBox();
        lblMinY = new Label();
        txtMaxY = new CaptionTextBox();
        lblMaxY = new Label();
        chkAll = new NCheckBox();
        SuspendLayout();
        //
        // lblUnits
        //
        lblUnits.AutoSize = true;
        lblUnits.Location = new Point(0x13e, 0x157);
        lblUnits.Name = "lblUnits";
        lblUnits.Size = new Size(15, 13);
        lblUnits.TabIndex = 0x4b;
        lblUnits.Text = "m";
        //
        // lblCellsize
        //
        lblCellsize.AutoSize = true;
        lblCellsize.Location = new Point(0x19, 0x157);
        lblCellsize.Name = "lblCellsize";
        lblCellsize.Size = new Size(0x30, 13);
        lblCellsize.TabIndex = 0x49;
        lblCellsize.Text = "Cell size:";
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(0x1e5, 0x19c);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(0x4b, 0x17);
        btnCancel.TabIndex = 12;
        btnCancel.Text = "&Cancel";
        //
        // btnMerge
        //
        btnMerge.Location = new Point(0x194, 0x19c);
        btnMerge.Name = "btnMerge";
        btnMerge.Size = new Size(0x4b, 0x17);
        btnMerge.TabIndex = 11;
        btnMerge.Text = "Merge";
        //
        // barDEM
        //
        barDEM.BackgroundType = BackgroundType.FormBackground;
        barDEM.Commands.AddRange(new NCommand[] { optionsPopupCommand });
        barDEM.HasGripper = false;
        barDEM.Location = new Point(0x1e2, 0x170);
        barDEM.Name = "barDEM";
        barDEM.Size = new Size(0x1a, 0x1a);
        barDEM.Tag = "";
        //
        // optionsPopupCommand
        //
        optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        //
        // lblDEM
        //
        lblDEM.AutoSize = true;
        lblDEM.Location = new Point(0x19, 0x175);
        lblDEM.Name = "lblDEM";
        lblDEM.Size = new Size(0x4c, 13);
        lblDEM.TabIndex = 0x48;
        lblDEM.Text = "Save DEM as:";
        //
        // lblTitle
        //
        lblTitle.AutoSize = true;
        lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblTitle.Location = new Point(0x19, 0x13);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(0x49, 13);
        lblTitle.TabIndex = 0x45;
        lblTitle.Text = "Merge DEM";
        //
        // lblNote
        //
        lblNote.Location = new Point(0x19, 0x27);
        lblNote.Name = "lblNote";
        lblNote.Size = new Size(0x20b, 0x1e);
        lblNote.TabIndex = 0x44;
        //
        // lstSourceLyrs
        //
        lstSourceLyrs.CheckBoxDataMember = "";
        lstSourceLyrs.IntegralHeight = false;
        lstSourceLyrs.Location = new Point(0xa8, 0x51);
        lstSourceLyrs.Name = "lstSourceLyrs";
        lstSourceLyrs.Size = new Size(0x134, 0x64);
        lstSourceLyrs.TabIndex = 0;
        //
        // lblSourceLyrs
        //
        lblSourceLyrs.AutoSize = true;
        lblSourceLyrs.Location = new Point(0x19, 80);
        lblSourceLyrs.Name = "lblSourceLyrs";
        lblSourceLyrs.Size = new Size(0x47, 13);
        lblSourceLyrs.TabIndex = 70;
        lblSourceLyrs.Text = "Source layers";
        //
        // lblCS
        //
        lblCS.AutoSize = true;
        lblCS.Location = new Point(0x19, 0xfc);
        lblCS.Name = "lblCS";
        lblCS.Size = new Size(93, 13);
        lblCS.TabIndex = 0x4e;
        lblCS.Text = "Coordinate system";
        //
        // txtCellsize
        //
        txtCellsize.Caption = null;
        txtCellsize.SetPasteFilterEnabled(false);
        txtCellsize.Location = new Point(0xa8, 0x155);
        txtCellsize.Name = "txtCellsize";
        txtCellsize.Size = new Size(0x90, 0x13);
        txtCellsize.TabIndex = 9;
        //
        // txtDEMPath
        //
        txtDEMPath.Caption = null;
        txtDEMPath.SetPasteFilterEnabled(false);
        txtDEMPath.Location = new Point(0xa8, 0x173);
        txtDEMPath.Name = "txtDEMPath";
        txtDEMPath.Size = new Size(0x134, 0x13);
        txtDEMPath.TabIndex = 10;
        //
        // lblSnapLayer
        //
        lblSnapLayer.AutoSize = true;
        lblSnapLayer.Location = new Point(0x19, 220);
        lblSnapLayer.Name = "lblSnapLayer";
        lblSnapLayer.Size = new Size(0x40, 13);
        lblSnapLayer.TabIndex = 0x51;
        lblSnapLayer.Text = "Snap raster:";
        //
        // cmbSnapLayer
        //
        cmbSnapLayer.IsHighlighted(false);
        cmbSnapLayer.HighlightColor(Color.White);
        cmbSnapLayer.Caption(null);
        cmbSnapLayer.PopupWidth(0x134);
        cmbSnapLayer.IsActive(true);
        cmbSnapLayer.Location = new Point(0xa8, 0xd9);
        cmbSnapLayer.Name = "cmbSnapLayer";
        cmbSnapLayer.Size = new Size(0x134, 0x15);
        cmbSnapLayer.TabIndex = 2;
        //
        // lblOutputExtent
        //
        lblOutputExtent.AutoSize = true;
        lblOutputExtent.Location = new Point(0x19, 0x11b);
        lblOutputExtent.Name = "lblOutputExtent";
        lblOutputExtent.Size = new Size(0x4a, 13);
        lblOutputExtent.TabIndex = 0x53;
        lblOutputExtent.Text = "Output extent:";
        //
        // lblMinX
        //
        lblMinX.AutoSize = true;
        lblMinX.Location = new Point(0xa5, 0x11b);
        lblMinX.Name = "lblMinX";
        lblMinX.Size = new Size(0x25, 13);
        lblMinX.TabIndex = 0x54;
        lblMinX.Text = "Min X:";
        //
        // txtMinX
        //
        txtMinX.Caption = null;
        txtMinX.SetPasteFilterEnabled(false);
        txtMinX.Location = new Point(0xd6, 0x119);
        txtMinX.Name = "txtMinX";
        txtMinX.Size = new Size(0x62, 0x13);
        txtMinX.TabIndex = 5;
        //
        // txtMaxX
        //
        txtMaxX.Caption = null;
        txtMaxX.SetPasteFilterEnabled(false);
        txtMaxX.Location = new Point(0x17a, 0x119);
        txtMaxX.Name = "txtMaxX";
        txtMaxX.Size = new Size(0x62, 0x13);
        txtMaxX.TabIndex = 6;
        //
        // lblMaxX
        //
        lblMaxX.AutoSize = true;
        lblMaxX.Location = new Point(0x145, 0x11b);
        lblMaxX.Name = "lblMaxX";
        lblMaxX.Size = new Size(40, 13);
        lblMaxX.TabIndex = 0x56;
        lblMaxX.Text = "Max X:";
        //
        // txtMinY
        //
        txtMinY.Caption = null;
        txtMinY.SetPasteFilterEnabled(false);
        txtMinY.Location = new Point(0xd6, 0x137);
        txtMinY.Name = "txtMinY";
        txtMinY.Size = new Size(0x62, 0x13);
        txtMinY.TabIndex = 7;
        //
        // lblMinY
        //
        lblMinY.AutoSize = true;
        lblMinY.Location = new Point(0xa5, 0x139);
        lblMinY.Name = "lblMinY";
        lblMinY.Size = new Size(0x25, 13);
        lblMinY.TabIndex = 0x58;
        lblMinY.Text = "Min Y:";
        //
        // txtMaxY
        //
        txtMaxY.Caption = null;
        txtMaxY.SetPasteFilterEnabled(false);
        txtMaxY.Location = new Point(0x17a, 0x137);
        txtMaxY.Name = "txtMaxY";
        txtMaxY.Size = new Size(0x62, 0x13);
        txtMaxY.TabIndex = 8;
        //
        // lblMaxY
        //
        lblMaxY.AutoSize = true;
        lblMaxY.Location = new Point(0x145, 0x139);
        lblMaxY.Name = "lblMaxY";
        lblMaxY.Size = new Size(40, 13);
        lblMaxY.TabIndex = 90;
        lblMaxY.Text = "Max Y:";
        //
        // chkAll
        //
        chkAll.ButtonProperties.BorderOffset = 2;
        chkAll.Location = new Point(0xa6, 0xbb);
        chkAll.Name = "chkAll";
        chkAll.Size = new Size(0x9a, 0x11);
        chkAll.TabIndex = 1;
        chkAll.Text = "Select all";
        //
        // FormMergeDEM
        //
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(0x23c, 0x1bf);
        Controls.Add(chkAll);
        Controls.Add(txtMaxY);
        Controls.Add(lblMaxY);
        Controls.Add(txtMinY);
        Controls.Add(lblMinY);
        Controls.Add(txtMaxX);
        Controls.Add(lblMaxX);
        Controls.Add(txtMinX);
        Controls.Add(lblMinX);
        Controls.Add(lblOutputExtent);
        Controls.Add(cmbSnapLayer);
        Controls.Add(lblSnapLayer);
        Controls.Add(lblCS);
        Controls.Add(lblUnits);
        Controls.Add(txtCellsize);
        Controls.Add(lblCellsize);
        Controls.Add(btnCancel);
        Controls.Add(btnMerge);
        Controls.Add(barDEM);
        Controls.Add(txtDEMPath);
        Controls.Add(lblDEM);
        Controls.Add(lblTitle);
        Controls.Add(lblNote);
        Controls.Add(lstSourceLyrs);
        Controls.Add(lblSourceLyrs);
        Name = "FormMergeDEM";
        Text = "FormMergeDEM";
        ResumeLayout(false);
        PerformLayout();

    }

    /// <summary>
    /// Resets the extent to the snap layer's own extent, without reprojecting it into outputCS.
    /// </summary>
    private void SnapExtentCommand_Click(object sender, CommandEventArgs e)
    {
        TGIS_LayerPixel lpx = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, cmbSnapLayer.Text) as TGIS_LayerPixel;
        if (lpx != null)
        {
            SetExtentFields(lpx.Extent);
        }
    }

    private void IntersectionCommand_Click(object sender, CommandEventArgs e)
    {
        UpdateExtentFromSources(false);
    }

    private void UnionCommand_Click(object sender, CommandEventArgs e)
    {
        UpdateExtentFromSources(true);
    }

    /// <summary>
    /// Holds delegates created once and reused by every instance, so the same handler objects are
    /// attached each time.
    /// </summary>
    private static class HandlerCache
    {
        public static Action<Form> MainFormAction;
        public static KeyPressEventHandler CellsizeKeyPress;
        public static KeyPressEventHandler ExtentKeyPress;
    }
}
