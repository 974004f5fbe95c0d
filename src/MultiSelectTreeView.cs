using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Color = System.Drawing.Color;
using IContainer = System.ComponentModel.IContainer;

/// <summary>
/// Tree view with Ctrl toggle and Shift range selection, shown by recolouring nodes rather than by
/// native selection.
/// </summary>
class MultiSelectTreeView : Nevron.UI.WinForm.Controls.NTreeView {
	protected System.Collections.ArrayList SelectedNodes;

	protected System.Windows.Forms.TreeNode PendingNode;

	protected System.Windows.Forms.TreeNode RangeAnchorNode;

	private bool multiSelect;

	public System.Collections.ArrayList GetSelectedNodes() {
		return SelectedNodes;
	}

	public void SetSelectedNodes(System.Collections.ArrayList arrayList_1) {
		// The old nodes are uncoloured before the list is swapped, and then the new list is
		// coloured.
		ClearHighlight();
		SelectedNodes.Clear();
		SelectedNodes = arrayList_1;
		HighlightSelection();
	}

	public bool GetMultiSelect() {
		return multiSelect;
	}

	public void SetMultiSelect(bool bool_1) {
		multiSelect = bool_1;
	}

	public MultiSelectTreeView() {
		base.ItemHeight = LayoutHelpers.ButtonHeight;
		SelectedNodes = new System.Collections.ArrayList();
		base.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
		base.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
		base.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
		base.UpdateStyles();
	}

	protected override void OnBeforeSelect(System.Windows.Forms.TreeViewCancelEventArgs treeViewCancelEventArgs_0) {
		base.OnBeforeSelect(treeViewCancelEventArgs_0);
		if (GetMultiSelect()) {
			// An exact comparison means Ctrl+Shift counts as neither modifier.
			bool flag = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control;
			bool flag2 = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift;
			// Ctrl on a node that is already selected cancels the native selection and removes the
			// node instead.
			if (flag && SelectedNodes.Contains(treeViewCancelEventArgs_0.Node)) {
				treeViewCancelEventArgs_0.Cancel = true;
				ClearHighlight();
				SelectedNodes.Remove(treeViewCancelEventArgs_0.Node);
				HighlightSelection();
				return;
			}
			PendingNode = treeViewCancelEventArgs_0.Node;
			// A Shift click keeps the previous anchor, so the range grows from it.
			if (!flag2 || RangeAnchorNode == null) {
				RangeAnchorNode = treeViewCancelEventArgs_0.Node;
			}
		}
	}

	protected override void OnAfterSelect(System.Windows.Forms.TreeViewEventArgs treeViewEventArgs_0) {
		base.OnAfterSelect(treeViewEventArgs_0);
		if (GetMultiSelect()) {
			bool flag = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control;
			bool flag2 = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift;
			if (flag) {
				if (!SelectedNodes.Contains(treeViewEventArgs_0.Node)) {
					SelectedNodes.Add(treeViewEventArgs_0.Node);
				} else {
					ClearHighlight();
					SelectedNodes.Remove(treeViewEventArgs_0.Node);
				}
				HighlightSelection();
				return;
			}
			if (flag2) {
				System.Collections.Queue queue = new System.Collections.Queue();
				System.Windows.Forms.TreeNode treeNode = RangeAnchorNode;
				System.Windows.Forms.TreeNode treeNode2 = treeViewEventArgs_0.Node;
				bool flag3;
				// When one node is an ancestor of the other, they are swapped so treeNode is the
				// ancestor, and the path is walked up from the descendant.
				if (!(flag3 = IsAncestorOrSelf(RangeAnchorNode, treeViewEventArgs_0.Node))) {
					if (flag3 = IsAncestorOrSelf(treeNode2, treeNode)) {
						System.Windows.Forms.TreeNode treeNode3 = treeNode;
						treeNode = treeNode2;
						treeNode2 = treeNode3;
					}
				}
				if (flag3) {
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
					if (!SelectedNodes.Contains(treeNode)) {
						queue.Enqueue(treeNode);
					}
					if (!SelectedNodes.Contains(treeNode2)) {
						queue.Enqueue(treeNode2);
					}
				}
				SelectedNodes.AddRange(queue);
				HighlightSelection();
				// The clicked node becomes the anchor for the next Shift click.
				RangeAnchorNode = treeViewEventArgs_0.Node;
				return;
			}
			if (SelectedNodes != null && SelectedNodes.Count > 0) {
				ClearHighlight();
				SelectedNodes.Clear();
			}
			SelectedNodes.Add(treeViewEventArgs_0.Node);
		}
	}

	/// <summary>
	/// True when the first node is the second node or one of its ancestors.
	/// </summary>
	private bool IsAncestorOrSelf(System.Windows.Forms.TreeNode treeNode_2, System.Windows.Forms.TreeNode treeNode_3) {
		if (treeNode_2 == treeNode_3) {
			return true;
		}
		System.Windows.Forms.TreeNode treeNode = treeNode_3;
		bool flag = false;
		while (!flag) {
			if (treeNode == null) {
				break;
			}
			treeNode = treeNode.Parent;
			flag = (treeNode == treeNode_2);
		}
		return flag;
	}

	private void HighlightSelection() {
		foreach (System.Windows.Forms.TreeNode treeNode in SelectedNodes) {
			treeNode.BackColor = System.Drawing.SystemColors.Highlight;
			treeNode.ForeColor = System.Drawing.SystemColors.HighlightText;
		}
	}

	/// <summary>
	/// Every selected node is reset to the colours of the tree that owns the first node; nothing is
	/// reset if that node is detached.
	/// </summary>
	private void ClearHighlight() {
		if (SelectedNodes.Count == 0) {
			return;
		}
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
