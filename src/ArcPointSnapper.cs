using System;
using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// Walks a polyline (the first part of an arc shape): its vertices (vertices) with the distance
/// along the line at each vertex (vertexDistances), points at a fixed spacing along it, and the point
/// of the line nearest to a given point. Subclasses may convert the vertices as they are read
/// (GetPoint).
/// </summary>
internal class ArcPointSnapper
{
	private TGIS_ShapeArc arc;

	/// <summary>The vertices of the line.</summary>
	protected List<TGIS_Point> vertices = new List<TGIS_Point>();

	/// <summary>The distance along the line at each vertex; the last one is its length.</summary>
	protected double[] vertexDistances = new double[0];

	internal ArcPointSnapper(TGIS_ShapeArc arc)
	{
		this.SetArc(arc);
	}

	/// <summary>The arc walked.</summary>
	internal TGIS_ShapeArc GetArc()
	{
		return this.arc;
	}

	/// <summary>Takes the arc and reads its vertices and their distances again.</summary>
	internal void SetArc(TGIS_ShapeArc shape)
	{
		this.arc = shape;
		this.vertices = new List<TGIS_Point>();
		int count = shape == null || shape.GetNumPoints() == 0 ? 0 : shape.GetPartSize(0);
		for (int i = 0; i < count; i++)
		{
			this.vertices.Add(this.GetPoint(i));
		}
		this.vertexDistances = new double[this.vertices.Count];
		for (int i = 1; i < this.vertices.Count; i++)
		{
			this.vertexDistances[i] = this.vertexDistances[i - 1] + Distance(this.vertices[i - 1], this.vertices[i]);
		}
	}

	/// <summary>The vertex of the arc's first part.</summary>
	internal virtual TGIS_Point GetPoint(int pointIndex)
	{
		return this.arc.GetPoint(0, pointIndex);
	}

	/// <summary>Points every spacing along the line from its start, and its end point.</summary>
	internal List<TGIS_Point> GetSpacedPoints(double spacing)
	{
		return this.CollectSpacedPoints(spacing, false);
	}

	/// <summary>
	/// Points every spacing along the line from its start, and its end point; with keepVertices
	/// the vertices between them are kept too, in order along the line.
	/// </summary>
	internal List<TGIS_Point> CollectSpacedPoints(double spacing, bool keepVertices)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		if (this.vertices.Count == 0)
		{
			return points;
		}
		points.Add(this.vertices[0]);
		double length = this.vertexDistances[this.vertexDistances.Length - 1];
		if (spacing <= 0.0 || length <= 0.0)
		{
			if (this.vertices.Count > 1)
			{
				points.Add(this.vertices[this.vertices.Count - 1]);
			}
			return points;
		}
		int segment = 1;
		for (double station = spacing; station < length; station += spacing)
		{
			while (segment < this.vertices.Count - 1 && this.vertexDistances[segment] < station)
			{
				if (keepVertices)
				{
					points.Add(this.vertices[segment]);
				}
				segment++;
			}
			points.Add(this.PointAt(segment, station));
		}
		if (keepVertices)
		{
			for (; segment < this.vertices.Count - 1; segment++)
			{
				points.Add(this.vertices[segment]);
			}
		}
		points.Add(this.vertices[this.vertices.Count - 1]);
		return points;
	}

	/// <summary>The point of the line nearest to the given point.</summary>
	internal TGIS_Point GetNearestPoint(TGIS_Point point)
	{
		if (this.vertices.Count == 0)
		{
			return point;
		}
		TGIS_Point nearest = this.vertices[0];
		double best = double.MaxValue;
		for (int i = 1; i < this.vertices.Count; i++)
		{
			TGIS_Point a = this.vertices[i - 1];
			TGIS_Point b = this.vertices[i];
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
		TGIS_Point a = this.vertices[segment - 1];
		TGIS_Point b = this.vertices[segment];
		double span = this.vertexDistances[segment] - this.vertexDistances[segment - 1];
		double t = span > 0.0 ? (station - this.vertexDistances[segment - 1]) / span : 0.0;
		return new TGIS_Point(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
	}

	private static double Distance(TGIS_Point a, TGIS_Point b)
	{
		double dx = b.X - a.X;
		double dy = b.Y - a.Y;
		return Math.Sqrt(dx * dx + dy * dy);
	}
}
