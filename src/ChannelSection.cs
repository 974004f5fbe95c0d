/*
 * Builds a channel cross-section profile as two parallel lists, stations (distance along a section
 * line) and ground elevations, either sampled from a DEM along a GIS arc or copied from a transect
 * record. Attach samples the profile, locates where a named conduit crosses the line, and can trim
 * the line to its banks, to an interpolated water level or to a fixed depth, re-sampling after
 * every trim. TryLocateStation stores the crossing segment (lowerIndex, upperIndex,
 * WaterElevation), which the bank-point and water-level trimming code then read. Other methods
 * compute conveyance for a depth, write a depth attribute, and cut the arc's vertices into new
 * shapes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

[DebuggerDisplay(value: "Uid = {Uid}, MD = {MaxDepthForConveyancePlot}")]
internal class ChannelSection : ArcPointSnapper
{
	/// <summary>
	/// ResetState must run first because it creates the empty lists; LoadArc then sets arc and Uid.
	/// Slope is filled from the shape's Distance field, and InterpolateMaxHgl and WriteDepthField
	/// later divide it by a length.
	/// </summary>
	internal ChannelSection(TGIS_Shape shape)
		: base(shape.AsArc())
	{
		ResetState();
		LoadArc(shape);
		formMain = AppContext.MainForm;
		transectManager = formMain.GetTransectManager();
		SectionId = shape != null ? ShapeExtensions.GetName(shape) : null;
		if (shape != null)
		{
			Slope = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Distance"));
		}
	}

	/// <summary>
	/// No arc is attached here, so the arc-based point lookups cannot be used on an instance built
	/// this way. Length is the span from first to last station and stays 0 with fewer than two
	/// stations.
	/// </summary>
	internal ChannelSection(TTransect transect)
		: base(null)
	{
		SectionId = transect.ID;
		Comment = transect.Comment;
		Stations = new List<double>();
		Elevations = new List<double>();
		LoadFromTransect(transect);
		UpdateElevationRange();
		if (Stations.Count > 1)
		{
			Length = Stations[Stations.Count - 1] - Stations[0];
		}
		LeftRoughness = AppHelpers.ParseDoubleOrZero(transect.Data[3]);
		RightRoughness = AppHelpers.ParseDoubleOrZero(transect.Data[4]);
	}

	/// <summary>
	/// Stations and elevations are multiplied by the same factor, e.g. station 10 and elevation 2
	/// with factor 2 become 20 and 4. MinElevation and MaxElevation are left as they were.
	/// </summary>
	internal void Scale(double factor)
	{
		if (factor == 1.0)
		{
			return;
		}
		for (int i = 0; i < Stations.Count; i++)
		{
			Stations[i] *= factor;
			Elevations[i] *= factor;
		}
	}

	/// <summary>
	/// The flag is read from the second transect field. When the held arc is a different shape from
	/// Uid, the layer's own shape for Uid is read instead. Only the exact text YES sets HasFlag.
	/// </summary>
	internal void LoadFlag(TGIS_LayerVector layer)
	{
		string flagText;
		string fieldName = TransectManager2.TransectFields()[1].ShortName;
		if (GetArc() != null)
		{
			if (((TGIS_Shape)GetArc()).Uid != Uid)
			{
				flagText = AppHelpers.GetShapeFieldString(layer.GetShape(Uid)?.MakeEditable(), fieldName);
			}
			else
			{
				flagText = AppHelpers.GetShapeFieldString(GetArc(), fieldName);
			}
		}
		else
		{
			flagText = AppHelpers.GetShapeFieldString(layer.GetShape(Uid)?.MakeEditable(), fieldName);
		}
		HasFlag = flagText == "YES";
	}

	/// <summary>
	/// Returns area times hydraulic radius to the power 2/3 for water at MinElevation + depth,
	/// walking segments left to right and tracking whether the previous point was under water. A
	/// depth of zero or less is returned unchanged. Example: stations 0,10,20 with elevations 5,0,5
	/// and depth 5 give area 50 and perimeter 22.36, so R = 2.236 and the result is about 85.5.
	/// </summary>
	internal float ComputeConveyance(float depth)
	{
		if (depth <= 0f)
		{
			return depth;
		}
		double level = depth + MinElevation;
		bool wet = Elevations[0] <= level;
		double area = 0f;
		double perimeter = 0.0;
		// A first point below the level is treated as a vertical wall, adding its submerged height
		// to the perimeter.
		if (wet)
		{
			perimeter += level - Elevations[0];
		}
		for (int i = 1; i < Stations.Count; i++)
		{
			double height = Elevations[i];
			double width = Stations[i] - Stations[i - 1];
			if (width < 0.0)
			{
				throw new Exception("Reversed stations: " + Stations[i].ToString() + " < " + Stations[i - 1].ToString());
			}
			double rise;
			double run;
			// The right point is above the level: if water was running, it exits in this segment,
			// adding the wetted slope and a triangle of area that is cut at the level.
			if (height > level)
			{
				if (!wet)
				{
					continue;
				}
				wet = false;
				rise = level - Elevations[i - 1];
				// A zero-width step is vertical, so only its submerged height counts and no area
				// is added.
				if (width == 0.0)
				{
					perimeter += rise;
					continue;
				}
				run = rise * width / Math.Abs(Elevations[i] - Elevations[i - 1]);
				perimeter += Math.Sqrt(run * run + rise * rise);
				area += run * rise / 2.0;
				continue;
			}
			// Both ends are at or below the level: a full sloped edge and a trapezoid whose sides
			// are the two water depths.
			if (wet)
			{
				rise = Elevations[i] - Elevations[i - 1];
				perimeter += Math.Sqrt(rise * rise + width * width);
				height = level - Elevations[i];
				rise = level - Elevations[i - 1];
				area += (height + rise) * width / 2.0;
				continue;
			}
			// Water enters in this segment after dry ground, adding the triangle between the entry
			// point and the right point.
			wet = true;
			rise = level - Elevations[i];
			if (width == 0.0)
			{
				perimeter += rise;
				continue;
			}
			run = rise * width / Math.Abs(Elevations[i] - Elevations[i - 1]);
			perimeter += Math.Sqrt(run * run + rise * rise);
			area += run * rise / 2.0;
		}
		int last = Elevations.Count - 1;
		// A last point below the level adds a vertical right wall, mirroring the left one.
		if (level > Elevations[last] && last > 0)
		{
			perimeter += level - Elevations[last];
		}
		if (perimeter == 0.0)
		{
			return 0f;
		}
		double hydraulicRadius = area / perimeter;
		return (float)(area * Math.Pow(hydraulicRadius, 2.0 / 3.0));
	}

	/// <summary>
	/// Copies the lists point by point to single precision for callers that need floats.
	/// </summary>
	internal void ToFloatLists(out List<float> stations, out List<float> elevations)
	{
		stations = new List<float>();
		elevations = new List<float>();
		for (int i = 0; i < Stations.Count; i++)
		{
			stations.Add((float)Stations[i]);
			elevations.Add((float)Elevations[i]);
		}
	}

	/// <summary>
	/// Replaces list contents in place without updating MinElevation or MaxElevation; the transect
	/// constructor calls UpdateElevationRange afterwards.
	/// </summary>
	internal void LoadFromTransect(TTransect transect)
	{
		Stations.Clear();
		Elevations.Clear();
		Stations.AddRange(transect.Xdata);
		Elevations.AddRange(transect.Ydata);
	}

	private void ResetState()
	{
		IsSubmerged = false;
		Slope = 0.0;
		MinElevation = 0.0;
		IsValid = false;
		Stations = new List<double>();
		Elevations = new List<double>();
	}

	/// <summary>
	/// A null shape leaves arc and Uid unchanged. The arc is taken while the shape holds a
	/// projection lock, which is released straight away.
	/// </summary>
	internal void LoadArc(TGIS_Shape shape)
	{
		if (shape != null)
		{
			shape.Lock(TGIS_Lock.Projection);
			arc = shape.AsArc();
			shape.Unlock();
			Uid = shape.Uid;
		}
	}

	/// <summary>
	/// Returns the distance along the given line to crossingPoint; the ref arguments are fresh
	/// locals, so whatever the call writes back into them is discarded.
	/// </summary>
	internal double GetDistanceToPoint(TGIS_ShapeArc line)
	{
		int part = 2;
		int offset = 0;
		double precision = 0.0;
		return line.GetDistanceOnLine(crossingPoint, ref part, ref offset, ref precision);
	}

	/// <summary>
	/// Finds the segment with Stations[i-1] &lt;= station &lt; Stations[i] and interpolates the
	/// elevation there, storing the segment ends and the water point for the bank and trimming
	/// code. A station at or past the last station is not found. Example: stations 0,10 and
	/// elevations 4,2 give elevation 3 at station 5.
	/// </summary>
	internal bool TryLocateStation(double station)
	{
		int i = 1;
		while (i < Stations.Count)
		{
			if (Stations[i - 1] > station || station >= Stations[i])
			{
				i++;
				continue;
			}
			double elevation = ((!(Stations[i - 1] == station)) ? (Elevations[i - 1] + (Elevations[i] - Elevations[i - 1]) * (station - Stations[i - 1]) / (Stations[i] - Stations[i - 1])) : Elevations[i - 1]);
			lowerIndex = i - 1;
			upperIndex = i;
			WaterElevation = elevation;
			WaterStation = station;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses the leftmost lowest elevation, because ties do not replace it. A single sample maps to
	/// the middle of Length, and an empty profile returns false and leaves lowestPoint as it was.
	/// </summary>
	internal bool FindLowestPoint()
	{
		bool found = false;
		if (Elevations.Count > 1)
		{
			int lowestIndex = 0;
			double lowest = Elevations[0];
			for (int i = 1; i < Elevations.Count; i++)
			{
				if (Elevations[i] < lowest)
				{
					lowestIndex = i;
					lowest = Elevations[i];
				}
			}
			double distance = Stations[lowestIndex] - Stations[0];
			lowestPoint = arc.GetPointOnLine(distance, 0.0);
			found = true;
		}
		else if (Elevations.Count == 1)
		{
			lowestPoint = arc.GetPointOnLine(Length / 2.0, 0.0);
			found = true;
		}
		return found;
	}

	/// <summary>
	/// Returns 0 for a null or empty list, which cannot be told apart from a real minimum of 0.
	/// </summary>
	internal double GetMinElevation()
	{
		double min = 0.0;
		if (Elevations != null && Elevations.Count > 0)
		{
			min = Elevations[0];
			for (int i = 1; i < Elevations.Count; i++)
			{
				if (Elevations[i] < min)
				{
					min = Elevations[i];
				}
			}
		}
		return min;
	}

	/// <summary>
	/// In crossing-point mode with the crossing under the level, the search starts from the
	/// crossing segment and moves left. Otherwise a level at or above the first elevation spills
	/// past the left end, and the search runs from the left end. A station that is not found falls
	/// back to the left end point.
	/// </summary>
	public TGIS_Point GetLeftBankPoint(double level)
	{
		if (AppContext.MainForm.GetTransectManager().UseCrossPt && IsSubmerged && WaterElevation < level)
		{
			if (level < Elevations[lowerIndex] && level > Elevations[lowerIndex + 1])
			{
				return crossingPoint;
			}
			double station = FindLeftStationFrom(level, lowerIndex + 1);
			return (station <= 0.0) ? GetLeftEndPoint() : arc.GetPointOnLine(station, 0.0);
		}
		if (level >= Elevations[0])
		{
			return GetLeftEndPoint();
		}
		double leftStation = FindLeftStation(level);
		return (leftStation < 0.0) ? startPoint : arc.GetPointOnLine(leftStation, 0.0);
	}

	/// <summary>
	/// Scans from the left for the first point equal to the level or the first descending segment
	/// that passes through it. Example: stations 0,10 with elevations 6,2 and level 4 give offset
	/// 10*(4-2)/(6-2) = 5, so station 5. Returns -1 when none matches.
	/// </summary>
	private double FindLeftStation(double level)
	{
		double station = -1.0;
		int i = 1;
		while (i < Elevations.Count)
		{
			if (level == Elevations[i])
			{
				station = Stations[i];
				break;
			}
			if (level >= Elevations[i - 1] || level <= Elevations[i])
			{
				i++;
				continue;
			}
			double offset = (Stations[i] - Stations[i - 1]) * (level - Elevations[i]) / (Elevations[i - 1] - Elevations[i]);
			station = Stations[i] - offset;
			break;
		}
		return station;
	}

	/// <summary>
	/// Uses the same test as FindLeftStation, but moves leftward from startIndex down to index 1,
	/// so startIndex must be a valid index.
	/// </summary>
	private double FindLeftStationFrom(double level, int startIndex)
	{
		double station = -1.0;
		int i = startIndex;
		while (i > 0)
		{
			if (level == Elevations[i])
			{
				station = Stations[i];
				break;
			}
			if (level <= Elevations[i] || level >= Elevations[i - 1])
			{
				i--;
				continue;
			}
			double offset = (Stations[i] - Stations[i - 1]) * (level - Elevations[i]) / (Elevations[i - 1] - Elevations[i]);
			station = Stations[i] - offset;
			break;
		}
		return station;
	}

	/// <summary>
	/// A first station above zero maps to that distance along the arc. Otherwise the stored start
	/// point is used.
	/// </summary>
	private TGIS_Point GetLeftEndPoint()
	{
		return (!(Stations[0] > 0.0)) ? startPoint : arc.GetPointOnLine(Stations[0], 0.0);
	}

	/// <summary>
	/// Adds one vertex per arc point, all at the same elevation.
	/// </summary>
	internal void AddPointsTo(List<GridVertex> vertices, float elevation)
	{
		foreach (TGIS_Point point in AppHelpers.GetShapePoints(arc))
		{
			GridVertex item = new GridVertex(point, elevation);
			vertices.Add(item);
		}
	}

	/// <summary>
	/// Mirrors GetLeftBankPoint toward the right end. The crossing point itself is returned when
	/// the level is below the upper point of the crossing segment and not above its lower point,
	/// and a station that is not found falls back to the last station.
	/// </summary>
	public TGIS_Point GetRightBankPoint(double level)
	{
		if (AppContext.MainForm.GetTransectManager().UseCrossPt && IsSubmerged && WaterElevation < level)
		{
			if (level < Elevations[upperIndex] && level <= Elevations[upperIndex - 1])
			{
				return crossingPoint;
			}
			double station = FindRightStationFrom(upperIndex, level);
			return (station <= 0.0) ? arc.GetPointOnLine(Stations[Stations.Count - 1], 0.0) : arc.GetPointOnLine(station, 0.0);
		}
		if (level >= Elevations[Elevations.Count - 1])
		{
			return arc.GetPointOnLine(Stations[Stations.Count - 1], 0.0);
		}
		double rightStation = FindRightStation(level);
		return (!(rightStation > 0.0)) ? endPoint : arc.GetPointOnLine(rightStation, 0.0);
	}

	/// <summary>
	/// Walks from the right end toward the left for a point equal to the level or an ascending
	/// segment that passes through it. Example: stations 10,20 with elevations 2,6 and level 4 give
	/// 10 + 10*(4-2)/(6-2) = 15.
	/// </summary>
	private double FindRightStation(double level)
	{
		double station = -1.0;
		int i = Elevations.Count - 1;
		while (i > 0)
		{
			if (level == Elevations[i - 1])
			{
				station = Stations[i - 1];
				break;
			}
			if (level > Elevations[i - 1] && level < Elevations[i])
			{
				double offset = (Stations[i] - Stations[i - 1]) * (level - Elevations[i - 1]) / (Elevations[i] - Elevations[i - 1]);
				station = Stations[i - 1] + offset;
				break;
			}
			i--;
		}
		return station;
	}

	/// <summary>
	/// Reads Elevations[i-1], so startIndex must be at least 1. The upperIndex set by
	/// TryLocateStation always is.
	/// </summary>
	private double FindRightStationFrom(int startIndex, double level)
	{
		double station = -1.0;
		int i = startIndex;
		while (i < Stations.Count)
		{
			if (level == Elevations[i])
			{
				station = Stations[i];
				break;
			}
			if (level > Elevations[i - 1] && level < Elevations[i])
			{
				double offset = (Stations[i] - Stations[i - 1]) * (level - Elevations[i - 1]) / (Elevations[i] - Elevations[i - 1]);
				station = Stations[i - 1] + offset;
				break;
			}
			i++;
		}
		return station;
	}

	/// <summary>
	/// Attach looks the conduit up by this name. The Conduit field is written only when the
	/// transect layer and its shape are found.
	/// </summary>
	internal void SetConduit(string conduitName)
	{
		ConduitName = conduitName;
		TGIS_Shape shape = GetEditableShape();
		shape?.SetField("Conduit", conduitName);
	}

	/// <summary>
	/// Returns null when no transect layer name is set or the layer is missing.
	/// </summary>
	private TGIS_Shape GetEditableShape()
	{
		FormMain main = AppContext.MainForm;
		if (!string.IsNullOrEmpty(main.GetTransectManager().TransectLayerName))
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)main.tgis_ViewerWnd_0.Get(main.GetTransectManager().TransectLayerName);
			if (layer != null)
			{
				return layer.GetShape(Uid)?.MakeEditable();
			}
		}
		return null;
	}

	/// <summary>
	/// Order matters: re-sample against the DEM, record validity, then find the conduit crossing,
	/// which ConduitName must already name. When a crossing exists, ArcDirection picks the trim: 2
	/// trims to the banks, 1 to the interpolated water level, 3 to a fixed depth. Any other value
	/// leaves the line untrimmed.
	/// </summary>
	internal void Attach(TGIS_Shape shape, TGIS_LayerPixel dem)
	{
		demLayer = dem;
		Rebuild(shape);
		IsValid = Elevations.Count > 0 && Elevations.Count == Stations.Count;
		TGIS_Shape conduit = formMain.gclass27_0.method_64(ConduitName);
		if (TransectManager2.TryGetMidpointCrossing(shape, conduit, out var crossing))
		{
			crossingPoint = crossing;
			IsSubmerged = TryLocateStation(GetDistanceToPoint(arc));
			if (transectManager.ArcDirection == 2)
			{
				TrimToBanks(shape);
			}
			else if (transectManager.ArcDirection == 1)
			{
				double level = InterpolateMaxHgl(conduit);
				TrimToWaterLevel(shape, level);
			}
			else if (transectManager.ArcDirection == 3)
			{
				TrimToFixedDepth(shape);
			}
		}
	}

	/// <summary>
	/// Re-samples the current arc against a new DEM without trimming.
	/// </summary>
	internal void UpdateLayer(TGIS_LayerPixel dem)
	{
		demLayer = dem;
		Rebuild(arc);
	}

	/// <summary>
	/// LoadShapeBounds must come first because sampling reads startPoint and endPoint and
	/// BuildStations reads Length.
	/// </summary>
	private void Rebuild(TGIS_Shape shape)
	{
		LoadShapeBounds(shape);
		SetArc(arc);
		SampleProfile();
	}

	internal void LoadShapeBounds(TGIS_Shape shape)
	{
		startPoint = shape.GetPoint(0, 0);
		endPoint = shape.GetPoint(0, shape.GetNumPoints() - 1);
		Length = shape.Length();
		LoadArc(shape);
	}

	private void SampleProfile()
	{
		SampleElevations();
		BuildStations();
	}

	/// <summary>
	/// The line ends are added when they lie more than 0.01 from the nearest spaced point, so the
	/// profile always reaches both ends of the line.
	/// </summary>
	private void SampleElevations()
	{
		List<TGIS_Point> points = CollectSpacedPoints(transectManager.SpacingValue, false);
		if (TGIS_Utils.GisPoint2Point(startPoint, points[0]) > 0.01)
		{
			points.Insert(0, startPoint);
		}
		if (TGIS_Utils.GisPoint2Point(endPoint, points[points.Count - 1]) > 0.01)
		{
			points.Add(endPoint);
		}
		Elevations = new List<double>();
		ElevationSampler sampler = new ElevationSampler(demLayer);
		sampler.GetElevations(points, Elevations, true);
	}

	/// <summary>
	/// Stations are evenly spaced, except the last, which becomes Length, because the final sample
	/// is the line end. Example: Length 23, spacing 5 and six samples give 0,5,10,15,20,23.
	/// </summary>
	private void BuildStations()
	{
		Stations = new List<double>();
		for (int i = 0; i < Elevations.Count; i++)
		{
			double item = (double)i * transectManager.SpacingValue;
			Stations.Add(item);
		}
		int count = Stations.Count - 1;
		if (count >= 0)
		{
			Stations[count] = Length;
		}
		UpdateElevationRange();
	}

	/// <summary>
	/// An empty profile keeps the previous range.
	/// </summary>
	internal void UpdateElevationRange()
	{
		if (Elevations.Count <= 0)
		{
			return;
		}
		double min = Elevations[0];
		double max = Elevations[0];
		for (int i = 1; i < Elevations.Count; i++)
		{
			if (Elevations[i] < min)
			{
				min = Elevations[i];
			}
			if (Elevations[i] > max)
			{
				max = Elevations[i];
			}
		}
		MinElevation = min;
		MaxElevation = max;
	}

	/// <summary>
	/// Records the station of the leftmost lowest point, or -1 for an empty profile.
	/// </summary>
	internal void UpdateMinStation()
	{
		MinStation = -1.0;
		if (Elevations.Count <= 0)
		{
			return;
		}
		double min = Elevations[0];
		MinStation = Stations[0];
		for (int i = 1; i < Elevations.Count; i++)
		{
			if (Elevations[i] < min)
			{
				min = Elevations[i];
				MinStation = Stations[i];
			}
		}
	}

	/// <summary>
	/// Returns the leftmost lowest index, or -1 with lowest set to 0 when empty.
	/// </summary>
	private int FindLowestIndex(out double lowest)
	{
		int index = -1;
		lowest = 0.0;
		if (Elevations.Count > 0)
		{
			lowest = Elevations[0];
			index = 0;
			for (int i = 1; i < Elevations.Count; i++)
			{
				if (Elevations[i] < lowest)
				{
					lowest = Elevations[i];
					index = i;
				}
			}
		}
		return index;
	}

	/// <summary>
	/// A lowest index of 0 or -1 returns early, since there is then no left side to bound. Each
	/// side keeps the nearest point at or above the level, searched from the crossing segment or
	/// from the lowest point. A side left at -1 is mapped to that end of the line by
	/// CreateTrimmedArc. Any exception is caught and only its message is written to the console.
	/// </summary>
	private void TrimToWaterLevel(TGIS_Shape shape, double level)
	{
		try
		{
			int lowestIndex = FindLowestIndex(out var _);
			if (lowestIndex <= 0)
			{
				return;
			}
			int left;
			if (formMain.GetTransectManager().UseCrossPt && IsSubmerged && WaterElevation < level)
			{
				left = FindLeftIndexAbove(lowerIndex, level);
			}
			else
			{
				left = FindLeftIndexAbove(lowestIndex, level);
			}
			int right;
			if (formMain.GetTransectManager().UseCrossPt && IsSubmerged && WaterElevation < level)
			{
				right = FindRightIndexAbove(upperIndex, level);
			}
			else
			{
				right = FindRightIndexAbove(lowestIndex, level);
			}
			if (left > 0 || right > left)
			{
				TrimShape(shape, left, right);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	/// <summary>
	/// The test is written as not-less-than, so a NaN elevation also counts as a match.
	/// </summary>
	private int FindRightIndexAbove(int startIndex, double level)
	{
		int result = -1;
		for (int i = startIndex; i < Elevations.Count; i++)
		{
			if (!(Elevations[i] < level))
			{
				result = i;
				break;
			}
		}
		return result;
	}

	private int FindLeftIndexAbove(int startIndex, double level)
	{
		int result = -1;
		for (int i = startIndex; i >= 0; i--)
		{
			if (!(Elevations[i] < level))
			{
				result = i;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Interpolates MaxHGL linearly between the inlet and outlet nodes by Slope over the conduit
	/// length. Example: inlet 10, outlet 8, Slope 25 and length 100 give 10 - 2*0.25 = 9.5.
	/// </summary>
	private double InterpolateMaxHgl(TGIS_Shape conduit)
	{
		TGIS_Shape inlet = formMain.gclass27_0.method_61(AppHelpers.GetShapeFieldString(conduit, "InletNode"));
		TGIS_Shape outlet = formMain.gclass27_0.method_61(AppHelpers.GetShapeFieldString(conduit, "OutletNode"));
		double inletHgl = Convert.ToDouble(inlet.GetField("MaxHGL"));
		double outletHgl = Convert.ToDouble(outlet.GetField("MaxHGL"));
		return inletHgl - (inletHgl - outletHgl) * Slope / conduit.Length();
	}

	private TGIS_Shape CreateTrimmedArc(int startIndex, int endIndex)
	{
		if (startIndex < 0)
		{
			startIndex = 0;
		}
		if (endIndex < 0)
		{
			endIndex = Stations.Count - 1;
		}
		// The trimmed piece starts at the start station and runs for the span between the
		// two stations.
		double length = Stations[startIndex];
		// start and segment are passed by ref to both splits, so the second split is given
		// whatever position the first one left in them.
		TGIS_Point start = vertices[0];
		int segment = 0;
		if (length > 0.0)
		{
			FormShapeSplit.SplitPolyline(vertices, ref start, length, ref segment);
		}
		length = Stations[endIndex] - length;
		List<TGIS_Point> points = FormShapeSplit.SplitPolyline(vertices, ref start, length, ref segment);
		TGIS_ShapeArc trimmed = new TGIS_ShapeArc();
		AppHelpers.SetShapePoints(trimmed, points.ToArray());
		return trimmed;
	}

	/// <summary>
	/// Nothing happens when the point lies inside the shape's extent or is judged between the line
	/// ends. Otherwise the point is added at the nearer end, followed by one more point a spacing
	/// further out.
	/// </summary>
	private void ExtendToPoint(TGIS_Shape shape, TGIS_Point point)
	{
		if (TGIS_Utils.GisIsPointInsideExtent(point, shape.Extent))
		{
			return;
		}
		TGIS_Point first = shape.GetPoint(0, 0);
		TGIS_Point last = shape.GetPoint(0, shape.GetNumPoints() - 1);
		if (!IsBetween(first, last, point, out var beforeFirst))
		{
			List<TGIS_Point> points = AppHelpers.GetShapePoints(shape);
			if (beforeFirst)
			{
				points.Insert(0, point);
				first = FlowLineBuilder.ExtendPoint(points[0], points[1], formMain.GetTransectManager().SpacingValue);
				points.Insert(0, first);
			}
			else
			{
				points.Add(point);
				last = FlowLineBuilder.ExtendPoint(points[points.Count - 1], points[points.Count - 2], formMain.GetTransectManager().SpacingValue);
				points.Add(last);
			}
			AppHelpers.SetShapePoints(shape, points.ToArray());
		}
	}

	/// <summary>
	/// Compares along Y only for a vertical line and along X otherwise, in either direction.
	/// Example: first (0,0), last (10,5) and point (-3,1) give false with beforeFirst true.
	/// </summary>
	private bool IsBetween(TGIS_Point first, TGIS_Point last, TGIS_Point point, out bool beforeFirst)
	{
		beforeFirst = false;
		if (first.X == last.X)
		{
			if (first.Y > last.Y)
			{
				if (point.Y > first.Y)
				{
					beforeFirst = true;
					return false;
				}
				if (point.Y < last.Y)
				{
					beforeFirst = false;
					return false;
				}
				return true;
			}
			if (point.Y < first.Y)
			{
				beforeFirst = true;
				return false;
			}
			if (point.Y > last.Y)
			{
				beforeFirst = false;
				return false;
			}
			return true;
		}
		if (first.Y == last.Y)
		{
			if (first.X > last.X)
			{
				if (point.X > first.X)
				{
					beforeFirst = true;
					return false;
				}
				if (point.X < last.X)
				{
					beforeFirst = false;
					return false;
				}
				return true;
			}
			if (point.X < first.X)
			{
				beforeFirst = true;
				return false;
			}
			if (point.X > last.X)
			{
				beforeFirst = false;
				return false;
			}
			return true;
		}
		if (first.X > last.X)
		{
			if (point.X > first.X)
			{
				beforeFirst = true;
				return false;
			}
			if (point.X < last.X)
			{
				beforeFirst = false;
				return false;
			}
			return true;
		}
		if (point.X < first.X)
		{
			beforeFirst = true;
			return false;
		}
		if (point.X > last.X)
		{
			beforeFirst = false;
			return false;
		}
		return true;
	}

	/// <summary>
	/// The level is the lowest elevation plus FixedDepth. A lowest point at the left end, or
	/// crossings that are missing or out of order, mark the transect invalid instead of trimming
	/// it.
	/// </summary>
	private void TrimToFixedDepth(TGIS_Shape shape)
	{
		if (shape == null || transectManager.FixedDepth <= 0.01)
		{
			return;
		}
		int lowestIndex = FindLowestIndex(out var level);
		if (lowestIndex <= 0)
		{
			transectManager.MarkInvalidTransect(shape.Uid, TextAlign.Value6);
			return;
		}
		level += transectManager.FixedDepth;
		int left = FindLeftCrossing(lowestIndex, level);
		int right = FindRightCrossing(lowestIndex, level);
		if (left < 0 || left >= right)
		{
			transectManager.MarkInvalidTransect(shape.Uid, TextAlign.Value6);
		}
		else
		{
			TrimShape(shape, left, right);
		}
	}

	/// <summary>
	/// Returns the left end of the first descending segment where Elevations[i-1] &gt;= level &gt;
	/// Elevations[i]. Example: elevations 8,3,1, start 2 and level 4 return 0.
	/// </summary>
	private int FindLeftCrossing(int startIndex, double level)
	{
		int i = startIndex;
		while (i > 0)
		{
			if (level > Elevations[i - 1] || level <= Elevations[i])
			{
				i--;
				continue;
			}
			return i - 1;
		}
		return -1;
	}

	/// <summary>
	/// Returns the right end of the first ascending segment where Elevations[i] &lt; level &lt;=
	/// Elevations[i+1], or -1.
	/// </summary>
	private int FindRightCrossing(int startIndex, double level)
	{
		int i = startIndex;
		while (i < Stations.Count - 1)
		{
			if (level <= Elevations[i] || level > Elevations[i + 1])
			{
				i++;
				continue;
			}
			return i + 1;
		}
		return -1;
	}

	/// <summary>
	/// Trims between the highest ground on each side of the crossing station. When a peak is the
	/// starting index itself, that side has no higher ground, and the transect is marked after the
	/// trim.
	/// </summary>
	private void TrimToBanks(TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		double distance = GetDistanceToPoint(arc);
		int leftStart;
		int rightStart = (leftStart = FindStationIndex(distance));
		if (leftStart >= 0)
		{
			int left = FindLeftPeak(leftStart);
			int right = FindRightPeak(rightStart);
			if (left < right)
			{
				TrimShape(shape, left, right);
				if (left == leftStart || right == rightStart)
				{
					transectManager.MarkInvalidTransect(shape.Uid, TextAlign.Value4);
				}
			}
		}
	}

	/// <summary>
	/// Skips the work when the indices already cover the whole line. Otherwise it replaces the
	/// geometry, re-samples it and locates the crossing again on the new line.
	/// </summary>
	private void TrimShape(TGIS_Shape shape, int startIndex, int endIndex)
	{
		if (startIndex != 0 || endIndex != Stations.Count - 1)
		{
			TGIS_Shape trimmed = CreateTrimmedArc(startIndex, endIndex);
			ExtendToPoint(trimmed, crossingPoint);
			shape.CopyGeometry(trimmed);
			Rebuild(shape);
			IsSubmerged = TryLocateStation(GetDistanceToPoint(arc));
		}
	}

	/// <summary>
	/// Uses &gt;=, so ties move to the rightmost highest point; FindLeftPeak uses &gt;, keeping the
	/// leftmost.
	/// </summary>
	private int FindRightPeak(int startIndex)
	{
		double peak = Elevations[startIndex];
		int result = startIndex;
		for (int i = startIndex; i < Elevations.Count; i++)
		{
			if (Elevations[i] >= peak)
			{
				peak = Elevations[i];
				result = i;
			}
		}
		return result;
	}

	private int FindLeftPeak(int startIndex)
	{
		double peak = Elevations[startIndex];
		int result = startIndex;
		for (int i = 0; i < startIndex; i++)
		{
			if (Elevations[i] > peak)
			{
				peak = Elevations[i];
				result = i;
			}
		}
		return result;
	}

	/// <summary>
	/// A station before the first returns 0, an exact match returns its index, and one inside a
	/// segment returns the segment's upper index. A station past the last returns -1. Example:
	/// stations 0,5,10 and station 7 give 2.
	/// </summary>
	private int FindStationIndex(double station)
	{
		int result = -1;
		if (Stations.Count > 0 && station < Stations[0])
		{
			return 0;
		}
		int i = 0;
		while (i < Stations.Count)
		{
			if (Stations[i] == station)
			{
				result = i;
				break;
			}
			if (i <= 0 || Stations[i - 1] >= station || station >= Stations[i])
			{
				i++;
				continue;
			}
			result = i;
			break;
		}
		return result;
	}

	/// <summary>
	/// The crossing point is used only when it lies on the profile and crossing-point mode is on.
	/// Otherwise the point set by FindLowestPoint is used.
	/// </summary>
	internal TGIS_Point GetActivePoint()
	{
		if (IsSubmerged)
		{
			return (!formMain.GetTransectManager().UseCrossPt) ? lowestPoint : crossingPoint;
		}
		return lowestPoint;
	}

	/// <summary>
	/// Writes the level interpolated between the upstream and downstream levels, rounded to three
	/// decimals. Example: 10 and 8 with Slope 30 and offset 120 give 9.5. A negative Slope writes
	/// nothing. The layer, field and field list default from the transect manager when null.
	/// </summary>
	internal void WriteDepthField(Transect transect, double upstreamLevel, double downstreamLevel,
		TGIS_LayerVector layer = null, string fieldName = null,
		List<PCSWMM.LyrProp.TField> fields = null)
	{
		if (transect != null && Slope >= 0.0)
		{
			if (layer == null)
			{
				layer = (TGIS_LayerVector)(formMain.tgis_ViewerWnd_0.Get(formMain.GetTransectManager().TransectLayerName));
			}
			TGIS_Shape shape = layer?.GetShape(Uid);
			if (shape == null)
			{
				return;
			}
			if (fieldName == null)
			{
				fieldName = TransectManager2.TransectFields()[4].ShortName;
			}

			if (fields == null)
			{
				fields = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
			}

			double level = (upstreamLevel - downstreamLevel) * Slope / transect.offset;
			level = Math.Round(upstreamLevel - level, 3);
			shape = shape.MakeEditable();
			shape.SetField(fieldName, level);
			ShapeExtensions.ApplyExpressionFields(shape, fields);
		}
	}

	/// <summary>
	/// Keeps vertices 0 through index and ends at the given point.
	/// </summary>
	internal TGIS_Shape CreateShapeUpTo(int index, TGIS_Point endPoint)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		for (int i = 0; i <= index; i++)
		{
			points.Add(vertices[i]);
		}
		points.Add(endPoint);
		return CreateArc(points);
	}

	/// <summary>
	/// Starts at the given point, keeps vertices after startIndex up to endIndex, and ends at
	/// endPoint.
	/// </summary>
	internal TGIS_Shape CreateShapeBetween(int startIndex, TGIS_Point startPoint, int endIndex, TGIS_Point endPoint)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		points.Add(startPoint);
		for (int i = startIndex + 1; i <= endIndex; i++)
		{
			points.Add(vertices[i]);
		}
		points.Add(endPoint);
		return CreateArc(points);
	}

	/// <summary>
	/// Starts at the given point and keeps every vertex after index.
	/// </summary>
	internal TGIS_Shape CreateShapeFrom(int index, TGIS_Point startPoint)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		points.Add(startPoint);
		for (int i = index + 1; i < vertices.Count; i++)
		{
			points.Add(vertices[i]);
		}
		return CreateArc(points);
	}

	private TGIS_Shape CreateArc(List<TGIS_Point> points)
	{
		TGIS_ShapeArc shape = new TGIS_ShapeArc();
		AppHelpers.SetShapePoints(shape, points.ToArray());
		return shape;
	}

	/// <summary>
	/// Writes one tab-separated station and elevation pair per line, using the current culture's
	/// number format. Clipboard.SetText needs an STA thread, as WinForms UI threads are.
	/// </summary>
	internal void CopyToClipboard()
	{
		if (Stations == null || Stations.Count == 0)
		{
			return;
		}
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		for (int i = 0; i < Stations.Count; i++)
		{
			stringBuilder.AppendLine(Stations[i].ToString() + "\t" + Elevations[i]);
		}
		Clipboard.SetText(stringBuilder.ToString());
	}

	/// <summary>
	/// Lazily computes the depth at which water would top the lower of the two banks around the
	/// lowest point; the -1 sentinel marks it as not yet computed, and later calls keep the first
	/// result. Example: elevations 6,2,0,3,5 give min(6,5) - 0 = 5. A lowest point at the left end
	/// yields 0.
	/// </summary>
	internal double MaxDepthForConveyancePlot
	{
		get
		{
			if (maxDepth < 0.0)
			{
				maxDepth = 0.0;
				int lowestIndex = FindLowestIndex(out var lowest);
				if (lowestIndex > 0)
				{
					double leftMax = GetMaxElevation(0, lowestIndex);
					double rightMax = GetMaxElevation(lowestIndex, Elevations.Count);
					maxDepth = Math.Min(leftMax, rightMax) - lowest;
				}
			}
			return maxDepth;
		}
	}

	/// <summary>
	/// The range is half-open: endIndex itself is not read.
	/// </summary>
	private double GetMaxElevation(int startIndex, int endIndex)
	{
		double max = Elevations[startIndex];
		for (int i = startIndex + 1; i < endIndex; i++)
		{
			if (max < Elevations[i])
			{
				max = Elevations[i];
			}
		}
		return max;
	}

	internal long Uid
	{
		get
		{
			return uid;
		}
		private set
		{
			uid = value;
		}
	}

	private long uid;

	internal string SectionId;

	internal string ConduitName;

	internal double Slope;

	/// <summary>
	/// Parallel to Elevations; index i of both lists is one profile point, and most methods assume
	/// equal counts.
	/// </summary>
	internal List<double> Stations;

	internal List<double> Elevations;

	internal double MinElevation;

	internal double MaxElevation;

	internal string Comment;

	internal bool IsValid;

	private TGIS_Point lowestPoint;

	internal TGIS_Point crossingPoint;

	/// <summary>
	/// lowerIndex and upperIndex are the ends of the segment holding the conduit crossing, set by
	/// TryLocateStation.
	/// </summary>
	internal int lowerIndex;

	internal int upperIndex;

	internal double WaterElevation;

	internal double WaterStation;

	internal double MinStation;

	/// <summary>
	/// True when the crossing station falls inside the profile's station range.
	/// </summary>
	internal bool IsSubmerged;

	internal TGIS_Point startPoint;

	internal TGIS_Point endPoint;

	internal double Length;

	internal double LeftRoughness;

	internal double RightRoughness;

	internal double StationTolerance = 0.01;

	internal double ElevationTolerance = 0.01;

	internal double PointTolerance = 0.01;

	internal bool HasFlag;

	private FormMain formMain;

	private TransectManager2 transectManager;

	private TGIS_LayerPixel demLayer;

	private TGIS_ShapeArc arc;

	/// <summary>
	/// -1 means not yet computed; see MaxDepthForConveyancePlot.
	/// </summary>
	private double maxDepth = -1.0;

	internal double cachedValue;
}
