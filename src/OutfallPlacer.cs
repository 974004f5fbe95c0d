/*
 * Moves the points of a vector layer off no-data or low ground by following a flow-direction grid
 * downhill, one cell per pass. The walk continues until every point still on the grid stands on a
 * cell with data and elevation of at least 1, or has been marked invalid. An invalid point left on
 * a no-data cell with at most three neighbours that IsFlowingInto reports jumps to the highest
 * accumulation cell in a window around it. Each moved point is then rewritten at its cell centre,
 * and on SWMM layers its X and Y attributes and connected links are updated. TryFindOutlet and
 * TryFindOutletFrom run the same walk for a single point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PCSWMM;
using PCSWMM.LyrProp;

using TatukGIS.NDK;

internal class OutfallPlacer
{
    internal void PlaceOutfalls(FloatGrid directionGrid, FloatGrid elevationGrid, FloatGrid accumulationGrid, string layerName)
    {
        //Get shapefile and shape list
        TGIS_LayerVector shp = (TGIS_LayerVector)AppContext.MainForm.GisViewer.Get(layerName);
        TGIS_Shape shape;
        // uidList, ptList, ptStatus and rowCol are parallel, so index i ties one shape id to its
        // cell and status throughout.
        List<long> uidList = AppHelpers.GetAllShapeIds(shp);
        List<TGIS_Point> ptList = new List<TGIS_Point>();

        //Get list of points
        for (int i = 0; i < uidList.Count; i++)
        {
            shape = shp.GetShape(uidList[i]);

            // Only the first point of the first part is read, so each shape is treated as one
            // location.
            TGIS_Point point = shape.GetPoint(0, 0);
            ptList.Add(point);
        }
        // An empty layer returns before any grid is read.
        if (ptList.Count == 0) { return; }

        //Loop through points trying to move to lowest surounding elevation

        int[] x2 = new int[] { -99, 0, -1, -1, -1, 0, 1, 1, 1 };
        // Direction codes 1 to 8 index these offsets; slot 0 holds -99 and is never read, because
        // codes outside 1 to 8 are rejected first. For code 3, y2[3] = 0 is added to the cell's X
        // and x2[3] = -1 to its Y.
        int[] y2 = new int[] { -99, 1, 1, 0, -1, -1, -1, 0, 1 };
        int numCols = elevationGrid.Columns();
        int numRows = elevationGrid.Rows();
        int numValidNow = ptList.Count;

        int dirFlag;
        int row2, col2, inCnt, outCnt;
        int[] ptStatus = new int[numValidNow];                      //0 = not moved, >0 = cells moved, <0 = not valid
        // Cells below this elevation count as unsettled, like no-data cells, both during the walk
        // and in the checks after it.
        int minValidElev = 1;

        for (int i = 0; i < numValidNow; i++) { ptStatus[i] = 0; }

        Point[] rowCol = new Point[numValidNow];
        for (int i = 0; i < numValidNow; i++)
        {
            rowCol[i] = directionGrid.CoordinateToPixel(ptList[i].X, ptList[i].Y);
        }

        bool done = false;
        while (!done)                                                   //continue until all ok
        {
            // Each pass moves every unsettled, still-valid point by at most one cell, so a point
            // that needs five steps settles on the fifth pass.
            for (int i = 0; i < numValidNow; i++)
            {
                Point rc_ = new Point(rowCol[i].X, rowCol[i].Y);
                if (directionGrid.IsInBounds(rc_.X, rc_.Y))         //check if within DEM boundary
                {
                    if (ptStatus[i] >= 0)                                       //make sure still valid to move
                    {
                        float cellElev = elevationGrid.GetValue(rc_.X, rc_.Y);
                        if (elevationGrid.IsNoData(rc_.X, rc_.Y) || cellElev < minValidElev)        //check if this is a no data area or lower than the minimum valid elevation
                        {
                            dirFlag = (int)directionGrid.GetValue(rc_.X, rc_.Y);         //get direction of flow across landscape
                            // Any code outside 1 to 8 is treated as a sink, and the point is
                            // marked invalid instead of moved.
                            if (dirFlag >= 1 && dirFlag <= 8)
                            {
                                //move to next cell
                                row2 = rowCol[i].X + y2[dirFlag];
                                col2 = rowCol[i].Y + x2[dirFlag];
                                // A step that would leave the grid marks the point invalid, and
                                // the point keeps its last cell.
                                if (row2 >= 0 && col2 >= 0 && row2 < numCols && col2 < numRows)
                                {
                                    rowCol[i].X = row2; rowCol[i].Y = col2;
                                    ptStatus[i]++;
                                }
                                else
                                {
                                    ptStatus[i] = -1;       //moved off the grid
                                }
                            }
                            else
                            {
                                ptStatus[i] = -1;       //A sink occured - not valid
                            }
                        }
                    }
                }

            }

            //Check if done
            inCnt = 0; outCnt = 0;
            // A point counts as settled when its cell has data and elevation of at least 1, or
            // when it is invalid. Points outside the grid are left out of both counts, so they
            // never keep the loop running.
            for (int i = 0; i < numValidNow; i++)
            {
                Point rc_ = new Point(rowCol[i].X, rowCol[i].Y);
                if (directionGrid.IsInBounds(rc_.X, rc_.Y))     //check if within DEM boundary
                {
                    inCnt++;

                    float elev = elevationGrid.GetValue(rc_.X, rc_.Y);        //check if dem elevation is lower than min valid elev

                    if (elev >= minValidElev && !elevationGrid.IsNoData(rc_.X, rc_.Y))
                    {
                        outCnt++;
                    }
                    else if (ptStatus[i] < 0)
                    {
                        outCnt++;
                    }
                }
            }

            // The loop ends when every in-grid point has settled; if all points lie outside the
            // grid, both counts stay 0 and the first pass ends it.
            if (inCnt == outCnt) { break; }  //done
        }

        //Invalidate moved points that still lie below the minimum valid elevation
        TGIS_Point p2 = new TGIS_Point();
        // A moved point whose final cell is still below 1 becomes invalid, so it is not rewritten
        // unless the recovery below relocates it.
        for (int i = 0; i < numValidNow; i++)
        {
            if (ptStatus[i] > 0)
            {
                Point rc_ = new Point(rowCol[i].X, rowCol[i].Y);
                if (directionGrid.IsInBounds(rc_.X, rc_.Y))
                {
                    float cellElev = elevationGrid.GetValue(rc_.X, rc_.Y);
                    if (cellElev < minValidElev)
                    {
                        ptStatus[i] = -1;
                    }
                }
            }
        }

        for (int i = 0; i < numValidNow; i++)   //Invalid points next
        {
            if (ptStatus[i] < 0)                                    //not valid
            {
                Point rc_ = new Point(rowCol[i].X, rowCol[i].Y);
                // Recovery is tried only for invalid points whose cell lies inside the grid and is
                // no-data in the direction grid.
                if (directionGrid.IsInBounds(rc_.X, rc_.Y) && directionGrid.IsNoData(rc_.X, rc_.Y))     //check if within DEM boundary
                {
                    int cntNull = 0;
                    // Counts the eight neighbours, reached through RasterStrip.DeltaX and DeltaY,
                    // for which IsFlowingInto returns true.
                    for (int j = 1; j <= 8; j++)
                    {
                        int row_ = rc_.Y + RasterStrip.DeltaY[j];
                        int col_ = rc_.X + RasterStrip.DeltaX[j];
                        if (directionGrid.IsFlowingInto(rc_.X, rc_.Y, col_, row_))
                        {
                            cntNull += 1;
                        }
                    }
                    if (cntNull <= 3)
                    {
                        int mw = 10;
                        float val, maxVal = 0;
                        Point pt = new Point();

                        // The window runs from 10 cells before to 9 cells after the point on both
                        // axes, 20 by 20 cells; for a point at (50, 50) that is 40 to 59. Cells
                        // off the grid are skipped, and on ties the strict comparison keeps the
                        // first cell found.
                        for (int row_ = rc_.X - 10; row_ < rc_.X + mw; row_++)
                        {
                            for (int col_ = rc_.Y - mw; col_ < rc_.Y + mw; col_++)
                            {
                                if (directionGrid.IsInBounds(row_, col_))
                                {
                                    val = accumulationGrid.GetValue(row_, col_);
                                    if (val > maxVal)
                                    {
                                        maxVal = val;
                                        pt.X = row_;
                                        pt.Y = col_;
                                    }
                                }
                            }
                        }

                        // When no cell in the window has accumulation above 0 the point stays
                        // invalid; otherwise its status becomes 10, which the final loop treats as
                        // moved.
                        if (maxVal > 0)
                        {
                            ptStatus[i] = mw;
                            rowCol[i].X = pt.X;
                            rowCol[i].Y = pt.Y;
                        }
                    }
                }
            }
        }

        FormMain fm = AppContext.MainForm;
        // Attributes and links are touched only for the SWMM engine and a layer name the main form
        // recognises; the X and Y field lists are fetched once here.
        bool updateAttributes = fm.IsSwmmEngine() && fm.IsKnownLayerName(layerName);
        List<TField> xFields, yFields;
        if (updateAttributes)
        {
            xFields = LayerFieldConfig.GetFieldsByAttribute(shp, "X");
            yFields = LayerFieldConfig.GetFieldsByAttribute(shp, "Y");
        }
        else
        {
            xFields = null;
            yFields = null;
        }

        //Move each relocated point to the centre of its new cell
        for (int i = 0; i < numValidNow; i++)
        {
            // Points with status 0 or below keep their original geometry.
            if (ptStatus[i] > 0)
            {
                directionGrid.CellCenter(rowCol[i].X, rowCol[i].Y, ref p2.X, ref p2.Y);
                shape = shp.GetShape(uidList[i]);
                shape = shape.MakeEditable();
                // The geometry is cleared and rebuilt as one part holding the cell-centre point,
                // with the extent locked while it is rebuilt.
                shape.Reset();
                shape.Lock(TGIS_Lock.Extent);
                shape.AddPart();
                shape.AddPoint(p2);
                shape.Unlock();
                if (updateAttributes)
                {
                    fm.SetShapeAttribute(shape, "X", p2.X, false, xFields, false);
                    fm.SetShapeAttribute(shape, "Y", p2.Y, false, yFields, false);
                    string nodeName = ShapeExtensions.GetName(shape);
                    // The shape's name is looked up as a node id, and each non-null link of that
                    // node is realigned to its end nodes after the move.
                    TNode node = fm.GetProject().FindNodeById(nodeName);
                    if (node != null)
                    {
                        for (int j = 0; j < node.Links.Count; j++)
                        {
                            node.Links[j]?.AlignToNodes();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Passing 0 as maxSteps lifts the step limit, and the reached cell is discarded.
    /// </summary>
    internal static bool TryFindOutlet(FloatGrid directionGrid, FloatGrid elevationGrid, ref TGIS_Point point)
    {
        Point cell;
        return TryFindOutletFrom(directionGrid, elevationGrid, ref point, 0, out cell);
    }

    /// <summary>
    /// Returns true without moving the point when its start cell is inside the grid with elevation
    /// of at least 1. Otherwise it walks downhill as PlaceOutfalls does, and returns true only if
    /// at least one step was taken, the walk did not end invalid, and, when maxSteps is above 0,
    /// the step count stays within it. On success, point becomes the reached cell's centre and cell
    /// holds that cell. On failure, cell stays the start cell, or (0, 0) when a grid is null.
    /// </summary>
    internal static bool TryFindOutletFrom(FloatGrid directionGrid, FloatGrid elevationGrid, ref TGIS_Point point, int maxSteps, out Point cell)
    {
        cell = new Point(0, 0);
        if (directionGrid == null || elevationGrid == null)
        {
            return false;
        }

        int[] x2 = new int[] { -99, 0, -1, -1, -1, 0, 1, 1, 1 };
        int[] y2 = new int[] { -99, 1, 1, 0, -1, -1, -1, 0, 1 };
        int numCols = elevationGrid.Columns();
        int numRows = elevationGrid.Rows();
        int status = 0;
        int minValidElev = 1;

        Point rc_ = directionGrid.CoordinateToPixel(point.X, point.Y);
        cell = rc_;
        // This early test checks elevation only, not the no-data flag.
        if (directionGrid.IsInBounds(rc_.X, rc_.Y) && elevationGrid.GetValue(rc_.X, rc_.Y) >= minValidElev)
        {
            return true;
        }

        //Follow the flow directions until valid ground is reached or the point becomes invalid
        while (true)
        {
            if (directionGrid.IsInBounds(rc_.X, rc_.Y) && status >= 0)
            {
                float cellElev = elevationGrid.GetValue(rc_.X, rc_.Y);
                if (elevationGrid.IsNoData(rc_.X, rc_.Y) || cellElev < minValidElev)
                {
                    int dirFlag = (int)directionGrid.GetValue(rc_.X, rc_.Y);
                    if (dirFlag >= 1 && dirFlag <= 8)
                    {
                        int row2 = rc_.X + y2[dirFlag];
                        int col2 = rc_.Y + x2[dirFlag];
                        if (row2 >= 0 && col2 >= 0 && row2 < numCols && col2 < numRows)
                        {
                            rc_.X = row2;
                            rc_.Y = col2;
                            status++;
                        }
                        else
                        {
                            status = -1;
                        }
                    }
                    else
                    {
                        status = -1;
                    }
                }
            }

            // The walk ends on leaving the grid, on reaching settled ground, or once the status
            // turns invalid.
            if (!directionGrid.IsInBounds(rc_.X, rc_.Y))
            {
                break;
            }
            float elev = elevationGrid.GetValue(rc_.X, rc_.Y);
            if ((elev >= minValidElev && !elevationGrid.IsNoData(rc_.X, rc_.Y)) || status < 0)
            {
                break;
            }
        }

        if (status > 0)
        {
            // With maxSteps 5, a walk that needs 7 steps returns false and leaves point unchanged.
            if (maxSteps > 0 && status > maxSteps)
            {
                return false;
            }
            cell = rc_;
            directionGrid.CellCenter(rc_.X, rc_.Y, ref point.X, ref point.Y);
            return true;
        }
        return false;
    }
}
