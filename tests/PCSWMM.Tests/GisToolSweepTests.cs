using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using TatukGIS.NDK;
using Xunit;

/// <summary>GIS tools started from the tools browser, as the main window starts them.</summary>
public class GisToolSweepTests
{
    [Fact]
    public void MergeDemJoinsTwoTilesIntoOneGrid()
    {
        // Two tiles of 15 x 10 cells of 10 m side by side, at 100 and at 200.
        string inp = MainWindow.WriteInput("merge");
        string folder = Path.GetDirectoryName(inp);
        string west = WriteTile(folder, "west", 0, 100), east = WriteTile(folder, "east", 150, 200);
        string output = Path.Combine(folder, "merged.grd");
        TGIS_LayerPixel merged = null;
        bool ran = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.AddLayers(new List<string> { west, east });
            MainWindow.Pump(300);
            main.RunTool(TToolsType.MergeDEM);
            MainWindow.Pump(500);
            merged = main.GisViewer.Get("merged") as TGIS_LayerPixel;
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (!(form is FormMergeDEM))
                return false;
            if (!ran)
            {
                // Snap to the west tile, take the union of the ticked tiles, name the output.
                ran = true;
                MainWindow.Call(MainWindow.Field(form, "cmbSnapLayer"), "DisplayText", "west");
                MainWindow.Call(form, "cmbSnapLayer_SelectedIndexChanged", form, EventArgs.Empty);
                MainWindow.Call(MainWindow.Call(MainWindow.Field(form, "extentCommands"), "GetUnionCommand"), "PerformClick");
                ((Control)MainWindow.Field(form, "txtDEMPath")).Text = output;
                form.BeginInvoke((Action)(() =>
                {
                    MainWindow.Call(form, "btnMerge_Click", form, EventArgs.Empty);
                    form.Close();
                }));
            }
            return true;
        });
        Directory.Delete(folder, true);
        Assert.True(ran);
        Assert.NotNull(merged);
        Assert.Equal(new[] { 30, 10 }, new[] { merged.BitWidth, merged.BitHeight });
        Assert.Equal(new[] { 100f, 200f }, new[] { merged.MinHeight, merged.MaxHeight });
    }

    [Fact]
    public void CreateMeshMakesACellAndAJunctionForEachPointAndTheTwoDToolsWorkOnIt()
    {
        // 2D on through the setup window (a square boundary of 280 m, an empty point layer, a
        // DEM, an inflow line), points generated at a resolution of 20, then the mesh made from
        // them; then on the mesh: the inflows applied twice, the run, hydrographs from the cells,
        // and a risk map of two zones; saved and reopened, its cells again.
        string inp = MainWindow.WriteInput("mesh");
        File.WriteAllText(inp, File.ReadAllText(inp).Replace("CMS\r\n", "CMS\r\nSTART_DATE 01/01/2024\r\nEND_DATE 01/01/2024\r\nEND_TIME 01:00:00\r\n" +
            "REPORT_STEP 00:15:00\r\n") + "\r\n[TIMESERIES]\r\nTS1 0:00 1\r\nTS1 1:00 0\r\n");
        string folder = Path.GetDirectoryName(inp);
        string dem = WriteTile(folder, "dem", 0, 100, 30, 30);
        string boundary = WriteShp(folder, "boundary", TGIS_ShapeType.Polygon, 10, 10, 10, 290, 290, 290, 290, 10, 10, 10);
        string nodes = WriteShp(folder, "nodes2d", TGIS_ShapeType.Point);
        string inflow = WriteShp(folder, "inflow", TGIS_ShapeType.Arc, 95, 152, 145, 152);
        string risk = WriteShp(folder, "risk", TGIS_ShapeType.Polygon);
        int points = 0, cells = 0, reopenedCells = 0, junctions = 0, errors = -1, inflowLinks = 0, riskRows = 0;
        double sharedFlow = 0;
        var inflows = new List<string>();
        var hydrographs = new List<FunctionType>();
        var zones = new List<double[]>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.AddLayers(new List<string> { dem, boundary, nodes, inflow, risk });
            MainWindow.Pump(300);
            main.RunTool(TToolsType.GeneratePoints);
            main.RunTool(TToolsType.GeneratePoints);
            points = ((TGIS_LayerVector)main.GisViewer.Get("nodes2d")).Items.Count;
            main.RunTool(TToolsType.CreateMesh);
            MainWindow.Pump(500);
            var cellLayer = (TGIS_LayerVector)main.GisViewer.Get("2D cells");
            cells = cellLayer.Items.Count;
            junctions = ((TGIS_LayerVector)main.GisViewer.Get("Junctions")).Items.Count;

            // The inflow lines' series and base flows, applied twice: each crossed cell's junction gets
            // one inflow node (its share of the series and base flow) and one dummy conduit to it. A
            // second line shares the first's last cell (J129) and crosses J130: its share, 4 / 2, is kept.
            var lines = (TGIS_LayerVector)main.GisViewer.Get("inflow");
            TGIS_Shape second = lines.CreateShape(TGIS_ShapeType.Arc);
            second.AddPart();
            second.AddPoint(new TGIS_Point(140, 140));
            second.AddPoint(new TGIS_Point(160, 140));
            foreach (var (line, flow) in new[] { (lines.GetShape(1).MakeEditable(), 2.0), (second, 4.0) })
            {
                line.SetField(MeshBuilder.TimeSeriesFieldName, "TS1");
                line.SetField(MeshBuilder.BaseFlowFieldName, flow);
            }
            // A third line over the second's cells with no series and no base flow leaves their
            // inflow nodes to the second line.
            TGIS_Shape third = lines.CreateShape(TGIS_ShapeType.Arc);
            third.AddPart();
            third.AddPoint(new TGIS_Point(140, 140));
            third.AddPoint(new TGIS_Point(160, 140));
            third.SetField(MeshBuilder.BaseFlowFieldName, 0.0);
            errors = 0;
            for (int apply = 0; apply < 2; apply++)
            {
                main.RunTool(TToolsType.Inflow2D);
                errors += (int)MainWindow.Field(InflowImporter.GetInstance(), "errorCount");
            }
            var project = main.GetProject();
            sharedFlow = Convert.ToDouble(main.gclass27_0.FindShapeInLayer(1, "J129_inflow")?.GetField(FieldCatalog.GetNodeInflowFields()[0].ShortName) ?? 0.0);
            foreach (PCSWMM.TNode node in project.Lists[4].Values.OfType<PCSWMM.TNode>().Where(n => n.ID.EndsWith("_inflow")))
            {
                TGIS_Shape shape = node.GetShape();
                inflows.Add(string.Join(" ", node.Links.Count, node.Links.Select(l => l.Data?[4] + " " + (main.gclass27_0.FindShapeInLayer(5, l.ID) != null)).FirstOrDefault(),
                    shape?.GetField(MeshBuilder.TimeSeriesFieldName), Convert.ToDouble(shape?.GetField(FieldCatalog.GetNodeInflowFields()[0].ShortName) ?? 0.0) > 0));
            }
            inflowLinks = project.Lists[8].Values.Count(l => l.Data?[4] == "2D_In");

            // The run, then the hydrographs of the cells (the task dialog's third choice).
            MainWindow.Call(main, "HandleKeyDown", new KeyEventArgs(Keys.F5));
            MainWindow.Pump(500);
            main.RunTool(TToolsType.HydrographTS);
            hydrographs.AddRange(main.GetContext().FindFile(main.projectFile.GetScenarioTsbPath(cellLayer.Path))?.Fns ?? new List<FunctionType>());

            // Peak depths of 0, 0.4 and 0.8 m in turn, then a zone of each query: each covers the
            // cells its query selects.
            foreach (TGIS_Shape cell in cellLayer.Items.Cast<TGIS_Shape>().ToList())
                cell.MakeEditable().SetField("MaxDepth", cell.Uid % 3 * 0.4);
            main.RunTool(TToolsType.Riskmap);
            var riskLayer = (TGIS_LayerVector)main.GisViewer.Get("risk");
            riskRows = riskLayer.Items.Count;
            foreach (var zone in new[] { ("Shallow", "MaxDepth > 0 AND MaxDepth <= 0.5"), ("Deep", "MaxDepth > 0.5") })
                zones.Add(new[]
                {
                    riskLayer.Loop(TGIS_Utils.GisWholeWorld(), $"Name = '{zone.Item1}'").Cast<TGIS_Shape>().Sum(s => s.Area()),
                    cellLayer.Loop(TGIS_Utils.GisWholeWorld(), zone.Item2).Cast<TGIS_Shape>().Sum(s => s.Area()),
                });

            // Saved and reopened: the cells come back from the project database.
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            reopenedCells = ((TGIS_LayerVector)main.GisViewer.Get("2D cells")).Items.Count;
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (form is FormMessage)
            {
                // The setup's questions (fields to add) are answered Yes; an error box fails the test.
                Button yes = Controls(form).OfType<Button>().FirstOrDefault(b => b.Visible && b.Tag?.ToString() == "Yes");
                yes?.PerformClick();
                return yes != null;
            }
            if (form is FormRunSWMM5)
                return true;
            if (form.GetType() == typeof(Form))
            {
                // The task dialogs' last choice: go on with the run (its 2D checks), the hydrographs of the cells.
                Controls(form).OfType<FlowLayoutPanel>().Single(p => p.FlowDirection == FlowDirection.TopDown).Controls.Cast<Button>().Last().PerformClick();
                return true;
            }
            if (!(form is Form2DSetup || form is Form2DPoints || form is Form2DMesh || form is FormApplyInflow || form is FormRiskmap))
                return false;
            if (form.Tag == null)
            {
                form.Tag = "ok";
                if (form is Form2DSetup)
                {
                    MainWindow.Call(MainWindow.Field(form, "chk2D"), "set_Checked", true);
                    MainWindow.Call(MainWindow.Field(form, "cmbBoundary"), "DisplayText", "boundary");
                    MainWindow.Call(MainWindow.Field(form, "cmbPoints"), "DisplayText", "nodes2d");
                    MainWindow.Call(MainWindow.Field(form, "cmbDEM"), "DisplayText", "dem");
                    MainWindow.Call(MainWindow.Field(form, "cmbInflow"), "DisplayText", "inflow");
                }
                if (form is Form2DPoints)
                    ((TGIS_LayerVector)AppContext.MainForm.GisViewer.Get("boundary")).GetShape(1).MakeEditable().SetField("Resolution", 20.0);
                string ok = form is FormApplyInflow ? "btnApply_Click" : form is FormRiskmap ? "btnCreate_Click" : "btnOK_Click";
                if (form is FormRiskmap)
                {
                    // Each zone's description is no query: the zone is drawn from its SQL column.
                    MainWindow.Call(MainWindow.Field(form, "cmbRiskmap"), "DisplayText", "risk");
                    var grid = (DataGridView)MainWindow.Field(form, "grid");
                    foreach (var (row, name, description, sql) in new[] { (0, "Shallow", "wet cells", "MaxDepth > 0 AND MaxDepth <= 0.5"), (1, "Deep", "deep cells", "MaxDepth > 0.5") })
                    {
                        grid.Rows[row].Cells[2].Value = name;
                        grid.Rows[row].Cells[3].Value = description;
                        grid.Rows[row].Cells[4].Value = sql;
                    }
                }
                form.BeginInvoke((Action)(() =>
                {
                    MainWindow.Call(form, ok, form, EventArgs.Empty);
                    form.Close();
                }));
            }
            return true;
        });
        Directory.Delete(folder, true);
        Assert.Equal(240, points);
        Assert.Equal(points, cells);
        Assert.Equal(cells, reopenedCells);
        Assert.Equal(1 + points, junctions);
        Assert.Equal(0, errors);
        Assert.Equal(8, inflows.Count);
        Assert.All(inflows, i => Assert.Equal("1 2D_In True TS1 True", i));
        Assert.Equal(inflows.Count, inflowLinks);
        Assert.Equal(2.0, sharedFlow);
        // Depth, volume, velocity and direction of each cell.
        Assert.Equal(4, hydrographs.Select(f => f.Type).Distinct().Count());
        Assert.All(hydrographs, f => Assert.Equal(cells, f.Locations.Count));
        Assert.Equal(2, riskRows);
        Assert.All(zones, z => Assert.Equal(z[1], z[0], 3));
    }

    [Fact]
    public void DemToPointsAddsItsTextFileAsAPointLayer()
    {
        string inp = MainWindow.WriteInput("dem2points");
        string folder = Path.GetDirectoryName(inp);
        string dem = WriteTile(folder, "dem", 0, 100.5);
        TGIS_LayerVector points = null;
        bool ran = false, closing = false, closedItself = false;
        List<string> lines = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.AddLayers(new List<string> { dem });
            MainWindow.Pump(300);
            main.RunTool(TToolsType.DEM2Points);
            MainWindow.Pump(500);
            points = main.GisViewer.Get("points") as TGIS_LayerVector;
            lines = File.ReadAllLines(Path.Combine(folder, "points.txt")).ToList();
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (!(form is PCSWMM.FormDEM2Points))
                return false;
            if (!ran)
            {
                // The DEM's cells to the text file the form offers first.
                ran = true;
                ((Control)MainWindow.Field(form, "txtFilePath")).Text = Path.Combine(folder, "points.txt");
                form.FormClosing += (s, e) => closing = !e.Cancel;
                form.BeginInvoke((Action)(() =>
                {
                    // The dialog closes itself once its job is done; it runs where the culture
                    // writes decimal commas.
                    CultureInfo culture = CultureInfo.CurrentCulture;
                    CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                    try { MainWindow.Call(form, "btnCreate_Click", form, EventArgs.Empty); }
                    finally { CultureInfo.CurrentCulture = culture; CultureInfo.DefaultThreadCurrentCulture = null; }
                    closedItself = closing;
                    form.Close();
                }));
            }
            return true;
        });
        Directory.Delete(folder, true);
        Assert.True(ran);
        Assert.True(closedItself);
        Assert.Equal(15 * 10, points?.Items.Count);
        // Each line is X, Y and Z with decimal points, whatever the culture.
        Assert.Equal(15 * 10, lines.Count);
        Assert.All(lines, l => Assert.Equal("100.5", l.Split(' ')[2]));
    }

    [Fact]
    public void StorageCreatorsOpenedMaskLayerJoinsTheMaskList()
    {
        // On the polygon tab, the mask's open command with a polygon shapefile chosen.
        string inp = MainWindow.WriteInput("mask");
        string area = WriteShp(Path.GetDirectoryName(inp), "area", TGIS_ShapeType.Polygon, 0, 0, 0, 50, 50, 50, 0, 0);
        string lists = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            main.RunTool(TToolsType.StorageCreator);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (MainWindow.ChooseFile(form, area))
                return true;
            if (!(form is FormStorageCreator) || form.Tag != null)
                return form is FormStorageCreator;
            form.Tag = "opened";
            form.BeginInvoke((Action)(() =>
            {
                MainWindow.Call(form, "openMaskLayer_Click", null, null);
                var mask = (ItemGridControl)MainWindow.Field(form, "cmbMask");
                var curves = (ItemGridControl)MainWindow.Field(form, "cmbStorageLayer2");
                lists = mask.Text + " " + mask.Items.Count + " " + curves.Items.Count;
                form.Close();
            }));
            return true;
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        // The mask list (its subcatchments and the layer) shows it; the storage-curves list stays empty.
        Assert.Equal("area 2 0", lists);
    }

    private static IEnumerable<Control> Controls(Control control) =>
        control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

    /// <summary>A shapefile of one shape through the given points (x, y pairs), or of none.</summary>
    private static string WriteShp(string folder, string name, TGIS_ShapeType type, params double[] xy)
    {
        var layer = new TGIS_LayerSHP { Path = Path.Combine(folder, name + ".shp"), DefaultShapeType = type };
        layer.AddField("ELEV", TGIS_FieldType.Float, 10, 2);
        if (xy.Length > 0)
        {
            TGIS_Shape shape = layer.CreateShape(type);
            shape.AddPart();
            for (int i = 0; i < xy.Length; i += 2)
                shape.AddPoint(new TGIS_Point(xy[i], xy[i + 1]));
        }
        layer.SaveData();
        return layer.Path;
    }

    /// <summary>An ESRI ASCII grid of 15 x 10 cells (or as given) of 10 m from x, all at one value.</summary>
    private static string WriteTile(string folder, string name, int x, double value, int columns = 15, int rows = 10)
    {
        string path = Path.Combine(folder, name + ".asc");
        File.WriteAllText(path, $"ncols {columns}\nnrows {rows}\nxllcorner {x}\nyllcorner 0\ncellsize 10\nNODATA_value -9999\n" +
            string.Concat(Enumerable.Repeat(string.Join(" ", Enumerable.Repeat(value.ToString(CultureInfo.InvariantCulture), columns)) + "\n", rows)));
        return path;
    }
}
