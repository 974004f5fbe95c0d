/*
 * Builds an edit menu for one TextBox whose items run undo, cut, copy, paste, delete and
 * select-all on that box, with separators at positions 1 and 6. Items are found by fixed position,
 * so the index constants and the order in CreateItems must stay in step. Before the menu opens,
 * each item is enabled to match the box's undo, selection, clipboard and text state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class TextBoxContextMenu : ContextMenuStrip
{
    private TextBox textBox;

    private const int UndoIndex = 0;

    private const int CutIndex = 2;

    private const int CopyIndex = 3;

    private const int PasteIndex = 4;

    private const int DeleteIndex = 5;

    private const int SelectAllIndex = 7;

    internal TextBoxContextMenu(TextBox targetTextBox)
    {
        textBox = targetTextBox;
        // The items must exist before AttachHandlers indexes into them.
        CreateItems();
        AttachHandlers();
        BackColor = NUIManager.Palette.Menu;
        Renderer = new ThemedMenuRenderer(new ThemedColorTable());
    }

    private void CreateItems()
    {
        Items.Add(Localizer2.GetLocalizedString("5854"));
        Items.Add(new ToolStripSeparator());
        Items.Add(Localizer2.GetLocalizedString("2288"));
        Items.Add(Localizer2.GetLocalizedString("451"));
        Items.Add(Localizer2.GetLocalizedString("993"));
        Items.Add(Localizer2.GetLocalizedString("35"));
        Items.Add(new ToolStripSeparator());
        Items.Add(Localizer2.GetLocalizedString("13"));
    }

    private void AttachHandlers()
    {
        Items[0].Click += OnUndo;
        Items[2].Click += OnCut;
        Items[3].Click += OnCopy;
        Items[4].Click += OnPaste;
        Items[5].Click += OnDelete;
        Items[7].Click += OnSelectAll;
    }

    protected override void OnOpening(CancelEventArgs e)
    {
        Items[0].Enabled = textBox.CanUndo;
        // Cut, Copy and Delete share one condition, a non-empty selection. Paste needs text on the
        // clipboard, and Select All needs the box to hold any text.
        Items[2].Enabled = Items[3].Enabled = (Items[5].Enabled = textBox.SelectedText.Length > 0);
        Items[4].Enabled = AppHelpers.ClipboardHasText();
        Items[7].Enabled = textBox.Text.Length > 0;
        base.OnOpening(e);
    }

    private void OnUndo(object sender, EventArgs e)
    {
        textBox.Undo();
    }

    private void OnCut(object sender, EventArgs e)
    {
        textBox.Cut();
    }

    private void OnCopy(object sender, EventArgs e)
    {
        textBox.Copy();
    }

    private void OnPaste(object sender, EventArgs e)
    {
        textBox.Paste();
    }

    private void OnDelete(object sender, EventArgs e)
    {
        // Rebuilds Text without the selected range, then puts the caret back where the selection
        // began.
        int selectionStart = textBox.SelectionStart;
        int selectionLength = textBox.SelectionLength;
        textBox.Text = textBox.Text.Remove(selectionStart, selectionLength);
        textBox.SelectionStart = selectionStart;
    }

    private void OnSelectAll(object sender, EventArgs e)
    {
        textBox.SelectAll();
    }
}
