using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using Xunit;

/// <summary>
/// The graph panel as the main window builds it: a time-series file opened in it, series ticked in its
/// tree, its analysis tabs, event selection, rainfall disaggregation and printing.
/// </summary>
public class GraphTests
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    /// <summary>
    /// Opens a project and, in the graph panel, a file of rainfall: R1 and R2 hourly in mm/hr (2, 3, 4
    /// and 5 mm/hr from midnight each day for 3 days, R2 1.5 times R1), S1 every 15 minutes in mm.
    /// Ticks the named series as a click on their check image does.
    /// </summary>
    private static GigaChart OpenRainfall(FormMain main, params string[] tick)
    {
        string inp = MainWindow.WriteInput("graph");
        main.OpenProject(inp);
        MainWindow.Pump(500);
        var text = new StringBuilder("IDs:\tR1\tR2\r\nDate/Time\tRainfall\tRainfall\r\nM/d/yyyy H:mm\tmm/hr\tmm/hr\r\n");
        for (int i = 0; i < 72; i++)
        {
            double r = i % 24 < 4 ? 2 + i % 24 : 0;
            text.AppendFormat(CultureInfo.InvariantCulture, "{0:M/d/yyyy H:mm}\t{1}\t{2}\r\n", new DateTime(2020, 1, 1).AddHours(i), r, r * 1.5);
        }
        text.Append("\r\nIDs:\tS1\r\nDate/Time\tRainfall\r\nM/d/yyyy H:mm\tmm\r\n");
        for (int i = 0; i < 288; i++)
        {
            text.AppendFormat(CultureInfo.InvariantCulture, "{0:M/d/yyyy H:mm}\t{1}\r\n", new DateTime(2020, 1, 1).AddMinutes(15 * i), i % 96 < 16 ? 1 + i % 4 : 0);
        }
        string tsf = Path.Combine(Path.GetDirectoryName(inp), "rain.tsf");
        File.WriteAllText(tsf, text.ToString());
        GigaChart graph = main.Graph;
        graph.OpenFilePaths(new List<string> { tsf }, false);
        var tree = (TreeView)typeof(GigaChart).GetField("fileTree", Any).GetValue(graph);
        foreach (TreeNode function in tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "rain.tsf").Nodes[0].Nodes)
        {
            MainWindow.Call(graph, "fileTree_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(function, MouseButtons.Left, 1, 0, 0));
            foreach (TreeNode series in function.Nodes.Cast<TreeNode>().Where(n => tick.Contains(n.Text)).ToList())
            {
                MainWindow.Call(graph, "ToggleNodeSelection", series);
            }
        }
        MainWindow.Pump(300);
        return graph;
    }

    /// <summary>
    /// Dialogs the graph's jobs meet on the way: messages whose localized text is absent here (the
    /// count of events found; the page layout's default object names, absent texts too), and the
    /// closing window's question whether to save the project, answered with its second choice, don't
    /// save. Error reports carry their own text and still fail the test.
    /// </summary>
    private static bool Passing(Form form)
    {
        if (form is FormMessage && MainWindow.Texts(form).Trim().Length == 0)
        {
            form.Close();
            return true;
        }
        var choices = form.Controls.OfType<FlowLayoutPanel>().FirstOrDefault(p => p.FlowDirection == FlowDirection.TopDown);
        if (form.GetType() != typeof(Form) || choices == null || choices.Controls.Count < 2) return false;
        ((Button)choices.Controls[1]).PerformClick();
        return true;
    }

    [Fact]
    public void TickedSeriesFillTheChartItsStatisticsAndPrint()
    {
        int previewButtons = -1, treatmentRows = -1, rangeRecords = -1;
        string events = Path.Combine(Path.GetTempPath(), "faults-" + Guid.NewGuid().ToString("N") + ".evt");
        var globalRanges = new List<(TimeSpan, TimeSpan)>();
        TimeSeriesTreatment treatment = null;
        Form fileless = null;
        bool stayed = false;
        MainWindow.Run(main =>
        {
            GigaChart graph = OpenRainfall(main, "R1", "R2");
            // Rainfall is drawn as steps: two points an hour.
            Assert.Equal(2, graph.Graph.PeData.Subsets);
            Assert.Equal(144, graph.Graph.PeData.Points);
            Assert.Equal(3f, graph.Graph.PeData.Y[0, 2]);
            Assert.Equal(4.5f, graph.Graph.PeData.Y[1, 2]);

            // The error tab, switched to in the shown graph panel: its figures of R2 against R1.
            main.graphTab.Activate();
            graph.control4_0.SelectedTab = (NTabPage)typeof(GigaChart).GetField("ntpError", Any).GetValue(graph);
            Assert.Contains("\t\tR1\r\n", ((ErrFunction)typeof(GigaChart).GetField("errFn", Any).GetValue(graph)).exportText);

            // The statistics tab: each series' maximum (5 and 7.5 mm/hr) among its figures.
            graph.control4_0.SelectedTab = (NTabPage)typeof(GigaChart).GetField("ntpObjective", Any).GetValue(graph);
            MainWindow.Call(graph, "RefreshObjectiveFunction");
            string figures = ((ObjFunction)typeof(GigaChart).GetField("objFn", Any).GetValue(graph)).ExportText;
            Assert.Contains("\tR1\tR2", figures);
            Assert.Contains("\t5\t7.5\r\n", figures);

            // Data treatment, from the panel's options: the dialog's range check 0..5 on R2 (6 and 7.5 mm/hr at
            // 2:00 and 3:00 each day) gives its records, 1:30 to 3:30 each day, to the panel's treatment and grid.
            graph.ShowGraphTool(GraphToolsTypes.Audit);
            var panel = (DataTreatment)typeof(GigaChart).GetField("treatmentPanel", Any).GetValue(graph);
            MainWindow.Call(panel, "optionsPopupCommand_Click", null, null); // first the series without a file, below
            MainWindow.Call(panel, "optionsPopupCommand_Click", null, null);
            treatment = (TimeSeriesTreatment)typeof(DataTreatment).GetField("currentTreatment", Any).GetValue(panel);
            treatmentRows = ((System.Data.DataTable)((DataGridView)typeof(DataTreatment).GetField("summaryGrid", Any).GetValue(panel)).DataSource)?.Rows.Count ?? -1;
            rangeRecords = treatment.Records.Count(r => r.Treatment == TreatmentType.SensorRange && r.StartTime.Hour == 1 && r.EndTime.Hour == 3);

            // The same checks with an events file of sensor faults, 1:00 to 2:00 and 3:00 to 5:00 on the first
            // day (0:30 to 1:30 and 2:30 to 4:30 on the hourly series): the first day's range record, 1:30 to
            // 3:30, joins both, so the global range covers 0:30 to 4:30.
            File.WriteAllText(events, $"[Event0]\r\nName =1\r\nStart ={new DateTime(2020, 1, 1, 1, 0, 0).ToOADate()}\r\nEnd ={new DateTime(2020, 1, 1, 2, 0, 0).ToOADate()}\r\n\r\n" +
                $"[Event1]\r\nName =2\r\nStart ={new DateTime(2020, 1, 1, 3, 0, 0).ToOADate()}\r\nEnd ={new DateTime(2020, 1, 1, 5, 0, 0).ToOADate()}\r\n");
            MainWindow.Call(panel, "optionsPopupCommand_Click", null, null);
            globalRanges.AddRange(treatment.Records.Where(r => r.Treatment == TreatmentType.Global && r.StartTime.Day == 1).Select(r => (r.StartTime.TimeOfDay, r.EndTime.TimeOfDay)));

            // Print: the page layout window opens with its print preview built, whose tool strip has
            // the program's print, page setup and copy buttons.
            MainWindow.Call(graph, "CommandSave_Click", null, null);
        }, onDialog: form =>
        {
            if (form is FormMessage && MainWindow.Texts(form).Contains("No printers are installed"))
            {
                form.Close(); // Mono's page settings on a machine without a printer: the page isn't laid out here
                return true;
            }
            if (form is FormDataTreatment && form.Visible && fileless == null)
            {
                // A series without a file chosen in the dialog and OK pressed with no check on: the
                // dialog asks for a check and stays open; it is then cancelled.
                fileless = form;
                form.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        var list = (ItemGridControl)MainWindow.Field(form, "cmbList");
                        list.items.AddItem(new ListItem(new TimeSeriesType { ID = "N1", Fn = new FunctionType() }));
                        list.SelectedIndex(list.items.method_2() - 1);
                        MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
                        stayed = form.Visible;
                    }
                    finally { form.Close(); }
                }));
                return true;
            }
            if (form == fileless) return true;
            if (form is FormDataTreatment && form.Visible)
            {
                ((NCheckBox)MainWindow.Field(form, "chk2")).Checked = true;
                if (File.Exists(events))
                {
                    ((NCheckBox)MainWindow.Field(form, "chk1")).Checked = true;
                    ((Control)MainWindow.Field(form, "txtFile")).Text = events;
                }
                ((Control)MainWindow.Field(form, "txtMinC")).Text = "0";
                ((Control)MainWindow.Field(form, "txtMaxC")).Text = "5";
                MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
                return true;
            }
            if (!(form is FormTemplate) || !form.Visible || !form.Enabled) return form is FormTemplate || Passing(form);
            var preview = (CopyPrintPreviewDialog)typeof(FormTemplate).GetField("imageDialog", Any).GetValue(form);
            previewButtons = preview?.Controls.OfType<ToolStrip>().Single().Items.Count ?? 0;
            form.Close();
            return true;
        });
        Assert.True(stayed);
        Assert.Equal(4, previewButtons);
        Assert.StartsWith("R2 Rainfall", treatment.SeriesName);
        Assert.Equal(3, rangeRecords);
        Assert.Equal(3, treatmentRows);
        File.Delete(events);
        Assert.Equal(new[] { (TimeSpan.FromMinutes(30), TimeSpan.FromHours(4.5)) }, globalRanges);
    }

    [Fact]
    public void RainfallEventsGetTheirEndAndMetricRainfallIsDisaggregated()
    {
        var events = new List<DisaggregationEngine.StormEvent>();
        FileType result = null;
        int asked = 0, reports = -1;
        bool otherKept = false;
        Form other = null;
        float[] celsius = null;
        DisaggregationEngine.TimeSeriesSummary sparse = null;
        string cancelled = null;
        int prompts = 0;
        MainWindow.Run(main =>
        {
            GigaChart graph = OpenRainfall(main, "R1");
            MainWindow.Call(graph.EventsManager, "autoSelectCommand_Click", null, null);
            events.AddRange(((Dictionary<string, DisaggregationEngine.StormEvent>)typeof(EventsManager).GetField("events", Any).GetValue(graph.EventsManager)).Values);

            // Hourly rain with no zero rows that ends wet (2 and 3 mm at 1:00 and 2:00, 4 mm at 8:00),
            // split into events with a one-hour gap.
            var rain = new TimeSeriesType { ID = "sparse" };
            rain.ResizeData(3);
            rain.Time[0] = new DateTime(2020, 1, 1, 1, 0, 0); rain.Value[0] = 2;
            rain.Time[1] = new DateTime(2020, 1, 1, 2, 0, 0); rain.Value[1] = 3;
            rain.Time[2] = new DateTime(2020, 1, 1, 8, 0, 0); rain.Value[2] = 4;
            sparse = new DisaggregationEngine(false, true).BuildRunSummary(rain, TimeSpan.FromHours(1), rain.ID, 60);

            graph.ShowGraphTool(GraphToolsTypes.RainfallDisaggregation);
            result = main.GetContext().Files.FirstOrDefault(f => f.Name.StartsWith("R1-"));

            // Run again with its report and, after it, another window of the main window open: the old
            // report is replaced and the other window stays.
            other = new Form { Owner = main, ShowInTaskbar = false };
            other.Show();
            graph.ShowGraphTool(GraphToolsTypes.RainfallDisaggregation);
            reports = main.OwnedForms.Count(f => f is FormDisaggregationReport && !f.IsDisposed);
            otherKept = !other.IsDisposed;
            other.Dispose();

            // A temperature series in Fahrenheit (32, 50 and 212 F) converted to metric units by the graph's edit panel.
            string temperature = Path.Combine(Path.GetTempPath(), "temperature-" + Guid.NewGuid().ToString("N") + ".tsf");
            File.WriteAllText(temperature, "IDs:\tT1\r\nDate/Time\tTemperature\r\nM/d/yyyy H:mm\t\u00b0F\r\n1/1/2020 0:00\t32\r\n1/1/2020 1:00\t50\r\n1/1/2020 2:00\t212\r\n", AppHelpers.DefaultEncoding());
            graph.OpenFilePaths(new List<string> { temperature }, false);
            TimeSeriesType t1 = main.GetContext().Files.Single(f => f.FilePath != null && f.FilePath.EndsWith(Path.GetFileName(temperature))).Fns[0].Locations[0];
            ((NRadioButton)MainWindow.Field(graph.editControl, "optMetric")).Checked = true;
            MainWindow.Call(graph.editControl, "ApplySeriesChanges", new List<TimeSeriesType> { t1 }, false);
            celsius = t1.Value.ToArray();
            File.Delete(temperature);

            // A rainfall text file with no units header, its units prompt cancelled, is left as it was and not loaded.
            string rainfall = Path.Combine(Path.GetTempPath(), "rainfall-" + Guid.NewGuid().ToString("N") + ".dat");
            File.WriteAllText(rainfall, "STA 2020 1 1 0 0 1.5\r\nSTA 2020 1 1 1 0 2.5\r\n");
            graph.OpenFilePaths(new List<string> { rainfall }, false);
            cancelled = prompts + " " + File.ReadAllText(rainfall) + main.GetContext().Files.Count(f => f.FilePath != null && f.FilePath.EndsWith(Path.GetFileName(rainfall)));
            File.Delete(rainfall);
        }, onDialog: form =>
        {
            if (form is FormSelectEvents)
            {
                MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
            }
            else if (form is FormDisaggregation && form.Visible && form.Tag == null)
            {
                form.Tag = ++asked;
                var target = (ItemGridControl)typeof(FormDisaggregation).GetField("cmbTarget", Any).GetValue(form);
                target.ApplyText("R1 (rain.tsf)");
                var sources = (ThemedListBox)typeof(FormDisaggregation).GetField("lstSource", Any).GetValue(form);
                sources.Items.Add(new NListBoxItem { Text = "S1 (rain.tsf)" });
                MainWindow.Call(form, "btnDisaggregation_Click", null, EventArgs.Empty);
            }
            else if (form is FormInput)
            {
                prompts++;
                form.Close();
            }
            else return Passing(form);
            return true;
        });
        // One event a day, from midnight to 4:00.
        Assert.Equal(3, events.Count);
        Assert.All(events, e => Assert.Equal(TimeSpan.FromHours(4), e.EndTime - e.StartTime));
        Assert.Equal(new DateTime(2020, 1, 2, 4, 0, 0), events.OrderBy(e => e.StartTime).ElementAt(1).EndTime);
        // Two events, 1:00 to 3:00 and the last, 8:00 to 9:00, kept; peaks in mm/hr as the values are hourly.
        Assert.Equal(new[] { TimeSpan.FromHours(2), TimeSpan.FromHours(1) }, sparse.Events.Select(e => e.Duration));
        Assert.Equal(new[] { 3f, 4f }, sparse.Events.Select(e => e.PeakIntensity));
        Assert.NotNull(result);
        Assert.Equal(2, asked);
        Assert.Equal(1, reports);
        Assert.True(otherKept);
        TimeSeriesType disaggregated = result.Fns[0].Locations[0];
        Assert.Equal(TimeSpan.FromMinutes(15), disaggregated.Time[1] - disaggregated.Time[0]);
        Assert.Equal(new[] { 0.0, 10.0, 100.0 }, celsius.Select(c => Math.Round(c, 1)));
        Assert.Equal("1 STA 2020 1 1 0 0 1.5\r\nSTA 2020 1 1 1 0 2.5\r\n0", cancelled);
    }

    [Fact]
    public void TickedResultsExportAsAnInterfaceFileInTheProjectsFlowUnits()
    {
        string inp = MainWindow.WriteInput("iface"), txt = Path.ChangeExtension(inp, ".txt"), output = Path.ChangeExtension(inp, ".out");
        File.WriteAllText(inp, ResultsTests.StormwaterInput);
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(1500);
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            // The run's results in the graph's tree: all node depths and link flows ticked, then exported.
            foreach (var (category, type) in new[] { (AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel), (AppConstants.PrintMenuTitle, AppConstants.AddLabel) })
                TickResults(main.Graph, output, category, type);
            main.ActivateGraphSummary();
        }, null, form =>
        {
            // In the file dialog, the eighth file type: the interface file (*.txt).
            if (form.GetType().FullName.Contains("CommonDialog"))
                All(form).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDownList).SelectedIndex = 7;
            return form is FormRunSWMM5 || MainWindow.ChooseFile(form, txt) || Passing(form);
        });
        // The link flows only, in the project's flow units.
        Assert.Equal(new[] { "FLOW CMS", "2    - number of nodes as listed below:", "C1", "C2" }, File.ReadLines(txt).Skip(4).Take(4));
    }

    /// <summary>Ticks all series of a results file's function in the graph's tree, as clicks on the function and on the series' check images do.</summary>
    private static void TickResults(GigaChart graph, string output, string category, string type)
    {
        var tree = (TreeView)typeof(GigaChart).GetField("fileTree", Any).GetValue(graph);
        TreeNode file = tree.Nodes.Cast<TreeNode>().Single(n => (n.Tag as FileType)?.FilePath == output);
        TreeNode function = file.Nodes.Cast<TreeNode>().Single(n => n.Text == category).Nodes.Cast<TreeNode>().Single(n => ((FunctionType)n.Tag).TypeIs(type));
        MainWindow.Call(graph, "fileTree_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(function, MouseButtons.Left, 1, 0, 0));
        foreach (TreeNode series in function.Nodes.Cast<TreeNode>().ToList())
            MainWindow.Call(graph, "ToggleNodeSelection", series);
    }

    [Fact]
    public void ResultsStatisticsGiveTheUnitsOfAMetricRun()
    {
        string inp = MainWindow.WriteInput("mld"), output = Path.ChangeExtension(inp, ".out"), events = Path.ChangeExtension(inp, ".evt");
        File.WriteAllText(inp, ResultsTests.StormwaterInput.Replace("FLOW_UNITS CMS", "FLOW_UNITS MLD"));
        var figures = new List<string>();
        var reportRows = new List<int>();
        FormMain main0 = null;
        MainWindow.Run(main =>
        {
            main0 = main;
            main.OpenProject(inp);
            MainWindow.Pump(1500);
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            GigaChart graph = main.Graph;
            graph.control4_0.SelectedTab = (NTabPage)typeof(GigaChart).GetField("ntpObjective", Any).GetValue(graph);
            // The statistics of the link flows, then of the link depths, each ticked in the tree.
            foreach (string type in new[] { AppConstants.AddLabel, AppConstants.ConnectionLabel })
            {
                TickResults(graph, output, AppConstants.PrintMenuTitle, type);
                MainWindow.Call(graph, "RefreshObjectiveFunction");
                figures.Add(((ObjFunction)typeof(GigaChart).GetField("objFn", Any).GetValue(graph)).ExportText);
            }

            // The events analysis of the run's rainfall (system variable 1, 5 to 7 for three steps in
            // eight), two events from an events file: turned on, S1's runoff chosen, then its report.
            byte[] bytes = File.ReadAllBytes(output);
            int start = BitConverter.ToInt32(bytes, bytes.Length - 16), periods = BitConverter.ToInt32(bytes, bytes.Length - 12), size = 8 + 4 * (36 + 15);
            for (int p = 0; p < periods; p++)
                BitConverter.GetBytes(p % 8 < 3 ? 5f + p % 8 : 0f).CopyTo(bytes, start + p * size + 8 + 4 * 37);
            File.WriteAllBytes(output, bytes);
            graph.CheckFilesForChanges(true);
            DateTime day = new DateTime(2024, 1, 1);
            File.WriteAllText(events, $"[Event0]\r\nName =1\r\nStart ={day.ToOADate()}\r\nEnd ={day.AddHours(2).ToOADate()}\r\n\r\n[Event1]\r\nName =2\r\nStart ={day.AddHours(2).ToOADate()}\r\nEnd ={day.AddHours(4).ToOADate()}\r\n");
            main.ShowEventsAnalysisDialog();
            main.gclass27_0.FindShapeInLayer(0, "S1").MakeEditable().SetField("EA_Func", main.GetContext().GetResultsFile().Fns.First(f => f.Category == AppConstants.OpenMenuLabel).Type);
            main.ShowEventsAnalysisDialog();
        }, null, form =>
        {
            // Each button is pressed once the handler has returned, as its nested dialog needs the harness.
            if ("pressed".Equals(form.Tag)) return true;
            if (form is FormEventsAnalysis && !main0.ModelBridge.EventsAnalysis.IsEnabled)
            {
                ((CheckBox)MainWindow.Field(form, "chkEventsAnalysis")).Checked = true;
                ((Control)MainWindow.Field(form, "txtEventFile")).Text = events;
                form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty)));
            }
            else if (form is FormEventsAnalysis || form is FormEAReport)
                form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnReport_Click", null, EventArgs.Empty)));
            else if (form is FormEAShowReport)
            {
                reportRows.AddRange(((ResultSheet[])MainWindow.Field(form, "grids")).Where(g => g?.Tables != null).SelectMany(g => g.Tables).Select(t => t.Rows.Count));
                form.Close();
            }
            else return form is FormRunSWMM5 || Passing(form);
            form.Tag = "pressed";
            return true;
        });
        // Flows in mld get their volumes in Ml (three rows); depths are in m.
        Assert.Equal(3, figures[0].Split('\n').Count(line => line.Contains(" (Ml):")));
        Assert.Contains(" (m):", figures[1]);
        // The report's event sheet has a row for each event.
        Assert.Equal(2, reportRows.FirstOrDefault());
    }

    /// <summary>
    /// Writes results into every period of a run's output, where the stand-in engine writes zeros: each
    /// subcatchment's runoff and TSS concentration (its variables 4 and 8), each link's velocity (2).
    /// </summary>
    private static void WriteResults(string output, int nodes, float[] runoff, float[] tss, float[] velocity)
    {
        byte[] bytes = File.ReadAllBytes(output);
        int start = BitConverter.ToInt32(bytes, bytes.Length - 16), periods = BitConverter.ToInt32(bytes, bytes.Length - 12);
        int links = runoff.Length * 9 + nodes * 7, size = 8 + 4 * (links + velocity.Length * 6 + 15);
        void Put(int period, int index, float value) => BitConverter.GetBytes(value).CopyTo(bytes, start + period * size + 8 + 4 * index);
        for (int p = 0; p < periods; p++)
        {
            for (int i = 0; i < runoff.Length; i++) { Put(p, i * 9 + 4, runoff[i]); Put(p, i * 9 + 8, tss[i]); }
            for (int i = 0; i < velocity.Length; i++) Put(p, links + i * 6 + 2, velocity[i]);
        }
        File.WriteAllBytes(output, bytes);
    }

    [Fact]
    public void PollutantLoadsOfSubcatchmentsAndARecreatedErosionIndexAreDerived()
    {
        string inp = MainWindow.WriteInput("derive"), output = Path.ChangeExtension(inp, ".out");
        File.WriteAllText(inp, ResultsTests.StormwaterInput.Replace("S1 G1 J1 1 25 100 0.5 0\r\n", "S1 G1 J1 1 25 100 0.5 0\r\nS2 G1 J2 1 25 100 0.5 0\r\n") + "\r\n[POLLUTANTS]\r\nTSS MG/L 0 0 0 0 0 0 0\r\n");
        IEnumerable<string> recreated = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(1500);
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            WriteResults(output, 3, new[] { 0.2f, 0.3f }, new[] { 50f, 40f }, new[] { 1.5f, 0.8f });
            main.Graph.CheckFilesForChanges(true); // the graph panel's refresh
            main.Graph.ShowGraphTool(GraphToolsTypes.Derive);
            var derive = (Derive)typeof(GigaChart).GetField("derivePanel", Any).GetValue(main.Graph);
            DeriveSettings settings = main.ModelBridge.class842_0;
            // Pollutant loading (the first item): TSS ticked, all subcatchments and links added, Create.
            derive.lstItems.Items[0].Selected = true;
            ((ThemedListBox)MainWindow.Field(derive, "lstPollutants")).Items[0].Checked = true;
            MainWindow.Call(derive, "lstPollutants_CheckedChanged", null, null);
            settings.pollutantLoading.AddMissingSubcatchments();
            settings.pollutantLoading.AddMissingLinks();
            MainWindow.Call(derive, "btnCreate_Click", null, EventArgs.Empty);
            // The erosion index (the second item) on all links, created with critical velocity 0.5, then 1.
            derive.lstItems.DeselectAllButOne(derive.lstItems.Items[1]);
            derive.lstItems.Items[1].Selected = true;
            settings.erosionIndex.AddMissingLinks();
            foreach (string velocity in new[] { "0.5", "1" })
            {
                ((Control)MainWindow.Field(derive, "txtCriticalVelocity")).Text = velocity;
                MainWindow.Call(derive, "btnCreate_Click", null, EventArgs.Empty);
            }
            FileType derived = settings.OutputFile();
            // Runoff × concentration in mg/s: 0.2 cms × 50 mg/L and 0.3 cms × 40 mg/L.
            Assert.True(derived.TryFindFunction(AppConstants.OpenMenuLabel, "TSS", out FunctionType loads));
            Assert.Equal(new[] { "S1=10000", "S2=12000" }, loads.Locations.Select(l => l.ID + "=" + l.Value[0]));
            // One named erosion index, with the second run's values: |velocity| - 1.
            FunctionType erosion = Assert.Single(derived.Fns, f => f.UnitsAre("m/s"));
            Assert.False(string.IsNullOrEmpty(erosion.Type));
            Assert.Equal(new[] { "C1=0.5", "C2=0" }, erosion.Locations.Select(l => l.ID + "=" + l.Value[0]));
            // Saved, reopened and created again with 1.2: the new values reach the file the graph panel shows.
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            main.OpenProject(inp);
            MainWindow.Pump(1500);
            FileType shown = main.GetContext().GetFileByPath(main.gclass1_0.ExtraLayerPath);
            shown.LoadAllSeries(); // as the graph panel reads them
            main.Graph.ShowGraphTool(GraphToolsTypes.Derive);
            derive.lstItems.DeselectAllButOne(derive.lstItems.Items[1]);
            derive.lstItems.Items[1].Selected = true;
            settings.erosionIndex.AddMissingLinks();
            ((Control)MainWindow.Field(derive, "txtCriticalVelocity")).Text = "1.2";
            MainWindow.Call(derive, "btnCreate_Click", null, EventArgs.Empty);
            recreated = Assert.Single(shown.Fns, f => f.UnitsAre("m/s")).Locations.Select(l => l.ID + "=" + l.Value[0]).ToList();
        }, null, form => form is FormRunSWMM5 || Passing(form));
        Assert.Equal(new[] { "C1=0.3", "C2=0" }, recreated);
    }

    private static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(child => All(child).Prepend(child));
}
