/*
 * Designs a stepped grading inside a selected polygon and measures it. Each entry in points is one
 * step: X is the horizontal inset width and Y is the rise per unit of width, so a step rises X*Y.
 * Cumulative insets come from inward buffers of the polygon. Those buffers drive the red contour
 * drawing, the filled band between lowerOffset and upperOffset, the cyan target contour and the
 * trapezoid volume estimate in GetVolumeText. ApplyGrading writes the design into a FloatGrid: it
 * sets the core at baseLevel, raises each ring outward, then spreads slopes from the outline to
 * meet the existing surface. It also sets crestLevel, which GetVolumeReport and GetFillVolumeText
 * read, so it must run before them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using TatukGIS.NDK;

internal class PolygonVolumeTool : IGraphicsPainter
{
	public event EventHandler Changed;

	protected virtual void OnChanged(EventArgs e)
	{
		if (this.Changed != null)
		{
			this.Changed(this, e);
		}
	}

	internal PolygonVolumeTool()
	{
		this.points = new List<TGIS_Point>();
		this.formMain = AppContext.MainForm;
	}

	internal double GetBufferArea(double offset)
	{
		// The polygon is shrunk by offset. A null buffer gives zero. Areas above 1000 are rounded
		// to whole units, smaller ones to two decimals: 1234.56 becomes 1235 and 12.345 becomes
		// 12.35.
		TGIS_Shape buffer = AppHelpers.SharedTopology().MakeBuffer(this.polygon, -offset);
		if (buffer == null)
		{
			return 0.0;
		}
		double area = buffer.Area();
		if (area > 1000.0)
		{
			return Math.Round(area);
		}
		return Math.Round(area, 2);
	}

	internal void RefreshViewer()
	{
		this.formMain.MapViewer.Refresh();
	}

	internal bool TryPickPolygon()
	{
		// A fixed tool keeps its current polygon regardless of the map selection.
		if (this.isFixed)
		{
			return true;
		}
		TGIS_LayerVector layer;
		List<long> selection;
		// Only a selection of exactly one shape that comes back as a polygon is accepted. Anything
		// else clears the current polygon and its snapshot, and Changed is raised only when there
		// was a polygon to clear.
		if (FormClipDEM.TryGetSelection(out layer, out selection) && selection.Count == 1)
		{
			TGIS_ShapePolygon shape = layer.GetShape(selection[0]).MakeEditable() as TGIS_ShapePolygon;
			if (shape != null)
			{
				this.polygon = shape;
				this.OnChanged(new EventArgs());
				return true;
			}
		}
		if (this.polygon != null)
		{
			this.polygon = null;
			this.ResetSnapshot();
			this.OnChanged(new EventArgs());
		}
		return false;
	}

	internal bool IsPolygonUnchanged()
	{
		// Compares the point count and area against the values stored by TakeSnapshot during
		// GetVolumeReport. Area uses exact floating equality, and a reset snapshot of 0 and 0.0
		// matches no real polygon.
		return this.polygon != null && (this.polygon.GetNumPoints() == this.snapshotPointCount && this.polygon.Area() == this.snapshotArea);
	}

	internal void ResetSnapshot()
	{
		this.snapshotPointCount = 0;
		this.snapshotArea = 0.0;
	}

	private void TakeSnapshot()
	{
		if (this.polygon != null)
		{
			this.snapshotPointCount = this.polygon.GetNumPoints();
			this.snapshotArea = this.polygon.Area();
		}
	}

	internal string GetVolumeText()
	{
		if (this.polygon != null)
		{
			int stepIndex;
			double targetOffset;
			double targetRise;
			// Volume is counted only from the target level inward. Without a target level nothing
			// is reported.
			if (!this.FindTargetLevel(out stepIndex, out targetOffset, out targetRise))
			{
				return FormMain.NotAvailableText;
			}
			double volume = 0.0;
			double offset = 0.0;
			double previousArea = this.polygon.Area();
			for (int i = 0; i < this.points.Count; i++)
			{
				// The loop sums each step with the average-end-area rule, (outer area + inner
				// area) / 2 * rise. The walk stops at the first inset that produces no buffer.
				double rise = this.points[i].X * this.points[i].Y;
				offset += this.points[i].X;
				TGIS_Shape buffer = AppHelpers.SharedTopology().MakeBuffer(this.polygon, -offset);
				if (buffer == null)
				{
					break;
				}
				double area = buffer.Area();
				if (i >= stepIndex)
				{
					volume += (area + previousArea) / 2.0 * rise;
					// The step containing the target is first added in full. The slice from its
					// outer edge up to the target level is then subtracted, using the
					// target-offset buffer area. For example, a rise of 1 with targetRise 0.4
					// keeps about the upper 0.6 of that step.
					if (i == stepIndex)
					{
						buffer = AppHelpers.SharedTopology().MakeBuffer(this.polygon, -targetOffset);
						if (buffer != null)
						{
							volume -= (previousArea + buffer.Area()) / 2.0 * targetRise;
						}
					}
				}
				previousArea = area;
			}
			// Volumes above 1000 are shown with no decimals, smaller ones with one decimal.
			if (volume > 1000.0)
			{
				return volume.ToString("N0");
			}
			return volume.ToString("N1");
		}
		else
		{
			return FormMain.NotAvailableText;
		}
	}

	public void Paint(Graphics graphics)
	{
		// Nothing is drawn until there is a polygon and at least one step.
		if (this.polygon == null || this.points.Count == 0)
		{
			return;
		}
		this.FillBand(graphics);
		// The pen is created for this paint and disposed at the end. DrawShape reads the pen
		// field, so it must only be called from within Paint.
		this.pen = new Pen(Color.Red);
		this.pen.DashStyle = DashStyle.Dash;
		this.pen.Width = 1f;
		double offset = 0.0;
		for (int i = 0; i < this.points.Count; i++)
		{
			offset += this.points[i].X;
			TGIS_Shape buffer = AppHelpers.SharedTopology().MakeBuffer(this.polygon, -offset);
			if (buffer == null)
			{
				break;
			}
			this.DrawShape(graphics, buffer);
		}
		this.pen.Color = Color.Cyan;
		int stepIndex;
		double targetRise;
		// The offset variable is reused here as the target offset returned by FindTargetLevel.
		if (this.FindTargetLevel(out stepIndex, out offset, out targetRise))
		{
			TGIS_Shape targetShape = AppHelpers.SharedTopology().MakeBuffer(this.polygon, -offset);
			if (targetShape != null)
			{
				this.DrawShape(graphics, targetShape);
			}
		}
		this.pen.Dispose();
	}

	private void FillBand(Graphics graphics)
	{
		// The band is drawn only when lowerOffset is smaller than upperOffset. It is the inset at
		// lowerOffset minus the inset at upperOffset. If the inner inset is null, the whole outer
		// inset is filled.
		if (this.lowerOffset >= this.upperOffset)
		{
			return;
		}
		TGIS_Shape band = AppHelpers.SharedTopology().MakeBuffer(this.polygon, -this.lowerOffset);
		if (band == null)
		{
			return;
		}
		TGIS_Shape inner = AppHelpers.SharedTopology().MakeBuffer(this.polygon, -this.upperOffset);
		if (inner != null)
		{
			band = band.Difference(inner, true);
		}
		if (band == null)
		{
			return;
		}
		GraphicsPath graphicsPath = new GraphicsPath();
		List<Point> screenPoints = new List<Point>();
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(band);
		for (int i = 0; i < parts.Length; i++)
		{
			screenPoints.Clear();
			for (int j = 0; j < parts[i].Count; j++)
			{
				screenPoints.Add(this.formMain.MapViewer.MapToScreen(parts[i][j]));
			}
			graphicsPath.AddPolygon(screenPoints.ToArray());
		}
		SolidBrush brush = new SolidBrush(Color.FromArgb(250, 117, 117));
		graphics.FillPath(brush, graphicsPath);
		brush.Dispose();
		graphicsPath.Dispose();
	}

	/// <summary>
	/// Walks the steps while accumulating rise and inset, and stops at the first step whose rise
	/// range contains targetVolume. Within that step the inset is interpolated linearly. Example:
	/// steps (2, 0.5) and (4, 0.25) both rise 1. A target of 1.5 misses step 0, so the offset
	/// becomes 2. Step 1 spans 1 to 2, so stepIndex is 1, targetRise is 0.5 and targetOffset is 2 +
	/// 0.5*4/1 = 4. A target above the total rise returns false.
	/// </summary>
	private bool FindTargetLevel(out int stepIndex, out double targetOffset, out double targetRise)
	{
		targetRise = 0.0;
		targetOffset = 0.0;
		double lowerRise = 0.0;
		double upperRise = 0.0;
		for (stepIndex = 0; stepIndex < this.points.Count; stepIndex++)
		{
			upperRise += this.points[stepIndex].X * this.points[stepIndex].Y;
			if (lowerRise <= this.targetVolume && this.targetVolume <= upperRise)
			{
				targetRise = this.targetVolume - lowerRise;
				targetOffset += (this.targetVolume - lowerRise) * this.points[stepIndex].X / (upperRise - lowerRise);
				return true;
			}
			targetOffset += this.points[stepIndex].X;
			lowerRise = upperRise;
		}
		return false;
	}

	private void DrawShape(Graphics graphics, TGIS_Shape shape)
	{
		List<Point> screenPoints = new List<Point>();
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
		for (int i = 0; i < parts.Length; i++)
		{
			screenPoints.Clear();
			for (int j = 0; j < parts[i].Count; j++)
			{
				screenPoints.Add(this.formMain.MapViewer.MapToScreen(parts[i][j]));
			}
			graphics.DrawPolygon(this.pen, screenPoints.ToArray());
		}
	}

	internal void ApplyGrading(FloatGrid grid)
	{
		this.grid = grid;
		this.visited = new FloatGrid(grid, 0.0f);
		// Edge cells and their current values are captured before any cell is overwritten.
		// BlendEdges later needs the surface as it was along the outline.
		List<SamplePoint> edgeCells = grid.FindCellsInArc(this.polygon.AsArc(), true);
		Dictionary<string, float> edgeValues = this.CaptureEdgeValues(edgeCells);
		double offset = this.FillCore();
		double level = (double)this.baseLevel;
		string format = Localizer2.GetLocalizedString("10125");
		ProgressCounter progress = new ProgressCounter(string.Format(format, Localizer2.GetLocalizedString("10294")), this.points.Count, true);
		// Steps are graded from the innermost outward. Subtracting X gives the outer inset of step
		// i, and level then grows by that step's rise. crestLevel ends as baseLevel plus the total
		// rise.
		for (int i = this.points.Count - 1; i >= 0; i--)
		{
			offset -= this.points[i].X;
			TGIS_Shape ring = AppHelpers.SharedTopology().MakeBuffer(this.polygon, -offset);
			if (ring != null)
			{
				this.GradeRing(ring, level, this.points[i]);
			}
			level += this.points[i].X * this.points[i].Y;
			progress.Increment(1);
		}
		this.formMain.SetCaption(string.Format(format, Localizer2.GetLocalizedString("10345")));
		this.crestLevel = level;
		this.BlendEdges(edgeCells, edgeValues);
		progress.Finish();
	}

	private double FillCore()
	{
		double offset = 0.0;
		for (int i = 0; i < this.points.Count; i++)
		{
			offset += this.points[i].X;
		}
		TGIS_Shape core = AppHelpers.SharedTopology().MakeBuffer(this.polygon, -offset);
		if (core != null)
		{
			// Every cell of the innermost inset is flattened to baseLevel and marked visited, so
			// the ring passes leave it alone.
			List<SamplePoint> cells = this.grid.FindCellsInPolygon(core as TGIS_ShapePolygon, true);
			foreach (SamplePoint cell in cells)
			{
				this.visited.SetValue(cell.index.X, cell.index.Y, 1f);
				this.grid.SetValue(cell.index.X, cell.index.Y, this.baseLevel);
			}
		}
		return offset;
	}

	private void GradeRing(TGIS_Shape ring, double level, TGIS_Point step)
	{
		double slope = step.Y;
		TGIS_ShapeArc outline = ring.AsArc();
		List<SamplePoint> cells = this.grid.FindCellsInPolygon(ring as TGIS_ShapePolygon, true);
		foreach (SamplePoint cell in cells)
		{
			// Each cell is written at most once across all rings, because visited is set as soon
			// as the cell is graded.
			if (this.visited.GetValue(cell.index.X, cell.index.Y) <= 0f)
			{
				TGIS_Point center = this.visited.CellToPoint(cell.index.X, cell.index.Y);
				// The distance to the ring's outline sets the height: cells on the outline get
				// level + X*slope, and cells X or more inside get level. Example: level 5, X 2,
				// slope 0.5 and a distance of 1 give 5.5.
				double value = outline.Distance(center, 0.0);
				if (value <= step.X)
				{
					value = level + (step.X - value) * slope;
				}
				else
				{
					value = level;
				}
				this.grid.SetValue(cell.index.X, cell.index.Y, (float)value);
				this.visited.SetValue(cell.index.X, cell.index.Y, 1f);
			}
		}
	}

	private Dictionary<string, float> CaptureEdgeValues(List<SamplePoint> cells)
	{
		Dictionary<string, float> dictionary = new Dictionary<string, float>();
		foreach (SamplePoint cell in cells)
		{
			string key = this.CellKey(cell);
			float value = this.grid.GetValue(cell.index.X, cell.index.Y);
			// Dictionary.Add throws if the same cell appears twice in the list.
			dictionary.Add(key, value);
		}
		return dictionary;
	}

	private string CellKey(SamplePoint cell)
	{
		return string.Format("{0},{1}", cell.index.X, cell.index.Y);
	}

	private void BlendEdges(List<SamplePoint> edgeCells, Dictionary<string, float> edgeValues)
	{
		Stack<SamplePoint> stack = new Stack<SamplePoint>();
		TGIS_ShapeArc outline = this.polygon.AsArc();
		// Edge cells are forced to the crest and seed a depth-first fill. Cells that are already
		// visited only pass the fill on to their unvisited neighbours.
		float crest = (float)this.crestLevel;
		foreach (SamplePoint edgeCell in edgeCells)
		{
			this.grid.SetValue(edgeCell.index.X, edgeCell.index.Y, crest);
			this.visited.SetValue(edgeCell.index.X, edgeCell.index.Y, 1f);
			stack.Push(edgeCell);
		}
		while (stack.Count > 0)
		{
			SamplePoint cell = stack.Pop();
			float visitedFlag = this.visited.GetValue(cell.index.X, cell.index.Y);
			if (visitedFlag > 0f)
			{
				this.PushNeighbors(stack, cell);
			}
			else
			{
				float current = this.grid.GetValue(cell.index.X, cell.index.Y);
				TGIS_Point center = this.visited.CellToPoint(cell.index.X, cell.index.Y);
				TGIS_Point nearest = ShapeExtensions.GetClosestPointOnArc(outline, center);
				Point pixel = this.visited.ToPixel(nearest);
				string key = string.Format("{0},{1}", pixel.X, pixel.Y);
				// A cell is graded only if the nearest outline point falls on a captured edge
				// cell. That edge cell's original value picks the direction. At or below the
				// crest, the slope falls outward and is written only where it is higher than the
				// surface (fill). Above the crest, it rises and is written only where it is lower
				// (cut). Example: crest 10, slopeFactor 0.5 and a distance of 4 give a fill level
				// of 8. The fill spreads only from cells it wrote, so it stops where the slope
				// meets the surface.
				if (edgeValues.ContainsKey(key))
				{
					double level = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(center, nearest);
					float edgeValue = 0f;
					edgeValues.TryGetValue(key, out edgeValue);
					if (edgeValue <= crest)
					{
						level = crest - level * this.slopeFactor;
						if (level > (double)current)
						{
							this.grid.SetValue(cell.index.X, cell.index.Y, (float)level);
							this.visited.SetValue(cell.index.X, cell.index.Y, 1f);
							this.PushNeighbors(stack, cell);
						}
					}
					else
					{
						level = (double)crest + level * this.slopeFactor;
						if (level < (double)current)
						{
							this.grid.SetValue(cell.index.X, cell.index.Y, (float)level);
							this.visited.SetValue(cell.index.X, cell.index.Y, 1f);
							this.PushNeighbors(stack, cell);
						}
					}
				}
			}
		}
	}

	private void PushNeighbors(Stack<SamplePoint> stack, SamplePoint cell)
	{
		for (int i = 1; i <= 8; i++)
		{
			// Pushes the cells found at entries 1 through 8 of RasterStrip's offset tables when
			// they are inside the grid, hold data and are not yet visited.
			int column = cell.index.X + RasterStrip.DeltaX[i];
			int row = cell.index.Y + RasterStrip.DeltaY[i];
			if (this.grid.IsInside(column, row) && !this.grid.IsNoData(column, row) && this.visited.GetValue(column, row) <= 0f)
			{
				SamplePoint item = new SamplePoint(column, row);
				stack.Push(item);
			}
		}
	}

	internal void GetVolumeReport(FloatGrid original, out string cut, out string fill, out string net, out string remaining)
	{
		// The snapshot lets IsPolygonUnchanged later tell whether the polygon was edited since
		// this report.
		this.TakeSnapshot();
		double cutVolume = 0.0;
		double fillVolume = 0.0;
		remaining = this.GetFillVolumeText();
		for (int i = 0; i < grid.Rows(); i++)
		{
			for (int j = 0; j < grid.Columns(); j++)
			{
				if (!grid.IsNoData(j, i))
				{
					float graded = grid.GetValue(j, i);
					float before = original.GetValue(j, i);
					if (graded > before)
					{
						// Fill and cut are summed per cell as height differences, then multiplied
						// by the cell area. Example: a 2 by 2 cell raised from 3 to 5 adds 2*4 = 8
						// to fill. Net is cut minus fill, so it is positive when more material is
						// removed.
						fillVolume += (double)(graded - before);
					}
					else if (before > graded)
					{
						cutVolume += (double)(before - graded);
					}
				}
			}
		}
		double cellArea = (double)(grid.CellWidth() * grid.CellHeight());
		fillVolume *= cellArea;
		cutVolume *= cellArea;
		fill = this.FormatVolume(fillVolume);
		cut = this.FormatVolume(cutVolume);
		net = this.FormatVolume(cutVolume - fillVolume);
	}

	private string FormatVolume(double volume)
	{
		if (volume > 1000.0)
		{
			return volume.ToString("N0");
		}
		return volume.ToString("N1");
	}

	private string GetFillVolumeText()
	{
		// targetVolume is used as a depth below the crest. Example: crest 10 and target 3 give
		// level 7, and a cell at 5 adds 2 times the cell area.
		double level = this.crestLevel - this.targetVolume;
		double depthSum = 0.0;
		foreach (SamplePoint cell in this.grid.FindCellsInPolygon(this.polygon, true))
		{
			if (!this.grid.IsNoData(cell.index.X, cell.index.Y))
			{
				float value = this.grid.GetValue(cell.index.X, cell.index.Y);
				if (value < level)
				{
					depthSum += level - (double)value;
				}
			}
		}
		return this.FormatVolume(depthSum * this.grid.CellWidth() * this.grid.CellHeight());
	}

	internal TGIS_ShapePolygon polygon;

	/// <summary>
	/// Each entry is one step, with X as the inset width and Y as the rise per unit width.
	/// </summary>
	internal List<TGIS_Point> points;

	internal float baseLevel;

	internal double slopeFactor;

	internal double targetVolume;

	/// <summary>
	/// Set by ApplyGrading to baseLevel plus all step rises.
	/// </summary>
	private double crestLevel;

	private FloatGrid grid;

	/// <summary>
	/// Same layout as grid; a value above zero marks a cell that has already been written.
	/// </summary>
	private FloatGrid visited;

	private FormMain formMain;

	private Pen pen;

	internal bool isFixed;

	private int snapshotPointCount;

	private double snapshotArea;

	/// <summary>
	/// Inner inset of the highlighted band; FillBand draws only when this is larger than
	/// lowerOffset.
	/// </summary>
	internal double upperOffset;

	internal double lowerOffset;
}
