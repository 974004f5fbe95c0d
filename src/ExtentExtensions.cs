/*
 * Extension methods that treat a TatukGIS extent as a rectangle. They order its bounds, measure
 * its size and its difference from another extent, test points against it, and turn it into a
 * one-part polygon or into a vector layer holding that polygon. ToLayer builds on ToPolygon, and
 * ContainsAnyPoint checks each point through ContainsPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TatukGIS.NDK;

public static class ExtentExtensions
{
	/// <summary>
	/// Swaps XMin with XMax and YMin with YMax when they are reversed, so min &lt;= max holds on
	/// both axes; e.g. XMin 10, XMax 2 comes back as XMin 2, XMax 10.
	/// </summary>
	public static TGIS_Extent Normalize(this TGIS_Extent extent)
	{
		bool flag = extent.XMin > extent.XMax;
		if (flag)
		{
			double xMax = extent.XMax;
			extent.XMax = extent.XMin;
			extent.XMin = xMax;
		}
		bool flag2 = extent.YMin > extent.YMax;
		if (flag2)
		{
			double yMax = extent.YMax;
			extent.YMax = extent.YMin;
			extent.YMin = yMax;
		}
		return extent;
	}

	public static TGIS_LayerVector ToLayer(this TGIS_Extent extent)
	{
		TGIS_LayerVector tgis_LayerVector = new TGIS_LayerVector();
		tgis_LayerVector.AddShape(extent.ToPolygon());
		return tgis_LayerVector;
	}

	/// <summary>
	/// Sums the absolute differences of the four bounds; e.g. XMin 0, YMin 0, XMax 10, YMax 10
	/// against XMin 1, YMin 0, XMax 10, YMax 12 gives 1 + 0 + 0 + 2 = 3.
	/// </summary>
	public static double ManhattanDistance(this TGIS_Extent extent, TGIS_Extent other)
	{
		return Math.Abs(extent.XMin - other.XMin) + Math.Abs(extent.XMax - other.XMax) + Math.Abs(extent.YMin - other.YMin) + Math.Abs(extent.YMax - other.YMax);
	}

	/// <summary>
	/// Adds one part with the corners (XMin,YMin), (XMin,YMax), (XMax,YMax), (XMax,YMin) in that
	/// order, without repeating the first point.
	/// </summary>
	public static TGIS_ShapePolygon ToPolygon(this TGIS_Extent extent)
	{
		TGIS_ShapePolygon tgis_ShapePolygon = new TGIS_ShapePolygon();
		tgis_ShapePolygon.AddPart();
		tgis_ShapePolygon.AddPoint(new TGIS_Point(extent.XMin, extent.YMin));
		tgis_ShapePolygon.AddPoint(new TGIS_Point(extent.XMin, extent.YMax));
		tgis_ShapePolygon.AddPoint(new TGIS_Point(extent.XMax, extent.YMax));
		tgis_ShapePolygon.AddPoint(new TGIS_Point(extent.XMax, extent.YMin));
		return tgis_ShapePolygon;
	}

	public static double Width(this TGIS_Extent extent)
	{
		return Math.Abs(extent.XMax - extent.XMin);
	}

	public static double Height(this TGIS_Extent extent)
	{
		return Math.Abs(extent.YMax - extent.YMin);
	}

	public static bool ContainsPoint(this TGIS_Extent extent, TGIS_Point point)
	{
		return TGIS_Utils.GisIsPointInsideExtent(point, extent);
	}

	/// <summary>
	/// Any stops at the first point inside the extent; an empty sequence gives false.
	/// </summary>
	public static bool ContainsAnyPoint(this TGIS_Extent extent, IEnumerable<TGIS_Point> points)
	{
		ExtentExtensions.ExtentPointContext context = new ExtentExtensions.ExtentPointContext();
		context.Extent = extent;
		return points.Any(new Func<TGIS_Point, bool>(context.TestPoint));
	}

	private sealed class ExtentPointContext
	{
		public TGIS_Extent Extent;

		public ExtentPointContext()
		{
		}

		internal bool TestPoint(TGIS_Point point)
		{
			return ExtentExtensions.ContainsPoint(this.Extent, point);
		}
	}
}
