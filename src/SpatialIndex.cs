/*
 * Buckets point items into a grid of square cells laid over an extent, so that nearest-point and
 * polygon queries scan only the cells their search area touches. BuildItems turns each shape of a
 * vector layer into an item at its centroid. FromItems creates the index and inserts those items,
 * and FindNearest and QueryPolygon then read the shared cell array and the list of items that fell
 * outside the grid. A cell's list is created when its first item is inserted, so a cell that never
 * received one stays null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TatukGIS.NDK;

internal class SpatialIndex
{
    private FloatGrid grid;

    /// <summary>
    /// Indexed as [row, column]; a null entry means no item has landed in that cell.
    /// </summary>
    private List<SpatialItem>[,] cells;

    /// <summary>
    /// Holds items whose location maps outside the grid. GetCell also returns this list for empty
    /// or out-of-range cells, so FindNearest scans these items there.
    /// </summary>
    private List<SpatialItem> outside;

    internal SpatialIndex(TGIS_Extent extent)
    {
        grid = new FloatGrid();
        int columns = 0;
        int rows = 0;
        // Each side starts at a hundredth of the extent, and the smaller of the two becomes the
        // size of the square cells.
        double cellWidth = (extent.XMax - extent.XMin) / 100.0;
        double cellHeight = (extent.YMax - extent.YMin) / 100.0;
        // A zero-width or zero-height extent skips configuration and leaves an empty cell array.
        if (cellWidth > 0.0 && cellHeight > 0.0)
        {
            if (cellHeight < cellWidth)
            {
                cellWidth = cellHeight;
            }
            else
            {
                cellHeight = cellWidth;
            }
            // For a 1000 by 500 extent the cells are 5 units square, which gives 200 columns and
            // 100 rows, then 201 by 101 after the increments below.
            columns = (int)((extent.XMax - extent.XMin) / cellWidth + 0.5);
            rows = (int)((extent.YMax - extent.YMin) / cellHeight + 0.5);
            columns++;
            rows++;
            // The maximum edges are stretched so the extent covers whole cells, here to 1005 by
            // 505.
            extent.XMax = extent.XMin + (double)columns * cellWidth;
            extent.YMax = extent.YMin + (double)rows * cellHeight;
            grid.Configure(columns, rows, cellWidth, cellHeight, 0f);
        }
        grid.SetExtent(extent);
        cells = new List<SpatialItem>[rows, columns];
        outside = new List<SpatialItem>();
    }

    internal static List<SpatialItem> BuildItems(TGIS_LayerVector layer)
    {
        // Each shape is kept only as its uid and centroid; Radius stays 0.
        List<long> list = AppHelpers.GetAllShapeIds(layer);
        List<SpatialItem> list2 = new List<SpatialItem>();
        SpatialItem item;
        for (int i = 0; i < list.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(list[i]);
            shape = shape.MakeEditable();
            item = new SpatialItem(0.0);
            item.Location = shape.Centroid();
            item.ShapeUid = shape.Uid;
            list2.Add(item);
        }
        return list2;
    }

    internal static SpatialIndex FromItems(List<SpatialItem> items, TGIS_Extent extent)
    {
        SpatialIndex index = new SpatialIndex(extent);
        for (int i = 0; i < items.Count; i++)
        {
            index.Insert(items[i]);
        }
        return index;
    }

    internal void Insert(SpatialItem item)
    {
        Point tileXY = grid.CoordinateToPixel(item.Location.X, item.Location.Y);
        // Items off the grid are kept rather than dropped, so FindNearest can still reach them
        // through the outside list.
        if (!grid.IsInside(tileXY.X, tileXY.Y))
        {
            outside.Add(item);
        }
        else
        {
            if (cells[tileXY.Y, tileXY.X] == null)
            {
                cells[tileXY.Y, tileXY.X] = new List<SpatialItem>();
            }
            cells[tileXY.Y, tileXY.X].Add(item);
        }
    }

    internal SpatialItem FindNearest(TGIS_Point location, double searchRadius)
    {
        // The top-left and bottom-right corners of the search square give the range of cells to
        // scan.
        TGIS_Point corner = new TGIS_Point(location.X - searchRadius, location.Y + searchRadius);
        Point point = grid.CoordinateToPixel(corner.X, corner.Y);
        int firstColumn = point.X;
        int firstRow = point.Y;
        corner = new TGIS_Point(location.X + searchRadius, location.Y - searchRadius);
        point = grid.CoordinateToPixel(corner.X, corner.Y);
        int lastColumn = point.X;
        int lastRow = point.Y;
        Order(ref firstColumn, ref lastColumn);
        // After this call lastRow holds the smaller row index, so the loop runs from lastRow up to
        // firstRow whichever way the grid's rows run.
        Order(ref lastRow, ref firstRow);
        List<SpatialItem> list = new List<SpatialItem>();
        for (int i = firstColumn; i <= lastColumn; i++)
        {
            for (int j = lastRow; j <= firstRow; j++)
            {
                // Each cell contributes at most its own closest item within the radius. Distance
                // is written onto that shared item so the candidates can be compared.
                if (TryFindNearestInCell(i, j, location, searchRadius, out var found))
                {
                    found.Distance = TGIS_Utils.GisPoint2Point(found.Location, location);
                    list.Add(found);
                }
            }
        }
        if (list.Count == 0)
        {
            return null;
        }
        if (list.Count == 1)
        {
            return list[0];
        }
        // The sort is ascending by Distance, so the closest candidate across all scanned cells
        // comes first.
        list.Sort((SpatialItem first, SpatialItem second) => first.Distance.CompareTo(second.Distance));
        return list[0];
    }

    private void Order(ref int low, ref int high)
    {
        if (low > high)
        {
            int num = low;
            low = high;
            high = num;
        }
    }

    private bool TryFindNearestInCell(int column, int row, TGIS_Point location, double searchRadius, out SpatialItem nearest)
    {
        nearest = null;
        List<SpatialItem> list = GetCell(column, row);
        if (list != null)
        {
            if (list.Count == 0)
            {
                return false;
            }
            // Only items strictly closer than searchRadius qualify; among items at the same
            // distance, the first one in the list wins.
            double best = searchRadius;
            for (int i = 0; i < list.Count; i++)
            {
                double distance = TGIS_Utils.GisPoint2Point(list[i].Location, location);
                if (distance < best)
                {
                    best = distance;
                    nearest = list[i];
                }
            }
            return nearest != null;
        }
        return false;
    }

    private List<SpatialItem> GetCell(int column, int row)
    {
        // Out-of-range indices and never-filled cells both yield the outside list, so scanning
        // them searches the overflow items instead.
        if (!grid.IsInside(column, row))
        {
            return outside;
        }
        if (cells[row, column] == null)
        {
            return outside;
        }
        return cells[row, column];
    }

    internal List<SpatialItem> QueryPolygon(TGIS_ShapePolygon polygon)
    {
        List<SpatialItem> list = new List<SpatialItem>();
        if (polygon == null)
        {
            return list;
        }
        // A value of -1 marks a corner that did not map into the grid.
        int lastRow = -1;
        int lastColumn = -1;
        int firstRow = -1;
        int firstColumn = -1;
        Point point = grid.CoordinateToPixel(polygon.Extent.XMin, polygon.Extent.YMax);
        if (grid.IsInside(point.X, point.Y))
        {
            firstColumn = point.X;
            firstRow = point.Y;
        }
        point = grid.CoordinateToPixel(polygon.Extent.XMax, polygon.Extent.YMin);
        if (grid.IsInside(point.X, point.Y))
        {
            lastColumn = point.X;
            lastRow = point.Y;
        }
        MultiRingShape shape = new MultiRingShape(polygon);
        // Cells are scanned only when both corners of the polygon's extent fall inside the grid in
        // ascending order; otherwise the result stays empty. The outside list is never consulted
        // here.
        if (firstColumn >= 0 && firstRow >= 0 && lastColumn >= firstColumn && lastRow >= firstRow)
        {
            for (int i = firstColumn; i <= lastColumn; i++)
            {
                for (int j = firstRow; j <= lastRow; j++)
                {
                    List<SpatialItem> list2 = cells[j, i];
                    if (list2 != null && list2.Count != 0)
                    {
                        for (int k = 0; k < list2.Count; k++)
                        {
                            // The cell range is only a coarse filter, so each item is kept only if
                            // the polygon contains its location.
                            if (shape.ContainsPoint(list2[k].Location))
                            {
                                list.Add(list2[k]);
                            }
                        }
                    }
                }
            }
        }
        shape.ResetRings();
        return list;
    }
}
