/*
 * Dialog that collects the layers for building a 2D mesh: bounding, obstruction, nodes and edge
 * layers, an elevation source (a points layer or a DEM grid), optional breaklines, and whether to
 * use only the selected bounding shapes. On load it sorts the viewer's vector layers into pickers
 * by shape type and puts grid layers in the DEM picker. It preselects names from the 2D setup
 * object and restores three static choices kept between openings. OK validates the choices, writes
 * them back to the 2D setup, builds a Py2DCreateMesh tool configured from the checkboxes, and
 * closes the form.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TatukGIS.NDK;

public class Form2DMesh : HelpAwareForm
{
	/// <summary>
	/// Static, so the choice outlives each dialog instance; written in Form2DMesh_FormClosing and
	/// read back in Form2DMesh_Load.
	/// </summary>
	private static bool useDemElevation;

	/// <summary>
	/// Index into cmbPoints; Load resets it to 0 when out of range, e.g. -1 saved when nothing was
	/// selected, or 1 when the second entry is no longer offered.
	/// </summary>
	private static int pointsLayerIndex;

	private static bool useBreaklines;

	private FormMain formMain;

	/// <summary>
	/// Stays null unless btnOK_Click passes every check.
	/// </summary>
	internal PCSWMM.Scripts.Py2DCreateMesh createMeshTool;

	private IContainer components;

	private NButton btnOK;

	private NButton btnCancel;

	private ItemGridControl cmb2DNodes;

	private ItemGridControl cmbObstruction;

	private System.Windows.Forms.Label label1;

	private ItemGridControl cmbBounding;

	private System.Windows.Forms.Label lblBounding;

	private System.Windows.Forms.Label lblPoints;

	private ItemGridControl cmbEdge;

	private System.Windows.Forms.Label label2;

	private NRadioButton optAttribute;

	private System.Windows.Forms.Label label3;

	private NRadioButton optDEM;

	private ItemGridControl cmbDEM;

	private ItemGridControl cmbPoints;

	private ItemGridControl cmbBreakline;

	private NCheckBox chkBreakline;

	private NCheckBox chkSelectedOnly;

	public Form2DMesh(FormMain mainForm)
	{
		HelpTopic = 175;
		formMain = mainForm;
		Owner = mainForm;
		InitializeComponent();
		btnOK.Text = Localizer2.GetLocalizedString("66");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		label1.Text = Localizer2.GetLocalizedString("1702");
		lblBounding.Text = Localizer2.GetLocalizedString("1703");
		lblPoints.Text = Localizer2.GetLocalizedString("1704");
		label2.Text = Localizer2.GetLocalizedString("1705");
		optAttribute.Text = Localizer2.GetLocalizedString("1706");
		label3.Text = Localizer2.GetLocalizedString("1707");
		optDEM.Text = Localizer2.GetLocalizedString("1708");
		btnOK.Click += btnOK_Click;
		btnCancel.Click += btnCancel_Click;
		Load += Form2DMesh_Load;
		this.Text = Localizer2.GetLocalizedString("1709");
		cmbDEM.Text = null;
		cmb2DNodes.Text = null;
		cmbBounding.Text = null;
		cmbObstruction.Text = null;
		chkBreakline.Text = Localizer2.GetLocalizedString("5349");
		FormMain.ApplyFormStyle(this);
		// If the localized labels reach past the pickers, pickers are realigned at the labels'
		// right edge and labels end 6 pixels left of that, e.g. labels ending at 130 against
		// pickers at 120: 127 > 120, so pickers use 130 and labels end at 124.
		int num = AppHelpers.GetMaxRightEdge(new Control[] { lblBounding, lblPoints, label1, label2 });
		if (num - 3 > cmb2DNodes.Location.X)
		{
			AppHelpers.AlignControlsLeft(new Control[] { cmbBounding, cmb2DNodes, cmbObstruction, cmbEdge, cmbPoints, cmbDEM, cmbBreakline }, num, true);
			num -= 6;
			AppHelpers.AlignControlsRight(new Control[] { lblBounding, lblPoints, label1, label2 }, num);
		}
	}

	private void Form2DMesh_Load(object sender, EventArgs e)
	{
		AppHelpers.ResizeCheckAndRadioButtons(this);
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		AcceptButton = btnOK;
		CancelButton = btnCancel;
		// Subscribed before the possible early Close below, so the statics are saved on that path
		// too.
		FormClosing += Form2DMesh_FormClosing;
		bool pointsLayerFound = false;
		for (int i = 0; i < formMain.GisViewer.Items.Count; i++)
		{
			TGIS_Layer layer = (TGIS_Layer)formMain.GisViewer.Items[i];
			if (layer is TGIS_LayerVector)
			{
				TGIS_LayerVector tGIS_LayerVector = layer as TGIS_LayerVector;
				// Layers without a file path and cell layers are never offered.
				if (!string.IsNullOrEmpty(tGIS_LayerVector.Path) && !VectorLayerExtensions.IsCellLayerType(tGIS_LayerVector))
				{
					if (tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Point)
					{
						cmb2DNodes.items.Add(tGIS_LayerVector.Name);
						// Only marks the setup's elevation points layer as present if it is a
						// point layer, compared ignoring case and surrounding spaces.
						if (AppHelpers.EqualsIgnoreCaseTrimmed(tGIS_LayerVector.Name, formMain.Get2DSetup().ElevationPointsLayerName))
						{
							pointsLayerFound = true;
						}
					}
					else if (tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon)
					{
						cmbBounding.items.Add(tGIS_LayerVector.Name);
						cmbObstruction.items.Add(tGIS_LayerVector.Name);
					}
					else if (tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Arc)
					{
						cmbEdge.items.Add(tGIS_LayerVector.Name);
						cmbBreakline.items.Add(tGIS_LayerVector.Name);
					}
				}
			}
			else if (TransectManager2.IsGridLayer(layer))
			{
				cmbDEM.items.Add(layer.Name);
			}
		}
		// The nodes layer is always entry 0; a distinct elevation points layer becomes entry 1 and
		// is preselected.
		cmbPoints.items.Add(formMain.Get2DSetup().NodesLayerName);
		if (pointsLayerFound && formMain.Get2DSetup().ElevationPointsLayerName != formMain.Get2DSetup().NodesLayerName)
		{
			cmbPoints.items.Add(formMain.Get2DSetup().ElevationPointsLayerName);
			pointsLayerIndex = cmbPoints.items.Count - 1;
		}
		if (pointsLayerIndex < 0 || pointsLayerIndex >= cmbPoints.items.Count)
		{
			pointsLayerIndex = 0;
		}
		cmbPoints.SelectedIndex(pointsLayerIndex);
		// Without any polygon layer there is no bounding choice, so the setup dialog opens instead
		// and the rest of Load is skipped.
		if (cmbBounding.items.Count == 0)
		{
			Close();
			formMain.Show2DSetupDialog();
			return;
		}
		cmbBounding.DisplayText(formMain.Get2DSetup().BoundingLayerName);
		cmbObstruction.DisplayText(formMain.Get2DSetup().GetObstructionLayerName());
		cmb2DNodes.DisplayText(formMain.Get2DSetup().NodesLayerName);
		cmbEdge.DisplayText(formMain.Get2DSetup().EdgeLayerName);
		cmbDEM.DisplayText(formMain.Get2DSetup().DemLayerName);
		cmbBreakline.DisplayText(formMain.Get2DSetup().BreaklineLayerName);
		optAttribute.Checked = !useDemElevation;
		optDEM.Checked = useDemElevation;
		cmbDEM.DisplayText(formMain.Get2DSetup().DemLayerName);
		chkBreakline.Checked = useBreaklines;
		chkBreakline.CheckedChanged += chkBreakline_CheckedChanged;
		// Called directly because Checked was set before the handler was attached, so
		// cmbBreakline.Enabled is synced here.
		chkBreakline_CheckedChanged(null, null);
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("10852");
		cmbBounding.SelectedIndexChanged(cmbBounding_SelectedIndexChanged);
		cmbBounding_SelectedIndexChanged(null, null);
	}

	/// <summary>
	/// Enables chkSelectedOnly only when the chosen bounding layer resolves by name in the viewer
	/// and has at least one selected shape.
	/// </summary>
	private void cmbBounding_SelectedIndexChanged(object sender, EventArgs e)
	{
		List<long> list = null;
		if (cmbBounding.SelectedIndex() >= 0)
		{
			TGIS_LayerVector tGIS_LayerVector = formMain.GisViewer.Get(cmbBounding.Text) as TGIS_LayerVector;
			if (tGIS_LayerVector != null)
			{
				list = AppHelpers.GetSelectedShapeIds(tGIS_LayerVector);
			}
		}
		chkSelectedOnly.Enabled = list != null && list.Count > 0;
	}

	private void chkBreakline_CheckedChanged(object sender, EventArgs e)
	{
		cmbBreakline.Enabled = chkBreakline.Checked;
	}

	private void Form2DMesh_FormClosing(object sender, FormClosingEventArgs e)
	{
		useDemElevation = optDEM.Checked;
		// May store -1; Load clamps it next time.
		pointsLayerIndex = cmbPoints.SelectedIndex();
		useBreaklines = chkBreakline.Checked;
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Any failed check leaves the dialog open with focus on the offending picker; only full
	/// success closes it.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		if (Form2DSetup.ValidateLayerChoice(cmbBounding, lblBounding.Text.ToLower(), false))
		{
			if (Form2DSetup.ValidateLayerChoice(cmb2DNodes, lblPoints.Text.ToLower(), true))
			{
				// A DEM layer is required for breaklines as well as for DEM elevation.
				if (optDEM.Checked || chkBreakline.Checked)
				{
					if (cmbDEM.SelectedIndex() < 0)
					{
						cmbDEM.Focus();
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1710"), MessageBoxIcon.Hand);
						return;
					}
				}
				if (chkBreakline.Checked && string.IsNullOrEmpty(cmbBreakline.Text))
				{
					string text = string.Format(Localizer2.GetLocalizedString("1719"), chkBreakline.Text.ToLower());
					cmbBreakline.Focus();
					FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
					return;
				}
				formMain.Get2DSetup().SetBoundingLayerName(cmbBounding.Text);
				formMain.Get2DSetup().SetObstructionLayerName(cmbObstruction.Text);
				formMain.Get2DSetup().SetNodesLayerName(cmb2DNodes.Text);
				formMain.Get2DSetup().SetEdgeLayerName(cmbEdge.Text);
				// Breakline, DEM and points names are written only when that option is used, so
				// the setup keeps its earlier values otherwise.
				if (chkBreakline.Checked)
				{
					formMain.Get2DSetup().SetBreaklineLayerName(cmbBreakline.Text);
				}
				if (optDEM.Checked)
				{
					formMain.Get2DSetup().SetDemLayerName(cmbDEM.Text);
				}
				else
				{
					formMain.Get2DSetup().SetElevationPointsLayerName(cmbPoints.Text);
				}
				createMeshTool = new PCSWMM.Scripts.Py2DCreateMesh();
				createMeshTool.UseBreaklines = chkBreakline.Checked;
				createMeshTool.UseDEMElevation = optDEM.Checked;
				// A check left on while chkSelectedOnly is disabled is ignored here.
				createMeshTool.SelectedOnly = chkSelectedOnly.Enabled && chkSelectedOnly.Checked;
				// Mesh entities are passed only when the setup yields its entities layer.
				if (formMain.Get2DSetup().TryGetMeshEntitiesLayer(out TGIS_LayerVector value))
				{
					createMeshTool.SetEntitiesFromGUI(chkSelectedOnly.Enabled && chkSelectedOnly.Checked, value);
				}
				Close();
				return;
			}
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
	/// Designer layout; the constructor and Load replace the English texts with localized strings.
	/// </summary>
	private void InitializeComponent()
	{
		btnOK = new NButton();
		btnCancel = new NButton();
		cmb2DNodes = new ItemGridControl();
		cmbObstruction = new ItemGridControl();
		label1 = new System.Windows.Forms.Label();
		cmbBounding = new ItemGridControl();
		lblBounding = new System.Windows.Forms.Label();
		lblPoints = new System.Windows.Forms.Label();
		cmbEdge = new ItemGridControl();
		label2 = new System.Windows.Forms.Label();
		optAttribute = new NRadioButton();
		label3 = new System.Windows.Forms.Label();
		optDEM = new NRadioButton();
		cmbDEM = new ItemGridControl();
		cmbPoints = new ItemGridControl();
		cmbBreakline = new ItemGridControl();
		chkBreakline = new NCheckBox();
		chkSelectedOnly = new NCheckBox();
		SuspendLayout();
		btnOK.Location = new System.Drawing.Point(106, 340);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 17;
		btnOK.Text = "OK";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(187, 340);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 18;
		btnCancel.Text = "&Cancel";
		cmb2DNodes.IsHighlighted(false);
		cmb2DNodes.HighlightColor(System.Drawing.Color.White);
		cmb2DNodes.Caption(null);
		cmb2DNodes.PopupWidth(219);
		cmb2DNodes.IsActive(true);
		cmb2DNodes.Location = new System.Drawing.Point(120, 78);
		cmb2DNodes.Name = "cmb2DNodes";
		cmb2DNodes.Size = new System.Drawing.Size(219, 20);
		cmb2DNodes.TabIndex = 5;
		cmbObstruction.IsHighlighted(false);
		cmbObstruction.HighlightColor(System.Drawing.Color.White);
		cmbObstruction.Caption(null);
		cmbObstruction.PopupWidth(219);
		cmbObstruction.IsActive(true);
		cmbObstruction.Location = new System.Drawing.Point(120, 52);
		cmbObstruction.Name = "cmbObstruction";
		cmbObstruction.Size = new System.Drawing.Size(219, 20);
		cmbObstruction.TabIndex = 3;
		label1.AutoSize = true;
		label1.Location = new System.Drawing.Point(27, 55);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(89, 13);
		label1.TabIndex = 56;
		label1.Text = "Obstruction layer:";
		cmbBounding.IsHighlighted(false);
		cmbBounding.HighlightColor(System.Drawing.Color.White);
		cmbBounding.Caption(null);
		cmbBounding.PopupWidth(219);
		cmbBounding.IsActive(true);
		cmbBounding.Location = new System.Drawing.Point(120, 26);
		cmbBounding.Name = "cmbBounding";
		cmbBounding.Size = new System.Drawing.Size(219, 20);
		cmbBounding.TabIndex = 1;
		lblBounding.AutoSize = true;
		lblBounding.Location = new System.Drawing.Point(27, 29);
		lblBounding.Name = "lblBounding";
		lblBounding.Size = new System.Drawing.Size(80, 13);
		lblBounding.TabIndex = 55;
		lblBounding.Text = "Bounding layer:";
		lblPoints.AutoSize = true;
		lblPoints.Location = new System.Drawing.Point(27, 81);
		lblPoints.Name = "lblPoints";
		lblPoints.Size = new System.Drawing.Size(81, 13);
		lblPoints.TabIndex = 57;
		lblPoints.Text = "2D nodes layer:";
		cmbEdge.IsHighlighted(false);
		cmbEdge.HighlightColor(System.Drawing.Color.White);
		cmbEdge.Caption(null);
		cmbEdge.PopupWidth(219);
		cmbEdge.IsActive(true);
		cmbEdge.Location = new System.Drawing.Point(120, 104);
		cmbEdge.Name = "cmbEdge";
		cmbEdge.Size = new System.Drawing.Size(219, 20);
		cmbEdge.TabIndex = 6;
		label2.AutoSize = true;
		label2.Location = new System.Drawing.Point(27, 107);
		label2.Name = "label2";
		label2.Size = new System.Drawing.Size(60, 13);
		label2.TabIndex = 59;
		label2.Text = "Edge layer:";
		optAttribute.AutoSize = true;
		optAttribute.ButtonProperties.BorderOffset = 2;
		optAttribute.Location = new System.Drawing.Point(55, 153);
		optAttribute.Name = "optAttribute";
		optAttribute.Size = new System.Drawing.Size(78, 17);
		optAttribute.TabIndex = 7;
		optAttribute.Text = "points layer";
		label3.AutoSize = true;
		label3.Location = new System.Drawing.Point(27, 133);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(147, 13);
		label3.TabIndex = 61;
		label3.Text = "Invert elevation attribute from:";
		optDEM.AutoSize = true;
		optDEM.ButtonProperties.BorderOffset = 2;
		optDEM.Location = new System.Drawing.Point(55, 202);
		optDEM.Name = "optDEM";
		optDEM.Size = new System.Drawing.Size(74, 17);
		optDEM.TabIndex = 7;
		optDEM.Text = "DEM layer";
		cmbDEM.IsHighlighted(false);
		cmbDEM.HighlightColor(System.Drawing.Color.White);
		cmbDEM.Caption(null);
		cmbDEM.PopupWidth(219);
		cmbDEM.IsActive(true);
		cmbDEM.Location = new System.Drawing.Point(120, 226);
		cmbDEM.Name = "cmbDEM";
		cmbDEM.Size = new System.Drawing.Size(219, 20);
		cmbDEM.TabIndex = 9;
		cmbPoints.IsHighlighted(false);
		cmbPoints.HighlightColor(System.Drawing.Color.White);
		cmbPoints.Caption(null);
		cmbPoints.PopupWidth(219);
		cmbPoints.IsActive(true);
		cmbPoints.Location = new System.Drawing.Point(120, 176);
		cmbPoints.Name = "cmbPoints";
		cmbPoints.Size = new System.Drawing.Size(219, 20);
		cmbPoints.TabIndex = 8;
		cmbBreakline.IsHighlighted(false);
		cmbBreakline.HighlightColor(System.Drawing.Color.White);
		cmbBreakline.Caption(null);
		cmbBreakline.PopupWidth(219);
		cmbBreakline.IsActive(true);
		cmbBreakline.Location = new System.Drawing.Point(120, 276);
		cmbBreakline.Name = "cmbBreakline";
		cmbBreakline.Size = new System.Drawing.Size(219, 20);
		cmbBreakline.TabIndex = 11;
		chkBreakline.AutoSize = true;
		chkBreakline.ButtonProperties.BorderOffset = 2;
		chkBreakline.Location = new System.Drawing.Point(55, 253);
		chkBreakline.Name = "chkBreakline";
		chkBreakline.Size = new System.Drawing.Size(95, 17);
		chkBreakline.TabIndex = 10;
		chkBreakline.Text = "Breakline layer";
		chkSelectedOnly.AutoSize = true;
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		chkSelectedOnly.Location = new System.Drawing.Point(55, 306);
		chkSelectedOnly.Name = "chkSelectedOnly";
		chkSelectedOnly.Size = new System.Drawing.Size(95, 17);
		chkSelectedOnly.TabIndex = 12;
		chkSelectedOnly.Text = "Breakline layer";
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(368, 375);
		Controls.Add(chkSelectedOnly);
		Controls.Add(cmbBreakline);
		Controls.Add(chkBreakline);
		Controls.Add(cmbPoints);
		Controls.Add(cmbDEM);
		Controls.Add(optDEM);
		Controls.Add(label3);
		Controls.Add(optAttribute);
		Controls.Add(cmbEdge);
		Controls.Add(label2);
		Controls.Add(cmb2DNodes);
		Controls.Add(cmbObstruction);
		Controls.Add(label1);
		Controls.Add(cmbBounding);
		Controls.Add(lblBounding);
		Controls.Add(lblPoints);
		Controls.Add(btnOK);
		Controls.Add(btnCancel);
		base.Name = "Form2DMesh";
		ResumeLayout(performLayout: false);
		PerformLayout();
	}
}
