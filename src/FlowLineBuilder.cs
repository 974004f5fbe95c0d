/// <summary>
/// Builds two bank lines that lie a fixed offset on either side of a flow line's centre line, and
/// later snaps points onto them. The constructor tries three routes in order. When the flow line
/// has upstream or downstream neighbours, it buffers the joined line and cuts out the section that
/// belongs to this line. Otherwise it buffers the centre line and splits the outline, either with
/// the centre line extended past both ends or, when a reference line exists, with cross cuts at the
/// ends. Every route passes its candidate pieces to AssignBanks, which keeps the two longest, folds
/// in any leftovers and decides which is left. Most helpers read the shared centerLine field, which
/// the first route briefly swaps for the joined line.
/// </summary>
internal class FlowLineBuilder {
    /// <summary>
    /// Bank lines that AssignBanks sets; after the ordering check in AssignBanks, leftBank is the
    /// piece whose nearer end lies closer to the point GetLeftStartPoint returns.
    /// </summary>
    private TatukGIS.NDK.TGIS_Shape leftBank;

    private TatukGIS.NDK.TGIS_Shape rightBank;

    /// <summary>
    /// Created only at the end of the constructor, so ProjectLeft and ProjectRight rely on
    /// construction having finished.
    /// </summary>
    private ArcPointSnapper leftSnapper;

    private ArcPointSnapper rightSnapper;

    private FlowLine flowLine;

    /// <summary>
    /// Normally the flow line's own line; TryBuildFromJoinedLine replaces it with the joined
    /// neighbour line for a while and always restores it in its finally block.
    /// </summary>
    private TatukGIS.NDK.TGIS_Shape centerLine;

    /// <summary>
    /// Buffer distance. It also scales the end tolerance, the end extension, the cut lengths and
    /// the piece-size thresholds used throughout.
    /// </summary>
    private double offset;

    /// <summary>
    /// Throws ShapeException when no route yields at least two usable pieces, or when a long
    /// leftover piece cannot be placed on either bank.
    /// </summary>
    internal FlowLineBuilder(FlowLine line, double offsetDistance, int smoothing) {
        flowLine = line;
        centerLine = line.GetLine();
        offset = offsetDistance;
        // The joined route smooths the buffer outline before splitting it, so only the other two
        // routes smooth the finished banks.
        if (!TryBuildFromJoinedLine(smoothing)) {
            if (line.GetReferenceLine() == null) {
                AssignBanks(SplitBufferByCenterLine(centerLine));
            } else {
                BuildWithReferenceLine();
            }
            SmoothBanks(smoothing);
        }
        // Snappers are built from the final bank shapes, so any later change to the banks would
        // not reach them.
        CreateSnappers();
    }

    private void CreateSnappers() {
        leftSnapper = new ArcPointSnapper(leftBank.AsArc());
        rightSnapper = new ArcPointSnapper(rightBank.AsArc());
    }

    private void SmoothBanks(int smoothing) {
        ShapeExtensions.SmoothShape(leftBank, smoothing);
        ShapeExtensions.SmoothShape(rightBank, smoothing);
    }

    /// <summary>
    /// Splits the buffer ring at the two points where the extended centre line crosses it, then
    /// trims the end caps away, leaving the two side strands.
    /// </summary>
    private System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> SplitBufferByCenterLine(TatukGIS.NDK.TGIS_Shape shape) {
        TatukGIS.NDK.TGIS_ShapeArc outline = CreateBufferOutline(shape);
        TatukGIS.NDK.TGIS_ShapeArc extended = CreateExtendedArc(shape);
        return SplitAndTrim(outline, extended);
    }

    /// <summary>
    /// Returns the number of points left after trimming. The shape is rewritten only when something
    /// was removed.
    /// </summary>
    private int TrimEndPoints(TatukGIS.NDK.TGIS_Shape shape) {
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> points = AppHelpers.GetShapePoints(shape);
        int originalCount = points.Count;
        TrimPointsNear(points, centerLine.GetPoint(0, 0));
        TrimPointsNear(points, centerLine.GetPoint(0, centerLine.GetNumPoints() - 1));
        // When nothing was trimmed, the shape is left untouched.
        if (points.Count < originalCount) {
            AppHelpers.SetShapePoints(shape, points.ToArray());
        }
        return points.Count;
    }

    /// <summary>
    /// A little more than the offset, so cap points lying exactly one offset from a centre-line end
    /// count as near. Example: offset 50 gives 50 + min(2, 0.5) = 50.5; offset 500 gives 500 + 2 =
    /// 502.
    /// </summary>
    private double GetEndTolerance() {
        return offset + System.Math.Min(2d, offset * 0.01);
    }

    /// <summary>
    /// Removes runs of points at the head and the tail of the list that hug endPoint. A point is
    /// dropped only while it and its inner neighbour are both inside the tolerance, so the last
    /// point of a run stays and the strand still reaches the cap edge.
    /// </summary>
    private void TrimPointsNear(System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> points, TatukGIS.NDK.TGIS_Point endPoint) {
        // Lists with fewer than three points are left alone, so short pieces are never cut down.
        if (points.Count < 3) {
            return;
        }
        double tolerance = GetEndTolerance();
        // The loop can shrink the list to a single point; callers treat a result of one point or
        // fewer as a piece to discard.
        while (points.Count >= 2
            && TatukGIS.NDK.TGIS_Utils.GisPoint2Point(points[0], endPoint) < tolerance
            && TatukGIS.NDK.TGIS_Utils.GisPoint2Point(points[1], endPoint) < tolerance) {
            points.RemoveAt(0);
        }
        while (points.Count >= 2
            && TatukGIS.NDK.TGIS_Utils.GisPoint2Point(points[points.Count - 1], endPoint) < tolerance
            && TatukGIS.NDK.TGIS_Utils.GisPoint2Point(points[points.Count - 2], endPoint) < tolerance) {
            points.RemoveAt(points.Count - 1);
        }
    }

    /// <summary>
    /// Needs at least two pieces, otherwise it throws. It takes the longest piece as one bank and
    /// the next longest as the other, each passed through FixShape.
    /// </summary>
    private void AssignBanks(System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> pieces) {
        if (pieces != null && pieces.Count >= 2) {
            int index = IndexOfLongest(pieces);
            leftBank = AppHelpers.SharedTopology().FixShape(pieces[index], true);
            pieces.RemoveAt(index);
            index = IndexOfLongest(pieces);
            rightBank = AppHelpers.SharedTopology().FixShape(pieces[index], true);
            pieces.RemoveAt(index);
            // With pieces still left over, the two longest may be parts of the same side. If their
            // union forms one part, that union becomes one bank and the next longest piece becomes
            // the other.
            if (pieces.Count > 0) {
                TatukGIS.NDK.TGIS_Shape joined = leftBank.Union(rightBank, true);
                if (joined != null && joined.GetNumParts() == 1) {
                    leftBank = joined;
                    index = IndexOfLongest(pieces);
                    rightBank = AppHelpers.SharedTopology().FixShape(pieces[index], true);
                    pieces.RemoveAt(index);
                }
            }
            // Anything still left is either attached to a bank or, if long, makes
            // MergeRemainingPieces throw.
            if (pieces.Count > 0) {
                MergeRemainingPieces(pieces);
            }
            // Banks are swapped when the right bank's nearer end is closer to this start point
            // than the left bank's is, which fixes which side is left whatever order the pieces
            // arrived in.
            TatukGIS.NDK.TGIS_Point leftStart = GetLeftStartPoint();
            if (GetEndDistance(leftStart, leftBank) > GetEndDistance(leftStart, rightBank)) {
                TatukGIS.NDK.TGIS_Shape swap = leftBank;
                leftBank = rightBank;
                rightBank = swap;
            }
        } else {
            throw new ShapeException(centerLine);
        }
    }

    /// <summary>
    /// A single leftover shorter than the offset is ignored. Otherwise each piece is wrapped in a
    /// FlowLine so that FlowLineMerger can join pieces onto either bank.
    /// </summary>
    private void MergeRemainingPieces(System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> pieces) {
        if (pieces.Count == 1 && pieces[0].Length() < offset) {
            return;
        }
        System.Collections.Generic.List<FlowLine> lines = new System.Collections.Generic.List<FlowLine>();
        for (int i = 0; i < pieces.Count; i++) {
            lines.Add(new FlowLine(null, pieces[i].AsArc(), null, 0d, 0d));
        }
        FlowLineMerger merger = new FlowLineMerger(lines);
        merger.JoinPiecesToBank(leftBank);
        merger.JoinPiecesToBank(rightBank);
        // Reassigns only the local list; the caller's list is unchanged.
        pieces = merger.GetRemainingPieces();
        if (pieces.Count > 0) {
            // Leftovers lying between the centre line and a bank are added to that bank as extra
            // parts and removed from the list, left side first.
            AbsorbContainedPieces(pieces, true);
            AbsorbContainedPieces(pieces, false);
            for (int i = 0; i < pieces.Count; i++) {
                // A leftover longer than the offset that could not be absorbed is added, together
                // with both banks, to the "Flow Lines" layer, and then the build fails.
                if (pieces[i].Length() > offset) {
                    AddToFlowLinesLayer(pieces[i], true);
                    throw new ShapeException(centerLine);
                }
            }
        }
    }

    /// <summary>
    /// Walks the list backwards so that removing an item does not skip the next one.
    /// </summary>
    private void AbsorbContainedPieces(System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> pieces, bool left) {
        TatukGIS.NDK.TGIS_Shape bank = left ? leftBank : rightBank;
        TatukGIS.NDK.TGIS_ShapePolygon area = CreateEnclosingPolygon(bank);
        for (int i = pieces.Count - 1; i >= 0; i--) {
            if (area.Contains(pieces[i])) {
                ShapeExtensions.SetParts(bank, AppHelpers.GetShapeParts(pieces[i]));
                pieces.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Forms a ring from the centre line followed by the bank. The bank is reversed when its first
    /// point is nearer the centre start, so the ring runs centre start, centre end, bank far end,
    /// bank near end and does not cross itself.
    /// </summary>
    private TatukGIS.NDK.TGIS_ShapePolygon CreateEnclosingPolygon(TatukGIS.NDK.TGIS_Shape bank) {
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> points = AppHelpers.GetShapePoints(centerLine);
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> bankPoints = AppHelpers.GetShapePoints(bank);
        double toFirst = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(points[0], bankPoints[0]);
        double toLast = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(points[0], bankPoints[bankPoints.Count - 1]);
        if (toFirst < toLast) {
            bankPoints.Reverse();
        }
        points.AddRange(bankPoints);
        TatukGIS.NDK.TGIS_ShapePolygon polygon = new TatukGIS.NDK.TGIS_ShapePolygon();
        AppHelpers.SetShapePoints(polygon, points.ToArray());
        return polygon;
    }

    /// <summary>
    /// Does nothing when the viewer has no layer named "Flow Lines".
    /// </summary>
    private void AddToFlowLinesLayer(TatukGIS.NDK.TGIS_Shape shape, bool includeBanks) {
        TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get("Flow Lines");
        if (layer != null) {
            if (includeBanks) {
                layer.AddShape(leftBank);
                layer.AddShape(rightBank);
            }
            layer.AddShape(shape);
        }
    }

    /// <summary>
    /// Returns the first point of the cross line that CreateArcFromPoints builds at the first
    /// centre vertex, one offset out. Needs a centre line with at least two points.
    /// </summary>
    private TatukGIS.NDK.TGIS_Point GetLeftStartPoint() {
        TatukGIS.NDK.TGIS_Point first = centerLine.GetPoint(0, 0);
        TatukGIS.NDK.TGIS_Point second = centerLine.GetPoint(0, 1);
        return CreateArcFromPoints(first, second, offset, true).GetPoint(0, 0);
    }

    /// <summary>
    /// With a zero offset there is no buffer, and the shape itself is used as the outline.
    /// </summary>
    private TatukGIS.NDK.TGIS_ShapeArc CreateBufferOutline(TatukGIS.NDK.TGIS_Shape shape) {
        if (offset == 0d) {
            return shape.AsArc();
        }
        return ((TatukGIS.NDK.TGIS_ShapePolygon)AppHelpers.SharedTopology().MakeBuffer(shape, offset)).AsArc();
    }

    /// <summary>
    /// Adds a point beyond each end of the shape, along its first and last non-zero-length
    /// segments, so the line passes right through the round buffer caps and crosses the outline at
    /// both ends.
    /// </summary>
    private TatukGIS.NDK.TGIS_ShapeArc CreateExtendedArc(TatukGIS.NDK.TGIS_Shape shape) {
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> points = AppHelpers.GetShapePoints(shape);
        // Extension is offset + max(20, offset). Example: offset 10 gives 30 and offset 50 gives
        // 100, both more than the offset-sized cap.
        double extension = offset + System.Math.Max(20d, offset);
        int index = 1;
        // Skips repeated leading points, because a zero-length segment has no direction.
        for (; index < points.Count; index++) {
            if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(points[index - 1], points[index]) != 0d) {
                break;
            }
        }
        TatukGIS.NDK.TGIS_Point extended = ExtendPoint(points[index - 1], points[index], extension);
        points.Insert(0, extended);
        index = points.Count - 1;
        // Stops at index 1 because index 0 now holds the point inserted at the start.
        for (; index > 1; index--) {
            if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(points[index], points[index - 1]) != 0d) {
                break;
            }
        }
        extended = ExtendPoint(points[index], points[index - 1], extension);
        points.Add(extended);
        TatukGIS.NDK.TGIS_ShapeArc arc = new TatukGIS.NDK.TGIS_ShapeArc();
        AppHelpers.SetShapePoints(arc, points.ToArray());
        return arc;
    }

    /// <summary>
    /// Returns the point lying distance beyond start, on the side away from end. Example: start
    /// (0,0), end (10,0), distance 5 gives x = 10 - 10 * 15 / 10 = -5, so the result is (-5,0).
    /// Coincident points return start.
    /// </summary>
    internal static TatukGIS.NDK.TGIS_Point ExtendPoint(TatukGIS.NDK.TGIS_Point start, TatukGIS.NDK.TGIS_Point end, double distance) {
        double length = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(start, end);
        if (length == 0d) {
            return start;
        }
        double x = end.X - (end.X - start.X) * (length + distance) / length;
        double y = end.Y - (end.Y - start.Y) * (length + distance) / length;
        return new TatukGIS.NDK.TGIS_Point(x, y);
    }

    /// <summary>
    /// Same calculation as ExtendPoint, for screen points in float precision.
    /// </summary>
    internal static System.Drawing.PointF ExtendPointF(System.Drawing.PointF start, System.Drawing.PointF end, float distance) {
        float length = AppHelpers.GetPointFDistance(start, end);
        if (length == 0f) {
            return start;
        }
        float x = end.X - (end.X - start.X) * (length + distance) / length;
        float y = end.Y - (end.Y - start.Y) * (length + distance) / length;
        return new System.Drawing.PointF(x, y);
    }

    /// <summary>
    /// Distance from the point to the nearer of the shape's first and last points in part 0.
    /// </summary>
    private double GetEndDistance(TatukGIS.NDK.TGIS_Point point, TatukGIS.NDK.TGIS_Shape shape) {
        TatukGIS.NDK.TGIS_Point end = shape.GetPoint(0, 0);
        double toStart = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, end);
        int count = shape.GetNumPoints();
        end = shape.GetPoint(0, count - 1);
        double toEnd = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, end);
        return System.Math.Min(toStart, toEnd);
    }

    /// <summary>
    /// A piece is kept only if more than one point survives trimming of the cap ends.
    /// </summary>
    private System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> SplitAndTrim(TatukGIS.NDK.TGIS_Shape shape, TatukGIS.NDK.TGIS_ShapeArc arc) {
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> result = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape>();
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> pieces = SplitByArc(shape, arc);
        for (int i = 0; i < pieces.Count; i++) {
            TatukGIS.NDK.TGIS_Shape piece = pieces[i];
            if (TrimEndPoints(piece) > 1) {
                result.Add(piece);
            }
        }
        return result;
    }

    /// <summary>
    /// Entries in the split result that are not shapes are skipped, and then the three-piece case
    /// is merged.
    /// </summary>
    private System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> SplitByArc(TatukGIS.NDK.TGIS_Shape shape, TatukGIS.NDK.TGIS_ShapeArc arc) {
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> result = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape>();
        System.Collections.ArrayList split = (System.Collections.ArrayList)(object)AppHelpers.SharedTopology().SplitByArc(shape, arc);
        for (int i = 0; i < split.Count; i++) {
            TatukGIS.NDK.TGIS_Shape piece = split[i] as TatukGIS.NDK.TGIS_Shape;
            if (piece != null) {
                result.Add(piece);
            }
        }
        MergeOuterPieces(result, arc);
        return result;
    }

    /// <summary>
    /// Returns -1 for an empty list or when no length is above zero. On ties the earliest piece
    /// wins.
    /// </summary>
    private int IndexOfLongest(System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> shapes) {
        int index = -1;
        double longest = 0d;
        for (int i = 0; i < shapes.Count; i++) {
            double length = shapes[i].Length();
            if (length > longest) {
                longest = length;
                index = i;
            }
        }
        return index;
    }

    /// <summary>
    /// Builds a two-point line centred on the first or the second point. Its ends come from
    /// MapControl.smethod_28 using the angle between the two points and the given distance. The
    /// callers pass offset * 2 so the line reaches across the buffer.
    /// </summary>
    internal static TatukGIS.NDK.TGIS_ShapeArc CreateArcFromPoints(TatukGIS.NDK.TGIS_Point first, TatukGIS.NDK.TGIS_Point second, double distance, bool atFirst) {
        TatukGIS.NDK.TGIS_Point origin = atFirst ? first : second;
        double angle = MapControl.smethod_27(first, second, true);
        first = MapControl.smethod_28(origin, angle, distance, true, true, null);
        second = MapControl.smethod_28(origin, angle, distance, false, true, null);
        TatukGIS.NDK.TGIS_ShapeArc arc = new TatukGIS.NDK.TGIS_ShapeArc();
        AppHelpers.SetShapeLine(arc, first, second);
        return arc;
    }

    /// <summary>
    /// Tags each bank with its side in the LineType field.
    /// </summary>
    internal void AddBanksToLayer(TatukGIS.NDK.TGIS_LayerVector layer) {
        layer.AddShape(leftBank).SetField("LineType", "Left bank flow line");
        layer.AddShape(rightBank).SetField("LineType", "Right bank flow line");
    }

    /// <summary>
    /// Valid only after construction, because the snappers are created last.
    /// </summary>
    internal TatukGIS.NDK.TGIS_Point ProjectLeft(TatukGIS.NDK.TGIS_Point point) {
        return leftSnapper.GetNearestPoint(point);
    }

    internal TatukGIS.NDK.TGIS_Point ProjectRight(TatukGIS.NDK.TGIS_Point point) {
        return rightSnapper.GetNearestPoint(point);
    }

    /// <summary>
    /// Uses the flow line's own line as the buffer source and cuts the outline at both ends with
    /// lines shaped by the reference line.
    /// </summary>
    private void BuildWithReferenceLine() {
        TatukGIS.NDK.TGIS_ShapeArc outline = CreateBufferOutline(flowLine.GetLine());
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> pieces = SplitOutlineByEndCuts(outline);
        AssignBanks(pieces);
    }

    /// <summary>
    /// The outline is cut by the two end lines. Pieces that the extended centre line crosses are
    /// the caps; they are trimmed and kept only if at least two points remain. Pieces it does not
    /// cross are kept untrimmed.
    /// </summary>
    private System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> SplitOutlineByEndCuts(TatukGIS.NDK.TGIS_ShapeArc outline) {
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> result = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape>();
        TatukGIS.NDK.TGIS_ShapeArc cuts = CreateEndCuts();
        System.Collections.ArrayList split = (System.Collections.ArrayList)(object)AppHelpers.SharedTopology().SplitByArc(outline, cuts);
        TatukGIS.NDK.TGIS_ShapeArc extended = CreateExtendedArc(centerLine);
        for (int i = 0; i < split.Count; i++) {
            TatukGIS.NDK.TGIS_Shape piece = split[i] as TatukGIS.NDK.TGIS_Shape;
            if (piece != null) {
                TatukGIS.NDK.TGIS_PointList crossings = extended.GetCrossings(piece);
                // Short-circuit order means TrimEndPoints runs, and changes a piece, only for
                // pieces that the extended line crosses.
                if (crossings == null || crossings.Count <= 0 || TrimEndPoints(piece) >= 2) {
                    result.Add(piece);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Both cuts are centred on a centre-line end. Their direction comes from a vertex of the
    /// reference line next to that end, or from the neighbouring centre vertex when no reference
    /// segment encloses the end.
    /// </summary>
    private TatukGIS.NDK.TGIS_ShapeArc CreateEndCuts() {
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> reference = AppHelpers.GetShapePoints(flowLine.GetReferenceLine());
        TatukGIS.NDK.TGIS_Point end = centerLine.GetPoint(0, 0);
        TatukGIS.NDK.TGIS_Point next = centerLine.GetPoint(0, 1);
        next = FindNearestVertexOnSegment(end, reference, next);
        TatukGIS.NDK.TGIS_ShapeArc cuts = CreateArcFromPoints(end, next, offset * 2d, true);
        int count = centerLine.GetNumPoints();
        end = centerLine.GetPoint(0, count - 1);
        next = centerLine.GetPoint(0, count - 2);
        next = FindNearestVertexOnSegment(end, reference, next);
        TatukGIS.NDK.TGIS_ShapeArc endCut = CreateArcFromPoints(end, next, offset * 2d, true);
        // Puts the end cut's parts into the start cut, so one arc carries both cuts for the split.
        ShapeExtensions.SetParts(cuts, AppHelpers.GetShapeParts(endCut));
        return cuts;
    }

    /// <summary>
    /// Finds the first reference segment whose bounding box contains the point and is not a single
    /// point. It returns the vertex of that segment farther from the point, or the fallback when no
    /// segment matches.
    /// </summary>
    private TatukGIS.NDK.TGIS_Point FindNearestVertexOnSegment(TatukGIS.NDK.TGIS_Point point, System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> line, TatukGIS.NDK.TGIS_Point fallback) {
        int last = line.Count - 1;
        for (int i = 0; i < last; i++) {
            TatukGIS.NDK.TGIS_Extent extent = LayerUtils.CreateExtentFromPoints(line[i], line[i + 1]);
            if (TatukGIS.NDK.TGIS_Utils.GisIsPointInsideExtent(point, extent) && LayerUtils.GetExtentPerimeter(extent) > 0d) {
                double toStart = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, line[i]);
                double toEnd = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, line[i + 1]);
                // When the start vertex is nearer, the end vertex is returned, and the other way
                // round.
                if (toStart < toEnd) {
                    return line[i + 1];
                }
                return line[i];
            }
        }
        return fallback;
    }

    /// <summary>
    /// Runs only when a neighbour exists. Success requires that the neighbours join into one part,
    /// that the split yields at least two pieces and that both banks get set. Any exception is
    /// written to the console and reported as false, so the constructor falls back to the other
    /// routes.
    /// </summary>
    private bool TryBuildFromJoinedLine(int smoothing) {
        if (flowLine.GetUpstream() != null || flowLine.GetDownstream() != null) {
            try {
                TatukGIS.NDK.TGIS_Shape joined;
                if (TryJoinNeighbours(out joined)) {
                    // The joined line becomes centerLine, so the extended arc and the free-end
                    // cuts used while splitting follow the whole joined line.
                    centerLine = joined;
                    TatukGIS.NDK.TGIS_ShapeArc outline = CreateSmoothedOutline(joined, smoothing);
                    TatukGIS.NDK.TGIS_ShapeArc cuts;
                    System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> pieces = SplitJoinedOutline(outline, out cuts);
                    if (pieces.Count > 1) {
                        // Restored before AssignBanks, which measures trims, the left start point
                        // and the enclosing polygon against this line's own geometry.
                        centerLine = flowLine.GetLine();
                        AssignBanks(pieces);
                        if (leftBank != null && rightBank != null) {
                            return true;
                        }
                    }
                }
            } catch (System.Exception ex) {
                System.Console.Write(ex.Message);
                return false;
            } finally {
                // Runs on every exit path, so centerLine never stays set to the joined line.
                centerLine = flowLine.GetLine();
            }
        }
        return false;
    }

    private TatukGIS.NDK.TGIS_ShapeArc CreateSmoothedOutline(TatukGIS.NDK.TGIS_Shape shape, int smoothing) {
        TatukGIS.NDK.TGIS_ShapeArc outline = CreateBufferOutline(shape);
        ShapeExtensions.SmoothShape(outline, smoothing);
        return outline;
    }

    /// <summary>
    /// Joins upstream before this line and downstream after it. It reports success only when the
    /// result is a single part.
    /// </summary>
    private bool TryJoinNeighbours(out TatukGIS.NDK.TGIS_Shape joined) {
        joined = flowLine.GetLine();
        if (flowLine.GetUpstream() != null) {
            joined = flowLine.GetUpstream().GetLine().Join(joined, true);
        }
        if (flowLine.GetDownstream() != null) {
            joined = joined.Join(flowLine.GetDownstream().GetLine(), true);
        }
        return joined.GetNumParts() == 1;
    }

    /// <summary>
    /// Splits the joined buffer into side arcs, cuts them at this line's start and end, and keeps
    /// only the pieces that belong to this line's section. Returns an empty list when fewer than
    /// two side arcs exist.
    /// </summary>
    private System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> SplitJoinedOutline(TatukGIS.NDK.TGIS_ShapeArc outline, out TatukGIS.NDK.TGIS_ShapeArc cuts) {
        cuts = null;
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> result = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape>();
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_ShapeArc> arcs = SplitIntoArcs(outline);
        if (arcs.Count > 1) {
            // Example: offset 10 gives a maxDistance of 20 and a filter buffer of radius 12.
            double maxDistance = offset * 2d;
            System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> points = AppHelpers.GetShapePoints(flowLine.GetLine());
            TatukGIS.NDK.TGIS_Point middle = points[points.Count / 2];
            cuts = CreateCutLines(arcs);
            System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> pieces = SplitByArc(outline, cuts);
            TatukGIS.NDK.TGIS_ShapePolygon buffer = (TatukGIS.NDK.TGIS_ShapePolygon)AppHelpers.SharedTopology().MakeBuffer(flowLine.GetLine(), offset * 1.2);
            TatukGIS.NDK.TGIS_Shape extended = CreateExtendedArc(centerLine);
            TatukGIS.NDK.TGIS_Point crossing;
            // When the split gave fewer than five pieces and the two cuts meet at a single point
            // on the outline, a 0.1-long segment starting at that point is added as one more
            // candidate and goes through the same filters.
            if (pieces.Count < 5 && TryGetPartCrossing(cuts, outline, out crossing)) {
                TatukGIS.NDK.TGIS_ShapeArc marker = new TatukGIS.NDK.TGIS_ShapeArc();
                AppHelpers.SetShapeLine(marker, crossing, new TatukGIS.NDK.TGIS_Point(crossing.X + 0.1, crossing.Y));
                pieces.Add(marker);
            }
            // Pieces the extended joined line crosses are dropped; the loop runs backwards so
            // removals do not skip items.
            for (int i = pieces.Count - 1; i >= 0; i--) {
                TatukGIS.NDK.TGIS_PointList crossings = extended.GetCrossings(pieces[i]);
                if (crossings != null && crossings.Count > 0) {
                    pieces.RemoveAt(i);
                }
            }
            for (int i = 0; i < pieces.Count; i++) {
                TatukGIS.NDK.TGIS_Shape piece = pieces[i];
                // A piece is kept only if it lies within twice the offset of this line's middle,
                // first and last vertices and sits inside the 1.2-offset buffer of this line. This
                // rejects pieces that run along the neighbours.
                if (piece != null && piece.Distance(middle, 0d) < maxDistance && piece.Distance(points[0], 0d) < maxDistance && piece.Distance(points[points.Count - 1], 0d) < maxDistance && buffer.Contains(piece)) {
                    result.Add(piece);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Succeeds only when the cut arc has exactly two parts that cross once, at a point within 0.1
    /// of the outline.
    /// </summary>
    private bool TryGetPartCrossing(TatukGIS.NDK.TGIS_ShapeArc cuts, TatukGIS.NDK.TGIS_ShapeArc outline, out TatukGIS.NDK.TGIS_Point crossing) {
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point>[] parts = AppHelpers.GetShapeParts(cuts);
        crossing = default(TatukGIS.NDK.TGIS_Point);
        if (parts.Length == 2) {
            TatukGIS.NDK.TGIS_ShapeArc firstCut = new TatukGIS.NDK.TGIS_ShapeArc();
            AppHelpers.SetShapePoints(firstCut, parts[0].ToArray());
            TatukGIS.NDK.TGIS_ShapeArc secondCut = new TatukGIS.NDK.TGIS_ShapeArc();
            AppHelpers.SetShapePoints(secondCut, parts[1].ToArray());
            TatukGIS.NDK.TGIS_PointList crossings = firstCut.GetCrossings(secondCut);
            if (crossings != null && crossings.Count == 1) {
                crossing = crossings.get_Items(0);
                if (outline.Distance(crossing, 0d) < 0.1) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same split and trim as the plain route, but against whatever centerLine holds at
    /// the time, which is the joined line when called from TryBuildFromJoinedLine.
    /// </summary>
    private System.Collections.Generic.List<TatukGIS.NDK.TGIS_ShapeArc> SplitIntoArcs(TatukGIS.NDK.TGIS_ShapeArc outline) {
        TatukGIS.NDK.TGIS_ShapeArc extended = CreateExtendedArc(centerLine);
        return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(SplitAndTrim(outline, extended), shape => shape.AsArc()));
    }

    /// <summary>
    /// Acts only when the split gave exactly three pieces. Each piece is scored by how far its
    /// farther end lies from the splitting arc, and the pieces are sorted by that score, smallest
    /// first.
    /// </summary>
    private void MergeOuterPieces(System.Collections.Generic.List<TatukGIS.NDK.TGIS_Shape> pieces, TatukGIS.NDK.TGIS_ShapeArc arc) {
        if (pieces.Count == 3) {
            TatukGIS.NDK.TGIS_Shape piece;
            double distance;
            double[] distances = new double[pieces.Count];
            for (int i = 0; i < pieces.Count; i++) {
                TatukGIS.NDK.TGIS_Point end = pieces[i].GetPoint(0, 0);
                distances[i] = arc.Distance(end, 0d);
                end = pieces[i].GetPoint(0, pieces[i].GetNumPoints() - 1);
                distance = arc.Distance(end, 0d);
                if (distance > distances[i]) {
                    distances[i] = distance;
                }
            }
            // The pieces are swapped in step with their distances, so each piece keeps its own
            // score.
            for (int i = 0; i < distances.Length - 1; i++) {
                for (int j = i + 1; j < distances.Length; j++) {
                    if (distances[j] < distances[i]) {
                        distance = distances[j];
                        distances[j] = distances[i];
                        distances[i] = distance;
                        piece = pieces[j];
                        pieces[j] = pieces[i];
                        pieces[i] = piece;
                    }
                }
            }
            // The two pieces with the highest scores each have an end away from the arc. They are
            // merged only if their union forms one part; otherwise all three pieces stay.
            piece = pieces[1].Union(pieces[2]);
            if (piece != null && piece.GetNumParts() == 1) {
                pieces[1] = piece;
                pieces.RemoveAt(2);
            }
        }
    }

    /// <summary>
    /// The start and end cuts each take arcs from a list. Upstream or downstream junctions get cuts
    /// that follow the side arcs; a free end gets a plain cross line on the joined centre line.
    /// </summary>
    private TatukGIS.NDK.TGIS_ShapeArc CreateCutLines(System.Collections.Generic.List<TatukGIS.NDK.TGIS_ShapeArc> arcs) {
        TatukGIS.NDK.TGIS_ShapeArc startCut, endCut;
        TatukGIS.NDK.TGIS_Point next;
        // TakeClosestPoint removes arcs from the list it is given, so the end cut works from its
        // own full copy.
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_ShapeArc> arcsCopy = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_ShapeArc>();
        arcsCopy.AddRange(arcs);
        if (flowLine.GetUpstream() != null) {
            startCut = CreateCutAtPoint(flowLine.GetStartPoint(), arcs);
        } else {
            TatukGIS.NDK.TGIS_Point start = centerLine.GetPoint(0, 0);
            next = centerLine.GetPoint(0, 1);
            startCut = CreateArcFromPoints(start, next, offset * 2d, true);
        }
        if (flowLine.GetDownstream() != null) {
            endCut = CreateCutAtPoint(flowLine.GetEndPoint(), arcsCopy);
        } else {
            int count = centerLine.GetNumPoints();
            TatukGIS.NDK.TGIS_Point end = centerLine.GetPoint(0, count - 1);
            next = centerLine.GetPoint(0, count - 2);
            endCut = CreateArcFromPoints(end, next, offset * 2d, true);
        }
        // Puts the end cut's parts into the start cut, so that it carries both cuts.
        ShapeExtensions.SetParts(startCut, AppHelpers.GetShapeParts(endCut));
        return startCut;
    }

    /// <summary>
    /// Builds a three-point cut through the junction point. Each end lies one offset beyond the
    /// nearest side arc on its side. Example: offset 10 gives step 1, ends 10 beyond each arc, and
    /// a 1-unit nudge to find the second arc.
    /// </summary>
    private TatukGIS.NDK.TGIS_ShapeArc CreateCutAtPoint(TatukGIS.NDK.TGIS_Point point, System.Collections.Generic.List<TatukGIS.NDK.TGIS_ShapeArc> arcs) {
        TatukGIS.NDK.TGIS_Point closest, extended;
        System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point> points;
        double step = offset * 0.1;
        closest = TakeClosestPoint(point, arcs);
        // This point lies past the first arc, on the side away from the junction point.
        extended = ExtendPoint(closest, point, step * 10d);
        points = new System.Collections.Generic.List<TatukGIS.NDK.TGIS_Point>(){extended, point};
        // Moves step units from the junction point, away from the first arc, then looks for the
        // closest of the remaining arcs. The first arc has already been removed, so the second end
        // comes from a different arc.
        extended = ExtendPoint(point, closest, step);
        closest = TakeClosestPoint(extended, arcs);
        extended = ExtendPoint(closest, point, step * 10d);
        points.Add(extended);
        TatukGIS.NDK.TGIS_ShapeArc cut = new TatukGIS.NDK.TGIS_ShapeArc();
        AppHelpers.SetShapePoints(cut, points.ToArray());
        return cut;
    }

    /// <summary>
    /// Needs a non-empty list. On ties the earliest arc wins.
    /// </summary>
    private TatukGIS.NDK.TGIS_Point TakeClosestPoint(TatukGIS.NDK.TGIS_Point point, System.Collections.Generic.List<TatukGIS.NDK.TGIS_ShapeArc> arcs) {
        int closestIndex = -1;
        TatukGIS.NDK.TGIS_Point closest;
        double shortest = double.MaxValue;
        for (int i = 0; i < arcs.Count; i++) {
            closest = ShapeExtensions.GetClosestPointOnArc(arcs[i], point);
            double distance = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, closest);
            if (distance < shortest) {
                shortest = distance;
                closestIndex = i;
            }
        }
        closest = ShapeExtensions.GetClosestPointOnArc(arcs[closestIndex], point);
        // Removes the chosen arc from the caller's list, so the next call picks a different arc.
        arcs.RemoveAt(closestIndex);
        return closest;
    }
}
