/*
 * Builds a longitudinal profile around a selected link or node, then handles link depth, the
 * animation timeline and the profile's toolbar commands. The profile code walks from the selection
 * through each node's Links list, first upstream and then downstream, taking at most two steps per
 * direction. It records every link it takes in the shared profileLinks dictionary so that no link
 * is used twice. The resulting chain of links and nodes is loaded into ConduitLink and
 * NodeElevationData records and handed to LoadProfile. The timeline code merges series timestamps
 * into gclass93_0.Timestamps and maps each series onto those frames before the playback control is
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TatukGIS.NDK;

using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;

using PCSWMM;


public partial class ProfileView : System.Windows.Forms.UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{
    /// <summary>
    /// Builds the chain around the link as follows: up to two links upstream of Node1, then the
    /// link itself, then up to two links downstream of Node2. Either side can fall back to the
    /// other direction when bool_15 is false. Any failed lookup, failed load or inconsistent chain
    /// ends the method silently, and no profile is drawn.
    /// </summary>
    internal void ShowProfileForLink(TLink link)
    {
        if (link == null)
        {
            return;
        }
        try
        {
            List<ConduitLink> list = new List<ConduitLink>();
            List<NodeElevationData> profileNodes = new List<NodeElevationData>();
            List<int> segmentIndexes = new List<int>();
            // The layer is looked up by the link's type name and becomes current only when it is
            // not already current.
            TatukGIS.NDK.TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, link.GetTypeName());
            if (layer != null && mainForm.GetCurrentLayer() != layer)
            {
                mainForm.SetCurrentLayer(layer);
            }
            // The upstream end Node1 is the starting point; a missing project or node ends the
            // method without a message.
            TBaseNode tbaseNode = mainForm.GetActiveProject()?.FindNodeInAnyList(link.Node1);
            if (tbaseNode == null)
            {
                return;
            }
            TBaseNode tbaseNode2 = tbaseNode;
            Stack<TBaseNode> stack = new Stack<TBaseNode>();
            Stack<TLink> stack2 = new Stack<TLink>();
            // profileLinks is reset on every call and compares IDs case-insensitively. Every walk
            // both reads and extends it, and that is what stops a link from being taken twice.
            profileLinks = new Dictionary<string, TLink>(StringComparer.InvariantCultureIgnoreCase);
            // This is the first upstream step from Node1. When it finds a link, a second step runs
            // from the node it reached, which is on top of the stack.
            if (!WalkUpstreamStacks(tbaseNode, stack, stack2))
            {
                return;
            }
            if (stack.Count > 0)
            {
                tbaseNode = stack.Peek();
                if (!WalkUpstreamStacks(tbaseNode, stack, stack2))
                {
                    return;
                }
            }
            // Only when nothing lies upstream and bool_15 is false: the selected link is
            // registered first, so the downstream search from Node1 cannot choose it, and up to
            // two outgoing links are pushed instead.
            if (stack.Count == 0 && !mainForm.bool_15)
            {
                // Removing the key before Add keeps a repeated registration of the same ID from
                // throwing a duplicate-key exception.
                if (profileLinks.ContainsKey(link.ID))
                {
                    profileLinks.Remove(link.ID);
                }
                profileLinks.Add(link.ID, link);
                if (!WalkDownstreamStacks(tbaseNode, stack, stack2))
                {
                    return;
                }
                if (stack.Count > 0)
                {
                    tbaseNode = stack.Peek();
                    // The second step is skipped when the top of the stack is Node1 itself.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode.ID, tbaseNode2.ID) && !WalkDownstreamStacks(tbaseNode, stack, stack2))
                    {
                        return;
                    }
                }
            }
            List<TBaseNode> chainNodes = new List<TBaseNode>();
            List<TLink> chainLinks = new List<TLink>();
            // Popping reverses the push order, so the item farthest from Node1 comes first. For
            // example, pushing U1 then U2 with links L1 then L2 gives nodes [U2, U1] and links
            // [L2, L1].
            while (stack.Count > 0)
            {
                tbaseNode = stack.Pop();
                chainNodes.Add(tbaseNode);
            }
            while (stack2.Count > 0)
            {
                TLink tlink = stack2.Pop();
                chainLinks.Add(tlink);
            }
            // Appending the selected link and Node1 next gives, in the two-step upstream case,
            // nodes [U2, U1, N1] and links [L2, L1, link].
            chainLinks.Add(link);
            chainNodes.Add(tbaseNode2);
            if (profileLinks.ContainsKey(link.ID))
            {
                profileLinks.Remove(link.ID);
            }
            profileLinks.Add(link.ID, link);
            // The downstream part starts at Node2. That node is appended here, and tbaseNode2 now
            // holds it so the code can tell whether later walks added anything.
            tbaseNode = mainForm.GetActiveProject()?.FindNodeInAnyList(link.Node2);
            if (tbaseNode == null)
            {
                return;
            }
            tbaseNode2 = tbaseNode;
            chainNodes.Add(tbaseNode);
            // Up to two downstream steps are appended from Node2. The second step runs only when
            // the last node is no longer Node2, meaning the first step found a link.
            if (!WalkDownstreamLists(tbaseNode, chainNodes, chainLinks))
            {
                return;
            }
            tbaseNode = chainNodes[chainNodes.Count - 1];
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode.ID, tbaseNode2.ID) && !WalkDownstreamLists(tbaseNode, chainNodes, chainLinks))
            {
                return;
            }
            tbaseNode = chainNodes[chainNodes.Count - 1];
            // When nothing was added downstream and bool_15 is false, up to two links that enter
            // Node2 and are not yet taken are appended instead.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode.ID, tbaseNode2.ID) && !mainForm.bool_15)
            {
                if (!WalkUpstreamLists(tbaseNode, chainNodes, chainLinks))
                {
                    return;
                }
                tbaseNode = chainNodes[chainNodes.Count - 1];
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode.ID, tbaseNode2.ID) && !WalkUpstreamLists(tbaseNode, chainNodes, chainLinks))
                {
                    return;
                }
            }
            // A valid chain has exactly one more node than links, for example 5 nodes and 4 links.
            // Any other count ends the method without drawing.
            if (chainNodes.Count != chainLinks.Count + 1)
            {
                return;
            }
            // conduitsById holds the first conduit per string_0, compared case-insensitively, and
            // is passed to AddConnectedConduits for every node.
            Dictionary<string, ConduitLink> conduitsById = new Dictionary<string, ConduitLink>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < chainLinks.Count; i++)
            {
                // A link with no shape, or one that LoadConduit rejects, aborts the whole profile.
                TatukGIS.NDK.TGIS_Shape linkShape = chainLinks[i].GetLinkShape();
                if (linkShape == null)
                {
                    return;
                }
                ConduitLink conduit = new ConduitLink();
                if (!mainForm.gclass34_0.LoadConduit(linkShape, conduit))
                {
                    return;
                }
                list.Add(conduit);
                // Without this check, a repeated string_0 would make Add throw.
                if (!conduitsById.ContainsKey(conduit.string_0))
                {
                    conduitsById.Add(conduit.string_0, conduit);
                }
            }
            for (int i = 0; i < chainNodes.Count; i++)
            {
                TatukGIS.NDK.TGIS_Shape nodeShape = chainNodes[i]?.GetShape();
                if (nodeShape == null)
                {
                    return;
                }
                NodeElevationData nodeData = new NodeElevationData();
                if (!mainForm.gclass34_0.LoadNode(nodeShape, nodeData, true))
                {
                    return;
                }
                mainForm.gclass34_0.AddConnectedConduits(nodeData, conduitsById);
                profileNodes.Add(nodeData);
                // The first node contributes its own index, and each later node contributes the
                // previous index and its own. For example, 3 nodes give [0, 0, 1, 1, 2].
                if (i == 0)
                {
                    segmentIndexes.Add(i);
                }
                else
                {
                    segmentIndexes.Add(i - 1);
                    segmentIndexes.Add(i);
                }
                // This check runs for each loaded node, but Activate is called only while
                // draggableTab2 is hidden.
                if (!mainForm.draggableTab2.Visible)
                {
                    mainForm.draggableTab2.Activate();
                }
            }
            LoadProfile(list, profileNodes, segmentIndexes, false, null, null, null);
            // LastElementId is set to the link and LastNodeId is cleared, so CommandCopy_Click
            // then acts on this link.
            LastElementId = link.ID;
            LastNodeId = string.Empty;
            HoverItemName = null;
            RefreshProfilePanel();
            pnlProfile.Focus();
        }
        catch (Exception ex)
        {
            // Any exception only writes its message to the console. profileLinks keeps whatever
            // entries the walks had added by then.
            Console.Write(ex.Message);
        }
    }

    /// <summary>
    /// Finds one link entering the node (its Node2 equals node.ID, trimmed and case-insensitive)
    /// that is not in profileLinks. That link is pushed and recorded, and its Node1 is pushed after
    /// it. A pipe is preferred: the second pass accepts any link type, and runs only when the first
    /// pass checked every link without a match. The method returns false only when the far node
    /// cannot be found. When nothing matches it returns true and pushes nothing, so callers detect
    /// progress from the stack count or its top.
    /// </summary>
    private bool WalkUpstreamStacks(TBaseNode node, Stack<TBaseNode> nodes, Stack<TLink> links)
    {
        int i = 0;
        int count = node.Links.Count;
        while (i < count)
        {
            TLink tlink = node.Links[i];
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, node.ID) && tlink.IsPipe && !profileLinks.ContainsKey(tlink.ID))
            {
                links.Push(tlink);
                if (!profileLinks.ContainsKey(tlink.ID))
                {
                    profileLinks.Add(tlink.ID, tlink);
                }
                TBaseNode tbaseNode2 = mainForm.GetActiveProject().FindNodeInAnyList(tlink.Node1);
                if (tbaseNode2 == null)
                {
                    return false;
                }
                nodes.Push(tbaseNode2);
                break;
            }
            i++;
        }
        // i reaches count only when the pipe-only loop ended without breaking, that is, without a
        // match.
        if (i >= count)
        {
            for (int j = 0; j < node.Links.Count; j++)
            {
                TLink tlink = node.Links[j];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, node.ID) && !profileLinks.ContainsKey(tlink.ID))
                {
                    links.Push(tlink);
                    if (!profileLinks.ContainsKey(tlink.ID))
                    {
                        profileLinks.Add(tlink.ID, tlink);
                    }
                    TBaseNode tbaseNode2 = mainForm.GetActiveProject()?.FindNodeInAnyList(tlink.Node1);
                    if (tbaseNode2 == null)
                    {
                        return false;
                    }
                    nodes.Push(tbaseNode2);
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Same search as WalkUpstreamStacks, but the results are appended to lists, so the new node
    /// becomes the last element; callers read chainNodes[Count - 1].
    /// </summary>
    private bool WalkUpstreamLists(TBaseNode node, List<TBaseNode> nodes, List<TLink> links)
    {
        int i = 0;
        int count = node.Links.Count;
        while (i < count)
        {
            TLink tlink = node.Links[i];
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, node.ID) && tlink.IsPipe && !profileLinks.ContainsKey(tlink.ID))
            {
                links.Add(tlink);
                if (!profileLinks.ContainsKey(tlink.ID))
                {
                    profileLinks.Add(tlink.ID, tlink);
                }
                TBaseNode tbaseNode2 = mainForm.GetActiveProject().FindNodeInAnyList(tlink.Node1);
                if (tbaseNode2 == null)
                {
                    return false;
                }
                nodes.Add(tbaseNode2);
                break;
            }
            i++;
        }
        if (i >= count)
        {
            for (int j = 0; j < node.Links.Count; j++)
            {
                TLink tlink = node.Links[j];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, node.ID) && !profileLinks.ContainsKey(tlink.ID))
                {
                    links.Add(tlink);
                    if (!profileLinks.ContainsKey(tlink.ID))
                    {
                        profileLinks.Add(tlink.ID, tlink);
                    }
                    TBaseNode tbaseNode2 = mainForm.GetActiveProject().FindNodeInAnyList(tlink.Node1);
                    if (tbaseNode2 == null)
                    {
                        return false;
                    }
                    nodes.Add(tbaseNode2);
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Downstream mirror of WalkUpstreamStacks: it matches links whose Node1 equals node.ID and
    /// pushes their Node2.
    /// </summary>
    private bool WalkDownstreamStacks(TBaseNode node, Stack<TBaseNode> nodes, Stack<TLink> links)
    {
        int i = 0;
        int count = node.Links.Count;
        while (i < count)
        {
            TLink tlink = node.Links[i];
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, node.ID) && tlink.IsPipe && !profileLinks.ContainsKey(tlink.ID))
            {
                links.Push(tlink);
                if (!profileLinks.ContainsKey(tlink.ID))
                {
                    profileLinks.Add(tlink.ID, tlink);
                }
                TBaseNode tbaseNode2 = mainForm.GetActiveProject().FindNodeInAnyList(tlink.Node2);
                if (tbaseNode2 == null)
                {
                    return false;
                }
                nodes.Push(tbaseNode2);
                break;
            }
            i++;
        }
        if (i >= count)
        {
            for (int j = 0; j < node.Links.Count; j++)
            {
                TLink tlink = node.Links[j];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, node.ID) && !profileLinks.ContainsKey(tlink.ID))
                {
                    links.Push(tlink);
                    if (!profileLinks.ContainsKey(tlink.ID))
                    {
                        profileLinks.Add(tlink.ID, tlink);
                    }
                    TBaseNode tbaseNode2 = mainForm.GetActiveProject().FindNodeInAnyList(tlink.Node2);
                    if (tbaseNode2 == null)
                    {
                        return false;
                    }
                    nodes.Push(tbaseNode2);
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// List form of WalkDownstreamStacks: the link and its Node2 are appended, making the node the
    /// last element of the chain.
    /// </summary>
    private bool WalkDownstreamLists(TBaseNode node, List<TBaseNode> nodes, List<TLink> links)
    {
        int i = 0;
        int count = node.Links.Count;
        while (i < count)
        {
            TLink tlink = node.Links[i];
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, node.ID) && tlink.IsPipe && !profileLinks.ContainsKey(tlink.ID))
            {
                links.Add(tlink);
                if (!profileLinks.ContainsKey(tlink.ID))
                {
                    profileLinks.Add(tlink.ID, tlink);
                }
                TBaseNode tbaseNode2 = mainForm.GetActiveProject()?.FindNodeInAnyList(tlink.Node2);
                if (tbaseNode2 == null)
                {
                    return false;
                }
                nodes.Add(tbaseNode2);
                break;
            }
            i++;
        }
        if (i >= count)
        {
            for (int j = 0; j < node.Links.Count; j++)
            {
                TLink tlink = node.Links[j];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, node.ID) && !profileLinks.ContainsKey(tlink.ID))
                {
                    links.Add(tlink);
                    if (!profileLinks.ContainsKey(tlink.ID))
                    {
                        profileLinks.Add(tlink.ID, tlink);
                    }
                    TBaseNode tbaseNode2 = mainForm.GetActiveProject()?.FindNodeInAnyList(tlink.Node2);
                    if (tbaseNode2 == null)
                    {
                        return false;
                    }
                    nodes.Add(tbaseNode2);
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Builds the same kind of chain as ShowProfileForLink, with the selected node as the pivot and
    /// no selected link inserted. Upstream links come first, then the node, then the downstream
    /// links. This method has no exception handler, and a chain without links shows a message
    /// instead of a profile.
    /// </summary>
    internal void ShowProfileForNode(TBaseNode node)
    {
        if (node == null)
        {
            return;
        }
        List<ConduitLink> list = new List<ConduitLink>();
        List<NodeElevationData> profileNodes = new List<NodeElevationData>();
        List<int> segmentIndexes = new List<int>();
        // The layer is found by the node's table name and becomes current only if it is not
        // already current.
        TatukGIS.NDK.TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, node.GetTableName());
        if (layer != null && mainForm.GetCurrentLayer() != layer)
        {
            mainForm.SetCurrentLayer(layer);
        }
        TBaseNode tbaseNode = node;
        Stack<TBaseNode> stack = new Stack<TBaseNode>();
        Stack<TLink> stack2 = new Stack<TLink>();
        profileLinks = new Dictionary<string, TLink>(StringComparer.InvariantCultureIgnoreCase);
        // Up to two upstream steps, as in ShowProfileForLink.
        if (!WalkUpstreamStacks(node, stack, stack2))
        {
            return;
        }
        if (stack.Count > 0)
        {
            node = stack.Peek();
            if (!WalkUpstreamStacks(node, stack, stack2))
            {
                return;
            }
        }
        // When nothing lies upstream and bool_15 is false, the stacks are filled with up to two
        // outgoing links from the selected node instead.
        if (stack.Count == 0 && !mainForm.bool_15)
        {
            node = tbaseNode;
            if (!WalkDownstreamStacks(node, stack, stack2))
            {
                return;
            }
            if (stack.Count > 0)
            {
                node = stack.Peek();
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(node.ID, tbaseNode.ID) && !WalkDownstreamStacks(node, stack, stack2))
                {
                    return;
                }
            }
        }
        List<TBaseNode> chainNodes = new List<TBaseNode>();
        List<TLink> chainLinks = new List<TLink>();
        while (stack.Count > 0)
        {
            node = stack.Pop();
            chainNodes.Add(node);
        }
        while (stack2.Count > 0)
        {
            TLink tlink = stack2.Pop();
            chainLinks.Add(tlink);
        }
        // The selected node goes after the popped upstream part, and the downstream list walk
        // starts from it.
        chainNodes.Add(tbaseNode);
        if (!WalkDownstreamLists(tbaseNode, chainNodes, chainLinks))
        {
            return;
        }
        node = chainNodes[chainNodes.Count - 1];
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(node.ID, tbaseNode.ID) && !WalkDownstreamLists(node, chainNodes, chainLinks))
        {
            return;
        }
        node = chainNodes[chainNodes.Count - 1];
        // When nothing was added downstream and bool_15 is false, the chain continues with links
        // that enter the selected node and are not yet taken.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(node.ID, tbaseNode.ID) && !mainForm.bool_15)
        {
            if (!WalkUpstreamLists(node, chainNodes, chainLinks))
            {
                return;
            }
            node = chainNodes[chainNodes.Count - 1];
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(node.ID, tbaseNode.ID) && !WalkUpstreamLists(node, chainNodes, chainLinks))
            {
                return;
            }
        }
        // A node with no usable links gives 1 node and 0 links. That passes this check and reaches
        // the message branch below.
        if (chainNodes.Count != chainLinks.Count + 1)
        {
            return;
        }
        Dictionary<string, ConduitLink> conduitsById = new Dictionary<string, ConduitLink>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < chainLinks.Count; i++)
        {
            TatukGIS.NDK.TGIS_Shape linkShape = chainLinks[i].GetLinkShape();
            if (linkShape == null)
            {
                return;
            }
            ConduitLink conduit = new ConduitLink();
            if (!mainForm.gclass34_0.LoadConduit(linkShape, conduit))
            {
                return;
            }
            list.Add(conduit);
            conduitsById.Add(conduit.string_0, conduit);
        }
        for (int i = 0; i < chainNodes.Count; i++)
        {
            TatukGIS.NDK.TGIS_Shape nodeShape = chainNodes[i]?.GetShape();
            if (nodeShape == null)
            {
                return;
            }
            NodeElevationData nodeData = new NodeElevationData();
            if (!mainForm.gclass34_0.LoadNode(nodeShape, nodeData, true))
            {
                return;
            }
            mainForm.gclass34_0.AddConnectedConduits(nodeData, conduitsById);
            profileNodes.Add(nodeData);
            if (i == 0)
            {
                segmentIndexes.Add(i);
            }
            else
            {
                segmentIndexes.Add(i - 1);
                segmentIndexes.Add(i);
            }
        }
        // An empty conduit list means no link was found. In that case chainNodes holds only the
        // selected node, so node.ID in the message is that node's ID.
        if (list.Count > 0)
        {
            LoadProfile(list, profileNodes, segmentIndexes, false, null, null, null);
            // LastNodeId records the node and LastElementId is cleared, so CommandCopy_Click does
            // nothing after a node profile.
            LastNodeId = tbaseNode.ID;
            LastElementId = string.Empty;
            HoverItemName = null;
            RefreshProfilePanel();
            if (!mainForm.draggableTab2.Visible)
            {
                mainForm.draggableTab2.Activate();
                return;
            }
        }
        else
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5898"), node.ID), MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Commits the link last profiled through TryCommitLink. It does nothing when the last profile
    /// was built for a node, because LastElementId is then empty.
    /// </summary>
    private void CommandCopy_Click(object sender, CommandEventArgs e)
    {
        if (string.IsNullOrEmpty(LastElementId))
        {
            return;
        }
        // When invoked as a top-level command (no parent), it acts only while
        // gclass84_0.isRecentlyShown is set, and it clears that flag. A second invocation
        // therefore needs the flag to be set again.
        if (((NCommand)sender).ParentCommand == null)
        {
            if (!gclass84_0.isRecentlyShown)
            {
                return;
            }
            gclass84_0.isRecentlyShown = false;
        }
        // The status refresh depends on the commit succeeding, but the attributes are refreshed
        // either way.
        if (mainForm.TryCommitLink(LastElementId, null))
        {
            mainForm.RefreshStatusSafe(true);
        }
        mainForm.RefreshAttributesAsync();
    }

    /// <summary>
    /// Looks up the named node and its shape, reads the node's elevation and returns
    /// GetMaxBoundaryHeight for it as depth. Returns false with depth 0 when either lookup fails or
    /// any exception occurs.
    /// </summary>
    internal bool TryGetLinkDepth(string name, out float depth)
    {
        TBaseNode tbaseNode = mainForm.GetActiveProject()?.FindNodeInAnyList(name);
        // depth is assigned before the try block, so the out parameter holds 0 on every failing
        // path, including a caught exception.
        depth = 0f;
        try
        {
            TatukGIS.NDK.TGIS_Shape shape = mainForm.gclass27_0.method_61(name);
            if (tbaseNode != null && shape != null)
            {
                shape = shape.MakeEditable();
                // The elevation field name depends on the node's layer type, and text that cannot
                // be parsed gives 0.
                double elevation = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, ModelConstants.GetElevationLabel(tbaseNode.GetShapeLayerType())));
                depth = GetMaxBoundaryHeight(tbaseNode, elevation);
                return true;
            }
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Returns the highest top level among the node's links, rounded to 3 decimals. Each link's
    /// height depends on the engine and the link kind. Links with no shape, null links and shapes
    /// that IsAny2DTag reports are skipped.
    /// </summary>
    internal float GetMaxBoundaryHeight(TBaseNode node, double elevation)
    {
        // -100000 is the starting maximum. It is returned unchanged when no link qualifies.
        double num = -100000d;
        for (int i = 0; i < node.Links.Count; i++)
        {
            if (node.Links[i] != null)
            {
                TatukGIS.NDK.TGIS_Shape shape = node.Links[i].GetLinkShape();
                if (shape != null && !ShapeExtensions.IsAny2DTag(shape))
                {
                    shape = shape.MakeEditable();
                    // num2 starts at the running maximum, so a link of any type not handled below
                    // leaves the result unchanged.
                    double num2 = num;
                    if (mainForm.IsEpanetEngine())
                    {
                        num2 = AddDiameterOffset(node.Links[i], shape, elevation);
                    }
                    else if (node.Links[i].IsPipe)
                    {
                        num2 = GetConduitSectionHeight(node.ID, node.Links[i], shape, elevation);
                    }
                    else if (node.Links[i].ObjType == 11 || node.Links[i].ObjType == 10)
                    {
                        num2 = GetStructureHeight(node.ID, node.Links[i], shape, elevation);
                    }
                    if (num2 > num)
                    {
                        num = num2;
                    }
                }
            }
        }
        // For example, link tops of 101.2 and 102.45678 return 102.457.
        return (float)System.Math.Round(num, 3);
    }

    /// <summary>
    /// Only ObjType 3 or 5 adds the converted Diameter field to the elevation; every other type
    /// returns the elevation unchanged.
    /// </summary>
    private double AddDiameterOffset(TLink link, TatukGIS.NDK.TGIS_Shape shape, double elevation)
    {
        double top = elevation;
        if (link.ObjType == 3 || link.ObjType == 5)
        {
            double diameter = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Diameter"));
            top += ConvertDiameterUnits(diameter);
        }
        return top;
    }

    /// <summary>
    /// Divides by 12 when the EPANET project reports time-based units and by 1000 otherwise; for
    /// example, 24 becomes 2.0 and 600 becomes 0.6.
    /// </summary>
    private double ConvertDiameterUnits(double diameter)
    {
        if (AppContext.MainForm.GetEpanetProject().HasTimeBasedUnits())
        {
            diameter /= 12.0;
        }
        else
        {
            diameter /= 1000.0;
        }
        return diameter;
    }

    /// <summary>
    /// Top level of a structure link at the given node. InOffset is used only when the node is the
    /// link's Node1; otherwise the offset is 0. The offset is combined with the Height field under
    /// the same rules as ComputeSectionLevel.
    /// </summary>
    private double GetStructureHeight(string nodeName, TLink link, TatukGIS.NDK.TGIS_Shape shape, double invert)
    {
        bool offsetMode = mainForm.HasValidConduits();
        double offset;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(nodeName, link?.Node1))
        {
            offset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "InOffset"));
        }
        else
        {
            offset = 0.0;
        }
        double level = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Height"));
        // For ObjType 10 whose Type equals OrificeTypeKeywords[1], the height is treated as 0, so
        // the result is the offset level alone.
        if (link.ObjType == 10)
        {
            string type = AppHelpers.GetShapeFieldString(shape, "Type");
            if (AppHelpers.EqualsIgnoreCaseTrimmed(type, FieldCatalog.OrificeTypeKeywords[1]))
            {
                level = 0.0;
            }
        }
        // Worked example, offset mode: invert 100, offset -0.5 clamped to 0, height 1.2 gives
        // 101.2. Otherwise: offset 99 is raised to 100, giving 101.2, while offset 102 gives
        // 103.2.
        if (offsetMode)
        {
            if (offset < 0.0)
            {
                offset = 0.0;
            }
            level = invert + offset + level;
        }
        else
        {
            if (invert > offset)
            {
                offset = invert;
            }
            level = offset + level;
        }
        return level;
    }

    /// <summary>
    /// Top level of a conduit at the given node, using InOffset at the Node1 end and OutOffset at
    /// the other end. IRREGULAR sections take their depth from the named transect, and other
    /// sections take it from Geom1.
    /// </summary>
    private double GetConduitSectionHeight(string nodeName, TLink link, TatukGIS.NDK.TGIS_Shape shape, double invert)
    {
        bool offsetMode = mainForm.HasValidConduits();
        double offset;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(nodeName, link.Node1))
        {
            offset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "InOffset"));
        }
        else
        {
            offset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "OutOffset"));
        }
        string text = AppHelpers.GetShapeFieldString(shape, "XSection");
        double level;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "IRREGULAR"))
        {
            string transectName = AppHelpers.GetShapeFieldString(shape, "Transect");
            TTransect ttransect = mainForm.GetActiveProject().LookupTransect(transectName);
            level = 0.0;
            // When the transect is not found, the level stays 0 and the invert and offset are
            // never added, so 0 itself is returned.
            if (ttransect != null)
            {
                level = ttransect.CalculateRoundedDepth();
                level = ComputeSectionLevel(offsetMode, invert, offset, level);
            }
        }
        else
        {
            level = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Geom1"));
            double cx = AppHelpers.ToDoubleOrZero(shape.GetField("Geom2"));
            // SubtractSedimentDepth changes level in place, based on the section type, Geom2 and
            // the project's unit system.
            FormXsect.SubtractSedimentDepth(text, cx, mainForm.GetActiveProject().UnitSystem, ref level);
            level = ComputeSectionLevel(offsetMode, invert, offset, level);
        }
        return level;
    }

    /// <summary>
    /// In offset mode the offset is relative to the invert: a negative value counts as 0, so invert
    /// 100, offset 0.3 and depth 2 give 102.3. Otherwise the offset is an absolute elevation raised
    /// to at least the invert, so offset 98 becomes 100 and the result is 102.
    /// </summary>
    internal static double ComputeSectionLevel(bool offsetMode, double invert, double offset, double depth)
    {
        if (offsetMode)
        {
            if (offset < 0.0)
            {
                offset = 0.0;
            }
            return invert + offset + depth;
        }
        if (invert > offset)
        {
            offset = invert;
        }
        return offset + depth;
    }

    /// <summary>
    /// Rebuilds every renderer's ValueSeries and Flags so that they line up one-to-one with
    /// mainForm.gclass1_0.list_0. It then rebuilds the timeline and resets the animation slider to
    /// it.
    /// </summary>
    internal void RefreshAnimationData()
    {
        for (int i = 0; i < gclass96_1.Length; i++)
        {
            gclass96_1[i].ValueSeries = new List<float[,]>();
            if (mainForm.gclass1_0 != null)
            {
                // A null entry and a false flag are added first for every index, so position j
                // always corresponds to list_0[j], even when no grid is built.
                gclass96_1[i].Flags = new bool[mainForm.gclass1_0.list_0.Count];
                for (int j = 0; j < mainForm.gclass1_0.list_0.Count; j++)
                {
                    gclass96_1[i].ValueSeries.Add(null);
                    gclass96_1[i].Flags[j] = false;
                    // Entries whose gclass1_0.string_110 matches the main one, or whose bool_2 is
                    // false, keep the null entry and false flag.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.gclass1_0.string_110, mainForm.gclass1_0.list_0[j].gclass1_0.string_110) && mainForm.gclass1_0.list_0[j].bool_2)
                    {
                        bool hasValues;
                        float[,] grid = mainForm.gclass1_0.list_0[j].BuildFloatGrid(mainForm, gclass96_1[i], out hasValues);
                        if (hasValues)
                        {
                            gclass96_1[i].ValueSeries[j] = grid;
                            gclass96_1[i].Flags[j] = true;
                        }
                    }
                }
            }
        }
        BuildTimeSteps();
        if (gclass93_0.Timestamps != null)
        {
            // Animation stops and the maximum becomes the last timestamp index. A collapsed range,
            // such as start = end = 0 with 10 timestamps, is widened to 0..9.
            isAnimating = false;
            AnimateControl.SetMaximumAndClamp(gclass93_0.Timestamps.Length - 1);
            if (AnimateControl.RangeStart == AnimateControl.RangeEnd)
            {
                AnimateControl.SetRange(0, gclass93_0.Timestamps.Length - 1);
            }
        }
    }

    /// <summary>
    /// Rebuilds the timeline only when FrameTimes exists and playback is enabled; otherwise
    /// gclass93_0 keeps its previous arrays.
    /// </summary>
    private void BuildTimeSteps()
    {
        if (FrameTimes != null && IsPlaybackEnabled)
        {
            SortedList<DateTime, DateTime> sortedList = CollectAllTimeStamps();
            StoreTimeSteps(sortedList);
            BuildFrameIndexes(sortedList.Count);
            return;
        }
    }

    /// <summary>
    /// SortedList keys enumerate in ascending order, so Timestamps comes out sorted and free of
    /// duplicates.
    /// </summary>
    private void StoreTimeSteps(SortedList<DateTime, DateTime> timeSteps)
    {
        gclass93_0.Timestamps = new DateTime[timeSteps.Count];
        int index = 0;
        foreach (DateTime key in timeSteps.Keys)
        {
            gclass93_0.Timestamps[index++] = key;
        }
    }

    /// <summary>
    /// Builds one frame-index array per list_0 entry. Entries with bool_1 use FrameTimes, while the
    /// others use their own dateTime_0.
    /// </summary>
    private void BuildFrameIndexes(int frameCount)
    {
        gclass93_0.IndexGroups = new List<int[]>();
        for (int i = 0; i < mainForm.gclass1_0.list_0.Count; i++)
        {
            DateTime[] times;
            if (mainForm.gclass1_0.list_0[i].bool_1)
            {
                if (!IsPlaybackEnabled)
                {
                    continue;
                }
                times = FrameTimes;
            }
            else
            {
                times = mainForm.gclass1_0.list_0[i].dateTime_0;
            }
            // A series without times gets a null entry, so later groups keep their positions.
            if (times == null)
            {
                gclass93_0.IndexGroups.Add(null);
            }
            else
            {
                int[] frameIndexes = MapFrameIndexes(times, frameCount);
                gclass93_0.IndexGroups.Add(frameIndexes);
            }
        }
    }

    /// <summary>
    /// For each timeline frame, finds the index of the latest series time reached so far. Example:
    /// series [t0, t1, t2] against timeline [t0, a, t1, b, t2, c] gives [0, 0, 1, 1, 2, 2]. Reading
    /// seriesTimes[1] requires at least two series times.
    /// </summary>
    private int[] MapFrameIndexes(DateTime[] seriesTimes, int frameCount)
    {
        int[] indexes = new int[frameCount];
        DateTime dateTime = seriesTimes[1];
        indexes[0] = 0;
        int seriesIndex = 0;
        bool flag = false;
        for (int i = 1; i < indexes.Length; i++)
        {
            // Each match with the series' next time advances the index by one.
            if (gclass93_0.Timestamps[i] == dateTime)
            {
                if (flag)
                {
                    flag = false;
                }
                else
                {
                    seriesIndex++;
                }
                // After a match, the next target is the following series time, or the last series
                // time once the end is reached.
                int nextIndex = seriesIndex + 1;
                dateTime = ((nextIndex >= seriesTimes.Length) ? seriesTimes[seriesTimes.Length - 1] : seriesTimes[nextIndex]);
                // If seriesIndex runs past the end, it steps back to the last valid index and the
                // remaining frames are filled with that index.
                if (seriesIndex >= seriesTimes.Length)
                {
                    seriesIndex--;
                    while (i < indexes.Length)
                    {
                        indexes[i] = seriesIndex;
                        i++;
                    }
                    break;
                }
            }
            indexes[i] = seriesIndex;
        }
        return indexes;
    }

    /// <summary>
    /// Uses a SortedList keyed by time as a sorted set. FrameTimes are always included; the times
    /// of other series without bool_1 are added only while IsOverviewVisible is set.
    /// </summary>
    private SortedList<DateTime, DateTime> CollectAllTimeStamps()
    {
        SortedList<DateTime, DateTime> sortedList = new SortedList<DateTime, DateTime>();
        for (int i = 0; i < FrameTimes.Length; i++)
        {
            if (!sortedList.ContainsKey(FrameTimes[i]))
            {
                sortedList.Add(FrameTimes[i], FrameTimes[i]);
            }
        }
        if (IsOverviewVisible && mainForm.gclass1_0.list_0 != null)
        {
            for (int j = 0; j < mainForm.gclass1_0.list_0.Count; j++)
            {
                if (!mainForm.gclass1_0.list_0[j].bool_1 && mainForm.gclass1_0.list_0[j].dateTime_0 != null)
                {
                    for (int k = 0; k < mainForm.gclass1_0.list_0[j].dateTime_0.Length; k++)
                    {
                        if (!sortedList.ContainsKey(mainForm.gclass1_0.list_0[j].dateTime_0[k]))
                        {
                            sortedList.Add(mainForm.gclass1_0.list_0[j].dateTime_0[k], mainForm.gclass1_0.list_0[j].dateTime_0[k]);
                        }
                    }
                }
            }
        }
        return sortedList;
    }

    /// <summary>
    /// For each renderer, recomputes offsets on the conduits that end at the given node, both in
    /// the renderer's conduit list and in the links of matching nodes. A renderer is redrawn only
    /// when something changed.
    /// </summary>
    private void ApplyBaseOffset(NodeElevationData node)
    {
        for (int i = 0; i < gclass96_1.Length; i++)
        {
            ProfileRenderer renderer = gclass96_1[i];
            if (renderer == null)
            {
                // The first null renderer ends the whole method, so any later renderers are left
                // unchanged.
                return;
            }
            bool changed = false;
            for (int j = 0; j < renderer.Conduits.Count; j++)
            {
                ConduitLink conduit = renderer.Conduits[j];
                if (conduit != null && !conduit.vmethod_0())
                {
                    // When string_4 names the node, float_2 becomes float_4 minus the node's
                    // invert; for example, 105.3 - 100 = 5.3. A match on string_5 updates float_3
                    // from float_5, but only when int_0 is 5.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(conduit.string_4, node.string_0))
                    {
                        conduit.float_2 = conduit.float_4 - node.InvertElevation;
                        changed = true;
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(conduit.string_5, node.string_0) && conduit.int_0 == 5)
                    {
                        conduit.float_3 = conduit.float_5 - node.InvertElevation;
                        changed = true;
                    }
                }
            }
            for (int k = 0; k < renderer.Nodes.Count; k++)
            {
                NodeElevationData otherNode = renderer.Nodes[k];
                // This node match uses exact string equality, unlike the trimmed, case-insensitive
                // comparisons used for conduit ends.
                if (otherNode != null && !otherNode.IsLabelHidden() && otherNode.string_0 == node.string_0)
                {
                    for (int l = 0; l < otherNode.Links.Count; l++)
                    {
                        ConduitLink link = otherNode.Links[l];
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(link.string_4, node.string_0))
                        {
                            link.float_2 = link.float_4 - node.InvertElevation;
                            changed = true;
                        }
                        else if (AppHelpers.EqualsIgnoreCaseTrimmed(link.string_5, node.string_0) && link.int_0 == 5)
                        {
                            link.float_3 = link.float_5 - node.InvertElevation;
                            changed = true;
                        }
                    }
                }
            }
            if (changed)
            {
                renderer.DrawChart(null);
            }
        }
    }

    /// <summary>
    /// Shows a ScenarioProperties panel in a popup anchored to barOptions, with its horizontal
    /// offset set to the left edge of the CommandOverview button. It does nothing while
    /// MyPopup.CanActivate is false.
    /// </summary>
    private void ShowScenarioPropertiesPopup()
    {
        if (!MyPopup.CanActivate())
        {
            return;
        }
        NPopup npopup = mainForm.CreatePopup(this);
        ScenarioProperties scenarioProperties = new ScenarioProperties(npopup, ScenarioFillStyle.Value1, null);
        scenarioProperties.RefreshGrid();
        scenarioProperties.UpdateScenarioButton(IsOverviewVisible);
        npopup.PlacementTarget = barOptions;
        npopup.PlacementInfo.Offset = new NPoint((float)CommandOverview.VisualState.Bounds.Left, -2f);
        npopup.HostedControl = scenarioProperties;
        npopup.Size = new NSize(scenarioProperties.Size);
        npopup.Displayed += OnPopupDisplayed2;
        npopup.Display();
        // lastClickTime is set after Display, and the control and popup are disposed once Display
        // has returned.
        MyPopup.lastClickTime = DateTime.Now;
        scenarioProperties.Dispose();
        scenarioProperties = null;
        npopup.Dispose();
    }

    private void OnPopupDisplayed2(object sender, EventArgs e)
    {
        // The file check starts only after the popup is shown, and only when it hosts a
        // ScenarioProperties control.
        ScenarioProperties scenarioProperties = ((NPopup)sender).HostedControl as ScenarioProperties;
        if (scenarioProperties != null)
        {
            scenarioProperties.StartFileCheck();
        }
    }

    /// <summary>
    /// Setting IsOverviewVisible makes CollectAllTimeStamps include the other series' times the
    /// next time the timeline is built.
    /// </summary>
    internal void EnableOtherSeries()
    {
        CommandOverview.Checked = true;
        IsOverviewVisible = true;
    }

    /// <summary>
    /// Turns off ChangeStepToggle and sets the slider two frames below its current value.
    /// </summary>
    private void AnimateRewindCommand_Click(object sender, CommandEventArgs e)
    {
        if (ChangeStepToggle.Checked)
        {
            ChangeStepToggle.Checked = false;
        }
        int frame = AnimateControl.GetCurrentValue() - 2;
        AnimateControl.SetCurrentValue(frame);
    }

    /// <summary>
    /// Turns off ChangeStepToggle and passes the slider's current value back to it.
    /// </summary>
    private void AnimateStepCommand_Click(object sender, CommandEventArgs e)
    {
        if (ChangeStepToggle.Checked)
        {
            ChangeStepToggle.Checked = false;
        }
        int frame = AnimateControl.GetCurrentValue();
        AnimateControl.SetCurrentValue(frame);
    }

    internal void ClearFollowCheck()
    {
        if (ChangeStepToggle.Checked)
        {
            ChangeStepToggle.Checked = false;
        }
    }

    /// <summary>
    /// Matches the playback commands to the play command's enabled state. Rewind and step depend on
    /// whether the slider can move down or up, and stop follows rewind.
    /// </summary>
    internal void UpdateAnimationCommands()
    {
        if (AnimatePlayCommand == null)
        {
            return;
        }
        bool enabled;
        if (!(enabled = AnimatePlayCommand.Enabled))
        {
            AnimateRewindCommand.Enabled = false;
            AnimateStepCommand.Enabled = false;
            AnimateStopCommand.Enabled = false;
            AnimateControl.Enabled = false;
            // While play is disabled, CommandShare stays enabled only if it is checked.
            CommandShare.Enabled = CommandShare.Checked;
            return;
        }
        CommandShare.Enabled = enabled;
        AnimateRewindCommand.Enabled = AnimateControl.CanDecrease();
        AnimateStepCommand.Enabled = AnimateControl.CanIncrease();
        AnimateStopCommand.Enabled = AnimateRewindCommand.Enabled;
        AnimateControl.Enabled = true;
        barAnimate.Refresh();
    }
}
