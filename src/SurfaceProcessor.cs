/*
 * Lowers a floating-point elevation grid along the lines of a vector layer. Both public methods
 * first rasterize thin buffer polygons around the lines into a 0/1 mask grid. ApplyRampAdjustment,
 * and ApplyDistanceDecay when its taper is positive, then turn the mask into distances to the
 * nearest marked cell. That distance pass writes into the grid that later receives the output
 * elevations, so the grid must be pre-filled with the far value 9.999999E+06 before the pass. Each
 * valid cell then loses a depth that shrinks with distance, following a power-law decay or a
 * linear ramp. The public methods open the main form's progress bar and wait cursor and reset them
 * in their finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using TatukGIS.NDK;

/// <summary>
/// Holds no state of its own; every call builds its own mask and result grids from the input dem.
/// </summary>
class SurfaceProcessor
{
    //*calculate the burned surface
    //*using a line layer buffered into polygons
    //*using a grid to calculate the dem burn
    public FloatGrid ApplyDistanceDecay(FloatGrid dem, TGIS_LayerVector lineLayer, float burnDepth, float bufferWidth, float taperPower = 1f)
    //float burnDepth - additional burn depth dem
    //float bufferWidth - burn buffer width
    //taperPower - power factor of the taper; 0 burns the whole buffer to the full depth
    {
        // Stays null until the output grid is built, so an exception before that makes the final
        // return yield null. Once built, the grid holds distances first and elevations afterwards.
        FloatGrid result = null;
        int row, col;
        float value;
        
        FormMain mainForm = AppContext.MainForm;
        try
        {
            AppHelpers.ShowWaitCursor();
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("8834"), 28);
            
            // Clamping to 0 sends a negative taper into the full-depth branch below.
            if (taperPower < 0f) //don't allow negative taper
            {
                taperPower = 0f;
            }
            
            // cellSize and cellWidth both come from CellWidth; only the horizontal cell size feeds
            // the distances and the taper.
            double cellSize = dem.CellWidth();
            int height = dem.Rows();
            int width = dem.Columns();
            double cellWidth = dem.CellWidth();
            dem.CellHeight();
            // A buffer narrower than one cell is widened to one cell, so the half-width passed to
            // the distance pass is at least half a cell.
            if ((double)bufferWidth < cellSize)
            {
                bufferWidth = (float)cellSize;
            }
            // The far value fill is the "not yet reached" start value that ComputeBufferDistance
            // compares against.
            result = new FloatGrid(dem, 9.999999E+06f);
            // Cells covered by a buffer polygon become 1; all other cells stay 0.
            FloatGrid mask = new FloatGrid(dem, 0f);
            mainForm.Step(3);
            // The rasterized band is only 0.7 cell on each side of a line, not bufferWidth;
            // bufferWidth only limits how far the distance pass reaches.
            if (!this.RasterizeBuffers(lineLayer, mask, (float)cellWidth))
            {
                return null;
            }

            mainForm.IncrementProgress();

            if (taperPower > 0f)
            {

                // After this call, result holds 0 on mask cells and the map-unit distance for
                // cells nearer than half the buffer width. Cells farther away are cleared.
                if (!this.ComputeBufferDistance(mask, result, bufferWidth / 2f))
                {
                    return null;
                }
                mainForm.SetRange(8, 1);

                double distance;
                for (row = 0; row < height; row++)
                {
                    for (col = 0; col < width; col++)
                    {
                        if (!dem.IsNoData(col, row))
                        {
                            distance = (double)result.GetValue(col, row);
                            value = dem.GetValue(col, row);
                            // Example with cellSize 10 and burnDepth 2: at distance 0 the factor
                            // is 1 and the cell drops by 2. At distance 10 with taper 1 the factor
                            // is 10/20 = 0.5, so it drops by 1; with taper 2 it is 0.25, a drop of
                            // 0.5. Larger tapers narrow the trough.
                            value = (float)((double)value - Math.Pow(cellSize / (cellSize + distance), taperPower) * burnDepth);
                            result.SetValue(col, row, value);
                        }
                        else
                        {
                            // No-data elevations stay no-data in the output instead of keeping a
                            // distance value.
                            result.ClearCell(col, row);
                        }
                    }
                }

            }
            else
            {
                //burn every cell inside the buffer to the full depth
                for (row = 0; row < height; row++)
                {
                    for (col = 0; col < width; col++)
                    {
                        if (!dem.IsNoData(col, row))
                        {
                            // No distance pass runs here: only mask cells are lowered, and every
                            // valid cell overwrites the far-value fill.
                            if (mask.GetValue(col, row) > 0f)
                            {
                                value = dem.GetValue(col, row);
                                value -= burnDepth;
                                result.SetValue(col, row, value);
                            }
                            else
                            {
                                result.SetValue(col, row, dem.GetValue(col, row));
                            }
                        }
                        else
                        {
                            result.ClearCell(col, row);
                        }
                    }
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            // After the dialog, execution falls through to the final return, which yields the grid
            // built so far, or null.
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Runs on every path, including the early null returns, so the progress bar and cursor
            // are always reset.
            mainForm.CloseBar();
            AppHelpers.ResetCursor();
        }
        return result;
    }

    //*lower the surface linearly towards the lines inside the buffer
    //*and drop the line cells themselves by an extra depth
    public FloatGrid ApplyRampAdjustment(FloatGrid dem, TGIS_LayerVector lineLayer, float burnDepth, float dropDepth, double bufferWidth)
    {
        FloatGrid result = null;
        int row, col;
        FormMain mainForm = AppContext.MainForm;
        double cellSize;
        FloatGrid mask;
        int height, width;
        float halfWidth;
        float distance, value;
        string caption = Localizer2.GetLocalizedString("8834");
        try
        {
            AppHelpers.ShowWaitCursor();
            mainForm.SetProgressBar(caption, 28);
            height = dem.Rows();
            width = dem.Columns();
            cellSize = dem.CellWidth();
            dem.CellHeight();
            if (bufferWidth < cellSize)
            {
                bufferWidth = cellSize;
            }
            // halfWidth is both the distance cutoff and the length of the ramp; a buffer clamped
            // to one cell gives a ramp half a cell long.
            halfWidth = (float)(bufferWidth / 2d);
            result = new FloatGrid(dem, 9.999999E+06f);
            mask = new FloatGrid(dem, 0f);
            mainForm.Step(1);
            // Unlike ApplyDistanceDecay, a failure here returns the input dem object itself rather
            // than null.
            if (!this.RasterizeBuffers(lineLayer, mask, cellSize))
            {
                return dem;
            }
            mainForm.IncrementProgress();
            // result is filled with distances here and overwritten in place with elevations in the
            // loop below.
            if (!this.ComputeBufferDistance(mask, result, halfWidth))
            {
                return dem;
            }
            mainForm.IncrementProgress();

            int counter = 0;
            // Progress ticks once every progressStep + 1 rows. With fewer than 100 rows
            // progressStep is 0, so every row ticks.
            int progressStep = height / 100;
            // The no-data value is changed after the distance pass has already cleared far cells
            // and before the loop clears cells under no-data elevations.
            result.SetNoDataValue(-99999);
            for (row = 0; row < height; row++)
            {
                for (col = 0; col < width; col++)
                {
                    if (!dem.IsNoData(col, row))
                    {
                        distance = result.GetValue(col, row);
                        if (distance < halfWidth)
                        {
                            // Linear ramp example: with halfWidth 15 and burnDepth 3, a cell at
                            // distance 5 drops by 3 × 10/15 = 2, and a cell at distance 0 drops by
                            // the full 3.
                            value = dem.GetValue(col, row) - burnDepth * (halfWidth - distance) / halfWidth;
                        }
                        else
                        {
                            value = dem.GetValue(col, row);
                        }
                        // Mask cells are exactly 0 because ComputeBufferDistance skips
                        // non-positive values when converting, so this exact comparison picks out
                        // the rasterized band. Those cells lose burnDepth plus dropDepth.
                        if (distance == 0f) //cell on the line itself
                        {
                            value -= dropDepth;
                        }
                        result.SetValue(col, row, value);
                    }
                    else
                    {
                        result.ClearCell(col, row);
                    }
                }
                counter++;
                if (counter > progressStep)
                {
                    counter = 0;
                    mainForm.IncrementProgress();
                }
            }
            mask.Release();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            mainForm.CloseBar();
            AppHelpers.ResetCursor();
        }
        return result;
    }

    /// <summary>
    /// Returns the largest absolute elevation difference between the first and last vertex of any
    /// polyline part, sampled at the grid cells containing those vertices. Example: a part starting
    /// on a cell of 120.5 and ending on 118.0 contributes 2.5. Parts with fewer than two points, or
    /// with an endpoint outside the grid or on no-data, contribute nothing; an empty layer gives 0.
    /// </summary>
    private float GetMaxEndpointDrop(TGIS_LayerVector lineLayer, FloatGrid grid)
    {
        List<TGIS_Point>[] parts;
        System.Drawing.Point point;
        List<long> shapeIds;
        float result = 0f;
        try
        {
            shapeIds = AppHelpers.GetAllShapeIds(lineLayer);
            if (shapeIds.Count == 0)
            {
                return 0f;
            }
            float startValue;
            float drop;
            for (int i = 0; i < shapeIds.Count; i++)
            {
                // Null entries in parts are skipped below together with parts that have fewer than
                // two points.
                parts = AppHelpers.GetShapeParts(lineLayer.GetShape(shapeIds[i]).MakeEditable());
                for (int j = 0; j < parts.Length; j++)
                {
                    if (parts[j] != null && parts[j].Count >= 2)
                    {
                        point = grid.ToPixel(parts[j][0]);
                        // The end vertex is only sampled once the start vertex has given a valid
                        // value.
                        if (grid.IsInside(point.X, point.Y) && !grid.IsNoData(point.X, point.Y))
                        {
                            startValue = grid.GetValue(point.X, point.Y);
                            point = grid.ToPixel(parts[j][parts[j].Count - 1]);
                            if (grid.IsInside(point.X, point.Y) && !grid.IsNoData(point.X, point.Y))
                            {
                                drop = Math.Abs(grid.GetValue(point.X, point.Y) - startValue);
                                if (drop > result)
                                {
                                    result = drop;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch
        {
        }
        // Any exception ends the scan silently, and the largest drop found up to that point is
        // returned.
        return result;
    }

    /// <summary>
    /// Buffers every line, split into pieces of at most 18 cells, and marks the cells covered by
    /// the buffers with 1 in mask. It returns false for an empty layer or, after showing a dialog,
    /// on an exception. The cellSize argument sets the buffer distance, while the piece length uses
    /// the grid's own CellWidth.
    /// </summary>
    private bool RasterizeBuffers(TGIS_LayerVector lineLayer, FloatGrid mask, double cellSize)
    {
        PolygonRasterizer rasterizer = new PolygonRasterizer();
        // Every polygon processed in the parallel loop writes into this one grid.
        rasterizer.grid = mask;
        int i;
        int part;
        int partSize;
        int partCount;
        List<long> shapeIds;
        int count;
        
        try
        {
            // Example: cellSize 10 gives a 7-unit buffer on each side, a band 14 units or 1.4
            // cells wide.
            double bufferDistance = (double)cellSize * 0.7; //buffer smooth fudge
            shapeIds = AppHelpers.GetAllShapeIds(lineLayer);
            if (shapeIds.Count == 0)
            {
                return false;
            }

            count = 0;
            List<TGIS_Shape> shapes = new List<TGIS_Shape>();

            //explode all multi part polylines into separate shapes
            for (i = 0; i < shapeIds.Count; i++)
            {
                TGIS_Shape shape = lineLayer.GetShape(shapeIds[i]);
                shape = shape.MakeEditable();
                partCount = shape.GetNumParts();
                // A single-part shape goes in as the editable shape itself; a multipart shape
                // becomes one new arc per part. Shapes with zero parts add nothing.
                if (partCount == 1)
                {
                    shapes.Add(shape);
                }
                else
                {
                    for (part = 0; part < partCount; part++)
                    {
                        partSize = shape.GetPartSize(part);
                        // Parts with fewer than two points cannot form a segment and are dropped.
                        if (partSize >= 2)
                        {
                            TGIS_ShapeArc arc = new TGIS_ShapeArc();
                            arc.Reset();
                            arc.Lock(TGIS_Lock.Extent);
                            arc.AddPart();
                            for (int k = 0; k < partSize; k++)
                            {
                                TGIS_Point point = shape.GetPoint(part, k);
                                arc.AddPoint(point);
                            }
                            arc.Unlock();
                            shapes.Add(arc);
                        }
                    }
                }
            }

            double length = 0;
            int pointCount;
            double segmentLength;
            List<TGIS_Point> points;
            TGIS_Shape segmentShape;
            
            // Example: cell width 10 gives pieces of at most 180 units.
            double maxSegmentLength = rasterizer.grid.CellWidth() * 18; // segment length
            
            TGIS_Topology topology = new TGIS_Topology();
            rasterizer.polygons = new List<TGIS_ShapePolygon>();
            for (i = 0; i < shapes.Count; i++)
            {
                TGIS_Shape shape = shapes[i];
                List<double> segmentLengths = new List<double>();
                length = shape.Length();

                // Example: length 450 with a 180 maximum gives [180, 180, 90], and length exactly
                // 360 gives [180, 180]. A zero-length shape gives no pieces and falls to the else
                // branch, which buffers it whole.
                for (; length > maxSegmentLength; length -= maxSegmentLength)
                {
                    segmentLengths.Add(maxSegmentLength);
                }

                if (length > 0)
                {
                    segmentLengths.Add(length);
                }

                if (segmentLengths.Count > 1) //split into segments of the maximum length
                {
                    
                    // Only part 0 is read, which holds every point because every shape in the list
                    // has one part by now.
                    pointCount = shape.GetNumPoints();
                    points = new List<TGIS_Point>();

                    for (part = 0; part < pointCount; part++)
                    {
                        points.Add(shape.GetPoint(0, part));
                    }
                    TGIS_Point startPoint = points[0];

                    // startPoint and pointIndex are passed by ref, so the values one SplitPolyline
                    // call leaves behind carry into the next call.
                    int pointIndex = 1;

                    for (part = 0; part < segmentLengths.Count; part++)
                    {

                        segmentLength = segmentLengths[part];
                        List<TGIS_Point> segmentPoints = FormShapeSplit.SplitPolyline(points, ref startPoint, segmentLength, ref pointIndex);

                        segmentShape = new TGIS_ShapeArc();
                        AppHelpers.SetShapePoints(segmentShape, segmentPoints.ToArray());
                        // Each piece is buffered on its own and becomes a separate polygon and a
                        // separate parallel work item.
                        shape = topology.MakeBuffer(segmentShape, bufferDistance);
                        
                        rasterizer.polygons.Add(shape.AsPolygon());
                        
                    }
                }
                else
                {
                    shape = topology.MakeBuffer(shape, bufferDistance);
                    rasterizer.polygons.Add(shape.AsPolygon());
                }
            }

            ((TGIS_ObjectDisposable)topology).Dispose();
            topology = null;
            

            //rasterize the buffers in multiple threads
            count = rasterizer.polygons.Count;

            // Each index rasterizes one polygon on a thread-pool thread. All of them write into
            // the same mask grid, and every write stores 1.
            Parallel.For(0, count, rasterizer.MarkPolygon);
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
    }

    /// <summary>
    /// Computes, for each cell, the distance to the nearest mask cell. Two raster sweeps propagate
    /// squared distances in cell units, together with the column and row offsets back to the source
    /// cell. A final pass converts them to map units and clears cells at or beyond maxDistance.
    /// distance must arrive pre-filled with 9.999999E+06; mask cells become sources at 0.
    /// </summary>
    private bool ComputeBufferDistance(FloatGrid mask, FloatGrid distance, double maxDistance)
    {
        try
        {
            int row, col;
            float current, best;
            
            float increment = 0f;
            int bestIndex;
            float farValue = 9.999999E+06f;
            // Directions 0–3 are left, upper-left, up and upper-right, the neighbors already
            // visited in a top-down, left-to-right sweep. Directions 4–7 are right, lower-right,
            // down and lower-left, used by the reverse sweep.
            int[] offsetX = new int[] { -1, -1, 0, 1, 1, 1, 0, -1 };
            int[] offsetY = new int[] { 0, -1, -1, -1, 0, 1, 1, 1 };
            // A step in a direction adds 1 to the column or row count when it moves along that
            // axis, otherwise 0.
            int[] stepX = new int[] { 1, 1, 0, 1, 1, 1, 0, 1 };
            int[] stepY = new int[] { 0, 1, 1, 1, 0, 1, 1, 1 };
            int direction;
            int height;
            int width;
            
            double cellSize = mask.CellWidth();
            height = mask.Rows();
            width = mask.Columns();
            FormMain mainForm = AppContext.MainForm;
            int progressStep;
            int counter;
            
            // Per cell, these hold the column and row offsets to the source its current distance
            // came from; the exact squared-distance increment needs them.
            FloatGrid countX = new FloatGrid();
            countX.Configure(mask.Columns(), mask.Rows(), cellSize, mask.CellHeight(), 0f);
            FloatGrid countY = new FloatGrid();
            countY.Configure(mask.Columns(), mask.Rows(), cellSize, mask.CellHeight(), 0f);

            for (row = 0; row < height; row++)
            {
                for (col = 0; col < width; col++)
                {
                    if (mask.GetValue(col, row) > 0f)
                    {
                        distance.SetValue(col, row, 0f);
                    }
                }
            }
            
            mainForm.IncrementProgress();
            progressStep = height / 100;
            counter = 0;
            
            for (row = 0; row < height; row++)
            {
                for (col = 0; col < width; col++)
                {
                    current = distance.GetValue(col, row);
                    // Source cells keep 0 and are never relaxed.
                    if (current == 0f)
                    {
                        continue;
                    }
                    best = farValue;
                    bestIndex = -1;
                    for (direction = 0; direction <= 3; ++direction)
                    {
                        int neighborCol = col + offsetX[direction];
                        int neighborRow = row + offsetY[direction];
                        if (distance.IsNoData(neighborCol, neighborRow))
                        {
                            continue;
                        }
                        float neighborValue = distance.GetValue(neighborCol, neighborRow); //neighbor's squared distance to the nearest line cell (similar to a raster edt)
                        
                        switch (direction)
                        {
                            case 0:
                                {
                                    // A step along x from a neighbor dx columns from its source
                                    // gives (dx+1)² = dx² + 2dx + 1. Adding 2dx + 1 therefore
                                    // yields the exact squared distance: next to a source 0 + 1 =
                                    // 1, one cell further 1 + 3 = 4.
                                    increment = 2f * countX.GetValue(neighborCol, neighborRow) + 1f;
                                    break;
                                }
                            case 1:
                                {
                                    // Diagonal step: (dx+1)² + (dy+1)² − dx² − dy² = 2(dx + dy +
                                    // 1). From a source this gives 2, that is √2 cells.
                                    increment = 2f * (countX.GetValue(neighborCol, neighborRow) + countY.GetValue(neighborCol, neighborRow) + 1f);
                                    break;
                                }
                            case 2:
                                {
                                    increment = 2f * countY.GetValue(neighborCol, neighborRow) + 1f;
                                    break;
                                }
                            case 3:
                                {
                                    increment = 2f * (countX.GetValue(neighborCol, neighborRow) + countY.GetValue(neighborCol, neighborRow) + 1f);
                                    break;
                                }
                        }
                        
                        neighborValue += increment; //neighbor distance plus the incremental distance to the center pixel
                        if (neighborValue < best)
                        {
                            best = neighborValue;
                            bestIndex = direction;
                        }
                    }
                    // If all four neighbors are no-data, best stays at farValue. Because both
                    // callers pre-fill with that value, it is never below current, so bestIndex −1
                    // is never used to index.
                    if (best < current)
                    {
                        distance.SetValue(col, row, best);
                        int i = col + offsetX[bestIndex];
                        int j = row + offsetY[bestIndex];
                        // The cell inherits the winning neighbor's offsets plus that direction's
                        // step.
                        countX.SetValue(col, row, countX.GetValue(i, j) + stepX[bestIndex]);
                        countY.SetValue(col, row, countY.GetValue(i, j) + stepY[bestIndex]);
                    }
                }
                counter++;
                if (counter > progressStep)
                {
                    counter = 0;
                    mainForm.IncrementProgress();
                }
            }
            
            // The reverse sweep lets distances flow up and left from sources below and to the
            // right, which the first sweep could not reach.
            for (row = height - 1; row >= 0; --row)
            {
                for (col = width - 1; col >= 0; --col)
                {
                    current = distance.GetValue(col, row);
                    if (current == 0f)
                    {
                        continue;
                    }
                    best = farValue;
                    bestIndex = -1;
                    for (direction = 4; direction <= 7; ++direction)
                    {
                        int neighborCol = col + offsetX[direction];
                        int neighborRow = row + offsetY[direction];
                        if (distance.IsNoData(neighborCol, neighborRow))
                        {
                            continue;
                        }
                        float neighborValue = distance.GetValue(neighborCol, neighborRow); //neighbor's squared distance to the nearest line cell (similar to a raster edt)

                        switch (direction)
                        {
                            case 4:
                                {
                                    increment = 2f * countX.GetValue(neighborCol, neighborRow) + 1f;
                                    break;
                                }
                            case 5:
                                {
                                    increment = 2f * (countX.GetValue(neighborCol, neighborRow) + countY.GetValue(neighborCol, neighborRow) + 1f);
                                    break;
                                }
                            case 6:
                                {
                                    increment = 2f * countY.GetValue(neighborCol, neighborRow) + 1f;
                                    break;
                                }
                            case 7:
                                {
                                    increment = 2f * (countX.GetValue(neighborCol, neighborRow) + countY.GetValue(neighborCol, neighborRow) + 1f);
                                    break;
                                }
                        }
                        
                        neighborValue += increment; //neighbor distance plus the incremental distance to the center pixel
                        if (neighborValue < best)
                        {
                            best = neighborValue;
                            bestIndex = direction;
                        }
                    }
                    if (best < current)
                    {
                        distance.SetValue(col, row, best);
                        int i = col + offsetX[bestIndex];
                        int j = row + offsetY[bestIndex];
                        countX.SetValue(col, row, countX.GetValue(i, j) + stepX[bestIndex]);
                        countY.SetValue(col, row, countY.GetValue(i, j) + stepY[bestIndex]);
                    }
                }
                counter++;
                if (counter > progressStep)
                {
                    counter = 0;
                    mainForm.IncrementProgress();
                }
            }
            
            for (row = 0; row < height; row++)
            {
                for (col = 0; col < width; col++)
                {
                    current = distance.GetValue(col, row);
                    // Sources hold 0 and stay exactly 0; ApplyRampAdjustment's equality test
                    // relies on that.
                    if ((double)current <= 0.0)
                    {
                        continue;
                    }
                    // Example: a squared distance of 5 (offsets 2 and 1) with cellSize 10 gives √5
                    // × 10 ≈ 22.4 map units. Only the cell width is used for scaling.
                    current = (float)(Math.Sqrt((double)current) * cellSize);
                    if ((double)current < maxDistance)
                    {
                        distance.SetValue(col, row, current);
                    }
                    else
                    {
                        distance.ClearCell(col, row);
                    }
                }
                // counter carries over from the earlier sweeps without being reset.
                counter++;
                if (counter > progressStep)
                {
                    counter = 0;
                    mainForm.IncrementProgress();
                }
            }
            
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
    }

    /// <summary>
    /// Carries the polygon list and the target grid into Parallel.For; MarkPolygon is the per-index
    /// loop body.
    /// </summary>
    private sealed class PolygonRasterizer
    {
        public List<TGIS_ShapePolygon> polygons;

        public FloatGrid grid;

        internal void MarkPolygon(int polygonIndex)
        {
            // Each collected sample's index gives the column in X and the row in Y of a cell to
            // mark.
            List<SamplePoint> list = InverseDistanceSampler.CollectPointsInside(this.polygons[polygonIndex], this.grid, false);
            int num = 0;
            while (num < list.Count)
            {
                this.grid.SetValue(list[num].index.X, list[num].index.Y, 1f);
                num++;
            }
        }
    }

}
