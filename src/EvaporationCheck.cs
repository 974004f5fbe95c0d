/*
 * Checks three climatology settings against LeftMargin()/TopMargin() thresholds and writes one
 * line for each setting that is in use. Undo reverts the same settings. Execute registers the step
 * before any test, so Undo runs even when no line was written. That is why Undo repeats the
 * thresholds itself.
 */
using TatukGIS.NDK;


internal class EvaporationCheck : UpgradeStep
{
	internal EvaporationCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		Project().AddItem(this);
		string text = Localizer2.GetLocalizedString("3609");
		if (Project().LeftMargin() < 50014.0 && !string.IsNullOrEmpty(Project().Project().Climatology.RecoveryPat))
		{
			Project().WriteLine(text + string.Format(Localizer2.GetLocalizedString("3610"), Project().Title()));
		}
		if (Project().LeftMargin() < 50016.0 && Project().Project().Climatology.EvapType == 5)
		{
			Project().WriteLine(text + string.Format(Localizer2.GetLocalizedString("3611"), Project().Title()));
		}
		if (Project().LeftMargin() < 50021.0 && Project().TopMargin() > 50018.0 && Project().Project().Climatology.EvapDryOnly)
		{
			Project().WriteLine(text + string.Format(Localizer2.GetLocalizedString("3612"), Project().Title()));
		}
	}

	internal override void Undo()
	{
		PCSWMM.TProject tProject = Project().Project();
		if (Project().LeftMargin() < 50014.0)
		{
			// RecoveryPat is cleared whenever the threshold holds, even if it is already empty.
			tProject.Climatology.RecoveryPat = string.Empty;
		}
		// Only EvapType 5 is replaced: it becomes 0 and the first EvapData entry becomes "0".
		// Other types keep their data.
		if (Project().LeftMargin() < 50016.0 && tProject.Climatology.EvapType == 5)
		{
			tProject.Climatology.EvapType = 0;
			tProject.Climatology.EvapData[0] = "0";
		}
		if (Project().LeftMargin() < 50021.0 && Project().TopMargin() > 50018.0)
		{
			tProject.Climatology.EvapDryOnly = false;
		}
	}
}
