/// <summary>
/// When the event list is non-empty, LeftMargin() is below 51011 and TopMargin() is above 51010,
/// Execute writes one header line and registers the step. Undo clears all events.
/// </summary>
internal class EventsCheck : UpgradeStep
{
	internal EventsCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (Project().Project().Events.Count > 0 && Project().LeftMargin() < 51011.0 && Project().TopMargin() > 51010.0)
		{
			string text = string.Format(Project().Header(), Localizer2.GetLocalizedString("5104"), Project().Title());
			Project().WriteLine(text);
			Project().AddItem(this);
		}
	}

	internal override void Undo()
	{
		Project().Project().Events.Clear();
	}
}
