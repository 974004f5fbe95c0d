using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using Xunit;

/// <summary>Imports into the open model through FormMain.ImportFrom and the import window it opens.</summary>
public class ImportTests
{
    private const string Merged = "[TITLE]\r\nMerged\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[JUNCTIONS]\r\nJ2 11.25 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO2 7.5 FREE NO\r\n\r\n" +
        "[CONDUITS]\r\nC2 J2 O2 42.125 0.014 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC2 CIRCULAR 0.375 0 0 0 1\r\n\r\n[TIMESERIES]\r\nTS2 0:00 3.5\r\nTS2 2:00 4.25\r\n\r\n[COORDINATES]\r\nJ2 300 200\r\nO2 330 240\r\n";

    private const string Network = "[TITLE]\r\nNetwork\r\n\r\n[JUNCTIONS]\r\nJ1 10 5\r\n\r\n[RESERVOIRS]\r\nR1 50\r\n\r\n[PIPES]\r\nP1 R1 J1 100 200 100 0 Open\r\n\r\n" +
        "[OPTIONS]\r\nUNITS LPS\r\n\r\n[COORDINATES]\r\nJ1 0 0\r\nR1 -100 0\r\n\r\n[END]\r\n";

    private const string MergedNetwork = "[TITLE]\r\nMerged\r\n\r\n[JUNCTIONS]\r\nN10 11 2\r\nN11 10 2\r\nN12 9 1\r\n\r\n[TANKS]\r\nT10 40 3 1 6 10 0\r\n\r\n" +
        "[PIPES]\r\nP10 N10 N11 40 150 100 0 Open\r\nP11 N11 T10 45 150 100 0 Open\r\n\r\n[PUMPS]\r\nPU10 N12 N10 HEAD C10\r\n\r\n[VALVES]\r\nV10 N11 N12 100 PRV 30 0\r\n\r\n" +
        "[CURVES]\r\nC10 10 60\r\n\r\n[OPTIONS]\r\nUNITS LPS\r\n\r\n[COORDINATES]\r\nN10 0 100\r\nN11 50 100\r\nN12 100 100\r\nT10 150 100\r\n\r\n[END]\r\n";

    [Fact]
    public void MergedInputFileBringsTickedObjectsUnrounded()
    {
        string inp = MainWindow.WriteInput("merge");
        string other = Path.Combine(Path.GetDirectoryName(inp), "other.inp");
        File.WriteAllText(other, Merged);
        string network = Path.Combine(Path.GetDirectoryName(inp), "network.inp");
        File.WriteAllText(network, Network);
        string otherNetwork = Path.Combine(Path.GetDirectoryName(inp), "other-network.inp");
        File.WriteAllText(otherNetwork, MergedNetwork);
        string[] seen = null;
        string saved = null;
        string file = other;
        string[] items = { "8323", "8324", "6418", "299" };
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.ImportFrom(ImportSourceType.SWMM5);
            TProject project = main.GetProject();
            TLink conduit = project.FindLink(8, "C2");
            seen = new[] { project.FindNode(4, "J2")?.Data[Index(FieldCatalog.JunctionFields(), "InvertElev")], conduit?.Data[Index(FieldCatalog.ConduitFields(), "Roughness")],
                conduit?.Data[Index(FieldCatalog.ConduitFields(), "Length")], Convert.ToString(main.gclass27_0.FindShapeInLayer(5, "C2")?.GetField("Roughness"), System.Globalization.CultureInfo.InvariantCulture),
                string.Join(" ", project.FindTimeseries("TS2")?.Values ?? new List<string>()), string.Join("|", project.NotesObj.Lines) };
            main.CloseProjectInternal(false, false, false, false, true, null);
            // Into a water-distribution project, with every item of its merge tree ticked.
            main.OpenProject(network);
            MainWindow.Pump(1000);
            file = otherNetwork;
            items = ProjectMerger.GetTreeItems();
            main.ImportFrom(ImportSourceType.SWMM5);
            Assert.True(main.SaveProject());
            saved = File.ReadAllText(network).Replace("\r", "");
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form => TickAndImport(form, file, items));
        Directory.Delete(Path.GetDirectoryName(inp), true);
        // The tree shows the items by their texts' keys: junctions, outfalls, conduits, time series.
        Assert.Equal(new[] { "11.25", "0.014", "42.125", "0.014", "3.5 4.25", "Opened" }, seen);
        foreach (string line in new[] { @"N12\s+9\s+1\s", @"T10\s+40\s+3\s", @"P10\s+N10\s+N11\s+40\s", @"P11\s+N11\s+T10\s+45\s", @"PU10\s+N12\s+N10\s", @"V10\s+N11\s+N12\s+100\s+PRV\s" })
            Assert.Matches(@"\n" + line, saved);
    }

    [Fact]
    public void HecRasGeometryFileBecomesReachesAndTransects()
    {
        string inp = MainWindow.WriteInput("hecras");
        string geometry = Path.Combine(Path.GetDirectoryName(inp), "creek.g01");
        File.WriteAllText(geometry, string.Join("\r\n", "Geom Title=Creek", "River Reach=Creek,Main", "Reach XY= 2",
            Row(16, 100, 200, 300, 200), "Rch Text X Y=200,200", Section(200, 150, 12, 10), Section(100, 250, 11, 9)) + "\r\n");
        string[] seen = null;
        string saved = null, reopened = null, flippedBanks = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.ImportFrom(ImportSourceType.HECRAS);
            TProject project = main.GetProject();
            seen = new[] { string.Join(" ", project.Lists[24].Keys), string.Join(" ", project.Lists[4].Keys), string.Join(" ", project.Lists[5].Keys),
                string.Join(" ", project.Lists[8].Values.Cast<TLink>().Select(l => l.ID + ":" + l.Node1 + ">" + l.Node2 + ":" + l.Data[16] + ":" + l.Data[22])) };
            Assert.True(main.SaveProject());
            saved = File.ReadAllText(inp);
            main.CloseProjectInternal(false, false, false, false, true, null);
            // Reopened (an error box would fail the test), each transect keeps its X1 bank stations.
            main.OpenProject(inp);
            MainWindow.Pump(500);
            reopened = string.Join(" ", main.GetProject().Lists[24].Values.Cast<TTransect>().Select(t => t.ID + ":" + t.Xdata.Count + ":" + t.Data[3] + "," + t.Data[4]));
            // Flipped with its left bank unset, transect 100's right bank at 20 becomes a left bank at 10 and no right bank.
            var flipped = (TTransect)main.GetProject().Lists[24]["100"];
            flipped.Data[3] = "0";
            flipped.FlipOrientation();
            flippedBanks = flipped.Data[3] + "," + flipped.Data[4];
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form => TickAndImport(form, geometry, "8323", "8324", "6418", "287"));
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal(new[] { "100 200", "J1 J100 J200", "O1 OF1", "C1:J1>O1:CIRCULAR: CJ100:J100>OF1:IRREGULAR:100 CJ200:J200>J100:IRREGULAR:200" }, seen);
        // Each transect's roughness: left and right overbank, then channel.
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(saved, @"\nNC\s+0\.06\s+0\.05\s+0\.035\s").Count);
        Assert.Equal("100:4:10,20 200:4:10,20", reopened);
        Assert.Equal("10,0", flippedBanks);
    }

    [Fact]
    public void CsvTableOfJunctionsImportsIntoTheModel()
    {
        string inp = MainWindow.WriteInput("table");
        string csv = Path.Combine(Path.GetDirectoryName(inp), "pts.csv");
        File.WriteAllText(csv, "Name,X,Y,InvertElev,Depth,MaxDepth\r\nJ5,150,260,4.25,1.5,9.5\r\nJ6,170,280,3.75,1.25,9.5\r\n");
        // A user layer with fields of its own, and a table for them.
        string survey = Path.Combine(Path.GetDirectoryName(inp), "survey.csv"), shp = Path.ChangeExtension(survey, ".shp");
        File.WriteAllText(survey, "Name,X,Y,Owner,Depth\r\nS1,150,260,City,1.5\r\nS2,170,280,Town,2.25\r\n");
        NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(new[] { new NetTopologySuite.Features.Feature(new NetTopologySuite.Geometries.Point(100, 200),
            new NetTopologySuite.Features.AttributesTable { { "Name", "S0" }, { "Owner", "Shire" }, { "Depth", 0.5 } }) }, shp);
        string saved = null, target = null;
        string[] offered = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.ImportFrom(ImportSourceType.ExcelAccess);
            Assert.True(main.SaveProject());
            saved = File.ReadAllText(inp).Replace("\r", "");
            main.OpenLayer(shp, true);
            (csv, target) = (survey, "survey");
            main.ImportFrom(ImportSourceType.ExcelAccess);
            Assert.True(main.SaveProject());
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form => ChooseAndImport(form, csv, 1, page =>
        {
            // Choosing the table maps its columns to the junction fields of the same name.
            MainWindow.Call(page, "pageCommandTwo_Click", null, null);
            ((ComboBox)Member(page, "cmbTables")).SelectedIndex = 0;
            offered = offered ?? ((DataGridView)Member(page, "gridAttributesMatching")).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value?.ToString()).ToArray();
        }, target));
        // The junctions' result fields are no targets.
        Assert.DoesNotContain("MaxDepth", offered);
        string surveyed = string.Join(" ", NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(shp).Select(f => f.Attributes["Name"] + ":" + f.Attributes["Owner"] + ":" + f.Attributes["Depth"]));
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal("S0:Shire:0.5 S1:City:1.5 S2:Town:2.25", surveyed);
        Assert.Matches(@"\nJ5\s+4\.25\s+1\.5\s", saved);
        Assert.Matches(@"\nJ6\s+3\.75\s+1\.25\s", saved);
        Assert.Matches(@"\nJ5\s+150(\.0+)?\s+260(\.0+)?\s*\n", saved);
    }

    [Fact]
    public void CsvTablesOfJunctionsAndPipesImportIntoAWaterDistributionModel()
    {
        string inp = MainWindow.WriteInput("table-network");
        File.WriteAllText(inp, Network);
        string nodes = Path.Combine(Path.GetDirectoryName(inp), "nodes.csv");
        File.WriteAllText(nodes, "Name,X,Y,Elevation,BaseDemand\r\nJ5,150,260,4.25,1.5\r\nJ6,170,280,3.75,2.5\r\n");
        string pipes = Path.Combine(Path.GetDirectoryName(inp), "pipes.csv");
        File.WriteAllText(pipes, "Name,InletNode,OutletNode,Length,Diameter\r\nP5,J5,J6,42.5,150\r\nP6,J1,J5,77.25,250\r\n");
        string csv = nodes, saved = null;
        int layer = 0;
        string[] seen = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(1000);
            main.ImportFrom(ImportSourceType.ExcelAccess);
            (csv, layer) = (pipes, 3);
            main.ImportFrom(ImportSourceType.ExcelAccess);
            var lists = main.GetEpanetProject().Lists; // junction elevation and demand, pipe length and diameter
            seen = new[] { "J5", "J6" }.Select(id => lists[0][id].Data[5] + " " + lists[0][id].Data[6]).Concat(new[] { "P5", "P6" }.Select(id => lists[3][id].Data[5] + " " + lists[3][id].Data[6])).ToArray();
            Assert.True(main.SaveProject());
            saved = File.ReadAllText(inp).Replace("\r", "");
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form => ChooseAndImport(form, csv, layer, page =>
        {
            MainWindow.Call(page, "pageCommandTwo_Click", null, null);
            ((ComboBox)Member(page, "cmbTables")).SelectedIndex = 0;
        }));
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal(new[] { "4.25 1.5", "3.75 2.5", "42.5 150", "77.25 250" }, seen);
        Assert.Matches(@"\nJ5\s+4\.25\s+1\.5\s", saved);
        Assert.Matches(@"\nJ6\s+3\.75\s+2\.5\s", saved);
        Assert.Matches(@"\nP5\s+J5\s+J6\s+42\.5\s+150\s", saved);
        Assert.Matches(@"\nP6\s+J1\s+J5\s+77\.25\s+250\s", saved);
    }

    [Fact]
    public void PointShapefileImportsAsJunctions()
    {
        string inp = MainWindow.WriteInput("gis");
        string shp = Path.Combine(Path.GetDirectoryName(inp), "manholes.shp");
        NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(new[] { Manhole("J5", 150, 260, 4.25, 1.5), Manhole("J6", 170, 280, 3.75, 1.25) }, shp);
        string saved = null;
        var shown = new List<string>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.ImportFrom(ImportSourceType.GIS);
            Assert.True(main.SaveProject());
            saved = File.ReadAllText(inp).Replace("\r", "");
            // Imported with "Remember settings" ticked, the page opens again with that source and matches.
            main.ImportFrom(ImportSourceType.GIS);
            Assert.Equal(new[] { "manholes: Name InvertElev Depth" }, shown);
            main.CloseProjectInternal(false, false, false, false, true, null);
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.ImportFrom(ImportSourceType.GIS);
            Assert.Equal(new[] { "manholes: Name InvertElev Depth", "manholes: Name InvertElev Depth" }, shown);
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, null, form => ChooseAndImport(form, shp, 1, page =>
        {
            var remember = (CheckBox)Member(page, "chkRememberSettings");
            if (!remember.Checked)
                MainWindow.Call(page, "pageCommandTwo_Click", null, null);
            else
                shown.Add(((ComboBox)Member(page, "cmbSourceLayer")).Text + ": " + string.Join(" ", ((DataGridView)Member(page, "gridAttributesMatching")).Rows.Cast<DataGridViewRow>().Select(r => (r.Cells[1].Value as string)?.Trim()).Where(v => !string.IsNullOrEmpty(v))));
            remember.Checked = shown.Count < 2;
        }));
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Matches(@"\nJ5\s+4\.25\s+1\.5\s", saved);
        Assert.Matches(@"\nJ6\s+3\.75\s+1\.25\s", saved);
        Assert.Matches(@"\nJ6\s+170(\.0+)?\s+280(\.0+)?\s*\n", saved);
    }

    private static NetTopologySuite.Features.Feature Manhole(string name, double x, double y, double invert, double depth) =>
        new NetTopologySuite.Features.Feature(new NetTopologySuite.Geometries.Point(x, y),
            new NetTopologySuite.Features.AttributesTable { { "Name", name }, { "InvertElev", invert }, { "Depth", depth } });

    /// <summary>
    /// In the layer import page: selects the model layer of the given index (or the layer named
    /// <paramref name="name"/>) as the target, lets <paramref name="source"/> choose its source and
    /// presses OK; in the file dialog, chooses <paramref name="file"/>.
    /// </summary>
    private static bool ChooseAndImport(Form form, string file, int layer, Action<object> source, string name = null)
    {
        if (!(form is FormImport) || form.Tag != null)
            return form is FormImport || TickAndImport(form, file);
        form.Tag = "chosen";
        form.BeginInvoke((Action)(() =>
        {
            object page = Member(form, "importToLayers");
            foreach (NGalleryItem item in ((NGalleryPanel)Member(page, "lstLayers")).Items)
                item.Selected = name != null ? ((LayerImportItem)item.Label.Tag).tgis_LayerVector_0.Name == name
                    : ((LayerImportItem)item.Label.Tag).tgis_LayerVector_0 == AppContext.MainForm.GetLayerByIndex(layer);
            MainWindow.Call(page, "lstLayers_ItemSelectionChanged", null, null);
            source(page);
            MainWindow.Call(form, "btnOK_Click", form, EventArgs.Empty);
        }));
        return true;
    }

    private static object Member(object owner, string name) =>
        owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);

    /// <summary>A cross-section at a river station, cut across the reach at x, with a channel from bed to bank.</summary>
    private static string Section(int station, int x, int bank, int bed) => string.Join("\r\n",
        "Type RM Length L Ch R = 1 ," + station + "     ,100,100,100", "XS GIS Cut Line=2", Row(16, x, 150, x, 250),
        "#Sta/Elev= 4 ", Row(8, 0, bank, 10, bed, 20, bed, 30, bank), "#Mann= 3 , 0 , 0 ", Row(8, 0, .06, 0, 10, .035, 0, 20, .05, 0), "Bank Sta=10,20");

    /// <summary>Numbers in fixed columns of the given width.</summary>
    private static string Row(int width, params double[] values) =>
        string.Concat(values.Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(width)));

    /// <summary>The position of a field in the object's Data.</summary>
    private static int Index(FieldCatalog.FieldDefinition[] fields, string name) => Array.FindIndex(fields, f => f.ShortName == name);

    /// <summary>
    /// In the import window: ticks the named items of the merge tree and presses OK; in the file
    /// dialog that OK opens, chooses <paramref name="file"/>.
    /// </summary>
    internal static bool TickAndImport(Form form, string file, params string[] items)
    {
        if (form is FormImport && form.Visible && form.Tag == null)
        {
            form.Tag = "ticked";
            var tree = (NTreeViewEx)typeof(FormImport).GetField("treeItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            if (tree != null)
                foreach (NTreeNode node in Nodes(tree.Nodes))
                    node.CheckState = items.Contains(node.Text) ? ItemCheckState.Checked : ItemCheckState.Unchecked;
            form.BeginInvoke((Action)(() => MainWindow.Call(form, "btnOK_Click", form, EventArgs.Empty)));
            return true;
        }
        if (form is FormImport)
            return true;
        return MainWindow.ChooseFile(form, file);
    }

    private static IEnumerable<NTreeNode> Nodes(System.Collections.IEnumerable nodes)
    {
        foreach (NTreeNode node in nodes)
        {
            yield return node;
            foreach (NTreeNode child in Nodes(node.Nodes))
                yield return child;
        }
    }
}
