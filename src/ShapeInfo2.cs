/*
 * Caches a shape's extent bounds and three integer source-id fields at construction, reading them
 * while the shape is locked. It keeps the shape returned by MakeEditable for length, vertex
 * listing, point-in-polygon tests and outline styling.
 */
using TatukGIS.NDK;

using static AppHelpers;
using System.Collections.Generic;

internal class ShapeInfo2
{
	private TGIS_Shape shape;

	internal double xMin;

	internal double xMax;

	internal double yMin;

	internal double yMax;

	internal int srcIdA;

	internal int srcIdB;

	internal int srcIdC;

	internal ShapeInfo2(TGIS_Shape source)
	{
		// The shape returned here is the one stored, so later styling goes to it.
		source = source.MakeEditable();
		// Extent and fields are read between Lock and Unlock.
		source.Lock(TGIS_Lock.Extent);
		var extent = source.Extent;
		this.xMax = extent.XMax;
		this.xMin = extent.XMin;
		this.yMax = extent.YMax;
		this.yMin = extent.YMin;
		this.srcIdA = ToIntOrZero(source.GetField("GIS_SRCID_A"));
		this.srcIdB = ToIntOrZero(source.GetField("GIS_SRCID_B"));
		this.srcIdC = ToIntOrZero(source.GetField("GIS_SRCID_C"));
		source.Unlock();
		this.shape = source;
	}

	internal double Length
	{
		get
		{
			return this.shape.Length();
		}
	}

	internal List<TGIS_Point> GetPoints()
	{
		return GetShapePoints(this.shape);
	}

	internal bool ContainsPoint(TGIS_Point point)
	{
		return TGIS_Utils.GisIsPointInsidePolygon(point, this.shape.AsPolygon());
	}

	/// <summary>
	/// Sets a width-2 outline in the given colour and a clear fill pattern.
	/// </summary>
	internal void ApplyOutlineStyle(TGIS_Color color)
	{
		this.shape.Params.Area.OutlineColor = color;
		this.shape.Params.Area.OutlineWidth = 2;
		this.shape.Params.Area.Pattern = TGIS_BrushStyle.Clear;
	}
}
