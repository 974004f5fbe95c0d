/*
 * Finds one outlet cell for each connected group of stream lines. Process runs BuildNodes, which
 * makes a StreamNode from each line part whose two end cells have data and anchors it at the lower
 * end. LinkNodes then links pairs that intersect or whose ends lie within half a cell of the other
 * line, and GroupNodes collects each connected group and keeps the node with the lowest end
 * elevation as its outlet. WriteBack reads outlets, which only Process creates, and writes each
 * outlet's elevation into the given grid at its cell.
 */
using System.Collections.Generic;
using System.Linq;

internal class StreamMerger
{
    List<StreamNode> nodes;

    List<CursorInfo> outlets;

    double snapDistance;

    FloatGrid grid;

    TatukGIS.NDK.TGIS_LayerVector streamLayer;

    bool debugLayers;

    TatukGIS.NDK.TGIS_LayerVector outfallLayer;

    TatukGIS.NDK.TGIS_LayerVector mergedLayer;

    internal StreamMerger(TatukGIS.NDK.TGIS_LayerVector layer, FloatGrid floatGrid)
    {
        this.streamLayer = layer;
        this.grid = floatGrid;
        // Half the larger cell side: for cells 10 by 5 units, lines less than 5 units apart are
        // linked.
        this.snapDistance = System.Math.Max(floatGrid.CellWidth(), floatGrid.CellHeight()) * 0.5;
        this.debugLayers = false;
        if (this.debugLayers)
        {
            this.CreateDebugLayers();
        }
    }

    private void CreateDebugLayers()
    {
        // Creates, through ReplaceVectorLayer, a point layer for outlets and an arc layer for
        // merged groups, both in the stream layer's coordinate system, for DrawDebugShapes to
        // fill.
        string layerName = "Virtual Outfalls";
        FormMain fm = AppContext.MainForm;
        this.outfallLayer = fm.ReplaceVectorLayer(layerName, this.streamLayer.CS, TatukGIS.NDK.TGIS_ShapeType.Point);
        layerName = "Merged stream";
        this.mergedLayer = fm.ReplaceVectorLayer(layerName, this.streamLayer.CS, TatukGIS.NDK.TGIS_ShapeType.Arc);
        fm.layerCtrl.LayerTree.RefreshGallery();
    }

    internal void Process()
    {
        this.outlets = new List<CursorInfo>();
        this.BuildNodes();
        this.LinkNodes();
        this.GroupNodes();
    }

    internal void WriteBack(FloatGrid target)
    {
        for (int i = 0; i < this.outlets.Count; i++)
        {
            // Outlets are written in order, so when two groups pick the same cell, the later
            // group's value remains.
            target.SetValue(this.outlets[i].Position.X, this.outlets[i].Position.Y, this.outlets[i].Scale);
        }
    }

    private void LinkNodes()
    {
        // Each unordered pair is visited once, n(n - 1) / 2 calls in all; this is enough because
        // LinkTo adds the link to both nodes.
        for (int i = 0; i < this.nodes.Count - 1; i++)
        {
            for (int j = i + 1; j < this.nodes.Count; j++)
            {
                this.nodes[i].LinkTo(this.nodes[j], this.snapDistance);
            }
        }
    }

    private void GroupNodes()
    {
        // Shared across all groups, so a node reached from an earlier start is skipped and each
        // node ends up in exactly one group.
        Dictionary<int, int> processed = new Dictionary<int, int>();                  //Dictionary to keep track of processed ends
        for (int i = 0; i < this.nodes.Count; i++)                        //Loop through ends, start with first one (0)
        {
            if (!processed.ContainsKey(this.nodes[i].Id))
            {
                // The start node is unvisited here, so the returned group always holds at least
                // that node.
                List<StreamNode> list = this.nodes[i].CollectConnected(processed);                    //Get all ends that are in the same flow path
                this.AddLowestOutlet(list);
            }
        }
    }

    private void AddLowestOutlet(List<StreamNode> group)
    {
        StreamNode end = group[0];
        float elevation = end.Score;
        // On ties the strict comparison keeps the earliest node: scores 12, 9, 9 pick the second.
        for (int i = 1; i < group.Count; i++)
        {
            if (group[i].Score < elevation)
            {
                elevation = group[i].Score;
                end = group[i];
            }
        }
        CursorInfo outfall = new CursorInfo();
        // Position gets the anchor cell and Scale the elevation there; this is the pair WriteBack
        // writes.
        outfall.Position = end.Anchor;
        outfall.Scale = end.Score;
        this.outlets.Add(outfall);

        if (this.debugLayers)
        {
            this.DrawDebugShapes(end, group);
        }

    }

    private void DrawDebugShapes(StreamNode end, List<StreamNode> group)
    {
        AppHelpers.CreatePointShape(this.outfallLayer, this.grid.CellToPoint(end.Anchor.X, end.Anchor.Y));
        TatukGIS.NDK.TGIS_ShapeArc mergedArc = new TatukGIS.NDK.TGIS_ShapeArc();
        // Each node's point list becomes one part of a single merged arc.
        List<TatukGIS.NDK.TGIS_Point>[] parts = new List<TatukGIS.NDK.TGIS_Point>[group.Count];
        for (int i = 0; i < group.Count; i++)
        {
            parts[i] = group[i].Points;
        }
        AppHelpers.SetShapeParts(mergedArc, parts);
        this.mergedLayer.AddShape(mergedArc);
    }

    private void BuildNodes()
    {            
        StreamNode node;
        List<long> uids = AppHelpers.GetAllShapeIds(this.streamLayer);
        this.nodes = new List<StreamNode>();
        for (int i = 0; i < uids.Count; i++)
        {
            // Every part of every shape becomes its own node; parts with fewer than two points, or
            // with either end on a no-data cell, are skipped.
            List<TatukGIS.NDK.TGIS_Point>[] parts = AppHelpers.GetShapeParts(this.streamLayer.GetShape(uids[i]).MakeEditable());
            for (int j = 0; j < parts.Length; j++)
            {
                if (parts[j].Count >= 2)
                {
                    System.Drawing.Point pt1 = this.grid.ToPixel(parts[j][0]);
                    System.Drawing.Point pt2 = this.grid.ToPixel(parts[j][parts[j].Count - 1]);
                    if (!this.grid.IsNoData(pt1.X, pt1.Y) && !this.grid.IsNoData(pt2.X, pt2.Y))
                    {
                        float elev1 = this.grid.GetValue(pt1.X, pt1.Y);
                        float elev2 = this.grid.GetValue(pt2.X, pt2.Y);
                        // The node is anchored at the lower end; when both ends have the same
                        // elevation it is anchored at the last point.
                        if (elev1 < elev2)
                        {
                            node = new StreamNode(parts[j], pt1, elev1);
                        }
                        else
                        {
                            node = new StreamNode(parts[j], pt2, elev2);
                        }
                        // Each Id equals the node's index in the list, and the neighbour and
                        // visited maps are keyed by it.
                        node.Id = this.nodes.Count;
                        this.nodes.Add(node);
                    }
                }
            }
        }
    }
}

internal class StreamNode
{
    #region Fields

    internal int Id;

    internal TatukGIS.NDK.TGIS_Shape Shape;

    /// <summary>
    /// Elevation of the anchor cell; the lowest score in a group marks its outlet.
    /// </summary>
    internal float Score;

    /// <summary>
    /// Grid cell of the line's lower end.
    /// </summary>
    internal System.Drawing.Point Anchor;

    internal TatukGIS.NDK.TGIS_Point FirstPoint;

    internal TatukGIS.NDK.TGIS_Point LastPoint;

    internal List<TatukGIS.NDK.TGIS_Point> Points;

    /// <summary>
    /// Keyed by the neighbour's Id; LinkTo always adds a link to both nodes, so the map is
    /// symmetric.
    /// </summary>
    internal Dictionary<int, StreamNode> Neighbors;

    #endregion

    #region ctor

    internal StreamNode(List<TatukGIS.NDK.TGIS_Point> points, System.Drawing.Point anchor, float score)
    {
        this.Points = points;
        this.Score = score;
        this.Anchor = anchor;
        this.Neighbors = new Dictionary<int, StreamNode>();
        this.BuildShape();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Builds the arc that LinkTo's Intersect and Distance tests use, and caches the two end points
    /// they compare.
    /// </summary>
    private void BuildShape()
    {
        TatukGIS.NDK.TGIS_ShapeArc shapeArc = new TatukGIS.NDK.TGIS_ShapeArc();                //Create a line using the parts from each shapefile
        AppHelpers.SetShapePoints(shapeArc, this.Points.ToArray());
        this.Shape = shapeArc;
        
        this.FirstPoint = this.Points[0];
        this.LastPoint = this.Points[this.Points.Count - 1];
    }

    /// <summary>
    /// Links two lines if they cross, or if an end of either line lies within tolerance of the
    /// other line. The ContainsKey check stops a second Add from throwing on a duplicate key.
    /// </summary>
    internal void LinkTo(StreamNode other, double tolerance)
    {
        // Links are always added in both directions, so checking this side alone keeps both Add
        // calls free of duplicates.
        if (!this.Neighbors.ContainsKey(other.Id))
        {
            if (this.Shape.Intersect(other.Shape))
            {
                this.Neighbors.Add(other.Id, other);
                other.Neighbors.Add(this.Id, this);
                return;
            }
            // The ends of both lines are tested here, since LinkNodes visits each pair only once.
            if (this.Shape.Distance(other.FirstPoint, 1) < tolerance)
            {
                this.Neighbors.Add(other.Id, other);
                other.Neighbors.Add(this.Id, this);
                return;
            }
            if (this.Shape.Distance(other.LastPoint, 1) < tolerance)
            {
                this.Neighbors.Add(other.Id, other);
                other.Neighbors.Add(this.Id, this);
                return;
            }
            if (other.Shape.Distance(this.FirstPoint, 1) < tolerance || other.Shape.Distance(this.LastPoint, 1) < tolerance)
            {
                this.Neighbors.Add(other.Id, other);
                other.Neighbors.Add(this.Id, this);
            }
        }
    }

    internal List<StreamNode> CollectConnected(Dictionary<int, int> visited)
    {
        List<StreamNode> result = new List<StreamNode>();
        this.Collect(result, visited);
        return result;
    }

    /// <summary>
    /// Depth-first: each node is marked visited before its neighbours are followed, so cycles in
    /// the link graph end instead of repeating.
    /// </summary>
    private void Collect(List<StreamNode> result, Dictionary<int, int> visited)
    {
        if (!visited.ContainsKey(this.Id))
        {
            visited.Add(this.Id, 0);
            result.Add(this);
            foreach (StreamNode end1 in this.Neighbors.Values)
            {
                end1.Collect(result, visited);
            }
        }
    }

    #endregion
}
