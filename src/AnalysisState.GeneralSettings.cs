using System.Collections.Generic;
using PCSWMM;

/// <summary>
/// The last names under which callers reach the analysis settings: the project file and graph
/// the map and the loader remember, and the settings groups other names stand for.
/// </summary>
internal partial class AnalysisState
{
    /// <summary>
    /// The file the map panel has open for editing; null when none is.
    /// </summary>
    internal string ActiveFilePath;

    /// <summary>
    /// The name of the overview layer as read from the map settings.
    /// </summary>
    internal string OverviewLayerName;

    /// <summary>
    /// The graph selected once the project files are loaded.
    /// </summary>
    internal string GraphName;

    /// <summary>
    /// The EPANET animation style; it starts disabled.
    /// </summary>
    internal LayerStyle EpanetStyle = new LayerStyle("");

    /// <summary>
    /// The map setting "Hide non_SWMM5 layers" is the animation flag that hides the other layers.
    /// </summary>
    internal bool HideNonSwmmLayers
    {
        get { return HideOtherLayers; }
        set { HideOtherLayers = value; }
    }

    /// <summary>
    /// The events analysis settings, stored in their own section of the project file.
    /// </summary>
    internal EventAnalysis2 CalibrationSettings => ExportOptions;

    internal void ReadSection(IniFile ini, string defaultPoiFile) => LoadGeneralSettings(ini, defaultPoiFile);

    internal void Apply(Dictionary<string, FileType> loadedFiles) => ApplySourceFiles(loadedFiles);

    /// <summary>
    /// The event source files read with the project; cleared when the project closes.
    /// </summary>
    internal Dictionary<string, int> Cache => SourceFiles;
}
