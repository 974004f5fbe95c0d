using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using TatukGIS.NDK;
using Xunit;

/// <summary>
/// Model editing and import in the main window: the time-series editor, fields added to a model
/// layer by the restructure window, and the LandXML import offered on the import page.
/// </summary>
public class ModelEditTests
{
    private const string Model = "[TITLE]\r\nEdits\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[RAINGAGES]\r\nRG1 INTENSITY 1:00 1.0 TIMESERIES TS1\r\n\r\n" +
        "[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\nJ2 9 2 0 0 0\r\nJ3 8.5 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 8 FREE NO\r\n\r\n" +
        "[CONDUITS]\r\nC1 J1 J2 50 0.013 0 0 0 0\r\nC2 J2 J3 50 0.013 0 0 0 0\r\nC3 J3 O1 50 0.013 0 0 0 0\r\n\r\n" +
        "[XSECTIONS]\r\nC1 CIRCULAR 0.5 0 0 0 1\r\nC2 CIRCULAR 0.5 0 0 0 1\r\nC3 CIRCULAR 0.5 0 0 0 1\r\n\r\n" +
        "[TIMESERIES]\r\nTS1 0:00 1.0\r\nTS1 1:00 2.0\r\nTS2 0:00 5.0\r\nTS2 1:00 6.0\r\nTS2 2:00 7.0\r\n\r\n" +
        "[COORDINATES]\r\nJ1 100 200\r\nJ2 130 240\r\nJ3 160 280\r\nO1 190 320\r\n\r\n[SYMBOLS]\r\nRG1 90 210\r\n";

    private static string WriteModel(string name, string text = Model)
    {
        string folder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string inp = Path.Combine(folder, name + ".inp");
        File.WriteAllText(inp, text);
        return inp;
    }

    [Fact]
    public void TimeSeriesEditorKeepsTheSeriesSwitchedBetween()
    {
        string inp = WriteModel("edits-series");
        var seen = new List<string>();
        var failures = new List<Exception>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.gclass27_0.ShowTimeSeriesForm("TS1");
            seen.Add(Series(main, "TS1") + " " + Series(main, "TS2"));
            Assert.True(main.SaveProject());
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, ModelJobTests.OnForm<FormTSEditor>(form =>
        {
            var list = (ListBox)MainWindow.Field(form, "lstItems");
            var grid = (DataGridView)MainWindow.Field(form, "grid");
            list.SelectedIndex = list.FindStringExact("TS2");
            list.SelectedIndex = list.FindStringExact("TS1");
            seen.Add(string.Join(" ", grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[2].Value)));
            list.SelectedIndex = list.FindStringExact("TS2");
            grid.CurrentCell = grid[2, 1];
            grid.BeginEdit(true);
            grid.EditingControl.Text = "6.5";
            grid.EndEdit();
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
        }, failures));
        string saved = File.ReadAllText(inp).Replace("\r", "");
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Empty(failures);
        Assert.Equal(new[] { "1.0 2.0", "TS1 1.0 2.0 TS2 5.0 6.5 7.0" }, seen);
        Assert.Matches(@"\nTS1\s+1:00\s+2\.0\s", saved);
        Assert.Matches(@"\nTS2\s+1:00\s+6\.5\s", saved);
    }

    [Fact]
    public void FieldsAddedToTheJunctionLayerAreKept()
    {
        string inp = WriteModel("edits-fields");
        var messages = new List<string>();
        var failures = new List<Exception>();
        string fields = null, owner = null, renamed = null;
        Action<FormRestructure> job = null;
        Func<Form, bool> restructure = ModelJobTests.OnForm<FormRestructure>(form => job(form), failures);
        Func<Form, bool> import = ModelJobTests.OnForm<FormImportStructure>(form =>
        {
            var layers = (ComboBox)MainWindow.Field(form, "cmbLayer");
            layers.SelectedIndex = layers.Items.Cast<object>().ToList().FindIndex(item => item.ToString() == "Conduits");
            var list = (CheckedListBox)MainWindow.Field(form, "lstFields");
            list.SetItemChecked(list.Items.IndexOf("Roughness"), true);
            MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
        }, failures);
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            // A new field named Owner; a new field named as a built-in one; the conduits' Roughness
            // through Import structure.
            foreach (Action<FormRestructure> step in new Action<FormRestructure>[]
            {
                form => AddField(form, "Owner"),
                form => AddField(form, "InvertElev"),
                form => MainWindow.Call(form, "btnImport_Click", null, EventArgs.Empty),
            })
            {
                job = form =>
                {
                    step(form);
                    MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
                };
                main.SetCurrentLayer(main.gclass27_0.FindShapeInLayer(1, "J1").Layer);
                main.ShowRestructureDialog(false);
            }
            // J1's Owner set in the property editor, as its grid does.
            main.attrCtrl.ShowShapeFields(main.gclass27_0.FindShapeInLayer(1, "J1"));
            object shown = main.attrCtrl.propGrid.SelectedObject;
            TypeDescriptor.GetProperties(shown).Find("Owner", true).SetValue(shown, "City");
            Assert.True(main.SaveProject());
            main.CloseProjectInternal(false, false, false, false, true, null);
            main.OpenProject(inp);
            MainWindow.Pump(500);
            TGIS_LayerVector layer = main.gclass27_0.FindShapeInLayer(1, "J1").Layer;
            fields = string.Join(" ", new[] { "Owner", "InvertElev", "Roughness" }.Select(name => name + "=" + layer.Fields.Cast<TGIS_FieldInfo>().Count(f => f.Name == name)));
            owner = main.gclass27_0.FindShapeInLayer(1, "J1").GetField("Owner")?.ToString();
            // Owner renamed to Holder and made an integer in one session keeps the new name when saved.
            job = form =>
            {
                var tree = (TreeView)MainWindow.Field(form, "lstFields");
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(c => c.Nodes.Cast<TreeNode>()).First(n => ((PCSWMM.LyrProp.TField)n.Tag).Name == "Owner");
                ((TextBox)MainWindow.Field(form, "txtName")).Text = "Holder";
                ((ItemGridControl)MainWindow.Field(form, "cmbDataType")).SelectedIndex(2);
                MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty);
            };
            main.SetCurrentLayer(layer);
            main.ShowRestructureDialog(false);
            Assert.True(main.SaveProject());
            main.CloseProjectInternal(false, false, false, false, true, null);
            main.OpenProject(inp);
            MainWindow.Pump(500);
            layer = main.gclass27_0.FindShapeInLayer(1, "J1").Layer;
            renamed = string.Join(" ", new[] { "Holder", "Owner" }.Select(name => name + "=" + layer.Fields.Cast<TGIS_FieldInfo>().Count(f => f.Name == name)));
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form =>
        {
            if (restructure(form) || import(form)) return true;
            if (!(form is FormMessage)) return false;
            messages.Add(form.GetType().Name);
            form.Close();
            return true;
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Empty(failures);
        Assert.Equal(new[] { "FormMessage" }, messages);
        Assert.Equal("Owner=1 InvertElev=1 Roughness=1", fields);
        Assert.Equal("City", owner);
        Assert.Equal("Holder=1 Owner=0", renamed);
    }

    [Fact]
    public void LandXmlExportImportsFromTheImportPage()
    {
        string inp = WriteModel("edits-landxml");
        string xml = Path.Combine(Path.GetDirectoryName(inp), "network.xml");
        string other = WriteModel("edits-other", "[TITLE]\r\nOther\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[JUNCTIONS]\r\nA1 10 2 0 0 0\r\n\r\n" +
            "[OUTFALLS]\r\nB1 8 FREE NO\r\n\r\n[CONDUITS]\r\nK1 A1 B1 50 0.013 0 0 0 0\r\n\r\n[XSECTIONS]\r\nK1 CIRCULAR 0.5 0 0 0 1\r\n\r\n[COORDINATES]\r\nA1 0 0\r\nB1 30 40\r\n");
        string offered = null, saved = null, centre = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            new LandXmlExporter().Export(xml);
            // A centre's northing and easting parted by two spaces, as another tool may write them.
            centre = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(xml), "<Center>(\\S+) (\\S+)</Center>", "<Center>$1  $2</Center>");
            File.WriteAllText(xml, centre);
            main.CloseProjectInternal(false, false, false, false, true, null);
            main.OpenProject(other);
            MainWindow.Pump(500);
            // File > Import, then the LandXML item of the import page.
            var steps = (NGalleryPanel)MainWindow.Field(main.BackstageView, "galRecent");
            NGalleryItem step = steps.Items.Cast<NGalleryItem>().First(i => i.Label.Tag.ToString() == "Option2");
            MainWindow.Call(main.BackstageView, "galExit_ItemClick", steps, new NGalleryItemEventArgs(step));
            object page = MainWindow.Field(main.BackstageView, "importPage");
            var kinds = (NGalleryPanel)MainWindow.Field(page, "galleryPanel");
            offered = string.Join(" ", kinds.Items.Cast<NGalleryItem>().Select(i => i.Label.Tag));
            NGalleryItem landXml = kinds.Items.Cast<NGalleryItem>().First(i => Equals(i.Label.Tag, ImportSourceType.LandXML));
            MainWindow.Call(page, "GalleryPanel_ItemClick", kinds, new NGalleryItemEventArgs(landXml));
            Assert.True(main.SaveProject());
            saved = File.ReadAllText(other).Replace("\r", "");
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form => ImportTests.TickAndImport(form, xml, AppConstants.ToolbarLabels()));
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Directory.Delete(Path.GetDirectoryName(other), true);
        Assert.Contains("LandXML", offered);
        Assert.Contains("<Center>280  160</Center>", centre);
        foreach (string line in new[] { @"J2\s+9\s", @"O1\s+8\s", @"C2\s+J2\s+J3\s+50\s", @"C3\s+CIRCULAR\s+0\.5\s", @"J3\s+160\s+280\s", @"K1\s+A1\s+B1\s" })
            Assert.Matches(@"\n" + line, saved);
    }

    private static string Series(FormMain main, string id)
    {
        var series = (TTimeseries)main.GetProject().Lists[22][id];
        return id + " " + string.Join(" ", series.Values);
    }

    /// <summary>Adds a field under the selected category of the restructure window and names it.</summary>
    private static void AddField(FormRestructure form, string name)
    {
        MainWindow.Call(form, "AddNewField");
        ((TextBox)MainWindow.Field(form, "txtName")).Text = name;
    }
}
