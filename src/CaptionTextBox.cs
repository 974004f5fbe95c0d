/*
 * Shows a gray placeholder caption while the text box is blank, can remove note tokens from pasted
 * clipboard text, and selects all text on a triple click. WndProc does most of the work: message
 * 770 is routed through StripNoteTokens when the paste filter is on, and message 15 is handed to
 * the base before DrawCaption paints over it. The click counter and the 500 ms timer work as a
 * pair: each mouse-up restarts the timer, and a tick clears the count.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

public class CaptionTextBox : NTextBox
{
	/// <summary>
	/// Mouse-ups counted since the timer last expired; it is reset to 0 on a triple click or on a
	/// timer tick.
	/// </summary>
	private int clickCount;

	private System.Windows.Forms.Timer playTimer;

	private string caption;

	private bool pasteFilterEnabled;

	public string Caption
	{
		get
		{
			return caption;
		}
		set
		{
			caption = value;
			// Repaints at once, so the new caption shows through DrawCaption.
			base.Refresh();
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool GetPasteFilterEnabled()
	{
		return pasteFilterEnabled;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetPasteFilterEnabled(bool value)
	{
		pasteFilterEnabled = value;
	}

	public CaptionTextBox()
	{
		base.AutoSize = false;
		playTimer = new System.Windows.Forms.Timer();
		playTimer.Interval = 500;
		playTimer.Tick += playTimer_Tick;
	}

	protected override void WndProc(ref Message m)
	{
		// Any exception raised while handling a message is caught and dropped, so it does not
		// leave the window procedure.
		try
		{
			switch (m.Msg)
			{
			case 770:
				if (pasteFilterEnabled && AppHelpers.ClipboardHasText())
				{
					string text = Clipboard.GetText();
					string filtered = StripNoteTokens(text);
					// The filtered text replaces the selection only when something was actually
					// removed; otherwise the paste goes to the base unchanged.
					if (filtered != null && filtered.Length < text.Length)
					{
						base.SelectedText = filtered;
					}
					else
					{
						base.WndProc(ref m);
					}
				}
				else
				{
					base.WndProc(ref m);
				}
				break;
			case 131:
				base.WndProc(ref m);
				AppHelpers.ApplyScaledItemHeight(this);
				break;
			case 15:
				base.WndProc(ref m);
				DrawCaption();
				break;
			default:
				base.WndProc(ref m);
				break;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Removes every "{...}" segment that TNotes.TryParseHeader accepts, plus one space right after
	/// it, and returns the text unchanged if nothing matched; null gives an empty string. Example:
	/// "{H} abc" with "H" accepted appends "", skips the brace and the space, and returns "abc".
	/// </summary>
	internal static string StripNoteTokens(string text)
	{
		string result = text;
		bool stripped = false;
		StringBuilder stringBuilder = new StringBuilder();
		if (text == null)
		{
			return string.Empty;
		}
		int searchStart = 0;
		int openIndex;
		for (openIndex = text.IndexOf('{', 0); openIndex >= searchStart; openIndex = text.IndexOf('{', searchStart))
		{
			int closeIndex = text.IndexOf('}', openIndex);
			// Stops all scanning when there is no closing brace or the braces are empty ("{}"), so
			// any later tokens are kept.
			if (closeIndex <= openIndex + 1)
			{
				break;
			}
			string segment = text.Substring(openIndex + 1, closeIndex - openIndex - 1);
			if (TNotes.TryParseHeader(segment, out _))
			{
				// The text before the token is kept, and the text is then cut to what follows the
				// token, so the search starts again at 0.
				segment = text.Substring(0, openIndex);
				stringBuilder.Append(segment);
				stripped = true;
				closeIndex++;
				if (closeIndex < text.Length && text[closeIndex] == ' ')
				{
					closeIndex++;
				}
				text = text.Substring(closeIndex);
				searchStart = 0;
			}
			else
			{
				// A segment that is not accepted stays in the text, and the search moves on past
				// it.
				searchStart = closeIndex;
			}
		}
		if (stripped)
		{
			stringBuilder.Append(text);
			result = stringBuilder.ToString();
		}
		return result;
	}

	private void DrawCaption()
	{
		// The caption is drawn only when the text is blank and the caption is not, in the
		// palette's text color turned gray.
		if (string.IsNullOrWhiteSpace(base.Text) && !string.IsNullOrWhiteSpace(Caption))
		{
			SolidBrush brush = new SolidBrush(NColorHelper.ToGrayScale(NUIManager.Palette.ControlText));
			Graphics.FromHwnd(base.Handle).DrawString(Caption, Font, brush, ClientRectangle);
		}
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		// Forces a repaint so the caption is drawn again after the press.
		if (string.IsNullOrWhiteSpace(base.Text) && !string.IsNullOrWhiteSpace(Caption))
		{
			base.Refresh();
		}
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		playTimer.Stop();
		clickCount++;
		// Three mouse-ups, each within 500 ms of the one before, select all. The count then goes
		// back to 0, and the timer is restarted for the next sequence.
		if (clickCount == 3)
		{
			SelectAll();
			clickCount = 0;
		}
		if (clickCount < 3)
		{
			playTimer.Start();
		}
	}

	private void playTimer_Tick(object sender, EventArgs e)
	{
		playTimer.Stop();
		clickCount = 0;
	}
}
