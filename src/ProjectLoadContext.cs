using System;
using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// What FormMain.RunSimulation keeps for the time after the run: the options it was called with,
/// the state it changed before the run, and the run's exit code (long_0, -1 until the run ends).
/// </summary>
internal class ProjectLoadContext
{
	internal FormMain formMain_0;

	// Reload: passed by the callers that continue from a saved hot start.
	internal bool bool_0;

	// Silent: messages go to the log panel instead of message boxes.
	internal bool bool_1;

	// The graph's refresh timer was paused because scenarios are shown.
	internal bool bool_2;

	// The selected shapes of the current layer were saved (tgis_LayerVector_0, list_0).
	internal bool bool_3;

	// The project panel's commands were disabled for the run.
	internal bool bool_4;

	// The state of the project panel's save command to put back.
	internal bool bool_5;

	internal Action action_0;

	internal long long_0;

	internal List<long> list_0;

	internal TGIS_LayerVector tgis_LayerVector_0;

	/// <summary>
	/// Puts back what the run changed: the graph timer, the project panel's commands and the
	/// selection, then runs the completion action of the caller.
	/// </summary>
	internal void method_0()
	{
		try
		{
			if (bool_2)
			{
				formMain_0.Graph.SetRefreshTimerEnabled(true);
			}
			if (bool_4)
			{
				formMain_0.ProjectCtrl.SetCommandsEnabled(bool_5);
			}
			if (bool_3 && tgis_LayerVector_0 != null && list_0 != null && list_0.Count > 0)
			{
				VectorLayerExtensions.SetShapesSelected(tgis_LayerVector_0, list_0, true);
				formMain_0.RefreshViewer();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
		if (action_0 != null)
		{
			action_0();
		}
	}
}
