/*
 * Draws a shape's arrow in one of three styles, chosen by the index of its layer's name: mode 3
 * uses the inherited arrow, mode 4 a filled circle with a head polygon and a small black triangle,
 * and mode 5 two arrowheads whose tips meet. CanDraw looks up that index and stores it in
 * renderMode, and RenderArrow branches on the stored value, so CanDraw must run first for the same
 * shape. Each drawing step sets the pen style and the brush colour on the inherited renderer
 * before it draws.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using TatukGIS.NDK;

internal class ArcRenderer : ShapeArrowRenderer
{
	/// <summary>
	/// GetInstance2 hands out this one shared instance, so every caller using it shares its
	/// renderMode.
	/// </summary>
	private static ArcRenderer instance = new ArcRenderer();

	public static ArcRenderer GetInstance2()
	{
		return ArcRenderer.instance;
	}

	public ArcRenderer()
	{
	}

	protected override bool CanDraw()
	{
		bool result;
		if (this.shape != null && this.shape.Layer != null)
		{
			// The stored index picks the branch in RenderArrow. Layers whose index is not 3, 4 or
			// 5 are not drawn here.
			this.renderMode = this.mainForm.GetLayerNameIndex(((TatukGIS.NDK.TGIS_Layer)this.shape.Layer).Name);
			if (this.renderMode == 4)
			{
				result = true;
			}
			else
			{
				if (this.renderMode == 5)
				{
					result = true;
				}
				else
				{
					result = (this.renderMode == 3);
				}
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	protected override void RenderArrow(PointF[] points)
	{
		if (this.renderMode == 4)
		{
			this.DrawCircularArrow(points);
		}
		else
		{
			if (this.renderMode == 5)
			{
				this.DrawDoubleArrow(points);
			}
			else
			{
				if (this.renderMode == 3)
				{
					base.RenderArrow(points);
				}
			}
		}
	}

	private void DrawCircularArrow(PointF[] triangle)
	{
		triangle = this.ShrinkTriangle(triangle);
		float x = (triangle[1].X + triangle[2].X) / 2f;
		float y = (triangle[1].Y + triangle[2].Y) / 2f;
		PointF baseCenter = new PointF(x, y);
		PointF tip = triangle[0];
		float num = AppHelpers.GetPointFDistance(baseCenter, tip);
		// The offset is a quarter of the height. For a height of 8, 3*8/4 - 8/2 = 2, so
		// ExtendPointF gets 6 for the tip and 10 for the base centre, and the midpoint of the two
		// becomes the circle centre.
		float offset = num * 3f / 4f - num / 2f;
		tip = FlowLineBuilder.ExtendPointF(tip, baseCenter, num - offset);
		baseCenter = FlowLineBuilder.ExtendPointF(baseCenter, tip, num + offset);
		PointF center = new PointF((tip.X + baseCenter.X) / 2f, (tip.Y + baseCenter.Y) / 2f);
		num = AppHelpers.GetPointFDistance(baseCenter, center);
		// This is the square that bounds the circle of radius num around center, rounded to whole
		// pixels for the ellipse call.
		Rectangle rect = Rectangle.Round(new RectangleF(center.X - num, center.Y - num, num * 2f, num * 2f));
		if (this.shape.Params.Line.OutlineWidth > 0)
		{
			this.renderer.CanvasPen.Style = TGIS_PenStyle.Solid;
		}
		else
		{
			this.renderer.CanvasPen.Style = TGIS_PenStyle.Clear;
		}
		this.renderer.CanvasBrush.Color = this.fillColor;
		this.renderer.CanvasPen.Color = this.outlineColor;
		this.renderer.CanvasDrawEllipse(rect.X, rect.Y, rect.Width, rect.Height);
		double x2;
		PointF[] arrowHead = this.BuildArrowHead(baseCenter, center, num, out x2);
		// The head is filled without an outline. Its outline is then drawn as three lines, tip to
		// point 1, then 1 to 2 and 2 to 3, so the edges that meet the centre stay undrawn.
		this.renderer.CanvasPen.Style = TGIS_PenStyle.Clear;
		ViewerExtensions.DrawCanvasPolygonF(this.renderer, arrowHead);
		if (this.shape.Params.Line.OutlineWidth > 0)
		{
			this.renderer.CanvasPen.Style = TGIS_PenStyle.Solid;
			ViewerExtensions.DrawCanvasLineF(this.renderer, arrowHead[1], Point.Round(tip));
			ViewerExtensions.DrawCanvasLineF(this.renderer, arrowHead[2], arrowHead[1]);
			ViewerExtensions.DrawCanvasLineF(this.renderer, arrowHead[2], arrowHead[3]);
		}
		this.renderer.CanvasPen.Style = TGIS_PenStyle.Clear;
		this.renderer.CanvasBrush.Color = TGIS_Color.Black;
		ViewerExtensions.DrawCanvasPolygonF(this.renderer, triangle);
		// The pen is still clear from the step above, so the highlight is one fill over the
		// flattened points of the circle and the head.
		if (this.shape.IsSelected)
		{
			this.renderer.CanvasBrush.Color = this.GetSelectionColor();
			GraphicsPath graphicsPath = new GraphicsPath();
			graphicsPath.AddEllipse(rect);
			graphicsPath.AddPolygon(arrowHead);
			this.renderer.CanvasDrawPolygon(ViewerExtensions.ToPointArray(graphicsPath.PathPoints));
		}
	}

	/// <summary>
	/// The result is a closed polygon that starts and ends at center. Points 3 and 2 come from
	/// method_232 applied to center and to point 1, with the same angle and radius. belowPi tells
	/// it whether that angle is under pi.
	/// </summary>
	private PointF[] BuildArrowHead(PointF basePoint, PointF center, float radius, out double angle)
	{
		float reach = 3f * radius / 2f;
		TGIS_Point pt = new TGIS_Point((double)basePoint.X, (double)basePoint.Y);
		TGIS_Point pt2 = new TGIS_Point((double)center.X, (double)center.Y);
		angle = this.mainForm.MapPanel.method_231(pt, pt2);
		bool belowPi = angle < 3.141592653589793;
		TGIS_Point ptGeo = this.mainForm.MapPanel.method_232(pt2, angle, radius, belowPi, true);
		PointF[] points = new PointF[5];
		points[points.Length - 1] = (points[0] = center);
		points[3] = new PointF((float)ptGeo.X, (float)ptGeo.Y);
		// This point lies on the line from basePoint through center, extended 1.5 times radius
		// beyond center.
		points[1] = new PointF(points[0].X + (points[0].X - basePoint.X) * reach / radius, points[0].Y + (points[0].Y - basePoint.Y) * reach / radius);
		pt = new TGIS_Point((double)points[1].X, (double)points[1].Y);
		ptGeo = this.mainForm.MapPanel.method_232(pt, angle, radius, belowPi, true);
		points[2] = new PointF((float)ptGeo.X, (float)ptGeo.Y);
		return points;
	}

	/// <summary>
	/// Moves the apex 3/8 of the height toward the base, then puts each base corner halfway between
	/// the new apex and the old corner. Example: apex (0,0) and corners (-4,8), (4,8) give height
	/// 8, apex (0,3) and corners (-2,5.5), (2,5.5).
	/// </summary>
	private PointF[] ShrinkTriangle(PointF[] triangle)
	{
		float factor = 0.5f;
		float x = (triangle[1].X + triangle[2].X) / 2f;
		float y = (triangle[1].Y + triangle[2].Y) / 2f;
		PointF baseCenter = new PointF(x, y);
		float height = AppHelpers.GetPointFDistance(triangle[0], baseCenter);
		float shift = factor * height * 3f / 4f;
		PointF[] shrunk = new PointF[3];
		shrunk[0] = new PointF(triangle[0].X - shift * (triangle[0].X - baseCenter.X) / height, triangle[0].Y - shift * (triangle[0].Y - baseCenter.Y) / height);
		shrunk[1] = new PointF(shrunk[0].X - factor * (shrunk[0].X - triangle[1].X), shrunk[0].Y - factor * (shrunk[0].Y - triangle[1].Y));
		shrunk[2] = new PointF(shrunk[0].X - factor * (shrunk[0].X - triangle[2].X), shrunk[0].Y - factor * (shrunk[0].Y - triangle[2].Y));
		return shrunk;
	}

	private void DrawDoubleArrow(PointF[] triangle)
	{
		float x = (triangle[1].X + triangle[2].X) / 2f;
		float y = (triangle[1].Y + triangle[2].Y) / 2f;
		PointF baseCenter = new PointF(x, y);
		// This overwrites the caller's array. The apex moves to the rounded midpoint of the apex
		// and the base centre.
		triangle[0] = (PointF)Point.Round(new PointF((triangle[0].X + baseCenter.X) / 2f, (triangle[0].Y + baseCenter.Y) / 2f));
		this.mainForm.MapPanel.method_12().HeadStyle = MapControl.ArrowStyle.Filled;
		base.RenderArrow(triangle);
		PointF[] mirrored = new PointF[3];
		mirrored[0] = triangle[0];
		// Reflecting each base corner through the apex gives a head pointing the other way. For
		// apex (0,4), the corner (-4,8) becomes (4,0).
		mirrored[1] = new PointF(mirrored[0].X * 2f - triangle[1].X, mirrored[0].Y * 2f - triangle[1].Y);
		mirrored[2] = new PointF(mirrored[0].X * 2f - triangle[2].X, mirrored[0].Y * 2f - triangle[2].Y);
		base.RenderArrow(mirrored);
	}
}
