/*
 * Replaces the target's simple controls with those of the active project when both are TProject2,
 * then logs a completion line. Mode Value0 does nothing, and nothing is logged when either project
 * is another type.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.EPANET;

internal class SimpleControlsSyncTask : ProjectSyncTask
{
	internal SimpleControlsSyncTask(string name) : base(name)
	{
	}

	internal override void ApplyChanges(TBaseProject targetProject, DrawMode2 mode)
	{
		if (mode == DrawMode2.Value0)
		{
			return;
		}
		TProject2 tproject = targetProject as TProject2;
		if (tproject != null)
		{
			TProject2 tproject2 = this.GetMainProject() as TProject2;
			if (tproject2 != null)
			{
				if (tproject != null)
				{
					tproject.SimpleControls.Clear();
				}
				if (tproject2.SimpleControls.Count > 0)
				{
					tproject.SimpleControls.AddRange(tproject2.SimpleControls);
				}
				ProjectSyncTask.logger("\r\n" + Localizer2.GetLocalizedString("9516") + AppConstants.ColonSeparator() + ProjectSyncTask.completionMessage);
			}
		}
	}
}
