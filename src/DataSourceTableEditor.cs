/*
 * Dialog that creates or edits a FavoritePage's title, description and colour. Load copies an
 * existing DataSource into the fields, or picks a default colour when none is set. OK runs
 * ValidateAndApply, which either writes the fields back into that object or creates a new one, and
 * the form closes only when that succeeds. Callers read IsAccepted and DataSource afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class DataSourceTableEditor : HelpAwareForm
{
	#region Instance Variables

	bool bIsOK;

	private FormMain formMain;
	internal FavoritePage DataSource;

	private System.ComponentModel.IContainer components;
	private ShapeColorButton btnColor;
	private Label lblColor;
	private NButton btnCancel;
	private CaptionTextBox txtDescription;
	private NButton btnOK;
	private Label lblDecription;
	private Label lblTitle;
	private CaptionTextBox txtTitle;

	#endregion // Instance Variables

	#region forms stuff


	public DataSourceTableEditor() : base()
	{
		HelpTopic = 215;
		formMain = AppContext.MainForm;

		InitializeComponent();
		// Replaces the designer's client size so the form ends 12 pixels past the Cancel button;
		// with the unscaled layout, Right 400 and Bottom 134 give 412×146.
		ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);

		Owner = formMain;
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, (x => FormMain.SetScreenshotPage(x)));

		btnOK.Click += btnOK_Click;
		Load += DataSourceTableEditor_Load;

	}



	private void DataSourceTableEditor_Load(object sender, EventArgs e)
	{
		this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);

		if (DataSource != null)
		{
			txtTitle.Text = DataSource.Title;
			txtDescription.Text = DataSource.Description;
			btnColor.SetSelectedColor(DataSource.Color);
		}
		else
		{
			btnColor.SetSelectedColor(Color.FromArgb(153, 204, 204));
		}

		setText();
	}
	/// <summary>
	/// Stays false until OK passes validation, so closing through Cancel or the window frame
	/// reports not accepted.
	/// </summary>
	internal bool IsAccepted()
	{
		return bIsOK;
	}
	/// <summary>
	/// Sets the text for the form and controls.
	/// </summary>
	protected override void setText()
	{
		// The caption depends on whether DataSource was set before Load, which is where this
		// method is called.
		if (DataSource == null)
		{
			Text = Localizer2.GetLocalizedString("9535");
		}
		else
		{
			Text = Localizer2.GetLocalizedString("9536");
		}
		lblTitle.Text = Localizer2.GetLocalizedString("192");
		lblDecription.Text = Localizer2.GetLocalizedString("1811");
		lblColor.Text = Localizer2.GetLocalizedString("5776");

		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");

	} // end setText


	private void btnOK_Click(object sender, EventArgs e)
	{
		bIsOK = ValidateAndApply();
		if (bIsOK == false) return;

		Close();
	}

	private bool ValidateAndApply()
	{
		// The title is trimmed before the empty check and stored trimmed; the description is
		// checked and stored exactly as entered.
		string text = txtTitle.Text?.Trim();

		if (string.IsNullOrEmpty(text))
		{
			FormMessage.ShowTextWithIcon(AppHelpers.FormatCaption(lblTitle.Text), MessageBoxIcon.Hand);
			txtTitle.Focus();
			return false;
		}
		if (string.IsNullOrEmpty(txtDescription.Text))
		{
			FormMessage.ShowTextWithIcon(AppHelpers.FormatCaption(lblDecription.Text), MessageBoxIcon.Hand);
			txtDescription.Focus();
			return false;
		}

		// An existing DataSource is updated in place, so any caller holding that reference sees
		// the new values; otherwise a new page is created and left in DataSource for the caller to
		// read.
		if (DataSource == null)
		{
			DataSource = new FavoritePage(text);
		}
		else
		{
			DataSource.Title = text;

		}
		DataSource.Description = txtDescription.Text;
		DataSource.Color = btnColor.GetSelectedColor();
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
		btnColor = new ShapeColorButton();
		lblColor = new Label();
		btnCancel = new NButton();
		txtDescription = new CaptionTextBox();
		btnOK = new NButton();
		lblDecription = new Label();
		lblTitle = new Label();
		txtTitle = new CaptionTextBox();
		this.SuspendLayout();
		// 
		// btnColor
		// 
		btnColor.ArrowWidth = 14;
		btnColor.SetSelectedColor(Color.Empty);
		btnColor.Location = new Point(106, 75);
		btnColor.Name = "btnColor";
		btnColor.Size = new Size(78, 22);
		btnColor.TabIndex = 23;
		// 
		// lblColor
		// 
		lblColor.AutoSize = true;
		lblColor.Location = new Point(12, 78);
		lblColor.Name = "lblColor";
		lblColor.Size = new Size(51, 13);
		lblColor.TabIndex = 29;
		lblColor.Text = "Location:";
		// 
		// btnCancel
		// 
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(325, 111);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 27;
		btnCancel.Text = "Cancel";
		// 
		// txtDescription
		// 
		txtDescription.Caption = null;
		txtDescription.SetPasteFilterEnabled(false);
		txtDescription.Location = new Point(106, 47);
		txtDescription.Name = "txtDescription";
		txtDescription.Size = new Size(294, 20);
		txtDescription.TabIndex = 22;
		// 
		// btnOK
		// 
		btnOK.Location = new Point(244, 111);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 26;
		btnOK.Text = "OK";
		// 
		// lblDecription
		// 
		lblDecription.AutoSize = true;
		lblDecription.Location = new Point(12, 50);
		lblDecription.Name = "lblDecription";
		lblDecription.Size = new Size(32, 13);
		lblDecription.TabIndex = 25;
		lblDecription.Text = "Desc";
		// 
		// lblTitle
		// 
		lblTitle.AutoSize = true;
		lblTitle.Location = new Point(12, 22);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new Size(38, 13);
		lblTitle.TabIndex = 20;
		lblTitle.Text = "Name:";
		// 
		// txtTitle
		// 
		txtTitle.Caption = null;
		txtTitle.SetPasteFilterEnabled(false);
		txtTitle.Location = new Point(106, 19);
		txtTitle.Name = "txtTitle";
		txtTitle.Size = new Size(294, 20);
		txtTitle.TabIndex = 21;
		// 
		// DataSourceTableEditor
		// 
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(656, 531);
		this.Controls.Add(btnColor);
		this.Controls.Add(lblColor);
		this.Controls.Add(btnCancel);
		this.Controls.Add(txtDescription);
		this.Controls.Add(btnOK);
		this.Controls.Add(lblDecription);
		this.Controls.Add(lblTitle);
		this.Controls.Add(txtTitle);
		this.Name = "DataSourceTableEditor";
		this.Text = "DataSourceTableEditor";
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	#endregion
}
