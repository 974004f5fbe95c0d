/*
 * Computes the screen geometry of a longitudinal profile chart and paints it with GDI+.
 * LayoutPoints walks Indices from startIndex to endIndex, where even positions index Nodes and odd
 * positions index Conduits. It fills one gclass91_0 section per node with x positions, invert and
 * crown pixel rows and the offsets that drawing later reads, then calls ComputeSlopeOffsets and
 * LinkSegments. RenderProfile checks that PointCount still matches the section array, picks a time
 * step, and draws layers in a fixed order from background through ground, water, nodes and
 * highlights to overlay and keymap. linePen and fillBrush are shared tools that each drawing
 * method recolours before use, and HasPreviewSegments switches to a reduced rendering.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using PCSWMM;

public partial class ProfileRenderer
{
	/// <summary>
	/// Runs three passes over the sections, plus a final averaging pass. Elevations map to pixel
	/// rows as ConduitLegendBottom + (BaseY - elevation) * OverbankScale, so higher ground gets a
	/// smaller y. For example, BaseY 100, elevation 95, scale 4 and ConduitLegendBottom 20 give y
	/// 40. OriginX stays relative to the plot until the last loop adds PlotBounds.X. An exception
	/// stops the layout silently.
	/// </summary>
	internal void LayoutPoints()
	{
		try
		{
			// prev and next are the sections on either side of the current conduit, and they
			// advance together so next is prev + 1.
			int prev = -1;
			int next = 0;
			gclass91_0[0].OriginX = LeftInset;
			ConduitLink conduit;
			// This is five pixels expressed in elevation units; OverbankScale 10 gives 0.5. It
			// gives flat nodes and zero-depth conduits a visible thickness.
			float minDepth = (float)(5.0 / (double)OverbankScale);
			// Must run first, because the loop below reads the next section's Width as the end
			// point of ToPoints.
			PositionPoints(minDepth);
			for (int i = startIndex + 1; i <= endIndex - 1; i += 2)
			{
				prev++;
				next++;
				conduit = Conduits[Indices[i]];
				// For these conduits the horizontal spacing is float_0 times nodeWidth; other
				// conduits get a fixed step in the else branch.
				if (conduit.IsClosed() || conduit.vmethod_0())
				{
					gclass91_0[next].OriginX = gclass91_0[prev].OriginX + conduit.float_0 * nodeWidth;
					if (conduit.int_0 == 5 || conduit.vmethod_0())
					{
						// The minY that comes back becomes PreviousValue, which BuildGroundOutline
						// uses as the top of the gradient rectangle.
						gclass91_0[prev].BasePoints = conduit.class156_0.ToPoints(PlotBounds.X + gclass91_0[prev].OriginX, nodeWidth, ConduitLegendBottom, BaseY, OverbankScale, new PointF(PlotBounds.X + gclass91_0[next].OriginX, gclass91_0[next].Width), out float minY);
						gclass91_0[prev].PreviousValue = minY;
						if (conduit.vmethod_0())
						{
							gclass91_0[prev].TopPoints = conduit.class156_1.ToPoints(PlotBounds.X + gclass91_0[prev].OriginX, nodeWidth, ConduitLegendBottom, BaseY, OverbankScale, new PointF(PlotBounds.X + gclass91_0[next].OriginX, gclass91_0[next].Width), out minY);
							// Keeps the smaller y, which is the point higher on screen, of the
							// base and top polylines.
							if (minY < gclass91_0[prev].PreviousValue)
							{
								gclass91_0[prev].PreviousValue = minY;
							}
						}
						if (AppHelpers.EqualsIgnoreCaseTrimmed(conduit.string_5, Nodes[Indices[i - 1]].string_0))
						{
							gclass91_0[prev].OffsetBasePoints(PlotBounds.X + gclass91_0[prev].OriginX);
							if (conduit.vmethod_0())
							{
								gclass91_0[prev].OffsetTopPoints(PlotBounds.X + gclass91_0[prev].OriginX);
							}
						}
					}
				}
				else
				{
					// A zero float_1 is written back into the shared conduit, so later reads of
					// this conduit see minDepth too.
					if (conduit.float_1 == 0f)
					{
						conduit.float_1 = minDepth;
					}
					if (HasPreviewSegments)
					{
						gclass91_0[next].OriginX = gclass91_0[prev].OriginX + Host.axisScale;
					}
					else
					{
						gclass91_0[next].OriginX = gclass91_0[prev].OriginX + Host.axisStep;
					}
				}
				gclass91_0[prev].LinkIndex = Indices[i];
				float depth;
				// For bool_0 conduits the depth is the larger height above invert of the two
				// neighbouring nodes.
				if (conduit.bool_0)
				{
					depth = GetMaxLabelOffset(i);
				}
				else
				{
					depth = conduit.float_1;
				}
				float depthPixels = depth * OverbankScale;
				// When string_4 matches the upstream node, float_2 applies at the prev end and
				// float_3 at the next end; otherwise the two are swapped.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(conduit.string_4, Nodes[Indices[i - 1]].string_0))
				{
					// Open conduits without points are drawn level at the upstream end's row. With
					// upstream invert 90, float_2 0.5, BaseY 100 and scale 4, both ends get
					// ConduitLegendBottom + 38.
					if (!conduit.IsClosed() && !conduit.vmethod_0() && !conduit.HasPoints())
					{
						gclass91_0[prev].OriginY = ConduitLegendBottom + (BaseY - Nodes[Indices[i - 1]].InvertElevation - conduit.float_2) * OverbankScale;
						gclass91_0[next].TargetY = gclass91_0[prev].OriginY;
					}
					else
					{
						gclass91_0[prev].OriginY = ConduitLegendBottom + (BaseY - Nodes[Indices[i - 1]].InvertElevation - conduit.float_2) * OverbankScale;
						gclass91_0[next].TargetY = ConduitLegendBottom + (BaseY - Nodes[Indices[i + 1]].InvertElevation - conduit.float_3) * OverbankScale;
					}
					// Length and Distance hold elevations (invert plus offset), not pixels; adding
					// depth below turns them into crown elevations.
					gclass91_0[prev].Length = Nodes[Indices[i - 1]].InvertElevation + conduit.float_2;
					gclass91_0[next].Distance = Nodes[Indices[i + 1]].InvertElevation + conduit.float_3;
				}
				else
				{
					if (!conduit.IsClosed() && !conduit.vmethod_0() && !conduit.HasPoints())
					{
						gclass91_0[next].TargetY = ConduitLegendBottom + (BaseY - Nodes[Indices[i + 1]].InvertElevation - conduit.float_2) * OverbankScale;
						gclass91_0[prev].OriginY = gclass91_0[next].TargetY;
					}
					else
					{
						gclass91_0[prev].OriginY = ConduitLegendBottom + (BaseY - Nodes[Indices[i - 1]].InvertElevation - conduit.float_3) * OverbankScale;
						gclass91_0[next].TargetY = ConduitLegendBottom + (BaseY - Nodes[Indices[i + 1]].InvertElevation - conduit.float_2) * OverbankScale;
					}
					gclass91_0[prev].Length = Nodes[Indices[i - 1]].InvertElevation + conduit.float_3;
					gclass91_0[next].Distance = Nodes[Indices[i + 1]].InvertElevation + conduit.float_2;
				}
				if (conduit.vmethod_0())
				{
					// vmethod_0 conduits take their crown row from the node's top row (Width), not
					// from invert minus depth.
					gclass91_0[prev].MinB = gclass91_0[prev].Width;
					gclass91_0[next].MinA = gclass91_0[next].Width;
				}
				else
				{
					// Subtracting pixels moves the crown up on screen. OriginY 400, depth 2 and
					// scale 10 give MinB 380.
					gclass91_0[prev].MinB = gclass91_0[prev].OriginY - depthPixels;
					gclass91_0[next].MinA = gclass91_0[next].TargetY - depthPixels;
					gclass91_0[prev].Length += depth;
					gclass91_0[next].Distance += depth;
				}
			}
			// The second pass picks one MinOffset, Height and Slope per node section. The first
			// section only has an outgoing side (B, Origin, Length), and the last only an incoming
			// side (A, Target, Distance).
			prev = -1;
			for (int j = startIndex; j <= endIndex; j += 2)
			{
				prev++;
				if (j == startIndex)
				{
					gclass91_0[prev].MinOffset = gclass91_0[prev].MinB;
					gclass91_0[prev].Height = gclass91_0[prev].OriginY;
					gclass91_0[prev].Slope = gclass91_0[prev].Length;
				}
				else if (j == endIndex)
				{
					gclass91_0[prev].MinOffset = gclass91_0[prev].MinA;
					gclass91_0[prev].Height = gclass91_0[prev].TargetY;
					gclass91_0[prev].Slope = gclass91_0[prev].Distance;
				}
				else
				{
					// The larger y is the lower crown on screen, and Slope follows whichever side
					// was chosen.
					if (gclass91_0[prev].MinA > gclass91_0[prev].MinB)
					{
						gclass91_0[prev].MinOffset = gclass91_0[prev].MinA;
						gclass91_0[prev].Slope = gclass91_0[prev].Distance;
					}
					else
					{
						gclass91_0[prev].MinOffset = gclass91_0[prev].MinB;
						gclass91_0[prev].Slope = gclass91_0[prev].Length;
					}
					// Height takes the smaller y, which is the higher of the two invert rows
					// meeting at this node.
					if (gclass91_0[prev].TargetY < gclass91_0[prev].OriginY)
					{
						gclass91_0[prev].Height = gclass91_0[prev].TargetY;
					}
					else
					{
						gclass91_0[prev].Height = gclass91_0[prev].OriginY;
					}
					// If either adjacent conduit reports method_7, the node's crown is pinned to
					// its top row. The index checks keep j - 1 and j + 1 in range.
					if (j > 0 && Conduits[Indices[j - 1]].method_7())
					{
						gclass91_0[prev].MinOffset = gclass91_0[prev].Width;
					}
					if (j < endIndex && Conduits[Indices[j + 1]].method_7())
					{
						gclass91_0[prev].MinOffset = gclass91_0[prev].Width;
					}
				}
			}
			// The third pass applies the same method_7 rule to the conduit-end values. It comes
			// after pass two has already compared MinA and MinB, so that comparison saw the
			// earlier values.
			prev = -1;
			next = 0;
			for (int k = startIndex + 1; k <= endIndex - 1; k += 2)
			{
				prev++;
				next++;
				if (Conduits[Indices[k]].method_7())
				{
					gclass91_0[prev].MinB = gclass91_0[prev].Width;
					gclass91_0[next].MinA = gclass91_0[next].Width;
				}
			}
			for (int l = 0; l < PointCount - 1; l++)
			{
				// MaxOffset is the absolute midpoint between neighbours; OriginX 0 and 100 with
				// PlotBounds.X 50 give 100. Spacing is the mean of their top rows minus 4. The
				// last section gets neither value.
				gclass91_0[l].MaxOffset = (gclass91_0[l].OriginX + gclass91_0[l + 1].OriginX) / 2f + PlotBounds.X;
				gclass91_0[l].Spacing = (gclass91_0[l].Width + gclass91_0[l + 1].Width) / 2f - 4f;
			}
			for (int m = 0; m < gclass91_0.Length; m++)
			{
				// This converts OriginX to absolute coordinates and must follow the midpoint loop,
				// which already adds PlotBounds.X itself.
				gclass91_0[m].OriginX += PlotBounds.X;
			}
			ComputeSlopeOffsets();
			LinkSegments();
		}
		catch
		{
		}
	}

	/// <summary>
	/// For each section except the last, LimitB and LimitA are the invert rows raised by float_10
	/// pixels when int_0 is 5 and bool_6 is set, and equal to the invert rows otherwise. offset is
	/// reset on every iteration.
	/// </summary>
	private void ComputeSlopeOffsets()
	{
		float offset = 0f;
		for (int i = 0; i < PointCount - 1; i++)
		{
			if (Conduits[gclass91_0[i].LinkIndex].int_0 == 5 && Conduits[gclass91_0[i].LinkIndex].bool_6)
			{
				offset = Conduits[gclass91_0[i].LinkIndex].float_10 * OverbankScale;
			}
			else
			{
				offset = 0f;
			}
			gclass91_0[i].LimitB = gclass91_0[i].OriginY - offset;
			gclass91_0[i + 1].LimitA = gclass91_0[i + 1].TargetY - offset;
		}
	}

	private void LinkSegments()
	{
		for (int i = 0; i < PointCount; i++)
		{
			// Stops before the final section, which has no successor to pair with, even if
			// PointCount exceeds the array length.
			if (i + 1 >= gclass91_0.Length)
			{
				break;
			}
			gclass91_0[i].ComputeFillRegion(gclass91_0[i + 1]);
		}
	}

	/// <summary>
	/// Assigns one section to each node position. It writes the node index, the top pixel row into
	/// Width and the invert pixel row into MaxValue.
	/// </summary>
	private void PositionPoints(float minDepth)
	{
		int index = -1;
		for (int i = startIndex; i <= endIndex; i += 2)
		{
			index++;
			gclass91_0[index].ItemIndex = Indices[i];
			NodeElevationData node = Nodes[Indices[i]];
			if (node.TopElevation == node.InvertElevation)
			{
				// A node with equal top and invert is raised by minDepth in place, changing both
				// TopElevation and DisplayElevation on the shared node object.
				node.TopElevation = node.DisplayElevation = node.InvertElevation + minDepth;
			}
			if (node.IsOverridden)
			{
				gclass91_0[index].Width = ConduitLegendBottom + (BaseY - node.EffectiveSideElevation()) * OverbankScale;
			}
			else
			{
				gclass91_0[index].Width = ConduitLegendBottom + (BaseY - node.TopElevation) * OverbankScale;
			}
			gclass91_0[index].MaxValue = ConduitLegendBottom + (BaseY - node.InvertElevation) * OverbankScale;
		}
	}

	/// <summary>
	/// Returns the height above invert of the upstream node, raised to the downstream node's height
	/// if that is larger. Heights of 3 and 4.5 give 4.5. With no upstream node the value starts at
	/// 0.
	/// </summary>
	private float GetMaxLabelOffset(int index)
	{
		float offset = 0f;
		if (index - 1 >= 0)
		{
			NodeElevationData node = Nodes[Indices[index - 1]];
			if (node.IsOverridden)
			{
				offset = node.EffectiveSideElevation() - node.InvertElevation;
			}
			else
			{
				offset = node.TopElevation - node.InvertElevation;
			}
		}
		if (index + 1 < Indices.Count)
		{
			NodeElevationData nextNode = Nodes[Indices[index + 1]];
			if (nextNode.IsOverridden)
			{
				offset = Math.Max(offset, nextNode.EffectiveSideElevation() - nextNode.InvertElevation);
			}
			else
			{
				offset = Math.Max(offset, nextNode.TopElevation - nextNode.InvertElevation);
			}
		}
		return offset;
	}

	public void DrawBackground(Graphics graphics)
	{
		// Falls back to the main form's hydraulic panel when no host is set yet.
		if (Host == null)
		{
			Host = MainForm.HydraulicPanel;
		}
		if (graphics == null)
		{
			return;
		}
		// The white fill happens before every later early return, so the area is cleared even when
		// nothing else is drawn.
		graphics.FillRectangle(Brushes.White, bounds);
		if (Host.Rendering && !HasPreviewSegments)
		{
			return;
		}
		if (linePen == null)
		{
			EnsureDrawingTools();
		}
		linePen.Width = 1f;
		if (IsCollecting)
		{
			if (Host.IsExporting)
			{
				return;
			}
			// In collecting mode the border is skipped while exporting or when gclass96_1 has
			// exactly one entry.
			if (Host.gclass96_1.Length == 1)
			{
				return;
			}
			linePen.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder;
			graphics.DrawRectangle(linePen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
		}
		else if (HasPreviewSegments)
		{
			linePen.Color = Host.gridColor;
			graphics.DrawRectangle(linePen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
		}
		else if (gclass91_0 == null)
		{
			string message = Localizer2.GetLocalizedString("5969");
			Font font = new Font("Arial", 7f);
			if (Host.NoteFont != null)
			{
				font = Host.NoteFont;
			}
			float x = graphics.MeasureString(message, font).Width;
			// Centres the text horizontally: bounds width 300, text width 100 and X 10 give x 110.
			x = (bounds.Width - x) / 2f + bounds.X;
			float y = bounds.Height / 2f + bounds.Y;
			fillBrush.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText;
			graphics.DrawString(message, font, fillBrush, new PointF(x, y));
		}
	}

	/// <summary>
	/// Checks each conduit against the project, requiring its upstream node to be one end of the
	/// link and its downstream node the other end. A missing link, a missing node or a mismatch
	/// breaks out early, which leaves i below Count and triggers ResetChart. Pairs with a
	/// hidden-label node or a vmethod_0 conduit are skipped.
	/// </summary>
	internal void ValidateProfileLinks()
	{
		TBaseProject project = MainForm.GetActiveProject();
		if (project == null || Indices.Count == 0)
		{
			return;
		}
		try
		{
			int i;
			for (i = 1; i < Indices.Count; i += 2)
			{
				ConduitLink conduit = Conduits[Indices[i]];
				NodeElevationData node = Nodes[Indices[i - 1]];
				if (node.IsLabelHidden() || conduit.vmethod_0())
				{
					continue;
				}
				TLink link = project.FindLinkInAnyList(conduit.string_0);
				if (link == null)
				{
					break;
				}
				TBaseNode baseNode = project.FindNodeInAnyList(node.string_0);
				if (baseNode == null)
				{
					break;
				}
				// reversed means the list runs from Node2 to Node1, so the downstream node must
				// then match Node1.
				bool reversed = false;
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(baseNode.ID, link.Node1))
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(baseNode.ID, link.Node2))
					{
						break;
					}
					reversed = true;
				}
				node = Nodes[Indices[i + 1]];
				baseNode = project.FindNodeInAnyList(node.string_0);
				if (baseNode == null)
				{
					break;
				}
				if (reversed)
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(baseNode.ID, link.Node1))
					{
						break;
					}
				}
				else if (!AppHelpers.EqualsIgnoreCaseTrimmed(baseNode.ID, link.Node2))
				{
					break;
				}
			}
			if (i < Indices.Count)
			{
				ResetChart();
			}
		}
		catch (Exception ex)
		{
			// Any exception resets the chart and reports the error in a dialog.
			ResetChart();
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	public void RenderProfile(Graphics graphics)
	{
		HasPendingLayout = false;
		if (gclass96_0 != null)
		{
			gclass96_0.HasPendingLayout = false;
		}
		try
		{
			// These display flags are cleared at the start of every frame.
			IsGridVisible = (IsLegendShown = false);
			IsAxisLabelled = (IsEndDraggable = (IsSeriesShown = false));
			EnsureDrawingTools();
			if (gclass91_0 == null || graphics == null)
			{
				DrawBackground(graphics);
				return;
			}
			if (!Host.Visible && Host.IsPlaying)
			{
				return;
			}
			// A count mismatch means the sections no longer match the data, so the chart is reset
			// and this frame is skipped.
			if (PointCount != gclass91_0.Length)
			{
				ResetChart();
				return;
			}
			int timeStep = Host.AnimateControl.GetCurrentValue();
			// TryGetSeriesValue may replace timeStep through ref. If it fails, playback stops and
			// nothing is drawn.
			if (Host.gclass93_0.Timestamps != null && !Host.TryGetSeriesValue(MainForm.gclass1_0.string_108, ref timeStep))
			{
				if (Host.IsPlaying)
				{
					Host.IsPlaying = false;
				}
				return;
			}
			if (Host.IsNoTimeMode())
			{
				timeStep = 0;
			}
			DrawBackground(graphics);
			UpdateClipRegions(graphics);
			// Clipping to bounds shrunk by one pixel keeps later layers off the border that
			// DrawBackground drew.
			graphics.SetClip(clipBounds);
			fillBrush.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.WindowText;
			DrawTitles(graphics, bounds, fillBrush);
			DrawLegends(graphics);
			// Computed once per frame and used as the gradient direction of the ground fill.
			float angle = ComputeOverallAngle();
			DrawGroundFill(graphics, angle);
			if (!HasPreviewSegments)
			{
				DrawRulers(graphics);
			}
			if (Enabled && !HasPreviewSegments)
			{
				if (LegendOnSide)
				{
					DrawTextVertically(graphics, timeStep);
				}
				else
				{
					DrawTextHorizontally(graphics, timeStep);
				}
			}
			if (HasPreviewSegments)
			{
				DrawOverviewWater(graphics, timeStep);
			}
			else
			{
				DrawWater(graphics, timeStep);
			}
			DrawDemLayer(graphics);
			if (!HasPreviewSegments)
			{
				DrawOverbanks(graphics);
			}
			DrawFilledCircular(graphics);
			if (!HasPreviewSegments)
			{
				DrawNodes(graphics, timeStep);
			}
			Renderer.DrawLabels(graphics);
			DrawCrossLinks(graphics);
			if (!HasPreviewSegments)
			{
				DrawMaxElevations(graphics, timeStep);
			}
			if (!HasPreviewSegments)
			{
				DrawEglLine(graphics, timeStep);
			}
			if (!HasPreviewSegments)
			{
				DrawHglScenario(graphics, timeStep);
			}
			if (!HasPreviewSegments)
			{
				DrawObservedHeads(graphics, timeStep);
			}
			if (HasPreviewSegments)
			{
				DrawZoomBox(graphics);
			}
			// A selected node is highlighted in preference to a selected link. A hover item is
			// drawn as a link when HoverState is set and as a node otherwise, skipping the item
			// already highlighted.
			if (this != Host.GetCurrentProfile() || Host.IsLegendShown())
			{
				if (!HasPreviewSegments)
				{
					if (!string.IsNullOrEmpty(Host.LastNodeId))
					{
						DrawHotNode(graphics, Host.LastNodeId, true);
					}
					else if (!string.IsNullOrEmpty(Host.LastElementId))
					{
						DrawHotLink(graphics, Host.LastElementId, true);
					}
					if (!string.IsNullOrEmpty(Host.HoverItemName))
					{
						if (Host.HoverState && Host.HoverItemName != Host.LastElementId)
						{
							DrawHotLink(graphics, Host.HoverItemName, false);
						}
						else if (Host.HoverItemName != Host.LastNodeId)
						{
							DrawHotNode(graphics, Host.HoverItemName, false);
						}
					}
				}
			}
			if (ShouldDrawOverlay())
			{
				gclass96_0.RenderProfile(graphics);
			}
			if (!HasPreviewSegments && GetProfile().ShowKeymap)
			{
				LegendPlacer.Draw(graphics);
			}
		}
		catch (Exception ex)
		{
			DrawErrorText(graphics, ex.Message, "RefreshProfile");
		}
		finally
		{
			// Runs even after an error, so the caller's Graphics is left unclipped.
			graphics?.ResetClip();
		}
	}

	private void UpdateClipRegions(Graphics graphics)
	{
		// clipBounds is bounds inset by one pixel per side; InnerBounds combines that width with
		// the plot's vertical extent.
		RectangleF inner = bounds;
		inner.Inflate(-1f, -1f);
		clipBounds = inner;
		OuterBounds = new RectangleF(MarginLeft, PlotTop, PlotRight - MarginLeft, PlotBottom - PlotTop);
		InnerBounds = new RectangleF(inner.X, OuterBounds.Y, inner.Width, OuterBounds.Height);
	}

	internal bool ShouldDrawOverlay()
	{
		// The overlay is drawn only outside preview mode, with a custom range, with the panel
		// option on, and when it fits.
		if (!HasPreviewSegments && HasCustomRange() && Host.IsPanelOptionOn())
		{
			return FitsParentView();
		}
		return false;
	}

	private void EnsureDrawingTools()
	{
		if (fillBrush == null)
		{
			fillBrush = new SolidBrush(Color.Black);
		}
		if (linePen == null)
		{
			linePen = new Pen(Color.Black);
		}
	}

	internal bool FitsParentView()
	{
		if (gclass96_0 == null)
		{
			return false;
		}
		// The plot must be at least 20 pixels wider and taller than the overlay. A 300-pixel plot
		// and a 290-pixel overlay fail, because 280 < 290.
		if (PlotRight - MarginLeft - 20f < gclass96_0.bounds.Width)
		{
			return false;
		}
		if (PlotBottom - PlotTop - 20f < gclass96_0.bounds.Height)
		{
			return false;
		}
		return true;
	}

	private void DrawErrorText(Graphics graphics, string message, string source)
	{
		if (graphics != null)
		{
			Font font = new Font("Small Fonts", 7f);
			EnsureDrawingTools();
			fillBrush.Color = Color.Red;
			string s = $"{source}: {message}";
			graphics.DrawString(s, font, fillBrush, 5f + bounds.X, 5f + bounds.Y);
		}
	}

	private float ComputeOverallAngle()
	{
		try
		{
			// Takes the arctangent of the crown-row difference over the x distance between the
			// first and last sections, converted from radians to degrees. A 50-pixel rise over 50
			// pixels gives 45, so the method returns 135 or 45.
			float angle = (float)Math.Atan((float)Math.Abs(gclass91_0[0].MinOffset - gclass91_0[PointCount - 1].MinOffset) / (float)Math.Abs(gclass91_0[0].OriginX - gclass91_0[PointCount - 1].OriginX));
			angle = (float)((double)angle * 57.295779513082323);
			// A first section higher on screen than the last yields an angle above 90.
			if (gclass91_0[0].MinOffset < gclass91_0[PointCount - 1].MinOffset)
			{
				return 90f + angle;
			}
			return 90f - angle;
		}
		catch
		{
			return 0f;
		}
	}

	/// <summary>
	/// Applies the same formula to the end nodes' series values at timeStep, using Flows in preview
	/// and Depths otherwise. It falls back to the crown angle when either end has no series, and
	/// returns 0 on any exception.
	/// </summary>
	private float ComputeSegmentAngle(int timeStep)
	{
		try
		{
			NodeElevationData firstNode = Nodes[gclass91_0[0].ItemIndex];
			NodeElevationData lastNode = Nodes[gclass91_0[PointCount - 1].ItemIndex];
			if (firstNode.HasSeries && lastNode.HasSeries)
			{
				float firstValue;
				float lastValue;
				if (HasPreviewSegments)
				{
					firstValue = firstNode.Flows[timeStep];
					lastValue = lastNode.Flows[timeStep];
				}
				else
				{
					firstValue = firstNode.Depths[timeStep];
					lastValue = lastNode.Depths[timeStep];
				}
				float angle = (float)Math.Atan((float)Math.Abs(firstValue - lastValue) / (float)Math.Abs(gclass91_0[0].OriginX - gclass91_0[PointCount - 1].OriginX));
				angle = (float)((double)angle * 57.295779513082323);
				if (firstValue < lastValue)
				{
					return 90f + angle;
				}
				return 90f - angle;
			}
			return ComputeOverallAngle();
		}
		catch
		{
			return 0f;
		}
	}

	private RectangleF SetClipToPlot(Graphics graphics)
	{
		RectangleF plotRect = new RectangleF(MarginLeft, PlotTop, PlotRight - MarginLeft, PlotBottom - PlotTop);
		// Returns the clip in force before the call so the caller can restore it.
		RectangleF previousClip = graphics.ClipBounds;
		graphics.SetClip(plotRect);
		return previousClip;
	}

	private void DrawGroundFill(Graphics graphics, float angle)
	{
		// Nothing is drawn when IsEpanetEngine is true.
		if (MainForm.IsEpanetEngine())
		{
			return;
		}
		graphics.SetClip(OuterBounds);
		// Declared outside the try so the finally block can dispose it; the finally also restores
		// clipBounds after the GroundFillOn early return.
		LinearGradientBrush linearGradientBrush = null;
		try
		{
			if (!GetProfile().GroundFillOn)
			{
				return;
			}
			Color color = Color.FromArgb(215, 198, 198);
			Color color2 = Color.FromArgb(228, 220, 220);
			Color color3 = Color.FromArgb(125, 96, 96);
			if (Host.IsCompressing())
			{
				color = Color.FromArgb(131, 104, 104);
			}
			List<PointF> outline = BuildGroundOutline(out float minY, out bool _);
			// These two points at PlotBottom, under the last and first sections, close the outline
			// into a polygon that reaches the plot floor.
			outline.Add(new PointF(gclass91_0[PointCount - 1].OriginX, PlotBottom));
			outline.Add(new PointF(gclass91_0[0].OriginX, PlotBottom));
			RectangleF fillRect = new RectangleF(MarginLeft, minY, PlotRight - MarginLeft, (float)Math.Abs(PlotBottom - minY));
			// LinearGradientBrush rejects an empty rectangle, so a zero-height area falls back to
			// the solid colour.
			if (GetProfile().GradientFillOn && fillRect.Width > 0f && fillRect.Height > 0f)
			{
				linearGradientBrush = new LinearGradientBrush(fillRect, color2, color3, angle);
				graphics.FillPolygon(linearGradientBrush, outline.ToArray());
			}
			else
			{
				fillBrush.Color = color;
				graphics.FillPolygon(fillBrush, outline.ToArray());
			}
			// Fills conduit interiors white over the ground, then draws the ground lines on top.
			FillGroundSegments(graphics);
			DrawProfileLines(graphics);
		}
		catch (Exception ex)
		{
			DrawErrorText(graphics, ex.Message, "Draw Ground");
		}
		finally
		{
			linearGradientBrush?.Dispose();
			graphics.SetClip(clipBounds);
		}
	}

	/// <summary>
	/// Each section contributes its top polyline, else its base polyline, else one point at its top
	/// row, or at its invert row when the node's label is hidden. minY starts at PlotBottom and
	/// tracks the highest point on screen. nodeIndex 0 is never treated as hidden.
	/// </summary>
	private List<PointF> BuildGroundOutline(out float minY, out bool hasHiddenNode)
	{
		List<PointF> outline = new List<PointF>();
		minY = PlotBottom;
		hasHiddenNode = false;
		for (int i = 0; i < PointCount; i++)
		{
			ProfileSection section = gclass91_0[i];
			if (section.TopPoints != null)
			{
				section.AppendTopPoints(outline);
				if (section.PreviousValue < minY)
				{
					minY = section.PreviousValue;
				}
				continue;
			}
			if (section.BasePoints != null)
			{
				section.AppendBasePoints(outline);
				if (section.PreviousValue < minY)
				{
					minY = section.PreviousValue;
				}
				continue;
			}
			float y;
			int nodeIndex = section.ItemIndex;
			if (nodeIndex > 0 && nodeIndex < Nodes.Count && Nodes[nodeIndex].IsLabelHidden())
			{
				y = section.MaxValue;
				hasHiddenNode = true;
			}
			else
			{
				y = section.Width;
			}
			outline.Add(new PointF(section.OriginX, y));
			if (y < minY)
			{
				minY = y;
			}
		}
		return outline;
	}

	/// <summary>
	/// Collects consecutive sections that fail IsLinkedValid into one polygon along their invert
	/// rows. Each run is filled when a valid section or the end of the list closes it, after
	/// CollectLeftEdge is called with the run's last index.
	/// </summary>
	private void FillGroundSegments(Graphics graphics)
	{
		PathState state = default(PathState);
		state.Owner = this;
		state.Points = new List<PointF>();
		fillBrush.Color = Color.White;
		for (int i = 0; i < PointCount - 1; i++)
		{
			if (gclass91_0[i].IsLinkedValid(Conduits))
			{
				if (state.Points.Count > 0)
				{
					CollectLeftEdge(i - 1, ref state);
					graphics.FillPolygon(fillBrush, state.Points.ToArray());
					state.Points.Clear();
				}
				continue;
			}
			state.Points.Add(new PointF(gclass91_0[i].OriginX, gclass91_0[i].OriginY));
			state.Points.Add(new PointF(gclass91_0[i + 1].OriginX, gclass91_0[i + 1].TargetY));
		}
		CollectLeftEdge(PointCount - 2, ref state);
		if (state.Points.Count > 0)
		{
			graphics.FillPolygon(fillBrush, state.Points.ToArray());
		}
	}

	private void DrawProfileLines(Graphics graphics)
	{
		linePen.Color = Host.gridColor;
		linePen.Width = Host.markerSize;
		// Walks the conduits right to left and skips bool_0 and vmethod_0 ones. It uses the base
		// polyline when one is valid and built, and otherwise a straight line between the two top
		// rows.
		for (int i = PointCount - 1; i > 0; i--)
		{
			ConduitLink conduit = Conduits[gclass91_0[i - 1].LinkIndex];
			if (!conduit.bool_0 && !conduit.vmethod_0())
			{
				if (conduit.class156_0.GetIsValid() && gclass91_0[i - 1].BasePoints != null)
				{
					gclass91_0[i - 1].DrawBase(graphics, linePen);
				}
				else
				{
					graphics.DrawLine(linePen, new PointF(gclass91_0[i].OriginX, gclass91_0[i].Width), new PointF(gclass91_0[i - 1].OriginX, gclass91_0[i - 1].Width));
				}
			}
		}
		int index = PointCount - 1;
		float x = gclass91_0[index].OriginX;
		// Vertical edges at both ends run from the end sections' invert rows down to the plot
		// floor.
		graphics.DrawLine(linePen, x, gclass91_0[index].TargetY, x, PlotBottom);
		index = 0;
		x = gclass91_0[index].OriginX;
		graphics.DrawLine(linePen, x, gclass91_0[index].OriginY, x, PlotBottom);
	}

	private void DrawDemLayer(Graphics graphics)
	{
		// The dashed DEM lines need both ground fill and a named DEM layer. The previous dash
		// style is restored afterwards.
		if (!GetProfile().GroundFillOn || string.IsNullOrEmpty(GetProfile().DEMLayer))
		{
			return;
		}
		PrepareDashedPen(out DashStyle previousStyle);
		for (int i = PointCount - 1; i > 0; i--)
		{
			if (Conduits[gclass91_0[i - 1].LinkIndex].class156_0.GetIsValid() && gclass91_0[i - 1].BasePoints != null)
			{
				gclass91_0[i - 1].DrawBase(graphics, linePen);
			}
		}
		linePen.DashStyle = previousStyle;
	}

	private void PrepareDashedPen(out DashStyle previousStyle)
	{
		previousStyle = linePen.DashStyle;
		linePen.DashStyle = DashStyle.Dash;
		linePen.Color = Color.FromArgb(145, 76, 23);
		if (GetProfile().UseHGLThickLine)
		{
			// The width follows UseHGLThickLine and is doubled for export.
			linePen.Width = Host.markerOffset;
		}
		else
		{
			linePen.Width = Host.markerSize;
		}
		if (Host.IsExporting)
		{
			linePen.Width *= 2f;
		}
	}

	internal Pen ResolvePen()
	{
		linePen.Width = Host.markerSize;
		if (Host.IsExporting)
		{
			linePen.Color = Color.Gray;
		}
		else
		{
			linePen.Color = Host.gridColor;
		}
		return linePen;
	}

	private void DrawRulers(Graphics graphics)
	{
		try
		{
			if (!GetProfile().RulerOn)
			{
				return;
			}
			linePen.Width = Host.markerSize;
			if (Host.IsExporting)
			{
				linePen.Color = Color.Gray;
			}
			else
			{
				linePen.Color = Color.FromArgb(168, 168, 168);
			}
			float lastLabelY = PlotBottom + Host.gridLeft;
			SizeF textSize = new SizeF(0f, 0f);
			linePen.DashStyle = DashStyle.Dash;
			float lastLabelRight = 0f;
			float gap = 6f * Host.axisOffset;
			int tickCount = XTickCount;
			// An extra tick is added when it still fits, with a label gap to spare, inside
			// PlotRight.
			if (MarginLeft + EndX * (float)tickCount + gap < PlotRight)
			{
				tickCount++;
			}
			for (int i = 0; i < tickCount; i++)
			{
				float value = ViewLeft * (float)i;
				float x = MarginLeft + EndX * (float)i;
				graphics.DrawLine(linePen, x, PlotTop, x, PlotBottom);
				string text = string.Empty + value;
				textSize = graphics.MeasureString(text, Host.NoteFont);
				float textX = x - textSize.Width / 2f;
				// A label that would start inside the previous label plus gap is skipped. With a
				// gap of 12, a label drawn at textX 90 and 20 wide sets lastLabelRight to 122, so
				// the next label at 140 is drawn.
				if (!(textX < lastLabelRight))
				{
					lastLabelRight = textX + textSize.Width + gap;
					if (Host.IsExporting)
					{
						graphics.DrawString(text, Host.NoteFont, Brushes.Black, textX, PlotBottom + 2f * Host.axisOffset);
					}
					else
					{
						graphics.DrawString(text, Host.NoteFont, Brushes.Gray, textX, PlotBottom + 2f * Host.axisOffset);
					}
				}
			}
			gap = 2f * Host.axisOffset;
			if (GetProfile().FitToXAxis)
			{
				gap = 6f * Host.axisOffset;
			}
			float labelX = PlotRight + gap;
			for (int j = 0; j < YTickCount; j++)
			{
				float value = NodeGridOriginY + Depth * (float)j;
				float y = PlotBottom - Padding * (float)j;
				graphics.DrawLine(linePen, MarginLeft, y, PlotRight, y);
				float textY = y - Host.gridLeft / 2f;
				// Horizontal labels go upward from the floor, and one is dropped when it would
				// overlap the last label drawn. lastLabelY starts at PlotBottom + gridLeft so the
				// floor label always fits.
				if (!(textY + Host.gridLeft >= lastLabelY))
				{
					lastLabelY = textY;
					if (Host.IsExporting)
					{
						graphics.DrawString(string.Empty + value, Host.NoteFont, Brushes.Black, labelX, textY);
					}
					else
					{
						graphics.DrawString(string.Empty + value, Host.NoteFont, Brushes.Gray, labelX, textY);
					}
				}
			}
			linePen.DashStyle = DashStyle.Solid;
			if (Host.IsExporting)
			{
				linePen.Width = Host.markerOffset;
			}
			else
			{
				linePen.Width = Host.markerOffset / 2f;
			}
			linePen.Color = Host.gridColor;
			// A solid frame is drawn around the plot after the dashed grid.
			graphics.DrawLine(linePen, MarginLeft, PlotBottom, PlotRight, PlotBottom);
			graphics.DrawLine(linePen, PlotRight, PlotBottom, PlotRight, PlotTop);
			graphics.DrawLine(linePen, PlotRight, PlotTop, MarginLeft, PlotTop);
			graphics.DrawLine(linePen, MarginLeft, PlotTop, MarginLeft, PlotBottom);
		}
		catch (Exception ex)
		{
			DrawErrorText(graphics, ex.Message, "draw rulers");
		}
		finally
		{
			// Resets the dash style even after an error, because linePen is shared with the other
			// drawing methods.
			linePen.DashStyle = DashStyle.Solid;
		}
	}
}
