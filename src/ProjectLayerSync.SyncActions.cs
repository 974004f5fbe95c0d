/// <summary>
/// Further names under which callers reach the layer sync: deleting a model shape, refreshing
/// the network state, the treatment fields and the time series just imported.
/// </summary>
public partial class ProjectLayerSync
{
	internal void DeleteShapeObject(TatukGIS.NDK.TGIS_Shape shape) { DeleteShape(shape); }

	// The network state is refreshed once after a batch of model shapes was deleted.
	internal void Update() { this.formMain.RefreshStatusSafe(true); }

	internal FieldCatalog.FieldDefinition GetTreatmentField(string pollutant) { return FindTreatmentDefinition(pollutant); }

	// After an interactive import the last imported time series is shown in the editor.
	internal void Record(string timeSeriesId) { ShowTimeSeriesForm(timeSeriesId); }
}
