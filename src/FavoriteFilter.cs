/*
 * Popup that lets the user choose which favorite groups are shown, as a checkable list with a
 * Select-all box. The caller's selection dictionary is read to set the initial checks. On Apply it
 * is cleared and refilled in place, and the change is passed on only when the chosen set differs.
 * The updating flag stops the list and Select-all handlers from setting off each other.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class FavoriteFilter : MyPopup
{
    private FormMain formMain;
    /// <summary>
    /// Owned by the caller and changed in place on Apply; only its keys matter, and each value is
    /// true.
    /// </summary>
    private Dictionary<string, bool> selectedGroups;
    private FavoriteManager favoriteManager;
    /// <summary>
    /// True while one handler is setting checks, so the other handler's response is ignored.
    /// </summary>
    private bool updating;
    private IContainer components;
    private NCheckBox chkAll;
    private NButton btnClose;
    private NButton btnApply;
    private Label label1;
    private DragReorderListBox lstColumns;

    public FavoriteFilter(List<string> groups, Dictionary<string, bool> selected, FavoriteManager manager)
    {
        this.favoriteManager = manager;
        this.selectedGroups = selected;
        this.formMain = AppContext.MainForm;
        this.InitializeComponent_1();
        this.chkAll.Text = Localizer2.GetLocalizedString("13");
        this.btnClose.Text = Localizer2.GetLocalizedString("168");
        this.btnApply.Text = Localizer2.GetLocalizedString("31");
        this.label1.Text = Localizer2.GetLocalizedString("904") + AppConstants.ColonSeparator();
        FormMain.ApplyButtonTheme(this);
        this.BackColor = NUIManager.Palette.Control;
        NUIManager.ApplyPalette(this);
        AppHelpers.ResizeCheckAndRadioButtons(this);
        this.ClientSize = new Size(this.btnClose.Bounds.Right + 9, this.btnClose.Bounds.Bottom + 9);
        this.Title = Localizer2.GetLocalizedString("7804");
        this.btnApply.Click += new EventHandler(this.btnApply_Click);
        this.lstColumns.ShowFocusRect = false;
        this.lstColumns.CheckBoxes = true;
        bool allChecked = true;
        // The HelpCaption entry is always listed first, even when groups lacks it, and is skipped
        // in the loop so it never appears twice.
        this.lstColumns.Items.Add(FormMain.HelpCaption());
        if (selected.ContainsKey(FormMain.HelpCaption()))
        {
            this.lstColumns.Items[this.lstColumns.Items.Count - 1].Checked = true;
        }
        else
        {
            this.lstColumns.Items[this.lstColumns.Items.Count - 1].Checked = false;
            allChecked = false;
        }
        for (int i = 0; i < groups.Count; i++)
        {
            if (groups[i] != FormMain.HelpCaption())
            {
                this.lstColumns.Items.Add(groups[i]);
                if (selected.ContainsKey(groups[i]))
                {
                    this.lstColumns.Items[this.lstColumns.Items.Count - 1].Checked = true;
                }
                else
                {
                    this.lstColumns.Items[this.lstColumns.Items.Count - 1].Checked = false;
                    allChecked = false;
                }
            }
        }
        // Handlers are wired only after the initial checks and Select-all state are set, so
        // building the list fires neither handler.
        this.lstColumns.CheckedChanged += new NListBoxItemCheckedEventHandler(this.lstColumns_CheckedChanged);
        this.chkAll.Checked = allChecked;
        this.chkAll.CheckedChanged += new EventHandler(this.chkAll_CheckedChanged);
        base.Width = this.btnClose.Bounds.Right + 9;
        base.Height = this.btnClose.Bounds.Bottom + 9;
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        this.ClosePopup();
    }

    /// <summary>
    /// Closes the popup first, then compares the checked names with the stored selection as sets: a
    /// different count, or any checked name not stored, counts as a change. For example, stored {A,
    /// B} and checked [A, C] have equal counts, but C is missing, so this is a change.
    /// </summary>
    private void btnApply_Click(object sender, EventArgs e)
    {
        bool changed = false;
        List<string> checkedGroups = new List<string>();
        for (int i = 0; i < this.lstColumns.Items.Count; i++)
        {
            if (this.lstColumns.Items[i].Checked)
            {
                checkedGroups.Add(this.lstColumns.Items[i].Text);
            }
        }
        this.ClosePopup();
        if (this.selectedGroups.Count != checkedGroups.Count)
        {
            changed = true;
        }
        else
        {
            for (int i = 0; i < checkedGroups.Count; i++)
            {
                if (!this.selectedGroups.ContainsKey(checkedGroups[i]))
                {
                    changed = true;
                    break;
                }
            }
        }
        // Only on a change is the shared dictionary rewritten, the favorite manager closed, and
        // the result passed on, through gclass1_0 when it exists or SaveAll otherwise.
        if (changed)
        {
            this.selectedGroups.Clear();
            for (int i = 0; i < checkedGroups.Count; i++)
            {
                this.selectedGroups.Add(checkedGroups[i], true);
            }
            this.favoriteManager.Close();
            if (this.formMain.gclass1_0 != null)
            {
                this.formMain.gclass1_0.method_115();
            }
            else
            {
                this.formMain.SaveAll();
            }
        }
    }

    /// <summary>
    /// Pushes the Select-all state to every item; the flag keeps each item change from recomputing
    /// Select-all mid-loop.
    /// </summary>
    private void chkAll_CheckedChanged(object sender, EventArgs e)
    {
        if (!this.updating)
        {
            this.updating = true;
            for (int i = 0; i < this.lstColumns.Items.Count; i++)
            {
                this.lstColumns.Items[i].Checked = this.chkAll.Checked;
            }
            this.updating = false;
        }
    }

    /// <summary>
    /// Select-all becomes checked only when every item is checked, and the flag stops that
    /// assignment from pushing the state back to all items.
    /// </summary>
    private void lstColumns_CheckedChanged(object sender, NListBoxItemCheckEventArgs e)
    {
        if (!this.updating)
        {
            bool allChecked = true;
            for (int i = 0; i < this.lstColumns.Items.Count; i++)
            {
                if (!this.lstColumns.Items[i].Checked)
                {
                    allChecked = false;
                    break;
                }
            }
            this.updating = true;
            this.chkAll.Checked = allChecked;
            this.updating = false;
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


    private void InitializeComponent_1()
    {
        this.chkAll = new NCheckBox();
        this.btnClose = new NButton();
        this.btnApply = new NButton();
        this.label1 = new Label();
        this.lstColumns = new DragReorderListBox();
        base.SuspendLayout();
        this.chkAll.ButtonProperties.BorderOffset = 2;
        this.chkAll.Location = new Point(6, 0x126);
        this.chkAll.Name = "chkAll";
        this.chkAll.Size = new Size(0x9a, 0x11);
        this.chkAll.TabIndex = 5;
        this.chkAll.Text = "Select all";
        this.btnClose.Location = new Point(0xd6, 0x126);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(0x4b, 0x17);
        this.btnClose.TabIndex = 8;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        // Close is wired here; Apply is wired in the constructor.
        this.btnClose.Click += new EventHandler(this.btnClose_Click);
        this.btnApply.Location = new Point(0x85, 0x126);
        this.btnApply.Name = "btnApply";
        this.btnApply.Size = new Size(0x4b, 0x17);
        this.btnApply.TabIndex = 7;
        this.btnApply.Text = "Apply";
        this.btnApply.UseVisualStyleBackColor = false;
        this.label1.AutoSize = true;
        this.label1.Location = new Point(3, 0x1c);
        this.label1.Name = "label1";
        this.label1.Size = new Size(0x27, 13);
        this.label1.TabIndex = 40;
        this.label1.Text = "Group:";
        this.lstColumns.CheckBoxDataMember = "";
        this.lstColumns.Location = new Point(6, 0x2c);
        this.lstColumns.Name = "lstColumns";
        this.lstColumns.Size = new Size(0x11b, 0xf4);
        this.lstColumns.TabIndex = 1;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.lstColumns);
        base.Controls.Add(this.label1);
        base.Controls.Add(this.btnApply);
        base.Controls.Add(this.btnClose);
        base.Controls.Add(this.chkAll);
        base.Name = "FavoriteFilter";
        base.Size = new Size(640, 0x1ef);
        base.Controls.SetChildIndex(this.chkAll, 0);
        base.Controls.SetChildIndex(this.btnClose, 0);
        base.Controls.SetChildIndex(this.btnApply, 0);
        base.Controls.SetChildIndex(this.label1, 0);
        base.Controls.SetChildIndex(this.lstColumns, 0);
        base.ResumeLayout(false);
        base.PerformLayout();
    }


}
