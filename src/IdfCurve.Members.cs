using System.Collections.Generic;
using PCSWMM;

partial class IdfCurve
{
	internal List<double> list_4 => Durations;

	internal double method_94(TimeSeriesType timeSeries) => GetUnitConversionFactor(timeSeries);
}
