/// <summary>
/// When LeftMargin() is below 50014, a fresh step is made for each layer index from 1 to 4 and
/// selects shapes by the BASEPATTRN field. Each step with matches gets an empty default value and
/// is registered, and it reports its layer's shapes in a captioned table.
/// </summary>
internal class BasePatternUpgradeStep : ShapeLayerOperation
{
	internal BasePatternUpgradeStep(ReportBuilder builder) : base(builder)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 50014d)
		{
			for (int i = 1; i <= 4; i++)
			{
				BasePatternUpgradeStep step = new BasePatternUpgradeStep(Project());
				step.SelectShapes(i, "BASEPATTRN", KindOfItem.Option0, null);
				if (step.items.Count > 0)
				{
					step.defaultValue = string.Empty;
					Project().AddItem(step);
				}
			}
		}
	}

	internal override void WriteReport()
	{
		string text = string.Format(Localizer2.GetLocalizedString("3617"), AppConstants.ToolbarLabels()[layerIndex], Project().Title());
		Project().WriteTable(text, items);
	}
}
