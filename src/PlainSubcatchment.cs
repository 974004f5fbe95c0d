using System;
using TatukGIS.NDK;

/// <summary>
/// SCS triangular unit hydrograph: the flow rises linearly to the peak at the time to peak Tp and
/// falls linearly to zero at the base time 2.67 Tp, with the standard peak rate factor.
/// </summary>
internal class PlainSubcatchment : DimensionlessUnitHydrograph
{
	private const double BaseTimeRatio = 2.67;

	private static double[] ratioOrdinates;

	internal PlainSubcatchment(TGIS_Shape shape, ArmInterfaceExporter exporter)
		: base(shape, exporter)
	{
		// Not 0, so the triangular curve below is used instead of the standard table.
		SelectedIndex = -1;
	}

	protected override string GetTypeLabel()
	{
		return RunoffOptions.UnitHydrographMethods[0];
	}

	protected override void EnsurePrfSelected()
	{
	}

	protected override double GetPeakRateFactor()
	{
		return 483.4;
	}

	/// <summary>Ordinates every 0.1 Tp: 0 to 1 up to Tp, then down to 0 at 2.67 Tp.</summary>
	protected override double[] GetRatioCurve(out double timeRatioStep)
	{
		timeRatioStep = 0.1;
		if (ratioOrdinates == null)
		{
			int count = (int)Math.Ceiling(BaseTimeRatio / timeRatioStep) + 1;
			double[] ordinates = new double[count];
			for (int i = 0; i < count; i++)
			{
				double ratio = i * timeRatioStep;
				ordinates[i] = (ratio <= 1.0) ? ratio : Math.Max(0.0, (BaseTimeRatio - ratio) / (BaseTimeRatio - 1.0));
			}
			ratioOrdinates = ordinates;
		}
		return ratioOrdinates;
	}
}
