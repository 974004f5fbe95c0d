using System;
using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// Walks a polyline (the first part of an arc shape): its vertices (list_0) with the distance
/// along the line at each vertex (double_0), points at a fixed spacing along it, and the point
/// of the line nearest to a given point. Subclasses may convert the vertices as they are read
/// (GetPoint).
/// </summary>
internal class ArcPointSnapper
{
	private TGIS_ShapeArc arc;

	/// <summary>The vertices of the line.</summary>
	protected List<TGIS_Point> list_0 = new List<TGIS_Point>();

	/// <summary>The distance along the line at each vertex; the last one is its length.</summary>
	protected double[] double_0 = new double[0];

	internal ArcPointSnapper(TGIS_ShapeArc arc)
	{
		this.method_2(arc);
	}

	/// <summary>The arc walked.</summary>
	internal TGIS_ShapeArc method_0()
	{
		return this.arc;
	}

	/// <summary>Takes the arc and reads its vertices and their distances again.</summary>
	internal void method_2(TGIS_ShapeArc shape)
	{
		this.arc = shape;
		this.list_0 = new List<TGIS_Point>();
		int count = shape == null || shape.GetNumPoints() == 0 ? 0 : shape.GetPartSize(0);
		for (int i = 0; i < count; i++)
		{
			this.list_0.Add(this.GetPoint(i));
		}
		this.double_0 = new double[this.list_0.Count];
		for (int i = 1; i < this.list_0.Count; i++)
		{
			this.double_0[i] = this.double_0[i - 1] + Distance(this.list_0[i - 1], this.list_0[i]);
		}
	}

	/// <summary>The vertex of the arc's first part.</summary>
	internal virtual TGIS_Point GetPoint(int pointIndex)
	{
		return this.arc.GetPoint(0, pointIndex);
	}

	/// <summary>Points every spacing along the line from its start, and its end point.</summary>
	internal List<TGIS_Point> method_4(double spacing)
	{
		return this.method_5(spacing, false);
	}

	/// <summary>
	/// Points every spacing along the line from its start, and its end point; with keepVertices
	/// the vertices between them are kept too, in order along the line.
	/// </summary>
	internal List<TGIS_Point> method_5(double spacing, bool keepVertices)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		if (this.list_0.Count == 0)
		{
			return points;
		}
		points.Add(this.list_0[0]);
		double length = this.double_0[this.double_0.Length - 1];
		if (spacing <= 0.0 || length <= 0.0)
		{
			if (this.list_0.Count > 1)
			{
				points.Add(this.list_0[this.list_0.Count - 1]);
			}
			return points;
		}
		int segment = 1;
		for (double station = spacing; station < length; station += spacing)
		{
			while (segment < this.list_0.Count - 1 && this.double_0[segment] < station)
			{
				if (keepVertices)
				{
					points.Add(this.list_0[segment]);
				}
				segment++;
			}
			points.Add(this.PointAt(segment, station));
		}
		if (keepVertices)
		{
			for (; segment < this.list_0.Count - 1; segment++)
			{
				points.Add(this.list_0[segment]);
			}
		}
		points.Add(this.list_0[this.list_0.Count - 1]);
		return points;
	}

	/// <summary>The point of the line nearest to the given point.</summary>
	internal TGIS_Point method_6(TGIS_Point point)
	{
		if (this.list_0.Count == 0)
		{
			return point;
		}
		TGIS_Point nearest = this.list_0[0];
		double best = double.MaxValue;
		for (int i = 1; i < this.list_0.Count; i++)
		{
			TGIS_Point a = this.list_0[i - 1];
			TGIS_Point b = this.list_0[i];
			double dx = b.X - a.X;
			double dy = b.Y - a.Y;
			double lengthSquared = dx * dx + dy * dy;
			double t = lengthSquared > 0.0 ? ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / lengthSquared : 0.0;
			t = Math.Max(0.0, Math.Min(1.0, t));
			TGIS_Point candidate = new TGIS_Point(a.X + t * dx, a.Y + t * dy);
			double distance = Distance(candidate, point);
			if (distance < best)
			{
				best = distance;
				nearest = candidate;
			}
		}
		return nearest;
	}

	/// <summary>The point at a distance along the line, on the segment ending at the given vertex.</summary>
	private TGIS_Point PointAt(int segment, double station)
	{
		TGIS_Point a = this.list_0[segment - 1];
		TGIS_Point b = this.list_0[segment];
		double span = this.double_0[segment] - this.double_0[segment - 1];
		double t = span > 0.0 ? (station - this.double_0[segment - 1]) / span : 0.0;
		return new TGIS_Point(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
	}

	private static double Distance(TGIS_Point a, TGIS_Point b)
	{
		double dx = b.X - a.X;
		double dy = b.Y - a.Y;
		return Math.Sqrt(dx * dx + dy * dy);
	}
}
