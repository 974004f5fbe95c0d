// Stand-in for the TatukGIS engine (TatukGIS.NDK): shapes turned into NetTopologySuite geometries
// and back, for the overlay operations and the shapefiles that NetTopologySuite does. Polygon
// parts that lie inside another part are its holes.
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;

namespace TatukGIS.NDK
{
	internal static class NtsGeometry
	{
		internal static readonly GeometryFactory Factory = new GeometryFactory();

		private static Coordinate[] Coordinates(List<TGIS_Point3D> part, bool close)
		{
			List<Coordinate> list = new List<Coordinate>();
			foreach (TGIS_Point3D p in part)
			{
				list.Add(new CoordinateZ(p.X, p.Y, p.Z));
			}
			if (close && list.Count > 0 && !list[0].Equals2D(list[list.Count - 1]))
			{
				list.Add(list[0].Copy());
			}
			return list.ToArray();
		}

		/// <summary>The shape as a geometry (null for none); with fix, an invalid polygon is repaired.</summary>
		internal static Geometry ToGeometry(TGIS_Shape shape, bool fix)
		{
			if (shape == null)
			{
				return null;
			}
			List<List<TGIS_Point3D>> parts = shape.parts.FindAll(p => p.Count > 0);
			Geometry geometry;
			switch (shape.ShapeType)
			{
				case TGIS_ShapeType.Point:
				case TGIS_ShapeType.MultiPoint:
					List<Point> points = new List<Point>();
					foreach (List<TGIS_Point3D> part in parts)
					{
						foreach (Coordinate c in Coordinates(part, false))
						{
							points.Add(Factory.CreatePoint(c));
						}
					}
					geometry = points.Count == 1 ? (Geometry)points[0] : Factory.CreateMultiPoint(points.ToArray());
					break;
				case TGIS_ShapeType.Arc:
					List<LineString> lines = new List<LineString>();
					foreach (List<TGIS_Point3D> part in parts)
					{
						Coordinate[] coordinates = Coordinates(part, false);
						if (coordinates.Length > 1)
						{
							lines.Add(Factory.CreateLineString(coordinates));
						}
					}
					geometry = lines.Count == 1 ? (Geometry)lines[0] : Factory.CreateMultiLineString(lines.ToArray());
					break;
				case TGIS_ShapeType.Polygon:
					geometry = ToPolygons(parts);
					break;
				default:
					return null;
			}
			return fix && !geometry.IsValid ? GeometryFixer.Fix(geometry) : geometry;
		}

		/// <summary>Rings of three points or more; a ring inside another (its first point inside) is
		/// a hole of the smallest ring holding it, unless that one is a hole itself.</summary>
		private static Geometry ToPolygons(List<List<TGIS_Point3D>> parts)
		{
			List<LinearRing> rings = new List<LinearRing>();
			foreach (List<TGIS_Point3D> part in parts)
			{
				Coordinate[] coordinates = Coordinates(part, true);
				if (coordinates.Length >= 4)
				{
					rings.Add(Factory.CreateLinearRing(coordinates));
				}
			}
			rings.Sort((a, b) => Factory.CreatePolygon(b).Area.CompareTo(Factory.CreatePolygon(a).Area));
			List<LinearRing> shells = new List<LinearRing>();
			List<List<LinearRing>> holes = new List<List<LinearRing>>();
			foreach (LinearRing ring in rings)
			{
				int owner = -1;
				for (int i = shells.Count - 1; i >= 0 && owner < 0; i--)
				{
					if (Factory.CreatePolygon(shells[i]).Contains(Factory.CreatePoint(ring.GetCoordinateN(0))))
					{
						owner = i;
					}
				}
				bool insideHole = owner >= 0 && holes[owner].Exists(h => Factory.CreatePolygon(h).Contains(Factory.CreatePoint(ring.GetCoordinateN(0))));
				if (owner >= 0 && !insideHole)
				{
					holes[owner].Add(ring);
				}
				else
				{
					shells.Add(ring);
					holes.Add(new List<LinearRing>());
				}
			}
			Polygon[] polygons = new Polygon[shells.Count];
			for (int i = 0; i < shells.Count; i++)
			{
				polygons[i] = Factory.CreatePolygon(shells[i], holes[i].ToArray());
			}
			return polygons.Length == 1 ? (Geometry)polygons[0] : Factory.CreateMultiPolygon(polygons);
		}

		/// <summary>The geometry as a shape of its highest dimension (null when empty).</summary>
		internal static TGIS_Shape ToShape(Geometry geometry)
		{
			if (geometry == null || geometry.IsEmpty)
			{
				return null;
			}
			Dimension dimension = geometry.Dimension;
			TGIS_Shape shape;
			if (dimension == Dimension.Surface)
			{
				shape = new TGIS_ShapePolygon();
			}
			else if (dimension == Dimension.Curve)
			{
				shape = new TGIS_ShapeArc();
			}
			else
			{
				shape = geometry.NumGeometries == 1 ? (TGIS_Shape)new TGIS_ShapePoint() : new TGIS_ShapeMultiPoint();
			}
			for (int i = 0; i < geometry.NumGeometries; i++)
			{
				Geometry item = geometry.GetGeometryN(i);
				if (item.Dimension != dimension || item.IsEmpty)
				{
					continue;
				}
				if (item is Polygon polygon)
				{
					AddPart(shape, polygon.ExteriorRing.Coordinates);
					foreach (LineString hole in polygon.InteriorRings)
					{
						AddPart(shape, hole.Coordinates);
					}
				}
				else if (item is GeometryCollection)
				{
					TGIS_Shape inner = ToShape(item);
					if (inner != null)
					{
						foreach (List<TGIS_Point3D> part in inner.parts)
						{
							shape.parts.Add(part);
						}
					}
				}
				else
				{
					AddPart(shape, item.Coordinates);
				}
			}
			return shape;
		}

		private static void AddPart(TGIS_Shape shape, Coordinate[] coordinates)
		{
			List<TGIS_Point3D> part = new List<TGIS_Point3D>();
			foreach (Coordinate c in coordinates)
			{
				double z = double.IsNaN(c.Z) ? 0.0 : c.Z;
				double m = double.IsNaN(c.M) ? 0.0 : c.M;
				part.Add(new TGIS_Point3D(c.X, c.Y, z, m));
			}
			shape.parts.Add(part);
		}
	}
}
