/*
 * Pairs a report label with a value rounded to three decimals (2.34567 becomes 2.346). Interpolate
 * later attaches the lower and upper curve points that bracket that value.
 */
using System;

internal class Interval
{
	internal bool IsInterpolated { get; private set; }

	internal CurvePoint Lower { get; private set; }

	internal CurvePoint Upper { get; private set; }

	internal double RoundedValue { get; private set; }

	internal string Text { get; private set; }

	internal Interval(double value, string text)
	{
		RoundedValue = Math.Round(value, 3);
		Text = text;
		IsInterpolated = false;
	}

	internal void Interpolate(CurvePoint lower, CurvePoint upper)
	{
		Lower = lower;
		Upper = upper;
		IsInterpolated = true;
	}

	public override string ToString()
	{
		return Text;
	}
}
