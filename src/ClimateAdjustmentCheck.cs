using TatukGIS.NDK;


/// <summary>
/// Flags climate adjustment values the target engine version cannot read, and clears them on Undo.
/// </summary>
internal class ClimateAdjustmentCheck : UpgradeStep
{
	private bool hasCondAdjustments;

	internal ClimateAdjustmentCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		// Runs only when the range from LeftMargin to TopMargin crosses 51006, so the target is at
		// or below it while the other side is above.
		if (Project().LeftMargin() <= 51006.0 && Project().TopMargin() > 51006.0)
		{
			bool flag = false;
			// Each adjustment array is scanned over 12 entries; one non-empty entry in any of the
			// three arrays is enough to report.
			for (int i = 0; i < 12; i++)
			{
				if (!string.IsNullOrEmpty(Project().Project().Climatology.TempAdjust[i]))
				{
					flag = true;
				}
				if (!string.IsNullOrEmpty(Project().Project().Climatology.EvapAdjust[i]))
				{
					flag = true;
				}
				if (!string.IsNullOrEmpty(Project().Project().Climatology.RainAdjust[i]))
				{
					flag = true;
				}
			}
			if (flag)
			{
				string text = Localizer2.GetLocalizedString("8080") + AppConstants.ColonSeparator() + string.Format(Project().Header(), Localizer2.GetLocalizedString("8818"), Project().Title());
				Project().WriteLine(text);
				Project().AddItem(this);
			}
		}
	}

	/// <summary>
	/// Conditional adjustments and the monthly arrays are cleared separately: when
	/// CheckCondAdjustments set the flag, only CondAdjust is emptied and the other three arrays
	/// stay as they are.
	/// </summary>
	internal override void Undo()
	{
		if (hasCondAdjustments)
		{
			ClearCondAdjustments();
			return;
		}
		for (int i = 0; i < 12; i++)
		{
			Project().Project().Climatology.TempAdjust[i] = string.Empty;
			Project().Project().Climatology.EvapAdjust[i] = string.Empty;
			Project().Project().Climatology.RainAdjust[i] = string.Empty;
		}
	}

	private void ClearCondAdjustments()
	{
		for (int i = 0; i < 12; i++)
		{
			Project().Project().Climatology.CondAdjust[i] = string.Empty;
		}
	}

	/// <summary>
	/// Uses a 51007 threshold instead of 51006, so it can flag a project that Execute passes over.
	/// </summary>
	internal void CheckCondAdjustments()
	{
		if (Project().LeftMargin() <= 51007.0 && Project().TopMargin() > 51007.0)
		{
			for (int i = 0; i < 12; i++)
			{
				if (!string.IsNullOrEmpty(Project().Project().Climatology.CondAdjust[i]))
				{
					hasCondAdjustments = true;
				}
			}
			if (hasCondAdjustments)
			{
				string text = Localizer2.GetLocalizedString("8080") + AppConstants.ColonSeparator() + string.Format(Project().Header(), Localizer2.GetLocalizedString("7887") + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("8818"), Project().Title());
				Project().WriteLine(text);
				Project().AddItem(this);
			}
		}
	}
}
