/*
 * Shows a modal prompt that asks for one non-empty line of text, typed into a text box or, when
 * useCombo is set, into an editable combo filled from comboItems. Callers set showCancel,
 * useCombo, comboItems and ResultText before ShowDialog. Load then reflows the layout around the
 * prompt, Shown fills the active editor, and OK trims and validates the entry. The okClicked flag
 * carries the outcome into FormClosing, which sets DialogResult.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public partial class FormInput : Form
{
	/// <summary>
	/// Carries the default value into the dialog and the trimmed entry out of it; Shown reads it,
	/// so it must be set before the dialog appears.
	/// </summary>
	internal string ResultText;

	/// <summary>
	/// Set only by a valid OK, so closing any other way, including Escape through CancelButton,
	/// gives Cancel.
	/// </summary>
	private bool okClicked;

	internal bool showCancel;

	internal bool useCombo;

	internal List<string> comboItems;

	private IContainer components;

	private Label lbl1;

	private NButton btnOK;

	private CaptionTextBox txtValue;

	private NButton btnCancel;

	private ComboBoxWithDefaultText cmb;

	internal static string ShowInput(string caption, string prompt, string defaultValue)
	{
		FormInput formInput = new FormInput(AppContext.MainForm, caption, prompt);
		formInput.showCancel = true;
		formInput.ResultText = defaultValue;
		// A cancelled dialog returns null, while an accepted one never returns an empty string.
		if (formInput.ShowDialog() != DialogResult.OK)
		{
			return null;
		}
		return formInput.ResultText;
	}

	public FormInput(Form owner, string caption, string prompt)
	{
		this.InitializeComponent();
		FormMain.SetupForm(this);
		this.lbl1.Text = Localizer2.GetLocalizedString("119");
		this.btnOK.Text = Localizer2.GetLocalizedString("4");
		this.btnCancel.Text = Localizer2.GetLocalizedString("3");
		// When the owner belongs to another thread, no owner is assigned.
		if (owner.InvokeRequired)
		{
			base.Owner = null;
		}
		else
		{
			base.Owner = owner;
		}
		this.Text = caption;
		this.lbl1.Text = prompt;
		this.okClicked = false;
		base.Load += new EventHandler(this.FormInput_Load);
		base.Shown += new EventHandler(this.FormInput_Shown);
		base.ControlBox = false;
	}

	private void FormInput_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		base.BackColor = NUIManager.Palette.Control;
		// The width needed is the label plus an equal margin on each side: a 300-pixel label at
		// x=23 needs 346, which is wider than the 281 design width, so the form grows.
		int num = this.lbl1.Width + this.lbl1.Location.X * 2;
		if (num > base.ClientSize.Width)
		{
			base.ClientSize = new Size(num, base.ClientSize.Height);
		}
		// Keeps a 6-pixel gap under the label; a label bottom at 50 against an editor at 49 pushes
		// the editor, the buttons and the form height down by 1.
		int num2 = this.lbl1.Bounds.Bottom + 6;
		if (num2 > this.txtValue.Location.Y)
		{
			num2 -= this.txtValue.Location.Y;
			this.txtValue.Location = new Point(this.txtValue.Location.X, this.txtValue.Location.Y + num2);
			base.Height += num2;
			num2 = this.btnOK.Location.Y + num2;
			this.btnOK.Location = new Point(this.btnOK.Location.X, num2);
			this.btnCancel.Location = new Point(this.btnCancel.Location.X, num2);
		}
		if (!this.showCancel)
		{
			this.btnCancel.Visible = false;
			this.btnOK.Location = new Point((base.Width - this.btnOK.Width) / 2, this.btnOK.Location.Y);
			return;
		}
		// Centres both buttons with a 6-pixel gap: (281-60-60-6)/2 = 77, which puts Cancel at 143,
		// the designer positions.
		num = (base.ClientSize.Width - this.btnOK.Width - this.btnCancel.Width - 6) / 2;
		this.btnOK.Location = new Point(num, this.btnOK.Location.Y);
		num = num + this.btnOK.Width + 6;
		this.btnCancel.Location = new Point(num, this.btnOK.Location.Y);
	}

	public void AttachKeyPressFilter()
	{
		if (this.txtValue != null)
		{
			// Has effect only if the caller attaches it; the keystroke filtering is done by the
			// shared handler.
			this.txtValue.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
		}
	}

	private void FormInput_Shown(object sender, EventArgs e)
	{
		if (this.useCombo)
		{
			ComboBoxWithDefaultText combo = this.cmb;
			object[] array = this.comboItems.ToArray();
			combo.AddItems(array);
			this.cmb.SelectMatchingItem(this.ResultText);
			this.cmb.Text = this.ResultText;
			// The combo takes the text box's place, and the text box is hidden.
			this.cmb.Location = this.txtValue.Location;
			this.cmb.Visible = true;
			this.txtValue.Visible = false;
			this.cmb.Focus();
			this.cmb.EditControl.SelectAll();
			return;
		}
		this.cmb.Visible = false;
		this.txtValue.Visible = true;
		this.txtValue.Text = this.ResultText;
		this.txtValue.Focus();
		this.txtValue.SelectAll();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		if (this.useCombo)
		{
			this.ResultText = this.cmb.Text;
		}
		else
		{
			this.ResultText = this.txtValue.Text;
		}
		if (this.ResultText != null)
		{
			this.ResultText = this.ResultText.Trim();
		}
		// An empty or blank entry shows a message, puts focus back on the editor and leaves the
		// dialog open.
		if (string.IsNullOrEmpty(this.ResultText))
		{
			FormMessage.ShowTextWithIcon(AppHelpers.FormatCaption(this.lbl1.Text), MessageBoxIcon.Hand);
			if (this.useCombo)
			{
				this.cmb.Focus();
				return;
			}
			this.txtValue.Focus();
			return;
		}
		this.okClicked = true;
		this.Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		this.Close();
	}

	private void FormInput_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (this.okClicked)
		{
			base.DialogResult = DialogResult.OK;
			return;
		}
		base.DialogResult = DialogResult.Cancel;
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
		this.lbl1 = new Label();
		this.btnOK = new NButton();
		this.txtValue = new CaptionTextBox();
		this.btnCancel = new NButton();
		this.cmb = new ComboBoxWithDefaultText();
		base.SuspendLayout();
		this.lbl1.AutoSize = true;
		this.lbl1.Location = new Point(23, 31);
		this.lbl1.Name = "lbl1";
		this.lbl1.Size = new Size(35, 13);
		this.lbl1.TabIndex = 0;
		this.lbl1.Text = "Name";
		this.btnOK.Location = new Point(77, 81);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new Size(60, 23);
		this.btnOK.TabIndex = 2;
		this.btnOK.Text = "&OK";
		this.btnOK.Click += new EventHandler(this.btnOK_Click);
		this.txtValue.Location = new Point(26, 49);
		this.txtValue.Name = "txtValue";
		this.txtValue.Size = new Size(229, 18);
		this.txtValue.TabIndex = 1;
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new Point(143, 81);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(60, 23);
		this.btnCancel.TabIndex = 3;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
		this.cmb.Editable = true;
		this.cmb.ListProperties.CheckBoxDataMember = "";
		this.cmb.ListProperties.DataSource = null;
		this.cmb.ListProperties.DisplayMember = "";
		this.cmb.Location = new Point(26, 9);
		this.cmb.Name = "cmb";
		this.cmb.Size = new Size(229, 19);
		this.cmb.TabIndex = 4;
		this.cmb.Visible = false;
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(281, 116);
		base.Controls.Add(this.cmb);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.txtValue);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.lbl1);
		base.FormBorderStyle = FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormInput";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "FormInput";
		base.FormClosing += new FormClosingEventHandler(this.FormInput_FormClosing);
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
