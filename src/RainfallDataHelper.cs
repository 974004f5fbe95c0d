/*
 * Helpers that branch on the radar manager's RadarType (Grib2, Grid, UF, or any other) to decide
 * which layers, shapes and file names hold rainfall and how rainfall tables are shaped.
 * AddRecordRow turns a stored record into an import-table row. IsRainfallLayer,
 * TryGetCustomProperty and RemoveRainfallLayers recognize radar layers in the viewer, and
 * TryGetDate parses timestamps from file names. GetImportTable and CreateTableCommand read and
 * create per-product tables, with an OLE DB query for types other than Grib2 and Grid. Only
 * AddRecordRow uses the instance's manager; the static members read it from the main form.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;

using TatukGIS.NDK;
using TatukGIS.RTL;

using PCSWMM;

internal class RainfallDataHelper
{
  private RadarDataManager radarManager;

  internal RainfallDataHelper(RadarDataManager manager)
  {
    this.radarManager = manager;
  }

  /// <summary>
  /// The record holds the name at [0] and the date at [1]; [2] goes to column 3 and, where copied,
  /// [3] goes to column 4. The table therefore needs at least four columns, and five for Grib2 and
  /// Grid rows.
  /// </summary>
  internal bool AddRecordRow(DataTable table, object[] record, string folder, ref DateTime latestDate)
  {
    DateTime recordDate;
    string filePath = null;
    object[] values = new object[table.Columns.Count];

    //record[0] is rasterNameWithoutExt
    string rasterNameWithoutExt = record[0].ToString();
    values[0] = rasterNameWithoutExt;
    values[1] = record[1];
    values[3] = record[2];
    // record[1] must be a DateTime or this cast throws. latestDate only ever moves later, so it
    // ends as the newest date seen.
    recordDate = (DateTime)values[1];
    if (recordDate > latestDate)
    {
      latestDate = recordDate;
    }

    // Grib2 rows repeat the name in column 2 and always copy record[3]. Grid rows leave column 2
    // empty and copy record[3] only when it exists. Other types need the matching .shp output in
    // the folder and return false without adding a row when it is not found.
    if (radarManager.RadarType == RadarDataManager.TRadarType.Grib2)
    {
      values[2] = rasterNameWithoutExt;
      values[4] = record[3];
      table.Rows.Add(values);
      return true;
    }
    else if (radarManager.RadarType == RadarDataManager.TRadarType.Grid)
    {
      if (record.Length > 3)  //to be safe
      {
        values[4] = record[3];
      }
      table.Rows.Add(values);
      return true;
    }
    else if (radarManager.TryGetOutputFile(folder, rasterNameWithoutExt + ".shp", ref filePath))
    {
      values[2] = filePath;
      table.Rows.Add(values);
      return true;
    }

    return false;
  }

  internal static bool IsRainfallLayer(TGIS_Layer layer)
  {
    DateTime dateTime = DateTime.Now;
    // Pixel layers never count as rainfall layers, whatever the radar type.
    if (layer == null || layer is TGIS_LayerPixel)
    {
      return false;
    }
    // For Grib2 and Grid, any vector layer GridHelper recognizes qualifies. For UF the name must
    // carry a parseable date, and other types accept a dated local file name or a forecast path.
    if (AppContext.MainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2)
    {
      TGIS_LayerVector gribLayer = layer as TGIS_LayerVector;
      return gribLayer != null && GridHelper.IsRadarGridLayer(gribLayer);
    }
    if (AppContext.MainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
    {
      TGIS_LayerVector gridLayer = layer as TGIS_LayerVector;
      return gridLayer != null && GridHelper.IsRadarGridLayer(gridLayer);
    }
    if (AppContext.MainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.UF)
    {
      TGIS_LayerVector ufLayer = layer as TGIS_LayerVector;
      return ufLayer != null && UfImporter.TryParseFileDate(ufLayer.Name, ref dateTime);
    }
    return RadarDataManager.TryParseLocalFileDate(layer.Name, ref dateTime) || RadarDataManager.IsForecastFileName(layer.Path);
  }


  /// <summary>
  /// On a match, property is replaced by the filled-in values and true is returned; otherwise
  /// property is left as passed and the result is false.
  /// </summary>
  internal static bool TryGetCustomProperty(TGIS_Shape shape, ref CustomProperty property)
  {
    FormMain formMain = AppContext.MainForm;
    if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2)
    {
      if (GridHelper.IsRadarGridLayer(shape.Layer))
      {
        property = RadarRainfall.FillShapeProperties(shape, property);
        return true;
      }
    }
    else if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
    {
      if (GridHelper.IsRadarGridLayer(shape.Layer))
      {
        property = GridHelper.GetShapeProperties(shape, property);
        return true;
      }
    }
    else if (AppContext.MainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.UF)
    {
      if (RainfallDataHelper.IsRainfallLayer(shape.Layer))
      {
        property = formMain.radarDataManager.AddShapeProperties(shape, property);
        return true;
      }
    }
    else if (formMain.radarDataManager != null && formMain.radarDataManager.IsValidFile(shape.Layer.Name))
    {
      property = formMain.radarDataManager.AddShapeProperties(shape, property);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Grib2 and Grid read the shared radar table and take its name from their product lists using
  /// AnimateProduct. UF and all other types query the Access table for that product.
  /// </summary>
  internal static void GetImportTable(out DataTable table, out string tableName)
  {
    FormMain formMain = AppContext.MainForm;
    if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2)
    {
      table = RadarRainfall.LoadRadarTable();
      tableName = LookupArrayExtensions.FindLookupText(RadarRainfall.GetRadarProducts(), formMain.radarDataManager.AnimateProduct);
      return;
    }
    if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
    {
      table = RadarRainfall.LoadRadarTable();
      tableName = LookupArrayExtensions.FindLookupText(GridHelper.GetProductList(), formMain.radarDataManager.AnimateProduct);
      return;
    }
    if (AppContext.MainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.UF)
    {
      table = RainfallDataHelper.LoadAccessTable(out tableName);
      return;
    }
    table = RainfallDataHelper.LoadAccessTable(out tableName);
  }

  /// <summary>
  /// Returns null, and tableName stays null, when the connection cannot be opened. Any exception
  /// also leaves null. Rows hold Date and MaxRainfall, sorted by date.
  /// </summary>
  private static DataTable LoadAccessTable(out string tableName)
  {
    tableName = null;
    OleDbConnection conn;
    DataTable result = null;
    FormMain formMain = AppContext.MainForm;
    try
    {
      conn = FormImport.OpenDatabase(formMain.radarDataManager.ConnectionString);
      if (conn == null)
      {
        return null;
      }
      tableName = formMain.radarDataManager.GetTableName(formMain.radarDataManager.AnimateProduct);
      // Closing brackets are doubled so the name stays inside its [ ] quoting; "a]b" becomes
      // [a]]b].
      string escapedName = (tableName ?? string.Empty).Replace("]", "]]");
      using (OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(string.Format("Select [{1}], [{2}] from [{0}] ORDER BY [{1}]", escapedName, "Date", "MaxRainfall"), conn))
      {
        result = new DataTable();
        oleDbDataAdapter.Fill(result);
      }
      conn.Close();
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
    return result;
  }

  internal static bool TryGetDate(string fileName, out DateTime date)
  {
    FormMain formMain = AppContext.MainForm;
    // date is preset to the current time, which is what callers see when no parser applies, such
    // as a Grid type without a processor.
    date = DateTime.Now;
    if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2)
    {
      return RadarRainfall.TryParseGribDate(fileName, ref date);
    }
    if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
    {
      ImportFormatBase processor;
      if (formMain.radarDataManager.TryGetGridProcessor(out processor))
      {
        // The Grid processor is given the bare file name without its folder.
        fileName = Path.GetFileName(fileName);
        return processor.TryGetTimestamp(fileName, out date);
      }
    }
    else
    {
      if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.UF)
      {
        return UfImporter.TryParseFileDate(fileName, ref date);
      }
      if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.StageIV)
      {
        return RadarDataManager.TryParseLocalFileDate(fileName, ref date);
      }
    }
    return false;
  }

  internal static OleDbCommand CreateTableCommand(OleDbConnection connection, string tableName)
  {
    OleDbCommand result;
    // Every table has Name, Date and MaxRainfall. Grib2 adds a Data OLE column, Grid adds Data,
    // Bias and BiasLog, and UF and other types keep only the three.
    string quotedName = "[" + (tableName ?? string.Empty).Replace("]", "]]") + "]";
    if (AppContext.MainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2)
    {
      result = new OleDbCommand(string.Format("Create Table {0}([Name] TEXT(255), [Date] DATETIME, [MaxRainfall] NUMBER, [Data] OLEObject)", quotedName), connection);
    }
    else if (AppContext.MainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
    {
      result = new OleDbCommand(string.Format("Create Table {0}([Name] TEXT(255), [Date] DATETIME, [MaxRainfall] NUMBER, [Data] OLEObject, [Bias] NUMBER, [BiasLog] OLEObject)", quotedName), connection);
    }
    else if (AppContext.MainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.UF)
    {
      result = new OleDbCommand(string.Format("Create Table {0}([Name] TEXT(255), [Date] DATETIME, [MaxRainfall] NUMBER)", quotedName), connection);
    }
    else
    {
      result = new OleDbCommand(string.Format("Create Table {0}([Name] TEXT(255), [Date] DATETIME, [MaxRainfall] NUMBER)", quotedName), connection);
    }
    return result;
  }

  /// <summary>
  /// Deletes the first vector layer with a non-empty path that matches the current radar type,
  /// refreshes the layer gallery and the viewer, and stops, so each call removes at most one layer.
  /// </summary>
  internal static void RemoveRainfallLayers()
  {
    FormMain formMain = AppContext.MainForm;
    TGIS_LayerVector layerVector;
    for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
    {
      if (formMain.tgis_ViewerWnd_0.Items[i] is TGIS_LayerVector)
      {
        layerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Items[i];
        if (!string.IsNullOrEmpty(layerVector.Path))
        {
          if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2)
          {
            if (!(GridHelper.IsRadarGridLayer(layerVector)))
            {
              continue;
            }
          }
          else if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
          {
            if (!(GridHelper.IsRadarGridLayer(layerVector)))
            {
              continue;
            }
          }
          else if (!(formMain.radarDataManager.IsRadarFile(layerVector.Path)))
          {
            continue;
          }

          //found it
          formMain.DeleteLayerByName(layerVector.Name);
          formMain.layerCtrl.gclass283_0.RefreshGallery();
          formMain.RefreshViewer();
          return;
        }
      }
    }
  }
}
