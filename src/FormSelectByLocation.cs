/*
 * Runs a select-by-location dialog over the map viewer. For each shape of a source
 * ("intersection") vector layer, it queries a target layer for shapes in each checked spatial
 * relation, and then either changes their selection or collects them as preview rows. Layer lists
 * are rebuilt from the viewer on load and whenever the viewer's layer count changes, and relation
 * checkboxes are enabled from the shape types of the two layers, with any box that becomes
 * disabled unchecked. Select runs ValidateInput, snapshots the current selection for Revert, then
 * ApplySelection, which loops over the target layers calling ApplyRelations. List does the same
 * with previewItems set, and ProcessResult branches on that field. Choices are copied into static
 * fields on close and restored on the next open, so they last across dialog instances for the life
 * of the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// Select by location dialog.
/// </summary>
public class FormSelectByLocation : HelpAwareForm
{
    #region Fields
    /// <summary>
    /// Static so the last choices survive closing the dialog; SaveSettings writes them on
    /// FormClosing and RestoreSettings reads them on Load. The Activated handler also writes the
    /// two layer names before it reloads the combo boxes.
    /// </summary>
    private static bool lastSelectedOnly;
    private static bool lastIntersects;
    private static bool lastContains;
    private static bool lastDisjoint;
    private static bool lastEquals;
    private static bool lastTouches;
    private static bool lastWithin;
    private static bool lastCrosses;
    private static string lastDstLayerName;
    private static string lastIntersectLayerName;
    /// <summary>
    /// Kept as text, not a number, and put straight back into txtDistance on restore.
    /// </summary>
    private static string lastDistance = "0.1";
    private static int lastOutcome = OutcomeNew;
    private static bool lastCenterSelection;
    /// <summary>
    /// Index of each entry in cmbOutcome, matching the order in which setText adds its three
    /// entries; lastOutcome starts at OutcomeNew.
    /// </summary>
    private const int OutcomeAdd = 0;
    private const int OutcomeNew = 1;
    private const int OutcomeRemove = 2;

    /// <summary>
    /// Combo box positions of the extra target items added by AddModelItems; they stay -1 when
    /// those items are not added, and the Is*Selected checks also require an index above zero.
    /// </summary>
    private int filteredItemIndex = -1;
    private int parameterItemIndex = -1;

    /// <summary>
    /// measureItemIndex points into cmbIntersectLayer, not cmbDstLayer, and AddMeasureItem sets it
    /// on every load.
    /// </summary>
    private int activeLayerItemIndex = -1;
    private int measureItemIndex = -1;

    /// <summary>
    /// Uids of the source-layer shapes to test, filled by ValidateInput from either the selected
    /// shapes or all shapes of sourceLayer.
    /// </summary>
    private List<long> sourceShapeIds;
    /// <summary>
    /// Reassigned per layer inside ApplySelection, so it holds whichever target layer is being
    /// processed at that moment.
    /// </summary>
    private TGIS_LayerVector targetLayer;
    private TGIS_LayerVector sourceLayer;
    private string progressFormat;
    /// <summary>
    /// Set per target layer in ApplyRelations; when true, ProcessResult drops each source shape's
    /// own uid from its matches.
    /// </summary>
    private bool sameLayer;
    private bool isModelLayer;
    /// <summary>
    /// Case-insensitive set of first-column texts already added to previewItems, cleared per target
    /// layer, so duplicates are skipped within one layer only.
    /// </summary>
    private Dictionary<string, int> listedKeys;
    private ShapeListController shapeList;
    private System.ComponentModel.IContainer components;
    private FormMain formMain;
    /// <summary>
    /// Viewer item count when the combo boxes were last filled; the Activated handler reloads them
    /// when this differs.
    /// </summary>
    private int layerCount;
    private Nevron.UI.WinForm.Controls.NButton btnCancel;
    private Nevron.UI.WinForm.Controls.NButton btnSelect;
    private ComboBoxWithDefaultText cmbDstLayer;
    private System.Windows.Forms.Label lblDstLayer;
    private ComboBoxWithDefaultText cmbIntersectLayer;
    private System.Windows.Forms.Label lblIntersectLayer;
    private System.Windows.Forms.Label lblTitle;
    private System.Windows.Forms.Label lblNote;
    private Nevron.UI.WinForm.Controls.NCheckBox chkSelectedOnly;
    private Nevron.UI.WinForm.Controls.NCheckBox chkIntersects;
    private Nevron.UI.WinForm.Controls.NCheckBox chkContains;
    private Nevron.UI.WinForm.Controls.NCheckBox chkDisjoint;
    private Nevron.UI.WinForm.Controls.NCheckBox chkEquals;
    private Nevron.UI.WinForm.Controls.NCheckBox chkCrosses;
    private Nevron.UI.WinForm.Controls.NCheckBox chkWithin;
    private Nevron.UI.WinForm.Controls.NCheckBox chkTouches;
    private System.Windows.Forms.Label lblRelation;
    private System.Windows.Forms.Label lblUnits;
    private CaptionTextBox txtDistance;
    private Nevron.UI.WinForm.Controls.NCheckBox chkCenterSelection;
    private ComboBoxWithDefaultText cmbOutcome;
    private System.Windows.Forms.Label lblOutcome;
    private Nevron.UI.WinForm.Controls.NButton btnList;
    private Panel pnlAnalyze;
    private Nevron.UI.WinForm.Controls.NButton btnRefresh;
    private Nevron.UI.WinForm.Controls.NListView grid;
    private Nevron.UI.WinForm.Controls.NButton btnSelectAll;
    private Nevron.UI.WinForm.Controls.NCheckBox chkShowProfile;
    private Label lblSummary;
    private Nevron.UI.WinForm.Controls.NCheckBox chkCenterSelection2;
    private Nevron.UI.WinForm.Controls.NButton btnBack;
    private Nevron.UI.WinForm.Controls.NButton btnReport;
    private Nevron.UI.WinForm.Controls.NButton btnClose;
    private Nevron.UI.WinForm.Controls.NButton btnSaveSelection;
    private CommandOptionButton btnShowSaved;
    private Nevron.UI.WinForm.Controls.NButton btnRevert;
    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FormSelectByLocation"/> class.
    /// </summary>
    public FormSelectByLocation()
    {
        HelpTopic = 238;
        InitializeComponent();
        listedKeys = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        formMain = AppContext.MainForm;
        Owner = formMain;
        AppHelpers.ConfigureDialog(this, btnSelect, btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));
        this.setText();
        this.attachEventHandlers();
        // Shrinks the window to the main controls, cutting off the designer's wider layout where
        // pnlAnalyze sits to the right; ShowAnalyzePanel and btnBack_Click switch between the two
        // sizes.
        ClientSize = new System.Drawing.Size(btnCancel.Right + LayoutHelpers.FormMargin, btnCancel.Bottom + LayoutHelpers.FormMargin);
        // The panel is moved over the main controls and hidden; ShowAnalyzePanel later shows it on
        // top of them.
        pnlAnalyze.Location = new System.Drawing.Point(0, 0);
        pnlAnalyze.Visible = false;
        btnShowSaved.SetArrowWidth(btnShowSaved.Width);
        // Revert stays disabled until RunSelection has taken a snapshot.
        btnRevert.Enabled = false;
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Attaches the event handlers.
    /// </summary>
    protected override void attachEventHandlers()
    {
        // Typed keys in the distance box go through the shared decimal key handler.
        txtDistance.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        btnSelect.Click += new EventHandler(btnSelect_Click);

        btnBack.Click += new EventHandler(btnBack_Click);
        btnRefresh.Click += new EventHandler(btnRefresh_Click);

        btnList.Click += new EventHandler(btnList_Click);
        btnCancel.Click += new EventHandler(btnCancel_Click);
        btnClose.Click += new EventHandler(btnClose_Click);
        btnSaveSelection.Click += new EventHandler(btnSaveSelection_Click);
        this.btnRevert.Click += new System.EventHandler(this.btnRevert_Click);

        this.Load += new EventHandler(FormSelectByLocation_Load);
        this.FormClosing += new FormClosingEventHandler(FormSelectByLocation_FormClosing);
        this.Activated += new EventHandler(FormSelectByLocation_Activated);

        cmbDstLayer.SelectedIndexChanged += new EventHandler(cmbDstLayer_SelectedIndexChanged);
        cmbIntersectLayer.SelectedIndexChanged += new EventHandler(cmbIntersectLayer_SelectedIndexChanged);

        // The same handler is attached to all seven relation boxes, so any box that becomes
        // disabled is unchecked at once.
        chkContains.EnabledChanged += new EventHandler(chkWithin_EnabledChanged);
        chkCrosses.EnabledChanged += new EventHandler(chkWithin_EnabledChanged);
        chkDisjoint.EnabledChanged += new EventHandler(chkWithin_EnabledChanged);
        chkEquals.EnabledChanged += new EventHandler(chkWithin_EnabledChanged);
        chkIntersects.EnabledChanged += new EventHandler(chkWithin_EnabledChanged);
        chkTouches.EnabledChanged += new EventHandler(chkWithin_EnabledChanged);
        chkWithin.EnabledChanged += new EventHandler(chkWithin_EnabledChanged);

        chkWithin.CheckedChanged += new EventHandler(chkWithin_CheckedChanged);
    }

    /// <summary>
    /// Sets the text.
    /// </summary>
    protected override void setText()
    {
        // Format string later filled with a relation caption for each progress counter.
        progressFormat = Localizer2.GetLocalizedString("3358");
        this.Text = lblTitle.Text = Localizer2.GetLocalizedString("10265");
        lblNote.Text = Localizer2.GetLocalizedString("10323");

        string caption = (Localizer2.GetLocalizedString("10324")) + AppConstants.ColonSeparator();
        // In French the caption is split onto two lines before the first "de " when that is not at
        // the start, and the label is moved so its centre lines up with the combo box. Example: a
        // 30-pixel label beside a 21-pixel combo at top 72 moves to 72 - (30 - 21) / 2 = 68, using
        // integer division.
        if (Localizer2.GetLanguage() == Localizer2.Languages.French)
        {
            int prefixIndex = caption.IndexOf("de ");
            if (prefixIndex > 0)
            {
                caption = caption.Substring(0, prefixIndex) + "\r\n" + caption.Substring(prefixIndex);
                lblDstLayer.Text = caption;
                lblDstLayer.Top = cmbDstLayer.Top - (lblDstLayer.Height - cmbDstLayer.Height) / 2;
            }
        }
        lblDstLayer.Text = caption;
        lblIntersectLayer.Text = Localizer2.GetLocalizedString("10325") + AppConstants.ColonSeparator();
        lblOutcome.Text = Localizer2.GetLocalizedString("10326") + AppConstants.ColonSeparator();
        chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
        lblRelation.Text = Localizer2.GetLocalizedString("1321");
        chkIntersects.Text = Localizer2.GetLocalizedString("10327");
        chkContains.Text = Localizer2.GetLocalizedString("10328");
        chkDisjoint.Text = Localizer2.GetLocalizedString("10329");
        chkEquals.Text = Localizer2.GetLocalizedString("10330");
        chkTouches.Text = Localizer2.GetLocalizedString("10331");
        chkWithin.Text = Localizer2.GetLocalizedString("10332") + AppConstants.ColonSeparator();
        chkCrosses.Text = Localizer2.GetLocalizedString("10333");
        btnSaveSelection.Text = Localizer2.GetLocalizedString("703");

        chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        this.btnSelect.Text = Localizer2.GetLocalizedString("1285");
        this.btnList.Text = Localizer2.GetLocalizedString("1292");

        btnRevert.Text = Localizer2.GetLocalizedString("593");

        btnCancel.Text = btnClose.Text = Localizer2.GetLocalizedString("168");
        // The units caption follows the viewer's current coordinate system.
        lblUnits.Text = formMain.GetUnitsForCs(formMain.tgis_ViewerWnd_0.CS);

        // Entries are added in the order OutcomeAdd, OutcomeNew, OutcomeRemove, so SelectedIndex
        // compares directly with those constants.
        cmbOutcome.Items.Add(Localizer2.GetLocalizedString("10334"));
        cmbOutcome.Items.Add(Localizer2.GetLocalizedString("10335"));
        cmbOutcome.Items.Add(Localizer2.GetLocalizedString("10336"));

        btnRefresh.Text = Localizer2.GetLocalizedString("198");
        btnBack.Text = Localizer2.GetLocalizedString("1290");
        btnReport.Text = Localizer2.GetLocalizedString("1291");

        lblSummary.Text = null;
    }

    /// <summary>
    /// Runs each time the dialog gains focus, so layers added or removed in the main window while
    /// it was open show up here.
    /// </summary>
    private void FormSelectByLocation_Activated(object sender, EventArgs e)
    {
        // Any exception is swallowed, so activation never raises an error dialog.
        try
        {
            // The current combo texts are stored before LoadLayers clears the items, then
            // reselected by name.
            if (layerCount != formMain.tgis_ViewerWnd_0.Items.Count)
            {
                lastDstLayerName = cmbDstLayer.Text;
                lastIntersectLayerName = cmbIntersectLayer.Text;
                this.LoadLayers();
                this.RestoreDstLayer();
                this.RestoreIntersectLayer();
            }

            this.ResolveSourceLayer();
            chkSelectedOnly.Enabled = sourceLayer != null;

            // Relation options are refreshed here only for the measure source; named layers are
            // refreshed through the SelectedIndexChanged handlers.
            if (cmbIntersectLayer.SelectedIndex >= 0 && cmbIntersectLayer.SelectedIndex == measureItemIndex)
            {
                UpdateRelationOptions();
            }
        }
        catch { }
    }

    /// <summary>
    /// Enables each relation box from the two resolved layers; a box that goes disabled is
    /// unchecked by chkWithin_EnabledChanged.
    /// </summary>
    private void UpdateRelationOptions()
    {
        try
        {
            // False when either combo box has no chosen item or a needed layer cannot be resolved,
            // which disables every relation.
            var wActive = ResolveLayers();
            //
            if (IsFilteredSelected())
            {
                chkDisjoint.Enabled = chkEquals.Enabled = chkContains.Enabled = chkIntersects.Enabled =
                chkTouches.Enabled = chkCrosses.Enabled = chkWithin.Enabled = txtDistance.Enabled =
                lblUnits.Enabled = wActive;
            }
            else
            {
                // The Can* checks read both layers' shape types and rely on wActive
                // short-circuiting them when a layer is missing.
                chkIntersects.Enabled = wActive && CanIntersect();
                chkContains.Enabled = wActive && CanContain();
                chkDisjoint.Enabled = wActive && CanDisjoint();
                chkEquals.Enabled = wActive && CanEqual();
                chkTouches.Enabled = wActive && CanTouch();
                chkWithin.Enabled = txtDistance.Enabled = lblUnits.Enabled = wActive;
                chkCrosses.Enabled = wActive && CanCross();
            }

            // Runs after chkWithin's state is final because the distance box follows
            // chkWithin.Enabled and Checked, overriding the assignments above.
            UpdateDistanceEnabled();

            chkSelectedOnly.Enabled = sourceLayer != null;
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
    }

    private bool CanIntersect()
    {
        return true;
    }

    /// <summary>
    /// Arc sources may contain arc or point targets; any other source must be a polygon, with no
    /// limit on the target type. Example: a point source with a polygon target gives false.
    /// </summary>
    private bool CanContain()
    {
        if (sourceLayer.DefaultShapeType == TGIS_ShapeType.Arc)
        {
            return targetLayer.DefaultShapeType == TGIS_ShapeType.Arc ||
                targetLayer.DefaultShapeType == TGIS_ShapeType.Point;
        }
        else
        {
            return sourceLayer.DefaultShapeType == TGIS_ShapeType.Polygon;
        }
    }

    private bool CanDisjoint()
    {
        return true;
    }

    /// <summary>
    /// Equality is offered only when both layers have the same default shape type.
    /// </summary>
    private bool CanEqual()
    {
        return targetLayer.DefaultShapeType == sourceLayer.DefaultShapeType;
    }

    /// <summary>
    /// False only when both layers are point layers, the pair for which GetTouchRelationPattern
    /// returns null.
    /// </summary>
    private bool CanTouch()
    {
        return sourceLayer.DefaultShapeType != TGIS_ShapeType.Point ||
            targetLayer.DefaultShapeType != TGIS_ShapeType.Point;
    }

    /// <summary>
    /// Crossing needs an arc source with an arc or polygon target, or a polygon source with an arc
    /// target; a point layer on either side gives false.
    /// </summary>
    private bool CanCross()
    {
        if (sourceLayer.DefaultShapeType == TGIS_ShapeType.Arc)
        {
            return targetLayer.DefaultShapeType == TGIS_ShapeType.Arc ||
                targetLayer.DefaultShapeType == TGIS_ShapeType.Polygon;
        }
        else
        {
            return sourceLayer.DefaultShapeType == TGIS_ShapeType.Polygon &&
                targetLayer.DefaultShapeType == TGIS_ShapeType.Arc;
        }
    }

    /// <summary>
    /// Resolves sourceLayer, and targetLayer unless the filtered item is chosen, and reports
    /// whether the needed layers exist.
    /// </summary>
    private bool ResolveLayers()
    {
        if (cmbDstLayer.SelectedIndex < 0)
        {
            return false;
        }

        if (cmbIntersectLayer.SelectedIndex < 0)
        {
            return false;
        }

        ResolveSourceLayer();

        // With the filtered item no targetLayer is looked up here; only the source must exist.
        if (IsFilteredSelected())
        {
            return sourceLayer != null;
        }


        if (IsParameterSelected())
        {
            targetLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
        }
        else if (IsActiveLayerSelected())
        {
            targetLayer = formMain.GetActiveVectorLayer();
        }
        else
        {
            // Plain layer items are looked up by the combo box text, which is the layer name.
            targetLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbDstLayer.Text);
        }

        return targetLayer != null && sourceLayer != null;
    }

    private void ResolveSourceLayer()
    {
        // The measure item takes its layer from formMain.GetOrCreateMeasureLayer(false); any other
        // entry is looked up in the viewer by its text.
        if (cmbIntersectLayer.SelectedIndex >= 0 && cmbIntersectLayer.SelectedIndex == measureItemIndex)
        {
            sourceLayer = formMain.GetOrCreateMeasureLayer(false);
        }
        else
        {
            sourceLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbIntersectLayer.Text);
        }
    }

    /// <summary>
    /// Index 0 never counts as a special item, so the test needs SelectedIndex above zero as well
    /// as a match with the stored index.
    /// </summary>
    private bool IsFilteredSelected()
    {
        return cmbDstLayer.SelectedIndex > 0 &&
            cmbDstLayer.SelectedIndex == filteredItemIndex;
    }

    private bool IsParameterSelected()
    {
        return cmbDstLayer.SelectedIndex > 0 &&
            cmbDstLayer.SelectedIndex == parameterItemIndex;
    }

    private bool IsActiveLayerSelected()
    {
        return cmbDstLayer.SelectedIndex > 0 &&
            cmbDstLayer.SelectedIndex == activeLayerItemIndex;
    }

    /// <summary>
    /// True when any of the three extra target items is chosen; TryGetTargetLayerNames tests the
    /// same cases and also supplies layer names.
    /// </summary>
    private bool IsSpecialTargetSelected()
    {
        if (cmbDstLayer.SelectedIndex > 0)
        {
            if (cmbDstLayer.SelectedIndex == filteredItemIndex)
            {
                return true;
            }
            else if (cmbDstLayer.SelectedIndex == parameterItemIndex)
            {
                return true;
            }
            else if (cmbDstLayer.SelectedIndex == activeLayerItemIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each extra target item stands for a list of layer names: the filtered item takes
    /// formMain.GetLayerNames(), the other two take lists from formMain.MapPanel. For a plain
    /// layer, layerNames is null and the result is false.
    /// </summary>
    private bool TryGetTargetLayerNames(out string[] layerNames)
    {
        layerNames = null;
        if (cmbDstLayer.SelectedIndex > 0)
        {
            if (cmbDstLayer.SelectedIndex == filteredItemIndex)
            {
                layerNames = formMain.GetLayerNames();
                return true;
            }
            else if (cmbDstLayer.SelectedIndex == parameterItemIndex)
            {
                layerNames = formMain.MapPanel.method_137().ToArray();
                return true;
            }
            else if (cmbDstLayer.SelectedIndex == activeLayerItemIndex)
            {
                layerNames = formMain.MapPanel.method_140().ToArray();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Saves choices on every close path, including Cancel, Close and the window's own close box.
    /// </summary>
    private void FormSelectByLocation_FormClosing(object sender,
        FormClosingEventArgs e)
    {
        SaveSettings();
    }

    private void FormSelectByLocation_Load(object sender,
        EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        // Created here rather than in the constructor, so the preview branch of ProcessResult
        // needs Load to have run first.
        shapeList = new ShapeListController(grid, chkCenterSelection2, chkShowProfile);

        this.btnSelectAll.Click += new EventHandler(btnSelectAll_Click);
        this.btnReport.Click += new EventHandler(btnReport_Click);

        // Layers are loaded before RestoreSettings because restoring selects combo items by name
        // and by stored index.
        LoadLayers();
        RestoreSettings();
        //
        AppHelpers.ResizeCheckAndRadioButtons(this);
        AppHelpers.ResizeCheckAndRadioButtons(pnlAnalyze);

        //
        SelectionStore.FillSavedSelectionMenu(btnShowSaved);
    }

    /// <summary>
    /// Refills both layer lists, in viewer order, with each viewer layer that is a vector layer
    /// with a non-empty Path. The extra items follow them, so their indices equal the item count at
    /// the time they are added.
    /// </summary>
    private void LoadLayers()
    {
        // Recorded first so FormSelectByLocation_Activated can detect a change in the viewer's
        // items.
        layerCount = formMain.tgis_ViewerWnd_0.Items.Count;
        this.cmbDstLayer.Items.Clear();
        this.cmbIntersectLayer.Items.Clear();
        for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            var layer = (TGIS_Layer)formMain.tgis_ViewerWnd_0.Items.get_Items(i);
            if (!string.IsNullOrEmpty(layer.Path))
            {
                var vectorLayer = layer as TGIS_LayerVector;
                if (vectorLayer != null)
                {
                    this.cmbDstLayer.AddVectorLayer(vectorLayer);
                    this.cmbIntersectLayer.AddVectorLayer(vectorLayer);
                }
            }
        }

        AddModelItems();
        AddMeasureItem();

        cmbDstLayer.DropDownItems = cmbIntersectLayer.DropDownItems = 22;
    }

    /// <summary>
    /// Appends one item to the intersection list only, recording its index before adding it so
    /// measureItemIndex equals its position; Tag holds the same number.
    /// </summary>
    private void AddMeasureItem()
    {
        var itemAll = new SeparatorListItem(false);

        measureItemIndex = cmbIntersectLayer.Items.Count;

        // add the nevron listbox item for all 
        itemAll.Text = Localizer2.GetLocalizedString("10337");
        itemAll.Tag = measureItemIndex;
        cmbIntersectLayer.Items.Add(itemAll);
    }

    private void AddModelItems()
    {
        // The three extra target items exist only when formMain.IsSwmmEngine() or IsEpanetEngine()
        // returns true; otherwise their index fields are left as they were.
        if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
        {
            Nevron.UI.WinForm.Controls.NListBoxItem itemFiltered = new SeparatorListItem(false);

            // Items.Count before each Add is the index the new item receives. Example: with 5
            // layers listed, the three items get indices 5, 6 and 7.
            filteredItemIndex = cmbDstLayer.Items.Count;

            // add filter option
            itemFiltered.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("1326"), false);

            // store the integer in the tag property
            itemFiltered.Tag = filteredItemIndex;
            this.cmbDstLayer.Items.Add(itemFiltered);

            var item = new Nevron.UI.WinForm.Controls.NListBoxItem();

            parameterItemIndex = cmbDstLayer.Items.Count;

            // add parameter option
            item.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("6984"), false);

            // store the integer in the tag property
            item.Tag = parameterItemIndex;

            this.cmbDstLayer.Items.Add(item);

            item = new Nevron.UI.WinForm.Controls.NListBoxItem();

            activeLayerItemIndex = cmbDstLayer.Items.Count;

            // add parameter option
            item.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("6538"), false);

            // store the integer in the tag property
            item.Tag = activeLayerItemIndex;

            this.cmbDstLayer.Items.Add(item);
        }
    }

    /// <summary>
    /// Combo boxes are restored before the checkboxes because GetSelectedOnlyDefault inspects the
    /// chosen intersection layer.
    /// </summary>
    private void RestoreSettings()
    {
        RestoreDstLayer();
        RestoreIntersectLayer();

        this.chkSelectedOnly.Checked = GetSelectedOnlyDefault();
        this.chkIntersects.Checked = lastIntersects;
        this.chkContains.Checked = lastContains;
        this.chkDisjoint.Checked = lastDisjoint;
        this.chkEquals.Checked = lastEquals;
        this.chkTouches.Checked = lastTouches;
        this.chkWithin.Checked = lastWithin;
        this.chkCrosses.Checked = lastCrosses;
        this.txtDistance.Text = (lastDistance);
        this.cmbOutcome.SelectedIndex = lastOutcome;
        this.chkCenterSelection.Checked = lastCenterSelection;

        // A current selection overrides the stored source: the measure layer's when
        // formMain.IsNavigatorChecked() is true, otherwise the current layer's. In both cases
        // Selected only is checked.
        if (formMain.IsNavigatorChecked())
        {
            if (AppHelpers.HasSelectedShapes(formMain.GetOrCreateMeasureLayer(false)))
            {
                cmbIntersectLayer.SelectedIndex = measureItemIndex;
                chkSelectedOnly.Checked = true;
            }
        }
        else
        {
            var layer = formMain.GetCurrentLayer() as TGIS_LayerVector;

            if (layer != null && AppHelpers.HasSelectedShapes(layer))
            {
                cmbIntersectLayer.SelectMatchingItem(layer.Name);
                chkSelectedOnly.Checked = true;
            }
        }

        // Run last so relations that do not apply to the restored layers become disabled, which
        // also unchecks them.
        UpdateRelationOptions();
    }

    /// <summary>
    /// Keeps the stored Selected only flag, but when it was on and an item above index 0 is chosen,
    /// turns it off if that layer has no selected shapes. Example: stored true and a layer found
    /// with no selection gives false.
    /// </summary>
    private bool GetSelectedOnlyDefault()
    {
        bool wResult = lastSelectedOnly;
        if (wResult && cmbIntersectLayer.SelectedIndex > 0)
        {
            TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, cmbIntersectLayer.Text) as TGIS_LayerVector;
            if (layer != null)
            {
                wResult = AppHelpers.HasSelectedShapes(layer);
            }
        }
        return wResult;
    }

    /// <summary>
    /// SelectMatchingItem looks up a layer by name; if nothing matched, the stored text is compared
    /// with the measure item's text so that entry can be restored too.
    /// </summary>
    private void RestoreIntersectLayer()
    {
        cmbIntersectLayer.SelectMatchingItem(lastIntersectLayerName);
        if (cmbIntersectLayer.SelectedIndex < 0 &&
            measureItemIndex >= 0 &&
            lastIntersectLayerName == cmbIntersectLayer.Items[measureItemIndex].Text)
        {
            cmbIntersectLayer.SelectedIndex = measureItemIndex;
        }
    }

    /// <summary>
    /// Tries a layer name first, then each extra target item in turn, stopping at the first match.
    /// </summary>
    private void RestoreDstLayer()
    {
        cmbDstLayer.SelectMatchingItem(lastDstLayerName);
        if (TrySelectDstItem(filteredItemIndex))
        {
            return;
        }

        if (TrySelectDstItem(parameterItemIndex))
        {
            return;
        }

        TrySelectDstItem(activeLayerItemIndex);
    }

    /// <summary>
    /// Acts only when nothing is selected yet, the index has been assigned, and the item's text
    /// equals the stored name.
    /// </summary>
    private bool TrySelectDstItem(int index)
    {
        if (cmbDstLayer.SelectedIndex < 0 &&
            index >= 0 &&
            lastDstLayerName == cmbDstLayer.Items[index].Text)
        {
            cmbDstLayer.SelectedIndex = index;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Copies the controls into the static fields that RestoreSettings reads on the next open.
    /// </summary>
    private void SaveSettings()
    {
        lastDstLayerName = cmbDstLayer.Text;
        lastIntersectLayerName = cmbIntersectLayer.Text;
        lastSelectedOnly = chkSelectedOnly.Checked;
        lastIntersects = chkIntersects.Checked;
        lastContains = chkContains.Checked;
        lastDisjoint = chkDisjoint.Checked;
        lastEquals = chkEquals.Checked;
        lastTouches = chkTouches.Checked;
        lastWithin = chkWithin.Checked;
        lastCrosses = chkCrosses.Checked;
        lastDistance = this.txtDistance.Text;
        lastOutcome = cmbOutcome.SelectedIndex;
        lastCenterSelection = chkCenterSelection.Checked;
    }

    /// <summary>
    /// Null in select mode; a list in preview mode, where ProcessResult stores rows instead of
    /// changing the selection.
    /// </summary>
    private List<System.Windows.Forms.ListViewItem> previewItems;
    /// <summary>
    /// Selection snapshot taken before the last run, restored by Revert.
    /// </summary>
    private SelectionStore savedSelection;

    private void btnSelect_Click(object sender,
        EventArgs e)
    {
        // Clearing previewItems puts the run in select mode, so matches change the map selection.
        previewItems = null;
        RunSelection();
    }

    private void RunSelection()
    {
        try
        {
            // ValidateInput also fills sourceShapeIds, so the count check below must come after
            // it.
            if (!ValidateInput())
            {
                return;
            }

            if (sourceShapeIds.Count == 0)
            {
                return; //Nothing to select
            }

            // Taken after validation, so a rejected or empty run keeps the previous snapshot for
            // Revert; it is also taken in preview mode.
            savedSelection = SelectionStore.TakeSnapshot();
            btnRevert.Enabled = true;

            ApplySelection();
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
    }

    /// <summary>
    /// Checks the inputs in order and stops at the first problem, showing a message and focusing
    /// its control. On success it has set sourceLayer and sourceShapeIds.
    /// </summary>
    private bool ValidateInput()
    {
        // A combo with no chosen item is accepted if it holds typed text; only empty text is
        // refused.
        if (cmbDstLayer.SelectedIndex < 0)
        {
            if (string.IsNullOrEmpty(cmbDstLayer.Text))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"), MessageBoxIcon.Hand);
                cmbDstLayer.Focus();
                return false;
            }
        }
        else if (!IsSpecialTargetSelected() && formMain.ContainsLayerName(cmbDstLayer.Text))
        {
            // For a plain layer that formMain.ContainsLayerName reports, the user is asked to
            // confirm. Button 2 is the default, and only button 1 continues, which passes the
            // layer to formMain.RegisterLayer.
            TaskDialog wDialog = new TaskDialog(this);

            string description = Localizer2.GetLocalizedString("10338");

            wDialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.unlock48, Localizer2.GetLocalizedString("671"), description);
            wDialog.AddButtonWithDetail(2, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("635"));
            wDialog.ConfigureDialogWithDetails(this.Text, string.Format(Localizer2.GetLocalizedString("636"), cmbDstLayer.Text), null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 2);
            if (wDialog.ShowDialog() != 1)
            {
                return false;
            }

            formMain.RegisterLayer(VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, cmbDstLayer.Text), false);
        }

        if (cmbIntersectLayer.SelectedIndex < 0 &&
            string.IsNullOrEmpty(cmbIntersectLayer.Text))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"), MessageBoxIcon.Hand);
            cmbIntersectLayer.Focus();
            return false;
        }
        else if (chkWithin.Checked && AppHelpers.ParseDoubleOrZero(txtDistance.Text) <= 0)
        {
            // ParseDoubleOrZero turns unreadable text into 0, so empty text and any zero or
            // negative distance are refused while Within is checked.
            FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("56"), this.Text, MessageButtons.const_0, MessageBoxIcon.Hand);
            txtDistance.Focus();
            return false;
        }

        // Resolved here so the null check below reflects the current combo choice.
        ResolveSourceLayer();

        if (sourceLayer == null)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6089"), cmbIntersectLayer.Text), MessageBoxIcon.Hand);
            cmbIntersectLayer.Focus();
            return false;
        }

        if (!HasRelationChecked())
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("10339"), MessageBoxIcon.Hand);
            return false;
        }

        // Selected only applies only while its box is enabled; otherwise every shape of the source
        // layer is tested.
        if (chkSelectedOnly.Checked && chkSelectedOnly.Enabled)
        {
            if (!LoadSelectedSourceIds())
            {
                return false;
            }
        }
        else
        {
            sourceShapeIds = AppHelpers.GetAllShapeIds(sourceLayer);
        }

        return true;
    }

    /// <summary>
    /// A relation counts only if its box is both enabled and checked.
    /// </summary>
    private bool HasRelationChecked()
    {
        if (chkContains.Enabled && chkContains.Checked)
        {
            return true;
        }

        if (chkCrosses.Enabled && chkCrosses.Checked)
        {
            return true;
        }

        if (chkDisjoint.Enabled && chkDisjoint.Checked)
        {
            return true;
        }

        if (chkEquals.Enabled && chkEquals.Checked)
        {
            return true;
        }

        if (chkIntersects.Enabled && chkIntersects.Checked)
        {
            return true;
        }

        if (chkTouches.Enabled && chkTouches.Checked)
        {
            return true;
        }

        if (chkWithin.Enabled && chkWithin.Checked)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// An empty selection is refused with a message naming the layer, so this path never continues
    /// with an empty list.
    /// </summary>
    private bool LoadSelectedSourceIds()
    {
        sourceShapeIds = AppHelpers.GetSelectedShapeIds(sourceLayer);
        if (sourceShapeIds.Count == 0)
        {
            FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("7934"), cmbIntersectLayer.Text),
                this.Text, MessageButtons.const_0, MessageBoxIcon.Hand);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs the relations against one or many target layers under a viewer lock, then restores the
    /// view.
    /// </summary>
    private void ApplySelection()
    {
        string[] layerNames;
        // For the extra target items, the first listed layer is the one passed to the
        // coordinate-system check below.
        if (IsSpecialTargetSelected() && TryGetTargetLayerNames(out layerNames))
        {
            targetLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerNames[0]);
        }

        // The display coordinate system and visible extent are saved so the finally block can put
        // them back.
        TGIS_CSCoordinateSystem wOriginalDisplayCS = formMain.tgis_ViewerWnd_0.CS;
        TGIS_Extent visibleExtent = formMain.tgis_ViewerWnd_0.VisibleExtent;

        bool transform;

        // Returns without changes if the check fails; transform reports whether the display system
        // must be restored afterwards.
        if (!formMain.CheckLayerCoordinateSystems(targetLayer, new List<TGIS_Layer> { sourceLayer }, out transform)) { return; }

        ViewerLock wDisableControls = new ViewerLock(formMain.tgis_ViewerWnd_0);
        try
        {
            AppHelpers.ShowWaitCursor();

            // In select mode, New clears the selection on all vector layers first. Add and Remove
            // keep it and change it in place.
            if (previewItems == null && cmbOutcome.SelectedIndex == OutcomeNew)
            {
                ViewerExtensions.DeselectOtherVectorLayers(this.formMain.tgis_ViewerWnd_0, null);
            }

            // Each listed layer is processed in turn; names the viewer does not resolve are
            // skipped.
            if (IsSpecialTargetSelected() && TryGetTargetLayerNames(out layerNames))
            {
                for (int i = 0; i < layerNames.Length; i++)
                {
                    targetLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerNames[i]);
                    if (targetLayer != null)
                    {
                        ApplyRelations();
                    }
                }
            }
            else
            {
                // For a plain layer the target is looked up by name again and made the current
                // layer afterwards.
                targetLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbDstLayer.Text);
                ApplyRelations();

                formMain.SetCurrentLayer(targetLayer);
            }

            // Attribute views are refreshed once, after all target layers.
            formMain.RefreshAttributesAsync();
            formMain.GIStable.RefreshIfSelected();
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
        finally
        {
            //
            if (transform)
            {
                // Restores the display system only when the check reported a transform.
                formMain.SetCoordinateSystem(wOriginalDisplayCS);
            }

            //
            if (chkCenterSelection.Checked)
            {
                // Center selection zooms to the layers; otherwise the extent saved at the start is
                // put back, so the view does not move.
                formMain.ZoomToLayers(false); //center on selection 
            }
            else
            {
                formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
            }

            AppHelpers.ResetCursor();
            // Released in finally so the viewer is unlocked even when a relation throws.
            wDisableControls.ReleaseLock();
        }
    }

    /// <summary>
    /// Applies every checked relation to the current target. Results accumulate, so a shape found
    /// by any relation is selected, deselected under Remove, or listed.
    /// </summary>
    private void ApplyRelations()
    {
        // Compared by name, so a source and a target with the same name count as the same layer.
        sameLayer = targetLayer.Name == sourceLayer.Name;
        isModelLayer = formMain.IsKnownLayerName(targetLayer.Name) ||
            formMain.GetRunoffSettings().IsSubcatchmentLayer(targetLayer);

        // Cleared per target, so preview duplicates are only caught within one layer.
        listedKeys.Clear();
        if (CanIntersect() && chkIntersects.Checked)
        {
            SelectIntersecting();
        }

        if (CanContain() && chkContains.Checked)
        {
            SelectContained();
        }

        if (CanDisjoint() && chkDisjoint.Checked)
        {
            SelectDisjoint();
        }

        if (CanEqual() && chkEquals.Checked)
        {
            SelectEqual();
        }

        if (CanTouch() && chkTouches.Checked)
        {
            SelectTouching();
        }

        // Within has no shape-type rule; UpdateRelationOptions enables it whenever both layers
        // resolve.
        if (chkWithin.Enabled && chkWithin.Checked)
        {
            SelectWithinDistance();
        }

        if (CanCross() && chkCrosses.Checked)
        {
            SelectCrossing();
        }
    }

    private void SelectIntersecting()
    {
        string relation = TGIS_Utils.GIS_RELATE_INTERSECT();
        SelectByRelation(relation, chkIntersects.Text);
    }

    private void SelectContained()
    {
        string relation = TGIS_Utils.GIS_RELATE_CONTAINS();
        SelectByRelation(relation, chkContains.Text);
    }

    private void SelectEqual()
    {
        string relation = TGIS_Utils.GIS_RELATE_EQUALITY();
        SelectByRelation(relation, chkEquals.Text);
    }

    /// <summary>
    /// Chooses the touch pattern from the shape types; point with point has no pattern and returns
    /// null. A null sourceLayer counts as not a point layer, but targetLayer must be set. Example:
    /// a point source with a polygon target gives the interior-boundary pattern, and a polygon
    /// source with a point target gives the interior pattern.
    /// </summary>
    internal static string GetTouchRelationPattern(TGIS_LayerVector sourceLayer, 
        TGIS_LayerVector targetLayer)
    {
        bool wSourceIsPoint = sourceLayer != null &&
            sourceLayer.DefaultShapeType == TGIS_ShapeType.Point;

        if (wSourceIsPoint && targetLayer.DefaultShapeType == TGIS_ShapeType.Point)
        {
            return null;
        }

        string relation;
        if (wSourceIsPoint)
        {
            relation = TGIS_Utils.GIS_RELATE_TOUCH_INTERIOR_BOUNDARY();
        }
        else if (targetLayer.DefaultShapeType == TGIS_ShapeType.Point)
        {
            relation = TGIS_Utils.GIS_RELATE_TOUCH_INTERIOR();
        }
        else
        {
            relation = TGIS_Utils.GIS_RELATE_TOUCH();
        }

        return relation;
    }

    private void SelectTouching()
    {
        string relation = GetTouchRelationPattern(sourceLayer, targetLayer);
        SelectByRelation(relation, chkTouches.Text);
    }

    /// <summary>
    /// Tests each source shape against the target with one relation pattern, passes its matches to
    /// ProcessResult, and advances progress once per shape.
    /// </summary>
    private void SelectByRelation(string relation, string caption)
    {
        ProgressCounter wProgress = new ProgressCounter(string.Format(progressFormat, caption), sourceShapeIds.Count, false);

        for (int i = 0; i < sourceShapeIds.Count; i++)
        {
            TGIS_Shape wShape = sourceLayer.GetShape(sourceShapeIds[i]);
            wShape = wShape.MakeEditable();

            List<long> intersectIds = VectorLayerExtensions.GetShapeIdsNearShape(targetLayer, wShape, relation);
            ProcessResult(intersectIds, wShape.Uid);

            wProgress.Increment(0);
        }

        wProgress.Finish();
    }

    /// <summary>
    /// Selects or deselects the matched target shapes or, in preview mode, turns them into list
    /// rows.
    /// </summary>
    private void ProcessResult(List<long> ids, long sourceId)
    {
        if (sameLayer)
        {
            RemoveId(ids, sourceId);
        }

        if (previewItems == null)
        {
            // Add and New select the matches; Remove deselects them.
            VectorLayerExtensions.SetShapesSelected(targetLayer, ids, cmbOutcome.SelectedIndex != OutcomeRemove);
        }
        else
        {
            //Store in list (preview mode)

            for (int i = 0; i < ids.Count; i++)
            {
                var wShape = targetLayer.GetShape(ids[i]);
                wShape = wShape.MakeEditable();

                var wListItem = shapeList.CreateListItem(wShape, isModelLayer);
                // Rows are deduplicated by their first column, ignoring case; the first row with a
                // given text wins.
                if (!listedKeys.ContainsKey(wListItem.SubItems[0].Text))
                {
                    listedKeys.Add(wListItem.SubItems[0].Text, i);
                    previewItems.Add(wListItem);
                }
            }
        }
    }

    /// <summary>
    /// Removes only the first occurrence of the source uid.
    /// </summary>
    private void RemoveId(List<long> ids, long sourceId)
    {
        for (int i = 0; i < ids.Count; i++)
        {
            if (ids[i] == sourceId)
            {
                ids.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Arc with arc uses the line-crossing pattern; every other allowed pair uses the general
    /// crossing pattern.
    /// </summary>
    private void SelectCrossing()
    {
        string relation;
        if (sourceLayer.DefaultShapeType == TGIS_ShapeType.Arc
            && targetLayer.DefaultShapeType == TGIS_ShapeType.Arc)
        {
            relation = TGIS_Utils.GIS_RELATE_CROSS_LINE();
        }
        else
        {
            relation = TGIS_Utils.GIS_RELATE_CROSS();
        }

        SelectByRelation(relation, chkCrosses.Text);
    }

    /// <summary>
    /// Keeps the target shapes disjoint from every source shape: it starts from all target uids and
    /// removes each uid that any source shape is not disjoint from. Example: targets {1, 2, 3},
    /// source A not disjoint from 1 and source B not disjoint from 2 leaves {3}. The result goes to
    /// ProcessResult once, after all sources.
    /// </summary>
    private void SelectDisjoint()
    {
        //gis id, flag
        Dictionary<long, int> wNotDisjointResult = CreateTargetIdMap();

        ProgressCounter wProgress = new ProgressCounter(string.Format(progressFormat, chkDisjoint.Text), sourceShapeIds.Count, false);

        for (int i = 0; i < sourceShapeIds.Count; i++)
        {
            TGIS_Shape wShape = sourceLayer.GetShape(sourceShapeIds[i]);
            wShape = wShape.MakeEditable();

            List<long> wRemoveIds = GetNonDisjointIds(wShape);
            foreach (long id in wRemoveIds)
            {
                if (wNotDisjointResult.ContainsKey(id))
                {
                    wNotDisjointResult.Remove(id);
                }
            }

            wProgress.Increment(0);
        }

        wProgress.Finish();

        List<long> disjoints = wNotDisjointResult.Keys.ToList();
        // -1 is passed as the source uid because this list is not tied to one source shape.
        ProcessResult(disjoints, -1);
    }

    /// <summary>
    /// Returns the target uids not disjoint from the shape: all target uids minus those the
    /// disjoint query over the whole target extent returns. A fresh full map is built on each call.
    /// </summary>
    private List<long> GetNonDisjointIds(TGIS_Shape shape)
    {
        //gis id, flag
        Dictionary<long, int> wNotDisjointResult = CreateTargetIdMap();
        var wKeyWord = TGIS_Utils.GIS_RELATE_DISJOINT();
        List<long> wResult = VectorLayerExtensions.GetShapeIdsMatchingShape(targetLayer, targetLayer.Extent, shape, wKeyWord, "");
        foreach (long id in wResult)
        {
            if (wNotDisjointResult.ContainsKey(id))
            {
                wNotDisjointResult.Remove(id);
            }
        }

        return wNotDisjointResult.Keys.ToList();
    }

    /// <summary>
    /// Maps every target uid to a fixed value; callers use only the keys.
    /// </summary>
    private Dictionary<long, int> CreateTargetIdMap()
    {
        var wUids = AppHelpers.GetAllShapeIds(targetLayer);
        Dictionary<long, int> wResult = new Dictionary<long, int>(); //gis id, flag
        for (int i = 0; i < wUids.Count; i++)
        {
            wResult.Add(wUids[i], 8);
        }

        return wResult;
    }

    /// <summary>
    /// Parses the distance once and, for each source shape, passes the targets within that distance
    /// to ProcessResult.
    /// </summary>
    private void SelectWithinDistance()
    {
        double distance = AppHelpers.ParseDoubleOrZero(txtDistance.Text);
        ProgressCounter wProgress = new ProgressCounter(string.Format(progressFormat, chkWithin.Text), sourceShapeIds.Count, false);

        for (int i = 0; i < sourceShapeIds.Count; i++)
        {
            TGIS_Shape wShape = sourceLayer.GetShape(sourceShapeIds[i]);
            wShape = wShape.MakeEditable();

            List<long> intersectIds = findShapesWithinDistance(targetLayer, wShape, distance);

            ProcessResult(intersectIds, wShape.Uid);
            wProgress.Increment(0);
        }

        wProgress.Finish();
    }

    /// <summary>
    /// Finds candidates in the shape's extent inflated by 1.1 times the distance, then keeps those
    /// whose exact distance is strictly less than the distance. Example: distance 10 inflates by
    /// 11, and a target exactly 10 away is found but not kept.
    /// </summary>
    internal static List<long> findShapesWithinDistance(TGIS_LayerVector layer,
        TGIS_Shape shape, double distance)
    {
        double one_ten_double = distance * 1.1;

        TGIS_Extent wExtent = ViewerExtensions.InflateExtent(shape.Extent, one_ten_double, one_ten_double);
        List<long> wResult = VectorLayerExtensions.GetShapeIdsInExtent(layer, wExtent);

        List<long> wOutput = new List<long>();
        for (int i = 0; i < wResult.Count; i++)
        {
            // The same variable now holds each candidate's measured distance.
            one_ten_double = layer.GetShape(wResult[i]).
                MakeEditable().Distance2Shape(shape);

            if (one_ten_double < distance)
                wOutput.Add(wResult[i]);
        }

        return wOutput;
    }

    private void btnList_Click(object sender, EventArgs e)
    {
        this.ListResults();
    }

    /// <summary>
    /// Runs the selection in preview mode and shows the rows; the map selection is not changed.
    /// </summary>
    private void ListResults()
    {
        previewItems = new List<ListViewItem>();
        // If validation fails or there is nothing to test, previewItems stays empty, and the grid
        // is cleared with a zero count.
        RunSelection();

        // isModelLayer holds the value from the last target processed, or its earlier value if
        // nothing ran.
        shapeList.SetColumnLayout(isModelLayer);

        grid.Items.Clear();
        // The analyze panel opens only when rows were found.
        if (previewItems.Count > 0)
        {
            ShowAnalyzePanel();
            grid.Items.AddRange(previewItems.ToArray());
        }

        grid.Visible = (grid.Items.Count > 0);
        lblSummary.Text = string.Format(Localizer2.GetLocalizedString("1308"), grid.Items.Count);
    }

    /// <summary>
    /// Grows the window to the panel's bounds and makes Close the Escape button while the panel is
    /// shown.
    /// </summary>
    private void ShowAnalyzePanel()
    {
        ClientSize = new System.Drawing.Size(pnlAnalyze.Location.X + pnlAnalyze.Width,
            pnlAnalyze.Location.Y + pnlAnalyze.Height);

        pnlAnalyze.Visible = true;
        pnlAnalyze.BringToFront();
        this.CancelButton = btnClose;
    }

    /// <summary>
    /// Hides the panel, returns to the constructor's size and clears the rows.
    /// </summary>
    void btnBack_Click(object sender, EventArgs e)
    {
        grid.Visible = false;
        pnlAnalyze.Visible = false;
        ClientSize = new System.Drawing.Size(btnCancel.Right + LayoutHelpers.FormMargin, btnCancel.Bottom + LayoutHelpers.FormMargin);

        grid.Items.Clear();
        this.Refresh();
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
    /// Designer layout: pnlAnalyze sits to the right of the main controls and the 1324x412 client
    /// size holds both, until the constructor resizes the form and moves the panel.
    /// </summary>
    private void InitializeComponent()
    {
        btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        btnSelect = new Nevron.UI.WinForm.Controls.NButton();
        cmbDstLayer = new ComboBoxWithDefaultText();
        lblDstLayer = new Label();
        cmbIntersectLayer = new ComboBoxWithDefaultText();
        lblIntersectLayer = new Label();
        lblTitle = new Label();
        lblNote = new Label();
        chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkIntersects = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkContains = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkDisjoint = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkEquals = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkCrosses = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkWithin = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkTouches = new Nevron.UI.WinForm.Controls.NCheckBox();
        lblRelation = new Label();
        lblUnits = new Label();
        txtDistance = new CaptionTextBox();
        chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
        cmbOutcome = new ComboBoxWithDefaultText();
        lblOutcome = new Label();
        btnList = new Nevron.UI.WinForm.Controls.NButton();
        pnlAnalyze = new Panel();
        btnRefresh = new Nevron.UI.WinForm.Controls.NButton();
        grid = new Nevron.UI.WinForm.Controls.NListView();
        btnSelectAll = new Nevron.UI.WinForm.Controls.NButton();
        chkShowProfile = new Nevron.UI.WinForm.Controls.NCheckBox();
        lblSummary = new Label();
        chkCenterSelection2 = new Nevron.UI.WinForm.Controls.NCheckBox();
        btnBack = new Nevron.UI.WinForm.Controls.NButton();
        btnReport = new Nevron.UI.WinForm.Controls.NButton();
        btnClose = new Nevron.UI.WinForm.Controls.NButton();
        btnSaveSelection = new Nevron.UI.WinForm.Controls.NButton();
        btnShowSaved = new CommandOptionButton();
        btnRevert = new Nevron.UI.WinForm.Controls.NButton();
        pnlAnalyze.SuspendLayout();
        SuspendLayout();
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(481, 332);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 22;
        btnCancel.Text = "&Cancel";
        // 
        // btnSelect
        // 
        btnSelect.Location = new System.Drawing.Point(238, 332);
        btnSelect.Name = "btnSelect";
        btnSelect.Size = new System.Drawing.Size(75, 23);
        btnSelect.TabIndex = 18;
        btnSelect.Text = "Select";
        // 
        // cmbDstLayer
        // 
        cmbDstLayer.DefaultText = null;
        cmbDstLayer.ListProperties.CheckBoxDataMember = "";
        cmbDstLayer.ListProperties.DataSource = null;
        cmbDstLayer.ListProperties.DisplayMember = "";
        cmbDstLayer.Location = new System.Drawing.Point(168, 72);
        cmbDstLayer.Name = "cmbDstLayer";
        cmbDstLayer.Size = new System.Drawing.Size(308, 21);
        cmbDstLayer.TabIndex = 1;
        // 
        // lblDstLayer
        // 
        lblDstLayer.AutoSize = true;
        lblDstLayer.Location = new System.Drawing.Point(25, 75);
        lblDstLayer.Name = "lblDstLayer";
        lblDstLayer.Size = new System.Drawing.Size(85, 13);
        lblDstLayer.TabIndex = 93;
        lblDstLayer.Text = "Select from layer";
        // 
        // cmbIntersectLayer
        // 
        cmbIntersectLayer.DefaultText = null;
        cmbIntersectLayer.ListProperties.CheckBoxDataMember = "";
        cmbIntersectLayer.ListProperties.DataSource = null;
        cmbIntersectLayer.ListProperties.DisplayMember = "";
        cmbIntersectLayer.Location = new System.Drawing.Point(168, 103);
        cmbIntersectLayer.Name = "cmbIntersectLayer";
        cmbIntersectLayer.Size = new System.Drawing.Size(308, 21);
        cmbIntersectLayer.TabIndex = 2;
        // 
        // lblIntersectLayer
        // 
        lblIntersectLayer.AutoSize = true;
        lblIntersectLayer.Location = new System.Drawing.Point(25, 106);
        lblIntersectLayer.Name = "lblIntersectLayer";
        lblIntersectLayer.Size = new System.Drawing.Size(87, 13);
        lblIntersectLayer.TabIndex = 92;
        lblIntersectLayer.Text = "Intersection layer";
        // 
        // lblTitle
        // 
        lblTitle.AutoSize = true;
        lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        lblTitle.Location = new System.Drawing.Point(25, 19);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new System.Drawing.Size(109, 13);
        lblTitle.TabIndex = 91;
        lblTitle.Text = "Select by location";
        // 
        // lblNote
        // 
        lblNote.Location = new System.Drawing.Point(25, 39);
        lblNote.Name = "lblNote";
        lblNote.Size = new System.Drawing.Size(523, 30);
        lblNote.TabIndex = 90;
        // 
        // chkSelectedOnly
        // 
        chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        chkSelectedOnly.Location = new System.Drawing.Point(166, 132);
        chkSelectedOnly.Name = "chkSelectedOnly";
        chkSelectedOnly.Size = new System.Drawing.Size(154, 17);
        chkSelectedOnly.TabIndex = 3;
        chkSelectedOnly.Text = "Select all";
        // 
        // chkIntersects
        // 
        chkIntersects.ButtonProperties.BorderOffset = 2;
        chkIntersects.Location = new System.Drawing.Point(166, 165);
        chkIntersects.Name = "chkIntersects";
        chkIntersects.Size = new System.Drawing.Size(154, 17);
        chkIntersects.TabIndex = 4;
        chkIntersects.Text = "Intersects";
        // 
        // chkContains
        // 
        chkContains.ButtonProperties.BorderOffset = 2;
        chkContains.Location = new System.Drawing.Point(166, 188);
        chkContains.Name = "chkContains";
        chkContains.Size = new System.Drawing.Size(154, 17);
        chkContains.TabIndex = 6;
        chkContains.Text = "Contains";
        // 
        // chkDisjoint
        // 
        chkDisjoint.ButtonProperties.BorderOffset = 2;
        chkDisjoint.Location = new System.Drawing.Point(166, 211);
        chkDisjoint.Name = "chkDisjoint";
        chkDisjoint.Size = new System.Drawing.Size(154, 17);
        chkDisjoint.TabIndex = 8;
        chkDisjoint.Text = "Disjoint";
        // 
        // chkEquals
        // 
        chkEquals.ButtonProperties.BorderOffset = 2;
        chkEquals.Location = new System.Drawing.Point(166, 234);
        chkEquals.Name = "chkEquals";
        chkEquals.Size = new System.Drawing.Size(154, 17);
        chkEquals.TabIndex = 10;
        chkEquals.Text = "Equals";
        // 
        // chkCrosses
        // 
        chkCrosses.ButtonProperties.BorderOffset = 2;
        chkCrosses.Location = new System.Drawing.Point(322, 188);
        chkCrosses.Name = "chkCrosses";
        chkCrosses.Size = new System.Drawing.Size(154, 17);
        chkCrosses.TabIndex = 7;
        chkCrosses.Text = "Crosses";
        // 
        // chkWithin
        // 
        chkWithin.ButtonProperties.BorderOffset = 2;
        chkWithin.Location = new System.Drawing.Point(322, 211);
        chkWithin.Name = "chkWithin";
        chkWithin.Size = new System.Drawing.Size(154, 17);
        chkWithin.TabIndex = 9;
        chkWithin.Text = "Within a distance of:";
        // 
        // chkTouches
        // 
        chkTouches.ButtonProperties.BorderOffset = 2;
        chkTouches.Location = new System.Drawing.Point(322, 165);
        chkTouches.Name = "chkTouches";
        chkTouches.Size = new System.Drawing.Size(154, 17);
        chkTouches.TabIndex = 5;
        chkTouches.Text = "Touches";
        // 
        // lblRelation
        // 
        lblRelation.AutoSize = true;
        lblRelation.Location = new System.Drawing.Point(25, 165);
        lblRelation.Name = "lblRelation";
        lblRelation.Size = new System.Drawing.Size(68, 13);
        lblRelation.TabIndex = 103;
        lblRelation.Text = "Relationship:";
        // 
        // lblUnits
        // 
        lblUnits.AutoSize = true;
        lblUnits.Location = new System.Drawing.Point(427, 235);
        lblUnits.Name = "lblUnits";
        lblUnits.Size = new System.Drawing.Size(15, 13);
        lblUnits.TabIndex = 105;
        lblUnits.Text = "m";
        // 
        // txtDistance
        // 
        txtDistance.Caption = null;
        txtDistance.SetPasteFilterEnabled(false);
        txtDistance.Location = new System.Drawing.Point(367, 233);
        txtDistance.Name = "txtDistance";
        txtDistance.Size = new System.Drawing.Size(55, 19);
        txtDistance.TabIndex = 11;
        // 
        // chkCenterSelection
        // 
        chkCenterSelection.ButtonProperties.BorderOffset = 2;
        chkCenterSelection.Location = new System.Drawing.Point(166, 298);
        chkCenterSelection.Name = "chkCenterSelection";
        chkCenterSelection.Size = new System.Drawing.Size(154, 17);
        chkCenterSelection.TabIndex = 15;
        chkCenterSelection.Text = "Select all";
        // 
        // cmbOutcome
        // 
        cmbOutcome.DefaultText = null;
        cmbOutcome.ListProperties.CheckBoxDataMember = "";
        cmbOutcome.ListProperties.DataSource = null;
        cmbOutcome.ListProperties.DisplayMember = "";
        cmbOutcome.Location = new System.Drawing.Point(168, 269);
        cmbOutcome.Name = "cmbOutcome";
        cmbOutcome.Size = new System.Drawing.Size(308, 21);
        cmbOutcome.TabIndex = 13;
        // 
        // lblOutcome
        // 
        lblOutcome.AutoSize = true;
        lblOutcome.Location = new System.Drawing.Point(25, 272);
        lblOutcome.Name = "lblOutcome";
        lblOutcome.Size = new System.Drawing.Size(50, 13);
        lblOutcome.TabIndex = 107;
        lblOutcome.Text = "Outcome";
        // 
        // btnList
        // 
        btnList.Location = new System.Drawing.Point(319, 332);
        btnList.Name = "btnList";
        btnList.Size = new System.Drawing.Size(75, 23);
        btnList.TabIndex = 19;
        btnList.Text = "List...";
        // 
        // pnlAnalyze
        // 
        pnlAnalyze.Controls.Add(btnRefresh);
        pnlAnalyze.Controls.Add(grid);
        pnlAnalyze.Controls.Add(btnSelectAll);
        pnlAnalyze.Controls.Add(chkShowProfile);
        pnlAnalyze.Controls.Add(lblSummary);
        pnlAnalyze.Controls.Add(chkCenterSelection2);
        pnlAnalyze.Controls.Add(btnBack);
        pnlAnalyze.Controls.Add(btnReport);
        pnlAnalyze.Controls.Add(btnClose);
        pnlAnalyze.Location = new System.Drawing.Point(651, 12);
        pnlAnalyze.Name = "pnlAnalyze";
        pnlAnalyze.Size = new System.Drawing.Size(568, 355);
        pnlAnalyze.TabIndex = 108;
        // 
        // btnRefresh
        // 
        btnRefresh.Location = new System.Drawing.Point(238, 320);
        btnRefresh.Name = "btnRefresh";
        btnRefresh.Size = new System.Drawing.Size(75, 23);
        btnRefresh.TabIndex = 5;
        btnRefresh.Text = "Refresh";
        // 
        // grid
        // 
        grid.AlternateRowColorBackColor = System.Drawing.Color.Empty;
        grid.AlternateRows = true;
        grid.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
        grid.ForeColor = System.Drawing.Color.Red;
        grid.FullRowSelect = true;
        grid.GridLines = true;
        grid.HeaderHeight = 32;
        grid.HideSelection = false;
        grid.Location = new System.Drawing.Point(12, 49);
        grid.Name = "grid";
        grid.Size = new System.Drawing.Size(544, 265);
        grid.TabIndex = 3;
        grid.UseCompatibleStateImageBehavior = false;
        grid.View = View.Details;
        // 
        // btnSelectAll
        // 
        btnSelectAll.Location = new System.Drawing.Point(12, 320);
        btnSelectAll.Name = "btnSelectAll";
        btnSelectAll.Size = new System.Drawing.Size(75, 23);
        btnSelectAll.TabIndex = 4;
        btnSelectAll.Text = "Select all";
        // 
        // chkShowProfile
        // 
        chkShowProfile.ButtonProperties.BorderOffset = 2;
        chkShowProfile.Location = new System.Drawing.Point(428, 4);
        chkShowProfile.Name = "chkShowProfile";
        chkShowProfile.Size = new System.Drawing.Size(112, 19);
        chkShowProfile.TabIndex = 1;
        chkShowProfile.Text = "Show profile";
        // 
        // lblSummary
        // 
        lblSummary.AutoSize = true;
        lblSummary.Location = new System.Drawing.Point(9, 28);
        lblSummary.Name = "lblSummary";
        lblSummary.Size = new System.Drawing.Size(65, 13);
        lblSummary.TabIndex = 77;
        lblSummary.Text = "place holder";
        // 
        // chkCenterSelection2
        // 
        chkCenterSelection2.ButtonProperties.BorderOffset = 2;
        chkCenterSelection2.Location = new System.Drawing.Point(428, 24);
        chkCenterSelection2.Name = "chkCenterSelection2";
        chkCenterSelection2.Size = new System.Drawing.Size(112, 19);
        chkCenterSelection2.TabIndex = 2;
        chkCenterSelection2.Text = "Center selection";
        // 
        // btnBack
        // 
        btnBack.Location = new System.Drawing.Point(319, 320);
        btnBack.Name = "btnBack";
        btnBack.Size = new System.Drawing.Size(75, 23);
        btnBack.TabIndex = 6;
        btnBack.Text = "&Back";
        // 
        // btnReport
        // 
        btnReport.Location = new System.Drawing.Point(400, 320);
        btnReport.Name = "btnReport";
        btnReport.Size = new System.Drawing.Size(75, 23);
        btnReport.TabIndex = 7;
        btnReport.Text = "Report";
        // 
        // btnClose
        // 
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new System.Drawing.Point(481, 320);
        btnClose.Name = "btnClose";
        btnClose.Size = new System.Drawing.Size(75, 23);
        btnClose.TabIndex = 8;
        btnClose.Text = "&Close";
        // 
        // btnSaveSelection
        // 
        btnSaveSelection.Location = new System.Drawing.Point(12, 332);
        btnSaveSelection.Name = "btnSaveSelection";
        btnSaveSelection.Size = new System.Drawing.Size(118, 23);
        btnSaveSelection.TabIndex = 16;
        btnSaveSelection.Text = "Save selection";
        // 
        // btnShowSaved
        // 
        btnShowSaved.SetArrowWidth(14);
        btnShowSaved.ButtonProperties.ShowFocusRect = false;
        btnShowSaved.Location = new System.Drawing.Point(136, 332);
        btnShowSaved.Name = "btnShowSaved";
        btnShowSaved.Size = new System.Drawing.Size(18, 23);
        btnShowSaved.TabIndex = 17;
        // 
        // btnRevert
        // 
        btnRevert.Location = new System.Drawing.Point(400, 332);
        btnRevert.Name = "btnRevert";
        btnRevert.Size = new System.Drawing.Size(75, 23);
        btnRevert.TabIndex = 20;
        btnRevert.Text = "Revert";
        // 
        // FormSelectByLocation
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(1324, 412);
        Controls.Add(btnRevert);
        Controls.Add(btnShowSaved);
        Controls.Add(btnSaveSelection);
        Controls.Add(pnlAnalyze);
        Controls.Add(btnList);
        Controls.Add(cmbOutcome);
        Controls.Add(lblOutcome);
        Controls.Add(chkCenterSelection);
        Controls.Add(lblUnits);
        Controls.Add(txtDistance);
        Controls.Add(lblRelation);
        Controls.Add(chkCrosses);
        Controls.Add(chkWithin);
        Controls.Add(chkTouches);
        Controls.Add(chkEquals);
        Controls.Add(chkDisjoint);
        Controls.Add(chkContains);
        Controls.Add(chkIntersects);
        Controls.Add(chkSelectedOnly);
        Controls.Add(btnCancel);
        Controls.Add(btnSelect);
        Controls.Add(cmbDstLayer);
        Controls.Add(lblDstLayer);
        Controls.Add(cmbIntersectLayer);
        Controls.Add(lblIntersectLayer);
        Controls.Add(lblTitle);
        Controls.Add(lblNote);
        Name = "FormSelectByLocation";
        Text = "FormSelectByLocation";
        pnlAnalyze.ResumeLayout(false);
        pnlAnalyze.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Refresh reruns the whole preview with the current inputs.
    /// </summary>
    void btnRefresh_Click(object sender, EventArgs e)
    {
        this.ListResults();
    }

    private void btnRevert_Click(object sender, EventArgs e)
    {
        try
        {
            // Does nothing before the first run, when no snapshot exists.
            savedSelection?.Restore();
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
    }

    private void SaveSelection()
    {
        try
        {
            // The saved-selection menu is rebuilt only when a selection was saved.
            if (SelectionStore.SaveCurrentSelection())
            {
                SelectionStore.FillSavedSelectionMenu(btnShowSaved);
            }
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
    }

    void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    void btnClose_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void btnSaveSelection_Click(object sender,
        EventArgs e)
    {
        SaveSelection();
    }

    //
    private void cmbDstLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateRelationOptions();
    }

    private void cmbIntersectLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateRelationOptions();
    }

    /// <summary>
    /// Shared by all relation boxes: a disabled box is unchecked so a choice the user cannot see
    /// does not apply. Only chkWithin also updates the distance box.
    /// </summary>
    private void chkWithin_EnabledChanged(object sender, EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NCheckBox wCheckBox = sender as Nevron.UI.WinForm.Controls.NCheckBox;
        if (wCheckBox != null && !wCheckBox.Enabled)
        {
            wCheckBox.Checked = false;
        }

        if (sender == chkWithin) { UpdateDistanceEnabled(); }
    }

    /// <summary>
    /// The distance box and units label are usable only while Within is both enabled and checked.
    /// </summary>
    private void UpdateDistanceEnabled()
    {
        txtDistance.Enabled = lblUnits.Enabled = chkWithin.Enabled && chkWithin.Checked;
    }

    private void chkWithin_CheckedChanged(object sender, EventArgs e)
    {
        UpdateDistanceEnabled();
    }

    private void btnSelectAll_Click(object sender, EventArgs e)
    {
        shapeList.SelectAllItems();
    }

    private void btnReport_Click(object sender, EventArgs e)
    {
        // The report heading is built from the dialog title and a formMain value, followed by the
        // summary line.
        string report = AppHelpers.BuildCopyrightLine(this.Text, formMain.gclass1_0.string_124) +
            "\r\n" + lblSummary.Text;

        shapeList.ShowReport(report, this);
    }

    #endregion Methods
}
