/*
 * Turns the time series chosen on the main form's graph into a scatter chart on the ProEssentials
 * scatter control, pairing X series with Y series and drawing fit statistics and trendlines over
 * them. BuildSeries groups the pairs into one FunctionLink per function type that yields pairs,
 * and sets the per-subset point count. LoadValues fills each pair's values for the scatter type
 * and can refill the events grid. ApplyDataToChart writes one block of points per pair,
 * RenderChart sets titles and axis labels, and DrawChart adds annotations, highlights, the
 * statistics table and trendlines. These steps share state through fields.
 */
using Gigasoft.ProEssentials.Enums;
using PCSWMM.Enums;
using System;
using System.Drawing;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using Gigasoft.ProEssentials;
using System.Data;

/// <summary>
/// Holds the scatter state for one drawing of the main form's scatter graph: the scatter type given
/// at construction, the series pairs grouped by function type, and the text kept for the clipboard.
/// Group index i is used as chart axis index i, and the pairs, taken in group order, are laid out
/// as consecutive chart subsets.
/// </summary>
internal class ScatterChartSeries
{
    /// <summary>
    /// Main form captured at construction; every graph setting, combo box, file tree and events
    /// grid helper used here is reached through it.
    /// </summary>
    private FormMain formMain;

    /// <summary>
    /// Fixed at construction. It decides how LoadValues builds values: raw series values for
    /// Scatter, BuildValues and BuildRanges for EventScatter, and one aggregate per event for the
    /// types IsEventAggregate accepts.
    /// </summary>
    private ScatterType scatterType;

    /// <summary>
    /// Set by BuildSeries: true when the selected scatter combo item carries an int value, in which
    /// case each Y location is paired with its own matching "(obs)" series as X instead of one
    /// shared X series.
    /// </summary>
    private bool isObserved;

    /// <summary>
    /// Copied from the graph at the start of each DrawChart and read by BuildPlotData,
    /// ApplyTrendlineMethod and DrawTrendlines.
    /// </summary>
    private TrendlineType trendlineType;

    /// <summary>
    /// Function groups that have at least one pair after BuildSeries; position i doubles as chart
    /// axis i, and their pairs, in order, map to chart subsets 0, 1, 2 and so on.
    /// </summary>
    internal List<FunctionLink> seriesGroups;

    /// <summary>
    /// Reason for the last failed BuildSeries call; it is not cleared when a build succeeds, so
    /// read it only after a false return.
    /// </summary>
    private string errorMessage;

    /// <summary>
    /// Number of points each subset holds in the chart's data arrays. ApplyDataToChart writes
    /// blocks of exactly this size and BuildExportText prints this many rows.
    /// </summary>
    private int maxPointCount;

    private Pesgo chart;

    /// <summary>
    /// Equation lines for the trendlines, rebuilt by each DrawTrendlines call and copied by
    /// CopyTrendlineText.
    /// </summary>
    private StringBuilder trendlineText;

    /// <summary>
    /// Tab-separated statistics table appended by DrawChart when derived statistics are on; it is
    /// emptied only by BuildSeries.
    /// </summary>
    private StringBuilder exportText;

    /// <summary>
    /// Index of the last graph annotation slot written. DrawChart resets it to -1 and each
    /// annotation increments it before writing, so DrawTrendlines continues numbering after the
    /// reference points, statistics labels and highlights.
    /// </summary>
    private int annotationIndex;

    /// <summary>
    /// Selected events grid rows passed to LoadValues, keyed by row index. For event aggregate
    /// types a non-empty selection restricts plotted points, fit statistics and origin slopes to
    /// those rows.
    /// </summary>
    private Dictionary<int, int> selectedRows;

    /// <summary>
    /// Whether ComputeOriginSlopes has filled each pair's Lower since the last LoadValues;
    /// LoadValues clears it so newly loaded values get new slopes.
    /// </summary>
    private bool slopesComputed;

    /// <summary>
    /// Delta mode stored by ApplyDataToChart and read afterwards by RenderChart, ApplyDelta and
    /// GetValueColumnName.
    /// </summary>
    private DeltaMode deltaMode;

    /// <summary>
    /// Observed series already matched during the current BuildSeries, keyed by function name.
    /// FindObservedSeries fills it when auto refresh is on and searches it as a second pool, so a
    /// scenario copy of a location can reuse the observed series its base location took.
    /// </summary>
    private Dictionary<string, List<TimeSeriesType>> usedObserved;

    internal bool IsObserved()
    {
        return this.isObserved;
    }

    internal ScatterType ScatterType()
    {
        return this.scatterType;
    }

    public string ErrorMessage()
    {
        return this.errorMessage;
    }

    public int MaxPointCount()
    {
        return this.maxPointCount;
    }

    /// <summary>
    /// Sums the pairs of all groups; this equals the number of subsets ApplyDataToChart writes and
    /// sizes the arrays built in BuildPlotData.
    /// </summary>
    public int TotalPairCount()
    {
        int total = 0;
        for (int i = 0; i < this.seriesGroups.Count; i++)
        {
            total += this.seriesGroups[i].Pairs.Count;
        }
        return total;
    }

    internal bool IsEventAggregate()
    {
        // Only these four types produce one aggregate value per event; Scatter and EventScatter
        // return false here.
        return this.scatterType == PCSWMM.Enums.ScatterType.EventMax || this.scatterType == PCSWMM.Enums.ScatterType.EventMean || this.scatterType == PCSWMM.Enums.ScatterType.EventMin || this.scatterType == PCSWMM.Enums.ScatterType.EventTotal;
    }

    public bool HasTrendlineText()
    {
        // False when the text was never built or the last DrawTrendlines cleared it, for example
        // because no trendline was selected.
        return this.trendlineText != null && this.trendlineText.Length > 0;
    }

    /// <summary>Event scatter types have an events grid to copy.</summary>
    public bool HasEvents()
    {
        return this.IsEventAggregate();
    }

    /// <summary>True when rows of the events grid are selected for the chart.</summary>
    public bool HasSelection()
    {
        return this.selectedRows != null && this.selectedRows.Count > 0;
    }

    public bool HasExportText()
    {
        return this.exportText != null && this.exportText.Length > 0;
    }

    /// <summary>
    /// Creates an empty series for one scatter type; groups are added later by BuildSeries or
    /// AddSeriesGroup.
    /// </summary>
    internal ScatterChartSeries(ScatterType scatterType)
    {
        // The chart is the form's graphScatter control; every chart write in this class goes to
        // it.
        this.formMain = AppContext.MainForm;
        this.chart = this.formMain.Graph.graphScatter;
        this.scatterType = scatterType;
        this.seriesGroups = new List<FunctionLink>();
    }

    internal void AddSeriesGroup(FunctionLink group)
    {
        // Null groups are ignored. An added group gets its Graph back-reference set to this series
        // before joining the list; the group's pair list is not checked, while RenderChart reads
        // the first pair of the first group.
        if (group == null)
        {
            return;
        }
        group.Graph = this;
        this.seriesGroups.Add(group);
    }

    /// <summary>
    /// Sets titles, per-axis labels and the multi-axis layout from the current groups, using the
    /// delta mode stored by the last ApplyDataToChart. Nothing changes when there are no groups.
    /// </summary>
    internal void RenderChart(string label)
    {
        if (this.seriesGroups.Count == 0)
        {
            return;
        }
        // For language 0 the last character of the label is dropped when the label has more than
        // one character; for example "abc" becomes "ab". A one-character label is left as it is.
        if (Localizer2.GetLanguage() == 0 && label.Length > 1)
        {
            label = label.Substring(0, label.Length - 1);
        }
        // Plain Scatter gets no prefix; other types keep the label followed by a word spacing so
        // it reads as a prefix inside BuildLabel's output.
        if (this.ScatterType() == PCSWMM.Enums.ScatterType.Scatter)
        {
            label = string.Empty;
        }
        else
        {
            label += AppConstants.WordSpacing();
        }

        TimeSeriesType singleSeries;
        // singleSeries is set only when there is exactly one group with exactly one pair;
        // otherwise it stays null, which skips the ID comparison further down.
        if (this.seriesGroups.Count == 1 && this.seriesGroups[0].Pairs.Count == 1)
        {
            singleSeries = this.seriesGroups[0].Pairs[0].GetSecond().GetTimeSeries();
        }
        else
        {
            singleSeries = null;
        }
        FunctionLink firstGroup = this.seriesGroups[0];
        
        // fn is the series the title and X label are built from: the first pair's X series, or its
        // Y series when the scatter is both observed and a simulation scatter, since X is then an
        // observed series.
        TimeSeriesType fn = this.seriesGroups[0].Pairs[0].GetFirst().GetTimeSeries();
        var isSimScatter = this.IsSimulationScatter();
        if (isObserved && isSimScatter)
        {
            fn = this.seriesGroups[0].Pairs[0].GetSecond().GetTimeSeries();
        }

        // A simulation scatter takes its main title from fn's location label; otherwise the main
        // title, like the subtitle, comes from the graph properties.
        if (isSimScatter)
        {
            ((BaseGraphTextItems)this.chart.PeString).MainTitle = fn.Fn.GetLocationLabel(fn);
        }
        else
        {
            ((BaseGraphTextItems)this.chart.PeString).MainTitle = this.formMain.Graph.gclass69_0.Properties.ScatterMainTitle;
        }
        ((BaseGraphTextItems)this.chart.PeString).SubTitle = this.formMain.Graph.gclass69_0.Properties.ScatterSubTitle;

        // Each group gets its own working axis. MultiAxesSubsets[i] is set to the group's pair
        // count, so subsets are split across axes in the same group order ApplyDataToChart writes
        // them, and the labels below are written while axis i is current.
        for (int i = 0; i < this.seriesGroups.Count; i++)
        {
            FunctionType functionType = this.seriesGroups[i].GetFunction();
            this.chart.PeGrid.WorkingAxis = i;
            this.chart.PeGrid.MultiAxesSubsets[i] = this.seriesGroups[i].Pairs.Count;
            ((BaseGraphConfigureGridItems)this.chart.PeGrid.Configure).YAxisScaleControl = (ScaleControl)1;

            // Observed mode labels each axis from the group itself, with one localized prefix for
            // X and another for Y; the simulation, ID and delta rules in the other branch do not
            // apply.
            if (this.isObserved)
            {
                ((BaseGraphTextItems)this.chart.PeString).XAxisLabel = Localizer2.GetLocalizedString("4889") + AppConstants.WordSpacing() + this.seriesGroups[i].BuildLabel(this.IsEventAggregate(), true, label, null);
                ((BaseGraphTextItems)this.chart.PeString).YAxisLabel = Localizer2.GetLocalizedString("4890") + AppConstants.WordSpacing() + this.seriesGroups[i].BuildLabel(this.IsEventAggregate(), false, label, null);
            }
            else
            {
                // Simulation scatter: the X label starts with the result of method_95 for fn's
                // file path, followed by the first group's label built for fn's function.
                if (isSimScatter)
                {
                    ((BaseGraphTextItems)this.chart.PeString).XAxisLabel = this.formMain.gclass1_0.method_95(fn.Fn.TSFile.FilePath) + AppConstants.WordSpacing() + firstGroup.BuildLabel(this.IsEventAggregate(), true, label, fn.Fn);
                }
                else if (singleSeries != null && singleSeries.ID == fn.ID)
                {
                    ((BaseGraphTextItems)this.chart.PeString).XAxisLabel = firstGroup.BuildLabel(this.IsEventAggregate(), true, label, fn.Fn);
                }
                else
                {
                    // Reached when the single-pair case above does not apply, so the X label
                    // starts with fn's ID. With several groups, auto refresh on and fn taken from
                    // the file at string_110, the result of method_95 for that path is appended to
                    // the ID.
                    string value = fn.ID;
                    if (this.seriesGroups.Count > 1 && this.formMain.Graph.IsAutoRefreshChecked() && fn.Fn.TSFile.FilePath == this.formMain.gclass1_0.string_110)
                    {
                        value = value + AppConstants.WordSpacing() + this.formMain.gclass1_0.method_95(fn.Fn.TSFile.FilePath);
                    }
                    ((BaseGraphTextItems)this.chart.PeString).XAxisLabel = value + AppConstants.WordSpacing() + firstGroup.BuildLabel(this.IsEventAggregate(), true, label, fn.Fn);
                }
                ((BaseGraphTextItems)this.chart.PeString).YAxisLabel = this.seriesGroups[i].BuildLabel(this.IsEventAggregate(), false, label, null);
                // When the group's function matches fn's function in type and units, the Y label
                // is replaced by a delta label: Delta keeps the group's units suffix, while
                // DeltaPercent ends with " (%)". Other modes keep the BuildLabel text.
                if (functionType.MatchesTypeAndUnits(fn.Fn))
                {
                    if (this.deltaMode == DeltaMode.Delta)
                    {
                        ((BaseGraphTextItems)this.chart.PeString).YAxisLabel = PCSWMM.Properties.Resources.strDelta + AppConstants.WordSpacing() + label + functionType.Type + this.seriesGroups[i].GetUnitsSuffix(this.IsEventAggregate());
                    }
                    else if (this.deltaMode == DeltaMode.DeltaPercent)
                    {
                        ((BaseGraphTextItems)this.chart.PeString).YAxisLabel = PCSWMM.Properties.Resources.strDelta + AppConstants.WordSpacing() + label + functionType.Type + " (%)";
                    }
                }
            }
        }
        // One pair of option values is used when several groups share a single Y axis
        // (SeparateYAxis Off); the other pair is used for a single group or for separate axes.
        if (this.seriesGroups.Count > 1 && this.formMain.Graph.gclass69_0.Properties.SeparateYAxis == FormGraphProperties.OnOffType.Off)
        {
            ((BaseGraphOptionGridItems)this.chart.PeGrid.Option).MultiAxisStyle = (MultiAxisStyle)0;
            ((BaseGraphOptionGridItems)this.chart.PeGrid.Option).MultiAxesSeparators = (MultiAxesSeparators)0;
        }
        else
        {
            ((BaseGraphOptionGridItems)this.chart.PeGrid.Option).MultiAxisStyle = (MultiAxisStyle)1;
            ((BaseGraphOptionGridItems)this.chart.PeGrid.Option).MultiAxesSeparators = (MultiAxesSeparators)1;
        }
        ((ColorItems)this.chart.PeColor).GraphForeground = Color.Gray;
        ((ColorItems)this.chart.PeColor).Text = Color.Black;
        // Reset to axis 0 so settings made after this call start from the first axis rather than
        // the last group's axis.
        this.chart.PeGrid.WorkingAxis = 0;
        if (isSimScatter)
        {
            // Subset labels are replaced by file-based labels only for simulation scatters;
            // otherwise the labels set by ApplyDataToChart stay.
            this.SetScenarioSubsetLabels();
        }
    }

    /// <summary>
    /// True only when IsSwmmEngine holds, exactly one function type is on the graph, auto refresh
    /// is checked, gclass1_0 exists, and every Y series of the first group comes from the file at
    /// string_110 (compared trimmed and case-insensitive) or from a scenario file. A first group
    /// without pairs passes the loop and yields true.
    /// </summary>
    private bool IsSimulationScatter()
    {
        bool result;
        if (this.formMain.IsSwmmEngine() && this.formMain.Graph.functionTypes.Count == 1 && this.formMain.Graph.IsAutoRefreshChecked() && this.formMain.gclass1_0 != null)
        {
            result = true;
            for (int i = 0; i < this.seriesGroups[0].Pairs.Count; i++)
            {
                FileType tsfile = this.seriesGroups[0].Pairs[i].GetSecond().GetTimeSeries().Fn.TSFile;
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(tsfile.FilePath, this.formMain.gclass1_0.string_110) && !tsfile.IsScenario)
                {
                    result = false;
                    break;
                }
            }
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Labels each subset of the first group with method_95 of its Y file path. Subset i equals
    /// pair i here because a simulation scatter has one function type and so one group. Any
    /// exception ends the labelling quietly, keeping labels already set.
    /// </summary>
    private void SetScenarioSubsetLabels()
    {
        try
        {
            FunctionLink group = this.seriesGroups[0];
            for (int i = 0; i < group.Pairs.Count; i++)
            {
                SeriesData data = group.Pairs[i].GetSecond();
                this.chart.PeString.SubsetLabels[i] = this.formMain.gclass1_0.method_95(data.GetTimeSeries().Fn.TSFile.FilePath);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Rebuilds seriesGroups from the graph's current selections and sets maxPointCount. It returns
    /// false with errorMessage set at the first problem, and the list can then hold a partial
    /// build. Scatter, EventScatter and the aggregate types size the point count differently at the
    /// end.
    /// </summary>
    internal bool BuildSeries(List<DisaggregationEngine.StormEvent> events)
    {
        this.maxPointCount = 0;
        // Clears statistics text from a previous drawing, because DrawChart only appends to it.
        if (this.exportText != null)
        {
            this.exportText.Length = 0;
        }
        // Work happens only when the scatter combo has items (items.method_2() nonzero) and one is
        // selected; otherwise the text from GigaChart.MmUnitLabel() becomes the error.
        if (this.formMain.Graph.cmbScatter.items.method_2() != 0 && this.formMain.Graph.cmbScatter.SelectedIndex() >= 0)
        {
            // The used-observed pool belongs to one build, so matches from an earlier build cannot
            // be reused.
            if (this.usedObserved == null)
            {
                this.usedObserved = new Dictionary<string, List<TimeSeriesType>>();
            }
            else
            {
                this.usedObserved.Clear();
            }
            // At least two time series are needed before any pair can be formed.
            if (this.formMain.Graph.timeSeriesTypes.Count < 2)
            {
                this.errorMessage = Localizer2.GetLocalizedString("4710");
                return false;
            }
            ListItem selectedItem = this.formMain.Graph.cmbScatter.items.method_10(this.formMain.Graph.cmbScatter.SelectedIndex());
            // The combo item's Value type selects the mode: an int means observed pairing,
            // anything else is cast to the TimeSeriesType used as the shared X series.
            if (selectedItem.Value is int)
            {
                this.isObserved = true;
            }
            else
            {
                this.isObserved = false;
            }
            this.seriesGroups.Clear();
            Dictionary<string, List<TimeSeriesType>> observedGroups;
            SeriesData xData;
            TimeSeriesType xSeries;
            if (this.isObserved)
            {
                // observedGroups holds, per function name, every location ending in "(obs)".
                // FindObservedSeries removes each one it matches, so whatever is left after the
                // loop was never matched.
                observedGroups = this.GroupObservedSeries();
                xData = null;
                xSeries = null;
            }
            else
            {
                observedGroups = null;
                xSeries = (TimeSeriesType)selectedItem.Value;
                // Series are loaded on demand; a series still empty after loading fails the build
                // with localized message 1947 formatted with its ID.
                if (!xSeries.IsLoaded)
                {
                    xSeries.EnsureLoaded();
                }
                if (xSeries.Value == null || xSeries.Value.Length == 0)
                {
                    this.errorMessage = string.Format(Localizer2.GetLocalizedString("1947"), xSeries.ID);
                    return false;
                }
                // In non-observed mode this one SeriesData object becomes the X side of every
                // pair, so values built on it later are shared by all pairs.
                xData = new SeriesData(xSeries);
            }
            // One FunctionLink per function type, one pair per location. An empty location fails
            // the whole build, even one that would later be skipped as an observed or X series.
            for (int i = 0; i < this.formMain.Graph.functionTypes.Count; i++)
            {
                FunctionType fn = this.formMain.Graph.functionTypes[i];
                FunctionLink group = new FunctionLink(fn);
                for (int j = 0; j < fn.Locations.Count; j++)
                {
                    TimeSeriesType location = fn.Locations[j];
                    if (!location.IsLoaded)
                    {
                        location.EnsureLoaded();
                    }
                    if (location.Value == null || location.Value.Length == 0)
                    {
                        this.errorMessage = string.Format(Localizer2.GetLocalizedString("1947"), location.ID);
                        return false;
                    }
                    if (this.isObserved)
                    {
                        // In observed mode a location ending in "(obs)" is not plotted as Y; it
                        // can serve only as another location's X.
                        if (location.ID.EndsWith("(obs)"))
                        {
                            continue;
                        }
                        // A location without a matching observed series fails the build with
                        // message 8944. A fresh SeriesData wraps each matched observed series, so
                        // in this mode every pair owns its X data.
                        TimeSeriesType observed = this.FindObservedSeries(location, observedGroups, false);
                        if (observed == null)
                        {
                            this.errorMessage = Localizer2.GetLocalizedString("8944");
                            return false;
                        }
                        if (!observed.IsLoaded)
                        {
                            observed.EnsureLoaded();
                        }
                        if (observed.Value == null || observed.Value.Length == 0)
                        {
                            this.errorMessage = string.Format(Localizer2.GetLocalizedString("1947"), observed.ID);
                            return false;
                        }
                        xData = new SeriesData(observed);
                    }
                    else if (ReferenceEquals(location, xSeries))
                    {
                        // The shared X series itself is skipped by reference, so no series is
                        // plotted against itself.
                        continue;
                    }
                    SeriesData yData = new SeriesData(location);
                    SeriesPair item = new SeriesPair(xData, yData);
                    group.AddPair(item);
                }
                // Groups left without pairs, for example when their only location is the X series,
                // are not added, so axis numbers count only groups that have pairs.
                if (group.Pairs.Count > 0)
                {
                    this.AddSeriesGroup(group);
                }
            }
            // A build with no pairs at all reports the text from GigaChart.MmUnitLabel().
            if (this.seriesGroups.Count == 0)
            {
                this.errorMessage = GigaChart.MmUnitLabel();
                return false;
            }
            if (this.isObserved)
            {
                // Any observed series still in the pools was never matched, which also fails with
                // message 8944. Example: locations J1, "J1 (obs)" and "J2 (obs)" in one function
                // pair J1 with "J1 (obs)", leave "J2 (obs)" in the pool and return false.
                int unmatchedCount = 0;
                foreach (List<TimeSeriesType> current in observedGroups.Values)
                {
                    unmatchedCount += current.Count;
                }
                if (unmatchedCount > 0)
                {
                    this.errorMessage = Localizer2.GetLocalizedString("8944");
                    return false;
                }
            }
            if (this.ScatterType() == PCSWMM.Enums.ScatterType.Scatter)
            {
                // Scatter: the point count is the longest X series length; shorter pairs are
                // padded with the missing value in ApplyDataToChart.
                for (int i = 0; i < this.seriesGroups.Count; i++)
                {
                    FunctionLink group = this.seriesGroups[i];
                    for (int j = 0; j < group.Pairs.Count; j++)
                    {
                        int length = group.Pairs[j].GetFirst().GetTimeSeries().Value.Length;
                        if (length > this.maxPointCount)
                        {
                            this.maxPointCount = length;
                        }
                    }
                }
            }
            else if (this.ScatterType() == PCSWMM.Enums.ScatterType.EventScatter)
            {
                // EventScatter: BuildRanges on each X side returns a range count and the largest
                // becomes the point count. A shared X object receives BuildRanges once per pair.
                for (int i = 0; i < this.seriesGroups.Count; i++)
                {
                    FunctionLink group = this.seriesGroups[i];
                    for (int j = 0; j < group.Pairs.Count; j++)
                    {
                        int rangeCount = group.Pairs[j].GetFirst().BuildRanges(events);
                        if (rangeCount > this.maxPointCount)
                        {
                            this.maxPointCount = rangeCount;
                        }
                    }
                }
            }
            else
            {
                // Aggregate types: one point per event, so the count is events.Count. Observed
                // mode with more than one group is refused with message 8945.
                if (this.seriesGroups.Count > 1 && this.isObserved)
                {
                    this.errorMessage = Localizer2.GetLocalizedString("8945");
                    return false;
                }
                this.maxPointCount = events.Count;
            }
            return true;
        }
        this.errorMessage = GigaChart.MmUnitLabel();
        return false;
    }

    /// <summary>
    /// Stores the grid selection, clears the origin-slope cache and fills each pair's Values
    /// according to the scatter type; event types also rebuild the events grid when showGrid is
    /// set. BuildSeries must have produced the groups first.
    /// </summary>
    internal void LoadValues(List<DisaggregationEngine.StormEvent> events, Dictionary<int, int> selection, ScrollableDataGridView grid, bool showGrid)
    {
        this.selectedRows = selection;
        this.slopesComputed = false;
        // Marker passed to BuildEventValues for events without a value; the same -99999 is the
        // missing marker in ApplyDataToChart, ComputeFitCoefficient, ComputeOriginSlopes and
        // BuildExportText.
        float missing = -99999f;
        for (int i = 0; i < this.seriesGroups.Count; i++)
        {
            FunctionLink group = this.seriesGroups[i];
            for (int j = 0; j < group.Pairs.Count; j++)
            {
                TimeSeriesType valueParent = group.Pairs[j].GetFirst().GetTimeSeries();
                TimeSeriesType value = group.Pairs[j].GetSecond().GetTimeSeries();
                if (PCSWMM.Enums.ScatterType.EventScatter == this.ScatterType() || this.ScatterType() == PCSWMM.Enums.ScatterType.Scatter)
                {
                    // For Scatter and EventScatter a Y series on different time steps from its X
                    // series is replaced by an aligned copy: the copy takes Y's data and function,
                    // GigaChart.AccumulateRainfallSeries reworks it against X, and the pair then
                    // refers to the copy.
                    if (!value.HasSameTimes(valueParent))
                    {
                        TimeSeriesType aligned = new TimeSeriesType
                        {
                            ID = value.ID
                        };
                        aligned.CopyDataFrom(value);
                        aligned.Fn = value.Fn;
                        GigaChart.AccumulateRainfallSeries(aligned, 0, valueParent, value.Fn, false);
                        group.Pairs[j].GetSecond().SetTimeSeries(aligned);
                        value = aligned;
                    }
                }
                switch (this.ScatterType())
                {
                    // Scatter takes the series value arrays as they are, point for point.
                    case PCSWMM.Enums.ScatterType.Scatter:
                        group.Pairs[j].GetFirst().Values = valueParent.Value;
                        group.Pairs[j].GetSecond().Values = value.Value;
                        break;
                    case PCSWMM.Enums.ScatterType.EventScatter:
                        // Values are built only while still null; in non-observed mode the X
                        // SeriesData is shared, so the first pair builds it and later pairs reuse
                        // it.
                        if (group.Pairs[j].GetFirst().Values == null)
                        {
                            group.Pairs[j].GetFirst().BuildValues(events, selection);
                        }
                        if (group.Pairs[j].GetSecond().Values == null)
                        {
                            group.Pairs[j].GetSecond().BuildValues(events, selection);
                        }
                        break;
                    // Aggregates: BuildEventValues yields one value per event, with the missing
                    // marker for gaps. The group's Units come from the X side's EventUnits and
                    // DataUnits from the Y side's, each only if not yet set; Caption takes the
                    // first non-null TotalLabel seen.
                    case PCSWMM.Enums.ScatterType.EventMax:
                    case PCSWMM.Enums.ScatterType.EventMin:
                    case PCSWMM.Enums.ScatterType.EventMean:
                    case PCSWMM.Enums.ScatterType.EventTotal:
                        {
                            SeriesData data = group.Pairs[j].GetFirst();
                            if (group.Pairs[j].GetFirst().Values == null)
                            {
                                group.Pairs[j].GetFirst().BuildEventValues(events, missing);
                                if (group.Units == null && data.EventUnits != null)
                                {
                                    group.Units = data.EventUnits;
                                }
                                if (group.Caption == null && data.TotalLabel != null)
                                {
                                    group.Caption = data.TotalLabel;
                                }
                            }
                            else if (group.Caption == null && data.TotalLabel != null)
                            {
                                // An X side that an earlier pair already built still offers its
                                // TotalLabel, because Caption belongs to the group, not to the
                                // shared X data.
                                group.Caption = data.TotalLabel;
                            }
                            if (group.Pairs[j].GetSecond().Values == null)
                            {
                                data = group.Pairs[j].GetSecond();
                                group.Pairs[j].GetSecond().BuildEventValues(events, missing);
                                if (group.DataUnits == null && data.EventUnits != null)
                                {
                                    group.DataUnits = data.EventUnits;
                                }
                                if (group.Caption == null && data.TotalLabel != null)
                                {
                                    group.Caption = data.TotalLabel;
                                }
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }
        // The grid is touched only for event types and only when showGrid is set.
        if (this.IsEventAggregate() || this.ScatterType() == PCSWMM.Enums.ScatterType.EventScatter)
        {
            if (showGrid)
            {
                this.FillEventsGrid(events, grid);
            }
        }
    }

    /// <summary>
    /// Rebuilds the events grid from scratch: four fixed event columns, then one column per series
    /// in firstSeries, and one row per event. The previous row selection is saved by event id and
    /// restored, and each row's Tag receives its event.
    /// </summary>
    private void FillEventsGrid(List<DisaggregationEngine.StormEvent> events, ScrollableDataGridView grid)
    {
        // firstSeries decides the series columns. EventScatter shows only the first pair's X side;
        // observed aggregates show Y then X for each pair of the single group; other aggregates
        // show the first pair's X followed by every Y of every group.
        List<SeriesData> firstSeries = new List<SeriesData>();
        if (this.ScatterType() == PCSWMM.Enums.ScatterType.EventScatter)
        {
            firstSeries.Add(this.seriesGroups[0].Pairs[0].GetFirst());
        }
        else if (this.isObserved)
        {
            for (int i = 0; i < this.seriesGroups[0].Pairs.Count; i++)
            {
                firstSeries.Add(this.seriesGroups[0].Pairs[i].GetSecond());
                firstSeries.Add(this.seriesGroups[0].Pairs[i].GetFirst());
            }
            if (this.formMain.Graph.IsAutoRefreshChecked())
            {
                // With auto refresh one observed series can appear in several pairs. Walking from
                // the end, each earlier entry holding the same series object is removed and j
                // moves down one to follow the shift, so only the last occurrence remains.
                // Example: [Y1, O, Y2, O] becomes [Y1, Y2, O].
                for (int j = firstSeries.Count - 1; j > 0; j--)
                {
                    TimeSeriesType series = firstSeries[j].GetTimeSeries();
                    for (int k = j - 1; k >= 0; k--)
                    {
                        if (ReferenceEquals(series, firstSeries[k].GetTimeSeries()))
                        {
                            firstSeries.RemoveAt(k);
                            j--;
                        }
                    }
                }
            }
        }
        else
        {
            firstSeries.Add(this.seriesGroups[0].Pairs[0].GetFirst());
            for (int i = 0; i < this.seriesGroups.Count; i++)
            {
                for (int j = 0; j < this.seriesGroups[i].Pairs.Count; j++)
                {
                    firstSeries.Add(this.seriesGroups[i].Pairs[j].GetSecond());
                }
            }
        }
        DataTable mainEventTable = new DataTable();
        // The four fixed headers come from EventsManager.GridColumnHeaders; their cells receive
        // the event's numeric id, group, start time and duration.
        mainEventTable.Columns.Add(EventsManager.GridColumnHeaders()[0], typeof(double));
        mainEventTable.Columns.Add(EventsManager.GridColumnHeaders()[1], typeof(string));
        mainEventTable.Columns.Add(EventsManager.GridColumnHeaders()[2], typeof(DateTime));
        mainEventTable.Columns.Add(EventsManager.GridColumnHeaders()[3], typeof(double));
        // firstSeriesColumn is where series columns start, after the fixed columns.
        int firstSeriesColumn = mainEventTable.Columns.Count;
        if (this.ScatterType() == PCSWMM.Enums.ScatterType.EventScatter)
        {
            // EventScatter has a single int column holding, per event, the X side's index range
            // length: Y minus X of the range point, so a range of (10, 16) shows 6.
            mainEventTable.Columns.Add(Localizer2.GetLocalizedString("4565"), typeof(int));
        }
        else
        {
            // Column names Col0, Col1 and so on stay unique even when captions repeat; the caption
            // carries the visible text. With several groups the caption is the ID, a carriage
            // return and the display name; EventTotal with one group appends the series'
            // EventUnits, other types the function's DataUnits, e.g. "J1 (cms)".
            for (int i = 0; i < firstSeries.Count; i++)
            {
                string caption;
                if (this.seriesGroups.Count > 1)
                {
                    caption = firstSeries[i].GetTimeSeries().ID + "\r" + firstSeries[i].GetDisplayName(this.ScatterType());
                }
                else if (PCSWMM.Enums.ScatterType.EventTotal == this.ScatterType())
                {
                    if (string.IsNullOrEmpty(firstSeries[i].EventUnits))
                    {
                        caption = firstSeries[i].GetTimeSeries().ID;
                    }
                    else
                    {
                        caption = firstSeries[i].GetTimeSeries().ID + string.Format(" ({0})", firstSeries[i].EventUnits);
                    }
                }
                else if (string.IsNullOrEmpty(firstSeries[i].GetTimeSeries().Fn.DataUnits))
                {
                    caption = firstSeries[i].GetTimeSeries().ID;
                }
                else
                {
                    caption = firstSeries[i].GetTimeSeries().ID + string.Format(" ({0})", firstSeries[i].GetTimeSeries().Fn.DataUnits);
                }
                DataColumn dataColumn = new DataColumn("Col" + i.ToString(), typeof(float));
                dataColumn.Caption = caption;
                mainEventTable.Columns.Add(dataColumn);
            }
        }
        // Row i is built from events[i], so each series in firstSeries must hold at least
        // events.Count values, or ranges for EventScatter.
        for (int i = 0; i < events.Count; i++)
        {
            object[] row = new object[mainEventTable.Columns.Count];
            DisaggregationEngine.StormEvent stormEvent = events[i];
            row[0] = stormEvent.GetNumericId();
            row[1] = stormEvent.Group;
            row[2] = stormEvent.StartTime;
            // Duration in hours rounded to two places, so 100 minutes shows as 1.67.
            row[3] = Math.Round(stormEvent.Duration.TotalHours, 2);
            int j = 0;
            while (j < firstSeries.Count)
            {
                if (PCSWMM.Enums.ScatterType.EventScatter == this.ScatterType())
                {
                    Point range = firstSeries[j].IndexRanges[i];
                    row[firstSeriesColumn + j] = range.Y - range.X;
                }
                else
                {
                    row[firstSeriesColumn + j] = firstSeries[j].Values[i];
                }
                j++;
            }
            mainEventTable.Rows.Add(row);
        }
        // Selected rows are captured by event id before the DataSource is replaced; they are
        // matched back to the new rows by the text of the first cell.
        Dictionary<string, int> selectedNames = this.formMain.Graph.GetSelectedNameIndices(grid);
        // The old table is disposed and detached; SetIsRefreshing(true) is called before each
        // DataSource change and before each row selected below.
        if (grid.DataSource != null)
        {
            ((DataTable)grid.DataSource).Dispose();
            this.formMain.Graph.SetIsRefreshing(true);
            grid.DataSource = null;
        }
        this.formMain.Graph.SetIsRefreshing(true);
        grid.DataSource = mainEventTable;
        grid.AutoGenerateColumns = true;
        this.formMain.Graph.ConfigureGrid(grid);
        // Column 2 holds the start time, shown as month name, day, year and 12-hour time, aligned
        // left.
        grid.Columns[2].DefaultCellStyle.Format = "MMM dd,yyyy h:mm tt";
        grid.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        // The group column is visible only when event groups exist or scatter is enabled on the
        // graph.
        grid.Columns[1].Visible = (this.formMain.Graph.EventsManager.EventGroups.Count > 0 || this.formMain.Graph.GetIsScatterEnabled());
        grid.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        // The taller header leaves room for the two-line captions built when there are several
        // groups.
        if (this.seriesGroups.Count > 1)
        {
            grid.ColumnHeadersHeight = AppHelpers.ScaleVertical(45);
        }
        else
        {
            grid.ColumnHeadersHeight = AppHelpers.ScaleVertical(30);
        }
        // For aggregates each series column's Tag is set to the series ID and its header to the
        // table column's caption.
        if (this.IsEventAggregate())
        {
            for (int i = 0; i < firstSeries.Count; i++)
            {
                grid.Columns[i + firstSeriesColumn].Tag = firstSeries[i].GetTimeSeries().ID;
                grid.Columns[i + firstSeriesColumn].HeaderText = mainEventTable.Columns[i + firstSeriesColumn].Caption;
            }
        }
        this.formMain.Graph.EventsManager.ApplySortModes(grid);
        grid.ClearSelection();
        // Rows whose first cell, the event id, matches a saved key are selected again.
        if (selectedNames != null && selectedNames.Count > 0)
        {
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                string key = grid.Rows[i].Cells[0].Value.ToString();
                if (selectedNames.ContainsKey(key))
                {
                    this.formMain.Graph.SetIsRefreshing(true);
                    grid.Rows[i].Selected = true;
                }
            }
        }
        // Row i is tagged with events[i], pairing rows with events by position.
        for (int i = 0; i < grid.Rows.Count; i++)
        {
            grid.Rows[i].Tag = events[i];
        }
        grid.Visible = true;
    }

    /// <summary>
    /// Writes every pair into the chart as one subset of maxPointCount X and Y points, in group
    /// then pair order, and keeps the plotted Y values in each Y side's SecondaryValues for
    /// BuildExportText. It also sets each subset's color, point type, line type, label and legend
    /// entry, and stores mode for later delta labelling.
    /// </summary>
    internal void ApplyDataToChart(bool skipZeros, DeltaMode mode)
    {
        float xDummy = 0f;
        float yDummy = 0f;
        float missingValue = -99999f;
        // These two buffers are reused for every pair; each pass rewrites all maxPointCount slots,
        // padding past the series end, so nothing from the previous pair is left behind.
        float[] array = new float[this.maxPointCount];
        float[] yValues = new float[this.maxPointCount];
        // Case-insensitive label set: a subset joins the legend only the first time its label text
        // appears, so subsets labelled "J1" and "j1" share one legend entry.
        Dictionary<string, int> legendLabels = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        this.deltaMode = mode;
        this.chart.PeLegend.SubsetsToLegend.Clear();
        int subsetOffset = 0;
        int subsetIndex = 0;
        int legendIndex = 0;
        for (int i = 0; i < this.seriesGroups.Count; i++)
        {
            FunctionLink group = this.seriesGroups[i];
            for (int j = 0; j < group.Pairs.Count; j++)
            {
                SeriesData yData = group.Pairs[j].GetSecond();
                SeriesData xData = group.Pairs[j].GetFirst();
                // SecondaryValues is sized by Y's length while the loop below runs over X's
                // length, so Y must be at least as long as X.
                yData.SecondaryValues = new float[yData.Values.Length];
                LocationStyle style = this.GetLocationStyle(yData.GetTimeSeries());
                string text = yData.GetTimeSeries().ID;
                ProjectScenario scenario;
                // In SWMM auto-refresh mode a Y series from the file at string_110 gets the
                // scenario's DisplayName appended to its label when method_106 finds a scenario
                // for string_108.
                if (this.formMain.IsSwmmEngine() && this.formMain.gclass1_0 != null && this.formMain.Graph.IsAutoRefreshChecked() && yData.GetTimeSeries().Fn.TSFile.FilePath == this.formMain.gclass1_0.string_110 && this.formMain.gclass1_0.method_106(this.formMain.gclass1_0.string_108, out scenario))
                {
                    text = text + " " + scenario.DisplayName;
                }
                this.chart.PeColor.SubsetColors[subsetIndex] = style.Color;
                this.chart.PePlot.SubsetPointTypes[subsetIndex] = style.PointType;
                this.chart.PeString.SubsetLabels[subsetIndex] = text;
                this.chart.PePlot.SubsetLineTypes[subsetIndex] = style.LineType;
                if (!legendLabels.ContainsKey(text))
                {
                    legendLabels.Add(text, j);
                    this.chart.PeLegend.SubsetsToLegend[legendIndex] = subsetIndex;
                    legendIndex++;
                }
                subsetIndex++;
                int k = 0;
                while (k < xData.Values.Length)
                {
                    // With skipZeros a zero on either side removes the point: X 0 with Y 5 stores
                    // -99999 for both, and SecondaryValues records the same missing value.
                    if (skipZeros && (xData.Values[k] == 0f || yData.Values[k] == 0f))
                    {
                        yValues[k] = missingValue;
                        array[k] = (yData.SecondaryValues[k] = missingValue);
                    }
                    else
                    {
                        array[k] = xData.Values[k];
                        // Y is stored after ApplyDelta, so in Delta mode a same-function pair with
                        // X 4 and Y 5 plots at (4, 1).
                        yValues[k] = (yData.SecondaryValues[k] = this.ApplyDelta(group.Pairs[j], array[k], yData.Values[k]));
                    }
                    k++;
                }
                while (k < array.Length)
                {
                    array[k] = missingValue;
                    yValues[k] = missingValue;
                    k++;
                }
                // For aggregates with a selection, events whose row index is not selected are
                // blanked in the chart buffers only; SecondaryValues keeps their values.
                if (this.IsEventAggregate() && this.selectedRows != null && this.selectedRows.Count > 0)
                {
                    for (int l = 0; l < xData.Values.Length; l++)
                    {
                        if (!this.selectedRows.ContainsKey(l))
                        {
                            array[l] = missingValue;
                            yValues[l] = missingValue;
                        }
                    }
                }
                // The first call sends the X array and the second the Y array, each into the block
                // starting at offset subsetOffset.
                Api.PEvsetEx(this.chart.PeSpecial.HObject, 2135, subsetOffset, this.maxPointCount, array, ref xDummy);
                Api.PEvsetEx(this.chart.PeSpecial.HObject, 2140, subsetOffset, this.maxPointCount, yValues, ref yDummy);
                // Each subset takes the next block; with maxPointCount 100 the subsets of three
                // pairs start at offsets 0, 100 and 200.
                subsetOffset += this.maxPointCount;
            }
        }
    }

    /// <summary>
    /// Turns Y into its difference from X when both sides use the same function (HasSameFunction);
    /// other pairs and modes return Y unchanged. Delta gives Y − X and DeltaPercent gives (Y − X) ×
    /// 100 / X, so X 4 and Y 5 give 1 or 25; an X of 0 in DeltaPercent gives the -99999 missing
    /// value.
    /// </summary>
    private float ApplyDelta(SeriesPair pair, float baseValue, float value)
    {
        if (pair.HasSameFunction())
        {
            if (this.deltaMode == DeltaMode.DeltaPercent)
            {
                if (baseValue == 0f)
                {
                    value = -99999f;
                }
                else
                {
                    value = (value - baseValue) * 100f / baseValue;
                }
            }
            else if (this.deltaMode == DeltaMode.Delta)
            {
                value -= baseValue;
            }
        }
        return value;
    }

    /// <summary>
    /// Starts from the graph's stored style for the series ID. For output files under auto refresh
    /// it switches to the scenario's tab color and point type, keeping the stored line type,
    /// whenever a scenario is found.
    /// </summary>
    private LocationStyle GetLocationStyle(TimeSeriesType series)
    {
        LocationStyle style = this.formMain.Graph.FindGraphItem(series.ID);
        if (this.formMain.Graph.IsAutoRefreshChecked() && series.Fn != null && series.Fn.TSFile != null && series.Fn.TSFile.IsOutput)
        {
            ProjectScenario scenario = null;
            // The file at string_110 looks up its scenario through method_106 on string_108, after
            // an exact, case-sensitive path compare; other scenario files are matched against each
            // list_0 entry's string_110, trimmed and case-insensitive.
            if (string.Equals(this.formMain.gclass1_0.string_110, series.Fn.TSFile.FilePath))
            {
                this.formMain.gclass1_0.method_106(this.formMain.gclass1_0.string_108, out scenario);
            }
            else if (series.Fn.TSFile.IsScenario)
            {
                int i;
                for (i = 0; i < this.formMain.gclass1_0.list_0.Count; i++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(series.Fn.TSFile.FilePath, this.formMain.gclass1_0.list_0[i].gclass1_0.string_110))
                    {
                        break;
                    }
                }
                if (i < this.formMain.gclass1_0.list_0.Count)
                {
                    scenario = this.formMain.gclass1_0.list_0[i];
                }
            }
            // The new style's key joins the series ID and scenario name with a space, matching the
            // label suffix added in ApplyDataToChart.
            if (scenario != null)
            {
                LineType lineType = style.LineType;
                style = new LocationStyle
                {
                    Key = series.ID + " " + scenario.DisplayName,
                    Color = scenario.TabColor,
                    PointType = scenario.GraphPointType,
                    LineType = lineType
                };
            }
        }
        return style;
    }

    /// <summary>
    /// Label text for the ordinary coefficient of determination, e.g. "R² = 0.95".
    /// </summary>
    private string FormatRSquared(float[] actual, float[] fitted)
    {
        return "R² = " + this.ComputeFitCoefficient(actual, fitted, false);
    }

    /// <summary>
    /// Suffix carrying the through-origin variant, appended after the R² text in the origin
    /// trendline label.
    /// </summary>
    private string FormatOriginFit(float[] actual, float[] fitted)
    {
        return "; " + this.ComputeFitCoefficient(actual, fitted, true);
    }

    /// <summary>
    /// Computes 1 − SSres/SStot, or 1 − SSres/Σactual² when throughOrigin, rounded to three places.
    /// A point counts only when actual is not -99999 and, for event aggregates with a selection,
    /// its row is selected. Example: actual [1, 2, 3] and fitted [1, 2, 4] give mean 2, SSres 1,
    /// SStot 2 and 0.5; through the origin Σactual² is 14, giving 0.929.
    /// </summary>
    private double ComputeFitCoefficient(float[] actual, float[] fitted, bool throughOrigin = false)
    {
        float mean = 0f;
        float rawSumSquares = 0f;
        int count = 0;
        float residualSumSquares = 0f;
        float totalSumSquares = 0f;
        int j = 0;
        while (j < actual.Length)
        {
            if (actual[j] != -99999f && (this.selectedRows == null || this.selectedRows.Count == 0 || !this.IsEventAggregate() || this.selectedRows.ContainsKey(j)))
            {
                count++;
                mean += actual[j];
            }
            j++;
        }

        mean = mean / count;
        for (j = 0; j < actual.Length; j++)
        {
            if (actual[j] != -99999f && (this.selectedRows == null || this.selectedRows.Count == 0 || !this.IsEventAggregate() || this.selectedRows.ContainsKey(j)))
            {
                residualSumSquares += (actual[j] - fitted[j]) * (actual[j] - fitted[j]);
                if (throughOrigin)
                {
                    rawSumSquares += actual[j] * actual[j];
                }
                else
                {
                    totalSumSquares += (actual[j] - mean) * (actual[j] - mean);
                }
            }
        }
        double result;
        // With no counted point the result is 0.
        if (count == 0)
        {
            result = 0.0;
        }
        else
        {
            if (throughOrigin)
            {
                result = (double)(1f - residualSumSquares / rawSumSquares);
            }
            else
            {
                result = (double)(1f - residualSumSquares / totalSumSquares);
            }
            result = Math.Round(result, 3);
        }
        return result;
    }

    /// <summary>
    /// Finds a location's observed series in a pool keyed by function name: the candidate whose
    /// lower-cased ID equals the location ID plus " (obs)" or "(obs)", so J1 matches "J1 (obs)" or
    /// "j1(obs)". A returned null means no match or no pool for that function.
    /// </summary>
    private TimeSeriesType FindObservedSeries(TimeSeriesType series, Dictionary<string, List<TimeSeriesType>> observedByFunction, bool isRetry = false)
    {
        string name = series.Fn.Name;
        if (!observedByFunction.ContainsKey(name))
        {
            return null;
        }
        string iD = series.ID;
        // On the retry a scenario location's ID is cut at its first space, so "J1 S2" is looked up
        // as "J1".
        if (isRetry && series.Fn != null && series.Fn.TSFile != null && series.Fn.TSFile.IsScenario)
        {
            int spaceIndex = iD.IndexOf(' ');
            if (spaceIndex > 0)
            {
                iD = iD.Substring(0, spaceIndex);
            }
        }
        observedByFunction.TryGetValue(name, out List<TimeSeriesType> candidates);
        TimeSeriesType result = null;
        string a = iD.ToLower() + " (obs)";
        string b = iD.ToLower() + "(obs)";
        int i;
        for (i = 0; i < candidates.Count; i++)
        {
            string text = candidates[i].ID.ToLower();
            if (text == a || text == b)
            {
                break;
            }
        }
        // A first lookup removes the match from its pool so it cannot pair twice and so leftovers
        // reveal unmatched series; under auto refresh the match is also kept in usedObserved. A
        // retry neither removes nor records, so one observed series can serve several scenario
        // copies.
        if (i < candidates.Count)
        {
            result = candidates[i];
            if (this.formMain.Graph.IsAutoRefreshChecked() && !isRetry && observedByFunction != this.usedObserved)
            {
                List<TimeSeriesType> used;
                if (this.usedObserved.ContainsKey(name))
                {
                    this.usedObserved.TryGetValue(name, out used);
                }
                else
                {
                    used = new List<TimeSeriesType>();
                    this.usedObserved.Add(name, used);
                }
                used.Add(result);
            }
            if (!isRetry)
            {
                candidates.RemoveAt(i);
            }
        }
        // If nothing matched, one retry against usedObserved is made, only with auto refresh on
        // and gclass1_0 present; the retry passes isRetry true, so it cannot start another retry.
        if (this.formMain.Graph.IsAutoRefreshChecked() && this.formMain.gclass1_0 != null && !isRetry && observedByFunction != this.usedObserved && result == null)
        {
            result = this.FindObservedSeries(series, this.usedObserved, true);
        }
        return result;
    }

    /// <summary>
    /// Collects every location whose ID ends with "(obs)", compared case-sensitively, keyed by
    /// function name with case-insensitive keys, so functions whose names differ only by case share
    /// one list. Function types with null Locations are skipped.
    /// </summary>
    private Dictionary<string, List<TimeSeriesType>> GroupObservedSeries()
    {
        Dictionary<string, List<TimeSeriesType>> seriesByFunction = new Dictionary<string, List<TimeSeriesType>>(StringComparer.InvariantCultureIgnoreCase);
        for (int functionIndex = 0; functionIndex < this.formMain.Graph.functionTypes.Count; functionIndex++)
        {
            FunctionType functionType = this.formMain.Graph.functionTypes[functionIndex];
            if (functionType.Locations != null)
            {
                for (int i = 0; i < functionType.Locations.Count; i++)
                {
                    TimeSeriesType item = functionType.Locations[i];
                    if (item.ID.EndsWith("(obs)"))
                    {
                        string iD = functionType.Name;
                        List<TimeSeriesType> series;
                        if (seriesByFunction.ContainsKey(iD))
                        {
                            seriesByFunction.TryGetValue(iD, out series);
                        }
                        else
                        {
                            series = new List<TimeSeriesType>();
                            seriesByFunction.Add(iD, series);
                        }
                        series.Add(item);
                    }
                }
            }
        }
        return seriesByFunction;
    }

    /// <summary>
    /// Gives both axes the same manual range, from 0 to the larger of the current maximum X and Y
    /// plus a tenth of the span from the current minimum X. Example: min X 2, max X 50 and max Y 80
    /// give max 80 and padding 7.8, so both axes run 0 to 87.8. A zero span uses a tenth of the
    /// maximum as padding.
    /// </summary>
    private void MakeAxesSquare()
    {
        this.chart.PeGrid.WorkingAxis = 0;
        double max = this.chart.PeGrid.Configure.ManualMaxX;
        double min = this.chart.PeGrid.Configure.ManualMinX;
        double padding = 0.0;
        if (((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY > max)
        {
            max = ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY;
        }
        padding = (max - min) / 10.0;
        if (padding == 0.0)
        {
            padding = max / 10.0;
        }
        max += padding;
        min = 0;
        // Guards a zero range, such as all values 0, which becomes 0 to 1.
        if (min == max)
        {
            max = min + 1.0;
        }
        this.chart.PeGrid.Configure.ManualMaxX = max;
        this.chart.PeGrid.Configure.ManualMinX = min;
        ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY = min;
        ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY = max;
        this.chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
        ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualScaleControlY = ManualScaleControl.MinMax;
    }

    /// <summary>
    /// Redraws the annotations for the current data: diagonal reference points and percentile
    /// ranges in single-group observed mode, an optional statistics table, highlighted points,
    /// group captions and trendlines. forExport changes colors, the font floor and some annotation
    /// types. The chart is reinitialised and refreshed in the finally block even when a step
    /// throws.
    /// </summary>
    internal void DrawChart(bool forExport, bool squareAxes = false)
    {
        try
        {
            GigaChart.ClearGraphAnnotations(this.chart);
            GigaChart.ClearLineAnnotations(this.chart);
            // trendlineType is read here and used later by BuildPlotData and by the trendline
            // methods.
            this.trendlineType = this.formMain.Graph.GetTrendlineType();
            if (forExport)
            {
                ((ColorItems)this.chart.PeColor).GraphForeground = Color.DarkGray;
            }
            else
            {
                ((ColorItems)this.chart.PeColor).GraphForeground = Color.Gray;
            }
            ((ColorItems)this.chart.PeColor).Text = Color.Black;
            ((BaseGraphScrollbarUIItems)this.chart.PeUserInterface.Scrollbar).ScrollingScaleControl = true;
            this.chart.PeFunction.ReinitializeResetImage();
            if (squareAxes)
            {
                this.MakeAxesSquare();
            }
            // The refresh comes before annotation positions are taken from ManualMaxX and from the
            // axis rectangle below.
            this.chart.Refresh();
            this.chart.PeGrid.WorkingAxis = 0;
            // Numbering restarts; every block below increments the index before writing, so the
            // first slot used is 0.
            this.annotationIndex = -1;
            List<float> percentiles = this.formMain.Graph.GetSelectedPercentiles(out var highlightMode, out var skipZeroPoints);
            // Single-group observed mode: two annotations at (0, 0) and (maxX, maxX), both on the
            // diagonal where X equals Y, then range annotations for each selected percentile
            // across 0 to maxX. The first annotation's type depends on forExport.
            if (this.isObserved && this.seriesGroups.Count == 1)
            {
                float start = 0f;
                float end = (float)this.chart.PeGrid.Configure.ManualMaxX;
                this.annotationIndex++;
                this.chart.PeAnnotation.Graph.Axis[this.annotationIndex] = 0;
                this.chart.PeAnnotation.Graph.X[this.annotationIndex] = 0.0;
                this.chart.PeAnnotation.Graph.Y[this.annotationIndex] = 0.0;
                if (forExport)
                {
                    this.chart.PeAnnotation.Graph.Type[this.annotationIndex] = 87;
                }
                else
                {
                    this.chart.PeAnnotation.Graph.Type[this.annotationIndex] = 38;
                }
                this.chart.PeAnnotation.Graph.Text[this.annotationIndex] = "";
                this.chart.PeAnnotation.Graph.Color[this.annotationIndex] = Color.DarkGray;
                this.chart.PeAnnotation.Graph.InFront[this.annotationIndex] = (AnnotationInFront)1;
                this.annotationIndex++;
                this.chart.PeAnnotation.Graph.Axis[this.annotationIndex] = 0;
                this.chart.PeAnnotation.Graph.X[this.annotationIndex] = (double)end;
                this.chart.PeAnnotation.Graph.Y[this.annotationIndex] = (double)end;
                this.chart.PeAnnotation.Graph.Type[this.annotationIndex] = 45;
                this.chart.PeAnnotation.Graph.Text[this.annotationIndex] = "";
                this.chart.PeAnnotation.Graph.Color[this.annotationIndex] = Color.DarkGray;
                ((AnnotationItems)this.chart.PeAnnotation).Show = true;
                this.chart.PeAnnotation.Graph.Show = true;
                this.chart.PeAnnotation.Graph.InFront[this.annotationIndex] = (AnnotationInFront)1;
                for (int i = 0; i < percentiles.Count; i++)
                {
                    // AddRangeAnnotations advances annotationIndex by reference, keeping the
                    // numbering continuous for the blocks that follow.
                    FormSensitivity.AddRangeAnnotations(this.chart, ref this.annotationIndex, forExport, percentiles[i], start, end);
                }
            }
            if (forExport)
            {
                // Exports enforce a minimum global font scale of 2; on screen the chart's default
                // fonts are applied instead.
                if (this.chart.PeFont.SizeGlobalCntl < 2f)
                {
                    this.chart.PeFont.SizeGlobalCntl = 2f;
                }
                ((ConfigureItems)this.chart.PeConfigure).BorderTypes = TABorder.SingleLine;
                ((ColorItems)this.chart.PeColor).GraphForeground = Color.DarkGray;
            }
            else
            {
                GigaChart.ApplyFontDefaults(this.chart);
                ((ConfigureItems)this.chart.PeConfigure).BorderTypes = TABorder.SingleLine;
                ((ColorItems)this.chart.PeColor).GraphForeground = Color.Gray;
            }
            for (int i = 0; i < this.seriesGroups.Count; i++)
            {
                for (int j = 0; j < this.seriesGroups[i].Pairs.Count; j++)
                {
                    // IsFlagged is cleared on every pair; BuildPlotData flags pairs again when the
                    // trendline is the through-origin line.
                    this.seriesGroups[i].Pairs[j].IsFlagged = false;
                }
            }
            int axis = 0;
            // Derived statistics are built only when derive is enabled, there is exactly one group
            // and the mode is observed.
            if (this.formMain.Graph.GetIsDeriveEnabled() && this.seriesGroups.Count == 1 && this.isObserved)
            {
                ChartLabels[] labels = this.BuildPlotData();
                if (labels != null && labels.Length != 0)
                {
                    if (this.exportText == null)
                    {
                        this.exportText = new StringBuilder();
                    }
                    // exportText receives a title line, a tab-separated row of labels, then one
                    // row per display label, where the first row's values go through
                    // ErrFunction.GetErrorLabel. The text is appended; only BuildSeries empties
                    // it.
                    this.exportText.Append(Localizer2.GetLocalizedString("5315") + ((BaseGraphTextItems)this.chart.PeString).SubTitle + "\r\n");
                    string line = null;
                    line = string.Empty;
                    for (int i = 0; i < labels.Length; i++)
                    {
                        line = line + "\t" + labels[i].label;
                    }
                    this.exportText.Append(line);
                    for (int i = 0; i < labels[0].displayLabels.Length; i++)
                    {
                        line = "\r\n" + labels[0].displayLabels[i];
                        for (int j = 0; j < labels.Length; j++)
                        {
                            if (i == 0)
                            {
                                line = line + "\t" + ErrFunction.GetErrorLabel(labels[j].values[i]);
                            }
                            else
                            {
                                line = line + "\t" + labels[j].values[i];
                            }
                        }
                        this.exportText.Append(line);
                    }
                    // reportColumns[0] holds row headers from FormSensitivity.BuildReportHeaders
                    // and column i + 1 holds label i's values; a value whose text is "-999999"
                    // shows as N/A and the first value is converted by ErrFunction.GetErrorLabel.
                    // GraphLabelPlacer.Place draws the table on axis 0 and advances
                    // annotationIndex.
                    List<string>[] reportColumns = new List<string>[labels.Length + 1];
                    reportColumns[0] = FormSensitivity.BuildReportHeaders();
                    for (int i = 0; i < labels.Length; i++)
                    {
                        reportColumns[i + 1] = new List<string>();
                        reportColumns[i + 1].Add(labels[i].label);
                        for (int j = 0; j < labels[i].values.Length; j++)
                        {
                            line = labels[i].values[j].ToString();
                            if (line == "-999999")
                            {
                                line = "N/A";
                            }
                            else if (j == 0)
                            {
                                line = ErrFunction.GetErrorLabel(labels[i].values[j]);
                            }
                            reportColumns[i + 1].Add(line);
                        }
                    }
                    double lastX = 0.0;
                    double lastWidth = 0.0;
                    GraphLabelPlacer.Place(this.chart, reportColumns, forExport, false, ref this.annotationIndex, axis, ref lastX, ref lastWidth, this.formMain.Graph.ScaleFactor);
                }
            }
            List<PointF[]> highlights = new List<PointF[]>();
            List<int> highlightAxes = new List<int>();
            this.CollectHighlightPoints(highlightMode, highlights, highlightAxes);
            if (highlights.Count > 0)
            {
                // Marker size is 15 for large points, else 10, scaled by the global font control;
                // exports above 200 DPI scale by DPI / 96 instead, so size 10 at 300 DPI gives
                // 3000 / 96 = 31.
                int markerSize;
                if (this.chart.PePlot.PointSize == PointSize.Large)
                {
                    markerSize = 15;
                }
                else
                {
                    markerSize = 10;
                }
                int markerOffset = (int)((float)markerSize * this.chart.PeFont.SizeGlobalCntl);
                if (forExport && ((FunctionItems)this.chart.PeFunction).Image.ExportImageDpi > 200)
                {
                    markerOffset = markerSize * ((FunctionItems)this.chart.PeFunction).Image.ExportImageDpi / 96;
                }
                for (int i = 0; i < highlights.Count; i++)
                {
                    // Each highlight array is drawn on the axis of the group it came from.
                    this.chart.PeGrid.WorkingAxis = axis = highlightAxes[i];
                    Rectangle rectAxis = this.chart.PeFunction.GetRectAxis();
                    int pixelX = rectAxis.X + rectAxis.Width / 2;
                    int pixelY = rectAxis.Y + rectAxis.Height / 2;
                    double graphY = 0.0;
                    double graphX = 0.0;
                    int axisIndex = axis;
                    // The axis-centre pixel and a point offset by markerOffset are converted to graph
                    // units. The difference becomes the marker offset in data space.
                    this.chart.PeFunction.ConvPixelToGraph(ref axisIndex, ref pixelX, ref pixelY, ref graphX, ref graphY, false, false, false);
                    double centerX = graphX;
                    double centerY = graphY;
                    // Screen Y grows downward, so subtracting markerOffset puts the second pixel
                    // up and to the right of the centre.
                    pixelX += markerOffset;
                    pixelY -= markerOffset;
                    this.chart.PeFunction.ConvPixelToGraph(ref axisIndex, ref pixelX, ref pixelY, ref graphX, ref graphY, false, false, false);
                    graphX -= centerX;
                    graphY -= centerY;
                    Color color = this.formMain.Graph.GetSeriesColor();
                    for (int j = 0; j < highlights[i].Length; j++)
                    {
                        // With skipZeroPoints, points with a zero X or Y get no highlight. Each
                        // remaining point gets three annotations at offsets on opposite sides of
                        // the point: two in black and one in the series color.
                        if (!skipZeroPoints || (highlights[i][j].X != 0f && highlights[i][j].Y != 0f))
                        {
                            this.annotationIndex++;
                            this.chart.PeAnnotation.Graph.Axis[this.annotationIndex] = axis;
                            this.chart.PeAnnotation.Graph.X[this.annotationIndex] = (double)(highlights[i][j].X - graphX);
                            this.chart.PeAnnotation.Graph.Y[this.annotationIndex] = (double)(highlights[i][j].Y + graphY);
                            this.chart.PeAnnotation.Graph.Type[this.annotationIndex] = 46;
                            this.chart.PeAnnotation.Graph.Color[this.annotationIndex] = Color.Black;
                            this.chart.PeAnnotation.Graph.Text[this.annotationIndex] = string.Empty;
                            this.chart.PeAnnotation.Graph.InFront[this.annotationIndex] = (AnnotationInFront)2;
                            this.annotationIndex++;
                            this.chart.PeAnnotation.Graph.Axis[this.annotationIndex] = axis;
                            this.chart.PeAnnotation.Graph.X[this.annotationIndex] = (double)(highlights[i][j].X + graphX);
                            this.chart.PeAnnotation.Graph.Y[this.annotationIndex] = (double)(highlights[i][j].Y - graphY);
                            this.chart.PeAnnotation.Graph.Type[this.annotationIndex] = 47;
                            this.chart.PeAnnotation.Graph.Color[this.annotationIndex] = Color.Black;
                            this.chart.PeAnnotation.Graph.Text[this.annotationIndex] = string.Empty;
                            this.chart.PeAnnotation.Graph.InFront[this.annotationIndex] = (AnnotationInFront)2;
                            this.annotationIndex++;
                            this.chart.PeAnnotation.Graph.Axis[this.annotationIndex] = axis;
                            this.chart.PeAnnotation.Graph.X[this.annotationIndex] = (double)(highlights[i][j].X + graphX);
                            this.chart.PeAnnotation.Graph.Y[this.annotationIndex] = (double)(highlights[i][j].Y - graphY);
                            this.chart.PeAnnotation.Graph.Type[this.annotationIndex] = 69;
                            this.chart.PeAnnotation.Graph.Color[this.annotationIndex] = color;
                            this.chart.PeAnnotation.Graph.Text[this.annotationIndex] = string.Empty;
                            this.chart.PeAnnotation.Graph.InFront[this.annotationIndex] = (AnnotationInFront)2;
                        }
                    }
                }
            }
            // Captions become line annotations on their group's axis, at the middle of that axis's
            // manual Y range. captionIndex counts only captioned groups, while YAxisAxis records
            // the group index: captions on groups 0 and 2 use slots 0 and 1 with axes 0 and 2.
            int captionIndex = -1;
            for (int i = 0; i < this.seriesGroups.Count; i++)
            {
                if (!string.IsNullOrEmpty(this.seriesGroups[i].Caption))
                {
                    captionIndex++;
                    this.chart.PeGrid.WorkingAxis = i;
                    this.chart.PeAnnotation.Line.YAxis[captionIndex] = (((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY + ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY) / 2.0;
                    this.chart.PeAnnotation.Line.YAxisType[captionIndex] = (LineAnnotationType)(-1);
                    this.chart.PeAnnotation.Line.YAxisColor[captionIndex] = Color.Black;
                    this.chart.PeAnnotation.Line.YAxisText[captionIndex] = "|c" + this.seriesGroups[i].Caption;
                    this.chart.PeAnnotation.Line.YAxisAxis[captionIndex] = i;
                }
            }
            this.chart.PeAnnotation.Line.TextSize = 110;
            // This runs after the other annotations because DrawTrendlines numbers its annotations
            // on from annotationIndex.
            this.ApplyTrendlineMethod();
            if (!forExport)
            {
                ((BaseGraphFontItems)this.chart.PeFont).GraphAnnotationTextSize = 90;
            }
            this.chart.PeAnnotation.Graph.Show = true;
            this.chart.PeAnnotation.Line.YAxisShow = true;
            ((AnnotationItems)this.chart.PeAnnotation).Show = true;
            ((AnnotationItems)this.chart.PeAnnotation).InFront = false;
        }
        finally
        {
            this.chart.PeFunction.ReinitializeResetImage();
            this.chart.Refresh();
        }
    }

    /// <summary>
    /// Fills highlights with point arrays and axes with matching axis indexes. Mode 0 adds nothing;
    /// mode 1 adds, per group, the points of selected events; mode 2 adds every point of the pair
    /// whose Y series is the file tree node selected at level 3. Both modes apply only to event
    /// aggregates, and Y goes through ApplyDelta so points land where they are plotted.
    /// </summary>
    private void CollectHighlightPoints(int mode, List<PointF[]> highlights, List<int> axes)
    {
        if (mode == 0)
        {
            return;
        }
        if (mode == 1)
        {
            if (!this.IsEventAggregate())
            {
                return;
            }
            Dictionary<int, int> selectedEvents = this.formMain.Graph.GetSelectedEventIndices();
            for (int i = 0; i < this.seriesGroups.Count; i++)
            {
                List<PointF> eventPoints = new List<PointF>();
                for (int j = 0; j < this.seriesGroups[i].Pairs.Count; j++)
                {
                    SeriesPair pair = this.seriesGroups[i].Pairs[j];
                    // Only Y sides holding one id per value are searched; the id of point k is
                    // looked up among the selected event indices.
                    if (pair.GetSecond().Ids != null && pair.GetSecond().Ids.Length == pair.GetSecond().Values.Length)
                    {
                        for (int k = 0; k < pair.GetSecond().Values.Length; k++)
                        {
                            if (selectedEvents.ContainsKey(pair.GetSecond().Ids[k]))
                            {
                                PointF item = new PointF(pair.GetFirst().Values[k], this.ApplyDelta(pair, pair.GetFirst().Values[k], pair.GetSecond().Values[k]));
                                eventPoints.Add(item);
                            }
                        }
                    }
                }
                if (eventPoints.Count > 0)
                {
                    highlights.Add(eventPoints.ToArray());
                    axes.Add(i);
                }
            }
        }
        else
        {
            if (2 != mode)
            {
                return;
            }
            if (this.formMain.Graph.fileTree.SelectedNode == null)
            {
                return;
            }
            if (3 != this.formMain.Graph.fileTree.SelectedNode.Level)
            {
                return;
            }
            if (!this.IsEventAggregate())
            {
                return;
            }
            // The node's Tag is cast to a TimeSeriesType; the first pair whose Y side holds that
            // same object is used and the search stops there.
            TimeSeriesType selected = (TimeSeriesType)this.formMain.Graph.fileTree.SelectedNode.Tag;
            for (int num = 0; num < this.seriesGroups.Count; num++)
            {
                for (int k = 0; k < this.seriesGroups[num].Pairs.Count; k++)
                {
                    SeriesPair pair = this.seriesGroups[num].Pairs[k];
                    if (ReferenceEquals(pair.GetSecond().GetTimeSeries(), selected))
                    {
                        List<PointF> pairPoints = new List<PointF>();
                        for (int i = 0; i < pair.GetSecond().Values.Length; i++)
                        {
                            PointF item2 = new PointF(pair.GetFirst().Values[i], this.ApplyDelta(pair, pair.GetFirst().Values[i], pair.GetSecond().Values[i]));
                            pairPoints.Add(item2);
                        }
                        highlights.Add(pairPoints.ToArray());
                        axes.Add(num);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Produces the ChartLabels behind the statistics table. Observed event aggregates with an
    /// event selected on the graph get one entry built from value 0 of every pair; otherwise each
    /// pair gets its own entry from BuildChartLabels. Exceptions are shown in an error dialog, and
    /// the result is returned only as far as it was built.
    /// </summary>
    internal ChartLabels[] BuildPlotData()
    {
        ChartLabels[] result = null;
        try
        {
            AppHelpers.ShowWaitCursor();
            if (this.isObserved && this.IsEventAggregate() && this.formMain.Graph.HasEventSelection())
            {
                result = new ChartLabels[1];
                // One desired/computed entry per chart pair, taking value 0 of the X side as
                // Desired and value 0 of the Y side as Computed.
                SeriesValuePair[] pairValues = new SeriesValuePair[this.TotalPairCount()];
                int index = 0;
                for (int i = 0; i < this.seriesGroups.Count; i++)
                {
                    for (int j = 0; j < this.seriesGroups[i].Pairs.Count; j++)
                    {
                        SeriesPair pair = this.seriesGroups[i].Pairs[j];
                        pairValues[index].Desired = pair.GetFirst().Values[0];
                        pairValues[index].Computed = pair.GetSecond().Values[0];
                        index++;
                    }
                }
                result[0] = new ChartLabels
                {
                    label = Localizer2.GetLocalizedString("4724") + " " + this.formMain.Graph.SelectedEventName()
                };
                result[0].LoadValues(pairValues);
            }
            else
            {
                result = new ChartLabels[this.TotalPairCount()];
                int labelIndex = 0;
                for (int i = 0; i < this.seriesGroups.Count; i++)
                {
                    for (int j = 0; j < this.seriesGroups[i].Pairs.Count; j++)
                    {
                        SeriesPair pair = this.seriesGroups[i].Pairs[j];
                        result[labelIndex] = this.BuildChartLabels(pair);
                        // For the through-origin trendline the pair keeps values[3] of its
                        // statistics in Upper and is flagged.
                        if (this.trendlineType == TrendlineType.BestFitLine0)
                        {
                            pair.Upper = result[labelIndex].values[3];
                            pair.IsFlagged = true;
                        }
                        labelIndex++;
                    }
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
        return result;
    }

    /// <summary>
    /// Event aggregates with a non-null selection use only the selected rows; otherwise every value
    /// is used. The entry is named after the Y series ID.
    /// </summary>
    private ChartLabels BuildChartLabels(SeriesPair pair)
    {
        SeriesValuePair[] values;
        if (this.selectedRows != null && this.IsEventAggregate())
        {
            values = pair.ToValueArrayFiltered(this.selectedRows);
        }
        else
        {
            values = pair.ToValueArray();
        }
        ChartLabels result = new ChartLabels
        {
            label = pair.GetSecond().GetTimeSeries().ID
        };
        result.LoadValues(values);
        return result;
    }

    /// <summary>
    /// Sets the plotting method on each group's axis from trendlineType, then draws the trendline
    /// annotations. BestFitLine uses method 3; None and BestFitLine0 use method 1, the origin line
    /// being drawn as annotations; BestFitCurve2, 3 and 4 use method 4 with BestFitDegree 0, 1 and
    /// 2. Any other value falls to method 1 after the switch.
    /// </summary>
    private void ApplyTrendlineMethod()
    {
        for (int i = 0; i < this.seriesGroups.Count; i++)
        {
            this.chart.PeGrid.WorkingAxis = i;
            switch (this.trendlineType)
            {
                case TrendlineType.BestFitLine:
                    this.chart.PePlot.Method = (SGraphPlottingMethod)3;
                    continue;
                case TrendlineType.None:
                case TrendlineType.BestFitLine0:
                    this.chart.PePlot.Method = (SGraphPlottingMethod)1;
                    continue;
                case TrendlineType.BestFitCurve2:
                    ((BaseGraphOptionsPlotItems)this.chart.PePlot.Option).BestFitDegree = (BestFitDegree)0;
                    this.chart.PePlot.Method = (SGraphPlottingMethod)4;
                    continue;
                case TrendlineType.BestFitCurve3:
                    ((BaseGraphOptionsPlotItems)this.chart.PePlot.Option).BestFitDegree = (BestFitDegree)1;
                    this.chart.PePlot.Method = (SGraphPlottingMethod)4;
                    continue;
                case TrendlineType.BestFitCurve4:
                    ((BaseGraphOptionsPlotItems)this.chart.PePlot.Option).BestFitDegree = (BestFitDegree)2;
                    this.chart.PePlot.Method = (SGraphPlottingMethod)4;
                    continue;
            }
            this.chart.PePlot.Method = (SGraphPlottingMethod)1;
            
        }
        this.DrawTrendlines(this.trendlineType);
    }

    /// <summary>
    /// Writes trendline annotations after annotationIndex and rebuilds trendlineText. BestFitLine0
    /// draws y = slope·x per pair from ComputeOriginSlopes; other types read polynomial
    /// coefficients the chart computed per subset. EventTotal groups with a caption are skipped,
    /// and labels are pulled back along X until they sit inside the Y range.
    /// </summary>
    private void DrawTrendlines(TrendlineType trendline)
    {
        int index = this.annotationIndex;
        int subsets = this.chart.PeData.Subsets;
        if (this.trendlineText == null)
        {
            this.trendlineText = new StringBuilder();
        }
        else
        {
            this.trendlineText.Length = 0;
        }
        // None ends here, leaving trendlineText empty.
        if (TrendlineType.None == trendline)
        {
            return;
        }
        // The chart is refreshed before the X range and the fit coefficients are read.
        this.chart.Refresh();
        double maxX = this.chart.PeGrid.Configure.ManualMaxX;
        double minX = this.chart.PeGrid.Configure.ManualMinX;
        // labelStep is a twentieth of the X range, so X from 0 to 100 steps by 5 while searching
        // for a label position.
        double labelStep = (maxX - minX) / 20.0;
        this.chart.PeAnnotation.Graph.BackColor = ((ColorItems)this.chart.PeColor).Desk;
        // With a single pair the equation text is prefixed by the Y axis label alone; otherwise
        // the subset label comes first as well.
        bool singlePair = this.seriesGroups.Count == 1 && this.seriesGroups[0].Pairs.Count == 1;
        if (trendline == TrendlineType.BestFitLine0)
        {
            // Origin slopes are computed once per LoadValues and kept in each pair's Lower.
            if (!this.slopesComputed)
            {
                this.ComputeOriginSlopes();
            }
            int i;
            int subsetStart = 0;
            for (i = 0; i < this.seriesGroups.Count; i++)
            {
                // EventTotal groups with a caption get no trendline; subsetStart still advances
                // past their pairs so subset colors and labels stay aligned with
                // ApplyDataToChart's layout.
                if ((PCSWMM.Enums.ScatterType.EventTotal != this.ScatterType() || string.IsNullOrEmpty(this.seriesGroups[i].Caption)))
                {
                    this.chart.PeGrid.WorkingAxis = i;
                    for (int j = 0; j < this.seriesGroups[i].Pairs.Count; j++)
                    {
                        SeriesPair pair = this.seriesGroups[i].Pairs[j];
                        double slope = pair.Lower;
                        double endX = maxX;
                        LocationStyle style = this.formMain.Graph.FindGraphItem(pair.GetSecond().GetTimeSeries().ID);
                        // The slope is printed with six decimals and trailing zeros are trimmed:
                        // 1.250000 becomes 1.25, 0.500000 becomes 0.5 and 2.000000 becomes 2. The
                        // scan stops at index 1, so an all-zero fraction is cut at the decimal
                        // point.
                        string text = slope.ToString("F6");
                        int lastDigit = -1;
                        for (int k = text.Length - 1; k > 0; k--)
                        {
                            if (text[k] != '0')
                            {
                                lastDigit = k;
                                break;
                            }
                        }
                        if (lastDigit > 0 && lastDigit < text.Length - 1)
                        {
                            int pointIndex = text.IndexOf('.');
                            if (pointIndex <= lastDigit)
                            {
                                if (pointIndex < lastDigit)
                                {
                                    lastDigit++;
                                }
                                text = text.Substring(0, lastDigit);
                            }
                        }
                        // The label carries the equation, R² and the through-origin coefficient,
                        // e.g. "y = 1.25x (R² = 0.95; 0.97)".
                        string label = string.Format("y = {0}x", text);
                        // Fitted values are the slope times each X, compared with the pair's Y
                        // values.
                        float[] fitted = new float[pair.GetFirst().Values.Length];
                        for (int k = 0; k < fitted.Length; k++)
                        {
                            float x = pair.GetFirst().Values[k];
                            fitted[k] = (float)(slope * (double)x);
                        }
                        string fitText = this.FormatRSquared(pair.GetSecond().Values, fitted);
                        fitText += this.FormatOriginFit(pair.GetSecond().Values, fitted);
                        label += string.Format(" ({0})", fitText);
                        // The line's annotations run from the origin to (maxX, slope × maxX) on
                        // group i's axis.
                        double endY = slope * endX;
                        index++;
                        this.chart.PeAnnotation.Graph.Axis[index] = i;
                        this.chart.PeAnnotation.Graph.X[index] = 0.0;
                        this.chart.PeAnnotation.Graph.Y[index] = 0.0;
                        // The start annotation's type follows the location's line style; line
                        // types not listed take the default branch.
                        switch (style.LineType)
                        {
                            case (LineType)1:
                                this.chart.PeAnnotation.Graph.Type[index] = 39;
                                break;
                            case (LineType)2:
                                this.chart.PeAnnotation.Graph.Type[index] = 40;
                                break;
                            case (LineType)3:
                                this.chart.PeAnnotation.Graph.Type[index] = 41;
                                break;
                            case (LineType)4:
                                this.chart.PeAnnotation.Graph.Type[index] = 42;
                                break;
                            case (LineType)5:
                                this.chart.PeAnnotation.Graph.Type[index] = 43;
                                break;
                            case (LineType)6:
                                this.chart.PeAnnotation.Graph.Type[index] = 44;
                                break;
                            case (LineType)9:
                                this.chart.PeAnnotation.Graph.Type[index] = 87;
                                break;
                            case (LineType)10:
                                this.chart.PeAnnotation.Graph.Type[index] = 88;
                                break;
                            case (LineType)11:
                                this.chart.PeAnnotation.Graph.Type[index] = 89;
                                break;
                            case (LineType)12:
                                this.chart.PeAnnotation.Graph.Type[index] = 90;
                                break;
                            default:
                                this.chart.PeAnnotation.Graph.Type[index] = 38;
                                break;
                            case (LineType)16:
                                this.chart.PeAnnotation.Graph.Type[index] = 105;
                                break;
                            case (LineType)17:
                                this.chart.PeAnnotation.Graph.Type[index] = 106;
                                break;
                            case (LineType)18:
                                this.chart.PeAnnotation.Graph.Type[index] = 107;
                                break;
                            case (LineType)19:
                                this.chart.PeAnnotation.Graph.Type[index] = 108;
                                break;
                            case (LineType)20:
                                this.chart.PeAnnotation.Graph.Type[index] = 109;
                                break;
                            case (LineType)21:
                                this.chart.PeAnnotation.Graph.Type[index] = 110;
                                break;
                            case (LineType)22:
                                this.chart.PeAnnotation.Graph.Type[index] = 111;
                                break;
                            case (LineType)23:
                                this.chart.PeAnnotation.Graph.Type[index] = 112;
                                break;
                            case (LineType)24:
                                this.chart.PeAnnotation.Graph.Type[index] = 113;
                                break;
                            case (LineType)25:
                                this.chart.PeAnnotation.Graph.Type[index] = 114;
                                break;
                            case (LineType)26:
                                this.chart.PeAnnotation.Graph.Type[index] = 115;
                                break;
                            case (LineType)27:
                                this.chart.PeAnnotation.Graph.Type[index] = 116;
                                break;
                            case (LineType)28:
                                this.chart.PeAnnotation.Graph.Type[index] = 117;
                                break;
                            case (LineType)29:
                                this.chart.PeAnnotation.Graph.Type[index] = 118;
                                break;
                            case (LineType)30:
                                this.chart.PeAnnotation.Graph.Type[index] = 119;
                                break;
                            case (LineType)31:
                                this.chart.PeAnnotation.Graph.Type[index] = 120;
                                break;
                            case (LineType)32:
                                this.chart.PeAnnotation.Graph.Type[index] = 121;
                                break;
                            case (LineType)33:
                                this.chart.PeAnnotation.Graph.Type[index] = 122;
                                break;
                            case (LineType)34:
                                this.chart.PeAnnotation.Graph.Type[index] = 123;
                                break;
                            case (LineType)35:
                                this.chart.PeAnnotation.Graph.Type[index] = 124;
                                break;
                        }
                        this.chart.PeAnnotation.Graph.Color[index] = style.Color;
                        this.chart.PeAnnotation.Graph.InFront[index] = (AnnotationInFront)2;
                        index++;
                        this.chart.PeAnnotation.Graph.Axis[index] = i;
                        this.chart.PeAnnotation.Graph.X[index] = endX;
                        this.chart.PeAnnotation.Graph.Y[index] = endY;
                        this.chart.PeAnnotation.Graph.Type[index] = 45;
                        this.chart.PeAnnotation.Graph.Color[index] = style.Color;
                        this.chart.PeAnnotation.Graph.InFront[index] = (AnnotationInFront)2;
                        // If the line ends outside the Y range, the label point steps back by
                        // labelStep until it is inside or X drops below minX. Example: slope 2,
                        // maxX 100, max Y 150 and step 5 give Y 200, 190 and so on until X 75
                        // gives 150, where the label is placed.
                        if (labelStep > 0.0)
                        {
                            if (endY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                            {
                                while (endY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                                {
                                    endX -= labelStep;
                                    if (endX < minX)
                                    {
                                        break;
                                    }
                                    endY = slope * endX;
                                }
                            }
                            else if (endY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                            {
                                while (endY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                                {
                                    endX -= labelStep;
                                    if (endX < minX)
                                    {
                                        break;
                                    }
                                    endY = slope * endX;
                                }
                            }
                        }
                        if (label.Contains(" + -"))
                        {
                            label = label.Replace(" + -", " - ");
                        }
                        if (singlePair)
                        {
                            this.trendlineText.AppendLine(((BaseGraphTextItems)this.chart.PeString).YAxisLabel + AppConstants.ColonSeparator() + label);
                        }
                        else
                        {
                            this.trendlineText.AppendLine(((TextItems)this.chart.PeString).SubsetLabels[subsetStart + j] + AppConstants.WordSpacing() + ((BaseGraphTextItems)this.chart.PeString).YAxisLabel + AppConstants.ColonSeparator() + label);
                        }
                        index++;
                        this.chart.PeAnnotation.Graph.Axis[index] = i;
                        this.chart.PeAnnotation.Graph.X[index] = endX;
                        this.chart.PeAnnotation.Graph.Y[index] = endY;
                        this.chart.PeAnnotation.Graph.Type[index] = 37;
                        // The label takes the color of subset subsetStart + j, the subset
                        // ApplyDataToChart drew for this pair.
                        this.chart.PeAnnotation.Graph.Color[index] = ((ColorItems)this.chart.PeColor).SubsetColors[subsetStart + j];
                        this.chart.PeAnnotation.Graph.Text[index] = label;
                        this.chart.PeAnnotation.Graph.InFront[index] = (AnnotationInFront)2;
                    }
                }
                subsetStart += this.seriesGroups[i].Pairs.Count;
            }
            return;
        }
        // Polynomial types: pairs are collected in subset order, skipping captioned EventTotal
        // groups. Their count must equal the chart's subset count, because coefficients are read
        // by subset index i; when they differ, no trendline is drawn.
        List<SeriesPair> pairs = new List<SeriesPair>();
        for (int groupIndex = 0; groupIndex < this.seriesGroups.Count; groupIndex++)
        {
            if (PCSWMM.Enums.ScatterType.EventTotal != this.ScatterType() || string.IsNullOrEmpty(this.seriesGroups[groupIndex].Caption))
            {
                int j = 0;
                while (j < this.seriesGroups[groupIndex].Pairs.Count)
                {
                    SeriesPair pair = this.seriesGroups[groupIndex].Pairs[j];
                    pairs.Add(pair);
                    j++;
                }
            }
        }
        if (pairs.Count != subsets)
        {
            return;
        }
        // axis is the axis holding subset i. labelledOnAxis counts subsets already labelled on that axis
        // and moves to the next axis once it reaches that axis's MultiAxesSubsets count.
        int axis = 0;
        int labelledOnAxis = 0;
        for (int i = 0; i < subsets; i++)
        {
            int digits0;
            // Coefficients for powers 0 to 2 are read for every subset; higher powers are read
            // only in the branches that use them.
            double constant = this.GetBestFitCoefficient(i, 0, out digits0);
            int linearDigits;
            double linear = this.GetBestFitCoefficient(i, 1, out linearDigits);
            int quadraticDigits;
            double quadratic = this.GetBestFitCoefficient(i, 2, out quadraticDigits);
            this.chart.PeGrid.WorkingAxis = axis;
            SeriesPair pair = pairs[i];
            double curveEndX = maxX;
            double curveEndY = 0.0;
            string text;
            switch (trendline)
            {
                case TrendlineType.BestFitLine:
                    {
                        float[] array = new float[pair.GetFirst().Values.Length];
                        for (int k = 0; k < array.Length; k++)
                        {
                            float num10 = pair.GetFirst().Values[k];
                            array[k] = (float)(linear * (double)num10 + constant);
                        }
                        // Example: constant 1 and slope 2.5 print as "y = 2.5000x + 1.0000", each
                        // term with the digits chosen by GetBestFitCoefficient.
                        text = string.Format("y = {1:F" + linearDigits.ToString() + "}x + {0:F" + digits0.ToString() + "}", constant, linear) + string.Format(" ({0})", this.FormatRSquared(pair.GetSecond().Values, array));
                        // The label end point uses the same stepping back as the origin line.
                        curveEndY = linear * curveEndX + constant;
                        if (labelStep > 0.0)
                        {
                            if (curveEndY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                            {
                                while (curveEndY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                                {
                                    curveEndX -= labelStep;
                                    if (curveEndX < minX)
                                    {
                                        break;
                                    }
                                    curveEndY = linear * curveEndX + constant;
                                }
                            }
                            else if (curveEndY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                            {
                                while (curveEndY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                                {
                                    curveEndX -= labelStep;
                                    if (curveEndX < minX)
                                    {
                                        break;
                                    }
                                    curveEndY = linear * curveEndX + constant;
                                }
                            }
                        }
                        break;
                    }
                case TrendlineType.None:
                default:
                    text = null;
                    break;
                case TrendlineType.BestFitCurve2:
                    {
                        float[] array = new float[pair.GetFirst().Values.Length];
                        for (int k = 0; k < array.Length; k++)
                        {
                            float num10 = pair.GetFirst().Values[k];
                            array[k] = (float)(quadratic * (double)num10 * (double)num10 + linear * (double)num10 + constant);
                        }
                        string text3 = this.FormatRSquared(pair.GetSecond().Values, array);
                        text = string.Format("y = {2:F" + quadraticDigits.ToString() + "}x² + {1:F" + linearDigits.ToString() + "}x + {0:F" + digits0.ToString() + "}", constant, linear, quadratic) + string.Format(" ({0})", text3);
                        curveEndY = quadratic * curveEndX * curveEndX + linear * curveEndX + constant;
                        if (labelStep > 0.0)
                        {
                            if (curveEndY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                            {
                                while (curveEndY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                                {
                                    curveEndX -= labelStep;
                                    if (curveEndX < minX)
                                    {
                                        break;
                                    }
                                    curveEndY = quadratic * curveEndX * curveEndX + linear * curveEndX + constant;
                                }
                            }
                            else if (curveEndY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                            {
                                while (curveEndY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                                {
                                    curveEndX -= labelStep;
                                    if (curveEndX < minX)
                                    {
                                        break;
                                    }
                                    curveEndY = quadratic * curveEndX * curveEndX + linear * curveEndX + constant;
                                }
                            }
                        }
                        break;
                    }
                case TrendlineType.BestFitCurve3:
                    {
                        int cubicDigits;
                        // The cubic term is read only here and for the quartic fit.
                        double cubic = this.GetBestFitCoefficient(i, 3, out cubicDigits);
                        float[] array = new float[pair.GetFirst().Values.Length];
                        for (int k = 0; k < array.Length; k++)
                        {
                            float num10 = pair.GetFirst().Values[k];
                            array[k] = (float)(cubic * (double)num10 * (double)num10 * (double)num10 + quadratic * (double)num10 * (double)num10 + linear * (double)num10 + constant);
                        }
                        string text3 = this.FormatRSquared(pair.GetSecond().Values, array);
                        text = string.Format("y = {3:F" + cubicDigits.ToString() + "}x³ + {2:F" + quadraticDigits.ToString() + "}x² + {1:F" + linearDigits.ToString() + "}x + {0:F" + digits0.ToString() + "}", constant, linear, quadratic, cubic) + string.Format(" ({0})", text3);
                        curveEndY = cubic * curveEndX * curveEndX * curveEndX + quadratic * curveEndX * curveEndX + linear * curveEndX + constant;
                        if (labelStep > 0.0)
                        {
                            if (curveEndY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                            {
                                while (curveEndY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                                {
                                    curveEndX -= labelStep;
                                    if (curveEndX < minX)
                                    {
                                        break;
                                    }
                                    curveEndY = cubic * curveEndX * curveEndX * curveEndX + quadratic * curveEndX * curveEndX + linear * curveEndX + constant;
                                }
                            }
                            else if (curveEndY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                            {
                                while (curveEndY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                                {
                                    curveEndX -= labelStep;
                                    if (curveEndX < minX)
                                    {
                                        break;
                                    }
                                    curveEndY = cubic * curveEndX * curveEndX * curveEndX + quadratic * curveEndX * curveEndX + linear * curveEndX + constant;
                                }
                            }
                        }
                        break;
                    }
                case TrendlineType.BestFitCurve4:
                    {
                        int cubicTermDigits;
                        double cubicTerm = this.GetBestFitCoefficient(i, 3, out cubicTermDigits);
                        int quarticDigits;
                        double quartic = this.GetBestFitCoefficient(i, 4, out quarticDigits);
                        float[] array = new float[pair.GetFirst().Values.Length];
                        for (int k = 0; k < array.Length; k++)
                        {
                            float num10 = pair.GetFirst().Values[k];
                            array[k] = (float)(quartic * (double)num10 * (double)num10 * (double)num10 * (double)num10 + cubicTerm * (double)num10 * (double)num10 * (double)num10 + quadratic * (double)num10 * (double)num10 + linear * (double)num10 + constant);
                        }
                        string text3 = this.FormatRSquared(pair.GetSecond().Values, array);
                        text = string.Format("y = {4:F" + quarticDigits.ToString() + "}x^4 + {3:F" + cubicTermDigits.ToString() + "}x³ + {2:F" + quadraticDigits.ToString() + "}x² + {1:F" + linearDigits.ToString() + "}x + {0:F" + digits0.ToString() + "}", new object[]
						{
							constant,
							linear,
							quadratic,
							cubicTerm,
							quartic
						}) + string.Format(" ({0})", text3);
                        curveEndY = quartic * curveEndX * curveEndX * curveEndX * curveEndX + cubicTerm * curveEndX * curveEndX * curveEndX + quadratic * curveEndX * curveEndX + linear * curveEndX + constant;
                        if (labelStep > 0.0)
                        {
                            if (curveEndY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                            {
                                while (curveEndY > ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMaxY)
                                {
                                    curveEndX -= labelStep;
                                    if (curveEndX < minX)
                                    {
                                        break;
                                    }
                                    curveEndY = quartic * curveEndX * curveEndX * curveEndX * curveEndX + cubicTerm * curveEndX * curveEndX * curveEndX + quadratic * curveEndX * curveEndX + linear * curveEndX + constant;
                                }
                            }
                            else if (curveEndY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                            {
                                while (curveEndY < ((ConfigureGridItems)this.chart.PeGrid.Configure).ManualMinY)
                                {
                                    curveEndX -= labelStep;
                                    if (curveEndX < minX)
                                    {
                                        break;
                                    }
                                    curveEndY = quartic * curveEndX * curveEndX * curveEndX * curveEndX + cubicTerm * curveEndX * curveEndX * curveEndX + quadratic * curveEndX * curveEndX + linear * curveEndX + constant;
                                }
                            }
                        }
                        break;
                    }
            }
            if (!string.IsNullOrEmpty(text))
            {
                // Negative coefficients print as " + -"; the replacement turns "y = 2x + -3" into
                // "y = 2x - 3".
                if (text.Contains(" + -"))
                {
                    text = text.Replace(" + -", " - ");
                }
                if (singlePair)
                {
                    this.trendlineText.AppendLine(((BaseGraphTextItems)this.chart.PeString).YAxisLabel + AppConstants.ColonSeparator() + text);
                }
                else
                {
                    this.trendlineText.AppendLine(((TextItems)this.chart.PeString).SubsetLabels[i] + AppConstants.WordSpacing() + ((BaseGraphTextItems)this.chart.PeString).YAxisLabel + AppConstants.ColonSeparator() + text);
                }
                // Each label goes on the axis that holds subset i, in that subset's color.
                index++;
                this.chart.PeAnnotation.Graph.Axis[index] = axis;
                this.chart.PeAnnotation.Graph.X[index] = curveEndX;
                this.chart.PeAnnotation.Graph.Y[index] = curveEndY;
                this.chart.PeAnnotation.Graph.Type[index] = 37;
                this.chart.PeAnnotation.Graph.Color[index] = ((ColorItems)this.chart.PeColor).SubsetColors[i];
                this.chart.PeAnnotation.Graph.Text[index] = text;
                this.chart.PeAnnotation.Graph.InFront[index] = (AnnotationInFront)2;
                // Example: MultiAxesSubsets of 2 and 3 put labels for subsets 0 and 1 on axis 0
                // and for subsets 2 to 4 on axis 1.
                labelledOnAxis++;
                if (labelledOnAxis >= this.chart.PeGrid.MultiAxesSubsets[axis])
                {
                    axis++;
                    labelledOnAxis = 0;
                }
            }
        }
        // The polynomial labels are made movable with the hotspot setting applied; the origin-line
        // path returns before reaching this.
        this.chart.PeAnnotation.Graph.Moveable = true;
        ((BaseGraphHotSpotUIItems)this.chart.PeUserInterface.HotSpot).GraphAnnotation = (AnnotationHotSpot)1;
    }

    /// <summary>
    /// Least-squares slope through the origin per pair: Σxy / Σx², skipping points where either
    /// side is -99999. Event aggregates with a selection use only selected rows; otherwise Y values
    /// are first rounded to six decimals. Example: X [1, 2, 3] and Y [2, 4, 7] give 31 / 14 ≈
    /// 2.214. A zero Σx² gives slope 1, and each result goes into the pair's Lower.
    /// </summary>
    private void ComputeOriginSlopes()
    {
        slopesComputed = true;
        float missing = -99999f;
        for (int i = 0; i < this.seriesGroups.Count; i++)
        {
            for (int j = 0; j < this.seriesGroups[i].Pairs.Count; j++)
            {
                float[] xs;
                double[] ys;
                if (this.IsEventAggregate() && selectedRows != null && selectedRows.Count > 0)
                {
                    List<float> xValues = new List<float>();
                    List<double> yValues = new List<double>();
                    for (int k = 0; k < this.seriesGroups[i].Pairs[j].GetSecond().Values.Length; k++)
                    {
                        if (this.selectedRows.ContainsKey(k))
                        {
                            xValues.Add(this.seriesGroups[i].Pairs[j].GetFirst().Values[k]);
                            yValues.Add(this.seriesGroups[i].Pairs[j].GetSecond().Values[k]);
                        }
                    }
                    xs = xValues.ToArray();
                    ys = yValues.ToArray();
                    xValues.Clear();
                    yValues.Clear();
                }
                else
                {
                    xs = this.seriesGroups[i].Pairs[j].GetFirst().Values;
                    ys = new double[this.seriesGroups[i].Pairs[j].GetSecond().Values.Length];
                    for (int k = 0; k < this.seriesGroups[i].Pairs[j].GetSecond().Values.Length; k++)
                    {
                        ys[k] = System.Math.Round(this.seriesGroups[i].Pairs[j].GetSecond().Values[k], 6);
                    }
                }
                double sumXX = 0.0;
                double sumXY = 0.0;
                for (int k = 0; k < xs.Length; k++)
                {
                    if (xs[k] != missing && ys[k] != missing)
                    {
                        sumXY += xs[k] * ys[k];
                        sumXX += xs[k] * xs[k];
                    }
                }
                if (sumXX != 0)
                {
                    this.seriesGroups[i].Pairs[j].Lower = sumXY / sumXX;
                }
                else
                {
                    this.seriesGroups[i].Pairs[j].Lower = 1;
                }
            }
        }
    }

    /// <summary>
    /// Rounds a chart fit coefficient to at least three decimals, adding decimals while the rounded
    /// value is 0, then one more for display; digits returns the count used. Example: 2.5 gives 4
    /// digits; 0.00004567 rounds to 0 at 3 and 4 decimals and is nonzero at 5, so digits is 6 and
    /// the value 0.000046. A coefficient still 0 at 13 decimals returns digits 0.
    /// </summary>
    private double GetBestFitCoefficient(int subset, int power, out int digits)
    {
        digits = 3;
        double num = System.Math.Round(this.chart.PePlot.Option.BestFitCoeffs[subset, power], digits);
        while (num == 0.0)
        {
            digits++;
            num = System.Math.Round(this.chart.PePlot.Option.BestFitCoeffs[subset, power], digits);
            if (digits > 12)
            {
                break;
            }
        }
        if (digits > 12)
        {
            digits = 0;
        }
        if (digits > 0)
        {
            digits++;
            num = System.Math.Round(this.chart.PePlot.Option.BestFitCoeffs[subset, power], digits);
        }
        return num;
    }

    /// <summary>
    /// Uses the WPF clipboard; nothing happens before the first DrawTrendlines has created the
    /// builder.
    /// </summary>
    internal void CopyTrendlineText()
    {
        if (this.trendlineText != null)
        {
            System.Windows.Clipboard.SetText(this.trendlineText.ToString());
        }
    }

    /// <summary>
    /// Nothing is copied until DrawChart has created the statistics text.
    /// </summary>
    internal void CopyExportText()
    {
        if (this.exportText != null)
        {
            System.Windows.Clipboard.SetText(this.exportText.ToString());
        }
    }

    /// <summary>
    /// Builds tab-separated text of the plotted data. Observed mode writes one block per pair of
    /// raw X and Y values under header rows. Other modes write one table of the first pair's X
    /// column and one column per pair read from SecondaryValues, so ApplyDataToChart must have run;
    /// values past a series end or equal to -99999 print as FormMain.localizedLabel6.
    /// </summary>
    internal string BuildExportText()
    {
        StringBuilder output = new StringBuilder();
        string columnName;
        if (this.isObserved)
        {
            for (int i = 0; i < this.seriesGroups.Count; i++)
            {
                FunctionLink group = this.seriesGroups[i];
                for (int j = 0; j < group.Pairs.Count; j++)
                {
                    SeriesPair pair = group.Pairs[j];
                    // Pairs whose values were never loaded are left out.
                    if (pair.GetFirst().Values != null && pair.GetSecond().Values != null)
                    {
                        output.AppendLine("X(Observed) \tY(Computed)");
                        output.AppendLine(string.Format("{0} \t {1}", pair.GetFirst().GetTimeSeries().Fn.Name, pair.GetSecond().GetTimeSeries().Fn.Name));
                        output.AppendLine(string.Format("{0} \t {1}", pair.GetFirst().GetTimeSeries().ID, pair.GetSecond().GetTimeSeries().ID));
                        for (int k = 0; k < pair.GetFirst().Values.Length; k++)
                        {
                            output.AppendLine(string.Format("{0} \t{1}", pair.GetFirst().Values[k], pair.GetSecond().Values[k]));
                        }
                        output.AppendLine();
                    }
                }
            }
        }
        else
        {
            List<SeriesData> columns = new List<SeriesData>();
            string nameRow = null;
            string idRow = null;
            for (int i = 0; i < this.seriesGroups.Count; i++)
            {
                FunctionLink group = this.seriesGroups[i];
                for (int j = 0; j < group.Pairs.Count; j++)
                {
                    SeriesPair pair = group.Pairs[j];
                    if (pair.GetFirst().Values != null && pair.GetSecond().Values != null)
                    {
                        // The first usable pair supplies the X column and starts both header rows;
                        // later pairs add only their Y column, because in this mode every pair
                        // shares that X data.
                        if (nameRow == null)
                        {
                            columnName = this.GetValueColumnName(pair);
                            nameRow = string.Format("{0} \t {1}", pair.GetFirst().GetTimeSeries().Fn.Name, columnName);
                            idRow = string.Format("{0} \t {1}", pair.GetFirst().GetTimeSeries().ID, pair.GetSecond().GetTimeSeries().ID);
                            columns.Add(pair.GetFirst());
                            columns.Add(pair.GetSecond());
                        }
                        else
                        {
                            nameRow += string.Format("\t {0}", this.GetValueColumnName(pair));
                            idRow += string.Format("\t {0}", pair.GetSecond().GetTimeSeries().ID);
                            columns.Add(pair.GetSecond());
                        }
                    }
                }
            }
            output.AppendLine(nameRow);
            output.AppendLine(idRow);
            object[] row = new object[columns.Count];
            // Rows run to maxPointCount, so shorter columns are padded; column 0 reads X values
            // directly, the rest read the plotted Y values including deltas and blanks.
            for (int k = 0; k < this.maxPointCount; k++)
            {
                for (int l = 0; l < columns.Count; l++)
                {
                    float[] columnValues;
                    if (l == 0)
                    {
                        columnValues = columns[l].Values;
                    }
                    else
                    {
                        columnValues = columns[l].SecondaryValues;
                    }
                    if (k >= columnValues.Length)
                    {
                        row[l] = FormMain.localizedLabel6;
                    }
                    else if (columnValues[k] == -99999f)
                    {
                        row[l] = FormMain.localizedLabel6;
                    }
                    else
                    {
                        row[l] = columnValues[k];
                    }
                }
                columnName = string.Join("\t", row);
                output.AppendLine(columnName);
            }
        }
        columnName = output.ToString();
        output.Length = 0;
        return columnName;
    }

    /// <summary>
    /// Y column name: the Y function's name, prefixed with the delta resource text when both sides
    /// share a function and Delta is active, or with a percent sign and that text for DeltaPercent.
    /// </summary>
    private string GetValueColumnName(SeriesPair pair)
    {
        string columnName = pair.GetSecond().GetTimeSeries().Fn.Name;
        if (pair.HasSameFunction())
        {
            if (this.deltaMode == DeltaMode.Delta)
            {
                columnName = PCSWMM.Properties.Resources.strDelta + " " + columnName;
            }
            else if (this.deltaMode == DeltaMode.DeltaPercent)
            {
                columnName = string.Format("%{0} ", PCSWMM.Properties.Resources.strDelta) + columnName;
            }
        }
        return columnName;
    }
}
