/*
 * Menu window that scales its command and image sizes, widens the submenu arrow area to at least
 * the toolbar's arrow width, and keeps itself on the screen that holds its anchor point. The
 * owning menu sets anchorPoint before showing; after the base fit, the bounds are checked against
 * that screen's working area and, if they spill out, the window is moved by its alignment and
 * clamped to the area's top-left.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class ContextMenuWindow : l11Illl1
{
	/// <summary>
	/// Screen point the menu was opened at; it picks the screen and is the start point for
	/// repositioning.
	/// </summary>
	internal Point anchorPoint;

	public ContextMenuWindow()
	{
		if (AppHelpers.ScalingEnabled)
		{
			base.CommandSize = AppHelpers.ScaleSize(base.CommandSize);
			ImageSize = AppHelpers.ScaleSize(ImageSize);
		}
		Type commandParentType = typeof(NCommandParent);
		object obj = AppHelpers.GetPrivateFieldValue(this, "m_nArrowWidth", commandParentType);
		// The base arrow width is only raised, never lowered, and only when the field reads back
		// as an int.
		if (obj is int && (int)obj < StyledToolbar.ArrowWidth)
		{
			AppHelpers.SetPrivateFieldValue(this, "m_nArrowWidth", commandParentType, StyledToolbar.ArrowWidth);
		}
	}

	protected override void FitWindowInScreen()
	{
		base.FitWindowInScreen();
		Rectangle rectangle = base.Bounds;
		Rectangle workingArea = Screen.GetWorkingArea(anchorPoint);
		if (!workingArea.Contains(rectangle))
		{
			RepositionInWorkingArea(workingArea);
		}
	}

	protected override NCommandRenderer CreateRendererCore()
	{
		return new MenuImageRenderer(this);
	}

	protected override Rectangle GetArrowRect(NCommand comm)
	{
		Rectangle arrowRect = base.GetArrowRect(comm);
		// Any exception, such as a command with no parent, leaves the base rectangle unchanged.
		try
		{
			// Example: command height 25 gives 8 (even, kept); an arrow rect 30 high gives (30 -
			// 12 - 8) / 2 = 5, so it shrinks by 5 on each side to 20 high.
			int num = comm.Parent.CommandSize.Height / 3;
			if (num % 2 > 0)
			{
				num--;
			}
			num = (arrowRect.Height - 12 - num) / 2;
			if (num > 0)
			{
				arrowRect.Inflate(-num, -num);
			}
		}
		catch
		{
		}
		return arrowRect;
	}

	internal int GetPreferredHeight()
	{
		// Runs only the base fit, so no repositioning happens here; 3 pixels are added to the
		// height.
		base.FitWindowInScreen();
		return base.Bounds.Height + 3;
	}

	private void RepositionInWorkingArea(Rectangle workingArea)
	{
		Point point = anchorPoint;
		int height = base.Height;
		int width = base.Width;
		switch (base.Alignment)
		{
		// Default flips above or left of the anchor only on overflow; Left and Top always open on
		// that side.
		case MenuAlignment.Default:
			if (point.Y + height > workingArea.Bottom)
			{
				point.Y -= height;
			}
			if (point.X + width > workingArea.Right)
			{
				point.X -= width;
			}
			break;
		case MenuAlignment.Left:
			point.X -= base.Width;
			break;
		case MenuAlignment.Top:
			point.Y -= base.Height;
			break;
		}
		// Clamping after the flip keeps a menu taller than the space above the anchor from
		// starting off-screen.
		point.X = Math.Max(point.X, workingArea.X);
		point.Y = Math.Max(point.Y, workingArea.Y);
		base.Location = point;
	}
}
