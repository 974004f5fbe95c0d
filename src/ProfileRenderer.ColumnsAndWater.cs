/*
 * Draws the text and water layers of a profile plot: labels for each conduit and node with their
 * connecting lines, either rotated vertically or stacked as horizontal rows, plus the water fill,
 * surcharge markers, titles and legends. The label methods read each element's time series at the
 * given time index and write the formatted rows into its Parts array. They also set or read its
 * Bounds, and draw a highlight frame when its caption matches the host's last-selected or hover
 * caption. The water methods fill the polygon returned by GetCurvePoints, then draw markers and
 * grid lines using the shared static fillBrush and linePen, setting their colour and width before
 * each use.
 */
using PCSWMM;
using PCSWMM.Properties;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

public partial class ProfileRenderer
{
	/// <summary>
	/// Draws rotated conduit labels in a band starting at ConduitTextTop and rotated node labels in
	/// a band below the plot, and does nothing when the renderer is disabled. Each label's box is
	/// stored on its element through SetBounds before any frame is drawn around it.
	/// </summary>
	private void DrawTextVertically(Graphics graphics, int timeIndex)
	{
		if (!this.Enabled)
		{
			return;
		}
		SolidBrush solidBrush = new SolidBrush(NUIManager.Palette.WindowText);
		StringFormat stringFormat = new StringFormat();
		// DirectionVertical rotates every DrawString call that passes this format, both headers
		// and all labels.
		stringFormat.FormatFlags = StringFormatFlags.DirectionVertical;
		SolidBrush redBrush = new SolidBrush(Color.Red);
		Pen hoverPen = new Pen(Color.FromArgb(255, 60, 60, 60), this.Host.markerSize);
		Pen selectedPen = new Pen(Color.Red, this.Host.markerSize);
		Brush brush = null;
		// Single-slot array reused for every label, so MeasureMaxTextWidth, which takes an array,
		// measures one string at a time.
		string[] array = new string[1];
		Pen leaderPen;
		// The connecting-line colour depends on whether the host is exporting; its width matches
		// the other pens.
		if (this.Host.IsExporting)
		{
			leaderPen = new Pen(Color.Gray, this.Host.markerSize);
		}
		else
		{
			leaderPen = new Pen(Color.DarkGray, this.Host.markerSize);
		}
		try
		{
			// All vertical label boxes share one width, gridLeft plus 4, because rotated text runs
			// along the height; halfRow centres each label column on its section's x.
			float labelWidth = this.Host.gridLeft + 4f;
			float halfRow = this.Host.gridLeft / 2f;
			float position;
			// Index 0 of ConduitRowsVisible turns the whole conduit band on, and index 1 adds the
			// flow value to the header and to each label.
			if (this.GetProfile().ConduitRowsVisible[0])
			{
				float x = this.PlotBounds.X + this.Host.PanelMargin;
				float top = this.ConduitTextTop;
				string header;
				if (this.GetProfile().ConduitRowsVisible[1])
				{
					header = string.Format(Localizer2.GetLocalizedString("5970"), "," + this.Host.FileNameText);
				}
				else
				{
					header = Localizer2.GetLocalizedString("5944");
				}
				graphics.DrawString(header, this.Host.FooterFont, solidBrush, x, top, stringFormat);
				top -= 3f;
				// position holds the x of the last accepted label; starting at 0 means the first
				// label must lie beyond gridLeft.
				position = 0f;
				int i = 0;
				while (i < this.PointCount)
				{
					float labelX = this.Sections[i].MaxOffset - halfRow;
					// A label is skipped if it starts within gridLeft of the previous one. With
					// gridLeft 12 and a previous label at 100, one at 110 is skipped and one at
					// 113 is drawn. position advances before the null and hidden checks, so a
					// skipped-over hidden conduit still reserves space.
					if (labelX > position + this.Host.gridLeft)
					{
						position = labelX;
						ConduitLink conduit = this.Conduits[this.Sections[i].LinkIndex];
						if (conduit != null && !conduit.IsLabelHidden())
						{
							string valueText;
							if (this.GetProfile().ConduitRowsVisible[1] && conduit.Flows != null)
							{
								// Flow at this time step, rounded to 3 decimals: 1.23456 becomes "
								// (1.235)".
								valueText = " (" + Math.Round((double)conduit.Flows[timeIndex], 3).ToString() + ")";
							}
							else
							{
								valueText = string.Empty;
							}
							string label;
							// The prefix is the conduit's own caption when IsLayerTypeExtended
							// accepts its Priority, otherwise the first primary label; either
							// prefix is dropped when IsLayoutDirty is false.
							if (this.MainForm.IsLayerTypeExtended(conduit.Priority))
							{
								label = conduit.GetCaption() + " ";
							}
							else
							{
								label = this.GetPrimaryLabels()[0];
							}
							if (!this.IsLayoutDirty)
							{
								label = string.Empty;
							}
							label = label + conduit.Caption + valueText;
							array[0] = label;
							// The box starts one unit left of the column and the text is drawn at
							// labelX + 1, so the text stays on the original column.
							labelX -= 1f;
							// For rotated text the measured width becomes the box height, plus 3
							// units of padding.
							float labelHeight = this.Host.MeasureMaxTextWidth(graphics, this.Host.NoteFont, array) + 3f;
							conduit.SetBounds(labelX, top, labelWidth, labelHeight);
							// Selection takes priority over hover; the connector runs from the
							// section's Spacing y to 6 units past the end of the label box.
							if (conduit.Caption == this.Host.LastElementId)
							{
								conduit.DrawHighlight(graphics, selectedPen, conduit.Bounds, this.GetProfile().LabelLines);
								graphics.DrawLine(selectedPen, this.Sections[i].MaxOffset, this.Sections[i].Spacing, this.Sections[i].MaxOffset, top + labelHeight + 6f);
							}
							else if (this.Host.HoverState && conduit.Caption == this.Host.HoverItemName)
							{
								conduit.DrawControlFrame(graphics, hoverPen, conduit.Bounds, this.GetProfile().LabelLines);
								graphics.DrawLine(hoverPen, this.Sections[i].MaxOffset, this.Sections[i].Spacing, this.Sections[i].MaxOffset, top + labelHeight + 6f);
							}
							graphics.DrawString(label, this.Host.NoteFont, solidBrush, labelX + 1f, top + 2f, stringFormat);
						}
					}
					i++;
				}
			}
			// The node band starts below the plot and moves down one more gridLeft when the ruler
			// is shown.
			if (this.GetProfile().RulerOn)
			{
				position = this.PlotBottom + this.Host.PanelMargin + this.Host.gridLeft;
			}
			else
			{
				position = this.PlotBottom + this.Host.PanelMargin;
			}
			if (this.GetProfile().NodeRowsVisible[0])
			{
				float x2 = this.PlotBounds.X + this.Host.PanelMargin;
				string nodeHeader;
				if (this.GetProfile().NodeRowsVisible[1])
				{
					nodeHeader = string.Format(Localizer2.GetLocalizedString("5971"), "," + this.Host.DescriptionText);
				}
				else
				{
					nodeHeader = Localizer2.GetLocalizedString("5942");
				}
				graphics.DrawString(nodeHeader, this.Host.FooterFont, solidBrush, x2, position, stringFormat);
				string nodeValueText = string.Empty;
				// lastX plays the overlap role that position played for conduits, but it only
				// advances when the node exists and is not hidden.
				float lastX = 0f;
				position -= 3f;
				int i2 = 0;
				while (i2 < this.PointCount)
				{
					float nodeX = this.Sections[i2].OriginX - halfRow - 1f;
					if (nodeX > lastX + this.Host.gridLeft)
					{
						NodeElevationData node = this.Nodes[this.Sections[i2].ItemIndex];
						if (node != null && !node.IsLabelHidden())
						{
							// The colour is reset for each node because a previous node may have
							// turned the shared brush red.
							solidBrush.Color = NUIManager.Palette.WindowText;
							lastX = nodeX;
							if (this.GetProfile().NodeRowsVisible[1] && node.WaterLevels != null)
							{
								nodeValueText = " (" + Math.Round((double)node.WaterLevels[timeIndex], 3).ToString() + ") ";
								// A water level at or above the section's Slope value draws that
								// node's label in red.
								if ((double)node.WaterLevels[timeIndex] >= this.Sections[i2].Slope)
								{
									solidBrush.Color = Color.Red;
								}
							}
							else
							{
								nodeValueText = string.Empty;
							}
							string nodeLabel;
							// The prefix is the node's state name when IsLayerTypeEnabled accepts
							// its Priority, otherwise the first secondary label; both are dropped
							// when IsLayoutDirty is false.
							if (this.MainForm.IsLayerTypeEnabled(node.Priority))
							{
								nodeLabel = node.GetStateName() + " ";
							}
							else
							{
								nodeLabel = this.GetSecondaryLabels()[0];
							}
							if (!this.IsLayoutDirty)
							{
								nodeLabel = string.Empty;
							}
							nodeLabel = nodeLabel + node.Caption + nodeValueText;
							array[0] = nodeLabel;
							float nodeLabelHeight = this.Host.MeasureMaxTextWidth(graphics, this.Host.NoteFont, array) + 3f;
							node.SetBounds(nodeX, position, labelWidth, nodeLabelHeight);
							if (node.Caption == this.Host.LastNodeId)
							{
								node.DrawHighlight(graphics, selectedPen, node.Bounds, this.GetProfile().LabelLines);
								// The node connector runs from the section's MaxValue y to 2 units
								// above the label band.
								graphics.DrawLine(selectedPen, this.Sections[i2].OriginX, this.Sections[i2].MaxValue, this.Sections[i2].OriginX, position - 2f);
							}
							else if (!this.Host.HoverState && node.Caption == this.Host.HoverItemName)
							{
								node.DrawControlFrame(graphics, hoverPen, node.Bounds, this.GetProfile().LabelLines);
								graphics.DrawLine(hoverPen, this.Sections[i2].OriginX, this.Sections[i2].MaxValue, this.Sections[i2].OriginX, position - 2f);
							}
							else if (this.GetProfile().LabelLines)
							{
								graphics.DrawLine(leaderPen, this.Sections[i2].OriginX, this.Sections[i2].MaxValue, this.Sections[i2].OriginX, position - 2f);
							}
							graphics.DrawString(nodeLabel, this.Host.NoteFont, solidBrush, nodeX + 1f, position + 2f, stringFormat);
						}
					}
					i2++;
				}
			}
		}
		catch (Exception ex)
		{
			// An exception ends the remaining labels and its message is drawn on the canvas; the
			// finally block still disposes every pen and brush.
			this.DrawErrorText(graphics, ex.Message, "Draw Text vertically");
		}
		finally
		{
			if (brush != null)
			{
				brush.Dispose();
			}
			redBrush.Dispose();
			solidBrush.Dispose();
			solidBrush = null;
			hoverPen.Dispose();
			hoverPen = null;
			selectedPen.Dispose();
			selectedPen = null;
			leaderPen.Dispose();
			leaderPen = null;
		}
	}

	/// <summary>
	/// Lays labels out as stacked text rows, each gridLeft tall: conduit rows start at
	/// ConduitTextTop and node rows at LevelScale. Bent connecting lines run from the plot to each
	/// label box. Bounds must already be set on each element. The method updates Parts and node
	/// ResultCount, sets HorizontalTextBottom for later layout, and restores the clip to clipBounds
	/// on every exit.
	/// </summary>
	private void DrawTextHorizontally(Graphics graphics, int timeIndex)
	{
		SolidBrush solidBrush = new SolidBrush(NUIManager.Palette.WindowText);
		SolidBrush redBrush = new SolidBrush(Color.Red);
		Pen hoverPen = new Pen(Color.FromArgb(255, 60, 60, 60), this.Host.markerSize);
		Pen selectedPen = new Pen(Color.Red, this.Host.markerSize);
		Brush brush = null;
		Brush[] rowBrushes = null;
		Pen leaderPen;
		if (this.Host.IsExporting)
		{
			leaderPen = new Pen(Color.Gray, this.Host.markerSize);
		}
		else
		{
			leaderPen = new Pen(Color.DarkGray, this.Host.markerSize);
		}
		try
		{
			// The conduit header is drawn only when the first primary label is empty and at least
			// one conduit row flag is set.
			if (string.IsNullOrEmpty(this.GetPrimaryLabels()[0]) && this.HasVisibleConduitRows())
			{
				this.DrawConduitHeader(graphics, solidBrush);
			}
			int rowCount;
			// The row count for every conduit comes from the first section's conduit.
			// conduitTextBottom is where connectors meet the label rows: 3 rows, gridLeft 12,
			// axisOffset 1 and ConduitTextTop 40 give 40 + 36 + 3 = 79.
			if (this.Conduits[this.Sections[0].LinkIndex].Parts == null)
			{
				rowCount = 0;
			}
			else
			{
				rowCount = this.Conduits[this.Sections[0].LinkIndex].Parts.Length;
			}
			float conduitTextBottom = this.ConduitTextTop + (float)rowCount * this.Host.gridLeft + 3f * this.Host.axisOffset;
			// The connector geometry (step, gap and the dog-leg length bend) is scaled by
			// axisOffset.
			float step = 8f * this.Host.axisOffset;
			float gap = 3f * this.Host.axisOffset;
			float bend = step * 2f;
			float minLeaderY = this.InnerBounds.Y - gap;
			// Conduit loops stop one short of PointCount, while node loops cover every section.
			for (int i = 0; i < this.PointCount - 1; i++)
			{
				ConduitLink conduit = this.Conduits[this.Sections[i].LinkIndex];
				if (conduit.Parts != null && !conduit.IsLabelHidden())
				{
					float lineX = this.Sections[i].MaxOffset;
					float elbowY;
					if (this.GetProfile().RulerOn)
					{
						elbowY = this.PlotTop - gap;
					}
					else
					{
						elbowY = this.ConduitLegendBottom - gap;
					}
					float startY = this.Sections[i].Spacing;
					float endY = conduitTextBottom;
					// When the section's Spacing y is above InnerBounds less gap, the connector
					// starts at that limit and ends at the label box's bottom, with the elbow
					// midway: a limit of 50 and Bounds.Bottom 20 give elbowY 35.
					if (startY < minLeaderY)
					{
						startY = minLeaderY;
						endY = conduit.Bounds.Bottom;
						elbowY = (startY + endY) / 2f;
					}
					if (conduit.Caption == this.Host.LastElementId)
					{
						// With LabelLines off and a run of at least five steps, the highlight is a
						// three-segment dog-leg: down by bend, diagonal to the label's centre,
						// then vertical to the elbow. Otherwise it is vertical to the elbow, then
						// diagonal to a point step units inside the label's left edge.
						if (!this.GetProfile().LabelLines && startY - endY >= step * 5f)
						{
							float midX = conduit.Bounds.X + conduit.Bounds.Width / 2f;
							graphics.DrawLine(selectedPen, lineX, startY, lineX, startY - bend);
							graphics.DrawLine(selectedPen, lineX, startY - bend, midX, elbowY + bend);
							graphics.DrawLine(selectedPen, midX, elbowY + bend, midX, elbowY);
						}
						else
						{
							graphics.DrawLine(selectedPen, lineX, startY, lineX, elbowY);
							graphics.DrawLine(selectedPen, lineX, elbowY, conduit.Bounds.X + step, endY);
						}
					}
					else if (this.Host.HoverState && conduit.Caption == this.Host.HoverItemName)
					{
						if (!this.GetProfile().LabelLines && startY - endY >= step * 5f)
						{
							float midX = conduit.Bounds.X + conduit.Bounds.Width / 2f;
							graphics.DrawLine(hoverPen, lineX, startY, lineX, startY - bend);
							graphics.DrawLine(hoverPen, lineX, startY - bend, midX, elbowY + bend);
							graphics.DrawLine(hoverPen, midX, elbowY + bend, midX, elbowY);
						}
						else
						{
							graphics.DrawLine(hoverPen, lineX, startY, lineX, elbowY);
							graphics.DrawLine(hoverPen, lineX, elbowY, conduit.Bounds.X + step, endY);
						}
					}
					else if (this.GetProfile().LabelLines)
					{
						// Conduits that are not highlighted get the two-segment connector only
						// when LabelLines is on.
						graphics.DrawLine(leaderPen, lineX, startY, lineX, elbowY);
						graphics.DrawLine(leaderPen, lineX, elbowY, conduit.Bounds.X + step, endY);
					}
				}
			}
			// Second pass: all text is drawn after all connectors, so no connector is painted over
			// a label.
			for (int i = 0; i < this.PointCount - 1; i++)
			{
				ConduitLink conduit = this.Conduits[this.Sections[i].LinkIndex];
				if (conduit.Parts != null && !conduit.IsLabelHidden())
				{
					// Refreshes the flow and velocity rows for this time step; each refresh does
					// nothing when its row index is negative.
					this.UpdateConduitFirstColumn(conduit, timeIndex);
					this.UpdateConduitFlowColumn(conduit, timeIndex);
					if (conduit.Caption == this.Host.LastElementId)
					{
						conduit.DrawHighlight(graphics, selectedPen, conduit.Bounds, this.GetProfile().LabelLines);
					}
					else if (this.Host.HoverState && conduit.Caption == this.Host.HoverItemName)
					{
						conduit.DrawControlFrame(graphics, hoverPen, conduit.Bounds, this.GetProfile().LabelLines);
					}
					float x = conduit.Bounds.X + 2f * this.Host.axisOffset;
					float textY = this.ConduitTextTop;
					for (int j = 0; j < conduit.Parts.Length; j++)
					{
						// Null or empty rows still advance textY, so each row stays on the same
						// line across all conduits.
						if (!string.IsNullOrEmpty(conduit.Parts[j]))
						{
							graphics.DrawString(conduit.Parts[j], this.Host.NoteFont, solidBrush, x, textY);
						}
						textY += this.Host.gridLeft;
					}
				}
			}
			// A date row is only considered at time index 0, and only if ShouldShowDateOnOneLine
			// finds that it fits.
			bool showDate = timeIndex == 0 && this.ShouldShowDateOnOneLine(graphics);
			// Node connectors use a gap of 5 axisOffsets instead of 3; step is recomputed to the
			// same value, and bend keeps its conduit value.
			gap = 5f * this.Host.axisOffset;
			step = 8f * this.Host.axisOffset;
			float nodeElbowBase = this.PlotBottom + 3f * this.Host.axisOffset;
			// Node elbows drop one more row when the ruler is on and HasPreviewSegments is false.
			if (!this.HasPreviewSegments && this.GetProfile().RulerOn)
			{
				nodeElbowBase += this.Host.gridLeft;
			}
			for (int i = 0; i < this.PointCount; i++)
			{
				NodeElevationData node = this.Nodes[this.Sections[i].ItemIndex];
				if (node.Parts != null && !node.IsLabelHidden())
				{
					float lineX = this.Sections[i].OriginX;
					float nodeStartY = this.Sections[i].MaxValue + gap;
					// The start point is clamped to between the top of OuterBounds and gap below
					// its bottom.
					if (nodeStartY > this.OuterBounds.Bottom + gap)
					{
						nodeStartY = this.OuterBounds.Bottom + gap;
					}
					if (nodeStartY < this.OuterBounds.Y)
					{
						nodeStartY = this.OuterBounds.Y;
					}
					float nodeElbowY = nodeElbowBase;
					float nodeEndY = this.LevelScale - 3f * this.Host.axisOffset;
					// When the start is above both the section's Width value and the label rows,
					// the connector is rerouted from clipBounds.Bottom to the label box's bottom,
					// less one row when no date is shown, with the elbow midway.
					if (nodeStartY < this.Sections[i].Width && nodeStartY < nodeEndY)
					{
						nodeEndY = node.Bounds.Bottom;
						if (!showDate)
						{
							nodeEndY -= this.Host.gridLeft;
						}
						nodeStartY = this.clipBounds.Bottom;
						nodeElbowY = (nodeEndY + nodeStartY) / 2f;
					}
					if (node.Caption == this.Host.LastNodeId)
					{
						// The node highlight follows the conduit rules with the direction flipped,
						// because node labels lie below their start point.
						if (!this.GetProfile().LabelLines && nodeEndY - nodeStartY >= step * 5f)
						{
							float midX = node.Bounds.X + node.Bounds.Width / 2f;
							graphics.DrawLine(selectedPen, lineX, nodeStartY, lineX, nodeStartY + bend);
							graphics.DrawLine(selectedPen, lineX, nodeStartY + bend, midX, nodeElbowY - bend);
							graphics.DrawLine(selectedPen, midX, nodeElbowY - bend, midX, nodeElbowY);
						}
						else
						{
							graphics.DrawLine(selectedPen, lineX, nodeStartY, lineX, nodeElbowY);
							graphics.DrawLine(selectedPen, lineX, nodeElbowY, node.Bounds.X + step, nodeEndY);
						}
					}
					else if (!this.Host.HoverState && node.Caption == this.Host.HoverItemName)
					{
						if (!this.GetProfile().LabelLines && nodeEndY - nodeStartY >= step * 5f)
						{
							float midX = node.Bounds.X + node.Bounds.Width / 2f;
							graphics.DrawLine(hoverPen, lineX, nodeStartY, lineX, nodeStartY + bend);
							graphics.DrawLine(hoverPen, lineX, nodeStartY + bend, midX, nodeElbowY - bend);
							graphics.DrawLine(hoverPen, midX, nodeElbowY - bend, midX, nodeElbowY);
						}
						else
						{
							graphics.DrawLine(hoverPen, lineX, nodeStartY, lineX, nodeElbowY);
							graphics.DrawLine(hoverPen, lineX, nodeElbowY, node.Bounds.X + step, nodeEndY);
						}
					}
					else if (this.GetProfile().LabelLines)
					{
						graphics.DrawLine(leaderPen, lineX, nodeStartY, lineX, nodeElbowY);
						graphics.DrawLine(leaderPen, lineX, nodeElbowY, node.Bounds.X + step, nodeEndY);
					}
				}
			}
			// maxTextY records the lowest row reached across all nodes and sets
			// HorizontalTextBottom.
			float maxTextY = 0f;
			for (int i = 0; i < this.PointCount; i++)
			{
				NodeElevationData node = this.Nodes[this.Sections[i].ItemIndex];
				if (node.Parts != null && !node.IsLabelHidden())
				{
					// One brush per row, sized from the first labelled node's row count and shared
					// by later nodes. Each slot starts as the text brush; slots only hold
					// references, so only the two brushes themselves are disposed.
					if (rowBrushes == null)
					{
						rowBrushes = new Brush[node.Parts.Length];
						for (int j = 0; j < rowBrushes.Length; j++)
						{
							rowBrushes[j] = solidBrush;
						}
					}
					// Without water levels the current and maximum rows are cleared; MarkerCount
					// and LinkCount are row indices, negative when the row is off.
					if (node.WaterLevels == null)
					{
						if (this.MarkerCount >= 0)
						{
							node.Parts[this.MarkerCount] = null;
						}
						if (this.LinkCount >= 0)
						{
							node.Parts[this.LinkCount] = null;
						}
					}
					else
					{
						if (this.MarkerCount >= 0)
						{
							node.Parts[this.MarkerCount] = this.GetSecondaryLabels()[1] + node.WaterLevels[timeIndex].ToString() + this.Host.DescriptionText;
							// The current-level row turns red when the level reaches the section's
							// Slope value, and otherwise reverts to the text brush, because the
							// slot is shared across nodes.
							if ((double)node.WaterLevels[timeIndex] >= this.Sections[i].Slope)
							{
								rowBrushes[this.MarkerCount] = redBrush;
							}
							else
							{
								rowBrushes[this.MarkerCount] = solidBrush;
							}
						}
						if (this.LinkCount >= 0)
						{
							// ResultCount must already be a valid index into WaterLevels. It moves
							// to the current step whenever that step's level is higher, so the
							// maximum row only grows as steps are drawn. Levels [1.0, 2.5, 1.8]
							// drawn at steps 0, 1 and 2 leave ResultCount at 1, showing 2.5.
							if (node.WaterLevels[timeIndex] > node.WaterLevels[node.ResultCount])
							{
								node.ResultCount = timeIndex;
							}
							string maxText = this.GetSecondaryLabels()[2] + node.WaterLevels[node.ResultCount].ToString() + this.Host.NameText;
							node.Parts[this.LinkCount] = maxText;
							if ((double)node.WaterLevels[node.ResultCount] >= this.Sections[i].Slope)
							{
								rowBrushes[this.LinkCount] = redBrush;
							}
							else
							{
								rowBrushes[this.LinkCount] = solidBrush;
							}
						}
					}
					// The remaining columns are refreshed after the level rows so every row is
					// current before drawing.
					this.UpdateNodeFirstColumn(node, timeIndex);
					this.UpdateNodeSecondColumn(node, timeIndex);
					this.UpdateNodeThirdColumn(node, timeIndex);
					// RectangleF is a struct, so shrinking this copy when there is no date row
					// leaves node.Bounds unchanged.
					RectangleF labelBounds = node.Bounds;
					if (!showDate)
					{
						labelBounds.Height -= this.Host.gridLeft;
					}
					if (node.Caption == this.Host.LastNodeId)
					{
						node.DrawHighlight(graphics, selectedPen, labelBounds, this.GetProfile().LabelLines);
					}
					else if (!this.Host.HoverState && node.Caption == this.Host.HoverItemName)
					{
						node.DrawControlFrame(graphics, hoverPen, labelBounds, this.GetProfile().LabelLines);
					}
					float x = labelBounds.X + 2f * this.Host.axisOffset;
					float nodeTextY = this.LevelScale;
					for (int j = 0; j < node.Parts.Length; j++)
					{
						if (!string.IsNullOrEmpty(node.Parts[j]))
						{
							graphics.DrawString(node.Parts[j], this.Host.NoteFont, rowBrushes[j], x, nodeTextY);
						}
						nodeTextY += this.Host.gridLeft;
					}
					if (showDate)
					{
						// The same pattern is measured in ShouldShowDateOnOneLine, so the fit
						// check matches what is drawn.
						string dateText = node.ResultTimestamp.ToString("MM/dd/yyyy hh:mmtt");
						graphics.DrawString(dateText, this.Host.NoteFont, solidBrush, x, nodeTextY);
					}
					if (nodeTextY > maxTextY)
					{
						maxTextY = nodeTextY;
					}
				}
			}
			// Adds 7 units of padding below the lowest node row.
			this.HorizontalTextBottom = maxTextY + 7f;
			if (string.IsNullOrEmpty(this.GetSecondaryLabels()[0]) && this.HasVisibleNodeRows())
			{
				this.DrawNodeHeader(graphics, solidBrush);
			}
		}
		catch (Exception ex)
		{
			this.DrawErrorText(graphics, ex.Message, "Draw text horizontally");
		}
		finally
		{
			if (brush != null)
			{
				brush.Dispose();
			}
			redBrush.Dispose();
			solidBrush.Dispose();
			solidBrush = null;
			hoverPen.Dispose();
			selectedPen.Dispose();
			leaderPen.Dispose();
			// The clip is restored to clipBounds even after an exception.
			graphics.SetClip(this.clipBounds);
		}
	}

	/// <summary>
	/// Fills row NodeCount with the SurfaceAreas value at this step, rounded to 3 decimals, between
	/// the GetSecondaryLabels()[5] prefix and TitleText. The row is cleared when the series is
	/// null, and nothing happens when NodeCount is negative.
	/// </summary>
	private void UpdateNodeFirstColumn(NodeElevationData node, int timeIndex)
	{
		if (this.NodeCount >= 0)
		{
			if (node.SurfaceAreas == null)
			{
				node.Parts[this.NodeCount] = null;
				return;
			}
			node.Parts[this.NodeCount] = this.GetSecondaryLabels()[5] + Math.Round((double)node.SurfaceAreas[timeIndex], 3).ToString() + this.Host.TitleText;
		}
	}

	/// <summary>
	/// Same pattern for row VisibleStart using ViewHeads, the sixth secondary label and
	/// MessageText.
	/// </summary>
	private void UpdateNodeSecondColumn(NodeElevationData node, int timeIndex)
	{
		if (this.VisibleStart >= 0)
		{
			if (node.ViewHeads == null)
			{
				node.Parts[this.VisibleStart] = null;
				return;
			}
			node.Parts[this.VisibleStart] = this.GetSecondaryLabels()[6] + Math.Round((double)node.ViewHeads[timeIndex], 3).ToString() + this.Host.MessageText;
		}
	}

	/// <summary>
	/// Same pattern for row VisibleEnd using ViewFlows, the seventh secondary label and SourceText.
	/// </summary>
	private void UpdateNodeThirdColumn(NodeElevationData node, int timeIndex)
	{
		if (this.VisibleEnd >= 0)
		{
			if (node.ViewFlows == null)
			{
				node.Parts[this.VisibleEnd] = null;
				return;
			}
			node.Parts[this.VisibleEnd] = this.GetSecondaryLabels()[7] + Math.Round((double)node.ViewFlows[timeIndex], 3).ToString() + this.Host.SourceText;
		}
	}

	/// <summary>
	/// Fills row NodeLabelStep with the rounded velocity at this step, or clears it when there is
	/// no velocity series; a negative index skips the row.
	/// </summary>
	private void UpdateConduitFlowColumn(ConduitLink conduit, int timeIndex)
	{
		if (this.NodeLabelStep >= 0)
		{
			if (conduit.Velocities == null)
			{
				conduit.Parts[this.NodeLabelStep] = null;
				return;
			}
			conduit.Parts[this.NodeLabelStep] = this.GetPrimaryLabels()[4] + Math.Round((double)conduit.Velocities[timeIndex], 3).ToString() + this.Host.FolderText;
		}
	}

	/// <summary>
	/// Fills row LinkLabelStep with the rounded flow between the second primary label and
	/// FileNameText, or clears it when Flows is null.
	/// </summary>
	private void UpdateConduitFirstColumn(ConduitLink conduit, int timeIndex)
	{
		if (this.LinkLabelStep >= 0)
		{
			if (conduit.Flows == null)
			{
				conduit.Parts[this.LinkLabelStep] = null;
				return;
			}
			conduit.Parts[this.LinkLabelStep] = this.GetPrimaryLabels()[1] + Math.Round((double)conduit.Flows[timeIndex], 3).ToString() + this.Host.FileNameText;
		}
	}

	/// <summary>
	/// Returns true only in the host's no-time mode, and then only when every node's date text fits
	/// within its label width. With one section or none, no measuring is done and the result is
	/// true.
	/// </summary>
	private bool ShouldShowDateOnOneLine(Graphics graphics)
	{
		bool result = false;
		if (this.Host.IsNoTimeMode())
		{
			result = true;
			if (this.PointCount > 1)
			{
				for (int i = 0; i < this.PointCount; i++)
				{
					NodeElevationData node = this.Nodes[this.Sections[i].ItemIndex];
					string dateText = node.ResultTimestamp.ToString("MM/dd/yyyy hh:mmtt");
					float width = node.Bounds.Width;
					if (!(graphics.MeasureString(dateText, this.Host.NoteFont).Width <= width))
					{
						return false;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// True when any conduit row flag is set, index 0 included.
	/// </summary>
	private bool HasVisibleConduitRows()
	{
		for (int i = 0; i < this.GetProfile().ConduitRowsVisible.Length; i++)
		{
			if (this.GetProfile().ConduitRowsVisible[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Draws the conduit header above the first row, raised by gridTop minus gridLeft. On layout
	/// pass 2 it also lists a unit label for each visible row from index 1, starting gridTop below
	/// the header and gridLeft apart.
	/// </summary>
	private void DrawConduitHeader(Graphics graphics, SolidBrush brush)
	{
		string str = Localizer2.GetLocalizedString("281") + ":";
		float x = this.PlotBounds.X + this.Host.axisOffset * 3f;
		float y = this.ConduitTextTop - (this.Host.gridTop - this.Host.gridLeft);
		graphics.DrawString(str, this.Host.FooterFont, brush, x, y);
		if (this.LayoutPass == 2)
		{
			y += this.Host.gridTop;
			for (int i = 1; i < this.GetProfile().ConduitRowsVisible.Length; i++)
			{
				if (this.GetProfile().ConduitRowsVisible[i])
				{
					graphics.DrawString(ProfileRenderer.GetUnitLabelsColon()[i], this.Host.NoteFont, brush, x, y);
					y += this.Host.gridLeft;
				}
			}
		}
	}

	/// <summary>
	/// True when any node row flag is set, index 0 included.
	/// </summary>
	private bool HasVisibleNodeRows()
	{
		for (int i = 0; i < this.GetProfile().NodeRowsVisible.Length; i++)
		{
			if (this.GetProfile().NodeRowsVisible[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Node counterpart of DrawConduitHeader, anchored at LevelScale and listing legend labels for
	/// the visible node rows.
	/// </summary>
	private void DrawNodeHeader(Graphics graphics, SolidBrush brush)
	{
		float y = this.LevelScale - (this.Host.gridTop - this.Host.gridLeft);
		string str = Localizer2.GetLocalizedString("276") + ":";
		float x = this.PlotBounds.X + this.Host.axisOffset * 3f;
		graphics.DrawString(str, this.Host.FooterFont, brush, x, y);
		if (this.LayoutPass == 2)
		{
			y += this.Host.gridTop;
			for (int i = 1; i < this.GetProfile().NodeRowsVisible.Length; i++)
			{
				if (this.GetProfile().NodeRowsVisible[i])
				{
					graphics.DrawString(ProfileRenderer.GetLegendLabelsColon()[i], this.Host.NoteFont, brush, x, y);
					y += this.Host.gridLeft;
				}
			}
		}
	}

	/// <summary>
	/// Overview water layer: GetCurvePoints draws the line through lineDrawer with a blue pen,
	/// widened to markerOffset when UseHGLThickLine is on. It returns the polygon, which is filled
	/// only when the host is dirty. Fixed 12-unit red markers appear only when
	/// IsWaterDrawingAllowed is false and the SWMM engine is in use.
	/// </summary>
	private void DrawOverviewWater(Graphics graphics, int timeIndex)
	{
		ProfileRenderer.LineDrawer lineDrawer = new ProfileRenderer.LineDrawer();
		lineDrawer.Graphics = graphics;
		lineDrawer.Pen = new Pen(Color.Blue, this.Host.markerSize);
		if (this.GetProfile().UseHGLThickLine)
		{
			lineDrawer.Pen.Width = this.Host.markerOffset;
		}
		SolidBrush redBrush = new SolidBrush(Color.Red);
		try
		{
			bool drawingAllowed = this.IsWaterDrawingAllowed();
			PointF[] points = this.GetCurvePoints(new Action<PointF, PointF>(lineDrawer.DrawLine), timeIndex, true);
			Color color = Color.FromArgb(0, 215, 255);
			ProfileRenderer.fillBrush.Color = color;
			if (this.Host.IsDirty)
			{
				if (this.GetProfile().GradientFillOn)
				{
					this.DrawWaterGradient(lineDrawer.Graphics, timeIndex, points);
				}
				else
				{
					lineDrawer.Graphics.FillPolygon(ProfileRenderer.fillBrush, points);
				}
			}
			int i = 0;
			while (i < this.PointCount)
			{
				// An exception for one section silently ends the marker loop; markers already
				// drawn stay.
				try
				{
					if (!drawingAllowed && this.MainForm.IsSwmmEngine())
					{
						NodeElevationData node = this.Nodes[this.Sections[i].ItemIndex];
						if (!node.IsLabelHidden() && node.IsSurchargedAt(timeIndex) && this.Host.IsDirty)
						{
							lineDrawer.Graphics.FillEllipse(redBrush, this.Sections[i].OriginX - 6f, this.Sections[i].Width - 6f, 12f, 12f);
						}
					}
				}
				catch
				{
					break;
				}
				i++;
			}
			// The grid lines are drawn last, in the grid colour at width 1, so they sit on top of
			// the fill.
			ProfileRenderer.linePen.Color = this.Host.gridColor;
			ProfileRenderer.linePen.Width = 1f;
			this.DrawNodeVerticalLines(lineDrawer.Graphics);
			this.DrawSegmentLines(lineDrawer.Graphics);
		}
		catch (Exception ex)
		{
			this.DrawErrorText(lineDrawer.Graphics, ex.Message, "Draw water in overview");
		}
		finally
		{
			lineDrawer.Pen.Dispose();
			redBrush.Dispose();
		}
	}

	/// <summary>
	/// True when IsEpanetEngine is false, a project is loaded, and project option 16 matches the
	/// first PollutantUnitValues entry, ignoring case and surrounding whitespace.
	/// </summary>
	private bool IsWaterDrawingAllowed()
	{
		return !this.MainForm.IsEpanetEngine() && this.MainForm.GetProject() != null && AppHelpers.EqualsIgnoreCaseTrimmed(this.MainForm.GetProject().Options.Data[16], FieldCatalog.PollutantUnitValues[0]);
	}

	/// <summary>
	/// Main-plot water layer, clipped to InnerBounds. The fill is lighter while the host is
	/// compressing, and when the overview is visible the fill depends on isOverviewEnabled.
	/// Markers, pen setup and grid lines follow the fill in that order, so they draw on top of it.
	/// </summary>
	private void DrawWater(Graphics graphics, int timeIndex)
	{
		ProfileRenderer.PlainLineDrawer plainDrawer = new ProfileRenderer.PlainLineDrawer();
		plainDrawer.Graphics = graphics;
		try
		{
			plainDrawer.Graphics.SetClip(this.InnerBounds);
			PointF[] points = this.GetCurvePoints(new Action<PointF, PointF>(plainDrawer.DrawPlainLine), timeIndex, false);
			Color color;
			if (this.Host.IsCompressing())
			{
				color = Color.FromArgb(103, 231, 255);
			}
			else
			{
				color = Color.FromArgb(0, 215, 255);
			}
			ProfileRenderer.fillBrush.Color = color;
			bool showFill = true;
			if (this.Host.IsOverviewVisible)
			{
				showFill = this.Host.isOverviewEnabled;
			}
			if (showFill && this.Host.IsDirty)
			{
				if (this.GetProfile().GradientFillOn)
				{
					this.DrawWaterGradient(plainDrawer.Graphics, timeIndex, points);
				}
				else
				{
					plainDrawer.Graphics.FillPolygon(ProfileRenderer.fillBrush, points);
				}
			}
			this.DrawWaterNodes(plainDrawer.Graphics, timeIndex);
			this.ApplyWaterPen();
			this.DrawNodeVerticalLines(plainDrawer.Graphics);
			this.DrawSegmentLines(plainDrawer.Graphics);
		}
		catch (Exception ex)
		{
			this.DrawErrorText(plainDrawer.Graphics, ex.Message, "Draw water");
		}
		finally
		{
			plainDrawer.Graphics.SetClip(this.clipBounds);
		}
	}

	/// <summary>
	/// The gradient rectangle spans the polygon's vertical extent, truncated to whole units, and
	/// the plot width. A polygon with no height is not filled at all.
	/// </summary>
	private void DrawWaterGradient(Graphics graphics, int timeIndex, PointF[] points)
	{
		int minY = this.Host.pnlProfile.Height;
		int maxY = 0;
		for (int i = 0; i < points.Length; i++)
		{
			if (minY > points[i].Y)
			{
				minY = (int)points[i].Y;
			}
			if (maxY < points[i].Y)
			{
				maxY = (int)points[i].Y;
			}
		}
		float angle = this.ComputeSegmentAngle(timeIndex);
		Rectangle rect = new Rectangle((int)this.MarginLeft, minY, (int)(this.PlotRight - this.MarginLeft), maxY - minY);
		if (rect.Height <= 0)
		{
			return;
		}
		int red = 191;
		int green = 245;
		// The start colour lightens as the angle moves away from 90 degrees: angle 85 gives
		// deviation 5, red 191 + 320/10 = 223 and green 245 + 50/10 = 250; both are capped at 255.
		int deviation = (int)Math.Abs(angle - 90f);
		red = 191 + 64 * deviation / 10;
		if (red > 255)
		{
			red = 255;
		}
		green += (255 - green) * deviation / 10;
		if (green > 255)
		{
			green = 255;
		}
		Color color = Color.FromArgb(red, green, 255);
		LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rect, color, ProfileRenderer.fillBrush.Color, angle);
		graphics.FillPolygon(linearGradientBrush, points);
		linearGradientBrush.Dispose();
	}

	/// <summary>
	/// Draws red circles, radius 12 axisOffsets and centred on the section's OriginX and Width, for
	/// surcharged nodes when the host is dirty. A node qualifies only under SWMM with Priority
	/// other than 2, and then either always, when IsWaterDrawingAllowed is false, or only when its
	/// SecondaryValue is exactly 0. This leaves the shared fillBrush red.
	/// </summary>
	private void DrawWaterNodes(Graphics graphics, int timeIndex)
	{
		float radius = this.Host.axisOffset * 12f;
		bool drawingAllowed = this.IsWaterDrawingAllowed();
		float diameter = radius * 2f;
		ProfileRenderer.fillBrush.Color = Color.Red;
		for (int i = 0; i < this.PointCount; i++)
		{
			try
			{
				NodeElevationData node = this.Nodes[this.Sections[i].ItemIndex];
				if (node != null && !node.IsLabelHidden())
				{
					bool showMarker = false;
					if (node.Priority != 2 && this.MainForm.IsSwmmEngine())
					{
						if (drawingAllowed)
						{
							if (node.SecondaryValue == 0f)
							{
								showMarker = true;
							}
						}
						else
						{
							showMarker = true;
						}
					}
					if (showMarker && node.IsSurchargedAt(timeIndex) && this.Host.IsDirty)
					{
						graphics.FillEllipse(ProfileRenderer.fillBrush, this.Sections[i].OriginX - radius, this.Sections[i].Width - radius, diameter, diameter);
					}
				}
			}
			catch
			{
				break;
			}
		}
	}

	/// <summary>
	/// Sets the shared line pen to the grid colour, at 1.2 times the marker size when exporting and
	/// the plain marker size otherwise.
	/// </summary>
	private void ApplyWaterPen()
	{
		ProfileRenderer.linePen.Color = this.Host.gridColor;
		if (this.Host.IsExporting)
		{
			ProfileRenderer.linePen.Width = 1.2f * this.Host.markerSize;
			return;
		}
		ProfileRenderer.linePen.Width = this.Host.markerSize;
	}

	/// <summary>
	/// Centres the main title in the area, inset by PanelMargin on each side, then places the
	/// subtitle half a margin below the measured title height. Without a main title the subtitle
	/// starts at the top.
	/// </summary>
	private void DrawTitles(Graphics graphics, RectangleF area, SolidBrush brush)
	{
		StringFormat stringFormat = new StringFormat(StringFormatFlags.LineLimit);
		stringFormat.Alignment = StringAlignment.Center;
		stringFormat.LineAlignment = StringAlignment.Near;
		RectangleF layoutRectangle = new RectangleF(area.X + this.Host.PanelMargin, area.Y + this.Host.PanelMargin, area.Width - this.Host.PanelMargin * 2f, area.Height - this.Host.PanelMargin * 2f);
		float y = layoutRectangle.Y;
		if (!string.IsNullOrEmpty(this.GetProfile().MainTitle))
		{
			graphics.DrawString(this.GetProfile().MainTitle, this.Host.TitleFont, brush, layoutRectangle, stringFormat);
			SizeF sizeF = graphics.MeasureString(this.GetProfile().MainTitle, this.Host.TitleFont, (int)layoutRectangle.Width, stringFormat);
			y = y + sizeF.Height + this.Host.PanelMargin / 2f;
		}
		if (!string.IsNullOrEmpty(this.GetProfile().SubTitle))
		{
			layoutRectangle.Y = y;
			graphics.DrawString(this.GetProfile().SubTitle, this.Host.LabelFont, brush, layoutRectangle, stringFormat);
		}
	}

	/// <summary>
	/// Stacks legend entries downward from OffsetX. Each legend helper advances yPos by reference,
	/// so the order of calls sets the order of entries; any exception is reported through the host.
	/// </summary>
	private void DrawLegends(Graphics graphics)
	{
		try
		{
			SolidBrush solidBrush = new SolidBrush(NUIManager.Palette.WindowText);
			float yPos = this.OffsetX;
			if (this.Host.IsDirty)
			{
				this.DrawHglLegend(graphics, solidBrush, ref yPos);
			}
			if (this.GetProfile().EGLOn && !this.Host.IsOverviewVisible)
			{
				this.DrawEglLegend(graphics, solidBrush, ref yPos);
			}
			this.DrawGroundFillLegend(graphics, solidBrush, ref yPos);
			if (this.Host.IsDirty && this.Host.IsOverviewVisible)
			{
				this.DrawLegendItems(graphics, solidBrush, yPos);
			}
		}
		catch (Exception ex)
		{
			this.Host.DrawErrorMessage(graphics, ex.Message, "drawLegends");
		}
	}
}
