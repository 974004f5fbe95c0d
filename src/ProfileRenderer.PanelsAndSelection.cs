/*
 * Hit-tests the drag handles of the segment at ReservedIndex, converts a pixel position back to a
 * value, and measures how far a node label must clear its connected conduits. It also saves and
 * reloads the current node/conduit selection, and places the panel held in gclass96_0.bounds in
 * one of four regions of the plot. For the preview chart gclass96_1, it maps the mouse X to a
 * window of segments. Most methods share the gclass91_0 point array, which is ordered by OriginX,
 * together with Indices, Nodes and Conduits. Calls come in pairs: SaveSelection before
 * ApplySelection, DisableGradientFill before RestoreGradientFill, and ShowPreviewAt sets the
 * HasPendingLayout flag that UpdateSelectionRange needs.
 */
using System;
using PCSWMM;
using PCSWMM.Profile;
using PCSWMM.User_Controls;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class ProfileRenderer
{
	/// <summary>
	/// Tests a square hit box 6 px wide, with inclusive edges, centred halfway along segment
	/// ReservedIndex. The box is at the midpoint between the start point's MinB and the end point's
	/// MinA. For example, OriginX 100 and 140 put handleX at 120, so mouse X from 117 to 123 hits.
	/// </summary>
	internal bool HitTestMiddleHandle(int mouseX, int mouseY)
	{
		if (gclass91_0 == null)
		{
			return false;
		}
		// The segment needs both of its end points, so ReservedIndex + 1 must also be a valid
		// index.
		if (ReservedIndex >= 0 && ReservedIndex + 1 < gclass91_0.Length)
		{
			if (!IsLegendShown)
			{
				return false;
			}
			float handleX = gclass91_0[ReservedIndex].OriginX + (gclass91_0[ReservedIndex + 1].OriginX - gclass91_0[ReservedIndex].OriginX) / 2f;
			float handleY = (gclass91_0[ReservedIndex].MinB + (gclass91_0[ReservedIndex + 1].MinA - gclass91_0[ReservedIndex].MinB) / 2f);
			if (!((float)mouseX < handleX - 3f) && (float)mouseX <= handleX + 3f && !((float)mouseY < handleY - 3f) && (float)mouseY <= handleY + 3f)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Places the handle at the start point's MinB, lowered by half the link's float_1 scaled by
	/// OverbankScale and truncated to whole pixels. For example, float_1 2.5 and scale 10 give
	/// 12.5, so the handle sits 12 px below MinB.
	/// </summary>
	internal bool HitTestStartHandle(int mouseX, int mouseY)
	{
		if (gclass91_0 == null)
		{
			return false;
		}
		// Only the start point is read here, so unlike the other handle tests this one accepts
		// ReservedIndex as the last point.
		if (ReservedIndex >= 0 && ReservedIndex < gclass91_0.Length)
		{
			if (!IsSeriesShown)
			{
				return false;
			}
			ConduitLink link = GetLinkOfSegment(ReservedIndex);
			// No handle is offered when the segment has no link or when its vmethod_0 returns
			// true.
			if (link != null && !link.vmethod_0())
			{
				double depth = link.float_1;
				float handleX = gclass91_0[ReservedIndex].OriginX;
				float handleY = gclass91_0[ReservedIndex].MinB + (int)(depth * (double)OverbankScale / 2.0);
				if (!((float)mouseX < handleX - 3f) && (float)mouseX <= handleX + 3f && !((float)mouseY < handleY - 3f) && (float)mouseY <= handleY + 3f)
				{
					return true;
				}
				return false;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Mirrors HitTestStartHandle at the segment's end point, measured from that point's MinA, and
	/// is gated by IsEndDraggable instead of IsSeriesShown.
	/// </summary>
	internal bool HitTestEndHandle(int mouseX, int mouseY)
	{
		if (gclass91_0 == null)
		{
			return false;
		}
		if (ReservedIndex >= 0 && ReservedIndex + 1 < gclass91_0.Length)
		{
			if (!IsEndDraggable)
			{
				return false;
			}
			ConduitLink link = GetLinkOfSegment(ReservedIndex);
			if (link != null && !link.vmethod_0())
			{
				double depth = link.float_1;
				float handleX = gclass91_0[ReservedIndex + 1].OriginX;
				float handleY = gclass91_0[ReservedIndex + 1].MinA + (int)(depth * (double)OverbankScale / 2.0);
				if (!((float)mouseX < handleX - 3f) && (float)mouseX <= handleX + 3f && !((float)mouseY < handleY - 3f) && (float)mouseY <= handleY + 3f)
				{
					return true;
				}
				return false;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Offers the handle only when both IsEndDraggable and IsSeriesShown hold.
	/// </summary>
	internal bool HitTestCenterHandle(int mouseX, int mouseY)
	{
		if (gclass91_0 == null)
		{
			return false;
		}
		if (ReservedIndex >= 0 && ReservedIndex + 1 < gclass91_0.Length)
		{
			if (IsEndDraggable && IsSeriesShown)
			{
				ConduitLink link = GetLinkOfSegment(ReservedIndex);
				if (link != null && !link.vmethod_0())
				{
					double depth = link.float_1;
					float handleX = gclass91_0[ReservedIndex].OriginX + (gclass91_0[ReservedIndex + 1].OriginX - gclass91_0[ReservedIndex].OriginX) / 2f;
					// The offset uses integer division, so float_1 2.5 at scale 10 gives (int)28.0
					// / 2 = 14 px below the segment's midpoint height.
					float handleY = gclass91_0[ReservedIndex].MinB + (gclass91_0[ReservedIndex + 1].MinA - gclass91_0[ReservedIndex].MinB) / 2f + (int)(depth * (double)OverbankScale + 3.0) / 2;
					if (!((float)mouseX < handleX - 3f) && (float)mouseX <= handleX + 3f && !((float)mouseY < handleY - 3f) && (float)mouseY <= handleY + 3f)
					{
						return true;
					}
					return false;
				}
				return false;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Inverts the vertical scale. With BaseY 100, ConduitLegendBottom 50 and OverbankScale 10,
	/// pixel 80 gives 100 - 3 = 97. A scale of zero or less returns 0 rather than dividing by it.
	/// </summary>
	public float GetValueAtX(int pixel)
	{
		float result = 0f;
		if (OverbankScale > 0f)
		{
			result = BaseY - ((float)pixel - ConduitLegendBottom) / OverbankScale;
		}
		return result;
	}

	public double GetLabelExtent(bool aboveInvert)
	{
		// Both branches compute HotIndex * 2 + startIndex. For example, HotIndex 3 with startIndex
		// 2 gives position 8 in Indices.
		int position;
		if (startIndex == 0)
		{
			position = HotIndex * 2;
		}
		else
		{
			position = HotIndex * 2 + startIndex;
		}
		return GetNodeExtent(position, aboveInvert);
	}

	/// <summary>
	/// The entry at position indexes Nodes, and its neighbours at position ± 1 index Conduits.
	/// Returns the largest extent over the previous conduit, the next conduit and every link in
	/// node.Links. A conduit found in more than one of these is harmless, because only the maximum
	/// is kept.
	/// </summary>
	public double GetNodeExtent(int position, bool aboveInvert)
	{
		double result = 0.0;
		// A position past the end, a null node or a hidden label all give 0.
		if (position >= Indices.Count)
		{
			return result;
		}
		NodeElevationData node = Nodes[Indices[position]];
		if (node != null && !node.IsLabelHidden())
		{
			bool hasValidConduits = MainForm.HasValidConduits();
			if (position > 0)
			{
				ConduitLink link = Conduits[Indices[position - 1]];
				double extent = GetSegmentExtent(hasValidConduits, aboveInvert, link, node);
				if (extent > result)
				{
					result = extent;
				}
			}
			if (position < Indices.Count - 1)
			{
				ConduitLink link = Conduits[Indices[position + 1]];
				double extent = GetSegmentExtent(hasValidConduits, aboveInvert, link, node);
				if (extent > result)
				{
					result = extent;
				}
			}
			for (int i = 0; i < node.Links.Count; i++)
			{
				ConduitLink link = node.Links[i];
				double extent = GetSegmentExtent(hasValidConduits, aboveInvert, link, node);
				if (extent > result)
				{
					result = extent;
				}
			}
			return result;
		}
		return result;
	}

	/// <summary>
	/// Which end of the link touches the node is decided by comparing link.string_4 with
	/// node.string_0, ignoring case and surrounding spaces. A match reads float_2/float_4,
	/// otherwise float_3/float_5 is used.
	/// </summary>
	private double GetSegmentExtent(bool useDepths, bool aboveInvert, ConduitLink link, NodeElevationData node)
	{
		// The EPANET engine skips all end-of-link handling and returns float_1 alone.
		if (MainForm.IsEpanetEngine())
		{
			return link.float_1;
		}
		// Links whose vmethod_0 returns true add no extent.
		if (link.vmethod_0())
		{
			return 0.0;
		}
		double result;
		if (useDepths)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(link.string_4, node.string_0))
			{
				result = link.float_1 + link.float_2;
			}
			else
			{
				result = link.float_1 + link.float_3;
			}
		}
		else if (aboveInvert)
		{
			// Measures from the node invert to the top of the link. For example, float_4 102,
			// InvertElevation 100 and float_1 1.5 give 3.5.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(link.string_4, node.string_0))
			{
				result = link.float_4 - node.InvertElevation + link.float_1;
			}
			else
			{
				result = link.float_5 - node.InvertElevation + link.float_1;
			}
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(link.string_4, node.string_0))
		{
			// Without depths or aboveInvert, the extent is the node's TopElevation minus the
			// link's elevation at that end.
			result = node.TopElevation - link.float_4;
		}
		else
		{
			result = node.TopElevation - link.float_5;
		}
		return result;
	}

	/// <summary>
	/// Snapshots the current profile settings into ProfileCopy, which is created on first use.
	/// ExportFileName becomes the first and last node names joined by a comma, and LabelBuffer gets
	/// a fresh list. ApplySelection later uses all three.
	/// </summary>
	internal void SaveSelection()
	{
		// Cleared first, so a selection whose end nodes are out of range leaves it empty and
		// ApplySelection will then do nothing.
		ExportFileName = string.Empty;
		if (ProfileCopy == null)
		{
			ProfileCopy = new ProfileProperties(null);
		}
		ProfileCopy.CopySettingsFrom(GetProfile(), true, true);
		LabelBuffer = new global::System.Collections.Generic.List<string>();
		if (Indices.Count > 1 && Nodes != null)
		{
			int firstIndex = Indices[0];
			int lastIndex = Indices[Indices.Count - 1];
			if (firstIndex >= 0 && firstIndex < Nodes.Count && lastIndex >= 0 && lastIndex < Nodes.Count)
			{
				ExportFileName = Nodes[firstIndex].string_0 + "," + Nodes[lastIndex].string_0;
			}
		}
		// With one or no positions, or no conduit list, LabelBuffer stays empty.
		if (Indices.Count <= 1 || Conduits == null)
		{
			return;
		}
		int i = 0;
		// Stores string_0 of every conduit in Conduits, not just those between startIndex and
		// endIndex.
		while (i < Conduits.Count)
		{
			LabelBuffer.Add(Conduits[i].string_0);
			i++;
		}
	}

	/// <summary>
	/// Makes this renderer the host's current profile before loading. It tries the saved link names
	/// with the saved settings first. If LoadLinkIds reports failure, it calls LoadInputFile with
	/// the node pair string.
	/// </summary>
	internal void ApplySelection()
	{
		if (string.IsNullOrEmpty(ExportFileName))
		{
			return;
		}
		string[] names = null;
		if (LabelBuffer != null)
		{
			names = LabelBuffer.ToArray();
		}
		Host.SetCurrentProfile(this);
		if (!MainForm.gclass34_0.LoadLinkIds(names, false, null, ProfileCopy))
		{
			MainForm.LoadInputFile(ExportFileName, AppConstants.SaveMenuLabel + "," + AppConstants.SaveMenuLabel);
		}
	}

	/// <summary>
	/// True when the start/end pair does not span all of Indices. For example, with 5 entries, 0..4
	/// gives false but 2..4 gives true.
	/// </summary>
	internal bool HasCustomRange()
	{
		if (Indices != null && Indices.Count > 0 && (startIndex != 0 || endIndex != Indices.Count - 1))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Walks the points from the left while the horizontal room up to point i is no larger than the
	/// panel width, keeping the smallest Width value seen as the vertical limit. At the first point
	/// past the panel's right edge, the limit is interpolated between points i - 1 and i at that
	/// edge. The box is then shrunk on one axis to keep the panel's aspect ratio. For example, room
	/// 200 and a 160x100 panel want height 125. If the limit leaves only 90, the width becomes 90 *
	/// 160 / 100 = 144.
	/// </summary>
	private RectangleF GetLeftPanelBounds(RectangleF panel)
	{
		float limit = gclass91_0[0].Width;
		float available = 0f;
		int i;
		for (i = 1; i < gclass91_0.Length; i++)
		{
			available = gclass91_0[i].OriginX - MarginLeft - Host.PanelMargin;
			// If no point gives more room than the panel width, the loop ends with available set
			// to the room to the last point. With a single point it stays 0.
			if (!(available <= panel.Width))
			{
				float edgeX = MarginLeft + Host.PanelMargin + panel.Width;
				if (edgeX > gclass91_0[i - 1].OriginX && edgeX < gclass91_0[i].OriginX)
				{
					float interpolated = (gclass91_0[i].Width - gclass91_0[i - 1].Width) * (edgeX - gclass91_0[i - 1].OriginX) / (gclass91_0[i].OriginX - gclass91_0[i - 1].OriginX) + gclass91_0[i - 1].Width;
					if (interpolated < limit)
					{
						limit = interpolated;
					}
				}
				break;
			}
			if (gclass91_0[i].Width < limit)
			{
				limit = gclass91_0[i].Width;
			}
		}
		float height = limit - PlotTop - Host.PanelMargin;
		RectangleF result = new RectangleF(0f, 0f, available, height);
		height = available * panel.Height / panel.Width;
		if (height < result.Height)
		{
			result.Height = height;
		}
		else
		{
			result.Width = result.Height * panel.Width / panel.Height;
		}
		result.X = PlotBounds.Left + MarginLeft;
		result.Y = PlotBounds.Top + PlotTop;
		return result;
	}

	/// <summary>
	/// Mirror of GetLeftPanelBounds, walking leftward from the last point and measuring room back
	/// from PlotRight. The result is anchored at the plot's right edge.
	/// </summary>
	private RectangleF GetRightPanelBounds(RectangleF panel)
	{
		float limit = gclass91_0[gclass91_0.Length - 1].Width;
		float available = 0f;
		int i = gclass91_0.Length - 1;
		i--;
		while (i >= 0)
		{
			available = PlotRight - gclass91_0[i].OriginX - Host.PanelMargin;
			if (!(available <= panel.Width))
			{
				float edgeX = PlotRight - Host.PanelMargin - panel.Width;
				if (edgeX > gclass91_0[i].OriginX && edgeX < gclass91_0[i + 1].OriginX)
				{
					float interpolated = (gclass91_0[i + 1].Width - gclass91_0[i].Width) * (edgeX - gclass91_0[i].OriginX) / (gclass91_0[i + 1].OriginX - gclass91_0[i].OriginX) + gclass91_0[i].Width;
					if (interpolated < limit)
					{
						limit = interpolated;
					}
				}
				break;
			}
			if (gclass91_0[i].Width < limit)
			{
				limit = gclass91_0[i].Width;
			}
			i--;
		}
		float height = limit - PlotTop - Host.PanelMargin;
		RectangleF result = new RectangleF(0f, 0f, available, height);
		height = available * panel.Height / panel.Width;
		if (height < result.Height)
		{
			result.Height = height;
		}
		else
		{
			result.Width = result.Height * panel.Width / panel.Height;
		}
		result.X = PlotRight - available + PlotBounds.Left;
		result.Y = PlotTop + PlotBounds.Top;
		return result;
	}

	/// <summary>
	/// Same left-side walk as GetLeftPanelBounds, but over Height values, keeping the largest. The
	/// free height is measured up from PlotBottom, and the result is anchored at the left margin
	/// and at PlotBottom.
	/// </summary>
	private RectangleF GetTopPanelBounds(RectangleF panel)
	{
		float limit = gclass91_0[0].Height;
		float available = 0f;
		int i;
		for (i = 1; i < gclass91_0.Length; i++)
		{
			available = gclass91_0[i].OriginX - MarginLeft - Host.PanelMargin;
			if (!(available <= panel.Width))
			{
				float edgeX = MarginLeft + Host.PanelMargin + panel.Width;
				if (edgeX > gclass91_0[i - 1].OriginX && edgeX < gclass91_0[i].OriginX)
				{
					float interpolated = (gclass91_0[i].Height - gclass91_0[i - 1].Height) * (edgeX - gclass91_0[i - 1].OriginX) / (gclass91_0[i].OriginX - gclass91_0[i - 1].OriginX) + gclass91_0[i - 1].Height;
					if (interpolated > limit)
					{
						limit = interpolated;
					}
				}
				break;
			}
			if (gclass91_0[i].Height > limit)
			{
				limit = gclass91_0[i].Height;
			}
		}
		float height = PlotBottom - limit - Host.PanelMargin;
		RectangleF result = new RectangleF(0f, 0f, available, height);
		height = available * panel.Height / panel.Width;
		if (height < result.Height)
		{
			result.Height = height;
		}
		else
		{
			result.Width = result.Height * panel.Width / panel.Height;
		}
		result.X = MarginLeft + PlotBounds.Left;
		result.Y = PlotBottom - result.Height + PlotBounds.Top;
		return result;
	}

	/// <summary>
	/// Right-side walk over Height values, keeping the largest. The result is anchored at PlotRight
	/// and PlotBottom.
	/// </summary>
	private RectangleF GetBottomPanelBounds(RectangleF panel)
	{
		float limit = gclass91_0[gclass91_0.Length - 1].Height;
		float available = 0f;
		int i = gclass91_0.Length - 1;
		i--;
		while (i >= 0)
		{
			available = PlotRight - gclass91_0[i].OriginX - Host.PanelMargin;
			if (!(available <= panel.Width))
			{
				float edgeX = PlotRight - Host.PanelMargin - panel.Width;
				if (edgeX > gclass91_0[i].OriginX && edgeX < gclass91_0[i + 1].OriginX)
				{
					float interpolated = (gclass91_0[i + 1].Height - gclass91_0[i].Height) * (edgeX - gclass91_0[i].OriginX) / (gclass91_0[i + 1].OriginX - gclass91_0[i].OriginX) + gclass91_0[i].Height;
					if (interpolated > limit)
					{
						limit = interpolated;
					}
				}
				break;
			}
			if (gclass91_0[i].Height > limit)
			{
				limit = gclass91_0[i].Height;
			}
			i--;
		}
		float height = PlotBottom - limit - Host.PanelMargin;
		RectangleF result = new RectangleF(0f, 0f, available, height);
		height = available * panel.Height / panel.Width;
		if (height < result.Height)
		{
			result.Height = height;
		}
		else
		{
			result.Width = result.Height * panel.Width / panel.Height;
		}
		result.X = PlotRight - result.Width + PlotBounds.Left;
		result.Y = PlotBottom - result.Height + PlotBounds.Top;
		return result;
	}

	/// <summary>
	/// Sizes the panel, picks one of four regions for it (fixed by a checked host command, or
	/// chosen automatically), then shrinks the panel to fit and positions it there. Finally it
	/// clamps the position inside the plot, with an extra PanelMargin inset whenever RulerOn is
	/// set.
	/// </summary>
	private void LayoutPanels()
	{
		float fontScale = Host.GetFontScale();
		float minWidth = 160f * Host.axisOffset * fontScale;
		float minHeight = 100f * Host.axisOffset * fontScale;
		if (gclass91_0 == null)
		{
			return;
		}
		// Read before the bounds are resized below, so it reflects the panel's previous width.
		double threshold = gclass96_0.bounds.Width * 1.2;
		SizeF plotSize = new SizeF(PlotRight - MarginLeft, PlotBottom - PlotTop);
		float width;
		float height;
		// Keeps the minimum 1.6 aspect ratio and sizes from a quarter of the limiting axis. For
		// example, an 800x400 plot at scale 1 has ratio 2, giving width 200 and height 125.
		if (plotSize.Width / plotSize.Height < minWidth / minHeight)
		{
			height = plotSize.Height * 0.25f;
			width = minWidth * height / minHeight;
		}
		else
		{
			width = plotSize.Width * 0.25f;
			height = minHeight * width / minWidth;
		}
		if (width < minWidth)
		{
			width = minWidth;
			height = minHeight;
		}
		RectangleF panel = new RectangleF(0f, 0f, width, height);
		RectangleF leftPanel = GetLeftPanelBounds(panel);
		RectangleF rightPanel = GetRightPanelBounds(panel);
		RectangleF topPanel = GetTopPanelBounds(panel);
		RectangleF bottomPanel = GetBottomPanelBounds(panel);
		LayerKind kind;
		if (Host.CommandEnd.Checked)
		{
			kind = LayerKind.Value0;
			panel = leftPanel;
		}
		else if (Host.CommandPause.Checked)
		{
			kind = LayerKind.Value1;
			panel = rightPanel;
		}
		else if (Host.CommandStep.Checked)
		{
			kind = LayerKind.Value2;
			panel = topPanel;
		}
		else if (Host.CommandLayers.Checked)
		{
			kind = LayerKind.Value3;
			panel = bottomPanel;
		}
		else
		{
			// Automatic mode takes the widest candidate region. Ties keep the earlier region in
			// the order left, right, top, bottom.
			panel = leftPanel;
			kind = LayerKind.Value0;
			if ((double)rightPanel.Width > (double)panel.Width)
			{
				panel = rightPanel;
				kind = LayerKind.Value1;
			}
			if ((double)topPanel.Width > (double)panel.Width)
			{
				panel = topPanel;
				kind = LayerKind.Value2;
			}
			if ((double)bottomPanel.Width > (double)panel.Width)
			{
				panel = bottomPanel;
				kind = LayerKind.Value3;
			}
		}
		// Shrinks in tenths of the excess over the minimum width, until the size fits the chosen
		// region or would drop below the minimum. For example, width 200 over a minimum of 160
		// gives step 4 and at most 10 reductions. No shrinking happens when the width is already
		// at the minimum.
		float step = (width - minWidth) / 10f;
		gclass96_0.bounds.Width = width;
		gclass96_0.bounds.Height = height;
		if (step > 0f)
		{
			while (panel.Width < width || panel.Height < height)
			{
				width -= step;
				height = minHeight * width / minWidth;
				if (width < minWidth || height < minHeight)
				{
					break;
				}
				gclass96_0.bounds.Width = width;
				gclass96_0.bounds.Height = height;
			}
		}
		if (Host.CommandEnd.Checked)
		{
			if (GetProfile().RulerOn)
			{
				gclass96_0.bounds.X = gclass91_0[0].OriginX + Host.PanelMargin;
				gclass96_0.bounds.Y = PlotTop + Host.PanelMargin;
			}
			else
			{
				gclass96_0.bounds.X = gclass91_0[0].OriginX;
				gclass96_0.bounds.Y = PlotTop;
			}
		}
		else if (Host.CommandPause.Checked)
		{
			if (GetProfile().RulerOn)
			{
				gclass96_0.bounds.X = PlotRight - gclass96_0.bounds.Width - Host.PanelMargin;
				gclass96_0.bounds.Y = PlotTop + Host.PanelMargin;
			}
			else
			{
				gclass96_0.bounds.X = PlotRight - gclass96_0.bounds.Width;
				gclass96_0.bounds.Y = PlotTop;
			}
		}
		else if (Host.CommandStep.Checked)
		{
			gclass96_0.bounds.X = gclass91_0[0].OriginX + Host.PanelMargin;
			gclass96_0.bounds.Y = PlotBottom - gclass96_0.bounds.Height - Host.PanelMargin;
		}
		else if (Host.CommandLayers.Checked)
		{
			gclass96_0.bounds.X = PlotRight - gclass96_0.bounds.Width - Host.PanelMargin;
			gclass96_0.bounds.Y = PlotBottom - gclass96_0.bounds.Height - Host.PanelMargin;
		}
		else
		{
			// The new size is tested at the old position. genum18_0 remembers the previous region
			// and switches to the new choice only when the panel fits none of the four regions and
			// the chosen region is wider than the threshold.
			if (!IsInside(gclass96_0.bounds, leftPanel) && !IsInside(gclass96_0.bounds, rightPanel) && !IsInside(gclass96_0.bounds, topPanel) && !IsInside(gclass96_0.bounds, bottomPanel) && (double)panel.Width > threshold)
			{
				genum18_0 = kind;
			}
			else
			{
				kind = genum18_0;
			}
			// A wide enough region wins. Otherwise the panel stays in the first region, checked
			// left, right, top then bottom, that still contains it.
			if ((double)panel.Width > threshold)
			{
				genum18_0 = kind;
			}
			else if (IsInside(gclass96_0.bounds, leftPanel))
			{
				genum18_0 = LayerKind.Value0;
			}
			else if (IsInside(gclass96_0.bounds, rightPanel))
			{
				genum18_0 = LayerKind.Value1;
			}
			else if (IsInside(gclass96_0.bounds, topPanel))
			{
				genum18_0 = LayerKind.Value2;
			}
			else if (IsInside(gclass96_0.bounds, bottomPanel))
			{
				genum18_0 = LayerKind.Value3;
			}
			if (genum18_0 == LayerKind.Value0)
			{
				if (GetProfile().RulerOn)
				{
					gclass96_0.bounds.X = gclass91_0[0].OriginX + Host.PanelMargin;
					gclass96_0.bounds.Y = PlotTop + Host.PanelMargin;
				}
				else
				{
					gclass96_0.bounds.X = gclass91_0[0].OriginX;
					gclass96_0.bounds.Y = PlotTop;
				}
			}
			else if (genum18_0 == LayerKind.Value1)
			{
				if (GetProfile().RulerOn)
				{
					gclass96_0.bounds.X = PlotRight - gclass96_0.bounds.Width - Host.PanelMargin;
					gclass96_0.bounds.Y = PlotTop + Host.PanelMargin;
				}
				else
				{
					gclass96_0.bounds.X = PlotRight - gclass96_0.bounds.Width;
					gclass96_0.bounds.Y = PlotTop;
				}
			}
			else if (genum18_0 == LayerKind.Value2)
			{
				gclass96_0.bounds.X = gclass91_0[0].OriginX + Host.PanelMargin;
				gclass96_0.bounds.Y = PlotBottom - gclass96_0.bounds.Height - Host.PanelMargin;
			}
			else
			{
				gclass96_0.bounds.X = PlotRight - gclass96_0.bounds.Width - Host.PanelMargin;
				gclass96_0.bounds.Y = PlotBottom - gclass96_0.bounds.Height - Host.PanelMargin;
			}
		}
		// Left and top clamps run before right and bottom, so a panel larger than the plot ends up
		// flush with the right and bottom limits.
		float limitX;
		if (GetProfile().RulerOn)
		{
			limitX = MarginLeft + Host.PanelMargin;
		}
		else
		{
			limitX = MarginLeft;
		}
		if (gclass96_0.bounds.X < limitX)
		{
			gclass96_0.bounds.X = limitX;
		}
		if (GetProfile().RulerOn)
		{
			limitX = PlotRight - gclass96_0.bounds.Width - Host.PanelMargin;
		}
		else
		{
			limitX = PlotRight - gclass96_0.bounds.Width;
		}
		if (gclass96_0.bounds.X > limitX)
		{
			gclass96_0.bounds.X = limitX;
		}
		float limitY;
		if (GetProfile().RulerOn)
		{
			limitY = PlotTop + Host.PanelMargin;
		}
		else
		{
			limitY = PlotTop;
		}
		if (gclass96_0.bounds.Y < limitY)
		{
			gclass96_0.bounds.Y = limitY;
		}
		if (GetProfile().RulerOn)
		{
			limitY = PlotBottom - gclass96_0.bounds.Height - Host.PanelMargin;
		}
		else
		{
			limitY = PlotBottom - gclass96_0.bounds.Height;
		}
		if (gclass96_0.bounds.Y > limitY)
		{
			gclass96_0.bounds.Y = limitY;
		}
	}

	/// <summary>
	/// The answer comes entirely from Renderer.TrySelectLabel. No bounds are tested here.
	/// </summary>
	internal bool ContainsPoint(Point location)
	{
		return Renderer.TrySelectLabel(location);
	}

	/// <summary>
	/// Containment includes the edges, so a rectangle touching the outer one's border still counts
	/// as inside.
	/// </summary>
	private bool IsInside(RectangleF inner, RectangleF outer)
	{
		if ((double)inner.X >= (double)outer.X && (double)inner.X - (double)outer.X + (double)inner.Width <= (double)outer.Width && (double)inner.Y >= (double)outer.Y && (double)inner.Y - (double)outer.Y + (double)inner.Height <= (double)outer.Height)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Runs only after ShowPreviewAt has set HasPendingLayout and while preview segments exist.
	/// span is the number of segments in gclass96_1, and a window of that many segments is centred
	/// on the mouse in this chart's points.
	/// </summary>
	public void UpdateSelectionRange(Point location)
	{
		try
		{
			if (!HasPendingLayout || !HasPreviewSegments)
			{
				return;
			}
			int span = gclass96_1.gclass91_0.Length - 1;
			int first;
			int last;
			if (span <= 0)
			{
				return;
			}
			int lastIndex = gclass91_0.Length - 1;
			if ((float)location.X <= gclass91_0[0].OriginX)
			{
				first = 0;
				last = span;
			}
			else if ((float)location.X >= gclass91_0[lastIndex].OriginX)
			{
				last = lastIndex;
				first = last - span;
			}
			else
			{
				first = 0;
				for (int i = 1; i < gclass91_0.Length; i++)
				{
					// Finds the segment under the mouse. With span 4 and the mouse between points
					// 5 and 6 but nearer 5, first = 6 - 2 - 1 = 3 and last = 7. An odd span of 3
					// gives first = 6 - 1 - 1 = 4.
					if (gclass91_0[i - 1].OriginX < (float)location.X && (float)location.X <= gclass91_0[i].OriginX)
					{
						int half = span / 2;
						first = i - half;
						if (span % 2 == 0)
						{
							if ((float)location.X - gclass91_0[i - 1].OriginX < gclass91_0[i].OriginX - (float)location.X)
							{
								first--;
							}
						}
						else
						{
							first--;
						}
						break;
					}
				}
				if (first < 0)
				{
					first = 0;
				}
				last = first + span;
				// A window running past the last point is shifted back by the overflow, keeping
				// its length.
				if (last >= gclass91_0.Length)
				{
					int overflow = last - gclass91_0.Length + 1;
					first -= overflow;
					last -= overflow;
				}
			}
			bool changed = false;
			// Only even positions of Indices are searched, and the points' ItemIndex values are
			// matched to set gclass96_1's start and end positions.
			for (int j = 0; j < Indices.Count; j += 2)
			{
				if (Indices[j] == gclass91_0[first].ItemIndex)
				{
					changed = gclass96_1.startIndex != j;
					gclass96_1.startIndex = j;
				}
				else if (Indices[j] == gclass91_0[last].ItemIndex)
				{
					changed = gclass96_1.endIndex != j;
					gclass96_1.endIndex = j;
				}
			}
			// Redraws the preview chart and refreshes the host only when the tracked position
			// moved.
			if (changed)
			{
				gclass96_1.DrawChart(null);
				Host.RefreshProfilePanel();
				Host.UpdateCommandStates();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Computes the same centred window as UpdateSelectionRange. It then builds a highlight
	/// rectangle 4 px wider than the window on each side, running from the lowest Width - 10 to the
	/// highest MaxValue + 10 among the window's points.
	/// </summary>
	public void ShowPreviewAt(Point location)
	{
		try
		{
			if (!HasPreviewSegments)
			{
				return;
			}
			int span = gclass96_1.gclass91_0.Length - 1;
			int first;
			int last;
			if (span <= 0)
			{
				return;
			}
			int lastIndex = gclass91_0.Length - 1;
			if ((float)location.X <= gclass91_0[0].OriginX)
			{
				first = 0;
				last = span;
			}
			else if ((float)location.X >= gclass91_0[lastIndex].OriginX)
			{
				last = lastIndex;
				first = last - span;
			}
			else
			{
				first = 0;
				for (int i = 1; i < gclass91_0.Length; i++)
				{
					if (gclass91_0[i - 1].OriginX < (float)location.X && (float)location.X <= gclass91_0[i].OriginX)
					{
						int half = span / 2;
						first = i - half;
						if (span % 2 == 0)
						{
							if ((float)location.X - gclass91_0[i - 1].OriginX < gclass91_0[i].OriginX - (float)location.X)
							{
								first--;
							}
						}
						else
						{
							first--;
						}
						break;
					}
				}
				if (first < 0)
				{
					first = 0;
				}
				last = first + span;
				if (last >= gclass91_0.Length)
				{
					int overflow = last - gclass91_0.Length + 1;
					first -= overflow;
					last -= overflow;
				}
			}
			float left = gclass91_0[first].OriginX - 4f;
			float width = gclass91_0[last].OriginX + 4f - left;
			float top = gclass91_0[first].Width - 10f;
			float bottom = gclass91_0[first].MaxValue + 10f;
			for (int j = first + 1; j <= last; j++)
			{
				if (gclass91_0[j].Width - 10f < top)
				{
					top = gclass91_0[j].Width - 10f;
				}
				if (gclass91_0[j].MaxValue + 10f > bottom)
				{
					bottom = gclass91_0[j].MaxValue + 10f;
				}
			}
			// Keeps the top 2 px inside bounds and trims the height so the bottom stays 3 px
			// inside. For example, bounds Y 0 with height 300, top 50 and bottom 320 give an
			// excess of 23, so the height becomes 247.
			if (top < bounds.Y + 2f)
			{
				top = bounds.Y + 2f;
			}
			float height = bottom - top;
			bottom = top + height + 3f - bounds.Y - bounds.Height;
			if ((double)bottom > 0.0)
			{
				height -= bottom;
			}
			if ((double)width > 0.0 && (double)height > 0.0)
			{
				// Setting this flag is what allows UpdateSelectionRange to act on later mouse
				// moves.
				HasPendingLayout = true;
				HighlightBounds = new RectangleF(left, top, width, height);
				Host.RefreshProfilePanel();
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
	}

	/// <summary>
	/// A null list counts as no overlap. Uses RectangleF.IntersectsWith and stops at the first
	/// overlap.
	/// </summary>
	internal static bool IntersectsAny(global::System.Collections.Generic.List<RectangleF> rectangles, RectangleF rectangle)
	{
		if (rectangles == null)
		{
			return false;
		}
		for (int i = 0; i < rectangles.Count; i++)
		{
			if (rectangles[i].IntersectsWith(rectangle))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Writes the bounds to the saved favorite keyed by the output path when one exists, and always
	/// to the live profile.
	/// </summary>
	internal void SaveKeymapBounds(RectangleF keymapBounds)
	{
		if (!string.IsNullOrEmpty(GetOutputPath()))
		{
			MainForm.GetActiveProject().Profiles.TryGetValue(GetOutputPath(), out TProfileFavorite favorite);
			if (favorite != null)
			{
				favorite.Properties.KeymapBounds = keymapBounds;
				MainForm.RefreshStatusSafe(false);
			}
		}
		GetProfile().KeymapBounds = keymapBounds;
	}

	/// <summary>
	/// Acts only on hidden overlays. It selects the matching profile first and then drops the
	/// overlay's stored label bounds.
	/// </summary>
	internal void ApplyStyle(LabelOverlay overlay)
	{
		if (!overlay.GetVisible())
		{
			GetHost().SelectMatchingProfile();
			GetProfile().ForgetLabelBounds(overlay);
		}
	}

	/// <summary>
	/// Builds a one-part polygon through (OriginX, Width) of every point in array order. It returns
	/// null when there are no points.
	/// </summary>
	internal TGIS_Shape ToShape()
	{
		if (gclass91_0 != null && gclass91_0.Length != 0)
		{
			TGIS_ShapePolygon shape = new TGIS_ShapePolygon();
			shape.AddPart();
			for (int i = 0; i < gclass91_0.Length; i++)
			{
				shape.AddPoint(new TGIS_Point(gclass91_0[i].OriginX, gclass91_0[i].Width));
			}
			return shape;
		}
		return null;
	}

	/// <summary>
	/// Skips nodes whose label is hidden.
	/// </summary>
	internal void SetNodeLevel(int level)
	{
		if (Nodes == null || Nodes.Count == 0)
		{
			return;
		}
		for (int i = 0; i < Nodes.Count; i++)
		{
			if (!Nodes[i].IsLabelHidden())
			{
				Nodes[i].Index = level;
			}
		}
	}

	/// <summary>
	/// Skips conduits whose vmethod_0 returns true.
	/// </summary>
	internal void SetSegmentLevel(int level)
	{
		if (Conduits == null || Conduits.Count == 0)
		{
			return;
		}
		for (int i = 0; i < Conduits.Count; i++)
		{
			if (!Conduits[i].vmethod_0())
			{
				Conduits[i].int_1 = level;
			}
		}
	}

	internal RectangleF GetLegendBounds(Graphics graphics)
	{
		return LegendPlacer.GetRenderRect(graphics);
	}

	/// <summary>
	/// Assigns the value only while MaxOn or the third node row is visible. It reaches each node
	/// through ItemIndex for the first PointCount points.
	/// </summary>
	internal void SetNodeGroup(int group)
	{
		if (GetProfile().MaxOn || GetProfile().NodeRowsVisible[2])
		{
			for (int i = 0; i < PointCount; i++)
			{
				Nodes[gclass91_0[i].ItemIndex].ResultCount = group;
			}
		}
	}

	/// <summary>
	/// Records whether gradient fill was on so RestoreGradientFill turns it back on only in that
	/// case. A second call before restoring finds the fill already off and clears the record.
	/// </summary>
	internal void DisableGradientFill()
	{
		GradientWasOn = false;
		if (GetProfile().GradientFillOn)
		{
			GradientWasOn = true;
			GetProfile().GradientFillOn = false;
		}
	}

	internal void RestoreGradientFill()
	{
		if (GradientWasOn)
		{
			GetProfile().GradientFillOn = true;
		}
	}
}
