/*
 * Checks reporting options against LeftMargin()/TopMargin() thresholds and writes warning lines,
 * and Undo resets the same options. Below 51006 it tests option 34, the legacy options (below
 * 50014) and the three report defaults. From 51006 up to 51013 it tests only the defaults.
 * Separately, option 21 equal to "NONE" is tested when LeftMargin() is below 52002 and TopMargin()
 * is at least 52002. Entering either of the first two branches registers the step even if no line
 * was written.
 */
using System;

internal class ReportOptionsCheck : UpgradeStep
{
	/// <summary>
	/// A localized prefix placed before the option 34 and legacy warnings. The 3608 line, the
	/// default checks and the option 21 line do not use it.
	/// </summary>
	private string warningPrefix;

	internal ReportOptionsCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
		warningPrefix = Localizer2.GetLocalizedString("3602");
	}

	internal override void Execute()
	{
		bool flag = false;
		if (Project().LeftMargin() < 51006.0)
		{
			flag = true;
			// The option 34 warning needs lists 2 and 25 both non-empty and the option reading
			// YES, ignoring case and surrounding spaces.
			if (Project().Project().Lists[2].Count > 0 && Project().Project().Lists[25].Count > 0 && AppHelpers.EqualsIgnoreCaseTrimmed(Project().Project().Options.Data[34], "YES"))
			{
				Project().WriteLine(warningPrefix + string.Format(Localizer2.GetLocalizedString("8220"), Project().Title()));
			}
			if (Project().LeftMargin() < 50014.0)
			{
				CheckLegacyReportOptions();
			}
			CheckReportDefaults();
		}
		else if (Project().LeftMargin() < 51013.0)
		{
			flag = true;
			CheckReportDefaults();
		}
		if (Project().LeftMargin() < 52002.0 && Project().TopMargin() >= 52002.0 && AppHelpers.EqualsIgnoreCaseTrimmed(Project().Project().Options.Data[21], "NONE"))
		{
			string text = Localizer2.GetLocalizedString("4180") + AppConstants.ColonSeparator() + string.Format(Project().Header(), Localizer2.GetLocalizedString("10770"), Project().Title());
			Project().WriteLine(text);
			flag = true;
		}
		if (flag)
		{
			Project().AddItem(this);
		}
	}

	/// <summary>
	/// Options 30 to 33 are each flagged only when their related collection has entries (list 31,
	/// list 28, nodes, list 26) and the option reads YES. A single line covers any report-all flag
	/// that is off.
	/// </summary>
	private void CheckLegacyReportOptions()
	{
		if (Project().Project().Lists[31].Count > 0 && AppHelpers.EqualsIgnoreCaseTrimmed(Project().Project().Options.Data[30], "YES"))
		{
			Project().WriteLine(warningPrefix + string.Format(Localizer2.GetLocalizedString("3603"), Project().Title()));
		}
		if (Project().Project().Lists[28].Count > 0 && AppHelpers.EqualsIgnoreCaseTrimmed(Project().Project().Options.Data[31], "YES"))
		{
			Project().WriteLine(warningPrefix + string.Format(Localizer2.GetLocalizedString("3604"), Project().Title()));
		}
		if (Project().Project().CountNodes() > 0 && AppHelpers.EqualsIgnoreCaseTrimmed(Project().Project().Options.Data[32], "YES"))
		{
			Project().WriteLine(warningPrefix + string.Format(Localizer2.GetLocalizedString("3605"), Project().Title()));
		}
		if (Project().Project().Lists[26].Count > 0 && AppHelpers.EqualsIgnoreCaseTrimmed(Project().Project().Options.Data[33], "YES"))
		{
			Project().WriteLine(warningPrefix + string.Format(Localizer2.GetLocalizedString("3606"), Project().Title()));
		}
		if (Convert.ToDouble(Project().Project().Options.Data[28]) != 0.0)
		{
			Project().WriteLine(warningPrefix + string.Format(Localizer2.GetLocalizedString("3607"), Project().Title()));
		}
		if (!Project().Project().ReportAllLinks || !Project().Project().ReportAllNodes || !Project().Project().ReportAllSub)
		{
			Project().WriteLine(string.Format(Localizer2.GetLocalizedString("3608"), Project().Title()));
		}
	}

	private void CheckReportDefaults()
	{
		CheckFirstReportOption();
		CheckSecondReportOption();
		CheckReportAverage();
	}

	private void CheckFirstReportOption()
	{
		// Matching ignores case and surrounding spaces, so a stored " yes " equals a default of
		// "YES".
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(Project().Project().Options.Data[41], FieldCatalog.GetDefaultOptionValues()[41]))
		{
			string text = Localizer2.GetLocalizedString("4180") + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("1188") + "\r\n\t";
			Project().WriteLine(text + string.Format(Project().Header(), Localizer2.GetLocalizedString("9872"), Project().Title()));
		}
	}

	private void CheckSecondReportOption()
	{
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(Project().Project().Options.Data[42], FieldCatalog.GetDefaultOptionValues()[42]))
		{
			string text = Localizer2.GetLocalizedString("4180") + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("4166") + "\r\n\t";
			Project().WriteLine(text + string.Format(Project().Header(), Localizer2.GetLocalizedString("9873"), Project().Title()));
		}
	}

	private void CheckReportAverage()
	{
		if (Project().Project().Options.ReportAverage)
		{
			string text = Localizer2.GetLocalizedString("4180") + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("853") + "\r\n\t";
			Project().WriteLine(text + string.Format(Project().Header(), Localizer2.GetLocalizedString("9874"), Project().Title()));
		}
	}

	internal override void Undo()
	{
		PCSWMM.TProject tProject = Project().Project();
		// Repeats Execute's thresholds, so the options reset here are the ones that were tested.
		// Inside each branch they are written unconditionally.
		if (Project().LeftMargin() < 51006.0)
		{
			tProject.Options.Data[34] = "NO";
			if (Project().LeftMargin() < 50014.0)
			{
				tProject.Options.Data[30] = "NO";
				tProject.Options.Data[31] = "NO";
				tProject.Options.Data[32] = "NO";
				tProject.Options.Data[33] = "NO";
				// "0" is the value Execute treats as not flagged for option 28.
				tProject.Options.Data[28] = "0";
				tProject.ReportAllLinks = true;
				tProject.ReportAllNodes = true;
				tProject.ReportAllSub = true;
			}
			ResetReportDefaults();
		}
		else if (Project().LeftMargin() < 51013.0)
		{
			ResetReportDefaults();
		}
		// The NONE test is repeated so that any other value of option 21 is kept.
		if (Project().LeftMargin() < 52002.0 && Project().TopMargin() >= 52002.0 && AppHelpers.EqualsIgnoreCaseTrimmed(Project().Project().Options.Data[21], "NONE"))
		{
			Project().Project().Options.Data[21] = FieldCatalog.GetDefaultOptionValues()[21];
		}
	}

	/// <summary>
	/// Clears all three conditions that CheckReportDefaults tests, so none of its lines would be
	/// written again.
	/// </summary>
	private void ResetReportDefaults()
	{
		PCSWMM.TProject tProject = Project().Project();
		// Option 41 takes its reset value from smethod_70, the same source the check compares
		// it with.
		tProject.Options.Data[41] = FieldCatalog.GetDefaultOptionValues()[41];
		tProject.Options.Data[42] = FieldCatalog.GetDefaultOptionValues()[42];
		tProject.Options.ReportAverage = false;
	}
}
