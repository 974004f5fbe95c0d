/*
 * A rich text box that can stop painting while it is being changed, and can remember and restore
 * the first visible character. BeginSuppress and EndSuppress are meant to be called in pairs.
 * EndSuppress invalidates the control, so anything skipped in between is painted.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

internal class SuppressibleRichTextBox : NRichTextBox
{
	private bool suppressPaint;

	private int topCharIndex;

	public SuppressibleRichTextBox()
	{
		suppressPaint = false;
	}

	protected override void WndProc(ref Message m)
	{
		switch (m.Msg)
		{
		case 133:
		case 15:
			if (suppressPaint)
			{
				// While suppressed, messages 133 and 15 are answered with a zero result and never
				// reach the base.
				m.Result = IntPtr.Zero;
			}
			else
			{
				base.WndProc(ref m);
			}
			break;
		default:
			base.WndProc(ref m);
			break;
		}
	}

	internal void BeginSuppress()
	{
		suppressPaint = true;
	}

	internal void EndSuppress()
	{
		suppressPaint = false;
		Invalidate();
	}

	internal void SaveTopCharIndex()
	{
		// Index of the character at the top-left of the client area.
		topCharIndex = GetCharIndexFromPosition(new Point(0, 0));
	}

	internal void RestoreTopCharIndex()
	{
		// Moves the selection start to that character and scrolls it into view.
		base.SelectionStart = topCharIndex;
		ScrollToCaret();
	}
}
