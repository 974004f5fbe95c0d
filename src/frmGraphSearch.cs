/*
 * A popup form that searches a tree whose levels are file, category, function and location for a
 * location with a typed name, then selects and highlights it. LoadSourceTree fills the file list
 * from the tree's top nodes, and the file and category change handlers cascade into the category
 * and function lists. Each list prefers the ancestor of the tree's current selection and otherwise
 * falls back to its first entry. FindLocation validates the four inputs, walks the tree by text to
 * the location, marks it, updates the graph's selection and closes. The closeRequested flag tells
 * an explicit close apart from an OK close, which runs the search and keeps the popup open if
 * nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Nevron.UI.WinForm.Controls;
using PCSWMM;


public class frmGraphSearch: MyPopup
{
    private Nevron.UI.WinForm.Controls.NButton btnFind;
    private TreeView sourceTree;
    /// <summary>
    /// Set from the file list's item value in cmbFile_SelectedIndexChanged; its Fns supply both the
    /// category and function lists.
    /// </summary>
    private FileType selectedFile;
    /// <summary>
    /// Snapshot of the tree's selection taken in LoadSourceTree; all three lists use it to pick
    /// their initial entry.
    /// </summary>
    private TreeNode selectedNode;
    private FormMain formMain;
    /// <summary>
    /// Set only by CloseSearch, so PopupClosing skips the search when the close comes from the
    /// Close button or a successful find.
    /// </summary>
    private bool closeRequested;
    IContainer components;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label lblID;
    private ItemGridControl cmbCategory;
    private ItemGridControl cmbFunction;
    private CaptionTextBox txtName;
    private ItemGridControl cmbFile;
    private System.Windows.Forms.Label label2;
    private Nevron.UI.WinForm.Controls.NButton btnClose;

    public frmGraphSearch(FormMain mainForm)
    {
        this.HelpIndex = 185;
        closeRequested = false;
        this.InitializeComponent_1();
        formMain = mainForm;
        this.label4.Text = Localizer2.GetLocalizedString("4043") + AppConstants.ColonSeparator();
        this.label1.Text = Localizer2.GetLocalizedString("3863") + AppConstants.ColonSeparator();
        this.lblID.Text = Localizer2.GetLocalizedString("5047");
        this.btnFind.Text = Localizer2.GetLocalizedString("2052");
        this.label2.Text = Localizer2.GetLocalizedString("509") + AppConstants.ColonSeparator();

        this.btnClose.Text = Localizer2.GetLocalizedString("168");

        #region Translate

        this.Title = Localizer2.GetLocalizedString("5049");
        #endregion

        FormMain.ApplyButtonTheme(this);

        int reserved = 6;

        // If the localized label's right edge plus a 6-pixel gap runs past the text box, the box
        // moves right by the overlap and shrinks by the same amount, so its right edge stays put.
        // Example: label at 25 with width 90 gives 121; the box at 106 moves 15 to 121 and its
        // width goes from 145 to 130. The designer width of 65 gives 96, which changes nothing.
        int newLabelWidth = this.lblID.Location.X + this.lblID.Width + reserved;
        if (newLabelWidth > this.txtName.Location.X)
        {
            newLabelWidth = newLabelWidth - this.txtName.Location.X;
            this.txtName.Width = this.txtName.Width - newLabelWidth;
            this.txtName.Location = new System.Drawing.Point(this.txtName.Location.X + newLabelWidth, this.txtName.Location.Y);
        }


        // Attached here rather than in InitializeComponent_1, unlike the category handler.
        cmbFile.SelectedIndexChanged(new EventHandler(cmbFile_SelectedIndexChanged));
    }

    private void frmGraphSearch_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        this.txtName.Focus();
    }

    /// <summary>
    /// Must run before any search, because it sets sourceTree, which the file handler and
    /// FindLocation index into.
    /// </summary>
    public void LoadSourceTree(TreeView tree)
    {
        try
        {
            this.sourceTree = tree;
            this.selectedNode = tree.SelectedNode;
            for (int i = 0; i < tree.Nodes.Count; i++)
            {
                // Each file item's value is the top node's Tag, which cmbFile_SelectedIndexChanged
                // casts to FileType. The item list therefore follows tree.Nodes order, and
                // FindLocation relies on this when it uses the selected index to pick the top
                // node.
                ListItem item = new ListItem(tree.Nodes[i].Tag);
                item.SetText(tree.Nodes[i].Text);
                this.cmbFile.items.Add(item);
            }
            if (this.selectedNode != null)
            {
                string fnType = null;
                int level = this.selectedNode.Level;
                // Walks up from the selection to its level-0 ancestor to find the file name. A
                // selection deeper than level 3 leaves fnType null, so no file matches and the
                // fallback below applies.
                switch (level)
                {
                    case 0:
                        fnType = this.selectedNode.Text;
                        break;
                    case 1:
                        fnType = this.selectedNode.Parent.Text;
                        break;
                    case 2:
                        fnType = this.selectedNode.Parent.Parent.Text;
                        break;
                    case 3:
                        fnType = this.selectedNode.Parent.Parent.Parent.Text;
                        break;
                }
                for (int itemIndex = 0; itemIndex < this.cmbFile.items.Count; itemIndex++)
                {
                    if (this.cmbFile.items.GetItem(itemIndex).GetText() == fnType)
                    {
                        this.cmbFile.SelectedIndex(itemIndex);
                        break;
                    }
                }
            }
            // With no selection, or with no matching file, the first file is chosen.
            if (this.cmbFile.SelectedIndex() < 0)
            {
                this.cmbFile.SelectedIndex(0);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void cmbCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Rebuilds the function list from the selected file's functions whose CategoryIs check
            // accepts the category text now shown.
            string category = this.cmbCategory.Text;
            cmbFunction.items.Clear();
            if (this.selectedFile != null && this.selectedFile.Fns != null)
            {
                for (int i = 0; i < this.selectedFile.Fns.Count; i++)
                {
                    FunctionType functionType = this.selectedFile.Fns[i];
                    if (functionType.CategoryIs(category))
                    {
                        cmbFunction.items.Add(functionType.Type);
                    }
                }
                string selectedFunction = "";
                if (this.selectedNode != null)
                {
                    // At level 3 the selection is a location, so its parent is the function node.
                    // At level 2 the selection is the function node itself. Levels 0 and 1 leave
                    // selectedFunction empty.
                    switch (this.selectedNode.Level)
                    {
                        case 3:
                            selectedFunction = this.selectedNode.Parent.Text;
                            break;
                        case 2:
                            selectedFunction = this.selectedNode.Text;
                            break;
                    }
                    if (selectedFunction != "")
                    {
                        for (int j = 0; j < this.cmbFunction.items.Count; j++)
                        {
                            // The item text only has to be a prefix of the node text, and the
                            // first such item in list order wins. For example, node text "Depth 2"
                            // matches an item "Depth" if that item comes before "Depth 2".
                            if (selectedFunction.StartsWith(cmbFunction.items.GetItem(j).GetText()))
                            {
                                cmbFunction.SelectedIndex(j);
                                break;
                            }
                        }
                    }
                }
                // Falls back to the first function when the selection gave no match or lay at
                // level 0 or 1.
                if (cmbFunction.SelectedIndex() < 0)
                {
                    cmbFunction.SelectedIndex(0);
                }
                // Reached only when a file with functions is selected; otherwise the function list
                // is left empty.
                return;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void btnFind_Click(object sender, EventArgs e)
    {
        this.FindLocation();
    }

    /// <summary>
    /// Returns true only when a matching location node is found. On success it closes the popup and
    /// refreshes the graph. PopupClosing uses the result to decide whether to cancel the close.
    /// </summary>
    private bool FindLocation()
    {
        try
        {
            if (!this.ValidateSearch())
            {
                return false;
            }
            string functionType = cmbCategory.Text;
            string function = cmbFunction.Text;
            string name = txtName.Text;
            bool flag = false;
            // Relies on the file list matching sourceTree.Nodes index for index, as LoadSourceTree
            // builds it.
            TreeNode treeNode = this.sourceTree.Nodes[cmbFile.SelectedIndex()];
            TreeNode fType = null;
            foreach (TreeNode node in treeNode.Nodes)
            {
                // Category and function nodes are matched by prefix, taking the first child whose
                // text starts with the chosen text. The location itself needs a full,
                // case-insensitive, trimmed match.
                if (node.Text.StartsWith(functionType))
                {
                    fType = node;
                    break;
                }
            }
            if (fType != null)
            {
                TreeNode Category = null;
                foreach (TreeNode node in fType.Nodes)
                {
                    if (node.Text.StartsWith(function))
                    {
                        Category = node;
                        break;
                    }
                }
                if (Category != null)
                {
                    // Location children are loaded on demand the first time a function node is
                    // searched, so the loop below has nodes to scan.
                    if (Category.Nodes.Count == 0)
                    {
                        this.formMain.Graph.LoadLocationNodes(Category, false);
                    }
                    foreach (TreeNode treeNode2 in Category.Nodes)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(treeNode2.Text, name))
                        {
                            // The found node and its ancestors get the "Selected" and "Expanded"
                            // image keys and are expanded, so the match is visible in the tree.
                            treeNode2.ImageKey = "Selected";
                            treeNode2.SelectedImageKey = "Selected";
                            flag = true;
                            Category.Expand();
                            Category.ImageKey = "Expanded";
                            Category.SelectedImageKey = "Expanded";
                            fType.Expand();
                            fType.ImageKey = "Expanded";
                            fType.SelectedImageKey = "Expanded";
                            treeNode.Expand();
                            // The graph selection records the function and clears any previous
                            // location name before the tree selection changes.
                            this.formMain.Graph.Settings.Selection.FunctionName = function;
                            this.formMain.Graph.Settings.Selection.LocationName = null;
                            this.sourceTree.SelectedNode = treeNode2;
                            break;
                        }
                    }
                }
            }
            // On failure the message names both the location and the function, and focus returns
            // to the name box so it can be corrected. The popup stays open.
            if (!flag)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5050"), name, function), MessageBoxIcon.Asterisk);
                this.txtName.Focus();
                return false;
            }
            // Closing goes through CloseSearch, which sets closeRequested first. A Closing event
            // raised by this close therefore does not start the search again.
            btnClose_Click(null, null);
            this.formMain.Graph.RefreshGraph(true);
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }

    /// <summary>
    /// Checks the name, file, category and function in that order. It stops at the first gap, shows
    /// its message and focuses that control. A name made only of spaces passes this check and is
    /// left to the search.
    /// </summary>
    private bool ValidateSearch()
    {
        if (string.IsNullOrEmpty(this.txtName.Text))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5042"), MessageBoxIcon.Hand);
            this.txtName.Focus();
            return false;
        }
        if (cmbFile.SelectedIndex() < 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5041"), MessageBoxIcon.Hand);
            cmbFile.Focus();
            return false;
        }
        if (string.IsNullOrEmpty(this.cmbCategory.Text))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5043"), MessageBoxIcon.Hand);
            this.cmbCategory.Focus();
            return false;
        }
        if (string.IsNullOrEmpty(this.cmbFunction.Text))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5044"), MessageBoxIcon.Hand);
            this.cmbFunction.Focus();
            return false;
        }
        return true;
    }

    private void cmbFile_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // The index must also lie within the source tree's top nodes, which keeps the
            // FindLocation lookup in range.
            if (cmbFile.SelectedIndex() >= 0 && cmbFile.SelectedIndex() < this.sourceTree.Nodes.Count)
            {
                this.selectedFile = (FileType)cmbFile.items.GetItem(cmbFile.SelectedIndex()).Value;
                cmbCategory.items.Clear();
                if (this.selectedFile != null && this.selectedFile.Fns != null)
                {
                    // The case-insensitive keys collapse categories that differ only in case,
                    // keeping the first spelling seen. For example, "Flow" then "FLOW" gives a
                    // single "Flow" entry.
                    Dictionary<string, int> lookup = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
                    for (int i = 0; i < this.selectedFile.Fns.Count; i++)
                    {
                        FunctionType functionType = this.selectedFile.Fns[i];
                        if (!lookup.ContainsKey(functionType.Category))
                        {
                            lookup.Add(functionType.Category, i);
                        }
                    }
                    if (lookup.Count != 0)
                    {
                        foreach (string categoryName in lookup.Keys)
                        {
                            cmbCategory.items.Add(categoryName);
                        }
                        string selectedCategory = "";
                        if (this.selectedNode != null)
                        {
                            // Level 1 is a category node, and deeper levels are walked up to it.
                            // Level 0 leaves selectedCategory empty, so the first category is used.
                            switch (this.selectedNode.Level)
                            {
                                case 1:
                                    selectedCategory = this.selectedNode.Text;
                                    break;
                                case 2:
                                    selectedCategory = this.selectedNode.Parent.Text;
                                    break;
                                case 3:
                                    selectedCategory = this.selectedNode.Parent.Parent.Text;
                                    break;
                            }
                            if (selectedCategory != "")
                            {
                                cmbCategory.DisplayText(selectedCategory);
                            }
                        }
                        // Covers both an empty selectedCategory and display text that matches no
                        // entry.
                        if (cmbCategory.SelectedIndex() < 0)
                        {
                            cmbCategory.SelectedIndex(0);
                        }
                        return;
                    }
                }
                // With no FileType, or with no functions, the category list stays cleared.
                return;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Sets the flag before closing, because ClosePopup leads to PopupClosing, which reads it.
    /// </summary>
    private void CloseSearch()
    {
        this.closeRequested = true;
        this.ClosePopup();
    }
    private void btnClose_Click(object sender, EventArgs e)
    {
        CloseSearch();
    }


    /// <summary>
    /// Hooks PopupClosing to each popup passed in, so OK-closes of that popup run the search.
    /// </summary>
    public override void SetPopup(NPopup newPopup)
    {
        base.SetPopup(newPopup);
        newPopup.Closing += new CancelEventHandler(PopupClosing);
    }

    private void PopupClosing(object sender, CancelEventArgs e)
    {
        // An OK close that did not come from CloseSearch runs the search. A failed search cancels
        // the close, so the user can fix the inputs.
        if (!this.closeRequested && popup.CloseResult == PopupCloseResult.OK)
        {
            e.Cancel = !FindLocation();
        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent_1()
    {
        this.label4 = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.lblID = new System.Windows.Forms.Label();
        this.cmbCategory = new ItemGridControl();
        this.cmbFunction = new ItemGridControl();
        this.btnFind = new Nevron.UI.WinForm.Controls.NButton();
        this.txtName = new CaptionTextBox();
        this.cmbFile = new ItemGridControl();
        this.label2 = new System.Windows.Forms.Label();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.SuspendLayout();
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.BackColor = System.Drawing.Color.Transparent;
        this.label4.Location = new System.Drawing.Point(25, 149);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(51, 13);
        this.label4.TabIndex = 7;
        // The designer texts here are placeholders, because the constructor replaces every label
        // and button text with localized strings.
        this.label4.Text = "Function:";
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.BackColor = System.Drawing.Color.Transparent;
        this.label1.Location = new System.Drawing.Point(25, 112);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(52, 13);
        this.label1.TabIndex = 6;
        this.label1.Text = "Category:";
        // 
        // lblID
        // 
        this.lblID.AutoSize = true;
        this.lblID.BackColor = System.Drawing.Color.Transparent;
        this.lblID.Location = new System.Drawing.Point(25, 38);
        this.lblID.Name = "lblID";
        this.lblID.Size = new System.Drawing.Size(65, 13);
        this.lblID.TabIndex = 5;
        this.lblID.Text = "Location ID:";
        // 
        // cmbCategory
        // 
        this.cmbCategory.IsHighlighted(false);
        this.cmbCategory.HighlightColor(System.Drawing.Color.White);
        this.cmbCategory.Caption(null);
        this.cmbCategory.PopupWidth(145);
        this.cmbCategory.IsActive(true);
        this.cmbCategory.Location = new System.Drawing.Point(106, 108);
        this.cmbCategory.Name = "cmbCategory";
        this.cmbCategory.Size = new System.Drawing.Size(145, 22);
        this.cmbCategory.TabIndex = 2;
        this.cmbCategory.SelectedIndexChanged(new System.EventHandler(this.cmbCategory_SelectedIndexChanged));
        // 
        // cmbFunction
        // 
        this.cmbFunction.IsHighlighted(false);
        this.cmbFunction.HighlightColor(System.Drawing.Color.White);
        this.cmbFunction.Caption(null);
        this.cmbFunction.PopupWidth(145);
        this.cmbFunction.IsActive(true);
        this.cmbFunction.Location = new System.Drawing.Point(106, 145);
        this.cmbFunction.Name = "cmbFunction";
        this.cmbFunction.Size = new System.Drawing.Size(145, 22);
        this.cmbFunction.TabIndex = 3;
        // 
        // btnFind
        // 
        this.btnFind.Location = new System.Drawing.Point(124, 182);
        this.btnFind.Name = "btnFind";
        this.btnFind.Size = new System.Drawing.Size(75, 23);
        this.btnFind.TabIndex = 4;
        this.btnFind.Text = "Find";
        this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
        // 
        // txtName
        // 
        this.txtName.Caption = null;
        this.txtName.SetPasteFilterEnabled(false);
        // The constructor's width check compares this location with lblID's right edge and may
        // shift and narrow the box.
        this.txtName.Location = new System.Drawing.Point(106, 38);
        this.txtName.Name = "txtName";
        this.txtName.Size = new System.Drawing.Size(145, 18);
        // Tab order runs name, file, category, function, Find, then Close, the same order
        // ValidateSearch checks in.
        this.txtName.TabIndex = 0;
        // 
        // cmbFile
        // 
        this.cmbFile.IsHighlighted(false);
        this.cmbFile.HighlightColor(System.Drawing.Color.White);
        this.cmbFile.Caption(null);
        this.cmbFile.PopupWidth(145);
        this.cmbFile.IsActive(true);
        this.cmbFile.Location = new System.Drawing.Point(106, 71);
        this.cmbFile.Name = "cmbFile";
        this.cmbFile.Size = new System.Drawing.Size(145, 22);
        this.cmbFile.TabIndex = 1;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.BackColor = System.Drawing.Color.Transparent;
        this.label2.Location = new System.Drawing.Point(25, 75);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(26, 13);
        this.label2.TabIndex = 9;
        this.label2.Text = "File:";
        // 
        // btnClose
        // 
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(205, 182);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 5;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
        // 
        // frmGraphSearch
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.cmbFile);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.txtName);
        this.Controls.Add(this.btnFind);
        this.Controls.Add(this.cmbFunction);
        this.Controls.Add(this.cmbCategory);
        this.Controls.Add(this.lblID);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.label4);
        this.Name = "frmGraphSearch";
        this.Size = new System.Drawing.Size(289, 214);
        this.Load += new System.EventHandler(this.frmGraphSearch_Load);
        // Each call moves a control to the front, so after the sequence btnClose is frontmost and
        // label4 is furthest back.
        this.Controls.SetChildIndex(this.label4, 0);
        this.Controls.SetChildIndex(this.label1, 0);
        this.Controls.SetChildIndex(this.lblID, 0);
        this.Controls.SetChildIndex(this.cmbCategory, 0);
        this.Controls.SetChildIndex(this.cmbFunction, 0);
        this.Controls.SetChildIndex(this.btnFind, 0);
        this.Controls.SetChildIndex(this.txtName, 0);
        this.Controls.SetChildIndex(this.label2, 0);
        this.Controls.SetChildIndex(this.cmbFile, 0);
        this.Controls.SetChildIndex(this.btnClose, 0);
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion


}
