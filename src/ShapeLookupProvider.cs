/*
 * Overrides of the shape pick tool resolve names against a lookup layer. FindHit tests one point.
 * IsFiltered tests a shape's first vertex and, failing that, looks for the nearest lookup shape
 * within a search distance. When a name is found, IsFiltered writes it into fieldName and returns
 * true.
 */
using System.Collections.Generic;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

internal class ShapeLookupProvider : ShapePickTool
{
	private TGIS_LayerVector sourceLayer;

	private TGIS_LayerVector lookupLayer;

	private List<long> shapeIds;

	internal ShapeLookupProvider(TGIS_LayerVector layer, List<long> ids, string field)
		: base(layer, ids, field)
	{
		sourceLayer = layer;
		shapeIds = ids;
		// The lookup layer is fetched once here, so every later test uses the layer that was
		// current when the tool was built.
		lookupLayer = mainForm.GetLookupLayer();
	}

	/// <summary>
	/// No key index is built, because names come only from testing points against the lookup layer.
	/// </summary>
	protected override void BuildKeyIndex()
	{
	}

	protected override bool FindHit(TGIS_Point point, out string name)
	{
		return TestShape(lookupLayer, point, out name);
	}

	protected override bool IsFiltered(TGIS_Shape shape, List<TField> fields)
	{
		// Only the first vertex of the first part is tested, so a line or polygon is matched by
		// its starting point.
		TGIS_Point tgis_Point = shape.GetPoint(0, 0);
		if (!TestShape(lookupLayer, tgis_Point, out var name))
		{
			name = LocateNearest(tgis_Point);
		}
		// An empty name means that neither the containment test nor the nearest search found a
		// shape. In that case the shape is left unchanged and false is returned.
		if (!string.IsNullOrEmpty(name))
		{
			mainForm.SetShapeField(shape, fieldName, name, true, fields, false);
			return true;
		}
		return false;
	}

	private string LocateNearest(TGIS_Point point)
	{
		double buffer;
		// The search distance is 25 in SI projects and 75 otherwise.
		if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			buffer = 25.0;
		}
		else
		{
			buffer = 75.0;
		}
		TGIS_Shape tGIS_Shape = lookupLayer.Locate(point, buffer, true);
		if (tGIS_Shape != null)
		{
			tGIS_Shape = tGIS_Shape.MakeEditable();
			return ShapeExtensions.GetName(tGIS_Shape);
		}
		return string.Empty;
	}

	protected override string GetSingleShapeMessage()
	{
		// Only the first id is read, so this expects shapeIds to hold at least one id.
		TGIS_Shape tGIS_Shape = sourceLayer.GetShape(shapeIds[0]);
		tGIS_Shape = tGIS_Shape.MakeEditable();
		return string.Format(Localizer2.GetLocalizedString("10119"), ShapeExtensions.GetName(tGIS_Shape));
	}

	protected override string GetMultipleShapesMessage(int count)
	{
		return string.Format(Localizer2.GetLocalizedString("10120"), count);
	}

	protected override string GetListHeaderFormat()
	{
		return Localizer2.GetLocalizedString("10121");
	}
}
