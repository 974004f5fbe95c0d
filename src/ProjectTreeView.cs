using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Tree of the project's files (and, through FieldTree, of a layer's fields) whose nodes can be
/// dragged to a new place. A node dropped on another is put before it, a node dropped below the
/// last goes to the end; the FieldChanged handlers are then told (OnFieldChanged) with the node and
/// the node it was put before (null at the end). Subclasses decide through CanDragNode,
/// CanDropNode, PrepareDrag and MoveNode. While busy (loading), nothing is dragged.
/// </summary>
internal class ProjectTreeView : MultiSelectTreeView
{
	internal delegate void FieldChangedHandler(object sender, TreeNodeEventArgs e);

	private FieldChangedHandler fieldChanged;

	private bool busy;

	public ProjectTreeView()
	{
		AllowDrop = true;
	}

	/// <summary>True while the tree is busy loading.</summary>
	internal bool IsBusy()
	{
		return busy;
	}

	internal void SetBusy(bool value)
	{
		busy = value;
	}

	internal void AddFieldChangedHandler(FieldChangedHandler handler)
	{
		fieldChanged += handler;
	}

	internal void SetFieldChangedHandler(FieldChangedHandler handler)
	{
		AddFieldChangedHandler(handler);
	}

	/// <summary>Tells the FieldChanged handlers that a node moved; e is a TreeNodeEventArgs.</summary>
	protected virtual void OnFieldChanged(EventArgs e)
	{
		fieldChanged?.Invoke(this, (TreeNodeEventArgs)e);
	}

	/// <summary>Only top-level nodes are dragged here.</summary>
	protected virtual bool CanDragNode(TreeNode node)
	{
		return node != null && node.Level == 0;
	}

	/// <summary>Top-level nodes are dropped among top-level nodes.</summary>
	protected virtual bool CanDropNode(TreeNode dragNode, TreeNode targetNode)
	{
		return dragNode != null && targetNode != null && targetNode.Level == 0;
	}

	/// <summary>A drag started on a child node drags its top-level node.</summary>
	protected virtual void PrepareDrag(ref TreeNode node)
	{
		while (node != null && node.Parent != null)
		{
			node = node.Parent;
		}
	}

	/// <summary>
	/// Puts a top-level node before the node at index (targetNode), or at the end, and tells the
	/// handlers.
	/// </summary>
	protected virtual bool MoveNode(TreeNode node, int index, TreeNode targetNode, bool toEnd)
	{
		if (node == null || node.Level != 0)
		{
			return false;
		}
		if (toEnd)
		{
			node.Remove();
			Nodes.Add(node);
		}
		else
		{
			// Removing a node that sits before the target shifts the later indexes down by one.
			if (node.Index < index)
			{
				index--;
			}
			node.Remove();
			if (index < Nodes.Count)
			{
				Nodes.Insert(index, node);
			}
			else
			{
				Nodes.Add(node);
			}
		}
		TreeNodeEventArgs e = new TreeNodeEventArgs(node);
		e.TargetIndex = node.Index;
		e.TargetNode = toEnd ? null : targetNode;
		OnFieldChanged(e);
		return true;
	}

	protected override void OnItemDrag(ItemDragEventArgs e)
	{
		base.OnItemDrag(e);
		TreeNode node = e.Item as TreeNode;
		if (busy || node == null || e.Button != MouseButtons.Left)
		{
			return;
		}
		PrepareDrag(ref node);
		if (CanDragNode(node))
		{
			DoDragDrop(node, DragDropEffects.Move);
		}
	}

	protected override void OnDragOver(DragEventArgs e)
	{
		base.OnDragOver(e);
		TreeNode node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
		if (node != null && node.TreeView == this)
		{
			TreeNode target = GetNodeAt(PointToClient(new Point(e.X, e.Y)));
			e.Effect = (target == null || (target != node && CanDropNode(node, target))) ? DragDropEffects.Move : DragDropEffects.None;
		}
	}

	protected override void OnDragDrop(DragEventArgs e)
	{
		base.OnDragDrop(e);
		TreeNode node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
		if (node == null || node.TreeView != this)
		{
			return;
		}
		TreeNode target = GetNodeAt(PointToClient(new Point(e.X, e.Y)));
		if (target == null)
		{
			MoveNode(node, Nodes.Count, null, true);
		}
		else if (target != node && CanDropNode(node, target))
		{
			MoveNode(node, target.Index, target, false);
		}
		SelectedNode = node;
	}
}
