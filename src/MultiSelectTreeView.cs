/*
 * A tree view with Ctrl and Shift multi-selection, kept in its own SelectedNodes list alongside
 * the control's native single selection. OnBeforeSelect handles Ctrl-deselect and records the
 * Shift range anchor, and OnAfterSelect then extends, toggles or replaces the list. Selected nodes
 * are marked by setting their colours; ClearHighlight restores them from the tree's colours.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Color = System.Drawing.Color;
using IContainer = System.ComponentModel.IContainer;

class MultiSelectTreeView : Nevron.UI.WinForm.Controls.NTreeView {
	protected System.Collections.ArrayList SelectedNodes;

	/// <summary>
	/// Set in OnBeforeSelect to the node about to be selected.
	/// </summary>
	protected System.Windows.Forms.TreeNode PendingNode;

	/// <summary>
	/// Start point of a Shift range. It is reset on plain or Ctrl clicks and moves to the clicked
	/// node after each Shift range.
	/// </summary>
	protected System.Windows.Forms.TreeNode RangeAnchorNode;

	private bool multiSelect;

	public System.Collections.ArrayList GetSelectedNodes() {
		return SelectedNodes;
	}

	/// <summary>
	/// The current list object is emptied before it is replaced, so a reference obtained earlier
	/// from GetSelectedNodes ends up empty.
	/// </summary>
	public void SetSelectedNodes(System.Collections.ArrayList nodes) {
		ClearHighlight();
		SelectedNodes.Clear();
		SelectedNodes = nodes;
		HighlightSelection();
	}

	public bool GetMultiSelect() {
		return multiSelect;
	}

	public void SetMultiSelect(bool enabled) {
		multiSelect = enabled;
	}

	public MultiSelectTreeView() {
		base.ItemHeight = LayoutHelpers.ButtonHeight;
		SelectedNodes = new System.Collections.ArrayList();
		base.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
		base.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
		base.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
		base.UpdateStyles();
	}

	protected override void OnBeforeSelect(System.Windows.Forms.TreeViewCancelEventArgs e) {
		base.OnBeforeSelect(e);
		if (GetMultiSelect()) {
			// Exact equality means only Ctrl alone or Shift alone counts; Ctrl+Shift is treated as
			// a plain click.
			bool ctrlDown = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control;
			bool shiftDown = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift;
			// Ctrl-clicking a node that is already selected cancels the native selection and just
			// drops that node from the set.
			if (ctrlDown && SelectedNodes.Contains(e.Node)) {
				e.Cancel = true;
				ClearHighlight();
				SelectedNodes.Remove(e.Node);
				HighlightSelection();
				return;
			}
			PendingNode = e.Node;
			if (!shiftDown || RangeAnchorNode == null) {
				RangeAnchorNode = e.Node;
			}
		}
	}

	protected override void OnAfterSelect(System.Windows.Forms.TreeViewEventArgs e) {
		base.OnAfterSelect(e);
		if (GetMultiSelect()) {
			bool ctrlDown = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control;
			bool shiftDown = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift;
			if (ctrlDown) {
				if (!SelectedNodes.Contains(e.Node)) {
					SelectedNodes.Add(e.Node);
				} else {
					ClearHighlight();
					SelectedNodes.Remove(e.Node);
				}
				HighlightSelection();
				return;
			}
			if (shiftDown) {
				System.Collections.Queue queue = new System.Collections.Queue();
				System.Windows.Forms.TreeNode treeNode = RangeAnchorNode;
				System.Windows.Forms.TreeNode treeNode2 = e.Node;
				bool isAncestor;
				// If either end is an ancestor of the other, the ends are swapped so that treeNode
				// is the ancestor.
				if (!(isAncestor = IsAncestorOrSelf(RangeAnchorNode, e.Node))) {
					if (isAncestor = IsAncestorOrSelf(treeNode2, treeNode)) {
						System.Windows.Forms.TreeNode treeNode3 = treeNode;
						treeNode = treeNode2;
						treeNode2 = treeNode3;
					}
				}
				if (isAncestor) {
					// The walk runs from the descendant up through the ancestor inclusive. It
					// stops at the ancestor's parent, which may be null for a root.
					for (System.Windows.Forms.TreeNode treeNode3 = treeNode2; treeNode3 != treeNode.Parent; treeNode3 = treeNode3.Parent) {
						if (!SelectedNodes.Contains(treeNode3)) {
							queue.Enqueue(treeNode3);
						}
					}
				} else if ((treeNode.Parent == null && treeNode2.Parent == null) || (treeNode.Parent != null && treeNode.Parent.Nodes.Contains(treeNode2))) {
					int num = treeNode.Index;
					int i = treeNode2.Index;
					if (i < num) {
						System.Windows.Forms.TreeNode treeNode3 = treeNode;
						treeNode = treeNode2;
						treeNode2 = treeNode3;
						num = treeNode.Index;
						i = treeNode2.Index;
					}
					System.Windows.Forms.TreeNode treeNode4 = treeNode;
					while (num <= i) {
						if (!SelectedNodes.Contains(treeNode4)) {
							queue.Enqueue(treeNode4);
						}
						treeNode4 = treeNode4.NextNode;
						num++;
					}
				} else {
					// Ends that are neither related nor siblings add only the two endpoints.
					if (!SelectedNodes.Contains(treeNode)) {
						queue.Enqueue(treeNode);
					}
					if (!SelectedNodes.Contains(treeNode2)) {
						queue.Enqueue(treeNode2);
					}
				}
				SelectedNodes.AddRange(queue);
				HighlightSelection();
				RangeAnchorNode = e.Node;
				return;
			}
			// A plain click clears the list and keeps only the clicked node, with no custom
			// colouring; the tree's own selection shows it.
			if (SelectedNodes != null && SelectedNodes.Count > 0) {
				ClearHighlight();
				SelectedNodes.Clear();
			}
			SelectedNodes.Add(e.Node);
		}
	}

	/// <summary>
	/// Walks up the parents of node. It returns true on reaching ancestor and false once it passes
	/// the root.
	/// </summary>
	private bool IsAncestorOrSelf(System.Windows.Forms.TreeNode ancestor, System.Windows.Forms.TreeNode node) {
		if (ancestor == node) {
			return true;
		}
		System.Windows.Forms.TreeNode treeNode = node;
		bool flag = false;
		while (!flag) {
			if (treeNode == null) {
				break;
			}
			treeNode = treeNode.Parent;
			flag = (treeNode == ancestor);
		}
		return flag;
	}

	private void HighlightSelection() {
		foreach (System.Windows.Forms.TreeNode treeNode in SelectedNodes) {
			treeNode.BackColor = System.Drawing.SystemColors.Highlight;
			treeNode.ForeColor = System.Drawing.SystemColors.HighlightText;
		}
	}

	private void ClearHighlight() {
		if (SelectedNodes.Count == 0) {
			return;
		}
		// Colours come from the first node's tree. If that node is detached, no node's colours are
		// restored.
		System.Windows.Forms.TreeNode treeNode = (System.Windows.Forms.TreeNode)SelectedNodes[0];
		if (treeNode.TreeView != null) {
			System.Drawing.Color backColor = treeNode.TreeView.BackColor;
			System.Drawing.Color foreColor = treeNode.TreeView.ForeColor;
			foreach (System.Windows.Forms.TreeNode treeNode2 in SelectedNodes) {
				treeNode2.BackColor = backColor;
				treeNode2.ForeColor = foreColor;
			}
		}
	}
}
