/*
 * Builds a series of forecast shapefiles by repeatedly moving the shapes of one radar vector layer
 * by a fixed displacement, and at each step averages the moved rainfall over chosen watershed
 * shapes. RunForecast empties the forecast folder, then calls ExportForecast for the central
 * direction and, when enabled, for directions rotated by ConeAngle2 either way. Each
 * ExportForecast loads the radar file as a temporary viewer layer and writes every step's
 * shapefile and details text to a temp folder. It then stores the rainfall table in the SQL or
 * Access database, moves the files to the forecast folder, removes the layer and reactivates the
 * radar layers it hid. All settings come from formMain.radarDataManager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using TatukGIS.NDK;

internal class RadarForecastExporter
{
    private FormMain formMain;
    private string radarFile;
    private TGIS_LayerVector watershedLayer;
    /// <summary>
    /// Each entry's Uid selects a shape in watershedLayer and its Name becomes the table key;
    /// entries with empty names are skipped in ComputeRainfall.
    /// </summary>
    private List<AreaBasedShape> shapes;
    /// <summary>
    /// Set by LoadSourceLayer and cleared by RemoveSourceLayer at the end of every ExportForecast,
    /// so each cone run loads the file again instead of reusing shapes moved by the previous run.
    /// </summary>
    private TGIS_LayerVector radarLayer;
    internal RadarForecastExporter(string fileName, TGIS_LayerVector targetLayer, List<AreaBasedShape> shapeList)
    {
        formMain = AppContext.MainForm;
        radarFile = fileName;
        watershedLayer = targetLayer;
        shapes = shapeList;
    }

    /// <summary>
    /// The wait cursor and the disabled file list are restored in finally even if an export throws.
    /// The Minus and Plus runs happen only when ShowPcswmmVelocity is set and ConeAngle2 lies
    /// strictly between 0 and 45; the None run always follows.
    /// </summary>
    internal void RunForecast()
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            formMain.ProjectCtrl.SetFileListEnabled(false);
            // Emptied once here and not per run, so the files of all three cone runs end up side
            // by side in the folder.
            AppHelpers.ClearDirectory(PrepareForecastFolder());
            if (formMain.radarDataManager.ShowPcswmmVelocity && formMain.radarDataManager.ConeAngle2 > 0 && formMain.radarDataManager.ConeAngle2 < 45)
            {
                ExportForecast(RadarDataManager.TCone.Minus);
                ExportForecast(RadarDataManager.TCone.Plus);
            }
            ExportForecast(RadarDataManager.TCone.None);
            // The file table is refilled only when the current source is the forecast source.
            if (formMain.radarDataManager.GetSourceIndex() == formMain.radarDataManager.ForecastSourceIndex)
            {
                formMain.ProjectCtrl.FillFileTable(formMain.radarDataManager.LoadTable(), false);
            }
        }
        finally
        {
            AppHelpers.ResetCursor();
            formMain.ProjectCtrl.SetFileListEnabled(true);
        }
    }

    /// <summary>
    /// Every early return and every exception still reaches finally, which reactivates hidden radar
    /// layers and removes the loaded source layer; exceptions are only written to the console.
    /// </summary>
    private void ExportForecast(RadarDataManager.TCone cone)
    {
        List<long> shapeIds = null;
        int stepCount = 0;
        double offsetX = 0.0;
        double offsetY = 0.0;
        double direction = 0.0;
        string detailsTemplate = null;
        string detailsText = null;
        string tempFolder = null;
        StringBuilder rainfallText = null;
        DateTime scanDate = default(DateTime);
        DateTime fileDate = default(DateTime);
        DateTime startDate = default(DateTime);
        TimeSpan elapsed = default(TimeSpan);
        List<string> deactivatedLayers = new List<string>();
        try
        {
            scanDate = DateTime.Now;
            // scanDate is seeded with the current time before parsing. The export stops if the
            // name yields no date or the file is missing.
            if (!RadarDataManager.TryParseLocalFileDate(radarFile, ref scanDate) || !File.Exists(radarFile))
            {
                return;
            }
            startDate = scanDate;
            fileDate = scanDate;
            // fileDate is used only for output file names, while scanDate drives the table rows,
            // the details text and the four-hour limit.
            if (!RadarDataManager.TryParseFileDate(radarFile, ref fileDate))
            {
                return;
            }
            LoadSourceLayer(deactivatedLayers);
            if (radarLayer == null || watershedLayer == null)
            {
                return;
            }
            ApplyRenderConfig(radarLayer);
            // The ids are taken once, so every step moves the same set of shapes.
            shapeIds = AppHelpers.GetAllShapeIds(radarLayer);
            direction = formMain.radarDataManager.DefaultDirection;
            // ConeAngle serves as the speed here and is shown in km/hr in the default-velocity
            // text.
            double speed = formMain.radarDataManager.ConeAngle;
            bool windFound = false;
            detailsText = string.Empty;
            // Wind read from the radar file replaces the default direction and speed only when
            // UseCone is set and the read succeeds. Otherwise, with AlwaysShift, the defaults stay
            // and a default-velocity note becomes the details text.
            if (formMain.radarDataManager.UseCone)
            {
                double windDirection = 0.0;
                double windSpeed = 0.0;
                if (formMain.radarDataManager.TryReadForecastWind(radarLayer.Path, ref windDirection, ref windSpeed, out detailsText))
                {
                    direction = windDirection;
                    speed = windSpeed;
                    windFound = true;
                }
                else if (formMain.radarDataManager.AlwaysShift)
                {
                    detailsText = "\tDefault forecasting velocity used.\r\n\r\n" + $"\tSpeed:                    {formMain.radarDataManager.ConeAngle} km/hr\r\n";
                }
            }
            else if (formMain.radarDataManager.AlwaysShift)
            {
                detailsText = "\tDefault forecasting velocity used.\r\n\r\n" + $"\tSpeed:                    {formMain.radarDataManager.ConeAngle} km/hr\r\n";
            }
            // Keeps the unrotated direction for the run record, before any cone offset is applied.
            double baseDirection = direction;
            // Without wind data and without AlwaysShift there is no movement to apply, so no
            // forecast is written.
            if (!formMain.radarDataManager.AlwaysShift && !windFound)
            {
                return;
            }
            // Example: direction 90 with ConeAngle2 15 gives 105 for Plus, 75 for Minus and 90 for
            // None.
            if (formMain.radarDataManager.ShowPcswmmVelocity)
            {
                if (cone == RadarDataManager.TCone.Plus)
                {
                    direction += (double)formMain.radarDataManager.ConeAngle2;
                }
                else if (cone == RadarDataManager.TCone.Minus)
                {
                    direction -= (double)formMain.radarDataManager.ConeAngle2;
                }
            }
            offsetX = 0.0;
            offsetY = 0.0;
            // Fills offsetX and offsetY with the move for one ForecastInterval; a false result
            // ends this export.
            if (!formMain.radarDataManager.ComputeDisplacement(ref offsetX, ref offsetY, speed, direction, formMain.radarDataManager.ForecastInterval))
            {
                return;
            }
            if (formMain.radarDataManager.ForecastLengthType == RadarDataManager.TForecastLength.Manual)
            {
                // Integer division drops any remainder: a ForecastLength of 120 with an interval
                // of 25 gives 4 steps.
                stepCount = formMain.radarDataManager.ForecastLength / formMain.radarDataManager.ForecastInterval;
            }
            else
            {
                // The Auto length needs a nonzero displacement, since CalculateStepCount divides
                // by the offsets.
                if (offsetX == 0.0 && offsetY == 0.0)
                {
                    return;
                }
                stepCount = CalculateStepCount(offsetX, offsetY);
            }
            detailsTemplate = BuildDetailsTemplate(scanDate, detailsText + GetDirectionText(cone, direction));
            tempFolder = PrepareTempForecastFolder();
            // One table collects the rows of every step for this cone and is written to the
            // database once, after the loop.
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Date", typeof(DateTime));
            table.Columns.Add("MaxPrecip", typeof(float));
            formMain.ShowRadarProgress(Localizer2.GetLocalizedString("7415") + "...", stepCount);
            for (int i = 0; i < stepCount; i++)
            {
                rainfallText = new StringBuilder();
                rainfallText.AppendLine(Localizer2.GetLocalizedString("3430"));
                // Shapes move before saving, so step 1 already holds the first displaced position.
                // Both dates advance one interval per step: a 10:00 scan with 15 minutes gives
                // 10:15, 10:30 and so on.
                ShiftShapes(shapeIds, offsetX, offsetY);
                scanDate = scanDate.AddMinutes(formMain.radarDataManager.ForecastInterval);
                fileDate = fileDate.AddMinutes(formMain.radarDataManager.ForecastInterval);
                // The name joins the upper-case station id, the product code, fileDate as yyyyMMdd
                // and HHmm, and the integer speed with the direction in brackets, so the three
                // cone runs get distinct names.
                string forecastFile = tempFolder + formMain.radarDataManager.StationId.ToUpper() + "_" + RadarDataManager.GetRadarProducts()[formMain.radarDataManager.ForecastSourceIndex].Code + "_" + fileDate.ToString("yyyyMMdd") + "_" + fileDate.ToString("HHmm") + "_FC" + string.Format("[{0},{1}]", (int)speed, direction) + ".shp";
                SaveForecastLayer(forecastFile);
                double maxRainfall = ComputeRainfall(table, scanDate, rainfallText);
                // {0} to {3} in the template take the file name, forecast date, maximum rainfall
                // and current time; the step number, step count and elapsed minutes are passed as
                // further arguments.
                detailsText = string.Format(detailsTemplate, Path.GetFileName(forecastFile), scanDate, maxRainfall, DateTime.Now, i + 1, stepCount, (i + 1) * formMain.radarDataManager.ForecastInterval);
                WriteDetailsFile(forecastFile, detailsText, rainfallText);
                formMain.SetRadarProgressValue(i + 1);
                elapsed = scanDate - startDate;
                // The loop stops once the forecast date passes four hours after the scan, and
                // stepCount is cut to the steps written. With a 15-minute interval, step 17
                // reaches 4:15, so stepCount becomes 17.
                if (!(elapsed.TotalHours <= 4.0))
                {
                    stepCount = i + 1;
                    break;
                }
            }
            AccessTableExporter exporter = new AccessTableExporter(formMain, false);
            // Rows are stored in SQL or Access according to DatabaseKind; with any other kind no
            // rows are stored, but the files are still moved.
            if (formMain.radarDataManager.DatabaseKind == RadarDataManager.DatabaseType.SQL)
            {
                formMain.radarDataManager.PrimaryTimeseriesLink.WriteForecast(table, cone);
            }
            else if (formMain.radarDataManager.DatabaseKind == RadarDataManager.DatabaseType.Access)
            {
                AccessDatabase.WriteForecast(formMain.radarDataManager.AccessDatabasePath, table, cone);
            }
            MoveForecastFiles(tempFolder);
            // Only the central run records a forecast run, so a cone triple produces one record.
            if (cone == RadarDataManager.TCone.None)
            {
                // A Manual length uses ForecastLength, while Auto uses the steps written times the
                // interval. For example, 17 steps at 15 minutes give 255 minutes, which is 4.25
                // hours after the division by 60.
                double hours = ((formMain.radarDataManager.ForecastLengthType != RadarDataManager.TForecastLength.Auto) ? formMain.radarDataManager.ForecastLength : stepCount * formMain.radarDataManager.ForecastInterval);
                hours /= 60.0;
                if (formMain.radarDataManager.DatabaseKind == RadarDataManager.DatabaseType.SQL)
                {
                    exporter.RecordForecastRun(formMain.radarDataManager.PrimaryTimeseriesLink, Path.GetFileName(radarFile), startDate, scanDate, stepCount, formMain.radarDataManager.ForecastInterval, hours, baseDirection, speed, formMain.radarDataManager.ShowPcswmmVelocity, formMain.radarDataManager.ConeAngle2);
                }
                else if (formMain.radarDataManager.DatabaseKind == RadarDataManager.DatabaseType.Access)
                {
                    AccessDatabase.RecordForecastRun(formMain.radarDataManager.AccessDatabasePath, Path.GetFileName(radarFile), startDate, scanDate, stepCount, formMain.radarDataManager.ForecastInterval, hours, baseDirection, speed, formMain.radarDataManager.ShowPcswmmVelocity, formMain.radarDataManager.ConeAngle2);
                }
            }
            formMain.HideRadarProgress();
        }
        catch (Exception value)
        {
            Console.Write(value);
        }
        finally
        {
            ReactivateLayers(deactivatedLayers);
            RemoveSourceLayer();
        }
    }

    /// <summary>
    /// Matches layers by name; names no longer in the viewer are skipped, and any exception
    /// silently ends the loop.
    /// </summary>
    private void ReactivateLayers(List<string> layerNames)
    {
        TGIS_LayerVector layer = null;
        try
        {
            for (int i = 0; i < layerNames.Count; i++)
            {
                layer = formMain.tgis_ViewerWnd_0.Get(layerNames[i]) as TGIS_LayerVector;
                if (layer != null)
                {
                    layer.Active = true;
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Deletes the layer from the viewer even when it existed before the export; clearing
    /// radarLayer makes a second call do nothing.
    /// </summary>
    private void RemoveSourceLayer()
    {
        if (radarLayer != null)
        {
            formMain.DeleteLayerByName(radarLayer.Name);
            formMain.RefreshViewer();
            radarLayer = null;
        }
    }

    /// <summary>
    /// Creates a layer at fileName and imports every radarLayer shape at its current, moved
    /// position using the whole-world extent. Errors go to the console and the step carries on.
    /// </summary>
    private void SaveForecastLayer(string fileName)
    {
        TGIS_LayerVector layer = TGIS_Utils.GisCreateLayer(radarLayer.Name, fileName) as TGIS_LayerVector;
        try
        {
            layer.Path = fileName;
            layer.ImportLayer(radarLayer, TGIS_Utils.GisWholeWorld(), radarLayer.DefaultShapeType, "", false);
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
    }

    /// <summary>
    /// Single-part shapes are rebuilt point by point with the offset added. Multi-part shapes are
    /// moved by setting their position at the displaced centroid.
    /// </summary>
    private void ShiftShapes(List<long> shapeIds, double offsetX, double offsetY)
    {
        List<TGIS_Point> points = new List<TGIS_Point>();
        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape shape = radarLayer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();
            int numParts = shape.GetNumParts();
            if (numParts == 1)
            {
                points.Clear();
                numParts = shape.GetNumPoints();
                for (int j = 0; j < numParts; j++)
                {
                    // Reads only part 0, which is the only part given the check above.
                    TGIS_Point point = shape.GetPoint(0, j);
                    point = new TGIS_Point(point.X + offsetX, point.Y + offsetY);
                    points.Add(point);
                }
                // Reset drops the old geometry, so the shifted points replace it instead of being
                // appended to it.
                shape.Reset();
                shape.Lock(TGIS_Lock.Extent);
                shape.AddPart();
                for (int k = 0; k < points.Count; k++)
                {
                    shape.AddPoint(points[k]);
                }
                shape.Unlock();
            }
            else
            {
                TGIS_Point centroid = shape.Centroid();
                centroid = new TGIS_Point(centroid.X + offsetX, centroid.Y + offsetY);
                shape.SetPosition(centroid, radarLayer, 0.0);
            }
        }
        // Recomputes the layer extent so it follows the moved shapes.
        radarLayer.RecalcExtent();
        formMain.RefreshViewer();
    }

    /// <summary>
    /// The settings and the scan date are fixed into the text now, while {0} to {3} stay as
    /// placeholders for each step. The velocityText parameter is reused to receive the processing
    /// summary from the radar file's details file, which is appended when found.
    /// </summary>
    private string BuildDetailsTemplate(DateTime timeArray, string velocityText)
    {
        string header = $"Forecasted {RadarDataManager.GetRadarProducts()[formMain.radarDataManager.ForecastSourceIndex].Name}\r\n\r\n" + "File:                        \t{0}\r\nForecasted date:             \t{1}\r\n\r\nBased on:                    \t" + Path.GetFileName(radarFile) + "\r\n" + $"Scan date:                   \t{timeArray}\r\n\r\n" + "Max radar rainfall intensity:  {2}\r\n\r\nForecasting Summary (forecasted on {3})\r\n\r\n" + $"Forecasting interval:        \t{formMain.radarDataManager.ForecastInterval} minutes" + "\r\nForecasting length:          \t" + ((formMain.radarDataManager.ForecastLengthType == RadarDataManager.TForecastLength.Auto) ? "Auto" : formMain.radarDataManager.ForecastLength.ToString()) + "\r\n" + Localizer2.GetLocalizedString("3424") + (formMain.radarDataManager.ShowPcswmmVelocity ? string.Format(Localizer2.GetLocalizedString("3425"), formMain.radarDataManager.ConeAngle2) : Localizer2.GetLocalizedString("3426")) + Localizer2.GetLocalizedString("7425") + "\r\n\r\n" + velocityText;
        if (TryReadProcessingSummary(out velocityText))
        {
            header += velocityText;
        }
        header = header + "Real-time radar-rainfall database:\r\n\r\n" + Localizer2.GetLocalizedString("3428");
        return header;
    }

    /// <summary>
    /// Example: direction 105 with ConeAngle2 15 and Plus gives "105 degrees (+15 degrees from
    /// forecasted)". Without ShowPcswmmVelocity, every cone gets the plain form.
    /// </summary>
    private string GetDirectionText(RadarDataManager.TCone cone, double direction)
    {
        string directionText;
        if (formMain.radarDataManager.ShowPcswmmVelocity)
        {
            if (cone == RadarDataManager.TCone.Plus)
            {
                directionText = $"\tDirection:                {direction} degrees (+{formMain.radarDataManager.ConeAngle2} degrees from forecasted)\r\n\r\n";
            }
            else if (cone == RadarDataManager.TCone.Minus)
            {
                directionText = $"\tDirection:                {direction} degrees (-{formMain.radarDataManager.ConeAngle2} degrees from forecasted)\r\n\r\n";
            }
            else
            {
                directionText = $"\tDirection:                {direction} degrees\r\n\r\n";
            }
        }
        else
        {
            directionText = $"\tDirection:                {direction} degrees\r\n\r\n";
        }
        return directionText;
    }

    /// <summary>
    /// Counts the whole displacement steps that span the distance between the two extents' minimum
    /// edges when the offset is positive, or their maximum edges when it is negative; diagonal
    /// motion takes the smaller of the two axis counts. For example, offsetX 2000 with XMin values
    /// of 50000 and 40000 gives 5 steps. Math.Abs makes the count positive for a gap of either
    /// sign, and truncation drops any partial step.
    /// </summary>
    private int CalculateStepCount(double offsetX, double offsetY)
    {
        int result;
        if (offsetX == 0.0)
        {
            double gapY;
            if (offsetY > 0.0)
            {
                gapY = watershedLayer.Extent.YMin - radarLayer.Extent.YMin;
            }
            else
            {
                gapY = radarLayer.Extent.YMax - watershedLayer.Extent.YMax;
            }
            result = (int)Math.Abs(gapY / offsetY);
        }
        else if (offsetY == 0.0)
        {
            double gapX;
            if (offsetX > 0.0)
            {
                gapX = watershedLayer.Extent.XMin - radarLayer.Extent.XMin;
            }
            else
            {
                gapX = radarLayer.Extent.XMax - watershedLayer.Extent.XMax;
            }
            result = (int)Math.Abs(gapX / offsetX);
        }
        else
        {
            double diagonalGapY;
            if (offsetY > 0.0)
            {
                diagonalGapY = watershedLayer.Extent.YMin - radarLayer.Extent.YMin;
            }
            else
            {
                diagonalGapY = radarLayer.Extent.YMax - watershedLayer.Extent.YMax;
            }
            int stepsY = (int)Math.Abs(diagonalGapY / offsetY);
            double diagonalGapX;
            if (offsetX > 0.0)
            {
                diagonalGapX = watershedLayer.Extent.XMin - radarLayer.Extent.XMin;
            }
            else
            {
                diagonalGapX = radarLayer.Extent.XMax - watershedLayer.Extent.XMax;
            }
            int stepsX = (int)Math.Abs(diagonalGapX / offsetX);
            if (stepsX < stepsY)
            {
                stepsY = stepsX;
            }
            result = stepsY;
        }
        return result;
    }

    private void ApplyRenderConfig(TGIS_LayerVector layer)
    {
        // The returned value plus ".ini" must exist as a file; ConfigName is then set without the
        // extension before ReadConfig. Without the file, the layer keeps its current rendering.
        string renderFolder = formMain.radarDataManager.GetRenderFolder(0);
        if (File.Exists(renderFolder + ".ini"))
        {
            layer.ConfigName = renderFolder;
            layer.ReadConfig();
            if (!layer.Active)
            {
                layer.Active = true;
            }
        }
    }

    /// <summary>
    /// A layer named after the radar file without its extension is reused when it is already in the
    /// viewer, after its unsaved edits are reverted, and no other layers are hidden. Otherwise
    /// every active radar layer is deactivated and recorded for ReactivateLayers, then the file is
    /// opened and added. radarLayer is read back by name and can be null, which ExportForecast
    /// checks.
    /// </summary>
    private void LoadSourceLayer(List<string> deactivatedLayers)
    {
        TGIS_LayerVector layer = null;
        string layerName = Path.GetFileNameWithoutExtension(radarFile);
        if (formMain.tgis_ViewerWnd_0.Get(layerName) != null)
        {
            radarLayer = (formMain.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector);
            if (radarLayer.MustSave())
            {
                radarLayer.RevertAll();
            }
            return;
        }
        try
        {
            for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
            {
                if (formMain.tgis_ViewerWnd_0.Items[i] is TGIS_LayerVector)
                {
                    layer = (formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector);
                    if (formMain.radarDataManager.IsRadarFile(layer.Name) && layer.Active)
                    {
                        layer.Active = false;
                        deactivatedLayers.Add(layer.Name);
                    }
                }
            }
        }
        catch
        {
        }
        layer = (TGIS_Utils.GisCreateLayer(layerName, radarFile) as TGIS_LayerVector);
        formMain.AddLayerWithRefresh(layer, false);
        radarLayer = (formMain.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector);
    }

    private double ComputeRainfall(DataTable table, DateTime timeArray, StringBuilder rainfallText)
    {
        formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("3431"), timeArray), shapes.Count);
        // This start value is returned unchanged when no shape with a name is found.
        double maxRainfall = -999999999.0;
        // Reused for every shape because DataRowCollection.Add copies the values into a new row.
        object[] row = new object[table.Columns.Count];
        // Progress is stepped about every 1%: 250 shapes give a stepSize of 2, so it steps every
        // third shape, and fewer than 100 shapes give 0, so it steps on every shape.
        int stepSize = shapes.Count / 100;
        int counter = 0;
        // Rainfall is averaged over a copy holding only the radar shapes within the watershed
        // layer's projected extent. The full layer is used when no copy is returned, and the copy
        // is deleted afterwards.
        TGIS_LayerVector clippedLayer = LayerUtils.CopyShapesToNewLayer(radarLayer, watershedLayer.ProjectedExtent);
        if (clippedLayer == null)
        {
            clippedLayer = radarLayer;
        }
        for (int i = 0; i < shapes.Count; i++)
        {
            counter++;
            if (counter > stepSize)
            {
                counter = 0;
                formMain.Step(i + 1);
            }
            TGIS_Shape shape = watershedLayer.GetShape(shapes[i].Uid);
            if (shape == null)
            {
                continue;
            }
            shape = shape.MakeEditable();
            string name = shapes[i].Name;
            if (!string.IsNullOrEmpty(name))
            {
                double rainfall = formMain.radarDataManager.ComputeRainfallAverage(clippedLayer, shape, formMain.radarDataManager.ClampRainfall);
                rainfallText.AppendLine($"\t{AppHelpers.PadWithSpaces(30, name)}\t{rainfall}");
                row[0] = name;
                row[1] = timeArray;
                row[2] = (float)rainfall;
                table.Rows.Add(row);
                if (rainfall > maxRainfall)
                {
                    maxRainfall = rainfall;
                }
            }
        }
        if (clippedLayer != radarLayer)
        {
            formMain.DeleteLayerByName(clippedLayer.Name);
        }
        formMain.CloseBar();
        return maxRainfall;
    }

    private void WriteDetailsFile(string fileName, string header, StringBuilder rainfallText)
    {
        // The suffix is added to the full name including ".shp", the same pattern
        // TryReadProcessingSummary expects beside the radar file.
        string detailsPath = fileName + "_details.txt";
        try
        {
            FileStream fileStream = new FileStream(detailsPath, FileMode.Create, FileAccess.Write);
            StreamWriter writer = AppHelpers.CreateStreamWriter(fileStream);
            writer.Write(header);
            writer.Write(rainfallText.ToString());
            writer.Close();
            fileStream.Close();
        }
        catch (Exception value)
        {
            Console.Write(value.Message);
        }
    }

    /// <summary>
    /// When a move fails, the file is copied with overwrite instead and the source stays. An
    /// exception from the copy ends the whole loop at the outer catch.
    /// </summary>
    private void MoveForecastFiles(string sourceFolder)
    {
        try
        {
            string forecastFolder = PrepareForecastFolder();
            string[] files = Directory.GetFiles(sourceFolder, "*.*");
            foreach (string file in files)
            {
                string destFileName = forecastFolder + Path.GetFileName(file);
                try
                {
                    File.Move(file, destFileName);
                }
                catch (Exception value)
                {
                    Console.Write(value.Message);
                    File.Copy(file, destFileName, overwrite: true);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex);
        }
    }

    /// <summary>
    /// Builds root\ProductName\Forecast\. A file occupying that path is renamed to the first free
    /// Forecast1.tmp, Forecast2.tmp and so on, then the folder is created. For an existing folder,
    /// it only removes layers named after its .shp files and leaves emptying the folder to the
    /// caller.
    /// </summary>
    private string PrepareForecastFolder()
    {
        string rootFolder = formMain.radarDataManager.GetRootFolder();
        if (!rootFolder.EndsWith("\\"))
        {
            rootFolder += "\\";
        }
        string forecastFolder = rootFolder + RadarDataManager.GetRadarProducts()[formMain.radarDataManager.ForecastSourceIndex].Name + "\\Forecast";
        if (!Directory.Exists(forecastFolder))
        {
            if (File.Exists(forecastFolder))
            {
                int suffix = 1;
                string destFileName;
                do
                {
                    destFileName = suffix.ToString() + ".tmp";
                    destFileName = forecastFolder + destFileName;
                    suffix++;
                }
                while (File.Exists(destFileName));
                File.Move(forecastFolder, destFileName);
            }
            Directory.CreateDirectory(forecastFolder);
        }
        else
        {
            string[] files = Directory.GetFiles(forecastFolder, "*.shp");
            if (files != null && files.Length != 0)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string layerName = Path.GetFileNameWithoutExtension(files[i]);
                    formMain.RemoveLayerIfPresent(layerName);
                }
            }
        }
        forecastFolder += "\\";
        return forecastFolder;
    }

    /// <summary>
    /// Works like PrepareForecastFolder but under the temp directory, and it empties an existing
    /// folder, so each cone run starts empty.
    /// </summary>
    private string PrepareTempForecastFolder()
    {
        string tempFolder = AppHelpers.GetTempDirectory();
        if (!tempFolder.EndsWith("\\"))
        {
            tempFolder += "\\";
        }
        string forecastFolder = tempFolder + "Forecast";
        if (!Directory.Exists(forecastFolder))
        {
            if (File.Exists(forecastFolder))
            {
                int suffix = 1;
                string destFileName;
                do
                {
                    destFileName = suffix.ToString() + ".tmp";
                    destFileName = forecastFolder + destFileName;
                    suffix++;
                }
                while (File.Exists(destFileName));
                File.Move(forecastFolder, destFileName);
            }
            Directory.CreateDirectory(forecastFolder);
        }
        else
        {
            AppHelpers.ClearDirectory(forecastFolder);
        }
        forecastFolder += "\\";
        return forecastFolder;
    }

    /// <summary>
    /// Copies the lines of the radar file's details file from the first line that starts with
    /// "Processing Summary (processed" up to, but not including, the "Real-time radar-rainfall
    /// database:" line or the end of the file. Returns false when the file is missing, the marker
    /// is absent or reading fails.
    /// </summary>
    private bool TryReadProcessingSummary(out string summary)
    {
        summary = null;
        try
        {
            string detailsPath = radarFile + "_details.txt";
            if (!File.Exists(detailsPath))
            {
                return false;
            }
            StringBuilder processingSummary = new StringBuilder();
            string[] lines = AppHelpers.ReadTextLines(detailsPath);
            int i;
            for (i = 0; i < lines.Length && !lines[i].StartsWith("Processing Summary (processed"); i++)
            {
            }
            if (i >= lines.Length)
            {
                return false;
            }
            while (i < lines.Length)
            {
                if (lines[i].StartsWith("Real-time radar-rainfall database:"))
                {
                    break;
                }
                processingSummary.AppendLine(lines[i]);
                i++;
            }
            summary = processingSummary.ToString();
            return true;
        }
        catch
        {
            return false;
        }
    }
}
