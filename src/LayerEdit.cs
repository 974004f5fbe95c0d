/*
 * Groups saved shape geometry for one vector layer. Apply writes each saved shape back and then
 * recalculates the layer extent once.
 */
using System.Collections.Generic;
using TatukGIS.NDK;

[System.Diagnostics.DebuggerDisplay("Lyr.Name = {lyr.Name}")]
internal class LayerEdit : EditOperation
{
	private TGIS_LayerVector layer;

	private List<ShapeEdit> shapeEdits;

	internal LayerEdit(TGIS_LayerVector vectorLayer)
	{
		layer = vectorLayer;
		shapeEdits = new List<ShapeEdit>();
	}

	internal ShapeEdit AddShape(TGIS_Shape shape)
	{
		ShapeEdit edit = new ShapeEdit(shape, layer);
		shapeEdits.Add(edit);
		return edit;
	}

	public override bool Apply()
	{
		// RestoreShape is used instead of ShapeEdit.Apply so that the extent is recalculated once
		// for the whole layer, not once per shape.
		for (int i = 0; i < shapeEdits.Count; i++)
		{
			shapeEdits[i].RestoreShape();
		}
		layer.RecalcExtent();
		return true;
	}

	public override bool HasChanges()
	{
		return shapeEdits.Count > 0;
	}
}
