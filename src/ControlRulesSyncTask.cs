/*
 * Replaces the target project's control rules with the active project's rules and logs a
 * completion line, except in mode Value0, which does nothing.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;

internal class ControlRulesSyncTask : ProjectSyncTask
{
	internal ControlRulesSyncTask(string name) : base(name)
	{
	}

	internal override void ApplyChanges(TBaseProject targetProject, DrawMode2 mode)
	{
		if (mode == DrawMode2.Value0)
		{
			return;
		}
		// Clearing first means an empty source leaves the target with no rules at all.
		targetProject.ControlRules.Clear();
		if (this.GetMainProject().ControlRules.Count > 0)
		{
			targetProject.ControlRules.AddRange(this.GetMainProject().ControlRules);
		}
		ProjectSyncTask.logger("\r\n" + Localizer2.GetLocalizedString("1467") + AppConstants.ColonSeparator() + ProjectSyncTask.completionMessage);
	}
}
