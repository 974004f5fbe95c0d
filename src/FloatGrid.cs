/*
 * Holds a raster as a jagged float array of rows, with row 0 at the top edge (YMax), and takes
 * cell size, extent and coordinate conversion from the inherited RasterGeometry. Cell storage
 * comes from Configure, which fills every cell with the NoData marker, or from LoadFromLayer,
 * which reads a pixel layer line by line; the constructor that takes another grid allocates no
 * cells. Most queries go through the bounds-checked GetValue and IsNoData, and both treat any
 * index outside the grid as missing data. On top of these sit polygon and arc cell selection,
 * point interpolation, sub-grid extraction, region building, and export to text or binary grid
 * files with a projection file.
 */
using TatukGIS.NDK;
using System;
using System.Collections.Generic;
using System.Drawing;

internal class FloatGrid : RasterGeometry
{
	/// <summary>
	/// Absolute tolerance IsNoData uses to match a cell against the NoData marker. Several other
	/// methods compare against the marker exactly instead.
	/// </summary>
	private const float NoDataTolerance = 1E-05f;
	/// <summary>
	/// Indexed as cells[row][column], with row 0 at YMax. It stays null until Configure or
	/// LoadFromLayer runs.
	/// </summary>
	private float[][] cells;

	/// <summary>
	/// Leaves cells unallocated, so Configure must run before any cell access, as ExtractSubGrid
	/// does.
	/// </summary>
	internal FloatGrid()
	{
	}

	/// <summary>
	/// Copies only the geometry with a new NoData marker; cells stays null here.
	/// </summary>
	public FloatGrid(FloatGrid source, float noData) : base((RasterGeometry)source, noData)
	{
	}

	internal FloatGrid(TGIS_LayerPixel layer)
		: base(layer)
	{
		// Cells are read only for grid layers; for any other layer cells stays null.
		if (TransectManager2.IsGridLayer(layer))
		{
			LoadFromLayer(layer, layer.NoDataValue);
		}
	}

	/// <summary>
	/// Swaps the grid's own NoData marker for the layer's marker in place, then writes the whole
	/// array over the layer's full extent.
	/// </summary>
	internal void ReplaceNoDataAndWrite(TGIS_LayerPixel layer)
	{
		float noDataValue = layer.NoDataValue;
		// The swap is skipped when both markers are equal. Matching is exact, so cells within
		// NoDataTolerance of the marker but not equal to it are written unchanged.
		if (noDataValue != NoData)
		{
			for (int i = 0; i < cells.Length; i++)
			{
				for (int j = 0; j < cells[i].Length; j++)
				{
					if (cells[i][j] == NoData)
					{
						cells[i][j] = noDataValue;
					}
				}
			}
		}
		layer.PutGrid(layer.Extent, cells);
	}

	internal void LoadFromLayer(TGIS_LayerPixel layer, float noData)
	{
		NoData = noData;
		// Every row is pre-filled with NoData, so a null layer gives an all-NoData grid of the
		// configured size.
		cells = new float[RowCount][];
		FormMain formMain = AppContext.MainForm;
		formMain?.SetProgressBar(Localizer2.GetLocalizedString("9047"), RowCount);
		// The progress bar moves only after more than step rows. With fewer than 100 rows step is
		// 0, so it moves on every row.
		int step = RowCount / 100;
		int counter = 0;
		for (int i = 0; i < RowCount; i++)
		{
			cells[i] = AppHelpers.RepeatArray(NoData, ColumnCount);
			if (layer != null)
			{
				// ReadGridLine fills the pre-filled row in place through the ref argument.
				layer.ReadGridLine(ref cells[i], i, 0, ColumnCount);
			}
			counter++;
			if (counter > step)
			{
				formMain?.SetRange(i, 1);
				counter = 0;
			}
		}
		formMain?.CloseBar();
	}

	/// <summary>
	/// Copies source rows startRow up to but not including endRow into consecutive rows from
	/// targetRow. For example, targetRow 5, startRow 10 and endRow 13 copy rows 10, 11 and 12 into
	/// rows 5, 6 and 7. The row length comes from the source, and both grids must already hold
	/// those rows.
	/// </summary>
	internal void CopyRowsFrom(int targetRow, FloatGrid source, int startRow, int endRow)
	{
		int row = targetRow;
		int columns = source.Columns();
		for (int i = startRow; i < endRow; i++)
		{
			Array.Copy(source.cells[i], cells[row], columns);
			row++;
		}
	}

	/// <summary>
	/// Changes only the marker; cells holding the old marker are not rewritten.
	/// </summary>
	internal void SetNoDataValue(int value)
	{
		NoData = value;
	}

	/// <summary>
	/// Counts cells whose values differ exactly, skipping cells that are NoData in both grids. Both
	/// grids are indexed by the same column and row, so they should share geometry (see
	/// IsSameGeometry). Each difference is logged as a tab-separated row, column, value and other
	/// value.
	/// </summary>
	internal int CountDifferences(FloatGrid other)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		float value;
		float otherValue;
		int differences = 0;
		for (int i = 0; i < RowCount; i++)
		{
			for (int j = 0; j < ColumnCount; j++)
			{
				if (!IsNoData(j, i) || !other.IsNoData(j, i))
				{
					value = GetValue(j, i);
					otherValue = other.GetValue(j, i);
					if (value != otherValue)
					{
						differences++;
						stringBuilder.AppendLine(string.Format("{0} \t{1} \t{2} \t{3}", i, j, value, otherValue));
					}
				}
			}
		}
		if (stringBuilder.Length > 0)
		{
			string report = "Row \tCollum \tValue1 \tValue2(obs)\r\n" + stringBuilder.ToString();
			AppContext.MainForm.WriteLogMessage(report, AppConstants.ApplicationTitle);
		}
		return differences;
	}

	/// <summary>
	/// Drops every row and then the array itself, so cell access fails until Configure or
	/// LoadFromLayer runs again.
	/// </summary>
	internal void Release()
	{
		for (int i = 0; i < RowCount; i++)
		{
			cells[i] = null;
		}
		cells = null;
	}

	internal void ClearPolygon(TGIS_Shape shape)
	{
		// Collects the cells inside the polygon, passing true as FindCellsInPolygon does for
		// skipNoData, and sets each one to NoData.
		List<SamplePoint> list = InverseDistanceSampler.CollectPointsInside(shape.AsPolygon(), this, true);
		for (int i = 0; i < list.Count; i++)
		{
			ClearCell(list[i].index.X, list[i].index.Y);
		}
	}

	internal void FillPolygonFrom(FloatGrid source, TGIS_Shape shape)
	{
		// Cells are found in the source grid and their column and row are reused unchanged in this
		// grid. The two grids therefore line up only when they share geometry.
		List<SamplePoint> list = InverseDistanceSampler.CollectPointsInside(shape.AsPolygon(), source, true);
		for (int i = 0; i < list.Count; i++)
		{
			SetValue(list[i].index.X, list[i].index.Y, source.GetValue(list[i].index.X, list[i].index.Y));
		}
	}

	internal List<SamplePoint> FindCellsInPolygon(TGIS_ShapePolygon polygon, bool skipNoData = true)
	{
		return InverseDistanceSampler.CollectPointsInside(polygon, this, skipNoData);
	}

	internal List<SamplePoint> FindCellsInArc(TGIS_ShapeArc arc, bool skipNoData = true)
	{
		List<SamplePoint> result = new List<SamplePoint>();
		if (arc != null)
		{
			// The arc's extent is grown by one cell width and height, and the range of cells to
			// test comes from GetCellRectangle.
			TGIS_Extent extent = ViewerExtensions.InflateExtent(arc.Extent, CellWidthValue, CellHeightValue);
			Rectangle rectangle = GetCellRectangle(extent);
			// Both loops include Right and Bottom, because GetCellRectangle sets its width and
			// height so that these are the last column and row.
			for (int i = rectangle.X; i <= rectangle.Right; i++)
			{
				for (int j = rectangle.Y; j <= rectangle.Bottom; j++)
				{
					// IsNoData reports indices outside the grid as NoData, so with skipNoData
					// those candidates are dropped as well.
					if (!skipNoData || !IsNoData(i, j))
					{
						extent = CellExtent(i, j);
						if (ArcIntersectsExtent(extent, arc))
						{
							AddCell(i, j, result);
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Tests the arc against the cell's boundary drawn as a closed polyline. Two or more crossings
	/// mean the arc passes through the cell. A single crossing counts only if some end of an arc
	/// part lies inside the extent, meaning the arc ends within the cell. A null or empty crossing
	/// list gives false, so an arc lying wholly inside a cell without touching its boundary is not
	/// reported.
	/// </summary>
	internal static bool ArcIntersectsExtent(TGIS_Extent extent, TGIS_ShapeArc arc)
	{
		TGIS_PointList crossings = ExtentToArc(extent).GetCrossings(arc);
		if (crossings == null)
		{
			return false;
		}
		if (crossings.Count == 1)
		{
			List<TGIS_Point> list = GetArcEndPoints(arc);
			if (AnyPointInsideExtent(extent, list))
			{
				return true;
			}
		}
		else if (crossings.Count >= 2)
		{
			return true;
		}
		return false;
	}

    /// <summary>
    /// Get all the beginning and ending points of the arc
    /// </summary>
	private static List<TGIS_Point> GetArcEndPoints(TGIS_ShapeArc arc)
	{
		List<TGIS_Point> list = new List<TGIS_Point>();
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(arc);
		for (int i = 0; i < parts.Length; i++)
		{
			// Empty or null parts are skipped; each remaining part adds both its first and last
			// point.
			if (parts[i] != null && parts[i].Count != 0)
			{
				list.Add(parts[i][0]);
				list.Add(parts[i][parts[i].Count - 1]);
			}
		}
		return list;
	}

	internal static TGIS_ShapeArc ExtentToArc(TGIS_Extent extent)
	{
		// Runs lower-left, upper-left, upper-right, lower-right, then repeats the first point to
		// close the ring.
		TGIS_Point[] polyline = new TGIS_Point[5];
		polyline[0] = polyline[4] = new TGIS_Point(extent.XMin, extent.YMin);
		polyline[1] = new TGIS_Point(extent.XMin, extent.YMax);
		polyline[2] = new TGIS_Point(extent.XMax, extent.YMax);
		polyline[3] = new TGIS_Point(extent.XMax, extent.YMin);
		TGIS_ShapeArc arc = new TGIS_ShapeArc();
		AppHelpers.SetShapePoints(arc, polyline);
		return arc;
	}

	/// <summary>
	/// The cell's extent is its centre plus or minus half a cell on each axis. For example, a
	/// centre at (105, 205) with 10 by 10 cells gives (100, 200) to (110, 210).
	/// </summary>
	private TGIS_Extent CellExtent(int column, int row)
	{
		TGIS_Point centre = CellToPoint(column, row);
		return new TGIS_Extent(centre.X - CellWidthValue / 2.0, centre.Y - CellHeightValue / 2.0, centre.X + CellWidthValue / 2.0, centre.Y + CellHeightValue / 2.0);
	}

    /// <summary>
    /// Returns true if any of the points in the passed list is inside the passed extents
    /// </summary>
	private static bool AnyPointInsideExtent(TGIS_Extent extent, List<TGIS_Point> points)
	{
		using (List<TGIS_Point>.Enumerator enumerator = points.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (TGIS_Utils.GisIsPointInsideExtent(enumerator.Current, extent))
				{
					return true;
				}
			}
		}
		return false;
	}

	private void AddCell(int column, int row, List<SamplePoint> list)
	{
		TGIS_Point centre = CellToPoint(column, row);
		SamplePoint item = new SamplePoint(column, row, centre);
		item.value = GetValue(column, row);
		list.Add(item);
	}

	/// <summary>
	/// Left and top round down, right and bottom round up, so the rectangle covers every cell the
	/// extent touches. For example, with XMin 0, 10-unit cells and x from 12 to 27, left is 1 and
	/// right is ceil(2.7) = 3. Rows are counted down from YMax, so top comes from extent.YMax.
	/// </summary>
	internal Rectangle GetCellRectangle(TGIS_Extent extent)
	{
		int left = ColumnIndexOf(extent.XMin, true);
		int right = ColumnIndexOf(extent.XMax, false);
		int top = RowIndexOf(extent.YMax, true);
		int bottom = RowIndexOf(extent.YMin, false);
		return new Rectangle(left, top, right - left, bottom - top);
	}

	/// <summary>
	/// The base call must come first, because RowCount, ColumnCount and NoData are read right after
	/// it to allocate rows filled with the marker.
	/// </summary>
	internal override void Configure(int columns, int rows, double cellWidth, double cellHeight, float noData)
	{
		base.Configure(columns, rows, cellWidth, cellHeight, noData);
		cells = new float[RowCount][];
		for (int i = 0; i < RowCount; i++)
		{
			cells[i] = AppHelpers.RepeatArray(NoData, ColumnCount);
		}
	}

	internal bool IsNoData(int column, int row)
	{
		// Returns true for any index outside the grid, so callers can probe neighbours without a
		// separate bounds check.
		return column < 0 || column >= ColumnCount || row < 0 || row >= RowCount || Math.Abs(cells[row][column] - NoData) < NoDataTolerance;
	}

    /// <summary>
    /// Asks is the grid index valid
    /// </summary>
	internal bool IsInside(int column, int row)
	{
		if (column >= 0 && column < ColumnCount && row >= 0 && row < RowCount)
		{
			return true;
		}
		return false;
	}

    /// <summary>
    /// index the value of the grid
    /// </summary>
	internal float GetValue(int column, int row)
	{
        // Is the x & y within the grid dimensions
		if (column >= 0 && column < ColumnCount && row >= 0 && row < RowCount)
		{
			return cells[row][column];
		}
		// An index outside the grid reads as NoData rather than throwing.
		return NoData;
	}

	/// <summary>
	/// Performs the same bounds test as IsInside.
	/// </summary>
	internal bool IsInBounds(int column, int row)
	{
		if (column >= 0 && column < ColumnCount && row >= 0 && row < RowCount)
		{
			return true;
		}
		return false;
	}

	internal void SetValue(int column, int row, float value)
	{
		if (column >= 0 && column < ColumnCount && row >= 0 && row < RowCount)
		{
			cells[row][column] = value;
		}
	}

	internal FloatGrid ExtractSubGrid(TGIS_Extent extent)
	{
		TGIS_Extent subExtent = default(TGIS_Extent);
		// The requested extent is first clipped to the grid's extent. If the clipped result still
		// isn't contained in the grid's extent, the grid itself is returned, not a copy.
		extent = TGIS_Utils.GisCommonExtent(Extent(), extent);
		if (!TGIS_Utils.GisContainExtent(Extent(), extent))
		{
			return this;
		}
		Point topLeft = CoordinateToPixel(extent.XMin, extent.YMax);
		TGIS_Point topLeftCentre = CellToPoint(topLeft.X, topLeft.Y);
		// A cell is kept only if its centre lies inside the extent. When the corner cell's centre
		// sits left of XMin or above YMax, the start moves one cell inward.
		if (topLeftCentre.X < extent.XMin)
		{
			topLeft.X++;
		}
		if (topLeftCentre.Y > extent.YMax)
		{
			topLeft.Y++;
		}
		Point bottomRight = CoordinateToPixel(extent.XMax, extent.YMin);
		TGIS_Point bottomRightCentre = CellToPoint(bottomRight.X, bottomRight.Y);
		// The same test at the opposite corner: a centre right of XMax or below YMin moves the end
		// one cell back.
		if (bottomRightCentre.X > extent.XMax)
		{
			bottomRight.X--;
		}
		if (bottomRightCentre.Y < extent.YMin)
		{
			bottomRight.Y--;
		}
		// The sub-grid's extent is snapped to whole cell edges measured from this grid's top-left
		// corner, so it can be wider than the requested extent.
		subExtent.XMin = Extent().XMin + topLeft.X * CellWidthValue;
		subExtent.YMax = Extent().YMax - topLeft.Y * CellHeightValue;
        // width of the grid
		int columns = bottomRight.X - topLeft.X + 1;
		subExtent.XMax = subExtent.XMin + columns * CellWidthValue;
        // height of the grid
		int rows = bottomRight.Y - topLeft.Y + 1;
		subExtent.YMin = subExtent.YMax - rows * CellHeightValue;
		FloatGrid grid = new FloatGrid();
		grid.Configure(columns, rows, CellWidthValue, CellHeightValue, NoData);
		grid.SetExtent(subExtent);
		for (int i = 0; i < grid.RowCount; i++)
		{
			// Each copied row starts at column topLeft.X of source row i + topLeft.Y.
			Array.Copy(cells[i + topLeft.Y], topLeft.X, grid.cells[i], 0, grid.ColumnCount);
		}
		return grid;
	}

    /// <summary>
    /// Pass in a point and extract an interpolated value
    /// </summary>
	internal bool TryInterpolate(TGIS_Point point, out float value)
	{
		value = 0f;
		Point cell = ToPixel(point);
		// A point outside the grid, or one falling on a NoData cell, gives false with value left
		// at 0.
		if (!IsInside(cell.X, cell.Y))
		{
			return false;
		}
		if (IsNoData(cell.X, cell.Y))
		{
			return false;
		}
		List<TGIS_Point> list = new List<TGIS_Point>();
		List<float> list2 = new List<float>();
		// The first attempt is a plane through the cell centre and its horizontal and vertical
		// neighbours on the point's side. It runs only when all three have data.
		CollectTriangleNeighbours(point, cell, list, list2);
		if (list.Count == 3)
		{
			GridVertex vertex = new GridVertex(list[0], list2[0]);
			GridVertex vertex2 = new GridVertex(list[1], list2[1]);
			GridVertex vertex3 = new GridVertex(list[2], list2[2]);
			value = GridInterpolator.InterpolatePlane(point, vertex, vertex2, vertex3);
			return true;
		}
		list.Clear();
		list2.Clear();
		// The fallback adds the diagonal neighbour to form a 2 by 2 block, and it needs at least
		// two cells with data to weight.
		CollectCornerNeighbours(point, cell, list, list2);
		if (list.Count > 1)
		{
            // Inverse distance weighting
			value = InverseDistanceWeight(point, list, list2);
			return true;
		}
		return false;
	}

	private void CollectTriangleNeighbours(TGIS_Point point, Point cell, List<TGIS_Point> points, List<float> values)
	{
		TGIS_Point centre = CellToPoint(cell.X, cell.Y);
		points.Add(centre);
		float item = GetValue(cell.X, cell.Y);
		values.Add(item);
		// Rows grow downward from YMax, so a point below the centre (smaller Y) takes row + 1, and
		// a point left of the centre takes column - 1.
		if (point.X < centre.X)
		{
			if (point.Y < centre.Y)
			{
				AddNeighbour(cell.X, cell.Y + 1, points, values);
				AddNeighbour(cell.X - 1, cell.Y, points, values);
				return;
			}
			AddNeighbour(cell.X, cell.Y - 1, points, values);
			AddNeighbour(cell.X - 1, cell.Y, points, values);
			return;
		}
		if (point.Y < centre.Y)
		{
			AddNeighbour(cell.X, cell.Y + 1, points, values);
			AddNeighbour(cell.X + 1, cell.Y, points, values);
			return;
		}
		AddNeighbour(cell.X, cell.Y - 1, points, values);
		AddNeighbour(cell.X + 1, cell.Y, points, values);
	}

	/// <summary>
	/// Uses the same quadrant choice as CollectTriangleNeighbours, plus the diagonal cell in that
	/// quadrant.
	/// </summary>
	private void CollectCornerNeighbours(TGIS_Point point, Point cell, List<TGIS_Point> points, List<float> values)
	{
		TGIS_Point centre = CellToPoint(cell.X, cell.Y);
		points.Add(centre);
		float item = GetValue(cell.X, cell.Y);
		values.Add(item);
		if (point.X < centre.X)
		{
			if (point.Y < centre.Y)
			{
				AddNeighbour(cell.X, cell.Y + 1, points, values);
				AddNeighbour(cell.X - 1, cell.Y + 1, points, values);
				AddNeighbour(cell.X - 1, cell.Y, points, values);
				return;
			}
			AddNeighbour(cell.X, cell.Y - 1, points, values);
			AddNeighbour(cell.X - 1, cell.Y - 1, points, values);
			AddNeighbour(cell.X - 1, cell.Y, points, values);
		}
		else if (point.Y < centre.Y)
		{
			AddNeighbour(cell.X, cell.Y + 1, points, values);
			AddNeighbour(cell.X + 1, cell.Y + 1, points, values);
			AddNeighbour(cell.X + 1, cell.Y, points, values);
		}
		else
		{
			AddNeighbour(cell.X, cell.Y - 1, points, values);
			AddNeighbour(cell.X + 1, cell.Y - 1, points, values);
			AddNeighbour(cell.X + 1, cell.Y, points, values);
		}
	}

	private void AddNeighbour(int column, int row, List<TGIS_Point> points, List<float> values)
	{
		// Cells outside the grid or holding NoData are skipped, so the list count shows how many
		// usable neighbours were found.
		if (!IsInside(column, row))
		{
			return;
		}
		if (IsNoData(column, row))
		{
			return;
		}
		TGIS_Point item = CellToPoint(column, row);
		points.Add(item);
		float item2 = GetValue(column, row);
		values.Add(item2);
	}

	/// <summary>
	/// Weights each value by 1 / distance squared. For example, values 10 and 20 at distances 1 and
	/// 2 get weights 1 and 0.25: (10 + 5) / 1.25 = 12.
	/// </summary>
	private float InverseDistanceWeight(TGIS_Point point, List<TGIS_Point> points, List<float> values)
	{
		double distance = default(double);
        // Sum of all weights
        double weightSum = 0.0;
        // The sum final value, with weights applied
        double weightedSum = 0.0;
		for (int i = 0; i < points.Count; i++)
		{
			distance = TGIS_Utils.GisPoint2Point(point, points[i]);
			// A point exactly on a cell centre returns that cell's value, which also avoids
			// dividing by zero.
			if (distance == 0.0)
			{
				return values[i];
			}
            // Inverse Distance Weighting
			double weight = 1.0 / (distance * distance);
			weightSum += weight;
			weightedSum += weight * (double)values[i];
		}
        // apply the weights to the end result
		weightedSum /= weightSum;
		return (float)weightedSum;
	}

	internal void ClearCell(int column, int row)
	{
		if (column >= 0 && column < ColumnCount && row >= 0 && row < RowCount)
		{
			cells[row][column] = NoData;
		}
	}

	/// <summary>
	/// Adds to the stored value, even when that value is the NoData marker. Out-of-range indices
	/// are ignored.
	/// </summary>
	internal void AddToCell(int column, int row, float value)
	{
		if (column >= 0 && column < ColumnCount && row >= 0 && row < RowCount)
		{
			cells[row][column] += value;
		}
	}

	/// <summary>
	/// Reads the source cell as a direction index, truncating it to int. The index is accepted only
	/// from 0 to 9, and the result is true when stepping by RasterStrip.DeltaX and DeltaY from the
	/// source lands exactly on the target.
	/// </summary>
	internal bool IsFlowingInto(int targetColumn, int targetRow, int sourceColumn, int sourceRow)
	{
        // If source point is within the grid
		if (IsInside(sourceColumn, sourceRow))
		{
			if (IsNoData(sourceColumn, sourceRow))
			{
				return false;
			}
			int direction = (int)GetValue(sourceColumn, sourceRow);
			if (direction >= 0 && direction <= 9)
			{
				if (sourceRow + RasterStrip.DeltaY[direction] == targetRow && sourceColumn + RasterStrip.DeltaX[direction] == targetColumn)
				{
					return true;
				}
				return false;
			}
			return false;
		}
		return false;
	}

	internal void SaveAsAsciiGrid(string path, string name)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		try
		{
			FormMain formMain = AppContext.MainForm;
			int step = Rows();
			formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("797"), name), step);
			// Progress moves after more than step rows. With fewer than 100 rows step is 0, so it
			// moves on every row.
			step /= 100;
			int counter = 0;
            // The columns in that row are joined by a space
			string[] rows = new string[Rows()];
			System.Threading.Tasks.Parallel.For(0, Rows(), delegate(int row)
			{
				// Each row is formatted on its own in parallel, using round-trip "R" formatting
				// with invariant culture so the decimal separator is always a point.
				rows[row] = string.Join(" ", System.Linq.Enumerable.Select(cells[row], (float value) => value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)));
			});
			stringBuilder.AppendLine(string.Format("NCOLS        {0}", Columns()));
			stringBuilder.AppendLine(string.Format("NROWS        {0}", Rows()));
			stringBuilder.AppendLine("XLLCORNER    " + Extent().XMin.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			stringBuilder.AppendLine("YLLCORNER    " + Extent().YMin.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			stringBuilder.AppendLine("CELLSIZE     " + CellWidth().ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			stringBuilder.AppendLine("NODATA_VALUE " + NoDataValue().ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            
            // Write the header
			System.IO.File.WriteAllText(path, stringBuilder.ToString());
			stringBuilder.Length = 0;
            
            // Write the rest of the file
			using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Append, System.IO.FileAccess.Write))
			{
				using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fileStream))
				{
					for (int i = 0; i < Rows(); i++)
					{
						streamWriter.WriteLine(rows[i]);
						// Each row string is dropped once written, so its memory can be released
						// during the write.
						rows[i] = null;
						counter++;
						if (counter > step)
						{
							counter = 0;
							formMain.SetRange(i, 1);
						}
					}
				}
			}
			rows = null;
			formMain.CloseBar();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Picks the writer by extension, ignoring case and surrounding spaces: .grd gives text and
	/// .flt gives binary. Any other extension writes no grid data, but the projection file is still
	/// written.
	/// </summary>
	internal void SaveWithProjection(string path, TGIS_CSCoordinateSystem coordinateSystem)
	{
		string fileExtension = System.IO.Path.GetExtension(path);
		string name = System.IO.Path.GetFileNameWithoutExtension(path);
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fileExtension, ".grd"))
		{
			SaveAsAsciiGrid(path, name);
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(fileExtension, ".flt"))
		{
			SaveAsFloatBinary(path, name);
		}
		// The .prj suffix is appended to the full name, so "dem.grd" gets "dem.grd.prj".
		string projectionPath = path + ".prj";
		LayerUtils.SaveCoordinateSystemAsWkt(coordinateSystem, projectionPath);
	}

    /// <summary>
    /// Writes out a header file and a binary grid file
    /// </summary>
	internal void SaveAsFloatBinary(string path, string name)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		try
		{
			sb.AppendLine(string.Format("NCOLS        {0}", Columns()));
			sb.AppendLine(string.Format("NROWS        {0}", Rows()));
			sb.AppendLine("XLLCORNER    " + Extent().XMin.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			sb.AppendLine("YLLCORNER    " + Extent().YMin.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			sb.AppendLine("CELLSIZE     " + CellWidth().ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			sb.AppendLine("NODATA_VALUE " + NoDataValue().ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			sb.AppendLine("BYTEORDER LSBFIRST");
            // Write out all the text that has been collected above
			System.IO.File.WriteAllText(System.IO.Path.ChangeExtension(path, ".hdr"), sb.ToString());
			sb.Length = 0;
			FormMain formMain = AppContext.MainForm;
			int step = Rows();
			formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("797"), name), step);
			step /= 100;
			int counter = 0;
			using (System.IO.FileStream output = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
			{
				using (System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(output))
				{
					for (int i = 0; i < Rows(); i++)
					{
						for (int j = 0; j < Columns(); j++)
						{
							// BinaryWriter writes each float as four little-endian bytes, which
							// matches the BYTEORDER LSBFIRST header line. Rows go out top first.
							binaryWriter.Write(cells[i][j]);
						}
						counter++;
						if (counter > step)
						{
							counter = 0;
							formMain.SetRange(i, 1);
						}
					}
				}
			}
			formMain.CloseBar();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Reads a text grid whose six header lines, in order, give columns, rows, lower-left X,
	/// lower-left Y, cell size and NoData, each taken as the second space-separated token. It then
	/// shows the values as a new pixel layer in the viewer.
	/// </summary>
	internal void LoadAsciiGrid()
	{
		string path = "C:\\Temp\\New folder (2)\\test.grd";
		using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
		{
			using (System.IO.StreamReader streamReader = new System.IO.StreamReader(fileStream))
			{
				string line = streamReader.ReadLine();
				char[] separator = new char[1] { ' ' };
				string[] parts = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				int columns = Convert.ToInt32(parts[1]);
				line = streamReader.ReadLine();
				parts = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				int rows = Convert.ToInt32(parts[1]);
				line = streamReader.ReadLine();
				parts = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				double xMin = Convert.ToDouble(parts[1]);
				line = streamReader.ReadLine();
				parts = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				double yMin = Convert.ToDouble(parts[1]);
				line = streamReader.ReadLine();
				parts = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				double cellSize = Convert.ToDouble(parts[1]);
				line = streamReader.ReadLine();
				parts = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				Convert.ToSingle(parts[1]);
				float[][] grid = new float[rows][];
				for (int i = 0; i < rows; i++)
				{
					line = streamReader.ReadLine();
					// If the file ends early, reading stops and the remaining rows stay null.
					if (line == null)
					{
						break;
					}
					parts = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
					grid[i] = Array.ConvertAll(parts, float.Parse);
				}
				TGIS_Extent extent = default(TGIS_Extent);
				extent.XMin = xMin;
				extent.YMin = yMin;
				// The upper bounds are the lower-left corner plus cell size times the column and
				// row counts.
				extent.XMax = xMin + cellSize * (double)columns;
				extent.YMax = yMin + cellSize * (double)rows;
				TGIS_LayerPixel layer = new TGIS_LayerPixel();
				layer.Name = System.IO.Path.GetFileNameWithoutExtension(path);
				layer.PutGrid(extent, grid);
				AppContext.MainForm.tgis_ViewerWnd_0.Add(layer);
				AppContext.MainForm.layerCtrl.gclass283_0.RefreshGallery();
				AppContext.MainForm.tgis_ViewerWnd_0.VisibleExtent = extent;
				ViewerExtensions.InvalidateMapSafe(AppContext.MainForm.tgis_ViewerWnd_0);
			}
		}
	}

	/// <summary>
	/// Measures down from YMax, because row 0 is the top row. For example, with YMax 100 and
	/// 10-unit cells, y = 75 gives position 2.5, which becomes row 2 when rounding down and row 3
	/// otherwise. The result is clamped to the range 0 to RowCount.
	/// </summary>
	internal int RowIndexOf(double y, bool roundDown)
	{
		double position = (Extent().YMax - y) / CellHeightValue;
		int row = (int)position;
		if (!roundDown && position > (double)row)
		{
			row++;
		}
		if (row < 0)
		{
			row = 0;
		}
		if (row > RowCount)
		{
			row = RowCount;
		}
		return row;
	}

	/// <summary>
	/// Measured right from XMin in cell widths. It rounds and clamps like RowIndexOf, to the range
	/// 0 to ColumnCount.
	/// </summary>
	internal int ColumnIndexOf(double x, bool roundDown)
	{
		double xMin = Extent().XMin;
		double position = (x - xMin) / CellWidthValue;
		int column = (int)position;
		if (!roundDown && position > (double)column)
		{
			column++;
		}
		if (column < 0)
		{
			column = 0;
		}
		if (column > ColumnCount)
		{
			column = ColumnCount;
		}
		return column;
	}

	internal bool IsBorderCell(int column, int row)
	{
		if (column == 0 || column == Columns() - 1 || row == 0 || row == Rows() - 1)
		{
			return true;
		}
		return false;
	}

	internal List<RegionShape> BuildRegions(string caption)
	{
		// Each distinct non-negative integer value becomes one region, built from all the cells
		// holding that value.
		Dictionary<int, List<Point>> dictionary = GroupCellsByValue();
		List<RegionShape> regions = new List<RegionShape>();
		foreach (KeyValuePair<int, List<Point>> item in dictionary)
		{
			RegionShape region = new RegionShape(item.Key, item.Value);
			regions.Add(region);
		}
		int count = regions.Count;
		ProgressCounter progress = new ProgressCounter(caption, count, true);
		int processed = 0;
		TGIS_Point cellSize = new TGIS_Point(CellWidthValue, CellHeightValue);
		TGIS_Point origin = new TGIS_Point(Extent().XMin, Extent().YMax);
		FormMain formMain = AppContext.MainForm;
		// Shapes are built in parallel on a background task. Each finished region raises a
		// callback that increments processed under a lock.
		System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Factory.StartNew(() =>
		{
			System.Threading.Tasks.Parallel.For(0, count, new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, (int i) =>
			{
				regions[i].BuildShape(cellSize, origin, () =>
				{
					lock (progress)
					{
						processed++;
					}
				});
			});
		});
		int reported = 0;
		// The calling thread polls every 200 ms to move the progress bar, and leaves only once the
		// task has run to completion or faulted.
		while (true)
		{
			if (processed > reported)
			{
				formMain.SetRange(processed, 1);
				reported = processed;
			}
			if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion || task.Status == System.Threading.Tasks.TaskStatus.Faulted)
			{
				break;
			}
			System.Threading.Thread.Sleep(200);
		}
		formMain.CloseBar();
		// Wait runs after the bar is closed and rethrows any fault from the region builds.
		task.Wait();
		return regions;
	}

    /// <summary>
    /// Groups the cells holding data by their integer value and returns a dictionary of the value to the list of cells
    /// 
    /// The value >= 0
    /// </summary>
	private Dictionary<int, List<Point>> GroupCellsByValue()
	{
		Dictionary<int, List<Point>> dictionary = new Dictionary<int, List<Point>>();
        // The rows in the grid
		for (int i = 0; i < RowCount; i++)
		{
            // The columns in the row
			for (int j = 0; j < ColumnCount; j++)
			{
                // Gets the value of the cell
				float value = GetValue(j, i);
				// Compares exactly against NoDataValue(), without the tolerance IsNoData uses.
				if (value != NoDataValue())
				{
                    // cast to an int
					int key = (int)value;
                    // if the int is not negative
					if (key >= 0)
					{
						if (dictionary.ContainsKey(key))
						{
							dictionary.TryGetValue(key, out var cellList);
							// Points are stored as (column, row).
							cellList.Add(new Point(j, i));
						}
						else
						{
							List<Point> list = new List<Point>();
							list.Add(new Point(j, i));
							dictionary.Add(key, list);
						}
					}
				}
			}
		}
		return dictionary;
	}

    /// <summary>
    /// returns true if the other grid has the same dimensions and extent as this object
    /// </summary>
	internal bool IsSameGeometry(FloatGrid other)
	{
		// Requires equal column and row counts, then cell width, cell height and the lower-left
		// corner each within 1E-08. The upper corner is not compared.
		double tolerance = 1E-08;
		if (Columns() == other.Columns() && Rows() == other.Rows())
		{
			double difference = Math.Abs(CellWidth() - other.CellWidth());
			double difference2 = Math.Abs(CellHeight() - other.CellHeight());
			if (!(difference > tolerance) && difference2 <= tolerance)
			{
				difference = Math.Abs(Extent().XMin - other.Extent().XMin);
				difference2 = Math.Abs(Extent().YMin - other.Extent().YMin);
				if (!(difference > tolerance) && difference2 <= tolerance)
				{
					return true;
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Returns the max and min of the grid's data cells
    /// </summary>
	internal void GetMinMax(out float maximum, out float minimum)
	{
		minimum = float.MaxValue;
		maximum = float.MinValue;
		for (int i = 0; i < Rows(); i++)
		{
			for (int j = 0; j < Columns(); j++)
			{
				// Cells exactly equal to NoData are skipped. If every cell is skipped, minimum
				// stays float.MaxValue and maximum stays float.MinValue.
				if (!(cells[i][j] != NoData))
				{
					continue;
				}
				if (cells[i][j] < minimum)
				{
					minimum = cells[i][j];
				}
				if (cells[i][j] > maximum)
				{
					maximum = cells[i][j];
				}
			}
		}
	}
}
