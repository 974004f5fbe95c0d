using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// Panel painted as a filled rectangle with rounded corners and a border line (the frames of the
/// point-of-interest panel). The border is drawn for a BorderStyle other than None when its width
/// is above zero.
/// </summary>
public class BorderedPanel : Panel
{
	private Color fillColor = SystemColors.Control;

	private Color borderColor = SystemColors.ControlDark;

	private BorderStyle borderLine = BorderStyle.None;

	private int borderWidth = 1;

	private int cornerRadius;

	public BorderedPanel()
	{
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
	}

	/// <summary>Fill colour inside the border.</summary>
	public void SetFillColor(Color color)
	{
		fillColor = color;
		Invalidate();
	}

	/// <summary>Kind of border line; None draws no border.</summary>
	public void SetBorderLine(BorderStyle style)
	{
		borderLine = style;
		Invalidate();
	}

	/// <summary>Colour of the border line.</summary>
	public void SetBorderColor(Color color)
	{
		borderColor = color;
		Invalidate();
	}

	/// <summary>Width of the border line in pixels; 0 draws none.</summary>
	public void SetBorderWidth(int width)
	{
		borderWidth = Math.Max(0, width);
		Invalidate();
	}

	/// <summary>Radius of the rounded corners in pixels; 0 gives square corners.</summary>
	public void SetCornerRadius(int radius)
	{
		cornerRadius = Math.Max(0, radius);
		Invalidate();
	}

	protected override void OnPaintBackground(PaintEventArgs e)
	{
		Color outside = Parent != null ? Parent.BackColor : BackColor;
		e.Graphics.Clear(outside);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		Graphics graphics = e.Graphics;
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
		using (GraphicsPath path = RoundedRectangle(bounds, cornerRadius))
		{
			using (SolidBrush brush = new SolidBrush(fillColor))
			{
				graphics.FillPath(brush, path);
			}
			if (borderLine != BorderStyle.None && borderWidth > 0)
			{
				using (Pen pen = new Pen(borderColor, borderWidth))
				{
					graphics.DrawPath(pen, path);
				}
			}
		}
		base.OnPaint(e);
	}

	private static GraphicsPath RoundedRectangle(Rectangle bounds, int radius)
	{
		GraphicsPath path = new GraphicsPath();
		int diameter = Math.Min(radius * 2, Math.Min(bounds.Width, bounds.Height));
		if (diameter <= 0)
		{
			path.AddRectangle(bounds);
			return path;
		}
		path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180f, 90f);
		path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270f, 90f);
		path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0f, 90f);
		path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90f, 90f);
		path.CloseFigure();
		return path;
	}
}
