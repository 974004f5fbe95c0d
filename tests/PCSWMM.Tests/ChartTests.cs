using System;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

public class ChartTests
{
    private readonly ITestOutputHelper output;
    public ChartTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Probe()
    {
        Display.Ensure();
        AppContext.bool_1 = false;
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var chart = new GigaChart();
        output.WriteLine("giga ok " + sw.ElapsedMilliseconds);
        var main = new FormMain(null);
        output.WriteLine("main ok " + sw.ElapsedMilliseconds + " graph=" + (main.Graph != null) + " ctx=" + (main.GetContext() != null));
    }
}
