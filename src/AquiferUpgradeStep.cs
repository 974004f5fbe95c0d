/*
 * Flags aquifers whose Data[13] is set, but only when LeftMargin() is below 51006. It lists them
 * in a captioned report table and registers itself. Undo clears Data[13] on every aquifer in list
 * 28, listed or not.
 */
using System.Collections.Generic;
using PCSWMM;

internal class AquiferUpgradeStep : UpgradeStep
{
	internal AquiferUpgradeStep(SwmmVersionSwitcher switcher) : base(switcher)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 51006d)
		{
			List<ObjectReference> items = new List<ObjectReference>();
			foreach (TAquifer aquifer in Project().Project().Lists[28].Values)
			{
				if (!string.IsNullOrEmpty(aquifer.Data[13]))
				{
					items.Add(new ObjectReference(aquifer.ID));
				}
			}
			// Registered only when at least one aquifer was listed.
			if (items.Count > 0)
			{
				string caption = Project().Project().GetListDisplayName(28) + AppConstants.ColonSeparator() + string.Format(Project().Header(), FormAquifer.EditorColumns()[13].CaptionText, Project().Title());
				Project().WriteTable(caption, items);
				Project().AddItem(this);
			}
		}
	}

	internal override void Undo()
	{
		foreach (TObject item in Project().Project().Lists[28].Values)
		{
			((TAquifer)item).Data[13] = string.Empty;
		}
	}
}
