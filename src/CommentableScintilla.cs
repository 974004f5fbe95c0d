/*
 * Extends a Scintilla editor with a right-click menu and a one-character line-comment toggle.
 * Initialize must run before any right-click: it stores the marker and the caller's menu
 * callbacks, creates the menu with named edit items and hooks the mouse handler. On each
 * right-click the clicked line is found, the menu may be rebuilt, and the edit items are enabled
 * from the editor's undo, redo, paste and selection state. The caller's updater then adjusts the
 * menu for that line. ToggleComment collects the lines touched by the selection, then either adds
 * the marker to all of them or removes it from those that carry it, and shifts the selection to
 * follow the edit.
 */
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

internal class CommentableScintilla : Scintilla
{
    /// <summary>
    /// The single character that marks a comment line; only Initialize sets it, so it stays '\0'
    /// until then.
    /// </summary>
    private char commentChar;
    private ContextMenuStrip contextMenu;
    /// <summary>
    /// Adds the caller's items after the defaults, and is run again whenever the menu is rebuilt.
    /// </summary>
    private Action<ContextMenuStrip> menuBuilder;
    /// <summary>
    /// Runs on each right-click after the edit items are enabled, so anything it sets wins.
    /// </summary>
    private Action<ContextMenuStrip, Line> menuUpdater;
    /// <summary>
    /// Called for each line just before the marker is inserted into it; may be null.
    /// </summary>
    private Action<Line> beforeComment;

    public CommentableScintilla()
    {
    }

    internal char GetCommentMarker()
    {
        return commentChar;
    }

    internal void Initialize(char marker, Action<ContextMenuStrip> buildMenu, Action<ContextMenuStrip, Line> updateMenu, Action<Line> onComment = null)
    {
        commentChar = marker;
        // The same menu object is the control's context menu and the one searched by item name
        // later, so it must exist before BuildDefaultMenu runs.
        this.ContextMenuStrip = contextMenu = new ThemedContextMenu();
        this.MouseDown += new MouseEventHandler(CommentableScintilla_MouseDown);
        BuildDefaultMenu();
        menuBuilder = buildMenu;
        menuUpdater = updateMenu;
        beforeComment = onComment;
        if (buildMenu != null)
        {
            buildMenu.Invoke(contextMenu);
        }
    }

    private void CommentableScintilla_MouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            // Maps the click point to a text position and then to its line, so the updater
            // receives the line under the pointer rather than the caret's line.
            int position = base.CharPositionFromPoint(e.Location.X, e.Location.Y);
            int lineIndex = base.LineFromPosition(position);
            UpdateContextMenu(base.Lines[lineIndex]);
        }
    }

    private void BuildDefaultMenu()
    {
        // Clearing first lets this run again on a rebuild without duplicating items.
        contextMenu.Items.Clear();
        // Each Name is the key UpdateContextMenu uses to find the item, so a name changed here
        // must change there too.
        contextMenu.Items.Add(Localizer2.GetLocalizedString("5854"), (Image)null, new EventHandler(UndoItem_Click)).Name = "Undo";
        contextMenu.Items.Add(Localizer2.GetLocalizedString("6255"), (Image)null, new EventHandler(RedoItem_Click)).Name = "Redo";
        contextMenu.Items.Add(new ToolStripSeparator());
        contextMenu.Items.Add(Localizer2.GetLocalizedString("2288"), (Image)null, new EventHandler(CutItem_Click)).Name = "Cut";
        contextMenu.Items.Add(Localizer2.GetLocalizedString("451"), (Image)null, new EventHandler(CopyItem_Click)).Name = "Copy";
        contextMenu.Items.Add(Localizer2.GetLocalizedString("993"), (Image)null, new EventHandler(PasteItem_Click)).Name = "Paste";
        contextMenu.Items.Add(Localizer2.GetLocalizedString("35"), (Image)null, new EventHandler(DeleteItem_Click)).Name = "Delete";
        contextMenu.Items.Add(new ToolStripSeparator());
        contextMenu.Items.Add(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("13")), (Image)null, new EventHandler(SelectAllItem_Click)).Name = "Select All";
    }

    private void UpdateContextMenu(Line line)
    {
        if (contextMenu.Items["Undo"].Text != FormScripts.activeFolder)
        {
            contextMenu.Items.Clear();
            BuildDefaultMenu();
            // A rebuild drops the caller's items, so the builder is run again to restore them.
            menuBuilder?.Invoke(contextMenu);
        }
        // Cut, Copy and Delete need a non-empty selection; an empty SelectedText gives false.
        bool hasSelection = base.SelectedText.Any();
        contextMenu.Items["Undo"].Enabled = base.CanUndo;
        contextMenu.Items["Redo"].Enabled = base.CanRedo;
        contextMenu.Items["Cut"].Enabled = hasSelection;
        contextMenu.Items["Copy"].Enabled = hasSelection;
        contextMenu.Items["Paste"].Enabled = base.CanPaste;
        contextMenu.Items["Delete"].Enabled = hasSelection;
        // Runs last so the caller can override any state set above and add per-line items.
        menuUpdater?.Invoke(contextMenu, line);
    }

    internal bool IsCommentLine(Line line)
    {
        // A null line or text yields null, and TrimStart strips tabs as well as spaces, so only
        // the first non-whitespace character is compared. For example, "  \t#x" with marker '#' is
        // a comment line, while an empty or all-whitespace line is not.
        string text = line?.Text?.TrimStart();
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        return text[0] == commentChar;
    }

    internal void DeleteSelection()
    {
        // Removes SelectedText.Length positions from the selection start; with nothing selected
        // the length is 0.
        base.DeleteRange(base.SelectionStart, base.SelectedText.Length);
    }

    internal void DeleteCharAt(int position)
    {
        DeleteCharInEditor(this, position);
    }

    internal static void DeleteCharInEditor(Scintilla editor, int position)
    {
        // Sets a one-position target and replaces it with nothing, removing the character at
        // position; being static, it works on any Scintilla editor.
        editor.TargetStart = position;
        editor.TargetEnd = position + 1;
        editor.ReplaceTarget(string.Empty);
    }

    internal void ToggleComment()
    {
        try
        {
            List<Line> lines = GetSelectedLines();
            if (lines != null && lines.Any())
            {
                // Only the first line decides the direction: if it is commented, only commented
                // lines lose a marker; otherwise every line gains one, even lines already
                // commented.
                if (IsCommentLine(lines[0]))
                {
                    UncommentLines(lines);
                }
                else
                {
                    CommentLines(lines);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure during the edit is reported in an error dialog rather than thrown to the
            // caller.
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private int CountLeadingSpaces(string text)
    {
        int index = 0;
        try
        {
            // Counts only ' ', not tabs: "  \tx" gives 2, so the marker goes before the tab. A
            // null text throws here and the catch returns 0.
            for (; index < text.Length; index++)
            {
                if (text[index] != ' ')
                {
                    break;
                }
            }
            return index;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns the marker's index when only whitespace comes before it, 0 when another character
    /// comes first, and the text length when the line is all whitespace.
    /// </summary>
    private int FindCommentIndex(string text, char marker)
    {
        try
        {
            // A null text throws on Length, and the catch returns 0.
            for (int index = 0; index < text.Length; index++)
            {
                if (text[index] == marker)
                {
                    return index;
                }
                if (!char.IsWhiteSpace(text[index]))
                {
                    return 0;
                }
            }
            return text.Length;
        }
        catch
        {
            return 0;
        }
    }

    private void UndoItem_Click(object sender, EventArgs e)
    {
        base.Undo();
    }

    private void RedoItem_Click(object sender, EventArgs e)
    {
        base.Redo();
    }

    private void CutItem_Click(object sender, EventArgs e)
    {
        base.Cut();
    }

    private void CopyItem_Click(object sender, EventArgs e)
    {
        base.Copy();
    }

    private void PasteItem_Click(object sender, EventArgs e)
    {
        base.Paste();
    }

    private void DeleteItem_Click(object sender, EventArgs e)
    {
        // Goes through DeleteSelection, so Delete removes the selected range without touching the
        // clipboard.
        DeleteSelection();
    }

    private void SelectAllItem_Click(object sender, EventArgs e)
    {
        base.SelectAll();
    }

    private List<Line> GetSelectedLines()
    {
        LineCollection lines = base.Lines;
        List<Line> selected = new List<Line>();
        int start = base.SelectionStart;
        int end = base.SelectionEnd;
        // With no selection, only the caret's line is returned.
        if (start == end)
        {
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                if (lines[i].Position <= start && start <= lines[i].EndPosition)
                {
                    selected.Add(lines[i]);
                    break;
                }
            }
        }
        else
        {
            // A line is included if it holds the start or the last selected character, or if its
            // start or end lies inside the selection.
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].Position <= start && start < lines[i].EndPosition)
                {
                    selected.Add(lines[i]);
                }
                else if (lines[i].Position < end && end < lines[i].EndPosition)
                {
                    selected.Add(lines[i]);
                }
                else if (lines[i].Position >= start && lines[i].Position < end)
                {
                    selected.Add(lines[i]);
                }
                else if (lines[i].EndPosition > start && lines[i].EndPosition <= end)
                {
                    selected.Add(lines[i]);
                }
            }
        }
        return selected;
    }

    private void UncommentLines(List<Line> lines)
    {
        int start = base.SelectionStart;
        int end = base.SelectionEnd;
        int removed = 0;
        // Taken before any deletion, as the absolute position of the first line's marker, to
        // decide below whether the selection start sits after it.
        int firstMarker = lines[0].Position + FindCommentIndex(lines[0].Text, commentChar);
        // Works from the last line up, so each removal shifts only text below the lines still to
        // be handled; lines without a marker are left alone and not counted.
        for (int i = lines.Count - 1; i >= 0; i--)
        {
            if (IsCommentLine(lines[i]))
            {
                int offset = FindCommentIndex(lines[i].Text, commentChar);
                // The offset is the marker's index after leading whitespace, since IsCommentLine
                // has already confirmed the line begins with it.
                DeleteCharAt(lines[i].Position + offset);
                removed++;
            }
        }
        // The start moves back by one only when the first line's marker lay before it; the end
        // moves back by the number of markers removed.
        base.SelectionStart = start > firstMarker ? start - 1 : start;
        // For example, start 5 with the first marker at 2, and end 20 after removing two markers,
        // give a selection of 4 to 18.
        base.SelectionEnd = end - removed;
    }

    private void CommentLines(List<Line> lines)
    {
        int start = base.SelectionStart;
        int end = base.SelectionEnd;
        int added = 0;
        for (int i = lines.Count - 1; i >= 0; i--)
        {
            // The caller's hook sees each line before it changes, last line first.
            beforeComment?.Invoke(lines[i]);
            // The marker goes after leading spaces, so with marker '#' the line "    x" becomes "
            // #x".
            base.InsertText(lines[i].Position + CountLeadingSpaces(lines[i].Text), commentChar.ToString());
            added++;
        }
        // Start moves past the one marker added on the first line, and end moves past all added
        // markers; three lines with end 40 give end 43.
        base.SelectionStart = start + 1;
        base.SelectionEnd = end + added;
    }
}
