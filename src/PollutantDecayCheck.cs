using System.Collections.Generic;



/// <summary>
/// Same approach as the initial value check, using data index 6 and a 51006 threshold.
/// </summary>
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
		double num;
		List<ObjectReference> list = new List<ObjectReference>();
		foreach (PCSWMM.TPollutant value in Project().Project().Lists[26].Values)
		{
			if (AppHelpers.TryParseDouble(value.Data[6], out num) && num != 0.0)
			{
				list.Add(new ObjectReference(value.ID));
			}
		}
		if (list.Count > 0)
		{
			string text = Localizer2.GetLocalizedString("4069") + AppConstants.ColonSeparator() + string.Format(Project().Footer(), FieldCatalog.PollutantFields()[6].CaptionText, Project().Title());
			Project().AddItem(this);
			Project().WriteTable(text, list);
		}
	}

	internal override void Undo()
	{
		// Resets every pollutant in the list to "0".
		foreach (PCSWMM.TObject value in Project().Project().Lists[26].Values)
		{
			((PCSWMM.TPollutant)value).Data[6] = "0";
		}
	}
}
