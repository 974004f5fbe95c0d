/*
 * Renders expanders like the base renderer, but without header arrows.
 */
using Nevron.UI.WinForm.Controls;
using System.Drawing;

internal class ArrowlessExpanderRenderer : NExpanderRenderer
{
	public ArrowlessExpanderRenderer()
	{
	}

	/// <summary>
	/// The empty body paints nothing in place of the arrow.
	/// </summary>
	protected override void DrawHeaderArrow(Graphics graphics)
	{
	}
}
