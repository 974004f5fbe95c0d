/*
 * Holds a tab color and highlighted and grayed-out flags for a tab page. The grayed-out flag is
 * read by StyledTabRenderer to draw the tab's text in gray. None of the setters repaint the tab.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing;
using System.Runtime.CompilerServices;

internal class StyledTabPage : NTabPage
{
	private Color tabColor;

	private bool highlighted;

	private bool grayedOut;

	[SpecialName]
	internal Color GetTabColor()
	{
		return tabColor;
	}

	[SpecialName]
	internal void SetTabColor(Color color)
	{
		tabColor = color;
	}

	[SpecialName]
	internal bool GetHighlighted()
	{
		return highlighted;
	}

	[SpecialName]
	internal void SetHighlighted(bool value)
	{
		highlighted = value;
	}

	[SpecialName]
	internal bool GetGrayedOut()
	{
		return grayedOut;
	}

	[SpecialName]
	internal void SetGrayedOut(bool value)
	{
		grayedOut = value;
	}
}
