using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The link beside the project label (and its routing badge) of the status panel; it takes the
/// panel to the report's summary.
/// </summary>
internal class Class763
{
	private readonly StatusDetail owner;

	private LinkLabel link;

	internal Class763(StatusDetail owner)
	{
		this.owner = owner;
	}

	/// <summary>Creates the link on the panel's toolbar strip.</summary>
	internal void CreateLink(Control parent)
	{
		link = new LinkLabel();
		link.AutoSize = true;
		link.BackColor = Color.Transparent;
		link.LinkBehavior = LinkBehavior.HoverUnderline;
		link.LinkClicked += link_LinkClicked;
		parent.Controls.Add(link);
	}

	/// <summary>Sets the text in the current language.</summary>
	internal void UpdateText()
	{
		if (link != null)
		{
			link.Text = Localizer2.GetLocalizedString("9040");
		}
	}

	/// <summary>Places the link at the given point of the toolbar strip.</summary>
	internal void PlaceAt(int x, int y)
	{
		if (link != null)
		{
			link.Location = new Point(x, y);
			link.BringToFront();
		}
	}

	private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		try
		{
			owner.SelectSummary();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
}
