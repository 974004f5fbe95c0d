using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PCSWMM;
using Xunit;

/// <summary>Simulation runs from the open project: the run command, scenario runs, and the start's -r -e.</summary>
public class RunTests
{
    private const string Input =
        "[TITLE]\r\nruns\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\nSTART_DATE 01/01/2024\r\nSTART_TIME 00:00:00\r\n" +
        "REPORT_START_DATE 01/01/2024\r\nREPORT_START_TIME 00:00:00\r\nEND_DATE 01/01/2024\r\nEND_TIME 06:00:00\r\n" +
        "REPORT_STEP 00:15:00\r\nROUTING_STEP 0:00:30\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\nJ2 9.5 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 9 FREE NO\r\n\r\n" +
        "[CONDUITS]\r\nC1 J1 J2 50 0.013 0 0 0 0\r\nC2 J2 O1 50 0.013 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC1 CIRCULAR 1 0 0 0 1\r\nC2 CIRCULAR 1 0 0 0 1\r\n\r\n" +
        "[COORDINATES]\r\nJ1 0 0\r\nJ2 50 0\r\nO1 100 0\r\n";

    private static string WriteProject(string folder, string name)
    {
        string input = Path.Combine(folder, name + ".inp");
        File.WriteAllText(input, Input);
        return input;
    }

    private static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "runs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Leaves the run windows to run; the other dialogs are closed as usual.</summary>
    private static bool KeepRunWindows(Form dialog) => dialog is FormRunSWMM5 || dialog is FormRunScenario;

    private static FileType Registered(FormMain main, string path) =>
        main.GetContext().list_0.FirstOrDefault(f => AppHelpers.EqualsIgnoreCaseTrimmed(f.FilePath, path));

    [Fact]
    public void RunCommandRunsTheProjectThroughTheRunnerAndLoadsItsResults()
    {
        string input = WriteProject(NewFolder(), "run");
        MainWindow.Run(main =>
        {
            main.OpenProject(input);
            MainWindow.Pump(1500);
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is FormRunSWMM5);
            FileType output = Registered(main, Path.ChangeExtension(input, ".out"));
            Assert.NotNull(output);
            Assert.True(output.TryFindFunction(AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel, out FunctionType depth));
            Assert.Equal(new[] { "J1", "J2", "O1" }, depth.Locations.Select(l => l.ID));
        }, null, KeepRunWindows);
    }

    [Fact]
    public void ScenarioRunRunsTheScenarioAndLoadsItsResults()
    {
        string folder = NewFolder();
        string input = WriteProject(folder, "base"), scenario = WriteProject(folder, "alt");
        MainWindow.Run(main =>
        {
            main.OpenProject(input);
            MainWindow.Pump(1500);
            main.gclass1_0.AddScenarioFiles(new[] { scenario }, false);
            int index = main.gclass1_0.Scenarios.FindIndex(s => s.InputPath == scenario);
            Assert.Equal(DialogResult.OK, main.RunScenario(new List<int> { index }, false));
            FileType output = Registered(main, Path.ChangeExtension(scenario, ".out"));
            Assert.NotNull(output);
            Assert.True(output.IsScenario);
            Assert.True(output.TryFindFunction(AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel, out _));
        }, null, KeepRunWindows);
    }

    [Fact]
    public void RunAndExitOptionsEndTheProgramWhenTheFileIsMissing()
    {
        string missing = Path.Combine(NewFolder(), "missing.inp");
        // The refusals are shown and closed; the window then closes on its own, before the test's step runs.
        Func<Form, bool> closeMessages = dialog => { dialog.Close(); return dialog is FormMessage; };
        Exception failure = Record.Exception(() => MainWindow.Run(main => { }, new[] { "-f", missing, "-r", "-e" }, closeMessages));
        Assert.NotNull(failure);
        Assert.Contains("shown=False closed=True", failure.Message);
    }
}
