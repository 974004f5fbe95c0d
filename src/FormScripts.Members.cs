using System;
using System.Linq;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Scripts;

/// <summary>
/// Other names under which the script editor's parts and command handlers are reached.
/// </summary>
public partial class FormScripts
{
    /// <summary>The side bar that stands in for the hidden watch panel.</summary>
    private StyledToolbar tabWatch => optionsToolbar;

    private StyledToolbar gclass113_1
    {
        get { return toolbar1; }
        set { toolbar1 = value; }
    }

    private StyledToolbar gclass113_2
    {
        get { return toolbar2; }
        set { toolbar2 = value; }
    }

    private StyledToolbar gclass113_3
    {
        get { return toolbar3; }
        set { toolbar3 = value; }
    }

    private StyledToolbar gclass113_4
    {
        get { return toolbar4; }
        set { toolbar4 = value; }
    }

    private StyledToolbar gclass113_5
    {
        get { return toolbar5; }
        set { toolbar5 = value; }
    }

    private StyledToolbar gclass113_6
    {
        get { return toolbar6; }
        set { toolbar6 = value; }
    }

    private StyledToolbar gclass113_7
    {
        get { return toolbar7; }
        set { toolbar7 = value; }
    }

    private StyledToolbar gclass113_8
    {
        get { return toolbar8; }
        set { toolbar8 = value; }
    }

    private void SetDebugModeAsync(bool debugMode) => RunCurrentScript(debugMode);

    /// <summary>As the map panel: only the docked (Alternate) toolbar follows the width.</summary>
    internal void method_19(bool widened) => ApplyIconSize(FormMain.ExportMode.Alternate);

    internal void WriteOutput(string text) => WriteOutputLine(text);

    internal void SetDrawingSuspended(bool suspended)
    {
        if (suspended)
        {
            SuspendLayout();
        }
        else
        {
            ResumeLayout();
        }
    }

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

    /// <summary>True when any open script editor has unsaved changes.</summary>
    internal bool IsModified => editorsByFile.Values.Any(c => c.HasChanged);
}
