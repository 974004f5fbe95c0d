/*
 * Draws an etched separator on the left or top edge of the client area, depending on Orientation:
 * a line in the palette's border colour and a very light line one pixel beside it. The base
 * painting is not called.
 */
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class ThemedLineControl : NLineControl
{
	public ThemedLineControl()
	{
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		Graphics graphics = e.Graphics;
		Pen pen = new Pen(this.Palette.ControlBorder);
		Rectangle rectangle = this.ClientRectangle;
		switch (this.Orientation)
		{
			case Orientation.Vertical:
				graphics.DrawLine(pen, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom);
				// The same pen is recoloured to a very light tint of the control colour for the
				// second line.
				pen.Color = ControlPaint.LightLight(this.Palette.Control);
				graphics.DrawLine(pen, rectangle.Left + 1, rectangle.Top, rectangle.Left + 1, rectangle.Bottom);
				break;
			case Orientation.Horizontal:
				graphics.DrawLine(pen, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Top);
				pen.Color = ControlPaint.LightLight(this.Palette.Control);
				graphics.DrawLine(pen, rectangle.Left, rectangle.Top + 1, rectangle.Right, rectangle.Top + 1);
				break;
		}
		pen.Dispose();
	}
}
