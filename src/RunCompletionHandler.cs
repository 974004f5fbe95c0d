using System.Windows.Forms;

/// <summary>
/// Ends a run started by FormMain.RunSimulation once its run form has closed: a successful run
/// loads its results, any other ending (failure, stop, rolled back outputs) resets the views.
/// </summary>
internal class RunCompletionHandler
{
	internal ProjectLoadContext context;

	internal FormRunSWMM5 runForm;

	// Set once the run's ending has been handled, so it is handled only once.
	internal bool handled;

	/// <summary>The run form of a run that is not modal has closed.</summary>
	internal void runForm_FormClosed(object sender, FormClosedEventArgs e)
	{
		HandleRunEnd();
		context.RestoreAfterRun();
	}

	internal void HandleRunEnd()
	{
		if (handled || runForm == null)
		{
			return;
		}
		handled = true;
		FormMain formMain = context.mainForm;
		context.exitCode = runForm.ExitCode;
		if (context.exitCode == 0L && !runForm.RolledBack)
		{
			formMain.RunSuccessful(context.silent);
		}
		else
		{
			formMain.ResetAfterRun(context.silent);
		}
	}
}
