/*
 * Event data for a tree node action: the node, its index when created, and an optional target.
 */
using System;
using System.Windows.Forms;

internal class TreeNodeEventArgs : EventArgs
{
	internal TreeNodeEventArgs(TreeNode node)
	{
		this.Node = node;
		this.Index = node.Index;
		this.TargetNode = null;
	}

	internal TreeNode Node;

	internal int Index;

	internal int TargetIndex;

	internal TreeNode TargetNode;
}
