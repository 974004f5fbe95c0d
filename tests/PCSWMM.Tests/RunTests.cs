using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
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

    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>Ticks the named nodes' depth series of a results file in the graph's tree, as clicks on their check images do.</summary>
    private static List<TimeSeriesType> TickDepths(GigaChart graph, string output, params string[] nodes)
    {
        var tree = (TreeView)typeof(GigaChart).GetField("fileTree", Any).GetValue(graph);
        TreeNode file = tree.Nodes.Cast<TreeNode>().Single(n => (n.Tag as FileType)?.FilePath == output);
        TreeNode depth = file.Nodes.Cast<TreeNode>().Single(n => n.Text == AppConstants.SaveMenuLabel).Nodes.Cast<TreeNode>()
            .Single(n => ((FunctionType)n.Tag).TypeIs(AppConstants.ConnectionLabel));
        MainWindow.Call(graph, "fileTree_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(depth, MouseButtons.Left, 1, 0, 0));
        foreach (TreeNode series in depth.Nodes.Cast<TreeNode>().Where(n => nodes.Contains(n.Text)).ToList())
            MainWindow.Call(graph, "ToggleNodeSelection", series);
        return (List<TimeSeriesType>)typeof(GigaChart).GetField("timeSeriesTypes", Any).GetValue(graph);
    }

    /// <summary>
    /// The graph's two toggles that together show other scenarios' series beside the project's
    /// (kept by the program across starts, so each test sets them).
    /// </summary>
    private static void CompareScenarios(GigaChart graph, bool on)
    {
        foreach (string command in new[] { "AutoRefreshCommand", "PropertiesCommand" })
            ((NCommand)typeof(GigaChart).GetField(command, Any).GetValue(graph)).Checked = on;
    }

    private static FileType Registered(FormMain main, string path) =>
        main.GetContext().list_0.FirstOrDefault(f => AppHelpers.EqualsIgnoreCaseTrimmed(f.FilePath, path));

    [Fact]
    public void RunCommandRunsTheProjectThroughTheRunnerAndLoadsItsResults()
    {
        string folder = NewFolder(), input = WriteProject(folder, "run"), copy = Path.Combine(folder, "copy", "adjusted.inp");
        string zero = Path.Combine(folder, "zero.inp"), observed = Path.Combine(folder, "observed.tsf");
        bool sensitivity = false, chosen = false, saved = false, filterOff = false, refused = false;
        double axisDays = 0;
        // J1's observed depth, for the sensitivity's observed-only option.
        File.WriteAllText(observed, "IDs:\tJ1\r\nDate/Time\t" + AppConstants.ConnectionLabel + "\r\nM/d/yyyy H:mm\tm\r\n1/1/2024 0:00\t0.1\r\n1/1/2024 6:00\t0.1\r\n");
        MainWindow.Run(main =>
        {
            main.OpenProject(input);
            MainWindow.Pump(1500);
            main.Graph.OpenFilePaths(new List<string> { observed }, false);
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is FormRunSWMM5);
            FileType output = Registered(main, Path.ChangeExtension(input, ".out"));
            Assert.NotNull(output);
            Assert.True(output.TryFindFunction(AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel, out FunctionType depth));
            Assert.Equal(new[] { "J1", "J2", "O1" }, depth.Locations.Select(l => l.ID));

            // Sensitivity on the conduits' roughness, 10 % uncertain (the level a coloured table cell sets):
            // ticked, Next, slider +50, Run, then Save results as a project.
            foreach (string id in new[] { "C1", "C2" })
                ((TLink)main.GetProject().FindAnyLink(id)).UncertainData[Array.IndexOf(IndexSetHelper.ConduitValues, 6)] = 10;
            main.ShowSensitivityDialog();

            // A project whose simulation ends as it starts: the run window refuses it and runs nothing.
            File.WriteAllText(zero, Input.Replace("END_TIME 06:00:00", "END_TIME 00:00:00"));
            Assert.True(main.CloseProjectInternal(false, false, false, false, true, null));
            main.OpenProject(zero);
            MainWindow.Pump(1500);
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            Assert.True(refused);
            Assert.False(File.Exists(Path.ChangeExtension(zero, ".rpt")));
        }, null, dialog =>
        {
            if (dialog is FormRunSWMM5 && axisDays == 0)
            {
                var axis = ((Gigasoft.ProEssentials.Pesgo)MainWindow.Field(dialog, "graph")).PeGrid.Configure;
                axisDays = axis.ManualMaxX - axis.ManualMinX;
            }
            if (dialog is FormMessage && Environment.StackTrace.Contains("ReadSimulationDuration"))
            {
                refused = true;
                return CommandTests.AcceptLater(dialog);
            }
            if (dialog is FormSensitivity && dialog.Visible && !sensitivity)
            {
                sensitivity = true;
                dialog.BeginInvoke((Action)(() =>
                {
                    ((TreeView)MainWindow.Field(dialog, "lstAttributes")).Nodes[0].Nodes[0].Checked = true;
                    ((CheckBox)MainWindow.Field(dialog, "chkObservedOnly")).Checked = true;
                    MainWindow.Call(dialog, "btnNext_Click", null, EventArgs.Empty);
                    ((Nevron.UI.NRangeElement)((ClickJumpTrackBar[])MainWindow.Field(dialog, "trackBars"))[0].TrackBarElement).Value = 50;
                    MainWindow.Call(dialog, "RunCommand_Click", null, null);
                    MainWindow.Call(dialog, "SaveResultsCommand_Click", null, null);
                    // The tree filter, turned on by observed-only, clicked off.
                    var filter = (NCommand)MainWindow.Field(dialog, "FilterTreeCommand");
                    filter.PerformClick();
                    filterOff = !filter.Checked;
                    dialog.Close();
                }));
            }
            else if (dialog is FormSave && dialog.Visible && !chosen)
            {
                chosen = true;
                dialog.BeginInvoke((Action)((FormSave)dialog).AcceptButton.PerformClick);
            }
            else if (dialog is FormNewScenario && !saved)
            {
                saved = true;
                ((Control)MainWindow.Field(dialog, "txtLocation")).Text = Path.GetDirectoryName(copy);
                ((Control)MainWindow.Field(dialog, "txtName")).Text = "adjusted";
                MainWindow.Call(dialog, "btnCreate_Click", null, EventArgs.Empty);
            }
            return KeepRunWindows(dialog) || dialog is FormSensitivity || dialog is FormSave || dialog is FormNewScenario;
        });
        // The copy holds the adjusted roughness: 0.013 × (1 + 10 % × 50 %).
        Assert.Equal(2, File.ReadAllLines(copy).Count(line => System.Text.RegularExpressions.Regex.IsMatch(line, @"^C\d +J\d +\w+ +50 +0\.01365 ")));
        Assert.True(filterOff);
        Assert.Equal(0.25, axisDays, 6); // the run window's time axis spans the 6 hours
    }

    [Fact]
    public void ResultsReachTheGraphOfSelectedNodesItsExportAndTheProfile()
    {
        string folder = NewFolder();
        string input = WriteProject(folder, "results");
        // C2 leaves J2 0.3 above its invert, so J2's crowns differ: C1's 10.5, C2's 10.8.
        File.WriteAllText(input, File.ReadAllText(input).Replace("C2 J2 O1 50 0.013 0 0", "C2 J2 O1 50 0.013 0.3 0"));
        string csv = Path.Combine(folder, "graph.csv");
        var attached = new List<bool>();
        double crown = 0;
        var legendPixels = new int[3]; // lime, cyan, in between
        int labelStyles = 0;
        string styleCounts = null, frames = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(input);
            MainWindow.Pump(1500);
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            GigaChart graph = main.Graph;
            CompareScenarios(graph, false);
            Assert.Equal(2, TickDepths(graph, Path.ChangeExtension(input, ".out"), "J1", "J2").Count);
            Assert.Equal(2, graph.Graph.PeData.Subsets);
            Assert.Equal(24, graph.Graph.PeData.Points);

            // The graph's export as its save command writes it once the file is chosen: CSV (format 2).
            FileType export = FileType.Create(csv);
            graph.GetSelectedFunction(out FunctionType function, 0, true, true, false);
            export.AddFunction(function);
            Assert.True(graph.SaveFileByFormat(export, csv, 2));

            // The profile of a conduit, drawn along C1 and C2, with the results attached.
            main.HydraulicPanel.ShowProfileForLink(main.GetActiveProject().FindAnyLink("C1"));
            main.HydraulicPanel.StartRender(true, true, null);
            ProfileRenderer profile = main.HydraulicPanel.GetCurrentProfile();
            attached.AddRange(profile.Nodes.Select(n => n.HasResults).Concat(profile.Conduits.Select(c => c.HasHeadResults)));
            crown = profile.Sections[1].Slope; // J2's, the elevation of the lower crown its offset takes
            labelStyles = main.HydraulicPanel.GetStyles()?.Length ?? 0; // the label style gallery's, given on opening
            // The gallery as the profile's property grid drops it down: a style added, then deleted.
            var selector = new StyleSelectorForm(null, null, null, 0, false, profile.GetProfile()) { TopLevel = false };
            MainWindow.Call(selector, "addCommand_Click", null, null);
            styleCounts = main.HydraulicPanel.GetStyles().Length + " ";
            foreach (NGalleryItem item in ((NGalleryPanel)MainWindow.Field(selector, "lstIcons")).Items) item.Selected = item.Index == 8;
            MainWindow.Call(selector, "deleteCommand_Click", null, null);
            styleCounts += main.HydraulicPanel.GetStyles().Length;
            // The profile animation's frames of a coarser series: global steps every 15 minutes
            // over series times every 30 keep the series' first frame until its second time.
            ProfileView view = main.HydraulicPanel;
            SeriesData2 kept = view.gclass93_0;
            DateTime t0 = new DateTime(2024, 1, 1);
            view.gclass93_0 = new SeriesData2 { Timestamps = Enumerable.Range(0, 5).Select(i => t0.AddMinutes(15 * i)).ToArray() };
            frames = string.Join(" ", (int[])MainWindow.Call(view, "MapFrameIndexes", new[] { t0, t0.AddMinutes(30), t0.AddMinutes(60) }, 5));
            view.gclass93_0 = kept;
            // Two more scenarios shown in the profile's scenario view, and the profile drawn as a
            // print layout draws it: each scenario's legend line is as thick as the other's.
            main.gclass1_0.AddScenarioFiles(new[] { WriteProject(folder, "second"), WriteProject(folder, "third") }, false);
            main.gclass1_0.Scenarios[1].ChangeTabColor(Color.Lime);
            main.gclass1_0.Scenarios[2].ChangeTabColor(Color.Cyan);
            main.gclass1_0.Scenarios.ForEach(s => s.ShowHeader = true);
            view.ToggleMainPanel();
            view.SaveProfileState();
            using (var page = new Bitmap(1600, 1000))
            using (Graphics graphics = Graphics.FromImage(page))
            {
                graphics.Clear(Color.White);
                var printed = new ProfileObject(null, "printed");
                printed.SetProfileSource(view.GetActivePanel());
                view.PrintProfile(graphics, printed, new RectangleF(0, 0, 1600, 1000), out string error);
                Assert.Null(error);
                for (int y = 0; y < page.Height; y++)
                    for (int x = 0; x < page.Width; x++)
                    {
                        Color pixel = page.GetPixel(x, y);
                        if (pixel.R < 150 && pixel.G > 200)
                            legendPixels[pixel.B > 200 ? 1 : pixel.B < 150 ? 0 : 2]++;
                    }
            }
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, dialog => KeepRunWindows(dialog) || ((dialog is EditStyle || dialog is FormMessage && Environment.StackTrace.Contains("deleteCommand_Click")) && CommandTests.AcceptLater(dialog)));
        string[] lines = File.ReadAllLines(csv);
        Assert.Equal(new[] { "IDs:", "J1", "J2" }, lines[0].Split('\t').Select(id => id.Split(' ')[0]));
        Assert.Equal(24, lines.Skip(3).Count(line => line.Split('\t').Skip(1).SequenceEqual(new[] { "0", "0" })));
        Assert.Equal(5, attached.Count);
        Assert.All(attached, Assert.True);
        Assert.Equal(8, labelStyles); // the built-in ones
        Assert.Equal("9 8", styleCounts); // one added, then deleted
        Assert.Equal("0 0 1 1 2", frames);
        Assert.Equal(10.5, crown, 3);
        Assert.InRange(legendPixels[0], 20, 1000);
        Assert.InRange(legendPixels[1], legendPixels[0] * 2 / 3, legendPixels[0] * 3 / 2);
    }

    [Fact]
    public void RunningAllScenariosLoadsTheProjectsAndTheScenariosResults()
    {
        string folder = NewFolder();
        string input = WriteProject(folder, "base"), scenario = WriteProject(folder, "alt");
        bool chosen = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(input);
            MainWindow.Pump(1500);
            main.gclass1_0.AddScenarioFiles(new[] { scenario }, false);
            // The run command clicked with the pointer on its bar's arrow side opens the run panel's popup;
            // the click returns once the popup closed and the run ended.
            var toolbar = (Control)MainWindow.Field(main.ProjectPanel, "commandBar");
            Cursor.Position = toolbar.PointToScreen(Point.Empty);
            MainWindow.Call(main.ProjectPanel, "MenuCommand_Click", null, null);
            Assert.True(chosen);
            FileType output = Registered(main, Path.ChangeExtension(scenario, ".out"));
            Assert.NotNull(output);
            Assert.True(output.IsScenario);
            Assert.False(Registered(main, Path.ChangeExtension(input, ".out"))?.IsScenario);

            // Compared in the graph: both scenarios shown, the series of J1 ticked in the project's results.
            main.gclass1_0.Scenarios.ForEach(s => s.ShowFooter = true);
            CompareScenarios(main.Graph, true);
            List<TimeSeriesType> shown = TickDepths(main.Graph, Path.ChangeExtension(input, ".out"), "J1");
            Assert.Equal(new[] { "alt.out", "base.out" }, shown.Select(t => Path.GetFileName(t.Fn.TSFile.FilePath)).OrderBy(n => n));
            Assert.All(shown, t => Assert.Equal(24, t.Value.Length));
            Assert.Equal(2, main.Graph.Graph.PeData.Subsets);
            CompareScenarios(main.Graph, false);

            // Reopened, the project with two scenarios loads the other scenario's results again.
            Assert.True(main.CloseProjectInternal(false, false, false, false, true, null));
            main.OpenProject(input);
            MainWindow.Pump(1500);
            Assert.True(Registered(main, Path.ChangeExtension(scenario, ".out"))?.IsScenario);
        }, null, dialog =>
        {
            // In the popup, as the user clicks: select all, then the serial run of all scenarios (the project not run before).
            var panel = dialog.Controls.OfType<RunScenario>().FirstOrDefault();
            if (panel == null || chosen) return panel != null || KeepRunWindows(dialog);
            chosen = true;
            dialog.BeginInvoke((Action)(() =>
            {
                ((NCheckBox)typeof(RunScenario).GetField("chkSelectAll", Any).GetValue(panel)).Checked = true;
                var gallery = (NGalleryPanel)typeof(RunScenario).GetField("galScript", Any).GetValue(panel);
                MainWindow.Call(panel, "galScript_ItemClick", gallery, new NGalleryItemEventArgs(gallery.Items[0]));
            }));
            return true;
        });
    }

    [Fact]
    public void NewScenariosMoveUpAndOneRenamedKeepsItsNewAbbreviation()
    {
        string folder = NewFolder();
        string input = WriteProject(folder, "base");
        int made = 0;
        string offered = null, copyError = null;
        bool stormsMade = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(input);
            MainWindow.Pump(1500);
            // The scenario popup's commands: New scenario twice (into a subfolder), then the second moved up and renamed.
            var manager = new ScenarioManager();
            MainWindow.Call(manager, "newScenarioCommand_Click", null, null);
            MainWindow.Call(manager, "newScenarioCommand_Click", null, null);
            var list = (NGalleryPanel)MainWindow.Field(manager, "lstFile");
            foreach (NGalleryItem item in list.Items)
                item.Selected = ((string)item.Label.Tag).EndsWith("alt2.inp");
            MainWindow.Call(manager, "moveUpCommand_Click", null, null);
            Assert.Equal(new[] { "base", "alt2", "alt1" }, main.gclass1_0.Scenarios.Select(s => Path.GetFileNameWithoutExtension(s.InputPath)));
            MainWindow.Call(manager, "renameCommand_Click", null, null);
            Assert.Equal("A2", offered);
            Assert.Equal(new[] { "base", "R2", "A1" }, main.gclass1_0.Scenarios.Select(s => s.DisplayName));
            // A third, with a run's report to copy onto a file another program holds: the failure is shown, no scenario added.
            File.WriteAllText(Path.Combine(folder, "base.rpt"), "report");
            using (new FileStream(Path.Combine(folder, "scen", "alt3.rpt"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                MainWindow.Call(manager, "newScenarioCommand_Click", null, null);
            File.Delete(Path.Combine(folder, "base.rpt"));
            Assert.Equal(3, main.gclass1_0.Scenarios.Count);
            Assert.Contains("alt3.rpt", copyError);

            // Two design storms ticked in the graph made into scenarios in a folder: stored with the
            // system's separator, the second moved up and given a new abbreviation.
            var rain = new System.Text.StringBuilder("IDs:\tS1\tS2\r\nDate/Time\tRainfall\tRainfall\r\nM/d/yyyy H:mm\tmm/hr\tmm/hr\r\n");
            for (int i = 0; i < 6; i++) rain.Append("1/1/2020 " + i + ":00\t" + i + "\t" + 2 * i + "\r\n");
            File.WriteAllText(Path.Combine(folder, "rain.tsf"), rain.ToString());
            main.Graph.OpenFilePaths(new List<string> { Path.Combine(folder, "rain.tsf") }, false);
            var tree = (TreeView)MainWindow.Field(main.Graph, "fileTree");
            TreeNode function = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "rain.tsf").Nodes[0].Nodes[0];
            MainWindow.Call(main.Graph, "fileTree_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(function, MouseButtons.Left, 1, 0, 0));
            foreach (TreeNode series in function.Nodes.Cast<TreeNode>().ToList()) MainWindow.Call(main.Graph, "ToggleNodeSelection", series);
            Directory.CreateDirectory(Path.Combine(folder, "ds"));
            main.ShowScenarioDialog(false);
            string[] storms = { Path.Combine(folder, "ds", "base, S1.inp"), Path.Combine(folder, "ds", "base, S2.inp") };
            Assert.Equal(storms, main.gclass1_0.Scenarios.Skip(3).Select(s => s.InputPath));
            manager.RefreshList();
            foreach (NGalleryItem item in list.Items)
                item.Selected = (string)item.Label.Tag == storms[1];
            MainWindow.Call(manager, "moveUpCommand_Click", null, null);
            MainWindow.Call(manager, "renameCommand_Click", null, null);
            Assert.Equal("S2", offered);
            Assert.Equal(new[] { "base", "R2", "A1", "D2", "S1" }, main.gclass1_0.Scenarios.Select(s => s.DisplayName));
            main.SaveProject(); // the storm dialog's choices are the project's settings
        }, null, dialog =>
        {
            if (dialog is FormDesignStormScenario)
            {
                if (!dialog.Visible || stormsMade) return true;
                stormsMade = true;
                ((Control)MainWindow.Field(dialog, "txtDst")).Text = Path.Combine(folder, "ds");
                MainWindow.Call(dialog, "btnCreate_Click", null, EventArgs.Empty);
                return true;
            }
            if (dialog is FormNewScenario)
            {
                made++;
                ((Control)MainWindow.Field(dialog, "txtLocation")).Text = Path.Combine(folder, "scen");
                ((Control)MainWindow.Field(dialog, "txtName")).Text = "alt" + made;
                ((Control)MainWindow.Field(dialog, "txtAbbr")).Text = "A" + made;
                MainWindow.Call(dialog, "btnCreate_Click", null, EventArgs.Empty);
                return true;
            }
            if (dialog is FormMessage && made == 3 && copyError == null)
            {
                copyError = MainWindow.Texts(dialog);
                dialog.Close();
                return true;
            }
            if (!(dialog is FormRename)) return false;
            offered = ((Control)MainWindow.Field(dialog, "txtAbbr")).Text;
            if (offered == "A2") ((Control)MainWindow.Field(dialog, "txtValue")).Text = "alt2b";
            ((Control)MainWindow.Field(dialog, "txtAbbr")).Text = offered == "A2" ? "R2" : "D2";
            MainWindow.Call(dialog, "btnOK_Click", null, EventArgs.Empty);
            return true;
        });
        Assert.Contains("alt2b.inp\",False,False,R2", File.ReadAllText(Path.Combine(folder, "base.chi")));
        Assert.Contains("/ds/base, S2.inp\",False,False,D2", File.ReadAllText(Path.Combine(folder, "base.chi")));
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
