/*
 * Builds the plain-text runoff report in a StringBuilder and saves it to the path in the
 * exporter's interface settings. WriteReport produces a short version with header, simulation
 * info, warnings and an optional message. WriteFullReport adds one section per runoff-method type
 * before the summary and warnings. Each section asks the exporter for subcatchments of one model
 * type and writes nothing when there are none. Otherwise it prints a starred title, padded column
 * headings between dashed rules, and one pre-formatted line per subcatchment. All output goes
 * through AppendLine, which needs builder to be created first by one of the two report methods.
 */
using System;
using System.Text;
using TatukGIS.NDK;
using PCSWMM;
using System.Linq;


internal class ReportWriter
{
	/// <summary>
	/// Supplies the unit system and simulation options used for headings and start and end times.
	/// </summary>
	private PCSWMM.TProject project;

	private ArmInterfaceExporter exporter;

	internal const string Space = " ";

	internal const int SubcatchmentWidth = 20;

	internal const int MethodWidth = 25;

	internal const string HeaderTitle = "ALTERNATIVE RUNOFF METHOD (ARM) - PCSWMM VERSION ";

	internal const string NewVersionNotice = "This is a new version of ARM - your feedback and suggestions are solicited.";

	private StringBuilder builder;

	/// <summary>
	/// These are positions in SectionTitles and in the localized labels array; the section methods
	/// index SectionTitles with the matching literals.
	/// </summary>
	private const int UnitHydrographIndex = 0;

	private const int SnyderIndex = 1;

	private const int ModifiedRationalIndex = 2;

	private const int DesbordesIndex = 3;

	private const int VenturaIndex = 4;

	private const int LaCountyIndex = 5;

	private const int TimeAreaIndex = 6;

	private const int SummaryIndex = 7;

	private const int ContinuityIndex = 8;

	/// <summary>
	/// English section headings written into the report, in the same order as the array built by
	/// GetLabels.
	/// </summary>
	internal static readonly string[] SectionTitles = new string[9]
	{
		"Unit Hydrographs Runoff Method",
		"Snyder UH Runoff Method",
		"Modified Rational Runoff Method",
		"Desbordes Runoff Method",
		"Ventura County Rational Runoff Method (BETA)",
		"LA County Rational Runoff Method (BETA)",
		"Time Area Runoff Method (BETA)",
		"ARM Runoff Summary",
		"ARM Quantity Continuity"
	};

	private static string[] labels;

	/// <summary>
	/// Builds the localized labels on the first call and caches them in the static field. Later
	/// calls return the same array until ResetLabels clears it; the next call then reloads it from
	/// the localizer.
	/// </summary>
	internal static string[] GetLabels()
	{
		if (labels == null)
		{
			labels = new string[9]
			{
				Localizer2.GetLocalizedString("10398"),
				Localizer2.GetLocalizedString("10399"),
				Localizer2.GetLocalizedString("10400"),
				Localizer2.GetLocalizedString("10401"),
				Localizer2.GetLocalizedString("10402"),
				Localizer2.GetLocalizedString("10403"),
				Localizer2.GetLocalizedString("10957"),
				Localizer2.GetLocalizedString("10404"),
				Localizer2.GetLocalizedString("10958")
			};
		}
		return labels;
	}

	internal static void ResetLabels(string[] value)
	{
		labels = null;
	}

	internal ReportWriter(ArmInterfaceExporter armExporter)
	{
		project = armExporter.Project();
		exporter = armExporter;
	}

	/// <summary>
	/// Right-pads with spaces to at least width characters; null counts as empty and longer text is
	/// returned whole. Examples: ("Area", 6) gives "Area  ", and ("Subcatchment", 5) stays
	/// unchanged.
	/// </summary>
	internal static string PadToWidth(string text, int width)
	{
		text = text ?? string.Empty;
		while (text.Length < width)
		{
			text += " ";
		}
		return text;
	}

	/// <summary>
	/// The warnings write through this writer via AppendLine, so builder must exist before
	/// warnings.WriteWarnings runs; the message, if any, follows them after a blank line.
	/// </summary>
	internal void WriteReport(ReportWarnings warnings, string message)
	{
		builder = new StringBuilder();
		WriteHeader();
		WriteSimulationInfo();
		warnings.WriteWarnings(this);
		if (!string.IsNullOrEmpty(message))
		{
			AppendLine(null);
			AppendLine(message);
		}
		AppendLine(null);
		AppendLine(null);
		SaveReport();
	}

	/// <summary>
	/// Sections appear in this call order, which differs from the index order of SectionTitles:
	/// Desbordes is called after Time Area. The summary and warnings come last.
	/// </summary>
	internal void WriteFullReport(ReportWarnings warnings)
	{
		builder = new StringBuilder();
		WriteHeader();
		WriteSimulationInfo();
		WriteUnitHydrographSection();
		WriteSnyderSection();
		WriteModifiedRationalSection();
		WriteVenturaSection();
		WriteLaCountySection();
		WriteTimeAreaSection();
		WriteDesbordesSection();
		WriteRunoffSummary();
		warnings.WriteWarnings(this);
		AppendLine(null);
		AppendLine(null);
		SaveReport();
	}

	/// <summary>
	/// Null writes an empty line; any other text is indented by two spaces, so every non-blank
	/// report line starts with that margin.
	/// </summary>
	internal void AppendLine(string line)
	{
		if (line == null)
		{
			builder.AppendLine();
		}
		else
		{
			builder.AppendLine("  " + line);
		}
	}

	private void WriteHeader()
	{
		// The dashed rule is exactly as long as the title, including the version text.
		string text = "ALTERNATIVE RUNOFF METHOD (ARM) - PCSWMM VERSION " + FormWelcome.GetFileVersion();
		string value = new string('-', text.Length);
		AppendLine(null);
		AppendLine(text);
		AppendLine(value);
		AppendLine(null);
		AppendLine("This is a new version of ARM - your feedback and suggestions are solicited.");
		AppendLine("Create a ticket, post on the PCSWMM feature request forum, or email us directly!");
		AppendLine(null);
	}

	private void WriteSimulationInfo()
	{
		// Options.Data entries 3 and 4 are joined with a space for the start time, and entries 7
		// and 8 for the end time. Labels are padded to 40 columns so the values line up.
		string text = project.Options.Data[3] + " " + project.Options.Data[4];
		AppendLine(PadToWidth("Simulation start time:", 40) + text);
		text = project.Options.Data[7] + " " + project.Options.Data[8];
		AppendLine(PadToWidth("Simulation end time:", 40) + text);
		AppendLine(PadToWidth("Runoff wet weather time steps:", 40) + exporter.ComputeStepSeconds() + " seconds");
		AppendLine(PadToWidth("Report time steps:", 40) + exporter.ReportStepSeconds() + " seconds");
		AppendLine(PadToWidth("Number of data points:", 40) + exporter.ReportStepCount());
		int count = exporter.GetSubcatchmentsOfType<PeakFlowSubcatchment>().Count;
	}

	/// <summary>
	/// Two-row header for RoutedHydrograph subcatchments: the first row carries the upper parts of
	/// the headings over blank leading columns, the second the names and units. Both rows are
	/// padded to the same widths so columns align, and the UH flow unit switches between
	/// per-millimetre and per-inch forms by unit system.
	/// </summary>
	private void WriteUnitHydrographSection()
	{
		System.Collections.Generic.List<SubcatchmentModel> list = exporter.GetSubcatchmentsOfType<RoutedHydrograph>();
		if (list.Count <= 0)
		{
			return;
		}
		WriteSectionTitle(SectionTitles[0]);
		string text = PadToWidth(null, 20) + " " + PadToWidth(null, 25) + " " + PadToWidth(null, 20) + " " + PadToWidth("Area", 6) + " " + PadToWidth("Time of Concentration", 22) + " " + PadToWidth("Time to Peak", 15) + " " + PadToWidth("Time after Peak", 18) + " " + PadToWidth("Peak UH Flow", 15) + " UH Depth";
		// The dashed rule takes its length from the first header row.
		string value = new string('-', text.Length);
		AppendLine(value);
		AppendLine(text);
		text = PadToWidth("Subcatchment", 20) + " " + PadToWidth("Runoff Method", 25) + " " + PadToWidth("Raingage", 20) + " " + PadToWidth(AreaUnit(), 6) + " " + PadToWidth("(min)", 22) + " " + PadToWidth("(min)", 15) + " " + PadToWidth("(min)", 18) + " " + PadToWidth((project.UnitSystem == FieldCatalog.TUnitSystem.SI) ? ("(m" + PCSWMM.Properties.Resources.strSuper3 + "/s/mm)") : "(CFS/in)", 15) + " " + DepthOrRateUnit(depth: true);
		AppendLine(text);
		AppendLine(value);
		WriteSubcatchmentLabels(list);
	}

	private string AreaUnit()
	{
		return (project.UnitSystem == FieldCatalog.TUnitSystem.SI) ? "(ha)" : "(ac)";
	}

	private string LengthUnit()
	{
		return (project.UnitSystem == FieldCatalog.TUnitSystem.SI) ? "(m)" : "(ft)";
	}

	private string FlowUnit()
	{
		return (project.UnitSystem == FieldCatalog.TUnitSystem.SI) ? ("(m" + PCSWMM.Properties.Resources.strSuper3 + "/s)") : "(CFS)";
	}

	/// <summary>
	/// With depth true this returns a depth unit, with false a rate per hour; any unit system other
	/// than SI uses inches.
	/// </summary>
	private string DepthOrRateUnit(bool depth)
	{
		if (depth)
		{
			return (project.UnitSystem != FieldCatalog.TUnitSystem.SI) ? "(in)" : "(mm)";
		}
		return (project.UnitSystem != FieldCatalog.TUnitSystem.SI) ? "(in/hr)" : "(mm/hr)";
	}

	private void WriteSnyderSection()
	{
		// Only converged Snyder subcatchments are listed, so the section is skipped when none
		// converged even if Snyder subcatchments exist.
		System.Collections.Generic.List<SubcatchmentHydrograph> list = GetConvergedSnyderSubcatchments();
		if (list.Count <= 0)
		{
			return;
		}
		WriteSectionTitle(SectionTitles[1]);
		// text holds the lower heading row but is built first so the rule matches its length; the
		// upper row text3 is printed above it.
		string text = PadToWidth("Subcatchment", 20) + " " + PadToWidth("of Conc. (min)", 20) + " " + PadToWidth("Coef. (hrs)", 20) + " # of iterations";
		string underline = new string('-', text.Length);
		string text3 = PadToWidth(null, 20) + " " + PadToWidth("Eq. Clark UH Time", 20) + " " + PadToWidth("Eq. Clark UH Storage", 20);
		AppendLine(underline);
		AppendLine(text3);
		AppendLine(text);
		AppendLine(underline);
		for (int i = 0; i < list.Count; i++)
		{
			// Rows come from FormatResultLine rather than from GetLabel as in the other sections.
			AppendLine(list[i].FormatResultLine());
		}
	}

	private System.Collections.Generic.List<SubcatchmentHydrograph> GetConvergedSnyderSubcatchments()
	{
		System.Collections.Generic.List<SubcatchmentHydrograph> list = new System.Collections.Generic.List<SubcatchmentHydrograph>();
		// The exporter returns base SubcatchmentModel items, so each one is type-tested before
		// IsConverged is called.
		System.Collections.Generic.List<SubcatchmentModel> list2 = exporter.GetSubcatchmentsOfType<SubcatchmentHydrograph>();
		for (int i = 0; i < list2.Count; i++)
		{
			if (list2[i] is SubcatchmentHydrograph item && item.IsConverged())
			{
				list.Add(item);
			}
		}
		return list;
	}

	private void WriteModifiedRationalSection()
	{
		System.Collections.Generic.List<SubcatchmentModel> list = exporter.GetSubcatchmentsOfType<DirectSubcatchment>();
		if (list.Count <= 0)
		{
			return;
		}
		WriteSectionTitle(SectionTitles[2]);
		// Headings for DirectSubcatchment items; the peak rainfall column uses the per-hour rate
		// unit and the last column the flow unit.
		string text = PadToWidth(null, 20) + " " + PadToWidth("Area", 6) + " " + PadToWidth(null, 12) + " " + PadToWidth("Time of Concentration", 22) + " " + PadToWidth("Steady Duration", 16) + " " + PadToWidth(null, 20) + " " + PadToWidth("Return Period", 13) + " " + PadToWidth("Peak Rainfall", 13) + " Peak Flow";
		string underline = new string('-', text.Length);
		AppendLine(underline);
		AppendLine(text);
		text = PadToWidth("Subcatchment", 20) + " " + PadToWidth(AreaUnit(), 6) + " " + PadToWidth("Runoff Coef.", 12) + " " + PadToWidth("(min)", 22) + " " + PadToWidth("(min)", 16) + " " + PadToWidth("IDF File", 20) + " " + PadToWidth("(years)", 13) + " " + PadToWidth(DepthOrRateUnit(depth: false), 13) + " " + FlowUnit();
		AppendLine(text);
		AppendLine(underline);
		WriteSubcatchmentLabels(list);
	}

	private void WriteDesbordesSection()
	{
		System.Collections.Generic.List<SubcatchmentModel> list = exporter.GetSubcatchmentsOfType<PeakFlowSubcatchment>();
		int count = list.Count;
	}

	private void SaveReport()
	{
		// Overwrites the file at the settings path, and the using block closes it even if writing
		// fails. WriteLine adds one more line break after the builder's own last one.
		using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(exporter.InterfaceSettings().string_118))
		{
			streamWriter.WriteLine(builder.ToString());
		}
	}

	private void WriteSectionTitle(string title)
	{
		// The star rules match the title length; for example, a 9-character title gets 9 stars
		// above and below it.
		string value = new string('*', title.Length);
		AppendLine(null);
		AppendLine(null);
		AppendLine(value);
		AppendLine(title);
		AppendLine(value);
		AppendLine(null);
	}

	private void WriteSubcatchmentLabels(System.Collections.Generic.List<SubcatchmentModel> subcatchments)
	{
		for (int i = 0; i < subcatchments.Count; i++)
		{
			AppendLine(subcatchments[i].GetLabel());
		}
	}

	/// <summary>
	/// Writes one FormatSummaryRow line for each item in the exporter's SubcatchmentModel list,
	/// under the summary header.
	/// </summary>
	private void WriteRunoffSummary()
	{
		WriteRunoffSummaryHeader();
		System.Collections.Generic.List<SubcatchmentModel> list = exporter.GetSubcatchmentsOfType<SubcatchmentModel>();
		for (int i = 0; i < list.Count; i++)
		{
			AppendLine(list[i].FormatSummaryRow());
		}
	}

	private void WriteRunoffSummaryHeader()
	{
		WriteSectionTitle(SectionTitles[7]);
		string text;
		string text2;
		string value;
		string value2;
		if (project.UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			text = "(mm)";
			text2 = "10^6 ltr";
		}
		else
		{
			text = "(in)";
			text2 = "10^6 gal";
		}
		value = "Total";
		value2 = "Runoff";
		// The leading spaces take the place of the Subcatchment column so that the two upper rows
		// align with the third.
		string text3 = "                     " + PadToWidth(value, 11) + " " + PadToWidth(value, 11) + " " + PadToWidth(value, 11) + " " + PadToWidth(value, 11) + " " + PadToWidth("Peak", 11) + " " + value2;
		// The four extra dashes cover the third row's trailing " (fraction)", which is four
		// characters longer than the first row's " Runoff".
		string value3 = new string('-', text3.Length + 4);
		AppendLine(value3);
		AppendLine(text3);
		text3 = "                     " + PadToWidth("Precip", 11) + " " + PadToWidth("Losses", 11) + " " + PadToWidth(value2, 11) + " " + PadToWidth(value2, 11) + " " + PadToWidth(value2, 11) + " Coeff";
		AppendLine(text3);
		text3 = PadToWidth("Subcatchment", 20) + " " + PadToWidth(text, 11) + " " + PadToWidth(text, 11) + " " + PadToWidth(text, 11) + " " + PadToWidth(text2, 11) + " " + PadToWidth(project.GetUnitSystemText(), 11) + " (fraction)";
		AppendLine(text3);
		AppendLine(value3);
	}

	/// <summary>
	/// Prints volumes as the summed fields divided by 1000 for SI or 12 otherwise, next to
	/// area-weighted depths, all with three decimals. The continuity error is the unaccounted share
	/// of precipitation in percent: precipitation 100, losses 40 and runoff 55 give
	/// (100-40-55)*100/100 = 5.000. With zero precipitation the double division yields NaN or
	/// infinity rather than throwing.
	/// </summary>
	private void WriteContinuity()
	{
		double volumeDivisor = ((project.UnitSystem == FieldCatalog.TUnitSystem.SI) ? 1000 : 12);
		double precipSum = 0.0;
		double lossSum = 0.0;
		double runoffSum = 0.0;
		double precipDepth = 0.0;
		double lossDepth = 0.0;
		double runoffDepth = 0.0;
		ComputeContinuityTotals(out precipSum, out lossSum, out runoffSum, out precipDepth, out lossDepth, out runoffDepth);
		int labelWidth = WriteContinuityHeader();
		string fmt = "N3";
		AppendLine(PadToWidth("Total precipitation", labelWidth) + " " + PadToWidth((precipSum / volumeDivisor).ToString(fmt), 13) + " " + PadToWidth(precipDepth.ToString(fmt), 13));
		AppendLine(PadToWidth("Infiltration loss", labelWidth) + " " + PadToWidth((lossSum / volumeDivisor).ToString(fmt), 13) + " " + PadToWidth(lossDepth.ToString(fmt), 13));
		AppendLine(PadToWidth("Surface runoff", labelWidth) + " " + PadToWidth((runoffSum / volumeDivisor).ToString(fmt), 13) + " " + PadToWidth(runoffDepth.ToString(fmt), 13));
		double continuityError = (precipSum - lossSum - runoffSum) * 100.0 / precipSum;
		AppendLine(PadToWidth("Continuity error", labelWidth) + " " + PadToWidth(continuityError.ToString(fmt), 13));
	}

	/// <summary>
	/// The first pass sums the areas. The second adds numeric fields 0, 1 and 2 both as plain sums
	/// and as area-weighted depths. Example: areas 1 and 3 with field 0 values of 10 and 20 give
	/// precipSum 30 and precipDepth 10*1/4 + 20*3/4 = 17.5. A total area of zero makes the depths
	/// NaN.
	/// </summary>
	private void ComputeContinuityTotals(out double precipSum, out double lossSum, out double runoffSum, out double precipDepth, out double lossDepth, out double runoffDepth)
	{
		double totalArea = 0.0;
		runoffSum = (lossSum = (precipSum = 0.0));
		runoffDepth = (lossDepth = (precipDepth = 0.0));
		System.Collections.Generic.List<SubcatchmentModel> list = exporter.GetSubcatchmentsOfType<SubcatchmentModel>();
		for (int i = 0; i < list.Count; i++)
		{
			totalArea += list[i].GetArea();
		}
		for (int j = 0; j < list.Count; j++)
		{
			precipSum += list[j].GetNumericField(0);
			lossSum += list[j].GetNumericField(1);
			runoffSum += list[j].GetNumericField(2);
			precipDepth += (double)list[j].GetNumericField(0) * list[j].GetArea() / totalArea;
			lossDepth += (double)list[j].GetNumericField(1) * list[j].GetArea() / totalArea;
			runoffDepth += (double)list[j].GetNumericField(2) * list[j].GetArea() / totalArea;
		}
	}

	/// <summary>
	/// Chooses SI or US unit labels, writes the continuity heading, and returns the title length;
	/// WriteContinuity uses that length as the label column width so the rows line up under the
	/// title.
	/// </summary>
	private int WriteContinuityHeader()
	{
		ContinuityTotals totals = default(ContinuityTotals);
		totals.owner = this;
		if (project.UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			totals.depthUnit = "mm";
			totals.volumeUnit = "hectare-m";
		}
		else
		{
			totals.depthUnit = "in";
			totals.volumeUnit = "acre-feet";
		}
		WriteContinuityTitle(SectionTitles[8], ref totals);
		return totals.LabelWidth;
	}

	/// <summary>
	/// Headings for RainfallRunoffModel subcatchments; here the area unit is always written as
	/// acres, whatever the unit system.
	/// </summary>
	private void WriteVenturaSection()
	{
		System.Collections.Generic.List<SubcatchmentModel> list = exporter.GetSubcatchmentsOfType<RainfallRunoffModel>();
		if (list.Count <= 0)
		{
			return;
		}
		WriteSectionTitle(SectionTitles[4]);
		string text = PadToWidth(null, 20) + " " + PadToWidth("Area", 8) + " " + PadToWidth("Imperv.", 8) + " " + PadToWidth("Time of Concentration", 22) + " " + PadToWidth(null, 8) + " " + PadToWidth("", 36) + " " + PadToWidth("Return Period", 13) + " " + PadToWidth("Soil", 10) + " Hydrograph";
		string underline = new string('-', text.Length);
		AppendLine(underline);
		AppendLine(text);
		text = PadToWidth("Subcatchment", 20) + " " + PadToWidth("(ac)", 8) + " " + PadToWidth("(%)", 8) + " " + PadToWidth("(min)", 22) + " " + PadToWidth("Version", 8) + " " + PadToWidth("Rainfall Zone", 36) + " " + PadToWidth("(years)", 13) + " " + PadToWidth("Type", 10) + " Fattening";
		AppendLine(text);
		AppendLine(underline);
		WriteSubcatchmentLabels(list);
	}

	/// <summary>
	/// Headings for CurveOptions subcatchments; the area is written as acres and the 50-year rain
	/// in inches, whatever the unit system.
	/// </summary>
	private void WriteLaCountySection()
	{
		System.Collections.Generic.List<SubcatchmentModel> list = exporter.GetSubcatchmentsOfType<CurveOptions>();
		if (list.Count <= 0)
		{
			return;
		}
		WriteSectionTitle(SectionTitles[5]);
		string text = PadToWidth(null, 20) + " " + PadToWidth("Area", 8) + " " + PadToWidth("Imperv.", 8) + " " + PadToWidth("Time of Concentration", 22) + " " + PadToWidth("Soil", 6) + " " + PadToWidth("50-year Total", 13) + " " + PadToWidth("Return Period", 13) + " Fire  ";
		string underline = new string('-', text.Length);
		AppendLine(underline);
		AppendLine(text);
		text = PadToWidth("Subcatchment", 20) + " " + PadToWidth("(ac)", 8) + " " + PadToWidth("(%)", 8) + " " + PadToWidth("(min)", 22) + " " + PadToWidth("Type", 6) + " " + PadToWidth("Rain (in)", 13) + " " + PadToWidth("(years)", 13) + " Factor";
		AppendLine(text);
		AppendLine(underline);
		WriteSubcatchmentLabels(list);
	}

	/// <summary>
	/// Headings for ConvolutionSubcatchment items; the area is written as hectares, whatever the
	/// unit system.
	/// </summary>
	private void WriteTimeAreaSection()
	{
		System.Collections.Generic.List<SubcatchmentModel> list = exporter.GetSubcatchmentsOfType<ConvolutionSubcatchment>();
		if (list.Count <= 0)
		{
			return;
		}
		WriteSectionTitle(SectionTitles[6]);
		string text = PadToWidth(null, 20) + " " + PadToWidth("Area", 8) + " " + PadToWidth("Imperv.", 8) + " " + PadToWidth("Time of Concentration", 22);
		string underline = new string('-', text.Length);
		AppendLine(underline);
		AppendLine(text);
		text = PadToWidth("Subcatchment", 20) + " " + PadToWidth("(ha)", 8) + " " + PadToWidth("(%)", 8) + " " + PadToWidth("(min)", 22);
		AppendLine(text);
		AppendLine(underline);
		WriteSubcatchmentLabels(list);
	}

	/// <summary>
	/// Sets totals.LabelWidth through the ref parameter; ContinuityTotals is a struct, so without
	/// ref the caller's copy would keep a width of 0.
	/// </summary>
	private void WriteContinuityTitle(string title, ref ContinuityTotals totals)
	{
		totals.LabelWidth = title.Length;
		string value = new string('*', title.Length);
		string value2 = new string('-', 13);
		AppendLine(null);
		AppendLine(null);
		AppendLine(value + " " + PadToWidth("Volume", 13) + " " + PadToWidth("Depth", 13));
		AppendLine(title + " " + PadToWidth(totals.volumeUnit, 13) + " " + PadToWidth(totals.depthUnit, 13));
		AppendLine(value + " " + value2 + " " + value2);
	}

	/// <summary>
	/// Carries the unit labels into WriteContinuityTitle and the label width back out to
	/// WriteContinuityHeader.
	/// </summary>
	private struct ContinuityTotals
	{
		public int LabelWidth;

		public ReportWriter owner;

		public string volumeUnit;

		public string depthUnit;
	}
}
