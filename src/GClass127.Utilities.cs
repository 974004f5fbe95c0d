/*
 * Indexes a vector layer's shapes in a quadtree of extents, so that area queries, crossing and
 * containment searches, point lookups and a union of all shapes only touch nearby shapes.
 * Construction snapshots each shape, then Subdivide moves each one down into a child extent that
 * wholly contains it, so each uid is stored in one node. QueryIds walks the nodes overlapping a
 * query, and the other searches reload its results from the layer. CombineShapes unions the
 * snapshots bottom-up and reports progress to a counter shared across instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TatukGIS.NDK;

internal class ShapeQuadTree : IDisposable
{
    /// <summary>
    /// A child is null when it received no shapes or when this node was never split.
    /// </summary>
    private ShapeQuadTree topLeft;

    private ShapeQuadTree topRight;

    private ShapeQuadTree bottomLeft;

    private ShapeQuadTree bottomRight;

    private Dictionary<long, ShapeSnapshot> shapes;

    private TatukGIS.NDK.TGIS_Extent extent;

    /// <summary>
    /// Only root nodes set this field; children leave it null, so the methods that read Layer must
    /// be called on the root.
    /// </summary>
    private readonly TatukGIS.NDK.TGIS_LayerVector layer;

    /// <summary>
    /// Static and shared by every tree. The uid-list constructor replaces it, Accumulate advances
    /// it, and CombineShapes at depth 0 finishes and clears it.
    /// </summary>
    private static ProgressCounter combineProgress;

    internal TatukGIS.NDK.TGIS_LayerVector Layer
    {
        get { return layer; }
    }

    /// <summary>
    /// A minCellSize of zero or less becomes one hundredth of the extent's shorter side, and at
    /// least double.Epsilon. For a 1000 by 500 extent that is 5, so nodes with a shorter side under
    /// 5 are not split.
    /// </summary>
    internal ShapeQuadTree(TatukGIS.NDK.TGIS_LayerVector layer, double minCellSize = 0d)
    {
        this.layer = layer;
        string caption = string.Format(Localizer2.GetLocalizedString("3358"), layer.Name);
        ProgressCounter progress = new ProgressCounter(caption, 10, true);
        progress.Increment(8);
        List<long> list = AppHelpers.GetAllShapeIds(layer);
        extent = layer.Extent;
        progress.Finish();
        progress = new ProgressCounter(caption, list.Count, false);
        shapes = new Dictionary<long, ShapeSnapshot>();
        foreach (long item in list)
        {
            TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(item);
            shape = shape.MakeEditable();
            shapes[item] = new ShapeSnapshot(shape);
            progress.Increment(8);
        }

        if (minCellSize <= 0d)
        {
            minCellSize = Math.Max(Math.Min(extent.XMax - extent.XMin, extent.YMax - extent.YMin) / 100d, double.Epsilon);
        }

        Subdivide(minCellSize);
        progress.Finish();
    }

    /// <summary>
    /// Indexes only the given uids whose extents overlap the layer extent, using the default cell
    /// size.
    /// </summary>
    internal ShapeQuadTree(TatukGIS.NDK.TGIS_LayerVector layer, List<long> uids, string caption)
    {
        this.layer = layer;
        extent = layer.Extent;
        combineProgress = new ProgressCounter(caption, uids.Count, false);
        shapes = new Dictionary<long, ShapeSnapshot>();
        foreach (long item in uids)
        {
            TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(item);
            shape = shape.MakeEditable();
            if (TatukGIS.NDK.TGIS_Utils.GisIsCommonExtent(shape.Extent, extent))
            {
                shapes.Add(item, new ShapeSnapshot(shape));
            }
        }

        double minCellSize = Math.Max(Math.Min(extent.XMax - extent.XMin, extent.YMax - extent.YMin) / 100d, double.Epsilon);
        Subdivide(minCellSize);
    }

    public void Dispose()
    {
        ReleaseNode();
    }

    /// <summary>
    /// depth starts at -1 so the root runs at 0, and only the root forces a collection. Afterwards
    /// every node's dictionary is null, so the tree can no longer be queried.
    /// </summary>
    private void ReleaseNode(int depth = -1)
    {
        depth++;
        shapes.Clear();
        shapes = null;
        if (topLeft != null)
        {
            topLeft.ReleaseNode(depth);
        }

        if (topRight != null)
        {
            topRight.ReleaseNode(depth);
        }

        if (bottomLeft != null)
        {
            bottomLeft.ReleaseNode(depth);
        }

        if (bottomRight != null)
        {
            bottomRight.ReleaseNode(depth);
        }

        if (depth == 0)
        {
            GC.SuppressFinalize(this);
            GC.Collect();
        }
    }

    /// <summary>
    /// Takes each parent shape whose extent lies inside nodeExtent and removes it from the parent,
    /// so a sibling built later cannot take it too.
    /// </summary>
    private ShapeQuadTree(TatukGIS.NDK.TGIS_Extent nodeExtent, Dictionary<long, ShapeSnapshot> parentShapes)
    {
        extent = nodeExtent;
        shapes = new Dictionary<long, ShapeSnapshot>();
        foreach (var keyValuePair in parentShapes)
        {
            if (TatukGIS.NDK.__Global.GisContainExtent(nodeExtent, keyValuePair.Value.GetExtent()))
            {
                shapes[keyValuePair.Key] = keyValuePair.Value;
            }
        }

        foreach (KeyValuePair<long, ShapeSnapshot> keyValuePair in shapes)
        {
            parentShapes.Remove(keyValuePair.Key);
        }
    }

    /// <summary>
    /// A node whose shorter side is below minCellSize keeps all its shapes. Children are built
    /// top-left, top-right, bottom-left, bottom-right, so a shape fitting more than one goes to the
    /// first. A child with several shapes is split again, a child with one shape stays a leaf, and
    /// an empty child is dropped.
    /// </summary>
    private void Subdivide(double minCellSize)
    {
        double midX = (extent.XMax + extent.XMin) / 2d;
        double midY = (extent.YMax + extent.YMin) / 2d;
        if (Math.Min(extent.XMax - extent.XMin, extent.YMax - extent.YMin) < minCellSize)
        {
            return;
        }

        TatukGIS.NDK.TGIS_Extent topLeftExtent = new TatukGIS.NDK.TGIS_Extent(extent.XMin, midY, midX, extent.YMax);
        TatukGIS.NDK.TGIS_Extent topRightExtent = new TatukGIS.NDK.TGIS_Extent(midX, midY, extent.XMax, extent.YMax);
        TatukGIS.NDK.TGIS_Extent bottomLeftExtent = new TatukGIS.NDK.TGIS_Extent(extent.XMin, extent.YMin, midX, midY);
        TatukGIS.NDK.TGIS_Extent bottomRightExtent = new TatukGIS.NDK.TGIS_Extent(midX, extent.YMin, extent.XMax, midY);
        topLeft = new ShapeQuadTree(topLeftExtent, shapes);
        topRight = new ShapeQuadTree(topRightExtent, shapes);
        bottomLeft = new ShapeQuadTree(bottomLeftExtent, shapes);
        bottomRight = new ShapeQuadTree(bottomRightExtent, shapes);
        if (topLeft.shapes.Count > 1)
        {
            topLeft.Subdivide(minCellSize);
        }
        else if (topLeft.shapes.Count == 0)
        {
            topLeft = null;
        }

        if (topRight.shapes.Count > 1)
        {
            topRight.Subdivide(minCellSize);
        }
        else if (topRight.shapes.Count == 0)
        {
            topRight = null;
        }

        if (bottomLeft.shapes.Count > 1)
        {
            bottomLeft.Subdivide(minCellSize);
        }
        else if (bottomLeft.shapes.Count == 0)
        {
            bottomLeft = null;
        }

        if (bottomRight.shapes.Count > 1)
        {
            bottomRight.Subdivide(minCellSize);
            return;
        }

        if (bottomRight.shapes.Count == 0)
        {
            bottomRight = null;
        }
    }

    /// <summary>
    /// Skipping a node whose extent misses the query also skips its subtree, since children only
    /// hold shapes inside their extents.
    /// </summary>
    internal List<long> QueryIds(TatukGIS.NDK.TGIS_Extent queryExtent)
    {
        List<long> item = new List<long>();
        if (!TatukGIS.NDK.TGIS_Utils.GisIsCommonExtent(extent, queryExtent))
        {
            return item;
        }

        foreach (KeyValuePair<long, ShapeSnapshot> keyValuePair in shapes)
        {
            if (!TatukGIS.NDK.TGIS_Utils.GisIsCommonExtent(keyValuePair.Value.GetExtent(), queryExtent))
            {
                continue;
            }

            item.Add(keyValuePair.Key);
        }

        if (topLeft != null)
        {
            item.AddRange(topLeft.QueryIds(queryExtent));
        }

        if (topRight != null)
        {
            item.AddRange(topRight.QueryIds(queryExtent));
        }

        if (bottomLeft != null)
        {
            item.AddRange(bottomLeft.QueryIds(queryExtent));
        }

        if (bottomRight != null)
        {
            item.AddRange(bottomRight.QueryIds(queryExtent));
        }

        return item;
    }

    /// <summary>
    /// Candidates come from querying the bounding box of each segment of shape, so a shape with
    /// fewer than two points gives an empty list.
    /// </summary>
    internal List<long> FindIntersectingIds(TatukGIS.NDK.TGIS_Shape shape, bool includeSingleCrossing = false, ProgressCounter progress = null)
    {
        List<long> items = new List<long>();
        TatukGIS.NDK.TGIS_Shape candidate;
        TatukGIS.NDK.TGIS_ShapeArc candidateArc;
        TatukGIS.NDK.TGIS_ShapeArc shapeArc = shape.AsArc();
        Dictionary<long, int> dictionary = new Dictionary<long, int>();
        List<TatukGIS.NDK.TGIS_Point> list = AppHelpers.GetShapePoints(shape);
        for (int i = 1; i < list.Count; i++)
        {
            TatukGIS.NDK.TGIS_Point previousPoint = list[i - 1];
            TatukGIS.NDK.TGIS_Point currentPoint = list[i];
            List<long> numbers = QueryIds(new TatukGIS.NDK.TGIS_Extent(Math.Min(currentPoint.X, previousPoint.X), Math.Min(currentPoint.Y, previousPoint.Y), Math.Max(currentPoint.X, previousPoint.X), Math.Max(currentPoint.Y, previousPoint.Y)));
            for (int j = 0; j < numbers.Count; j++)
            {
                // The dictionary only removes duplicate uids; its values are never read.
                dictionary[numbers[j]] = j;
            }
        }

        // A candidate that shape passes right through is crossed twice and is kept either way. A
        // candidate where shape stops inside is crossed once and is kept only with
        // includeSingleCrossing.
        int value = includeSingleCrossing ? 0 : 1;
        foreach (long uid in dictionary.Keys)
        {
            progress?.Increment(1);
            candidate = Layer.GetShape(uid);
            candidate = candidate.MakeEditable();
            if (candidate.IsDeleted)
            {
                continue;
            }

            candidate.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
            candidateArc = candidate.AsArc();
            candidate.Unlock();
            TatukGIS.NDK.TGIS_PointList crossings = shapeArc.GetCrossings(candidateArc);
            if (crossings != null && crossings.Count > value)
            {
                items.Add(uid);
            }
        }

        return items;
    }

    /// <summary>
    /// Progress advances once per uid returned by the extent query.
    /// </summary>
    internal List<long> FindContainedIds(TatukGIS.NDK.TGIS_Shape shape, ProgressCounter progress = null)
    {
        List<long> items = new List<long>();
        TatukGIS.NDK.TGIS_Shape candidate;
        List<long> numbers = QueryIds(shape.Extent);
        for (int i = 0; i < numbers.Count; i++)
        {
            progress?.Increment(1);
            candidate = Layer.GetShape(numbers[i]);
            candidate = candidate.MakeEditable();
            if (!candidate.IsDeleted && shape.Contains(candidate))
            {
                items.Add(numbers[i]);
            }
        }

        return items;
    }

    /// <summary>
    /// Returns null for a tree with no shapes.
    /// </summary>
    internal TatukGIS.NDK.TGIS_Shape CombineShapes(int depth = 0)
    {
        ShapeAccumulator accumulator;
        accumulator.Shape = null;
        if (shapes != null && shapes.Count > 0)
        {
            foreach (ShapeSnapshot value in shapes.Values)
            {
                if (value == null)
                {
                    continue;
                }

                ShapeQuadTree.Accumulate(value.GetShape(), ref accumulator);
            }
        }

        int childDepth = depth + 1;
        ShapeQuadTree.Accumulate(topLeft?.CombineShapes(childDepth), ref accumulator);
        ShapeQuadTree.Accumulate(topRight?.CombineShapes(childDepth), ref accumulator);
        ShapeQuadTree.Accumulate(bottomLeft?.CombineShapes(childDepth), ref accumulator);
        ShapeQuadTree.Accumulate(bottomRight?.CombineShapes(childDepth), ref accumulator);
        if (depth == 0)
        {
            combineProgress?.Finish();
            combineProgress = null;
        }

        return accumulator.Shape;
    }

    internal TatukGIS.NDK.TGIS_Shape GetShapeAtPoint(TatukGIS.NDK.TGIS_Point point)
    {
        // The search square's half-width is a thousandth of the node extent's shorter side, capped
        // at 1: a 200 by 100 extent gives 0.1, and a 5000 by 2000 extent gives 1. The first
        // non-deleted polygon containing the point, in QueryIds order, is returned.
        if (VectorLayerExtensions.HasDefaultShapeType(Layer, TatukGIS.NDK.TGIS_ShapeType.Polygon))
        {
            double tolerance = Math.Min(extent.XMax - extent.XMin, extent.YMax - extent.YMin) / 1000d;
            tolerance = Math.Min(tolerance, 1d);
            List<long> numbers = QueryIds(new TatukGIS.NDK.TGIS_Extent(point.X - tolerance, point.Y - tolerance, point.X + tolerance, point.Y + tolerance));
            if (numbers.Count > 0)
            {
                TatukGIS.NDK.TGIS_ShapePoint pointShape = new TatukGIS.NDK.TGIS_ShapePoint();
                AppHelpers.SetShapePoint(pointShape, point);
                for (int i = 0; i < numbers.Count; i++)
                {
                    TatukGIS.NDK.TGIS_Shape candidate = Layer.GetShape(numbers[i]);
                    candidate = candidate.MakeEditable();
                    if (!candidate.IsDeleted && candidate.Contains(pointShape))
                    {
                        return candidate;
                    }
                }
            }
        }
        else
        {
            throw new Exception("GetShapeAtPoint only applies to Polygon layer");
        }

        return null;
    }

    /// <summary>
    /// The first non-null shape is kept as it is, and later shapes are unioned into it.
    /// </summary>
    private static void Accumulate(TatukGIS.NDK.TGIS_Shape shape, ref ShapeAccumulator accumulator)
    {
        if (shape == null)
        {
            return;
        }

        if (combineProgress != null)
        {
            lock (combineProgress)
            {
                combineProgress.Increment(1);
            }
        }

        if (accumulator.Shape == null)
        {
            accumulator.Shape = shape;
            return;
        }

        accumulator.Shape = ShapeExtensions.Union(accumulator.Shape, shape, null);
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ShapeAccumulator
    {
        public TatukGIS.NDK.TGIS_Shape Shape;
    }
}
