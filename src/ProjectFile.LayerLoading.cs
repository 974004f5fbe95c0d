/*
 * Restores a project's map state from its settings file: layers, the recent layer list, the
 * visible extent and a set of general values. It also shows the task dialogs that ask about
 * saving, removing or opening files. ReadLayerEntries reads the "Layers" section one line at a
 * time and sorts each entry into one of four kinds: an extended definition, a file geodatabase
 * path, a GeoPackage path or a plain path. Each entry is then either opened in the main form's
 * viewer or only collected as a LayerSource. A caller-supplied dictionary of GeoPackage files
 * travels through the load context into ResolveFgdbLayer and PrepareLayerFile, and entries are
 * removed from it or blanked as layers claim them. Recent layer paths accumulate in LayerPaths,
 * filled by LoadRecentLayers and OpenSavedLayers and extended one path at a time by
 * AddRecentLayer. The visible extent is saved and restored through caller-supplied read and write
 * delegates under the four extent keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// Project file.
/// </summary>
public partial class ProjectFile
{
    /// <summary>
    /// Load layers that are stored in Layers.
    /// </summary>
    /// <param name="openLayers">Open the layers in the map viewer; otherwise only list their sources.</param>
    /// <param name="iniFile">Project settings file.</param>
    /// <param name="project">The project.</param>
    /// <param name="gpkgFiles">Dictionary of gpkg files to potentially delete orphaned layers</param>
    /// <param name="errors">Errors.</param>
    /// <param name="hasFgdbLayers">If any layers are stored in a file geodatabase.</param>
    internal static List<LayerSource> ReadLayerEntries(bool openLayers, IniFile iniFile, ProjectFile project, Dictionary<string, string> gpkgFiles, StringBuilder errors, out bool hasFgdbLayers)
    {
        // The context bundles the unclaimed GeoPackage dictionary, the viewer and the parser so
        // ReleaseOpenLayer can read and change them through a single ref argument; its fields are
        // assigned one by one below, so each must be set before the context is passed on.
        ProjectFile.LayerLoadContext2 ext;
        ext.unclaimedGeoPackages = gpkgFiles;
        int separatorIndex;
        string sourcePath;
        List<LayerSource> sources = new List<LayerSource>();
        char separator = '=';
        FormMain form = AppContext.MainForm;
        ext.viewer = form.tgis_ViewerWnd_0;
        // Remembers every entry (or, for GeoPackage paths in listing mode, every resolved file
        // path) case-insensitively together with the index where it was first seen, so repeated
        // lines in the section are processed only once.
        Dictionary<string, int> added = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        // Inverse of gpkgFiles: maps each value back to its key, compared without regard to case.
        Dictionary<string, string> gpkgByLayer = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        hasFgdbLayers = false;
        ext.layerParser = new ExternalLayerParser();
        // When two keys share one value, only the first key met in enumeration order is kept; the
        // ContainsKey check stops Add from throwing on the duplicate. Example: {"a.gpkg":"X",
        // "b.gpkg":"X"} gives {"X":"a.gpkg"}.
        foreach (KeyValuePair<string, string> entry in ext.unclaimedGeoPackages)
        {
            if (!gpkgByLayer.ContainsKey(entry.Value))
            {
                gpkgByLayer.Add(entry.Value, entry.Key);
            }
        }

        // A missing section yields an empty list instead of null, so the default entries below can
        // still be appended.
        List<string> entries = iniFile.ReadSectionLines("Layers", 327670L) ?? new List<string>();
        if (entries == null || entries.Count == 0)
        {
            // With no stored layers and a SWMM engine, ten default entries are built from
            // ObjectTypeNames in the order 0, then 9 down to 1. Each gets a "Layer=" prefix so it
            // passes through the same separator stripping as a stored line.
            if (form.IsSwmmEngine())
            {
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[0]);
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[9]);
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[8]);
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[7]);
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[6]);
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[5]);
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[4]);
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[3]);
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[2]);
                entries.Add("Layer=" + AppConstants.ObjectTypeNames[1]);
            }
            else if (project != null)
            {
                // Without a SWMM engine, a message is shown only when a project is given; the loop
                // then has nothing to process and an empty list is returned.
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2580"), MessageBoxIcon.Hand);
            }
        }

        if (openLayers)
        {
            // The progress bar exists only when layers are being opened, and its maximum is the
            // number of entries, including any defaults added above.
            form.SetProgressBar(Localizer2.GetLocalizedString("2228") + "...", entries.Count);
        }

        for (int i = 0; i < entries.Count; i++)
        {
            string rawEntry = entries[i];
            try
            {
                // Keeps only the text after the first '='. A line with no '=' or one starting with
                // '=' is used whole. Example: "Layer=C:\maps\roads.shp" becomes
                // "C:\maps\roads.shp".
                separatorIndex = rawEntry.IndexOf(separator);
                if (separatorIndex > 0)
                {
                    rawEntry = rawEntry.Substring(separatorIndex + 1);
                }

                // Entries containing "<---->" are extended layer definitions handled by the
                // parser. Every path through this block ends in continue, so these entries never
                // reach the prefix or plain-path handling below.
                if (rawEntry.Contains("<---->"))
                {
                    if (openLayers)
                    {
                        string definition = rawEntry;
                        // Clearing rawEntry means progress text is shown only when a layer was
                        // actually created and its caption taken as the display text.
                        rawEntry = null;
                        if (ext.layerParser.TryParse(definition))
                        {
                            // For a GeoPackage definition, while unclaimed GeoPackages remain, a
                            // layer of the same name already in the viewer, or a known layer name,
                            // is first offered to ReleaseOpenLayer before any new layer is
                            // created.
                            if (ext.unclaimedGeoPackages != null && ext.unclaimedGeoPackages.Count > 0 && ext.layerParser.Format == "GPKG")
                            {
                                TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(ext.viewer, ext.layerParser.Name);
                                if (layer != null || form.IsKnownLayerName(ext.layerParser.Name))
                                {
                                    string prefix = ext.layerParser.GetParentPath();
                                    // When ReleaseOpenLayer handles the layer already in the viewer, the
                                    // entry is skipped. Otherwise the same name with the prefix
                                    // from method_5 is tried next.
                                    if (ReleaseOpenLayer(layer, ref ext))
                                    {
                                        continue;
                                    }

                                    if (!string.IsNullOrEmpty(prefix))
                                    {
                                        layer = VectorLayerExtensions.FindLayerByName(ext.viewer, prefix + ext.layerParser.Name);
                                        if (layer != null && ReleaseOpenLayer(layer, ref ext))
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }

                            // A created layer's caption replaces the entry text for the progress
                            // message; if CreateLayer returns null, no progress text is shown for
                            // this entry.
                            if (ext.layerParser.CreateLayer() != null)
                            {
                                rawEntry = ext.layerParser.Caption;
                            }
                        }

                        if (rawEntry != null)
                        {
                            form.UpdateProgressTextAndValue(string.Format(Localizer2.GetLocalizedString("2581"), rawEntry), i);
                        }
                    }
                    else if (ext.layerParser.TryParse(rawEntry) && ext.layerParser.Format == "GPKG" && !string.IsNullOrEmpty(ext.layerParser.Path) && File.Exists(ext.layerParser.Path))
                    {
                        // In listing mode, only GeoPackage definitions whose file exists are
                        // listed. The whole definition text is the duplicate key, so an identical
                        // repeated line is skipped.
                        if (added.ContainsKey(rawEntry))
                        {
                            continue;
                        }

                        added.Add(rawEntry, i);
                        sources.Add(new LayerSource(ext.layerParser.Path, rawEntry));
                    }

                    continue;
                }

                // hasFgdbLayers is set whether or not layers are opened, but in listing mode
                // nothing is added to the returned sources for these entries.
                if (rawEntry.StartsWith(FgdbPrefix))
                {
                    hasFgdbLayers = true;
                    if (openLayers)
                    {
                        // ResolveFgdbLayer returns the layer name, or null when the entry has no
                        // layer marker after its start; null suppresses the progress update.
                        rawEntry = ResolveFgdbLayer(rawEntry, ext.unclaimedGeoPackages);
                        if (rawEntry != null)
                        {
                            form.UpdateProgressTextAndValue(string.Format(Localizer2.GetLocalizedString("2581"), rawEntry), i);
                        }
                    }

                    continue;
                }

                // GeoPackage paths are split into a file path and a layer name, with relative
                // paths resolved against project.BaseDirectory, so this branch needs a non-null
                // project.
                if (rawEntry.StartsWith(GpkgPrefix))
                {
                    string layerName;
                    SplitGpkgPath(rawEntry, project.BaseDirectory, out sourcePath, out layerName);
                    // sourcePath stays null when the layer marker is missing, and such an entry is
                    // skipped without an error.
                    if (sourcePath != null)
                    {
                        if (openLayers)
                        {
                            GpkgLayerImporter.OpenGpkgLayer(sourcePath, layerName, null);
                            if (rawEntry != null)
                            {
                                form.UpdateProgressTextAndValue(string.Format(Localizer2.GetLocalizedString("2581"), rawEntry), i);
                            }
                        }
                        else
                        {
                            // In listing mode, duplicates are judged by the resolved file path, so
                            // several layers from one GeoPackage file yield a single LayerSource
                            // carrying the first entry's text. Example: entries for layers A and B
                            // in C:\p\d.gpkg list only the entry for A.
                            if (added.ContainsKey(sourcePath))
                            {
                                continue;
                            }

                            added.Add(sourcePath, i);
                            sources.Add(new LayerSource(sourcePath, rawEntry));
                        }
                    }

                    continue;
                }

                // Plain entries are deduplicated by their full text, without regard to case.
                if (added.ContainsKey(rawEntry))
                {
                    continue;
                }

                added.Add(rawEntry, i);
                // An entry that is itself a key of the unclaimed GeoPackage dictionary is claimed
                // by removing the key; no file is prepared or listed for it, though the progress
                // bar still advances.
                if (ext.unclaimedGeoPackages.ContainsKey(rawEntry))
                {
                    ext.unclaimedGeoPackages.Remove(rawEntry);
                }
                else if (!openLayers)
                {
                    // In listing mode, PrepareLayerFile receives no viewer, and its returned path
                    // is paired with the entry text.
                    sourcePath = PrepareLayerFile(null, rawEntry, errors, project, ext.unclaimedGeoPackages, gpkgByLayer);
                    sources.Add(new LayerSource(sourcePath, rawEntry));
                }
                else
                {
                    // When opening, the viewer is passed and the returned path is not used.
                    PrepareLayerFile(ext.viewer, rawEntry, errors, project, ext.unclaimedGeoPackages, gpkgByLayer);
                }

                if (openLayers)
                {
                    // The progress text shows the file name without extension, and the value is i
                    // + 1, while the other branches report i.
                    form.UpdateProgressTextAndValue(string.Format(Localizer2.GetLocalizedString("2581"), Path.GetFileNameWithoutExtension(rawEntry)), i + 1);
                }
            }
            catch (Exception ex)
            {
                // UnauthorizedAccessException ends the whole load, carrying the failing entry in
                // Source. Every other exception is appended to errors with the entry text and its
                // details, and the loop moves on to the next entry.
                if (ex is UnauthorizedAccessException)
                {
                    ex.Source = rawEntry;
                    throw ex;
                }

                errors.AppendLine(rawEntry + "\r\n\t" + AppHelpers.GetExceptionDetails(ex) + " (Example.OpenLayers)");
            }
        }

        // Entries are added to sources only when openLayers is false, so in opening mode the
        // returned list is always empty.
        return sources;
    }

    /// <summary>
    /// For SWMM or EPANET engines, walks the form's layer names and asks the layer synchronizer to
    /// add each one the viewer does not hold, by that name's index; the engine check picks
    /// AddEpanetLayer or AddSwmmLayer. Other engines are left untouched.
    /// </summary>
    private static void RegisterMissingLayers(IGIS_Viewer viewer, FormMain form)
    {
        if (form.IsSwmmEngine() || form.IsEpanetEngine())
        {
            string[] layerNames = form.GetLayerNames();
            for (int i = 0; i < layerNames.Length; i++)
            {
                if (((TGIS_LayerVector)viewer.Get(layerNames[i])) == null)
                {
                    if (form.IsEpanetEngine())
                    {
                        form.LayerSynchronizer.AddEpanetLayer(form.GetLayerNameIndex(layerNames[i]));
                    }
                    else if (form.IsSwmmEngine())
                    {
                        form.LayerSynchronizer.AddSwmmLayer(form.GetLayerNameIndex(layerNames[i]));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each bound is read with the current extent's value as its default, and a value that does not
    /// parse becomes zero. The stored extent is applied only when its width and height are both
    /// positive; otherwise the viewer zooms to full extent. Example: XMin 0, XMax 100, YMin 50,
    /// YMax 50 has zero height and falls back to FullExtent.
    /// </summary>
    private static void RestoreVisibleExtent(IGIS_Viewer viewer, Func<string, string, string> readValue)
    {
        TGIS_Extent extent = viewer.VisibleExtent;
        extent.XMax = AppHelpers.ParseDoubleOrZero(readValue(ExtentXMaxKey, viewer.VisibleExtent.XMax.ToString() ?? ""));
        extent.XMin = AppHelpers.ParseDoubleOrZero(readValue(ExtentXMinKey, viewer.VisibleExtent.XMin.ToString() ?? ""));
        extent.YMax = AppHelpers.ParseDoubleOrZero(readValue(ExtentYMaxKey, viewer.VisibleExtent.YMax.ToString() ?? ""));
        extent.YMin = AppHelpers.ParseDoubleOrZero(readValue(ExtentYMinKey, viewer.VisibleExtent.YMin.ToString() ?? ""));
        if (extent.XMax > extent.XMin && extent.YMax > extent.YMin)
        {
            viewer.VisibleExtent = extent;
        }
        else
        {
            viewer.FullExtent();
        }
    }

    /// <summary>
    /// When the viewer has a coordinate system that differs from the given one, the extent is
    /// converted first, so the stored numbers are always expressed in coordinateSystem.
    /// </summary>
    private static void SaveVisibleExtent(IGIS_Viewer viewer, TGIS_CSCoordinateSystem coordinateSystem, Action<string, string> writeValue)
    {
        TGIS_Extent extent = viewer.VisibleExtent;
        if (viewer.CS != null && !viewer.CS.IsSame(coordinateSystem))
        {
            extent = viewer.CS.ExtentToCS(coordinateSystem, extent);
        }

        writeValue(ExtentXMaxKey, extent.XMax.ToString() ?? "");
        writeValue(ExtentXMinKey, extent.XMin.ToString() ?? "");
        writeValue(ExtentYMaxKey, extent.YMax.ToString() ?? "");
        writeValue(ExtentYMinKey, extent.YMin.ToString() ?? "");
    }

    /// <summary>
    /// Each line is split on every '=', and only lines with exactly one '=' are used;
    /// "L1=C:\a=b.shp" gives three parts and is dropped. Extended definitions are added unchecked,
    /// while other paths must pass IsValidLayerPath. Nothing is compared with paths already in
    /// LayerPaths.
    /// </summary>
    private void LoadRecentLayers(IniFile iniFile)
    {
        char[] separator = new char[1] { '=' };
        List<string> lines = iniFile.ReadSectionLines("RecentLayers", 327670L);
        if (lines != null)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string entry = lines[i];
                string[] parts = entry.Split(separator);
                if (parts.Length == 2)
                {
                    entry = parts[1];
                    if (entry.Contains("<---->"))
                    {
                        LayerPaths.Add(entry);
                        continue;
                    }

                    if (!string.IsNullOrEmpty(entry) && IsValidLayerPath(entry))
                    {
                        LayerPaths.Add(entry);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens a file geodatabase layer from an extended layer path, reusing a layer already open from the same geodatabase.
    /// </summary>
    /// <param name="layerPath">The extended layer path.</param>
    /// <param name="gpkgFiles">List of gpkg folders with deleted layers when populating layers</param>
    /// <returns>The layer name, or null if the path names no layer.</returns>
    private static string ResolveFgdbLayer(string layerPath, Dictionary<string, string> gpkgFiles)
    {
        // A marker that is missing (-1) or at position 0 means there is no path before the layer
        // name, so nothing is opened. Example: FgdbPrefix + @"C:\d.gdb" + LyrPrefix + "Roads"
        // gives layerPath @"C:\d.gdb" and layerName "Roads".
        int index = layerPath.IndexOf(LyrPrefix);
        if (index <= 0)
        {
            return null;
        }

        string layerName = layerPath.Substring(index + LyrPrefix.Length);
        layerPath = layerPath.Substring(0, index);
        layerPath = layerPath.Substring(FgdbPrefix.Length);
        // The viewer is checked for an existing layer only while gpkgFiles has entries. If that
        // layer is a file geodatabase layer from the same path, and the path is a key, the key's
        // value is blanked and the open layer is kept. Any other layer of that name is deleted
        // before reopening.
        if (gpkgFiles != null && gpkgFiles.Count > 0)
        {
            TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
            object layer = viewer.Get(layerName);
            if (layer != null)
            {
                TGIS_LayerFGDB fgdbLayer = layer as TGIS_LayerFGDB;
                if (fgdbLayer != null && gpkgFiles.ContainsKey(layerPath) && AppHelpers.EqualsIgnoreCaseTrimmed(fgdbLayer.Path, layerPath))
                {
                    gpkgFiles[layerPath] = string.Empty;
                    return layerName;
                }

                viewer.Delete(layerName);
            }
        }

        // Reached when there is nothing to reuse; the layer is opened from the geodatabase under
        // its name, and that name is returned.
        FileGdbLayerLoader.OpenLayer(layerPath, layerName);
        return layerName;
    }

    /// <summary>
    /// Takes a extended layer path and converts back into layer path.
    /// </summary>
    /// <param name="extendedPath">The extended layer path.</param>
    /// <param name="baseDirectory">The directory that relative paths start from.</param>
    /// <param name="layerPath">The layer path.</param>
    /// <param name="layerName">The layer name.</param>
    internal static void SplitGpkgPath(string extendedPath, string baseDirectory, out string layerPath, out string layerName)
    {
        // Both outputs stay null unless "<lyr:>" appears after the start. The "<GPKG:>" prefix is
        // removed by its length alone, so extendedPath must begin with it.
        layerPath = (layerName = null);
        int index = extendedPath.IndexOf("<lyr:>");
        if (index > 0)
        {
            layerName = extendedPath.Substring(index + "<lyr:>".Length);
            extendedPath = extendedPath.Substring(0, index);
            extendedPath = extendedPath.Substring("<GPKG:>".Length);

            // Directory.Exists resolves a relative directory against the process working
            // directory; when that fails, or the path has no directory part, the path is joined to
            // baseDirectory. Example: "<GPKG:>a.gpkg<lyr:>Roads" with base C:\proj gives
            // C:\proj\a.gpkg and "Roads". Path.Combine returns a rooted second argument unchanged.
            if (!Directory.Exists(Path.GetDirectoryName(extendedPath)))
            {
                extendedPath = Path.Combine(baseDirectory, extendedPath);
            }

            layerPath = extendedPath;
        }
    }

    internal static bool IsValidLayerPath(string path)
    {
        PathExistenceChecker checker = new PathExistenceChecker();
        checker.LayerPath = path;

        if (string.IsNullOrEmpty(checker.LayerPath))
        {
            return false;
        }

        // For a path like "C:\x.shp" whose one-letter drive is a key of FileIndexByPath, existence
        // is checked directly with File.Exists on the calling thread.
        if (FileIndexByPath != null && checker.LayerPath.Length > 2 && checker.LayerPath[1] == ':')
        {
            string drive = checker.LayerPath.Substring(0, 1);
            if (FileIndexByPath.ContainsKey(drive))
            {
                return File.Exists(checker.LayerPath);
            }
        }

        // Every other path is checked on a background task. Waiting at most MinValidYear means an
        // unreachable location counts as invalid instead of blocking longer; a timed-out task
        // keeps running and its result is ignored.
        Task<bool> task = new Task<bool>(checker.PathExists);
        task.Start();

        return task.Wait(MinValidYear) && task.Result;
    }

    /// <summary>
    /// Opens the layers listed in the project settings file.
    /// </summary>
    private bool OpenSavedLayers()
    {
        // Opening runs in two passes: recent paths are read first, then MigrateShapefiles, then
        // the numbered Layer sections.
        int keyNumber;
        string layerPath;
        IniFile iniFile = new IniFile(IniFilePath);
        string section = "RecentLayers";
        keyNumber = 0;
        // Keys are numbered from 1 and read until the first empty value, so a gap at key 3 hides
        // keys 4 and beyond.
        while (true)
        {
            keyNumber++;
            layerPath = iniFile.ReadOrEmpty(section, LayerKeyPrefix + keyNumber.ToString());
            if (layerPath == null || layerPath == "")
            {
                break;
            }

            LayerPaths.Add(layerPath);
        }

        // If migration fails, false is returned before any layer is opened, but the recent paths
        // read above stay in LayerPaths.
        if (!MigrateShapefiles())
        {
            return false;
        }

        TGIS_Layer layer;
        List<string> missingFiles = new List<string>();
        bool missing = false;
        keyNumber = 0;
        // The bar's maximum is fixed at 10, and values for later layers are clamped to 10 below.
        mainForm.SetProgressBar(Localizer2.GetLocalizedString("2228") + "...", 10);
        while (true)
        {
            section = string.Format("Layer{0}", keyNumber + 1);
            layerPath = iniFile.ReadSetting(section, "Path", "").Trim();
            string name = Path.GetFileNameWithoutExtension(layerPath);
            // When the file name matches one of ObjectTypeKeys, ignoring case, the first six
            // characters of the path are dropped; only the first match is applied.
            for (int i = 0; i < AppConstants.ObjectTypeKeys.Length; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(name, AppConstants.ObjectTypeKeys[i]))
                {
                    layerPath = layerPath.Substring(6);
                    break;
                }
            }

            // Known layer names are looked up under LayerDirectory rather than at the stored path.
            if (mainForm.IsKnownLayerName(Path.GetFileNameWithoutExtension(layerPath)))
            {
                layerPath = LayerDirectory + "\\" + layerPath;
            }

            // An empty Path does not end the scan while keyNumber is 10 or less, so sections
            // Layer1 through Layer11 are always probed. From Layer12 on, the first empty Path
            // stops the loop.
            if (layerPath != null && !(layerPath == ""))
            {
                // A missing file is added to the message list and skipped, and the key number
                // still advances.
                if (!File.Exists(layerPath))
                {
                    missing = true;
                    missingFiles.Add(string.Format(Localizer2.GetLocalizedString("376") + "\r\n", layerPath));
                    keyNumber++;
                    continue;
                }

                try
                {
                    // The layer is named after its file name without extension, and its saved
                    // configuration is read before it is added to the map.
                    layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(layerPath), layerPath);
                    layer.ReadConfig();
                    if (keyNumber < 10)
                    {
                        mainForm.UpdateProgressTextAndValue(string.Format(Localizer2.GetLocalizedString("2581"), layer.Name), keyNumber);
                    }
                    else
                    {
                        mainForm.UpdateProgressTextAndValue(string.Format(Localizer2.GetLocalizedString("2581"), layer.Name), 10);
                    }

                    mainForm.AddLayerWithRefresh(layer, false);
                    // IndexOf is case-sensitive here, unlike AddRecentLayer, so the same path in
                    // different case can be added twice.
                    if (!mainForm.IsKnownLayerName(layer.Name) && LayerPaths.IndexOf(layer.Path) < 0)
                    {
                        LayerPaths.Add(layer.Path);
                    }

                    if (layer is TGIS_LayerVector vectorLayer)
                    {
                        ApplyDefaultShapeType(vectorLayer);
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one layer shows an error dialog and the loop continues with
                    // the next section.
                    AppHelpers.ShowErrorDialog(ex, null);
                }

                keyNumber++;
                continue;
            }
            else if (keyNumber <= 10)
            {
                keyNumber++;
                continue;
            }

            break;
        }

        mainForm.CloseBar();
        // Each missing-file line already ends in "\r\n", so the lines are joined into one message.
        // The method still returns true when files were missing.
        if (missing)
        {
            layerPath = "";
            for (keyNumber = 0; keyNumber < missingFiles.Count; keyNumber++)
            {
                layerPath += missingFiles[keyNumber];
            }

            FormMessage.ShowTextWithIcon(layerPath, MessageBoxIcon.Hand);
        }

        return true;
    }

    /// <summary>
    /// Loads the project settings.
    /// </summary>
    private bool LoadSettings2()
    {
        SettingsLoader loader = new SettingsLoader();
        loader.iniFile = new IniFile(IniFilePath);
        try
        {
            // Radar values and default properties are read only when a project exists; the
            // remaining steps run for every project.
            if (mainForm.GetProject() != null)
            {
                mainForm.ModelBridge.string_4 = loader.iniFile.ReadSetting("Radar", "Radar Layer", "");
                mainForm.ModelBridge.string_5 = loader.iniFile.ReadSetting("Radar", "Raingage File", "");
                loader.iniFile.LoadDefaultProperties(mainForm.GetProject());
            }
            // Steps run in a fixed order. The EPANET-only profile section loads before the saved
            // profiles. An exception skips every remaining step and shows an error dialog, and
            // true is returned either way.
            ApplySettingValues(loader.ReadGeneralValue);
            LoadTableLayers(loader.iniFile);
            if (mainForm.IsEpanetEngine())
            {
                LoadProfileSection(this.IniFilePath, mainForm.GetActiveProject());
            }
            LoadSavedProfiles(this.IniFilePath, mainForm.GetActiveProject());
            LoadSummaryItems();
            LoadStatusTexts(loader.ReadGeneralValue);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }

        return true;
    }

    /// <summary>
    /// Load project settings.
    /// </summary>
    /// <param name="readValue">Get data method.</param>
    private void ApplySettingValues(Func<string, string, string> readValue)
    {
        // Each value is read through readValue with its key and a default. Example: with no "Save
        // Count" stored, the default "11" sets rowCount to 11.
        string autoLength = readValue("Auto-Length", "False");
        mainForm.SetSettingsFlag(AppHelpers.ToBoolOrFalse(autoLength));
        flowPathLabel = readValue("Flow Path", "");
        SetPathwayPriority(readValue("Pathway Priority", "0"));
        mainForm.ModelBridge.string_3 = readValue("Pathway Tag", "");
        ReadLastImportDate(readValue("Animation Time", "0"));
        rowCount = AppHelpers.ToIntOrZero(readValue("Save Count", "11"));
    }

    /// <summary>
    /// Sets the pathway priority, limited to 0 through 5.
    /// </summary>
    private void SetPathwayPriority(string value)
    {
        // Example: "7" becomes 5, "-2" becomes 0, and "3" is stored unchanged.
        int priority = AppHelpers.ToIntOrZero(value);
        if (priority < 0)
        {
            priority = 0;
        }
        else if (priority > 5)
        {
            priority = 5;
        }

        mainForm.ModelBridge.int_0 = priority;
    }

    /// <summary>
    /// Finds the first context file whose path matches ArmFilePath. Only when it holds exactly one
    /// function are that function's category and type set and the file added to the graph tree. The
    /// loop stops at the first match whether or not it was changed.
    /// </summary>
    private void ApplyScenarioFunctionType()
    {
        for (int i = 0; i < mainForm.GetContext().list_0.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.GetContext().list_0[i].FilePath, ArmFilePath))
            {
                if (mainForm.GetContext().list_0[i].Fns != null && mainForm.GetContext().list_0[i].Fns.Count == 1)
                {
                    PCSWMM.FunctionType function = mainForm.GetContext().list_0[i].Fns[0];
                    function.Category = AppConstants.OpenMenuLabel;
                    function.Type = GigaChart.RateLabel();
                    mainForm.Graph.AddFileNode(mainForm.Graph.fileTree, mainForm.GetContext().list_0[i], true);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Collects files that do not support scenarios and whose format is not const_14, keyed
    /// case-insensitively by path with the first file per path kept, then clears the entire list,
    /// including files not collected. A null form, context or list, or an empty list, leaves
    /// everything untouched and returns an empty dictionary.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, FileType> TakeNonScenarioFiles()
    {
        FormMain form = AppContext.MainForm;
        if (form?.GetContext()?.list_0 is List<FileType> list && list.Count > 0)
        {
            var filesByPath = new System.Collections.Generic.Dictionary<string, FileType>(System.StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < form.GetContext().list_0.Count; i++)
            {
                FileType file = form.GetContext().list_0[i];
                if (!file.SupportScenario && file.Format != FileFormat.const_14 && !filesByPath.ContainsKey(file.FilePath))
                {
                    filesByPath.Add(file.FilePath, file);
                }
            }

            form.GetContext().list_0.Clear();
            return filesByPath;
        }

        return new System.Collections.Generic.Dictionary<string, FileType>(System.StringComparer.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Only for SWMM or EPANET engines, adds a graph tree node for each existing file that
    /// method_12 accepts. The report file also needs a SWMM project whose Options.Data[24] is
    /// "YES", and the ArmFilePath file must not already be in SourceFiles.
    /// </summary>
    private void OpenStartupLayers()
    {
        if (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine())
        {
            if (File.Exists(mainForm.gclass1_0.OutputFilePath) && mainForm.GetContext().method_12(mainForm.gclass1_0.OutputFilePath, false, false, out var outputFile))
            {
                mainForm.Graph.AddFileNode(mainForm.Graph.fileTree, outputFile, true);
            }

            if (mainForm.IsSwmmEngine() && mainForm.GetProject() != null)
            {
                if (File.Exists(mainForm.gclass1_0.ReportFilePath) && AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.GetProject().Options.Data[24], "YES") && mainForm.GetContext().method_12(mainForm.gclass1_0.ReportFilePath, false, false, out var reportFile))
                {
                    mainForm.Graph.AddFileNode(mainForm.Graph.fileTree, reportFile, true);
                }

                if (File.Exists(ArmFilePath) && !mainForm.ModelBridge.SourceFiles.ContainsKey(ArmFilePath) && mainForm.GetContext().method_12(ArmFilePath, false, false, out var armFile))
                {
                    mainForm.Graph.AddFileNode(mainForm.Graph.fileTree, armFile, true);
                }
            }

            if (mainForm.gclass1_0 != null && File.Exists(mainForm.gclass1_0.ExtraLayerPath) && mainForm.GetContext().method_12(mainForm.gclass1_0.ExtraLayerPath, false, false, out var extraFile))
            {
                mainForm.Graph.AddFileNode(mainForm.Graph.fileTree, extraFile, true);
            }
        }
    }

    /// <summary>
    /// Add layer to recent layers
    /// </summary>
    internal void AddRecentLayer(string path)
    {
        // A null list is ignored. A path already present, compared ignoring case and trimming, is
        // not added again. New paths go to the end.
        if (LayerPaths == null)
        {
            return;
        }

        for (int i = 0; i < LayerPaths.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(LayerPaths[i], path))
            {
                return;
            }
        }

        LayerPaths.Add(path);
    }

    /// <summary>
    /// Remove layer from recent layers
    /// </summary>
    internal void RemoveRecentLayer(string path)
    {
        // Only the first matching path is removed.
        for (int i = 0; i < LayerPaths.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(LayerPaths[i], path))
            {
                LayerPaths.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Ask to save open network
    /// </summary>
    /// <param name="choice">Index of the chosen command, or 2 when nothing was asked.</param>
    internal static void ShowSaveProjectDialog(out int choice)
    {
        // choice stays 2 whenever no dialog is shown, whether the method returns early or an
        // exception occurs.
        choice = 2;
        try
        {
            string sourcePath;
            FormMain form = AppContext.MainForm;
            string title = Localizer2.GetLocalizedString("2584");
            // The path shown is chosen in order: the network input file for SWMM or EPANET, then
            // the radar output when a shape file exists, then the project file only when
            // KeepTempFiles is set; otherwise nothing is asked.
            if (form.gclass1_0 != null && (form.IsSwmmEngine() || form.IsEpanetEngine()))
            {
                sourcePath = form.gclass1_0.InputFilePath;
            }
            else if (form.radarDataManager != null && form.radarDataManager.HasShapeFile())
            {
                sourcePath = form.radarDataManager.OutputPath;
            }
            else
            {
                if (form.gclass1_0 == null || !form.gclass1_0.KeepTempFiles)
                {
                    return;
                }

                sourcePath = form.gclass1_0.GetProjectFilePath();
            }

            Color controlText = NUIManager.Palette.ControlText;
            string textColor = AppHelpers.ColorToHex(controlText);
            // File name and directory are HTML-encoded before being placed, with the text color in
            // hex and the title, into TaskDialogDetailFormat.
            string message = HttpUtility.HtmlEncode(Path.GetFileName(sourcePath));
            message = string.Format(TaskDialogDetailFormat, message, HttpUtility.HtmlEncode(Path.GetDirectoryName(sourcePath)), textColor, title);
            TaskDialog dialog = new TaskDialog(form);
            dialog.AddButtonWithDetail(0, Resources.save48, Localizer2.GetLocalizedString("2555"), Localizer2.GetLocalizedString("2585"));
            dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("2586"), Localizer2.GetLocalizedString("2587"));
            dialog.ConfigureDialog(Localizer2.GetLocalizedString("2555"), message, TaskDialogButtons.Cancel, 0);
            choice = dialog.ShowDialog();
            form.Refresh();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Show task dialog asking to delete files from SWMM INP file
    /// </summary>
    /// <param name="choice">Index of the chosen command.</param>
    internal static void ShowLayerConfirmDialog(out int choice, bool plural, List<FileType> files)
    {
        // If an exception occurs, choice stays 0, the index of the first button.
        choice = 0;
        try
        {
            string heading = Localizer2.GetLocalizedString("2588");
            string fileList = string.Empty;
            // Each file adds one "<br/>" line, using its name when it has no path. Example: paths
            // "a.inp" and "" (named Rain) give "<br/>a.inp<br/>Rain".
            for (int i = 0; i < files.Count; i++)
            {
                if (string.IsNullOrEmpty(files[i].FilePath))
                {
                    fileList = fileList + "<br/>" + files[i].Name;
                }
                else
                {
                    fileList = fileList + "<br/>" + files[i].FilePath;
                }
            }

            TaskDialog dialog = new TaskDialog(null);
            dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("2589"), heading, fileList, TaskDialogButtons.Cancel, 0);
            // plural picks the wording inserted into each button's detail text: one form for
            // button 0 and another for button 1.
            if (plural)
            {
                heading = Localizer2.GetLocalizedString("2590");
            }
            else
            {
                heading = Localizer2.GetLocalizedString("2591");
            }

            heading = string.Format(Localizer2.GetLocalizedString("2592"), heading);
            dialog.AddButtonWithDetail(0, Resources.save48, AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("2589")), heading);
            if (plural)
            {
                heading = Localizer2.GetLocalizedString("2593");
            }
            else
            {
                heading = Localizer2.GetLocalizedString("2594");
            }

            heading = string.Format(Localizer2.GetLocalizedString("2595"), heading);
            dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("2596"), heading);
            choice = dialog.ShowDialog();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Show task dialog asking to delete files from GIS file
    /// </summary>
    /// <param name="choice">Index of the chosen command.</param>
    internal static void ShowRemoveLayersDialog(out int choice, bool plural)
    {
        // Builds the same two-button dialog as ShowLayerConfirmDialog but without a file list.
        // choice stays 0 if an exception occurs.
        choice = 0;
        try
        {
            string heading = Localizer2.GetLocalizedString("2597");
            TaskDialog dialog = new TaskDialog(null);
            dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("2598"), heading, null, TaskDialogButtons.Cancel, 0);
            if (plural)
            {
                heading = Localizer2.GetLocalizedString("2590");
            }
            else
            {
                heading = Localizer2.GetLocalizedString("2591");
            }

            heading = string.Format(Localizer2.GetLocalizedString("2599"), heading);
            dialog.AddButtonWithDetail(0, Resources.save48, AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("2598")), heading);
            if (plural)
            {
                heading = Localizer2.GetLocalizedString("2593");
            }
            else
            {
                heading = Localizer2.GetLocalizedString("2594");
            }

            heading = string.Format(Localizer2.GetLocalizedString("2600"), heading);
            dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("2601"), heading);
            choice = dialog.ShowDialog();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Ask if want to open file
    /// </summary>
    /// <param name="choice">Index of the chosen command.</param>
    internal static bool ConfirmOverwriteProject(ref int choice, string firstPath, string secondPath)
    {
        // Returns true only when button 0 or 1 is chosen. Any other result, or an exception shown
        // as a message, returns false with choice as set.
        choice = -1;
        try
        {
            TaskDialog dialog = new TaskDialog(null);
            string heading = Localizer2.GetLocalizedString("2602");
            FileInfo fileInfo = new FileInfo(firstPath);
            DateTime lastWriteTime = fileInfo.LastWriteTime;
            FileInfo fileInfo2 = new FileInfo(secondPath);
            DateTime lastWriteTime2 = fileInfo2.LastWriteTime;
            string textColor = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
            string fileName = HttpUtility.HtmlEncode(Path.GetFileName(firstPath));
            heading = string.Format(TaskDialogDetailFormat, fileName, HttpUtility.HtmlEncode(Path.GetDirectoryName(firstPath)), textColor, heading);
            dialog.ConfigureDialog(Localizer2.GetLocalizedString("2603"), heading, TaskDialogButtons.None, 0);
            // Button 1 shows the first file's last write time, and button 0 the second file's,
            // each with the control text color.
            heading = string.Format(Localizer2.GetLocalizedString("2604"), lastWriteTime, textColor);
            // For ".rap" files, the text from key "2605" in the first button is replaced by the
            // text from "5630". A trailing space is added except for CJK languages.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(firstPath), ".rap"))
            {
                fileName = Localizer2.GetLocalizedString("5630");
                if (!Localizer2.IsCjkLanguage())
                {
                    fileName += " ";
                }

                heading = heading.Replace(Localizer2.GetLocalizedName("2605"), fileName);
            }

            dialog.AddButton(1, Resources.OpenProject, heading);
            heading = string.Format(Localizer2.GetLocalizedString("2607"), lastWriteTime2, textColor);
            dialog.AddButton(0, Resources.CancelOpen, heading);
            choice = dialog.ShowDialog();
            if (choice != 0 && choice != 1)
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
            return false;
        }

        return true;
    }

    /// <summary>
    /// SWMM type index 0 takes PrimaryShapeType, 1 to 4 take Arc, and 5 to 9 take
    /// SecondaryShapeType. EPANET node groups take Arc and link groups take SecondaryShapeType. Any
    /// other index leaves the layer unchanged, and errors are shown in a dialog.
    /// </summary>
    internal static void ApplyDefaultShapeType(TGIS_LayerVector layer)
    {
        try
        {
            int typeIndex = AppContext.MainForm.GetLayerTypeIndex(layer);
            if (AppContext.MainForm.IsSwmmEngine())
            {
                if (typeIndex == 0)
                {
                    layer.DefaultShapeType = (TGIS_ShapeType)PrimaryShapeType;
                }
                else if (typeIndex >= 1 && typeIndex <= 4)
                {
                    layer.DefaultShapeType = TGIS_ShapeType.Arc;
                }
                else if (typeIndex >= 5 && typeIndex <= 9)
                {
                    layer.DefaultShapeType = (TGIS_ShapeType)SecondaryShapeType;
                }

                return;
            }

            if (AppContext.MainForm.IsEpanetEngine())
            {
                if (ModelConstants.IsNodeGroupIndex(typeIndex))
                {
                    layer.DefaultShapeType = TGIS_ShapeType.Arc;
                }
                else if (ModelConstants.IsLinkGroupIndex(typeIndex))
                {
                    layer.DefaultShapeType = (TGIS_ShapeType)SecondaryShapeType;
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Called by create new project. Ask for project name and scenario details. Then call new project.
    /// </summary>
    internal void CreateNewScenario(out string scenarioPath, bool openOnly, bool allowIncludeResults)
    {
        // scenarioPath stays null if the dialog is cancelled or the project fails to open; it is
        // set once opening succeeds.
        scenarioPath = null;
        FormNewScenario dialog = new FormNewScenario(mainForm);
        if (!allowIncludeResults)
        {
            dialog.DisableIncludeResults();
        }

        dialog.Owner = mainForm;
        DialogResult result = dialog.ShowDialog();
        // The dialog values are copied before Dispose, since the dialog is not used after that
        // point.
        bool includeResults = dialog.IncludeResults;
        string path = mainForm.NormalizePath(dialog.ScenarioPath);
        string description = dialog.Description;
        string abbreviation = dialog.Abbreviation;
        dialog.Dispose();
        if (result == DialogResult.OK)
        {
            if (!mainForm.OpenProjectFile(path, null, 0.0, includeResults, true, description, null))
            {
                return;
            }

            scenarioPath = path;
            // With openOnly, the method stops after opening, so the scenario is not registered.
            if (openOnly)
            {
                return;
            }

            // An input path already registered as a scenario shows a message, and nothing is
            // added.
            for (int i = 0; i < mainForm.gclass1_0.Scenarios.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(path, mainForm.gclass1_0.Scenarios[i].InputPath))
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2616"), mainForm.gclass1_0.Scenarios[i].BaseName), MessageBoxIcon.Hand);
                    return;
                }
            }

            ProjectScenario item = new ProjectScenario(path, true);
            item.DisplayName = abbreviation;
            mainForm.gclass1_0.Scenarios.Add(item);
            mainForm.ResetStatusDetails();
            // An existing output file of the new scenario is loaded; the third argument is true
            // when the scenario's input differs from the current project's input.
            if (File.Exists(item.gclass1_0.OutputFilePath))
            {
                bool isOtherInput = !AppHelpers.EqualsIgnoreCaseTrimmed(item.InputPath, mainForm.gclass1_0.InputFilePath);
                mainForm.GetContext().method_12(item.gclass1_0.OutputFilePath, false, isOtherInput, out _);
            }

            RefreshLinkedScenarios();
        }
    }

    /// <summary>
    /// Adds new layer.
    /// </summary>
    internal void AddLayerFiles()
    {
        OpenFileDialog ofd = new OpenFileDialog();
        ofd.Filter = Localizer2.GetLocalizedString("2620");
        ofd.Multiselect = true;
        ofd.Title = Localizer2.GetLocalizedString("8141");
        // The dialog starts in the folder stored in location slot 5 when one is set. Cancel
        // returns without action, and all selected files go to AddScenarioFiles.
        string lastFolder = mainForm.locationPaths.GetPath(5);
        if (!string.IsNullOrEmpty(lastFolder))
        {
            ofd.InitialDirectory = lastFolder;
        }

        if (ofd.ShowDialog() == DialogResult.Cancel)
        {
            return;
        }

        AddScenarioFiles(ofd.FileNames, false);
        ofd.Dispose();
    }
}
