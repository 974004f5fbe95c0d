using System.Drawing;
using System.Drawing.Drawing2D;
using TatukGIS.NDK;

/// <summary>
/// Draws flow-direction arrows whose shape depends on the render mode looked up by layer name: 4 is
/// a circle with an arrowhead, 5 is a double arrow, 3 is the base arrow.
/// </summary>
internal class ArcRenderer : ShapeArrowRenderer
{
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
			// The mode is cached here so RenderArrow can reuse it, which means CanDraw must run
			// before RenderArrow for each shape.
			this.renderMode = this.mainForm.method_498(((TatukGIS.NDK.TGIS_Layer)this.shape.Layer).Name);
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

	protected override void RenderArrow(PointF[] pointF_1)
	{
		if (this.renderMode == 4)
		{
			this.DrawCircularArrow(pointF_1);
		}
		else
		{
			if (this.renderMode == 5)
			{
				this.DrawDoubleArrow(pointF_1);
			}
			else
			{
				if (this.renderMode == 3)
				{
					base.RenderArrow(pointF_1);
				}
			}
		}
	}

	private void DrawCircularArrow(PointF[] pointF_1)
	{
		// The triangle is halved first and then drawn in black over the circle, so it has to fit
		// inside it.
		pointF_1 = this.ShrinkTriangle(pointF_1);
		float x = (pointF_1[1].X + pointF_1[2].X) / 2f;
		float y = (pointF_1[1].Y + pointF_1[2].Y) / 2f;
		PointF pointF = new PointF(x, y);
		PointF pointF2 = pointF_1[0];
		float num = AppHelpers.GetPointFDistance(pointF, pointF2);
		// This works out to a quarter of the tip-to-base distance: for a distance of 8 it gives 6
		// - 4 = 2.
		float num2 = num * 3f / 4f - num / 2f;
		// Both ends are pushed outward, so the segment grows from length d to 1.5d and its
		// midpoint becomes the circle's centre.
		pointF2 = FlowLineBuilder.ExtendPointF(pointF2, pointF, num - num2);
		pointF = FlowLineBuilder.ExtendPointF(pointF, pointF2, num + num2);
		PointF pointF3 = new PointF((pointF2.X + pointF.X) / 2f, (pointF2.Y + pointF.Y) / 2f);
		// The radius is the distance from the centre to the moved base point, which is half the
		// stretched segment.
		num = AppHelpers.GetPointFDistance(pointF, pointF3);
		Rectangle rect = Rectangle.Round(new RectangleF(pointF3.X - num, pointF3.Y - num, num * 2f, num * 2f));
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
		// The arrowhead is filled with the pen cleared, and its edges are stroked separately only
		// when the line has an outline width.
		PointF[] array = this.BuildArrowHead(pointF, pointF3, num, out x2);
		this.renderer.CanvasPen.Style = TGIS_PenStyle.Clear;
		ViewerExtensions.DrawCanvasPolygonF(this.renderer, array);
		if (this.shape.Params.Line.OutlineWidth > 0)
		{
			this.renderer.CanvasPen.Style = TGIS_PenStyle.Solid;
			ViewerExtensions.DrawCanvasLineF(this.renderer, array[1], Point.Round(pointF2));
			ViewerExtensions.DrawCanvasLineF(this.renderer, array[2], array[1]);
			ViewerExtensions.DrawCanvasLineF(this.renderer, array[2], array[3]);
		}
		this.renderer.CanvasPen.Style = TGIS_PenStyle.Clear;
		this.renderer.CanvasBrush.Color = TGIS_Color.Black;
		ViewerExtensions.DrawCanvasPolygonF(this.renderer, pointF_1);
		if (this.shape.IsSelected)
		{
			this.renderer.CanvasBrush.Color = this.GetSelectionColor();
			GraphicsPath graphicsPath = new GraphicsPath();
			graphicsPath.AddEllipse(rect);
			graphicsPath.AddPolygon(array);
			// The selection highlight covers the circle and the arrowhead, but not the inner
			// triangle.
			this.renderer.CanvasDrawPolygon(ViewerExtensions.ToPointArray(graphicsPath.PathPoints));
		}
	}

	private PointF[] BuildArrowHead(PointF pointF_1, PointF pointF_2, float float_3, out double double_1)
	{
		float num = 3f * float_3 / 2f;
		TGIS_Point pt = new TGIS_Point((double)pointF_1.X, (double)pointF_1.Y);
		TGIS_Point pt2 = new TGIS_Point((double)pointF_2.X, (double)pointF_2.Y);
		double_1 = this.mainForm.mapControl_0.method_231(pt, pt2);
		// The angle is compared with pi to choose which side of the radius the arrowhead's offset
		// points are placed on.
		bool flag = double_1 < 3.141592653589793;
		TGIS_Point ptGeo = this.mainForm.mapControl_0.method_232(pt2, double_1, float_3, flag, true);
		PointF[] array = new PointF[5];
		array[array.Length - 1] = (array[0] = pointF_2);
		array[3] = new PointF((float)ptGeo.X, (float)ptGeo.Y);
		// This point lies on the line from pointF_1 through pointF_2, extended 1.5 times float_3
		// beyond pointF_2.
		array[1] = new PointF(array[0].X + (array[0].X - pointF_1.X) * num / float_3, array[0].Y + (array[0].Y - pointF_1.Y) * num / float_3);
		pt = new TGIS_Point((double)array[1].X, (double)array[1].Y);
		ptGeo = this.mainForm.mapControl_0.method_232(pt, double_1, float_3, flag, true);
		array[2] = new PointF((float)ptGeo.X, (float)ptGeo.Y);
		return array;
	}

	private PointF[] ShrinkTriangle(PointF[] pointF_1)
	{
		float num = 0.5f;
		float x = (pointF_1[1].X + pointF_1[2].X) / 2f;
		float y = (pointF_1[1].Y + pointF_1[2].Y) / 2f;
		PointF pointF_ = new PointF(x, y);
		float num2 = AppHelpers.GetPointFDistance(pointF_1[0], pointF_);
		// The tip moves 3/8 of the way toward the base, and the base corners are then pulled
		// halfway toward the new tip.
		float num3 = num * num2 * 3f / 4f;
		PointF[] array = new PointF[3];
		array[0] = new PointF(pointF_1[0].X - num3 * (pointF_1[0].X - pointF_.X) / num2, pointF_1[0].Y - num3 * (pointF_1[0].Y - pointF_.Y) / num2);
		array[1] = new PointF(array[0].X - num * (array[0].X - pointF_1[1].X), array[0].Y - num * (array[0].Y - pointF_1[1].Y));
		array[2] = new PointF(array[0].X - num * (array[0].X - pointF_1[2].X), array[0].Y - num * (array[0].Y - pointF_1[2].Y));
		return array;
	}

	private void DrawDoubleArrow(PointF[] pointF_1)
	{
		float x = (pointF_1[1].X + pointF_1[2].X) / 2f;
		float y = (pointF_1[1].Y + pointF_1[2].Y) / 2f;
		PointF pointF_ = new PointF(x, y);
		// The tip is moved to the midpoint between the old tip and the base centre, so the two
		// arrowheads meet there.
		pointF_1[0] = (PointF)Point.Round(new PointF((pointF_1[0].X + pointF_.X) / 2f, (pointF_1[0].Y + pointF_.Y) / 2f));
		this.mainForm.mapControl_0.method_12().HeadStyle = MapControl.ArrowStyle.Filled;
		base.RenderArrow(pointF_1);
		PointF[] array = new PointF[3];
		array[0] = pointF_1[0];
		// The base corners are mirrored through the shared tip to make the second, opposite arrow.
		array[1] = new PointF(array[0].X * 2f - pointF_1[1].X, array[0].Y * 2f - pointF_1[1].Y);
		array[2] = new PointF(array[0].X * 2f - pointF_1[2].X, array[0].Y * 2f - pointF_1[2].Y);
		base.RenderArrow(array);
	}
}
