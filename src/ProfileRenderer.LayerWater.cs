/*
 * Draws a longitudinal profile of a network onto a TatukGIS vector layer: the water body between
 * the top line and the bed line, the water-surface segments that run below the bed, the surcharge
 * markers, the vertical section lines, the overbank lines, the filled conduit bottoms and the node
 * boxes. All methods read the shared `Sections`, `Nodes`, `Conduits` and `PointCount` state, using
 * `Sections[i].ItemIndex` to find a node and `Sections[i].LinkIndex` to find a conduit. Shapes
 * that show water at a time step are drawn only while `Host.IsDirty` is set. Each method catches
 * its own exceptions and writes them to the layer through `DrawErrorMessage`, so a failure is not
 * thrown to the caller.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using TatukGIS.NDK;

public partial class ProfileRenderer
{
    /// <summary>
    /// Builds one closed outline that runs forward along the top line (`OriginY`/`TargetY`) and
    /// back along the water level, which is clamped to lie between the bed (`MinA`/`MinB`) and the
    /// top. The outline is filled as a single polygon. While walking back it also draws the short
    /// water-surface segments that lie below the bed. Then it draws the section lines, the bed line
    /// and the top line.
    /// </summary>
    private void DrawWaterProfile(TGIS_LayerVector layer, int timeStep)
    {
        // This single list is cleared and refilled for every shape, so each draw call has to be
        // made before the next `Clear`.
        List<TGIS_Point> points = new List<TGIS_Point>();
        try
        {
            // The result is read once, before any drawing, and used for every section in the
            // marker loop further down.
            bool waterDrawingAllowed = IsWaterDrawingAllowed();
            int last = -1;
            // The forward pass adds 2 points per segment, which is 2*(PointCount-1). The end point
            // adds 1. Each interior section adds at most 3 (a crossing plus two levels), the first
            // segment adds at most 1 crossing, and the closing point adds 1. The total is at most
            // 5*PointCount-5, so this capacity is never exceeded.
            PointF[] outline = new PointF[PointCount * 5 + 1];
            // The forward pass stores the start of each segment at `OriginY` and its end at the
            // next section's `TargetY`. `last` stays pointing at the most recently written slot.
            for (int i = 0; i < PointCount - 1; i++)
            {
                last += 2;
                outline[last - 1].X = Sections[i].OriginX;
                outline[last - 1].Y = Sections[i].OriginY;
                outline[last].X = Sections[i + 1].OriginX;
                outline[last].Y = Sections[i + 1].TargetY;
            }
            // The turning point at the last section takes the flow, limited to the range from
            // `MinA` to `TargetY`. `MinA` is tested first, so with `MinA`=10 and `TargetY`=40, a
            // flow of 5 gives 10, 25 gives 25 and 50 gives 40. A node with no series always gives
            // `TargetY`.
            last++;
            outline[last].X = Sections[PointCount - 1].OriginX;
            NodeElevationData lastNode = Nodes[Sections[PointCount - 1].ItemIndex];
            if (lastNode.HasSeries && lastNode.Flows[timeStep] < Sections[PointCount - 1].MinA)
            {
                outline[last].Y = Sections[PointCount - 1].MinA;
            }
            else if (lastNode.HasSeries && lastNode.Flows[timeStep] < Sections[PointCount - 1].TargetY)
            {
                outline[last].Y = lastNode.Flows[timeStep];
            }
            else
            {
                outline[last].Y = Sections[PointCount - 1].TargetY;
            }
            // The backward pass runs from the second-to-last section down to section 1, handling
            // the segment from j to j+1. Segment 0 is handled after the loop.
            for (int j = PointCount - 2; j >= 1; j--)
            {
                bool currentBelow = false;
                bool nextBelow = false;
                NodeElevationData currentNode = Nodes[Sections[j].ItemIndex];
                NodeElevationData nextNode = Nodes[Sections[j + 1].ItemIndex];
                // A side counts as below when its flow lies under the bed height at that end of
                // the segment: `MinB` where the segment starts and `MinA` at the next section. It
                // needs both `Depths` and a series.
                if (currentNode.Depths != null && currentNode.HasSeries && currentNode.Flows[timeStep] < Sections[j].MinB)
                {
                    currentBelow = true;
                }
                if (nextNode.Depths != null && nextNode.HasSeries && nextNode.Flows[timeStep] < Sections[j + 1].MinA)
                {
                    nextBelow = true;
                }
                points.Clear();
                // When exactly one end is below the bed, the water line crosses the bed inside the
                // segment, and that crossing is added to the outline between the two end levels.
                if (currentBelow != nextBelow)
                {
                    float dx = Sections[j + 1].OriginX - Sections[j].OriginX;
                    // Two sections at the same X would divide by zero, so a width of 1 is used
                    // instead.
                    if (dx == 0f)
                    {
                        dx = 1f;
                    }
                    // The water line is y = flow_j + waterSlope*(x - x_j) and the bed line is y =
                    // MinB_j + bedSlope*(x - x_j). Setting them equal gives x = (flow_j -
                    // MinB_j)/(bedSlope - waterSlope) + x_j. For example, with flow 0→10 and bed
                    // 5→5 over dx 10, the slopes are 1 and 0, so x = x_j + 5 and y = 5.
                    float waterSlope = (nextNode.Flows[timeStep] - currentNode.Flows[timeStep]) / dx;
                    float bedSlope = (Sections[j + 1].MinA - Sections[j].MinB) / dx;
                    // Parallel lines have no crossing, so no point is added in that case.
                    if (bedSlope != waterSlope)
                    {
                        last++;
                        outline[last].X = (currentNode.Flows[timeStep] - Sections[j].MinB) / (bedSlope - waterSlope) + Sections[j].OriginX;
                        outline[last].Y = currentNode.Flows[timeStep] + waterSlope * (outline[last].X - Sections[j].OriginX);
                    }
                    // This segment runs from the flow at the below side to the crossing point, so
                    // only the part of the water surface that lies below the bed is drawn.
                    if (Host.IsDirty)
                    {
                        if (currentBelow)
                        {
                            points.Add(new TGIS_Point(Sections[j].OriginX, currentNode.Flows[timeStep]));
                            points.Add(new TGIS_Point(outline[last].X, outline[last].Y));
                        }
                        else
                        {
                            points.Add(new TGIS_Point(Sections[j + 1].OriginX, nextNode.Flows[timeStep]));
                            points.Add(new TGIS_Point(outline[last].X, outline[last].Y));
                        }
                    }
                }
                else if (currentBelow && Host.IsDirty)
                {
                    // Both ends are below the bed, so the whole water segment is drawn between the
                    // two flows.
                    points.Add(new TGIS_Point(Sections[j].OriginX, currentNode.Flows[timeStep]));
                    points.Add(new TGIS_Point(Sections[j + 1].OriginX, nextNode.Flows[timeStep]));
                }
                // The call runs even when `points` is empty, which happens when the water is not
                // below the bed or `Host.IsDirty` is clear. The width argument is -2 for the thick
                // line setting and -1 otherwise.
                if (GetProfile().UseHGLThickLine)
                {
                    DrawPolyline(layer, points, Color.Blue, -2, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5978"));
                }
                else
                {
                    DrawPolyline(layer, points, Color.Blue, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5978"));
                }
                // Each section gets two outline points at the same X. The first is the start of
                // the segment to j+1 (`MinB`/flow/`OriginY`) and the second is the end of the
                // segment from j-1 (`MinA`/flow/`TargetY`). This lets the levels differ on each
                // side of a section.
                last += 2;
                outline[last - 1].X = Sections[j].OriginX;
                if (currentBelow)
                {
                    outline[last - 1].Y = Sections[j].MinB;
                }
                else if (currentNode.Depths != null && currentNode.HasSeries && currentNode.Flows[timeStep] < Sections[j].OriginY)
                {
                    outline[last - 1].Y = currentNode.Flows[timeStep];
                }
                else
                {
                    outline[last - 1].Y = Sections[j].OriginY;
                }
                outline[last].X = Sections[j].OriginX;
                // This is the same clamp as the one used for the last section. Unlike the first
                // point, it does not check `Depths`.
                if (currentNode.HasSeries && currentNode.Flows[timeStep] < Sections[j].MinA)
                {
                    outline[last].Y = Sections[j].MinA;
                }
                else if (currentNode.HasSeries && currentNode.Flows[timeStep] < Sections[j].TargetY)
                {
                    outline[last].Y = currentNode.Flows[timeStep];
                }
                else
                {
                    outline[last].Y = Sections[j].TargetY;
                }
            }
            // Segment 0 uses the same rules as the loop, with two differences: the below tests do
            // not check `Depths`, and a zero-width segment skips the crossing instead of using a
            // width of 1.
            bool firstBelow = false;
            bool secondBelow = false;
            NodeElevationData firstNode = Nodes[Sections[0].ItemIndex];
            NodeElevationData secondNode = Nodes[Sections[1].ItemIndex];
            if (firstNode.HasSeries && firstNode.Flows[timeStep] < Sections[0].MinB)
            {
                firstBelow = true;
            }
            if (secondNode.HasSeries && secondNode.Flows[timeStep] < Sections[1].MinA)
            {
                secondBelow = true;
            }
            points.Clear();
            if (firstBelow != secondBelow)
            {
                if (Sections[1].OriginX != Sections[0].OriginX)
                {
                    float firstWaterSlope = (secondNode.Flows[timeStep] - firstNode.Flows[timeStep]) / (Sections[1].OriginX - Sections[0].OriginX);
                    float firstBedSlope = (Sections[1].MinA - Sections[0].MinB) / (Sections[1].OriginX - Sections[0].OriginX);
                    if (firstBedSlope != firstWaterSlope)
                    {
                        last++;
                        outline[last].X = (firstNode.Flows[timeStep] - Sections[0].MinB) / (firstBedSlope - firstWaterSlope) + Sections[0].OriginX;
                        outline[last].Y = firstNode.Flows[timeStep] + firstWaterSlope * (outline[last].X - Sections[0].OriginX);
                    }
                    if (Host.IsDirty)
                    {
                        if (firstBelow)
                        {
                            points.Add(new TGIS_Point(Sections[0].OriginX, firstNode.Flows[timeStep]));
                            points.Add(new TGIS_Point(outline[last].X, outline[last].Y));
                        }
                        else
                        {
                            points.Add(new TGIS_Point(Sections[1].OriginX, secondNode.Flows[timeStep]));
                            points.Add(new TGIS_Point(outline[last].X, outline[last].Y));
                        }
                    }
                }
            }
            else if (firstBelow && Host.IsDirty)
            {
                points.Add(new TGIS_Point(Sections[0].OriginX, firstNode.Flows[timeStep]));
                points.Add(new TGIS_Point(Sections[1].OriginX, secondNode.Flows[timeStep]));
            }
            if (GetProfile().UseHGLThickLine)
            {
                DrawPolyline(layer, points, Color.Blue, -2, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5978"));
            }
            else
            {
                DrawPolyline(layer, points, Color.Blue, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5978"));
            }
            // The closing point sits at the first section's X, back next to `outline[0]`
            // (`OriginX`, `OriginY`), which completes the ring.
            last++;
            outline[last].X = Sections[0].OriginX;
            if (firstBelow)
            {
                outline[last].Y = Sections[0].MinB;
            }
            else if (firstNode.HasSeries && firstNode.Flows[timeStep] < Sections[0].OriginY)
            {
                outline[last].Y = firstNode.Flows[timeStep];
            }
            else
            {
                outline[last].Y = Sections[0].OriginY;
            }
            // The used part of the outline is copied into `polygon`, and the vertical range is
            // tracked as truncated integers. `minY` starts at the panel height and `maxY` starts
            // at 0.
            TGIS_Point[] polygon = new TGIS_Point[last + 1];
            int minY = Host.pnlProfile.Height;
            int maxY = 0;
            for (int i = 0; i <= last; i++)
            {
                polygon[i].X = outline[i].X;
                polygon[i].Y = outline[i].Y;
                if (minY > outline[i].Y)
                {
                    minY = (int)outline[i].Y;
                }
                if (maxY < outline[i].Y)
                {
                    maxY = (int)outline[i].Y;
                }
            }
            // A span of zero, such as an outline whose points all truncate to the same Y, is not
            // filled. The fill also needs `Host.IsDirty` and a series on the first node.
            if (maxY - minY > 0 && Host.IsDirty && firstNode.HasSeries)
            {
                points.Clear();
                points.AddRange(polygon);
                DrawPolygon(layer, points, Color.FromArgb(0, 215, 255), Color.Gray, 0, Localizer2.GetLocalizedString("5979"));
            }
            // An exception at a section stops this loop at that point. The bed and top lines below
            // are still drawn.
            for (int i = 0; i < PointCount; i++)
            {
                try
                {
                    // Surcharge markers are drawn only when water drawing is not allowed. They are
                    // placed at the section's `Width` height and use size 12 here, compared with
                    // 24 in `DrawWater`.
                    if (!waterDrawingAllowed)
                    {
                        lastNode = Nodes[Sections[i].ItemIndex];
                        if (lastNode.IsSurchargedAt(timeStep) && Host.IsDirty)
                        {
                            DrawMarker(layer, new TGIS_Point(Sections[i].OriginX, Sections[i].Width), 12, string.Format(Localizer2.GetLocalizedString("5980"), lastNode.Caption));
                        }
                    }
                    // Each vertical line is drawn only when its two ends differ, so zero-length
                    // lines are skipped.
                    if (Sections[i].Width != Sections[i].MinOffset)
                    {
                        points.Clear();
                        points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].Width));
                        points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MinOffset));
                        DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, string.Empty);
                    }
                    if (Sections[i].Height != Sections[i].MaxValue)
                    {
                        points.Clear();
                        points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].Height));
                        points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MaxValue));
                        DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, string.Empty);
                    }
                    // This condition is the opposite of the box condition in `DrawNodes`
                    // (`Priority` 4 or `ShowWideNodes`). Sections that do not get a node box get
                    // these vertical lines instead.
                    if (Nodes[Sections[i].ItemIndex].Priority != 4 && !GetProfile().ShowWideNodes)
                    {
                        if (Sections[i].MinA > 0f && Sections[i].MinA > Sections[i].Width)
                        {
                            points.Clear();
                            points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].Width));
                            points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MinA));
                            DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, string.Empty);
                        }
                        if (Sections[i].MinB > 0f && Sections[i].MinB > Sections[i].Width)
                        {
                            points.Clear();
                            points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].Width));
                            points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MinB));
                            DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, string.Empty);
                        }
                    }
                }
                catch
                {
                    break;
                }
            }
            // The list holds two points per segment, in profile order: the bed from `MinB` at
            // section i to `MinA` at section i+1. All segments go into one polyline.
            points.Clear();
            for (int i = 0; i < PointCount - 1; i++)
            {
                points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MinB));
                points.Add(new TGIS_Point(Sections[i + 1].OriginX, Sections[i + 1].MinA));
            }
            DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5981"));
            points.Clear();
            // The top line is built the same way, from `OriginY` at section i to `TargetY` at
            // section i+1.
            for (int i = 0; i < PointCount - 1; i++)
            {
                points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].OriginY));
                points.Add(new TGIS_Point(Sections[i + 1].OriginX, Sections[i + 1].TargetY));
            }
            DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5982"));
        }
        catch (Exception ex)
        {
            // Any failure above ends the drawing at that point and is reported on the layer.
            DrawErrorMessage(layer, ex.Message, "Draw water in overview");
        }
    }

    /// <summary>
    /// Fills the water area from a precomputed curve, then draws the same section lines as
    /// `DrawWaterProfile`. The bed and top lines are split into runs that skip segments marked by
    /// `IsLinkedValid`.
    /// </summary>
    private void DrawWater(TGIS_LayerVector layer, int timeStep)
    {
        DrawState state = new DrawState();
        state.Renderer = this;
        state.Layer = layer;
        state.Points = new List<TGIS_Point>();
        List<TGIS_Point> points = state.Points;
        try
        {
            bool waterDrawingAllowed = IsWaterDrawingAllowed();
            // The fill outline comes entirely from `GetCurvePoints` for the time step.
            // `state.DrawHGLLine` is passed to it as its first argument.
            PointF[] curve = GetCurvePoints(state.DrawHGLLine, timeStep, false);
            points.Clear();
            for (int i = 0; i < curve.Length; i++)
            {
                points.Add(new TGIS_Point(curve[i].X, curve[i].Y));
            }
            // A polygon needs at least three points, so a shorter curve is not filled.
            if (Host.IsDirty && points.Count > 2)
            {
                DrawPolygon(layer, points, Color.FromArgb(0, 215, 255), Color.Gray, 0, Localizer2.GetLocalizedString("5979"));
            }
            // This loop matches the section loop in `DrawWaterProfile`. The only difference is the
            // marker size of 24.
            for (int i = 0; i < PointCount; i++)
            {
                try
                {
                    if (!waterDrawingAllowed)
                    {
                        NodeElevationData node = Nodes[Sections[i].ItemIndex];
                        if (node.IsSurchargedAt(timeStep) && Host.IsDirty)
                        {
                            DrawMarker(layer, new TGIS_Point(Sections[i].OriginX, Sections[i].Width), 24, string.Format(Localizer2.GetLocalizedString("5980"), node.Caption));
                        }
                    }
                    if (Sections[i].Width != Sections[i].MinOffset)
                    {
                        points.Clear();
                        points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].Width));
                        points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MinOffset));
                        DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, string.Empty);
                    }
                    if (Sections[i].Height != Sections[i].MaxValue)
                    {
                        points.Clear();
                        points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].Height));
                        points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MaxValue));
                        DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, string.Empty);
                    }
                    if (Nodes[Sections[i].ItemIndex].Priority != 4 && !GetProfile().ShowWideNodes)
                    {
                        if (Sections[i].MinA > 0f && Sections[i].MinA > Sections[i].Width)
                        {
                            points.Clear();
                            points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].Width));
                            points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MinA));
                            DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, string.Empty);
                        }
                        if (Sections[i].MinB > 0f && Sections[i].MinB > Sections[i].Width)
                        {
                            points.Clear();
                            points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].Width));
                            points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MinB));
                            DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, string.Empty);
                        }
                    }
                }
                catch
                {
                    break;
                }
            }
            points.Clear();
            // A segment for which `IsLinkedValid(Conduits)` is true adds no points. The run
            // collected so far is drawn and cleared, so the bed line has a gap over that segment.
            for (int i = 0; i < PointCount - 1; i++)
            {
                if (Sections[i].IsLinkedValid(Conduits))
                {
                    if (points.Count > 0)
                    {
                        DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5981"));
                        points.Clear();
                    }
                }
                else
                {
                    points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].MinB));
                    points.Add(new TGIS_Point(Sections[i + 1].OriginX, Sections[i + 1].MinA));
                }
            }
            // The last run is drawn here if the final segments did not end in a skipped segment.
            if (points.Count > 0)
            {
                DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5981"));
            }
            points.Clear();
            // The top line is split into runs in the same way as the bed line, starting from
            // `OriginY` and ending at `TargetY`.
            for (int i = 0; i < PointCount - 1; i++)
            {
                if (Sections[i].IsLinkedValid(Conduits))
                {
                    if (points.Count > 0)
                    {
                        DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5982"));
                        points.Clear();
                    }
                }
                else
                {
                    points.Add(new TGIS_Point(Sections[i].OriginX, Sections[i].OriginY));
                    points.Add(new TGIS_Point(Sections[i + 1].OriginX, Sections[i + 1].TargetY));
                }
            }
            if (points.Count > 0)
            {
                DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5982"));
            }
        }
        catch (Exception ex)
        {
            DrawErrorMessage(layer, ex.Message, "Draw water");
        }
    }

    /// <summary>
    /// For each segment whose conduit has `Priority` 5 and overbanks, draws the left and right
    /// overbank lines offset from the top line. Nothing is drawn when `ShowOverbanks` is off.
    /// </summary>
    private void DrawOverbanks(TGIS_LayerVector layer)
    {
        List<TGIS_Point> points = new List<TGIS_Point>();
        try
        {
            // This return is inside the try block, so it leaves the method without drawing
            // anything.
            if (!GetProfile().ShowOverbanks)
            {
                return;
            }
            for (int i = 0; i < PointCount - 1; i++)
            {
                // `LinkIndex` selects the conduit for the segment from section i to i+1.
                ConduitLink conduit = Conduits[Sections[i].LinkIndex];
                if (conduit.Priority == 5 && conduit.HasOverbanks())
                {
                    float x1 = Sections[i].OriginX;
                    float x2 = Sections[i + 1].OriginX;
                    float y1;
                    float y2;
                    // A height of zero or less draws no line for that side.
                    if (conduit.LeftOverbankHeight > 0f)
                    {
                        // The height is scaled by `OverbankScale` and subtracted from the top line
                        // at both ends. For example, `OriginY` 100, height 2 and scale 10 give y1
                        // = 80.
                        y1 = Sections[i].OriginY - conduit.LeftOverbankHeight * OverbankScale;
                        y2 = Sections[i + 1].TargetY - conduit.LeftOverbankHeight * OverbankScale;
                        points.Clear();
                        points.Add(new TGIS_Point(x1, y1));
                        points.Add(new TGIS_Point(x2, y2));
                        DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5983"));
                    }
                    if (conduit.RightOverbankHeight > 0f)
                    {
                        y1 = Sections[i].OriginY - conduit.RightOverbankHeight * OverbankScale;
                        y2 = Sections[i + 1].TargetY - conduit.RightOverbankHeight * OverbankScale;
                        points.Clear();
                        points.Add(new TGIS_Point(x1, y1));
                        points.Add(new TGIS_Point(x2, y2));
                        DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5984"));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DrawErrorMessage(layer, ex.Message, "Draw over bank");
        }
    }

    /// <summary>
    /// Draws a gray filled band under the top line of each segment whose conduit has `Priority` 5
    /// and `IsFilled`. The band is `FilledDepth` scaled by `OverbankScale` thick.
    /// </summary>
    private void DrawFilledCircular(TGIS_LayerVector layer)
    {
        try
        {
            // The same five-slot array is refilled for every segment and copied into `points`
            // before each draw.
            TGIS_Point[] polygon = new TGIS_Point[5];
            List<TGIS_Point> points = new List<TGIS_Point>();
            for (int i = 0; i < PointCount - 1; i++)
            {
                if (Conduits[Sections[i].LinkIndex].Priority == 5 && Conduits[Sections[i].LinkIndex].IsFilled)
                {
                    double fillDepth = (double)(Conduits[Sections[i].LinkIndex].FilledDepth * OverbankScale);
                    // A scaled depth below 1 is skipped. For example, a depth of 0.05 with a scale
                    // of 10 gives 0.5, so nothing is drawn.
                    if (!(fillDepth < 1.0))
                    {
                        float x1 = Sections[i].OriginX;
                        float x2 = Sections[i + 1].OriginX;
                        float y1 = (float)((double)Sections[i].OriginY - fillDepth);
                        float y2 = (float)((double)Sections[i + 1].TargetY - fillDepth);
                        // The ring runs from the top at x1, down by the depth, across to x2, back
                        // up to the top at x2, and then closes at its first point.
                        polygon[0].X = x1;
                        polygon[0].Y = Sections[i].OriginY;
                        polygon[1].X = x1;
                        polygon[1].Y = y1;
                        polygon[2].X = x2;
                        polygon[2].Y = y2;
                        polygon[3].X = x2;
                        polygon[3].Y = Sections[i + 1].TargetY;
                        polygon[4].X = x1;
                        polygon[4].Y = Sections[i].OriginY;
                        points.Clear();
                        points.AddRange(polygon);
                        DrawPolygon(layer, points, Color.Gray, Color.Gray, 0, Localizer2.GetLocalizedString("5985"));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DrawErrorMessage(layer, ex.Message, "Draw filled circular");
        }
    }

    /// <summary>
    /// For each section whose node is not null, has a visible label, and has `Priority` 4 or
    /// `ShowWideNodes` set, draws a white box with a water fill whose height comes from the time
    /// step.
    /// </summary>
    private void DrawNodes(TGIS_LayerVector layer, int timeStep)
    {
        List<TGIS_Point> points = new List<TGIS_Point>();
        float fillHeight;
        Color waterColor = Color.FromArgb(0, 215, 255);
        try
        {
            for (int i = 0; i < PointCount; i++)
            {
                NodeElevationData node = Nodes[Sections[i].ItemIndex];
                // The `node != null` check runs after the `Nodes` lookup, so it guards against
                // null entries but not against a bad index.
                if (node != null && !node.IsLabelHidden() && (node.Priority == 4 || GetProfile().ShowWideNodes))
                {
                    points.Clear();
                    // The box starts 4 units left of the section and is `Host.axisMax` wide. It
                    // spans from `Width` to `MaxValue`, and its label is `FontName` and `Caption`
                    // joined by ": ".
                    points.Add(new TGIS_Point(Sections[i].OriginX - 4f, Sections[i].Width));
                    points.Add(new TGIS_Point(Sections[i].OriginX - 4f, Sections[i].MaxValue));
                    points.Add(new TGIS_Point(Sections[i].OriginX - 4f + Host.axisMax, Sections[i].MaxValue));
                    points.Add(new TGIS_Point(Sections[i].OriginX - 4f + Host.axisMax, Sections[i].Width));
                    points.Add(new TGIS_Point(Sections[i].OriginX - 4f, Sections[i].Width));
                    DrawPolygon(layer, points, Color.White, Color.Gray, -1, node.FontName + ": " + node.Caption);
                    if (node.HasSeries && Host.IsDirty)
                    {
                        // With preview segments the fill uses `Flows`, otherwise it uses `Depths`.
                        // The same time step indexes both arrays.
                        if (HasPreviewSegments)
                        {
                            fillHeight = Sections[i].MaxValue - node.Flows[timeStep];
                        }
                        else
                        {
                            fillHeight = Sections[i].MaxValue - node.Depths[timeStep];
                        }
                        // The top of the fill is `MaxValue - fillHeight`, which equals the chosen
                        // value. For example, with `MaxValue` 300 and flow 250, the fill height is
                        // 50 and the box spans 250 to 300. A value at or above `MaxValue` draws
                        // nothing.
                        if (fillHeight > 0f)
                        {
                            points.Clear();
                            points.Add(new TGIS_Point(Sections[i].OriginX - 4f, Sections[i].MaxValue - fillHeight));
                            points.Add(new TGIS_Point(Sections[i].OriginX - 4f, Sections[i].MaxValue));
                            points.Add(new TGIS_Point(Sections[i].OriginX - 4f + Host.axisMax, Sections[i].MaxValue));
                            points.Add(new TGIS_Point(Sections[i].OriginX - 4f + Host.axisMax, Sections[i].MaxValue - fillHeight));
                            points.Add(new TGIS_Point(Sections[i].OriginX - 4f, Sections[i].MaxValue - fillHeight));
                            DrawPolygon(layer, points, waterColor, Color.Gray, 0, node.FontName + ": " + node.Caption);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A failure stops drawing for the remaining nodes and is reported on the layer.
            DrawErrorMessage(layer, ex.Message, "Draw nodes");
        }
    }
}
