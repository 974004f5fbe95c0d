/*
 * A tree view that sets its item and check sizes from LayoutHelpers and AppHelpers values. After
 * each scrollbar update it narrows the vertical scrollbar to at most ButtonHeight.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Color = System.Drawing.Color;

class ScrollbarWidthTreeView : Nevron.UI.WinForm.Controls.NTreeViewEx {
	public ScrollbarWidthTreeView() {
		ClampScrollbarWidth();
		base.BoxLength = LayoutHelpers.ButtonMargin;
		base.CheckLength = AppHelpers.ScaleHorizontal(14);
		base.MinimumItemSize = new Nevron.GraphicsCore.NSize(0, (float)LayoutHelpers.ButtonHeight);
	}

	/// <summary>
	/// The clamp runs again after every base update, because the base may resize the scrollbar
	/// again.
	/// </summary>
	protected override void UpdateScrollbars() {
		base.UpdateScrollbars();
		ClampScrollbarWidth();
	}

	/// <summary>
	/// The minimum width is lowered first so that the Width assignment is not blocked by
	/// MinimumSize.
	/// </summary>
	private void ClampScrollbarWidth() {
		if (base.VScroll != null && ((System.Windows.Forms.Control)base.VScroll).Width > LayoutHelpers.ButtonHeight) {
			if (((System.Windows.Forms.Control)base.VScroll).MinimumSize.Width > LayoutHelpers.ButtonHeight) {
				((System.Windows.Forms.Control)base.VScroll).MinimumSize = new System.Drawing.Size(LayoutHelpers.ButtonHeight, ((System.Windows.Forms.Control)base.VScroll).MinimumSize.Height);
			}
			((System.Windows.Forms.Control)base.VScroll).Width = LayoutHelpers.ButtonHeight;
		}
	}

}
