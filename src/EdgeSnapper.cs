/*
 * Tests whether a shape that crosses a boundary shape exactly once meets a side condition at that
 * crossing. The constructor stores the boundary's vertex lists, a visibility flag and the project.
 * IsSnappable first finds the single crossing. It then calls FindEdge, which sets edgeStart to the
 * start vertex of the boundary segment holding the crossing, and passes that vertex and the
 * crossing to smethod_27. A second EdgeSnapper over the other shape supplies a reference point.
 * Two smethod_28 results are compared by distance to that point.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class EdgeSnapper
{
    private TGIS_Shape boundaryShape;

    private List<TGIS_Point>[] parts;

    /// <summary>
    /// Set only by FindEdge when it finds a match, so it is valid only after FindEdge returns true.
    /// </summary>
    private TGIS_Point edgeStart;

    private bool mapOption;

    private PCSWMM.TProject project;

    internal EdgeSnapper(TGIS_Shape shape)
    {
        boundaryShape = shape;
        parts = AppHelpers.GetShapeParts(shape);
        // Read once here, so later changes to that panel's visibility do not reach this instance.
        mapOption = AppContext.MainForm.MapPanel.method_12().Visible;
        project = AppContext.MainForm.GetProject();
    }

    internal bool IsSnappable(TGIS_Shape shape)
    {
        TGIS_Point point;
        double num;
        // Zero crossings, or two or more, give false.
        if (TryGetSingleCrossing(shape, out TGIS_Point crossing))
        {
            if (FindEdge(crossing))
            {
                num = MapControl.smethod_27(edgeStart, crossing, mapOption);
                EdgeSnapper other = new EdgeSnapper(shape);
                if (other.FindEdge(crossing))
                {
                    point = other.edgeStart;
                }
                else
                {
                    // If the crossing lies on no segment of the other shape, its first vertex is
                    // the reference point.
                    point = shape.GetPoint(0, 0);
                }
                double value = TGIS_Utils.GisPoint2Point(crossing, point);
                TGIS_Point firstSide = MapControl.smethod_28(crossing, num, value, true, true, project);
                TGIS_Point secondSide = MapControl.smethod_28(crossing, num, value, false, true, project);
                // Equal distances return false.
                if (TGIS_Utils.GisPoint2Point(firstSide, point) > TGIS_Utils.GisPoint2Point(secondSide, point))
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    private bool FindEdge(TGIS_Point point)
    {
        int i = 0;
        while (i < parts.Length)
        {
            // Starting at 1 pairs each vertex with the one before it, so a part with fewer than
            // two points adds no segments. The first matching segment in part order wins.
            for (int j = 1; j < parts[i].Count; j++)
            {
                if (IsOnSegment(point, parts[i][j - 1], parts[i][j]))
                {
                    edgeStart = parts[i][j - 1];
                    return true;
                }
            }
            i++;
        }
        return false;
    }

    private bool IsOnSegment(TGIS_Point point, TGIS_Point start, TGIS_Point end)
    {
        if (IsInBounds(point, start, end))
        {
            double slope = GetSlope(start, end);
            // Slope from the point to the end must match the segment slope within 0.01. Example:
            // start (0,0), end (10,5) gives slope 0.5, and point (4,2) gives 3/6 = 0.5, so it
            // matches.
            if (Math.Abs(GetSlope(point, end) - slope) < 0.01)
            {
                return true;
            }
        }
        return false;
    }

    private bool IsInBounds(TGIS_Point point, TGIS_Point start, TGIS_Point end)
    {
        double minX = Math.Min(start.X, end.X);
        double maxX = Math.Max(start.X, end.X);
        double minY = Math.Min(start.Y, end.Y);
        double maxY = Math.Max(start.Y, end.Y);
        // The 1E-06 padding keeps points on horizontal or vertical segments inside the box despite
        // rounding.
        double tol = 1E-06;
        return minX - tol <= point.X && point.X <= maxX + tol && minY - tol <= point.Y && point.Y <= maxY + tol;
    }

    private double GetSlope(TGIS_Point start, TGIS_Point end)
    {
        double dx = end.X - start.X;
        double dy = end.Y - start.Y;
        // A near-zero run returns 0 instead of dividing by it.
        if (Math.Abs(dx) < 1E-06)
        {
            return 0.0;
        }
        return Math.Round(dy / dx, 6);
    }

    private bool TryGetSingleCrossing(TGIS_Shape shape, out TGIS_Point crossing)
    {
        TGIS_PointList pointList = boundaryShape.GetCrossings(shape);
        if (pointList != null)
        {
            if ((pointList).Count == 1)
            {
                crossing = pointList[0];
                return true;
            }
        }
        crossing = default(TGIS_Point);
        return false;
    }
}
