/*
 * A profile line sampled at the transect manager's interval; when no layer is given, it uses the
 * DEM layer named by the current hydraulic profile, but only if that layer is a grid.
 */
using TatukGIS.NDK;

#nullable disable

internal class DemArcProfile : ProfileLine
{
	internal DemArcProfile(TGIS_ShapeArc arc, TGIS_LayerPixel layer)
		: base(arc, AppContext.MainForm.GetTransectManager().IntervalValue, layer, true)
	{
	}

	protected override void LoadDefaultLayer()
	{
		FormMain mainForm = AppContext.MainForm;
		TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, mainForm.HydraulicPanel.GetCurrentProfile()?.method_8().DEMLayer);
		if (TransectManager2.IsGridLayer(layer))
		{
			demLayer = (TGIS_LayerPixel)layer;
		}
	}
}
