/*
 * A dialog for entering a comma-separated list of node or link names that define a profile, with
 * two drop-downs that insert a chosen name into that list at the caret. When the form is shown,
 * the drop-downs are filled with names from the active project's element lists, and the text box
 * is pre-filled with the enabled profile names. The isLoading flag mutes the insertion handlers
 * during that fill. Find passes the typed list and a status text built from it to the main form's
 * LoadInputFile, and the dialog closes only if that call succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System.Linq;

public class FormChooseProfile : HelpAwareForm
{
    private ProfileView profileView;
    /// <summary>
    /// Set and cleared inside FormChooseProfile_Shown, with the clear in a finally block, so a
    /// failed fill cannot leave both selection handlers muted afterwards.
    /// </summary>
    private bool isLoading;
    private FormMain formMain;
    private IContainer components;
    private NButton btnFind;
    private NButton btnCancel;
    private Label label1;
    private Label lblNodes;
    private CaptionTextBox txtList;
    private ItemGridControl cmbNode;
    private ItemGridControl cmbLink;
    private Label label2;
    private NButton btnOptions;

    public FormChooseProfile(ProfileView view, FormMain mainForm)
    {
        HelpTopic = 173;
        profileView = view;
        formMain = mainForm;
        InitializeComponent();
        setText();
        Owner = mainForm;
        FormMain.ApplyButtonTheme(this);
        // These layout fixes run after setText so they work from the localized label texts, not
        // the designer defaults.
        AlignComboBoxes();
        FitWidthToLabel();
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        // The lists are filled on Shown rather than here, so the form is already on screen while
        // the project lists are read.
        this.Shown += new EventHandler(this.FormChooseProfile_Shown);
    }

    /// <summary>
    /// Widens the client area to label1's right edge plus a 12-pixel margin, then right-aligns
    /// Cancel 12 px from the edge and Find 6 px left of it. For example, a right edge of 400 gives
    /// a width of 412, Cancel at 325 and Find at 244.
    /// </summary>
    private void FitWidthToLabel()
    {
        int num = label1.Bounds.Right + 12;
        if (num > ClientSize.Width)
        {
            ClientSize = new Size(num, ClientSize.Height);
            num = num - 12 - btnCancel.Width;
            btnCancel.Location = new Point(num, btnCancel.Location.Y);
            num = num - 6 - btnFind.Width;
            btnFind.Location = new Point(num, btnFind.Location.Y);
        }
    }

    /// <summary>
    /// If lblNodes plus a 6-pixel gap overruns the drop-downs, both move right by the overlap and
    /// shrink by the same amount, so their right edge stays put. For example, lblNodes at 29 with
    /// width 130 ends at 165, an overlap of 22 past 143, giving x 165 and width 166.
    /// </summary>
    private void AlignComboBoxes()
    {
        int num2 = lblNodes.Location.X + lblNodes.Width + 6;
        if (num2 > cmbNode.Location.X)
        {
            num2 -= cmbNode.Location.X;
            int x = cmbNode.Location.X + num2;
            int newWidth = cmbNode.Width - num2;
            cmbNode.Location = new Point(x, cmbNode.Location.Y);
            cmbNode.Width = newWidth;
            cmbLink.Location = new Point(x, cmbLink.Location.Y);
            cmbLink.Width = newWidth;
        }
    }

    protected override void setText()
    {
        btnFind.Text = Localizer2.GetLocalizedString("2052");
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        label1.Text = Localizer2.GetLocalizedString("5906");
        lblNodes.Text = Localizer2.GetLocalizedString("5907");
        label2.Text = Localizer2.GetLocalizedString("5908");
        btnOptions.Text = Localizer2.GetLocalizedString("215") + "...";
        Text = Localizer2.GetLocalizedString("5909");
    }

    /// <summary>
    /// An empty status shows an error and leaves the dialog open. A failed load puts focus back on
    /// the list so it can be edited.
    /// </summary>
    private void btnFind_Click(object sender, EventArgs e)
    {
        string typedList = txtList.Text;
        string status = profileView.BuildLinkStatusText(typedList);
        if (string.IsNullOrEmpty(status))
        {
            status = Localizer2.GetLocalizedString("5910");
            FormMessage.ShowTextWithIcon(status, MessageBoxIcon.Hand);
            return;
        }
        if (!profileView.mainForm.LoadInputFile(typedList, status))
        {
            txtList.Focus();
            return;
        }
        Close();
    }

    private void FormChooseProfile_Shown(object sender, EventArgs e)
    {
        try
        {
            // Paints the form before the fill, which may take a while on a large project.
            Refresh();
            isLoading = true;
            FillNodes();
            FillLinks();
            FillProfileList();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Joins the names with commas, selects them all so typing replaces them, and leaves the box
    /// untouched when there are none.
    /// </summary>
    private void FillProfileList()
    {
        List<string> names = profileView.GetEnabledProfileNames();
        if (names.Count > 0)
        {
            string joined = names[0];
            for (int i = 1; i < names.Count; i++)
            {
                joined = joined + "," + names[i];
            }
            txtList.Text = joined;
            txtList.SelectAll();
            txtList.Focus();
        }
    }

    private void FillLinks()
    {
        List<int> layerIndices = formMain.MapPanel.method_141();
        List<string> names = GetElementNames(layerIndices);
        if (names.Count > 0)
        {
            // Sorted with the default string comparer. Names that appear in more than one list are
            // kept as duplicates.
            names.Sort();
            cmbLink.items.AddTexts(names.ToArray());
            cmbLink.SelectedIndex(0);
            names.Clear();
        }
    }

    private void FillNodes()
    {
        List<int> layerIndices = formMain.MapPanel.method_138();
        List<string> names = GetElementNames(layerIndices);
        if (names.Count > 0)
        {
            names.Sort();
            cmbNode.items.AddTexts(names.ToArray());
            cmbNode.SelectedIndex(0);
            names.Clear();
        }
    }

    /// <summary>
    /// Maps each layer index through AdjustTypeIndex to an index into project.Lists and collects
    /// the keys of every list in order.
    /// </summary>
    private List<string> GetElementNames(List<int> layerIndices)
    {
        PCSWMM.TBaseProject project = formMain.GetActiveProject();
        List<string> names = new List<string>();
        foreach (int layerIndex in layerIndices)
        {
            int listIndex = formMain.AdjustTypeIndex(layerIndex);
            foreach (string text in project.Lists[listIndex].Keys)
            {
                names.Add(text);
            }
        }
        return names;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Replaces the current selection in txtList with the chosen name, adding commas around it as
    /// needed and trimming a trailing comma. For example, "A,B" with the caret at 3 and "C" chosen
    /// gives ",C,", then "A,B,C,", trimmed to "A,B,C".
    /// </summary>
    private void cmbNode_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (isLoading)
        {
            return;
        }
        string insert = "";
        string listText = txtList.Text;
        int selectionStart = txtList.SelectionStart;
        int selectionLength = txtList.SelectionLength;
        // A leading comma is added only when the caret is not at the start and no comma lies at or
        // after it.
        if (selectionStart != 0 && listText.IndexOf(",", selectionStart) < 0)
        {
            insert = ",";
        }
        insert += cmbNode.Text;
        // A trailing comma is added when the text ends within one character after the selection,
        // or when no comma follows that point.
        if (listText.Length < selectionStart + 1 + selectionLength || listText.IndexOf(",", selectionStart + 1 + selectionLength) < 0)
        {
            insert += ",";
        }
        listText = listText.Substring(0, selectionStart) + insert + listText.Substring(selectionStart + selectionLength);
        if (listText.EndsWith(","))
        {
            listText = listText.Substring(0, listText.Length - 1);
        }
        txtList.Text = listText;
        txtList.SelectionStart = listText.Length + insert.Length;
        txtList.Focus();
    }

    private void cmbLink_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Skips the insert while the lists are being filled, because setting SelectedIndex = 0 in
        // FillLinks raises this event. cmbNode_SelectedIndexChanged has the same check.
        if (isLoading)
        {
            return;
        }
        // Same insertion logic as cmbNode_SelectedIndexChanged, using cmbLink's text.
        string insert = "";
        string listText = txtList.Text;
        int selectionStart = txtList.SelectionStart;
        int selectionLength = txtList.SelectionLength;
        if (selectionStart != 0 && listText.IndexOf(",", selectionStart) < 0)
        {
            insert = ",";
        }
        insert += cmbLink.Text;
        if (listText.Length < selectionStart + 1 + selectionLength || listText.IndexOf(",", selectionStart + 1 + selectionLength) < 0)
        {
            insert += ",";
        }
        listText = listText.Substring(0, selectionStart) + insert + listText.Substring(selectionStart + selectionLength);
        if (listText.EndsWith(","))
        {
            listText = listText.Substring(0, listText.Length - 1);
        }
        txtList.Text = listText;
        txtList.SelectionStart = listText.Length + insert.Length;
        txtList.Focus();
    }

    private void btnOptions_Click(object sender, EventArgs e)
    {
        // Opens the options dialog modally and disposes it once it closes.
        frmDHGLOptions value = new frmDHGLOptions(formMain);
        value.ShowDialog();
        value.Dispose();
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
    /// Sets the starting layout. AcceptButton and CancelButton tie Enter to Find and Escape to
    /// Cancel, and the positions given here are later adjusted by AlignComboBoxes and
    /// FitWidthToLabel.
    /// </summary>
    private void InitializeComponent()
    {
        btnFind = new NButton();
        btnCancel = new NButton();
        label1 = new Label();
        lblNodes = new Label();
        txtList = new CaptionTextBox();
        cmbNode = new ItemGridControl();
        cmbLink = new ItemGridControl();
        label2 = new Label();
        btnOptions = new NButton();
        SuspendLayout();
        btnFind.Location = new Point(200, 144);
        btnFind.Name = "btnFind";
        btnFind.Size = new Size(75, 23);
        btnFind.TabIndex = 5;
        btnFind.Text = "Find";
        btnFind.Click += new EventHandler(btnFind_Click);
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(281, 144);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 6;
        btnCancel.Text = "Cancel";
        btnCancel.Click += new EventHandler(btnCancel_Click);
        label1.AutoSize = true;
        label1.Location = new Point(29, 22);
        label1.Name = "label1";
        label1.Size = new Size(243, 26);
        label1.TabIndex = 1;
        label1.Text = "Enter two or more defining entities (nodes or links),\r\nseparate by commas:";
        lblNodes.AutoSize = true;
        lblNodes.Location = new Point(29, 89);
        lblNodes.Name = "lblNodes";
        lblNodes.Size = new Size(85, 13);
        lblNodes.TabIndex = 3;
        lblNodes.Text = "Available nodes:";
        txtList.Location = new Point(32, 51);
        txtList.Name = "txtList";
        txtList.Size = new Size(299, 18);
        txtList.TabIndex = 1;
        cmbNode.Caption(null);
        cmbNode.PopupWidth(188);
        cmbNode.IsActive(true);
        cmbNode.Location = new Point(143, 87);
        cmbNode.Name = "cmbNode";
        cmbNode.Size = new Size(188, 19);
        cmbNode.TabIndex = 2;
        cmbNode.SelectedIndexChanged(new EventHandler(cmbNode_SelectedIndexChanged));
        cmbLink.Caption(null);
        cmbLink.PopupWidth(188);
        cmbLink.IsActive(true);
        cmbLink.Location = new Point(143, 115);
        cmbLink.Name = "cmbLink";
        cmbLink.Size = new Size(188, 19);
        cmbLink.TabIndex = 3;
        cmbLink.SelectedIndexChanged(new EventHandler(cmbLink_SelectedIndexChanged));
        label2.AutoSize = true;
        label2.Location = new Point(29, 117);
        label2.Name = "label2";
        label2.Size = new Size(77, 13);
        label2.TabIndex = 7;
        label2.Text = "Available links:";
        btnOptions.Location = new Point(12, 144);
        btnOptions.Name = "btnOptions";
        btnOptions.Size = new Size(75, 23);
        btnOptions.TabIndex = 4;
        btnOptions.Text = "Options...";
        btnOptions.Click += new EventHandler(btnOptions_Click);
        AcceptButton = btnFind;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(368, 179);
        Controls.Add(btnOptions);
        Controls.Add(cmbLink);
        Controls.Add(label2);
        Controls.Add(txtList);
        Controls.Add(cmbNode);
        Controls.Add(btnCancel);
        Controls.Add(label1);
        Controls.Add(lblNodes);
        Controls.Add(btnFind);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormChooseProfile";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Choose Pathway/Profile";
        ResumeLayout(false);
        PerformLayout();
    }
}
