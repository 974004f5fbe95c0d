/*
 * Shows a message box that can render rich-text markup. The base form gets a plain copy of the
 * text with each "<br/>" turned into CRLF, while a transparent rich-text label built from the raw
 * text is placed over the base label at the same location. The base label is then resized to match
 * and hidden. Clicked hyperlinks open their URL in the background.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

internal class Form1 : FormMessage
{
	internal const string LineBreakTag = "<br/>";

	private NRichTextLabel richTextLabel;

	public Form1(string text, string caption, MessageButtons buttons, MessageBoxIcon icon)
		: base(text?.Replace("<br/>", "\r\n"), caption, buttons, icon)
	{
		richTextLabel = CreateLabel(text);
		richTextLabel.Location = MessageLabel().Location;
		((Control)MessageLabel()).Parent.Controls.Add(richTextLabel);
		((Control)richTextLabel).BringToFront();
		// AutoSize is turned off first; otherwise the label would recompute its own size and
		// ignore the size set next.
		MessageLabel().AutoSize = false;
		((Control)MessageLabel()).Size = new Size(((Control)richTextLabel).Width, ((Control)richTextLabel).Height);
		((Control)MessageLabel()).Visible = false;
	}

	internal static NRichTextLabel CreateLabel(string text)
	{
		NRichTextLabel nRichTextLabel = new NRichTextLabel();
		((Control)nRichTextLabel).TabStop = false;
		((Control)nRichTextLabel).Text = text;
		((Control)nRichTextLabel).BackColor = Color.Transparent;
		((NRenderInfo)((NDecorator)nRichTextLabel).FillInfo).Draw = false;
		((NRenderInfo)((NShadowDecorator)nRichTextLabel).ShadowInfo).Draw = false;
		((NRenderInfo)((NDecorator)nRichTextLabel).StrokeInfo).Draw = false;
		((NImageAndTextItem)nRichTextLabel.Item).ContentAlign = ContentAlignment.TopLeft;
		((NImageAndTextItem)nRichTextLabel.Item).HyperLinkClick += OpenHyperLink;
		NSize size = new NSize(0f, 0f);
		((Control)nRichTextLabel).Size = ((NBoundableElement)nRichTextLabel.Item).GetPreferredSize(size).ToSize();
		((Control)nRichTextLabel).Visible = true;
		return nRichTextLabel;
	}

	internal static void OpenHyperLink(object sender, NHyperLinkEventArgs e)
	{
		// A failure to open the link is swallowed, so a click leaves the dialog unchanged.
		try
		{
			AppHelpers.OpenFileInBackground(e.Url);
		}
		catch
		{
		}
	}
}
