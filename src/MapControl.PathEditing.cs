/*
 * Takes a chain of selected network links and re-lays its nodes and links along another arc shape.
 * TryFindEditPath checks that the selected links form one unbranched chain, orders them from one
 * end, and builds dragHandles: one handle per node, holding the outgoing link's ID and Length.
 * When the mouse moves in snap mode, GetEditLayer and SelectEditShape pick a target arc, load its
 * vertices and cumulative offsets into editState, and place the handles on it. Relocate mode
 * spaces the handles in proportion to the link lengths, while Snap and Insert modes snap each
 * handle to the target. TryCommitEdit runs CommitPath only when every handle is snapped.
 * CommitPath then gathers the target vertices between handles, ApplyEditedNodes moves nodes and
 * rewrites links, and in Insert mode CreateSplitLinks replaces the target with two pieces.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using System.Linq;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
    #region Methods
    /// <summary>
    /// Returns true only when the selected links form one open chain whose ends and walk can be
    /// resolved. editLayer receives the layer of the first matching link.
    /// </summary>
    private bool TryFindEditPath(out TGIS_LayerVector editLayer)
    {
        // Clears the previous chain and target first, so every later false return leaves an empty
        // handle list and no loaded target.
        editLayer = null;
        editState.TargetUid = -1L;
        editState.Points = null;
        editState.Offsets = null;
        dragHandles.Clear();
        editState.LinkMap.Clear();
        try
        {
            List<TLink> selectedLinks = new List<TLink>();
            TBaseProject project = mainForm.GetActiveProject();
            string[] layers = mainForm.GetLayerNames();
            for (int i = 0; i < layers.Length; ++i)
            {
                if (mainForm.IsLayerTypeExtended(i))
                {
                    // The project list index equals the layer index when IsEpanetEngine is true
                    // and is 3 higher otherwise. For example, layer 2 maps to list 5.
                    var layerGroup = mainForm.IsEpanetEngine() ? i : i + 3;
                    TGIS_LayerVector layer = (TGIS_LayerVector)GisViewer.Get(layers[i]);
                    if (layer != null)
                    {
                        List<long> selectedUids = AppHelpers.GetSelectedShapeIds(layer);
                        for (int j = 0; j < selectedUids.Count; ++j)
                        {
                            // The shape is made editable before its name is read. The name is then
                            // matched against the project's links in that list.
                            TGIS_Shape shape = layer.GetShape(selectedUids[j]).MakeEditable();
                            string id = ShapeExtensions.GetName(shape);
                            TLink selectedLink = project.FindLinkInList(layerGroup, id);
                            if (selectedLink != null)
                            {
                                selectedLinks.Add(selectedLink);
                                // Only the first layer that yields a matching link is kept. Links
                                // found on later layers still join the chain.
                                if (editLayer == null)
                                {
                                    editLayer = layer;
                                }
                            }
                        }
                    }
                }
            }

            if (selectedLinks.Count == 0)
            {
                return false;
            }
            // Counts how many selected links touch each node, ignoring case. A count above 2 means
            // a branch and rejects the selection. For example, with links A-B, B-C and B-D, node B
            // reaches 3 on the third link.
            Dictionary<string, int> nodeIdOccCnt = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < selectedLinks.Count; ++i)
            {
                TLink link = selectedLinks[i];
                if (nodeIdOccCnt.ContainsKey(link.Node1))
                {
                    int value;
                    nodeIdOccCnt.TryGetValue(link.Node1, out value);
                    ++value;
                    if (value > 2)
                    {
                        return false;
                    }

                    nodeIdOccCnt[link.Node1] = value;
                }
                else
                {
                    nodeIdOccCnt.Add(link.Node1, 1);
                }

                if (nodeIdOccCnt.ContainsKey(link.Node2))
                {
                    int value;
                    nodeIdOccCnt.TryGetValue(link.Node2, out value);
                    ++value;
                    if (value > 2)
                    {
                        return false;
                    }

                    nodeIdOccCnt[link.Node2] = value;
                }
                else
                {
                    nodeIdOccCnt.Add(link.Node2, 1);
                }
            }
            // Nodes touched once are chain ends. Exactly two are required. A closed loop has none,
            // and two separate pieces such as A-B and C-D give four.
            List<string> chainEnds = new List<string>();
            foreach (KeyValuePair<string, int> keyValuePair in nodeIdOccCnt)
            {
                if (keyValuePair.Value == 1)
                {
                    chainEnds.Add(keyValuePair.Key);
                }
            }

            if (chainEnds.Count != 2)
            {
                return false;
            }
            // The walk follows Node1 to Node2, so it must start at an end that is some link's
            // Node1. If chainEnds[0] is not, chainEnds[1] is used. If neither is, the walk below
            // fails.
            string startNodeId = chainEnds[0];
            int k;
            for (k = 0; k < selectedLinks.Count; ++k)
            {
                TLink link2 = selectedLinks[k];
                if (link2.Node1 == startNodeId)
                {
                    break;
                }
            }
            if (k >= selectedLinks.Count)
            {
                startNodeId = chainEnds[1];
            }
            // Reuses the dictionary to map each selected link ID to its index. An entry is removed
            // when its link is visited, so no link is walked twice.
            nodeIdOccCnt.Clear();
            for (k = 0; k < selectedLinks.Count; ++k)
            {
                TLink link3 = selectedLinks[k];
                nodeIdOccCnt.Add(link3.ID, k);
            }
            // Each step finds, at the current node, a still-unvisited selected link whose Node1
            // matches the node ID (trimmed, ignoring case). It records a handle for the node and
            // moves on to that link's Node2. The step runs once per link.
            TBaseNode node = project.FindNodeInAnyList(startNodeId);
            double totalLength = 0.0;
            for (k = 0; k < selectedLinks.Count; ++k)
            {
                TGIS_Shape nodeShape = (node != null) ? node.GetShape() : null;
                if (nodeShape == null)
                {
                    return false;
                }
                TLink nextLink = null;
                int i;
                for (i = 0; i < node.Links.Count; ++i)
                {
                    nextLink = node.Links[i];
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(nextLink.Node1, node.ID) && nodeIdOccCnt.ContainsKey(nextLink.ID))
                    {
                        break;
                    }
                }
                // nextLink stays null when the node has no links. i reaches Count when none of its
                // links matched.
                if (nextLink == null || i >= node.Links.Count)
                {
                    return false;
                }
                nodeIdOccCnt.Remove(nextLink.ID);
                // The handle is named by the node ID and starts at the node's first vertex.
                // Description holds the link ID, and Distance holds the link's Length field, or 0
                // when the field does not parse.
                MapControl.EditTarget handle = new MapControl.EditTarget(node.ID);
                nodeShape.Lock(TGIS_Lock.Extent);
                handle.StartPoint = nodeShape.GetPoint(0, 0);
                nodeShape.Unlock();
                nodeShape = nextLink.GetLinkShape();
                handle.Description = nextLink.ID;
                handle.Distance = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(nodeShape, "Length"));
                this.dragHandles.Add(handle);
                node = project.FindNodeInAnyList(nextLink.Node2);
                totalLength += handle.Distance;
            }
            // Scale is the summed Length fields of the chain. For example, links of 30 and 70 give
            // 100. SelectEditShape later divides this by the target's length.
            editState.Scale = totalLength;
            // After the walk, node is the far end of the chain, reached through the last link's
            // Node2.
            if (node == null)
            {
                return false;
            }
            TGIS_Shape endShape = mainForm.gclass27_0.method_61(node.ID);
            if (endShape == null)
            {
                return false;
            }
            endShape.Lock(TGIS_Lock.Extent);
            this.editState.SecondPoint = endShape.GetPoint(0, 0);
            endShape.Unlock();
            // The end handle has no Description or Distance. With this handle there are links + 1
            // handles: 3 links give 4 handles. Handle i sits on node i and carries the link to
            // node i + 1.
            MapControl.EditTarget endHandle = new MapControl.EditTarget(node.ID);
            endHandle.StartPoint = this.editState.SecondPoint;
            dragHandles.Add(endHandle);
            // FirstPoint and SecondPoint are the chain's start and end. DrawOverlay labels them.
            this.editState.FirstPoint = dragHandles[0].StartPoint;
            // Refills the snap layer list with arc vector layers for which IsKnownLayerName is
            // false. The previous index is kept when still in range; otherwise the last item is
            // chosen, or -1 when the list is empty.
            int selectedIndex = cmbSnapLayers.SelectedIndex;
            cmbSnapLayers.Items.Clear();
            for (int i = 0; i < this.GisViewer.Items.Count; ++i)
            {
                TGIS_LayerVector vectorLayer = this.GisViewer.Items[i] as TGIS_LayerVector;
                if (vectorLayer != null && vectorLayer.DefaultShapeType == TGIS_ShapeType.Arc && !mainForm.IsKnownLayerName(((TGIS_Layer)vectorLayer).Name))
                {
                    cmbSnapLayers.Items.Add(((TGIS_Layer)vectorLayer).Name);
                }
            }
            if (selectedIndex >= ((ListBox.ObjectCollection)this.cmbSnapLayers.Items).Count || selectedIndex < 0)
            {
                selectedIndex = ((ListBox.ObjectCollection)cmbSnapLayers.Items).Count - 1;
            }
            this.cmbSnapLayers.SelectedIndex = selectedIndex;
            this.lblLayer.Text = Localizer2.GetLocalizedString("2366");
            return true;
        }
        catch (Exception exception)
        {
            // Any exception shows an error dialog, and the method returns false. The state may be
            // partly built when this happens.
            AppHelpers.ShowErrorDialog(exception, null);
        }
        return false;
    }

    /// <summary>
    /// Returns the shape on the current edit layer near mapPoint, or null when there is no edit
    /// layer.
    /// </summary>
    internal TGIS_Shape LocateShapeAt(TGIS_Point mapPoint)
    {
        TGIS_LayerVector gis_LayerVector = this.GetEditLayer();
        if (gis_LayerVector == null)
        {
            return null;
        }
        // Dividing the fixed tolerance of 5 by Zoom turns it into map units, so the pick radius
        // changes with the zoom.
        return gis_LayerVector.Locate(mapPoint, 5.0 / this.GisViewer.Zoom, true);
    }

    /// <summary>
    /// Reloads the target through SelectEditShape, which places or snaps the handles again. The
    /// commit then runs only when every handle reports IsSnapped.
    /// </summary>
    internal bool TryCommitEdit(TGIS_Shape referenceShape)
    {
        if (referenceShape == null)
        {
            return false;
        }
        referenceShape = referenceShape.MakeEditable();
        this.SelectEditShape(referenceShape);
        bool allSnapped = true;
        for (int i = 0; i < this.dragHandles.Count; i++)
        {
            if (!this.dragHandles[i].IsSnapped)
            {
                allSnapped = false;
                break;
            }
        }
        // Refreshes the status after the commit, whether CommitPath succeeds or fails.
        if (allSnapped)
        {
            bool result = this.CommitPath();
            mainForm.RefreshStatusSafe(true);
            return result;
        }
        // When some handle is unsnapped, the message is shown only with a network loaded and in
        // Snap or Insert mode. False is returned in every unsnapped case.
        if (FormMain.IsNetworkLoaded && (this.editMode == EditModes.Snap || this.editMode == EditModes.Insert))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2367"), MessageBoxIcon.Hand);
        }
        return false;
    }

    /// <summary>
    /// Moves each chain node to its snapped point, gives each chain link the new vertices, and
    /// updates the other links attached to the moved nodes. Entry 0 of links and linkVertices is
    /// unused, because link i joins node i-1 to node i.
    /// </summary>
    private void ApplyEditedNodes(TBaseNode[] nodes, TLink[] links, List<TGIS_Point>[] linkVertices)
    {
        // chainLinks lets UpdateConnectedLinks skip links of the chain. outsideLinks collects
        // every other link touching a moved node, keyed by ID so each is rewritten once.
        Dictionary<string, int> chainLinks = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        Dictionary<string, TLink> outsideLinks = new Dictionary<string, TLink>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 1; i < links.Length; i++)
        {
            chainLinks.Add(links[i].ID, i);
        }
        ChartFieldWriter fieldWriter = new ChartFieldWriter(mainForm);
        // nodes[i] pairs with dragHandles[i]. CommitPath sizes both to dragHandles.Count.
        for (int i = 0; i < nodes.Length; i++)
        {
            MapControl.EditTarget handle = dragHandles[i];
            TBaseNode movedNode = nodes[i];
            TGIS_Shape nodeShape = movedNode.GetShape();
            TGIS_Point newPoint = handle.EndPoint;
            // The snapped point is in the viewer's CS. It is converted to the node layer's CS only
            // when the two differ and the shape's lock level is below Extent.
            if (!((TGIS_Layer)nodeShape.Layer).CS.Equals(this.GisViewer.CS) && nodeShape.LockLevel < TGIS_Lock.Extent)
            {
                newPoint = ((TGIS_Layer)nodeShape.Layer).CS.FromCS(this.GisViewer.CS, newPoint);
            }
            // Polygon nodes are shifted by the move delta. The delta uses the old X and Y, so this
            // call must come before they are overwritten, or the delta would be zero.
            if (nodeShape is TGIS_ShapePolygon)
            {
                movedNode.Offset(newPoint.X - movedNode.X, newPoint.Y - movedNode.Y);
            }
            movedNode.X = newPoint.X;
            movedNode.Y = newPoint.Y;
            movedNode.WriteToShape(nodeShape);
        }
        // The first node has no previous handle, so its outside links are only queued and not
        // reshaped.
        this.UpdateConnectedLinks(nodes[0], null, chainLinks, outsideLinks);
        // For link i, the vertices gathered by CommitPath replace the old ones and the shape
        // fields are rewritten. Outside links at node i are then handled with handle i-1 as the
        // upstream end.
        for (var i = 1; i < links.Length; ++i)
        {
            var link = links[i];
            link.ClearVertices();
            link.SetPoints(linkVertices[i]);
            var shape = link.GetLinkShape();
            fieldWriter.RewriteLink(shape, link);
            var node = nodes[i];
            var upstreamHandle = this.dragHandles[i - 1];
            this.UpdateConnectedLinks(node, upstreamHandle, chainLinks, outsideLinks);
        }
        // Outside links are written only after all nodes and chain links are final, so each one
        // reflects the new positions.
        foreach (var item in outsideLinks.Values)
        {
            var baseObject = item;
            TGIS_Shape shape = baseObject?.GetLinkShape();
            fieldWriter.RewriteLink(shape, baseObject);
        }
        // The redraw runs only when at least one link was rewritten.
        if (fieldWriter.linksRewritten)
        {
            fieldWriter.RedrawAfterLinkRewrites();
        }
        // The new positions become the start points, so later edits and translations measure from
        // here.
        for (int i = 0; i < nodes.Length; i++)
        {
            MapControl.EditTarget movedHandle = dragHandles[i];
            movedHandle.StartPoint = movedHandle.EndPoint;
        }
        mainForm.RefreshViewer();
    }

    /// <summary>
    /// Handles links at the node that are not in the chain. A link running from the previous
    /// handle's node to this node is bent into an elbow when LinkInfo is found for it, or else its
    /// vertices are shifted by the previous handle's move. Every such link is queued in
    /// linksToWrite to be written.
    /// </summary>
    private void UpdateConnectedLinks(TBaseNode node, MapControl.EditTarget previousHandle, Dictionary<string, int> chainLinkIds, Dictionary<string, TLink> linksToWrite)
    {
        for (int i = 0; i < node.Links.Count; ++i)
        {
            TLink link = node.Links[i];
            if (!chainLinkIds.ContainsKey(link.ID))
            {
                // Only outside links running from the previous handle's node to this node are
                // reshaped, in other words links parallel to a chain link. Others are just queued
                // for rewriting.
                if (previousHandle != null && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, previousHandle.Name) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, node.ID))
                {
                    bool hasLinkInfo;
                    MapControl.LinkInfo linkInfo;
                    // LinkMap caches LinkInfo by link ID. On a miss, method_275 supplies it, and
                    // its result chooses between the elbow and the shift.
                    if (editState.LinkMap.ContainsKey(link.ID))
                    {
                        hasLinkInfo = true;
                        editState.LinkMap.TryGetValue(link.ID, out linkInfo);
                    }
                    else
                    {
                        hasLinkInfo = this.method_275(link, out linkInfo);
                    }
                    if (hasLinkInfo)
                    {
                        TGIS_Point endPoint = previousHandle.EndPoint;
                        MapControl.EditTarget nodeHandle = null;
                        // Looks up this node's handle by exact, case-sensitive name. If none
                        // matches, the link keeps its vertices but is still queued.
                        int j = 0;
                        while (j < this.dragHandles.Count)
                        {
                            if (this.dragHandles[j].Name == node.ID)
                            {
                                nodeHandle = this.dragHandles[j];
                                break;
                            }
                            else
                            {
                                j++;
                            }
                        }
                        if (nodeHandle != null)
                        {
                            TGIS_Point nodePoint = nodeHandle.EndPoint;
                            this.BuildElbowLink(endPoint, nodePoint, link, linkInfo);
                        }
                    }
                    else
                    {
                        // Shifts the vertices by the previous handle's move. StartPoint still
                        // holds the old position here, because ApplyEditedNodes resets it only at
                        // the end.
                        link.TranslateVertices(previousHandle.EndPoint.X - previousHandle.StartPoint.X, previousHandle.EndPoint.Y - previousHandle.StartPoint.Y);
                    }
                }
                if (!linksToWrite.ContainsKey(link.ID))
                {
                    linksToWrite.Add(link.ID, link);
                }
            }
        }
    }

    /// <summary>
    /// Replaces the link's vertices with two points offset by linkInfo.Length at right angles to
    /// the segment from segmentStart to segmentEnd. This keeps a parallel link visibly apart from
    /// the chain link.
    /// </summary>
    private void BuildElbowLink(TGIS_Point segmentStart, TGIS_Point segmentEnd, TLink link, MapControl.LinkInfo linkInfo)
    {
        link.ClearVertices();
        
        // The points arrive in the viewer's CS and are converted to the CS of the layer named by
        // ObjectTypeNames[5] when the two differ.
        TGIS_Layer linkLayer = VectorLayerExtensions.FindLayerByName(this.GisViewer, AppConstants.ObjectTypeNames[5]);
        if (!((TGIS_Layer)linkLayer).CS.Equals(this.GisViewer.CS))
        {
            segmentStart = ((TGIS_Layer)linkLayer).CS.FromCS(this.GisViewer.CS, segmentStart);
            segmentEnd = ((TGIS_Layer)linkLayer).CS.FromCS(this.GisViewer.CS, segmentEnd);
        }
        
        var segmentLength = TGIS_Utils.GisPoint2Point(segmentStart, segmentEnd);

        // offsetX and offsetY are the sizes of a vector of length linkInfo.Length at right angles
        // to the segment. For example, from (0,0) to (3,4) with Length 5, the segment length is 5,
        // offsetX is 4 and offsetY is 3.
        double deltaX = Math.Abs(segmentEnd.X - segmentStart.X);
        double offsetX = Math.Abs(segmentEnd.Y - segmentStart.Y) * linkInfo.Length / segmentLength;
        double offsetY = deltaX * linkInfo.Length / segmentLength;
        double vertexX;
        double vertexY;
        // With IsSelected, the example gives vertices (4,-3) and (7,1), on one side of the
        // segment. Without it, the signs flip and the vertices fall on the other side, at (-4,3)
        // and (-1,7). The comparisons choose signs so the offset stays perpendicular whatever the
        // segment's direction.
        if (linkInfo.IsSelected)
        {
            if (segmentEnd.Y > segmentStart.Y)
            {
                vertexX = segmentStart.X + offsetX;
            }
            else
            {
                vertexX = segmentStart.X - offsetX;
            }
            if (segmentEnd.X > segmentStart.X)
            {
                vertexY = segmentStart.Y - offsetY;
            }
            else
            {
                vertexY = segmentStart.Y + offsetY;
            }
            link.AddVertex(vertexX, vertexY);
            if (segmentEnd.Y > segmentStart.Y)
            {
                vertexX = segmentEnd.X + offsetX;
            }
            else
            {
                vertexX = segmentEnd.X - offsetX;
            }
            if (segmentEnd.X > segmentStart.X)
            {
                vertexY = segmentEnd.Y - offsetY;
            }
            else
            {
                vertexY = segmentEnd.Y + offsetY;
            }
            link.AddVertex(vertexX, vertexY);
            return;
        }
        if (segmentEnd.Y > segmentStart.Y)
        {
            vertexX = segmentStart.X - offsetX;
        }
        else
        {
            vertexX = segmentStart.X + offsetX;
        }
        if (segmentEnd.X > segmentStart.X)
        {
            vertexY = segmentStart.Y + offsetY;
        }
        else
        {
            vertexY = segmentStart.Y - offsetY;
        }
        link.AddVertex(vertexX, vertexY);
        if (segmentEnd.Y > segmentStart.Y)
        {
            vertexX = segmentEnd.X - offsetX;
        }
        else
        {
            vertexX = segmentEnd.X + offsetX;
        }
        if (segmentEnd.X > segmentStart.X)
        {
            vertexY = segmentEnd.Y + offsetY;
        }
        else
        {
            vertexY = segmentEnd.Y - offsetY;
        }
        link.AddVertex(vertexX, vertexY);
    }

    /// <summary>
    /// Builds arrays indexed like dragHandles and checks that every node and link still exists,
    /// showing a not-found message otherwise. It then hands the arrays to ApplyEditedNodes.
    /// </summary>
    private bool CommitPath()
    {
        bool result = false;
        TBaseNode[] nodes = new TBaseNode[dragHandles.Count];
        TLink[] links = new TLink[dragHandles.Count];
        List<TGIS_Point>[] linkVertices = new List<TGIS_Point>[dragHandles.Count];
        TBaseProject project = mainForm.GetActiveProject();
        try
        {
            if (dragHandles == null || dragHandles.Count == 0)
            {
                return false;
            }
            if (project == null)
            {
                return false;
            }
            // Node i comes from handle i's name. Link i comes from the previous handle's
            // Description, so it is the link from node i-1 to node i, and index 0 of links stays
            // empty.
            MapControl.EditTarget previousHandle = this.dragHandles[0];
            TBaseNode node = project.FindNodeInAnyList(previousHandle.Name);
            if (node == null)
            {
                FormMessage.ShowTextWithIcon(ChartFieldWriter.GetNotFoundMessage(8, previousHandle.Name, string.Empty), MessageBoxIcon.Hand);
                return false;
            }
            nodes[0] = node;
            for (int i = 1; i < dragHandles.Count; i++)
            {
                MapControl.EditTarget currentHandle = this.dragHandles[i];
                node = project.FindNodeInAnyList(currentHandle.Name);
                nodes[i] = node;
                if (node == null)
                {
                    FormMessage.ShowTextWithIcon(ChartFieldWriter.GetNotFoundMessage(8, currentHandle.Name, string.Empty), MessageBoxIcon.Hand);
                    return false;
                }
                var chainLink = project.FindLinkInAnyList(previousHandle.Description);
                var linkShape = chainLink?.GetLinkShape();
                if (chainLink == null || linkShape == null)
                {
                    FormMessage.ShowTextWithIcon(ChartFieldWriter.GetNotFoundMessage(9, previousHandle.Description, string.Empty), MessageBoxIcon.Hand);
                    return false;
                }
                links[i] = chainLink;
                linkVertices[i] = new List<TGIS_Point>();
                // Collects the target vertices between the two handles. Forward, previous
                // StartIndex 3 and current EndIndex 7 give vertices 3 to 6. Backward, when the
                // handles lie in reverse order along the target, previous StartIndex 7 and current
                // EndIndex 3 give 6, 5, 4, 3. Equal indices give no inner vertices.
                if (currentHandle.EndIndex + 1 <= previousHandle.StartIndex)
                {
                    for (int j = previousHandle.StartIndex - 1; j >= currentHandle.EndIndex; j--)
                    {
                        TGIS_Point vertex = editState.Points[j];
                        // Each vertex moves from the viewer's CS to the link layer's CS only when
                        // they differ and the link shape's lock level is below Extent.
                        if (!((TGIS_Layer)linkShape.Layer).CS.Equals(GisViewer.CS) && linkShape.LockLevel < TGIS_Lock.Extent)
                        {
                            vertex = ((TGIS_Layer)linkShape.Layer).CS.FromCS(GisViewer.CS, vertex);
                        }
                        linkVertices[i].Add(vertex);
                    }
                }
                else
                {
                    for (int j = previousHandle.StartIndex; j < currentHandle.EndIndex; j++)
                    {
                        TGIS_Point vertexPoint = editState.Points[j];
                        if (!((TGIS_Layer)linkShape.Layer).CS.Equals(GisViewer.CS) && linkShape.LockLevel < TGIS_Lock.Extent)
                        {
                            vertexPoint = ((TGIS_Layer)linkShape.Layer).CS.FromCS(GisViewer.CS, vertexPoint);
                        }
                        linkVertices[i].Add(vertexPoint);
                    }
                }
                previousHandle = currentHandle;
            }
            ApplyEditedNodes(nodes, links, linkVertices);
            // Insert mode splits the target only after the nodes and chain links have been
            // updated.
            if (editMode == EditModes.Insert)
            {
                CreateSplitLinks();
            }
            return true;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        // result is never set to true, so any exception path returns false after the error dialog.
        return result;
    }

    /// <summary>
    /// Replaces the target arc with two new arcs. The first runs from the target's start to the
    /// first handle, and the second from the last handle to the target's end. Both copy the
    /// target's attributes and get unique names.
    /// </summary>
    private void CreateSplitLinks()
    {
        bool hasConduits = mainForm.HasValidConduits();
        TBaseProject project = mainForm.GetActiveProject();
        int linkObjectType;
        if (mainForm.IsEpanetEngine())
        {
            linkObjectType = 3;
        }
        else
        {
            linkObjectType = 8;
        }
        TGIS_LayerVector editLayer = this.GetEditLayer();
        // TargetUid was set by LoadPointsFromShape when the target was loaded.
        TGIS_Shape referenceShape = editLayer.GetShape(editState.TargetUid);
        TGIS_Shape editableReference = referenceShape.MakeEditable();
        string referenceName = ShapeExtensions.GetName(editableReference);
        double referenceLength = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(editableReference, "Length"));
        // The target is deleted here. editableReference is still used below as the attribute
        // source and the length reference for both pieces.
        mainForm.gclass27_0.DeleteShape(editableReference);
        MapControl.EditTarget handle = dragHandles[0];

        TGIS_Shape firstPiece = editLayer.CreateShape(TGIS_ShapeType.Arc, editLayer.DefaultDimension);
        firstPiece.Reset();
        firstPiece.Lock(TGIS_Lock.Internal);
        firstPiece.AddPart();
        // ThirdPoint is set to Points[0] in LoadPointsFromShape, so this point is normally
        // skipped, which avoids a duplicate first vertex.
        double distance = TGIS_Utils.GisPoint2Point(editState.ThirdPoint, editState.Points[0]);
        if (distance > 0.0)
        {
            firstPiece.AddPoint(editState.ThirdPoint);
        }
        // Vertices before the first handle's EndIndex go into the first piece, which then ends at
        // that handle's snapped point.
        for (int vertexIndex = 0; vertexIndex < handle.EndIndex; vertexIndex++)
        {
            firstPiece.AddPoint(editState.Points[vertexIndex]);
        }
        firstPiece.AddPoint(handle.EndPoint);
        firstPiece.Unlock();
        VectorLayerExtensions.CopyShapeAttributes(editLayer, editableReference, firstPiece);
        // The first piece's outlet is the chain's first node.
        firstPiece.SetField("OutletNode", handle.Name);
        string pieceName = ArcSplitTask.GetUniqueName(project, referenceName, linkObjectType);
        firstPiece.SetField("Name", pieceName);
        // GetSettingsFlag chooses a geometric length or a share of the target's Length field. For
        // example, a field of 120 and geometric lengths of 40 out of 100 give 48.
        if (mainForm.GetSettingsFlag())
        {
            ShapeMeasures.UpdateShapeLength(firstPiece, null);
        }
        else
        {
            distance = Math.Round(referenceLength * firstPiece.Length() / editableReference.Length(), 3);
            firstPiece.SetField("Length", distance);
        }
        // When IsSwmmEngine is true, the offset is 0 if HasValidConduits returned true. Otherwise
        // it is the node shape's InvertElev field text.
        if (mainForm.IsSwmmEngine())
        {
            if (hasConduits)
            {
                firstPiece.SetField("OutOffset", 0);
            }
            else
            {
                TGIS_Shape outletNodeShape = mainForm.gclass27_0.method_61(handle.Name);
                firstPiece.SetField("OutOffset", AppHelpers.GetShapeFieldString(outletNodeShape, "InvertElev"));
            }
        }
        mainForm.gclass27_0.method_13(firstPiece, false, null, null);
        // The second piece uses the last handle, whose snapped point starts the piece.
        handle = dragHandles[dragHandles.Count - 1];

        TGIS_Shape secondPiece = editLayer.CreateShape(TGIS_ShapeType.Arc, editLayer.DefaultDimension);
        secondPiece.Reset();
        secondPiece.Lock(TGIS_Lock.Internal);
        secondPiece.AddPart();
        // The snapped point is skipped when it coincides with the vertex at the handle's
        // StartIndex, avoiding a duplicate.
        distance = TGIS_Utils.GisPoint2Point(handle.EndPoint, editState.Points[handle.StartIndex]);
        if (distance > 0.0)
        {
            secondPiece.AddPoint(handle.EndPoint);
        }
        // Copies every vertex from the handle's StartIndex to the end of the target.
        for (int index = handle.StartIndex; index < editState.Points.Length; ++index)
        {
            secondPiece.AddPoint(editState.Points[index]);
        }
        secondPiece.Unlock();
        VectorLayerExtensions.CopyShapeAttributes(editLayer, editableReference, secondPiece);
        pieceName = ArcSplitTask.GetUniqueName(project, referenceName, linkObjectType);
        secondPiece.SetField("Name", pieceName);
        // The second piece's inlet is the chain's last node.
        secondPiece.SetField("InletNode", handle.Name);
        if (mainForm.GetSettingsFlag())
        {
            ShapeMeasures.UpdateShapeLength(secondPiece, null);
        }
        else
        {
            distance = Math.Round(referenceLength * secondPiece.Length() / editableReference.Length(), 3);
            secondPiece.SetField("Length", distance);
        }
        if (mainForm.IsSwmmEngine())
        {
            if (hasConduits)
            {
                secondPiece.SetField("InOffset", 0);
            }
            else
            {
                TGIS_Shape inletNodeShape = mainForm.gclass27_0.method_61(handle.Name);
                secondPiece.SetField("InOffset", AppHelpers.GetShapeFieldString(inletNodeShape, "InvertElev"));
            }
        }
        mainForm.gclass27_0.method_13(secondPiece, false, null, null);
    }

    private TGIS_LayerVector GetEditLayer()
    {
        TGIS_LayerVector result;
        // Insert mode edits the active vector layer. Other modes use the layer named in
        // cmbSnapLayers, which TryFindEditPath fills with arc vector layers only.
        if (this.editMode == EditModes.Insert)
        {
            result = mainForm.GetActiveVectorLayer();
        }
        else
        {
            result = (TGIS_LayerVector)this.GisViewer.Get(this.cmbSnapLayers.Text);
        }
        return result;
    }

    internal void OnMouseMoveMap(TGIS_Point mapPoint)
    {
        Point point = this.GisViewer.MapToScreen(mapPoint);
        // Moves of 2 screen pixels or less since the last handled point are ignored, which limits
        // relocating and repainting.
        if (AppHelpers.GetPointDistance(point, this.lastScreenPoint) > 2.0)
        {
            this.lastScreenPoint = point;
            // Slide mode moves handles along the target. Snap mode retargets only when the shape
            // under the cursor changes. A null shape clears the target and resets the handles.
            if (this.IsSlideModeActive())
            {
                this.UpdatePathHandles(mapPoint);
            }
            else if (this.IsSnapModeActive())
            {
                TGIS_LayerVector gis_LayerVector = this.GetEditLayer();
                if (gis_LayerVector == null)
                {
                    return;
                }
                TGIS_Shape shape = gis_LayerVector.Locate(mapPoint, 5.0 / this.GisViewer.Zoom, true);
                if (shape == null)
                {
                    this.SelectEditShape(shape);
                }
                else if (this.editState.TargetUid != shape.Uid)
                {
                    this.SelectEditShape(shape);
                }
            }
            else
            {
                return;
            }
            // The viewer tag set here is cleared by DrawOverlay once it has painted.
            ViewerExtensions.SetViewerTag(this.GisViewer, this);
            this.GisViewer.Refresh();
        }
    }

    public void DrawOverlay(Graphics graphics)
    {
        SolidBrush solidBrush = new SolidBrush(Color.White);
        Pen pen = new Pen(Color.Black, 1f);
        // The first localized label marks the chain start (FirstPoint) and the target start
        // (ThirdPoint). The second marks the chain end and the target end.
        string labelText = Localizer2.GetLocalizedString("2368");
        Color labelColor = Color.LightBlue;
        SizeF labelSize = graphics.MeasureString(labelText, this.GisViewer.Font);
        List<RectangleF> placedBoxes = new List<RectangleF>();
        this.DrawLabel(graphics, labelText, labelSize, this.editState.FirstPoint, labelColor, placedBoxes);
        // Target labels are drawn in white, only when a target is loaded and slide mode is off. A
        // TargetUid of 0 or less counts as no target.
        if (this.editState.TargetUid > 0L && !this.IsSlideModeActive())
        {
            this.DrawLabel(graphics, labelText, labelSize, this.editState.ThirdPoint, Color.White, placedBoxes);
        }
        labelText = Localizer2.GetLocalizedString("2369");
        labelSize = graphics.MeasureString(labelText, this.GisViewer.Font);
        this.DrawLabel(graphics, labelText, labelSize, this.editState.SecondPoint, labelColor, placedBoxes);
        if (this.editState.TargetUid > 0L && !this.IsSlideModeActive())
        {
            this.DrawLabel(graphics, labelText, labelSize, this.editState.FourthPoint, Color.White, placedBoxes);
        }
        // Each handle is drawn as an 8-pixel circle. It is blue when dirty, white when snapped and
        // red otherwise, and dirty takes precedence over snapped.
        for (int i = 0; i < this.dragHandles.Count; i++)
        {
            Point point = this.GisViewer.MapToScreen(this.dragHandles[i].EndPoint);
            Rectangle rectangle = new Rectangle(point.X - 4, point.Y - 4, 8, 8);
            if (this.dragHandles[i].IsDirty)
            {
                graphics.FillEllipse(Brushes.Blue, rectangle);
            }
            else if (this.dragHandles[i].IsSnapped)
            {
                graphics.FillEllipse(solidBrush, rectangle);
            }
            else
            {
                graphics.FillEllipse(Brushes.Red, rectangle);
            }
            graphics.DrawEllipse(pen, rectangle);
        }
        // The target's end markers are drawn whenever a target is loaded, including in slide mode.
        if (this.editState.TargetUid > 0L)
        {
            Point point = this.GisViewer.MapToScreen(this.editState.ThirdPoint);
            Rectangle rectangle = new Rectangle(point.X - 4, point.Y - 4, 8, 8);
            graphics.FillEllipse(Brushes.Blue, rectangle);
            point = this.GisViewer.MapToScreen(this.editState.FourthPoint);
            rectangle = new Rectangle(point.X - 4, point.Y - 4, 8, 8);
            graphics.FillEllipse(Brushes.Blue, rectangle);
        }
        solidBrush.Dispose();
        pen.Dispose();
        ViewerExtensions.ClearViewerTag(this.GisViewer);
    }

    private void DrawLabel(Graphics graphics, string text, SizeF textSize, TGIS_Point mapPoint, Color color, List<RectangleF> placedBoxes)
    {
        // An alpha of 196 out of 255 makes the fill slightly transparent.
        SolidBrush solidBrush = new SolidBrush(Color.FromArgb(196, (int)color.R, (int)color.G, (int)color.B));
        StringFormat stringFormat = new StringFormat();
        Pen pen = new Pen(Color.Black, 1f);
        stringFormat.Alignment = StringAlignment.Center;
        stringFormat.LineAlignment = StringAlignment.Center;
        Point point = this.GisViewer.MapToScreen(mapPoint);
        // The box sits 6 pixels right of and below the point, with 4 pixels of padding on each
        // side.
        RectangleF labelBox = new RectangleF((float)(point.X + 6), (float)(point.Y + 6), textSize.Width + 8f, textSize.Height + 8f);
        // In one pass in list order, each earlier box that overlaps pushes this box down by its
        // height plus 3 pixels. The final box is recorded for later labels.
        for (int i = 0; i < placedBoxes.Count; i++)
        {
            if (placedBoxes[i].IntersectsWith(labelBox))
            {
                labelBox.Offset(0f, labelBox.Height + 3f);
            }
        }
        placedBoxes.Add(labelBox);
        graphics.FillRectangle(solidBrush, labelBox);
        graphics.DrawRectangle(pen, labelBox.X, labelBox.Y, labelBox.Width, labelBox.Height);
        graphics.DrawString(text, this.GisViewer.Font, Brushes.Black, labelBox, stringFormat);
        solidBrush.Dispose();
        pen.Dispose();
    }

    private void LoadPointsFromShape(TGIS_Shape shape)
    {
        // Only part 0 of the shape is read.
        int numPoints = shape.GetNumPoints();
        editState.Points = null;
        editState.Offsets = null;
        editState.Points = new TGIS_Point[numPoints];
        editState.Offsets = new double[numPoints];
        // Reversal happens only in snap mode with Relocate and chkReverse checked. Points[0] then
        // holds the shape's last vertex, so the chain runs the other way along the target.
        if (IsSnapModeActive() && editMode == EditModes.Relocate && chkReverse.Checked)
        {
            for (int i = 0; i < numPoints; i++)
            {
                editState.Points[i] = shape.GetPoint(0, numPoints - 1 - i);
            }
        }
        else
        {
            for (int i = 0; i < numPoints; i++)
            {
                editState.Points[i] = shape.GetPoint(0, i);
            }
        }
        // ThirdPoint and FourthPoint are the start and end of the loaded path, in load order.
        editState.ThirdPoint = editState.Points[0];
        editState.FourthPoint = editState.Points[numPoints - 1];
        editState.TargetUid = shape.Uid;
        // Offsets holds the cumulative distance along the path, and Tolerance the total. For
        // example, points (0,0), (3,4) and (3,10) give offsets 0, 5 and 11, and a Tolerance of 11.
        double distance = 0.0;
        TGIS_Point previousPoint = editState.ThirdPoint;
        editState.Offsets[0] = 0.0;
        for (int i = 1; i < numPoints; i++)
        {
            TGIS_Point point = editState.Points[i];
            distance += TGIS_Utils.GisPoint2Point(previousPoint, point);
            editState.Offsets[i] = distance;
            previousPoint = point;
        }
        editState.Tolerance = distance;
    }

    private void SelectEditShape(TGIS_Shape shape)
    {
        // With no shape, the target is cleared and every handle goes back to its start unsnapped,
        // so TryCommitEdit cannot commit.
        if (shape == null)
        {
            editState.TargetUid = -1L;
            for (int i = 0; i < dragHandles.Count; i++)
            {
                MapControl.EditTarget handle = dragHandles[i];
                handle.EndPoint = handle.StartPoint;
                handle.IsSnapped = false;
            }
            return;
        }
        shape = shape.MakeEditable();
        LoadPointsFromShape(shape);
        if (FormMain.IsNetworkLoaded)
        {
            if (editMode == EditModes.Relocate)
            {
                // scale is the chain length over the target length. With a chain of 100 and a
                // target of 50, scale is 2, and an inner handle at chain distance 30 goes to
                // position 15 along the target.
                double scale = editState.Scale / editState.Tolerance;
                int lastHandle = dragHandles.Count - 1;
                // The first and last handles are pinned to the target's ends and marked snapped.
                // The first handle's StartIndex is 1, so its link's vertices start after
                // Points[0].
                dragHandles[0].EndPoint = editState.ThirdPoint;
                dragHandles[0].IsSnapped = true;
                dragHandles[0].StartIndex = 1;
                dragHandles[lastHandle].EndPoint = editState.FourthPoint;
                dragHandles[lastHandle].IsSnapped = true;
                double chainDistance = dragHandles[0].Distance;
                // chainDistance starts at the first link's length and adds each inner handle's
                // link length. Handle i therefore sits at the sum of the first i links.
                for (int i = 1; i < lastHandle; i++)
                {
                    MapControl.EditTarget innerHandle = this.dragHandles[i];
                    double position = chainDistance / scale;
                    this.PlaceHandleAtDistance(innerHandle, position);
                    chainDistance += innerHandle.Distance;
                }
                MapControl.EditTarget endHandle = dragHandles[lastHandle];
                // Both indices of the end handle point at the last vertex, so the last link
                // collects vertices up to, but not including, it.
                int lastPointIndex = editState.Points.Length - 1;
                endHandle.EndIndex = lastPointIndex;
                endHandle.StartIndex = lastPointIndex;
            }
            else if (editMode == EditModes.Snap || editMode == EditModes.Insert)
            {
                // Each handle is fitted on its own from its start point. method_271 returns its
                // new point and the two indices stored below. A handle is snapped when the
                // returned distance is under the snap distance, and text that does not parse gives
                // 0, so nothing snaps.
                double snapDistance = AppHelpers.ParseDoubleOrZero(txtSnapDist.Text);
                for (int i = 0; i < dragHandles.Count; i++)
                {
                    MapControl.EditTarget snapHandle = dragHandles[i];
                    int nextIndex;
                    int segmentIndex;
                    double distance;
                    int pathPosition;
                    snapHandle.EndPoint = method_271(editState.Points, snapHandle.StartPoint, out nextIndex, out segmentIndex, out distance, out pathPosition);
                    snapHandle.StartIndex = nextIndex;
                    snapHandle.EndIndex = segmentIndex;
                    snapHandle.IsSnapped = (distance < snapDistance);
                }
            }
        }
    }
    #endregion
}
