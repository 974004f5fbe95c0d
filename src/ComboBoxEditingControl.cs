/*
 * Hosts a ComboBoxWithDefaultText as a DataGridView cell editor and copies its text or selected
 * item back into editedCell. AttachComboBox supplies the combo box and its starting value, and it
 * must run before the combo box is used. Typing changes the cell value without telling the grid,
 * while a change of selected item also marks the current cell dirty. UpdateCellValue writes
 * nothing until editedCell is assigned, and AttachComboBox clears it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class ComboBoxEditingControl : Control, IDataGridViewEditingControl
{
    private ComboBoxWithDefaultText comboBox;

    private bool valueChanged;

    internal DataGridViewCell editedCell;

    internal static int UnsetColumnIndex = -1;

    private int rowIndex;

    private DataGridView dataGridView;

    public DataGridView EditingControlDataGridView
    {
        get
        {
            return dataGridView;
        }
        set
        {
            dataGridView = value;
        }
    }

    public object EditingControlFormattedValue
    {
        get
        {
            return GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting);
        }
        set
        {
            // The cast throws if the value is not a string; a null value passes through.
            Text = (string)value;
            if (GetComboBox() != null)
            {
                GetComboBox().SelectMatchingItem(Text);
                // When no item matches, the combo box text is set directly so that a typed value
                // is kept.
                if (GetComboBox().SelectedIndex < 0)
                {
                    ((Control)GetComboBox()).Text = Text;
                }
            }
        }
    }

    public int EditingControlRowIndex
    {
        get
        {
            return rowIndex;
        }
        set
        {
            rowIndex = value;
        }
    }

    public bool EditingControlValueChanged
    {
        get
        {
            return valueChanged;
        }
        set
        {
            valueChanged = value;
        }
    }

    public Cursor EditingPanelCursor
    {
        get
        {
            return Cursors.Default;
        }
    }

    bool IDataGridViewEditingControl.RepositionEditingControlOnValueChange
    {
        get
        {
            return false;
        }
    }

    public ComboBoxEditingControl()
    {
        TabStop = false;
    }

    public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
    {
        Font = dataGridViewCellStyle.Font;
        Color backColor = dataGridViewCellStyle.BackColor;
        // Any alpha below 255 is raised to full opacity with the same RGB, for example alpha 128
        // becomes 255. The editing panel gets the same colour.
        if (backColor.A < 255)
        {
            backColor = Color.FromArgb(255, dataGridViewCellStyle.BackColor);
            BackColor = backColor;
            EditingControlDataGridView.EditingPanel.BackColor = backColor;
        }
        else
        {
            BackColor = dataGridViewCellStyle.BackColor;
        }
        ForeColor = dataGridViewCellStyle.ForeColor;
    }

    public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
    {
        Keys keyCode = keyData & Keys.KeyCode;
        // These four keys always stay with the control, for the list and for ending the edit.
        // Other keys reach it only when the grid does not want them.
        if (keyCode == Keys.Down || keyCode == Keys.Up || keyCode == Keys.Escape || keyCode == Keys.Return)
        {
            return true;
        }
        return !dataGridViewWantsInputKey;
    }

    public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
    {
        if (GetComboBox() != null)
        {
            string text;
            // An index below zero means no list item is chosen, so the typed text is the value.
            if (GetComboBox().SelectedIndex < 0)
            {
                text = ((Control)GetComboBox()).Text;
            }
            else
            {
                text = GetComboBox().Items[GetComboBox().SelectedIndex].ToString();
            }
            return text;
        }
        // With no combo box attached, the cell's own value is returned, or null when there is no
        // cell.
        return editedCell?.Value;
    }

    internal ComboBoxWithDefaultText GetComboBox()
    {
        ComboBoxWithDefaultText result = comboBox;
        return result;
    }

    internal void AttachComboBox(ComboBoxWithDefaultText newComboBox, object value)
    {
        editedCell = null;
        comboBox = newComboBox;
        // The handlers are removed first so that setting the index and text below does not trigger
        // a write-back. Adding them again afterwards also keeps them from being subscribed twice.
        comboBox.SelectedIndexChanged -= ComboBox_SelectedIndexChanged;
        comboBox.EditControl.TextChanged -= EditControl_TextChanged;
        string text = (value as string) ?? string.Empty;
        // IndexOf gives -1 for text that is not in the list, which clears the selection. A null or
        // non-string value becomes an empty string.
        GetComboBox().SelectedIndex = GetComboBox().Items.IndexOf(text);
        ((Control)GetComboBox()).Text = text;
        comboBox.SelectedIndexChanged += ComboBox_SelectedIndexChanged;
        comboBox.EditControl.TextChanged += EditControl_TextChanged;
    }

    private void EditControl_TextChanged(object sender, EventArgs e)
    {
        object formattedValue = GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Display);
        UpdateCellValue(formattedValue, notifyDirty: false);
    }

    private void UpdateCellValue(object newValue, bool notifyDirty)
    {
        // Writes back only while a cell is attached and its column index differs from
        // UnsetColumnIndex; any other state leaves the cell untouched.
        if (editedCell == null || editedCell.ColumnIndex == UnsetColumnIndex)
        {
            return;
        }
        object value = editedCell.Value;
        // Skips the write when the values are the same reference or have equal string forms. For
        // example, an int 5 and the string "5" count as equal, and so do two nulls.
        if (!(newValue != value) || !(newValue?.ToString() != value?.ToString()))
        {
            return;
        }
        editedCell.Value = newValue;
        // Sets the flag so that EditingControlValueChanged reports the edit to the grid.
        valueChanged = true;
        if (notifyDirty)
        {
            dataGridView.NotifyCurrentCellDirty(dirty: true);
        }
    }

    private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        object formattedValue = GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Commit);
        UpdateCellValue(formattedValue, notifyDirty: true);
    }

    public void PrepareEditingControlForEdit(bool selectAll)
    {
        TextBox textBox = GetComboBox()?.EditControl;
        if (textBox != null)
        {
            // The whole existing text is selected whatever selectAll says. HideSelection set to
            // false keeps the highlight visible.
            if (textBox.TextLength > 0)
            {
                textBox.SelectionStart = 0;
                textBox.SelectionLength = textBox.TextLength;
                textBox.HideSelection = false;
            }
            textBox.Focus();
        }
    }
}
