/*
 * A captioned shape, either an ellipse given by centre and radii or a rectangle given by left,
 * top, width and height, that reports whether a point falls inside it.
 */
using System;
using System.Drawing;

public class SelectableShape
{
	public string Caption;

	public double CenterX;

	public double CenterY;

	public double RadiusX;

	public double RadiusY;

	private bool isRectangular;

	private double rectLeft;

	private double rectTop;

	private double rectWidth;

	private double rectHeight;

	public RectangleF Bounds;

	public bool IsSelected;

	public RectangleF HitBounds;

	private bool visible;

	public PointF Anchor;

	public PointF Offset;

	public bool IsRectangular()
	{
		return isRectangular;
	}

	public bool IsVisible()
	{
		return visible;
	}

	private void SetVisible(bool value)
	{
		visible = value;
	}

	public SelectableShape(string caption, double centerX, double centerY, double radiusX, double radiusY, bool visible)
	{
		Caption = caption;
		CenterX = centerX;
		CenterY = centerY;
		RadiusX = radiusX;
		RadiusY = radiusY;
		isRectangular = false;
		IsSelected = false;
		SetVisible(visible);
	}

	public SelectableShape(string caption, double left, double top, double width, double height, bool rectangular, bool visible)
	{
		Caption = caption;
		rectLeft = left;
		rectTop = top;
		rectWidth = width;
		rectHeight = height;
		isRectangular = rectangular;
		IsSelected = false;
		SetVisible(visible);
	}

	public bool HitTest(Point point)
	{
		if (isRectangular)
		{
			bool inside = true;
			// A point on a rectangle edge counts as inside.
			if (point.X < rectLeft || point.X > rectLeft + rectWidth)
			{
				inside = false;
			}
			if (point.Y < rectTop || point.Y > rectTop + rectHeight)
			{
				inside = false;
			}
			return inside;
		}
		double dx = point.X - CenterX;
		double dy = point.Y - CenterY;
		double pointDistance = Math.Sqrt(dx * dx + dy * dy);
		// The ellipse radius at the point's angle comes from the polar form ab / sqrt((b cos)^2 +
		// (a sin)^2). Atan is enough here because the radius depends only on squared terms.
		// Example: with radii 4 and 2 and a point 3 right of the centre, the angle is 0 and the
		// radius is 4, so the point hits.
		double angle = Math.Atan(dy / dx);
		double edgeRadius = RadiusX * RadiusY / Math.Sqrt(Math.Pow(RadiusY * Math.Cos(angle), 2) + Math.Pow(RadiusX * Math.Sin(angle), 2));
		double edgeX = CenterX + edgeRadius * Math.Cos(angle);
		double edgeY = CenterY + edgeRadius * Math.Sin(angle);
		// edgeDistance equals edgeRadius, and the point hits when it is no farther from the centre
		// than that.
		dx = edgeX - CenterX;
		dy = edgeY - CenterY;
		double edgeDistance = Math.Sqrt(dx * dx + dy * dy);
		if (pointDistance <= edgeDistance)
		{
			return true;
		}
		return false;
	}
}
