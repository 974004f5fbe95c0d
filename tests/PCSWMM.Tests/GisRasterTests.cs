using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using TatukGIS.NDK;
using Xunit;

/// <summary>The GIS stand-in's grids, projections, surface tools, image export and basemaps, each
/// through the program's tool behind the main window.</summary>
public class GisRasterTests
{
    private const string Utm17 = "PROJCS[\"WGS 84 / UTM zone 17N\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]," +
        "PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",-81],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1],AUTHORITY[\"EPSG\",\"32617\"]]";

    [Fact]
    public void DelineationOnAnAsciiGridInUtmGivesSubcatchmentsThatMaskTheRasterCalculator()
    {
        // A project and a valley grid in UTM 17N: the grid's units are metres, so the tool runs
        // without asking about undefined units, and its channels give subcatchments.
        string inp = MainWindow.WriteInput("delineate");
        string folder = Path.GetDirectoryName(inp);
        string dem = WriteValley(folder, true);
        string dem2 = Path.Combine(folder, "dem2.grd");
        File.Copy(dem, dem2);
        File.Copy(Path.ChangeExtension(dem, ".prj"), Path.ChangeExtension(dem2, ".prj"));
        // The same grid with a no-data value that has decimals.
        string dem3 = Path.Combine(folder, "dem3.grd");
        File.WriteAllText(dem3, File.ReadAllText(dem).Replace("NODATA_value -9999", "NODATA_value -9999.5"));
        File.Copy(Path.ChangeExtension(dem, ".prj"), Path.ChangeExtension(dem3, ".prj"));
        float[] isNull = null;
        int subcatchments = -1, towardsWalls = -1;
        string german = Path.Combine(folder, "german.grd"), firstRow = null;
        float[] masked = null, snapped = null, whole = null;
        bool ran = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            SetProjectSystem(main, "32617");
            main.AddLayerFromPath(dem);
            MainWindow.Pump(300);
            RunTool(main, TToolsType.Delineation);
            subcatchments = ((TGIS_LayerVector)main.GisViewer.Get("Subcatchments")).Items.Count;
            // Delineation's flow directions on a flat of 6 x 5 cells walled all round, draining west
            // through one cell: its second and fourth rows drain away from the north and south walls.
            var flat = new FloatGrid();
            flat.Configure(10, 9, 10, 10, -9999f);
            flat.SetExtent(new TGIS_Extent(0, 0, 100, 90));
            for (int x = 0; x < 10; x++)
                for (int y = 0; y < 9; y++)
                    flat.SetValue(x, y, x == 0 && y == 4 ? 5f : x == 0 || x == 9 || y == 0 || y == 8 ? 25f : (x == 1 && y == 4) || (x >= 2 && x <= 7 && y >= 2 && y <= 6) ? 10f : 20f);
            FloatGrid directions = new FlowRouter().FillSinks(flat);
            towardsWalls = Enumerable.Range(2, 6).Count(x => new[] { 2f, 3f, 4f }.Contains(directions.GetValue(x, 3)) || new[] { 6f, 7f, 8f }.Contains(directions.GetValue(x, 5)));
            // The grid saved as an ASCII grid where the culture writes decimal commas keeps decimal points.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try { main.SaveGridHeader((TGIS_LayerPixel)main.GisViewer.Get("dem"), german); }
            finally { CultureInfo.CurrentCulture = culture; CultureInfo.DefaultThreadCurrentCulture = null; }
            firstRow = File.ReadLines(german).Skip(6).First();
            // The raster calculator on two grids: masked by the subcatchments, then snapped to the first grid.
            main.AddLayerFromPath(dem2);
            RunTool(main, TToolsType.RasterCalculator);
            var calculator = main.OwnedForms.OfType<FormRasterCalculator>().Single();
            masked = Calculate(main, calculator, "Mask(\"dem\" - \"dem2\" + 5)", "Subcatchments", null, Path.Combine(folder, "masked.flt"));
            snapped = Calculate(main, calculator, "\"dem\" - \"dem2\" + 5", null, "dem", Path.Combine(folder, "snapped.flt"));
            // Int keeps the integer part: Int(0 + 5.7) is 5 in every cell.
            whole = Calculate(main, calculator, "Int(\"dem\" - \"dem2\" + 5.7)", null, "dem", Path.Combine(folder, "whole.flt"));
            // IsNull of that grid where the culture writes decimal commas.
            main.AddLayerFromPath(dem3);
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try { isNull = Calculate(main, calculator, "IsNull(\"dem3\") + 1", null, null, Path.Combine(folder, "isnull.flt")); }
            finally { CultureInfo.CurrentCulture = culture; CultureInfo.DefaultThreadCurrentCulture = null; }
            Discard(main);
        }, null, Safe(form => Once(form is FormDelineation, ref ran, () =>
        {
            Field<Control>(form, "txtThreshold").Text = "0.5";
            form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnDelineate_Click", form, EventArgs.Empty)));
        })));
        Assert.True(ran && dialogError == null, dialogError?.ToString());
        Assert.True(subcatchments >= 2, "subcatchments: " + subcatchments);
        Assert.Equal(0, towardsWalls);
        Assert.Equal(113.05f, float.Parse(firstRow.Split(' ')[0], CultureInfo.InvariantCulture));
        // Inside the subcatchments the grids' difference plus 5, outside no data; snapped, 5 in every cell.
        Assert.True(masked.Count(v => v == 5) > 0 && masked.Count(v => v == 5) + masked.Count(v => v == -9999) == 900 && masked.Contains(-9999),
            "masked: " + string.Join(" ", masked.Distinct()));
        Assert.True(snapped.Length == 900 && snapped.All(v => v == 5), "snapped: " + string.Join(" ", snapped.Distinct()));
        Assert.True(whole.Length == 900 && whole.All(v => v == 5), "whole: " + string.Join(" ", whole.Distinct()));
        // No cell of the grid is no data, so IsNull + 1 is 1 in every cell.
        Assert.True(isNull.Length == 900 && isNull.All(v => v == 1), "isNull: " + string.Join(" ", isNull.Distinct()));
    }

    [Fact]
    public void ContourToolDrawsLinesWithTheirLevels()
    {
        string inp = MainWindow.WriteInput("contour");
        string folder = Path.GetDirectoryName(inp);
        string dem = WriteValley(folder, false);
        string lines = WriteShapefile(Path.Combine(folder, "contours.shp"), 3, new PointF[0], new double[0]);
        List<double> levels = null;
        bool ran = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.AddLayers(new List<string> { dem, lines });
            MainWindow.Pump(300);
            RunTool(main, TToolsType.DEMContour);
            var layer = (TGIS_LayerVector)main.GisViewer.Get("contours");
            levels = layer.Loop().Cast<TGIS_Shape>().Select(s => Convert.ToDouble(s.GetField("ELEV"), CultureInfo.InvariantCulture)).Distinct().OrderBy(v => v).ToList();
            Discard(main);
        }, null, Safe(form => Once(form is FormDEMContour, ref ran, () =>
        {
            var layers = Field<ItemGridControl>(form, "cmbContourLyr");
            layers.DisplayText("contours");
            MainWindow.Call(form, "cmbContourLyr_SelectedIndexChanged", null, null);
            Field<ItemGridControl>(form, "cmbAttributes").DisplayText("ELEV");
            form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnCreate_Click", form, EventArgs.Empty)));
        })));
        Assert.True(ran && dialogError == null, dialogError?.ToString());
        // The valley runs from 100.25 to 113.05: every level found lies inside it, and there are several.
        Assert.True(levels.Count >= 3, "levels: " + string.Join(" ", levels));
        Assert.All(levels, v => Assert.InRange(v, 100.25, 113.05));
    }

    [Fact]
    public void PointsToDemFillsTheGridBetweenThePoints()
    {
        string inp = MainWindow.WriteInput("points");
        string folder = Path.GetDirectoryName(inp);
        string points = WriteShapefile(Path.Combine(folder, "spots.shp"), 1,
            new[] { new PointF(0, 0), new PointF(100, 0), new PointF(0, 100), new PointF(100, 100) }, new double[] { 10, 20, 30, 40 });
        string output = Path.Combine(folder, "surface.grd");
        TGIS_LayerPixel grid = null;
        bool ran = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.AddLayerFromPath(points);
            MainWindow.Pump(300);
            RunTool(main, TToolsType.Points2DEM);
            grid = main.GisViewer.Get("surface") as TGIS_LayerPixel;
            Discard(main);
        }, null, Safe(form => Once(form is FormPoints2DEM, ref ran, () =>
        {
            MainWindow.Call(Field<object>(form, "cmbPointLayer"), "DisplayText", "spots");
            MainWindow.Call(form, "cmbPointLyr_SelectedIndexChanged", form, EventArgs.Empty);
            var values = Field<ComboBoxWithDefaultText>(form, "cmbElev");
            values.SelectedIndex = Enumerable.Range(0, values.Items.Count).First(i => (values.Items[i].Tag as ColumnInfo2)?.name == "ELEV");
            MainWindow.Call(Field<object>(form, "cmbMethod"), "SelectedIndex", 1);
            Field<Control>(form, "txtCellsize").Text = "10";
            Field<Control>(form, "txtDEMPath").Text = output;
            form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnCreate_Click", form, EventArgs.Empty)));
        })));
        Assert.True(ran && dialogError == null, dialogError?.ToString());
        Assert.NotNull(grid);
        // Inverse-distance values lie between the lowest and highest point.
        Assert.True(grid.BitWidth >= 10 && grid.MinHeight >= 10 && grid.MaxHeight <= 40 && grid.MaxHeight > grid.MinHeight, $"{grid.BitWidth} {grid.MinHeight}..{grid.MaxHeight}");
    }

    [Fact]
    public void ReprojectingAProjectFromUtmToWgs84MovesItsPoints()
    {
        string inp = MainWindow.WriteInput("reproject");
        File.WriteAllText(inp, File.ReadAllText(inp).Replace("J1 100 200", "J1 630000 4830000").Replace("O1 130 240", "O1 630100 4830050"));
        TGIS_Point moved = new TGIS_Point();
        int step = 0;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            SetProjectSystem(main, "32617");
            main.SetCurrentLayer(null);
            main.ShowReprojectDialog();
            moved = ((TGIS_LayerVector)main.GisViewer.Get("Junctions")).FindFirst().GetPoint(0, 0);
            Discard(main);
        }, null, Safe(form =>
        {
            if (!(form is FormReproject) || !form.Visible)
                return false;
            // One step a tick: all project layers, the target system (its own dialog), reproject.
            step++;
            if (step == 1)
                MainWindow.Call(Field<object>(form, "cmbLayer"), "SelectedIndex", 0);
            else if (step == 2)
            {
                system = "4326";
                form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnSet2_Click", form, EventArgs.Empty)));
            }
            else if (step == 4)
                form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnReprojectProject_Click", form, EventArgs.Empty)));
            return step < 5;
        }));
        Assert.True(dialogError == null, dialogError?.ToString());
        Assert.Equal(-79.389, moved.X, 3);
        Assert.Equal(43.612, moved.Y, 3);
    }

    [Fact]
    public void ReportWritesItsMapImages()
    {
        string inp = MainWindow.WriteInput("report");
        string folder = Path.Combine(Path.GetDirectoryName(inp), "out") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(folder);
        string log = null, twiceLog = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            var report = new ReportItem("r") { ReportFolder = folder, CreateFiles = true };
            report.MapItems.Add(new ExtentThumbnail(new TGIS_Extent(90, 190, 140, 250), 0, null) { ThumbName = "network" });
            report.Run();
            log = report.Log;
            // Two saved extents of one name: the report goes on to its web page.
            var twice = new ReportItem("r2") { ReportFolder = folder, CreateFiles = true, CreateWebPage = true };
            for (int i = 0; i < 2; i++)
                twice.MapItems.Add(new ExtentThumbnail(new TGIS_Extent(90, 190, 140, 250), 0, null) { ThumbName = "network" });
            twice.Run();
            twiceLog = twice.Log;
            Discard(main);
        });
        string image = Path.Combine(folder, "network.png");
        Assert.True(File.Exists(image), string.Join(" ", Directory.GetFiles(folder)) + " log: " + log);
        Size size;
        using (var bitmap = new Bitmap(image))
            size = bitmap.Size;
        // 1280 wide as the report asks, its height kept in the extent's proportions (50 x 60).
        Assert.True(size == new Size(1280, 1536), size.ToString());
        Assert.True(File.Exists(Path.ChangeExtension(image, ".pgw")));
        Assert.True(Directory.GetFiles(folder, "*.html").Length == 1, twiceLog);
    }

    [Fact]
    public void BuiltInBasemapIsAddedAsATileLayer()
    {
        string inp = MainWindow.WriteInput("basemap");
        TGIS_LayerWebTiles tiles = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.layerCtrl.SelectTileLayer(LayerControl.OsmTilesKey);
            MainWindow.Pump(500);
            tiles = main.GisViewer.Items.OfType<TGIS_LayerWebTiles>().SingleOrDefault();
            Discard(main);
        });
        Assert.NotNull(tiles);
        Assert.Contains("Url1=https://", tiles.Path);
        Assert.Equal(3857, tiles.CS.EPSG);
    }

    private static Exception dialogError;

    /// <summary>A dialog handler whose failure is kept for the test, not thrown into the message
    /// loop; the dialog is then left to be closed. A task dialog it leaves (such as a question on
    /// closing) gets its last choice, so closing the window never waits on it.</summary>
    private static Func<Form, bool> Safe(Func<Form, bool> handle)
    {
        dialogError = null;
        return form =>
        {
            try { return handle(form) || SetsSystem(form); }
            catch (Exception e) { dialogError = dialogError ?? e; return false; }
        };
    }

    private static string system;

    /// <summary>Map > Coordinate system: the EPSG code typed on the dialog's code page, for all layers.</summary>
    private static void SetProjectSystem(FormMain main, string epsg)
    {
        system = epsg;
        main.MapPanel.ShowCoordinateSystemDialog();
        MainWindow.Pump(300);
    }

    /// <summary>Answers the coordinate-system dialog with the code in <see cref="system"/>, and
    /// the question that follows it (whether to make it the default) with "not the default".</summary>
    private static bool SetsSystem(Form form)
    {
        if (form.GetType().Name == "FormCS")
        {
            if (form.Visible && form.Tag == null)
            {
                form.Tag = system;
                MainWindow.Call(Field<object>(form, "lstItems"), "set_SelectedIndex", 3);
                SetChecked(Field<object>(form, "optEPSG"));
                SetChecked(Field<object>(form, "chkAllLayers"));
                Field<Control>(form, "txtEPSG").Text = system;
                form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnOK_Click", form, EventArgs.Empty)));
            }
            return true;
        }
        if (form.GetType() == typeof(Form) && form.Visible)
        {
            All(form).OfType<Button>().Last(b => b.Text != "Cancel").PerformClick();
            return true;
        }
        return false;
    }

    /// <summary>Closes the project without saving, so the main window closes without asking.</summary>
    private static void Discard(FormMain main) => main.CloseProjectInternal(false, false, false, false, true, null);

    private static void RunTool(FormMain main, TToolsType tool)
    {
        // As the tools browser starts a tool.
        main.RunTool(tool);
        MainWindow.Pump(500);
    }

    /// <summary>Runs the raster calculator's expression with its mask and snap layers (none when null)
    /// into a grid file, and gives the cells of the grid layer it adds to the map (none when it adds none).</summary>
    private static float[] Calculate(FormMain main, FormRasterCalculator calculator, string expression, string mask, string snap, string output)
    {
        Field<Control>(calculator, "scintilla").Text = expression;
        Field<Control>(calculator, "txtOutput").Text = output;
        Field<ItemGridControl>(calculator, "cmbMask").DisplayText(mask ?? FormMain.InfoCaption());
        Field<ItemGridControl>(calculator, "cmbSnap").DisplayText(snap ?? FormMain.InfoCaption());
        MainWindow.Call(calculator, "btnRun_Click", calculator, EventArgs.Empty);
        var grid = main.GisViewer.Get(Path.GetFileNameWithoutExtension(output)) as TGIS_LayerPixel;
        return grid?.LockPixels(grid.Extent, grid.CS, 0, false).Grid.SelectMany(row => row).ToArray() ?? new float[0];
    }

    /// <summary>Acts on the first appearance of a dialog, then leaves it to be closed.</summary>
    private static bool Once(bool match, ref bool done, Action act)
    {
        if (!match || done)
            return false;
        done = true;
        act();
        return true;
    }

    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);

    private static void SetChecked(object box) => box.GetType().GetProperty("Checked").SetValue(box, true);

    private static IEnumerable<Control> All(Control control) =>
        control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>A valley 30 x 30 cells of 10 m from 100.25 to 113.05, falling to its middle column
    /// and to the south, as an ESRI ASCII grid (with a UTM 17N .prj when asked).</summary>
    private static string WriteValley(string folder, bool utm)
    {
        var grid = new StringBuilder("ncols 30\nnrows 30\nxllcorner 0\nyllcorner 0\ncellsize 10\nNODATA_value -9999\n");
        for (int r = 0; r < 30; r++)
            grid.AppendLine(string.Join(" ", Enumerable.Range(0, 30).Select(c => (100 + Math.Abs(c - 14.5) * 0.5 + (29 - r) * 0.2).ToString(CultureInfo.InvariantCulture))));
        string path = Path.Combine(folder, "dem.grd");
        File.WriteAllText(path, grid.ToString());
        if (utm)
            File.WriteAllText(Path.Combine(folder, "dem.prj"), Utm17);
        return path;
    }

    /// <summary>A shapefile of points (type 1) with an ELEV field, or an empty one of lines (type 3).</summary>
    private static string WriteShapefile(string path, int type, PointF[] points, double[] values)
    {
        byte[] Big(int v) => Enumerable.Reverse(BitConverter.GetBytes(v)).ToArray();
        void Header(BinaryWriter w, int words)
        {
            w.Write(Big(9994)); w.Write(new byte[20]); w.Write(Big(words)); w.Write(1000); w.Write(type);
            foreach (double d in new double[] { points.Select(p => p.X).DefaultIfEmpty().Min(), points.Select(p => p.Y).DefaultIfEmpty().Min(),
                points.Select(p => p.X).DefaultIfEmpty().Max(), points.Select(p => p.Y).DefaultIfEmpty().Max(), 0, 0, 0, 0 })
                w.Write(d);
        }
        using (var shp = new BinaryWriter(File.Create(path)))
        using (var shx = new BinaryWriter(File.Create(Path.ChangeExtension(path, ".shx"))))
        {
            Header(shp, 50 + points.Length * 14);
            Header(shx, 50 + points.Length * 4);
            for (int i = 0; i < points.Length; i++)
            {
                shx.Write(Big(50 + i * 14)); shx.Write(Big(10));
                shp.Write(Big(i + 1)); shp.Write(Big(10)); shp.Write(1); shp.Write((double)points[i].X); shp.Write((double)points[i].Y);
            }
        }
        using (var dbf = new BinaryWriter(File.Create(Path.ChangeExtension(path, ".dbf"))))
        {
            dbf.Write(new byte[] { 3, 126, 1, 1 }); dbf.Write(values.Length); dbf.Write((short)65); dbf.Write((short)11); dbf.Write(new byte[20]);
            dbf.Write(Encoding.ASCII.GetBytes("ELEV".PadRight(11, '\0'))); dbf.Write((byte)'N'); dbf.Write(new byte[4]); dbf.Write((byte)10); dbf.Write((byte)2); dbf.Write(new byte[14]);
            dbf.Write((byte)0x0D);
            foreach (double v in values)
                dbf.Write(Encoding.ASCII.GetBytes(" " + v.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(10)));
            dbf.Write((byte)0x1A);
        }
        return path;
    }
}
