/*
 * Closes a sliver triangle against the polygons of a vector layer. The triangle comes as four
 * points, and each consecutive pair is one edge. Process finds the longest edge and the vertex
 * facing it, then projects that vertex onto the edge. When the gap is within tolerance, it first
 * tries to insert the vertex into the polygon whose boundary holds the long edge. If that fails,
 * it moves the vertices near the projected point, in the polygons holding the other two edges,
 * onto that point. Edited polygons are kept as PolygonSnapper objects in a list the caller
 * supplies and shares across calls, so each polygon is wrapped once and keeps every change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.UI.WinForm.Controls;
using PCSWMM.LyrProp;

internal class ArcSnapper
{
    private TGIS_LayerVector layer;

    private double tolerance;

    /// <summary>
    /// Caller-owned list assigned by Process; GetOrCreateSnapper appends to it, so the caller ends
    /// up holding every polygon this instance touched.
    /// </summary>
    private List<PolygonSnapper> snappers;

    private List<TGIS_Point> trianglePoints;

    /// <summary>
    /// Two-point line holding the longest triangle edge, set by FindLongestEdge.
    /// </summary>
    private TGIS_Shape longestEdge;

    private TGIS_Point oppositePoint;

    /// <summary>
    /// Projection of oppositePoint onto longestEdge; it is only set once Process has passed
    /// FindLongestEdge.
    /// </summary>
    internal TGIS_Point closestPoint;

    internal ArcSnapper(TGIS_LayerVector layer, List<TGIS_Point> points, double tolerance)
    {
        // Four points give the three edges 0-1, 1-2 and 2-3; any other count throws.
        bool flag = points == null || points.Count != 4;
        if (flag)
        {
            throw new Exception("This is not a valid triangular.");
        }
        this.layer = layer;
        this.trianglePoints = new List<TGIS_Point>();
        this.trianglePoints.AddRange(points);
        this.tolerance = tolerance;
    }

    internal void Process(List<PolygonSnapper> snappers)
    {
        this.snappers = snappers;
        // A false return means no edge has positive length and nothing is done. The later steps
        // read longestEdge, oppositePoint and closestPoint, so they must run in this order.
        bool flag = !this.FindLongestEdge();
        if (!flag)
        {
            this.ComputeClosestPoint();
            // A gap wider than tolerance is left untouched.
            bool flag2 = this.GetGapDistance() > this.tolerance;
            if (!flag2)
            {
                bool flag3 = this.TryInsertIntoEdgeShape();
                if (!flag3)
                {
                    this.SnapNeighbourEdges();
                }
            }
        }
    }

    /// <summary>
    /// For each end of the long edge, builds the edge running from the opposite vertex to that end
    /// and finds the polygon whose boundary covers it. In that polygon, cleaned vertices within
    /// tolerance of closestPoint are moved onto closestPoint and the shape is written back; these
    /// include its own copy of the opposite vertex.
    /// </summary>
    private void SnapNeighbourEdges()
    {
        List<long> uids = this.GetNearbyShapeIds();
        TGIS_ShapeArc arc = new TGIS_ShapeArc();
        List<TGIS_Point> list = new List<TGIS_Point>();
        list.Add(this.longestEdge.GetPoint(0, 0));
        list.Add(this.longestEdge.GetPoint(0, 1));
        for (int i = 0; i < list.Count; i++)
        {
            AppHelpers.SetShapeLine(arc, this.oppositePoint, list[i]);
            TGIS_Shape shape = this.FindShapeContaining(uids, arc);
            bool flag = shape != null;
            if (flag)
            {
                PolygonSnapper snapper = this.GetOrCreateSnapper(shape);
                bool flag2 = snapper != null && snapper.ReplaceNearPoints(this.closestPoint, this.tolerance);
                if (flag2)
                {
                    snapper.WriteCleanedShape();
                }
            }
        }
    }

    /// <summary>
    /// Keeps the strictly longest edge, so on a tie the first one wins. The opposite vertex is
    /// index num+1, or num-2 when num is 3: edge 0-1 gives point 2, edge 1-2 gives point 3, and
    /// edge 2-3 gives point 1. Returns false when every edge has zero length.
    /// </summary>
    private bool FindLongestEdge()
    {
        int num = 0;
        double maxLength = 0.0;
        this.longestEdge = new TGIS_ShapeArc();
        this.oppositePoint = this.trianglePoints[0];
        bool flag = this.trianglePoints != null && this.trianglePoints.Count == 4;
        bool result;
        if (flag)
        {
            num = -1;
            for (int i = 1; i < this.trianglePoints.Count; i++)
            {
                double num2 = TGIS_Utils.GisPoint2Point(this.trianglePoints[i - 1], this.trianglePoints[i]);
                bool flag2 = num2 > maxLength;
                if (flag2)
                {
                    AppHelpers.SetShapeLine(this.longestEdge, this.trianglePoints[i - 1], this.trianglePoints[i]);
                    maxLength = num2;
                    num = i;
                }
            }
            bool flag3 = num > 0;
            if (flag3)
            {
                int num3 = num + 1;
                bool flag4 = num3 < this.trianglePoints.Count;
                if (flag4)
                {
                    this.oppositePoint = this.trianglePoints[num3];
                    result = true;
                }
                else
                {
                    num3 = num - 2;
                    bool flag5 = num3 >= 0;
                    if (flag5)
                    {
                        this.oppositePoint = this.trianglePoints[num3];
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            else
            {
                result = false;
            }
        }
        else
        {
            result = false;
        }
        return result;
    }

    private void ComputeClosestPoint()
    {
        TGIS_ShapeArc arc = this.longestEdge.AsArc();
        this.closestPoint = ShapeExtensions.GetClosestPointOnArc(arc, this.oppositePoint);
    }

    private double GetGapDistance()
    {
        return TGIS_Utils.GisPoint2Point(this.closestPoint, this.oppositePoint);
    }

    private List<long> GetNearbyShapeIds()
    {
        // A square with half-side tolerance around the opposite vertex is merged with the long
        // edge's extent, so the query finds polygons touching either one.
        TGIS_Extent extent = new TGIS_Extent(this.oppositePoint.X - this.tolerance, this.oppositePoint.Y - this.tolerance, this.oppositePoint.X + this.tolerance, this.oppositePoint.Y + this.tolerance);
        extent = TGIS_Utils.GisMaxExtent(extent, this.longestEdge.Extent);
        return VectorLayerExtensions.GetShapeIdsInExtent(this.layer, extent);
    }

    /// <summary>
    /// Inserts the opposite vertex between the long edge's two points in the polygon holding that
    /// edge, and writes the shape back on success. It fails when no polygon holds the edge, or when
    /// that polygon's cleaned vertices do not contain the edge's start and end consecutively in
    /// that order.
    /// </summary>
    private bool TryInsertIntoEdgeShape()
    {
        List<long> uids = this.GetNearbyShapeIds();
        TGIS_Shape shape = this.FindShapeContaining(uids, this.longestEdge);
        PolygonSnapper snapper = this.GetOrCreateSnapper(shape);
        bool flag = snapper == null;
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            bool flag2 = snapper.InsertPoint(this.longestEdge, this.oppositePoint);
            if (flag2)
            {
                snapper.WriteCleanedShape();
                result = true;
            }
            else
            {
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the first polygon whose boundary, intersected with the segment, has a length within
    /// tolerance/10 of the segment's own length, meaning the boundary runs along the whole segment.
    /// For example, tolerance 5 allows a difference of 0.5. Returns null when no polygon qualifies.
    /// </summary>
    private TGIS_Shape FindShapeContaining(List<long> uids, TGIS_Shape segment)
    {
        TGIS_Shape shape = null;
        double num = segment.Length();
        for (int i = 0; i < uids.Count; i++)
        {
            shape = this.layer.GetShape(uids[i]);
            TGIS_ShapeArc shapeToMerge = shape.AsArc();
            TGIS_Shape common = AppHelpers.SharedTopology().Combine(shapeToMerge, segment, TGIS_TopologyCombineType.Intersection);
            bool flag = common == null;
            if (!flag)
            {
                bool flag2 = Math.Abs(common.Length() - num) < this.tolerance / 10.0;
                if (flag2)
                {
                    return shape;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Reuses the snapper already in the list with the same uid. Otherwise it wraps the polygon,
    /// fills its cleaned vertices through SnapPoints with a fresh shared-point list, and adds it. A
    /// null shape yields null.
    /// </summary>
    private PolygonSnapper GetOrCreateSnapper(TGIS_Shape shape)
    {
        PolygonSnapper snapper = null;
        bool flag = shape != null;
        if (flag)
        {
            int i;
            for (i = 0; i < this.snappers.Count; i++)
            {
                bool flag2 = this.snappers[i].shapeUid == shape.Uid;
                if (flag2)
                {
                    snapper = this.snappers[i];
                    break;
                }
            }
            bool flag3 = snapper == null;
            if (flag3)
            {
                snapper = new PolygonSnapper(this.layer, shape);
                snapper.SnapPoints(this.tolerance, null);
                this.snappers.Add(snapper);
            }
        }
        return snapper;
    }
}
