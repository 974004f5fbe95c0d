/// <summary>
/// Offers KML files as a layer source: the constructor sets the selection index and a localized
/// title on the base loader. GetLayerNames opens a temporary KML layer on the path to list its
/// available layer names; any exception yields whatever names were gathered so far, and the
/// temporary layer is disposed only when listing succeeds. CreateLayer computes a name prefix from
/// the path, layer name and main viewer, then CreateKmlLayer names the new layer with that prefix
/// and adds it to the main form.
/// </summary>
internal class KmlLayerSource : LayerLoader
{
    internal KmlLayerSource(string path)
        : base(path)
    {
        SelectedIndex = 237;
        SetTitle(Localizer2.GetLocalizedString("10413"));
    }

    internal override System.Collections.Generic.List<string> GetLayerNames()
    {
        System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
        try
        {
            TatukGIS.NDK.TGIS_LayerKML kmlLayer = new TatukGIS.NDK.TGIS_LayerKML();
            kmlLayer.Path = GetPath();
            foreach (TatukGIS.NDK.TGIS_LayerInfo item in (System.Collections.Generic.List<TatukGIS.NDK.TGIS_LayerInfo>)kmlLayer.GetAvailableLayers())
            {
                names.Add(item.Name);
            }
            kmlLayer.Dispose();
        }
        catch
        {
        }
        return names;
    }

    internal override TatukGIS.NDK.TGIS_Layer CreateLayer(string layerName)
    {
        return CreateKmlLayer(GetPath(), layerName, LayerLoader.GetLayerPrefix(GetPath(), layerName, AppContext.MainForm.tgis_ViewerWnd_0));
    }

    internal static TatukGIS.NDK.TGIS_Layer CreateKmlLayer(string path, string layerName, string prefix)
    {
        TatukGIS.NDK.TGIS_LayerKML kmlLayer = new TatukGIS.NDK.TGIS_LayerKML();
        kmlLayer.Path = path;
        if (!string.IsNullOrEmpty(prefix))
        {
            layerName = prefix + layerName;
        }
        kmlLayer.Name = layerName;
        AppContext.MainForm.AddLayerWithRefresh(kmlLayer, false);
        return kmlLayer;
    }
}
