/*
 * Encodes a map layer as a key of path, name, caption and an optional format joined by a fixed
 * separator, and rebuilds a layer from such a key. CreateLayerKey picks the format from the layer
 * type and TryParse splits a key into the public fields. CreateLayer then dispatches on Format to
 * a GeoPackage, file geodatabase, KMZ, WMS, WFS, WMTS or WCS loader.
 */
using System;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.RTL;

public class ExternalLayerParser
{
  public const string Separator = "<---->";
  public const string GpkgTag = "GPKG";
  public const string FgdbTag = "FGDB";
  public const string KmzTag = "KMZ";
  public string Path;
  public string Name;
  public string Caption;
  public string Format;

  internal bool IsWebVector()
  {
    // True for the WFS service type name (index 2, as written by CreateLayerKey) or the KMZ tag.
    return this.Format == FormWS.ServiceTypeNames[2] || this.Format == ExternalLayerParser.KmzTag;
  }

  internal bool IsGeoPackage() => this.Format == ExternalLayerParser.GpkgTag;

  internal bool IsFileGeodatabase() => this.Format == ExternalLayerParser.FgdbTag;

  public bool TryParse(string key)
  {
    try
    {
      // Empty fields are kept, so an empty name or caption leaves every later field in its
      // place. A null key throws here and is caught below.
      string[] strArray = key.Split(new string[1]
      {
        ExternalLayerParser.Separator
      }, StringSplitOptions.None);
      // For example, "a<---->b<---->c" gives Path a, Name b and Caption c. With only three fields,
      // Format keeps whatever value it held before.
      if (strArray.Length < 3)
        return false;
      this.Path = strArray[0];
      this.Name = strArray[1];
      this.Caption = strArray[2];
      if (strArray.Length >= 4)
        this.Format = strArray[3];
      return true;
    }
    catch
    {
      return false;
    }
  }

  public static string CreateLayerKey(TGIS_Layer layer)
  {
    // GeoPackage keys store the table, not the layer name, in the name field.
    if (layer is TGIS_LayerSqlGpkgSqlite gpkgLayer)
      return ExternalLayerParser.CreateGeoPackageKey(VectorLayerExtensions.GetLayerSourcePath(layer, true), gpkgLayer);
    if (layer is TGIS_LayerFGDB)
      return ExternalLayerParser.CreateFileGeodatabaseKey(layer.Path, layer);
    if (layer is TGIS_LayerKML)
      return ExternalLayerParser.CreateKmzKey(layer.Path, layer);
    // Other layers get three fields, plus a service type name for WCS (4), WFS (2) or WMTS (3).
    string str = VectorLayerExtensions.GetLayerSourcePath(layer, false) + ExternalLayerParser.Separator + layer.Name + ExternalLayerParser.Separator + layer.Caption;
    if (layer is TGIS_LayerWCS)
      str = str + ExternalLayerParser.Separator + FormWS.ServiceTypeNames[4];
    else if (layer is TGIS_LayerWFS)
      str = str + ExternalLayerParser.Separator + FormWS.ServiceTypeNames[2];
    else if (layer is TGIS_LayerWMTS)
      str = str + ExternalLayerParser.Separator + FormWS.ServiceTypeNames[3];
    return str;
  }

  public static string CreateGeoPackageKey(
    string path,
    TGIS_LayerSqlGpkgSqlite layer)
  {
    return path + ExternalLayerParser.Separator + layer.Table + ExternalLayerParser.Separator + layer.Caption + "<---->GPKG";
  }

  public static string CreateFileGeodatabaseKey(string path, TGIS_Layer layer)
  {
    return path + ExternalLayerParser.Separator + layer.Name + ExternalLayerParser.Separator + layer.Caption + "<---->FGDB";
  }

  public static string CreateKmzKey(string path, TGIS_Layer layer)
  {
    return path + ExternalLayerParser.Separator + layer.Name + ExternalLayerParser.Separator + layer.Caption + "<---->KMZ";
  }

  internal TGIS_Layer CreateLayer()
  {
    if (this.Format == ExternalLayerParser.GpkgTag)
      return GpkgLayerImporter.OpenGpkgLayer(this.Path, this.Name, this.GetParentPath());
    if (this.Format == ExternalLayerParser.FgdbTag)
      return FileGdbLayerLoader.OpenLayer(this.Path, this.Name);
    if (this.Format == ExternalLayerParser.KmzTag)
      return KmlLayerSource.CreateKmlLayer(this.Path, this.Name, this.GetParentPath());
    // A format matching no service type name, or index 1, opens a WMS layer. Index 0 or any index
    // above 4 returns null.
    int num = AppHelpers.IndexOfTrimmedMatch(this.Format, FormWS.ServiceTypeNames);
    if (num < 0 || num == 1)
      return this.AddWmsLayer();
    switch (num)
    {
      case 2:
        return WfsService.CreateWfsLayer(this.Path);
      case 3:
        return WmtsService.CreateWmtsLayer(this.Path);
      case 4:
        return WcsService.CreateLayer(this.Path);
      default:
        return null;
    }
  }

  /// <summary>
  /// Returns the caption text before the last occurrence of the name. Caption "Group/Roads" with
  /// Name "Roads" gives index 6 and the result "Group/". It returns null when the name is missing
  /// or starts the caption.
  /// </summary>
  internal string GetParentPath()
  {
    string str = null;
    if (this.Caption != null)
    {
      int length = this.Caption.LastIndexOf(this.Name);
      if (length > 0)
        str = this.Caption.Substring(0, length);
    }
    return str;
  }

  /// <summary>
  /// Requests only the sublayer named Name, adds the layer to the main map, and returns the
  /// viewer's layer found by that name. Any exception yields null.
  /// </summary>
  private TGIS_Layer AddWmsLayer()
  {
    TGIS_LayerWMS layer = new TGIS_LayerWMS();
    try
    {
      layer.Path = this.Path;
      layer.Name = this.Name;
      layer.Caption = this.Caption;
      ((TStrings) layer.UseLayers).Add(this.Name);
      AppContext.MainForm.AddLayerWithRefresh(layer, false);
      return VectorLayerExtensions.FindLayerByName(AppContext.MainForm.tgis_ViewerWnd_0, this.Name);
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// Format is left unset, and the created layer is not returned.
  /// </summary>
  internal static void OpenLayer(string path, string name, string caption)
  {
    new ExternalLayerParser()
    {
      Path = path,
      Name = name,
      Caption = caption
    }.CreateLayer();
  }
}
