/*
 * Collects one LayerEdit per AddLayer call and applies them in insertion order. Each one restores
 * its own shapes and recalculates its layer's extent.
 */
using System.Collections.Generic;
using TatukGIS.NDK;

internal class VectorEditBatch : EditOperation
{
	private List<LayerEdit> layerEdits;

	internal VectorEditBatch()
	{
		layerEdits = new List<LayerEdit>();
	}

	internal LayerEdit AddLayer(TGIS_LayerVector layer)
	{
		LayerEdit edit = new LayerEdit(layer);
		layerEdits.Add(edit);
		return edit;
	}

	public override bool Apply()
	{
		for (int i = 0; i < layerEdits.Count; i++)
		{
			layerEdits[i].Apply();
		}
		return true;
	}

	public override bool HasChanges()
	{
		return layerEdits.Count > 0;
	}
}
