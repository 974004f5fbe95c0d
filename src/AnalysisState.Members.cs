/*
 * Maps alternate property and method names onto the analysis settings' own members, and holds two
 * animation display flags. Every alias reads and writes an existing backing member, and several
 * names share one member, so a change through one name shows through all the others.
 */
using System.Collections.Generic;
using System.Text;
using PCSWMM;

/// <summary>
/// Other names under which callers reach the analysis settings, and the display flags that only
/// the animation options set.
/// </summary>
internal partial class AnalysisState
{
    /// <summary>
    /// Whether the animation draws the flow paths; cleared when the results hold no path data.
    /// </summary>
    internal bool ShowFlowPaths;

    /// <summary>
    /// Whether the other layers are hidden while animating.
    /// </summary>
    internal bool HideOtherLayers;

    internal MeshBuilder MeshBuilder => ChartHost;

    internal LayerExporter Exporter => RenderQueue;

    internal ScenarioChart SourceTracingChart => PatternStore;

    internal Dictionary<int, FavoritePage> Entries => Favorites;

    /// <summary>
    /// EventAnalysis and EventsAnalysis both return ExportOptions, so they are always the same
    /// object.
    /// </summary>
    internal EventAnalysis2 EventAnalysis => ExportOptions;

    internal EventAnalysis2 EventsAnalysis => ExportOptions;

    /// <summary>
    /// Reads and writes go straight to ReportSink.
    /// </summary>
    internal DeriveSettings class842_0
    {
        get { return ReportSink; }
        set { ReportSink = value; }
    }

    internal LayerStyle SubcatchmentStyle => FirstStyle;

    internal LayerStyle NodeStyle => SecondStyle;

    internal LayerStyle LinkStyle => ThirdStyle;

    internal LayerStyle FloodStructureStyle => DifferenceStyle;

    /// <summary>
    /// CellStyle and DepthStyle share FifthStyle, and the next three names share SixthStyle, so
    /// changing one of these styles changes every name that points to it.
    /// </summary>
    internal LayerStyle CellStyle => FifthStyle;

    internal LayerStyle DepthStyle => FifthStyle;

    internal LayerStyle VelocityStyle => SixthStyle;

    internal LayerStyle SurfaceStyle => SixthStyle;

    internal LayerStyle DirectionStyle => SixthStyle;

    /// <summary>
    /// bool_2 and AnimateFlooding both read and write HasPendingEdits, so setting either one sets
    /// the other.
    /// </summary>
    internal bool bool_2
    {
        get { return HasPendingEdits; }
        set { HasPendingEdits = value; }
    }

    internal bool AnimateFlooding
    {
        get { return HasPendingEdits; }
        set { HasPendingEdits = value; }
    }

    internal int int_0
    {
        get { return CurrentMode; }
        set { CurrentMode = value; }
    }

    /// <summary>
    /// PathwayPriority, PathwayTag, RadarLayer, RaingageFile and PlottingPositions are read-only
    /// views of the values that int_0, string_3, string_4, string_5 and tplottingPositions_0 can
    /// set.
    /// </summary>
    internal int PathwayPriority => CurrentMode;

    internal string string_3
    {
        get { return ProfileName; }
        set { ProfileName = value; }
    }

    internal string PathwayTag => ProfileName;

    internal string string_4
    {
        get { return ExportTitle; }
        set { ExportTitle = value; }
    }

    internal string RadarLayer => ExportTitle;

    internal string string_5
    {
        get { return ExportPath; }
        set { ExportPath = value; }
    }

    internal string RaingageFile => ExportPath;

    internal string string_7
    {
        get { return EventFilePath; }
        set { EventFilePath = value; }
    }

    internal FormIDFOptions.TPlottingPositions tplottingPositions_0
    {
        get { return PlottingPosition; }
        set { PlottingPosition = value; }
    }

    internal FormIDFOptions.TPlottingPositions PlottingPositions => PlottingPosition;

    internal void ReadSettings(IniFile ini, string defaultPoiFile) => LoadGeneralSettings(ini, defaultPoiFile);

    /// <summary>
    /// ReadLayers and LoadSettings both call LoadEventFiles; likewise, ApplySettings and ApplyFiles
    /// both call ApplySourceFiles.
    /// </summary>
    internal void ReadLayers(IniFile ini, StringBuilder errors) => LoadEventFiles(ini, errors);

    internal void LoadSettings(IniFile ini, StringBuilder errors) => LoadEventFiles(ini, errors);

    internal void ApplySettings(Dictionary<string, FileType> loadedFiles) => ApplySourceFiles(loadedFiles);

    internal void ApplyFiles(Dictionary<string, FileType> loadedFiles) => ApplySourceFiles(loadedFiles);

    /// <summary>
    /// The page is passed by reference, so SaveFavorite may replace the caller's variable.
    /// </summary>
    internal bool method_21(ref FavoritePage page) => SaveFavorite(ref page);

    /// <summary>
    /// index must be a valid position in PageSlots; the chosen slot writes its own table into
    /// builder.
    /// </summary>
    internal void WritePageTable(int index, StringBuilder builder) => PageSlots[index].WriteTable(builder);
}
