/*
 * Computes an empirical peak value for a subcatchment from area, width, slope, rainfall total and
 * rainfall duration. ApplyStep then uses that value as the time constant of an exponential lag on
 * rainfall, producing impervious runoff one step at a time. ValidateInputs resets the lag state,
 * logs input problems, computes PeakFlow and returns only the result of the rainfall-period check.
 * Steps must therefore follow validation and be applied in order.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

internal class PeakFlowSubcatchment : SubcatchmentModel
{
	private const double PeakCoefficient = 5.07;

	private double peakFlow;

	private double laggedIntensity;

	internal double PeakFlow
	{
		get
		{
			return peakFlow;
		}
		private set
		{
			peakFlow = value;
		}
	}

	internal PeakFlowSubcatchment(TGIS_Shape shape, ArmInterfaceExporter exporter)
		: base(shape, exporter)
	{
	}

	internal override bool ValidateInputs(Dictionary<string, RainfallWindow> windows)
	{
		laggedIntensity = 0.0;
		// The base result is ignored; problems here are logged and do not change the return value.
		base.ValidateInputs(windows);
		if (GetRainGage().GetDuration() <= 0.0)
		{
			exporter.LogError(string.Format(Localizer2.GetLocalizedString("3586"), GetRainGage().GetDuration(), GetName()));
		}
		if (GetRainGage().GetScaledTotal() <= 0.0)
		{
			exporter.LogError(string.Format(Localizer2.GetLocalizedString("3587"), GetRainGage().GetScaledTotal(), GetName()));
		}
		if (GetImperviousFraction() <= 0.0)
		{
			exporter.LogError(string.Format(Localizer2.GetLocalizedString("3583"), GetImperviousFraction(), GetName()));
		}
		ComputePeakFlow();
		return CheckRainfallPeriod();
	}

	private void ComputePeakFlow()
	{
		double num;
		double num2;
		// Non-SI inputs are converted to hectares, metres and millimetres before the same
		// power-law formula is applied, so PeakFlow comes from metric inputs either way.
		if (exporter.Project() != null && exporter.Project().UnitSystem != FieldCatalog.TUnitSystem.SI)
		{
			num = PeakCoefficient * Math.Pow(GetArea() * 0.404686, 0.18) * Math.Pow(GetWidth(), -0.36) * Math.Pow(GetSlope() * 0.3048, 0.15);
			num2 = GetRainGage().GetScaledTotal() * 25.399999618530273;
		}
		else
		{
			num = PeakCoefficient * Math.Pow(GetArea(), 0.18) * Math.Pow(GetWidth(), -0.36) * Math.Pow(GetSlope(), 0.15);
			num2 = GetRainGage().GetScaledTotal();
		}
		double peak;
		// A zero or negative rainfall total cannot be raised to the power -0.07 meaningfully, so
		// the peak is forced to 0 and reported below.
		if (num2 <= 0.0)
		{
			peak = 0.0;
		}
		else
		{
			peak = num * Math.Pow(num2, -0.07) * Math.Pow(GetRainGage().GetDuration(), 0.21) * exporter.Host().GetScale();
		}
		if (peak <= 0.0 && exporter != null)
		{
			exporter.LogError(string.Format(Localizer2.GetLocalizedString("3588"), peak, GetName()));
		}
		PeakFlow = peak;
	}

	private bool CheckRainfallPeriod()
	{
		TRaingage gage = GetRainGage().GetGage();
		TimeSeriesType series = GetRainGage().GetSeries();
		DateTime start = series.Time[0];
		DateTime end = series.Time[series.Time.Length - 1];
		// The gage start time must lie within the series time range, and start plus duration must
		// not run past the series end.
		if (gage.StartTime < start || gage.StartTime > end)
		{
			exporter.LogError(string.Format(Localizer2.GetLocalizedString("3562"), gage.StartTime, gage.ID));
			return false;
		}
		start = end;
		end = gage.StartTime.AddMinutes(gage.Duration);
		if (end > start || gage.Duration <= 0.0)
		{
			exporter.LogError(string.Format(Localizer2.GetLocalizedString("3563"), gage.Duration, gage.ID));
			return false;
		}
		return true;
	}

	internal override string GetLabel()
	{
		string text = " ";
		return ReportWriter.PadToWidth(GetName(), 20) + text + ReportWriter.PadToWidth(GetRainGage().GetGage().ID, 20) + text + ReportWriter.PadToWidth(GetRainGage().GetGage().StartTime.ToString(), 20) + text + ReportWriter.PadToWidth(GetRainGage().GetGage().Duration.ToString(), 16) + text + ReportWriter.PadToWidth(Math.Round(GetRainGage().GetAccumulated(), 3).ToString(), 20) + text + ReportWriter.PadToWidth(GetArea().ToString(), 6) + text + ReportWriter.PadToWidth(GetWidth().ToString(), 8) + text + ReportWriter.PadToWidth(GetSlope().ToString(), 12) + text + ReportWriter.PadToWidth((GetImperviousFraction() * 100.0).ToString() ?? "", 8) + text + Math.Round(PeakFlow, 3);
	}

	internal override void ApplyStep(int step)
	{
		TimeSeriesType timeSeriesType = GetRainGage().GetSeries();
		float num;
		double num2;
		if (exporter.Project() != null && exporter.Project().UnitSystem != FieldCatalog.TUnitSystem.SI)
		{
			num = 35.3147f;
			num2 = GetArea() * 0.404686;
		}
		else
		{
			num = 1f;
			num2 = GetArea();
		}
		// The time constant, in steps, shrinks as the impervious fraction grows. With a value of 1
		// the decay factor is about 0.368, so from zero lag a rainfall term of 10 raises
		// laggedIntensity to about 6.32.
		double num3 = PeakFlow * Math.Pow(1.0 + GetImperviousFraction(), -1.9) / exporter.ComputeStepMinutes();
		double num4 = Math.Pow(2.718281828459045, -1.0 / num3);
		double num5 = ToMetricRainfall(timeSeriesType.Value[step], step) * exporter.ComputeStepHours() * exporter.Host().GetOpacity();
		laggedIntensity = laggedIntensity * num4 + num5 * (1.0 - num4);
		// Tiny values are snapped to zero so that the decaying tail ends instead of lingering.
		if (laggedIntensity < 1E-10)
		{
			laggedIntensity = 0.0;
		}
		// Rain depth in mm over hectares times 10 gives m^3, then divided by step minutes and 60
		// for m^3/s; imperial results are multiplied by 35.3147 (ft^3 per m^3).
		float num6 = (float)(laggedIntensity * num2 * GetImperviousFraction() * 10.0 / exporter.ComputeStepMinutes() / 60.0);
		runoffSeries.Value[step] = num6 * num;
	}

	private double ToMetricRainfall(double value, int step)
	{
		if (exporter.Project() != null && exporter.Project().UnitSystem != FieldCatalog.TUnitSystem.SI)
		{
			return value * 25.399999618530273;
		}
		return value;
	}

	/// <summary>
	/// Recomputes PeakFlow so that it reflects inputs changed by the applied defaults.
	/// </summary>
	internal override void OnDefaultsApplied()
	{
		ComputePeakFlow();
	}
}
