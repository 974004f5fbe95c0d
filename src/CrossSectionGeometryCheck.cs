/*
 * Flags shapes on the layer at index 5 whose XSection field matches the first shape name from
 * FormXsect.GetShapes() and whose Geom3 value is positive. This runs only when LeftMargin() is
 * below 51006 and TopMargin() is at least 51006. FindAffectedShapes sets the inherited layer,
 * layerIndex and fieldName and fills items. Execute then registers the step and writes the report,
 * but only if at least one shape was found.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;


internal class CrossSectionGeometryCheck : ShapeLayerOperation
{
	internal CrossSectionGeometryCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 51006.0 && Project().TopMargin() >= 51006.0)
		{
			FindAffectedShapes();
			if (items.Count > 0)
			{
				label = Localizer2.GetLocalizedString("3892");
				defaultValue = 0;
				Project().AddItem(this);
				AppendReport();
			}
		}
	}

	private void FindAffectedShapes()
	{
		layer = (TatukGIS.NDK.TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		layerIndex = 5;
		fieldName = "Geom3";
		// Only the first entry of GetShapes() is compared. The field value is upper-cased before
		// an exact, case-sensitive comparison with it.
		string text = FormXsect.GetShapes()[0].values[0];
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < list.Count; i++)
		{
			TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(list[i]);
			shape = shape.MakeEditable();
			string text2 = AppHelpers.GetShapeFieldString(shape, "XSection");
			if (text2 != null && text2.ToUpper() == text)
			{
				text2 = AppHelpers.GetShapeFieldString(shape, fieldName);
				// A missing or unparsable Geom3 becomes 0 through ParseDoubleOrZero, so it is
				// skipped along with zero and negative values.
				double num = AppHelpers.ParseDoubleOrZero(text2);
				if (num > 0.0)
				{
					string text3 = ShapeExtensions.GetName(shape);
					items.Add(new ObjectReference(text3, shape.Uid));
				}
			}
		}
	}
}
