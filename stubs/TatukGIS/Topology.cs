// Stand-in for the TatukGIS engine (TatukGIS.NDK): TGIS_Utils geometry helpers and TGIS_Topology.
// Measures and point tests are computed from the points; overlay operations (intersection, union,
// difference, buffer, split, fix) are handed on to NetTopologySuite. Only what the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Linemerge;
using NetTopologySuite.Operation.Polygonize;

namespace TatukGIS.NDK
{
	public static class TGIS_Utils
	{
		public static string GIS_RELATE_CONTAINS() { return "T*****FF*"; }
		public static string GIS_RELATE_CROSS() { return "T*T******"; }
		public static string GIS_RELATE_CROSS_LINE() { return "0********"; }
		public static string GIS_RELATE_DISJOINT() { return "FF*FF****"; }
		public static string GIS_RELATE_EQUALITY() { return "T*F**FFF*"; }
		public static string GIS_RELATE_INTERSECT() { return "T********"; }
		public static string GIS_RELATE_TOUCH() { return "FT*******"; }
		public static string GIS_RELATE_TOUCH_INTERIOR() { return "F**T*****"; }
		public static string GIS_RELATE_TOUCH_INTERIOR_BOUNDARY() { return "F***T****"; }

		/// <summary>The size value that means "taken from the render settings".</summary>
		public static int GIS_RENDER_SIZE() { return -2147483647; }

		public static TGIS_Extent GisWholeWorld()
		{
			return new TGIS_Extent(-1e300, -1e300, 1e300, 1e300);
		}

		public static TGIS_Extent GisNoWorld()
		{
			return new TGIS_Extent(1e300, 1e300, -1e300, -1e300);
		}

		public static double GisPoint2Point(TGIS_Point a, TGIS_Point b)
		{
			double dx = a.X - b.X, dy = a.Y - b.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		public static double GisLineLength(TGIS_Point a, TGIS_Point b)
		{
			return GisPoint2Point(a, b);
		}

		/// <summary>The point of segment a-b nearest to p.</summary>
		public static TGIS_Point GisPointOnLine(TGIS_Point a, TGIS_Point b, TGIS_Point p)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			double len2 = dx * dx + dy * dy;
			if (len2 == 0)
			{
				return a;
			}
			double t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2;
			t = Math.Max(0.0, Math.Min(1.0, t));
			return new TGIS_Point(a.X + t * dx, a.Y + t * dy);
		}

		public static double GisLine2Point(TGIS_Point a, TGIS_Point b, TGIS_Point p)
		{
			return GisPoint2Point(GisPointOnLine(a, b, p), p);
		}

		public static bool GisIsSamePoint(TGIS_Point a, TGIS_Point b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static TGIS_Point GisCenterPoint(TGIS_Extent e)
		{
			return new TGIS_Point((e.XMin + e.XMax) / 2.0, (e.YMin + e.YMax) / 2.0);
		}

		public static TGIS_Extent GisMaxExtent(TGIS_Extent a, TGIS_Extent b)
		{
			if (GisIsEmptyExtent(a))
			{
				return b;
			}
			if (GisIsEmptyExtent(b))
			{
				return a;
			}
			return new TGIS_Extent(Math.Min(a.XMin, b.XMin), Math.Min(a.YMin, b.YMin), Math.Max(a.XMax, b.XMax), Math.Max(a.YMax, b.YMax));
		}

		public static TGIS_Extent GisCommonExtent(TGIS_Extent a, TGIS_Extent b)
		{
			if (!GisIsCommonExtent(a, b))
			{
				return GisNoWorld();
			}
			return new TGIS_Extent(Math.Max(a.XMin, b.XMin), Math.Max(a.YMin, b.YMin), Math.Min(a.XMax, b.XMax), Math.Min(a.YMax, b.YMax));
		}

		public static bool GisIsEmptyExtent(TGIS_Extent e)
		{
			return e.XMin > e.XMax || e.YMin > e.YMax;
		}

		public static bool GisIsCommonExtent(TGIS_Extent a, TGIS_Extent b)
		{
			return !GisIsEmptyExtent(a) && !GisIsEmptyExtent(b) && a.XMin <= b.XMax && b.XMin <= a.XMax && a.YMin <= b.YMax && b.YMin <= a.YMax;
		}

		/// <summary>Whether extent b lies wholly in extent a.</summary>
		public static bool GisIsContainExtent(TGIS_Extent a, TGIS_Extent b)
		{
			return a.XMin >= b.XMin && a.XMax <= b.XMax && a.YMin >= b.YMin && a.YMax <= b.YMax;
		}

		public static bool GisContainExtent(TGIS_Extent a, TGIS_Extent b)
		{
			return GisIsContainExtent(a, b);
		}

		public static bool GisIsSameExtent(TGIS_Extent a, TGIS_Extent b)
		{
			return a.XMin == b.XMin && a.YMin == b.YMin && a.XMax == b.XMax && a.YMax == b.YMax;
		}

		public static bool GisIsPointInsideExtent(TGIS_Point p, TGIS_Extent e)
		{
			return p.X >= e.XMin && p.X <= e.XMax && p.Y >= e.YMin && p.Y <= e.YMax;
		}

		public static bool GisIsPointInsidePolygon(TGIS_Point p, TGIS_ShapePolygon polygon)
		{
			return polygon != null && polygon.Contains(p);
		}

		/// <summary>Opens a layer of the kind that the file's extension names, or null.</summary>
		public static TGIS_Layer GisCreateLayer(string name, string path)
		{
			string ext = (Path.GetExtension(path ?? string.Empty) ?? string.Empty).ToLowerInvariant();
			TGIS_Layer layer;
			switch (ext)
			{
				case ".shp": layer = new TGIS_LayerSHP(); break;
				case ".kml": case ".kmz": layer = new TGIS_LayerKML(); break;
				case ".dxf": layer = new TGIS_LayerDXF(); break;
				case ".dwg": layer = new TGIS_LayerDWG(); break;
				case ".dgn": layer = new TGIS_LayerDGN(); break;
				case ".mif": case ".tab": layer = new TGIS_LayerMIF(); break;
				case ".json": case ".geojson": layer = new TGIS_LayerJSON(); break;
				case ".gpkg": layer = new TGIS_LayerSqlGpkgSqlite(); break;
				case ".gdb": layer = new TGIS_LayerFGDB(); break;
				case ".las": case ".laz": layer = new TGIS_LayerLAS(); break;
				case ".txt": case ".xyz": layer = new TGIS_LayerXYZ(); break;
				case ".flt": layer = new TGIS_LayerFLT(); break;
				case ".tif": case ".tiff": layer = new TGIS_LayerTIFF(); break;
				case ".jpg": case ".jpeg": layer = new TGIS_LayerJPG(); break;
				case ".png": layer = new TGIS_LayerPNG(); break;
				case ".bmp": layer = new TGIS_LayerBMP(); break;
				case ".grd": case ".asc": layer = new TGIS_LayerGRD(); break;
				case ".adf": layer = new TGIS_LayerADF(); break;
				case ".ttkwp": layer = new TGIS_LayerWebTiles(); break;
				default: return null;
			}
			layer.Name = name;
			layer.Path = path;
			return layer;
		}

		/// <summary>An open-file dialog filter of the kinds that this stand-in can open, grouped as the
		/// engine groups them ("All Vector Files", "All Pixel Files").</summary>
		public static string GisSupportedFiles(TGIS_FileType type, bool writable)
		{
			const string vector = "*.shp;*.kml;*.kmz;*.dxf;*.dwg;*.dgn;*.mif;*.tab;*.json;*.geojson;*.gpkg;*.gdb;*.las;*.laz";
			const string pixel = "*.tif;*.tiff;*.jpg;*.jpeg;*.png;*.bmp;*.grd;*.asc;*.adf;*.flt;*.ttkwp";
			const string rest = "Shape files (*.shp)|*.shp|All Files (*.*)|*.*";
			if (type == TGIS_FileType.Any)
				return "All Supported Files|" + vector + ";" + pixel + "|All Vector Files|" + vector + "|All Pixel Files|" + pixel + "|" + rest;
			return type == TGIS_FileType.LayerProject ? "All Pixel Files|" + pixel + "|All Files (*.*)|*.*" : "All Vector Files|" + vector + "|" + rest;
		}

		public static TGIS_Topology GisEngine()
		{
			return new TGIS_Topology();
		}

		private static readonly TGIS_Metadata metadata = new TGIS_Metadata();

		public static TGIS_Metadata GisMetadata()
		{
			return metadata;
		}

		internal static bool SegmentCross(TGIS_Point3D a, TGIS_Point3D b, TGIS_Point3D c, TGIS_Point3D d, out TGIS_Point cross)
		{
			cross = new TGIS_Point(0, 0);
			double r1 = b.X - a.X, r2 = b.Y - a.Y, s1 = d.X - c.X, s2 = d.Y - c.Y;
			double den = r1 * s2 - r2 * s1;
			if (den == 0)
			{
				return false;
			}
			double t = ((c.X - a.X) * s2 - (c.Y - a.Y) * s1) / den;
			double u = ((c.X - a.X) * r2 - (c.Y - a.Y) * r1) / den;
			if (t < 0 || t > 1 || u < 0 || u > 1)
			{
				return false;
			}
			cross = new TGIS_Point(a.X + t * r1, a.Y + t * r2);
			return true;
		}
	}

	/// <summary>Engine settings by name.</summary>
	public class TGIS_Metadata
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void set_Values(string name, string value)
		{
			values[name] = value;
		}

		public string get_Values(string name)
		{
			string value;
			return values.TryGetValue(name, out value) ? value : string.Empty;
		}
	}

	public class TGIS_Topology : TGIS_ObjectDisposable
	{
		public double Tolerance { get; set; } = 1e-8;

		private static TGIS_Shape Copy(TGIS_Shape shape)
		{
			return shape == null ? null : shape.CloneAs(shape.ShapeType);
		}

		/// <summary>Union, intersection or difference of the two shapes, done by NetTopologySuite; the
		/// result is of the highest dimension the overlay gives, null when it is empty.</summary>
		public TGIS_Shape Combine(TGIS_Shape a, TGIS_Shape b, TGIS_TopologyCombineType type)
		{
			return Combine(a, b, type, false);
		}

		public TGIS_Shape Combine(TGIS_Shape a, TGIS_Shape b, TGIS_TopologyCombineType type, bool fixShape)
		{
			Geometry first = NtsGeometry.ToGeometry(a, true);
			Geometry second = NtsGeometry.ToGeometry(b, true);
			switch (type)
			{
				case TGIS_TopologyCombineType.Union:
					if (first == null)
					{
						return NtsGeometry.ToShape(second);
					}
					return NtsGeometry.ToShape(second == null ? first : Merged(first.Union(second)));
				case TGIS_TopologyCombineType.Intersection:
					if (first == null || second == null)
					{
						return null;
					}
					return NtsGeometry.ToShape(first.Intersection(second));
				default:
					if (first == null)
					{
						return null;
					}
					return NtsGeometry.ToShape(second == null ? first : first.Difference(second));
			}
		}

		/// <summary>Lines of a union joined where they touch end to end, as the engine's union gives connected
		/// arcs as one line (NetTopologySuite's union keeps each arc a part).</summary>
		private static Geometry Merged(Geometry union)
		{
			if (union.Dimension != Dimension.Curve)
			{
				return union;
			}
			LineMerger merger = new LineMerger();
			merger.Add(union);
			return NtsGeometry.Factory.BuildGeometry(merger.GetMergedLineStrings());
		}

		public TGIS_Shape Intersection(TGIS_Shape a, TGIS_Shape b)
		{
			return Intersection(a, b, false);
		}

		public TGIS_Shape Intersection(TGIS_Shape a, TGIS_Shape b, bool fixShape)
		{
			return Combine(a, b, TGIS_TopologyCombineType.Intersection, fixShape);
		}

		public TGIS_Shape Difference(TGIS_Shape a, TGIS_Shape b, bool fixShape)
		{
			return Combine(a, b, TGIS_TopologyCombineType.Difference, fixShape);
		}

		/// <summary>The shape made valid by NetTopologySuite's fixer.</summary>
		public TGIS_Shape FixShape(TGIS_Shape shape, bool strict)
		{
			Geometry geometry = NtsGeometry.ToGeometry(shape, false);
			return geometry == null ? Copy(shape) : NtsGeometry.ToShape(GeometryFixer.Fix(geometry));
		}

		/// <summary>Makes an invalid shape valid in place.</summary>
		public void FixShapeEx(TGIS_Shape shape, bool strict, bool extended, ref bool repaired)
		{
			repaired = false;
			Geometry geometry = NtsGeometry.ToGeometry(shape, false);
			if (geometry == null || geometry.IsValid)
			{
				return;
			}
			TGIS_Shape fixedShape = NtsGeometry.ToShape(GeometryFixer.Fix(geometry));
			shape.CopyGeometry(fixedShape);
			repaired = true;
		}

		/// <summary>A polygon round the shape at the distance, by NetTopologySuite's buffer.</summary>
		public TGIS_Shape MakeBuffer(TGIS_Shape shape, double distance)
		{
			return MakeBuffer(shape, distance, 36, true);
		}

		public TGIS_Shape MakeBuffer(TGIS_Shape shape, double distance, int segments, bool fixShape)
		{
			Geometry geometry = NtsGeometry.ToGeometry(shape, true);
			return geometry == null ? null : NtsGeometry.ToShape(geometry.Buffer(distance, Math.Max(1, segments / 4)));
		}

		/// <summary>The pieces of a polygon or an arc cut by an arc (the whole shape when it isn't cut).</summary>
		public ArrayList SplitByArc(TGIS_Shape shape, TGIS_ShapeArc arc)
		{
			return SplitByArc(shape, arc, false);
		}

		public ArrayList SplitByArc(TGIS_Shape shape, TGIS_ShapeArc arc, bool fixShape)
		{
			ArrayList pieces = new ArrayList();
			Geometry geometry = NtsGeometry.ToGeometry(shape, true);
			Geometry blade = NtsGeometry.ToGeometry(arc, false);
			if (geometry == null)
			{
				return pieces;
			}
			if (blade == null || !geometry.Intersects(blade))
			{
				pieces.Add(Copy(shape));
				return pieces;
			}
			if (geometry.Dimension == Dimension.Surface)
			{
				Polygonizer polygonizer = new Polygonizer();
				polygonizer.Add(geometry.Boundary.Union(blade));
				foreach (Geometry piece in polygonizer.GetPolygons())
				{
					if (geometry.Contains(piece.InteriorPoint))
					{
						pieces.Add(NtsGeometry.ToShape(piece));
					}
				}
			}
			else
			{
				Geometry cut = geometry.Difference(blade);
				for (int i = 0; i < cut.NumGeometries; i++)
				{
					pieces.Add(NtsGeometry.ToShape(cut.GetGeometryN(i)));
				}
			}
			return pieces;
		}

		/// <summary>0 for an outer ring, 1 for a hole inside another part (its index in parent).</summary>
		public int PartStatus(TGIS_ShapePolygon polygon, int part, ref int parent)
		{
			parent = -1;
			if (polygon == null || part < 0 || part >= polygon.parts.Count || polygon.parts[part].Count == 0)
			{
				return -1;
			}
			TGIS_Point3D p = polygon.parts[part][0];
			for (int i = 0; i < polygon.parts.Count; i++)
			{
				if (i == part)
				{
					continue;
				}
				TGIS_ShapePolygon ring = new TGIS_ShapePolygon();
				ring.parts.Add(polygon.parts[i]);
				if (ring.Contains(new TGIS_Point(p.X, p.Y)))
				{
					parent = i;
					return 1;
				}
			}
			return 0;
		}

		public bool Contains(TGIS_Shape a, TGIS_Shape b)
		{
			return a != null && a.Contains(b);
		}

		public bool Intersect(TGIS_Shape a, TGIS_Shape b)
		{
			return Intersects(a, b);
		}

		public bool Within(TGIS_Shape a, TGIS_Shape b)
		{
			return b != null && b.Contains(a);
		}

		public bool Disjoint(TGIS_Shape a, TGIS_Shape b)
		{
			return !Intersects(a, b);
		}

		public bool Equality(TGIS_Shape a, TGIS_Shape b)
		{
			return a != null && b != null && a.Contains(b) && b.Contains(a);
		}

		public bool Touch(TGIS_Shape a, TGIS_Shape b)
		{
			return a != null && b != null && a.Distance2Shape(b) <= Tolerance && !Overlap(a, b);
		}

		public bool Cross(TGIS_Shape a, TGIS_Shape b)
		{
			return a != null && b != null && a.GetCrossings(b).Count > 0;
		}

		public bool Overlap(TGIS_Shape a, TGIS_Shape b)
		{
			return Intersects(a, b) && !Contains(a, b) && !Contains(b, a) && Cross(a, b);
		}

		private bool Intersects(TGIS_Shape a, TGIS_Shape b)
		{
			return a != null && b != null && TGIS_Utils.GisIsCommonExtent(a.Extent, b.Extent) && a.Distance2Shape(b) <= Tolerance;
		}
	}
}
