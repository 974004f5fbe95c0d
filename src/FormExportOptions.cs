/*
 * Edits the four path-part patterns for FormExportDSS. The caller sets the part*Value fields
 * before ShowDialog, and Load copies them into the text boxes. OK validates each box through the
 * owner's IsValidPath, then stores the trimmed text back into the fields and sets accepted.
 * FormClosing maps accepted to DialogResult.OK or Cancel, so the caller should read the fields
 * only after OK.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

public class FormExportOptions : Form
{
	internal string partAValue;

	internal string partBValue;

	internal string partCValue;

	internal string partFValue;

	private FormExportDSS exportForm;

	private bool accepted;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.Label lblNotes;

	private CaptionTextBox txtCC;

	private CaptionTextBox txtCB;

	private CaptionTextBox txtCA;

	private NButton btnCancel;

	private NButton btnOK;

	private System.Windows.Forms.Label label3;

	private System.Windows.Forms.Label label2;

	private System.Windows.Forms.Label label1;

	private CaptionTextBox txtCF;

	private System.Windows.Forms.Label label5;

	public FormExportOptions(FormExportDSS owner)
	{
		this.accepted = false;
		this.exportForm = owner;
		base.Owner = owner;
		this.InitializeComponent();
		this.btnCancel.Text = Localizer2.GetLocalizedString("32");
		this.btnOK.Text = Localizer2.GetLocalizedString("66");
		this.label3.Text = Localizer2.GetLocalizedString("5459");
		this.label2.Text = Localizer2.GetLocalizedString("5460");
		this.label1.Text = Localizer2.GetLocalizedString("5461");
		this.label5.Text = Localizer2.GetLocalizedString("5462");
		FormMain.ApplyFormStyle(this);
	}

	private void FormExportOptions_Load(object sender, EventArgs e)
	{
		base.Text = Localizer2.GetLocalizedString("5463");
		this.lblNotes.Text = Localizer2.GetLocalizedString("5464");
		// When the notes label runs past the right edge, the client area is widened and OK and
		// Cancel are centred with a 6-pixel gap. For example, a label ending at 400 gives a width
		// of 412 and OK at (412 - 75 - 6 - 75) / 2 = 128, with Cancel at 209.
		int num = this.lblNotes.Bounds.Right + 12;
		if (num > base.ClientSize.Width)
		{
			base.ClientSize = new System.Drawing.Size(num, base.ClientSize.Height);
			num = (num - this.btnOK.Width - 6 - this.btnCancel.Width) / 2;
			this.btnOK.Location = new Point(num, this.btnOK.Location.Y);
			num = num + this.btnOK.Width + 6;
			this.btnCancel.Location = new Point(num, this.btnCancel.Location.Y);
		}
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		this.txtCA.Text = this.partAValue;
		this.txtCB.Text = this.partBValue;
		this.txtCC.Text = this.partCValue;
		this.txtCF.Text = this.partFValue;
		this.btnOK.Click += new EventHandler(this.btnOK_Click);
		this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
		base.FormClosing += new FormClosingEventHandler(this.FormExportOptions_FormClosing);
	}

	private void FormExportOptions_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (this.accepted)
		{
			base.DialogResult = DialogResult.OK;
			return;
		}
		base.DialogResult = DialogResult.Cancel;
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		this.Close();
	}

	/// <summary>
	/// Validation stops at the first failing box, so the fields stay unchanged unless all four
	/// boxes pass.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		if (!this.ValidatePattern(this.txtCA))
		{
			return;
		}
		if (!this.ValidatePattern(this.txtCB))
		{
			return;
		}
		if (!this.ValidatePattern(this.txtCC))
		{
			return;
		}
		if (!this.ValidatePattern(this.txtCF))
		{
			return;
		}
		this.partAValue = this.txtCA.Text.Trim();
		this.partBValue = this.txtCB.Text.Trim();
		this.partCValue = this.txtCC.Text.Trim();
		this.partFValue = this.txtCF.Text.Trim();
		this.accepted = true;
		this.Close();
	}

	private bool ValidatePattern(NTextBox textBox)
	{
		string text = textBox.Text;
		// Whitespace-only text passes this check, but IsValidPath trims it and rejects it as
		// blank.
		if (string.IsNullOrEmpty(text))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5444"), MessageBoxIcon.Hand);
			textBox.Focus();
			return false;
		}
		if (!this.exportForm.IsValidPath(text))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5445") + "\r\n\r\n" + text, MessageBoxIcon.Hand);
			textBox.Focus();
			textBox.SelectAll();
			return false;
		}
		return true;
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
		this.lblNotes = new System.Windows.Forms.Label();
		this.txtCC = new CaptionTextBox();
		this.txtCB = new CaptionTextBox();
		this.txtCA = new CaptionTextBox();
		this.btnCancel = new NButton();
		this.btnOK = new NButton();
		this.label3 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.label1 = new System.Windows.Forms.Label();
		this.txtCF = new CaptionTextBox();
		this.label5 = new System.Windows.Forms.Label();
		base.SuspendLayout();
		this.lblNotes.AutoSize = true;
		this.lblNotes.Location = new System.Drawing.Point(25, 19);
		this.lblNotes.Name = "lblNotes";
		this.lblNotes.Size = new System.Drawing.Size(65, 13);
		this.lblNotes.TabIndex = 17;
		this.lblNotes.Text = "place holder";
		this.txtCC.Location = new System.Drawing.Point(109, 127);
		this.txtCC.Name = "txtCC";
		this.txtCC.Size = new System.Drawing.Size(210, 18);
		this.txtCC.TabIndex = 3;
		this.txtCB.Location = new System.Drawing.Point(108, 97);
		this.txtCB.Name = "txtCB";
		this.txtCB.Size = new System.Drawing.Size(210, 18);
		this.txtCB.TabIndex = 2;
		this.txtCA.Location = new System.Drawing.Point(109, 67);
		this.txtCA.Name = "txtCA";
		this.txtCA.Size = new System.Drawing.Size(210, 18);
		this.txtCA.TabIndex = 1;
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(190, 183);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 16;
		this.btnCancel.Text = "Cancel";
		this.btnOK.Location = new System.Drawing.Point(109, 183);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 5;
		this.btnOK.Text = "OK";
		this.label3.AutoSize = true;
		this.label3.Location = new System.Drawing.Point(45, 99);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(39, 13);
		this.label3.TabIndex = 12;
		this.label3.Text = "Part B:";
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(45, 129);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(39, 13);
		this.label2.TabIndex = 11;
		this.label2.Text = "Part C:";
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(45, 69);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(39, 13);
		this.label1.TabIndex = 9;
		this.label1.Text = "Part A:";
		this.txtCF.Location = new System.Drawing.Point(109, 157);
		this.txtCF.Name = "txtCF";
		this.txtCF.Size = new System.Drawing.Size(210, 18);
		this.txtCF.TabIndex = 4;
		this.label5.AutoSize = true;
		this.label5.Location = new System.Drawing.Point(46, 159);
		this.label5.Name = "label5";
		this.label5.Size = new System.Drawing.Size(38, 13);
		this.label5.TabIndex = 19;
		this.label5.Text = "Part F:";
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(375, 218);
		base.Controls.Add(this.txtCF);
		base.Controls.Add(this.label5);
		base.Controls.Add(this.lblNotes);
		base.Controls.Add(this.txtCC);
		base.Controls.Add(this.txtCB);
		base.Controls.Add(this.txtCA);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.label3);
		base.Controls.Add(this.label2);
		base.Controls.Add(this.label1);
		base.FormBorderStyle = FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormExportOptions";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		base.Load += new EventHandler(this.FormExportOptions_Load);
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
