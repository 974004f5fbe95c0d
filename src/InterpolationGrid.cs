/*
 * Indexes a grid as bands of cells whose four corner samples all have data, then answers elevation
 * queries at a point. A query finds the band whose Y range holds the point, then the cell whose X
 * span holds it, and interpolates on one of that cell's two triangles. Build runs once from the
 * constructor. Each vertex pairs a cell-centre map location with the grid value there.
 */
using TatukGIS.NDK;
using System.Collections.Generic;
using System.Diagnostics;

internal class InterpolationGrid
{
	private List<GridRow> rows;

	internal InterpolationGrid(FloatGrid grid)
	{
		this.Build(grid);
	}

	private void Build(FloatGrid grid)
	{
		var gisExtent = grid.Extent();
		var xMin = gisExtent.XMin;
		var yMax = gisExtent.YMax;
		// Starts half a cell before the extent edge so the first += lands on a cell centre; with
		// xMin 0 and cell width 10, xstart is -5 and the first xCurrent is 5, the centre of column
		// 0.
		var xstart = xMin - grid.CellWidth() / 2.0;
		var ystart = yMax - grid.CellHeight() / 2.0;
		
		this.rows = new List<GridRow>();
		// Indices start at 1 so each step pairs column or row i-1 with i; a grid with R rows
		// yields R-1 bands, each lying between two adjacent lines of cell centres.
		for (int i = 1; i < grid.Rows(); i++)
		{
			var row = new GridRow(ystart - grid.CellHeight(), ystart);
			this.rows.Add(row);

			var xCurrent = xstart;
			for (int j = 1; j < grid.Columns(); j++)
			{
				xCurrent += grid.CellWidth();

				GridVertex leftLower, leftUpper, rightLower, rightUpper;
				// If any corner is NoData the cell is skipped, leaving a gap in the band where
				// queries return false.
				if (!this.TryCreateVertex(grid, (j - 1), (i - 1), xCurrent, ystart, out leftUpper))
					continue;
				if (!this.TryCreateVertex(grid, (j - 1), i, xCurrent, ystart - grid.CellHeight(), out leftLower))
					continue;
				if (!this.TryCreateVertex(grid, j, (i - 1), xCurrent + grid.CellWidth(), ystart, out rightUpper))
					continue;
				if (!this.TryCreateVertex(grid, j, i, xCurrent + grid.CellWidth(), ystart - grid.CellHeight(), out rightLower))
					continue;
				
				var column = new GridCell(leftLower, leftUpper, rightUpper, rightLower);
				row.AddCell(column);

			}

			// Bands are added from the top down, so band 0 is the highest.
			ystart -= grid.CellHeight();
		}
	}

	private bool TryCreateVertex(FloatGrid grid, int column, int row, double x, double y, out GridVertex vertex)
	{
		vertex = null;
		if (grid.IsNoData(column, row))
		{
			return false;
		}
		float value = grid.GetValue(column, row);
		vertex = new GridVertex(new TGIS_Point(x, y), value);
		return true;
	}

	/// <summary>
	/// Only the first band whose Y range holds the point is tried, so a point on an edge shared by
	/// two bands goes to the upper one. If that band has no matching cell, the result is false
	/// without checking the next band.
	/// </summary>
	internal bool TryInterpolate(TGIS_Point point, out float elevation)
	{
		elevation = 0f;

		for (int i = 0; i < this.rows.Count; i++)
		{
			if (this.rows[i].ContainsY(point))
				return this.rows[i].Interpolate(point, ref elevation);
		}
		return false;
	}

	[DebuggerDisplay("{yMin} - {yMax}")]
	private class GridRow
	{
		private double yMin;

		private double yMax;

		private List<GridCell> cells;
		
		internal GridRow(double yMin, double yMax)
		{
			this.yMin = yMin;
			this.yMax = yMax;
			this.cells = new List<GridCell>();
		}

		internal void AddCell(GridCell cell)
		{
			this.cells.Add(cell);
		}

		internal bool ContainsY(TGIS_Point point)
		{
			return this.yMin <= point.Y && point.Y <= this.yMax;
		}

		internal bool Interpolate(TGIS_Point point, ref float elevation)
		{
			for (int i = 0; i < this.cells.Count; i++)
			{
				if (this.cells[i].ContainsX(point))
					return this.cells[i].TryInterpolate(point, ref elevation);
			}
			return false;
		}
	}
	
	[DebuggerDisplay("{leftLower.ptg.X}, {leftLower.ptg.Y}, {rightUpper.ptg.X}, {rightUpper.ptg.Y}")]
	private class GridCell
	{
		private GridVertex leftLower;

		private GridVertex leftUpper;

		private GridVertex rightUpper;

		private GridVertex rightLower;
		
		internal GridCell(GridVertex leftLower, GridVertex leftUpper, GridVertex rightUpper, GridVertex rightLower)
		{
			this.leftLower = leftLower;
			this.leftUpper = leftUpper;
			this.rightUpper = rightUpper;
			this.rightLower = rightLower;
		}

		internal bool ContainsX(TGIS_Point point)
		{
			return this.leftLower.Location.X <= point.X && point.X <= this.rightLower.Location.X;
		}

		internal bool TryInterpolate(TGIS_Point point, ref float elevation)
		{
			// num is the Y on the diagonal from leftLower to rightUpper at the point's X; corners
			// at (0,0) and (10,10) with X = 4 give num = 4.
			var num = this.leftLower.Location.Y + (this.rightUpper.Location.Y - this.leftLower.Location.Y) * (point.X - this.leftLower.Location.X) / (this.rightUpper.Location.X - this.leftLower.Location.X);
			// Points on or above the diagonal use the upper-left triangle, and points on or below
			// it use the lower-right one.
			if (num <= point.Y && point.Y < this.rightUpper.Location.Y)
			{
				elevation = GridInterpolator.InterpolatePlane(point, this.leftLower, this.leftUpper, this.rightUpper);
				return true;
			}
			if (this.leftLower.Location.Y <= point.Y && point.Y <= num)
			{
				elevation = GridInterpolator.InterpolatePlane(point, this.leftLower, this.rightLower, this.rightUpper);
				return true;
			}
			return false;
		}
	}
}
