using System.Windows.Forms;

/// <summary>
/// Ends a run started by FormMain.RunSimulation once its run form has closed: a successful run
/// loads its results, any other ending (failure, stop, rolled back outputs) resets the views.
/// </summary>
internal class RunCompletionHandler
{
	internal ProjectLoadContext class123_0;

	internal FormRunSWMM5 formRunSWMM5_0;

	// Set once the run's ending has been handled, so it is handled only once.
	internal bool bool_0;

	/// <summary>The run form of a run that is not modal has closed.</summary>
	internal void method_0(object sender, FormClosedEventArgs e)
	{
		method_1();
		class123_0.method_0();
	}

	internal void method_1()
	{
		if (bool_0 || formRunSWMM5_0 == null)
		{
			return;
		}
		bool_0 = true;
		FormMain formMain = class123_0.formMain_0;
		class123_0.long_0 = formRunSWMM5_0.ExitCode;
		if (class123_0.long_0 == 0L && !formRunSWMM5_0.RolledBack)
		{
			formMain.RunSuccessful(class123_0.bool_1);
		}
		else
		{
			formMain.ResetAfterRun(class123_0.bool_1);
		}
	}
}
