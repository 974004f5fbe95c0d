using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// The badge beside the project label of the status panel (the routing method note): a short
/// text on a rounded, filled background that sizes itself to the text.
/// </summary>
internal class Legend : Control
{
	private const int Padding2 = 4;

	internal Legend()
	{
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
		base.BackColor = Color.Transparent;
		fillColor = SystemColors.Info;
	}

	private Color fillColor;

	/// <summary>Sets the fill colour of the badge.</summary>
	internal void SetFillColor(Color color)
	{
		fillColor = color;
		Invalidate();
	}

	/// <summary>Sets the colour of the text.</summary>
	internal void SetTextColor(Color color)
	{
		ForeColor = color;
		Invalidate();
	}

	/// <summary>Sets the text and sizes the badge to it.</summary>
	internal void SetBadgeText(string text)
	{
		Text = text;
		Size textSize = TextRenderer.MeasureText(text ?? string.Empty, Font);
		Size = new Size(textSize.Width + 2 * Padding2, textSize.Height + Padding2);
		Invalidate();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
		int radius = System.Math.Min(bounds.Height, 8);
		e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
		using (GraphicsPath path = new GraphicsPath())
		{
			path.AddArc(bounds.X, bounds.Y, radius, radius, 180, 90);
			path.AddArc(bounds.Right - radius, bounds.Y, radius, radius, 270, 90);
			path.AddArc(bounds.Right - radius, bounds.Bottom - radius, radius, radius, 0, 90);
			path.AddArc(bounds.X, bounds.Bottom - radius, radius, radius, 90, 90);
			path.CloseFigure();
			using (SolidBrush brush = new SolidBrush(fillColor))
			{
				e.Graphics.FillPath(brush, path);
			}
		}
		TextRenderer.DrawText(e.Graphics, Text, Font, bounds, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
	}
}
