using System;
using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// One reach of a channel centre line for which FlowLineBuilder2 generates transects: its line,
/// the depth reference lengths (downstream and upstream) of its links, its upstream and downstream
/// neighbours, and the bank lines built when the channel is smoothed.
/// </summary>
internal class FlowLine
{
	/// <summary>Flow Lines layer of the current line, looked up again for each line (ResetFlowLinesLayer).</summary>
	private static TGIS_LayerVector flowLinesLayer;

	private static bool flowLinesLayerRead;

	private readonly FlowLineBuilder2 owner;

	private TGIS_ShapeArc line;

	private readonly string lineName;

	private readonly double downstreamLength;

	private readonly double upstreamLength;

	/// <summary>The line as it was before OffsetLine moved it.</summary>
	private TGIS_Shape referenceLine;

	private FlowLine upstream;

	private FlowLine downstream;

	private string[] linkNames;

	private FlowLineBuilder banks;

	internal FlowLineBuilder2 Owner => owner;

	internal FlowLine(FlowLineBuilder2 owner, TGIS_ShapeArc line, string lineName, double downstreamLength, double upstreamLength)
	{
		this.owner = owner;
		this.line = line;
		this.lineName = lineName;
		this.downstreamLength = downstreamLength;
		this.upstreamLength = upstreamLength;
	}

	/// <summary>Forgets the Flow Lines layer, so the next line looks it up again.</summary>
	internal static void ResetFlowLinesLayer()
	{
		flowLinesLayer = null;
		flowLinesLayerRead = false;
	}

	internal TGIS_Shape GetLine()
	{
		return line;
	}

	/// <summary>First point of the line.</summary>
	internal TGIS_Point GetStartPoint()
	{
		return line.GetPoint(0, 0);
	}

	/// <summary>Last point of the line.</summary>
	internal TGIS_Point GetEndPoint()
	{
		return line.GetPoint(0, line.GetNumPoints() - 1);
	}

	/// <summary>Station of the line: the downstream length of its links.</summary>
	internal double GetDownstreamLength()
	{
		return downstreamLength;
	}

	/// <summary>The upstream length of the line's links, used in the second depth mode.</summary>
	internal double GetUpstreamLength()
	{
		return upstreamLength;
	}

	/// <summary>The line before it was moved by OffsetLine, or null when it was not moved.</summary>
	internal TGIS_Shape GetReferenceLine()
	{
		return referenceLine;
	}

	/// <summary>Upstream neighbour, set by FlowLineIndex.</summary>
	internal FlowLine GetUpstream()
	{
		return upstream;
	}

	internal void SetUpstream(FlowLine value)
	{
		upstream = value;
	}

	/// <summary>Downstream neighbour, set by FlowLineIndex.</summary>
	internal FlowLine GetDownstream()
	{
		return downstream;
	}

	internal void SetDownstream(FlowLine value)
	{
		downstream = value;
	}

	/// <summary>
	/// Moves the line sideways by offset (to the left of its direction for a positive offset),
	/// keeping the original as the reference line.
	/// </summary>
	internal void OffsetLine(double offset)
	{
		List<TGIS_Point> points = AppHelpers.GetShapePoints(line);
		if (points.Count < 2 || offset == 0.0)
		{
			return;
		}
		TGIS_ShapeArc original = new TGIS_ShapeArc();
		AppHelpers.SetShapePoints(original, points.ToArray());
		referenceLine = original;
		TGIS_Point[] moved = new TGIS_Point[points.Count];
		for (int i = 0; i < points.Count; i++)
		{
			// Each vertex moves along the normal of the direction from its previous to its next
			// vertex, so inner vertices keep the line parallel on both neighbouring segments.
			TGIS_Point before = points[Math.Max(0, i - 1)];
			TGIS_Point after = points[Math.Min(points.Count - 1, i + 1)];
			double dx = after.X - before.X;
			double dy = after.Y - before.Y;
			double length = Math.Sqrt(dx * dx + dy * dy);
			if (length == 0.0)
			{
				moved[i] = points[i];
				continue;
			}
			moved[i] = new TGIS_Point(points[i].X - dy / length * offset, points[i].Y + dx / length * offset);
		}
		TGIS_ShapeArc shifted = new TGIS_ShapeArc();
		AppHelpers.SetShapePoints(shifted, moved);
		line = shifted;
	}

	/// <summary>
	/// Adds the line's transects to the transect layer: one every interval, starting half an
	/// interval in so that neighbouring lines do not both put one on their shared end. Each
	/// transect runs from bank to bank when the banks were built, else straight across; it is
	/// snapped to its neighbours and then passed to applyFields.
	/// </summary>
	internal void AddTransects(Action<TGIS_Shape> applyFields)
	{
		TGIS_LayerVector layer = owner.GetFlowLinesLayer();
		double interval = AppContext.MainForm.GetTransectManager().IntervalValue;
		List<TGIS_Point> points = AppHelpers.GetShapePoints(line);
		if (layer == null || interval <= 0.0 || points.Count < 2)
		{
			return;
		}
		double halfLength = GetTransectLength() / 2.0;
		double total = line.Length();
		for (double station = interval / 2.0; station <= total; station += interval)
		{
			TGIS_Point next;
			TGIS_Point point = PointAt(points, station, out next);
			TGIS_ShapeArc transect;
			if (banks != null)
			{
				transect = new TGIS_ShapeArc();
				AppHelpers.SetShapePoints(transect, new TGIS_Point[] { banks.ProjectLeft(point), point, banks.ProjectRight(point) });
			}
			else
			{
				transect = FlowLineBuilder.CreateArcFromPoints(point, next, halfLength, true);
			}
			TGIS_Shape shape = layer.AddShape(transect);
			owner.SnapToNeighbours(shape);
			applyFields(shape);
		}
	}

	/// <summary>Names of the links the line was joined from.</summary>
	internal void SetLinkNames(string[] names)
	{
		linkNames = names;
	}

	/// <summary>
	/// Smoothed channel: builds the two bank lines half a transect length either side of the line
	/// (FlowLineBuilder), draws them and the centre line on the Flow Lines layer, and adds the line.
	/// </summary>
	internal void AddWithBanks(List<FlowLine> lines, TGIS_ShapeArc centerline)
	{
		banks = new FlowLineBuilder(this, GetTransectLength() / 2.0, AppContext.MainForm.GetTransectManager().parameterSet.Straightening);
		TGIS_LayerVector layer = GetFlowLinesOutput();
		if (layer != null)
		{
			banks.AddBanksToLayer(layer);
		}
		AddCenterline(layer, centerline);
		lines.Add(this);
	}

	/// <summary>Straight transects: draws the centre line on the Flow Lines layer and adds the line.</summary>
	internal void AddWithoutBanks(List<FlowLine> lines, TGIS_ShapeArc centerline)
	{
		AddCenterline(GetFlowLinesOutput(), centerline);
		lines.Add(this);
	}

	/// <summary>
	/// Transect length of the line: interpolated on its station or upstream length by the depth
	/// mode, else the manager's length.
	/// </summary>
	private double GetTransectLength()
	{
		if (owner.GetMode() == BorderStyle2.Value2)
		{
			return owner.InterpolateElevation(GetUpstreamLength());
		}
		return owner.InterpolateStation(GetDownstreamLength());
	}

	private static TGIS_LayerVector GetFlowLinesOutput()
	{
		if (!flowLinesLayerRead)
		{
			flowLinesLayer = AppContext.MainForm.tgis_ViewerWnd_0.Get(FlowLineBuilder2.FlowLinesLayerName) as TGIS_LayerVector;
			flowLinesLayerRead = true;
		}
		return flowLinesLayer;
	}

	/// <summary>The moved centre line when there is one, else the line itself.</summary>
	private void AddCenterline(TGIS_LayerVector layer, TGIS_ShapeArc centerline)
	{
		if (layer == null)
		{
			return;
		}
		TGIS_Shape shape = layer.AddShape(centerline ?? line);
		shape.SetField(FlowLineBuilder2.LineTypeField, centerline != null ? FlowLineBuilder2.SmoothedCenterlineLabel : FlowLineBuilder2.ChannelCenterlineLabel);
	}

	/// <summary>The point at distance along the points, with the following vertex for direction.</summary>
	private static TGIS_Point PointAt(List<TGIS_Point> points, double distance, out TGIS_Point next)
	{
		for (int i = 1; i < points.Count; i++)
		{
			double length = TGIS_Utils.GisPoint2Point(points[i - 1], points[i]);
			if (distance <= length && length > 0.0)
			{
				double t = distance / length;
				next = points[i];
				return new TGIS_Point(points[i - 1].X + (points[i].X - points[i - 1].X) * t, points[i - 1].Y + (points[i].Y - points[i - 1].Y) * t);
			}
			distance -= length;
		}
		// Past the end: the last point, directed away from the vertex before it.
		TGIS_Point last = points[points.Count - 1];
		TGIS_Point previous = points[points.Count - 2];
		next = new TGIS_Point(last.X + (last.X - previous.X), last.Y + (last.Y - previous.Y));
		return last;
	}

	/// <summary>Whether two points are the same vertex.</summary>
	internal static bool SamePoint(TGIS_Point first, TGIS_Point second)
	{
		return TGIS_Utils.GisPoint2Point(first, second) < 1E-06;
	}
}

/// <summary>
/// The centre lines before merging, used to find each merged line's neighbours: the line that
/// ends where it starts (upstream) and the line that starts where it ends (downstream).
/// </summary>
internal class FlowLineIndex
{
	private readonly List<FlowLine> lines;

	/// <summary>The builder's own settings are reached through the flow lines.</summary>
	internal FlowLineIndex(List<FlowLine> lines, FlowLineBuilder2 builder)
	{
		this.lines = new List<FlowLine>(lines);
	}

	/// <summary>
	/// Links each merged line to its neighbours and derives its output lines as for network
	/// centre lines (moved centre line, smoothed channel or straight transects).
	/// </summary>
	internal List<FlowLine> BuildOutputLines(List<FlowLine> merged)
	{
		LineToolOptions options = AppContext.MainForm.GetTransectManager().parameterSet;
		List<FlowLine> result = new List<FlowLine>();
		TGIS_ShapeArc centerline = null;
		for (int i = 0; i < merged.Count; i++)
		{
			FlowLine flowLine = merged[i];
			flowLine.SetUpstream(Find(flowLine, true));
			flowLine.SetDownstream(Find(flowLine, false));
			FlowLine.ResetFlowLinesLayer();
			if (options.JoinLines)
			{
				centerline = flowLine.GetLine().AsArc();
			}
			if (options.SmoothFlowPath)
			{
				flowLine.AddWithBanks(result, centerline);
			}
			else
			{
				flowLine.AddWithoutBanks(result, centerline);
			}
		}
		return result;
	}

	private FlowLine Find(FlowLine flowLine, bool upstream)
	{
		TGIS_Point point = upstream ? flowLine.GetStartPoint() : flowLine.GetEndPoint();
		for (int i = 0; i < lines.Count; i++)
		{
			if (lines[i] == flowLine)
			{
				continue;
			}
			if (FlowLine.SamePoint(upstream ? lines[i].GetEndPoint() : lines[i].GetStartPoint(), point))
			{
				return lines[i];
			}
		}
		return null;
	}
}

/// <summary>
/// Joins lines that meet end to end: MergeChains merges the given flow lines into chains through
/// points where exactly two of them meet; JoinPiecesToBank extends a bank line with the pieces touching
/// its ends, and GetRemainingPieces gives the pieces left over.
/// </summary>
internal class FlowLineMerger
{
	private readonly List<FlowLine> lines;

	private readonly List<TGIS_Shape> pieces;

	internal FlowLineMerger(List<FlowLine> lines)
	{
		this.lines = lines;
		pieces = new List<TGIS_Shape>();
		for (int i = 0; i < lines.Count; i++)
		{
			pieces.Add(lines[i].GetLine());
		}
	}

	/// <summary>The pieces not joined to a bank.</summary>
	internal List<TGIS_Shape> GetRemainingPieces()
	{
		return pieces;
	}

	/// <summary>
	/// Chains of lines meeting at points shared by exactly two lines become one flow line each,
	/// taking the first line's builder, its name only when it stands alone, and the largest
	/// lengths of the chain.
	/// </summary>
	internal List<FlowLine> MergeChains()
	{
		List<FlowLine> result = new List<FlowLine>();
		bool[] used = new bool[lines.Count];
		for (int i = 0; i < lines.Count; i++)
		{
			if (used[i])
			{
				continue;
			}
			used[i] = true;
			List<TGIS_Point> points = AppHelpers.GetShapePoints(lines[i].GetLine());
			List<FlowLine> chain = new List<FlowLine> { lines[i] };
			bool joined = true;
			while (joined)
			{
				joined = false;
				for (int j = 0; j < lines.Count; j++)
				{
					if (used[j])
					{
						continue;
					}
					List<TGIS_Point> other = AppHelpers.GetShapePoints(lines[j].GetLine());
					if (IsSimpleJoint(points[0], other) && Append(points, other) || IsSimpleJoint(points[points.Count - 1], other) && Append(points, other))
					{
						used[j] = true;
						chain.Add(lines[j]);
						joined = true;
					}
				}
			}
			if (chain.Count == 1)
			{
				result.Add(lines[i]);
				continue;
			}
			TGIS_ShapeArc arc = new TGIS_ShapeArc();
			AppHelpers.SetShapePoints(arc, points.ToArray());
			double downstreamLength = 0.0;
			double upstreamLength = 0.0;
			for (int k = 0; k < chain.Count; k++)
			{
				downstreamLength = Math.Max(downstreamLength, chain[k].GetDownstreamLength());
				upstreamLength = Math.Max(upstreamLength, chain[k].GetUpstreamLength());
			}
			result.Add(new FlowLine(chain[0].Owner, arc, null, downstreamLength, upstreamLength));
		}
		return result;
	}

	/// <summary>Joins to the bank, in place, every piece that touches one of its ends.</summary>
	internal void JoinPiecesToBank(TGIS_Shape bank)
	{
		List<TGIS_Point> points = AppHelpers.GetShapePoints(bank);
		bool changed = false;
		bool joined = true;
		while (joined)
		{
			joined = false;
			for (int i = pieces.Count - 1; i >= 0; i--)
			{
				if (Append(points, AppHelpers.GetShapePoints(pieces[i])))
				{
					pieces.RemoveAt(i);
					joined = true;
					changed = true;
				}
			}
		}
		if (changed)
		{
			AppHelpers.SetShapePoints(bank, points.ToArray());
		}
	}

	/// <summary>A point where exactly two of the lines end, one of them being other.</summary>
	private bool IsSimpleJoint(TGIS_Point point, List<TGIS_Point> other)
	{
		if (!FlowLine.SamePoint(point, other[0]) && !FlowLine.SamePoint(point, other[other.Count - 1]))
		{
			return false;
		}
		int count = 0;
		for (int i = 0; i < lines.Count; i++)
		{
			if (FlowLine.SamePoint(point, lines[i].GetStartPoint()))
			{
				count++;
			}
			if (FlowLine.SamePoint(point, lines[i].GetEndPoint()))
			{
				count++;
			}
		}
		return count == 2;
	}

	/// <summary>
	/// Adds other to points when one of its ends meets one of theirs, reversed where needed so the
	/// result stays one line; the shared point is kept once.
	/// </summary>
	private static bool Append(List<TGIS_Point> points, List<TGIS_Point> other)
	{
		if (points.Count == 0 || other.Count == 0)
		{
			return false;
		}
		List<TGIS_Point> reversed = new List<TGIS_Point>(other);
		reversed.Reverse();
		if (FlowLine.SamePoint(points[points.Count - 1], other[0]))
		{
			points.AddRange(other.GetRange(1, other.Count - 1));
		}
		else if (FlowLine.SamePoint(points[points.Count - 1], other[other.Count - 1]))
		{
			points.AddRange(reversed.GetRange(1, reversed.Count - 1));
		}
		else if (FlowLine.SamePoint(points[0], other[other.Count - 1]))
		{
			points.InsertRange(0, other.GetRange(0, other.Count - 1));
		}
		else if (FlowLine.SamePoint(points[0], other[0]))
		{
			points.InsertRange(0, reversed.GetRange(0, reversed.Count - 1));
		}
		else
		{
			return false;
		}
		return true;
	}
}
