/*
 * Drives the main window end to end through MainWindow.Run. Each test first writes its input files
 * into the folder of the input file from MainWindow.WriteInput. The first callback opens that
 * project and runs tools, and the dialog callback answers each form those tools show. Results are
 * copied into locals inside the callbacks and asserted only after Run returns; the folder is then
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using TatukGIS.NDK;
using Xunit;

/// <summary>
/// Jobs whose code uses an absent localized text as a key or a filter, or cuts its last character:
/// validation's ranges, the graph's duration/exceedance tool, the map's Open Layer popup, 2D setup
/// with no layer chosen, a grid layer's Save As and the 2D contours' field.
/// </summary>
public class AbsentTextTests
{
    [Fact]
    public void ValidationExceedanceOpenLayerTwoDSetupAndGridSaveAs()
    {
        string inp = MainWindow.WriteInput("absent-texts");
        string folder = Path.GetDirectoryName(inp);
        // C2's roughness lies outside the conduits' roughness range (the table's second conduit row).
        File.WriteAllText(inp, "[TITLE]\r\nV\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\nJ2 9 2 0 0 0\r\n\r\n" +
            "[OUTFALLS]\r\nO1 8 FREE NO\r\n\r\n[CONDUITS]\r\nC1 J1 J2 50 0.013 0 0 0 0\r\nC2 J2 O1 50 0.05 0 0 0 0\r\n\r\n" +
            "[XSECTIONS]\r\nC1 CIRCULAR 0.5 0 0 0 1\r\nC2 CIRCULAR 0.5 0 0 0 1\r\n\r\n[COORDINATES]\r\nJ1 100 200\r\nJ2 150 200\r\nO1 200 200\r\n");
        // Seventy-two hourly rows starting at midnight. The rule i % 24 < 4 gives rain only in the
        // first four hours of each day, at 2, 3, 4 and 5 mm/hr; for example, i = 25 gives 25 % 24
        // = 1, so 3 mm/hr. This makes three identical four-hour storms.
        var rain = new StringBuilder("IDs:\tR1\r\nDate/Time\tRainfall\r\nM/d/yyyy H:mm\tmm/hr\r\n");
        for (int i = 0; i < 72; i++)
            rain.AppendFormat(CultureInfo.InvariantCulture, "{0:M/d/yyyy H:mm}\t{1}\r\n", new DateTime(2020, 1, 1).AddHours(i), i % 24 < 4 ? 2 + i % 24 : 0);
        string tsf = Path.Combine(folder, "rain.tsf");
        File.WriteAllText(tsf, rain.ToString());
        // A 4 by 3 ASCII grid with cell size 10. Each cell is 100 + 4r + c, so row 0 reads 100 to
        // 103 and row 2 reads 108 to 111.
        var grid = new StringBuilder("ncols 4\nnrows 3\nxllcorner 0\nyllcorner 0\ncellsize 10\nNODATA_value -9999\n");
        for (int r = 0; r < 3; r++)
            grid.AppendLine(string.Join(" ", Enumerable.Range(0, 4).Select(c => (100 + 4 * r + c).ToString(CultureInfo.InvariantCulture))));
        string dem = Path.Combine(folder, "dem.asc");
        File.WriteAllText(dem, grid.ToString());
        // The file name the dialog callback passes to MainWindow.ChooseFile, so the grid's Save As
        // writes here.
        string saved = Path.Combine(folder, "saved.grd");

        List<string> violations = null;
        bool drawn = false, popupOpened = false, setupPressed = false, setupMessage = false;
        int exceedancePoints = -1;
        float[] plainDurations = null, scaledDurations = null;
        Exception setupError = null;
        TGIS_LayerPixel reopened = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);

            // Validation: every conduit range is read, so C2's roughness is reported.
            main.RunTool(TToolsType.Validation);
            var validation = main.OwnedForms.OfType<FormValidation>().Single();
            MainWindow.Call(validation, "btnValidate_Click", validation, EventArgs.Empty);
            // Table 5 holds the range violations. Its column 2 and column 0 are joined so that the
            // final assert can look for "C2 Roughness".
            violations = ((DataTable[])MainWindow.Field(validation, "resultTables"))[5].Rows.Cast<DataRow>().Select(r => r[2] + " " + r[0]).ToList();
            validation.Close();

            // The graph's duration/exceedance tool on a ticked series (the tab's change handler,
            // as its event calls it once the panel's tab strip has a window).
            GigaChart graph = main.Graph;
            graph.OpenFilePaths(new List<string> { tsf }, false);
            var tree = (TreeView)MainWindow.Field(graph, "fileTree");
            // Goes from the file node to its first child, then to that child's first child, which
            // is the function. The series under the function is then ticked with
            // ToggleNodeSelection.
            TreeNode function = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "rain.tsf").Nodes[0].Nodes[0];
            MainWindow.Call(graph, "fileTree_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(function, MouseButtons.Left, 1, 0, 0));
            MainWindow.Call(graph, "ToggleNodeSelection", function.Nodes[0]);
            graph.ShowGraphTool(GraphToolsTypes.Duration);
            MainWindow.Call(graph, "functionTabs_SelectedTabChanged", graph.control4_0, EventArgs.Empty);
            var chart = graph.GetMainGraph();
            drawn = chart.Visible;
            exceedancePoints = chart.PeData.Points;
            // Scaled on the y-axis, the thresholds are scaled and so are the values they are met by.
            float[] Durations() => ((List<ExceedanceSeries>[])MainWindow.Field(graph.exceedancePlot, "seriesGroups"))[0][0].Values.ToArray();
            plainDurations = Durations();
            ((NCheckBox)MainWindow.Field(graph.exceedancePlot, "chkNormalize")).Checked = true;
            scaledDurations = Durations();

            // The map's Open Layer command opens its popup.
            ((NCommand)MainWindow.Field(main.MapPanel, "saveCommand")).PerformClick();

            // 2D setup with 2D on and no layer chosen: OK shows its message.
            main.RunTool(TToolsType.Gen2DRaster);

            // The layer panel's Save As of a grid layer writes an ASCII grid that opens on the map.
            main.AddLayerFromPath(dem);
            MainWindow.Pump(300);
            main.SetCurrentLayer(main.GisViewer.Get("dem"));
            ((NCommand)MainWindow.Field(main.layerCtrl, "exportLayerCommand")).PerformClick();
            reopened = main.GisViewer.Get("saved") as TGIS_LayerPixel;
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            // Each recognised form is closed or driven here and the callback returns true. Any
            // other form goes to MainWindow.ChooseFile with the saved path.
            if (form.Controls.OfType<FormOpenLayer>().Any())
            {
                popupOpened = true;
                form.Close();
                return true;
            }
            if (form is Form2DSetup)
            {
                // Only the first 2D setup form is driven. chk2D is ticked before OK, and OK is
                // posted with BeginInvoke so it runs from the form's own message loop. Any
                // exception is kept in setupError for the assert instead of escaping that loop.
                if (!setupPressed)
                {
                    setupPressed = true;
                    MainWindow.Call(MainWindow.Field(form, "chk2D"), "set_Checked", true);
                    form.BeginInvoke((Action)(() =>
                    {
                        try { MainWindow.Call(form, "btnOK_Click", form, EventArgs.Empty); }
                        catch (Exception ex) { setupError = ex; }
                        form.Close();
                    }));
                }
                return true;
            }
            // Matched only once, and only after OK has been pressed, so the empty-text message is
            // known to come from the setup's OK.
            if (form is FormMessage && setupPressed && !setupMessage && MainWindow.Texts(form).Trim().Length == 0)
            {
                setupMessage = true; // its text is absent here
                form.Close();
                return true;
            }
            return MainWindow.ChooseFile(form, saved);
        });
        Assert.Contains("C2 Roughness", violations);
        Assert.True(drawn && exceedancePoints == 100, $"drawn={drawn} points={exceedancePoints}");
        // Scaling must leave the durations unchanged: same count and each value within 0.01.
        Assert.True(scaledDurations.Length == plainDurations.Length && scaledDurations.Zip(plainDurations, (a, b) => Math.Abs(a - b) < 0.01).All(x => x), "scaled durations: " + string.Join(" ", scaledDurations));
        Assert.True(popupOpened, "the Open Layer popup did not open");
        Assert.True(setupError == null && setupMessage, $"message={setupMessage} error={setupError}");
        Assert.True(File.Exists(saved), "no grid written");
        // The first line of the written file must be the upper-case NCOLS header of an ASCII grid
        // with 4 columns.
        Assert.Equal("NCOLS        4", File.ReadLines(saved).First());
        Assert.True(reopened != null && reopened.IsGridImage, "the saved grid is not on the map");
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ContoursOfAChosenResultFieldAreWrittenAsPolygons()
    {
        // A 2D mesh of 6 cells (a boundary, points generated at a resolution of 40) whose cells hold
        // MaxWSE results; the contours of MaxWSE (the dialog's fifth field) at three levels.
        string inp = MainWindow.WriteInput("contours");
        string folder = Path.GetDirectoryName(inp);
        // A flat DEM of 12 by 8 cells at elevation 100 and cell size 10, covering 0 to 120 by 0 to
        // 80.
        File.WriteAllText(Path.Combine(folder, "dem.asc"), "ncols 12\nnrows 8\nxllcorner 0\nyllcorner 0\ncellsize 10\nNODATA_value -9999\n" +
            string.Concat(Enumerable.Repeat(string.Join(" ", Enumerable.Repeat(100, 12)) + "\n", 8)));
        var paths = new List<string> { Path.Combine(folder, "dem.asc") };
        // Three shapefiles are written. Only boundary gets a shape: a closed rectangle from (5, 5)
        // to (115, 75), inside the DEM. nodes2d and contours are saved empty for the tools to
        // fill.
        foreach (var (name, type) in new[] { ("boundary", TGIS_ShapeType.Polygon), ("nodes2d", TGIS_ShapeType.Point), ("contours", TGIS_ShapeType.Polygon) })
        {
            var layer = new TGIS_LayerSHP { Path = Path.Combine(folder, name + ".shp"), DefaultShapeType = type };
            if (name == "boundary")
                layer.CreateShape(type).AddPart();
            foreach (var (x, y) in name == "boundary" ? new[] { (5, 5), (5, 75), (115, 75), (115, 5), (5, 5) } : new (int, int)[0])
                layer.GetShape(1).MakeEditable().AddPoint(new TGIS_Point(x, y));
            layer.SaveData();
            paths.Add(layer.Path);
        }
        var contours = new List<string>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.AddLayers(paths);
            MainWindow.Pump(300);
            main.RunTool(TToolsType.GeneratePoints);
            main.RunTool(TToolsType.GeneratePoints);
            main.RunTool(TToolsType.CreateMesh);
            var cells = (TGIS_LayerVector)main.GisViewer.Get("2D cells");
            // Each cell gets 0.2 more than the one before, starting at 100.7, so six cells hold
            // 100.7 to 101.7 and cross all three contour levels.
            double wse = 100.5;
            foreach (long uid in AppHelpers.GetAllShapeIds(cells))
                cells.GetShape(uid).MakeEditable().SetField("MaxWSE", wse += 0.2);
            main.RunTool(TToolsType.Contour);
            var layer = (TGIS_LayerVector)main.GisViewer.Get("contours");
            contours.AddRange(AppHelpers.GetAllShapeIds(layer).Select(uid => layer.GetShape(uid).ShapeType + " " + layer.GetShape(uid).GetField("MaxWSE")));
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            // Searches the form's controls and their direct children for a visible button whose
            // Tag is "Yes".
            Button yes = form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Prepend(c)).OfType<Button>().FirstOrDefault(b => b.Visible && b.Tag?.ToString() == "Yes");
            if (form is FormMessage && yes != null)
                yes.PerformClick(); // the setup's questions (fields to add)
            // Forms other than the four tool dialogs, and dialogs already filled (their Tag is
            // set), are not filled again. The return value reports whether the form was one of
            // those already handled or answered with Yes.
            if (!(form is Form2DSetup || form is Form2DPoints || form is Form2DMesh || form is FormContours) || form.Tag != null)
                return form.Tag != null || yes != null;
            form.Tag = "ok";
            if (form is Form2DSetup)
                foreach (var (combo, value) in new[] { ("chk2D", (object)true), ("cmbBoundary", "boundary"), ("cmbPoints", "nodes2d"), ("cmbDEM", "dem") })
                    MainWindow.Call(MainWindow.Field(form, combo), combo == "chk2D" ? "set_Checked" : "DisplayText", value);
            if (form is Form2DPoints)
                ((TGIS_LayerVector)AppContext.MainForm.GisViewer.Get("boundary")).GetShape(1).MakeEditable().SetField("Resolution", 40.0);
            if (form is FormContours)
            {
                MainWindow.Call(MainWindow.Field(form, "cmbContour"), "DisplayText", "contours");
                // Index 4 is MaxWSE, the dialog's fifth field. Explicit values are chosen instead
                // of an interval.
                MainWindow.Call(MainWindow.Field(form, "cmbField"), "SelectedIndex", 4);
                ((RadioButton)MainWindow.Field(MainWindow.Field(form, "intervalControl"), "optValues")).Checked = true;
                ((Control)MainWindow.Field(MainWindow.Field(form, "intervalControl"), "txtValues")).Text = "100.6 101 101.4";
            }
            form.BeginInvoke((Action)(() =>
            {
                MainWindow.Call(form, form is FormContours ? "btnCreate_Click" : "btnOK_Click", form, EventArgs.Empty);
                form.Close();
            }));
            return true;
        });
        Directory.Delete(folder, true);
        // One polygon per level, in the order of the values typed, each carrying its level in
        // MaxWSE.
        Assert.Equal(new[] { "Polygon 100.6", "Polygon 101", "Polygon 101.4" }, contours);
    }
}
