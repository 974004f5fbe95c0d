/*
 * Builds, places, draws and exports callout labels for nodes and conduit links on a profile plot,
 * plus small selectable cross-link shapes at each node. BuildLabels creates a LabelOverlay per
 * labelled node or link from the renderer's per-point data, and its finally block always hands the
 * result to ArrangeLabels. ArrangeLabels reserves the legend, the overlay and cross-link captions,
 * then places labels so their rectangles do not overlap. Accepted labels are flagged isPinned in
 * preview mode and isDirty otherwise, and DrawLabels and ExportLabelShapes output only flagged
 * labels. The labels and crossLinkShapes lists persist between calls for hit testing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

internal class LabelManager
{
	/// <summary>
	/// Carries one arrangement pass's working data by ref through PlaceLabel, SlideLabel and
	/// TryReserveLabel; top is the upper limit for sliding and occupiedRects holds every reserved
	/// rectangle.
	/// </summary>
	private struct LabelPassState
	{
		public LabelOverlay CurrentLabel;

		public float spacing;

		public float top;

		public Rectangle bounds;

		public List<RectangleF> occupiedRects;

		public LabelManager owner;
	}

	private ProfileView profileView;

	private ProfileRenderer renderer;

	private List<SelectableShape> crossLinkShapes;

	private List<LabelOverlay> labels = new List<LabelOverlay>();

	internal List<LabelOverlay> GetOverlays() => labels;

	internal Action<Graphics, string, string> OnError;

	/// <summary>
	/// Fetched from the renderer on first use; profileView is read directly further down only after
	/// View has already filled it.
	/// </summary>
	private ProfileView View
	{
		get
		{
			if (profileView == null)
			{
				profileView = renderer.GetHost();
			}
			return profileView;
		}
	}

	internal List<LabelOverlay> Labels
	{
		get
		{
			return labels;
		}
	}

	public LabelManager(ProfileRenderer profileRenderer)
	{
		renderer = profileRenderer;
		crossLinkShapes = new List<SelectableShape>();
	}

	/// <summary>
	/// The first cross-link shape hit in list order wins and its caption becomes the view's tag
	/// text.
	/// </summary>
	internal bool TrySelectLabel(Point point)
	{
		for (int i = 0; i < crossLinkShapes.Count; i++)
		{
			if (crossLinkShapes[i].HitTest(point))
			{
				View.ProfileTagText = crossLinkShapes[i].Caption;
				return true;
			}
		}
		return false;
	}

	internal void BuildLabels(Graphics graphics)
	{
		// clipBounds starts empty so the finally block can still call ArrangeLabels if setup
		// throws early.
		labels.Clear();
		Rectangle clipBounds = Rectangle.Empty;
		Color fontColor = NUIManager.Palette.ControlText;
		try
		{
			// With axisOffset 1 and layout scale 1, offset is 5 and lift is 21.
			float offset = 5f * View.axisOffset;
			float lift = 21f * View.axisOffset / profileView.GetLayoutScale();
			float marginY;
			if (renderer.GetProfile().RulerOn)
			{
				marginY = renderer.PlotTop + 2f;
				clipBounds = ConversionExtensions.ToRectangle(renderer.GetPlotBounds());
			}
			else
			{
				RectangleF bounds = renderer.PlotBounds;
				marginY = bounds.Y + 2f;
				clipBounds = ConversionExtensions.ToRectangle(bounds);
			}
			Font font = View.NoteFont;
			float fontHeight = View.NoteFont.Height;
			if (!string.IsNullOrEmpty(renderer.GetProfile().NodeLabelField))
			{
				for (int i = 0; i < renderer.PointCount; i++)
				{
					NodeElevationData node = renderer.Nodes[renderer.gclass91_0[i].ItemIndex];
					// Skips nodes that are absent, hidden or have no tooltip, and points whose
					// Width lies below the clip bottom or whose MaxValue lies above the clip top.
					if (node == null || node.IsLabelHidden() || string.IsNullOrEmpty(node.Tooltip) || (double)renderer.gclass91_0[i].Width > (double)clipBounds.Bottom || (double)renderer.gclass91_0[i].MaxValue < (double)clipBounds.Top)
					{
						continue;
					}
					float x = renderer.gclass91_0[i].OriginX + offset;
					float y = renderer.gclass91_0[i].Width - lift;
					CalloutShape callout = null;
					Font labelFont = font;
					float labelHeight = fontHeight;
					// Callouts are used only outside preview mode; with one, the label sits offset
					// plus its font height above Width instead of lift above it.
					if (!renderer.HasPreviewSegments)
					{
						callout = GetCallout(node.Index);
						if (callout != null)
						{
							labelFont = callout.Font;
							labelHeight = callout.Font.Height;
							// fontColor is not reset per label, so a callout color carries over to
							// later labels that have no callout.
							fontColor = callout.FontColor;
							y = renderer.gclass91_0[i].Width - offset - labelHeight;
						}
					}
					// The two points share the node's x: one at the label's bottom edge and one
					// offset below MaxValue.
					LabelOverlay label = new LabelOverlay(renderer, node, new PointF(renderer.gclass91_0[i].OriginX, y + labelHeight), new PointF(renderer.gclass91_0[i].OriginX, renderer.gclass91_0[i].MaxValue + offset));
					label.PositionLabel(graphics, labelFont, fontColor, x, y, labelHeight, renderer.HasPreviewSegments, lift, clipBounds);
					labels.Add(label);
				}
			}
			if (string.IsNullOrEmpty(renderer.GetProfile().LinkLabelField))
			{
				// Returning here still runs the finally block, so node labels are arranged even
				// when link labels are off.
				return;
			}
			// Each link spans point j and j+1, so the loop stops one short of PointCount.
			for (int j = 0; j < renderer.PointCount - 1; j++)
			{
				ConduitLink link = renderer.Conduits[renderer.gclass91_0[j].LinkIndex];
				if (string.IsNullOrEmpty(link.Tooltip))
				{
					continue;
				}
				// For OriginX values 100 and 200 with offset 5, centerX is 155.
				float centerX = (renderer.gclass91_0[j].OriginX + renderer.gclass91_0[j + 1].OriginX) / 2f + offset;
				float startY;
				float endY;
				// LinkLabelGround takes the Width values at both ends; otherwise MinB at the start
				// and MinA at the end.
				if (renderer.GetProfile().LinkLabelGround)
				{
					startY = renderer.gclass91_0[j].Width;
					endY = renderer.gclass91_0[j + 1].Width;
				}
				else
				{
					startY = renderer.gclass91_0[j].MinB;
					endY = renderer.gclass91_0[j + 1].MinA;
				}
				float labelY = (startY + endY) / 2f - lift;
				// Link labels whose y would lie above marginY are dropped, not clamped.
				if (!((double)labelY < (double)marginY))
				{
					CalloutShape linkCallout = null;
					Font linkFont = font;
					float linkHeight = fontHeight;
					float pointerY = (renderer.gclass91_0[j].MinB + renderer.gclass91_0[j + 1].MinA) / 2f + lift;
					if (!renderer.HasPreviewSegments)
					{
						linkCallout = GetCallout(link.Index);
						if (linkCallout != null)
						{
							linkFont = linkCallout.Font;
							linkHeight = linkCallout.Font.Height;
							fontColor = linkCallout.FontColor;
							// Adding lift back cancels the default lift, so a callout sits offset
							// plus its height above the midpoint.
							labelY = labelY + lift - offset - linkHeight;
							pointerY = pointerY - lift + offset;
						}
					}
					LabelOverlay linkLabel = new LabelOverlay(renderer, link, new PointF(centerX - offset, labelY + linkHeight), new PointF(centerX - offset, pointerY));
					linkLabel.PositionLabel(graphics, linkFont, fontColor, centerX, labelY, linkHeight, renderer.HasPreviewSegments, lift, clipBounds);
					labels.Add(linkLabel);
				}
			}
		}
		catch (Exception exception)
		{
			// OnError must be assigned; any labels added before the exception are still arranged.
			OnError(graphics, exception.Message, "Check labels");
		}
		finally
		{
			ArrangeLabels(graphics, clipBounds);
		}
	}

	private void ArrangeLabels(Graphics graphics, Rectangle clipBounds)
	{
		// The struct is mutated through ref parameters, so every helper sees the same
		// occupiedRects list.
		LabelPassState state = default(LabelPassState);
		state.bounds = clipBounds;
		state.owner = this;
		state.occupiedRects = new List<RectangleF>();
		state.spacing = 5f * View.axisOffset;
		float cornerOffset = 7f * View.axisOffset;
		RectangleF plotBounds = renderer.GetPlotBounds();
		// SlideLabel stops once a label's y is no longer below this line.
		state.top = plotBounds.Top + state.spacing;
		try
		{
			if (labels.Count == 0)
			{
				// Cross-link shapes are rebuilt even with no labels, so hit testing still works.
				BuildCrossLinkShapes(graphics, state.occupiedRects);
				return;
			}
			if (!renderer.HasPreviewSegments)
			{
				// Outside preview mode, labels are sorted by descending area so larger ones claim
				// space first; the int cast truncates, so areas less than 1 apart compare equal.
				labels.Sort(delegate(LabelOverlay first, LabelOverlay second)
				{
					SizeF secondSize = second.GetBounds().Size;
					SizeF firstSize = first.GetBounds().Size;
					return (int)(secondSize.Width * secondSize.Height - firstSize.Width * firstSize.Height);
				});
			}
			{
				if (renderer.GetProfile().ShowKeymap)
				{
					// Legend and overlay rectangles are reserved before cross-link captions and
					// labels, so both avoid them.
					state.occupiedRects.Add(renderer.GetLegendBounds(graphics));
				}
				if (renderer.ShouldDrawOverlay())
				{
					state.occupiedRects.Add(renderer.gclass96_0.bounds);
				}
				BuildCrossLinkShapes(graphics, state.occupiedRects);
				for (int i = 0; i < labels.Count; i++)
				{
					state.CurrentLabel = labels[i];
					// Labels restored for the current range key keep their place; otherwise the
					// position saved in the profile is used when no custom range is active, else a
					// default is computed from the anchor.
					if (!renderer.HasPreviewSegments && state.CurrentLabel.IsIndexValid() && !state.CurrentLabel.TryRestoreLocation(renderer.GetRangeKey()))
					{
						RectangleF oldBounds;
						if (!renderer.HasCustomRange() && renderer.GetProfile().TryGetLabelBounds(state.CurrentLabel.GetKey(), out oldBounds))
						{
							state.CurrentLabel.MoveRelativeTo(plotBounds, oldBounds);
						}
						else
						{
							PointF anchor = state.CurrentLabel.GetAnchorLocation();
							// With spacing 5 and a 40-high label, lift is min(40, 25) = 25.
							float lift = Math.Min(state.CurrentLabel.GetBounds().Height, state.spacing * 5f);
							float margin = lift;
							if (state.CurrentLabel.GetIndex() >= 0 && state.CurrentLabel.GetIndex() < View.GetStyles().Length)
							{
								StyleInfo style = View.GetStyles()[state.CurrentLabel.GetIndex()];
								if (style.verticalLeader)
								{
									// A vertical leader needs at least 7 spacings of lift, and the
									// label shifts right by the same amount.
									margin = (lift = Math.Max(lift, state.spacing * 7f));
								}
								else if (style.GetShape() == PCSWMM.Enums.TShape.ProfileLabel)
								{
									// ProfileLabel-shaped styles are centred horizontally on the
									// anchor.
									margin = 0f;
								}
							}
							if (state.CurrentLabel.GetIndex() == 1)
							{
								// Index 1 is placed up and to the right of the anchor by
								// cornerOffset instead of centred above it.
								PlaceLabel(state.CurrentLabel, anchor.X + cornerOffset, anchor.Y - state.CurrentLabel.GetBounds().Height + cornerOffset, ref state);
							}
							else
							{
								PlaceLabel(state.CurrentLabel, anchor.X - state.CurrentLabel.GetBounds().Width / 2f + margin, anchor.Y - state.CurrentLabel.GetBounds().Height - lift, ref state);
							}
						}
					}
					// Every label is offered for reservation here, including restored and saved
					// positions; rejected ones wait for the sliding pass.
					TryReserveLabel(state.CurrentLabel, ref state);
				}
				// Rejected labels are retried moving straight up, then up and right, then up and
				// left, each stopping as soon as one position is accepted.
				for (int j = 0; j < labels.Count; j++)
				{
					state.CurrentLabel = labels[j];
					if (!state.CurrentLabel.IsDirtyOrPinned() && state.CurrentLabel.GetVisible() && !renderer.HasPreviewSegments && state.CurrentLabel.IsIndexValid())
					{
						float x = state.CurrentLabel.GetBounds().X;
						float y = state.CurrentLabel.GetBounds().Y;
						// This call starts from the bounds PlaceLabel already set, and the later
						// tries restart from the saved x and y because sliding moved the bounds.
						SlideLabel(state.CurrentLabel.GetBounds().X, state.CurrentLabel.GetBounds().Y - state.spacing, 0f, ref state);
						if (!state.CurrentLabel.IsDirtyOrPinned())
						{
							SlideLabel(x, y - state.spacing, state.spacing, ref state);
						}
						if (!state.CurrentLabel.IsDirtyOrPinned())
						{
							SlideLabel(x, y - state.spacing, 0f - state.spacing, ref state);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Arrangement errors go to the console, not to OnError.
			Console.Write(ex.ToString());
		}
	}

	private void BuildCrossLinkShapes(Graphics graphics, List<RectangleF> occupiedRects)
	{
		crossLinkShapes.Clear();
		// Cross-link captions are kept 3 pixels inside the plot's left and right edges.
		float left = renderer.PlotBounds.X + 3f;
		float right = renderer.PlotBounds.Right - 3f;
		if (!renderer.GetProfile().ShowCrossLinks || renderer.gclass91_0 == null)
		{
			return;
		}
		for (int i = 0; i < renderer.gclass91_0.Length; i++)
		{
			NodeElevationData node = renderer.Nodes[renderer.gclass91_0[i].ItemIndex];
			if (node == null || (node.IsLabelHidden() && !renderer.GetProfile().Show2DCrossLinks) || node.Links.Count == 0)
			{
				continue;
			}
			// Preview mode fills DownstreamSections and normal mode fills UpstreamSections, each
			// cleared before refilling.
			if (renderer.HasPreviewSegments)
			{
				if (node.DownstreamSections == null)
				{
					node.DownstreamSections = new List<SelectableShape>();
				}
				else
				{
					node.DownstreamSections.Clear();
				}
			}
			else if (node.UpstreamSections == null)
			{
				node.UpstreamSections = new List<SelectableShape>();
			}
			else
			{
				node.UpstreamSections.Clear();
			}
			for (int j = 0; j < node.Links.Count; j++)
			{
				ConduitLink link = node.Links[j];
				// With link.bool_0 set on an overridden node, height comes from the node's side
				// elevation above its invert; otherwise it comes from link.float_1, both scaled by
				// OverbankScale.
				float height = ((!link.bool_0 || !node.IsOverridden) ? (link.float_1 * renderer.OverbankScale) : ((node.EffectiveSideElevation() - node.InvertElevation) * renderer.OverbankScale));
				if (height == 0f)
				{
					height = 5f;
				}
				// A height of 20 gives width 10, capped at gridRight and, in preview, at 6.
				float width = height / 2f;
				if (width > View.gridRight)
				{
					width = View.gridRight;
				}
				if (renderer.HasPreviewSegments && width > 6f)
				{
					width = 6f;
				}
				float x = renderer.gclass91_0[i].OriginX - width / 2f;
				float y;
				// Which link offset is used depends on whether link.string_4 matches the node
				// caption ignoring case and surrounding spaces.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(link.string_4, node.Caption))
				{
					y = renderer.gclass91_0[i].MaxValue - link.float_2 * renderer.OverbankScale - height;
				}
				else
				{
					y = renderer.gclass91_0[i].MaxValue - link.float_3 * renderer.OverbankScale - height;
				}
				SelectableShape shape;
				if (link.bool_3)
				{
					shape = new SelectableShape(link.Caption, x, y, width, height, true, link.bool_0);
				}
				else
				{
					// This form receives the centre and half extents, while Bounds below always
					// holds the full rectangle.
					shape = new SelectableShape(link.Caption, x + width / 2f, y + height / 2f, width / 2f, height / 2f, link.bool_0);
				}
				crossLinkShapes.Add(shape);
				shape.Bounds = new RectangleF(x, y, width, height);
				if (renderer.HasPreviewSegments)
				{
					node.DownstreamSections.Add(shape);
				}
				else
				{
					node.UpstreamSections.Add(shape);
				}
				if (!renderer.GetProfile().LabelCrossLinks || renderer.HasPreviewSegments)
				{
					continue;
				}
				SizeF sizeF = graphics.MeasureString(link.Caption, View.NoteFont);
				// Captions wider than the band between left and right are not drawn.
				if (!((double)sizeF.Width > (double)(right - left)))
				{
					x = renderer.gclass91_0[i].OriginX - sizeF.Width / 2f;
					if (x < left)
					{
						x = left;
					}
					// The jth link's caption sits (j+1) steps of gridLeft+2 above y, so several
					// links at one node stack upward; with gridLeft 10 the first sits 12 above y.
					RectangleF labelBounds = new RectangleF(x, y - (float)(j + 1) * (View.gridLeft + 2f), sizeF.Width, sizeF.Height);
					if (labelBounds.Right > right)
					{
						labelBounds.X = right - labelBounds.Width;
					}
					// A caption is shown only if its rectangle is free, and it is then reserved so
					// labels placed later avoid it.
					if (!ProfileRenderer.IntersectsAny(occupiedRects, labelBounds))
					{
						shape.IsSelected = true;
						shape.HitBounds = labelBounds;
						occupiedRects.Add(labelBounds);
						shape.Anchor = new PointF(x, y - (float)j * (View.gridLeft + 2f));
						shape.Offset = new PointF(renderer.gclass91_0[i].OriginX, y);
					}
				}
			}
		}
	}

	private CalloutShape GetCallout(int styleIndex)
	{
		StyleInfo[] styles = View.GetStyles();
		// Returns null for an out-of-range index or a style whose print object is not a
		// CalloutShape; the style is re-applied on every lookup.
		if (styleIndex >= 0 && styleIndex < styles.Length)
		{
			StyleInfo style = styles[styleIndex];
			style.EnsurePrintObject();
			if (style.printObject is CalloutShape callout)
			{
				callout.ApplyStyle(style);
				return callout;
			}
		}
		return null;
	}

	internal void DrawLabels(Graphics graphics)
	{
		try
		{
			SolidBrush solidBrush = renderer.GetGridBrush();
			CalloutShape callout = null;
			float markerSize = 10f * View.axisOffset;
			DpiScale dpiScale = new DpiScale(graphics.DpiX, graphics.DpiY);
			for (int i = 0; i < labels.Count; i++)
			{
				LabelOverlay label = labels[i];
				// Only labels accepted during arrangement are drawn.
				bool flag = (renderer.HasPreviewSegments ? label.isPinned : label.isDirty);
				if (!flag)
				{
					continue;
				}
				PointF anchor = label.GetAnchorLocation();
				callout = GetCallout(label.GetIndex());
				if (callout != null)
				{
					// Pixel bounds and the anchor are converted to callout units by dividing each
					// by dpiScale.DpiX().
					callout.SetRealLoc = new FloatPoint(label.GetBounds().X / dpiScale.DpiX(), label.GetBounds().Y / dpiScale.DpiX());
					callout.SetRealSize = new FloatSize(label.GetBounds().Width / dpiScale.DpiX(), label.GetBounds().Height / dpiScale.DpiX());
					callout.SetAnchorPoint(new FloatPoint(anchor.X / dpiScale.DpiX(), anchor.Y / dpiScale.DpiX()));
					if (label.HasLabelLayout())
					{
						// With a label layout, the callout is drawn without text and the label
						// draws its own lines over it.
						callout.Text2 = string.Empty;
					}
					else
					{
						callout.Text2 = label.GetLabelText();
					}
					callout.RenderObject(graphics, dpiScale);
					if (label.HasLabelLayout())
					{
						label.DrawLabel(graphics);
					}
				}
				else
				{
					Font font = profileView.NoteFont;
					solidBrush.Color = NUIManager.Palette.WindowText;
					// With axisOffset 1, markerSize is 10, so the triangle sits about 3.3 left of
					// the anchor and the text 5 right of the label's left edge.
					ProfileRenderer.DrawTriangleMarker(graphics, solidBrush, font, anchor.X - markerSize / 3f, anchor.Y);
					if (label.HasLabelLayout())
					{
						label.DrawLabel(graphics);
					}
					else
					{
						graphics.DrawString(label.GetLabelText(), font, solidBrush, label.GetBounds().X + markerSize / 2f, label.GetBounds().Y);
					}
				}
				label.Draw(graphics);
			}
		}
		catch (Exception ex)
		{
			// One failing label stops the remaining labels from being drawn.
			OnError(graphics, ex.Message, "Draw labels");
		}
	}

	internal void ExportLabelShapes(TGIS_LayerVector layer, Action<TGIS_LayerVector, List<TGIS_Point>, Color, Color, int, string> addPolygon, Action<TGIS_LayerVector, TGIS_Point, string, int, int> addText)
	{
		List<TGIS_Point> points = new List<TGIS_Point>();
		TGIS_Point[] marker = new TGIS_Point[3];
		for (int i = 0; i < labels.Count; i++)
		{
			LabelOverlay label = labels[i];
			bool flag = (renderer.HasPreviewSegments ? label.isPinned : label.isDirty);
			if (!flag)
			{
				continue;
			}
			PointF anchor = label.GetAnchorLocation();
			// Offsets here are fixed, not scaled; an anchor at (100,200) gives a triangle at
			// (97,180), (103,180), (100,188) and text at (105,174).
			float textX = anchor.X + 5f;
			float textY = anchor.Y - 26f;
			TGIS_Point textPoint = new TGIS_Point(textX, textY);
			marker[0].X = anchor.X - 3f;
			marker[0].Y = anchor.Y - 20f;
			marker[1].X = anchor.X + 3f;
			marker[1].Y = anchor.Y - 20f;
			marker[2].X = anchor.X;
			marker[2].Y = anchor.Y - 12f;
			points.Clear();
			points.AddRange(marker);
			addPolygon(layer, points, NUIManager.Palette.WindowText, NUIManager.Palette.WindowText, -1, string.Format(Localizer2.GetLocalizedString("5988"), label.GetSource().Caption));
			if (label.HasLabelLayout())
			{
				int lineCount = label.GetLabelCount();
				// Lines are 8 units apart and start lineCount·8 above textY; three lines at textY
				// 174 go to 150, 158 and 166.
				float lineY = textY - lineCount * 8;
				for (int line = 0; line < lineCount; line++)
				{
					textPoint.Y = lineY;
					addText(layer, textPoint, label.GetLabelAt(line), 7, 0);
					lineY += 8f;
				}
			}
			else
			{
				addText(layer, textPoint, label.GetLabelText(), 7, 0);
			}
		}
	}

	internal bool TryGetLabelAt(Point point, out LabelOverlay label)
	{
		label = null;
		// The first hit in list order wins, which outside preview mode is the largest label after
		// sorting.
		for (int i = 0; i < labels.Count; i++)
		{
			if (labels[i].HitTest(point))
			{
				label = labels[i];
				return true;
			}
		}
		return false;
	}

	private void SlideLabel(float x, float y, float stepX, ref LabelPassState state)
	{
		// With y 100, top 40 and spacing 5, up to 12 positions from 100 down to 45 are tried.
		while (y > state.top)
		{
			PlaceLabel(state.CurrentLabel, x, y, ref state);
			TryReserveLabel(state.CurrentLabel, ref state);
			if (state.CurrentLabel.IsDirtyOrPinned())
			{
				break;
			}
			y -= state.spacing;
			x += stepX;
		}
	}

	private void PlaceLabel(LabelOverlay label, float x, float y, ref LabelPassState state)
	{
		// Invisible labels keep their position.
		if (label.GetVisible())
		{
			// The clamps test the label's bounds at the new x and y.
			x = Math.Max(x, (float)state.bounds.X + state.spacing);
			// Left and top keep a spacing margin and bottom keeps none; with Right 500, width 100,
			// spacing 5 and x 450, x becomes 395.
			y = Math.Max(y, (float)state.bounds.Y + state.spacing);
			if (x + label.GetBounds().Width > state.bounds.Right)
			{
				x = (float)state.bounds.Right - label.GetBounds().Width - state.spacing;
			}
			if (y + label.GetBounds().Height > state.bounds.Bottom)
			{
				y = (float)state.bounds.Bottom - label.GetBounds().Height;
			}
			label.SetPosition(x, y, true);
		}
	}

	private bool TryReserveLabel(LabelOverlay label, ref LabelPassState state)
	{
		bool flag = true;
		// A label already flagged is accepted without adding its rectangle again.
		if (label.IsDirtyOrPinned())
		{
			return true;
		}
		// Invisible labels are accepted and reserved without an overlap test.
		if (!label.GetVisible())
		{
			flag = true;
		}
		else if (ProfileRenderer.IntersectsAny(state.occupiedRects, label.GetBounds()))
		{
			flag = false;
		}
		if (flag)
		{
			if (renderer.HasPreviewSegments)
			{
				label.isPinned = true;
			}
			else
			{
				label.isDirty = true;
			}
			state.occupiedRects.Add(label.GetBounds());
		}
		return flag;
	}
}
