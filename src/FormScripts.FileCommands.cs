/*
 * Implements the script workspace's file and editor handling: opening files into tabs, run-status
 * text, keyboard dispatch for running and stepping, find/replace and go-to-line, splitter
 * painting, teardown on close, and creating, pasting, duplicating and renaming scripts and
 * projects. The editorsByFile dictionary is the shared map from file items to their editors;
 * OpenEditor fills it, GetOpenedFiles reads its keys and PromptSaveAndClose scans its values for
 * unsaved changes. Key events pass through HandleKeyDown, which filters by focus, debounces with
 * IsRepeatKey and sends run or step requests through RunDebugAction. PromptSaveAndClose stores the
 * bounds and splitter distances that FormScripts_Load restores the next time the panel loads.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Scripts;
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class FormScripts : System.Windows.Forms.UserControl, IPanelHost, IProgressBar, PCSWMM.Scripts.IPanelOutputParent, PCSWMM.Scripts.IScriptHost, IListHost, ITabHost
{
	/// <summary>
	/// Returns a copy of the dictionary keys, so callers can iterate it while tabs open or close. A
	/// key whose editor was disposed stays listed until OpenEditor next meets that file.
	/// </summary>
	public List<PCSWMM.Scripts.IFileItem> GetOpenedFiles()
	{
		return editorsByFile.Keys.ToList();
	}

	private PCSWMM.Scripts.ScriptEditor OpenEditor(PCSWMM.Scripts.IFileItem file)
	{
		try
		{
			// ScriptFile items get LoadScript called on every open, including when an editor for
			// them already exists.
			ScriptFile scriptFile = file as ScriptFile;
			if (scriptFile != null)
			{
				scriptFile.LoadScript();
			}
			// A disposed editor is dropped from the map so that the branch below builds a new one
			// instead of returning a dead control.
			if (editorsByFile.ContainsKey(file) && editorsByFile[file].IsDisposed)
			{
				editorsByFile.Remove(file);
			}
			// A new editor's tab always starts in editorA and is selected there.
			if (!editorsByFile.ContainsKey(file))
			{
				editorsByFile[file] = CreateScriptEditor(file);
				editorA.AddTab(editorsByFile[file].Tab);
				editorA.SelectedTab = editorsByFile[file].Tab;
			}
			DraggableTab tab = editorsByFile[file].Tab;
			// A tab held by neither editor pane has been torn off. If its floating window still
			// has a handle, that window is brought to the front; otherwise the tab is put back
			// into editorA.
			if (tab.gcontrol11_0 == null || (tab.gcontrol11_0 != editorA && tab.gcontrol11_0 != editorB))
			{
				FormFloating formFloating = tab.gcontrol11_0?.TopLevelControl as FormFloating;
				if (formFloating != null && formFloating.IsHandleCreated)
				{
					NativeMethods.SetForegroundWindow(formFloating.Handle);
				}
				else
				{
					editorA.AddTab(tab);
				}
			}
			// Whichever container now holds the tab selects it, so a file already open in editorB
			// or a floating window is shown where it sits.
			tab.gcontrol11_0.SelectedTab = tab;
			return editorsByFile[file];
		}
		catch (Exception ex)
		{
			// On any failure the error is shown and null is returned, so callers must handle a
			// null editor.
			AppHelpers.ShowErrorDialog(ex);
		}
		return null;
	}

	private void RefreshExplorerStatus()
	{
		// The localized format receives the explorer's file count; interpreter loading then starts
		// asynchronously.
		staManager.Text = string.Format(Localizer2.GetLocalizedString("10207"), codeExplorer.FileCount);
		statusBar.Refresh();
		codeExplorer.LoadInterpreterAsync(pyInterpreters);
	}

	/// <summary>
	/// TimeSpan.Hours is only the hours component, so a run of 25h 3m 7s displays as (01:03:07).
	/// </summary>
	private string FormatElapsedTime()
	{
		string hours = runStopwatch.Elapsed.Hours.ToString("D2");
		string minutes = runStopwatch.Elapsed.Minutes.ToString("D2");
		string seconds = runStopwatch.Elapsed.Seconds.ToString("D2");
		return "(" + hours + ":" + minutes + ":" + seconds + ")";
	}

	/// <summary>
	/// The state object carries the name and flag to its UpdateStatusBar callback. Invoke runs that
	/// callback synchronously on the UI thread when the caller is on another thread.
	/// </summary>
	internal void ShowRunMessage(string scriptName, bool debug)
	{
		RunMessageState state = new RunMessageState();
		state.Owner = this;
		state.Message = scriptName;
		state.Flag = debug;
		if (InvokeRequired)
		{
			Action method = state.UpdateStatusBar;
			Invoke(method);
		}
		else
		{
			WriteRunLine(state.Message, state.Flag);
		}
	}

	private void WriteRunLine(string scriptName, bool debug)
	{
		// The prefix comes from startupText when the flag is true and from cancelText when it is
		// false.
		string line = (debug ? startupText : cancelText);
		string elapsed = FormatElapsedTime();
		// Pyb names are shown as they are. Other names get ".py" appended, so "model" after 65
		// seconds becomes "<prefix> model.py (00:01:05)".
		if (PCSWMM.Scripts.PybFile.Instance.IsPyb(scriptName))
		{
			line = line + " " + scriptName + " " + elapsed;
		}
		else
		{
			line = line + " " + scriptName + ".py " + elapsed;
		}
		SetRunStatus(line, PCSWMM.Scripts.ScriptEditorHelper.RunColour);
	}

	private void SetRunCommandsEnabled(bool enabled)
	{
		// The chained assignment gives debugCommand, stepOutCommand and stepOverCommand the same
		// Enabled value.
		bool flag3 = (debugCommand.Enabled = (stepOutCommand.Enabled = enabled));
		stepOverCommand.Enabled = flag3;
	}

	/// <summary>
	/// Before the action runs, the step commands are disabled and any call tip and step or error
	/// marks are cleared. Exceptions are shown rather than rethrown. stopCommand is enabled whether
	/// the action succeeded or failed, and this method leaves the step commands disabled.
	/// </summary>
	private void RunDebugAction(Action action)
	{
		SetRunCommandsEnabled(false);
		CurrentEditor?.Editor.CallTipCancel();
		CurrentEditor?.ClearMarks(PCSWMM.Scripts.ScriptEditorHelper.STEP_AND_ERROR_MARKS);
		try
		{
			action();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
		stopCommand.Enabled = true;
	}

	private void CheckPythonLibFolder()
	{
		try
		{
			// The IronPython libraries are installed only when the current editor has a defined
			// interpreter that is not PythonNet and no "Lib" folder exists beside the workbook.
			// Any exception, including one from a null CurrentEditor, lands in the empty catch, so
			// the check is skipped without notice.
			if (CurrentEditor.IsInterpreterDefined(out var interpreter) && !interpreter.IsPythonNet && !Directory.Exists(Path.Combine(Path.GetDirectoryName(FormMain.WorkbookPath), "Lib")))
			{
				DefaultPythonInterpreter.InstallIronPythonLibraries();
			}
		}
		catch
		{
		}
	}

	internal void ResetWatchValues()
	{
		scriptWatch.ResetValues();
	}

	/// <summary>
	/// Maps the typed key to the closing character it produces: Shift+0 gives ')' and Shift+quote
	/// gives '"' on a US layout, while unshifted ']' and quote give ']' and '\''. That character
	/// goes to SkipMatchingChar, with the editor and key args packed in a struct passed by
	/// reference. Other keys do nothing.
	/// </summary>
	private static void HandleAutoClose(Scintilla editor, System.Windows.Forms.KeyEventArgs keyArgs)
	{
		AutoCloseState state = default(AutoCloseState);
		state.Editor = editor;
		state.KeyArgs = keyArgs;
		if (state.KeyArgs.Shift)
		{
			if (state.KeyArgs.KeyCode == System.Windows.Forms.Keys.D0)
			{
				SkipMatchingChar(')', ref state);
			}
			else if (state.KeyArgs.KeyCode == System.Windows.Forms.Keys.OemQuotes)
			{
				SkipMatchingChar('"', ref state);
			}
		}
		else if (state.KeyArgs.KeyCode == System.Windows.Forms.Keys.OemCloseBrackets)
		{
			SkipMatchingChar(']', ref state);
		}
		else if (state.KeyArgs.KeyCode == System.Windows.Forms.Keys.OemQuotes)
		{
			SkipMatchingChar('\'', ref state);
		}
	}

	/// <summary>
	/// A single find/replace form is reused until it is disposed. It receives the line count, the
	/// 1-based caret line and the selection; with no editor open it receives 0, 0 and null.
	/// </summary>
	private void ShowFindReplace(int page)
	{
		if (findReplaceForm == null || findReplaceForm.IsDisposed)
		{
			findReplaceForm = new PCSWMM.Scripts.FormFindReplace(this);
		}
		findReplaceForm.Show();
		string selectedText = CurrentEditor?.Editor.SelectedText;
		int lineCount = 0;
		int currentLine = 0;
		if (CurrentEditor != null)
		{
			lineCount = CurrentEditor.Editor.Lines.Count;
			currentLine = CurrentEditor.Editor.CurrentLine + 1;
		}
		findReplaceForm.Show(page, lineCount, currentLine, selectedText);
	}

	/// <summary>
	/// The line argument is zero-based. An out-of-range line leaves the caret where it is, but the
	/// editor still gets focus.
	/// </summary>
	public void GotoLine(int line)
	{
		if (CurrentEditor == null)
		{
			return;
		}
		int count = CurrentEditor.Editor.Lines.Count;
		if (line >= 0 && line < count)
		{
			CurrentEditor.Editor.SuspendLayout();
			// Caret, selection start and selection end all move to the start of the line, which
			// clears any selection.
			CurrentEditor.Editor.SelectionEnd = (CurrentEditor.Editor.SelectionStart = (CurrentEditor.Editor.CurrentPosition = CurrentEditor.Editor.Lines[line].Position));
			int lastVisibleLine = CurrentEditor.Editor.FirstVisibleLine + CurrentEditor.Editor.LinesOnScreen;
			if (line < CurrentEditor.Editor.FirstVisibleLine || line > lastVisibleLine)
			{
				line = Math.Max(0, line - CurrentEditor.Editor.LinesOnScreen / 2);
				CurrentEditor.Editor.FirstVisibleLine = line;
			}
			CurrentEditor.Editor.ResumeLayout();
		}
		if (!CurrentEditor.Editor.Focused)
		{
			CurrentEditor.Editor.Focus();
		}
	}

	/// <summary>
	/// Only the first fold header is checked. When it exists, helpCommand is enabled and shows the
	/// collapse image if that header is expanded or the expand image if it is not. With no foldable
	/// lines the command is disabled.
	/// </summary>
	private void UpdateCollapseCommand(Scintilla editor)
	{
		ScintillaNET.Line line = editor.Lines.FirstOrDefault(IsFoldHeader);
		if (line != null)
		{
			helpCommand.Enabled = true;
			helpCommand.Properties.ImageInfo.Image = (line.Expanded ? PCSWMM.Properties.Resources.s_collapse : PCSWMM.Properties.Resources.s_expand);
		}
		else
		{
			helpCommand.Enabled = false;
		}
		barControls.Refresh();
	}

	private void FormScripts_Load(object sender, EventArgs e)
	{
		PCSWMM.Scripts.TPythonBuiltinDebugger.IDE = this;
		List = codeExplorer;
		mainForm = AppContext.MainForm;
		pnlEditorA.FillInfo.FillStyle = FillStyle.CustomPaint;
		pnlEditorB.FillInfo.FillStyle = FillStyle.CustomPaint;
		statusBar.Palette.BlendStyle = BlendStyle.LinearSweep;
		pnlOutputHeader.ShowDividerLine();
		scriptWatch.SetHeaderHeight(headerPanelA.Height - 1);
		codeExplorer.AddFileWatcher();
		// Minimum pane sizes derive from the explorer width: a 200-pixel explorer gives a
		// 150-pixel minimum for both the main left panel and the watch panel.
		splitMain.Panel1MinSize = codeExplorer.Width * 3 / 4;
		splitMain.FixedPanel = FixedPanel.Panel1;
		splitWatch.Panel2MinSize = splitMain.Panel1MinSize;
		splitWatch.FixedPanel = FixedPanel.Panel2;
		splitMain.Panel2MinSize = splitGap;
		ApplyColorScheme();
		if (!savedSplitBounds.IsEmpty)
		{
			Bounds = savedSplitBounds;
		}
		// A savedWidth of zero means no earlier close stored a layout. The main splitter then
		// takes the explorer width and the watch splitter takes the rest of the client width: a
		// client 1000 wide with a 200-wide explorer gives 200 and 800.
		if (savedWidth == 0)
		{
			savedWidth = codeExplorer.Width;
			savedHeight = base.ClientSize.Width - savedWidth;
		}
		splitMain.SplitterDistance = savedWidth;
		splitWatch.SplitterDistance = savedHeight;
		// This is set only while the panel is loaded; PromptSaveAndClose sets it back to null.
		sharedCodeExplorer = codeExplorer;
		codeExplorer.ResetFilter();
		RefreshExplorerStatus();
		// currentText, when set, is a path reopened through the explorer's file lookup.
		if (currentText != null)
		{
			OpenEditor(codeExplorer.GetFileByPath(currentText));
		}
		staManager.Width = codeExplorer.Width - 1;
		// staPosition is widened when needed so that it meets staManager's width, after allowing
		// for the space between its right edge and the status bar's edge. It is never narrowed.
		staPosition.Width = Math.Max(staPosition.Width, staManager.Width - (statusBar.Width - staPosition.Bounds.Right - 2));
	}

	internal void ApplyColorScheme()
	{
		NUIManager.ApplyPalette(this);
		NUIManager.ApplyPalette(codeExplorer);
		NUIManager.ApplyPalette(scriptWatch);
		NFillInfo fillInfo = headerPanelA.FillInfo;
		NFillInfo fillInfo2 = headerPanelB.FillInfo;
		// paletteColor starts as the palette's Control colour, used for this control's background,
		// the output header and both header panels.
		Color paletteColor = (BackColor = NUIManager.Palette.Control);
		pnlOutputHeader.BackColor = paletteColor;
		fillInfo2.Color = (fillInfo.Color = paletteColor);
		pnlEditorA.ApplyTheme();
		pnlEditorB.ApplyTheme();
		NControlBorder border = pnlEditorA.Border;
		NControlBorder border2 = pnlEditorB.Border;
		// paletteColor switches to the border colour for the divider line and both editor borders.
		// The splitOutput and splitViews backgrounds also take the border colour, so their gaps
		// read as lines.
		lnOverStatus.LineColor = paletteColor = NUIManager.Palette.ControlBorder;
		border2.BaseColor = (border.BaseColor = paletteColor);
		Color backColor = (splitOutput.BackColor = (splitViews.BackColor = NUIManager.Palette.ControlBorder));
		// paletteColor goes back to Control for the main and watch splitters and the three status
		// panels. Those panels then get dark gray text.
		paletteColor = (splitMain.BackColor = (splitWatch.BackColor = NUIManager.Palette.Control));
		backColor = (staPosition.BackColor = (staRunStatus.BackColor = (staManager.BackColor = paletteColor)));
		backColor = (staPosition.ForeColor = (staRunStatus.ForeColor = (staManager.ForeColor = FormMain.darkGrayColor)));
		codeExplorer.UpdateScheme();
		scriptWatch.UpdateScheme();
		statusBar.Palette.BlendStyle = BlendStyle.LinearSweep;
	}

	private void runTimer_Tick(object sender, EventArgs e)
	{
		// Each timer tick rewrites the status line with the running script's name and the new
		// elapsed time.
		WriteRunLine(ExecContext.ScriptName, ExecContext.Debug);
	}

	/// <summary>
	/// A second event for the same key within 10 ms counts as a repeat. The timestamp moves only
	/// when an event is accepted: events at 0, 5 and 12 ms give accept, reject, accept. A different
	/// key is always accepted.
	/// </summary>
	private bool IsRepeatKey(Keys key)
	{
		DateTime now = DateTime.Now;
		if ((now - lastSaveTime).TotalSeconds < 0.01 && lastKeyPressed == key)
		{
			return true;
		}
		lastSaveTime = now;
		lastKeyPressed = key;
		return false;
	}

	internal void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		KeyDownContext context = default(KeyDownContext);
		context.KeyArgs = e;
		context.Owner = this;
		context.Sender = sender;
		try
		{
			// A Form sender must contain focus. A control inside a floating window needs that
			// window to contain focus, and a control in any other top-level window passes this
			// check.
			if (context.Sender is Form)
			{
				if (!(context.Sender as Form).ContainsFocus)
				{
					return;
				}
			}
			else if (context.Sender is Control)
			{
				FormFloating formFloating = (context.Sender as Control).TopLevelControl as FormFloating;
				if (formFloating != null && !formFloating.ContainsFocus)
				{
					return;
				}
			}
			// Ctrl combinations go to HandleShortcutKey once the repeat filter lets them through.
			if (context.KeyArgs.Control)
			{
				if (IsRepeatKey(context.KeyArgs.KeyCode))
				{
					return;
				}
				HandleShortcutKey(ref context);
			}
			else
			{
				switch (context.KeyArgs.KeyCode)
				{
				// Delete clears the output pane when that pane has focus. Otherwise it deletes the
				// explorer selection if the explorer allows deleting.
				case Keys.Delete:
					if (pnlOutputHeader.ContainsFocus)
					{
						pnlOutputHeader.Clear();
					}
					else if (codeExplorer.CanDelete)
					{
						DeleteSelectedFile();
					}
					break;
				case Keys.P:
					if (context.KeyArgs.Alt)
					{
						closeCommand_Click(null, null);
					}
					break;
				// For the function keys, Handled is set before the repeat check, so rejected
				// repeats are also kept from the editor. F6 starts a normal run only when
				// runCommand is enabled.
				case Keys.F6:
					e.Handled = true;
					if (IsRepeatKey(context.KeyArgs.KeyCode))
					{
						return;
					}
					if (runCommand.Enabled)
					{
						SetDebugModeAsync(false);
					}
					break;
				case Keys.F10:
					e.Handled = true;
					if (IsRepeatKey(context.KeyArgs.KeyCode))
					{
						return;
					}
					RunDebugAction(ExecContext.StepOver);
					break;
				case Keys.F11:
					e.Handled = true;
					if (IsRepeatKey(context.KeyArgs.KeyCode))
					{
						return;
					}
					// Shift+F11 steps out after ResetContinueButton is called; plain F11 steps
					// into.
					if (context.KeyArgs.Shift)
					{
						ResetContinueButton();
						RunDebugAction(ExecContext.StepOut);
					}
					else
					{
						RunDebugAction(ExecContext.StepInto);
					}
					break;
				}
			}
			// The auto-close and delete/back handlers run for every key that got this far, Ctrl
			// combinations included. Any early return above skips them.
			if (CurrentEditor != null)
			{
				HandleAutoClose(CurrentEditor.Editor, context.KeyArgs);
				HandleDeleteBackKey(CurrentEditor.Editor, context.KeyArgs);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
	}

	private void FormScripts_VisibleChanged(object sender, EventArgs e)
	{
		if (Visible)
		{
			return;
		}
		try
		{
			// Hiding the panel also hides find/replace; a failure while hiding is ignored.
			findReplaceForm?.Hide();
		}
		catch
		{
		}
	}

	internal void PromptSaveAndClose(FormClosingEventArgs closingArgs = null)
	{
		// The query is deferred, so it is evaluated once for Any and again for the save loop.
		var enumerable = from c in editorsByFile.Values
			where c.HasChanged
			select c;
		if (enumerable.Any())
		{
			PCSWMM.Utility.DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("10757") + "\r\n\r\n" + Localizer2.GetLocalizedString("8071"), Text, MessageButtons.const_3, MessageBoxIcon.Question);
			// Cancel stops the close only when closing args are passed in. Without them, Cancel
			// behaves like No: nothing is saved and teardown continues.
			if (dlgResult == PCSWMM.Utility.DlgResult.Cancel && closingArgs != null)
			{
				closingArgs.Cancel = true;
				return;
			}
			if (dlgResult == PCSWMM.Utility.DlgResult.Yes)
			{
				foreach (PCSWMM.Scripts.ScriptEditor item in enumerable)
				{
					SaveScriptEditor(item);
				}
			}
		}
		// Teardown runs after Yes, No, or no unsaved editors. The stored bounds and splitter
		// distances are what FormScripts_Load reads back. The workspace save is started on the
		// thread pool and not awaited.
		NotifyOpenFormsClosing();
		CloseFindReplace();
		savedSplitBounds = Bounds;
		savedWidth = splitMain.SplitterDistance;
		savedHeight = splitWatch.SplitterDistance;
		consoleWriter.Dispose();
		ExecContext.Kill();
		codeExplorer.RemoveFileWatcher();
		sharedCodeExplorer = null;
		StopJupyterLabInBackground();
		Task.Run(() => SaveWorkspace());
	}

	private void NotifyOpenFormsClosing()
	{
		try
		{
			// Only HelpAwareForm windows whose handle needs Invoke are collected. A second pass
			// closes each one with BeginInvoke on its own thread, without waiting. Errors are only
			// written to the console.
			List<HelpAwareForm> forms = new List<HelpAwareForm>();
			foreach (System.Windows.Forms.Form openForm in Application.OpenForms)
			{
				if (openForm is HelpAwareForm item && item.InvokeRequired)
				{
					forms.Add(item);
				}
			}
			foreach (HelpAwareForm helpAwareForm in forms)
			{
				CloseFormState state = new CloseFormState();
				state.Form = helpAwareForm;
				state.Form.BeginInvoke(new Action(state.CloseForm));
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}

	private void splitViews_Paint(object sender, PaintEventArgs e)
	{
		// In side-by-side view, a line in the Control colour is drawn across the splitter gap over
		// the header strip.
		if (splitViews.Orientation == Orientation.Vertical)
		{
			int splitterDistance = splitViews.SplitterDistance;
			using Pen pen = new Pen(NUIManager.Palette.Control);
			e.Graphics.DrawLine(pen, splitterDistance, 0, splitterDistance, headerPanelA.Height - 2);
		}
	}

	private void splitMain_Paint(object sender, PaintEventArgs e)
	{
		// These are the y positions of the border ticks across the main splitter gap: header
		// bottom, output splitter and output divider. The last two slots stay at -1, just above
		// the visible area, unless the second editor is open below the first.
		int[] array = new int[5]
		{
			headerPanelA.Height - 1,
			splitOutput.SplitterDistance,
			splitOutput.SplitterDistance + pnlOutputHeader.DividerPosition + 1,
			-1,
			-1
		};
		if (!splitViews.Panel2Collapsed && splitViews.Orientation != Orientation.Vertical)
		{
			array[3] = splitViews.SplitterDistance;
			array[4] = splitViews.SplitterDistance + pnlOutputHeader.DividerPosition + 2;
		}
		DrawSplitterBackground(splitMain, e.Graphics, array);
		// staManager's width follows the main splitter so the status panel lines up with the
		// explorer.
		if (staManager.Width != splitMain.SplitterDistance)
		{
			staManager.Width = splitMain.SplitterDistance;
		}
	}

	/// <summary>
	/// Does nothing unless the splitter is vertical. The gap is filled with the Window colour from
	/// the output divider down, beside editor A, and beside editor B when the views are side by
	/// side. A border-coloured tick is then drawn across the gap at every y in lines.
	/// </summary>
	private void DrawSplitterBackground(System.Windows.Forms.SplitContainer splitter, Graphics graphics, int[] lines)
	{
		if (splitter.Orientation != Orientation.Vertical)
		{
			return;
		}
		int splitterDistance = splitter.SplitterDistance;
		using (SolidBrush brush = new SolidBrush(NUIManager.Palette.Window))
		{
			Rectangle rect = new Rectangle(splitter.SplitterDistance, lines[2], splitter.SplitterWidth, splitter.Height - lines[2]);
			graphics.FillRectangle(brush, rect);
			if (pnlEditorA.Controls.Count > 0 && pnlEditorA.Controls[0] is PCSWMM.Scripts.ScriptEditor scriptEditor)
			{
				rect = new Rectangle(splitterDistance, lines[0], splitter.SplitterWidth, scriptEditor.Height);
				graphics.FillRectangle(brush, rect);
			}
			if (splitViews.Orientation == Orientation.Vertical && !splitViews.Panel2Collapsed && pnlEditorB.Controls.Count > 0 && pnlEditorB.Controls[0] is PCSWMM.Scripts.ScriptEditor scriptEditor2)
			{
				rect = new Rectangle(splitterDistance, lines[4], splitter.SplitterWidth, scriptEditor2.Height);
				graphics.FillRectangle(brush, rect);
			}
		}
		using Pen color = new Pen(NUIManager.Palette.ControlBorder);
		for (int i = 0; i < lines.Length; i++)
		{
			graphics.DrawLine(color, splitterDistance, lines[i], splitterDistance + splitter.SplitterWidth, lines[i]);
		}
	}

	private void splitWatch_Paint(object sender, PaintEventArgs e)
	{
		if (splitWatch.Orientation == Orientation.Vertical)
		{
			// The watch gap below the header takes the watch pane's background. A horizontal line
			// marks the header bottom and a vertical line runs down the gap's left edge.
			int lineY = headerPanelA.Height - 1;
			int splitterDistance = splitWatch.SplitterDistance;
			using (SolidBrush brush = new SolidBrush(scriptWatch.BackColor))
			{
				Rectangle rect = new Rectangle(splitWatch.SplitterDistance, lineY, splitWatch.SplitterWidth, splitWatch.Height - lineY);
				e.Graphics.FillRectangle(brush, rect);
			}
			using Pen color = new Pen(NUIManager.Palette.ControlBorder);
			e.Graphics.DrawLine(color, splitterDistance, lineY, splitterDistance + splitWatch.SplitterWidth, lineY);
			e.Graphics.DrawLine(color, splitterDistance, lineY, splitterDistance, splitWatch.Height);
		}
	}

	private void newScriptCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		NewProjectContext context = new NewProjectContext();
		context.Owner = this;
		context.ErrorCaption = Localizer2.GetLocalizedString("9752");
		context.FieldCaption = Localizer2.GetLocalizedString("9753") + AppConstants.ColonSeparator();
		// Inside a project, both options are offered. The second radio button, labelled with the
		// project name b, overwrites the first in ProjectRadioButton and starts checked.
		if (codeExplorer.IsProject(out var b))
		{
			context.Dialog = new PCSWMM.Scripts.PyForm(context.ErrorCaption);
			context.NameTextBox = context.Dialog.add_textbox(context.FieldCaption);
			context.Dialog.add_label(Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator());
			context.Dialog.CurrentX += LayoutHelpers.FormMargin * 2;
			context.ProjectRadioButton = context.Dialog.add_radiobutton(Localizer2.GetLocalizedString("10596"));
			context.ProjectRadioButton = context.Dialog.add_radiobutton(Localizer2.GetLocalizedString("10597") + AppConstants.ColonSeparator());
			context.Dialog.CurrentX += LayoutHelpers.FormMargin * 2;
			context.Dialog.add_label(b);
			context.ProjectRadioButton.Checked = true;
		}
		else
		{
			// Outside a project, the first option is checked, the project option is disabled and
			// its info label is grayed.
			context.Dialog = new PCSWMM.Scripts.PyForm(context.ErrorCaption);
			context.NameTextBox = context.Dialog.add_textbox(context.FieldCaption);
			context.Dialog.add_label(Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator());
			context.Dialog.CurrentX += LayoutHelpers.FormMargin * 2;
			NRadioButton nRadioButton = context.Dialog.add_radiobutton(Localizer2.GetLocalizedString("10596"));
			context.ProjectRadioButton = context.Dialog.add_radiobutton(Localizer2.GetLocalizedString("10597") + AppConstants.ColonSeparator());
			context.Dialog.CurrentX += LayoutHelpers.FormMargin * 2;
			System.Windows.Forms.Control control = context.Dialog.add_label(FormMain.InfoCaption());
			nRadioButton.Checked = true;
			context.ProjectRadioButton.Enabled = false;
			control.ForeColor = NColorHelper.ToGrayScale(NUIManager.Palette.ControlText);
		}
		// The context supplies the dialog's focus handler, the name-exists check and the create
		// action that runs on the dialog's button.
		context.Dialog.Form.Shown += context.FocusEditor;
		context.NameExists = context.ProjectOrDiskFileExists;
		context.Dialog.ButtonAction = context.CreateProject;
		context.Dialog.Show(mainForm);
	}

	private void newCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		try
		{
			string newProjectName = newCommand.Properties.Name;
			string message = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("8652")) + AppConstants.ColonSeparator();
			// CreateProjectFolder runs only when the prompt succeeds and the name passes the
			// ProjectExists check.
			if (PrintPage.PromptAndValidateName(out var projectName, string.Empty, false, newProjectName, message, ProjectExists))
			{
				CreateProjectFolder(projectName);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
	}

	private void CreateProjectFolder(string projectName)
	{
		// An existing folder is reused rather than rejected. The new project gets a startup file
		// with empty content and an init file, is saved, and is then added to the explorer by its
		// project file path.
		string folder = Path.Combine(PCSWMM.Scripts.ScriptBase.ScriptFolder, projectName);
		if (!Directory.Exists(folder))
		{
			Directory.CreateDirectory(folder);
		}
		PCSWMM.Scripts.TPyProject tPyProject = new PCSWMM.Scripts.TPyFolderProject(folder);
		tPyProject.CreateStartupFile(string.Empty);
		tPyProject.CreateInitFile();
		tPyProject.Save();
		codeExplorer.AddProject(tPyProject.ProjectFilepath);
	}

	private void pasteCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		try
		{
			// Empty clipboard text shows an error and stops. A null name from a cancelled prompt,
			// or a name that already exists, adds nothing.
			string script = System.Windows.Forms.Clipboard.GetText();
			if (string.IsNullOrEmpty(script))
			{
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("3799"), pasteCommand.Properties.Text, MessageBoxIcon.Hand);
				return;
			}
			string name = MakeUniqueScriptName(script);
			if (!string.IsNullOrEmpty(name) && !ScriptExists(name))
			{
				AddScript(name, script);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
	}

	private string MakeUniqueScriptName(string script)
	{
		// A free name from the header is used without prompting. Otherwise "_" and a counter are
		// appended until the name is free: with "model" and "model_1" taken, the prompt offers
		// "model_2". Without a header, the base is "Clipboard_Script", so "Clipboard_Script_1" is
		// offered even when "Clipboard_Script" is free.
		string baseName = ExtractFileNameFromHeader(script, out var found);
		int suffix = 1;
		string candidate = baseName;
		if (found && !ScriptExists(candidate))
		{
			return candidate;
		}
		if (!baseName.EndsWith("_"))
		{
			baseName += "_";
		}
		candidate = baseName + suffix;
		while (ScriptExists(candidate))
		{
			suffix++;
			candidate = baseName + suffix;
		}
		if (PrintPage.PromptAndValidateName(out var name, candidate, false, pasteCommand.Properties.Text, Localizer2.GetLocalizedString("9753") + AppConstants.ColonSeparator(), ScriptExists))
		{
			return name;
		}
		return null;
	}

	private string ExtractFileNameFromHeader(string script, out bool found)
	{
		char[] separator = new char[2] { '\r', '\n' };
		// Blank lines are dropped. The first trimmed line matching the header pattern wins, and
		// found stays false if none does.
		string[] lines = script.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		found = false;
		Regex regex = CreateFileHeaderRegex();
		int index = 0;
		string line;
		while (true)
		{
			if (index < lines.Length)
			{
				line = lines[index].Trim();
				if (regex.IsMatch(line))
				{
					break;
				}
				index++;
				continue;
			}
			return "Clipboard_Script";
		}
		Match match = regex.Match(line);
		found = true;
		// The name is whatever follows the match on that line, trimmed: "# File: model.py" yields
		// "model.py" before normalizing. The pattern is not anchored, so a trailing comment such
		// as "x = 1  # file= y" also matches.
		return NormalizeScriptName(line.Substring(match.Index + match.Length).Trim());
	}

	private string NormalizeScriptName(string name)
	{
		// Quotes are removed first. Only names ending in ".py", in any case, go through
		// GetScriptName.
		name = AppHelpers.StripQuotes(name);
		if (name.EndsWith(".py", StringComparison.OrdinalIgnoreCase))
		{
			name = PCSWMM.Scripts.TPythonBuiltinDebugger.GetScriptName(name);
		}
		return name;
	}

	internal static Regex CreateFileHeaderRegex()
	{
		// Matches "#", optional spaces, the word "file" in any case, then ":" or "=" with optional
		// spaces, as in "#file=x" or "# FILE : x".
		return new Regex("#\\s*\\bfile\\b\\s*[:=]\\s*", RegexOptions.IgnoreCase);
	}

	private void duplicateFileCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		try
		{
			if (CurrentEditor == null)
			{
				return;
			}
			string prompt = Localizer2.GetLocalizedString("9754");
			PCSWMM.Scripts.IFileItem file = CurrentEditor.File;
			if (PrintPage.PromptAndValidateName(out var name, file.Name, false, prompt, Localizer2.GetLocalizedString("2072"), ScriptExists))
			{
				// The current editor is saved first, then file.Script is copied into a new script
				// under the chosen name.
				saveCommand.PerformClick();
				AddScript(name, file.Script);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
	}

	private void renameCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		// A selected project is renamed only while the explorer has focus; otherwise only file
		// nodes are handled.
		if (codeExplorer.ContainsFocus && codeExplorer.IsProject(codeExplorer.SelectedFile))
		{
			codeExplorer.RenameProject();
			return;
		}
		try
		{
			if (codeExplorer.SelectedFile is PCSWMM.Scripts.FileNode)
			{
				PCSWMM.Scripts.FileNode fileNode = codeExplorer.SelectedFile as PCSWMM.Scripts.FileNode;
				PCSWMM.Scripts.IFileItem file = fileNode.File;
				string oldName = file.Name;
				string newName = PromptForFileName();
				// A cancelled prompt returns null and skips the rename. The comparison is
				// case-sensitive, so "Model" to "model" counts as a rename. The file moves to the
				// path GetScriptPath gives for the new name, and the explorer is updated using the
				// old name.
				if (newName != null && !newName.Equals(oldName))
				{
					file.Rename(PCSWMM.Scripts.ScriptBase.GetScriptPath(newName), newName);
					codeExplorer.Rename(file, oldName);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex);
		}
	}
}
