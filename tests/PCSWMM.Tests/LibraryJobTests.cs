using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>One job of the program through each served library: PDFsharp, System.Data.SQLite (IronPython: ScriptWindowTests).</summary>
public class LibraryJobTests : IDisposable
{
    private readonly List<string> dialogs = new List<string>();
    private readonly string folder = Path.Combine(Path.GetTempPath(), "t4-" + Guid.NewGuid().ToString("N"));

    public LibraryJobTests()
    {
        Display.Ensure();
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Runs the job on a fresh STA thread behind a shown main window, as the program does after its
    /// start (FormMain names its thread, so each window needs its own thread). Message boxes the
    /// job raises are answered and their text kept in dialogs.
    /// </summary>
    private void WithMainForm(Action job)
    {
        Display.Ensure();
        MainWindow.SetProgramFolder();
        FormMain before = AppContext.MainForm;
        Exception failure = null;
        Thread thread = new Thread(() =>
        {
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 300 })
            {
                closer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form is FormMessage && form.IsHandleCreated)
                        {
                            dialogs.Add(Texts(form));
                            form.BeginInvoke(new Action(form.Close));
                            break;
                        }
                    }
                };
                closer.Start();
                FormMain main = new FormMain(null);
                try
                {
                    main.Show();
                    Pump(() => false, 300);
                    dialogs.Clear();
                    job();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                finally
                {
                    main.Close();
                    main.Dispose();
                }
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        AppContext.MainForm = before;
        if (failure != null)
        {
            throw new Exception(failure.Message, failure);
        }
    }

    private static string Texts(Control control)
    {
        string text = control is Label ? control.Text + "\n" : "";
        foreach (Control child in control.Controls)
        {
            text += Texts(child);
        }
        return text;
    }

    private static void Pump(Func<bool> done, int milliseconds)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < milliseconds)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    [Fact]
    public void SummaryReportExportWritesPdfThatPdftotextReads() => WithMainForm(() =>
    {
        string pdf = Path.Combine(folder, "summary.pdf");
        new PdfSummaryReport("Hydromodification check\tPASSED\nSecond line", new List<ExceedanceSeries>[0]).ExportSummary(pdf);
        Assert.True(File.Exists(pdf), "no PDF; dialogs: " + string.Join("|", dialogs));
        Process process = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true });
        string text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        Assert.Contains("Hydromodification check", text);
        Assert.Contains("PASSED", text);
        // A second cell wider than the page makes a column group of its own.
        string wide = Path.Combine(folder, "wide.pdf");
        new PdfSummaryReport("Wide check\t" + string.Join(" ", Enumerable.Repeat("exceeded", 60)), new List<ExceedanceSeries>[0]).ExportSummary(wide);
        Assert.True(File.Exists(wide), "no PDF; dialogs: " + string.Join("|", dialogs));
    });

    [Fact]
    public void ProjectDatabaseIsSavedAndReadBack() => WithMainForm(() =>
    {
        // As File > New and the first save of an opened input file do it: close the current
        // project, create the SWMM network, then save its project file (.chi with its .db).
        FormMain main = AppContext.MainForm;
        Assert.True(main.CloseProjectInternal(false, false, false, false, true, null));
        string inp = Path.Combine(folder, "t4project.inp");
        main.CreateSwmmProject(inp, "T4");
        ProjectFile saved = new ProjectFile(Path.ChangeExtension(inp, ".chi"), false);
        // A later save replaces the settings of the earlier one instead of adding to them.
        saved.flowPathLabel = "first label";
        Assert.True(saved.SaveProject(), string.Join("|", dialogs));
        saved.flowPathLabel = "T4 flow path";
        Assert.True(saved.SaveProject(), string.Join("|", dialogs));
        Assert.True(File.Exists(Path.Combine(folder, "t4project.db")), "no database; dialogs: " + string.Join("|", dialogs));
        ProjectFile loaded = new ProjectFile(saved.IniFilePath, false);
        loaded.LoadSettings();
        Assert.True(dialogs.Count == 0, string.Join("|", dialogs));
        Assert.Equal("T4 flow path", loaded.flowPathLabel);
    });
}
