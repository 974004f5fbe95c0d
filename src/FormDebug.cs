/*
 * Shows a junction shape and its neighbouring cells in a private map viewer, next to a grid of
 * original against snapped vertex coordinates. ShowJunction rebuilds the viewer with a "Cells"
 * polygon layer and an empty "Lines" arc layer. AddColoredShape, ShowSnappingResults,
 * HighlightCell, AddLine and ExportCells then add to or restyle those layers, so they expect
 * ShowJunction to have run first (AddColoredShape can create "Cells" itself). Grid rows marked
 * "Yes" in the Changed column are drawn as circle markers after every map paint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormDebug : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.DataGridView grid;

    private TatukGIS.NDK.WinForms.TGIS_ViewerWnd GIS;

    /// <summary>
    /// Layer passed to the constructor; ShowJunction reads neighbour shapes from it by uid.
    /// </summary>
    private TatukGIS.NDK.TGIS_LayerVector sourceLayer;

    /// <summary>
    /// Uids of the neighbour copies in the Cells layer, in the same order as the neighbourUids list
    /// given to ShowJunction; HighlightCell indexes into it.
    /// </summary>
    private System.Collections.Generic.List<long> cellUids;

    /// <summary>
    /// Uid of the junction copy inside the Cells layer, not the source layer's uid, which goes into
    /// the "Uid" field instead.
    /// </summary>
    private long junctionUid;

    private TatukGIS.NDK.TGIS_LayerVector cellsLayer;

    private const string CellsLayerName = "Cells";

    private const string LinesLayerName = "Lines";

    internal bool HasRows() => grid.Rows.Count > 0;

    public FormDebug(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        sourceLayer = layer;
        InitializeComponent();
        this.Text = "Debug 2D cells Snapping";
        grid.Columns.Add("col1", "X");
        grid.Columns.Add("col2", "new X");
        grid.Columns.Add("col3", "dX");
        grid.Columns.Add("col4", "Y");
        grid.Columns.Add("col5", "new Y");
        grid.Columns.Add("col6", "dY");
        grid.Columns.Add("col7", "Changed");
        AppHelpers.StyleGridWithHeader(grid, 32);
        grid.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        grid.RowHeadersVisible = false;
        // Integer division splits the grid width evenly; at the designer width of 376 and seven
        // columns each column gets 53 pixels and the 5 left over are dropped.
        int num =  (grid.Width / grid.Columns.Count);
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            grid.Columns[i].Width = num;
        }
        this.cellUids = new System.Collections.Generic.List<long>();
        this.Resize += this.FormDebug_Resize;
        GIS.MouseWheel += this.GIS_MouseWheel;
        GIS.MouseDown += this.GIS_MouseDown;
        GIS.AfterPaintEvent += this.GIS_AfterPaint;
        ActiveControl = GIS;
        GIS.Focus();
        // Replaces the Select mode set in InitializeComponent.
        GIS.Mode = TGIS_ViewerMode.Zoom;
    }

    internal void ExportCells()
    {
        // Casts without a null check, so it needs the Cells layer built by ShowJunction or
        // AddColoredShape.
        TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GIS.Get("Cells");
        System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
        saveFileDialog.FileName = tGIS_LayerVector.Name;
        // The dialog does not ask before an existing file is chosen.
        saveFileDialog.OverwritePrompt = false;
        saveFileDialog.Filter = AppHelpers.GetShapefileFilter(true);
        if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }
        string fileName = saveFileDialog.FileName;
        TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector2 = (TatukGIS.NDK.TGIS_LayerVector)TatukGIS.NDK.TGIS_Utils.GisCreateLayer(tGIS_LayerVector.Name, fileName);
        TatukGIS.NDK.TGIS_Extent tGIS_Extent = TatukGIS.NDK.TGIS_Utils.GisWholeWorld();
        bool append = false;
        string str = string.Empty;
        // Polygon matches the Cells layer's default shape type; Unknown is used only when the
        // source is a DXF or KML layer.
        TGIS_ShapeType shapeType = TGIS_ShapeType.Polygon;
        if (tGIS_LayerVector is TatukGIS.NDK.TGIS_LayerDXF)
        {
            shapeType = TGIS_ShapeType.Unknown;
        }
        else if (tGIS_LayerVector is TatukGIS.NDK.TGIS_LayerKML)
        {
            shapeType = TGIS_ShapeType.Unknown;
        }
        try
        {
            tGIS_LayerVector2.Path = fileName;
            // The whole-world extent keeps any shape from being left out by location, and
            // append=false writes a new layer rather than adding to one.
            tGIS_LayerVector2.ImportLayer(tGIS_LayerVector, tGIS_Extent, shapeType, str, append);
            tGIS_LayerVector2 = null;
        }
        catch (Exception exception)
        {
            System.Console.Write(exception.Message);
            MessageBox.Show(exception.Message);
        }
    }

    private void GIS_AfterPaint(object sender, TatukGIS.NDK.TGIS_PaintEventArgs e)
    {
        try
        {
            // No rows means no snapping results, so there is nothing to mark.
            if (grid.Rows.Count == 0)
            {
                 return;
            }
            System.Drawing.Graphics graphics = e.Graphics as System.Drawing.Graphics;
            if (graphics == null)
            {
                 return;
            }
            TatukGIS.NDK.TGIS_Point tGIS_Point = new TatukGIS.NDK.TGIS_Point();
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                // Column 6 is "Changed"; columns 1 and 4 hold the snapped X and Y, so markers sit
                // at the new positions.
                if (grid.Rows[i].Cells[6].Value != null && grid.Rows[i].Cells[6].Value.ToString() == "Yes")
                {
                    tGIS_Point.X = Convert.ToDouble(grid.Rows[i].Cells[1].Value);
                    tGIS_Point.Y = Convert.ToDouble(grid.Rows[i].Cells[4].Value);
                    this.DrawMarker(graphics, tGIS_Point);
                }
            }
        }
        catch (System.Exception ex)
        {
            // Errors are only logged, so a bad cell value cannot stop the viewer from painting.
            System.Console.Write(ex.ToString());
        }
    }

    private void DrawMarker(System.Drawing.Graphics graphics, TatukGIS.NDK.TGIS_Point mapPoint)
    {
        System.Drawing.Point point = GIS.MapToScreen(mapPoint);
        // A 16×16 pixel box centred on the screen point gives a circle of radius 8 pixels at any
        // zoom.
        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(point.X - 8, point.Y - 8, 16, 16);
        graphics.FillEllipse(System.Drawing.Brushes.White, rect);
        graphics.DrawEllipse(System.Drawing.Pens.Black, rect);
    }

    private void GIS_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        TatukGIS.NDK.TGIS_Point tGIS_Point = GIS.ScreenToMap(new System.Drawing.Point(e.X, e.Y));
        ActiveControl = GIS;
        // Clears earlier selections before picking again.
        ViewerExtensions.DeselectOtherVectorLayers(GIS, null);
        for (int i = 0; i < GIS.Items.Count; i++)
        {
            TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector = GIS.Items[i] as TatukGIS.NDK.TGIS_LayerVector;
            if (tGIS_LayerVector != null)
            {
                // The tolerance is 5 divided by the current zoom, so it gets smaller in map units
                // as the view zooms in. The loop stops at the first layer, in Items order, that
                // has a shape within reach.
                TatukGIS.NDK.TGIS_Shape tGIS_Shape = tGIS_LayerVector.Locate(tGIS_Point, 5.0 / GIS.Zoom, true);
                if (tGIS_Shape != null)
                {
                    ShapeExtensions.Select(tGIS_Shape);
                    break;
                }
            }
        }
    }

    private void GIS_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
    {

        try
        {
            // Wheel turns while the middle button is held are ignored.
            if (System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.Middle)
            {
                return;
            }
            if (GIS.IsEmpty)
            {
                return;
            }
            // With x = 2, a positive delta gives (1 × 0.99 / 99) + 1.01 = 1.02, and any other
            // delta gives (98 × 0.49 / 99) + 0.5 ≈ 0.985. Each wheel notch therefore changes the
            // zoom by about 2% around the cursor.
            var x = 2.0;
            if (e.Delta > 0)
                x = (x - 1.0) * 0.99 / 99.0 + 1.01;
            else
                x = (100.0 - x) * 0.49 / 99.0 + 0.5;
            Point point = new Point(e.X, e.Y );
            GIS.ZoomBy(x, point.X, point.Y);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void FormDebug_Resize(object sender, System.EventArgs e)
    {
        // Keeps a 12-pixel margin at the right and bottom, and makes the grid as tall as the
        // viewer.
        GIS.Width = ClientSize.Width - GIS.Location.X - 12;
        GIS.Height = ClientSize.Height - GIS.Location.Y - 12;
        grid.Height = GIS.Height;
    }

    public void ClearAll()
    {
        cellUids.Clear();
        grid.Rows.Clear();
        // Closing the viewer removes its layers, so later calls that need "Cells" or "Lines" must
        // wait for ShowJunction.
        GIS.Close();
        grid.Refresh();
        ViewerExtensions.InvalidateMapSafe(GIS);
    }

    public void ShowJunction(TatukGIS.NDK.TGIS_Shape shape, System.Collections.Generic.List<long> neighbourUids)
    {
        // Only the grid and the layers are reset here; cellUids is cleared further down, before it
        // is refilled.
        grid.Rows.Clear();
        GIS.Close();
        this.AddCellsLayer();
        TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)GIS.Get("Cells");
        cellsLayer = tGIS_LayerVector;
        this.Text =  AppHelpers.GetShapeFieldString(shape, "JunName");
        TatukGIS.NDK.TGIS_Shape tGIS_Shape = tGIS_LayerVector.AddShape(shape);
        // The copy is made editable before its colour is changed; the junction is drawn yellow and
        // its name becomes the window title.
        tGIS_Shape = tGIS_Shape.MakeEditable();
        tGIS_Shape.Params.Area.Color =  TatukGIS.NDK.TGIS_Color.Yellow;
        tGIS_Shape.SetField("JunName", this.Text);
        tGIS_Shape.SetField("Uid",  shape .Uid);
        this.junctionUid = tGIS_Shape.Uid;
        this.cellUids.Clear();
        for (int i = 0; i < neighbourUids.Count; i++)
        {
            // Each neighbour is read from the source layer and copied into Cells. Its source uid
            // goes into the "Uid" field, and its new uid is added to cellUids at the same index.
            tGIS_Shape = sourceLayer.GetShape(neighbourUids[i]);
            string text =  AppHelpers.GetShapeFieldString(tGIS_Shape, "JunName");
            tGIS_Shape = tGIS_LayerVector.AddShape(tGIS_Shape);
            tGIS_Shape.SetField("JunName", text);
            tGIS_Shape.SetField("Uid", neighbourUids[i]);
            this.cellUids.Add(tGIS_Shape.Uid);
        }
        // The extent is fitted before the Lines layer exists, so it fits the cells only.
        GIS.FullExtent();
        tGIS_LayerVector = new TatukGIS.NDK.TGIS_LayerVector();
        tGIS_LayerVector.Name = "Lines";
        tGIS_LayerVector.DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Arc;
        tGIS_LayerVector.Params.Line.Width = 40;
        tGIS_LayerVector.Params.Line.Color = TatukGIS.NDK.TGIS_Color.Navy;
        GIS.Add(tGIS_LayerVector);
        // Gives the main window's viewer the same visible area as this one.
        AppContext.MainForm.tgis_ViewerWnd_0.VisibleExtent = this.GIS.VisibleExtent;
    }

    private void AddCellsLayer()
    {
        TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector = new TatukGIS.NDK.TGIS_LayerVector();
        tGIS_LayerVector.Name = "Cells";
        tGIS_LayerVector.DefaultShapeType =  TatukGIS.NDK.TGIS_ShapeType.Polygon;
        tGIS_LayerVector.AddField("JunName",  TatukGIS.NDK.TGIS_FieldType.String, 64, 0);
        tGIS_LayerVector.AddField("Uid",  TatukGIS.NDK.TGIS_FieldType.Number, 32, 2);
        // The field name is put into the label template, which shows JunName and Uid on each cell.
        string text = string.Format(":<:{0}>\\n<:Uid>", "JunName");
        tGIS_LayerVector.Params.Labels.Value = text;
        GIS.Add(tGIS_LayerVector);
    }

    public void AddColoredShape(TatukGIS.NDK.TGIS_Shape shape, System.Drawing.Color color)
    {
        if (shape == null)
        {
            return;
        }

        // Checked before any layer is added, so only the first shape in an empty viewer resets the
        // extent.
        bool wasEmpty = GIS.IsEmpty;
        TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)((GIS.Get("Cells")));
        // Creates the Cells layer on demand, which lets this method be called before ShowJunction.
        if (tGIS_LayerVector == null)
        {
            this.AddCellsLayer();
            tGIS_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)((GIS.Get("Cells")));
            if (tGIS_LayerVector == null)
            {
                return;
            }
        }
        TatukGIS.NDK.TGIS_Shape tGIS_Shape = tGIS_LayerVector.AddShape(shape);
        tGIS_Shape.Params.Area.Color = ConversionExtensions.ToTatukColor(color);
        string text = AppHelpers.GetShapeFieldString(shape, "JunName");
        tGIS_Shape.SetField("JunName", text);
        if (wasEmpty)
        {
            GIS.FullExtent();
        }
        ViewerExtensions.InvalidateMapSafe(GIS);
    }

    public void ShowSnappingResults(TatukGIS.NDK.TGIS_Shape shape, TatukGIS.NDK.TGIS_Point[] originalPoints, TatukGIS.NDK.TGIS_Point[] snappedPoints)
    {
        // Needs the Cells layer to exist already; the snapped shape is added in red.
        TatukGIS.NDK.TGIS_Shape tGIS_Shape = ((TatukGIS.NDK.TGIS_LayerVector)(GIS.Get("Cells"))).AddShape(shape);
        tGIS_Shape.Params.Area.Color =  TatukGIS.NDK.TGIS_Color.Red;
        string text = AppHelpers.GetShapeFieldString(shape, "JunName");
        tGIS_Shape.SetField("JunName", text);
        if (originalPoints != null)
        {
            // One array is reused for every point, and every slot is written again before each row
            // is added.
            object[] array = new object[this.grid.Columns.Count];
            // snappedPoints must be at least as long as originalPoints. For example, (10, 5)
            // snapped to (10, 5.5) gives dX 0 and dY 0.5, so the row is marked "Yes".
            for (int i = 0; i < originalPoints.Length; i++)
            {
                bool flag = false;
                array[0] =  originalPoints[i].X;
                array[1] =  snappedPoints[i].X;
                double num =  snappedPoints[i].X -  originalPoints[i].X;
                array[2] = num;
                // This is an exact comparison, so any nonzero shift, however small, counts as a
                // change.
                if (num != 0.0)
                {
                    flag = true;
                }
                array[3] = originalPoints[i].Y;
                array[4] = snappedPoints[i].Y;
                num = snappedPoints[i].Y - originalPoints[i].Y;
                array[5] = num;
                if (num != 0.0)
                {
                    flag = true;
                }
                // The "Yes" text is what GIS_AfterPaint looks for.
                array[6] = flag ? "Yes" : string.Empty;
                this.grid.Rows.Add(array);
            }
            this.grid.Refresh();
        }
        GIS.FullExtent();
        ViewerExtensions.InvalidateMapSafe(GIS);
    }

    public void HighlightCell(int index)
    {
        try
        {
            // An index past the end is skipped without error. A negative index throws inside the
            // try, and the exception is only logged.
            if (index < this.cellUids.Count && GIS.Items.Count > 0)
            {
                TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GIS.Get("Cells");
                TatukGIS.NDK.TGIS_Shape tGIS_Shape = tGIS_LayerVector.GetShape( cellUids[index]);
                // Made editable before the colour change, as in ShowJunction.
                tGIS_Shape = tGIS_Shape.MakeEditable();
                tGIS_Shape.Params.Area.Color = TGIS_Color.Blue;
            }
            ViewerExtensions.InvalidateMapSafe(GIS);
        }
        catch (System.Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Needs the Lines layer that ShowJunction creates.
    /// </summary>
    public void AddLine(TatukGIS.NDK.TGIS_Shape shape)
    {
        ((TatukGIS.NDK.TGIS_LayerVector)(GIS.Get("Lines"))).AddShape(shape);
        ViewerExtensions.InvalidateMapSafe(GIS);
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
    /// Sets up a read-only grid with no user-added or user-deleted rows, and a viewer with an
    /// unknown coordinate system in Select mode. It also fixes the form's minimum size at 1024×768,
    /// which is the starting client size.
    /// </summary>
    private void InitializeComponent()
    {
        TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem tGIS_CSUnknownCoordinateSystem = new TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem();
        grid = new System.Windows.Forms.DataGridView();
        GIS = new TatukGIS.NDK.WinForms.TGIS_ViewerWnd();
        ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
        SuspendLayout();
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        grid.Location = new System.Drawing.Point(12, 12);
        grid.Name = "grid";
        grid.ReadOnly = true;
        grid.Size = new System.Drawing.Size(376, 706);
        grid.TabIndex = 0;
        GIS.BackColor = System.Drawing.SystemColors.Window;
        GIS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        tGIS_CSUnknownCoordinateSystem.DescriptionEx = null;
        ((TatukGIS.NDK.TGIS_CSCoordinateSystem)tGIS_CSUnknownCoordinateSystem).ReversedCoordinates = false;
        GIS.CS = ((TatukGIS.NDK.TGIS_CSCoordinateSystem)tGIS_CSUnknownCoordinateSystem);
        GIS.Cursor = System.Windows.Forms.Cursors.Default;
        GIS.CursorForDrag = System.Windows.Forms.Cursors.Default;
        GIS.CursorForEdit = System.Windows.Forms.Cursors.Default;
        GIS.CursorForSelect = System.Windows.Forms.Cursors.Default;
        GIS.CursorForUserDefined = System.Windows.Forms.Cursors.Default;
        GIS.CursorForZoom = System.Windows.Forms.Cursors.Default;
        GIS.CursorForZoomEx = System.Windows.Forms.Cursors.Default;
        GIS.Location = new System.Drawing.Point(394, 12);
        GIS.Mode = TatukGIS.NDK.TGIS_ViewerMode.Select;
        GIS.MultiUserMode = TatukGIS.NDK.TGIS_MultiUser.Default;
        GIS.Name = "GIS";
        GIS.RotationAngle = 0.0;
        GIS.ScaleAsFloat = 1.0;
        GIS.ScaleAsText = "1:1";
        GIS.SelectionColor = System.Drawing.Color.White;
        GIS.Size = new System.Drawing.Size(602, 706);
        GIS.TabIndex = 1;
        GIS.TemporaryScaleInternal = 0.0;
        GIS.View3D = false;
        GIS.ZoomEx = 15.047123889803848;
        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(1024, 768);
        Controls.Add(GIS);
        Controls.Add(grid);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        MinimumSize = new System.Drawing.Size(1024, 768);
        Name = "FormDebug";
        ShowIcon = false;
        ((System.ComponentModel.ISupportInitialize)grid).EndInit();
        ResumeLayout(false);
    }
}
