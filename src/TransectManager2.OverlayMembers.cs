using TatukGIS.NDK;

/// <summary>
/// Further names under which the transect manager is reached: as the overlay whose layers get
/// the transect fields, and as the results panel saved with the project.
/// </summary>
public partial class TransectManager2
{
    internal string LayerName => this.FvaLayerName;

    internal bool IsLoaded
    {
        get { return this.Enabled; }
        set { this.Enabled = value; }
    }

    internal void RegisterFields(LayerFieldConfig config, bool forDem) => this.DefineTransectFields(config, forDem);

    internal bool IsInputLayer(TGIS_Layer layer) => this.method_16(layer);

    internal bool IsOutputLayer(TGIS_Layer layer) => this.method_17(layer);

    internal void RefreshResults() => this.RefreshTransectLayers(true);

    internal void WriteSettings(ProjectFile project, int section) => this.SaveSettings(project, section);
}
