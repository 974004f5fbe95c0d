/*
 * Draws the overlays of a profile plot into a TatukGIS vector layer: cross-link outlines and their
 * labels, maximum-elevation and observed-head ticks, energy and scenario grade lines, the zoom
 * box, and hover highlights for a node or link. Node positions come from gclass91_0, whose
 * ItemIndex points into Nodes. Point lists are built with Y growing downward, and the shared
 * helpers DrawPolyline, DrawPolygon and DrawMarker turn each Y into PlotBottom minus Y before
 * adding it. Apart from those three helpers, each Draw method catches its own exceptions and
 * passes the message to DrawErrorMessage with the overlay's name instead of letting it propagate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using TatukGIS.NDK;

public partial class ProfileRenderer
{
	/// <summary>
	/// Outlines each link attached to each visible node as a box or ellipse above the node's
	/// MaxValue. When LabelCrossLinks is on and HasPreviewSegments is false, it also labels the
	/// link and avoids overlapping labels.
	/// </summary>
	private void DrawCrossLinks(TGIS_LayerVector layer)
	{
		// The same list is reused for every shape, so it is cleared before each outline is built.
		List<TGIS_Point> points = new List<TGIS_Point>();
		// Holds the rectangles of labels already placed in this call, so later labels that would
		// overlap them are skipped.
		List<RectangleF> placedLabels = new List<RectangleF>();
		try
		{
			if (!GetProfile().ShowCrossLinks)
			{
				return;
			}
			for (int i = 0; i < gclass91_0.Length; i++)
			{
				NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
				if (node.IsLabelHidden() || node.Links.Count <= 0)
				{
					continue;
				}
				for (int j = 0; j < node.Links.Count; j++)
				{
					ConduitLink link = node.Links[j];
					string description = string.Format(Localizer2.GetLocalizedString("5986"), link.Caption, node.Caption);
					// The outline height is the link's float_1 scaled by OverbankScale. A zero
					// result falls back to 5 so a zero-sized shape is never drawn.
					float height = link.float_1 * OverbankScale;
					if (height == 0f)
					{
						height = 5f;
					}
					// The shape is half as wide as it is tall, capped at Host.gridRight. For
					// example, float_1 = 4 and OverbankScale = 5 give a height of 20 and a width
					// of 10, drawn from OriginX - 5.
					float width = height / 2f;
					if (width > Host.gridRight)
					{
						width = Host.gridRight;
					}
					double x = gclass91_0[i].OriginX - width / 2f;
					// The vertical offset comes from float_2 when the link's string_4 matches this
					// node's caption (case-insensitive, trimmed), otherwise from float_3. The top
					// edge sits that scaled offset plus the height above MaxValue.
					double y = ((!AppHelpers.EqualsIgnoreCaseTrimmed(link.string_4, node.Caption)) ? ((double)(gclass91_0[i].MaxValue - link.float_3 * OverbankScale - height)) : ((double)(gclass91_0[i].MaxValue - link.float_2 * OverbankScale - height)));
					RectangleF linkBounds = new RectangleF((float)x, (float)y, width, height);
					points.Clear();
					// bool_3 selects a closed five-point rectangle; otherwise a 24-segment ellipse
					// is built.
					if (link.bool_3)
					{
						points.Add(new TGIS_Point(x, y));
						points.Add(new TGIS_Point(x + width, y));
						points.Add(new TGIS_Point(x + width, y + height));
						points.Add(new TGIS_Point(x, y + height));
						points.Add(new TGIS_Point(x, y));
					}
					else
					{
						TGIS_Point center = new TGIS_Point(x + (double)(width / 2f), y + (double)(height / 2f));
						// Slots 0 to 24 run around the ellipse in 15-degree steps. Slot 24 repeats
						// slot 0 so the polyline closes. Slots 0, 6, 12 and 18 are the left,
						// smaller-Y, right and larger-Y extremes.
						TGIS_Point[] ellipse = new TGIS_Point[25];
						float radiusX = width / 2f;
						float radiusY = height / 2f;
						ellipse[0] = new TGIS_Point(center.X - (double)radiusX, center.Y);
						ellipse[24] = new TGIS_Point(center.X - (double)radiusX, center.Y);
						ellipse[18] = new TGIS_Point(center.X, center.Y + (double)radiusY);
						ellipse[12] = new TGIS_Point(center.X + (double)radiusX, center.Y);
						ellipse[6] = new TGIS_Point(center.X, center.Y - (double)radiusY);
						// Each angle's offsets are taken on a circle of radius radiusY, then x is
						// stretched by radiusX / radiusY to lie on the ellipse. With width 10 and
						// height 20, the 30-degree point is about 4.33 right and 5 up or down from
						// the center.
						double radius = radiusY;
						double angle30 = 0.5235987755982988;
						x = Math.Cos(0.5235987755982988) * radius;
						y = Math.Sin(angle30) * radius;
						x = x * (double)radiusX / (double)radiusY;
						ellipse[22] = new TGIS_Point(center.X - x, center.Y + y);
						ellipse[14] = new TGIS_Point(center.X + x, center.Y + y);
						ellipse[10] = new TGIS_Point(center.X + x, center.Y - y);
						ellipse[2] = new TGIS_Point(center.X - x, center.Y - y);
						double angle60 = 1.0471975511965976;
						x = Math.Cos(1.0471975511965976) * radius;
						y = Math.Sin(angle60) * radius;
						x = x * (double)radiusX / (double)radiusY;
						ellipse[20] = new TGIS_Point(center.X - x, center.Y + y);
						ellipse[16] = new TGIS_Point(center.X + x, center.Y + y);
						ellipse[8] = new TGIS_Point(center.X + x, center.Y - y);
						ellipse[4] = new TGIS_Point(center.X - x, center.Y - y);
						double angle15 = 0.2617993877991494;
						x = Math.Cos(0.2617993877991494) * radius;
						y = Math.Sin(angle15) * radius;
						x = x * (double)radiusX / (double)radiusY;
						ellipse[23] = new TGIS_Point(center.X - x, center.Y + y);
						ellipse[13] = new TGIS_Point(center.X + x, center.Y + y);
						ellipse[11] = new TGIS_Point(center.X + x, center.Y - y);
						ellipse[1] = new TGIS_Point(center.X - x, center.Y - y);
						double angle75 = 1.3089969389957472;
						x = Math.Cos(1.3089969389957472) * radius;
						y = Math.Sin(angle75) * radius;
						x = x * (double)radiusX / (double)radiusY;
						ellipse[19] = new TGIS_Point(center.X - x, center.Y + y);
						ellipse[17] = new TGIS_Point(center.X + x, center.Y + y);
						ellipse[7] = new TGIS_Point(center.X + x, center.Y - y);
						ellipse[5] = new TGIS_Point(center.X - x, center.Y - y);
						double angle45 = 0.7853981633974483;
						x = Math.Cos(0.7853981633974483) * radius;
						y = Math.Sin(angle45) * radius;
						x = x * (double)radiusX / (double)radiusY;
						ellipse[21] = new TGIS_Point(center.X - x, center.Y + y);
						ellipse[15] = new TGIS_Point(center.X + x, center.Y + y);
						ellipse[9] = new TGIS_Point(center.X + x, center.Y - y);
						ellipse[3] = new TGIS_Point(center.X - x, center.Y - y);
						points.AddRange(ellipse);
						// The ellipse code reused x and y for offsets, so y is restored to the
						// shape's top edge, which the label placement below depends on.
						y = linkBounds.Y;
					}
					// The link whose caption equals Host.ProfileTagText gets width -2 instead of
					// -1.
					if (link.Caption == Host.ProfileTagText)
					{
						DrawPolyline(layer, points, Color.Red, -2, TGIS_PenStyle.Solid, description);
					}
					else
					{
						DrawPolyline(layer, points, Color.Red, -1, TGIS_PenStyle.Solid, description);
					}
					if (GetProfile().LabelCrossLinks && !HasPreviewSegments)
					{
						float labelWidth;
						// A Graphics object for the host window is created only to measure the
						// caption in NoteFont, and it is disposed right away.
						using (Graphics measureGraphics = Graphics.FromHwnd(Host.Handle))
						{
							labelWidth = measureGraphics.MeasureString(link.Caption, Host.NoteFont).Width;
						}
						// Labels are centered on the node and stacked above the shape's top, one
						// row per link index. With a font height of 13, link 0 sits 15 above y and
						// link 1 sits 30 above y.
						RectangleF labelRect = new RectangleF(gclass91_0[i].OriginX - labelWidth / 2f, (float)y - (float)(j + 1) * (Host.NoteFont.Height + 2), labelWidth, Host.NoteFont.Height);
						// A label that would overlap one already placed is skipped, and so is its
						// leader line.
						if (!IntersectsAny(placedLabels, labelRect))
						{
							AddLabel(layer, new TGIS_Point(labelRect.X, labelRect.Y), link.Caption, 1, 0);
							placedLabels.Add(labelRect);
							// When a node has several links, a leader line joins the label row to
							// the top center of that link's outline so each label can be matched
							// to its shape.
							if (Nodes[gclass91_0[i].ItemIndex].Links.Count > 1)
							{
								points.Clear();
								points.Add(new TGIS_Point(gclass91_0[i].OriginX - labelRect.Width / 2f, y - (float)(j * (Host.NoteFont.Height + 2))));
								points.Add(new TGIS_Point(linkBounds.X + width / 2f, y));
								DrawPolyline(layer, points, Color.Red, -1, TGIS_PenStyle.Solid, string.Empty);
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			DrawErrorMessage(layer, ex.Message, "Draw cross connection");
		}
	}

	/// <summary>
	/// Marks each node's maximum water level with a horizontal tick, plus a triangle when the level
	/// reaches the position's Slope.
	/// </summary>
	private void DrawMaxElevations(TGIS_LayerVector layer, int timeIndex)
	{
		try
		{
			if (!GetProfile().MaxOn)
			{
				return;
			}
			for (int i = 0; i < PointCount; i++)
			{
				try
				{
					NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
					if (!node.HasSeries)
					{
						continue;
					}
					// ResultCount is moved to timeIndex whenever the depth there is smaller, so
					// across calls it keeps the step with the smallest Depths value seen so far.
					// Every marker below uses that step, not timeIndex.
					if (node.Depths[timeIndex] < node.Depths[node.ResultCount])
					{
						node.ResultCount = timeIndex;
					}
					// The description shows the water level at ResultCount, or nothing when
					// WaterLevels is null.
					string description = string.Format(Localizer2.GetLocalizedString("5987"), node.WaterLevels != null ? (object)node.WaterLevels[node.ResultCount] : string.Empty, node.Caption);
					if (node.WaterLevels != null && (double)node.WaterLevels[node.ResultCount] >= gclass91_0[i].Slope)
					{
						// Three corners and a repeated start make a closed triangle 10 wide. Its
						// tip is at the depth and its base is 9 above it in the unflipped
						// coordinates.
						List<TGIS_Point> marker = new List<TGIS_Point>
						{
							new TGIS_Point(gclass91_0[i].OriginX - 5f, (double)(node.Depths[node.ResultCount] - 9f)),
							new TGIS_Point(gclass91_0[i].OriginX + 5f, (double)(node.Depths[node.ResultCount] - 9f)),
							new TGIS_Point(gclass91_0[i].OriginX, (double)node.Depths[node.ResultCount]),
							new TGIS_Point(gclass91_0[i].OriginX - 5f, (double)(node.Depths[node.ResultCount] - 9f))
						};
						DrawPolyline(layer, marker, Color.Blue, -2, TGIS_PenStyle.Solid, description);
					}
					// The tick spans from 4 left to 3 right of the node's OriginX at the depth
					// value.
					List<TGIS_Point> tick = new List<TGIS_Point>
					{
						new TGIS_Point(gclass91_0[i].OriginX - 4f, (double)node.Depths[node.ResultCount]),
						new TGIS_Point(gclass91_0[i].OriginX + 3f, (double)node.Depths[node.ResultCount])
					};
					DrawPolyline(layer, tick, Color.Blue, -2, TGIS_PenStyle.Solid, description);
				}
				catch
				{
					break;
				}
			}
		}
		catch (Exception ex)
		{
			DrawErrorMessage(layer, ex.Message, "Draw max. elevations");
		}
	}

	/// <summary>
	/// Loops over each segment's link and returns without adding a shape.
	/// </summary>
	private void DrawLinkLabels(TGIS_LayerVector layer)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		try
		{
			for (int i = 0; i < PointCount - 1; i++)
			{
				ConduitLink link = Conduits[gclass91_0[i].LinkIndex];
			}
		}
		catch (Exception ex)
		{
			DrawErrorMessage(layer, ex.Message, "Draw link labels");
		}
	}

	/// <summary>
	/// Draws the energy grade line segment by segment as Depths minus Heads at timeIndex. It is
	/// skipped under the EPANET engine, when EGLOn is off, or while the overview is visible.
	/// </summary>
	private void DrawEgl(TGIS_LayerVector layer, int timeIndex)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		try
		{
			if (MainForm.IsEpanetEngine())
			{
				return;
			}
			if (GetProfile().EGLOn && !Host.IsOverviewVisible)
			{
				for (int i = 0; i < PointCount - 1; i++)
				{
					NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
					NodeElevationData nextNode = Nodes[gclass91_0[i + 1].ItemIndex];
					// A segment is drawn only if both end nodes have series data and non-null
					// Heads and Depths arrays.
					if (node.Heads != null && nextNode.Heads != null && node.Depths != null && nextNode.Depths != null && node.HasSeries && nextNode.HasSeries)
					{
						points.Clear();
						points.Add(new TGIS_Point(gclass91_0[i].OriginX, (double)(node.Depths[timeIndex] - node.Heads[timeIndex])));
						points.Add(new TGIS_Point(gclass91_0[i + 1].OriginX, (double)(nextNode.Depths[timeIndex] - node.Heads[timeIndex])));
						// Every segment except the last gets a third point at the next node's own
						// value, which is where the following segment starts, so the pieces join.
						if (i < PointCount - 2)
						{
							points.Add(new TGIS_Point(gclass91_0[i + 1].OriginX, (double)(nextNode.Depths[timeIndex] - nextNode.Heads[timeIndex])));
						}
						if (GetProfile().UseHGLThickLine)
						{
							DrawPolyline(layer, points, Color.Red, -2, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5990"));
						}
						else
						{
							DrawPolyline(layer, points, Color.Red, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5990"));
						}
					}
				}
				return;
			}
		}
		catch (Exception ex)
		{
			DrawErrorMessage(layer, ex.Message, "Draw EGL");
		}
	}

	/// <summary>
	/// Draws one grade line per scenario from its ScaledSeries rows, colored by the scenario's
	/// TabColor. This happens only while the overview is visible and Host.IsDirty is set.
	/// </summary>
	private void DrawScenarioHgl(TGIS_LayerVector layer, int timeIndex)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		try
		{
			if (!Host.IsOverviewVisible || !Host.IsDirty)
			{
				return;
			}
			for (int i = 0; i < MainForm.gclass1_0.list_0.Count; i++)
			{
				// A scenario is skipped when bool_1 is set, when bool_2 is clear, when it has no
				// scaled series, or when Host.TryGetSeriesValue fails for its InputPath. timeIndex
				// is passed by ref, so the value left there carries over to the next scenario.
				if (MainForm.gclass1_0.list_0[i].bool_1 || !MainForm.gclass1_0.list_0[i].bool_2 || ScaledSeries == null || ScaledSeries[i] == null || !Host.TryGetSeriesValue(MainForm.gclass1_0.list_0[i].InputPath, ref timeIndex))
				{
					continue;
				}
				if (Host.IsNoTimeMode())
				{
					// In no-time mode only the first series column is read.
					timeIndex = 0;
				}
				points.Clear();
				// Both ends of every segment are added, so interior nodes appear twice in a row in
				// a single polyline of 2 × (PointCount − 1) points.
				for (int j = 0; j < PointCount - 1; j++)
				{
					points.Add(new TGIS_Point(gclass91_0[j].OriginX, ScaledSeries[i][j, timeIndex]));
					points.Add(new TGIS_Point(gclass91_0[j + 1].OriginX, ScaledSeries[i][j + 1, timeIndex]));
				}
				string text = Localizer2.GetLocalizedString("5860") + AppConstants.ColonSeparator() + MainForm.gclass1_0.list_0[i].DisplayName;
				if (GetProfile().UseHGLThickLine)
				{
					DrawPolyline(layer, points, MainForm.gclass1_0.list_0[i].TabColor, -2, TGIS_PenStyle.Solid, text);
				}
				else
				{
					DrawPolyline(layer, points, MainForm.gclass1_0.list_0[i].TabColor, -1, TGIS_PenStyle.Solid, text);
				}
			}
		}
		catch (Exception ex)
		{
			DrawErrorMessage(layer, ex.Message, "Draw scenario HGL");
		}
	}

	/// <summary>
	/// Draws a short horizontal red tick at each node's Outflows value for timeIndex, labelled as
	/// the observed head.
	/// </summary>
	private void DrawObservedHead(TGIS_LayerVector layer, int timeIndex)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		try
		{
			if (!GetProfile().ShowObsHead)
			{
				return;
			}
			for (int i = 0; i < PointCount; i++)
			{
				NodeElevationData node = Nodes[gclass91_0[i].ItemIndex];
				// Nodes without an Outflows array, or with too few entries for timeIndex, are
				// skipped.
				if (node.Outflows != null && timeIndex < node.Outflows.Length)
				{
					float head = node.Outflows[timeIndex];
					points.Clear();
					points.Add(new TGIS_Point(gclass91_0[i].OriginX - 4f, head));
					points.Add(new TGIS_Point(gclass91_0[i].OriginX + 3f, head));
					DrawPolyline(layer, points, Color.Red, -2, TGIS_PenStyle.Solid, string.Format(Localizer2.GetLocalizedString("5992"), node.Caption));
				}
			}
		}
		catch (Exception ex)
		{
			DrawErrorMessage(layer, ex.Message, "Draw observed Head");
		}
	}

	/// <summary>
	/// Draws the red rectangle that marks the part of the profile selected by gclass96_1, and
	/// stores it in HighlightBounds.
	/// </summary>
	private void DrawZoomBox(TGIS_LayerVector layer)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		try
		{
			if (gclass96_1 == null)
			{
				return;
			}
			// While the overview is being dragged, the last stored HighlightBounds is redrawn as
			// it is, without being recomputed.
			if (Host.IsDraggingOverview)
			{
				HasPendingLayout = true;
				points.Add(new TGIS_Point(HighlightBounds.Left, HighlightBounds.Top));
				points.Add(new TGIS_Point(HighlightBounds.Right, HighlightBounds.Top));
				points.Add(new TGIS_Point(HighlightBounds.Right, HighlightBounds.Bottom));
				points.Add(new TGIS_Point(HighlightBounds.Left, HighlightBounds.Bottom));
				points.Add(new TGIS_Point(HighlightBounds.Left, HighlightBounds.Top));
				DrawPolyline(layer, points, Color.Red, -1, TGIS_PenStyle.Solid, string.Empty);
				return;
			}
			// The start and end entries of gclass96_1.Indices hold item indices. Each is turned
			// into its position in gclass91_0 by finding the first entry with that ItemIndex.
			int first = gclass96_1.Indices[gclass96_1.startIndex];
			for (int i = 0; i < gclass91_0.Length; i++)
			{
				if (gclass91_0[i].ItemIndex == first)
				{
					first = i;
					break;
				}
			}
			int last = gclass96_1.Indices[gclass96_1.endIndex];
			for (int j = 0; j < gclass91_0.Length; j++)
			{
				if (gclass91_0[j].ItemIndex == last)
				{
					last = j;
					break;
				}
			}
			// The box reaches 4 beyond the first and last OriginX. Its top is the smallest Width
			// minus 10 and its bottom the largest MaxValue plus 10 over the positions in range.
			float left = gclass91_0[first].OriginX - 4f;
			float width = gclass91_0[last].OriginX + 4f - left;
			float top = gclass91_0[first].Width - 10f;
			float bottom = gclass91_0[first].MaxValue + 10f;
			for (int k = first + 1; k <= last; k++)
			{
				if (gclass91_0[k].Width - 10f < top)
				{
					top = gclass91_0[k].Width - 10f;
				}
				if (gclass91_0[k].MaxValue + 10f > bottom)
				{
					bottom = gclass91_0[k].MaxValue + 10f;
				}
			}
			// The top is kept at least 2 below bounds.Y.
			if (top < bounds.Y + 2f)
			{
				top = bounds.Y + 2f;
			}
			float height = bottom - top;
			// The height is trimmed so the bottom stays 3 inside the bounds. With bounds Y 0 and
			// height 300, a top of 50 and a bottom of 320, overflow is 50 + 270 + 3 − 300 = 23, so
			// the height becomes 247.
			float overflow = top + height + 3f - bounds.Y - bounds.Height;
			if (overflow > 0f)
			{
				height -= overflow;
			}
			// A range that collapses to zero or negative size is neither drawn nor stored.
			if (width > 0f && height > 0f)
			{
				HasPendingLayout = true;
				HighlightBounds = new RectangleF(left, top, width, height);
				points.Add(new TGIS_Point(HighlightBounds.Left, HighlightBounds.Top));
				points.Add(new TGIS_Point(HighlightBounds.Right, HighlightBounds.Top));
				points.Add(new TGIS_Point(HighlightBounds.Right, HighlightBounds.Bottom));
				points.Add(new TGIS_Point(HighlightBounds.Left, HighlightBounds.Bottom));
				points.Add(new TGIS_Point(HighlightBounds.Left, HighlightBounds.Top));
				DrawPolyline(layer, points, Color.Red, -1, TGIS_PenStyle.Solid, string.Empty);
			}
		}
		catch (Exception ex)
		{
			DrawErrorMessage(layer, ex.Message, "Draw Zoom Box");
		}
	}

	/// <summary>
	/// Outlines the node named nodeName with a red-edged white box from its Width to its MaxValue,
	/// 7 wide around OriginX.
	/// </summary>
	internal void DrawHotNode(TGIS_LayerVector layer, string nodeName)
	{
		try
		{
			if (gclass91_0 == null || string.IsNullOrEmpty(nodeName))
			{
				return;
			}
			int index = -1;
			index = HotIndex;
			// Nothing is drawn when HotIndex lies outside gclass91_0, or when the node at HotIndex
			// is hidden, whatever nodeName is.
			if (index >= 0 && index < gclass91_0.Length)
			{
				if (Nodes[gclass91_0[index].ItemIndex].IsLabelHidden())
				{
					return;
				}
				if (index >= 0 && index < gclass91_0.Length && nodeName == Nodes[gclass91_0[index].ItemIndex].Caption)
				{
					index = HotIndex;
				}
				else
				{
					// If the node at HotIndex has another caption, the first position whose
					// caption equals nodeName is found by a linear search. If none matches, the
					// index ends at Length and the method returns.
					for (index = 0; index < gclass91_0.Length && nodeName != Nodes[gclass91_0[index].ItemIndex].Caption; index++)
					{
					}
				}
				if (index >= gclass91_0.Length)
				{
					return;
				}
				RectangleF rectangle = new RectangleF(gclass91_0[index].OriginX - 4f, gclass91_0[index].Width, 7f, gclass91_0[index].MaxValue - gclass91_0[index].Width);
				List<TGIS_Point> points = new List<TGIS_Point>();
				points.Add(new TGIS_Point(rectangle.Left, rectangle.Top));
				points.Add(new TGIS_Point(rectangle.Right, rectangle.Top));
				points.Add(new TGIS_Point(rectangle.Right, rectangle.Bottom));
				points.Add(new TGIS_Point(rectangle.Left, rectangle.Bottom));
				points.Add(new TGIS_Point(rectangle.Left, rectangle.Top));
				DrawPolygon(layer, points, Color.White, Color.Red, -2, Localizer2.GetLocalizedString("5993"));
			}
		}
		catch (Exception ex)
		{
			DrawErrorMessage(layer, ex.Message, "Draw hot node");
		}
	}

	/// <summary>
	/// Highlights the segment of the link named linkName by drawing two red lines along its edges.
	/// </summary>
	internal void DrawHotLink(TGIS_LayerVector layer, string linkName)
	{
		try
		{
			if (gclass91_0 == null || string.IsNullOrEmpty(linkName))
			{
				return;
			}
			int i = -1;
			ConduitLink link = null;
			// The first link whose caption matches and whose label is not hidden is used.
			for (i = 0; i < Conduits.Count; i++)
			{
				if (linkName == Conduits[i].Caption && !Conduits[i].IsLabelHidden())
				{
					link = Conduits[i];
					break;
				}
			}
			if (link == null || link.IsLabelHidden())
			{
				return;
			}
			i = -1;
			for (i = 0; i < gclass91_0.Length; i++)
			{
				// Finds a visible node whose caption matches the link's string_4 and whose
				// neighbor matches string_5. The segment index is the lower of the two positions,
				// so i and i + 1 are both valid afterwards. If no pair is found, i ends at Length.
				if (Nodes[gclass91_0[i].ItemIndex].IsLabelHidden() || !AppHelpers.EqualsIgnoreCaseTrimmed(link.string_4, Nodes[gclass91_0[i].ItemIndex].Caption))
				{
					continue;
				}
				if (i - 1 >= 0 && AppHelpers.EqualsIgnoreCaseTrimmed(link.string_5, Nodes[gclass91_0[i - 1].ItemIndex].Caption))
				{
					i--;
					break;
				}
				if (i + 1 < gclass91_0.Length && AppHelpers.EqualsIgnoreCaseTrimmed(link.string_5, Nodes[gclass91_0[i + 1].ItemIndex].Caption))
				{
					break;
				}
			}
			if (i < 0 || i >= gclass91_0.Length)
			{
				return;
			}
			// The link actually drawn is the one GetLinkOfSegment returns for that segment, not
			// the one found by name.
			link = GetLinkOfSegment(i);
			if (link == null || link.IsLabelHidden())
			{
				return;
			}
			List<TGIS_Point> points = new List<TGIS_Point>();
			// method_7 decides whether the upper edge runs along Width or along MinB to MinA. The
			// lower edge always runs from OriginY to TargetY.
			if (link.method_7())
			{
				points.Add(new TGIS_Point(gclass91_0[i].OriginX, gclass91_0[i].Width));
				points.Add(new TGIS_Point(gclass91_0[i + 1].OriginX, gclass91_0[i + 1].Width));
				points.Add(new TGIS_Point(gclass91_0[i].OriginX, gclass91_0[i].OriginY));
				points.Add(new TGIS_Point(gclass91_0[i + 1].OriginX, gclass91_0[i + 1].TargetY));
			}
			else
			{
				points.Add(new TGIS_Point(gclass91_0[i].OriginX, gclass91_0[i].MinB));
				points.Add(new TGIS_Point(gclass91_0[i + 1].OriginX, gclass91_0[i + 1].MinA));
				points.Add(new TGIS_Point(gclass91_0[i].OriginX, gclass91_0[i].OriginY));
				points.Add(new TGIS_Point(gclass91_0[i + 1].OriginX, gclass91_0[i + 1].TargetY));
			}
			// These points bypass DrawPolyline, so the same PlotBottom − Y flip is applied here by
			// hand.
			for (int j = 0; j < points.Count; j++)
			{
				TGIS_Point value = points[j];
				value.Y = 0.0 - value.Y + (double)PlotBottom;
				points[j] = value;
			}
			TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Arc);
			shape.Reset();
			shape.Lock(TGIS_Lock.Extent);
			// Two parts in one arc shape draw the two edges as separate lines without a joining
			// stroke.
			shape.AddPart();
			shape.AddPoint(points[0]);
			shape.AddPoint(points[1]);
			shape.AddPart();
			shape.AddPoint(points[2]);
			shape.AddPoint(points[3]);
			shape.Unlock();
			if (shape != null)
			{
				shape = shape.MakeEditable();
				shape.Params.Line.Width = -2;
				shape.Params.Line.Color = TGIS_Color.Red;
			}
			shape.SetField("DXF_TYPE", "Polyline");
			shape.SetField("DXF_COLOR", ColorToAciIndex(Color.Red));
			shape.SetField("Descript", Localizer2.GetLocalizedString("5994"));
		}
		catch (Exception ex)
		{
			DrawErrorMessage(layer, ex.Message, "Draw hot link");
		}
	}

	/// <summary>
	/// Adds a red circle marker at the point with its Y flipped. The size is negated before it is
	/// stored in the marker parameters.
	/// </summary>
	private void DrawMarker(TGIS_LayerVector layer, TGIS_Point point, int size, string description)
	{
		if (layer == null)
		{
			return;
		}
		TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Point);
		shape.Reset();
		shape.Lock(TGIS_Lock.Extent);
		shape.AddPart();
		point.Y = 0.0 - point.Y + (double)PlotBottom;
		shape.AddPoint(point);
		shape.Unlock();
		TGIS_Shape editable = shape.MakeEditable();
		editable.Params.Marker.Color = TGIS_Color.Red;
		editable.Params.Marker.Size = -size;
		editable.Params.Marker.Style = TGIS_MarkerStyle.Circle;
		editable.SetField("DXF_COLOR", ColorToAciIndex(Color.Red));
		editable.SetField("Descript", description);
	}

	/// <summary>
	/// Adds one closed polygon of the given points with Y flipped, filled with fillColor and
	/// outlined in outlineColor. DXF_COLOR is taken from the fill color. An empty or null list, or
	/// a null layer, adds nothing.
	/// </summary>
	private void DrawPolygon(TGIS_LayerVector layer, List<TGIS_Point> points, Color fillColor, Color outlineColor, int width, string description)
	{
		if (layer == null || points == null || points.Count == 0)
		{
			return;
		}
		TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Polygon);
		shape.Reset();
		shape.Lock(TGIS_Lock.Extent);
		shape.AddPart();
		for (int i = 0; i < points.Count; i++)
		{
			TGIS_Point point = points[i];
			point.Y = 0.0 - point.Y + (double)PlotBottom;
			shape.AddPoint(point);
		}
		shape.Unlock();
		// Styling is applied to the shape that MakeEditable returns, so the reference is replaced
		// first.
		shape = shape.MakeEditable();
		shape.Params.Area.Color = fillColor.ToTatukColor();
		shape.Params.Area.OutlineWidth = width;
		shape.Params.Area.OutlineColor = outlineColor.ToTatukColor();
		shape.SetField("DXF_COLOR", ColorToAciIndex(fillColor));
		shape.SetField("DXF_TYPE", "Polygon");
		shape.SetField("Descript", description);
	}

	/// <summary>
	/// Adds one polyline of the given points with Y flipped and applies the color, width and pen
	/// style. It tags the shape with the ACI index of the color, the Polyline type and the
	/// description. An empty or null list, or a null layer, adds nothing.
	/// </summary>
	private void DrawPolyline(TGIS_LayerVector layer, List<TGIS_Point> points, Color color, int width, TGIS_PenStyle penStyle, string description)
	{
		if (layer == null || points == null || points.Count == 0)
		{
			return;
		}
		TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Arc);
		shape.Reset();
		shape.Lock(TGIS_Lock.Extent);
		shape.AddPart();
		for (int i = 0; i < points.Count; i++)
		{
			TGIS_Point point = points[i];
			// For example, with PlotBottom 400 an input Y of 100 is stored as 300, so smaller
			// input values appear higher in the layer.
			point.Y = 0.0 - point.Y + (double)PlotBottom;
			shape.AddPoint(point);
		}
		shape.Unlock();
		shape = shape.MakeEditable();
		shape.Params.Line.Width = width;
		shape.Params.Line.OutlineWidth = 0;
		shape.Params.Line.Color = color.ToTatukColor();
		shape.Params.Line.Style = penStyle;
		int value = ColorToAciIndex(color);
		shape.SetField("DXF_COLOR", value);
		shape.SetField("DXF_TYPE", "Polyline");
		shape.SetField("Descript", description);
	}
}
