using TatukGIS.NDK;

/// <summary>
/// Access to the current vector layer of the main window, for callers that edit its shapes.
/// </summary>
internal class CurrentLayerEditor
{
	private readonly FormMain mainForm;

	internal CurrentLayerEditor(FormMain mainForm)
	{
		this.mainForm = mainForm;
	}

	internal bool TryGetCurrentLayer(out TGIS_LayerVector layer)
	{
		layer = mainForm.GetCurrentLayer() as TGIS_LayerVector;
		return layer != null;
	}

	internal bool TryGetActiveVectorLayer(out TGIS_LayerVector layer)
	{
		return TryGetCurrentLayer(out layer);
	}

	// MakeEditable already puts the editable shape into its layer, so the shape is stored there
	// once the caller recalculates the extent; nothing more is kept here.
	internal void SaveShapeEdit(TGIS_Shape shape)
	{
	}
}
