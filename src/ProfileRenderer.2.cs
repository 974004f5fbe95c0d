using System;
using System.Drawing;

public partial class ProfileRenderer
{
#region Functions
	/// <summary>
	/// Converts each shown node's inflow levels into screen Y positions and stores them in
	/// Outflows; nodes with no inflows or a hidden label end with Outflows set to null.
	/// </summary>
	private void ScaleNodeValues()
	{
		for (int i = 0; i < PointCount; i++)
		{
			NodeElevationData obj = Nodes[gclass91_0[i].ItemIndex];
			obj.Outflows = null;
			if (obj.Inflows != null && !obj.IsLabelHidden())
			{
				obj.Outflows = new float[obj.Inflows.Length];
				for (int num = 0; num < obj.Inflows.Length; num++)
				{
					float value;
					// Levels below the invert are drawn at the invert, so the line never dips
					// under the node floor.
					if (obj.Inflows[num] < obj.InvertElevation)
					{
						value = BaseY - obj.InvertElevation;
					}
					else
					{
						value = BaseY - obj.Inflows[num];
					}
					// Screen Y grows downward, so the distance below BaseY (the top of the range)
					// is scaled and then shifted by the top margin. For example, BaseY 120, level
					// 110, scale 4 and margin 30 give 30 + 10*4 = 70.
					value *= OverbankScale;
					value = ConduitLegendBottom + value;
					obj.Outflows[num] = value;
				}
			}
		}
	}

	/// <summary>
	/// Only the first PointCount - 1 sections are visited, one per conduit between two adjacent
	/// nodes. Heads must already hold at least ElapsedTicks + 1 entries, because nothing is
	/// allocated here.
	/// </summary>
	private void ScaleConduitValues()
	{
		try
		{
			for (int i = 0; i <= PointCount - 2; i++)
			{
				NodeElevationData obj = Nodes[gclass91_0[i].ItemIndex];
				if (!obj.IsLabelHidden() && obj.Volumes != null && obj.Heads != null)
				{
					// The bound is inclusive, so it covers ticks 0 through ElapsedTicks.
					for (int j = 0; j <= Host.ElapsedTicks; j++)
					{
						obj.Heads[j] = (float)(obj.Volumes[j] * OverbankScale);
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
		/// Fills Flows when preview segments are shown and Depths otherwise, using the same
		/// level-to-screen mapping as ScaleNodeValues. HasSeries records whether this node has a
		/// series to draw.
		/// </summary>
		private void ComputeDisplayPositions()
		{
			try
			{
				for (int i = 0; i < PointCount; i++)
				{
					NodeElevationData obj = Nodes[gclass91_0[i].ItemIndex];
					if (obj.HasResults)
					{
						if (HasPreviewSegments)
						{
							// ElapsedTicks + 1 entries are needed because the loop below runs
							// through ElapsedTicks inclusive.
							obj.Flows = new float[Host.ElapsedTicks + 1];
							for (int num = 0; num <= Host.ElapsedTicks; num++)
							{
								obj.Flows[num] = ConduitLegendBottom + (BaseY - obj.WaterLevels[num]) * OverbankScale;
							}
						}
						else
						{
							obj.Depths = new float[Host.ElapsedTicks + 1];
							for (int num = 0; num <= Host.ElapsedTicks; num++)
							{
								obj.Depths[num] = ConduitLegendBottom + (BaseY - obj.WaterLevels[num]) * OverbankScale;
							}
						}
						obj.HasSeries = true;
					}
					else
					{
						obj.HasSeries = false;
					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
		}

		private int CountVisibleNodeRows()
		{
			int num = 0;
			int num2 = GetProfile().NodeRowsVisible.Length - 1;
			for (int i = 0; i <= num2; i++)
			{
				if (GetProfile().NodeRowsVisible[i])
				{
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// TopElevation starts as DisplayElevation and is raised to the host's link depth for this
		/// caption when that depth is higher. It never ends up below DisplayElevation.
		/// </summary>
		private void ApplyNodeLimits()
		{
			int num = Nodes.Count - 1;
			for (int i = 0; i <= num; i++)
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
		/// Indices alternates node, link, node from startIndex to endIndex, so the even offsets are
		/// nodes and the odd offsets are the links between them. For example, startIndex 0 and
		/// endIndex 4 give 3 nodes and 2 links.
		/// </summary>
		private void BuildColumnPairs()
		{
			PointCount = (endIndex - startIndex + 1) / 2 + 1;
			// A range holding a single node would give one point, so it is forced up to two
			// sections. The last section then keeps its default ItemIndex.
			if (PointCount == 1)
			{
				PointCount = 2;
			}
			gclass91_0 = new ProfileSection[PointCount];
			int num = PointCount - 1;
			for (int i = 0; i <= num; i++)
			{
				gclass91_0[i] = new ProfileSection();
			}
			int num2 = -1;
			int num3 = startIndex;
			int num4 = endIndex;
			for (int j = num3; j <= num4; j += 2)
			{
				num2++;
				gclass91_0[num2].ItemIndex = Indices[j];
			}
			num2 = -1;
			num3 = startIndex + 1;
			num4 = endIndex - 1;
			// Links lie strictly between the first and last node, so this loop fills one fewer
			// LinkIndex than there are sections.
			for (int j = num3; j <= num4; j += 2)
			{
				num2++;
				gclass91_0[num2].LinkIndex = Indices[j];
			}
		}

		/// <summary>
		/// Sets the top margin (ConduitLegendBottom) and the bottom margin (BottomInset) from the
		/// widest conduit label and the widest node label. Each margin starts at PanelMargin, which
		/// is what it keeps when its first row is hidden.
		/// </summary>
		private void MeasureLabelColumns(Graphics graphics)
		{
			ConduitLegendBottom = (BottomInset = Host.PanelMargin);
			float maxWidth = 0f;
			if (GetProfile().ConduitRowsVisible[0])
			{
				string text = string.Empty;
				if (GetProfile().ConduitRowsVisible[1])
				{
					text = " (0.0000)";
				}
				int num = PointCount - 1 - 1;
				for (int i = 0; i <= num; i++)
				{
					ConduitLink obj = Conduits[gclass91_0[i].LinkIndex];
					if (!obj.IsLabelHidden())
					{
						string label;
						if (obj.Flows != null && obj.Flows.Length > 0)
						{
							label = string.Format(" ({0})", obj.Flows[0]);
						}
						else
						{
							label = " ";
						}
						// The real value suffix is used only when the placeholder is active and
						// the real suffix is longer; otherwise the placeholder is measured.
						if (label.Length > text.Length && text.Length > 0)
						{
							label = AppConstants.DisplayLabels()[obj.Priority] + " " + obj.Caption + label;
						}
						else
						{
							label = AppConstants.DisplayLabels()[obj.Priority] + " " + obj.Caption + text;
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
			// This must be computed before maxWidth is reset for the node labels, because it
			// depends on the conduit width.
			ConduitLeaderStartY = ConduitTextTop + maxWidth - Host.gridBottom;
			if (GetProfile().NodeRowsVisible[0])
			{
				string text2 = string.Empty;
				maxWidth = 0f;
				if (GetProfile().NodeRowsVisible[1])
				{
					text2 = " (0.0000)";
				}
				int num = PointCount - 1;
				for (int i = 0; i <= num; i++)
				{
					NodeElevationData obj2 = Nodes[gclass91_0[i].ItemIndex];
					if (!obj2.IsLabelHidden())
					{
						string label;
						if (obj2.WaterLevels != null && obj2.WaterLevels.Length > 0)
						{
							label = string.Format(" ({0})", obj2.WaterLevels[0]);
						}
						else
						{
							label = " ";
						}
						if (label.Length > text2.Length && text2.Length > 0)
						{
							label = AppConstants.DisplayLabels()[obj2.Priority] + " " + obj2.Caption + label;
						}
						else
						{
							label = AppConstants.DisplayLabels()[obj2.Priority] + " " + obj2.Caption + text2;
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
			// The flag is set before the fit check, which clears it if the margins have to be
			// shrunk.
			IsLayoutDirty = true;
			FitLabelColumns(graphics);
		}

		/// <summary>
		/// If the plot area left between the margins is less than half the plot height, each margin
		/// is cut by the width of a short label. Neither margin is allowed to drop below
		/// PanelMargin.
		/// </summary>
		private void FitLabelColumns(Graphics graphics)
		{
			float num = PlotBounds.Height / 2f;
			float num2 = PlotBounds.Height - ConduitLegendBottom - BottomInset;
			if (GetProfile().RulerOn)
			{
				// The ruler takes one extra grid row out of the space available for the plot.
				num2 -= Host.gridLeft;
			}
			if (num2 < num)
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

		private void ComputeLabelMargins(float rowCount)
		{
			// The top margin ends at the conduit leader start. It gets a full gridBottom gap when
			// label lines are drawn and a third of that gap otherwise.
			ConduitLegendBottom = ConduitLeaderStartY - PlotBounds.Y;
			if (GetProfile().LabelLines)
			{
				ConduitLegendBottom += Host.gridBottom;
			}
			else
			{
				ConduitLegendBottom += Host.gridBottom / 3f;
			}
			// The bottom margin covers rowCount node rows plus one more row and a second
			// PanelMargin.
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
		/// Finds the highest level (BaseY) and the lowest invert (MinValue) over the nodes, the
		/// optional cross links and the conduits. A stored zero range is replaced by the computed
		/// range, and a user range is applied only where it keeps YMax above MinValue and YMin
		/// below BaseY.
		/// </summary>
		private void ComputeValueRange()
		{
			BaseY = 0f;
			// This is a large starting value, so the first invert found always replaces it.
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
					// When both YMax and YMin are zero, no user range has been set, so the
					// computed extents are adopted.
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

		private void IncludeConduitRanges()
		{
			int num = Conduits.Count - 1;
			for (int i = 0; i <= num; i++)
			{
				UpdateExtents(Conduits[i].StartExtent);
				UpdateExtents(Conduits[i].EndExtent);
			}
		}

		private void IncludeNodeRanges()
		{
			int num = startIndex;
			int num2 = endIndex;
			// Steps by two so that only the node entries of Indices are visited.
			for (int i = num; i <= num2; i += 2)
			{
				NodeElevationData obj = Nodes[Indices[i]];
				float top;
				if (obj.IsOverridden)
				{
					top = obj.EffectiveSideElevation();
				}
				else
				{
					top = obj.TopElevation;
				}
				if (!Host.isFocused)
				{
					// Only the first time step is used, so the range covers the initial water
					// level rather than the peak over the whole run.
					if (obj.WaterLevels != null && obj.WaterLevels[0] > top)
					{
						top = obj.WaterLevels[0];
					}
					if (GetProfile().EGLOn && !HasPreviewSegments && !MainForm.IsEpanetEngine() && obj.Volumes != null && obj.Volumes[0] > 0f)
					{
						top += obj.Volumes[0];
					}
				}
				if (top > BaseY)
				{
					BaseY = top;
				}
				if (obj.InvertElevation < MinValue)
				{
					MinValue = obj.InvertElevation;
				}
			}
		}

		private void IncludeCrossLinkRanges()
		{
			int num = startIndex;
			int num2 = endIndex;
			for (int i = num; i <= num2; i += 2)
			{
				NodeElevationData obj = Nodes[Indices[i]];
				// Side links that have points are skipped. For the remaining links, an outgoing
				// link uses its inlet, and an incoming link is counted only when closed and then
				// uses its outlet.
				if (!obj.IsLabelHidden() && obj.Links.Count > 0)
				{
					int num3 = obj.Links.Count - 1;
					for (int j = 0; j <= num3; j++)
					{
						ConduitLink obj2 = obj.Links[j];
						if (!obj2.HasPoints())
						{
							if (obj2.Is2D)
							{
								if (!GetProfile().Show2DCrossLinks)
								{
									continue;
								}
								if (obj.IsOverridden)
								{
									// For a 2D link on an overridden node, the depth is rewritten
									// to the side elevation minus the invert before the span is
									// measured.
									obj2.Depth = obj.EffectiveSideElevation() - obj.InvertElevation;
								}
							}
							float lhs;
							if (AppHelpers.EqualsIgnoreCaseTrimmed(obj2.FromNode, obj.Caption))
							{
								lhs = obj2.InletElevation;
							}
							else
							{
								if (!obj2.IsClosed())
								{
									continue;
								}
								lhs = obj2.OutletElevation;
							}
							float num4 = lhs + obj2.Depth;
							if (num4 > BaseY)
							{
								BaseY = num4;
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
	/// Picks the most detailed label set that fits and then tries to lay out the conduit labels
	/// followed by the node labels. Each failure moves to a shorter label set, and level 3 moves
	/// the legend to the side, which stops the loop.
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
				// The loop makes at most 3 - LayoutPass attempts. An attempt in which both layouts
				// succeed does not exit the loop, so the later attempts lay the labels out again.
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

		private void ChooseLabelLevel(Graphics graphics)
		{
			// This is the horizontal space per point after both side insets. A zero result is
			// replaced by 1 to keep it positive.
			float num = (PlotBounds.Width - LeftInset * 2f) / PointCount;
			if (num == 0f)
			{
				num = 1f;
			}
			// Three sample labels of decreasing length are measured, and the first one that fits
			// in the per-point width picks the label level, from 0 (the fullest) down to 3.
			string text = Localizer2.GetLocalizedString("2987") + " = 168.88 ft";
			float width = graphics.MeasureString(text, Host.NoteFont).Width;
			text = "I2=168.88 ft";
			float width2 = graphics.MeasureString(text, Host.NoteFont).Width;
			text = "168.88 ft";
			float width3 = graphics.MeasureString(text, Host.NoteFont).Width;
			if (num > width)
			{
				LayoutPass = 0;
				return;
			}
			if (num > width2)
			{
				LayoutPass = 1;
				return;
			}
			if (num > width3)
			{
				LayoutPass = 2;
				return;
			}
			LayoutPass = 3;
		}

		/// <summary>
		/// Records which compact row holds conduit rows 1 and 4. The value stays -1 when that row
		/// is hidden, and the count of visible rows sizes each conduit's Parts.
		/// </summary>
		private void AssignConduitRowIndexes()
		{
			int num = 0;
			NodeLabelStep = -1;
			LinkLabelStep = -1;
			int num2 = GetProfile().ConduitRowsVisible.Length - 1;
			for (int i = 0; i <= num2; i++)
			{
				if (GetProfile().ConduitRowsVisible[i])
				{
					if (i == 1)
					{
						LinkLabelStep = num;
					}
					else if (i == 4)
					{
						NodeLabelStep = num;
					}
					num++;
				}
			}
			SetConduitLabelLevel(num);
		}

		private void SetConduitLabelLevel(int rowCount)
		{
			int num = PointCount - 1 - 1;
			for (int i = 0; i <= num; i++)
			{
				ConduitLink obj = Conduits[gclass91_0[i].LinkIndex];
				if (!obj.IsLabelHidden())
				{
					obj.AllocateParts(rowCount);
				}
			}
		}

		private void AssignNodeRowIndexes()
		{
			int num = 0;
			NodeCount = -1;
			MarkerCount = (LinkCount = -1);
			VisibleEnd = -1;
			VisibleStart = -1;
			int num2 = GetProfile().NodeRowsVisible.Length - 1;
			for (int i = 0; i <= num2; i++)
			{
				if (GetProfile().NodeRowsVisible[i])
				{
					if (i == 1)
					{
						MarkerCount = num;
					}
					else if (i == 2)
					{
						LinkCount = num;
					}
					else if (i == 5)
					{
						// Rows 5, 6 and 7 depend on the engine. A row that does not apply is
						// skipped without taking a slot, so the slots stay in line with the rows
						// that LayoutNodeLabels fills.
						if (MainForm.IsEpanetEngine())
						{
							continue;
						}
						NodeCount = num;
					}
					else if (i == 6)
					{
						if (MainForm.IsSwmmEngine())
						{
							continue;
						}
						VisibleStart = num;
					}
					else if (i == 7)
					{
						if (MainForm.IsSwmmEngine())
						{
							continue;
						}
						VisibleEnd = num;
					}
					num++;
				}
			}
			SetNodeLabelLevel(num);
		}

		private void SetNodeLabelLevel(int rowCount)
		{
			int num = PointCount - 1;
			for (int i = 0; i <= num; i++)
			{
				NodeElevationData obj = Nodes[gclass91_0[i].ItemIndex];
				if (!obj.IsLabelHidden())
				{
					obj.AllocateParts(rowCount);
				}
			}
		}

		private bool LayoutConduitLabels(Graphics graphics)
		{
			int num = 0;
			int num3;
			if (GetProfile().ConduitRowsVisible[0])
			{
				int num4 = PointCount - 1 - 1;
				for (num3 = 0; num3 <= num4; num3++)
				{
					ConduitLink obj = Conduits[gclass91_0[num3].LinkIndex];
					if (!obj.IsLabelHidden())
					{
						string text;
						if (string.IsNullOrEmpty(GetPrimaryLabels()[0]))
						{
							text = obj.Caption;
						}
						else
						{
							text = obj.GetCaption() + " " + obj.Caption;
						}
						// num is the compact row index, and it only advances for visible rows, so
						// Parts holds no gaps for hidden rows.
						obj.Parts[num] = text;
					}
				}
				num++;
			}
			if (GetProfile().ConduitRowsVisible[1])
			{
				int num5 = PointCount - 1 - 1;
				for (num3 = 0; num3 <= num5; num3++)
				{
					ConduitLink obj2 = Conduits[gclass91_0[num3].LinkIndex];
					if (!obj2.IsLabelHidden())
					{
						string text2 = ((obj2.Flows == null) ? null : GetPrimaryLabels()[1] + Math.Round((double)obj2.Flows[0], 3).ToString() + Host.FileNameText);
						obj2.Parts[num] = text2;
					}
				}
				num++;
			}
			if (GetProfile().ConduitRowsVisible[2])
			{
				int num6 = PointCount - 1 - 1;
				for (num3 = 0; num3 <= num6; num3++)
				{
					ConduitLink obj3 = Conduits[gclass91_0[num3].LinkIndex];
					if (!obj3.IsLabelHidden())
					{
						string text3 = ((!obj3.IsClosed()) ? null : GetPrimaryLabels()[2] + Math.Round((double)obj3.Length, 3).ToString() + Host.NameText);
						obj3.Parts[num] = text3;
					}
				}
				num++;
			}
			if (GetProfile().ConduitRowsVisible[3])
			{
				int num7 = PointCount - 1 - 1;
				for (num3 = 0; num3 <= num7; num3++)
				{
					ConduitLink obj4 = Conduits[gclass91_0[num3].LinkIndex];
					if (!obj4.IsLabelHidden())
					{
						obj4.Parts[num] = ((!obj4.HasPoints() && !obj4.HasParts()) ? GetPrimaryLabels()[3] + Math.Round((double)obj4.Depth, 3).ToString() + Host.NameText : null);
					}
				}
				num++;
			}
			if (GetProfile().ConduitRowsVisible[4])
			{
				int num8 = PointCount - 1 - 1;
				for (num3 = 0; num3 <= num8; num3++)
				{
					ConduitLink obj5 = Conduits[gclass91_0[num3].LinkIndex];
					if (!obj5.IsLabelHidden())
					{
						string text4;
						if (obj5.Velocities == null)
						{
							text4 = null;
						}
						else if (!obj5.IsClosed() && obj5.Velocities[0] == 0f)
						{
							text4 = null;
						}
						else
						{
							text4 = GetPrimaryLabels()[4] + obj5.Velocities[0].ToString() + Host.FolderText;
						}
						obj5.Parts[num] = text4;
					}
				}
				num++;
			}
			if (GetProfile().ConduitRowsVisible[5] && MainForm.IsSwmmEngine())
			{
				string text5 = string.Empty;
				if (Host.NameText != null)
				{
					text5 = Host.NameText + "/" + Host.NameText.Trim();
				}
				int num9 = PointCount - 1 - 1;
				for (num3 = 0; num3 <= num9; num3++)
				{
					ConduitLink obj6 = Conduits[gclass91_0[num3].LinkIndex];
					if (!obj6.IsLabelHidden())
					{
						string text6 = ((obj6.Priority != 5) ? null : GetPrimaryLabels()[5] + AppHelpers.RoundToDefaultPrecision(obj6.Slope).ToString() + text5);
						obj6.Parts[num] = text6;
					}
				}
				num++;
			}
			if (GetProfile().ConduitRowsVisible[6] && MainForm.IsSwmmEngine())
			{
				int num10 = PointCount - 1 - 1;
				for (num3 = 0; num3 <= num10; num3++)
				{
					ConduitLink obj7 = Conduits[gclass91_0[num3].LinkIndex];
					if (!obj7.IsLabelHidden())
					{
						string text7 = ((obj7.Priority != 5) ? null : GetPrimaryLabels()[6] + obj7.InletElevation.ToString() + Host.NameText);
						obj7.Parts[num] = text7;
					}
				}
				num++;
			}
			if (GetProfile().ConduitRowsVisible[7] && MainForm.IsSwmmEngine())
			{
				int num11 = PointCount - 1 - 1;
				for (num3 = 0; num3 <= num11; num3++)
				{
					ConduitLink obj8 = Conduits[gclass91_0[num3].LinkIndex];
					if (!obj8.IsLabelHidden())
					{
						string text8 = ((obj8.Priority != 5) ? null : GetPrimaryLabels()[7] + obj8.OutletElevation.ToString() + Host.NameText);
						obj8.Parts[num] = text8;
					}
				}
				num++;
			}
			float x = LeftInset;
			if (string.IsNullOrEmpty(GetPrimaryLabels()[0]))
			{
				string text9 = Localizer2.GetLocalizedString("281") + ":";
				float num12 = graphics.MeasureString(text9, Host.FooterFont).Width + 6f * Host.axisOffset;
				if (num12 > x)
				{
					x = num12;
				}
			}
			ConduitTextTop = Host.PanelMargin;
			ConduitLeaderStartY = ConduitTextTop + num * Host.gridLeft;
			ConduitTextTop += PlotBounds.Y;
			ConduitLeaderStartY += PlotBounds.Y;
			x += PlotBounds.X;
			float num13 = ConduitTextTop - 3f * Host.axisOffset;
			int num2 = 0;
			int num14 = PointCount - 1 - 1;
			for (num3 = 0; num3 <= num14; num3++)
			{
				ConduitLink obj9 = Conduits[gclass91_0[num3].LinkIndex];
				float width = Host.MeasureMaxTextWidth(graphics, Host.NoteFont, obj9.Parts) + 2f * Host.axisOffset;
				// Box height is one grid row per part plus padding. A null Parts array gives a box
				// of padding only.
				float height = ((obj9.Parts == null) ? 0f : ((float)obj9.Parts.Length * Host.gridLeft)) + 6f * Host.axisOffset;
				obj9.SetBounds(x, num13, width, height);
				x += width;
				num2++;
			}
			// The conduit labels do not fit when their total width runs past the right edge less
			// half an inset; the caller then tries a shorter label set.
			if (x > PlotBounds.Right - LeftInset / 2f)
			{
				return false;
			}
			// Leftover width is shared out evenly, and the box at position i is shifted by i
			// shares, so the gaps between the boxes are equal.
			x = (PlotBounds.Right - LeftInset / 2f - x) / num2;
			int num15 = PointCount - 1 - 1;
			for (num3 = 0; num3 <= num15; num3++)
			{
				ConduitLink obj10 = Conduits[gclass91_0[num3].LinkIndex];
				obj10.Bounds.Offset(x * num3, 0f);
			}
			return true;
		}

		private bool LayoutNodeLabels(Graphics graphics)
		{
			int num = 0;
			int num2;
			int num3;
			if (GetProfile().NodeRowsVisible[0])
			{
				num3 = PointCount - 1;
				for (num2 = 0; num2 <= num3; num2++)
				{
					NodeElevationData obj = Nodes[gclass91_0[num2].ItemIndex];
					if (obj != null && !obj.IsLabelHidden())
					{
						string text;
						if (GetSecondaryLabels()[0] == string.Empty)
						{
							text = obj.Caption;
						}
						else
						{
							text = obj.GetStateName() + " " + obj.Caption;
						}
						obj.Parts[num] = text;
					}
				}
				num++;
			}
			if (GetProfile().NodeRowsVisible[1])
			{
				num3 = PointCount - 1;
				for (num2 = 0; num2 <= num3; num2++)
				{
					NodeElevationData obj2 = Nodes[gclass91_0[num2].ItemIndex];
					if (obj2 != null && !obj2.IsLabelHidden())
					{
						string text2 = ((obj2.WaterLevels == null) ? null : GetSecondaryLabels()[1] + obj2.WaterLevels[0].ToString() + Host.DescriptionText);
						obj2.Parts[num] = text2;
					}
				}
				num++;
			}
			if (GetProfile().NodeRowsVisible[2])
			{
				num3 = PointCount - 1;
				for (num2 = 0; num2 <= num3; num2++)
				{
					NodeElevationData obj3 = Nodes[gclass91_0[num2].ItemIndex];
					if (obj3 != null && !obj3.IsLabelHidden())
					{
						string text3 = ((obj3.WaterLevels == null) ? null : GetSecondaryLabels()[2] + obj3.WaterLevels[0].ToString() + Host.DescriptionText);
						obj3.Parts[num] = text3;
					}
				}
				num++;
			}
			if (GetProfile().NodeRowsVisible[3])
			{
				num3 = PointCount - 1;
				for (num2 = 0; num2 <= num3; num2++)
				{
					NodeElevationData obj4 = Nodes[gclass91_0[num2].ItemIndex];
					if (obj4 != null && !obj4.IsLabelHidden())
					{
						obj4.Parts[num] = GetSecondaryLabels()[3] + Math.Round((double)obj4.TopElevation, 3).ToString() + Host.NameText;
					}
				}
				num++;
			}
			if (GetProfile().NodeRowsVisible[4])
			{
				num3 = PointCount - 1;
				for (num2 = 0; num2 <= num3; num2++)
				{
					NodeElevationData obj5 = Nodes[gclass91_0[num2].ItemIndex];
					if (obj5 != null && !obj5.IsLabelHidden())
					{
						obj5.Parts[num] = GetSecondaryLabels()[4] + Math.Round((double)Nodes[gclass91_0[num2].ItemIndex].InvertElevation, 3).ToString() + Host.NameText;
					}
				}
				num++;
			}
			AddNodeRow5Labels(ref num);
			AddNodeRow6Labels(ref num);
			AddNodeRow7Labels(ref num);
			float x = LeftInset;
			if (string.IsNullOrEmpty(GetSecondaryLabels()[0]))
			{
				string text4 = Localizer2.GetLocalizedString("276") + ":";
				float num4 = graphics.MeasureString(text4, Host.FooterFont).Width + 6f * Host.axisOffset;
				if (num4 > x)
				{
					x = num4;
				}
			}
			x += PlotBounds.X;
			float top = LevelScale - 3f * Host.axisOffset;
			int count = 0;
			// This adds one extra row of height to every node box beyond the rows that were
			// filled.
			num++;
			int num5 = PointCount - 1;
			for (num2 = 0; num2 <= num5; num2++)
			{
				NodeElevationData obj6 = Nodes[gclass91_0[num2].ItemIndex];
				if (obj6 != null && !obj6.IsLabelHidden())
				{
					float width = Host.MeasureMaxTextWidth(graphics, Host.NoteFont, obj6.Parts) + 2f * Host.axisOffset;
					float height = num * Host.gridLeft + 6f * Host.axisOffset;
					obj6.SetBounds(x, top, width, height);
					x += width;
					count++;
				}
			}
			if (x > PlotBounds.Right - LeftInset / 2f)
			{
				return false;
			}
			// count is zero when every node label is hidden. In that case the float division
			// produces infinity or NaN, and no box is shifted.
			x = (PlotBounds.Right - LeftInset / 2f - x) / count;
			count = 0;
			num3 = PointCount - 1;
			for (num2 = 0; num2 <= num3; num2++)
			{
				NodeElevationData obj7 = Nodes[gclass91_0[num2].ItemIndex];
				if (obj7 != null && !obj7.IsLabelHidden())
				{
					obj7.Bounds.Offset(x * count, 0f);
					count++;
				}
			}
			return true;
		}

		private void AddNodeRow5Labels(ref int rowIndex)
		{
			if (!MainForm.IsEpanetEngine() && GetProfile().NodeRowsVisible[5])
			{
				int num = PointCount - 1;
				for (int i = 0; i <= num; i++)
				{
					NodeElevationData obj = Nodes[gclass91_0[i].ItemIndex];
					string text;
					if (obj != null && !obj.IsLabelHidden())
					{
						if (obj.SurfaceAreas == null)
						{
							text = null;
						}
						else
						{
							text = GetSecondaryLabels()[5] + Math.Round((double)obj.SurfaceAreas[0], 3).ToString() + Host.TitleText;
						}
						obj.Parts[rowIndex] = text;
					}
				}
				rowIndex++;
			}
		}

		private void AddNodeRow7Labels(ref int rowIndex)
		{
			if (!MainForm.IsSwmmEngine() && GetProfile().NodeRowsVisible[7])
			{
				int num = PointCount - 1;
				for (int i = 0; i <= num; i++)
				{
					NodeElevationData obj = Nodes[gclass91_0[i].ItemIndex];
					string text;
					// Unlike rows 5 and 6, this row does not check obj for null.
					if (obj.ViewFlows == null || obj.IsLabelHidden())
					{
						text = null;
					}
					else
					{
						text = GetSecondaryLabels()[7] + Math.Round((double)obj.ViewFlows[0], 3).ToString() + Host.SourceText;
					}
					if (!obj.IsLabelHidden())
					{
						obj.Parts[rowIndex] = text;
					}
				}
				rowIndex++;
			}
		}

		private void AddNodeRow6Labels(ref int rowIndex)
		{
			if (!MainForm.IsSwmmEngine() && GetProfile().NodeRowsVisible[6])
			{
				int num = PointCount - 1;
				for (int i = 0; i <= num; i++)
				{
					NodeElevationData obj = Nodes[gclass91_0[i].ItemIndex];
					string text;
					if (obj != null && !obj.IsLabelHidden())
					{
						if (obj.ViewHeads == null)
						{
							text = null;
						}
						else
						{
							text = GetSecondaryLabels()[6] + Math.Round((double)obj.ViewHeads[0], 3).ToString() + Host.MessageText;
						}
						obj.Parts[rowIndex] = text;
					}
				}
				rowIndex++;
			}
		}

		/// <summary>
		/// Levels 2 and 3 use the same compact labels, and level 3 also moves the legend to the
		/// side.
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
