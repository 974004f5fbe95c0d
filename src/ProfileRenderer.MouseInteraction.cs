/*
 * Draws the interactive overlays of a profile chart: scenario HGL lines, observed heads, the zoom
 * box, and the highlighted node or link with its edit handles. It also answers mouse queries
 * against the same section geometry. Sections holds screen coordinates for each profiled node,
 * while Indices alternates node and link indices, so segment k maps to positions startIndex+2k and
 * startIndex+2k+1. DrawHotNode and DrawHotLink set the hot indices and handle flags that the
 * IsOnHotNode tests read later. HitTest must run before BeginDrag, DragTo and EndDrag, because its
 * IsBusy result decides whether drags go to LegendPlacer or SeriesLayout.
 */
using PCSWMM.LyrProp;
using System.Drawing;
using System;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class ProfileRenderer
{
    /// <summary>
    /// Draws the HGL for one time step. With scenarios off it draws a single line from this model's
    /// node results. With scenarios on it draws one line per eligible scenario in that scenario's
    /// colour. Any exception becomes error text on the chart instead of propagating.
    /// </summary>
    private void DrawHglScenario(Graphics graphics, int timeStep)
    {
        // DrawContext is assigned field by field without construction, so it is a struct that
        // DrawEdges receives by ref. Its Level field is the time-step index and is rewritten for
        // each scenario below.
        ProfileRenderer.DrawContext context;

        context.Owner = this;
        context.Level = timeStep;
        context.Graphics = graphics;
        try
        {
            // Clipping to OuterBounds cuts off lines that leave the plot. The finally block
            // switches back to clipBounds, even after the early return when ShowHgl is off.
            context.Graphics.SetClip(this.OuterBounds);
            if (!this.Host.ShowHgl)
            {
                return;
            }
            // In the maximum view, level 0 is read in place of the requested time step.
            if (this.Host.IsShowingMaximum())
            {
                context.Level = 0;
            }
            // Pen width is thick or thin according to the profile setting, then doubled when
            // DoubleLineWidth is on, so a thin width of 1.5 becomes 3.
            linePen.Color = Color.Blue;
            if (this.GetProfile().UseHGLThickLine)
            {
                linePen.Width = this.Host.ThickPenWidth;
            }
            else
            {
                linePen.Width = this.Host.ThinPenWidth;
            }
            if (this.Host.DoubleLineWidth)
            {
                linePen.Width *= 2f;
            }
            // Without scenarios, section values come from this model's node results and DrawEdges
            // is called with false.
            if (!this.Host.ShowScenarios)
            {
                this.ApplyTimeStepElevations(context.Level);
                this.DrawEdges(false, ref context);
            }
            else
            {
                for (int i = 0; i < this.MainForm.ScenarioManager.Scenarios.Count; i++)
                {
                    // Level is reset on every pass because MapTimeStep rewrites it through ref for
                    // scenarios from other files.
                    context.Level = this.Host.IsShowingMaximum() ? 0 : timeStep;
                    // Scenarios that share this model's file reuse the node results and only
                    // change colour. Any other scenario is drawn only when its header is shown,
                    // its scaled series exists, and MapTimeStep can translate the current step
                    // onto that scenario's timeline; otherwise it is skipped.
                    if (this.MainForm.ScenarioManager.Scenarios[i].isSameFile)
                    {
                        linePen.Color = this.MainForm.ScenarioManager.Scenarios[i].GetColor();
                        this.ApplyTimeStepElevations(context.Level);
                        this.DrawEdges(false, ref context);
                    }
                    else if (this.MainForm.ScenarioManager.Scenarios[i].ShowHeader && this.ScaledSeries != null && this.ScaledSeries[i] != null && this.Host.MapTimeStep(this.MainForm.ScenarioManager.Scenarios[i].GetStartTime(), ref context.Level))
                    {
                        // The maximum view overrides the mapped step with level 0.
                        if (this.Host.IsShowingMaximum())
                        {
                            context.Level = 0;
                        }
                        linePen.Color = this.MainForm.ScenarioManager.Scenarios[i].GetColor();
                        // Each section's Value is read from the scenario's scaled series at
                        // [section, level]. Math.Min caps it at the section's MaxValue, so
                        // MaxValue 240 with a series value of 255 gives 240. When Flags[i] is
                        // false, every section simply gets MaxValue.
                        for (int j = 0; j < this.PointCount; j++)
                        {
                            if (this.Flags[i])
                            {
                                this.Sections[j].Value = Math.Min(this.Sections[j].MaxValue, (float)this.ScaledSeries[i][j, context.Level]);
                            }
                            else
                            {
                                this.Sections[j].Value = this.Sections[j].MaxValue;
                            }
                        }
                        // DrawEdges receives true here, and false when the values come from the
                        // node results.
                        this.DrawEdges(true, ref context);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // The step name passed with the message labels which drawing stage failed.
            this.DrawErrorText(context.Graphics, exception.Message, "Draw scenario HGL");
        }
        finally
        {
            context.Graphics.SetClip(this.clipBounds);
        }
    }

    /// <summary>
    /// Sets each section's Value to the node's Depths entry at timeStep, using ItemIndex to look up
    /// the node in Nodes. This only happens when the node exists and IsFlowingAt reports true for
    /// that step.
    /// </summary>
    private void ApplyTimeStepElevations(int timeStep)
    {
        NodeElevationData node;

        for (int i = 0; i < this.PointCount; i++)
        {
            ProfileSection section = this.Sections[i];
            // A null node entry, or a step where the node is not flowing, falls back to MaxValue.
            // This is the same value used for scenario series whose flag is off.
            if (((node = this.Nodes[section.ItemIndex]) != null) && node.IsFlowingAt(timeStep))
            {
                section.Value = node.Depths[timeStep];
            }
            else
            {
                section.Value = section.MaxValue;
            }
        }
    }

    /// <summary>
    /// When the profile's ShowObsHead is on, draws a short red horizontal tick at each node. The
    /// tick's y coordinate is the node's Outflows value at timeStep.
    /// </summary>
    private void DrawObservedHeads(Graphics graphics, int timeStep)
    {
        try
        {
            if (this.GetProfile().ShowObsHead)
            {
                linePen.Color = Color.Red;
                linePen.Width = this.Host.ThickPenWidth;
                // The inner empty catch stops at the first failing section without showing text.
                // The outer catch only sees failures before the loop, such as reading the profile
                // or host settings.
                try
                {
                    for (int i = 0; i < this.PointCount; i++)
                    {
                        NodeElevationData node = this.Nodes[this.Sections[i].ItemIndex];
                        // Nodes without Outflows, or with no entry at timeStep, are skipped.
                        if (node.Outflows != null && timeStep < node.Outflows.Length)
                        {
                            float level = node.Outflows[timeStep];
                            // The tick extends 4/7 of NodeWidth to the left of OriginX and 3/7 to
                            // the right; for example, NodeWidth 14 and OriginX 100 give x from 92
                            // to 106.
                            graphics.DrawLine(linePen, this.Sections[i].OriginX - ((this.Host.NodeWidth * 4f)) / 7f, level, this.Sections[i].OriginX + ((this.Host.NodeWidth * 3f)) / 7f, level);
                        }
                    }
                }
                catch
                {
                }
            }
        }
        catch (Exception exception)
        {
            this.DrawErrorText(graphics, exception.Message, "Draw observed Head");
        }
    }

    /// <summary>
    /// Draws the red zoom rectangle, but only when ZoomSource is set. With KeepZoomBox on, it
    /// redraws the stored HighlightBounds. Otherwise it recomputes a box around the sections
    /// between ZoomSource's start and end entries and stores it back into HighlightBounds for later
    /// redraws.
    /// </summary>
    private void DrawZoomBox(Graphics graphics)
    {
        try
        {
            if (this.ZoomSource != null)
            {
                linePen.Color = Color.Red;
                linePen.Width = this.Host.ThinPenWidth;
                if (this.Host.KeepZoomBox)
                {
                    // HasPendingLayout is raised every time a box is drawn.
                    this.HasPendingLayout = true;
                    graphics.DrawRectangle(linePen, this.HighlightBounds.X, this.HighlightBounds.Y, this.HighlightBounds.Width, this.HighlightBounds.Height);
                }
                else
                {
                    int index;
                    // The start and end ids come from ZoomSource.Indices at its startIndex and
                    // endIndex. Each id is matched against section ItemIndex values to find its
                    // position in Sections.
                    int startId = this.ZoomSource.Indices[this.ZoomSource.startIndex];
                    int first = startId;
                    for (index = 0; index < this.Sections.Length; index++)
                    {
                        if (this.Sections[index].ItemIndex == startId)
                        {
                            first = index;
                            break;
                        }
                    }
                    int endId = this.ZoomSource.Indices[this.ZoomSource.endIndex];
                    int last = endId;
                    for (index = 0; index < this.Sections.Length; index++)
                    {
                        if (this.Sections[index].ItemIndex == endId)
                        {
                            last = index;
                            break;
                        }
                    }
                    // Horizontally, the box reaches 4 px beyond the first and last section x.
                    // Vertically, it runs from 10 above the smallest Width to 10 below the largest
                    // MaxValue across that range.
                    float x = this.Sections[first].OriginX - 4f;
                    float width = ((this.Sections[last].OriginX + 4f)) - x;
                    float y = this.Sections[first].Width - 10f;
                    float bottom = this.Sections[first].MaxValue + 10f;
                    for (index = first + 1; index <= last; index++)
                    {
                        if ((this.Sections[index].Width - 10f) < y)
                        {
                            y = this.Sections[index].Width - 10f;
                        }
                        if ((this.Sections[index].MaxValue + 10f) > bottom)
                        {
                            bottom = this.Sections[index].MaxValue + 10f;
                        }
                    }
                    // The top is clamped to 2 below bounds.Y, then the height is trimmed so the
                    // bottom stays 3 inside bounds. For example, bounds.Y 0, Height 300, y 20 and
                    // bottom 310 give height 290, overflow 13, and a final height of 277.
                    if (y < (this.bounds.Y + 2f))
                    {
                        y = this.bounds.Y + 2f;
                    }
                    float height = bottom - y;
                    float overflow = ((y + height) + 3f) - this.bounds.Y - this.bounds.Height;
                    if (overflow > 0f)
                    {
                        height -= overflow;
                    }
                    // If the last section lies left of the first, or the box is fully clipped, the
                    // size is not positive and nothing is drawn or stored.
                    if ((width > 0f) && (height > 0f))
                    {
                        this.HasPendingLayout = true;
                        this.HighlightBounds = new RectangleF(x, y, width, height);
                        graphics.DrawRectangle(linePen, x, y, width, height);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            this.DrawErrorText(graphics, exception.Message, "Draw Zoom Box");
        }
    }

    /// <summary>
    /// Highlights the node whose caption equals nodeName with an outlined box spanning its Width
    /// and MaxValue coordinates at NodeWidth, red when highlighted and dark grey otherwise. While
    /// editing, it adds red handle dots. It records HotIndex and, while handles show, the
    /// IsGridVisible and IsAxisLabelled flags that IsOnHotNodeX and IsOnHotNodeY test later.
    /// </summary>
    internal void DrawHotNode(Graphics graphics, string nodeName, bool highlighted)
    {
        try
        {
            // Clipping uses InnerBounds here, unlike DrawHotLink, which uses OuterBounds. The
            // finally block restores clipBounds.
            graphics.SetClip(this.InnerBounds);
            if ((this.Sections != null) && !string.IsNullOrEmpty(nodeName))
            {
                // Handles show only in edit mode, and never during panning or overview dragging.
                bool showHandles = false;
                showHandles = this.Host.IsEditing();
                if (this.MainForm.GetViewState().IsPanning || this.MainForm.GetViewState().IsDraggingOverview)
                {
                    showHandles = false;
                }
                // The cached HotIndex is tried first to avoid a search. If it no longer matches,
                // the sections are scanned linearly; when no caption matches, index ends equal to
                // Sections.Length and nothing is drawn.
                int index = -1;
                index = this.HotIndex;
                if ((index >= 0) && (index < this.Sections.Length) && (nodeName == this.Nodes[this.Sections[index].ItemIndex].Caption))
                {
                    index = this.HotIndex;
                }
                else
                {
                    index = 0;
                    while (index < this.Sections.Length)
                    {
                        if (nodeName == this.Nodes[this.Sections[index].ItemIndex].Caption)
                        {
                            break;
                        }
                        index++;
                    }
                }
                if ((index >= 0) && (index < this.Sections.Length))
                {
                    if (this.Nodes[this.Sections[index].ItemIndex].IsLabelHidden())
                    {
                        return;
                    }
                    // Switching to a new hot node moves the host from the link hover state to the
                    // node hover state.
                    if (this.HotIndex != index)
                    {
                        this.HotIndex = index;
                        this.Host.HotNodeActive = true;
                        this.Host.HotLinkActive = false;
                    }
                    // The handle flags are recomputed only while handles show, so otherwise they
                    // keep their previous values. Each flag is true when the node's layer has a
                    // matching field that is not an expression. FontName holds that layer's name,
                    // as set in RefreshNodeShapes.
                    if (showHandles)
                    {
                        // For EPANET projects, only the MaxValue-edge handle can appear, driven by
                        // the field that GetElevationLabel returns for the node's Priority.
                        // Otherwise, InvertElev enables the MaxValue-edge handle, and RimElev or
                        // Depth enables the Width-edge handle.
                        if (this.MainForm.IsEpanetProject())
                        {
                            this.IsAxisLabelled = this.HasNonExpressionField(this.Nodes[this.Sections[index].ItemIndex].FontName, new string[] { ModelConstants.GetElevationLabel(this.Nodes[this.Sections[index].ItemIndex].Priority) });
                            this.IsGridVisible = false;
                        }
                        else
                        {
                            this.IsAxisLabelled = this.HasNonExpressionField(this.Nodes[this.Sections[index].ItemIndex].FontName, new string[] { "InvertElev" });
                            this.IsGridVisible = this.HasNonExpressionField(this.Nodes[this.Sections[index].ItemIndex].FontName, new string[] { "RimElev", "Depth" });
                        }
                    }
                    if (!this.Nodes[this.Sections[index].ItemIndex].IsOverridden && !this.Nodes[this.Sections[index].ItemIndex].IsLabelHidden())
                    {

                        if (highlighted)
                        {
                            linePen.Color = Color.Red;
                        }
                        else
                        {
                            linePen.Color = Color.FromArgb(0xff, 60, 60, 60);
                        }

                        linePen.Width = this.Host.ThickPenWidth;
                        // With ShowWideNodes off, the box is filled white first, so lines behind
                        // it are hidden.
                        if (!GetProfile().ShowWideNodes)
                            graphics.FillRectangle(Brushes.White, this.Sections[index].OriginX - (this.Host.NodeWidth / 2f), this.Sections[index].Width, this.Host.NodeWidth, this.Sections[index].MaxValue - this.Sections[index].Width);
                        graphics.DrawRectangle(linePen, this.Sections[index].OriginX - (this.Host.NodeWidth / 2f), this.Sections[index].Width, this.Host.NodeWidth, this.Sections[index].MaxValue - this.Sections[index].Width);
                        if (showHandles)
                        {
                            if (this.IsGridVisible)
                            {
                                // Handle dots are 6×6 and centred on OriginX at the Width edge and
                                // at the MaxValue edge. IsOnHotNodeX and IsOnHotNodeY hit-test
                                // these same squares.
                                graphics.FillEllipse(Brushes.Red, this.Sections[index].OriginX - 3f, this.Sections[index].Width - 3f, 6f, 6f);
                            }
                            if (this.IsAxisLabelled)
                            {
                                graphics.FillEllipse(Brushes.Red, this.Sections[index].OriginX - 3f, this.Sections[index].MaxValue - 3f, 6f, 6f);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            this.DrawErrorText(graphics, exception.Message, "Draw hot node");
        }
        finally
        {
            graphics.SetClip(this.clipBounds);
        }
    }


    /// <summary>
    /// Returns true as soon as any name in fieldNames exists on the named layer and is not an
    /// expression field, and false if none qualifies. The explicit cast requires the map layer to
    /// be a TGIS_LayerVector; any other layer type throws InvalidCastException into the caller's
    /// catch block.
    /// </summary>
    private bool HasNonExpressionField(string layerName, string[] fieldNames)
    {
        var sh = (TatukGIS.NDK.TGIS_LayerVector)MainForm.MapViewer.Get(layerName);
        var ff = VectorLayerExtensions.GetOrCreateLayerWrapper(sh);
        foreach (string text in fieldNames)
        {
            var tfield = ff.GetFieldFromDictionary(text);
            
            if (   tfield != null && !tfield.IsExpression)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Highlights the conduit named linkName between the two adjacent sections it connects, drawing
    /// its two edge lines in red or dark grey. While editing, it also adds drag handles, chosen by
    /// SetDiameterFlags or SetLinkEndFlags. The segment found is kept in ReservedIndex.
    /// </summary>
    internal void DrawHotLink(Graphics graphics, string linkName, bool highlighted)
    {
        try
        {
            graphics.SetClip(OuterBounds);
            if (Sections != null && !string.IsNullOrEmpty(linkName))
            {
                ConduitLink link = null;
                // Conduits are matched by exact caption; the first match wins.
                for (int i = 0; i < Conduits.Count; i++)
                {
                    if (linkName == Conduits[i].Caption)
                    {
                        link = Conduits[i];
                        break;
                    }
                }
                if (link != null && !link.IsLabelHidden())
                {
                    // Looks for the section holding the link's FromNode (case-insensitive,
                    // trimmed) whose left or right neighbour holds ToNode. segment always names
                    // the left section of the pair, so FromNode at section 3 with ToNode at
                    // section 2 gives segment 2. segment is set only when that neighbour exists,
                    // so segment+1 is always a valid section below.
                    int segment = -1;
                    for (int i = 0; i < Sections.Length; i++)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(link.FromNode, Nodes[Sections[i].ItemIndex].Caption))
                        {
                            int neighbour = i - 1;
                            if ((neighbour >= 0) && AppHelpers.EqualsIgnoreCaseTrimmed(link.ToNode, Nodes[Sections[neighbour].ItemIndex].Caption))
                            {
                                segment = neighbour;
                                break;
                            }
                            neighbour = i + 1;
                            if ((neighbour < Sections.Length) && AppHelpers.EqualsIgnoreCaseTrimmed(link.ToNode, Nodes[Sections[neighbour].ItemIndex].Caption))
                            {
                                segment = i;
                                break;
                            }
                        }
                    }
                    if ((segment >= 0) && (segment < Sections.Length))
                    {
                        // Taking a new segment flips the host from the node hover state to the
                        // link hover state.
                        if (ReservedIndex != segment)
                        {
                            ReservedIndex = segment;
                            Host.HotNodeActive = false;
                            Host.HotLinkActive = true;
                        }
                        if (highlighted)
                        {
                            linePen.Color = Color.Red;
                        }
                        else
                        {
                            linePen.Color = Color.FromArgb(0xff, 60, 60, 60);
                        }
                        linePen.Width = Host.ThickPenWidth;
                        fillBrush.Color = Color.Red;
                        bool showHandles = false;
                        showHandles = Host.IsEditing();
                        if (MainForm.GetViewState().IsPanning || MainForm.GetViewState().IsDraggingOverview)
                        {
                            showHandles = false;
                        }
                        // The link actually drawn comes from Indices through GetLinkOfSegment,
                        // which may be a different object from the caption match above.
                        link = GetLinkOfSegment(segment);
                        if ((link != null) && !link.IsVirtual() && !link.IsLabelHidden())
                        {
                            // Handles are limited to closed conduits.
                            if (!link.IsClosed())
                            {
                                showHandles = false;
                            }
                            // depth is read before the flag setters run, and it scales the handle
                            // offsets below.
                            double depth = link.Depth;
                            if (showHandles)
                            {
                                if (MainForm.IsEpanetProject())
                                {
                                    SetDiameterFlags(link);
                                }
                                else
                                {
                                    SetLinkEndFlags(link, segment);
                                }
                            }
                            // Open channels draw their first line between the Width values at both
                            // ends. Closed conduits draw it from MinB at the left end to MinA at
                            // the right end. Both draw a second line from OriginY to TargetY.
                            if (link.IsOpenChannel())
                            {
                                graphics.DrawLine(linePen, Sections[segment].OriginX, Sections[segment].Width, Sections[segment + 1].OriginX, Sections[segment + 1].Width);
                                graphics.DrawLine(linePen, Sections[segment].OriginX, Sections[segment].OriginY, Sections[segment + 1].OriginX, Sections[segment + 1].TargetY);
                            }
                            else
                            {
                                graphics.DrawLine(linePen, Sections[segment].OriginX, Sections[segment].MinB, Sections[segment + 1].OriginX, Sections[segment + 1].MinA);
                                graphics.DrawLine(linePen, Sections[segment].OriginX, Sections[segment].OriginY, Sections[segment + 1].OriginX, Sections[segment + 1].TargetY);
                                if (showHandles)
                                {
                                    float ellipseX;
                                    float ellipseY;
                                    // End handles sit half the scaled depth below the left MinB or
                                    // right MinA, with the offset truncated to int. For example,
                                    // depth 2 and OverbankScale 10 give (int)(10 - 3) = 7.
                                    if (IsSeriesShown)
                                    {
                                        ellipseX = Sections[segment].OriginX - 3f;
                                        ellipseY = Sections[segment].MinB +
                                            (int)((depth * OverbankScale) / 2.0 - 3.0);
                                        graphics.FillEllipse(fillBrush, ellipseX, ellipseY, 6f, 6f);
                                    }
                                    if (IsEndDraggable)
                                    {
                                        ellipseX = Sections[segment + 1].OriginX - 3f;
                                        ellipseY = Sections[segment + 1].MinA  +
                                            (int)((depth * OverbankScale) / 2.0 - 3.0);
                                        graphics.FillEllipse(fillBrush, ellipseX, ellipseY, 6f, 6f);
                                    }
                                    // IsLegendShown places a dot at the midpoint of the MinB–MinA
                                    // line. When both end flags are set, another dot goes below
                                    // that midpoint; depth 2 and scale 10 give (int)23 / 2 = 11 by
                                    // integer division, minus 3, so it sits 8 lower.
                                    if (IsLegendShown)
                                    {
                                        ellipseX = Sections[segment].OriginX + ((Sections[segment + 1].OriginX - Sections[segment].OriginX) / 2f) - 3f;
                                        ellipseY = Sections[segment].MinB +((Sections[segment + 1].MinA - Sections[segment].MinB) / 2f) - 3f;
                                        graphics.FillEllipse(fillBrush, ellipseX, ellipseY, 6f, 6f);
                                    }
                                    if (IsSeriesShown && IsEndDraggable)
                                    {
                                        ellipseX = Sections[segment].OriginX + ((Sections[segment + 1].OriginX - Sections[segment].OriginX) / 2f) - 3f;
                                        ellipseY = Sections[segment].MinB+ ((Sections[segment + 1].MinA - Sections[segment].MinB) / 2f) +(int)((depth * OverbankScale) + 3.0) / 2 - 3f;
                                        graphics.FillEllipse(fillBrush, ellipseX, ellipseY, 6f, 6f);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            DrawErrorText(graphics, exception.Message, "Draw hot link");
        }
        finally
        {
            graphics.SetClip(clipBounds);
        }
    }

    /// <summary>
    /// EPANET links get no end-offset handles. They get a diameter handle only when Priority is not
    /// 4 and the link layer's Diameter field exists and is not an expression.
    /// </summary>
    private void SetDiameterFlags(ConduitLink link)
    {
        IsEndDraggable = false;
        IsSeriesShown = false;
        if (link.Priority != 4)
        {
            IsLegendShown = HasNonExpressionField(link.FontName, new[] { "Diameter" });
        }
        else
        {
            IsLegendShown = false;
        }
    }

    /// <summary>
    /// Maps the offset fields to the left and right handles by link direction. If FromNode equals
    /// the left section's caption, InOffset drives the left handle and OutOffset the right; if it
    /// equals the right section's caption, they swap. When neither matches exactly, both end flags
    /// keep their previous values. Geom1 decides the middle handle.
    /// </summary>
    private void SetLinkEndFlags(ConduitLink link, int segment)
    {
        if (!link.IsLabelHidden())
        {
            var strField = link.FromNode;
            string strField1 = Nodes[Sections[segment].ItemIndex].Caption;

            if (strField == strField1)
            {
                IsSeriesShown = HasNonExpressionField(link.FontName, new string[] { "InOffset" });
                IsEndDraggable = HasNonExpressionField(link.FontName, new string[] { "OutOffset" });
            }
            else
            {
                strField1 = Nodes[Sections[segment + 1].ItemIndex].Caption;

                if (strField == strField1)
                {
                    IsSeriesShown = HasNonExpressionField(link.FontName, new string[] { "OutOffset" });
                    IsEndDraggable = HasNonExpressionField(link.FontName, new string[] { "InOffset" });
                }
            }
            IsLegendShown = HasNonExpressionField(link.FontName, new string[] { "Geom1" });
        }
    }

    /// <summary>
    /// Segment k's link is at Indices position startIndex+2k+1, and both branches compute that same
    /// value; for example, startIndex 4 and segment 1 read Indices[7]. Returns null when that
    /// position or the conduit index found there is out of range.
    /// </summary>
    internal ConduitLink GetLinkOfSegment(int segment)
    {
        int position;
        if (startIndex == 0)
        {
            position = (segment * 2) + 1;
        }
        else
        {
            position = (segment * 2) + startIndex + 1;
        }
        if (position >= Indices.Count)
        {
            return null;
        }
        position = Indices[position];
        if (position >= Conduits.Count)
        {
            return null;
        }
        return Conduits[position];
    }

    /// <summary>
    /// Node counterpart of GetLinkOfSegment: it reads Indices at startIndex+2·segment, so
    /// startIndex 4 and segment 1 read Indices[6]. Returns null when the position is negative or
    /// past the end, or when the node index is outside Nodes.
    /// </summary>
    internal NodeElevationData GetNodeOfSegment(int segment)
    {
        int position;
        if (startIndex == 0)
        {
            position = segment * 2;
        }
        else
        {
            position = (segment * 2) + startIndex;
        }
        if ((position >= 0) && (position < Indices.Count))
        {
            position = Indices[position];
            if (position >= Nodes.Count)
            {
                return null;
            }
            return Nodes[position];
        }
        return null;
    }

    /// <summary>
    /// Converts an x pixel to a position in Indices. An x left of the first section or right of the
    /// last is clamped to that end section; otherwise the section whose [OriginX, next OriginX)
    /// range contains x is chosen. The result is the even position holding that section's node
    /// index, so Indices [7, 2, 9] with a hit on node 9 returns 2. With no sections or no Indices
    /// it returns 0, and an index not found is returned unchanged.
    /// </summary>
    internal int FindNodeIndexAt(int x)
    {
        int result = 0;
        if (((Sections != null) && (Sections.Length != 0)) && ((Indices != null) && (Indices.Count != 0)))
        {
            if (x < Sections[0].OriginX)
            {
                result = Sections[0].ItemIndex;
            }
            else if (x > Sections[Sections.Length - 1].OriginX)
            {
                result = Sections[Sections.Length - 1].ItemIndex;
            }
            else
            {
                for (int i = 0; i < (Sections.Length - 1); i++)
                {
                    if ((x >= Sections[i].OriginX) && (x < Sections[i + 1].OriginX))
                    {
                        result = Sections[i].ItemIndex;
                        break;
                    }
                }
            }
            for (int j = 0; j < Indices.Count; j += 2)
            {
                if (Indices[j] == result)
                {
                    result = j;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Clears all conduit and node results and reads the output file's point count into
    /// Host.TimeStepCount. It then passes TimeStepCount+1 to each conduit's SetIndex and each
    /// node's AllocateResults. It returns false silently when there is no output file or no time
    /// steps; an exception is shown to the user and also yields false.
    /// </summary>
    internal bool LoadSeriesData()
    {
        try
        {
            int index;
            for (index = 0; index < Conduits.Count; index++)
            {
                Conduits[index].ClearResults();
            }
            for (index = 0; index < Nodes.Count; index++)
            {
                Nodes[index].ResetResults();
            }
            PCSWMM.FileType fileType = MainForm.GetResultsProvider().GetOutputFile();
            if (fileType == null)
            {
                return false;
            }
            Host.TimeStepCount = fileType.NumPoints;
            if (Host.TimeStepCount <= 0L)
            {
                return false;
            }
            for (index = 0; index < Conduits.Count; index++)
            {
                Conduits[index].SetIndex(Host.TimeStepCount + 1L);
            }
            for (index = 0; index < Nodes.Count; index++)
            {
                Nodes[index].AllocateResults(Host.TimeStepCount + 1L);
            }
            return true;
        }
        catch (Exception exception)
        {
            string message = "";
            if (exception is OutOfMemoryException)
            {
                // For out-of-memory errors, the message reports an estimate of 2 values per
                // conduit plus 5 per node, times steps+1. For example, 100 conduits, 200 nodes and
                // 999 steps give 1,200 × 1,000 = 1,200,000.
                double requiredSize = (Conduits.Count * 2 + Nodes.Count * 5) * (Host.TimeStepCount + 1L);
                message = string.Format(Localizer2.GetLocalizedString("5972"), requiredSize);
            }
            else
            {
                message = AppHelpers.GetExceptionDetails(exception);
            }
            MainForm.ShowMessage(message);
        }
        return false;
    }

    /// <summary>
    /// Tests whether (x, y) lies in the vertical band drawn for this segment's link. The top edge
    /// is interpolated linearly between the segment's two end sections. The bottom edge is the top
    /// plus scaled depth for a closed, non-virtual conduit with positive Depth, and otherwise the
    /// interpolated OriginY–TargetY line. For example, MinB 100, MinA 120, span 50 and dx 25 give
    /// top 110; depth 3 with OverbankScale 10 gives bottom 140, so y 130 hits.
    /// </summary>
    internal bool IsPointInLinkSpan(int segment, float x, float y)
    {
        float rise;
        float offset;
        float top;
        int position;
        if (startIndex == 0)
        {
            position = segment * 2;
        }
        else
        {
            position = (segment * 2) + startIndex;
        }
        // Rejects segments whose link position would fall past the end of Indices; the position
        // formula matches GetLinkOfSegment.
        if (position + 1 >= Indices.Count)
        {
            return false;
        }
        float dx = x - Sections[segment].OriginX;
        float span = Sections[segment + 1].OriginX - Sections[segment].OriginX;
        // A zero or negative span, meaning coincident or reversed x, returns false and avoids
        // dividing by zero.
        if (span > 0f)
        {
            ConduitLink link = this.Conduits[this.Indices[position + 1]];
            if ((link != null) && !link.IsLabelHidden())
            {
                rise = Sections[segment + 1].MinA - Sections[segment].MinB;
                if (link.IsOpenChannel())
                {
                    rise = Sections[segment + 1].Width - Sections[segment].Width;
                }
                offset = (rise * dx) / span;
                if (!link.IsOpenChannel())
                {
                    top = Sections[segment].MinB + offset;
                }
                else
                {
                    top = Sections[segment].Width + offset;
                }
                float bottom;
                if ((((link.Depth > 0f) && !link.IsOpenChannel()) && !link.IsVirtual()))
                {
                    bottom = top + (link.Depth * this.OverbankScale);
                }
                else
                {
                    rise = Sections[segment + 1].TargetY - Sections[segment].OriginY;
                    offset = (rise * dx) / span;
                    bottom = Sections[segment].OriginY + offset;
                }
                if ((y >= top) && (y <= bottom))
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Reattaches map shapes to each visible conduit in Conduits, then to each link in every
    /// visible node's Links list. Each lookup uses MainForm.FindShape by Priority and caption,
    /// falling back to the project link's own shape; objects with no shape found are left
    /// untouched. Afterwards the chart and the host view are redrawn. Nothing happens when Conduits
    /// or the project is missing.
    /// </summary>
    internal void RefreshLinkShapes()
    {
        int index;
        int linkIndex;
        string name;
        TatukGIS.NDK.TGIS_Shape shape;
        ConduitLink conduit;
        PCSWMM.TLink link;
        PCSWMM.TBaseProject project = this.MainForm.GetProject();
        if ((this.Conduits != null) && (project != null))
        {
            for (index = 0; index < this.Conduits.Count; index++)
            {
                conduit = this.Conduits[index];
                if (!conduit.IsLabelHidden())
                {
                    name = conduit.Caption;
                    shape = this.MainForm.FindShape(conduit.Priority, name);
                    if (shape == null)
                    {
                        link = project.FindLink(name);
                        if (link != null)
                        {
                            shape = link.GetLinkShape();
                        }
                        if (shape == null)
                        {
                            continue;
                        }
                    }
                    conduit.SetShape(shape);
                }
            }
            for (index = 0; index < this.Nodes.Count; index++)
            {
                if (!this.Nodes[index].IsLabelHidden())
                {
                    for (linkIndex = 0; linkIndex < this.Nodes[index].Links.Count; linkIndex++)
                    {
                        name = this.Nodes[index].Links[linkIndex].Caption;
                        shape = this.MainForm.FindShape(this.Nodes[index].Links[linkIndex].Priority, this.Nodes[index].Links[linkIndex].Caption);
                        if (shape == null)
                        {
                            link = project.FindLink(name);
                            if (link != null)
                            {
                                shape = link.GetLinkShape();
                            }
                            if (shape == null)
                            {
                                continue;
                            }
                        }
                        conduit = this.Nodes[index].Links[linkIndex];
                        conduit.SetShape(shape);
                    }
                }
            }
            DrawChart(null);
            this.Host.RefreshView();
        }
    }

    /// <summary>
    /// Does the same refresh for nodes, looking in MainForm.ShapeCache first and then through the
    /// project node. Tooltips are rebuilt only when NodeLabelField is set and is not "NONE"
    /// (case-insensitive, trimmed). LoadState then receives the shape that was found.
    /// </summary>
    internal void RefreshNodeShapes()
    {
        int index;
        int shapeLayerIndex;
        string name;
        TatukGIS.NDK.TGIS_Shape shape;
        NodeElevationData nodeData;
        bool hasLabelField;
        PCSWMM.TBaseNode node;
        PCSWMM.TBaseProject project = this.MainForm.GetProject();
        if ((this.Nodes != null) && (project != null))
        {
            hasLabelField = false;
            if (!string.IsNullOrEmpty(this.GetProfile().NodeLabelField) && !AppHelpers.EqualsIgnoreCaseTrimmed(this.GetProfile().NodeLabelField, "NONE"))
            {
                hasLabelField = true;
            }
            for (index = 0; index < this.Nodes.Count; index++)
            {
                nodeData = this.Nodes[index];
                if (!nodeData.IsLabelHidden())
                {
                    name = this.Nodes[index].Caption;
                    shapeLayerIndex = this.Nodes[index].Priority;
                    shape =  MainForm.ShapeCache.FindShape(shapeLayerIndex, name);
                    if (shape == null)
                    {
                        node = project.FindNode(name);
                        if (node != null)
                        {
                            shape =  MainForm.FindShape(node.GetShapeLayerType(), name);
                        }
                        if (shape == null)
                        {
                            continue;
                        }
                        // node cannot be null at this point, because a null node leaves shape null
                        // and reaches continue above. When the fallback succeeds, the node's
                        // Priority and FontName are replaced with the shape's layer type and layer
                        // name, which HasNonExpressionField later uses.
                        shapeLayerIndex = node.GetShapeLayerType();
                        nodeData.Priority = shapeLayerIndex;
                        nodeData.FontName = shape.Layer.Name;
                    }
                    if (hasLabelField)
                    {
                        nodeData.Tooltip = nodeData.BuildLabelText(shape, this.GetProfile().NodeLabelField);
                    }
                    nodeData.LoadState(shape);
                }
            }
            DrawChart(null);
            this.Host.RefreshView();
        }
    }

    /// <summary>
    /// Returns the captions of the nodes at the first and last Indices entries joined by a comma.
    /// Returns an empty string when Indices has fewer than two entries, when either index is
    /// outside Nodes, or when either node is hidden.
    /// </summary>
    internal string GetEndNodeNames()
    {
        string names = string.Empty;
        if (this.Indices.Count > 1 && this.Nodes != null)
        {
            int index = this.Indices[0];
            int index2 = this.Indices[this.Indices.Count - 1];
            if (index >= 0 && index < this.Nodes.Count && index2 >= 0 && index2 < this.Nodes.Count && !this.Nodes[index].IsLabelHidden() && !this.Nodes[index2].IsLabelHidden())
            {
                names = this.Nodes[index].Caption + "," + this.Nodes[index2].Caption;
            }
        }
        return names;
    }

    /// <summary>
    /// Reverses Indices in place so the profile runs the other way, then relocates the selected
    /// range. The old start node is found again and becomes endIndex, and the old end node becomes
    /// startIndex, so the range covers the same nodes with its ends swapped. Only even positions
    /// are scanned, which lines up with node entries as long as the list starts and ends with a
    /// node; if a node index appears twice, the later position wins.
    /// </summary>
    internal void ReverseLinkOrder()
    {
        if (this.MainForm.ScenarioManager != null && this.Indices.Count != 0)
        {
            int startNode = this.Indices[this.startIndex];
            int endNode = this.Indices[this.endIndex];
            // The list is copied first because Indices is cleared and refilled as the same list
            // object.
            int[] reversed = this.Indices.ToArray();
            this.Indices.Clear();
            for (int i = reversed.Length - 1; i >= 0; i--)
            {
                this.Indices.Add(reversed[i]);
            }
            for (int j = 0; j < this.Indices.Count; j += 2)
            {
                if (this.Indices[j] == startNode)
                {
                    this.endIndex = j;
                }
                if (this.Indices[j] == endNode)
                {
                    this.startIndex = j;
                }
            }
            // Legend placement and every renderer overlay are refreshed to match the new order.
            this.LegendPlacer.Refresh();
            if (this.Renderer != null && this.Renderer.GetOverlays() != null)
            {
                for (int k = 0; k < this.Renderer.GetOverlays().Count; k++)
                {
                    this.Renderer.GetOverlays()[k].Refresh();
                }
            }
        }
    }

    /// <summary>
    /// When external links exist, each conduit with Priority 5 has its shape re-read by ShapeId
    /// from the layer named AppConstants.ObjectTypeNames[5], made editable, and passed back to
    /// ApplyShape. Any failure is swallowed without notice.
    /// </summary>
    internal void CommitEditedShapes()
    {
        try
        {
            if (this.MainForm.HasExternalLinks())
            {
                var layer = (TatukGIS.NDK.TGIS_LayerVector)MainForm.MapViewer.Get(AppConstants.ObjectTypeNames[5]);
                foreach (ConduitLink current in Conduits)
                {
                    if (current.Priority == 5)
                    {
                        var shape = layer.GetShape(current.ShapeId);
                        shape = shape.MakeEditable();
                        current.ApplyShape(shape, null, true);
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Passes the region to LegendPlacer as its normalized bounds; nothing else is updated here.
    /// </summary>
    internal void InvalidateRegion(RectangleF region)
    {
        LegendPlacer.SetNormalizedBounds(region);
    }

    /// <summary>
    /// Reports whether the point hits the legend or the current SeriesLayout overlay. IsBusy
    /// records a legend hit and steers the following BeginDrag, DragTo and EndDrag calls, so this
    /// method must run first.
    /// </summary>
    internal bool HitTest(Point point)
    {
        IsBusy = false;
        if (LegendPlacer.HitTest(point))
        {
            IsBusy = true;
            return true;
        }
        if (SeriesLayout != null && SeriesLayout.HitTest(point))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A legend hit starts the drag on LegendPlacer; otherwise the drag goes to SeriesLayout, which
    /// UpdateHoverCursor sets during hover. With neither available, nothing happens.
    /// </summary>
    public void BeginDrag(Point point)
    {
        if (IsBusy)
        {
            LegendPlacer.BeginDrag(point);
            return;
        }
        if (SeriesLayout != null)
        {
            SeriesLayout.BeginDrag(point);
        }
    }

    /// <summary>
    /// Moves the drag on the target chosen by IsBusy, by calling ResizeByDrag.
    /// </summary>
    public void DragTo(Point point)
    {
        if (IsBusy)
        {
            LegendPlacer.ResizeByDrag(point);
            return;
        }
        if (SeriesLayout != null)
        {
            SeriesLayout.ResizeByDrag(point);
        }
    }

    /// <summary>
    /// Ends the drag on the same target; IsBusy stays as it is until the next HitTest.
    /// </summary>
    public void EndDrag(Point point)
    {
        if (IsBusy)
        {
            LegendPlacer.EndDrag(point);
            return;
        }
        if (SeriesLayout != null)
        {
            SeriesLayout.EndDrag(point);
        }
    }

    /// <summary>
    /// Delegates to the renderer's label lookup without changing any hover state.
    /// </summary>
    internal bool TryGetObjectAt(Point point, out LabelOverlay overlay)
    {
        return Renderer.TryGetLabelAt(point, out overlay);
    }

    /// <summary>
    /// Chooses the hover cursor, defaulting to Arrow, and updates HoverName and HoverIsLink.
    /// Targets are checked in order: legend, then label overlays, then the geometric test in
    /// SelectObjectAt. Returns true only when some IsDebugMode highlight flag changed.
    /// </summary>
    internal bool UpdateHoverCursor(Point point, Cursor currentCursor, out Cursor cursor)
    {
        bool result = false;
        cursor = Cursors.Arrow;
        if (LegendPlacer.HitTest(point))
        {
            cursor = LegendPlacer.GetCursorFor(point, currentCursor);
            if (!LegendPlacer.IsDebugMode)
            {
                LegendPlacer.IsDebugMode = true;
                result = true;
            }
        }
        else
        {
            // Leaving the legend clears its highlight before the overlays are checked.
            if (LegendPlacer.IsDebugMode)
            {
                LegendPlacer.IsDebugMode = false;
                result = true;
            }
            LabelOverlay overlay;
            if (Renderer.TryGetLabelAt(point, out overlay))
            {
                cursor = overlay.GetCursorFor(point, currentCursor);
                if (!overlay.IsDebugMode)
                {
                    overlay.IsDebugMode = true;
                    result = true;
                }
                // The hovered overlay becomes SeriesLayout, which is the drag target whenever the
                // legend is not hit.
                SeriesLayout = overlay;
                // The overlay's source type decides whether a node name or a link name is
                // reported; any other source leaves the hover name unchanged.
                NodeElevationData node = overlay.GetSource() as NodeElevationData;
                if (node != null)
                {
                    Host.HoverName = node.Caption;
                    Host.HoverIsLink = false;
                }
                else
                {
                    ConduitLink link = overlay.GetSource() as ConduitLink;
                    if (link != null)
                    {
                        Host.HoverName = link.Caption;
                        Host.HoverIsLink = true;
                    }
                }
            }
            else
            {
                // Away from every overlay, the previous one is un-highlighted and released. The
                // outcome of SelectObjectAt does not affect the return value.
                if (SeriesLayout != null && SeriesLayout.IsDebugMode)
                {
                    SeriesLayout.IsDebugMode = false;
                    SeriesLayout = null;
                    result = true;
                }
                this.SelectObjectAt(point);
            }
        }
        return result;
    }

    /// <summary>
    /// Performs a geometric hover test in a fixed order. It checks conduit labels in the band from
    /// bounds.Top to ConduitLegendBottom, node labels from PlotBottom to bounds.Bottom, then node
    /// boxes, then link bands. The first match sets HoverName; with no match the previous name
    /// stays, and exceptions are only written to the console.
    /// </summary>
    private void SelectObjectAt(PointF point)
    {
        try
        {
            int i;
            if (point.Y > bounds.Top && point.Y < ConduitLegendBottom)
            {
                // Each section's LinkIndex selects the conduit in Conduits; PointCount sections
                // have PointCount-1 links between them.
                for (i = 0; i < PointCount - 1; i++)
                {
                    ConduitLink conduit = Conduits[Sections[i].LinkIndex];
                    if (!conduit.IsLabelHidden())
                    {
                        if (conduit.ContainsPoint(point))
                        {
                            Host.HoverName = conduit.Caption;
                            Host.HoverIsLink = true;
                            return;
                        }
                    }
                }
            }
            else if (point.Y > PlotBottom && point.Y < bounds.Bottom)
            {
                for (i = 0; i < PointCount; i++)
                {
                    NodeElevationData node = Nodes[Sections[i].ItemIndex];
                    if (!node.IsLabelHidden())
                    {
                        if (node.ContainsPoint(point))
                        {
                            Host.HoverName = node.Caption;
                            Host.HoverIsLink = false;
                            return;
                        }
                    }
                }
            }
            // A node box is hit within 5 px either side of OriginX. The search runs from the last
            // section backwards, so the rightmost one wins where ranges overlap; if none matches,
            // i ends at -1.
            for (i = PointCount - 1; i >= 0; i--)
            {
                if (Sections[i].OriginX - 3f - 2f <= point.X && Sections[i].OriginX + 3f + 2f >= point.X)
                {
                    break;
                }
            }
            // The accepted y range is the node box that DrawHotNode draws, from Width to MaxValue.
            if (i >= 0 && point.Y >= Sections[i].Width && point.Y <= Sections[i].MaxValue)
            {
                if (!Nodes[Sections[i].ItemIndex].IsLabelHidden())
                {
                    Host.HoverName = Nodes[Sections[i].ItemIndex].Caption;
                    Host.HoverIsLink = false;
                    return;
                }
            }
            // Finds the span lying strictly between two section x values. An x exactly on a
            // section, or outside every span, leaves i at PointCount-1, and the link test is then
            // skipped.
            for (i = 0; i < PointCount - 1; i++)
            {
                if (Sections[i].OriginX < point.X && Sections[i + 1].OriginX > point.X)
                {
                    break;
                }
            }
            if (i < PointCount - 1 && IsPointInLinkSpan(i, point.X, point.Y))
            {
                ConduitLink link = GetLinkOfSegment(i);
                if (link != null && !link.IsLabelHidden())
                {
                    this.Host.HoverName = link.Caption;
                    this.Host.HoverIsLink = true;
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex);
        }
    }

    /// <summary>
    /// Fills each profiled node's Volumes array with v²/2g computed from the velocities of the link
    /// that follows it in Indices, for steps 1 to TimeStepCount-1. The largest value is kept in
    /// Volumes[0]. EPANET projects are skipped, as are cases with no nodes or no conduits, and any
    /// exception ends the pass silently.
    /// </summary>
    internal void ComputeVelocityHeads()
    {
        if (MainForm.IsEpanetProject())
        {
            return;
        }
        if (Nodes.Count > 0 && Conduits.Count > 0)
        {
            try
            {
                int index;
                int nodeIndex;
                int step;
                int linkIndex;
                float gravity;
                // g is 32.177 ft/s² for unit system 0 and 9.807 m/s² otherwise. For example, a
                // velocity of 3 m/s gives 9 / 2 / 9.807 ≈ 0.459 m.
                if (MainForm.GetProject().UnitSystem == 0)
                {
                    gravity = 32.177f;
                }
                else
                {
                    gravity = 9.807f;
                }
                // Even positions hold node entries. The last node has no following link, so the
                // check index < Indices.Count - 1 skips it.
                for (index = 0; index < Indices.Count; index += 2)
                {
                    nodeIndex = Indices[index];
                    NodeElevationData node = Nodes[nodeIndex];
                    if (node.WaterLevels != null && node.Volumes != null && !node.IsLabelHidden() && index < Indices.Count - 1)
                    {
                        // Slot 0 is reset to 0 and then holds the running maximum; since v²/2g is
                        // never negative, starting at 0 loses nothing.
                        node.Volumes[0] = 0f;
                        linkIndex = Indices[index + 1];
                        ConduitLink link = Conduits[linkIndex];
                        if (link.Velocities != null && !link.IsLabelHidden())
                        {
                            for (step = 1; step < Host.TimeStepCount; step++)
                            {
                                node.Volumes[step] = link.Velocities[step] * link.Velocities[step] / 2f / gravity;
                                if (node.Volumes[step] > node.Volumes[0])
                                {
                                    node.Volumes[0] = node.Volumes[step];
                                }
                            }
                        }
                    }
                }
                return;
            }
            catch
            {
                return;
            }
        }
    }

    /// <summary>
    /// Returns true when (x, y) falls on the 6×6 handle at the hot node's Width edge, meaning
    /// within 3 px of OriginX and of Width. Returns false when there are no sections, HotIndex is
    /// out of range, or IsGridVisible is off. For example, OriginX 100 and Width 50 accept x 97–103
    /// and y 47–53.
    /// </summary>
    internal bool IsOnHotNodeX(int x, int y)
    {
        if (Sections == null)
        {
            return false;
        }
        if (HotIndex < 0 || HotIndex >= Sections.Length)
        {
            return false;
        }
        if (IsGridVisible)
        {
            if (x >= Sections[HotIndex].OriginX - 3f)
            {
                if (x > Sections[HotIndex].OriginX + 3f)
                {
                    return false;
                }
                if (y >= Sections[HotIndex].Width - 3f)
                {
                    if (y > Sections[HotIndex].Width + 3f)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Counterpart for the handle at the MaxValue edge, gated by IsAxisLabelled. Both flags are
    /// refreshed only by DrawHotNode while edit handles are shown, so they can lag behind the
    /// current mode.
    /// </summary>
    internal bool IsOnHotNodeY(int x, int y)
    {
        if (Sections == null)
        {
            return false;
        }
        if (HotIndex < 0 || HotIndex >= Sections.Length)
        {
            return false;
        }
        if (IsAxisLabelled)
        {
            if (x >= Sections[HotIndex].OriginX - 3f)
            {
                if (x > Sections[HotIndex].OriginX + 3f)
                {
                    return false;
                }
                if (y >= Sections[HotIndex].MaxValue - 3f)
                {
                    if (y > Sections[HotIndex].MaxValue + 3f)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        return false;
    }

}
