/*
 * Shows a popup listing table columns with checkboxes and, on Insert, builds a text block from the
 * checked columns for the caller to read. Each checked column becomes a "{name}" placeholder,
 * optionally prefixed with an acronym of its caption and followed by its raw format string. The
 * entries are joined with CRLF. The constructor fills the list, applies theme and localized texts,
 * and wires the handlers. The caller reads InsertConfirmed and InsertedText once the popup closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.Data.XmlSchema;

public class InsertExpression : MyPopup
{

    /// <summary>
    /// Static, so the Units and Acronym choices outlive the popup and preset the checkboxes of the
    /// next instance created in the same process; the CheckedChanged handlers write them back.
    /// </summary>
    private static bool showUnits;
    private static bool useAcronym;

    /// <summary>
    /// Kept in the same order as the lstAttributes items, so btnInsert_Click can map item index i
    /// straight to columns[i].
    /// </summary>
    private List<ColumnInfo2> columns;

    /// <summary>
    /// Result fields read by the caller after ClosePopup; InsertConfirmed becomes true only at the
    /// end of btnInsert_Click, and btnClose_Click resets it to false.
    /// </summary>
    internal bool InsertConfirmed;
    internal string InsertedText;


    private IContainer components;
    private ThemedListBox lstAttributes;
    private NButton btnClose;
    private NButton btnInsert;
    private NCheckBox chkAcronym;
    private NCheckBox chkShowLabelUnits;


    public InsertExpression(List<ColumnInfo2> columnList, NPopup ownerPopup)
    {
        this.HideTitleBar();

        columns = columnList;
        popup = ownerPopup;
        InsertConfirmed = false;
        this.InitializeComponent_1();
        // These localized texts replace the placeholder texts set in InitializeComponent_1, such
        // as "&Revert" on the insert button.
        chkShowLabelUnits.Text = Localizer2.GetLocalizedString("3191");
        chkAcronym.Text = Localizer2.GetLocalizedString("7984");
        btnInsert.Text = Localizer2.GetLocalizedString("1971");
        btnClose.Text = Localizer2.GetLocalizedString("168");

        chkShowLabelUnits.Enabled = true;

        // Fits the popup to the close button plus a 9-pixel margin; at the designer positions that
        // is 158+75+9 by 298+23+9, i.e. 242 by 330.
        this.Size = new Size(btnClose.Bounds.Right + 9, btnClose.Bounds.Bottom + 9);

        NUIManager.ApplyPalette(this);

        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        FormMain.ApplyControlStyle(this);
        AppHelpers.ResizeCheckAndRadioButtons(this);



        NListBoxItem item;

        for (int i = 0; i < columnList.Count; i++)
        {
            // Each item carries its ColumnInfo2 and shows the caption, one per column in list
            // order.
            item = new NListBoxItem(columnList[i]);
            item.Text = columnList[i].caption;
            this.lstAttributes.Items.Add(item);
        }

        lstAttributes.SelectionMode = SelectionMode.One;
        lstAttributes.ShowFocusRect = false;
        lstAttributes.MouseDoubleClick += new MouseEventHandler(this.lstAttributes_MouseDoubleClick);
        this.btnClose.Click += new EventHandler(this.btnClose_Click);
        this.btnInsert.Click += new EventHandler(this.btnInsert_Click);

        // The saved static choices are applied before the CheckedChanged handlers are attached, so
        // this initial assignment does not run them.
        chkAcronym.Checked = useAcronym;
        chkShowLabelUnits.Checked = showUnits;

        chkAcronym.CheckedChanged += new EventHandler(this.chkAcronym_CheckedChanged);
        chkShowLabelUnits.CheckedChanged += new EventHandler(this.chkShowLabelUnits_CheckedChanged);

    }

    private void chkShowLabelUnits_CheckedChanged(object sender, EventArgs e)
    {
        InsertExpression.showUnits = this.chkShowLabelUnits.Checked;
    }

    private void chkAcronym_CheckedChanged(object sender, EventArgs e)
    {
        InsertExpression.useAcronym = this.chkAcronym.Checked;
    }




    private void btnInsert_Click(object sender, System.EventArgs e)
    {

        // Insert needs a selected item, but the text is built from the checked items, not the
        // selection; if nothing is checked, InsertedText is empty while InsertConfirmed still
        // becomes true.
        if (lstAttributes.SelectedItem == null) return;

        ColumnInfo2 column;

        string text = string.Empty;

        string entry;

        for (int i = 0; i < lstAttributes.Items.Count; i++)
        {
            if (lstAttributes.Items[i].Checked)
                {
                column = columns[i];
                entry = "{" + column.name + "}";

                if (chkAcronym.Checked)
                {
                    // With caption "Max Depth 2" and name "depth", the entry becomes
                    // "MD2={depth}".
                    entry = string.Format("{0}={1}",  GetAcronym(column.caption), entry);

                }

                // The format is appended only when non-empty; for example, if GetRawFormat
                // returned "0.00", the entry would become "MD2={depth} 0.00".
                if (chkShowLabelUnits.Checked && !string.IsNullOrEmpty(column.GetRawFormat()))
                {
                    entry += " " + column.GetRawFormat();
                }

                // The first entry has no leading CRLF, so the result never begins with a line
                // break.
                if ( text.Length > 0 )  
                    text += "\r\n" + entry;        
                else
                    text =  entry;
              }
        }

        InsertedText = text;
        InsertConfirmed = true;


        this.ClosePopup();
    }


    /// <summary>
    /// Keeps only uppercase letters and digits in their original order, e.g. "Max Depth 2" gives
    /// "MD2"; a caption with none of these gives an empty acronym.
    /// </summary>
    private string GetAcronym(string caption)
    {
        string result = "";

        char[] ch = caption.ToCharArray();

        for (int i = 0; i < ch.Length; i++)
        {
            if ((char.IsUpper(ch[i]) || (char.IsDigit(ch[i]))))
                result += ch[i].ToString();
        }
        return result;
    }


    private void btnClose_Click(object sender, System.EventArgs e)
    {
        InsertConfirmed = false;
        this.ClosePopup();
    }

    private void lstAttributes_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Double-click goes through the same path as the Insert button, so the selection and
        // checkbox rules above apply.
        this.btnInsert_Click(null, null);
    }



    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent_1()
    {
        this.lstAttributes = new ThemedListBox();
        this.btnClose = new NButton();
        this.btnInsert = new NButton();
        this.chkAcronym = new NCheckBox();
        this.chkShowLabelUnits = new NCheckBox();
        this.SuspendLayout();
        // 
        // lstAttributes
        // 
        this.lstAttributes.CheckBoxDataMember = "";
        // Checkboxes are what decide which columns end up in the inserted text.
        this.lstAttributes.CheckBoxes = true;
        this.lstAttributes.IntegralHeight = false;
        this.lstAttributes.Location = new System.Drawing.Point(3, 3);
        this.lstAttributes.Name = "lstAttributes";
        this.lstAttributes.ShowFocusRect = true;
        this.lstAttributes.Size = new System.Drawing.Size(230, 264);
        this.lstAttributes.TabIndex = 16;
        this.lstAttributes.TabStop = false;
        // 
        // btnClose
        // 
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(158, 298);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 35;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        // 
        // btnInsert
        // 
        this.btnInsert.Location = new System.Drawing.Point(77, 298);
        this.btnInsert.Name = "btnInsert";
        this.btnInsert.Size = new System.Drawing.Size(75, 23);
        this.btnInsert.TabIndex = 34;
        this.btnInsert.Text = "&Revert";
        this.btnInsert.UseVisualStyleBackColor = false;
        // 
        // chkAcronym
        // 
        this.chkAcronym.ButtonProperties.BorderOffset = 2;
        this.chkAcronym.Location = new System.Drawing.Point(1, 273);
        this.chkAcronym.Name = "chkAcronym";
        this.chkAcronym.Size = new System.Drawing.Size(104, 19);
        this.chkAcronym.TabIndex = 36;
        this.chkAcronym.Tag = "";
        this.chkAcronym.Text = "Acronym";
        // 
        // chkShowLabelUnits
        // 
        this.chkShowLabelUnits.ButtonProperties.BorderOffset = 2;
        this.chkShowLabelUnits.Location = new System.Drawing.Point(123, 273);
        this.chkShowLabelUnits.Name = "chkShowLabelUnits";
        this.chkShowLabelUnits.Size = new System.Drawing.Size(82, 19);
        this.chkShowLabelUnits.TabIndex = 37;
        this.chkShowLabelUnits.Tag = "";
        this.chkShowLabelUnits.Text = "Units";
        // 
        // InsertExpression
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.chkAcronym);
        this.Controls.Add(this.chkShowLabelUnits);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.btnInsert);
        this.Controls.Add(this.lstAttributes);
        this.Name = "InsertExpression";
        // This designer size is replaced in the constructor by the size computed from btnClose's
        // bounds.
        this.Size = new System.Drawing.Size(338, 388);
        this.ResumeLayout(false);

    }




}
