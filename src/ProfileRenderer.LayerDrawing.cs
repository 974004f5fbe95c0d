/*
 * Draws a longitudinal profile into a TatukGIS vector layer: ground fill, rulers, text rows,
 * water, nodes, links, exported labels and overlays for one animation time. DrawProfile is the
 * entry point; it checks that the profile is ready, resolves the time index and then calls the
 * drawing steps in a fixed order. In preview mode (HasPreviewSegments) it skips rulers, text,
 * overbanks, nodes, maxima, EGL/HGL, observed heads and hot items, and adds a zoom box instead.
 * Every loop walks PointCount entries of Sections; nodes and conduits are reached through each
 * section's ItemIndex and LinkIndex, with one conduit between each pair of neighbouring sections.
 * Failures in ground, rulers, text or label export are caught locally and shown as a text label,
 * so the later steps still run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class ProfileRenderer
{
    /// <summary>
    /// Renders the whole profile for the current animation time. It returns without drawing when
    /// layer or Sections is null, when the host is hidden during playback, or when the time lookup
    /// fails. When the custom-range conditions hold, it finally recurses into LinkedProfile on the
    /// same layer.
    /// </summary>
    public void DrawProfile(TGIS_LayerVector layer)
    {
        try
        {
            if ((layer != null) && (Sections != null))
            {
                if (!Host.Visible && Host.IsPlaying)
                {
                    return;
                }
                // The loops below index Sections up to PointCount - 1, so a count that differs
                // from the array length stops the whole drawing.
                if (PointCount != Sections.Length)
                {
                    return;
                }
                // time starts as the animation position, and TryGetSeriesValue receives it by ref.
                // When timestamps exist and that lookup fails, playback is switched off and
                // nothing is drawn.
                int time = Host.AnimateControl.GetPosition();
                if ((Host.Results.Timestamps != null) && (!Host.TryGetSeriesValue(MainForm.Project.ResultsFileName, ref time)))
                {
                    if (Host.IsPlaying)
                    {
                        Host.IsPlaying = false;
                    }
                    return;
                }
                // In no-time mode, every series is read at index 0 whatever the animation position
                // is.
                if (Host.IsNoTimeMode())
                {
                    time = 0;
                }
                DrawGround(layer);
                if (!HasPreviewSegments)
                {
                    DrawRulers(layer);
                }
                if (Enabled && !HasPreviewSegments)
                {
                    if (LegendOnSide)
                    {
                        DrawVerticalText(layer, time);
                    }
                    else
                    {
                        DrawHorizontalText(layer, time);
                    }
                }
                // Preview mode draws the water with DrawWaterProfile; the normal view uses
                // DrawWater.
                if (HasPreviewSegments)
                {
                    DrawWaterProfile(layer, time);
                }
                else
                {
                    DrawWater(layer, time);
                }
                if (!HasPreviewSegments)
                {
                    DrawOverbanks(layer);
                }
                DrawFilledCircular(layer);
                if (!HasPreviewSegments)
                {
                    DrawNodes(layer, time);
                }
                DrawCrossLinks(layer);
                if (!HasPreviewSegments)
                {
                    DrawMaxElevations(layer, time);
                }
                // Own try block, so a failing label export is reported and the EGL, HGL,
                // observed-head and hot-item steps after it still run. The delegates let the
                // renderer write its polygons and labels into this same layer.
                try
                {
                    Renderer.ExportLabelShapes(layer, new Action<TGIS_LayerVector, List<TGIS_Point>, Color, Color, int, string>(DrawPolygon), new Action<TGIS_LayerVector, TGIS_Point, string, int, int>(this.AddLabel));
                }
                catch (Exception ex)
                {
                    DrawErrorMessage(layer, ex.Message, "Draw labels to GIS");
                }
                if (!HasPreviewSegments)
                {
                    DrawEgl(layer, time);
                }
                if (!HasPreviewSegments)
                {
                    DrawScenarioHgl(layer, time);
                }
                if (!HasPreviewSegments)
                {
                    DrawObservedHead(layer, time);
                }
                if (HasPreviewSegments)
                {
                    DrawZoomBox(layer);
                }
                // Hot items are marked only on profiles other than the host's current one. A node
                // id takes precedence over an element id.
                if ((this != Host.GetCurrentProfile()) && !HasPreviewSegments)
                {
                    if (!string.IsNullOrEmpty(Host.LastNodeId))
                    {
                        DrawHotNode(layer, Host.LastNodeId);
                    }
                    else if (!string.IsNullOrEmpty(Host.LastElementId))
                    {
                        DrawHotLink(layer, Host.LastElementId);
                    }
                }
                if (!HasPreviewSegments && (HasCustomRange() && Host.IsPanelOptionOn() && FitsParentView()))
                {
                    LinkedProfile.DrawProfile(layer);
                }
            }
        }
        catch (Exception ex2)
        {
            // Anything not caught by a step's own handler lands here and ends the drawing for this
            // call.
            DrawErrorMessage(layer, ex2.Message, "RefreshProfile");
        }
    }
   
    /// <summary>
    /// Writes conduit and node captions rotated 270 degrees. The conduit row sits at ConduitTextTop
    /// and the node row sits below the plot. Conduit captions are placed at each section's
    /// MaxOffset and node captions at its OriginX.
    /// </summary>
    private void DrawVerticalText(TGIS_LayerVector layer, int timeIndex)
    {
        if (!Enabled)
        {
            return;
        }
        var list = new List<TGIS_Point>();
        try
        {
            // Slot 0 of ConduitRowsVisible switches the whole conduit row on or off. Slot 1 adds
            // flow values and picks the longer header text.
            if (GetProfile().ConduitRowsVisible[0])
            {
                float headerX = PlotBounds.X + Host.PanelMargin;
                float conduitRowY = ConduitTextTop;
                string header = GetProfile().ConduitRowsVisible[1] ? string.Format(Localizer2.GetLocalizedString("5970"), "," + Host.FileNameText) : Localizer2.GetLocalizedString("5944");
                AddColoredLabel(layer, new TGIS_Point((double)headerX, (double)conduitRowY), header, NUIManager.Palette.WindowText, 270);
                // The row is moved up 3 units and each label is then placed 2 below it, so a
                // header at Y = 100 gives conduit labels at Y = 99.
                conduitRowY -= 3f;
                float lastOffset = headerX;
                // lastOffset only moves forward. A section whose MaxOffset lies left of the last
                // labelled one is skipped, so labels never step backward over each other.
                for (int i = 0; i < PointCount - 1; i++)
                {
                    // The loop stops at PointCount - 1 because each conduit joins section i to
                    // section i + 1.
                    ConduitLink conduit = Conduits[Sections[i].LinkIndex];
                    if (!(Sections[i].MaxOffset < lastOffset) && !conduit.IsLabelHidden())
                    {
                        lastOffset = Sections[i].MaxOffset;
                        string flowSuffix;
                        if (GetProfile().ConduitRowsVisible[1] && conduit.Flows != null)
                        {
                            // The flow is rounded to three decimals, so a value of 12.34567 gives
                            // the suffix " (12.346)".
                            flowSuffix = " (" + Math.Round(conduit.Flows[timeIndex], 3) + ")";
                        }
                        else
                        {
                            flowSuffix = string.Empty;
                        }
                        string label;
                        // The prefix is the conduit's own caption text when its Priority passes
                        // IsLayerTypeExtended. Otherwise the first primary label is used.
                        if (MainForm.IsLayerTypeExtended(conduit.Priority))
                        {
                            label = conduit.GetCaption() + " ";
                        }
                        else
                        {
                            label = GetPrimaryLabels()[0];
                        }
                        // The prefix survives only while IsLayoutDirty is true; otherwise the
                        // label is just the caption plus the flow suffix.
                        if (!IsLayoutDirty)
                        {
                            label = string.Empty;
                        }
                        label = label + conduit.Caption + flowSuffix;
                        AddColoredLabel(layer, new TGIS_Point((double)Sections[i].MaxOffset, (double)(conduitRowY + 2f)), label, NUIManager.Palette.WindowText, 270);
                    }
                }
            }
            float nodeRowY;
            // With the ruler on, the node row moves down one extra gridLeft step.
            if (GetProfile().RulerOn)
            {
                nodeRowY = PlotBottom + Host.PanelMargin + Host.gridLeft;
            }
            else
            {
                nodeRowY = PlotBottom + Host.PanelMargin;
            }
            if (GetProfile().NodeRowsVisible[0])
            {
                float nodeHeaderX = PlotBounds.X + Host.PanelMargin;
                string header = GetProfile().NodeRowsVisible[1] ? string.Format(Localizer2.GetLocalizedString("5971"), "," + Host.DescriptionText) : Localizer2.GetLocalizedString("5942");
                AddColoredLabel(layer, new TGIS_Point((double)nodeHeaderX, (double)nodeRowY), header, NUIManager.Palette.WindowText, 270);
                string levelSuffix = string.Empty;
                nodeRowY -= 3f;
                float lastOriginX = nodeHeaderX;
                for (int j = 0; j < PointCount; j++)
                {
                    NodeElevationData node = Nodes[Sections[j].ItemIndex];
                    // This uses the same forward-only rule as the conduit loop, applied to
                    // OriginX.
                    if (!(Sections[j].OriginX < lastOriginX) && !node.IsLabelHidden())
                    {
                        lastOriginX = Sections[j].OriginX;
                        Color word = NUIManager.Palette.WindowText;
                        // levelSuffix is reset when a node has no levels, so no earlier node's
                        // value carries over. A level at or above the section's Slope turns the
                        // label red; for example, 5.2 against a Slope of 5.0 is red.
                        if (GetProfile().NodeRowsVisible[1] && node.WaterLevels != null)
                        {
                            levelSuffix = " (" + Math.Round(node.WaterLevels[timeIndex], 3) + ") ";
                            if (node.WaterLevels[timeIndex] >= Sections[j].Slope)
                            {
                                word = Color.Red;
                            }
                        }
                        else
                        {
                            levelSuffix = string.Empty;
                        }
                        string label;
                        if (MainForm.IsLayerTypeEnabled(node.Priority))
                        {
                            label = node.GetStateName() + " ";
                        }
                        else
                        {
                            label = GetSecondaryLabels()[0];
                        }
                        if (!IsLayoutDirty)
                        {
                            label = string.Empty;
                        }
                        label = label + node.Caption + levelSuffix;
                        // The gray leader runs from the section's MaxValue down to 2 units above
                        // the shifted row, which leaves a 4-unit gap above the label at row + 2.
                        if (GetProfile().LabelLines)
                        {
                            list.Clear();
                            list.Add(new TGIS_Point((double)Sections[j].OriginX, (double)Sections[j].MaxValue));
                            list.Add(new TGIS_Point((double)Sections[j].OriginX, (double)(nodeRowY - 2f)));
                            DrawPolyline(layer, list, Color.Gray, 1, TGIS_PenStyle.Solid, null);
                        }
                        AddColoredLabel(layer, new TGIS_Point((double)Sections[j].OriginX, (double)(nodeRowY + 2f)), label, word, 270);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DrawErrorMessage(layer, ex.Message, "Draw Text vertically");
        }
    }
    /// <summary>
    /// Lays out unrotated, multi-row text blocks for conduits and nodes. Conduit text and leaders
    /// come first, then node leaders and node blocks starting at LevelScale. HorizontalTextBottom
    /// is set to the lowest node row reached, for later layout.
    /// </summary>
    private void DrawHorizontalText(TGIS_LayerVector layer, int timeIndex)
    {
        int section;
        int part;
        string label;
        NodeElevationData node;
        Color[] partColors = null;
        try
        {
            // The conduit legend is drawn only when the first primary label is empty and some
            // conduit row is visible. The node legend at the end follows the same rule.
            if (string.IsNullOrEmpty(GetPrimaryLabels()[0]) && HasVisibleConduitRows())
            {
                DrawConduitLegend(layer);
            }
            DrawConduitLeaderLines(layer);
            DrawConduitRowText(layer, timeIndex);
            // The timestamp row is added only at index 0 in no-time mode.
            bool showTimestamp = timeIndex == 0 && Host.IsNoTimeMode();
            DrawHorizontalLeaderLines(layer);
            float lowestRowY = 0f;
            for (section = 0; section < PointCount; section++)
            {
                node = Nodes[Sections[section].ItemIndex];
                if (node.Parts != null && !node.IsLabelHidden())
                {
                    // partColors is allocated once, sized from the first qualifying node's Parts,
                    // and shared by all later nodes. Only the MarkerCount and LinkCount slots are
                    // rewritten per node; the other slots stay WindowText.
                    if (partColors == null)
                    {
                        partColors = new Color[node.Parts.Length];
                        for (part = 0; part < partColors.Length; part++)
                        {
                            partColors[part] = NUIManager.Palette.WindowText;
                        }
                    }
                    // MarkerCount and LinkCount are slot indices into node.Parts, and a negative
                    // value means that slot is unused. Without water levels, both slots are
                    // cleared so that no earlier text shows.
                    if (node.WaterLevels == null)
                    {
                        if (MarkerCount >= 0)
                        {
                            node.Parts[MarkerCount] = null;
                        }
                        if (LinkCount >= 0)
                        {
                            node.Parts[LinkCount] = null;
                        }
                    }
                    else
                    {
                        if (MarkerCount >= 0)
                        {
                            // The slot holds the current level text. It turns red when the level
                            // is at or above the section's Slope.
                            node.Parts[MarkerCount] = GetSecondaryLabels()[1] + node.WaterLevels[timeIndex] + Host.DescriptionText;
                            if (node.WaterLevels[timeIndex] >= Sections[section].Slope)
                            {
                                partColors[MarkerCount] = Color.Red;
                            }
                            else
                            {
                                partColors[MarkerCount] = NUIManager.Palette.WindowText;
                            }
                        }
                        if (LinkCount >= 0)
                        {
                            // node.ResultCount holds the index of the highest level drawn so far.
                            // With levels [1.2, 3.4, 2.0] and drawing at times 0, 1 and 2, it
                            // moves to 1 at time 1 and stays there at time 2, so the slot keeps
                            // showing 3.4.
                            if (node.WaterLevels[timeIndex] > node.WaterLevels[node.ResultCount])
                            {
                                node.ResultCount = timeIndex;
                            }
                            label = GetSecondaryLabels()[2] + node.WaterLevels[node.ResultCount] + Host.NameText;
                            node.Parts[LinkCount] = label;
                            if (node.WaterLevels[node.ResultCount] >= Sections[section].Slope)
                            {
                                partColors[LinkCount] = Color.Red;
                            }
                            else
                            {
                                partColors[LinkCount] = NUIManager.Palette.WindowText;
                            }
                        }
                    }
                    // These three helpers refresh the other columns of node.Parts for this time
                    // before the rows are written out.
                    UpdateNodeFirstColumn(node, timeIndex);
                    UpdateNodeSecondColumn(node, timeIndex);
                    UpdateNodeThirdColumn(node, timeIndex);
                    RectangleF labelBounds = node.Bounds;
                    if (!showTimestamp)
                    {
                        labelBounds.Height -= Host.gridLeft;
                    }
                    float x = labelBounds.X + 2f * Host.axisOffset;
                    float rowY = LevelScale;
                    // Empty parts are skipped but still advance the row, so the rows line up
                    // across nodes. With LevelScale 200, gridLeft 12 and three parts, labels go at
                    // 200, 212 and 224, and rowY ends at 236.
                    for (part = 0; part < node.Parts.Length; part++)
                    {
                        if (!string.IsNullOrEmpty(node.Parts[part]))
                        {
                            AddColoredLabel(layer, new TGIS_Point((double)x, (double)rowY), node.Parts[part], partColors[part], 0);
                        }
                        rowY += Host.gridLeft;
                    }
                    if (showTimestamp)
                    {
                        label = node.ResultTimestamp.ToString("MM/dd/yyyy hh:mmtt");
                        AddColoredLabel(layer, new TGIS_Point((double)x, (double)rowY), label, NUIManager.Palette.WindowText, 0);
                    }
                    // lowestRowY ends as the lowest row reached by any node. 7 units are then added as a
                    // gap below it.
                    if (rowY > lowestRowY)
                    {
                        lowestRowY = rowY;
                    }
                }
            }
            // If no node qualifies, lowestRowY stays 0 and the bottom becomes 7. For rowY = 236,
            // it becomes 243.
            HorizontalTextBottom = lowestRowY + 7f;
            if (string.IsNullOrEmpty(GetSecondaryLabels()[0]) && HasVisibleNodeRows())
            {
                DrawNodeLegend(layer);
            }
        }
        catch (Exception ex)
        {
            DrawErrorMessage(layer, ex.Message, "Draw text horizontally");
        }
    }
    /// <summary>
    /// Draws a three-point gray leader for each labelled node when LabelLines is on. The leader
    /// starts 5 × axisOffset past the section's MaxValue and drops to bendY. It then runs to the
    /// label block at node.Bounds.X + 8 × axisOffset, 3 × axisOffset above LevelScale.
    /// </summary>
    private void DrawHorizontalLeaderLines(TGIS_LayerVector layer)
    {
        int section;
        float x;
        float bendY;
        float labelInset;
        float value;
        NodeElevationData node;
        var points = new List<TGIS_Point>();
        value = 5f * Host.axisOffset;
        labelInset = 8f * Host.axisOffset;
        bendY = PlotBottom + 3f * Host.axisOffset;
        // bendY moves down one gridLeft row when the ruler is drawn, which only happens outside
        // preview mode.
        if (!HasPreviewSegments && GetProfile().RulerOn)
        {
            bendY += Host.gridLeft;
        }
        for (section = 0; section < PointCount; section++)
        {
            node = Nodes[Sections[section].ItemIndex];
            if (node.Parts != null && !node.IsLabelHidden())
            {
                x = Sections[section].OriginX;
                if (GetProfile().LabelLines)
                {
                    points.Clear();
                    points.Add(new TGIS_Point((double)x, (double)(Sections[section].MaxValue + value)));
                    points.Add(new TGIS_Point((double)x, (double)bendY));
                    points.Add(new TGIS_Point((double)(node.Bounds.X + labelInset), (double)(LevelScale - 3f * Host.axisOffset)));
                    DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, null);
                }
            }
        }
    }
   
    /// <summary>
    /// For each labelled conduit, refreshes its first and flow columns for this time. It then
    /// writes conduit.Parts as rows from ConduitTextTop down, one gridLeft apart. Empty parts keep
    /// their row so the rows align.
    /// </summary>
    private void DrawConduitRowText(TGIS_LayerVector layer, int timeIndex)
    {
        for (int i = 0; i < PointCount - 1; i++)
        {
            ConduitLink conduit = Conduits[Sections[i].LinkIndex];
            if (conduit.Parts != null && !conduit.IsLabelHidden())
            {
                UpdateConduitFirstColumn(conduit, timeIndex);
                UpdateConduitFlowColumn(conduit, timeIndex);
                float x = conduit.Bounds.X + 2f * Host.axisOffset;
                float y = ConduitTextTop;
                for (int j = 0; j < conduit.Parts.Length; j++)
                {
                    if (!string.IsNullOrEmpty(conduit.Parts[j]))
                    {
                        AddColoredLabel(layer, new TGIS_Point((double)x, (double)y), conduit.Parts[j], NUIManager.Palette.WindowText, 0);
                    }
                    y += Host.gridLeft;
                }
            }
        }
    }
    
    /// <summary>
    /// The leader end Y is taken from the first section's conduit row count and applied to all
    /// conduits. With ConduitTextTop 40, three parts, gridLeft 12 and axisOffset 2, it is 40 + 36 +
    /// 6 = 82.
    /// </summary>
    private void DrawConduitLeaderLines(TGIS_LayerVector layer)
    {
        List<TGIS_Point> points = new List<TGIS_Point>();
        int rowCount;
        if (Conduits[Sections[0].LinkIndex].Parts != null)
        {
            rowCount = Conduits[Sections[0].LinkIndex].Parts.Length;
        }
        else
        {
            rowCount = 0;
        }
        float leaderEndY = ConduitTextTop + rowCount * Host.gridLeft + 3f * Host.axisOffset;
        float value = 8f * Host.axisOffset;
        float gap = 3f * Host.axisOffset;
        for (int i = 0; i < PointCount - 1; i++)
        {
            ConduitLink conduit = Conduits[Sections[i].LinkIndex];
            if (conduit.Parts != null && !conduit.IsLabelHidden())
            {
                float x = Sections[i].MaxOffset;
                float bendY;
                // The bend sits gap above PlotTop with the ruler on, otherwise gap above
                // ConduitLegendBottom. Each leader starts at the section's Spacing value.
                if (GetProfile().RulerOn)
                {
                    bendY = PlotTop - gap;
                }
                else
                {
                    bendY = ConduitLegendBottom - gap;
                }
                if (GetProfile().LabelLines)
                {
                    points.Clear();
                    points.Add(new TGIS_Point((double)x, (double)Sections[i].Spacing));
                    points.Add(new TGIS_Point((double)x, (double)bendY));
                    points.Add(new TGIS_Point((double)(conduit.Bounds.X + value), (double)leaderEndY));
                    DrawPolyline(layer, points, Color.Gray, -1, TGIS_PenStyle.Solid, null);
                }
            }
        }
    }
    
    /// <summary>
    /// Places the title one (gridTop - gridLeft) step above ConduitTextTop. Unit labels are added
    /// only on layout pass 2, starting gridTop below the title. Slot 0 is skipped because it is the
    /// whole-row switch. With ConduitTextTop 40, gridTop 20 and gridLeft 12, the title goes at 32
    /// and the first unit label at 52.
    /// </summary>
    private void DrawConduitLegend(TGIS_LayerVector layer)
    {
        string title = Localizer2.GetLocalizedString("281") + ":";
        float x = PlotBounds.X + Host.axisOffset * 3f;
        float y = ConduitTextTop - (Host.gridTop - Host.gridLeft);
        AddColoredLabel(layer, new TGIS_Point((double)x, (double)y), title, NUIManager.Palette.WindowText, 0);
        if (LayoutPass == 2)
        {
            y += Host.gridTop;

            for (int i = 1; i < GetProfile().ConduitRowsVisible.Length; i++)
            {
                if (GetProfile().ConduitRowsVisible[i])
                {
                    AddColoredLabel(layer, new TGIS_Point((double)x, (double)y), GetUnitLabelsColon()[i], NUIManager.Palette.WindowText, 0);
                    y += Host.gridLeft;
                }
            }
        }
    }
    
    /// <summary>
    /// Mirrors the conduit legend, measured from LevelScale, with NodeRowsVisible and the legend
    /// labels.
    /// </summary>
    private void DrawNodeLegend(TGIS_LayerVector layer)
    {
        float y = LevelScale - (Host.gridTop - Host.gridLeft);
        string title = Localizer2.GetLocalizedString("276") + ":";
        float x = PlotBounds.X + Host.axisOffset * 3f;
        AddColoredLabel(layer, new TGIS_Point((double)x, (double)y), title, NUIManager.Palette.WindowText, 0);
        if (LayoutPass == 2)
        {
            y += Host.gridTop;

            for (int i = 1; i < GetProfile().NodeRowsVisible.Length; i++)
            {
                if (GetProfile().NodeRowsVisible[i])
                {
                    AddColoredLabel(layer, new TGIS_Point((double)x, (double)y), GetLegendLabelsColon()[i], NUIManager.Palette.WindowText, 0);
                    y += Host.gridLeft;
                }
            }
        }
    }
    
    /// <summary>
    /// Fills the ground under the profile, except when IsEpanetEngine is true. The outline from
    /// BuildGroundOutline is always the start of the point list.
    /// </summary>
    private void DrawGround(TGIS_LayerVector layer)
    {
        try
        {
            if (MainForm.IsEpanetEngine())
            {
                return;
            }
            if (GetProfile().GroundFillOn)
            {
                var groundColor = Color.FromArgb(215, 198, 198);
                var points = new List<TGIS_Point>();
                points.Clear();
                bool hasHiddenNode;
                float minY;
                List<PointF> outline = BuildGroundOutline(out minY, out hasHiddenNode);
                for (int i = 0; i < outline.Count; i++)
                {
                    points.Add(new TGIS_Point((double)outline[i].X, (double)outline[i].Y));
                }
                // With a hidden node, the outline is closed straight down to PlotBottom at the
                // last and first sections and drawn as one polygon.
                if (hasHiddenNode)
                {
                    points.Add(new TGIS_Point((double)Sections[PointCount - 1].OriginX, (double)PlotBottom));
                    points.Add(new TGIS_Point((double)Sections[0].OriginX, (double)PlotBottom));
                }
                else
                {
                    
                    // Otherwise, for each section whose link fails IsLinkedValid, a MinA/MinB pair
                    // is appended while walking backwards. The polygon is drawn only when it has
                    // more than two points, since fewer points enclose no area.
                    for (int k = PointCount - 1; k > 0; k--)
                    {
                        if (!Sections[k].IsLinkedValid(Conduits))
                        {
                            points.Add(new TGIS_Point((double)Sections[k].OriginX, (double)Sections[k].MinA));
                            points.Add(new TGIS_Point((double)Sections[k - 1].OriginX, (double)Sections[k - 1].MinB));
                        }
                    }
                    if (points.Count > 2)
                        DrawPolygon(layer, points, groundColor, Color.Gray, -1, Localizer2.GetLocalizedString("5974"));
                    points.Clear();

                    // The second polygon runs forward along MinB/MinA pairs for the same sections,
                    // then back along their Width values, and uses the same check for more than
                    // two points.
                    for (int l = 0; l < PointCount - 1; l++)
                    {
                        if (!Sections[l].IsLinkedValid(Conduits))
                        {
                            points.Add(new TGIS_Point((double)Sections[l].OriginX, (double)Sections[l].MinB));
                            points.Add(new TGIS_Point((double)Sections[l + 1].OriginX, (double)Sections[l + 1].MinA));
                        }
                    }
                    for (int m = PointCount - 1; m >= 0; m--)
                    {
                        if (!Sections[m].IsLinkedValid(Conduits))
                        {
                            points.Add(new TGIS_Point((double)Sections[m].OriginX, (double)Sections[m].Width));
                        }
                    }
                }

                if(points.Count > 2)
                    DrawPolygon(layer, points, groundColor, Color.Gray, -1, Localizer2.GetLocalizedString("5973"));
            }
        }
        catch (Exception ex)
        {
            DrawErrorMessage(layer, ex.Message, "Draw Ground");
        }
    }
    
    /// <summary>
    /// Combines context and message into one label, such as "Draw Ground: &lt;message&gt;", at the
    /// fixed point (20, 20).
    /// </summary>
    private void DrawErrorMessage(TGIS_LayerVector layer, string message, string context)
    {
        var value = $"{context}: {message}";
        AddLabel(layer, new TGIS_Point(20, 20), value, 1, 0);
    }
    
    /// <summary>
    /// When RulerOn is set, draws dashed gridlines, their value labels and a solid frame around the
    /// plot.
    /// </summary>
    private void DrawRulers(TGIS_LayerVector layer)
    {
        int tick;
        var points = new List<TGIS_Point>();
        try
        {
            if (GetProfile().RulerOn)
            {
                var drawingColor = Color.Gray;

                // Vertical line number tick sits at x = MarginLeft + EndX × tick, truncated to
                // int, and is labelled ViewLeft × tick 12 units below the plot. With MarginLeft
                // 50, EndX 80 and ViewLeft 100, tick 2 sits at x = 210 with the label "200".
                for (tick = 0; tick < XTickCount; tick = tick + 1)
                {
                    points.Clear();
                    float val = ViewLeft * tick;
                    int x = (int)(MarginLeft + EndX * tick);
                    points.Add(new TGIS_Point((double)x, (double)PlotTop));
                    points.Add(new TGIS_Point((double)x, (double)PlotBottom));
                    DrawPolyline(layer, points, drawingColor, -1, TGIS_PenStyle.Dash, Localizer2.GetLocalizedString("5975"));
                    AddLabel(layer, new TGIS_Point((double)x, (double)(PlotBottom + 12f)), "" + val, 8, 0);
                }
                // Horizontal lines rise from PlotBottom every Padding units and are labelled
                // NodeGridOriginY + Depth × tick, 6 units right of PlotRight.
                for (tick = 0; tick < YTickCount; tick = tick + 1)
                {
                    points.Clear();
                    float level = NodeGridOriginY + Depth * tick;
                    int y = (int)(PlotBottom - Padding * tick);
                    points.Add(new TGIS_Point((double)MarginLeft, (double)y));
                    points.Add(new TGIS_Point((double)PlotRight, (double)y));
                    DrawPolyline(layer, points, drawingColor, -1, TGIS_PenStyle.Dash, Localizer2.GetLocalizedString("5976"));
                    AddLabel(layer, new TGIS_Point((double)(PlotRight + 6f), (double)y), "" + level, 8, 0);
                }
                points.Clear();
                // The frame repeats its first corner as the fifth point so that the polyline
                // closes.
                points.Add(new TGIS_Point((double)MarginLeft, (double)PlotBottom));
                points.Add(new TGIS_Point((double)PlotRight, (double)PlotBottom));
                points.Add(new TGIS_Point((double)PlotRight, (double)PlotTop));
                points.Add(new TGIS_Point((double)MarginLeft, (double)PlotTop));
                points.Add(new TGIS_Point((double)MarginLeft, (double)PlotBottom));
                DrawPolyline(layer, points, drawingColor, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5977"));
            }
        }
        catch (Exception ex)
        {
            DrawErrorMessage(layer, ex.Message, "draw rulers");
        }
    }
}
