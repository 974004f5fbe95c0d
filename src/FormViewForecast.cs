/*
 * Shows the caller's DataTable in a read-only grid and then sizes the window to fit its columns.
 * The owner must set ForecastTable before the form is shown, because the grid is bound to it only
 * in the Shown handler. At that point the grid is bound, given localized headers and styled. The
 * summed column widths then set the form width, the grid width and the Close button position.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormViewForecast : Form
{
    /// <summary>
    /// Assigned from outside the form and read once, when the form is first shown.
    /// </summary>
    internal DataTable ForecastTable;
    private IContainer components;
    private Label lblList;
    private NButton btnClose;
    internal ScrollableDataGridView grid;

    public FormViewForecast(FormMain formMain)
    {
        Owner = formMain;
        InitializeComponent();
        lblList.Text = Localizer2.GetLocalizedString("6048");
        btnClose.Text = Localizer2.GetLocalizedString("199");
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        Text = Localizer2.GetLocalizedString("6011");
        Shown += FormViewForecast_Shown;
        btnClose.Renderer = new ButtonThemeRenderer(btnClose);
    }

    private void FormViewForecast_Shown(object sender, EventArgs e)
    {
        // Repaints the form before binding, so the window is drawn before the grid fills and
        // columns are measured.
        Refresh();
        grid.DataSource = ForecastTable;
        grid.AutoGenerateColumns = true;

        string[] headers = new string[]
        {
            Localizer2.GetLocalizedString("6037"),
            Localizer2.GetLocalizedString("6038"),
            Localizer2.GetLocalizedString("6039"),
            Localizer2.GetLocalizedString("6040"),
            Localizer2.GetLocalizedString("6041"),
            Localizer2.GetLocalizedString("6042"),
            Localizer2.GetLocalizedString("6043"),
            Localizer2.GetLocalizedString("6044"),
            Localizer2.GetLocalizedString("6045"),
            Localizer2.GetLocalizedString("6046"),
            Localizer2.GetLocalizedString("6047")
        };
        if (grid.Columns.Count == headers.Length)
        {
            for (int i = 0; i < headers.Length; i++)
            {
                grid.Columns[i].HeaderText = headers[i];
            }
        }

        AppHelpers.StyleGridWithHeader(grid, 50);
        grid.ReadOnly = true;
        grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        grid.RowHeadersVisible = false;
        grid.ScrollBars = ScrollBars.Both;

        // The width starts with a 60-pixel margin, adds every column's width and has a floor of
        // 300. For example, columns totalling 180 give 240, which is raised to 300.
        int totalWidth = 60;
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            totalWidth += grid.Columns[i].Width;
        }
        if (totalWidth < 300)
        {
            totalWidth = 300;
        }
        // Resizing happens only when the result fits the primary screen's working area. Otherwise
        // the designer size stays and the grid scrolls.
        if (totalWidth < Screen.PrimaryScreen.WorkingArea.Width)
        {
            Width = totalWidth;
            // The grid is kept 40 pixels narrower than the form, and Close is centred horizontally
            // on the same width.
            grid.Width = totalWidth - 40;
            btnClose.Location = new Point((totalWidth - btnClose.Width) / 2, btnClose.Location.Y);
        }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        lblList = new Label();
        btnClose = new NButton();
        grid = new ScrollableDataGridView();
        ((ISupportInitialize)grid).BeginInit();
        SuspendLayout();
        //
        // lblList
        //
        lblList.AutoSize = true;
        lblList.Location = new Point(12, 12);
        lblList.Name = "lblList";
        lblList.Size = new Size(163, 13);
        lblList.TabIndex = 15;
        lblList.Text = "Records in the forecast log table:";
        //
        // btnClose
        //
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(358, 524);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(75, 23);
        btnClose.TabIndex = 13;
        btnClose.Text = "Close";
        btnClose.Click += btnClose_Click;
        //
        // grid
        //
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.AllowUserToResizeRows = false;
        grid.BorderStyle = BorderStyle.None;
        grid.EnableHeadersVisualStyles = false;
        grid.Location = new Point(15, 28);
        grid.Name = "grid";
        grid.RowHeadersWidth = 22;
        grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
        grid.Size = new Size(763, 490);
        grid.TabIndex = 16;
        //
        // FormViewForecast
        //
        AcceptButton = btnClose;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new Size(790, 558);
        Controls.Add(grid);
        Controls.Add(lblList);
        Controls.Add(btnClose);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormViewForecast";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "FormViewForecast";
        ((ISupportInitialize)grid).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
