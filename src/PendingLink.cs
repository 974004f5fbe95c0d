/*
 * Pairs a link that led to an already-traced node with the trace node it was followed from, so the
 * flow path builder can later turn it into an extra leaf.
 */
using PCSWMM;


[System.Diagnostics.DebuggerDisplay("{ID}")]
internal class PendingLink
{
    internal TLink Link { get; private set; }

    internal string Id
    {
        get
        {
            TLink link = this.Link;
            return ((link != null) ? link.ID : null);
        }
    }

    internal TraceNode FromNode { get; private set; }

    internal PendingLink(TLink link, TraceNode fromNode)
    {
        this.Link = link;
        this.FromNode = fromNode;
    }
}
