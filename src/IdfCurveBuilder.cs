/*
 * Builds rainfall intensity-duration-frequency tables from a rainfall time series. The series is
 * first validated: it may be accumulated to one regular interval, and a series already in mm/hr or
 * in/hr is converted from rate to volume. Its values are then copied into sourceValues. Peaks are
 * collected for each duration, either from calendar-year blocks or from the whole record. They are
 * ranked and given return periods, and then either a Gumbel distribution or a fitted logarithmic
 * curve turns them into intensities for every standard return period. BuildCurve, Run and
 * ComputeReturnValues are the three entry points, and all of them share state through instance
 * fields, so validation has to run before any analysis step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;

using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Utility;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;



/// <summary>
/// Run and ComputeReturnValues expect SetSource to have supplied the series and analysis settings
/// beforehand. BuildCurve gets both from its options dialog instead.
/// </summary>
class IdfCurveBuilder
{
    /// <summary>
    /// Main form, fetched again at each entry point; the dialog and the progress bar use it.
    /// </summary>
    private FormMain formMain;

    /// <summary>
    /// Series being analysed. Validation may replace it with an accumulated or rate-to-volume
    /// clone, so after validation it can differ from the series that was passed in.
    /// </summary>
    private TimeSeriesType timeSeries;

    /// <summary>
    /// Copy of the series values taken at the end of ValidateSeries, after any conversion, and
    /// handed to FillPeakPeriods.
    /// </summary>
    private double[] sourceValues;

    /// <summary>
    /// Units reported on the curve. ConvertToIntensity sets them, either keeping an existing
    /// per-hour unit or appending "/hr".
    /// </summary>
    private string intensityUnits;

    /// <summary>
    /// Duration labels and minutes, the selected starting duration, plotting position, tolerance
    /// and the display options that choose annual or partial-duration and Gumbel or interpolation.
    /// </summary>
    private PeriodAnalysis periodAnalysis;

    /// <summary>
    /// One list per standard return period, each holding one intensity for every duration from the
    /// selected index onward.
    /// </summary>
    private List<double>[] returnPeriodIntensities;

    /// <summary>
    /// One list of peak values per duration, indexed like the duration labels. RankPeaks scales
    /// these in place in partial-duration mode.
    /// </summary>
    private List<double>[] durationMaxima;

    /// <summary>
    /// Return periods parallel to durationMaxima. An entry stays null until RankPeaks or
    /// ComputeEventReturnPeriods fills that duration.
    /// </summary>
    private double[][] returnPeriods;

    /// <summary>
    /// Intensities from the logarithmic fit, parallel to durationMaxima. PlotResults reads them.
    /// </summary>
    private List<double>[] fittedIntensities;

    /// <summary>
    /// Number of decimals used to round intensities, set by SetDecimals.
    /// </summary>
    private int decimals;

    /// <summary>
    /// Number of years used for plotting positions. In annual mode FindYearBoundaries overwrites it
    /// with the count of complete calendar-year blocks.
    /// </summary>
    private int yearCount;

    /// <summary>
    /// Column 0 holds the rank, and column k+1 holds the peak of duration k.
    /// </summary>
    internal DataTable eventTable;

    /// <summary>
    /// One row per duration with the label in column 0. FitLogCurve writes slope, intercept and R²
    /// into columns 1 to 3.
    /// </summary>
    internal DataTable summaryTable;

    /// <summary>
    /// Set by Cancel and read through CheckCancelled, which is passed into peak collection so that
    /// long loops can stop early.
    /// </summary>
    private bool isCancelled;

    internal bool IsCancelled
    {
        get
        {
            return this.isCancelled;
        }
        private set
        {
            this.isCancelled = value;
        }
    }

    internal IdfCurve BuildCurve()
    {
        // Cleared first so that a Cancel from an earlier run does not abort this one.
        this.IsCancelled = false;
        try
        {
            this.formMain = AppContext.MainForm;
            // The dialog assigns timeSeries and periodAnalysis, so it has to come before
            // validation, which dereferences both. A cancelled dialog, failed validation or thrown
            // exception all end in a null return.
            if (this.ShowOptionsDialog() && this.ValidateSeries(requireMinimumYears: true))
            {
                return this.CreateCurve();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, (string)null);
        }
        return null;
    }

    internal void SetSource(TimeSeriesType series, PeriodAnalysis analysis)
    {
        this.periodAnalysis = analysis;
        this.timeSeries = series;
    }

    internal void Cancel()
    {
        this.IsCancelled = true;
    }

    /// <summary>
    /// Gives each supplied storm event its largest return period over all durations. When points is
    /// not null it must have at least events.Count entries, and each entry receives the
    /// per-duration values, return periods, largest return period and the duration it came from.
    /// </summary>
    internal bool ComputeReturnValues(List<DisaggregationEngine.StormEvent> events, List<CurvePoint> points, out double[] maxReturnPeriods)
    {
        maxReturnPeriods = null;
        this.IsCancelled = false;
        try
        {
            this.formMain = AppContext.MainForm;
            // No five-year minimum applies here, and any interval up to 30 minutes is accepted.
            if (!this.ValidateSeries(requireMinimumYears: false, allowIrregular: true))
            {
                return false;
            }
            this.eventTable = this.CreateEventTable();
            // Here yearCount comes straight from the series span, because these storm events do
            // not go through FindYearBoundaries.
            this.yearCount = FormEventDurationAnalysis.ComputeReturnPeriodYears(this.timeSeries);
            // Stores each event's sample index range in its Index and Rank fields before the peaks
            // are collected from the events.
            this.AssignIndexRanges(events);
            this.CollectPeaks(events, annualOnly: false);
            DataTable valueTable = this.CreateEventTable();
            // Fills returnPeriods and eventValues for every duration from the selected index whose
            // event table column converts cleanly to numbers.
            ComputeEventReturnPeriods(valueTable, out var eventValues);
            maxReturnPeriods = new double[events.Count];
            for (int i = 0; i < events.Count; i++)
            {
                // Returns 0 with duration index 0 when no duration has a positive return period
                // for this event.
                maxReturnPeriods[i] = this.GetMaxReturnPeriod(i, out var durationIndex);
                if (points != null)
                {
                    points[i].sampleValues = GetEventValues(eventValues, i);
                    points[i].sampleWeights = GetEventValues(this.returnPeriods, i);
                    points[i].position = maxReturnPeriods[i];
                    points[i].recordIndex = durationIndex;
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, (string)null);
            return false;
        }
    }

    /// <summary>
    /// Resets the per-duration arrays before each collection. returnPeriods and
    /// returnPeriodIntensities stay unfilled here, and FillPeakPeriods fills eventTable and
    /// durationMaxima from the events over sourceValues.
    /// </summary>
    private void CollectPeaks(List<DisaggregationEngine.StormEvent> events, bool annualOnly)
    {
        this.durationMaxima = new List<double>[this.periodAnalysis.durationLabels.Length];
        this.returnPeriods = new double[this.periodAnalysis.durationLabels.Length][];
        this.returnPeriodIntensities = new List<double>[FormEventDurationAnalysis.GetReturnPeriodLabels().Length];
        this.periodAnalysis.FillPeakPeriods(events, annualOnly, this.CheckCancelled, this.eventTable, 1, this.sourceValues, this.durationMaxima);
    }

    private void AssignIndexRanges(List<DisaggregationEngine.StormEvent> events)
    {
        for (int i = 0; i < events.Count; i++)
        {
            // Index and Rank are reused to carry the first and last sample index of the event's
            // time window.
            SeriesData.FindIndexRange(this.timeSeries, events[i].StartTime, events[i].EndTime, out var startIndex, out var endIndex);
            events[i].Index = startIndex;
            events[i].Rank = endIndex;
        }
    }

    /// <summary>
    /// Fills valueTable with as many blank rows as eventTable, then computes return periods for
    /// each usable duration column. A duration whose column fails to convert stays null in both
    /// eventValues and returnPeriods, and GetEventValues later reports it as -99999.
    /// </summary>
    private void ComputeEventReturnPeriods(DataTable valueTable, out double[][] eventValues)
    {
        int i;
        for (i = 0; i < this.eventTable.Rows.Count; i++)
        {
            valueTable.Rows.Add();
        }
        eventValues = new double[this.returnPeriods.Length][];
        for (int j = Math.Max(0, this.periodAnalysis.GetSelectedIndex()); j < this.periodAnalysis.durationLabels.Length; j++)
        {
            if (!this.TryGetColumnValues(j + 1, out var columnValues))
            {
                continue;
            }
            eventValues[j] = new double[columnValues.Length];
            Array.Copy(columnValues, eventValues[j], columnValues.Length);
            // The returned array lines up with columnValues, so index i is still event i.
            this.returnPeriods[j] = FunctionEventLoader.ComputeReturnPeriods(columnValues, 9, this.periodAnalysis.plottingPosition, this.yearCount, out _);
            for (i = 0; i < columnValues.Length; i++)
            {
                // Puts the -99999 marker back on the return period wherever the event value itself
                // carried it, so a missing value never gets a return period.
                if (eventValues[j][i] == -99999.0)
                {
                    this.returnPeriods[j][i] = -99999.0;
                }
            }
        }
    }

    internal void Run()
    {
        this.IsCancelled = false;
        try
        {
            this.formMain = AppContext.MainForm;
            if (this.ValidateSeries(requireMinimumYears: true))
            {
                this.Analyze();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, (string)null);
        }
    }

    /// <summary>
    /// The order matters. The summary table must exist before FitCurves writes into it, the event
    /// table before CollectPeaks fills it, and CreatePeriods sets yearCount, which RankPeaks uses.
    /// FitCurves runs in both modes, because PlotResults needs fittedIntensities even when Gumbel
    /// supplies the table.
    /// </summary>
    private void Analyze()
    {
        this.CreateSummaryTable();
        this.eventTable = this.CreateEventTable();
        List<DisaggregationEngine.StormEvent> periods = this.CreatePeriods();
        this.CollectPeaks(periods, this.periodAnalysis.showAverages);
        this.RankPeaks();
        this.FitCurves();
        if (this.IsCancelled)
        {
            return;
        }
        if (this.periodAnalysis.showPeaks)
        {
            this.ComputeGumbelIntensities();
        }
        else
        {
            // Reads the slope and intercept that FitCurves rounded to two decimals into the
            // summary table.
            this.ComputeFittedIntensities();
        }
    }

    private bool ShowOptionsDialog()
    {
        Dictionary<string, TimeSeriesType> locations = this.formMain.Graph.GetRainfallLocations(false);
        // Without any rainfall location there is nothing to choose from, so the dialog is never
        // shown.
        if (locations.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5180") + "\r\n\r\n" + Localizer2.GetLocalizedString("5183"), MessageBoxIcon.Hand);
            return false;
        }
        FormIDFOptions formIDFOptions = new FormIDFOptions(this.formMain, true, true)
        {
            Text = Localizer2.GetLocalizedString("5284")
        };
        formIDFOptions.LoadTimeSeries(locations);
        DialogResult dialogResult = formIDFOptions.ShowDialog();
        // Both values are read back even when the dialog is cancelled, but only an OK with a
        // chosen series lets BuildCurve continue.
        this.periodAnalysis = formIDFOptions.periodAnalysis;
        this.timeSeries = formIDFOptions.selectedTimeSeries;
        formIDFOptions.Dispose();
        return dialogResult == DialogResult.OK && this.timeSeries != null;
    }

    private IdfCurve CreateCurve()
    {
        IdfCurve curve = new IdfCurve();
        this.Analyze();
        curve.Name = this.timeSeries.ID;
        curve.Kind = IDFType.Tabular;
        curve.IntensityUnits = this.intensityUnits;
        curve.Notes = this.BuildNotes();
        // Durations start at the selected index, which matches how both intensity methods fill
        // each list, so position i of a row lines up with Durations[i].
        for (int i = this.periodAnalysis.GetSelectedIndex(); i < this.periodAnalysis.durationMinutes.Length; i++)
        {
            curve.Durations.Add(this.periodAnalysis.durationMinutes[i]);
        }
        for (int j = 0; j < FormEventDurationAnalysis.GetReturnPeriodLabels().Length; j++)
        {
            CurveSeries series = curve.AddRow();
            series.Curve.Year = (double)FormEventDurationAnalysis.ReturnPeriods[j];
            // The row takes the intensity list object itself, so a later Analyze that allocates
            // new lists does not alter a curve already returned.
            series.Values = this.returnPeriodIntensities[j];
        }
        return curve;
    }

    /// <summary>
    /// The header written into the curve's notes. A source file line appears only when the series
    /// has a backing file. Duration is the span in 365-day years rounded to one decimal: 1826 days
    /// gives 5.0 y.
    /// </summary>
    private string BuildNotes()
    {
        StringBuilder stringBuilder = new StringBuilder();
        string text = this.timeSeries.Fn?.TSFile?.Name;
        string text2 = "MM/dd/yyyy HH:mm tt";
        if (text != null)
        {
            stringBuilder.AppendLine("Source file: " + this.timeSeries.Fn.TSFile.Name);
        }
        stringBuilder.AppendLine("Location: " + this.timeSeries.ID);
        stringBuilder.AppendLine("Units: " + this.timeSeries.Fn.DataUnits);
        stringBuilder.AppendLine("Time interval: " + this.periodAnalysis.GetCurrentDuration() + " min");
        stringBuilder.AppendLine("Starting date: " + this.timeSeries.Time[0].ToString(text2));
        stringBuilder.AppendLine("Ending date: " + this.timeSeries.Time[this.timeSeries.Time.Length - 1].ToString(text2));
        TimeSpan timeSpan = this.timeSeries.Time[this.timeSeries.Time.Length - 1] - this.timeSeries.Time[0];
        stringBuilder.AppendLine("Duration: " + Math.Round(timeSpan.TotalDays / 365.0, 1) + " y");
        stringBuilder.AppendLine(this.periodAnalysis.showAverages ? "Series: Annual" : "Series: Partial-duration");
        stringBuilder.AppendLine(this.periodAnalysis.showPeaks ? "Distribution: Gumbel" : "Distribution: Interpolation");
        stringBuilder.AppendLine("Created on: " + DateTime.Now.ToString(text2));
        stringBuilder.AppendLine("By: " + FormMain.UserName);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// A duration whose return periods are still null ends the loop rather than being skipped, so
    /// every later duration also stays without a fit.
    /// </summary>
    private void FitCurves()
    {
        this.formMain.SetProgressBar(Localizer2.GetLocalizedString("4911"), this.durationMaxima.Length);
        this.fittedIntensities = new List<double>[this.periodAnalysis.durationLabels.Length];
        for (int i = this.periodAnalysis.GetSelectedIndex(); i < this.durationMaxima.Length; i++)
        {
            if (this.returnPeriods[i] == null)
            {
                break;
            }
            double[] periods = this.returnPeriods[i];
            double[] collection = this.FitLogCurve(this.durationMaxima[i], periods, i);
            this.fittedIntensities[i] = new List<double>();
            this.fittedIntensities[i].AddRange(collection);
            this.formMain.Step(i + 1);
        }
        this.formMain.CloseBar();
    }

    /// <summary>
    /// Searches for the slope a and intercept b of intensity = a·ln(T) + b that give the highest R²
    /// against the observed peaks. It runs 60 rounds of 1000 random candidates, each scattered
    /// around the current best. The search starts from a = last peak and b = the midpoint of the
    /// first and last peak. The unseeded Random makes results differ slightly between runs. When
    /// durationIndex is not negative, the rounded a, b and R² go into that summary row.
    /// </summary>
    private double[] FitLogCurve(List<double> values, double[] periods, int durationIndex)
    {
        double[] observed = values.ToArray();
        double[] fitted = new double[observed.Length];
        double bestScore = 0.0;
        int sampleCount = 1000;
        Random random = new Random();
        double last = values[values.Count - 1];
        double midpoint = (values[0] + last) / 2.0;
        double slope = last;
        double intercept = midpoint;
        double[] slopes = new double[1000];
        double[] intercepts = new double[1000];
        double[] scores = new double[1000];
        for (int i = 0; i < 60; i++)
        {
            for (int j = 0; j < sampleCount; j++)
            {
                // The scatter is proportional to the current value: a tolerance of 0.2 keeps each
                // candidate within ±10%. A slope or intercept of exactly zero therefore never
                // moves.
                slopes[j] = slope + slope * (random.NextDouble() - 0.5) * this.periodAnalysis.tolerance;
                intercepts[j] = intercept + intercept * (random.NextDouble() - 0.5) * this.periodAnalysis.tolerance;
                for (int k = 0; k < fitted.Length; k++)
                {
                    if (double.IsInfinity(periods[k]))
                    {
                        // An infinite return period has no logarithm. Copying the observed value
                        // makes that point agree exactly, so it adds no error.
                        fitted[k] = observed[k];
                    }
                    else
                    {
                        fitted[k] = slopes[j] * Math.Log(periods[k]) + intercepts[j];
                    }
                }
                scores[j] = FormEventDurationAnalysis.ComputeRSquared(observed, fitted);
            }
            double maxScore = scores[0];
            int bestIndex = 0;
            for (int l = 1; l < scores.Length; l++)
            {
                if (scores[l] > maxScore)
                {
                    bestIndex = l;
                    maxScore = scores[l];
                }
            }
            // The first round always replaces the starting guess. Later rounds move the centre
            // only when their best candidate beats the best R² so far.
            if (i > 0)
            {
                if (maxScore > bestScore)
                {
                    slope = slopes[bestIndex];
                    intercept = intercepts[bestIndex];
                    bestScore = maxScore;
                }
                continue;
            }
            slope = slopes[bestIndex];
            intercept = intercepts[bestIndex];
            bestScore = maxScore;
        }
        for (int m = 0; m < fitted.Length; m++)
        {
            if (double.IsInfinity(periods[m]))
            {
                fitted[m] = observed[m];
            }
            else
            {
                fitted[m] = slope * Math.Log(periods[m]) + intercept;
            }
        }
        if (durationIndex >= 0)
        {
            // ComputeFittedIntensities reads these two-decimal values back, so the tabulated
            // intensities use the rounded coefficients, not the exact ones.
            this.summaryTable.Rows[durationIndex][1] = Math.Round(slope, 2);
            this.summaryTable.Rows[durationIndex][2] = Math.Round(intercept, 2);
            this.summaryTable.Rows[durationIndex][3] = Math.Round(FormEventDurationAnalysis.ComputeRSquared(observed, fitted), 2);
        }
        return fitted;
    }

    /// <summary>
    /// Duration labels become column names, so they must be distinct for the DataTable to accept
    /// them.
    /// </summary>
    private DataTable CreateEventTable()
    {
        DataTable dataTable = new DataTable();
        DataColumn column = new DataColumn
        {
            ColumnName = "Rank",
            Caption = string.Empty
        };
        dataTable.Columns.Add(column);
        for (int i = 0; i < this.periodAnalysis.durationLabels.Length; i++)
        {
            column = new DataColumn
            {
                ColumnName = this.periodAnalysis.durationLabels[i],
                Caption = this.periodAnalysis.durationLabels[i]
            };
            dataTable.Columns.Add(column);
        }
        return dataTable;
    }

    private void CreateSummaryTable()
    {
        this.summaryTable = new DataTable();
        for (int i = 0; i < FormEventDurationAnalysis.GetAbcGroupLabels().Length; i++)
        {
            this.summaryTable.Columns.Add(FormEventDurationAnalysis.GetAbcGroupLabels()[i]);
        }
        // The same value array is reused for every row. Only column 0 is set, and the rest stay
        // empty until fitting.
        object[] values = new object[this.summaryTable.Columns.Count];
        for (int j = 0; j < this.periodAnalysis.durationLabels.Length; j++)
        {
            values[0] = this.periodAnalysis.durationLabels[j];
            this.summaryTable.Rows.Add(values);
        }
    }

    private List<DisaggregationEngine.StormEvent> CreatePeriods()
    {
        List<DisaggregationEngine.StormEvent> list = new List<DisaggregationEngine.StormEvent>();
        List<int> boundaries = this.FindYearBoundaries();
        // Annual mode makes one period per consecutive pair of year boundaries, carrying its start
        // and end sample index in Index and Rank.
        if (this.periodAnalysis.showAverages)
        {
            for (int i = 1; i < boundaries.Count; i++)
            {
                DisaggregationEngine.StormEvent item = new DisaggregationEngine.StormEvent
                {
                    Index = boundaries[i - 1],
                    Rank = boundaries[i]
                };
                list.Add(item);
            }
        }
        else
        {
            // Partial-duration mode adds one StormEvent that spans the whole record, yearCount
            // times. Every entry is the same object.
            DisaggregationEngine.StormEvent item = new DisaggregationEngine.StormEvent
            {
                Index = 0,
                Rank = this.timeSeries.Time.Length
            };
            for (int j = 0; j < this.yearCount; j++)
            {
                list.Add(item);
            }
        }
        return list;
    }

    /// <summary>
    /// Turns each duration's peaks into return periods, taking the reciprocal of the plotting
    /// position for each rank. In partial-duration mode it also multiplies each peak by a factor
    /// that depends on its return period, and writes the result to the event table rounded to three
    /// decimals.
    /// </summary>
    private void RankPeaks()
    {
        if (this.IsCancelled)
        {
            return;
        }
        int count = this.eventTable.Rows.Count;
        // With showTotals the first event row and the first peak of every duration are dropped,
        // and ranks are renumbered from 1.
        if (this.periodAnalysis.showTotals)
        {
            this.eventTable.Rows.RemoveAt(0);
            for (int i = this.periodAnalysis.GetSelectedIndex(); i < this.periodAnalysis.durationLabels.Length; i++)
            {
                this.durationMaxima[i].RemoveAt(0);
            }
            count--;
            for (int j = 0; j < count; j++)
            {
                this.eventTable.Rows[j][0] = j + 1;
            }
        }
        for (int k = this.periodAnalysis.GetSelectedIndex(); k < this.periodAnalysis.durationLabels.Length; k++)
        {
            if (this.IsCancelled)
            {
                break;
            }
            List<double> list = new List<double>();
            double[] peaks = this.durationMaxima[k].ToArray();
            int[] ranks = this.ComputeRanks(peaks);
            // At most as many peaks as there are event table rows are ranked, and a shorter peak
            // list stops the loop early.
            for (int l = 0; l < count; l++)
            {
                if (this.IsCancelled || l >= peaks.Length)
                {
                    break;
                }
                double rank = ranks[l];
                double years = yearCount;
                double returnPeriod = FormEventDurationAnalysis.ComputePlottingPosition(this.periodAnalysis, rank, years);
                returnPeriod = 1.0 / returnPeriod;
                list.Add(returnPeriod);
                // Annual-series peaks keep their values. Only the return period is recorded.
                if (this.periodAnalysis.showAverages)
                {
                    continue;
                }
                double factor;
                // Between the fixed points at 2, 5 and 10 years the factor is interpolated
                // linearly, and from 25 years up it is 1. For example, T = 3.5 gives 0.88 +
                // 1.5·0.08/3 = 0.92, and T = 7.5 gives 0.96 + 2.5·0.03/5 = 0.975.
                if (returnPeriod <= 2.0)
                {
                    factor = 0.88;
                }
                else if (returnPeriod == 5.0)
                {
                    factor = 0.96;
                }
                else if (returnPeriod == 10.0)
                {
                    factor = 0.99;
                }
                else if (returnPeriod < 5.0)
                {
                    factor = 0.88 + (returnPeriod - 2.0) * (0.96 - 0.88) / (5.0 - 2.0);
                }
                else if (returnPeriod < 10.0)
                {
                    factor = 0.96 + (returnPeriod - 5.0) * (0.99 - 0.96) / (10.0 - 5.0);
                }
                else if (returnPeriod < 25.0)
                {
                    factor = 0.99 + (returnPeriod - 10.0) * (1.0 - 0.99) / (25.0 - 10.0);
                }
                else
                {
                    factor = 1.0;
                }
                this.durationMaxima[k][l] *= factor;
                this.eventTable.Rows[l][k + 1] = Math.Round(this.durationMaxima[k][l], 3);
            }
            this.returnPeriods[k] = list.ToArray();
        }
    }

    /// <summary>
    /// Gives position i the rank i+1, except that a value equal to its left neighbour takes that
    /// neighbour's rank. So [9, 5, 5, 2] becomes [1, 2, 2, 4]. Ties are found only between adjacent
    /// entries, and an empty array throws at the first assignment.
    /// </summary>
    private int[] ComputeRanks(double[] values)
    {
        int[] array = new int[values.Length];
        array[0] = 1;
        int i = 1;
        while (true)
        {
            if (i >= array.Length)
            {
                break;
            }
            while (values[i] == values[i - 1])
            {
                array[i] = array[i - 1];
                i++;
                if (i >= array.Length)
                {
                    break;
                }
            }
            if (i < array.Length)
            {
                array[i] = i + 1;
                i++;
                continue;
            }
            break;
        }
        return array;
    }

    /// <summary>
    /// Computes the mean and sample standard deviation (n−1) of each duration's peaks. Every
    /// duration is divided by the peak count of the selected duration. Each return period T gets
    /// the Gumbel frequency factor K = −(√6/π)(0.5772 + ln ln(T/(T−1))), and the intensity is mean
    /// + K·sd. For T = 10, ln(10/9) = 0.1054, ln of that = −2.2504, adding 0.5772 gives −1.6732, so
    /// K ≈ 1.305.
    /// </summary>
    private void ComputeGumbelIntensities()
    {
        double[] means = new double[this.durationMaxima.Length];
        double[] deviations = new double[this.durationMaxima.Length];
        int count = this.durationMaxima[this.periodAnalysis.GetSelectedIndex()].Count;
        for (int i = this.periodAnalysis.GetSelectedIndex(); i < means.Length; i++)
        {
            double num = 0.0;
            for (int j = 0; j < this.durationMaxima[i].Count; j++)
            {
                num += this.durationMaxima[i][j];
            }
            means[i] = num / (double)count;
            num = 0.0;
            for (int j = 0; j < this.durationMaxima[i].Count; j++)
            {
                num += (means[i] - this.durationMaxima[i][j]) * (means[i] - this.durationMaxima[i][j]);
            }
            deviations[i] = Math.Sqrt(num / (double)(count - 1));
        }
        for (int j = 0; j < FormEventDurationAnalysis.GetReturnPeriodLabels().Length; j++)
        {
            double num = (double)FormEventDurationAnalysis.ReturnPeriods[j] * 1.0 / ((double)FormEventDurationAnalysis.ReturnPeriods[j] - 1.0);
            num = Math.Log(Math.Log(num));
            num += 0.5772;
            num = 0.0 - Math.Sqrt(6.0) * num / Math.PI;
            this.returnPeriodIntensities[j] = new List<double>();
            for (int i = this.periodAnalysis.GetSelectedIndex(); i < deviations.Length; i++)
            {
                double item = Math.Round(means[i] + num * deviations[i], this.decimals);
                this.returnPeriodIntensities[j].Add(item);
            }
        }
    }

    private void ComputeFittedIntensities()
    {
        for (int i = 0; i < FormEventDurationAnalysis.GetReturnPeriodLabels().Length; i++)
        {
            this.returnPeriodIntensities[i] = new List<double>();
        }
        // For each duration row from the selected index, the intensity for return period T is
        // slope·ln(T) + intercept, so each return period list gains one value per duration.
        for (int j = this.periodAnalysis.GetSelectedIndex(); j < this.summaryTable.Rows.Count; j++)
        {
            double slope = AppHelpers.ToDoubleOrZero(this.summaryTable.Rows[j].ItemArray[1]);
            double intercept = AppHelpers.ToDoubleOrZero(this.summaryTable.Rows[j].ItemArray[2]);
            for (int k = 0; k < FormEventDurationAnalysis.GetReturnPeriodLabels().Length; k++)
            {
                double intensity = Math.Round(slope * Math.Log(FormEventDurationAnalysis.ReturnPeriods[k]) + intercept, this.decimals);
                this.returnPeriodIntensities[k].Add(intensity);
            }
        }
    }

    /// <summary>
    /// Runs the checks in order: loading, at least three timestamps, record length, then interval.
    /// Only after all of them pass does it convert the units and choose the rounding. sourceValues
    /// is copied last because both the interval check and the conversion can swap timeSeries for a
    /// clone.
    /// </summary>
    private bool ValidateSeries(bool requireMinimumYears, bool allowIrregular = false)
    {
        string text = Localizer2.GetLocalizedString("5296");
        if (!this.timeSeries.IsLoaded)
        {
            this.timeSeries.EnsureLoaded();
        }
        if (this.timeSeries.Time.Length < 3)
        {
            FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
            return false;
        }
        if (!CheckSeriesLength(this.timeSeries, requireMinimumYears))
        {
            return false;
        }
        if (!this.CheckInterval(allowIrregular))
        {
            return false;
        }
        this.ConvertToIntensity();
        this.SetDecimals();
        this.sourceValues = new double[this.timeSeries.Value.Length];
        Array.Copy(this.timeSeries.Value, 0, this.sourceValues, 0, this.sourceValues.Length);
        return true;
    }

    private void SetDecimals()
    {
        // Metric intensities are rounded to 1 decimal and all others to 2.
        if (AppHelpers.IsMetricUnit(this.intensityUnits))
        {
            this.decimals = 1;
        }
        else
        {
            this.decimals = 2;
        }
    }

    /// <summary>
    /// Returns the sample indices where a calendar year begins. Index 0 is included only if the
    /// record starts in January, and the end of the record is added only if it finishes in
    /// December. Partial first and last years are therefore left out. For a record from March 2000
    /// to December 2004 the list holds the starts of 2001 to 2004 plus the end, so yearCount
    /// becomes 4.
    /// </summary>
    private List<int> FindYearBoundaries()
    {
        List<int> list = new List<int>();
        this.yearCount = FormEventDurationAnalysis.ComputeReturnPeriodYears(this.timeSeries);
        if (this.periodAnalysis.showAverages)
        {
            int lastBoundary = 0;
            DateTime dateTime = this.timeSeries.Time[0];
            if (dateTime.Month == 1)
            {
                list.Add(0);
            }
            int year = dateTime.Year;
            for (int i = 1; i < this.timeSeries.Time.Length; i++)
            {
                dateTime = this.timeSeries.Time[i];
                if (dateTime.Year != year)
                {
                    list.Add(i);
                    year = dateTime.Year;
                    lastBoundary = i;
                }
            }
            if (lastBoundary < this.timeSeries.Time.Length)
            {
                dateTime = this.timeSeries.Time[this.timeSeries.Time.Length - 1];
                if (dateTime.Month == 12)
                {
                    list.Add(this.timeSeries.Time.Length);
                }
            }
            // One fewer than the boundary count, because each year needs both its start and its
            // end.
            this.yearCount = list.Count - 1;
        }
        return list;
    }

    /// <summary>
    /// Fills xValues and yValues with two blocks. The first block holds observed peaks and the
    /// second the fitted intensities, each with graph.PeData.Points entries per duration from the
    /// selected index. Points with an infinite return period get -99999 in both coordinates.
    /// pointCount must cover both blocks, and returnPeriods, durationMaxima and fittedIntensities
    /// must hold at least Points entries per duration.
    /// </summary>
    internal void PlotResults(Pesgo graph, int pointCount)
    {
        int index = 0;
        int subset = 0;
        int points = graph.PeData.Points;
        float[] xValues = new float[pointCount];
        float[] yValues = new float[pointCount];
        for (int i = this.periodAnalysis.GetSelectedIndex(); i < this.periodAnalysis.durationLabels.Length; i++)
        {
            for (int j = 0; j < points; j++)
            {
                if (double.IsInfinity(this.returnPeriods[i][j]))
                {
                    xValues[index] = -99999f;
                    yValues[index] = -99999f;
                }
                else
                {
                    xValues[index] = (float)this.returnPeriods[i][j];
                    yValues[index] = (float)this.durationMaxima[i][j];
                }
                index++;
            }
            // The colour is seeded by duration index, so a duration's observed and fitted subsets
            // share a colour. Line weight (medium or thin) tells them apart.
            graph.PeColor.SubsetColors[subset] = AppHelpers.RandomColorFromSeed(i);
            graph.PePlot.SubsetPointTypes[subset] = PointType.DotSolid;
            graph.PePlot.SubsetLineTypes[subset] = LineType.MediumSolid;
            subset++;
        }
        for (int i = this.periodAnalysis.GetSelectedIndex(); i < this.periodAnalysis.durationLabels.Length; i++)
        {
            for (int j = 0; j < points; j++)
            {
                if (double.IsInfinity(this.returnPeriods[i][j]))
                {
                    xValues[index] = -99999f;
                    yValues[index] = -99999f;
                }
                else
                {
                    xValues[index] = (float)this.returnPeriods[i][j];
                    yValues[index] = (float)this.fittedIntensities[i][j];
                }
                index++;
            }
            graph.PeColor.SubsetColors[subset] = AppHelpers.RandomColorFromSeed(i);
            graph.PePlot.SubsetPointTypes[subset] = PointType.DotSolid;
            graph.PePlot.SubsetLineTypes[subset] = LineType.ThinSolid;
            subset++;
        }
        Api.PEvsetW(graph.PeSpecial.HObject, 2135, xValues, pointCount);
        Api.PEvsetW(graph.PeSpecial.HObject, 2140, yValues, pointCount);
    }

    /// <summary>
    /// Units other than mm/hr or in/hr are treated as depths, and "/hr" is appended for display:
    /// "mm" becomes "mm/hr". A series already in a per-hour unit is replaced by a clone converted
    /// with RateToVolume, and its unit label is kept.
    /// </summary>
    private void ConvertToIntensity()
    {
        this.intensityUnits = this.timeSeries.Fn.DataUnits;
        if (!(this.intensityUnits == "mm/hr") && !(this.intensityUnits == "in/hr"))
        {
            this.intensityUnits += "/hr";
            return;
        }
        TimeSeriesType timeSeriesType = this.timeSeries.Clone();
        timeSeriesType.RateToVolume();
        this.timeSeries = timeSeriesType;
    }

    /// <summary>
    /// Used without an analyser instance. It returns null when the series has fewer than three
    /// timestamps, fails the five-year check, or the user declines accumulation. Otherwise it
    /// returns the series itself, or an accumulated clone when the spacing is uneven.
    /// </summary>
    internal static TimeSeriesType PrepareSeries(TimeSeriesType series, bool requireMinimumYears, out int interval)
    {
        interval = 0;
        if (series != null && series.Time != null && series.Time.Length >= 3)
        {
            interval = DetectInterval(series, out var isRegular);
            if (requireMinimumYears && !CheckSeriesLength(series, requireMinimumYears: true))
            {
                return null;
            }
            if (!isRegular)
            {
                return AccumulateToInterval(series, interval);
            }
            return series;
        }
        return null;
    }

    /// <summary>
    /// Asks the user before resampling. Only a Yes produces a clone accumulated to the detected
    /// interval. The message names 60 minutes with its own text and formats any other interval into
    /// a minutes text.
    /// </summary>
    private static TimeSeriesType AccumulateToInterval(TimeSeriesType series, int interval)
    {
        string text = ((interval != 60) ? string.Format(Localizer2.GetLocalizedString("5293"), (object)interval) : Localizer2.GetLocalizedString("4873"));
        text = string.Format(" ({0})", text + " " + series.Fn.Type);
        if (DlgResult.Yes != FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("5294") + "\r\n\r\n" + Localizer2.GetLocalizedString("5295") + text + AppConstants.QuestionMarkText(), MessageButtons.YesNo, MessageBoxIcon.Hand))
        {
            return null;
        }
        TimeSeriesType timeSeriesType = series.Clone();
        GigaChart.AccumulateRainfallSeries(timeSeriesType, interval, timeSeriesType, series.Fn, false);
        return timeSeriesType;
    }

    /// <summary>
    /// Loads the series if needed, then requires a Time array with at least three entries. When
    /// requireMinimumYears is set, the span in whole 365-day years, truncated, must reach 5, so 4.9
    /// years fails. Each failure shows its own message.
    /// </summary>
    internal static bool CheckSeriesLength(TimeSeriesType series, bool requireMinimumYears)
    {
        bool result = false;
        if (series != null)
        {
            if (!series.IsLoaded)
            {
                series.EnsureLoaded();
            }
            if (series.Time != null)
            {
                result = true;
            }
        }
        if (result && series.Time.Length >= 3)
        {
            if (requireMinimumYears)
            {
                DateTime dateTime = series.Time[0];
                TimeSpan timeSpan = series.Time[series.Time.Length - 1] - dateTime;
                int years = (int)(timeSpan.TotalDays / 365.0);
                if (years < 5)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5292"), MessageBoxIcon.Hand);
                    return false;
                }
            }
            return true;
        }
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4660"), MessageBoxIcon.Hand);
        return false;
    }

    private bool CheckInterval(bool allowIrregular)
    {
        int interval = DetectInterval(this.timeSeries, out var isRegular);
        if (!this.IsSupportedInterval(interval, allowIrregular))
        {
            return false;
        }
        if (!isRegular)
        {
            this.timeSeries = AccumulateToInterval(this.timeSeries, interval);
            if (this.timeSeries == null)
            {
                return false;
            }
        }
        // Tells periodAnalysis which duration matches the data interval. GetSelectedIndex, used as
        // the starting duration everywhere else, depends on this call.
        this.periodAnalysis.SelectDuration(interval);
        return true;
    }

    /// <summary>
    /// Starts from the gap between the second and third timestamps and returns the smallest gap
    /// found. The first gap is never examined, so it can differ without marking the series
    /// irregular. Steps of 15, 15 then 5 minutes return 5 and set isRegular to false. The caller
    /// must supply at least three timestamps.
    /// </summary>
    private static int DetectInterval(TimeSeriesType series, out bool isRegular)
    {
        DateTime dateTime = series.Time[1];
        TimeSpan timeSpan = series.Time[2] - dateTime;
        int interval = (int)timeSpan.TotalMinutes;
        isRegular = true;
        for (int i = 3; i < series.Time.Length; i++)
        {
            dateTime = series.Time[i - 1];
            timeSpan = series.Time[i] - dateTime;
            int step = (int)timeSpan.TotalMinutes;
            if (step != interval)
            {
                isRegular = false;
                if (step < interval)
                {
                    interval = step;
                }
            }
        }
        return interval;
    }

    /// <summary>
    /// Only 5, 10, 15, 30 and 60 minutes pass. With allowIrregular, any interval up to 30 also
    /// passes. The rejection message gives intervals up to 60 in minutes and longer ones in hours:
    /// 120 gives 2.0.
    /// </summary>
    private bool IsSupportedInterval(int interval, bool allowIrregular)
    {
        int[] array = new int[5] { 5, 10, 15, 30, 60 };
        int i;
        for (i = 0; i < array.Length && interval != array[i]; i++)
        {
        }
        if (i >= array.Length)
        {
            if (allowIrregular && interval <= 30)
            {
                return true;
            }
            string arg = ((interval <= 60) ? string.Format(Localizer2.GetLocalizedString("5293"), (object)interval) : string.Format(Localizer2.GetLocalizedString("5297"), (double)interval / 60.0));
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5298"), arg) + "\r\n\r\n" + Localizer2.GetLocalizedString("5299"), MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Picks event eventIndex out of each duration's array and returns -99999 for durations that
    /// were never computed.
    /// </summary>
    private double[] GetEventValues(double[][] values, int eventIndex)
    {
        double[] array = new double[periodAnalysis.durationMinutes.Length];
        for (int i = 0; i < array.Length; i++)
        {
            if (values[i] == null)
            {
                array[i] = -99999.0;
            }
            else
            {
                array[i] = values[i][eventIndex];
            }
        }
        return array;
    }

    private double GetMaxReturnPeriod(int eventIndex, out int durationIndex)
    {
        double max = 0.0;
        durationIndex = 0;
        for (int i = 0; i < this.returnPeriods.Length; i++)
        {
            // Null durations and events beyond a duration's length are skipped. Because max starts
            // at 0, -99999 markers never win.
            if (this.returnPeriods[i] != null && eventIndex < this.returnPeriods[i].Length && this.returnPeriods[i][eventIndex] > max)
            {
                max = this.returnPeriods[i][eventIndex];
                durationIndex = i;
            }
        }
        return max;
    }

    private bool CheckCancelled()
    {
        return this.IsCancelled;
    }

    /// <summary>
    /// Any row whose cell cannot be converted, such as a DBNull left by peak collection, makes the
    /// whole column unusable. Because values is allocated before the loop, the out array is never
    /// null.
    /// </summary>
    private bool TryGetColumnValues(int column, out double[] values)
    {
        values = new double[this.eventTable.Rows.Count];
        try
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Convert.ToDouble(this.eventTable.Rows[i].ItemArray[column]);
            }
            return true;
        }
        catch
        {
            return false;
        }
    }
}
