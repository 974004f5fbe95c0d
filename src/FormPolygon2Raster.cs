/*
 * Builds a float raster file from a polygon layer: each grid cell whose point lies inside a
 * polygon gets that polygon's chosen attribute value. The static last* fields carry the dialog's
 * choices between openings; FormClosing writes them and Load reads them back after the layer lists
 * are filled. Create validates the inputs and picks an extent: the polygon layer's own extent, the
 * snap raster's extent, or their overlap. It then builds the grid, burns polygons one by one,
 * saves the file and adds it as a layer. Where polygons overlap, later ones overwrite earlier
 * ones.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public class FormPolygon2Raster : HelpAwareForm
{
	private FormMain formMain;

	private SetOperationCommands setOperationCommands;

	/// <summary>
	/// The last* fields are static, so they outlive each dialog instance and seed the next one
	/// opened in the same process.
	/// </summary>
	private static string lastPolygonLayer;

	private static int lastAttributeIndex = 0;

	private static string lastCellSize = "1";

	/// <summary>
	/// This is an index into cmbSnapLayer, where entry 0 is the caption added in RestoreSettings,
	/// so 0 means no snap raster.
	/// </summary>
	private static int lastSnapLayerIndex = 0;

	private static string lastOutputPath;

	private static bool lastSelectedOnly;

	/// <summary>
	/// Mode 0 is set A (snap extent), 1 is intersection and 2 is union, as written by SaveSettings
	/// and replayed by RestoreSettings.
	/// </summary>
	private static int lastExtentMode = 0;

	private IContainer components;

	private Label lblTitle;

	private Label lblNote;

	private ComboBoxWithDefaultText cmbSnapLayer;

	private Label lblSnapLayer;

	private ComboBoxWithDefaultText cmbAttributes;

	private Label lblAttribute;

	private Label lblUnits;

	private CaptionTextBox txtCellsize;

	private Label lblCellsize;

	private NButton btnCancel;

	private NButton btnCreate;

	private StyledToolbar barDEM;

	private NCommand optionsPopupCommand;

	private CaptionTextBox txtDEMPath;

	private Label lblDEM;

	private StyledToolbar barPolygon;

	private NCommand pageCommandOne;

	private ItemGridControl cmbPolygonLyr;

	private Label lblPolygonLyr;

	private NCheckBox chkSelectedOnly;

	public FormPolygon2Raster()
	{
		HelpTopic = 239;
		// InitializeComponent must run first, because setText and attachEventHandlers use the
		// controls it creates.
		InitializeComponent();
		formMain = AppContext.MainForm;
		Owner = formMain;
		AppHelpers.ConfigureDialog(this, btnCreate, btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));
		// setText also creates setOperationCommands, so it must run before the Load handler's
		// RestoreSettings uses that control.
		setText();
		attachEventHandlers();
		AppHelpers.ResizeCheckAndRadioButtons(this);
	}

	protected override void attachEventHandlers()
	{
		base.Load += new EventHandler(FormPolygon2Raster_Load);
		base.FormClosing += new FormClosingEventHandler(FormPolygon2Raster_FormClosing);
		pageCommandOne.Click += new CommandEventHandler(pageCommandOne_Click);
		optionsPopupCommand.Click += new CommandEventHandler(optionsPopupCommand_Click);
		btnCreate.Click += new EventHandler(btnCreate_Click);
		txtCellsize.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
		cmbSnapLayer.SelectedIndexChanged += new EventHandler(cmbSnapLayer_SelectedIndexChanged);
		cmbPolygonLyr.SelectedIndexChanged(new EventHandler(cmbPolygonLyr_SelectedIndexChanged));
	}

	private void cmbPolygonLyr_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Refills the attribute list from the fields of the newly chosen polygon layer.
		FormPoints2DEM.FillPointFields(cmbAttributes, cmbPolygonLyr.Text);
	}

	private void FormPolygon2Raster_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		base.BackColor = NUIManager.Palette.Control;
		cmbAttributes.DropDownItems = 12;
		// The layers are filled first so the stored layer name can match a loaded entry when
		// RestoreSettings displays it.
		FillPolygonLayers();
		RestoreSettings();
	}

	private void FormPolygon2Raster_FormClosing(object sender, FormClosingEventArgs e)
	{
		SaveSettings();
	}

	protected override void setText()
	{
		lblTitle.Text = this.Text = Localizer2.GetLocalizedString("10319");
		lblNote.Text = Localizer2.GetLocalizedString("10320") + AppConstants.SentenceEnd();
		lblPolygonLyr.Text = Localizer2.GetLocalizedString("7233");
		lblAttribute.Text = Localizer2.GetLocalizedString("10145") + AppConstants.ColonSeparator();
		lblDEM.Text = Localizer2.GetLocalizedString("9129") + AppConstants.ColonSeparator();
		lblCellsize.Text = Localizer2.GetLocalizedString("9172") + AppConstants.ColonSeparator();
		lblUnits.Text = formMain.GetUnitsForCs(formMain.tgis_ViewerWnd_0.CS);
		btnCreate.Text = Localizer2.GetLocalizedString("598");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("218");
		pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("10093");
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("218");
		optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9130");
		lblSnapLayer.Text = Localizer2.GetLocalizedString("10148") + AppConstants.ColonSeparator();
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("1713");
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
		}
		setOperationCommands = new SetOperationCommands();
		base.Controls.Add(setOperationCommands);
		// Places the command group beside the snap combo with the same offset barDEM has from
		// txtDEMPath: X = 482 and Y = 136 − (197 − 194) = 133.
		setOperationCommands.Location = new Point(barDEM.Location.X, cmbSnapLayer.Location.Y - (txtDEMPath.Location.Y - barDEM.Location.Y));
		string prefix = Localizer2.GetLocalizedString("10134") + AppConstants.ColonSeparator();
		setOperationCommands.GetIntersectionCommand().Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", prefix + Localizer2.GetLocalizedString("10135")) + Localizer2.GetLocalizedString("10321");
		setOperationCommands.GetUnionCommand().Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", prefix + AppHelpers.StripUnitSuffix(lblPolygonLyr.Text)) + Localizer2.GetLocalizedString("10322");
		setOperationCommands.GetUnionCommand().Properties.ImageInfo.Image = Resources._16_set_b;
	}

	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Polygon, Localizer2.GetLocalizedString("710"), pageCommandOne.Properties.Text, cmbPolygonLyr);
	}

	private void FillPolygonLayers()
	{
		// Walks the viewer items from last to first, so the list shows them in reverse order. Only
		// vector layers with a path, a polygon default shape type and GetLastUid of at least 3 are
		// loaded.
		for (int i = formMain.tgis_ViewerWnd_0.Items.Count - 1; i >= 0; i--)
		{
			TGIS_LayerVector item = formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
			if (item != null && !string.IsNullOrEmpty(item.Path) && item.DefaultShapeType == TGIS_ShapeType.Polygon && item.GetLastUid() >= (long)3)
			{
				cmbPolygonLyr.LoadLayer(item);
			}
		}
	}

	private void RestoreSettings()
	{
		cmbPolygonLyr.DisplayText(FormPolygon2Raster.lastPolygonLayer);
		// The attribute list is only filled when the polygon layer selection changes, so the stored
		// index is set only when the refilled list holds it.
		if (FormPolygon2Raster.lastAttributeIndex < cmbAttributes.Items.Count)
		{
			cmbAttributes.SelectedIndex = FormPolygon2Raster.lastAttributeIndex;
		}
		cmbSnapLayer.Items.Add(FormMain.InfoCaption());
		ViewerExtensions.CopyFileLayerNames(cmbSnapLayer, AppContext.MainForm.tgis_ViewerWnd_0);
		// The stored snap index is set only when the list still holds it; a raster removed since
		// leaves it shorter.
		if (FormPolygon2Raster.lastSnapLayerIndex < cmbSnapLayer.Items.Count)
		{
			cmbSnapLayer.SelectedIndex = FormPolygon2Raster.lastSnapLayerIndex;
		}
		// The extent commands are enabled only when a real snap raster (index above 0) is
		// selected.
		setOperationCommands.SetCommandsEnabled(cmbSnapLayer.SelectedIndex > 0);
		// Replays the stored mode by clicking its command so the checked state matches. Any value
		// other than 0 or 1 clicks union.
		if (FormPolygon2Raster.lastExtentMode != 0)
		{
			if (FormPolygon2Raster.lastExtentMode != 1)
			{
				setOperationCommands.GetUnionCommand().PerformClick();
			}
			else
			{
				setOperationCommands.GetIntersectionCommand().PerformClick();
			}
		}
		else
		{
			setOperationCommands.GetSetACommand().PerformClick();
		}
		// An empty stored cell size leaves the text box as it is.
		if (!string.IsNullOrEmpty(FormPolygon2Raster.lastCellSize))
		{
			txtCellsize.Text = FormPolygon2Raster.lastCellSize;
		}
		txtDEMPath.Text = FormPolygon2Raster.lastOutputPath;
		chkSelectedOnly.Checked = FormPolygon2Raster.lastSelectedOnly;
	}

	private void SaveSettings()
	{
		FormPolygon2Raster.lastPolygonLayer = cmbPolygonLyr.Text;
		FormPolygon2Raster.lastAttributeIndex = cmbAttributes.SelectedIndex;
		FormPolygon2Raster.lastCellSize = txtCellsize.Text;
		FormPolygon2Raster.lastOutputPath = txtDEMPath.Text;
		FormPolygon2Raster.lastSnapLayerIndex = cmbSnapLayer.SelectedIndex;
		FormPolygon2Raster.lastSelectedOnly = chkSelectedOnly.Checked;
		// Set A is tested first, then intersection. Anything else is stored as 2.
		if (setOperationCommands.GetSetACommand().Checked)
		{
			FormPolygon2Raster.lastExtentMode = 0;
			return;
		}
		if (setOperationCommands.GetIntersectionCommand().Checked)
		{
			FormPolygon2Raster.lastExtentMode = 1;
			return;
		}
		FormPolygon2Raster.lastExtentMode = 2;
	}

	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		string defaultName = null;
		// With attribute "DEPTH" selected, the suggested file name is "DEPTH raster". With no
		// attribute selected, no name is suggested.
		if (cmbAttributes.SelectedIndex >= 0)
		{
			defaultName = string.Concat(cmbAttributes.Text, " raster");
		}
		FormPoints2DEM.ShowSaveDialog(txtDEMPath, AppHelpers.StripUnitSuffix(lblDEM.Text), defaultName, null);
	}

	private void cmbSnapLayer_SelectedIndexChanged(object sender, EventArgs e)
	{
		setOperationCommands.SetCommandsEnabled(cmbSnapLayer.SelectedIndex > 0);
		// When the name resolves to a pixel layer, selecting it forces set A mode and copies its
		// pixel cell width into the cell size, for example 2.5 becomes "2.5".
		if (cmbSnapLayer.SelectedIndex > 0)
		{
			TGIS_LayerPixel snapLayer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, cmbSnapLayer.Text) as TGIS_LayerPixel;
			if (snapLayer != null)
			{
				setOperationCommands.GetSetACommand().PerformClick();
				txtCellsize.Text = VectorLayerExtensions.GetPixelCellWidth(snapLayer).ToString();
			}
		}
	}

	private void btnCreate_Click(object sender, EventArgs e)
	{
		try
		{
			TGIS_Extent extent;
			// On a false result the validator has already shown a message and focused the control,
			// so the method just returns.
			if (!ValidateInputs(out extent))
			{
				return;
			}
			string fieldName = FormSelect.GetSelectedValueText(cmbAttributes);
			double cellSize = AppHelpers.ParseDoubleOrZero(txtCellsize.Text);
			TGIS_LayerPixel rasterLayer = new TGIS_LayerFLT();
			TGIS_LayerVector polygonLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbPolygonLyr.Text);
			// The raster is built in the polygon layer's coordinate system over the extent chosen
			// by ValidateInputs.
			rasterLayer.Build(true, polygonLayer.CS, extent, cellSize);
			FloatGrid grid = new FloatGrid(rasterLayer);
			BurnPolygons(grid, polygonLayer, fieldName);
			grid.SaveWithProjection(txtDEMPath.Text, polygonLayer.CS);
			float maxEle;
			float minEle;
			grid.GetMinMax(out maxEle, out minEle);
			// A constant grid would give an empty colour range, so min is lowered by the smaller
			// of a tenth of max and 1. Max 5 gives min 4.5; max 20 gives min 19.
			if (minEle >= maxEle)
			{
				minEle = maxEle - Math.Min(maxEle / 10f, 1f);
			}
			GridInterpolator.SaveLayer(txtDEMPath.Text, ColorRamp2.CreateElevationRamp(), maxEle, minEle);
			// The new file is registered as a layer tied to the polygon layer and the viewer is
			// refreshed before the dialog closes.
			LayerContext.Instance.Initialize(txtDEMPath.Text, polygonLayer);
			LayerContext.Instance.SaveAndRefresh(null);
			this.Close();
		}
		catch (Exception exception)
		{
			// Any exception shows an error dialog and leaves the dialog open with its inputs
			// intact.
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private bool ValidateInputs(out TGIS_Extent extent)
	{
		extent = default(TGIS_Extent);
		// The checks run in order: layer, attribute, cell size above zero, then output path. The
		// first failure stops validation with extent still at its default.
		if (cmbPolygonLyr.SelectedIndex() < 0)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("710"), MessageBoxIcon.Hand);
			cmbPolygonLyr.Focus();
			return false;
		}
		if (cmbAttributes.SelectedIndex < 0)
		{
			FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblAttribute.Text), MessageBoxIcon.Hand);
			cmbAttributes.Focus();
			return false;
		}
		if (AppHelpers.ParseDoubleOrZero(txtCellsize.Text) <= 0)
		{
			FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblCellsize.Text), MessageBoxIcon.Hand);
			txtCellsize.Focus();
			return false;
		}
		if (!FormPoints2DEM.ValidateDemPath(txtDEMPath))
		{
			return false;
		}
		TGIS_LayerVector polygonLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbPolygonLyr.Text);
		extent = polygonLayer.Extent;
		// Without a snap raster the polygon extent is used. In union mode it is also kept as is.
		if (cmbSnapLayer.SelectedIndex > 0)
		{
			if (setOperationCommands.GetSetACommand().Checked)
			{
				extent = GetSnapExtent(polygonLayer);
			}
			else if (setOperationCommands.GetIntersectionCommand().Checked)
			{
				extent = GetCommonExtent();
			}
		}
		return true;
	}

	private TGIS_Extent GetCommonExtent()
	{
		TGIS_LayerVector polygonLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbPolygonLyr.Text);
		// The overlap of the snap extent, already in the polygon coordinate system, and the
		// polygon layer's extent.
		return TGIS_Utils.GisCommonExtent(GetSnapExtent(polygonLayer), polygonLayer.Extent);
	}

	private TGIS_Extent GetSnapExtent(TGIS_LayerVector polygonLayer)
	{
		TGIS_Layer snapLayer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, cmbSnapLayer.Text);
		TGIS_Extent extent = snapLayer.Extent;
		// A snap layer with a null coordinate system, or one matching the polygon layer, is used
		// without reprojection.
		if (snapLayer.CS != null && !AppHelpers.SameCoordinateSystem(snapLayer.CS, polygonLayer.CS))
		{
			extent = polygonLayer.CS.ExtentFromCS(snapLayer.CS, extent);
		}
		return extent;
	}

	private void BurnPolygons(FloatGrid grid, TGIS_LayerVector polygonLayer, string fieldName)
	{
		List<long> shapeIds;
		if (!chkSelectedOnly.Checked)
		{
			// With the checkbox cleared every shape id is burned, otherwise only the selected
			// ones. Ids are processed in list order.
			shapeIds = AppHelpers.GetAllShapeIds(polygonLayer);
		}
		else
		{
			shapeIds = AppHelpers.GetSelectedShapeIds(polygonLayer);
		}
		for (int i = 0; i < shapeIds.Count; i++)
		{
			BurnPolygon(grid, polygonLayer, shapeIds[i], fieldName);
		}
	}

	private void BurnPolygon(FloatGrid grid, TGIS_LayerVector polygonLayer, long shapeId, string fieldName)
	{
		TGIS_Shape shape = polygonLayer.GetShape(shapeId);
		TGIS_ShapePolygon polygon = shape as TGIS_ShapePolygon;
		// Shapes that are not polygons are skipped and leave the grid untouched.
		if (polygon != null)
		{
			shape = shape.MakeEditable();
			// The attribute is read once per polygon, from the editable copy, and that value is
			// written to every cell inside it.
			float value = AppHelpers.ToFloatOrZero(shape.GetField(fieldName));
			Rectangle rectangle = grid.GetCellRectangle(polygon.Extent);
			// Both loops include Right and Bottom, so a rectangle at X 10 with width 4 visits
			// columns 10 through 14.
			for (int i = rectangle.X; i <= rectangle.Right; i++)
			{
				for (int j = rectangle.Y; j <= rectangle.Bottom; j++)
				{
					// Only the grid point for each cell is tested, so a cell the polygon crosses
					// but whose point lies outside keeps its earlier value.
					if (TGIS_Utils.GisIsPointInsidePolygon(grid.CellToPoint(i, j), polygon))
					{
						grid.SetValue(i, j, value);
					}
				}
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. setText replaces the placeholder texts at runtime.
	/// </summary>
	private void InitializeComponent()
	{
		lblTitle = new Label();
		lblNote = new Label();
		cmbSnapLayer = new ComboBoxWithDefaultText();
		lblSnapLayer = new Label();
		cmbAttributes = new ComboBoxWithDefaultText();
		lblAttribute = new Label();
		lblUnits = new Label();
		txtCellsize = new CaptionTextBox();
		lblCellsize = new Label();
		btnCancel = new NButton();
		btnCreate = new NButton();
		barDEM = new StyledToolbar();
		optionsPopupCommand = new NCommand();
		txtDEMPath = new CaptionTextBox();
		lblDEM = new Label();
		barPolygon = new StyledToolbar();
		pageCommandOne = new NCommand();
		cmbPolygonLyr = new ItemGridControl();
		lblPolygonLyr = new Label();
		chkSelectedOnly = new NCheckBox();
		base.SuspendLayout();
		lblTitle.AutoSize = true;
		lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		lblTitle.Location = new Point(25, 19);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new Size(32, 13);
		lblTitle.TabIndex = 71;
		lblTitle.Text = "Title";
		lblNote.Location = new Point(25, 39);
		lblNote.Name = "lblNote";
		lblNote.Size = new Size(523, 30);
		lblNote.TabIndex = 70;
		cmbSnapLayer.DefaultText = null;
		cmbSnapLayer.ListProperties.CheckBoxDataMember = "";
		cmbSnapLayer.ListProperties.DataSource = null;
		cmbSnapLayer.ListProperties.DisplayMember = "";
		cmbSnapLayer.Location = new Point(168, 136);
		cmbSnapLayer.Name = "cmbSnapLayer";
		cmbSnapLayer.Size = new Size(308, 21);
		cmbSnapLayer.TabIndex = 2;
		lblSnapLayer.AutoSize = true;
		lblSnapLayer.Location = new Point(25, 139);
		lblSnapLayer.Name = "lblSnapLayer";
		lblSnapLayer.Size = new Size(64, 13);
		lblSnapLayer.TabIndex = 83;
		lblSnapLayer.Text = "Snap raster:";
		cmbAttributes.DefaultText = null;
		cmbAttributes.ListProperties.CheckBoxDataMember = "";
		cmbAttributes.ListProperties.DataSource = null;
		cmbAttributes.ListProperties.DisplayMember = "";
		cmbAttributes.Location = new Point(168, 106);
		cmbAttributes.Name = "cmbAttributes";
		cmbAttributes.Size = new Size(308, 21);
		cmbAttributes.TabIndex = 1;
		lblAttribute.AutoSize = true;
		lblAttribute.Location = new Point(25, 109);
		lblAttribute.Name = "lblAttribute";
		lblAttribute.Size = new Size(51, 13);
		lblAttribute.TabIndex = 85;
		lblAttribute.Text = "Attributes";
		lblUnits.AutoSize = true;
		lblUnits.Location = new Point(318, 169);
		lblUnits.Name = "lblUnits";
		lblUnits.Size = new Size(15, 13);
		lblUnits.TabIndex = 102;
		lblUnits.Text = "m";
		txtCellsize.Caption = null;
		txtCellsize.SetPasteFilterEnabled(false);
		txtCellsize.Location = new Point(168, 167);
		txtCellsize.Name = "txtCellsize";
		txtCellsize.Size = new Size(144, 19);
		txtCellsize.TabIndex = 9;
		lblCellsize.AutoSize = true;
		lblCellsize.Location = new Point(25, 169);
		lblCellsize.Name = "lblCellsize";
		lblCellsize.Size = new Size(48, 13);
		lblCellsize.TabIndex = 101;
		lblCellsize.Text = "Cell size:";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(486, 250);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 18;
		btnCancel.Text = "&Cancel";
		btnCreate.Location = new Point(405, 250);
		btnCreate.Name = "btnCreate";
		btnCreate.Size = new Size(75, 23);
		btnCreate.TabIndex = 17;
		btnCreate.Text = "Create";
		barDEM.BackgroundType = BackgroundType.Transparent;
		barDEM.Commands.AddRange(new NCommand[] { optionsPopupCommand });
		barDEM.HasGripper = false;
		barDEM.Location = new Point(482, 194);
		barDEM.Name = "barDEM";
		barDEM.Size = new Size(26, 26);
		barDEM.Tag = "";
		optionsPopupCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		txtDEMPath.Caption = null;
		txtDEMPath.SetPasteFilterEnabled(false);
		txtDEMPath.Location = new Point(168, 197);
		txtDEMPath.Name = "txtDEMPath";
		txtDEMPath.Size = new Size(308, 19);
		txtDEMPath.TabIndex = 10;
		lblDEM.AutoSize = true;
		lblDEM.Location = new Point(25, 199);
		lblDEM.Name = "lblDEM";
		lblDEM.Size = new Size(76, 13);
		lblDEM.TabIndex = 100;
		lblDEM.Text = "Save DEM as:";
		barPolygon.BackgroundType = BackgroundType.Transparent;
		barPolygon.Commands.AddRange(new NCommand[] { pageCommandOne });
		barPolygon.HasGripper = false;
		barPolygon.Location = new Point(482, 74);
		barPolygon.Name = "barPolygon";
		barPolygon.Size = new Size(26, 26);
		barPolygon.Tag = "";
		pageCommandOne.Properties.ImageInfo.Image = Resources._16_openProject;
		cmbPolygonLyr.IsHighlighted(false);
		cmbPolygonLyr.HighlightColor(Color.White);
		cmbPolygonLyr.Caption(null);
		cmbPolygonLyr.PopupWidth(308);
		cmbPolygonLyr.IsActive(true);
		cmbPolygonLyr.Location = new Point(168, 76);
		cmbPolygonLyr.Name = "cmbPolygonLyr";
		cmbPolygonLyr.Size = new Size(308, 21);
		cmbPolygonLyr.TabIndex = 0;
		lblPolygonLyr.AutoSize = true;
		lblPolygonLyr.Location = new Point(25, 79);
		lblPolygonLyr.Name = "lblPolygonLyr";
		lblPolygonLyr.Size = new Size(73, 13);
		lblPolygonLyr.TabIndex = 106;
		lblPolygonLyr.Text = "Polygon layer:";
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		chkSelectedOnly.Location = new Point(166, 226);
		chkSelectedOnly.Name = "chkSelectedOnly";
		chkSelectedOnly.Size = new Size(104, 17);
		chkSelectedOnly.TabIndex = 11;
		chkSelectedOnly.Text = "selected only";
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(573, 285);
		base.Controls.Add(chkSelectedOnly);
		base.Controls.Add(barPolygon);
		base.Controls.Add(cmbPolygonLyr);
		base.Controls.Add(lblPolygonLyr);
		base.Controls.Add(lblUnits);
		base.Controls.Add(txtCellsize);
		base.Controls.Add(lblCellsize);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnCreate);
		base.Controls.Add(barDEM);
		base.Controls.Add(txtDEMPath);
		base.Controls.Add(lblDEM);
		base.Controls.Add(cmbAttributes);
		base.Controls.Add(lblAttribute);
		base.Controls.Add(cmbSnapLayer);
		base.Controls.Add(lblSnapLayer);
		base.Controls.Add(lblTitle);
		base.Controls.Add(lblNote);
		base.Name = "FormPolygon2Raster";
		this.Text = "FormPolygon2Raster";
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
