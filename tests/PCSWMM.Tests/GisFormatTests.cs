using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;
using Xunit;

/// <summary>The GIS stand-in's KML/KMZ and DXF layers, opened, saved and exported through the main window.</summary>
public class GisFormatTests
{
    [Fact]
    public void KmlAndDxfLayersOpenSaveAndTheModelsKmzListsItsLayers()
    {
        string inp = MainWindow.WriteInput("formats");
        string folder = Path.GetDirectoryName(inp);
        string kml = Path.Combine(folder, "places.kml"), dxf = Path.Combine(folder, "roads.dxf");
        File.WriteAllText(kml, "<?xml version=\"1.0\"?><kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><name>Places</name>" +
            "<Placemark><name>Well</name><Point><coordinates>-80.99,45.15,0</coordinates></Point></Placemark>" +
            "<Placemark><name>Pond</name><Polygon><outerBoundaryIs><LinearRing><coordinates>-81,45.1 -80.9,45.1 -80.9,45.2 -81,45.1</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark></Document></kml>");
        File.WriteAllText(dxf, "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\nROADS\n10\n100\n20\n200\n11\n130\n21\n240\n" +
            "0\nLWPOLYLINE\n8\nROADS\n90\n3\n70\n0\n10\n100\n20\n240\n10\n115\n20\n230\n10\n130\n20\n200\n0\nENDSEC\n0\nEOF\n");
        string savePath = null;
        var opened = new Dictionary<string, string>();
        List<string> chooser = null;
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(300);
            main.AddLayers(new List<string> { kml, dxf });
            opened["places"] = Shapes(main, "places");
            opened["roads"] = Shapes(main, "roads");
            // Layer panel > Save layer as, a .kml and a .dxf, each added back to the map.
            foreach (string name in new[] { "Junctions.kml", "Conduits.dxf" })
            {
                savePath = Path.Combine(folder, "saved" + name);
                main.SetCurrentLayer(main.GisViewer.Get(Path.GetFileNameWithoutExtension(name)));
                MainWindow.Call(main.layerCtrl, "ExportLayerCommand_Click", null, null);
                MainWindow.Pump(300);
                opened[name] = Shapes(main, Path.GetFileNameWithoutExtension(savePath));
            }
            // The map's KML export (Junctions and Conduits ticked) writes the model's .kmz, whose
            // layers the chooser lists when it is added; both are opened.
            main.SetCoordinateSystem(TGIS_CSFactory.ByEPSG(32617));
            MainWindow.Call(main.MapPanel, "ShowKmlOptionsPopup");
            MainWindow.Pump(300);
            main.AddLayers(new List<string> { main.gclass1_0.KmzFilePath });
            MainWindow.Pump(300);
            opened["kmz"] = Shapes(main, "formats.Junctions");
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            if (MainWindow.ChooseFile(form, savePath))
                return true;
            if (form.Controls.OfType<KMLOptions>().FirstOrDefault() is KMLOptions options)
            {
                var layers = (CheckedListBox)MainWindow.Field(options, "lstLayers");
                for (int i = 0; i < layers.Items.Count; i++)
                    layers.SetItemChecked(i, (string)layers.Items[i] == "Junctions" || (string)layers.Items[i] == "Conduits");
                return Once(form, () => MainWindow.Call(options, "btnExport_Click", null, EventArgs.Empty));
            }
            if (form is FormOpenFileGDBLayer)
            {
                DataGridView grid = All(form).OfType<DataGridView>().First();
                chooser = grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).ToList();
                foreach (DataGridViewRow row in grid.Rows)
                    row.Cells[0].Value = true;
                return Once(form, () => MainWindow.Call(form, "btnOpen_Click", null, EventArgs.Empty));
            }
            // After the export the program opens the .kmz with the system's viewer, which Mono has
            // none for: its message is closed.
            if (form is FormMessage && Environment.StackTrace.Contains("ExecuteRun"))
            {
                form.Close();
                return true;
            }
            return false;
        });
        // The folder stays, emptied: Mono's file dialogs reopen in the folder the save dialog was
        // shown in, and the next one doesn't open when that folder is gone.
        foreach (string file in Directory.GetFiles(folder))
            File.Delete(file);
        Assert.Equal("Point Well, Polygon Pond", opened["places"]);
        Assert.Equal("Arc 2, Arc 3", opened["roads"]);
        Assert.Equal("Point J1", opened["Junctions.kml"]);
        Assert.Equal("Arc 2", opened["Conduits.dxf"]);
        Assert.Equal(new[] { "Junctions", "Conduits" }, chooser);
        Assert.Equal("Point J1", opened["kmz"]);
    }

    /// <summary>A layer's shapes as "kind name" (or "kind point count" where they have no Name).</summary>
    private static string Shapes(FormMain main, string layer) =>
        !(main.GisViewer.Get(layer) is TGIS_LayerVector vector) ? "no layer " + layer :
        string.Join(", ", vector.Items.Cast<TGIS_Shape>().Select(s => s.ShapeType + " " + (s.GetField("Name") ?? s.GetNumPoints())));

    /// <summary>Acts on the first appearance of a dialog (after the watchdog's tick), and leaves it open.</summary>
    private static bool Once(Form form, Action act)
    {
        if (form.Tag == null)
        {
            form.Tag = form;
            form.BeginInvoke(act);
        }
        return true;
    }

    private static IEnumerable<Control> All(Control control) =>
        control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
}
