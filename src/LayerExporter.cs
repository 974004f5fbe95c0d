/*
 * Writes a list of named map layers into one output folder, either one file per layer or, in
 * GeoPackage single-file mode, all layers into one .gpkg. Callers set the public fields and call
 * Export. Export picks the extension or the GeoPackage path, then runs ExportSingleLayer for each
 * layer it finds. ExportSingleLayer builds the target path, ResolveTargetLayer creates the target
 * layer, and ExportLayer and ImportInto copy the shapes, write layer properties and dispose the
 * target. The overwriteAll and skipAll flags carry the user's overwrite answers from one layer to
 * the next within a single Export call.
 */
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using TatukGIS.NDK;

internal partial class LayerExporter
{
    /// <summary>
    /// Names are looked up on the main form at export time; a name with no matching vector layer is
    /// skipped.
    /// </summary>
    internal List<string> layerNames;

    internal string outputFolder;

    /// <summary>
    /// Index read by SetExtensionForFormat: 0 .shp, 1 .dxf, 2 .csv, 3 .xml, 4 .json, 5 .gpkg.
    /// </summary>
    internal int formatIndex;

    internal bool selectedOnly;

    private string currentFile;

    /// <summary>
    /// When true, a layer with no shapes in the chosen scope (all shapes or selected shapes)
    /// produces no file.
    /// </summary>
    internal bool requireFeatures = true;

    /// <summary>
    /// Only seeds overwriteAll at the start of each Export.
    /// </summary>
    internal bool overwriteExisting;

    internal bool singleFileOutput;

    internal string baseName;

    /// <summary>
    /// Set only in GeoPackage single-file mode; every layer then targets this same file.
    /// </summary>
    private string geoPackagePath;

    private string extension;

    internal bool includeAttributes;

    internal bool reprojectLayers;

    internal bool keepSource;

    internal bool enabled;

    /// <summary>
    /// overwriteAll and skipAll hold the "to all" answers from ConfirmOverwrite for the rest of one
    /// Export run.
    /// </summary>
    private bool overwriteAll;

    private bool skipAll;

    [SpecialName]
    internal bool IsGeoPackageOutput()
    {
        // Single-file output applies only to format 5; other formats still write one file per
        // layer.
        return singleFileOutput && formatIndex == 5;
    }

    [SpecialName]
    internal string CurrentFile()
    {
        return currentFile;
    }

    [SpecialName]
    private void SetCurrentFile(string value)
    {
        currentFile = value;
    }

    internal LayerExporter()
    {
        layerNames = new List<string>();
    }

    /// <summary>
    /// On success the path chosen in the dialog is kept as the current file.
    /// </summary>
    internal bool SelectFile(string filter, TextBox textBox, string caption, Form owner, string defaultPath = null)
    {
        if (FileDialogs.BrowseForFolderFrom(filter, textBox, caption, owner, defaultPath))
        {
            SetCurrentFile(FileDialogs.GetLastPath());
            return true;
        }
        return false;
    }

    internal void Export(TGIS_CSCoordinateSystem coordinateSystem)
    {
        if (!enabled)
        {
            return;
        }
        FormMain mainForm = AppContext.MainForm;

        // Reset on each run, so a "Yes to all" or "No to all" from an earlier export does not
        // carry over.
        overwriteAll = overwriteExisting;
        skipAll = false;
        if (IsGeoPackageOutput())
        {
            PrepareGeoPackageTarget();
        }
        else
        {
            SetExtensionForFormat();
        }

        // The total counts every requested name, and the counter advances for names that are not
        // found too, so without an exception it ends at the total.
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("601").Replace("SWMM5", ""), layerNames.Count, true);
        ViewerLock viewerLock = new ViewerLock(mainForm.tgis_ViewerWnd_0);
        // The finally block finishes the progress counter and releases the viewer lock even when a
        // layer export throws.
        try
        {
            for (int i = 0; i < layerNames.Count; i++)
            {
                if (mainForm.TryGetVectorLayerByName(layerNames[i], out TGIS_LayerVector layer))
                {
                    ExportSingleLayer(layer, coordinateSystem);
                }
                progress.Increment(1);
            }
        }
        finally
        {
            progress.Finish();
            viewerLock.ReleaseLock();
        }
        if (IsGeoPackageOutput() && formatIndex == 5)
        {
            // After every layer is written into the shared .gpkg, its SQLite sidecar files are
            // removed once.
            VectorLayerExtensions.DeleteSqliteSidecarFiles(null, geoPackagePath);
        }
    }

    internal Dictionary<string, int> CountUniqueLayers()
    {
        // Each distinct non-empty name is added once with the same constant value, so only the
        // keys and their count carry meaning.
        Dictionary<string, int> uniqueNames = new Dictionary<string, int>();
        foreach (string current in layerNames)
        {
            if (!string.IsNullOrEmpty(current) && !uniqueNames.ContainsKey(current))
            {
                uniqueNames.Add(current, 8);
            }
        }
        return uniqueNames;
    }

    internal string JoinLayerNames()
    {
        return string.Join("\t", layerNames);
    }

    internal void SplitLayerNames(string text)
    {
        // Reverses JoinLayerNames; an empty text gives one empty name, which CountUniqueLayers
        // ignores.
        string[] names = text.Split(new char[] { '\t' });
        layerNames.Clear();
        if (names != null && names.Length != 0)
        {
            layerNames.AddRange(names);
        }
    }

    /// <summary>
    /// Creates the empty target layer for source at path and reports which shape type to import.
    /// Returns null when path is empty, source is null, the user cancels the GeoPackage name
    /// prompt, or canWrite rejects a non-GeoPackage path. The overwrite check runs only on the
    /// non-GeoPackage branch.
    /// </summary>
    internal TGIS_LayerVector ResolveTargetLayer(TGIS_LayerVector source, string path, Func<string, bool> canWrite, out TGIS_ShapeType shapeType)
    {
        shapeType = TGIS_ShapeType.Unknown;
        if (!string.IsNullOrEmpty(path) && source != null)
        {
            TGIS_LayerVector target;
            if (path.EndsWith(".gpkg", StringComparison.InvariantCultureIgnoreCase))
            {
                string layerName = source.Name;
                // The prompt uses the original name, built before spaces are replaced.
                string prompt = Localizer2.GetLocalizedString("165") + AppConstants.WordSpacing() + layerName;
                ArmLayerController.ReplaceSpacesInLayerName(ref layerName);
                // Keeps asking for a new name while ValidateLayerName returns true; a null from
                // the input dialog cancels the whole layer.
                while (GpkgLayerImporter.ValidateLayerName(layerName))
                {
                    layerName = FormInput.ShowInput(prompt, Localizer2.GetLocalizedString("8254"), layerName);
                    if (layerName == null)
                    {
                        return null;
                    }
                }
                target = GpkgLayerImporter.CreateGpkgLayer(path, layerName, null);
            }
            else
            {
                if (!canWrite(path))
                {
                    return null;
                }
                target = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(source.Name, path);
                target.Path = path;
            }
            // DXF sources, KML sources and GeoPackage table layers on either side use Unknown; any
            // other source passes its default shape type.
            if (source is TGIS_LayerDXF)
            {
                shapeType = TGIS_ShapeType.Unknown;
            }
            else if (source is TGIS_LayerKML)
            {
                shapeType = TGIS_ShapeType.Unknown;
            }
            else if (!VectorLayerExtensions.IsGpkgTableLayer(source) && !VectorLayerExtensions.IsGpkgTableLayer(target))
            {
                shapeType = source.DefaultShapeType;
            }
            else
            {
                shapeType = TGIS_ShapeType.Unknown;
            }
            return target;
        }
        return null;
    }

    /// <summary>
    /// Usually a single ImportInto call. For an InfiltrationLayer under the SWMM engine when
    /// IsSwmmVersionAtLeast holds, the layer is first written to path as points. If any shape has
    /// more than one point, a second target from GetPolygonFilePath receives the same source as
    /// polygons, and that path is returned in extraPath; otherwise extraPath stays null.
    /// </summary>
    internal void ExportLayer(string path, TGIS_LayerVector target, TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType shapeType, string scope, bool truncated, TGIS_CSCoordinateSystem coordinateSystem, out string extraPath)
    {
        extraPath = null;
        FormMain mainForm = AppContext.MainForm;

        if (mainForm.IsSwmmEngine() && source is InfiltrationLayer && mainForm.IsSwmmVersionAtLeast())
        {
            shapeType = TGIS_ShapeType.Point;
            ImportInto(path, target, source, extent, TGIS_ShapeType.Point, scope, truncated, coordinateSystem);
            bool hasPolygons = false;
            foreach (long uid in AppHelpers.GetAllShapeIds(source))
            {
                TGIS_Shape shape = source.GetShape(uid);
                if (shape != null && shape.GetNumPoints() > 1)
                {
                    hasPolygons = true;
                    break;
                }
            }
            if (hasPolygons)
            {
                path = mainForm.GetPolygonFilePath(path);
                // A new target is needed because ImportInto disposed the first one; this target is
                // checked with AppHelpers.ConfirmFileOverwrite, not with this exporter's overwrite
                // flags.
                target = mainForm.GetPOIStore().ResolveTargetLayer(source, path, new Func<string, bool>(AppHelpers.ConfirmFileOverwrite), out shapeType);
                if (target == null)
                {
                    return;
                }
                shapeType = TGIS_ShapeType.Polygon;
                ImportInto(path, target, source, extent, TGIS_ShapeType.Polygon, scope, truncated, coordinateSystem);
                extraPath = path;
                return;
            }
        }
        else
        {
            ImportInto(path, target, source, extent, shapeType, scope, truncated, coordinateSystem);
        }
    }

    /// <summary>
    /// The target is disposed inside this method, so callers must not reuse it afterwards; the
    /// coordinate system is set before the import so the import uses it.
    /// </summary>
    private void ImportInto(string path, TGIS_LayerVector target, TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType shapeType, string scope, bool truncated, TGIS_CSCoordinateSystem coordinateSystem)
    {
        target.CS = coordinateSystem;
        target.ImportLayer(source, extent, shapeType, scope, truncated);
        LayerUtils.DisposeLayer(target);
        ProjectFile.WriteLayerPropertiesFile(source, VectorLayerExtensions.GetIniFileName(target));
        target.Dispose();
        if (target is TGIS_LayerSqlGpkgSqlite gpkgLayer)
        {
            VectorLayerExtensions.DeleteSqliteSidecarFiles(gpkgLayer, path);
        }
        target = null;
        // Except for the subcatchment layer named "2D cells", a source backed by a file gets that
        // file copied next to the export, keeping its own extension but taking the export's name,
        // and overwriting any existing copy: path out\Pipes.shp with source file data.ext gives
        // out\Pipes.ext.
        if (!(source is SubcatchmentLayer && source.Name == "2D cells"))
        {
            if (AppContext.MainForm.TryGetFileType(source, out FileType fileType))
            {
                string copyPath = Path.GetExtension(fileType.FilePath);
                copyPath = Path.ChangeExtension(path, copyPath);
                File.Copy(fileType.FilePath, copyPath, true);
            }
        }
    }

    private string ExportSingleLayer(TGIS_LayerVector layer, TGIS_CSCoordinateSystem coordinateSystem)
    {
        // A whole-world extent means no spatial clipping; only scope limits which shapes are
        // exported.
        TGIS_Extent extent = TGIS_Utils.GisWholeWorld();
        bool truncated = false;
        string scope;
        if (selectedOnly)
        {
            // Passed as the import scope to limit the copy to selected shapes; an empty scope
            // means all shapes.
            scope = "GIS_SELECTED=True";
        }
        else
        {
            scope = string.Empty;
        }
        if (requireFeatures)
        {
            List<long> shapeIds;
            if (selectedOnly)
            {
                shapeIds = AppHelpers.GetSelectedShapeIds(layer);
            }
            else
            {
                shapeIds = AppHelpers.GetAllShapeIds(layer);
            }
            // Skips an empty layer before any file is created and before any overwrite prompt
            // appears.
            if (shapeIds.Count == 0)
            {
                return null;
            }
        }
        string path = GetTargetPath(layer);

        TGIS_LayerVector target = ResolveTargetLayer(layer, path, new Func<string, bool>(ConfirmOverwrite), out TGIS_ShapeType shapeType);
        if (target == null)
        {
            return null;
        }

        ExportLayer(path, target, layer, extent, shapeType, scope, truncated, coordinateSystem, out string extraPath);

        // Returns the main file path only; extraPath is not included, and Export discards this
        // result.
        return path;
    }

    private bool ConfirmOverwrite(string path)
    {
        // A path that does not exist yet is writable without asking.
        if (File.Exists(path))
        {
            if (overwriteAll)
            {
                return true;
            }
            if (skipAll)
            {
                return false;
            }
            // Yes returns true. Yes to all and No to all also set the matching flag, so later
            // files in this run are decided without a prompt. Any other answer skips this file.
            switch (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1302"), Path.GetFileName(path)), MessageButtons.const_8, MessageBoxIcon.Question))
            {
                case DlgResult.Yes:
                    return true;
                default:
                    return false;
                case DlgResult.Yes2All:
                    overwriteAll = true;
                    return true;
                case DlgResult.No2All:
                    skipAll = true;
                    return false;
            }
        }
        return true;
    }

    private string GetTargetPath(TGIS_LayerVector layer)
    {
        // In GeoPackage mode every layer maps to the same file and gets its own layer name inside
        // it through ResolveTargetLayer.
        if (IsGeoPackageOutput())
        {
            return geoPackagePath;
        }
        string fileName = layer.Name;
        char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
        // Each character not allowed in file names becomes an underscore, so a layer named Pipes/2
        // gives Pipes_2 plus the extension.
        if (fileName.IndexOfAny(invalidFileNameChars) >= 0)
        {
            foreach (char c in invalidFileNameChars)
            {
                if (fileName.IndexOf(c) >= 0)
                {
                    fileName = fileName.Replace(c, '_');
                }
            }
        }
        return Path.Combine(outputFolder, fileName + extension);
    }

    private void PrepareGeoPackageTarget()
    {
        extension = ".gpkg";
        geoPackagePath = Path.Combine(outputFolder, baseName + extension);
    }

    /// <summary>
    /// Indices outside 0..5 leave extension unchanged; it is null before its first assignment, and
    /// the file name then has no extension.
    /// </summary>
    private void SetExtensionForFormat()
    {
        switch (formatIndex)
        {
            default:
                break;
            case 0:
                extension = ".shp";
                break;
            case 1:
                extension = ".dxf";
                break;
            case 2:
                extension = ".csv";
                break;
            case 3:
                extension = ".xml";
                break;
            case 4:
                extension = ".json";
                break;
            case 5:
                extension = ".gpkg";
                break;
        }
    }
}
