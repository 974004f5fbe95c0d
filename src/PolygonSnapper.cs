/*
 * Holds one polygon's vertices twice: originalPoints as read at construction and cleanedPoints as
 * edited. SnapPoints rebuilds cleanedPoints from the originals by dropping close neighbours and
 * pulling vertices onto points shared between polygons. ReplaceNearPoints and InsertPoint then
 * edit cleanedPoints further. Nothing reaches the shape until WriteCleanedShape, and
 * RestoreOriginalShape writes originalPoints back to the layer's shape with the same uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.UI.WinForm.Controls;
using PCSWMM.LyrProp;

public class PolygonSnapper
{
    internal long shapeUid;

    internal TGIS_LayerVector layer;

    internal List<TGIS_Point> originalPoints;

    internal List<TGIS_Point> cleanedPoints;

    private TGIS_Shape shape;

    /// <summary>
    /// Set by SnapPoints and InsertPoint when a vertex is dropped, moved or added;
    /// ReplaceNearPoints does not touch it.
    /// </summary>
    private bool changed;

    internal bool IsChanged()
    {
        return this.changed;
    }

    internal PolygonSnapper(TGIS_LayerVector layer, TGIS_Shape shape)
    {
        this.shapeUid = shape.Uid;
        this.layer = layer;
        this.cleanedPoints = new List<TGIS_Point>();
        this.shape = shape;
        this.changed = false;
        this.ReadOriginalPoints(shape);
    }

    private void ReadOriginalPoints(TGIS_Shape source)
    {
        this.originalPoints = new List<TGIS_Point>();
        int numPoints = source.GetNumPoints();
        source.Lock(TGIS_Lock.Projection);
        for (int i = 0; i < numPoints; i++)
        {
            TGIS_Point point = source.GetPoint(0, i);
            this.originalPoints.Add(point);
        }
        source.Unlock();
    }

    /// <summary>
    /// sharedPoints carries points from one polygon to the next. A vertex is replaced by the first
    /// shared point that lies inside the extent grown by tolerance and is nearer than tolerance; a
    /// vertex matching none is added to the list for later calls. A vertex closer than tolerance to
    /// the last kept vertex is dropped. For example, with tolerance 0.5, the points (0,0), (0.2,0),
    /// (3,0) drop (0.2,0) and compare (3,0) against (0,0). Fewer than three originals leave
    /// cleanedPoints empty.
    /// </summary>
    internal void SnapPoints(double tolerance, List<TGIS_Point> sharedPoints)
    {
        this.cleanedPoints.Clear();
        if (this.originalPoints == null || this.originalPoints.Count < 3)
        {
            return;
        }
        TGIS_Extent shapeExtent = this.shape.Extent;
        shapeExtent.XMax += tolerance;
        shapeExtent.XMin -= tolerance;
        shapeExtent.YMax += tolerance;
        shapeExtent.YMin -= tolerance;
        if (sharedPoints == null)
        {
            sharedPoints = new List<TGIS_Point>();
        }
        TGIS_Point prev = this.originalPoints[0];
        for (int i = 0; i < this.originalPoints.Count; i++)
        {
            TGIS_Point point = this.originalPoints[i];
            if (i > 0 && TGIS_Utils.GisPoint2Point(point, prev) < tolerance)
            {
                this.changed = true;
            }
            else
            {
                int num;
                for (num = 0; num < sharedPoints.Count; num++)
                {
                    if (this.IsInExtent(shapeExtent, sharedPoints[num]) && this.IsNearPoint(point, sharedPoints[num], tolerance))
                    {
                        point = sharedPoints[num];
                        this.changed = true;
                        break;
                    }
                }
                // The loop ran out without a match, so this vertex becomes a shared point.
                if (num >= sharedPoints.Count)
                {
                    sharedPoints.Add(point);
                }
                this.cleanedPoints.Add(point);
                prev = point;
            }
        }
    }

    private bool IsInExtent(TGIS_Extent extent, TGIS_Point point)
    {
        bool result = point.X >= extent.XMin && point.X <= extent.XMax && point.Y >= extent.YMin && point.Y <= extent.YMax;
        return result;
    }

    private bool IsNearPoint(TGIS_Point first, TGIS_Point second, double tolerance)
    {
        bool result;
        // Exactly equal points count as not near, so in SnapPoints a vertex already on a shared
        // point keeps its own value and is added to the list again.
        if (first.X == second.X && first.Y == second.Y)
        {
            result = false;
        }
        else
        {
            double num = TGIS_Utils.GisPoint2Point(first, second);
            result = (num > 0.0 && num < tolerance);
        }
        return result;
    }

    /// <summary>
    /// Moves every cleaned vertex that lies within tolerance of point, but not exactly on it, onto
    /// point; returns true if any moved.
    /// </summary>
    internal bool ReplaceNearPoints(TGIS_Point point, double tolerance)
    {
        bool result = false;
        for (int i = 0; i < this.cleanedPoints.Count; i++)
        {
            if (this.IsNearPoint(this.cleanedPoints[i], point, tolerance))
            {
                this.cleanedPoints[i] = point;
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Looks for consecutive cleaned vertices equal to the edge's start and then its end, in that
    /// order, and inserts point between them. A reversed or absent edge returns false and changes
    /// nothing.
    /// </summary>
    internal bool InsertPoint(TGIS_Shape edge, TGIS_Point point)
    {
        TGIS_Point start = edge.GetPoint(0, 0);
        TGIS_Point end = edge.GetPoint(0, 1);
        int i;
        for (i = 1; i < this.cleanedPoints.Count; i++)
        {
            bool flag = TGIS_Utils.GisIsSamePoint(start, this.cleanedPoints[i - 1]) && TGIS_Utils.GisIsSamePoint(end, this.cleanedPoints[i]);
            if (flag)
            {
                break;
            }
        }
        bool result;
        if (i >= this.cleanedPoints.Count)
        {
            result = false;
        }
        else
        {
            this.cleanedPoints.Insert(i, point);
            this.changed = true;
            result = true;
        }
        return result;
    }

    internal void WriteCleanedShape()
    {
        // Writes to the shape object held since construction.
        AppHelpers.SetShapePoints(this.shape, this.cleanedPoints.ToArray());
    }

    internal void RestoreOriginalShape()
    {
        // The shape is fetched again by uid and made editable before the original vertices are
        // written back.
        TGIS_Shape editable = this.layer.GetShape(this.shapeUid);
        editable = editable.MakeEditable();
        AppHelpers.SetShapePoints(editable, this.originalPoints.ToArray());
    }
}
