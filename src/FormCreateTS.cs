/*
 * A modal dialog that collects the options for building data from one layer's linked functions
 * onto a point or polygon layer, with an optional date range and optional gauge-based bias
 * settings. The constructor localizes the labels and aligns controls to the translated text
 * widths. Load fills the combos from the main viewer's layers and restores values from one static
 * BiasSettings shared by every instance. Change handlers show or hide rows and restack them
 * vertically. Create validates in a fixed order, writes into the shared settings and closes, and
 * FormClosing turns the created flag into OK or Cancel.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// Dialog whose choices outlive it: they are stored in a static settings object that callers read
/// through GetSettings after the dialog returns OK.
/// </summary>
public class FormCreateTS : HelpAwareForm
{
	/// <summary>
	/// Returns the shared static instance itself, so any caller holding it sees the values written
	/// by the last successful or partly validated Create.
	/// </summary>
	public BiasSettings GetSettings()
	{
		return FormCreateTS.settings;
	}

	/// <summary>
	/// Labels must get their localized text before any alignment, because the alignment below reads
	/// the right edges of these auto-sized labels.
	/// </summary>
	public FormCreateTS()
	{
		this.HelpTopic = 14;
		this.InitializeComponent();
		// Created only once, so values from an earlier opening of the dialog are restored in Load.
		if (FormCreateTS.settings == null)
		{
			FormCreateTS.settings = new BiasSettings();
		}
		this.lblSrcLayer.Text = Localizer2.GetLocalizedString("6440") + AppConstants.ColonSeparator();
		this.lblDstLayer.Text = Localizer2.GetLocalizedString("6441") + AppConstants.ColonSeparator();
		// Left empty until a destination layer is chosen, when cmbDstLayer_SelectedIndexChanged
		// writes the method text.
		this.lblMethod.Text = null;
		this.lblCategory.Text = Localizer2.GetLocalizedString("8056") + AppConstants.ColonSeparator();
		this.lblTime.Text = Localizer2.GetLocalizedString("4146");
		this.lblDate.Text = Localizer2.GetLocalizedString("3916");
		this.lblDuration.Text = Localizer2.GetLocalizedString("4139");
		this.lblStart.Text = Localizer2.GetLocalizedString("7872") + AppConstants.ColonSeparator();
		this.lblEnd.Text = Localizer2.GetLocalizedString("7873") + AppConstants.ColonSeparator();
		this.lblBias.Text = Localizer2.GetLocalizedString("3266") + AppConstants.ColonSeparator();
		this.lblDefBias.Text = Localizer2.GetLocalizedString("7441");
		this.lblGageLayer.Text = Localizer2.GetLocalizedString("7407");
		this.lblMinRainfall.Text = Localizer2.GetLocalizedString("7402");
		this.lblUnits.Text = Localizer2.GetLocalizedString("1602");
		this.lblMinGages.Text = Localizer2.GetLocalizedString("7436");
		this.lblMaxBias.Text = Localizer2.GetLocalizedString("7437");
		this.lblMinBias.Text = Localizer2.GetLocalizedString("7438");
		this.lblBias2.Text = Localizer2.GetLocalizedString("7442");
		this.lblBias1.Text = Localizer2.GetLocalizedString("1040");
		this.chkUsePreValues.Text = Localizer2.GetLocalizedString("7440");
		this.lblTolerance.Text = Localizer2.GetLocalizedString("7171") + AppConstants.ColonSeparator();
		this.lblMinutes.Text = Localizer2.GetLocalizedString("4291");
		this.btnCreate.Text = Localizer2.GetLocalizedString("598");
		this.btnCancel.Text = Localizer2.GetLocalizedString("32");
		this.btnBrowseGageLayer.Text = Localizer2.GetLocalizedString("178");
		this.lblSrcFn.Text = Localizer2.GetLocalizedString("2029") + AppConstants.ColonSeparator();
		this.Text = Localizer2.GetLocalizedString("819");
		// Title casing is skipped for CJK languages.
		if (!Localizer2.IsCjkLanguage())
		{
			this.Text = AppHelpers.TitleCaseWords(this.Text);
		}
		this.chkUseRange.Text = Localizer2.GetLocalizedString("4503");
		this.chkIgnoreEmpty.Text = Localizer2.GetLocalizedString("6436");
		// The widest of these left-column labels decides where the input column starts, so long
		// translations push the inputs right instead of overlapping them.
		Control[] array = new Control[]
		{
			this.lblSrcLayer,
			this.lblDstLayer,
			this.lblCategory,
			this.lblSrcFn,
			this.lblBias
		};
		int num = AppHelpers.GetMaxRightEdge(array);
		AppHelpers.AlignControlsLeft(new Control[]
		{
			this.cmbSrcLayer,
			this.cmbSrcFn,
			this.cmbDstLayer,
			this.txtCategory,
			this.cmbBias
		}, num, false);
		// The method label and the two check boxes are set a few pixels left of the input column,
		// by 3 and 2 px.
		this.lblMethod.Location = new Point(num - 3, this.lblMethod.Location.Y);
		this.chkUseRange.Location = new Point(num - 2, this.chkUseRange.Location.Y);
		this.chkIgnoreEmpty.Location = new Point(num - 2, this.chkIgnoreEmpty.Location.Y);
		// The labels are right-aligned to 6 px before the input column, which leaves a gap between
		// each label and its input.
		num -= 6;
		AppHelpers.AlignControlsRight(array, num);
		// Each value box is placed 6 px after its label, and trailing unit labels 6 px after their
		// box, because translated label widths vary.
		this.cmbGages.Location = new Point(this.lblMinGages.Bounds.Right + 6, this.cmbGages.Location.Y);
		this.txtMinRainfall.Location = new Point(this.lblMinRainfall.Bounds.Right + 6, this.txtMinRainfall.Location.Y);
		this.lblUnits.Location = new Point(this.txtMinRainfall.Bounds.Right + 6, this.lblUnits.Location.Y);
		this.txtMinBias.Location = new Point(this.lblMinBias.Bounds.Right + 6, this.txtMinBias.Location.Y);
		this.txtMaxBias.Location = new Point(this.lblMaxBias.Bounds.Right + 6, this.txtMaxBias.Location.Y);
		this.numBiasHours.Location = new Point(this.lblBias1.Bounds.Right + 6, this.numBiasHours.Location.Y);
		this.lblBias2.Location = new Point(this.numBiasHours.Bounds.Right + 6, this.lblBias2.Location.Y);
		this.numTolerance.Location = new Point(this.lblTolerance.Bounds.Right + 6, this.numTolerance.Location.Y);
		this.lblMinutes.Location = new Point(this.numTolerance.Bounds.Right + 6, this.lblMinutes.Location.Y);
		// Aligns Cancel's right edge with the destination combo, but only when that moves it
		// right. With the designer values, 76 + 353 − 75 = 354, which is not past 367, so the
		// buttons stay put unless the input column was shifted.
		num = this.cmbDstLayer.Bounds.Right - this.btnCancel.Width;
		if (num > this.btnCancel.Location.X)
		{
			this.btnCancel.Location = new Point(num, this.btnCancel.Location.Y);
			num = num - 6 - this.btnCreate.Width;
			this.btnCreate.Location = new Point(num, this.btnCreate.Location.Y);
		}
		// Replaces the designer's 1380×570 size with the buttons' extent plus a 12 px margin.
		// MoveButtons recomputes the height later.
		num = this.btnCancel.Bounds.Right + 12;
		base.ClientSize = new Size(num, this.btnCancel.Bounds.Bottom + 12);
		// The default-bias box is only ever pushed right, so it never overlaps a longer translated
		// label.
		num = this.lblDefBias.Bounds.Right + 6;
		if (num > this.txtDefBias.Location.X)
		{
			this.txtDefBias.Location = new Point(num, this.txtDefBias.Location.Y);
		}
		this.numTolerance.Location = new Point(this.cmbGages.Location.X, this.cmbGages.Bounds.Bottom + 6);
		this.lblTolerance.Location = new Point(this.lblMinGages.Location.X, this.numTolerance.Location.Y + (this.numTolerance.Height - this.lblTolerance.Height) / 2);
		this.lblMinutes.Location = new Point(this.numTolerance.Bounds.Right + 6, this.lblTolerance.Location.Y);
		this.formMain = AppContext.MainForm;
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlBias);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		AppHelpers.ConfigureDialog(this, this.btnCreate, this.btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		// Date picker and duration handlers are not wired here. Load attaches them after restoring
		// values, so the restore itself triggers no recalculation.
		base.Load += this.FormCreateTS_Load;
		base.FormClosing += this.FormCreateTS_FormClosing;
		this.cmbBias.SelectedIndexChanged += this.cmbBias_SelectedIndexChanged;
		this.btnCreate.Click += this.btnCreate_Click;
		this.cmbDstLayer.SelectedIndexChanged += this.cmbDstLayer_SelectedIndexChanged;
		// Numeric text boxes get the shared decimal key filter.
		this.txtDuration.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.txtDefBias.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.txtMinRainfall.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.txtMinBias.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.txtMaxBias.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.cmbSrcLayer.SelectedIndexChanged += this.cmbSrcLayer_SelectedIndexChanged;
		this.cmbSrcFn.SelectedIndexChanged(new EventHandler(this.cmbSrcFn_SelectedIndexChanged));
		this.chkUseRange.CheckedChanged += this.chkUseRange_CheckedChanged;
		this.btnBrowseGageLayer.Click += this.btnBrowseGageLayer_Click;
		// Raises the buttons and category box above the panels. The panels keep their full
		// designer size while the buttons are moved up over them.
		this.btnCancel.BringToFront();
		this.btnCreate.BringToFront();
		this.txtCategory.BringToFront();
	}

	/// <summary>
	/// Lets the user load a gauge layer from disk. The dialog starts in stored path slot 36, or in
	/// the folder of the currently selected gauge layer. The file is rejected if its layer name
	/// already exists in the viewer or if it is a pixel layer. Otherwise it is added to the map,
	/// and it is offered as a gauge only if it is a point layer.
	/// </summary>
	private void btnBrowseGageLayer_Click(object sender, EventArgs e)
	{
		string text = null;
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = this.formMain.string_57;
			openFileDialog.InitialDirectory = this.formMain.locationPaths.GetPath(36);
			openFileDialog.Title = Localizer2.GetLocalizedString("7500");
			TGIS_Layer tgis_Layer;
			if (this.cmbRainGauge.SelectedIndex >= 0)
			{
				tgis_Layer = VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, this.cmbRainGauge.Text);
				if (tgis_Layer != null && tgis_Layer.Path != null)
				{
					openFileDialog.InitialDirectory = Path.GetDirectoryName(tgis_Layer.Path);
				}
			}
			if (openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				string fileName = openFileDialog.FileName;
				// This layer object is built only to learn the name and kind the file would get.
				// The actual load happens through AddLayerFromFile.
				tgis_Layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(fileName), fileName);
				text = tgis_Layer.Name;
				if (VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, text) != null)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), text), MessageBoxIcon.Hand);
				}
				else if (tgis_Layer is TGIS_LayerPixel)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7502"), tgis_Layer.Name), MessageBoxIcon.Hand);
				}
				else
				{
					// A null return means nothing was added, so the stored folder and the gauge
					// list are left unchanged.
					text = this.formMain.AddLayerFromFile(fileName, true);
					if (text != null)
					{
						this.formMain.locationPaths.SetPath(36, Path.GetDirectoryName(fileName));
						// A non-point vector file is still added to the map and refreshed, but it
						// is not put into the gauge list.
						if (((TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(text)).DefaultShapeType == TGIS_ShapeType.Point)
						{
							this.cmbRainGauge.Items.Add(text);
							this.cmbRainGauge.SelectedIndex = this.cmbRainGauge.Items.Count - 1;
						}
						this.formMain.RefreshViewer();
					}
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			// Runs on success, cancel and error alike, so the dialog is always disposed.
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	/// <summary>
	/// Classifies each vector layer that has a file path and a point or polygon shape type. With a
	/// text-type radar set, layers whose names parse as dates are skipped. With a grid-type radar
	/// set, radar grid layers become source choices only. Every other such layer becomes a
	/// destination. Polygons with links are also sources, and points are also gauges.
	/// </summary>
	private void FormCreateTS_Load(object sender, EventArgs e)
	{
		try
		{
			// Serves only as the ref target for the date parse; its value is not read afterwards.
			DateTime now = DateTime.Now;
			for (int i = 0; i < this.formMain.tgis_ViewerWnd_0.Items.Count; i++)
			{
				if (this.formMain.tgis_ViewerWnd_0.Items[i] is TGIS_LayerVector)
				{
					TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Items[i];
					if (!string.IsNullOrEmpty(tgis_LayerVector.Path) && (tgis_LayerVector.DefaultShapeType == TGIS_ShapeType.Point || tgis_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon))
					{
						if (this.formMain.radarDataManager.HasShapeFile() && this.formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Text)
						{
							if (RadarDataManager.TryParseLocalFileDate(tgis_LayerVector.Name, ref now))
							{
								continue;
							}
						}
						else if (this.formMain.radarDataManager.HasShapeFile() && this.formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid && GridHelper.IsRadarGridLayer(tgis_LayerVector))
						{
							// A grid layer is offered as a source only if it has at least one
							// link, and it is never offered as a destination.
							LayerLinks layerLinks = new LayerLinks(tgis_LayerVector, false);
							if (layerLinks.Links.Count > 0)
							{
								NListBoxItem nlistBoxItem = new NListBoxItem();
								nlistBoxItem.Text = tgis_LayerVector.Caption;
								nlistBoxItem.Tag = layerLinks;
								this.cmbSrcLayer.Items.Add(nlistBoxItem);
							}
							continue;
						}
						this.cmbDstLayer.Items.Add(tgis_LayerVector.Name);
						if (tgis_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon)
						{
							LayerLinks layerLinks2 = new LayerLinks(tgis_LayerVector, false);
							if (layerLinks2.Links.Count > 0)
							{
								NListBoxItem nlistBoxItem2 = new NListBoxItem();
								nlistBoxItem2.Text = tgis_LayerVector.Caption;
								nlistBoxItem2.Tag = layerLinks2;
								this.cmbSrcLayer.Items.Add(nlistBoxItem2);
							}
						}
						else
						{
							this.cmbRainGauge.Items.Add(tgis_LayerVector.Name);
						}
					}
				}
			}
			// Gauge counts 1 to 10, so the item index is always the count minus one.
			for (int j = 0; j < 10; j++)
			{
				this.cmbGages.Items.Add((j + 1).ToString());
			}
			this.cmbBias.Items.Add(Localizer2.GetLocalizedString("2211"));
			this.cmbBias.Items.Add(Localizer2.GetLocalizedString("5887"));
			this.cmbBias.Items.Add(Localizer2.GetLocalizedString("6625"));
			// SetDateRange runs before the pickers are filled, so whatever it changes in the
			// settings is what the pickers show.
			if (this.formMain.Graph.method_2())
			{
				this.GetSettings().SetDateRange(this.formMain.Graph.gclass65_0);
			}
			if (string.IsNullOrEmpty(this.GetSettings().FilePath))
			{
				// An empty category falls back to "General".
				this.GetSettings().FilePath = "General";
			}
			// Restoring the selections by name can fire the handlers wired in the constructor,
			// which refill the function list and restack the rows.
			this.cmbSrcLayer.SelectMatchingItem(this.GetSettings().LayerName);
			this.cmbDstLayer.SelectMatchingItem(this.GetSettings().SourceLayerName);
			this.cmbRainGauge.SelectMatchingItem(this.GetSettings().GageLayerName);
			// Both pickers of a pair receive the full timestamp. Later code reads only the date
			// from the dat picker and only the time from the tim picker.
			this.datStart.Value = this.GetSettings().StartTime;
			this.timStart.Value = this.GetSettings().StartTime;
			this.datEnd.Value = this.GetSettings().EndTime;
			this.timEnd.Value = this.GetSettings().EndTime;
			this.chkUseRange.Checked = this.GetSettings().HasDateRange;
			this.txtCategory.Text = this.GetSettings().FilePath;
			// The stored mode indexes the three entries added above (0 to 2), and setting it runs
			// cmbBias_SelectedIndexChanged.
			this.cmbBias.SelectedIndex = this.GetSettings().BiasMode;
			// A non-positive scale is reset to 1, matching Create, which rejects values ≤ 0.
			if (this.GetSettings().Scale <= 0f)
			{
				this.GetSettings().Scale = 1f;
			}
			this.txtDefBias.Text = this.GetSettings().Scale.ToString();
			this.txtMinBias.Text = this.GetSettings().MinWeight.ToString();
			this.txtMaxBias.Text = this.GetSettings().MaxRatio.ToString();
			this.txtMinRainfall.Text = this.GetSettings().Offset.ToString();
			// Clamped to 1 to 10 so the index below stays valid. For example, 0 becomes index 0
			// and 15 becomes index 9.
			if (this.GetSettings().MinGageCount < 1)
			{
				this.GetSettings().MinGageCount = 1;
			}
			if (this.GetSettings().MinGageCount > 10)
			{
				this.GetSettings().MinGageCount = 10;
			}
			this.cmbGages.SelectedIndex = this.GetSettings().MinGageCount - 1;
			// The lag is clamped into the up-down's Minimum..Maximum (the minimum is 1 in the
			// designer) before Value is assigned.
			if ((decimal)this.GetSettings().LagHours < this.numBiasHours.Minimum)
			{
				this.GetSettings().LagHours = (int)this.numBiasHours.Minimum;
			}
			else if ((decimal)this.GetSettings().LagHours > this.numBiasHours.Maximum)
			{
				this.GetSettings().LagHours = (int)this.numBiasHours.Maximum;
			}
			this.numBiasHours.Value = (decimal)this.GetSettings().LagHours;
			this.chkUsePreValues.Checked = this.GetSettings().IsEnabled;
			// MaxGageCount is shown in the tolerance up-down, whose designer range is 1 to 60. For
			// example, 0 becomes 1 and 90 becomes 60.
			if ((decimal)this.GetSettings().MaxGageCount < this.numTolerance.Minimum)
			{
				this.GetSettings().MaxGageCount = (int)this.numTolerance.Minimum;
			}
			if ((decimal)this.GetSettings().MaxGageCount > this.numTolerance.Maximum)
			{
				this.GetSettings().MaxGageCount = (int)this.numTolerance.Maximum;
			}
			this.numTolerance.Value = (decimal)this.GetSettings().MaxGageCount;
			this.chkIgnoreEmpty.Checked = this.GetSettings().NormalizeWeights;
			// These handlers are attached only after the values are restored. One direct call then
			// fills the duration box from the restored start and end.
			this.datStart.ValueChanged += this.timEnd_ValueChanged;
			this.timStart.ValueChanged += this.timEnd_ValueChanged;
			this.datEnd.ValueChanged += this.timEnd_ValueChanged;
			this.timEnd.ValueChanged += this.timEnd_ValueChanged;
			this.timEnd_ValueChanged(null, null);
			// Attached after the duration was filled, so that initial fill does not move the end
			// time.
			this.txtDuration.TextChanged += this.txtDuration_TextChanged;
			// Direct calls sync range visibility and the stacking, since selection handlers may
			// not have fired if no restored item matched.
			this.chkUseRange_CheckedChanged(null, null);
			this.cmbSrcFn_SelectedIndexChanged(null, null);
			base.Owner = this.formMain;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// DialogResult depends only on whether Create finished. Closing by any other path, including
	/// the Cancel button, yields Cancel.
	/// </summary>
	private void FormCreateTS_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (this.created)
		{
			base.DialogResult = DialogResult.OK;
			return;
		}
		base.DialogResult = DialogResult.Cancel;
	}

	private void cmbSrcFn_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.UpdateBiasLayout();
	}

	/// <summary>
	/// Stacks the optional rows top-down and returns the buttons below the last visible one. The
	/// range check box appears only for a polygon destination. The bias row appears only when the
	/// chosen function is rainfall and the destination is a polygon. For example, if the range
	/// panel's bottom is 270, the combo goes to 276, its label to 280 ((21 − 13) / 2 = 4), and the
	/// bias panel to 303.
	/// </summary>
	private void UpdateBiasLayout()
	{
		bool flag = this.IsPolygonLayerSelected();
		int num;
		if (flag)
		{
			this.chkUseRange.Visible = true;
			if (this.pnlRange.Visible)
			{
				Rectangle bounds = this.pnlRange.Bounds;
				num = bounds.Bottom + 6;
			}
			else
			{
				// With the range panel hidden, the next row starts 6 px below where the panel
				// would begin.
				num = this.pnlRange.Location.Y + 6;
			}
		}
		else
		{
			this.chkUseRange.Visible = false;
			// The check box is hidden here, so the next row takes over its vertical position.
			num = this.chkUseRange.Location.Y;
		}
		if (this.IsRainfallSelected() & flag)
		{
			Label label = this.lblBias;
			this.cmbBias.Visible = (label.Visible = true);
			Rectangle bounds;
			// Rows are moved only when their position actually changes.
			if (this.cmbBias.Location.Y != num)
			{
				this.lblBias.Location = new Point(this.lblBias.Location.X, num + (this.cmbBias.Height - this.lblBias.Height) / 2);
				this.cmbBias.Location = new Point(this.cmbBias.Location.X, num);
				this.pnlBias.Location = new Point(this.pnlBias.Location.X, num + this.cmbBias.Height + 6);
			}
			// Mode 0 needs no parameters, so the panel is hidden and the buttons follow the combo.
			if (this.cmbBias.SelectedIndex > 0)
			{
				this.pnlBias.Visible = true;
				bounds = this.pnlBias.Bounds;
				num = bounds.Bottom;
			}
			else
			{
				this.pnlBias.Visible = false;
				bounds = this.cmbBias.Bounds;
				num = bounds.Bottom;
			}
		}
		else
		{
			Label label = this.lblBias;
			ComboBoxWithDefaultText comboBox = this.cmbBias;
			this.pnlBias.Visible = false;
			comboBox.Visible = false;
			label.Visible = false;
		}
		// Leaves a 6 px gap above the buttons.
		num += 6;
		this.MoveButtons(num);
	}

	/// <summary>
	/// Puts both buttons at the given top and sizes the client height to fit them. For example, top
	/// 303 with 23 px buttons gives a height of 303 + 23 + 12 = 338.
	/// </summary>
	private void MoveButtons(int top)
	{
		if (this.btnCancel.Location.Y != top)
		{
			this.btnCreate.Location = new Point(this.btnCreate.Location.X, top);
			this.btnCancel.Location = new Point(this.btnCancel.Location.X, top);
		}
		top = top + this.btnCancel.Height + 12;
		if (base.ClientSize.Height != top)
		{
			base.ClientSize = new Size(base.ClientSize.Width, top);
		}
	}

	/// <summary>
	/// False when nothing is selected, when the item is missing, or when its Value is not a
	/// FunctionType.
	/// </summary>
	private bool IsRainfallSelected()
	{
		bool result = false;
		int index = this.cmbSrcFn.SelectedIndex();
		if (this.cmbSrcFn.SelectedIndex() >= 0)
		{
			ListItem item = this.cmbSrcFn.items.method_10(index);
			if (item != null)
			{
				FunctionType functionType = item.Value as FunctionType;
				if (functionType != null)
				{
					result = functionType.IsRainfall;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Shows or hides the date panel, then restacks so the rows below close up or open the gap.
	/// </summary>
	private void chkUseRange_CheckedChanged(object sender, EventArgs e)
	{
		this.pnlRange.Visible = this.chkUseRange.Checked;
		this.UpdateBiasLayout();
	}

	/// <summary>
	/// Rebuilds the function list from the selected source's links, adding one entry per link
	/// entry, each resolved through its group's file type function table. Groups without entries
	/// add nothing. The first entry is selected, and the drop-down shows at most 18 rows: 25
	/// functions show 18 rows, 5 show 5. A source without links leaves the list empty.
	/// </summary>
	private void cmbSrcLayer_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.cmbSrcFn.items.Clear();
		if (this.cmbSrcLayer.SelectedIndex < 0)
		{
			return;
		}
		LayerLinks layerLinks = null;
		if (this.cmbSrcLayer.Items[this.cmbSrcLayer.SelectedIndex].Tag is LayerLinks)
		{
			layerLinks = (LayerLinks)this.cmbSrcLayer.Items[this.cmbSrcLayer.SelectedIndex].Tag;
		}
		if (layerLinks != null && layerLinks.Links != null && layerLinks.Links.Count != 0)
		{
			for (int i = 0; i < layerLinks.Links.Count; i++)
			{
				LinkGroup group = layerLinks.Links[i];
				if (group.Entries.Count != 0)
				{
					int j = 0;
					while (j < group.Entries.Count)
					{
						FunctionType functionType = group.FileType.Fns[group.Entries[j].FunctionIndex];
						ListItem item = new ListItem(functionType);
						item.SetText(functionType.Name);
						item.Value = functionType;
						this.cmbSrcFn.items.AddItem(item);
						j++;
					}
				}
			}
			this.cmbSrcFn.SelectedIndex(0);
			int num = this.cmbSrcFn.items.method_2();
			if (num > 18)
			{
				num = 18;
			}
			this.cmbSrcFn.SetMaxVisibleRows(num);
		}
	}

	/// <summary>
	/// Looks the destination up by its displayed name in the viewer. An empty name or an unknown
	/// layer counts as not polygon.
	/// </summary>
	private bool IsPolygonLayerSelected()
	{
		bool result = false;
		if (!string.IsNullOrEmpty(this.cmbDstLayer.Text))
		{
			TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.cmbDstLayer.Text);
			if (tgis_LayerVector != null && tgis_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon)
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// A polygon destination enables the date range and shows one method text, while a point
	/// destination disables the range and shows the other. The panel is shown only when the range
	/// is enabled and checked. An unknown layer returns without restacking.
	/// </summary>
	private void cmbDstLayer_SelectedIndexChanged(object sender, EventArgs e)
	{
		bool pnlRangeVisible = false;
		TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.cmbDstLayer.Text);
		if (tgis_LayerVector == null)
		{
			return;
		}
		if (tgis_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon)
		{
			pnlRangeVisible = true;
			this.lblMethod.Text = Localizer2.GetLocalizedString("7353");
		}
		else
		{
			this.lblMethod.Text = Localizer2.GetLocalizedString("7354");
		}
		this.chkUseRange.Enabled = pnlRangeVisible;
		// A checked box on a point destination stays checked but hidden and has no effect, because
		// Create also requires it to be enabled.
		this.pnlRange.Visible = (pnlRangeVisible && this.chkUseRange.Checked);
		this.UpdateBiasLayout();
	}

	/// <summary>
	/// Mode 0 hides the parameter panel. Mode 1 shows the default bias, rainfall, bias bounds, lag
	/// and previous-values rows. Mode 2 shows only the tolerance row among the toggled controls.
	/// The gauge layer, browse and gauge-count controls are never toggled, so they appear in both
	/// modes.
	/// </summary>
	private void cmbBias_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (this.cmbBias.SelectedIndex < 0)
		{
			// A cleared selection is forced back to the first mode, which re-enters this handler
			// with index 0.
			if (this.cmbBias.Items.Count > 0)
			{
				this.cmbBias.SelectedIndex = 0;
			}
			return;
		}
		Rectangle bounds = this.cmbBias.Bounds;
		int num = bounds.Bottom;
		if (this.cmbBias.SelectedIndex == 0)
		{
			this.pnlBias.Visible = false;
		}
		else if (this.cmbBias.SelectedIndex == 1)
		{
			this.pnlBias.Visible = true;
			this.lblUnits.Visible = (this.txtMinRainfall.Visible = (this.lblMinRainfall.Visible = true));
			this.txtMaxBias.Visible = (this.lblMaxBias.Visible = (this.txtMinBias.Visible = (this.lblMinBias.Visible = true)));
			this.lblBias2.Visible = (this.numBiasHours.Visible = (this.lblBias1.Visible = true));
			this.chkUsePreValues.Visible = true;
			this.lblMinutes.Visible = (this.numTolerance.Visible = (this.lblTolerance.Visible = false));
			this.txtDefBias.Visible = (this.lblDefBias.Visible = true);
			bounds = this.pnlBias.Bounds;
			num = bounds.Bottom;
		}
		else if (this.cmbBias.SelectedIndex == 2)
		{
			this.pnlBias.Visible = true;
			this.lblUnits.Visible = (this.txtMinRainfall.Visible = (this.lblMinRainfall.Visible = false));
			this.txtMaxBias.Visible = (this.lblMaxBias.Visible = (this.txtMinBias.Visible = (this.lblMinBias.Visible = false)));
			this.lblBias2.Visible = (this.numBiasHours.Visible = (this.lblBias1.Visible = false));
			this.chkUsePreValues.Visible = false;
			this.lblMinutes.Visible = (this.numTolerance.Visible = (this.lblTolerance.Visible = true));
			this.txtDefBias.Visible = (this.lblDefBias.Visible = false);
			// The tolerance control's bounds are relative to the panel, so the panel's Y is added.
			// The buttons then sit just below the tolerance row, ignoring the hidden space lower
			// in the panel.
			int num2 = this.pnlBias.Location.Y;
			bounds = this.numTolerance.Bounds;
			num = num2 + bounds.Bottom;
		}
		num += 6;
		this.MoveButtons(num);
	}

	/// <summary>
	/// Sets the end to the start plus the typed hours. For example, a start of 10:00 with "2.5"
	/// gives 12:30. Text that does not parse counts as 0, which makes the end equal the start. An
	/// out-of-range date is reported in the error dialog.
	/// </summary>
	private void txtDuration_TextChanged(object sender, EventArgs e)
	{
		try
		{
			DateTime dateTime = new DateTime(this.datStart.Value.Year, this.datStart.Value.Month, this.datStart.Value.Day, this.timStart.Value.Hour, this.timStart.Value.Minute, this.timStart.Value.Second);
			double hours = AppHelpers.ParseDoubleOrZero(this.txtDuration.Text);
			DateTime value = dateTime.AddHours(hours);
			// Setting the end fires timEnd_ValueChanged, but the box has focus while the user
			// types, so that handler does not overwrite the text.
			this.datEnd.Value = value;
			this.timEnd.Value = value;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Shows the end minus the start in hours. For example, Jan 1 00:00 to Jan 2 06:00 shows 30,
	/// and an end before the start gives a negative value. The box is left alone while it has
	/// focus, so typing in it is not overwritten.
	/// </summary>
	private void timEnd_ValueChanged(object sender, EventArgs e)
	{
		DateTime dateTime = new DateTime(this.datStart.Value.Year, this.datStart.Value.Month, this.datStart.Value.Day, this.timStart.Value.Hour, this.timStart.Value.Minute, this.timStart.Value.Second);
		DateTime dateTime2 = new DateTime(this.datEnd.Value.Year, this.datEnd.Value.Month, this.datEnd.Value.Day, this.timEnd.Value.Hour, this.timEnd.Value.Minute, this.timEnd.Value.Second);
		if (!this.txtDuration.Focused)
		{
			this.txtDuration.Text = (dateTime2 - dateTime).TotalHours.ToString();
		}
	}

	/// <summary>
	/// Validates in order: source, function, destination, different layers, category, date range,
	/// then bias inputs. Each failure focuses the offending control and keeps the dialog open.
	/// Values written before a failing check remain in the shared settings.
	/// </summary>
	private void btnCreate_Click(object sender, EventArgs e)
	{
		try
		{
			if (this.cmbSrcLayer.SelectedIndex < 0)
			{
				string text = Localizer2.GetLocalizedString("6446");
				this.cmbSrcLayer.Focus();
				FormMessage.ShowTextWithKindCaption(text, this.Text, MessageButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				NListBoxItem nlistBoxItem = this.cmbSrcLayer.Items[this.cmbSrcLayer.SelectedIndex];
				LayerLinks layerLinks;
				if (nlistBoxItem.Tag is LayerLinks)
				{
					layerLinks = (LayerLinks)nlistBoxItem.Tag;
				}
				else
				{
					layerLinks = null;
				}
				if (layerLinks != null && layerLinks.Layer != null)
				{
					// The linked layer's Name is stored rather than the combo text, which shows
					// the Caption. This keeps it comparable with the destination, which is listed
					// by Name.
					FormCreateTS.settings.LayerName = layerLinks.Layer.Name;
				}
				else
				{
					FormCreateTS.settings.LayerName = this.cmbSrcLayer.Text;
				}
				if (this.cmbSrcFn.SelectedIndex() < 0)
				{
					string text2 = Localizer2.GetLocalizedString("4517");
					this.cmbSrcFn.Focus();
					FormMessage.ShowTextWithKindCaption(text2, this.Text, MessageButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					ListItem item = this.cmbSrcFn.items.method_10(this.cmbSrcFn.SelectedIndex());
					FormCreateTS.settings.TargetFunction = (FunctionType)item.Value;
					if (this.cmbDstLayer.SelectedIndex < 0)
					{
						string text3 = Localizer2.GetLocalizedString("6445");
						this.cmbDstLayer.Focus();
						FormMessage.ShowTextWithKindCaption(text3, this.Text, MessageButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						FormCreateTS.settings.SourceLayerName = this.cmbDstLayer.Text;
						// A polygon layer with links appears in both lists, so choosing it as both
						// source and destination is refused here.
						if (FormCreateTS.settings.LayerName == FormCreateTS.settings.SourceLayerName)
						{
							string text4 = Localizer2.GetLocalizedString("6453");
							this.cmbDstLayer.Focus();
							FormMessage.ShowTextWithKindCaption(text4, this.Text, MessageButtons.OK, MessageBoxIcon.Hand);
						}
						else if (string.IsNullOrEmpty(this.txtCategory.Text))
						{
							string text5 = string.Format(Localizer2.GetLocalizedString("4830"), Localizer2.GetLocalizedString("3863").ToLower());
							this.txtCategory.Focus();
							FormMessage.ShowTextWithKindCaption(text5, this.Text, MessageButtons.OK, MessageBoxIcon.Hand);
						}
						else
						{
							FormCreateTS.settings.FilePath = this.txtCategory.Text;
							FormCreateTS.settings.NormalizeWeights = this.chkIgnoreEmpty.Checked;
							// The range is used only for a polygon destination with the box
							// checked. An equal start and end is rejected as well.
							if (this.chkUseRange.Enabled && this.chkUseRange.Checked)
							{
								FormCreateTS.settings.HasDateRange = true;
								DateTime value = this.datStart.Value;
								DateTime value2 = this.timStart.Value;
								FormCreateTS.settings.StartTime = new DateTime(value.Year, value.Month, value.Day, value2.Hour, value2.Minute, value2.Second);
								value = this.datEnd.Value;
								value2 = this.timEnd.Value;
								FormCreateTS.settings.EndTime = new DateTime(value.Year, value.Month, value.Day, value2.Hour, value2.Minute, value2.Second);
								if (FormCreateTS.settings.StartTime >= FormCreateTS.settings.EndTime)
								{
									FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4865"), this.Text, MessageBoxIcon.Hand);
									this.datEnd.Focus();
									return;
								}
							}
							else
							{
								FormCreateTS.settings.HasDateRange = false;
							}
							// The bias settings are used only when the bias row is shown, that is,
							// for a rainfall function on a polygon. The two flags are cleared
							// first and set again only after every check passes.
							if (this.cmbBias.Enabled && this.cmbBias.Visible)
							{
								FormCreateTS.settings.BiasMode = this.cmbBias.SelectedIndex;
								FormCreateTS.settings.DataLoaded = false;
								FormCreateTS.settings.BiasApplied = false;
								if (this.cmbBias.SelectedIndex > 0 && this.cmbBias.Enabled)
								{
									if (string.IsNullOrEmpty(this.txtDefBias.Text))
									{
										FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7486"), MessageBoxIcon.Hand);
										this.txtDefBias.Focus();
										this.txtDefBias.SelectAll();
										return;
									}
									FormCreateTS.settings.Scale = AppHelpers.ParseFloatOrZero(this.txtDefBias.Text);
									if (FormCreateTS.settings.Scale <= 0f)
									{
										FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7487"), MessageBoxIcon.Hand);
										this.txtDefBias.Focus();
										this.txtDefBias.SelectAll();
										return;
									}
									if (this.cmbRainGauge.SelectedIndex < 0)
									{
										// Builds the message from the gauge label minus its last
										// character, lower-cased. For example, "Rain gage layer:"
										// becomes "rain gage layer". Math.Max keeps an empty label
										// from giving a negative length.
										string text6 = string.Format(Localizer2.GetLocalizedString("1719"), this.lblGageLayer.Text.Substring(0, Math.Max(this.lblGageLayer.Text.Length - 1, 0)).ToLower());
										this.cmbRainGauge.Focus();
										FormMessage.ShowTextWithKindCaption(text6, this.Text, MessageButtons.OK, MessageBoxIcon.Hand);
										return;
									}
									FormCreateTS.settings.GageLayerName = this.cmbRainGauge.Text;
									if (FormCreateTS.settings.BiasMode == 1)
									{
										// The parse writes straight into the settings field, so a
										// failed parse can leave that field altered.
										if (!AppHelpers.TryParseFloat(this.txtMinBias.Text, out FormCreateTS.settings.MinWeight))
										{
											FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7488"), MessageBoxIcon.Hand);
											this.txtMinBias.Focus();
											this.txtMinBias.SelectAll();
											return;
										}
										if (!AppHelpers.TryParseFloat(this.txtMaxBias.Text, out FormCreateTS.settings.MaxRatio))
										{
											FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7489"), MessageBoxIcon.Hand);
											this.txtMaxBias.Focus();
											this.txtMaxBias.SelectAll();
											return;
										}
										if (!AppHelpers.TryParseFloat(this.txtMinRainfall.Text, out FormCreateTS.settings.Offset))
										{
											FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7490"), MessageBoxIcon.Hand);
											this.txtMinRainfall.Focus();
											this.txtMinRainfall.SelectAll();
											return;
										}
										// Only mode 1 stores the lag and previous-values choice
										// and sets DataLoaded. Mode 2 stores only the tolerance
										// value.
										FormCreateTS.settings.LagHours = (int)this.numBiasHours.Value;
										FormCreateTS.settings.IsEnabled = this.chkUsePreValues.Checked;
										FormCreateTS.settings.DataLoaded = true;
									}
									else if (FormCreateTS.settings.BiasMode == 2)
									{
										FormCreateTS.settings.MaxGageCount = (int)this.numTolerance.Value;
									}
									FormCreateTS.settings.BiasApplied = true;
								}
							}
							else
							{
								FormCreateTS.settings.BiasApplied = false;
								FormCreateTS.settings.DataLoaded = false;
								FormCreateTS.settings.BiasMode = 0;
							}
							// The flag must be set before Close, so that FormClosing reports OK.
							this.created = true;
							base.Close();
						}
					}
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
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
	/// Designer layout. Its positions, the 1380×570 size and the English texts are starting values
	/// that the constructor and the layout methods replace. It fixes the up-down ranges: lag
	/// minimum 1, tolerance 1 to 60.
	/// </summary>
	private void InitializeComponent()
	{
		this.txtCategory = new CaptionTextBox();
		this.btnCancel = new NButton();
		this.lblMethod = new Label();
		this.cmbSrcLayer = new ComboBoxWithDefaultText();
		this.lblSrcLayer = new Label();
		this.btnCreate = new NButton();
		this.cmbDstLayer = new ComboBoxWithDefaultText();
		this.lblDstLayer = new Label();
		this.lblCategory = new Label();
		this.lblBias = new Label();
		this.cmbBias = new ComboBoxWithDefaultText();
		this.lblUnits = new Label();
		this.lblMinRainfall = new Label();
		this.txtMinRainfall = new CaptionTextBox();
		this.lblGageLayer = new Label();
		this.cmbRainGauge = new ComboBoxWithDefaultText();
		this.cmbGages = new ComboBoxWithDefaultText();
		this.btnBrowseGageLayer = new NButton();
		this.lblMinGages = new Label();
		this.lblMaxBias = new Label();
		this.txtMaxBias = new CaptionTextBox();
		this.lblMinBias = new Label();
		this.txtMinBias = new CaptionTextBox();
		this.chkUsePreValues = new NCheckBox();
		this.lblDefBias = new Label();
		this.txtDefBias = new CaptionTextBox();
		this.lblBias2 = new Label();
		this.numBiasHours = new SkinnedUpDown();
		this.lblBias1 = new Label();
		this.pnlBias = new Panel();
		this.lblMinutes = new Label();
		this.lblTolerance = new Label();
		this.numTolerance = new SkinnedUpDown();
		this.txtDuration = new CaptionTextBox();
		this.lblDuration = new Label();
		this.datEnd = new DropButtonDateTimePicker();
		this.datStart = new DropButtonDateTimePicker();
		this.timEnd = new DropButtonDateTimePicker();
		this.timStart = new DropButtonDateTimePicker();
		this.lblEnd = new Label();
		this.lblTime = new Label();
		this.lblDate = new Label();
		this.lblStart = new Label();
		this.cmbSrcFn = new ItemGridControl();
		this.lblSrcFn = new Label();
		this.chkUseRange = new NCheckBox();
		this.pnlRange = new Panel();
		this.chkIgnoreEmpty = new NCheckBox();
		((ISupportInitialize)this.numBiasHours).BeginInit();
		this.pnlBias.SuspendLayout();
		((ISupportInitialize)this.numTolerance).BeginInit();
		this.pnlRange.SuspendLayout();
		base.SuspendLayout();
		this.txtCategory.Caption = null;
		this.txtCategory.SetPasteFilterEnabled(false);
		this.txtCategory.Location = new Point(76, 97);
		this.txtCategory.Name = "txtCategory";
		this.txtCategory.Size = new Size(353, 20);
		this.txtCategory.TabIndex = 3;
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new Point(367, 485);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(75, 23);
		this.btnCancel.TabIndex = 29;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.UseVisualStyleBackColor = false;
		this.lblMethod.AutoSize = true;
		this.lblMethod.Location = new Point(57, 124);
		this.lblMethod.Name = "lblMethod";
		this.lblMethod.Size = new Size(147, 13);
		this.lblMethod.TabIndex = 136;
		this.lblMethod.Text = "Method: fasdf asdf  fasdfasdf ";
		this.cmbSrcLayer.DefaultText = null;
		this.cmbSrcLayer.ListProperties.CheckBoxDataMember = "";
		this.cmbSrcLayer.ListProperties.DataSource = null;
		this.cmbSrcLayer.ListProperties.DisplayMember = "";
		this.cmbSrcLayer.Location = new Point(76, 16);
		this.cmbSrcLayer.Name = "cmbSrcLayer";
		this.cmbSrcLayer.Size = new Size(353, 21);
		this.cmbSrcLayer.TabIndex = 0;
		this.lblSrcLayer.AutoSize = true;
		this.lblSrcLayer.Location = new Point(18, 18);
		this.lblSrcLayer.Name = "lblSrcLayer";
		this.lblSrcLayer.Size = new Size(36, 13);
		this.lblSrcLayer.TabIndex = 135;
		this.lblSrcLayer.Text = "Layer:";
		this.btnCreate.Location = new Point(286, 485);
		this.btnCreate.Name = "btnCreate";
		this.btnCreate.Size = new Size(75, 23);
		this.btnCreate.TabIndex = 28;
		this.btnCreate.Text = "Create";
		this.btnCreate.UseVisualStyleBackColor = false;
		this.cmbDstLayer.DefaultText = null;
		this.cmbDstLayer.ListProperties.CheckBoxDataMember = "";
		this.cmbDstLayer.ListProperties.DataSource = null;
		this.cmbDstLayer.ListProperties.DisplayMember = "";
		this.cmbDstLayer.Location = new Point(76, 70);
		this.cmbDstLayer.Name = "cmbDstLayer";
		this.cmbDstLayer.Size = new Size(353, 21);
		this.cmbDstLayer.TabIndex = 2;
		this.lblDstLayer.AutoSize = true;
		this.lblDstLayer.Location = new Point(18, 72);
		this.lblDstLayer.Name = "lblDstLayer";
		this.lblDstLayer.Size = new Size(36, 13);
		this.lblDstLayer.TabIndex = 138;
		this.lblDstLayer.Text = "Layer:";
		this.lblCategory.AutoSize = true;
		this.lblCategory.Location = new Point(18, 100);
		this.lblCategory.Name = "lblCategory";
		this.lblCategory.Size = new Size(52, 13);
		this.lblCategory.TabIndex = 139;
		this.lblCategory.Text = "Category:";
		this.lblBias.AutoSize = true;
		this.lblBias.Location = new Point(18, 278);
		this.lblBias.Name = "lblBias";
		this.lblBias.Size = new Size(30, 13);
		this.lblBias.TabIndex = 140;
		this.lblBias.Text = "Bias:";
		this.cmbBias.DefaultText = null;
		this.cmbBias.ListProperties.CheckBoxDataMember = "";
		this.cmbBias.ListProperties.DataSource = null;
		this.cmbBias.ListProperties.DisplayMember = "";
		this.cmbBias.Location = new Point(70, 274);
		this.cmbBias.Name = "cmbBias";
		this.cmbBias.Size = new Size(211, 21);
		this.cmbBias.TabIndex = 11;
		this.lblUnits.AutoSize = true;
		this.lblUnits.Location = new Point(396, 68);
		this.lblUnits.Name = "lblUnits";
		this.lblUnits.Size = new Size(23, 13);
		this.lblUnits.TabIndex = 161;
		this.lblUnits.Text = "mm";
		this.lblMinRainfall.AutoSize = true;
		this.lblMinRainfall.Location = new Point(237, 68);
		this.lblMinRainfall.Name = "lblMinRainfall";
		this.lblMinRainfall.Size = new Size(84, 13);
		this.lblMinRainfall.TabIndex = 160;
		this.lblMinRainfall.Text = "Minimum rainfall:";
		this.txtMinRainfall.Caption = null;
		this.txtMinRainfall.SetPasteFilterEnabled(false);
		this.txtMinRainfall.Location = new Point(327, 66);
		this.txtMinRainfall.Name = "txtMinRainfall";
		this.txtMinRainfall.Size = new Size(63, 18);
		this.txtMinRainfall.TabIndex = 17;
		this.lblGageLayer.AutoSize = true;
		this.lblGageLayer.Location = new Point(3, 22);
		this.lblGageLayer.Name = "lblGageLayer";
		this.lblGageLayer.Size = new Size(84, 13);
		this.lblGageLayer.TabIndex = 153;
		this.lblGageLayer.Text = "Rain gage layer:";
		this.cmbRainGauge.DefaultText = null;
		this.cmbRainGauge.ListProperties.CheckBoxDataMember = "";
		this.cmbRainGauge.ListProperties.DataSource = null;
		this.cmbRainGauge.ListProperties.DisplayMember = "";
		this.cmbRainGauge.Location = new Point(6, 38);
		this.cmbRainGauge.Name = "cmbRainGauge";
		this.cmbRainGauge.Size = new Size(315, 21);
		this.cmbRainGauge.TabIndex = 14;
		this.cmbGages.DefaultText = null;
		this.cmbGages.ListProperties.CheckBoxDataMember = "";
		this.cmbGages.ListProperties.DataSource = null;
		this.cmbGages.ListProperties.DisplayMember = "";
		this.cmbGages.Location = new Point(140, 65);
		this.cmbGages.Name = "cmbGages";
		this.cmbGages.Size = new Size(65, 21);
		this.cmbGages.TabIndex = 16;
		this.btnBrowseGageLayer.Location = new Point(327, 37);
		this.btnBrowseGageLayer.Name = "btnBrowseGageLayer";
		this.btnBrowseGageLayer.Size = new Size(75, 23);
		this.btnBrowseGageLayer.TabIndex = 15;
		this.btnBrowseGageLayer.Text = "Browse...";
		this.btnBrowseGageLayer.UseVisualStyleBackColor = false;
		this.lblMinGages.AutoSize = true;
		this.lblMinGages.Location = new Point(3, 68);
		this.lblMinGages.Name = "lblMinGages";
		this.lblMinGages.Size = new Size(133, 13);
		this.lblMinGages.TabIndex = 159;
		this.lblMinGages.Text = "Minimum number of gages:";
		this.lblMaxBias.AutoSize = true;
		this.lblMaxBias.Location = new Point(224, 94);
		this.lblMaxBias.Name = "lblMaxBias";
		this.lblMaxBias.Size = new Size(103, 13);
		this.lblMaxBias.TabIndex = 158;
		this.lblMaxBias.Text = "Maximum gage bias:";
		this.txtMaxBias.Caption = null;
		this.txtMaxBias.SetPasteFilterEnabled(false);
		this.txtMaxBias.Location = new Point(327, 92);
		this.txtMaxBias.Name = "txtMaxBias";
		this.txtMaxBias.Size = new Size(63, 18);
		this.txtMaxBias.TabIndex = 19;
		this.lblMinBias.AutoSize = true;
		this.lblMinBias.Location = new Point(3, 94);
		this.lblMinBias.Name = "lblMinBias";
		this.lblMinBias.Size = new Size(100, 13);
		this.lblMinBias.TabIndex = 157;
		this.lblMinBias.Text = "Minimum gage bias:";
		this.txtMinBias.Caption = null;
		this.txtMinBias.SetPasteFilterEnabled(false);
		this.txtMinBias.Location = new Point(104, 92);
		this.txtMinBias.Name = "txtMinBias";
		this.txtMinBias.Size = new Size(63, 18);
		this.txtMinBias.TabIndex = 18;
		this.chkUsePreValues.ButtonProperties.BorderOffset = 2;
		this.chkUsePreValues.Location = new Point(4, 145);
		this.chkUsePreValues.Name = "chkUsePreValues";
		this.chkUsePreValues.Size = new Size(258, 19);
		this.chkUsePreValues.TabIndex = 21;
		this.chkUsePreValues.Text = "Use previous values if necessary (up to 1 hr)";
		this.lblDefBias.AutoSize = true;
		this.lblDefBias.Location = new Point(3, 3);
		this.lblDefBias.Name = "lblDefBias";
		this.lblDefBias.Size = new Size(66, 13);
		this.lblDefBias.TabIndex = 156;
		this.lblDefBias.Text = "Default bias:";
		this.txtDefBias.Caption = null;
		this.txtDefBias.SetPasteFilterEnabled(false);
		this.txtDefBias.Location = new Point(75, 1);
		this.txtDefBias.Name = "txtDefBias";
		this.txtDefBias.Size = new Size(75, 18);
		this.txtDefBias.TabIndex = 13;
		this.lblBias2.AutoSize = true;
		this.lblBias2.Location = new Point(84, 122);
		this.lblBias2.Name = "lblBias2";
		this.lblBias2.Size = new Size(107, 13);
		this.lblBias2.TabIndex = 155;
		this.lblBias2.Text = "hour moving average";
		this.numBiasHours.Location = new Point(32, 119);
		this.numBiasHours.Minimum = new decimal(new int[]
		{
			1,
			0,
			0,
			0
		});
		this.numBiasHours.Name = "numBiasHours";
		this.numBiasHours.Size = new Size(49, 20);
		this.numBiasHours.TabIndex = 20;
		this.numBiasHours.TextAlign = HorizontalAlignment.Center;
		this.numBiasHours.Value = new decimal(new int[]
		{
			1,
			0,
			0,
			0
		});
		this.lblBias1.AutoSize = true;
		this.lblBias1.Location = new Point(3, 122);
		this.lblBias1.Name = "lblBias1";
		this.lblBias1.Size = new Size(26, 13);
		this.lblBias1.TabIndex = 154;
		this.lblBias1.Text = "Use";
		this.pnlBias.Controls.Add(this.lblMinutes);
		this.pnlBias.Controls.Add(this.lblTolerance);
		this.pnlBias.Controls.Add(this.numTolerance);
		this.pnlBias.Controls.Add(this.lblDefBias);
		this.pnlBias.Controls.Add(this.lblUnits);
		this.pnlBias.Controls.Add(this.txtDefBias);
		this.pnlBias.Controls.Add(this.lblMinRainfall);
		this.pnlBias.Controls.Add(this.txtMinRainfall);
		this.pnlBias.Controls.Add(this.lblGageLayer);
		this.pnlBias.Controls.Add(this.lblMaxBias);
		this.pnlBias.Controls.Add(this.btnBrowseGageLayer);
		this.pnlBias.Controls.Add(this.txtMaxBias);
		this.pnlBias.Controls.Add(this.cmbGages);
		this.pnlBias.Controls.Add(this.lblMinBias);
		this.pnlBias.Controls.Add(this.cmbRainGauge);
		this.pnlBias.Controls.Add(this.txtMinBias);
		this.pnlBias.Controls.Add(this.lblMinGages);
		this.pnlBias.Controls.Add(this.lblBias1);
		this.pnlBias.Controls.Add(this.chkUsePreValues);
		this.pnlBias.Controls.Add(this.numBiasHours);
		this.pnlBias.Controls.Add(this.lblBias2);
		this.pnlBias.Location = new Point(40, 310);
		this.pnlBias.Name = "pnlBias";
		this.pnlBias.Size = new Size(608, 169);
		this.pnlBias.TabIndex = 12;
		this.lblMinutes.AutoSize = true;
		this.lblMinutes.Location = new Point(376, 145);
		this.lblMinutes.Name = "lblMinutes";
		this.lblMinutes.Size = new Size(43, 13);
		this.lblMinutes.TabIndex = 164;
		this.lblMinutes.Text = "minutes";
		this.lblTolerance.AutoSize = true;
		this.lblTolerance.Location = new Point(292, 145);
		this.lblTolerance.Name = "lblTolerance";
		this.lblTolerance.Size = new Size(26, 13);
		this.lblTolerance.TabIndex = 163;
		this.lblTolerance.Text = "Use";
		this.numTolerance.Location = new Point(324, 142);
		this.numTolerance.Maximum = new decimal(new int[]
		{
			60,
			0,
			0,
			0
		});
		this.numTolerance.Minimum = new decimal(new int[]
		{
			1,
			0,
			0,
			0
		});
		this.numTolerance.Name = "numTolerance";
		this.numTolerance.Size = new Size(49, 20);
		this.numTolerance.TabIndex = 22;
		this.numTolerance.TextAlign = HorizontalAlignment.Center;
		this.numTolerance.Value = new decimal(new int[]
		{
			1,
			0,
			0,
			0
		});
		this.txtDuration.Caption = null;
		this.txtDuration.SetPasteFilterEnabled(false);
		this.txtDuration.Location = new Point(327, 28);
		this.txtDuration.Name = "txtDuration";
		this.txtDuration.Size = new Size(59, 18);
		this.txtDuration.TabIndex = 8;
		this.txtDuration.Text = "0";
		this.txtDuration.TextAlign = HorizontalAlignment.Center;
		this.lblDuration.AutoSize = true;
		this.lblDuration.Location = new Point(324, 5);
		this.lblDuration.Name = "lblDuration";
		this.lblDuration.Size = new Size(62, 13);
		this.lblDuration.TabIndex = 154;
		this.lblDuration.Text = "Duration (h)";
		this.datEnd.BackColor = Color.FromArgb(255, 255, 255);
		this.datEnd.Border.Style = Nevron.UI.BorderStyle3D.Flat;
		this.datEnd.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.datEnd.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.datEnd.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.datEnd.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.datEnd.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		this.datEnd.CustomFormat = "MM/dd/yyyy";
		this.datEnd.ForeColor = Color.FromArgb(0, 0, 0);
		this.datEnd.Format = DateTimePickerFormat.Custom;
		this.datEnd.Location = new Point(111, 55);
		this.datEnd.Name = "datEnd";
		this.datEnd.Size = new Size(102, 21);
		this.datEnd.TabIndex = 9;
		this.datStart.BackColor = Color.FromArgb(255, 255, 255);
		this.datStart.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.datStart.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.datStart.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.datStart.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.datStart.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		this.datStart.CustomFormat = "MM/dd/yyyy";
		this.datStart.ForeColor = Color.FromArgb(0, 0, 0);
		this.datStart.Format = DateTimePickerFormat.Custom;
		this.datStart.Location = new Point(111, 27);
		this.datStart.Name = "datStart";
		this.datStart.Size = new Size(102, 21);
		this.datStart.TabIndex = 6;
		this.timEnd.BackColor = Color.FromArgb(255, 255, 255);
		this.timEnd.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.timEnd.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.timEnd.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.timEnd.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.timEnd.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		this.timEnd.CustomFormat = "H:mm:ss";
		this.timEnd.ForeColor = Color.FromArgb(0, 0, 0);
		this.timEnd.Format = DateTimePickerFormat.Custom;
		this.timEnd.Location = new Point(227, 55);
		this.timEnd.Name = "timEnd";
		this.timEnd.ShowUpDown = true;
		this.timEnd.Size = new Size(80, 21);
		this.timEnd.TabIndex = 10;
		this.timStart.BackColor = Color.FromArgb(255, 255, 255);
		this.timStart.Border.Style = Nevron.UI.BorderStyle3D.Flat;
		this.timStart.CalendarForeColor = Color.FromArgb(0, 0, 0);
		this.timStart.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		this.timStart.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		this.timStart.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		this.timStart.CalendarTrailingForeColor = Color.FromArgb(127, 127, 127);
		this.timStart.CustomFormat = "H:mm:ss";
		this.timStart.ForeColor = Color.FromArgb(0, 0, 0);
		this.timStart.Format = DateTimePickerFormat.Custom;
		this.timStart.Location = new Point(227, 27);
		this.timStart.Margin = new Padding(0, 0, 3, 0);
		this.timStart.Name = "timStart";
		this.timStart.ShowUpDown = true;
		this.timStart.Size = new Size(80, 21);
		this.timStart.TabIndex = 7;
		this.lblEnd.AutoSize = true;
		this.lblEnd.Location = new Point(17, 57);
		this.lblEnd.Name = "lblEnd";
		this.lblEnd.Size = new Size(81, 13);
		this.lblEnd.TabIndex = 148;
		this.lblEnd.Text = "End analysis on";
		this.lblTime.AutoSize = true;
		this.lblTime.Location = new Point(224, 5);
		this.lblTime.Name = "lblTime";
		this.lblTime.Size = new Size(69, 13);
		this.lblTime.TabIndex = 144;
		this.lblTime.Text = "Time (H:M:S)";
		this.lblDate.AutoSize = true;
		this.lblDate.Location = new Point(108, 5);
		this.lblDate.Name = "lblDate";
		this.lblDate.Size = new Size(73, 13);
		this.lblDate.TabIndex = 142;
		this.lblDate.Text = "Date (M/D/Y)";
		this.lblStart.AutoSize = true;
		this.lblStart.Location = new Point(17, 29);
		this.lblStart.Name = "lblStart";
		this.lblStart.Size = new Size(84, 13);
		this.lblStart.TabIndex = 141;
		this.lblStart.Text = "Start analysis on";
		this.cmbSrcFn.IsHighlighted(false);
		this.cmbSrcFn.HighlightColor(Color.White);
		this.cmbSrcFn.Caption(null);
		this.cmbSrcFn.PopupWidth(353);
		this.cmbSrcFn.IsActive(true);
		this.cmbSrcFn.Location = new Point(76, 43);
		this.cmbSrcFn.Name = "cmbSrcFn";
		this.cmbSrcFn.Size = new Size(353, 21);
		this.cmbSrcFn.TabIndex = 1;
		this.lblSrcFn.AutoSize = true;
		this.lblSrcFn.Location = new Point(18, 45);
		this.lblSrcFn.Name = "lblSrcFn";
		this.lblSrcFn.Size = new Size(36, 13);
		this.lblSrcFn.TabIndex = 156;
		this.lblSrcFn.Text = "Layer:";
		this.chkUseRange.ButtonProperties.BorderOffset = 2;
		this.chkUseRange.Location = new Point(38, 170);
		this.chkUseRange.Name = "chkUseRange";
		this.chkUseRange.Size = new Size(258, 19);
		this.chkUseRange.TabIndex = 5;
		this.chkUseRange.Text = "Limit date range to";
		this.pnlRange.Controls.Add(this.lblStart);
		this.pnlRange.Controls.Add(this.lblDate);
		this.pnlRange.Controls.Add(this.lblTime);
		this.pnlRange.Controls.Add(this.txtDuration);
		this.pnlRange.Controls.Add(this.lblEnd);
		this.pnlRange.Controls.Add(this.lblDuration);
		this.pnlRange.Controls.Add(this.timStart);
		this.pnlRange.Controls.Add(this.datEnd);
		this.pnlRange.Controls.Add(this.timEnd);
		this.pnlRange.Controls.Add(this.datStart);
		this.pnlRange.Location = new Point(40, 190);
		this.pnlRange.Name = "pnlRange";
		this.pnlRange.Size = new Size(608, 80);
		this.pnlRange.TabIndex = 157;
		this.chkIgnoreEmpty.ButtonProperties.BorderOffset = 2;
		this.chkIgnoreEmpty.Location = new Point(40, 145);
		this.chkIgnoreEmpty.Name = "chkIgnoreEmpty";
		this.chkIgnoreEmpty.Size = new Size(258, 19);
		this.chkIgnoreEmpty.TabIndex = 4;
		this.chkIgnoreEmpty.Text = "Limit date range to";
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(1380, 570);
		base.Controls.Add(this.chkIgnoreEmpty);
		base.Controls.Add(this.chkUseRange);
		base.Controls.Add(this.cmbSrcFn);
		base.Controls.Add(this.lblSrcFn);
		base.Controls.Add(this.pnlBias);
		base.Controls.Add(this.cmbBias);
		base.Controls.Add(this.lblBias);
		base.Controls.Add(this.lblCategory);
		base.Controls.Add(this.cmbDstLayer);
		base.Controls.Add(this.lblDstLayer);
		base.Controls.Add(this.txtCategory);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.lblMethod);
		base.Controls.Add(this.cmbSrcLayer);
		base.Controls.Add(this.lblSrcLayer);
		base.Controls.Add(this.btnCreate);
		base.Controls.Add(this.pnlRange);
		base.Name = "FormCreateTS";
		this.Text = "FormCreateTS";
		((ISupportInitialize)this.numBiasHours).EndInit();
		this.pnlBias.ResumeLayout(false);
		this.pnlBias.PerformLayout();
		((ISupportInitialize)this.numTolerance).EndInit();
		this.pnlRange.ResumeLayout(false);
		this.pnlRange.PerformLayout();
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// Shared by every instance for the life of the process. It is created on the first
	/// construction.
	/// </summary>
	private static BiasSettings settings;

	/// <summary>
	/// Set only when Create passes every check, and read by FormClosing.
	/// </summary>
	private bool created;

	/// <summary>
	/// Main form taken from AppContext. It supplies the viewer layers, the stored folders and layer
	/// loading.
	/// </summary>
	private FormMain formMain;

	private IContainer components;

	private CaptionTextBox txtCategory;

	private NButton btnCancel;

	private Label lblMethod;

	/// <summary>
	/// Holds NListBoxItem entries whose Tag is the layer's LayerLinks and whose text is its
	/// Caption.
	/// </summary>
	private ComboBoxWithDefaultText cmbSrcLayer;

	private Label lblSrcLayer;

	private NButton btnCreate;

	/// <summary>
	/// Holds plain layer names, which are looked up in the viewer by text.
	/// </summary>
	private ComboBoxWithDefaultText cmbDstLayer;

	private Label lblDstLayer;

	private Label lblCategory;

	private Label lblBias;

	/// <summary>
	/// Three modes, and the index is stored as BiasMode: 0 for none, and 1 or 2 for the two
	/// parameter sets.
	/// </summary>
	private ComboBoxWithDefaultText cmbBias;

	private Label lblUnits;

	private Label lblMinRainfall;

	private CaptionTextBox txtMinRainfall;

	private Label lblGageLayer;

	/// <summary>
	/// Names of point layers, including ones added through Browse.
	/// </summary>
	private ComboBoxWithDefaultText cmbRainGauge;

	/// <summary>
	/// Items "1" to "10". The selected index plus one is the count.
	/// </summary>
	private ComboBoxWithDefaultText cmbGages;

	private NButton btnBrowseGageLayer;

	private Label lblMinGages;

	private Label lblMaxBias;

	private CaptionTextBox txtMaxBias;

	private Label lblMinBias;

	private CaptionTextBox txtMinBias;

	private NCheckBox chkUsePreValues;

	private Label lblDefBias;

	private CaptionTextBox txtDefBias;

	private Label lblBias2;

	/// <summary>
	/// The lag value stored as LagHours. Its designer minimum is 1.
	/// </summary>
	private SkinnedUpDown numBiasHours;

	private Label lblBias1;

	private Panel pnlBias;

	private Label lblMinutes;

	private Label lblTolerance;

	/// <summary>
	/// Range 1 to 60, stored as MaxGageCount in mode 2.
	/// </summary>
	private SkinnedUpDown numTolerance;

	/// <summary>
	/// Hours between the start and end, kept in sync both ways with the four pickers.
	/// </summary>
	private CaptionTextBox txtDuration;

	private Label lblDuration;

	/// <summary>
	/// Each end or start is combined from two pickers: the date part from a dat picker and the time
	/// part from a tim picker.
	/// </summary>
	private DropButtonDateTimePicker datEnd;

	private DropButtonDateTimePicker datStart;

	private DropButtonDateTimePicker timEnd;

	private DropButtonDateTimePicker timStart;

	private Label lblEnd;

	private Label lblTime;

	private Label lblDate;

	private Label lblStart;

	/// <summary>
	/// Each item's Value is a FunctionType, which is read for the rainfall check and stored on
	/// Create.
	/// </summary>
	private ItemGridControl cmbSrcFn;

	private Label lblSrcFn;

	private NCheckBox chkUseRange;

	/// <summary>
	/// Holds the start and end pickers and the duration box. It is visible only when the range is
	/// enabled and checked.
	/// </summary>
	private Panel pnlRange;

	private NCheckBox chkIgnoreEmpty;
}
