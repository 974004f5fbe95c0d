using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Xunit;

/// <summary>The project panel's entries open their editors, and a curves entry's table icon its table.</summary>
public class ProjectPanelTests
{
    [Fact]
    public void PanelEntriesOpenTheOptionsTheCurveEditorAndTheCurvesTable()
    {
        string inp = MainWindow.WriteInput("panel");
        File.AppendAllText(inp, "\r\n[CURVES]\r\nSC1 Storage 0 10\r\nSC1 2 20\r\n\r\n[TIMESERIES]\r\nTS1 0:00 1.0\r\nTS1 1:00 2.0\r\n\r\n[TRANSECTS]\r\nNC 0.015 0.015 0.015\r\nX1 T1 3 0 20 0 0 0 0 0 0\r\nGR 10 0 0 10 10 20\r\n");
        string bare = MainWindow.WriteInput("panel-bare");
        var opened = new List<string>();
        bool tableShown = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            NGalleryPanel gallery = main.ProjectCtrl.GalleryPanel;
            NGalleryItem Entry(string key) => gallery.Items.Cast<NGalleryItem>().First(item => item.Label.Tag as string == key);
            MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(Entry(ProjectControl.KeyNone)));
            // The curves entry under the mouse is hot and paints its table icon; a click on its text
            // opens the curve editor, a click on the icon the curves' table.
            var curves = (TableGalleryItem)Entry(ProjectControl.KeyCalibration);
            void ClickAt(Point point, NGalleryItem entry = null)
            {
                Cursor.Position = gallery.PointToScreen(point);
                MainWindow.Call(gallery, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0));
                MainWindow.Pump(300);
                MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(entry ?? curves));
            }
            ClickAt(new Point(curves.Bounds.X + 30, curves.Bounds.Y + curves.Bounds.Height / 2));
            ClickAt(new Point(curves.IconBounds.X + curves.IconBounds.Width / 2, curves.IconBounds.Y + curves.IconBounds.Height / 2));
            MainWindow.Pump(300);
            tableShown = main.tableTab.strip.SelectedTab == main.tableTab;
            // The transects entry opens the transect editor, where a transect added is given three
            // stations in the grid's new row (station, elevation): saved in [TRANSECTS].
            NGalleryItem transects = Entry(ProjectControl.KeyStorage);
            ClickAt(new Point(transects.Bounds.X + 30, transects.Bounds.Y + transects.Bounds.Height / 2), transects);
            Assert.True(main.SaveProject());
            main.CloseProjectInternal(false, false, false, false, true, null);
            // On a project with no time series the options open with no error box.
            main.OpenProject(bare);
            MainWindow.Pump(500);
            MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(Entry(ProjectControl.KeyNone)));
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (form is FormTransect && !opened.Contains("FormTransect"))
            {
                var grid = (DataGridView)MainWindow.Field(form, "grid");
                MainWindow.Call(form, "btnAdd_Click", null, EventArgs.Empty);
                foreach (string[] point in new[] { new[] { "0", "5" }, new[] { "10", "1" }, new[] { "20", "5" } })
                {
                    int row = grid.NewRowIndex;
                    for (int column = 1; column <= 2; column++)
                    {
                        grid.CurrentCell = grid[column, row];
                        grid.BeginEdit(true);
                        grid.EditingControl.Text = point[column - 1];
                        grid.EndEdit();
                    }
                }
                // Its meander, stations and elevations modifiers typed into the rows so labelled.
                foreach (string[] typed in new[] { new[] { "Meander Modifier", "1.1" }, new[] { "Stations Modifier", "2.2" }, new[] { "Elevations Modifier", "3.3" } })
                {
                    grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells[0].Value as string == typed[0]).Cells[1];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = typed[1];
                    grid.EndEdit();
                }
                MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
                opened.Add("FormTransect");
                return true;
            }
            if (!(form is FormOptionsEditor || form is FormCurve))
                return false;
            if (!opened.Contains(form.GetType().Name))
                opened.Add(form.GetType().Name);
            form.Close();
            return true;
        });
        string saved = File.ReadAllText(inp);
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Directory.Delete(Path.GetDirectoryName(bare), true);
        Assert.Equal(new[] { "FormOptionsEditor", "FormCurve", "FormTransect" }, opened);
        Assert.Matches(@"\nX1 1\s+3\s+0\s+0\s+0\.0\s+0\.0\s+1\.1\s+2\.2\s+3\.3\s*\nGR 5\s+0\s+1\s+10\s+5\s+20\s", saved);
        Assert.True(tableShown);
    }

    [Fact]
    public void PanelTableIconsShowTheirRows()
    {
        string inp = WriteTables("panel-tables");
        var shown = new List<string>();
        var viewed = new List<string>();
        // Replace in the pollutants' table: a column set to a value and 0.25 added to it, another rounded.
        var replaced = new List<string>();
        var replace = new Queue<Tuple<int, int, string>>(new[] { Tuple.Create(2, 0, "3"), Tuple.Create(2, 1, "0.25"), Tuple.Create(3, 0, "1.26"), Tuple.Create(3, 5, "0") });
        var failures = new List<Exception>();
        Func<Form, bool> replaceDialog = ModelJobTests.OnForm<FormReplaceInTable>(form =>
        {
            var step = replace.Dequeue();
            var attribute = (ItemGridControl)MainWindow.Field(form, "cmbAttribute");
            string column = ((DataGridView)MainWindow.Field(form, "grid")).Columns[step.Item1].Name;
            attribute.SelectedIndex(Enumerable.Range(0, attribute.items.method_2()).First(i => attribute.items.method_10(i).GetText() == column));
            ((ItemGridControl)MainWindow.Field(form, "cmbOperator")).SelectedIndex(step.Item2);
            ((Control)MainWindow.Field(form, "txtValue")).Text = step.Item3;
            MainWindow.Call(form, "btnApply_Click", null, EventArgs.Empty);
        }, failures);
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            NGalleryPanel gallery = main.ProjectCtrl.GalleryPanel;
            // Each entry's table icon, clicked as the curves' one in the test above.
            foreach (TableGalleryItem item in gallery.Items.OfType<TableGalleryItem>().Where(i => i.ShowTableIcon).ToList())
            {
                var point = new Point(item.IconBounds.X + item.IconBounds.Width / 2, item.IconBounds.Y + item.IconBounds.Height / 2);
                Cursor.Position = gallery.PointToScreen(point);
                MainWindow.Call(gallery, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0));
                MainWindow.Pump(300);
                MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(item));
                MainWindow.Pump(300);
                shown.Add(Shown(main.GIStable));
                // The LID table's tab of the control's type (bio-retention cell) shows its layers.
                if (main.GIStable.currentTableId == 32)
                {
                    ((Control4)typeof(GISTable).GetField("tabControl", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(main.GIStable)).SelectedIndex = 1;
                    MainWindow.Pump(300);
                    shown.Add(Shown(main.GIStable));
                }
                // The curves' pump tab shows its pump type as a drop-down; the tables after it open.
                if (main.GIStable.currentTableId == 14)
                {
                    ((Control4)typeof(GISTable).GetField("tabControl", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(main.GIStable)).SelectedIndex = 2;
                    MainWindow.Pump(300);
                    shown.Add(Shown(main.GIStable) + ":" + main.GIStable.grid.Columns.Count + ":" + (main.GIStable.grid.Columns[3] is DataGridViewComboBoxColumn));
                }
            }
            // The Subcatchments layer clicked in the table's own layer list shows its attributes,
            // its lookup fields as drop-downs; the tables below open after it.
            object layerList = typeof(GISTable).GetField("layerGallery", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(main.GIStable);
            var layers = (NGalleryPanel)layerList.GetType().GetField("layersPanel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(layerList);
            main.GIStable.galleryPanel_ItemClick(layers, new NGalleryItemEventArgs(layers.Items.Cast<NGalleryItem>().First(i => i.Label.Tag as string == "Subcatchments")));
            MainWindow.Pump(300);
            viewed.Add(main.GIStable.string_29 + ":" + main.GIStable.grid.Rows.Count);
            // The table tab torn off into its own window shows its own category list.
            var floating = new PCSWMM.FormFloating();
            floating.ShowForItem(main.tableTab);
            MainWindow.Pump(800);
            NGalleryPanel categories = main.GIStable.galleryPanel;
            foreach (string key in new[] { ProjectControl.FileNameColumn, ProjectControl.DateColumn, ProjectControl.DurationColumn, ProjectControl.KeyCalibration })
            {
                main.GIStable.galleryPanel_ItemClick(categories, new NGalleryItemEventArgs(categories.Items.Cast<NGalleryItem>().First(i => i.Label.Tag as string == key)));
                MainWindow.Pump(300);
                viewed.Add(Shown(main.GIStable));
            }
            // In the torn-off table, replace in the pollutants' table.
            main.GIStable.galleryPanel_ItemClick(categories, new NGalleryItemEventArgs(categories.Items.Cast<NGalleryItem>().First(i => i.Label.Tag as string == ProjectControl.KeyPatterns)));
            MainWindow.Pump(300);
            for (int i = 0; i < 4; i++)
                MainWindow.Call(main.GIStable, "searchCommand_Click", null, null);
            replaced.Add(string.Join(" ", main.GetProject().Lists[26]["TSS"].Data.Skip(2).Take(2)));
            floating.Close();
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, replaceDialog);
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Empty(failures);
        Assert.Equal(new[] { "3.25 1" }, replaced);
        // One row each, with its second value: rain gages, aquifers (porosity), snow packs (plowable
        // fraction), LIDs (all, then the bio-retention cells' berm height), transects, pollutants,
        // land uses, curves, time series, patterns; in the torn-off table's list aquifers, snow
        // packs, LIDs (on the tab last shown) and curves.
        Assert.Equal(new[] { "2:1:50", "28:1:0.5", "31:1:0.3", "32:1:", "32:1:6", "24:1:", "26:1:MG/L", "27:1:", "14:1:", "16:1::6:True", "22:1:", "23:1:" }, shown);
        Assert.Equal(new[] { "Subcatchments:1", "28:1:0.5", "31:1:0.3", "32:1:6", "14:1:" }, viewed);
    }

    [Fact]
    public void TableEditsReachTheSavedFile()
    {
        string inp = WriteTables("panel-edits");
        string network = Path.Combine(Path.GetDirectoryName(inp), "network.inp");
        File.WriteAllText(network, "[TITLE]\r\nnetwork\r\n\r\n[JUNCTIONS]\r\nJ0 12 0\r\nJ1 10 5\r\n\r\n[DEMANDS]\r\nJ1 5\r\nJ1 2\r\n\r\n[RESERVOIRS]\r\nR1 50\r\n\r\n" +
            "[PIPES]\r\nP1 R1 J0 100 200 100 0 Open\r\nP2 J0 J1 100 150 100 0 Open\r\n\r\n[OPTIONS]\r\nUNITS LPS\r\n\r\n[COORDINATES]\r\nJ0 0 0\r\nJ1 100 0\r\nR1 -100 0\r\n\r\n[END]\r\n");
        // Two more gages for the paste, an inlet on the conduit for the inlet table's usage tab, and two streets
        // (ST2 described, with its backing fields left out).
        File.AppendAllText(inp, "\r\n[RAINGAGES]\r\nRG2 INTENSITY 1:00 1.0 TIMESERIES TS1\r\nRG3 INTENSITY 0:05 1.0 TIMESERIES TS1\r\n\r\n" +
            "[INLETS]\r\nI1 GRATE 2 2 P_BAR-50\r\n\r\n[INLET_USAGE]\r\nC1 I1 O1 1 0 0 0 0\r\n\r\n[STREETS]\r\nST1 20 0.5 4 0.016 0 0 2 0 0 0\r\n;wide avenue\r\nST2 8 0.6 0.03 0.015 0 0 1\r\n");
        var unsaved = new List<bool>();
        var refused = new List<string>();
        string usageRows = null;
        string sources = null;
        MainWindow.Run(main =>
        {
            // A table opened from its icon in the project panel, on one of its tabs; a value typed
            // (or chosen) into a row's cell, as a user does (none with no text).
            void Edit(int tableId, int tab, int column, string text, int row = 0)
            {
                NGalleryPanel gallery = main.ProjectCtrl.GalleryPanel;
                foreach (TableGalleryItem item in gallery.Items.OfType<TableGalleryItem>().Where(i => i.ShowTableIcon).ToList())
                {
                    if (main.GIStable.currentTableId == tableId)
                        break;
                    Cursor.Position = gallery.PointToScreen(new Point(item.IconBounds.X + item.IconBounds.Width / 2, item.IconBounds.Y + item.IconBounds.Height / 2));
                    MainWindow.Call(gallery, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, item.IconBounds.X + 5, item.IconBounds.Y + 5, 0));
                    MainWindow.Pump(200);
                    MainWindow.Call(main.ProjectCtrl, "GalleryPanel_ItemClick", gallery, new NGalleryItemEventArgs(item));
                    MainWindow.Pump(300);
                }
                if (tab > 0)
                    ((Control4)MainWindow.Field(main.GIStable, "tabControl")).SelectedIndex = tab;
                MainWindow.Pump(300);
                if (text == null)
                    return;
                DataGridView grid = main.GIStable.grid;
                grid.CurrentCell = grid[column, row];
                grid.BeginEdit(true);
                if (grid.EditingControl is ComboBox combo)
                    combo.SelectedItem = text;
                else
                    grid.EditingControl.Text = text;
                grid.EndEdit();
                unsaved.Add(main.HasUnsavedChanges());
            }
            main.OpenProject(inp);
            MainWindow.Pump(500);
            Edit(28, 0, 1, "0.45");
            Assert.True(main.SaveProject());
            Edit(32, 1, 1, "7");
            Assert.True(main.SaveProject());
            Edit(27, 0, 2, "7");
            Edit(14, 0, 1, "Gate");
            Edit(14, 2, 3, "TYPE3");
            Edit(31, 0, 1, "0.35");
            Edit(31, 0, 2, "0.0015");
            Assert.True(main.SaveProject());
            // RG3's snow catch factor cleared (its cell left empty, the columns after it in place);
            // the rain gage table (no map layer) and the drop-downs of the gages, the pollutants
            // and a conduit layer.
            main.GetProject().Lists[2]["RG3"].Data[Array.FindIndex(FormRaingage.GetGageFields(), d => d.ShortName == "SCF")] = "";
            Edit(2, 0, 6, "0:15");
            sources = string.Join(",", main.GIStable.grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[8].Value));
            Edit(2, 0, 7, "1.2");
            Edit(2, 0, 5, "VOLUME");
            // Two lines pasted (Ctrl+V) into RG2's and RG3's snow catch; RG1's and RG2's intervals
            // copied (Ctrl+C) and pasted a row down; "soon" typed into RG2's interval, then pasted
            // with 0:20 into RG2 and RG3, is refused each time.
            DataGridView gages = main.GIStable.grid;
            void Press(int column, int first, Keys key)
            {
                gages.ClearSelection();
                gages.CurrentCell = gages[column, first];
                gages[column, first].Selected = gages[column, first + 1].Selected = true;
                gages.Focus();
                main.ProcessShortcutKey(new KeyEventArgs(Keys.Control | key));
                MainWindow.Pump(300);
            }
            Clipboard.SetText("1.4\r\n1.6");
            Press(7, 1, Keys.V);
            Press(6, 0, Keys.C);
            Press(6, 1, Keys.V);
            Edit(2, 0, 6, "soon", 1);
            Clipboard.SetText("soon\r\n0:20");
            Press(6, 1, Keys.V);
            Edit(26, 0, 1, "UG/L");
            // "abc" typed as T1's meander modifier and as ST1's crown width is refused, numbers are kept.
            Edit(24, 0, 9, "abc");
            Edit(24, 0, 8, "2.5");
            Edit(35, 0, 3, "abc");
            Edit(35, 0, 4, "0.7");
            Edit(35, 0, 1, "main street");
            main.GIStable.ShowLayer(main.LayerSync.FindShapeInLayer(5, "C1").Layer);
            Edit(-1, 0, main.GIStable.grid.Columns["FlapGate"].Index, "YES");
            // The inlet table's usage tab lists the conduit with the inlet; its row button opens
            // the usage dialog, where the number of inlets is set.
            Edit(36, 8, 0, null);
            DataGridView usage = main.GIStable.grid;
            usageRows = string.Join(",", usage.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + ":" + r.Cells[1].Value));
            MainWindow.Call(main.GIStable, "grid_CellContentClick", usage, new DataGridViewCellEventArgs(usage.Columns.OfType<DataGridViewButtonColumn>().First().Index, 0));
            Assert.True(main.SaveProject());
            main.CloseProjectInternal(false, false, false, false, true, null);
            // The water-distribution demand table: J1's second demand, saved with no error box.
            main.OpenProject(network);
            MainWindow.Pump(1000);
            Edit(13, 0, 1, "3.5", 2);
            Assert.True(main.SaveProject());
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (form is FormInletUsage)
            {
                object shown = ((PropertyGrid)MainWindow.Field(form, "propGrid")).SelectedObject;
                System.ComponentModel.TypeDescriptor.GetProperties(shown)[2].SetValue(shown, "3");
                MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
            }
            else if (form is FormMessage || form is FormTextEditor)
                form.Close();
            else
                return false;
            refused.Add(form.GetType().Name);
            return true;
        });
        string saved = File.ReadAllText(inp).Replace("\r", "");
        string demands = File.ReadAllText(network).Replace("\r", "");
        Directory.Delete(Path.GetDirectoryName(inp), true);
        // Each edit marks the project unsaved (the aquifer, LID and snow-pack edits each saved on their own).
        Assert.Equal(Enumerable.Repeat(true, 19), unsaved);
        Assert.Matches(@"\nA1\s+0.45\s+0.15\s", saved);
        Assert.Matches(@"\nLID1\s+SURFACE\s+7\s+0.1\s", saved);
        Assert.Matches(@"\nResidential\s+7\s+0\s+0\s", saved);
        Assert.Matches(@"\n;Gate\nCC1\s+Control\s", saved);
        Assert.Matches(@"\nPC1\s+Pump3\s", saved);
        Assert.Matches(@"\nSP1\s+PLOWABLE\s+0.0015\s+0.002\s+32\s+0.10\s+0.00\s+0.00\s+0.35\s", saved);
        Assert.Matches(@"\nRG1\s+VOLUME\s+0:15\s+1.2\s+TIMESERIES\s+TS1\s", saved);
        // The typed "soon" and "abc"s refused with a message, the pasted one listed in the log window.
        Assert.Equal(new[] { "FormMessage", "FormTextEditor", "FormMessage", "FormMessage", "FormInletUsage" }, refused);
        Assert.Matches(@"\nRG2\s+INTENSITY\s+0:15\s+1.4\s", saved);
        Assert.Matches(@"\nRG3\s+INTENSITY\s+0:20\s+1.6\s", saved);
        Assert.Equal("C1:I1", usageRows);
        Assert.Equal("TIMESERIES,TIMESERIES,TIMESERIES", sources);
        Assert.Matches(@"\[INLET_USAGE\][^\[]*\nC1\s+I1\s+O1\s+3\s", saved);
        Assert.Matches(@"\nTSS\s+UG/L\s", saved);
        Assert.Matches(@"\nX1\s+T1\s+3\s+0\s+20\s+0.0\s+0.0\s+0\s+0\s+2.5\s", saved);
        Assert.Matches(@"\n;main street\nST1\s+20\s+0.7\s[^;]*\n;wide avenue\nST2\s+8\s+0.6\s+0.03\s+0.015\s+0\s+0\s+1\s+0\s+0\s+0\s", saved);
        Assert.Matches(@"\[LOSSES\][^\[]*\nC1\s+0\s+0\s+0\s+YES\s", saved);
        Assert.Matches(@"\[DEMANDS\][^\[]*\nJ1\s+5\s+\nJ1\s+3.5\s", demands);
    }

    /// <summary>An input file with one object in each table of the project panel.</summary>
    private static string WriteTables(string name)
    {
        string inp = MainWindow.WriteInput(name);
        File.AppendAllText(inp, "\r\n[RAINGAGES]\r\nRG1 INTENSITY 1:00 1.0 TIMESERIES TS1\r\n\r\n[SUBCATCHMENTS]\r\nS1 RG1 J1 10 25 500 0.5 0\r\n\r\n" +
            "[TRANSECTS]\r\nNC 0.015 0.015 0.015\r\nX1 T1 3 0 20 0 0 0 0 0 0\r\nGR 10 0 0 10 10 20\r\n\r\n[POLLUTANTS]\r\nTSS MG/L 0 0 0 0 NO * 0.0 0 0\r\n\r\n" +
            "[LANDUSES]\r\nResidential 0 0 0\r\n\r\n[CURVES]\r\nCC1 Control 0 0\r\nCC1 1 1\r\nPC1 Pump1 0 0\r\nPC1 1 1\r\n\r\n[TIMESERIES]\r\nTS1 0:00 1.0\r\nTS1 1:00 2.0\r\n\r\n" +
            "[PATTERNS]\r\nP1 MONTHLY 1 1 1 1 1 1 1 1 1 1 1 1\r\n\r\n[AQUIFERS]\r\nA1 0.5 0.15 0.30 0.1 12 15.0 0.35 14.0 0.002 0.0 3.5 0.40\r\n\r\n" +
            "[SNOWPACKS]\r\nSP1 PLOWABLE 0.001 0.002 32 0.10 0.00 0.00 0.3\r\nSP1 IMPERVIOUS 0.001 0.002 32 0.10 0.00 0.00 0.00\r\nSP1 PERVIOUS 0.001 0.002 32 0.10 0.00 0.00 0.00\r\n\r\n" +
            "[LID_CONTROLS]\r\nLID1 BC\r\nLID1 SURFACE 6 0.1 0.1 1 5\r\nLID1 SOIL 12 0.5 0.2 0.1 0.5 10 3.5\r\nLID1 STORAGE 12 0.75 0.5 0\r\nLID1 DRAIN 0 0.5 6 6\r\n\r\n[SYMBOLS]\r\nRG1 50 50\r\n");
        return inp;
    }

    /// <summary>The table's id, its row count and its first row's second value.</summary>
    private static string Shown(GISTable table) =>
        table.currentTableId + ":" + table.grid.Rows.Count + (table.grid.Rows.Count > 0 && table.grid.Columns.Count > 1 ? ":" + table.grid.Rows[0].Cells[1].Value : "");
}
