using System;
using System.Windows.Forms;

/// <summary>
/// The web browser of the start page, the help and the point-of-interest panels and the script
/// containers. Script errors of the shown pages are not reported in dialogs. When the browser's
/// window is created anew (the page it held is gone), the handlers given to AddResetHandler are told, so
/// the owner can drop what belonged to the old page.
/// </summary>
public class BrowserControl : WebBrowser
{
	private ItemEventHandler resetHandlers;

	private bool handleCreatedBefore;

	public BrowserControl()
	{
		ScriptErrorsSuppressed = true;
	}

	/// <summary>Adds a handler of the browser reset.</summary>
	internal void AddResetHandler(ItemEventHandler handler)
	{
		resetHandlers += handler;
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		if (handleCreatedBefore)
		{
			resetHandlers?.Invoke(this, new BrowserResetEventArgs());
		}
		handleCreatedBefore = true;
	}
}

/// <summary>Event data of a browser reset (BrowserControl.AddResetHandler).</summary>
public class BrowserResetEventArgs : EventArgs
{
}
