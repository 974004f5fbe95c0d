/*
 * Copies demand data from each junction in the active project to the junction with the same ID in
 * the target, then logs a count and the IDs. Only pairs that are TJunc on both sides are touched,
 * nothing is added or removed, and mode Value0 does nothing.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.EPANET;
using System.Text;

internal class JunctionSyncTask : ProjectSyncTask
{
	internal JunctionSyncTask(string name) : base(name)
	{
	}

	internal override void ApplyChanges(TBaseProject targetProject, DrawMode2 mode)
	{
		if (mode == DrawMode2.Value0)
		{
			return;
		}
		int num = 0;
		StringBuilder stringBuilder = new StringBuilder();
		foreach (TObject tobject in targetProject.Lists[0].Values)
		{
			TObject tobject2;
			this.GetMainProject().Lists[0].TryGetValue(tobject.ID, out tobject2);
			TJunc tjunc = tobject2 as TJunc;
			if (tjunc != null)
			{
				TJunc tjunc2 = tobject as TJunc;
				if (tjunc2 != null)
				{
					tjunc2.CopyDemandsFrom(tjunc);
					// A line break comes before IDs 0, 10, 20 and so on, so the list starts on a
					// new line and holds ten IDs per line.
					if (num % 10 == 0)
					{
						stringBuilder.AppendLine();
					}
					num++;
					stringBuilder.Append("\t" + tobject.ID);
				}
			}
		}
		// Nothing is logged when no junction pair matched.
		if (stringBuilder.Length > 0)
		{
			ProjectSyncTask.logger("\r\n" + Localizer2.GetLocalizedString("9386") + AppConstants.ColonSeparator() + string.Format(ProjectSyncTask.itemCountFormat, num));
			ProjectSyncTask.logger(stringBuilder.ToString());
		}
	}
}
