/*
 * Hosts the snapping settings: a combo box picks a target vector layer or marker mode, a text box
 * sets an offset (buffer) distance, and a slider sets the pixel snap tolerance. Per-layer
 * SnapDrawing objects are cached by layer name. SelectSnapLayer makes one current and copies its
 * state into the controls under the isUpdating guard, so the change handlers don't write it back.
 * The editor's snap-point event is intercepted for shape snapping: it first scans shapes in a
 * square around the cursor, then falls back to a locate that also tries edges. Slider values and
 * map distances reach the main form through SetSnapMargin.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// UserControl shown inside an NPopup held in Tag; all snap state for the viewer passed to the
/// constructor flows through currentSnap.
/// </summary>
public class SnapControl : UserControl
{
    /// <summary>
    /// Composite format filled with the slider percent in RefreshSnapValue; loaded by
    /// ApplyLocalizedText.
    /// </summary>
    private string snapValueFormat;
    private string markerItemText;
    private FormMain formMain;
    private TGIS_ViewerWnd viewer;
    /// <summary>
    /// Distance in map units; UpdateSnapMarginFromDistance turns it into a pixel margin at the
    /// current view.
    /// </summary>
    private double snapDistance;
    /// <summary>
    /// True only while UpdateControlsFromSnap writes to the controls, so txtOffset_TextChanged and
    /// cmbLayers_SelectedIndexChanged skip copying the values back into currentSnap.
    /// </summary>
    private bool isUpdating;
    /// <summary>
    /// One SnapDrawing per layer name; the comparer is case-insensitive, so names differing only in
    /// case share an entry.
    /// </summary>
    private Dictionary<string, SnapDrawing> snapDrawings;
    /// <summary>
    /// Stays null until SelectSnapLayer is given a vector layer; every handler checks for null
    /// before using it.
    /// </summary>
    private SnapDrawing currentSnap;
    /// <summary>
    /// Used as a one-shot delay: the Tick handler stops it before doing any work.
    /// </summary>
    private Timer playTimer;
    private System.ComponentModel.IContainer components;
    private HighlightableButton btnCloseSnap;
    private CaptionTextBox txtOffset;
    private Label lblSnap;
    private Label lblSnapValue;
    private ClickJumpTrackBar sldSnap;
    private Label lblUnits;
    private Label lblOffset;
    private Label lblSnapToLayer;
    private ComboBoxWithDefaultText cmbLayers;
    internal int GetSliderValue()
    {
        return ControlExtensions.GetTrackBarPercent(this.sldSnap);
    }
    internal void SetSliderValue(int value)
    {
        ControlExtensions.SetTrackBarValue(this.sldSnap, value);
    }
    internal double GetSnapDistance()
    {
        return this.snapDistance;
    }
    /// <summary>
    /// The new distance only takes effect through UpdateSnapMarginFromDistance, which converts it
    /// at the current map view.
    /// </summary>
    internal void SetSnapDistance(double value)
    {
        this.snapDistance = value;
        this.formMain.MapPanel.ShowSnapLabel();
        this.UpdateSnapMarginFromDistance();
    }
    /// <summary>
    /// Order matters: the dictionary and controls must exist before the text, event and size setup.
    /// UpdateSize reads btnCloseSnap bounds, which InitializeComponent sets.
    /// </summary>
    public SnapControl(TGIS_ViewerWnd viewerWnd)
    {
        this.formMain = AppContext.MainForm;
        this.viewer = viewerWnd;
        this.snapDrawings = new Dictionary<string, SnapDrawing>(StringComparer.OrdinalIgnoreCase);
        this.InitializeComponent();
        this.ApplyLocalizedText();
        this.AttachEvents();
        this.UpdateSize();
        this.UpdateEnabledState();
    }
    private void UpdateSize()
    {
        // btnCloseSnap is the bottom-right control, so its bounds plus the margin give the
        // control's size.
        base.Size = new Size(this.btnCloseSnap.Bounds.Right + LayoutHelpers.FormMargin, this.btnCloseSnap.Bounds.Bottom + LayoutHelpers.FormMargin);
    }
    internal void ApplyLocalizedText()
    {
        this.lblSnapToLayer.Text = Localizer2.GetLocalizedString("10070") + AppConstants.ColonSeparator();
        this.lblOffset.Text = Localizer2.GetLocalizedString("8317") + AppConstants.ColonSeparator();
        this.lblSnap.Text = Localizer2.GetLocalizedString("1018");
        this.btnCloseSnap.Text = AppConstants.WarningDialogTitle;
        this.snapValueFormat = Localizer2.GetLocalizedString("1053");
        // Re-renders the value label with the newly loaded format and pushes the slider value to
        // the main form.
        this.SnapSlider_ValueChanged(null, null);
        this.markerItemText = Localizer2.GetLocalizedString("10071");
    }
    internal void ApplyTheme()
    {
        BackColor = NUIManager.Palette.Control;
        sldSnap.BackColor = Color.Transparent;
        NUIManager.ApplyPalette(this);
    }
    private void AttachEvents()
    {
        this.Load += new EventHandler(this.SnapControl_Load);
        // The trackbar is set up through ControlExtensions before its ValueChanged is hooked.
        ControlExtensions.InitializeTrackBar(this.sldSnap);
        this.sldSnap.TrackBarElement.ValueChanged += new EventHandler(this.SnapSlider_ValueChanged);
        this.btnCloseSnap.Click += new EventHandler(this.btnCloseSnap_Click);
        this.cmbLayers.SelectedIndexChanged += new EventHandler(this.cmbLayers_SelectedIndexChanged);
        this.txtOffset.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtOffset.TextChanged += new EventHandler(this.txtOffset_TextChanged);
        this.viewer.VisibleExtentChangeEvent += new EventHandler(this.Viewer_VisibleExtentChangeEvent);
        // The snap hook is attached only when the editor is a TGIS_Editor; otherwise shape
        // snapping from this control never runs.
        TGIS_Editor editor = this.viewer.Editor as TGIS_Editor;
        if (editor != null)
        {
            editor.SnapPointEvent += new TGIS_EditorSnapPointEvent(this.Editor_SnapPointEvent);
        }
        // With 500 ms and Stop in Tick, each Start yields exactly one refresh half a second later.
        this.playTimer = new Timer();
        this.playTimer.Interval = 500;
        this.playTimer.Tick += new EventHandler(this.playTimer_Tick);
    }
    /// <summary>
    /// Acts only for Shape snapping. It first realigns the editor's SnapLayer with the current
    /// SnapDrawing's ActiveSnapLayer. It tries the nearby-shape scan, then the locate fallback, and
    /// writes e.Proj only on a hit, keeping Z from e.Ptg. Exceptions are swallowed, so a failure
    /// leaves e.Proj as the editor set it.
    /// </summary>
    private void Editor_SnapPointEvent(object sender, TGIS_EditorSnapPointEventArgs e)
    {
        try
        {
            TGIS_Editor editor = this.viewer.Editor as TGIS_Editor;
            if (editor.SnapType == TGIS_EditorSnapType.Shape)
            {
                if (this.currentSnap != null && this.viewer.Editor.SnapLayer != this.currentSnap.ActiveSnapLayer)
                {
                    this.viewer.Editor.SnapLayer = this.currentSnap.ActiveSnapLayer;
                }
                // Excluding the shape being edited keeps a vertex from snapping to its own
                // geometry; -1 excludes nothing.
                long excludedUid;
                TGIS_Shape currentShape = editor.CurrentShape as TGIS_Shape;
                if (currentShape != null && currentShape.Layer == editor.SnapLayer)
                {
                    excludedUid = currentShape.Uid;
                }
                else
                {
                    excludedUid = -1L;
                }
                TGIS_Point point = new TGIS_Point(e.Ptg.X, e.Ptg.Y);
                bool snapped;
                point = this.SnapToNearbyShapes(point, excludedUid, out snapped);
                if (snapped)
                {
                    e.Proj = new TGIS_Point3D(point.X, point.Y, e.Ptg.Z);
                }
                else
                {
                    point = this.SnapToLocatedShape(point, excludedUid, out snapped);
                    if (snapped)
                    {
                        e.Proj = new TGIS_Point3D(point.X, point.Y, e.Ptg.Z);
                    }
                }
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// The margin is the editor's SnapMargin in twips, converted to pixels and divided by
    /// viewer.Zoom. For example, 10 pixels at zoom 2 gives 5, a query square from X-5 to X+5.
    /// bestDistance starts at the margin, so only snaps closer than the margin win, and each later
    /// shape must beat the best so far. The loop stops early on an exact hit at 0. When nothing
    /// wins, the input point comes back with snapped false.
    /// </summary>
    private TGIS_Point SnapToNearbyShapes(TGIS_Point point, long excludedUid, out bool snapped)
    {
        snapped = false;
        TGIS_Point snapPoint;
        TGIS_Point result = point;
        TGIS_LayerVector layer = this.viewer.Editor.SnapLayer as TGIS_LayerVector;
        if (layer != null)
        {
            double margin = this.viewer.TwipsToPixels(this.viewer.Editor.SnapMargin) / this.viewer.Zoom;
            TGIS_Extent extent = new TGIS_Extent(point.X - margin, point.Y - margin, point.X + margin, point.Y + margin);
            List<long> list = VectorLayerExtensions.GetShapeIdsInExtent(layer, extent);
            double distance;
            double bestDistance = margin;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != excludedUid)
                {
                    TGIS_Shape shape = layer.GetShape(list[i]).MakeEditable();
                    // distance is passed by ref, so it is reset to the current best before each
                    // shape.
                    distance = bestDistance;
                    snapPoint = shape.GetSnapPoint(point, bestDistance, ref distance);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        result = snapPoint;
                        snapped = true;
                        if (bestDistance == 0.0)
                        {
                            break;
                        }
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// LocateEx finds a shape within the margin, skipping excludedUid. The shape's own snap point
    /// is tried first, then the closest point on its edges, and each try must land under the
    /// margin. The returned point matters only when snapped is true; on a miss it may be the edge
    /// point rather than the input.
    /// </summary>
    private TGIS_Point SnapToLocatedShape(TGIS_Point point, long excludedUid, out bool snapped)
    {
        snapped = false;
        TGIS_Point result = point;
        TGIS_LayerVector layer = this.viewer.Editor.SnapLayer as TGIS_LayerVector;
        if (layer != null)
        {
            int part = 0;
            double margin = this.viewer.TwipsToPixels(this.viewer.Editor.SnapMargin) / this.viewer.Zoom;
            double distance = margin;
            TGIS_Point projected = default(TGIS_Point);
            TGIS_Shape shape = layer.LocateEx(point, margin, excludedUid, ref distance, ref part, ref projected);
            if (shape != null)
            {
                result = shape.GetSnapPoint(point, margin, ref distance);
                if (distance < margin)
                {
                    snapped = true;
                    return result;
                }
                result = ShapeExtensions.FindClosestPointOnEdges(shape, point, margin, ref distance);
                if (distance < margin)
                {
                    snapped = true;
                    return result;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// For callers outside the editor event: nothing is excluded, and the point is left unchanged
    /// unless snapping is active and a hit is found.
    /// </summary>
    internal void ApplySnapToPoint(ref TGIS_Point point)
    {
        if (this.currentSnap != null && this.currentSnap.IsSnapActive)
        {
            TGIS_Point snapPoint = this.SnapToLocatedShape(point, -1L, out bool snapped);
            if (snapped)
            {
                point = snapPoint;
            }
        }
    }
    private void playTimer_Tick(object sender, EventArgs e)
    {
        try
        {
            this.playTimer.Stop();
            if (this.currentSnap == null)
            {
                return;
            }
            this.currentSnap.RefreshMarkerMode();
        }
        catch
        {
        }
    }
    /// <summary>
    /// Runs only while ncommand_17 or ncommand_16 is checked, and it is skipped when ncommand_16 is
    /// checked and method_24 returns non-zero. Because a running timer is not restarted, the
    /// refresh fires 500 ms after the first extent change of a burst, not after the last one.
    /// </summary>
    private void Viewer_VisibleExtentChangeEvent(object sender, EventArgs e)
    {
        try
        {
            if (this.formMain.MapPanel.ncommand_17.Checked || this.formMain.MapPanel.ncommand_16.Checked)
            {
                if (this.formMain.MapPanel.ncommand_16.Checked && (int)this.formMain.MapPanel.method_24() != 0)
                {
                    return;
                }
                if (this.currentSnap != null && this.currentSnap.IsSnapActive && !this.playTimer.Enabled)
                {
                    this.playTimer.Start();
                }
            }
        }
        catch
        {
        }
    }
    private void txtOffset_TextChanged(object sender, EventArgs e)
    {
        if (this.isUpdating)
        {
            return;
        }
        if (this.currentSnap != null)
        {
            // Text that does not parse becomes an offset of zero.
            this.currentSnap.BufferDistance = AppHelpers.ParseDoubleOrZero(this.txtOffset.Text);
            this.currentSnap.ExecuteSnap();
        }
    }
    private void cmbLayers_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Runs before the isUpdating check so the enabled state follows programmatic selections
        // too.
        this.UpdateEnabledState();
        if (this.isUpdating)
        {
            return;
        }
        if (this.currentSnap != null)
        {
            // Item 0 is the caption entry and means no snap, and the last item is the marker
            // entry. With three layers the items are caption, L1, L2, L3, marker: index 4 selects
            // marker mode, and index 2 targets "L2".
            this.currentSnap.IsSnapActive = this.cmbLayers.SelectedIndex > 0;
            this.formMain.MapPanel.ncommand_79.Checked = this.currentSnap.IsSnapActive;
            if (this.cmbLayers.SelectedIndex == this.cmbLayers.Items.Count - 1)
            {
                this.currentSnap.IsMarkerMode = true;
                this.currentSnap.TargetLayerName = null;
            }
            else
            {
                this.currentSnap.IsMarkerMode = false;
                this.currentSnap.TargetLayerName = this.cmbLayers.Text;
            }
            this.currentSnap.ExecuteSnap();
            // Called again because the marker mode may have just changed.
            this.UpdateEnabledState();
        }
    }
    /// <summary>
    /// Marker mode disables both the offset group and the slider group.
    /// </summary>
    private void UpdateEnabledState()
    {
        bool markerMode = this.currentSnap != null && this.currentSnap.IsMarkerMode;
        this.lblOffset.Enabled = (this.txtOffset.Enabled = (this.lblUnits.Enabled = !markerMode));
        this.lblSnap.Enabled = (this.sldSnap.Enabled = (this.lblSnapValue.Enabled = !markerMode));
    }
    private void SnapControl_Load(object sender, EventArgs e)
    {
        // The negated editor SnapMargin is passed as the fallback for the registry read. The
        // stored value is divided by 5 for the slider, so 50 sets 10.
        int tolerance = -this.viewer.Editor.SnapMargin;
        tolerance = AppHelpers.ReadRegistryInt(null, "General", "Snap Tolerance", tolerance);
        ControlExtensions.SetTrackBarValue(this.sldSnap, tolerance / 5);
        this.SnapSlider_ValueChanged(null, null);
    }
    private void SnapSlider_ValueChanged(object sender, EventArgs e)
    {
        this.RefreshSnapValue();
    }
    /// <summary>
    /// The slider percent drives both the label and the main form's snap margin; the null check
    /// covers calls made before formMain is set.
    /// </summary>
    internal void RefreshSnapValue()
    {
        int value = ControlExtensions.GetTrackBarPercent(this.sldSnap);
        this.lblSnapValue.Text = string.Format(this.snapValueFormat, value);
        if (this.formMain != null)
        {
            this.formMain.SetSnapMargin(value);
        }
    }
    /// <summary>
    /// Measures snapDistance as a horizontal screen offset from the extent's minimum corner, then
    /// computes sqrt(2p²)/2 + 1 and truncates. Example: 20 pixels gives sqrt(800) = 28.28, then
    /// 14.14 + 1 = 15.14, so 15. The square root makes a negative offset positive.
    /// </summary>
    private void UpdateSnapMarginFromDistance()
    {
        TGIS_Extent visibleExtent = this.viewer.VisibleExtent;
        TGIS_Point mapPoint = new TGIS_Point(visibleExtent.XMin, visibleExtent.YMin);
        Point screenStart = this.viewer.MapToScreen(mapPoint);
        mapPoint = new TGIS_Point(mapPoint.X + this.GetSnapDistance(), mapPoint.Y);
        Point screenEnd = this.viewer.MapToScreen(mapPoint);
        double pixels = (double)(screenEnd.X - screenStart.X);
        pixels = Math.Sqrt(pixels * pixels + pixels * pixels);
        pixels = pixels / 2.0 + 1.0;
        int value = (int)pixels;
        if (this.formMain != null)
        {
            this.formMain.SetSnapMargin(value);
        }
    }
    private void btnCloseSnap_Click(object sender, EventArgs e)
    {
        this.ClosePopup();
    }
    /// <summary>
    /// Does nothing unless the control was placed in an NPopup stored in Tag.
    /// </summary>
    private void ClosePopup()
    {
        NPopup nPopup = this.Tag as NPopup;
        if (nPopup != null)
        {
            nPopup.Close();
        }
    }
    /// <summary>
    /// Writes the raw slider percent under General / Snap Tolerance.
    /// </summary>
    internal void SaveSnapTolerance()
    {
        AppHelpers.WriteRegistryInt(null, "General", "Snap Tolerance", ControlExtensions.GetTrackBarPercent(this.sldSnap));
    }
    /// <summary>
    /// If the current layer is not a vector layer, currentSnap keeps its previous value, but the
    /// list is still rebuilt.
    /// </summary>
    internal void ReloadLayers()
    {
        this.UpdateSize();
        this.FillLayerList();
        TGIS_LayerVector layer = this.formMain.GetCurrentLayer() as TGIS_LayerVector;
        if (layer != null)
        {
            this.SelectSnapLayer(layer);
        }
    }
    /// <summary>
    /// A null layer makes currentSnap null, and UpdateControlsFromSnap then changes nothing.
    /// </summary>
    internal void SelectSnapLayer(TGIS_LayerVector layer)
    {
        this.currentSnap = this.GetOrCreateSnapDrawing(layer);
        this.UpdateControlsFromSnap();
        this.lblUnits.Text = this.formMain.GetUnitsForCs(this.formMain.tgis_ViewerWnd_0.CS);
    }
    private void UpdateControlsFromSnap()
    {
        try
        {
            // try/finally guarantees the guard is cleared even if ExecuteSnap throws.
            this.isUpdating = true;
            if (this.currentSnap != null)
            {
                if (this.currentSnap.IsMarkerMode)
                {
                    this.cmbLayers.SelectedIndex = this.cmbLayers.Items.Count - 1;
                }
                else
                {
                    int index = 0;
                    // Matching uses exact, case-sensitive item text; with no match the selection
                    // is left alone and the check below falls back to index 0.
                    while (index < this.cmbLayers.Items.Count && !(this.cmbLayers.Items[index].Text == this.currentSnap.TargetLayerName))
                    {
                        index++;
                    }
                    if (index < this.cmbLayers.Items.Count)
                    {
                        this.cmbLayers.SelectedIndex = index;
                    }
                }
                if (this.cmbLayers.SelectedIndex < 0)
                {
                    this.cmbLayers.SelectedIndex = 0;
                }
                this.UpdateEnabledState();
                // ToString uses the current culture, matching how the offset box is displayed.
                this.txtOffset.Text = this.currentSnap.BufferDistance.ToString();
                this.formMain.MapPanel.ncommand_79.Checked = this.currentSnap.IsSnapActive;
                this.currentSnap.ExecuteSnap();
            }
        }
        finally
        {
            this.isUpdating = false;
        }
    }
    /// <summary>
    /// Returns null for a null layer; otherwise it returns the cached drawing or creates and caches
    /// a new one, so repeated selections of a layer reuse its settings.
    /// </summary>
    private SnapDrawing GetOrCreateSnapDrawing(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return null;
        }
        SnapDrawing result;
        if (this.snapDrawings.ContainsKey(layer.Name))
        {
            this.snapDrawings.TryGetValue(layer.Name, out result);
        }
        else
        {
            result = new SnapDrawing(layer, this);
            this.snapDrawings.Add(layer.Name, result);
        }
        return result;
    }
    /// <summary>
    /// Layout is caption, a separator item holding the first layer name, plain names for the rest,
    /// then a separator item with the marker text. The marker entry is therefore always last, which
    /// the selection handlers rely on.
    /// </summary>
    private void FillLayerList()
    {
        this.cmbLayers.Items.Clear();
        this.cmbLayers.Items.Add(FormMain.InfoCaption());
        List<string> names = this.GetVectorLayerNames();
        if (names.Count > 0)
        {
            SeparatorListItem item = new SeparatorListItem(false);
            item.Text = names[0];
            this.cmbLayers.Items.Add(item);
            for (int i = 1; i < names.Count; i++)
            {
                this.cmbLayers.Items.Add(names[i]);
            }
        }
        SeparatorListItem item2 = new SeparatorListItem(false);
        item2.Text = this.markerItemText;
        this.cmbLayers.Items.Add(item2);
        this.UpdateDropDownItems();
    }
    /// <summary>
    /// Keeps only vector layers among the active layers, in the order LayerUtils returns them.
    /// </summary>
    private List<string> GetVectorLayerNames()
    {
        List<string> names = new List<string>();
        List<TGIS_Layer> layers = LayerUtils.GetActiveLayers(this.viewer);
        for (int i = 0; i < layers.Count; i++)
        {
            TGIS_LayerVector layer = layers[i] as TGIS_LayerVector;
            if (layer != null)
            {
                names.Add(layer.Name);
            }
        }
        return names;
    }
    private void UpdateDropDownItems()
    {
        Point comboScreen = this.cmbLayers.PointToScreen(this.cmbLayers.Location);
        Point viewerScreen = this.viewer.PointToScreen(this.viewer.Location);
        Rectangle workingArea = Screen.GetWorkingArea(comboScreen);
        // Counts how many item heights fit on screen below the combo box, with at least 8.
        // Example: a working height of 1040, combo Y 300, viewer Y 100 and height 21 give 619 / 21
        // = 29.
        int itemCount = (workingArea.Height - comboScreen.Y - viewerScreen.Y - this.cmbLayers.Height) / this.cmbLayers.Height;
        itemCount = Math.Max(itemCount, 8);
        this.cmbLayers.DropDownItems = itemCount;
    }
    /// <summary>
    /// Resets the editor's snap layer and type; the temp layer is removed and the map repainted
    /// only when one exists.
    /// </summary>
    internal void ClearSnapSettings()
    {
        this.viewer.Editor.SnapLayer = null;
        this.viewer.Editor.SnapType = TGIS_EditorSnapType.None;
        if (this.currentSnap != null && this.currentSnap.HasTempLayer)
        {
            this.currentSnap.RemoveTempLayer();
            ViewerExtensions.InvalidateMapSafe(this.viewer);
        }
    }
    internal void HandleShapeEdited(TGIS_Shape shape)
    {
        if (this.currentSnap != null && this.currentSnap.IsSnapActive)
        {
            // Plain layer snaps take only shapes from the layer named TargetLayerName (a
            // case-sensitive compare); shared or target-layer snaps take every edited shape.
            if (!this.currentSnap.IsSharedSnap && !this.currentSnap.UsesTargetLayer)
            {
                if (this.currentSnap.TargetLayerName == shape.Layer.Name)
                {
                    this.currentSnap.AddTempShape(shape);
                }
            }
            else
            {
                this.currentSnap.AddTempShape(shape);
            }
        }
    }
    internal void HandleShapeRemoved(TGIS_Shape shape)
    {
        if (this.currentSnap != null && this.currentSnap.IsSnapActive)
        {
            this.currentSnap.RemoveMatchingShape(shape);
        }
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Designer layout. The texts set here are overwritten: most labels and the button by
    /// ApplyLocalizedText, lblSnapValue by RefreshSnapValue, and lblUnits by SelectSnapLayer.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnCloseSnap = new HighlightableButton();
        this.txtOffset = new CaptionTextBox();
        this.lblSnap = new Label();
        this.lblSnapValue = new Label();
        this.sldSnap = new ClickJumpTrackBar();
        this.lblUnits = new Label();
        this.lblOffset = new Label();
        this.lblSnapToLayer = new Label();
        this.cmbLayers = new ComboBoxWithDefaultText();
        ((System.ComponentModel.ISupportInitialize)this.sldSnap).BeginInit();
        base.SuspendLayout();
        this.btnCloseSnap.Location = new Point(239, 123);
        this.btnCloseSnap.Name = "btnCloseSnap";
        this.btnCloseSnap.Size = new Size(75, 23);
        this.btnCloseSnap.TabIndex = 9;
        this.btnCloseSnap.Text = "Close";
        this.txtOffset.Caption = null;
        this.txtOffset.SetPasteFilterEnabled(false);
        this.txtOffset.Location = new Point(137, 47);
        this.txtOffset.Name = "txtOffset";
        this.txtOffset.Size = new Size(48, 21);
        this.txtOffset.TabIndex = 2;
        this.lblSnap.AutoSize = true;
        this.lblSnap.Location = new System.Drawing.Point(12, 82);
        this.lblSnap.Name = "lblSnap";
        this.lblSnap.Size = new Size(30, 13);
        this.lblSnap.TabIndex = 4;
        this.lblSnap.Text = "snap";
        this.lblSnapValue.AutoSize = true;
        this.lblSnapValue.Location = new System.Drawing.Point(241, 82);
        this.lblSnapValue.Name = "lblSnapValue";
        this.lblSnapValue.Size = new Size(33, 13);
        this.lblSnapValue.TabIndex = 5;
        this.lblSnapValue.Text = "pixels";
        this.sldSnap.Location = new System.Drawing.Point(125, 74);
        this.sldSnap.Name = "sldSnap";
        this.sldSnap.Size = new Size(110, 38);
        this.sldSnap.TabIndex = 3;
        this.sldSnap.Text = "tTrackBar1";
        this.lblUnits.AutoSize = true;
        this.lblUnits.Location = new Point(191, 50);
        this.lblUnits.Name = "lblUnits";
        this.lblUnits.Size = new System.Drawing.Size(15, 13);
        this.lblUnits.TabIndex = 6;
        this.lblUnits.Text = "m";
        this.lblOffset.AutoSize = true;
        this.lblOffset.Location = new System.Drawing.Point(12, 50);
        this.lblOffset.Name = "lblOffset";
        this.lblOffset.Size = new System.Drawing.Size(33, 13);
        this.lblOffset.TabIndex = 7;
        this.lblOffset.Text = "offset";
        this.lblSnapToLayer.AutoSize = true;
        this.lblSnapToLayer.Location = new System.Drawing.Point(12, 18);
        this.lblSnapToLayer.Name = "lblSnapToLayer";
        this.lblSnapToLayer.Size = new Size(69, 13);
        this.lblSnapToLayer.TabIndex = 8;
        this.lblSnapToLayer.Text = "Snap to layer";
        this.cmbLayers.DefaultText = null;
        this.cmbLayers.ListProperties.CheckBoxDataMember = "";
        this.cmbLayers.ListProperties.DataSource = null;
        this.cmbLayers.ListProperties.DisplayMember = "";
        this.cmbLayers.Location = new Point(137, 15);
        this.cmbLayers.Name = "cmbLayers";
        this.cmbLayers.Size = new Size(177, 21);
        this.cmbLayers.TabIndex = 1;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.cmbLayers);
        base.Controls.Add(this.lblSnapToLayer);
        base.Controls.Add(this.lblOffset);
        base.Controls.Add(this.lblUnits);
        base.Controls.Add(this.sldSnap);
        base.Controls.Add(this.lblSnap);
        base.Controls.Add(this.lblSnapValue);
        base.Controls.Add(this.txtOffset);
        base.Controls.Add(this.btnCloseSnap);
        this.Name = "SnapControl";
        base.Size = new Size(341, 188);
        ((System.ComponentModel.ISupportInitialize)this.sldSnap).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
