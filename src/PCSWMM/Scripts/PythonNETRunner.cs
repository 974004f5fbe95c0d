/*
 * Runs Python scripts and a JupyterLab kernel inside this process through Python.NET, using one
 * embedded engine that is initialized once and shared. Before each run, init points PATH,
 * PYTHONHOME and the engine DLL at the chosen interpreter. SetVirtualEnv then drops cached modules
 * tied to the previous interpreter or the script folder and rebuilds sys.path. A fresh scope gets
 * pcpy and the runner (as py), the code is compiled and executed, and releaseMemory deletes the
 * script's globals and collects garbage. The static lastInterpreter, the sysModules snapshot and
 * the saved PATH carry state from one run to the next.
 */
using Python.Runtime;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Instances hold only the output writer and the pcpy object; engine state, the module snapshot
    /// and the previous interpreter are static and shared by every instance.
    /// </summary>
    internal class PythonNETRunner
    {
        internal const string PYTHONHOME = "PYTHONHOME";
        private static string _key_PythonTagOld;

        /// <summary>
        /// Chosen on first access from FormMain.FilledOptionEnabled and cached, so a later change
        /// of that flag no longer alters the returned tag.
        /// </summary>
        internal static string Key_PythonTagOld
        {
            get
            {
                if (_key_PythonTagOld == null)
                {
                    if (FormMain.FilledOptionEnabled)
                        _key_PythonTagOld = "#Interpreter64:";
                    else
                        _key_PythonTagOld = "#Interpreter32:";

                }
                return _key_PythonTagOld;
            }
        }

        internal static string Key_PythonTag
        {
            get
            {
                return "# interpreter: ";
            }
        }

        internal const string Txt_Lib = "Lib";
        internal const string Txt_DLLs = "DLLs";
        private const string activate = @"Scripts\activate";
        private const string deactivate = @"Scripts\deactivate";

        /// <summary>
        /// Destination for Write; when it is null, output is dropped.
        /// </summary>
        private TextWriter _output;
        private PCSWMMpy _pcpy;
        /// <summary>
        /// Set only after this class has initialized the engine, so Shutdown ends thread allowance
        /// only for a state it began.
        /// </summary>
        internal static bool NeedShutdown;
        /// <summary>
        /// Thread state returned by BeginAllowThreads, kept so Shutdown can pass it back to
        /// EndAllowThreads.
        /// </summary>
        private static IntPtr m_threadState;
        /// <summary>
        /// PATH as it was before the first run, so each run prepends a single interpreter folder
        /// instead of stacking them.
        /// </summary>
        private static string m_Path;
        /// <summary>
        /// Public and dynamic so the scripts run with the runner as py can reach them;
        /// restoreOutput acts only while oldOut is non-null.
        /// </summary>
        public dynamic oldOut;
        public dynamic oldErr;
        private const string site_package = @"lib\site-packages";
        /// <summary>
        /// Interpreter of the most recent run, recorded even when that run failed, and used to
        /// decide which cached modules and sys.path entries to drop next time.
        /// </summary>
        private static PyInterpreter lastInterpreter;
        /// <summary>
        /// Names of the modules loaded when SetVirtualEnv first ran; removeModules never pops
        /// these.
        /// </summary>
        private static Dictionary<string, int> sysModules;

        internal PythonNETRunner(TextWriter _output,PCSWMMpy pcpy)
        {
            this._output = _output;
            this._pcpy = pcpy;
        }

        /// <summary>
        /// Does nothing unless this class itself initialized the engine.
        /// </summary>
        internal static void Shutdown()
        {
            if (NeedShutdown)
                PythonEngine.EndAllowThreads(m_threadState);
        }

        private void init(PyInterpreter interpreter)
        {
            // Paths and the DLL are set before the IsInitialized check, because Runtime.PythonDLL
            // must be chosen before PythonEngine.Initialize loads it.
            setPythonNetPaths(interpreter);

            if (!PythonEngine.IsInitialized)
            {
                PythonEngine.Initialize();
                // Releases the GIL held by the initializing thread, so later Py.GIL() calls on any
                // thread, such as the Jupyter background thread, can acquire it.
                m_threadState = PythonEngine.BeginAllowThreads();
                NeedShutdown = true;
            }
        }

        /// <summary>
        /// Treats the text before the first backslash as a project subfolder of
        /// ScriptBase.ScriptFolder: "Proj\run.py" yields ScriptFolder\Proj, while "run.py" (index
        /// -1) or "\run.py" (index 0) yields null.
        /// </summary>
        internal static void GetProjectFoler(string scriptName, out string subfolder)
        {
            var indx = scriptName.IndexOf("\\");
            if (indx > 0)
            {
                subfolder = Path.Combine(ScriptBase.ScriptFolder, scriptName.Substring(0, indx));
            }
            else
                subfolder = null;
        }

        internal void StartJupyter(Action<PyInterpreter> before_run = null, Action run_lab=null)
        {
            // Resets the kernel_started environment variable to "False" before the kernel thread
            // starts, so any reader of it sees "False" until it is changed.
            Environment.SetEnvironmentVariable("kernel_started", "False");
            AppContext.MainForm.SetProgressBar(StringTable.GetLocalizedString("10758"), 88);

            // The kernel runs on a background thread, so the caller returns at once and the thread
            // does not keep the process alive at exit.
            Thread _thread = new Thread(delegate ()
            {
                startJupyterKernel(before_run, run_lab);

            });
            _thread.Name = "Python_Exec_JupyterKernel";

            _thread.IsBackground = true;
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }

        /// <summary>
        /// Throws only when the engine is already loaded with a DLL other than python310.dll
        /// (compared in lower case); before initialization, any interpreter passes.
        /// </summary>
        internal static void CheckPythonVersionForJupyter()
        {
            if (PythonEngine.IsInitialized)
            {
                string fileName = Runtime.PythonDLL?.ToLower();
                if (fileName != null && fileName != "python310.dll")
                    throw new PythonVersionException();
            }

        }

        /// <summary>
        /// Always uses the default interpreter, whatever interpreter earlier runs used.
        /// </summary>
        private void startJupyterKernel(Action<PyInterpreter> before_run = null, Action run_lab=null)
        {
            var  interpreter = DefaultPythonInterpreter.GetInstance();

            try
            {
                // Checked before init so a mismatched, already loaded engine is rejected before
                // the environment variables are changed.
                CheckPythonVersionForJupyter();

                init(interpreter);

                using (Py.GIL())
                using (PyModule scope = Py.CreateScope("JupyterLab"))
                {
                    SetVirtualEnv(scope, interpreter,null);
                    SetGlobalpcpy(scope, _pcpy.ToPython());

                    before_run?.Invoke(interpreter);

                    _pcpy.SetCPython(scope);
                    StartJupyter(scope, this,run_lab);
                }
            }
            finally
            {
                // Recorded in finally so the next SetVirtualEnv cleans up after this interpreter
                // even when startup threw.
                lastInterpreter = interpreter;
            }
        }

        /// <summary>
        /// Exposes tool, notebook and executable locations to the kernel code as scope variables,
        /// and puts the notebook root first on sys.path so modules there are imported first.
        /// </summary>
        static void setLabPath(PyModule scope)
        {
            scope.Set("pcswmm_tools", DefaultPythonInterpreter.GetPythonRootFolder());
            scope.Set("jupyterlab_rootfolder", DefaultPythonInterpreter.GetNotebooksRootFolder());
            scope.Set("jupyterlab_exe", DefaultPythonInterpreter.GetInstance().GetJupyterLabExePath());

            dynamic sys = Py.Import("sys");
            sys.path.insert(0, DefaultPythonInterpreter.GetNotebooksRootFolder());
        }

        /// <summary>
        /// Re-entering Py.GIL() is allowed when the caller already holds it, as startJupyterKernel
        /// does.
        /// </summary>
        internal static void StartJupyter(PyModule scope, PythonNETRunner runner, Action run_lab = null)
        {
            using (Py.GIL())
            {
                setLabPath(scope);

                // run_lab is handed to the kernel code only when given; otherwise the name is left
                // unset in the scope.
                if (run_lab != null)
                    scope.Set("run_lab", run_lab);

                string filePath = ScriptBase.GetScriptPath("JupyterLab");
                scope.Set("__name__", "__main__");
                scope.Set("__file__", filePath);
                runner.redirectPythonNetPrint(scope);

                // The embedded resource is compiled under the lower-cased JupyterLab script path,
                // so tracebacks point at that file.
                PyObject compiledObject =
                    PythonEngine.Compile(Resources.jupyterKernel, filePath.ToLower(), RunFlagType.File);
                scope.Execute(compiledObject);

                // Called with a null runner, so output is not restored here.
                releaseMemory(scope,null);
            }
        }

        public void Run(PyInterpreter interpreter, string scriptName, TPythonBuiltinDebugger builtinDebugger)
        {
            var filepath = ScriptBase.GetScriptPath(scriptName);
            this.Run(interpreter, scriptName, filepath, builtinDebugger);
        }

        /// <summary>
        /// A null interpreter returns silently without initializing the engine or changing
        /// lastInterpreter.
        /// </summary>
        public void Run(PyInterpreter interpreter, string scriptName, string filepath, TPythonBuiltinDebugger builtinDebugger, bool needReleaseMemory=true)
        {
            if (interpreter == null)
                return;

            try
            {
                init(interpreter);

                using (Py.GIL())
                {
                    GetProjectFoler(scriptName, out string subfolder);

                    using (PyModule scope = Py.CreateScope(scriptName))
                    {
                        SetVirtualEnv(scope, interpreter, subfolder);

                        SetGlobalpcpy(scope, _pcpy.ToPython());
                        redirectPythonNetPrint(scope);

                        // The debugger's output goes through this runner's Write, so it ends up in
                        // the same writer as the script's redirected output.
                        if (builtinDebugger != null)
                        {
                            builtinDebugger.Write = this.Write;
                            builtinDebugger.SetTrace(scope, scriptName);
                        }

                        scope.Set("__name__", "__main__");
                        scope.Set("__file__", filepath);

                        // Called after __name__ and __file__ are set and before the code runs.
                        _pcpy.SetCPython(scope);

                        if (PybFile.Instance.IsPyb(scriptName))
                        {
                            PybFile.Instance.ExecCPython(filepath, scope);
                        }
                        else
                        {
                            // A line break is appended so the file always ends in a terminated
                            // line before it is compiled in file mode.
                            string code = File.ReadAllText(filepath) + "\r\n";
                            PyObject compiledObject =
                                PythonEngine.Compile(code, filepath.ToLower(), RunFlagType.File);
                            scope.Execute(compiledObject);
                        }

                        // If the script left a non-modal form open, its globals must outlive this
                        // call, so cleanup is deferred until that form closes.
                        var form = PyForm.LastForm;
                        if (form != null && !form.IsDisposed && !form.Modal)
                        {
                            needReleaseMemory = false;

                            // The handler runs after the using block has ended, so it takes the
                            // GIL again and opens a new scope named after the script to release.
                            form.FormClosed += (object sender, FormClosedEventArgs e) =>
                            {
                                using (Py.GIL())
                                using (PyModule pyModule = Py.CreateScope(scriptName))
                                {
                                    releaseMemory(pyModule,this);
                                }
                            };
                        }
                        // Also false when the caller passed needReleaseMemory = false, which
                        // leaves the script's globals alive.
                        if (needReleaseMemory)
                        {
                            releaseMemory(scope, this);
                        }
                    }
                }

            }
            finally
            {
                lastInterpreter = interpreter;
            }
        }

        /// <summary>
        /// Runs the getGlobals_py resource with a StringBuilder as ___globals to collect cleanup
        /// code, then executes that code together with a garbage collection; every exception is
        /// swallowed, so cleanup failures never reach the caller.
        /// </summary>
        private static void releaseMemory(PyModule pyModule, PythonNETRunner pythonNETRunner)
        {
            // Null-conditional, so the Jupyter path, which passes no runner, skips restoring
            // output.
            pythonNETRunner?.restoreOutput(pyModule);

            StringBuilder sb = new StringBuilder();

            try
            {
                pyModule.Set("___globals", sb);
                pyModule.Set("scriptFolder", ScriptBase.ScriptFolder);
                pyModule.Exec(Resources.getGlobals_py);

                sb.AppendLine("\r\ngc.collect()\r\ndel gc\r\n");

                string code = sb.ToString();
                // Every "del py" line is removed, so the py variable stays defined in the scope.
                string testStr = "del py\r\n";
                if (code.IndexOf(testStr) > 0)
                {
                    code = code.Replace(testStr, string.Empty);
                }
                code = "import gc\r\n" + code;
                pyModule.Exec(code);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Entry point for Python-side output and for the built-in debugger; silently ignores
        /// messages when no writer is set.
        /// </summary>
        public void Write(string msg)
        {
            TextWriter writer = this._output;
            if (writer != null)
            {
                writer.Write(msg);
            }
        }


        private void redirectPythonNetPrint(PyModule scope)
        {
            // Binds this runner to py before the redirect resource runs, so that code can call
            // Write and set oldOut and oldErr.
            scope.Set("py", this.ToPython());
            PyObject compiledObject =
                    PythonEngine.Compile(Resources.redirectPython, "pc_out", RunFlagType.File);
            scope.Execute(compiledObject);
        }


        /// <summary>
        /// Runs the restore resource only while oldOut is set, then clears both fields, so repeated
        /// calls do nothing; errors are swallowed.
        /// </summary>
        private void restoreOutput(PyModule scope)
        {
            try
            {

                if (oldOut != null)
                {

                    scope.Set("py", this.ToPython());
                    PyObject compiledObject =
                        PythonEngine.Compile(Resources.restoreSysOutput, "pc_out", RunFlagType.File);
                    scope.Execute(compiledObject);
                    oldErr = null;
                    oldOut = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns without acting before the engine exists, because Py.GIL() needs an initialized
        /// engine.
        /// </summary>
        internal void RestoreOutput()
        {
            if (!PythonEngine.IsInitialized)
                return;

            using (Py.GIL())
            using (PyModule scope = Py.CreateScope())
            {
                restoreOutput(scope);
            }
        }

        /// <summary>
        /// Writing pcpy into __builtins__ makes it visible in every module, including ones the
        /// script imports, not only in this scope.
        /// </summary>
        internal static void SetGlobalpcpy(PyModule scope, PyObject pcpy)
        {
            scope.Set("pcpy", pcpy);
            string code = "# set pcpy so it is also available in calling scripts\r\n__builtins__.__setitem__('pcpy', pcpy)\r\n";
            scope.Exec(code);

        }

        /// <summary>
        /// Example: with an original PATH of X, interpreter C:\A gives "C:\A;X" and a later C:\B
        /// gives "C:\B;X". Virtual interpreters use BaseFolder for both PATH and PYTHONHOME.
        /// </summary>
        private void setPythonNetPaths(PyInterpreter interpreter)
        {

            if (m_Path == null)
                m_Path = Environment.GetEnvironmentVariable("PATH");

            string newBase;
            if (interpreter.IsVirtual)
                newBase = interpreter.BaseFolder;
            else
                newBase = interpreter.Folder;

            Environment.SetEnvironmentVariable("PATH", newBase + ";" + m_Path, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable(PYTHONHOME, newBase, EnvironmentVariableTarget.Process);

            // The DLL can be switched only while the engine is not yet initialized; asking for a
            // different DLL afterwards throws PythonVersionException.
            if (Runtime.PythonDLL == null)
            {
                Runtime.PythonDLL = interpreter.DllFilename;
            }
            else if (Runtime.PythonDLL != interpreter.DllFilename)
            {
                if (PythonEngine.IsInitialized)
                    throw new PythonVersionException();
                else
                    Runtime.PythonDLL = interpreter.DllFilename;
            }
        }

        /// <summary>
        /// The module snapshot is taken on the first call, before any script run has imported
        /// anything through this class; old modules are removed before sys.path is rebuilt.
        /// </summary>
        internal void SetVirtualEnv(PyModule scope, PyInterpreter interpreter, string subfolder)
        {
            if (sysModules == null)
                loadSysModules();

            var pypath = GetPythonPath(scope);

            removeOldModules(interpreter, pypath);

            setVirtualEnvPaths(interpreter, pypath, subfolder);

        }


        /// <summary>
        /// Rebuilds sys.path from its current entries; with an empty current path it returns
        /// without changing anything.
        /// </summary>
        private void setVirtualEnvPaths(PyInterpreter interpreter, List<string> pypath, string subfolder)
        {
            if (pypath.Count == 0)
                return;

            var  newPaths = new List<string>();
            newPaths.AddRange(pypath);
            // site-packages is redirected to interpreter.Folder, which for a virtual environment
            // is the environment itself rather than its base.
            string newPath = interpreter.Folder;
            string[] folderToCheck = new string[] { site_package };

            // Only the first entry with each suffix is replaced: with Folder C:\New,
            // C:\Old\lib\site-packages becomes C:\New\lib\site-packages.
            for (int i = 0; i < folderToCheck.Length; i++)
            {
                for (int j = 0; j < newPaths.Count; j++)
                {
                    if (newPaths[j].EndsWith(folderToCheck[i], StringComparison.OrdinalIgnoreCase))
                    {
                        newPaths[j] = Path.Combine(newPath, folderToCheck[i]);
                        break;
                    }
                }
            }
            // Drops the previous interpreter's root folder; only an exact string match is removed.
            if (lastInterpreter != null)
            {
                string lastPath;
                if (lastInterpreter.IsVirtual)
                    lastPath = lastInterpreter.BaseFolder;
                else
                    lastPath = lastInterpreter.Folder;

                if (newPaths.Contains(lastPath))
                    newPaths.Remove(lastPath);
            }

            if (interpreter.IsVirtual)
                newPath = interpreter.BaseFolder;
            else
                newPath = interpreter.Folder;

            #region newPaths

            // Lib, DLLs and the zip archive are redirected to the base folder, for example
            // C:\Old\Lib becomes C:\Base\Lib.
            folderToCheck = new string[] { Txt_Lib, Txt_DLLs, interpreter.ZipFileName };

            for (int i = 0; i < folderToCheck.Length; i++)
            {
                for (int j = 0; j < newPaths.Count; j++)
                {
                    if (newPaths[j].EndsWith(folderToCheck[i], StringComparison.OrdinalIgnoreCase))
                    {
                        newPaths[j] = Path.Combine(newPath, folderToCheck[i]);
                        break;
                    }
                }
            }

            // The interpreter root is added in front only if it is not already listed.
            if (!newPaths.Contains(newPath))
                newPaths.Insert(0, newPath);

            #endregion

            #region add Python310\python310.zip folder to path begin

            // The zip is moved to the front: an existing exact match is removed, and the zip is
            // inserted at index 0 whether or not it was present.
            folderToCheck = new string[] { FormMain.Zipfile_PythonOfficial310 };

            for (int i = 0; i < folderToCheck.Length; i++)
            {
                for (int j = 0; j < newPaths.Count; j++)
                {
                    if (newPaths[j].Equals(folderToCheck[i], StringComparison.OrdinalIgnoreCase))
                    {
                        newPaths.RemoveAt(j);
                        break;
                    }
                }
                newPaths.Insert(0, folderToCheck[i]);
            }

            #endregion

            // Iterates backwards so RemoveAt does not shift entries still to be visited; this
            // strips every entry under the script folder before a single copy is added at the
            // front.
            for (int i = newPaths.Count - 1; i >= 0; i--)
            {
                if (newPaths[i].StartsWith(ScriptBase.ScriptFolder, StringComparison.OrdinalIgnoreCase))
                {
                    newPaths.RemoveAt(i);
                }
            }

            newPaths.Insert(0, ScriptBase.ScriptFolder);

            // The final order is the project subfolder (only when it lies under the script
            // folder), ScriptFolder, the official zip, and then the rest.
            if (!string.IsNullOrEmpty(subfolder))
            {
                if (subfolder.StartsWith(ScriptBase.ScriptFolder, StringComparison.OrdinalIgnoreCase))
                    newPaths.Insert(0, subfolder);
            }

            dynamic sys = Py.Import("sys");
            // sys.path is cleared and refilled in place; null entries are skipped, and an append
            // failure is printed to the console without stopping the loop.
            sys.path.clear();
            for (int i = 0; i < newPaths.Count; i++)
            {
                try
                {
                    if (newPaths[i] != null)
                        sys.path.append(newPaths[i]);
                }
                catch (Exception ex)
                {
                    Console.WriteLine( ex.Message);
                }
            }
        }

        /// <summary>
        /// Records the module names present at the time of the call; duplicate names are skipped.
        /// </summary>
        private static void loadSysModules()
        {
            dynamic sys = Py.Import("sys");

            sysModules = new Dictionary<string, int>();
            foreach (var p in sys.modules)
            {
                string key = p.ToString();
                if (!sysModules.ContainsKey(key))
                {
                    sysModules.Add(key, 8);
                }
            }
        }

        /// <summary>
        /// Pops modules loaded from folder\lib\site-packages; a null or empty folder does nothing.
        /// </summary>
        private static void restoreSystemModules(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return;

            folder = Path.Combine(folder, site_package);

            removeModules(folder);
        }

        /// <summary>
        /// Pops every module that is not in the snapshot, whose name does not start with an
        /// underscore, and whose __file__ begins with folder. Because the module is gone from
        /// sys.modules, the next import loads it again from disk.
        /// </summary>
        private static void removeModules(string folder)
        {
            Dictionary<string, int> modules = new Dictionary<string, int>();

            using (Py.GIL())
            {
                string path;
                dynamic sys = Py.Import("sys");

                // Names are collected first and popped only after the loop, because changing the
                // dictionary while iterating its keys view raises an error in Python.
                foreach (string key in sys.modules.keys())
                {
                    if (!sysModules.ContainsKey(key))
                    {
                        if (key[0] != '_')
                        {
                            var res = sys.modules[key];

                            if (res.HasAttr("__file__"))
                            {
                                path = res.__file__;

                                if (path != null)
                                {
                                    if (!modules.ContainsKey(key) && path.StartsWith(folder))
                                    {
                                        modules.Add(key, 8);
                                    }
                                }
                            }
                        }
                    }
                }

                if (modules.Count > 0)
                {
                    foreach (string m in modules.Keys)
                    {
                        sys.modules.pop(m);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when a previous interpreter exists and sys.path is not empty. Folders are
        /// compared after trimming, so C:\Py\ and C:\Py count as equal.
        /// </summary>
        private void removeOldModules(PyInterpreter interpreter, List<string> pypath)
        {
            if (lastInterpreter == null)
                return;

            if (pypath.Count == 0)
                return;

            string oldFolder = TrimTrailingSeparator(lastInterpreter.Python38Folder);

            string oldBaseFolder = TrimTrailingSeparator(lastInterpreter.Folder);

            string folder = TrimTrailingSeparator(interpreter.Python38Folder);

            string baseFolder = TrimTrailingSeparator(interpreter.Folder);

            if (folder != oldFolder)
            {
                restoreSystemModules(oldFolder);
                // Also pops modules under the old folder outside site-packages, then swaps the old
                // folder for the new one wherever it appears in PATH.
                removeModules(oldFolder);

                string envPath = Environment.GetEnvironmentVariable("PATH");

                if (envPath != null && envPath.IndexOf(oldFolder) >= 0)
                {
                    envPath = envPath.Replace(oldFolder, folder);
                    Environment.SetEnvironmentVariable("PATH", envPath, EnvironmentVariableTarget.Process);
                }

            }

            if (baseFolder != oldBaseFolder)
            {
                restoreSystemModules(oldBaseFolder);
            }

            // Always runs, so modules imported from the script folder are loaded again from disk
            // on the next run.
            removeModules(ScriptBase.ScriptFolder);

        }

        /// <summary>
        /// Trims whitespace and removes at most one trailing backslash: " C:\Py\ " becomes "C:\Py"
        /// and "C:\Py\\" becomes "C:\Py\"; null is returned as null.
        /// </summary>
        internal static string TrimTrailingSeparator(string path)
        {
            if (path != null)
            {
                path = path.Trim();

                if (path.EndsWith("\\"))
                    path = path.Substring(0, path.Length - 1);
            }

            return path;
        }

        /// <summary>
        /// Returns an empty list before the engine is initialized, which makes the callers above
        /// skip module cleanup and the rebuild of sys.path.
        /// </summary>
        internal static List<string> GetPythonPath(PyModule scope)
        {
            List<string> pypath = new List<string>();

            if (!PythonEngine.IsInitialized)
                return pypath;

            #region get property PyObject
            Type t = null;
            var t0 = typeof(Runtime);
            Runtime runtime = new Runtime();
            // Reads sys.path through non-public members of Runtime, found by name: the list
            // object, its size, then each item converted to a managed string, skipping nulls.
            object pysys = AppHelpers.InvokeNonPublicMethod(t0, runtime, "PySys_GetObject", new object[] { "path" }, true, null);

            int size = AppHelpers.ToIntOrZero(AppHelpers.InvokeNonPublicMethod(t0, runtime, "PyList_Size", new object[] { pysys }, true, null));

            for (int i = 0; i < size; i++)
            {
                object item = AppHelpers.InvokeNonPublicMethod(t0, runtime, "PyList_GetItem", new object[] { pysys, i }, true, null);
                if (t == null)
                    t = item.GetType();

                item = AppHelpers.InvokeNonPublicMethod(t, item, "DangerousGetAddress", new object[0], true, null);

                var str = (string)AppHelpers.InvokeNonPublicMethod(t0, runtime, "GetManagedString", new object[] { item }, true, null);
                if (str != null)
                    pypath.Add(str);
            }
            // Falls back to a Python loop that appends each entry to this .NET list only when the
            // first pass found nothing.
            if (pypath.Count > 0)
                return pypath;

            #endregion

            scope.Set("pypath", pypath);

            string code = "\r\nimport sys\r\nfor p in sys.path:\r\n    pypath.Add(p)\r\n";

            PyObject compiledObject =
                PythonEngine.Compile(code, "",
                RunFlagType.File);

            scope.Execute(compiledObject);
            // The temporary pypath variable is removed so it does not stay in the script's scope.
            scope.Remove("pypath");
            return pypath;
        }
    }
}
