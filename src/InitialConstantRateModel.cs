/*
 * Models infiltration as an initial loss that absorbs all rain until it is filled, followed by a
 * constant-rate cap. ComputeSeries reads runoff option fields 7 and 8, ValidateResult converts
 * them, and cumulative rain persists between calls until OnInitialize clears it.
 */
using System;
using PCSWMM.Properties;

internal class InitialConstantRateModel : InfiltrationModel
{
	private double initialLoss;

	private double constantRate;

	private double accumulatedRain;

	protected override int ValidateResult(double[] values)
	{
		if (values != null && values.Length == 2 && values[1] >= 0.0)
		{
			initialLoss = values[0] / GetTableValueForModel(1);
			constantRate = values[1] / GetTableValueForModel(0);
			return 1;
		}
		return 0;
	}

	protected override double[] ComputeSeries()
	{
		return new double[2]
		{
			Convert.ToDouble(shape.GetField(RunoffOptions.FieldDefinitions()[7].GetFieldName())),
			Convert.ToDouble(shape.GetField(RunoffOptions.FieldDefinitions()[8].GetFieldName()))
		};
	}

	protected override void OnInitialize()
	{
		accumulatedRain = 0.0;
	}

	internal override double ComputeRate(double step, double rainRate, double pondedDepth)
	{
		// Once the initial loss is filled, infiltration is the smaller of the constant rate and
		// the rain rate.
		if (accumulatedRain > initialLoss)
		{
			return Math.Min(constantRate, rainRate);
		}
		accumulatedRain += rainRate * step;
		if (accumulatedRain <= initialLoss)
		{
			return rainRate;
		}
		double excessRate = (accumulatedRain - initialLoss) / step;
		// On the step that fills the loss, the result adds the capped excess to the remaining
		// loss. Example: loss 5, prior rain 4, rain 0.01, step 200 and rate 0.002 give 0.002 +
		// 1/200 = 0.007.
		return Math.Min(constantRate, excessRate) + (initialLoss - (accumulatedRain - rainRate * step)) / step;
	}
}
