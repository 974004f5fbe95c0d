/*
 * Holds one point of a StormEvent series: value, time, range, position and sample arrays. Series
 * and Index are fixed by the constructor; the other fields are set directly.
 */
using System;

internal class CurvePoint
{
	internal double rawValue;

	internal DateTime timestamp;

	internal double minimum;

	internal double maximum;

	internal double position;

	internal int recordIndex;

	internal double[] sampleValues;

	internal double[] sampleWeights;

	internal int Index { get; private set; }

	internal DisaggregationEngine.StormEvent Series { get; private set; }

	public CurvePoint(DisaggregationEngine.StormEvent series, int index)
	{
		Series = series;
		Index = index;
	}
}
