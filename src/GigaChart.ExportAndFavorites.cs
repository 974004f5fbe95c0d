/*
 * Renders a saved or active chart to an image at export size, under temporary styling that is
 * undone afterwards. It also regrids rainfall and other time series onto fixed intervals and links
 * scatter-plot points with rows of the event grid. Before leaving, it asks about unsaved files and
 * events, and it reloads the favorites list while selection events are suppressed.
 * IsSelectionSuppressed is shared state: the loaders set it, and dgvEvents_SelectionChanged reads
 * it so a reload does not act as a user selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.EventArg;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
    /// <summary>
    /// Returns null with errorText empty when graphObject or its TopPage is null. A name equal to
    /// UnitsLabel(), compared case-insensitively after trimming, means the active slot; any other
    /// name is looked up among the favorites. An unknown name gives a localized error and null.
    /// </summary>
    public Image RenderChartImage(string name, GraphObject graphObject, out string errorText)
    {
        errorText = null;
        Image image = null;
        bool loaded;
        StringBuilder errors = new StringBuilder();
        if (graphObject != null && graphObject.TopPage != null)
        {
            Gigasoft.ProEssentials.Pesgo chart = null;
            GraphFavorite slot = null;
            if (AppHelpers.EqualsIgnoreCaseTrimmed(name, UnitsLabel()))
            {
                slot = ActiveSlot;
            }
            else if (mainForm.GetGraphFavorites().ContainsKey(name))
            {
                mainForm.GetGraphFavorites().TryGetValue(name, out slot);
            }
            if (slot == null)
            {
                errorText = string.Format(Localizer2.GetLocalizedString("5250"), name);
                return null;
            }
            chart = GetGraphForSlot(slot);
            // Records each subset's original line type as it is swapped for export, so the finally
            // block can put it back.
            Dictionary<int, LineType> lineTypes = new Dictionary<int, LineType>();
            // Saved here because the finally block restores the font size from this value rather
            // than a fixed default.
            FontSize fontSize = chart.PeFont.FontSize;
            string fontName = graphObject.GetFontFamilyName();
            try
            {
                isFavoriteModified = true;
                chart.Dock = DockStyle.None;
                Size size = graphObject.GetPreferredSize();
                chart.Size = size;
                // Taken from the export font height and applied by ApplyExportStyle as the global
                // size. RestorePlotStyle sets it back to 1.
                ScaleFactor = graphObject.GetFontHeight();
                if (AppHelpers.EqualsIgnoreCaseTrimmed(name, UnitsLabel()))
                {
                    loaded = ApplySnapshot(ActiveSlot, errors);
                }
                else
                {
                    // Loading a favorite replaces slot through the out parameter, so the stage
                    // checks below and in the finally block use the loaded favorite.
                    loaded = TryLoadFunctionSnapshot(name, errors, out slot);
                }
                if (loaded)
                {
                    ApplyExportStyle(chart, fontName);
                    SwapSubsetLineTypes(chart, lineTypes);
                    chart.PeFunction.ReinitializeResetImage();
                    chart.Refresh();
                    // The stage picks the redraw. The default stage redraws fully; Value1 redraws
                    // through the renderer when there is one; Value2 redraws the exceedance
                    // annotations when that plot exists.
                    if (slot.Stage == default(ProcessStage))
                    {
                        Redraw(true);
                    }
                    else if (Renderer != null && slot.Stage == ProcessStage.Value1)
                    {
                        Renderer.DrawChart(true, false);
                    }
                    else if (slot.Stage == ProcessStage.Value2 && exceedancePlot != null)
                    {
                        exceedancePlot.RedrawAnnotations();
                    }
                    try
                    {
                        image = chart.PeFunction.Image.BitmapToImage(size.Width, size.Height);
                    }
                    catch
                    {
                        // If direct conversion throws, the bitmap goes through the clipboard
                        // instead. The clipboard is cleared afterwards, so anything the user had
                        // there is gone.
                        chart.PeFunction.Image.BitmapToClipboard(size.Width, size.Height);
                        image = Clipboard.GetImage();
                        Clipboard.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                errors.AppendLine(ex.Message);
                errors.AppendLine(ex.StackTrace);
            }
            finally
            {
                // Runs even after a failure, so the chart always returns to screen style. It then
                // redraws by stage with false, the same choice of redraw as above.
                isFavoriteModified = false;
                RestorePlotStyle(chart, fontSize, lineTypes);
                if (slot.Stage == default(ProcessStage))
                {
                    Redraw(false);
                }
                else if (slot.Stage == ProcessStage.Value2)
                {
                    exceedancePlot.RedrawAnnotations();
                }
                else if (Renderer != null)
                {
                    Renderer.DrawChart(false, false);
                }
            }
            // errorText is set only when something was written; a null image with no message
            // leaves it null.
            if (errors.Length > 0)
            {
                errorText = errors.ToString();
            }
            return image;
        }
        return null;
    }

    /// <summary>
    /// Puts back fixed on-screen values, not values read before export. Only the font size and the
    /// swapped line types come from saved state, so a change to the on-screen defaults elsewhere
    /// must also be made here.
    /// </summary>
    private void RestorePlotStyle(Gigasoft.ProEssentials.Pesgo chart, FontSize fontSize, Dictionary<int, LineType> lineTypes)
    {
        chart.Dock = DockStyle.Fill;
        ScaleFactor = 1f;
        ApplyFontDefaults(chart);
        chart.PeFont.SizeTitleCntl = 1f;
        chart.PeFont.FontSize = fontSize;
        chart.PePlot.PointSize = PointSize.Medium;
        chart.PeFont.LineAnnotationTextSize = 75;
        chart.PeFont.SizeAxisLabelCntl = 1f;
        chart.PeFont.SizeLegendCntl = 1f;
        chart.PeFont.SizeGridNumberCntl = 1f;
        chart.PeFont.AxesAnnotationTextSize = 75;
        chart.PeFont.MainTitle.Bold = false;
        chart.PeColor.GraphForeground = Color.FromArgb(255, 128, 128, 128);
        chart.PeColor.GridLineColor = Color.LightGray;
        // Restores only the subsets that SwapSubsetLineTypes recorded; all other subsets were
        // never changed.
        foreach (KeyValuePair<int, LineType> item in lineTypes)
        {
            chart.PePlot.SubsetLineTypes[item.Key] = item.Value;
        }
        chart.Refresh();
    }

    /// <summary>
    /// Each subset whose line type is one of six listed values gets the paired value, and its
    /// original is stored by subset index. Other subsets are neither changed nor recorded. The
    /// continue after each swap stops a second match: a subset at 12 becomes 0 and would otherwise
    /// be turned into 9 by the next test. Dictionary.Add throws on a repeated key, so the
    /// dictionary must start empty.
    /// </summary>
    private void SwapSubsetLineTypes(Gigasoft.ProEssentials.Pesgo chart, Dictionary<int, LineType> lineTypes)
    {
        for (int i = 0; i < chart.PeData.Subsets; i++)
        {
            if (chart.PePlot.SubsetLineTypes[i] == (LineType)12)
            {
                chart.PePlot.SubsetLineTypes[i] = (LineType)0;
                lineTypes.Add(i, (LineType)12);
                continue;
            }
            if (chart.PePlot.SubsetLineTypes[i] == (LineType)0)
            {
                chart.PePlot.SubsetLineTypes[i] = (LineType)9;
                lineTypes.Add(i, (LineType)0);
                continue;
            }
            if (chart.PePlot.SubsetLineTypes[i] == (LineType)1)
            {
                chart.PePlot.SubsetLineTypes[i] = (LineType)16;
                lineTypes.Add(i, (LineType)1);
                continue;
            }
            if (chart.PePlot.SubsetLineTypes[i] == (LineType)2)
            {
                chart.PePlot.SubsetLineTypes[i] = (LineType)17;
                lineTypes.Add(i, (LineType)2);
                continue;
            }
            if (chart.PePlot.SubsetLineTypes[i] == (LineType)3)
            {
                chart.PePlot.SubsetLineTypes[i] = (LineType)18;
                lineTypes.Add(i, (LineType)3);
                continue;
            }
            if (chart.PePlot.SubsetLineTypes[i] == (LineType)4)
            {
                chart.PePlot.SubsetLineTypes[i] = (LineType)19;
                lineTypes.Add(i, (LineType)4);
            }
        }
    }

    private void ApplyExportStyle(Gigasoft.ProEssentials.Pesgo chart, string fontName)
    {
        // Scales all text by ScaleFactor. The part sizes, 1.268 and 1.1 and annotation sizes of
        // 110, are larger than the screen values of 1 and 75 that RestorePlotStyle puts back.
        chart.PeFont.SizeGlobalCntl = ScaleFactor;
        chart.PeFont.SizeTitleCntl = 1.268f;
        chart.PePlot.PointSize = PointSize.Small;
        chart.PeFont.LineAnnotationTextSize = 110;
        chart.PeFont.SizeAxisLabelCntl = 1.1f;
        chart.PeFont.SizeLegendCntl = 1.1f;
        chart.PeFont.SizeGridNumberCntl = 1.1f;
        chart.PeFont.AxesAnnotationTextSize = 110;
        chart.PeFont.Label.Font = fontName;
        chart.PeFont.MainTitle.Font = fontName;
        chart.PeFont.MainTitle.Bold = true;
        chart.PeFont.SubTitle.Font = fontName;
        chart.PeColor.GraphForeground = Color.Black;
    }

    public static void AccumulateRainfallSeries(TimeSeriesType series, int interval, TimeSeriesType reference, FunctionType function, bool extendOutside)
    {
        try
        {
            // A function that is not rainfall is only resampled to the interval, or merged onto
            // the reference times when the interval is 0 or less.
            if (!function.IsRainfall)
            {
                if (interval > 0)
                {
                    series.ResampleToInterval(interval);
                }
                else
                {
                    series.Merge(reference, extendOutside);
                }
                return;
            }
            bool isDepth = true;
            // Empty units, in/hr and the two localized unit strings are treated as rates, so their
            // values are time-averaged. Any other unit is treated as a depth and summed.
            if (function.UnitsAre("") || function.UnitsAre("in/hr") || function.UnitsAre(Localizer2.GetLocalizedString("2783")) || function.UnitsAre(Localizer2.GetLocalizedString("6367")))
            {
                isDepth = false;
            }
            if (series != null && series.Time != null)
            {
                series.AppendZeroPoint();
                List<DateTime> times = new List<DateTime>();
                int i;
                if (interval == 0)
                {
                    times.AddRange(reference.Time);
                }
                else
                {
                    DateTime start = series.Time[0];
                    int hour = start.Hour;
                    int minute = start.Minute;
                    start = new DateTime(start.Year, start.Month, start.Day);
                    if (minute > 0)
                    {
                        // Rounds the first sample's minute up to a multiple of the interval. With
                        // interval 15, 08:07 gives 08:15, 08:15 stays 08:15, and 08:50 gives 60
                        // minutes, which AddMinutes turns into 09:00. Minute 0 is kept.
                        minute = (minute - 1) / interval * interval + interval;
                    }
                    start = start.AddMinutes((double)(minute + hour * 60));
                    DateTime last = series.Time[series.Time.Length - 1];
                    TimeSpan span = last - start;
                    // Takes the ceiling of the span over the interval. From 08:15 to a last sample
                    // at 09:20 is 65 minutes: 65 / 15 gives 4, and 60 < 65 raises it to 5, so the
                    // grid runs 08:15 to 09:30 in 6 points.
                    int steps = (int)(span.TotalMinutes / (double)interval);
                    if ((double)(steps * interval) < span.TotalMinutes)
                    {
                        steps++;
                    }
                    times.Add(start);
                    for (i = 0; i < steps; i++)
                    {
                        start = start.AddMinutes(interval);
                        times.Add(start);
                    }
                }
                DateTime firstTime = times[0];
                DateTime lastTime = times[times.Count - 1];
                List<float> values = new List<float>();
                // The series overlaps the grid when it starts before the last grid time and ends
                // after the first. A one-point grid takes just the first sample's value.
                if (series.Time != null && series.Time.Length != 0 && !(series.Time[0] >= lastTime) && !(series.Time[series.Time.Length - 1] <= firstTime))
                {
                    if (times.Count <= 1)
                    {
                        values.Add(series.Value[0]);
                    }
                    else
                    {
                        InterpolateIntervalValues(times, values, series, isDepth);
                    }
                }
                else if (extendOutside && series.Time != null && series.Time.Length != 0)
                {
                    // No overlap, and extension is on. A series lying after the grid keeps zeros
                    // on the grid followed by its own samples. A series lying before the grid
                    // keeps its samples followed by the reference times set to zero.
                    if (series.Time[0] >= lastTime)
                    {
                        for (i = 0; i < times.Count; i++)
                        {
                            values.Add(0f);
                        }
                        times.AddRange(series.Time);
                        values.AddRange(series.Value);
                    }
                    else
                    {
                        times.Clear();
                        times.AddRange(series.Time);
                        values.AddRange(series.Value);
                        times.AddRange(reference.Time);
                        for (i = 0; i < reference.Time.Length; i++)
                        {
                            values.Add(0f);
                        }
                    }
                }
                else
                {
                    // No overlap and no extension leaves every grid time at zero.
                    for (i = 0; i < times.Count; i++)
                    {
                        values.Add(0f);
                    }
                }
                series.SetData(times, values, true);
            }
        }
        catch (Exception ex)
        {
            // Errors are shown, not thrown, so the series may already have had its zero point
            // appended.
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// For each grid interval it appends one value, keyed to the interval's start time. A depth
    /// gets its sample values summed, prorated where a sample step crosses an interval edge; a rate
    /// gets its time-weighted mean. A sample's value is taken to cover the step up to the next
    /// sample. It needs at least two grid times and a non-empty series. A temporary grid point one
    /// step past the end gives the last interval an end, and it is removed before returning.
    /// </summary>
    internal static void InterpolateIntervalValues(List<DateTime> times, List<float> values, TimeSeriesType series, bool isDepth)
    {
        DateTime lastTime = times[times.Count - 1];
        DateTime previousTime = times[times.Count - 2];
        TimeSpan span = lastTime - previousTime;
        times.Add(lastTime.Add(span));
        int length = series.Time.Length;
        DateTime intervalEnd = times[0];
        DateTime seriesStart = series.Time[0];
        int index = 0;
        // Every grid time earlier than the first sample gets 0. With grid 08:00, 08:15 and 08:30
        // and a first sample at 08:20, the first two get 0 and work starts at 08:30.
        while (seriesStart > intervalEnd)
        {
            values.Add(0f);
            index++;
            intervalEnd = times[index];
        }
        intervalEnd = times[index];
        int startIndex = 0;
        int startNext = 0;
        int endIndex = 0;
        int endNext = 0;
        while (true)
        {
            DateTime intervalStart = intervalEnd;
            intervalEnd = times[index + 1];
            int i;
            for (i = startIndex; i < length; i++)
            {
                DateTime time = series.Time[i];
                // A sample exactly at the interval start begins the step, unless it is the last
                // sample. The last sample adds a value only when it is positive, and the scan then
                // runs off the end.
                if (time == intervalStart)
                {
                    if (i != length - 1)
                    {
                        startIndex = i;
                        startNext = i + 1;
                        break;
                    }
                    if (series.Value[i] > 0f)
                    {
                        span = times[index + 1] - times[index];
                        double lastValue = GetLastIntervalValue(series, isDepth, span.TotalHours);
                        values.Add((float)lastValue);
                    }
                }
                else if (time > intervalStart)
                {
                    // The first sample after the interval start means the step began at the
                    // previous sample; at index 0 there is none, so that sample is used.
                    if (i > 0)
                    {
                        startIndex = i - 1;
                    }
                    else
                    {
                        startIndex = i;
                    }
                    startNext = i;
                    break;
                }
            }
            // No sample at or after the interval start means all remaining intervals are 0.
            if (i >= length)
            {
                for (index = values.Count; index < times.Count; index++)
                {
                    values.Add(0f);
                }
                break;
            }
            for (i = startIndex; i < length; i++)
            {
                DateTime time = series.Time[i];
                if (time == intervalEnd)
                {
                    endIndex = i;
                    endNext = i + 1;
                    // An exact match on the last sample has no next sample, so the end step
                    // collapses onto that sample.
                    if (endNext == length)
                    {
                        endNext = endIndex;
                    }
                    break;
                }
                if (time > intervalEnd)
                {
                    if (i > 0)
                    {
                        endIndex = i - 1;
                    }
                    else
                    {
                        endIndex = 0;
                    }
                    endNext = i;
                    break;
                }
            }
            // The series ends inside this interval, so ComputeTrailingValue closes it and every
            // later interval gets 0.
            if (i >= length)
            {
                span = times[index + 1] - times[index];
                double trailing = ComputeTrailingValue(series, intervalStart, startIndex, startNext, series.Value[startIndex], isDepth, span.TotalHours);
                values.Add((float)trailing);
                for (index = values.Count; index < times.Count; index++)
                {
                    values.Add(0f);
                }
                break;
            }
            DateTime stepStart = series.Time[startIndex];
            DateTime stepEnd = series.Time[startNext];
            span = stepEnd - stepStart;
            TimeSpan portion = stepEnd - intervalStart;
            double total = 0.0;
            float startValue = series.Value[startIndex];
            // The whole interval lies inside one sample step. A depth is prorated by interval
            // length over step length, so a 1.2 step over 60 minutes gives 0.3 to a 15-minute
            // interval. A rate takes the step's value as it is.
            if (startIndex == endIndex && startNext == endNext)
            {
                portion = times[index + 1] - times[index];
                if (isDepth)
                {
                    double value;
                    if (span.TotalSeconds > 0.0)
                    {
                        value = startValue * portion.TotalSeconds / span.TotalSeconds;
                    }
                    else
                    {
                        value = startValue;
                    }
                    values.Add((float)value);
                }
                else
                {
                    values.Add(startValue);
                }
            }
            else if (isDepth)
            {
                if (span.TotalSeconds > 0.0)
                {
                    total += startValue * portion.TotalSeconds / span.TotalSeconds;
                }
                else
                {
                    total += startValue;
                }
                for (i = startNext; i <= endIndex - 1; i++)
                {
                    total += series.Value[i];
                }
                stepStart = series.Time[endIndex];
                span = series.Time[endNext] - stepStart;
                if (span.TotalSeconds > 0.0)
                {
                    portion = intervalEnd - stepStart;
                    total += series.Value[endIndex] * portion.TotalSeconds / span.TotalSeconds;
                }
                values.Add((float)total);
            }
            else
            {
                // Weights each value by the hours it covers inside the interval and divides by the
                // interval's hours. The same example gives (0.6 * 0.25 + 0.4 * 0.25) / 0.5 = 0.5.
                total += startValue * portion.TotalHours;
                for (i = startNext; i < endIndex; i++)
                {
                    stepStart = series.Time[i];
                    span = series.Time[i + 1] - stepStart;
                    total += series.Value[i] * span.TotalHours;
                }
                stepStart = series.Time[endIndex];
                portion = intervalEnd - stepStart;
                total += series.Value[endIndex] * portion.TotalHours;
                span = times[index + 1] - times[index];
                total /= span.TotalHours;
                values.Add((float)total);
            }
            index++;
            // Stops when no grid point follows the current one, which the temporary end point
            // guarantees.
            if (index >= times.Count - 1)
            {
                break;
            }
        }
        int lastIndex = times.Count - 1;
        // Removes the temporary grid point, and the value at its position if one was added.
        times.RemoveAt(lastIndex);
        if (lastIndex < values.Count)
        {
            values.RemoveAt(lastIndex);
        }
    }

    /// <summary>
    /// For a depth it returns the last sample as it is. For a rate it spreads the last value over
    /// its preceding step and then over the interval: 2.0 after a 0.5 h step, in a 0.25 h interval,
    /// gives 4.0. The rate case needs two samples.
    /// </summary>
    private static double GetLastIntervalValue(TimeSeriesType series, bool isDepth, double intervalHours)
    {
        int last = series.Time.Length - 1;
        double lastValue = series.Value[last];
        double result;
        if (isDepth)
        {
            result = lastValue;
        }
        else
        {
            TimeSpan timeSpan = series.Time[last] - series.Time[last - 1];
            result = lastValue * timeSpan.TotalHours;
            result /= intervalHours;
        }
        return result;
    }

    /// <summary>
    /// For a depth it returns the prorated first step plus every later sample value. For a rate it
    /// sums value times hours only up to the last sample, which has no following step, then divides
    /// by the full interval hours, so time after the series ends counts as zero.
    /// </summary>
    private static double ComputeTrailingValue(TimeSeriesType series, DateTime intervalStart, int startIndex, int startNext, float startValue, bool isDepth, double intervalHours)
    {
        DateTime stepStart = series.Time[startIndex];
        DateTime stepEnd = series.Time[startNext];
        TimeSpan span = stepEnd - stepStart;
        TimeSpan portion = stepEnd - intervalStart;
        double total = startValue;
        if (isDepth)
        {
            double sum = total * portion.TotalSeconds / span.TotalSeconds;
            for (int i = startNext; i < series.Value.Length; i++)
            {
                sum += series.Value[i];
            }
            return sum;
        }
        total *= portion.TotalHours;
        for (int j = startNext; j < series.Value.Length - 1; j++)
        {
            stepStart = series.Time[j];
            span = series.Time[j + 1] - stepStart;
            total += series.Value[j] * span.TotalHours;
        }
        total /= intervalHours;
        return total;
    }

    internal static float GetAnnotationTextSize(Gigasoft.ProEssentials.Pesgo chart, float scale)
    {
        float factor;
        float baseSize;
        // Base size in points is Large 11, Medium 9.5 and otherwise 8.
        if (chart.PeFont.FontSize == Gigasoft.ProEssentials.Enums.FontSize.Large)
        {
            baseSize = 11f;
        }
        else if (chart.PeFont.FontSize == Gigasoft.ProEssentials.Enums.FontSize.Medium)
        {
            baseSize = 9.5f;
        }
        else
        {
            baseSize = 8f;
        }
        if (AppHelpers.ScalingEnabled && scale > 1f)
        {
            // When scaling is on, a scale above 1 is taken relative to AppHelpers.baseScale;
            // otherwise the scale is used directly.
            factor = scale / AppHelpers.baseScale;
        }
        else
        {
            factor = scale;
        }
        // GraphAnnotationTextSize is a percentage: Medium at scale 1 with 75 gives 9.5 * 0.75 =
        // 7.125.
        return baseSize * factor * (float)(int)chart.PeFont.GraphAnnotationTextSize / 100f;
    }

    private void ncommand_58_Click(object sender, CommandEventArgs e)
    {
        // Flips the sender's check mark, then stores it under a setting name chosen by which
        // command was clicked. Save maps to Show5EnvelopeSetting, Delete to ShowEnvelopeSetting,
        // Rename to Show15EnvelopeSetting, Copy to Show20EnvelopeSetting, and any other sender to
        // Show30EnvelopeSetting.
        NCommand command = (NCommand)sender;
        command.Checked = !command.Checked;
        string text;
        if (command != CommandFavoriteSave)
        {
            if (command != CommandFavoriteDelete)
            {
                if (command != CommandFavoriteRename)
                {
                    if (command != CommandFavoriteCopy)
                    {
                        text = Show30EnvelopeSetting;
                    }
                    else
                    {
                        text = Show20EnvelopeSetting;
                    }
                }
                else
                {
                    text = Show15EnvelopeSetting;
                }
            }
            else
            {
                text = ShowEnvelopeSetting;
            }
        }
        else
        {
            text = Show5EnvelopeSetting;
        }
        AppHelpers.WriteRegistryObject(GraphSection, ScatterPlotName, text, command.Checked);
        if (Renderer != null)
        {
            Renderer.DrawChart(false, false);
        }
    }

    private void ncommand_52_Click(object sender, CommandEventArgs e)
    {
        ToggleErrorFlag();
        if (Renderer != null)
        {
            Renderer.DrawChart(false, false);
        }
    }

    internal void ToggleErrorFlag()
    {
        // Both commands are given the new value, so their check marks always agree with the flag.
        isDeriveEnabled = !isDeriveEnabled;
        CommandFavoriteNew.Checked = isDeriveEnabled;
        errFn.refreshCommand.Checked = isDeriveEnabled;
    }

    internal void HideErrorLabel()
    {
        if (lblError.Visible)
        {
            // Refreshes only when the label was showing, so a call with it hidden costs nothing.
            lblError.Visible = false;
            Refresh();
        }
    }

    internal void ShowErrorMessage(string message)
    {
        // Hides all three charts so only the message shows, then centres the label in pnlMain at
        // its current size.
        SecondaryChart.Visible = false;
        Graph.Visible = false;
        graphScatter.Visible = false;
        lblError.Text = message;
        lblError.Visible = true;
        int x = (pnlMain.Width - lblError.Width) / 2;
        int y = (pnlMain.Height - lblError.Height) / 2;
        lblError.Location = new Point(x, y);
        // Clears the favorites selection and the remembered index together so the two stay in
        // step.
        gcontrol7_0.SelectedIndex(-1);
        lastSelectedIndex = -1;
    }

    private void dgvEvents_SelectionChanged(object sender, EventArgs e)
    {
        // Ignored while the favorites list is being reloaded.
        if (IsSelectionSuppressed)
        {
            return;
        }
        try
        {
            if (dgvEvents.HasSelectedRows() && IsScatterTabSelected())
            {
                // On the scatter tab the selection is copied by name to the events manager's grid.
                // Its own selection handling is switched off meanwhile, so the copy does not come
                // back here, and then the scatter plot is redrawn.
                Dictionary<string, int> selection = GetSelectedNameIndices(dgvEvents);
                EventsManager.SetSuppressSelection(true);
                ApplySelectionByNames(EventsManager.dgvEvents, selection);
                EventsManager.SetSuppressSelection(false);
                RefreshScatterPlot(false);
            }
            else
            {
                if (CommandFavoriteReset.Checked)
                {
                    RefreshChartIfActive();
                }
                // A single selected row is passed on by its first cell's text.
                if (dgvEvents.HasSingleSelectedRow())
                {
                    EventsManager.SelectEventRow(null, dgvEvents.SelectedRows[0].Cells[0].Value.ToString(), true);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void graphScatter_MouseUp_1(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right && dgvEvents.Visible && dgvEvents.HasSelectedRows())
        {
            // Clearing the selection raises SelectionChanged, which handles the cleared state.
            dgvEvents.ClearSelection();
        }
    }

    private void graphScatter_PeDataHotSpot(object sender, DataHotSpotEventArgs e)
    {
        if (!IsScatterTabSelected()) return;

        try
        {
            if (Renderer != null && Renderer.IsEventAggregate())
            {
                // Acts only on the scatter tab with an event-aggregate renderer. It reads the
                // clicked point's x and y and its subset label.
                float x = graphScatter.PeData.X[e.SubsetIndex, e.PointIndex];
                float y = graphScatter.PeData.Y[e.SubsetIndex, e.PointIndex];
                string columnValue = graphScatter.PeString.SubsetLabels[e.SubsetIndex];

                // With PropertiesCommand checked, any subset past the first is matched on the
                // first subset's y value at the same point.
                if (e.SubsetIndex > 0 && PropertiesCommand.Checked)
                {
                    y = graphScatter.PeData.Y[0, e.PointIndex];
                }

                // Used when no tagged column matches. Observed data looks for an x column tagged
                // with the label plus "(obs)" or " (obs)".
                int xColumnIndex = 4;
                int yColumnIndex = 5;
                if (Renderer.IsObserved())
                {
                    string obsXLabel = columnValue + "(obs)";
                    string obsXLabel2 = columnValue + " (obs)";
                    for (int i = 3; i < dgvEvents.Columns.Count; i++)
                    {
                        if (dgvEvents.Columns[i].Tag != null)
                        {
                            string valueLabel = dgvEvents.Columns[i].Tag.ToString();
                            if (valueLabel == obsXLabel || valueLabel == obsXLabel2)
                            {
                                xColumnIndex = i;
                                break;
                            }
                        }
                    }
                }

                //find the y index
                for (int i = 3; i < dgvEvents.Columns.Count; i++)
                {
                    if (dgvEvents.Columns[i].Tag != null)
                    {
                        string valueLabel = dgvEvents.Columns[i].Tag.ToString();
                        if (valueLabel == columnValue)
                        {
                            yColumnIndex = i;
                            break;
                        }
                    }
                }

                SelectMatchingEventRow(x, xColumnIndex, y, yColumnIndex);
            }
        }
        catch (Exception ex)
        {
            // Errors from a hover are written to the console only, so no dialog appears.
            Console.Write(ex.ToString());
        }
    }

    private void SelectMatchingEventRow(float xValue, int xColumn, float yValue, int yColumn)
    {
        try
        {
            if (xColumn < dgvEvents.Columns.Count && yColumn < dgvEvents.Columns.Count)
            {
                // Clears first and stops at the first row whose two cells equal both values
                // exactly, so at most one row is selected.
                dgvEvents.ClearSelection();
                for (int i = 0; i < dgvEvents.Rows.Count; i++)
                {
                    float cellX = AppHelpers.ToFloatOrZero(dgvEvents.Rows[i].Cells[xColumn].Value);
                    float cellY = AppHelpers.ToFloatOrZero(dgvEvents.Rows[i].Cells[yColumn].Value);
                    if (cellX == xValue && cellY == yValue)
                    {
                        dgvEvents.Rows[i].Selected = true;
                        int offset = i - dgvEvents.FirstDisplayedScrollingRowIndex;
                        if (offset < 0)
                        {
                            dgvEvents.FirstDisplayedScrollingRowIndex = i;
                        }
                        else
                        {
                            // A row above the view becomes the first shown row. For a row below
                            // it, take first 10, 20 shown and row 35: the offset is 25 - 20 = 5,
                            // the new first row is 16, and row 35 becomes the last visible row.
                            offset -= dgvEvents.DisplayedRowCount(false);
                            if (offset >= 0)
                            {
                                offset = dgvEvents.FirstDisplayedScrollingRowIndex + offset + 1;
                                dgvEvents.FirstDisplayedScrollingRowIndex = offset;
                            }
                        }
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    public bool ConfirmPendingChanges(bool allowCancel)
    {
        try
        {
            // Returns true when there are no files, so closing goes ahead.
            if (fileTree.Nodes.Count == 0)
            {
                return true;
            }
            List<FileType> files = new List<FileType>();
            foreach (TreeNode node in fileTree.Nodes)
            {
                // Only nodes marked with the changed-file image count, and of those only files
                // with a path or the one named "Pattern".
                if (!(node.ImageKey == ChangedFileImage))
                {
                    continue;
                }
                FileType fileType = node.Tag as FileType;
                if (fileType != null && (!string.IsNullOrEmpty(fileType.FilePath) || fileType.Name == "Pattern"))
                {
                    files.Add(fileType);
                }
            }
            if (files.Count > 0)
            {
                ProjectFile.ShowLayerConfirmDialog(out int result, allowCancel, files);
                // Result 0 brings the graph or its tab forward and returns false; result 2 returns
                // false; any other result moves on to the events.
                if (result == 0)
                {
                    if (mainForm.draggableTab3.Visible)
                    {
                        mainForm.Graph.Focus();
                    }
                    else
                    {
                        mainForm.draggableTab3.Activate();
                    }
                    return false;
                }
                if (result == 2)
                {
                    return false;
                }
            }
            if (EventsManager.HasChanges() && EventsManager.EventCount() > 0)
            {
                ProjectFile.ShowRemoveLayersDialog(out int result2, allowCancel);
                // Result 0 saves the events and stops if saving fails; result 2 stops; any other
                // result goes on without saving.
                if (result2 == 0)
                {
                    if (!EventsManager.SaveEvents(false))
                    {
                        return false;
                    }
                }
                else if (result2 == 2)
                {
                    return false;
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        // Reached only after an exception, so a failure counts as not confirmed.
        return false;
    }

    private void dgvEvents_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        if (e.ColumnIndex >= 0 && e.ColumnIndex < dgvEvents.Columns.Count)
        {
            DataGridViewColumn dataGridViewColumn = dgvEvents.Columns[e.ColumnIndex];
            // A column not yet sorted starts descending, except the first two columns, which start
            // ascending. After that each click reverses the current order.
            if (dataGridViewColumn.HeaderCell.SortGlyphDirection == SortOrder.None)
            {
                if (e.ColumnIndex > 1)
                {
                    dgvEvents.Sort(dataGridViewColumn, ListSortDirection.Descending);
                }
                else
                {
                    dgvEvents.Sort(dataGridViewColumn, ListSortDirection.Ascending);
                }
            }
            else if (dataGridViewColumn.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
            {
                dgvEvents.Sort(dataGridViewColumn, ListSortDirection.Descending);
            }
            else if (dataGridViewColumn.HeaderCell.SortGlyphDirection == SortOrder.Descending)
            {
                dgvEvents.Sort(dataGridViewColumn, ListSortDirection.Ascending);
            }
        }
    }

    private void OnSaveAllClick(object sender, CommandEventArgs e)
    {
        mainForm.SetToolsBrowserVisible(true, true, true);
    }

    internal void ReloadFavorites()
    {
        if (mainForm != null && mainForm.GetGraphFavorites() != null)
        {
            // The earlier suppression state is kept and restored in the finally block, so a call
            // from LoadFavoriteByName, which has already set it true, stays suppressed.
            bool wasSuppressed = IsSelectionSuppressed;
            try
            {
                IsSelectionSuppressed = true;
                gcontrol7_0.items.Clear();
                lastSelectedIndex = -1;
                if (mainForm.GetGraphFavorites() != null)
                {
                    List<BaseFavorite> favorites = new List<BaseFavorite>();
                    foreach (GraphFavorite value in mainForm.GetGraphFavorites().Values)
                    {
                        favorites.Add(value);
                    }
                    // Only the values are loaded; the dictionary keys are not passed.
                    gcontrol7_0.LoadFavorites(favorites);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            finally
            {
                IsSelectionSuppressed = wasSuppressed;
            }
        }
    }

    internal void LoadFavoriteByName(string name)
    {
        try
        {
            // Choosing the name is suppressed too, so it does not act as a user selection. The
            // finally block then sets suppression to false whatever it was before, unlike
            // ReloadFavorites, which restores the earlier state.
            IsSelectionSuppressed = true;
            ReloadFavorites();
            gcontrol7_0.ApplyText(name);
            IsSelectionSuppressed = false;
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        finally
        {
            IsSelectionSuppressed = false;
        }
    }

}
