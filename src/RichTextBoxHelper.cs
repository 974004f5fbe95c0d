using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Inner margins of a rich text box: the text is laid out in the client area less the margins
/// (the control's formatting rectangle), set again whenever the box is resized.
/// </summary>
internal static class RichTextBoxHelper
{
	private const int EmSetRect = 0xB3;

	[StructLayout(LayoutKind.Sequential)]
	private struct Rect
	{
		public int Left;

		public int Top;

		public int Right;

		public int Bottom;
	}

	[DllImport("user32.dll", EntryPoint = "SendMessage")]
	private static extern IntPtr SendMessageRect(IntPtr hWnd, int msg, IntPtr wParam, ref Rect lParam);

	internal static void SetInnerMargins(RichTextBox textBox, int left, int top, int right, int bottom)
	{
		EventHandler apply = (sender, e) => ApplyMargins(textBox, left, top, right, bottom);
		textBox.HandleCreated += apply;
		textBox.Resize += apply;
		if (textBox.IsHandleCreated)
		{
			ApplyMargins(textBox, left, top, right, bottom);
		}
	}

	private static void ApplyMargins(RichTextBox textBox, int left, int top, int right, int bottom)
	{
		if (!textBox.IsHandleCreated)
		{
			return;
		}
		Rect rect = new Rect
		{
			Left = left,
			Top = top,
			Right = Math.Max(left, textBox.ClientSize.Width - right),
			Bottom = Math.Max(top, textBox.ClientSize.Height - bottom)
		};
		try
		{
			SendMessageRect(textBox.Handle, EmSetRect, IntPtr.Zero, ref rect);
		}
		catch (EntryPointNotFoundException)
		{
		}
		catch (DllNotFoundException)
		{
		}
	}
}
