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

    internal MeshBuilder gclass323_0 => ChartHost;

    internal RealtimeRunManager gclass136_0 => RealtimeRuns;

    internal ReportManager gclass190_0 => Reports;

    internal RunoffSettings gclass184_0 => Runoff;

    internal LayerExporter Exporter => RenderQueue;

    internal ScenarioChart SourceTracingChart => PatternStore;

    internal DataSourceManager class824_0 => FavoriteStore;

    internal LayerFieldMap[] class826_0 => PageSlots;

    internal Dictionary<int, FavoritePage> dictionary_3 => Favorites;

    internal Dictionary<int, FavoritePage> Entries => Favorites;

    internal Dictionary<string, int> dictionary_7 => SourceFiles;

    internal EventAnalysis2 class702_0 => ExportOptions;

    internal EventAnalysis2 EventAnalysis => ExportOptions;

    internal EventAnalysis2 EventsAnalysis => ExportOptions;

    internal DeriveSettings class842_0
    {
        get { return ReportSink; }
        set { ReportSink = value; }
    }

    internal LayerStyle gclass313_0 => FirstStyle;

    internal LayerStyle SubcatchmentStyle => FirstStyle;

    internal LayerStyle gclass313_1 => SecondStyle;

    internal LayerStyle NodeStyle => SecondStyle;

    internal LayerStyle gclass313_2 => ThirdStyle;

    internal LayerStyle LinkStyle => ThirdStyle;

    internal LayerStyle gclass313_3 => DifferenceStyle;

    internal LayerStyle FloodStructureStyle => DifferenceStyle;

    internal LayerStyle gclass313_4 => FifthStyle;

    internal LayerStyle CellStyle => FifthStyle;

    internal LayerStyle DepthStyle => FifthStyle;

    internal LayerStyle gclass313_5 => SixthStyle;

    internal LayerStyle VelocityStyle => SixthStyle;

    internal LayerStyle SurfaceStyle => SixthStyle;

    internal LayerStyle DirectionStyle => SixthStyle;

    internal bool bool_1 => IsLoaded;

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

    internal bool method_0() => IsModified();

    internal int method_1() => FavoriteCount();

    internal void ReadSettings(IniFile ini, string defaultPoiFile) => LoadGeneralSettings(ini, defaultPoiFile);

    internal void method_5(IniFile ini, StringBuilder errors) => LoadEventFiles(ini, errors);

    internal void ReadLayers(IniFile ini, StringBuilder errors) => LoadEventFiles(ini, errors);

    internal void LoadSettings(IniFile ini, StringBuilder errors) => LoadEventFiles(ini, errors);

    internal void ApplySettings(Dictionary<string, FileType> loadedFiles) => ApplySourceFiles(loadedFiles);

    internal void ApplyFiles(Dictionary<string, FileType> loadedFiles) => ApplySourceFiles(loadedFiles);

    internal List<string> method_9() => GetSourceFileList();

    internal void method_10(FavoritePage page) => AddFavorite(page);

    internal FavoritePage method_11(string title) => FindFavoriteByTitle(title);

    internal void method_12(List<BaseFavorite> target) => CopyFavoritesTo(target);

    internal string method_13() => GetLongestDescription();

    internal void method_14() => ReloadPages();

    internal void method_15(int index) => ResetPage(index);

    internal void method_16(List<FavoritePage> pages) => RemoveFavorites(pages);

    internal void method_17(GalleryDragPanel panel) => LoadFavoritesFromControl(panel);

    internal bool method_21(ref FavoritePage page) => SaveFavorite(ref page);

    internal int method_22() => NextFavoriteId();

    internal void method_23(int index, ScrollableDataGridView grid) => OpenPage(index, grid);

    internal void WritePageTable(int index, StringBuilder builder) => PageSlots[index].WriteTable(builder);

    internal void method_24(int index, ScrollableDataGridView grid, FavoritePage page) => AssignPage(index, grid, page);
}
