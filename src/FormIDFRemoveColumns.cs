/*
 * Shows a checklist of column names and returns the ones the user ticks. The caller fills
 * ColumnNames before showing the form. When the form is shown, FillInElements copies those names
 * into the list and then empties ColumnNames, so the same list can carry the result back. OK then
 * refills ColumnNames with the checked entries and closes the form. After Cancel, the caller gets
 * back an empty list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

public class FormIDFRemoveColumns : Form
{
    /// <summary>
    /// Serves as both input and output: it holds the names to offer before the form is shown, and
    /// the checked names after OK.
    /// </summary>
    internal List<string> ColumnNames;
    public FormIDFRemoveColumns()
    {
        this.InitializeComponent();

        this.Text = "Remove duration columns";
        this.lblTitle.Text = Localizer2.GetLocalizedString("9656");
        this.chkAll.Text = Localizer2.GetLocalizedString("2048");
        this.btnOK.Text = Localizer2.GetLocalizedString("244");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));

        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        // Filling happens on Shown rather than in the constructor, because the caller sets
        // ColumnNames after construction.
        Shown += new EventHandler(this.FormIDFRemoveColumns_Shown);
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        chkAll.Checked = false;
        chkAll.CheckedChanged += new EventHandler(chkAll_CheckedChanged);

        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    private void FormIDFRemoveColumns_Shown(object sender, EventArgs e)
    {
        FillInElements();
    }

    private void FillInElements()
    {
        // With no input list, the dialog shows an empty checklist, and OK still has a list to add
        // to.
        if (ColumnNames == null)
        {
            ColumnNames = new List<string>();
            return;
        }

        for (int i = 0; i < ColumnNames.Count; i++)
        {
            lstColumns.Items.Add(ColumnNames[i]);
            lstColumns.Items[i].Checked = false;
        }
        lstColumns.CheckBoxes = true;
        // Clearing the list here lets btnOK_Click reuse it for the selection, so it never has to
        // be reallocated.
        ColumnNames.Clear();
    }

    /// <summary>
    /// Sets every item to the state of the select-all box, so unticking it clears all the items.
    /// </summary>
    private void chkAll_CheckedChanged(object sender, EventArgs e)
    {
        for (int i = 0; i < lstColumns.Items.Count; i++)
        {
            lstColumns.Items[i].Checked = chkAll.Checked;
        }
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        for (int i = 0; i < lstColumns.Items.Count; i++)
        {
            // Items are added in list order, so the result keeps the order of the original names.
            if(lstColumns.Items[i].Checked) ColumnNames.Add(lstColumns.Items[i].Text);
        }
        Close();
    }

    private System.ComponentModel.IContainer components = null;

    private void InitializeComponent()
    {
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.lblTitle = new System.Windows.Forms.Label();
        this.lstColumns = new ThemedListBox();
        this.chkAll = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.SuspendLayout();
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(238, 292);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 6;
        this.btnCancel.Text = "&Cancel";
        // 
        // btnOK
        // 
        this.btnOK.Location = new System.Drawing.Point(157, 292);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 5;
        this.btnOK.Text = "&OK";
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Location = new System.Drawing.Point(12, 20);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(35, 13);
        this.lblTitle.TabIndex = 4;
        this.lblTitle.Text = "Name";
        // 
        // lstColumns
        // 
        this.lstColumns.CheckBoxDataMember = "";
        this.lstColumns.Location = new System.Drawing.Point(12, 36);
        this.lstColumns.Name = "lstColumns";
        this.lstColumns.Size = new System.Drawing.Size(301, 244);
        this.lstColumns.TabIndex = 1;
        // 
        // chkAll
        // 
        this.chkAll.AutoSize = true;
        this.chkAll.ButtonProperties.BorderOffset = 2;
        this.chkAll.Location = new System.Drawing.Point(12, 293);
        this.chkAll.Name = "chkAll";
        this.chkAll.Size = new System.Drawing.Size(54, 17);
        this.chkAll.TabIndex = 7;
        this.chkAll.Text = "Name";
        // 
        // FormIDFRemoveColumns
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(325, 327);
        this.Controls.Add(this.chkAll);
        this.Controls.Add(this.lstColumns);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.lblTitle);
        this.Name = "FormIDFRemoveColumns";
        this.Text = "FormIDFRemoveColumns";
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private Nevron.UI.WinForm.Controls.NButton btnCancel;
    private Nevron.UI.WinForm.Controls.NButton btnOK;
    private Label lblTitle;
    private ThemedListBox lstColumns;
    private Nevron.UI.WinForm.Controls.NCheckBox chkAll;
}
