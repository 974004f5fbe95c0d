using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Nash instantaneous unit hydrograph: runoff routed through a cascade of n equal linear
/// reservoirs, u(t) = (t/K)^(n-1) e^(-t/K) / (K Γ(n)). n is read from the shape; the storage
/// constant K follows from the time of concentration through the lag n K = 0.6 Tc.
/// </summary>
internal class RoutedSubcatchment : RoutedHydrograph
{
	// Lag over time of concentration, as in the SCS lag relation.
	private const double LagRatio = 0.6;

	// Acre-inch per hour in cubic feet per second.
	private const double AcreInchPerHour = 1.00833;

	private double reservoirCount;

	private double storageConstant;

	internal RoutedSubcatchment(TGIS_Shape shape, ArmInterfaceExporter exporter)
		: base(shape, exporter)
	{
	}

	internal override bool ValidateInputs(Dictionary<string, RainfallWindow> rainfall)
	{
		FieldCatalog.FieldDefinition definition = RunoffOptions.FieldDefinitions()[12];
		reservoirCount = AppHelpers.ToDoubleOrZero(GetShape().GetField(definition.GetFieldName()));
		if (reservoirCount <= 1.0)
		{
			exporter.LogError(BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("8456"), definition.Caption, reservoirCount));
		}
		// The base validation sets the storage (time of concentration) and then calls
		// PrepareInputs, so the reservoir count must be read first.
		return base.ValidateInputs(rainfall);
	}

	/// <summary>
	/// Builds the unit hydrograph (flow for one inch of excess over the area, in minutes) until
	/// all but 0.01% of its volume has run off.
	/// </summary>
	internal override void PrepareInputs()
	{
		double stepMinutes = exporter.ComputeStepMinutes();
		SetDischargeRate(stepMinutes);
		times = new List<double>();
		values = new List<double>();
		double n = Math.Max(reservoirCount, 1.0 + 1E-6);
		storageConstant = LagRatio * GetStorage() / n;
		if (storageConstant <= 0.0 || stepMinutes <= 0.0)
		{
			risingTime = fallingTime = peakValue = 0.0;
			times.Add(0.0);
			values.Add(0.0);
			return;
		}
		double areaAcres = (exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.SI) ? GetArea() / 0.404686 : GetArea();
		double interval = Math.Min(stepMinutes, storageConstant / 5.0);
		double logScale = Math.Log(60.0 / storageConstant) - LogGamma(n);
		double volume = 0.0;
		double previous = 0.0;
		double time = 0.0;
		peakValue = 0.0;
		risingTime = 0.0;
		while (true)
		{
			double ratio = time / storageConstant;
			// Per hour; at t = 0 the ordinate is 0 for n > 1.
			double ordinate = (ratio <= 0.0) ? 0.0 : Math.Exp(logScale + (n - 1.0) * Math.Log(ratio) - ratio);
			double flow = AcreInchPerHour * areaAcres * ordinate;
			times.Add(time);
			values.Add(flow);
			if (flow > peakValue)
			{
				peakValue = flow;
				risingTime = time;
			}
			if (time > 0.0)
			{
				volume += (previous + ordinate) / 2.0 * interval / 60.0;
			}
			previous = ordinate;
			if ((volume >= 0.9999 && time > risingTime) || ratio > 50.0 * n)
			{
				break;
			}
			time += interval;
		}
		if (values[values.Count - 1] > 0.0)
		{
			times.Add(time + interval);
			values.Add(0.0);
		}
		fallingTime = times[times.Count - 1] - risingTime;
		if (exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			ConvertUnits();
		}
	}

	/// <summary>ln Γ(x) for x &gt; 0 (Lanczos approximation).</summary>
	private static double LogGamma(double x)
	{
		double[] coefficients = new double[] { 76.18009172947146, -86.50532032941677, 24.01409824083091, -1.231739572450155, 0.1208650973866179E-2, -0.5395239384953E-5 };
		double y = x;
		double tmp = x + 5.5;
		tmp -= (x + 0.5) * Math.Log(tmp);
		double series = 1.000000000190015;
		for (int i = 0; i < coefficients.Length; i++)
		{
			y += 1.0;
			series += coefficients[i] / y;
		}
		return -tmp + Math.Log(2.5066282746310005 * series / x);
	}
}
