/*
 * Scans the project's keyword items for composite keywords and for seven kinds of premise rule,
 * builds one report line per kind and writes them under a localized heading. The step is
 * registered only if something was found. Undo walks the same list and removes every item that
 * Execute would report, then stores the list back. The two methods share no state, so they stay in
 * agreement only while both keep the same chain of checks.
 */
using System.Collections.Generic;

internal class ObsoleteResultsCleanup : UpgradeStep
{
	public ObsoleteResultsCleanup(ReportBuilder report)
		: base(report)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 52002.0 && Project().TopMargin() >= 52002.0)
		{
			// One slot per kind, and the slot order sets the order of lines in the report; a null
			// slot means nothing of that kind was seen.
			string[] messages = new string[8];
			int compositeIndex = 0;
			int gageIndex = 1;
			int nodeDepthIndex = 2;
			int fullFlowIndex = 3;
			int linkDepthIndex = 4;
			int velocityIndex = 5;
			int lengthIndex = 6;
			int slopeIndex = 7;
			// Each report line is a tab followed by Header() formatted with the item name and the
			// project title.
			string format = "\t" + Project().Header();
			foreach (KeywordItem item in Project().Project().GetKeywordItems(null, false))
			{
				if (item is CompositeKeyword)
				{
					// Every composite keyword adds its own line, while each rule kind below keeps
					// only the line from its last match.
					if (messages[compositeIndex] == null)
					{
						messages[compositeIndex] = string.Format(format, item.Name, Project().Title());
					}
					else
					{
						messages[compositeIndex] += string.Format(format, item.Name, Project().Title());
					}
				}
				else if (item is PremiseRule rule)
				{
					// The checks run in order and the first match wins, so a rule counts as one
					// kind only; a rule that passes both HasPlainPremise and a MaxDepth check is
					// reported as GAGE.
					if (rule.HasPlainPremise())
					{
						messages[gageIndex] = string.Format(format, "GAGE", Project().Title());
					}
					else if (rule.HasPremise(PrintQuality.Value1, "MaxDepth"))
					{
						messages[nodeDepthIndex] = string.Format(format, "Node MaxDepth", Project().Title());
					}
					else if (rule.HasPremise(PrintQuality.Value2, "FullFlow"))
					{
						messages[fullFlowIndex] = string.Format(format, "Link FullFlow", Project().Title());
					}
					else if (rule.HasPremise(PrintQuality.Value2, "MaxDepth"))
					{
						messages[linkDepthIndex] = string.Format(format, "Link MaxDepth", Project().Title());
					}
					else if (rule.HasPremise(PrintQuality.Value2, "Velocity"))
					{
						messages[velocityIndex] = string.Format(format, "Link Velocity", Project().Title());
					}
					else if (rule.HasPremise(PrintQuality.Value2, "Length"))
					{
						messages[lengthIndex] = string.Format(format, "Link Length", Project().Title());
					}
					else if (rule.HasPremise(PrintQuality.Value2, "Slope"))
					{
						messages[slopeIndex] = string.Format(format, "Link Slope", Project().Title());
					}
				}
			}
			// Joins the non-null slots in slot order; if no kind was found, report stays null and
			// nothing is written or registered.
			string report = null;
			string[] array = messages;
			foreach (string message in array)
			{
				if (message != null)
				{
					if (report == null)
					{
						report = message;
					}
					else
					{
						report += message;
					}
				}
			}
			if (report != null)
			{
				Project().WriteTable(Localizer2.GetLocalizedString("1467") + AppConstants.ColonSeparator(), null);
				Project().WriteTable(report, null);
				Project().AddItem(this);
			}
		}
	}

	internal override void Undo()
	{
		List<KeywordItem> list = Project().Project().GetKeywordItems(null, false);
		// Walking from the end keeps the indices of unvisited items valid after RemoveAt.
		for (int num = list.Count - 1; num >= 0; num--)
		{
			if (list[num] is CompositeKeyword)
			{
				list.RemoveAt(num);
				continue;
			}
			if (!(list[num] is PremiseRule rule))
			{
				continue;
			}
			if (rule.HasPlainPremise())
			{
				list.RemoveAt(num);
			}
			else if (rule.HasPremise(PrintQuality.Value1, "MaxDepth"))
			{
				list.RemoveAt(num);
			}
			else if (rule.HasPremise(PrintQuality.Value2, "FullFlow"))
			{
				list.RemoveAt(num);
			}
			else if (rule.HasPremise(PrintQuality.Value2, "MaxDepth"))
			{
				list.RemoveAt(num);
			}
			else if (rule.HasPremise(PrintQuality.Value2, "Velocity"))
			{
				list.RemoveAt(num);
			}
			else if (rule.HasPremise(PrintQuality.Value2, "Length"))
			{
				list.RemoveAt(num);
			}
			else if (rule.HasPremise(PrintQuality.Value2, "Slope"))
			{
				list.RemoveAt(num);
			}
		}
		Project().Project().SetKeywordItems(list);
	}
}
