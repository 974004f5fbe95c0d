/// <summary>
/// When LeftMargin() is below 50021 and TopMargin() is above 50018, writes one line per land-use
/// nonpoint source whose first buildup entry is "EXT", ignoring case and surrounding spaces. The
/// step is registered once if any were found. Undo, without rechecking thresholds, sets each such
/// entry to "NONE" and its fourth buildup entry to "0".
/// </summary>
internal class NonpointSourceCheck : UpgradeStep
{
	internal NonpointSourceCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 50021.0 && Project().TopMargin() > 50018.0)
		{
			bool flag = false;
			foreach (PCSWMM.TLanduse value in Project().Project().Lists[27].Values)
			{
				for (int i = 0; i < value.NonpointSources.Count; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(value.NonpointSources[i].BuildupData[0], "EXT"))
					{
						Project().WriteLine(string.Format(Localizer2.GetLocalizedString("3622"), Project().Title(), value.ID, value.NonpointSources[i].ID));
						flag = true;
					}
				}
			}
			if (flag)
			{
				Project().AddItem(this);
			}
		}
	}

	internal override void Undo()
	{
		foreach (PCSWMM.TLanduse value in Project().Project().Lists[27].Values)
		{
			for (int i = 0; i < value.NonpointSources.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(value.NonpointSources[i].BuildupData[0], "EXT"))
				{
					value.NonpointSources[i].BuildupData[0] = "NONE";
					value.NonpointSources[i].BuildupData[3] = "0";
				}
			}
		}
	}
}
