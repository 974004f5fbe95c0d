/*
 * Writes area-weighted rainfall for each subcatchment from a radar file into the project's
 * rainfall store, either a SQL timeseries link or an Access database. LoadRecords must run first.
 * It gets the gage layer and its subcatchment shapes, pauses the graph's refresh timer, and
 * computes each shape's area weights against the radar layer. dataLoaded is set only if all of
 * that succeeds. ApplyWeights then sums weights times cell values per shape and writes one row per
 * subcatchment. SaveFileRecord records the processed file as a forecast run, and ApplyToGraph
 * reloads the graph from the store and restarts the timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;

using TatukGIS.NDK;
using TatukGIS.RTL;

class RainfallBatchWriter
{
  private FormMain formMain;
  private RadarDataManager radarManager;

  /// <summary>
  /// ApplyToGraph, SaveFileRecord and ApplyWeights do nothing while this is false.
  /// </summary>
  private bool dataLoaded;
  /// <summary>
  /// Remembers whether the graph's refresh timer was running before loading, so it is turned back
  /// on only in that case.
  /// </summary>
  private bool graphWasEnabled;

  /// <summary>
  /// Filled by TryGetGageLayer and given part weights by CalculateAreaWeights; WriteRainfall reads
  /// each part's Share and ShapeUid.
  /// </summary>
  private List<AreaBasedShape> shapes;

  internal bool IsDataLoaded()
  {
    return this.dataLoaded;
  }

  internal RainfallBatchWriter()
  {
    this.formMain = AppContext.MainForm;
    this.radarManager = this.formMain.radarDataManager;
  }

  internal void LoadRecords(bool showErrors)
  {
    StringBuilder stringBuilder = new StringBuilder();
    TGIS_LayerVector subcatchmentLayer;
    this.dataLoaded = this.radarManager.TryGetGageLayer(showErrors, out subcatchmentLayer, out this.shapes);
    if (this.dataLoaded)
    {
      this.graphWasEnabled = this.formMain.Graph.method_13();
      // The graph is switched off while loading and switched back on, only if it was on before,
      // in ApplyToGraph or when loading fails.
      if (this.graphWasEnabled)
      {
        this.formMain.Graph.SetRefreshTimerEnabled(false);
      }
      TGIS_LayerVector radarLayer;
      RadarRainfall.TryGetRadarLayer(out radarLayer);
      if (radarLayer == null)
      {
        this.dataLoaded = false;
        if (this.graphWasEnabled)
        {
          this.formMain.Graph.SetRefreshTimerEnabled(true);
        }
      }
      if (!RadarRainfall.CalculateAreaWeights(radarLayer, subcatchmentLayer, this.shapes, "ID", stringBuilder))
      {
        this.dataLoaded = false;
        if (this.graphWasEnabled && radarLayer != null)
        {
          this.formMain.Graph.SetRefreshTimerEnabled(true);
        }
        // The messages gathered by CalculateAreaWeights are logged only when showErrors is set;
        // otherwise they are discarded.
        if (showErrors)
        {
          this.formMain.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
          return;
        }
        stringBuilder.Length = 0;
      }
    }
  }


  internal void ApplyToGraph(bool refresh)
  {
    if (this.dataLoaded)
    {
      // Only the SQL and Access kinds reload the graph. For any other kind the timer is still
      // restored below.
      if (this.radarManager.DatabaseKind == RadarDataManager.DatabaseType.SQL)
      {
        this.formMain.Graph.UpdateTimeseriesLink(this.formMain, this.formMain.radarDataManager.PrimaryTimeseriesLink, refresh);
      }
      else
      {
        if (this.radarManager.DatabaseKind == RadarDataManager.DatabaseType.Access)
        {
          this.formMain.Graph.UpdateFileByPath(this.radarManager.AccessDatabasePath, refresh);
        }
      }
      if (this.graphWasEnabled)
      {
        this.formMain.Graph.SetRefreshTimerEnabled(true);
      }
    }
  }

  internal void SaveFileRecord(string fileName, int count)
  {
    if (this.dataLoaded)
    {
      DateTime dateTime;
      dateTime = default(DateTime);
      // A file name without a parseable date records nothing. Otherwise the parsed time is passed
      // for both date arguments of the run record, with the file name stripped of its folder.
      if (RadarRainfall.TryParseGribDate(fileName, ref dateTime))
      {
        if (this.radarManager.DatabaseKind == RadarDataManager.DatabaseType.SQL)
        {
          AccessTableExporter exporter = new AccessTableExporter(this.formMain, false);
          exporter.RecordForecastRun(this.radarManager.PrimaryTimeseriesLink, Path.GetFileName(fileName), dateTime, dateTime, count, 0.0, 0.0, 0.0, 0.0, false, 0.0);
          return;
        }
        if (this.radarManager.DatabaseKind == RadarDataManager.DatabaseType.Access)
        {
          AccessDatabase.RecordForecastRun(this.radarManager.AccessDatabasePath, Path.GetFileName(fileName), dateTime, dateTime, count, 0.0, 0.0, 0.0, 0.0, false, 0.0);
        }
      }
    }
  }

  internal void ApplyWeights(string fileName, float[] values)
  {
    // values is indexed by each part's ShapeUid, and its length must equal GetAnnualTotal exactly,
    // otherwise nothing is written.
    if (this.dataLoaded && values != null && values.Length == this.formMain.radarDataManager.StatusReporterInstance.GetAnnualTotal())
    {
      this.WriteRainfall(fileName, this.shapes, values);
    }
  }

  private void WriteRainfall(string fileName, List<AreaBasedShape> shapeList, float[] values)
  {
    StringBuilder stringBuilder = new StringBuilder();
    DateTime dateTime = DateTime.Now;
    string subcatchmentId;
    string message;
    string headerText = Localizer2.GetLocalizedString("3401");
    string errorText = Localizer2.GetLocalizedString("3402");
    FormMain formMain = AppContext.MainForm;
    RadarDataManager manager = formMain.radarDataManager;
    try
    {
      AppHelpers.ShowWaitCursor();
      try
      {
        // An undated file name is reported in the details file and nothing is written to the
        // store.
        if (!(RadarRainfall.TryParseGribDate(fileName, ref dateTime)))
        {
          message = headerText + errorText + Localizer2.GetLocalizedString("3403") + fileName;
          RainfallBatchWriter.AppendDetails(fileName, message);
          return;
        }
        stringBuilder.AppendLine(string.Format("\t{0}\tRainfall ({1})", AppHelpers.PadWithSpaces(30, "Subcatchment ID"), "mm/hr"));
        int i;
        int j;
        double num;
        DataTable dataTable = new DataTable();
        dataTable.Columns.Add("Sub_ID", typeof(string));
        dataTable.Columns.Add("Rainfall", typeof(double));
        object[] rowValues = new object[dataTable.Columns.Count];
        // The progress bar's range is the shape count, and Step(i) advances it once per shape.
        formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("3404"), Path.GetFileNameWithoutExtension(fileName)), shapeList.Count);
        for (i = 0; i < shapeList.Count; i++)
        {
          //FOR EACH SUBCATCHMENT
          formMain.Step(i);
          subcatchmentId = shapeList[i].Name;
          // Shapes with a null or empty name are skipped, so the table can hold fewer rows than
          // shapeList.
          if (subcatchmentId != null && subcatchmentId != "")
          {
            num = 0.0;
            for (j = 0; j < shapeList[i].Parts.Count; j++)
            {
              // Rainfall is the weighted sum over a shape's parts. For example, Shares 0.25 and
              // 0.75 over cells holding 4.0 and 8.0 give 0.25*4 + 0.75*8 = 7.0. The result is then
              // rounded to six decimals.
              num += shapeList[i].Parts[j].Share * (values[shapeList[i].Parts[j].ShapeUid]);
            }

            num = System.Math.Round(num, 6);
            stringBuilder.AppendLine(string.Format("\t{0}\t{1}", AppHelpers.PadWithSpaces(30, subcatchmentId), num));
            rowValues[0] = subcatchmentId;
            rowValues[1] = num;
            dataTable.Rows.Add(rowValues);
          }
        }

        if (manager.DatabaseKind == RadarDataManager.DatabaseType.SQL)
        {
          manager.PrimaryTimeseriesLink.WriteRadarData(dataTable, dateTime, true, true, out message);
          // A non-null message from the SQL write is logged as an error, but the success summary
          // below is still appended.
          if (message != null)
          {
            message = errorText + Localizer2.GetLocalizedString("3406") + message;
            RainfallBatchWriter.AppendDetails(fileName, message);
          }
        }
        else
        {
          if (manager.DatabaseKind == RadarDataManager.DatabaseType.Access)
          {
            AccessDatabase.ReplaceRainfall(manager.AccessDatabasePath, dataTable, dateTime);
          }
        }
        formMain.CloseBar();
        // On the success path the details file gets the localized header with the timestamp,
        // followed by the tab-separated table built above.
        message = headerText + string.Format(Localizer2.GetLocalizedString("3405"), dateTime.ToString());
        RainfallBatchWriter.AppendDetails(fileName, message + stringBuilder.ToString());
        return;
      }
      catch (Exception ex)
      {
        // Any exception while summing or writing is recorded in the details file as an error
        // instead of being thrown.
        message = errorText + Localizer2.GetLocalizedString("3406") + ex.Message;
        RainfallBatchWriter.AppendDetails(fileName, message);
        Console.Write(ex.ToString());
      }
    }
    finally
    {
      // The cursor is reset on every exit, including the early return for an undated file.
      AppHelpers.ResetCursor();
    }
  }

  private static void AppendDetails(string fileName, string text)
  {
    try
    {
      // Details are written only when the input file itself exists. They go to the input name with
      // "_details.txt" appended, so "a.grib2" gives "a.grib2_details.txt". Write failures reach
      // only the console.
      if (!System.IO.File.Exists(fileName))
      {
        return;
      }
      FileStream fileStream = new FileStream(fileName + "_details.txt", FileMode.Append, FileAccess.Write);
      StreamWriter streamWriter = AppHelpers.CreateStreamWriter(fileStream);
      streamWriter.Write(text);
      streamWriter.Close();
      fileStream.Close();
    }
    catch (Exception ex)
    {
      Console.Write(ex.Message);
    }
  }
}
