/*
 * Lays out a vertical profile plot. It pairs the alternating node and link entries of Indices into
 * sections, finds the elevation range, turns elevations into screen Y values, and sizes and places
 * the label boxes above and below the plot. BuildColumnPairs sets PointCount and gclass91_0, which
 * nearly every other method indexes, so it has to run before them. ComputeValueRange sets BaseY
 * and MinValue, and the scaling methods combine these with OverbankScale and ConduitLegendBottom.
 * LayoutLabels first picks a label level from the width available per point. It then retries with
 * shorter label sets until both rows of boxes fit, or it falls back to LegendOnSide.
 */
using System;
using System.Drawing;

public partial class ProfileRenderer
{
#region Functions
	/// <summary>
	/// For each node section, turns every Inflows elevation into a plot Y value. An elevation below
	/// the invert is raised to InvertElevation, its depth below BaseY is multiplied by
	/// OverbankScale, and ConduitLegendBottom is added. Example: BaseY 120, invert 100, inflow 95
	/// is raised to 100, giving 20 * 2 = 40 + 30 = 70. Outflows is reset to null first, so hidden
	/// nodes and nodes without Inflows keep no earlier array.
	/// </summary>
	private void ScaleNodeValues()
	{
		for (int i = 0; i < PointCount; i++)
		{
			NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
			node.Outflows = null;
			if (node.Inflows != null && !node.IsLabelHidden())
			{
				node.Outflows = new float[node.Inflows.Length];
				for (int levelIndex = 0; levelIndex < node.Inflows.Length; levelIndex++)
				{
					float value;
					if (node.Inflows[levelIndex] < node.InvertElevation)
					{
						value = BaseY - node.InvertElevation;
					}
					else
					{
						value = BaseY - node.Inflows[levelIndex];
					}
					value *= OverbankScale;
					value = ConduitLegendBottom + value;
					node.Outflows[levelIndex] = value;
				}
			}
		}
	}

	/// <summary>
	/// Copies Volumes into Heads, scaled by OverbankScale, for ticks 0 through Host.ElapsedTicks
	/// inclusive, so both arrays need at least ElapsedTicks + 1 entries. The outer loop stops at
	/// PointCount - 2. Because the try wraps the whole loop, the first exception is written to the
	/// console and the remaining sections are left unscaled.
	/// </summary>
	private void ScaleConduitValues()
	{
		try
		{
			for (int i = 0; i <= PointCount - 2; i++)
			{
				NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
				if (!node.IsLabelHidden() && node.Volumes != null && node.Heads != null)
				{
					for (int j = 0; j <= Host.ElapsedTicks; j++)
					{
						node.Heads[j] = (float)(node.Volumes[j] * OverbankScale);
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

		/// <summary>
		/// Uses the same Y transform as ScaleNodeValues, but on WaterLevels per tick and without
		/// raising values to the invert. The result goes to Flows when HasPreviewSegments is set
		/// and to Depths otherwise. Each array holds ElapsedTicks + 1 entries, one per tick.
		/// HasSeries records whether this node received a series.
		/// </summary>
		private void ComputeDisplayPositions()
		{
			try
			{
				for (int i = 0; i < PointCount; i++)
				{
					NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
					if (node.HasResults)
					{
						if (HasPreviewSegments)
						{
							node.Flows = new float[Host.ElapsedTicks + 1];
							for (int tick = 0; tick <= Host.ElapsedTicks; tick++)
							{
								node.Flows[tick] = ConduitLegendBottom + (BaseY - node.WaterLevels[tick]) * OverbankScale;
							}
						}
						else
						{
							node.Depths = new float[Host.ElapsedTicks + 1];
							for (int depthTick = 0; depthTick <= Host.ElapsedTicks; depthTick++)
							{
								node.Depths[depthTick] = ConduitLegendBottom + (BaseY - node.WaterLevels[depthTick]) * OverbankScale;
							}
						}
						node.HasSeries = true;
					}
					else
					{
						node.HasSeries = false;
					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
		}

		/// <summary>
		/// Returns the number of true entries in NodeRowsVisible, for example 3 for [true, false,
		/// true, true].
		/// </summary>
		private int CountVisibleNodeRows()
		{
			int visibleCount = 0;
			int lastRow = GetProfile().NodeRowsVisible.Length - 1;
			for (int i = 0; i <= lastRow; i++)
			{
				if (GetProfile().NodeRowsVisible[i])
				{
					visibleCount++;
				}
			}
			return visibleCount;
		}

		/// <summary>
		/// Runs over every node in Nodes, not only the profile sections. TopElevation ends as the
		/// larger of DisplayElevation and the depth Host.TryGetLinkDepth reports for the node's
		/// caption; with no reported depth it stays at DisplayElevation.
		/// </summary>
		private void ApplyNodeLimits()
		{
			int lastNode = Nodes.Count - 1;
			for (int i = 0; i <= lastNode; i++)
			{
				Nodes[i].TopElevation = Nodes[i].DisplayElevation;
				float valueOrDefault;
				if (Host.TryGetLinkDepth(Nodes[i].Caption, out valueOrDefault))
				{
					if (Nodes[i].TopElevation < valueOrDefault)
					{
						Nodes[i].TopElevation = valueOrDefault;
					}
				}
			}
		}

		/// <summary>
		/// Indices from startIndex to endIndex alternates node, link, node. Even offsets become
		/// ItemIndex of successive sections and odd offsets become LinkIndex. Example: startIndex
		/// 0, endIndex 4 gives 5 / 2 + 1 = 3 sections, with nodes from Indices[0], [2] and [4] and
		/// links from [1] and [3]. The last section gets no LinkIndex.
		/// </summary>
		private void BuildColumnPairs()
		{
			// Integer division: three entries (node, link, node) give 3 / 2 + 1 = 2 sections, and
			// a single entry gives 1 / 2 + 1 = 1.
			PointCount = (endIndex - startIndex + 1) / 2 + 1;
			// A single node is widened to two sections, so the link loops over PointCount - 2
			// still visit section 0. Only section 0 gets an ItemIndex from the loop below.
			if (PointCount == 1)
			{
				PointCount = 2;
			}
			gclass91_0 = new ProfileSection[PointCount];
			int lastSection = PointCount - 1;
			for (int i = 0; i <= lastSection; i++)
			{
				gclass91_0[i] = new ProfileSection();
			}
			int sectionIndex = -1;
			int rangeStart = startIndex;
			int rangeEnd = endIndex;
			for (int j = rangeStart; j <= rangeEnd; j += 2)
			{
				sectionIndex++;
				gclass91_0[sectionIndex].ItemIndex = Indices[j];
			}
			sectionIndex = -1;
			rangeStart = startIndex + 1;
			rangeEnd = endIndex - 1;
			for (int j = rangeStart; j <= rangeEnd; j += 2)
			{
				sectionIndex++;
				gclass91_0[sectionIndex].LinkIndex = Indices[j];
			}
		}

		/// <summary>
		/// Sizes the two label columns from the widest label text in NoteFont. Each column starts
		/// at PanelMargin and becomes margin + widest + margin when its name row (row 0) is
		/// visible. When row 1 is also visible, " (0.0000)" reserves room for a value. The real
		/// first value is used only when its text is longer. Example: 12.34567 formats as "
		/// (12.34567)", 11 characters, which beats the 9-character placeholder. With row 1 hidden
		/// the placeholder is empty, so only the name is measured.
		/// </summary>
		private void MeasureLabelColumns(Graphics graphics)
		{
			ConduitLegendBottom = (BottomInset = Host.PanelMargin);
			float maxWidth = 0f;
			if (GetProfile().ConduitRowsVisible[0])
			{
				string valuePlaceholder = string.Empty;
				if (GetProfile().ConduitRowsVisible[1])
				{
					valuePlaceholder = " (0.0000)";
				}
				int lastConduit = PointCount - 1 - 1;
				for (int i = 0; i <= lastConduit; i++)
				{
					ConduitLink conduit = Conduits[gclass91_0[i].LinkIndex];
					if (!conduit.IsLabelHidden())
					{
						string label;
						if (conduit.Flows != null && conduit.Flows.Length > 0)
						{
							label = string.Format(" ({0})", conduit.Flows[0]);
						}
						else
						{
							label = " ";
						}
						if (label.Length > valuePlaceholder.Length && valuePlaceholder.Length > 0)
						{
							label = AppConstants.DisplayLabels()[conduit.Priority] + " " + conduit.Caption + label;
						}
						else
						{
							label = AppConstants.DisplayLabels()[conduit.Priority] + " " + conduit.Caption + valuePlaceholder;
						}
						float width = graphics.MeasureString(label, Host.NoteFont).Width;
						if (width > maxWidth)
						{
							maxWidth = width;
						}
					}
				}
				ConduitLegendBottom = Host.PanelMargin + maxWidth + Host.PanelMargin;
			}
			ConduitTextTop = PlotBounds.Y + Host.PanelMargin;
			// Uses the conduit maxWidth measured above, which is zero when conduit row 0 is
			// hidden; maxWidth is reset only inside the node block that follows.
			ConduitLeaderStartY = ConduitTextTop + maxWidth - Host.gridBottom;
			if (GetProfile().NodeRowsVisible[0])
			{
				string nodeValuePlaceholder = string.Empty;
				maxWidth = 0f;
				if (GetProfile().NodeRowsVisible[1])
				{
					nodeValuePlaceholder = " (0.0000)";
				}
				int lastNode = PointCount - 1;
				for (int i = 0; i <= lastNode; i++)
				{
					NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
					if (!node.IsLabelHidden())
					{
						string label;
						if (node.WaterLevels != null && node.WaterLevels.Length > 0)
						{
							label = string.Format(" ({0})", node.WaterLevels[0]);
						}
						else
						{
							label = " ";
						}
						if (label.Length > nodeValuePlaceholder.Length && nodeValuePlaceholder.Length > 0)
						{
							label = AppConstants.DisplayLabels()[node.Priority] + " " + node.Caption + label;
						}
						else
						{
							label = AppConstants.DisplayLabels()[node.Priority] + " " + node.Caption + nodeValuePlaceholder;
						}
						float width2 = graphics.MeasureString(label, Host.NoteFont).Width;
						if (width2 > maxWidth)
						{
							maxWidth = width2;
						}
					}
				}
				BottomInset = Host.PanelMargin + maxWidth + Host.PanelMargin;
			}
			// Set before FitLabelColumns, which clears it again when the columns had to be shrunk.
			IsLayoutDirty = true;
			FitLabelColumns(graphics);
		}

		/// <summary>
		/// The plot area left between the two label columns (less Host.gridLeft when the ruler is
		/// on) must be at least half of PlotBounds.Height. Example: height 400 with columns 150 and
		/// 120 leaves 130, which is below 200. In that case each visible column shrinks by the
		/// FooterFont width of one DisplayLabels entry, and neither drops below PanelMargin.
		/// </summary>
		private void FitLabelColumns(Graphics graphics)
		{
			float minPlotHeight = PlotBounds.Height / 2f;
			float plotHeight = PlotBounds.Height - ConduitLegendBottom - BottomInset;
			if (GetProfile().RulerOn)
			{
				plotHeight -= Host.gridLeft;
			}
			if (plotHeight < minPlotHeight)
			{
				IsLayoutDirty = false;
				if (GetProfile().ConduitRowsVisible[0])
				{
					ConduitLegendBottom -= graphics.MeasureString(AppConstants.DisplayLabels()[5], Host.FooterFont).Width;
				}
				if (GetProfile().NodeRowsVisible[0])
				{
					BottomInset -= graphics.MeasureString(AppConstants.DisplayLabels()[1], Host.FooterFont).Width;
				}
				if (ConduitLegendBottom < Host.PanelMargin)
				{
					ConduitLegendBottom = Host.PanelMargin;
				}
				if (BottomInset < Host.PanelMargin)
				{
					BottomInset = Host.PanelMargin;
				}
			}
		}

		/// <summary>
		/// Positions the columns from row counts rather than text widths. ConduitLegendBottom is
		/// the leader start measured from the plot top, plus a gap: all of gridBottom with
		/// LabelLines, a third of it otherwise. BottomInset holds two margins, rowCount + 1 rows of
		/// gridLeft, and the same gap. Example: rowCount 3, margin 5, gridLeft 12, gridBottom 9, no
		/// lines gives 5 + 36 + 5 + 12 + 3 = 61.
		/// </summary>
		private void ComputeLabelMargins(float rowCount)
		{
			ConduitLegendBottom = ConduitLeaderStartY - PlotBounds.Y;
			if (GetProfile().LabelLines)
			{
				ConduitLegendBottom += Host.gridBottom;
			}
			else
			{
				ConduitLegendBottom += Host.gridBottom / 3f;
			}
			BottomInset = Host.PanelMargin + rowCount * Host.gridLeft;
			BottomInset += Host.PanelMargin + Host.gridLeft;
			if (GetProfile().LabelLines)
			{
				BottomInset += Host.gridBottom;
			}
			else
			{
				BottomInset += Host.gridBottom / 3f;
			}
		}

		/// <summary>
		/// BaseY acts as a running maximum and MinValue as a running minimum while the Include
		/// methods widen them. Only a valid range (BaseY &gt; MinValue) is applied, and only while
		/// Host.isFocused is false. The computed extents become YMaxDef/YMinDef and seed YMax/YMin
		/// when both are still zero. Profile limits then replace the extents only if they keep the
		/// order. Example: computed 120/80 with YMax 150 and YMin 90 gives 150/90, while a YMax of
		/// 70 is ignored.
		/// </summary>
		private void ComputeValueRange()
		{
			BaseY = 0f;
			// With nothing included, BaseY stays 0, which is below 100000, so the profile block
			// below is skipped.
			MinValue = 100000f;
			try
			{
				IncludeNodeRanges();
				if (GetProfile().ShowCrossLinks)
				{
					IncludeCrossLinkRanges();
				}
				IncludeConduitRanges();
				if (BaseY > MinValue && !Host.isFocused)
				{
					if (GetProfile().YMax == 0f && GetProfile().YMin == 0f)
					{
						GetProfile().YMax = BaseY;
						GetProfile().YMin = MinValue;
					}
					GetProfile().YMaxDef = BaseY;
					GetProfile().YMinDef = MinValue;
					if (GetProfile().YMax > MinValue)
					{
						BaseY = GetProfile().YMax;
					}
					if (GetProfile().YMin < BaseY)
					{
						MinValue = GetProfile().YMin;
					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
		}

		/// <summary>
		/// Covers every conduit in Conduits, not only the links in the profile sections, and passes
		/// both end extents of each to UpdateExtents.
		/// </summary>
		private void IncludeConduitRanges()
		{
			int lastConduit = Conduits.Count - 1;
			for (int i = 0; i <= lastConduit; i++)
			{
				UpdateExtents(Conduits[i].StartExtent);
				UpdateExtents(Conduits[i].EndExtent);
			}
		}

		/// <summary>
		/// Visits every second Indices entry from startIndex, the same node entries
		/// BuildColumnPairs uses. A node's top is EffectiveSideElevation when it is overridden and
		/// TopElevation otherwise. BaseY takes the highest top and MinValue the lowest invert.
		/// </summary>
		private void IncludeNodeRanges()
		{
			int firstIndex = startIndex;
			int lastIndex = endIndex;
			for (int i = firstIndex; i <= lastIndex; i += 2)
			{
				NodeElevationData node = Nodes[Indices[i]];
				float top;
				if (node.IsOverridden)
				{
					top = node.EffectiveSideElevation();
				}
				else
				{
					top = node.TopElevation;
				}
				// While focused, tops come from geometry alone; otherwise the first water level
				// can raise the top.
				if (!Host.isFocused)
				{
					if (node.WaterLevels != null && node.WaterLevels[0] > top)
					{
						top = node.WaterLevels[0];
					}
					// Volumes[0] is added on top of the top reached so far, only with EGLOn, no
					// preview segments, a non-Epanet engine and a positive first value.
					if (GetProfile().EGLOn && !HasPreviewSegments && !MainForm.IsEpanetEngine() && node.Volumes != null && node.Volumes[0] > 0f)
					{
						top += node.Volumes[0];
					}
				}
				if (top > BaseY)
				{
					BaseY = top;
				}
				if (node.InvertElevation < MinValue)
				{
					MinValue = node.InvertElevation;
				}
			}
		}

		/// <summary>
		/// Widens the range with the links attached to each visible node, skipping links that have
		/// points. Where FromNode matches the node caption (trimmed, case-insensitive), the inlet
		/// elevation is used. Otherwise the outlet elevation is used, but only for closed links.
		/// The link's top is that elevation plus Depth, and the elevation itself can lower
		/// MinValue.
		/// </summary>
		private void IncludeCrossLinkRanges()
		{
			int firstIndex = startIndex;
			int lastIndex = endIndex;
			for (int i = firstIndex; i <= lastIndex; i += 2)
			{
				NodeElevationData node = Nodes[Indices[i]];
				if (!node.IsLabelHidden() && node.Links.Count > 0)
				{
					int lastLink = node.Links.Count - 1;
					for (int j = 0; j <= lastLink; j++)
					{
						ConduitLink link = node.Links[j];
						if (!link.HasPoints())
						{
							if (link.Is2D)
							{
								if (!GetProfile().Show2DCrossLinks)
								{
									continue;
								}
								// This writes Depth back into the link object, so the changed
								// depth stays after the range pass.
								if (node.IsOverridden)
								{
									link.Depth = node.EffectiveSideElevation() - node.InvertElevation;
								}
							}
							float lhs;
							if (AppHelpers.EqualsIgnoreCaseTrimmed(link.FromNode, node.Caption))
							{
								lhs = link.InletElevation;
							}
							else
							{
								if (!link.IsClosed())
								{
									continue;
								}
								lhs = link.OutletElevation;
							}
							float linkTop = lhs + link.Depth;
							if (linkTop > BaseY)
							{
								BaseY = linkTop;
							}
							if (lhs < MinValue)
							{
								MinValue = lhs;
							}
						}
					}
				}
			}
		}

	/// <summary>
	/// ChooseLabelLevel picks a starting LayoutPass from 0 to 3, and SetLabelSet loads the matching
	/// label texts; pass 3 sets LegendOnSide, so no boxes are laid out. Parts arrays are allocated
	/// once here and refilled on each retry. Each failed conduit or node layout advances LayoutPass
	/// to a shorter set. Example: starting at 0 with three failures goes 1, 2, then 3, which sets
	/// LegendOnSide and breaks.
	/// </summary>
	private void LayoutLabels(Graphics graphics)
	{
		LegendOnSide = false;
		ChooseLabelLevel(graphics);
		SetLabelSet(LayoutPass);
		if (!LegendOnSide)
		{
			AssignConduitRowIndexes();
			AssignNodeRowIndexes();
			if (LayoutPass < 3)
			{
				for (int i = LayoutPass; i < 3; i++)
				{
					if (!LayoutConduitLabels(graphics))
					{
						LayoutPass++;
						SetLabelSet(LayoutPass);
						if (LegendOnSide)
						{
							break;
						}
					}
					else if (!LayoutNodeLabels(graphics))
					{
						LayoutPass++;
						SetLabelSet(LayoutPass);
						if (LegendOnSide)
						{
							break;
						}
					}
				}
			}
		}
	}

		/// <summary>
		/// Width per point is the plot width minus LeftInset on both sides, divided by PointCount.
		/// Example: (800 - 2 * 50) / 10 = 70. That width is compared with three sample strings,
		/// widest first, and the first that fits strictly picks the level. Anything narrower than
		/// all three gives level 3. Exactly zero is replaced with 1.
		/// </summary>
		private void ChooseLabelLevel(Graphics graphics)
		{
			float widthPerPoint = (PlotBounds.Width - LeftInset * 2f) / PointCount;
			if (widthPerPoint == 0f)
			{
				widthPerPoint = 1f;
			}
			string sampleLabel = Localizer2.GetLocalizedString("2987") + " = 168.88 ft";
			float width = graphics.MeasureString(sampleLabel, Host.NoteFont).Width;
			sampleLabel = "I2=168.88 ft";
			float width2 = graphics.MeasureString(sampleLabel, Host.NoteFont).Width;
			sampleLabel = "168.88 ft";
			float width3 = graphics.MeasureString(sampleLabel, Host.NoteFont).Width;
			if (widthPerPoint > width)
			{
				LayoutPass = 0;
				return;
			}
			if (widthPerPoint > width2)
			{
				LayoutPass = 1;
				return;
			}
			if (widthPerPoint > width3)
			{
				LayoutPass = 2;
				return;
			}
			LayoutPass = 3;
		}

		/// <summary>
		/// Counts visible conduit rows to size each Parts array. LinkLabelStep records the row
		/// position of row 1 and NodeLabelStep that of row 4; either stays -1 when its row is
		/// hidden. Example: visibility [true, false, true, true, true] puts row 4 at position 3.
		/// </summary>
		private void AssignConduitRowIndexes()
		{
			int visibleRow = 0;
			NodeLabelStep = -1;
			LinkLabelStep = -1;
			int lastRow = GetProfile().ConduitRowsVisible.Length - 1;
			for (int i = 0; i <= lastRow; i++)
			{
				if (GetProfile().ConduitRowsVisible[i])
				{
					if (i == 1)
					{
						LinkLabelStep = visibleRow;
					}
					else if (i == 4)
					{
						NodeLabelStep = visibleRow;
					}
					visibleRow++;
				}
			}
			SetConduitLabelLevel(visibleRow);
		}

		/// <summary>
		/// Gives every visible link section a Parts array of rowCount entries; hidden conduits are
		/// left as they are.
		/// </summary>
		private void SetConduitLabelLevel(int rowCount)
		{
			int lastConduit = PointCount - 1 - 1;
			for (int i = 0; i <= lastConduit; i++)
			{
				ConduitLink conduit = Conduits[gclass91_0[i].LinkIndex];
				if (!conduit.IsLabelHidden())
				{
					conduit.AllocateParts(rowCount);
				}
			}
		}

		/// <summary>
		/// Records the row position of rows 1, 2, 5, 6 and 7; any row that gets no slot stays -1.
		/// Under the Epanet engine, row 5 is skipped by continue, which also skips visibleRow++, so
		/// it takes no slot. Under the Swmm engine the same happens to rows 6 and 7. These
		/// conditions match the ones in AddNodeRow5/6/7Labels, so the row positions line up.
		/// </summary>
		private void AssignNodeRowIndexes()
		{
			int visibleRow = 0;
			NodeCount = -1;
			MarkerCount = (LinkCount = -1);
			VisibleEnd = -1;
			VisibleStart = -1;
			int lastRow = GetProfile().NodeRowsVisible.Length - 1;
			for (int i = 0; i <= lastRow; i++)
			{
				if (GetProfile().NodeRowsVisible[i])
				{
					if (i == 1)
					{
						MarkerCount = visibleRow;
					}
					else if (i == 2)
					{
						LinkCount = visibleRow;
					}
					else if (i == 5)
					{
						if (MainForm.IsEpanetEngine())
						{
							continue;
						}
						NodeCount = visibleRow;
					}
					else if (i == 6)
					{
						if (MainForm.IsSwmmEngine())
						{
							continue;
						}
						VisibleStart = visibleRow;
					}
					else if (i == 7)
					{
						if (MainForm.IsSwmmEngine())
						{
							continue;
						}
						VisibleEnd = visibleRow;
					}
					visibleRow++;
				}
			}
			SetNodeLabelLevel(visibleRow);
		}

		/// <summary>
		/// Gives every visible node section a Parts array of rowCount entries.
		/// </summary>
		private void SetNodeLabelLevel(int rowCount)
		{
			int lastNode = PointCount - 1;
			for (int i = 0; i <= lastNode; i++)
			{
				NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
				if (!node.IsLabelHidden())
				{
					node.AllocateParts(rowCount);
				}
			}
		}

		/// <summary>
		/// Fills conduit Parts one visible row at a time, and row advances only after a visible
		/// row. An entry is null where the value does not apply. Each link section then gets a box
		/// from the left edge: its width is the widest Part plus padding, and its height is its
		/// Parts count times gridLeft. If the boxes pass PlotBounds.Right - LeftInset / 2, it
		/// returns false. Otherwise the leftover space is shared out. Example: limit 1000, x ends
		/// at 880 with 4 boxes, so each gap is 30 and the offsets are 0, 30, 60, 90.
		/// </summary>
		private bool LayoutConduitLabels(Graphics graphics)
		{
			int row = 0;
			int section;
			if (GetProfile().ConduitRowsVisible[0])
			{
				int lastNameSection = PointCount - 1 - 1;
				for (section = 0; section <= lastNameSection; section++)
				{
					ConduitLink conduit = Conduits[gclass91_0[section].LinkIndex];
					if (!conduit.IsLabelHidden())
					{
						string nameLabel;
						if (string.IsNullOrEmpty(GetPrimaryLabels()[0]))
						{
							nameLabel = conduit.Caption;
						}
						else
						{
							nameLabel = conduit.GetCaption() + " " + conduit.Caption;
						}
						conduit.Parts[row] = nameLabel;
					}
				}
				row++;
			}
			if (GetProfile().ConduitRowsVisible[1])
			{
				int lastFlowSection = PointCount - 1 - 1;
				for (section = 0; section <= lastFlowSection; section++)
				{
					ConduitLink flowConduit = Conduits[gclass91_0[section].LinkIndex];
					if (!flowConduit.IsLabelHidden())
					{
						// Null when there are no flow results; otherwise the first flow rounded to
						// three decimals.
						string flowLabel = ((flowConduit.Flows == null) ? null : GetPrimaryLabels()[1] + Math.Round((double)flowConduit.Flows[0], 3).ToString() + Host.FileNameText);
						flowConduit.Parts[row] = flowLabel;
					}
				}
				row++;
			}
			if (GetProfile().ConduitRowsVisible[2])
			{
				int lastLengthSection = PointCount - 1 - 1;
				for (section = 0; section <= lastLengthSection; section++)
				{
					ConduitLink lengthConduit = Conduits[gclass91_0[section].LinkIndex];
					if (!lengthConduit.IsLabelHidden())
					{
						// Length is shown only for closed conduits.
						string lengthLabel = ((!lengthConduit.IsClosed()) ? null : GetPrimaryLabels()[2] + Math.Round((double)lengthConduit.Length, 3).ToString() + Host.NameText);
						lengthConduit.Parts[row] = lengthLabel;
					}
				}
				row++;
			}
			if (GetProfile().ConduitRowsVisible[3])
			{
				int lastDepthSection = PointCount - 1 - 1;
				for (section = 0; section <= lastDepthSection; section++)
				{
					ConduitLink depthConduit = Conduits[gclass91_0[section].LinkIndex];
					if (!depthConduit.IsLabelHidden())
					{
						depthConduit.Parts[row] = ((!depthConduit.HasPoints() && !depthConduit.HasParts()) ? GetPrimaryLabels()[3] + Math.Round((double)depthConduit.Depth, 3).ToString() + Host.NameText : null);
					}
				}
				row++;
			}
			if (GetProfile().ConduitRowsVisible[4])
			{
				int lastVelocitySection = PointCount - 1 - 1;
				for (section = 0; section <= lastVelocitySection; section++)
				{
					ConduitLink velocityConduit = Conduits[gclass91_0[section].LinkIndex];
					if (!velocityConduit.IsLabelHidden())
					{
						string velocityLabel;
						if (velocityConduit.Velocities == null)
						{
							velocityLabel = null;
						}
						else if (!velocityConduit.IsClosed() && velocityConduit.Velocities[0] == 0f)
						{
							velocityLabel = null;
						}
						else
						{
							velocityLabel = GetPrimaryLabels()[4] + velocityConduit.Velocities[0].ToString() + Host.FolderText;
						}
						velocityConduit.Parts[row] = velocityLabel;
					}
				}
				row++;
			}
			// Rows 5 to 7 are filled only under the Swmm engine, and only conduits with Priority 5
			// get a value; other visible conduits get null.
			if (GetProfile().ConduitRowsVisible[5] && MainForm.IsSwmmEngine())
			{
				string slopeUnits = string.Empty;
				if (Host.NameText != null)
				{
					// The unit is NameText over its trimmed self; for example " m" gives " m/m".
					slopeUnits = Host.NameText + "/" + Host.NameText.Trim();
				}
				int lastSlopeSection = PointCount - 1 - 1;
				for (section = 0; section <= lastSlopeSection; section++)
				{
					ConduitLink slopeConduit = Conduits[gclass91_0[section].LinkIndex];
					if (!slopeConduit.IsLabelHidden())
					{
						string slopeLabel = ((slopeConduit.Priority != 5) ? null : GetPrimaryLabels()[5] + AppHelpers.RoundToDefaultPrecision(slopeConduit.Slope).ToString() + slopeUnits);
						slopeConduit.Parts[row] = slopeLabel;
					}
				}
				row++;
			}
			if (GetProfile().ConduitRowsVisible[6] && MainForm.IsSwmmEngine())
			{
				int lastInletSection = PointCount - 1 - 1;
				for (section = 0; section <= lastInletSection; section++)
				{
					ConduitLink inletConduit = Conduits[gclass91_0[section].LinkIndex];
					if (!inletConduit.IsLabelHidden())
					{
						string inletLabel = ((inletConduit.Priority != 5) ? null : GetPrimaryLabels()[6] + inletConduit.InletElevation.ToString() + Host.NameText);
						inletConduit.Parts[row] = inletLabel;
					}
				}
				row++;
			}
			if (GetProfile().ConduitRowsVisible[7] && MainForm.IsSwmmEngine())
			{
				int lastOutletSection = PointCount - 1 - 1;
				for (section = 0; section <= lastOutletSection; section++)
				{
					ConduitLink outletConduit = Conduits[gclass91_0[section].LinkIndex];
					if (!outletConduit.IsLabelHidden())
					{
						string outletLabel = ((outletConduit.Priority != 5) ? null : GetPrimaryLabels()[7] + outletConduit.OutletElevation.ToString() + Host.NameText);
						outletConduit.Parts[row] = outletLabel;
					}
				}
				row++;
			}
			float x = LeftInset;
			// With an empty first label, the boxes start no further left than the width of the
			// localized heading plus padding.
			if (string.IsNullOrEmpty(GetPrimaryLabels()[0]))
			{
				string heading = Localizer2.GetLocalizedString("281") + ":";
				float headingWidth = graphics.MeasureString(heading, Host.FooterFont).Width + 6f * Host.axisOffset;
				if (headingWidth > x)
				{
					x = headingWidth;
				}
			}
			ConduitTextTop = Host.PanelMargin;
			// Both values are worked out relative to the margin and then moved by PlotBounds.Y;
			// the leader starts one gridLeft row per filled row below the text top.
			ConduitLeaderStartY = ConduitTextTop + row * Host.gridLeft;
			ConduitTextTop += PlotBounds.Y;
			ConduitLeaderStartY += PlotBounds.Y;
			x += PlotBounds.X;
			// Boxes start 3 axisOffset above the text, and their heights include 6 axisOffset of
			// padding.
			float boxTop = ConduitTextTop - 3f * Host.axisOffset;
			int boxCount = 0;
			int lastBox = PointCount - 1 - 1;
			// This loop sizes every link section, hidden ones included, unlike the label loops
			// above.
			for (section = 0; section <= lastBox; section++)
			{
				ConduitLink boxConduit = Conduits[gclass91_0[section].LinkIndex];
				float width = Host.MeasureMaxTextWidth(graphics, Host.NoteFont, boxConduit.Parts) + 2f * Host.axisOffset;
				float height = ((boxConduit.Parts == null) ? 0f : ((float)boxConduit.Parts.Length * Host.gridLeft)) + 6f * Host.axisOffset;
				boxConduit.SetBounds(x, boxTop, width, height);
				x += width;
				boxCount++;
			}
			if (x > PlotBounds.Right - LeftInset / 2f)
			{
				return false;
			}
			x = (PlotBounds.Right - LeftInset / 2f - x) / boxCount;
			int lastShifted = PointCount - 1 - 1;
			for (section = 0; section <= lastShifted; section++)
			{
				ConduitLink shiftedConduit = Conduits[gclass91_0[section].LinkIndex];
				shiftedConduit.Bounds.Offset(x * section, 0f);
			}
			return true;
		}

		/// <summary>
		/// Works like LayoutConduitLabels but for node sections. Null and hidden nodes get neither
		/// labels nor boxes, so a separate count drives the shared-out offsets. Boxes hang from
		/// LevelScale instead of the conduit text top. Rows 5 to 7 are handled by helper methods
		/// that advance row only when they fill a row.
		/// </summary>
		private bool LayoutNodeLabels(Graphics graphics)
		{
			int row = 0;
			int section;
			int lastSection;
			if (GetProfile().NodeRowsVisible[0])
			{
				lastSection = PointCount - 1;
				for (section = 0; section <= lastSection; section++)
				{
					NodeElevationData node = Nodes[gclass91_0[section].ItemIndex];
					if (node != null && !node.IsLabelHidden())
					{
						string nameLabel;
						if (GetSecondaryLabels()[0] == string.Empty)
						{
							nameLabel = node.Caption;
						}
						else
						{
							nameLabel = node.GetStateName() + " " + node.Caption;
						}
						node.Parts[row] = nameLabel;
					}
				}
				row++;
			}
			if (GetProfile().NodeRowsVisible[1])
			{
				lastSection = PointCount - 1;
				for (section = 0; section <= lastSection; section++)
				{
					NodeElevationData levelNode = Nodes[gclass91_0[section].ItemIndex];
					if (levelNode != null && !levelNode.IsLabelHidden())
					{
						string levelLabel = ((levelNode.WaterLevels == null) ? null : GetSecondaryLabels()[1] + levelNode.WaterLevels[0].ToString() + Host.DescriptionText);
						levelNode.Parts[row] = levelLabel;
					}
				}
				row++;
			}
			if (GetProfile().NodeRowsVisible[2])
			{
				lastSection = PointCount - 1;
				for (section = 0; section <= lastSection; section++)
				{
					NodeElevationData secondLevelNode = Nodes[gclass91_0[section].ItemIndex];
					if (secondLevelNode != null && !secondLevelNode.IsLabelHidden())
					{
						string secondLevelLabel = ((secondLevelNode.WaterLevels == null) ? null : GetSecondaryLabels()[2] + secondLevelNode.WaterLevels[0].ToString() + Host.DescriptionText);
						secondLevelNode.Parts[row] = secondLevelLabel;
					}
				}
				row++;
			}
			if (GetProfile().NodeRowsVisible[3])
			{
				lastSection = PointCount - 1;
				for (section = 0; section <= lastSection; section++)
				{
					NodeElevationData topNode = Nodes[gclass91_0[section].ItemIndex];
					if (topNode != null && !topNode.IsLabelHidden())
					{
						topNode.Parts[row] = GetSecondaryLabels()[3] + Math.Round((double)topNode.TopElevation, 3).ToString() + Host.NameText;
					}
				}
				row++;
			}
			if (GetProfile().NodeRowsVisible[4])
			{
				lastSection = PointCount - 1;
				for (section = 0; section <= lastSection; section++)
				{
					NodeElevationData invertNode = Nodes[gclass91_0[section].ItemIndex];
					if (invertNode != null && !invertNode.IsLabelHidden())
					{
						// Reads the node again through Nodes and gclass91_0; this is the same
						// object as invertNode.
						invertNode.Parts[row] = GetSecondaryLabels()[4] + Math.Round((double)Nodes[gclass91_0[section].ItemIndex].InvertElevation, 3).ToString() + Host.NameText;
					}
				}
				row++;
			}
			// Called in order 5, 6, 7 so the row positions match AssignNodeRowIndexes.
			AddNodeRow5Labels(ref row);
			AddNodeRow6Labels(ref row);
			AddNodeRow7Labels(ref row);
			float x = LeftInset;
			if (string.IsNullOrEmpty(GetSecondaryLabels()[0]))
			{
				string heading = Localizer2.GetLocalizedString("276") + ":";
				float headingWidth = graphics.MeasureString(heading, Host.FooterFont).Width + 6f * Host.axisOffset;
				if (headingWidth > x)
				{
					x = headingWidth;
				}
			}
			x += PlotBounds.X;
			float top = LevelScale - 3f * Host.axisOffset;
			int count = 0;
			// Adds one extra row, so every node box has the same height (row + 1 rows of
			// gridLeft), whatever its Parts contain.
			row++;
			int lastBox = PointCount - 1;
			for (section = 0; section <= lastBox; section++)
			{
				NodeElevationData boxNode = Nodes[gclass91_0[section].ItemIndex];
				if (boxNode != null && !boxNode.IsLabelHidden())
				{
					float width = Host.MeasureMaxTextWidth(graphics, Host.NoteFont, boxNode.Parts) + 2f * Host.axisOffset;
					float height = row * Host.gridLeft + 6f * Host.axisOffset;
					boxNode.SetBounds(x, top, width, height);
					x += width;
					count++;
				}
			}
			if (x > PlotBounds.Right - LeftInset / 2f)
			{
				return false;
			}
			x = (PlotBounds.Right - LeftInset / 2f - x) / count;
			count = 0;
			lastSection = PointCount - 1;
			for (section = 0; section <= lastSection; section++)
			{
				NodeElevationData shiftedNode = Nodes[gclass91_0[section].ItemIndex];
				if (shiftedNode != null && !shiftedNode.IsLabelHidden())
				{
					shiftedNode.Bounds.Offset(x * count, 0f);
					count++;
				}
			}
			return true;
		}

		/// <summary>
		/// Row 5 holds the first surface area rounded to three decimals. It is skipped under the
		/// Epanet engine and, when skipped, takes no row slot.
		/// </summary>
		private void AddNodeRow5Labels(ref int rowIndex)
		{
			if (!MainForm.IsEpanetEngine() && GetProfile().NodeRowsVisible[5])
			{
				int lastNode = PointCount - 1;
				for (int i = 0; i <= lastNode; i++)
				{
					NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
					string areaLabel;
					if (node != null && !node.IsLabelHidden())
					{
						if (node.SurfaceAreas == null)
						{
							areaLabel = null;
						}
						else
						{
							areaLabel = GetSecondaryLabels()[5] + Math.Round((double)node.SurfaceAreas[0], 3).ToString() + Host.TitleText;
						}
						node.Parts[rowIndex] = areaLabel;
					}
				}
				rowIndex++;
			}
		}

		/// <summary>
		/// Row 7 holds the first ViewFlows value and is skipped under the Swmm engine. Hidden nodes
		/// are tested again before writing, so their Parts are never touched.
		/// </summary>
		private void AddNodeRow7Labels(ref int rowIndex)
		{
			if (!MainForm.IsSwmmEngine() && GetProfile().NodeRowsVisible[7])
			{
				int lastNode = PointCount - 1;
				for (int i = 0; i <= lastNode; i++)
				{
					NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
					string flowLabel;
					// Unlike rows 5 and 6, this row does not check obj for null.
					if (node.ViewFlows == null || node.IsLabelHidden())
					{
						flowLabel = null;
					}
					else
					{
						flowLabel = GetSecondaryLabels()[7] + Math.Round((double)node.ViewFlows[0], 3).ToString() + Host.SourceText;
					}
					if (!node.IsLabelHidden())
					{
						node.Parts[rowIndex] = flowLabel;
					}
				}
				rowIndex++;
			}
		}

		/// <summary>
		/// Row 6 holds the first ViewHeads value, rounded to three decimals, and is skipped under
		/// the Swmm engine; a missing series gives null.
		/// </summary>
		private void AddNodeRow6Labels(ref int rowIndex)
		{
			if (!MainForm.IsSwmmEngine() && GetProfile().NodeRowsVisible[6])
			{
				int lastNode = PointCount - 1;
				for (int i = 0; i <= lastNode; i++)
				{
					NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
					string headLabel;
					if (node != null && !node.IsLabelHidden())
					{
						if (node.ViewHeads == null)
						{
							headLabel = null;
						}
						else
						{
							headLabel = GetSecondaryLabels()[6] + Math.Round((double)node.ViewHeads[0], 3).ToString() + Host.MessageText;
						}
						node.Parts[rowIndex] = headLabel;
					}
				}
				rowIndex++;
			}
		}

		/// <summary>
		/// Maps a layout level to its primary (conduit) and secondary (node) label arrays. Levels 2
		/// and 3 share the same buffers, and level 3 also moves the legend to the side. Any other
		/// level leaves both arrays and LegendOnSide unchanged.
		/// </summary>
		private void SetLabelSet(int level)
		{
			if (level == 0)
			{
				PrimaryLabels = GetTableLabels();
				SecondaryLabels = GetReportLabels();
				return;
			}
			if (level == 1)
			{
				PrimaryLabels = GetUnitLabels();
				SecondaryLabels = GetLegendLabels();
				return;
			}
			if (level == 2)
			{
				PrimaryLabels = ExportLabelBuffer;
				SecondaryLabels = CompactLabels;
				return;
			}
			if (level == 3)
			{
				PrimaryLabels = ExportLabelBuffer;
				SecondaryLabels = CompactLabels;
				LegendOnSide = true;
			}
		}
#endregion
}
