using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Starts the main window as Startup2.Main does once the licence check has passed: the program's
/// folder as the build leaves it, the start's setup calls, FormMain, the command line applied and
/// Application.Run on the test's own UI thread. The test's work runs on that thread once the window
/// is shown; then the window is closed, which ends the message loop.
/// </summary>
internal static class MainWindow
{
    /// <summary>
    /// Runs <paramref name="whileShown"/> in the running main window. Modal dialogs are closed;
    /// the program's error box (FormMessage) fails the test unless <paramref name="onDialog"/> takes
    /// it (return true when the dialog was handled, and close it there if it should close).
    /// </summary>
    internal static void Run(Action<FormMain> whileShown, string[] args = null, Func<Form, bool> onDialog = null)
    {
        Display.Ensure();
        FormMain before = AppContext.MainForm;
        var errors = new List<string>();
        bool shown = false, closed = false;
        Exception failure = null;
        var ui = new Thread(() =>
        {
            SetProgramFolder();
            AppContext.ModalMessages = true; // messages are modal, as in the program (an earlier test may have set the "-rn" state)
            // Mono's file dialogs open in the folder the last one showed, which an earlier test may
            // have deleted; there they refuse any name. Each test starts them in an empty folder of its
            // own (a crowded one such as the temp folder makes their file list fail to paint).
            string dialogs = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dialogs-" + Guid.NewGuid().ToString("N"))).FullName;
            typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("SetValue", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)
                .Invoke(null, new object[] { "FileDialog", "LastFolder", dialogs });
            FormMain.DetectProcessBitness();
            Type startup = typeof(FormMain).Assembly.GetType("Startup2");
            foreach (string name in new[] { "InitializeApplication", "InitializeScaling", "InitializeMessageDefaults" })
                startup.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // The session setup Startup2.Main starts next in the background (culture, WGS 84, first-run runners).
            Type session = startup.GetNestedType("CultureInitializer", BindingFlags.NonPublic);
            object initializer = Activator.CreateInstance(session, true);
            session.GetField("culture").SetValue(initializer, Thread.CurrentThread.CurrentCulture);
            System.Threading.Tasks.Task.Run(() => session.GetMethod("InitializeSession", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(initializer, null));
            var watchdog = new System.Windows.Forms.Timer { Interval = 200 };
            // A throw inside a timer's tick would leave Mono's timers of this thread stopped: the
            // watchdog and the start record it as the test's failure instead.
            watchdog.Tick += (s, e) =>
            {
                foreach (Form open in OwnForms().Where(f => f.Modal || f is FormMessage).ToList())
                {
                    try
                    {
                        if (onDialog != null && onDialog(open)) continue;
                    }
                    catch (Exception ex) { failure = failure ?? ex; }
                    if (open is FormMessage) errors.Add(Texts(open));
                    try { open.Close(); } catch (Exception ex) { failure = failure ?? ex; }
                }
            };
            watchdog.Start();
            var arguments = new StartupArguments(args ?? new string[0]);
            var main = new FormMain(null);
            arguments.ApplyToMainForm(main);
            var start = new System.Windows.Forms.Timer { Interval = 1000 };
            // The test's work runs once the window is idle, as a user's command would: after the
            // window's own Shown handler (which opens the command line's file) has returned, and
            // not inside a dialog's loop.
            bool started = false;
            main.Shown += (s, e) => started = true;
            start.Tick += (s, e) =>
            {
                if (!started || OwnForms().Any(f => f.Modal)) return;
                start.Stop();
                shown = main.Visible;
                try { whileShown(main); } catch (Exception ex) { failure = ex; }
                try { main.Close(); } catch (Exception ex) { failure = failure ?? ex; }
                if (closed) return;
                // A refused close (a save prompt answered by the closing of dialogs, a busy window)
                // fails the test and ends the loop, so that the next test starts on its own.
                failure = failure ?? new Exception("the main window refused to close; open: " +
                    string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name)));
                Application.ExitThread();
            };
            main.FormClosed += (s, e) => closed = true;
            start.Start();
            Application.Run(main);
            watchdog.Dispose();
            start.Dispose();
            DisposeLeftWindows();
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        bool finished = ui.Join(TimeSpan.FromMinutes(4));
        AppContext.MainForm = before;
        if (!finished)
        {
            // A window left open on a stuck thread would hold up every later test: its windows are
            // closed from here, the last opened first, until its loop ends.
            string open = string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name));
            for (int i = 0; i < 100 && ui.IsAlive; i++)
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.InvokeRequired).Reverse().ToList())
                    try { form.BeginInvoke((Action)form.Close); } catch (Exception) { }
                ui.Join(300);
            }
            lock (Abandoned)
                Abandoned.UnionWith(Application.OpenForms.Cast<Form>());
            Assert.True(finished, "the main window did not open and close in time; open: " + open);
        }
        if (failure != null) throw new Exception(failure.Message, failure);
        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.True(shown && closed, $"shown={shown} closed={closed}");
    }

    /// <summary>
    /// Disposes the top-level windows this thread still holds once its main window has closed: under
    /// Mono a drop-down or a form never disposed keeps its X window, and thousands of them slow the
    /// X server for every later test.
    /// </summary>
    private static void DisposeLeftWindows()
    {
        var windows = (System.Collections.Hashtable)typeof(Control).Assembly.GetType("System.Windows.Forms.Hwnd")
            .GetField("windows", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        List<Control> left;
        lock (windows)
            left = windows.Values.Cast<object>().Select(h => Control.FromHandle((IntPtr)h.GetType().GetProperty("Handle").GetValue(h)))
                .Where(c => c != null && c.Parent == null && !c.IsDisposed && !c.InvokeRequired).Distinct().ToList();
        foreach (Control control in left)
            try { control.Dispose(); } catch (Exception) { }
    }

    /// <summary>The windows a stuck earlier test left open.</summary>
    private static readonly HashSet<Form> Abandoned = new HashSet<Form>();

    /// <summary>The open windows of this test (a stuck earlier test's are left out).</summary>
    private static IEnumerable<Form> OwnForms()
    {
        lock (Abandoned)
            return Application.OpenForms.Cast<Form>().Where(f => !Abandoned.Contains(f)).ToList();
    }

    /// <summary>As Startup2.Main does first: the program's folder, as the build leaves it.</summary>
    internal static void SetProgramFolder()
    {
        FormMain.WorkbookPath = typeof(FormMain).Assembly.Location;
        FormMain.string_60 = Path.GetDirectoryName(FormMain.WorkbookPath);
    }

    /// <summary>Lets the message loop run for <paramref name="ms"/> milliseconds.</summary>
    internal static void Pump(int ms)
    {
        for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < ms; Thread.Sleep(10))
            Application.DoEvents();
    }

    /// <summary>Calls a member of an object (public or not) by name, as its command or event would.</summary>
    internal static object Call(object target, string name, params object[] args)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        for (Type t = target as Type ?? target.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethods(flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
            if (m != null)
            {
                try { return m.Invoke(target is Type ? null : target, args); }
                catch (TargetInvocationException e) { throw e.InnerException; }
            }
        }
        throw new MissingMethodException(name);
    }

    /// <summary>Reads a field of an object (public or not, declared on its type or a base type).</summary>
    internal static object Field(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (f != null) return f.GetValue(target);
        }
        throw new MissingFieldException(name);
    }

    /// <summary>Writes a small stormwater input file (J1, O1, C1) into a new folder and returns its path.</summary>
    internal static string WriteInput(string name)
    {
        string folder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string inp = Path.Combine(folder, name + ".inp");
        File.WriteAllText(inp, "[TITLE]\r\nOpened\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 8 FREE NO\r\n\r\n" +
            "[CONDUITS]\r\nC1 J1 O1 50 0.013 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC1 CIRCULAR 0.5 0 0 0 1\r\n\r\n[COORDINATES]\r\nJ1 100 200\r\nO1 130 240\r\n");
        return inp;
    }

    /// <summary>
    /// In Mono's file dialog, types <paramref name="path"/> as its name and presses its button after the
    /// harness's tick. A dialog still open after that is left to the harness, which closes it. Answers
    /// whether the form was the file dialog.
    /// </summary>
    internal static bool ChooseFile(Form form, string path)
    {
        if (!form.GetType().FullName.Contains("CommonDialog") || Equals(form.Tag, path))
            return false;
        form.Tag = path;
        ComboBox name = Descendants(form).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
        name.Text = path;
        form.BeginInvoke((Action)form.AcceptButton.PerformClick);
        return true;
    }

    private static IEnumerable<Control> Descendants(Control control) =>
        control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));

    internal static string Texts(Control control)
    {
        string text = "";
        foreach (Control child in control.Controls)
            text += (string.IsNullOrEmpty(child.Text) ? "" : child.Text + " | ") + Texts(child);
        return text;
    }
}
