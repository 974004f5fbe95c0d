/*
 * When LeftMargin() is below 51006, lists pollutants in list 26 whose Data[6] parses as a non-zero
 * number, negatives included. They go into one table titled with the caption of
 * PollutantFields()[6].
 */
using System.Collections.Generic;



internal class PollutantDecayCheck : UpgradeStep
{
	internal PollutantDecayCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (!(Project().LeftMargin() < 51006.0))
		{
			return;
		}
		double decay;
		List<ObjectReference> pollutants = new List<ObjectReference>();
		foreach (PCSWMM.TPollutant value in Project().Project().Lists[26].Values)
		{
			if (AppHelpers.TryParseDouble(value.Data[6], out decay) && decay != 0.0)
			{
				pollutants.Add(new ObjectReference(value.ID));
			}
		}
		if (pollutants.Count > 0)
		{
			string title = Localizer2.GetLocalizedString("4069") + AppConstants.ColonSeparator() + string.Format(Project().Footer(), FieldCatalog.PollutantFields()[6].CaptionText, Project().Title());
			Project().AddItem(this);
			Project().WriteTable(title, pollutants);
		}
	}

	internal override void Undo()
	{
		// Undo writes "0" into Data[6] of every pollutant, including values that never parsed. The
		// direct cast expects list 26 to hold only TPollutant entries.
		foreach (PCSWMM.TObject value in Project().Project().Lists[26].Values)
		{
			((PCSWMM.TPollutant)value).Data[6] = "0";
		}
	}
}
