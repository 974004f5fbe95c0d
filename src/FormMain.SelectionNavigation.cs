/*
 * Moves the map selection through a network of nodes and links in response to arrow keys, and
 * routes the form's other function keys. HandleKeyDown filters out keys that belong to editing,
 * busy or special map states, then passes arrow keys to NavigateSelection while the map has focus.
 * NavigateSelection finds a neighbouring node or link from the node and link lists of the active
 * project, selects its shape and records it in tgis_Shape_1. A later Ctrl step starts from that
 * recorded shape. With Ctrl held, steps also grow or shrink a chain kept in two parallel lists,
 * NodeChain for nodes and Categories for links, through AddShapeToChain and RemoveShapeFromChain.
 * F1 opens context help chosen by which panel has focus.
 */
using System;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using Nevron.UI;
using PCSWMM;

public partial class FormMain : System.Windows.Forms.Form, IProjectProvider, IPanelHost, IProgressBar
{
    /// <summary>
    /// Up steps upstream, Down steps downstream, and Left/Right cycle among sibling links that
    /// share a node with the current link. Shift switches the kind of shape selected: from a node
    /// it selects the link it would cross, and from a link it selects a node. Ctrl keeps the old
    /// selection and edits the chain. Every failed lookup returns without changing the selection,
    /// and exceptions are shown in an error dialog.
    /// </summary>
    internal void NavigateSelection(System.Windows.Forms.Keys key)
    {
        // link is the working result of each search. fallbackLink keeps the selected link, or the
        // link first taken from a selected node, for use when a search finds nothing.
        TLink link = null;
        TLink fallbackLink = null;
        // followed is set when a search finds a neighbour rather than falling back. reversed is
        // set when a sideways step uses the links sharing the inlet node instead of the outlet
        // node.
        bool followed = false;
        bool reversed = false;
        // Mark which end of the chain the step starts from. A search may leave the chain only from
        // that end; elsewhere it may only move along links already in the chain.
        bool atChainEnd = false;
        bool atChainStart = false;
        TBaseProject project = GetActiveProject();
        try
        {
            TGIS_LayerVector layer = GetCurrentVectorLayer();
            if (layer == null || project == null)
            {
                // With no vector layer or no project there is nothing to walk, so the key goes to
                // PanViewer, which also handles keys for non-network layers.
                PanViewer(key);
                return;
            }
            // Under the SWMM engine, layers recognised by method_16 or method_17 get their own key
            // handling first. If GetMapFavorites consumes the key, network stepping is skipped.
            if (IsSwmmEngine() && (GetTransectManager().method_16(layer) || GetTransectManager().method_17(layer)) && GetTransectManager().layerSettings.ProcessKey(key))
            {
                return;
            }
            // Only layers that pass one of these two type checks take part in stepping. isNode
            // selects the point logic; any other layer is treated as links that carry InletNode
            // and OutletNode fields.
            int typeIndex = GetLayerTypeIndex(layer);
            bool isNode = IsLayerTypeEnabled(typeIndex); // True if the shape type for the selected layer is point
            if (!IsLayerTypeExtended(typeIndex) && !isNode)
            {
                PanViewer(key);
                return;
            }

            bool controlare = false;

            // Both modifier tests require exact equality, so Ctrl+Shift held together sets neither
            // flag and the step acts as if no modifier were pressed.
            if (Control.ModifierKeys == Keys.Control)
            {
                controlare = true;
            }

            TGIS_Shape shape = null;

            // With Ctrl, the selection can hold many shapes, so the step continues from
            // tgis_Shape_1, the target of the previous step. If that is null, the single-selection
            // path below is used instead.
            if (controlare && tgis_Shape_1 != null)
            {
                shape = tgis_Shape_1;
            }
            else
            {
                // Without Ctrl, stepping needs exactly one selected shape. With none or several
                // selected, the key falls back to PanViewer.
                if (!AppHelpers.TryGetSingleSelectedShape(layer, out shape))
                {
                    PanViewer(key);
                    return;
                }
            }

            // selectedName is used below to exclude the current shape from each neighbour search.
            string selectedName = shape != null ? ShapeExtensions.GetName(shape) : null;
            TGIS_Shape target = null;
            bool shiftare;
            if (Control.ModifierKeys == Keys.Shift)
            {
                shiftare = true;
            }
            else
            {
                shiftare = false;
            }

            string startNode;
            string endNode;
            TBaseNode node;
            int index;
            int start;

            if (key == Keys.Up)
            {
                //Link or node is selected from map
                if (isNode)
                {
                    // For a node, both ends are the node itself, so the chain-end tests below
                    // compare the same name twice.
                    startNode = shape != null ? ShapeExtensions.GetName(shape) : null;
                    endNode = startNode;
                }
                else
                {
                    startNode = AppHelpers.GetShapeFieldString(shape, "InletNode");
                    endNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                    // Holds the selected link so that Shift+Up can still select its inlet node
                    // when nothing flows into that node.
                    fallbackLink = project.FindLinkInAnyList(shape != null ? ShapeExtensions.GetName(shape) : null);
                }
                // With Ctrl and an existing chain, the step must start at the chain's first node
                // or its last node. Any other start returns with no change.
                if (controlare && Categories.Count > 0 && NodeChain.Count > 1)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[0].string_0, startNode))
                    {
                        atChainStart = true;
                        index = 0;
                    }
                    else
                    {
                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[NodeChain.Count - 1].string_0, endNode))
                        {
                            return;
                        }
                        atChainEnd = true;
                        index = Categories.Count - 1;
                    }
                    // Only the null check uses this lookup, because link is cleared again before
                    // the search below.
                    link = project.FindLinkInAnyList(Categories[index].string_0);
                    if (link == null)
                    {
                        return;
                    }
                }

                node = project.FindNodeInAnyList(startNode);
                if (node == null)
                {
                    return;
                }

                // When the node has no links, gclass34_0.PrepareProject is called before the
                // search reads node.Links.
                if (node.Links.Count <= 0)
                {
                    gclass34_0.PrepareProject();
                }
                link = null;
                if (isNode)
                {
                    // Picks the first link whose Node1 is not this node, so the node is that
                    // link's Node2 and the link flows into it. Example: J2 has links [C2 (J2 to
                    // J3), C1 (J1 to J2)]; C2 is skipped, C1 is chosen, and a plain Up selects J1.
                    for (index = 0; index < node.Links.Count; index++)
                    {
                        link = node.Links[index];
                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, selectedName) && (!controlare || Categories.Count == 0 || atChainStart || ChainContains(link.ID, false)))
                        {
                            break;
                        }
                    }
                    // When the loop runs to the end, link still holds the last element it checked,
                    // so it is cleared here.
                    if (index >= node.Links.Count)
                    {
                        link = null;
                    }
                }
                else
                {
                    // Looks for another link whose Node2 is the selected link's inlet node, that
                    // is, a link that feeds the selected one.
                    for (index = 0; index < node.Links.Count; index++)
                    {
                        link = node.Links[index];
                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, node.ID) && (!controlare || Categories.Count == 0 || atChainStart || ChainContains(link.ID, false)))
                        {
                            break;
                        }
                    }
                    if (index >= node.Links.Count)
                    {
                        // With no feeding link, plain Up stops. Shift+Up goes on with the selected
                        // link itself.
                        if (!shiftare)
                        {
                            return;
                        }
                        link = fallbackLink;
                    }
                    else
                    {
                        followed = true;
                    }
                }
                if (link == null)
                {
                    return;
                }
                // From a link, Shift gives the selected link's inlet node either way. A followed
                // link's Node2 equals that inlet node, and the fallback link's Node1 is that inlet
                // node.
                if (shiftare)
                {
                    if (isNode)
                    {
                        target = link.GetLinkShape();
                    }
                    else if (followed)
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node2);
                    }
                    else
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node1);
                    }
                }
                else if (isNode)
                {
                    // Without Shift, a node moves to the upstream end (Node1) of the inflowing
                    // link, and a link moves to the feeding link itself.
                    target = gclass27_0.FindShapeInAnyLayer(link.Node1);
                }
                else
                {
                    target = link.GetLinkShape();
                }
                if (target == null)
                {
                    return;
                }
            }
            else if (key == Keys.Down)
            {
                //Link or node is selected
                if (isNode)
                {
                    startNode = shape != null ? ShapeExtensions.GetName(shape) : null;
                    endNode = startNode;
                }
                else
                {
                    startNode = AppHelpers.GetShapeFieldString(shape, "InletNode");
                    endNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                    fallbackLink = project.FindLinkInAnyList(shape != null ? ShapeExtensions.GetName(shape) : null);
                }

                // With a chain, the search starts from the first node of the chain when a node at
                // the chain start is selected. Otherwise it starts from the Node2 of the end link
                // taken from Categories.
                if (controlare && Categories.Count > 1 && NodeChain.Count > 1)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[0].string_0, startNode))
                    {
                        atChainStart = true;
                        index = 0;
                    }
                    else
                    {
                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[NodeChain.Count - 1].string_0, endNode))
                        {
                            return;
                        }
                        atChainEnd = true;
                        index = Categories.Count - 1;
                    }
                    link = project.FindLinkInAnyList(Categories[index].string_0);
                    if (link == null)
                    {
                        return;
                    }

                    if (isNode && atChainStart)
                    {
                        startNode = link.Node1;
                    }
                    else
                    {
                        startNode = link.Node2;
                    }
                }
                else
                {
                    // Without a chain, the search starts from the node itself or from the link's
                    // outlet. atChainEnd is set so the chain filter below accepts any link.
                    atChainEnd = true;
                    startNode = endNode;
                }

                node = project.FindNodeInAnyList(startNode);
                if (node == null)
                {
                    return;
                }

                if (node.Links.Count <= 0)
                {
                    gclass34_0.PrepareProject();
                }
                link = null;
                if (isNode)
                {
                    // Picks the first link whose Node2 is not this node, which means it flows out
                    // of the node. A plain Down then selects that link's Node2, the downstream
                    // node.
                    for (index = 0; index < node.Links.Count; index++)
                    {
                        link = node.Links[index];
                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, selectedName) && (!controlare || Categories.Count == 0 || atChainEnd || ChainContains(link.ID, false)))
                        {
                            break;
                        }
                    }
                    if (index >= node.Links.Count)
                    {
                        link = null;
                    }
                    else
                    {
                        followed = true;
                    }
                }
                else
                {
                    // Looks for another link whose Node1 is the outlet node, that is, a link
                    // leaving the selected link's outlet.
                    for (index = 0; index < node.Links.Count; index++)
                    {
                        link = node.Links[index];
                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID) && (!controlare || Categories.Count == 0 || atChainEnd || ChainContains(link.ID, false)))
                        {
                            break;
                        }
                    }
                    if (index >= node.Links.Count)
                    {
                        if (!shiftare)
                        {
                            return;
                        }
                        link = fallbackLink;
                    }
                    else
                    {
                        followed = true;
                    }
                }
                if (link == null)
                {
                    return;
                }
                // From a link, Shift+Down gives the selected link's outlet either way: the
                // followed link's Node1 is that outlet, and the fallback link's Node2 is that
                // outlet.
                if (shiftare)
                {
                    if (isNode)
                    {
                        target = link.GetLinkShape();
                    }
                    else if (followed)
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node1);
                    }
                    else
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node2);
                    }
                }
                else if (isNode)
                {
                    target = gclass27_0.FindShapeInAnyLayer(link.Node2);
                }
                else
                {
                    target = link.GetLinkShape();
                }
                if (target == null)
                {
                    return;
                }
            }
            else if (key == Keys.Left)
            {
                // Sideways steps are anchored on a link. A selected node first picks a link, and
                // after that the node is handled as if that link were selected.
                if (isNode)
                {
                    startNode = shape != null ? ShapeExtensions.GetName(shape) : null;
                    node = project.FindNodeInAnyList(startNode);
                    if (node == null)
                    {
                        return;
                    }

                    // With a chain, the node must be one of its end nodes, and the chain's first
                    // or last link becomes the anchor. reversed stays false, so the anchor's Node2
                    // is used as the shared node.
                    if (controlare && Categories.Count > 0 && NodeChain.Count > 1)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[0].string_0, startNode))
                        {
                            index = 0;
                        }
                        else
                        {
                            if (!AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[NodeChain.Count - 1].string_0, startNode))
                            {
                                return;
                            }
                            index = Categories.Count - 1;
                        }
                        link = project.FindLinkInAnyList(Categories[index].string_0);
                        if (link == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Without a chain, the node's first outflowing link (Node1 equals the
                        // node) is the anchor. If the node has none, its first inflowing link is
                        // used and reversed is set.
                        link = null;
                        for (index = 0; index < node.Links.Count; index++)
                        {
                            link = node.Links[index];
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, startNode))
                            {
                                break;
                            }
                        }
                        if (index >= node.Links.Count)
                        {
                            reversed = true;
                            for (index = 0; index < node.Links.Count; index++)
                            {
                                link = node.Links[index];
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, startNode))
                                {
                                    fallbackLink = link;
                                    break;
                                }
                            }
                            if (index >= node.Links.Count)
                            {
                                return;
                            }
                        }
                    }
                    // The node at the anchor's other end is where sibling links are looked for:
                    // Node2 for an outflow and Node1 for an inflow.
                    if (reversed)
                    {
                        endNode = link.Node1;
                    }
                    else
                    {
                        endNode = link.Node2;
                    }
                    selectedName = link.ID;
                    fallbackLink = link;
                }
                else
                {
                    // For a selected link, the siblings are first looked for among the links that
                    // also end at its outlet node.
                    endNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                }

                node = project.FindNodeInAnyList(endNode);
                if (node == null)
                {
                    return;
                }

                if (node.Links.Count <= 0)
                {
                    gclass34_0.PrepareProject();
                }
                link = null;
                // Finds where the anchor link sits in the shared node's list. If it is absent,
                // start ends up equal to the list count, and the backward scan below skips indexes
                // outside the list.
                for (index = 0; index < node.Links.Count; index++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[index].ID, selectedName))
                    {
                        break;
                    }
                }
                start = index;

                // Left scans backward from the anchor's position for another link ending at this
                // node, then wraps around from the end of the list. Example: links [A, B, C] all
                // end at J and B is selected. start = 1, so A is chosen. From A, the first scan
                // finds nothing, and the wrap from index 2 finds C.
                if (!reversed)
                {
                    for (index = start; index >= 0; index--)
                    {
                        if (index < node.Links.Count)
                        {
                            link = node.Links[index];
                            // With Ctrl, a sibling qualifies only when the anchor is the chain's
                            // first link, so Ctrl+Left swaps only that link. In every other case
                            // no sibling qualifies here, and the step moves on to the inlet-side
                            // search, which has no chain filter.
                            if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, node.ID) && (!controlare || Categories.Count > 0 && AppHelpers.EqualsIgnoreCaseTrimmed(Categories[0].string_0, selectedName)))
                            {
                                followed = true;
                                break;
                            }
                        }
                    }
                }
                if (!followed)
                {
                    if (!reversed)
                    {
                        for (index = node.Links.Count - 1; index >= start; index--)
                        {
                            link = node.Links[index];
                            if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, node.ID) && (!controlare || Categories.Count > 0 && AppHelpers.EqualsIgnoreCaseTrimmed(Categories[0].string_0, selectedName)))
                            {
                                break;
                            }
                        }
                    }
                    // When no sibling ends at the shared node, or the anchor was an inflow, the
                    // step looks instead for links that share the anchor's inlet node (Node1
                    // equals it).
                    if (index < start || reversed)
                    {
                        reversed = true;
                        if (isNode)
                        {
                            startNode = shape != null ? ShapeExtensions.GetName(shape) : null;
                            node = project.FindNodeInAnyList(startNode);
                            if (node == null)
                            {
                                return;
                            }
                            // For a node, fallbackLink is the anchor chosen above, and its Node1
                            // becomes the shared inlet node.
                            link = fallbackLink;
                            if (index >= node.Links.Count)
                            {
                                return;
                            }
                            startNode = link.Node1;
                            selectedName = link.ID;
                        }
                        else
                        {
                            startNode = AppHelpers.GetShapeFieldString(shape, "InletNode");
                        }
                        node = project.FindNodeInAnyList(startNode);
                        if (node == null)
                        {
                            return;
                        }
                        // Uses the same order as at the outlet, backward from the anchor and then
                        // wrapping from the end. Finding nothing after the wrap (index below
                        // start) leaves the selection unchanged.
                        if (node.Links.Count > 0)
                        {
                            for (index = 0; index < node.Links.Count; index++)
                            {
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[index].ID, selectedName))
                                {
                                    break;
                                }
                            }
                            if (index < node.Links.Count)
                            {
                                start = index;
                                for (index = start; index >= 0; index--)
                                {
                                    link = node.Links[index];
                                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID))
                                    {
                                        followed = true;
                                        break;
                                    }
                                }
                            }
                            if (!followed)
                            {
                                for (index = node.Links.Count - 1; index >= start; index--)
                                {
                                    link = node.Links[index];
                                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID))
                                    {
                                        break;
                                    }
                                }
                                if (index < start)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }

                if (link == null)
                {
                    return;
                }
                // With Shift, a node selects the sibling link. A link selects the sibling's Node2
                // on the inlet side or its Node1 on the outlet side, which is the end not shared
                // with the selected link.
                if (shiftare)
                {
                    if (isNode)
                    {
                        target = link.GetLinkShape();
                    }
                    else if (reversed)
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node2);
                    }
                    else
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node1);
                    }
                }
                else if (isNode)
                {
                    if (reversed)
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node2);
                    }
                    else
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node1);
                    }
                }
                else
                {
                    target = link.GetLinkShape();
                }
                if (target == null)
                {
                    return;
                }
            }
            else if (key == Keys.Right)
            {
                // Mirrors the Left branch, including the choice of anchor for a selected node.
                if (isNode)
                {
                    startNode = shape != null ? ShapeExtensions.GetName(shape) : null;
                    node = project.FindNodeInAnyList(startNode);
                    if (node == null)
                    {
                        return;
                    }

                    if (controlare && Categories.Count > 0 && NodeChain.Count > 1)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[0].string_0, startNode))
                        {
                            index = 0;
                        }
                        else
                        {
                            if (!AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[NodeChain.Count - 1].string_0, startNode))
                            {
                                return;
                            }
                            index = Categories.Count - 1;
                        }
                        link = project.FindLinkInAnyList(Categories[index].string_0);
                        if (link == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        link = null;
                        for (index = 0; index < node.Links.Count; index++)
                        {
                            link = node.Links[index];
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, startNode))
                            {
                                break;
                            }
                        }
                        if (index >= node.Links.Count)
                        {
                            reversed = true;
                            for (index = 0; index < node.Links.Count; index++)
                            {
                                link = node.Links[index];
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, startNode))
                                {
                                    fallbackLink = link;
                                    break;
                                }
                            }
                            if (index >= node.Links.Count)
                            {
                                return;
                            }
                        }
                    }
                    if (reversed)
                    {
                        endNode = link.Node1;
                    }
                    else
                    {
                        endNode = link.Node2;
                    }
                    selectedName = link.ID;
                    fallbackLink = link;
                }
                else
                {
                    endNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                }

                node = project.FindNodeInAnyList(endNode);
                if (node == null)
                {
                    return;
                }

                if (node.Links.Count <= 0)
                {
                    gclass34_0.PrepareProject();
                }
                link = null;
                for (index = 0; index < node.Links.Count; index++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[index].ID, selectedName))
                    {
                        break;
                    }
                }
                // Right scans forward from just after the anchor, then wraps from index 0 up to
                // the anchor. Example: with [A, B, C] and C selected, the forward scan finds
                // nothing, and the wrap picks A at index 0. Because 0 is less than start 2, A is
                // kept.
                start = index;
                if (!reversed)
                {
                    for (index = start + 1; index < node.Links.Count; index++)
                    {
                        link = node.Links[index];
                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, node.ID) && (!controlare || Categories.Count > 0 && AppHelpers.EqualsIgnoreCaseTrimmed(Categories[0].string_0, selectedName)))
                        {
                            followed = true;
                            break;
                        }
                    }
                }
                if (!followed)
                {
                    if (!reversed)
                    {
                        for (index = 0; index < start; index++)
                        {
                            link = node.Links[index];
                            if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, node.ID) && (!controlare || Categories.Count > 0 && AppHelpers.EqualsIgnoreCaseTrimmed(Categories[0].string_0, selectedName)))
                            {
                                break;
                            }
                        }
                    }
                    // The wrap loop reaching start means no sibling was found at the outlet, so,
                    // as in Left, the search moves to links sharing the inlet node.
                    if (index >= start || reversed)
                    {
                        reversed = true;
                        if (isNode)
                        {
                            startNode = shape != null ? ShapeExtensions.GetName(shape) : null;
                            node = project.FindNodeInAnyList(startNode);
                            if (node == null)
                            {
                                return;
                            }
                            // startNode becomes the anchor's Node1, and the anchor's ID replaces
                            // selectedName so that it is excluded from the inlet-side search.
                            link = fallbackLink;

                            startNode = link.Node1;
                            selectedName = link.ID;
                        }
                        else
                        {
                            startNode = AppHelpers.GetShapeFieldString(shape, "InletNode");
                        }
                        node = project.FindNodeInAnyList(startNode);
                        if (node == null)
                        {
                            return;
                        }
                        if (node.Links.Count > 0)
                        {
                            for (index = 0; index < node.Links.Count; index++)
                            {
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[index].ID, selectedName))
                                {
                                    break;
                                }
                            }
                            start = index;
                            for (index = start + 1; index < node.Links.Count; index++)
                            {
                                link = node.Links[index];
                                if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID))
                                {
                                    followed = true;
                                    break;
                                }
                            }

                            if (!followed)
                            {
                                for (index = 0; index < start; index++)
                                {
                                    link = node.Links[index];
                                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.ID, selectedName) && AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID))
                                    {
                                        break;
                                    }
                                }
                                // No sibling at the inlet either, so the step ends without
                                // changing the selection.
                                if (index >= start)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }

                if (link == null)
                {
                    return;
                }
                // With Shift, a link on either side selects the sibling's Node1.
                if (shiftare)
                {
                    if (isNode)
                    {
                        target = link.GetLinkShape();
                    }
                    else
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node1);
                    }
                }
                else if (isNode)
                {
                    if (reversed)
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node2);
                    }
                    else
                    {
                        target = gclass27_0.FindShapeInAnyLayer(link.Node1);
                    }
                }
                else
                {
                    target = link.GetLinkShape();
                }
                if (target == null)
                {
                    return;
                }
            }

            // sideways marks a Left or Right step, which swaps a chain link instead of extending
            // or retracting the chain.
            bool sideways = false;
            if (key == Keys.Left || key == Keys.Right)
            {
                sideways = true;
            }
            if (target != null)
            {
                // Without Ctrl, the previous shape is deselected so that only the target stays
                // selected. With Ctrl, the selection accumulates.
                if (!controlare)
                {
                    shape = shape.MakeEditable();
                    shape.IsSelected = false;
                }
                ShapeExtensions.Select(target);
                // Recorded so that the next Ctrl step continues from this target instead of from
                // the selection.
                tgis_Shape_1 = target;

                // Stepping between a node layer and a link layer makes the target's layer current,
                // so the next key press reads the right layer. The attribute table of that layer
                // is then refreshed.
                if (target.Layer != shape.Layer)
                {
                    SetCurrentLayer(target.Layer);
                    GIStable.RefreshLayerAsync(target.Layer);
                }
                layer = target.Layer;
                // A Ctrl step that leaves several shapes selected shows all of them in the
                // attribute control. Otherwise only the target's fields are shown.
                if (controlare && AppHelpers.HasMultipleSelectedShapes(layer))
                {
                    attrCtrl.ShowSelectedShapes(layer, false);
                }
                else
                {
                    attrCtrl.ShowShapeFields(target);
                }
                // Chain edits work on link shapes, so a node step passes on the link it crossed.
                // AddShapeToChain ignores any shape that is not an Arc.
                if (isNode)
                {
                    target = link.GetLinkShape();
                }
                if (controlare)
                {
                    // The first Ctrl step from a link, with an empty chain, first seeds the chain
                    // with that link and its two nodes.
                    if (!isNode && Categories.Count == 0)
                    {
                        AddShapeToChain(shape);
                    }
                    // On Up or Down, a target that is already in the chain means the step moves
                    // back along it, so the shape being left is removed from the chain's end.
                    // Otherwise the target extends the chain.
                    if (!sideways)
                    {
                        if (IsShapeChained(target))
                        {
                            RemoveShapeFromChain(shape);
                        }
                        else
                        {
                            AddShapeToChain(target);
                        }
                    }
                    else
                    {
                        // A sideways step replaces the current link with its sibling.
                        RemoveShapeFromChain(shape);
                        AddShapeToChain(target);
                    }
                }
                else
                {
                    // Plain steps scroll the map only when the new shape is not fully in view.
                    // Ctrl steps leave the view as it is.
                    EnsureShapeVisible(tgis_Shape_1);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Compares the shape's extent with the viewer's visible extent, using the projected extent
    /// when the layer's coordinate system is missing or differs from the viewer's. When the shape
    /// is not fully visible, the view is set to whatever extent GetLayersExtent returns, not to the
    /// shape's own extent.
    /// </summary>
    internal void EnsureShapeVisible(TGIS_Shape shape)
    {
        TGIS_LayerVector tgis_LayerVector;
        TGIS_Extent tgis_Extent;
        tgis_LayerVector = shape?.Layer;

        if (tgis_LayerVector == null)
        {
            return;
        }
        if ( (tgis_LayerVector.CS != null) && (tgis_LayerVector.CS.Equals(tgis_ViewerWnd_0.CS)) )
        {
            tgis_Extent = shape.Extent;
        }
        else
        {
            tgis_Extent = shape.ProjectedExtent;
        }
        if (!TGIS_Utils.GisContainExtent(tgis_ViewerWnd_0.VisibleExtent, tgis_Extent) && GetLayersExtent(out tgis_Extent))
        {
            tgis_ViewerWnd_0.VisibleExtent = tgis_Extent;
        }
    }
    /// <summary>
    /// Extends the chain by one link at whichever end the link touches. The chain alternates node,
    /// link, node, so NodeChain holds one more entry than Categories. Example: with J1, C1, J2, a
    /// link C2 from J2 to J3 appends C2 and J3; a link C0 from J0 to J1 prepends J0 and C0.
    /// </summary>
    private void AddShapeToChain(TGIS_Shape shape)
    {
        if (shape == null)
        {
            return;
        }
        if (shape.Layer.DefaultShapeType != TGIS_ShapeType.Arc)
        {
            return;
        }
        string inletNode = AppHelpers.GetShapeFieldString(shape, "InletNode");
        string outletNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
        NodeElevationData nodeData = new NodeElevationData();
        ConduitLink linkData = new ConduitLink();
        TGIS_Shape nodeShape;
        // A link that touches neither chain end is ignored. A chain holding exactly one node
        // matches neither this case nor the empty case below, so it is left unchanged.
        if (NodeChain.Count >= 2)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[0].string_0, outletNode))
            {
                nodeShape = gclass27_0.FindShapeInAnyLayer(inletNode);
                // Both the new end node and the conduit must load before either list changes,
                // which keeps the two lists aligned.
                if (gclass34_0.LoadNode(nodeShape, nodeData, true) && gclass34_0.LoadConduit(shape, linkData))
                {
                    NodeChain.Insert(0, nodeData);
                    Categories.Insert(0, linkData);
                    SetShapeSelected(nodeShape, true);
                    SetShapeSelected(shape, true);
                    return;
                }
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[NodeChain.Count - 1].string_0, inletNode))
            {
                nodeShape = gclass27_0.FindShapeInAnyLayer(outletNode);
                if (gclass34_0.LoadNode(nodeShape, nodeData, true) && gclass34_0.LoadConduit(shape, linkData))
                {
                    NodeChain.Add(nodeData);
                    Categories.Add(linkData);
                    SetShapeSelected(nodeShape, true);
                    SetShapeSelected(shape, true);
                    return;
                }
            }
        }
        else if (NodeChain.Count == 0)
        {
            // An empty chain receives the inlet node and the link first, then the outlet node.
            nodeShape = gclass27_0.FindShapeInAnyLayer(inletNode);
            if (gclass34_0.LoadNode(nodeShape, nodeData, true) && gclass34_0.LoadConduit(shape, linkData))
            {
                NodeChain.Add(nodeData);
                Categories.Add(linkData);
                SetShapeSelected(nodeShape, true);
                SetShapeSelected(shape, true);
            }
            nodeShape = gclass27_0.FindShapeInAnyLayer(outletNode);
            nodeData = new NodeElevationData();
            if (gclass34_0.LoadNode(nodeShape, nodeData, true))
            {
                NodeChain.Add(nodeData);
                SetShapeSelected(nodeShape, true);
                return;
            }
            // If the outlet node fails to load, both lists are cleared so that no half-built chain
            // is left behind.
            NodeChain.Clear();
            Categories.Clear();
        }
    }
    /// <summary>
    /// The selection flag is set on the shape returned by MakeEditable, not on the shape passed in.
    /// </summary>
    private void SetShapeSelected(TGIS_Shape shape, bool selected)
    {
        if (shape == null)
        {
            return;
        }
        shape = shape.MakeEditable();
        shape.IsSelected = selected;
    }
    /// <summary>
    /// Point layers are checked against NodeChain and all other layers against Categories, matching
    /// by shape name.
    /// </summary>
    private bool IsShapeChained(TGIS_Shape shape)
    {
        if (shape == null)
        {
            return false;
        }
        string name = ShapeExtensions.GetName(shape);
        bool isNode = VectorLayerExtensions.HasShapeTypeFlags(shape.Layer.DefaultShapeType, TGIS_ShapeType.Point);
        return ChainContains(name, isNode);
    }
    /// <summary>
    /// Compares ids case-insensitively after trimming, the same rule used by the navigation
    /// searches.
    /// </summary>
    private bool ChainContains(string id, bool isNode)
    {
        int num;
        if (isNode)
        {
            for (num = 0; num < NodeChain.Count; num++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[num].string_0, id))
                {
                    return true;
                }
            }
        }
        else
        {
            for (num = 0; num < Categories.Count; num++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(Categories[num].string_0, id))
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Removes the shape from the chain only when it sits at one of the two ends, and takes the
    /// neighbouring element at that same end with it. Example: with J1, C1, J2, C2, J3, removing C2
    /// leaves J1, C1, J2, and removing J1 leaves J2, C2, J3. The shape is deselected in every case,
    /// and the method returns false when the shape is at neither end.
    /// </summary>
    private bool RemoveShapeFromChain(TGIS_Shape shape)
    {
        if (shape == null)
        {
            return false;
        }
        TGIS_Shape nodeShape;
        TGIS_Shape linkShape;
        string name = ShapeExtensions.GetName(shape);
        SetShapeSelected(shape, false);
        int index;

        // A link at the front takes NodeChain[0] with it, and a link at the back takes the last
        // node.
        if (shape.ShapeType == TGIS_ShapeType.Arc)
        {
            if (Categories.Count == 0)
            {
                return true;
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(Categories[0].string_0, name))
            {
                index = 0;
            }
            else
            {
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(Categories[Categories.Count - 1].string_0, name))
                {
                    return false;
                }
                index = Categories.Count - 1;
            }
            Categories.RemoveAt(index);

            if (index == 0)
            {
                index = 0;
            }
            else
            {
                index = NodeChain.Count - 1;
            }

            // The node's shape is found through the viewer layer named by FontName and the
            // record's ShapeId so that its selection can be cleared.
            nodeShape = ((TGIS_LayerVector)(tgis_ViewerWnd_0.Get(NodeChain[index].FontName))).GetShape(NodeChain[index].ShapeId);
            SetShapeSelected(nodeShape, false);
            NodeChain.RemoveAt(index);
            // A chain with no links left also drops its remaining node.
            if (Categories.Count == 0)
            {
                NodeChain.Clear();
            }
            return true;
        }
        // A node at either end takes the adjacent link at the same end, whose shape is found from
        // string_1 and long_0 in the same way.
        if (VectorLayerExtensions.HasShapeTypeFlags(shape.Layer.DefaultShapeType, TGIS_ShapeType.Point))
        {
            if (NodeChain.Count == 0)
            {
                return true;
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[0].string_0, name))
            {
                index = 0;
            }
            else
            {
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(NodeChain[NodeChain.Count - 1].string_0, name))
                {
                    return false;
                }
                index = NodeChain.Count - 1;
            }
            NodeChain.RemoveAt(index);
            if (index == 0)
            {
                index = 0;
            }
            else
            {
                index = Categories.Count - 1;
            }

            linkShape = ((TGIS_LayerVector)(tgis_ViewerWnd_0.Get(Categories[index].string_1))).GetShape(Categories[index].long_0);
            SetShapeSelected(linkShape, false);
            Categories.RemoveAt(index);
            if (Categories.Count == 0)
            {
                NodeChain.Clear();
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Lets the layer control handle the key first. Certain hovered areas then open a fixed help
    /// address. Otherwise the first panel in the cascade that has focus or a selected tab decides:
    /// some panels open a numbered help topic directly, and others supply a keyword for the help
    /// address.
    /// </summary>
    private void ShowContextHelp()
    {
        string text = null;
        string item = null;
        try
        {
            if (layerCtrl.TryHandleBottomClick())
            {
                return;
            }
            if (layerCtrl.IsMouseOverBottomPanel())
            {
                text = "https://support.example/redirect.aspx?item=Contact";
            }
            else if (BackstageView.ShouldKeepOpen())
            {
                text = "https://support.example/redirect.aspx?item=Contact";
            }
            else if (draggableTab2.Visible && HydraulicPanel.IsOverPanelLayoutButton())
            {
                text = "https://support.example/redirect.aspx?item=Contact";
            }
            // The order of the checks sets priority: when several tabs are selected, the panel
            // tested first wins.
            if (text == null)
            {
                if (!DetailsPanel.ContainsFocus && !draggableTab7.IsSelected)
                {
                    if (!Graph.ContainsFocus && !draggableTab3.IsSelected)
                    {
                        if (!MapPanel.ContainsFocus && !draggableTab1.IsSelected)
                        {
                            if (!HydraulicPanel.ContainsFocus && !draggableTab2.IsSelected)
                            {
                                if (!RightStatus.ContainsFocus && !draggableTab8.IsSelected)
                                {
                                    if (!GIStable.ContainsFocus && !draggableTab4.IsSelected)
                                    {
                                        if (!this.Documentation.ContainsFocus && !draggableTab5.IsSelected)
                                        {
                                            if (!scriptsForm.ContainsFocus && !draggableTab6.IsSelected)
                                            {
                                                if (!attrCtrl.ContainsFocus && !draggableTab9.IsSelected)
                                                {
                                                    if (!NotesPanel.ContainsFocus && !draggableTab10.IsSelected)
                                                    {
                                                        if (!scriptsForm.ContainsFocus && !draggableTab6.IsSelected)
                                                        {
                                                            if (BackstageVisible())
                                                            {
                                                                HelpAwareForm.OpenHelpTopic(111);
                                                                return;
                                                            }
                                                            // When no panel matches, the item stays null and
                                                            // nothing is opened, unless the left panel has focus
                                                            // or its tab is selected.
                                                            if (pnlLeft.ContainsFocus || draggableTab12.IsSelected)
                                                            {
                                                                item = "project";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            HelpAwareForm.OpenHelpTopic(263);
                                                            return;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        HelpAwareForm.OpenHelpTopic(97);
                                                        return;
                                                    }
                                                }
                                                else
                                                {
                                                    HelpAwareForm.OpenHelpTopic(1);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                HelpAwareForm.OpenHelpTopic(219);
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            HelpAwareForm.OpenHelpTopic(7);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        item = "table";
                                    }
                                }
                                else
                                {
                                    item = "status";
                                }
                            }
                            else
                            {
                                item = "profile";
                            }
                        }
                        else
                        {
                            item = "map";
                        }
                    }
                    else
                    {
                        item = "graph";
                    }
                }
                else
                {
                    item = "details";
                }
            }
            // The keyword address is completed with Help.GetHashParameter and then opened by
            // OpenFileInBackground.
            if (item != null)
            {
                text = "https://support.example/redirect.aspx?item=" + item + Help.GetHashParameter();
            }
            if (text != null)
            {
                AppHelpers.OpenFileInBackground(text);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Event handler for hyperlink clicks, which opens the clicked link's Url through the same
    /// helper.
    /// </summary>
    public static void OpenHyperLink(object sender, NHyperLinkEventArgs e)
    {
        AppHelpers.OpenFileInBackground(e.Url);
    }
    /// <summary>
    /// Each early return stops the key from reaching map navigation and shortcuts. This covers a
    /// grid cell being edited, pending edits, and the map control's own state reported by
    /// method_214, so the arrow keys do not move the selection while the user is editing.
    /// </summary>
    internal void HandleKeyDown(KeyEventArgs e)
    {
        Control activeControl = this.ActiveControl;
        if (GIStable.grid.IsCurrentCellInEditMode)
        {
            return;
        }
        if (HasPendingEdits())
        {
            return;
        }
        if (activeControl is MapControl && MapPanel.method_214())
        {
            return;
        }
        // While radarDataManager holds a shape file, the arrow keys go to PanViewer instead of network
        // stepping, and only while the map has focus.
        if (radarDataManager != null && radarDataManager.HasShapeFile() && ( e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ))
        {
            if (MapPanel.ContainsFocus || draggableTab1.IsSelected)
            {
                PanViewer(e.KeyCode);
            }

            return;
        }

        try
        {
            // While IsBusy is set, no shortcut runs. F1 is checked before method_63, so help still
            // opens when that check would block the remaining keys.
            if (IsBusy)
            {
                return;
            }
            if (e.KeyCode == Keys.F1)
            {
                ShowContextHelp();
                return;
            }

            if (MapPanel.method_63())
            {
                return;
            }

            // Arrow keys step through the network only while the map panel has focus or its tab is
            // selected. Otherwise they are ignored here.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                if (MapPanel.ContainsFocus || draggableTab1.IsSelected)
                {
                    NavigateSelection(e.KeyCode);
                }
            }
            else if (e.KeyCode == Keys.Prior)
            {
                SetRunWindowMaximized(true);
            }
            else if (e.KeyCode == Keys.Next)
            {
                SetRunWindowMaximized(false);
            }
            else if (e.KeyCode == Keys.F3)
            {
                ShowSelectDialog();
            }
            else if (e.KeyCode == Keys.F5) // Run a simulation
            {
                // F5 runs a simulation only when there is an active project, gclass1_0 is set,
                // Ctrl is not held and the backstage view is hidden.
                if (( GetActiveProject() != null ) && (gclass1_0 != null) && (!e.Control) && (!BackstageView.Visible) )
                {
                    RunSimulation(false, false, true, null);
                }
            }
            else if ((e.KeyCode == Keys.ControlKey || e.KeyValue == 17) && (MapPanel.ContainsFocus || draggableTab1.IsSelected))
            {
                tgis_ViewerWnd_0.Mode = GetViewerMode();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// When method_63 reports true, editing starts on tgis_ShapeArc_0 at index 0, ArcEditIndex is
    /// reset to match, and the mode returned is Edit. Otherwise the mode comes from
    /// MapPanel.method_252.
    /// </summary>
    private TGIS_ViewerMode GetViewerMode()
    {
        if (MapPanel.method_63())
        {
            if (tgis_ShapeArc_0 != null)
            {
                tgis_ViewerWnd_0.Editor.EditShape(tgis_ShapeArc_0, 0);
                ArcEditIndex = 0;
            }
            return TGIS_ViewerMode.Edit;
        }
        return MapPanel.method_252();
    }

}
