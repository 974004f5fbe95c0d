/*
 * Dialog that collects a level plus either one typed name or a set of checked names from a list.
 * The caller sets isEdit, useDefaultName and itemValues and may call AddItems before showing, and
 * Load then picks one of three layouts from those values and the list count. OK writes the outcome
 * into selectedLevel, selectedItems or itemValues and sets accepted. FormClosing turns accepted
 * into the DialogResult, so every other way of closing reports Cancel.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class FormOther : Form
{
	/// <summary>
	/// When true, the name comes from itemValues and is shown read-only, and OK writes back into
	/// itemValues instead of filling selectedItems.
	/// </summary>
	internal bool isEdit;

	/// <summary>
	/// In edit mode, shows a localized fixed name instead of itemValues[0], and OK then records
	/// only the level.
	/// </summary>
	internal bool useDefaultName;

	private bool accepted = false;

	/// <summary>
	/// Edit-mode input and output: index 0 is the name and index 1 the level's display text, which
	/// Load matches against FormUserDB.LevelNames.
	/// </summary>
	internal object[] itemValues;

	internal string selectedLevel;

	/// <summary>
	/// Filled only on a non-edit OK, with either the typed name or the checked list entries, which
	/// may be none.
	/// </summary>
	internal List<string> selectedItems;

	private IContainer components;

	private NButton btnCancel;

	private NButton btnOK;

	private ComboBoxWithDefaultText cmbLevel;

	private Label lblLevel;

	private CaptionTextBox txtName;

	private Label lblName;

	private ThemedListBox lstItem;

	private NCheckBox chkAll;

	public FormOther()
	{
		InitializeComponent();
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		btnOK.Text = Localizer2.GetLocalizedString("66");
		lblLevel.Text = Localizer2.GetLocalizedString("2453") + AppConstants.ColonSeparator();
		lblName.Text = Localizer2.GetLocalizedString("22");
		chkAll.Text = Localizer2.GetLocalizedString("13");
		// Both labels end 6 pixels left of the name box, so they stay aligned whatever length the
		// localized text has.
		int right = txtName.Location.X - 6;
		FormUser.AlignLabelRight(lblName, right);
		FormUser.AlignLabelRight(lblLevel, right);
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyFormTheme);
		base.Load += FormOther_Load;
		btnCancel.Click += btnCancel_Click;
		btnOK.Click += btnOK_Click;
		base.FormClosing += FormOther_FormClosing;
		ComboBoxWithDefaultText levelCombo = cmbLevel;
		// The combo's indices follow LevelNames order, which Load relies on when it maps a stored
		// level name to SelectedIndex.
		object[] array = FormUserDB.LevelNames;
		levelCombo.AddItems(array);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		lstItem.ShowFocusRect = false;
		lstItem.CheckBoxes = true;
		lstItem.IntegralHeight = false;
	}

	private void FormOther_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Set only after a successful OK, so closing by Cancel or the title bar still yields
		// Cancel.
		if (accepted)
		{
			base.DialogResult = DialogResult.OK;
		}
		else
		{
			base.DialogResult = DialogResult.Cancel;
		}
	}

	private void FormOther_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		base.BackColor = NUIManager.Palette.Control;
		// List mode moves the level row up into the name row and turns lblName into a caption
		// above the list, stacking each control 6 px below the one before. With designer sizes the
		// combo is 22 px and the label 13 px tall, so (22 - 13) / 2 = 4 and the combo sits 4 px
		// above the label to centre them.
		if (!isEdit && lstItem.Items.Count != 0)
		{
			lblLevel.Location = new Point(lblLevel.Location.X, lblName.Location.Y);
			cmbLevel.Location = new Point(cmbLevel.Location.X, lblName.Location.Y - (cmbLevel.Height - lblLevel.Height) / 2);
			txtName.Visible = false;
			lblName.Location = new Point(lstItem.Location.X, cmbLevel.Bounds.Bottom + 6);
			lstItem.Location = new Point(lstItem.Location.X, lblName.Bounds.Bottom + 6);
			chkAll.Location = new Point(chkAll.Location.X, lstItem.Bounds.Bottom + 6);
			btnOK.Location = new Point(btnOK.Location.X, chkAll.Bounds.Bottom + 12);
			btnCancel.Location = new Point(btnCancel.Location.X, btnOK.Location.Y);
			ClientSize = new Size(ClientSize.Width, btnOK.Bounds.Bottom + 12);
			// Select-all is wired only here, because the list and check box are hidden in the
			// other layouts.
			chkAll.CheckedChanged += chkAll_CheckedChanged;
			cmbLevel.SelectedIndex = 0;
			return;
		}
		HideItemList();
		if (isEdit)
		{
			txtName.ReadOnly = true;
			txtName.Enabled = false;
			if (useDefaultName)
			{
				txtName.Text = Localizer2.GetLocalizedString("6192");
			}
			else
			{
				txtName.Text = itemValues[0].ToString();
			}
			// If the stored level matches no name, SelectedIndex is left as it is, and OK falls
			// back to index 0 while it is still negative.
			string text = itemValues[1].ToString();
			for (int i = 0; i < FormUserDB.LevelNames.Length; i++)
			{
				if (FormUserDB.LevelNames[i] == text)
				{
					cmbLevel.SelectedIndex = i;
					break;
				}
			}
		}
		else
		{
			cmbLevel.SelectedIndex = 0;
		}
	}

	private void HideItemList()
	{
		lstItem.Visible = false;
		chkAll.Visible = false;
		// With designer sizes OK lands at 45 + 22 + 12 = 79 and the client height becomes 79 + 23
		// + 12 = 114.
		btnOK.Location = new Point(btnOK.Location.X, cmbLevel.Bounds.Bottom + 12);
		btnCancel.Location = new Point(btnCancel.Location.X, btnOK.Location.Y);
		ClientSize = new Size(ClientSize.Width, btnOK.Bounds.Bottom + 12);
	}

	private void chkAll_CheckedChanged(object sender, EventArgs e)
	{
		for (int i = 0; i < lstItem.Items.Count; i++)
		{
			lstItem.Items[i].Checked = chkAll.Checked;
		}
	}

	internal void AddItems(List<string> items)
	{
		// A null or empty list collapses the dialog to the name-and-level layout now, and Load
		// keeps that layout because the item count is zero.
		if (items != null && items.Count != 0)
		{
			for (int i = 0; i < items.Count; i++)
			{
				NListBoxItem nListBoxItem = new NListBoxItem();
				nListBoxItem.Text = items[i];
				lstItem.Items.Add(nListBoxItem);
			}
		}
		else
		{
			HideItemList();
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			if (cmbLevel.SelectedIndex < 0)
			{
				cmbLevel.SelectedIndex = 0;
			}
			if (isEdit)
			{
				if (useDefaultName)
				{
					selectedLevel = cmbLevel.Text;
				}
				else
				{
					// A failed validation returns without setting accepted, so the dialog stays
					// open.
					if (!FormUser.ValidateRequiredField(txtName))
					{
						return;
					}
					// The array is rebuilt when missing or shorter than two, so both slots can be
					// written.
					if (itemValues == null || itemValues.Length < 2)
					{
						itemValues = new object[2];
					}
					itemValues[0] = txtName.Text;
					itemValues[1] = cmbLevel.Text;
				}
			}
			else
			{
				selectedItems = new List<string>();
				selectedLevel = cmbLevel.Text;
				// With no list entries, the typed name becomes the only selection.
				if (lstItem.Items.Count == 0)
				{
					if (!FormUser.ValidateRequiredField(txtName))
					{
						return;
					}
					selectedItems.Add(txtName.Text);
				}
				else
				{
					for (int i = 0; i < lstItem.Items.Count; i++)
					{
						if (lstItem.Items[i].Checked)
						{
							selectedItems.Add(lstItem.Items[i].Text);
						}
					}
				}
			}
			accepted = true;
			Close();
		}
		catch (Exception exception)
		{
			// The error is shown and the dialog stays open, since accepted is not set.
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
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
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		cmbLevel = new ComboBoxWithDefaultText();
		lblLevel = new System.Windows.Forms.Label();
		txtName = new CaptionTextBox();
		lblName = new System.Windows.Forms.Label();
		lstItem = new ThemedListBox();
		chkAll = new Nevron.UI.WinForm.Controls.NCheckBox();
		SuspendLayout();
		btnCancel.Location = new System.Drawing.Point(149, 477);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 9;
		btnCancel.Text = "Cancel";
		btnCancel.UseVisualStyleBackColor = false;
		btnOK.Location = new System.Drawing.Point(68, 477);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 8;
		btnOK.Text = "OK";
		btnOK.UseVisualStyleBackColor = false;
		cmbLevel.ListProperties.CheckBoxDataMember = "";
		cmbLevel.ListProperties.DataSource = null;
		cmbLevel.ListProperties.DisplayMember = "";
		cmbLevel.Location = new System.Drawing.Point(114, 45);
		cmbLevel.Name = "cmbLevel";
		cmbLevel.Size = new System.Drawing.Size(142, 22);
		cmbLevel.TabIndex = 2;
		cmbLevel.Text = "nComboBox1";
		lblLevel.AutoSize = true;
		lblLevel.Location = new System.Drawing.Point(63, 50);
		lblLevel.Name = "lblLevel";
		lblLevel.Size = new System.Drawing.Size(36, 13);
		lblLevel.TabIndex = 78;
		lblLevel.Text = "Level:";
		txtName.Location = new System.Drawing.Point(114, 21);
		txtName.Name = "txtName";
		txtName.Size = new System.Drawing.Size(142, 18);
		txtName.TabIndex = 1;
		lblName.AutoSize = true;
		lblName.Location = new System.Drawing.Point(45, 23);
		lblName.Name = "lblName";
		lblName.Size = new System.Drawing.Size(38, 13);
		lblName.TabIndex = 77;
		lblName.Text = "Name:";
		lstItem.CheckBoxDataMember = "";
		lstItem.CheckBoxes = true;
		lstItem.IntegralHeight = false;
		lstItem.Location = new System.Drawing.Point(36, 85);
		lstItem.Name = "lstItem";
		lstItem.ShowFocusRect = true;
		lstItem.Size = new System.Drawing.Size(220, 343);
		lstItem.TabIndex = 5;
		chkAll.ButtonProperties.BorderOffset = 2;
		chkAll.Location = new System.Drawing.Point(36, 434);
		chkAll.Name = "chkAll";
		chkAll.Size = new System.Drawing.Size(203, 17);
		chkAll.TabIndex = 6;
		chkAll.Text = "Select all";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(292, 512);
		base.Controls.Add(chkAll);
		base.Controls.Add(lstItem);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnOK);
		base.Controls.Add(cmbLevel);
		base.Controls.Add(lblLevel);
		base.Controls.Add(txtName);
		base.Controls.Add(lblName);
		base.Name = "FormOther";
		ResumeLayout(false);
		PerformLayout();
	}
}
