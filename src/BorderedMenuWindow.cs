/*
 * Draws the base menu window, then a one-pixel line in the palette's border colour along its
 * bottom row.
 */
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class BorderedMenuWindow : NMenuWindow
{
	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		Pen pen = new Pen(NUIManager.Palette.Border);
		int bottom = base.Height - 1;
		e.Graphics.DrawLine(pen, 0, bottom, base.Bounds.Right, bottom);
		pen.Dispose();
	}
}
