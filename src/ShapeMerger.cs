/*
 * Merges line shapes into one shape along a route between two points. Each shape becomes an edge,
 * and its first and last points are snapped onto shared nodes. Nodes then collect their edges.
 * Dangling edges are stripped from the graph unless they pass near the start or end point, and at
 * each end only the nearest such edge is kept. The surviving edges are unioned. The node and edge
 * dictionaries are the shared state, and each step reads what the step before it left there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using TatukGIS.NDK;

internal class ShapeMerger
{
    private Dictionary<int, GraphNode> nodes;
    private Dictionary<int, GraphEdge> edges;
    private int nextNodeId;
    private int nextEdgeId;
    private double snapTolerance;

    internal ShapeMerger()
    {
        this.nodes = new Dictionary<int, GraphNode>();
        this.edges = new Dictionary<int, GraphEdge>();
        this.nextEdgeId = 1;
        this.nextNodeId = 1;
    }

    internal TGIS_Shape Merge(List<TGIS_Shape> shapes, double tolerance, TGIS_Point startPoint, TGIS_Point endPoint)
    {
        // This must be set before AddEdge runs, because FindOrAddNode reads it. For example, a
        // tolerance of 5 snaps endpoints closer than 0.05.
        this.snapTolerance = tolerance / 100.0;
        for (int i = 0; i < shapes.Count; i++)
        {
            this.AddEdge(shapes[i]);
        }
        // Edges are linked only after every edge has been added, so node degrees are complete
        // before pruning counts them.
        this.LinkEdges();
        this.PruneBranches(tolerance, startPoint, endPoint);
        // Returns null when shapes was empty or holds only nulls, or when pruning removed every
        // edge.
        return this.UnionEdges();
    }

    private void AddEdge(TGIS_Shape shape)
    {
        if (shape == null)
        {
            return;
        }
        GraphEdge edge = new GraphEdge(shape);
        edge.Id = this.nextEdgeId;
        this.edges.Add(this.nextEdgeId, edge);
        this.nextEdgeId++;
        GraphNode node;
        // Only part 0's first and last points define the edge ends. A shape whose ends snap
        // together gets the same start and end node, so that node lists the edge twice and is
        // never a leaf.
        TGIS_Point tgis_Point = shape.GetPoint(0, 0);
        node = this.FindOrAddNode(tgis_Point);
        edge.StartNodeId = node.Id;
        int num = shape.GetNumPoints();
        tgis_Point = shape.GetPoint(0, num - 1);
        node = this.FindOrAddNode(tgis_Point);
        edge.EndNodeId = node.Id;
    }

    private GraphNode FindOrAddNode(TGIS_Point point)
    {
        GraphNode result = null;
        // This is a linear scan, and the first node within range wins even if a later one is
        // closer. The comparison is strict, so a tolerance of 0 never snaps and every endpoint
        // gets its own node.
        foreach (GraphNode current in this.nodes.Values)
        {
            if (TGIS_Utils.GisPoint2Point(current.Point, point) < this.snapTolerance)
            {
                result = current;
                break;
            }
        }
        if (result == null)
        {
            result = new GraphNode(point);
            result.Id = this.nextNodeId;
            this.nodes.Add(this.nextNodeId, result);
            nextNodeId++;
        }
        return result;
    }

    private void LinkEdges()
    {
        foreach (GraphEdge current in this.edges.Values)
        {
            GraphNode node = this.GetNode(current.StartNodeId);
            if (node != null)
            {
                node.Edges.Add(current);
                node = this.GetNode(current.EndNodeId);
                if (node != null)
                {
                    node.Edges.Add(current);
                }
            }
        }
    }

    private GraphNode GetNode(int id)
    {
        GraphNode result = null;
        if (this.nodes.ContainsKey(id))
        {
            this.nodes.TryGetValue(id, out result);
        }
        return result;
    }

    private void PruneBranches(double tolerance, TGIS_Point startPoint, TGIS_Point endPoint)
    {
        Queue<GraphNode> queue = new Queue<GraphNode>();
        List<GraphNode> startNodes = new List<GraphNode>();
        List<double> startDistances = new List<double>();
        List<GraphNode> endNodes = new List<GraphNode>();
        List<double> endDistances = new List<double>();
        foreach (GraphNode current in this.nodes.Values)
        {
            if (current.Edges.Count == 1)
            {
                queue.Enqueue(current);
            }
        }
        while (queue.Count > 0)
        {
            GraphNode node = queue.Dequeue();
            // A queued node can lose its edge before it is dequeued. When one edge joins two
            // leaves, removing it from the first leaf leaves the second with zero edges, and this
            // check skips it.
            if (node.Edges.Count == 1)
            {
                GraphEdge edge = node.Edges[0];
                // The distance is measured to the whole edge shape, not to the node. Start is
                // tested first, so an edge near both points counts only as a start candidate.
                double num = edge.Shape.Distance(startPoint, 0.0);
                if (num < tolerance)
                {
                    startNodes.Add(node);
                    startDistances.Add(num);
                }
                else
                {
                    double num2 = edge.Shape.Distance(endPoint, 0.0);
                    if (num2 < tolerance)
                    {
                        endNodes.Add(node);
                        endDistances.Add(num2);
                    }
                    else
                    {
                        // RemoveEdge queues the opposite node once it becomes a leaf, so removal
                        // walks inward along dead-end chains.
                        this.RemoveEdge(node, edge, queue);
                    }
                }
            }
        }
        bool startPruned = this.KeepClosest(startNodes, startDistances);
        bool endPruned = this.KeepClosest(endNodes, endDistances);
        // Dropping rival end edges can expose new leaves, so the pass reruns until neither end
        // loses an edge.
        if (startPruned || endPruned)
        {
            this.PruneBranches(tolerance, startPoint, endPoint);
        }
    }

    private bool KeepClosest(List<GraphNode> candidates, List<double> distances)
    {
        if (candidates.Count <= 1)
        {
            return false;
        }
        int closest = 0;
        // Ties keep the earlier candidate.
        for (int i = 1; i < distances.Count; i++)
        {
            if (distances[i] < distances[closest])
            {
                closest = i;
            }
        }
        bool removed = false;
        for (int i = 0; i < distances.Count; i++)
        {
            // This skips the winner's own edge, which is the case when one edge has both leaf ends
            // near the same point.
            if (i != closest && candidates[i].Edges.Count > 0 && candidates[i].Edges[0] != candidates[closest].Edges[0])
            {
                // A null queue is passed so nothing is queued here. The rerun of PruneBranches
                // reseeds the queue from the leaves.
                this.RemoveEdge(candidates[i], candidates[i].Edges[0], null);
                removed = true;
            }
        }
        return removed;
    }

    private void RemoveEdge(GraphNode node, GraphEdge edge, Queue<GraphNode> queue)
    {
        this.nodes.Remove(node.Id);
        this.edges.Remove(edge.Id);
        if (edge.StartNodeId == node.Id)
        {
            node = this.GetNode(edge.EndNodeId);
        }
        else
        {
            node = this.GetNode(edge.StartNodeId);
        }
        if (node != null)
        {
            node.Edges.Remove(edge);
            // The node is re-queued only when it has just become a leaf.
            if (node.Edges.Count == 1 && queue != null)
            {
                queue.Enqueue(node);
            }
        }
    }

    private TGIS_Shape UnionEdges()
    {
        TGIS_Shape result = null;
        foreach (GraphEdge edge in this.edges.Values)
        {
            if (result == null)
            {
                result = edge.Shape;
            }
            else
            {
                result = result.Union(edge.Shape, true);
            }
        }
        return result;
    }
}
