/*
 * Estimates values at a point from nearby samples and tests points against polygon rings.
 * TriangleSampler turns three vertex points into inverse-distance weights, then blends three time
 * series or three elevations with them; without weights it reads one named series. Its grid path
 * picks a raster cell plus two neighbouring cells by quadrant and caches the GridVertex built for
 * each cell under an "X,Y" key. MultiRingShape splits a polygon into ShapeRings, each an outer
 * ring with islands and holes, which answer point-in-polygon tests, optionally against
 * inward-buffered copies. Weights must be computed before HasSeriesData, and HasSeriesData must
 * succeed before GetValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using PCSWMM;
using TatukGIS.NDK;

internal class TriangleSampler
{
	internal long ShapeUid;

	internal string ShapeName;

	/// <summary>
	/// Set only by ComputeWeights; when false, HasSeriesData and GetValue use the single series
	/// named by SeriesName or AltSeriesName instead of the three vertex series.
	/// </summary>
	internal bool HasWeights;

	internal string SeriesName;

	internal string AltSeriesName;

	/// <summary>
	/// Series found by HasSeriesData on the unweighted path; GetValue reads it when HasWeights is
	/// false.
	/// </summary>
	private TimeSeriesType singleSeries;

	internal string Vertex1SeriesName;

	internal string Vertex2SeriesName;

	internal string Vertex3SeriesName;

	internal string Vertex1AltSeriesName;

	internal string Vertex2AltSeriesName;

	internal string Vertex3AltSeriesName;

	internal double Weight1;

	internal double Weight2;

	internal double Weight3;

	internal double Elevation1;

	internal double Elevation2;

	internal double Elevation3;

	internal TimeSeriesType Vertex1Series;

	internal TimeSeriesType Vertex2Series;

	internal TimeSeriesType Vertex3Series;

	internal object[] ValueCache;

	internal object[] ObjectBuffer;

	internal double[] ValueBuffer;

	/// <summary>
	/// When true, ComputeWeights uses 1/d³ instead of 1/d, which pulls the result much harder
	/// toward the nearest vertex.
	/// </summary>
	internal bool UseCubicWeighting;

	/// <summary>
	/// Bundles the cell cache and the grid so TryGetGridVertex can take both as one ref argument.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct GridLookupContext
	{
		public Dictionary<string, GridVertex> Cache;

		public RasterGeometry Grid;
	}

	internal TriangleSampler()
	{
	}

	internal TriangleSampler(NodeSite site)
	{
		ShapeUid = site.ShapeUid;
		ShapeName = site.Name;
	}

	/// <summary>
	/// Each vertex's fields are written as soon as it is read, so a failure on the second or third
	/// shape leaves the earlier vertices' names and elevation already replaced. Failures and
	/// exceptions go to log and give false; weights are only computed once all three vertices load.
	/// </summary>
	internal bool TryLoadTriangle(TGIS_Point point, TGIS_LayerVector layer, int shape1, int shape2, int shape3, StringBuilder log)
	{
		try
		{
			TGIS_Point vertex1;
			string seriesName;
			string altSeriesName;
			double elevation;
			if (!ReadVertex(layer, shape1, log, out vertex1, out seriesName, out altSeriesName, out elevation))
			{
				return false;
			}
			Vertex1SeriesName = seriesName;
			Vertex1AltSeriesName = altSeriesName;
			Elevation1 = elevation;
			TGIS_Point vertex2;
			if (!ReadVertex(layer, shape2, log, out vertex2, out seriesName, out altSeriesName, out elevation))
			{
				return false;
			}
			Vertex2SeriesName = seriesName;
			Vertex2AltSeriesName = altSeriesName;
			Elevation2 = elevation;
			TGIS_Point vertex3;
			if (!ReadVertex(layer, shape3, log, out vertex3, out seriesName, out altSeriesName, out elevation))
			{
				return false;
			}
			Vertex3SeriesName = seriesName;
			Vertex3AltSeriesName = altSeriesName;
			Elevation3 = elevation;
			ComputeWeights(point, vertex1, vertex2, vertex3);
			return true;
		}
		catch (Exception ex)
		{
			log.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		return false;
	}

	/// <summary>
	/// Each weight is proportional to the inverse distance, normalised to sum to 1. Example,
	/// linear, distances 1, 2, 4: inverses 1, 0.5, 0.25, sum 1.75, weights 0.571, 0.286, 0.143.
	/// Cubic gives inverses 1, 0.125, 0.015625 and weights 0.877, 0.110, 0.014.
	/// </summary>
	internal void ComputeWeights(TGIS_Point point, TGIS_Point vertex1, TGIS_Point vertex2, TGIS_Point vertex3)
	{
		double distance1 = TGIS_Utils.GisPoint2Point(point, vertex1);
		double distance2 = TGIS_Utils.GisPoint2Point(point, vertex2);
		double distance3 = TGIS_Utils.GisPoint2Point(point, vertex3);
		// A point sitting exactly on a vertex takes that vertex's value outright, which also
		// avoids dividing by zero; if several distances are zero the first in order wins.
		if (distance1 == 0.0)
		{
			Weight1 = 1.0;
			Weight2 = 0.0;
			Weight3 = 0.0;
			HasWeights = true;
			return;
		}
		if (distance2 == 0.0)
		{
			Weight1 = 0.0;
			Weight2 = 1.0;
			Weight3 = 0.0;
			HasWeights = true;
			return;
		}
		if (distance3 == 0.0)
		{
			Weight1 = 0.0;
			Weight2 = 0.0;
			Weight3 = 1.0;
			HasWeights = true;
			return;
		}
		if (UseCubicWeighting)
		{
			distance1 = 1.0 / (distance1 * distance1 * distance1);
			distance2 = 1.0 / (distance2 * distance2 * distance2);
			distance3 = 1.0 / (distance3 * distance3 * distance3);
		}
		else
		{
			distance1 = 1.0 / distance1;
			distance2 = 1.0 / distance2;
			distance3 = 1.0 / distance3;
		}
		double sum = distance1 + distance2 + distance3;
		Weight1 = distance1 / sum;
		Weight2 = distance2 / sum;
		// Derived by subtraction so the three weights sum to exactly 1 regardless of rounding in
		// the two divisions.
		Weight3 = 1.0 - Weight1 - Weight2;
		HasWeights = true;
	}

	/// <summary>
	/// The shape's name becomes the series name and its JunName field the alternate name; both must
	/// be non-empty or the vertex is rejected with a logged message naming the layer and UID. The
	/// location is the first point of the first part.
	/// </summary>
	private bool ReadVertex(TGIS_LayerVector layer, int shapeUid, StringBuilder log, out TGIS_Point location, out string seriesName, out string junctionName, out double elevation)
	{
		location = default(TGIS_Point);
		seriesName = (junctionName = null);
		elevation = 0.0;
		TGIS_Shape shape = layer.GetShape(shapeUid);
		if (shape == null)
		{
			string format = Localizer2.GetLocalizedString("2869");
			log.AppendLine(string.Format(format, shapeUid, ((TGIS_Layer)layer).Name));
			return false;
		}
		shape = shape.MakeEditable();
		location = shape.GetPoint(0, 0);
		seriesName = ShapeExtensions.GetName(shape);
		if (string.IsNullOrEmpty(seriesName))
		{
			string format2 = Localizer2.GetLocalizedString("8125");
			log.AppendLine(string.Format(format2, ((TGIS_Layer)layer).Name) + $"  UID={shape.Uid}");
			return false;
		}
		junctionName = AppHelpers.GetShapeFieldString(shape, "JunName");
		if (string.IsNullOrEmpty(junctionName))
		{
			string format3 = Localizer2.GetLocalizedString("8125");
			log.AppendLine(string.Format(format3, ((TGIS_Layer)layer).Name) + $"  UID={shape.Uid}");
			return false;
		}
		elevation = AppHelpers.GetShapeFieldDouble(shape, "Elevation");
		return true;
	}

	/// <summary>
	/// All three uids are expected to be keys of vertices; an absent one leaves its vertex null.
	/// </summary>
	internal float Interpolate(TGIS_Point point, Dictionary<int, GridVertex> vertices, int uid1, int uid2, int uid3)
	{
		vertices.TryGetValue(uid1, out var vertex1);
		vertices.TryGetValue(uid2, out var vertex2);
		vertices.TryGetValue(uid3, out var vertex3);
		return (float)InterpolateVertices(point, vertex1, vertex2, vertex3);
	}

	/// <summary>
	/// Overwrites Weight1 to Weight3 and sets HasWeights as a side effect, so calling it changes
	/// what GetValue and GetElevation return afterwards. The blend is rounded to 6 decimal places.
	/// </summary>
	internal double InterpolateVertices(TGIS_Point point, GridVertex vertex1, GridVertex vertex2, GridVertex vertex3)
	{
		ComputeWeights(point, vertex1.Location, vertex2.Location, vertex3.Location);
		return Math.Round((double)vertex1.ElevationValue * Weight1 + (double)vertex2.ElevationValue * Weight2 + (double)vertex3.ElevationValue * Weight3, 6);
	}

	/// <summary>
	/// Resolves and caches the series that GetValue will read. On the weighted path all three must
	/// exist with time arrays of the same non-zero length, so GetValue can index any of them with
	/// the same index. A missing series is logged by name when log is not null; a length mismatch
	/// returns false without logging.
	/// </summary>
	internal bool HasSeriesData(FunctionType function, bool useAlternate, StringBuilder log)
	{
		if (HasWeights)
		{
			string name1;
			string name2;
			string name3;
			if (useAlternate)
			{
				name1 = Vertex1AltSeriesName;
				name2 = Vertex2AltSeriesName;
				name3 = Vertex3AltSeriesName;
			}
			else
			{
				name1 = Vertex1SeriesName;
				name2 = Vertex2SeriesName;
				name3 = Vertex3SeriesName;
			}
			Vertex1Series = FindSeries(function, name1);
			Vertex2Series = FindSeries(function, name2);
			Vertex3Series = FindSeries(function, name3);
			if (Vertex1Series != null && Vertex1Series.Time != null)
			{
				if (Vertex2Series != null && Vertex2Series.Time != null)
				{
					if (Vertex3Series != null && Vertex3Series.Time != null)
					{
						if (Vertex1Series.Time.Length != 0 && Vertex1Series.Time.Length == Vertex2Series.Time.Length && Vertex1Series.Time.Length == Vertex3Series.Time.Length)
						{
							return true;
						}
						return false;
					}
					log?.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), name3 + $" ({function.Type})"));
					return false;
				}
				log?.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), name2 + $" ({function.Type})"));
				return false;
			}
			log?.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), name1 + $" ({function.Type})"));
			return false;
		}
		if (useAlternate)
		{
			singleSeries = FindSeries(function, AltSeriesName);
		}
		else
		{
			singleSeries = FindSeries(function, SeriesName);
		}
		if (singleSeries != null && singleSeries.Time != null && singleSeries.Time.Length != 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Series that are found but not yet loaded are loaded here, so the Time and Value arrays
	/// checked afterwards are populated.
	/// </summary>
	private TimeSeriesType FindSeries(FunctionType function, string name)
	{
		function.TryGetLocation(name, out var series);
		if (series != null && !series.IsLoaded)
		{
			series.EnsureLoaded();
		}
		return series;
	}

	/// <summary>
	/// index must be below the length of the series found by the last successful HasSeriesData
	/// call.
	/// </summary>
	internal float GetValue(int index)
	{
		if (HasWeights)
		{
			return (float)Math.Round((double)Vertex1Series.Value[index] * Weight1 + (double)Vertex2Series.Value[index] * Weight2 + (double)Vertex3Series.Value[index] * Weight3, 6);
		}
		return singleSeries.Value[index];
	}

	/// <summary>
	/// Returns 0 rather than any single elevation when no weights have been computed.
	/// </summary>
	internal double GetElevation()
	{
		if (HasWeights)
		{
			return Elevation1 * Weight1 + Elevation2 * Weight2 + Elevation3 * Weight3;
		}
		return 0.0;
	}

	/// <summary>
	/// Interpolates on a triangle formed by the point's own cell and two neighbours on the point's
	/// side of that cell. Example: a point left of and below the cell point uses cells (X, Y+1) and
	/// (X-1, Y). Any cell without a pixel value makes the result false, and value stays 0.
	/// </summary>
	internal bool TryGetElevationAt(RasterGeometry grid, Dictionary<string, GridVertex> cache, TGIS_Point point, out double value)
	{
		GridLookupContext context = default(GridLookupContext);
		context.Cache = cache;
		context.Grid = grid;
		value = 0.0;
		Point cell = context.Grid.CoordinateToPixel(point.X, point.Y);
		if (!TryGetGridVertex(cell, out var center, ref context))
		{
			return false;
		}
		TGIS_Point cellPoint = context.Grid.CellToPoint(cell.X, cell.Y);
		if (point.X < cellPoint.X)
		{
			if (point.Y < cellPoint.Y)
			{
				if (!TryGetGridVertex(new Point(cell.X, cell.Y + 1), out var vertex1, ref context))
				{
					return false;
				}
				if (!TryGetGridVertex(new Point(cell.X - 1, cell.Y), out var vertex2, ref context))
				{
					return false;
				}
				value = InterpolateVertices(point, center, vertex1, vertex2);
			}
			else
			{
				if (!TryGetGridVertex(new Point(cell.X, cell.Y - 1), out var vertex3, ref context))
				{
					return false;
				}
				if (!TryGetGridVertex(new Point(cell.X - 1, cell.Y), out var vertex4, ref context))
				{
					return false;
				}
				value = InterpolateVertices(point, center, vertex3, vertex4);
			}
		}
		else if (point.Y < cellPoint.Y)
		{
			if (!TryGetGridVertex(new Point(cell.X, cell.Y + 1), out var vertex5, ref context))
			{
				return false;
			}
			if (!TryGetGridVertex(new Point(cell.X + 1, cell.Y), out var vertex6, ref context))
			{
				return false;
			}
			value = InterpolateVertices(point, center, vertex5, vertex6);
		}
		else
		{
			if (!TryGetGridVertex(new Point(cell.X, cell.Y - 1), out var vertex7, ref context))
			{
				return false;
			}
			if (!TryGetGridVertex(new Point(cell.X + 1, cell.Y), out var vertex8, ref context))
			{
				return false;
			}
			value = InterpolateVertices(point, center, vertex7, vertex8);
		}
		return true;
	}

	private static bool TryGetGridVertex(Point cell, out GridVertex vertex, ref GridLookupContext context)
	{
		// The cache key is the cell's column and row as text, so the same dictionary can be shared
		// across calls and samplers for one grid.
		string key = $"{cell.X},{cell.Y}";
		vertex = null;
		// A cached hit is returned without reading the raster again; a null cache turns caching
		// off.
		if (context.Cache != null && context.Cache.ContainsKey(key))
		{
			context.Cache.TryGetValue(key, out vertex);
			return true;
		}
		TGIS_Point location = context.Grid.CellToPoint(cell.X, cell.Y);
		// Cells whose pixel read fails are not cached, so a later lookup of the same cell reads
		// the raster again.
		if (VectorLayerExtensions.TryGetPixelValue(context.Grid.LayerPixel(), location, out var z))
		{
			vertex = new GridVertex(location, (float)z);
			context.Cache?.Add(key, vertex);
			return true;
		}
		return false;
	}
}
/// <summary>
/// A location with a float elevation, used as a triangle corner in TriangleSampler's interpolation.
/// </summary>
internal class GridVertex
{
	internal long Uid;

	/// <summary>
	/// Row and Column are set only by the row/column constructor.
	/// </summary>
	internal int Row;

	internal int Column;

	internal TGIS_Point Location;

	internal float ElevationValue;

	private bool isValid;

	private bool isBoundary;

	internal float Elevation => ElevationValue;

	public bool IsValid
	{
		get
		{
			return isValid;
		}
		internal set
		{
			isValid = value;
		}
	}

	internal bool IsBoundary
	{
		get
		{
			return isBoundary;
		}
		set
		{
			isBoundary = value;
		}
	}

	internal GridVertex(TGIS_Shape shape)
	{
		Uid = shape.Uid;
		// Polygons are represented by their centroid, other shapes by their first point.
		if (shape.ShapeType == TGIS_ShapeType.Polygon)
		{
			Location = shape.Centroid();
		}
		else
		{
			Location = shape.GetPoint(0, 0);
		}
	}

	public GridVertex(TGIS_Point location)
	{
		Location = location;
	}

	/// <summary>
	/// The only constructor that marks the vertex valid; the others leave IsValid false.
	/// </summary>
	public GridVertex(TGIS_Point location, float value)
	{
		Location = location;
		ElevationValue = value;
		IsValid = true;
	}

	internal GridVertex(int row, int column, float value)
	{
		Row = row;
		Column = column;
		ElevationValue = value;
	}

	/// <summary>
	/// Replaces Location with its conversion between the two coordinate systems; the other fields
	/// are unchanged.
	/// </summary>
	internal void Reproject(TGIS_CSCoordinateSystem source, TGIS_CSCoordinateSystem target)
	{
		Location = source.ToCS(target, Location);
	}
}
/// <summary>
/// One outer ring of a MultiRingShape with the island and hole parts nested directly in it, plus
/// lazily built inward-buffered copies for tests that should keep clear of the edges.
/// </summary>
internal class ShapeRing
{
	internal MultiRingShape Owner;

	internal long PartUid;

	internal long RingId;

	internal double BufferSize;

	internal bool IsClockwise;

	internal double CellOriginX;

	internal double CellOriginY;

	internal double CellStepX;

	internal double CellStepY;

	private TGIS_ShapePolygon outerPolygon;

	private List<TGIS_ShapePolygon> holes;

	private List<TGIS_ShapePolygon> islands;

	private TGIS_ShapePolygon bufferedOuter;

	private List<TGIS_ShapePolygon> bufferedHoles;

	private List<TGIS_ShapePolygon> bufferedIslands;

	/// <summary>
	/// Raw point lists of the outer ring followed by each island and hole in insertion order; sized
	/// once by StartRing.
	/// </summary>
	private List<TGIS_Point>[] partPoints;

	private int partCount;

	private TGIS_Extent extent;

	private TGIS_ShapePolygon polygon;

	private TGIS_ShapePolygon bufferedPolygon;

	public TGIS_Extent Extent()
	{
		return extent;
	}

	/// <summary>
	/// Built on first use and cached; a ring with no islands or holes reuses the outer polygon
	/// itself.
	/// </summary>
	public TGIS_ShapePolygon Polygon()
	{
		if (polygon == null)
		{
			BuildPolygon();
		}
		return polygon;
	}

	/// <summary>
	/// Built on first use. Calling this also creates the buffered island and hole lists that
	/// IsPointInsideBuffered needs, so it has to run before any buffered test or that test returns
	/// false.
	/// </summary>
	public TGIS_ShapePolygon BufferedPolygon()
	{
		if (bufferedPolygon == null)
		{
			BuildBuffers();
		}
		return bufferedPolygon;
	}

	internal ShapeRing(MultiRingShape owner)
	{
		Owner = owner;
		holes = new List<TGIS_ShapePolygon>();
		islands = new List<TGIS_ShapePolygon>();
	}

	private void BuildPolygon()
	{
		if (holes.Count == 0 && islands.Count == 0)
		{
			polygon = outerPolygon;
			return;
		}
		polygon = new TGIS_ShapePolygon();
		AppHelpers.SetShapeParts(polygon, partPoints);
	}

	private void BuildBuffers()
	{
		// Negative sizes are rejected here as well as zero.
		if (BufferSize <= 0.0)
		{
			throw new Exception("Buffer size cannot be zero: " + BufferSize);
		}
		try
		{
			TGIS_Topology topology = new TGIS_Topology();
			// The whole polygon is shrunk by BufferSize; if the buffer yields no shape, the
			// unbuffered polygon is used instead.
			bufferedPolygon = topology.MakeBuffer(Polygon(), 0.0 - BufferSize)?.AsPolygon();
			if (bufferedPolygon == null)
			{
				bufferedPolygon = Polygon();
			}
			bufferedIslands = new List<TGIS_ShapePolygon>();
			bufferedHoles = new List<TGIS_ShapePolygon>();
			// The outer ring and islands shrink inward while holes grow, so the buffered area
			// moves away from every edge. A shrunk island can become null and is stored as null.
			bufferedOuter = topology.MakeBuffer(outerPolygon, 0.0 - BufferSize)?.AsPolygon();
			for (int i = 0; i < islands.Count; i++)
			{
				TGIS_ShapePolygon item = topology.MakeBuffer(islands[i], 0.0 - BufferSize)?.AsPolygon();
				bufferedIslands.Add(item);
			}
			for (int j = 0; j < holes.Count; j++)
			{
				TGIS_ShapePolygon item2 = topology.MakeBuffer(holes[j], BufferSize).AsPolygon();
				bufferedHoles.Add(item2);
			}
		}
		catch (Exception ex)
		{
			// An exception here is only written to the console, so the buffered lists can be left
			// partly filled.
			Console.WriteLine("Error making buffer: " + ex.Message);
		}
	}

	internal void Reset()
	{
		holes.Clear();
		islands.Clear();
		outerPolygon = null;
		if (bufferedHoles != null)
		{
			bufferedHoles.Clear();
		}
		if (bufferedIslands != null)
		{
			bufferedIslands.Clear();
		}
	}

	internal void SetOuterShape(TGIS_Shape shape)
	{
		outerPolygon = shape.AsPolygon();
		extent = outerPolygon.Extent;
	}

	/// <summary>
	/// capacity must cover the outer ring plus every island and hole added later, since AddIsland
	/// and AddHole write into the next free slot of partPoints.
	/// </summary>
	internal void StartRing(List<TGIS_Point> points, int capacity)
	{
		TGIS_ShapePolygon shape = new TGIS_ShapePolygon();
		AppHelpers.SetShapePoints(shape, points.ToArray());
		SetOuterShape(shape);
		partPoints = new List<TGIS_Point>[capacity];
		partPoints[0] = points;
		partCount = 1;
	}

	internal void AddIsland(List<TGIS_Point> points)
	{
		TGIS_ShapePolygon shape = new TGIS_ShapePolygon();
		AppHelpers.SetShapePoints(shape, points.ToArray());
		islands.Add(shape);
		partPoints[partCount] = points;
		partCount++;
	}

	internal void AddHole(List<TGIS_Point> points)
	{
		// Reverses the caller's list in place; the reversed list is what partPoints keeps for the
		// combined polygon.
		points.Reverse();
		TGIS_ShapePolygon shape = new TGIS_ShapePolygon();
		AppHelpers.SetShapePoints(shape, points.ToArray());
		holes.Add(shape);
		partPoints[partCount] = points;
		partCount++;
	}

	/// <summary>
	/// Islands are tested first so a point in an island counts as inside even when a hole surrounds
	/// it. The cheap extent test runs before each full polygon test.
	/// </summary>
	internal bool IsPointInside(TGIS_Point point)
	{
		for (int i = 0; i < islands.Count; i++)
		{
			if (TGIS_Utils.GisIsPointInsideExtent(point, islands[i].Extent) && TGIS_Utils.GisIsPointInsidePolygon(point, islands[i]))
			{
				return true;
			}
		}
		if (holes.Count > 0)
		{
			for (int j = 0; j < holes.Count; j++)
			{
				if (TGIS_Utils.GisIsPointInsideExtent(point, holes[j].Extent) && TGIS_Utils.GisIsPointInsidePolygon(point, holes[j]))
				{
					return false;
				}
			}
		}
		if (!TGIS_Utils.GisIsPointInsideExtent(point, outerPolygon.Extent))
		{
			return false;
		}
		return TGIS_Utils.GisIsPointInsidePolygon(point, outerPolygon);
	}

	internal bool IsPointInsideBuffered(TGIS_Point point)
	{
		if (bufferedIslands != null && bufferedHoles != null)
		{
			for (int i = 0; i < bufferedIslands.Count; i++)
			{
				if (bufferedIslands[i] != null && TGIS_Utils.GisIsPointInsideExtent(point, bufferedIslands[i].Extent) && TGIS_Utils.GisIsPointInsidePolygon(point, bufferedIslands[i]))
				{
					return true;
				}
			}
			if (bufferedHoles.Count > 0)
			{
				for (int j = 0; j < bufferedHoles.Count; j++)
				{
					if (TGIS_Utils.GisIsPointInsideExtent(point, bufferedHoles[j].Extent) && TGIS_Utils.GisIsPointInsidePolygon(point, bufferedHoles[j]))
					{
						return false;
					}
				}
			}
			if (bufferedOuter == null || !TGIS_Utils.GisIsPointInsideExtent(point, bufferedOuter.Extent))
			{
				return false;
			}
			return TGIS_Utils.GisIsPointInsidePolygon(point, bufferedOuter);
		}
		return false;
	}

	/// <summary>
	/// Moves the point back by the cell origin offset, then walks up to 5 cell steps, with the Y
	/// direction mirrored when IsClockwise is false, stopping at the first position inside the
	/// buffered area. Example, clockwise, origin (1,1), step (0.5,0.5), from (10,10): start (9,9),
	/// then tries (9.5,9.5), (10,10) and so on. On failure point is left at the fifth position.
	/// </summary>
	internal bool TryStepOut(ref TGIS_Point point)
	{
		double x = point.X;
		double y = point.Y;
		if (IsClockwise)
		{
			x -= CellOriginX;
			y -= CellOriginY;
		}
		else
		{
			x -= CellOriginX;
			y += CellOriginY;
		}
		for (int i = 0; i < 5; i++)
		{
			if (IsClockwise)
			{
				x += CellStepX;
				y += CellStepY;
			}
			else
			{
				x += CellStepX;
				y -= CellStepY;
			}
			point = new TGIS_Point(x, y);
			if (IsPointInsideBuffered(point))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same walk as TryStepOut in the opposite direction and without the origin offset; point is
	/// updated on every step.
	/// </summary>
	internal bool TryStepBack(ref TGIS_Point point)
	{
		double x = point.X;
		double y = point.Y;
		for (int i = 0; i < 5; i++)
		{
			if (IsClockwise)
			{
				x -= CellStepX;
				y -= CellStepY;
			}
			else
			{
				x -= CellStepX;
				y += CellStepY;
			}
			point = new TGIS_Point(x, y);
			if (IsPointInsideBuffered(point))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Intersects the arc with the ring and reduces each piece to its chord from first to last
	/// point. Example with maxLength 10: a 4-long chord adds its midpoint, a 7-long chord adds both
	/// ends, a 12-long chord is skipped. Chords whose bounding box already holds a point from
	/// existing are skipped too; points added in this call are not added to existing.
	/// </summary>
	internal List<TGIS_Point> ExtractBoundaryPoints(bool useBuffered, TGIS_ShapeArc arc, double maxLength, List<TGIS_Point> existing)
	{
		TGIS_Shape shape = ((!useBuffered) ? Polygon() : BufferedPolygon());
		List<TGIS_Point> points = new List<TGIS_Point>();
		shape = arc.Intersection(shape);
		if (shape == null)
		{
			return points;
		}
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i].Count < 2)
			{
				continue;
			}
			TGIS_Point start = parts[i][0];
			TGIS_Point end = parts[i][parts[i].Count - 1];
			double length = TGIS_Utils.GisPoint2Point(start, end);
			if (!(length > maxLength) && !AnyPointInBox(existing, start, end))
			{
				if (length <= maxLength / 2.0)
				{
					TGIS_Point midpoint = new TGIS_Point((start.X + end.X) / 2.0, (start.Y + end.Y) / 2.0);
					points.Add(midpoint);
				}
				else
				{
					points.Add(start);
					points.Add(end);
				}
			}
		}
		return points;
	}

	/// <summary>
	/// Box bounds are inclusive, and the corners can be given in any order.
	/// </summary>
	private bool AnyPointInBox(List<TGIS_Point> points, TGIS_Point corner1, TGIS_Point corner2)
	{
		double maxX;
		double minX;
		if (corner1.X > corner2.X)
		{
			maxX = corner1.X;
			minX = corner2.X;
		}
		else
		{
			maxX = corner2.X;
			minX = corner1.X;
		}
		double maxY;
		double minY;
		if (corner1.Y > corner2.Y)
		{
			maxY = corner1.Y;
			minY = corner2.Y;
		}
		else
		{
			maxY = corner2.Y;
			minY = corner1.Y;
		}
		for (int i = 0; i < points.Count; i++)
		{
			if (!(points[i].X < minX) && !(points[i].X > maxX) && !(points[i].Y < minY) && !(points[i].Y > maxY))
			{
				return true;
			}
		}
		return false;
	}
}
internal class MultiRingShape
{
	internal long Uid;

	internal string Label;

	internal double RimElevation;

	internal double InvertElevation;

	internal int Kind;

	internal double MaxDepth;

	internal double SurfaceArea;

	internal double Score;

	internal double Weight;

	internal List<ShapeRing> Rings;

	private int index;

	internal int Index()
	{
		return index;
	}

	internal MultiRingShape(TGIS_Shape shape, int index)
	{
		this.index = index;
		Uid = shape.Uid;
		Label = AppHelpers.GetShapeFieldString(shape, MeshBuilder.SampleFields()[0].ShortName);
		InvertElevation = AppHelpers.ToDoubleOrZero(shape.GetField(MeshBuilder.SampleFields()[1].ShortName));
		RimElevation = AppHelpers.ToDoubleOrZero(shape.GetField(MeshBuilder.SampleFields()[2].ShortName));
		MaxDepth = Convert.ToDouble(shape.GetField(MeshBuilder.SampleFields()[4].ShortName));
		SurfaceArea = Convert.ToDouble(shape.GetField(MeshBuilder.SampleFields()[5].ShortName));
		Kind = AppHelpers.ToIntOrZero(shape.GetField(MeshBuilder.SampleFields()[3].ShortName));
		BuildRings(shape.AsPolygon());
	}

	internal MultiRingShape(TGIS_Shape shape)
	{
		Uid = shape.Uid;
		BuildRings(shape.AsPolygon());
	}

	/// <summary>
	/// For multi-part polygons, topology.PartStatus classifies each part and names its parent; the
	/// code treats status 0 as an outer ring, 1 as an island and -1 as a hole. Each outer part
	/// becomes a ShapeRing holding only the children listed directly under it, and parts with other
	/// statuses are ignored. A single-part polygon becomes one ring without partPoints.
	/// </summary>
	private void BuildRings(TGIS_ShapePolygon polygon)
	{
		int partCount = polygon.GetNumParts();
		Rings = new List<ShapeRing>();
		if (partCount > 1)
		{
			List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(polygon);
			TGIS_Topology topology = new TGIS_Topology();
			List<int>[] children = new List<int>[partCount];
			int[] statuses = new int[partCount];
			for (int i = 0; i < children.Length; i++)
			{
				children[i] = new List<int>();
				// -999 marks parts not yet classified; every entry is overwritten in the next
				// loop.
				statuses[i] = -999;
			}
			for (int j = 0; j < partCount; j++)
			{
				int parent = 0;
				int status = (statuses[j] = topology.PartStatus(polygon, j, ref parent));
				if (status == 0)
				{
					continue;
				}
				if (status == 1)
				{
					children[parent].Add(j);
				}
				else if (status == -1)
				{
					children[parent].Add(j);
				}
			}
			for (int k = 0; k < statuses.Length; k++)
			{
				if (statuses[k] != 0)
				{
					continue;
				}
				ShapeRing ring = new ShapeRing(this);
				Rings.Add(ring);
				ring.StartRing(parts[k], children[k].Count + 1);
				for (int l = 0; l < children[k].Count; l++)
				{
					int child = children[k][l];
					if (statuses[child] == 1)
					{
						ring.AddIsland(parts[child]);
					}
					else if (statuses[child] == -1)
					{
						ring.AddHole(parts[child]);
					}
				}
			}
			return;
		}
		ShapeRing singleRing = new ShapeRing(this);
		singleRing.SetOuterShape(polygon);
		Rings.Add(singleRing);
	}

	/// <summary>
	/// True when any ring contains the point, using the unbuffered geometry.
	/// </summary>
	internal bool ContainsPoint(TGIS_Point point)
	{
		for (int i = 0; i < Rings.Count; i++)
		{
			if (Rings[i].IsPointInside(point))
			{
				return true;
			}
		}
		return false;
	}

	internal void ResetRings()
	{
		for (int i = 0; i < Rings.Count; i++)
		{
			Rings[i].Reset();
		}
	}
}
/// <summary>
/// A named location with optional size; the constructor starts Uid at -1 and both sizes at zero.
/// </summary>
[DebuggerDisplay("{Name}, Uid={Uid}")]
internal class NamedPoint
{
	internal string Name;

	internal TGIS_Point Location;

	internal long Uid;

	internal double Width;

	internal double Height;

	internal NamedPoint()
	{
		Uid = -1L;
		Width = 0.0;
		Height = 0.0;
	}
}
