/*
 * When the margin check passes and list 36 is not empty, reports how many entries list 36 holds
 * and registers the step. Undo empties list 36 and clears the inlet of every link in list 8.
 */
using System;
using PCSWMM;

internal class LinkInletReset : UpgradeStep
{
	public LinkInletReset(ReportBuilder report) : base(report)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 52002.0 && Project().TopMargin() >= 52002.0 && Project().Project().Lists[36].Count > 0)
		{
			string elementHeader = string.Format(Localizer2.GetLocalizedString("10768"), Project().Title(), Project().Project().Lists[36].Count) + "\r\n";
			Project().WriteTable(elementHeader, null);
			Project().AddItem(this);
		}
	}

	internal override void Undo()
	{
		bool changed = false;
		TProject tProject = Project().Project();
		tProject.Lists[36].Clear();
		foreach (TObject value in tProject.Lists[8].Values)
		{
			if (value is TLink tLink)
			{
				tLink.Inlet = null;
				tLink.WriteInletFields(null);
				changed = true;
			}
		}
		// The viewer is redrawn only when at least one link was cleared.
		if (changed)
		{
			AppContext.MainForm.RefreshViewer();
		}
	}
}
