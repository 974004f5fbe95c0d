/*
 * Dialog that edits the burnDistance value of the WatershedDelineator held in WidthSettings. The
 * constructor localizes the controls and lays them out, Load copies the current value into the
 * text box, and OK parses the typed text back into it before closing. Cancel closes without
 * writing anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

using System.Drawing.Printing;


public class FormStreamWidth : Form
{
    /// <summary>
    /// The caller must set this before the form loads, because Load and OK read and write its
    /// burnDistance without a null check.
    /// </summary>
    internal WatershedDelineator WidthSettings;
    private IContainer components;
    private NButton btnCancel;
    private CaptionTextBox txtStreamWidth;
    private NButton btnOK;
    private System.Windows.Forms.Label lbl1;
    private System.Windows.Forms.Label lblUnits;

    public FormStreamWidth()
    {
        InitializeComponent();

        AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, new Action<Form>(FormMain.ApplyDialogTheme));
        FormMain fm = AppContext.MainForm;
        this.lbl1.Text = Localizer2.GetLocalizedString("8855") + AppConstants.ColonSeparator();
        // Keys go through HandleDecimalKeyPress as they are typed, so OK parses only the text that
        // handler lets through.
        this.txtStreamWidth.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        // A project whose UnitSystem is 0 gets CancelLabel as the unit caption; when there is no
        // project, or it uses any other unit system, the caption is ApplyLabel.
        if (fm.GetProject() != null && (int)fm.GetProject().UnitSystem == 0)
        {
            this.lblUnits.Text = AppConstants.CancelLabel;
        }
        else
        {
            this.lblUnits.Text = AppConstants.ApplyLabel;
        }
        this.btnOK.Text = Localizer2.GetLocalizedString("1163");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");

        Load += new EventHandler(FormStreamWidth_Load);
        btnCancel.Click += new EventHandler(this.btnCancel_Click);
        btnOK.Click += new EventHandler(this.btnOK_Click);
        
        //Position Controls

        int position = this.lbl1.Bounds.Right + 6;
        // Controls are chained left to right, each 6 pixels after the previous right edge, and the
        // form width repeats lbl1's left margin on the right. With the designer sizes, lbl1 ends
        // at 63, the box spans 69 to 169, and the units label runs from 175 to 210, so the width
        // is 210 + 28 = 238.
        this.txtStreamWidth.Location = new Point(position, this.txtStreamWidth.Location.Y);
        position = this.txtStreamWidth.Bounds.Right + 6;
        this.lblUnits.Location = new Point(position, this.lblUnits.Location.Y);
        position = this.lblUnits.Bounds.Right + this.lbl1.Location.X;
        this.ClientSize = new Size(position, this.btnCancel.Bounds.Bottom + 12);
        // Centres the two buttons and their 6 pixel gap: (238 - 60 - 60 - 6) / 2 = 56 puts OK at
        // 56 and Cancel at 56 + 60 + 6 = 122.
        position = (position - this.btnCancel.Width - this.btnOK.Width - 6) / 2;
        this.btnOK.Location = new Point(position, this.btnOK.Location.Y);
        position = position + this.btnOK.Width + 6;
        this.btnCancel.Location = new Point(position, this.btnCancel.Location.Y);
    }

    #region Event Handlers

    private void FormStreamWidth_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;

        this.txtStreamWidth.Text = this.WidthSettings.burnDistance.ToString();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        // An empty box shows a message, puts focus back in the box and keeps the dialog open, so
        // burnDistance changes only when some text is present.
        if (string.IsNullOrEmpty(this.txtStreamWidth.Text))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("450"), MessageBoxIcon.Hand);
            this.txtStreamWidth.Focus();
            return;
        }
        this.WidthSettings.burnDistance = AppHelpers.ParseDoubleOrZero(this.txtStreamWidth.Text);
        this.Close();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    #endregion
    #region Windows Form Designer generated code

    /// <summary>
    /// Description for Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnCancel = new NButton();
        this.txtStreamWidth = new CaptionTextBox();
        this.btnOK = new NButton();
        this.lbl1 = new System.Windows.Forms.Label();
        this.lblUnits = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(199, 67);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(60, 23);
        this.btnCancel.TabIndex = 7;
        this.btnCancel.Text = "&Cancel";
        // 
        // txtStreamWidth
        // 
        this.txtStreamWidth.Caption = null;
        this.txtStreamWidth.SetPasteFilterEnabled(false);
        this.txtStreamWidth.Location = new Point(69, 27);
        this.txtStreamWidth.Name = "txtStreamWidth";
        this.txtStreamWidth.Size = new Size(100, 18);
        this.txtStreamWidth.TabIndex = 5;
        // 
        // btnOK
        // 
        this.btnOK.Location = new Point(133, 67);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(60, 23);
        this.btnOK.TabIndex = 6;
        this.btnOK.Text = "&OK";
        // 
        // lbl1
        // 
        this.lbl1.AutoSize = true;
        this.lbl1.Location = new Point(28, 28);
        this.lbl1.Name = "lbl1";
        this.lbl1.Size = new Size(35, 13);
        this.lbl1.TabIndex = 4;
        this.lbl1.Text = "Name";
        // 
        // lblUnits
        // 
        this.lblUnits.AutoSize = true;
        this.lblUnits.Location = new Point(196, 28);
        this.lblUnits.Name = "lblUnits";
        this.lblUnits.Size = new Size(35, 13);
        this.lblUnits.TabIndex = 8;
        this.lblUnits.Text = "Name";
        // 
        // FormStreamWidth
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(430, 154);
        this.Controls.Add(this.lblUnits);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.txtStreamWidth);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.lbl1);
        this.Name = "FormStreamWidth";
        this.Text = "FormStreamWidth";
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion

}
