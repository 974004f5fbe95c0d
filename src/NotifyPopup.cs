/*
 * A notification popup that fills in a title, a message and an image, keeps itself on the screen
 * when shown, and disposes itself when closed. ShowNotification only sets properties; the popup
 * still has to be displayed separately.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal class NotifyPopup : NPopupNotify
{
	internal NotifyPopup()
	{
	}

	protected override void OnDisplayed(EventArgs e)
	{
		base.OnDisplayed(e);
		KeepOnScreen(this, e);
	}

	private void KeepOnScreen(object sender, EventArgs e)
	{
		// The window is read from a non-public field; if that field is not a Control, nothing is
		// moved.
		if (sender is NPopupNotify nPopupNotify && AppHelpers.GetPrivateFieldValue(nPopupNotify, "l1111llI1", typeof(NPopupNotify)) is Control control)
		{
			Screen screen = Screen.FromControl(control);
			if (!screen.WorkingArea.Contains(control.Bounds))
			{
				// If the window goes past the working area, it moves to the bottom-right corner,
				// inset 1 px. Example: 1920x1040 area, 300x100 window gives (1619, 939).
				control.Location = new Point(screen.WorkingArea.Right - control.Width - 1, screen.WorkingArea.Bottom - control.Height - 1);
			}
		}
	}

	protected override void OnClosed(EventArgs e)
	{
		base.OnClosed(e);
		DisposeOnClose(this, e);
	}

	private void DisposeOnClose(object sender, EventArgs e)
	{
		try
		{
			((Component)sender).Dispose();
		}
		catch (Exception value)
		{
			// A failure here is only written to the console.
			Console.Write(value);
		}
	}

	internal void ShowNotification(string title, string message, Font font, Image image)
	{
		base.OptionsButton = false;
		base.Font = font;
		base.PredefinedStyle = PredefinedPopupStyle.Custom;
		base.Caption.Content.ClipText = true;
		// The title is wrapped in bold navy markup, followed by a line break.
		base.Caption.Content.Text = $"<b><font color='Navy'>{title}</font></b><br/>";
		ApplyContentLayout();
		base.Content.Text = message;
		base.Content.Image = image;
		base.AutoHide = true;
		// The popup hides on its own after 6000 with no animation, and copies the global palette.
		base.VisibleSpan = 6000;
		base.Opacity = 255;
		base.Animation = PopupAnimation.None;
		base.Palette.Copy(NUIManager.Palette);
	}

	private void ApplyContentLayout()
	{
		base.Content.ContentAlign = ContentAlignment.TopLeft;
		base.Content.ImageSize = new Nevron.GraphicsCore.NSize(32, 32);
		base.Content.TextMargins = new Nevron.UI.NPadding(5, 0, 0, 0);
		((Nevron.UI.NUIElement)base.Content).Padding = new Nevron.UI.NPadding(5, 10, 5, 5);
		base.Content.TreatAsOneEntity = false;
		base.Content.ImageAlign = ContentAlignment.TopLeft;
		base.Content.TextAlign = ContentAlignment.TopLeft;
	}
}
