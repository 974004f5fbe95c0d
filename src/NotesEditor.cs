/*
 * Popup editor for a note's text and author. The constructor runs the designer setup and then
 * builds both text boxes in code, localizes captions, pre-fills the author and adjusts the layout.
 * After the popup closes, callers read NotesText and AuthorName and check SaveRequested, which
 * only the Save button sets. The author is stored under "General"/"Notes Author"; loading falls
 * back to FormMain.userDisplayName when the stored value is blank.
 */
using Nevron.GraphicsCore;
using Nevron.Presentation.MessageBoxes;
using Nevron.UI;
using Nevron.UI.Resources;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using Nevron.UI.WinForm.Editors;
using PCSWMM;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class NotesEditor : MyPopup
{
    private const string AuthorSettingKey = "Notes Author";

    /// <summary>
    /// Applied to the notes box only when HideAuthor is set to true.
    /// </summary>
    internal const int MaxNotesLength = 254;

    /// <summary>
    /// Stays false when the popup is closed with Close.
    /// </summary>
    internal bool SaveRequested;

    private bool hideAuthor;

    private CaptionTextBox txtNotes;

    private CaptionTextBox txtAuthor;

    private IContainer components;

    private NButton btnClose;

    private NButton btnSave;

    private NUIPanel pnlOut;

    private Label lblAuthor;

    private NUIPanel pnlAuthor;

    /// <summary>
    /// The getter drops empty lines and ends each kept line with a newline, so lines "a", "", "b"
    /// become "a", newline, "b", newline. The setter assigns the raw text.
    /// </summary>
    internal string NotesText
    {
        get
        {
            if (this.txtNotes.Lines != null && this.txtNotes.Lines.Length != 0)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                for (int i = 0; i < this.txtNotes.Lines.Length; i++)
                {
                    if (!string.IsNullOrEmpty(this.txtNotes.Lines[i]))
                    {
                        stringBuilder.AppendLine(this.txtNotes.Lines[i]);
                    }
                }
                return stringBuilder.ToString();
            }
            return string.Empty;
        }
        set
        {
            this.txtNotes.Text = value;
        }
    }

    internal bool HideAuthor
    {
        get
        {
            return this.hideAuthor;
        }
        // Setting true caps the text at 254 characters and hides the author label and panel.
        // Setting false only stores the flag; it does not restore visibility or the length limit.
        set
        {
            this.hideAuthor = value;
            if (this.hideAuthor)
            {
                this.txtNotes.MaxLength = MaxNotesLength;
                Label label = this.lblAuthor;
                this.pnlAuthor.Visible = false;
                label.Visible = false;
            }
        }
    }

    /// <summary>
    /// Trims the entered name; a blank name falls back to the user display name.
    /// </summary>
    internal string AuthorName
    {
        get
        {
            string text = this.txtAuthor.Text;
            if (text != null)
            {
                text = text.Trim();
            }
            if (string.IsNullOrEmpty(text))
            {
                text = FormMain.userDisplayName;
            }
            return text;
        }
        set
        {
            this.txtAuthor.Text = value;
        }
    }

    public NotesEditor()
    {
        base.HelpIndex = 205;
        // Created before the designer setup because that setup does not include it; it is added to
        // pnlOut later.
        this.txtNotes = new CaptionTextBox();
        this.SaveRequested = false;
        this.InitializeComponent_1();
        // Localized captions replace the designer texts.
        this.btnClose.Text = Localizer2.GetLocalizedString("32");
        this.btnSave.Text = Localizer2.GetLocalizedString("1163");
        this.txtNotes.Location = new System.Drawing.Point(3, 27);
        this.txtNotes.Multiline = true;
        this.txtNotes.Name = "txtNotes";
        this.txtNotes.Size = new System.Drawing.Size(383, 117);
        this.txtNotes.TabIndex = 8;
        this.txtNotes.TabStop = false;
        this.txtNotes.SetPasteFilterEnabled(true);
        this.pnlOut.Controls.Add(this.txtNotes);
        this.lblAuthor.Text = Localizer2.GetLocalizedString("8970") + AppConstants.ColonSeparator();
        this.txtAuthor = new CaptionTextBox
        {
            Caption = null
        };
        this.txtAuthor.SetPasteFilterEnabled(false);
        this.txtAuthor.Location = new System.Drawing.Point(3, 3);
        this.txtAuthor.Name = "txtAuthor";
        // Sized from pnlAuthor's size minus this popup's own Location.
        this.txtAuthor.Size = new System.Drawing.Size(this.pnlAuthor.Width - base.Location.X, this.pnlAuthor.Height - base.Location.Y);
        this.txtAuthor.TabIndex = 0;
        this.pnlAuthor.Controls.Add(this.txtAuthor);
        this.pnlAuthor.FillInfo.FillStyle = FillStyle.Solid;
        this.pnlAuthor.FillInfo.Color = this.txtAuthor.BackColor;
        this.txtAuthor.Border.Style = BorderStyle3D.Flat;
        // Pre-filled with the stored author, or the display name when none is stored.
        this.txtAuthor.Text = NotesEditor.LoadAuthor();
        FormMain.ApplyButtonTheme(this);
        this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
        this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
        // The Close button's bounds plus a 9-pixel margin, which gives 395 by 185 at the designer
        // bounds.
        base.Size = new System.Drawing.Size(this.btnClose.Bounds.Right + 9, this.btnClose.Bounds.Bottom + 9);
        base.Load += new System.EventHandler(this.NotesEditor_Load);
        // The notes box fills pnlOut's client area inset by 4 pixels on each side; a 383 by 117
        // area gives 375 by 109 at (4,4). This replaces the location and size set earlier.
        System.Drawing.Rectangle clientRectangle = this.pnlOut.ClientRectangle;
        int num = 4;
        clientRectangle.Inflate(-4, -4);
        this.txtNotes.Bounds = clientRectangle;
        this.txtNotes.Border.Style = BorderStyle3D.Flat;
        this.txtNotes.ScrollBars = ScrollBars.Vertical;
        // Places the author panel 6 pixels right of the auto-sized label and narrows it to end 6
        // pixels before Save. Example: label right at 100 puts the panel at X 106. Its right edge
        // would be 247, past the limit of 224, so its width becomes 118.
        num = this.lblAuthor.Bounds.Right + 6;
        if (this.pnlAuthor.Location.X != num)
        {
            this.pnlAuthor.Location = new System.Drawing.Point(num, this.pnlAuthor.Location.Y);
            num = this.btnSave.Location.X - 6;
            if (this.pnlAuthor.Bounds.Right > num)
            {
                this.pnlAuthor.Width = num - this.pnlAuthor.Location.X;
                this.txtAuthor.Width = this.pnlAuthor.Width - this.txtAuthor.Location.X;
            }
        }
    }

    /// <summary>
    /// A null or empty author is ignored, so a blank entry never clears the stored name.
    /// </summary>
    internal static void SaveAuthor(string author)
    {
        if (string.IsNullOrEmpty(author))
        {
            return;
        }
        AppHelpers.WriteRegistryString(null, "General", AuthorSettingKey, author);
    }

    /// <summary>
    /// Reads with an empty default, trims, and falls back to the display name when blank.
    /// </summary>
    internal static string LoadAuthor()
    {
        string text = AppHelpers.ReadRegistryString(null, "General", AuthorSettingKey, string.Empty);
        if (text != null)
        {
            text = text.Trim();
        }
        if (string.IsNullOrEmpty(text))
        {
            text = FormMain.userDisplayName;
        }
        return text;
    }

    /// <summary>
    /// Applies the palette, focuses the notes box and fills pnlOut with the box's background color
    /// so the inset area matches it.
    /// </summary>
    private void NotesEditor_Load(object sender, System.EventArgs e)
    {
        this.BackColor = NUIManager.Palette.Control;
        NUIManager.ApplyPalette(this);
        base.Refresh();
        this.txtNotes.Focus();
        this.pnlOut.FillInfo.FillStyle = FillStyle.Solid;
        this.pnlOut.FillInfo.Color = this.txtNotes.BackColor;
    }

    private void btnSave_Click(object sender, System.EventArgs e)
    {
        // Save has an effect only when a popup is open.
        if (this.popup != null)
        {
            this.SaveRequested = true;
            base.ClosePopup();
        }
    }

    private void btnClose_Click(object sender, System.EventArgs e)
    {
        base.ClosePopup();
    }

    internal void LimitNoteLength()
    {
        // Replaces any 254-character cap set by HideAuthor.
        this.txtNotes.MaxLength = 327670;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-style layout; the constructor later overrides the texts and the overall size.
    /// </summary>
    private void InitializeComponent_1()
    {
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.btnSave = new Nevron.UI.WinForm.Controls.NButton();
        this.pnlOut = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.lblAuthor = new System.Windows.Forms.Label();
        this.pnlAuthor = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.SuspendLayout();
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(311, 153);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 64;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnSave.Location = new System.Drawing.Point(230, 153);
        this.btnSave.Name = "btnSave";
        this.btnSave.Size = new System.Drawing.Size(75, 23);
        this.btnSave.TabIndex = 63;
        this.btnSave.Text = "Store";
        this.pnlOut.Location = new System.Drawing.Point(3, 30);
        this.pnlOut.Name = "pnlOut";
        this.pnlOut.Padding = new System.Windows.Forms.Padding(4);
        this.pnlOut.Size = new System.Drawing.Size(383, 117);
        this.pnlOut.TabIndex = 66;
        this.pnlOut.UseCustomScrollBars = true;
        this.lblAuthor.AutoSize = true;
        this.lblAuthor.Location = new System.Drawing.Point(3, 158);
        this.lblAuthor.Name = "lblAuthor";
        this.lblAuthor.Size = new System.Drawing.Size(35, 13);
        this.lblAuthor.TabIndex = 0;
        this.lblAuthor.Text = "label1";
        this.pnlAuthor.Location = new System.Drawing.Point(44, 154);
        this.pnlAuthor.Name = "pnlAuthor";
        this.pnlAuthor.Padding = new System.Windows.Forms.Padding(2);
        this.pnlAuthor.Size = new System.Drawing.Size(141, 21);
        this.pnlAuthor.TabIndex = 0;
        this.pnlAuthor.UseCustomScrollBars = true;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.pnlAuthor);
        this.Controls.Add(this.lblAuthor);
        this.Controls.Add(this.pnlOut);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.btnSave);
        this.Name = "NotesEditor";
        this.Size = new System.Drawing.Size(398, 188);
        // Moving each control to index 0 in turn leaves the same front-to-back order they were
        // added in, with pnlAuthor frontmost.
        this.Controls.SetChildIndex(this.btnSave, 0);
        this.Controls.SetChildIndex(this.btnClose, 0);
        this.Controls.SetChildIndex(this.pnlOut, 0);
        this.Controls.SetChildIndex(this.lblAuthor, 0);
        this.Controls.SetChildIndex(this.pnlAuthor, 0);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
