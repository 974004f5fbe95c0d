/*
 * Base for subcatchments whose runoff is a discrete response kernel applied to rainfall excess.
 * ValidateInputs initializes storage and lets the subclass build times, values and the rising and
 * falling times in PrepareInputs. It then logs errors for a non-positive discharge rate or a
 * too-short hydrograph. Only when the duration exceeds one step does it run Route: the
 * BeforeRouting hook, then resampling onto the step grid, then adopting values as the kernel.
 * During simulation ApplyStep splits each step's rainfall into impervious and pervious excess and
 * convolves both with that kernel into runoffSeries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TatukGIS.NDK;
using PCSWMM;

class RoutedHydrograph : InfiltrationSubcatchment
{
	/// <summary>
	/// Minutes measured from the first point, kept the same length as values.
	/// </summary>
	internal List<double> times;

	internal List<double> values;

	private double dischargeRate;

	protected double risingTime;

	protected double fallingTime;

	protected double peakValue;

	/// <summary>
	/// Route assigns the values list itself, so kernel and values are the same list until values is
	/// reassigned.
	/// </summary>
	protected List<double> kernel;

	internal RoutedHydrograph(TGIS_Shape shape, ArmInterfaceExporter exporter) : base(shape, exporter)
	{
	}

	internal double GetDischargeRate()
	{
		return this.dischargeRate;
	}

	internal void SetDischargeRate(double rate)
	{
		this.dischargeRate = rate;
	}

	internal double GetRisingTime()
	{
		return this.risingTime;
	}

	internal double GetFallingTime()
	{
		return this.fallingTime;
	}

	internal double GetPeakValue()
	{
		return this.peakValue;
	}

	protected void ConvertUnits()
	{
		// Multiplies every value and the peak by the same factor. A null values list is skipped,
		// but the peak is still scaled.
		double factor = 0.0011148346624124282;
        if (values != null)
        {
            for (int i = 0; i < values.Count; i++)
            {
                values[i] *= factor;
            }
        }
		peakValue *= factor;
	}

    internal override bool ValidateInputs(Dictionary<string, RainfallWindow> rainfall)
	{
        bool result = base.ValidateInputs(rainfall);
        
        // Storage is initialized before PrepareInputs, so a discharge rate set in PrepareInputs
        // replaces one derived from storage.
        this.InitializeStorage();
        this.PrepareInputs();
        if (this.GetDischargeRate() <= 0.0)
        {
            this.gclass181_0.LogError(this.BuildLogPrefix() + Localizer2.GetLocalizedString("9743"));
        }
        // Rising plus falling time must exceed one computation step for routing to run. Otherwise
        // an error shows both values rounded to 2 places, and the kernel stays unset.
        double duration = this.risingTime + this.fallingTime;
        FieldCatalog.FieldDefinition definition = RunoffOptions.FieldDefinitions()[1];
        if (duration <= this.gclass181_0.ComputeStepMinutes())
        {
            this.gclass181_0.LogError(string.Concat(new string[]
            {
                this.BuildLogPrefix(),
                Localizer2.GetLocalizedString("9744"),
                AppConstants.ColonSeparator(),
                Math.Round(duration, 2).ToString(),
                " < ",
                Math.Round(this.gclass181_0.ComputeStepMinutes(), 2).ToString(),
                definition.Suffixes[0]
            }));
        }
        else
        {
            this.Route();
        }
        return result;
	}

	internal virtual void PrepareInputs()
	{
	}

	internal override string GetLabel()
	{
		double ratio = 0f;
		string text = " ";
		ratio = this.ComputeRunoffRatio();
		// Any subcatchment whose runoff ratio falls outside 0.99–1.01 has its name written to the
		// status output.
		if (ratio < 0.98999999999999999 || ratio > 1.01)
		{
			this.gclass181_0.WriteStatus(this.GetName());
		}
		return ReportWriter.PadToWidth(this.GetName(), 20) + text + ReportWriter.PadToWidth(this.GetTypeLabel(), 25) + text + ReportWriter.PadToWidth(this.GetRainGage().GetGage()?.ID, 20) + text + ReportWriter.PadToWidth(this.GetArea().ToString(), 6) + text + ReportWriter.PadToWidth(this.FormatStorage(), 22) + text + ReportWriter.PadToWidth(Math.Round(this.risingTime, 2).ToString(), 15) + text + ReportWriter.PadToWidth(Math.Round(this.fallingTime, 2).ToString(), 18) + text + ReportWriter.PadToWidth(Math.Round(this.peakValue, 5).ToString(), 15) + text + ratio.ToString();
	}

	/// <summary>
	/// Divides the hydrograph volume by the area and applies SI or non-SI conversion factors,
	/// rounding to 3 decimals.
	/// </summary>
	double ComputeRunoffRatio()
	{
		double ratio;
		double volume = this.ComputeRunoffVolume();
            if (gclass181_0.Project().UnitSystem == FieldCatalog.TUnitSystem.SI)
            {
                ratio = Math.Round(volume / this.GetArea() * 0.0001 * 1000.0, 3);
            }
            else
		{
                ratio = Math.Round(volume / this.GetArea() * 0.000022956 * 12.0, 3);
		}
            return ratio;
        }

        double ComputeRunoffVolume()
        {
            double volume = 0.0;

            if (values.Count <= 1)
            {
                return 0.0;
            }
            for (int i = 1; i < values.Count; i++)
            {
                // Trapezoid rule with minute gaps turned to seconds. For example, values 0, 1, 0
                // at 0, 5 and 10 minutes give 150 + 150 = 300.
                volume += (values[i - 1] + values[i]) / 2.0 * (times[i] - times[i - 1]) * 60.0;
            }
            return volume;
        }


        internal override void ApplyStep(int step)
        {
            TimeSeriesType rainfall = GetRainGage().GetSeries();

            // The same rainfall value feeds both branches: capacity consumption gives the
            // impervious excess and infiltration gives the pervious excess, each weighted by its
            // area fraction.
            double excess = ConsumeCapacity(rainfall.Value[step], step);
            AddContribution(step, excess, GetImperviousFraction());
            excess = ComputeInfiltrationExcess(rainfall.Value[step], step);
            AddContribution(step, excess, 1.0 - GetImperviousFraction());
        }

        /// <summary>
        /// Discrete convolution: excess is scaled by the step length in hours, and kernel ordinate
        /// i lands at step + i, cut off at the series end. For example, excess 2 with a 0.25 h step
        /// gives 0.5; kernel 0, 1, 0.5 with fraction 0.4 then adds 0, 0.2 and 0.1.
        /// </summary>
        private void AddContribution(int step, double excess, double fraction)
        {
            if (excess <= 0.0)
            {
                return;
            }
            excess *= gclass181_0.ComputeStepHours();
            for (int i = 0; i < this.kernel.Count; i++)
            {
                int index = i + step;
                if (index >= this.runoffSeries.Value.Length)
                {
                    break;
                }
                this.runoffSeries.Value[index] += (float)(excess * this.kernel[i] * fraction);
            }
        }

        internal TimeSeriesType ToTimeSeries()
        {
            TimeSeriesType type = new TimeSeriesType();
            type.ResizeData(times.Count);
            DateTime firstTime = new DateTime(2018, 8, 8); // for showing hydrograph in GIS the DateTime is needed
            for (int i = 0; i < this.times.Count; i++)
            {
                type.Time[i] = firstTime.AddMinutes(times[i]);
                type.Value[i] = (float)values[i];
            }
            return type;
        }

        /// <summary>
        /// Rebuilds times as minutes after the series' first time, so the series needs at least one
        /// entry.
        /// </summary>
        internal void LoadTimeSeries(TimeSeriesType series)
        {
            DateTime firstTime = series.Time[0];
            times = new List<double>();
            values = new List<double>();
            for (int i = 0; i < series.Value.Length; i++)
            {
                times.Add((series.Time[i] - firstTime).TotalMinutes);
                values.Add((double)series.Value[i]);
            }
        }

        internal virtual void BeforeRouting()
        {
        }

        /// <summary>
        /// BeforeRouting must run before resampling, because subclasses such as channel routing
        /// rewrite values on the original time base.
        /// </summary>
        internal void Route()
        {
            this.BeforeRouting();
            this.ResampleToTimeStep();

            this.kernel = this.values;
        }

        /// <summary>
        /// Rebuilds the lists on a grid of 0, dt, 2dt and so on up to the last source time, with
        /// the first point forced to (0, 0). An exact time match copies its value; otherwise it
        /// interpolates linearly. The start cursor only moves forward. For example, source (0,0),
        /// (7,7), (14,0) with dt 5 gives 5 at t=5 and 4 at t=10. An infinite or NaN last time
        /// leaves only (0, 0).
        /// </summary>
        internal void ResampleToTimeStep()
        {
            double[] sourceValues = this.values.ToArray();
            double[] sourceTimes = this.times.ToArray();
            double lastTime = this.times[this.times.Count - 1];
            this.values.Clear();
            this.values.Add(0f);
            this.times.Clear();
            this.times.Add(0f);
            double time = this.gclass181_0.ComputeStepMinutes();
            int start = 1;
            if (!double.IsInfinity(lastTime) && !double.IsNaN(lastTime))
            {
                while (time <= lastTime)
                {
                    int i = start;
                    while (i < sourceTimes.Length)
                    {
                        if (sourceTimes[i] == time)
                        {
                            double value = sourceValues[i];
                            this.values.Add(value);
                            this.times.Add(time);
                            start = i + 1;
                            break;
                        }
                        if (sourceTimes[i - 1] <= time && time < sourceTimes[i])
                        {
                            double value = sourceValues[i - 1] + (sourceValues[i] - sourceValues[i - 1]) * (time - sourceTimes[i - 1]) / (sourceTimes[i] - sourceTimes[i - 1]);
                            this.values.Add(value);
                            this.times.Add(time);
                            start = i;
                            break;
                        }
                        i++;
                    }
                    time += this.gclass181_0.ComputeStepMinutes();
                }
                this.CloseTail();
            }
        }

        /// <summary>
        /// If the series ends above zero, extends the line through its last two points to zero. A
        /// crossing more than half a step later appends a zero one step on; otherwise the last
        /// point becomes zero. For example, 6 then 4 with dt 5 crosses 10 minutes later, so a zero
        /// is appended. A still-rising tail gives a negative distance, so its last point is zeroed.
        /// </summary>
        void CloseTail()
        {
            if (this.values.Count > 1 && this.values[this.values.Count - 1] > 0.0)
            {
                int index = this.times.Count - 2;
                double previousTime = this.times[index];
                double previousValue = this.values[index];
                index++;
                double lastTime = this.times[index];
                double lastValue = this.values[index];
                if (lastTime - lastValue * (lastTime - previousTime) / (lastValue - previousValue) - lastTime > this.gclass181_0.ComputeStepMinutes() / 2.0)
                {
                    this.times.Add(lastTime + this.gclass181_0.ComputeStepMinutes());
                    this.values.Add(0f);
                    return;
                }
                this.values[index] = 0f;
            }
        }

}
