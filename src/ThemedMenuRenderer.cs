/*
 * Professional tool-strip renderer over a given colour table that paints the image margin itself
 * as a horizontal gradient from ControlLight to ControlDark.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class ThemedMenuRenderer : ToolStripProfessionalRenderer
{
	internal ThemedMenuRenderer(ProfessionalColorTable colorTable) : base(colorTable)
	{
	}

	protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
	{
		Graphics graphics = e.Graphics;
		Rectangle affectedBounds = e.AffectedBounds;
		Rectangle rect = affectedBounds;
		// The margin is inset 2 px at top and bottom. A 100 px tall margin is filled from Y + 2
		// over 96 px.
		rect.Y = rect.Y + 2;
		rect.Height -= 4;
		using (Brush brush = new LinearGradientBrush(rect, NUIManager.Palette.ControlLight, NUIManager.Palette.ControlDark, LinearGradientMode.Horizontal))
		{
			graphics.FillRectangle(brush, rect);
		}
	}
}
