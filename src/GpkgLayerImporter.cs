using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// A class used to open and list feature layers in a SQLite GPKG database.
/// </summary>
internal class GpkgLayerImporter : LayerLoader
{
    public GpkgLayerImporter(string path)
        : base(path)
    {
        // Fixed index passed to the base loader; its meaning is defined there.
        SelectedIndex = 237;
        SetTitle(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("10160")));
    }

    /// <summary>
    /// Gets a list of tables in the gpkg database.
    /// </summary>
    /// <returns>A list of tables in the gpkg database.</returns>
    internal override List<string> GetLayerNames()
    {
        List<string> list = new List<string>();
        try
        {
            TGIS_LayerSqlGpkgSqlite gpkgLayer = new TGIS_LayerSqlGpkgSqlite();
            // An empty layer name is used here because this connection only lists layers and does
            // not open one.
            gpkgLayer.Path = BuildConnectionString(GetPath(), string.Empty);
            foreach (TGIS_LayerInfo current in gpkgLayer.GetAvailableLayers())
            {
                list.Add(current.Name);
            }
            // The layer is closed and disposed only on success. Any failure yields whatever names
            // were collected, possibly an empty list.
            gpkgLayer.CloseActiveDatasets();
            gpkgLayer.CloseConnection();
            gpkgLayer.Dispose();
        }
        catch
        {
        }
        return list;
    }

    /// <summary>
    /// Opens a layer from the gpkg database.
    /// </summary>
    /// <param name="layerName">The name of the layer to open.</param>
    /// <returns>A GIS vector layer.</returns>
    internal override TGIS_Layer CreateLayer(string layerName)
    {
        return GpkgLayerImporter.OpenGpkgLayer(GetPath(), layerName, LayerLoader.GetLayerPrefix(GetPath(), layerName, AppContext.MainForm.tgis_ViewerWnd_0));
    }

    /// <summary>
    /// Opens a layer from the gpkg database.
    /// </summary>
    /// <param name="path">The path to the gpkg file.</param>
    /// <param name="layerName">The name of the layer to open.</param>
    /// <param name="prefix">An optional string to be used to prefix the layer name.</param>
    /// <returns>A GIS vector layer.</returns>
    internal static TGIS_Layer OpenGpkgLayer(string path, string layerName, string prefix)
    {
        TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        TGIS_LayerSqlGpkgSqlite gpkgLayer = GpkgLayerImporter.CreateGpkgLayer(path, layerName, prefix);
        gpkgLayer.Open();
        AppContext.MainForm.AddLayerWithRefresh(gpkgLayer, false);
        // Looks the layer up by its possibly prefixed name, which is the name it was added to the
        // viewer under.
        TGIS_LayerVector vectorLayer = viewer.Get(gpkgLayer.Name) as TGIS_LayerVector;
        if (vectorLayer != null)
        {
            VectorLayerExtensions.SyncDefaultShapeType(vectorLayer);
        }
        // Datasets are closed after the layer is added, so the file is not held open between
        // reads.
        gpkgLayer.CloseActiveDatasets();
        return gpkgLayer;
    }

    /// <summary>
    /// Gets the gpkg layer.
    /// </summary>
    /// <param name="path">The path to the gpkg file.</param>
    /// <param name="layerName">The name of the layer to open.</param>
    /// <param name="prefix">An optional string to be used to prefix the layer name.</param>
    /// <returns>The gpkg layer.</returns>
    internal static TGIS_LayerSqlGpkgSqlite CreateGpkgLayer(string path, string layerName, string prefix = null)
    {
        // Relative paths are resolved against the project before they are stored in the connection
        // string and CustomData.
        ProjectFile.ResolveRelativePath(AppContext.MainForm.gclass1_0, ref path);
        TGIS_LayerSqlGpkgSqlite gpkgLayer = new GpkgExportLayer();
        gpkgLayer.Path = GpkgLayerImporter.BuildConnectionString(path, layerName);
        gpkgLayer.Name = layerName;
        // Stores the resolved path and the unprefixed table name, in that order, so the layer can
        // be reopened later.
        gpkgLayer.CustomData.Add(path);
        gpkgLayer.CustomData.Add(layerName);
        // The config name is derived before the prefix is applied, so the settings file follows
        // the unprefixed table name.
        gpkgLayer.ConfigName = VectorLayerExtensions.GetIniFileName(gpkgLayer);
        if (!string.IsNullOrEmpty(prefix))
        {
            gpkgLayer.Name = prefix + layerName;
        }
        return gpkgLayer;
    }

    private static string BuildConnectionString(string path, string layerName)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        // Produces newline-separated key=value pairs: Storage=Gpkg, Dialect=SQLITE, Layer=name,
        // Sqlite=path.
        stringBuilder.Append("Storage=Gpkg");
        stringBuilder.Append("\nDialect=SQLITE");
        stringBuilder.Append("\nLayer=" + layerName);
        stringBuilder.Append("\nSqlite=" + path);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Opens a GPKG database.
    /// </summary>
    internal void BrowseAndImport()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = GpkgLayerImporter.GetFileFilter();
            openFileDialog.Title = base.GetTitle();
            openFileDialog.InitialDirectory = FormOpenFileGDBLayer.SharedString;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = openFileDialog.FileName;
                if (!string.IsNullOrEmpty(fileName) && System.IO.File.Exists(fileName))
                {
                    // Remembers the chosen folder as the next starting directory, shared with the
                    // file-GDB open form.
                    FormOpenFileGDBLayer.SharedString = System.IO.Path.GetDirectoryName(fileName);
                    GpkgLayerImporter importer = new GpkgLayerImporter(fileName);
                    importer.SelectAndLoad();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            openFileDialog.Dispose();
        }
    }

    /// <summary>
    /// Gets a string containing GPKG file filter information.
    /// </summary>
    /// <returns>A string containing GPKG file filter information.</returns>
    internal static string GetFileFilter()
    {
        return Localizer2.GetLocalizedString("10118") + " (*.gpkg)|*.gpkg|" + Localizer2.GetLocalizedString("485");
    }

    /// <summary>
    /// Validates a user specified input string to see if it can be used as a layer name.
    /// </summary>
    /// <param name="name">A string with the user specified name to check.</param>
    /// <returns>True if the string is empty or not a valid layer name.</returns>
    internal static bool ValidateLayerName(string name)
    {
        name = name?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            // Returns true to mean invalid. Null or whitespace-only input is rejected without a
            // message.
            return true;
        }
        // Rejects names starting with any Unicode numeric character, not just ASCII digits.
        if (char.IsNumber(name[0]))
        {
            FormMessage.ShowTextWithIcon(name + AppConstants.ColonSeparator() + "\r\n\r\nLayer name should start with a character, not a number.", MessageBoxIcon.Hand);
            return true;
        }

        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            // Only letters, digits and underscores are allowed. The first offending character is
            // reported and nothing after it is checked.
            if (c != '_' && !char.IsLetterOrDigit(c))
            {
                FormMessage.ShowTextWithIcon(name + AppConstants.ColonSeparator() + "\r\n\r\n" + string.Format("Layer name cannot contain '{0}'.\r\nPlease replace it with underscore '_'.", c), MessageBoxIcon.Hand);
                return true;
            }
        }
        return false;
    }
}
