/*
 * Handles mouse editing and selection in a profile view of conduits and nodes, and manages the
 * list of saved profiles. The drag handlers change a conduit's offsets or height, or a node's
 * invert or top elevation, clamp the result, write it to the map shape's fields through mainForm,
 * then re-lay out the profile, redraw and propagate the change. pnlProfile_MouseUp routes each
 * release to one of these paths: hit-testing in SelectItemAtPoint, ending a pan or an overview
 * drag, committing a selection to the map, or turning a dragged rectangle into a new
 * startIndex/endIndex range. These methods share state through LastElementId, LastNodeId,
 * CanDragInElevation/CanDragOutElevation, isDragging, MouseDownPoint, LastMouseX and MouseDownX.
 * The profile's Indices list alternates node and conduit entries, so a conduit at position index
 * has its end nodes at index-1 and index+1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Profile;
using PCSWMM.User_Controls;
using PCSWMM.Utility;
using TatukGIS.NDK;

public partial class ProfileView : UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{
    /// <summary>
    /// Moves both end offsets of a conduit by a drag amount measured from
    /// InOffsetBase/OutOffsetBase. The result is clamped at zero and then kept low enough that the
    /// conduit's crown stays inside each end node's depth. The index must have node entries at
    /// index-1 and index+1 in Indices.
    /// </summary>
    private void AdjustSectionOffset(ConduitLink link, float value, int index)
    {
        string str;
        string str2;
        TGIS_Shape shape;
        // With no map shape there is nothing to write, so the link is left unchanged.
        if (!link.TryGetShape(out shape))
        {
            return;
        }
        // True means offsets are stored as depths above the node invert; false means absolute
        // elevations, so the invert is subtracted below and added back before writing.
        bool flag = mainForm.UsesDepthOffsets();
        ClampDragOffset(link, ref value, index);
        // Old values are kept as strings rounded to 3 decimals, so a later change only counts if
        // it shows at that precision.
        str = string.Empty + Math.Round(link.InOffset, 3).ToString();
        str2 = string.Empty + Math.Round(link.OutOffset, 3).ToString();
        if (flag)
        {
            // In depth mode the drag value comes straight off the base offset, with no reference
            // to the invert.
            link.InOffset = InOffsetBase - value;
            link.OutOffset = OutOffsetBase - value;
        }
        else
        {
            // Example in elevation mode: InOffsetBase 102.5, InvertElevIn 100, value 0.5 gives an
            // InOffset of 2.0.
            link.InOffset = (float)Math.Round(InOffsetBase - InvertElevIn - value, 3);
            link.OutOffset = (float)Math.Round(OutOffsetBase - InvertElevOut - value, 3);
        }
        // A negative offset would put the conduit below the node invert, so both ends are floored
        // at zero.
        if (link.InOffset < 0f)
        {
            link.InOffset = 0f;
        }
        if (link.OutOffset < 0f)
        {
            link.OutOffset = 0f;
        }
        // Left-hand end node of this conduit in the current profile.
        NodeElevationData node = GetCurrentProfile().Nodes[GetCurrentProfile().Indices[index - 1]];
        // Elevation forms of the offsets. These are the values written when depth mode is off.
        double inValue = link.InOffset + InvertElevIn;
        double outValue = link.OutOffset + InvertElevOut;
        // If the conduit's FromNode is the left node, its in-end sits on the left. Otherwise the
        // conduit runs right to left, and its out-end is checked against the left node instead.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(link.FromNode, node.Caption))
        {
            // Crown limit: offset plus height may not exceed TopElevation minus InvertElevation.
            // Example: top 105, invert 100, height 2, offset 4 gives 6 > 5, so the offset becomes
            // 3. Nodes with Priority 2 or a hidden label set no limit.
            if (link.InOffset + link.Height > node.TopElevation - node.InvertElevation && node.Priority != 2 && !node.IsLabelHidden())
            {
                link.InOffset = node.TopElevation - node.InvertElevation - link.Height;
                if (!flag)
                {
                    inValue = node.InvertElevation + link.InOffset;
                }
            }
            // Right-hand end node, at index+1.
            node = GetCurrentProfile().Nodes[GetCurrentProfile().Indices[index + 1]];
            if (link.OutOffset + link.Height > node.TopElevation - node.InvertElevation && node.Priority != 2 && !node.IsLabelHidden())
            {
                link.OutOffset = node.TopElevation - node.InvertElevation - link.Height;
                if (!flag)
                {
                    outValue = node.InvertElevation + link.OutOffset;
                }
            }
        }
        else
        {
            if (link.OutOffset + link.Height > node.TopElevation - node.InvertElevation && node.Priority != 2 && !node.IsLabelHidden())
            {
                link.OutOffset = node.TopElevation - node.InvertElevation - link.Height;
                if (!flag)
                {
                    outValue = node.InvertElevation + link.OutOffset;
                }
            }
            node = GetCurrentProfile().Nodes[GetCurrentProfile().Indices[index + 1]];
            if (link.InOffset + link.Height > node.TopElevation - node.InvertElevation && node.Priority != 2 && !node.IsLabelHidden())
            {
                link.InOffset = node.TopElevation - node.InvertElevation - link.Height;
                if (!flag)
                {
                    inValue = node.InvertElevation + link.InOffset;
                }
            }
        }
        // In depth mode the offsets are written as they are, replacing the elevation forms
        // computed above.
        if (flag)
        {
            inValue = link.InOffset;
            outValue = link.OutOffset;
        }
        string fieldName = "InOffset";
        string fieldValue = string.Empty + Math.Round(link.InOffset, 3).ToString();
        string fieldName2 = "OutOffset";
        string fieldValue2 = string.Empty + Math.Round(link.OutOffset, 3).ToString();
        // Fields are written and the view updated only if either rounded offset differs from the
        // string saved before the edit.
        if (fieldValue != str || fieldValue2 != str2)
        {
            editState.HasChanges = true;
            // In elevation mode these strings now hold elevations, not offsets.
            fieldValue = string.Empty + Math.Round(inValue, 3).ToString();
            fieldValue2 = string.Empty + Math.Round(outValue, 3).ToString();
            mainForm.SetShapeFieldValue(shape, fieldName, fieldValue, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName), false);
            mainForm.SetShapeFieldValue(shape, fieldName2, fieldValue2, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName2), false);
            // The edited link is stored back at its slot before LayoutPoints recomputes the
            // drawing positions.
            GetCurrentProfile().Conduits[GetCurrentProfile().Indices[index]] = link;
            GetCurrentProfile().LayoutPoints();
            RefreshProfilePanel();
            PropagateLinkChanges(link, true);
        }
    }

    /// <summary>
    /// Sets a conduit's height (Geom1, or Diameter for an EPANET model) from a drag value. Circular
    /// sections snap to a pipe size unless Shift is held. The minimum height is 0.1, and for a SWMM
    /// model the crown is kept inside both end nodes.
    /// </summary>
    private void ResizeSectionWidth(ConduitLink link, float value, int index)
    {
        TGIS_Shape shape;
        if (!link.TryGetShape(out shape))
        {
            return;
        }
        bool flag = false;
        string str;
        // Only Shift on its own matches; Shift with Ctrl or Alt leaves snapping on.
        if (ModifierKeys == Keys.Shift)
        {
            flag = true;
        }
        // Rounded text of the old height, used later to decide whether anything changed.
        str = string.Empty + Math.Round(link.Height, 3).ToString();
        link.Height = value;
        // A floor of 0.1 stops the drag from collapsing or inverting the section.
        if (link.Height < 0.1)
        {
            link.Height = 0.1f;
        }
        if (mainForm.IsSwmmModel())
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "XSection"), "Circular") && !flag)
            {
                link.Height = SnapToPipeSize(link.Height);
            }
            // Here InOffset is always checked against the left node and OutOffset against the
            // right node, with no FromNode test. Example: top 106, invert 100, InOffset 1, height
            // 6 gives 7 > 6, so the height becomes 5.
            NodeElevationData node = GetCurrentProfile().Nodes[GetCurrentProfile().Indices[index - 1]];
            if (node.Priority != 2 && !node.IsLabelHidden() && link.Height + link.InOffset > node.TopElevation - node.InvertElevation)
            {
                link.Height = node.TopElevation - node.InvertElevation - link.InOffset;
            }
            node = GetCurrentProfile().Nodes[GetCurrentProfile().Indices[index + 1]];
            if (node.Priority != 2 && !node.IsLabelHidden() && link.Height + link.OutOffset > node.TopElevation - node.InvertElevation)
            {
                link.Height = node.TopElevation - node.InvertElevation - link.OutOffset;
            }
        }
        string fieldName;
        // The field name and the value written both depend on the model type: Diameter from
        // GetDiameter for EPANET, Geom1 from Height otherwise.
        if (mainForm.IsEpanetModel())
        {
            fieldName = "Diameter";
        }
        else
        {
            fieldName = "Geom1";
        }
        if (mainForm.IsEpanetModel())
        {
            value = link.GetDiameter();
        }
        else
        {
            value = link.Height;
        }
        string text = string.Empty + Math.Round(value, 3).ToString();
        if (str != text)
        {
            editState.HasChanges = true;
            mainForm.SetShapeFieldValue(shape, fieldName, text, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName), false);
            GetCurrentProfile().Conduits[GetCurrentProfile().Indices[index]] = link;
            GetCurrentProfile().LayoutPoints();
            RefreshProfilePanel();
            PropagateLinkChanges(link, true);
        }
    }

    /// <summary>
    /// Sets a node's invert elevation from a drag value. For a SWMM model the invert may rise no
    /// higher than TopElevation minus DragStartValue. Example: top 110, DragStartValue 0.5, value
    /// 112 gives 109.5.
    /// </summary>
    private void SetNodeLeftOffset(NodeElevationData node, float value)
    {
        // The change test below compares the raw floats, not rounded strings.
        float previous = node.InvertElevation;
        TGIS_Shape shape;
        if (!node.TryLoadShape(out shape))
        {
            return;
        }
        node.InvertElevation = value;
        if (mainForm.IsSwmmModel() && node.InvertElevation > node.TopElevation - DragStartValue)
        {
            node.InvertElevation = node.TopElevation - DragStartValue;
        }
        // The field that holds the invert depends on the node's Priority.
        string text = ModelConstants.GetElevationLabel(node.Priority);
        string text2 = string.Empty + Math.Round(node.InvertElevation, 3).ToString();
        if (previous != node.InvertElevation)
        {
            editState.HasChanges = true;
            mainForm.SetShapeFieldValue(shape, text, text2, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, text), false);
            node.ApplyRimElevation(shape);
            GetCurrentProfile().LayoutPoints();
            // In SWMM elevation-offset mode the node's connected offsets are adjusted after the
            // layout pass, through ApplyBaseOffset.
            if (mainForm.IsSwmmModel() && !mainForm.UsesDepthOffsets())
            {
                ApplyBaseOffset(node);
            }
            RefreshProfilePanel();
            PropagateNodeChanges(node, true);
        }
    }

    /// <summary>
    /// Sets a node's top (rim) elevation from a drag value, never lower than InvertElevation plus
    /// DragStartValue.
    /// </summary>
    private void SetNodeDepth(NodeElevationData node, float value)
    {
        float num = node.TopElevation;
        TGIS_Shape shape;
        if (!node.TryLoadShape(out shape))
        {
            return;
        }
        node.TopElevation = value;
        if (node.TopElevation < node.InvertElevation + DragStartValue)
        {
            node.TopElevation = node.InvertElevation + DragStartValue;
        }
        if (num != node.TopElevation)
        {
            editState.HasChanges = true;
            double fieldNumber;
            string fieldName2;
            // With node depths in use (and Priority not 2) the field written is Depth, top minus
            // invert. Otherwise it is the absolute RimElev. Example: invert 100, top 104.25 writes
            // Depth "4.25".
            if (mainForm.UsesNodeDepth && node.Priority != 2)
            {
                fieldName2 = "Depth";
                fieldNumber = (node.TopElevation - node.InvertElevation);
            }
            else
            {
                fieldName2 = "RimElev";
                fieldNumber = (node.TopElevation);
            }
            string fieldValue = string.Empty + Math.Round(fieldNumber, 3).ToString();
            mainForm.SetShapeFieldValue(shape, fieldName2, fieldValue, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName2), false);
            // DisplayElevation follows the new top so the drawn label matches.
            node.DisplayElevation = node.TopElevation;
            GetCurrentProfile().LayoutPoints();
            RefreshProfilePanel();
            PropagateNodeChanges(node, true);
        }
    }

    /// <summary>
    /// Updates the rubber-band range selection while dragging. LastMouseX is the fixed anchor, and
    /// the moving edge is clamped to the profile bounds on the side the mouse travels. Example:
    /// anchor 100, mouse 300, right bound 250 gives an edge at 250 and a width of 150.
    /// </summary>
    private void UpdateSelectionRect(MouseEventArgs args)
    {
        if (GetCurrentProfile() == null)
        {
            return;
        }
        float num;
        float num2;
        if (args.X > LastMouseX)
        {
            num = GetCurrentProfile().bounds.X + GetCurrentProfile().bounds.Width;
            if (args.X < num)
            {
                num = args.X;
            }
            num2 = num - LastMouseX;
        }
        else
        {
            num = GetCurrentProfile().bounds.X;
            if (args.X > num)
            {
                num = args.X;
            }
            num2 = LastMouseX - num;
        }
        // MouseDownX holds the moving edge that ComputeSelectionRange reads later.
        if (MouseDownX != num || MouseDownY != (float)args.Y)
        {
            MouseDownX = num;
            MouseDownY = args.Y;
        }
        // Widths of 5 px or less draw no rectangle. The band always covers the full plot height,
        // from PlotTop to PlotBottom.
        if (num2 > 5f)
        {
            LastMouseY = (int)GetCurrentProfile().PlotTop;
            float num3 = (int)GetCurrentProfile().PlotBottom;
            pnlProfile.HasSelection = true;
            pnlProfile.SelectionStart = new PointF(LastMouseX, LastMouseY);
            pnlProfile.SelectionEnd = new PointF(num, num3);
            pnlProfile.Refresh();
        }
    }

    /// <summary>
    /// Hit-tests a click and updates the selection state. It returns true only when a conduit was
    /// selected, which the right-click menu uses to enable Copy. Node hits, overview hits and
    /// misses return false.
    /// </summary>
    private bool SelectItemAtPoint(MouseEventArgs args)
    {
        bool shiftDown = ModifierKeys == Keys.Shift;
        Point point = new Point(args.X, args.Y);
        // Earlier hit results are cleared first, so a miss leaves nothing selected.
        LastElementId = null;
        LastNodeId = null;
        ProfileTagText = null;
        CanDragInElevation = false;
        CanDragOutElevation = false;
        if (GetCurrentProfile() == null)
        {
            return false;
        }
        // When CommandReset is checked and the overview has a pending layout, a click inside the
        // overview only moves its range (left button), and the profile is not hit-tested.
        if (CommandReset.Checked && GetCurrentProfile().Overview.HasPendingLayout && GetCurrentProfile().Overview.bounds.Contains(point))
        {
            if (args.Button == MouseButtons.Left)
            {
                GetCurrentProfile().Overview.UpdateSelectionRange(point);
            }
            return false;
        }
        // With Shift down only the profile's own ContainsPoint test runs. The band and marker
        // tests below are skipped, and a miss falls through to the deselection at the end.
        if (shiftDown)
        {
            if (GetCurrentProfile().ContainsPoint(point))
            {
                RefreshProfilePanel();
                SelectShapeByName(ProfileTagText);
                return false;
            }
        }
        else
        {
            int i;
            // A click in the conduit label band, between ConduitTextTop and ConduitLeaderStartY,
            // selects the first non-placeholder conduit that ContainsX reports at that X.
            if (args.Y >= GetCurrentProfile().ConduitTextTop && args.Y <= GetCurrentProfile().ConduitLeaderStartY)
            {
                for (i = 0; i < GetCurrentProfile().PointCount - 1; i++)
                {
                    ConduitLink link = GetCurrentProfile().Conduits[GetCurrentProfile().Points[i].LinkIndex];
                    if (!link.IsPlaceholder() && link.ContainsX(args.X))
                    {
                        IsDirty = false;
                        LastElementId = link.Name;
                        CanDragOutElevation = true;
                        CanDragInElevation = false;
                        SelectShapeAt(i);
                        isDragging = false;
                        RefreshProfilePanel();
                        return true;
                    }
                }
            }
            else if (args.Y >= GetCurrentProfile().LevelScale && args.Y <= GetCurrentProfile().HorizontalTextBottom)
            {
                for (i = 0; i < GetCurrentProfile().PointCount; i++)
                {
                    NodeElevationData node = GetCurrentProfile().Nodes[GetCurrentProfile().Points[i].NodeIndex];
                    if (node.IsNearLabel(args.X) && !node.IsLabelHidden())
                    {
                        GetCurrentProfile().HotIndex = i;
                        SelectItemByName(node.Caption);
                        return false;
                    }
                }
            }
            // Scans from the right for a node marker within 5 px of X (3 plus 2 on each side). If
            // none matches, the loop ends with i = -1.
            for (i = GetCurrentProfile().PointCount - 1; i >= 0; i--)
            {
                if (GetCurrentProfile().Points[i].X - 3f - 2f <= args.X && GetCurrentProfile().Points[i].X + 3f + 2f >= args.X)
                {
                    break;
                }
            }
            // HotIndex is set even to -1 on a miss.
            GetCurrentProfile().HotIndex = i;
            // A node is selected only if Y also falls between the marker's Top and Bottom and its
            // label is not hidden.
            if (i >= 0 && args.Y >= GetCurrentProfile().Points[i].Top && args.Y <= GetCurrentProfile().Points[i].Bottom && !GetCurrentProfile().Nodes[GetCurrentProfile().Points[i].NodeIndex].IsLabelHidden())
            {
                GetCurrentProfile().HotIndex = i;
                SelectItemByName(GetCurrentProfile().Nodes[GetCurrentProfile().Points[i].NodeIndex].Caption);
                return false;
            }
            // Finds the segment whose end points bracket X. If none does, i ends at PointCount-1,
            // which fails the bound test below. Example: points at 50, 150, 250 and a click at 200
            // give i = 1.
            for (i = 0; i < GetCurrentProfile().PointCount - 1; i++)
            {
                if (GetCurrentProfile().Points[i].X < args.X && GetCurrentProfile().Points[i + 1].X > args.X)
                {
                    break;
                }
            }
            // ReservedIndex keeps this segment for CommitSectionSelection.
            GetCurrentProfile().ReservedIndex = i;
            if (i < GetCurrentProfile().PointCount - 1 && GetCurrentProfile().IsPointInLinkSpan(i, args.X, args.Y))
            {
                IsDirty = false;
                ConduitLink link = GetCurrentProfile().GetLinkOfSegment(i);
                if (link != null && !link.IsPlaceholder())
                {
                    LastElementId = link.Name;
                }
                else
                {
                    LastElementId = null;
                }
                LastNodeId = null;
                CanDragOutElevation = true;
                CanDragInElevation = false;
                SelectShapeAt(i);
                isDragging = false;
                RefreshProfilePanel();
                return true;
            }
            // When the view shows only part of the profile, a click on empty space returns without
            // clearing the map selection.
            if (GetCurrentProfile().startIndex != 0 || GetCurrentProfile().endIndex != GetCurrentProfile().Indices.Count - 1)
            {
                RefreshProfilePanel();
                return false;
            }
        }
        // A click that hit nothing in the full view clears the map selection.
        if (LastElementId == null && LastNodeId == null && ProfileTagText == null)
        {
            mainForm.DeselectAll();
            mainForm.RefreshViewer();
        }
        RefreshProfilePanel();
        return false;
    }

    /// <summary>
    /// Marks a node as the selection, which enables dragging it in elevation. LocateSelectedShape
    /// finds the map shape from HotIndex, not from the name, so callers set HotIndex first.
    /// </summary>
    private void SelectItemByName(string name)
    {
        IsDirty = false;
        LastNodeId = name;
        LastElementId = null;
        CanDragInElevation = true;
        CanDragOutElevation = false;
        LocateSelectedShape();
        isDragging = false;
        RefreshProfilePanel();
    }

    /// <summary>
    /// Marks a conduit as the selection at the given segment and selects its shape through
    /// SelectShapeAt.
    /// </summary>
    private void SelectSection(ConduitLink link, int index)
    {
        IsDirty = false;
        LastElementId = link.Name;
        LastNodeId = null;
        CanDragOutElevation = true;
        CanDragInElevation = false;
        SelectShapeAt(index);
        isDragging = false;
        RefreshProfilePanel();
    }

    /// <summary>
    /// Handles the mouse release for every profile mode. The finally block runs after every return:
    /// it computes a range if a selection rectangle existed at entry, clears isDragging, moves
    /// focus and refreshes command states.
    /// </summary>
    private void pnlProfile_MouseUp(object sender, MouseEventArgs e)
    {
        leftButtonDown = false;
        // Captured before any branch can clear HasSelection.
        bool showSelection = pnlProfile.HasSelection;
        try
        {
            // When CommandShare is checked nothing below runs, but the finally block still does.
            if (CommandShare.Checked == false)
            {
                if (GetCurrentProfile() != null && GetCurrentProfile().Overview != null)
                {
                    ActiveControl = pnlProfile;
                    ProfileRenderer panel = GetPanelAt(new Point(e.X, e.Y));
                    if (e.Button == MouseButtons.Right)
                    {
                        // Right click hit-tests only if a panel is under the cursor. The result
                        // decides whether Copy is enabled in the menu.
                        bool hasSelection = panel != null && SelectItemAtPoint(e);
                        ShowContextMenu(hasSelection);
                        return;
                    }
                    if (IsProfileReady(panel))
                    {
                        if (!AnimatePlayCommand.Enabled)
                        {
                            AnimatePlayCommand.Enabled = true;
                        }
                        if (e.Button == MouseButtons.Left)
                        {
                            // The end of an overview drag moves the overview's range to the
                            // release point and does nothing else.
                            if (IsDraggingOverview)
                            {
                                IsDraggingOverview = false;
                                isDragging = false;
                                pnlProfile.Cursor = Cursors.Arrow;
                                IsDirty = true;
                                GetCurrentProfile().Overview.UpdateSelectionRange(new Point(e.X, e.Y));
                                return;
                            }
                            if (IsPanning)
                            {
                                IsPanning = false;
                                isDragging = false;
                                pnlProfile.Cursor = Cursors.Arrow;
                                IsDirty = true;
                                // A pan counts as a move only past 3 px in either axis. Shorter
                                // moves skip EndDrag and just select what is under the cursor.
                                if (Math.Abs(MouseDownPoint.X - e.X) > 3 || Math.Abs(MouseDownPoint.Y - e.Y) > 3)
                                {
                                    GetCurrentProfile().EndDrag(new Point(e.X, e.Y));
                                }
                                LabelOverlay overlay;
                                if (GetCurrentProfile().TryGetObjectAt(e.Location, out overlay))
                                {
                                    NodeElevationData node = overlay.GetSource() as NodeElevationData;
                                    if (node != null)
                                    {
                                        SelectItemByName(node.Caption);
                                    }
                                    else
                                    {
                                        ConduitLink link = overlay.GetSource() as ConduitLink;
                                        if (link != null)
                                        {
                                            // Every non-placeholder segment whose conduit has the
                                            // overlay's name is selected in turn, so the last
                                            // match remains selected.
                                            for (int j = 0; j < GetCurrentProfile().PointCount - 1; j++)
                                            {
                                                ConduitLink link2 = GetCurrentProfile().Conduits[GetCurrentProfile().Points[j].LinkIndex];
                                                if (link2.Name == link.Name && !link2.IsPlaceholder())
                                                {
                                                    SelectSection(link, j);
                                                }
                                            }
                                        }
                                    }
                                }
                                pnlProfile.Refresh();
                                return;
                            }
                            // In Describe mode a release within 6 px of the press is treated as a
                            // click, not a drag.
                            if (CommandDescribe.Checked && Math.Abs(e.X - MouseDownPoint.X) < 6 && Math.Abs(e.Y - MouseDownPoint.Y) < 6)
                            {
                                isDragging = false;
                            }
                            if (CommandDescribe.Checked && !isDragging)
                            {
                                pnlProfile.Cursor = Cursors.Arrow;
                                IsDirty = true;
                                SelectItemAtPoint(e);
                            }
                            else if (CommandPreview.Checked)
                            {
                                HandleDragMove(e);
                            }
                            else if (CommandRefresh.Checked || CommandDescribe.Checked)
                            {
                                // Cleared so the finally block does not compute the range a second
                                // time.
                                showSelection = false;
                                ComputeSelectionRange();
                            }
                        }
                        // Playback restarts here, but only when the panel passed IsProfileReady.
                        if (IsPlaying)
                        {
                            PlaybackTimer.Enabled = true;
                        }
                        return;
                    }
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            if (CommandDescribe.Checked)
            {
                pnlProfile.Cursor = Cursors.Arrow;
            }
            if (showSelection)
            {
                ComputeSelectionRange();
            }
            isDragging = false;
            barAnimate.Focus();
            UpdateCommandStates();
        }
    }

    /// <summary>
    /// Runs on release in Preview mode. A real drag commits the current selection to the map, as a
    /// conduit if CanDragOutElevation is set or as a node if CanDragInElevation is set. Without a
    /// drag it hit-tests the release point instead.
    /// </summary>
    private void HandleDragMove(MouseEventArgs args)
    {
        ResetClickFlagIfStationary(args);
        if (isDragging)
        {
            if (CanDragOutElevation)
            {
                CommitSectionSelection();
                return;
            }
            if (CanDragInElevation)
            {
                CommitSelectionToMap();
                return;
            }
        }
        else
        {
            SelectItemAtPoint(args);
        }
    }

    /// <summary>
    /// Checks that a panel can take mouse actions. A null panel falls back to the current profile
    /// only in Preview mode. The panel must show at least two entries of Indices, so endIndex must
    /// exceed startIndex.
    /// </summary>
    private bool IsProfileReady(ProfileRenderer profile)
    {
        if (profile == null)
        {
            if (CommandPreview.Checked && GetCurrentProfile() != null)
            {
                profile = GetCurrentProfile();
            }
            else
            {
                return false;
            }
        }
        if (profile.Points == null)
        {
            return false;
        }
        // A point count that disagrees with the Points array means the layout is stale. It is
        // rebuilt and redrawn, and the panel is not ready for this event.
        if (profile.PointCount != profile.Points.Length)
        {
            ResetLayout();
            RefreshProfilePanel();
            return false;
        }
        bool hasRange = profile.endIndex - profile.startIndex > 0;
        RequiresDelay = false;
        return hasRange;
    }

    /// <summary>
    /// Pushes the selected node (LastNodeId) to the map selection and refreshes the map view and
    /// panels.
    /// </summary>
    private void CommitSelectionToMap()
    {
        editState.IsNodeSelection = true;
        LocateSelectedShape();
        mainForm.UpdateCommandStates();
        mainForm.SelectNodeByName(LastNodeId);
        LastElementId = null;
        RefreshAllGroups();
        mainForm.RefreshViewer();
        mainForm.RefreshPanels(true);
    }

    /// <summary>
    /// Pushes the conduit at ReservedIndex, named by LastElementId, to the map as the selected link
    /// shape.
    /// </summary>
    private void CommitSectionSelection()
    {
        editState.IsNodeSelection = false;
        SelectShapeAt(GetCurrentProfile().ReservedIndex);
        mainForm.UpdateCommandStates();
        TGIS_Shape shape = mainForm.ModelIndex.GetLinkShape(LastElementId);
        LastNodeId = null;
        mainForm.SelectLinkShape(shape, null);
        RefreshLinkShape(shape);
        mainForm.RefreshViewer();
        mainForm.RefreshPanels(true);
    }

    /// <summary>
    /// A press moved less than 6 px on both axes, with no handle drag flag set, is not a drag, so
    /// isDragging is cleared.
    /// </summary>
    private void ResetClickFlagIfStationary(MouseEventArgs args)
    {
        if (isDragging && Math.Abs(args.X - MouseDownPoint.X) < 6 && Math.Abs(args.Y - MouseDownPoint.Y) < 6 && !IsDraggingInStart && !IsDraggingOutStart && !IsDraggingOutOffset && !IsDraggingInOffset && !IsDraggingInElevation && !IsDraggingOutElevation)
        {
            isDragging = false;
        }
    }

    public void ShowMenu()
    {
        AppHelpers.ClickToolbarCommand(CommandInfo);
    }

    /// <summary>
    /// Builds and shows the right-click menu at the screen mouse position, unless a drag is in
    /// progress. Over the overview it offers only the navigation commands. Elsewhere it offers the
    /// full command set, with Copy enabled only when a conduit was hit.
    /// </summary>
    internal void ShowContextMenu(bool canCopy)
    {
        IsDirty = true;
        RequiresDelay = true;
        if (!isDragging)
        {
            contextMenu.Commands.Clear();
            if (CommandReset.Checked && GetCurrentProfile().Overview.HasPendingLayout && GetCurrentProfile().Overview.bounds.Contains(MouseDownPoint))
            {
                ListBoxExtensions.AddCommands(contextMenu.Commands, new NCommand[]
                {
                    CommandNext,
                    CommandPrevious,
                    CommandStart
                });
            }
            else
            {
                ChangeStepToggle.Properties.BeginGroup = false;
                ListBoxExtensions.AddCommands(contextMenu.Commands, new NCommand[]
                {
                    CommandCopy,
                    CommandPaste,
                    CommandRename,
                    CommandClose,
                    CommandOpen,
                    CommandSave,
                    CommandExport,
                    CommandImport,
                    ChangeStepToggle,
                    CommandEdit
                });
                CommandCopy.Enabled = canCopy;
            }
            contextMenu.Show(MousePosition);
        }
    }

    /// <summary>
    /// Turns the dragged X span into a new visible range. num is the first point right of the left
    /// edge and num2 the last point not right of the right edge. Example: points at 50, 150, 250,
    /// 350 and a drag from 100 to 300 give num = 1 and num2 = 2.
    /// </summary>
    private void ComputeSelectionRange()
    {
        if (GetCurrentProfile() == null)
        {
            return;
        }
        IsDirty = true;
        float val;
        float val2;
        if (LastMouseX < MouseDownX)
        {
            val = LastMouseX;
            val2 = MouseDownX;
        }
        else
        {
            val = MouseDownX;
            val2 = LastMouseX;
        }
        int i;
        for (i = 0; i < GetCurrentProfile().PointCount; i++)
        {
            if (GetCurrentProfile().Points[i].X > val)
            {
                break;
            }
        }
        int num = i;
        for (i = 0; i < GetCurrentProfile().PointCount; i++)
        {
            if (GetCurrentProfile().Points[i].X > val2)
            {
                break;
            }
        }
        int num2 = i - 1;
        // At least two points must lie inside the span. Otherwise the range stays as it was and
        // only the rectangle is cleared.
        if (num2 > num)
        {
            // Only even Indices positions hold nodes, so the loop steps by 2 to map the point's
            // node to its position in Indices.
            for (i = 0; i < GetCurrentProfile().Indices.Count; i += 2)
            {
                if (GetCurrentProfile().Indices[i] == GetCurrentProfile().Points[num].NodeIndex)
                {
                    GetCurrentProfile().startIndex = i;
                }
                else if (GetCurrentProfile().Indices[i] == GetCurrentProfile().Points[num2].NodeIndex)
                {
                    GetCurrentProfile().endIndex = i;
                }
            }
            GetCurrentProfile().DrawChart(null);
            PushHistoryState();
            mainForm.UpdateCommandStates();
        }
        pnlProfile.HasSelection = false;
        RefreshProfilePanel();
    }

    /// <summary>
    /// Enables or disables commands. With no project or settings everything is disabled. Otherwise
    /// most commands need at least one profile link.
    /// </summary>
    internal void UpdateCommandStates()
    {
        if (mainForm == null)
        {
            return;
        }
        bool hasProject = mainForm.CurrentProject != null && mainForm.GetProjectSettings() != null;
        CommandSettings.Enabled = (editState != null && editState.HasChanges);
        profileSelector.Enabled = hasProject;
        if (!hasProject)
        {
            CommandPaste.Enabled = hasProject;
            CommandSave.Enabled = hasProject;
            CommandExport.Enabled = hasProject;
            ChangeStepToggle.Enabled = hasProject;
            CommandRename.Enabled = hasProject;
            CommandImport.Enabled = hasProject;
            CommandOverview.Enabled = hasProject;
            CommandOpenFile.Enabled = hasProject;
            CommandPrint.Enabled = hasProject;
            CommandSaveAs.Enabled = hasProject;
            CommandCopy.Enabled = hasProject;
            CommandDescribe.Enabled = hasProject;
            CommandPreview.Enabled = hasProject;
            CommandRefresh.Enabled = hasProject;
            CommandHelp.Enabled = hasProject;
            AnimatePlayCommand.Enabled = false;
            UpdateAnimationCommands();
            return;
        }
        bool hasLinks = HasAnyProfileLinks();
        CommandOpen.Enabled = hasLinks;
        // Import and Help are enabled only while the view shows part of the profile, not the whole
        // Indices range.
        if (hasLinks && GetCurrentProfile() != null && GetCurrentProfile().Indices.Count > 0 && (GetCurrentProfile().startIndex != 0 || GetCurrentProfile().endIndex != GetCurrentProfile().Indices.Count - 1))
        {
            CommandImport.Enabled = true;
        }
        else
        {
            CommandImport.Enabled = false;
        }
        CommandHelp.Enabled = CommandImport.Enabled;
        CommandPaste.Enabled = (profileSelector.Enabled && mainForm != null && mainForm.GetProjectSettings() != null);
        CommandOpenFile.Enabled = hasLinks;
        CommandPreview.Enabled = hasLinks;
        CommandDescribe.Enabled = hasLinks;
        CommandRefresh.Enabled = hasLinks;
        // Save also requires a SWMM model.
        CommandSave.Enabled = (hasLinks && mainForm.IsSwmmModel());
        CommandExport.Enabled = hasLinks;
        ChangeStepToggle.Enabled = hasLinks;
        CommandPrint.Enabled = hasLinks;
        CommandRename.Enabled = hasLinks;
        CommandSaveAs.Enabled = hasLinks;
        CommandEdit.Enabled = hasLinks;
        CommandOverview.Enabled = hasLinks;
        CommandClose.Enabled = hasLinks;
        // Copy depends on a conduit being selected.
        CommandCopy.Enabled = !string.IsNullOrEmpty(LastElementId);
        UpdateAnimationCommands();
    }

    private void SetFirstToolTip(object sender, EventArgs e)
    {
        ToolTip toolTip = new ToolTip();
        toolTip.SetToolTip((Control)sender, Localizer2.GetLocalizedString("5894"));
    }

    private void SetSecondToolTip(object sender, EventArgs e)
    {
        ToolTip toolTip = new ToolTip();
        toolTip.SetToolTip((Control)sender, Localizer2.GetLocalizedString("5895"));
    }

    /// <summary>
    /// After a Yes confirmation, deletes the saved profile named in the selector. Playback is
    /// stopped first, and the list then selects the same position, or the last item if the deleted
    /// one was last.
    /// </summary>
    internal void DeleteCurrentProfile()
    {
        if (mainForm == null || mainForm.GetProjectSettings() == null)
        {
            return;
        }
        if (profileSelector.GetSelectedIndex() < 0)
        {
            return;
        }
        string text = profileSelector.Text.Trim();
        if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5896"), text), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
        {
            return;
        }
        if (IsPlaying)
        {
            AnimatePlayCommand_Click(null, null);
        }
        IsDirty = true;
        int selectedIndex = profileSelector.GetSelectedIndex();
        // The settings key is the trimmed text, while the list entry is removed by the untrimmed
        // text.
        if (mainForm.GetProjectSettings().Profiles.ContainsKey(text))
        {
            mainForm.GetProjectSettings().Profiles.Remove(text);
        }
        profileSelector.Items.RemoveText(profileSelector.Text);
        mainForm.RefreshPanels(false);
        mainForm.StatusDetail.UpdateDisplay(true);
        if (selectedIndex >= profileSelector.Items.GetCount())
        {
            selectedIndex = profileSelector.Items.GetCount() - 1;
        }
        // Reset before selecting, so the next selection is not compared against the deleted
        // entry's index.
        LastSelectedIndex = -1;
        profileSelector.SetSelectedIndex(selectedIndex);
        // An empty list leaves no selection, so the session and name are reset.
        if (profileSelector.GetSelectedIndex() < 0)
        {
            ResetSession(true);
            SetProfileName(null);
        }
        profileSelector.Refresh();
        UpdateCommandStates();
    }

    internal string GetSelectedProfileName()
    {
        return profileSelector.Text;
    }

    /// <summary>
    /// Rebuilds the profile list and selects the given name, with isLoadingProfile held true during
    /// both steps.
    /// </summary>
    internal void SetProfileName(string name)
    {
        isLoadingProfile = true;
        ReloadProfileList();
        profileSelector.SelectByText(name);
        isLoadingProfile = false;
    }

    internal string CurrentProfileText()
    {
        if (profileSelector == null)
        {
            return null;
        }
        return profileSelector.Text;
    }

    /// <summary>
    /// Calls SaveSelection on each panel that exists.
    /// </summary>
    public void RefreshAllProfileViews()
    {
        if (profilePanels == null)
        {
            return;
        }
        for (int i = 0; i < profilePanels.Length; i++)
        {
            if (profilePanels[i] != null)
            {
                profilePanels[i].SaveSelection();
            }
        }
    }

    /// <summary>
    /// Calls ApplySelection on each panel, then restores the panel that was current on entry, even
    /// if a call throws.
    /// </summary>
    public void CommitAllProfileViews()
    {
        ProfileRenderer current = GetCurrentProfile();
        if (profilePanels == null || mainForm.CurrentProject == null)
        {
            return;
        }
        try
        {
            for (int i = 0; i < profilePanels.Length; i++)
            {
                if (profilePanels[i] != null)
                {
                    profilePanels[i].ApplySelection();
                }
            }
        }
        finally
        {
            SetCurrentProfile(current);
        }
    }

    /// <summary>
    /// Falls back to the first panel when none is current, so profilePanels must hold at least one
    /// entry.
    /// </summary>
    internal void EnsureProfileView()
    {
        if (GetCurrentProfile() == null)
        {
            SelectPanel(profilePanels[0]);
        }
    }

    /// <summary>
    /// Replaces the current profile's data with the given links, nodes and indices, sets the full
    /// range, renders and restores layout state. It returns false when there is no panel or no
    /// indices. In the empty case the lists are still copied and endIndex is left at -1.
    /// </summary>
    public bool LoadProfile(List<ConduitLink> links, List<NodeElevationData> nodes, List<int> indices, bool canRender, List<ProfileObject> objects, ProfileProperties properties = null, string exportName = null)
    {
        EnsureProfileView();
        if (GetCurrentProfile() == null)
        {
            return false;
        }
        GetCurrentProfile().HotIndex = 0;
        GetCurrentProfile().ReservedIndex = 0;
        GetCurrentProfile().ExportName = exportName;
        // The animation frame is saved before stopping playback and restored afterwards.
        int validIndex = AnimateControl.GetFrameIndex() - 1;
        this.AnimateStopCommand_Click(null, null);
        AnimateControl.SetFrameIndex(validIndex);
        isDirty = false;
        GetCurrentProfile().ResetChart();
        for (int i = 0; i < links.Count; i++)
        {
            GetCurrentProfile().Conduits.Add(links[i]);
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            GetCurrentProfile().Nodes.Add(nodes[i]);
        }
        for (int i = 0; i < indices.Count; i++)
        {
            GetCurrentProfile().Indices.Add(indices[i]);
        }
        GetCurrentProfile().startIndex = 0;
        GetCurrentProfile().endIndex = GetCurrentProfile().Indices.Count - 1;
        GetCurrentProfile().PointCount = nodes.Count;
        GetCurrentProfile().Overview.startIndex = 0;
        GetCurrentProfile().Overview.endIndex = GetCurrentProfile().endIndex;
        GetCurrentProfile().PointCount = nodes.Count;
        int num = indices.Count;
        if (num == 0)
        {
            return false;
        }
        AnimatePlayCommand.Enabled = false;
        AnimateControl.Enabled = false;
        StartRender(canRender, false, objects);
        if (properties != null)
        {
            // Saved display properties are applied after rendering, and the modified mark is
            // cleared so loading does not count as an edit.
            GetCurrentProfile().GetProfile().Assign(properties, true, true);
        }
        RectangleF keymapBounds = GetCurrentProfile().GetProfile().KeymapBounds;
        if (!keymapBounds.IsEmpty)
        {
            GetCurrentProfile().InvalidateRegion(keymapBounds);
        }
        GetCurrentProfile().GetProfile().ClearModified();
        mainForm.ProfileTools.UpdateState();
        ResetLayout();
        SyncProfileIndex();
        RefreshProfilePanel();
        // After loading, the selector is matched against the saved profiles.
        SyncFavoriteSelection();
        UpdateCommandStates();
        RefreshProfileView2();
        return true;
    }

    /// <summary>
    /// Selects the saved profile whose link list matches the current conduits in the same order,
    /// with case-insensitive trimmed names, and whose properties are equal. If none matches, the
    /// selection is cleared.
    /// </summary>
    internal void SyncFavoriteSelection()
    {
        char[] separators = { '\r' };
        if (GetCurrentProfile() == null)
        {
            return;
        }
        try
        {
            isLoadingProfile = true;
            // A save sets this flag, and it is used up once here, so matching is skipped on the
            // call right after saving.
            if (IsSavingProfile)
            {
                IsSavingProfile = false;
                return;
            }
            if (GetCurrentProfile().Conduits.Count != 0 && mainForm.GetProjectSettings() != null && mainForm.GetProjectSettings().Profiles != null && mainForm.GetProjectSettings().Profiles.Count != 0)
            {
                int num = -1;
                foreach (TProfileFavorite item in mainForm.GetProjectSettings().Profiles.Values)
                {
                    if (item.ProfileLinks == null)
                    {
                        continue;
                    }

                    // Saved link names are split on carriage returns only. The counts must match
                    // before any name is compared.
                    string[] linkNames = item.ProfileLinks.Split(separators);
                    if (GetCurrentProfile().Conduits.Count == linkNames.Length)
                    {
                        int i;
                        for (i = 0; i < GetCurrentProfile().Conduits.Count; i++)
                        {
                            if (!AppHelpers.EqualsIgnoreCaseTrimmed(GetCurrentProfile().Conduits[i].Name, linkNames[i]))
                            {
                                break;
                            }
                        }
                        // i reaches Conduits.Count only when every name matched.
                        if (i >= GetCurrentProfile().Conduits.Count && GetCurrentProfile().GetProfile().Equals(item.Properties))
                        {
                            num = 0;
                            profileSelector.SelectByText(item.Name);
                            break;
                        }
                    }
                }
                if (num < 0)
                {
                    profileSelector.SetSelectedIndex(-1);
                    LastSelectedIndex = -1;
                }
                return;
            }
            profileSelector.SetSelectedIndex(-1);
            LastSelectedIndex = -1;
        }
        finally
        {
            // Cleared on every path, including the early return after a save.
            isLoadingProfile = false;
        }
    }

    /// <summary>
    /// Selects on the map the shape of the node at HotIndex. The layer is looked up by the node's
    /// FontName and the shape by ShapeId. It ends any edit in progress, switches the active layer
    /// if needed and shows the shape's attributes. Errors are shown in a dialog rather than thrown.
    /// </summary>
    private void LocateSelectedShape()
    {
        TGIS_Shape shape = null;
        try
        {
            NodeElevationData node = GetCurrentProfile().GetNodeOfSegment(GetCurrentProfile().HotIndex);
            if (node == null || node.IsLabelHidden())
            {
                return;
            }
            TGIS_LayerVector layer = (TGIS_LayerVector)mainForm.Viewer.Get(node.FontName);
            if (layer != null)
            {
                shape = layer.GetShape(node.ShapeId);
            }
            if (shape != null)
            {
                mainForm.DeselectAll();
                if (mainForm.IsEditing())
                {
                    mainForm.EndEditing();
                }
                ShapeExtensions.Select(shape);
                if (mainForm.GetActiveLayer()?.Name != layer.Name)
                {
                    mainForm.SetActiveLayer(layer);
                    mainForm.UpdateLayerList();
                }
                mainForm.attrCtrl.ShowShape(shape);
                mainForm.UpdateSelectionInfo();
                mainForm.UpdateCommandStates();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
}
