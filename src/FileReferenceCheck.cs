/*
 * When LeftMargin() is below 51015, selects layer 0 shapes by the infiltration model field,
 * compared with the project-wide option Options.Data[1]. MatchesValue returns false for empty
 * values and otherwise inverts the base comparison. UpdateShape runs the base update, then reloads
 * infiltration data into the subcatchment with the shape's name.
 */
using System.Windows.Forms;
using TatukGIS.NDK;



internal class FileReferenceCheck : ShapeLayerOperation
{
	private string currentOptionValue;

	internal FileReferenceCheck(ReportBuilder builder)
		: base(builder)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 51015.0)
		{
			currentOptionValue = AppContext.MainForm.GetProject().Options.Data[1];
			label = FieldCatalog.InfiltrationModelField.CaptionText;
			SelectShapes(0, FieldCatalog.InfiltrationModelField.ShortName, KindOfItem.Option4, currentOptionValue);
			// The project option also becomes the default value. It is assigned after SelectShapes
			// has run.
			defaultValue = currentOptionValue;
		}
	}

	internal override bool MatchesValue(string value, string expected)
	{
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}
		return !base.MatchesValue(value, expected);
	}

	internal override void UpdateShape(TatukGIS.NDK.TGIS_Shape shape)
	{
		base.UpdateShape(shape);
		// A null shape yields a null name, which is still passed to FindSubcatch.
		string name = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
		AppContext.MainForm.GetProject().FindSubcatch(name).LoadInfiltration(shape);
	}

	internal override void WriteReport()
	{
		AppendReport();
	}
}
