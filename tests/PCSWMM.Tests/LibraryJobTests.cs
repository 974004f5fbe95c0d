using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PCSWMM.Scripts;
using Xunit;

/// <summary>One job of the program through each served library: IronPython, PDFsharp, System.Data.SQLite.</summary>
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

    /// <summary>Runs a script file through the script host as the Scripts window does; returns its console text.</summary>
    private string RunScript(string code, out string errors)
    {
        string name = "t4_" + Guid.NewGuid().ToString("N");
        string path = ScriptBase.GetScriptPath(name);
        File.WriteAllText(path, code);
        try
        {
            ScriptExec exec = new ScriptExec(new PCSWMMpy());
            StringWriter output = new StringWriter();
            bool finished = false;
            exec.Finished += () => finished = true;
            exec.Run(PyInterpreter.IronPython, name, output);
            Pump(() => finished, 60000);
            Assert.True(finished, "script did not finish; dialogs: " + string.Join("|", dialogs));
            errors = exec.ErrorMsg;
            return output.ToString();
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ScriptHostRunsIronPythonScriptAndCapturesItsPrint() => WithMainForm(() =>
    {
        string output = RunScript("print('sum is', 6 * 7)\n", out string errors);
        Assert.True(string.IsNullOrEmpty(errors), errors);
        Assert.Contains("sum is 42", output);
    });

    [Fact]
    public void ScriptErrorIsReportedAfterTheOutputBeforeIt() => WithMainForm(() =>
    {
        string output = RunScript("print('before')\nraise ValueError('boom')\n", out string errors);
        Assert.Contains("ValueError", errors);
        Assert.Contains("boom", errors);
        Assert.True(output.IndexOf("before") >= 0 && output.IndexOf("before") < output.IndexOf("boom"), output);
    });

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
