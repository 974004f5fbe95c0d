/*
 * Removes or reconnects conduits tagged "WDT" so that they join the rest of the network.
 * ConnectDemConduits first fills a stack by walking upstream from every node in project list 5. It
 * then pops one link at a time. ProcessDemConduit tries, through ConnectUpstreamNode, to attach
 * each conduit's upstream end to nearby untagged conduits or nodes, deletes the conduit when that
 * succeeds, and pushes any further tagged conduits it finds upstream. The node and link Marked
 * flags are shared by the collection and queueing steps, so a node is expanded at most once. Three
 * ID lists collect what was removed or added, and they are written to the report at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Text;
using TatukGIS.NDK;

internal class DemConduitConnector
{
    /// <summary>
    /// IDs of tagged conduits that were kept as laterals, either rerouted to an upstream node or
    /// left unconnected. They are reported after the run.
    /// </summary>
    private List<string> addedLaterals = new List<string>();
    /// <summary>
    /// Names of node shapes that RemoveMergedNode deleted after a merge or split.
    /// </summary>
    private List<string> removedNodes;
    /// <summary>
    /// IDs of conduits deleted after a successful connection, plus self-looping tagged conduits
    /// deleted while queueing.
    /// </summary>
    private List<string> removedConduits;
    internal DemConduitConnector()
    {
        this.removedConduits = new List<string>();
        this.removedNodes = new List<string>();
    }

    internal void ConnectDemConduits(double searchDistance, StringBuilder report)
    {
        FormMain main = AppContext.MainForm;
        StringBuilder errors = new StringBuilder();
        try
        {
            AppHelpers.ShowWaitCursor();
            int processed;
            // The progress bar range is a fifth of the conduit count in list 8. For example,
            // 50,000 conduits give a range of 10,000.
            int progressBarMax = main.GetProject().Lists[8].Count / 5;
            main.SetProgressBar(Localizer2.GetLocalizedString("8846"), progressBarMax);
            // The range becomes the number of pops between bar updates. With 10,000 this is 100,
            // so Step is called about once every 101 pops.
            progressBarMax /= 100;
            int stepCounter = 0;
            processed = 0;
            main.gclass34_0.PrepareProject();
            ChunkedStack<PCSWMM.TLink> stack = new ChunkedStack<PCSWMM.TLink>();
            // Seeds the stack from every node. Marked flags stop nodes already reached through an
            // earlier node from being walked again.
            foreach (PCSWMM.TNode node in main.GetProject().Lists[5].Values)
            {
                this.CollectDemConduits(node, stack, main.GetProject());
            }
            // The stack is last-in first-out, so conduits pushed while processing are handled
            // before the remaining seeds. This makes the work proceed upstream depth-first.
            while (stack.Count != 0)
            {
                PCSWMM.TLink link = stack.Pop();
                this.ProcessDemConduit(link, stack, searchDistance, errors);
                stepCounter++;
                processed++;
                if (stepCounter > progressBarMax)
                {
                    stepCounter = 0;
                    main.Step(processed);
                }
            }
        }
        catch (Exception exception)
        {
            // An exception stops the loop and the rest of the stack is left unprocessed. Changes
            // made so far stay in place and are still reported below.
            errors.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
        main.CloseBar();
        AppHelpers.ResetCursor();
        // The localized format takes a count and a toolbar label.
        string format = Localizer2.GetLocalizedString("1888").Trim();
        if (this.removedConduits.Count > 0)
        {
            report.AppendLine(string.Format(format, this.removedConduits.Count, AppConstants.ToolbarLabels()[5]));
            AppendSortedIds(this.removedConduits, report);
        }
        if (this.removedNodes.Count > 0)
        {
            // Adds a blank line between report sections, but only when an earlier section was
            // written.
            if (report.Length > 0)
            {
                report.AppendLine();
            }
            report.AppendLine(string.Format(format, this.removedNodes.Count, AppConstants.ToolbarLabels()[1]));
            AppendSortedIds(this.removedNodes, report);
        }
        if (this.addedLaterals.Count > 0)
        {
            if (report.Length > 0)
            {
                report.AppendLine();
            }
            format = "{0} laterals were added to the existing network started at the following conduits:";
            report.AppendLine(string.Format(format, this.addedLaterals.Count));
            AppendSortedIds(this.addedLaterals, report);
        }
        if (errors.Length > 0)
        {
            report.AppendLine();
            report.AppendLine(AppConstants.ApplicationTitle);
            report.AppendLine(errors.ToString());
            // Errors are appended to the report once and the buffer is then cleared.
            errors.Length = 0;
        }
    }

    /// <summary>
    /// Walks upstream from a node and pushes every tagged conduit (ObjType 8) that flows into it.
    /// It recurses further upstream only when the node has no such inflow. Each node is marked on
    /// its first visit, so shared upstream branches are expanded once.
    /// </summary>
    private void CollectDemConduits(PCSWMM.TNode node, ChunkedStack<PCSWMM.TLink> stack, PCSWMM.TProject project)
    {
        if ((node != null) && !node.Marked)
        {
            node.Marked = true;
            List<PCSWMM.TNode> upstreamNodes = new List<PCSWMM.TNode>();
            bool found = false;
            int index = 0;
            while (index < node.Links.Count)
            {
                PCSWMM.TLink link = node.Links[index];
                // Only links that end at this node count as inflow. Their start nodes are
                // collected as upstream candidates.
                if (link.Node2 == node.ID)
                {
                    // FindNodeById may return null here; the recursion ignores null nodes.
                    upstreamNodes.Add(project.FindNodeById(link.Node1));
                    if ((link.ObjType == 8) && (link.Data[4] == "WDT"))
                    {
                        stack.Push(link);
                        found = true;
                    }
                }
                index++;
            }
            // The walk stops at the first node with tagged inflow. Nodes further up that branch
            // stay unmarked so QueueInflowingDemConduits can reach them later.
            if (!found)
            {
                for (index = 0; index < upstreamNodes.Count; index++)
                {
                    this.CollectDemConduits(upstreamNodes[index], stack, project);
                }
            }
        }
    }

    /// <summary>
    /// Sorts the caller's list in place with the default string comparer. It then writes the IDs
    /// tab-prefixed, ten per line; for example, 23 IDs give lines of 10, 10 and 3.
    /// </summary>
    internal static void AppendSortedIds(List<string> ids, StringBuilder report)
    {
        ids.Sort();
        for (int i = 0; i < ids.Count; i++)
        {
            if ((i > 0) && ((i % 10) == 0))
            {
                report.AppendLine();
            }
            report.Append("\t" + ids[i]);
        }
        report.AppendLine();
    }

    /// <summary>
    /// Handles one popped conduit. The conduit is deleted only when its downstream node already has
    /// an untagged conduit and its upstream end could be joined to the network. In every case where
    /// its shape exists, tagged conduits flowing into its upstream node are queued.
    /// </summary>
    private void ProcessDemConduit(PCSWMM.TLink link, ChunkedStack<PCSWMM.TLink> stack, double searchDistance, StringBuilder errors)
    {
        FormMain main = AppContext.MainForm;
        TGIS_Shape linkShape = main.gclass27_0.method_64(link.ID);
        if (linkShape != null)
        {
            // The && short-circuits, so ConnectUpstreamNode, which can change the network, runs
            // only when the downstream check passes.
            if (this.HasNonDemDownstreamConduit(linkShape, link, errors) && this.ConnectUpstreamNode(stack, linkShape, link, searchDistance, errors))
            {
                // The conduit is removed from the layer, the name index and project list 8
                // together so the three stay consistent.
                linkShape.Layer.Delete(linkShape.Uid);
                main.shapeNameIndexes[5].Unregister(link.ID);
                main.GetProject().Lists[8].Remove(link.ID);
                this.removedConduits.Add(link.ID);
            }
            // Node1 is read again here because a merge or split may have moved the conduit's
            // upstream end to another node.
            PCSWMM.TNode node = main.GetProject().FindNodeById(link.Node1);
            this.QueueInflowingDemConduits(stack, node);
        }
    }

    /// <summary>
    /// Expands one unmarked node: it marks the node and each of its unmarked links. Self-looping
    /// tagged conduits are deleted outright. Tagged conduits that flow into the node are pushed so
    /// they are processed later.
    /// </summary>
    private void QueueInflowingDemConduits(ChunkedStack<PCSWMM.TLink> stack, PCSWMM.TNode node)
    {
        FormMain main = AppContext.MainForm;
        if ((node != null) && !node.Marked)
        {
            node.Marked = true;
            for (int i = 0; i < node.Links.Count; i++)
            {
                PCSWMM.TLink link = node.Links[i];
                if (!link.Marked)
                {
                    link.Marked = true;
                    if (link.ObjType == 8)
                    {
                        // A conduit whose two ends are the same node, for example after a merge
                        // onto its own downstream node, is removed if it is tagged.
                        if (link.Node2 == link.Node1)
                        {
                            if (link.Data[4] == "WDT")
                            {
                                TGIS_Shape linkShape = main.gclass27_0.method_64(link.ID);
                                linkShape.Layer.Delete(linkShape.Uid);
                                main.shapeNameIndexes[5].Unregister(link.ID);
                                main.GetProject().Lists[8].Remove(link.ID);
                                this.removedConduits.Add(link.ID);
                            }
                        }
                        else if ((link.Data[4] == "WDT") && (link.Node2 == node.ID))
                        {
                            // A tagged conduit is pushed only when it flows into this node, which
                            // keeps the walk moving upstream.
                            stack.Push(link);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tries four ways to join the conduit's upstream node to nearby untagged conduits, in this
    /// order: an existing outflow, a merge with the nearest node, a split of a nearby conduit, then
    /// a reroute. It returns true only when the conduit itself can be deleted. Errors and
    /// exceptions are recorded and give false.
    /// </summary>
    private bool ConnectUpstreamNode(ChunkedStack<PCSWMM.TLink> stack, TGIS_Shape linkShape, PCSWMM.TLink link, double searchDistance, StringBuilder errors)
    {
        string message;
        FormMain main = AppContext.MainForm;
        List<long> nearbyUids = new List<long>();
        try
        {
            TGIS_Shape nearbyShape;
            TGIS_Point nodePoint;
            TGIS_Extent extent;
            TGIS_LayerVector conduitLayer;
            TGIS_Shape nodeShape = main.gclass27_0.method_61(link.Node1);
            if (nodeShape == null)
            {
                message = string.Format("Invalid upstream node for DEM conduit {0} (Uid={1}):\r\n", link.ID, linkShape.Uid);
                errors.AppendLine(message + string.Format(Localizer2.GetLocalizedString("704"), link.Node2, link.ID));
                return false;
            }
            conduitLayer = (TGIS_LayerVector) main.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            nodePoint = nodeShape.GetPoint(0, 0);
            // A square search box centred on the upstream node. For example, a node at (100,200)
            // with distance 10 gives (90,190)-(110,210). Later distance tests narrow the matches
            // down.
            extent = new TGIS_Extent(nodePoint.X - searchDistance, nodePoint.Y - searchDistance, nodePoint.X + searchDistance, nodePoint.Y + searchDistance);
            // Collects only conduits whose TAG is not "WDT", so tagged conduits never count as
            // network targets.
            for (nearbyShape = conduitLayer.FindFirst(extent, string.Format("{0}<>'{1}'", "TAG", "WDT")); nearbyShape != null; nearbyShape = conduitLayer.FindNext())
            {
                nearbyUids.Add(nearbyShape.Uid);
            }
            // A nearby untagged conduit already starts at this node, so the node is already
            // connected and the tagged conduit can go.
            if (this.HasConduitFromNode(conduitLayer, nearbyUids, link))
            {
                return true;
            }
            if (this.MergeWithNearestNode(stack, conduitLayer, nearbyUids, link, nodePoint, searchDistance))
            {
                // The merge moved the links onto another node, so the old node shape is no longer
                // needed.
                this.RemoveMergedNode(nodeShape, link);
                return true;
            }
            if (this.SplitNearbyConduit(conduitLayer, nearbyUids, link, nodePoint, searchDistance, errors))
            {
                this.RemoveMergedNode(nodeShape, link);
                return true;
            }
            // A reroute keeps the conduit as a shortened lateral, so false is returned to stop the
            // caller deleting it.
            if (this.RerouteToUpstreamNode(link, searchDistance))
            {
                return false;
            }
            // No option worked. The conduit stays as a lateral, and its upstream node is marked so
            // queueing does not expand it.
            this.addedLaterals.Add(link.ID);
            main.GetProject().FindNodeById(link.Node1).Marked = true;
        }
        catch (Exception exception)
        {
            message = string.Format("Invalid upstream node for DEM conduit {0} (Uid={1}):\r\n", link.ID, linkShape.Uid);
            errors.AppendLine(message + AppHelpers.GetExceptionDetails(exception));
        }
        return false;
    }

    /// <summary>
    /// Deletes the node shape that a merge or split left behind. It removes the node's name from
    /// the index and its project list, and moves the node's outlet subcatchments to the conduit's
    /// current upstream node.
    /// </summary>
    private void RemoveMergedNode(TGIS_Shape nodeShape, PCSWMM.TLink link)
    {
        FormMain main = AppContext.MainForm;
        string text = ShapeExtensions.GetName(nodeShape);
        int index = main.GetLayerNameIndex(nodeShape.Layer.Name);
        nodeShape.Layer.Delete(nodeShape.Uid);
        main.shapeNameIndexes[index].Unregister(text);
        // Project lists are offset by 3 from layer indexes. For example, layer index 2 maps to
        // list 5, and layer 5 maps to list 8 for conduits.
        int key = index + 3;
        // The node is looked up before it is removed from the list, so its subcatchments can still
        // be moved.
        PCSWMM.TNode node = main.GetProject().FindNodeInList(key, text);
        main.GetProject().Lists[key].Remove(text);
        this.removedNodes.Add(text);
        if (((node != null) && (main.GetProject().FindNodeById(link.Node1) != null)) && node.HasOutletSubs)
        {
            // If the name still resolves to the conduit's own upstream node, nothing was
            // reassigned and the subcatchments stay where they are.
            if (node == main.GetProject().FindNodeById(link.Node1))
            {
                return;
            }
            for (int i = 0; i < node.OutletSubcatchments.Count; i++)
            {
                // Each subcatchment's outlet is updated in its data, in its shape's "Outlet" field
                // and in the new node's list.
                node.OutletSubcatchments[i].Data[6] = link.Node1;
                main.gclass27_0.method_55(node.OutletSubcatchments[i].ID).SetField("Outlet", link.Node1);
                main.GetProject().FindNodeById(link.Node1).AddOutletSubcatchment(node.OutletSubcatchments[i]);
            }
        }
    }

    /// <summary>
    /// Returns true when any of the listed conduits has an "InletNode" that matches the upstream
    /// node, comparing trimmed text without regard to case.
    /// </summary>
    private bool HasConduitFromNode(TGIS_LayerVector conduitLayer, List<long> uids, PCSWMM.TLink link)
    {
        for (int i = 0; i < uids.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(conduitLayer.GetShape(uids[i]).MakeEditable(), "InletNode"), link.Node1))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the end node of a nearby conduit that is closest to the upstream node and strictly
    /// nearer than searchDistance, then moves the upstream node's links onto it. For example, with
    /// distance 10 and candidates at 4 and 7, the node at 4 is chosen.
    /// </summary>
    private bool MergeWithNearestNode(ChunkedStack<PCSWMM.TLink> stack, TGIS_LayerVector conduitLayer, List<long> uids, PCSWMM.TLink link, TGIS_Point nodePoint, double searchDistance)
    {
        int index;
        // Each inlet or outlet ID is measured only once, even when several conduits share it.
        Dictionary<string, int> visited = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        double nearestDistance = searchDistance;
        string nearestId = null;
        for (index = 0; index < uids.Count; index++)
        {
            string nodeId;
            double distance;
            TGIS_Shape shape = conduitLayer.GetShape(uids[index]).MakeEditable();
            nodeId = AppHelpers.GetShapeFieldString(shape, "InletNode");
            if (!visited.ContainsKey(nodeId))
            {
                visited.Add(nodeId, index);
                if (this.TryGetNodeDistance(nodeId, link, nodePoint, out distance) && (distance < nearestDistance))
                {
                    nearestDistance = distance;
                    nearestId = nodeId;
                }
            }
            nodeId = AppHelpers.GetShapeFieldString(shape, "OutletNode");
            if (!visited.ContainsKey(nodeId))
            {
                visited.Add(nodeId, index);
                if (this.TryGetNodeDistance(nodeId, link, nodePoint, out distance) && (distance < nearestDistance))
                {
                    nearestDistance = distance;
                    nearestId = nodeId;
                }
            }
        }
        if (nearestDistance < searchDistance)
        {
            // When the target is the conduit's own downstream node, the merge turns the conduit
            // into a self-loop. Queueing the upstream node first lets QueueInflowingDemConduits
            // remove such tagged loops.
            if (link.Node2 == nearestId)
            {
                PCSWMM.TNode node = AppContext.MainForm.GetProject().FindNodeById(link.Node1);
                this.QueueInflowingDemConduits(stack, node);
            }
            return this.ReassignNodeLinks(link.Node1, nearestId);
        }
        return false;
    }

    /// <summary>
    /// Gives the straight-line distance from the point to the shape of the named node. It returns
    /// false for the conduit's own upstream node or a node with no shape.
    /// </summary>
    private bool TryGetNodeDistance(string nodeId, PCSWMM.TLink link, TGIS_Point point, out double distance)
    {
        FormMain main = AppContext.MainForm;
        distance = 0.0;
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(nodeId, link.Node1))
        {
            TGIS_Shape shape = main.gclass27_0.method_61(nodeId);
            if (shape != null)
            {
                TGIS_Point nodePoint = shape.GetPoint(0, 0);
                distance = TGIS_Utils.GisPoint2Point(nodePoint, point);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Moves every link of the old node onto the new node: starting links get a new Node1 and
    /// "InletNode", and ending links get a new Node2 and "OutletNode". Nothing changes when the old
    /// node is missing, or when a link other than a conduit (ObjType not 8) already joins the two
    /// nodes in either direction.
    /// </summary>
    private bool ReassignNodeLinks(string oldNodeId, string newNodeId)
    {
        if (AppContext.MainForm.GetProject().FindNodeById(oldNodeId) != null)
        {
            for (int i = 0; i < AppContext.MainForm.GetProject().FindNodeById(oldNodeId).Links.Count; i++)
            {
                PCSWMM.TLink link = AppContext.MainForm.GetProject().FindNodeById(oldNodeId).Links[i];
                if ((((link.Node1 == oldNodeId) && (link.Node2 == newNodeId)) || ((link.Node2 == oldNodeId) && (link.Node1 == newNodeId))) && (link.ObjType != 8))
                {
                    return false;
                }
            }
            PCSWMM.TNode node = AppContext.MainForm.GetProject().FindNodeById(newNodeId);
            for (int j = 0; j < AppContext.MainForm.GetProject().FindNodeById(oldNodeId).Links.Count; j++)
            {
                TGIS_Shape shape;
                PCSWMM.TLink link2 = AppContext.MainForm.GetProject().FindNodeById(oldNodeId).Links[j];
                // A link whose shape is missing keeps its old node ID.
                if (link2.Node1 == oldNodeId)
                {
                    shape = link2.GetLinkShape();
                    if (shape != null)
                    {
                        link2.Node1 = newNodeId;
                        shape.SetField("InletNode", newNodeId);
                        link2.AlignToNodes();
                    }
                    continue;
                }
                if (link2.Node2 == oldNodeId)
                {
                    shape = link2.GetLinkShape();
                    if (shape != null)
                    {
                        link2.Node2 = newNodeId;
                        shape.SetField("OutletNode", newNodeId);
                        link2.AlignToNodes();
                    }
                    // Only links that end at the old node are added to the new node's link list.
                    if (node != null)
                    {
                        node.Links.Add(link2);
                    }
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Joins the upstream node to a nearby conduit. A node whose only link is this conduit is
    /// pointed at the nearby conduit's outlet node. Any other node gets a new node created by
    /// splitting the nearest nearby conduit at the point closest to it.
    /// </summary>
    private bool SplitNearbyConduit(TGIS_LayerVector conduitLayer, List<long> uids, PCSWMM.TLink link, TGIS_Point nodePoint, double searchDistance, StringBuilder errors)
    {
        string newNodeId;
        bool validConduits = AppContext.MainForm.HasValidConduits();
        FormMain main = AppContext.MainForm;
        PCSWMM.TNode node = main.GetProject().FindNodeById(link.Node1);
        TGIS_Shape shape;
        TGIS_ShapeArc arc;
        int numRings;
        int cookie;
        double distance;
        double distanceOnLine;
        // When the node's links are empty, or its single link is some other link, nothing is
        // joined.
        if ((node != null) && (node.Links.Count < 2))
        {
            if ((node.Links.Count == 1) && (node.Links[0] == link))
            {
                // This case uses a fifth of the search distance; for example, 10 becomes 2.
                searchDistance /= 5.0;
                for (int i = 0; i < uids.Count; i++)
                {
                    shape = conduitLayer.GetShape(uids[i]);
                    shape = shape.MakeEditable();
                    arc = (TGIS_ShapeArc) shape;
                    numRings = 2;
                    cookie = 0;
                    distance = shape.Distance(nodePoint, 0.0);
                    distanceOnLine = arc.GetDistanceOnLine(nodePoint, ref numRings, ref cookie, ref distance);
                    // The distance from the node to the closest point on the conduit must be under
                    // the reduced distance.
                    if (!(TGIS_Utils.GisPoint2Point(arc.GetPointOnLine(distanceOnLine, 0.0), nodePoint) >= searchDistance))
                    {
                        // Only the conduit object's upstream node changes. RemoveMergedNode then
                        // deletes the old node.
                        link.Node1 = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                        return true;
                    }
                }
            }
            return false;
        }
        // This is reached when the node is null or has at least two links.
        for (int index = 0; index < uids.Count; index++)
        {
            shape = conduitLayer.GetShape(uids[index]);
            shape = shape.MakeEditable();
            arc = (TGIS_ShapeArc) shape;
            numRings = 2;
            cookie = 0;
            distance = shape.Distance(nodePoint, 0.0);
            distanceOnLine = arc.GetDistanceOnLine(nodePoint, ref numRings, ref cookie, ref distance);
            if (TGIS_Utils.GisPoint2Point(arc.GetPointOnLine(distanceOnLine, 0.0), nodePoint) < searchDistance)
            {
                ShapeSplitter2 splitter = FormShapeSplit.CreateSplitItem(shape, true);
                // The split lengths are measured along the line. For example, a conduit 120 long
                // with the projection at 45 gives pieces of 45 and 75.
                List<double> lengths = new List<double> {
                    distanceOnLine,
                    splitter.TotalLength - distanceOnLine
                };
                if (FormShapeSplit.CreateSegmentShapes(shape, splitter, lengths, validConduits, errors, out newNodeId))
                {
                    // If the split succeeds but the links cannot be moved, the method returns
                    // false without trying other conduits.
                    if (this.ReassignNodeLinks(link.Node1, newNodeId))
                    {
                        PCSWMM.TNode newNode = main.GetProject().FindNodeById(newNodeId);
                        // The new node is tagged in both its data and its shape, the same way
                        // tagged conduits are marked.
                        newNode.Data[4] = "WDT";
                        shape = main.gclass27_0.method_61(newNodeId);
                        if (shape != null)
                        {
                            shape.SetField("TAG", "WDT");
                        }
                        return true;
                    }
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Shortens the conduit so it ends at a candidate node upstream of its current downstream node.
    /// The candidate chosen is the one giving the shortest path. The conduit's Length attribute is
    /// updated and the conduit is recorded as a lateral. It returns false when there is no
    /// candidate or none is shorter than the current geometry.
    /// </summary>
    private bool RerouteToUpstreamNode(PCSWMM.TLink link, double searchDistance)
    {
        PCSWMM.TNode node;
        FormMain main = AppContext.MainForm;
        TGIS_Shape linkShape = main.gclass27_0.method_64(link.ID);
        List<PCSWMM.TNode> candidates = this.FindCandidateNodes(link, linkShape, searchDistance);
        if ((candidates != null) && (candidates.Count > 0))
        {
            TGIS_ShapeArc arc = (TGIS_ShapeArc) linkShape;
            int numPoints = linkShape.GetNumPoints();
            List<TGIS_Point> points = new List<TGIS_Point>();
            // Copies the vertices of the shape's first part.
            for (int j = 0; j < numPoints; j++)
            {
                points.Add(linkShape.GetPoint(0, j));
            }
            double originalLength = this.PolylineLength(points);
            // A candidate is taken only if its path is strictly shorter than the current polyline.
            double bestLength = originalLength;
            List<TGIS_Point> bestPoints = null;
            PCSWMM.TNode bestNode = null;
            for (int k = 0; k < candidates.Count; k++)
            {
                TGIS_Point candidatePoint = new TGIS_Point(candidates[k].X, candidates[k].Y);
                double distance = linkShape.Distance(candidatePoint, 0.0);
                int numRings = 2;
                int cookie = 0;
                double distanceOnLine = arc.GetDistanceOnLine(candidatePoint, ref numRings, ref cookie, ref distance);
                TGIS_Point startPoint = linkShape.GetPoint(0, 0);
                int parts = 1;
                // Keeps the line from its start up to the point nearest the candidate; the
                // candidate point is then added as the new end.
                List<TGIS_Point> trimmed = FormShapeSplit.SplitPolyline(points, ref startPoint, distanceOnLine, ref parts);
                trimmed.Add(candidatePoint);
                double trimmedLength = this.PolylineLength(trimmed);
                if (trimmedLength < bestLength)
                {
                    bestLength = trimmedLength;
                    bestPoints = trimmed;
                    bestNode = candidates[k];
                }
            }
            if ((bestPoints != null) && (bestNode != null))
            {
                // Measures the shape's length again before the geometry is replaced, for the
                // scaling below.
                originalLength = linkShape.Length();
                linkShape.Reset();
                linkShape.Lock(TGIS_Lock.Extent);
                linkShape.AddPart();
                for (int i = 0; i < bestPoints.Count; i++)
                {
                    linkShape.AddPoint(bestPoints[i]);
                }
                linkShape.Unlock();
                double newLength = linkShape.Length();
                double length;
                if (main.GetSettingsFlag())
                {
                    length = AppHelpers.ParseDoubleOrZero(ShapeMeasures.FormatLength(linkShape));
                }
                else
                {
                    length = AppHelpers.ToDoubleOrZero(linkShape.GetField("Length"));
                    // Scales the stored length by the change in geometry. For example, a field
                    // value of 50 with geometry going from 100 to 60 becomes 30.
                    length = (length * newLength) / originalLength;
                }
                main.SetShapeAttribute(linkShape, "Length", length, false, null, false);
                // The conduit now drains into the chosen node. That node's link list gets it, and
                // the upstream node is marked so it is not expanded again.
                link.Node2 = bestNode.ID;
                linkShape.SetField("OutletNode", bestNode.ID);
                node = main.GetProject().FindNodeById(link.Node2);
                node.Links.Add(link);
                node = main.GetProject().FindNodeById(link.Node1);
                node.Marked = true;
                this.addedLaterals.Add(link.ID);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds up the distances between consecutive points. Fewer than two points give 0; for example,
    /// (0,0), (3,4), (3,10) give 5 + 6 = 11.
    /// </summary>
    private double PolylineLength(List<TGIS_Point> points)
    {
        double length = 0.0;
        for (int i = 1; i < points.Count; i++)
        {
            length += TGIS_Utils.GisPoint2Point(points[i - 1], points[i]);
        }
        return length;
    }

    /// <summary>
    /// Walks upstream from the conduit's downstream node through inflowing links, skipping this
    /// conduit and self-loops. It returns nodes within searchDistance of the conduit's shape. For a
    /// chain A→B→C→D with B and C in range and A out of range, C is held as pending, then B. When A
    /// falls outside, B is returned, which is the furthest in-range node on that chain. In-range
    /// nodes with no inflow are returned directly. Returns null when the conduit has no shape.
    /// </summary>
    private List<PCSWMM.TNode> FindCandidateNodes(PCSWMM.TLink link, TGIS_Shape linkShape, double searchDistance)
    {
        PCSWMM.TLink current;
        PCSWMM.TNode pending;
        bool isLeaf;
        FormMain main = AppContext.MainForm;
        Dictionary<string, int> visited = new Dictionary<string, int>();
        ChunkedStack<PCSWMM.TLink> stack = new ChunkedStack<PCSWMM.TLink>();
        List<PCSWMM.TNode> list = new List<PCSWMM.TNode>();
        pending = null;
        if (linkShape == null)
        {
            return null;
        }
        PCSWMM.TNode item = main.GetProject().FindNodeById(link.Node2);
        if (item != null)
        {
            for (int j = 0; j < item.Links.Count; j++)
            {
                PCSWMM.TLink inflow = item.Links[j];
                if (((inflow != link) && (inflow.Node1 != inflow.Node2)) && (inflow.Node2 == item.ID))
                {
                    stack.Push(inflow);
                }
            }
        }
        while (stack.Count > 0)
        {
            current = stack.Pop();
            // Links are tracked by ID so a link reached along two paths is expanded once.
            if (visited.ContainsKey(current.ID))
            {
                continue;
            }
            visited.Add(current.ID, 8);
            TGIS_Shape shape = main.gclass27_0.method_61(current.Node1);
            item = main.GetProject().FindNodeById(current.Node1);
            if ((shape == null) || (item == null))
            {
                continue;
            }
            TGIS_Point point = shape.GetPoint(0, 0);
            // Copies the node shape's coordinates into the node. RerouteToUpstreamNode reads X and
            // Y from the returned nodes.
            item.X = point.X;
            item.Y = point.Y;
            if (linkShape.Distance(point, 0.0) < searchDistance)
            {
                isLeaf = true;
                for (int i = 0; i < item.Links.Count; i++)
                {
                    current = item.Links[i];
                    if (((current != link) && (current.Node1 != current.Node2)) && (current.Node2 == item.ID))
                    {
                        stack.Push(current);
                        isLeaf = false;
                    }
                }
                if (isLeaf)
                {
                    list.Add(item);
                    pending = null;
                }
                else
                {
                    pending = item;
                }
            }
            else if (pending != null)
            {
                // The walk has just left the range, so the last in-range node with inflow becomes
                // a candidate.
                list.Add(pending);
                pending = null;
            }
        }
        return list;
    }

    /// <summary>
    /// Returns true when the conduit's downstream node has another conduit (ObjType 8) that is not
    /// tagged "WDT". A missing node or an exception is recorded in errors and gives false.
    /// </summary>
    private bool HasNonDemDownstreamConduit(TGIS_Shape linkShape, PCSWMM.TLink link, StringBuilder errors)
    {
        string message;
        FormMain main = AppContext.MainForm;
        try
        {
            PCSWMM.TLink other;
            int index;
            PCSWMM.TNode node = main.GetProject().FindNodeById(link.Node2);
            if (node == null)
            {
                message = string.Format("Invalid downstream node for DEM conduit {0} (Uid={1}):\r\n", link.ID, linkShape.Uid);
                errors.Append(message + string.Format(Localizer2.GetLocalizedString("705"), link.Node2, link.ID));
                return false;
            }
            for (index = 0; index < node.Links.Count; index++)
            {
                other = node.Links[index];
                if (((other != link) && (other.ObjType == 8)) && (other.Data[4] != "WDT"))
                {
                    return true;
                }
            }
        }
        catch (Exception exception)
        {
            message = string.Format("Invalid downstream node for DEM conduit {0} (Uid={1}):\r\n", link.ID, linkShape.Uid);
            errors.Append(message + AppHelpers.GetExceptionDetails(exception));
        }
        return false;
    }
}
