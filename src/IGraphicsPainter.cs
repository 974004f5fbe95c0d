/*
 * Single-method contract for painting onto a supplied System.Drawing Graphics surface.
 */
using System.Drawing;

internal interface IGraphicsPainter
{
	void Paint(Graphics graphics);
}
