using PCSWMM;
using System;

/// <summary>
/// A symmetric design storm from an IDF curve (alternating block method): for a return period,
/// the IDF depth of each duration of one, two, three ... steps gives the depth of each added
/// block; the largest block is put in the middle of the storm and the others alternately after
/// and before it. Smoothed storms spread each block over its neighbours with a 1-2-1 average that
/// keeps the total depth.
/// </summary>
internal class IdfStorm : RainfallStormModel
{
	/// <summary>The duration used when none is set, in hours.</summary>
	private const double DefaultDuration = 24.0;

	private IdfCurve curve;

	private double returnPeriod;

	private bool smoothed;

	internal IdfStorm(string name, ProfileKind kind)
		: base(name, kind)
	{
	}

	internal void UseIdfCurve(IdfCurve idf)
	{
		this.curve = idf;
	}

	internal void SetIdf(IdfCurve idf)
	{
		this.curve = idf;
	}

	internal void ChooseReturnPeriod(double period)
	{
		this.returnPeriod = period;
	}

	internal void SetReturnPeriod(int period)
	{
		this.returnPeriod = period;
	}

	internal void UseSmoothing(bool smooth)
	{
		this.smoothed = smooth;
	}

	internal void SetSmoothed(bool smooth)
	{
		this.smoothed = smooth;
	}

	/// <summary>The IDF curve was reloaded: the one kept here is let go until it is set again.</summary>
	internal void ReleaseCurve()
	{
		this.curve = null;
	}

	/// <summary>The curve must have values for the return period; if not, GetTitle says so.</summary>
	public override bool HasData()
	{
		if (this.curve == null)
		{
			return false;
		}
		if (this.curve.GetValues(this.returnPeriod, out string message) == null)
		{
			this.SetTitle(message);
			return false;
		}
		return base.HasData();
	}

	public override TTimeseries GenerateSeries()
	{
		PowerCurveFit fit;
		if (this.curve == null || !this.curve.TryGetPoint(this.returnPeriod, out fit))
		{
			return null;
		}
		int step = this.GetTimeStep();
		double hours = this.GetDurationHours() > 0.0 ? this.GetDurationHours() : DefaultDuration;
		if (step <= 0)
		{
			return null;
		}
		int count = (int)Math.Ceiling(hours * 60.0 / step);
		if (count <= 0)
		{
			return null;
		}
		// Depth of each added block: IDF depth of k steps less that of k - 1 steps.
		double[] increments = new double[count];
		double previous = 0.0;
		for (int k = 1; k <= count; k++)
		{
			double minutes = (double)(k * step);
			double depth = fit.Evaluate(this.curve.IsHourly, minutes) * minutes / 60.0;
			increments[k - 1] = Math.Max(depth - previous, 0.0);
			previous = Math.Max(depth, previous);
		}
		// Largest in the middle, then alternately after and before it.
		double[] blocks = new double[count];
		int center = (count - 1) / 2;
		for (int k = 0; k < count; k++)
		{
			int offset = (k + 1) / 2;
			int index = k % 2 == 1 ? center + offset : center - offset;
			if (index < 0 || index >= count)
			{
				index = k % 2 == 1 ? center - offset : center + offset;
			}
			blocks[index] = increments[k];
		}
		if (this.smoothed && count > 2)
		{
			double[] smooth = new double[count];
			for (int i = 0; i < count; i++)
			{
				double left = i > 0 ? blocks[i - 1] : blocks[i];
				double right = i < count - 1 ? blocks[i + 1] : blocks[i];
				smooth[i] = (left + 2.0 * blocks[i] + right) / 4.0;
			}
			double total = 0.0;
			double smoothTotal = 0.0;
			for (int i = 0; i < count; i++)
			{
				total += blocks[i];
				smoothTotal += smooth[i];
			}
			for (int i = 0; i < count; i++)
			{
				blocks[i] = smoothTotal > 0.0 ? smooth[i] * total / smoothTotal : blocks[i];
			}
		}
		int[] times = new int[count + 1];
		double[] cumulative = new double[count + 1];
		for (int i = 1; i <= count; i++)
		{
			times[i] = i * step;
			cumulative[i] = cumulative[i - 1] + blocks[i - 1];
		}
		this.SetTotalRainfall(cumulative[count]);
		return this.BuildFromCumulative(times, cumulative);
	}
}
