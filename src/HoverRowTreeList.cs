/*
 * A Nevron tree list that remembers one row index set by callers. When no mouse button is held and
 * the pointer is over that row's second cell, it draws a border-coloured box inside the cell after
 * normal painting.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Color = System.Drawing.Color;
using IContainer = System.ComponentModel.IContainer;

class HoverRowTreeList : Nevron.UI.WinForm.Controls.NTreeList {
	/// <summary>
	/// A value of -1 means no row is highlighted. The index refers to top-level Nodes.
	/// </summary>
	private int highlightedRow;

	internal int GetHighlightedRow() {
		return highlightedRow;
	}

	internal void SetHighlightedRow(int row) {
		highlightedRow = row;
	}

	internal HoverRowTreeList() {
		highlightedRow = -1;
	}

	protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
		base.OnPaint(e);
		// The box is skipped while any mouse button is down, while no row is set, or when the
		// index is past the end of Nodes.
		if (System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.None && highlightedRow >= 0 && base.Nodes.Count > highlightedRow) {
			System.Drawing.Point point = System.Windows.Forms.Control.MousePosition;
			point = ((System.Windows.Forms.Control)this).PointToClient(point);
			Nevron.UI.WinForm.Controls.NTreeListNode nTreeListNode = (Nevron.UI.WinForm.Controls.NTreeListNode)(object)base.Nodes[highlightedRow];
			if (nTreeListNode.SubItems != null && nTreeListNode.SubItems.Count > 1) {
				System.Drawing.Rectangle rectangle = ((Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem)(object)nTreeListNode.SubItems[1]).ViewBounds.ToRectangle();
				if (rectangle.Contains(point)) {
					// For example, a cell at (100,20,80,18) becomes (103,21,72,15), which insets
					// the box inside the cell.
					rectangle.X += 3;
					rectangle.Y += 1;
					rectangle.Width -= 8;
					rectangle.Height -= 3;
					System.Drawing.Pen pen = new System.Drawing.Pen((System.Drawing.Color)NUIManager.Palette.Border);
					e.Graphics.DrawRectangle(pen, rectangle);
				}
			}
		}
	}
}
