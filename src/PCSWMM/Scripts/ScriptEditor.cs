/*
 * Hosts one script file in a Scintilla-based editor tab and keeps its breakpoints, error, step and
 * jump marks, find highlights and header metadata lines in step with the text. Breakpoints live as
 * marker 1 on editor lines. A cache of their line indices is rebuilt on the UI thread whenever an
 * edit or toggle has set the stale flag, and the debugger side reads that cache. Marks and the
 * indicators mapped to them are added and removed together, so the line highlighting follows the
 * markers. Text edits set the changed state, refresh the tab header and mark the cache stale. The
 * static current tab ties the active editor to the save command and the project tree.
 */
using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Nevron.UI.WinForm.Controls;
using Microsoft.CSharp.RuntimeBinder;

using ScintillaNET;
using System.ComponentModel;

namespace PCSWMM.Scripts
{

    [DebuggerDisplay("Name = {File?.Name}")]
    public class ScriptEditor : UserControl, ITabHost, IListHost
    {
        /// <summary>
        /// Raised from the context menu's watch item with the editor's selected text as the
        /// argument.
        /// </summary>
        internal event EventHandler<string> WatchAdded;
        /// <summary>
        /// Line currently showing the error marks and call tip; only one line holds them at a time,
        /// and a click in the editor or a switch to another tab clears it.
        /// </summary>
        private Line errLine;
        /// <summary>
        /// Line currently carrying the jump marker 7; it is replaced on each JumpTo and cleared by
        /// a mouse click.
        /// </summary>
        private Line jumpLine;
        /// <summary>
        /// Cache of zero-based line indices that hold a breakpoint, with each key equal to its
        /// value; it is valid only while brokenLineChanged is false.
        /// </summary>
        private Dictionary<int, int> brokenLines = new Dictionary<int, int>();
        /// <summary>
        /// Starts true so the first query builds the cache; edits and toggles set it, and
        /// initBreaks or ClearBreaks reset it.
        /// </summary>
        private bool brokenLineChanged = true;

        #region //properties
        public DraggableTab Tab { get; set; }
        public Control List { get; set; }
        public Control Host { get; set; }
        public void DockList(Action hidePanel, int width)
        {
        }
        public void HostList(Action showPanel)
        {
        }
        #endregion

        #region //fields
        internal readonly IFileItem File;
        internal readonly CommentableScintilla Editor;
        /// <summary>
        /// Editor whose tab is active; SetCurrentTab replaces it and clears the error display on
        /// the one it replaces.
        /// </summary>
        internal static ScriptEditor CurrentTab;
        /// <summary>
        /// Shared save command whose enabled state follows the current tab's HasChanged in
        /// SetCurrentTab.
        /// </summary>
        internal static NCommand SaveFile;
        internal bool HasChanged { get; private set; } = false;
        internal static Action<ScriptFile> SelectInTree;
        /// <summary>
        /// True when any line carries breakpoint marker 1; it scans every line on each read instead
        /// of using the cache.
        /// </summary>
        internal bool HasBreak
        {
            get
            {
                return Editor.Lines.Any(isBroken);
            }
        }
        internal bool IsPyb { get; private set; }
        private System.ComponentModel.IContainer components;
        #endregion

        #region //initialization
        internal ScriptEditor(IFileItem file, Control host)
        {
            File = file;
            Host = host;

            InitializeComponent();

            BackColor = NUIManager.Palette.Control;
            Editor = ScriptEditorHelper.CreateEditor("Courier New");
            Editor.Dock = DockStyle.Fill;
            Editor.Text = file.Script;
            // The line callback only ever removes a breakpoint, because it toggles only lines that
            // are already broken.
            Editor.Initialize('#', configExtraContextMenu, configExtraContextMenuOnline, (line) => { if (isBroken(line)) ToggleBreakpoint(line.Index); });

            ScriptEditorHelper.ConfigForDebug(Editor);

            Editor.ForeColor = NUIManager.Palette.ControlText;
            Editor.BorderStyle = BorderStyle.None;
            Editor.Margins[0].BackColor = NUIManager.Palette.Control;

            Controls.Add(Editor);

            // Compiled pyb files are shown read-only, with styles 0 to 15 grayed out except style
            // 1, whose color is saved and put back.
            if (PybFile.Instance.IsPyb(file.FilePath))
            {
                IsPyb = true;
                Editor.ReadOnly = true;
                Color defColor = Editor.Styles[1].ForeColor;
                for (int i = 0; i < 16; i++)
                {
                    Editor.Styles[i].ForeColor = Color.Gray;
                }
                Editor.Styles[1].ForeColor = defColor;
            }

            // Handlers are attached after Text is set, so loading the script does not raise
            // TextChanged and the tab starts unchanged.
            Editor.MarginClick += editor_MarginClick;
            Editor.TextChanged += editor_TextChanged;
            Editor.MouseDown += editor_MouseDown;
            Editor.CharAdded += editor_CharAdded;
            Editor.Delete += editor_Delete;
        }
        #endregion
        #region //outside interface for InputMaster
        /// <summary>
        /// Unlike the private canBreak, this check only rejects comment and blank lines, so import
        /// and from lines pass here.
        /// </summary>
        internal bool CanBreak(int lineNum)
        {
            Line l = getLine(lineNum);
            return !Editor.IsCommentLine(l) && !string.IsNullOrWhiteSpace(l.Text);
        }
        /// <summary>
        /// Calls the dynamic setBreakLine once per cached breakpoint with the file name object and
        /// the zero-based line index; the cache is refreshed first through Invoke so the editor is
        /// read on the UI thread.
        /// </summary>
        internal void SetBreaks(dynamic setBreakLine, object co_filename)
        {
            if (brokenLineChanged) Invoke((Action)initBreaks);
            foreach (int l in brokenLines.Keys)
            {
                setBreakLine(co_filename, l);
            }
        }
        /// <summary>
        /// Answers from the cache after refreshing it on the UI thread if an edit or toggle left it
        /// stale.
        /// </summary>
        internal bool IsBroken(int lineNum)
        {
            if (brokenLineChanged) Invoke((Action)initBreaks);
            return (brokenLines.Count > 0 && brokenLines.ContainsKey(lineNum));
        }
        internal bool BreakPointsChanged { get => brokenLineChanged; }
        /// <summary>
        /// Rebuilds the cache from marker 1 on every line; the flag is cleared first, so the cache
        /// is marked fresh before the scan runs.
        /// </summary>
        private void initBreaks()
        {
            brokenLineChanged = false;
            brokenLines.Clear();
            for (int lineNum = 0; lineNum < Editor.Lines.Count; lineNum++)
            {
                if (isBroken(Editor.Lines[lineNum])) brokenLines.Add(lineNum, lineNum);
            }
        }
        /// <summary>
        /// Returns false for an index outside the line range and for any exception raised while
        /// reading the line.
        /// </summary>
        internal bool IsBrokenLine(int lineNum)
        {
            try
            {
                if (lineNum >= 0 && lineNum < Editor.Lines.Count) return isBroken(Editor.Lines[lineNum]);
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Maps each broken line index to that line's current text; if reading fails partway, it
        /// returns whatever entries were collected up to that point.
        /// </summary>
        internal Dictionary<int, string> GetBrokenLines()
        {
            Dictionary<int, string> result = new Dictionary<int, string>();// initialize with zero entries
            try
            {
                for (int lineNum = 0; lineNum < Editor.Lines.Count; lineNum++)
                {
                    if (isBroken(Editor.Lines[lineNum])) result.Add(lineNum, Editor.Lines[lineNum].Text);
                }
            }
            catch { }
            return result;
        }
        internal bool IsCommented(int lineNum)
        {
            return Editor.IsCommentLine(getLine(lineNum));
        }
        #endregion
        #region //private methods for indicators
        /// <summary>
        /// Sets the indicator as current and clears it over the whole document; the indicator stays
        /// current afterwards, which the find code relies on.
        /// </summary>
        private void removeHighlights(int indicatorNumber)
        {
            Editor.IndicatorCurrent = indicatorNumber;
            Editor.IndicatorClearRange(0, Editor.TextLength);
        }
        /// <summary>
        /// Reads the bitmask of indicators present at the line's first position and applies the
        /// action over the whole line for each set bit; for example, a mask of 0b1010 applies the
        /// action to indicators 1 and 3.
        /// </summary>
        private void actOnIndicators(Line line, Action<int, int> action)
        {
            uint inds = Editor.IndicatorAllOnFor(line.Position);
            int index = 0;
            while ((inds > 0))
            {
                if ((inds & 1) == 1)
                {
                    Editor.IndicatorCurrent = index;
                    action(line.Position, line.Length);
                }
                inds = (uint)(inds >> 1);
                index ++;
            }

        }
        private void setLineIndicators(Line line)
        {
            actOnIndicators(line, Editor.IndicatorFillRange);
        }
        private void clearAllIndicators(Line line)
        {
            actOnIndicators(line, Editor.IndicatorClearRange);
        }
        #endregion
        #region //private methods
        /// <summary>
        /// Adds a copy-file submenu with plain and zipped entries, followed by a separator; copying
        /// does nothing unless the file is a ScriptFile.
        /// </summary>
        private void configExtraContextMenu(ContextMenuStrip menuStrip)
        {
            ToolStripMenuItem copyItem = new ToolStripMenuItem()
            {
                Name = "CopyFile",
                Text = StringTable.LookupText("10172"),
            };
            menuStrip.Items.Add(copyItem);
            copyItem.DropDownItems.Add(StringTable.LookupText("10173"), null, new EventHandler((object sender, EventArgs e) => copyFileToClipboard(false)));
            copyItem.DropDownItems.Add(StringTable.LookupText("10174"), null, new EventHandler((object sender, EventArgs e) => copyFileToClipboard(true)));

            menuStrip.Items.Add(new ToolStripSeparator());
        }
        private void copyFileToClipboard(bool zipped)
        {
            if (File is ScriptFile pyFile)
                pyFile.CopyToClipboard(zipped);
        }
        /// <summary>
        /// Runs for the line under the context menu each time the menu opens, so it first removes
        /// the items added on the last opening before adding the comment, breakpoint and watch
        /// entries that fit this line.
        /// </summary>
        private void configExtraContextMenuOnline(ContextMenuStrip menuStrip, Line line)
        {
            if ((menuStrip.Items.ContainsKey("ADDCMT")))
                menuStrip.Items.RemoveByKey("ADDCMT");
            else if ((menuStrip.Items.ContainsKey("RMCMT")))
                menuStrip.Items.RemoveByKey("RMCMT");

            //add comment
            EventHandler cmtItem = new EventHandler((object sender, EventArgs e) => Editor.ToggleComment());
            if (Editor.IsCommentLine(line))
            {
                menuStrip.Items.Add(StringTable.LookupText("10107"),
                    null, cmtItem).Name = "RMCMT";
            }
            else
            {
                menuStrip.Items.Add(StringTable.LookupText("10106"),
                    null, cmtItem).Name = "ADDCMT";
            }

            // add/remove breakpoints for debugging
            if (menuStrip.Items.ContainsKey("ADDBREAK"))
                menuStrip.Items.RemoveByKey("ADDBREAK");
            else if (menuStrip.Items.ContainsKey("RMBREAK"))
                menuStrip.Items.RemoveByKey("RMBREAK");

            // Breakpoint items appear only on lines that canBreak accepts, and the same handler
            // adds or removes the mark.
            if (canBreak(line))
            {
                EventHandler bkItem = new EventHandler((object sender, EventArgs e) => ToggleBreakpoint(line.Index));
                if (isBroken(line))
                {
                    menuStrip.Items.Add(
                        AppHelpers.TitleCaseWords(StringTable.LookupText("10108")),
                        null, bkItem).Name = "RMBREAK";
                }
                else
                {
                    menuStrip.Items.Add(
                        AppHelpers.TitleCaseWords(StringTable.LookupText("10109")),
                        null, bkItem).Name = "ADDBREAK";
                }
            }
            //add/remove Watch
            if ((menuStrip.Items.ContainsKey("ADDWATCH")))
                menuStrip.Items.RemoveByKey("ADDWATCH");

            // The watch item is offered only when there is a non-empty selection.
            if (Editor.SelectedText.Any())
            {
                EventHandler watchItem = new EventHandler((object sender, EventArgs e) => WatchAdded?.Invoke(sender, Editor.SelectedText));
                menuStrip.Items.Add(
                    AppHelpers.TitleCaseWords(StringTable.LookupText("10110")),
                    null, watchItem).Name = "ADDWATCH";
            }
        }

        private Line getLine(int lineNum)
        {
            return Editor.Lines[lineNum];
        }
        /// <summary>
        /// Rejects blank lines, comment lines and lines starting with import or from once leading
        /// whitespace is trimmed.
        /// </summary>
        private bool canBreak(Line line)
        {
            string lineText = line.Text.TrimStart();
            return !string.IsNullOrWhiteSpace(lineText) && !lineText.StartsWith("#") && !lineText.StartsWith("import ") && !lineText.StartsWith("from ");
        }
        /// <summary>
        /// Breakpoints are identified by marker number 1 alone, whatever other markers BREAKMARKS
        /// adds.
        /// </summary>
        private bool isBroken(Line line)
        {
            return (line.MarkerGet() & (1 << 1)) > 0;
        }
        private void mark(Line line, int marker)
        {
            mark(line, new[] { marker });
        }
        private void mark(Line line, IEnumerable<int> markers, string showCallTip = null)
        {
            foreach (int marker in markers)
            {
                line.MarkerAdd(marker);
                //apply indicators
                if (ScriptEditorHelper.MARK_INDS.TryGetValue(marker, out int indic))
                {
                    Editor.IndicatorCurrent = indic;
                    Editor.IndicatorFillRange(line.Position, line.Length);
                }
            }
            if (markers is int[] intMarks && intMarks.Length == 1 && intMarks[0] == 7)
            {
                int linesOnScreen = Editor.LinesOnScreen / 2;
                Editor.FirstVisibleLine = line.Index - linesOnScreen;
            }
            else line.Goto();
            if (showCallTip != null)
            {
                Editor.CallTipShow(line.Position, showCallTip);
            }
        }
        private void unmark(Line line, int marker)
        {
            unmark(line, new[] { marker });
        }
        /// <summary>
        /// Removes only markers actually present on the line and clears their indicators over it,
        /// then refills the indicators of markers still on the line so a shared or overlapping
        /// highlight is restored. Errors are swallowed.
        /// </summary>
        private void unmark(Line line, IEnumerable<int> markers)
        {
            try
            {
                foreach (int marker in markers)
                {
                    if ((line.MarkerGet() & (1 << marker)) > 0)
                    {
                        line.MarkerDelete(marker);
                        if (ScriptEditorHelper.MARK_INDS.TryGetValue(marker, out int indic))
                        {
                            Editor.IndicatorCurrent = indic;
                            Editor.IndicatorClearRange(line.Position, line.Length);
                        }
                    }
                }
                //reapply indicators
                uint markGet = line.MarkerGet();
                foreach (int indic in ScriptEditorHelper.MARK_INDS.Where((keyValuePair) => (markGet & (1 << keyValuePair.Key)) > 0).Select((keyValuePair) => keyValuePair.Value))
                {
                    Editor.IndicatorCurrent = indic;
                    Editor.IndicatorFillRange(line.Position, line.Length);
                }
            }
            catch { }
        }
        /// <summary>
        /// Project scripts show their qualified name in the header and keep the module name as the
        /// editor name; other files use the file name, and a trailing asterisk marks unsaved
        /// changes.
        /// </summary>
        internal void RefreshTab()
        {
            if (File is ScriptFile pyFile && pyFile.GetProject() != null)
            {
                var s1 = pyFile.GetModuleName();
                Tab.editorName = s1;
                var s2 = pyFile.GetQualifiedName();
                Tab.header = HasChanged ? s2 + " *" : s2;
            }
            else
            {
                Tab.editorName = File.Name;
                Tab.header = HasChanged ? File.Name + " *" : File.Name;
            }
            Tab.tabStrip?.Refresh();
        }
        /// <summary>
        /// Only resets the changed state and header; writing the file is left to the caller.
        /// </summary>
        internal void Save(bool refreshTab = true)
        {
            HasChanged = false;
            if (refreshTab)
            {
                RefreshTab();
            }
        }
        /// <summary>
        /// Pyb tabs never become changed. Every edit marks the break cache stale; the tab
        /// refreshes only on the first edit after a save.
        /// </summary>
        internal void Changed()
        {
            if (this.IsPyb) return;
            brokenLineChanged = true;
            if (HasChanged == false)
            {
                HasChanged = true;
                RefreshTab();
            }
        }
        /// <summary>
        /// Breakpoint lines can shift between the debugger's view and the editor, so this looks for
        /// a line with the same text near lineIndex before falling back to lineIndex itself. For
        /// example, with 400 lines and numDiff 3 the window becomes 20, so a forward search scans
        /// 40 lines from lineIndex and then 20 lines back, toggling the first match.
        /// </summary>
        internal void ToggleBreakpoint(int lineIndex, string lineText, bool forward, int numDiff)
        {
            //Looks for current line since positions of breaks may change
            numDiff = Math.Max(numDiff, Editor.Lines.Count / 20); //look at least 1/20 of the lines
            int checkLines = numDiff * 2;
            if (forward)
            {
                if (searchForward(checkLines)) return;
                if (searchBackward(numDiff)) return;
            }
            else
            {
                if (searchBackward(checkLines)) return;
                if (searchForward(numDiff)) return;
            }
            // Used when no nearby line matches the text; an index out of range toggles nothing.
            if (lineIndex >= 0 && lineIndex < Editor.Lines.Count) ToggleBreakpoint(lineIndex);

            // Scans from lineIndex up to lineIndex plus linesToCheck, exclusive, and stops at the
            // last line.
            bool searchForward(int linesToCheck)
            {
                int end = lineIndex + linesToCheck;
                for (int i = lineIndex; i < end; i++)
                {
                    if (i >= Editor.Lines.Count) return false;
                    if (Editor.Lines[i].Text == lineText)
                    {
                        ToggleBreakpoint(i);
                        return true;
                    }
                }
                return false;
            }

            bool searchBackward(int linesToCheck)
            {
                int end = lineIndex - linesToCheck;
                for (int i = lineIndex; i > end; i--)
                {
                    if (i < 0) return false;
                    if (Editor.Lines[i].Text == lineText)
                    {
                        ToggleBreakpoint(i);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Removes the breakpoint if present, otherwise adds it only on a line canBreak accepts;
        /// the cache is marked stale in both cases, even when nothing changed.
        /// </summary>
        internal void ToggleBreakpoint(int lineNum)
        {
            Line line = getLine(lineNum);
            if (isBroken(line)) unmark(line, ScriptEditorHelper.BREAKMARKS);
            else if (canBreak(line))
            {
                mark(line, ScriptEditorHelper.BREAKMARKS);
            }
            brokenLineChanged = true;
        }
        /// <summary>
        /// Clears the marks from every line and leaves the cache fresh and empty, so no rebuild
        /// follows.
        /// </summary>
        internal void ClearBreaks()
        {
            ClearMarks(ScriptEditorHelper.BREAKMARKS);
            brokenLineChanged = false; brokenLines.Clear();
        }
        /// <summary>
        /// Adds the step marks without removing earlier ones; it moves the caret to the line.
        /// </summary>
        internal void Break(int lineNum)
        {
            mark(getLine(lineNum), ScriptEditorHelper.STEPMARKS);
        }
        /// <summary>
        /// Moves the error marks and the message call tip from the previous error line to this one.
        /// </summary>
        internal void DisplayError(int lineNum, string message)
        {
            if (errLine != null) unmark(errLine, ScriptEditorHelper.ERRORMARKS);
            mark(errLine = getLine(lineNum), ScriptEditorHelper.ERRORMARKS, message);
        }
        internal void JumpTo(int lineNum)
        {
            if (jumpLine != null) unmark(jumpLine, 7);
            mark(jumpLine = getLine(lineNum), 7);
        }
        /// <summary>
        /// Replaces the current target only if it still holds the search text, compared with the
        /// current case setting, then moves to the next match. Identical find and replace values do
        /// nothing.
        /// </summary>
        internal void Replace(string valueToFind, string valueToReplace)
        {
            if (valueToFind.Equals(valueToReplace)) return;
            if (targetMatches()) Editor.ReplaceTarget(valueToReplace);
            Find(valueToFind);

            bool targetMatches()
            {
                string target = Editor.TargetText;
                if (target == null || target.Length != valueToFind.Length) return false;
                // Without MatchCase, the comparison ignores case and trimming through the helper;
                // the length check above has already required equal lengths.
                if ((Editor.SearchFlags & SearchFlags.MatchCase) != SearchFlags.MatchCase) return AppHelpers.EqualsIgnoreCaseTrimmed(target, valueToFind);
                return target.Equals(valueToFind);
            }
        }
        /// <summary>
        /// Walks the whole document with SearchInTarget under the current search flags. After each
        /// replacement the target end sits after the inserted text, so the search resumes there and
        /// never matches inside a replacement, for example when replacing a with aa.
        /// </summary>
        internal void ReplaceAll(string valueToFind, string valueToReplace)
        {
            if (valueToFind.Equals(valueToReplace)) return;
            // can't use Editor.ReplaceAll because it doesn't recognize . as not a wildcard
            int nextEnd = 0;
            Editor.TargetStart = 0;
            Editor.TargetEnd = Editor.TextLength;
            while (Editor.SearchInTarget(valueToFind) != -1)
            {
                Editor.ReplaceTarget(valueToReplace);
                Editor.TargetStart = Editor.TargetEnd; // continue searching after the replacement
                Editor.TargetEnd = Editor.TextLength;
                nextEnd = Editor.TargetStart;
            }
        }
        /// <summary>
        /// Highlights every match with indicator 8, then selects the next match from the caret with
        /// indicator 9 and wraps to the start once. When neither pass finds the text it collapses
        /// the selection, shows a not-found message and returns false.
        /// </summary>
        internal bool Find(string valueToFind)
        {
            int start = Editor.CurrentPosition;
            highlightAll();
            if (!findFrom(start) && start > 0)
            {
                if (!findFrom(0))
                {
                    Editor.AnchorPosition = Editor.CurrentPosition;
                    FormMessage.ShowTextWithIcon(string.Format(StringTable.LookupText("4877"), "'" + valueToFind + "'"), MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            return true;

            // removeHighlights leaves indicator 8 current, so each fill below marks all matches
            // with it.
            void highlightAll()
            {
                removeHighlights(8);
                Editor.TargetStart = 0;
                Editor.TargetEnd = Editor.TextLength;
                while (Editor.SearchInTarget(valueToFind) != -1)
                {
                    Editor.IndicatorFillRange(Editor.TargetStart, Editor.TargetEnd - Editor.TargetStart);
                    Editor.TargetStart = Editor.TargetEnd;
                    Editor.TargetEnd = Editor.TextLength;
                }
            }

            // Clears the previous single-match highlight, then selects and scrolls to the first
            // match at or after the position, leaving indicator 9 current.
            bool findFrom(int position)
            {
                removeHighlights(9);
                Editor.TargetStart = position;
                Editor.TargetEnd = Editor.TextLength;
                if (Editor.SearchInTarget(valueToFind) != -1)
                {
                    Editor.IndicatorFillRange(Editor.TargetStart, Editor.TargetEnd - Editor.TargetStart);
                    Editor.AnchorPosition = Editor.TargetStart;
                    Editor.CurrentPosition = Editor.TargetEnd;
                    Editor.ScrollCaret();
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Whole-word matching is combined with the case flag; these flags govern Find, Replace and
        /// ReplaceAll.
        /// </summary>
        internal void SetSearchFlag(bool matchCase, bool matchWholeWord)
        {
            Editor.SearchFlags = matchCase ? SearchFlags.MatchCase : SearchFlags.None;
            if (matchWholeWord)
            {
                Editor.SearchFlags |= SearchFlags.WholeWord;
            }
        }
        /// <summary>
        /// Does nothing once the editor is disposed; otherwise it unmarks every line with the same
        /// indicator restore as unmark.
        /// </summary>
        internal void ClearMarks(IEnumerable<int> markers)
        {
            if (Editor.IsDisposed) return;
            foreach (Line line in Editor.Lines)
            {
                unmark(line, markers);
            }
        }
        /// <summary>
        /// Collects breakpoint lines on the UI thread through Invoke and returns an empty list if
        /// the result is null.
        /// </summary>
        internal List<int> GetBreakLines()
        {
            var result = this.Invoke(new Func<List<int>>(collectBreakLines)) as List<int>;
            if (result != null) return result;
            return new List<int>();
        }
        private List<int> collectBreakLines()
        {
            List<int> result = new List<int>();
            for (int lineNum = 0; lineNum < Editor.Lines.Count; lineNum++)
            {
                if (isBroken(Editor.Lines[lineNum])) result.Add(lineNum);
            }
            return result;
        }
        /// <summary>
        /// Removes both the all-matches and the current-match highlights and collapses the target
        /// to position 0.
        /// </summary>
        internal void ClearFindReplace()
        {
            removeHighlights(8);
            removeHighlights(9);
            Editor.TargetEnd = (Editor.TargetStart = 0);
        }
        #endregion

        #region //event handling
        private void editor_MarginClick(object sender, MarginClickEventArgs e)
        {
            ToggleBreakpoint(Editor.LineFromPosition(e.Position)); //this throws an error if it is Editor.CurrentPosition
        }
        private void editor_TextChanged(object sender, EventArgs e)
        {
            Changed();
        }
        /// <summary>
        /// Any click clears the error and jump marks and makes this editor the current tab.
        /// </summary>
        private void editor_MouseDown(object sender, MouseEventArgs e)
        {
            if (errLine != null) unmark(errLine, ScriptEditorHelper.ERRORMARKS);
            if (jumpLine != null) unmark(jumpLine, 7);
            errLine = (jumpLine = null);
            SetCurrentTab(this);
        }
        /// <summary>
        /// Leaves the editor alone if it is disposed; otherwise it removes the error marks and any
        /// open call tip.
        /// </summary>
        private void clearError()
        {
            if (Editor.IsDisposed) return;
            if (errLine != null)
            {
                unmark(errLine, ScriptEditorHelper.ERRORMARKS);
                errLine = null;
            }
            if (Editor.CallTipActive)
                Editor.CallTipCancel();
        }
        /// <summary>
        /// Refreshes both the old and the new tab strips so each can redraw its active state. The
        /// save command follows the new tab's changed state, and a ScriptFile is selected in the
        /// tree. A null argument clears the current tab.
        /// </summary>
        internal static void SetCurrentTab(ScriptEditor scriptEditor)
        {
            TabStrip ocontrol = ScriptEditor.CurrentTab?.Tab?.tabStrip;
            TabStrip ocontrol2 = scriptEditor?.Tab?.tabStrip;
            if (scriptEditor != ScriptEditor.CurrentTab)
            {
                ScriptEditor.CurrentTab?.clearError();
            }
            ScriptEditor.CurrentTab = scriptEditor;
            if (ScriptEditor.SaveFile != null && scriptEditor != null)
            {
                ScriptEditor.SaveFile.Enabled = scriptEditor.HasChanged;
            }
            ocontrol?.Refresh();
            ocontrol2?.Refresh();
            if (scriptEditor != null && ScriptEditor.SelectInTree != null && scriptEditor.File is ScriptFile scriptFile)
            {
                ScriptEditor.SelectInTree(scriptFile);
            }
        }
        /// <summary>
        /// After Enter, the indicators found at the start of the caret's new line are cleared
        /// across that line.
        /// </summary>
        private void editor_CharAdded(object sender, CharAddedEventArgs e)
        {
            if (e.Char == '\n') clearAllIndicators(getLine(Editor.CurrentLine));
        }
        /// <summary>
        /// A deletion that removes a line break joins lines, so the indicators at the start of the
        /// resulting line are filled across the whole joined line.
        /// </summary>
        private void editor_Delete(object sender, ModificationEventArgs e)
        {
            if (e.Text.Contains("\n")) setLineIndicators(getLine(Editor.LineFromPosition(e.Position)));
        }
        #endregion

        #region //python interpreter
        /// <summary>
        /// The first line matching the interpreter header decides the result, parsed from the text
        /// after the tag. If none matches, it returns false and leaves the default interpreter in
        /// the out parameter.
        /// </summary>
        internal bool IsInterpreterDefined(out PyInterpreter interpreter)
        {
            interpreter = DefaultPythonInterpreter.GetInstance();
            // look for python version and interpreter tag
            int lineNum = 0;
            for (; lineNum < Editor.Lines.Count; lineNum++)
            {
                string line = Editor.Lines[lineNum].Text;
                if (ScriptFile.TryMatchInterpreterHeader(line, out int indexOfTagValue))
                {
                    interpreter = ParsePythonInterpreter(line.Substring(indexOfTagValue));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A value with one bar is split into two parts for PyInterpreter. If that fails
        /// validation, the first part is matched by name against the known interpreters. A single
        /// part naming IronPython selects IronPython. Any other form, or an exception, yields the
        /// default interpreter.
        /// </summary>
        internal static PyInterpreter ParsePythonInterpreter(string line)
        {
            PyInterpreter interpreter = DefaultPythonInterpreter.GetInstance();
            try
            {
                string[] keyValuePair = line.Split(new[] { '|' });
                if (keyValuePair.Length == 2)
                {
                    PyInterpreter re = new PyInterpreter(keyValuePair[0], keyValuePair[1]);
                    if (re.Validate())
                    {
                        interpreter = re;
                    }
                    else
                    {
                        // assume python version is referring to interpreter name
                        foreach (var pyInterpreter in FormScripts.GetPyInterpreters())
                        {
                            if (pyInterpreter.Name == re.Name)
                            {
                                interpreter = pyInterpreter;
                                break;
                            }
                        }
                    }
                }
                else if (keyValuePair.Length == 1 && PyInterpreter.IsIronPython(keyValuePair[0]))
                {
                    interpreter = PyInterpreter.IronPython;
                }
            }
            catch { }
            return interpreter;
        }
        #endregion

        #region //metadata
        /// <summary>
        /// Null and IronPython are both stored as the IronPython name; other interpreters use their
        /// save string.
        /// </summary>
        internal void SetPythonInterpreter(PyInterpreter pyInterpreter)
        {
            string value = ((pyInterpreter == null || pyInterpreter == PyInterpreter.IronPython) ?
                PyInterpreter.IronPython.Name : pyInterpreter.ToSaveString());
            SetMetadata(MetadataType.Interpreter, value);
        }
        /// <summary>
        /// For a project script, an interpreter change is pushed to every other file in the
        /// project. Open editors are edited in place. Loaded files without an editor are written
        /// through ScriptExec and reloaded. All others are written to disk only. The current editor
        /// is updated last.
        /// </summary>
        internal void SetMetadata(MetadataType metadataType, string value)
        {
            if (File is ScriptFile pyFile && pyFile.GetProject() != null && metadataType == MetadataType.Interpreter)
            {
                // apply metadata to all files in project
                if (Host is FormScripts scriptForm)
                {
                    foreach (ScriptFile other in pyFile.GetProject().PyFiles.Values)
                    {
                        if (other.FilePath != pyFile.FilePath)
                        {
                            if (scriptForm.TryGetEditor(other, out ScriptEditor pyEditor))
                            {
                                SetMetadata(pyEditor?.Editor, metadataType, value);
                            }
                            else if (other.Script != null && !scriptForm.HasEditor(other))
                            {
                                // apply metadata to file without affecting editor, this may reload scripts
                                ScriptExec.SetPythonInterpreter(other.FilePath, value);
                                other.Script = null;
                                other.LoadScript();
                            }
                            else
                            {
                                ScriptExec.SetPythonInterpreter(other.FilePath, value);
                            }
                        }
                    }
                }
            }
            // apply metadata to current script
            SetMetadata(Editor, metadataType, value);
        }
        /// <summary>
        /// Finds the first header line of the given type, where start is the offset of its value
        /// and only a start above zero counts as found. An empty value deletes that line. Otherwise
        /// the text from the offset to the line end is replaced with a space, the value and a
        /// newline. If no header exists and the value is not empty, a new header line is inserted
        /// at the top. Any exception is swallowed.
        /// </summary>
        internal void SetMetadata(Scintilla editor, MetadataType metadataType, string value)
        {
            try
            {
                if (editor != null && !editor.IsDisposed)
                {
                    int start;
                    // look for variable if already defined
                    int lineNum = 0;
                    for (; lineNum < editor.Lines.Count; lineNum++)
                    {
                        start = -1;
                        switch (metadataType)
                        {
                            case MetadataType.Name:
                                ScriptFile.TryMatchNameHeader(editor.Lines[lineNum].Text, out start);
                                break;
                            case MetadataType.Description:
                                ScriptFile.TryMatchDescriptionHeader(editor.Lines[lineNum].Text, out start);
                                break;
                            case MetadataType.Tag:
                                ScriptFile.TryMatchTagHeader(editor.Lines[lineNum].Text, out start);
                                break;
                            case MetadataType.Interpreter:
                                ScriptFile.TryMatchInterpreterHeader(editor.Lines[lineNum].Text, out start);
                                break;
                            default:
                                break;
                        }
                        if (start > 0)
                        {
                            if (string.IsNullOrEmpty(value))
                            {
                                editor.DeleteRange(editor.Lines[lineNum].Position, editor.Lines[lineNum].Length);
                            }
                            else
                            {
                                editor.SelectionStart = editor.Lines[lineNum].Position + start;
                                editor.SelectionEnd = editor.Lines[lineNum].EndPosition;
                                editor.ReplaceSelection(" " + value + Environment.NewLine);
                            }
                            return;
                        }
                    }
                    // add variable if it is not already in Script
                    if (!string.IsNullOrEmpty(value))
                        editor.InsertText(0, getKeywords(metadataType) + value + Environment.NewLine);
                }
            }
            catch { }
        }
        /// <summary>
        /// Gives the header prefix written before a new value; unknown types get an empty prefix.
        /// </summary>
        private string getKeywords(MetadataType metadataType)
        {
            string keywords = string.Empty;
            switch (metadataType)
            {
                case MetadataType.Name:
                    keywords = "# name: ";
                    break;
                case MetadataType.Description:
                    keywords = "# description: ";
                    break;
                case MetadataType.Tag:
                    keywords = "# tags: ";
                    break;
                case MetadataType.Interpreter:
                    keywords = PythonNETRunner.Key_PythonTag;
                    break;
            }
            return keywords;
        }
        /// <summary>
        /// Returns null when the editor is disposed or reading fails, not an empty array.
        /// </summary>
        internal string[] GetLines()
        {
            string[] lines = null;
            try
            {
                if (!Editor.IsDisposed)
                {
                    lines = new string[Editor.Lines.Count];
                    for (int lineIndex = 0; lineIndex < Editor.Lines.Count; lineIndex++)
                    {
                        lines[lineIndex] = Editor.Lines[lineIndex].Text;
                    }
                }
            }
            catch { }
            return lines;
        }
        #endregion

        #region //menu
        public void ShowMenu()
        {
        }
        /// <summary>
        /// Passes through to the editor's own comment toggle for the current selection or line.
        /// </summary>
        internal void ToggleComment()
        {
            Editor.ToggleComment();
        }
        #endregion
        #region //autogenerated code
        // <summary>
        // Clean up any resources being used.
        // </summary>
        // <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if ((disposing & components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // <summary>
        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        // </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6.0f, 13.0f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            Name = "EditorTab";
            Size = new Size(432, 355);
            ResumeLayout(false);
        }

        #endregion
    }
}
