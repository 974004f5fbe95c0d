/*
 * Lets the user pick parts of the single selected multi-part shape in the main form's current
 * vector layer, then either delete them from the shape or split them off as new shapes. On Shown,
 * the shape's parts (or its rings, when holes are kept) are copied into a preview layer on the
 * local map, one grid row per part, with the row index matching partPoints or rings and the row
 * Tag holding the preview shape's uid. Selection made through the grid, Ctrl+A or map clicks is
 * mirrored between grid and map. The suppressEvents flag is shared by every handler so bulk grid
 * changes do not re-enter grid_SelectionChanged or the check box handler. Delete and separate both
 * rewrite the source shape's geometry and, on the first layer or a subcatchment layer, scale its
 * Area attribute by the change in geometric area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TatukGIS.NDK;
using System.Windows.Forms;

public partial class FormEditParts : HelpAwareForm
{
    /// <summary>
    /// Layer holding the edited shape; the preview layer is given the same name, so
    /// GIS.Get(sourceLayer.Name) resolves to the preview layer in the local map.
    /// </summary>
    private TGIS_LayerVector sourceLayer;
    /// <summary>
    /// Uid of the edited shape, used to fetch it again from sourceLayer when parts are removed or
    /// separated.
    /// </summary>
    private long shapeUid;
    private FormMain formMain;
    /// <summary>
    /// One point list per shape part; index i pairs with grid row i in simple mode.
    /// </summary>
    private List<TGIS_Point>[] partPoints;
    /// <summary>
    /// While true, grid_SelectionChanged and chkKeepHoles_CheckedChanged return at once; handlers
    /// set it around bulk grid or check box changes and clear it in finally.
    /// </summary>
    private bool suppressEvents;
    private TGIS_Shape sourceShape;
    /// <summary>
    /// Ring structure of a polygon with holes; index i pairs with grid row i when KeepHoles is on.
    /// </summary>
    private List<PolygonRing> rings;
    private bool hasHoles;
    private TGIS_LayerVector previewLayer;

    /// <summary>
    /// Ring mode needs both conditions, and the box is only shown when the shape has holes and more
    /// than one ring, so an unchecked or hidden box falls back to plain parts.
    /// </summary>
    private bool KeepHoles { get { return chkKeepHoles.Checked && chkKeepHoles.Visible; } }

    public FormEditParts(FormMain formMain)
    {
        this.formMain = formMain;
        this.Owner = formMain;
        this.HelpTopic = 156;

        this.InitializeComponent();
        this.lblList.Text = Localizer2.GetLocalizedString("2077");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.btnDelete.Text = Localizer2.GetLocalizedString("4");
        this.btnSeparate.Text = Localizer2.GetLocalizedString("4");
        this.Shown += new EventHandler(this.FormEditParts_Shown);
        this.Text = FormMain.ActiveLayerName;
        this.chkKeepHoles.Text = Localizer2.GetLocalizedString("10913");
        FormMain.ApplyButtonTheme(this);
        this.KeyPreview = true;
        this.KeyDown += new KeyEventHandler(this.FormEditParts_KeyDown);

        ViewerExtensions.ApplyMapRenderer(this.GIS);
    }

    /// <summary>
    /// Ctrl+A selects every row with events suppressed, then clears the flag and calls the
    /// selection handler once so the map and buttons update a single time rather than per row.
    /// </summary>
    private void FormEditParts_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            suppressEvents = true;
            if (e.Modifiers == ( Keys.Control ) && e.KeyCode == Keys.A)
            {
                for (int x = 0; x < this.grid.Rows.Count; x++)
                {
                    this.grid.Rows[x].Selected = true;
                }

                suppressEvents = false;
                this.grid_SelectionChanged(null, null);
            }


        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
        finally
        {
            // The flag is set for every key press, so it is cleared here on all paths, including
            // keys other than Ctrl+A.
            suppressEvents = false;
        }
    }

    private void FormEditParts_Load(object sender, EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        this.grid.SelectionChanged += new EventHandler(this.grid_SelectionChanged);
        this.GIS.MouseClick += new MouseEventHandler(this.GIS_MouseClick);
        this.GIS.MouseWheel += GIS_MouseWheel;
        this.btnSeparate.Click += new EventHandler(this.btnSeparate_Click);
        AppHelpers.ResizeCheckBoxToText(this.chkKeepHoles);
        this.chkKeepHoles.CheckedChanged += new EventHandler(chkKeepHoles_CheckedChanged);
    }

    /// <summary>
    /// Toggling the box rebuilds preview and grid in the other mode; ignored while Shown sets the
    /// box programmatically.
    /// </summary>
    private void chkKeepHoles_CheckedChanged(object sender, EventArgs e)
    {
        if (suppressEvents) { return; }
        this.RefreshParts();
    }

    private void GIS_MouseWheel(object sender, MouseEventArgs e)
    {
        try
        {
            // Wheel turns while the middle button is held are ignored.
            if (Control.MouseButtons == MouseButtons.Middle) { return; }
            if (this.GIS.IsEmpty) { return; }

            // The main form's setting is mapped to a zoom step: zooming in, 1 gives 1.01 and 100
            // gives 2.0; zooming out, 1 gives 0.99 and 100 gives 0.5, so a higher setting zooms
            // harder in both directions.
            double zooming_factor = this.formMain.int_17;
            if (e.Delta > 0) // ZoomIn
            {
                zooming_factor = ((zooming_factor - 1) * 0.99 / (100 - 1)) + 1.01;
            }
            else // ZoomOut
            {
                zooming_factor = ((100 - zooming_factor) * 0.49 / (100 - 1)) + 0.5;
            }

            System.Drawing.Point pt = new System.Drawing.Point(e.X, e.Y);
            // Zooms around the cursor position so the point under the mouse stays in place.
            this.GIS.ZoomBy(zooming_factor, pt.X, pt.Y);
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
    }

    /// <summary>
    /// Runs after the form is visible and closes it when there is no vector layer, not exactly one
    /// selected shape, or fewer than two parts. The flag stops the check box assignments below from
    /// triggering RefreshParts early; it is called explicitly once the grid has its columns.
    /// </summary>
    private void FormEditParts_Shown(object sender, EventArgs e)
    {
        try
        {
            suppressEvents = true;
            // Paints the form before the possibly slow shape loading.
            Refresh();

            this.sourceLayer = this.formMain.GetCurrentVectorLayer(); // Get the layer to edit form the main form.
            if (this.sourceLayer is null) { this.Close(); return; }
            if (!AppHelpers.TryGetSingleSelectedShape(sourceLayer, out TGIS_Shape selectedShape)) { this.Close(); return; }
            int parts = selectedShape.GetNumParts();

            if (selectedShape is object && parts >= 2)
            {
                sourceShape = selectedShape;
                shapeUid = selectedShape.Uid;
                partPoints = AppHelpers.GetShapeParts(selectedShape); //Create regular list of lists from shapefile part
                rings = PolygonEditor.BuildRings(selectedShape,out hasHoles);
                // Keeping holes only matters when the polygon has holes and more than one ring;
                // otherwise the box is hidden and unchecked, which forces simple mode.
                if (hasHoles && (rings.Count > 1))
                {
                    chkKeepHoles.Visible = true;
                    chkKeepHoles.Checked = true;
                }
                else
                {
                    chkKeepHoles.Visible = false;
                    chkKeepHoles.Checked = false;
                }
                // Columns must exist before RefreshParts fills Cells[0] and, with holes, Cells[1].
                this.SetupGrid();
                this.RefreshParts();
            }
            else
            {
                this.Close();
            }
        }
        catch(Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
        finally
        {
            suppressEvents = false;
        }
    }

    /// <summary> Shows all the parts of the selected feature in the grid and the preview map.
    /// </summary>
    private void RefreshParts()
    {
        try
        {
            suppressEvents = true;

            // The preview layer is recreated on every refresh, so switching modes does not leave
            // the previous mode's shapes on the map.
            this.CreatePreviewLayer();

            // Rows are cleared so new row indexes start at 0 and line up with partPoints or rings.
            this.grid.Rows.Clear();

            if (KeepHoles) { this.FillRingParts(); }
            else { this.FillSimpleParts(); }


            // The preview takes the main viewer's coordinate system, then fits the full extent and
            // zooms out by 20% to leave a margin round the parts.
            this.GIS.CS = this.formMain.tgis_ViewerWnd_0.CS;
            this.GIS.RecalcExtent();
            ViewerExtensions.InvalidateMapSafe(this.GIS);
            this.GIS.FullExtent();
            this.GIS.Zoom *= 0.8;

        }
        catch (Exception ex)
        { AppHelpers.ShowErrorDialog(ex, null); }
        finally
        {
            suppressEvents = false;
            // Called once the flag is cleared so the buttons and note label reflect the rebuilt
            // grid's selection.
            this.grid_SelectionChanged(null, null);
        }


    }





    /// <summary>
    /// Adds one preview polygon per ring, reusing a single polygon object that each ring overwrites
    /// before AddShape, and styles the shape AddShape returns. Colors are seeded by index, so a row
    /// keeps its color across refreshes.
    /// </summary>
    private void FillRingParts()
    {
        Color color;
        DataGridViewCellStyle rowStyle;
        TGIS_Shape newPart;

        TGIS_Shape ringShape = new TGIS_ShapePolygon();
        for (int i = 0; i < this.rings.Count; i++)
        {
            this.rings[i].WriteTo(ringShape, false);
            newPart = this.previewLayer.AddShape(ringShape);
            newPart = newPart.MakeEditable();
            color = AppHelpers.RandomColorFromSeed(i);
            (newPart.Params.Area).Color = ConversionExtensions.ToTatukColor(color);
            // Map labels show the uid, the same value as the grid's first column, so a label can
            // be matched to its row.
            newPart.Params.Labels.Field = "GIS_UID";
            newPart.Params.Labels.Allocator = false;


            this.grid.Rows.Add();
            this.grid.Rows[i].Cells[0].Value = newPart.Uid;
            // The Tag is what grid_SelectionChanged and GIS_MouseClick use to link a row to its
            // preview shape.
            this.grid.Rows[i].Tag = newPart.Uid;
            rowStyle = grid.DefaultCellStyle.Clone();
            rowStyle.BackColor = color;
            this.grid.Rows[i].Cells[0].Style = rowStyle;

            // The Status column exists only when SetupGrid saw holes, so Cells[1] is written under
            // the same condition.
            if (this.hasHoles)
            {
                if (ShapeExtensions.IsPartOutside(this.sourceShape, i))
                {
                    this.grid.Rows[i].Cells[1].Value = "hole";
                }
                else
                {
                    this.grid.Rows[i].Cells[1].Value = "part";
                }
            }

        }
    }



    /// <summary>
    /// Builds one single-part preview shape per entry in partPoints, styling it by the source shape
    /// type: polygons get an area color, arcs a colored line of width 80, anything else a colored
    /// marker of size 120.
    /// </summary>
    private void FillSimpleParts()
    {


        for (int i = 0; i < this.partPoints.Length; i++)
        {
            TGIS_Shape newPart = this.previewLayer.CreateShape(this.sourceShape.ShapeType);
            // Reset clears any geometry the new shape was created with, so it holds only this
            // part's points.
            newPart.Reset();
            newPart.Lock(TGIS_Lock.Projection);
            newPart.AddPart();
            for (int j = 0; j < this.partPoints[i].Count; j++)
            {
                newPart.AddPoint(this.partPoints[i][j]);
            }
            newPart.Unlock();
            newPart = newPart.MakeEditable();
            Color color = AppHelpers.RandomColorFromSeed(i);
            if (sourceShape.ShapeType == TGIS_ShapeType.Polygon)
            {
                (newPart.Params.Area).Color = ConversionExtensions.ToTatukColor(color);
            }
            else if (sourceShape.ShapeType == TGIS_ShapeType.Arc)
            {
                (newPart.Params.Line).Color = ConversionExtensions.ToTatukColor(color);
                newPart.Params.Line.Width = 80;
            }
            else
            {
                (newPart.Params.Marker).Color = ConversionExtensions.ToTatukColor(color);
                newPart.Params.Marker.Size = 120;
            }
            newPart.Params.Labels.Field = "GIS_UID";
            newPart.Params.Labels.Allocator = false;


            this.grid.Rows.Add();
            this.grid.Rows[i].Cells[0].Value = newPart.Uid;
            this.grid.Rows[i].Tag = newPart.Uid;
            DataGridViewCellStyle rowStyle = grid.DefaultCellStyle.Clone();
            rowStyle.BackColor = color;
            this.grid.Rows[i].Cells[0].Style = rowStyle;

            if (this.hasHoles)
            {
                if (ShapeExtensions.IsPartOutside(this.sourceShape, i))
                {
                    this.grid.Rows[i].Cells[1].Value = "hole";
                }
                else
                {
                    this.grid.Rows[i].Cells[1].Value = "part";
                }
            }

        }
    }

    /// <summary>
    /// Clears the local map, adds a fresh vector layer named after the source layer and keeps the
    /// instance fetched back from the map by that name.
    /// </summary>
    private void CreatePreviewLayer()
    {
        TGIS_LayerVector layer = new TGIS_LayerVector();
        layer.IgnoreShapeParams = false;
        layer.Name = this.sourceLayer.Name;
        layer.DefaultShapeType = this.sourceShape.ShapeType;
        this.GIS.Close();
        this.formMain.AddLayerMarshalled(this.GIS, layer, false);
        layer = (TGIS_LayerVector)this.GIS.Get(layer.Name);
        // Full-row selection is needed because the delete and separate buttons count
        // grid.SelectedRows, which holds only fully selected rows.
        this.grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        layer.UseRTree = false;
        // Uses the source shape layer's coordinate system so preview coordinates match the source
        // points.
        layer.CS = sourceShape.Layer.CS;
        this.previewLayer = layer;
    }

    private void SetupGrid()
    {

        this.grid.Columns.Add("Uid", "Uid");
        this.grid.ReadOnly = true;
        // Uid column fills the gap between grid and map less 6 px: 137 - 15 - 6 = 116 at the
        // designer positions.
        this.grid.Columns[0].Width = this.GIS.Location.X - this.grid.Location.X - 6;


        if (hasHoles)
        {
            this.grid.Columns.Add("Status", "Status");
            // With a Status column the Uid column shrinks to a third, e.g. 116 / 3 = 38 with
            // integer division.
            this.grid.Columns[0].Width /= 3;
        }

        AppHelpers.ApplyGridStyle(this.grid, false, 23, false);
        this.grid.ScrollBars = ScrollBars.Vertical;

    }

    /// <summary>
    /// Mirrors the grid selection onto the preview layer: deselects all shapes, selects each
    /// selected row's shape by its Tag uid, counts them and updates the buttons and label. The
    /// viewer lock is released in finally even when an error is shown.
    /// </summary>
    private void grid_SelectionChanged(object sender, EventArgs e)
    {
        if (this.suppressEvents) { return; }

        int selectedCount = 0;
        ViewerLock viewerLock = new ViewerLock(this.GIS);
        try
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)this.GIS.Get(this.sourceLayer.Name);
            layer.DeselectAll();
            for (int i = 0; i < this.grid.Rows.Count; i++)
            {
                if (this.grid.Rows[i].Selected)
                {
                    long uid = (long)this.grid.Rows[i].Tag;
                    VectorLayerExtensions.SelectShapeByUid(layer, uid);
                    selectedCount++;
                }
            }
            this.UpdateSelectionInfo(selectedCount);
            ViewerExtensions.InvalidateMapSafe(this.GIS);
            this.ActiveControl = this.GIS;
        }
        catch(Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
        finally
        {
            viewerLock.ReleaseLock();
        }
    }

    /// <summary>
    /// Enables both action buttons only when at least one part is selected and sets their texts,
    /// using the count in the text when more than one is selected. A button is widened only when
    /// the measured text plus 18 px exceeds its width by more than 18 px; it is then placed 6 px
    /// left of its right neighbour.
    /// </summary>
    private void UpdateSelectionInfo(int selectedCount)
    {
        this.btnSeparate.Enabled = this.btnDelete.Enabled = selectedCount > 0;
        this.lblNotes.Text = string.Format(Localizer2.GetLocalizedString("2078"), selectedCount, this.grid.Rows.Count);
        string text;
        if (selectedCount > 1)
        {
            text = string.Format(Localizer2.GetLocalizedString("2079"), selectedCount);
        }
        else
        {
            text = Localizer2.GetLocalizedString("2080");
        }
        int width = AppHelpers.MeasureTextWidth(text, this.btnSeparate.Font) + 18;
        this.btnSeparate.Text = text;
        // Example: width 75 and measured text 80 give 98; 98 - 75 = 23 > 18, so the button becomes
        // 98 wide at X = 703 - 6 - 98 = 599 and Delete moves to 599 - 6 - 75 = 518.
        if (width - this.btnSeparate.Width > 18)
        {
            this.btnSeparate.Width = width;
            this.btnSeparate.Location = new System.Drawing.Point(this.btnCancel.Location.X - 6 - this.btnSeparate.Width, this.btnSeparate.Location.Y);
            this.btnDelete.Location = new System.Drawing.Point(this.btnSeparate.Location.X - 6 - this.btnDelete.Width, this.btnDelete.Location.Y);
        }
        if (selectedCount > 1)
        {
            text = string.Format(Localizer2.GetLocalizedString("2081"), selectedCount);
        }
        else
        {
            text = Localizer2.GetLocalizedString("2082");
        }
        width = AppHelpers.MeasureTextWidth(text, this.btnSeparate.Font) + 18;
        this.btnDelete.Text = text;
        if (width - this.btnDelete.Width > 18)
        {
            this.btnDelete.Width = width;
            this.btnDelete.Location = new System.Drawing.Point(this.btnSeparate.Location.X - 6 - this.btnDelete.Width, this.btnDelete.Location.Y);
        }
    }

    /// <summary>
    /// Without Ctrl a click replaces the selection; with Ctrl it toggles the clicked part and keeps
    /// the rest. The flag stops the grid row changes here from re-entering grid_SelectionChanged,
    /// which would otherwise reselect the map from the grid.
    /// </summary>
    private void GIS_MouseClick(object sender, MouseEventArgs e)
    {
        try
        {
            int selectedCount = 0;
            suppressEvents = true;
            this.ActiveControl = this.GIS;
            TGIS_LayerVector layer = (TGIS_LayerVector)this.GIS.Get(this.sourceLayer.Name);

            if (Control.ModifierKeys != Keys.Control)
            {
                layer.DeselectAll();
                this.grid.ClearSelection();
            }

            TGIS_Point clickPoint = this.GIS.ScreenToMap(new System.Drawing.Point(e.X, e.Y));
            TGIS_Shape clickedShape = layer.Locate(clickPoint, (5.0 / this.GIS.Zoom)); // find closest part withing 5 pixels


            if (clickedShape is object)
            {
                clickedShape = clickedShape.MakeEditable();
                // Toggling lets a Ctrl+click on a selected part deselect it; the matching row
                // follows the shape's new state.
                clickedShape.IsSelected = !clickedShape.IsSelected;
                selectedCount++;
                for (int y = 0; y < this.grid.Rows.Count; y++)
                {
                    if ((long)this.grid.Rows[y].Tag == clickedShape.Uid)
                    {
                        this.grid.Rows[y].Selected = clickedShape.IsSelected;
                        break;
                    }
                }
            }

            // With Ctrl the click only counted the toggled part, so the count is recomputed from
            // all selected rows.
            if (Control.ModifierKeys == Keys.Control)
            {
                int separateParts = 0;
                for (int y = 0; y < grid.Rows.Count; y++)
                {
                    if (this.grid.Rows[y].Selected)
                    {
                        separateParts++;
                    }
                }
                selectedCount = separateParts;

            }

            UpdateSelectionInfo(selectedCount);

        }

        catch (Exception ex)
        { AppHelpers.ShowErrorDialog(ex, null); }
        finally
        {
            suppressEvents = false;
        }

    }

    /// <summary>
    /// Deletes the selected parts or rings from the source shape, or the whole shape when all are
    /// selected, then refreshes the main form and closes the dialog.
    /// </summary>
    private void btnDelete_Click(object sender, EventArgs e)
    {
        if (this.grid.SelectedRows.Count == 0) { return; }
        this.Enabled = false;

        try
        {

            if (KeepHoles)
            {
                this.RemoveSelectedRings(true);
            }
            else
            {
                this.RemoveSelectedParts(true);
            }
            // The preview is closed and the form with it: the grid's selection changes while it
            // is disposed find no preview layer.
            suppressEvents = true;
            this.GIS.Close();
            this.GIS.Interrupt();
            this.formMain.RefreshViewer();
            this.formMain.RefreshAttributesAsync();
            this.Enabled = true;
            this.Close();

        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }

    }

    /// <summary>
    /// Locks the main viewer while shapes are rewritten and added; on failure the form is
    /// re-enabled and the error shown, and the lock is released either way.
    /// </summary>
    private void btnSeparate_Click(object sender, EventArgs e)
    {
        if (this.grid.SelectedRows.Count == 0) { return; }
        this.Enabled = false;
        ViewerLock viewerLock = new ViewerLock(this.formMain.tgis_ViewerWnd_0);


        try
        {
            this.SeparateSelectedParts();
            this.formMain.RefreshViewer();
            this.formMain.RefreshAttributesAsync();
            this.Enabled = true;
            this.Close();
        }
        catch(Exception ex)
        {
            this.Enabled = true;
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            viewerLock.ReleaseLock();
        }

    }


    /// <summary>
    /// Removes the selected parts from the original shape, then adds each one to the source layer
    /// as a new shape. Each new shape gets the original's attributes and is selected; on the first
    /// layer or a subcatchment layer it also gets a fresh Name, is registered with the main form
    /// and receives a share of the original Area attribute.
    /// </summary>
    private void SeparateSelectedParts()
    {
        bool isPrimaryLayer = this.formMain.GetLayerNameIndex(this.sourceLayer.Name) == 0;
        bool isSecondaryLayer = this.formMain.GetRunoffSettings().IsSubcatchmentLayer(this.sourceLayer);
        TGIS_Shape originalShape = this.sourceLayer.GetShape(this.shapeUid);
        if (originalShape == null) { return; }
        originalShape = originalShape.MakeEditable();
        double originalAreaValue;
        // Area attributes are only maintained on these two kinds of layer; elsewhere the value
        // stays 0 and is not used.
        if (isPrimaryLayer | isSecondaryLayer)
        {
            originalAreaValue = AppHelpers.ToDoubleOrZero(originalShape.GetField("Area"));
        }
        else
        {
            originalAreaValue = 0.0;
        }
        // Measured before removal changes the shape, so it is the whole original area that the
        // shares are divided by.
        double originalArea = AppHelpers.GetShapeArea(originalShape, out bool _);
        List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(this.sourceLayer, "Area");
        if (this.KeepHoles)
        {
            this.RemoveSelectedRings(false);
            this.AddSelectedRings(delegate (TGIS_Shape newShape)
            {
                VectorLayerExtensions.CopyShapeAttributes(this.sourceLayer, originalShape, newShape);
                ShapeExtensions.Select(newShape);
                if (isPrimaryLayer | isSecondaryLayer)
                {
                    string currentParcelName;
                    if (isPrimaryLayer)
                    {
                        currentParcelName = this.formMain.GetProject().NewSubcatchId(true);
                        newShape.SetField("Name", currentParcelName);
                        this.formMain.gclass27_0.method_13(newShape, false, null, null);
                    }
                    else
                    {
                        currentParcelName = this.formMain.GetRunoffSettings().GenerateId();
                        newShape.SetField("Name", currentParcelName);
                        this.formMain.GetRunoffSettings().AddShape(newShape, false, null);
                    }
                    double area = AppHelpers.GetShapeArea(newShape, out bool _);
                    // Area is split by geometric share: attribute 10 with original area 2000 and a
                    // new part of area 500 gives 10 * 500 / 2000 = 2.5.
                    this.formMain.SetShapeAttribute(newShape, "Area", originalAreaValue * area / originalArea, true, fields, false);
                }
            });
        }
        else
        {
            this.RemoveSelectedParts(false);
            this.AddSelectedParts(delegate (TGIS_Shape newShape)
            {
                VectorLayerExtensions.CopyShapeAttributes(this.sourceLayer, originalShape, newShape);
                ShapeExtensions.Select(newShape);
                if (isPrimaryLayer | isSecondaryLayer)
                {
                    string currentParcelName;
                    if (isPrimaryLayer)
                    {
                        currentParcelName = this.formMain.GetProject().NewSubcatchId(true);
                        newShape.SetField("Name", currentParcelName);
                        this.formMain.gclass27_0.method_13(newShape, false, null, null);
                    }
                    else
                    {
                        currentParcelName = this.formMain.GetRunoffSettings().GenerateId();
                        newShape.SetField("Name", currentParcelName);
                        this.formMain.GetRunoffSettings().AddShape(newShape, false, null);
                    }
                    double area = AppHelpers.GetShapeArea(newShape, out bool _);
                    this.formMain.SetShapeAttribute(newShape, "Area", originalAreaValue * area / originalArea, true, fields, false);
                }
            });
        }
        // Same reason as in btnDelete_Click: selection events raised while the preview is closed
        // must not run.
        suppressEvents = true;
        this.GIS.Close();
        this.GIS.Interrupt();
    }

    /// <summary>
    /// Writes each selected row's ring into one reusable polygon, adds it to the source layer and
    /// passes the added shape to the callback.
    /// </summary>
    private void AddSelectedRings(Action<TGIS_Shape> onShapeAdded)
    {
        TGIS_Shape ringShape = new TGIS_ShapePolygon();
        for (int i = 0; i < this.grid.Rows.Count; i++)
        {
            if (this.grid.Rows[i].Selected)
            {
                this.rings[i].WriteTo(ringShape, false);
                var newParcelShape = this.sourceLayer.AddShape(ringShape);
                onShapeAdded(newParcelShape);
            }
        }
    }

    /// <summary>
    /// Creates a source-layer shape from each selected row's point list and passes it to the
    /// callback.
    /// </summary>
    private void AddSelectedParts(Action<TGIS_Shape> onShapeAdded)
    {
        TGIS_Shape newShape;
        for (int i = 0; i < this.grid.Rows.Count; i++)
        {
            if (this.grid.Rows[i].Selected)
            {
                newShape = AppHelpers.CreateShapeFromList(this.sourceLayer, this.partPoints[i]);
                onShapeAdded(newShape);
            }
        }
    }

    /// <summary>
    /// Rebuilds the source shape from the unselected parts in row order, or deletes the whole shape
    /// through the main form when every part is selected; isDelete is passed through to that
    /// delete. With no rows selected nothing changes.
    /// </summary>
    private void RemoveSelectedParts(bool isDelete)
    {


        bool updateArea = this.formMain.GetLayerNameIndex(this.sourceLayer.Name) == 0 || this.formMain.GetRunoffSettings().IsSubcatchmentLayer(this.sourceLayer);
        List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(this.sourceLayer, "Area");
        int selectedCount = this.grid.SelectedRows.Count;
        double areaValue;
        if (selectedCount == this.partPoints.Length)
        {
            this.formMain.DeleteShapesFromLayer(this.sourceLayer, true, isDelete);
            return;
        }
        if ((selectedCount > 0) && (selectedCount < this.partPoints.Length))
        {
            TGIS_Shape shape = this.sourceLayer.GetShape(this.shapeUid);
            if (shape != null)
            {
                shape = shape.MakeEditable();
                if (updateArea)
                {
                    areaValue = AppHelpers.ToDoubleOrZero(shape.GetField("Area"));
                }
                else
                {
                    areaValue = 0;
                }

                double oldArea = AppHelpers.GetShapeArea(shape, out bool _);
                // Reset drops all existing parts before only the kept ones are added back.
                shape.Reset();
                shape.Lock(TGIS_Lock.Projection);
                for (int i = 0; i < this.grid.Rows.Count; i++)
                {
                    if (!this.grid.Rows[i].Selected)
                    {
                        shape.AddPart();
                        for (int j = 0; j < this.partPoints[i].Count; j++)
                        {
                            shape.AddPoint(this.partPoints[i][j]);
                        }
                    }
                }
                shape.Unlock();
                if (updateArea)
                {
                    double newArea = AppHelpers.GetShapeArea(shape, out bool _);
                    // Area scales by kept geometry and is rounded to 3 decimals: 12.0 with old
                    // area 3000 and new area 1000 gives 4.0.
                    areaValue = Math.Round(areaValue * newArea / oldArea, 3);
                    this.formMain.SetShapeAttribute(shape, "Area", areaValue, true, fields, false);
                }
                this.formMain.RefreshStatusSafe(this.formMain.IsKnownLayerName(this.sourceLayer.Name));
            }
        }
    }

    /// <summary>
    /// Ring version of RemoveSelectedParts: the first unselected ring becomes the root, later
    /// unselected rings are attached to it as children, and the result overwrites sourceShape's
    /// geometry.
    /// </summary>
    private void RemoveSelectedRings(bool isDelete)
    {
        bool updateArea = this.formMain.GetLayerNameIndex(this.sourceLayer.Name) == 0 || this.formMain.GetRunoffSettings().IsSubcatchmentLayer(this.sourceLayer);
        List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(this.sourceLayer, "Area");
        int selectedCount = this.grid.SelectedRows.Count;
        double newArea, areaValue;
        if (selectedCount == this.rings.Count)
        {
            this.formMain.DeleteShapesFromLayer(this.sourceLayer, true, isDelete);
            return;
        }
        if ((selectedCount > 0) && (selectedCount < this.rings.Count))
        {
            TGIS_Shape shape = this.sourceShape;
            if (updateArea)
            {
                areaValue = AppHelpers.ToDoubleOrZero(shape.GetField("Area"));
            }
            else { areaValue = 0; }


            double oldArea = AppHelpers.GetShapeArea(shape, out bool _);
            PolygonRing keptRing = null;
            for (int k = 0; k < this.grid.Rows.Count; k++)
            {
                if (!this.grid.Rows[k].Selected)
                {
                    if (keptRing == null)
                    {
                        keptRing = this.rings[k];
                    }
                    else
                    {
                        keptRing.AddChild(this.rings[k]);
                    }
                }
            }
            // keptRing is set here because there is one row per ring and selectedCount is below
            // rings.Count, so at least one row is unselected.
            keptRing.WriteTo(shape, false);
            if (updateArea)
            {
                newArea = AppHelpers.GetShapeArea(shape, out bool _);
                // Same proportional Area scaling and 3-decimal rounding as for plain parts.
                areaValue = Math.Round(areaValue * newArea / oldArea, 3);
                this.formMain.SetShapeAttribute(shape, "Area", areaValue, true, fields, false);
            }
            this.formMain.RefreshStatusSafe(this.formMain.IsKnownLayerName(this.sourceLayer.Name));
        }
    }

}
