/*
 * Lets the user choose which columns of a grid-backed DataTable are shown, in what order, and what
 * row filter applies. It then writes those choices into a FavoriteTable and passes it to the main
 * form's GIStable to apply. The constructor fills a checkable list from the grid's columns in
 * display order and seeds the query box from the view's current RowFilter. Menu commands reorder
 * that list, and Apply reads it back. Clear all rebuilds the list from the table and applies at
 * once. A text-column subclass with a TypeConverter lets designer serialization recreate columns
 * through a two-string constructor.
 */
namespace PCSWMM;

using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// The attribute makes component serialization ask SerializableTextColumnConverter how to rebuild
/// this column, which it does through the (name, headerText) constructor.
/// </summary>
[TypeConverter(typeof(SerializableTextColumnConverter))]
public class SerializableTextColumn : DataGridViewTextBoxColumn
{
    /// <summary>
    /// Both constructors start IsMultiline false and the other two flags true; a column rebuilt by
    /// the converter gets these same defaults, since only Name and HeaderText travel in the
    /// descriptor.
    /// </summary>
    public bool IsMultiline;
    public bool IsVisibleInFilter;
    public bool IsEditable;

    public SerializableTextColumn()
    {
        this.IsMultiline = false;
        this.IsVisibleInFilter = true;
        this.IsEditable = true;
    }

    /// <summary>
    /// The converter finds this constructor by reflection with the exact (string, string)
    /// signature, so changing its parameters makes GetConstructor return null there.
    /// </summary>
    public SerializableTextColumn(string name, string headerText)
    {
        this.Name = name;
        this.HeaderText = headerText;
        this.IsMultiline = false;
        this.IsVisibleInFilter = true;
        this.IsEditable = true;
    }
}

public class SerializableTextColumnConverter : TypeConverter
{
    /// <summary>
    /// Reports that a column can become an InstanceDescriptor, deferring to the base class for any
    /// other target type; any exception is written to the console and the answer becomes false.
    /// </summary>
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        try
        {
            if (destinationType == typeof(InstanceDescriptor))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// For an InstanceDescriptor target, pairs the two-string constructor with the column's current
    /// Name and HeaderText, so serialized code recreates it by calling that constructor.
    /// </summary>
    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
        try
        {
            InstanceDescriptor descriptor;
            if (destinationType == typeof(InstanceDescriptor))
            {
                ConstructorInfo member = typeof(SerializableTextColumn).GetConstructor(new[] { typeof(string), typeof(string) });
                // The cast assumes value is a SerializableTextColumn; if it is not, the catch
                // below logs the error and returns a freshly constructed default column instead.
                SerializableTextColumn column = (SerializableTextColumn)value;
                descriptor = new InstanceDescriptor(member, new object[] { column.Name, column.HeaderText });
                return descriptor;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            return new SerializableTextColumn();
        }
    }
}

public class Filter : MyPopup
{
    private FormMain formMain;
    private DataTable table;
    private FavoriteTable favorite;
    private Nevron.UI.WinForm.Controls.NCommand pageCommandTwo;
    private Nevron.UI.WinForm.Controls.NCommand pageCommandThree;
    private Nevron.UI.WinForm.Controls.NCommand editShapeCommand;
    private Nevron.UI.WinForm.Controls.NCommand flagCommand;
    private IContainer components;
    private Nevron.UI.WinForm.Controls.NCheckBox chkAll;
    private Nevron.UI.WinForm.Controls.NButton btnClose;
    private Nevron.UI.WinForm.Controls.NButton btnApply;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label1;
    private DragReorderListBox lstColumns;
    internal CaptionTextBox txtQuery;
    private Nevron.UI.WinForm.Controls.NButton btnBuild;
    private Nevron.UI.WinForm.Controls.NButton btnClear;
    private Nevron.UI.WinForm.Controls.NButton btnClearAll;

    public Filter(FormMain mainForm, System.Data.DataTable sourceTable, DataGridView grid, FavoriteTable favoriteTable)
    {
        // The numeric help index is passed through as given.
        this.HelpIndex = 0xcb;
        this.table = sourceTable;
        this.favorite = favoriteTable;
        this.formMain = mainForm;
        this.InitializeComponent();
        this.Title = Localizer2.GetLocalizedString("7827");
        this.chkAll.Text = Localizer2.GetLocalizedString("13");
        this.btnClose.Text = Localizer2.GetLocalizedString("168");
        this.btnApply.Text = Localizer2.GetLocalizedString("31");
        this.label2.Text = Localizer2.GetLocalizedString("6107") + AppConstants.ColonSeparator();
        this.label1.Text = Localizer2.GetLocalizedString("8636") + AppConstants.ColonSeparator();
        this.btnBuild.Text = Localizer2.GetLocalizedString("1286");
        this.btnClear.Text = Localizer2.GetLocalizedString("243");
        this.btnClearAll.Text = Localizer2.GetLocalizedString("36");
        FormMain.ApplyButtonTheme(this);
        base.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        AppHelpers.ResizeCheckAndRadioButtons(this);
        // Sizes the popup so its client area ends 9 pixels past the Close button's right and
        // bottom edges; this must follow the resize helper, which can change control bounds.
        base.ClientSize = new Size(this.btnClose.Bounds.Right + 9, this.btnClose.Bounds.Bottom + 9);
        this.btnBuild.Click += new EventHandler(this.btnBuild_Click);
        this.btnApply.Click += new EventHandler(this.btnApply_Click);
        this.btnClear.Click += new EventHandler(this.btnClear_Click);
        this.btnClearAll.Click += new EventHandler(this.btnClearAll_Click);
        this.lstColumns.ShowFocusRect = false;
        this.lstColumns.CheckBoxes = true;
        this.lstColumns.IntegralHeight = false;
        // Keeps the column list at least as tall as the query box beside it.
        if (this.lstColumns.Height < this.txtQuery.Height)
        {
            this.lstColumns.Height = this.txtQuery.Height;
        }
        DataGridViewColumn column;
        // Keyed by grid DisplayIndex so the list shows columns as they are ordered on screen.
        // Example: table columns A, B, C at display indices 2, 0, 1 give items B, C, A. Table
        // columns missing from the grid, or sharing an index already taken, are skipped.
        SortedList<int, DataGridViewColumn> list = new SortedList<int, DataGridViewColumn>();
        for (int i = 0; i < sourceTable.Columns.Count; i++)
        {
            column = grid.Columns[sourceTable.Columns[i].ColumnName];
            if ((column != null) && !list.ContainsKey(column.DisplayIndex))
            {
                list.Add(column.DisplayIndex, column);
            }
        }
        foreach (DataGridViewColumn column2 in list.Values)
        {
            ColumnListItem item = this.CreateItem(column2);
            this.lstColumns.Items.Add(item);
        }
        this.txtQuery.Text = sourceTable.DefaultView.RowFilter;
        // Starts checked when the favorite already keeps at least its minimum number of columns.
        // The handler is attached only afterwards so this initial value does not recheck every
        // item.
        this.chkAll.Checked = favoriteTable.ColumnOrder.Count >= favoriteTable.MinVisibleColumns;
        this.chkAll.CheckedChanged += new EventHandler(this.chkAll_CheckedChanged);
        this.lstColumns.PinnedCount = 1;
        // Builds a toolbar with one dropdown whose commands move the selected list item; the final
        // command rebuilds the list in table order.
        StyledToolbar control = new StyledToolbar();
        base.Controls.Add(control);
        Nevron.UI.WinForm.Controls.NCommand item2 = new Nevron.UI.WinForm.Controls.NCommand();
        item2.Properties.MenuOptions.Shadow = false;
        item2.Properties.ImageInfo.Image = Resources.move_up_down16;
        item2.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.ExpandedGroupsOnly;
        this.pageCommandTwo = new Nevron.UI.WinForm.Controls.NCommand();
        this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("1639");
        this.pageCommandTwo.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pageCommandTwo_Click);
        item2.Commands.Add(this.pageCommandTwo);
        this.pageCommandThree = new Nevron.UI.WinForm.Controls.NCommand();
        this.pageCommandThree.Properties.BeginGroup = true;
        this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("1397");
        this.pageCommandThree.Properties.ImageInfo.Image = Resources.moveUp16;
        this.pageCommandThree.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pageCommandThree_Click);
        item2.Commands.Add(this.pageCommandThree);
        this.editShapeCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
        this.editShapeCommand.Properties.ImageInfo.Image = Resources.moveDown16;
        this.editShapeCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.editShapeCommand_Click);
        item2.Commands.Add(this.editShapeCommand);
        this.flagCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.flagCommand.Properties.BeginGroup = true;
        this.flagCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
        this.flagCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.flagCommand_Click);
        item2.Commands.Add(this.flagCommand);
        Nevron.UI.WinForm.Controls.NCommand command2 = new Nevron.UI.WinForm.Controls.NCommand();
        command2.Properties.BeginGroup = true;
        command2.Properties.Text = Localizer2.GetLocalizedString("462");
        command2.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.ResetOrder_Click);
        item2.Commands.Add(command2);
        control.Commands.Add(item2);
        LayoutHelpers.AlignAboveRight(control, this.lstColumns);
        // Each time the dropdown opens, MoveMenu_Popup enables only the moves that make sense for
        // the current selection.
        item2.Popup += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.MoveMenu_Popup);
        control.TabStop = false;
    }

    private ColumnListItem CreateItem(DataGridViewColumn gridColumn)
    {
        return new ColumnListItem { Text = gridColumn.HeaderText, ColumnName = gridColumn.Name, Checked = gridColumn.Visible };
    }

    private ColumnListItem CreateItem(DataColumn dataColumn)
    {
        return new ColumnListItem { Text = dataColumn.Caption, ColumnName = dataColumn.ColumnName };
    }

    /// <summary>
    /// Enables the first two commands when the selection is below the top, and the next two when an
    /// item is selected above the bottom. Example with 5 items: index 0 leaves only the last two
    /// enabled, index 4 only the first two, and no selection (-1) leaves all four disabled.
    /// </summary>
    private void MoveMenu_Popup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        int selectedIndex = this.lstColumns.SelectedIndex;
        this.pageCommandTwo.Enabled = this.pageCommandThree.Enabled = selectedIndex > 0;
        this.editShapeCommand.Enabled = this.flagCommand.Enabled = (selectedIndex >= 0) && (selectedIndex < (this.lstColumns.Items.Count - 1));
    }

    /// <summary>
    /// Moves the selected item to index 0 and keeps it selected; nothing happens if it is already
    /// first or nothing is selected.
    /// </summary>
    private void pageCommandTwo_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        Nevron.UI.WinForm.Controls.NListBoxItem item;
        int selectedIndex = this.lstColumns.SelectedIndex;
        if (selectedIndex > 0)
        {
            item = this.lstColumns.Items[selectedIndex];
            this.lstColumns.Items.RemoveAt(selectedIndex);
            this.lstColumns.Items.Insert(0, item);
            this.lstColumns.SelectedIndex = 0;
            this.lstColumns.Refresh();
        }
    }

    /// <summary>
    /// Swaps the selected item with the one above it. The item is removed first, so the decremented
    /// index is its new slot.
    /// </summary>
    private void pageCommandThree_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        Nevron.UI.WinForm.Controls.NListBoxItem item;
        int selectedIndex = this.lstColumns.SelectedIndex;
        if (selectedIndex > 0)
        {
            item = this.lstColumns.Items[selectedIndex];
            this.lstColumns.Items.RemoveAt(selectedIndex);
            selectedIndex--;
            this.lstColumns.Items.Insert(selectedIndex, item);
            this.lstColumns.SelectedIndex = selectedIndex;
            this.lstColumns.Refresh();
        }
    }

    /// <summary>
    /// Moves the selected item down one place. Example: index 2 of 5 is removed, then inserted at 3
    /// and reselected. The last item is left in place.
    /// </summary>
    private void editShapeCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        Nevron.UI.WinForm.Controls.NListBoxItem item;
        int selectedIndex = this.lstColumns.SelectedIndex;
        if ((selectedIndex >= 0) && (selectedIndex < (this.lstColumns.Items.Count - 1)))
        {
            item = this.lstColumns.Items[selectedIndex];
            this.lstColumns.Items.RemoveAt(selectedIndex);
            selectedIndex++;
            this.lstColumns.Items.Insert(selectedIndex, item);
            this.lstColumns.SelectedIndex = selectedIndex;
            this.lstColumns.Refresh();
        }
    }

    /// <summary>
    /// Moves the selected item to the end of the list and selects it there; the last item stays
    /// put.
    /// </summary>
    private void flagCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        Nevron.UI.WinForm.Controls.NListBoxItem item;
        int selectedIndex = this.lstColumns.SelectedIndex;
        if ((selectedIndex >= 0) && (selectedIndex < (this.lstColumns.Items.Count - 1)))
        {
            item = this.lstColumns.Items[selectedIndex];
            this.lstColumns.Items.RemoveAt(selectedIndex);
            this.lstColumns.Items.Add(item);
            selectedIndex = this.lstColumns.Items.Count - 1;
            this.lstColumns.SelectedIndex = selectedIndex;
        }
    }

    /// <summary>
    /// Rebuilds the list in DataTable column order, using DataColumn captions as text, while
    /// keeping checked every column that was checked before.
    /// </summary>
    private void ResetOrder_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        int index;
        ColumnListItem item;
        // Checked names are matched ignoring case; the stored positions are not read later, only
        // the keys.
        Dictionary<string, int> checkedColumns = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        for (index = 0; index < this.lstColumns.Items.Count; index++)
        {
            if (this.lstColumns.Items[index].Checked)
            {
                item = (ColumnListItem)this.lstColumns.Items[index];
                checkedColumns.Add(item.ColumnName, index);
            }
        }
        this.lstColumns.Items.Clear();
        for (index = 0; index < this.table.Columns.Count; index++)
        {
            item = this.CreateItem(this.table.Columns[index]);
            item.Checked = checkedColumns.ContainsKey(item.ColumnName);
            this.lstColumns.Items.Add(item);
        }
    }

    /// <summary>
    /// Only empties the text box; the view's filter stays as it was until Apply is pressed.
    /// </summary>
    private void btnClear_Click(object sender, EventArgs e)
    {
        this.txtQuery.Text = null;
    }

    /// <summary>
    /// Resets to a full view: empty query, every table column listed in table order and checked,
    /// cleared sort text. It then applies immediately, which also closes the popup.
    /// </summary>
    private void btnClearAll_Click(object sender, EventArgs e)
    {
        try
        {
            this.txtQuery.Text = null;
            ColumnListItem item;
            // The caption of the fourth subcatchment field is the one column that may be left
            // unchecked below.
            string toFind = FieldCatalog.GetSubcatchmentFields()[3].CaptionText;
            bool hideColumn = false;
            // That column is unchecked only under the SWMM engine, and then either always
            // (favorite is not a query) or when the query text is a known layer name.
            if (this.formMain.IsSwmmEngine())
            {
                if (this.favorite.IsQuery)
                {
                    hideColumn = this.formMain.IsKnownLayerName(this.favorite.QueryText);
                }
                else
                {
                    hideColumn = true;
                }
            }
            this.lstColumns.Items.Clear();
            for (int i = 0; i < this.table.Columns.Count; i++)
            {
                item = this.CreateItem(this.table.Columns[i]);
                if (hideColumn && (this.table.Columns[i].Caption == toFind))
                {
                    item.Checked = false;
                }
                else if (this.favorite.IsQuery && (i == (this.table.Columns.Count - 1)))
                {
                    item.Checked = false;
                }
                else
                {
                    item.Checked = true;
                }
                this.lstColumns.Items.Add(item);
            }
            this.favorite.SortText = string.Empty;
            this.btnApply_Click(null, null);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        this.ClosePopup();
    }

    /// <summary>
    /// Opens the query builder seeded with the current text and the table. The text box changes
    /// only when the dialog returns OK, and the dialog is disposed either way.
    /// </summary>
    private void btnBuild_Click(object sender, EventArgs e)
    {
        FormBuildQuery query = new FormBuildQuery(this.formMain) { ResultQuery = this.txtQuery.Text };
        query.SetDataTable(this.table);
        if (query.ShowDialog() == DialogResult.OK)
        {
            this.txtQuery.Text = query.ResultQuery;
        }
        query.Dispose();
    }

    /// <summary>
    /// Rebuilds ColumnOrder from the checked items, each mapped to its position in the whole list,
    /// unchecked items included. Example: A checked, B unchecked, C checked gives A at 0 and C at
    /// 2.
    /// </summary>
    private void btnApply_Click(object sender, EventArgs e)
    {
        this.favorite.ColumnOrder.Clear();
        this.favorite.FilterText = this.txtQuery.Text;
        for (int i = 0; i < this.lstColumns.Items.Count; i++)
        {
            if (this.lstColumns.Items[i].Checked)
            {
                ColumnListItem item = (ColumnListItem)this.lstColumns.Items[i];
                this.favorite.ColumnOrder.Add(item.ColumnName, i);
            }
        }
        // The popup is closed before the main form applies the favorite.
        this.ClosePopup();
        this.formMain.GIStable.ApplyFavorite(this.favorite);
    }

    /// <summary>
    /// Sets every list item's check to match the Select all box.
    /// </summary>
    private void chkAll_CheckedChanged(object sender, EventArgs e)
    {
        for (int i = 0; i < this.lstColumns.Items.Count; i++)
        {
            this.lstColumns.Items[i].Checked = this.chkAll.Checked;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out the designer controls with fixed placeholder text that the constructor replaces
    /// with localized strings. Only Close gets its click handler wired here; the constructor wires
    /// the other buttons. Each SetChildIndex(…, 0) call moves that control to the front, so the
    /// last one called (btnClearAll) ends up front-most.
    /// </summary>
    private void InitializeComponent()
    {
        this.chkAll = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.btnApply = new Nevron.UI.WinForm.Controls.NButton();
        this.label2 = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.lstColumns = new DragReorderListBox();
        this.txtQuery = new CaptionTextBox();
        this.btnBuild = new Nevron.UI.WinForm.Controls.NButton();
        this.btnClear = new Nevron.UI.WinForm.Controls.NButton();
        this.btnClearAll = new Nevron.UI.WinForm.Controls.NButton();
        base.SuspendLayout();
        this.chkAll.ButtonProperties.BorderOffset = 2;
        this.chkAll.Location = new Point(6, 0x199);
        this.chkAll.Name = "chkAll";
        this.chkAll.Size = new Size(0x9a, 0x11);
        this.chkAll.TabIndex = 5;
        this.chkAll.Text = "Select all";
        this.btnClose.Location = new Point(0x1bf, 0x199);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(0x4b, 0x17);
        this.btnClose.TabIndex = 8;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += new EventHandler(this.btnClose_Click);
        this.btnApply.Location = new Point(0x16e, 0x199);
        this.btnApply.Name = "btnApply";
        this.btnApply.Size = new Size(0x4b, 0x17);
        this.btnApply.TabIndex = 7;
        this.btnApply.Text = "Apply";
        this.btnApply.UseVisualStyleBackColor = false;
        this.label2.AutoSize = true;
        this.label2.Location = new Point(0xe8, 0x2b);
        this.label2.Name = "label2";
        this.label2.Size = new Size(0x26, 13);
        this.label2.TabIndex = 0x27;
        this.label2.Text = "Query:";
        this.label1.AutoSize = true;
        this.label1.Location = new Point(3, 0x2b);
        this.label1.Name = "label1";
        this.label1.Size = new Size(50, 13);
        this.label1.TabIndex = 40;
        this.label1.Text = "Columns:";
        this.lstColumns.CheckBoxDataMember = "";
        this.lstColumns.Location = new Point(6, 0x3b);
        this.lstColumns.Name = "lstColumns";
        this.lstColumns.Size = new Size(0xdb, 0x158);
        this.lstColumns.TabIndex = 1;
        this.txtQuery.Caption = null;
        this.txtQuery.SetPasteFilterEnabled(false);
        this.txtQuery.Location = new Point(0xe7, 0x3b);
        this.txtQuery.Multiline = true;
        this.txtQuery.Name = "txtQuery";
        this.txtQuery.Size = new Size(0x123, 0x158);
        this.txtQuery.TabIndex = 4;
        this.btnBuild.Location = new Point(0x1bf, 30);
        this.btnBuild.Name = "btnBuild";
        this.btnBuild.Size = new Size(0x4b, 0x17);
        this.btnBuild.TabIndex = 3;
        this.btnBuild.Text = "Builder...";
        this.btnClear.Location = new Point(0x16e, 30);
        this.btnClear.Name = "btnClear";
        this.btnClear.Size = new Size(0x4b, 0x17);
        this.btnClear.TabIndex = 2;
        this.btnClear.Text = "Clear";
        this.btnClearAll.Location = new Point(0x11d, 0x199);
        this.btnClearAll.Name = "btnClearAll";
        this.btnClearAll.Size = new Size(0x4b, 0x17);
        this.btnClearAll.TabIndex = 6;
        this.btnClearAll.Text = "Clear all";
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.btnClearAll);
        base.Controls.Add(this.btnClear);
        base.Controls.Add(this.txtQuery);
        base.Controls.Add(this.btnBuild);
        base.Controls.Add(this.lstColumns);
        base.Controls.Add(this.label1);
        base.Controls.Add(this.label2);
        base.Controls.Add(this.btnApply);
        base.Controls.Add(this.btnClose);
        base.Controls.Add(this.chkAll);
        base.Name = "Filter";
        base.Size = new Size(640, 0x1ef);
        base.Controls.SetChildIndex(this.chkAll, 0);
        base.Controls.SetChildIndex(this.btnClose, 0);
        base.Controls.SetChildIndex(this.btnApply, 0);
        base.Controls.SetChildIndex(this.label2, 0);
        base.Controls.SetChildIndex(this.label1, 0);
        base.Controls.SetChildIndex(this.lstColumns, 0);
        base.Controls.SetChildIndex(this.btnBuild, 0);
        base.Controls.SetChildIndex(this.txtQuery, 0);
        base.Controls.SetChildIndex(this.btnClear, 0);
        base.Controls.SetChildIndex(this.btnClearAll, 0);
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}

/// <summary>
/// A list item that keeps the column's Name, while its text shows the header or caption; Apply and
/// reset use this name to map items back to columns.
/// </summary>
internal class ColumnListItem : Nevron.UI.WinForm.Controls.NListBoxItem
{
    internal string ColumnName;
}
