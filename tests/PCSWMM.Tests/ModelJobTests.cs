using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;
using Xunit;

/// <summary>
/// Project model jobs run in the main window as the start opens it: new projects, drawn links,
/// links and their nodes, the property editor, renames and renumbering, and the object editors.
/// </summary>
public class ModelJobTests
{
    private const string Model = "[TITLE]\r\nJobs\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[RAINGAGES]\r\nRG1 INTENSITY 1:00 1.0 TIMESERIES TS1\r\n\r\n" +
        "[SUBCATCHMENTS]\r\nS1 RG1 J2 1 50 100 0.5 0\r\n\r\n[SUBAREAS]\r\nS1 0.01 0.1 0.05 0.05 25 OUTLET\r\n\r\n[INFILTRATION]\r\nS1 3 0.5 4 7 0\r\n\r\n" +
        "[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\nJ2 9 2 0 0 0\r\nJ3 8.5 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 8 FREE NO\r\n\r\n" +
        "[CONDUITS]\r\nC1 J1 J2 50 0.013 0 0 0 0\r\nC2 J2 J3 50 0.013 0 0 0 0\r\nC3 J3 O1 50 0.013 0 0 0 0\r\n\r\n" +
        "[XSECTIONS]\r\nC1 STREET ST1\r\nC2 STREET ST1\r\nC3 CIRCULAR 0.5 0 0 0 1\r\n\r\n[STREETS]\r\nST1 6 0.15 0.02 0.016 0 0 2 4 0.02 0.016\r\n\r\n" +
        "[INLETS]\r\nIN1 GRATE 2 0.5 P_BAR-50\r\n\r\n[INLET_USAGE]\r\nC1 IN1 J1\r\n\r\n[CURVES]\r\nSC1 Storage 0 10\r\nSC1 1 20\r\n\r\n" +
        "[TIMESERIES]\r\nTS1 0:00 1.0\r\nTS1 1:00 2.0\r\n\r\n[COORDINATES]\r\nJ1 100 200\r\nJ2 130 240\r\nJ3 160 280\r\nO1 190 320\r\n\r\n" +
        "[POLYGONS]\r\nS1 60 260\r\nS1 120 260\r\nS1 120 300\r\n\r\n[SYMBOLS]\r\nRG1 90 210\r\n";

    private static string WriteModel()
    {
        string folder = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string inp = Path.Combine(folder, "jobs.inp");
        File.WriteAllText(inp, Model);
        return inp;
    }

    /// <summary>Opens the model in the main window as File > Open does.</summary>
    private static string Open(FormMain main)
    {
        string inp = WriteModel();
        main.OpenProject(inp);
        MainWindow.Pump(300);
        Assert.NotNull(main.GetProject()?.FindNode(4, "J1"));
        return inp;
    }

    /// <summary>
    /// A job in the main window that ends by closing its project without saving, as closing it
    /// and answering No does, so that the window closes even when the job fails.
    /// </summary>
    private static Action<FormMain> Job(Action<FormMain> job) => main =>
    {
        try { job(main); }
        finally { main.CloseProjectInternal(false, false, false, false, true, null); }
    };

    /// <summary>Sets a value in the property editor as its grid does for the shown shape.</summary>
    private static void EditProperty(FormMain main, TGIS_Shape shape, string field, string value)
    {
        main.attrCtrl.ShowShapeFields(shape);
        object shown = main.attrCtrl.propGrid.SelectedObject;
        TypeDescriptor.GetProperties(shown).Find(field, true).SetValue(shown, value);
    }

    /// <summary>
    /// The dialog handler of MainWindow.Run for one kind of modal form: runs the job on it once,
    /// after the handler returns (so that dialogs the job opens are handled too), keeps any
    /// failure for the test, and closes it.
    /// </summary>
    internal static Func<Form, bool> OnForm<T>(Action<T> job, List<Exception> failures) where T : Form
    {
        var handled = new HashSet<Form>();
        return form =>
        {
            if (!(form is T typed)) return false;
            if (handled.Add(form))
            {
                form.BeginInvoke(new Action(() =>
                {
                    try { job(typed); } catch (Exception e) { failures.Add(e); }
                    if (!form.IsDisposed) form.Close();
                }));
            }
            return true;
        };
    }

    [Fact]
    public void NewProjectsOpenWithTheirDescription()
    {
        string folder = Path.Combine(Path.GetTempPath(), "new-" + Guid.NewGuid().ToString("N"));
        var failures = new List<Exception>();
        string name = "fresh";
        string inputPath = null, title = null, rapPath = null;
        // The new-project dialog filled in and confirmed as a user does.
        Func<Form, bool> onDialog = OnForm<FormNewProject>(form =>
        {
            Field<Control>(form, "txtName").Text = name;
            Field<Control>(form, "txtLocation").Text = folder;
            Field<Control>(form, "txtDesc").Text = "Fresh basin";
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
        }, failures);
        MainWindow.Run(Job(main =>
        {
            Assert.True(main.NewProject(ReportSection.Value0));
            inputPath = main.gclass1_0.InputFilePath;
            title = main.GetProject().Title;
        }), null, onDialog);
        name = "storm";
        MainWindow.Run(Job(main =>
        {
            Assert.True(main.NewProject(ReportSection.Value2));
            rapPath = main.radarDataManager.OutputPath;
        }), null, onDialog);
        Assert.Empty(failures);
        Assert.Equal(Path.Combine(folder, "fresh.inp"), inputPath);
        Assert.Equal("Fresh basin", title);
        string written = File.ReadAllText(inputPath);
        Assert.Contains("Fresh basin", written.Substring(0, written.IndexOf("[OPTIONS]")));
        Assert.Equal(Path.Combine(folder, "storm.rap"), rapPath);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void DrawnConduitAndDescriptionsAreSavedAndReopened()
    {
        // A curve's description on two ";" lines below a ";;" header, a junction's inline note, and
        // a note before the ";Part2" line that starts S1's second outline.
        string inp = WriteModel();
        File.WriteAllText(inp, Model.Replace("[CURVES]\r\n", "[CURVES]\r\n;;Name Type\r\n;lift station\r\n;wet well\r\n").Replace("J3 8.5 2 0 0 0", "J3 8.5 2 0 0 0 ; inline note")
            .Replace("S1 120 300\r\n", "S1 120 300\r\n;second building\r\n;Part2: S1\r\nS1 200 260\r\nS1 220 260\r\nS1 220 280\r\n"));
        var seen = new List<string>();
        MainWindow.Run(Job(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            seen.Add(main.gclass27_0.FindShapeInLayer(0, "S1").GetNumParts() + " parts");
            // S1 (a triangle) selected and opened by Edit in the map's edit drop-down, a vertex moved, finished: it stays S1.
            TGIS_Shape s1 = main.gclass27_0.FindShapeInLayer(0, "S1");
            main.SetCurrentLayer(s1.Layer);
            ShapeExtensions.Select(s1);
            main.MapPanel.EditCommand.Commands.Cast<Nevron.UI.WinForm.Controls.NCommand>().First(c => Equals(c.Properties.Tag, MapControl.EditModes.Edit)).PerformClick();
            TGIS_Shape edited = (TGIS_Shape)main.tgis_ViewerWnd_0.Editor.CurrentShape;
            edited.Reset();
            foreach (var (x, y) in new[] { (60, 260), (140, 280), (120, 300) })
                edited.AddPoint(new TGIS_Point(x, y));
            MainWindow.Call(main.MapPanel, "finishShapeCommand_Click", null, null);
            // A conduit drawn from J1 to J3, as the map's conduit tool hands a new arc on.
            var layer = (TGIS_LayerVector)main.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Arc).MakeEditable();
            shape.AddPart();
            shape.AddPoint(new TGIS_Point(100, 200));
            shape.AddPoint(new TGIS_Point(160, 280));
            shape.SetField("InletNode", "J1");
            shape.SetField("OutletNode", "J3");
            main.gclass27_0.ProcessNewShape(shape, true, null, null);
            // Descriptions set in the property editor.
            EditProperty(main, main.gclass27_0.FindShapeInLayer(1, "J1"), "Descript", "upper node");
            EditProperty(main, main.gclass27_0.FindShapeInLayer(5, "C1"), "Descript", "trunk sewer");
            EditProperty(main, main.gclass27_0.FindShapeInLayer(0, "S1"), "Descript", "north basin");
            for (int i = 0; i < 2; i++)
            {
                main.GetProject().HasChanged = true;
                Assert.True(main.SaveProject());
                Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
                main.OpenProject(inp);
                MainWindow.Pump(300);
            }
            TProject project = main.GetProject();
            TLink drawn = project.FindLink(8, "C4");
            seen.Add($"{drawn?.Node1} {drawn?.Node2} {main.gclass27_0.FindShapeInLayer(5, "C4")?.GetName()}");
            seen.Add(string.Join("|", project.FindNode(4, "J1").Data[3], project.FindNode(4, "J3").Data[3], project.FindNode(5, "O1").Data[3],
                project.FindLink(8, "C1").Data[3], project.FindSubcatch("S1").Data[3], ((TCurve)project.Lists[19]["SC1"]).Comment));
            // The engine switched to 5.0.022 in the status bar's version menu (its report accepted), then saved.
            MainWindow.Call(main, "statusButton_7_Click", null, EventArgs.Empty);
            main.gclass84_2.Commands.Cast<Nevron.UI.WinForm.Controls.NCommand>().First(c => (string)c.Properties.Tag == "5.0.022").PerformClick();
            seen.Add(main.gclass1_0.tswmm_0 + " " + main.SaveProject());
            // A saved map, an added label style and an erosion index saved with it; then a plain input
            // file opened as File > Open does (close, open): its new project has none of them.
            PCSWMM.BaseFavorite map = main.MapPanel.CreateFavorite();
            map.Name = "North";
            Assert.True(((IFavoriteStore)main.MapPanel).TryAdd(map));
            main.HydraulicPanel.LoadStyles(main.HydraulicPanel.GetStyles().Concat(StyleSelectorForm.CreateDefaultStyles().Take(1)).ToList());
            main.ModelBridge.class842_0.erosionIndex.CriticalVelocity = 1;
            Assert.True(main.SaveProject());
            string plain = Path.Combine(Path.GetDirectoryName(inp), "plain.inp");
            File.WriteAllText(plain, Model);
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, plain));
            main.OpenProject(plain);
            MainWindow.Pump(300);
            seen.Add($"{main.GetSavedMaps().Count} maps, {main.HydraulicPanel.GetStyles().Length} styles, {main.ModelBridge.class842_0.erosionIndex.CriticalVelocity}");
        }), null, form => form is FormLog && CommandTests.AcceptLater(form));
        string saved = File.ReadAllText(inp).Replace("\r", "");
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal(new[] { "2 parts", "J1 J3 C4", "upper node|inline note||trunk sewer|north basin|lift station\r\nwet well", "SWMM5_0_022 True", "0 maps, 8 styles, 0" }, seen);
        Assert.Matches(@"\nS1 +3 +0\.5 +4 +7 +0 *\n", saved);
        Assert.Matches(@"\nS1 +RG1 +J2 +1 +50 +100 +0\.5 +0 *\n(.*\n)*S1 +140 +280 *\n", saved);
        Assert.Contains("\nC4 ", saved);
        Assert.Single(saved.Split('\n'), line => line == ";lift station");
        Assert.Contains("\n;lift station\n;wet well\nSC1 ", saved);
    }

    [Fact]
    public void OpenedLinksJoinTheirNodesAndDualDrainageBuildsTheMajorSystem()
    {
        var failures = new List<Exception>();
        string links = null;
        int nodesBefore = 0, nodesAfter = 0, conduitsBefore = 0, conduitsAfter = 0;
        string joined = null;
        MainWindow.Run(Job(main =>
        {
            Open(main);
            TProject project = main.GetProject();
            links = string.Join(" ", project.FindNode(4, "J2").Links.Select(link => link.ID).OrderBy(id => id));
            nodesBefore = project.Lists[4].Count;
            conduitsBefore = project.Lists[8].Count;
            // The dual drainage command, run with the street and inlet the dialog offers.
            MainWindow.Call(main, "ShowCreateMajorDialog");
            nodesAfter = project.Lists[4].Count;
            conduitsAfter = project.Lists[8].Count;
            // An opened link in two parts, the second ending where the first starts, is joined in order.
            TGIS_Shape c1 = main.gclass27_0.FindShapeInLayer(5, "C1").MakeEditable();
            c1.Reset();
            AppHelpers.AddPointsToShape(c1, new[] { new TGIS_Point(115, 220), new TGIS_Point(130, 240) });
            AppHelpers.AddPointsToShape(c1, new[] { new TGIS_Point(100, 200), new TGIS_Point(105, 205), new TGIS_Point(110, 212), new TGIS_Point(115, 220) });
            main.gclass27_0.OrientLinkShape(c1);
            joined = string.Join(" ", AppHelpers.GetShapeParts(c1).SelectMany(part => part).Select(p => p.X));
        }), null, OnForm<FormCreateMajor>(form => MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty), failures));
        Assert.Empty(failures);
        Assert.Equal("C1 C2", links);
        Assert.Equal("100 105 110 115 115 130", joined);
        Assert.True(nodesAfter > nodesBefore && conduitsAfter > conduitsBefore, $"nodes {nodesBefore} -> {nodesAfter}, conduits {conduitsBefore} -> {conduitsAfter}");
    }

    [Fact]
    public void PropertyEditorEditMarksTheProjectChanged()
    {
        var seen = new List<object>();
        MainWindow.Run(Job(main =>
        {
            Open(main);
            seen.Add(main.HasUnsavedChanges());
            EditProperty(main, main.gclass27_0.FindShapeInLayer(1, "J2"), "InvertElev", "7.5");
            seen.Add(main.GetProject().FindNode(4, "J2").Data[7]);
            seen.Add(main.HasUnsavedChanges());
        }));
        Assert.Equal(new object[] { false, "7.5", true }, seen);
    }

    [Fact]
    public void RenamesAndRenumberingReachTheMapAndTheSavedFile()
    {
        string inp = null;
        var seen = new List<string>();
        var failures = new List<Exception>();
        MainWindow.Run(Job(main =>
        {
            inp = Open(main);
            // Renamed in the property editor: the map's name index and the subcatchment's outlet follow.
            EditProperty(main, main.gclass27_0.FindShapeInLayer(5, "C2"), "Name", "C2X");
            EditProperty(main, main.gclass27_0.FindShapeInLayer(1, "J2"), "Name", "J2R");
            seen.Add($"{main.gclass27_0.FindShapeInLayer(5, "C2X")?.GetName()} {main.gclass27_0.FindShapeInLayer(5, "C2")?.GetName()} {main.GetProject().FindSubcatch("S1")?.Data[6]}");
            Assert.True(main.SaveProject());
            // The renumber command on the junctions: N10, N15, N20 on the map as in the model.
            MainWindow.Call(main, "ShowRenumber");
            seen.Add(string.Join(" ", new[] { "N10", "N15", "N20", "J1" }.Select(id => main.gclass27_0.FindShapeInLayer(1, id)?.GetName() ?? "-")));
        }), null, OnForm<FormRenumber>(form =>
        {
            Field<ComboBox>(form, "cmbLayer").SelectedIndex = 1;
            Field<TextBox>(form, "txtPrefix").Text = "N";
            Field<NumericUpDown>(form, "numStart").Value = 10;
            Field<NumericUpDown>(form, "numStep").Value = 5;
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
        }, failures));
        Assert.Empty(failures);
        string saved = File.ReadAllText(inp).Replace("\r", "");
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal(new[] { "C2X  J2R", "N10 N15 N20 -" }, seen);
        Assert.Matches(@"\nS1\s+RG1\s+J2R\s", saved);
        Assert.Matches(@"\nC2X\s+J2R\s+J3\s", saved);
    }

    [Fact]
    public void UnitHydrographLinesForAllMonthsJulyAndDecemberAreSavedAndReopened()
    {
        string inp = WriteModel();
        File.AppendAllText(inp, "\r\n[HYDROGRAPHS]\r\nUH1 RG1\r\nUH1 ALL SHORT 0.1 1 2\r\nUH1 JUL SHORT 0.2 3 4\r\nUH1 DEC LONG 0.3 5 6 7 8 9\r\n");
        File.WriteAllText(inp, File.ReadAllText(inp).Replace("[SYMBOLS]\r\n", "[SYMBOLS]\r\nRG2 95 215\r\n").Replace("RG1 INTENSITY", "RG2 INTENSITY 1:00 1.0 TIMESERIES TS1\r\nRG1 INTENSITY"));
        string seen = null;
        // The editor: UH1's rain gage shown; two added, the second refused UH1's name, renamed
        // UH9 and given gage RG2, picked from the project's gages; the first deleted; OK.
        var failures = new List<Exception>();
        var edited = new List<string>();
        Func<Form, bool> editor = OnForm<FormHydrograph>(form =>
        {
            var list = Field<ListBox>(form, "lstItems");
            var grid = Field<DataGridView>(form, "grid");
            Button Command(string text) => form.Controls.OfType<Button>().First(b => b.Text == text);
            edited.Add(grid[1, 0].Value + " " + grid.Columns[1].HeaderText + " " + string.Join(",", ((DataGridViewComboBoxColumn)grid.Columns[1]).Items.Cast<string>()));
            Command("Add").PerformClick();
            Command("Add").PerformClick();
            ((TextBox)MainWindow.Field(form, "txtName")).Text = "UH1";
            Command("Rename").PerformClick();
            ((TextBox)MainWindow.Field(form, "txtName")).Text = "UH9";
            Command("Rename").PerformClick();
            grid.CurrentCell = grid[1, 0];
            grid.BeginEdit(true);
            ((ComboBox)grid.EditingControl).SelectedItem = "RG2";
            grid.EndEdit();
            list.SelectedIndex = 1;
            Command("Delete").PerformClick();
            edited.Add(string.Join(",", list.Items.Cast<string>()));
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
        }, failures);
        Func<Form, bool> refused = OnForm<FormMessage>(form => edited.Add("refused"), failures);
        MainWindow.Run(Job(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            main.GetProject().HasChanged = true;
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            var uh = (THydrograph)main.GetProject().Lists[25]["UH1"];
            seen = $"{uh.Params[0, 0, 0]} {uh.Params[7, 1, 0]} {uh.Params[12, 2, 2]} {uh.InitAbs[12, 2, 2]}";
            // JUL SHORT's T deleted in the input text leaves a blank value, which is saved as 0.
            SwmmFieldWriter.SetHydrographField(uh, new[] { "UH1", "JUL", "SHORT" }, 4, "");
            main.gclass27_0.ShowHydrographForm("UH1", 25);
            edited.Add(string.Join(",", main.GetProject().Lists[25].Keys));
            Assert.True(main.SaveProject());
        }), null, form => editor(form) || refused(form));
        string saved = File.ReadAllText(inp).Replace("\r", "");
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Empty(failures);
        Assert.Equal("0.1 3 6 9", seen);
        Assert.Equal(new[] { "RG1 Rain Gage RG1,RG2", "refused", "UH1,UH9", "UH1,UH9" }, edited);
        Assert.Matches(@"\nUH9\s+RG2\s", saved);
        Assert.DoesNotMatch(@"\n1\s", saved.Substring(saved.IndexOf("[HYDROGRAPHS]")));
        Assert.Matches(@"\nUH1\s+ALL\s+SHORT\s+0.1\s", saved);
        Assert.Matches(@"\nUH1\s+DEC\s+LONG\s+0.3\s", saved);
        Assert.Matches(@"\nUH1\s+JUL\s+SHORT\s+0.2\s+0\s+4\s", saved);
    }

    [Fact]
    public void ObjectEditorsGetObjectsAndWriteEditsBack()
    {
        var failures = new List<Exception>();
        var seen = new List<string>();
        Func<Form, bool> curve = OnForm<FormCurve>(form =>
        {
            MainWindow.Call(form, "lstCurve_MouseUp", null, null);
            seen.Add((Field<DataGridView>(form, "grid").Tag as TCurve)?.ID + " " + Field<ItemGrid[]>(form, "curveLists")[Field<int>(form, "currentKindIndex")].GetSelectedText());
            Field<Control>(form, "txtDesc").Text = "wet well";
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
        }, failures);
        Func<Form, bool> inlet = OnForm<FormInlet>(form =>
        {
            MainWindow.Call(form, "lstInlet_MouseUp", null, null);
            seen.Add((Field<ItemGrid>(form, "lstInlet").Tag as TInlet)?.ID + " " + Field<Control>(form, "txtName").Enabled);
        }, failures);
        Func<Form, bool> series = OnForm<FormTSEditor>(form =>
        {
            var grid = Field<DataGridView>(form, "grid");
            Type(grid, 0, 2, "3.5");
            Type(grid, grid.NewRowIndex, 1, "2:00");
            Type(grid, 2, 2, "4.0");
            grid.ClearSelection();
            grid.Rows[1].Selected = true;
            MainWindow.Call(grid, "ProcessDeleteKey", Keys.Delete);
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
        }, failures);
        // The aquifer's porosity row and the land use's sweeping interval row (the first after the
        // name, description and heading) edited in their editors' grids, then OK, which closes them.
        void EditRowAndOK(Form form, string gridName, int row, string value)
        {
            object shown = Field<PropertyGrid>(form, gridName).SelectedObject;
            if (row >= 0)
                TypeDescriptor.GetProperties(shown)[row].SetValue(shown, value);
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
            MainWindow.Pump(300);
            seen.Add(form.GetType().Name + " closed " + !form.Visible);
        }
        Func<Form, bool> aquifer = OnForm<FormAquifer>(form =>
        {
            // Its pattern row (the last) shows A1's pattern, and the one set there is saved.
            object shown = Field<PropertyGrid>(form, "propGrid").SelectedObject;
            PropertyDescriptor pattern = TypeDescriptor.GetProperties(shown)[13];
            seen.Add("pattern " + pattern.GetValue(shown));
            pattern.SetValue(shown, "PAT1");
            EditRowAndOK(form, "propGrid", 1, "0.42");
        }, failures);
        Func<Form, bool> landuse = OnForm<FormLanduse>(form => EditRowAndOK(form, "grid", 2, "7"), failures);
        Func<Form, bool> pollutant = OnForm<FormPollutant>(form => EditRowAndOK(form, "propGrid", -1, null), failures);
        string inp = null, bare = null;
        MainWindow.Run(Job(main =>
        {
            inp = WriteModel();
            File.AppendAllText(inp, "\r\n[AQUIFERS]\r\nA1 0.5 0.15 0.30 0.1 12 15.0 0.35 14.0 0.002 0.0 3.5 0.40 PAT2\r\n\r\n" +
                "[PATTERNS]\r\nPAT1 MONTHLY 1 1 1 1 1 1 1 1 1 1 1 1\r\nPAT2 MONTHLY 2 2 2 2 2 2 2 2 2 2 2 2\r\n\r\n[POLLUTANTS]\r\nTSS MG/L 0 0 0 0 NO * 0.0 0 0\r\n\r\n" +
                "[LANDUSES]\r\nResidential 0 0 0\r\n");
            File.WriteAllText(inp, File.ReadAllText(inp).Replace("SC1 1 20\r\n", "SC1 1 20\r\nSC2 Storage 0 30\r\nSC2 2 40\r\n"));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            // The second storage curve's row edited, as the curve table hands it on.
            main.gclass27_0.ShowCurveFormFor(19, "SC2");
            main.gclass27_0.ShowInletForm("IN1");
            main.GetProject().HasChanged = false;
            main.gclass27_0.ShowTimeSeriesForm("TS1");
            var ts = (TTimeseries)main.GetProject().Lists[22]["TS1"];
            seen.Add(string.Join(" ", ts.Times) + " | " + string.Join(" ", ts.Values) + " | " + main.GetProject().HasChanged);
            main.gclass27_0.ShowAquiferForm("A1");
            main.gclass27_0.ShowLanduseForm("Residential");
            main.gclass27_0.ShowPollutantForm("TSS");
            // Residential renamed as the land-use editor renames one, to a name of the same layer field: the field catalog finds it by its new name.
            main.GetProject().RenameLanduse("Residential", "Residential2", true, false);
            seen.Add("landuse " + main.gclass27_0.FindLandUseDefinition("Residential2")?.ShortName);
            Assert.True(main.SaveProject());
            // TSS removed as the pollutant editor removes one: its drain definition, the first, goes with it.
            main.GetProject().RenamePollutant("TSS", string.Empty, true, false, main.GetProject().Lists[26]);
            seen.Add("drains " + main.gclass27_0.LidFieldDefinitions.Length);
            // A project with a land use and no pollutant: its land use editor edits it all the same.
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            bare = WriteModel();
            File.AppendAllText(bare, "\r\n[LANDUSES]\r\nBare 0 0 0\r\n");
            main.OpenProject(bare);
            MainWindow.Pump(300);
            main.gclass27_0.ShowLanduseForm("Bare");
            Assert.True(main.SaveProject());
        }), null, form => curve(form) || inlet(form) || series(form) || aquifer(form) || landuse(form) || pollutant(form));
        string saved = File.ReadAllText(inp), savedBare = File.ReadAllText(bare);
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Directory.Delete(Path.GetDirectoryName(bare), true);
        Assert.Empty(failures);
        Assert.Equal(new[] { "SC2 SC2", "IN1 True", "0:00 2:00 | 3.5 4.0 | True", "pattern PAT2", "FormAquifer closed True", "FormLanduse closed True", "FormPollutant closed True", "landuse LU_Residen", "drains 0", "FormLanduse closed True" }, seen);
        Assert.Matches(@"\nBare\s+7\s+0\s+0\s", savedBare);
        Assert.Matches(@"\nA1\s+0.42\s+0.15\s.*\sPAT1\s", saved);
        Assert.Matches(@"\nResidential\s+7\s+0\s+0\s", saved);
        Assert.Matches(@"\n;wet well\r?\nSC2 ", saved);
    }

    [Fact]
    public void SplitModelKeepsControlCurvesWhenUnusedObjectsAreKept()
    {
        string inp = WriteModel();
        File.WriteAllText(inp, Model.Replace("[CURVES]\r\n", "[CURVES]\r\nCC1 Control 0 0\r\nCC1 1 1\r\n"));
        string part = Path.Combine(Path.GetDirectoryName(inp), "part.inp");
        var failures = new List<Exception>();
        // J1 split off with "remove unused objects" unticked: the control curve stays, though there are no rules.
        MainWindow.Run(Job(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            ShapeExtensions.Select(main.gclass27_0.FindShapeInLayer(1, "J1"));
            main.MapPanel.ShowSplitModelDialog();
        }), null, OnForm<FormSplitModel>(form =>
        {
            Field<Control>(form, "txtPath").Text = part;
            MainWindow.Call(form, "btnCreate_Click", null, EventArgs.Empty);
        }, failures));
        string saved = File.ReadAllText(part);
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Empty(failures);
        Assert.Matches(@"\nCC1\s+Control\s", saved);
    }

    /// <summary>Types a value into a cell of a grid as a user does, ending the edit.</summary>
    private static void Type(DataGridView grid, int row, int column, string text)
    {
        grid.CurrentCell = grid[column, row];
        grid.BeginEdit(true);
        grid.EditingControl.Text = text;
        grid.EndEdit();
    }

    private static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);
}
