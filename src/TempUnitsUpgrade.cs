/*
 * An upgrade step that writes a localized line and registers itself when LeftMargin is below
 * 52002, TopMargin is at least 52002 and TempUnitsType is positive. Undo sets that type back to 0.
 */
using PCSWMM.Utility;

internal class TempUnitsUpgrade : UpgradeStep
{
	internal TempUnitsUpgrade(SwmmVersionSwitcher switcher) : base(switcher)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 52002.0 && Project().TopMargin() >= 52002.0 && Project().Project().Climatology.TempUnitsType > 0)
		{
			string text = Localizer2.GetLocalizedString("8080") + AppConstants.ColonSeparator();
			text += string.Format(Project().Header(), Localizer2.GetLocalizedString("10662"), Project().Title());
			Project().WriteLine(text);
			Project().AddItem(this);
		}
	}

	internal override void Undo()
	{
		Project().Project().Climatology.TempUnitsType = 0;
	}
}
