using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PCSWMM;
using Xunit;

public class MainWindowTests
{
    [Fact]
    public void MainWindowOpensAndCloses()
    {
        Display.Ensure();
        // As Startup2.Main does before the licence check: the program's folder, which holds the
        // shipped script packages that the first start unpacks.
        FormMain.WorkbookPath = typeof(FormMain).Assembly.Location;
        FormMain.string_60 = Path.GetDirectoryName(FormMain.WorkbookPath);
        string packages = Path.Combine(FormMain.string_60, "Scripting Packages.zip");
        if (!File.Exists(packages))
        {
            string importers = Path.Combine(Path.GetTempPath(), "Importers-" + Guid.NewGuid().ToString("N") + ".zip");
            File.WriteAllBytes(importers, new byte[] { 0x50, 0x4B, 5, 6, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            ZipHelper.AddFileToZip(packages, importers, "Importers.zip", true);
            File.Delete(importers);
        }
        FormMain before = AppContext.MainForm;
        var dialogs = new List<string>();
        bool shown = false, mapReady = false, panelsReady = false, closed = false;
        // The main window runs on its own UI thread, which the constructor names "pcswmm".
        var ui = new Thread(() =>
        {
            // Modal dialogs are closed instead of waited on: a first start asks to install Python
            // (declined here); a FormMessage (the program's error box) is recorded as a failure.
            var watchdog = new System.Windows.Forms.Timer { Interval = 200 };
            watchdog.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    if (open is FormMessage) dialogs.Add(Texts(open));
                    open.Close();
                }
            };
            watchdog.Start();
            var main = new FormMain(null);
            main.Show();
            for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 1000; Thread.Sleep(10))
                Application.DoEvents();
            shown = main.Visible;
            mapReady = main.MapPanel?.GisViewer != null && main.MapPanel.IsHandleCreated && main.GisViewer == main.MapPanel.GisViewer;
            panelsReady = main.ProjectCtrl != null && main.layerCtrl != null && main.GIStable != null && main.PoiPanel == main.MapPanel.PoiPanel;
            main.Close();
            Application.DoEvents();
            closed = main.IsDisposed;
            watchdog.Dispose();
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        // Closing also closes every other open form through Invoke; a form left open on an idle
        // thread by an earlier test would block that, so the wait is bounded.
        bool finished = ui.Join(TimeSpan.FromMinutes(1));
        AppContext.MainForm = before;
        Assert.True(finished, "the main window did not open and close in time");
        Assert.Empty(dialogs);
        Assert.True(shown && mapReady && panelsReady && closed, $"shown={shown} map={mapReady} panels={panelsReady} closed={closed}");
    }

    private static string Texts(Control control)
    {
        string text = "";
        foreach (Control child in control.Controls)
            text += (string.IsNullOrEmpty(child.Text) ? "" : child.Text + " | ") + Texts(child);
        return text;
    }
}
