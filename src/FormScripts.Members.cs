using System;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Scripts;

/// <summary>
/// Other names under which the script editor's parts and command handlers are reached.
/// </summary>
public partial class FormScripts
{
    /// <summary>The side bar that stands in for the hidden watch panel.</summary>
    private StyledToolbar tabWatch => optionsToolbar;

    private StyledToolbar gclass113_0 => optionsToolbar;

    private void SetDebugModeAsync(bool debugMode) => RunCurrentScript(debugMode);

    private void newScriptCommand_Click(object sender, CommandEventArgs e) => ncommand_31_Click(sender, e);

    private void renameCommand_Click(object sender, CommandEventArgs e) => ncommand_43_Click(sender, e);

    private void saveCommand_Click(object sender, CommandEventArgs e) => ncommand_33_Click(sender, e);

    private void deleteCommand_Click(object sender, CommandEventArgs e) => ncommand_41_Click(sender, e);

    internal void RunScript(string scriptPath, PyInterpreter interpreter) => RunScriptAsync(scriptPath, interpreter);

    /// <summary>
    /// Runs a script file without debugging, as RunCurrentScript does for the current editor. With
    /// no interpreter given, the one assigned to the script is used.
    /// </summary>
    internal async void RunScriptAsync(string scriptPath, PyInterpreter interpreter)
    {
        ScriptRunContext context = new ScriptRunContext();
        context.Owner = this;
        context.DebugMode = false;
        context.ScriptPath = scriptPath;
        try
        {
            CheckPythonLibFolder();
            context.Interpreter = interpreter ?? ExecContext.GetPythonInterpreter(scriptPath);
            if (context.Interpreter is null)
                return;
            if (!await context.Interpreter.CheckPythonAsync())
                return;
            debugCommand2.Enabled = false;
            runCommand.Enabled = false;
            scriptWatch.ResetValues();
            runStopwatch.Restart();
            runTimer.Start();
            WriteRunLine(context.ScriptPath, context.DebugMode);
            AppContext.MainForm.tgis_ViewerWnd_0.Lock();
            RunDebugAction(new Action(context.RunScript));
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
}
