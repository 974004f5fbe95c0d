using System;
using PCSWMM;

public partial class GigaChart
{
	// The event group list of the scatter tab; index 0 shows all groups.
	internal ComboBoxWithDefaultText scatterTypeCombo { get { return unitsCombo; } set { unitsCombo = value; } }

	// Shows (true) or hides the profile's current-time marker; hidden while the profile shows no time step.
	internal void SetChangeStepMode(bool showMarker) { SetSuppressUpdates(showMarker); }

	/// <summary>
	/// Summarizes the realtime (radar) databases of the graph again, e.g. after the forecast cone
	/// changed, and redraws when something is plotted.
	/// </summary>
	internal void RefreshRadarGraph()
	{
		try
		{
			if (mainForm == null || mainForm.GetContext() == null || mainForm.GetContext().Files == null)
			{
				return;
			}
			bool changed = false;
			for (int i = 0; i < mainForm.GetContext().Files.Count; i++)
			{
				if (mainForm.GetContext().Files[i].IsRealtimeDB)
				{
					RefreshRealtimeFile(i, false);
					changed = true;
				}
			}
			if (changed && functionTypes.Count > 0)
			{
				RefreshView(true);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
}
