/*
 * Keeps named map favorites, each recording which layers were shown, their per-layer settings and
 * order, the coordinate system and extent, and which web tile layer served as basemap. Favorites
 * are captured from the main viewer or built as a default set, then applied back to a viewer. They
 * persist as flat key=value records whose value reads FavoriteName=T,payload, with T a record type
 * digit. WriteConfig and SerializeToLines emit these records. ParseLines reads them back and
 * creates favorites and layer snapshots on first mention by name, and a layer order record sorts
 * the snapshots present when it is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using TatukGIS.RTL;

/// <summary>
/// Save, create or load map favorite.
/// </summary>
public class MapFavorite : BaseFavorite
{
    private const string SettingsSection = "Saved Maps";

    private const string KeyPrefix = "Location";

    private List<LayerSnapshot> snapshots;

    internal TGIS_CSCoordinateSystem CoordinateSystem;

    internal TGIS_Extent Extent;

    /// <summary>
    /// Name of the web tile layer selected as basemap when the favorite is applied; null or empty
    /// means no tile layer is selected.
    /// </summary>
    private string basemapLayerName;

    internal MapFavorite(string name)
    {
        this.Name = name;
        this.snapshots = new List<LayerSnapshot>();
    }

    /// <summary>
    /// Create favorite based on current map
    /// </summary>
    internal static BaseFavorite CaptureCurrent()
    {
        FormMain mainForm = AppContext.MainForm;
        MapFavorite favorite = new MapFavorite(string.Empty);
        // Only active layers are captured. An active web tile layer becomes the basemap name
        // instead of a snapshot, with the last one found winning. Every other layer keeps its
        // viewer index as DrawOrder, so orders can have gaps, such as 0, 2, 5.
        for (int i = 0; i < mainForm.tgis_ViewerWnd_0.Items.Count; i++)
        {
            TGIS_Layer layer = (TGIS_Layer)mainForm.tgis_ViewerWnd_0.Items[i];
            if (layer.Active)
            {
                if (VectorLayerExtensions.IsWebTileLayer(layer))
                {
                    favorite.basemapLayerName = layer.Name;
                }
                else
                {
                    LayerSnapshot item = new LayerSnapshot(layer, i);
                    favorite.snapshots.Add(item);
                }
            }
        }
        favorite.CoordinateSystem = mainForm.tgis_ViewerWnd_0.CS;
        favorite.Extent = mainForm.tgis_ViewerWnd_0.VisibleExtent;
        return favorite;
    }

    /// <summary>
    /// Create favorite for default map (also product specific).
    /// </summary>
    internal static MapFavorite CreateDefault()
    {
        FormMain mainForm = AppContext.MainForm;
        MapFavorite favorite = new MapFavorite("PCSWMM");
        // DrawOrder here is the index in the name array, so a layer that is not found leaves a gap
        // instead of shifting the later ones down.
        string[] labelLayersName = mainForm.GetLayerNames();
        int i = 0;
        while (i < labelLayersName.Length)
        {
            TGIS_Layer layerByName = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, labelLayersName[i]);
            if (layerByName != null)
            {
                LayerSnapshot item = new LayerSnapshot(layerByName, i);
                favorite.snapshots.Add(item);
            }
            i++;
        }

        if (mainForm.GetRunoffSettings().IsEnabled())
        {
            TGIS_LayerVector armLayer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, "ARM Subcatchments") as TGIS_LayerVector;
            if (armLayer != null)
            {
                LayerSnapshot item2 = new LayerSnapshot(armLayer, favorite.snapshots.Count);
                favorite.snapshots.Add(item2);
            }
        }
        if (mainForm.GetMeshBuilder().bool_4)
        {
            TGIS_Layer cellsLayer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, "2D cells");
            if (cellsLayer != null)
            {
                LayerSnapshot item3 = new LayerSnapshot(cellsLayer, favorite.snapshots.Count);
                favorite.snapshots.Add(item3);
            }
        }
        return favorite;
    }

    /// <summary>
    /// Load status from Favorite.
    /// </summary>
    internal void ApplyToViewer(TGIS_ViewerWnd viewer)
    {
        FormMain mainForm = AppContext.MainForm;
        // Every step runs under the viewer lock; the finally block releases it and repaints the
        // map even when a step throws.
        ViewerLock viewerLock = new ViewerLock(viewer);
        try
        {
            int index = 0;
            // All layers are switched off first, so only layers named by a snapshot end up shown,
            // since ApplyTo sets Active from each saved Visible flag.
            while (index < viewer.Items.Count)
            {
                ((TGIS_Layer)viewer.Items[index]).Active = false;
                index++;
            }
            this.ApplySnapshots(viewer);
            // Ordering runs after ApplySnapshots because it reorders only the layers active at
            // that point, including any just loaded from file.
            this.RestoreDrawOrder(viewer);
            if (!string.IsNullOrEmpty(this.basemapLayerName))
            {
                mainForm.layerCtrl.SelectTileLayer(this.basemapLayerName);
            }
            mainForm.layerCtrl.gclass283_0.RefreshGallery();
        }
        finally
        {
            viewerLock.ReleaseLock();
            viewer.InvalidateWholeMap();
        }
    }

    /// <summary>
    /// Apply saved layer settings only on existing layers.
    /// </summary>
    internal List<TGIS_Layer> ResolveLayers(IGIS_Viewer viewer)
    {
        // Unlike ApplyToViewer, this does not load missing layers, deactivate others or reorder.
        // It returns the layers that received settings, in snapshot order.
        List<TGIS_Layer> appliedLayers = new List<TGIS_Layer>();
        for (int i = 0; i < this.snapshots.Count; i++)
        {
            // Snapshots without parameter text are skipped, such as those a parse created from a
            // name without seeing a type 2 record.
            if (this.snapshots[i] != null && this.snapshots[i].ParamsText != null)
            {
                TGIS_Layer layerByName = VectorLayerExtensions.FindLayerByName(viewer, this.snapshots[i].LayerName);
                if (layerByName != null)
                {
                    this.snapshots[i].ApplyTo(layerByName);
                    appliedLayers.Add(layerByName);
                }
            }
        }
        return appliedLayers;
    }

    private void ApplySnapshots(TGIS_ViewerWnd viewer)
    {
        FormMain mainForm = AppContext.MainForm;
        for (int i = 0; i < this.snapshots.Count; i++)
        {
            if (this.snapshots[i] != null && this.snapshots[i].ParamsText != null)
            {
                TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(viewer, this.snapshots[i].LayerName);
                if (layer == null)
                {
                    // A layer not in the viewer is loaded from its saved path and looked up again
                    // by name. File.Exists returns false for a null or empty path, so snapshots
                    // that only carry a name are skipped.
                    if (File.Exists(this.snapshots[i].LayerPath))
                    {
                        mainForm.AddLayerFromFile(this.snapshots[i].LayerPath, true);
                        layer = VectorLayerExtensions.FindLayerByName(viewer, this.snapshots[i].LayerName);
                    }
                    if (layer == null)
                    {
                        continue;
                    }
                }
                this.snapshots[i].ApplyTo(layer);
            }
        }
    }

    /// <summary>
    /// Reorders only the active layers and reuses the slots they already hold, so inactive layers
    /// stay in place. Each active layer takes the DrawOrder of the first snapshot with the same
    /// name, compared case-insensitively, or -1 when no snapshot names it, which puts it first.
    /// Example: active A, B, C in slots 1, 3, 4 with saved orders 2, 0, 1 sort to B, C, A and are
    /// written back to slots 1, 3, 4.
    /// </summary>
    private void RestoreDrawOrder(TGIS_ViewerWnd viewer)
    {
        List<int> positions = new List<int>();
        List<LayerSnapshot> activeLayers = new List<LayerSnapshot>();
        for (int i = 0; i < viewer.Items.Count; i++)
        {
            TGIS_Layer layer = (TGIS_Layer)viewer.Items[i];
            if (layer.Active)
            {
                positions.Add(i);
                LayerSnapshot item = new LayerSnapshot(layer.Name)
                {
                    Layer = layer
                };
                activeLayers.Add(item);
            }
        }
        Dictionary<string, int> drawOrders = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < this.snapshots.Count; i++)
        {
            LayerSnapshot snapshot = this.snapshots[i];
            if (!drawOrders.ContainsKey(snapshot.LayerName))
            {
                drawOrders.Add(snapshot.LayerName, snapshot.DrawOrder);
            }
        }
        for (int i = 0; i < activeLayers.Count; i++)
        {
            LayerSnapshot snapshot = activeLayers[i];
            if (drawOrders.ContainsKey(snapshot.LayerName))
            {
                drawOrders.TryGetValue(snapshot.LayerName, out snapshot.DrawOrder);
            }
        }
        MapFavorite.SortByDrawOrder(activeLayers);
        for (int i = 0; i < activeLayers.Count; i++)
        {
            viewer.Items[positions[i]] = activeLayers[i].Layer;
        }
    }

    /// <summary>
    /// Writes the favorite as text lines keyed Location0 upward. Each snapshot gets a parameter
    /// record (2), a transparency record (7) and, only when hidden, a visibility record (8). These
    /// are followed by one layer order record (3) listing every name, and by a coordinate record
    /// (4) when ToRecord returns non-null.
    /// </summary>
    internal string SerializeToLines()
    {
        StringBuilder records = new StringBuilder();
        string layerNames = null;
        int recordIndex = 0;
        for (int i = 0; i < this.snapshots.Count; i++)
        {
            if (this.snapshots[i] != null)
            {
                records.AppendLine(string.Concat(new object[]
                {
                    "Location",
                    recordIndex,
                    "=",
                    this.Name,
                    string.Format("=2,{0},{1}", this.snapshots[i].LayerName, this.snapshots[i].GetEncodedParams())
                }));
                recordIndex++;
                records.AppendLine(string.Concat(new object[]
                {
                    "Location",
                    recordIndex,
                    "=",
                    this.Name,
                    string.Format("=7,{0},{1}", this.snapshots[i].LayerName, this.snapshots[i].Transparency)
                }));
                recordIndex++;
                // Visibility is stored only for hidden layers because a snapshot created while
                // parsing starts out visible, so an absent type 8 record reads back as visible.
                if (!this.snapshots[i].Visible)
                {
                    records.AppendLine(string.Concat(new object[]
                    {
                        "Location",
                        recordIndex,
                        "=",
                        this.Name,
                        string.Format("=8,{0},{1}", this.snapshots[i].LayerName, this.snapshots[i].Visible)
                    }));
                    recordIndex++;
                }
                // Layer names must not contain commas: the list is comma-joined here and split on
                // commas when read back.
                if (layerNames == null)
                {
                    layerNames = this.snapshots[i].LayerName;
                }
                else
                {
                    layerNames = layerNames + "," + this.snapshots[i].LayerName;
                }
            }
        }
        records.AppendLine(string.Concat(new object[]
        {
            "Location",
            recordIndex,
            "=",
            this.Name,
            string.Format("=3,{0}", layerNames)
        }));
        recordIndex++;
        string stringCS = this.ToRecord();
        if (stringCS != null)
        {
            records.AppendLine(string.Concat(new object[]
            {
                "Location",
                recordIndex,
                "=",
                this.Name,
                "=4,",
                stringCS
            }));
        }
        return records.ToString();
    }

    /// <summary>
    /// Read favorites from settings.
    /// </summary>
    internal static void LoadFromSettings(IniFile settings, Dictionary<string, MapFavorite> favorites)
    {
        // A null settings object leaves the dictionary untouched.
        if (settings == null)
        {
            return;
        }
        MapFavorite.ParseLines(settings.ReadSectionLines(SettingsSection, 327670L).ToArray<string>(), favorites);
    }

    /// <summary>
    /// Each line must read Key=FavoriteName=T,payload. The key is discarded, the favorite name is
    /// the text between the first two equals signs, and the next two characters select the record
    /// type. Example: Location0=Roads=2,Streets,abc gives favorite Roads, type 2 and payload
    /// Streets,abc, which GetSnapshot splits into layer Streets and value abc. Favorite names
    /// therefore cannot contain '='.
    /// </summary>
    internal static void ParseLines(string[] lines, Dictionary<string, MapFavorite> favorites)
    {
        try
        {
            if (lines != null && favorites != null)
            {
                // The dictionary is emptied first, so loading replaces instead of merging. An
                // exception part way leaves the favorites parsed so far and shows an error dialog.
                favorites.Clear();
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    char separator = '=';
                    int index = line.IndexOf(separator);
                    // index > 0 skips a line with no '=' or with nothing before it, at both
                    // levels.
                    if (index > 0)
                    {
                        line = line.Substring(index + 1);
                        index = line.IndexOf(separator);
                        if (index > 0)
                        {
                            string favoriteName = line.Substring(0, index);
                            line = line.Substring(index + 1);
                            // Fewer than three characters cannot hold the two-character type
                            // prefix plus any payload.
                            if (line.Length < 3)
                            {
                                continue;
                            }
                            string recordType = line.Substring(0, 2);
                            line = line.Substring(2);
                            // Unknown type prefixes are ignored. Type 5 is read here but written
                            // by neither WriteConfig nor SerializeToLines.
                            switch (recordType)
                            {
                                case "1,":
                                    {
                                        LayerSnapshot snapshot = MapFavorite.GetSnapshot(favorites, favoriteName, ref line);
                                        if (snapshot != null)
                                        {
                                            snapshot.LayerPath = line;
                                        }
                                        break;
                                    }
                                case "2,":
                                    {
                                        LayerSnapshot snapshot = MapFavorite.GetSnapshot(favorites, favoriteName, ref line);
                                        if (snapshot != null)
                                        {
                                            snapshot.SetEncodedParams(line);
                                        }
                                        break;
                                    }
                                case "3,":
                                    MapFavorite.ApplyLayerOrder(favorites, favoriteName, line);
                                    break;
                                case "4,":
                                    {
                                        MapFavorite favorite = MapFavorite.GetOrAddFavorite(favorites, favoriteName);
                                        if (favorite != null)
                                        {
                                            favorite.ReadRecord(line);
                                        }
                                        break;
                                    }
                                case "5,":
                                    MapFavorite.ApplyLegacyBasemap(favorites, favoriteName, line);
                                    break;
                                case "6,":
                                    {
                                        MapFavorite favorite = MapFavorite.GetOrAddFavorite(favorites, favoriteName);
                                        if (favorite != null)
                                        {
                                            favorite.basemapLayerName = line;
                                        }
                                        break;
                                    }
                                case "7,":
                                    {
                                        LayerSnapshot snapshot = MapFavorite.GetSnapshot(favorites, favoriteName, ref line);
                                        if (snapshot != null)
                                        {
                                            snapshot.Transparency = AppHelpers.ToIntOrZero(line);
                                        }
                                        break;
                                    }
                                case "8,":
                                    {
                                        LayerSnapshot snapshot = MapFavorite.GetSnapshot(favorites, favoriteName, ref line);
                                        if (snapshot != null)
                                        {
                                            snapshot.Visible = AppHelpers.ToBoolOrFalse(line);
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// The payload is two flags separated by a comma. When the first is true it selects one fixed
    /// tile layer name and wins. Otherwise a true second flag selects the other. With no comma, or
    /// both flags false, the basemap is left as it was.
    /// </summary>
    private static void ApplyLegacyBasemap(Dictionary<string, MapFavorite> favorites, string favoriteName, string value)
    {
        MapFavorite favorite = MapFavorite.GetOrAddFavorite(favorites, favoriteName);
        if (favorite == null)
        {
            return;
        }
        int index = value.IndexOf(',');
        if (index > 0)
        {
            bool useOsm = AppHelpers.ToBoolOrFalse(value.Substring(0, index));
            bool useBing = AppHelpers.ToBoolOrFalse(value.Substring(index + 1));
            if (useOsm)
            {
                favorite.basemapLayerName = "osm_tiles";
                return;
            }
            if (useBing)
            {
                favorite.basemapLayerName = "bingMap_tiles";
            }
        }
    }

    /// <summary>
    /// Write favorite to the project's records.
    /// </summary>
    internal void WriteConfig(ProjectFile project, int section, ref int recordIndex)
    {
        // A favorite with no snapshots or no name writes nothing and leaves recordIndex unchanged.
        if (this.snapshots == null || this.snapshots.Count == 0)
        {
            return;
        }
        if (string.IsNullOrEmpty(this.Name))
        {
            return;
        }
        string layerNames = null;
        for (int i = 0; i < this.snapshots.Count; i++)
        {
            if (this.snapshots[i] != null)
            {
                project.AddRecord(section, "Location" + recordIndex, string.Format("{0}=1,{1},{2}", this.Name, this.snapshots[i].LayerName, this.snapshots[i].LayerPath));
                recordIndex++;
                project.AddRecord(section, "Location" + recordIndex, string.Format("{0}=2,{1},{2}", this.Name, this.snapshots[i].LayerName, this.snapshots[i].GetEncodedParams()));
                recordIndex++;
                project.AddRecord(section, "Location" + recordIndex, string.Format("{0}=7,{1},{2}", this.Name, this.snapshots[i].LayerName, this.snapshots[i].Transparency));
                recordIndex++;
                if (!this.snapshots[i].Visible)
                {
                    project.AddRecord(section, "Location" + recordIndex, string.Format("{0}=8,{1},{2}", this.Name, this.snapshots[i].LayerName, this.snapshots[i].Visible));
                    recordIndex++;
                }
                if (layerNames == null)
                {
                    layerNames = this.snapshots[i].LayerName;
                }
                else
                {
                    layerNames = layerNames + "," + this.snapshots[i].LayerName;
                }
            }
        }
        // The order record follows every per-layer record, so on reading the snapshots already
        // exist and ApplyLayerOrder only assigns their orders and sorts them.
        project.AddRecord(section, "Location" + recordIndex, string.Format("{0}=3,{1}", this.Name, layerNames));
        recordIndex++;
        string coordinateRecord = this.ToRecord();
        if (coordinateRecord != null)
        {
            project.AddRecord(section, "Location" + recordIndex, this.Name + "=4," + coordinateRecord);
            recordIndex++;
        }
        string basemap = this.basemapLayerName;
        if (!string.IsNullOrEmpty(basemap))
        {
            project.AddRecord(section, "Location" + recordIndex, string.Format("{0}=6,{1}", this.Name, basemap));
            recordIndex++;
        }
    }

    /// <summary>
    /// Splits the payload at its first comma into a layer name and a remainder, returns that
    /// layer's snapshot and leaves only the remainder in value. With no comma, or one at the start,
    /// it returns null and leaves value unchanged, so the record is dropped while the favorite
    /// itself is still created.
    /// </summary>
    private static LayerSnapshot GetSnapshot(Dictionary<string, MapFavorite> favorites, string favoriteName, ref string value)
    {
        LayerSnapshot result = null;
        MapFavorite favorite = MapFavorite.GetOrAddFavorite(favorites, favoriteName);
        if (favorite == null)
        {
            return null;
        }
        int index = value.IndexOf(',');
        if (index > 0)
        {
            favoriteName = value.Substring(0, index);
            result = favorite.GetOrAddSnapshot(favoriteName);
            value = value.Substring(index + 1);
        }
        return result;
    }

    private LayerSnapshot GetOrAddSnapshot(string layerName)
    {
        if (this.snapshots == null)
        {
            this.snapshots = new List<LayerSnapshot>();
        }
        int i = 0;
        while (i < this.snapshots.Count)
        {
            // The name match here is case-sensitive, while RestoreDrawOrder matches names
            // case-insensitively.
            if (this.snapshots[i].LayerName == layerName)
            {
                return this.snapshots[i];
            }
            i++;
        }
        LayerSnapshot snapshot = new LayerSnapshot(layerName);
        this.snapshots.Add(snapshot);
        return snapshot;
    }

    /// <summary>
    /// Each listed name gets its list position as DrawOrder, and snapshots are created for names
    /// not seen yet; empty entries are dropped. Snapshots not listed keep their earlier order, -1
    /// for those made from a name, and sort ahead of the listed ones.
    /// </summary>
    private static void ApplyLayerOrder(Dictionary<string, MapFavorite> favorites, string favoriteName, string value)
    {
        char[] separator = new char[]
        {
            ','
        };
        MapFavorite favorite = MapFavorite.GetOrAddFavorite(favorites, favoriteName);
        if (favorite == null)
        {
            return;
        }
        string[] layerNames = value.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < layerNames.Length; i++)
        {
            favorite.GetOrAddSnapshot(layerNames[i]).DrawOrder = i;
        }
        MapFavorite.SortByDrawOrder(favorite.snapshots);
    }

    /// <summary>
    /// Exchange sort into ascending DrawOrder. Swapping only on a strictly smaller value still
    /// moves entries past each other, so equal orders need not keep their relative order: 1a, 1b, 0
    /// becomes 0, 1b, 1a.
    /// </summary>
    private static void SortByDrawOrder(List<LayerSnapshot> list)
    {
        for (int i = 0; i < list.Count - 1; i++)
        {
            for (int j = i + 1; j < list.Count; j++)
            {
                if (list[j].DrawOrder < list[i].DrawOrder)
                {
                    LayerSnapshot value = list[i];
                    list[i] = list[j];
                    list[j] = value;
                }
            }
        }
    }

    /// <summary>
    /// Returns null for a null or empty name, so records without a favorite name are ignored.
    /// Otherwise it finds or creates the entry using the dictionary's own key comparison.
    /// </summary>
    private static MapFavorite GetOrAddFavorite(Dictionary<string, MapFavorite> favorites, string favoriteName)
    {
        if (string.IsNullOrEmpty(favoriteName))
        {
            return null;
        }
        MapFavorite result;
        if (favorites.ContainsKey(favoriteName))
        {
            favorites.TryGetValue(favoriteName, out result);
        }
        else
        {
            result = new MapFavorite(favoriteName);
            favorites.Add(favoriteName, result);
        }
        return result;
    }

    public override string ToString()
    {
        return this.Name;
    }
}
