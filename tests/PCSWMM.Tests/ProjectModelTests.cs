using System;
using System.IO;
using System.Text;
using PCSWMM;
using Xunit;

public class ProjectModelTests
{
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
            File.Delete(file);
        }
    }

    [Fact]
    public void RenamedJunctionRenamesTheConduitEnd()
    {
        TProject project = ReadModel(out ProjectInputReader reader);
        Assert.Empty(reader.list_0);
        Assert.NotNull(project.FindRaingage("RG1"));
        Assert.Equal("O1", project.FindNode(5, "O1").ID);
        TLink conduit = project.FindLink(8, "C1");
        Assert.Equal(new[] { "J1", "O1" }, new[] { conduit.Node1, conduit.Node2 });

        Assert.True(project.method_43(4, "J1", "J7", out string message), message);

        Assert.Same(conduit, project.FindLink(8, "C1"));
        Assert.Equal(new[] { "J7", "O1" }, new[] { conduit.Node1, conduit.Node2 });
        Assert.Null(project.FindNode("J1"));
        Assert.Equal("J7", project.FindNode(4, "J7").ID);
    }

    [Fact]
    public void RefusedRenameChangesNothingAndDeletedNodeLeavesAnOpenEnd()
    {
        TProject project = ReadModel(out _);
        TLink conduit = project.FindLink(8, "C1");

        Assert.False(project.method_43(4, "J1", "O1", out string taken));
        Assert.False(project.method_43(4, "J1", "J 2", out string spaced));
        Assert.False(project.method_43(4, "J1", "", out string empty));
        Assert.All(new[] { taken, spaced, empty }, text => Assert.False(string.IsNullOrEmpty(text)));
        Assert.Equal(new[] { "J1", "O1" }, new[] { conduit.Node1, conduit.Node2 });
        Assert.NotNull(project.FindNode(4, "J1"));

        project.DeleteObject(5, "O1");
        Assert.Null(project.FindNode("O1"));
        Assert.Equal(new[] { "J1", "*" }, new[] { conduit.Node1, conduit.Node2 });
    }
}
