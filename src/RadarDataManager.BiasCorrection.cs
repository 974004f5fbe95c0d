/*
 * Corrects radar rainfall with a bias factor taken from rain gage readings. TryPrepareRainGage
 * picks the gage file and its rainfall function, storing them in gageFileType and LogLevel; it
 * must run before TryEstimateBias, which reads both. TryEstimateBias parses the file's date and
 * calls ComputeMovingAverageBias. That method totals gage and radar rainfall over the lag window
 * through GetGageRainfallSeries and averages the accepted ratios into LastBias, stamping
 * LastGageTime. ApplyRadarBias then multiplies each shape's radar value by the chosen bias and
 * writes a details text file, while ComputeBiasFactor and AppendBiasReport describe which bias
 * source was chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

public partial class RadarDataManager
{
    /// <summary>
    /// Returns the first sample only when the series starts no more than toleranceMinutes after
    /// time; a series starting before time always passes because the difference is negative. With
    /// convertToRate the depth is scaled to an hourly rate using the first interval, e.g. 2 over a
    /// 900 s step gives 2 * 3600 / 900 = 8 per hour. Equal first timestamps (zero seconds) leave
    /// the value unscaled.
    /// </summary>
    private bool TryGetFirstRainfall(TimeSeriesType series, DateTime time, int toleranceMinutes, bool convertToRate, out float rainfall)
    {
        rainfall = 0f;
        DateTime firstTime = series.Time[0];
        TimeSpan timeSpan = (firstTime - time);
        if (timeSpan.TotalMinutes > (double)toleranceMinutes)
        {
            return false;
        }
        rainfall = series.Value[0];
        if (convertToRate)
        {
            DateTime startTime = series.Time[0];
            timeSpan = (series.Time[1] - startTime);
            double totalSeconds = timeSpan.TotalSeconds;
            if (totalSeconds > 0.0)
            {
                rainfall = (float)((double)rainfall * 3600.0 / totalSeconds);
            }
        }
        return true;
    }

    /// <summary>
    /// Mirror of TryGetFirstRainfall for the end of the series: accepts when time is at most
    /// toleranceMinutes after the last sample, and converts using the last interval between the
    /// final two timestamps.
    /// </summary>
    private bool TryGetLastRainfall(TimeSeriesType series, DateTime time, int toleranceMinutes, bool convertToRate, out float rainfall)
    {
        DateTime lastTime = series.Time[series.Time.Length - 1];
        TimeSpan timeSpan = (time - lastTime);
        rainfall = 0f;
        if (timeSpan.TotalMinutes > (double)toleranceMinutes)
        {
            return false;
        }
        rainfall = series.Value[series.Value.Length - 1];
        if (convertToRate)
        {
            DateTime previousTime = series.Time[series.Value.Length - 2];
            timeSpan = (series.Time[series.Value.Length - 1] - previousTime);
            double totalSeconds = timeSpan.TotalSeconds;
            if (totalSeconds > 0.0)
            {
                rainfall = (float)((double)rainfall * 3600.0 / totalSeconds);
            }
        }
        return true;
    }

    /// <summary>
    /// Finds the interval [Time[i-1], Time[i]) that holds time and returns the value stored at the
    /// interval's end, Value[i], without blending neighbours. Both gaps must be within tolerance:
    /// samples at 10:00 and 10:15 with time 10:05 pass at tolerance 10 (gaps 5 and 10) but fail at
    /// tolerance 5. A time before the first sample or at or after the last returns false. The scan
    /// assumes ascending times and stops at the first matching interval.
    /// </summary>
    private bool TryGetInterpolatedRainfall(TimeSeriesType series, DateTime time, int toleranceMinutes, bool convertToRate, out float rainfall)
    {
        rainfall = 0f;
        TimeSpan timeSpan = default(TimeSpan);
        for (int i = 1; i < series.Time.Length; i++)
        {
            if (series.Time[i - 1] <= time && time < series.Time[i])
            {
                timeSpan = (time - series.Time[i - 1]);
                TimeSpan timeSpanAfter = (series.Time[i] - time);
                if (!(timeSpan.TotalMinutes > (double)toleranceMinutes) && !(timeSpanAfter.TotalMinutes > (double)toleranceMinutes))
                {
                    rainfall = series.Value[i];
                    if (convertToRate)
                    {
                        DateTime previousTime = series.Time[i - 1];
                        timeSpan = (series.Time[i] - previousTime);
                        double totalSeconds = timeSpan.TotalSeconds;
                        if (totalSeconds > 0.0)
                        {
                            rainfall = (float)((double)rainfall * 3600.0 / totalSeconds);
                        }
                    }
                    return true;
                }
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Validates a gage layer and readies its rainfall series for bias estimation. On success
    /// gageFileType holds the file and LogLevel holds the rainfall function index. Unsupported
    /// units return false with errorMessage left null; the message box appears only outside
    /// realtime mode.
    /// </summary>
    internal bool TryPrepareRainGage(TGIS_Layer layer, bool realtime, out string errorMessage)
    {
        errorMessage = null;
        if (!MainForm.TryGetFileType(layer, out FileType fileType))
        {
            errorMessage = Localizer2.GetLocalizedString("3303");
            return false;
        }
        // In realtime mode the const_5 format is accepted alongside realtime databases.
        bool isTslFormat = fileType.Format == FileFormat.const_5;
        gageFileType = fileType;
        if (fileType.Format == FileFormat.const_2)
        {
            MainForm.Graph.IsFileReady(fileType);
        }
        if (realtime && !gageFileType.IsRealtimeDB && !isTslFormat)
        {
            errorMessage = Localizer2.GetLocalizedString("3304");
            return false;
        }
        if (!TryFindRainfallFunction(fileType, out int functionIndex))
        {
            errorMessage = Localizer2.GetLocalizedString("3305");
            return false;
        }
        // LogLevel holds the function index here; ComputeMovingAverageBias passes it as the gage
        // function to GetGageRainfallSeries.
        LogLevel = functionIndex;
        FunctionType functionType = fileType.Fns[LogLevel];
        string dataUnits = functionType.DataUnits;
        // Only these exact, case-sensitive unit strings count as depth or intensity; anything
        // else, such as "MM", takes the unsupported path below.
        if (dataUnits == "mm" || dataUnits == "in" || dataUnits == "in." || dataUnits == "inches" || dataUnits == "in/hr" || dataUnits == "in./hr" || dataUnits == "inches/hr" || dataUnits == "mm/hr")
        {
            for (int i = 0; i < functionType.Locations.Count; i++)
            {
                TimeSeriesType series = functionType.Locations[i];
                // Series are loaded now so the later copies in GetGageRainfallSeries find values;
                // realtime databases read through AccessDatabase, other files load themselves.
                if (!series.IsLoaded)
                {
                    if (gageFileType.IsRealtimeDB)
                    {
                        AccessDatabase.ReadAllValues(series);
                    }
                    else
                    {
                        series.EnsureLoaded();
                    }
                }
            }
            return true;
        }
        if (!realtime)
        {
            FormMessage.ShowTextWithIcon(string.Format("{2} ({0}) is not supported ({1}).", new object[3] { functionType.DataUnits, fileType.Name, functionType.Type }) + "\r\n\r\nPlease convert it to intensity rainfall in mm/hr and try again.", MessageBoxIcon.Hand);
        }
        return false;
    }

    /// <summary>
    /// Returns the index of the first rainfall function. For realtime databases and const_5 files a
    /// function qualifies by a trimmed, case-insensitive sensor name of PRECIP, or, for const_5
    /// with a nonzero TSL.Type, by IsRainfall. Other files take the first IsRainfall function. When
    /// nothing matches, functionIndex ends equal to Fns.Count rather than -1.
    /// </summary>
    internal bool TryFindRainfallFunction(FileType fileType, out int functionIndex)
    {
        functionIndex = -1;
        if (fileType == null || fileType.Fns == null || fileType.Fns.Count == 0)
        {
            return false;
        }
        bool isTslFormat = fileType.Format == FileFormat.const_5;
        int i = 0;
        for (; i < fileType.Fns.Count; i++)
        {
            FunctionType functionType = fileType.Fns[i];
            if (fileType.IsRealtimeDB || isTslFormat)
            {
                if (isTslFormat && (int)fileType.TSL.Type != 0 && functionType.IsRainfall)
                {
                    break;
                }
                if (AppHelpers.EqualsIgnoreCaseTrimmed(functionType.SensorName, "PRECIP"))
                {
                    break;
                }
                continue;
            }
            if (functionType.IsRainfall)
            {
                break;
            }
        }
        functionIndex = i;
        return i < fileType.Fns.Count;
    }

    /// <summary>
    /// Picks the bias and a tab-separated summary of count, bias and source. Bias off gives 1.0. A
    /// calculated bias uses LastBias. Otherwise LastBias is reused when IsEnabled and time is
    /// strictly between 0 and 1 hour after LastGageTime, else settings.Scale applies. Example:
    /// LastGageTime 10:00 and time 10:40 (0.67 h) reuse LastBias, while 11:00 (exactly 1 h) or any
    /// earlier time falls to Scale.
    /// </summary>
    internal double ComputeBiasFactor(BiasSettings settings, DateTime time, bool biasCalculated, StringBuilder report, out string summary)
    {
        bool previousBiasUsed = false;
        TimeSpan timeSpan = (time - LastGageTime);
        string format = "{0} \t {1} \t {2}";
        double bias;
        if (!settings.BiasApplied)
        {
            bias = 1.0;
            // The count column shows 0 here, since no gages were evaluated with the bias off.
            summary = string.Format(format, 0, 1, "Bias is off");
        }
        else if (!biasCalculated)
        {
            if (settings.IsEnabled && timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 1.0)
            {
                bias = LastBias;
                previousBiasUsed = true;
                summary = string.Format(format, ActiveIndex, bias, "Previous bias");
            }
            else
            {
                bias = settings.Scale;
                summary = string.Format(format, ActiveIndex, bias, "Default bias");
            }
        }
        else
        {
            bias = LastBias;
            summary = string.Format(format, ActiveIndex, LastBias, "Bias calculated");
        }
        // No product bias is considered on this path, so the report is built with productBiasUsed
        // false.
        AppendBiasReport(settings, biasCalculated, previousBiasUsed, false, bias, report);
        return bias;
    }

    /// <summary>
    /// ActiveIndex is reset first so a skipped estimate reports zero gages used. The estimate flag,
    /// the bias option and loaded data must all hold; failing any of them returns false without a
    /// report line, while a file name without a date adds one.
    /// </summary>
    internal bool TryEstimateBias(string fileName, bool realtime, bool estimate, StringBuilder report)
    {
        ActiveIndex = 0;
        if (!estimate)
        {
            return false;
        }
        if (!BiasOptions.BiasApplied)
        {
            return false;
        }
        if (!BiasOptions.DataLoaded)
        {
            return false;
        }
        if (!RainfallDataHelper.TryGetDate(fileName, out DateTime fileTime))
        {
            report.Append(string.Format(Localizer2.GetLocalizedString("3308"), fileName));
            return false;
        }
        // Realtime const_5 files refresh their series first so the lag window includes the newest
        // gage readings.
        if (gageFileType.Format == FileFormat.const_5 && gageFileType.TSL != null && realtime)
        {
            gageFileType.TSL.RefreshFileSeries(gageFileType, realtime, out var _);
        }
        return ComputeMovingAverageBias(BiasOptions, fileName, fileTime, report);
    }

    /// <summary>
    /// Averages gage-to-radar ratios over [endTime - LagHours, endTime]. Gage totals come from
    /// function LogLevel, mapped by each record's Column; radar totals come from ExportFileType
    /// function 0, mapped by Row. A pair counts when both totals reach Offset, the radar total is
    /// nonzero and the ratio lies within [MinWeight, MaxRatio]. Example: Offset 1, MaxRatio 2,
    /// ratios 1.2, 0.8 and 3.0 give (1.2 + 0.8) / 2 = 1.0. With MinGageCount 3, those two valid
    /// pairs are too few.
    /// </summary>
    internal bool ComputeMovingAverageBias(BiasSettings settings, string fileName, DateTime endTime, StringBuilder report)
    {
        try
        {
            DateTime startTime = endTime.AddHours(-settings.LagHours);
            double[] gageTotals = GetGageRainfallSeries(gageFileType, LogLevel, startTime, endTime, useColumnIndex: true);
            double[] radarTotals = GetGageRainfallSeries(ExportFileType, 0, startTime, endTime);
            int validCount = 0;
            double biasSum = 0.0;
            double ratio;
            for (int i = 0; i < gageTotals.Length; i++)
            {
                if (radarTotals[i] >= (double)settings.Offset && radarTotals[i] != 0.0 && gageTotals[i] >= (double)settings.Offset)
                {
                    ratio = gageTotals[i] / radarTotals[i];
                    if (ratio >= (double)settings.MinWeight && ratio <= (double)settings.MaxRatio)
                    {
                        biasSum += ratio;
                        validCount++;
                    }
                }
            }
            // ActiveIndex records the accepted count on both the success and the failure paths;
            // ApplyRadarBias later stores it in ImportBuffers.Values19.
            ActiveIndex = validCount;
            // With too few gages, LastBias and LastGageTime stay untouched, so a previous bias can
            // still be reused within the hour. The report lists the settings and every gage,
            // marking rejected ones "(ignored)".
            if (validCount < settings.MinGageCount)
            {
                report.AppendLine(Localizer2.GetLocalizedString("3309"));
                report.AppendLine($"       Moving average:                     {settings.LagHours} hr");
                report.AppendLine($"       Minimum gage bias:                  {settings.MinWeight}");
                report.AppendLine($"       Maximum gage bias:                  {settings.MaxRatio}");
                report.AppendLine($"       Number of valid gage bias:          {validCount}");
                report.AppendLine($"       Minimum rainfall:                   {settings.Offset} mm");
                report.AppendLine($"       Minimum number of gages required:   {settings.MinGageCount}\r\n");
                report.AppendLine("       Rain                \tGage Total          \tRadar Total");
                report.AppendLine("       Gage                \tRainfall (mm)       \tRainfall (mm)       \tBias");
                report.AppendLine("       -------------------------------------------------------------------------------------------");
                // Each row repeats the acceptance test so the table marks the same gages the
                // average skipped.
                for (int j = 0; j < gageTotals.Length; j++)
                {
                    string line = "       ";
                    if (radarTotals[j] >= (double)settings.Offset && gageTotals[j] >= (double)settings.Offset)
                    {
                        ratio = gageTotals[j] / radarTotals[j];
                        if (ratio >= (double)settings.MinWeight && ratio <= (double)settings.MaxRatio)
                        {
                            line = line + AppHelpers.PadWithSpaces(20, RadarRecords[j].Text) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(gageTotals[j], 4).ToString()) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(radarTotals[j], 4).ToString()) + AppHelpers.PadWithSpaces(10, "\t" + Math.Round(ratio, 2).ToString());
                        }
                        else
                        {
                            line = line + AppHelpers.PadWithSpaces(20, RadarRecords[j].Text) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(gageTotals[j], 4).ToString()) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(radarTotals[j], 4).ToString()) + AppHelpers.PadWithSpaces(10, "\t" + Math.Round(ratio, 2).ToString()) + "(ignored)";
                        }
                        report.AppendLine(line);
                    }
                    else
                    {
                        line = line + AppHelpers.PadWithSpaces(20, RadarRecords[j].Text) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(gageTotals[j], 4).ToString()) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(radarTotals[j], 4).ToString()) + AppHelpers.PadWithSpaces(10, "\t0") + "(ignored)";
                        report.AppendLine(line);
                    }
                }
                report.AppendLine();
                return false;
            }
            // Mean rounded to two decimals; LastGageTime marks when it was computed for the
            // one-hour reuse checks.
            LastBias = Math.Round(biasSum / (double)validCount, 2);
            LastGageTime = endTime;
            double productBias = 0.0;
            report.AppendLine("Bias estimation and removal:\r\n");
            report.AppendLine($"       Computed {settings.LagHours} hour moving average bias:   {LastBias}");
            // The product bias is only printed for comparison and does not change LastBias. It is
            // read only when settings equals BiasOptions.
            if (RadarType == TRadarType.NEXRAD && TryReadGageBias(fileName, ref productBias) && settings == BiasOptions)
            {
                report.AppendLine($"       WSR-88D bias:                            {productBias}");
            }
            report.AppendLine($"       Rain gage file:                         {Path.GetFileName(gageFileType.FilePath)}\r\n");
            report.AppendLine($"       From {startTime} to {endTime}");
            report.AppendLine($"       {validCount} of {gageTotals.Length} gages used\r\n");
            report.AppendLine("       Rain                \tGage Total          \tRadar Total");
            report.AppendLine("       Gage                \tRainfall (mm)       \tRainfall (mm)       \tBias");
            report.AppendLine("       -------------------------------------------------------------------------------------------");
            for (int k = 0; k < gageTotals.Length; k++)
            {
                string line = "       ";
                if (radarTotals[k] >= (double)settings.Offset && gageTotals[k] >= (double)settings.Offset)
                {
                    ratio = gageTotals[k] / radarTotals[k];
                    if (ratio >= (double)settings.MinWeight && ratio <= (double)settings.MaxRatio)
                    {
                        line = line + AppHelpers.PadWithSpaces(20, RadarRecords[k].Text) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(gageTotals[k], 4).ToString()) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(radarTotals[k], 4).ToString()) + AppHelpers.PadWithSpaces(10, "\t" + Math.Round(ratio, 2).ToString());
                    }
                    else
                    {
                        line = line + AppHelpers.PadWithSpaces(20, RadarRecords[k].Text) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(gageTotals[k], 4).ToString()) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(radarTotals[k], 4).ToString()) + AppHelpers.PadWithSpaces(10, "\t" + Math.Round(ratio, 2).ToString()) + "(ignored)";
                    }
                    report.AppendLine(line);
                }
                else
                {
                    line = line + AppHelpers.PadWithSpaces(20, RadarRecords[k].Text) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(gageTotals[k], 4).ToString()) + AppHelpers.PadWithSpaces(20, "\t" + Math.Round(radarTotals[k], 4).ToString()) + AppHelpers.PadWithSpaces(10, "\t0") + "(ignored)";
                    report.AppendLine(line);
                }
            }
            report.AppendLine();
            return true;
        }
        catch (Exception ex)
        {
            // Any exception adds an error line and the exception details, then returns false.
            report.AppendLine(Localizer2.GetLocalizedString("3307"));
            report.AppendLine(AppHelpers.GetExceptionDetails(ex));
            return false;
        }
    }

    /// <summary>
    /// Returns one value per RadarRecords entry, all zeros when fileType is null. Each mapped
    /// source location is copied into a temporary function, clipped to the time window. Inch units
    /// are scaled with the factor ConvertUnit returns, depths become hourly rates, and
    /// ObjFunction.ComputeSeries fills displayInfo. Row 9 of its values gives each entry's figure,
    /// in record order.
    /// </summary>
    private double[] GetGageRainfallSeries(FileType fileType, int functionIndex, DateTime startTime, DateTime endTime, bool useColumnIndex = false)
    {
        double[] totals = new double[RadarRecords.Count];
        if (fileType == null)
        {
            return totals;
        }
        FunctionType sourceFunction = fileType.Fns[functionIndex];
        FunctionType functionType = new FunctionType();
        functionType.Category = sourceFunction.Category;
        functionType.Type = sourceFunction.Type;
        functionType.DataUnits = sourceFunction.DataUnits;
        for (int i = 0; i < RadarRecords.Count; i++)
        {
            TimeSeriesType series = new TimeSeriesType();
            series.ID = RadarRecords[i].Text;
            series.Fn = functionType;
            functionType.Locations.Add(series);
            series.IsLoaded = true;
            TimeSeriesType sourceSeries;
            // Gage files map records through Column, the radar export through Row.
            if (useColumnIndex)
            {
                sourceSeries = sourceFunction.Locations[RadarRecords[i].Column];
            }
            else
            {
                sourceSeries = sourceFunction.Locations[RadarRecords[i].Row];
            }
            bool copied = true;
            GigaChart.CopySeriesWithSuffix(sourceSeries, series, startTime, endTime, true, ref copied);
        }
        string dataUnits = functionType.DataUnits;
        // Metric units skip this step; inch units are rewritten to the units and factor
        // ConvertUnit returns, value by value.
        if (dataUnits == "in" || dataUnits == "in." || dataUnits == "inches" || dataUnits == "in/hr" || dataUnits == "in./hr" || dataUnits == "inches/hr")
        {
            string convertedUnits = null;
            float factor = 0f;
            AppHelpers.ConvertUnit(functionType.DataUnits, ref convertedUnits, ref factor);
            functionType.DataUnits = convertedUnits;
            for (int j = 0; j < functionType.Locations.Count; j++)
            {
                TimeSeriesType locationSeries = functionType.Locations[j];
                for (int k = 0; k < locationSeries.Value.Length; k++)
                {
                    locationSeries.Value[k] *= factor;
                }
            }
        }
        // Units already ending in /hr are left as rates; ConvertToRatePerHour changes only plain
        // depth units.
        if (!functionType.DataUnits.EndsWith("/hr", StringComparison.InvariantCultureIgnoreCase))
        {
            ConvertToRatePerHour(ref functionType);
        }
        FunctionDisplayInfo displayInfo = new FunctionDisplayInfo();
        ObjFunction.ComputeSeries(displayInfo, functionType, false);
        for (int l = 0; l < functionType.Locations.Count; l++)
        {
            totals[l] = displayInfo.values[9, l];
        }
        // The temporary locations are detached once their figures are read, so nothing outlives
        // the call.
        functionType.Locations.Clear();
        return totals;
    }

    /// <summary>
    /// Maps "mm" to "mm/hr" and the inch spellings to "in/hr", calling VolumeToRate on every
    /// location first. Any other unit returns before touching the series or the unit string.
    /// </summary>
    private void ConvertToRatePerHour(ref FunctionType functionType)
    {
        string units = functionType.DataUnits;
        if (!(units == "mm"))
        {
            if (units != "in" && units != "in." && units != "inches")
            {
                return;
            }
            units = "in/hr";
        }
        else
        {
            units = "mm/hr";
        }
        for (int i = 0; i < functionType.Locations.Count; i++)
        {
            functionType.Locations[i].VolumeToRate();
        }
        functionType.DataUnits = units;
    }

    /// <summary>
    /// Opens fileName as a vector layer, adds Bias and Rainfall fields when missing, and stores
    /// each shape's R value times the chosen bias. Tracks the largest rainfall among qualifying
    /// shapes, then removes the layer and deletes its sidecar files. It records the maximum,
    /// appends one entry per file to ImportBuffers and writes fileName + "_details.txt". Returns
    /// that maximum rounded to two decimals, or 0 when the file or layer is missing.
    /// </summary>
    private double ApplyRadarBias(string fileName, bool biasCalculated, StringBuilder biasReport, bool appendValues)
    {
        TGIS_LayerVector layer = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(fileName), fileName);
        string radarField = "R";
        string biasField = "Bias";
        string rainfallField = "Rainfall";
        double bias = 0.0;
        TGIS_Shape shape;
        StringBuilder log = new StringBuilder();
        StringBuilder details = new StringBuilder();
        bool productBiasUsed = false;
        bool previousBiasUsed = false;
        double maxRainfall = 0.0;
        string areaField = GetVelocityFields()[2].Name;
        if (layer != null && File.Exists(fileName))
        {
            // Starts as the current time; TryParseLocalFileDate may replace it with the date in
            // the file name.
            DateTime fileTime = DateTime.Now;
            TryParseLocalFileDate(fileName, ref fileTime);
            log.AppendLine(GetRadarProducts()[0].Name);
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("3310"), Path.GetFileName(fileName)));
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("3311"), fileTime));
            log.AppendLine();
            try
            {
                // The layer is swapped for the viewer's stored instance, so edits and RemoveLayer
                // act on the same object.
                layer = AddLayerToViewer(layer);
                try
                {
                    Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
                    if (!fieldIndexes.ContainsKey(biasField))
                    {
                        layer.AddField(biasField, TGIS_FieldType.Float, 20, 5);
                    }
                    if (!fieldIndexes.ContainsKey(rainfallField))
                    {
                        layer.AddField(rainfallField, TGIS_FieldType.Float, 20, 5);
                    }
                }
                catch (Exception ex2)
                {
                    log.AppendLine("Failed creating fields:\t" + ex2.Message);
                }
                // The progress bar advances about every 1% of shapes: 2500 shapes give step 25,
                // and Step fires on every 26th shape. Below 100 shapes step is 0, so every shape
                // advances it.
                List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
                int step = shapeIds.Count;
                MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), Path.GetFileNameWithoutExtension(fileName)), step);
                step /= 100;
                int counter = 0;
                // Precedence: bias off gives 1. A calculated bias uses LastBias, and so does a run
                // within an hour after LastGageTime when IsEnabled. Next, with ExportEnabled2, a
                // bias read from the file is used and, when IsEnabled, saved as LastBias with
                // LastFileTime. Failing that, LastBias is reused within an hour of LastFileTime,
                // otherwise Scale applies.
                if (!BiasOptions.BiasApplied)
                {
                    bias = 1.0;
                }
                else
                {
                    TimeSpan timeSpan = (fileTime - LastGageTime);
                    if (biasCalculated)
                    {
                        bias = LastBias;
                    }
                    else if (BiasOptions.IsEnabled && timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 1.0)
                    {
                        bias = LastBias;
                        previousBiasUsed = true;
                    }
                    else
                    {
                        bias = 0.0;
                        if (ExportEnabled2)
                        {
                            if (TryReadGageBias(fileName, ref bias))
                            {
                                productBiasUsed = true;
                                if (BiasOptions.IsEnabled)
                                {
                                    LastBias = bias;
                                    LastFileTime = fileTime;
                                }
                            }
                            else
                            {
                                // This second window is measured from LastFileTime, the time of
                                // the last product bias, not LastGageTime.
                                timeSpan = (fileTime - LastFileTime);
                                if (BiasOptions.IsEnabled && timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 1.0)
                                {
                                    bias = LastBias;
                                    previousBiasUsed = true;
                                }
                                else
                                {
                                    bias = BiasOptions.Scale;
                                }
                            }
                        }
                        else
                        {
                            bias = BiasOptions.Scale;
                        }
                    }
                }
                for (int i = 0; i < shapeIds.Count; i++)
                {
                    shape = layer.GetShape(shapeIds[i]);
                    if (shape != null)
                    {
                        shape = shape.MakeEditable();
                        double radarValue = AppHelpers.ToDoubleOrZero(shape.GetField(radarField));
                        // Negative R values are treated as zero before scaling.
                        if (radarValue < 0.0)
                        {
                            radarValue = 0.0;
                        }
                        double rainfall = radarValue * bias;
                        // Rainfall is stored to 3 decimals and Bias to 6.
                        shape.SetField(rainfallField, Math.Round(rainfall, 3));
                        shape.SetField(biasField, Math.Round(bias, 6));
                        // Only shapes whose area field exceeds 10000 and whose rainfall is below
                        // 50000 can set the maximum.
                        if (rainfall > maxRainfall && rainfall < 50000.0 && AppHelpers.ToDoubleOrZero(shape.GetField(areaField)) > 10000.0)
                        {
                            maxRainfall = rainfall;
                        }
                        counter++;
                        if (counter > step)
                        {
                            counter = 0;
                            MainForm.Step(i);
                        }
                    }
                }
                // Values are appended while the layer is still loaded, before the finally block
                // removes it.
                if (appendValues)
                {
                    AppendRainfallValues(layer, fileTime);
                }
            }
            catch (Exception ex3)
            {
                log.AppendLine("Failed calculating rainfall:\t" + ex3.Message);
            }
            finally
            {
                // Runs even after a failure, so the layer is removed and its sidecar files deleted
                // either way.
                MainForm.SetCaption(string.Format(Localizer2.GetLocalizedString("797"), layer?.Name));
                RemoveLayer(layer, log);
                DeleteShapeSidecarFiles(fileName);
            }
            MainForm.CloseBar();
            try
            {
                maxRainfall = Math.Round(maxRainfall, 2);
                UpdateMaxRainfall(fileName, maxRainfall);
                // The five ImportBuffers lists grow together, one entry per processed file, and
                // stay aligned by index.
                if (ImportBuffers != null)
                {
                    ImportBuffers.TimeStamps5.Add(fileTime);
                    ImportBuffers.Values18.Add((float)bias);
                    ImportBuffers.Values21.Add((float)maxRainfall);
                    ImportBuffers.Values19.Add((float)ActiveIndex);
                    ImportBuffers.Values20.Add((float)BiasOptions.LagHours);
                }
                AppendBiasReport(BiasOptions, biasCalculated, previousBiasUsed, productBiasUsed, bias, biasReport);
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("3313"), maxRainfall));
                log.AppendLine();
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("3314"), DateTime.Now));
                log.AppendLine();
            }
            catch (Exception ex4)
            {
                log.AppendLine("Failed adding bias, max rainfall, etc.:\t" + ex4.Message);
            }
            // FileMode.Create replaces an earlier details file; write failures go only to the
            // console.
            string path = fileName + "_details.txt";
            try
            {
                FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                StreamWriter streamWriter = AppHelpers.CreateStreamWriter(fileStream);
                streamWriter.Write(log.ToString());
                streamWriter.Write(details.ToString());
                if (biasReport != null)
                {
                    streamWriter.Write(biasReport.ToString());
                }
                streamWriter.Close();
                fileStream.Close();
            }
            catch (Exception ex5)
            {
                Console.Write(ex5.Message);
            }
            CloseViewer();
        }
        else
        {
            // A missing file or layer still records a maximum, which is 0 here.
            UpdateMaxRainfall(fileName, maxRainfall);
        }
        return maxRainfall;
    }

    /// <summary>
    /// Returns the viewer's copy looked up by name, which callers must use in place of the layer
    /// passed in.
    /// </summary>
    private TGIS_LayerVector AddLayerToViewer(TGIS_LayerVector layer)
    {
        viewerBmp.Add(layer);
        layer = (TGIS_LayerVector)viewerBmp.Get(layer.Name);
        return layer;
    }

    /// <summary>
    /// Does nothing for a null report. When the bias was not calculated, the existing report text,
    /// such as the too-few-gages table, is captured, the builder is cleared, and a header naming
    /// the bias source is written before that text is appended back. A calculated bias leaves the
    /// report as ComputeMovingAverageBias wrote it. Either way, any ErrorBuilder content is added
    /// at the end.
    /// </summary>
    internal void AppendBiasReport(BiasSettings settings, bool biasCalculated, bool previousBiasUsed, bool productBiasUsed, double bias, StringBuilder report)
    {
        if (report == null)
        {
            return;
        }
        if (!settings.BiasApplied)
        {
            report.AppendLine("No bias estimated: Bias option is off.");
            return;
        }
        if (!biasCalculated)
        {
            string text;
            if (report != null)
            {
                text = report.ToString();
            }
            else
            {
                text = string.Empty;
            }
            report.Length = 0;
            // The branch order matches the bias choice in ApplyRadarBias, so the heading names the
            // source that was actually applied.
            if (settings.IsEnabled & previousBiasUsed)
            {
                report.AppendLine("Bias estimation and removal:\r\n");
                report.AppendLine($"       Previous scan bias used:              {LastBias}");
                if (string.IsNullOrEmpty(text))
                {
                    report.AppendLine("       No rain gage data available");
                }
                else
                {
                    report.AppendLine(text);
                }
            }
            else if (ExportEnabled2 & productBiasUsed)
            {
                report.AppendLine("Bias estimation and removal:\r\n");
                report.AppendLine($"       Surface rainfall accums – One hour total precipitation bias used:              {bias}");
                if (string.IsNullOrEmpty(text))
                {
                    report.AppendLine("       No rain gage data available");
                }
                else
                {
                    report.AppendLine(text);
                }
                if (settings.IsEnabled)
                {
                    report.AppendLine("       No previous bias available");
                }
            }
            else
            {
                report.AppendLine("Bias estimation and removal:\r\n");
                report.AppendLine($"       Default bias used:              {settings.Scale}");
                // With no captured text, LogBuilder's content is used. If that is empty too,
                // DataLoaded decides between "no gage data" and "option turned off".
                if (string.IsNullOrEmpty(text))
                {
                    if (LogBuilder != null)
                    {
                        text = LogBuilder.ToString();
                    }
                    if (string.IsNullOrEmpty(text))
                    {
                        if (settings.DataLoaded)
                        {
                            report.AppendLine("       No rain gage data available");
                        }
                        else
                        {
                            report.AppendLine(string.Format("       {0} option is turned off.", Localizer2.GetLocalizedString("7443")));
                        }
                    }
                    else
                    {
                        report.AppendLine(text);
                    }
                }
                else
                {
                    report.AppendLine(text);
                }
                if (settings.IsEnabled)
                {
                    report.AppendLine("       No previous bias available");
                }
                if (ExportEnabled2 && RadarType == TRadarType.NEXRAD)
                {
                    report.AppendLine("       No surface rainfall accums – One hour total precipitation file found");
                }
            }
        }
        if (ErrorBuilder != null && ErrorBuilder.Length > 0)
        {
            report.AppendLine($"\r\n\r\n{Localizer2.GetLocalizedString("8165")}:\r\n");
            report.AppendLine(ErrorBuilder.ToString());
        }
    }
}
