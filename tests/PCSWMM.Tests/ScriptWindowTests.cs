using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PCSWMM.Scripts;
using Xunit;

/// <summary>The script window of the running main window: a new script opens in its editor, and running it shows its output.</summary>
public class ScriptWindowTests
{
    [Fact]
    public void NewScriptOpensInItsEditor()
    {
        string opened = null;
        string inp = MainWindow.WriteInput("script-new");
        MainWindow.Run(main =>
        {
            ScriptEditor editor = NewScript(main, inp, out string name);
            opened = editor?.File?.Name == name ? name : "editor " + editor?.File?.Name + " for " + name;
            File.Delete(ScriptBase.GetScriptPath(name));
        }, onDialog: TakeNewScriptName);
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.StartsWith("t25_", opened);
    }

    [Fact]
    public void RunScriptShowsItsPrintsAndThenItsErrorInTheOutput()
    {
        string output = null;
        var messages = new List<string>();
        string inp = MainWindow.WriteInput("script-run");
        MainWindow.Run(main =>
        {
            ScriptEditor editor = NewScript(main, inp, out string name);
            editor.Editor.Text = PyInterpreter.IronPython.ToTagLine() + "print('sum is', 6 * 7)\nraise ValueError('boom')\n";
            FormScripts scripts = Scripts(main);
            MainWindow.Call(scripts, "ncommand_28_Click", null, null);
            for (int i = 0; i < 100 && messages.Count < 2; i++) MainWindow.Pump(100);
            output = Output(scripts).Text;
            File.Delete(ScriptBase.GetScriptPath(name));
        }, onDialog: form =>
        {
            // The IronPython notice and the script's error box, each closed as read.
            if (form is FormMessage) { messages.Add(MainWindow.Texts(form)); form.Close(); return true; }
            return TakeNewScriptName(form);
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Contains("sum is 42", output);
        Assert.Contains(messages, m => m.Contains("ValueError") && m.Contains("boom"));
    }

    private static string pendingName;

    /// <summary>The new-script dialog: its name typed and its first button clicked, as a user does.</summary>
    private static bool TakeNewScriptName(Form form)
    {
        TextBox box = First<TextBox>(form);
        if (pendingName == null || box == null) return false;
        box.Text = pendingName;
        pendingName = null;
        Button ok = First<Button>(form);
        form.BeginInvoke(new Action(ok.PerformClick));
        return true;
    }

    /// <summary>Opens the project, shows the script window's tab, and makes a new script through its command.</summary>
    private static ScriptEditor NewScript(FormMain main, string inp, out string name)
    {
        main.OpenProject(inp);
        main.scriptsTab.Activate();
        MainWindow.Pump(500);
        FormScripts scripts = Scripts(main);
        name = pendingName = "t25_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        MainWindow.Call(scripts, "ncommand_31_Click", null, null);
        for (int i = 0; i < 30 && scripts.CurrentEditor == null; i++) MainWindow.Pump(100);
        return scripts.CurrentEditor;
    }

    private static FormScripts Scripts(FormMain main) =>
        (FormScripts)typeof(FormMain).GetField("scriptsForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);

    private static Control Output(FormScripts scripts) =>
        ((PanelOutput)typeof(FormScripts).GetField("pnlOutputHeader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scripts)).Output;

    private static T First<T>(Control control) where T : Control
    {
        foreach (Control child in control.Controls)
        {
            if (child is T found && found.Visible) return found;
            T inner = First<T>(child);
            if (inner != null) return inner;
        }
        return null;
    }
}
