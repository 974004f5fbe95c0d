/// <summary>
/// Execute reads the infiltration model index. It sets resetToFirstOption when the index is 3 and
/// LeftMargin() is below 51006, and resetToSecondOption when it is 4 and LeftMargin() is below
/// 51010. Each case writes a warning, and the step is registered once. Undo writes
/// InfiltrationModelKeywords[0] or [1] into Options.Data[1], with the first flag taking precedence.
/// The flags are never cleared, so a repeated Execute keeps earlier results.
/// </summary>
internal class RoutingModelCheck : UpgradeStep
{
	private bool resetToFirstOption;

	private bool resetToSecondOption;

	internal RoutingModelCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		int num = Project().Project().Options.GetInfiltrationModelIndex();
		if (num == 3 && Project().LeftMargin() < 51006.0)
		{
			resetToFirstOption = true;
			Project().WriteLine(Localizer2.GetLocalizedString("3602") + string.Format(Project().Header(), Localizer2.GetLocalizedString("6731"), Project().Title()));
		}
		if (num == 4 && Project().LeftMargin() < 51010.0)
		{
			resetToSecondOption = true;
			Project().WriteLine(Localizer2.GetLocalizedString("3602") + string.Format(Project().Header(), FieldCatalog.GetInfiltrationModelChoices()[4], Project().Title()));
		}
		if (resetToSecondOption || resetToFirstOption)
		{
			Project().AddItem(this);
		}
	}

	internal override void Undo()
	{
		if (resetToFirstOption)
		{
			Project().Project().Options.Data[1] = FieldCatalog.InfiltrationModelKeywords[0];
		}
		else if (resetToSecondOption)
		{
			Project().Project().Options.Data[1] = FieldCatalog.InfiltrationModelKeywords[1];
		}
	}
}
