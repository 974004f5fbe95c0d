/*
 * Holds per-session analysis state for the main form: settings read from an INI file, layer
 * styles, favorite pages keyed by id, and an array of page slots indexed by object type. The
 * constructor builds every manager and then calls ResetStyles. Reset later restores the styles,
 * filter, source files and favorite store without rebuilding the managers. Favorites come in
 * through AddFavorite, SaveFavorite or LoadFavoritesFromControl and go out through
 * CopyFavoritesTo, while the page-slot methods forward field renames, grid styling and page
 * binding to the LayerFieldMap at a given index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;

internal partial class AnalysisState
{
    private FormMain formMain;

    internal bool HasChanges;

    internal string PoiFilePath;

    internal string FlickrName;

    internal string FlickrTag;

    internal int CurrentMode;

    internal string ProfileName;

    internal string ExportTitle;

    internal string ExportPath;

    internal GClass301 Options;

    internal RealtimeRunManager RealtimeRuns;

    internal TransectManager2 Transects;

    internal ReportManager Reports;

    internal KmlSettings ResultsSnapshot;

    internal MeshBuilder ChartHost;

    internal RunoffSettings Runoff;

    internal ErosionLabels TimeSeriesCache;

    internal MapControl.ArrowSettings MapOptions;

    internal bool IsLoaded;

    internal LayerStyle FirstStyle;

    internal LayerStyle SecondStyle;

    internal LayerStyle ThirdStyle;

    /// <summary>
    /// Counted by IsModified alongside the style flags; Reset sets it back to false.
    /// </summary>
    internal bool HasPendingEdits;

    internal LayerStyle DifferenceStyle;

    internal LayerStyle FifthStyle;

    internal LayerStyle SixthStyle;

    /// <summary>
    /// Recreated by every ResetStyles call; its bool_0 is the last thing IsModified falls back on.
    /// </summary>
    internal ScenarioChart PatternStore;

    /// <summary>
    /// Keys in this and the following name dictionaries compare case-insensitively under the
    /// invariant culture, so names that differ only in case share one entry.
    /// </summary>
    internal Dictionary<string, FavoriteTable> GraphLookup = new Dictionary<string, FavoriteTable>(StringComparer.InvariantCultureIgnoreCase);

    internal Dictionary<string, MapFavorite> ProfileByName = new Dictionary<string, MapFavorite>(StringComparer.InvariantCultureIgnoreCase);

    internal Dictionary<string, GraphFavorite> SeriesByName = new Dictionary<string, GraphFavorite>(StringComparer.InvariantCultureIgnoreCase);

    internal Dictionary<string, bool> FlagByName = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);

    internal Dictionary<string, bool> VisibilityByName = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);

    /// <summary>
    /// Maps each existing event source path to the 1-based number of its PathN key in the Graph
    /// section; filled by LoadEventFiles and emptied by Reset.
    /// </summary>
    internal Dictionary<string, int> SourceFiles = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

    internal Dictionary<int, int> IndexRemap = new Dictionary<int, int>();

    internal DataSourceManager FavoriteStore;

    /// <summary>
    /// One slot per entry of AppConstants.ObjectTypeNames; ReloadPages fills any null slots, and
    /// ResetPage and the rename methods skip null ones.
    /// </summary>
    internal LayerFieldMap[] PageSlots;

    /// <summary>
    /// Favorite pages keyed by FavoriteId; AddFavorite keeps the first page stored for an id and
    /// ignores later ones.
    /// </summary>
    internal Dictionary<int, FavoritePage> Favorites;

    internal LayerExporter RenderQueue;

    internal string ActiveFilter;

    internal string EventFilePath;

    internal FormIDFOptions.TPlottingPositions PlottingPosition;

    internal DeriveSettings ReportSink;

    internal List<string> PendingNames;

    internal List<string> ChainNames;

    internal List<PoiEntry> PointsOfInterest;

    internal EventAnalysis2 ExportOptions;

    /// <summary>
    /// Reports unsaved changes: true as soon as any of the six styles is enabled or edits are
    /// pending, and PatternStore.bool_0 decides only when none of those hold.
    /// </summary>
    internal bool IsModified()
    {
        if (!(FirstStyle.IsEnabled || SecondStyle.IsEnabled || ThirdStyle.IsEnabled || HasPendingEdits || DifferenceStyle.IsEnabled || FifthStyle.IsEnabled || SixthStyle.IsEnabled))
        {
            return PatternStore.bool_0;
        }
        return true;
    }

    internal int FavoriteCount()
    {
        return Favorites.Count;
    }

    internal AnalysisState(FormMain mainForm)
    {
        formMain = mainForm;
        Options = new GClass301();
        RealtimeRuns = new RealtimeRunManager(mainForm);
        Transects = new TransectManager2(mainForm);
        Reports = new ReportManager();
        ResultsSnapshot = new KmlSettings();
        ChartHost = new MeshBuilder(mainForm);
        TimeSeriesCache = new ErosionLabels(null);
        Runoff = new RunoffSettings(mainForm);
        MapOptions = new MapControl.ArrowSettings();
        RenderQueue = new LayerExporter();
        FavoriteStore = new DataSourceManager();
        Favorites = new Dictionary<int, FavoritePage>();
        // Sized from AppConstants.ObjectTypeNames so that slot i lines up with object type i; the
        // slots themselves stay null until ReloadPages creates them.
        PageSlots = new LayerFieldMap[AppConstants.ObjectTypeNames.Length];
        PendingNames = new List<string>();
        ChainNames = new List<string>();
        PointsOfInterest = new List<PoiEntry>();
        ReportSink = new DeriveSettings(null);
        ExportOptions = new EventAnalysis2();
        // The styles start blank as after a close, so a project opened first (from the command
        // line or a script) can save them.
        ResetStyles();
    }

    /// <summary>
    /// Clears project-specific state while keeping the managers and the Favorites dictionary; only
    /// the results snapshot and styles are replaced with new objects.
    /// </summary>
    internal void Reset()
    {
        ResultsSnapshot = new KmlSettings();
        ResetStyles();
        HasPendingEdits = false;
        ActiveFilter = null;
        SourceFiles.Clear();
        EventFilePath = null;
        FavoriteStore.ClearAll();
    }

    /// <summary>
    /// Gives every style a fresh LayerStyle and replaces PatternStore, so IsModified reads the
    /// flags of new objects afterwards.
    /// </summary>
    internal void ResetStyles()
    {
        FirstStyle = new LayerStyle("");
        SecondStyle = new LayerStyle("");
        ThirdStyle = new LayerStyle("");
        FifthStyle = new LayerStyle("");
        SixthStyle = new LayerStyle("");
        // The difference style alone starts preset as a two-range green, yellow and red ramp; its
        // string fields Threshold and Note carry the same values as the numeric Scale and Offset.
        DifferenceStyle = new LayerStyle("")
        {
            Threshold = "0",
            Scale = 0.0,
            Note = "-0.5",
            Offset = -0.5,
            IsTwoRange = true,
            UseSizeScaling = true,
            StartColor = Color.Green,
            MidColor = Color.Yellow,
            EndColor = Color.Red
        };
        PatternStore = new ScenarioChart();
    }

    /// <summary>
    /// Reads three General-section keys, passing defaultPoiFile as the default for the POI path and
    /// empty strings for the other two.
    /// </summary>
    internal void LoadGeneralSettings(IniFile ini, string defaultPoiFile)
    {
        PoiFilePath = ini.ReadSetting("General", "POI file", defaultPoiFile);
        FlickrName = ini.ReadSetting("General", "Flickr Name", "");
        FlickrTag = ini.ReadSetting("General", "Flickr Tag", "");
    }

    /// <summary>
    /// Scans numbered Path1, Path2 and so on in the Graph section until the first empty key, so a
    /// gap in the numbering ends the scan even if higher keys exist.
    /// </summary>
    internal void LoadEventFiles(IniFile ini, StringBuilder errors)
    {
        EventFilePath = ini.ReadSetting("General", "Event File", "");
        ReadPlottingPosition((string key, string defaultValue) => ini.ReadSetting("Graph", key, defaultValue));
        SourceFiles.Clear();
        int keyNumber = 0;
        while (true)
        {
            string value = $"Path{keyNumber + 1}";
            string path = ini.ReadSetting("Graph", value, "");
            // Advanced before the checks, so the number stored with a path is its key's 1-based
            // number: a path found under Path3 is stored with 3.
            keyNumber++;
            if (string.IsNullOrEmpty(path))
            {
                break;
            }
            // Trimmed before the duplicate check; because the dictionary ignores case, "C:\A.txt"
            // and " c:\a.txt" count as one path and keep the first key's number.
            path = path.Trim();
            if (SourceFiles.ContainsKey(path))
            {
                continue;
            }
            // Missing files are left out; when errors is not null each one is reported through a
            // localized format string filled with the path.
            if (!File.Exists(path))
            {
                if (errors != null)
                {
                    errors.AppendLine(string.Format(Localizer2.GetLocalizedString("376") + "\r\n", path));
                }
            }
            else
            {
                SourceFiles.Add(path, keyNumber);
            }
        }
    }

    /// <summary>
    /// Replays the model bridge's source files into the graph: files present in loadedFiles are
    /// added to the context list and passed to method_96, others go to method_89. Progress advances
    /// only on the method_89 branch, so with 5 files of which 2 are preloaded the bar is sized 5
    /// but stepped only to 3.
    /// </summary>
    internal void ApplySourceFiles(Dictionary<string, FileType> loadedFiles)
    {
        if (formMain.ModelBridge.SourceFiles.Count <= 0)
        {
            return;
        }
        int step = 1;
        formMain.SetProgressBar(Localizer2.GetLocalizedString("2583"), formMain.ModelBridge.SourceFiles.Count);
        foreach (string key in formMain.ModelBridge.SourceFiles.Keys)
        {
            if (loadedFiles != null && loadedFiles.ContainsKey(key))
            {
                loadedFiles.TryGetValue(key, out var value);
                formMain.GetContext().list_0.Add(value);
                formMain.Graph.method_96(formMain.Graph.class194_0, value, true);
                continue;
            }
            formMain.Graph.method_89(key, false);
            formMain.Step(step);
            step++;
        }
        formMain.CloseBar();
    }

    /// <summary>
    /// Takes a reader delegate so the same parsing can run against any settings source;
    /// LoadEventFiles binds it to the Graph section, with Gringorten's name as the default.
    /// </summary>
    internal void ReadPlottingPosition(Func<string, string, string> readSetting)
    {
        PlottingPosition = ParsePlottingPosition(readSetting("Plotting Position", FormIDFOptions.TPlottingPositions.Gringorten.ToString()));
    }

    /// <summary>
    /// Enum.Parse here is case-sensitive and also accepts numeric strings; any value it rejects,
    /// including null or empty text, falls back to Gringorten.
    /// </summary>
    internal FormIDFOptions.TPlottingPositions ParsePlottingPosition(string value)
    {
        try
        {
            return (FormIDFOptions.TPlottingPositions)Enum.Parse(typeof(FormIDFOptions.TPlottingPositions), value);
        }
        catch
        {
            return FormIDFOptions.TPlottingPositions.Gringorten;
        }
    }

    /// <summary>
    /// Copies the keys of the model bridge's source files, not this object's SourceFiles, into a
    /// new list the caller may change freely.
    /// </summary>
    internal List<string> GetSourceFileList()
    {
        List<string> paths = new List<string>();
        foreach (string key in formMain.ModelBridge.SourceFiles.Keys)
        {
            paths.Add(key);
        }
        return paths;
    }

    internal void AddFavorite(FavoritePage page)
    {
        if (page != null && !Favorites.ContainsKey(page.FavoriteId))
        {
            Favorites.Add(page.FavoriteId, page);
        }
    }

    /// <summary>
    /// Linear scan that returns the first favorite whose title matches under
    /// EqualsIgnoreCaseTrimmed, or null when none does.
    /// </summary>
    internal FavoritePage FindFavoriteByTitle(string title)
    {
        foreach (FavoritePage value in Favorites.Values)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(value.Title, title))
            {
                return value;
            }
        }
        return null;
    }

    internal void CopyFavoritesTo(List<BaseFavorite> target)
    {
        if (Favorites.Count > 0)
        {
            target.AddRange(Favorites.Values);
        }
    }

    /// <summary>
    /// Starts from the GIS table view model's description and switches only to a strictly longer
    /// favorite description, so on equal lengths the earlier candidate stays. Example: current
    /// "abc" with favorites "abcd" and "wxyz" returns "abcd".
    /// </summary>
    internal string GetLongestDescription()
    {
        string currentDescription = AppContext.MainForm.GIStable.GetViewModel().Description;
        foreach (FavoritePage value in Favorites.Values)
        {
            if (value.Description.Length > currentDescription.Length)
            {
                currentDescription = value.Description;
            }
        }
        return currentDescription;
    }

    /// <summary>
    /// Empties Favorites first, then makes sure every slot exists and rebuilds its fields.
    /// </summary>
    internal void ReloadPages()
    {
        Favorites.Clear();
        for (int i = 0; i < PageSlots.Length; i++)
        {
            if (PageSlots[i] == null)
            {
                // The new map receives its slot index, which matches the object type index
                // PageSlots was sized from.
                PageSlots[i] = new LayerFieldMap(i);
            }
            PageSlots[i].RebuildFields();
        }
    }

    /// <summary>
    /// Null slots are skipped, and any exception from SyncFields or from an out-of-range index is
    /// discarded, leaving the slot as it was.
    /// </summary>
    internal void ResetPage(int index)
    {
        try
        {
            PageSlots[index]?.SyncFields();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Drops the pages from Favorites by id and then from every slot; the slot loop does not skip
    /// null entries, so it relies on ReloadPages having filled them all.
    /// </summary>
    internal void RemoveFavorites(List<FavoritePage> pages)
    {
        for (int i = 0; i < pages.Count; i++)
        {
            if (Favorites.ContainsKey(pages[i].FavoriteId))
            {
                Favorites.Remove(pages[i].FavoriteId);
            }
        }
        for (int j = 0; j < PageSlots.Length; j++)
        {
            PageSlots[j].RemovePages(pages);
        }
    }

    /// <summary>
    /// Rebuilds Favorites from the gallery items starting at index 1, so the first item is not
    /// read; each later item's label Tag must hold a FavoritePage or the cast throws.
    /// </summary>
    internal void LoadFavoritesFromControl(GalleryDragPanel panel)
    {
        Favorites.Clear();
        for (int i = 1; i < panel.Items.Count; i++)
        {
            FavoritePage page = (FavoritePage)panel.Items[i].Label.Tag;
            AddFavorite(page);
        }
        formMain.gclass1_0.method_115();
    }

    /// <summary>
    /// Renames fields in the slots whose indices method_138 returns; out-of-range indices and null
    /// slots are ignored, and a null or empty override map does nothing.
    /// </summary>
    internal void ApplyOverridesToSelection(Dictionary<string, string> overrides)
    {
        if (overrides == null || overrides.Count == 0)
        {
            return;
        }
        List<int> list = formMain.MapPanel.method_138();
        foreach (int item in list)
        {
            if (item >= 0 && item < PageSlots.Length)
            {
                PageSlots[item]?.RenameFields(overrides);
            }
        }
    }

    /// <summary>
    /// Same as ApplyOverridesToSelection, except the slot indices come from method_141.
    /// </summary>
    internal void ApplyOverridesToVisible(Dictionary<string, string> overrides)
    {
        if (overrides == null || overrides.Count == 0)
        {
            return;
        }
        List<int> list = formMain.MapPanel.method_141();
        foreach (int item in list)
        {
            if (item >= 0 && item < PageSlots.Length)
            {
                PageSlots[item]?.RenameFields(overrides);
            }
        }
    }

    /// <summary>
    /// Renames fields only in slot 0, and only while IsSwmmEngine is true.
    /// </summary>
    internal void ApplyOverridesToMain(Dictionary<string, string> overrides)
    {
        if (overrides != null && overrides.Count != 0 && formMain.IsSwmmEngine())
        {
            PageSlots[0]?.RenameFields(overrides);
        }
    }

    /// <summary>
    /// Saves by title. When a favorite with the same title exists, the user is asked whether to
    /// overwrite it; on Yes only its description and color are updated. A new title gets the lowest
    /// free id. Returns false for a null page or a declined overwrite.
    /// </summary>
    internal bool SaveFavorite(ref FavoritePage page)
    {
        if (page == null)
        {
            return false;
        }
        FavoritePage existing = FindFavoriteByTitle(page.Title);
        if (existing != null)
        {
            if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("9523"), page.Title) + "\r\n\r\n" + Localizer2.GetLocalizedString("4542"), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
            {
                return false;
            }
            existing.Description = page.Description;
            existing.Color = page.Color;
            // Through ref, the caller's variable now points at the stored page, so later edits
            // change the stored favorite rather than the discarded copy.
            page = existing;
        }
        else
        {
            page.FavoriteId = NextFavoriteId();
            AddFavorite(page);
        }
        formMain.gclass1_0.method_115();
        return true;
    }

    /// <summary>
    /// Checks ids against formMain.ModelBridge.Favorites, not this object's Favorites, and returns
    /// the smallest free positive id: with 1, 2 and 4 taken it returns 3.
    /// </summary>
    internal int NextFavoriteId()
    {
        int id = 1;
        while (formMain.ModelBridge.Favorites.ContainsKey(id))
        {
            id++;
        }
        return id;
    }

    /// <summary>
    /// Creates or clears the shared static page cache before styling the grid; AssignPage adds to
    /// this cache, so with a non-null page it would fail while the cache is still null.
    /// </summary>
    internal void OpenPage(int index, ScrollableDataGridView grid)
    {
        if (DataSourceManager.pageCache == null)
        {
            DataSourceManager.pageCache = new Dictionary<int, FavoritePage>();
        }
        else
        {
            DataSourceManager.pageCache.Clear();
        }
        PageSlots[index].ApplyColumnStyles(grid);
    }

    /// <summary>
    /// The page goes to ApplySelectedCells even when null, but only a non-null page is cached, and
    /// only once per FavoriteId.
    /// </summary>
    internal void AssignPage(int index, ScrollableDataGridView grid, FavoritePage page)
    {
        PageSlots[index].ApplySelectedCells(grid, page);
        if (page != null && !DataSourceManager.pageCache.ContainsKey(page.FavoriteId))
        {
            DataSourceManager.pageCache.Add(page.FavoriteId, page);
        }
    }

    /// <summary>
    /// A null page is ignored; otherwise the slot's BindPage receives the old name, the new name
    /// and the page.
    /// </summary>
    internal void UpdatePage(int index, string oldName, string newName, FavoritePage page)
    {
        if (page != null)
        {
            PageSlots[index].BindPage(oldName, newName, page);
        }
    }
}
