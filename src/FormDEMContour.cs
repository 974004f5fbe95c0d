/*
 * Turns a raster elevation layer picked in the main viewer into contour features in a vector
 * layer, by filling in a PyRasterToContour script object and running it. On Load the dialog fills
 * the DEM and mode lists, links the interval control to the DEM list and restores the previous
 * choices from static fields. On closing it writes those choices back, so they carry over to the
 * next instance in the same process. The selected mode decides whether the output list offers arc
 * layers (modes 0 and 1) or polygon layers (modes 2 and 3). It also decides whether the smoothing
 * slider is enabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM.Properties;
using Nevron.UI.WinForm.Controls;
using Nevron.UI;
using TatukGIS.NDK;
using PCSWMM;

public class FormDEMContour : HelpAwareForm
{
	/// <summary>
	/// Index values of cmbMode entries, in the same order as modeNames.
	/// </summary>
	private const int ModeLines = 0;

	private const int ModeClosedLines = 1;

	private const int ModePolygons = 2;

	private const int ModeOverlappingPolygons = 3;

	/// <summary>
	/// Static so the last choices outlive the dialog; read in RestoreSettings and written in
	/// SaveSettings.
	/// </summary>
	private static string lastDemLayer = null;

	private static string lastContourLayer = null;

	private static string lastAttribute = null;

	private static int lastMode = 0;

	/// <summary>
	/// Stays 0 until the first close; 0 is valid because RestoreSettings sets the slider range to
	/// 0..10.
	/// </summary>
	private static int lastSmoothFactor;

	/// <summary>
	/// One ContourSettings object shared by every dialog instance, created lazily by GetSettings.
	/// </summary>
	private static ContourSettings settings = null;

	private FormMain formMain;

	private NCommand optionsPopupCommand;

	private System.ComponentModel.IContainer components;

	private ItemGridControl cmbContourLyr;

	private NButton btnCancel;

	private NButton btnCreate;

	private StyledToolbar barDEM;

	private NCommand pageCommandOne;

	private System.Windows.Forms.Label lblContour;

	private StyledToolbar barContour;

	private NCommand pageCommandTwo;

	private System.Windows.Forms.Label lblTitle;

	private System.Windows.Forms.Label lblNote;

	private ItemGridControl cmbDEM;

	private System.Windows.Forms.Label lblDEMLayer;

	private ClickJumpTrackBar barSmoothFactor;

	private System.Windows.Forms.Label lblSmoothFactor;

	private ItemGridControl cmbAttributes;

	private System.Windows.Forms.Label lblField;

	private ItemGridControl cmbMode;

	private System.Windows.Forms.Label lblMode;

	private System.Windows.Forms.Label lblSmoothValue;

	private IntervalControl intervalControl;

	/// <summary>
	/// The order must match the mode indices tested in IsLineMode, cmbMode_SelectedIndexChanged and
	/// btnCreate_Click.
	/// </summary>
	private readonly string[] modeNames = new string[4]
	{
		Localizer2.GetLocalizedString("683"),
		Localizer2.GetLocalizedString("10126"),
		Localizer2.GetLocalizedString("685"),
		Localizer2.GetLocalizedString("10127")
	};

	[System.Runtime.CompilerServices.SpecialName]
	private static ContourSettings GetSettings()
	{
		if (settings == null)
		{
			settings = new ContourSettings();
		}
		return settings;
	}

	public FormDEMContour()
	{
		HelpTopic = 236;
		InitializeComponent();
		// Must follow InitializeComponent because it adds a command to barContour, and must
		// precede setText, which sets optionsPopupCommand's text.
		AddNewLayerCommand();
		setText();
		formMain = AppContext.MainForm;
		base.Owner = formMain;
		LayoutHelpers.AlignRightOf(barDEM, cmbDEM);
		LayoutHelpers.AlignRightOf(barContour, cmbContourLyr);
		AppHelpers.ConfigureDialog(this, btnCreate, btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblTitle.Font = new Font(base.Font.Name, base.Font.Size, FontStyle.Bold);
		}
		LayoutHelpers.FitClientToButton(btnCancel, this);
		// Widens Create when its localized text needs more room, keeping a 6-pixel gap to Cancel.
		// Example: a text width of 80 gives 98, which is more than 75, so X becomes 520 - 6 - 98 =
		// 416 if Cancel is still at 520.
		int width = AppHelpers.MeasureTextWidth(btnCreate.Text, btnCreate.Font) + 18;
		if (width > btnCreate.Width)
		{
			btnCreate.Width = width;
			btnCreate.Location = new Point(btnCancel.Location.X - 6 - width, btnCancel.Location.Y);
		}
		attachEventHandlers();
	}

	private void AddNewLayerCommand()
	{
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Properties.ImageInfo.Image = Resources._16_newProject;
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		barContour.Commands.Add(optionsPopupCommand);
	}

	/// <summary>
	/// Creates a new layer whose shape type follows the mode, adds a float Elevation field (width
	/// 20, 5 decimals), and appends the layer name to the output list without selecting it.
	/// </summary>
	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		string name = "Contours";
		TGIS_LayerVector layerVector;
		if (MeshBuilder.PromptNewLayer(IsLineMode() ? TGIS_ShapeType.Arc : TGIS_ShapeType.Polygon, name, Localizer2.GetLocalizedString("1797"), out layerVector, true))
		{
			layerVector.AddField("Elevation", TGIS_FieldType.Float, 20, 5);
			cmbContourLyr.AddItem(((TGIS_Layer)layerVector).Name);
		}
	}

	protected override void setText()
	{
		base.Text = (lblTitle.Text = Localizer2.GetLocalizedString("10128"));
		lblNote.Text = Localizer2.GetLocalizedString("10129") + AppConstants.SentenceEnd();
		lblDEMLayer.Text = Localizer2.GetLocalizedString("6683") + AppConstants.ColonSeparator();
		lblContour.Text = Localizer2.GetLocalizedString("10130") + AppConstants.ColonSeparator();
		lblField.Text = Localizer2.GetLocalizedString("9139") + AppConstants.ColonSeparator();
		lblMode.Text = Localizer2.GetLocalizedString("10131") + AppConstants.ColonSeparator();
		lblSmoothFactor.Text = Localizer2.GetLocalizedString("10132") + AppConstants.ColonSeparator();
		btnCreate.Text = Localizer2.GetLocalizedString("598");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		lblSmoothValue.Text = string.Empty;
		pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("218");
		pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("6682");
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("218");
		pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("1793");
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("220");
		optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1794");
	}

	protected override void attachEventHandlers()
	{
		Load += FormDEMContour_Load;
        FormClosing += FormDEMContour_FormClosing;
		pageCommandOne.Click += pageCommandOne_Click;
		pageCommandTwo.Click += pageCommandTwo_Click;
		btnCreate.Click += btnCreate_Click;
		// These controls register their handlers through a method call rather than an event.
		cmbDEM.SelectedIndexChanged(cmbDEM_SelectedIndexChanged);
		cmbMode.SelectedIndexChanged(cmbMode_SelectedIndexChanged);
		cmbContourLyr.SelectedIndexChanged(cmbContourLyr_SelectedIndexChanged);
		barSmoothFactor.TrackBarElement.ValueChanged += barSmoothFactor_ValueChanged;
		Shown += FormDEMContour_Shown;
    }

    private void FormDEMContour_Shown(object sender, EventArgs e)
    {
		// Refreshes the interval control's scroll bars once the form is visible.
		intervalControl.RefreshScrollBars();
	}

	private void UpdateSmoothValueLabel()
	{
		lblSmoothValue.Text = barSmoothFactor.TrackBarElement.Value.ToString();
	}

	/// <summary>
	/// Passes the selected DEM's height range to the interval control. An inverted range (max below
	/// min) triggers Recalculate first. Any exception is swallowed, leaving the previous range in
	/// place.
	/// </summary>
	private void cmbDEM_SelectedIndexChanged(object sender, EventArgs e)
	{
		try
		{
			TGIS_LayerPixel demLayer = (TGIS_LayerPixel)(object)formMain.tgis_ViewerWnd_0.Get(cmbDEM.Text);
			if ((object)demLayer != null)
			{
				if (demLayer.MaxHeight < demLayer.MinHeight)
				{
					demLayer.Recalculate();
				}
				intervalControl.SetMinMaxValues(demLayer.MinHeight, demLayer.MaxHeight);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Browses for an existing layer file of the shape type the current mode needs.
	/// </summary>
	private void pageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		string optionalField;
		string title = Localizer2.GetLocalizedString("2228");
		TGIS_ShapeType type;
		if (IsLineMode())
		{
			type = TGIS_ShapeType.Arc;
			optionalField = Localizer2.GetLocalizedString("2379");
		}
		else
		{
			type = TGIS_ShapeType.Polygon;
			optionalField = Localizer2.GetLocalizedString("710");
		}
		Form2DSetup.ChooseLayerFile(type, optionalField, title, cmbContourLyr);
	}

	private void cmbContourLyr_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Refills the attribute list from the newly selected output layer.
		FormDEMelev.FillAttributeCombo(cmbContourLyr.Text, cmbAttributes, true, false);
	}

	private void cmbMode_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Arc and polygon output layers don't mix, so each mode change rebuilds the output list.
		// Smoothing is disabled only for the Polygons mode (index 2).
		FillContourLayers(IsLineMode());
		lblSmoothValue.Enabled = (barSmoothFactor.Enabled = cmbMode.SelectedIndex() != 2);
		lblSmoothFactor.Enabled = lblSmoothValue.Enabled;
	}

	/// <summary>
	/// Returns true for indices 0 and 1. With nothing selected (-1) the first test passes and -1 ==
	/// 1 gives false, so polygon layers are listed.
	/// </summary>
	private bool IsLineMode()
	{
		if (cmbMode.SelectedIndex() != 0)
		{
			return cmbMode.SelectedIndex() == 1;
		}
		return true;
	}

	private void FormDEMContour_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Runs on every close, including Cancel, so unconfirmed choices are remembered as well.
		SaveSettings();
	}

	private void FormDEMContour_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// The DEM list must be filled before RestoreSettings so the saved DEM name can be found.
		ViewerExtensions.RegisterFileLayerNames(cmbDEM, formMain.tgis_ViewerWnd_0);
		FillModeList();
		intervalControl.itemGridControl = cmbDEM;
		// Lets the shared settings fetch the current DEM layer through this form.
		GetSettings().layerPixelProvider = TryGetDemLayer;
		intervalControl.ApplyLocalization();
		RestoreSettings();
	}

	private void FillModeList()
	{
		cmbMode.items.AddTexts(modeNames);
	}

	/// <summary>
	/// The order matters: the mode is restored before FillContourLayers so the right shape type is
	/// listed before the saved output layer is shown. The attribute handler is called directly so
	/// the attribute list exists before lastAttribute is shown.
	/// </summary>
	private void RestoreSettings()
	{
		FormDelineation.SelectLayer(cmbDEM, lastDemLayer);
		cmbMode.SelectedIndex(lastMode);
		FillContourLayers(IsLineMode());
		cmbContourLyr.DisplayText(lastContourLayer);
		cmbContourLyr_SelectedIndexChanged(null, null);
		cmbAttributes.DisplayText(lastAttribute);
		((NRangeElement)barSmoothFactor.TrackBarElement).Minimum = 0;
		((NRangeElement)barSmoothFactor.TrackBarElement).Maximum = 10;
		((NRangeElement)barSmoothFactor.TrackBarElement).Value = lastSmoothFactor;
		// Sets the label explicitly in case assigning Value did not raise ValueChanged.
		UpdateSmoothValueLabel();
		intervalControl.LoadSettings(GetSettings());
	}

	private void SaveSettings()
	{
		lastDemLayer = cmbDEM.Text;
		lastContourLayer = cmbContourLyr.Text;
		lastAttribute = cmbAttributes.Text;
		lastMode = cmbMode.SelectedIndex();
		lastSmoothFactor = barSmoothFactor.TrackBarElement.Value;
		intervalControl.SaveSettings(GetSettings());
	}

	/// <summary>
	/// Keeps the current text across the rebuild. It skips layers with no path, names the main form
	/// already knows and non-vector layers, then adds arc or polygon layers according to
	/// lineLayers.
	/// </summary>
	private void FillContourLayers(bool lineLayers)
	{
		string text = cmbContourLyr.Text;
		cmbContourLyr.items.Clear();
		for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
		{
			TGIS_Layer layer = (TGIS_Layer)(object)formMain.tgis_ViewerWnd_0.Items.get_Items(i);
			if (string.IsNullOrEmpty(layer.Path) || formMain.IsKnownLayerName(layer.Name) || !(layer is TGIS_LayerVector))
			{
				continue;
			}
			TGIS_LayerVector vectorLayer = (TGIS_LayerVector)(object)layer;
			if ((lineLayers && vectorLayer.DefaultShapeType == TGIS_ShapeType.Arc) || (!lineLayers && vectorLayer.DefaultShapeType == TGIS_ShapeType.Polygon))
			{
				cmbContourLyr.items.AddText(((TGIS_Layer)vectorLayer).Name);
			}
		}
		cmbContourLyr.DisplayText(text);
	}

	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		// The DEM list changes only when browsing succeeds.
		if (FormFloodTransect.BrowseDemLayer(out var layerName))
		{
			cmbDEM.items.AddText(layerName);
			cmbDEM.SelectedIndex(cmbDEM.items.method_2() - 1);
		}
	}

	/// <summary>
	/// Fails in two ways: with no DEM selected it can show a message naming the DEM label and move
	/// focus; with a name the viewer doesn't resolve it returns false without any message.
	/// </summary>
	private bool TryGetDemLayer(bool showMessage, out TGIS_LayerPixel demLayer)
	{
		demLayer = null;
		if (cmbDEM.SelectedIndex() < 0)
		{
			if (showMessage)
			{
				FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblDEMLayer.Text), MessageBoxIcon.Hand);
				cmbDEM.Focus();
			}
			return false;
		}
		demLayer = (TGIS_LayerPixel)(object)formMain.tgis_ViewerWnd_0.Get(cmbDEM.Text);
		return (object)demLayer != null;
	}

	private bool ValidateInputs()
	{
		// A missing mode is silently set to Lines (0), while a missing output layer or attribute
		// stops with a message.
		if (cmbMode.SelectedIndex() < 0)
		{
			cmbMode.SelectedIndex(0);
		}
		if (cmbContourLyr.SelectedIndex() < 0)
		{
			FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblContour.Text), MessageBoxIcon.Hand);
			cmbContourLyr.Focus();
			return false;
		}
		if (cmbAttributes.SelectedIndex() < 0)
		{
			FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblField.Text), MessageBoxIcon.Hand);
			cmbAttributes.Focus();
			return false;
		}
		// The interval settings get the final say.
		return intervalControl.Validate();
	}

	private void btnCreate_Click(object sender, EventArgs e)
	{
		// The DEM is checked before the other inputs, so its message appears first.
		if (!TryGetDemLayer(showMessage: true, out var _) || !ValidateInputs())
		{
			return;
		}
		try
		{
			// Disables the form during the run; the finally block re-enables it if Run throws.
			Enabled = false;
			PCSWMM.Scripts.PyRasterToContour pyRasterToContour = new PCSWMM.Scripts.PyRasterToContour();
			pyRasterToContour.RasterLayer = cmbDEM.Text;
			// Maps the mode index to the script's OutputShape string. ValidateInputs has already
			// turned an index of -1 into 0.
			if (cmbMode.SelectedIndex() == 0)
			{
				pyRasterToContour.OutputShape = "Lines";
			}
			else if (cmbMode.SelectedIndex() == 1)
			{
				pyRasterToContour.OutputShape = "ClosedLines";
			}
			else if (cmbMode.SelectedIndex() == 2)
			{
				pyRasterToContour.OutputShape = "Polygons";
			}
			else if (cmbMode.SelectedIndex() == 3)
			{
				pyRasterToContour.OutputShape = "OverlappingPolygons";
			}
			pyRasterToContour.ContourLayer = cmbContourLyr.Text;
			pyRasterToContour.ElevationAttribute = cmbAttributes.Text;
			// Commits the interval control's pending mode before its settings are read.
			intervalControl.CommitMode();
			pyRasterToContour.SetIntervals(intervalControl.settings);
			pyRasterToContour.SmoothingFactor = barSmoothFactor.TrackBarElement.Value;
			pyRasterToContour.Run();
			Enabled = true;
			// Closes only after Run succeeds; on an exception the error dialog appears and the
			// form stays open for another try.
			Close();
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			Enabled = true;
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
	/// Designer layout. The slider range 1..20 and value 5 set here are replaced on Load by 0..10
	/// and the saved value, and the fixed label texts are overwritten by setText.
	/// </summary>
	private void InitializeComponent()
	{
		this.cmbContourLyr = new ItemGridControl();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCreate = new Nevron.UI.WinForm.Controls.NButton();
		this.barDEM = new StyledToolbar();
		this.pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
		this.lblContour = new System.Windows.Forms.Label();
		this.barContour = new StyledToolbar();
		this.pageCommandTwo = new Nevron.UI.WinForm.Controls.NCommand();
		this.lblTitle = new System.Windows.Forms.Label();
		this.lblNote = new System.Windows.Forms.Label();
		this.cmbDEM = new ItemGridControl();
		this.lblDEMLayer = new System.Windows.Forms.Label();
		this.barSmoothFactor = new ClickJumpTrackBar();
		this.lblSmoothFactor = new System.Windows.Forms.Label();
		this.cmbAttributes = new ItemGridControl();
		this.lblField = new System.Windows.Forms.Label();
		this.cmbMode = new ItemGridControl();
		this.lblMode = new System.Windows.Forms.Label();
		this.lblSmoothValue = new System.Windows.Forms.Label();
		this.intervalControl = new IntervalControl();
		((System.ComponentModel.ISupportInitialize)(this.barSmoothFactor)).BeginInit();
		this.SuspendLayout();
		// 
		// cmbContourLyr
		// 
		this.cmbContourLyr.IsHighlighted(false);
		this.cmbContourLyr.HighlightColor(System.Drawing.Color.White);
		this.cmbContourLyr.Caption(null);
		this.cmbContourLyr.PopupWidth(308);
		this.cmbContourLyr.IsActive(true);
		this.cmbContourLyr.Location = new System.Drawing.Point(218, 137);
		this.cmbContourLyr.Name = "cmbContourLyr";
		this.cmbContourLyr.Size = new System.Drawing.Size(308, 21);
		this.cmbContourLyr.TabIndex = 3;
		// 
		// btnCancel
		// 
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(520, 388);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 18;
		this.btnCancel.Text = "&Cancel";
		// 
		// btnCreate
		// 
		this.btnCreate.Location = new System.Drawing.Point(439, 388);
		this.btnCreate.Name = "btnCreate";
		this.btnCreate.Size = new System.Drawing.Size(75, 23);
		this.btnCreate.TabIndex = 17;
		this.btnCreate.Text = "Generate";
		// 
		// barDEM
		// 
		this.barDEM.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
		this.barDEM.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.pageCommandOne});
		this.barDEM.HasGripper = false;
		this.barDEM.Location = new System.Drawing.Point(532, 75);
		this.barDEM.Name = "barDEM";
		this.barDEM.Size = new System.Drawing.Size(26, 26);
		this.barDEM.Tag = "";
		// 
		// pageCommandOne
		// 
		this.pageCommandOne.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
		// 
		// lblContour
		// 
		this.lblContour.AutoSize = true;
		this.lblContour.Location = new System.Drawing.Point(25, 140);
		this.lblContour.Name = "lblContour";
		this.lblContour.Size = new System.Drawing.Size(54, 13);
		this.lblContour.TabIndex = 66;
		this.lblContour.Text = "Output to:";
		// 
		// barContour
		// 
		this.barContour.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
		this.barContour.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.pageCommandTwo});
		this.barContour.HasGripper = false;
		this.barContour.Location = new System.Drawing.Point(532, 135);
		this.barContour.Name = "barContour";
		this.barContour.Size = new System.Drawing.Size(26, 26);
		this.barContour.Tag = "";
		// 
		// pageCommandTwo
		// 
		this.pageCommandTwo.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
		// 
		// lblTitle
		// 
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.lblTitle.Location = new System.Drawing.Point(25, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new System.Drawing.Size(82, 13);
		this.lblTitle.TabIndex = 63;
		this.lblTitle.Text = "DEM Contour";
		// 
		// lblNote
		// 
		this.lblNote.AutoSize = true;
		this.lblNote.Location = new System.Drawing.Point(25, 39);
		this.lblNote.Name = "lblNote";
		this.lblNote.Size = new System.Drawing.Size(0, 13);
		this.lblNote.TabIndex = 62;
		// 
		// cmbDEM
		// 
		this.cmbDEM.IsHighlighted(false);
		this.cmbDEM.HighlightColor(System.Drawing.Color.White);
		this.cmbDEM.Caption(null);
		this.cmbDEM.PopupWidth(308);
		this.cmbDEM.IsActive(true);
		this.cmbDEM.Location = new System.Drawing.Point(218, 77);
		this.cmbDEM.Name = "cmbDEM";
		this.cmbDEM.Size = new System.Drawing.Size(308, 21);
		this.cmbDEM.TabIndex = 1;
		// 
		// lblDEMLayer
		// 
		this.lblDEMLayer.AutoSize = true;
		this.lblDEMLayer.Location = new System.Drawing.Point(25, 80);
		this.lblDEMLayer.Name = "lblDEMLayer";
		this.lblDEMLayer.Size = new System.Drawing.Size(59, 13);
		this.lblDEMLayer.TabIndex = 64;
		this.lblDEMLayer.Text = "DEM layer:";
		// 
		// barSmoothFactor
		// 
		this.barSmoothFactor.Location = new System.Drawing.Point(207, 337);
		this.barSmoothFactor.Name = "barSmoothFactor";
		this.barSmoothFactor.Size = new System.Drawing.Size(192, 33);
		this.barSmoothFactor.TabIndex = 12;
		((Nevron.UI.NRangeElement)(this.barSmoothFactor.TrackBarElement)).Maximum = 20;
		((Nevron.UI.NRangeElement)(this.barSmoothFactor.TrackBarElement)).Minimum = 1;
		this.barSmoothFactor.TrackBarElement.TickInfo = new Nevron.UI.NTickInfo(3, 1, System.Windows.Forms.TickStyle.None);
		((Nevron.UI.NRangeElement)(this.barSmoothFactor.TrackBarElement)).Value = 5;
		// 
		// lblSmoothFactor
		// 
		this.lblSmoothFactor.AutoSize = true;
		this.lblSmoothFactor.Location = new System.Drawing.Point(25, 344);
		this.lblSmoothFactor.Name = "lblSmoothFactor";
		this.lblSmoothFactor.Size = new System.Drawing.Size(76, 13);
		this.lblSmoothFactor.TabIndex = 71;
		this.lblSmoothFactor.Text = "Smooth factor:";
		// 
		// cmbAttributes
		// 
		this.cmbAttributes.IsHighlighted(false);
		this.cmbAttributes.HighlightColor(System.Drawing.Color.White);
		this.cmbAttributes.Caption(null);
		this.cmbAttributes.PopupWidth(168);
		this.cmbAttributes.IsActive(true);
		this.cmbAttributes.Location = new System.Drawing.Point(218, 167);
		this.cmbAttributes.Name = "cmbAttributes";
		this.cmbAttributes.Size = new System.Drawing.Size(168, 21);
		this.cmbAttributes.TabIndex = 5;
		// 
		// lblField
		// 
		this.lblField.AutoSize = true;
		this.lblField.Location = new System.Drawing.Point(25, 170);
		this.lblField.Name = "lblField";
		this.lblField.Size = new System.Drawing.Size(49, 13);
		this.lblField.TabIndex = 75;
		this.lblField.Text = "Attribute:";
		// 
		// cmbMode
		// 
		this.cmbMode.IsHighlighted(false);
		this.cmbMode.HighlightColor(System.Drawing.Color.White);
		this.cmbMode.Caption(null);
		this.cmbMode.PopupWidth(168);
		this.cmbMode.IsActive(true);
		this.cmbMode.Location = new System.Drawing.Point(218, 107);
		this.cmbMode.Name = "cmbMode";
		this.cmbMode.Size = new System.Drawing.Size(168, 21);
		this.cmbMode.TabIndex = 2;
		// 
		// lblMode
		// 
		this.lblMode.AutoSize = true;
		this.lblMode.Location = new System.Drawing.Point(25, 110);
		this.lblMode.Name = "lblMode";
		this.lblMode.Size = new System.Drawing.Size(34, 13);
		this.lblMode.TabIndex = 77;
		this.lblMode.Text = "Mode";
		// 
		// lblSmoothValue
		// 
		this.lblSmoothValue.AutoSize = true;
		this.lblSmoothValue.Location = new System.Drawing.Point(405, 344);
		this.lblSmoothValue.Name = "lblSmoothValue";
		this.lblSmoothValue.Size = new System.Drawing.Size(76, 13);
		this.lblSmoothValue.TabIndex = 84;
		this.lblSmoothValue.Text = "Smooth factor:";
		// 
		// intervalControl
		// 
		this.intervalControl.Location = new System.Drawing.Point(25, 200);
		this.intervalControl.Name = "intervalControl";
		this.intervalControl.Size = new System.Drawing.Size(718, 140);
		this.intervalControl.TabIndex = 6;
		// 
		// FormDEMContour
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(800, 450);
		this.Controls.Add(this.lblSmoothValue);
		this.Controls.Add(this.cmbMode);
		this.Controls.Add(this.lblMode);
		this.Controls.Add(this.cmbAttributes);
		this.Controls.Add(this.lblField);
		this.Controls.Add(this.lblSmoothFactor);
		this.Controls.Add(this.barSmoothFactor);
		this.Controls.Add(this.cmbContourLyr);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.btnCreate);
		this.Controls.Add(this.barDEM);
		this.Controls.Add(this.lblContour);
		this.Controls.Add(this.barContour);
		this.Controls.Add(this.lblTitle);
		this.Controls.Add(this.lblNote);
		this.Controls.Add(this.cmbDEM);
		this.Controls.Add(this.lblDEMLayer);
		this.Controls.Add(this.intervalControl);
		this.Name = "FormDEMContour";
		this.Text = "FormDEMContour";
		((System.ComponentModel.ISupportInitialize)(this.barSmoothFactor)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}

	private void barSmoothFactor_ValueChanged(object sender, EventArgs e)
	{
		// Keeps the numeric label in step with the slider.
		UpdateSmoothValueLabel();
	}
}
