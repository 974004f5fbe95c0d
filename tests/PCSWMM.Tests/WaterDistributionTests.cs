using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PCSWMM;
using Xunit;

/// <summary>Water-distribution projects in the main window: the run command, results on the map and the profile.</summary>
public class WaterDistributionTests
{
    private const string Network =
        "[TITLE]\r\nnetwork\r\n\r\n[JUNCTIONS]\r\nJ0 12 0\r\nJ1 10 5 Pat1\r\nJ2 9 5\r\nJ3 8 3\r\n\r\n[RESERVOIRS]\r\nR1 50\r\n\r\n" +
        "[TANKS]\r\nT1 40 3 1 6 10 0\r\n\r\n[PIPES]\r\nP1 R1 J0 100 200 100 0 Open\r\nP2 J1 J2 100 150 100 0 Open\r\n" +
        "P3 J2 J3 100 150 100 0 Open\r\nP4 J3 T1 100 150 100 0 Open\r\n\r\n[PUMPS]\r\nPU1 J0 J1 HEAD C1\r\n\r\n[CURVES]\r\nC1 10 60\r\n\r\n" +
        "[PATTERNS]\r\nPat1 1.0 1.2 0.8\r\n\r\n[TIMES]\r\nDURATION 6:00\r\nHYDRAULIC TIMESTEP 0:15\r\nREPORT TIMESTEP 0:15\r\n\r\n" +
        "[OPTIONS]\r\nUNITS LPS\r\n\r\n[COORDINATES]\r\nJ0 -100 0\r\nJ1 0 0\r\nJ2 100 0\r\nJ3 200 0\r\nR1 -200 0\r\nT1 300 0\r\n\r\n[END]\r\n";

    /// <summary>
    /// Opens the network in a new folder and runs it with F5, as the run command does; the run
    /// window is left to run and the texts of the program's log windows are kept in <paramref name="logs"/>;
    /// <paramref name="onDialog"/> may take a dialog first.
    /// </summary>
    private static void OpenAndRun(List<string> logs, Action<FormMain, string> job, Func<Form, bool> onDialog = null)
    {
        string folder = Path.Combine(Path.GetTempPath(), "network-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string input = Path.Combine(folder, "network.inp");
        File.WriteAllText(input, Network);
        MainWindow.Run(main =>
        {
            main.OpenProject(input);
            MainWindow.Pump(1500);
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            job(main, input);
        }, null, dialog =>
        {
            if (onDialog != null && onDialog(dialog)) return true;
            if (dialog is FormTextEditor) logs.Add(dialog.Text);
            return dialog is FormRunSWMM5;
        });
        Directory.Delete(folder, true);
    }

    [Fact]
    public void RunCommandRunsTheNetworkAndLoadsItsResults()
    {
        var logs = new List<string>();
        var seen = new List<string>();
        var failures = new List<Exception>();
        // Two patterns added in the pattern editor, one and three values typed into its new row, OK.
        Func<Form, bool> patterns = ModelJobTests.OnForm<FormENPattern>(form =>
        {
            var grid = (DataGridView)MainWindow.Field(form, "grid");
            foreach (string[] values in new[] { new[] { "1.5" }, new[] { "0.5", "2", "3" } })
            {
                form.Controls.OfType<Button>().First(b => b.Text == "Add").PerformClick();
                foreach (string value in values)
                {
                    grid.CurrentCell = grid[1, grid.NewRowIndex];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = value;
                    grid.EndEdit();
                }
            }
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
        }, failures);
        // J2's base demand typed in the demands editor and in the panel's demand dialog: "abc" is refused with the editor's message, 2.5 is kept, OK.
        int refused = 0;
        Action<Form> type = form =>
        {
            var grid = (DataGridView)MainWindow.Field(form, "grid");
            foreach (string value in new[] { "abc", "2.5" })
            {
                grid.CurrentCell = grid[1, 0];
                if (!grid.IsCurrentCellInEditMode) grid.BeginEdit(true);
                grid.EditingControl.Text = value;
                grid.EndEdit();
            }
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
        };
        Func<Form, bool> demands = ModelJobTests.OnForm<FormENDemands>(type, failures), demand = ModelJobTests.OnForm<FormENDemand>(type, failures);
        OpenAndRun(logs, (main, input) =>
        {
            FileType output = main.GetContext().list_0.Single(f => AppHelpers.EqualsIgnoreCaseTrimmed(f.FilePath, Path.ChangeExtension(input, ".out")));
            Assert.True(output.TryFindFunction(AppConstants.SaveMenuLabel, ModelConstants.TimeSeriesDemandList()[2].DisplayName, out FunctionType pressure));
            Assert.True(output.TryFindFunction(AppConstants.PrintMenuTitle, ModelConstants.TimeSeriesColumnList()[0].DisplayName, out FunctionType flow));
            Assert.True(pressure.Locations[1].EnsureLoaded());
            seen.Add(string.Join(",", pressure.Locations.Select(l => l.ID)) + " " + pressure.Locations[1].Value.Length);
            seen.Add(string.Join(",", flow.Locations.Select(l => l.ID)));
            main.gclass27_0.ShowPatternForm(string.Empty);
            main.gclass27_0.ShowDemandsForm("J2");
            main.gclass27_0.FindShapeInLayer(0, "J2").IsSelected = true;
            new DemandEditor().EditValue(null, null, null);
            // Saved, closed and reopened, the project is a water-distribution project with its objects.
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, input));
            main.OpenProject(input);
            MainWindow.Pump(300);
            seen.Add(main.IsEpanetEngine() + " " + string.Join(",", Enumerable.Range(0, 5).Select(i => main.GetEpanetProject()?.Lists[i].Count)));
            seen.Add(string.Join(" | ", main.GetEpanetProject().Lists[6].Values.Select(p => p.ID + " " + string.Join(" ", ((TPattern)p).Multipliers))));
            seen.Add("J2 " + main.GetEpanetProject().FindJunction("J2").Data[6] + " refused " + refused);
            // A shape on the pipe layer with no pipe of its name in the model is left alone when its values are taken in.
            var pipe = ((TatukGIS.NDK.TGIS_LayerVector)main.gclass27_0.FindShapeInLayer(3, "P2").Layer).CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc);
            pipe.SetField("Name", "P9");
            main.gclass27_0.AssignShapeToObject(3, pipe);
        }, dialog =>
        {
            if (!(dialog is FormMessage) || !Environment.StackTrace.Contains("grid_DataError")) return patterns(dialog) || demands(dialog) || demand(dialog);
            refused++;
            dialog.Close();
            return true;
        });
        Assert.Empty(failures);
        Assert.Equal(new[] { "J0,J1,J2,J3,R1,T1 25", "P1,P2,P3,P4,PU1", "True 4,1,1,4,1", "Pat1 1.0 1.2 0.8 | Pat2 1.5 | Pat3 0.5 2 3", "J2 2.5 refused 2" }, seen);
        Assert.Empty(logs);
    }

    [Fact]
    public void MapShowsAJunctionsPressureAndAPipesFlowAfterARun()
    {
        var logs = new List<string>();
        var seen = new List<string>();
        string tracing = null;
        bool created = false;
        OpenAndRun(logs, (main, input) =>
        {
            // The map's result choices, as picked by their names for the junctions and the pipes.
            main.ModelBridge.NodeStyle.LowLabel = ModelConstants.TimeSeriesDemandList()[2].DisplayName;
            main.ModelBridge.LinkStyle.LowLabel = ModelConstants.TimeSeriesColumnList()[0].DisplayName;
            main.MapPanel.ApplyLayerChanges();
            foreach (LayerStyle style in new[] { main.ModelBridge.NodeStyle, main.ModelBridge.LinkStyle })
                seen.Add($"{style.IsEnabled} {style.Expression} {style.SelectedFunction?.Type}");
            // Source tracing scenarios created into a folder of the project's: the project stays open and saves.
            tracing = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(input), "tracing")).FullName;
            main.ShowSourceTracingDialog();
            Assert.Equal("network, Source Tracing, R1.inp True True", string.Join(",", Directory.GetFiles(tracing, "*.inp").Select(Path.GetFileName)) + " " + (main.GetEpanetProject() != null) + " " + main.SaveProject());
        }, dialog =>
        {
            if (!(dialog is FormSourceTracingScenarios) || created) return false;
            created = true;
            ((Control)MainWindow.Field(dialog, "txtDst")).Text = tracing;
            // Clicked after the harness's tick, so the boxes the click opens are seen by the harness.
            dialog.BeginInvoke((Action)(() => MainWindow.Call(dialog, "btnCreate_Click", dialog, EventArgs.Empty)));
            return true;
        });
        Assert.Equal(new[] { "True TSPressure 9229", "True TSFlow 905" }, seen);
        Assert.Empty(logs);
    }

    [Fact]
    public void ProfileBetweenTwoJunctionsFollowsThePipesWithResults()
    {
        var logs = new List<string>();
        var seen = new List<string>();
        OpenAndRun(logs, (main, input) =>
        {
            Assert.True(main.gclass34_0.TraceProfile("J1,J3", AppConstants.SaveMenuLabel + "," + AppConstants.SaveMenuLabel, 0, null));
            main.HydraulicPanel.StartRender(true, true, null);
            ProfileRenderer profile = main.HydraulicPanel.GetCurrentProfile();
            seen.AddRange(profile.Nodes.Select(n => n.Name + " " + n.HasResults).Concat(profile.Conduits.Select(c => c.Name + " " + c.HasHeadResults)));
        });
        Assert.Equal(new[] { "J1 True", "J2 True", "J3 True", "P2 True", "P3 True" }, seen);
        Assert.Empty(logs);
    }
}
