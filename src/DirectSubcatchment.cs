/*
 * Builds a trapezoid runoff hydrograph for a subcatchment from attributes on its map shape.
 * ValidateInputs must run first: it reads the runoff coefficient, steady duration, return period
 * and IDF name, evaluates the rainfall intensity and derives the peak flow. ApplyStep then fills
 * one runoff value per step, WriteAttributes writes the intensity back to the shape, and GetLabel
 * formats one report row. OnDefaultsApplied only recomputes the peak flow from the stored values.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Modified rational method: the storm lasts the time of concentration plus the steady duration,
/// its intensity i comes from the IDF curve for the return period, and the runoff rises over Tc to
/// Q = C i A, stays there for the steady duration and falls back to zero over Tc. No rain gage is
/// used.
/// </summary>
internal class DirectSubcatchment : SubcatchmentModel
{
	private double runoffCoefficient;

	private string idfName;

	private double returnPeriod;

	private double steadyDuration;

	private double peakRainfall;

	private double peakFlow;

	internal DirectSubcatchment(TGIS_Shape shape, ArmInterfaceExporter exporter)
		: base(shape, exporter)
	{
	}

	internal override bool ValidateInputs(Dictionary<string, RainfallWindow> rainGages)
	{
		// The base validation runs first and its result is returned unchanged; errors found below
		// are logged but never make the result false.
		bool result = base.ValidateInputs(rainGages);
		InitializeStorage();
		FieldCatalog.FieldDefinition[] fields = RunoffOptions.FieldDefinitions();
		// An out-of-range coefficient is logged but kept, so it still enters the peak flow.
		runoffCoefficient = AppHelpers.ToDoubleOrZero(GetShape().GetField(fields[9].GetFieldName()));
		if (runoffCoefficient <= 0.0 || runoffCoefficient > 1.0)
		{
			exporter.LogError(BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("8456"), fields[9].Caption, runoffCoefficient));
		}
		steadyDuration = AppHelpers.ToDoubleOrZero(GetShape().GetField(fields[16].GetFieldName()));
		// A negative steady duration is logged and replaced by zero, which makes the hydrograph a
		// triangle.
		if (steadyDuration < 0.0)
		{
			exporter.LogError(BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("8456"), fields[16].Caption, steadyDuration));
			steadyDuration = 0.0;
		}
		returnPeriod = AppHelpers.ToDoubleOrZero(GetShape().GetField(fields[15].GetFieldName()));
		idfName = AppHelpers.GetShapeFieldString(GetShape(), fields[14].GetFieldName());
		// Reset so that a missing curve or return period leaves the intensity, and hence the peak
		// flow, at zero.
		peakRainfall = 0.0;
		IdfCurve curve = string.IsNullOrEmpty(idfName) ? null : IdfCurve.LoadByName(idfName);
		PowerCurveFit fit;
		if (curve == null)
		{
			exporter.LogError(BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("9608"), fields[14].Caption) + AppConstants.ColonSeparator() + idfName);
		}
		else if (!curve.TryGetPoint(returnPeriod, out fit))
		{
			exporter.LogError(BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("9608"), fields[15].Caption) + AppConstants.ColonSeparator() + returnPeriod);
		}
		else
		{
			// The intensity is taken for a duration of GetStorage() plus the steady duration, the
			// span that the rising limb and the plateau cover.
			peakRainfall = fit.Evaluate(curve.IsHourly, GetStorage() + steadyDuration);
		}
		ComputePeakFlow();
		return result;
	}

	/// <summary>Q = C i A: cfs from in/h and acres, or m3/s from mm/h and hectares.</summary>
	private void ComputePeakFlow()
	{
		if (exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			// C 0.5, i 50 mm/h and 2 ha give 0.5 × 50 × 2 / 360 ≈ 0.139 m3/s.
			peakFlow = runoffCoefficient * peakRainfall * GetArea() / 360.0;
		}
		else
		{
			// C 0.5, i 2 in/h and 3 acres give 0.5 × 2 × 3 × 1.00833 ≈ 3.03 cfs.
			peakFlow = runoffCoefficient * peakRainfall * GetArea() * 1.00833;
		}
	}

	internal override void ApplyStep(int step)
	{
		// Time is counted in minutes from the first step, and GetStorage() serves as Tc in the
		// same units.
		double time = (runoffSeries.Time[step] - runoffSeries.Time[0]).TotalMinutes;
		double tc = GetStorage();
		double flow;
		// A zero Tc gives no runoff at all, which also avoids the divisions by tc below.
		if (tc <= 0.0 || time < 0.0)
		{
			flow = 0.0;
		}
		else if (time < tc)
		{
			flow = peakFlow * time / tc;
		}
		else if (time <= tc + steadyDuration)
		{
			flow = peakFlow;
		}
		else
		{
			// Falling limb, clamped at zero. With Tc 30, steady duration 20 and peak 1, times 15,
			// 40, 65 and 80 give 0.5, 1, 0.5 and 0.
			flow = Math.Max(0.0, peakFlow * (2.0 * tc + steadyDuration - time) / tc);
		}
		runoffSeries.Value[step] = (float)flow;
	}

	protected override void WriteAttributes(TGIS_Shape shape)
	{
		// The intensity is stored rounded to three decimals.
		shape.SetField(RunoffOptions.FieldDefinitions()[17].GetFieldName(), Math.Round(peakRainfall, 3));
	}

	internal override string GetLabel()
	{
		string separator = " ";
		// Fixed widths keep the report columns aligned; the last value, the peak flow, is left
		// unpadded.
		return ReportWriter.PadToWidth(GetName(), 20) + separator + ReportWriter.PadToWidth(GetArea().ToString(), 6) + separator + ReportWriter.PadToWidth(runoffCoefficient.ToString(), 12) + separator + ReportWriter.PadToWidth(FormatStorage(), 22) + separator + ReportWriter.PadToWidth(steadyDuration.ToString(), 16) + separator + ReportWriter.PadToWidth(idfName, 20) + separator + ReportWriter.PadToWidth(returnPeriod.ToString(), 13) + separator + ReportWriter.PadToWidth(Math.Round(peakRainfall, 3).ToString(), 13) + separator + Math.Round(peakFlow, 3);
	}

	internal override void OnDefaultsApplied()
	{
		ComputePeakFlow();
	}
}
