/*
 * Builds a checklist of the viewer's layers and removes the checked ones. InitializeComponent
 * creates the controls with fixed English texts; the constructor then applies localized texts and
 * adjusts sizes to fit them. The list is filled in the Load handler, which reads the main form's
 * viewer items and the current layer. OK sends each checked layer's Tag, the TGIS_Layer, to
 * formMain.RemoveLayer and then closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

/// <summary>
/// Removes several map layers at once: the layers of the map are listed with check boxes (the
/// current one checked), and each checked layer is removed the way the single remove command does.
/// With results present, the 2D cells layer, which the results need, is not offered.
/// </summary>
public class FormRemoveMultiLayers : HelpAwareForm
{
	private FormMain formMain;

	private bool hasResults;

	private IContainer components;

	private ThemedListBox lstLayers;

	private NButton btnOK;

	private NButton btnCancel;

	private NButton btnClearAll;

	private NButton btnSelectAll;

	private Label label1;

	public FormRemoveMultiLayers(FormMain mainForm, bool hasResults)
	{
		HelpTopic = 10;
		InitializeComponent();
		formMain = mainForm;
		this.hasResults = hasResults;
		Owner = mainForm;
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnClearAll.Text = Localizer2.GetLocalizedString("1057");
		btnSelectAll.Text = Localizer2.GetLocalizedString("1058");
		label1.Text = Localizer2.GetLocalizedString("8084");
		Text = Localizer2.GetLocalizedString("8458");
		btnOK.Text = Localizer2.GetLocalizedString("5159");
		FormMain.ApplyButtonTheme(this);
		// Widens Select all when its localized text plus a gap is wider than the button, and moves
		// Clear all right by the same amount so they do not overlap; with text 100 wide and gap 10
		// against a 75-wide button, both change by 35.
		int width = AppHelpers.MeasureTextWidth(btnSelectAll.Text, btnSelectAll.Font) + LayoutHelpers.LabelGap;
		if (width > btnSelectAll.Width)
		{
			width -= btnSelectAll.Width;
			btnSelectAll.Width += width;
			btnClearAll.Location = new Point(btnClearAll.Location.X + width, btnClearAll.Location.Y);
		}
		lstLayers.IntegralHeight = false;
		// Stretches the list down to one ControlGap above the bottom button row, so its height
		// follows the designer positions.
		lstLayers.Height = btnCancel.Location.Y - LayoutHelpers.ControlGap - lstLayers.Location.Y;
		Load += FormRemoveMultiLayers_Load;
	}

	private void FormRemoveMultiLayers_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		TGIS_Layer current = formMain.GetCurrentLayer();
		for (int i = 0; i < formMain.Viewer.Items.Count; i++)
		{
			TGIS_Layer layer = (TGIS_Layer)formMain.Viewer.Items[i];
			// The measuring layer is matched by name, ignoring case and surrounding spaces, and is
			// never offered.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, "_Measure_Layer_"))
			{
				continue;
			}
			if (hasResults && VectorLayerExtensions.Is2DCellsLayer(layer))
			{
				continue;
			}
			NListBoxItem item = new NListBoxItem(layer.Name);
			item.Tag = layer;
			// Reference comparison, so only the layer object returned by GetCurrentLayer starts
			// checked; if it returns null, nothing starts checked.
			item.Checked = layer == current;
			lstLayers.Items.Add(item);
		}
		// Makes the OK text plural only for English and only when more than one layer is listed;
		// other languages keep the localized text.
		if (Localizer2.GetLanguage() == Localizer2.Languages.English && lstLayers.Items.Count > 1)
		{
			btnOK.Text += "s";
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// Checked layers are gathered first and removed in a second pass, in list order.
		List<TGIS_Layer> layers = new List<TGIS_Layer>();
		for (int i = 0; i < lstLayers.Items.Count; i++)
		{
			if (lstLayers.Items[i].Checked)
			{
				layers.Add((TGIS_Layer)lstLayers.Items[i].Tag);
			}
		}
		for (int i = 0; i < layers.Count; i++)
		{
			formMain.RemoveLayer(layers[i]);
		}
		Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void btnClearAll_Click(object sender, EventArgs e)
	{
		for (int i = 0; i < lstLayers.Items.Count; i++)
		{
			lstLayers.Items[i].Checked = false;
		}
	}

	private void btnSelectAll_Click(object sender, EventArgs e)
	{
		for (int i = 0; i < lstLayers.Items.Count; i++)
		{
			lstLayers.Items[i].Checked = true;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout; the constructor later replaces these texts with localized ones and resizes
	/// the list and the Select all and Clear all buttons.
	/// </summary>
	private void InitializeComponent()
	{
		lstLayers = new ThemedListBox();
		btnOK = new NButton();
		btnCancel = new NButton();
		btnClearAll = new NButton();
		btnSelectAll = new NButton();
		label1 = new Label();
		SuspendLayout();
		lstLayers.CheckBoxes = true;
		lstLayers.ColumnOnLeft = false;
		lstLayers.Location = new Point(12, 32);
		lstLayers.Name = "lstLayers";
		lstLayers.Size = new Size(357, 284);
		lstLayers.TabIndex = 0;
		btnOK.Location = new Point(213, 322);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 3;
		btnOK.Text = "&OK";
		btnOK.Click += btnOK_Click;
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(294, 322);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 4;
		btnCancel.Text = "&Cancel";
		btnCancel.Click += btnCancel_Click;
		btnClearAll.Location = new Point(93, 322);
		btnClearAll.Name = "btnClearAll";
		btnClearAll.Size = new Size(75, 23);
		btnClearAll.TabIndex = 2;
		btnClearAll.Text = "C&lear all";
		btnClearAll.Click += btnClearAll_Click;
		btnSelectAll.Location = new Point(12, 322);
		btnSelectAll.Name = "btnSelectAll";
		btnSelectAll.Size = new Size(75, 23);
		btnSelectAll.TabIndex = 1;
		btnSelectAll.Text = "Select &all";
		btnSelectAll.Click += btnSelectAll_Click;
		label1.Location = new Point(12, 16);
		label1.Name = "label1";
		label1.Size = new Size(88, 13);
		label1.TabIndex = 18;
		label1.Text = "Layers:";
		AcceptButton = btnOK;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(381, 354);
		Controls.Add(label1);
		Controls.Add(btnClearAll);
		Controls.Add(btnSelectAll);
		Controls.Add(btnCancel);
		Controls.Add(btnOK);
		Controls.Add(lstLayers);
		FormBorderStyle = FormBorderStyle.Fixed3D;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormRemoveMultiLayers";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterScreen;
		Text = "Remove Multiple Layers";
		ResumeLayout(false);
	}
}
