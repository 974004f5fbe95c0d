/*
 * Draws one of two charts comparing calibration runs, chosen by the host's view mode. In the rank
 * view each visible run becomes a subset whose points plot evaluated values against the run's
 * percents. In the scale view each run is reduced to one value and drawn as a bar, sorted by
 * magnitude. Both views share InitializeData, which sizes the chart, fills flat X and Y arrays and
 * pushes them to the chart. Callers set the factors, SubsetIndex and SelectedEvent before
 * RenderChart; the grid and clipboard methods read and edit the same series list.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

internal class RankedChartBuilder
{
    private CalibrationManager calibrationManager;

    private FunctionType functionType;

    private GraphPropertiesState graphState;

    /// <summary>
    /// When set, every evaluated series is clipped to this event, and the event is named in the
    /// subtitle and the report.
    /// </summary>
    internal DisaggregationEngine.StormEvent SelectedEvent;

    /// <summary>
    /// Row index into displayInfo values and labels, and into the event type names used in the
    /// scale title.
    /// </summary>
    internal int SubsetIndex;

    /// <summary>
    /// FactorA, FactorB and FactorC are copied into displayInfo as lower limit, upper limit and
    /// interval on every FillYValues.
    /// </summary>
    internal float FactorA;

    internal float FactorB;

    internal float FactorC;

    private SensitivityChartPanel host;

    private Pesgo chart;

    /// <summary>
    /// Holds one series per run, visible or not; visibleSeries is rebuilt from it on each
    /// RenderChart.
    /// </summary>
    private List<RankedSeries> allSeries;

    private List<RankedSeries> visibleSeries;

    private FunctionDisplayInfo displayInfo;

    /// <summary>
    /// Flat arrays: series i owns the block starting at i * pointsPerSeries, and unfilled slots
    /// keep the -99999 sentinel.
    /// </summary>
    private float[] xValues;

    private float[] yValues;

    /// <summary>
    /// Set only in RenderRankChart, yet also read by FormatRankRow for the clipboard table.
    /// </summary>
    private int pointsPerSeries;

    internal SensitivityChartPanel Host
    {
        get
        {
            return host;
        }
        private set
        {
            host = value;
        }
    }

    internal RankedChartBuilder(CalibrationManager manager, SensitivityChartPanel panel)
    {
        displayInfo = new FunctionDisplayInfo();
        allSeries = new List<RankedSeries>();
        calibrationManager = manager;
        Host = panel;
        CreateFunctionType();
        LoadSeries();
    }

    private void CreateFunctionType()
    {
        functionType = new FunctionType();
    }

    private void LoadSeries()
    {
        // Looks up each run's style by its node text, and adds one series per run, so duplicate
        // node texts give duplicate series.
        GraphStyleSet styles = AppContext.MainForm.Graph.gclass69_0;
        allSeries.Clear();
        if (calibrationManager != null && calibrationManager.runs != null)
        {
            foreach (CalibrationRun item in calibrationManager.runs)
            {
                LocationStyle style = styles.GetLocationStyle(item.NodeText);
                allSeries.Add(new RankedSeries(style, item));
            }
        }
    }

    private void SetGraphState(GraphPropertiesState state)
    {
        graphState = state;
        // ObjFunction.ComputeSeries reads category, type and units from functionType, so these
        // must be set before any evaluation.
        functionType.Category = state.Category;
        functionType.Type = state.TypeName;
        functionType.DataUnits = state.Units;
    }

    internal bool RenderChart(Pesgo targetChart, GraphPropertiesState state)
    {
        chart = targetChart;
        SetGraphState(state);
        // A fresh list each call, so scale-mode sorting reorders only this list and never
        // allSeries.
        visibleSeries = allSeries.Where((RankedSeries series) => series.Visible).ToList();
        // Any other view mode, or no visible series, returns false, and ChartLoader then shows its
        // message.
        return Host.GetViewMode() switch
        {
            ScaleUnit.Value4 => visibleSeries != null && visibleSeries.Count != 0 && RenderRankChart(), 
            ScaleUnit.Value5 => visibleSeries != null && visibleSeries.Count != 0 && RenderScaleChart(), 
            _ => false, 
        };
    }

    private bool RenderScaleChart()
    {
        // Uses one subset with one point per visible series; for example, four visible runs give
        // four bars at X = 1..4.
        InitializeData(1, visibleSeries.Count);
        // InitializeData only sets each series' Rank in this mode. Sorting and then SetRankValues
        // write the ranks into Y in sorted order and push Y again.
        SortByMagnitude();
        SetRankValues();
        ApplyAnnotations();
        ApplyTitles();
        ConfigureBarPlot();
        // Draws a gray horizontal line at Y = 0 as the baseline for positive and negative bars.
        AddZeroLine();
        return true;
    }

    private void AddZeroLine()
    {
        chart.PeAnnotation.Line.YAxis[0] = 0.0;
        chart.PeAnnotation.Line.YAxisColor[0] = Color.Gray;
        chart.PeAnnotation.Line.YAxisShow = true;
        chart.PeAnnotation.Show = true;
    }

    private void SetRankValues()
    {
        for (int i = 0; i < visibleSeries.Count; i++)
        {
            yValues[i] = visibleSeries[i].Rank;
        }
        Api.PEvsetW(chart.PeSpecial.HObject, 2140, yValues, yValues.Length);
    }

    private void SortByMagnitude()
    {
        // Exchange sort, descending by absolute rank. For example, ranks 0.2, -1.5, 0.8 end as
        // -1.5, 0.8, 0.2. The -99999 sentinel has the largest magnitude, so failed series come
        // first.
        for (int i = 0; i < visibleSeries.Count - 1; i++)
        {
            for (int j = i + 1; j < visibleSeries.Count; j++)
            {
                if (Math.Abs(visibleSeries[j].Rank) > Math.Abs(visibleSeries[i].Rank))
                {
                    RankedSeries value = visibleSeries[j];
                    visibleSeries[j] = visibleSeries[i];
                    visibleSeries[i] = value;
                }
            }
        }
    }

    private void ConfigureBarPlot()
    {
        chart.PePlot.Method = (SGraphPlottingMethod)10;
        chart.PePlot.Option.BarWidth = 0.6666666666666666;
        chart.PeGrid.Option.ShowXAxis = (ShowAxis)1;
        chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
        // Bar i spans i ± 0.333, so the X range of 0.333 to count + 0.667 starts at the first
        // bar's left edge; for 3 bars it is 0.333 to 3.667.
        chart.PeGrid.Configure.ManualMinX = 0.3333333333333333;
        chart.PeGrid.Configure.ManualMaxX = (double)visibleSeries.Count + 0.6666666666666666;
        chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
        chart.PeLegend.SubsetsToLegend[0] = -1;
    }

    private void ConfigureParetoPlot()
    {
        chart.PePlot.Method = (SGraphPlottingMethod)8;
        chart.PePlot.MarkDataPoints = true;
        chart.PePlot.Option.MinimumPointSize = (MinimumPointSize)3;
        chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.None;
        chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
        chart.PeGrid.Option.ShowXAxis = (ShowAxis)0;
    }

    private bool RenderRankChart()
    {
        int count = visibleSeries.Count;
        // Gives each series RealizationSize + 1 points.
        pointsPerSeries = calibrationManager.RealizationSize + 1;
        InitializeData(count, pointsPerSeries);
        ApplySubsetStyles();
        ApplyTitles();
        ConfigureParetoPlot();
        // Fails only when the arrays are empty, that is when the point count per series is zero.
        return xValues.Length != 0;
    }

    private void InitializeData(int subsets, int points)
    {
        chart.PeData.Subsets = subsets;
        chart.PeData.Points = points;
        // Each array is sized subsets × points and prefilled with -99999, so any slot never
        // computed stays at the sentinel.
        AllocateArrays(subsets * points);
        FillXValues();
        FillYValues();
        Api.PEvsetW(chart.PeSpecial.HObject, 2135, xValues, xValues.Length);
        Api.PEvsetW(chart.PeSpecial.HObject, 2140, yValues, yValues.Length);
    }

    private void AllocateArrays(int size)
    {
        xValues = AppHelpers.RepeatArray(-99999f, size);
        yValues = AppHelpers.RepeatArray(-99999f, size);
    }

    private void FillXValues()
    {
        if (Host.GetViewMode() == ScaleUnit.Value4)
        {
            for (int i = 0; i < visibleSeries.Count; i++)
            {
                // Each run copies its percents into its own block; a series without a run leaves
                // its block at the sentinel.
                visibleSeries[i].Attr?.CopyPercents(ref xValues, i * pointsPerSeries);
            }
        }
        else if (Host.GetViewMode() == ScaleUnit.Value5)
        {
            for (int j = 0; j < visibleSeries.Count; j++)
            {
                xValues[j] = j + 1;
            }
        }
    }

    private void FillYValues()
    {
        displayInfo.lowerLimit = FactorA;
        displayInfo.upperLimit = FactorB;
        displayInfo.interval = FactorC;
        for (int i = 0; i < visibleSeries.Count; i++)
        {
            if (Host.GetViewMode() == ScaleUnit.Value4)
            {
                FillRankValues(i);
            }
            else if (Host.GetViewMode() == ScaleUnit.Value5)
            {
                ComputeScaleRank(i);
            }
        }
    }

    private void ComputeScaleRank(int index)
    {
        functionType.Locations.Clear();
        visibleSeries[index].Attr?.FillLocations(graphState, functionType);
        // Each series gets its own freshly filled location list, and the result replaces its Rank.
        visibleSeries[index].Rank = ComputeScaleValue();
    }

    private float ComputeScaleValue()
    {
        ClipLocationsToEvent();
        bool flag = true;
        // Needs exactly three locations and a successful compute. The value is (v0 - v2) / v1 from
        // row SubsetIndex; for example, 12, 4, 8 give 1.0. Zero v1 or any failure gives -99999.
        if (functionType.Locations.Count == 3 && ObjFunction.ComputeSeries(displayInfo, functionType, flag))
        {
            double num = displayInfo.values[SubsetIndex, 0];
            double num2 = displayInfo.values[SubsetIndex, 1];
            double num3 = displayInfo.values[SubsetIndex, 2];
            if (num2 != 0.0)
            {
                return (float)((num - num3) / num2);
            }
        }
        return -99999f;
    }

    private void ClipLocationsToEvent()
    {
        if (SelectedEvent != null)
        {
            for (int i = 0; i < functionType.Locations.Count; i++)
            {
                // Replaces each location in place with its part inside the selected event.
                functionType.Locations[i] = functionType.Locations[i].GetSubseries(SelectedEvent, true);
            }
        }
    }

    private void FillRankValues(int index)
    {
        // Start of this series' block; for example, 5 points per series and index 2 fill slots 10
        // to 14.
        int num = index * pointsPerSeries;
        for (int i = 0; i < pointsPerSeries; i++)
        {
            // A series without a run yields null here, which EvaluateSeries turns into the
            // sentinel.
            TimeSeriesType timeSeriesType = visibleSeries[index].Attr?.GetSeries(graphState, i);
            yValues[num++] = EvaluateSeries(timeSeriesType);
        }
    }

    private float EvaluateSeries(TimeSeriesType series)
    {
        if (SelectedEvent != null)
        {
            series = series?.GetSubseries(SelectedEvent, true);
        }
        if (series != null)
        {
            // Evaluates the one series alone and keeps column 0 of row SubsetIndex; a null series
            // or a failed compute returns -99999.
            functionType.Locations.Clear();
            functionType.Locations.Add(series);
            if (ObjFunction.ComputeSeries(displayInfo, functionType, true))
            {
                return (float)displayInfo.values[SubsetIndex, 0];
            }
        }
        return -99999f;
    }

    private void ApplySubsetStyles()
    {
        for (int i = 0; i < visibleSeries.Count; i++)
        {
            // Subset i is styled from series i, matching the order of the data blocks.
            chart.PePlot.SubsetPointTypes[i] = visibleSeries[i].PointType;
            chart.PeColor.SubsetColors[i] = visibleSeries[i].Color;
            chart.PeString.SubsetLabels[i] = visibleSeries[i].Key;
            chart.PePlot.SubsetLineTypes[i] = visibleSeries[i].LineType;
        }
    }

    private void ApplyAnnotations()
    {
        for (int i = 0; i < visibleSeries.Count; i++)
        {
            // Scale mode has a single subset, so each bar's color and its legend entry are set per
            // point instead.
            chart.PeColor.PointColors[0, i] = visibleSeries[i].Color;
            chart.PeLegend.AnnotationAxis[i] = 0;
            chart.PeLegend.AnnotationColor[i] = visibleSeries[i].Color;
            chart.PeLegend.AnnotationText[i] = visibleSeries[i].Key;
            chart.PeLegend.AnnotationType[i] = 30;
        }
    }

    private void ApplyTitles()
    {
        if (Host.GetViewMode() == ScaleUnit.Value4)
        {
            chart.PeString.YAxisLabel = GetYAxisLabel();
            chart.PeString.XAxisLabel = Localizer2.GetLocalizedString("9968");
            chart.PeString.MainTitle = string.Format(Localizer2.GetLocalizedString("9969"), graphState.GetPluralLabel());
        }
        else if (Host.GetViewMode() == ScaleUnit.Value5)
        {
            chart.PeString.YAxisLabel = Localizer2.GetLocalizedString("9970");
            chart.PeString.XAxisLabel = Localizer2.GetLocalizedString("9971");
            // The title format receives the type name followed by the event type name for
            // SubsetIndex, then the plural label.
            chart.PeString.MainTitle = string.Format(Localizer2.GetLocalizedString("9972"), graphState.TypeName + AppConstants.WordSpacing() + string.Format("({0})", EventsManager.EventTypeNames()[SubsetIndex]), graphState.GetPluralLabel());
        }
        MoveTitleToSubtitle();
    }

    private void MoveTitleToSubtitle()
    {
        // Moves the built title into the first subtitle line and clears the main title.
        chart.PeString.MultiSubTitles[0] = "|" + chart.PeString.MainTitle + "|";
        chart.PeString.MainTitle = string.Empty;
        if (SelectedEvent != null)
        {
            // The second subtitle line names the event with its start and end times.
            chart.PeString.MultiSubTitles[1] = "|" + Localizer2.GetLocalizedString("4724") + AppConstants.ColonSeparator() + SelectedEvent.Label + string.Format(" ({0} - {1})", SelectedEvent.StartTime, SelectedEvent.EndTime) + "|";
        }
        else
        {
            chart.PeString.SubTitle = string.Empty;
        }
    }

    private string GetYAxisLabel()
    {
        // Gives an empty label when no type labels exist. Otherwise the unit is appended, so "
        // Flow " with unit "cms" becomes "Flow (cms)".
        if (displayInfo.typeLabels == null)
        {
            return string.Empty;
        }
        string text = displayInfo.typeLabels[SubsetIndex];
        if (!string.IsNullOrEmpty(displayInfo.unitLabels[SubsetIndex]))
        {
            text = text.Trim() + string.Format(" ({0})", displayInfo.unitLabels[SubsetIndex]);
        }
        return text;
    }

    /// <summary>
    /// Reads the column layout written by RefreshGrid: series, visible, color, point type, line
    /// type. Rows without a series in column 0 are skipped, and unparsable types fall back to the
    /// defaults.
    /// </summary>
    internal void ApplyGridEdits(ScrollableDataGridView grid)
    {
        for (int i = 0; i < grid.Rows.Count; i++)
        {
            object value = grid.Rows[i].Cells[0].Value;
            if (value is RankedSeries series)
            {
                series.Visible = (bool)grid.Rows[i].Cells[1].Value;
                series.Color = (Color)grid.Rows[i].Cells[2].Value;
                series.PointType = AppHelpers.ParseEnumOrDefault(grid.Rows[i].Cells[3].Value?.ToString(), PointType.DotSolid);
                series.LineType = AppHelpers.ParseEnumOrDefault(grid.Rows[i].Cells[4].Value?.ToString(), (LineType)9);
            }
        }
    }

    internal void RefreshGrid(ScrollableDataGridView grid)
    {
        object[] array = new object[grid.Columns.Count];
        grid.Rows.Clear();
        if (allSeries.Count == 0)
        {
            // An empty list is reloaded from the manager before the grid is filled.
            LoadSeries();
        }
        for (int i = 0; i < allSeries.Count; i++)
        {
            array[0] = allSeries[i];
            array[1] = allSeries[i].Visible;
            array[2] = allSeries[i].Color;
            array[3] = allSeries[i].PointType.ToString();
            array[4] = allSeries[i].LineType.ToString();
            grid.Rows.Add(array);
        }
        grid.Refresh();
    }

    internal void CopyReportToClipboard(StringBuilder report)
    {
        report.AppendLine(Localizer2.GetLocalizedString("4043") + AppConstants.ColonSeparator() + "\t" + graphState.GetDisplayName());
        report.AppendLine(Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator() + "\t" + graphState.Location);
        if (SelectedEvent != null)
        {
            report.AppendLine(Localizer2.GetLocalizedString("5008") + AppConstants.ColonSeparator() + "\t" + SelectedEvent.GetRangeText());
        }
        report.AppendLine();
        // The table follows the current view mode: the rank table prints yValues from the last
        // render, and the scale table prints each series' Rank.
        if (Host.GetViewMode() == ScaleUnit.Value4)
        {
            AppendRankTable(report);
        }
        else if (Host.GetViewMode() == ScaleUnit.Value5)
        {
            AppendScaleTable(report);
        }
        Clipboard.SetText(report.ToString());
    }

    private void AppendRankTable(StringBuilder report)
    {
        if (visibleSeries.Count > 0)
        {
            // The header row comes from the first visible series' percents, and each later row is
            // the series key followed by its values.
            report.AppendLine(visibleSeries[0].Attr?.GetPercentSummary());
            for (int i = 0; i < visibleSeries.Count; i++)
            {
                report.AppendLine(visibleSeries[i].Key + "\t" + FormatRankRow(i));
            }
        }
    }

    private string FormatRankRow(int index)
    {
        string text = null;
        // Joins the series' block with tabs; for example, values 1, 2, 3 give "1\t2\t3".
        int num = index * pointsPerSeries;
        for (int i = 0; i < pointsPerSeries; i++)
        {
            if (text == null)
            {
                text = yValues[i + num].ToString();
            }
            else
            {
                text = text + "\t" + yValues[i + num];
            }
        }
        return text;
    }

    private void AppendScaleTable(StringBuilder report)
    {
        string text = Localizer2.GetLocalizedString("4934");
        if (!Localizer2.IsCjkLanguage())
        {
            text = AppHelpers.TitleCaseWords(text);
        }
        report.AppendLine(Localizer2.GetLocalizedString("108") + "\t" + text);
        for (int i = 0; i < visibleSeries.Count; i++)
        {
            // The sentinel from a failed evaluation is reported as N/A instead of a number.
            if (visibleSeries[i].Rank == -99999f)
            {
                report.AppendLine(visibleSeries[i].Key + "\tN/A");
            }
            else
            {
                report.AppendLine(visibleSeries[i].Key + "\t" + visibleSeries[i].Rank);
            }
        }
    }
}
