/*
 * Computes curve-number style runoff from cumulative rain and returns infiltration as the rain
 * rate minus the runoff rate. Create builds an instance and passes abstraction and curve number
 * through ValidateResult, which resets the accumulators and derives the retention. ComputeRate
 * keeps cumulative rain and the previous cumulative runoff between calls, so steps must arrive in
 * time order.
 */
using System;
using TatukGIS.NDK;

internal class ExponentialInfiltration : InfiltrationModel
{
	private double initialAbstraction;

	private double retention;

	private double accumulatedRain;

	private double previousRunoff;

	internal static ExponentialInfiltration Create(double abstraction, double curveNumber)
	{
		ExponentialInfiltration model = new ExponentialInfiltration();
		double[] values = new double[2] { abstraction, curveNumber };
		model.ValidateResult(values);
		return model;
	}

	protected override int ValidateResult(double[] values)
	{
		accumulatedRain = 0.0;
		previousRunoff = 0.0;
		if (context != null)
		{
			if (!context.CheckCurveNumber())
			{
				return 0;
			}
			if (!context.CheckConductance())
			{
				return 0;
			}
		}
		initialAbstraction = values[0];
		double curveNumber = values[1];
		// Example: curve number 80 gives 1000/80 = 12.5, minus 10 is 2.5, divided by 12 is about
		// 0.208.
		retention = (1000.0 / curveNumber - 10.0) / 12.0;
		return 1;
	}

	protected override double[] ComputeSeries()
	{
		return new double[2]
		{
			context.GetConductance() / GetTableValueForModel(1),
			context.GetCurveNumber()
		};
	}

	internal override double ComputeRate(double step, double rainRate, double pondedDepth)
	{
		accumulatedRain += rainRate * step;
		double excess = accumulatedRain - initialAbstraction;
		// Runoff stays zero until cumulative rain reaches the abstraction. After that it is excess
		// squared over excess plus retention.
		double runoff = ((!(accumulatedRain < initialAbstraction)) ? (excess * excess / (excess + retention)) : 0.0);
		double runoffRate = (runoff - previousRunoff) / step;
		previousRunoff = runoff;
		// The runoff rate is the change in cumulative runoff over this step. The clamp keeps the
		// returned infiltration from going negative.
		return Math.Max(0.0, rainRate - runoffRate);
	}
}
