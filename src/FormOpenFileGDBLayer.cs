/*
 * Shows the layer names handed over with a LayerLoader as a grid of checkbox rows and, on Open,
 * stores the checked names in the loader's LayerNames before closing. The constructor builds the
 * controls, sets texts, sizes the window from the Cancel button, creates the grid and attaches
 * handlers. The Load handler then applies the palette and fills the grid. The static helpers work
 * on any grid whose column 0 is the checkbox and column 1 the name. Cancel closes without
 * assigning LayerNames.
 */
using Nevron.UI.WinForm.Controls;
using System.IO;

using System.Collections.Generic;

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


/// <summary>
/// Summary description for FormOpenFileGDBLayer.
/// </summary>
public class FormOpenFileGDBLayer : HelpAwareForm
{

    static internal string SharedString;

    /// <summary>
    /// Column 0 is the checkbox column added by SetupColumns, and column 1 is the read-only name
    /// column.
    /// </summary>
    internal const int CheckColumnIndex = 0;
    internal const int NameColumnIndex = 1;

    private ScrollableDataGridView grid;
    private FormMain formMain;
    private LayerLoader layerLoader;
    /// <summary>
    /// Supplied by the caller and may be null; a null or empty list makes FillLayerList show an
    /// error instead of filling the grid.
    /// </summary>
    private List<string> layerNames;



    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Panel pnlResults;
    private NUIPanel pnlGrid;
    private System.Windows.Forms.Label lblLayers;
    private NButton btnOpen;
    private NButton btnCancel;
    private NCheckBox chkSelectAll;

    internal FormOpenFileGDBLayer(LayerLoader loader, List<string> names)
    {

        layerLoader = loader;
        layerNames = names;

        formMain = AppContext.MainForm;
        Owner = formMain;
        // InitializeComponent must run before the calls below, since they read btnCancel bounds,
        // pnlGrid size and the other controls it creates.
        InitializeComponent();
        setText();
        LayoutButtons();
        CreateGrid();
        attachEventHandlers();
    }

    private void LayoutButtons()
    {

        // With the designer values, Cancel sits at (420,512) with size 75x23, so the client area
        // becomes 507x547, a 12 pixel margin past the button.
        ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);

        AppHelpers.ConfigureDialog(this, null, btnCancel, FormMain.ApplyDialogStyle);
    }


    protected override void attachEventHandlers()
    {
        btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
        this.Load += new System.EventHandler(this.FormOpenFileGDBLayer_Load);
        chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
    }

    private void FormOpenFileGDBLayer_Load(object sender, System.EventArgs e)
    {

        BackColor = NUIManager.Palette.Control;
        NUIManager.ApplyPalette(this);
        AppHelpers.ResizeCheckAndRadioButtons(pnlResults);
        LoadLayerList();
    }

    protected override void setText()
    {
        Text = layerLoader?.GetTitle();
        chkSelectAll.Text = Localizer2.GetLocalizedString("13");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        lblLayers.Text = Localizer2.GetLocalizedString("7961") + AppConstants.ColonSeparator();
        btnOpen.Text = Localizer2.GetLocalizedString("218");
    }

    private void CreateGrid()
    {
        grid = CreateResultsGrid();
        pnlGrid.Controls.Add(grid);
        // At (-1,-1) the grid's top and left edges fall one pixel outside the panel and are
        // clipped. The +1 size keeps its right and bottom edges at the panel's width and height.
        grid.Location = new Point(-1, -1);
        grid.Size = new Size(pnlGrid.Size.Width + 1, pnlGrid.Size.Height + 1);

    }

    internal static ScrollableDataGridView CreateResultsGrid()
    {

        ScrollableDataGridView resultsGrid = new ScrollableDataGridView();

        resultsGrid.AllowUserToAddRows = false;
        resultsGrid.AllowUserToDeleteRows = false;
        resultsGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        AppHelpers.StyleGridWithHeader(resultsGrid, 28);
        resultsGrid.ScrollBars = ScrollBars.Vertical;
        resultsGrid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        resultsGrid.RowHeadersVisible = false;

        resultsGrid.AllowUserToResizeRows = false;
        resultsGrid.AllowUserToResizeColumns = false;
        resultsGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

        SetupColumns(resultsGrid);

        return resultsGrid;
    }

    private static void SetupColumns(ScrollableDataGridView resultsGrid)
    {

        ScenarioProperties.AddCheckBoxColumn(resultsGrid);

        resultsGrid.Columns[0].HeaderText = Localizer2.GetLocalizedString("1285");

        resultsGrid.Columns.Add("col1", Localizer2.GetLocalizedString("119"));
        resultsGrid.Columns[1].ReadOnly = true;

    }

    private static void ResizeColumns(ScrollableDataGridView resultsGrid)
    {
        int checkWidth;
        int width = resultsGrid.Width;
        if (resultsGrid.IsVerticalScrollBarVisible())
        {
            width -= resultsGrid.ScrollBarWidth;
        }
        // The check column gets its header text width plus 12, and the name column gets the rest.
        // For example, a width of 484 with a 17 pixel scrollbar gives 467, so a header of 40 gives
        // 52 and 415.
        resultsGrid.Columns[0].Width = checkWidth = AppHelpers.MeasureTextWidth(resultsGrid.Columns[0].HeaderText, resultsGrid.Font) + 12;
        resultsGrid.Columns[1].Width = width - checkWidth;
    }

    private void chkSelectAll_CheckedChanged(object sender, System.EventArgs e)
    {

        int count = grid.Rows.Count;

        for (int i = 0; i < count; i++)
        {
            // Applies the select-all state to every row, overwriting any boxes the user changed
            // one by one.
            grid.Rows[i].Cells[0].Value = chkSelectAll.Checked;
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void LoadLayerList()
    {
        bool b = FillLayerList();

        // If filling fails, the dialog keeps the size from LayoutButtons and CancelButton stays
        // unassigned.
        if (!b)
        {
            return;
        }

        ShowResults();

    }

    private bool FillLayerList()
    {
        try
        {
            AppHelpers.ShowWaitCursor();

            // Replaces the label text set in setText with a localized format that includes the
            // file name from the loader's path.
            lblLayers.Text = string.Format(
                Localizer2.GetLocalizedString("9594"),
                Path.GetFileName(layerLoader.GetPath()));

            if ((layerNames == null) || (layerNames.Count == 0))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("829"), 
                    MessageBoxIcon.Error);
                return false;
            }

            FillGrid(grid, layerNames);

            // This is true only when at least one row was added.
            return grid.Rows.Count > 0;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
        // Reached only after an exception was caught and reported.
        return false;
    }

    internal static void FillGrid(ScrollableDataGridView resultsGrid, List<string> names)
    {
        resultsGrid.Rows.Clear();

        if (names.Count == 0)
        {
            return;
        }

        // Adds all rows in one call, then fills row i from names[i] with its box cleared.
        resultsGrid.Rows.Add(names.Count);
        for (int i = 0; i < names.Count; i++)
        {
            resultsGrid.Rows[i].Cells[0].Value = false;
            resultsGrid.Rows[i].Cells[1].Value = names[i];
        }

        // Runs after the rows are added, because scrollbar visibility depends on the row count.
        ResizeColumns(resultsGrid);

    }


    private void ShowResults()
    {

        Size clientSize = pnlResults.Size;
        pnlResults.Visible = true;

        // The client area takes the results panel's size, 508x548 in the designer.
        ClientSize = clientSize;
        CancelButton = btnCancel;
        CenterToScreen();
    }

    private void btnOpen_Click(object sender, EventArgs e)
    {
        try
        {
            // The list is stored before the count check, so an empty list stays on the loader even
            // when the dialog remains open.
            layerLoader.LayerNames = GetCheckedLayers(grid);

            if (layerLoader.LayerNames.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"),
                    MessageBoxIcon.Hand);
                return;
            }
            Close();
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    internal static List<string> GetCheckedLayers(ScrollableDataGridView resultsGrid)
    {

        List<string> result = new List<string>();

        int count = resultsGrid.Rows.Count;

        for (int i = 0; i < count; i++)
        {

            // Rows filled by FillGrid start with false, so each check cell holds a bool.
            if ((bool)resultsGrid.Rows[i].Cells[0].Value)
            {
                // A null name cell adds a null entry.
                var str = resultsGrid.Rows[i].Cells[1].Value?.ToString();

                result.Add(str);
            }
        }
        return result;
    }



    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region  Collapsed region: Designer generated code

    /// <summary>
    /// The texts and the 1258x606 ClientSize set here are replaced by setText, FillLayerList,
    /// LayoutButtons and ShowResults.
    /// </summary>
    private void InitializeComponent()
    {
        this.pnlResults = new System.Windows.Forms.Panel();
        this.chkSelectAll = new NCheckBox();
        this.pnlGrid = new NUIPanel();
        this.lblLayers = new System.Windows.Forms.Label();
        this.btnOpen = new NButton();
        this.btnCancel = new NButton();


        this.pnlResults.SuspendLayout();
        this.SuspendLayout();



        this.pnlResults.Controls.Add(this.chkSelectAll);
        this.pnlResults.Controls.Add(this.pnlGrid);
        this.pnlResults.Controls.Add(this.lblLayers);
        this.pnlResults.Controls.Add(this.btnOpen);
        this.pnlResults.Controls.Add(this.btnCancel);
        this.pnlResults.Location = new System.Drawing.Point(0, 0);
        this.pnlResults.Name = "pnlResults";
        this.pnlResults.Size = new System.Drawing.Size(508, 548);
        this.pnlResults.TabIndex = 3;

        // 
        // chkSelectAll
        // 
        this.chkSelectAll.ButtonProperties.BorderOffset = 2;
        this.chkSelectAll.Location = new System.Drawing.Point(12, 515);
        this.chkSelectAll.Name = "chkSelectAll";
        this.chkSelectAll.Size = new System.Drawing.Size(210, 17);
        this.chkSelectAll.TabIndex = 7;
        this.chkSelectAll.Text = "select all";

        // 
        // pnlGrid
        // 
        this.pnlGrid.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Gradient;
        this.pnlGrid.Location = new System.Drawing.Point(12, 28);
        this.pnlGrid.Name = "pnlGrid";
        this.pnlGrid.Size = new System.Drawing.Size(483, 478);
        this.pnlGrid.TabIndex = 19;
        this.pnlGrid.UseCustomScrollBars = true;

        // 
        // lblLayers
        // 
        this.lblLayers.AutoSize = true;
        this.lblLayers.Location = new System.Drawing.Point(9, 9);
        this.lblLayers.Name = "lblLayers";
        this.lblLayers.Size = new System.Drawing.Size(68, 13);
        this.lblLayers.TabIndex = 18;
        this.lblLayers.Text = "Pipes to test:";

        // 
        // btnOpen
        // 
        this.btnOpen.Location = new System.Drawing.Point(339, 512);
        this.btnOpen.Name = "btnOpen";
        this.btnOpen.Size = new System.Drawing.Size(75, 23);
        this.btnOpen.TabIndex = 6;
        this.btnOpen.Text = "Report";

        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(420, 512);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Close";


        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(1258, 606);


        this.Controls.Add(this.pnlResults);
        this.Name = "FormOpenFileGDBLayer";
        this.Text = "FormOpenFileGDBLayer";
        this.pnlResults.ResumeLayout(false);
        this.pnlResults.PerformLayout();
        this.ResumeLayout(false);

    }
    #endregion



}
