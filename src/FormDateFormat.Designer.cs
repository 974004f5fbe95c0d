using Nevron.UI.WinForm.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public partial class FormDateFormat : Form
{

	// Form overrides dispose to clean up the component list.
	protected override void Dispose(bool disposing)
	{
		if (disposing && components is object)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	public Label lbl2;
	public Label lbl1;
	internal NButton btnCancel;
	internal NButton btnOK;
	internal ComboBoxWithDefaultText ThirdPatternBox;
	internal ComboBoxWithDefaultText SecondPatternBox;
	internal ComboBoxWithDefaultText FirstPatternBox;
	public Label lblExample;
	internal ComboBoxWithDefaultText lstDelimiter;
	public Label _Label1_1;

	// Required by the Windows Form Designer
	private System.ComponentModel.IContainer components;

	// NOTE: The following procedure is required by the Windows Form Designer
	// It can be modified using the Windows Form Designer.  
	// Do not modify it using the code editor.
	private void InitializeComponent()
	{
		lbl2 = new Label();
		lbl1 = new Label();
		btnCancel = new NButton();
		btnOK = new NButton();
		ThirdPatternBox = new ComboBoxWithDefaultText();
		SecondPatternBox = new ComboBoxWithDefaultText();
		FirstPatternBox = new ComboBoxWithDefaultText();
		lblExample = new Label();
		lstDelimiter = new ComboBoxWithDefaultText();
		_Label1_1 = new Label();
		SuspendLayout();
		//
		//lbl2
		//
		lbl2.BackColor = Color.Transparent;
		lbl2.Cursor = Cursors.Default;
		lbl2.Font = new Font("Arial", 12f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
		lbl2.ForeColor = SystemColors.ControlText;
		lbl2.Location = new Point(194, 67);
		lbl2.Name = "lbl2";
		lbl2.RightToLeft = System.Windows.Forms.RightToLeft.No;
		lbl2.Size = new Size(18, 17);
		lbl2.TabIndex = 75;
		lbl2.Text = "/";
		//
		//lbl1
		//
		lbl1.BackColor = Color.Transparent;
		lbl1.Cursor = Cursors.Default;
		lbl1.Font = new Font("Arial", 12f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
		lbl1.ForeColor = SystemColors.ControlText;
		lbl1.Location = new Point(108, 66);
		lbl1.Name = "lbl1";
		lbl1.RightToLeft = System.Windows.Forms.RightToLeft.No;
		lbl1.Size = new Size(18, 17);
		lbl1.TabIndex = 74;
		lbl1.Text = "/";
		//
		//btnCancel
		//
		((Button)btnCancel).DialogResult = DialogResult.Cancel;
		((Control)btnCancel).Location = new Point(158, 137);
		((Control)btnCancel).Name = "btnCancel";
		((Control)btnCancel).Size = new Size(56, 23);
		((Control)btnCancel).TabIndex = 73;
		((Control)btnCancel).Text = "Cancel";
		//
		//btnOK
		//
		((Control)btnOK).Location = new Point(96, 137);
		((Control)btnOK).Name = "btnOK";
		((Control)btnOK).Size = new Size(56, 23);
		((Control)btnOK).TabIndex = 72;
		((Control)btnOK).Text = "OK";
		//
		//ThirdPatternBox
		//
		ThirdPatternBox.ListProperties.CheckBoxDataMember = "";
		ThirdPatternBox.ListProperties.DataSource = null;
		ThirdPatternBox.ListProperties.DisplayMember = "";
		((Control)ThirdPatternBox).Location = new Point(209, 64);
		((Control)ThirdPatternBox).Name = "ThirdPatternBox";
		((Control)ThirdPatternBox).Size = new Size(69, 22);
		((Control)ThirdPatternBox).TabIndex = 71;
		((Control)ThirdPatternBox).Text = " ";
		//
		//SecondPatternBox
		//
		SecondPatternBox.ListProperties.CheckBoxDataMember = "";
		SecondPatternBox.ListProperties.DataSource = null;
		SecondPatternBox.ListProperties.DisplayMember = "";
		((Control)SecondPatternBox).Location = new Point(123, 64);
		((Control)SecondPatternBox).Name = "SecondPatternBox";
		((Control)SecondPatternBox).Size = new Size(69, 22);
		((Control)SecondPatternBox).TabIndex = 70;
		((Control)SecondPatternBox).Text = " ";
		//
		//FirstPatternBox
		//
		FirstPatternBox.ListProperties.CheckBoxDataMember = "";
		FirstPatternBox.ListProperties.DataSource = null;
		FirstPatternBox.ListProperties.DisplayMember = "";
		((Control)FirstPatternBox).Location = new Point(37, 64);
		((Control)FirstPatternBox).Name = "FirstPatternBox";
		((Control)FirstPatternBox).Size = new Size(69, 22);
		((Control)FirstPatternBox).TabIndex = 69;
		((Control)FirstPatternBox).Text = " ";
		//
		//lblExample
		//
		lblExample.BackColor = Color.Transparent;
		lblExample.Cursor = Cursors.Default;
		lblExample.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
		lblExample.ForeColor = SystemColors.ControlText;
		lblExample.Location = new Point(38, 105);
		lblExample.Name = "lblExample";
		lblExample.RightToLeft = System.Windows.Forms.RightToLeft.No;
		lblExample.Size = new Size(239, 17);
		lblExample.TabIndex = 68;
		lblExample.Text = "Example:";
		//
		//lstDelimiter
		//
		lstDelimiter.ListProperties.CheckBoxDataMember = "";
		lstDelimiter.ListProperties.DataSource = null;
		lstDelimiter.ListProperties.DisplayMember = "";
		((Control)lstDelimiter).Location = new Point(100, 26);
		((Control)lstDelimiter).Name = "lstDelimiter";
		((Control)lstDelimiter).Size = new Size(81, 22);
		((Control)lstDelimiter).TabIndex = 67;
		((Control)lstDelimiter).Text = " ";
		//
		//Label1_1
		//
		_Label1_1.BackColor = Color.Transparent;
		_Label1_1.Cursor = Cursors.Default;
		_Label1_1.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
		_Label1_1.ForeColor = SystemColors.ControlText;
		_Label1_1.Location = new Point(38, 28);
		_Label1_1.Name = "_Label1_1";
		_Label1_1.RightToLeft = System.Windows.Forms.RightToLeft.No;
		_Label1_1.Size = new Size(56, 17);
		_Label1_1.TabIndex = 66;
		_Label1_1.Text = "Delimiter:";
		//
		//FormDateFormat
		//
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(310, 172);
		Controls.Add(btnCancel);
		Controls.Add(btnOK);
		Controls.Add(ThirdPatternBox);
		Controls.Add(SecondPatternBox);
		Controls.Add(FirstPatternBox);
		Controls.Add(lblExample);
		Controls.Add(lstDelimiter);
		Controls.Add(_Label1_1);
		Controls.Add(lbl1);
		Controls.Add(lbl2);
		Name = "FormDateFormat";
		ResumeLayout(false);
	}
}
