/*
 * Models Green-Ampt style infiltration by tracking cumulative infiltration, upper-zone moisture
 * depth, suction, a recovery countdown and a two-value phase. ComputeSeries reads subcatchment
 * fields 30–32, and ValidateResult turns them into rates and a suction head. OnInitialize resets
 * the state, and AdjustResult and OnAfterCompute copy it to and from a five-slot array in the same
 * order. Each ComputeRate call recomputes the upper-zone depth, counts the timer down and sends
 * the step to the unsaturated or saturated branch by phase. Both branches use
 * SolveCumulativeInfiltration for the implicit infiltration equation.
 */
using System;
using PCSWMM.Properties;

internal class GreenAmptModel : InfiltrationModel
{
	/// <summary>
	/// This field is static, so all instances share it. Each ComputeRate call overwrites it before
	/// either branch reads it.
	/// </summary>
	private static double upperZoneDepth;

	internal double rainIntensity;

	internal double timeStep;

	internal double suctionHead;

	internal double currentSuction;

	internal double cumulativeInfiltration;

	internal double cumulativeDepth;

	internal double conductivity;

	internal double elapsedTime;

	internal int phase;

	protected override int ValidateResult(double[] values)
	{
		// The values are accepted only when values[0] >= 0, values[1] > 0 and values[2] >= 0.
		// Otherwise the method returns 0 and leaves the fields unchanged.
		if (!(values[0] < 0.0) && !(values[1] <= 0.0) && values[2] >= 0.0)
		{
			rainIntensity = values[0] / GetTableValueForModel(1);
			timeStep = values[1] / GetTableValueForModel(0);
			suctionHead = values[2];
			double hourlyValue = timeStep * 12.0 * 3600.0;
			conductivity = 4.0 * SquareRoot(hourlyValue) / 12.0;
			return 1;
		}
		return 0;
	}

	protected override double[] ComputeSeries()
	{
		double[] values = new double[3];
		string fieldName = FieldCatalog.SubcatchmentFields()[30].GetFieldName();
		values[0] = Convert.ToDouble(shape.GetField(fieldName));
		fieldName = FieldCatalog.SubcatchmentFields()[31].GetFieldName();
		values[1] = Convert.ToDouble(shape.GetField(fieldName));
		fieldName = FieldCatalog.SubcatchmentFields()[32].GetFieldName();
		values[2] = Convert.ToDouble(shape.GetField(fieldName));
		return values;
	}

	protected override void OnInitialize()
	{
		currentSuction = suctionHead;
		cumulativeDepth = 0.0;
		cumulativeInfiltration = 0.0;
		phase = 0;
		elapsedTime = 0.0;
	}

	protected override void AdjustResult(ref double[] state)
	{
		state[0] = currentSuction;
		state[1] = cumulativeInfiltration;
		state[2] = cumulativeDepth;
		state[3] = phase;
		state[4] = elapsedTime;
	}

	protected override void OnAfterCompute(double[] state)
	{
		currentSuction = state[0];
		cumulativeInfiltration = state[1];
		cumulativeDepth = state[2];
		// The phase is stored as a double in the state array and is truncated back to a whole
		// number here.
		phase = (ushort)state[3];
		elapsedTime = state[4];
	}

	internal override double ComputeRate(double step, double rainRate, double pondedDepth)
	{
		upperZoneDepth = suctionHead * conductivity * SquareRoot(context.project.GetAdjustments().conductivityFactor);
		// The countdown falls by one step per call. Once it reaches zero during a dry or
		// low-supply step, suction is recomputed from the upper-zone deficit.
		elapsedTime -= step;
		if (phase > 0)
		{
			return ComputeSaturatedRate(step, rainRate, pondedDepth);
		}
		return ComputeUnsaturatedRate(step, rainRate, pondedDepth);
	}

	private double ComputeUnsaturatedRate(double step, double rainRate, double pondedDepth)
	{
		double adjustedConductivity = timeStep * context.project.GetAdjustments().conductivityFactor;
		double recoveryConstant = conductivity * SquareRoot(context.project.GetAdjustments().conductivityFactor);
		// Supply is rain plus ponded water spread over the step. Example: rain 0.001, ponded 0.6
		// and step 600 give 0.001 + 0.001 = 0.002.
		double supplyRate = rainRate + pondedDepth / step;
		if (supplyRate < SmallTolerance)
		{
			supplyRate = 0.0;
		}
		if (supplyRate == 0.0)
		{
			// On a dry step, moisture drains from the upper zone. Full drainage clears the
			// cumulative values and restores the original suction.
			if (cumulativeDepth <= 0.0)
			{
				return 0.0;
			}
			double recovered = recoveryConstant / 90000.0 * context.project.GetAdjustments().dryingFactor * upperZoneDepth * step;
			cumulativeInfiltration -= recovered;
			cumulativeDepth -= recovered;
			if (cumulativeDepth <= 0.0)
			{
				cumulativeDepth = 0.0;
				cumulativeInfiltration = 0.0;
				currentSuction = suctionHead;
				return 0.0;
			}
			if (elapsedTime <= 0.0)
			{
				currentSuction = (upperZoneDepth - cumulativeDepth) / recoveryConstant;
				cumulativeInfiltration = 0.0;
			}
			return 0.0;
		}
		double added;
		// Supply at or below the adjusted conductivity infiltrates completely, and the surface
		// cannot saturate.
		if (supplyRate <= adjustedConductivity)
		{
			added = supplyRate * step;
			cumulativeInfiltration += added;
			cumulativeDepth += added;
			cumulativeDepth = MinOf(cumulativeDepth, upperZoneDepth);
			if (IsRecoveryAllowed() && elapsedTime <= 0.0)
			{
				currentSuction = (upperZoneDepth - cumulativeDepth) / recoveryConstant;
				cumulativeInfiltration = 0.0;
			}
			return supplyRate;
		}
		// Supply above the conductivity restarts the recovery countdown.
		elapsedTime = 5400.0 / recoveryConstant / adjustFactor;
		// This is the cumulative infiltration at which the surface saturates. Example:
		// conductivity 0.001, (intensity + ponded) 0.5, suction 4 and supply 0.003 give
		// 0.001*0.5*4/0.002 = 1.0.
		double saturationVolume = adjustedConductivity * (rainIntensity + pondedDepth) * currentSuction / (supplyRate - adjustedConductivity);
		if (cumulativeInfiltration > saturationVolume)
		{
			phase = 1;
			return ComputeSaturatedRate(step, rainRate, pondedDepth);
		}
		// If the whole step's supply stays under the saturation volume, everything infiltrates and
		// the phase does not change.
		if (cumulativeInfiltration + supplyRate * step < saturationVolume)
		{
			added = supplyRate * step;
			cumulativeInfiltration += added;
			cumulativeDepth += added;
			cumulativeDepth = MinOf(cumulativeDepth, upperZoneDepth);
			return supplyRate;
		}
		// The time left in the step after saturation is reached, floored at zero. The solver
		// integrates over this remainder.
		double remainingTime = step - (saturationVolume - cumulativeInfiltration) / supplyRate;
		if (remainingTime <= 0.0)
		{
			remainingTime = 0.0;
		}
		double suctionStorage = (rainIntensity + pondedDepth) * currentSuction;
		double newVolume = SolveCumulativeInfiltration(saturationVolume, suctionStorage, adjustedConductivity, remainingTime);
		// The cap keeps the infiltrated volume from exceeding what was actually supplied after
		// saturation.
		if (newVolume > saturationVolume + supplyRate * remainingTime)
		{
			newVolume = saturationVolume + supplyRate * remainingTime;
		}
		added = newVolume - cumulativeInfiltration;
		cumulativeInfiltration = newVolume;
		cumulativeDepth += added;
		cumulativeDepth = MinOf(cumulativeDepth, upperZoneDepth);
		phase = 1;
		return added / step;
	}

	/// <summary>
	/// A subclass that returns false blocks the suction reset in the low-supply branch.
	/// </summary>
	protected virtual bool IsRecoveryAllowed()
	{
		return true;
	}

	private double ComputeSaturatedRate(double step, double rainRate, double pondedDepth)
	{
		double adjustedConductivity = timeStep * context.project.GetAdjustments().conductivityFactor;
		double recoveryConstant = conductivity * SquareRoot(context.project.GetAdjustments().conductivityFactor);
		double supplyRate = rainRate + pondedDepth / step;
		if (supplyRate < SmallTolerance)
		{
			return 0.0;
		}
		elapsedTime = 5400.0 / recoveryConstant / context.project.GetAdjustments().dryingFactor;
		double suctionStorage = (rainIntensity + pondedDepth) * currentSuction;
		double added = SolveCumulativeInfiltration(cumulativeInfiltration, suctionStorage, adjustedConductivity, step) - cumulativeInfiltration;
		// When capacity exceeds supply, infiltration is limited to the supply and the model falls
		// back to the unsaturated phase.
		if (added > supplyRate * step)
		{
			added = supplyRate * step;
			phase = 0;
		}
		cumulativeInfiltration += added;
		cumulativeDepth += added;
		cumulativeDepth = MinOf(cumulativeDepth, upperZoneDepth);
		return added / step;
	}

	/// <summary>
	/// Uses Newton's method to solve F - F0 - S ln((F+S)/(F0+S)) = K t, starting from F0, for up to
	/// 20 iterations with a 1e-5 tolerance. If it does not converge, it returns F0 + K t.
	/// </summary>
	private double SolveCumulativeInfiltration(double startVolume, double suctionStorage, double rate, double duration)
	{
		double estimate = startVolume;
		double upperLimit = startVolume + rate * duration;
		// With no suction storage, the equation reduces to linear growth, and returning here
		// avoids dividing by S terms.
		if (suctionStorage == 0.0)
		{
			return upperLimit;
		}
		// For short durations with F0 above 1% of S, a single explicit step is taken at the
		// current capacity K(1 + S/F0).
		if (duration < 10.0 && startVolume > 0.01 * suctionStorage)
		{
			estimate = startVolume + rate * (1.0 + suctionStorage / startVolume) * duration;
			return MaxOf(estimate, upperLimit);
		}
		double constant = suctionStorage * NaturalLog(startVolume + suctionStorage) - rate * duration;
		for (int i = 1; i <= 20; i++)
		{
			double delta = (estimate - startVolume - suctionStorage * NaturalLog(estimate + suctionStorage) + constant) / (1.0 - suctionStorage / (estimate + suctionStorage));
			if (!(AbsoluteValue(delta) >= 1E-05))
			{
				return MaxOf(estimate, upperLimit);
			}
			estimate -= delta;
		}
		return upperLimit;
	}
}
