/*
 * Runs a user script either on an embedded IronPython engine or through a Python.NET runner, and
 * feeds its output, errors and debugger stops back to the host. Run picks the interpreter and
 * resets the stepping state, then either calls runScript directly or starts an STA thread that
 * calls it. The finally block of runScript calls finishRun, which clears that state and raises
 * Finished. In IronPython debug mode the engine calls trace on each event; trace keeps stackDepth,
 * asks CheckBreak about breakpoints and blocks the script thread in Pause until StepInto,
 * StepOver, StepOut, Continue or Kill clears Paused. GetMember, GetMembers and TryGetValue let
 * watch views read script values, sending calls to a UI thread where the object needs it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IronPython.Runtime;
using IronPython.Runtime.Exceptions;
using IronPython.Runtime.Operations;
using IronPython.Runtime.Types;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using PCSWMM.Properties;

namespace PCSWMM.Scripts
{
	public class ScriptExec : IScriptContext
	{
		internal delegate void CheckBreakHandler(string file, int line, out bool shouldBreak);

		internal delegate void DisplayErrorEventHandler(string file, int line, string message);

		internal delegate void BreakEventHandler(string file, int line);

		internal delegate void FinishedEventHandler();

		internal static ScriptEditor CurrentEditor;

		/// <summary>
		/// Set by the host; trace passes it the current file and line on every event and pauses on
		/// a call or line event when it reports shouldBreak.
		/// </summary>
		internal ScriptExec.CheckBreakHandler CheckBreak;

		private readonly PCSWMMpy pcpy;

		/// <summary>
		/// Starts true, is set false by Run and true by Kill; the wait loop in Pause exits once it
		/// is true, which is how Kill frees a paused script thread.
		/// </summary>
		internal bool IsQuitting = true;

		/// <summary>
		/// Gets every message passed to addError, including each DisplayError message through the
		/// handler added in the constructor; it may be a builder supplied by the caller, is cleared
		/// by Run and emptied by ShowError.
		/// </summary>
		private readonly StringBuilder errLog;

		private ScriptEngine engine;

		private ScriptScope scope;

		/// <summary>
		/// Last compiled code object; releaseGlobals replaces it and cleanup reads its DefaultScope
		/// to remove the script's variables.
		/// </summary>
		private CompiledCode compiled;

		/// <summary>
		/// Latest frame handed to trace; currentLine, currentFile and TryGetValue read it on the
		/// IronPython path.
		/// </summary>
		private TraceBackFrame currentFrame;

		private Thread executionThread;

		private bool breakNext;

		/// <summary>
		/// Set by Kill so runScript logs the resulting ThreadAbortException as a requested stop
		/// instead of rethrowing it; finishRun clears it.
		/// </summary>
		private bool expectAbortException;

		/// <summary>
		/// Depth recorded by StepOver; zero means inactive, so a StepOver issued at depth 0 leaves
		/// CanPause nothing to test.
		/// </summary>
		private int passUntil = 0;

		/// <summary>
		/// Depth recorded by StepOut; zero means inactive.
		/// </summary>
		private int passWhile = 0;

		/// <summary>
		/// Raised on each call event and lowered on each return event in trace; Run and finishRun
		/// reset it to 0.
		/// </summary>
		private int stackDepth = 0;

		/// <summary>
		/// Kept only when the output writer is a WindowOutput, so finishRun can show its log.
		/// </summary>
		private WindowOutput output;

		private PythonNETRunner LastRunner;

		private TPythonBuiltinDebugger builtinDebugger;

		internal string ScriptName
		{
			get;
			private set;
		}

		internal bool Debug
		{
			get;
			private set;
		}

		internal bool BreakNext => breakNext;

		internal bool Paused
		{
			get;
			private set;
		}

		internal TextWriter ConsoleOut
		{
			get;
			private set;
		}

		public bool UsePythonNet
		{
			get;
			private set;
		}

		private int currentLine
		{
			get
			{
				try
				{
					if (UsePythonNet)
					{
						return builtinDebugger.CurrentLine;
					}
					return (currentFrame == null) ? (-1) : ((int)currentFrame.f_lineno - 1);
				}
				catch
				{
					return -1;
				}
			}
		}

		private string currentFile
		{
			get
			{
				try
				{
					if (UsePythonNet)
					{
						return builtinDebugger.CurrentFile;
					}
					return (currentFrame == null) ? null : currentFrame.f_code.co_filename;
				}
				catch
				{
					return null;
				}
			}
		}

		internal string ErrorMsg => errLog?.ToString();

		internal event BreakEventHandler Break;

		internal event DisplayErrorEventHandler DisplayError;

		internal event FinishedEventHandler Finished;

		/// <summary>
		/// The leading line break starts the message on a fresh console line; the text is logged
		/// even when there is no console.
		/// </summary>
		private void addError(string message)
		{
			if (ConsoleOut != null)
			{
				ConsoleOut.Write("\r\n" + message);
			}
			errLog.AppendLine(message);
		}

		/// <summary>
		/// Output goes to the console when no writer is given. Search paths gain a site-packages
		/// folder under the first path ending in Lib, then the script's project folder, then
		/// ScriptBase.ScriptFolder.
		/// </summary>
		private ScriptEngine getScriptEngine(string scriptName, TextWriter txtOutput)
		{
			ScriptEngine engine = IronPython.Hosting.Python.CreateEngine();
			if (txtOutput == null)
			{
				engine.Runtime.IO.RedirectToConsole();
			}
			else
			{
				engine.Runtime.IO.SetOutput(new TextWriterStream(txtOutput, engine.Runtime.IO.OutputEncoding), txtOutput);
			}
			ICollection<string> searchPaths = engine.GetSearchPaths();
			string path = null;
			foreach (string existingPath in searchPaths)
			{
				// The break after the first match means only one site-packages path is added.
				if (existingPath.EndsWith("Lib", StringComparison.OrdinalIgnoreCase))
				{
					searchPaths.Add(Path.Combine(existingPath, "site-packages"));
					break;
				}
			}
			// The folder is added only when it lies under ScriptBase.ScriptFolder, by a
			// case-insensitive prefix test.
			PythonNETRunner.GetProjectFoler(scriptName, out path);
			if (!string.IsNullOrEmpty(path) && path.StartsWith(ScriptBase.ScriptFolder, StringComparison.OrdinalIgnoreCase))
			{
				searchPaths.Add(path);
			}
			searchPaths.Add(ScriptBase.ScriptFolder);
			engine.SetSearchPaths(searchPaths);
			return engine;
		}

		/// <summary>
		/// The thread is named after the script; Run sets its apartment state to STA before
		/// starting it.
		/// </summary>
		private Thread createRunner(string scriptName, TextWriter txtOutput, PyInterpreter interpreter)
		{
			return new Thread(delegate()
			{
				runScript(scriptName, txtOutput, interpreter);
			})
			{
				Name = "Python_Exec_" + scriptName
			};
		}

		/// <summary>
		/// Dispatches to the Python.NET or IronPython runner. Whatever happens, the finally block
		/// restores the runner's output and calls finishRun, so Finished is raised after both
		/// success and failure.
		/// </summary>
		private void runScript(string scriptName, TextWriter txtOutput, PyInterpreter interpreter)
		{
			try
			{
				if (interpreter.IsPythonNet)
				{
					createPythonNETRunner(scriptName, txtOutput, interpreter);
				}
				else
				{
					createIronPythonRunner(scriptName, txtOutput);
				}
			}
			catch (ThreadAbortException)
			{
				// An abort that Kill did not request is rethrown; a requested one is recorded as a
				// localized message.
				if (!expectAbortException)
				{
					throw;
				}
				addError(Localizer2.GetLocalizedString("10216"));
			}
			catch (Exception ex2)
			{
				// Falls back to the bare exception message when no IronPython engine has been
				// created.
				string text = engine?.GetService<ExceptionOperations>().FormatException(ex2) ?? ex2.Message;
				string text2 = text;
				// When the formatted text has no " line " marker, the first stack trace line is
				// appended if it has one, so a location is still shown; failures here are ignored.
				if (text2.IndexOf(" line ") < 0)
				{
					try
					{
						string[] array = ex2.StackTrace?.Split(new char[2] { '\r', '\n' });
						if (array != null && array.Length != 0 && array[0].IndexOf(" line ") > 0)
						{
							text2 = text2 + "\r\n" + array[0];
						}
					}
					catch
					{
					}
				}
				if (Debug)
				{
					if (ex2 is SyntaxErrorException ex3)
					{
						this.DisplayError?.Invoke(currentFile, ex3.Line, text2);
					}
					else
					{
						this.DisplayError?.Invoke(currentFile, currentLine, text2);
					}
				}
				else
				{
					this.DisplayError?.Invoke(null, 0, text2);
				}
			}
			finally
			{
				LastRunner?.RestoreOutput();
				LastRunner = null;
				finishRun();
			}
		}

		/// <summary>
		/// Order: reset depth and step targets, close the progress bar, remove script variables and
		/// the trace, then raise Finished and show the window log.
		/// </summary>
		private void finishRun()
		{
			stackDepth = 0;
			int num = (passUntil = 0);
			passWhile = num;
			expectAbortException = false;
			AppContext.MainForm.CloseBar();
			cleanup();
			this.Finished?.Invoke();
			output?.ShowLog();
		}

		/// <summary>
		/// The built-in debugger is passed to the runner only in debug mode, so a normal run has no
		/// stepping.
		/// </summary>
		private void createPythonNETRunner(string scriptName, TextWriter txtOutput, PyInterpreter interpreter)
		{
			ConsoleOut = txtOutput;
			PythonNETRunner pythonNETRunner = (LastRunner = new PythonNETRunner(txtOutput, pcpy));
			pythonNETRunner.Run(interpreter, scriptName, Debug ? builtinDebugger : null);
		}

		/// <summary>
		/// Shown modally before each IronPython run, blocking the running thread until closed; the
		/// cancel button also opens help topic 267.
		/// </summary>
		private static void showWarningForIronPython(string scriptName)
		{
			FormMessage message = new FormMessage(string.Format(Localizer2.GetLocalizedString("10959"), scriptName), null, MessageButtons.YesNo, MessageBoxIcon.Asterisk);
			message.SetYesText(Localizer2.GetLocalizedString("66"));
			Button cancelButton = message.CancelButton as Button;
			if (cancelButton != null)
			{
				cancelButton.Click += delegate
				{
					HelpAwareForm.OpenHelpTopic(267);
				};
			}
			message.SetCancelText(Localizer2.GetLocalizedString("2393"), false);
			message.ShowDialog();
		}

		/// <summary>
		/// pcpy is exposed both as a builtin and as a runtime global. The trace is installed before
		/// any code runs, so the first call event is seen. releaseGlobals runs only when execution
		/// returns normally; an exception skips it.
		/// </summary>
		private void createIronPythonRunner(string scriptName, TextWriter txtOutput)
		{
			showWarningForIronPython(scriptName);
			ConsoleOut = txtOutput;
			engine = getScriptEngine(scriptName, txtOutput);
			ScriptScope builtinModule = IronPython.Hosting.Python.GetBuiltinModule(engine);
			builtinModule.SetVariable("pcpy", (object)pcpy);
			engine.Runtime.Globals.SetVariable("pcpy", (object)pcpy);
			if (Debug)
			{
				IronPython.Hosting.Python.SetTrace(engine, (TracebackDelegate)trace);
			}
			scope = engine.CreateScope();
			string scriptPath = ScriptBase.GetScriptPath(scriptName);
			pcpy.SetIronPython(engine, scope);
			if (PybFile.Instance.IsPyb(scriptName))
			{
				PybFile.Instance.ExecIronPython(scriptPath, scope, engine);
			}
			else
			{
				// Scripts that are not .pyb are compiled from the file in the default encoding and
				// run in the new scope.
				compiled = engine.CreateScriptSourceFromFile(scriptPath, AppHelpers.DefaultEncoding()).Compile();
				compiled.Execute(scope);
			}
			releaseGlobals(builtinModule);
		}

		/// <summary>
		/// Binds ___globals to a StringBuilder and runs the getGlobals_py resource. Whatever text
		/// the resource appends is then run as a second script between "import gc" and
		/// "gc.collect(); del gc". Any failure is ignored.
		/// </summary>
		private void releaseGlobals(ScriptScope builtinModule)
		{
			StringBuilder globals = new StringBuilder();
			try
			{
				builtinModule.SetVariable("___globals", (object)globals);
				compiled = engine.CreateScriptSourceFromString(PCSWMM.Properties.Resources.getGlobals_py).Compile();
				compiled.Execute(scope);
				globals.AppendLine("\r\ngc.collect()\r\ndel gc\r\n");
				string code = "import gc\r\n" + globals.ToString();
				compiled = engine.CreateScriptSourceFromString(code).Compile();
				compiled.Execute(scope);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Removes each non-system variable from the last compiled code's scope, then removes the
		/// trace. It returns early, with the trace left in place, when nothing was compiled.
		/// </summary>
		private void cleanup()
		{
			try
			{
				if (compiled == null)
				{
					return;
				}
				IEnumerator<string> enumerator = compiled.DefaultScope.GetVariableNames().GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						string current = enumerator.Current;
						cleanVar(current);
					}
				}
				finally
				{
					((IDisposable)enumerator)?.Dispose();
				}
				IronPython.Hosting.Python.SetTrace(engine, (TracebackDelegate)null);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Errors for one name are ignored, so the remaining names are still removed.
		/// </summary>
		private void cleanVar(string varName)
		{
			try
			{
				if (isNotSystemVariable(varName))
				{
					compiled.DefaultScope.GetVariable(varName);
					compiled.DefaultScope.RemoveVariable(varName);
				}
			}
			catch
			{
			}
		}

		private static bool isNotSystemVariable(string varName)
		{
			return !ScriptEditorHelper.IsSystemVariable(varName);
		}

		/// <summary>
		/// A call event raises the depth and pauses only on a breakpoint. A line event pauses on a
		/// breakpoint or a step rule from CanPause. A return event lowers the depth, and any other
		/// event kind goes to WriteError. Example: StepOver at depth 2 sets passUntil to 2, lines
		/// inside a call at depth 3 run on, and the first line after its return pauses. Tracer
		/// errors go to the process console so they do not stop the script.
		/// </summary>
		private TracebackDelegate trace(TraceBackFrame frame, string result, object payload)
		{
			try
			{
				currentFrame = frame;
				bool shouldBreak = false;
				CheckBreak?.Invoke(currentFile, currentLine, out shouldBreak);
				if ("call".Equals(result))
				{
					IncreaseStack();
					if (shouldBreak)
					{
						pause();
					}
				}
				else if ("line".Equals(result))
				{
					if (shouldBreak || CanPause())
					{
						pause();
					}
				}
				else if ("return".Equals(result))
				{
					DecreaseStack();
				}
				else
				{
					WriteError(result);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			// Returning the frame's own trace delegate, or this tracer when the frame has none,
			// keeps tracing active for this frame; returning null would stop line events for it
			// and breakpoints inside it would no longer fire.
			return (frame.Getf_trace() as TracebackDelegate) ?? (TracebackDelegate)trace;
		}

		internal void WriteError(string result)
		{
			ConsoleOut.WriteLine("Unrecognized result: " + result);
		}

		internal void IncreaseStack()
		{
			stackDepth = stackDepth + 1;
		}

		internal void DecreaseStack()
		{
			stackDepth = stackDepth - 1;
		}

		private void pause()
		{
			Pause(currentFile, currentLine);
		}

		/// <summary>
		/// Runs on the script thread. It clears both step targets so a finished step does not fire
		/// again, raises Break, then polls every 250 ms until Paused is cleared or IsQuitting is
		/// set. With loop false it only raises Break.
		/// </summary>
		internal void Pause(string currentFile, int currentLine, bool loop = true)
		{
			int num = (passUntil = 0);
			passWhile = num;
			Paused = true;
			this.Break?.Invoke(currentFile, currentLine);
			if (loop)
			{
				while (Paused)
				{
					Thread.Sleep(250);
					if (IsQuitting)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Rules for a line event: a pending step-into always breaks; step-over breaks once the
		/// stack returns to or above the depth recorded when it was issued; step-out breaks once the depth
		/// falls below the recorded depth. Example: StepOut at depth 3 sets passWhile to 3 and the
		/// next line seen at depth 2 breaks.
		/// </summary>
		internal bool CanPause()
		{
			// breakNext is not cleared by Pause, so after StepInto every line pauses until another
			// step command clears it.
			if (breakNext)
			{
				return true;
			}
			if (passUntil > 0 && stackDepth <= passUntil)
			{
				return true;
			}
			if (passWhile > 0 && stackDepth < passWhile)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Raises Break without changing Paused or the step targets.
		/// </summary>
		internal void OnBreak(string currentFile, int currentLine)
		{
			this.Break?.Invoke(currentFile, currentLine);
		}

		/// <summary>
		/// Reads a public property or field by name through reflection; indexed properties and
		/// unknown names give null.
		/// </summary>
		internal object GetCSMember(object target, string name)
		{
			Type type = target.GetType();
			PropertyInfo property = type.GetProperty(name);
			if (property != null)
			{
				if (property.GetIndexParameters().Any())
				{
					return null;
				}
				return property.GetValue(target);
			}
			FieldInfo field = type.GetField(name);
			if (field != null)
			{
				return field.GetValue(target);
			}
			return null;
		}

		/// <summary>
		/// Dispatch order: Python objects go through the engine's operations (null with no engine),
		/// and ISynchronizeInvoke objects are read on their own thread. PCSWMMpy and PyVisualObject
		/// are read on the main form's thread unless its GetEngine returns ReportSection.Value5,
		/// which gives null. Python.NET PyObject gives null, and anything else is read by
		/// reflection on the calling thread.
		/// </summary>
		public object GetMember(string name, object value, string member)
		{
			Func<object, string, object> getCSMember = GetCSMember;
			object invokeOnMainForm()
			{
				FormMain mainForm = AppContext.MainForm;
				if (mainForm != null && mainForm.GetEngine() != ReportSection.Value5)
				{
					return mainForm.Invoke(getCSMember, new object[2] { value, member });
				}
				return null;
			}
			if (!(value is IPythonObject))
			{
				if (!(value is ISynchronizeInvoke synchronizeInvoke))
				{
					if (!(value is PCSWMMpy) && !(value is PyVisualObject))
					{
						if (!(value is Python.Runtime.PyObject))
						{
							if (value != null)
							{
								return getCSMember(value, member);
							}
							return null;
						}
						return null;
					}
					return invokeOnMainForm();
				}
				return synchronizeInvoke.Invoke(getCSMember, new object[2] { value, member });
			}
			return engine?.Operations.GetMember(value, member);
		}

		/// <summary>
		/// Builds a name-to-value map for watch views with the same dispatch as GetMember. Any
		/// exception is shown in an error dialog, and whatever was gathered so far is returned.
		/// </summary>
		public IDictionary<string, object> GetMembers(string varName, object value)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			void addScriptMembers(object target)
			{
				foreach (string memberName in (from name in engine.Operations.GetMemberNames(target)
					where isNotSystemVariable(name)
					select name).ToArray())
				{
					dict[memberName] = engine.Operations.GetMember(target, memberName);
				}
			}
			// Types in ScriptWatch.IgnoredTypes give nothing, and per-type ignored names and
			// system names are skipped. An indexed property expands to "Name[i]" keys: a list of
			// three with indexer Item gives Item[0], Item[1] and Item[2]. Getter failures on plain
			// properties are skipped, while field reads are not guarded.
			void addReflectedMembers(object target)
			{
				Type type = target.GetType();
				if (ScriptWatch.IgnoredTypes.Contains(type))
				{
					return;
				}
				if (!ScriptWatch.IgnoredMembers.TryGetValue(type, out string[] ignoredMembers))
				{
					ignoredMembers = new string[0];
				}
				foreach (PropertyInfo property in type.GetProperties())
				{
					if (ignoredMembers.Contains(property.Name) || ScriptEditorHelper.IsSystemVariable(property.Name))
					{
						continue;
					}
					if (property.GetIndexParameters().Any())
					{
						if (target is IEnumerable enumerable)
						{
							int index = 0;
							foreach (object element in enumerable)
							{
								dict[string.Format("{0}[{1}]", property.Name, index)] = element;
								index++;
							}
						}
						else
						{
							int count;
							// Without an enumerator, Count and then Length give the bound; when
							// neither is an int the property is skipped.
							if (type.GetProperty("Count")?.GetValue(target) is int countValue)
							{
								count = countValue;
							}
							else if (type.GetProperty("Length")?.GetValue(target) is int lengthValue)
							{
								count = lengthValue;
							}
							else
							{
								continue;
							}
							for (int i = 0; i < count; i++)
							{
								try
								{
									dict[string.Format("{0}[{1}]", property.Name, i)] = property.GetValue(target, new object[1] { i });
								}
								catch
								{
									// Stops at the first index whose getter throws.
									break;
								}
							}
						}
					}
					else
					{
						try
						{
							dict[property.Name] = property.GetValue(target);
						}
						catch
						{
						}
					}
				}
				foreach (FieldInfo field in type.GetFields())
				{
					if (!ignoredMembers.Contains(field.Name) && !ScriptEditorHelper.IsSystemVariable(field.Name))
					{
						dict[field.Name] = field.GetValue(target);
					}
				}
				// Arrays also get "[i]" keys besides their reflected members.
				if (target is Array array)
				{
					int index = 0;
					foreach (object element in array)
					{
						dict[string.Format("[{0}]", index)] = element;
						index++;
					}
				}
			}
			Action<object> invoked = addReflectedMembers;
			try
			{
				if (value is IPythonObject)
				{
					addScriptMembers(value);
				}
				else if (value is SetCollection setCollection)
				{
					// Set elements are keyed "0", "1" and so on in enumeration order.
					int num = 0;
					foreach (object item in setCollection)
					{
						dict.Add(num.ToString(), item);
						num++;
					}
				}
				else if (!(value is ISynchronizeInvoke synchronizeInvoke))
				{
					if (!(value is PCSWMMpy) && !(value is PyVisualObject))
					{
						if (!(value is Python.Runtime.PyObject))
						{
							if (value != null)
							{
								invoked(value);
							}
						}
					}
					else
					{
						AppContext.MainForm?.Invoke(invoked, value);
					}
				}
				else if (synchronizeInvoke is Control control)
				{
					// A control without a created handle is skipped, since Invoke needs a handle;
					// the map comes back empty.
					if (control.IsHandleCreated)
					{
						control.Invoke(invoked, value);
					}
				}
				else
				{
					synchronizeInvoke.Invoke(invoked, new object[1] { value });
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			return dict;
		}

		/// <summary>
		/// The DisplayError handler added here copies every displayed error into errLog and the
		/// console.
		/// </summary>
		internal ScriptExec(PCSWMMpy pcpy, StringBuilder errLog = null)
		{
			builtinDebugger = new TPythonBuiltinDebugger(this);
			this.pcpy = pcpy;
			this.errLog = errLog ?? new StringBuilder();
			DisplayError += delegate(string _, int __, string message)
			{
				addError(message);
			};
		}

		/// <summary>
		/// Logs under 256 characters go to a message box and longer ones to the main form log; the
		/// log is then emptied, so a second call shows nothing.
		/// </summary>
		internal void ShowError()
		{
			if (errLog.Length == 0)
			{
				return;
			}
			string text = Localizer2.GetLocalizedString("9707") + AppConstants.ColonSeparator() + "\r\n\r\n" + errLog.ToString();
			if (errLog.Length < 256)
			{
				FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
			}
			else
			{
				AppContext.MainForm.WriteLogMessage(text, AppConstants.ApplicationTitle);
			}
			errLog.Length = 0;
		}

		internal void RunScript(ScriptBase script)
		{
			script.Run();
			if (!string.IsNullOrEmpty(script.ErrorMsg))
			{
				addError(script.ErrorMsg);
			}
		}

		/// <summary>
		/// Nothing runs when CheckPythonAsync reports false.
		/// </summary>
		internal async void Run(string scriptName, TextWriter txtOutput = null, bool debug = false)
		{
			PyInterpreter instance = GetPythonInterpreter(scriptName);
			if (await instance.CheckPythonAsync())
			{
				Run(instance, scriptName, txtOutput, debug);
			}
		}

		/// <summary>
		/// A null interpreter is ignored. State from any earlier run is reset first. When
		/// willCrashOnOtherThreads is true the script runs on the caller's thread and this returns
		/// only after it ends; otherwise it runs on a new STA thread.
		/// </summary>
		internal void Run(PyInterpreter interpreter, string scriptName, TextWriter txtOutput = null, bool debug = false)
		{
			if (interpreter == null)
			{
				return;
			}
			ScriptName = scriptName;
			Debug = debug;
			IsQuitting = false;
			breakNext = false;
			Paused = false;
			stackDepth = 0;
			passWhile = (passUntil = 0);
			pcpy.InitProject();
			errLog.Clear();
			if (txtOutput is WindowOutput windowOutput)
			{
				output = windowOutput;
			}
			else
			{
				output = null;
			}
			UsePythonNet = interpreter.IsPythonNet;
			pcpy.Interpreter.SetInterpreter(interpreter);
			if (willCrashOnOtherThreads(scriptName, debug))
			{
				runScript(scriptName, txtOutput, interpreter);
				return;
			}
			executionThread = createRunner(scriptName, txtOutput, interpreter);
			executionThread.SetApartmentState(ApartmentState.STA);
			executionThread.Start();
		}

		/// <summary>
		/// .pyb files ask PybFile. Otherwise the first line matching the interpreter header
		/// decides, with the text after the header prefix parsed; with no header the default
		/// interpreter is returned.
		/// </summary>
		internal PyInterpreter GetPythonInterpreter(string scriptName)
		{
			string scriptPath = ScriptBase.GetScriptPath(scriptName);
			if (PybFile.Instance.IsPyb(scriptName))
			{
				return PybFile.Instance.GetPythonInterpreter(scriptPath);
			}
			PyInterpreter result = DefaultPythonInterpreter.GetInstance();
			using StreamReader streamReader = new StreamReader(scriptPath);
			while (!streamReader.EndOfStream)
			{
				string text = streamReader.ReadLine();
				if (string.IsNullOrEmpty(text) || !ScriptFile.TryMatchInterpreterHeader(text, out var length))
				{
					continue;
				}
				text = text.Substring(length);
				return ScriptEditor.ParsePythonInterpreter(text);
			}
			return result;
		}

		internal static void SetPythonInterpreter(string path, PyInterpreter interpreter)
		{
			// Null or IronPython is saved as the IronPython name; any other interpreter uses
			// ToSaveString.
			SetPythonInterpreter(path, ((interpreter == null) || (interpreter == PyInterpreter.IronPython)) ? PyInterpreter.IronPython.Name : interpreter.ToSaveString());
		}

		/// <summary>
		/// The whole file is read before CreateText truncates it. The first header line is
		/// replaced, or with empty text cut back to before a '#' found at or before the header end,
		/// or dropped when none is found past index 0. With no header, non-empty text is written as
		/// a new first line.
		/// </summary>
		internal static void SetPythonInterpreter(string path, string interpreterText)
		{
			bool flag = true;
			int num = -1;
			string[] array = File.ReadAllLines(path);
			for (int i = 0; i < array.Length; i++)
			{
				int length;
				if (!ScriptFile.TryMatchInterpreterHeader(array[i], out length))
				{
					continue;
				}
				flag = false;
				if (string.IsNullOrEmpty(interpreterText))
				{
					int commentStart = array[i].LastIndexOf('#', length);
					if (commentStart > 0)
					{
						array[i] = array[i].Substring(0, commentStart);
					}
					else
					{
						array[i] = string.Empty;
						num = i;
					}
				}
				else
				{
					array[i] = array[i].Substring(0, length) + interpreterText;
				}
				break;
			}
			StreamWriter streamWriter = File.CreateText(path);
			try
			{
				if (flag && !string.IsNullOrEmpty(interpreterText))
				{
					streamWriter.WriteLine(PythonNETRunner.Key_PythonTag + interpreterText);
				}
				for (int j = 0; j < array.Length; j++)
				{
					if (j != num)
					{
						streamWriter.WriteLine(array[j]);
					}
				}
			}
			finally
			{
				((IDisposable)streamWriter)?.Dispose();
			}
		}

		/// <summary>
		/// Order: free the pause loop, remove the trace, shut down the IronPython runtime, mark the
		/// abort as expected, then abort the thread. A run on the caller's thread has no thread to
		/// abort.
		/// </summary>
		internal void Kill()
		{
			IsQuitting = true;
			Paused = false;
			breakNext = false;
			if (engine != null)
			{
				IronPython.Hosting.Python.SetTrace(engine, (TracebackDelegate)null);
			}
			engine?.Runtime.Shutdown();
			expectAbortException = true;
			if (executionThread != null)
			{
				AbortThreadAsync(executionThread);
				executionThread = null;
			}
		}

		/// <summary>
		/// Aborts and then waits up to 2 s for the thread on the thread pool, so the caller is not
		/// blocked.
		/// </summary>
		internal static async void AbortThreadAsync(Thread executionThread)
		{
			await Task.Run(delegate
			{
				executionThread.Abort();
				executionThread.Join(2000);
			});
		}

		internal void StepInto()
		{
			breakNext = true;
			Paused = false;
		}

		/// <summary>
		/// Records the current depth so lines inside deeper calls are passed over; CanPause breaks
		/// again only at this depth or a shallower one.
		/// </summary>
		internal void StepOver()
		{
			passUntil = stackDepth;
			passWhile = 0;
			breakNext = false;
			Paused = false;
		}

		internal void StepOut()
		{
			// Clears any step-over target so only the StepOut depth test applies.
			passUntil = 0;
			passWhile = stackDepth;
			breakNext = false;
			Paused = false;
		}

		/// <summary>
		/// Clears all step targets, so only breakpoints from CheckBreak pause again.
		/// </summary>
		internal void Continue()
		{
			passUntil = (passWhile = 0);
			breakNext = false;
			Paused = false;
		}

		internal void RefreshNode(ScriptWatch.VariableNode variableNode, Action<object> updateNode)
		{
			builtinDebugger.RefreshNode(variableNode, updateNode);
		}

		/// <summary>
		/// "pcpy" always resolves. Python.NET asks the built-in debugger; IronPython checks the
		/// current frame's locals first, then its globals, and gives false with no frame.
		/// </summary>
		public bool TryGetValue(string word, out object value, Action<string> showTipCallback)
		{
			value = null;
			if ("pcpy".Equals(word))
			{
				value = pcpy;
				return true;
			}
			if (UsePythonNet)
			{
				return builtinDebugger.TryGetValue(word, out value, showTipCallback);
			}
			if (currentFrame?.f_locals is PythonDictionary locals && isLocalVar(locals, word))
			{
				locals.TryGetValue(word, out value);
				return true;
			}
			if (currentFrame?.f_globals != null)
			{
				return currentFrame.f_globals.TryGetValue(word, out value);
			}
			return false;
		}

		/// <summary>
		/// Keys are compared by their string form, so a non-string key matches when its ToString
		/// equals the word.
		/// </summary>
		private bool isLocalVar(PythonDictionary locals, string word)
		{
			foreach (object item in locals.keys())
			{
				if (item.ToString() == word)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True only for a non-debug Python.NET run of a non-.pyb script tagged NotRunInThread; any
		/// failure while loading tags gives false.
		/// </summary>
		private bool willCrashOnOtherThreads(string scriptName, bool debug)
		{
			try
			{
				if (UsePythonNet && !debug)
				{
					if (PybFile.Instance.IsPyb(scriptName))
					{
						return false;
					}
					ScriptFile scriptFile = new ScriptFile(ScriptBase.GetScriptPath(scriptName), null);
					scriptFile.LoadTags();
					if (scriptFile.HasTag("NotRunInThread"))
					{
						return true;
					}
				}
			}
			catch
			{
			}
			return false;
		}
	}
}
