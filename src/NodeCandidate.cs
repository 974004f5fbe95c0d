/*
 * Holds one node on the downstream walk's frontier, with the largest diameter reaching it and that
 * diameter's link and path.
 */
using PCSWMM;

internal class NodeCandidate
{
	internal NodeCandidate(TNode node)
	{
		this.Node = node;
		this.NodeId = node.ID;
		this.MaxDiameter = 0.0;
	}

	public override string ToString()
	{
		return this.NodeId;
	}

	internal string NodeId;

	internal double MaxDiameter;

	internal TNode Node;

	internal string ParentLink;

	internal string UpstreamPath;
}
