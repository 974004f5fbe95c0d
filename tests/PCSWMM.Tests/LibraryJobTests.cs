using System;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

public class LibraryJobTests
{
    private readonly ITestOutputHelper log;
    public LibraryJobTests(ITestOutputHelper log) { this.log = log; }

    [Fact]
    public void Probe()
    {
        Display.Ensure();
        var t0 = DateTime.Now;
        var f = new FormMain(null);
        log.WriteLine("ctor " + (DateTime.Now - t0) + " main=" + (AppContext.MainForm == f));
        f.Show();
        for (int i = 0; i < 20; i++) Application.DoEvents();
        log.WriteLine("shown " + (DateTime.Now - t0) + " proj=" + (f.GetProject() == null));
        f.Close();
    }
}
