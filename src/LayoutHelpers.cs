/*
 * Spacing values scaled for the display, plus extension methods that size a container around a
 * button or place buttons, toolbars and controls next to an anchor.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

internal static class LayoutHelpers
{
	public static int ControlGap;

	public static int LabelGap;

	public static int ButtonMargin;

	public static int FormMargin;

	internal static int RowHeight;

	internal static int ButtonHeight;

	/// <summary>
	/// Each value is scaled but never drops below its unscaled pixel size.
	/// </summary>
	static LayoutHelpers()
	{
		ControlGap = Math.Max(6, AppHelpers.ScaleHorizontal(6));
		LabelGap = Math.Max(8, AppHelpers.ScaleHorizontal(8));
		ButtonMargin = Math.Max(9, AppHelpers.ScaleHorizontal(9));
		FormMargin = Math.Max(12, AppHelpers.ScaleHorizontal(12));
		RowHeight = Math.Max(26, AppHelpers.ScaleVertical(26));
		ButtonHeight = Math.Max(20, AppHelpers.ScaleVertical(20));
	}

	internal static void FitClientToButton(this NButton button, Control container)
	{
		if (container != null && button != null)
		{
			// Forms get the larger FormMargin, other containers ButtonMargin; the button's right
			// and bottom edges plus that margin become the client size.
			int num = ((!(container is Form)) ? ButtonMargin : FormMargin);
			container.ClientSize = new Size(button.Bounds.Right + num, button.Bounds.Bottom + num);
		}
	}

	internal static void PositionButtonCorner(this NButton button, Control container)
	{
		if (container != null && button != null)
		{
			int num = ((!(container is Form)) ? ButtonMargin : FormMargin);
			// The button's bottom-right corner sits one margin in from the client corner.
			button.Location = new Point(container.ClientSize.Width - num - button.Width, container.ClientSize.Height - num - button.Height);
		}
	}

	internal static void AlignAboveRight(this StyledToolbar toolbar, Control anchor)
	{
		// The toolbar's right edge lands 2 pixels past the anchor's, its bottom on the anchor's
		// top.
		toolbar.Location = new Point(anchor.Bounds.Right - toolbar.Width + 2, anchor.Location.Y - toolbar.Height);
	}

	internal static void AlignRightOf(this Control control, Control anchor)
	{
		// Centres vertically: a 30-pixel control beside a 20-pixel anchor sits 5 pixels higher.
		control.Location = new Point(anchor.Bounds.Right + ControlGap, anchor.Location.Y - (control.Height - anchor.Height) / 2);
	}
}
