using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

/// <summary>
/// Picks fields of another layer of the map to add to the layer being restructured: the fields of
/// the chosen layer are listed with check boxes, and OK hands copies of the checked ones (with
/// their settings on that layer) in checkedFields.
/// </summary>
public class FormImportStructure : Form
{
	private readonly FormMain formMain;

	private readonly ComboBox cmbLayer;

	private readonly CheckedListBox lstFields;

	private readonly List<TGIS_LayerVector> layers = new List<TGIS_LayerVector>();

	/// <summary>The checked fields, set when the form is closed with OK.</summary>
	internal List<TField> checkedFields;

	public FormImportStructure(FormMain formMain)
	{
		this.formMain = formMain;
		Text = Startup2.GetAppTitle();
		StartPosition = FormStartPosition.CenterParent;
		MinimizeBox = false;
		ShowInTaskbar = false;
		ClientSize = new Size(360, 400);
		cmbLayer = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(8, 8), Width = 344, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
		lstFields = new CheckedListBox { Location = new Point(8, 38), Size = new Size(344, 316), CheckOnClick = true, IntegralHeight = false, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
		Button btnOK = new Button { Text = Localizer2.GetLocalizedString("4"), Location = new Point(196, 364), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		Button btnCancel = new Button { Text = Localizer2.GetLocalizedString("3"), DialogResult = DialogResult.Cancel, Location = new Point(277, 364), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		btnOK.Click += btnOK_Click;
		AcceptButton = btnOK;
		CancelButton = btnCancel;
		Controls.AddRange(new Control[] { cmbLayer, lstFields, btnOK, btnCancel });
		for (int i = 0; i < formMain.mapViewer.Items.Count; i++)
		{
			if (formMain.mapViewer.Items[i] is TGIS_LayerVector layer)
			{
				layers.Add(layer);
				cmbLayer.Items.Add(layer.Caption ?? layer.Name);
			}
		}
		cmbLayer.SelectedIndexChanged += delegate { FillFields(); };
		if (layers.Count > 0)
		{
			cmbLayer.SelectedIndex = 0;
		}
	}

	private void FillFields()
	{
		lstFields.Items.Clear();
		if (cmbLayer.SelectedIndex < 0)
		{
			return;
		}
		foreach (TGIS_FieldInfo field in layers[cmbLayer.SelectedIndex].Fields)
		{
			if (!field.Deleted && !field.IsUID)
			{
				lstFields.Items.Add(field.Name);
			}
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		checkedFields = new List<TField>();
		TGIS_LayerVector layer = cmbLayer.SelectedIndex >= 0 ? layers[cmbLayer.SelectedIndex] : null;
		foreach (object item in lstFields.CheckedItems)
		{
			TField field = TField.FindField(layer, item.ToString());
			if (field != null)
			{
				checkedFields.Add(field.Clone());
			}
		}
		DialogResult = DialogResult.OK;
	}
}
