using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PCSWMM.Enums;
using PCSWMM.Print;

/// <summary>
/// An arrow of the print layout: a straight line from Start to End (page inches) with its head
/// at End, drawn in the border colour and width. Its location and size are the box spanned by
/// the two ends. TPrintObject leaves the Arrow shape to this class.
/// </summary>
public class TArrow : TPrintObject
{
	private FloatPoint start;

	private FloatPoint end;

	private StyleInfo style;

	public TArrow()
	{
	}

	public TArrow(PrintPage page) : base(page)
	{
	}

	protected override void InitializeDefaults()
	{
		base.InitializeDefaults();
		this.ShapeType = TShape.Arrow;
	}

	/// <summary>The tail of the arrow, in page inches.</summary>
	public FloatPoint Start
	{
		get
		{
			return this.start;
		}
		set
		{
			this.start = value;
			this.UpdateExtent();
		}
	}

	/// <summary>The head of the arrow, in page inches.</summary>
	public FloatPoint End
	{
		get
		{
			return this.end;
		}
		set
		{
			this.end = value;
			this.UpdateExtent();
		}
	}

	/// <summary>The style the arrow was placed with.</summary>
	public StyleInfo Style
	{
		get
		{
			return this.style;
		}
		set
		{
			this.style = value;
		}
	}

	private void UpdateExtent()
	{
		this.RealLocation = new FloatPoint(Math.Min(this.start.X, this.end.X), Math.Min(this.start.Y, this.end.Y));
		this.RealSize = new FloatSize(Math.Abs(this.end.X - this.start.X), Math.Abs(this.end.Y - this.start.Y));
	}

	public override TPrintObject CloneFor(PrintPage page, bool duplicate)
	{
		TArrow arrow = new TArrow(page);
		if (duplicate)
		{
			arrow.CopyFrom(this);
			arrow.start = this.start;
			arrow.end = this.end;
			arrow.style = this.style;
		}
		return arrow;
	}

	/// <summary>The arrow in place of a box: from the corner of the bounds at Start to the one at End.</summary>
	protected override void DrawWithBorder(Graphics graphics, RectangleF bounds, DpiScale scale, float factor, ref float width, out float height)
	{
		width = bounds.Width;
		height = bounds.Height;
		float penWidth = Math.Max(1f, this.GetBorderWidth(scale.DpiX(), factor));
		using (Pen pen = new Pen(this.Border.Color, penWidth))
		{
			pen.CustomEndCap = new AdjustableArrowCap(4f, 6f, true);
			this.DrawLine(graphics, pen, bounds);
		}
	}

	/// <summary>The selection outline of the arrow: its line, in the given pen, over the screen bounds.</summary>
	internal void DrawSelectionOutline(Graphics graphics, Pen pen)
	{
		this.DrawLine(graphics, pen, this.SelectBounds);
	}

	private void DrawLine(Graphics graphics, Pen pen, RectangleF bounds)
	{
		PointF tail = new PointF(this.start.X <= this.end.X ? bounds.Left : bounds.Right, this.start.Y <= this.end.Y ? bounds.Top : bounds.Bottom);
		PointF head = new PointF(this.start.X <= this.end.X ? bounds.Right : bounds.Left, this.start.Y <= this.end.Y ? bounds.Bottom : bounds.Top);
		SmoothingMode previous = graphics.SmoothingMode;
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		graphics.DrawLine(pen, tail, head);
		graphics.SmoothingMode = previous;
	}
}
