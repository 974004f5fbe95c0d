using System;
using PCSWMM;

/// <summary>
/// A custom design storm: a total depth over the storm duration, with an intense block of a given
/// depth and length starting a given number of minutes into the storm. Rain falls at a constant
/// rate inside the block and at a constant, lower rate outside it. Depths are given in
/// millimetres and the series is in the project's depth unit.
/// </summary>
internal class CustomStorm : RainfallStormModel
{
	private const double MillimetresPerInch = 25.4;

	/// <summary>Depth of the intense block.</summary>
	private double blockDepth;

	/// <summary>Length of the intense block, minutes.</summary>
	private int blockMinutes;

	/// <summary>Start of the intense block, minutes into the storm.</summary>
	private int blockStart;

	internal CustomStorm(string name, ProfileKind kind)
		: base(name, kind)
	{
	}

	internal void SetBlockDepth(double depth)
	{
		this.blockDepth = depth;
	}

	internal void SetBlockMinutes(int minutes)
	{
		this.blockMinutes = minutes;
	}

	internal void SetBlockStart(int minutes)
	{
		this.blockStart = minutes;
	}

	public override TTimeseries GenerateSeries()
	{
		int step = this.GetTimeStep();
		double total = this.GetDurationHours() * 60.0;
		double rest = total - this.blockMinutes;
		if (step <= 0 || this.blockMinutes <= 0 || rest <= 0.0 || this.GetTotalDepth() <= this.blockDepth)
		{
			return null;
		}
		double scale = this.GetDepthUnit() == "in" ? 1.0 / MillimetresPerInch : 1.0;
		double blockRate = this.blockDepth / this.blockMinutes;
		double restRate = (this.GetTotalDepth() - this.blockDepth) / rest;
		double blockEnd = this.blockStart + this.blockMinutes;
		int steps = (int)Math.Ceiling(total / step);
		int[] minutes = new int[steps + 1];
		double[] cumulative = new double[steps + 1];
		for (int i = 0; i <= steps; i++)
		{
			double t = Math.Min((double)(i * step), total);
			minutes[i] = i * step;
			// Minutes of the block and outside it up to t.
			double inBlock = Math.Max(0.0, Math.Min(t, blockEnd) - this.blockStart);
			double outside = t - inBlock;
			cumulative[i] = (inBlock * blockRate + outside * restRate) * scale;
		}
		return this.BuildFromCumulative(minutes, cumulative);
	}
}
