/*
 * Context menu that puts a ContextMenuWindow in place of its base window and flags isRecentlyShown
 * from showing until about 100 ms after closing. OnShowing sets the flag, a command click clears
 * it at once, and closing starts the timer whose first tick clears it and stops itself. Show
 * records the screen point on the window so the window can reposition on that screen.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public class TimedContextMenu : NContextMenu
{
	private ContextMenuWindow menuWindow;

	private Timer playTimer;

	public bool isRecentlyShown;

	public TimedContextMenu()
	{
		playTimer = new Timer();
		playTimer.Interval = 100;
		playTimer.Enabled = false;
		base.MenuOptions.Shadow = false;
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			base.MenuOptions.Font = Localizer2.GetUiFont();
		}
		playTimer.Tick += playTimer_Tick;
		menuWindow = new ContextMenuWindow();
		menuWindow.CommandClick += OnCommandClick;
		menuWindow.Closed += OnMenuClosed;
		// Swaps the window into the base menu's private field, so the base shows this window,
		// whose click and close events are wired above.
		AppHelpers.SetPrivateFieldValue(this, "l1l11I1Il", typeof(NContextMenu), menuWindow);
		base.MenuWindow.MenuOptions.FitInWorkingArea = true;
		if (AppHelpers.ScalingEnabled)
		{
			base.MenuWindow.MenuOptions.CommandSize = AppHelpers.ScaleSize(base.MenuWindow.MenuOptions.CommandSize);
			base.MenuWindow.MenuOptions.ImageSize = AppHelpers.ScaleSize(base.MenuWindow.MenuOptions.ImageSize);
		}
	}

	public override void Show(Point screenLocation)
	{
		try
		{
			// Set before base.Show so the window's screen fit uses this point; any exception from
			// showing is swallowed.
			menuWindow.anchorPoint = screenLocation;
			base.Show(screenLocation);
		}
		catch
		{
		}
	}

	private void playTimer_Tick(object sender, EventArgs e)
	{
		playTimer.Enabled = false;
		isRecentlyShown = false;
	}

	protected override void OnShowing(CancelEventArgs cancelEventArgs)
	{
		base.OnShowing(cancelEventArgs);
		isRecentlyShown = true;
	}

	protected override void OnCommandClick(object sender, CommandEventArgs e)
	{
		base.OnCommandClick(sender, e);
		isRecentlyShown = false;
	}

	protected override void OnMenuClosed(object sender, EventArgs e)
	{
		base.OnMenuClosed(sender, e);
		playTimer.Enabled = true;
	}

	internal int ComputeHeight()
	{
		int result = 0;
		// Prefers the window's fitted height; otherwise estimates per command, so 5 commands 20
		// high give (20 + 1) * 5 = 105.
		if (menuWindow != null)
		{
			result = menuWindow.GetPreferredHeight();
		}
		else if (base.Commands.Count > 0)
		{
			result = (base.Commands[0].VisualState.Bounds.Height + 1) * base.Commands.Count;
		}
		return result;
	}
}
