/*
 * One polygon of radar data with the level bin, value, azimuth, range span and altitude it was
 * built from.
 */
using System.Collections.Generic;
using TatukGIS.NDK;

internal class GridCell
{
	public List<TGIS_Point> Points;

	public int LevelIndex;

	public double Value;

	public double Azimuth;

	public double StartRange;

	public double EndRange;

	public double Altitude;

	public GridCell(List<TGIS_Point> points)
	{
		Points = points;
	}

	public GridCell(List<PointPair> points)
	{
		// Copies each (First, Second) pair into a TGIS_Point, keeping the order.
		Points = new List<TGIS_Point>();
		for (int i = 0; i < points.Count; i++)
		{
			Points.Add(new TGIS_Point(points[i].First, points[i].Second));
		}
	}
}
