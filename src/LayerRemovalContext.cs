using TatukGIS.NDK;

/// <summary>The layer FormMain.SetCurrentLayer makes current, for the call marshalled to the UI thread.</summary>
internal class LayerRemovalContext
{
	public FormMain formMain_0;

	public TGIS_Layer tgis_Layer_0;

	/// <summary>Makes the layer the current one of the layer control.</summary>
	public void method_0()
	{
		this.formMain_0.layerCtrl.gclass283_0.method_3(this.tgis_Layer_0);
	}
}
