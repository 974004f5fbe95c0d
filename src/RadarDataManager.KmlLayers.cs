/*
 * Finds forecast rainfall shapefiles, manages KML export options and moves supplementary radar
 * values into time series for the radar manager. Forecast lookups combine the output folder, the
 * forecast product index and an OLE DB query keyed by the radar start date to locate a shapefile,
 * then take the rainfall polygon layer from the map. KML options are rebuilt by resetting
 * defaults, then overlaying five flags from an INI file and the remaining values from registry
 * reads. Saving writes the same five flags back. ImportRecords reads per-row supplement text files
 * into the shared ImportBuffers lists, and ExportTimeSeries writes those lists to a time series
 * store in fixed groups keyed by their timestamp lists.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using TatukGIS.NDK;

public partial class RadarDataManager
{
  /// <summary>
  /// Returns the distinct numbers taken from the forecast folder's shapefile names, sorted
  /// ascending. It returns null when the base folder is unset or the forecast folder does not
  /// exist. A name such as "storm_FC[2,45]" yields 45: the text between "_FC[" and "]" must split
  /// into exactly two comma-separated parts, and only the second is parsed. An existing folder with
  /// no matching names gives an empty list.
  /// </summary>
  internal List<double> GetForecastTimes()
  {
    SortedDictionary<double, int> sortedDictionary = new SortedDictionary<double, int>();
    string[] files = (string[]) null;
    string path = this.BaseOutputFolder;
    char[] chArray = new char[1]{ ',' };
    if (string.IsNullOrEmpty(path))
      return (List<double>) null;
    // Appending the separator lets the product name be concatenated directly. ForecastSourceIndex
    // must be a valid index into GetRadarProducts.
    if (!path.EndsWith("\\"))
      path += "\\";
    string forecastFolder = path + RadarDataManager.GetRadarProducts()[this.ForecastSourceIndex].Name + "\\Forecast";
    if (Directory.Exists(forecastFolder))
      files = Directory.GetFiles(forecastFolder, "*.shp");
    if (files == null)
      return (List<double>) null;
    for (int index = 0; index < files.Length; ++index)
    {
      string withoutExtension = Path.GetFileNameWithoutExtension(files[index]);
      int startIndex = withoutExtension.IndexOf("_FC[");
      // startIndex > 0 requires at least one character before the tag, so a name that begins with
      // "_FC[" is skipped.
      if (startIndex > 0)
      {
        string s = withoutExtension.Substring(startIndex + 4);
        int closeIndex = s.IndexOf("]");
        if (closeIndex > 0)
        {
          string[] strArray = s.Substring(0, closeIndex).Split(chArray);
          if (strArray.Length == 2)
          {
            double key = AppHelpers.ParseDoubleOrZero(strArray[1]);
            // Keys already seen are skipped, so two files with the same second value count once
            // and the first file index is kept. Only the keys are returned.
            if (!sortedDictionary.ContainsKey(key))
              sortedDictionary.Add(key, index);
          }
        }
      }
    }
    List<double> doubleList = new List<double>();
    foreach (double key in sortedDictionary.Keys)
      doubleList.Add(key);
    return doubleList;
  }

  /// <summary>
  /// Accepts a name only when it contains "_FC[" and the text before that tag parses through
  /// TryParseLocalFileDate. The directory and extension are dropped first. Any exception counts as
  /// not a forecast name.
  /// </summary>
  internal static bool IsForecastFileName(string fileName)
  {
    try
    {
      fileName = Path.GetFileNameWithoutExtension(fileName);
      int length = fileName.IndexOf("_FC[");
      if (length < 0)
        return false;
      // result is not read after the call; only the parse's success flag is returned.
      DateTime result = DateTime.Now;
      fileName = fileName.Substring(0, length);
      return RadarDataManager.TryParseLocalFileDate(fileName, ref result);
    }
    catch
    {
      return false;
    }
  }

  /// <summary>
  /// Succeeds only when a forecast shapefile is recorded for the radar start date and resolves to
  /// an existing output file. The map's rainfall layer must also be a polygon layer from which
  /// LoadGages loads at least one shape. The file found only gates the result; the layer itself is
  /// fetched by RainfallLayerName, not opened from fileName. shapes is non-null on every return,
  /// and exceptions are shown in an error dialog and give false.
  /// </summary>
  internal bool TryGetForecastLayer(out string fileName, out TatukGIS.NDK.TGIS_LayerVector layer, out List<AreaBasedShape> shapes)
  {
    fileName = (string) null;
    layer = (TatukGIS.NDK.TGIS_LayerVector) null;
    shapes = new List<AreaBasedShape>();
    try
    {
      fileName = this.FindForecastShapeFile();
      if (string.IsNullOrEmpty(fileName))
        return false;
      // fileName is passed by ref, so the existence check below tests whatever path
      // TryGetOutputFile leaves in it.
      if (!this.TryGetOutputFile(Path.GetDirectoryName(fileName), Path.GetFileName(fileName), ref fileName))
        return false;
      if (!File.Exists(fileName))
        return false;
      // A direct cast throws if the named layer is not a vector layer, and that exception lands in
      // the catch below.
      layer = (TatukGIS.NDK.TGIS_LayerVector) this.MainForm.MapViewer.Get(this.RainfallLayerName);
      return layer != null && layer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon && this.LoadGages(layer, shapes, true) && shapes.Count != 0;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
    return false;
  }

  /// <summary>
  /// Looks up the shapefile name for the radar start date in the table named by the forecast
  /// product's Description. It returns that name's full path under the product folder, or null.
  /// Example: a row Name of "fc01" gives BaseOutputFolder\&lt;product name&gt;\fc01.shp. Only the
  /// first returned row is used, and every exception, including a failed query, is swallowed so
  /// callers just see null.
  /// </summary>
  private string FindForecastShapeFile()
  {
    string result = (string) null;
    try
    {
      // Only product indices 0 through 5 are queried; any other index returns null without opening
      // the database.
      if (this.ForecastSourceIndex >= 0 && this.ForecastSourceIndex < 6)
      {
        string productFolder = this.BaseOutputFolder + "\\" + RadarDataManager.GetRadarProducts()[this.ForecastSourceIndex].Name + "\\";
        DateTime dateTime = this.GetRadarStartDate();
        OleDbConnection dbConnection = FormImport.OpenConnection(this.ConnectionString);
        if (dbConnection != null)
        {
          OleDbCommand oleDbCommand = new OleDbCommand("", dbConnection);
          // The date is written as a #-delimited literal and must equal the stored Date exactly
          // for a row to match.
          string cmdText = string.Format("SELECT [{0}] FROM [{1}] WHERE [{2}] = #{3}#", (object) "Name", (object) RadarDataManager.GetRadarProducts()[this.ForecastSourceIndex].Description, (object) "Date", (object) AccessDatabase.ToSqlDate(dateTime));
          oleDbCommand.CommandText = cmdText;
          OleDbDataReader oleDbDataReader = (OleDbDataReader) null;
          try
          {
            oleDbDataReader = oleDbCommand.ExecuteReader();
            if (oleDbDataReader.Read())
              result = productFolder + oleDbDataReader.GetString(0) + ".shp";
          }
          finally
          {
            // The finally block runs whether or not the read succeeded, so the reader and
            // connection are closed before the method returns.
            if (oleDbDataReader != null)
              oleDbDataReader.Close();
            dbConnection.Close();
            oleDbCommand = (OleDbCommand) null;
            oleDbDataReader = (OleDbDataReader) null;
            dbConnection = (OleDbConnection) null;
          }
        }
      }
    }
    catch
    {
    }
    return result;
  }

  /// <summary>
  /// Rebuilds KML state. The exporter first loads its settings and layer options through path
  /// callbacks on a resolver bound to the INI file at OutputPath, with a search radius derived from
  /// the map's visible extent. KmlOptions are then reset to defaults and overlaid from that same
  /// INI file. ResetKmlOptions must run before ReadKmlOptions; otherwise values absent from the
  /// file would carry over from the previous option set. Errors show a dialog.
  /// </summary>
  private void LoadKmlLayers()
  {
    try
    {
      RadarDataManager.KmlPathResolver resolver = new RadarDataManager.KmlPathResolver();
      resolver.ini = new IniFile(this.OutputPath);
      double radius = this.CalculateSearchRadius(this.MainForm.MapViewer.VisibleExtent);
      this.MainForm.GetKmlExporter().LoadSettings(new Func<string, string, string>(resolver.GetGoogleLayerPath), radius);
      this.MainForm.GetKmlExporter().LoadLayerOptions(new Func<string, string>(resolver.GetKmlLayerPath), new Func<string, bool>(this.IsRadarFile));
      this.ResetKmlOptions();
      this.ReadKmlOptions(resolver.ini);
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
  }

  /// <summary>
  /// Overlays KmlOptions from two sources. Five comma-separated flags come from "KML Layers"/"Radar
  /// Layer" in the INI file, in the order SaveKmlOptions writes them: layer, labels, extrude,
  /// legend, animation. The remaining values come from registry reads with defaults. If the flag
  /// string is empty or does not split into exactly five parts, all five flags keep their current
  /// values.
  /// </summary>
  private void ReadKmlOptions(IniFile iniFile)
  {
    char[] chArray = new char[1]{ ',' };
    string flags = iniFile.ReadValue("KML Layers", "Radar Layer");
    if (!string.IsNullOrEmpty(flags))
    {
      string[] strArray = flags.Split(chArray);
      if (strArray.Length == 5)
      {
        this.KmlOptions.ExportLayer = AppHelpers.ToBoolOrFalse(strArray[0]);
        this.KmlOptions.ExportLabels = AppHelpers.ToBoolOrFalse(strArray[1]);
        this.KmlOptions.ExtrudeShapes = AppHelpers.ToBoolOrFalse(strArray[2]);
        this.KmlOptions.ExportLegend = AppHelpers.ToBoolOrFalse(strArray[3]);
        this.KmlOptions.ExportAnimation = AppHelpers.ToBoolOrFalse(strArray[4]);
      }
    }
    // The extrude height defaults to 200 and is clamped to 100..10000, so a stored 50 becomes 100
    // and 25000 becomes 10000.
    int extrudeHeight = AppHelpers.ReadRegistryInt("Google", "Radar Layer", "Extrude", 200);
    if (extrudeHeight < 100)
      extrudeHeight = 100;
    if (extrudeHeight > 10000)
      extrudeHeight = 10000;
    this.KmlOptions.ExtrudeHeight = extrudeHeight;
    double minExtrude = (double) AppHelpers.ReadRegistryInt("Google", "Radar Layer", "Min. Extrude", 0);
    this.KmlOptions.MinExtrude = minExtrude;
    this.KmlOptions.LogScale = AppHelpers.ReadRegistryBool("Google", "Radar Layer", "Log Scale", false);
    // The label color is kept as a packed ARGB integer defaulting to yellow; Color.FromArgb turns
    // the value produced by ToArgb back into the color.
    int defaultLabelColor = Color.Yellow.ToArgb();
    int labelColor = AppHelpers.ReadRegistryInt("Google", "Radar Layer", "Label Color", defaultLabelColor);
    this.KmlOptions.LabelColor = Color.FromArgb(labelColor);
    this.KmlOptions.AltitudeMode = AppHelpers.ReadRegistryInt("Google", "Radar Layer", "Altitude Mode", 1);
    this.KmlOptions.AltitudeValue = AppHelpers.ReadRegistryInt("Google", "Radar Layer", "Altitude Value", 0);
    this.KmlOptions.ExtendToGround = AppHelpers.ReadRegistryBool("Google", "Radar Layer", "Extend to Ground", false);
  }

  /// <summary>
  /// Replaces KmlOptions with a new set, so previously loaded values are dropped. The defaults turn
  /// on layer, label and legend export, colors, transparency, extrusion, outline and fill, and bind
  /// values to the Rainfall field. ExportAnimation is not set here and keeps whatever the new
  /// KmlOptionSet gives it.
  /// </summary>
  private void ResetKmlOptions()
  {
    this.KmlOptions = new KMLOptions.KmlOptionSet(null);
    this.KmlOptions.LayerName = "Radar Layer";
    this.KmlOptions.Caption = "Radar Layer";
    this.KmlOptions.ExportLayer = true;
    this.KmlOptions.ExportLabels = true;
    this.KmlOptions.ExportLegend = true;
    this.KmlOptions.UseColors = true;
    this.KmlOptions.UseTransparency = true;
    this.KmlOptions.ExtrudeShapes = true;
    this.KmlOptions.UseOutline = true;
    this.KmlOptions.UseFill = true;
    this.KmlOptions.ValueField = "Rainfall";
  }

  /// <summary>
  /// Persists exporter settings and layer options through the INI file's WriteValue. It then writes
  /// the five radar flags as one line that ReadKmlOptions parses back; booleans format as True or
  /// False. Extrude height, label color and the other registry-read values are not written by this
  /// method. Errors show a dialog.
  /// </summary>
  private void SaveKmlOptions()
  {
    try
    {
      IniFile iniFile = new IniFile(this.OutputPath);
      this.MainForm.GetKmlExporter().SaveSettings(new Action<string, string, string>(iniFile.WriteValue), "Google");
      this.MainForm.GetKmlExporter().SaveLayerOptions("KML Layers", new Func<string, bool>(this.IsRadarFile), new Action<string, string, string>(iniFile.WriteValue));
      string flags = string.Format("{0},{1},{2},{3},{4}", (object) this.KmlOptions.ExportLayer, (object) this.KmlOptions.ExportLabels, (object) this.KmlOptions.ExtrudeShapes, (object) this.KmlOptions.ExportLegend, (object) this.KmlOptions.ExportAnimation);
      iniFile.WriteValue("KML Layers", "Radar Layer", flags);
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
  }

  /// <summary>
  /// Maps AnimateProduct to its product's table name. The index found in GetProductList is used
  /// directly as an index into GetRadarProducts, so both lists must keep the same order. An
  /// unmatched product gives false and a null name.
  /// </summary>
  private bool TryGetSourceName(out string tableName)
  {
    tableName = (string) null;
    int productIndex = LookupArrayExtensions.IndexOfLookup(this.GetProductList(), this.AnimateProduct);
    if (productIndex < 0)
      return false;
    tableName = RadarDataManager.GetRadarProducts()[productIndex].Description;
    return true;
  }

  /// <summary>
  /// Sets KmlOptions.MaxValue to the largest MaxRainfall in the animated product's table between
  /// StartDate and EndDate, then derives the log-scale bounds from it. It runs only when options
  /// exist, extrusion is enabled, a source table is found and EnsureTablesImported succeeds.
  /// MinValue is fixed at 0, so LogMinValue always ends at 0 here. Errors are written to the
  /// console only.
  /// </summary>
  internal void UpdateMaxRainfall()
  {
    if (this.KmlOptions == null || !this.KmlOptions.ExtrudeShapes)
      return;
    try
    {
      string tableName;
      if (!this.TryGetSourceName(out tableName))
        return;
      if (!this.EnsureTablesImported())
        return;
      OleDbConnection dbConnection = FormImport.OpenConnection(this.ConnectionString);
      if (dbConnection != null)
      {
        // The date range includes both StartDate and EndDate. MAX returns one row even when no
        // rows match. In that case the value is null and the current settings are kept.
        OleDbCommand oleDbCommand = new OleDbCommand(string.Format("Select MAX([{0}]) FROM [{1}] WHERE [{4}] >= #{2}# AND [{4}] <= #{3}# ", (object) "MaxRainfall", (object) tableName, (object) AccessDatabase.ToSqlDate(this.StartDate), (object) AccessDatabase.ToSqlDate(this.EndDate), (object) "Date"), dbConnection);
        OleDbDataReader oleDbDataReader = (OleDbDataReader) null;
        try
        {
          oleDbDataReader = oleDbCommand.ExecuteReader();
          if (oleDbDataReader.Read() && !oleDbDataReader.IsDBNull(0))
          {
            this.KmlOptions.MaxValue = oleDbDataReader.GetDouble(0);
            this.KmlOptions.MinValue = 0.0;
            // Log scaling uses ln(value + 1), so zero maps to zero. A maximum of 24 gives ln 25,
            // about 3.22, and a maximum of 0 or below leaves LogMaxValue at 0.
            if (this.KmlOptions.MaxValue > 0.0)
              this.KmlOptions.LogMaxValue = Math.Log(this.KmlOptions.MaxValue + 1.0);
            else
              this.KmlOptions.LogMaxValue = 0.0;
            if (this.KmlOptions.MinValue > 0.0)
              this.KmlOptions.LogMinValue = Math.Log(this.KmlOptions.MinValue + 1.0);
            else
              this.KmlOptions.LogMinValue = 0.0;
          }
        }
        finally
        {
          if (oleDbDataReader != null)
            oleDbDataReader.Close();
          dbConnection.Close();
        }
      }
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  /// <summary>
  /// Returns the position of AnimateProduct in GetProductList, or -1 when no product is set or it
  /// is not in the list.
  /// </summary>
  internal int GetSourceIndex()
  {
    return this.AnimateProduct == null ? -1 : LookupArrayExtensions.IndexOfLookup(this.GetProductList(), this.AnimateProduct);
  }

  /// <summary>
  /// Returns the render settings path, without extension, for a product. Indices below 8 share
  /// rootFolder\render_base and higher ones use rootFolder\render_other, so index 3 gives
  /// ...\render_base. If the matching .ini file is missing, it is first written from a newly
  /// constructed vector layer's properties. A null or empty root folder yields null.
  /// </summary>
  internal string GetRenderFolder(int productIndex)
  {
    string filename = (string) null;
    TGIS_LayerVector tgisLayerVector = new TGIS_LayerVector();
    string rootFolder = this.GetRootFolder();
    if (string.IsNullOrEmpty(rootFolder))
      return (string) null;
    string path;
    if (productIndex < 8)
    {
      path = rootFolder + "\\render_base";
      filename = path + ".ini";
      if (!File.Exists(filename))
        ProjectFile.WriteLayerPropertiesFile(tgisLayerVector, filename);
    }
    else
    {
      path = rootFolder + "\\render_other";
      filename = path + ".ini";
      if (!File.Exists(filename))
        ProjectFile.WriteLayerPropertiesFile(tgisLayerVector, filename);
    }
    return path;
  }

  /// <summary>
  /// Fills the shared ImportBuffers from the supplement files of two products. Rows of product 8
  /// feed the bias, multiplier and power lists with TimeStamps1; rows of product 7 feed the
  /// direction and speed lists with TimeStamps3. In each row, column 0 is a shape name and column 1
  /// its date, which also picks a yyyyMM subfolder. A value set and its timestamp are appended
  /// together only when the file reads successfully, so each list stays aligned with its timestamps
  /// for ExportTimeSeries.
  /// </summary>
  private void ImportRecords(DateTime fromDate, DateTime toDate)
  {
    try
    {
      DataTable coefficientTable = this.LoadTableForRange(fromDate, this.EndDate, RadarDataManager.GetRadarProducts()[8].Description);
      int count1 = coefficientTable.Rows.Count;
      if (count1 > 0)
      {
        this.MainForm.SetProgressBar(Localizer2.GetLocalizedString("3434"), count1);
        // The bar is stepped about every hundredth of the rows. For 250 rows, progressStep is 2, so it
        // steps every third row. Under 100 rows, progressStep is 0 and it steps on every row.
        int progressStep = count1 / 100;
        int counter = 0;
        string baseFolder = this.BaseOutputFolder;
        if (!baseFolder.EndsWith("\\"))
          baseFolder += "\\";
        string productFolder = baseFolder + RadarDataManager.GetRadarProducts()[8].Name;
        if (!productFolder.EndsWith("\\"))
          productFolder += "\\";
        for (int index = 0; index < coefficientTable.Rows.Count; ++index)
        {
          string shapeName = coefficientTable.Rows[index].ItemArray[0].ToString();
          DateTime dateTime = (DateTime) coefficientTable.Rows[index].ItemArray[1];
          // Example: shape "abc" resolves to <product folder>\<yyyyMM of its
          // date>\abc.shp_sup.txt.
          string supplementPath = productFolder + dateTime.ToString("yyyyMM") + "\\" + shapeName + ".shp_sup.txt";
          float bias = 0.0f;
          float biasValue2 = 0.0f;
          float biasValue3 = 0.0f;
          float multiplier = 0.0f;
          float power = 0.0f;
          if (this.ReadSupplementFile(supplementPath, out bias, out biasValue2, out biasValue3, out multiplier, out power))
          {
            this.ImportBuffers.Values1.Add(bias);
            this.ImportBuffers.Values2.Add(biasValue2);
            this.ImportBuffers.Values3.Add(biasValue3);
            this.ImportBuffers.TimeStamps1.Add(dateTime);
            this.ImportBuffers.Values4.Add(multiplier);
            this.ImportBuffers.Values5.Add(power);
          }
          ++counter;
          // Resetting after progressStep + 1 rows keeps the number of Step calls near one hundred
          // whatever the table size.
          if (counter > progressStep)
          {
            counter = 0;
            this.MainForm.Step(index);
          }
        }
      }
      DataTable motionTable = this.LoadTableForRange(fromDate, this.EndDate, RadarDataManager.GetRadarProducts()[7].Description);
      int count2 = motionTable.Rows.Count;
      if (count2 > 0)
      {
        // The bar is resized to cover both tables, so the second loop continues from where the
        // first ended.
        this.MainForm.SetProgressBar(Localizer2.GetLocalizedString("3434"), count1 + motionTable.Rows.Count);
        int motionProgressStep = motionTable.Rows.Count / 100;
        int motionCounter = 0;
        string motionBaseFolder = this.BaseOutputFolder;
        if (!motionBaseFolder.EndsWith("\\"))
          motionBaseFolder += "\\";
        string motionProductFolder = motionBaseFolder + RadarDataManager.GetRadarProducts()[7].Name;
        if (!motionProductFolder.EndsWith("\\"))
          motionProductFolder += "\\";
        for (int index = 0; index < motionTable.Rows.Count; ++index)
        {
          string motionShapeName = motionTable.Rows[index].ItemArray[0].ToString();
          DateTime dateTime = (DateTime) motionTable.Rows[index].ItemArray[1];
          string motionSupplementPath = motionProductFolder + dateTime.ToString("yyyyMM") + "\\" + motionShapeName + ".shp_sup.txt";
          double dst;
          double speed = dst = 0.0;
          if (this.ReadStormSpeedDirection(motionSupplementPath, ref dst, ref speed))
          {
            // The knot speed is converted to km/h, at 1.852 km/h per knot, before storing; dst is
            // stored unchanged.
            double speedKmh = speed * 1.852;
            this.ImportBuffers.Values12.Add((float) dst);
            this.ImportBuffers.Values13.Add((float) speedKmh);
            this.ImportBuffers.TimeStamps3.Add(dateTime);
          }
          ++motionCounter;
          if (motionCounter > motionProgressStep)
          {
            motionCounter = 0;
            // Offsetting by count1 places this loop's progress after the first table's rows on the
            // combined bar.
            this.MainForm.Step(index + count1);
          }
        }
      }
      this.MainForm.CloseBar();
    }
    catch (Exception ex)
    {
      // On any failure, every list this method appends to is cleared, so a partial import never
      // leaves values and timestamps of different lengths. Buffers it does not touch are left as
      // they are.
      Console.Write(ex.ToString());
      this.ImportBuffers.Values1.Clear();
      this.ImportBuffers.Values2.Clear();
      this.ImportBuffers.Values3.Clear();
      this.ImportBuffers.Values4.Clear();
      this.ImportBuffers.Values5.Clear();
      this.ImportBuffers.TimeStamps1.Clear();
      this.ImportBuffers.Values12.Clear();
      this.ImportBuffers.Values13.Clear();
      this.ImportBuffers.TimeStamps3.Clear();
      this.MainForm.CloseBar();
    }
  }

  /// <summary>
  /// Reads five numbers from a supplement text file, each the last space-separated token on its
  /// line. The bias key line gives bias, and the next two lines give biasValue2 and biasValue3. The
  /// coefficient key line gives multiplier, and the next line gives power. It returns true only if
  /// the bias block came before the coefficient block. A missing file, a key on the final line or a
  /// non-numeric token ends in false, with any exception logged to the console.
  /// </summary>
  private bool ReadSupplementFile(
    string filePath,
    out float bias,
    out float biasValue2,
    out float biasValue3,
    out float multiplier,
    out float power)
  {
    string coefficientKey = "REFLECT-TO-PRECIP RATE CONVERSION MULTIPLICATIVE COEFFICIENT";
    string biasKey = "GAGE/RADAR BIAS ESTIMATE";
    bias = 0.0f;
    biasValue2 = 0.0f;
    biasValue3 = 0.0f;
    multiplier = 0.0f;
    power = 0.0f;
    char[] chArray = new char[1]{ ' ' };
    bool biasFound = false;
    try
    {
      if (!File.Exists(filePath))
        return false;
      string[] strArray1 = AppHelpers.ReadTextLines(filePath);
      for (int index = 0; index < strArray1.Length; ++index)
      {
        string line = strArray1[index];
        if (line.IndexOf(coefficientKey, StringComparison.InvariantCultureIgnoreCase) >= 0)
        {
          string[] strArray2 = line.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
          multiplier = Convert.ToSingle(strArray2[strArray2.Length - 1]);
          ++index;
          string[] strArray3 = strArray1[index].Split(chArray, StringSplitOptions.RemoveEmptyEntries);
          power = Convert.ToSingle(strArray3[strArray3.Length - 1]);
          // Returning here means a bias block that follows the coefficient lines is never read.
          return biasFound;
        }
        if (line.IndexOf(biasKey, StringComparison.InvariantCultureIgnoreCase) >= 0)
        {
          string[] strArray2 = line.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
          bias = Convert.ToSingle(strArray2[strArray2.Length - 1]);
          // Advancing index here consumes the value lines, so the loop's own increment resumes
          // after them.
          ++index;
          string[] strArray3 = strArray1[index].Split(chArray, StringSplitOptions.RemoveEmptyEntries);
          biasValue2 = Convert.ToSingle(strArray3[strArray3.Length - 1]);
          ++index;
          string[] strArray4 = strArray1[index].Split(chArray, StringSplitOptions.RemoveEmptyEntries);
          biasValue3 = Convert.ToSingle(strArray4[strArray4.Length - 1]);
          biasFound = true;
        }
      }
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
    return false;
  }

  /// <summary>
  /// Writes every non-empty ImportBuffers group to the time series store for KmlFileName. One
  /// FunctionType and one TimeSeriesType are reused, and their descriptors are reset from
  /// ProductMetrics before each write. Groups run in a fixed order, and each write advances the
  /// progress bar by one. Afterwards, already-loaded series of the scenario whose path matches
  /// KmlFileName are reloaded. If seeding unit definitions fails, nothing is written and no bar
  /// opens.
  /// </summary>
  private void ExportTimeSeries()
  {
    MdbTimeSeriesStore store = new MdbTimeSeriesStore(this.MainForm);
    if (!store.SeedUnitDefinitions(this.KmlFileName))
      return;
    try
    {
      this.MainForm.SetProgressBar(Localizer2.GetLocalizedString("3435"), RadarDataManager.ProductMetrics.Length);
      int step = 1;
      FunctionType functionType = new FunctionType();
      functionType.Category = Localizer2.GetLocalizedString("998");
      // This single location is reused for every series; its ID is overwritten before each write.
      TimeSeriesType timeSeriesType = functionType.GetOrAddLocation(functionType.Category);
      if (this.ImportBuffers.TimeStamps2.Count > 0)
      {
        functionType.Category = RadarDataManager.ProductMetrics[1].Code;
        functionType.Type = RadarDataManager.ProductMetrics[1].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[1].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[1].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps2, this.ImportBuffers.Values6, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        functionType.Category = RadarDataManager.ProductMetrics[6].Code;
        functionType.Type = RadarDataManager.ProductMetrics[6].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[6].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[6].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps2, this.ImportBuffers.Values9, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        functionType.Category = RadarDataManager.ProductMetrics[3].Code;
        functionType.Type = RadarDataManager.ProductMetrics[3].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[3].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[3].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps2, this.ImportBuffers.Values7, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        functionType.Category = RadarDataManager.ProductMetrics[5].Code;
        functionType.Type = RadarDataManager.ProductMetrics[5].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[5].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[5].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps2, this.ImportBuffers.Values8, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
      }
      // Values10 and Values11 have no timestamp list of their own. They are written against
      // TimeStamps2 when the counts match, otherwise against TimeStamps4, and are skipped if
      // neither matches. Only Values10's count is checked, so Values11 must have the same length.
      if (this.ImportBuffers.Values10.Count > 0)
      {
        List<DateTime> dateTimeList = (List<DateTime>) null;
        if (this.ImportBuffers.TimeStamps2.Count == this.ImportBuffers.Values10.Count)
          dateTimeList = this.ImportBuffers.TimeStamps2;
        else if (this.ImportBuffers.TimeStamps4.Count == this.ImportBuffers.Values10.Count)
          dateTimeList = this.ImportBuffers.TimeStamps4;
        if (dateTimeList != null)
        {
          this.ApplySeriesDescriptor(11, functionType, timeSeriesType);
          timeSeriesType.SetData(dateTimeList, this.ImportBuffers.Values10, false);
          store.WriteTimeSeries(timeSeriesType, functionType);
          this.MainForm.Step(step++);
          this.ApplySeriesDescriptor(12, functionType, timeSeriesType);
          timeSeriesType.SetData(dateTimeList, this.ImportBuffers.Values11, false);
          store.WriteTimeSeries(timeSeriesType, functionType);
          this.MainForm.Step(step++);
        }
      }
      if (this.ImportBuffers.TimeStamps1.Count > 0)
      {
        functionType.Category = RadarDataManager.ProductMetrics[0].Code;
        functionType.Type = RadarDataManager.ProductMetrics[0].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[0].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[0].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps1, this.ImportBuffers.Values1, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        functionType.Category = RadarDataManager.ProductMetrics[2].Code;
        functionType.Type = RadarDataManager.ProductMetrics[2].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[2].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[2].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps1, this.ImportBuffers.Values2, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        functionType.Category = RadarDataManager.ProductMetrics[4].Code;
        functionType.Type = RadarDataManager.ProductMetrics[4].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[4].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[4].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps1, this.ImportBuffers.Values3, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        functionType.Category = RadarDataManager.ProductMetrics[9].Code;
        functionType.Type = RadarDataManager.ProductMetrics[9].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[9].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[9].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps1, this.ImportBuffers.Values4, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        functionType.Category = RadarDataManager.ProductMetrics[10].Code;
        functionType.Type = RadarDataManager.ProductMetrics[10].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[10].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[10].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps1, this.ImportBuffers.Values5, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
      }
      if (this.ImportBuffers.TimeStamps3.Count > 0)
      {
        functionType.Category = RadarDataManager.ProductMetrics[7].Code;
        functionType.Type = RadarDataManager.ProductMetrics[7].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[7].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[7].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps3, this.ImportBuffers.Values12, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        functionType.Category = RadarDataManager.ProductMetrics[8].Code;
        functionType.Type = RadarDataManager.ProductMetrics[8].Name;
        functionType.DataUnits = RadarDataManager.ProductMetrics[8].Path;
        timeSeriesType.ID = RadarDataManager.ProductMetrics[8].Description;
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps3, this.ImportBuffers.Values13, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
      }
      if (this.ImportBuffers.TimeStamps4.Count > 0)
      {
        this.ApplySeriesDescriptor(13, functionType, timeSeriesType);
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps4, this.ImportBuffers.Values14, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        this.ApplySeriesDescriptor(14, functionType, timeSeriesType);
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps4, this.ImportBuffers.Values15, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        this.ApplySeriesDescriptor(15, functionType, timeSeriesType);
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps4, this.ImportBuffers.Values16, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        this.ApplySeriesDescriptor(16, functionType, timeSeriesType);
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps4, this.ImportBuffers.Values17, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
      }
      if (this.ImportBuffers.TimeStamps5.Count > 0)
      {
        this.ApplySeriesDescriptor(17, functionType, timeSeriesType);
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps5, this.ImportBuffers.Values18, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        this.ApplySeriesDescriptor(18, functionType, timeSeriesType);
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps5, this.ImportBuffers.Values19, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        this.ApplySeriesDescriptor(19, functionType, timeSeriesType);
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps5, this.ImportBuffers.Values20, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
        this.ApplySeriesDescriptor(20, functionType, timeSeriesType);
        timeSeriesType.SetData(this.ImportBuffers.TimeStamps5, this.ImportBuffers.Values21, false);
        store.WriteTimeSeries(timeSeriesType, functionType);
        this.MainForm.Step(step++);
      }
      // Finds the scenario whose file path equals KmlFileName, ignoring case and surrounding
      // spaces; only the first match is used.
      FileType fileType = (FileType) null;
      for (int index = 0; index < this.MainForm.GetContext().Scenarios.Count; ++index)
      {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.MainForm.GetContext().Scenarios[index].FilePath, this.KmlFileName))
        {
          fileType = this.MainForm.GetContext().Scenarios[index];
          break;
        }
      }
      if (fileType != null)
      {
        for (int index = 0; index < fileType.Fns.Count; ++index)
        {
          functionType = fileType.Fns[index];
          for (int idx = 0; idx < functionType.Locations.Count; ++idx)
          {
            timeSeriesType = functionType.Locations[idx];
            // Only series already loaded are reread from the store; unloaded series are left
            // untouched.
            if (timeSeriesType.IsLoaded)
              MdbTimeSeriesStore.LoadTimeSeries(timeSeriesType);
          }
        }
      }
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
    finally
    {
      store.CloseConnection();
    }
    // CloseBar sits after the finally block and the catch does not rethrow, so it also runs after
    // an exception.
    this.MainForm.CloseBar();
  }

  /// <summary>
  /// Copies the Code, Name and Path of ProductMetrics[metricIndex] onto the function's Category,
  /// Type and DataUnits, and its Description onto the series ID. These are the same assignments
  /// written inline for the other groups in ExportTimeSeries. metricIndex must lie within
  /// ProductMetrics.
  /// </summary>
  private void ApplySeriesDescriptor(int metricIndex, FunctionType function, TimeSeriesType series)
  {
    function.Category = RadarDataManager.ProductMetrics[metricIndex].Code;
    function.Type = RadarDataManager.ProductMetrics[metricIndex].Name;
    function.DataUnits = RadarDataManager.ProductMetrics[metricIndex].Path;
    series.ID = RadarDataManager.ProductMetrics[metricIndex].Description;
  }

  /// <summary>
  /// Returns true only for a non-null layer with a single parameter set whose renderer matches
  /// every listed value exactly: colors, sizes, value ranges, zones, rounding and the Rainfall
  /// expression. Any single difference or an extra parameter set gives false, so these values must
  /// match whatever renderer is meant to count as the default.
  /// </summary>
  public static bool IsDefaultRainfallLayer(TGIS_LayerVector layer)
  {
    return layer != null && layer.ParamsList.Count == 1 && layer.Params.Render.ColorDefault.Equals((object) TGIS_Color.White) && layer.Params.Render.EndColor.Equals((object) TGIS_Color.Red) && layer.Params.Render.EndColorEx.Equals((object) TGIS_Color.Blue) && layer.Params.Render.EndSize == 480 && layer.Params.Render.EndSizeEx == 480 && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Params.Render.Expression, "Rainfall") && layer.Params.Render.MaxVal == 1600.0 && layer.Params.Render.MaxValEx == 75.0 && layer.Params.Render.MinVal == 75.0 && layer.Params.Render.MinValEx == 0.04 && layer.Params.Render.Round == 0 && layer.Params.Render.SizeDefault == 120 && layer.Params.Render.StartColor.Equals((object) TGIS_Color.Blue) && layer.Params.Render.StartColorEx.Equals((object) TGIS_Color.FromRGB((byte) 196, byte.MaxValue, byte.MaxValue)) && layer.Params.Render.StartSize == 2 && layer.Params.Render.StartSizeEx == 2 && layer.Params.Render.Zones == -5 && layer.Params.Render.ZonesEx == -5;
  }
}
