/*
 * Shows a dialog that clips a DEM layer from the map viewer by one or more polygons, either
 * keeping the cells inside them or clearing them. ShowClipForm first gathers the polygons through
 * TryGetSelection and builds the form only when that succeeds. On Clip, the inputs are validated
 * and the coordinate systems checked. LayerContext is then initialized with the output path and
 * source layer, and KeepInside or KeepOutside builds a FloatGrid for LayerContext to save. The
 * source name, keep choice and output path sit in static fields shared by every instance; Load
 * restores them and FormClosing stores them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public class FormClipDEM : HelpAwareForm
{
    /// <summary>
    /// The order must match the index constants below: index 0 is keep inside and 1 is keep
    /// outside, as btnClip_Click compares SelectedIndex with them.
    /// </summary>
    private string[] itemsKeepIn = new[] { Localizer2.GetLocalizedString("9124"), Localizer2.GetLocalizedString("9125") };
    const int _keepinside = 0;
    const int _keepoutside = 1;
    private FormMain formMain;
    private TGIS_LayerVector layer;
    /// <summary>
    /// Set only by ShowClipForm's object initializer, after the constructor has run, so a form
    /// built directly through the public constructor leaves this and layer null.
    /// </summary>
    private List<long> uids;
    /// <summary>
    /// Static, so the last dialog's choices outlive the instance and are offered the next time it
    /// opens.
    /// </summary>
    private static string _text;
    private static int _keep;
    private static string _dem;

    private IContainer components;
    private ItemGridControl cmbKeep;
    private Label lblKeep;
    private ComboBoxWithDefaultText cmbSrcDEM;
    private Label lblTitle;
    private Label lblNotes;
    private Label lblSrcDEM;
    private NButton btnClip;
    private NButton btnCancel;
    private StyledToolbar barDEM;
    private NCommand optionsPopupCommand;
    private CaptionTextBox txtDEMPath;
    private Label lblDEM;

    public FormClipDEM()
    {
        HelpTopic = 61;
        InitializeComponent();
        LayoutHelpers.AlignRightOf(barDEM, txtDEMPath);
        AppHelpers.ConfigureDialog(this, btnClip, btnCancel, FormMain.ApplyButtonTheme);
        Initialize();
        // Runs after Initialize, so the AutoSize label widths come from the localized texts. Each
        // gap is the distance from a label's right edge to its control, less a 6 px margin; the
        // smallest of the three is passed on. With the designer sizes: 168-6-56=106, 168-6-81=81,
        // 168-6-54=108, giving 81.
        int sourceGap = cmbSrcDEM.Location.X - 6 - lblSrcDEM.Width;
        int keepGap = cmbKeep.Location.X - 6 - lblKeep.Width;
        int smallerGap = sourceGap > keepGap ? keepGap : sourceGap;
        int pathGap = txtDEMPath.Location.X - 6 - lblDEM.Width;
        int labelOffset = smallerGap > pathGap ? pathGap : smallerGap;
        AppHelpers.AlignControlsLeft(new Control[3]
        {
        lblKeep,
        lblSrcDEM,
        lblDEM
        }, labelOffset, false);
        Load += new EventHandler(FormClipDEM_Load);
        FormClosing += new FormClosingEventHandler(FormClipDEM_FormClosing);
        btnClip.Click += new EventHandler(btnClip_Click);
        optionsPopupCommand.Click += new CommandEventHandler(optionsPopupCommand_Click);
    }

    private void Initialize()
    {
        // formMain is the main form that every later handler reads the viewer from.
        Owner = formMain = AppContext.MainForm;
        Text = lblTitle.Text = Localizer2.GetLocalizedString("9126");
        lblNotes.Text = Localizer2.GetLocalizedString("9127");
        lblSrcDEM.Text = Localizer2.GetLocalizedString("9128") + AppConstants.ColonSeparator();
        lblKeep.Text = Localizer2.GetLocalizedString("4178") + AppConstants.ColonSeparator();
        lblDEM.Text = Localizer2.GetLocalizedString("9129") + AppConstants.ColonSeparator();
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9130");
        btnClip.Text = Localizer2.GetLocalizedString("9131");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        // Only for Chinese is the title font rebuilt in bold from the form's own font name;
        // otherwise the designer's bold font stays.
        if (Localizer2.GetLanguage() != Localizer2.Languages.Chinese) 
            return;
        lblTitle.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
    }

    private void FormClipDEM_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        ViewerExtensions.CopyFileLayerNames(this.cmbSrcDEM, formMain.tgis_ViewerWnd_0);
        cmbKeep.items.AddTexts(this.itemsKeepIn);
        // The source name remembered at the last close is passed in; on the first open it is null.
        LayerContext.Instance.FillLayerList(this.cmbSrcDEM, _text);
        // _keep defaults to 0, so the first open selects keep inside.
        cmbKeep.SelectedIndex(_keep);
        txtDEMPath.Text = _dem;
    }

    private void FormClipDEM_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Runs on every close, including Cancel, so unfinished input is remembered too.
        _text = cmbSrcDEM.Text;
        _keep = cmbKeep.SelectedIndex();
        _dem = txtDEMPath.Text;
    }

    internal static Form ShowClipForm()
    {
        TGIS_LayerVector gisLayer;
        List<long> uids;
        if (FormClipDEM.TryGetSelection(out gisLayer, out uids))
        {
            return new FormClipDEM()
            {
                layer = gisLayer,
                uids = uids
            };
        }
        // With no usable polygons, a message is shown and null is returned, so callers must handle
        // a null form.
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9132") + 
            "\r\n\r\n" + 
            Localizer2.GetLocalizedString("9133"), 
            MessageBoxIcon.Hand);
        return null;
    }

    /// <summary>
    /// A positive-area polygon on the measure layer takes precedence over the current layer's
    /// selection. Any exception yields false. On false, selectedLayer may still be set, for example
    /// when the current layer is vector but not polygon.
    /// </summary>
    internal static bool TryGetSelection(out TGIS_LayerVector selectedLayer, 
        out List<long> selectedUids)
    {
        selectedLayer = null;
        selectedUids = null;
        try
        {
            FormMain formMain = AppContext.MainForm;
            TGIS_Shape gisShape = FormClipDEM.FindPolygonFromMap();

            if (gisShape != null)
            {
                // The measure layer contributes exactly one shape id.
                selectedLayer = formMain.GetOrCreateMeasureLayer(true);
                selectedUids = new List<long>();
                selectedUids.Add(gisShape.Uid);
                return true;
            }
            if (formMain.GetCurrentLayer() != null && formMain.GetCurrentLayer() is TGIS_LayerVector)
            {
                selectedLayer = (TGIS_LayerVector)formMain.GetCurrentLayer();
                if (selectedLayer.DefaultShapeType == TGIS_ShapeType.Polygon)
                {
                    selectedUids = AppHelpers.GetSelectedShapeIds(selectedLayer);
                    // A polygon layer with no selected shapes fails, so the dialog never opens
                    // with an empty id list from this path.
                    if (selectedUids.Count > 0)
                    {
                        return true;
                    }
                }
            }
        }
        catch
        {
        }
        return false;
    }

    internal static TGIS_Shape FindPolygonFromMap()
    {
        FormMain formMain = AppContext.MainForm;
        try
        {
            // The measure shape is used only when ncommand_21 is checked and its image is a
            // different object from ncommand_22's; Image does not overload !=, so this compares
            // references.
            if (formMain.MapPanel.ncommand_21.Checked && 
                (Image)formMain.MapPanel.ncommand_21.Properties.ImageInfo.Image != 
                (Image)formMain.MapPanel.ncommand_22.Properties.ImageInfo.Image)
            {
                TGIS_Shape gisShape = formMain.GetOrCreateMeasureLayer(true)
                                    .FindFirst(
                                      TGIS_Utils.GisWholeWorld());
                // Returns null for a missing shape, a non-polygon, or a polygon whose area is zero
                // or negative.
                return gisShape == null 
                    || !(gisShape is TGIS_ShapePolygon) 
                    || gisShape.Area() <= 0.0 ? 
                    null : gisShape;
            }
        }
        catch
        {
        }
        return null;
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        LayerContext.Instance
            .ChooseDemOutput(txtDEMPath, 
            AppHelpers.StripUnitSuffix(lblDEM.Text), 
            cmbSrcDEM);
    }

    private void btnClip_Click(object sender, EventArgs e)
    {
        if (!ValidateInputs())
            return;
        TGIS_CSCoordinateSystem coordinateSystem;
        bool layerChanged = false;
        // The viewer CS and visible extent are captured first because CheckLayerCoordinateSystems
        // may change them; the finally block restores both when layerChanged is set.
        coordinateSystem = this.formMain.tgis_ViewerWnd_0.CS;

        TGIS_Extent visibleExtent1 = this.formMain.tgis_ViewerWnd_0.VisibleExtent;
        List<TGIS_Layer> layers = new List<TGIS_Layer>();
        layers.Add(this.layer);
        try
        {
            TGIS_Layer gisLayer = VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0,
                this.cmbSrcDEM.Text);
            if (!formMain.CheckLayerCoordinateSystems(gisLayer, layers, 
                out layerChanged))
                return;

            // The finally block re-enables the form and resets the cursor on every path, including
            // the early return and exceptions.
            this.Enabled = false;
            AppHelpers.ShowWaitCursor();
            // LayerContext must be initialized with the output path and source before a grid is
            // built and saved.
            LayerContext.Instance.Initialize(this.txtDEMPath.Text, gisLayer);
            FloatGrid gisLayerClip;
            if (this.cmbKeep.SelectedIndex() == _keepoutside)
            {
                gisLayerClip = this.KeepOutside(gisLayer);
            }
            else
            {
                // Any index other than the two constants returns without saving anything.
                if (this.cmbKeep.SelectedIndex() != _keepinside)
                    return;
                gisLayerClip = this.KeepInside(gisLayer);
            }
            LayerContext.Instance.SaveAndRefresh(gisLayerClip);
            this.Enabled = true;
            // Closing raises FormClosing, which stores the current choices in the static fields.
            this.Close();
        }
        catch (Exception ex)
        {
            // After an error the dialog stays open so the inputs can be changed.
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            if (layerChanged)
            {
                formMain.SetCoordinateSystem(coordinateSystem);
                formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent1;
            }
            this.Enabled = true;
            AppHelpers.ResetCursor();
        }
    }

    private FloatGrid KeepOutside(TGIS_Layer sourceLayer)
    {
        // The cast throws if the named layer is not a pixel layer; btnClip_Click catches it. The
        // output keeps the source extent, with each polygon's cells cleared.
        FloatGrid grid = new FloatGrid((TGIS_LayerPixel)sourceLayer);
        for (int index = 0; index < uids.Count; ++index)
        {
            TGIS_Shape gisShape = layer.GetShape(uids[index]);
            gisShape = gisShape.MakeEditable();
            grid.ClearPolygon(gisShape);
        }
        return grid;
    }

    private FloatGrid KeepInside(TGIS_Layer sourceLayer)
    {
        // The second grid copies the first's layout, filled with its NoData value; only cells
        // under each polygon are copied back from the source.
        FloatGrid gisLayerPixelAdv1 = new FloatGrid((TGIS_LayerPixel)sourceLayer);
        FloatGrid gisLayerPixelAdv2 = new FloatGrid(gisLayerPixelAdv1,
            gisLayerPixelAdv1.NoDataValue());
        // The source extent is used only when uids is empty, since index 0 replaces it. Example:
        // polygon extents (0,0)-(10,10) and (5,5)-(20,15) merge to (0,0)-(20,15), and the result
        // is cut to that.
        TGIS_Extent tgisExtent = sourceLayer.Extent;
        for (int index = 0; index < uids.Count; ++index)
        {
            TGIS_Shape gisShape = layer.GetShape(uids[index]);
            gisShape = gisShape.MakeEditable();
            gisLayerPixelAdv2.FillPolygonFrom(gisLayerPixelAdv1, gisShape);
            if (index == 0)
                tgisExtent = gisShape.Extent;
            else
                tgisExtent = TGIS_Utils.GisMaxExtent(tgisExtent, gisShape.Extent);
        }
        return gisLayerPixelAdv2.ExtractSubGrid(tgisExtent);
    }

    private bool ValidateInputs()
    {
        // Checks run in order, and the first failure shows a message, focuses the related control
        // and stops.
        if (VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, this.cmbSrcDEM.Text) == null)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(lblSrcDEM.Text)), MessageBoxIcon.Hand);
            cmbSrcDEM.Focus();
            return false;
        }
        if (cmbKeep.SelectedIndex() < 0)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4830"), AppHelpers.StripUnitSuffix(lblKeep.Text)), MessageBoxIcon.Hand);
            cmbKeep.Focus();
            return false;
        }
        if (cmbKeep.SelectedIndex() < 0)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4830"), AppHelpers.StripUnitSuffix(lblKeep.Text)), MessageBoxIcon.Hand);
            cmbKeep.Focus();
            return false;
        }
        // Path checks are delegated to FormPoints2DEM, which handles its own messages.
        if (!FormPoints2DEM.ValidateDemPath(this.txtDEMPath))
            return false;
        return true;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        cmbKeep = new ItemGridControl();
        lblKeep = new Label();
        cmbSrcDEM = new ComboBoxWithDefaultText();
        lblTitle = new Label();
        lblNotes = new Label();
        lblSrcDEM = new Label();
        btnClip = new NButton();
        btnCancel = new NButton();
        barDEM = new StyledToolbar();
        optionsPopupCommand = new NCommand();
        txtDEMPath = new CaptionTextBox();
        lblDEM = new Label();
        this.SuspendLayout();
        // 
        // cmbKeep
        // 
        cmbKeep.IsHighlighted(false);
        cmbKeep.HighlightColor(Color.White);
        cmbKeep.Caption(null);
        cmbKeep.PopupWidth(224);
        cmbKeep.IsActive(true);
        cmbKeep.Location = new Point(168, 111);
        cmbKeep.Name = "cmbKeep";
        cmbKeep.Size = new Size(224, 21);
        cmbKeep.TabIndex = 2;
        // 
        // lblKeep
        // 
        lblKeep.AutoSize = true;
        lblKeep.Location = new Point(63, 114);
        lblKeep.Name = "lblKeep";
        lblKeep.Size = new Size(81, 13);
        lblKeep.TabIndex = 50;
        lblKeep.Text = "Buffer distance:";
        // 
        // cmbSrcDEM
        // 
        cmbSrcDEM.DefaultText = null;
        cmbSrcDEM.Location = new Point(168, 79);
        cmbSrcDEM.Name = "cmbSrcDEM";
        cmbSrcDEM.Size = new Size(224, 21);
        cmbSrcDEM.TabIndex = 1;
        // 
        // lblTitle
        // 
        lblTitle.AutoSize = true;
        lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        lblTitle.Location = new Point(25, 19);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(41, 13);
        lblTitle.TabIndex = 49;
        lblTitle.Text = "Buffer";
        // 
        // lblNotes
        // 
        lblNotes.AutoSize = true;
        lblNotes.Location = new Point(25, 40);
        lblNotes.Name = "lblNotes";
        lblNotes.Size = new Size(0, 13);
        lblNotes.TabIndex = 48;
        // 
        // lblSrcDEM
        // 
        lblSrcDEM.AutoSize = true;
        lblSrcDEM.Location = new Point(63, 82);
        lblSrcDEM.Name = "lblSrcDEM";
        lblSrcDEM.Size = new Size(56, 13);
        lblSrcDEM.TabIndex = 47;
        lblSrcDEM.Text = "DEM layer";
        // 
        // btnClip
        // 
        btnClip.Location = new Point(404, 184);
        btnClip.Name = "btnClip";
        btnClip.Size = new Size(75, 23);
        btnClip.TabIndex = 8;
        btnClip.Text = "Analyze...";
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(485, 184);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 9;
        btnCancel.Text = "&Cancel";
        // 
        // barDEM
        // 
        barDEM.Commands.AddRange(new NCommand[] { optionsPopupCommand });
        barDEM.HasGripper = false;
        barDEM.Location = new Point(482, 142);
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
        txtDEMPath.Location = new Point(168, 143);
        txtDEMPath.Name = "txtDEMPath";
        txtDEMPath.Size = new Size(308, 19);
        txtDEMPath.TabIndex = 3;
        // 
        // lblDEM
        // 
        lblDEM.AutoSize = true;
        lblDEM.Location = new Point(25, 145);
        lblDEM.Name = "lblDEM";
        lblDEM.Size = new Size(54, 13);
        lblDEM.TabIndex = 56;
        lblDEM.Text = "Output to:";
        // 
        // FormClipDEM
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(572, 219);
        this.Controls.Add(barDEM);
        this.Controls.Add(txtDEMPath);
        this.Controls.Add(lblDEM);
        this.Controls.Add(cmbKeep);
        this.Controls.Add(lblKeep);
        this.Controls.Add(cmbSrcDEM);
        this.Controls.Add(lblTitle);
        this.Controls.Add(lblNotes);
        this.Controls.Add(lblSrcDEM);
        this.Controls.Add(btnClip);
        this.Controls.Add(btnCancel);
        this.Name = "FormClipDEM";
        this.Text = "FormClip";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
