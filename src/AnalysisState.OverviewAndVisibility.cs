using System.IO;

/// <summary>
/// Further names under which callers reach the analysis settings: the EPANET and 2D animation
/// styles, the events analysis, the overview path and the layer exporter.
/// </summary>
internal partial class AnalysisState
{
    /// <summary>
    /// The 2D animation style; its arrows are drawn while it is enabled.
    /// </summary>
    internal LayerStyle AnimationResults => SixthStyle;

    internal EventAnalysis2 ReportSettings => ExportOptions;

    internal LayerExporter layerExporter => RenderQueue;

    /// <summary>
    /// The overview path saved with the map settings; cleared when the overview is closed.
    /// </summary>
    internal string OverviewPath
    {
        get { return OverviewLayerName; }
        set { OverviewLayerName = value; }
    }

    /// <summary>
    /// The name of the event file of the events analysis, without folder and extension.
    /// </summary>
    internal string EventDefName => Path.GetFileNameWithoutExtension(ExportOptions.EventFilePath ?? string.Empty);

    /// <summary>
    /// The overview just loaded by the map becomes the one saved with the map settings.
    /// </summary>
    internal void UpdateOverview()
    {
        OverviewLayerName = ActiveFilePath;
    }

    /// <summary>
    /// The animation hides the other layers when the "Hide non_SWMM5 layers" setting is on.
    /// </summary>
    internal void ApplyLayerVisibility()
    {
        IsLoaded = HideOtherLayers;
    }
}
