/*
 * Runs the current script and starts or stops JupyterLab for the scripts panel. RunCurrentScript
 * takes the script from the explorer's selected pyb file or from the open editor, then resolves an
 * interpreter for its path and checks it asynchronously. It then sets the run and debug buttons,
 * starts the timing display and hands the context's RunScript to RunDebugAction. The JupyterLab
 * methods run startup and shutdown without blocking the UI thread, and the Jupyter button is
 * enabled again only if a start fails.
 */
using PCSWMM.Scripts;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// <para>Code to manage the code editing, code running, etc.</para>
/// </summary>
public partial class FormScripts : UserControl, IPanelHost, IProgressBar, PCSWMM.Scripts.IPanelOutputParent, PCSWMM.Scripts.IScriptHost, IListHost, ITabHost
{
    private delegate void LineOutputHandler(string text);

    private async void RunCurrentScript(bool debugMode)
    {
        ScriptRunContext context = new ScriptRunContext();
        context.Owner = this;
        context.DebugMode = debugMode;
        try
        {
            string tag = null;
            context.ScriptPath = null;
            TreeNode selectedFile = codeExplorer?.SelectedFile;
            if (selectedFile is not null)
                tag = selectedFile.Tag as string;
            // A pyb file selected in the explorer takes priority over the open editor and always
            // runs without debugging.
            if (tag is not null && PybFile.Instance.IsPyb(tag))
            {
                context.DebugMode = false;
                // The path is made relative by dropping the ScriptFolder prefix; a tag no longer
                // than that folder falls back to the node's text.
                if (tag.Length > ScriptBase.ScriptFolder.Length)
                    context.ScriptPath = tag.Substring(ScriptBase.ScriptFolder.Length);
                else
                    context.ScriptPath = selectedFile.Text;
            }
            else
            {
                // With no pyb file and no editor nothing runs, and no button state has been
                // touched yet.
                if (CurrentEditor is null)
                    return;
                PCSWMM.Scripts.ScriptExec.CurrentEditor = CurrentEditor;
                object file = CurrentEditor.File;
                ScriptFile scriptFile = file as ScriptFile;
                // Scripts inside a project get a path of the form project\name; other files use
                // the file name alone.
                if (scriptFile is not null && scriptFile.GetProject() is not null)
                    context.ScriptPath = scriptFile.GetProject().Name + @"\" + scriptFile.Name;
                else
                    context.ScriptPath = CurrentEditor.File.Name;
                // Saves the editor before running, so the file on disk matches the text being
                // edited.
                saveCommand.PerformClick();
            }

            CheckPythonLibFolder();
            context.Interpreter = ExecContext.GetPythonInterpreter(context.ScriptPath);
            // A missing interpreter or a failed check ends the run quietly here, before the run
            // button is disabled.
            if (context.Interpreter is null)
                return;
            if (!await context.Interpreter.CheckPythonAsync())
                return;

            // The debug button is usable only in debug mode, and Run stays disabled while the
            // script runs.
            debugCommand2.Enabled = context.DebugMode;
            runCommand.Enabled = false;
            if (context.DebugMode)
                ResetContinueButton();

            FormScripts.OpenTemplateFile(context.ScriptPath);
            scriptWatch.ResetValues();
            runStopwatch.Restart();
            runTimer.Start();
            WriteRunLine(context.ScriptPath, context.DebugMode);

            // We lock viewer, so we don't change the current viewmode
            AppContext.MainForm.tgis_ViewerWnd_0.Lock();
            // The run itself goes through RunDebugAction; errors thrown before this point are
            // shown in a dialog.
            RunDebugAction(new Action(context.RunScript));
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private async void StopJupyterLabInBackground()
    {
        // StopJupyterLab runs on a thread-pool thread, so the UI thread is not held while it
        // stops.
        await Task.Run(new Action(this.StopJupyterLab));
    }

    private async void StartJupyterLab(object sender, EventArgs e)
    {
        if (this.IsKernelStarted())
        {
            return;
        }
        this.jupyterCommand.Enabled = false;
        // The button stays disabled after a successful start and is re-enabled only when
        // RunStartupAsync reports failure; startup output goes to ShowOutputText.
        if (!await DefaultPythonInterpreter.GetInstance().RunStartupAsync(new Action(this.StartJupyterRunner), new Action<string>(this.ShowOutputText)))
        {
            this.jupyterCommand.Enabled = true;
        }
    }
}
