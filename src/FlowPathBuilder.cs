/*
 * Splits the active project's network into flow paths, each a list of link IDs joined by carriage
 * returns. Build runs a fixed sequence: connect the network, reset the working collections, seed
 * start nodes, walk upstream through incoming links with an explicit stack, then turn the
 * resulting tree of TraceNodes into paths. Start nodes are the SWMM outlets, or for EPANET the
 * nodes without outflow. A link that reaches a node already in the tree is kept as a PendingLink
 * and later becomes an extra leaf. Paths are emitted longest first, and each later path stops
 * where it joins one already emitted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PCSWMM;


internal class FlowPathBuilder
{
    private FormMain mainForm;
    private TBaseProject project;
    private List<TraceNode> startNodes;
    /// <summary>
    /// Trace nodes with no incoming links; each can become the upstream end of a path.
    /// </summary>
    private List<TraceNode> leaves;
    private List<string> paths;
    /// <summary>
    /// Links whose upstream node was already in the tree when the link was followed.
    /// </summary>
    private List<PendingLink> pendingLinks;
    /// <summary>
    /// Every node placed in the tree, keyed by node ID compared case-insensitively, so a node gets
    /// one TraceNode and one parent.
    /// </summary>
    private Dictionary<string, TraceNode> visited;

    /// <summary>
    /// The main form and its active project are captured once here, so the builder traces the
    /// project that was active when it was created.
    /// </summary>
    internal FlowPathBuilder()
    {
        this.mainForm = AppContext.MainForm;
        this.project = this.mainForm.GetActiveProject();
    }

    /// <summary>
    /// Each step feeds the next. AddStartNode writes into the collections Initialize creates, and
    /// BuildPaths reads the leaves and pending links that Traverse fills. The returned list is
    /// empty when traversal finds no leaf.
    /// </summary>
    internal List<string> Build()
    {
        this.project.ConnectNetwork();
        this.Initialize();
        this.CollectStartNodes();
        this.Traverse();
        this.BuildPaths();
        return this.paths;
    }

    private void Initialize()
    {
        this.startNodes = new List<TraceNode>();
        this.leaves = new List<TraceNode>();
        this.paths = new List<string>();
        this.pendingLinks = new List<PendingLink>();
        this.visited = new Dictionary<string, TraceNode>(StringComparer.OrdinalIgnoreCase);
    }

    private void CollectStartNodes()
    {
        this.FindOutlets();
    }

    private void Traverse()
    {
        Stack<TraceNode> stack = new Stack<TraceNode>();
        foreach (TraceNode item in this.startNodes)
        {
            stack.Push(item);
        }
        this.TraverseStack(stack);
    }

    /// <summary>
    /// Works depth-first. A popped node with no incoming links becomes a leaf; otherwise each of
    /// its incoming links is followed.
    /// </summary>
    private void TraverseStack(Stack<TraceNode> stack)
    {
        while (stack.Count > 0)
        {
            TraceNode node = stack.Pop();
            List<TLink> list = node.GetLinks();
            if (list.Count == 0)
            {
                this.leaves.Add(node);
            }
            else
            {
                // Under SWMM, links whose Data[16] equals the node's Kind are visited first, so
                // they claim unvisited upstream nodes before other links do. The second loop then
                // handles the rest, and links already marked are skipped there.
                if (this.mainForm.IsSwmmEngine())
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].Data.Length > 16 && list[i].Data[16] == node.Kind)
                        {
                            this.VisitLink(list[i], node, stack);
                        }
                    }
                }
                for (int i = 0; i < list.Count; i++)
                {
                    this.VisitLink(list[i], node, stack);
                }
            }
        }
    }

    /// <summary>
    /// Follows one link upstream to its Node1, and a marked link is never followed twice. If Node1
    /// is already in the tree, the link is recorded as pending instead of giving the node a second
    /// parent, which keeps the structure a tree. Otherwise the new TraceNode takes the link's ID
    /// and Kind and is pushed for expansion.
    /// </summary>
    private void VisitLink(TLink link, TraceNode parent, Stack<TraceNode> stack)
    {
        if (link.Marked)
        {
            return;
        }
        link.Marked = true;
        TBaseNode tBaseNode = this.project.FindNodeInAnyList(link.Node1);
        if (tBaseNode == null)
        {
            return;
        }
        if (this.visited.ContainsKey(tBaseNode.ID))
        {
            PendingLink item = new PendingLink(link, parent);
            this.pendingLinks.Add(item);
            return;
        }
        tBaseNode.Marked = true;
        TraceNode node = new TraceNode(tBaseNode, parent);
        node.SetFromObject(link);
        this.visited.Add(tBaseNode.ID, node);
        stack.Push(node);
    }

    /// <summary>
    /// A start node has no parent and no link, so its Id stays null; a repeated ID is ignored.
    /// Registering it in visited means a link that traces back into another start node becomes
    /// pending.
    /// </summary>
    private void AddStartNode(TBaseNode baseNode)
    {
        if (baseNode == null)
        {
            return;
        }
        TraceNode node = new TraceNode(baseNode, null);
        if (this.visited.ContainsKey(baseNode.ID))
        {
            return;
        }
        this.visited.Add(baseNode.ID, node);
        this.startNodes.Add(node);
    }

    /// <summary>
    /// Order matters. The path with the greatest absolute depth is claimed first, and pending
    /// leaves are added only afterwards, so they compete only in the relative-depth rounds.
    /// </summary>
    private void BuildPaths()
    {
        if (this.leaves.Count == 0)
        {
            return;
        }
        this.AddLongestPath();
        this.AddPendingLeaves();
        for (TraceNode leaf = this.TakeDeepestLeaf(); leaf != null; leaf = this.TakeDeepestLeaf())
        {
            this.AddPath(leaf);
        }
    }

    private void AddPendingLeaves()
    {
        for (int i = 0; i < this.pendingLinks.Count; i++)
        {
            // A pending leaf has no base node. Its parent is the node the link was followed from
            // and its Id is the link's ID, so its path begins with that link and runs downstream.
            TraceNode leaf = new TraceNode(null, this.pendingLinks[i].FromNode);
            leaf.SetFromObject(this.pendingLinks[i].Link);
            this.leaves.Add(leaf);
        }
    }

    /// <summary>
    /// Picks the leaf with the greatest depth measured from its nearest ancestor already on a path,
    /// which is the longest unclaimed stretch; ties keep the earliest leaf. Example: a leaf at
    /// depth 9 whose nearest claimed ancestor is at depth 4 scores 5 and loses to a leaf at depth 6
    /// with no claimed ancestor, which scores 6. Scores are recomputed on every call because each
    /// AddPath claims more ancestors.
    /// </summary>
    private TraceNode TakeDeepestLeaf()
    {
        if (this.leaves.Count == 0)
        {
            return null;
        }
        int num = 0;
        int num2 = this.leaves[0].GetRelativeDepth();
        for (int i = 1; i < this.leaves.Count; i++)
        {
            int num3 = this.leaves[i].GetRelativeDepth();
            if (num3 > num2)
            {
                num = i;
                num2 = num3;
            }
        }
        TraceNode result = this.leaves[num];
        this.leaves.RemoveAt(num);
        return result;
    }

    /// <summary>
    /// Compares absolute Depth, with ties keeping the first leaf. It needs at least one leaf, which
    /// BuildPaths checks beforehand.
    /// </summary>
    private void AddLongestPath()
    {
        int index = 0;
        TraceNode node = this.leaves[0];
        for (int i = 1; i < this.leaves.Count; i++)
        {
            if (this.leaves[i].Depth > node.Depth)
            {
                index = i;
                node = this.leaves[index];
            }
        }
        this.leaves.RemoveAt(index);
        this.AddPath(node);
    }

    /// <summary>
    /// Starts with the leaf's Id and walks Parent links, stamping each node with this path's
    /// 1-based number in PathIndex and appending its Id after "\r". The walk stops at the top of
    /// the tree, at a start node (null Id), or at a node already stamped, so a later path ends just
    /// before the stretch it shares with an earlier one. The leaf itself is not stamped, and a leaf
    /// with a null Id adds no path.
    /// </summary>
    private void AddPath(TraceNode node)
    {
        if (node != null && node.Id != null)
        {
            int count = this.paths.Count + 1;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(node.Id);
            while (node.Id != null)
            {
                node = node.Parent;
                if (node == null || node.PathIndex > 0 || node.Id == null)
                {
                    break;
                }
                node.PathIndex = count;
                stringBuilder.Append("\r" + node.Id);
            }
            this.paths.Add(stringBuilder.ToString());
            return;
        }
    }

    /// <summary>
    /// EPANET projects seed from project lists 0 to 2; all other projects seed from SWMM outlets.
    /// </summary>
    private void FindOutlets()
    {
        if (this.mainForm.IsEpanetEngine())
        {
            this.AddEpanetSources();
            return;
        }
        this.AddSwmmOutlets();
    }

    private void AddEpanetSources()
    {
        this.AddNodesWithoutOutflow(0, 2);
    }

    /// <summary>
    /// Seeds every node in the given list range for which HasNoOpenLinks(true) holds. When the mesh
    /// builder's bool_4 is set, 2D nodes are skipped.
    /// </summary>
    private void AddNodesWithoutOutflow(int firstList, int lastList)
    {
        for (int i = firstList; i <= lastList; i++)
        {
            foreach (TBaseNode tBaseNode in this.project.Lists[i].Values)
            {
                if (!this.mainForm.GetMeshBuilder().bool_4 || !tBaseNode.Is2DNode)
                {
                    if (tBaseNode.HasNoOpenLinks(true))
                    {
                        this.AddStartNode(tBaseNode);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only when bool_4 is set. For each link in lists 8 to 12 without a 2D tag, its Node2
    /// becomes a start node if HasNoOpenLinks(false) holds for it.
    /// </summary>
    private void AddOpen2DLinkNodes()
    {
        if (!this.mainForm.GetMeshBuilder().bool_4)
        {
            return;
        }
        for (int i = 8; i <= 12; i++)
        {
            foreach (TLink tLink in this.project.Lists[i].Values)
            {
                if (!ShapeExtensions.IsAny2DTag(tLink))
                {
                    TBaseNode tBaseNode = this.project.FindNodeInAnyList(tLink.Node2);
                    if (tBaseNode != null && tBaseNode.HasNoOpenLinks(false))
                    {
                        this.AddStartNode(tBaseNode);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every node of list 5 is seeded, except those whose Data[4] is "2D_OUT" when bool_4 is set.
    /// Lists 4 to 7 and the open 2D link ends are added next, and AddStartNode drops any repeats.
    /// </summary>
    private void AddSwmmOutlets()
    {
        if (this.project.Lists[5].Values.Count > 0)
        {
            foreach (TNode tNode in this.project.Lists[5].Values)
            {
                if (!this.mainForm.GetMeshBuilder().bool_4 || !(tNode.Data[4] == "2D_OUT"))
                {
                    this.AddStartNode(tNode);
                }
            }
        }
        this.AddNodesWithoutOutflow(4, 7);
        this.AddOpen2DLinkNodes();
    }
}
