using TatukGIS.NDK;

/// <summary>The layer FormMain.SetCurrentLayer makes current, for the call marshalled to the UI thread.</summary>
internal class LayerRemovalContext
{
	public FormMain mainForm;

	public TGIS_Layer layer;

	/// <summary>Makes the layer the current one of the layer control.</summary>
	public void MakeLayerCurrent()
	{
		this.mainForm.layerCtrl.gclass283_0.SelectLayer(this.layer);
	}
}
