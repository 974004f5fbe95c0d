/*
 * Whole-object sync for one object type that older target versions can refuse. ApplyChanges skips
 * Value0, empties the target list in Value2, runs the base TransferObjects, and writes the copies
 * back by ID.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System.Collections.Generic;

internal class VersionCheckedSyncTask : ProjectSyncTask
{
	internal VersionCheckedSyncTask(string name) : base(name)
	{
	}

	internal override bool CheckVersion(SwmmVersions.SwmmVersion version)
	{
		// Object types 35 and 36 need a version number of at least 52002. Below that, the warning
		// is stored, logged at once, and false is returned.
		if ((this.GetObjectType() == 35 || this.GetObjectType() == 36) && SwmmVersions.GetNumber(version) < 52002.0)
		{
			this.SetWarning(string.Format(Localizer2.GetLocalizedString("10845"), this.GetName(), SwmmVersions.GetName(version)));
			ProjectSyncTask.logger(this.GetWarning());
			return false;
		}
		return base.CheckVersion(version);
	}

	internal override void ApplyChanges(TBaseProject targetProject, DrawMode2 mode)
	{
		if (mode == DrawMode2.Value0)
		{
			return;
		}
		this.ResetCounters();
		if (mode == DrawMode2.Value2)
		{
			targetProject.Lists[this.GetObjectType()].Clear();
		}
		List<TObject> list = this.TransferObjects(this.GetMainProject(), targetProject, null, mode);
		if (list.Count > 0)
		{
			for (int i = 0; i < list.Count; i++)
			{
				TObject tobject = list[i];
				targetProject.Lists[this.GetObjectType()][tobject.ID] = tobject;
			}
		}
		// The stored warning is logged again here if CheckVersion set one.
		this.ReportSummary(this.GetTypeName(this.GetObjectType()), mode);
	}
}
