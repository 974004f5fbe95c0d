using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PCSWMM.Scripts;
using Xunit;

/// <summary>The script window of the running main window: a new script opens in its editor, running it shows its output, and a packaged project imports back through the Import command with two scripts.</summary>
public class ScriptWindowTests
{
    [Fact]
    public void NewScriptOpensInItsEditor()
    {
        string opened = null;
        var typed = new List<string>();
        string inp = MainWindow.WriteInput("script-new");
        MainWindow.Run(main =>
        {
            ScriptEditor editor = NewScript(main, inp, out string name);
            opened = editor?.File?.Name == name ? name : "editor " + editor?.File?.Name + " for " + name;
            // X, Backspace, Enter and Tab over a selection from `bb` through `cc ` (across a line break) replace just it.
            foreach (EventArgs key in new EventArgs[] { new KeyPressEventArgs('X'), new KeyEventArgs(Keys.Back), new KeyEventArgs(Keys.Enter), new KeyEventArgs(Keys.Tab) })
            {
                editor.Editor.Text = "bb = 2\r\ncc = 3";
                editor.Editor.SetSelection(11, 0);
                MainWindow.Call(editor.Editor, key is KeyEventArgs ? "OnKeyDown" : "OnKeyPress", key);
                typed.Add(editor.Editor.Text);
            }
            // Toggle comment over the whole first line, the selection ending where the second begins, comments just it.
            editor.Editor.Text = "a = 1\r\nb = 2\r\nc = 3";
            editor.Editor.SetSelection(7, 0);
            editor.ToggleComment();
            typed.Add(editor.Editor.Text);
            // Replace all in the find/replace window (Ctrl+H) of `a` by `aa` replaces each `a` once.
            editor.Editor.Text = "a = 1\r\nb = a";
            editor.Editor.SetSelection(0, 0);
            MainWindow.Call(Scripts(main), "ShowFindReplace", 1);
            Form find = (Form)typeof(FormScripts).GetField("findReplaceForm", Any).GetValue(Scripts(main));
            ((Control)typeof(FormFindReplace).GetField("cmbFind2", Any).GetValue(find)).Text = "a";
            ((Control)typeof(FormFindReplace).GetField("cmbReplace", Any).GetValue(find)).Text = "aa";
            MainWindow.Call(find, "btnReplaceAll_Click", null, null);
            typed.Add(editor.Editor.Text);
            find.Close();
            MainWindow.Call(Scripts(main), "saveCommand_Click", null, null); // saved, else closing asks
            File.Delete(ScriptBase.GetScriptPath(name));
        }, onDialog: TakeNewScriptName);
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.StartsWith("t25_", opened);
        Assert.Equal(new[] { "X= 3", "= 3", "\r\n= 3", "\t= 3", "#a = 1\r\nb = 2\r\nc = 3", "aa = 1\r\nb = aa" }, typed);
    }

    [Fact]
    public void RunScriptShowsItsPrintsAndThenItsErrorInTheOutput()
    {
        string output = null, header = null;
        var messages = new List<string>();
        string inp = MainWindow.WriteInput("script-run");
        // Union into the first of two adjacent unit squares (not a new geometry) merges the second in.
        string union = "a = pcpy.Polygon([pcpy.Vertex(0, 0), pcpy.Vertex(0, 1), pcpy.Vertex(1, 1), pcpy.Vertex(1, 0)])\r\n" +
            "a.union(pcpy.Polygon([pcpy.Vertex(1, 0), pcpy.Vertex(1, 1), pcpy.Vertex(2, 1), pcpy.Vertex(2, 0)]), False)\r\nprint('area is', a.Area)\r\n";
        // A multiplier list with a non-number after numbers is refused whole: an EPANET and a SWMM pattern keep their multipliers.
        string patterns = "e = pcpy.create_epanet_input('e.inp').add_pattern('P1')\r\ne.Multipliers = [1, 2]\r\ntry:\r\n    e.Multipliers = [3, 'x']\r\nexcept Exception:\r\n    pass\r\n" +
            "s = pcpy.create_swmm_input('s.inp').add_pattern('P2')\r\ns.Type = 'DAILY'\r\ns.Multipliers = (1, 1, 1, 1, 1, 1, 1)\r\ntry:\r\n    s.Multipliers = (3, 'x', 3, 3, 3, 3, 3)\r\nexcept Exception:\r\n    pass\r\n" +
            "print('patterns', list(e.Multipliers), list(s.Multipliers))\r\n";
        // A form's open-file box for image layers lists an image file of its folder (the folder Mono's dialogs start in).
        string picker = "f = pcpy.Form('Pick an image')\r\nf.add_textbox_with_button('Image', 'open', None, 'image_layer')\r\nf.show()\r\n";
        // An orifice a script adds between two nodes is exported with its kind's default properties.
        string exported = Path.Combine(Path.GetDirectoryName(inp), "exported.inp"), orifice = "pcpy.SWMM.add_orifice('OR1', 'J1', 'O1')\r\npcpy.SWMM.export_input_file(r'" + exported + "')\r\n";
        var listed = new List<string>();
        int picks = 0;
        MainWindow.Run(main =>
        {
            string dialogs = (string)typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("GetValue", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)
                .Invoke(null, new object[] { "FileDialog", "LastFolder" });
            File.WriteAllText(Path.Combine(dialogs, "aerial.png"), "");
            ScriptEditor editor = NewScript(main, inp, out string name);
            editor.Editor.Text = "# name: " + name + "\r\n# description: Old\r\n# tags: one\r\n" + PyInterpreter.IronPython.ToTagLine() + "print('sum is', 6 * 7)\r\n" + union + patterns + picker + orifice + "raise ValueError('boom')\r\n";
            FormScripts scripts = Scripts(main);
            // Properties…: a new description and tags change only those header lines.
            MainWindow.Call(scripts, "undoCommand_Click", null, null);
            header = editor.Editor.Text.Replace("\r", "").Replace(name, "NAME");
            MainWindow.Call(scripts, "runCommand_Click", null, null);
            for (int i = 0; i < 100 && messages.Count < 2; i++) MainWindow.Pump(100);
            output = Output(scripts).Text;
            exported = File.Exists(exported) ? File.ReadAllText(exported) : null;
            main.SaveProject(); // saved, else closing asks
            File.Delete(ScriptBase.GetScriptPath(name));
        }, onDialog: form =>
        {
            // The IronPython notice and the script's error box, each closed as read.
            if (form is FormMessage) { messages.Add(MainWindow.Texts(form)); form.Close(); return true; }
            // The picker's button opens the file box, whose listed files are read before it closes.
            if (form.Text == "Pick an image" && form.Tag == null)
            {
                form.Tag = "picking";
                CaptionTextBox box = Descendants(form).OfType<CaptionTextBox>().First();
                HighlightableButton browse = Descendants(form).OfType<HighlightableButton>().First(b => b.Parent == box.Parent && b.Left >= box.Right);
                form.BeginInvoke(new Action(() => MainWindow.Call(browse, "OnClick", EventArgs.Empty)));
                return true;
            }
            if (form.GetType().FullName.Contains("CommonDialog") && Descendants(form).OfType<ListView>().Any())
            {
                listed.AddRange(Descendants(form).OfType<ListView>().SelectMany(v => v.Items.Cast<ListViewItem>()).Select(i => i.Text));
                return false;
            }
            // Left open until its file box has been read (or for five seconds), then closed.
            if (form.Text == "Pick an image") return picks++ < 25 && listed.Count == 0;
            if (form is FormProperties)
            {
                if (header != null) return true;
                header = "";
                ((Control)typeof(FormProperties).GetField("txtDesc", Any).GetValue(form)).Text = "New text";
                ((Control)typeof(FormProperties).GetField("txtTags", Any).GetValue(form)).Text = "alpha, beta";
                form.BeginInvoke(new Action(() => MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty)));
                return true;
            }
            return TakeNewScriptName(form);
        });
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.Equal("# name: NAME\n# description: New text\n# tags: alpha, beta\n" + PyInterpreter.IronPython.ToTagLine().Replace("\r", "") +
            "print('sum is', 6 * 7)\n" + union.Replace("\r", "") + patterns.Replace("\r", "") + picker.Replace("\r", "") + orifice.Replace("\r", "") + "raise ValueError('boom')\n", header);
        Assert.Contains("sum is 42", output);
        Assert.Contains("area is 2.0", output);
        Assert.Contains("patterns [1.0, 2.0] ['1', '1', '1', '1', '1', '1', '1']", output);
        Assert.Contains(messages, m => m.Contains("ValueError") && m.Contains("boom"));
        Assert.Contains("aerial.png", listed);
        Assert.Matches(@"OR1\s+J1\s+O1\s+SIDE", exported);
    }

    [Fact]
    public void PackagedScriptProjectImportsBackListedOnce()
    {
        var listed = new List<string>();
        int closes = 0, waits = 0;
        string unlisted = null;
        bool named = false, packing = false;
        string name = "t40_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string pyi = Path.Combine(Path.GetTempPath(), name + ".pyi");
        string inp = MainWindow.WriteInput("script-pack");
        foreach (string script in new[] { "a", "b" }) File.WriteAllText(pyi.Replace(".pyi", script + ".py"), "print('" + script + "')\r\n");
        MainWindow.Run(main =>
        {
            main.OpenProject(inp);
            main.scriptsTab.Activate();
            MainWindow.Pump(500);
            FormScripts scripts = Scripts(main);
            var tree = (TreeView)typeof(CodeExplorer).GetField("treeFiles", Any).GetValue(typeof(FormScripts).GetField("codeExplorer", Any).GetValue(scripts));
            // The new-project command (its name typed at the prompt), then the package command on the project.
            MainWindow.Call(scripts, "newCommand_Click", null, null);
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == name);
            MainWindow.Call(scripts, "redoCommand_Click", null, null);
            // A script of its own: the package command on its editor, with the project's scripts added
            // from the dialog's explorer, twice (the second time they are listed as saved, with .py).
            tree.SelectedNode = null;
            pendingName = name + "s";
            MainWindow.Call(scripts, "newScriptCommand_Click", null, null);
            for (int i = 0; i < 100 && scripts.CurrentEditor?.File?.Name != name + "s"; i++) MainWindow.Pump(100);
            Assert.Equal(name + "s", scripts.CurrentEditor?.File?.Name);
            tree.SelectedNode = null;
            // The dialog's explorer fills in after an await, whose rest Mono's WindowsFormsSynchronizationContext
            // posts to the process's first UI thread (an earlier test's, gone): it is posted to this one, and no
            // control made meanwhile puts Mono's context back.
            SynchronizationContext context = SynchronizationContext.Current;
            bool autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(new ControlContext(main));
            try
            {
                MainWindow.Call(scripts, "redoCommand_Click", null, null);
                MainWindow.Call(scripts, "redoCommand_Click", null, null);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                WindowsFormsSynchronizationContext.AutoInstall = autoInstall;
            }
            File.Delete(ScriptBase.GetScriptPath(name + "s"));
            // Removed from disk, then imported back from the package by the import command.
            string folder = Path.Combine(ScriptBase.ScriptFolder, name);
            Directory.Delete(folder, true);
            // As a user sees it go before importing: the explorer drops the deleted files (its watcher's
            // events, handled after an import in the same turn, would drop the imported ones).
            for (int i = 0; i < 50 && tree.Nodes.Cast<TreeNode>().Any(n => n.Text == name && n.Nodes.Count > 0); i++) MainWindow.Pump(100);
            // The package and two scripts are picked in its dialog; the scripts go into the selected project.
            MainWindow.Call(scripts, "importCommand_Click", null, null);
            MainWindow.Pump(1500);
            foreach (TreeNode node in tree.Nodes)
                listed.Add(node.Text + "(" + string.Join(",", node.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t)) + ")");
            Directory.Delete(folder, true);
        }, onDialog: form =>
        {
            if (MainWindow.ChooseFile(form, "\"" + pyi + "\" \"" + pyi.Replace(".pyi", "a.py") + "\" \"" + pyi.Replace(".pyi", "b.py") + "\"")) return true;
            if (form is FormInput)
            {
                if (named) return true;
                named = true;
                ((Control)typeof(FormInput).GetField("txtValue", Any).GetValue(form)).Text = name;
                form.BeginInvoke(new Action(() => MainWindow.Call(form, "btnOK_Click", null, EventArgs.Empty)));
                return true;
            }
            if (TakeNewScriptName(form)) return true;
            if (!(form is FormCreatePYI)) return false;
            if (((FormCreatePYI)form).Project == null)
            {
                var explorer = typeof(FormCreatePYI).GetField("codeExplorer", Any).GetValue(form);
                var files = (TreeView)typeof(CodeExplorer).GetField("treeFiles", Any).GetValue(explorer);
                TreeNode project = files.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == name);
                // Waited for while its explorer fills in, for at most 15 seconds each; then closed, failing the test.
                if (!form.Visible || project == null)
                {
                    if (unlisted == null && ++waits < 75) return true;
                    unlisted = unlisted ?? "the package dialog's explorer did not list the project " + name + " within 15 s; it lists: " +
                        string.Join(", ", files.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    return false;
                }
                waits = 0;
                // Closing keeps the lists (an error box fails the test); a dialog its close left open is emptied and closed.
                if (form.Tag != null) { ((ThemedListBox)typeof(FormCreatePYI).GetField("lstScripts", Any).GetValue(form)).Items.Clear(); form.BeginInvoke(new Action(form.Close)); return true; }
                form.Tag = "added";
                files.SelectedNode = project;
                MainWindow.Call(form, "btnAddScript_Click", null, EventArgs.Empty);
                form.BeginInvoke(new Action(form.Close));
                closes++;
                return true;
            }
            if (form.Visible && !packing)
            {
                packing = true;
                ((Control)typeof(FormCreatePYI).GetField("txtPath", Any).GetValue(form)).Text = pyi;
                form.BeginInvoke(new Action(() => MainWindow.Call(form, "btnCreate_Click", null, EventArgs.Empty)));
            }
            return true;
        });
        foreach (string file in new[] { pyi, pyi.Replace(".pyi", "a.py"), pyi.Replace(".pyi", "b.py") }) File.Delete(file);
        Directory.Delete(Path.GetDirectoryName(inp), true);
        Assert.True(unlisted == null, unlisted);
        Assert.Equal(2, closes);
        Assert.Equal(new[] { name + "(__init__," + name + "," + name + "a," + name + "b)" }, listed.Where(n => n.Contains(name) || n.StartsWith("__init__")));
    }

    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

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
        MainWindow.Call(scripts, "newScriptCommand_Click", null, null);
        for (int i = 0; i < 30 && scripts.CurrentEditor == null; i++) MainWindow.Pump(100);
        return scripts.CurrentEditor;
    }

    private static FormScripts Scripts(FormMain main) =>
        (FormScripts)typeof(FormMain).GetField("scriptsForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);

    private static Control Output(FormScripts scripts) =>
        ((PanelOutput)typeof(FormScripts).GetField("pnlOutputHeader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scripts)).Output;

    /// <summary>
    /// Posts to a control's thread. Mono's WindowsFormsSynchronizationContext posts to the first UI
    /// thread of the process, which is an earlier test's.
    /// </summary>
    private sealed class ControlContext : SynchronizationContext
    {
        private readonly Control control;

        internal ControlContext(Control control) { this.control = control; }

        public override void Post(SendOrPostCallback d, object state) => control.BeginInvoke(d, state);
    }

    private static IEnumerable<Control> Descendants(Control control) =>
        control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));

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
