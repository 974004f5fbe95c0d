using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using TatukGIS.NDK;
using Xunit;

/// <summary>Commands of the main window and the map, clicked as their buttons and menu items are.</summary>
public class CommandTests
{
    [Fact]
    public void MapMenuExportsTheImageAndShowsTheLegend()
    {
        string inp = MainWindow.WriteInput("commands-map");
        string image = Path.Combine(Path.GetDirectoryName(inp), "map.png");
        bool legendShown = false;
        int legendItems = 0, refilled = 0;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp); // no .ini beside it: a new project, with its layers
            MainWindow.Pump(500);
            MapControl map = main.MapPanel;
            var legend = (NCommand)MainWindow.Field(map, "legendCommand");
            legend.PerformClick();
            MainWindow.Pump(500); // the legend paints its layers' symbols and the loop goes on
            var shown = (PCSWMM.Animate.MapLegend)MainWindow.Field(map, "legend");
            legendShown = legend.Checked && shown.Visible;
            legendItems = shown.legendItems.Count;
            map.exportImageCommand.PerformClick();
            // A legend emptied (as a favorite's selection leaves it) takes a first item again.
            shown.legendItems.Clear();
            map.AddLegendItem(new LayerLegendItem((TGIS_LayerVector)main.GisViewer.Get("Junctions"), StageKind.Option0));
            refilled = shown.legendItems.Count;
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form => MainWindow.ChooseFile(form, image) || Accept(form, "FormExportImage"));
        Assert.True(legendShown && legendItems > 0, $"shown={legendShown} items={legendItems}");
        Assert.Equal(1, refilled);
        Assert.True(File.Exists(image) && new FileInfo(image).Length > 0, "no image written");
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    [Fact]
    public void MapCommandsAreOnTheBarAndTheLayerMenuCreatesAPointLayerAndDeletesIt()
    {
        string inp = MainWindow.WriteInput("commands-layer");
        File.AppendAllText(inp, "\r\n[VERTICES]\r\nC1 120 200\r\n\r\n[RAINGAGES]\r\nRG1 INTENSITY 1:00 1.0 TIMESERIES TS1\r\n\r\n[TIMESERIES]\r\nTS1 0:00 1.0\r\n\r\n" +
            "[SUBCATCHMENTS]\r\nS1 RG1 J1 4 25 100 0.5 0\r\nS2 RG1 J1 4 25 100 0.5 0\r\n\r\n[POLYGONS]\r\nS1 40 20\r\nS1 60 20\r\nS1 60 40\r\nS1 40 40\r\nS2 60 40\r\nS2 80 40\r\nS2 80 60\r\nS2 60 60\r\n");
        string shp = Path.Combine(Path.GetDirectoryName(inp), "drawn.shp");
        var onBar = new List<bool>();
        var menu = new List<string>();
        TGIS_ShapeType? created = null, line = null;
        bool deleted = false, asked = false;
        TGIS_Point? bend = null;
        string corners = null, moved = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            MapControl map = main.MapPanel;
            // Straighten: C1 selected, the slider at one pass, applied: its bend is the mean of its segments' midpoints.
            TGIS_Shape conduit = main.LayerSync.FindShapeInLayer(5, "C1");
            main.SetCurrentLayer(conduit.Layer);
            conduit.MakeEditable().IsSelected = true;
            // The map's edit menu, filled as its opening does: Straighten (not Adjust) on the conduits, Adjust on the subcatchments.
            MainWindow.Call(map, "editCommand_Popup", map.EditCommand, null);
            menu.Add(map.straightenCommand.Enabled + "/" + map.ncommand_96.Enabled);
            map.ncommand_100.PerformClick();
            ((Nevron.UI.NRangeElement)((NTrackBar)MainWindow.Field(map, "barStraighten")).TrackBarElement).Value = 1;
            MainWindow.Pump(400);
            MainWindow.Call(map, "btnStraighten_Click", null, EventArgs.Empty);
            bend = main.LayerSync.FindShapeInLayer(5, "C1").GetPoint(0, 1);
            main.SetCurrentLayer(main.GisViewer.Get(AppConstants.ObjectTypeNames[0]));
            MainWindow.Call(map, "editCommand_Popup", map.EditCommand, null);
            menu.Add(map.straightenCommand.Enabled + "/" + map.ncommand_96.Enabled);
            // Adjust there: S1's and S2's shared corner (60,40), pointed at, pressed and dragged to (66,46) on the map, moves in both.
            map.ncommand_96.PerformClick();
            main.GisViewer.VisibleExtent = new TGIS_Extent(13, -7, 113, 93);
            System.Drawing.Point from = main.GisViewer.MapToScreen(new TGIS_Point(60, 40)), by = main.GisViewer.MapToScreen(new TGIS_Point(63, 43)), to = main.GisViewer.MapToScreen(new TGIS_Point(66, 46));
            foreach (var (handler, button, at) in new[] { ("OnMouseMove", MouseButtons.None, from), ("OnMouseDown", MouseButtons.Left, from), ("OnMouseMove", MouseButtons.Left, by), ("OnMouseMove", MouseButtons.Left, to), ("OnMouseUp", MouseButtons.Left, to) })
                MainWindow.Call(main.GisViewer, handler, new MouseEventArgs(button, 1, at.X, at.Y, 0));
            corners = string.Join(" ", new[] { ("S1", 2), ("S2", 0) }.Select(c => main.LayerSync.FindShapeInLayer(0, c.Item1).GetPoint(0, c.Item2)).Select(p => Math.Round(p.X) + "," + Math.Round(p.Y)));
            // Translate on S1 and S2: base 20,0 and target 30,10 clicked, the target dragged to 40,10 (20/10), applied, saved.
            foreach (string name in new[] { "S1", "S2" })
                main.LayerSync.FindShapeInLayer(0, name).MakeEditable().IsSelected = true;
            map.ncommand_94.PerformClick();
            System.Drawing.Point from2 = main.GisViewer.MapToScreen(new TGIS_Point(20, 0)), at2 = main.GisViewer.MapToScreen(new TGIS_Point(30, 10)), to2 = main.GisViewer.MapToScreen(new TGIS_Point(40, 10));
            foreach (var (handler, at) in new[] { ("OnMouseDown", from2), ("OnMouseUp", from2), ("OnMouseDown", at2), ("OnMouseUp", at2), ("OnMouseDown", at2), ("OnMouseMove", to2), ("OnMouseUp", to2) })
                MainWindow.Call(main.GisViewer, handler, new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
            MainWindow.Call(map, "btnTranslate_Click", null, EventArgs.Empty);
            main.SaveProject();
            moved = string.Join(" ", File.ReadAllText(inp).Split(new[] { "[POLYGONS]" }, StringSplitOptions.None)[1].Split('\n').First(l => l.StartsWith("S1")).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(v => Math.Round(double.Parse(v, System.Globalization.CultureInfo.InvariantCulture))));
            foreach (NCommand command in new[] { map.pageCommandTwo, map.pageCommandThree, map.editShapeCommand, map.extraCommandTwo })
                onBar.Add(map.Commands.Commands.Contains(command));
            map.panLeftCommand.PerformClick(); // the new-layer menu's first item, captioned as the point-layer labels
            created = (main.GisViewer.Get("drawn") as TGIS_LayerVector)?.DefaultShapeType;
            map.zoomInCommand.PerformClick(); // the map menu's delete-layer item, on the new current layer
            MainWindow.Pump(300);
            deleted = main.GisViewer.Get("drawn") == null;
            shp = Path.Combine(Path.GetDirectoryName(inp), "lines.shp");
            map.panRightCommand.PerformClick(); // the new-layer menu's second item, captioned as the line-layer labels
            line = (main.GisViewer.Get("lines") as TGIS_LayerVector)?.DefaultShapeType;
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form => MainWindow.ChooseFile(form, shp)
            || (form.GetType().Name == "FormDeleteLayer" && (asked = AcceptLater(form)))
            || (asked && form is FormMessage && AcceptLater(form))); // its question: Yes
        Assert.Equal(new[] { true, true, true, true }, onBar);
        Assert.Equal(new[] { "True/False", "False/True" }, menu);
        Assert.Equal("117.5 210", bend?.X + " " + bend?.Y);
        Assert.Equal("66,46 66,46", corners);
        Assert.Equal("60 30", moved);
        Assert.Equal(TGIS_ShapeType.Point, created);
        Assert.True(asked && deleted, $"asked={asked} deleted={deleted}");
        Assert.Equal(TGIS_ShapeType.Arc, line);
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    [Fact]
    public void NewPolygonLayerIsClosedByTheMapsCloseCommand()
    {
        string inp = MainWindow.WriteInput("commands-close");
        string shp = Path.Combine(Path.GetDirectoryName(inp), "drawn.shp");
        TGIS_ShapeType? created = null;
        bool removed = false;
        string cells = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.MapPanel.panUpCommand.PerformClick(); // the new-layer menu's third item, captioned as the polygon-layer labels
            created = (main.GisViewer.Get("drawn") as TGIS_LayerVector)?.DefaultShapeType;
            main.MapPanel.pageCommandOne.PerformClick(); // captioned as the layer panel's remove command
            MainWindow.Pump(300);
            removed = main.GisViewer.Get("drawn") == null;
            // The menu's Create grid item: 3 x 2 polygon cells over 0..30 x 0..20, saved as grid.shp; there after reopening.
            main.MapPanel.panDownCommand.PerformClick();
            var form = Application.OpenForms.OfType<PCSWMM.FormCreateGrid>().First();
            ((ComboBox)MainWindow.Field(form, "cmbLayerType")).SelectedIndex = 2;
            foreach (var (box, text) in new[] { ("txtMinX", "0"), ("txtMaxX", "30"), ("txtMinY", "0"), ("txtMaxY", "20"), ("txtCols", "3"), ("txtRows", "2") })
                ((Control)MainWindow.Field(form, box)).Text = text;
            MainWindow.Call(form, "btnCreate_Click", null, EventArgs.Empty);
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            cells = string.Join(" ", ((TGIS_LayerVector)main.GisViewer.Get("grid")).Items.Select(c => c.ShapeType + "/" + c.GetNumPoints()));
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form => MainWindow.ChooseFile(form, File.Exists(shp) ? Path.Combine(Path.GetDirectoryName(inp), "grid.shp") : shp));
        Assert.Equal(TGIS_ShapeType.Polygon, created);
        Assert.True(removed && File.Exists(shp), $"removed={removed}, file kept={File.Exists(shp)}");
        Assert.Equal(string.Join(" ", Enumerable.Repeat("Polygon/5", 6)), cells);
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    [Fact]
    public void LayerToolsMenuOpensRestructureAndReproject()
    {
        string inp = MainWindow.WriteInput("commands-tools-menu");
        var opened = new List<string>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.SetCurrentLayer(main.LayerSync.FindShapeInLayer(1, "J1").Layer);
            main.MapPanel.zoomOutCommand.PerformClick(); // the menu's items captioned as the layer panel's
            main.MapPanel.fitCommand.PerformClick();     // restructure and reproject commands
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            if (!(form is FormRestructure || form is FormReproject)) return false;
            opened.Add(form.GetType().Name);
            form.Close();
            return true;
        });
        Assert.Equal(new[] { "FormRestructure", "FormReproject" }, opened);
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    [Fact]
    public void ToolsButtonStartsAToolFromTheToolsBrowser()
    {
        string inp = MainWindow.WriteInput("commands-tools");
        bool browserShown = false, validationOpen = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.MapPanel.exportCommand.PerformClick(); // the map's Tools button, with the tools browser on
            MainWindow.Pump(300);
            Form validation = Application.OpenForms.OfType<FormValidation>().FirstOrDefault();
            validationOpen = validation != null;
            validation?.Close();
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            var browser = form.Controls.OfType<toolsBrowser>().FirstOrDefault();
            if (browser == null || browserShown) return false;
            browserShown = true;
            form.BeginInvoke((Action)(() => ClickTool(browser, TToolsType.Validation)));
            return true;
        });
        Assert.True(browserShown && validationOpen, $"browser={browserShown} validation={validationOpen}");
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    [Fact]
    public void RecentProjectOpensFromTheFileMenu()
    {
        string first = MainWindow.WriteInput("commands-recent");
        string second = MainWindow.WriteInput("commands-other");
        string title = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(first);
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, second));
            main.OpenProject(second);
            MainWindow.Pump(300);
            main.OpenBackstage();
            var tabs = (NGalleryPanel)MainWindow.Field(main.BackstageView, "galRecent");
            MainWindow.Call(main.BackstageView, "galExit_ItemClick", tabs, new NGalleryItemEventArgs(tabs.Items[0])); // the Projects tab
            MainWindow.Pump(300);
            var host = (GalleryGroupHost)MainWindow.Field(MainWindow.Field(main.BackstageView, "projectsPage"), "galleryPanel");
            DraggableGalleryPanel panel = host.Panels.First(p => p.Items.Cast<NGalleryItem>().Any(i => Path.GetFileName((i as PackageGalleryItem)?.GetEntry()?.FilePath ?? "") == "commands-recent.inp"));
            panel.Items.Cast<NGalleryItem>().First().Selected = true;
            MainWindow.Call(panel, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            MainWindow.Pump(300);
            title = main.Text;
            main.CloseProjectInternal(false, false, false, false, true, null);
        });
        Assert.EndsWith("commands-recent", title);
        Directory.Delete(Path.GetDirectoryName(first), true);
        Directory.Delete(Path.GetDirectoryName(second), true);
    }

    [Fact]
    public void RadarPanelActsAfterAProjectWasClosedAndAnotherOpened()
    {
        string inp = MainWindow.WriteInput("commands-radar");
        var messages = new List<string>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            MainWindow.Call(main.ProjectCtrl, "btnProperty_Click", main.ProjectCtrl, EventArgs.Empty);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            if (!(form is FormMessage)) return false;
            messages.Add(MainWindow.Texts(form));
            form.Close();
            return true;
        });
        // With no radar data folder the panel's properties say so: the handler acted.
        Assert.Single(messages);
        Assert.DoesNotContain("Error occurred", messages[0]);
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    [Fact]
    public void CopiedJunctionsPasteIntoStoragesAndANewLayer()
    {
        string inp = MainWindow.WriteInput("commands-paste");
        File.WriteAllText(inp, File.ReadAllText(inp).Replace("J1 10 2 0 0 0", "J1 10 2 0 0 0\r\nJ2 9.5 2.5 0 0 0").Replace("J1 100 200", "J1 100 200\r\nJ2 110 210"));
        string shp = Path.Combine(Path.GetDirectoryName(inp), "drawn.shp");
        int emptyPaste = -1;
        string saved = null, drawn = null;
        int lineFields = -1, conduitFields = 0;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            var storages = (TGIS_LayerVector)main.GetLayerByIndex(4);
            main.SetCurrentLayer(storages);
            Ctrl(main, Keys.V); // nothing on the clipboard yet
            emptyPaste = AppHelpers.GetAllShapeIds(storages).Count;
            main.SetCurrentLayer(main.GetLayerByIndex(1));
            Ctrl(main, Keys.A);
            Ctrl(main, Keys.C);
            main.SetCurrentLayer(storages);
            Ctrl(main, Keys.V); // the names are taken: asked, No to all renames them
            Assert.True(main.SaveProject());
            saved = File.ReadAllText(inp).Replace("\r", "");
            main.MapPanel.panLeftCommand.PerformClick(); // a new point layer, empty and current
            Ctrl(main, Keys.V); // the layer takes the junctions' fields
            Assert.True(main.SaveProject());
            var conduits = main.LayerSync.FindShapeInLayer(5, "C1").Layer;
            conduitFields = conduits.Fields.Count(f => !f.Deleted);
            main.SetCurrentLayer(conduits);
            Ctrl(main, Keys.A);
            Ctrl(main, Keys.C); // the clipboard now holds the conduits' fields only
            main.MapPanel.snapLayerCommand.PerformClick(); // a new line layer, empty and current
            Ctrl(main, Keys.V);
            lineFields = ((TGIS_LayerVector)main.GisViewer.Get("lines")).Fields.Count(f => !f.Deleted);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form => MainWindow.ChooseFile(form, File.Exists(shp) ? Path.Combine(Path.GetDirectoryName(inp), "lines.shp") : shp)
            || (form is FormPasteSWMMShape && AcceptLater(form, form.Controls.OfType<Button>().Last()))); // No to all
        drawn = string.Join(" ", NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(shp).Select(f => f.Attributes.GetOptionalValue("Name") + ":" + f.Attributes.GetOptionalValue("InvertElev")));
        Assert.Equal(0, emptyPaste);
        Assert.Matches(@"\nSU1\s+10\s+2\s+0\s+TABULAR\s", saved); // the storage default where a junction has no value
        Assert.Matches(@"\nSU2\s+9\.5\s+2\.5\s+0\s+TABULAR\s", saved);
        Assert.Equal("J1:10 J2:9.5", drawn);
        Assert.Equal(conduitFields, lineFields);
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    /// <summary>Presses Ctrl and the key in the main window.</summary>
    private static void Ctrl(FormMain main, Keys key)
    {
        main.ProcessShortcutKey(new KeyEventArgs(Keys.Control | key));
        MainWindow.Pump(300);
    }

    /// <summary>Picks the tool in the tools browser as a click on its tile does.</summary>
    private static void ClickTool(toolsBrowser browser, TToolsType tool)
    {
        var sections = (NListBox)MainWindow.Field(browser, "lstSection");
        var tools = (NGalleryPanel)MainWindow.Field(browser, "lstTools");
        for (int i = 0; i < sections.Items.Count; i++)
        {
            sections.SelectedIndex = i;
            NGalleryItem item = tools.Items.Cast<NGalleryItem>().FirstOrDefault(x => Equals(x.Label.Tag, tool));
            if (item != null)
            {
                MainWindow.Call(browser, "lstTools_ItemClick", tools, new NGalleryItemEventArgs(item));
                return;
            }
        }
        throw new InvalidOperationException(tool + " is not in the tools browser");
    }

    /// <summary>Types the file name into the file dialog and confirms it.</summary>
    private static bool Accept(Form form, string typeName)
    {
        if (form.GetType().Name != typeName) return false;
        form.AcceptButton.PerformClick();
        return true;
    }

    /// <summary>Accepts the dialog once (or clicks the button), after the watchdog's tick (the dialog may open another).</summary>
    internal static bool AcceptLater(Form form, IButtonControl button = null)
    {
        if (form.Tag == null)
        {
            form.Tag = form;
            form.BeginInvoke((Action)(() => (button ?? form.AcceptButton).PerformClick()));
        }
        return true;
    }
}
