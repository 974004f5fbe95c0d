/*
 * Represents one node of the upstream trace tree. Parent points one step downstream and Depth
 * counts steps from the start node. Id and Kind come from the link that reached the node, and
 * PathIndex becomes nonzero once a flow path claims it.
 */
using System.Collections.Generic;
using PCSWMM;


[System.Diagnostics.DebuggerDisplay("{theNode?.ID} ({Level})")]
internal class TraceNode {
    internal int PathIndex;
    internal int Depth;
    private PCSWMM.TBaseNode node;

    internal string Id { get; private set; }

    internal string Kind { get; private set; }

    internal TraceNode Parent { get; private set; }

    internal TraceNode(TBaseNode baseNode, TraceNode parent) {
        PathIndex = 0;
        if (parent != null)
        {
            Depth = parent.Depth + 1;
        }
        else {
            Depth = 0;
        }
        node = baseNode;
        Parent = parent;
    }

    internal void SetFromObject(TObject source) {
        if (source == null)
        {
            return;
        }
        Id = source.ID;
        if (16 < source.Data.Length)
        {
            Kind = source.Data[16];
        }
    }

    /// <summary>
    /// Needs a base node. Leaves made from pending links have none, and they are created only after
    /// traversal has stopped calling this.
    /// </summary>
    internal List<TLink> GetLinks() {
        return node.GetIncomingLinks();
    }

    /// <summary>
    /// Example: a node at depth 7 whose nearest claimed ancestor is at depth 3 gives 4. With no
    /// claimed ancestor, the full depth counts.
    /// </summary>
    internal int GetRelativeDepth() {
        for (TraceNode ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
        {
            if (ancestor.PathIndex > 0)
            {
                return Depth - ancestor.Depth;
            }
        }
        return Depth;
    }
}
