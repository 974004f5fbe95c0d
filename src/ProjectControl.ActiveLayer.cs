using TatukGIS.NDK;

public partial class ProjectControl
{
	/// <summary>Makes the layer the main window's current layer; null leaves none current.</summary>
	internal void SetActiveLayer(TGIS_Layer layer) => this.mainForm.SetActiveLayer(layer);
}
