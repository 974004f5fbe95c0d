/*
 * Reports subcatchment LID usages whose Data[5] parses as a positive number, listing each as
 * "subcatchment : LID". This applies when LeftMargin() is at least 50021 and below 51013 and
 * TopMargin() is at least 51013.
 */
using System.Collections.Generic;


internal class LidDataCheck : UpgradeStep
{
	internal LidDataCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 50021.0)
		{
			return;
		}
		if (Project().LeftMargin() < 51013.0 && Project().TopMargin() >= 51013.0)
		{
			List<ObjectReference> list = new List<ObjectReference>();
			foreach (PCSWMM.TSubcatch value in Project().Project().Lists[3].Values)
			{
				for (int i = 0; i < value.LIDs.Count; i++)
				{
					if (AppHelpers.TryParseDouble(value.LIDs[i].Data[5], out var num) && num > 0.0)
					{
						// Both IDs are joined into one entry. For example, subcatchment S1 with
						// usage L1 gives "S1 : L1".
						list.Add(new ObjectReference(value.ID + " : " + value.LIDs[i].ID));
					}
				}
			}
			if (list.Count > 0)
			{
				Project().AddItem(this);
				Project().WriteTable(Localizer2.GetLocalizedString("4113") + AppConstants.ColonSeparator() + string.Format(Project().Header(), Localizer2.GetLocalizedString("9851"), Project().Title()), list);
			}
		}
	}

	/// <summary>
	/// Undo sets Data[5] to "0" on every usage of every subcatchment, not only on the reported
	/// ones, and does not recheck the thresholds.
	/// </summary>
	internal override void Undo()
	{
		foreach (PCSWMM.TSubcatch value in Project().Project().Lists[3].Values)
		{
			for (int i = 0; i < value.LIDs.Count; i++)
			{
				value.LIDs[i].Data[5] = "0";
			}
		}
	}
}
