/*
 * A dialog that shows a set of result sheets. It loads the sheets on a background task, then lists
 * each sheet's tables in a tree and shows the selected table in a grid, with copy, export and a
 * year filter. Form loading starts the async build, and selecting a tree node drives ShowTable
 * and, for the first child, MergeColumnHeaders. Static fields carry the window bounds and the
 * filter choice from one instance to the next.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Nevron.UI.WinForm.Controls;

public class FormEAShowReport : HelpAwareForm
{
    // 1. 记住上次窗口大小
    private static Rectangle SavedBounds;
    /// <summary>
    /// Saved on closing and restored in Load. If the saved index is no longer within the combo's
    /// item count, Load falls back to 0.
    /// </summary>
    private static int SavedFilterIdx;
    private MultiSelectTreeView tvwProject;
    private GroupedColumnHeaderGrid grid;
    /// <summary>
    /// Each sheet becomes one top-level tree node in the same order, so a top-level node's Index is
    /// also its position in this array.
    /// </summary>
    private ResultSheet[] grids;
    /// <summary>
    /// The caller sets this year range before the form loads. Load adds one combo item per year,
    /// both ends included, so a three-year range gives four items with index 0 as the unfiltered
    /// entry.
    /// </summary>
    internal int FilterFirstYear;
    internal int FilterLastYear;
    private System.ComponentModel.IContainer components;
    private Nevron.UI.WinForm.Controls.NButton btnClose;
    private Nevron.UI.WinForm.Controls.NButton btnCopy;
    private Nevron.UI.WinForm.Controls.NButton btnExport;
    private System.Windows.Forms.Label lblTables;
    private System.Windows.Forms.Panel pnlTreeview;
    private System.Windows.Forms.Panel pnlGrid;
    private System.Windows.Forms.Label lblTitle;
    private ComboBoxWithDefaultText cmbFilter;
    private System.Windows.Forms.Label lblFilter;

    /// <summary>
    /// setText runs before attachEventHandlers, so adding the first combo item there does not yet
    /// raise SelectedIndexChanged.
    /// </summary>
    internal FormEAShowReport(params ResultSheet[] grids1)
    {
        grids = grids1;
        HelpTopic = 251; InitializeComponent();
        setText();
        attachEventHandlers();
        AppHelpers.ConfigureDialog(this, null, this.btnClose, new Action<Form>(FormMain.ApplyFormSettings));
    }

    protected override void setText()
    {
        this.Text = Localizer2.GetLocalizedString("10514");
        this.lblTables.Text = Localizer2.GetLocalizedString("6105") + AppConstants.ColonSeparator();
        this.lblFilter.Text = Localizer2.GetLocalizedString("3787") + AppConstants.ColonSeparator();
        this.btnExport.Text = Localizer2.GetLocalizedString("1634");
        this.btnCopy.Text = Localizer2.GetLocalizedString("451");
        this.btnClose.Text = Localizer2.GetLocalizedString("199");
        // This entry becomes combo index 0, which filterYear treats as "no filter"; Load appends
        // the years after it.
        cmbFilter.Items.Add(Localizer2.GetLocalizedString("2048"));
        // Runs after the label text is set so that the label's width can reflect the localized
        // text, keeping it right-aligned just left of the combo.
        this.lblFilter.Left = (cmbFilter.Left - LayoutHelpers.ControlGap) - this.lblFilter.Width;
    }

    protected override void attachEventHandlers()
    {
        this.Load += FormEAShowReport_Load;
        this.btnCopy.Click += btnCopy_Click;
        this.btnExport.Click += btnExport_Click;
        FormClosing += FormEAShowReport_FormClosing;
        cmbFilter.SelectedIndexChanged += new System.EventHandler(this.cmbFilter_SelectedIndexChanged);
    }



    private void cmbFilter_SelectedIndexChanged(object sender, EventArgs e)
    {
        filterYear();
    }

    /// <summary>
    /// Filters the shown table's default view on its first column. Annual reports match the exact
    /// year, and other reports match any value containing the year text. For example, a column
    /// "Period" with year 3 gives "Period like '%3%'".
    /// </summary>
    private void filterYear()
    {
        try {
            // The grid is null until the async build finishes, and any non-DataTable source is
            // left unfiltered.
            var dt = grid?.DataSource as DataTable;
            if (dt != null) {
                DataColumn c = dt.Columns[0];
                if (cmbFilter.SelectedIndex == 0)
                    dt.DefaultView.RowFilter = null;
                else if (AppContext.MainForm.ModelBridge.ReportSettings.IsAnnualReport)
                    dt.DefaultView.RowFilter = string.Format("{0} = {1}", c.ColumnName, cmbFilter.Text);
                else
                    dt.DefaultView.RowFilter = string.Format("{0} like '%{1}%'", c.ColumnName, cmbFilter.Text);
            }
        }
        catch (Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void FormEAShowReport_FormClosing(object sender, FormClosingEventArgs e)
    {
        SavedBounds = this.Bounds;
        SavedFilterIdx = cmbFilter.SelectedIndex;
    }

    private void btnExport_Click(object sender, EventArgs e)
    {
        try {
            string filename;
            // The suggested file name is the form title followed by the current event name.
            bool success = FileDialogs.GetSaveFileName(btnExport.Text, null,
                    Localizer2.GetLocalizedString("1647"), null, Text
                    + " - " + AppContext.MainForm.EventSettings.EventDefName, this, out filename);

            if (success) {
                rptExport(filename);
            }
        }
        catch (Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Reads sheets 0 to 3, so it needs at least four sheets. The first two contribute their first
    /// table as is, and the other two are converted with ToDataTable.
    /// </summary>
    private void rptExport(string filename)
    {
        var dts = new DataTable[] {
            grids[0].Tables[0],
            grids[1].Tables[0],
            grids[2].ToDataTable(),
            grids[3].ToDataTable(),
        };

        // A missing file is first created as an empty workbook named after the first sheet.
        if (!File.Exists(filename))
            FormImport.CreateEmptyWorkbook(filename, grids[0].Name);

        // Checked again so that export is attempted only if the workbook now exists.
        if (File.Exists(filename)) {
            TableExporter.ExportTables(dts, filename);
        }
    }

    /// <summary>
    /// Level-1 nodes are tables, so the grid as shown is copied with its title. Level-0 nodes copy
    /// the whole sheet's Content, guarded by the array bound.
    /// </summary>
    private void btnCopy_Click(object sender, EventArgs e)
    {
        try {
            TreeNode node = tvwProject.SelectedNode;
            if (node != null) {
                if (node.Level == 1) {
                    grid.CopyGridAsText(lblTitle.Text, FormMain.NullDisplayText);
                }
                else if (node.Level == 0 && node.Index < grids.Length) {
                    Clipboard.SetText(grids[node.Index].Content);
                }
            }
        }
        catch (Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void FormEAShowReport_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        this.FormBorderStyle = FormBorderStyle.Sizable;
        // This call returns at its first await, so the saved bounds and the combo items are
        // applied before the tree and grid exist. filterYear tolerates the grid still being null.
        showSimulate19s();

        // 2. 上次保存值，有则直接使用
        if (!SavedBounds.IsEmpty)
            this.Bounds = SavedBounds;

        for (int i = FilterFirstYear; i <= FilterLastYear; ++i) {
            cmbFilter.Items.Add(i);
        }
        cmbFilter.SelectedIndex = SavedFilterIdx < cmbFilter.Items.Count ? SavedFilterIdx : 0;
    }

    /// <summary>
    /// Export stays disabled while the sheets load. On failure the error is shown and the method
    /// returns, so export remains off and no tree or grid is built.
    /// </summary>
    private async void showSimulate19s()
    {
        btnExport.Enabled = false;
        try {
            await System.Threading.Tasks.Task.Run(new Action(LoadSheets));
        }
        catch (Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
            return;
        }
        btnExport.Enabled = true;

        // TreeView
        tvwProject = new MultiSelectTreeView {
            BackColor = Color.FromArgb(245, 245, 245),
            BorderStyle = BorderStyle.FixedSingle,
            Dock = DockStyle.None,
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            LabelEdit = true,
            ShowPlusMinus = false,
            HideSelection = false, //让选中的节点在表单失去焦点时仍然高亮，
            TabIndex = 1,
            Name = "tvwProject",
            AllowDrop = true
        };
        this.pnlTreeview.Controls.Add(tvwProject);
        this.tvwProject.Dock = DockStyle.Fill;
        // Reset here because the initializer's LabelEdit = true is overridden.
        this.tvwProject.LabelEdit = false;//前面设置为true失效了

        // ================= DataGridView =================
        grid = new GroupedColumnHeaderGrid();
        grid.BackgroundColor = this.BackColor;
        grid.ShowCollapseBoxes = false;
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.AllowUserToResizeRows = false;
        grid.BorderStyle = BorderStyle.None;
        grid.EnableHeadersVisualStyles = false;
        grid.Name = "grid";
        grid.SelectionMode = DataGridViewSelectionMode.CellSelect;

        this.pnlGrid.Controls.Add(grid);
        grid.Dock = DockStyle.Fill;
        grid.ReadOnly = true;
        grid.RowHeadersVisible = false;
        grid.DefaultCellStyle.NullValue = FormMain.NullDisplayText;
        // Replaces the CellSelect set above, so full-row selection is what applies.
        grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        AppHelpers.ApplyGridStyle(grid, true, 60, true);

        for (int i = 0; i < grids.Length; ++i) {
            TreeNode node = grids[i].ToTreeNode();

            tvwProject.Nodes.Add(node);
        }

        tvwProject.ExpandAll();

        // The handler is attached before the first node is selected, so that selection runs it at
        // once.
        tvwProject.AfterSelect += tvwProject_AfterSelect;
        tvwProject.SelectedNode = tvwProject.Nodes[0];


        NUIManager.ApplyPalette(this.grid);
        NUIManager.ApplyPalette(this.tvwProject);
    }

    /// <summary>
    /// A node whose Tag is a DataTable is shown; any other node hides the grid and clears the
    /// title.
    /// </summary>
    private void tvwProject_AfterSelect(object sender, TreeViewEventArgs e)
    {
        if (this.tvwProject.SelectedNode != null) {
            DataTable dataTable = tvwProject.SelectedNode.Tag as DataTable;
            if (dataTable != null) {
                this.grid.Visible = true;
                ShowTable(dataTable);
                // Index is the node's position among its siblings, so header merging applies to
                // the first table under each parent.
                if (this.tvwProject.SelectedNode.Index == 0) MergeColumnHeaders();
                return;
            }
        }
        this.grid.Visible = false;
        this.lblTitle.Text = string.Empty;
    }

    /// <summary>
    /// Pairs columns from 7 onward, stopping before the last two, and moves their shared leading
    /// text into a group header. For example, "Loss Mean" and "Loss Std" share "Loss ", giving
    /// "Mean" and "Std" under group "Loss". With 13 columns the pairs are 7-8 and 9-10.
    /// </summary>
    private void MergeColumnHeaders()  // 合并单元格
    {
        string firstHeader, secondHeader;
        for (int i = 7; i < grid.ColumnCount - 2; i += 2) {
            firstHeader = grid.Columns[i].HeaderText;
            secondHeader = grid.Columns[i + 1].HeaderText;
            int charIndex = 0;
            while (charIndex < firstHeader.Length) {
                if (charIndex >= secondHeader.Length) {
                    break;
                }
                if (firstHeader[charIndex] != secondHeader[charIndex]) {
                    break;
                }
                charIndex++;
            }
            if (charIndex > 0) {
                firstHeader = firstHeader.Substring(0, charIndex).Trim();
                grid.Columns[i].HeaderText = grid.Columns[i].HeaderText.Substring(charIndex);
                grid.Columns[i + 1].HeaderText = grid.Columns[i + 1].HeaderText.Substring(charIndex);
                grid.AddGroup(i, 2, firstHeader, grid.Columns[i].DefaultCellStyle.BackColor);
            }
        }
    }

    private void ShowTable(DataTable table)
    {
        TreeNode parent = tvwProject.SelectedNode.Parent;
        // The year filter is shown only for tables under the fourth top-level sheet.
        lblFilter.Visible = cmbFilter.Visible = parent != null && (parent.Index == 3);
        string title = tvwProject.SelectedNode.Text + AppConstants.ColonSeparator();
        if (tvwProject.SelectedNode.Parent != null) {
            title = tvwProject.SelectedNode.Parent.Text + " - " + title;
        }
        lblTitle.Text = title;
        // Groups from the previous table are cleared before the new source is bound.
        grid.ClearGroups();
        grid.DataSource = table;
        grid.Visible = true;
        grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
        int columnIndex = 0;
        int count = grid.Columns.Count;
        // Every column is unfrozen before display order is reset, so that only column 0 is frozen
        // again below.
        while (columnIndex < count) {
            grid.Columns[columnIndex].Frozen = false;
            columnIndex++;
        }
        for (int i = 0; i < grid.Columns.Count; i++) {
            // Headers come from each DataColumn's Caption rather than its name.
            grid.Columns[i].HeaderText = table.Columns[i].Caption;
            grid.Columns[i].DisplayIndex = i;
        }
        grid.Columns[0].Frozen = true;
        grid.SyncScrollBars();
        if (cmbFilter.Visible) {
            // The current year choice is reapplied to the newly bound table; non-annual reports
            // show the first column as month/year.
            filterYear();
            if (!AppContext.MainForm.ModelBridge.ReportSettings.IsAnnualReport) {
                grid.Columns[0].DefaultCellStyle.Format = "MM/yyyy";
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        btnCopy = new Nevron.UI.WinForm.Controls.NButton();
        this.btnExport = new Nevron.UI.WinForm.Controls.NButton();
        this.lblTables = new System.Windows.Forms.Label();
        this.pnlTreeview = new System.Windows.Forms.Panel();
        this.pnlGrid = new System.Windows.Forms.Panel();
        this.lblTitle = new System.Windows.Forms.Label();
        cmbFilter = new ComboBoxWithDefaultText();
        this.lblFilter = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // btnClose
        // 
        this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(693, 422);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 9;
        this.btnClose.Text = "&Cancel";
        // 
        // btnCopy
        // 
        this.btnCopy.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.btnCopy.Location = new System.Drawing.Point(612, 422);
        this.btnCopy.Name = "btnCopy";
        this.btnCopy.Size = new System.Drawing.Size(75, 23);
        this.btnCopy.TabIndex = 8;
        this.btnCopy.Text = "&OK";
        // 
        // btnExport
        // 
        this.btnExport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        this.btnExport.Location = new System.Drawing.Point(461, 422);
        this.btnExport.Name = "btnExport";
        this.btnExport.Size = new System.Drawing.Size(145, 23);
        this.btnExport.TabIndex = 7;
        this.btnExport.Text = "Export to Excel...";
        // 
        // lblTables
        // 
        this.lblTables.AutoSize = true;
        this.lblTables.Location = new System.Drawing.Point(12, 9);
        this.lblTables.Name = "lblTables";
        this.lblTables.Size = new System.Drawing.Size(75, 13);
        this.lblTables.TabIndex = 46;
        this.lblTables.Text = "Previous Days";
        // 
        // pnlTreeview
        // 
        this.pnlTreeview.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        this.pnlTreeview.Location = new System.Drawing.Point(15, 25);
        this.pnlTreeview.Name = "pnlTreeview";
        this.pnlTreeview.Size = new System.Drawing.Size(207, 391);
        this.pnlTreeview.TabIndex = 1;
        // 
        // pnlGrid
        // 
        this.pnlGrid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                   | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.pnlGrid.Location = new System.Drawing.Point(240, 25);
        this.pnlGrid.Name = "pnlGrid";
        this.pnlGrid.Size = new System.Drawing.Size(528, 391);
        this.pnlGrid.TabIndex = 2;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Location = new System.Drawing.Point(237, 9);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(75, 13);
        this.lblTitle.TabIndex = 47;
        this.lblTitle.Text = "Previous Days";
        // 
        // cmbFilter
        // 
        this.cmbFilter.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        cmbFilter.DefaultText = null;
        cmbFilter.ListProperties.CheckBoxDataMember = "";
        cmbFilter.ListProperties.DataSource = null;
        cmbFilter.ListProperties.DisplayMember = "";
        this.cmbFilter.Location = new System.Drawing.Point(600, 3);
        this.cmbFilter.Name = "cmbFilter";
        this.cmbFilter.Size = new System.Drawing.Size(168, 21);
        this.cmbFilter.TabIndex = 41;
        // 
        // lblFilter
        // 
        this.lblFilter.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.lblFilter.AutoSize = true;
        this.lblFilter.Location = new System.Drawing.Point(520, 7);
        this.lblFilter.Name = "lblFilter";
        this.lblFilter.Size = new System.Drawing.Size(74, 13);
        this.lblFilter.TabIndex = 40;
        this.lblFilter.Text = "Return period:";
        // 
        // FormEAShowReport
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(780, 457);
        this.Controls.Add(this.cmbFilter);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblFilter);
        this.Controls.Add(this.pnlGrid);
        this.Controls.Add(this.pnlTreeview);
        this.Controls.Add(this.lblTables);
        this.Controls.Add(this.btnExport);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.btnCopy);
        this.MinimumSize = new System.Drawing.Size(800, 500);
        this.Name = "FormEAShowReport";
        this.Text = "FormEAShowReport";
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    /// <summary>
    /// Runs on a worker thread and touches only the sheets, not any control.
    /// </summary>
    private void LoadSheets()
    {
        for (int i = 0; i < this.grids.Length; i++)
        {
            this.grids[i].Load();
        }
    }
}
