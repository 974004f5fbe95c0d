using System.Collections.Generic;

public partial class ProjectFile
{
	// Changed animation settings mark the project as changed, as other settings forms do.
	internal void RefreshAnimationLayers() { RequestRefresh(); }

	/// <summary>
	/// Saves the project file of each given scenario and clears its modified flag. Stops at the
	/// first scenario that fails to save and returns false.
	/// </summary>
	internal bool SaveScenarios(List<ProjectScenario> scenarios, bool syncLayers)
	{
		foreach (ProjectScenario scenario in scenarios)
		{
			if (scenario.gclass1_0 != null && !scenario.gclass1_0.SaveProject(syncLayers, null, syncLayers))
			{
				return false;
			}
			scenario.IsDirty = false;
		}
		return true;
	}
}
