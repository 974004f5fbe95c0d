/// <summary>
/// Below target code 20201 from LeftMargin, selects shapes on tank column 19 matching "Yes" and
/// sets default "No"; WriteReport appends the report.
/// </summary>
internal class DdaDefaultStep : ShapeLayerOperation
{

	internal DdaDefaultStep(ReportBuilder report) : base(report)
	{
	}

	internal override void Execute()
	{
		if (base.Project().LeftMargin() < 20201.0)
		{
			FieldCatalog.FieldDefinition field = ModelConstants.TankColumnList()[19];
			this.label = field.Caption;
			base.SelectShapes(2, field.GetFieldName(), KindOfItem.Option4, "Yes");
			this.defaultValue = "No";
		}
	}

	internal override void WriteReport()
	{
		base.AppendReport();
	}
}
