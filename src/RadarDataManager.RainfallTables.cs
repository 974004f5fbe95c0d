/*
 * Builds per-area rainfall time series from a set of radar files and stores them in a project
 * rainfall file, plus helpers for importing radar archives. BuildRainfallTable loads the area
 * polygons with LoadGages. It then opens each pending radar file as a temporary layer and trims it
 * with ClipLayerToExtent. Each area's rainfall for that file becomes one DataTable row, with zero
 * rows inserted across time gaps. The table can be rescaled against rain gages by
 * ReportWeightedRainfall and is written with WriteRainfallToLocations, then shifted, smoothed and
 * optionally summarised into layer fields by WriteRainfallFields. ClampRainfall, MinRainfall and
 * MaxRainfall are applied at several stages: per radar cell, per area average, and again when
 * values are written.
 */
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using TField = PCSWMM.LyrProp.TField;

public partial class RadarDataManager
{
    /// <summary>
    /// Produces one table column per area shape and one row per usable radar file (plus gap rows),
    /// then writes the columns as series of the rainfall file returned by GetOrCreateRainfallFile.
    /// shiftTime and smoothingSteps are only applied when the table ends with at least two rows;
    /// failures opening a radar file are appended to log rather than aborting.
    /// </summary>
    internal void BuildRainfallTable(string layerName, bool shiftTime, int smoothingSteps, bool writeFields, bool applyGageBias, StringBuilder log)
    {
        FileType iFileType;
        // The pending radar files are processed in list order; the gap check further down compares
        // each file's date with the previous processed one, so that order decides where gap rows
        // go.
        List<string> radarFiles = MainForm.ProjectCtrl.GetPendingFiles(true);
        string radarLayerName;
        TGIS_LayerVector radarLayer;
        TGIS_Layer openedLayer;
        TGIS_Shape areaShape;
        double rainfall;
        DateTime now = DateTime.Now;
        List<AreaBasedShape> areaShapes = new List<AreaBasedShape>();
        // dateTime holds the timestamp of the last processed radar file, while now is overwritten
        // by TryGetDate for every file.
        DateTime dateTime = now;
        TGIS_LayerVector areaLayer = (TGIS_LayerVector)MainForm.tgis_ViewerWnd_0.Get(layerName);
        // The early returns here and below happen before the viewer is locked or the cursor
        // changed, so nothing needs restoring.
        if (!LoadGages(areaLayer, areaShapes, true))
        {
            return;
        }
        // The multi-part branch maps an intersected area shape back into areaShapes with index Uid
        // - 1, so the loaded shapes must have Uids 1, 2, 3... in list order; any other numbering
        // stops the build with a message.
        for (int i = 0; i < areaShapes.Count; i++)
        {
            if (areaShapes[i].Uid - 1 != i)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3332"), areaLayer.Name), MessageBoxIcon.Hand);
                return;
            }
        }
        DataTable table = new DataTable();
        TGIS_CSCoordinateSystem currentCS = MainForm.tgis_ViewerWnd_0.CS;
        bool csChanged;
        TGIS_Extent visibleExtent = MainForm.tgis_ViewerWnd_0.VisibleExtent;
        // csChanged reports whether the viewer's coordinate system was switched for the area
        // layer; the outer finally restores the saved CS and visible extent in that case.
        MainForm.CheckLayerCoordinateSystems(areaLayer, null, out csChanged);
        ViewerLock viewerLock = new ViewerLock(MainForm.tgis_ViewerWnd_0);
        try
        {
            AppHelpers.ShowWaitCursor();
            // Column 0 is the timestamp and column k + 1 holds area k, in the same order as
            // areaShapes and the ids list built after the loop.
            table.Columns.Add("date", typeof(DateTime));
            int k;
            for (k = 0; k < areaShapes.Count; k++)
            {
                table.Columns.Add(areaShapes[k].Name, typeof(double));
            }
            // One buffer is reused for every row; DataRowCollection.Add copies its values into a
            // new row, so refilling it afterwards does not alter rows already added.
            object[] array = new object[table.Columns.Count];
            int step = radarFiles.Count;
            MainForm.SetProgressBar(Localizer2.GetLocalizedString("3333"), step);
            // step becomes the number of files per 1% of progress; with fewer than 100 files it is
            // 0 and the bar advances on every file.
            step /= 100;
            int counter = 0;
            int innerStep;
            int innerCounter;
            int item;
            int index;
            for (k = 0; k < radarFiles.Count; k++)
            {
                counter++;
                if (counter > step || k == radarFiles.Count - 1)
                {
                    counter = 0;
                    MainForm.Step(k);
                }
                // Files that are gone or whose name yields no date are skipped without a row.
                if (!File.Exists(radarFiles[k]) || !RainfallDataHelper.TryGetDate(radarFiles[k], out now))
                {
                    continue;
                }
                radarLayerName = Path.GetFileNameWithoutExtension(radarFiles[k]);
                try
                {
                    openedLayer = TGIS_Utils.GisCreateLayer(radarLayerName, radarFiles[k]);
                    MainForm.RemoveLayerIfPresent(radarLayerName);
                    MainForm.AddLayerWithRefresh(openedLayer, false);
                }
                catch (Exception ex)
                {
                    // If the radar file cannot be opened as a layer, its timestamp still gets a
                    // row of zeros so the series keeps that time step.
                    log.AppendLine(ex.Message);
                    array[0] = now;
                    for (int j = 0; j < areaShapes.Count; j++)
                    {
                        array[j + 1] = 0;
                    }
                    table.Rows.Add(array);
                    continue;
                }
                try
                {
                    radarLayer = (TGIS_LayerVector)MainForm.tgis_ViewerWnd_0.Get(radarLayerName);
                    // ClipLayerToExtent may replace radarLayer with a new layer of the same name;
                    // when it fails the file adds no row, and the finally below still removes the
                    // layer.
                    if (!ClipLayerToExtent(MainForm.tgis_ViewerWnd_0, ((TGIS_Layer)areaLayer).Extent, ref radarLayer, out var multiPart))
                    {
                        continue;
                    }
                    // A jump of more than 20 minutes between files is closed with two zero rows 5
                    // minutes inside each end. For example, previous 10:00 and current 10:40 adds
                    // zero rows at 10:05 and 10:35, so the gap reads as no rain instead of being
                    // interpolated.
                    if (k > 0 && (now - dateTime).TotalMinutes > 20.0)
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("3326"), dateTime.ToString(), now.ToString()));
                        array[0] = dateTime.AddMinutes(5.0);
                        for (int l = 0; l < areaShapes.Count; l++)
                        {
                            array[l + 1] = 0;
                        }
                        table.Rows.Add(array);
                        array[0] = now.AddMinutes(-5.0);
                        table.Rows.Add(array);
                    }
                    dateTime = now;
                    // For multi-part radar cells over more than 1000 areas, the work is driven
                    // from the radar cells: each cell is intersected with only the areas it
                    // touches, instead of averaging the radar layer once per area.
                    if (multiPart && areaShapes.Count > 1000)
                    {
                        TGIS_Topology topology = new TGIS_Topology();
                        ShapeExtensions.ConfigureToleranceForCS(topology, ((TGIS_Layer)areaLayer)?.CS);
                        List<long> cellIds = AppHelpers.GetAllShapeIds(radarLayer);
                        MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("2643"), ((TGIS_Layer)radarLayer).Name), cellIds.Count);
                        innerStep = cellIds.Count / 100;
                        counter = 0;
                        // Overlap areas and rainfall levels are collected per area for this file
                        // only, so lists from the previous file are cleared.
                        for (item = 0; item < areaShapes.Count; item++)
                        {
                            if (areaShapes[item].Samples == null)
                            {
                                areaShapes[item].Samples = new List<double>();
                            }
                            else
                            {
                                areaShapes[item].Samples.Clear();
                            }
                            if (areaShapes[item].Levels == null)
                            {
                                areaShapes[item].Levels = new List<double>();
                            }
                            else
                            {
                                areaShapes[item].Levels.Clear();
                            }
                        }
                        for (item = 0; item < cellIds.Count; item++)
                        {
                            TGIS_Shape shape = radarLayer.GetShape(cellIds[item]);
                            rainfall = Convert.ToSingle(shape.GetField("Rainfall"));
                            // Values below MinRainfall become 0 and values above MaxRainfall are
                            // capped before the cell is used.
                            if (ClampRainfall)
                            {
                                if (rainfall < MinRainfall)
                                {
                                    rainfall = 0.0;
                                }
                                if (rainfall > MaxRainfall)
                                {
                                    rainfall = (float)MaxRainfall;
                                }
                            }
                            // Cells with no rain are skipped; they would only add zero terms to
                            // the weighted sum.
                            if (rainfall <= 0.0)
                            {
                                continue;
                            }
                            // The spatial query with the DE-9IM pattern "T********" returns area
                            // shapes whose interiors intersect the cell's interior.
                            for (areaShape = areaLayer.FindFirst(shape.Extent, "", shape, "T********", true); areaShape != null; areaShape = areaLayer.FindNext())
                            {
                                areaShape = areaShape.MakeEditable();
                                TGIS_Shape overlap = topology.Combine(areaShape, shape, TGIS_TopologyCombineType.Intersection, false);
                                if (overlap != null)
                                {
                                    // Uid - 1 is the list index, which the ordering check at the
                                    // start guarantees.
                                    index = (int)(areaShape.Uid - 1);
                                    areaShapes[index].Samples.Add(overlap.Area());
                                    areaShapes[index].Levels.Add(rainfall);
                                }
                            }
                            counter++;
                            if (counter > innerStep)
                            {
                                counter = 0;
                                MainForm.SetRadarProgressValue(item + 1);
                            }
                        }
                        // Each area's value is the sum of level × overlap area ÷ area. For
                        // example, an area of 100 overlapped 60 by a 2.0 cell and 40 by a 5.0 cell
                        // gives 1.2 + 2.0 = 3.2, rounded to 3 decimals.
                        array[0] = now;
                        for (item = 0; item < areaShapes.Count; item++)
                        {
                            rainfall = 0.0;
                            if (areaShapes[item].Samples.Count > 0)
                            {
                                for (int m = 0; m < areaShapes[item].Samples.Count; m++)
                                {
                                    rainfall += areaShapes[item].Levels[m] * areaShapes[item].Samples[m] / areaShapes[item].ShapeArea;
                                }
                                rainfall = Math.Round(rainfall, 3);
                            }
                            // The area average is clamped again because MinRainfall can zero out a
                            // small average that is made up of larger cell values.
                            if (ClampRainfall)
                            {
                                if (rainfall < MinRainfall)
                                {
                                    rainfall = 0.0;
                                }
                                if (rainfall > MaxRainfall)
                                {
                                    rainfall = MaxRainfall;
                                }
                            }
                            array[item + 1] = rainfall;
                            counter++;
                            if (counter > innerStep)
                            {
                                counter = 0;
                                MainForm.SetRadarProgressValue(item + 1);
                            }
                        }
                        table.Rows.Add(array);
                        MainForm.HideRadarProgress();
                        continue;
                    }
                    // In the usual case each area shape is fetched by its Uid and averaged over
                    // the clipped radar layer by ComputeRainfallAverage, with the current clamp
                    // setting.
                    int count = areaShapes.Count;
                    MainForm.ShowRadarProgress(string.Format(Localizer2.GetLocalizedString("2643"), radarLayerName), count);
                    array[0] = now;
                    innerStep = count / 100;
                    innerCounter = 0;
                    for (item = 0; item < count; item++)
                    {
                        innerCounter++;
                        if (innerCounter > innerStep)
                        {
                            innerCounter = 0;
                            MainForm.SetRadarProgressValue(item);
                        }
                        areaShape = areaLayer.GetShape(areaShapes[item].Uid);
                        if (areaShape != null)
                        {
                            areaShape = areaShape.MakeEditable();
                            rainfall = ComputeRainfallAverage(radarLayer, areaShape, ClampRainfall);
                            array[item + 1] = rainfall;
                        }
                    }
                    table.Rows.Add(array);
                    MainForm.HideRadarProgress();
                }
                finally
                {
                    // The radar layer is removed by name after each file, including when
                    // processing skips ahead, so the next file can reuse the name and only one
                    // radar layer stays in the viewer.
                    MainForm.DeleteLayerByName(radarLayerName);
                }
            }
            List<long> ids = new List<long>();
            for (k = 0; k < areaShapes.Count; k++)
            {
                ids.Add(areaShapes[k].Uid);
            }
            TGIS_Layer rainGageLayer = VectorLayerExtensions.FindLayerByName(MainForm.tgis_ViewerWnd_0, LayerName2);
            // Gage bias is applied only when asked for and the rain gage layer named by LayerName2
            // is ready; it rescales the table rows in place before they are written.
            if (applyGageBias && TryPrepareRainGage(rainGageLayer, false, out var _))
            {
                ReportWeightedRainfall(areaShapes, table);
            }
            // The area Uids, in column order, identify the locations of the rainfall file to fill.
            iFileType = GetOrCreateRainfallFile(ids, areaLayer, true);
            WriteRainfallToLocations(iFileType, table);
            // Shifting and smoothing need at least two time steps.
            if (table.Rows.Count > 1)
            {
                ShiftTimeSeriesForward(iFileType, shiftTime);
                if (smoothingSteps > 0)
                {
                    SmoothTimeSeries(iFileType, smoothingSteps, log);
                }
            }
            MainForm.Graph.RefreshView(true);
            if (writeFields)
            {
                WriteRainfallFields(areaLayer, iFileType);
            }
            MainForm.CloseBar();
            return;
        }
        finally
        {
            // Runs on every path out of the try, including exceptions, so the viewer lock is
            // released and the table disposed even when a radar file throws outside its own
            // handlers.
            if (csChanged)
            {
                MainForm.SetCoordinateSystem(currentCS);
                MainForm.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
            }
            viewerLock.ReleaseLock();
            AppHelpers.ResetCursor();
            table.Dispose();
        }
    }

    /// <summary>
    /// Rescales every row so its area-weighted mean matches the gage average from
    /// GetAverageRainfall for that time. It logs one report line per rescaled row, under the
    /// "Report" heading.
    /// </summary>
    private void ReportWeightedRainfall(List<AreaBasedShape> shapes, DataTable table)
    {
        // Each area's Ratio is its share of the total area. For example, areas of 30 and 70 get
        // 0.3 and 0.7.
        double totalArea = 0.0;
        for (int i = 0; i < shapes.Count; i++)
        {
            totalArea += shapes[i].ShapeArea;
        }
        for (int i = 0; i < shapes.Count; i++)
        {
            shapes[i].Ratio = shapes[i].ShapeArea / totalArea;
        }
        StringBuilder report = new StringBuilder();
        report.AppendLine("Time \t# Raingage Used\tBase Avg. Rainfall (mm/hr)\tArea-weighted Hyetograph Rainfall (mm/hr)\tDifference");
        for (int i = 0; i < table.Rows.Count; i++)
        {
            object[] itemArray = table.Rows[i].ItemArray;
            DateTime time = (DateTime)table.Rows[i].ItemArray[0];
            // Rows for which no gage average is found are left unchanged and are not reported.
            if (GetAverageRainfall(time, 5, 1, out float baseRainfall, out int gageCount))
            {
                double weighted = 0.0;
                for (int j = 1; j < itemArray.Length; j++)
                {
                    weighted += (double)itemArray[j] * shapes[j - 1].Ratio;
                }
                // With ratios 0.3 and 0.7 and values 2 and 4, weighted is 3.4; a gage average of
                // 5.1 gives factor 1.5, turning the values into 3 and 6. A zero weighted mean
                // would make the factor undefined, so such rows are left as they are.
                if (weighted != 0.0)
                {
                    double factor = baseRainfall / weighted;
                    for (int j = 1; j < itemArray.Length; j++)
                    {
                        itemArray[j] = (double)itemArray[j] * factor;
                    }
                    // Assigning the whole ItemArray back is what stores the scaled values; editing
                    // the copy alone would not change the row.
                    table.Rows[i].ItemArray = itemArray;
                    // The last report column, headed "Difference", holds the scale factor, not a
                    // subtraction.
                    report.AppendLine(time.ToString("MM/dd/yyyy HH:mm") + "\t" + gageCount.ToString() + "\t" + baseRainfall.ToString() + "\t" + weighted.ToString() + "\t" + factor.ToString());
                }
            }
        }
        MainForm.WriteLogMessage(report.ToString(), "Report");
    }

    /// <summary>
    /// Writes each table column as the series of one location of the file's first function. Column
    /// i + 1 is paired with location i purely by position.
    /// </summary>
    private void WriteRainfallToLocations(FileType fileType, DataTable table)
    {
        FunctionType functionType = fileType.Fns[0];
        List<DateTime> times = new List<DateTime>();
        List<float> values = new List<float>();
        for (int i = 0; i < table.Rows.Count; i++)
        {
            // All locations share one list of times taken from column 0.
            times.Add((DateTime)table.Rows[i].ItemArray[0]);
        }
        for (int i = 0; i < functionType.Locations.Count; i++)
        {
            values.Clear();
            for (int j = 0; j < table.Rows.Count; j++)
            {
                double value = (double)table.Rows[j].ItemArray[i + 1];
                // Clamping is applied a final time here, after any gage-bias scaling has changed
                // the values, and each value is narrowed to float.
                if (ClampRainfall)
                {
                    if (value < MinRainfall)
                    {
                        value = 0.0;
                    }
                    if (value > MaxRainfall)
                    {
                        value = MaxRainfall;
                    }
                }
                values.Add((float)value);
            }
            // values is cleared and refilled for the next location after SetData, so the list is
            // reused across locations.
            functionType.Locations[i].SetData(times, values, false);
        }
    }

    /// <summary>
    /// A separate import route for the KBUF station only: RainfallGridLoader builds the rainfall
    /// file for folder over StartDate to EndDate, then the same shift and optional smoothing as
    /// BuildRainfallTable are applied.
    /// </summary>
    internal void ImportKbufRadar(string folder, bool shiftTime, int smoothingSteps, StringBuilder log)
    {
        // StationId is compared trimmed and case-insensitively.
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(StationId, "KBUF"))
        {
            FormMessage.ShowTextWithIcon("This function only works for KBUF radar station.", MessageBoxIcon.Hand);
            return;
        }
        RainfallGridLoader loader = new RainfallGridLoader();
        // Shift and smoothing run only when the loader reports success and returns a file.
        if (loader.GenerateRainfallFile(folder, StartDate, EndDate, log, out var fileType))
        {
            ShiftTimeSeriesForward(fileType, shiftTime);
            if (smoothingSteps > 0)
            {
                SmoothTimeSeries(fileType, smoothingSteps, log);
            }
        }
    }

    /// <summary>
    /// Limits a radar layer to the shapes that fall in extent, and hands back through layer a new
    /// in-memory layer with the original name. Returns false if any step throws or the re-opened
    /// layer is missing.
    /// </summary>
    public bool ClipLayerToExtent(TGIS_ViewerWnd viewer, TGIS_Extent extent, ref TGIS_LayerVector layer, out bool multiPart)
    {
        multiPart = false;

        try
        {
            List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
            int i;
            // Only the first 12 shapes (indices 0 to 11) are sampled for multi-part geometry; the
            // break on i > 10 comes after shape i is checked.
            for (i = 0; i < shapeIds.Count; i++)
            {
                if (layer.GetShape(shapeIds[i]).GetNumParts() > 1)
                {
                    multiPart = true;
                    break;
                }
                if (i > 10)
                {
                    break;
                }
            }
            // Single-part layers are clipped by importing only the shapes within extent into a
            // shapefile in the temp folder named after the layer. That file is then loaded in
            // place of the original layer.
            if (!multiPart)
            {
                string todayBackupPath = Path.GetTempPath();
                if (!todayBackupPath.EndsWith("\\"))
                {
                    todayBackupPath += "\\";
                }
                string StructureName = layer.Name;
                string backupPath = todayBackupPath + StructureName + ".shp";
                // Any existing shapefile of the same name in the temp folder is the target of this
                // import.
                TGIS_LayerVector backupLayer = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(layer.Name, backupPath);
                backupLayer.Path = backupPath;
                backupLayer.ImportLayer(layer, extent, TGIS_ShapeType.Polygon, "", false);
                backupLayer = null;
                // The original layer is removed before the clipped file is added under the same
                // name, so viewer names stay unique.
                viewer.Delete(StructureName);
                TGIS_Layer tempLayer = TGIS_Utils.GisCreateLayer(StructureName, backupPath);
                MainForm.AddLayerMarshalled(viewer, tempLayer, false);
                layer = (TGIS_LayerVector)viewer.Get(StructureName);
                if (layer == null)
                {
                    return false;
                }
            }
            else
            {
                // Multi-part layers are clipped shape by shape against a closed rectangle built
                // from the extent's four corners inside the layer itself.
                TGIS_Shape boundary = layer.CreateShape(TGIS_ShapeType.Polygon);
                boundary.Reset();
                boundary.Lock(TGIS_Lock.Extent);
                boundary.AddPart();
                TGIS_Point corner = new TGIS_Point(extent.XMin, extent.YMin);
                boundary.AddPoint(corner);
                boundary.AddPoint(new TGIS_Point(extent.XMin, extent.YMax));
                boundary.AddPoint(new TGIS_Point(extent.XMax, extent.YMax));
                boundary.AddPoint(new TGIS_Point(extent.XMax, extent.YMin));
                boundary.AddPoint(corner);
                boundary.Unlock();
                // shapeIds was read before the rectangle was created, so the rectangle is not
                // clipped against itself.
                for (i = 0; i < shapeIds.Count; i++)
                {
                    TGIS_Shape shape = layer.GetShape(shapeIds[i]);
                    shape = shape.MakeEditable();
                    TGIS_Shape clipped = shape.Intersection(boundary, true);
                    // Every original shape is deleted; only a non-empty intersection is added
                    // back, with the original's field values.
                    layer.Delete(shapeIds[i]);
                    if (clipped != null)
                    {
                        clipped = layer.AddShape(clipped);
                        clipped.CopyFields(shape);
                    }
                }
                // The temporary rectangle is removed so it does not get copied into the final
                // layer.
                layer.Delete(boundary.Uid);
            }
            shapeIds = AppHelpers.GetAllShapeIds(layer);
            TGIS_LayerVector copyLayer = new TGIS_LayerVector();
            // Adding the thread id to the name keeps the copy from clashing with the layer it is
            // copied from while both sit in the viewer.
            copyLayer.Name = layer.Name + Thread.CurrentThread.ManagedThreadId.ToString();
            copyLayer.Caption = layer.Name;
            MainForm.AddLayerMarshalled(viewer, copyLayer, true);
            copyLayer = (TGIS_LayerVector)viewer.Get(copyLayer.Name);
            // The field structure must be imported before shapes are added, or CopyFields would
            // have no matching fields.
            copyLayer.ImportStructure(layer);
            for (i = 0; i < shapeIds.Count; i++)
            {
                TGIS_Shape shape = layer.GetShape(shapeIds[i]);
                shape = shape.MakeEditable();
                copyLayer.AddShape(shape).CopyFields(shape);
            }
            // Once the source is deleted the copy takes its name, and the caller's reference is
            // switched to it.
            viewer.Delete(layer.Name);
            copyLayer.Name = layer.Name;
            layer = copyLayer;
            ViewerExtensions.InvalidateMapSafe(viewer);
            return true;
        }
        catch (Exception ex)
        {
            // Exceptions are only written to the console; the caller sees just the false result.
            Console.Write(ex);
        }
        return false;
    }

    /// <summary>
    /// Stores the maximum, minimum and total of each location's series in the matching area shape's
    /// MaxPrecip, MinPrecip and TotalDepth fields. Shapes are matched to locations by gage id.
    /// </summary>
    private void WriteRainfallFields(TGIS_LayerVector layer, FileType fileType)
    {
        string item;
        TGIS_Shape shape;
        // Nothing is written if the fields are missing and the user declines to add them.
        if (!EnsureRainfallFields(layer))
        {
            return;
        }
        // The map is case-insensitive, so location ids are matched to shape ids regardless of
        // case.
        Dictionary<string, long> shapeIdsByGage = new Dictionary<string, long>(StringComparer.InvariantCultureIgnoreCase);
        if (!CheckUniqueGageIds(layer, shapeIdsByGage))
        {
            return;
        }
        FunctionDisplayInfo info = new FunctionDisplayInfo();
        FunctionType fn = fileType.Fns[0];
        // ComputeSeries fills info.values with one column per location; rows 0, 1 and 9 are what
        // go into the three fields.
        ObjFunction.ComputeSeries(info, fn, true);
        List<TField> fields = LayerFieldConfig.GetFieldsByNames(layer, new string[3] { MaxPrecip, MinPrecip, TotalDepth });
        for (int i = 0; i < fn.Locations.Count; i++)
        {
            item = fn.Locations[i].ID;
            // Locations whose id has no shape in the layer are skipped.
            if (!shapeIdsByGage.ContainsKey(item))
            {
                continue;
            }
            shapeIdsByGage.TryGetValue(item, out var value);
            shape = layer.GetShape(value);
            if (shape != null)
            {
                shape = shape.MakeEditable();
                // Values are rounded to 3 decimals and stored as text through SetShapeAttribute.
                string formatted = Math.Round(info.values[0, i], 3).ToString() ?? "";
                MainForm.SetShapeAttribute(shape, MaxPrecip, formatted, false, null, false);
                formatted = Math.Round(info.values[1, i], 3).ToString() ?? "";
                MainForm.SetShapeAttribute(shape, MinPrecip, formatted, false, null, false);
                formatted = Math.Round(info.values[9, i], 3).ToString() ?? "";
                MainForm.SetShapeAttribute(shape, TotalDepth, formatted, false, fields, false);
            }
        }
    }

    /// <summary>
    /// Fills shapeIds with each shape's id-field value mapped to its Uid. It returns false with a
    /// message on the first empty or repeated id.
    /// </summary>
    private bool CheckUniqueGageIds(TGIS_LayerVector layer, Dictionary<string, long> shapeIds)
    {
        string idField = null;
        // When no id field is found the method still returns true, leaving the map empty, so the
        // caller writes no fields.
        if (TryFindIdField(layer, out idField))
        {
            List<long> uids = AppHelpers.GetAllShapeIds(layer);
            for (int i = 0; i < uids.Count; i++)
            {
                TGIS_Shape shape = layer.GetShape(uids[i]).MakeEditable();
                string id = AppHelpers.GetShapeFieldString(shape, idField);
                if (string.IsNullOrEmpty(id))
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3336"), layer.Name), MessageBoxIcon.Hand);
                    return false;
                }
                // Repeats are detected with the dictionary's comparer, which the caller makes
                // case-insensitive.
                if (shapeIds.ContainsKey(id))
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3337"), layer.Name), MessageBoxIcon.Hand);
                    return false;
                }
                shapeIds.Add(id, shape.Uid);
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true when MaxPrecip, MinPrecip and TotalDepth all exist or have just been added. It
    /// returns false only when some are missing and the user does not answer OK.
    /// </summary>
    internal bool EnsureRainfallFields(TGIS_LayerVector layer)
    {
        bool result = true;
        Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
        if (!fieldIndexes.ContainsKey(MaxPrecip))
        {
            result = false;
        }
        if (!fieldIndexes.ContainsKey(MinPrecip))
        {
            result = false;
        }
        if (!fieldIndexes.ContainsKey(TotalDepth))
        {
            result = false;
        }
        // The prompt is shown only when at least one field is missing.
        if (!result && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("3334") + Localizer2.GetLocalizedString("3335"), layer.Name), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.OK)
        {
            return false;
        }
        if (!result)
        {
            if (!fieldIndexes.ContainsKey(MaxPrecip))
            {
                // Each missing field is added as a float of width 32 with 5 decimals, and the
                // project refresh is requested once after all additions.
                layer.AddField(MaxPrecip, TGIS_FieldType.Float, 32, 5);
            }
            if (!fieldIndexes.ContainsKey(MinPrecip))
            {
                layer.AddField(MinPrecip, TGIS_FieldType.Float, 32, 5);
            }
            if (!fieldIndexes.ContainsKey(TotalDepth))
            {
                layer.AddField(TotalDepth, TGIS_FieldType.Float, 32, 5);
            }
            RequestProjectRefresh();
        }
        return true;
    }

    /// <summary>
    /// Reads every shape of layer into shapes as an AreaBasedShape with its centroid, in the order
    /// returned by GetAllShapeIds. It fails on a missing id field, an empty or repeated id, an
    /// empty layer or any exception, and shows an error only when showErrors is set.
    /// </summary>
    public bool LoadGages(TGIS_LayerVector layer, List<AreaBasedShape> shapes, bool showErrors)
    {
        // Ids are compared case-insensitively, so "A1" and "a1" count as a duplicate.
        Dictionary<string, string> seenIds = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        string id;
        string layerNote = Localizer2.GetLocalizedString("3338");
        try
        {
            string idField = null;
            if (!TryFindIdField(layer, out idField))
            {
                if (showErrors)
                {
                    MainForm.ShowErrorSafe(Localizer2.GetLocalizedString("3339") + layerNote);
                }
                return false;
            }
            List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
            // shapes is cleared only after the id field is found; if loading fails later, it keeps
            // the shapes added before the failure.
            shapes.Clear();
            for (int i = 0; i < shapeIds.Count; i++)
            {
                TGIS_Shape shape = layer.GetShape(shapeIds[i]);
                shape = shape.MakeEditable();
                id = AppHelpers.GetShapeFieldString(shape, idField);
                if (string.IsNullOrEmpty(id))
                {
                    if (showErrors)
                    {
                        MainForm.ShowErrorSafe(Localizer2.GetLocalizedString("3340") + layerNote);
                    }
                    return false;
                }
                if (seenIds.ContainsKey(id))
                {
                    if (showErrors)
                    {
                        MainForm.ShowErrorSafe(string.Format(Localizer2.GetLocalizedString("3341"), id) + layerNote);
                    }
                    return false;
                }
                seenIds.Add(id, id);
                AreaBasedShape item = new AreaBasedShape(shape, idField);
                item.Centroid = shape.Centroid();
                shapes.Add(item);
            }
            // A layer with no shapes is rejected, so a successful call always yields at least one
            // area.
            if (shapes.Count == 0)
            {
                if (showErrors)
                {
                    MainForm.ShowErrorSafe(Localizer2.GetLocalizedString("3342") + layerNote);
                }
                return false;
            }
        }
        catch (Exception ex)
        {
            // Any exception, such as a shape that cannot be read, becomes a false result with the
            // exception details shown.
            if (showErrors)
            {
                MainForm.ShowErrorSafe(AppHelpers.GetExceptionDetails(ex) + layerNote);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Imports every .gz or .tar archive in folder, optionally including subfolders, through
    /// ImportArchive. It stops early when CancelRequested is set and writes all collected messages
    /// to the log at the end.
    /// </summary>
    internal void ImportRadarFiles(Dictionary<string, int> radarIds, string folder, bool updateExisting, bool includeSubfolders, bool gzipFiles)
    {
        ImportContext context = new ImportContext();
        context.owner = this;
        int i;
        string rainFileName = string.Empty;
        StringBuilder archiveLog = new StringBuilder();
        bool archiveFlag = false;
        bool graphWasShown = false;
        // gzipFiles selects the archive extension searched for; both kinds are never taken in one
        // call.
        string searchPattern = "*" + (gzipFiles ? ".gz" : ".tar");
        // Nothing happens, and no message is shown here, when there are no radar ids or
        // CheckJavaInstalled returns false.
        if (radarIds != null && radarIds.Count != 0 && CheckJavaInstalled())
        {
            string[] files = (includeSubfolders ? Directory.GetFiles(folder, searchPattern, SearchOption.AllDirectories) : Directory.GetFiles(folder, searchPattern, SearchOption.TopDirectoryOnly));
            if (files.Length == 0)
            {
                MainForm.ShowErrorSafe(string.Format(Localizer2.GetLocalizedString("3343"), folder));
                return;
            }
            // The cancel flag is reset before the loop so an earlier cancellation does not stop
            // this import.
            CancelRequested = false;
            try
            {
                // ShouldUpdate records whether a gage layer is available for project updates. The
                // graph's refresh timer is paused only when method_13 returns true, and the same
                // flag turns it back on in the finally.
                if (context.ShouldUpdate = TryGetGageLayer(true, out context.layer, out context.PendingItems))
                {
                    if (graphWasShown = MainForm.Graph.method_13())
                    {
                        MainForm.Graph.SetRefreshTimerEnabled(false);
                    }
                }
                MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("3344"), folder), files.Length);
                for (i = 0; i < files.Length; i++)
                {
                    if (CancelRequested)
                    {
                        break;
                    }
                    rainFileName = files[i];
                    // archiveFlag is passed by reference, so its value carries from one archive to
                    // the next, and context.ApplyProjectUpdate is handed in as a callback.
                    ImportArchive(files[i], updateExisting, radarIds, archiveLog, context.ApplyProjectUpdate, ref archiveFlag);
                    MainForm.Step(i + 1);
                }
                MainForm.CloseBar();
                // After a completed loop the graph is pointed at the updated data source: the
                // timeseries link for SQL databases, or the file path for Access.
                if (context.ShouldUpdate)
                {
                    if (DatabaseKind == DatabaseType.SQL)
                    {
                        MainForm.Graph.UpdateTimeseriesLink(MainForm, MainForm.radarDataManager.PrimaryTimeseriesLink, false);
                    }
                    else if (DatabaseKind == DatabaseType.Access)
                    {
                        MainForm.Graph.UpdateFileByPath(AccessDatabasePath, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // rainFileName is the archive being processed when the exception was thrown, which
                // names the failing file in the log.
                archiveLog.AppendLine(string.Format(Localizer2.GetLocalizedString("3346"), rainFileName, ex.Message));
                archiveLog.AppendLine();
                archiveLog.AppendLine(ex.StackTrace);
            }
            finally
            {
                MainForm.HideRadarProgress();
                MainForm.HideRadarWait();
                // Cleanup runs even after an exception: progress and wait displays are hidden, the
                // timer is restored, and any messages are written under one log heading.
                if (graphWasShown)
                {
                    MainForm.Graph.SetRefreshTimerEnabled(true);
                }
                if (archiveLog.Length > 0)
                {
                    MainForm.WriteLogMessage(archiveLog.ToString(), Localizer2.GetLocalizedString("3349"));
                    archiveLog.Length = 0;
                }
            }
        }
    }
}
