using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Subcatchment of runoff method 8 (LA County modified rational method). The inputs are the shape's
/// soil type, 50-year total rainfall, return period and fire factor fields; the rainfall value is
/// the one the user enters on the shape.
/// </summary>
internal class CurveOptions : SubcatchmentModel
{
	/// <summary>Return periods (years) offered in the return period field's list; the field also
	/// accepts a typed value.</summary>
	internal static readonly string[] ReturnPeriods = new string[6] { "2", "5", "10", "25", "50", "100" };

	internal CurveOptions(TGIS_Shape shape, ArmInterfaceExporter exporter) : base(shape, exporter)
	{
	}

	/// <summary>
	/// One row of the LA County report section: area, imperviousness, time of concentration, soil
	/// type, 50-year total rain, return period and fire factor, as stored on the shape.
	/// </summary>
	internal override string GetLabel()
	{
		string spacing = " ";
		return ReportWriter.PadToWidth(this.GetName(), 20) + spacing + ReportWriter.PadToWidth(this.GetArea().ToString(), 8) + spacing + ReportWriter.PadToWidth((this.GetImperviousFraction() * 100.0).ToString(), 8) + spacing + ReportWriter.PadToWidth(this.GetFieldValue(1), 22) + spacing + ReportWriter.PadToWidth(this.GetFieldValue(22), 6) + spacing + ReportWriter.PadToWidth(this.GetFieldValue(25), 13) + spacing + ReportWriter.PadToWidth(this.GetFieldValue(15), 13) + spacing + this.GetFieldValue(26);
	}

	private string GetFieldValue(int index)
	{
		return AppHelpers.GetShapeFieldString(this.GetShape(), RunoffOptions.FieldDefinitions()[index].GetFieldName());
	}
}
