using Nevron.GraphicsCore;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// Shows a ColorRamp2 as a horizontal gradient bar. A click raises the ramp-click handlers; with
/// SetShowPosition, a marker follows the mouse along the bar. Also holds the shared colour picker.
/// </summary>
internal class ColorRamp : Control
{
	internal delegate void RampClickDelegate(object sender, EventArgs e);

	internal delegate void RampChangedDelegate(object sender, EventArgs e);

	private ColorRamp2 colorRamp = new ColorRamp2();

	private RampClickDelegate rampClick;

	private RampChangedDelegate rampChanged;

	private bool showPosition;

	private bool editable;

	/// <summary>Marker moved under the mouse position when SetShowPosition(true) is set.</summary>
	internal Control PositionMarker;

	public ColorRamp()
	{
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		Size = new Size(150, 21);
	}

	/// <summary>
	/// Asks for a colour with the standard colour dialog. Returns false when cancelled. The offset
	/// is not used by the dialog.
	/// </summary>
	internal static bool PickColor(Control owner, Color color, NPoint offset, out Color result)
	{
		result = color;
		using (ColorDialog dialog = new ColorDialog())
		{
			dialog.Color = color;
			dialog.FullOpen = true;
			if (dialog.ShowDialog(owner != null ? owner.FindForm() : null) != DialogResult.OK)
			{
				return false;
			}
			result = dialog.Color;
			return true;
		}
	}

	/// <summary>Paints the ramp into the rectangle, left to right (or bottom to top when vertical).</summary>
	internal static void PaintRamp(Graphics graphics, ColorRamp2 ramp, Rectangle rectangle, int border, bool vertical)
	{
		if (ramp == null || rectangle.Width <= 0 || rectangle.Height <= 0)
		{
			return;
		}
		Rectangle inner = Rectangle.Inflate(rectangle, -border, -border);
		int length = vertical ? inner.Height : inner.Width;
		if (length <= 0)
		{
			return;
		}
		Color[] colors = ramp.GetColors(length);
		for (int i = 0; i < length; i++)
		{
			using (Pen pen = new Pen(colors[i]))
			{
				if (vertical)
				{
					int y = inner.Bottom - 1 - i;
					graphics.DrawLine(pen, inner.Left, y, inner.Right - 1, y);
				}
				else
				{
					int x = inner.Left + i;
					graphics.DrawLine(pen, x, inner.Top, x, inner.Bottom - 1);
				}
			}
		}
		if (border > 0)
		{
			graphics.DrawRectangle(SystemPens.ControlDark, rectangle.X, rectangle.Y, rectangle.Width - 1, rectangle.Height - 1);
		}
	}

	internal ColorRamp2 GetColorRamp()
	{
		return colorRamp;
	}

	internal void SetColorRamp(ColorRamp2 ramp)
	{
		colorRamp = ramp ?? new ColorRamp2();
		Invalidate();
		rampChanged?.Invoke(this, EventArgs.Empty);
	}

	internal void SetRampClickHandler(RampClickDelegate handler)
	{
		rampClick = handler;
	}

	internal void AddRampClickHandler(RampClickDelegate handler)
	{
		rampClick = (RampClickDelegate)Delegate.Combine(rampClick, handler);
	}

	internal void SetRampChangedHandler(RampChangedDelegate handler)
	{
		rampChanged = handler;
	}

	/// <summary>When editable, a click picks a new colour for the nearest stop.</summary>
	internal void SetEditable(bool value)
	{
		editable = value;
	}

	internal Rectangle GetRampBounds()
	{
		return Bounds;
	}

	internal void PositionArrowButton(Control button, int right) => AlignArrowButton(button, right);

	internal void SetShowPosition(bool value)
	{
		showPosition = value;
	}

	/// <summary>Places the arrow button at the right end of the ramp and stretches the ramp up to it.</summary>
	internal void AlignArrowButton(Control button, int right)
	{
		button.Location = new Point(right - button.Width, Top + (Height - button.Height) / 2);
		Width = Math.Max(1, button.Left - Left + 1);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		if (Enabled)
		{
			PaintRamp(e.Graphics, colorRamp, ClientRectangle, 1, false);
		}
		else
		{
			e.Graphics.FillRectangle(SystemBrushes.Control, ClientRectangle);
			e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
		}
	}

	protected override void OnEnabledChanged(EventArgs e)
	{
		base.OnEnabledChanged(e);
		Invalidate();
	}

	protected override void OnMouseClick(MouseEventArgs e)
	{
		base.OnMouseClick(e);
		if (!Enabled)
		{
			return;
		}
		if (editable && colorRamp.Stops.Count > 0 && Width > 2)
		{
			float position = 100f * (e.X - 1) / (Width - 2);
			ColorStop nearest = colorRamp.Stops[0];
			foreach (ColorStop stop in colorRamp.Stops)
			{
				if (Math.Abs(stop.position - position) < Math.Abs(nearest.position - position))
				{
					nearest = stop;
				}
			}
			Color color;
			if (PickColor(this, nearest.color, new NPoint(0, 0), out color) && color != nearest.color)
			{
				nearest.color = color;
				Invalidate();
				rampChanged?.Invoke(this, EventArgs.Empty);
			}
			return;
		}
		rampClick?.Invoke(this, e);
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		if (showPosition && PositionMarker != null && Enabled)
		{
			Point point = PositionMarker.Parent.PointToClient(PointToScreen(new Point(e.X, Height)));
			PositionMarker.Location = new Point(point.X - PositionMarker.Width / 2, point.Y);
			PositionMarker.Visible = true;
		}
	}
}
