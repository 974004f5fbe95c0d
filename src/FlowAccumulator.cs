using System.Collections.Generic;
using System.Drawing;
using TatukGIS.NDK;

/// <summary>
/// Flow accumulation over a flow direction grid: the number of cells that drain through each
/// cell, the cell itself included. Directions are the RasterStrip codes (0 no move, 1 to 8 the
/// neighbours); a cell with code 0, another code, or a neighbour outside the grid or without data
/// ends its flow path. The points of the outfall layer, when one is named, end flow paths as
/// well, so the cells below an outfall get nothing from above it.
/// </summary>
internal class FlowAccumulator
{
	private const float NoData = -99999f;

	/// <summary>
	/// The accumulation grid of the flow directions. The stream grid of the first pass is not
	/// needed here: the outfalls have already been moved onto it.
	/// </summary>
	internal FloatGrid ComputeAccumulation(FloatGrid flowDirection, string outfallLayerName, FloatGrid streams)
	{
		int columns = flowDirection.Columns();
		int rows = flowDirection.Rows();
		FloatGrid accumulation = new FloatGrid(flowDirection, NoData);
		HashSet<Point> outfalls = this.FindOutfallCells(flowDirection, outfallLayerName);
		int[,] inflows = new int[columns, rows];
		for (int row = 0; row < rows; row++)
		{
			for (int column = 0; column < columns; column++)
			{
				if (flowDirection.IsNoData(column, row))
				{
					continue;
				}
				accumulation.SetValue(column, row, 1f);
				if (this.TryGetDownstream(flowDirection, outfalls, column, row, out Point target))
				{
					inflows[target.X, target.Y]++;
				}
			}
		}
		// Cells are passed on once all their upstream cells have been counted.
		Queue<Point> ready = new Queue<Point>();
		for (int row = 0; row < rows; row++)
		{
			for (int column = 0; column < columns; column++)
			{
				if (!flowDirection.IsNoData(column, row) && inflows[column, row] == 0)
				{
					ready.Enqueue(new Point(column, row));
				}
			}
		}
		while (ready.Count > 0)
		{
			Point cell = ready.Dequeue();
			if (!this.TryGetDownstream(flowDirection, outfalls, cell.X, cell.Y, out Point target))
			{
				continue;
			}
			accumulation.AddToCell(target.X, target.Y, accumulation.GetValue(cell.X, cell.Y));
			inflows[target.X, target.Y]--;
			if (inflows[target.X, target.Y] == 0)
			{
				ready.Enqueue(target);
			}
		}
		return accumulation;
	}

	/// <summary>The cell the flow goes to, when it goes to a cell with data of the grid.</summary>
	private bool TryGetDownstream(FloatGrid flowDirection, HashSet<Point> outfalls, int column, int row, out Point target)
	{
		target = Point.Empty;
		if (outfalls.Contains(new Point(column, row)))
		{
			return false;
		}
		int direction = (int)flowDirection.GetValue(column, row);
		if (direction < 1 || direction >= RasterStrip.DeltaX.Length)
		{
			return false;
		}
		int targetColumn = column + RasterStrip.DeltaX[direction];
		int targetRow = row + RasterStrip.DeltaY[direction];
		if (!flowDirection.IsInside(targetColumn, targetRow) || flowDirection.IsNoData(targetColumn, targetRow))
		{
			return false;
		}
		target = new Point(targetColumn, targetRow);
		return true;
	}

	private HashSet<Point> FindOutfallCells(FloatGrid grid, string layerName)
	{
		HashSet<Point> cells = new HashSet<Point>();
		if (string.IsNullOrEmpty(layerName))
		{
			return cells;
		}
		TGIS_LayerVector layer = AppContext.MainForm.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector;
		if (layer == null)
		{
			return cells;
		}
		foreach (long uid in AppHelpers.GetAllShapeIds(layer))
		{
			TGIS_Point point = layer.GetShape(uid).GetPoint(0, 0);
			cells.Add(grid.CoordinateToPixel(point.X, point.Y));
		}
		return cells;
	}
}
