/*
 * Holds a list of grid cells at one level and turns them into geometry. GetMinMax scans a grid's
 * values at those cells. BuildShape unions one rectangle per horizontal run of cells into a single
 * polygon, stores it for GetShape, then invokes the callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TatukGIS.NDK;

internal class RegionShape
{
	private int level;

	private TGIS_Shape shape;

	internal List<Point> Points;

	internal int GetLevel()
	{
		return level;
	}

	private void SetLevel(int value)
	{
		level = value;
	}

	internal TGIS_Shape GetShape()
	{
		return shape;
	}

	private void SetShape(TGIS_Shape value)
	{
		shape = value;
	}

	internal RegionShape(int level, List<Point> points)
	{
		SetLevel(level);
		Points = points;
	}

	/// <summary>
	/// Null or empty Points gives 0 for both outputs.
	/// </summary>
	internal void GetMinMax(FloatGrid grid, out double min, out double max)
	{
		double defaultValue = 0.0;
		double value;
		if (Points != null && Points.Count != 0)
		{
			max = (min = grid.GetValue(Points[0].X, Points[0].Y));
			for (int i = 0; i < Points.Count; i++)
			{
				value = grid.GetValue(Points[i].X, Points[i].Y);
				if (value < min)
				{
					min = value;
				}
				if (value > max)
				{
					max = value;
				}
			}
		}
		else
		{
			max = (min = defaultValue);
		}
	}

	/// <summary>
	/// Row y spans originY − (y+1)·h to originY − y·h, so rows run downward from the origin, with
	/// all inputs rounded to 6 decimals. On an exception, the message is written to the console,
	/// the shape is not replaced and onComplete is skipped. The topology is disposed either way.
	/// </summary>
	internal void BuildShape(TGIS_Point cellSize, TGIS_Point origin, Action onComplete)
	{
		int precision = 6;
		TGIS_Topology topology = new TGIS_Topology();
		topology.Tolerance = 1E-05;
		try
		{
			TGIS_Shape result = null;
			TGIS_Shape part = new TGIS_ShapePolygon();
			double cellWidth = Math.Round(cellSize.X, precision);
			double cellHeight = Math.Round(cellSize.Y, precision);
			double originX = Math.Round(origin.X, precision);
			double originY = Math.Round(origin.Y, precision);
			TGIS_Point[] array = new TGIS_Point[5];
			for (int i = 0; i < Points.Count; i++)
			{
				int x = Points[i].X;
				int y = Points[i].Y;
				double left = originX + (double)x * cellWidth;
				double top = originY - (double)y * cellHeight;
				array[0] = (array[4] = new TGIS_Point(left, top - cellHeight));
				array[1] = new TGIS_Point(left, top);
				array[2] = new TGIS_Point(left + cellWidth, top);
				array[3] = new TGIS_Point(left + cellWidth, top - cellHeight);
				// Points that follow in the same row with X rising by 1 widen one rectangle. For
				// example, (3,5), (4,5), (5,5) make a single rectangle three cells wide.
				if (i < Points.Count - 1 && Points[i + 1].Y == y && Points[i + 1].X - 1 == x)
				{
					do
					{
						array[2].X += cellWidth;
						array[3].X += cellWidth;
						i++;
						x++;
					}
					while (i + 1 < Points.Count && Points[i + 1].Y == y && Points[i + 1].X - 1 == x);
				}
				if (result == null)
				{
					result = new TGIS_ShapePolygon();
					AppHelpers.SetShapePoints(result, array);
				}
				else
				{
					AppHelpers.SetShapePoints(part, array);
					result = topology.Combine(result, part, TGIS_TopologyCombineType.Union);
				}
			}
			SetShape(result);
			onComplete.Invoke();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			topology.Dispose();
		}
	}
}
