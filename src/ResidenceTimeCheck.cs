/// <summary>
/// Execute does nothing. CheckResidenceTimeReset writes one header line and registers the step when
/// switching from SWMM5_1_912_v1 to another version while residence-time nodes exist. Undo clears
/// those nodes.
/// </summary>
internal class ResidenceTimeCheck : UpgradeStep
{
	internal ResidenceTimeCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal void CheckResidenceTimeReset(SwmmVersions.SwmmVersion oldVersion, SwmmVersions.SwmmVersion newVersion)
	{
		if (oldVersion == SwmmVersions.SwmmVersion.SWMM5_1_912_v1 && newVersion != SwmmVersions.SwmmVersion.SWMM5_1_912_v1 && Project().Project().ResidenceTimeNodes.Count > 0)
		{
			string text = string.Format(Project().Header(), AppConstants.SimulationLabel, Project().Title());
			Project().WriteLine(text);
			Project().AddItem(this);
		}
	}

	internal override void Execute()
	{
	}

	internal override void Undo()
	{
		Project().Project().ResidenceTimeNodes.Clear();
	}
}
