/*
 * Draws the legend row and the profile layers for a long-section plot. The same file also builds
 * the water-surface outline that another part of the renderer fills. The legend methods lay
 * entries out left to right: each takes an x position and moves it past the symbol, the label and
 * two margins. The layer methods walk the ordered Sections array, pairing each entry with its node
 * and the conduit to the next entry. Several draw methods change the shared linePen and fillBrush,
 * clip to InnerBounds or OuterBounds, restore clipBounds in finally, and report errors through
 * DrawErrorText. The outline chain runs GetCurvePoints, ProcessSegmentCrossing,
 * AppendSegmentPoints, then GetEglLevel, IsEglLevelNear, AddEglLevelPoints or
 * AddCurveIntersections.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using TatukGIS.NDK;
using TatukGIS.RTL;

public partial class ProfileRenderer
{
    /// <summary>
    /// Adds an entry only when ground fill is on and a DEM layer is named. Otherwise x is left
    /// unchanged. Example: x=10, LegendSymbolWidth 30, PanelMargin 4, text width 50 puts the label
    /// at x=44 and leaves x at 98.
    /// </summary>
    private void DrawGroundFillLegend(Graphics graphics, SolidBrush textBrush, ref float x)
    {
        if (!GetProfile().GroundFillOn || string.IsNullOrEmpty(GetProfile().DEMLayer))
        {
            return;
        }

        string text = Localizer2.GetLocalizedString("10260");
        SizeF textSize = graphics.MeasureString(text, Host.NoteFont);
        // ScaleX is used here as the y of the legend row. The symbol line is centred on the
        // label's measured height.
        float lineY = ScaleX + textSize.Height / 2f;
        PrepareDashedPen(out var previousDashStyle);
        graphics.DrawLine(linePen, new PointF(x, lineY), new PointF(x + LegendSymbolWidth, lineY));
        // linePen is shared with the segment and node drawing methods, so its dash style is put
        // back to keep them from inheriting the dashes.
        linePen.DashStyle = previousDashStyle;
        x = x + LegendSymbolWidth + Host.PanelMargin;
        graphics.DrawString(text, Host.NoteFont, textBrush, new PointF(x, ScaleX));
        x = x + textSize.Width + Host.PanelMargin;
    }

    /// <summary>
    /// x is passed by value, so the caller's position does not move. Scenarios that have isSameFile
    /// set or ShowHeader cleared are skipped. Entries wrap onto a new row when they would pass
    /// RightEdge.
    /// </summary>
    private void DrawLegendItems(Graphics graphics, SolidBrush textBrush, float x)
    {
        float rowY = ScaleX;
        Pen pen = new Pen(Color.Black, Host.markerSize);
        for (int i = 0; i < MainForm.Project.Scenarios.Count; i++)
        {
            if (MainForm.Project.Scenarios[i].isSameFile || !MainForm.Project.Scenarios[i].ShowHeader)
            {
                continue;
            }

            string scenarioName = MainForm.Project.Scenarios[i].DisplayName;
            SizeF textSize = graphics.MeasureString(scenarioName, Host.NoteFont);
            // The fit test counts the symbol, one margin and the text, but not the trailing
            // margin. Example: x=500, symbol 30, margin 4, text 80 gives 614. Against a RightEdge
            // of 600 this restarts at OffsetX, one row of gridLeft plus PanelMargin lower.
            if (x + LegendSymbolWidth + Host.PanelMargin + textSize.Width > RightEdge)
            {
                x = OffsetX;
                rowY = rowY + Host.gridLeft + Host.PanelMargin;
            }

            pen.Color = MainForm.Project.Scenarios[i].TabColor;
            // The width is reset on every pass because the export doubling below works on the
            // current width. Without the reset, the doubling would compound from one scenario to
            // the next.
            pen.Width = Host.markerSize;
            if (GetProfile().UseHGLThickLine)
            {
                pen.Width = Host.markerOffset;
            }

            if (Host.IsExporting)
            {
                pen.Width *= 2f;
            }

            float lineY = rowY + textSize.Height / 2f;
            graphics.DrawLine(pen, new PointF(x, lineY), new PointF(x + LegendSymbolWidth, lineY));
            x = x + LegendSymbolWidth + Host.PanelMargin;
            graphics.DrawString(scenarioName, Host.NoteFont, textBrush, new PointF(x, rowY));
            x = x + textSize.Width + Host.PanelMargin;
        }
    }

    /// <summary>
    /// The label is the literal "HGL" unless the overview is visible. In that case it is the active
    /// scenario's display name, falling back to the base scenario name when the lookup fails.
    /// </summary>
    private void DrawHglLegend(Graphics graphics, SolidBrush textBrush, ref float x)
    {
        string text;
        if (Host.IsOverviewVisible)
        {
            text = MainForm.Project.BaseScenarioName;
            if (MainForm.Project.TryGetScenario(MainForm.Project.ActiveScenarioName, out var scenario))
            {
                text = scenario.DisplayName;
            }
        }
        else
        {
            text = "HGL";
        }

        // The line is blue by default, with the same thick-line and export width rules as the
        // other legend entries.
        Pen pen = new Pen(Color.Blue, Host.markerSize);
        if (GetProfile().UseHGLThickLine)
        {
            pen.Width = Host.markerOffset;
        }

        if (Host.IsExporting)
        {
            pen.Width *= 2f;
        }

        if (Host.IsOverviewVisible)
        {
            // This empty-bodied loop stops at the first scenario that has isSameFile set. If there
            // is none, i ends at Count and the pen stays blue.
            int i;
            for (i = 0; i < MainForm.Project.Scenarios.Count && !MainForm.Project.Scenarios[i].isSameFile; i++)
            {
            }

            if (i < MainForm.Project.Scenarios.Count)
            {
                pen.Color = MainForm.Project.Scenarios[i].TabColor;
            }
        }

        SizeF textSize = graphics.MeasureString(text, Host.NoteFont);
        float lineY = ScaleX + textSize.Height / 2f;
        graphics.DrawLine(pen, new PointF(x, lineY), new PointF(x + LegendSymbolWidth, lineY));
        x = x + LegendSymbolWidth + Host.PanelMargin;
        graphics.DrawString(text, Host.NoteFont, textBrush, new PointF(x, ScaleX));
        x = x + textSize.Width + Host.PanelMargin;
    }

    /// <summary>
    /// No EGL entry is added when MainForm.IsEpanetEngine() returns true, which matches the early
    /// return in DrawEglLine. Otherwise a red line is drawn, sized like the HGL entry.
    /// </summary>
    private void DrawEglLegend(Graphics graphics, SolidBrush textBrush, ref float x)
    {
        if (MainForm.IsEpanetEngine())
        {
            return;
        }

        Pen pen = new Pen(Color.Red, Host.markerSize);
        if (GetProfile().UseHGLThickLine)
        {
            pen.Width = Host.markerOffset;
        }

        if (Host.IsExporting)
        {
            pen.Width *= 2f;
        }

        string text = "EGL";
        SizeF textSize = graphics.MeasureString(text, Host.NoteFont);
        float lineY = ScaleX + textSize.Height / 2f;
        graphics.DrawLine(pen, new PointF(x, lineY), new PointF(x + LegendSymbolWidth, lineY));
        x = x + LegendSymbolWidth + Host.PanelMargin;
        graphics.DrawString(text, Host.NoteFont, textBrush, new PointF(x, ScaleX));
        x = x + textSize.Width + Host.PanelMargin;
    }

    /// <summary>
    /// For each of the PointCount sections, draws vertical node lines at OriginX: one from Width to
    /// MinOffset and one from Height to MaxValue. Nodes that are overridden or have hidden labels
    /// are skipped.
    /// </summary>
    private void DrawNodeVerticalLines(Graphics graphics)
    {
        for (int i = 0; i < PointCount; i++)
        {
            NodeElevationData node = Nodes[Sections[i].ItemIndex];
            if (!node.IsOverridden && !node.IsLabelHidden())
            {
                graphics.DrawLine(linePen, Sections[i].OriginX, Sections[i].Width, Sections[i].OriginX, Sections[i].MinOffset);
                graphics.DrawLine(linePen, Sections[i].OriginX, Sections[i].Height, Sections[i].OriginX, Sections[i].MaxValue);
                // The extra drops to MinA and MinB are drawn only for nodes without a backwater
                // state, and only while wide nodes are off. Each drop needs a positive value
                // greater than Width.
                if (!node.HasBackwaterState() && !GetProfile().ShowWideNodes)
                {
                    if (Sections[i].MinA > 0f && Sections[i].MinA > Sections[i].Width)
                    {
                        graphics.DrawLine(linePen, Sections[i].OriginX, Sections[i].Width, Sections[i].OriginX, Sections[i].MinA);
                    }

                    if (Sections[i].MinB > 0f && Sections[i].MinB > Sections[i].Width)
                    {
                        graphics.DrawLine(linePen, Sections[i].OriginX, Sections[i].Width, Sections[i].OriginX, Sections[i].MinB);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks PointCount-1 segments, each joining section i to section i+1. Segments whose conduit
    /// label is hidden are skipped entirely.
    /// </summary>
    private void DrawSegmentLines(Graphics graphics)
    {
        for (int i = 0; i < PointCount - 1; i++)
        {
            ConduitLink conduit = Conduits[Sections[i].LinkIndex];
            if (!conduit.IsLabelHidden())
            {
                // With ground fill on and intersection points precomputed, the polyline through
                // them replaces the straight line from OriginY to the next section's TargetY.
                if (GetProfile().GroundFillOn && Sections[i].IntersectionPoints != null)
                {
                    graphics.DrawLines(linePen, Sections[i].IntersectionPoints);
                }
                else
                {
                    graphics.DrawLine(linePen, Sections[i].OriginX, Sections[i].OriginY, Sections[i + 1].OriginX, Sections[i + 1].TargetY);
                }

                // Conduits that are not open channels also get a second line, from this section's
                // MinB to the next section's MinA.
                if (!conduit.IsOpenChannel())
                {
                    graphics.DrawLine(linePen, Sections[i].OriginX, Sections[i].MinB, Sections[i + 1].OriginX, Sections[i + 1].MinA);
                }
            }
        }
    }

    /// <summary>
    /// Returns 0, 1 or 2. It counts the segment ends whose node Depths value at timeStep is less
    /// than OriginY (upstream) or TargetY (downstream). Nonzero results happen only with ground
    /// fill on and intersection points present. index+1 must be a valid section.
    /// </summary>
    private int CountGroundFillCrossings(int index, int timeStep)
    {
        int count = 0;
        if (Sections[index].IntersectionPoints != null && GetProfile().GroundFillOn)
        {
            NodeElevationData node = Nodes[Sections[index].ItemIndex];
            NodeElevationData nextNode = Nodes[Sections[index + 1].ItemIndex];
            if (node.Depths != null && node.HasSeries && node.Depths[timeStep] < Sections[index].OriginY)
            {
                count++;
            }

            if (nextNode.Depths != null && nextNode.HasSeries && nextNode.Depths[timeStep] < Sections[index + 1].TargetY)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Merges the straight start-to-end line with the section's TopPoints. At each top point it
    /// keeps whichever y is smaller, and it inserts the segment crossings where the two swap. With
    /// fewer than two top points it returns and adds nothing.
    /// </summary>
    private void AddCurveIntersections(List<PointF> points, PointF start, PointF end, int index)
    {
        PointF[] topPoints = Sections[index].TopPoints;
        int position = topPoints.Length - 1;
        if (position <= 0)
        {
            return;
        }

        // This is the slope of the water line. Below, it is applied to each top point's offset
        // from OriginX, not from start.X. Example: start (0,100) and end (100,80) give a slope of
        // -0.2, so a point 50 past OriginX gets y=90.
        float slope = (end.Y - start.Y) / (end.X - start.X);
        float lastY = -1f;
        // position is reused here: it now indexes the last point already collected, so that a
        // leading duplicate can be recognised.
        position = points.Count - 1;
        if (position >= 0)
        {
            lastY = points[position].Y;
        }

        position = 0;
        while (position < topPoints.Length)
        {
            PointF intersection = default;
            float offset = topPoints[position].X - Sections[index].OriginX;
            float lineY = start.Y + slope * offset;
            // Points at or before OriginX whose line y equals the last collected y are skipped, so
            // the joint with the previous segment is not repeated.
            if (offset <= 0f && lastY == lineY)
            {
                position++;
                continue;
            }

            // Here the line has the smaller y, so the point is taken on the line. Example: line y
            // 90 against top y 95 adds (X, 90).
            if (lineY < topPoints[position].Y)
            {
                points.Add(new PointF(topPoints[position].X, lineY));
            }
            else
            {
                // Position 0 reaches here only when the line is at or below the first top point,
                // which has no segment before it to cross.
                if (position > 0 && AppHelpers.IntersectSegments(topPoints[position - 1], topPoints[position], start, end, out intersection))
                {
                    points.Add(intersection);
                }

                points.Add(new PointF(topPoints[position].X, topPoints[position].Y));
                // Adds the crossing with the next top segment only when the line lies strictly
                // between this point's y and the next point's y. That is exactly the case where
                // the kept curve switches back to the line.
                if (position + 1 < topPoints.Length && topPoints[position + 1].Y > lineY && topPoints[position].Y < lineY && AppHelpers.IntersectSegments(topPoints[position], topPoints[position + 1], start, end, out intersection))
                {
                    points.Add(intersection);
                }
            }

            position++;
        }
    }

    /// <summary>
    /// CurveRequest is filled field by field without a constructor, and BuildOutline then receives
    /// it by reference. useFlows selects the Flows arrays instead of Depths throughout. drawLine is
    /// called for water stretches that lie below the crown line.
    /// </summary>
    private PointF[] GetCurvePoints(Action<PointF, PointF> drawLine, int timeStep, bool useFlows)
    {
        CurveRequest request;
        request.Owner = this;
        request.Index = timeStep;
        request.Reverse = useFlows;
        request.Points = new List<PointF>();
        // Runs once for the time step, before any segment is processed.
        ApplyTimeStepElevations(request.Index);
        for (int i = 0; i < PointCount - 1; i++)
        {
            ProcessSegmentCrossing(i, drawLine, request.Index, request.Points, request.Reverse);
        }

        BuildOutline(ref request);
        return request.Points.ToArray();
    }

    /// <summary>
    /// Appends one segment's outline points, running from the upstream end, through any crown
    /// crossing and the segment's interior points, to the downstream end.
    /// </summary>
    private void ProcessSegmentCrossing(int index, Action<PointF, PointF> drawLine, int timeStep, List<PointF> points, bool useFlows)
    {
        // Node boxes in DrawNodes are axisMax wide and centred on OriginX. Where a node can adjust
        // its elevation, the segment therefore starts and ends at the box edges, and an extra
        // point is added at the upstream box's left edge.
        float halfWidth = Host.axisMax / 2f;
        bool upstreamBelowCrown = false;
        bool downstreamBelowCrown = false;
        ProfileSection section = Sections[index];
        ProfileSection nextSection = Sections[index + 1];
        NodeElevationData node = Nodes[section.ItemIndex];
        NodeElevationData nextNode = Nodes[nextSection.ItemIndex];
        float[] levels;
        float[] nextLevels;
        if (useFlows)
        {
            levels = node.Flows;
            nextLevels = nextNode.Flows;
        }
        else
        {
            levels = node.Depths;
            nextLevels = nextNode.Depths;
        }

        // The false and true arguments select the upstream and downstream reading of the clamped
        // value for the two ends.
        float startY = section.ComputeClampedValue(Nodes, timeStep, false, useFlows);
        float startX = section.OriginX;
        if (node.CanAdjustElevation(GetProfile().ShowWideNodes))
        {
            points.Add(new PointF(startX - halfWidth, startY));
            startX += halfWidth;
        }

        PointF start = new PointF(startX, startY);
        TGIS_Point startPoint = new TGIS_Point(startX, startY);
        points.Add(start);
        float endX = nextSection.OriginX;
        if (nextNode.CanAdjustElevation(GetProfile().ShowWideNodes))
        {
            endX -= halfWidth;
        }

        float endY = nextSection.ComputeClampedValue(Nodes, timeStep, true, useFlows);
        PointF end = new PointF(endX, endY);
        // An end counts as below the crown when its level at timeStep is less than MinB upstream
        // or MinA downstream. This is only checked for visible nodes with a series. A true flag
        // therefore guarantees that the matching array is non-null before it is indexed below.
        if (levels != null && !node.IsLabelHidden() && node.HasSeries && levels[timeStep] < section.MinB)
        {
            upstreamBelowCrown = true;
        }

        if (nextLevels != null && !nextNode.IsLabelHidden() && nextNode.HasSeries && nextLevels[timeStep] < nextSection.MinA)
        {
            downstreamBelowCrown = true;
        }

        // When exactly one end is below the crown, the crown line is intersected with a water line
        // using TatukGIS shape crossings. Example: upstream level 120 below MinB 130 and
        // downstream 140 not below MinA 135 gives one candidate crossing.
        if (upstreamBelowCrown != downstreamBelowCrown)
        {
            TGIS_ShapeArc crownArc = new TGIS_ShapeArc();
            AppHelpers.SetShapeLine(crownArc, new TGIS_Point(startX, section.MinB), new TGIS_Point(endX, nextSection.MinA));
            TGIS_ShapeArc waterArc = new TGIS_ShapeArc();
            if (upstreamBelowCrown)
            {
                // The water arc runs from the upstream level to the clamped end when upstream is
                // below. Otherwise it runs from the clamped start to the downstream level.
                AppHelpers.SetShapeLine(waterArc, new TGIS_Point(startX, levels[timeStep]), new TGIS_Point(endX, endY));
            }
            else
            {
                AppHelpers.SetShapeLine(waterArc, startPoint, new TGIS_Point(endX, nextLevels[timeStep]));
            }

            TGIS_PointList crossings = crownArc.GetCrossings(waterArc);
            // The crossing is used only when exactly one point is found. With none, or with
            // several, nothing is added.
            if (crossings != null && crossings.Count == 1)
            {
                TGIS_Point position = crossings[0];
                PointF crossing = new PointF((float)position.X, (float)position.Y);
                points.Add(crossing);
                if (Host.IsDirty)
                {
                    if (upstreamBelowCrown)
                    {
                        drawLine(new PointF(start.X, levels[timeStep]), crossing);
                    }
                    else
                    {
                        drawLine(crossing, new PointF(end.X, nextLevels[timeStep]));
                    }
                }
            }
        }
        else if (upstreamBelowCrown && Host.IsDirty)
        {
            drawLine(new PointF(start.X, levels[timeStep]), new PointF(endX, nextLevels[timeStep]));
        }

        // Sections whose IsLinkedValid returns false contribute only their end point.
        if (section.IsLinkedValid(Conduits))
        {
            AppendSegmentPoints(points, index, start, end);
        }
        else
        {
            points.Add(end);
        }
    }

    /// <summary>
    /// Picks how interior points are added, based on GetEglLevel's count of ends that are below
    /// max. With none, the section's own top points are used. With one, and IsEglLevelNear true,
    /// the points are clamped to that level. Otherwise the curve is merged with the straight line.
    /// </summary>
    private void AppendSegmentPoints(List<PointF> points, int index, PointF start, PointF end)
    {
        int count = GetEglLevel(index, out var level);
        ProfileSection section = Sections[index];
        if (count == 0)
        {
            section.AppendTopPoints(points);
        }
        else if (count == 1 && IsEglLevelNear(index, level))
        {
            // end is passed by reference, so a clamp made in the forward case also changes the
            // point appended on the next line.
            AddEglLevelPoints(points, start, ref end, index, level, Sections[index].IsBelowMax());
        }
        else
        {
            AddCurveIntersections(points, start, end, index);
        }

        points.Add(end);
    }

    /// <summary>
    /// Returns true in three cases. The first is when the section before or the one after this pair
    /// is also below max, with a Value within 10 of level. The second is when any top point has y
    /// under level. Example: level 200 and previous.Value 205 differ by 5, giving true.
    /// </summary>
    private bool IsEglLevelNear(int index, float level)
    {
        ProfileSection section = Sections[index];
        if (Sections[index + 1].IsBelowMax() && index - 1 >= 0)
        {
            ProfileSection previous = Sections[index - 1];
            if (previous.IsBelowMax() && Math.Abs(previous.Value - level) < 10f)
            {
                return true;
            }
        }

        if (section.IsBelowMax() && index + 2 < Sections.Length)
        {
            ProfileSection following = Sections[index + 2];
            if (following.IsBelowMax() && Math.Abs(following.Value - level) < 10f)
            {
                return true;
            }
        }

        PointF[] topPoints = section.TopPoints;
        foreach (PointF point in topPoints)
        {
            // The negated comparison also returns true for a NaN y.
            if (!(point.Y >= level))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Copies the top points but replaces runs of y greater than level with y equal to level. At
    /// the point where the run ends, it inserts the interpolated point at y=level. forward clamps
    /// from the left end; otherwise it clamps from the right end.
    /// </summary>
    private void AddEglLevelPoints(List<PointF> points, PointF start, ref PointF end, int index, float level, bool forward)
    {
        float offset;
        ProfileSection section = Sections[index];
        PointF[] topPoints = section.TopPoints;
        int position = topPoints.Length - 1;
        bool aboveLevel = true;
        if (position <= 0)
        {
            return;
        }

        // With an empty list, lastY becomes -1, so the leading-duplicate skip fires only if level
        // is -1.
        float lastY = ((points.Count != 0) ? points[points.Count - 1].Y : (-1f));
        if (forward)
        {
            for (position = 0; position < topPoints.Length; position++)
            {
                offset = topPoints[position].X - section.OriginX;
                if (offset <= 0f && lastY == level)
                {
                    continue;
                }

                // Stops early at a point at or past end.X that lies exactly on level.
                if (topPoints[position].X >= end.X && topPoints[position].Y == level)
                {
                    break;
                }

                if (aboveLevel)
                {
                    if (topPoints[position].Y > level)
                    {
                        points.Add(new PointF(topPoints[position].X, level));
                        continue;
                    }

                    if (position > 0)
                    {
                        // Linear interpolation for x at y=level. Example: previous (10,50),
                        // current (20,30) and level 40 give 10 + 10*(-10)/(-20) = 15, which adds
                        // (15,40).
                        offset = topPoints[position - 1].X + (topPoints[position].X - topPoints[position - 1].X) * (level - topPoints[position - 1].Y) / (topPoints[position].Y - topPoints[position - 1].Y);
                        points.Add(new PointF(offset, level));
                    }

                    aboveLevel = false;
                }

                points.Add(new PointF(topPoints[position].X, topPoints[position].Y));
            }

            // If every point was clamped, the next section's Value is overwritten with level and
            // end moves to level. This persists in Sections and affects GetEglLevel for the
            // following segment.
            position = index + 1;
            if (aboveLevel && position < Sections.Length)
            {
                Sections[position].Value = level;
                end = new PointF(end.X, level);
            }

            return;
        }

        // The backward walk starts at the last top point and stops at the first point left of
        // OriginX. Points are gathered in reverse, then appended in left-to-right order.
        List<PointF> reversed = new List<PointF>();
        for (position = topPoints.Length - 1; position >= 0; position--)
        {
            offset = topPoints[position].X - section.OriginX;
            if (offset < 0f)
            {
                break;
            }

            if (aboveLevel)
            {
                if (topPoints[position].Y > level)
                {
                    reversed.Add(new PointF(topPoints[position].X, level));
                    continue;
                }

                if (position < topPoints.Length - 1)
                {
                    offset = topPoints[position + 1].X + (topPoints[position].X - topPoints[position + 1].X) * (level - topPoints[position + 1].Y) / (topPoints[position].Y - topPoints[position + 1].Y);
                    reversed.Add(new PointF(offset, level));
                }

                aboveLevel = false;
            }

            reversed.Add(new PointF(topPoints[position].X, topPoints[position].Y));
        }

        position = reversed.Count - 1;
        while (position >= 0)
        {
            points.Add(reversed[position]);
            position--;
        }
    }

    /// <summary>
    /// Counts how many of the two ends are below max, from 0 to 2, and returns the smaller of their
    /// Values in level. Example: Values 120 and 95, both below max, give a count of 2 and a level
    /// of 95. With a count of 0, level keeps its large initial value.
    /// </summary>
    private int GetEglLevel(int index, out float level)
    {
        int count = 0;
        level = 8.888889E+09f;
        ProfileSection section = Sections[index];
        ProfileSection nextSection = Sections[index + 1];
        if (section.IsBelowMax())
        {
            if (section.Value < level)
            {
                level = section.Value;
            }

            count++;
        }

        if (nextSection.IsBelowMax())
        {
            if (nextSection.Value < level)
            {
                level = nextSection.Value;
            }

            count++;
        }

        return count;
    }

    /// <summary>
    /// Gives the final outline point from the last section's downstream clamped value. It is
    /// shifted left by half a box width like every segment end. PointCount must be at least 1.
    /// </summary>
    private PointF GetLastPoint(int timeStep, bool useFlows)
    {
        ProfileSection section = Sections[PointCount - 1];
        NodeElevationData node = Nodes[section.ItemIndex];
        float y = section.ComputeClampedValue(Nodes, timeStep, true, useFlows);
        float x = section.OriginX;
        if (node.CanAdjustElevation(GetProfile().ShowWideNodes))
        {
            x -= Host.axisMax / 2f;
        }

        return new PointF(x, y);
    }

    /// <summary>
    /// Draws a grid-coloured line above each ShapeType 5 conduit that has overbanks. This is
    /// skipped when overbanks are off or under EPANET.
    /// </summary>
    private void DrawOverbanks(Graphics graphics)
    {
        try
        {
            if (!GetProfile().ShowOverbanks || MainForm.IsEpanetEngine())
            {
                return;
            }

            linePen.Color = Host.gridColor;
            linePen.Width = Host.markerSize;
            for (int i = 0; i < PointCount - 1; i++)
            {
                if (Conduits[Sections[i].LinkIndex].ShapeType != 5 || !Conduits[Sections[i].LinkIndex].HasOverbanks())
                {
                    continue;
                }

                float x = Sections[i].OriginX;
                float startY = Sections[i].OriginY;
                float x2 = Sections[i + 1].OriginX;
                float endY = Sections[i + 1].TargetY;
                // A height of -1 marks that no overbank has been chosen yet. The smaller positive
                // of the left and right heights wins. Example: left 2 and right 1.5 give 1.5. With
                // OverbankScale 10, the line sits 15 units above the bottom line.
                float height = -1f;
                if (Conduits[Sections[i].LinkIndex].LeftOverbankHeight > 0f)
                {
                    height = Conduits[Sections[i].LinkIndex].LeftOverbankHeight;
                }

                if (Conduits[Sections[i].LinkIndex].RightOverbankHeight > 0f && (height < 0f || Conduits[Sections[i].LinkIndex].RightOverbankHeight < height))
                {
                    height = Conduits[Sections[i].LinkIndex].RightOverbankHeight;
                }

                if (height > 0f)
                {
                    startY = Sections[i].OriginY - height * OverbankScale;
                    endY = Sections[i + 1].TargetY - height * OverbankScale;
                    graphics.DrawLine(linePen, x, startY, x2, endY);
                }
            }
        }
        catch (Exception ex)
        {
            DrawErrorText(graphics, ex.Message, "Draw over bank");
        }
    }

    /// <summary>
    /// Fills a gray quadrilateral for each filled ShapeType 5 conduit. It runs from OriginY to
    /// LimitB at the upstream section and from LimitA to TargetY downstream. The fifth point
    /// repeats the first to close the shape.
    /// </summary>
    private void DrawFilledCircular(Graphics graphics)
    {
        try
        {
            if (MainForm.IsEpanetEngine())
            {
                return;
            }

            // One array is reused for every conduit, which works because all five points are
            // rewritten before each fill.
            PointF[] polygon = new PointF[5];
            fillBrush.Color = Color.Gray;
            for (int i = 0; i < PointCount - 1; i++)
            {
                if (Conduits[Sections[i].LinkIndex].ShapeType == 5 && Conduits[Sections[i].LinkIndex].IsFilled)
                {
                    polygon[0].X = Sections[i].OriginX;
                    polygon[0].Y = Sections[i].OriginY;
                    polygon[1].X = Sections[i].OriginX;
                    polygon[1].Y = Sections[i].LimitB;
                    polygon[2].X = Sections[i + 1].OriginX;
                    polygon[2].Y = Sections[i + 1].LimitA;
                    polygon[3].X = Sections[i + 1].OriginX;
                    polygon[3].Y = Sections[i + 1].TargetY;
                    polygon[4].X = Sections[i].OriginX;
                    polygon[4].Y = Sections[i].OriginY;
                    graphics.FillPolygon(fillBrush, polygon);
                }
            }
        }
        catch (Exception ex)
        {
            DrawErrorText(graphics, ex.Message, "Draw filled circular");
        }
    }

    /// <summary>
    /// Draws a box, axisMax wide, from Width to MaxValue for each visible, non-overridden node that
    /// can adjust its elevation. The clip is restored in finally even when drawing fails.
    /// </summary>
    private void DrawNodes(Graphics graphics, int timeStep)
    {
        linePen.Color = Host.gridColor;
        linePen.Width = Host.markerSize;
        fillBrush.Color = Color.FromArgb(0, 215, 255);
        float halfWidth = Host.axisMax / 2f;
        if (Host.IsExporting)
        {
            linePen.Width = 1.2f * Host.markerSize;
        }

        try
        {
            graphics.SetClip(InnerBounds);
            for (int i = 0; i < PointCount; i++)
            {
                NodeElevationData node = Nodes[Sections[i].ItemIndex];
                if (node.IsOverridden || node.IsLabelHidden() || !node.CanAdjustElevation(GetProfile().ShowWideNodes))
                {
                    continue;
                }

                graphics.FillRectangle(Brushes.White, Sections[i].OriginX - halfWidth, Sections[i].Width, Host.axisMax, Sections[i].MaxValue - Sections[i].Width);
                if (node.HasSeries && Host.IsDirty && !Host.IsOverviewVisible)
                {
                    float waterHeight;
                    if (HasPreviewSegments)
                    {
                        // Water is filled from the node's level down to MaxValue. Preview segments
                        // read Flows; otherwise Depths is read. Example: MaxValue 300 and level
                        // 280 fill 20 units. A non-positive height draws nothing.
                        waterHeight = Sections[i].MaxValue - node.Flows[timeStep];
                    }
                    else
                    {
                        waterHeight = Sections[i].MaxValue - node.Depths[timeStep];
                    }

                    if (waterHeight > 0f)
                    {
                        graphics.FillRectangle(fillBrush, Sections[i].OriginX - halfWidth, Sections[i].MaxValue - waterHeight, Host.axisMax, waterHeight);
                    }
                }

                // This enforces a minimum box height of axisMax by moving Width up. The white fill
                // above already used the old Width, and the new value stays in Sections. Example:
                // MaxValue 300, Width 295 and axisMax 12 give Width 288.
                if (Sections[i].MaxValue - Sections[i].Width < Host.axisMax)
                {
                    Sections[i].Width = Sections[i].MaxValue - Host.axisMax;
                }

                graphics.DrawRectangle(linePen, Sections[i].OriginX - halfWidth, Sections[i].Width, Host.axisMax, Sections[i].MaxValue - Sections[i].Width);
            }
        }
        catch (Exception ex)
        {
            DrawErrorText(graphics, ex.Message, "Draw nodes");
        }
        finally
        {
            graphics.SetClip(clipBounds);
        }
    }

    /// <summary>
    /// Fills a downward-pointing triangle with its apex at (x, y) and its base size units above.
    /// size is the font's point size, but at least 768/DpiY. halfBase is size*0.375. Example: size
    /// 8 gives halfBase 3. An x of 1 is then raised to 5, so the left corner sits at 2.
    /// </summary>
    internal static void DrawTriangleMarker(Graphics graphics, SolidBrush brush, Font font, float x, float y)
    {
        PointF[] triangle = new PointF[3];
        float minimumSize = 768f / graphics.DpiY;
        float size = font.SizeInPoints;
        if (size < minimumSize)
        {
            size = minimumSize;
        }

        float halfBase = size * 1.5f / 4f;
        if (x < halfBase + 2f)
        {
            x = halfBase + 2f;
        }

        triangle[0].X = x - halfBase;
        triangle[0].Y = y - size;
        triangle[1].X = x + halfBase;
        triangle[1].Y = y - size;
        triangle[2].X = x;
        triangle[2].Y = y;
        graphics.FillPolygon(brush, triangle);
    }

    /// <summary>
    /// Walks every entry in Sections, not only the first PointCount. It draws each node's
    /// downstream shapes when preview segments exist, and its upstream shapes otherwise. The pens
    /// are created here and disposed in finally.
    /// </summary>
    private void DrawCrossLinks(Graphics graphics)
    {
        Pen pen = null;
        Pen thickPen = null;
        float bracketHeight = Host.axisOffset * 6f;
        try
        {
            graphics.SetClip(InnerBounds);
            if (GetProfile().ShowCrossLinks)
            {
                pen = new Pen(Color.Red, Host.markerSize);
                thickPen = new Pen(Color.Red, Host.markerOffset);
                fillBrush.Color = Color.Red;
                for (int i = 0; i < Sections.Length; i++)
                {
                    NodeElevationData node = Nodes[Sections[i].ItemIndex];
                    if (node.IsLabelHidden())
                    {
                        continue;
                    }

                    List<SelectableShape> shapes;
                    if (HasPreviewSegments)
                    {
                        shapes = node.DownstreamSections;
                    }
                    else
                    {
                        shapes = node.UpstreamSections;
                    }

                    if (shapes == null || shapes.Count == 0)
                    {
                        continue;
                    }

                    for (int j = 0; j < shapes.Count; j++)
                    {
                        SelectableShape shape = shapes[j];
                        RectangleF shapeBounds = shape.Bounds;
                        if (shape.IsVisible())
                        {
                            // Visible shapes are drawn only when 2D cross links are enabled, as a
                            // bracket of height axisOffset*6 along the bottom of their bounds. The
                            // continue also skips the selection caption for them.
                            if (!GetProfile().Show2DCrossLinks)
                            {
                                continue;
                            }

                            graphics.DrawLine(pen, shapeBounds.X, shapeBounds.Bottom - bracketHeight, shapeBounds.X, shapeBounds.Bottom);
                            graphics.DrawLine(pen, shapeBounds.X, shapeBounds.Bottom, shapeBounds.Right, shapeBounds.Bottom);
                            graphics.DrawLine(pen, shapeBounds.Right, shapeBounds.Bottom, shapeBounds.Right, shapeBounds.Bottom - bracketHeight);
                        }
                        else if (shape.IsRectangular())
                        {
                            // A shape whose caption equals ProfileTagText gets the thick pen.
                            if (shape.Caption == Host.ProfileTagText)
                            {
                                graphics.DrawRectangle(thickPen, shapeBounds.X, shapeBounds.Y, shapeBounds.Width, shapeBounds.Height);
                            }
                            else
                            {
                                graphics.DrawRectangle(pen, shapeBounds.X, shapeBounds.Y, shapeBounds.Width, shapeBounds.Height);
                            }
                        }
                        else if (shape.Caption == Host.ProfileTagText)
                        {
                            graphics.DrawEllipse(thickPen, shapeBounds);
                        }
                        else
                        {
                            graphics.DrawEllipse(pen, shapeBounds);
                        }

                        if (shape.IsSelected)
                        {
                            graphics.DrawString(shape.Caption, Host.NoteFont, fillBrush, shape.HitBounds.X, shape.HitBounds.Y);
                            // The leader line from Anchor to Offset is drawn only when the node
                            // has more than one shape.
                            if (shapes.Count > 1)
                            {
                                graphics.DrawLine(pen, shape.Anchor, shape.Offset);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DrawErrorText(graphics, ex.Message, "Draw cross connection");
        }
        finally
        {
            graphics.SetClip(clipBounds);
            if (pen != null)
            {
                pen.Dispose();
                pen = null;
            }

            if (thickPen != null)
            {
                thickPen.Dispose();
                thickPen = null;
            }
        }
    }

    /// <summary>
    /// Draws a maximum-elevation marker for each node with a series. Any failure on a node stops
    /// the loop for the remaining nodes.
    /// </summary>
    private void DrawMaxElevations(Graphics graphics, int timeStep)
    {
        if (!GetProfile().MaxOn)
        {
            return;
        }

        try
        {
            graphics.SetClip(InnerBounds);
            linePen.Color = Color.Blue;
            linePen.Width = Host.markerOffset;
            float halfWidth = Host.axisScale;
            float markerHeight = halfWidth * 2f;
            for (int i = 0; i < PointCount; i++)
            {
                NodeElevationData node;
                try
                {
                    node = Nodes[Sections[i].ItemIndex];
                    if (!node.HasSeries)
                    {
                        continue;
                    }

                    // ResultCount is kept on the node across calls. It ends up indexing the time
                    // step with the smallest Depths value seen so far.
                    if (node.Depths[timeStep] < node.Depths[node.ResultCount])
                    {
                        node.ResultCount = timeStep;
                    }

                    // The inverted triangle is drawn only when the water level at that step
                    // reaches the section's Slope. Example: with axisScale 4, markerHeight is 8. A
                    // level y of 200 then gives a top edge at 192 and an apex at 199.
                    if (node.WaterLevels != null && node.WaterLevels[node.ResultCount] >= Sections[i].Slope)
                    {
                        graphics.DrawLine(linePen, Sections[i].OriginX - halfWidth, node.Depths[node.ResultCount] - markerHeight, Sections[i].OriginX + halfWidth, node.Depths[node.ResultCount] - markerHeight);
                        graphics.DrawLine(linePen, Sections[i].OriginX + halfWidth, node.Depths[node.ResultCount] - markerHeight, Sections[i].OriginX, node.Depths[node.ResultCount] - 1f);
                        graphics.DrawLine(linePen, Sections[i].OriginX, node.Depths[node.ResultCount] - 1f, Sections[i].OriginX - halfWidth, node.Depths[node.ResultCount] - markerHeight);
                    }

                    // The tick runs from 0.3 to 0.4 marker heights either side of OriginX, for
                    // example from x-2.4 to x+3.2.
                    graphics.DrawLine(linePen, Sections[i].OriginX - markerHeight * 0.3f, node.Depths[node.ResultCount], Sections[i].OriginX + markerHeight * 0.4f, node.Depths[node.ResultCount]);
                }
                catch
                {
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            DrawErrorText(graphics, ex.Message, "Draw max. elevations");
        }
        finally
        {
            graphics.SetClip(clipBounds);
        }
    }

    private void DrawEglLine(Graphics graphics, int timeStep)
    {
        try
        {
            // The clip is set before the early return, so the finally still restores it.
            graphics.SetClip(OuterBounds);
            if (MainForm.IsEpanetEngine() || !GetProfile().EGLOn || Host.IsOverviewVisible)
            {
                return;
            }

            linePen.Color = Color.Red;
            linePen.Width = Host.markerSize;
            if (GetProfile().UseHGLThickLine)
            {
                linePen.Width = Host.markerOffset;
            }

            if (Host.IsExporting)
            {
                linePen.Width *= 2f;
            }

            try
            {
                // Heads is subtracted from Depths on both ends of each segment, using the upstream
                // node's head for both. A vertical line at the downstream node then steps to that
                // node's own head, except after the last segment. Example: depth 200 with head 10
                // gives 190, next depth 210 gives 200, and a next head of 8 steps to 202. Any
                // failure silently ends the loop.
                for (int i = 0; i < PointCount - 1; i++)
                {
                    NodeElevationData node = Nodes[Sections[i].ItemIndex];
                    NodeElevationData nextNode = Nodes[Sections[i + 1].ItemIndex];
                    if (node.Heads != null && nextNode.Heads != null && node.Depths != null && nextNode.Depths != null && node.HasSeries && nextNode.HasSeries)
                    {
                        graphics.DrawLine(linePen, Sections[i].OriginX, node.Depths[timeStep] - node.Heads[timeStep], Sections[i + 1].OriginX, nextNode.Depths[timeStep] - node.Heads[timeStep]);
                        if (i < PointCount - 2)
                        {
                            graphics.DrawLine(linePen, Sections[i + 1].OriginX, nextNode.Depths[timeStep] - node.Heads[timeStep], Sections[i + 1].OriginX, nextNode.Depths[timeStep] - nextNode.Heads[timeStep]);
                        }
                    }
                }
            }
            catch
            {
            }
        }
        catch (Exception ex)
        {
            DrawErrorText(graphics, ex.Message, "Draw EGL");
        }
        finally
        {
            graphics.SetClip(clipBounds);
        }
    }
}
