/*
 * Keeps a snapshot of one shape's parts together with an identifier, and can rebuild a fresh shape
 * of a requested type from those parts. The buffer dialog uses it to regenerate each selection's
 * geometry on every preview refresh.
 */
using System.Collections.Generic;

internal class BufferSourceEntry
{
	internal long sourceShapeUid;

	internal List<TatukGIS.NDK.TGIS_Point>[] sourceParts;

	/// <summary>
	/// A null shape leaves the identifier at zero and the parts null.
	/// </summary>
	internal BufferSourceEntry(TatukGIS.NDK.TGIS_Shape shape)
	{
		if (shape != null)
		{
			sourceShapeUid = shape.Uid;
			sourceParts = AppHelpers.GetShapeParts(shape);
		}
	}

	internal TatukGIS.NDK.TGIS_Shape BuildShape(TatukGIS.NDK.TGIS_ShapeType shapeType)
	{
		TatukGIS.NDK.TGIS_Shape tgis_Shape = CreateShape(shapeType);
		AppHelpers.SetShapeParts(tgis_Shape, sourceParts);
		return tgis_Shape;
	}

	/// <summary>
	/// Any shape type without a case here yields null, and BuildShape then passes that null to
	/// SetShapeParts.
	/// </summary>
	private TatukGIS.NDK.TGIS_Shape CreateShape(TatukGIS.NDK.TGIS_ShapeType shapeType)
	{
		TatukGIS.NDK.TGIS_Shape result = null;
		switch (shapeType)
		{
		case TatukGIS.NDK.TGIS_ShapeType.Arc:
			result = new TatukGIS.NDK.TGIS_ShapeArc();
			break;
		case TatukGIS.NDK.TGIS_ShapeType.MultiPoint:
			result = new TatukGIS.NDK.TGIS_ShapeMultiPoint();
			break;
		case TatukGIS.NDK.TGIS_ShapeType.Point:
			result = new TatukGIS.NDK.TGIS_ShapePoint();
			break;
		case TatukGIS.NDK.TGIS_ShapeType.Complex:
			result = new TatukGIS.NDK.TGIS_ShapeComplex();
			break;
		case TatukGIS.NDK.TGIS_ShapeType.Polygon:
			result = new TatukGIS.NDK.TGIS_ShapePolygon();
			break;
		case TatukGIS.NDK.TGIS_ShapeType.MultiPatch:
			result = new TatukGIS.NDK.TGIS_ShapeMultiPatch();
			break;
		}
		return result;
	}
}
