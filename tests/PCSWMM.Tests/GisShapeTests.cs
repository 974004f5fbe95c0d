using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using TatukGIS.NDK;
using Xunit;

/// <summary>The map's shapes, layers, shapefiles and overlays as the program uses them.</summary>
public class GisShapeTests
{
    private const string Model = "[TITLE]\r\nShapes\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[RAINGAGES]\r\nRG1 INTENSITY 1:00 1.0 TIMESERIES TS1\r\n\r\n" +
        "[SUBCATCHMENTS]\r\nS1 RG1 J1 4 25 100 0.5 0\r\nS2 RG1 J1 4 25 100 0.5 0\r\n\r\n[SUBAREAS]\r\nS1 0.01 0.1 0.05 0.05 25 OUTLET\r\nS2 0.01 0.1 0.05 0.05 25 OUTLET\r\n\r\n" +
        "[INFILTRATION]\r\nS1 80 0.5 7\r\nS2 60 0.5 7\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\nJ2 9 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 8 FREE NO\r\nO2 7 TIDAL TC1 NO\r\nO3 6 TIMESERIES TS1 NO\r\n\r\n" +
        "[CONDUITS]\r\nC1 J1 O1 50 0.014 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC1 CIRCULAR 0.5 0 0 0 1\r\n\r\n[TIMESERIES]\r\nTS1 0:00 1.0\r\nTS2 0:00 2.0\r\n\r\n" +
        "[CURVES]\r\nTC1 Tidal 0 1\r\nTC1 12 2\r\nTC2 Tidal 0 2\r\nTC2 12 3\r\n\r\n[INFLOWS]\r\nJ2 FLOW TS1 FLOW 1.0 1.0\r\n\r\n" +
        "[PATTERNS]\r\nMP1 MONTHLY 1 1 1 1 1 1 1 1 1 1 1 1\r\nMP2 MONTHLY 2 2 2 2 2 2 2 2 2 2 2 2\r\n\r\n" +
        "[COORDINATES]\r\nJ1 100 200\r\nJ2 110 210\r\nO1 130 240\r\nO2 140 250\r\nO3 150 260\r\n\r\n" +
        "[POLYGONS]\r\nS1 20 0\r\nS1 30 0\r\nS1 30 10\r\nS1 20 10\r\nS2 0 0\r\nS2 4 0\r\nS2 4 10\r\nS2 0 10\r\n\r\n[SYMBOLS]\r\nRG1 90 210\r\n";

    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    private static string WriteModel(out string folder)
    {
        folder = Path.Combine(Path.GetTempPath(), "shapes-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string inp = Path.Combine(folder, "shapes.inp");
        File.WriteAllText(inp, Model);
        return inp;
    }

    /// <summary>Closes the changed project without the question to save it.</summary>
    private static void CloseUnsaved(FormMain main) => Assert.True(main.CloseProjectInternal(false, false, false, false, true, null));

    private static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, Private).GetValue(target);

    [Fact]
    public void ModelValuesFillTheTableAndAQuerySelectsByThem()
    {
        string inp = WriteModel(out string folder);
        string table = null, slope = null, selected = null, nodeLocked = "", stages = "", picked = "", pick = null, typed = null;
        bool slopeLocked = false, refused = false, kept = false;
        MainWindow.Run(main =>
        {
            GridItem Row(string field)
            {
                GridItem row = main.attrCtrl.propGrid.SelectedGridItem;
                while (row.Parent != null) row = row.Parent;
                return row.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).First(r => r.PropertyDescriptor?.Name == field);
            }
            main.OpenProject(inp);
            MainWindow.Pump(300);
            TGIS_LayerVector junctions = main.LayerSync.FindShapeInLayer(1, "J1").Layer;
            main.GIStable.ShowLayer(junctions);
            table = string.Join(" ", Field<DataTable>(main.GIStable, "dataTable").Rows.Cast<DataRow>().Select(r => r["Name"] + "=" + r["InvertElev"]));
            // C1 falls 10 - 8 over 50: its slope is filled on opening.
            main.GIStable.ShowLayer(main.LayerSync.FindShapeInLayer(5, "C1").Layer);
            slope = string.Join(" ", Field<DataTable>(main.GIStable, "dataTable").Rows.Cast<DataRow>().Select(r => r["Name"] + "=" + r["Slope"]));
            // C1 selected on the map: the attribute panel shows its computed slope locked.
            TGIS_Shape c1 = main.LayerSync.FindShapeInLayer(5, "C1");
            main.SetCurrentLayer(c1.Layer);
            c1.IsSelected = true;
            main.RefreshAttributes(out _, out _);
            object shown = main.attrCtrl.propGrid.SelectedObject;
            slopeLocked = System.ComponentModel.TypeDescriptor.GetProperties(shown).Find("Slope", true).IsReadOnly;
            c1.IsSelected = false;
            // J1 and the outfalls selected: their rows reach the panel with the builder's locks (results
            // read-only), an outfall only its type's stage row (FREE O1 none).
            foreach (TGIS_Shape node in new[] { main.LayerSync.FindShapeInLayer(1, "J1"), main.LayerSync.FindShapeInLayer(2, "O1"), main.LayerSync.FindShapeInLayer(2, "O2"), main.LayerSync.FindShapeInLayer(2, "O3") })
            {
                main.SetCurrentLayer(node.Layer);
                node.IsSelected = true;
                main.RefreshAttributes(out _, out _);
                var rows = System.ComponentModel.TypeDescriptor.GetProperties(main.attrCtrl.propGrid.SelectedObject);
                nodeLocked += rows.Find("MaxHGL", true).IsReadOnly + " ";
                stages += node.GetField("Name") + ":" + string.Join(",", new[] { "FixedStage", "TidalCurve", "StageTS" }.Where(f => rows.Find(f, true) != null)) + " ";
                node.IsSelected = false;
            }
            // O2's tidal curve row, J2's inflow time series row, O3's stage series row and S1's
            // infiltration pattern row: their "..." editor, opened as the grid does, shows the curve,
            // series or pattern editor on the current one; the one picked is the value, and saved.
            foreach (var (layer, name, field, choice) in new[] { (2, "O2", "TidalCurve", "TC2"), (1, "J2", "TimeSeries", "TS2"), (2, "O3", FieldCatalog.OutfallFields()[13].Key, "TS2"), (0, "S1", "InfilPat", "MP2") })
            {
                TGIS_Shape node = main.LayerSync.FindShapeInLayer(layer, name);
                main.SetCurrentLayer(node.Layer);
                node.IsSelected = true;
                main.RefreshAttributes(out _, out _);
                node.IsSelected = false;
                GridItem row = Row(field);
                var editor = (System.Drawing.Design.UITypeEditor)row.PropertyDescriptor.GetEditor(typeof(System.Drawing.Design.UITypeEditor));
                Assert.True(editor != null, field + " has no \"...\"");
                pick = choice;
                row.PropertyDescriptor.SetValue(main.attrCtrl.propGrid.SelectedObject, editor.EditValue((System.ComponentModel.ITypeDescriptorContext)row, (IServiceProvider)row, row.Value));
                picked += node.GetField(field) + " ";
            }
            Assert.True(main.SaveProject());
            main.SetCurrentLayer(junctions);
            main.ShowSelectDialog();
            MainWindow.Pump(300);
            FormSelect form = Application.OpenForms.OfType<FormSelect>().First();
            Field<Control>(form, "txtQuery").Text = "InvertElev < 9.5";
            MainWindow.Call(form, "btnSelect_Click", null, EventArgs.Empty);
            selected = string.Join(" ", junctions.SelectedList.Select(uid => junctions.GetShape(uid).GetField("Name")));
            form.Close();
            // J1 selected with J2 (the query's): their differing inverts show blank; typed as the grid takes it, "abc" is refused, 8.75 written to both.
            main.LayerSync.FindShapeInLayer(1, "J1").IsSelected = true;
            main.RefreshAttributes(out _, out _);
            GridItem invert = Row("InvertElev");
            MethodInfo set = invert.GetType().GetMethod("SetValue", new[] { typeof(object), typeof(string).MakeByRefType() });
            typed = "[" + invert.Value + "] abc:" + set.Invoke(invert, new object[] { "abc", null });
            set.Invoke(invert, new object[] { "8.75", null });
            typed += " " + main.LayerSync.FindShapeInLayer(1, "J1").GetField("InvertElev") + " " + main.LayerSync.FindShapeInLayer(1, "J2").GetField("InvertElev");
            // The map's union with only S1 selected: refused with a message, S1 stays (Apply deleted it).
            TGIS_Shape s1 = main.LayerSync.FindShapeInLayer(0, "S1");
            main.SetCurrentLayer(s1.Layer);
            ShapeExtensions.Select(s1);
            main.ShowShapeUnionDialog();
            FormShapeUnion union = Application.OpenForms.OfType<FormShapeUnion>().First();
            MainWindow.Call(union, "btnAnalyse_Click", null, EventArgs.Empty);
            if (Field<Control>(union, "pnlResults").Visible)
                MainWindow.Call(union, "btnApply_Click", null, EventArgs.Empty);
            union.Close();
            kept = main.LayerSync.FindShapeInLayer(0, "S1") != null;
            CloseUnsaved(main);
        }, null, dialog =>
        {
            if (dialog is FormMessage && Environment.StackTrace.Contains("ValidateShapeUnionLayer"))
            {
                refused = true;
                dialog.Close();
                return true;
            }
            // The picker: what it opened on, then the other item picked and OK.
            if (!(dialog is FormCurve || dialog is FormTSEditor || dialog is FormPattern) || dialog.Tag != null) return false;
            dialog.Tag = dialog;
            dialog.BeginInvoke(new Action(() =>
            {
                if (dialog is FormCurve)
                {
                    ItemGrid list = Field<ItemGrid[]>(dialog, "curveLists")[Field<int>(dialog, "currentKindIndex")];
                    picked += list.GetSelectedText() + ">";
                    list.SelectByName(pick, -1);
                }
                else
                {
                    ListBox list = dialog is FormPattern ? Field<ListBox>(dialog, "lstPatterns") : (ListBox)typeof(ProjectObjectEditorForm).GetField("lstItems", Private).GetValue(dialog);
                    picked += list.SelectedItem + ">";
                    list.SelectedItem = pick;
                }
                MainWindow.Call(dialog, "btnOK_Click", null, EventArgs.Empty);
            }));
            return true;
        });
        string saved = File.ReadAllText(inp).Replace("\r", "");
        Directory.Delete(folder, true);
        Assert.Equal("J1=10 J2=9", table);
        Assert.Equal("C1=0.04003", slope);
        Assert.True(slopeLocked);
        Assert.Equal("True True True True ", nodeLocked);
        Assert.Equal("J1: O1: O2:TidalCurve O3:StageTS ", stages);
        Assert.Equal("TC1>TC2 TS1>TS2 TS1>TS2 MP1>MP2 ", picked);
        Assert.Matches(@"\nO3\s+6\s+TIMESERIES\s+TS2\s", saved);
        Assert.DoesNotMatch(@"\nO3\s+FLOW", saved);
        Assert.Matches(@"\nINFIL\s+S1\s+MP2\s", saved);
        Assert.Equal("J2", selected);
        Assert.Equal("[] abc:False 8.75 8.75", typed);
        Assert.True(refused && kept, $"refused={refused} kept={kept}");
    }

    [Fact]
    public void FieldTheLayerLacksIsSetWithoutAnError()
    {
        // Control-rule flags and mesh depths are set on layers that may lack the field.
        string inp = WriteModel(out string folder);
        string messages = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            FormMain.ResetMessageBuffer();
            ShapeExtensions.SetFieldValue(main.LayerSync.FindShapeInLayer(1, "J1"), "CtrlRules", "NO", null);
            messages = FormMain.GetPendingMessages();
            CloseUnsaved(main);
        });
        Directory.Delete(folder, true);
        Assert.Equal("", messages);
    }

    [Fact]
    public void NewLayerAndExportedLayerAreShapefilesThatOpenBack()
    {
        string inp = WriteModel(out string folder);
        string created = null, opened = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            // A new layer as the new-layer menu makes it once its dialog has named the file.
            var newLayer = new TGIS_LayerVector { Path = Path.Combine(folder, "points.shp"), Name = "points" };
            Assert.True(main.ImportLayerFile(newLayer, newLayer.Path, TGIS_ShapeType.Point, true, true));
            created = string.Join(" ", new[] { ".shp", ".shx", ".dbf" }.Where(ext => File.Exists(Path.Combine(folder, "points" + ext))));
            // Its table opens (the program's error box fails the test), as it does once the layer is read back.
            main.GIStable.ShowLayer((TGIS_LayerVector)main.GisViewer.Get("points"));
            // "Save layer as" once its dialog has named the file (MapControl.TryExportLayer), then opened.
            TGIS_LayerVector junctions = main.LayerSync.FindShapeInLayer(1, "J1").Layer;
            string shp = Path.Combine(folder, "junctions.shp");
            TGIS_LayerVector target = main.ModelBridge.Exporter.ResolveTargetLayer(junctions, shp, path => true, out TGIS_ShapeType type);
            main.ModelBridge.Exporter.ExportLayer(shp, target, junctions, TGIS_Utils.GisWholeWorld(), type, string.Empty, false, junctions.CS, out string extra);
            var back = (TGIS_LayerVector)main.tgis_ViewerWnd_0.Get(main.OpenLayer(shp, true));
            opened = string.Join(" ", back.Items.Select(s => $"{s.ShapeType} {s.GetPoint(0, 0).X},{s.GetPoint(0, 0).Y} {s.GetField("Name")} {s.GetField("InvertElev")}"));
            CloseUnsaved(main);
        });
        Directory.Delete(folder, true);
        Assert.Equal(".shp .shx .dbf", created);
        Assert.Equal("Point 100,200 J1 10 Point 110,210 J2 9", opened);
    }

    [Fact]
    public void AreaWeightingWeighsTheSourceValuesByTheOverlap()
    {
        // S2 (4 x 10) lies on CN 80 over 10 units and CN 60 over 30 units: (800 + 1800) / 40 = 65.
        string inp = WriteModel(out string folder);
        object s2 = null, s1 = null;
        var soils = new TGIS_LayerVector { Name = "Soils", DefaultShapeType = TGIS_ShapeType.Polygon };
        TGIS_LayerVector subcatchments = null;
        bool started = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            soils.AddField("CurveNum", TGIS_FieldType.Number, 10, 2);
            foreach (var (x0, x1, cn) in new[] { (0.0, 1.0, 80), (1.0, 4.0, 60) })
            {
                TGIS_Shape soil = soils.CreateShape(TGIS_ShapeType.Polygon);
                soil.AddPart();
                foreach (var (x, y) in new[] { (x0, 0.0), (x1, 0.0), (x1, 10.0), (x0, 10.0) })
                    soil.AddPoint(new TGIS_Point(x, y));
                soil.SetField("CurveNum", cn);
            }
            main.tgis_ViewerWnd_0.Add(soils);
            subcatchments = main.LayerSync.FindShapeInLayer(0, "S2").Layer;
            main.RunTool(TToolsType.AreaWeighting);
            s2 = main.LayerSync.FindShapeInLayer(0, "S2").GetField("CurveNum");
            s1 = main.LayerSync.FindShapeInLayer(0, "S1").GetField("CurveNum");
            CloseUnsaved(main);
        }, null, dialog =>
        {
            // The dialog as the user fills it: soils as the source, subcatchments as the target, OK.
            if (!(dialog is FormAreaWeighting form)) return false;
            if (started) return true;
            started = true;
            var layers = Field<List<TGIS_LayerVector>>(form, "layers");
            Field<ComboBox>(form, "cmbSource").SelectedIndex = layers.IndexOf(soils);
            Field<ComboBox>(form, "cmbTarget").SelectedIndex = layers.IndexOf(subcatchments);
            form.BeginInvoke(new Action(() => MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty)));
            return true;
        });
        Directory.Delete(folder, true);
        Assert.Equal(65.0, Convert.ToDouble(s2));
        Assert.Equal(75.0, Convert.ToDouble(s1)); // no soil under S1: left as it was
    }

    [Fact]
    public void FloodAnalysisIsBackWithItsTransectLayerWhenTheProjectIsReopened()
    {
        string inp = WriteModel(out string folder);
        string seen = null, maps = null, other = null, arm = null, createError = "not run";
        bool shown = false;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            // The transect tool's Create with the length box cleared is refused with a message, no error.
            main.RunTool(TToolsType.FloodTransect);
            var transects = new TGIS_LayerVector { Path = Path.Combine(folder, "transects.shp"), Name = "transects" };
            Assert.True(main.ImportLayerFile(transects, transects.Path, TGIS_ShapeType.Arc, true, true));
            // File > Flood analysis: its dialog turns the analysis on with the transect layer.
            main.OpenBackstage();
            var panel = Field<NGalleryPanel>(main.BackstageView, "galProfessional");
            NGalleryItem item = panel.Items.Cast<NGalleryItem>().First(i => Equals(i.Label.Tag, CategoryKind.Option4));
            MainWindow.Call(main.BackstageView, "galExit_ItemClick", panel, new NGalleryItemEventArgs(item));
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            TransectManager2 flood = main.GetTransectManager();
            seen = $"{flood.Enabled} {flood.TransectLayerName} {flood.IsInputLayer(main.tgis_ViewerWnd_0.Get("transects"))}";
            // Saved maps North, South and East, each the map as shown, handed to the map's store as its
            // editor does: saved and reopened they are back, and another project opened then has none.
            foreach (string name in new[] { "North", "South", "East" })
            {
                PCSWMM.BaseFavorite map = main.MapPanel.CreateFavorite();
                map.Name = name;
                Assert.True(((IFavoriteStore)main.MapPanel).TryAdd(map));
            }
            // S1 and S2 converted to ARM subcatchments are back on their layer too.
            main.SetCurrentLayer(main.LayerSync.FindShapeInLayer(0, "S1").Layer);
            foreach (string name in new[] { "S1", "S2" })
                main.LayerSync.FindShapeInLayer(0, name).MakeEditable().Select();
            MainWindow.Call(main, "ProcessSelectedShapes", -1);
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            maps = string.Join(" ", main.GetSavedMaps().Keys);
            arm = string.Join(" ", ((TGIS_LayerVector)main.GisViewer.Get("ARM Subcatchments")).Items.Cast<TGIS_Shape>().Select(s => s.GetName()));
            CloseUnsaved(main);
            main.OpenProject(WriteModel(out other));
            MainWindow.Pump(300);
            maps += "|" + string.Join(" ", main.GetSavedMaps().Keys);
            CloseUnsaved(main);
        }, null, dialog =>
        {
            // The question to add the transect fields to the layer: Yes.
            if (dialog is FormMessage && Environment.StackTrace.Contains("AddMissingFieldsWithPrompt"))
                return AcceptLater(dialog);
            if (dialog is FormMessage && Environment.StackTrace.Contains("ValidateInput"))
                return AcceptLater(dialog);
            if (dialog is FormFloodTransect tool)
            {
                if (tool.Tag != null) return true;
                tool.Tag = tool;
                var length = Field<Control>(tool, "txtMaxTransectLength");
                string kept = length.Text;
                length.Text = "";
                tool.BeginInvoke(new Action(() =>
                {
                    try { MainWindow.Call(tool, "btnCreate_Click", null, EventArgs.Empty); createError = null; }
                    catch (Exception e) { createError = e.Message; }
                    length.Text = kept;
                    tool.Close();
                }));
                return true;
            }
            // The question to turn ARM on for the conversion: its first choice.
            if (dialog.GetType() == typeof(Form))
            {
                ((Button)dialog.Controls.OfType<FlowLayoutPanel>().Single(p => p.FlowDirection == FlowDirection.TopDown).Controls[0]).PerformClick();
                return true;
            }
            if (!(dialog is FormFloodAnalysis form)) return false;
            if (shown) return true;
            shown = true;
            form.BeginInvoke(new Action(() =>
            {
                Field<NCheckBox>(form, "chkFloodAnalysis").Checked = true;
                var combo = Field<ItemGridControl>(form, "cmbTransect");
                combo.SelectedIndex(Enumerable.Range(0, combo.items.GetCount()).First(i => combo.items.GetItem(i).GetText() == "transects"));
                MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
            }));
            return true;
        });
        Directory.Delete(folder, true);
        Directory.Delete(other, true);
        Assert.Null(createError);
        Assert.Equal("True transects True", seen);
        Assert.Equal("North South East|", maps);
        Assert.Equal("S1 S2", arm);
    }

    [Fact]
    public void TypedDepthGivesTheRimAndTheSwitchComputesTheDepth()
    {
        // J1 lies at 10: a depth of 3 gives a rim of 13, there again on reopening. The special button of
        // the expression dialog of the panel's rim row makes Depth the computed one: a rim of 14.5 gives 4.5.
        string inp = WriteModel(out string folder);
        string rims = "";
        object depth = null, rim = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            TypeIntoJ1(main, "Depth", "3");
            rims += main.LayerSync.FindShapeInLayer(1, "J1").GetField("RimElev") + " ";
            Assert.True(main.SaveProject());
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            main.OpenProject(inp);
            MainWindow.Pump(300);
            try
            {
                ExtendedPropertyGrid grid = TypeIntoJ1(main, null, null);
                rims += main.LayerSync.FindShapeInLayer(1, "J1").GetField("RimElev");
                GridItem row = grid.SelectedGridItem;
                while (row.Parent != null) row = row.Parent;
                grid.SelectedGridItem = row.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).First(r => r.PropertyDescriptor?.Name == "RimElev");
                MainWindow.Call(grid, "ReplaceButton_Click", null, EventArgs.Empty);
                TypeIntoJ1(main, "RimElev", "14.5");
                depth = main.LayerSync.FindShapeInLayer(1, "J1").GetField("Depth");
            }
            finally { FormReplace.ApplyRimElevMode(LevelKind.Option2); }
            // The rim computed again: an invert typed below zero gives a rim rounded as one above zero is.
            TypeIntoJ1(main, "InvertElev", "-5.12345");
            rim = main.LayerSync.FindShapeInLayer(1, "J1").GetField("RimElev");
            CloseUnsaved(main);
        }, null, dialog =>
        {
            // Once pressed, a dialog left open is closed by the harness.
            if (!(dialog is FormReplace) || dialog.Tag != null) return false;
            dialog.Tag = dialog;
            dialog.BeginInvoke(new Action(() => MainWindow.Call(dialog, "btnSpecial_Click", null, EventArgs.Empty)));
            return true;
        });
        Directory.Delete(folder, true);
        Assert.Equal("13 13", rims);
        Assert.Equal(4.5, Convert.ToDouble(depth));
        Assert.Equal(-0.62, Convert.ToDouble(rim));
    }

    /// <summary>Shows J1 in the attribute panel, with a value typed in its row when given.</summary>
    private static ExtendedPropertyGrid TypeIntoJ1(FormMain main, string field, string value)
    {
        TGIS_Shape j1 = main.LayerSync.FindShapeInLayer(1, "J1");
        main.SetCurrentLayer(j1.Layer);
        main.attrCtrl.ShowShapeFields(j1);
        ExtendedPropertyGrid grid = main.attrCtrl.propGrid;
        if (field != null)
            System.ComponentModel.TypeDescriptor.GetProperties(grid.SelectedObject).Find(field, true).SetValue(grid.SelectedObject, value);
        return grid;
    }

    /// <summary>Presses the dialog's accept button once, after the harness's tick.</summary>
    private static bool AcceptLater(Form form)
    {
        if (form.Tag == null)
        {
            form.Tag = form;
            form.BeginInvoke(new Action(form.AcceptButton.PerformClick));
        }
        return true;
    }
}
