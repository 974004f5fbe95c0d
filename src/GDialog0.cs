/*
 * Task dialog that adds a Help button when a positive help topic is set and shows its form on top
 * with the client height cut by the frame and caption. ShowCore gets the form from a non-public
 * base method, shows it through another, reads the result from a private field and disposes the
 * form; with no form it falls back to the base show.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;

public class GDialog0 : NTaskDialog
{
	/// <summary>
	/// -1 means no topic; any value of 0 or less gives no Help button.
	/// </summary>
	private int helpTopic = -1;

	public GDialog0()
	{
	}

	public int GetHelpTopic()
	{
		return helpTopic;
	}

	public void SetHelpTopic(int value)
	{
		helpTopic = value;
	}

	protected override int ShowCore(IWin32Window owner, NRectangle bounds)
	{
		Type type = typeof(NTaskDialog);
		Form form = (Form)AppHelpers.InvokeNonPublicMethod(type, this, "l1ll1II1I1", new object[2] { owner, bounds }, false, null);
		if (form == null)
		{
			return base.ShowCore(owner, bounds);
		}
		if (GetHelpTopic() > 0)
		{
			form.HelpButton = true;
			form.HelpButtonClicked += Unused;
		}
		Size fixedFrameBorderSize = SystemInformation.FixedFrameBorderSize;
		// Example: border 3 and caption 23 give 29, so a form 200 high gets a client height of
		// 171.
		int height = 2 * fixedFrameBorderSize.Height + SystemInformation.CaptionHeight;
		int height2 = form.Height - height;
		type = form.GetType();
		form.TopMost = true;
		form.ClientSize = new Size(form.ClientSize.Width, height2);
		AppHelpers.InvokeNonPublicMethod(type, form, "l1l11IIIl1", new object[1] { owner }, false, null);
		int result = (int)AppHelpers.GetPrivateFieldValue(form, "lIllII1II", type);
		form.Dispose();
		form = null;
		return result;
	}

	private void Unused(object sender, CancelEventArgs e)
	{
		// With a topic the Help click opens its page in the background; otherwise the click is
		// cancelled.
		if (GetHelpTopic() > 0)
		{
			AppHelpers.OpenFileInBackground("https://www.hydrosoft.example/help.aspx?index=" + GetHelpTopic() + Help.GetHashParameter());
		}
		else
		{
			e.Cancel = true;
		}
	}
}
