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
        bool mapReady = false, panelsReady = false;
        MainWindow.Run(main =>
        {
            mapReady = main.MapPanel?.GisViewer != null && main.MapPanel.IsHandleCreated && main.GisViewer == main.MapPanel.GisViewer;
            panelsReady = main.ProjectCtrl != null && main.layerCtrl != null && main.GIStable != null && main.PoiPanel == main.MapPanel.PoiPanel;
        });
        Assert.True(mapReady && panelsReady, $"map={mapReady} panels={panelsReady}");
    }

    [Fact]
    public void MainWindowOpensAnInputFile()
    {
        string folder = Path.Combine(Path.GetTempPath(), "open-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string inp = Path.Combine(folder, "opened.inp");
        File.WriteAllText(inp, "[TITLE]\r\nOpened\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 8 FREE NO\r\n\r\n" +
            "[CONDUITS]\r\nC1 J1 O1 50 0.013 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC1 CIRCULAR 0.5 0 0 0 1\r\n\r\n[COORDINATES]\r\nJ1 100 200\r\nO1 130 240\r\n");
        var seen = new List<string>();
        int resized = 0;
        MainWindow.Run(main =>
        {
            // First as the start opens a file named on the command line (nothing closed before),
            // then again as File > Open does with the chosen file: close the current project, open it.
            // The attributes panel's grid is laid out once, not resized over and over while the project opens.
            foreach (Control part in main.attrCtrl.propGrid.Controls)
                part.SizeChanged += (s, e) => resized++;
            main.OpenProject(inp);
            MainWindow.Pump(500);
            seen.Add(Shapes(main) + " | " + main.Text);
            Assert.True(main.CloseProjectInternal(true, false, true, true, false, inp));
            main.ShowRightDock();
            main.OpenProject(inp);
            MainWindow.Pump(500);
            seen.Add(Shapes(main) + " | " + main.Text);
            Assert.True(main.CloseProjectInternal(false, false, false, false, true, null));
            seen.Add(Shapes(main) + " | " + main.Text);
        });
        // Named on the command line with -f, as the start applies it. Then packaged (File > Package) and the package
        // opened into a folder where its database cannot be written: the failure is shown.
        string unpacked = Path.Combine(folder, "unpacked"), pcz = Path.Combine(folder, "opened.pcz"), loadLog = null;
        bool packing = true;
        MainWindow.Run(main =>
        {
            MainWindow.Pump(500);
            seen.Add(Shapes(main) + " | " + main.Text);
            var packager = new ProjectPackager(main, pcz);
            packager.InitializeProjectName();
            packager.SaveWithScenarios(new PCSWMM.ExportJob(main.CurrentProject, packager), null);
            packing = false;
            Directory.CreateDirectory(Path.Combine(unpacked, "opened.db"));
            main.OpenProject(pcz);
        }, new[] { "-f", inp }, dialog =>
        {
            if (dialog is FormUnpackageProject)
            {
                if (dialog.Visible) ((Control)MainWindow.Field(dialog, "txtLocation")).Text = unpacked;
                if (dialog.Visible) MainWindow.Call(dialog, "btnUnpackage_Click", null, EventArgs.Empty);
                return true;
            }
            if (dialog is FormTextEditor && !packing) loadLog = MainWindow.Texts(dialog);
            else if (!(packing && dialog is FormMessage)) return false;
            dialog.Close();
            return true;
        });
        Directory.Delete(folder, true);
        Assert.Contains("opened.db", loadLog);
        Assert.StartsWith("J1 O1 C1 | ", seen[3]);
        Assert.All(seen.Take(2), text => Assert.StartsWith("J1 O1 C1 | ", text));
        Assert.All(seen.Take(2), text => Assert.EndsWith(" opened", text));
        Assert.DoesNotContain("opened", seen[2]);
        Assert.InRange(resized, 0, 10);
    }

    [Fact]
    public void ResourceFormsOpenWithAProject()
    {
        // The forms that build a ComponentResourceManager from their own .resx, opened as their menus
        // and panels build them on the main window once a project is open (shown modeless here).
        // FormSensitivity is left out: it needs uncertainty values and a run's output file.
        string folder = Path.Combine(Path.GetTempPath(), "forms-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string inp = Path.Combine(folder, "forms.inp");
        File.WriteAllText(inp, "[TITLE]\r\nForms\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 8 FREE NO\r\n\r\n" +
            "[CONDUITS]\r\nC1 J1 O1 50 0.013 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC1 CIRCULAR 0.5 0 0 0 1\r\n\r\n[COORDINATES]\r\nJ1 100 200\r\nO1 130 240\r\n");
        var failed = new List<string>();
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            foreach (var create in new Func<Form>[] { () => new FormInlet(main), () => new FormCreateMajor(main), () => new FormValidation(main),
                () => new FormWS(main), () => new FormAddPOI(main), () => new FormImportRadarFiles(main) })
            {
                try
                {
                    using (Form form = create())
                    {
                        form.Show();
                        for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 300; Thread.Sleep(10))
                            Application.DoEvents();
                        if (!form.Visible) failed.Add(form.Name + " closed itself");
                        form.Close();
                    }
                }
                catch (Exception e) { failed.Add(e.ToString()); }
            }
        });
        Directory.Delete(folder, true);
        Assert.True(failed.Count == 0, string.Join("\n", failed));
    }

    [Fact]
    public void DocumentationNewProjectOnAnExistingFileAnsweredNoKeepsThePoints()
    {
        // The documentation panel's new project: an existing file chosen, its overwrite question answered No.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "poi-" + Guid.NewGuid().ToString("N"))).FullName;
        string existing = Path.Combine(folder, "kept.pdb");
        File.WriteAllText(existing, "x");
        int kept = -1;
        MainWindow.Run(main =>
        {
            main.GetPOIs().Add(new PoiEntry(Path.Combine(folder, "a.txt"), "", "a"));
            MainWindow.Call(main.Documentation, "newProjectCommand_Click", null, null);
            kept = main.GetPOIs().Count;
            main.GetPOIs().Clear();
        }, onDialog: form => MainWindow.ChooseFile(form, existing) || (form is FormMessage && CommandTests.AcceptLater(form,
            form.Controls.OfType<Nevron.UI.WinForm.Controls.NButton>().First(b => b.Visible && Equals(b.Tag, PCSWMM.Utility.DlgResult.No)))));
        Directory.Delete(folder, true);
        Assert.Equal(1, kept);
    }

    /// <summary>The model objects the project's map layers hold, found as the program finds them.</summary>
    private static string Shapes(FormMain main) =>
        $"{main.gclass27_0.FindShapeInLayer(1, "J1")?.GetName()} {main.gclass27_0.FindShapeInLayer(2, "O1")?.GetName()} {main.gclass27_0.FindShapeInLayer(5, "C1")?.GetName()}";
}
