using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using PCSWMM.Print;
using PCSWMM.Scripts;
using Xunit;

/// <summary>The page layout window from the main window's print page, and a script from its print preview, printed to the machine's cups-pdf printer.</summary>
public class PrintLayoutTests
{
    [Fact]
    public void MapLayoutFromThePrintPagePrintsToAPdfAndTakesASystemLayout()
    {
        string inp = MainWindow.WriteInput("print-layout");
        // cups-pdf writes each job to ~/PDF of the job's user (its Out setting), the home in passwd.
        string home = File.ReadLines("/etc/passwd").Select(l => l.Split(':')).First(f => f[0] == Environment.UserName)[5];
        string folder = Path.Combine(home, "PDF");
        DateTime start = DateTime.Now.AddSeconds(-1);
        string[] mapPage = null, systemPage = null;
        string mapSize = null, mapSizeAgain = null, declined = null;
        bool started = false, styleArmed = false;
        int styleItems = 0;
        FileInfo pdf = null, scriptPdf = null;
        Exception noDocumentPrint = null;
        string script = "print_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            MainWindow.Pump(500);
            main.OpenBackstage();
            var tabs = (NGalleryPanel)MainWindow.Field(main.BackstageView, "galRecent");
            MainWindow.Call(main.BackstageView, "galExit_ItemClick", tabs, new NGalleryItemEventArgs(tabs.Items[3])); // the Print tab
            object print = MainWindow.Field(main.BackstageView, "printPage");
            var items = (NGalleryPanel)MainWindow.Field(print, "galleryPanel");
            MainWindow.Call(print, "GalleryPanel_ItemClick", items, new NGalleryItemEventArgs(items.Items[0])); // Map
            for (var clock = Stopwatch.StartNew(); pdf == null && clock.Elapsed.TotalSeconds < 30; MainWindow.Pump(200))
                pdf = Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles("*.pdf").FirstOrDefault(f => f.LastWriteTime >= start) : null;
            // A new script, printed with its preview's Print button (the script window's print command).
            main.scriptsTab.Activate();
            var scripts = (FormScripts)MainWindow.Field(main, "scriptsForm");
            MainWindow.Call(scripts, "newScriptCommand_Click", null, null);
            for (var clock = Stopwatch.StartNew(); scripts.CurrentEditor == null && clock.Elapsed.TotalSeconds < 3; MainWindow.Pump(100)) { }
            MainWindow.Call(scripts, "closeCommand_Click", null, null);
            for (var clock = Stopwatch.StartNew(); scriptPdf == null && clock.Elapsed.TotalSeconds < 30; MainWindow.Pump(200))
                scriptPdf = Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles("*.pdf").FirstOrDefault(f => f.LastWriteTime >= start && f.Name != pdf?.Name) : null;
            File.Delete(ScriptBase.GetScriptPath(script));
            main.CloseProjectInternal(false, false, false, false, true, null);
        }, onDialog: form =>
        {
            if (form is FormTemplate layout)
            {
                if (layout.Visible && layout.Enabled && !started)
                {
                    started = true;
                    layout.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            mapPage = Objects(layout);
                            MainWindow.Call(layout, "PrintCommand_Click", null, null);
                            MainWindow.Call(layout, "NewPageCommand_Click", null, null); // new page
                            systemPage = Objects(layout);
                            // The page set to the orientation it already has: nothing is swapped, so the map keeps its size.
                            var page = (PrintPage)MainWindow.Field(layout, "currentPage");
                            TPrintObject map = page.Controls.OfType<TPrintObject>().First(o => o.GetType().Name == "PrintableMap");
                            mapSize = map.RealSize.Width + " x " + map.RealSize.Height;
                            page.IsLandscape = page.IsLandscape;
                            mapSizeAgain = map.RealSize.Width + " x " + map.RealSize.Height;
                            MainWindow.Call(layout, "ShowStyleSelector", 0); // the text box command's arrow: a style picked arms it
                            MainWindow.Call(layout, "ShowStyleSelector", 0); // and the same style picked again, twice
                            MainWindow.Call(layout, "ShowStyleSelector", 0);
                            styleArmed = ((NCommand)MainWindow.Field(layout, "ReportCommand")).Checked;
                            // Closing a changed page with its save question closed (declined): the page stays open and in the recent list.
                            string pageName = (string)MainWindow.Field(layout, "currentTemplateName");
                            page.MarkDirty();
                            layout.Close();
                            declined = layout.Visible + " " + AppContext.MainForm.GetRecentFiles().Contains(pageName);
                            typeof(PrintPage).GetField("isDirty", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(page, false);
                        }
                        finally { layout.Close(); } // also when the page wasn't made (no printer)
                    }));
                }
                return true;
            }
            NewPage newPage = Find<NewPage>(form);
            if (form.Tag != null) return true;
            if (form.Text == "Print" && form.AcceptButton != null) // Mono's print dialog, on the default printer
                form.BeginInvoke((Action)(() => form.AcceptButton.PerformClick()));
            else if (form is SetupPrintPreviewDialog preview)
                form.BeginInvoke((Action)(() =>
                {
                    ToolStripItem print = preview.Controls.OfType<ToolStrip>().Single().Items[0];
                    // First with no document in the preview: its print dialog confirmed prints nothing.
                    var document = preview.Document;
                    preview.Document = null;
                    try { print.PerformClick(); } catch (Exception ex) { noDocumentPrint = ex; }
                    preview.Document = document;
                    print.PerformClick();
                    preview.Close();
                }));
            else if (Find<FormStyleSelector>(form) is FormStyleSelector styles) // the style picker's popup
            {
                var gallery = (NGalleryPanel)MainWindow.Field(styles, "lstIcons");
                styleItems = styles.Visible && styles.Enabled ? gallery.Items.Cast<NGalleryItem>().Count(i => i.Label.Image != null) : -1;
                form.BeginInvoke((Action)(() => MainWindow.Call(styles, "lstIcons_ItemClick", gallery, new NGalleryItemEventArgs(gallery.Items[2]))));
            }
            else if (Find<TextBox>(form) is TextBox name && pdf != null) // the new script's name
            {
                name.Text = script;
                form.BeginInvoke((Action)Find<Button>(form).PerformClick);
            }
            else if (newPage != null)
            {
                var layouts = (NGalleryPanel)MainWindow.Field(newPage, "lstSystem");
                layouts.Items[0].Selected = false;
                layouts.Items[9].Selected = true; // a graph above a map
                form.BeginInvoke((Action)(() => MainWindow.Call(newPage, "btnCreate_Click", null, EventArgs.Empty)));
            }
            else return false;
            form.Tag = form;
            return true;
        });
        // Each object under its own name (the names are the texts' keys here).
        Assert.Equal(new[] { "CompassObject 5644", "MapLegend Legend", "PrintableMap 4711", "TScale 56461" }, mapPage);
        Assert.Equal(new[] { "GraphObject 4731", "PrintableMap 4711" }, systemPage);
        Assert.Equal(mapSize, mapSizeAgain);
        Assert.Equal(8, styleItems); // each built-in style with its thumbnail, in a shown popup
        Assert.True(styleArmed);
        Assert.Equal("True True", declined);
        Assert.True(pdf != null, "no PDF in " + folder);
        Assert.True(scriptPdf != null, "no script PDF in " + folder);
        Assert.Null(noDocumentPrint);
        scriptPdf.Delete();
        // The Letter landscape page at 20 dpi (220 x 170): the map's and legend's frames on its 1-inch margins.
        string image = Path.Combine(Path.GetDirectoryName(inp), "page");
        Process.Start(new ProcessStartInfo("pdftoppm", $"-gray -r 20 \"{pdf.FullName}\" \"{image}\"") { UseShellExecute = false }).WaitForExit();
        byte[] pgm = File.ReadAllBytes(image + "-1.pgm");
        string[] header = System.Text.Encoding.ASCII.GetString(pgm, 0, 20).Split('\n');
        int width = int.Parse(header[1].Split(' ')[0]), height = int.Parse(header[1].Split(' ')[1]);
        var dark = Enumerable.Range(0, width * height).Where(i => pgm[pgm.Length - width * height + i] < 200).ToList();
        Assert.Equal(new[] { 220, 170 }, new[] { width, height });
        Assert.InRange(dark.Min(i => i % width), 19, 21);
        Assert.InRange(dark.Max(i => i % width), 198, 201);
        Assert.InRange(dark.Min(i => i / width), 18, 21);
        Assert.InRange(dark.Max(i => i / width), 148, 151);
        pdf.Delete();
        Directory.Delete(Path.GetDirectoryName(inp), true);
    }

    /// <summary>The page's print objects: kind and name.</summary>
    private static string[] Objects(FormTemplate layout) =>
        ((PrintPage)MainWindow.Field(layout, "currentPage")).Controls.OfType<TPrintObject>().Select(o => o.GetType().Name + " " + o.Name).OrderBy(n => n).ToArray();

    private static T Find<T>(Control control) where T : Control =>
        control as T ?? control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
}
