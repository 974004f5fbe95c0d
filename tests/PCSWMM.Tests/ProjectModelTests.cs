/*
 * Reads a small SWMM model through ProjectInputReader and checks the project model it yields:
 * lookups by type code and name, a junction rename that carries into the conduit's end, refused
 * renames that change nothing, and a deleted outfall that leaves the conduit end as "*". The last
 * test builds a new project on the map with OpenNewModel. It then draws nodes and conduits that
 * gclass27_0.ProcessNewShape names, orients and measures, and checks both the map shapes and the
 * project links.
 */
using System;
using System.IO;
using System.Text;
using PCSWMM;
using TatukGIS.NDK;
using Xunit;

public class ProjectModelTests
{
    /// <summary>
    /// One gage and junction J1, drained by conduit C1 to outfall O1, with map coordinates for both
    /// nodes and a symbol point for the gage.
    /// </summary>
    private const string Model = @"[TITLE]
Gage, junction, outfall and conduit

[OPTIONS]
FLOW_UNITS  CMS

[RAINGAGES]
RG1  INTENSITY  1:00  1.0  TIMESERIES  TS1

[JUNCTIONS]
J1  10  2  0  0  0

[OUTFALLS]
O1  8  FREE  NO

[CONDUITS]
C1  J1  O1  50  0.013  0  0  0  0

[XSECTIONS]
C1  CIRCULAR  0.5  0  0  0  1

[TIMESERIES]
TS1  0:00  1.0

[COORDINATES]
J1  100  200
O1  130  240

[SYMBOLS]
RG1  90  210
";

    /// <summary>The model read into a new project by the program's own input reader.</summary>
    private static TProject ReadModel(out ProjectInputReader reader)
    {
        Display.Ensure();
        // A GUID in N format (32 hex digits without hyphens) keeps concurrent reads from sharing a
        // file.
        string file = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N") + ".inp");
        File.WriteAllText(file, Model);
        try
        {
            reader = new ProjectInputReader(null);
            var errors = new StringBuilder();
            Assert.True(reader.LoadFile(file, errors), errors.ToString());
            return reader.Project();
        }
        finally
        {
            // The file is deleted in finally whether the read passes or throws; the tests use only
            // the returned project afterwards.
            File.Delete(file);
        }
    }

    [Fact]
    public void RenamedJunctionRenamesTheConduitEnd()
    {
        // Read beside the project of the running main window, as the program reads a scenario.
        MainWindow.Run(main =>
        {
            TProject project = ReadModel(out ProjectInputReader reader);
            Assert.Empty(reader.errorMessages);
            Assert.NotNull(project.FindRaingage("RG1"));
            Assert.Equal("O1", project.FindNode(5, "O1").ID);
            TLink conduit = project.FindLink(8, "C1");
            Assert.Equal(new[] { "J1", "O1" }, new[] { conduit.Node1, conduit.Node2 });

            Assert.True(project.TryRenameObject(4, "J1", "J7", out string message), message);

            // The conduit found before the rename is the same instance afterwards, so the rename
            // edits its Node1 in place.
            Assert.Same(conduit, project.FindLink(8, "C1"));
            Assert.Equal(new[] { "J7", "O1" }, new[] { conduit.Node1, conduit.Node2 });
            Assert.Null(project.FindNode("J1"));
            Assert.Equal("J7", project.FindNode(4, "J7").ID);
        });
    }

    [Fact]
    public void RefusedRenameChangesNothingAndDeletedNodeLeavesAnOpenEnd()
    {
        MainWindow.Run(main =>
        {
            TProject project = ReadModel(out _);
            TLink conduit = project.FindLink(8, "C1");

            // A name already used by O1, a name with a space and an empty name are each refused
            // with a non-empty message, and J1 and the conduit ends stay as they were.
            Assert.False(project.TryRenameObject(4, "J1", "O1", out string taken));
            Assert.False(project.TryRenameObject(4, "J1", "J 2", out string spaced));
            Assert.False(project.TryRenameObject(4, "J1", "", out string empty));
            Assert.All(new[] { taken, spaced, empty }, text => Assert.False(string.IsNullOrEmpty(text)));
            Assert.Equal(new[] { "J1", "O1" }, new[] { conduit.Node1, conduit.Node2 });
            Assert.NotNull(project.FindNode(4, "J1"));

            project.DeleteObject(5, "O1");
            Assert.Null(project.FindNode("O1"));
            // Deleting the outlet node leaves the conduit in place, with its outlet end set to
            // "*".
            Assert.Equal(new[] { "J1", "*" }, new[] { conduit.Node1, conduit.Node2 });
        });
    }

    /// <summary>
    /// A new model opened on the map as the program opens one: the map cleared, the input file
    /// written by the new project code, read into the project, the project's layers added to the
    /// map and their shape names indexed.
    /// </summary>
    private static FormMain OpenNewModel(string folder)
    {
        Display.Ensure();
        AppContext.ModalMessages = false;
        MainWindow.SetProgramFolder();
        FormMain main = AppContext.MainForm ?? new FormMain(null);
        main.tgis_ViewerWnd_0.Close();
        string path = Path.Combine(folder, "model.inp");
        // The input file is written first, since ProjectFile and LoadProject read it from path;
        // layers are added and the object finder rebuilt only after the project is loaded.
        main.CreateSwmmProject(path, "Layers");
        main.gclass1_0 = new ProjectFile(path, false);
        main.LoadProject(main.gclass1_0);
        main.LayerSynchronizer.AddMissingModelLayers(main.gclass1_0.InputFilePath);
        main.objectFinder.Rebuild();
        return main;
    }

    /// <summary>A node drawn on a layer of the map, as the map's node tool adds one.</summary>
    private static void DrawNode(FormMain main, int layerIndex, double x, double y)
    {
        // The layer is found by its name in ObjectTypeNames, and the point goes through
        // ProcessNewShape so it is named as a drawn node would be.
        var layer = (TGIS_LayerVector)main.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[layerIndex]);
        main.gclass27_0.ProcessNewShape(AppHelpers.CreatePointShape(layer, new TGIS_Point(x, y)), true, null, null);
    }

    /// <summary>A conduit drawn from one point to another with its end nodes named, as the program adds one.</summary>
    private static TGIS_Shape DrawConduit(FormMain main, double x1, double y1, double x2, double y2, string inlet, string outlet)
    {
        var layer = (TGIS_LayerVector)main.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Arc).MakeEditable();
        shape.AddPart();
        shape.AddPoint(new TGIS_Point(x1, y1));
        shape.AddPoint(new TGIS_Point(x2, y2));
        // The end node fields are set before ProcessNewShape, which uses them to orient and link
        // the conduit.
        shape.SetField("InletNode", inlet);
        shape.SetField("OutletNode", outlet);
        main.gclass27_0.ProcessNewShape(shape, true, null, null);
        return shape;
    }

    [Fact]
    public void NodesAndConduitsAddedToTheLayersKeepNamesCoordinatesAndLengths()
    {
        string folder = Path.Combine(Path.GetTempPath(), "layers-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            FormMain main = OpenNewModel(folder);
            main.SetSettingsFlag(true); // conduit lengths taken from the map
            // Nodes are named per layer in drawing order: the two on layer 1 become J1 and J2, and
            // the one on layer 2 becomes OF1.
            DrawNode(main, 1, 100, 200);
            DrawNode(main, 2, 160, 280);
            DrawNode(main, 1, 130, 240);
            // The length from (100, 200) to (160, 280) is sqrt(60² + 80²) = 100.
            DrawConduit(main, 100, 200, 160, 280, "J1", "OF1");
            // Drawn from its outlet: the conduit is turned to start at its inlet node.
            TGIS_Shape turned = DrawConduit(main, 160, 280, 130, 240, "J2", "OF1");

            TGIS_Shape junction = main.gclass27_0.FindShapeInLayer(1, "J1");
            TGIS_Shape outfall = main.gclass27_0.FindShapeInLayer(2, "OF1");
            TGIS_Shape conduit = main.gclass27_0.FindShapeInLayer(5, "C1");
            Assert.Equal(new[] { "J1", "OF1", "C1", "C2" }, new[] { junction.GetName(), outfall.GetName(), conduit.GetName(), turned.GetName() });
            Assert.Equal(new[] { 100.0, 200.0, 160.0, 280.0 }, new[] { junction.Centroid().X, junction.Centroid().Y, outfall.Centroid().X, outfall.Centroid().Y });
            Assert.Equal(new object[] { "J1", "OF1", 100.0 }, new[] { conduit.GetField("InletNode"), conduit.GetField("OutletNode"), Convert.ToDouble(conduit.GetField("Length")) });
            // C2 was drawn from OF1 at (160, 280) to J2 at (130, 240); once turned, it starts at
            // J2, and its length is sqrt(30² + 40²) = 50.
            Assert.Equal(new[] { 130.0, 240.0, 50.0 }, new[] { turned.GetPoint(0, 0).X, turned.GetPoint(0, 0).Y, Convert.ToDouble(turned.GetField("Length")) });

            TProject project = main.GetProject();
            // The project holds each length as text in Data[5], matching the map's Length field.
            Assert.Equal(new[] { "J1", "OF1", "100", "J2", "OF1", "50" }, new[] { project.FindLink(8, "C1").Node1, project.FindLink(8, "C1").Node2, project.FindLink(8, "C1").Data[5], project.FindLink(8, "C2").Node1, project.FindLink(8, "C2").Node2, project.FindLink(8, "C2").Data[5] });
            Assert.Equal(new[] { 160.0, 280.0 }, new[] { project.FindNode(5, "OF1").X, project.FindNode(5, "OF1").Y });
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
