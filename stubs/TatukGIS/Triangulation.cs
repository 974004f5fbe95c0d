// Stand-in for the TatukGIS engine (TatukGIS.NDK): Voronoi and Delaunay layers. Importing a point
// layer into them builds the Voronoi cells (clipped to the given extent, each with the fields of its
// point) or the Delaunay triangles (with the uids of their corner points in GIS_SRCID_A, _B and _C).
// The building is handed on to NetTopologySuite.
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;

namespace TatukGIS.NDK
{
	internal static class Triangulation
	{
		/// <summary>The points of the source's shapes within the extent, each with the shape it is of
		/// (the first shape of a repeated point).</summary>
		internal static Dictionary<Coordinate, TGIS_Shape> Sites(TGIS_LayerVector source, TGIS_Extent extent, string scope, TGIS_Shape shape, string de9im)
		{
			Dictionary<Coordinate, TGIS_Shape> sites = new Dictionary<Coordinate, TGIS_Shape>();
			foreach (TGIS_Shape item in source.Loop(extent, scope, shape, de9im, false).ToList())
			{
				foreach (List<TGIS_Point3D> part in item.parts)
				{
					foreach (TGIS_Point3D p in part)
					{
						Coordinate c = new Coordinate(p.X, p.Y);
						if (!sites.ContainsKey(c))
						{
							sites.Add(c, item);
						}
					}
				}
			}
			return sites;
		}
	}

	public class TGIS_LayerVoronoi : TGIS_LayerVector
	{
		public override void ImportLayerEx(TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType type, string scope, TGIS_Shape shape, string de9im, bool truncated)
		{
			if (source == null)
			{
				return;
			}
			ImportStructure(source);
			Dictionary<Coordinate, TGIS_Shape> sites = Triangulation.Sites(source, extent, scope, shape, de9im);
			if (sites.Count > 1)
			{
				VoronoiDiagramBuilder builder = new VoronoiDiagramBuilder();
				builder.SetSites(sites.Keys);
				builder.ClipEnvelope = new Envelope(extent.XMin, extent.XMax, extent.YMin, extent.YMax);
				Geometry cells = builder.GetDiagram(NtsGeometry.Factory);
				for (int i = 0; i < cells.NumGeometries; i++)
				{
					TGIS_Shape cell = NtsGeometry.ToShape(cells.GetGeometryN(i));
					TGIS_Shape site;
					if (cell != null && sites.TryGetValue((Coordinate)cells.GetGeometryN(i).UserData, out site))
					{
						cell.CopyFields(site);
						AddShape(cell);
					}
				}
			}
			DefaultShapeType = TGIS_ShapeType.Polygon;
			RecalcExtent();
		}
	}

	public class TGIS_LayerDelaunay : TGIS_LayerVector
	{
		public override void ImportLayerEx(TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType type, string scope, TGIS_Shape shape, string de9im, bool truncated)
		{
			if (source == null)
			{
				return;
			}
			Dictionary<Coordinate, TGIS_Shape> sites = Triangulation.Sites(source, extent, scope, shape, de9im);
			string[] corners = { "GIS_SRCID_A", "GIS_SRCID_B", "GIS_SRCID_C" };
			foreach (string name in corners)
			{
				if (FindField(name) < 0)
				{
					AddField(name, TGIS_FieldType.Number, 10, 0);
				}
			}
			if (sites.Count > 2)
			{
				DelaunayTriangulationBuilder builder = new DelaunayTriangulationBuilder();
				builder.SetSites(sites.Keys);
				Geometry triangles = builder.GetTriangles(NtsGeometry.Factory);
				for (int i = 0; i < triangles.NumGeometries; i++)
				{
					TGIS_Shape triangle = NtsGeometry.ToShape(triangles.GetGeometryN(i));
					Coordinate[] points = triangles.GetGeometryN(i).Coordinates;
					for (int j = 0; j < 3; j++)
					{
						triangle.SetField(corners[j], sites[points[j]].Uid);
					}
					AddShape(triangle);
				}
			}
			DefaultShapeType = TGIS_ShapeType.Polygon;
			RecalcExtent();
		}
	}
}
