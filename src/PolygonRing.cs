/*
 * Represents a polygon ring as a tree node: its points, a topology status where -1 marks it, and
 * nested child rings. A tree is written to a shape root first, depth-first, and can be pruned of
 * small direct children or searched for marked rings.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using PCSWMM.Utility;
using TatukGIS.NDK;

internal class PolygonRing
{
    private PolygonRing parent;

    private int status;

    private List<PolygonRing> children;

    private List<TGIS_Point> points;

    internal PolygonRing Parent()
    {
        return parent;
    }

    private void SetParent(PolygonRing ring)
    {
        parent = ring;
    }

    internal bool IsMarked()
    {
        return status == -1;
    }

    private List<PolygonRing> Children()
    {
        return children;
    }

    private void SetChildren(List<PolygonRing> list)
    {
        children = list;
    }

    internal PolygonRing(List<TGIS_Point> ringPoints, int ringStatus)
    {
        this.SetChildren(new List<PolygonRing>());
        this.points = ringPoints;
        this.status = ringStatus;
        this.SetParent(null);
    }

    internal void AddChild(PolygonRing ring)
    {
        if (ring == null)
        {
            return;
        }
        ring.SetParent(this);
        Children().Add(ring);
    }

    /// <summary>
    /// Only a root, or a call with resetShape, clears the shape and holds the projection lock
    /// around the whole recursive write; a ring with no points returns early and its children are
    /// not written.
    /// </summary>
    internal void WriteTo(TGIS_Shape shape, bool resetShape = false)
    {
        if (this.points == null || this.points.Count == 0)
        {
            return;
        }
        if (Parent() == null | resetShape)
        {
            shape.Reset();
            shape.Lock(TGIS_Lock.Projection);
        }
        AddRing(shape);
        for (int i = 0; i < Children().Count; i++)
        {
            Children()[i].WriteTo(shape, false);
        }
        if (Parent() == null | resetShape)
        {
            shape.Unlock();
        }
    }

    private void AddRing(TGIS_Shape shape)
    {
        shape.AddPart();
        for (int i = 0; i < this.points.Count; i++)
        {
            shape.AddPoint(this.points[i]);
        }
    }

    internal bool RemoveSmallHoles(double minArea)
    {
        bool result = false;
        TGIS_Shape tGIS_Shape = new TGIS_ShapePolygon();
        // Each direct child is written alone, its own children included, into a temporary polygon
        // to measure Area; removal steps i back so the next child is not skipped.
        for (int i = 0; i < Children().Count; i++)
        {
            Children()[i].WriteTo(tGIS_Shape, true);
            if (tGIS_Shape.Area() < minArea)
            {
                Children().RemoveAt(i);
                i--;
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Adds marked descendants to outerRings without searching below them, and recurses into
    /// unmarked ones.
    /// </summary>
    internal void CollectOuterRings(List<PolygonRing> outerRings)
    {
        for (int i = 0; i < this.Children().Count; i++)
        {
            if (this.Children()[i] != null)
            {
                if (this.Children()[i].IsMarked())
                {
                    outerRings.Add(this.Children()[i]);
                }
                else
                {
                    this.Children()[i].CollectOuterRings(outerRings);
                }
            }
        }
    }
}
