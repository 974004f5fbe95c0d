/*
 * Holds one link reached during the downstream diameter walk: its end node, whether its ObjType is
 * 8, its current and carried diameters, the governing link and the visited path.
 */
using PCSWMM;

internal class ConduitCandidate
{
	internal ConduitCandidate(TLink link)
	{
		this.Link = link;
		this.LinkId = link.ID;
		this.DownNode = link.Node2;
		this.IsCircular = link.ObjType == 8;
		this.CurrentDiameter = 0.0;
		this.RequiredDiameter = 0.0;
	}

	public override string ToString()
	{
		return this.LinkId;
	}

	internal string LinkId;

	internal bool IsCircular;

	internal double CurrentDiameter;

	internal double RequiredDiameter;

	internal string DownNode;

	internal TLink Link;

	internal string GoverningLink;

	internal string PathNodes;
}
