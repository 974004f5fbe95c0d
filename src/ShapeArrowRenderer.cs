/*
 * Draws direction arrowheads at the middle of link shapes on a TatukGIS renderer, and inlet
 * symbols with dashed connector lines from a link to a node. The shared instance keeps the current
 * shape, renderer and colors in fields. DrawArrow and DrawInletArrow set these fields before
 * calling helpers that read them, so that order must hold. DrawArrow picks the segment nearest the
 * middle of the link's length, or of its vertex list as a fallback, then DrawArrowHead sizes,
 * culls and orients the head, and RenderArrow paints it in the configured style. DrawInletArrow
 * draws a crossed square and queues center-to-node point pairs in pendingLines for
 * DrawPendingLines to draw later; ClearPending empties the queue, and DrawInletArrows draws dashed
 * connectors with circle markers for selected shapes within about one second.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PCSWMM;

public class ShapeArrowRenderer
{
	/// <summary>
	/// Reference resolution for size conversion; the constructor sets it to 96 only while it is
	/// still 0.
	/// </summary>
	internal static float DefaultDpi;

	/// <summary>
	/// HeadSize last applied by UpdateArrowScale; it starts at 0, so a HeadSize of 0 never triggers
	/// a rescale.
	/// </summary>
	private int lastArrowSizeSetting;

	/// <summary>
	/// Head length from base to tip, in the same 1/1440-inch units as arrowSize, derived from
	/// arrowSize and arrowAngle.
	/// </summary>
	private double arrowDepth;

	/// <summary>
	/// Scratch base point, written and read only inside DrawInletArrow.
	/// </summary>
	private PointF arrowBase;

	/// <summary>
	/// Head width in 1/1440-inch units; UpdateArrowScale replaces it once HeadSize is nonzero and
	/// differs from the last value.
	/// </summary>
	private float arrowSize = 225f;

	/// <summary>
	/// Full apex angle in radians; the constructor sets it to 45 degrees, about 0.785.
	/// </summary>
	private float arrowAngle = 0.5f;

	/// <summary>
	/// The shape and renderer of the current draw call, assigned by DrawArrow, DrawInletArrow or
	/// DrawInletArrows before any helper reads them.
	/// </summary>
	protected TatukGIS.NDK.TGIS_Shape shape;

	protected FormMain mainForm;

	protected TatukGIS.NDK.TGIS_RendererAbstract renderer;

	protected TatukGIS.NDK.TGIS_Color outlineColor;

	protected TatukGIS.NDK.TGIS_Color fillColor;

	/// <summary>
	/// Compared against 3, 4 and 5 in DrawArrowHead, and only when the EPANET engine is active.
	/// </summary>
	protected int renderMode;

	/// <summary>
	/// Holds screen points as start/end pairs, two enqueued per connector, and consumed two at a
	/// time by DrawPendingLines.
	/// </summary>
	private Queue<Point> pendingLines;

	/// <summary>
	/// Created during type initialization, so it reads AppContext.MainForm as it is at that moment.
	/// </summary>
	private static ShapeArrowRenderer instance = new ShapeArrowRenderer();

	public static ShapeArrowRenderer GetInstance()
	{
		return instance;
	}

	public float GetArrowSize()
	{
		return arrowSize;
	}

	public void SetArrowSize(float value)
	{
		arrowSize = value;
	}

	public float GetArrowAngle()
	{
		return arrowAngle;
	}

	public void SetArrowAngle(float value)
	{
		arrowAngle = value;
	}

	/// <summary>
	/// Clamps to the open range (0, 180) before converting to radians: 0 becomes 1 degree and 200
	/// becomes 179 degrees, so the tangent of the half angle stays finite and positive.
	/// </summary>
	private void SetArrowAngleDegrees(float degrees)
	{
		if (degrees <= 0f)
		{
			degrees = 1f;
		}
		if (degrees >= 180f)
		{
			degrees = 179f;
		}
		SetArrowAngle((float)Math.PI / 180f * degrees);
	}

	public ShapeArrowRenderer()
	{
		mainForm = AppContext.MainForm;
		pendingLines = new Queue<Point>();
		SetArrowAngleDegrees(45f);
		outlineColor = TatukGIS.NDK.TGIS_Color.Blue;
		fillColor = TatukGIS.NDK.TGIS_Color.Blue;
		if (DefaultDpi == 0f)
		{
			DefaultDpi = 96f;
		}
	}

	/// <summary>
	/// Stores the shape and canvas in fields first, because CanDraw and the helpers read them. Any
	/// exception is written to the console rather than thrown.
	/// </summary>
	public void DrawArrow(TatukGIS.NDK.TGIS_RendererAbstract canvas, TatukGIS.NDK.TGIS_Shape linkShape)
	{
		shape = linkShape;
		renderer = canvas;
		try
		{
			if (!CanDraw() || canvas == null)
			{
				return;
			}
			UpdateArrowScale();
			Point start = default(Point);
			Point end = default(Point);
			double length = default(double);
			TatukGIS.NDK.TGIS_Point middleStart = default(TatukGIS.NDK.TGIS_Point);
			TatukGIS.NDK.TGIS_Point middleEnd = default(TatukGIS.NDK.TGIS_Point);
			// The preferred path splits the link by path length; the fallback below splits by
			// vertex index.
			if (TryGetScreenMidpoint(linkShape, mainForm.tgis_ViewerWnd_0, out start, out end, out length))
			{
				DrawArrowHead(start, end, length);
			}
			else if (TryGetMiddlePoints(linkShape, out middleStart, out middleEnd))
			{
				// In the fallback, length is the straight screen distance between the first and
				// last vertices, measured before start and end are replaced by the middle pair.
				start = mainForm.tgis_ViewerWnd_0.MapToScreen(linkShape.GetPoint(0, 0));
				end = mainForm.tgis_ViewerWnd_0.MapToScreen(linkShape.GetPoint(0, linkShape.GetNumPoints() - 1));
				length = Math.Sqrt((start.X - end.X) * (start.X - end.X) + (start.Y - end.Y) * (start.Y - end.Y));
				start = mainForm.tgis_ViewerWnd_0.MapToScreen(middleStart);
				end = mainForm.tgis_ViewerWnd_0.MapToScreen(middleEnd);
				DrawArrowHead(start, end, length);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	protected virtual bool CanDraw()
	{
		return shape != null;
	}

	/// <summary>
	/// Returns, as screen points, a start and a point at half the path length, so the arrow follows
	/// the segment holding the middle. length is the first-to-last chord on screen, not the path
	/// length. The outputs are zeroed and false is returned when there are fewer than two points or
	/// no segment holds the middle.
	/// </summary>
	internal bool TryGetScreenMidpoint(TatukGIS.NDK.TGIS_Shape linkShape, TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer, out Point start, out Point end, out double length)
	{
		List<TatukGIS.NDK.TGIS_Point> points = AppHelpers.GetShapePointList(linkShape);
		if (points != null && points.Count > 1)
		{
			start = viewer.MapToScreen(points[0]);
			end = viewer.MapToScreen(points[points.Count - 1]);
			length = Math.Sqrt((start.X - end.X) * (start.X - end.X) + (start.Y - end.Y) * (start.Y - end.Y));
			// With two points, end becomes the chord midpoint, e.g. (0,0) and (10,4) give (5,2) in
			// integer pixels.
			if (points.Count == 2)
			{
				end = new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
				return true;
			}
			if (points.Count > 2)
			{
				// cumulative[i] is the map-space path length up to vertex i, with cumulative[0]
				// left at 0.
				double totalLength = 0.0;
				double[] cumulative = new double[points.Count];
				for (int i = 1; i < points.Count; i++)
				{
					totalLength += TatukGIS.NDK.TGIS_Utils.GisPoint2Point(points[i - 1], points[i]);
					cumulative[i] = totalLength;
				}
				double halfLength = totalLength / 2.0;
				int index;
				// Stops at the first segment where cumulative[index-1] < half <=
				// cumulative[index]. For segment lengths 3, 1 and 4, cumulative is 0, 3, 4, 8 and
				// the half length 4 selects index 2. A zero-length shape never matches, so the
				// method falls through to false.
				for (index = 1; index < points.Count && (!(halfLength > cumulative[index - 1]) || halfLength > cumulative[index]); index++)
				{
				}
				if (index < points.Count)
				{
					TatukGIS.NDK.TGIS_ShapeArc segment = new TatukGIS.NDK.TGIS_ShapeArc();
					AppHelpers.SetShapeLine(segment, points[index - 1], points[index]);
					start = viewer.MapToScreen(points[index - 1]);
					// GetPointOnLine is given the distance past the segment's start, 4 - 3 = 1 in
					// the example.
					end = viewer.MapToScreen(segment.GetPointOnLine(halfLength - cumulative[index - 1], 0.0));
					// When both points land on the same pixel, the direction is widened: for a
					// later segment by walking start back through earlier vertices, for the first
					// segment by walking end forward.
					if (start.X == end.X && start.Y == end.Y)
					{
						if (index > 1)
						{
							end = start;
							index -= 2;
							while (index >= 0)
							{
								if (start.X != end.X || start.Y != end.Y)
								{
									break;
								}
								start = viewer.MapToScreen(points[index]);
								index--;
							}
						}
						else
						{
							end = viewer.MapToScreen(points[index]);
							index++;
							for (; index < points.Count; index++)
							{
								if (start.X != end.X || start.Y != end.Y)
								{
									break;
								}
								end = viewer.MapToScreen(points[index]);
							}
						}
					}
					// If no distinct pixel is found, false is returned so the caller can try the
					// vertex-based fallback.
					if (start.X == end.X && start.Y == end.Y)
					{
						return false;
					}
					return true;
				}
			}
		}
		// Reached for short lists or an unmatched search; every output gets a defined value.
		length = 0.0;
		Point empty = default(Point);
		end = (empty = default(Point));
		start = empty;
		return false;
	}

	/// <summary>
	/// Picks the two vertices around the middle index, in map coordinates. The outputs are set to
	/// the end vertices before the try, so they keep those values when false is returned.
	/// </summary>
	internal bool TryGetMiddlePoints(TatukGIS.NDK.TGIS_Shape linkShape, out TatukGIS.NDK.TGIS_Point firstPoint, out TatukGIS.NDK.TGIS_Point secondPoint)
	{
		TatukGIS.NDK.TGIS_Point first = linkShape.GetPoint(0, 0);
		TatukGIS.NDK.TGIS_Point second = linkShape.GetPoint(0, linkShape.GetNumPoints() - 1);
		firstPoint = first;
		secondPoint = second;
		try
		{
			mainForm = AppContext.MainForm;
			int pointCount = linkShape.GetNumPoints();
			int middleIndex;
			int previousIndex;
			// Odd count 5 gives vertices 1 and 2. Even count 4 also gives vertices 1 and 2, but
			// second is then replaced by their midpoint.
			if (pointCount % 2 == 1)
			{
				middleIndex = pointCount / 2;
				previousIndex = middleIndex - 1;
				first = linkShape.GetPoint(0, previousIndex);
				second = linkShape.GetPoint(0, middleIndex);
			}
			else
			{
				middleIndex = pointCount / 2;
				previousIndex = middleIndex - 1;
				first = linkShape.GetPoint(0, previousIndex);
				second = linkShape.GetPoint(0, middleIndex);
				second = new TatukGIS.NDK.TGIS_Point((first.X + second.X) / 2.0, (first.Y + second.Y) / 2.0);
			}
			Point screenFirst = mainForm.tgis_ViewerWnd_0.MapToScreen(first);
			Point screenSecond = mainForm.tgis_ViewerWnd_0.MapToScreen(second);
			// While both points map to the same pixel, first steps back one vertex at a time and
			// stops at index 0.
			while (screenFirst.X == screenSecond.X)
			{
				if (screenFirst.Y != screenSecond.Y)
				{
					break;
				}
				previousIndex--;
				if (previousIndex < 0)
				{
					break;
				}
				first = linkShape.GetPoint(0, previousIndex);
				screenFirst = mainForm.tgis_ViewerWnd_0.MapToScreen(first);
			}
		}
		catch
		{
			return false;
		}
		firstPoint = first;
		secondPoint = second;
		return true;
	}

	/// <summary>
	/// Runs only when HeadSize changes, which avoids recomputing on every draw.
	/// </summary>
	private void UpdateArrowScale()
	{
		if (lastArrowSizeSetting == mainForm.MapPanel.method_12().HeadSize)
		{
			return;
		}
		lastArrowSizeSetting = mainForm.MapPanel.method_12().HeadSize;
		// Treats HeadSize as pixels at 96 per inch: HeadSize 10 gives 10 * 1440 / 96 = 150.
		double size = (double)mainForm.MapPanel.method_12().HeadSize * 1440.0 / 96.0;
		SetArrowSize((int)size);
		double halfAngle = (double)GetArrowAngle() / 2.0;
		size = (double)GetArrowSize() / 2.0;
		// Head length = (size / 2) / tan(angle / 2). With size 150 and 45 degrees: 75 / 0.4142 is
		// about 181.
		arrowDepth = size / Math.Tan(halfAngle);
	}

	protected TatukGIS.NDK.TGIS_Color GetSelectionColor()
	{
		Color color = mainForm.tgis_ViewerWnd_0.SelectionColor;
		// Alpha 125 of 255 makes the selection overlay drawn over the arrow roughly half
		// transparent.
		color = Color.FromArgb(125, color.R, color.G, color.B);
		return ConversionExtensions.ToTatukColor(color);
	}

	private void DrawArrowHead(PointF start, PointF end, double length)
	{
		try
		{
			// size = arrowSize * scale * PPI / 1440. PPI cancels out, so 150 becomes 10 pixels at
			// any PPI. The fallback to 1 covers a zero scale.
			float scale = DefaultDpi / renderer.PPI;
			if (scale == 0f)
			{
				scale = 1f;
			}
			bool forceDraw = mainForm.IsEpanetEngine() && (renderMode == 4 || renderMode == 5);
			// minLength is about 12 pixels for a depth of 181, so links shorter than about 24
			// pixels get no head unless forceDraw is set.
			double minLength = arrowDepth * (double)scale * (double)renderer.PPI / 1440.0;
			if (length / 2.0 < minLength && !forceDraw)
			{
				return;
			}
			float size = GetArrowSize() * scale * (float)renderer.PPI / 1440f;
			// Identical points give no direction; a forced draw shifts them apart horizontally so
			// the head points right.
			if (end.X == start.X && end.Y == start.Y)
			{
				if (!forceDraw)
				{
					return;
				}
				start.X -= size;
				end.X += 1f;
			}
			PointF[] points = ComputeArrowPoints(start, end, size, GetArrowAngle());
			Point[] screenPoints = ViewerExtensions.ToPointArray(points);
			int i;
			// Finds the first head vertex inside the view rectangle; the head is skipped only if
			// all its vertices are outside.
			for (i = 0; i < points.Length && !renderer.ViewRect.Contains(screenPoints[i]); i++)
			{
			}
			if (i >= points.Length)
			{
				return;
			}
			renderer.CanvasPen.Width = 1;
			outlineColor = ((TatukGIS.NDK.TGIS_ParamsFeature)shape.Params.Line).OutlineColor;
			fillColor = ((TatukGIS.NDK.TGIS_ParamsFeature)shape.Params.Line).Color;
			// In EPANET render mode 3, the head is reversed for negative flow and left out
			// entirely for flow near zero.
			if (mainForm.IsEpanetEngine() && renderMode == 3)
			{
				if (IsReverseFlow(out var nearZero))
				{
					points = ShiftArrowToMiddle(points);
				}
				if (nearZero)
				{
					return;
				}
			}
			RenderArrow(points);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// direction is not normalized; dividing by its length makes halfWidth and depth produce pixel
	/// offsets. From (0,0) to (100,0) with size 10 at 45 degrees: the base is at x 87.93 and the
	/// corners are 5 pixels either side.
	/// </summary>
	public static PointF[] ComputeArrowPoints(PointF from, PointF to, float size, float angle, bool centerOnTip = true, bool closed = false)
	{
		PointF[] points = new PointF[closed ? 4 : 3];
		points[0] = to;
		PointF tip = points[0];
		Vector3 direction = new Vector3(to.X - from.X, to.Y - from.Y);
		Vector3 normal = new Vector3(0f - direction.GetComponent(1), direction.GetComponent(0));
		float length = direction.Length();
		float halfWidth = size / (2f * length);
		float depth = size / (2f * (float)Math.Tan(angle / 2f) * length);
		float baseX = points[0].X + (0f - depth) * direction.GetComponent(0);
		float baseY = points[0].Y + (0f - depth) * direction.GetComponent(1);
		PointF middle = new PointF((baseX + to.X) / 2f, (baseY + to.Y) / 2f);
		// Moves the head forward by half its length so its center sits on to: the base becomes
		// 93.96 and the tip 106.04 in the example.
		if (centerOnTip)
		{
			to = new PointF(to.X + middle.X - baseX, to.Y + middle.Y - baseY);
			baseX = middle.X;
			baseY = middle.Y;
			points[0] = to;
		}
		points[1] = new PointF(baseX + halfWidth * normal.GetComponent(0), baseY + halfWidth * normal.GetComponent(1));
		// The closed form inserts the original to, captured before any shift, between the two base
		// corners, making a four-point polygon.
		if (closed)
		{
			points[2] = tip;
			points[3] = new PointF(baseX + -halfWidth * normal.GetComponent(0), baseY + -halfWidth * normal.GetComponent(1));
		}
		else
		{
			points[2] = new PointF(baseX + -halfWidth * normal.GetComponent(0), baseY + -halfWidth * normal.GetComponent(1));
		}
		return points;
	}

	/// <summary>
	/// Reads the flow field, with 0.005 as the dead band. -0.01 gives true, 0.01 gives false, and
	/// 0.003 or -0.003 set nearZero and return whether the value is negative. On an exception it
	/// returns false and leaves nearZero false.
	/// </summary>
	private bool IsReverseFlow(out bool nearZero)
	{
		nearZero = false;
		try
		{
			float flow = AppHelpers.ToFloatOrZero(shape.GetField(ModelConstants.TsFlowName));
			float tolerance = 0.005f;
			if (flow < 0f - tolerance)
			{
				return true;
			}
			if (flow > tolerance)
			{
				return false;
			}
			nearZero = true;
			return flow < 0f;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Reverses the head within the same footprint: the tip moves to the old base center, and both
	/// corners shift by tip minus base center, so the new base is centered on the old tip. The
	/// array is changed in place.
	/// </summary>
	private PointF[] ShiftArrowToMiddle(PointF[] points)
	{
		PointF middle = new PointF((points[1].X + points[2].X) / 2f, (points[1].Y + points[2].Y) / 2f);
		points[1].X = points[1].X + points[0].X - middle.X;
		points[1].Y = points[1].Y + points[0].Y - middle.Y;
		points[2].X = points[2].X + points[0].X - middle.X;
		points[2].Y = points[2].Y + points[0].Y - middle.Y;
		points[0] = middle;
		return points;
	}

	/// <summary>
	/// Pen and brush colors come from the shape's line parameters, set by the caller. Selected
	/// shapes get a second pass in the selection color.
	/// </summary>
	protected virtual void RenderArrow(PointF[] points)
	{
		renderer.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Solid;
		renderer.CanvasPen.Color = outlineColor;
		renderer.CanvasBrush.Color = fillColor;
		switch (mainForm.MapPanel.method_12().HeadStyle)
		{
		// The open style strokes two lines from the base corners to the tip, using the fill color
		// at width 2.
		case MapControl.ArrowStyle.Open:
			renderer.CanvasPen.Color = fillColor;
			renderer.CanvasPen.Width = 2;
			ViewerExtensions.DrawCanvasLineF(renderer, points[1], points[0]);
			ViewerExtensions.DrawCanvasLineF(renderer, points[2], points[0]);
			if (shape.IsSelected)
			{
				renderer.CanvasPen.Color = GetSelectionColor();
				ViewerExtensions.DrawCanvasLineF(renderer, points[1], points[0]);
				ViewerExtensions.DrawCanvasLineF(renderer, points[2], points[0]);
			}
			break;
		case MapControl.ArrowStyle.Filled:
			// A zero or negative outline width suppresses the border, and a clear brush is forced
			// to solid so the polygon is visibly filled.
			if (((TatukGIS.NDK.TGIS_ParamsFeature)shape.Params.Line).OutlineWidth <= 0)
			{
				renderer.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Clear;
			}
			if (renderer.CanvasBrush.Style == TatukGIS.NDK.TGIS_BrushStyle.Clear)
			{
				renderer.CanvasBrush.Style = TatukGIS.NDK.TGIS_BrushStyle.Solid;
			}
			ViewerExtensions.DrawCanvasPolygonF(renderer, points);
			if (shape.IsSelected)
			{
				renderer.CanvasBrush.Color = GetSelectionColor();
				renderer.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Clear;
				ViewerExtensions.DrawCanvasPolygonF(renderer, points);
			}
			break;
		case MapControl.ArrowStyle.Fancy:
		{
			// The fancy style notches the base toward the tip, using the midpoint of the two
			// base corners.
			PointF notchBase = new PointF((points[1].X + points[2].X) / 2f, (points[1].Y + points[2].Y) / 2f);
			PointF[] fancy = new PointF[4]
			{
				points[0],
				points[1],
				new PointF((points[0].X + notchBase.X) / 2f, (points[0].Y + notchBase.Y) / 2f),
				default(PointF)
			};
			// Averaging a second time puts the notch three quarters of the way from the tip to the
			// base center, e.g. tip 106.04 and base 93.96 give 96.98.
			fancy[2] = new PointF((fancy[2].X + notchBase.X) / 2f, (fancy[2].Y + notchBase.Y) / 2f);
			fancy[3] = points[2];
			if (((TatukGIS.NDK.TGIS_ParamsFeature)shape.Params.Line).OutlineWidth <= 0)
			{
				renderer.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Clear;
			}
			ViewerExtensions.DrawCanvasPolygonF(renderer, fancy);
			if (shape.IsSelected)
			{
				renderer.CanvasBrush.Color = GetSelectionColor();
				renderer.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Clear;
				ViewerExtensions.DrawCanvasPolygonF(renderer, fancy);
			}
			break;
		}
		}
	}

	/// <summary>
	/// True only when the SWMM engine is active, a project is loaded, and candidate is a LinkLayer2
	/// reporting object type 5.
	/// </summary>
	internal bool IsTargetObject(object candidate)
	{
		if (!mainForm.IsSwmmEngine() || mainForm.GetProject() == null)
		{
			return false;
		}
		if (candidate is LinkLayer2 layer && layer.GetObjectType() == 5)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Compares the screen chord from the first to the last vertex with three times symbolSize; a
	/// half size of 5 needs at least 15 pixels.
	/// </summary>
	private bool IsLongEnough(TatukGIS.NDK.TGIS_Shape linkShape, float symbolSize)
	{
		Point start = mainForm.tgis_ViewerWnd_0.MapToScreen(linkShape.GetPoint(0, 0));
		Point end = mainForm.tgis_ViewerWnd_0.MapToScreen(linkShape.GetPoint(0, linkShape.GetNumPoints() - 1));
		return !(Math.Sqrt((start.X - end.X) * (start.X - end.X) + (start.Y - end.Y) * (start.Y - end.Y)) < (double)(symbolSize * 3f));
	}

	private TInletUsage GetInletUsage(TatukGIS.NDK.TGIS_Shape linkShape)
	{
		string name = ShapeExtensions.GetName(linkShape);
		return mainForm.GetProject().FindLinkInList(8, name)?.Inlet;
	}

	private float GetInletSymbolHalfSize()
	{
		float scale = DefaultDpi / renderer.PPI;
		if (scale == 0f)
		{
			scale = 1f;
		}
		// Half of the DrawArrowHead size: 150 units gives 5 pixels.
		return (float)GetArrowSize() * scale * (float)renderer.PPI / 1440f / 2f;
	}

	private void GetInletArrowPoints(TatukGIS.NDK.TGIS_Shape linkShape, out Point splitScreenPoint, out TatukGIS.NDK.TGIS_Point symbolPoint, out Point symbolScreenPoint)
	{
		linkShape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
		// The symbol sits three quarters of the way along the link; when the inlet offset is below
		// the outlet offset it sits at one quarter (length 200 gives 150 or 50).
		double distance = linkShape.Length() * 3.0 / 4.0;
		linkShape.Unlock();
		if (IsInletBelowOutlet(linkShape))
		{
			distance /= 3.0;
		}
		symbolPoint = ShapeExtensions.FindSplitPoint(linkShape, distance, out var splitPoint);
		TatukGIS.NDK.TGIS_LayerVector layer = linkShape.Layer;
		// Both points are projected into the viewer's coordinate system before MapToScreen when
		// the layer needs reprojection.
		if (layer != null && VectorLayerExtensions.IsReprojectionNeeded(layer))
		{
			symbolPoint = layer.CS.ToCS(mainForm.tgis_ViewerWnd_0.CS, symbolPoint);
			splitPoint = layer.CS.ToCS(mainForm.tgis_ViewerWnd_0.CS, splitPoint);
		}
		symbolScreenPoint = mainForm.tgis_ViewerWnd_0.MapToScreen(symbolPoint);
		splitScreenPoint = mainForm.tgis_ViewerWnd_0.MapToScreen(splitPoint);
	}

	/// <summary>
	/// Any lookup or offset exception counts as false.
	/// </summary>
	private bool IsInletBelowOutlet(TatukGIS.NDK.TGIS_Shape linkShape)
	{
		try
		{
			string name = AppHelpers.GetShapeFieldString(linkShape, "Name");
			TLink link = mainForm.GetProject().FindLinkInList(8, name);
			if (link != null)
			{
				double inletOffset = link.GetInletOffset(mainForm.GetProject());
				double outletOffset = link.GetOutletOffset(mainForm.GetProject());
				if (inletOffset < outletOffset)
				{
					return true;
				}
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// On failure centroid is (0,0) and false is returned, so callers must check the result.
	/// </summary>
	private bool TryGetNodeCentroid(string nodeName, out TatukGIS.NDK.TGIS_Point centroid)
	{
		TatukGIS.NDK.TGIS_Shape nodeShape = mainForm.gclass27_0.method_61(nodeName);
		if (nodeShape != null)
		{
			centroid = nodeShape.Centroid();
			return true;
		}
		centroid = new TatukGIS.NDK.TGIS_Point(0, 0);
		return false;
	}

	/// <summary>
	/// Draws a square with a cross, centered on the symbol point and turned to the link direction,
	/// and queues a connector to the inlet node unless the shape is selected.
	/// </summary>
	internal void DrawInletArrow(TatukGIS.NDK.TGIS_Shape linkShape, TatukGIS.NDK.TGIS_RendererAbstract canvas)
	{
		try
		{
			TInletUsage inletUsage = GetInletUsage(linkShape);
			if (canvas == null || inletUsage == null || !inletUsage.IsValid())
			{
				return;
			}
			shape = linkShape;
			renderer = canvas;
			float halfSize = GetInletSymbolHalfSize();
			if (!IsLongEnough(linkShape, halfSize))
			{
				return;
			}
			GetInletArrowPoints(linkShape, out var splitScreen, out var symbolPoint, out var symbolScreen);
			canvas.CanvasPen.Width = 1;
			canvas.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Solid;
			outlineColor = ((TatukGIS.NDK.TGIS_ParamsFeature)shape.Params.Line).OutlineColor;
			fillColor = ((TatukGIS.NDK.TGIS_ParamsFeature)shape.Params.Line).Color;
			canvas.CanvasBrush.Color = fillColor;
			canvas.CanvasPen.Color = outlineColor;
			PointF from = splitScreen;
			PointF to = symbolScreen;
			PointF[,] grid = new PointF[3, 3];
			grid[1, 1] = symbolScreen;
			Vector3 direction = new Vector3(to.X - from.X, to.Y - from.Y);
			Vector3 normal = new Vector3(0f - direction.GetComponent(1), direction.GetComponent(0));
			float length = direction.Length();
			// width and depth are offsets per unit of the unnormalized direction. They give
			// halfSize pixels across and halfSize / tan(angle) pixels along, so at 45 degrees and
			// halfSize 5 the result is a 10 by 10 square.
			float width = halfSize / (1f * length);
			float depth = halfSize / (1f * (float)Math.Tan(GetArrowAngle() / 1f) * length);
			arrowBase = new PointF(grid[1, 1].X + (0f - depth) * direction.GetComponent(0), grid[1, 1].Y + (0f - depth) * direction.GetComponent(1));
			PointF middle = new PointF((arrowBase.X + to.X) / 2f, (arrowBase.Y + to.Y) / 2f);
			to = new PointF(to.X + middle.X - arrowBase.X, to.Y + middle.Y - arrowBase.Y);
			// After these steps arrowBase is the center plus depth along the direction, i.e. the
			// forward edge of the square.
			arrowBase = new PointF(symbolScreen.X + to.X - middle.X, symbolScreen.Y + to.Y - middle.Y);
			grid[0, 0] = new PointF(arrowBase.X + width * normal.GetComponent(0), arrowBase.Y + width * normal.GetComponent(1));
			grid[2, 0] = new PointF(arrowBase.X + (0f - width) * normal.GetComponent(0), arrowBase.Y + (0f - width) * normal.GetComponent(1));
			grid[1, 0] = new PointF((grid[0, 0].X + grid[2, 0].X) / 2f, (grid[0, 0].Y + grid[2, 0].Y) / 2f);
			// The far corners are reflections of the near corners through the center, grid[1,1];
			// the remaining grid cells are edge midpoints used for the cross.
			grid[0, 2] = new PointF(grid[1, 1].X * 2f - grid[2, 0].X, grid[1, 1].Y * 2f - grid[2, 0].Y);
			grid[2, 2] = new PointF(grid[1, 1].X * 2f - grid[0, 0].X, grid[1, 1].Y * 2f - grid[0, 0].Y);
			grid[1, 2] = new PointF((grid[0, 2].X + grid[2, 2].X) / 2f, (grid[0, 2].Y + grid[2, 2].Y) / 2f);
			grid[2, 1] = new PointF((grid[2, 0].X + grid[2, 2].X) / 2f, (grid[2, 0].Y + grid[2, 2].Y) / 2f);
			grid[0, 1] = new PointF((grid[0, 2].X + grid[0, 0].X) / 2f, (grid[0, 2].Y + grid[0, 0].Y) / 2f);
			PointF[] outline = new PointF[5]
			{
				grid[0, 0],
				grid[2, 0],
				grid[2, 2],
				grid[0, 2],
				grid[0, 0]
			};
			ViewerExtensions.DrawCanvasPolygonF(canvas, outline);
			ViewerExtensions.DrawCanvasLineF(canvas, grid[1, 0], grid[1, 2]);
			ViewerExtensions.DrawCanvasLineF(canvas, grid[0, 1], grid[2, 1]);
			// The pair is enqueued only when the center and the node differ on screen, which
			// avoids zero-length dashes.
			if (!linkShape.IsSelected && TryGetNodeCentroid(inletUsage.Data[1], out var nodePoint))
			{
				Point center = new Point((int)grid[1, 1].X, (int)grid[1, 1].Y);
				Point nodeScreen = mainForm.tgis_ViewerWnd_0.MapToScreen(nodePoint);
				if (center.X != nodeScreen.X || center.Y != nodeScreen.Y)
				{
					pendingLines.Enqueue(center);
					pendingLines.Enqueue(nodeScreen);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	internal void ClearPending()
	{
		pendingLines.Clear();
	}

	internal void DrawPendingLines(TatukGIS.NDK.TGIS_RendererAbstract canvas)
	{
		canvas.CanvasPen.Width = 2;
		canvas.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Dash;
		canvas.CanvasPen.Color = ConversionExtensions.ToTatukColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Highlight);
		// Takes points two at a time, so an odd leftover point stays queued.
		while (pendingLines.Count > 1)
		{
			Point start = pendingLines.Dequeue();
			Point end = pendingLines.Dequeue();
			canvas.CanvasDrawLine(start.X, start.Y, end.X, end.Y);
		}
	}

	/// <summary>
	/// Returns early for a null canvas, a missing or inactive layer, or an empty selection. The
	/// clear brush leaves the marker circles hollow.
	/// </summary>
	internal void DrawInletArrows(TatukGIS.NDK.TGIS_RendererAbstract canvas)
	{
		DateTime now = DateTime.Now;
		if (canvas == null)
		{
			return;
		}
		TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		if (layer == null || !layer.Active)
		{
			return;
		}
		List<long> ids = AppHelpers.GetSelectedShapeIds(layer);
		if (ids.Count == 0)
		{
			return;
		}
		renderer = canvas;
		canvas.CanvasPen.Width = 2;
		canvas.CanvasPen.Style = TatukGIS.NDK.TGIS_PenStyle.Dash;
		canvas.CanvasPen.Color = ConversionExtensions.ToTatukColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Highlight);
		canvas.CanvasBrush.Style = TatukGIS.NDK.TGIS_BrushStyle.Clear;
		int symbolSize = GetSymbolSize(canvas);
		// Each symbol-to-node segment is clipped to this polygon built from the visible extent;
		// segments that fail clipping are skipped.
		TatukGIS.NDK.TGIS_ShapePolygon surrounding = AppHelpers.CreateSurroundingPolygon(mainForm.tgis_ViewerWnd_0.VisibleExtent, symbolSize, out _);
		for (int i = 0; i < ids.Count; i++)
		{
			TatukGIS.NDK.TGIS_Shape linkShape = layer.GetShape(ids[i]);
			TInletUsage inletUsage = GetInletUsage(linkShape);
			if (inletUsage == null || !inletUsage.IsValid() || !TryGetNodeCentroid(inletUsage.Data[1], out var nodePoint))
			{
				continue;
			}
			GetInletArrowPoints(linkShape, out var splitScreen, out var symbolPoint, out var symbolScreen);
			if (!AppHelpers.ClipSegmentToPolygon(ref symbolPoint, ref nodePoint, surrounding))
			{
				continue;
			}
			Point start = mainForm.tgis_ViewerWnd_0.MapToScreen(symbolPoint);
			Point end = mainForm.tgis_ViewerWnd_0.MapToScreen(nodePoint);
			DrawPointMarker(canvas, start, end, symbolSize);
			// Stops after about one second of drawing; skipped shapes do not reach this check.
			TimeSpan timeSpan = DateTime.Now - now;
			if (timeSpan.TotalSeconds > 1.0)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Returns the larger of 16 and PPI * 16 / 96 in integer math: 96 gives 16, 144 gives 24, and
	/// 72 stays at 16.
	/// </summary>
	internal static int GetSymbolSize(TatukGIS.NDK.TGIS_RendererAbstract canvas)
	{
		int size = 16;
		int scaled = canvas.PPI * 16 / 96;
		if (scaled > 16)
		{
			size = scaled;
		}
		return size;
	}

	/// <summary>
	/// Draws a line that stops radius pixels short of to, then a circle of that radius centered on
	/// to. No line is drawn when the points coincide or are within radius of each other.
	/// </summary>
	internal static void DrawPointMarker(TatukGIS.NDK.TGIS_RendererAbstract canvas, Point from, Point to, int radius)
	{
		if (from.X != to.X || from.Y != to.Y)
		{
			int dx = to.X - from.X;
			int dy = to.Y - from.Y;
			int distance = (int)Math.Sqrt(dx * dx + dy * dy);
			if (distance > radius)
			{
				// Integer math: from (0,0) to (30,40) with radius 16 gives distance 50 and end
				// point (21,28).
				int endX = to.X - radius * dx / distance;
				int endY = to.Y - radius * dy / distance;
				canvas.CanvasDrawLine(from.X, from.Y, endX, endY);
			}
		}
		int diameter = radius * 2;
		canvas.CanvasDrawEllipse(to.X - radius, to.Y - radius, diameter, diameter);
	}
}
