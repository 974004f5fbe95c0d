using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Drop-down picker button: shows a text and, when enabled, a colour swatch; a click opens a
/// popup below it whose content the subclass builds (CreatePopupContent). Used for the data
/// source tag picker of the attribute table and of the import form.
/// </summary>
internal abstract class PopupControl : Control
{
	private const int SwatchSize = 12;

	private bool showBorder = true;

	private bool showArrow = true;

	private bool showSwatch;

	private int cornerRadius;

	private Color swatchColor = Color.Transparent;

	private object displayTag;

	private NPopup popup;

	protected PopupControl()
	{
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		ApplyPalette();
	}

	/// <summary>Builds the popup's content; called on each open.</summary>
	protected abstract Control CreatePopupContent(NPopup popup);

	/// <summary>Shows the current choice (text, tag, colour); called after the choice changes.</summary>
	internal virtual void RefreshDisplay()
	{
		Invalidate();
	}

	/// <summary>Whether a border line is drawn.</summary>
	internal void SetShowBorder(bool value)
	{
		showBorder = value;
		Invalidate();
	}

	/// <summary>Whether the drop-down arrow is drawn.</summary>
	internal void SetShowArrow(bool value)
	{
		showArrow = value;
		Invalidate();
	}

	/// <summary>Whether the colour swatch is drawn before the text.</summary>
	internal void SetShowSwatch(bool value)
	{
		showSwatch = value;
		Invalidate();
	}

	/// <summary>Corner radius of the border in pixels.</summary>
	internal void SetCornerRadius(int radius)
	{
		cornerRadius = Math.Max(0, radius);
		Invalidate();
	}

	/// <summary>Gives the picker the look of an input field of a dialog: window colours and a border.</summary>
	internal void ApplyInputFieldStyle()
	{
		showBorder = true;
		BackColor = SystemColors.Window;
		ForeColor = SystemColors.WindowText;
		Invalidate();
	}

	/// <summary>Closes the popup if it is open.</summary>
	internal void ClosePopup()
	{
		if (popup != null && popup.IsDisplayed)
		{
			popup.Close();
		}
	}

	/// <summary>Forgets the shown choice (text, tag and colour).</summary>
	internal void ClearChoice()
	{
		ClosePopup();
		SetChoice(string.Empty, null);
		SetSwatchColor(Color.Transparent);
	}

	/// <summary>Sets the text shown and the object it stands for.</summary>
	internal void SetChoice(string text, object tag)
	{
		Text = text;
		displayTag = tag;
		Invalidate();
	}

	/// <summary>Sets the colour of the swatch.</summary>
	internal void SetSwatchColor(Color color)
	{
		swatchColor = color;
		Invalidate();
	}

	/// <summary>Takes the colours of the current palette.</summary>
	internal void ApplyPalette()
	{
		BackColor = NUIManager.Palette.Window;
		ForeColor = NUIManager.Palette.WindowText;
		Invalidate();
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		if (e.Button != MouseButtons.Left || !Enabled)
		{
			return;
		}
		popup?.Dispose();
		popup = new NPopup();
		Control content = CreatePopupContent(popup);
		if (content == null)
		{
			return;
		}
		popup.PlacementTarget = this;
		popup.HostedControl = content;
		popup.Size = new NSize(Math.Max(content.Width, Width), content.Height);
		popup.Display();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		Graphics graphics = e.Graphics;
		graphics.Clear(BackColor);
		Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
		int x = 4;
		if (showSwatch && displayTag != null)
		{
			Rectangle swatch = new Rectangle(x, (Height - SwatchSize) / 2, SwatchSize, SwatchSize);
			using (SolidBrush brush = new SolidBrush(swatchColor))
			{
				graphics.FillRectangle(brush, swatch);
			}
			graphics.DrawRectangle(SystemPens.ControlDark, swatch);
			x += SwatchSize + 4;
		}
		int arrowWidth = showArrow ? 14 : 0;
		Rectangle textBounds = new Rectangle(x, 0, Math.Max(0, Width - x - arrowWidth - 2), Height);
		TextRenderer.DrawText(graphics, Text, Font, textBounds, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		if (showArrow)
		{
			int cx = Width - 9;
			int cy = Height / 2;
			Point[] arrow = { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) };
			using (SolidBrush brush = new SolidBrush(ForeColor))
			{
				graphics.FillPolygon(brush, arrow);
			}
		}
		if (showBorder)
		{
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			using (GraphicsPath path = new GraphicsPath())
			{
				int d = Math.Min(cornerRadius * 2, Math.Min(bounds.Width, bounds.Height));
				if (d > 0)
				{
					path.AddArc(bounds.Left, bounds.Top, d, d, 180f, 90f);
					path.AddArc(bounds.Right - d, bounds.Top, d, d, 270f, 90f);
					path.AddArc(bounds.Right - d, bounds.Bottom - d, d, d, 0f, 90f);
					path.AddArc(bounds.Left, bounds.Bottom - d, d, d, 90f, 90f);
					path.CloseFigure();
				}
				else
				{
					path.AddRectangle(bounds);
				}
				using (Pen pen = new Pen(NUIManager.Palette.ControlBorder))
				{
					graphics.DrawPath(pen, path);
				}
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			popup?.Dispose();
			popup = null;
		}
		base.Dispose(disposing);
	}
}
