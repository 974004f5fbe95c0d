using System;
using System.IO;
using System.Linq;
using PCSWMM;
using Xunit;

/// <summary>Results files read as the graph reads them: registered in the open project, each series loaded on demand.</summary>
public class ResultsTests
{
    internal const string StormwaterInput =
        "[TITLE]\r\nresults\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\nSTART_DATE 01/01/2024\r\nSTART_TIME 00:00:00\r\n" +
        "REPORT_START_DATE 01/01/2024\r\nREPORT_START_TIME 00:00:00\r\nEND_DATE 01/01/2024\r\nEND_TIME 06:00:00\r\n" +
        "REPORT_STEP 00:15:00\r\nROUTING_STEP 0:00:30\r\n\r\n[RAINGAGES]\r\nG1 INTENSITY 0:15 1.0 TIMESERIES T1\r\n\r\n" +
        "[SUBCATCHMENTS]\r\nS1 G1 J1 1 25 100 0.5 0\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\nJ2 9.5 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 9 FREE NO\r\n\r\n" +
        "[CONDUITS]\r\nC1 J1 J2 50 0.013 0 0 0 0\r\nC2 J2 O1 50 0.013 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC1 CIRCULAR 1 0 0 0 1\r\nC2 CIRCULAR 1 0 0 0 1\r\n\r\n" +
        "[COORDINATES]\r\nJ1 0 0\r\nJ2 50 0\r\nO1 100 0\r\n";

    private const string WaterInput =
        "[TITLE]\r\nnetwork\r\n\r\n[JUNCTIONS]\r\nJ1 10 5\r\nJ2 9 5\r\n\r\n[RESERVOIRS]\r\nR1 50\r\n\r\n" +
        "[PIPES]\r\nP1 R1 J1 100 200 100 0 Open\r\nP2 J1 J2 100 150 100 0 Open\r\n\r\n" +
        "[TIMES]\r\nDURATION 6:00\r\nHYDRAULIC TIMESTEP 0:15\r\nREPORT TIMESTEP 0:15\r\n\r\n[OPTIONS]\r\nUNITS LPS\r\n\r\n" +
        "[COORDINATES]\r\nJ1 0 0\r\nJ2 100 0\r\nR1 -100 0\r\n\r\n[END]\r\n";

    /// <summary>Writes the input into a new folder and runs the runner program on it, as the run window does.</summary>
    internal static string RunToOutput(string name, string text, string command)
    {
        string folder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string input = Path.Combine(folder, name + ".inp");
        File.WriteAllText(input, text);
        var runner = FormRunSWMM5.StartRunner($" {command} \"{input}\" ");
        Assert.True(runner.WaitForExit(60000));
        Assert.Equal(0, runner.ExitCode);
        return Path.ChangeExtension(input, ".out");
    }

    [Fact]
    public void StormwaterOutputGivesEachObjectItsPoints()
    {
        string output = RunToOutput("results", StormwaterInput, "-r");
        MainWindow.Run(main =>
        {
            main.OpenProject(Path.ChangeExtension(output, ".inp"));
            MainWindow.Pump(500);
            Assert.True(main.GetContext().OpenFile(output, true, false, out FileType file));
            var categories = file.Fns.Select(f => f.Category).Distinct().ToList();
            Assert.Equal(new[] { AppConstants.OpenMenuLabel, AppConstants.SaveMenuLabel, AppConstants.PrintMenuTitle, AppConstants.ErrorMessageHeader }, categories);
            Assert.All(categories, c => Assert.False(string.IsNullOrEmpty(c)));
            // Within a category each variable has its own name, so the graph keeps them apart.
            Assert.All(file.Fns.GroupBy(f => f.Category), g => Assert.Equal(g.Count(), g.Select(f => f.Type).Distinct().Count()));
            Assert.True(file.TryFindFunction(AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel, out FunctionType depth));
            Assert.Equal(new[] { "J1", "J2", "O1" }, depth.Locations.Select(l => l.ID));
            foreach (FunctionType fn in file.Fns)
            {
                foreach (TimeSeriesType series in fn.Locations)
                {
                    Assert.True(series.EnsureLoaded(), fn.Category + "/" + fn.Type + "/" + series.ID);
                    Assert.Equal(24, series.Value.Length);
                }
            }
        });
    }

    [Fact]
    public void WaterDistributionOutputLoads()
    {
        string output = RunToOutput("network", WaterInput, "-r2");
        MainWindow.Run(main =>
        {
            Assert.True(main.GetContext().OpenFile(output, true, false, out FileType file));
            Assert.Contains(file.Fns, f => f.CategoryIs(AppConstants.SaveMenuLabel) && f.Locations.Select(l => l.ID).SequenceEqual(new[] { "J1", "J2", "R1" }));
            Assert.Contains(file.Fns, f => f.CategoryIs(AppConstants.PrintMenuTitle) && f.Locations.Select(l => l.ID).SequenceEqual(new[] { "P1", "P2" }));
        });
    }
}
