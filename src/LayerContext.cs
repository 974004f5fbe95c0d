/*
 * Keeps state shared between building a grid file and showing it on the map, through one lazily
 * created instance. Initialize must be called first; it stores the output path, the source layer,
 * and whether a map layer with the file's base name already exists and at what index.
 * SaveAndRefresh then writes the grid with the source layer's coordinate system and a properties
 * file, adds the file as a layer, and moves that layer back to the remembered spot or next to a
 * reference layer. Two helpers prepare the output dialog and the layer combo box.
 */
using System;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// Keeps track of a generated grid layer file and places it in the map's layer list once saved.
/// </summary>
internal class LayerContext
{
    private static LayerContext instance = null;
    private string layerName;
    private string filePath;
    private bool layerExists;
    private int layerIndex;
    private TGIS_Layer sourceLayer;
    /// <summary>
    /// Initialize does not reset this value, so one set earlier stays in effect as the last
    /// placement fallback.
    /// </summary>
    internal string targetName;

    internal static LayerContext Instance
    {
        get
        {
            if (LayerContext.instance == null)
            {
                LayerContext.instance = new LayerContext();
            }
            return LayerContext.instance;
        }
    }

    internal void Initialize(string path, TGIS_Layer layer)
    {
        this.sourceLayer = layer;
        this.filePath = path;
        this.layerName = System.IO.Path.GetFileNameWithoutExtension(path);
        // Checked before the file is added, so for example an output file dem.tif counts as
        // existing when a map layer named dem is already loaded.
        this.layerExists = this.FindExistingLayer(layerName);
    }

    private bool FindExistingLayer(string name)
    {
        // Starts at -1 so that an empty or unknown name leaves no index to restore.
        this.layerIndex = -1;
        FormMain mainForm = AppContext.MainForm;
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        if (mainForm.tgis_ViewerWnd_0.Get(name) is TGIS_Layer)
        {
            this.layerIndex = ViewerExtensions.FindLayerIndex(mainForm.tgis_ViewerWnd_0, name);
            return true;
        }
        return false;
    }

    internal void SaveAndRefresh(FloatGrid grid)
    {
        if (grid != null)
        {
            // A null grid skips writing and only re-adds the file; without a source layer, null is
            // passed as the projection.
            grid.SaveWithProjection(this.filePath, this.sourceLayer?.CS);
        }
        // The properties are written to the file path with .ini appended, for example dem.tif.ini,
        // using the existing map layer of that name or, failing that, a pixel source layer.
        this.WriteLayerProperties(this.filePath + ".ini");
        FormMain mainForm = AppContext.MainForm;
        // The name returned by the add replaces the stored one, so the move below targets the
        // layer that was actually added.
        this.layerName = ViewerExtensions.AddLayerFromFile(mainForm.tgis_ViewerWnd_0, this.filePath);
        this.RestoreLayerPosition();
        mainForm.RefreshStatusSafe(false);
        mainForm.RefreshAttributesAsync();
    }

    private void WriteLayerProperties(string iniPath)
    {
        TGIS_Layer layer = AppContext.MainForm.tgis_ViewerWnd_0.Get(layerName) as TGIS_Layer;
        if (layer != null)
        {
            ProjectFile.WriteLayerPropertiesFile(layer, iniPath);
            return;
        }
        if (this.sourceLayer is TGIS_LayerPixel)
        {
            ProjectFile.WriteLayerPropertiesFile(sourceLayer, iniPath);
        }
    }

    private void RestoreLayerPosition()
    {
        FormMain mainForm = AppContext.MainForm;
        // Placement precedence: the replaced layer's old index, then after the source layer, then
        // after targetName; with none of these, the layer stays where it was added.
        if (this.layerExists && this.layerIndex >= 0)
        {
            mainForm.MoveLayerToIndex(this.layerName, this.layerIndex);
            return;
        }
        if (this.sourceLayer != null)
        {
            mainForm.MoveLayerAfter(this.layerName, this.sourceLayer.Name);
            return;
        }
        if (!string.IsNullOrEmpty(this.targetName))
        {
            mainForm.MoveLayerAfter(this.layerName, this.targetName);
        }
    }

    internal void ChooseDemOutput(CaptionTextBox textBox, string filter, ComboBoxWithDefaultText layerComboBox)
    {
        string text = textBox.Text;
        string name = null;
        try
        {
            // A selected layer's file path, turned into a unique copy path, overrides the text box
            // value as the suggested output.
            if (layerComboBox != null && layerComboBox.SelectedIndex >= 0)
            {
                TGIS_Layer layer = AppContext.MainForm.tgis_ViewerWnd_0.Get(layerComboBox.Text) as TGIS_Layer;
                if (layer != null)
                {
                    text = AppHelpers.GetUniqueCopyPath(layer.Path);
                }
            }
            name = System.IO.Path.GetFileNameWithoutExtension(text);
            text = System.IO.Path.GetDirectoryName(text);
        }
        catch
        {
        }
        // The dialog is shown even if splitting the path threw; name may then be null.
        FormPoints2DEM.ShowSaveDialog(textBox, filter, name, text);
    }

    internal void FillLayerList(ComboBoxWithDefaultText comboBox, string layerName)
    {
        comboBox.SelectMatchingItem(layerName);
        // Falls back to the first entry when no item matched layerName.
        if (comboBox.Items.Count > 0 && comboBox.SelectedIndex < 0)
        {
            comboBox.SelectedIndex = 0;
        }
    }
}
