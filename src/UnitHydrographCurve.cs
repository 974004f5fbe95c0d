/*
 * Gives the dimensionless hydrograph base a fixed ratio curve sampled every 0.2 of time ratio, a
 * constant peak rate factor of 284, a selection index of −1 and an EnsurePrfSelected that does
 * nothing.
 */
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;

class UnitHydrographCurve:DimensionlessUnitHydrograph
{
	internal const string ModelCode = "284";

	internal UnitHydrographCurve(TGIS_Shape shape, ArmInterfaceExporter exporter)
        : base(shape, exporter)
    {
        SelectedIndex = -1;
	}

	protected override void EnsurePrfSelected()
	{
	}

	protected override double GetPeakRateFactor()
	{
		return 284.0;
	}

	protected override double[] GetRatioCurve(out double timeRatioStep)
	{
		timeRatioStep = 0.2;
		return UnitHydrographCurve.ratioOrdinates;
	}

	/// <summary>
	/// 50 ordinates that rise to 1.0 at index 5 (ratio 1.0) and fall back to 0 at index 49 (ratio
	/// 9.8).
	/// </summary>
	private static readonly double[] ratioOrdinates = new double[]
	{
		0.0,
		0.111,
		0.356,
		0.655,
		0.896,
		1.0,
		0.929,
		0.828,
		0.737,
		0.656,
		0.584,
		0.521,
		0.465,
		0.415,
		0.371,
		0.331,
		0.296,
		0.265,
		0.237,
		0.212,
		0.19,
		0.17,
		0.153,
		0.138,
		0.123,
		0.109,
		0.097,
		0.086,
		0.076,
		0.066,
		0.057,
		0.049,
		0.041,
		0.033,
		0.027,
		0.024,
		0.021,
		0.018,
		0.015,
		0.013,
		0.012,
		0.011,
		0.009,
		0.008,
		0.008,
		0.006,
		0.006,
		0.005,
		0.005,
		0.0
	};
}
