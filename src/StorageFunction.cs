/*
 * Estimates the storage volume needed so that flow from a selected time series, within the graph's
 * visible date range, stays at or below a user-entered maximum outflow. Edits to the maximum
 * outflow or initial storage are written to the registry and ask the graph to refresh;
 * UpdateStorageCalculation then picks the series through TryGetSelectedSeries, picks a volume
 * factor through TryGetVolumeUnits, clips the series, and lets ComputeRetainedSeries fill
 * ExcessSeries, RetainedSeries and storageNote before the result text and annotations are built.
 * The series list and the graph's file tree drive each other's selection, and
 * suppressSelectionEvents stops programmatic selections from echoing back to the tree.
 */
using Nevron.UI.WinForm.Controls;
using System.Collections.Generic;
using System.Windows.Forms;

public partial class StorageFunction : UserControl
{
    /// <summary>
    /// Registry value name shared by LoadSavedLimits and txtMaxFlow_TextChanged, which spells the
    /// same name as a literal.
    /// </summary>
    private const string MaxOutflowKey = "Max Outflow";

    private const string InitialStorageKey = "Initial Storage";

    private FormMain formMain;

    /// <summary>
    /// Set to true only around programmatic SelectedIndex changes so cmbList_SelectedIndexChanged
    /// does not push the selection back to the tree.
    /// </summary>
    private bool suppressSelectionEvents;

    /// <summary>
    /// The inflow points for the single event that ComputeRetainedSeries found. It is left without
    /// points when no storage is needed or the iteration did not converge, and that empty state is
    /// what UpdateStorageCalculation tests.
    /// </summary>
    internal PCSWMM.TimeSeriesType ExcessSeries;

    /// <summary>
    /// Modeled outflow with the same time points as ExcessSeries. It is only assigned together with
    /// ExcessSeries on convergence, so ComputeStorageVolume can index both arrays in step.
    /// </summary>
    internal PCSWMM.TimeSeriesType RetainedSeries;

    /// <summary>
    /// Reason text set by ComputeRetainedSeries when no storage figure is produced; null after a
    /// normal run.
    /// </summary>
    private string storageNote;

    public StorageFunction()
    {
        this.InitializeComponent();
        // Placeholder unit text is cleared here; UpdateStorageCalculation fills both unit labels
        // once a series and its units are known.
        this.lblUnits.Text = null;
        this.lblFlowUnits.Text = null;
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        // Max outflow and initial storage use different key filters, integer and decimal, supplied
        // by AppHelpers.
        this.txtMaxFlow.KeyPress += new System.Windows.Forms.KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtInitStorage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtMaxFlow.TextChanged += new System.EventHandler(this.txtMaxFlow_TextChanged);
        this.txtInitStorage.TextChanged += new System.EventHandler(this.txtInitStorage_TextChanged);
        this.SizeChanged += new System.EventHandler(this.StorageFunction_SizeChanged);
        // The list control exposes subscription as a method call rather than an event.
        this.cmbList.SelectedIndexChanged(new System.EventHandler(this.cmbList_SelectedIndexChanged));
        // Taken after the TextChanged handlers are wired; those handlers test formMain for null,
        // so edits made before this point do nothing.
        this.formMain = AppContext.MainForm;
        this.RefreshLabelLayout();
        Control control = HelpButton.AttachTo(this, 26);
        // Keeps the attached help button pinned to the right edge whenever the control is resized.
        this.SizeChanged += delegate (object sender, System.EventArgs e)
        {
            control.Location = new System.Drawing.Point(base.Width - control.Width, control.Location.Y);
        };
    }

    /// <summary>
    /// Sets localized label texts and then moves controls so that longer translations do not
    /// overlap their input boxes. It may be called again after the language changes.
    /// </summary>
    internal void RefreshLabelLayout()
    {
        this.label19.Text = Localizer2.GetLocalizedString("5398");
        this.lblMaxFlow.Text = Localizer2.GetLocalizedString("5399");
        this.lblTitle.Text = Localizer2.GetLocalizedString("5400");
        // Right edge of the max-flow label plus a 6 pixel gap. In the designer layout 81 + 125 + 6
        // = 212 equals the text box X, so nothing moves; a 140 pixel translation gives 227 and
        // moves the label left by 15 to X 66.
        int offset = this.lblMaxFlow.Location.X + this.lblMaxFlow.Width + 6;
        if (offset > this.txtMaxFlow.Location.X)
        {
            this.lblMaxFlow.Location = new System.Drawing.Point(this.lblMaxFlow.Location.X - (offset - this.txtMaxFlow.Location.X), this.lblMaxFlow.Location.Y);
        }
        // Here the overlap is measured directly: a positive value is how far label19 intrudes on
        // the initial storage box, and the whole input column shifts right by it.
        offset = this.label19.Location.X + this.label19.Width + 6 - this.txtInitStorage.Location.X;
        if (offset > 0)
        {
            this.txtInitStorage.Location = new System.Drawing.Point(this.txtInitStorage.Location.X + offset, this.txtInitStorage.Location.Y);
            this.lblUnits.Location = new System.Drawing.Point(this.lblUnits.Location.X + offset, this.lblUnits.Location.Y);
            // The max-flow label moves with the column so it keeps its place in front of
            // txtMaxFlow after the earlier left shift.
            this.lblMaxFlow.Location = new System.Drawing.Point(this.lblMaxFlow.Location.X + offset, this.lblMaxFlow.Location.Y);
            this.txtMaxFlow.Location = new System.Drawing.Point(this.txtMaxFlow.Location.X + offset, this.txtMaxFlow.Location.Y);
            this.lblFlowUnits.Location = new System.Drawing.Point(this.lblFlowUnits.Location.X + offset, this.lblFlowUnits.Location.Y);
        }
        // When the title text grows past the list, the list's left edge moves right while its
        // right edge stays put.
        offset = this.lblTitle.Bounds.Right + 6;
        if (offset > this.cmbList.Location.X)
        {
            // Width is computed from the old right edge before Location changes; reversing these
            // two steps would also shift the right edge.
            this.cmbList.Width = this.cmbList.Bounds.Right - offset;
            this.cmbList.Location = new System.Drawing.Point(offset, this.cmbList.Location.Y);
        }
    }

    /// <summary>
    /// Stretches the result label to fill the rest of the control with a 2 pixel margin, ignoring
    /// sizes of 10 pixels or less so a tiny control never gets a collapsed label.
    /// </summary>
    private void StorageFunction_SizeChanged(object sender, System.EventArgs e)
    {
        int width = base.Width - this.txtStorage.Location.X - 2;
        if (width > 10)
        {
            this.txtStorage.Width = width;
        }
        int height = base.Height - this.txtStorage.Location.Y - 2;
        if (height > 10)
        {
            this.txtStorage.Height = height;
        }
    }

    public void ClearResults()
    {
        this.lblFnDate.Text = string.Empty;
        this.txtStorage.Text = string.Empty;
    }

    public void ApplyTheme()
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
    }

    /// <summary>
    /// Setting Text raises the TextChanged handlers, so loading writes the parsed values back to
    /// the registry and requests a graph refresh. A missing or unparsable value becomes 0.
    /// </summary>
    public void LoadSavedLimits()
    {
        this.txtMaxFlow.Text = AppHelpers.ParseDoubleOrZero(AppHelpers.ReadRegistryString("Graph", "General", MaxOutflowKey, "0")).ToString();
        this.txtInitStorage.Text = AppHelpers.ParseDoubleOrZero(AppHelpers.ReadRegistryString("Graph", "General", InitialStorageKey, "0")).ToString();
    }

    /// <summary>
    /// Recomputes the storage result for the series selected in the list over the chart's current
    /// display range. Every early exit leaves an explanatory message in txtStorage, written either
    /// here or by the Try helpers.
    /// </summary>
    internal void UpdateStorageCalculation(Gigasoft.ProEssentials.Pesgo pesgo)
    {
        try
        {
            // An existing annotation set triggers a redraw first, before new difference
            // annotations are added further down.
            if (this.formMain.Graph.annotationCount > 0)
            {
                this.formMain.Graph.Redraw(false);
            }
            double maxOutflow = AppHelpers.ParseDoubleOrZero(this.txtMaxFlow.Text);
            // A maximum outflow of 0, which includes empty or unparsable text, shows a prompt
            // instead of computing.
            if (maxOutflow == 0.0)
            {
                this.txtStorage.Text = Localizer2.GetLocalizedString("5404");
            }
            else
            {
                if (!this.TryGetSelectedSeries(out PCSWMM.TimeSeriesType series))
                {
                    return;
                }
                PCSWMM.FunctionType fn = series.Fn;
                double volumeFactor;
                if (!this.TryGetVolumeUnits(fn, out string volumeUnits, out volumeFactor))
                {
                    return;
                }
                System.DateTime start;
                System.DateTime end;
                // Start and end bound the visible range; they are reused both for clipping and for
                // the period text at the end.
                GigaChart.GetDisplayDateRange(pesgo, this.formMain.Graph.gclass65_0, true, false, out start, out end);
                this.lblFnDate.Text = string.Empty;
                double initialStorage = AppHelpers.ParseDoubleOrZero(this.txtInitStorage.Text);
                this.lblFnDate.Text = string.Empty;
                // The copy keeps the original ID so messages and annotations name the source
                // series.
                PCSWMM.TimeSeriesType clippedSeries = new PCSWMM.TimeSeriesType();
                clippedSeries.ID = series.ID;
                bool @checked = true;
                // Copies only the points between start and end; a failed copy reports the series
                // ID instead of a result.
                if (!GigaChart.CopySeriesWithSuffix(series, clippedSeries, start, end, true, ref @checked))
                {
                    this.txtStorage.Text = string.Format(Localizer2.GetLocalizedString("5279"), series.ID);
                }
                else
                {
                    this.ComputeRetainedSeries(clippedSeries, maxOutflow, initialStorage, volumeFactor);
                    this.lblUnits.Text = volumeUnits;
                    this.lblFlowUnits.Text = fn.DataUnits;
                    // No excess points means no event crossed the limit, initial storage already
                    // covers it, or the iteration gave up; storageNote tells the latter two apart
                    // from the first.
                    if (this.ExcessSeries.NumPoints == 0)
                    {
                        string message = string.Format(Localizer2.GetLocalizedString("5407"), maxOutflow, fn.DataUnits, series.ID);
                        if (string.IsNullOrEmpty(this.storageNote))
                        {
                            message += ".";
                        }
                        else
                        {
                            message = message + ": " + this.storageNote;
                        }
                        this.txtStorage.Text = message;
                    }
                    else
                    {
                        // Example: 1234.567 is shown as 1234.57, while values below 100 use the
                        // application's default rounding instead.
                        double storage = this.ComputeStorageVolume(volumeFactor);
                        if (storage < 100.0)
                        {
                            storage = AppHelpers.RoundToDefaultPrecision(storage);
                        }
                        else
                        {
                            storage = System.Math.Round(storage, 2);
                        }
                        this.txtStorage.Text = string.Format(Localizer2.GetLocalizedString("5408"), new object[]
                        {
                            maxOutflow,
                            fn.DataUnits,
                            series.ID,
                            storage,
                            volumeUnits
                        });
                    }
                    // Finds the graph function matching this series' function so the annotations
                    // attach to the right plot; -1 when none matches.
                    int index = this.FindFunctionIndex(this.formMain.Graph.functionTypes, fn);
                    this.formMain.Graph.AddDifferenceAnnotations(index, this.ExcessSeries, this.RetainedSeries);
                    string periodText = string.Format(Localizer2.GetLocalizedString("4656"), AppHelpers.FormatDateTime(start), AppHelpers.FormatDateTime(end));
                    // Picks the most readable span unit: over 72 hours shows days, under 1 hour
                    // shows minutes, otherwise hours, each rounded to 2 decimals.
                    System.TimeSpan timeSpan = end - start;
                    if (timeSpan.TotalHours > 72.0)
                    {
                        periodText += string.Format(Localizer2.GetLocalizedString("4657"), System.Math.Round(timeSpan.TotalDays, 2));
                    }
                    else if (timeSpan.TotalHours < 1.0)
                    {
                        periodText += string.Format(Localizer2.GetLocalizedString("4658"), System.Math.Round(timeSpan.TotalMinutes, 2));
                    }
                    else
                    {
                        periodText += string.Format(Localizer2.GetLocalizedString("4659"), System.Math.Round(timeSpan.TotalHours, 2));
                    }
                    this.lblFnDate.Text = periodText;
                }
            }
        }
        catch (System.Exception ex)
        {
            // Any failure in the calculation is shown to the user with the stack trace appended.
            FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, System.Windows.Forms.MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Integrates excess inflow minus retained outflow with the trapezoid rule. Example with factor
    /// 1: times 0 and 60 s, excess 5 and 7, retained 2 and 4 give (6 - 3) * 60 = 180.
    /// </summary>
    private double ComputeStorageVolume(double volumeFactor)
    {
        double total = 0.0;
        for (int i = 0; i < this.ExcessSeries.Time.Length - 1; i++)
        {
            System.TimeSpan timeSpan = this.ExcessSeries.Time[i + 1] - this.ExcessSeries.Time[i];
            // Averages are taken in float (the series values divided by 2f) before widening to
            // double.
            double outVolume = (double)((this.RetainedSeries.Value[i] + this.RetainedSeries.Value[i + 1]) / 2f) * timeSpan.TotalSeconds * volumeFactor;
            double difference = (double)((this.ExcessSeries.Value[i] + this.ExcessSeries.Value[i + 1]) / 2f) * timeSpan.TotalSeconds * volumeFactor - outVolume;
            total += difference;
        }
        return total;
    }

    /// <summary>
    /// Returns the first index that is either the same object or matches by type and units, checked
    /// together per index, so an earlier type-and-units match wins over a later identical
    /// reference.
    /// </summary>
    private int FindFunctionIndex(List<PCSWMM.FunctionType> functions, PCSWMM.FunctionType function)
    {
        for (int i = 0; i < functions.Count; i++)
        {
            if (object.ReferenceEquals(functions[i], function))
            {
                return i;
            }
            if (function.MatchesTypeAndUnits(functions[i]))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Validates the series' flow units and returns the volume label plus the factor that turns
    /// flow times seconds into that volume. On failure the message is already in txtStorage.
    /// </summary>
    private bool TryGetVolumeUnits(PCSWMM.FunctionType function, out string volumeUnits, out double volumeFactor)
    {
        int index = 0;
        string standardUnits = FieldCatalog.GetFlowUnitLabel("8010", 3);
        string perMinuteUnits = FieldCatalog.GetFlowUnitLabel("6363", 1);
        volumeFactor = 1.0;
        volumeUnits = string.Empty;
        // Units pass if they equal either of the two catalog labels or any entry of FlowUnitNames;
        // otherwise the calculation stops.
        if (!function.UnitsAre(standardUnits) && !function.UnitsAre(perMinuteUnits))
        {
            while (index < AppConstants.FlowUnitNames.Length && !function.UnitsAre(AppConstants.FlowUnitNames[index]))
            {
                index++;
            }
            if (index >= AppConstants.FlowUnitNames.Length)
            {
                this.txtStorage.Text = Localizer2.GetLocalizedString("5405");
                return false;
            }
        }
        // Compared in lower case; unmatched units still return true with factor 1 and an empty
        // volume label.
        string units = function.DataUnits.ToLower();
        if (!(units == FieldCatalog.GetCubicMetersPerSecondLabel()))
        {
            if (!(units == "cfs"))
            {
                if (!(units == "l/s") && !function.UnitsAre(FieldCatalog.GetFlowUnitLabel("6365", 4)))
                {
                    if (!(units == "mgd"))
                    {
                        if (!(units == "gpd"))
                        {
                            if (!(units == "ml/d") && !function.UnitsAre(FieldCatalog.GetFlowUnitLabel("6366", 5)))
                            {
                                if (function.UnitsAre(standardUnits))
                                {
                                    volumeUnits = FieldCatalog.GetVolumeUnitLabel(true);
                                }
                                else if (function.UnitsAre(perMinuteUnits))
                                {
                                    // 1/60, so a per-minute rate times elapsed seconds gives
                                    // volume.
                                    volumeFactor = 0.016666666666666666;
                                    volumeUnits = Localizer2.GetLocalizedString("5341");
                                }
                            }
                            else
                            {
                                // 1/86400, the number of seconds in a day, so a per-day rate times
                                // elapsed seconds gives volume; the same factor is used for the
                                // two branches below.
                                volumeFactor = 1.1574074074074073E-05;
                                volumeUnits = FieldCatalog.GetVolumeUnitLabel("6504", 8);
                            }
                        }
                        else
                        {
                            volumeFactor = 1.1574074074074073E-05;
                            volumeUnits = Localizer2.GetLocalizedString("5341");
                        }
                    }
                    else
                    {
                        volumeFactor = 1.1574074074074073E-05;
                        volumeUnits = Localizer2.GetLocalizedString("6502");
                    }
                }
                else
                {
                    // Litre-based flow integrates to litres with factor 1.
                    volumeUnits = "l";
                }
            }
            else
            {
                volumeUnits = FieldCatalog.GetVolumeUnitLabel(false);
            }
        }
        else
        {
            volumeUnits = FieldCatalog.GetVolumeUnitLabel(true);
        }
        return true;
    }

    /// <summary>
    /// Reads the series behind the list selection. Fails with a message when nothing valid is
    /// selected, the graph has no functions, or the series has no function attached.
    /// </summary>
    private bool TryGetSelectedSeries(out PCSWMM.TimeSeriesType series)
    {
        series = null;
        List<PCSWMM.FunctionType> list = this.formMain?.Graph?.functionTypes;
        // Both bounds are checked because the selection index can outlast a cleared or shortened
        // item list.
        if (this.cmbList.SelectedIndex() >= 0 && this.cmbList.SelectedIndex() < this.cmbList.items.method_2())
        {
            ListItem item = this.cmbList.items.method_10(this.cmbList.SelectedIndex());
            if (item.Value is PCSWMM.TimeSeriesType)
            {
                series = (PCSWMM.TimeSeriesType)item.Value;
            }
        }
        if (series != null && list != null && list.Count != 0)
        {
            if (series.Fn == null)
            {
                this.txtStorage.Text = Localizer2.GetLocalizedString("5335") + "...";
                return false;
            }
            return true;
        }
        else
        {
            this.txtStorage.Text = Localizer2.GetLocalizedString("4706");
            return false;
        }
    }

    /// <summary>
    /// Finds one exceedance event and iterates an outflow curve that rises from base flow to
    /// maxOutflow as storage fills, recomputing the needed volume until the final outflow
    /// converges. Results go to ExcessSeries, RetainedSeries and storageNote.
    /// </summary>
    private void ComputeRetainedSeries(PCSWMM.TimeSeriesType inflow, double maxOutflow, double initialStorage, double volumeFactor)
    {
        this.storageNote = null;
        // Negative initial storage is treated as none.
        if (initialStorage < 0.0)
        {
            initialStorage = 0.0;
        }
        this.ExcessSeries = new PCSWMM.TimeSeriesType();
        this.RetainedSeries = new PCSWMM.TimeSeriesType();
        if (inflow != null && inflow.Time != null && inflow.Value != null)
        {
            // Scan state: startIndex is the lowest point at or below the limit before the event,
            // endIndex the first point back at or below the limit after the latest exceedance, and
            // lowSince when the recession first fell to the pre-event minimum.
            int endIndex = -1;
            int startIndex = -1;
            int i = 0;
            bool exceeded = false;
            bool aboveLimit = false;
            double minValue = double.MaxValue;
            System.DateTime lowSince = default(System.DateTime);
            while (i < inflow.Time.Length)
            {
                // Example with limit 4 and values 3,2,5,8,4,1: start becomes index 1 (value 2), 5
                // and 8 mark the exceedance, and 4 sets end to index 4.
                if (inflow.Value[i] <= maxOutflow)
                {
                    if (exceeded)
                    {
                        // aboveLimit true means the previous sample was above the limit, so this
                        // point is the return below it; later exceedances move endIndex forward.
                        if (aboveLimit)
                        {
                            endIndex = i;
                        }
                        aboveLimit = false;
                        // minValue is frozen once the event starts, so this tests whether the
                        // recession has dropped back to the pre-event low.
                        if (inflow.Value[i] <= minValue)
                        {
                            // A year below 100 only occurs for the default DateTime here, meaning
                            // no low run has been timed yet.
                            if (lowSince.Year < 100)
                            {
                                lowSince = inflow.Time[i];
                            }
                            System.TimeSpan timeSpan = inflow.Time[i] - lowSince;
                            // The scan ends once flow has stayed at or below the pre-event low for
                            // more than two hours.
                            if (timeSpan.TotalSeconds > 7200.0)
                            {
                                break;
                            }
                        }
                        else
                        {
                            lowSince = default(System.DateTime);
                        }
                    }
                    else if (inflow.Value[i] <= minValue)
                    {
                        minValue = inflow.Value[i];
                        startIndex = i;
                    }
                }
                else
                {
                    // Values above the limit before any start point are skipped; the event only
                    // begins after a valid start exists.
                    if (startIndex >= 0)
                    {
                        exceeded = true;
                    }
                    aboveLimit = true;
                }
                i++;
            }
            // No start, or no return below the limit after exceeding, leaves both result series
            // empty and storageNote null.
            if (startIndex >= 0 && endIndex > startIndex)
            {
                PCSWMM.TimeSeriesType excess = new PCSWMM.TimeSeriesType();
                PCSWMM.TimeSeriesType retained = new PCSWMM.TimeSeriesType();
                int count = endIndex - startIndex + 1;
                excess.ResizeData(count);
                excess.ID = inflow.ID;
                int last = -1;
                int j = startIndex;
                while (j <= endIndex)
                {
                    last++;
                    excess.Time[last] = inflow.Time[j];
                    excess.Value[last] = inflow.Value[j];
                    j++;
                }
                // Base flow is the event's starting inflow, clamped at zero; the outflow curve
                // begins from it.
                double baseFlow = excess.Value[0] < 0.0 ? 0.0 : excess.Value[0];
                // The sample before endIndex is always above the limit, so the interpolation below
                // divides by a nonzero difference. Example with limit 5: from 8 to 4 over 600 s
                // gives fraction 0.75, moving the last point to 450 s at value 5.
                if (inflow.Value[endIndex] < maxOutflow)
                {
                    double fraction = (maxOutflow - inflow.Value[endIndex - 1]) / (inflow.Value[endIndex] - inflow.Value[endIndex - 1]);
                    System.TimeSpan step = inflow.Time[endIndex] - inflow.Time[endIndex - 1];
                    excess.Time[last] = inflow.Time[endIndex - 1].AddSeconds(fraction * step.TotalSeconds);
                    excess.Value[last] = (float)maxOutflow;
                }
                // First estimate of needed storage: volume of the excess above base flow over the
                // event window.
                double requiredVolume = 0.0;
                for (j = 1; j < excess.Time.Length; j++)
                {
                    System.TimeSpan step = excess.Time[j] - excess.Time[j - 1];
                    requiredVolume += ((double)((excess.Value[j - 1] + excess.Value[j]) / 2f) - baseFlow) * step.TotalSeconds * volumeFactor;
                }
                // When initial storage already covers the estimate, no curve is computed and
                // ExcessSeries stays empty with this note.
                if (initialStorage >= requiredVolume)
                {
                    this.storageNote = string.Format(Localizer2.GetLocalizedString("5409"), initialStorage, System.Math.Round(requiredVolume, 2));
                }
                else
                {
                    retained.ResizeData(excess.NumPoints);
                    retained.ID = excess.ID;
                    double cumulative = 0.0;
                    int iteration = 0;
                    retained.Value[0] = (float)baseFlow;
                    j = 0;
                    while (j < excess.Time.Length)
                    {
                        retained.Time[j] = excess.Time[j];
                        j++;
                    }
                    retained.IsLoaded = true;
                    // Floor applied to each interval's outflow volume in the total below.
                    double minOutflowVolume = baseFlow * volumeFactor;
                    while (true)
                    {
                        for (j = 1; j < excess.Time.Length; j++)
                        {
                            System.TimeSpan step = excess.Time[j] - excess.Time[j - 1];
                            double outflow;
                            // On the first pass retained.Value[j] is not yet filled, so the
                            // previous point alone is used; later passes average with the value
                            // left from the prior pass.
                            if (iteration == 0)
                            {
                                outflow = (double)retained.Value[j - 1];
                            }
                            else
                            {
                                outflow = (double)((retained.Value[j - 1] + retained.Value[j]) / 2f);
                            }
                            cumulative += ((double)((excess.Value[j - 1] + excess.Value[j]) / 2f) - outflow) * step.TotalSeconds * volumeFactor;
                            // Outflow rises linearly with stored volume above initial storage,
                            // clamped between base flow and maxOutflow; the denominator is
                            // positive on the first pass because the else branch requires
                            // requiredVolume above initialStorage.
                            double ratio = (cumulative - initialStorage) / (requiredVolume - initialStorage);
                            if (ratio < 0.0)
                            {
                                ratio = 0.0;
                            }
                            if (ratio > 1.0)
                            {
                                ratio = 1.0;
                            }
                            retained.Value[j] = (float)(baseFlow + ratio * (maxOutflow - baseFlow));
                        }
                        // The needed volume is re-integrated from the new outflow curve and
                        // becomes the target for the next pass.
                        double total = 0.0;
                        int k;
                        for (k = 0; k < excess.Time.Length - 1; k++)
                        {
                            System.TimeSpan step = excess.Time[k + 1] - excess.Time[k];
                            double outVolume = (double)((retained.Value[k] + retained.Value[k + 1]) / 2f) * step.TotalSeconds * volumeFactor;
                            double inVolume = (double)((excess.Value[k] + excess.Value[k + 1]) / 2f) * step.TotalSeconds * volumeFactor;
                            if (outVolume < minOutflowVolume)
                            {
                                outVolume = minOutflowVolume;
                            }
                            total += inVolume - outVolume;
                        }
                        requiredVolume = total;
                        cumulative = 0.0;
                        // After the loop k is the last index. Convergence means the final outflow
                        // is within 0.1% of maxOutflow, for example within 0.01 of 10.
                        if (System.Math.Abs(retained.Value[k] - maxOutflow) < maxOutflow * 0.001)
                        {
                            this.ExcessSeries = excess;
                            this.RetainedSeries = retained;
                            return;
                        }
                        iteration++;
                        // Gives up after 1001 passes, leaving a note and an empty ExcessSeries so
                        // the caller reports no result.
                        if (iteration > 1000)
                        {
                            break;
                        }
                    }
                    this.storageNote = Localizer2.GetLocalizedString("5410");
                    this.ExcessSeries.ResizeData(0);
                }
            }
        }
    }

    /// <summary>
    /// Persists non-empty text only, so clearing the box keeps the last saved value, then asks the
    /// graph to refresh the storage result.
    /// </summary>
    private void txtMaxFlow_TextChanged(object sender, System.EventArgs e)
    {
        if (this.formMain != null && this.formMain.Graph != null)
        {
            if (!string.IsNullOrEmpty(this.txtMaxFlow.Text))
            {
                AppHelpers.WriteRegistryString("Graph", "General", "Max Outflow", this.txtMaxFlow.Text);
            }
            this.formMain.Graph.RefreshStorageFunction();
        }
    }

    /// <summary>
    /// Same pattern as txtMaxFlow_TextChanged for the initial storage value.
    /// </summary>
    private void txtInitStorage_TextChanged(object sender, System.EventArgs e)
    {
        if (this.formMain != null && this.formMain.Graph != null)
        {
            if (!string.IsNullOrEmpty(this.txtInitStorage.Text))
            {
                AppHelpers.WriteRegistryString("Graph", "General", "Initial Storage", this.txtInitStorage.Text);
            }
            this.formMain.Graph.RefreshStorageFunction();
        }
    }

    /// <summary>
    /// Rebuilds the series list and keeps the previous choice when an item with the same text is
    /// still present.
    /// </summary>
    public void SetSeriesList(List<ListItem> seriesItems)
    {
        try
        {
            // Captured before clearing, since Clear empties the displayed text.
            string text = this.cmbList.Text;
            this.cmbList.items.Clear();
            // Without a context, with an empty context list or null items, the list is left empty.
            if (this.formMain.GetContext() != null && this.formMain.GetContext().list_0.Count != 0 && seriesItems != null)
            {
                this.cmbList.items.AddItems(seriesItems.ToArray());
                if (!string.IsNullOrEmpty(text))
                {
                    for (int i = 0; i < this.cmbList.items.method_2(); i++)
                    {
                        if (this.cmbList.items.method_10(i).GetText() == text)
                        {
                            this.suppressSelectionEvents = true;
                            this.cmbList.SelectedIndex(i);
                            this.suppressSelectionEvents = false;
                            break;
                        }
                    }
                }
                // The tree selection is applied last, so it overrides a reselection by text when
                // the two differ.
                this.SyncSelectionFromTree();
                this.cmbList.Refresh();
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Mirrors the tree's selected series into the list without raising the list's selection
    /// handler. Errors are only written to the console.
    /// </summary>
    public void SyncSelectionFromTree()
    {
        try
        {
            if (this.formMain != null && this.formMain.Graph != null)
            {
                if (this.formMain.Graph.fileTree != null && this.formMain.Graph.fileTree.SelectedNode != null)
                {
                    System.Windows.Forms.TreeNode selectedNode = this.formMain.Graph.fileTree.SelectedNode;
                    // Only level 3 nodes are handled; their Tag is cast directly to a time series.
                    if (selectedNode.Level == 3)
                    {
                        PCSWMM.TimeSeriesType series = (PCSWMM.TimeSeriesType)selectedNode.Tag;
                        int i;
                        for (i = 0; i < this.cmbList.items.method_2(); i++)
                        {
                            // Items whose Value is a function are skipped; a match needs the very
                            // same series object.
                            if (!(this.cmbList.items.method_10(i).Value is PCSWMM.FunctionType) && this.cmbList.items.method_10(i).Value is PCSWMM.TimeSeriesType && object.ReferenceEquals((PCSWMM.TimeSeriesType)this.cmbList.items.method_10(i).Value, series))
                            {
                                break;
                            }
                        }
                        if (i < this.cmbList.items.method_2())
                        {
                            this.suppressSelectionEvents = true;
                            this.cmbList.SelectedIndex(i);
                            this.suppressSelectionEvents = false;
                        }
                        else
                        {
                            // A series missing from the list is represented by the graph's main
                            // title item, appended and selected; without one the selection and
                            // period text are cleared.
                            ListItem titleItem = this.formMain.Graph.CreateMainTitleItem();
                            this.suppressSelectionEvents = true;
                            if (titleItem != null)
                            {
                                this.cmbList.items.AddItem(titleItem);
                                this.cmbList.SelectedIndex(this.cmbList.items.method_2() - 1);
                            }
                            else
                            {
                                this.cmbList.SelectedIndex(-1);
                                this.lblFnDate.Text = string.Empty;
                            }
                            this.suppressSelectionEvents = false;
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// User selections are pushed to the tree; programmatic ones are ignored through
    /// suppressSelectionEvents.
    /// </summary>
    private void cmbList_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        try
        {
            if (this.formMain != null && this.formMain.Graph != null)
            {
                if (this.cmbList.SelectedIndex() >= 0 && this.cmbList.SelectedIndex() < this.cmbList.items.method_2())
                {
                    if (!this.suppressSelectionEvents)
                    {
                        PCSWMM.TimeSeriesType series = (PCSWMM.TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;
                        if (this.formMain.Graph.TrySelectTimeSeriesNode(this.formMain.Graph.fileTree, series, true, out System.Windows.Forms.TreeNode treeNode))
                        {
                            // When the tree already shows that node only a refresh is requested;
                            // otherwise the tree selection is moved to it.
                            if (object.ReferenceEquals(treeNode, this.formMain.Graph.fileTree.SelectedNode))
                            {
                                this.formMain.Graph.RefreshStorageFunction();
                            }
                            else
                            {
                                this.formMain.Graph.SelectNode(treeNode, true);
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
}
