/*
 * Dialog that edits three strings, Category, Function and Location, checked against the owning
 * FormDSSTable. The caller sets the internal fields before showing it, and Load copies them into
 * the text boxes. OK validates each box, stores the trimmed text back into the fields and closes.
 * FormClosing turns the accepted flag into the DialogResult, so the fields hold new values only
 * after OK. The constructor localizes the captions, then moves labels and widens the form so
 * longer translated text still fits.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class FormDSSOptions : Form
{
	internal string Category;

	internal string Function;

	internal string Location;

	private FormDSSTable ownerTable;

	private bool accepted;

	private IContainer components;

	private Label lblCategory;

	private Label lblLocation;

	private Label lblFunction;

	private NButton btnOK;

	private NButton btnCancel;

	private CaptionTextBox txtCategory;

	private CaptionTextBox txtFunction;

	private CaptionTextBox txtLocation;

	private Label lblNotes;

	public FormDSSOptions(FormDSSTable table)
	{
		accepted = false;
		ownerTable = table;
		base.Owner = table;
		InitializeComponent();
		lblCategory.Text = Localizer2.GetLocalizedString("3863") + AppConstants.ColonSeparator();
		lblLocation.Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator();
		lblFunction.Text = Localizer2.GetLocalizedString("4043") + AppConstants.ColonSeparator();
		btnOK.Text = Localizer2.GetLocalizedString("66");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		Text = Localizer2.GetLocalizedString("5442");
		lblNotes.Text = Localizer2.GetLocalizedString("5443");
		FormMain.ApplyFormStyle(this);
		// With the designer sizes, the Location label ends at 53 + 51 + 6 = 110, short of its box
		// at 111, so nothing moves. Any overlap right-aligns all three labels 6 px before their
		// boxes.
		int num = lblLocation.Location.X + lblLocation.Width + 6;
		if (num > txtLocation.Location.X)
		{
			num -= txtLocation.Location.X;
			lblLocation.Location = new Point(lblLocation.Location.X - num, lblLocation.Location.Y);
			num = txtFunction.Location.X - 6 - lblFunction.Width;
			lblFunction.Location = new Point(num, lblFunction.Location.Y);
			num = txtCategory.Location.X - 6 - lblCategory.Width;
			lblCategory.Location = new Point(num, lblCategory.Location.Y);
		}
		// For a required width of 481 px, OK goes to (481 - 75 - 6 - 75) / 2 = 162 and Cancel to
		// 243, which centres the buttons.
		num = lblNotes.Bounds.Right + 12;
		if (num > base.ClientSize.Width)
		{
			base.ClientSize = new Size(num, base.ClientSize.Height);
			num = (num - btnOK.Width - 6 - btnCancel.Width) / 2;
			btnOK.Location = new Point(num, btnOK.Location.Y);
			num = num + btnOK.Width + 6;
			btnCancel.Location = new Point(num, btnCancel.Location.Y);
		}
	}

	private void FormDSSOptions_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		txtCategory.Text = Category;
		txtFunction.Text = Function;
		txtLocation.Text = Location;
		btnOK.Click += btnOK_Click;
		btnCancel.Click += btnCancel_Click;
		FormClosing += FormDSSOptions_FormClosing;
	}

	private void FormDSSOptions_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Closing with Cancel, Escape or the title bar gives Cancel, because only OK sets
		// accepted.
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

	private void btnOK_Click(object sender, EventArgs e)
	{
		if (!ValidateFormat(txtCategory))
		{
			return;
		}
		if (!ValidateFormat(txtFunction))
		{
			return;
		}
		if (!ValidateFormat(txtLocation))
		{
			return;
		}
		Category = txtCategory.Text.Trim();
		Function = txtFunction.Text.Trim();
		Location = txtLocation.Text.Trim();
		accepted = true;
		Close();
	}

	private bool ValidateFormat(NTextBox textBox)
	{
		string text = textBox.Text;
		if (string.IsNullOrEmpty(text))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5444"), MessageBoxIcon.Hand);
			textBox.Focus();
			return false;
		}
		if (!ownerTable.IsValidFormat(text))
		{
			// The rejected text is shown after a blank line and left selected so it can be
			// retyped.
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5445") + "\r\n\r\n" + text, MessageBoxIcon.Hand);
			textBox.Focus();
			textBox.SelectAll();
			return false;
		}
		return true;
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
		this.lblCategory = new System.Windows.Forms.Label();
		this.lblLocation = new System.Windows.Forms.Label();
		this.lblFunction = new System.Windows.Forms.Label();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.txtCategory = new CaptionTextBox();
		this.txtFunction = new CaptionTextBox();
		this.txtLocation = new CaptionTextBox();
		this.lblNotes = new System.Windows.Forms.Label();
		base.SuspendLayout();
		this.lblCategory.AutoSize = true;
		this.lblCategory.Location = new System.Drawing.Point(53, 69);
		this.lblCategory.Name = "lblCategory";
		this.lblCategory.Size = new System.Drawing.Size(52, 13);
		this.lblCategory.TabIndex = 0;
		this.lblCategory.Text = "Category:";
		this.lblLocation.AutoSize = true;
		this.lblLocation.Location = new System.Drawing.Point(53, 133);
		this.lblLocation.Name = "lblLocation";
		this.lblLocation.Size = new System.Drawing.Size(51, 13);
		this.lblLocation.TabIndex = 1;
		this.lblLocation.Text = "Location:";
		this.lblFunction.AutoSize = true;
		this.lblFunction.Location = new System.Drawing.Point(53, 101);
		this.lblFunction.Name = "lblFunction";
		this.lblFunction.Size = new System.Drawing.Size(51, 13);
		this.lblFunction.TabIndex = 2;
		this.lblFunction.Text = "Function:";
		this.btnOK.Location = new System.Drawing.Point(112, 172);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 4;
		this.btnOK.Text = "OK";
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(193, 172);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 5;
		this.btnCancel.Text = "Cancel";
		this.txtCategory.Location = new System.Drawing.Point(111, 67);
		this.txtCategory.Name = "txtCategory";
		this.txtCategory.Size = new System.Drawing.Size(210, 18);
		this.txtCategory.TabIndex = 1;
		this.txtFunction.Location = new System.Drawing.Point(110, 99);
		this.txtFunction.Name = "txtFunction";
		this.txtFunction.Size = new System.Drawing.Size(210, 18);
		this.txtFunction.TabIndex = 2;
		this.txtLocation.Location = new System.Drawing.Point(111, 131);
		this.txtLocation.Name = "txtLocation";
		this.txtLocation.Size = new System.Drawing.Size(210, 18);
		this.txtLocation.TabIndex = 3;
		this.lblNotes.AutoSize = true;
		this.lblNotes.Location = new System.Drawing.Point(25, 19);
		this.lblNotes.Name = "lblNotes";
		this.lblNotes.Size = new System.Drawing.Size(65, 13);
		this.lblNotes.TabIndex = 8;
		this.lblNotes.Text = "place holder\r\n";
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(381, 207);
		base.Controls.Add(this.lblNotes);
		base.Controls.Add(this.txtLocation);
		base.Controls.Add(this.txtFunction);
		base.Controls.Add(this.txtCategory);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.lblFunction);
		base.Controls.Add(this.lblLocation);
		base.Controls.Add(this.lblCategory);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormDSSOptions";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		base.Load += new System.EventHandler(FormDSSOptions_Load);
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
