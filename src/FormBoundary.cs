using System;
using System.ComponentModel;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

/// <summary>
/// Dialog that creates boundary-condition nodes from a downstream arc layer. Inverts come from a
/// DEM or from the 2D cells layer.
/// </summary>
public class FormBoundary : HelpAwareForm
{
	private FormMain formMain;

	private IContainer components;

	private ItemGridControl cmbOut;

	private Label lblBoundary;

	private NCheckBox chkSelectedOnly;

	private NButton btnOK;

	private NButton btnCancel;

	private ItemGridControl cmbDEM;

	private NRadioButton optDEM;

	private NRadioButton optAttribute;

	private Label label1;

	private NCheckBox chkDelete;

	/// <summary>
	/// Static, so both choices carry over to the next time the dialog opens. They are stored in
	/// FormClosing however the form is closed.
	/// </summary>
	private static bool deleteExisting = true;

	private static bool useDem = true;

	public FormBoundary(FormMain mainForm)
	{
		HelpTopic = 176;
		formMain = mainForm;
		Owner = mainForm;
		InitializeComponent();
		lblBoundary.Text = Localizer2.GetLocalizedString("1725");
		((Control)chkSelectedOnly).Text = Localizer2.GetLocalizedString("1782");
		((Control)btnOK).Text = Localizer2.GetLocalizedString("66");
		((Control)btnCancel).Text = Localizer2.GetLocalizedString("3");
		((Control)optDEM).Text = Localizer2.GetLocalizedString("1708");
		((Control)optAttribute).Text = Localizer2.GetLocalizedString("1783");
		label1.Text = Localizer2.GetLocalizedString("1784");
		((Control)chkDelete).Text = Localizer2.GetLocalizedString("1785");
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyFormStyle);
		base.Load += new EventHandler(FormBoundary_Load);
		base.FormClosing += new FormClosingEventHandler(FormBoundary_FormClosing);
		((Control)btnCancel).Click += new EventHandler(btnCancel_Click);
		((Control)btnOK).Click += new EventHandler(btnOK_Click);
		base.Text = MeshBuilder.AreaLabel();
	}

	private void FormBoundary_FormClosing(object sender, FormClosingEventArgs e)
	{
		deleteExisting = ((CheckBox)chkDelete).Checked;
		useDem = ((RadioButton)optDEM).Checked;
	}

	private void FormBoundary_Load(object sender, EventArgs e)
	{
		AppHelpers.ResizeCheckAndRadioButtons(this);
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		// Index of the mesh builder's DEM layer in cmbDEM. It is read before Add, so it equals the
		// position that name is about to take. It stays -1 if that layer is not listed.
		int num = -1;
		for (int i = 0; i < formMain.GisViewer.Items.Count; i++)
		{
			TGIS_Layer layer = (TGIS_Layer)formMain.GisViewer.Items[i];
			if (TransectManager2.IsGridLayer(layer))
			{
				if (layer.Name == formMain.GetMeshBuilder().DemLayerName)
				{
					num = cmbDEM.ItemList.GetCount();
				}
				cmbDEM.ItemList.Add(layer.Name);
			}
			else if (formMain.GisViewer.Items[i] is TGIS_LayerVector)
			{
				TGIS_LayerVector vectorLayer = (TGIS_LayerVector)formMain.GisViewer.Items[i];
				// Only arc layers that have a file path and are not excluded are offered as
				// downstream layers.
				if (!string.IsNullOrEmpty(vectorLayer.Path) && vectorLayer.DefaultShapeType == TGIS_ShapeType.Arc && !AppHelpers.IsExcludedLayer(vectorLayer))
				{
					cmbOut.ItemList.Add(vectorLayer.Name);
				}
			}
		}
		// With no grid layers, forcing useDem false checks the cells-layer option below.
		// FormClosing then stores that choice.
		if (cmbDEM.ItemList.GetCount() == 0)
		{
			useDem = false;
			((Control)optDEM).Enabled = false;
			cmbDEM.Enabled = false;
		}
		cmbOut.SelectByText(formMain.GetMeshBuilder().OutLayerName);
		cmbDEM.SetSelectedIndex(num);
		((CheckBox)chkDelete).Checked = deleteExisting;
		((RadioButton)optDEM).Checked = useDem;
		((RadioButton)optAttribute).Checked = !useDem;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			if (string.IsNullOrEmpty(cmbOut.Text))
			{
				// Lower-cases the label and drops its last character, so "Downstream layer:"
				// becomes "downstream layer" inside the message.
				string val = lblBoundary.Text.ToLower();
				val = val.Substring(0, Math.Max(val.Length - 1, 0));
				string val2 = string.Format(Localizer2.GetLocalizedString("1719"), val);
				cmbOut.Focus();
				FormMessage.ShowTextWithCaptionAndIcon(val2, base.Text, MessageBoxIcon.Hand);
			}
			else
			{
				// The explicit cast throws if the named layer is not vector; the catch below
				// reports that. A null result means no layer has that name.
				TGIS_LayerVector outLayer = (TGIS_LayerVector)formMain.GisViewer.Get(cmbOut.Text);
				if (outLayer == null)
				{
					string val3 = lblBoundary.Text.ToLower();
					val3 = val3.Substring(0, Math.Max(val3.Length - 1, 0));
					string val4 = string.Format(Localizer2.GetLocalizedString("1719"), val3);
					cmbOut.Focus();
					FormMessage.ShowTextWithCaptionAndIcon(val4, base.Text, MessageBoxIcon.Hand);
				}
				else
				{
					// Stays null when inverts come from the cells layer, and is passed to
					// ImportCellsAsNodes that way.
					TGIS_LayerPixel demLayer = null;
					if (((RadioButton)optDEM).Checked && !formMain.GetTransectManager().TryGetGridLayer(cmbDEM.Text, out demLayer))
					{
						string val5 = ((Control)optDEM).Text;
						val5 = string.Format(Localizer2.GetLocalizedString("1719"), val5);
						cmbDEM.Focus();
						FormMessage.ShowTextWithCaptionAndIcon(val5, base.Text, MessageBoxIcon.Hand);
					}
					else
					{
						// Project settings are written only when the downstream layer actually
						// changed.
						if (formMain.GetMeshBuilder().OutLayerName != cmbOut.Text)
						{
							formMain.GetMeshBuilder().OutLayerName = cmbOut.Text;
							formMain.projectSettings.SaveSettings();
						}
						Enabled = false;
						formMain.GetMeshBuilder().ImportCellsAsNodes(outLayer, ((CheckBox)chkSelectedOnly).Checked, ((CheckBox)chkDelete).Checked, ((RadioButton)optDEM).Checked, demLayer);
						Enabled = true;
						Close();
					}
				}
			}
		}
		catch (Exception ex)
		{
			Enabled = true;
			AppHelpers.ShowErrorDialog(ex, null);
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
		cmbOut = new ItemGridControl();
		lblBoundary = new Label();
		chkSelectedOnly = new NCheckBox();
		btnOK = new NButton();
		btnCancel = new NButton();
		cmbDEM = new ItemGridControl();
		optDEM = new NRadioButton();
		optAttribute = new NRadioButton();
		label1 = new Label();
		chkDelete = new NCheckBox();
		SuspendLayout();
		cmbOut.Location = new System.Drawing.Point(118, 22);
		cmbOut.Name = "cmbOut";
		cmbOut.Size = new System.Drawing.Size(219, 20);
		cmbOut.TabIndex = 1;
		cmbOut.Text = "nComboBox1";
		lblBoundary.AutoSize = true;
		lblBoundary.Location = new System.Drawing.Point(23, 25);
		lblBoundary.Name = "lblBoundary";
		lblBoundary.Size = new System.Drawing.Size(94, 13);
		lblBoundary.TabIndex = 82;
		lblBoundary.Text = "Downstream layer:";
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		((Control)chkSelectedOnly).Location = new System.Drawing.Point(70, 48);
		((Control)chkSelectedOnly).Name = "chkSelectedOnly";
		((Control)chkSelectedOnly).Size = new System.Drawing.Size(222, 17);
		((Control)chkSelectedOnly).TabIndex = 2;
		((Control)chkSelectedOnly).Text = "Selected entities only";
		((Control)btnOK).Location = new System.Drawing.Point(115, 205);
		((Control)btnOK).Name = "btnOK";
		((Control)btnOK).Size = new System.Drawing.Size(75, 23);
		((Control)btnOK).TabIndex = 83;
		((Control)btnOK).Text = "OK";
		((Control)btnCancel).Location = new System.Drawing.Point(196, 205);
		((Control)btnCancel).Name = "btnCancel";
		((Control)btnCancel).Size = new System.Drawing.Size(75, 23);
		((Control)btnCancel).TabIndex = 84;
		((Control)btnCancel).Text = "&Cancel";
		btnCancel.DialogResult = DialogResult.Cancel;
		cmbDEM.Location = new System.Drawing.Point(118, 150);
		cmbDEM.Name = "cmbDEM";
		cmbDEM.Size = new System.Drawing.Size(219, 20);
		cmbDEM.TabIndex = 5;
		cmbDEM.Text = "nComboBox1";
		((Control)optDEM).AutoSize = true;
		optDEM.ButtonProperties.BorderOffset = 2;
		((Control)optDEM).Location = new System.Drawing.Point(70, 127);
		((Control)optDEM).Name = "optDEM";
		((Control)optDEM).Size = new System.Drawing.Size(74, 17);
		((Control)optDEM).TabIndex = 4;
		((Control)optDEM).Text = "DEM layer";
		((Control)optAttribute).AutoSize = true;
		optAttribute.ButtonProperties.BorderOffset = 2;
		((Control)optAttribute).Location = new System.Drawing.Point(70, 104);
		((Control)optAttribute).Name = "optAttribute";
		((Control)optAttribute).Size = new System.Drawing.Size(88, 17);
		((Control)optAttribute).TabIndex = 3;
		((Control)optAttribute).Text = "2D cells layer";
		label1.AutoSize = true;
		label1.Location = new System.Drawing.Point(23, 77);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(106, 13);
		label1.TabIndex = 88;
		label1.Text = "Invert elevation from:";
		chkDelete.ButtonProperties.BorderOffset = 2;
		((Control)chkDelete).Location = new System.Drawing.Point(26, 176);
		((Control)chkDelete).Name = "chkDelete";
		((Control)chkDelete).Size = new System.Drawing.Size(256, 17);
		((Control)chkDelete).TabIndex = 6;
		((Control)chkDelete).Text = "Delete existing boundary condition entities";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(386, 240);
		base.Controls.Add(chkDelete);
		base.Controls.Add(label1);
		base.Controls.Add(cmbDEM);
		base.Controls.Add(optDEM);
		base.Controls.Add(optAttribute);
		base.Controls.Add(btnOK);
		base.Controls.Add(btnCancel);
		base.Controls.Add(cmbOut);
		base.Controls.Add(lblBoundary);
		base.Controls.Add(chkSelectedOnly);
		base.Name = "FormBoundary";
		base.Text = "FormBoundary";
		ResumeLayout(false);
		PerformLayout();
	}
}
