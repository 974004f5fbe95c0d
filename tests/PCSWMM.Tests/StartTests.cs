using System.IO;
using Xunit;

/// <summary>The start's command line, as Startup2.Main applies it to the main window.</summary>
public class StartTests
{
    [Fact]
    public void ResumeArgumentOpensTheFileWithTheResumeFlag()
    {
        string inp = MainWindow.WriteInput("resume");
        string opened = null;
        bool resume = false;
        MainWindow.Run(main =>
        {
            MainWindow.Pump(500);
            opened = main.gclass27_0.FindShapeInLayer(1, "J1")?.GetName();
            resume = main.resumeRun;
        }, new[] { inp, "-resume" });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal("J1", opened);
        Assert.True(resume);
    }
}
