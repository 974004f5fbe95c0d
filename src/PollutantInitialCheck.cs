/*
 * When LeftMargin() is below 50017, lists pollutants whose Data[5] parses as a non-zero number in
 * one table titled by localized string 3620, registering the step before the table is written.
 */
using System.Collections.Generic;



internal class PollutantInitialCheck : UpgradeStep
{
	internal PollutantInitialCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (!(Project().LeftMargin() < 50017.0))
		{
			return;
		}
		double num;
		List<ObjectReference> list = new List<ObjectReference>();
		foreach (PCSWMM.TPollutant value in Project().Project().Lists[26].Values)
		{
			if (AppHelpers.TryParseDouble(value.Data[5], out num) && num != 0.0)
			{
				list.Add(new ObjectReference(value.ID));
			}
		}
		if (list.Count > 0)
		{
			Project().AddItem(this);
			string text = string.Format(Localizer2.GetLocalizedString("3620"), "", Project().Title());
			Project().WriteTable(text, list);
		}
	}

	internal override void Undo()
	{
		// Every pollutant gets "0.0", including ones whose Data[5] was empty or unparsable.
		foreach (PCSWMM.TObject value in Project().Project().Lists[26].Values)
		{
			((PCSWMM.TPollutant)value).Data[5] = "0.0";
		}
	}
}
