/*
 * Copies the active project's climatology into the target project and logs a completion line.
 * Nothing happens in mode Value0 or when either project is not a TProject.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;

internal class ClimatologySyncTask : ProjectSyncTask
{
	internal ClimatologySyncTask(string name) : base(name)
	{
	}

	internal override void ApplyChanges(TBaseProject targetProject, DrawMode2 mode)
	{
		if (mode == DrawMode2.Value0)
		{
			return;
		}
		TProject tproject = targetProject as TProject;
		if (tproject != null)
		{
			TProject tproject2 = this.GetMainProject() as TProject;
			if (tproject2 != null)
			{
				tproject.Climatology.CopyFrom(tproject2.Climatology);
				ProjectSyncTask.logger("\r\n" + Localizer2.GetLocalizedString("8080") + AppConstants.ColonSeparator() + ProjectSyncTask.completionMessage);
			}
		}
	}
}
