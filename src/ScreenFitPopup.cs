/*
 * A popup that keeps its window inside the screen working area. It listens for size changes on the
 * window, read from a non-public field, and clamps the window's size. If the window then goes past
 * the right or bottom edge, it is moved to the location given by a non-public method. Last, the
 * hosted control is narrowed to the window's width.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

internal class ScreenFitPopup : NPopup
{
	/// <summary>
	/// Set only when the last size change moved a popup that has a shadow; it is cleared at the
	/// start of each size change.
	/// </summary>
	private bool repositioned;

	private Control popupWindow;

	[System.Runtime.CompilerServices.SpecialName]
	internal bool GetRepositioned()
	{
		return repositioned;
	}

	internal ScreenFitPopup()
	{
		Nevron.UI.NPopupAnimationInfo animationInfo = base.AnimationInfo;
		animationInfo.FadeIn = false;
		animationInfo.FadeOut = false;
		base.AnimationInfo = animationInfo;
		base.TopMost = false;
		base.ActivateOnDisplay = true;
		// If the field is missing or null, no handler is attached and the popup is never fitted.
		popupWindow = (Control)AppHelpers.GetPrivateFieldValue(this, "l1111llI1", GetType());
		if (popupWindow != null)
		{
			popupWindow.SizeChanged += PopupWindow_SizeChanged;
		}
	}

	private void PopupWindow_SizeChanged(object sender, EventArgs e)
	{
		repositioned = false;
		Rectangle workingArea = Screen.GetWorkingArea(popupWindow);
		Point p = new Point(0, 0);
		Point point = popupWindow.PointToScreen(p);
		if (popupWindow.Width > workingArea.Width)
		{
			// First the size is clamped to the working area, so a location can be found at which
			// the window fits.
			popupWindow.Width = workingArea.Width;
		}
		if (popupWindow.Height > workingArea.Height)
		{
			popupWindow.Height = workingArea.Height;
		}
		Rectangle bounds = new Rectangle(point.X, point.Y, popupWindow.Width, popupWindow.Height);
		// Compares the right and bottom edges against the working area's right and bottom.
		if (bounds.Right > workingArea.Right || bounds.Bottom > workingArea.Bottom)
		{
			object obj = AppHelpers.InvokeNonPublicMethod(popupWindow.GetType(), popupWindow, "l1ll1IIll1", null, false, null);
			if (obj != null && obj is Point fittedLocation)
			{
				p = fittedLocation;
				// Moved 1 px left of the location returned; a result that is not a Point leaves
				// the popup where it is.
				base.Location = new Point(p.X - 1, p.Y);
				if (base.HasShadow)
				{
					repositioned = true;
				}
			}
		}
		// Keeps the hosted control no wider than the window.
		if (base.HostedControl != null && base.HostedControl.Width > popupWindow.Width)
		{
			base.HostedControl.Width = popupWindow.Width;
		}
	}
}
