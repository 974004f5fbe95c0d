/*
 * Connects a Python script run under Python.NET to the script IDE for breakpoints, pausing and
 * variable inspection. SetTrace resets per-run state, exposes the debugger to the script scope as
 * "py", and runs an embedded tracer script. trace3 then receives each trace event with its file,
 * line and event name. It keeps call depth through the ScriptExec context and marks a pause when a
 * breakpoint or the context requires one. UI requests for variable values are wrapped as
 * TPyCommand objects and pushed into a static, lock-guarded queue. The command property hands them
 * out only while execution is paused, and TPyCommand.finish applies the results to tree nodes.
 * TypeHelper converts Python numbers and strings to .NET values.
 */
using Python.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    using static ScriptWatch;

    internal class TPythonBuiltinDebugger
    {
        /// <summary>
        /// Command codes stored in TPyCommand.CommandType and dispatched by its finish switch.
        /// </summary>
        internal const int cmd_getChildCount = 1;
        internal const int cmd_refreshNode = 2;
        internal const int cmd_setChild = 3;
        internal const int cmd_getTip = 4;
        /// <summary>
        /// Optional host window; it is only used through a null-conditional call, so it may stay
        /// unset.
        /// </summary>
        static internal IScriptHost IDE;

        public bool isquitting { get { return context.IsQuitting; } }
        public ScriptExec Context { get { return context; } }

        internal const string Redirect = "pc_out";
        internal string CurrentFile { get; private set; }
        internal int CurrentLine { get; private set; }

        private ScriptExec context;
        public Action<string> Write;
        /// <summary>
        /// Reset to null by SetTrace. While it is null, "call" events return at once without a
        /// breakpoint lookup.
        /// </summary>
        public dynamic botframe;
        public object traceState;
        private PyModule scope;
        private string scriptName;
        private string scriptPath;
        /// <summary>
        /// Line of the last event that caused a pause, and -1 after SetTrace. pause() sends this
        /// line, not CurrentLine, to the context.
        /// </summary>
        private int pauseLine;
        /// <summary>
        /// Caches the editor found for each traced file path, including null results, so GetScript
        /// runs once per path per run. Keys use the default case-sensitive comparer.
        /// </summary>
        private Dictionary<string, ScriptEditor> scripts;
        
        internal TPythonBuiltinDebugger(ScriptExec context)
        {
            // Variable names are compared ignoring case, so "Depth" and "depth" share one entry.
            variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            badVariables = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            this.context = context;
            TNameSpaceItem.Debugger = this;
            scripts = new Dictionary<string, ScriptEditor>();
        }
        public TNameSpaceItem Member(string name, string type, object value, bool isValueType, int level)
        {
            return new TNameSpaceItem(name, type, value, isValueType, level);
        }
        const string tracer = "pc_tracer";
        /// <summary>
        /// Must run before the script is executed. The two scope values are set before Execute so
        /// they already exist when the compiled tracer code runs. The command queue and the editor
        /// cache are emptied so nothing from a previous run carries over.
        /// </summary>
        internal void SetTrace(PyModule scope, string scriptName)
        {
            botframe = null;
            tracePythonNET = null;
            pauseLine = -1;
            isPause = false;
            this.scope = scope;
            this.scriptName = scriptName;
            commands.Clear();
            scripts.Clear();
            badVariables.Clear();
            scriptPath = ScriptBase.ScriptFolder.ToLower();
            scope.Set("py", this.ToPython());
            scope.Set("_checkDir_", ScriptBase.ScriptFolder.ToLower());
            // Compiling under the name pc_tracer makes frames from this code report that file
            // name, which trace3 compares against.
            PyObject namedCode = PythonEngine.Compile(Properties.Resources.builtin_Py, tracer, RunFlagType.File);
            scope.Execute(namedCode);
        }
        public bool isPause = false;

        public object tracePythonNET = null;

        public object trace3(string currentFile, int currentLine, string result)
        {
            try
            {
                // Ignores empty names, pseudo-files containing '<' such as "<string>", and any
                // file outside the script folder. The prefix test ignores case.
                if (string.IsNullOrEmpty(currentFile) || currentFile.IndexOf('<') >= 0 || !currentFile.StartsWith(scriptPath, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                // Position and isPause are updated before the event type is examined, so even call
                // and return events move CurrentFile and CurrentLine.
                CurrentFile = currentFile;
                CurrentLine = currentLine;
                isPause = false;
                // Call and return events keep the context's stack depth balanced. A return exits
                // here, before any breakpoint check.
                bool isCall = "call".Equals(result);
                if (isCall)
                {
                    if (currentFile != tracer)
                    {
                        context.IncreaseStack();
                    }
                }
                else if ("return".Equals(result))
                {
                    if (currentFile != tracer)
                    {
                        context.DecreaseStack();
                    }
                    return tracePythonNET;
                }
                if (botframe == null && isCall)
                {
                    // botframe == null mean continue running script, none break point
                    return tracePythonNET;
                }
                if (currentFile == tracer)
                {
                    return null; // skip pc_tracer itself
                }
                if ("exception".Equals(result))
                {
                    return tracePythonNET;
                }
                // The breakpoint check also runs for call events, but only a "line" event can set
                // a pause.
                bool trace = false;

                trace = checkBreak(currentFile, currentLine);
                if (!isCall)
                {
                    if ("line".Equals(result))
                    {
                        // A pause happens either on a breakpoint or when the context itself allows
                        // pausing, even without a breakpoint.
                        if(trace || context.CanPause())
                        {
                            isPause = true;
                            pauseLine = currentLine;
                            //设置父窗口至顶层
                            IDE?.SetForeground();
                        }
                    }
                    else
                    {
                        context.WriteError(result);
                    }
                }
            }
            catch (Exception e)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                Console.WriteLine(e.Message);
            }
            return tracePythonNET;
        }

        /// <summary>
        /// The parameter shadows the scriptPath field and holds the traced file path. GetScript
        /// must be assigned before tracing starts. A path with no open editor is cached as null and
        /// never counts as broken.
        /// </summary>
        private bool checkBreak(string scriptPath, int currentLine)
        {
            ScriptEditor se;
            if (this.scripts.ContainsKey(scriptPath))
            {
                this.scripts.TryGetValue(scriptPath, out se);
            }
            else
            {
                //搜索已经打开的窗口.
                se = GetScript(scriptPath);
                this.scripts.Add(scriptPath, se);
            }
            return se == null ? false : se.IsBroken(currentLine);
        }

        public void pause()
        {
            context.Pause(CurrentFile, pauseLine, false);
        }

        /// <summary>
        /// Can be called from any thread. The queue is static, so commands are shared by all
        /// debugger instances.
        /// </summary>
        internal void AddCommand(TPyCommand tpyCommand)
        {
            try
            {
                Monitor.Enter(commands);
                commands.Enqueue(tpyCommand);
            }
            finally
            {
                Monitor.Exit(commands);
            }
        }
        /// <summary>
        /// Blocks the caller while the context is paused, checking every 250 ms. It returns the
        /// first queued command, or null once the pause ends or quitting begins. Commands added
        /// while not paused wait for the next pause.
        /// </summary>
        public TPyCommand command
        {
            get
            {
                while (context.Paused)
                {
                    System.Threading.Thread.Sleep(250);
                    if (context.IsQuitting)
                        break;
                    TPyCommand cmd = getCommand();
                    if (cmd != null)
                    {
                        return cmd;
                    }
                }
                return null;
            }
        }
        private TPyCommand getCommand()
        {
            if (commands.Count > 0)
            {
                try
                {
                    Monitor.Enter(commands);
                    var result = commands.Dequeue();
                    return result;
                }
                finally
                {
                    Monitor.Exit(commands);
                }
            }
            return null;
        }
        static private Queue<TPyCommand> commands = new Queue<TPyCommand>();
        /// <summary>
        /// 获取脚本文件名称
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        static internal string GetScriptName(string filepath)
        {
            try
            {
                if (string.IsNullOrEmpty(filepath)) return filepath;
                string scriptName;
                if (PybFile.Instance.IsPyb(filepath))
                {
                    scriptName = Path.GetFileName(filepath);
                }
                else
                {
                    scriptName = Path.GetFileNameWithoutExtension(filepath);
                }
                return scriptName;
            }
            catch
            { }
            return filepath;
        }

        /// <summary>
        /// Set from outside this class. It maps a file path to its open editor, or null when none
        /// is open.
        /// </summary>
        internal static Func<string, ScriptEditor> GetScript;
        /// <summary>
        /// 试图获取指定变量的值
        /// </summary>
        /// <param name="word"></param>
        /// <returns>是否获取到变量值</returns>
        internal bool TryGetValue(string word, out object value, Action<string> showTipCallback = null)
        {
            value = null;
            try
            {
                if (string.IsNullOrEmpty(word))
                {
                    return false;
                }

                if (showTipCallback != null)
                {
                    Action<object> act = (obj) =>
                    {
                        TNameSpaceItem nsItem = obj as TNameSpaceItem;
                        if (nsItem != null)
                        {
                            // The tip uses the first three returned strings as prefixes for the
                            // name, type and value lines, so the array must have at least three
                            // elements.
                            string[] str = FormScripts.GetStartupCommandLines();
                            string tip = str[0] + nsItem.Name + "\r\n" + str[1] + nsItem.ObjectType + "\r\n" + str[2] + nsItem.Value;
                            showTipCallback(tip);
                        }
                    };
                    TNameSpaceItem item = new TNameSpaceItem(word, 0);
                    TPyCommand cmd = new TPyCommand(this, cmd_getTip, item, act);
                    AddCommand(cmd);
                    return false;
                }
                if (variables.ContainsKey(word))
                {
                    return variables.TryGetValue(word, out value);
                }
                return false;
            }
            catch(Exception e)
            {
                AppHelpers.LogException(e);
            }
            return false;
        }

        public Dictionary<string, object> variables;
        public Dictionary<string, int> badVariables;
        /// <summary>
        /// 刷新节点
        /// </summary>
        /// <param name="variableNode"></param>
        /// <param name="updateNode"></param>
        internal void RefreshNode(VariableNode variableNode, Action<Object> updateNode)
        {
            TPyCommand call1;
            object value = null;
            if (variableNode.Level == 0)
            {
                object temp;
                if (TryGetValue(variableNode.Name, out temp))
                {
                    variableNode.value = value = temp;
                }
                if (variableNode.data == null && temp is PyObject)
                {
                    variableNode.data = new TNameSpaceItem(variableNode.Name, 0);
                }
            }
            TNameSpaceItem item = variableNode.data as TNameSpaceItem;
            if(item != null)
            {
                // Prefers the fresh value from the variables map, then a PyObject already stored
                // on the node, and otherwise keeps the item's current object.
                if (value != null)
                {
                    item.PyObject = value;
                }
                else if (item.PyObject == null && variableNode.value is PyObject)
                {
                    item.PyObject = variableNode.value;
                }
                // For example, a collapsed node holding an object[] of 3 gets ChildCount 3, type
                // "Object[]" if none was set, and a dummy child so it can be expanded. No command
                // is queued in that case.
                if (item.PyObject is object[] ary)
                {
                    if (!variableNode.IsExpanded)
                    {
                        item.ChildCount = ary.Length;
                        if (item.ObjectType == null)
                        {
                            item.ObjectType = ary.GetType().Name;
                        }
                        variableNode.AddDummy();
                        variableNode.SetText(item.ToString());
                        return;
                    }
                    item.isSequence = true;
                    call1 = new TPyCommand(this, cmd_setChild, variableNode, null);
                }
                else
                {
                    if (item.HasChildren())
                    {
                        item.ExpandCommonTypes = variableNode.IsExpanded;
                    }
                    if (variableNode.IsExpanded)
                    {
                        call1 = new TPyCommand(this, cmd_refreshNode, variableNode, updateNode);
                    }
                    else
                    {
                        call1 = new TPyCommand(this, cmd_getChildCount, variableNode, null);
                    }
                }
                AddCommand(call1);
            }
        }
    }

    /// <summary>
    /// Carries one inspection request from RefreshNode or TryGetValue through the queue. finish
    /// later applies it according to CommandType.
    /// </summary>
    internal class TPyCommand
    {
        public int CommandType { get; private set; }
        public object Args;
        Action<Object> callback;
        TPythonBuiltinDebugger debugger;
        internal TPyCommand(TPythonBuiltinDebugger pythonBuiltinDebugger,  int cmdType, Object args, Action<Object> callback)
        {
            this.debugger = pythonBuiltinDebugger;
            this.Args = args;
            CommandType = cmdType;
            this.callback = callback;
        }

        /// <summary>
        /// Unknown command types are ignored.
        /// </summary>
        public void finish()
        {
            switch (CommandType)
            {
                case TPythonBuiltinDebugger.cmd_getChildCount: // 获取子节点数量
                    updateSubnodes();
                    break;
                case TPythonBuiltinDebugger.cmd_refreshNode: // 刷新以获取子节点
                case TPythonBuiltinDebugger.cmd_setChild: // 设置子节点(数组对象)
                    updateNode();
                    break;
                case TPythonBuiltinDebugger.cmd_getTip: // 获取TIP显示值
                    if (callback != null)
                    {
                        callback(Args);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 更新节点的TEXT
        /// </summary>
        private void updateNode()
        {
            // When a callback is present, it receives the debugger's ScriptExec context rather
            // than the node, and no node text is touched.
            if (callback != null)
            {
                callback(debugger.Context);
                return;
            }
            VariableNode node = Args as VariableNode;
            if (node != null)
            {
                updateNode(node);
            }
        }

        /// <summary>
        /// 更新节点的TEXT
        /// </summary>
        /// <param name="variableNode"></param>
        private void updateNode(VariableNode variableNode)
        {
            // When the node's data is an object[], children are merged by name. Existing child
            // nodes are reused, while new ones are created, given a dummy if they have children,
            // and added in one AddNodes call. Non-item entries and system variables are skipped.
            // Each expanded child queues its own cmd_refreshNode, so deeper levels refresh one
            // level at a time.
            object[] values = variableNode.data as object[];
            if (values != null)
            {
                Dictionary<string, VariableNode> dic = variableNode.GetSubNodes();
                var nodes = new List<VariableNode>();

                for (int i = 0; i < values.Length; i++)
                {
                    TNameSpaceItem item = values[i] as TNameSpaceItem;
                    if (item == null)
                    {
                        continue;
                    }
                    string key = item.Name;
                    if (ScriptEditorHelper.IsSystemVariable(key))
                    {
                        continue;
                    }
                    VariableNode node;
                    if (dic.ContainsKey(key))
                    {
                        dic.TryGetValue(key, out node);
                    }
                    else
                    {
                        node = new VariableNode(key);
                        if (item.HasChildren())
                        {
                            node.AddDummy();
                        }
                        dic.Add(key, node);
                        nodes.Add(node);
                    }
                    // Only value-type items get new text, and other children keep their current
                    // label.
                    if (item.IsValueType)
                    {
                        node.SetText(item.ToString());
                    }
                    if (node.Expanded())
                    {
                        TPyCommand cmd = new TPyCommand(debugger, TPythonBuiltinDebugger.cmd_refreshNode, node, null);
                        this.debugger.AddCommand(cmd);
                    }
                }
                variableNode.SetText(string.Format("{0} ({1})", variableNode.Name, variableNode.datatype));
                variableNode.AddNodes(nodes);
                return;
            }
            TNameSpaceItem item2 = variableNode.data as TNameSpaceItem;
            if (item2 != null)
            {
                // An item without a name takes the node's name before updating it.
                if (string.IsNullOrEmpty(item2.Name))
                {
                    item2.Name = variableNode.Name;
                }
                item2.UpdateNode(variableNode);
            }
        }

        /// <summary>
        /// 更新子节点
        /// </summary>
        private void updateSubnodes()
        {
            VariableNode variableNode = Args as VariableNode;
            if (variableNode == null) return;
            var item = variableNode.data as TNameSpaceItem;
            if (item == null) return;
            if (item.HasChildren())
            {
                variableNode.AddDummy();
            }
            variableNode.SetText(item.ToString());
        }

    }
    static internal class TypeHelper
    {
        /// <summary>
        /// The order of checks matters: Python int becomes a C# int, float becomes float, any other
        /// number becomes double, and strings become string. Any other object returns null. For
        /// example, 3 gives int 3 and 2.5 gives 2.5f.
        /// </summary>
        static internal object GetValue(this PyObject pyObject)
        {
            if (PyInt.IsIntType(pyObject))
            {
                return pyObject.As<int>();
            }
            if (PyFloat.IsFloatType(pyObject))
            {
                return pyObject.As<float>();
            }
            if (PyNumber.IsNumberType(pyObject))
            {
                return pyObject.As<double>();
            }
            if (PyString.IsStringType(pyObject))
            {
                return pyObject.As<string>();
            }
            return null;
        }
        /// <summary>
        /// Boxed int and float are unboxed directly. Anything else, including a boxed double, goes
        /// through AppHelpers.ToFloatOrZero.
        /// </summary>
        static internal float ToSingle(this object value)
        {
            if(value is int i)
            {
                return i;
            }
            if (value is float f)
            {
                return f;
            }
            return AppHelpers.ToFloatOrZero(value);
        }
        static internal double ToDouble(this object value)
        {
            if (value is int i)
            {
                return i;
            }
            if (value is Double d)
            {
                return d;
            }
            return AppHelpers.ToDoubleOrZero(value);
        }
    }
}
