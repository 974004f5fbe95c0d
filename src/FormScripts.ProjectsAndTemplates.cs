/*
 * Backs the script panel's editing and running with helpers for the toolbar, the JupyterLab
 * window, closing editor tabs, keyboard shortcuts in the Scintilla editor and resetting the UI
 * when a run stops. The nested classes each hold captured values and supply a method used as a
 * callback: running a script, showing a debug break or run error, dwell tooltips, updating
 * editor-driven toolbar state, validating the new-project dialog and installing packages. The
 * lineNumbersByName dictionary, keyed by file path, is shared: RegisterFile adds paths during an
 * install, ApplyInterpreter gives each registered path the new interpreter, and ConfirmRefresh
 * removes a path before its file is reloaded. labForm and savedLabBounds outlive a single Jupyter
 * window, so a later call can reuse that window or restore its size and position.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Scripts;
using PCSWMM.Utility;
using ScintillaNET;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PCSWMM;

public partial class FormScripts : UserControl, IPanelHost, IProgressBar, IPanelOutputParent, IScriptHost, IListHost, ITabHost
{
	private void CollapseOverflowingBar(StyledToolbar toolbar)
	{
		// The toolbar counts as already collapsed once its first command is image-only, so the
		// switch runs at most once. It happens only when the right edge of gclass113_1 plus the
		// form margin is wider than this control.
		if (toolbar.Commands[0].Properties.Style != CommandStyle.Image && gclass113_1.Right + LayoutHelpers.FormMargin > base.Width)
		{
			for (int i = 0; i < toolbar.Commands.Count; i++)
			{
				toolbar.Commands[i].Properties.Style = CommandStyle.Image;
			}
			if (toolbar == gclass113_5)
			{
				// Only gclass113_5 has its minimum size cleared, letting it shrink to the narrower
				// image-only layout.
				gclass113_5.MinimumSize = new Size(0, 0);
			}
			pnlHeader.Refresh();
		}
	}

	private void RetryAfterDelay()
	{
		// Blocks the calling thread for three seconds before calling ShowJupyterOnUiThread.
		Thread.Sleep(3000);
		ShowJupyterOnUiThread();
	}

	private void StopJupyterLab()
	{
		// Does nothing unless a kernel is recorded as started.
		if (!IsKernelStarted())
		{
			return;
		}
		// The Jupyter command stays disabled while the stop runs. Both the success path and the
		// catch enable it again.
		jupyterCommand.Enabled = false;
		try
		{
			// An unset or non-numeric "lab_pid" becomes 0. GetProcessById throws when no such
			// process exists, and the catch below turns that into an error dialog, clearing the
			// kernel flag and enabling the Jupyter command again.
			Process processById = Process.GetProcessById(AppHelpers.ToIntOrZero(Environment.GetEnvironmentVariable("lab_pid")));
			if (processById != null)
			{
				// Brings the process window to the front and sends it Ctrl+C through SendKeys
				// before killing it, so the keystroke reaches that window.
				NativeMethods.SetForegroundWindow(processById.Handle);
				SendKeys.SendWait("^C");
				processById.Kill();
			}
			// Assigning an empty string removes the variable from this process's environment.
			Environment.SetEnvironmentVariable("kernel_started", "");
			AppHelpers.ShowSuccessDialog(closeDialogCommand.Properties.Text, "JupyterLab", Localizer2.GetLocalizedString("10755"), null);
			jupyterCommand.Enabled = true;
		}
		catch (Exception ex)
		{
			// Only ArgumentException clears the flag. GetProcessById raises it for an id with no
			// running process, including 0. Other failures, such as Kill throwing, leave the flag
			// set.
			if (ex is ArgumentException)
			{
				Environment.SetEnvironmentVariable("kernel_started", "");
			}
			jupyterCommand.Enabled = true;
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void OpenJupyterWindow()
	{
		jupyterCommand.Enabled = true;
		mainForm.CloseBar();
		pcswmmEngine.InitProject();
		// A window that is still open is reused, and no second browser is created.
		if (labForm != null && !labForm.IsDisposed)
		{
			labForm.Show();
			AppHelpers.BringFormToFront(labForm);
			return;
		}
		int port = AppHelpers.ToIntOrZero(Environment.GetEnvironmentVariable("lab_port"));
		string url = string.Format("http://localhost:{0}/lab", port);
		string caption = DefaultPythonInterpreter.GetInstance().Caption;
		caption = "PCSWMM - " + string.Format(Localizer2.GetLocalizedString("10756"), caption);
		PyForm pyForm = pcswmmEngine.Form(caption, null, pcswmmEngine.Enum.ButtonType.Nothing, pcswmmEngine.Enum.FormBorderStyle.Sizable);
		pyForm.HelpLink = "https://help.example/124486";
		var webView = pyForm.add_browser2(1200, 900, null);
		webView.Dock = pcswmmEngine.Enum.Dock.Fill;
		webView.NavigationCompleted += delegate(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
		{
			if (!e.IsSuccess)
			{
				Thread.Sleep(1000);
			}
		};
		webView.Source = new Uri(url, UriKind.Absolute);
		HelpButton.AttachTo(webView, 266);
		webView.BackColor = Color.FromArgb(255, 255, 255);
		// The handler saves the bounds and clears labForm, so the next call builds a fresh window
		// in the same place.
		pyForm.Form.FormClosed += OnJupyterFormClosed;
		labForm = pyForm.Form;
		HelpAwareForm gForm = labForm as HelpAwareForm;
		if (gForm != null)
		{
			gForm.HelpEnabled = true;
			gForm.HelpTopic = 266;
		}
		pyForm.InitForm();
		pyForm.Form.TopMost = false;
		pyForm.Form.Icon = Resources.pcswmm;
		pyForm.Form.ShowIcon = true;
		pyForm.Form.Owner = mainForm;
		pyForm.Form.MaximizeBox = true;
		pyForm.Form.MinimizeBox = true;
		pyForm.Form.Show();
		// savedLabBounds is empty until a window has closed once, so the first window keeps its
		// initial size.
		if (!savedLabBounds.IsEmpty)
		{
			pyForm.Form.Bounds = savedLabBounds;
		}
	}

	private void OnJupyterFormClosed(object sender, FormClosedEventArgs e)
	{
		if (labForm != null)
		{
			savedLabBounds = labForm.Bounds;
		}
		labForm = null;
	}

	private bool RemoveItemsUnlessCancelled(TabStrip tabStrip)
	{
		// Copies the tabs to an array because RemoveTab changes the strip while the loop runs.
		DraggableTab[] tabs = tabStrip.GetTabs().ToArray();
		foreach (DraggableTab tab in tabs)
		{
			DockEventArgs args = new DockEventArgs(tab);
			// Each tab goes through the normal closing handler. The first one marked handled stops
			// the loop and returns false, but tabs before it have already been removed. An empty
			// strip returns true.
			HandleEditorClosing(tabStrip, args);
			if (args.GetHandled())
			{
				return false;
			}
			tabStrip.RemoveTab(tab);
		}
		return true;
	}

	internal static void RenameToPy(string path)
	{
		// For example, "script.txt" becomes "script.py". Any failure of File.Move, such as an
		// existing target or a missing source, is swallowed and the file stays as it was.
		string pyPath = Path.ChangeExtension(path, ".py");
		try
		{
			File.Move(path, pyPath);
		}
		catch
		{
		}
	}

	internal static void OpenTemplateFile(string path)
	{
		// Null or empty paths are ignored. Otherwise the path is only entered into the recent
		// list, and the out value is discarded.
		if (!string.IsNullOrEmpty(path))
		{
			FormTemplate.UpdateRecentList(path, AppContext.MainForm.GetRecentProjects(), out var _);
		}
	}

	private static void SkipMatchingChar(char closingChar, ref AutoCloseState state)
	{
		int currentPosition = state.Editor.CurrentPosition;
		// The cast compares the character code at the caret with the typed closing character. On a
		// match the key press is suppressed and the caret moves over the existing character
		// instead of inserting a second one.
		if ((ushort)state.Editor.GetCharAt(currentPosition) == closingChar)
		{
			state.KeyArgs.SuppressKeyPress = true;
			state.Editor.CurrentPosition++;
			// Moving the anchor along with the caret keeps the selection empty.
			state.Editor.AnchorPosition++;
			if (closingChar == ')' || closingChar == ']')
			{
				// Typing ) or ] closes an argument list, so any open call tip is cancelled.
				if (state.Editor.CallTipActive)
				{
					state.Editor.CallTipCancel();
				}
			}
		}
	}

	internal static bool IsFoldHeader(Line line)
	{
		// This is an equality test. A line whose flags combine Header with another flag, such as
		// White, returns false.
		return line.FoldLevelFlags == FoldLevelFlags.Header;
	}

	private void HandleShortcutKey(ref KeyDownContext context)
	{
		// Handled is set up front and reset at the end, so only the keys matched below count as
		// handled.
		context.KeyArgs.Handled = true;
		Keys keyCode = context.KeyArgs.KeyCode;
		// The Keys.N comparison splits the cases: N, F, G and H fall in the first switch, and S
		// and Q in the second.
		if (keyCode <= Keys.N)
		{
			switch (keyCode)
			{
			case Keys.N:
				newScriptCommand.PerformClick();
				return;
			case Keys.F:
				// F, H and G open the find/replace window with modes 0, 1 and 2.
				ShowFindReplace(0);
				return;
			case Keys.G:
				ShowFindReplace(2);
				return;
			case Keys.H:
				ShowFindReplace(1);
				return;
			}
		}
		else
		{
			switch (keyCode)
			{
			case Keys.S:
			{
				// Saves the editor that raised the key if it is a ScriptEditor, otherwise the
				// current editor.
				ScriptEditor scriptEditor = context.Sender as ScriptEditor;
				if (scriptEditor != null)
				{
					SaveScriptEditor(scriptEditor);
				}
				else
				{
					SaveScriptEditor(CurrentEditor);
				}
				return;
			}
			case Keys.Q:
				commentCommand_Click(context.Sender, null);
				return;
			}
		}
		// Reached for every unmatched key from either switch.
		context.KeyArgs.Handled = false;
	}

	private void CloseFindReplace()
	{
		try
		{
			// With no open window these calls do nothing. If Close or Dispose throws, the
			// exception is swallowed and the field keeps its old reference.
			findReplaceForm?.Close();
			findReplaceForm?.Dispose();
			findReplaceForm = null;
		}
		catch
		{
		}
	}

	internal static bool ProjectExists(string name)
	{
		// A project counts only if its folder holds a matching project file. For example, "Flow"
		// requires <ScriptFolder>\Flow\Flow.pyproj, and the folder alone is not enough.
		string path = Path.Combine(ScriptBase.ScriptFolder, name);
		if (Directory.Exists(path))
		{
			path = Path.Combine(path, name + ".pyproj");
			return File.Exists(path);
		}
		return false;
	}

	private string PromptForFileName()
	{
		string prompt = Localizer2.GetLocalizedString("9755");
		string result = Localizer2.GetLocalizedString("2072");
		// The localized text in result is passed by value before the out parameter overwrites it.
		// The current editor's file name is the default, and ScriptExists rejects names already in
		// use. The method returns null when the prompt does not succeed.
		if (PrintPage.PromptAndValidateName(out result, CurrentEditor?.File.Name, true, prompt, result, ScriptExists))
		{
			return result;
		}
		return null;
	}

	private void StopExecution()
	{
		// The stopwatch stops before FormatElapsedTime reads it, so the status shows the final run
		// time.
		runStopwatch.Stop();
		runTimer.Stop();
		// Flags the execution context to quit. The buttons are then reset to their idle state, the
		// workspace is saved and the watch values are cleared.
		ExecContext.IsQuitting = true;
		SetRunStatus(string.Format(Localizer2.GetLocalizedString("10215"), FormatElapsedTime()), NUIManager.Palette.Control);
		SetDebugButtonHandler(debugCommand2_Click, false);
		stopCommand.Enabled = false;
		runCommand.Enabled = true;
		SetRunCommandsEnabled(false);
		debugCommand2.Enabled = true;
		SaveWorkspace();
		scriptWatch.ResetValues();
	}

	[Serializable]
	private sealed class EventHandlerCache
	{
		public static EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs> NavigationCompletedHandler;

		public static Func<ScriptEditor, bool> HasUnsavedChangesFilter;

		public static Action OpenAllTemplatesAction;

		public static readonly EventHandlerCache Instance = new EventHandlerCache();

		internal void OnNavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
		{
			if (!e.IsSuccess)
			{
				Thread.Sleep(1000);
			}
		}

		internal bool HasUnsavedChanges(ScriptEditor editor)
		{
			return editor.HasChanged;
		}

		internal void OpenAllTemplates()
		{
			// Writes the script list into an IniFile for each path FormTemplate reports as opened.
			foreach (string item in FormTemplate.GetOpenedFilePaths())
			{
				SaveScriptList(AppContext.MainForm, new IniFile(item));
			}
		}
	}

	private sealed class RunMessageState
	{
		public FormScripts Owner;

		public string Message;

		public bool Flag;

		internal void UpdateStatusBar()
		{
			Owner.WriteRunLine(Message, Flag);
			Owner.statusBar.Refresh();
			// DoEvents runs pending window messages, so the new run line and status bar repaint
			// before control returns.
			System.Windows.Forms.Application.DoEvents();
		}
	}

	private sealed class ScriptRunContext
	{
		public FormScripts Owner;

		public bool DebugMode;

		public PyInterpreter Interpreter;

		public string ScriptPath;

		internal void RunScript()
		{
			Owner.ExecContext.Run(Interpreter, ScriptPath, Owner.consoleWriter, DebugMode);
		}
	}

	private sealed class CloseFormState
	{
		public HelpAwareForm Form;

		internal void CloseForm()
		{
			Form.Close();
		}
	}

	private sealed class NewProjectContext
	{
		public CaptionTextBox NameTextBox;

		public NRadioButton ProjectRadioButton;

		public FormScripts Owner;

		public string FieldCaption;

		public Func<string, bool> NameExists;

		public string ErrorCaption;

		public PyForm Dialog;

		internal void FocusEditor(object sender, EventArgs e)
		{
			NameTextBox.Focus();
		}

		internal bool ProjectOrDiskFileExists(string name)
		{
			// The duplicate check follows the radio choice: the project explorer when the project
			// option is enabled and checked, otherwise a script file on disk.
			if (ProjectRadioButton.Enabled && ProjectRadioButton.Checked)
			{
				return Owner.codeExplorer.ProjectFileExists(name);
			}
			return File.Exists(ScriptBase.GetScriptPath(name));
		}

		internal void CreateProject(int buttonIndex)
		{
			string name = NameTextBox.Text.Trim();
			string message;
			// An empty name gets a message built from FieldCaption. Otherwise ValidateTemplateName
			// sets message, which stays null when the name is valid.
			if (string.IsNullOrEmpty(name))
			{
				message = AppHelpers.FormatCaption(FieldCaption);
			}
			else
			{
				PrintPage.ValidateTemplateName(name, NameExists, out message, null, false);
			}
			// Any message shows a modal error and returns, leaving the dialog open for another
			// try.
			if (message != null)
			{
				FormMessage formMessage = new FormMessage(message, ErrorCaption, MessageButtons.OK, MessageBoxIcon.Hand);
				formMessage.Owner = Owner.mainForm;
				formMessage.TopMost = true;
				formMessage.ShowDialog();
				formMessage.Dispose();
				return;
			}
			// The dialog is closed before the project or script is created; PyForm.show disposes it
			// once its modal loop has ended (under Mono the loop's form must live until then, as
			// the new editor's menus are owned by it).
			Dialog.Form.Close();
			// This uses the same enabled-and-checked test as ProjectOrDiskFileExists, so
			// validation and creation agree on the kind.
			if (ProjectRadioButton.Enabled && ProjectRadioButton.Checked)
			{
				Owner.codeExplorer.NewProjectFile(name, string.Empty);
			}
			else
			{
				Owner.SetScriptContent(name, "");
			}
		}
	}

	private sealed class InstallContext
	{
		public string StartupFilePath;

		public string StartupFileName;

		public pyiInstaller Installer;

		public FormScripts Owner;

		public string ProjectPath;

		public bool ShouldAddProject;

		public bool SkipAllExisting;

		public bool OverwriteAll;

		public string MessageCaption;

		public string TargetDirectory;

		internal void CaptureStartupFile(string path)
		{
			// Only the first match is kept. The name test ignores case, so "main.py" matches
			// "C:\x\MAIN.PY".
			if (StartupFilePath == null && IsNamedFile(path))
			{
				StartupFilePath = path;
			}
		}

		internal bool IsNamedFile(string path)
		{
			return Path.GetFileName(path).Equals(StartupFileName, StringComparison.OrdinalIgnoreCase);
		}

		internal void RegisterFile(string path)
		{
			ScriptFile fileByPath = Owner.codeExplorer.GetFileByPath2(path);
			// Adds the path with the value 8 only if it is absent. The explorer file, when known,
			// has its cached write time reset to DateTime.MinValue.
			if (!Owner.lineNumbersByName.ContainsKey(path))
			{
				Owner.lineNumbersByName.Add(path, 8);
			}
			if (fileByPath != null)
			{
				fileByPath.SetCachedWriteTime(default(DateTime));
			}
		}
	}

	private sealed class InstallFilter
	{
		public TPyProject Project;

		public string OverwritePrompt;

		public InstallContext Context;

		internal void ApplyInterpreter()
		{
			PyInterpreter newInterpreter = Context.Installer.NewInterpreter;
			if (newInterpreter == null)
			{
				return;
			}
			newInterpreter.ResetPackages();
			foreach (string key in Context.Owner.lineNumbersByName.Keys)
			{
				ScriptExec.SetPythonInterpreter(key, newInterpreter);
			}
			if (Context.ProjectPath != null)
			{
				if (Project == null && Context.ShouldAddProject)
				{
					Project = Context.Owner.codeExplorer.AddProject(Context.ProjectPath);
				}
				if (Project != null)
				{
					ScriptFile fileByPath = Context.Owner.codeExplorer.GetFileByPath2(Project.StartupFilepath);
					if (PybFile.Instance.IsPyb(Project.StartupFilepath))
					{
						// fileByPath is null when the explorer does not know the path. The finally
						// block makes sure EndOperation follows BeginOperation even if the rewrite
						// throws.
						fileByPath?.BeginOperation();
						try
						{
							string metadata = PybFile.Instance.GetMetaData(Project.StartupFilepath, false);
							// An existing interpreter header is replaced in place. Otherwise a new
							// header line ending in CRLF is put before the metadata.
							if (ScriptFile.TryMatchInterpreterHeader(metadata, out var _))
							{
								metadata = PybFile.Instance.ReplacePythonInterpreter(metadata, newInterpreter.ToSaveString());
							}
							else
							{
								metadata = PythonNETRunner.Key_PythonTag + newInterpreter.ToSaveString() + "\r\n" + metadata;
							}
							PybFile.Instance.SaveMetaDataNotInUse(Project.StartupFilepath, metadata);
						}
						finally
						{
							fileByPath?.EndOperation();
						}
					}
					// The explorer is refreshed only for an editor whose window handle exists.
					if (Context.Owner.TryGetEditor(fileByPath, out var editor) && editor.IsHandleCreated)
					{
						Context.Owner.codeExplorer.RefreshFile(fileByPath, editor);
					}
				}
			}
			if (Context.StartupFilePath != null && File.Exists(Context.StartupFilePath))
			{
				Context.Owner.RunScriptAsync(Context.StartupFilePath, newInterpreter);
			}
		}

		internal bool ConfirmOverwrite(string filePath, string displayName)
		{
			// New files always return true. For an existing file, SkipAllExisting returns false
			// and OverwriteAll returns true without asking. Otherwise Yes2All sets OverwriteAll
			// and returns true, No returns false, No2All sets SkipAllExisting and returns false,
			// and any other answer returns true.
			if (File.Exists(filePath))
			{
				if (Context.SkipAllExisting)
				{
					return false;
				}
				if (!Context.OverwriteAll)
				{
					switch (FormMessage.ShowTextWithKindCaption(string.Format(OverwritePrompt, displayName), Context.MessageCaption, MessageButtons.YesNoToAll, MessageBoxIcon.Question))
					{
					case DlgResult.Yes2All:
						Context.OverwriteAll = true;
						break;
					case DlgResult.No:
						return false;
					case DlgResult.No2All:
						Context.SkipAllExisting = true;
						return false;
					}
				}
			}
			return true;
		}

		internal void ImportZipArchive(string archivePath)
		{
			if (string.IsNullOrEmpty(archivePath) || !File.Exists(archivePath))
			{
				return;
			}
			// For "demo.zip" this is "demo", and entries go under <notebooks root>\demo, which is
			// created if missing.
			string path = Path.GetFileNameWithoutExtension(archivePath);
			string path2 = Path.Combine(DefaultPythonInterpreter.GetNotebooksRootFolder(), path);
			if (!Directory.Exists(path2))
			{
				Directory.CreateDirectory(path2);
			}
			using (ZipArchive zipArchive = ZipFile.OpenRead(archivePath))
			{
				ProgressCounter progress = new ProgressCounter(Context.Owner, string.Format(Localizer2.GetLocalizedString("2815"), Path.GetFileName(archivePath)), zipArchive.Entries.Count, false);
				foreach (ZipArchiveEntry entry in zipArchive.Entries)
				{
					// Every entry, including those skipped below, advances the progress count
					// toward Entries.Count.
					progress.Increment(0);
					// Entries with an empty Name are directory entries and are not extracted.
					if (string.IsNullOrEmpty(entry.Name))
					{
						continue;
					}
					string fileName;
					string baseFolder;
					// An entry already under the archive's name, such as "demo/a.ipynb", is placed
					// relative to the notebooks root. It ends up in <root>\demo\a.ipynb and not in
					// <root>\demo\demo\a.ipynb.
					if (entry.FullName.StartsWith(path, StringComparison.OrdinalIgnoreCase))
					{
						baseFolder = DefaultPythonInterpreter.GetNotebooksRootFolder();
					}
					else
					{
						baseFolder = path2;
					}
					fileName = Path.Combine(baseFolder, entry.FullName);
					// Entries whose combined path resolves outside the base folder, for example
					// through "..", are skipped.
					if (!IsInsideFolder(fileName, baseFolder))
					{
						continue;
					}
					// TargetDirectory is overwritten for each entry and ends as the folder of the
					// last one reached.
					Context.TargetDirectory = Path.GetDirectoryName(fileName);
					if (!Directory.Exists(Context.TargetDirectory))
					{
						Directory.CreateDirectory(Context.TargetDirectory);
					}
					// The full path is passed as the display name, so the prompt shows where the
					// file would go.
					if (ConfirmOverwrite(fileName, fileName))
					{
						// overwrite is true because ConfirmOverwrite has already decided whether
						// an existing file may be replaced.
						entry.ExtractToFile(fileName, overwrite: true);
					}
				}
				progress.Finish();
			}
		}

		private static bool IsInsideFolder(string filePath, string folder)
		{
			// An empty folder means the current directory. The trailing separator keeps
			// "C:\n\demo" from accepting "C:\n\demo2\x". The comparison ignores case.
			string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
	}

	private sealed class FileChangeContext
	{
		public FormScripts Owner;

		public ScriptFile Script;

		internal void RefreshFileTree()
		{
			// Reloads the script in the explorer without tying it to an editor.
			Owner.codeExplorer.RefreshFile(Script, null);
		}
	}

	private sealed class FileChangeWatcher
	{
		public ScriptEditor Editor;

		public FileChangeContext Context;

		internal void ConfirmRefresh()
		{
			// Drops the path's entry from lineNumbersByName, if present, before reloading the
			// script into the given editor.
			if (Context.Owner.lineNumbersByName != null && Context.Owner.lineNumbersByName.ContainsKey(Context.Script.FilePath))
			{
				Context.Owner.lineNumbersByName.Remove(Context.Script.FilePath);
			}
			Context.Owner.codeExplorer.RefreshFile(Context.Script, Editor);
		}
	}

	private sealed class DebugBreakContext
	{
		public FormScripts Owner;

		public int LineIndex;

		public string FilePath;

		internal void ShowBreakpoint()
		{
			Owner.runStopwatch.Stop();
			Owner.runTimer.Stop();
			Owner.SetRunStatus(string.Format(Localizer2.GetLocalizedString("10214"), LineIndex + 1, FilePath.Substring(ScriptBase.ScriptFolder.Length)), ScriptEditorHelper.PauseColour);
			IFileItem fileByPath = Owner.codeExplorer.GetFileByPath(FilePath);
			if (fileByPath != null)
			{
				Owner.SetDebugButtonHandler(Owner.ContinueDebugClick, true);
				Owner.SetRunCommandsEnabled(true);
				Owner.OpenEditor(fileByPath)?.Break(LineIndex);
				Owner.scriptWatch.RefreshValues();
				NativeMethods.SetForegroundWindow(Owner.Handle);
			}
			else
			{
				// A break in a file the explorer does not list is not shown. Execution steps out
				// of it instead.
				Owner.ExecContext.StepOut();
			}
		}
	}

	private sealed class ExecutionErrorContext
	{
		public FormScripts Owner;

		public string FilePath;

		public int LineIndex;

		public string ErrorMessage;

		internal void ShowRunError()
		{
			Owner.runStopwatch.Stop();
			Owner.runTimer.Stop();
			IFileItem fileByPath = Owner.codeExplorer.GetFileByPath(FilePath);
			// A known file kills the run first. In debug mode the error is marked at its line in
			// the editor, and otherwise, as for unknown files, ExecContext shows it.
			if (fileByPath != null)
			{
				Owner.ExecContext.Kill();
				if (Owner.ExecContext.Debug)
				{
					Owner.OpenEditor(fileByPath).DisplayError(LineIndex, ErrorMessage);
				}
				else
				{
					Owner.ExecContext.ShowError();
				}
			}
			else
			{
				Owner.ExecContext.ShowError();
			}
		}
	}

	private sealed class EditorUpdateUIContext
	{
		public FormScripts Owner;

		public ScriptEditor Editor;

		internal void UpdateEditorUI(object sender, UpdateUIEventArgs e)
		{
			// Syncs the caret position, the comment/uncomment command and the breakpoint command
			// to the current line on each UI update. Any exception is swallowed and does not
			// propagate into the editor's event.
			try
			{
				Owner.SetPositionStatus(ScriptEditorHelper.GetPosition(Editor.Editor));
				Owner.clearBreakpointsCommand.Enabled = Editor.HasBreak;
				if (Editor.IsCommented(Editor.Editor.CurrentLine))
				{
					Owner.commentCommand.Properties.ImageInfo.Image = Resources._16_uncomment;
					Owner.commentCommand.Properties.Text = Owner.replacePattern;
					Owner.commentCommand.Properties.TooltipText = Owner.fileFilter;
				}
				else
				{
					Owner.commentCommand.Properties.ImageInfo.Image = Resources._16_comment;
					Owner.commentCommand.Properties.Text = Owner.searchPattern;
					Owner.commentCommand.Properties.TooltipText = Owner.statusMessage;
				}
				if (Editor.CanBreak(Editor.Editor.CurrentLine))
				{
					Owner.addBreakpointCommand.Enabled = true;
					// On a breakable line the icon shows removal if the line already has a
					// breakpoint, and addition otherwise.
					Owner.addBreakpointCommand.Properties.ImageInfo.Image = (Editor.IsBrokenLine(Editor.Editor.CurrentLine) ? Resources.debug_br_del_red16 : Resources.debug_br_add_red16);
				}
				else
				{
					Owner.addBreakpointCommand.Enabled = false;
				}
				Owner.UpdateCollapseCommand(Editor.Editor);
			}
			catch
			{
			}
		}
	}

	private sealed class DwellContext
	{
		public FormScripts Owner;

		public Scintilla Editor;

		internal void ShowDwellTip(object sender, DwellEventArgs e)
		{
			DwellTipInvokeContext tipContext = new DwellTipInvokeContext();
			tipContext.Context = this;
			tipContext.DwellArgs = e;
			try
			{
				// Tooltips appear only while execution is paused. The value may arrive later
				// through ShowTipSafely.
				if (!Owner.ExecContext.Paused)
				{
					return;
				}
				string wordFromPosition = Editor.GetWordFromPosition(tipContext.DwellArgs.Position);
				if (!string.IsNullOrEmpty(wordFromPosition) && Owner.ExecContext.TryGetValue(wordFromPosition, out var value, tipContext.ShowTipSafely))
				{
					// A Python.Runtime.PyObject value is not shown here.
					if (!(value is Python.Runtime.PyObject))
					{
						Editor.CallTipShow(tipContext.DwellArgs.Position, $"{wordFromPosition} = {value}");
					}
				}
			}
			catch
			{
			}
		}
	}

	private sealed class DwellTipInvokeContext
	{
		public DwellEventArgs DwellArgs;

		public DwellContext Context;

		internal void ShowTipSafely(string text)
		{
			// The callback may run off the UI thread, so the call tip is marshalled to the
			// editor's thread with Invoke.
			if (Context.Editor.InvokeRequired)
			{
				Action<int, string> method = Context.Editor.CallTipShow;
				Context.Editor.Invoke(method, DwellArgs.Position, text);
			}
			else
			{
				Context.Editor.CallTipShow(DwellArgs.Position, text);
			}
		}
	}

	private sealed class DwellTipCancelContext
	{
		public FormScripts Owner;

		public Scintilla Editor;

		internal void CancelDwellTip(object sender, DwellEventArgs e)
		{
			// Cancels the tip only while paused, matching when ShowDwellTip shows one.
			if (Owner.ExecContext.Paused)
			{
				Editor?.CallTipCancel();
			}
		}
	}
}
