/*
 * Computes Horton-style decaying infiltration capacity by tracking an equivalent time on the
 * capacity curve and an optional cumulative depth. ComputeSeries reads subcatchment fields 25–29,
 * and ValidateResult turns them into maximum and minimum rates, a per-second decay constant, a
 * regeneration constant and a volume cap. On wet steps ComputeRate integrates the cumulative
 * capacity curve; on dry steps it moves the equivalent time back toward zero. AdjustResult and
 * OnAfterCompute carry the two state values between calls.
 */
using System;
using PCSWMM.Properties;

internal class HortonModel : InfiltrationModel
{
	internal double saturatedRate;

	internal double minRate;

	internal double capacityLimit;

	internal double decayConstant;

	internal double recoveryRate;

	internal double storedVolume;

	internal double accumulatedDepth;

	protected override int ValidateResult(double[] values)
	{
		for (int i = 0; i < 5; i++)
		{
			if (values[i] >= 0.0)
			{
				continue;
			}
			return 0;
		}
		saturatedRate = values[0] / GetTableValueForModel(0);
		minRate = values[1] / GetTableValueForModel(0);
		// Dividing by 3600 converts a per-hour decay into a per-second decay.
		decayConstant = values[2] / 3600.0;
		if (values[3] == 0.0)
		{
			// A zero drying time is replaced by Tolerance so the next line does not divide by
			// zero.
			values[3] = Tolerance;
		}
		// The constant is set so 98% of capacity recovers over the drying time given in days.
		// Example: 7 days gives 3.912/7/86400, about 6.47e-6 per second.
		recoveryRate = (0.0 - NaturalLog(1.0 - 0.98)) / values[3] / 86400.0;
		capacityLimit = values[4] / GetTableValueForModel(1);
		if (saturatedRate < minRate)
		{
			return 0;
		}
		return 1;
	}

	protected override double[] ComputeSeries()
	{
		double[] values = new double[5];
		string fieldName = FieldCatalog.SubcatchmentFields()[25].GetFieldName();
		values[0] = Convert.ToDouble(shape.GetField(fieldName));
		fieldName = FieldCatalog.SubcatchmentFields()[26].GetFieldName();
		values[1] = Convert.ToDouble(shape.GetField(fieldName));
		fieldName = FieldCatalog.SubcatchmentFields()[27].GetFieldName();
		values[2] = Convert.ToDouble(shape.GetField(fieldName));
		fieldName = FieldCatalog.SubcatchmentFields()[28].GetFieldName();
		values[3] = Convert.ToDouble(shape.GetField(fieldName));
		fieldName = FieldCatalog.SubcatchmentFields()[29].GetFieldName();
		values[4] = Convert.ToDouble(shape.GetField(fieldName));
		return values;
	}

	protected override void OnInitialize()
	{
		storedVolume = 0.0;
		accumulatedDepth = 0.0;
	}

	protected override void AdjustResult(ref double[] state)
	{
		state[0] = storedVolume;
		state[1] = accumulatedDepth;
	}

	protected override void OnAfterCompute(double[] state)
	{
		storedVolume = state[0];
		accumulatedDepth = state[1];
	}

	internal override double ComputeRate(double step, double rainRate, double pondedDepth)
	{
		double result = 0.0;
		double maxRate = saturatedRate * context.project.GetAdjustments().conductivityFactor;
		double minimumRate = minRate * context.project.GetAdjustments().conductivityFactor;
		double maxVolume = capacityLimit;
		// storedVolume holds the equivalent time on the capacity curve, not a volume.
		double equivalentTime = storedVolume;
		double rateRange = maxRate - minimumRate;
		double decay = decayConstant;
		double regeneration = recoveryRate * context.project.GetAdjustments().dryingFactor;
		if (!(rateRange < 0.0) && !(decay < 0.0) && regeneration >= 0.0)
		{
			// With no decay or equal rates, capacity is constant and limited only by supply, and
			// the equivalent time does not advance.
			if (rateRange == 0.0 || decay == 0.0)
			{
				result = maxRate;
				double available = rainRate + pondedDepth / step;
				if (result > available)
				{
					result = available;
				}
				return MaxOf(0.0, result);
			}
			double supply = rainRate + pondedDepth / step;
			if (supply > SmallTolerance)
			{
				double endTime = equivalentTime + step;
				// After 16 time constants, exp(-16) is about 1.1e-7, so the curve is treated as
				// already at the minimum rate.
				double limitTime = 16.0 / decay;
				double startVolume;
				double endVolume;
				if (equivalentTime >= limitTime)
				{
					startVolume = minimumRate * equivalentTime + rateRange / decay;
					endVolume = startVolume + minimumRate * step;
				}
				else
				{
					// The cumulative capacity is F(t) = fmin t + (f0 - fmin)/k (1 - e^(-kt)). The
					// rate is the change in F over the step.
					startVolume = minimumRate * equivalentTime + rateRange / decay * (1.0 - Exponential(0.0 - decay * equivalentTime));
					endVolume = minimumRate * endTime + rateRange / decay * (1.0 - Exponential(0.0 - decay * endTime));
				}
				result = (endVolume - startVolume) / step;
				result = MaxOf(result, minimumRate);
				if (result > supply)
				{
					result = supply;
				}
				if (endTime > limitTime)
				{
					equivalentTime = endTime;
				}
				else if (result < supply)
				{
					equivalentTime = endTime;
				}
				else
				{
					// When supply limits infiltration, Newton's method finds the equivalent time
					// whose F equals the volume actually infiltrated. It starts at the step
					// midpoint, and the exponent is capped at 60.
					endVolume = startVolume + result * step;
					equivalentTime += step / 2.0;
					for (int i = 1; i <= 20; i++)
					{
						double exponent = MinOf(60.0, decay * equivalentTime);
						double decayFactor = Exponential(0.0 - exponent);
						double residual = minimumRate * equivalentTime + rateRange / decay * (1.0 - decayFactor) - endVolume;
						double derivative = minimumRate + rateRange * decayFactor;
						double correction = residual / derivative;
						equivalentTime -= correction;
						if (AbsoluteValue(correction) <= 0.001 * step)
						{
							break;
						}
					}
				}
				// A positive volume cap trims the rate so the cumulative depth never passes it.
				if (maxVolume > 0.0)
				{
					if (accumulatedDepth + result * step > maxVolume)
					{
						result = (maxVolume - accumulatedDepth) / step;
					}
					result = MaxOf(result, 0.0);
					accumulatedDepth += result * step;
				}
			}
			else if (regeneration > 0.0)
			{
				// On a dry step, the capacity deficit 1 - e^(-kt) shrinks by e^(-r dt) and is
				// inverted back into a time. Example: a deficit of 0.5 with factor 0.9 gives t =
				// -ln(0.55)/k.
				double recoveryFactor = Exponential(0.0 - regeneration * step);
				equivalentTime = 1.0 - Exponential(0.0 - decay * equivalentTime);
				equivalentTime = (0.0 - NaturalLog(1.0 - recoveryFactor * equivalentTime)) / decay;
				if (maxVolume > 0.0)
				{
					accumulatedDepth = minimumRate * equivalentTime + rateRange / decay * (1.0 - Exponential(0.0 - decay * equivalentTime));
				}
			}
			storedVolume = equivalentTime;
			return result;
		}
		// If any rate difference, decay or regeneration is negative, the method returns 0 and
		// leaves the state unchanged.
		return 0.0;
	}
}
