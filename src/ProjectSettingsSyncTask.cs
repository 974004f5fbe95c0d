/*
 * Copies the active project's options into the target. For TProject pairs it also replaces
 * interface files, events, reporting name lists and flags, and residence-time nodes. It then logs
 * a completion line, except in mode Value0, which does nothing.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System.Collections.Generic;

internal class ProjectSettingsSyncTask : ProjectSyncTask
{
	internal ProjectSettingsSyncTask(string name) : base(name)
	{
	}

	internal override void ApplyChanges(TBaseProject targetProject, DrawMode2 mode)
	{
		if (mode == DrawMode2.Value0)
		{
			return;
		}
		if (targetProject != null)
		{
			// Options are copied for any project type; when there is no active project, CopyFrom
			// receives null.
			targetProject.Options.CopyFrom(this.GetMainProject()?.Options);
		}
		TProject tproject = targetProject as TProject;
		if (tproject != null)
		{
			TProject tproject2 = this.GetMainProject() as TProject;
			if (tproject2 != null)
			{
				// Every list is cleared before adding, so the target keeps none of its own
				// entries.
				tproject.IfaceFiles.Clear();
				tproject.IfaceFiles.AddRange(tproject2.IfaceFiles);
				tproject.Events.Clear();
				tproject.Events.AddRange(tproject2.Events);
				tproject.NodeNames.Clear();
				tproject.NodeNames.AddRange(tproject2.NodeNames);
				tproject.LinkNames.Clear();
				tproject.LinkNames.AddRange(tproject2.LinkNames);
				tproject.SubNames.Clear();
				tproject.SubNames.AddRange(tproject2.SubNames);
				tproject.ReportAllLinks = tproject2.ReportAllLinks;
				tproject.ReportAllNodes = tproject2.ReportAllNodes;
				tproject.ReportAllSub = tproject2.ReportAllSub;
				tproject.ResidenceTimeNodes.Clear();
				tproject.ResidenceTimeNodes.AddRange(tproject2.ResidenceTimeNodes);
			}
		}
		ProjectSyncTask.logger("\r\n" + Localizer2.GetLocalizedString("215") + AppConstants.ColonSeparator() + ProjectSyncTask.completionMessage);
	}
}
