/*
 * Holds one shared grid definition (extent origin, row and column counts, cell sizes) and uses it
 * two ways. It previews the grid on the main viewer in red, drawn as node points, lines or cell
 * outlines according to Mode. It also writes the grid into a vector layer as cell polygons, node
 * points or lines. GetCellCount gives the number of objects each mode yields. SnapToGrid shifts
 * the origin so that a chosen map point falls on a node.
 */
using System;
using System.Drawing;
using TatukGIS.NDK;

class GridOverlayPainter : IGraphicsPainter
{

    // Fields
    internal static GridOverlayPainter Instance;
    public TGIS_Extent Extent;
    public int Rows;
    public int Columns;
    public double CellWidth;
    public double CellHeight;
    public int Mode;

    static GridOverlayPainter()
    {
        Instance = new GridOverlayPainter();
    }

    public void Paint(Graphics graphics)
    {
        // Mode 0 draws node points, mode 1 draws grid lines and mode 2 draws cell outlines. Any
        // other value draws nothing.
        switch (this.Mode)
        {
            case 0:
                this.PaintGridPoints(graphics);
                return;

            case 1:
                this.PaintGridLines(graphics);
                return;

            case 2:
                this.PaintCellOutlines(graphics);
                return;
        }
    }

    /// <summary>
    /// Flags a cell width or height of exactly zero. With such a size the grid would collapse onto
    /// one line and SnapToGrid's divisions would give no finite step count.
    /// </summary>
    internal bool IsDegenerate()
    {
        return ((this.CellWidth == 0.0) || (this.CellHeight == 0.0));
    }

    internal void BuildCellShapes(TGIS_LayerVector layer)
    {
        // Rows go up from YMin and columns go right from XMin. Each cell is a closed ring of five
        // points, with the first corner repeated at the end.
        for (int i = 0; i < this.Rows; i++)
        {
            var y = Extent.YMin + i * this.CellHeight;
            for (int j = 0; j < this.Columns; j++)
            {
                var x = Extent.XMin + j * this.CellWidth;
                TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Polygon);
                shape.Lock(TGIS_Lock.Extent);
                shape.Reset();
                shape.AddPart();
                shape.AddPoint(new TGIS_Point(x, y));
                shape.AddPoint(new TGIS_Point((x + this.CellWidth), y));
                shape.AddPoint(new TGIS_Point((x + this.CellWidth), (y + this.CellHeight)));
                shape.AddPoint(new TGIS_Point(x, (y + this.CellHeight)));
                shape.AddPoint(new TGIS_Point(x, y));
                shape.Unlock();
            }
        }
        // The layer extent is recomputed once, after all shapes are added, rather than once per
        // shape.
        layer.RecalcExtent();
    }

    internal void AddGridPoints(TGIS_LayerVector layer)
    {
        double x = Extent.XMin;
        // There is one node more than there are cells along each axis. For example, 4 columns and
        // 3 rows give 5 by 4 = 20 points.
        int columnCount = (this.Columns + 1);
        int rowCount = (this.Rows + 1);
        for (int i = 0; i < columnCount; i++)
        {
            double y = Extent.YMin;
            for (int j = 0; j < rowCount; j++)
            {
                TGIS_Point point = new TGIS_Point(x, y);
                AppHelpers.CreatePointShape(layer, point);
                y += this.CellHeight;
            }
            x += this.CellWidth;
        }
        // The marker colour and size apply to the whole layer, not to each point.
        layer.Params.Marker.Color = TGIS_Color.FromRGB(204, 204, 204);
        layer.Params.Marker.Size = 80;
        layer.RecalcExtent();
    } // End Sub

    internal void AddGridLines(TGIS_LayerVector layer)
    {
        int columnLines = this.Columns;
        int rowLines = this.Rows;
        columnLines += 1;
        rowLines += 1;
        double y = Extent.YMin;
        // Horizontal lines span the full extent width and step up by CellHeight. Vertical lines
        // follow, spanning the full height.
        for (int i = 0; i < rowLines; i++)
        {
            TGIS_Point start = new TGIS_Point(Extent.XMin, y);
            TGIS_Point end = new TGIS_Point(Extent.XMax, y);
            AppHelpers.CreateLineShape(layer, start, end);
            y += this.CellHeight;
        }
        double x = Extent.XMin;
        for (int j = 0; j < columnLines; j++)
        {
            TGIS_Point start = new TGIS_Point(x, Extent.YMin);
            TGIS_Point end = new TGIS_Point(x, Extent.YMax);
            AppHelpers.CreateLineShape(layer, start, end);
            x += this.CellWidth;
        }
        layer.Params.Line.Color = TGIS_Color.FromRGB(204, 204, 204);
        layer.RecalcExtent();
    }

    private void PaintCellOutlines(Graphics graphics)
    {
        this.PaintRowLines(graphics);
        this.PaintColumnLines(graphics);
    }

    private void PaintGridLines(Graphics graphics)
    {
        this.PaintRowLines(graphics);
        this.PaintColumnLines(graphics);
    }

    private void PaintColumnLines(Graphics graphics)
    {
        // The sentinel lets the first line through unless it maps far off the left edge. After
        // that, a line is drawn only when its screen X lies right of the last drawn line. Columns
        // that collapse onto the same pixel when zoomed out are therefore drawn once.
        int lastX = -888;
        double x = Extent.XMin;
        int lineCount = (this.Columns + 1);
        IGIS_Viewer viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        for (int i = 0; i < lineCount; i++)
        {
            TGIS_Point top = new TGIS_Point(x, Extent.YMax);
            TGIS_Point bottom = new TGIS_Point(x, Extent.YMin);
            Point screenTop = viewer.MapToScreen(top);
            Point screenBottom = viewer.MapToScreen(bottom);
            if (screenTop.X > lastX)
            {
                graphics.DrawLine(Pens.Red, screenTop.X, screenTop.Y, screenBottom.X, screenBottom.Y);
                lastX = screenTop.X;
            }
            x += this.CellWidth;
        }
    }

    private void PaintRowLines(Graphics graphics)
    {
        var viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        int lineCount = (this.Rows + 1);
        // Map Y grows upward while screen Y grows downward, so rows are drawn bottom to top. A row
        // is drawn only when it lands strictly above the viewer's bottom edge and above the last
        // drawn row.
        int lastY = viewer.Height;
        double y = Extent.YMin;
        for (int j = 0; j < lineCount; j++)
        {
            TGIS_Point right = new TGIS_Point(Extent.XMax, y);
            TGIS_Point left = new TGIS_Point(Extent.XMin, y);
            Point screenRight = viewer.MapToScreen(right);
            Point screenLeft = viewer.MapToScreen(left);
            if ((screenRight.Y < lastY))
            {
                graphics.DrawLine(Pens.Red, screenRight.X, screenRight.Y, screenLeft.X, screenLeft.Y);
                lastY = screenRight.Y;
            }
            y += this.CellHeight;
        }
    }

    private void PaintGridPoints(Graphics graphics)
    {
        Point point;
        TGIS_Point ptg;
        // Each node is a 3 by 3 block centred on its pixel, hence the -1 offsets.
        Rectangle block = new Rectangle(0, 0, 3, 3);
        int columnCount = this.Columns;
        int rowCount = this.Rows;
        var viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        double x = Extent.XMin;
        columnCount += 1;
        rowCount += 1;
        // lastRight starts at 0, so columns whose block would start left of the viewer are
        // skipped. A column is also skipped when its block would overlap the last drawn column.
        // Both branches still advance x.
        int lastRight = block.X;
        for (int i = 0; i < columnCount; i++)
        {
            double y = Extent.YMin;
            ptg = new TGIS_Point(x, y);
            point = viewer.MapToScreen(ptg);
            block.X = point.X - 1;
            if (block.X < lastRight)
            {
                x += this.CellWidth;
            }
            else
            {
                lastRight = block.Right;
                int lastTop = viewer.Height;
                for (int j = 0; j < rowCount; j++)
                {
                    ptg = new TGIS_Point(x, y);
                    point = viewer.MapToScreen(ptg);
                    block.Y = point.Y - 1;
                    if (block.Y <= lastTop)
                    {
                        graphics.FillRectangle(Brushes.Red, block);
                        // The next block in the column must start at least 3 pixels higher.
                        // Example: a block at Y 100 sets lastTop to 97, so a node whose block
                        // begins at 97 is drawn with no overlap, and one at 98 is skipped.
                        lastTop = block.Y - 3;
                    }
                    y += this.CellHeight;
                }
                x += this.CellWidth;
            }
        }
    } // End Sub

    /// <summary>
    /// Mode 2 counts cells and the other modes count nodes. Example with 4 columns and 3 rows: mode
    /// 0 gives 5 × 4 = 20 points, mode 1 gives 5 + 4 = 9 lines, and mode 2 gives 4 × 3 = 12 cells.
    /// </summary>
    internal int GetCellCount(int mode)
    {
        int columnCount = this.Columns;
        int rowCount = this.Rows;
        if (mode != 2)
        {
            columnCount = (columnCount + 1);
            rowCount = (rowCount + 1);
        }
        if (mode == 1)
        {
            return (columnCount + rowCount);
        }
        return (columnCount * rowCount);
    }

    internal void SnapToGrid(TGIS_Point point)
    {
        // The int cast truncates toward zero, so the origin moves to the grid position nearest the
        // old XMin that is aligned with the point, and only XMin and YMin change. Example: XMin 0,
        // CellWidth 10, X 37 gives 3 steps and a new XMin of 7. X -13 gives -1 step and a new XMin
        // of -3.
        int steps = (int)((point.X - this.Extent.XMin) / this.CellWidth);
        this.Extent.XMin = (point.X - (steps * this.CellWidth));
        steps = (int)((point.Y - this.Extent.YMin) / this.CellHeight);
        this.Extent.YMin = (point.Y - (steps * this.CellHeight));
    }

} // End Class
