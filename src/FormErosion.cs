/*
 * A settings form that edits the erosion options held by the object FormMain.GetErosionLabels()
 * returns. The constructor copies those options into checkboxes, an exponent text box and a
 * checked scenario list, then wires handlers and runs chkErosion_CheckedChanged once so the
 * enabled states match the loaded values. The checkbox handlers cascade: the master erosion box
 * enables the cover, LS and TSS boxes, and those enable their own dependent controls.
 * FillCoverCombo builds the cover choices from the loaded project files and runs again after the
 * open-files command. btnOK_Click validates the inputs, writes them back, saves only when
 * something differs and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using System.ComponentModel;
using TatukGIS.NDK;
using PCSWMM;

public class FormErosion : HelpAwareForm
{
	/// <summary>
	/// Settings are both read from and written back through this form, and the cover choices come
	/// from its layers and file list.
	/// </summary>
	private FormMain formMain;

	private IContainer components;

	private NCheckBox chkErosion;

	private NButton btnOK;

	private NButton btnCancel;

	private NCheckBox chkUseC;

	private StyledToolbar barC;

	private NCommand optionsPopupCommand;

	private ItemGridControl cmbC;

	private NCheckBox chkCalculateLS;

	private NCheckBox chkUseTSS;

	private Label lbln;

	private CaptionTextBox numn;

	private ThemedListBox lstScenarios;

	public FormErosion(FormMain mainForm)
	{
		HelpTopic = 127;
		formMain = mainForm;
		Owner = mainForm;
		InitializeComponent();
		btnOK.Text = Localizer2.GetLocalizedString("66");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		chkErosion.Text = Localizer2.GetLocalizedString("8536");
		chkCalculateLS.Text = Localizer2.GetLocalizedString("8537");
		chkUseC.Text = Localizer2.GetLocalizedString("8538");
		chkUseTSS.Text = Localizer2.GetLocalizedString("8539");
		lbln.Text = Localizer2.GetLocalizedString("8540");
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		barC.TabStop = false;
		Text = ErosionLabels.GetFunctionName();
		AppHelpers.ResizeCheckAndRadioButtons(this);
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyButtonTheme);
		// Right-aligns numn with the list's right edge, then places the label 6 px left of it, but
		// never right of the list's left edge. With the designer sizes: 337 - 55 = 282, 282 - 6 -
		// 35 = 241, and 241 > 115, so the label goes to 115.
		int num = lstScenarios.Bounds.Right - numn.Width;
		numn.Location = new Point(num, numn.Location.Y);
		num = num - 6 - lbln.Width;
		if (num > lstScenarios.Location.X)
		{
			num = lstScenarios.Location.X;
		}
		lbln.Location = new Point(num, lbln.Location.Y);
		lstScenarios.CheckBoxes = true;
		// Each key of project list 26 becomes one scenario item, pre-checked from the stored
		// settings.
		foreach (string key in mainForm.GetProject().Lists[26].Keys)
		{
			NListBoxItem nListBoxItem = new NListBoxItem();
			nListBoxItem.Text = key;
			nListBoxItem.Checked = mainForm.GetErosionLabels().IsScenarioChecked(key);
			lstScenarios.Items.Add(nListBoxItem);
		}
		// Attached after the list is filled so the initial checks do not mark the list as edited.
		lstScenarios.CheckedChanged += lstScenarios_CheckedChanged;
		btnOK.Click += btnOK_Click;
		btnCancel.Click += btnCancel_Click;
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		chkErosion.Checked = mainForm.GetErosionLabels().enabled;
		chkUseC.Checked = mainForm.GetErosionLabels().useCoverFile;
		chkUseTSS.Checked = mainForm.GetErosionLabels().useTss;
		chkCalculateLS.Checked = mainForm.GetErosionLabels().calculateLS;
		// Clamps the stored exponent into 0–5, the same range btnOK_Click accepts, so an
		// out-of-range value is never shown.
		if (mainForm.GetErosionLabels().exponentN < 0.0)
		{
			mainForm.GetErosionLabels().exponentN = 0.0;
		}
		if (mainForm.GetErosionLabels().exponentN > 5.0)
		{
			mainForm.GetErosionLabels().exponentN = 5.0;
		}
		numn.Text = mainForm.GetErosionLabels().exponentN.ToString();
		// Handlers are attached only after the initial values are set, so this explicit call does
		// the first enable pass.
		chkErosion.CheckedChanged += chkErosion_CheckedChanged;
		chkUseC.CheckedChanged += chkUseC_CheckedChanged;
		chkUseTSS.CheckedChanged += chkUseTSS_CheckedChanged;
		numn.KeyPress += AppHelpers.HandleDecimalKeyPress;
		FillCoverCombo();
		chkErosion_CheckedChanged(null, null);
		LayoutHelpers.AlignRightOf(barC, cmbC);
	}

	private void lstScenarios_CheckedChanged(object sender, NListBoxItemCheckEventArgs e)
	{
		// Tag acts as a dirty flag: any non-null value counts as a scenario change in btnOK_Click.
		lstScenarios.Tag = true;
	}

	private void chkUseTSS_CheckedChanged(object sender, EventArgs e)
	{
		ThemedListBox list = lstScenarios;
		bool enabled;
		// TSS inputs need the box to be both checked and enabled, so clearing the master box also
		// disables them.
		lbln.Enabled = (enabled = (numn.Enabled = (chkUseTSS.Checked && chkUseTSS.Enabled)));
		list.Enabled = enabled;
	}

	private void chkUseC_CheckedChanged(object sender, EventArgs e)
	{
		cmbC.Enabled = (optionsPopupCommand.Enabled = (chkUseC.Enabled && chkUseC.Checked));
	}

	private void chkErosion_CheckedChanged(object sender, EventArgs e)
	{
		NCheckBox useC = chkUseC;
		bool enabled;
		// After setting the option boxes, the dependent handlers run again because their result
		// depends on these Enabled flags.
		chkCalculateLS.Enabled = (enabled = (chkUseTSS.Enabled = chkErosion.Checked));
		useC.Enabled = enabled;
		chkUseC_CheckedChanged(null, null);
		chkUseTSS_CheckedChanged(null, null);
	}

	private void FillCoverCombo()
	{
		// The old selection and count are kept so a refill can restore the selection or move it to
		// a newly added file.
		int selected = cmbC.SelectedIndex();
		int previousCount = cmbC.items.method_2();
		if (previousCount > 0)
		{
			cmbC.items.Clear();
		}
		TGIS_LayerVector layer = formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]) as TGIS_LayerVector;
		formMain.TryGetFileType(layer, out var layerFile);
		FunctionType coverFunction = null;
		// Prefers the layer file's function of type "C" and falls back to its first function.
		if (layerFile != null && layerFile.Fns.Count > 0)
		{
			coverFunction = layerFile.Fns[0];
			for (int i = 0; i < layerFile.Fns.Count; i++)
			{
				if (layerFile.Fns[i].Type == "C")
				{
					coverFunction = layerFile.Fns[i];
					break;
				}
			}
		}
		if (coverFunction != null)
		{
			// The layer's own label is item 0, selected when the stored cover path equals that
			// label.
			cmbC.items.AddText(ErosionLabels.GetCoverLayerLabel());
			if (formMain.GetErosionLabels().coverFilePath == ErosionLabels.GetCoverLayerLabel())
			{
				selected = 0;
			}
		}
		for (int j = 0; j < formMain.GetContext().list_0.Count; j++)
		{
			FileType fileType = formMain.GetContext().list_0[j];
			// Other files in one of the three accepted formats are listed, excluding the layer's
			// own file. The current count is taken before the add, so it is the index the matching
			// item will get.
			if (fileType != layerFile && ((int)fileType.Format == 0 || fileType.Format == FileFormat.const_2 || fileType.Format == FileFormat.const_3))
			{
				if (fileType.FilePath == formMain.GetErosionLabels().coverFilePath)
				{
					selected = cmbC.items.method_2();
				}
				ListItem listItem = new ListItem(fileType.FilePath);
				listItem.SetText(fileType.Name);
				cmbC.items.AddItem(listItem);
			}
		}
		// If a refill grew the list, the last item is selected. For example, 3 items before and 4
		// after selects index 3.
		if (previousCount > 0 && previousCount < cmbC.items.method_2())
		{
			cmbC.SelectedIndex(cmbC.items.method_2() - 1);
		}
		else
		{
			cmbC.SelectedIndex(selected);
		}
	}

	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		formMain.Graph.OpenFiles(true);
		FillCoverCombo();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		if (chkErosion.Checked)
		{
			if (chkUseTSS.Checked)
			{
				int i;
				// The loop stops at the first checked item, so i equal to Count means no scenario
				// is checked.
				for (i = 0; i < lstScenarios.Items.Count && !lstScenarios.Items[i].Checked; i++)
				{
				}
				if (i >= lstScenarios.Items.Count)
				{
					string itemName = Localizer2.GetLocalizedString("4069");
					if (!Localizer2.IsCjkLanguage())
					{
						itemName = itemName.ToLower();
					}
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), itemName), MessageBoxIcon.Hand);
					lstScenarios.Focus();
					return;
				}
			}
			if (chkUseC.Checked && cmbC.SelectedIndex() < 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6165"), MessageBoxIcon.Hand);
				cmbC.Focus();
				return;
			}
		}
		double exponent = AppHelpers.ParseDoubleOrZero(numn.Text);
		// Both bounds are inclusive. An out-of-range value shows an error and keeps the form open.
		if (exponent >= 0.0 && exponent <= 5.0)
		{
			// Only the first differing setting is needed to mark a change. A changed cover path is
			// detected later, when it is written.
			bool changed = false;
			if (formMain.GetErosionLabels().enabled != chkErosion.Checked)
			{
				changed = true;
			}
			else if (formMain.GetErosionLabels().useCoverFile != chkUseC.Checked)
			{
				changed = true;
			}
			else if (formMain.GetErosionLabels().calculateLS != chkCalculateLS.Checked)
			{
				changed = true;
			}
			else if (formMain.GetErosionLabels().useTss != chkUseTSS.Checked)
			{
				changed = true;
			}
			else if (formMain.GetErosionLabels().exponentN != exponent)
			{
				changed = true;
			}
			else if (lstScenarios.Tag != null)
			{
				changed = true;
			}
			// Turning erosion off clears summaries with true and refreshes the status.
			if (formMain.GetErosionLabels().enabled && !chkErosion.Checked)
			{
				formMain.GetErosionLabels().ClearSummaries(true);
				formMain.RefreshStatusSafe(true);
			}
			formMain.GetErosionLabels().enabled = chkErosion.Checked;
			// Cleared every time and refilled only when erosion and TSS are both on, so any other
			// state leaves it empty.
			formMain.GetErosionLabels().checkedScenarios.Clear();
			if (chkErosion.Checked)
			{
				// Switching TSS off while erosion stays on clears summaries with false instead.
				if (formMain.GetErosionLabels().useTss && !chkUseTSS.Checked)
				{
					formMain.GetErosionLabels().ClearSummaries(false);
					formMain.RefreshStatusSafe(true);
				}
				formMain.GetErosionLabels().useTss = chkUseTSS.Checked;
				formMain.GetErosionLabels().exponentN = exponent;
				if (formMain.GetErosionLabels().useTss)
				{
					for (int i = 0; i < lstScenarios.Items.Count; i++)
					{
						if (lstScenarios.Items[i].Checked)
						{
							formMain.GetErosionLabels().checkedScenarios.Add(new ResultField(lstScenarios.Items[i].Text));
							// Each checked scenario is recorded and gets a layer field with the
							// "ER_" prefix.
							formMain.gclass27_0.EnsureLayerField("ER_", lstScenarios.Items[i].Text);
						}
					}
				}
				formMain.GetErosionLabels().useCoverFile = chkUseC.Checked;
				if (chkUseC.Checked)
				{
					string path = (string)cmbC.items.method_10(cmbC.SelectedIndex()).Value;
					if (formMain.GetErosionLabels().coverFilePath != path)
					{
						formMain.GetErosionLabels().coverFilePath = path;
						changed = true;
					}
				}
				formMain.GetErosionLabels().calculateLS = chkCalculateLS.Checked;
			}
			// Saving happens only on a change, but attributes and the view are refreshed on every
			// accepted OK.
			if (changed)
			{
				formMain.SaveAll();
			}
			formMain.RefreshAttributesAsync();
			formMain.RefreshStableView();
			Close();
		}
		else
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1112"), numn.Text) + "(0-5)", MessageBoxIcon.Hand);
			numn.Focus();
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
		chkErosion = new Nevron.UI.WinForm.Controls.NCheckBox();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		chkUseC = new Nevron.UI.WinForm.Controls.NCheckBox();
		barC = new StyledToolbar();
		optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
		chkCalculateLS = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkUseTSS = new Nevron.UI.WinForm.Controls.NCheckBox();
		lbln = new System.Windows.Forms.Label();
		numn = new CaptionTextBox();
		cmbC = new ItemGridControl();
		lstScenarios = new ThemedListBox();
		SuspendLayout();
		chkErosion.ButtonProperties.BorderOffset = 2;
		chkErosion.Location = new System.Drawing.Point(36, 22);
		chkErosion.Name = "chkErosion";
		chkErosion.Size = new System.Drawing.Size(222, 17);
		chkErosion.TabIndex = 0;
		chkErosion.Text = "Enable 2D modeling";
		btnOK.Location = new System.Drawing.Point(211, 346);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 11;
		btnOK.Text = "OK";
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(292, 346);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 12;
		btnCancel.Text = "&Cancel";
		chkUseC.ButtonProperties.BorderOffset = 2;
		chkUseC.Location = new System.Drawing.Point(68, 45);
		chkUseC.Name = "chkUseC";
		chkUseC.Size = new System.Drawing.Size(222, 17);
		chkUseC.TabIndex = 2;
		chkUseC.Text = "place holder";
		barC.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1] { optionsPopupCommand });
		barC.HasGripper = false;
		barC.Location = new System.Drawing.Point(311, 66);
		barC.Name = "barC";
		barC.Size = new System.Drawing.Size(26, 26);
		barC.Tag = "";
		optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
		chkCalculateLS.ButtonProperties.BorderOffset = 2;
		chkCalculateLS.Location = new System.Drawing.Point(68, 101);
		chkCalculateLS.Name = "chkCalculateLS";
		chkCalculateLS.Size = new System.Drawing.Size(222, 17);
		chkCalculateLS.TabIndex = 6;
		chkCalculateLS.Text = "place holder";
		chkUseTSS.ButtonProperties.BorderOffset = 2;
		chkUseTSS.Location = new System.Drawing.Point(68, 125);
		chkUseTSS.Name = "chkUseTSS";
		chkUseTSS.Size = new System.Drawing.Size(222, 17);
		chkUseTSS.TabIndex = 7;
		chkUseTSS.Text = "place holder";
		lbln.AutoSize = true;
		lbln.Location = new System.Drawing.Point(112, 155);
		lbln.Name = "lbln";
		lbln.Size = new System.Drawing.Size(35, 13);
		lbln.TabIndex = 13;
		lbln.Text = "label1";
		numn.Location = new System.Drawing.Point(258, 150);
		numn.Name = "numn";
		numn.Size = new System.Drawing.Size(55, 20);
		numn.TabIndex = 8;
		numn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
		cmbC.Caption(null);
		cmbC.PopupWidth(219);
		cmbC.Location = new System.Drawing.Point(86, 68);
		cmbC.Name = "cmbC";
		cmbC.Size = new System.Drawing.Size(219, 21);
		cmbC.TabIndex = 3;
		lstScenarios.CheckBoxDataMember = "";
		lstScenarios.Location = new System.Drawing.Point(115, 176);
		lstScenarios.Name = "lstScenarios";
		lstScenarios.Size = new System.Drawing.Size(222, 158);
		lstScenarios.TabIndex = 9;
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(379, 381);
		Controls.Add(lstScenarios);
		Controls.Add(numn);
		Controls.Add(lbln);
		Controls.Add(chkUseTSS);
		Controls.Add(chkCalculateLS);
		Controls.Add(chkUseC);
		Controls.Add(barC);
		Controls.Add(cmbC);
		Controls.Add(chkErosion);
		Controls.Add(btnOK);
		Controls.Add(btnCancel);
		base.Name = "FormErosion";
		Text = "FormErosion";
		ResumeLayout(false);
		PerformLayout();
	}
}
