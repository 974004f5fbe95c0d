/*
 * Shows a dialog with one row per channel. The first column holds a read-only key and the second
 * an editable name, pre-filled from each value cut or zero-padded to eight characters. The
 * constructor fills the grid, then moves the buttons and resizes the form to fit at most ten
 * visible rows. OK checks every name and stops at the first bad row with a message. Only if all
 * rows pass does it fill locations and close. FormClosing turns the accepted flag into
 * DialogResult OK or Cancel.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class FormNCDCName : Form
{
    /// <summary>
    /// Set true only by btnOK_Click after every row passes. Closing by Cancel, Escape or the title
    /// bar leaves it false, so the result is Cancel.
    /// </summary>
    private bool accepted;

    /// <summary>
    /// Null until OK succeeds, then maps each first-column key to its checked eight-character name.
    /// </summary>
    internal Dictionary<string, string> locations;

    private IContainer components;

    private Label lblTitle;

    private NButton btnCancel;

    private NButton btnOK;

    private ScrollableDataGridView grid;

    /// <summary>
    /// InitializeComponent_Resources must run first because it creates the controls that the later
    /// lines relabel, fill and move.
    /// </summary>
    public FormNCDCName(FormMain formMain, Dictionary<string, string> channelNames)
    {
        accepted = false;
        base.Owner = formMain;
        InitializeComponent_Resources();
        lblTitle.Text = Localizer2.GetLocalizedString("4938");
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        btnOK.Text = Localizer2.GetLocalizedString("66");
        Text = Localizer2.GetLocalizedString("4939");
        grid.Columns.Add("col1", Localizer2.GetLocalizedString("4940"));
        grid.Columns.Add("col2", Localizer2.GetLocalizedString("4941"));
        formMain.Graph.ConfigureGrid(grid);
        grid.AllowUserToResizeColumns = false;
        // The key column copies the header style, and with ReadOnly set only the name column can
        // be edited.
        DataGridViewCellStyle dataGridViewCellStyle = grid.ColumnHeadersDefaultCellStyle.Clone();
        grid.Columns[0].DefaultCellStyle = dataGridViewCellStyle;
        grid.Columns[0].ReadOnly = true;
        // 18 is taken off the grid width before halving, so the designer width of 302 gives two
        // columns of 142.
        int columnWidth = (grid.Width - 18) / 2;
        grid.Columns[0].Width = columnWidth;
        grid.Columns[1].Width = columnWidth;
        grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
        grid.MultiSelect = false;
        // One array is refilled for each pair, and each Rows.Add call puts its two values into a
        // new row.
        object[] array = new object[2];
        foreach (KeyValuePair<string, string> item2 in channelNames)
        {
            array[0] = item2.Key;
            string text = item2.Value;
            // Longer names are cut to their first eight characters, so "123456789" becomes
            // "12345678". Shorter names get leading zeros, so "42" becomes "00000042". Names of
            // exactly eight characters are kept as they are.
            if (text.Length > 8)
            {
                text = text.Substring(0, 8);
            }
            else if (text.Length < 8)
            {
                int padding = 8 - text.Length;
                text = "";
                for (int i = 0; i < padding; i++)
                {
                    text += "0";
                }
                text += item2.Value;
            }
            array[1] = text;
            grid.Rows.Add(array);
        }
        for (int j = 0; j < grid.Rows.Count; j++)
        {
            // This row height must match the 19 used in the height calculation below.
            grid.Rows[j].Height = 19;
        }
        // The height covers the 30-pixel header plus at most ten rows, before scaling. Three rows
        // give 30 + 57 = 87. Fifteen rows are capped at ten, giving 220, and the rest scroll.
        int visibleRows = grid.Rows.Count;
        if (visibleRows > 10)
        {
            visibleRows = 10;
        }
        int gridHeight = AppHelpers.ScaleVertical(30 + visibleRows * 19);
        grid.Height = gridHeight;
        // The buttons sit 12 pixels below the grid's new bottom edge.
        gridHeight = grid.Location.Y + gridHeight + 12;
        btnOK.Location = new Point(btnOK.Location.X, gridHeight);
        btnCancel.Location = new Point(btnCancel.Location.X, gridHeight);
        AppHelpers.StyleGridWithHeader(grid, 30);
        // The needed client height is the button bottom plus 12. The form grows or shrinks by the
        // difference from its current client height.
        gridHeight = gridHeight + btnCancel.Height + 12;
        gridHeight -= base.ClientRectangle.Height;
        base.Height += gridHeight;
        btnCancel.Renderer = new ButtonThemeRenderer(btnCancel);
        btnOK.Renderer = new ButtonThemeRenderer(btnOK);
    }

    private void FormNCDCName_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        base.BackColor = NUIManager.Palette.Control;
    }

    private void FormNCDCName_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (accepted)
        {
            base.DialogResult = DialogResult.OK;
        }
        else
        {
            base.DialogResult = DialogResult.Cancel;
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// The first loop only checks the rows, so locations is assigned only after every row has
    /// passed. Any message goes in text and is shown by the finally block, which also runs on each
    /// early return.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        int row = 0;
        string text = null;
        // Cleared so that after a failure only the offending cell is selected.
        grid.ClearSelection();
        try
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            for (row = 0; row < grid.Rows.Count; row++)
            {
                string key = grid.Rows[row].Cells[0].Value.ToString().Trim();
                string name = grid.Rows[row].Cells[1].Value.ToString().Trim();
                // Duplicates are found by name, not by key. The name is recorded before its length
                // is checked.
                if (dictionary.ContainsKey(name))
                {
                    grid.Rows[row].Cells[1].Selected = true;
                    grid.Rows[row].Cells[1].ToolTipText = text = Localizer2.GetLocalizedString("4942");
                    return;
                }
                dictionary.Add(name, name);
                if (name.Length != 8)
                {
                    grid.Rows[row].Cells[1].Selected = true;
                    grid.Rows[row].Cells[1].ToolTipText = text = Localizer2.GetLocalizedString("4943");
                    return;
                }
                try
                {
                    // Used only as a parse test and the result is discarded. Any eight-digit name
                    // fits, since 99,999,999 is well below Int32.MaxValue.
                    Convert.ToInt32(name);
                }
                catch
                {
                    grid.Rows[row].Cells[1].Selected = true;
                    grid.Rows[row].Cells[1].ErrorText = text = Localizer2.GetLocalizedString("4943");
                    return;
                }
            }
            // The second loop keys by the first column. A repeated key or null cell makes Add or
            // ToString throw, which the catch below handles.
            locations = new Dictionary<string, string>();
            for (row = 0; row < grid.Rows.Count; row++)
            {
                string key2 = grid.Rows[row].Cells[0].Value.ToString().Trim();
                string value = grid.Rows[row].Cells[1].Value.ToString().Trim();
                locations.Add(key2, value);
            }
        }
        catch (Exception ex)
        {
            grid.Rows[row].Cells[1].Selected = true;
            grid.Rows[row].Cells[1].ErrorText = ex.Message;
            return;
        }
        finally
        {
            if (text != null)
            {
                FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
            }
        }
        // Reached only when both loops finish without a return or exception.
        accepted = true;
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

    /// <summary>
    /// Designer layout with fallback English texts. The constructor later replaces the texts with
    /// localized strings and changes the grid height, button positions and form height.
    /// </summary>
    private void InitializeComponent_Resources()
    {
        lblTitle = new System.Windows.Forms.Label();
        btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        btnOK = new Nevron.UI.WinForm.Controls.NButton();
        grid = new ScrollableDataGridView();
        ((System.ComponentModel.ISupportInitialize)(grid)).BeginInit();
        SuspendLayout();
        lblTitle.AutoSize = true;
        lblTitle.Location = new System.Drawing.Point(26, 28);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new System.Drawing.Size(305, 13);
        lblTitle.TabIndex = 10;
        lblTitle.Text = "The NCDC format requires 8 character numeric location names.";
        // With CancelButton set below, Escape also triggers this button. btnOK has no
        // DialogResult, so the form stays open until its handler calls Close.
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(185, 124);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 3;
        btnCancel.Text = "Cancel";
        btnCancel.Click += new System.EventHandler(btnCancel_Click);
        btnOK.Location = new System.Drawing.Point(104, 124);
        btnOK.Name = "btnOK";
        btnOK.Size = new System.Drawing.Size(75, 23);
        btnOK.TabIndex = 2;
        btnOK.Text = "OK";
        btnOK.Click += new System.EventHandler(btnOK_Click);
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.AllowUserToResizeColumns = false;
        grid.AllowUserToResizeRows = false;
        grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        grid.Location = new System.Drawing.Point(29, 47);
        grid.Name = "grid";
        grid.RowHeadersVisible = false;
        grid.Size = new System.Drawing.Size(302, 71);
        grid.TabIndex = 1;
        // Enter runs btnOK_Click, so the same checks apply as for a mouse click.
        AcceptButton = btnOK;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(364, 161);
        Controls.Add(grid);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(lblTitle);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormNCDCName";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = "Enter Location Name";
        Load += new System.EventHandler(FormNCDCName_Load);
        FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormNCDCName_FormClosing);
        ((System.ComponentModel.ISupportInitialize)(grid)).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
