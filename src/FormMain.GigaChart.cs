/*
 * Draws time series from the project onto a ProEssentials scatter graph (Pesgo) held in the Graph
 * field. UpdateChart is the main path. It first uses reflection through ResetGraphIfNeeded and
 * ShowDefaultGraph to clear a private control state bit, then saves any zoom and sizes the chart
 * from GetMaxPointCount. LoadSeriesData then writes, styles and labels one subset per location,
 * and BuildLegend removes duplicate legend entries. After loading, UpdateChart gives each entry of
 * functionTypes its own Y axis, handles rainfall inversion and axis proportions, picks a point
 * filter, restores the zoom and adds limit lines. The static Clear helpers empty subset and
 * annotation data, and FillScatterOptions rebuilds the scatter combo box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using System.Drawing;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using System.Reflection;

public partial class GigaChart : UserControl
{
    /// <summary>
    /// Empties every per-subset list and turns custom X grid numbers off. Subsets and Points are
    /// set to zero last, so the chart is left holding no data at all.
    /// </summary>
    internal static void ClearGraphSubsets(Pesgo chart)
    {
        chart.PeData.Xii.Clear();
        chart.PeData.Y.Clear();
        chart.PeGrid.MultiAxesSubsets.Clear();
        chart.PeGrid.MultiAxesProportions.Clear();
        chart.PeGrid.Option.CustomGridNumbersX = false;
        chart.PeColor.SubsetColors.Clear();
        chart.PePlot.SubsetLineTypes.Clear();
        chart.PePlot.SubsetPointTypes.Clear();
        chart.PeString.SubsetLabels.Clear();
        chart.PeLegend.SubsetsToLegend.Clear();
        chart.PeData.Subsets = 0;
        chart.PeData.Points = 0;
    }

    /// <summary>
    /// These lists describe graph annotations entry by entry, so all seven are cleared together.
    /// This keeps any one list from holding entries that the others no longer match.
    /// </summary>
    internal static void ClearGraphAnnotations(Pesgo chart)
    {
        chart.PeAnnotation.Graph.X.Clear();
        chart.PeAnnotation.Graph.Y.Clear();
        chart.PeAnnotation.Graph.Type.Clear();
        chart.PeAnnotation.Graph.Text.Clear();
        chart.PeAnnotation.Graph.Color.Clear();
        chart.PeAnnotation.Graph.Axis.Clear();
        chart.PeAnnotation.Graph.InFront.Clear();
    }

    /// <summary>
    /// Working picks which annotation table the Rows and Columns settings apply to. Setting it to 0
    /// and then to 1 zeroes the size of both tables after their text, color, width and bold lists
    /// are cleared.
    /// </summary>
    private static void ClearTableAnnotations(Pesgo chart)
    {
        chart.PeAnnotation.Table.Text.Clear();
        chart.PeAnnotation.Table.Color.Clear();
        chart.PeAnnotation.Table.ColumnWidth.Clear();
        chart.PeAnnotation.Table.Bold.Clear();
        chart.PeAnnotation.Table.Working = 0;
        chart.PeAnnotation.Table.Rows = 0;
        chart.PeAnnotation.Table.Columns = 0;
        chart.PeAnnotation.Table.Working = 1;
        chart.PeAnnotation.Table.Rows = 0;
        chart.PeAnnotation.Table.Columns = 0;
    }

    /// <summary>
    /// Clears the horizontal (YAxis*) and vertical (XAxis*) line annotation lists. The vertical set
    /// has no per-axis list to clear.
    /// </summary>
    internal static void ClearLineAnnotations(Pesgo chart)
    {
        chart.PeAnnotation.Line.YAxis.Clear();
        chart.PeAnnotation.Line.YAxisAxis.Clear();
        chart.PeAnnotation.Line.YAxisColor.Clear();
        chart.PeAnnotation.Line.YAxisText.Clear();
        chart.PeAnnotation.Line.YAxisType.Clear();
        chart.PeAnnotation.Line.XAxis.Clear();
        chart.PeAnnotation.Line.XAxisColor.Clear();
        chart.PeAnnotation.Line.XAxisText.Clear();
        chart.PeAnnotation.Line.XAxisType.Clear();
    }

    /// <summary>
    /// Resolved once, when the class is first used. Either field is null when the lookup finds no
    /// matching method, and every use below guards with ?. or a null check.
    /// </summary>
    private static readonly MethodInfo ControlGetState = typeof(Control).GetMethod("GetState", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
    private static readonly MethodInfo ControlSetState = typeof(Control).GetMethod("SetState", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int), typeof(bool) }, null);

    /// <summary>
    /// Draws a throwaway two-point line in date-time mode to bring the control out of the flagged
    /// state. Reset is called after the loop, so the placeholder settings do not carry into the
    /// next real load.
    /// </summary>
    private void ShowDefaultGraph()
    {
        var pending = true;
        while (pending)
        {
            // Bit 0x400000 of the control's private state is cleared through reflection before
            // each attempt. The draw repeats until that bit stays clear after a reset and redraw.
            // Mono's Control has no private state members: there the state counts as clear.
            ControlSetState?.Invoke(Graph, new object[] { 0x400000, false });

            Graph.Visible = true;
            Graph.PeFunction.Reset();
            ApplyImageAndDataSettings(Graph);
            // The X values are OLE dates one hour apart, for example now and now plus 1/24 day.
            // The Y values 1 and 2 give the MinMax Y scaling a non-empty range.
            Graph.PeData.Subsets = 1;
            Graph.PeData.Points = 2;
            var cDat = DateTime.Now;
            Graph.PeData.Xii[0, 0] = cDat.ToOADate();
            cDat = cDat.AddHours(1);
            Graph.PeData.Xii[0, 1] = cDat.ToOADate();
            Graph.PeData.Y[0, 0] = 1;
            Graph.PeData.Y[0, 1] = 2;
            Graph.PeGrid.WorkingAxis = 0;
            Graph.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Normal;
            Graph.PePlot.Method = SGraphPlottingMethod.Line;
            Graph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
            Graph.PeData.DateTimeMode = true;
            Graph.PeFunction.ReinitializeResetImage();
            Graph.Invalidate();
            // When GetState could not be resolved, pending is false, so the loop runs exactly
            // once.
            pending = ControlGetState != null && (bool)ControlGetState.Invoke(Graph, new object[] { 0x400000 });
        }

        Graph.PeFunction.Reset();
    }

    /// <summary>
    /// The times and values buffers are reused for every subset and hold pointCount entries, the
    /// longest series as sized by UpdateChart. Each pass ends in the finally block, which writes
    /// the subset at offset and then advances offset by pointCount. Subset k therefore fills
    /// entries k*pointCount to (k+1)*pointCount-1; with 100 points per subset, the third subset
    /// starts at offset 200. The loop order (functions, then locations) must match the order in
    /// which UpdateChart assigns subsets to axes.
    /// </summary>
    private void LoadSeriesData()
    {
        int pointCount = Graph.PeData.Points;
        if (pointCount < 0)
        {
            return;
        }
        double[] times = new double[pointCount];
        float[] values = new float[pointCount];
        int subsetCount = 0;
        int offset = 0;
        // Cleared before loading starts. If IsDirty becomes true while loading, the loop stops and
        // shows the loading images. Because that return sits inside try, the finally block still
        // writes the current subset, but BuildLegend is skipped.
        this.IsDirty = false;
        for (int i = 0; i < this.functionTypes.Count; i++)
        {
            FunctionType function = this.functionTypes[i];
            bool sharedPrefix = this.HasSharedLocationPrefix(function);
            this.GetFunctionForKey(function.Name);
            bool skipSteps = false;
            for (int k = 0; k < function.Locations.Count; k++)
            {
                // -1 means nothing has been written yet. If an exception or return happens before
                // any data is copied, the finally block pads the whole subset with MissingValue.
                int lastIndex = -1;
                try
                {
                    TimeSeriesType series = function.Locations[k];
                    FileType tsfile = series.Fn.TSFile;
                    bool isModelFile;
                    // Without gclass1_0 nothing counts as a model file. Files of format const_0
                    // count when they are not scenarios. Any other format counts when its path
                    // equals gclass1_0's own path for that format, compared through
                    // EqualsIgnoreCaseTrimmed.
                    if (this.mainForm.gclass1_0 == null)
                    {
                        isModelFile = false;
                    }
                    else if (tsfile.Format == FileFormat.const_0)
                    {
                        isModelFile = !tsfile.IsScenario;
                    }
                    else
                    {
                        isModelFile = AppHelpers.EqualsIgnoreCaseTrimmed(series.Fn.TSFile.FilePath, this.mainForm.gclass1_0.GetOwnFilePath(series.Fn.TSFile.Format));
                    }
                    bool isOutput = tsfile.IsOutput;
                    if (this.IsDirty)
                    {
                        this.ShowLoadingImages();
                        return;
                    }
                    else
                    {
                        // Counted before styling, so subsetCount - 1 is the current subset's
                        // index. The count runs across all functions, in the same order as offset.
                        subsetCount++;
                        bool useFileStyle = false;
                        // The file's style replaces the location's style only when auto refresh is
                        // on, gclass1_0 exists, the file is a model file, and the series either is
                        // the configured Location or shares its ID prefix with all other
                        // locations.
                        if (((this.IsAutoRefreshChecked() && this.mainForm.gclass1_0 != null) && isModelFile) && (AppHelpers.EqualsIgnoreCaseTrimmed(series.ID, this.gclass69_0.Properties.Location) || sharedPrefix))
                        {
                            useFileStyle = true;
                        }
                        if (tsfile.IsScenario || useFileStyle)
                        {
                            this.ApplyFileStyle(tsfile, subsetCount - 1);
                        }
                        else
                        {
                            this.ApplySubsetStyle(series.ID, subsetCount - 1);
                        }
                        // Because functionTypes.Count is 1 here, i is always 0. MainTitle is
                        // therefore rewritten for every location, and the last location's label is
                        // the one that stays.
                        if (this.functionTypes.Count == 1 & sharedPrefix && this.IsAutoRefreshChecked() && this.mainForm.gclass1_0 != null)
                        {
                            if (i == 0)
                            {
                                this.Graph.PeString.MainTitle = function.GetLocationLabel(series);
                            }

                            this.ApplySeriesLabel(tsfile, series, subsetCount - 1);
                        }
                        else if (this.IsAutoRefreshChecked() & isModelFile)
                        {
                            this.Graph.PeString.SubsetLabels[subsetCount - 1] = series.ID + " " + this.mainForm.gclass1_0.method_94();
                        }
                        else if (this.IsAutoRefreshChecked() && tsfile.Format == FileFormat.const_0)
                        {
                            this.Graph.PeString.SubsetLabels[subsetCount - 1] = series.ID + this.mainForm.gclass1_0.method_93(series.Fn.TSFile.FilePath);
                        }
                        else
                        {
                            this.Graph.PeString.SubsetLabels[subsetCount - 1] = series.ID;
                        }
                        // A series with a null or empty Time array writes nothing, so the finally
                        // block leaves its subset as MissingValue.
                        if (series.Time != null && series.Time.Length != 0)
                        {
                            // Rainfall with more than one sample is written as step pairs. The
                            // values are negated under the same condition for which UpdateChart
                            // inverts the rainfall Y axis: several functions and InvertRainfall
                            // Off.
                            if (function.IsRainfall && series.NumPoints > 1 && !skipSteps)
                            {
                                if (this.functionTypes.Count > 1 && this.gclass69_0.Properties.InvertRainfall == FormGraphProperties.OnOffType.Off)
                                {
                                    this.AppendNegatedRainfallSteps(ref lastIndex, ref times, ref values, series);
                                }
                                else
                                {
                                    this.AppendRainfallSteps(ref lastIndex, ref times, ref values, series);
                                }
                            }
                            else
                            {
                                // An output series whose length matches its file's shared TimeOA
                                // array copies those OLE times in one step. Otherwise each
                                // DateTime is converted, stopping at the buffer's end.
                                double[] timeOA = tsfile.TimeOA;
                                bool sameTimes = timeOA != null && timeOA.Length == series.Time.Length;
                                if (isOutput & sameTimes)
                                {
                                    lastIndex = 0;
                                    Array.Copy(timeOA, 0, times, 0, series.Time.Length);
                                }
                                else
                                {
                                    for (int l = 0; l < series.Time.Length; l++)
                                    {
                                        lastIndex++;
                                        if (lastIndex >= times.Length)
                                        {
                                            break;
                                        }
                                        DateTime dateTime = series.Time[l];
                                        times[lastIndex] = dateTime.ToOADate();
                                    }
                                }
                                Array.Copy(series.Value, values, series.Value.Length);
                                // Padding starts after the last copied value. A series shorter
                                // than pointCount therefore ends in MissingValue rather than in
                                // leftovers from the previous subset in the reused buffers.
                                lastIndex = series.Value.Length - 1;
                            }
                        }
                    }
                }
                finally
                {
                    // The buffers are shared across subsets, so every slot past lastIndex must be
                    // reset. Without this, a short series would draw the tail of the longer series
                    // loaded before it.
                    for (int m = lastIndex + 1; m < pointCount; m++)
                    {
                        times[m] = MissingValue;
                        values[m] = GigaChart.MissingValue;
                    }
                    double timeDummy = 0.0;
                    float valueDummy = 0f;
                    // Writes pointCount times, then pointCount values, into the chart's data
                    // arrays through the native API, starting at this subset's offset.
                    Api.PEvsetEx(Graph.PeSpecial.HObject, 3013, offset, pointCount, times, ref timeDummy);
                    Api.PEvsetEx(Graph.PeSpecial.HObject, 2140, offset, pointCount, values, ref valueDummy);
                    offset += pointCount;
                }
            }
        }
        this.BuildLegend(subsetCount);
    }

    /// <summary>
    /// Only the first subset carrying each label is listed, with labels compared case-insensitively
    /// in the invariant culture. For example, labels "A", "a" and "B" on subsets 0, 1 and 2 give a
    /// legend of subsets 0 and 2.
    /// </summary>
    private void BuildLegend(int subsetCount)
    {
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        int legendIndex = 0;
        for (int i = 0; i < subsetCount; i++)
        {
            string text = this.Graph.PeString.SubsetLabels[i];
            if (!dictionary.ContainsKey(text))
            {
                dictionary.Add(text, i);
                this.Graph.PeLegend.SubsetsToLegend[legendIndex] = i;
                legendIndex++;
            }
        }
    }

    /// <summary>
    /// Picks a label by precedence. An output file matching string_110, or a scenario file matching
    /// string_115, gets method_94(). A linked file gets SetSubsetLabel when its format is const_0,
    /// else method_95. A const_1 file matching string_114 gets method_95. Any other const_0 file
    /// gets SetSubsetLabel, and everything else falls back to the series ID. The context passes the
    /// owner, file, subset index and series to SetSubsetLabel.
    /// </summary>
    private void ApplySeriesLabel(FileType file, TimeSeriesType series, int index)
    {
        ExportContext context = new ExportContext();
        context.Owner = this;
        context.File = file;
        context.Index = index;
        context.SeriesType = series;
        Gigasoft.ProEssentials.Pesgo Temp = this.Graph;
        if (((file.IsOutput && AppHelpers.EqualsIgnoreCaseTrimmed(this.mainForm.gclass1_0.string_110, file.FilePath)) || (file.Format == FileFormat.FileScenario && this.mainForm.gclass1_0.string_115 == file.FilePath)))
        {
            Temp.PeString.SubsetLabels[index] = this.mainForm.gclass1_0.method_94();
        }
        else if (IsFileLinked(file, this.mainForm))
        {
            if (file.Format == FileFormat.const_0)
            {
                SetSubsetLabel(ref context);
            }
            else
            {
                Temp.PeString.SubsetLabels[index] = this.mainForm.gclass1_0.method_95(file.FilePath);
            }
        }
        else if (file.Format == FileFormat.const_1 && AppHelpers.EqualsIgnoreCaseTrimmed(this.mainForm.gclass1_0.string_114, file.FilePath))
        {
            Temp.PeString.SubsetLabels[index] = this.mainForm.gclass1_0.method_95(file.FilePath);
        }
        else if (file.Format == FileFormat.const_0)
        {
            SetSubsetLabel(ref context);
        }
        else
        {
            Temp.PeString.SubsetLabels[index] = series.ID;
        }
    }

    /// <summary>
    /// True only when auto refresh is checked, there are at least two locations, and every ID's
    /// text before its first space matches the first ID's. For example, "J1 Depth" and "J1 Flow"
    /// both give "J1", so the result is true. An ID with no space, or one starting with a space, is
    /// compared whole. Any exception while comparing leaves the result false.
    /// </summary>
    private bool HasSharedLocationPrefix(FunctionType function)
    {
        bool result = false;
        if (this.IsAutoRefreshChecked() && function.Locations.Count > 1)
        {
            try
            {
                string text = function.Locations[0].ID;
                int spaceIndex = text.IndexOf(' ');
                if (spaceIndex > 0)
                {
                    text = text.Substring(0, spaceIndex);
                }
                int i;
                for (i = 1; i < function.Locations.Count; i++)
                {
                    string text2 = function.Locations[i].ID;
                    spaceIndex = text2.IndexOf(' ');
                    if (spaceIndex > 0)
                    {
                        text2 = text2.Substring(0, spaceIndex);
                    }
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, text2))
                    {
                        break;
                    }
                }
                // The loop only reaches the location count when no comparison broke out early.
                if (i >= function.Locations.Count)
                {
                    result = true;
                }
            }
            catch
            {
            }
        }
        return result;
    }

    /// <summary>
    /// Each sample i becomes two points, (t[i], v[i]) and (t[i+1], v[i]), so each value holds until
    /// the next time. The last sample is written twice at its own time, so N samples fill 2N slots;
    /// GetMaxPointCount doubles rainfall counts to match. For example, times 0:00 and 1:00 with
    /// values 5 and 3 give (0:00,5), (1:00,5), (1:00,3), (1:00,3). Time must hold at least one
    /// entry, and Value must be at least as long as Time.
    /// </summary>
    private void AppendRainfallSteps(ref int lastIndex, ref double[] times, ref float[] values, TimeSeriesType series)
    {
        int i;
        DateTime dateTime;
        for (i = 0; i < series.Time.Length - 1; i++)
        {
            lastIndex++;
            dateTime = series.Time[i];
            times[lastIndex] = dateTime.ToOADate();
            values[lastIndex] = series.Value[i];
            lastIndex++;
            dateTime = series.Time[i + 1];
            times[lastIndex] = dateTime.ToOADate();
            values[lastIndex] = series.Value[i];
        }
        lastIndex++;
        dateTime = series.Time[i];
        times[lastIndex] = dateTime.ToOADate();
        values[lastIndex] = series.Value[i];
        lastIndex++;
        times[lastIndex] = dateTime.ToOADate();
        values[lastIndex] = series.Value[i];
    }

    /// <summary>
    /// Same 2N layout as AppendRainfallSteps, with every value negated.
    /// </summary>
    private void AppendNegatedRainfallSteps(ref int lastIndex, ref double[] times, ref float[] values, TimeSeriesType series)
    {
        int i;
        DateTime dateTime;
        for (i = 0; i < series.Time.Length - 1; i++)
        {
            lastIndex++;
            dateTime = series.Time[i];
            times[lastIndex] = dateTime.ToOADate();
            values[lastIndex] = -series.Value[i];
            lastIndex++;
            dateTime = series.Time[i + 1];
            times[lastIndex] = dateTime.ToOADate();
            values[lastIndex] = -series.Value[i];
        }
        lastIndex++;
        dateTime = series.Time[i];
        times[lastIndex] = dateTime.ToOADate();
        values[lastIndex] = -series.Value[i];
        lastIndex++;
        times[lastIndex] = dateTime.ToOADate();
        values[lastIndex] = -series.Value[i];
    }

    /// <summary>
    /// Copies the color, line type and point type that FindGraphItem returns for the location ID
    /// onto the subset.
    /// </summary>
    private void ApplySubsetStyle(string id, int index)
    {
        LocationStyle style = this.FindGraphItem(id);
        this.Graph.PeColor.SubsetColors[index] = style.Color;
        this.Graph.PePlot.SubsetLineTypes[index] = style.LineType;
        this.Graph.PePlot.SubsetPointTypes[index] = style.PointType;
    }

    /// <summary>
    /// For const_0 files, the color comes from the scenario that method_107 finds by the name
    /// method_92 derives from the path. For other formats, it is the TabColor of the first list_0
    /// entry whose own path matches the file. When nothing matches, the color is left unchanged.
    /// Line and point types always take gclass69_0's defaults.
    /// </summary>
    private void ApplyFileStyle(FileType file, int index)
    {
        if (file.Format == FileFormat.const_0)
        {
            string name = this.mainForm.gclass1_0.method_92(file.FilePath);
            ProjectScenario scenario;
            if (this.mainForm.gclass1_0.method_107(name, out scenario))
            {
                this.Graph.PeColor.SubsetColors[index] = scenario.TabColor;
            }
        }
        else
        {
            for (int i = 0; i < this.mainForm.gclass1_0.list_0.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(file.FilePath, this.mainForm.gclass1_0.list_0[i].gclass1_0.GetOwnFilePath(file.Format)))
                {
                    this.Graph.PeColor.SubsetColors[index] = this.mainForm.gclass1_0.list_0[i].TabColor;
                    break;
                }
            }
        }
        this.Graph.PePlot.SubsetLineTypes[index] = this.gclass69_0.DefaultLineType;
        this.Graph.PePlot.SubsetPointTypes[index] = this.gclass69_0.DefaultPointType;
    }

    /// <summary>
    /// The whole update runs under a wait cursor that the finally block resets on every exit,
    /// including the early returns and the catch.
    /// </summary>
    internal void UpdateChart()
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            ResetGraphIfNeeded();
            this.graphScatter.Visible = false;
            this.SecondaryChart.Visible = false;
            // Hides any earlier error label and refreshes so it disappears before a possibly long
            // load.
            if (this.lblError.Visible)
            {
                this.lblError.Visible = false;
                base.Refresh();
            }
            if (this.functionTypes.Count == 0)
            {
                this.Graph.PeGrid.Zoom.Mode = false;
            }
            // A MinX of 0 with a MaxX of 100 counts as no zoom. These are the values the
            // empty-data branch below writes, so an empty load clears the zoom for the next
            // update.
            if (this.Graph.PeGrid.Zoom.MaxX == 100.0 && this.Graph.PeGrid.Zoom.MinX == 0.0)
            {
                this.Graph.PeGrid.Zoom.Mode = false;
            }
            double zoomMinX = 0.0;
            double zoomMaxX = 0.0;
            double zoomMaxY = 0.0;
            double zoomMinY = 0.0;
            bool noZoom = true;
            // The zoom is saved before the settings and data reload replace it, and it is restored
            // further down once scaling is done.
            if (this.Graph.PeGrid.Zoom.Mode)
            {
                zoomMinX = Graph.PeGrid.Zoom.MinX;
                zoomMaxX = Graph.PeGrid.Zoom.MaxX;
                zoomMaxY = Graph.PeGrid.Zoom.MaxY;
                zoomMinY = Graph.PeGrid.Zoom.MinY;
                noZoom = false;
            }
            if (GetProjectModel() != null && GetProjectModel().list_0.Count != 0)
            {
                ApplyGraphSettings(Graph);

                // More than six functions are refused with a message, and the chart is left as it
                // was.
                if (functionTypes.Count > 6)
                {
                    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5122"), DataLabel(), MessageBoxIcon.Hand);
                    return;
                }
                int maxPoints = GetMaxPointCount();
                // For example, 3 subsets whose longest series is a 50-sample rainfall give
                // maxPoints 100 and totalPoints 300.
                int totalPoints = timeSeriesTypes.Count * maxPoints;

                if (totalPoints <= 0)
                {
                    this.Graph.PeFunction.UndoZoom();
                    this.Graph.PeGrid.Zoom.MaxX = 100.0;
                    this.Graph.PeGrid.Zoom.MinX = 0.0;
                    this.Graph.Visible = false;
                    if (this.PropertiesCommand.Checked && this.mainForm.gclass1_0 != null && !this.mainForm.gclass1_0.method_114(true))
                    {
                        this.ShowErrorMessage(Localizer2.GetLocalizedString("8471"));
                    }
                    return;
                }
                // Markers are switched on where a line would draw nothing. That happens with a
                // single point, or with a lone rainfall function of one sample, whose two step
                // points share one time (maxPoints 2).
                if (!this.Graph.PePlot.MarkDataPoints)
                {
                    if (totalPoints == 1)
                    {
                        this.Graph.PePlot.MarkDataPoints = true;
                    }
                    else if (this.functionTypes.Count == 1 && this.functionTypes[0].IsRainfall && totalPoints / this.timeSeriesTypes.Count == 2)
                    {
                        this.Graph.PePlot.MarkDataPoints = true;
                    }
                }
                this.Graph.PeUserInterface.Cursor.HourGlassThreshold = totalPoints + 1;
                this.Graph.PeData.Subsets = timeSeriesTypes.Count;
                this.Graph.PeData.Points = maxPoints;

                // The hot spot limit is only raised, never lowered, so that every point of the
                // longest subset can be a hot spot.
                if (this.Graph.PeSpecial.DataHotSpotLimit < maxPoints)
                {
                    this.Graph.PeSpecial.DataHotSpotLimit = maxPoints;
                }
                // Above 256 subsets, a progress bar is shown while ReinitializeResetImage rebuilds
                // the image.
                bool manySubsets = this.Graph.PeData.Subsets > 0x100;
                this.LoadSeriesData();
                for (int i = 0; i < this.functionTypes.Count; i++)
                {
                    // Axis i takes the next Locations.Count subsets. This matches the
                    // function-then-location order in which LoadSeriesData wrote them.
                    this.Graph.PeGrid.MultiAxesSubsets[i] = this.functionTypes[i].Locations.Count;
                }
                // This pass stores each function's name as its axis label. The next pass reads
                // that label back to look up the FunctionGraph, so the two loops must run in this
                // order.
                for (int j = 0; j < this.functionTypes.Count; j++)
                {
                    this.Graph.PeGrid.WorkingAxis = j;
                    this.Graph.PeString.YAxisLabel = this.functionTypes[j].Name;
                    this.Graph.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Normal;
                }
                bool hasRainfall = false;
                for (int k = 0; k < this.functionTypes.Count; k++)
                {
                    this.Graph.PeGrid.WorkingAxis = k;
                    FunctionGraph functionGraph = this.GetFunctionForKey(this.Graph.PeString.YAxisLabel);
                    this.Graph.PePlot.Method = functionGraph.PlottingMethod;
                    if (this.functionTypes[k].IsRainfall)
                    {
                        hasRainfall = true;
                        bool keepUpright = false;
                        // A rainfall axis on a graph with several functions, when InvertRainfall
                        // is Off, is inverted and scaled by ApplyInvertedScale. This pairs with
                        // the negated steps LoadSeriesData wrote under the same condition, and
                        // continue skips the upright settings below.
                        if (this.functionTypes.Count > 1 && this.gclass69_0.Properties.InvertRainfall == FormGraphProperties.OnOffType.Off && !keepUpright)
                        {
                            this.Graph.PeGrid.Option.InvertedYAxis = true;
                            functionGraph.ApplyInvertedScale(this.Graph);
                            continue;
                        }
                    }
                    this.Graph.PeGrid.Option.InvertedYAxis = false;
                    functionGraph.ApplyScale(this.Graph);
                }
                // With two functions the split is 0.25 for rainfall and 0.75 for the other. With
                // three functions and one rainfall, it is 0.2 + 0.4 + 0.4 = 1.0.
                if (hasRainfall && this.functionTypes.Count > 1 && this.functionTypes.Count < 4)
                {
                    if (this.functionTypes.Count == 2)
                    {
                        for (int l = 0; l < this.functionTypes.Count; l++)
                        {
                            this.Graph.PeGrid.WorkingAxis = l;
                            if (this.functionTypes[l].IsRainfall)
                            {
                                this.Graph.PeGrid.MultiAxesProportions[l] = 0.25f;
                            }
                            else
                            {
                                this.Graph.PeGrid.MultiAxesProportions[l] = 0.75f;
                            }
                        }
                    }
                    else if (this.functionTypes.Count == 3)
                    {
                        for (int l = 0; l < this.functionTypes.Count; l++)
                        {
                            this.Graph.PeGrid.WorkingAxis = l;
                            if (this.functionTypes[l].IsRainfall)
                            {
                                this.Graph.PeGrid.MultiAxesProportions[l] = 0.2f;
                            }
                            else
                            {
                                this.Graph.PeGrid.MultiAxesProportions[l] = 0.4f;
                            }
                        }
                    }
                }
                if (this.functionTypes.Count > 1 && this.gclass69_0.Properties.SeparateYAxis == FormGraphProperties.OnOffType.Off)
                {
                    this.Graph.PeGrid.Option.MultiAxisStyle = MultiAxisStyle.SeparateAxes;
                    this.Graph.PeGrid.Option.MultiAxesSeparators = MultiAxesSeparators.None;
                }
                else
                {
                    this.Graph.PeGrid.Option.MultiAxisStyle = MultiAxisStyle.GroupAllAxes;
                    this.Graph.PeGrid.Option.MultiAxesSeparators = MultiAxesSeparators.Thin;
                }
                this.Graph.PeColor.GraphForeground = Color.Gray;
                this.Graph.PeColor.Text = Color.Black;
                this.Graph.PeGrid.WorkingAxis = 0;
                // Restores the saved zoom and clears any zoom-only interface restriction so the
                // restored range stays in effect.
                if (!noZoom)
                {
                    this.Graph.PeGrid.Zoom.MinX = zoomMinX;
                    this.Graph.PeGrid.Zoom.MaxX = zoomMaxX;
                    this.Graph.PeGrid.Zoom.MaxY = zoomMaxY;
                    this.Graph.PeGrid.Zoom.MinY = zoomMinY;
                    this.Graph.PeGrid.Zoom.Mode = true;
                    if (Graph.PeUserInterface.Allow.ZoomInterfaceOnly != ZoomInterfaceOnly.None)
                    {
                        this.Graph.PeUserInterface.Allow.ZoomInterfaceOnly = ZoomInterfaceOnly.None;
                    }
                }
                this.Graph.PeUserInterface.Scrollbar.ScrollingScaleControl = true;
                this.Graph.PeData.SequentialDataX = SequentialData.Ascending;
                this.Graph.PeData.SequentialDataY = SequentialData.Disable;
                // Points here is the per-subset count. For example, 2,000,000 points get min/max
                // filtering per X value, anything above 3,000,000 gets point filtering, and
                // 1,000,000 or fewer get no filtering.
                if (this.Graph.PeData.Points > 3000000)
                {
                    this.Graph.PeData.Filter2D = Filter2D.FilterPoints;
                }
                else if (this.Graph.PeData.Points > 1000000)
                {
                    this.Graph.PeData.Filter2D = Filter2D.MinMaxSameAbscissa;
                }
                else
                {
                    this.Graph.PeData.Filter2D = Filter2D.Disable;
                }
                // Set up the runtime hot spots for the data points.
                this.Graph.PeUserInterface.HotSpot.Data = true;
                if (manySubsets)
                {
                    this.mainForm.SetProgressBar(Localizer2.GetLocalizedString("9184"), 3);
                    this.mainForm.SetRange(1, 0);
                }
                this.Graph.PeFunction.ReinitializeResetImage();
                this.Graph.Visible = true;
                if (manySubsets)
                {
                    this.mainForm.CloseBar();
                }
                // X values are OLE dates in days, so a lone point gets a manual X range of one day
                // on each side of it.
                if (this.Graph.PeData.Points == 1)
                {
                    double xValue = this.Graph.PeData.Xii[0, 0];
                    this.Graph.PeGrid.Configure.ManualMaxX = xValue + 1.0;
                    this.Graph.PeGrid.Configure.ManualMinX = xValue - 1.0;
                    this.Graph.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
                }
                else
                {
                    this.Graph.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.None;
                }
                this.Graph.PeData.DateTimeMode = true;
                // Starts at -1 and is passed by ref, so its value carries from one function's
                // AddLimitLines call to the next.
                int lineIndex = -1;
                for (int m = 0; m < this.functionTypes.Count; m++)
                {
                    this.AddLimitLines(m, ref lineIndex);
                }
                this.Graph.Refresh();
                if (this.lblError.Visible)
                {
                    this.lblError.Visible = false;
                    base.Refresh();
                }
                // When the data tab is selected, the treatment panel reloads its series; otherwise
                // the control redraws without the full refresh.
                if (this.control4_0.SelectedTab == this.dataTab)
                {
                    this.treatmentPanel.ReloadSelectedSeries();
                }
                else
                {
                    this.Redraw(false);
                }
                this.RefreshScatterSelection();
                this.Graph.ImageDirty = true;
            }
            else
            {
                // With no project model or an empty list_0, only the settings are applied and the
                // graph is hidden.
                this.ApplyGraphSettings(this.Graph);
                this.Graph.Visible = false;
            }
        }
        catch (Exception ex)
        {
            // The count is taken before CommandHelp_Click runs, so the error report reflects the
            // state at the time of failure.
            int seriesCount = this.timeSeriesTypes.Count;
            // CommandHelp_Click runs before the error is reported, and ReportError receives the
            // exception with the series count.
            this.CommandHelp_Click(null, null);
            this.ReportError(ex, seriesCount);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Runs the placeholder draw only when GetState resolved and reports the state bit as set.
    /// </summary>
    internal void ResetGraphIfNeeded()
    {
        if (ControlGetState != null && (bool)ControlGetState.Invoke(Graph, new object[] { 0x400000 }))
        {
            ShowDefaultGraph();
        }
    }

    /// <summary>
    /// Returns the largest point count over every location of every function, with rainfall counts
    /// doubled because the step layout writes two slots per sample. For example, a 40-sample
    /// rainfall and a 60-sample flow give max(80, 60) = 80. With no locations the result is 0.
    /// </summary>
    private int GetMaxPointCount()
    {
        int maxPoints = 0;
        for (int i = 0; i < this.functionTypes.Count; i++)
        {
            bool isRainfall = functionTypes[i].IsRainfall;
            for (int j = 0; j < this.functionTypes[i].Locations.Count; j++)
            {
                TimeSeriesType timeSeriesType = this.functionTypes[i].Locations[j];
                if (isRainfall)
                {
                    if (timeSeriesType.NumPoints * 2 > maxPoints)
                    {
                        maxPoints = timeSeriesType.NumPoints * 2;
                    }
                }
                else if (timeSeriesType.NumPoints > maxPoints)
                {
                    maxPoints = timeSeriesType.NumPoints;
                }
            }
        }
        return maxPoints;
    }

    /// <summary>
    /// Rebuilds the scatter combo box from options plus one extra localized item whose Value is
    /// options.Count. When the context or options are missing, the list is only cleared.
    /// </summary>
    private void FillScatterOptions(List<ListItem> options)
    {
        try
        {
            int index = 0;
            string text = this.cmbScatter.Text;
            this.cmbScatter.items.Clear();
            if (this.mainForm.GetContext() != null && this.mainForm.GetContext().list_0.Count != 0 && options != null)
            {
                this.cmbScatter.items.AddItems(options.ToArray());
                ListItem item = new ListItem(null);
                item.SetText(Localizer2.GetLocalizedString("5310"));
                item.Value = options.Count;
                ListItem item2 = item;
                this.cmbScatter.items.AddItem(item2);
                // The previously shown text is selected again if it is still present.
                // IsSelectionSuppressed is true only while SelectedIndex changes, and the first
                // match wins.
                if (!string.IsNullOrEmpty(text))
                {
                    for (index = 0; index < this.cmbScatter.items.method_2(); index++)
                    {
                        if (this.cmbScatter.items.method_10(index).GetText() == text)
                        {
                            this.IsSelectionSuppressed = true;
                            this.cmbScatter.SelectedIndex(index);
                            this.IsSelectionSuppressed = false;
                            break;
                        }
                    }
                }
                this.cmbScatter.Refresh();
            }
        }
        catch (Exception ex)
        {
            // Any failure while rebuilding the list is shown in an error dialog rather than passed
            // to the caller.
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
}
