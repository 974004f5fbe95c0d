/*
 * Edits a named filter: a PageCache holding Entry items, each picked from the rows of a
 * FormSummary report table. The constructor takes the report table and the section order from the
 * summary form. A caller may seed the filter with CopyFilterFrom before the form loads. Load
 * builds two tree lists, the source rows on the left and the chosen rows on the right. Add and
 * Remove change Filter.Entries, then rebuild both lists from the table by matching each row's type
 * (column 2) and name (column 1) against the entries. OK checks the name and records acceptance,
 * which FormClosing turns into the DialogResult.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The working state is Filter; both tree lists are always rebuilt from summaryTable plus Filter,
/// never edited node by node.
/// </summary>
public class FormSummaryFilter : HelpAwareForm
{
    /// <summary>
    /// The fields taken from summaryForm are read before InitializeComponent runs. rowInFilter is
    /// sized once here, from the report table's row count at construction.
    /// </summary>
    public FormSummaryFilter(FormMain formMain, bool editExisting, FormSummary summaryForm)
    {
        this.HelpTopic = 162;
        this.formSummary = summaryForm;
        this.typeOrder = summaryForm.SummaryState.SectionTitles;
        this.summaryTable = summaryForm.SummaryState.ReportTable;
        this.rowInFilter = new bool[this.summaryTable.Rows.Count];
        this.Owner = formMain;
        this.InitializeComponent();
        this.lblName.Text = Localizer2.GetLocalizedString("1650");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.btnOK.Text = Localizer2.GetLocalizedString("4");
        this.lblSrc.Text = Localizer2.GetLocalizedString("1651");
        this.lblDst.Text = Localizer2.GetLocalizedString("1652");
        // editMode only changes the window title here; in Load it also makes an existing name
        // read-only.
        this.editMode = editExisting;
        if (editExisting)
        {
            this.Text = Localizer2.GetLocalizedString("1653");
        }
        else
        {
            this.Text = Localizer2.GetLocalizedString("1654");
        }
        FormMain.ApplyButtonTheme(this);
        this.Load += this.FormSummaryFilter_Load;
        this.FormClosing += this.FormSummaryFilter_FormClosing;
        this.btnOK.Click += this.btnOK_Click;
    }

    /// <summary>
    /// Builds a new PageCache with the source's name and a new Entry for each source entry, so
    /// edits in the dialog go to the copies held in Filter. A null source leaves Filter unchanged.
    /// Call this before the form loads, because Load reads Filter to fill the name box and to
    /// decide whether to create an empty filter.
    /// </summary>
    public void CopyFilterFrom(PageCache source)
    {
        if (source != null)
        {
            this.Filter = new PageCache(source.Name);
            for (int i = 0; i < source.Entries.Count; i++)
            {
                Entry item = new Entry(source.Entries[i]);
                this.Filter.AddEntry(item);
            }
        }
    }

    /// <summary>
    /// Every way of closing passes through here, including Cancel, Escape and the title-bar close
    /// box. The result is OK only if btnOK_Click got through its checks and set isAccepted.
    /// </summary>
    private void FormSummaryFilter_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this.isAccepted)
        {
            this.DialogResult = DialogResult.OK;
            return;
        }
        this.DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Both tree lists are made here rather than in InitializeComponent. Their positions and sizes
    /// depend on the scaled label and button positions, so the order of these layout steps matters.
    /// </summary>
    private void FormSummaryFilter_Load(object sender, EventArgs e)
    {
        this.lstSummary = new Nevron.UI.WinForm.Controls.NTreeList();
        this.Controls.Add(this.lstSummary);
        this.lstSummary.Location = new Point(AppHelpers.ScaleHorizontal(13), this.lblName.Location.Y + this.lblName.Height + 36);
        this.lstSummary.Name = "lstSummary";
        this.lstSummary.RowHeaderWidth = AppHelpers.ScaleHorizontal(8);
        // The height stretches the list down to 6 pixels above the OK button.
        this.lstSummary.Size = new Size(AppHelpers.ScaleHorizontal(315), this.btnOK.Location.Y - this.lstSummary.Location.Y - 6);
        this.lstSummary.TabIndex = 1;
        AppHelpers.ScaleTreeListHeaders(this.lstSummary, 32);
        this.lstSummary.ShowRowHeader = false;
        this.lstSummary.DefaultColumnHeaderContextMenu = false;
        this.lstSummary.MouseDoubleClick += this.lstSummary_MouseDoubleClick;
        this.lstSummary.SelectionMode = ItemSelectionMode.MultiSimpleExtended;
        this.btnAdd.Click += this.btnAdd_Click;
        this.SetupColumns(this.lstSummary);
        this.lblSrc.Location = new Point(this.lstSummary.Location.X, this.lstSummary.Location.Y - 6 - this.lblSrc.Height);
        // One grid-info object is taken from lstSummary, given a horizontal line style, and then
        // assigned to both lists, so they share the same grid look.
        Nevron.UI.WinForm.Controls.NTreeListGridInfo gridInfo = this.lstSummary.GridInfo;
        gridInfo.HLineStyle = TreeListGridLineHStyle.Default;
        this.lstSummary.GridInfo = gridInfo;
        this.lblName.Location = new Point(this.lstSummary.Location.X, this.lblName.Location.Y);
        this.txtName.Location = new Point(this.lblName.Location.X + this.lblName.Width + 6, this.txtName.Location.Y);
        this.txtName.Width = this.lstSummary.Location.X + this.lstSummary.Width - this.txtName.Location.X;
        this.lblDst.Location = new Point(this.btnAdd.Location.X + this.btnAdd.Width + 6, this.lblSrc.Location.Y);
        this.lstFilter = new Nevron.UI.WinForm.Controls.NTreeList();
        this.Controls.Add(this.lstFilter);
        this.lstFilter.Location = new Point(this.lblDst.Location.X, this.lstSummary.Location.Y);
        this.lstFilter.RowHeaderWidth = AppHelpers.ScaleHorizontal(8);
        this.lstFilter.Size = this.lstSummary.Size;
        this.lstFilter.ShowRowHeader = false;
        this.lstFilter.DefaultColumnHeaderContextMenu = false;
        AppHelpers.ScaleTreeListHeaders(this.lstFilter, 32);
        this.lstFilter.MouseDoubleClick += this.lstFilter_MouseDoubleClick;
        this.lstFilter.SelectionMode = ItemSelectionMode.MultiSimpleExtended;
        this.SetupColumns(this.lstFilter);
        this.lstFilter.GridInfo = gridInfo;
        // Centres the Add and Remove pair vertically beside lstSummary: half of the list height
        // minus the two buttons and their 6-pixel gap, offset by the list's top.
        this.btnAdd.Location = new Point(this.lstSummary.Location.X + this.lstSummary.Width + 6, (this.lstSummary.Height - this.btnAdd.Height * 2 - 6) / 2 + this.lstSummary.Location.Y);
        this.btnRemove.Location = new Point(this.btnAdd.Location.X, this.btnAdd.Location.Y + this.btnAdd.Height + 6);
        this.btnRemove.Click += this.btnRemove_Click;
        this.btnAdd.Image = Resources.right16;
        this.btnRemove.Image = Resources.left16;
        // The tooltip is a bold title, two line breaks, then the descriptive text.
        string formatString = "<b>{0}</b><br/><br/>";
        this.btnAdd.ButtonProperties.TooltipInfo.InitialDelay = 200;
        this.btnAdd.ButtonProperties.TooltipInfo.ContentImage = this.btnAdd.Image;
        this.btnAdd.ButtonProperties.TooltipInfo.ContentText = string.Format(formatString, Localizer2.GetLocalizedString("1621")) + Localizer2.GetLocalizedString("1655");
        this.btnRemove.ButtonProperties.TooltipInfo.InitialDelay = 200;
        this.btnRemove.ButtonProperties.TooltipInfo.ContentImage = this.btnRemove.Image;
        this.btnRemove.ButtonProperties.TooltipInfo.ContentText = string.Format(formatString, Localizer2.GetLocalizedString("1623")) + Localizer2.GetLocalizedString("1656");
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        // With no filter seeded, an empty unnamed PageCache is made, so the rest of the form can
        // assume Filter is not null.
        if (this.Filter == null)
        {
            this.Filter = new PageCache(null);
        }
        else
        {
            this.txtName.Text = this.Filter.Name;
            if (this.editMode)
            {
                this.txtName.ReadOnly = true;
            }
        }
        // Both lists depend on Filter.Entries: the right list shows matching rows, and the left
        // list marks rows already in the filter.
        this.RefreshFilterList();
        this.RefreshSummaryList();
    }

    /// <summary>
    /// A selected group header removes every entry of that type. A selected item removes only the
    /// first entry of its type whose value is a prefix of the item's name. Any exception stops the
    /// loop, is written to the console, and the lists are not refreshed.
    /// </summary>
    private void btnRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.lstFilter.SelectedNodes.Length == 0)
            {
                return;
            }
            for (int i = 0; i < this.lstFilter.SelectedNodes.Length; i++)
            {
                NTreeNode node = this.lstFilter.SelectedNodes[i];
                NTreeNode parentNode = (NTreeNode)node.Parent;
                if (parentNode == null)
                {
                    // A top-level node is a group header made by GroupBy in FormatTreeList, so its
                    // text is the type caption.
                    string typeName = node.Text;
                    // A header whose text equals FormMain.StatusLabelPrefix() is matched against
                    // entries stored under FormMain.TitleSuffix(). The same mapping is done
                    // everywhere a header text becomes a type key.
                    if (typeName == FormMain.StatusLabelPrefix())
                    {
                        typeName = FormMain.TitleSuffix();
                    }
                    for (int j = 0; j < this.Filter.Entries.Count; j++)
                    {
                        string key;
                        // An indexed entry is keyed by GetFormattedName; a plain entry is keyed by
                        // its Key.
                        if (this.Filter.Entries[j].IsIndexed)
                        {
                            key = this.Filter.Entries[j].GetFormattedName();
                        }
                        else
                        {
                            key = this.Filter.Entries[j].Key;
                        }
                        if (key == typeName)
                        {
                            this.Filter.Entries.RemoveAt(j);
                            // Stepping back after RemoveAt keeps j on the entry that moved into
                            // the removed slot, so adjacent matches are not skipped.
                            j--;
                        }
                    }
                }
                else
                {
                    string typeName = parentNode.Text;
                    if (typeName == FormMain.StatusLabelPrefix())
                    {
                        typeName = FormMain.TitleSuffix();
                    }
                    Nevron.UI.WinForm.Controls.NTreeListNode listNode = (Nevron.UI.WinForm.Controls.NTreeListNode)node;
                    // Subitem 1 holds the row name, placed there by RefreshFilterList.
                    if (listNode.SubItems != null && listNode.SubItems[1].RawData != null)
                    {
                        string itemName = listNode.SubItems[1].RawData.ToString();
                        for (int j = 0; j < this.Filter.Entries.Count; j++)
                        {
                            string key;
                            if (this.Filter.Entries[j].IsIndexed)
                            {
                                key = this.Filter.Entries[j].GetFormattedName();
                            }
                            else
                            {
                                key = this.Filter.Entries[j].Key;
                            }
                            if (key == typeName)
                            {
                                string value;
                                if (this.Filter.Entries[j].IsIndexed)
                                {
                                    // For an indexed entry, the value compared with the row name
                                    // comes from the summary form's GetItemKey.
                                    value = this.formSummary.GetItemKey(this.Filter.Entries[j]);
                                }
                                else
                                {
                                    value = this.Filter.Entries[j].Value;
                                }
                                if (itemName.StartsWith(value))
                                {
                                    this.Filter.Entries.RemoveAt(j);
                                    // Only one entry is removed per selected item, even if several
                                    // entries of that type are prefixes of its name.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            this.RefreshFilterList();
            this.RefreshSummaryList();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Turns each selected row, or every child of a selected group header, into an Entry and adds
    /// it unless it is already present. A header with no children is ignored. The entry variable
    /// ends up holding the last Entry built, even if AddItem rejected it as a duplicate. That entry
    /// is the one selected in the right list afterwards.
    /// </summary>
    private void btnAdd_Click(object sender, EventArgs e)
    {
        Entry entry = null;
        bool added = false;
        try
        {
            if (this.lstSummary.SelectedNodes.Length > 0)
            {
                for (int i = 0; i < this.lstSummary.SelectedNodes.Length; i++)
                {
                    NTreeNode node = this.lstSummary.SelectedNodes[i];
                    NTreeNode parentNode = (NTreeNode)node.Parent;
                    if (parentNode == null)
                    {
                        if (node.Nodes.Count != 0)
                        {
                            string typeName = node.Text;
                            if (typeName == FormMain.StatusLabelPrefix())
                            {
                                typeName = FormMain.TitleSuffix();
                            }
                            bool isIndexedType = false;
                            int typeIndex = 0;
                            // A type that equals one of FormSummary.BuiltInTableNames becomes an
                            // indexed entry, built from that name's position in the array rather
                            // than from the type text.
                            for (int j = 0; j < this.formSummary.BuiltInTableNames.Length; j++)
                            {
                                if (typeName == this.formSummary.BuiltInTableNames[j])
                                {
                                    isIndexedType = true;
                                    typeIndex = j;
                                    break;
                                }
                            }
                            for (int j = 0; j < node.Nodes.Count; j++)
                            {
                                if (node.Nodes[j] is Nevron.UI.WinForm.Controls.NTreeListNode)
                                {
                                    Nevron.UI.WinForm.Controls.NTreeListNode listNode = (Nevron.UI.WinForm.Controls.NTreeListNode)node.Nodes[j];
                                    if (listNode.SubItems != null && listNode.SubItems[1].RawData != null)
                                    {
                                        string itemName = listNode.SubItems[1].RawData.ToString();
                                        // Drops everything from the first " (" onward. The check
                                        // pos > 0 means a name that starts with " (" is kept
                                        // whole.
                                        int pos = itemName.IndexOf(" (");
                                        if (pos > 0)
                                        {
                                            itemName = itemName.Substring(0, pos);
                                        }
                                        if (isIndexedType)
                                        {
                                            // An indexed row must look like "name - suffix". For
                                            // example, "N1 - Max (ft)" becomes "N1 - Max" after
                                            // the cut above, then itemName "N1" and suffix "Max".
                                            // A row without " - " after its first character is
                                            // skipped.
                                            pos = itemName.IndexOf(" - ");
                                            if (pos <= 0)
                                            {
                                                continue;
                                            }
                                            string suffix = itemName.Substring(pos + " - ".Length);
                                            itemName = itemName.Substring(0, pos);
                                            entry = new Entry(typeIndex, itemName, suffix);
                                        }
                                        else
                                        {
                                            entry = new Entry(typeName, itemName);
                                        }
                                        if (this.AddItem(entry))
                                        {
                                            added = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string typeName = parentNode.Text;
                        if (typeName == FormMain.StatusLabelPrefix())
                        {
                            typeName = FormMain.TitleSuffix();
                        }
                        bool isIndexedType = false;
                        int typeIndex = 0;
                        for (int j = 0; j < this.formSummary.BuiltInTableNames.Length; j++)
                        {
                            if (typeName == this.formSummary.BuiltInTableNames[j])
                            {
                                isIndexedType = true;
                                typeIndex = j;
                                break;
                            }
                        }
                        if (node is Nevron.UI.WinForm.Controls.NTreeListNode)
                        {
                            Nevron.UI.WinForm.Controls.NTreeListNode listNode = (Nevron.UI.WinForm.Controls.NTreeListNode)node;
                            if (listNode.SubItems != null && listNode.SubItems[1].RawData != null)
                            {
                                string itemName = listNode.SubItems[1].RawData.ToString();
                                int pos = itemName.IndexOf(" (");
                                if (pos > 0)
                                {
                                    itemName = itemName.Substring(0, pos);
                                }
                                if (isIndexedType)
                                {
                                    pos = itemName.IndexOf(" - ");
                                    if (pos <= 0)
                                    {
                                        // This continue is in the loop over selected nodes, so a
                                        // malformed indexed row skips only that selected node.
                                        continue;
                                    }
                                    string suffix = itemName.Substring(pos + " - ".Length);
                                    itemName = itemName.Substring(0, pos);
                                    entry = new Entry(typeIndex, itemName, suffix);
                                }
                                else
                                {
                                    entry = new Entry(typeName, itemName);
                                }
                                if (this.AddItem(entry))
                                {
                                    added = true;
                                }
                            }
                        }
                    }
                }
            }
            // Refreshing the filter list first rebuilds its nodes, so the search below finds nodes
            // for the new entry.
            if (added)
            {
                this.RefreshFilterList();
                if (entry != null)
                {
                    string typeName;
                    string value;
                    if (entry.IsIndexed)
                    {
                        typeName = entry.GetFormattedName();
                        value = this.formSummary.GetItemKey(entry);
                    }
                    else
                    {
                        typeName = entry.Key;
                        value = entry.Value;
                    }
                    Nevron.UI.WinForm.Controls.NTreeListNode listNode;
                    // Finds the group for the entry's type, then selects the first child whose
                    // name starts with the entry's value and makes it visible.
                    for (int i = 0; i < this.lstFilter.Nodes.Count; i++)
                    {
                        listNode = (Nevron.UI.WinForm.Controls.NTreeListNode)this.lstFilter.Nodes[i];
                        if (listNode.Text == typeName)
                        {
                            foreach (NTreeNode childNode in listNode.Nodes)
                            {
                                listNode = (Nevron.UI.WinForm.Controls.NTreeListNode)childNode;
                                if (listNode.SubItems[1].RawData.ToString().StartsWith(value))
                                {
                                    listNode.Selected = true;
                                    if (!listNode.IsVisible)
                                    {
                                        listNode.Visible = true;
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
                // The summary list is refreshed last, so the star marks include the new entries
                // and the old expansion and scroll position are kept.
                this.RefreshSummaryList();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Returns false and adds nothing if any existing entry IsSameAs the item. Otherwise it appends
    /// the item and returns true. The check is a linear scan of Filter.Entries.
    /// </summary>
    private bool AddItem(Entry item)
    {
        for (int i = 0; i < this.Filter.Entries.Count; i++)
        {
            if (this.Filter.Entries[i].IsSameAs(item))
            {
                return false;
            }
        }
        this.Filter.AddEntry(item);
        return true;
    }

    /// <summary>
    /// Adds one node for each report row that at least one entry matches. A row matches when its
    /// type equals the entry key and its name starts with the entry value, so one entry can bring
    /// in several rows that share a name prefix.
    /// </summary>
    private void RefreshFilterList()
    {
        // The list is ungrouped before its nodes are cleared and grouped again in FormatTreeList.
        // Suspend and Resume bracket the rebuild.
        this.lstFilter.UngroupAll();
        this.lstFilter.Suspend();
        int index = 0;
        this.lstFilter.Nodes.Clear();
        for (int i = 0; i < this.summaryTable.Rows.Count; i++)
        {
            string rowType = this.summaryTable.Rows[i].ItemArray[2].ToString();
            string rowName = this.summaryTable.Rows[i].ItemArray[1].ToString();
            int j = 0;
            while (j < this.Filter.Entries.Count)
            {
                string key;
                string value;
                if (this.Filter.Entries[j].IsIndexed)
                {
                    key = this.Filter.Entries[j].GetFormattedName();
                    value = this.formSummary.GetItemKey(this.Filter.Entries[j]);
                }
                else
                {
                    key = this.Filter.Entries[j].Key;
                    value = this.Filter.Entries[j].Value;
                }
                if (key == rowType && rowName.StartsWith(value))
                {
                    Nevron.UI.WinForm.Controls.NTreeListNode nTreeListNode = new Nevron.UI.WinForm.Controls.NTreeListNode();
                    Nevron.UI.WinForm.Controls.NTreeListNodeNumericSubItem nTreeListNodeNumericSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeNumericSubItem();
                    // Column 0 holds a running count over the added rows. FormatTreeList sorts on
                    // this hidden column, so the nodes keep report-table order.
                    nTreeListNodeNumericSubItem.Value = new decimal?((decimal)index);
                    nTreeListNodeNumericSubItem.Column = this.lstFilter.Columns[0];
                    index++;
                    nTreeListNode.SubItems.Add(nTreeListNodeNumericSubItem);
                    Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem nTreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
                    nTreeListNodeStringSubItem.Text = rowName;
                    nTreeListNodeStringSubItem.Column = this.lstFilter.Columns[1];
                    nTreeListNode.SubItems.Add(nTreeListNodeStringSubItem);
                    nTreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
                    nTreeListNodeStringSubItem.Text = key;
                    nTreeListNodeStringSubItem.Column = this.lstFilter.Columns[2];
                    nTreeListNode.SubItems.Add(nTreeListNodeStringSubItem);
                    this.lstFilter.Nodes.Add(nTreeListNode);
                    // Stopping at the first matching entry keeps each row in the list at most
                    // once.
                    break;
                }
                j++;
            }
        }
        this.lstFilter.Resume(true);
        this.FormatTreeList(this.lstFilter);
        this.lstFilter.ExpandAll();
    }

    /// <summary>
    /// Acts only when exactly one node with no children is selected, so double-clicking a group
    /// header does not add the whole group.
    /// </summary>
    private void lstSummary_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (this.lstSummary.SelectedNodes != null && this.lstSummary.SelectedNodes.Length == 1 && this.lstSummary.SelectedNodes[0].Nodes.Count == 0)
        {
            this.btnAdd_Click(null, null);
        }
    }

    /// <summary>
    /// As with the left list, only a single leaf node triggers a remove; a header needs the button.
    /// </summary>
    private void lstFilter_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (this.lstFilter.SelectedNodes != null && this.lstFilter.SelectedNodes.Length == 1 && this.lstFilter.SelectedNodes[0].Nodes.Count == 0)
        {
            this.btnRemove_Click(null, null);
        }
    }

    /// <summary>
    /// Builds three columns from the captions of the report table's first three columns. Only
    /// column 0, the hidden order key, stays sortable. FormatTreeList looks up a column by the name
    /// "Type", so grouping depends on one of these captions being exactly that.
    /// </summary>
    private void SetupColumns(Nevron.UI.WinForm.Controls.NTreeList treeList)
    {
        treeList.Nodes.Clear();
        treeList.Columns.Clear();
        for (int i = 0; i < 3; i++)
        {
            Nevron.UI.WinForm.Controls.NTreeListColumn nTreeListColumn = new Nevron.UI.WinForm.Controls.NTreeListColumn();
            nTreeListColumn.Name = this.summaryTable.Columns[i].Caption;
            nTreeListColumn.Header.Text = this.summaryTable.Columns[i].Caption;
            nTreeListColumn.Header.TooltipInfo.ContentText = this.summaryTable.Columns[i].Caption;
            if (i > 0)
            {
                nTreeListColumn.Sortable = false;
            }
            treeList.Columns.Add(nTreeListColumn);
        }
    }

    /// <summary>
    /// Rebuilds the source list with every report row, stars each row some entry matches, and
    /// restores the group expansion and vertical scroll that were there before. rowInFilter was
    /// sized from the row count in the constructor, so these loops assume the table has not gained
    /// rows since.
    /// </summary>
    private void RefreshSummaryList()
    {
        bool[] expanded = null;
        int scrollY = this.lstSummary.ScrollPosition.Y;
        // Expansion is saved only when nodes already exist, so the first fill in Load starts with
        // every group collapsed.
        if (this.lstSummary.Nodes.Count > 0)
        {
            expanded = new bool[this.lstSummary.Nodes.Count];
            for (int i = 0; i < this.lstSummary.Nodes.Count; i++)
            {
                expanded[i] = this.lstSummary.Nodes[i].IsExpanded;
            }
        }
        this.lstSummary.UngroupAll();
        this.lstSummary.Suspend();
        this.lstSummary.Nodes.Clear();
        for (int i = 0; i < this.rowInFilter.Length; i++)
        {
            this.rowInFilter[i] = false;
        }
        for (int i = 0; i < this.Filter.Entries.Count; i++)
        {
            string value;
            string key;
            if (this.Filter.Entries[i].IsIndexed)
            {
                // Here an indexed entry is matched with GetDisplayText, while RefreshFilterList
                // uses GetItemKey for the same comparison.
                value = this.Filter.Entries[i].GetDisplayText();
                key = this.Filter.Entries[i].GetFormattedName();
            }
            else
            {
                value = this.Filter.Entries[i].Value;
                key = this.Filter.Entries[i].Key;
            }
            for (int j = 0; j < this.summaryTable.Rows.Count; j++)
            {
                if (this.summaryTable.Rows[j].ItemArray[2].ToString() == key && this.summaryTable.Rows[j].ItemArray[1].ToString().StartsWith(value))
                {
                    this.rowInFilter[j] = true;
                    // Each entry marks at most the first row that matches its type and name
                    // prefix.
                    break;
                }
            }
        }
        for (int i = 0; i < this.summaryTable.Rows.Count; i++)
        {
            Nevron.UI.WinForm.Controls.NTreeListNode nTreeListNode = new Nevron.UI.WinForm.Controls.NTreeListNode();
            for (int j = 0; j < 3; j++)
            {
                if (j == 0)
                {
                    Nevron.UI.WinForm.Controls.NTreeListNodeNumericSubItem nTreeListNodeNumericSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeNumericSubItem();
                    // Column 0 gets the table row index, which FormatTreeList sorts on to keep
                    // table order.
                    nTreeListNodeNumericSubItem.Value = new decimal?((decimal)i);
                    nTreeListNodeNumericSubItem.Column = this.lstSummary.Columns[j];
                    nTreeListNode.SubItems.Add(nTreeListNodeNumericSubItem);
                }
                else
                {
                    Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem nTreeListNodeStringSubItem = new Nevron.UI.WinForm.Controls.NTreeListNodeStringSubItem();
                    nTreeListNodeStringSubItem.Text = this.summaryTable.Rows[i].ItemArray[j].ToString();
                    nTreeListNodeStringSubItem.Column = this.lstSummary.Columns[j];
                    nTreeListNode.SubItems.Add(nTreeListNodeStringSubItem);
                }
            }
            if (this.rowInFilter[i])
            {
                nTreeListNode.Image = Resources.star;
            }
            this.lstSummary.Nodes.Add(nTreeListNode);
        }
        this.lstSummary.Resume(true);
        this.FormatTreeList(this.lstSummary);
        // Saved states are matched to groups by position after FormatTreeList has reordered them,
        // and extra saved flags beyond the current group count are ignored.
        if (expanded != null)
        {
            for (int i = 0; i < expanded.Length; i++)
            {
                if (i < this.lstSummary.Nodes.Count && expanded[i])
                {
                    this.lstSummary.Nodes[i].Expand();
                }
            }
            this.lstSummary.ScrollPosition = new NPoint(0, scrollY);
        }
    }

    /// <summary>
    /// Hides and sorts by the order column, groups by Type, fits columns and nodes, collapses all
    /// groups, strips a prefix from each header, then reorders the groups. Any exception is written
    /// to the console and ends the work early. The cursor is reset in every case.
    /// </summary>
    private void FormatTreeList(Nevron.UI.WinForm.Controls.NTreeList treeList)
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            for (int i = 2; i < treeList.Columns.Count; i++)
            {
                Nevron.UI.WinForm.Controls.NTreeListColumn nTreeListColumn = treeList.Columns[i];
                nTreeListColumn.Header.TooltipInfo.ContentText = treeList.Columns[i].Name;
            }
            Nevron.UI.WinForm.Controls.NTreeListColumn nTreeListColumn2 = treeList.Columns[0];
            // Sorting on the hidden numeric column keeps report order inside each group.
            treeList.SortColumn(nTreeListColumn2, TreeListSortMode.Ascending);
            nTreeListColumn2.Visible = false;
            nTreeListColumn2 = treeList.Columns["Type"];
            treeList.ShowRowHeader = false;
            treeList.GroupBy(nTreeListColumn2);
            treeList.DefaultColumnHeaderContextMenu = false;
            Nevron.UI.WinForm.Controls.NTreeListGridInfo gridInfo = treeList.GridInfo;
            gridInfo.VLineStyle = TreeListGridLineVStyle.Column;
            treeList.GridInfo = gridInfo;
            treeList.BestFitAllColumns();
            treeList.BestFitAllNodes();
            treeList.CollapseAll();
            for (int i = 0; i < treeList.Nodes.Count; i++)
            {
                string caption = treeList.Nodes[i].Text;
                // Keeps the text after the first colon, trimmed. For example, "Type: Links"
                // becomes "Links". With no colon, IndexOf gives -1, so the whole text is kept.
                caption = caption.Substring(caption.IndexOf(':') + 1);
                caption = caption.Trim();
                Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = treeList.Nodes[i];
                nTreeNode.Text = caption;
            }
            // The keys ignore case, matching the case-insensitive compare below. Two headers whose
            // text differs only by case make Add throw, and the catch then skips the reordering.
            Dictionary<string, string> groupNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            List<string> order = new List<string>();
            for (int j = 0; j < treeList.Nodes.Count; j++)
            {
                groupNames.Add(treeList.Nodes[j].Text, "");
            }
            // Groups named in the summary's section titles come first, in that order. Built-in
            // table names follow, and any other groups trail after those placed.
            for (int j = 0; j < this.typeOrder.Count; j++)
            {
                if (groupNames.ContainsKey(this.typeOrder[j]))
                {
                    order.Add(this.typeOrder[j]);
                }
            }
            for (int j = 0; j < this.formSummary.BuiltInTableNames.Length; j++)
            {
                if (groupNames.ContainsKey(this.formSummary.BuiltInTableNames[j]))
                {
                    order.Add(this.formSummary.BuiltInTableNames[j]);
                }
            }
            for (int j = 0; j < order.Count; j++)
            {
                for (int i = 0; i < treeList.Nodes.Count; i++)
                {
                    Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = treeList.Nodes[i];
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(order[j], nTreeNode.Text))
                    {
                        // Moving the group named by order[j] to index j places each listed group
                        // in turn at the front part of the list.
                        treeList.Nodes.SetIndex(nTreeNode, j);
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Needs at least one entry and a trimmed, non-empty name with no '=' or ';'. Each failure
    /// shows a message and leaves the dialog open. On success the trimmed name is stored on Filter
    /// and the form closes with OK through FormClosing.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        if (this.Filter.Entries.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1657"), MessageBoxIcon.Hand);
            return;
        }
        string filterName = this.txtName.Text.Trim();
        if (string.IsNullOrEmpty(filterName))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1658"), MessageBoxIcon.Hand);
            this.txtName.Focus();
            return;
        }
        if (filterName.IndexOf('=') >= 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1659"), MessageBoxIcon.Hand);
            this.txtName.Focus();
            return;
        }
        if (filterName.IndexOf(';') >= 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1660"), MessageBoxIcon.Hand);
            this.txtName.Focus();
            return;
        }
        this.Filter.Name = filterName;
        this.isAccepted = true;
        this.Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout for labels, buttons and the name box. The two tree lists are added later in
    /// Load. CancelButton lets Escape close the form, and FormClosing then sets the result.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblName = new System.Windows.Forms.Label();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.btnAdd = new Nevron.UI.WinForm.Controls.NButton();
        this.btnRemove = new Nevron.UI.WinForm.Controls.NButton();
        this.lblSrc = new System.Windows.Forms.Label();
        this.lblDst = new System.Windows.Forms.Label();
        this.txtName = new CaptionTextBox();
        this.SuspendLayout();
        this.lblName.AutoSize = true;
        this.lblName.Location = new System.Drawing.Point(25, 19);
        this.lblName.Name = "lblName";
        this.lblName.Size = new System.Drawing.Size(66, 13);
        this.lblName.TabIndex = 39;
        this.lblName.Text = "Table name:";
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(603, 585);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Cancel";
        this.btnOK.Location = new System.Drawing.Point(522, 585);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 8;
        this.btnOK.Text = "&OK";
        this.btnAdd.Location = new System.Drawing.Point(334, 149);
        this.btnAdd.Name = "btnAdd";
        this.btnAdd.Size = new System.Drawing.Size(23, 69);
        this.btnAdd.TabIndex = 2;
        this.btnRemove.Location = new System.Drawing.Point(334, 224);
        this.btnRemove.Name = "btnRemove";
        this.btnRemove.Size = new System.Drawing.Size(23, 69);
        this.btnRemove.TabIndex = 5;
        this.lblSrc.AutoSize = true;
        this.lblSrc.Location = new System.Drawing.Point(42, 41);
        this.lblSrc.Name = "lblSrc";
        this.lblSrc.Size = new System.Drawing.Size(96, 13);
        this.lblSrc.TabIndex = 51;
        this.lblSrc.Text = "Choose items from:";
        this.lblDst.AutoSize = true;
        this.lblDst.Location = new System.Drawing.Point(208, 41);
        this.lblDst.Name = "lblDst";
        this.lblDst.Size = new System.Drawing.Size(109, 13);
        this.lblDst.TabIndex = 52;
        this.lblDst.Text = "Items in custom table:";
        this.txtName.Caption = null;
        this.txtName.SetPasteFilterEnabled(false);
        this.txtName.Location = new System.Drawing.Point(97, 17);
        this.txtName.Name = "txtName";
        this.txtName.Size = new System.Drawing.Size(207, 18);
        this.txtName.TabIndex = 1;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        base.ClientSize = new System.Drawing.Size(690, 620);
        base.Controls.Add(this.lblDst);
        base.Controls.Add(this.lblSrc);
        base.Controls.Add(this.btnRemove);
        base.Controls.Add(this.txtName);
        base.Controls.Add(this.btnAdd);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.btnOK);
        base.Controls.Add(this.lblName);
        base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "FormSummaryFilter";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Set only by a successful OK; FormClosing reads it to choose the DialogResult.
    /// </summary>
    private bool isAccepted;
    private Nevron.UI.WinForm.Controls.NTreeList lstSummary;
    private Nevron.UI.WinForm.Controls.NTreeList lstFilter;
    private DataTable summaryTable;
    /// <summary>
    /// Section titles from the summary state, used by FormatTreeList as the first part of the group
    /// order.
    /// </summary>
    private List<string> typeOrder;
    private FormSummary formSummary;
    /// <summary>
    /// The filter being edited. Add and Remove change its Entries in place, and OK sets its Name.
    /// </summary>
    public PageCache Filter;
    /// <summary>
    /// When true and a filter was seeded, the name box is read-only.
    /// </summary>
    private bool editMode;
    /// <summary>
    /// One flag per report-table row, recomputed on each RefreshSummaryList. It marks rows that
    /// some entry matches so they get the star image.
    /// </summary>
    private bool[] rowInFilter;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblName;
    private Nevron.UI.WinForm.Controls.NButton btnCancel;
    private Nevron.UI.WinForm.Controls.NButton btnOK;
    private Nevron.UI.WinForm.Controls.NButton btnAdd;
    private CaptionTextBox txtName;
    private Nevron.UI.WinForm.Controls.NButton btnRemove;
    private System.Windows.Forms.Label lblSrc;
    private System.Windows.Forms.Label lblDst;
}
