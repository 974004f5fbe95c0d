/*
 * Draws a callout's pointer as a line to the anchor point, optionally ending in a filled arrowhead
 * and optionally bent through a vertical leader. Setting ArrowType switches the shape to the
 * CalloutA type, and only that type uses the arrow drawing and rounded-path logic here; other
 * types defer to the base class. ApplyStyle copies the leader flag and arrow type from a style.
 */
using PCSWMM.Enums;
using PCSWMM.Print;
using System.Drawing;
using System.Drawing.Drawing2D;

internal class CalloutArrowShape : CalloutShape
{
	public ArrowType ArrowType
	{
		get
		{
			return this.arrowType;
		}
		// Any assignment forces the CalloutA shape type, because DrawPointer only draws arrows for
		// that type; the page image is invalidated only when the shape is on a canvas.
		set
		{
			this.arrowType = value;
			if (this.ShapeType != TShape.CalloutA)
			{
				this.ShapeType = TShape.CalloutA;
			}
			if (this.Canvas != null)
			{
				this.Canvas.InvalidatePageImage();
			}
		}
	}

	public bool ShowLeader
	{
		get
		{
			return this.showLeader;
		}
		set
		{
			this.showLeader = value;
		}
	}

	/// <summary>
	/// Under the component-model ShouldSerialize convention, returning false means ArrowType is
	/// never treated as changed for designer serialization.
	/// </summary>
	public bool ShouldSerializeArrowType()
	{
		return false;
	}

	public CalloutArrowShape()
	{
	}

	public CalloutArrowShape(PrintPage page) : base(page)
	{ }

	protected override void InitializeDefaults()
	{
		base.InitializeDefaults();
		this.arrowType = ArrowType.Equilateral;
		this.ShapeType = TShape.CalloutA;
	}

	public override CalloutShape CreateCallout(PrintPage page)
	{
		return new CalloutArrowShape(page);
	}

	/// <summary>
	/// CalloutA shapes build their outline with base.CreateRoundedPath directly, bypassing the base
	/// class's own TryGetRoundedPath choice.
	/// </summary>
	protected override bool TryGetRoundedPath(DpiScale scale, RectangleF bounds, float radius, out GraphicsPath path)
	{
		if (this.ShapeType == TShape.CalloutA)
		{
			return base.CreateRoundedPath(scale, bounds, radius, out path);
		}
		return base.TryGetRoundedPath(scale, bounds, radius, out path);
	}

	public override void ApplyStyle(StyleInfo style)
	{
		base.ApplyStyle(style);
		this.ShowLeader = style.verticalLeader;
		this.ArrowType = style.arrowType;
	}

	public override void DrawPointer(DpiScale scale, Graphics graphics, RectangleF bounds, float radius)
	{
		if (this.ShapeType != TShape.CalloutA)
		{
			base.DrawPointer(scale, graphics, bounds, radius);
			return;
		}
		float arrowSize, lineWidth;
		// Nothing is drawn when no pointer size can be found for these bounds.
		if (!this.TryGetPointerSize(scale, bounds, radius, out arrowSize, out lineWidth))
		{
			return;
		}
		Pen pen = this.CreateBorderPen();
		pen.Width = lineWidth;
		PointF anchor = this.anchorScreen;
		PointF start;
		// ResolveAnchorSide picks the side the pointer leaves from and fills start; the side is
		// kept in anchorSide.
		this.anchorSide = this.ResolveAnchorSide(bounds, anchor, out start);
		if (this.ShowLeader)
		{
			// With a leader, the pointer bends at a point straight above or below the anchor, 2
			// arrow sizes away without a head or 3 with one, so the last segment is vertical.
			// Example: anchor Y 100, arrowSize 4, head drawn gives an offset of 12.
			float leaderY;
			if (this.arrowType == ArrowType.None)
			{
				leaderY = arrowSize * 2f;
			}
			else
			{
				leaderY = arrowSize * 3f;
			}
			if (start.Y > anchor.Y)
			{
				leaderY = anchor.Y + leaderY;
			}
			else
			{
				leaderY = anchor.Y - leaderY;
				// If the bend would fall less than one arrow size below start (e.g. leaderY 88
				// against start Y 90 and arrowSize 4, since 88 < 94), start moves to the middle of
				// the left or right edge when the anchor lies outside the box on that side.
				if (leaderY < start.Y + arrowSize)
				{
					if (anchor.X < bounds.X)
					{
						this.anchorSide = CalloutShape.AnchorSide.LeftSide1;
						start = new PointF(bounds.X, (bounds.Top + bounds.Bottom) / 2f);
					}
					else if (anchor.X > bounds.Right)
					{
						this.anchorSide = CalloutShape.AnchorSide.RightSide1;
						start = new PointF(bounds.Right, (bounds.Top + bounds.Bottom) / 2f);
					}
				}
			}
			PointF leaderEnd = new PointF(anchor.X, leaderY);
			graphics.DrawLine(pen, start, leaderEnd);
			// The final segment, and so the arrowhead's direction, runs from the bend to the
			// anchor.
			start = leaderEnd;
		}
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		graphics.DrawLine(pen, start.X, start.Y, anchor.X, anchor.Y);
		// Equilateral and Barbed heads differ only in ComputeArrowPoints' last flag;
		// ArrowType.None draws the line alone.
		if (this.ArrowType == ArrowType.Equilateral)
		{
			PointF[] points = ShapeArrowRenderer.ComputeArrowPoints(start, anchor, arrowSize, this.GetPointerAngle(), false, false);
			graphics.FillPolygon(pen.Brush, points);
			return;
		}
		if (this.ArrowType == ArrowType.Barbed)
		{
			PointF[] barbedPoints = ShapeArrowRenderer.ComputeArrowPoints(start, anchor, arrowSize, this.GetPointerAngle(), false, true);
			graphics.FillPolygon(pen.Brush, barbedPoints);
		}
	}

	private bool showLeader;

	private ArrowType arrowType;
}
