/*
 * A dialog that writes the features of the current polygon or line layer into a new DEM, setting
 * every covered cell to the feature's chosen attribute. The constructor builds the controls,
 * localizes them and wires the handlers. Load fills the source list from the viewer and the
 * attribute list from the current layer, then restores the last choices. Create runs
 * ValidateInputs and then the coordinate-system check, which may switch the viewer's system. It
 * prepares the output through LayerContext, wraps the source DEM in a FloatGrid, writes the
 * features into it and saves it. The static fields carry the user's choices from one opening of
 * the dialog to the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

/// <summary>
/// The add raster tool: the features of the current polygon or line layer are written into a copy
/// of a DEM, each cell under a feature taking the value of the chosen attribute.
/// </summary>
public class FormAddFeature : HelpAwareForm
{
	/// <summary>
	/// The three static fields are shared by every instance in the process; FormClosing writes them
	/// and Load reads them back.
	/// </summary>
	private static string lastSourceDem;

	private static string lastDemPath;

	private static bool lastSelectedOnly = true;

	private FormMain formMain;

	/// <summary>
	/// Set in Load from the current vector layer and null when there is none; ValidateInputs
	/// rejects the null case.
	/// </summary>
	private TGIS_LayerVector featureLayer;

	private IContainer components;

	private StyledToolbar barDEM;

	private NCommand optionsPopupCommand;

	private ComboBoxWithDefaultText cmbSrcDEM;

	private ComboBoxWithDefaultText cmbAttributes;

	private Label lblTitle;

	private Label lblNotes;

	private Label lblSrcDEM;

	private Label lblAttribute;

	private Label lblDEM;

	private CaptionTextBox txtDEMPath;

	private NCheckBox chkSelectedOnly;

	private NButton btnCreate;

	private NButton btnCancel;

	public FormAddFeature()
	{
		InitializeComponent();
		AppHelpers.ConfigureDialog(this, btnCreate, btnCancel, FormMain.ApplyChildFormStyle);
		LocalizeControls();
		Load += FormAddFeature_Load;
		FormClosing += FormAddFeature_FormClosing;
		btnCreate.Click += btnCreate_Click;
		btnCancel.Click += btnCancel_Click;
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		LayoutHelpers.AlignRightOf(barDEM, txtDEMPath);
	}

	private void LocalizeControls()
	{
		// formMain must be set here, because the constructor runs this before Load, and Load uses
		// formMain.
		Owner = formMain = AppContext.MainForm;
		Text = lblTitle.Text = Localizer2.GetLocalizedString("10298");
		lblNotes.Text = Localizer2.GetLocalizedString("10299");
		lblSrcDEM.Text = Localizer2.GetLocalizedString("9148") + AppConstants.ColonSeparator();
		lblAttribute.Text = Localizer2.GetLocalizedString("10145") + AppConstants.ColonSeparator();
		lblDEM.Text = Localizer2.GetLocalizedString("9129") + AppConstants.ColonSeparator();
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
		optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9130");
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("1713");
		btnCreate.Text = Localizer2.GetLocalizedString("598");
		btnCancel.Text = Localizer2.GetLocalizedString("199");
		AppHelpers.ResizeCheckAndRadioButtons(this);
	}

	private void FormAddFeature_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		ViewerExtensions.CopyFileLayerNames(cmbSrcDEM, formMain.GisViewer);
		LayerContext.Instance.FillLayerList(cmbSrcDEM, lastSourceDem);
		featureLayer = formMain.GetCurrentVectorLayer();
		if (featureLayer != null)
		{
			// The attribute list is only filled when a vector layer is current; otherwise it stays
			// empty.
			FormPoints2DEM.FillPointFields(cmbAttributes, featureLayer.Name);
		}
		txtDEMPath.Text = lastDemPath;
		chkSelectedOnly.Checked = lastSelectedOnly;
	}

	private void FormAddFeature_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Choices are saved on every close, including Cancel and a close after a failed
		// validation.
		lastSourceDem = cmbSrcDEM.Text;
		lastDemPath = txtDEMPath.Text;
		lastSelectedOnly = chkSelectedOnly.Checked;
	}

	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		LayerContext.Instance.ChooseDemOutput(txtDEMPath, AppHelpers.StripUnitSuffix(lblDEM.Text), cmbSrcDEM);
	}

	private void btnCreate_Click(object sender, EventArgs e)
	{
		if (!ValidateInputs())
		{
			return;
		}
		// The viewer's coordinate system and extent are captured first, so the finally block can
		// put both back if the check below changes the system.
		TGIS_CSCoordinateSystem originalCS = formMain.GisViewer.CS;
		TGIS_Extent visibleExtent = formMain.GisViewer.VisibleExtent;
		bool coordinateSystemChanged = false;
		try
		{
			TGIS_Layer demLayer = VectorLayerExtensions.FindLayerByName(formMain.GisViewer, cmbSrcDEM.Text);
			// A false result returns through the finally block, which still restores the
			// coordinate system if coordinateSystemChanged was set.
			if (!formMain.CheckLayerCoordinateSystems(demLayer, new List<TGIS_Layer> { featureLayer }, out coordinateSystemChanged))
			{
				return;
			}
			Enabled = false;
			LayerContext.Instance.Initialize(txtDEMPath.Text, demLayer);
			// The cast throws InvalidCastException when the named layer is not a pixel layer; the
			// catch below shows it as an error.
			FloatGrid grid = new FloatGrid((TGIS_LayerPixel)demLayer);
			WriteFeatures(grid, FormSelect.GetSelectedValueText(cmbAttributes));
			LayerContext.Instance.SaveAndRefresh(grid);
			Enabled = true;
			// The dialog only closes on success; on an exception it stays open, and the finally
			// block re-enables it.
			Close();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (coordinateSystemChanged)
			{
				formMain.SetCoordinateSystem(originalCS);
				formMain.GisViewer.VisibleExtent = visibleExtent;
			}
			Enabled = true;
		}
	}

	/// <summary>
	/// The cells inside each polygon, or along each line, take the feature's value; features later
	/// in the layer overwrite earlier ones where they overlap.
	/// </summary>
	private void WriteFeatures(FloatGrid grid, string fieldName)
	{
		// Selected-only mode was checked in ValidateInputs to have at least one id, so an empty
		// list here comes only from a layer with no shapes.
		List<long> ids = chkSelectedOnly.Checked ? AppHelpers.GetSelectedShapeIds(featureLayer) : AppHelpers.GetAllShapeIds(featureLayer);
		for (int i = 0; i < ids.Count; i++)
		{
			TGIS_Shape shape = featureLayer.GetShape(ids[i]);
			if (shape == null)
			{
				continue;
			}
			shape = shape.MakeEditable();
			float value = AppHelpers.ToFloatOrZero(shape.GetField(fieldName));
			List<SamplePoint> cells;
			// Only the layer's default type was validated, not each shape, so any shape that is
			// not an arc is treated as a polygon through AsPolygon.
			if (shape is TGIS_ShapeArc arc)
			{
				cells = grid.FindCellsInArc(arc, false);
			}
			else
			{
				cells = grid.FindCellsInPolygon(shape.AsPolygon(), false);
			}
			for (int j = 0; j < cells.Count; j++)
			{
				// Cells are written in id order, so with overlapping features A then B, the shared
				// cells end with B's value.
				grid.SetValue(cells[j].index.X, cells[j].index.Y, value);
			}
		}
	}

	private bool ValidateInputs()
	{
		// A missing layer, a wrong shape type and an empty selection all show the same two-part
		// message.
		if (featureLayer == null || (featureLayer.DefaultShapeType != TGIS_ShapeType.Polygon && featureLayer.DefaultShapeType != TGIS_ShapeType.Arc))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9150") + "\r\n\r\n" + Localizer2.GetLocalizedString("9151"), MessageBoxIcon.Hand);
			return false;
		}
		if (VectorLayerExtensions.FindLayerByName(formMain.GisViewer, cmbSrcDEM.Text) == null)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(lblSrcDEM.Text)), MessageBoxIcon.Hand);
			cmbSrcDEM.Focus();
			return false;
		}
		if (cmbAttributes.SelectedIndex < 0)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(lblAttribute.Text)), MessageBoxIcon.Hand);
			cmbAttributes.Focus();
			return false;
		}
		if (chkSelectedOnly.Checked && AppHelpers.GetSelectedShapeIds(featureLayer).Count == 0)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9150") + "\r\n\r\n" + Localizer2.GetLocalizedString("9151"), MessageBoxIcon.Hand);
			return false;
		}
		// The DEM path check comes last, and its result decides whether Create continues.
		return FormPoints2DEM.ValidateDemPath(txtDEMPath);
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
		barDEM = new StyledToolbar();
		optionsPopupCommand = new NCommand();
		lblTitle = new Label();
		lblNotes = new Label();
		lblSrcDEM = new Label();
		lblAttribute = new Label();
		lblDEM = new Label();
		cmbSrcDEM = new ComboBoxWithDefaultText();
		cmbAttributes = new ComboBoxWithDefaultText();
		txtDEMPath = new CaptionTextBox();
		chkSelectedOnly = new NCheckBox();
		btnCreate = new NButton();
		btnCancel = new NButton();
		SuspendLayout();
		barDEM.BackgroundType = BackgroundType.Transparent;
		barDEM.Commands.AddRange(new NCommand[] { optionsPopupCommand });
		barDEM.HasGripper = false;
		barDEM.Location = new Point(482, 141);
		barDEM.Name = "barDEM";
		barDEM.Size = new Size(26, 26);
		optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
		lblTitle.AutoSize = true;
		lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold);
		lblTitle.Location = new Point(25, 19);
		lblTitle.Name = "lblTitle";
		lblNotes.AutoSize = true;
		lblNotes.Location = new Point(25, 40);
		lblNotes.Name = "lblNotes";
		lblSrcDEM.AutoSize = true;
		lblSrcDEM.Location = new Point(25, 82);
		lblSrcDEM.Name = "lblSrcDEM";
		cmbSrcDEM.DefaultText = null;
		cmbSrcDEM.Location = new Point(168, 79);
		cmbSrcDEM.Name = "cmbSrcDEM";
		cmbSrcDEM.Size = new Size(308, 21);
		cmbSrcDEM.TabIndex = 1;
		lblAttribute.AutoSize = true;
		lblAttribute.Location = new Point(25, 114);
		lblAttribute.Name = "lblAttribute";
		cmbAttributes.DefaultText = null;
		cmbAttributes.Location = new Point(168, 111);
		cmbAttributes.Name = "cmbAttributes";
		cmbAttributes.Size = new Size(308, 21);
		cmbAttributes.TabIndex = 2;
		lblDEM.AutoSize = true;
		lblDEM.Location = new Point(25, 146);
		lblDEM.Name = "lblDEM";
		txtDEMPath.Caption = null;
		txtDEMPath.SetPasteFilterEnabled(false);
		txtDEMPath.Location = new Point(168, 144);
		txtDEMPath.Name = "txtDEMPath";
		txtDEMPath.Size = new Size(308, 19);
		txtDEMPath.TabIndex = 3;
		chkSelectedOnly.AutoSize = true;
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		chkSelectedOnly.Location = new Point(166, 173);
		chkSelectedOnly.Name = "chkSelectedOnly";
		chkSelectedOnly.TabIndex = 4;
		btnCreate.Location = new Point(404, 197);
		btnCreate.Name = "btnCreate";
		btnCreate.Size = new Size(75, 23);
		btnCreate.TabIndex = 5;
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(485, 197);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 6;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(572, 232);
		Controls.Add(chkSelectedOnly);
		Controls.Add(barDEM);
		Controls.Add(cmbSrcDEM);
		Controls.Add(cmbAttributes);
		Controls.Add(lblTitle);
		Controls.Add(lblNotes);
		Controls.Add(lblSrcDEM);
		Controls.Add(lblAttribute);
		Controls.Add(btnCreate);
		Controls.Add(btnCancel);
		Controls.Add(txtDEMPath);
		Controls.Add(lblDEM);
		Name = "FormAddFeature";
		ResumeLayout(false);
		PerformLayout();
	}
}
