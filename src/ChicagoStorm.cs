using PCSWMM;
using System;

/// <summary>
/// The Chicago design storm (Keifer and Chu): a hyetograph built from the IDF relation
/// i = a / (t + b)^c, with the peak at the fraction r of the duration. Around the peak, every
/// window of length T that is split r : (1 - r) before and after it holds the IDF depth for T,
/// i(T) * T, so the cumulative depth follows from the IDF curve directly. Intensities are per hour;
/// t in the formula is in minutes or in hours, as the time units say.
/// </summary>
internal class ChicagoStorm : RainfallStormModel
{
	private double a;

	private double b;

	private double c;

	private double r;

	private double durationMinutes;

	private int timeUnits;

	internal ChicagoStorm(string name, ProfileKind kind)
		: base(name, kind)
	{
	}

	/// <summary>The IDF coefficients a, b, c, the peak ratio r, the duration and the step in minutes.</summary>
	internal void SetIdfCoefficients(double a, double b, double c, double r, double duration, int interval)
	{
		this.a = a;
		this.b = b;
		this.c = c;
		this.r = r;
		this.durationMinutes = duration;
		this.SetTimeStep(interval);
	}

	internal void SetParameters(double a, double b, double c, double r, double duration, int interval)
	{
		this.SetIdfCoefficients(a, b, c, r, duration, interval);
		this.SetDurationHours(duration / 60.0);
	}

	/// <summary>The time unit of t in the IDF formula: 0 minutes, 1 hours.</summary>
	internal void ApplyTimeUnits(int units)
	{
		this.timeUnits = units;
	}

	internal void SetTimeUnits(int units)
	{
		this.timeUnits = units;
	}

	/// <summary>The IDF depth for a window of the given minutes.</summary>
	private double WindowDepth(double minutes)
	{
		if (minutes <= 0.0)
		{
			return 0.0;
		}
		double t = this.timeUnits == 1 ? minutes / 60.0 : minutes;
		double intensity = this.a / Math.Pow(t + this.b, this.c);
		return intensity * minutes / 60.0;
	}

	public override TTimeseries GenerateSeries()
	{
		int step = this.GetTimeStep();
		double total = this.durationMinutes > 0.0 ? this.durationMinutes : this.GetDurationHours() * 60.0;
		if (step <= 0 || total <= step || this.r <= 0.0 || this.r >= 1.0)
		{
			return null;
		}
		double peak = this.r * total;
		double before = this.r * this.WindowDepth(total);
		int steps = (int)Math.Ceiling(total / step);
		int[] minutes = new int[steps + 1];
		double[] cumulative = new double[steps + 1];
		for (int i = 0; i <= steps; i++)
		{
			double t = Math.Min((double)(i * step), total);
			minutes[i] = i * step;
			if (t <= peak)
			{
				cumulative[i] = before - this.r * this.WindowDepth((peak - t) / this.r);
			}
			else
			{
				cumulative[i] = before + (1.0 - this.r) * this.WindowDepth((t - peak) / (1.0 - this.r));
			}
		}
		this.SetTotalRainfall(cumulative[steps]);
		return this.BuildFromCumulative(minutes, cumulative);
	}
}
