/*
 * Extension methods that edit shape geometry in place (rounding, densifying, rotating,
 * reprojecting, cleaning rings, joining parts), measure it, encode it as a header plus WKB byte
 * blob, and push shape edits into project model objects and a property grid. Many geometry edits
 * follow one pattern: read every part into point lists with AppHelpers.GetShapeParts, rewrite the
 * lists, then write them back with SetShapeParts, often only when something changed. Union and
 * intersection run on a worker task with a time limit scaled from part and point counts, after the
 * topology tolerance is tightened for geographic coordinate systems. Several methods read
 * AppContext.MainForm and its project, so they need that global state in place. Each
 * Lock(TGIS_Lock.Projection) here is matched by an Unlock within the same method.
 */
using TatukGIS.NDK;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CustomProperty = PCSWMM.CustomProperty;
using FieldDefinition = FieldCatalog.FieldDefinition;
using LyrProp = PCSWMM.LyrProp;
using TBaseNode = PCSWMM.TBaseNode;
using TLink = PCSWMM.TLink;
using TObject = PCSWMM.TObject;
using TProject = PCSWMM.TProject;
using TStreet = PCSWMM.TStreet;
using TSubcatch = PCSWMM.TSubcatch;
using TTransect = PCSWMM.TTransect;

internal static class ShapeExtensions
{
	/// <summary>
	/// A shape counts as elongated when its length exceeds six times the square root of its area;
	/// shapes with fewer than six vertices never do. Example: area 100 gives a limit of 10 * 6 =
	/// 60, so length 61 returns true and length 60 returns false.
	/// </summary>
	internal static bool IsElongated(this TGIS_Shape shape)
	{
		if (shape.GetNumPoints() < 6)
		{
			return false;
		}
		double area = shape.Area();
		double length = shape.Length();
		double limit = Math.Sqrt(area) * 6.0;
		if (length > limit)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Works only on polygons, in two passes: first it drops rings (and holes) smaller than
	/// minArea, then it removes near-duplicate and backtracking vertices from each part using
	/// tolerance. Any other shape type is left untouched.
	/// </summary>
	internal static void RemoveSmallRings(this TGIS_Shape shape, double minArea = 0.01, double tolerance = 0.0)
	{
		CleanOptions options = default(CleanOptions);
		options.Tolerance = tolerance;
		if (shape is TGIS_ShapePolygon)
		{
			TGIS_Shape ringShape = new TGIS_ShapePolygon();
			bool changed = false;
			// A non-positive minArea skips the area pass, but the vertex cleanup below still runs.
			if (minArea > 0.0)
			{
				List<PolygonRing> rings = PolygonEditor.BuildRings(shape, out var _);
				for (int i = 0; i < rings.Count; i++)
				{
					// The ring is copied into the scratch polygon only so that its area can be
					// measured with Area().
					rings[i].WriteTo(ringShape, false);
					if (ringShape.Area() < minArea)
					{
						// The entry is set to null rather than removed, so indexes stay stable
						// during the loop; WriteRingsToShape then receives the list with those
						// null slots.
						rings[i] = null;
						changed = true;
					}
					else if (rings[i].RemoveSmallHoles(minArea))
					{
						changed = true;
					}
				}
				if (changed)
				{
					PolygonEditor.WriteRingsToShape(shape, rings);
				}
			}
			// Reset so the second pass writes the parts back only when the cleanup itself changed
			// something.
			changed = false;
			List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
			for (int j = 0; j < parts.Length; j++)
			{
				int count = parts[j].Count;
				// CleanRing edits the list in place and returns null once fewer than three points
				// remain; either a null or a shorter list counts as a change.
				parts[j] = CleanRing(parts[j], ref options);
				if (parts[j] == null || parts[j].Count < count)
				{
					changed = true;
				}
			}
			if (changed)
			{
				AppHelpers.SetShapeParts(shape, parts);
			}
		}
	}

	/// <summary>
	/// Same as the overload with an out status, but the status from BuildRings is discarded.
	/// </summary>
	internal static List<PolygonRing> SplitIntoRings(this TGIS_Shape shape)
	{
		bool status;
		return PolygonEditor.BuildRings(shape, out status);
	}

	/// <summary>
	/// Rounds every vertex of every part to the given number of decimals; a null shape returns
	/// null.
	/// </summary>
	internal static TGIS_Shape RoundCoordinates(this TGIS_Shape shape, int decimals, bool asNewPolygon = false)
	{
		if (shape == null)
		{
			return null;
		}
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
		for (int i = 0; i < parts.Length; i++)
		{
			for (int j = 0; j < parts[i].Count; j++)
			{
				TGIS_Point point = parts[i][j];
				// Math.Round uses round-half-to-even by default, so with decimals 0 a coordinate
				// of 2.5 becomes 2 and 3.5 becomes 4.
				parts[i][j] = new TGIS_Point(Math.Round(point.X, decimals), Math.Round(point.Y, decimals));
			}
		}
		// With asNewPolygon the rounded parts go into a fresh polygon and SetShapeParts is never
		// called on the original shape.
		if (asNewPolygon)
		{
			TGIS_ShapePolygon polygon = new TGIS_ShapePolygon();
			AppHelpers.SetShapeParts(polygon, parts);
			return polygon;
		}
		AppHelpers.SetShapeParts(shape, parts);
		return shape;
	}

	/// <summary>
	/// Picks a value by the XSection attribute: the vertical span of the named transect for
	/// IRREGULAR, the street's maximum transect depth for STREET, and otherwise Geom1 parsed as a
	/// number.
	/// </summary>
	internal static double GetSectionWidth(this TGIS_Shape shape)
	{
		TransectContext context = default(TransectContext);
		context.MainForm = AppContext.MainForm;
		double result;
		string section = AppHelpers.GetShapeFieldString(shape, "XSection");
		if (AppHelpers.EqualsIgnoreCaseTrimmed(section, "IRREGULAR"))
		{
			result = GetTransectDepth(AppHelpers.GetShapeFieldString(shape, "Transect"), ref context);
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(section, "STREET"))
		{
			TStreet street = context.MainForm.GetProject().FindStreet(AppHelpers.GetShapeFieldString(shape, "STREET"));
			// A street name with no match in the project gives 0 instead of failing.
			result = ((street != null) ? street.GetTransectMaxDepth() : 0.0);
		}
		else
		{
			// ParseDoubleOrZero makes an empty or non-numeric Geom1 yield 0.
			result = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Geom1"));
		}
		return result;
	}

	/// <summary>
	/// True for STREET or IRREGULAR sections, compared trimmed and case-insensitively, the same
	/// tests GetSectionWidth uses to leave the Geom1 path.
	/// </summary>
	internal static bool HasCustomSection(this TGIS_Shape shape)
	{
		string section = AppHelpers.GetShapeFieldString(shape, "XSection");
		if (AppHelpers.EqualsIgnoreCaseTrimmed(section, "STREET"))
		{
			return true;
		}
		return AppHelpers.EqualsIgnoreCaseTrimmed(section, "IRREGULAR");
	}

	/// <summary>
	/// Polygons use their centroid; every other type uses the first vertex of the first part. The
	/// optional Lock/Unlock pair wraps both reads so it always balances.
	/// </summary>
	internal static TGIS_Point GetReferencePoint(this TGIS_Shape shape, bool lockProjection = false)
	{
		if (lockProjection)
		{
			shape.Lock(TGIS_Lock.Projection);
		}
		TGIS_Point result;
		if (shape is TGIS_ShapePolygon)
		{
			result = shape.Centroid();
		}
		else
		{
			result = shape.GetPoint(0, 0);
		}
		if (lockProjection)
		{
			shape.Unlock();
		}
		return result;
	}

	/// <summary>
	/// Inserts vertices so no gap on any part is wider than 1.2 times spacing. A null shape, a
	/// non-positive spacing and parts with fewer than two points are left alone.
	/// </summary>
	internal static void Densify(this TGIS_Shape shape, double spacing)
	{
		if (shape == null || spacing <= 0.0)
		{
			return;
		}
		bool changed = false;
		// Example with spacing 10: maxGap is 12, and a 25-long segment gets points at 10 and 20
		// because 15 > 12 remains after the first step, then 5 remains, so the end point follows.
		double maxGap = spacing * 1.2;
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i].Count < 2)
			{
				continue;
			}
			List<TGIS_Point> densified = new List<TGIS_Point>();
			TGIS_Point current = parts[i][0];
			densified.Add(current);
			bool partChanged = false;
			for (int j = 1; j < parts[i].Count; j++)
			{
				TGIS_Point next = parts[i][j];
				double distance = TGIS_Utils.GisPoint2Point(current, next);
				// The unit direction is taken once per segment from its start, so every inserted
				// point lies on the original segment.
				double stepX = (next.X - current.X) / distance;
				double stepY = (next.Y - current.Y) / distance;
				// Each step moves current spacing closer to next, so the remaining gap shrinks
				// until it is at most maxGap and the loop ends.
				while (TGIS_Utils.GisPoint2Point(current, next) > maxGap)
				{
					current = new TGIS_Point(current.X + stepX * spacing, current.Y + stepY * spacing);
					densified.Add(current);
					partChanged = true;
				}
				densified.Add(next);
				current = next;
			}
			// Parts that needed no new points keep their original list, and the shape is rewritten
			// only if at least one part changed.
			if (partChanged)
			{
				changed = true;
				parts[i] = densified;
			}
		}
		if (changed)
		{
			AppHelpers.SetShapeParts(shape, parts);
		}
	}

	/// <summary>
	/// Reads the centroid between Lock(Projection) and Unlock; the same pairing is used by the
	/// length and area helpers below.
	/// </summary>
	internal static TGIS_Point GetCentroidLocked(this TGIS_Shape shape)
	{
		shape.Lock(TGIS_Lock.Projection);
		TGIS_Point result = shape.Centroid();
		shape.Unlock();
		return result;
	}

	internal static double GetLengthLocked(this TGIS_Shape shape)
	{
		shape.Lock(TGIS_Lock.Projection);
		double result = shape.Length();
		shape.Unlock();
		return result;
	}

	internal static double GetAreaLocked(this TGIS_Shape shape)
	{
		shape.Lock(TGIS_Lock.Projection);
		double result = shape.Area();
		shape.Unlock();
		return result;
	}

	/// <summary>
	/// Builds a byte array of three fixed header bytes, a flags byte, the layer's EPSG code, an
	/// optional extent and the shape's WKB. The shape must belong to a layer with a coordinate
	/// system, since its EPSG is read unconditionally.
	/// </summary>
	public static byte[] ToGeoPackageBytes(this TGIS_Shape shape)
	{
		object wkb = null;
		byte envelopeType = 0;
		using (TGIS_MemoryStream stream = new TGIS_MemoryStream())
		{
			stream.WriteByte(71);
			stream.WriteByte(80);
			stream.WriteByte(0);
			// Points never get an extent, whatever their dimension.
			if (shape.ShapeType == TGIS_ShapeType.Point)
			{
				envelopeType = 0;
			}
			else if (shape.Dimension == TGIS_DimensionType.XY)
			{
				envelopeType = 1;
			}
			else if (shape.Dimension == TGIS_DimensionType.XYZ)
			{
				envelopeType = 2;
			}
			else if (shape.Dimension == TGIS_DimensionType.XYM)
			{
				envelopeType = 3;
			}
			else if (shape.Dimension == TGIS_DimensionType.XYZM)
			{
				envelopeType = 4;
			}
			byte flags = 0;
			// An empty shape clears the envelope type and sets bit 0x10 in the flags.
			if (shape.IsEmpty)
			{
				envelopeType = 0;
				flags = (byte)(flags | 0x10u);
			}
			// The envelope type sits in bits 1 to 3 and bit 0 is always set; a non-empty XYZ shape
			// gives (2 << 1) | 1 = 5.
			flags = (byte)(flags | (envelopeType << 1));
			flags = (byte)(flags | 1u);
			stream.WriteByte(flags);
			stream.WriteInteger(((TGIS_LayerVector)shape.Layer).CS.EPSG);
			// Extents are written as XMin, XMax, YMin, YMax, then Z and/or M ranges by dimension:
			// 32 bytes for XY, 48 for XYZ or XYM, 64 for XYZM.
			if (!shape.IsEmpty && shape.ShapeType != TGIS_ShapeType.Point)
			{
				TGIS_Extent3D extent3D = shape.Extent3D;
				stream.WriteDouble(extent3D.XMin, 8);
				stream.WriteDouble(extent3D.XMax, 8);
				stream.WriteDouble(extent3D.YMin, 8);
				stream.WriteDouble(extent3D.YMax, 8);
				if (shape.Dimension == TGIS_DimensionType.XYZ)
				{
					stream.WriteDouble(extent3D.ZMin, 8);
					stream.WriteDouble(extent3D.ZMax, 8);
				}
				else if (shape.Dimension == TGIS_DimensionType.XYM)
				{
					stream.WriteDouble(extent3D.MMin, 8);
					stream.WriteDouble(extent3D.MMax, 8);
				}
				else if (shape.Dimension == TGIS_DimensionType.XYZM)
				{
					stream.WriteDouble(extent3D.ZMin, 8);
					stream.WriteDouble(extent3D.ZMax, 8);
					stream.WriteDouble(extent3D.MMin, 8);
					stream.WriteDouble(extent3D.MMax, 8);
				}
			}
			shape.ExportToWKB(ref wkb);
			byte[] wkbBytes = wkb as byte[];
			// If ExportToWKB does not produce a byte array, a length of 0 is written, so the blob
			// ends after the header.
			stream.Write(wkbBytes, wkbBytes != null ? wkbBytes.Length : 0);
			byte[] result = new byte[(int)stream.Length];
			// The stream is rewound and copied out whole because the writes above left its
			// position at the end.
			stream.Position = 0L;
			stream.Read(result, 0, (int)stream.Length);
			return result;
		}
	}

	/// <summary>
	/// Reads the Name attribute through the shared field helper.
	/// </summary>
	internal static string GetName(this TGIS_Shape shape)
	{
		return AppHelpers.GetShapeFieldString(shape, "Name");
	}

	/// <summary>
	/// If the first segment (taken from points[1] to points[0]) crosses the last segment, reverses
	/// the interior vertex order while keeping both end points in place. Fewer than four points are
	/// ignored.
	/// </summary>
	internal static void ReverseRingIfCrossing(this TGIS_Shape shape)
	{
		List<TGIS_Point> points = AppHelpers.GetShapePoints(shape);
		if (points.Count < 4)
		{
			return;
		}
		TGIS_Shape startSegment = new TGIS_ShapeArc();
		AppHelpers.SetShapeLine(startSegment, points[1], points[0]);
		TGIS_Shape endSegment = new TGIS_ShapeArc();
		AppHelpers.SetShapeLine(endSegment, points[points.Count - 2], points[points.Count - 1]);
		TGIS_PointList crossings = startSegment.GetCrossings(endSegment);
		if (crossings != null && crossings.Count > 0)
		{
			// Example: P0,P1,P2,P3,P4 reversed is P4,P3,P2,P1,P0, and swapping the ends gives
			// P0,P3,P2,P1,P4.
			points.Reverse();
			TGIS_Point first = points[0];
			points[0] = points[points.Count - 1];
			points[points.Count - 1] = first;
			AppHelpers.SetShapePoints(shape, points.ToArray());
		}
	}

	/// <summary>
	/// Delegates to the shared topology's Contains test with this shape as the container.
	/// </summary>
	internal static bool ContainsShape(this TGIS_Shape shape, TGIS_Shape other)
	{
		return AppHelpers.SharedTopology().Contains(shape, other);
	}

	/// <summary>
	/// Returns whether the two shapes touch and, through common and commonLength, their shared
	/// linework and its length. Null inputs or any exception give false with common null and length
	/// 0.
	/// </summary>
	internal static bool TryMergeShapes(this TGIS_Shape shape, TGIS_Shape other, out TGIS_Shape common, out double commonLength, bool snapFirst = false)
	{
		common = null;
		commonLength = 0.0;
		if (shape != null && other != null)
		{
			try
			{
				commonLength = 0.0;
				bool touching = AppHelpers.SharedTopology().Touch(shape, other);
				// Shapes the topology does not report as touching still count when their distance
				// is exactly zero.
				if (!touching && shape.Distance2Shape(other) == 0.0)
				{
					touching = true;
				}
				if (touching)
				{
					TGIS_Shape shapeArc = shape.AsArc();
					TGIS_ShapeArc otherArc = other.AsArc();
					if (snapFirst)
					{
						// SnapArcToShape moves vertices of otherArc onto shapeArc before the
						// intersection, so only otherArc is edited.
						SnapArcToShape(shapeArc, otherArc, AppHelpers.SharedTopology().Tolerance);
						common = AppHelpers.SharedTopology().Combine(shapeArc, otherArc, TGIS_TopologyCombineType.Intersection);
					}
					else
					{
						common = AppHelpers.SharedTopology().Combine(shapeArc, otherArc, TGIS_TopologyCombineType.Intersection);
						// Without snapFirst, snapping is tried only when the plain intersection is
						// null, and the intersection is retried only if some vertex actually
						// moved.
						if (common == null && SnapArcToShape(shapeArc, otherArc, AppHelpers.SharedTopology().Tolerance))
						{
							common = AppHelpers.SharedTopology().Combine(shapeArc, otherArc, TGIS_TopologyCombineType.Intersection);
						}
					}
					if (common != null)
					{
						commonLength = common.Length();
					}
					else
					{
						// With no common geometry the length falls back to one shared edge found
						// by vertex matching; note other is passed as the first shape there.
						commonLength = GetNearestVertexGap(other, shape, AppHelpers.SharedTopology().Tolerance);
					}
				}
				// The result reflects touching only, so true can come with a null common and a
				// zero length.
				return touching;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Densifies arc, then moves each of its vertices lying within tolerance of this shape onto the
	/// snap point found there. Returns true when at least one vertex moved.
	/// </summary>
	internal static bool SnapArcToShape(this TGIS_Shape shape, TGIS_ShapeArc arc, double tolerance)
	{
		bool result = false;
		int count = arc.GetNumPoints();
		// The step aims for at least 100 pieces, or ten per original vertex: an arc of 5 vertices
		// and length 200 gives max(50, 100) = 100 and a step of 2.
		count = Math.Max(count * 10, 100);
		double step = arc.Length() / (double)count;
		arc.Densify(step);
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(arc);
		for (int i = 0; i < parts.Length; i++)
		{
			count = parts[i].Count;
			for (int j = 0; j < count; j++)
			{
				double distance = shape.Distance(parts[i][j], 0.0);
				// Vertices farther than tolerance are left where they are without looking for a
				// snap point.
				if (!(distance <= tolerance))
				{
					continue;
				}
				TGIS_Point snapPoint = shape.FindSnapPoint(parts[i][j], tolerance, out var found, out var _);
				if (found)
				{
					parts[i][j] = snapPoint;
					result = true;
				}
			}
		}
		if (result)
		{
			AppHelpers.SetShapeParts(arc, parts);
		}
		return result;
	}

	/// <summary>
	/// Writes false into the FGeometryChanged private field declared on TGIS_Shape through
	/// reflection, so it depends on that field name existing in the library.
	/// </summary>
	public static void NotifyGeometryChanged(this TGIS_Shape shape)
	{
		AppHelpers.SetPrivateFieldValue(shape, "FGeometryChanged", typeof(TGIS_Shape), false);
	}

	/// <summary>
	/// Finds the first vertex of other lying within tolerance of a vertex of this shape, then
	/// returns the length of an edge both shapes share at that vertex, or 0 when there is none.
	/// Example: two squares sharing the edge from (0,0) to (0,10) give 10.
	/// </summary>
	internal static double GetNearestVertexGap(this TGIS_Shape shape, TGIS_Shape other, double tolerance = 1E-08)
	{
		double result = 0.0;
		List<TGIS_Point> shapePoints = new List<TGIS_Point>();
		List<TGIS_Point> otherPoints = new List<TGIS_Point>();
		int numPoints = shape.GetNumPoints();
		for (int i = 0; i < numPoints; i++)
		{
			TGIS_Point point = shape.GetPoint(0, i);
			shapePoints.Add(point);
		}
		int notFound = -1;
		int otherIndex = -1;
		int matchIndex = notFound;
		numPoints = other.GetNumPoints();
		for (int j = 0; j < numPoints; j++)
		{
			TGIS_Point otherPoint = other.GetPoint(0, j);
			otherPoints.Add(otherPoint);
			// The continue comes after the Add, so otherPoints still collects every vertex once a
			// match has been found.
			if (matchIndex >= 0)
			{
				continue;
			}
			int k;
			for (k = 0; k < shapePoints.Count; k++)
			{
				TGIS_Point shapePoint = shapePoints[k];
				// The inner loop stops at the first vertex of this shape within tolerance; k equal
				// to Count means no match.
				if (!(TGIS_Utils.GisPoint2Point(shapePoint, otherPoint) >= tolerance))
				{
					break;
				}
			}
			if (k < shapePoints.Count)
			{
				matchIndex = k;
				otherIndex = otherPoints.Count - 1;
			}
		}
		if (matchIndex < 0)
		{
			return result;
		}
		TGIS_Point matchPoint = shapePoints[matchIndex];
		int neighbourIndex = matchIndex - 1;
		// Stepping back from the first vertex wraps to the last one.
		if (neighbourIndex < 0)
		{
			neighbourIndex = shapePoints.Count - 1;
			TGIS_Point lastPoint = shapePoints[neighbourIndex];
			// On a closed ring the last vertex repeats the first, so the step goes one further
			// back to reach a real neighbour.
			if (TGIS_Utils.GisPoint2Point(lastPoint, matchPoint) < tolerance)
			{
				neighbourIndex--;
			}
		}
		TGIS_Point neighbour = shapePoints[neighbourIndex];
		// The previous neighbour of the match is compared first against the other shape's previous
		// and next vertices; the next neighbour is tried only after both fail.
		result = GetMatchingEdgeLength(otherPoints, otherIndex, true, neighbour, tolerance);
		if (result > 0.0)
		{
			return result;
		}
		result = GetMatchingEdgeLength(otherPoints, otherIndex, false, neighbour, tolerance);
		if (result > 0.0)
		{
			return result;
		}
		neighbourIndex = matchIndex + 1;
		if (neighbourIndex >= shapePoints.Count)
		{
			neighbourIndex = 0;
			neighbour = shapePoints[0];
			if (TGIS_Utils.GisPoint2Point(neighbour, matchPoint) < tolerance)
			{
				neighbourIndex++;
			}
		}
		neighbour = shapePoints[neighbourIndex];
		result = GetMatchingEdgeLength(otherPoints, otherIndex, true, neighbour, tolerance);
		if (result > 0.0)
		{
			return result;
		}
		result = GetMatchingEdgeLength(otherPoints, otherIndex, false, neighbour, tolerance);
		return result;
	}

	/// <summary>
	/// Looks at the vertex before (backward) or after index in points, wrapping past either end and
	/// skipping a closing duplicate of the start vertex. Returns the start-to-neighbour distance
	/// when that neighbour lies within tolerance of target, else 0.
	/// </summary>
	private static double GetMatchingEdgeLength(List<TGIS_Point> points, int index, bool backward, TGIS_Point target, double tolerance)
	{
		double result = 0.0;
		TGIS_Point start = points[index];
		int neighbourIndex;
		TGIS_Point neighbour;
		if (backward)
		{
			neighbourIndex = index - 1;
			if (neighbourIndex < 0)
			{
				neighbourIndex = points.Count - 1;
				neighbour = points[neighbourIndex];
				if (TGIS_Utils.GisPoint2Point(neighbour, start) < tolerance)
				{
					neighbourIndex--;
				}
			}
			neighbour = points[neighbourIndex];
			if (TGIS_Utils.GisPoint2Point(neighbour, target) < tolerance)
			{
				return TGIS_Utils.GisPoint2Point(neighbour, start);
			}
		}
		else
		{
			neighbourIndex = index + 1;
			if (neighbourIndex >= points.Count)
			{
				neighbourIndex = 0;
				neighbour = points[0];
				if (TGIS_Utils.GisPoint2Point(neighbour, start) < tolerance)
				{
					neighbourIndex++;
				}
			}
			neighbour = points[neighbourIndex];
			if (TGIS_Utils.GisPoint2Point(neighbour, target) < tolerance)
			{
				return TGIS_Utils.GisPoint2Point(neighbour, start);
			}
		}
		return result;
	}

	/// <summary>
	/// Only polygons can report true, and only when the topology's PartStatus for the part returns
	/// -1.
	/// </summary>
	internal static bool IsPartOutside(this TGIS_Shape shape, int part)
	{
		if (shape is TGIS_ShapePolygon polygon)
		{
			int partIndex = part;
			return new TGIS_Topology().PartStatus(polygon, part, ref partIndex) == -1;
		}
		return false;
	}

	/// <summary>
	/// Uses the projected extent whenever the layer needs reprojection, else the extent in layer
	/// coordinates.
	/// </summary>
	internal static TGIS_Extent GetDisplayExtent(this TGIS_Shape shape)
	{
		if (VectorLayerExtensions.IsReprojectionNeeded(shape.Layer))
		{
			return shape.ProjectedExtent;
		}
		return shape.Extent;
	}

	internal static void Select(this TGIS_Shape shape)
	{
		shape.IsSelected = true;
	}

	/// <summary>
	/// Sets a field and returns the value as stored, in text. When the layer has a field
	/// configuration the value is first passed through its numeric formatting, and the returned
	/// text follows that formatted value.
	/// </summary>
	internal static string SetFieldValue(this TGIS_Shape shape, string fieldName, object value, List<LyrProp.TField> expressionFields, bool resetField = false)
	{
		string result = ((value == null) ? null : value.ToString());
		try
		{
			if (shape != null)
			{
				LyrProp.TField field = LyrProp.TField.FindField(shape.Layer, fieldName);
				if (field != null)
				{
					if (resetField)
					{
						field.EnsureEditable();
					}
					value = field.FormatNumericValue(value);
					result = ((value == null) ? null : value.ToString());
				}
				// SetField runs even when no field configuration is found, with the raw value.
				shape.SetField(fieldName, value);
				if (expressionFields != null && expressionFields.Count > 0)
				{
					// Expression fields are evaluated after the write so they can see the new
					// value.
					shape.ApplyExpressionFields(expressionFields);
				}
			}
		}
		catch (Exception ex)
		{
			// Failures are only logged, and the caller still receives the text computed before the
			// failure.
			FormMain.AppendMessage($"Set field {fieldName}={value}: " + ex.Message);
		}
		return result;
	}

	/// <summary>
	/// Re-evaluates every cached expression field of the shape's layer.
	/// </summary>
	internal static void ApplyAutoExpressions(this TGIS_Shape shape)
	{
		List<LyrProp.TField> fields = LayerFieldConfig.GetCachedFields(shape.Layer);
		shape.ApplyExpressionFields(fields);
	}

	/// <summary>
	/// Re-evaluates only the layer fields returned for the given attribute name.
	/// </summary>
	internal static void ApplyAutoExpressionsForField(this TGIS_Shape shape, string fieldName)
	{
		List<LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName);
		shape.ApplyExpressionFields(fields);
	}

	/// <summary>
	/// Evaluates each field's class261_0 against the shape and writes the result into that field.
	/// Errors are gathered per field so one failure does not stop the others, and they are logged
	/// together at the end.
	/// </summary>
	internal static void ApplyExpressionFields(this TGIS_Shape shape, List<LyrProp.TField> fields)
	{
		if (shape == null || fields == null || fields.Count == 0)
		{
			return;
		}
		System.Text.StringBuilder errors = new System.Text.StringBuilder();
		try
		{
			for (int i = 0; i < fields.Count; i++)
			{
				LyrProp.TField field = fields[i];
				// Entries whose class261_0 is null are skipped.
				if (field.class261_0 == null)
				{
					continue;
				}
				field.class261_0.EvaluateShape(shape);
				if (field.class261_0.HasError())
				{
					errors.AppendLine($"\tlayer: {((TGIS_Layer)shape.Layer).Name}, attribute: {field.Name}, Uid: {shape.Uid}, Error: " + field.class261_0.ErrorMessage()?.Trim());
					continue;
				}
				try
				{
					object value;
					// An AttributeNode result is stored as a rounded number through GetValue(0)
					// and RoundValue; every other kind is stored as its label text.
					if (field.class261_0 is AttributeNode)
					{
						double number = field.class261_0.GetValue(0);
						number = field.RoundValue(number);
						value = number;
					}
					else
					{
						value = field.class261_0.GetLabel();
					}
					shape.SetField(field.Name, value);
				}
				catch (Exception ex)
				{
					errors.AppendLine($"\tlayer: {((TGIS_Layer)shape.Layer).Name}, attribute: {field.Name}, Uid: {shape.Uid}, Error: " + ex.Message);
				}
			}
		}
		catch (Exception ex2)
		{
			errors.AppendLine(ex2.Message);
		}
		finally
		{
			// The finally block reports the collected errors once, including when the outer catch
			// has added a message.
			if (errors.Length > 0)
			{
				FormMain.AppendMessage("Error occurred during auto-expression: ");
				FormMain.AppendMessage(errors.ToString());
			}
		}
	}

	/// <summary>
	/// After a shape is added, updates its dependent data by layer kind, only under the SWMM or
	/// EPANET engines. The first matching branch wins, and each branch flags the details panel for
	/// refresh when it changes something.
	/// </summary>
	internal static void HandleNewShape(this TGIS_Shape shape)
	{
		if (shape == null || shape.Layer == null)
		{
			return;
		}
		FormMain formMain = AppContext.MainForm;
		if (!formMain.IsSwmmEngine() && !formMain.IsEpanetEngine())
		{
			return;
		}
		int layerIndex = formMain.GetLayerNameIndex(((TGIS_Layer)shape.Layer)?.Name);
		if (formMain.IsLayerTypeEnabled(layerIndex))
		{
			// For an enabled layer type, the shape's coordinates are reset from its own first
			// vertex.
			ShapeDragTool.SetShapeCoordinates(shape, shape.GetPoint(0, 0));
			formMain.DetailsPanel.SetPendingRefresh(true);
		}
		else if (formMain.IsLayerTypeExtended(layerIndex))
		{
			// Lengths are recomputed only when the settings flag is on and the layer index passes
			// IsKindFiveIndex.
			if (formMain.GetSettingsFlag() && formMain.IsKindFiveIndex(layerIndex))
			{
				ShapeMeasures.UpdateShapeLength(shape, null);
				formMain.DetailsPanel.SetPendingRefresh(true);
			}
		}
		else if ((formMain.IsSwmmEngine() && layerIndex == 0) || formMain.GetRunoffSettings().IsSubcatchmentLayer(shape.Layer))
		{
			if (formMain.GetSettingsFlag())
			{
				ShapeMeasures.UpdateShapeArea(shape, null);
				formMain.DetailsPanel.SetPendingRefresh(true);
			}
		}
	}

	/// <summary>
	/// Replaces the arc's vertices with points spaced along it by ArcPointSnapper.
	/// </summary>
	internal static void ResampleArc(this TGIS_ShapeArc arc, double spacing)
	{
		ArcPointSnapper snapper = new ArcPointSnapper(arc);
		List<TGIS_Point> points = snapper.GetSpacedPoints(spacing);
		AppHelpers.SetShapePoints(arc, points.ToArray());
	}

	/// <summary>
	/// Runs the smoothing pass iterations times on one smoother and writes its parts back once; a
	/// null shape or fewer than one iteration does nothing.
	/// </summary>
	internal static void SmoothShape(this TGIS_Shape shape, int iterations)
	{
		if (shape != null && iterations >= 1)
		{
			ShapeSmoother smoother = new ShapeSmoother(shape);
			for (int i = 0; i < iterations; i++)
			{
				smoother.SmoothVertices();
			}
			AppHelpers.SetShapeParts(shape, smoother.Parts);
		}
	}

	/// <summary>
	/// Adds each non-empty list as a new part of the shape, after any parts it already has; null or
	/// empty lists are skipped, and a null array does nothing.
	/// </summary>
	internal static void SetParts(this TGIS_Shape shape, List<TGIS_Point>[] parts)
	{
		if (parts == null)
		{
			return;
		}
		shape.Lock(TGIS_Lock.Projection);
		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i] == null || parts[i].Count == 0)
			{
				continue;
			}
			shape.AddPart();
			for (int j = 0; j < parts[i].Count; j++)
			{
				shape.AddPoint(parts[i][j]);
			}
		}
		shape.Unlock();
	}

	internal static List<PolygonRing> SplitIntoRings(this TGIS_Shape shape, out bool status)
	{
		return PolygonEditor.BuildRings(shape, out status);
	}

	/// <summary>
	/// Returns the nearest snap point within tolerance and sets found, or returns the input point
	/// with found false. Any exception is swallowed and gives the same not-found result.
	/// </summary>
	public static TGIS_Point FindSnapPoint(this TGIS_Shape shape, TGIS_Point point, double tolerance, out bool found, out double distance)
	{
		found = false;
		distance = 0.0;
		try
		{
			if (shape != null)
			{
				// The rest of the method works on the shape returned by MakeEditable.
				shape = shape.MakeEditable();
				// distance is seeded with tolerance, and only a strictly smaller result counts as
				// a hit.
				distance = tolerance;
				TGIS_Point snapPoint = shape.GetSnapPoint(point, tolerance, ref distance);
				if (distance < tolerance)
				{
					found = true;
					return snapPoint;
				}
				// For arcs, when the vertex and edge snap misses, the closest point along the arc
				// is tried as a fallback.
				if (shape is TGIS_ShapeArc arc)
				{
					snapPoint = arc.GetClosestPointOnArc(point);
					distance = TGIS_Utils.GisPoint2Point(snapPoint, point);
					if (distance < tolerance)
					{
						found = true;
						return snapPoint;
					}
				}
			}
		}
		catch
		{
		}
		// Reached when nothing lay within tolerance or an exception was caught; distance then
		// holds whatever the last attempt left in it.
		return point;
	}

	/// <summary>
	/// For lines and polygons, projects the point onto each consecutive vertex pair and keeps the
	/// closest foot closer than tolerance. With no hit it returns the input point and sets distance
	/// to tolerance. Point shapes use GetSnapPoint instead.
	/// </summary>
	public static TGIS_Point FindClosestPointOnEdges(this TGIS_Shape shape, TGIS_Point point, double tolerance, ref double distance)
	{
		if (!(shape is TGIS_ShapePoint) && !(shape is TGIS_ShapeMultiPoint))
		{
			double bestDistance = tolerance;
			TGIS_Point snapPoint = point;
			List<TGIS_Point> points = AppHelpers.GetShapePoints(shape);
			for (int i = 0; i < points.Count - 1; i++)
			{
				TGIS_Point pointOnLine = TGIS_Utils.GisPointOnLine(points[i], points[i + 1], point);
				double currentDistance = TGIS_Utils.GisPoint2Point(pointOnLine, point);
				if (currentDistance < bestDistance)
				{
					bestDistance = currentDistance;
					snapPoint = pointOnLine;
				}
			}
			distance = bestDistance;
			return snapPoint;
		}
		return shape.GetSnapPoint(point, tolerance, ref distance);
	}

	/// <summary>
	/// Walks distance along the shape's vertex list from its first point and returns the split
	/// point, with the end point reported through endPoint.
	/// </summary>
	public static TGIS_Point FindSplitPoint(this TGIS_Shape shape, double distance, out TGIS_Point endPoint)
	{
		List<TGIS_Point> points = AppHelpers.GetShapePoints(shape);
		TGIS_Point splitPoint = points[0];
		int index = 1;
		FormShapeSplit.SplitPolylineWithEnd(points, ref splitPoint, distance, ref index, out endPoint);
		return splitPoint;
	}

	/// <summary>
	/// Projects the point onto the arc by measuring how far along the arc it falls and taking the
	/// point at that distance.
	/// </summary>
	public static TGIS_Point GetClosestPointOnArc(this TGIS_ShapeArc arc, TGIS_Point point)
	{
		double distanceOnLine = arc.GetDistanceAlongArc(point);
		point = arc.GetPointOnLine(distanceOnLine, 0.0);
		return point;
	}

	/// <summary>
	/// Seeds the distance with the point's distance from the arc before asking GetDistanceOnLine
	/// for the distance measured along it.
	/// </summary>
	internal static double GetDistanceAlongArc(this TGIS_ShapeArc arc, TGIS_Point point)
	{
		int part = 2;
		int segment = 0;
		double distance = arc.Distance(point, 0.0);
		return arc.GetDistanceOnLine(point, ref part, ref segment, ref distance);
	}

	/// <summary>
	/// Splits the arc in two where the point projects onto it. A projection at either end or
	/// outside the arc returns a list holding only the original arc. Example: length 100 and a
	/// point at 30 give pieces of 30 and 70.
	/// </summary>
	internal static List<TGIS_ShapeArc> SplitArcAt(this TGIS_ShapeArc arc, TGIS_Point point)
	{
		List<TGIS_ShapeArc> list = new List<TGIS_ShapeArc>();
		double distance = arc.GetDistanceAlongArc(point);
		if (distance > 0.0 && distance < arc.Length())
		{
			List<TGIS_Point> points = AppHelpers.GetShapePoints(arc);
			int index = 0;
			point = points[0];
			List<TGIS_Point> piece = FormShapeSplit.SplitPolyline(points, ref point, distance, ref index);
			TGIS_ShapeArc pieceArc = new TGIS_ShapeArc();
			AppHelpers.SetShapePoints(pieceArc, piece.ToArray());
			list.Add(pieceArc);
			// The second call goes on from the point and index the first call left behind and
			// covers the remaining length.
			piece = FormShapeSplit.SplitPolyline(points, ref point, arc.Length() - distance, ref index);
			pieceArc = new TGIS_ShapeArc();
			AppHelpers.SetShapePoints(pieceArc, piece.ToArray());
			list.Add(pieceArc);
			return list;
		}
		list.Add(arc);
		return list;
	}

	/// <summary>
	/// Exact, case-sensitive comparison of the TAG attribute.
	/// </summary>
	internal static bool IsOut2D(this TGIS_Shape shape)
	{
		return AppHelpers.GetShapeFieldString(shape, "TAG") == "2D_OUT";
	}

	/// <summary>
	/// Accepts "2D" or "2D_In", compared exactly with case.
	/// </summary>
	internal static bool IsIn2D(this TGIS_Shape shape)
	{
		string tag = AppHelpers.GetShapeFieldString(shape, "TAG");
		return tag == "2D" || tag == "2D_In";
	}

	internal static bool IsAny2DTag(this TGIS_Shape shape)
	{
		string tag = AppHelpers.GetShapeFieldString(shape, "TAG");
		return tag == "2D" || tag == "2D_OUT" || tag == "2D_In";
	}

	/// <summary>
	/// The model object keeps its tag in Data[4]; the accepted values match the shape overload.
	/// </summary>
	internal static bool IsAny2DTag(this TObject modelObject)
	{
		string text = modelObject.Data[4];
		return text == "2D" || text == "2D_OUT" || text == "2D_In";
	}

	/// <summary>
	/// Merges all parts into one polyline by greedy chaining: part 0 is the seed, and each round
	/// attaches the remaining part with an end point nearest either end of the chain, oriented so
	/// the nearest ends meet. Shapes with one part or none are left alone.
	/// </summary>
	internal static void JoinParts(this TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		int numParts = shape.GetNumParts();
		if (numParts <= 1)
		{
			return;
		}
		List<TGIS_Point[]> remainingParts = new List<TGIS_Point[]>();
		List<TGIS_Point> joined = new List<TGIS_Point>();
		int partSize = shape.GetPartSize(0);
		for (int i = 0; i < partSize; i++)
		{
			joined.Add(shape.GetPoint(0, i));
		}
		for (int j = 1; j < numParts; j++)
		{
			partSize = shape.GetPartSize(j);
			TGIS_Point[] part = new TGIS_Point[partSize];
			for (int k = 0; k < partSize; k++)
			{
				part[k] = shape.GetPoint(j, k);
			}
			remainingParts.Add(part);
		}
		while (remainingParts.Count != 0)
		{
			int joinMode;
			int partIndex;
			// The row of the smallest distance gives the join mode, and its column gives which
			// remaining part to attach.
			FindMinimumIndex(BuildEndpointDistances(remainingParts, joined[0], joined[joined.Count - 1]), out joinMode, out partIndex);
			AppendPart(joined, remainingParts[partIndex], joinMode);
			remainingParts.RemoveAt(partIndex);
		}
		AppHelpers.SetShapePoints(shape, joined.ToArray());
	}

	/// <summary>
	/// Mode 0 prepends the part reversed, 1 prepends it in order, 2 appends it in order, 3 appends
	/// it reversed; in each case the part's nearest end point ends up next to the chain.
	/// </summary>
	private static void AppendPart(List<TGIS_Point> joined, TGIS_Point[] part, int joinMode)
	{
		switch (joinMode)
		{
		case 0:
		{
			for (int l = 0; l < part.Length; l++)
			{
				joined.Insert(0, part[l]);
			}
			break;
		}
		case 1:
		{
			for (int m = 0; m < part.Length; m++)
			{
				if (m == 0)
				{
					joined.Insert(0, part[m]);
				}
				else
				{
					joined.Insert(m, part[m]);
				}
			}
			break;
		}
		case 2:
		{
			for (int i = 0; i < part.Length; i++)
			{
				joined.Add(part[i]);
			}
			break;
		}
		case 3:
		{
			for (int index = part.Length - 1; index >= 0; index--)
			{
				joined.Add(part[index]);
			}
			break;
		}
		}
	}

	/// <summary>
	/// Row-major scan with a strict comparison, so ties go to the earliest row and then the
	/// earliest column. Example: if start-to-first and end-to-last both equal 2, row 0 wins.
	/// </summary>
	private static void FindMinimumIndex(double[,] values, out int row, out int column)
	{
		double minimum = values[0, 0];
		int rows = values.GetLength(0);
		int columns = values.GetLength(1);
		row = 0;
		column = 0;
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
				if (minimum > values[i, j])
				{
					minimum = values[i, j];
					row = i;
					column = j;
				}
			}
		}
	}

	/// <summary>
	/// Rows: 0 chain start to part start, 1 chain start to part end, 2 chain end to part start, 3
	/// chain end to part end; one column per remaining part.
	/// </summary>
	private static double[,] BuildEndpointDistances(List<TGIS_Point[]> parts, TGIS_Point start, TGIS_Point end)
	{
		double[,] distances = new double[4, parts.Count];
		for (int i = 0; i < parts.Count; i++)
		{
			distances[0, i] = TGIS_Utils.GisPoint2Point(start, parts[i][0]);
			distances[1, i] = TGIS_Utils.GisPoint2Point(start, parts[i][parts[i].Length - 1]);
		}
		for (int j = 0; j < parts.Count; j++)
		{
			distances[2, j] = TGIS_Utils.GisPoint2Point(end, parts[j][0]);
			distances[3, j] = TGIS_Utils.GisPoint2Point(end, parts[j][parts[j].Length - 1]);
		}
		return distances;
	}

	/// <summary>
	/// Rotates every vertex by angle degrees around center and writes all parts back.
	/// </summary>
	internal static void RotateAround(this TGIS_Shape shape, double angle, TGIS_Point center)
	{
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
		for (int i = 0; i < parts.Length; i++)
		{
			for (int j = 0; j < parts[i].Count; j++)
			{
				parts[i][j] = parts[i][j].RotatePoint(angle, center);
			}
		}
		AppHelpers.SetShapeParts(shape, parts);
	}

	/// <summary>
	/// Converts every vertex from sourceCS into targetCS; the shape's layer and its coordinate
	/// system are not changed.
	/// </summary>
	internal static void Reproject(this TGIS_Shape shape, TGIS_CSCoordinateSystem sourceCS, TGIS_CSCoordinateSystem targetCS)
	{
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
		for (int i = 0; i < parts.Length; i++)
		{
			for (int j = 0; j < parts[i].Count; j++)
			{
				parts[i][j] = sourceCS.ToCS(targetCS, parts[i][j]);
			}
		}
		AppHelpers.SetShapeParts(shape, parts);
	}

	internal static void SyncModelObject(this TGIS_Shape shape)
	{
		SyncModelObjectCore(shape);
	}

	/// <summary>
	/// Pushes the shape's geometry into the matching model object, chosen by layer kind. A
	/// kind-zero layer updates the subcatchment found by name. An extended layer reloads the link's
	/// vertices and aligns it to its nodes. An enabled layer moves the node, then realigns every
	/// link attached to it. Names with no match are ignored.
	/// </summary>
	private static void SyncModelObjectCore(TGIS_Shape shape)
	{
		FormMain formMain = AppContext.MainForm;
		int layerIndex = formMain.GetLayerNameIndex(((TGIS_Layer)shape.Layer)?.Name);
		if (formMain.IsKindZeroIndex(layerIndex))
		{
			string name = shape.GetName();
			TSubcatch subcatch = formMain.GetProject()?.FindSubcatch(name);
			if (subcatch != null)
			{
				subcatch.LoadGeometry(shape);
			}
		}
		else if (formMain.IsLayerTypeExtended(layerIndex))
		{
			string linkName = shape.GetName();
			TLink link = formMain.GetActiveProject()?.FindAnyLink(linkName);
			link?.LoadVertices(shape);
			link?.AlignToNodes();
		}
		else
		{
			if (!formMain.IsLayerTypeEnabled(layerIndex))
			{
				return;
			}
			string nodeName = shape.GetName();
			TBaseNode node = formMain.GetActiveProject()?.FindNodeInAnyList(nodeName);
			if (node == null)
			{
				return;
			}
			node.SyncPositionFromShape(shape);
			foreach (TLink item in node.Links)
			{
				item?.AlignToNodes();
			}
		}
	}

	/// <summary>
	/// Rotates counterclockwise by angle degrees: the start angle comes from acos of dx over the
	/// radius and is negated below center to cover the full circle. Example: (1,0) around (0,0) by
	/// 90 gives about (0,1). A point on the center comes back unchanged, which avoids dividing by
	/// zero.
	/// </summary>
	internal static TGIS_Point RotatePoint(this TGIS_Point point, double angle, TGIS_Point center)
	{
		double radius = TGIS_Utils.GisPoint2Point(center, point);
		angle = Math.PI * angle / 180.0;
		double dx = point.X - center.X;
		if (radius == 0.0)
		{
			return point;
		}
		double dy;
		double startAngle = Math.Acos(dx / radius);
		if (point.Y < center.Y)
		{
			startAngle = 0.0 - startAngle;
		}
		dx = Math.Cos(startAngle + angle) * radius;
		dy = Math.Sin(startAngle + angle) * radius;
		return new TGIS_Point(center.X + dx, center.Y + dy);
	}

	/// <summary>
	/// Fills customProperty with one item per field definition, each carrying the shape's current
	/// value, caption, unit suffix and edit style. With addMissing set, definitions that have no
	/// layer field add that field to the layer; otherwise they are skipped. Layer fields that no
	/// definition covers are appended afterwards.
	/// </summary>
	internal static void BuildCustomProperties(this TGIS_Shape shape, CustomProperty customProperty, FieldDefinition[] fields, string category, bool addMissing)
	{
		TProject project = AppContext.MainForm.GetProject();
		// Unit system 0 is used when no project is open.
		int unitSystem = 0;
		if (project != null)
		{
			unitSystem = (int)project.UnitSystem;
		}
		shape = shape.MakeEditable();
		TGIS_LayerVector layer = shape.Layer;
		Dictionary<string, int> fieldIndexMap = VectorLayerExtensions.GetFieldIndexMap(layer);
		LayerFieldConfig fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
		fieldConfig.BuildCategoryIndex();
		fieldConfig.ResolveCategory(ref category);
		for (int i = 0; i < fields.Length; i++)
		{
			FieldDefinition field = fields[i];
			string fieldName = field.ShortName;
			if (!fieldIndexMap.ContainsKey(fieldName))
			{
				if (!addMissing)
				{
					continue;
				}
				layer.AddField(fieldName, field.LayerFieldType, field.FieldWidth, field.FieldDecimals);
			}
			else
			{
				// Matched fields are removed from the map, so after the loop it holds only the
				// layer fields no definition covered.
				fieldIndexMap.Remove(fieldName);
			}
			string fieldValue = AppHelpers.GetShapeFieldString(shape, fieldName);
			Type valueType = field.GetDataType();
			bool propertyFlag = field.IsReadOnlyStyle();
			int editStyle;
			bool isExpression;
			// Expression fields are forced to the read-only flag, edit style 1 and type double,
			// and the item is marked computed.
			if (fieldConfig.IsExpressionField(fieldName))
			{
				propertyFlag = true;
				editStyle = 1;
				valueType = typeof(double);
				isExpression = true;
			}
			else
			{
				editStyle = (int)field.Style;
				isExpression = false;
			}
			string unitSuffix = field.GetUnitSuffixAt(unitSystem);
			string displayName;
			if (!string.IsNullOrEmpty(unitSuffix))
			{
				displayName = field.CaptionText + unitSuffix;
			}
			else
			{
				displayName = field.CaptionText;
			}
			// The loop index i is passed as the item's index, so items keep the order of the
			// definitions.
			CustomPropertyItem item = new CustomPropertyItem(displayName, fieldName, valueType, category, field.DescriptionText + unitSuffix, fieldValue, propertyFlag, null, null, editStyle, i);
			if (isExpression)
			{
				item.isComputed = isExpression;
			}
			customProperty.Properties.Add(item);
		}
		LayerFieldConfig.AddPropertiesTo(ProjectLayerSync.GetFieldInfos(layer, fieldIndexMap), shape, customProperty);
		AppContext.customProperty_0 = customProperty;
	}

	/// <summary>
	/// Unions both shapes under the timeout; if either is null the first shape comes back as it is,
	/// which may be null.
	/// </summary>
	internal static TGIS_Shape Union(this TGIS_Shape shape, TGIS_Shape other, Func<TGIS_Shape, TGIS_Shape, TGIS_Shape> combiner = null)
	{
		if (shape != null && other != null)
		{
			return AppHelpers.SharedTopology().CombineWithTimeout(shape, other, TGIS_TopologyCombineType.Union);
		}
		return shape;
	}

	/// <summary>
	/// Union through the given topology instead of the shared one.
	/// </summary>
	internal static TGIS_Shape UnionWithTopology(this TGIS_Topology topology, TGIS_Shape shape, TGIS_Shape other, bool fixShapes = true)
	{
		return topology.CombineWithTimeout(shape, other, TGIS_TopologyCombineType.Union, fixShapes);
	}

	/// <summary>
	/// Runs the combine on a worker task and throws "Union timeout" if it has not finished in the
	/// limit. The limit is at least 5000 ms; parts and points from EstimateTimeout can raise it.
	/// </summary>
	internal static TGIS_Shape CombineWithTimeout(this TGIS_Topology topology, TGIS_Shape shape, TGIS_Shape other, TGIS_TopologyCombineType combineType, bool fixShapes = true)
	{
		UnionJob job = new UnionJob();
		job.FixShapes = fixShapes;
		job.First = shape;
		job.Second = other;
		job.Topology = topology;
		job.CombineType = combineType;
		int timeout = 5000;
		// Example: 8000 and 4000 points with 3 parts estimate max(300, 12000) = 12000 ms, which
		// exceeds the 5000 floor.
		timeout = Math.Max(5000, EstimateTimeout(job.First, job.Second));
		// The tolerance is set on the caller's thread before the task starts, so the job already
		// sees it.
		job.Topology.ConfigureTopology(job.First);
		Task<TGIS_Shape> task = new Task<TGIS_Shape>(job.RunUnion);
		task.Start();
		if (!task.Wait(timeout))
		{
			throw new Exception("Union timeout");
		}
		// Exceptions thrown inside the job reach the caller wrapped in an AggregateException from
		// Task.Result.
		return task.Result;
	}

	/// <summary>
	/// Reads the coordinate system of the shape's layer, passing null along when the shape or the
	/// layer is missing.
	/// </summary>
	internal static void ConfigureTopology(this TGIS_Topology topology, TGIS_Shape shape)
	{
		topology.ConfigureToleranceForCS(shape?.Layer?.CS);
	}

	/// <summary>
	/// For geographic coordinate systems, lowers a tolerance above 1E-08 to exactly 1E-08; it never
	/// raises it, and the change stays on the topology object.
	/// </summary>
	internal static void ConfigureToleranceForCS(this TGIS_Topology topology, TGIS_CSCoordinateSystem coordinateSystem)
	{
		if (coordinateSystem != null && coordinateSystem is TGIS_CSGeographicCoordinateSystem && topology.Tolerance > 1E-08)
		{
			topology.Tolerance = 1E-08;
		}
	}

	/// <summary>
	/// The estimate in milliseconds is the larger of 100 per part and 1 per point, summed over both
	/// shapes.
	/// </summary>
	private static int EstimateTimeout(TGIS_Shape shape, TGIS_Shape other)
	{
		int partTimeout = (shape.GetNumParts() + other.GetNumParts()) * 100;
		int numPoints = shape.GetNumPoints();
		int otherNumPoints = other.GetNumPoints();
		int pointTimeout = numPoints + otherNumPoints;
		if (partTimeout > pointTimeout)
		{
			return partTimeout;
		}
		return pointTimeout;
	}

	/// <summary>
	/// Intersection on a worker task. The limit is at least 1000 ms, and fixing the inputs is off
	/// by default.
	/// </summary>
	internal static TGIS_Shape Intersect(this TGIS_Topology topology, TGIS_Shape shape, TGIS_Shape other, bool fixShapes = false)
	{
		IntersectJob job = new IntersectJob();
		job.FixShapes = fixShapes;
		job.First = shape;
		job.Topology = topology;
		job.Second = other;
		int timeout = Math.Max(1000, EstimateTimeout(job.First, job.Second));
		job.Topology.ConfigureTopology(job.First);
		Task<TGIS_Shape> task = new Task<TGIS_Shape>(job.RunIntersect);
		task.Start();
		if (!task.Wait(timeout))
		{
			throw new Exception("Intersection timeout");
		}
		return task.Result;
	}

	/// <summary>
	/// Rings with fewer than four points, or null, come back unchanged. Otherwise the cleanup
	/// repeats until a pass changes nothing, and the list becomes null if fewer than three points
	/// remain.
	/// </summary>
	private static List<TGIS_Point> CleanRing(List<TGIS_Point> points, ref CleanOptions options)
	{
		if (points != null && points.Count >= 4)
		{
			while (RemoveCollinearPoints(points, ref options))
			{
			}
			if (points.Count < 3)
			{
				points = null;
			}
			return points;
		}
		return points;
	}

	/// <summary>
	/// Edits the list in place and returns whether it changed. With a positive tolerance,
	/// consecutive points closer than that are merged first; then vertices where the direction
	/// reverses by about 180 degrees are removed.
	/// </summary>
	private static bool RemoveCollinearPoints(List<TGIS_Point> points, ref CleanOptions options)
	{
		bool result = false;
		if (options.Tolerance > 0.0)
		{
			// The scan runs from the end backwards so that RemoveAt does not shift the indexes
			// still to be visited.
			for (int index = points.Count - 1; index > 0; index--)
			{
				if (TGIS_Utils.GisPoint2Point(points[index], points[index - 1]) < options.Tolerance)
				{
					if (index > 0)
					{
						// The later point's coordinate is copied into the earlier slot before the
						// later slot is removed, so the merged vertex keeps the later position.
						points[index - 1] = points[index];
					}
					points.RemoveAt(index);
					result = true;
				}
			}
		}
		for (int i = 0; i < points.Count; i++)
		{
			if (points.Count < 3)
			{
				break;
			}
			double incomingBearing;
			if (i == 0)
			{
				TGIS_Point last = points[points.Count - 1];
				// On a closed ring the last point repeats points[0], so the incoming bearing is
				// taken from the second-last point instead.
				incomingBearing = ((last.X != points[i].X || last.Y != points[i].Y) ? AppHelpers.GetBearingDegrees(last, points[i]) : AppHelpers.GetBearingDegrees(points[points.Count - 2], last));
			}
			else
			{
				incomingBearing = AppHelpers.GetBearingDegrees(points[i - 1], points[i]);
			}
			double outgoingBearing;
			if (i < points.Count - 1)
			{
				outgoingBearing = AppHelpers.GetBearingDegrees(points[i], points[i + 1]);
			}
			else
			{
				TGIS_Point first = points[0];
				outgoingBearing = ((first.X != points[i].X || first.Y != points[i].Y) ? AppHelpers.GetBearingDegrees(points[i], points[0]) : AppHelpers.GetBearingDegrees(points[i], points[1]));
			}
			double difference = Math.Abs(incomingBearing - outgoingBearing);
			// Example: incoming bearing 90 and outgoing 270 differ by 180, so the vertex is a
			// reversal and is removed; a straight run differs by 0 and stays.
			if (difference > 179.9 && difference < 180.1)
			{
				if (i == 0)
				{
					TGIS_Point last = points[points.Count - 1];
					// When vertex 0 goes from a closed ring, its closing duplicate at the end is
					// removed as well.
					if (last.X == points[i].X && last.Y == points[i].Y)
					{
						points.RemoveAt(points.Count - 1);
					}
				}
				points.RemoveAt(i);
				result = true;
				// Decrementing makes the loop look again at the index that now holds the next
				// point.
				i--;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the span between the largest and smallest Y value of the named transect as a float.
	/// No project, no match, no data or a flat profile all give 0. Example: Ydata 3, 1, 7 gives 6.
	/// </summary>
	private static float GetTransectDepth(string transectName, ref TransectContext context)
	{
		double maximum = -100000.0;
		double minimum = 100000.0;
		if (context.MainForm != null && context.MainForm.GetProject() != null)
		{
			TTransect transect = context.MainForm.GetProject().FindTransect(transectName);
			if (transect == null)
			{
				return 0f;
			}
			for (int i = 0; i < transect.Ydata.Count; i++)
			{
				double value = transect.Ydata[i];
				if (value > maximum)
				{
					maximum = value;
				}
				if (value < minimum)
				{
					minimum = value;
				}
			}
			if (maximum > minimum)
			{
				return (float)(maximum - minimum);
			}
			return 0f;
		}
		return 0f;
	}

	/// <summary>
	/// Options passed by reference through the ring cleanup; Tolerance 0 turns off the merging of
	/// near points.
	/// </summary>
	private struct CleanOptions
	{
		public double Tolerance;
	}

	/// <summary>
	/// Holds the main form for the transect lookup.
	/// </summary>
	private struct TransectContext
	{
		public FormMain MainForm;
	}

	/// <summary>
	/// State for one combine run on a worker task; fields are set before the task starts and read
	/// only by RunUnion.
	/// </summary>
	private sealed class UnionJob
	{
		public bool FixShapes;

		public TGIS_Shape First;

		public TGIS_Shape Second;

		public TGIS_Topology Topology;

		public TGIS_TopologyCombineType CombineType;

		internal TGIS_Shape RunUnion()
		{
			try
			{
				if (FixShapes)
				{
					bool isFixed = false;
					// Inputs already marked fixed are skipped; this job repairs them through the
					// shared topology, not the Topology field.
					if (!First.IsFixed)
					{
						AppHelpers.SharedTopology().FixShapeEx(First, false, true, ref isFixed);
					}
					if (!Second.IsFixed)
					{
						AppHelpers.SharedTopology().FixShapeEx(Second, false, true, ref isFixed);
					}
				}
				TGIS_Shape combined = Topology.Combine(First, Second, CombineType, true);
				if (combined != null)
				{
					// A non-null result is repaired again before it is returned; a null result is
					// returned as null.
					combined = Topology.FixShape(combined, true);
				}
				return combined;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}

	/// <summary>
	/// Same layout as UnionJob, except that the combine type is always Intersection and the inputs
	/// are repaired through the job's own Topology.
	/// </summary>
	private sealed class IntersectJob
	{
		public bool FixShapes;

		public TGIS_Shape First;

		public TGIS_Topology Topology;

		public TGIS_Shape Second;

		internal TGIS_Shape RunIntersect()
		{
			try
			{
				if (FixShapes)
				{
					bool isFixed = false;
					if (!First.IsFixed)
					{
						Topology.FixShapeEx(First, false, true, ref isFixed);
					}
					if (!Second.IsFixed)
					{
						Topology.FixShapeEx(Second, false, true, ref isFixed);
					}
				}
				TGIS_Shape combined = Topology.Combine(First, Second, TGIS_TopologyCombineType.Intersection, true);
				if (combined != null)
				{
					combined = Topology.FixShape(combined, true);
				}
				return combined;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
