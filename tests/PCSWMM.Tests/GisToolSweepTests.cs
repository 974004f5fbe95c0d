using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
    public void CreateMeshMakesACellAndAJunctionForEachPoint()
    {
        // 2D on through the setup window (a square boundary of 280 m, an empty point layer, a
        // DEM), points generated at a resolution of 20, then the mesh made from them.
        string inp = MainWindow.WriteInput("mesh");
        string folder = Path.GetDirectoryName(inp);
        string dem = WriteTile(folder, "dem", 0, 100, 30, 30);
        string boundary = WriteShp(folder, "boundary", TGIS_ShapeType.Polygon, 10, 10, 10, 290, 290, 290, 290, 10, 10, 10);
        string nodes = WriteShp(folder, "nodes2d", TGIS_ShapeType.Point);
        int points = 0, cells = 0, junctions = 0;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.AddLayers(new List<string> { dem, boundary, nodes });
            MainWindow.Pump(300);
            main.RunTool(TToolsType.GeneratePoints);
            main.RunTool(TToolsType.GeneratePoints);
            points = ((TGIS_LayerVector)main.GisViewer.Get("nodes2d")).Items.Count;
            main.RunTool(TToolsType.CreateMesh);
            MainWindow.Pump(500);
            cells = ((TGIS_LayerVector)main.GisViewer.Get("2D cells")).Items.Count;
            junctions = ((TGIS_LayerVector)main.GisViewer.Get("Junctions")).Items.Count;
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
            if (!(form is Form2DSetup || form is Form2DPoints || form is Form2DMesh))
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
                }
                if (form is Form2DPoints)
                    ((TGIS_LayerVector)AppContext.MainForm.GisViewer.Get("boundary")).GetShape(1).MakeEditable().SetField("Resolution", 20.0);
                form.BeginInvoke((Action)(() =>
                {
                    MainWindow.Call(form, "btnOK_Click", form, EventArgs.Empty);
                    form.Close();
                }));
            }
            return true;
        });
        Directory.Delete(folder, true);
        Assert.Equal(240, points);
        Assert.Equal(points, cells);
        Assert.Equal(1 + points, junctions);
    }

    [Fact]
    public void DemToPointsAddsItsTextFileAsAPointLayer()
    {
        string inp = MainWindow.WriteInput("dem2points");
        string folder = Path.GetDirectoryName(inp);
        string dem = WriteTile(folder, "dem", 0, 100);
        TGIS_LayerVector points = null;
        bool ran = false, closing = false, closedItself = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.AddLayers(new List<string> { dem });
            MainWindow.Pump(300);
            main.RunTool(TToolsType.DEM2Points);
            MainWindow.Pump(500);
            points = main.GisViewer.Get("points") as TGIS_LayerVector;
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
                    // The dialog closes itself once its job is done.
                    MainWindow.Call(form, "btnCreate_Click", form, EventArgs.Empty);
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
    private static string WriteTile(string folder, string name, int x, int value, int columns = 15, int rows = 10)
    {
        string path = Path.Combine(folder, name + ".asc");
        File.WriteAllText(path, $"ncols {columns}\nnrows {rows}\nxllcorner {x}\nyllcorner 0\ncellsize 10\nNODATA_value -9999\n" +
            string.Concat(Enumerable.Repeat(string.Join(" ", Enumerable.Repeat(value, columns)) + "\n", rows)));
        return path;
    }
}
