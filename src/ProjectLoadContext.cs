using System;
using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// What FormMain.RunSimulation keeps for the time after the run: the options it was called with,
/// the state it changed before the run, and the run's exit code (exitCode, -1 until the run ends).
/// </summary>
internal class ProjectLoadContext
{
	internal FormMain mainForm;

	// Reload: passed by the callers that continue from a saved hot start.
	internal bool reload;

	// Silent: messages go to the log panel instead of message boxes.
	internal bool silent;

	// The graph's refresh timer was paused because scenarios are shown.
	internal bool graphTimerPaused;

	// The selected shapes of the current layer were saved (selectionLayer, selectedShapeIds).
	internal bool selectionSaved;

	// The project panel's commands were disabled for the run.
	internal bool commandsDisabled;

	// The state of the project panel's save command to put back.
	internal bool saveCommandEnabled;

	internal Action completed;

	internal long exitCode;

	internal List<long> selectedShapeIds;

	internal TGIS_LayerVector selectionLayer;

	/// <summary>
	/// Puts back what the run changed: the graph timer, the project panel's commands and the
	/// selection, then runs the completion action of the caller.
	/// </summary>
	internal void RestoreAfterRun()
	{
		try
		{
			if (graphTimerPaused)
			{
				mainForm.Graph.SetRefreshTimerEnabled(true);
			}
			if (commandsDisabled)
			{
				mainForm.ProjectCtrl.SetCommandsEnabled(saveCommandEnabled);
			}
			if (selectionSaved && selectionLayer != null && selectedShapeIds != null && selectedShapeIds.Count > 0)
			{
				VectorLayerExtensions.SetShapesSelected(selectionLayer, selectedShapeIds, true);
				mainForm.RefreshViewer();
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
		if (completed != null)
		{
			completed();
		}
	}
}
