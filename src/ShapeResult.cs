/*
 * Converts the current layer's selected shapes to editable copies and saves them through the main
 * form's layer editor, then recalculates the layer's extent; also counts the shapes of the layer
 * this object is named for.
 */
using TatukGIS.NDK;

using System.Collections.Generic;
using System.Windows.Forms;

internal class ShapeResult : LayerOverrides {
	internal ShapeResult(string layerName, int listIndex)
		: base(layerName, listIndex) {
	}

	internal void MakeShapesEditable() {
		TGIS_LayerVector vLayerVector;
		// Does nothing when the editor has no current layer.
		if (mainForm.GetLayerEditor().TryGetCurrentLayer(out vLayerVector)) {
			List<long> list = AppHelpers.GetSelectedShapeIds(vLayerVector);
			TGIS_Shape shape;
			for (int i = 0; i < list.Count; i++) {
				shape = vLayerVector.GetShape(list[i]);
				// The editable shape is returned rather than changed in place, so the returned
				// copy is what gets saved.
				shape = shape.MakeEditable();
				mainForm.GetLayerEditor().SaveShapeEdit(shape);
			}
			((TGIS_Layer)vLayerVector).RecalcExtent();
		}
	}
	internal int CountShapes() {
		// Counts the layer found by this object's name, not the editor's current layer.
		return AppHelpers.GetAllShapeIds((TGIS_LayerVector)mainForm.GisViewer.Get(LayerName())).Count;
	}
}
