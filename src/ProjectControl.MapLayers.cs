public partial class ProjectControl
{
	// After a service layer is added: the panel's lists are rebuilt, and the open project records
	// the layer among its recent layers, as FormMain does for layers it opens.
	internal void RefreshMapLayers() => RefreshGallery();

	internal void AddLayerReference(string layerKey) => mainForm.gclass1_0?.AddRecentLayer(layerKey);
}
