/*
 * Lets the user pick a design storm type, edit that type's parameters and preview the rainfall
 * series it produces in a grid and a chart. The parameter controls live in pnlHidden; each time
 * the storm type changes they are moved into pnlDS row by row, and every edit rebuilds the series
 * through UpdateStorm. ApplyInputs copies control values into the selected RainfallStormModel,
 * which then builds the series. OK either returns the series to the caller (raingage mode) or adds
 * a timeseries and a raingage to the open project. Static last* fields carry settings from one
 * opening of the dialog to the next. isUpdating stops handlers from rebuilding while code changes
 * controls, and applyDefaults lets validation put in default values instead of rejecting input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Scripts;
using PCSWMM.Utility;
using PCSWMM.Properties;

using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;

public partial class FormDesignStorm : HelpAwareForm {

	/// <summary>
	/// Static, so it lasts for the life of the process. Empty means the dialog has not been closed
	/// yet, and the constructor then sizes the form from the Cancel button instead of restoring
	/// bounds.
	/// </summary>
	private static Rectangle lastBounds = Rectangle.Empty;

	/// <summary>
	/// Restored by FillStormTypes and updated in UpdateStorm's finally block. UpdateStorm and
	/// UpdateDefaultName compare it with the current selection to tell whether the storm type has
	/// just changed.
	/// </summary>
	private static int lastStormIndex = 0; // index of storm

	private static int lastRainFormatIndex = 0;

	/// <summary>
	/// Selects the second entry of FormRaingage.RainIntervals on first open. TryReadInterval also
	/// falls back to item 1 when the interval is not positive and defaults apply.
	/// </summary>
	private static int lastRainIntervalIndex = 1;

	/// <summary>
	/// cmbRainInterval is editable, so the typed text is kept as well. LoadSettings restores it
	/// when the saved index is -1, meaning the text matched no list item.
	/// </summary>
	private static string lastRainIntervalText;

	private static string lastScsDepth = "1";

	private static int lastScsTypeIndex = 0;

	private static int lastScsIntervalIndex = 0;

	/// <summary>
	/// Index 3 is the 24-hour entry of GetScsDurations. ShowScs enables the interval row only for
	/// that index.
	/// </summary>
	private static int lastScsDurationIndex = 3;

	private static string lastSasCsDepth = "1";

	private static int lastSasCsTypeIndex = 0;

	private static string lastAesDepth = "1";

	private static int lastAesTypeIndex = 0;

	private static string lastHuffDepth = "1";

	private static int lastHuffAreaIndex = 0;

	private static int lastHuffQuartileIndex = 0;

	private static string lastHuffDuration = "60";

	private static int lastHurricaneAreaIndex = 0;

	private static int lastTimminsAreaIndex = 0;

	/// <summary>
	/// Null on first open. ApplyChicagoInputs then reads the coefficient as zero and, when defaults
	/// apply, writes its fallback value into the grid.
	/// </summary>
	private static string lastChicagoA;

	private static string lastChicagoB;

	private static string lastChicagoC;

	private static int lastCalgaryTypeIndex = 0;

	private static int lastCalgaryDurationIndex = 0;

	private static int lastEdmontonReturnPeriodIndex = 0;

	private static int lastEdmontonTypeIndex = 0;

	/// <summary>
	/// Must be one of the two item strings that AddTimeUnitsColumn adds. GetChicagoTimeUnits maps
	/// any value other than "h" to minutes.
	/// </summary>
	private static string lastChicagoTimeUnits = "min";

	private static string lastChicagoR;

	private static string lastChicagoDuration = "3";

	/// <summary>
	/// The custom defaults pass every check in ApplyCustomInputs. 160 total depth over 4 h = 240
	/// min; a 60-minute block starting at 120 fits because 120 &lt;= 240-60 = 180. The 6-minute
	/// step is below 60. Block intensity 100/60 ≈ 1.67 is not below the remainder's
	/// (160-100)/(240-60) ≈ 0.33.
	/// </summary>
	private static string lastCustomTotalDepth = "160";

	private static string lastCustomTotalDuration = "4";

	private static string lastCustomIntenseDepth = "100";

	private static string lastCustomIntenseDuration = "60";

	private static string lastCustomIntenseStart = "120";

	private static string lastCustomTimeStep = "6";

	/// <summary>
	/// Null or empty makes LoadIdf skip SelectIdf, so no IDF curve is loaded on open.
	/// </summary>
	private static string lastIdfName;

	private static string lastReturnPeriod;

	private static bool lastSmoothed;

	private static string lastNoaaDepth = "1";

	private static int lastNoaaTypeIndex = 0;

	private static string lastNrccDepth = "1";

	private static int lastNrccTypeIndex = 0;

	private static string lastMseDepth = "1";

	private static int lastMseTypeIndex = 0;

	private static string lastCaliforniaDepth = "1";

	private static int lastCaliforniaTypeIndex = 0;

	private static string lastNevadaDepth = "1";

	private static int lastNevadaTypeIndex = 0;

	private static string lastFloridaDepth = "1";

	/// <summary>
	/// Created only in raingage mode when the SWMM engine is active and a project is open;
	/// otherwise it stays null, and LayoutControls checks for that.
	/// </summary>
	private Nevron.UI.WinForm.Controls.NButton btnModify;

	/// <summary>
	/// Snapshot of pnlHidden's children, taken before any of them move. Adding a control to pnlDS
	/// removes it from pnlHidden.Controls, so this list is how DisableHiddenControls still reaches
	/// every control.
	/// </summary>
	private List<Control> hiddenControls;

	private FormMain formMain;

	/// <summary>
	/// Series from the last successful UpdateStorm. It is set to null when input fails validation,
	/// and AcceptForRaingage refuses to close while it is null.
	/// </summary>
	private TTimeseries timeseries;

	/// <summary>
	/// Filled from FormRaingage.GetRainDepthUnit in SetUnitTexts. btnOK_Click appends a localized
	/// suffix to it when rain format index 0 is chosen, so a caller reading it after OK sees the
	/// suffixed text.
	/// </summary>
	internal string depthUnit;

	/// <summary>
	/// Set from the storm's interval text after each successful build. AddToProject writes it into
	/// the new raingage's data.
	/// </summary>
	private string stormTag;

	/// <summary>
	/// Loaded by SelectIdf. While it is null, ApplyIdfInputs stops with a message.
	/// </summary>
	private IdfCurve idfCurve;

	private StatusButton btnIdfCurve;

	/// <summary>
	/// Localized composite format strings with one placeholder, loaded in setText. Every Show* and
	/// Fill* call that formats durations runs after that.
	/// </summary>
	private string minutesFormat;

	private string hoursFormat;

	/// <summary>
	/// Each loader saves the previous value, sets it true and then restores the saved value, so a
	/// nested loader does not clear the flag for the loader that called it.
	/// </summary>
	private bool isUpdating;

	/// <summary>
	/// True only while the storm type changes, the return period changes or an IDF curve is chosen.
	/// During those calls, invalid fields are overwritten with default values instead of producing
	/// an error message.
	/// </summary>
	private bool applyDefaults;

	/// <summary>
	/// Remember the curve and duration last picked in the Chicago IDF dialog so it can preselect
	/// them. They are instance fields, so they reset on each opening.
	/// </summary>
	private string chicagoIdfName;

	private double chicagoIdfDuration;

	/// <summary>
	/// Derived from the designer positions in StoreLayoutMetrics: label step 38-11 = 27, control
	/// step 35-8 = 27, label X 3, control X 103, unit X 175, label start Y 11, control start Y 8.
	/// </summary>
	private int labelRowStep;

	private int controlRowStep;

	private int labelX;

	private int controlX;

	private int unitX;

	private int labelStartY;

	private int controlStartY;

	/// <summary>
	/// Running positions that AddRow advances. FitPanel uses controlY as the height of pnlDS.
	/// </summary>
	private int labelY;

	private int controlY;

	/// <summary>
	/// Created in code before InitializeComponent, so it is the first control in the form's
	/// collection.
	/// </summary>
	private Pesgo graphStorm;

	/// <summary>
	/// Returns null if the last build failed validation.
	/// </summary>
	internal TTimeseries GetTimeseries() {
		return timeseries;
	}

	public string GetStormTag() {
		return stormTag;
	}

	private void SetStormTag(string tag) {
		stormTag = tag;
	}

	/// <summary>
	/// The order matters. SetupChicagoGrid must create the four columns before setText names their
	/// headers. CreateIdfButton must add its button to pnlHidden before StoreLayoutMetrics takes
	/// the snapshot and hides the panel.
	/// </summary>
	public FormDesignStorm(bool fromRaingage) {
		HelpTopic = 221;
		formMain = AppContext.MainForm;

		CreateGraph();

		InitializeComponent();

		SetupChicagoGrid();
		setText();

		CreateIdfButton();
		StoreLayoutMetrics();

		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyButtonTheme);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;

		lstStormType.IntegralHeight = false;
		lstStormType.ShowFocusRect = false;

		// Places the chart to the right of pnlDS and below the name box, with three form margins
		// of gap.
		graphStorm.Location = new Point(pnlDS.Right,
										txtName.Bottom + LayoutHelpers.FormMargin * 3);

		// btnOK.Tag tells btnOK_Click what OK does: 0 means hand the series back to the raingage
		// editor, 1 means add it to the project.
		if (fromRaingage) {
			btnOK.Tag = 0;
			SetupRaingageMode();
			if (formMain.IsSwmmEngine() && formMain.GetProject() != null) {
				CreateModifyButton();
			}
		} else {
			btnOK.Tag = 1;
			Text += AppConstants.ColonSeparator()
					+ Localizer2.GetLocalizedString("9819");
			btnOK.Text = Localizer2.GetLocalizedString("4250");
			AppHelpers.ExpandButtonWidth(btnOK);
		}

		Load += new System.EventHandler(FormDesignStorm_Load);
		FormClosing += new FormClosingEventHandler(FormDesignStorm_FormClosing);
		SizeChanged += new System.EventHandler(FormDesignStorm_SizeChanged);
		Shown += new System.EventHandler(FormDesignStorm_Shown);

		// On the first opening the client area is sized to reach 12 pixels past the Cancel button;
		// on later openings the saved bounds are restored exactly.
		if (lastBounds.IsEmpty) {
			ClientSize = new Size(btnCancel.Bounds.Right + 12,
									btnCancel.Bounds.Bottom + 12);
		} else {
			StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			Bounds = lastBounds;
		}
	}

	/// <summary>
	/// The position and size set here are only initial values; the constructor and LayoutControls
	/// reposition and stretch the chart.
	/// </summary>
	private void CreateGraph() {
		graphStorm = new Pesgo();

		graphStorm.Location = new System.Drawing.Point(466, 52);
		graphStorm.Name = "graphStorm";
		graphStorm.Size = new System.Drawing.Size(405, 408);
		graphStorm.TabIndex = 49;
		graphStorm.Text = "pesgo1";
		Controls.Add(graphStorm);
	}

	private void FormDesignStorm_SizeChanged(object sender, EventArgs e) {
		LayoutControls();
	}

	/// <summary>
	/// Anchors Cancel 12 pixels from the bottom-right corner, with OK and Modify to its left at
	/// 6-pixel gaps. The list and the chart then stretch down to 12 pixels above the buttons, and
	/// the series grid is resized to match.
	/// </summary>
	private void LayoutControls() {
		// move buttons
		int x = ClientSize.Width - 12 - btnCancel.Width;
		int y = ClientSize.Height - 12 - btnCancel.Height;
		btnCancel.Location = new System.Drawing.Point(x, y);

		x -= 6 + btnOK.Width;
		btnOK.Location = new System.Drawing.Point(x, y);

		if (btnModify != null) {
			btnModify.Location = new System.Drawing.Point(x - 6
														- btnModify.Width, y);
		}

		// The list and the chart stop 12 pixels above the button row.
		y -= 12;

		// resize listbox
		lstStormType.Height = y - lstStormType.Location.Y;

		SizeGrid();// grid
		SizeGridColumns();

		// resize graphs
		graphStorm.Size = new System.Drawing.Size(btnCancel.Bounds.Right
												- graphStorm.Location.X,
												y - graphStorm.Location.Y);
		AlignNameBox();
	}

	/// <summary>
	/// Right-aligns the name box with the chart's plotting rectangle while the chart is shown,
	/// otherwise with the Cancel button. The label keeps the same offset from the box that
	/// lblStormType has from the list (15-12 = 3 pixels in the designer layout).
	/// </summary>
	private void AlignNameBox() {
		// move txtName
		int x;
		x = btnCancel.Bounds.Right - txtName.Width;
		if (graphStorm.Visible) {
			x = graphStorm.PeFunction.GetRectGraph().Right
					+ graphStorm.Location.X - txtName.Width;
		}

		// The controls move only when the X position really changed.
		if (txtName.Location.X != x) {
			txtName.Location = new System.Drawing.Point(x, txtName.Location.Y);

			// resize label
			lblName.Location = new Point(x - (lstStormType.Location.X
											- lblStormType.Location.X),
											lblName.Location.Y);
		}
	}

	/// <summary>
	/// Runs on every close, including Cancel, so edits are remembered even when nothing is
	/// accepted.
	/// </summary>
	private void FormDesignStorm_FormClosing(object sender,
											FormClosingEventArgs e) {
		// unhook owner
		Owner = null;

		AppHelpers.DisposeContextMenu(gridContextMenu);

		SaveSettings();
	}

	/// <summary>
	/// Copies every control value into the static fields that LoadSettings reads back on the next
	/// opening.
	/// </summary>
	private void SaveSettings() {
		// save user's setting
		lastBounds = Bounds;

		// scs
		lastScsDepth = txtSCSDepth.Text;
		lastScsTypeIndex = cmbSCSType.SelectedIndex;
		lastScsDurationIndex = cmbSCSDuration.SelectedIndex;
		lastScsIntervalIndex = cmbSCSInterval.SelectedIndex;
		lastAesDepth = txtAESDepth.Text;
		lastAesTypeIndex = cmbAESType.SelectedIndex;
		lastHuffDepth = txtHuffDepth.Text;
		lastHuffAreaIndex = cmbHuffArea.SelectedIndex;
		lastHuffQuartileIndex = cmbHuffQuartile.SelectedIndex;
		lastHuffDuration = txtHuffDuration.Text;
		lastSasCsDepth = txtSASCSDepth.Text;
		lastSasCsTypeIndex = cmbSASCSType.SelectedIndex;
		lastHurricaneAreaIndex = cmbHurricaneArea.SelectedIndex;
		lastTimminsAreaIndex = cmbTimminsArea.SelectedIndex;
		// While the type is "all", the duration is forced and disabled, so 0 is stored rather than
		// that forced index.
		if (cmbCalgaryDuration.Enabled) {
			lastCalgaryDurationIndex = cmbCalgaryDuration.SelectedIndex;
		} else {
			lastCalgaryDurationIndex = 0;
		}

		lastCalgaryTypeIndex = cmbCalgaryType.SelectedIndex;
		lastEdmontonTypeIndex = cmbEdmontonType.SelectedIndex;
		lastEdmontonReturnPeriodIndex = cmbEdmontonReturnPeriods.SelectedIndex;

		// all
		lastRainFormatIndex = cmbRainFormat.SelectedIndex;

		// chicago
		lastRainIntervalIndex = cmbRainInterval.SelectedIndex;
		lastRainIntervalText = cmbRainInterval.Text;
		// Row 0 always exists after SetupChicagoGrid. The null-conditional call keeps empty cells
		// as null.
		lastChicagoA = gridChicago.Rows[0].Cells[0].Value?.ToString();
		lastChicagoB = gridChicago.Rows[0].Cells[1].Value?.ToString();
		lastChicagoC = gridChicago.Rows[0].Cells[2].Value?.ToString();
		lastChicagoTimeUnits = gridChicago.Rows[0].Cells[3].Value?.ToString();
		lastChicagoR = txtR.Text;
		lastChicagoDuration = txtChicagoDuration.Text;

		// custom
		lastCustomTotalDepth = txtHt.Text;
		lastCustomTotalDuration = txtDp.Text;
		lastCustomIntenseDepth = txtHp.Text;
		lastCustomIntenseDuration = txtD.Text;
		lastCustomIntenseStart = txtT.Text;
		lastCustomTimeStep = txtDt.Text;

		// index of storm
		lastStormIndex = lstStormType.SelectedIndex;

		// IDF
		lastIdfName = GetIdfName();
		lastReturnPeriod = cmbReturnPeriod.Text;
		lastSmoothed = chkSmooth.Checked;

		// NOAA
		lastNoaaDepth = txtNOAADepth.Text;
		lastNoaaTypeIndex = cmbNOAAType.SelectedIndex;

		// NRCC
		lastNrccDepth = txtNRCCDepth.Text;
		lastNrccTypeIndex = cmbNRCCType.SelectedIndex;

		// MSE
		lastMseDepth = txtMSEDepth.Text;
		lastMseTypeIndex = cmbMSEType.SelectedIndex;

		// California
		lastCaliforniaDepth = txtCaliforniaDepth.Text;
		lastCaliforniaTypeIndex = cmbCaliforniaType.SelectedIndex;

		// Nevada
		lastNevadaDepth = txtNevadaDepth.Text;
		lastNevadaTypeIndex = cmbNevadaType.SelectedIndex;

		//Florida Type II
		lastFloridaDepth = txtFloridaTypeIIDepth.Text;
	}

	/// <summary>
	/// Applies the resource image and the theme colours first, then attaches most of the event
	/// handlers. Attaching them only now keeps earlier property changes from triggering rebuilds.
	/// </summary>
	private void FormDesignStorm_Load(object sender, EventArgs e) {
		picChicago.BackgroundImage = Resources.fittingABC;
		picChicago.BackgroundImageLayout = ImageLayout.Stretch;

		// bckgrnd colors
		BackColor = NUIManager.Palette.Control;
		gridTS.BackgroundColor = BackColor;
		graphStorm.BackColor = BackColor;

		// change colours based on theme
		NUIManager.ApplyPalette(this);

		attachEventHandlers();
	}

	/// <summary>
	/// Refresh paints the form first. LoadSettings fills the controls under isUpdating;
	/// FillStormTypes then sets the list selection, whose change handler builds the first storm.
	/// </summary>
	private void FormDesignStorm_Shown(object sender, EventArgs e) {
		Refresh();

		LoadSettings();
		FillStormTypes();
	}

	/// <summary>
	/// Replaces the items, shows up to 18 rows in the drop-down and makes it at least as wide as
	/// cmbRainFormat. It then selects the saved index, or 0 when that index is past the end; for
	/// example, a saved 4 with 4 items selects 0. A saved -1 passes the range check and leaves
	/// nothing selected.
	/// </summary>
	private void FillCombo(ComboBoxWithDefaultText combo, string[] items, int selectedIndex) {
		combo.Items.Clear();
		combo.AddItems(items);

		if (combo.DropDownItems < items.Length) {
			combo.DropDownItems = Math.Min(items.Length, 18);
		}
		if (combo.DropDownWidth < cmbRainFormat.Width) {
			combo.DropDownWidth = cmbRainFormat.Width;
		}
		if (selectedIndex < items.Length) {
			combo.SelectedIndex = selectedIndex;
		} else {
			combo.SelectedIndex = 0;
		}
	}

	/// <summary>
	/// Adds one list item per entry of RainfallStormModel.Storms, in that order, so lastStormIndex
	/// refers to the same storm each time. GetSelectedStorm reads the storm object back from each
	/// item's Tag.
	/// </summary>
	private void FillStormTypes() {
		lstStormType.Items.Clear();
		for (int i = 0; i < RainfallStormModel.Storms.Length; i++) {
			NListBoxItem temp = new NListBoxItem(RainfallStormModel.Storms[i]);
			temp.Text = RainfallStormModel.Storms[i].GetStormName();
			lstStormType.Items.Add(temp);
		}

		lstStormType.SelectedIndex = lastStormIndex;
	}

	/// <summary>
	/// Offers only 6 and 15 minutes. Math.Max turns a saved -1 into 0, so an interval is always
	/// selected.
	/// </summary>
	private void FillScsIntervals() {
		// update SCS time interval
		string[] array = new string[] { string.Format(minutesFormat, 6),
										string.Format(minutesFormat, 15)};
		cmbSCSInterval.Items.Clear();
		cmbSCSInterval.AddItems(array);

		if (lastScsIntervalIndex < cmbSCSInterval.Items.Count) {
			cmbSCSInterval.SelectedIndex = Math.Max(0, lastScsIntervalIndex);
		} else {
			cmbSCSInterval.SelectedIndex = 0;
		}
	}

	/// <summary>
	/// Indexes 0 to 3 are 6, 12, 18 and 24 hours. UpdateScsDurations may add 48 hours as index 4,
	/// and ApplyInputs turns each index back into hours.
	/// </summary>
	private string[] GetScsDurations() {
		return new string[] { string.Format(hoursFormat, 6),
								string.Format(hoursFormat, 12),
								string.Format(hoursFormat, 18),
								string.Format(hoursFormat, 24)};
	}

	/// <summary>
	/// All numeric text boxes share one TextChanged handler that refreshes the default name and
	/// rebuilds the series. Most combos share cmbNevadaType_SelectedIndexChanged, which branches on
	/// the sender. The minute fields txtD, txtT, txtDt and txtHuffDuration accept integers only,
	/// matching the ToIntOrZero parsing used on them.
	/// </summary>
	protected override void attachEventHandlers() {
		// textboxes
		txtSCSDepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtAESDepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtHuffDepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtSASCSDepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtHt.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtHp.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtD.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtHuffDuration.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtChicagoDuration.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtDp.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtT.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtDt.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtR.TextChanged += txtFloridaTypeIIDepth_TextChanged;

		// decimal and numeric input
		txtSCSDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtAESDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtHuffDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtSASCSDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtHuffDuration.KeyPress += AppHelpers.HandleIntegerKeyPress;
		txtChicagoDuration.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtR.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtHt.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtHp.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtDp.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtD.KeyPress += AppHelpers.HandleIntegerKeyPress;
		txtT.KeyPress += AppHelpers.HandleIntegerKeyPress;
		txtDt.KeyPress += AppHelpers.HandleIntegerKeyPress;

		//Editable drop down ranges
		((NTextBox)cmbRainInterval.EditControl).TextChanged += RainInterval_TextChanged;

		lstStormType.SelectedIndexChanged += lstStormType_SelectedIndexChanged;

		cmbRainFormat.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbEdmontonType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbEdmontonReturnPeriods.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbCalgaryType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbCalgaryDuration.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		txtName.TextChanged += txtName_TextChanged;
		cmbHuffArea.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbHuffQuartile.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbSCSDuration.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbSCSType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbSCSInterval.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbReturnPeriod.SelectedIndexChanged += cmbReturnPeriod_SelectedIndexChanged;
		cmbAESType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbSASCSType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbTimminsArea.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;
		cmbHurricaneArea.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;

		// ok button
		btnOK.Click += new System.EventHandler(btnOK_Click);

		// ts grid
		gridTS.MouseClick += gridTS_MouseClick;
		copyCommand.Click += copyCommand_Click;

		// floridaTypeII
		txtNOAADepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtNOAADepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		cmbNOAAType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;

		txtNRCCDepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtNRCCDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		cmbNRCCType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;

		txtMSEDepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtMSEDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		cmbMSEType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;

		txtCaliforniaDepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtCaliforniaDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		cmbCaliforniaType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;

		txtNevadaDepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtNevadaDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		cmbNevadaType.SelectedIndexChanged += cmbNevadaType_SelectedIndexChanged;

		txtFloridaTypeIIDepth.TextChanged += txtFloridaTypeIIDepth_TextChanged;
		txtFloridaTypeIIDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;

		gridChicago.LostFocus += gridChicago_LostFocus;
	}

	private void gridChicago_LostFocus(object sender, EventArgs e) {
		// for some reason this control gets select when other controls gain
		// focus, this hack removes the highlight.
		gridChicago.ClearSelection();
	}

	/// <summary>
	/// The chart subtitle follows the name only while the chart is shown. ShowTimeseries sets the
	/// titles again when it shows the chart.
	/// </summary>
	private void txtName_TextChanged(object sender, EventArgs e) {
		if (graphStorm.Visible) {
			graphStorm.PeString.SubTitle = txtName.Text;
			graphStorm.Refresh();
		}
	}

	/// <summary>
	/// Runs entirely under isUpdating so filling each control does not rebuild the series. An
	/// exception ends loading without a message, and finally still clears the flag.
	/// </summary>
	private void LoadSettings() {
		try {
			isUpdating = true;

			FillCombo(cmbRainFormat, FieldCatalog.DocCatFileExtension, lastRainFormatIndex);

			FillCombo(cmbRainInterval, FormRaingage.RainIntervals, lastRainIntervalIndex);
			// Restores typed interval text that matched no list item.
			if (cmbRainInterval.SelectedIndex < 0) {
				cmbRainInterval.Text = lastRainIntervalText;
			}

			LoadChicago();
			LoadIdf();
			LoadScs();
			LoadAes();
			LoadHuff();
			LoadSasCs();
			FillCombo(cmbHurricaneArea, HurricaneStorm.HazelRangeLabels, lastHurricaneAreaIndex);
			FillCombo(cmbTimminsArea, HurricaneStorm.TimminsRangeLabels, lastTimminsAreaIndex);
			LoadCalgary();
			LoadEdmonton();
			LoadCustom();
			LoadNoaa();
			LoadNrcc();
			LoadMse();
			LoadCalifornia();
			LoadNevada();

			// Florida has a depth box only; its duration and interval are fixed in ShowFlorida.
			txtFloridaTypeIIDepth.Text = lastFloridaDepth;
		} catch {
		} finally {
			isUpdating = false;
		}
	}

	private void LoadNevada() {
		txtNevadaDepth.Text = lastNevadaDepth;
		FillCombo(cmbNevadaType, NevadaStorm.DistributionNames, lastNevadaTypeIndex);
	}

	private void LoadCalifornia() {
		txtCaliforniaDepth.Text = lastCaliforniaDepth;
		FillCombo(cmbCaliforniaType, CaliforniaStorm.stormTypeNames, lastCaliforniaTypeIndex);
	}

	private void LoadMse() {
		txtMSEDepth.Text = lastMseDepth;
		FillCombo(cmbMSEType, MseStorm.TypeNames, lastMseTypeIndex);
	}

	private void LoadNrcc() {
		txtNRCCDepth.Text = lastNrccDepth;
		FillCombo(cmbNRCCType, NrccStorm.TypeNames, lastNrccTypeIndex);
	}

	private void LoadNoaa() {
		txtNOAADepth.Text = lastNoaaDepth;
		FillCombo(cmbNOAAType, NoaaStorm.TypeNames, lastNoaaTypeIndex);
	}

	/// <summary>
	/// Saves the caller's isUpdating value and restores it, so calling this from LoadSettings keeps
	/// that method's suppression in place.
	/// </summary>
	private void LoadCustom() {
		bool tempb = isUpdating;
		try {
			isUpdating = true;

			txtHt.Text = lastCustomTotalDepth;
			txtDp.Text = lastCustomTotalDuration;
			txtHp.Text = lastCustomIntenseDepth;
			txtD.Text = lastCustomIntenseDuration;
			txtT.Text = lastCustomIntenseStart;
			txtDt.Text = lastCustomTimeStep;
		} catch {
		}
		isUpdating = tempb;
	}

	/// <summary>
	/// Writes the saved a, b, c and time units straight into the single grid row.
	/// gridChicago_CellValueChanged returns early because isUpdating is set.
	/// </summary>
	private void LoadChicago() {
		bool tempb = isUpdating;
		try {
			isUpdating = true;

			gridChicago.Rows[0].Cells[0].Value = lastChicagoA;
			gridChicago.Rows[0].Cells[1].Value = lastChicagoB;
			gridChicago.Rows[0].Cells[2].Value = lastChicagoC;
			gridChicago.Rows[0].Cells[3].Value = lastChicagoTimeUnits;
			txtR.Text = lastChicagoR;
			txtChicagoDuration.Text = lastChicagoDuration;
		} catch {
		}
		isUpdating = tempb;
	}

	/// <summary>
	/// SelectIdf loads the curve, rebuilds the return-period list and calls UpdateStorm. During
	/// LoadSettings the storm list is still empty, so that call only shows the no-storm message
	/// until FillStormTypes runs.
	/// </summary>
	private void LoadIdf() {
		bool tempb = isUpdating;
		try {
			isUpdating = true;

			chkSmooth.Checked = lastSmoothed;
			if (!String.IsNullOrEmpty(lastIdfName)) {
				SelectIdf(lastIdfName, lastReturnPeriod);
			}
		} catch {
		}
		isUpdating = tempb;
	}

	/// <summary>
	/// FillCombo receives only the four base durations here. A saved 48-hour index 4 therefore
	/// falls back to 0, since 4 is not less than 4.
	/// </summary>
	private void LoadScs() {
		bool tempb = isUpdating;
		try {
			isUpdating = true;

			txtSCSDepth.Text = lastScsDepth;
			FillCombo(cmbSCSDuration, GetScsDurations(), lastScsDurationIndex);
			FillCombo(cmbSCSType, ScsStorm.typeNames, lastScsTypeIndex);

			FillScsIntervals();
		} catch {
		}

		isUpdating = tempb;
	}

	private void LoadAes() {
		bool tempb = isUpdating;
		try {
			isUpdating = true;

			txtAESDepth.Text = lastAesDepth;
			FillCombo(cmbAESType, RegionalProfile.RegionNames, lastAesTypeIndex);
		} catch {
		}
		isUpdating = tempb;
	}

	private void LoadHuff() {
		bool tempb = isUpdating;
		try {
			isUpdating = true;

			// huff
			txtHuffDepth.Text = lastHuffDepth;
			txtHuffDuration.Text = lastHuffDuration;
			FillCombo(cmbHuffArea, QuartileRainfallSeries.RangeLabels, lastHuffAreaIndex);
			FillCombo(cmbHuffQuartile, QuartileRainfallSeries.QuartileLabels, lastHuffQuartileIndex);
		} catch {
		}
		isUpdating = tempb;
	}

	private void LoadSasCs() {
		bool tempb = isUpdating;
		try {
			isUpdating = true;

			// scs asc
			txtSASCSDepth.Text = lastSasCsDepth;
			FillCombo(cmbSASCSType, SasCsStorm.stormTypeNames, lastSasCsTypeIndex);
		} catch {
		}
		isUpdating = tempb;
	}

	/// <summary>
	/// UpdateCalgaryDuration disables and resets the duration combo when the restored type is index
	/// 9.
	/// </summary>
	private void LoadCalgary() {
		bool tempb = isUpdating;
		try {
			isUpdating = true;
			FillCombo(cmbCalgaryType, CalgaryStorm.calgaryReturnPeriods, lastCalgaryTypeIndex);
			FillCombo(cmbCalgaryDuration, CalgaryStorm.calgaryDurations, lastCalgaryDurationIndex);
			UpdateCalgaryDuration();
		} catch {
		}
		isUpdating = tempb;
	}

	private void LoadEdmonton() {
		bool tempb = isUpdating;
		try {
			isUpdating = true;
			FillCombo(cmbEdmontonReturnPeriods, CalgaryStorm.edmontonReturnPeriods, lastEdmontonReturnPeriodIndex);
			FillCombo(cmbEdmontonType, CalgaryStorm.edmontonTypes, lastEdmontonTypeIndex);
		} catch {
		}
		isUpdating = tempb;
	}

	/// <summary>
	/// Sets the localized texts and the minute and hour formats. It also attaches the IDF button
	/// and Smoothed check box handlers; the constructor calls it once.
	/// </summary>
	protected override void setText() {
		Text = Localizer2.GetLocalizedString("8440");
		btnCancel.Text = Localizer2.GetLocalizedString("3");

		SetUnitTexts();

		lblkm2.Text = Localizer2.GetLocalizedString("4334");
		minutesFormat = Localizer2.GetLocalizedString("1255");
		hoursFormat = Localizer2.GetLocalizedString("4759");

		lblName.Text = Localizer2.GetLocalizedString("119")
						+ AppConstants.ColonSeparator();
		txtName.TextAlign = HorizontalAlignment.Left;
		lblRainInterval.Text = Localizer2.GetLocalizedString("4302");
		lblStormType.Text = Localizer2.GetLocalizedString("1158")
							+ AppConstants.ColonSeparator();
		lblDuration.Text = Localizer2.GetLocalizedString("9818");
		lblDepth.Text = Localizer2.GetLocalizedString("4295");
		lblRainFormat.Text = Localizer2.GetLocalizedString("4270");
		lblType.Text = Localizer2.GetLocalizedString("1158");
		lblReturnPeriod.Text = Localizer2.GetLocalizedString("4881");
		lblArea.Text = Localizer2.GetLocalizedString("1827");
		lblIDF.Text = Localizer2.GetLocalizedString("9658");
		chkSmooth.Text = Localizer2.GetLocalizedString("9659");
		copyCommand.Properties.Text = Localizer2.GetLocalizedString("451");

		// Language 0 gets a short year label and a capitalized rain format label; other languages
		// use the lower-cased localized word.
		if (Localizer2.GetLanguage() == 0) {
			lblYears.Text = "y";
			lblRainFormat.Text = AppHelpers.CapitalizeFirstLetter(lblRainFormat.Text);
		} else {
			lblYears.Text = Localizer2.GetLocalizedString("911")?.ToLower();
		}

		lblIntervalUnits.Text = Localizer2.GetLocalizedString("3914");

		// chkSmooth still sits in pnlHidden at this point, so it is sized along with the panel's
		// other check and radio buttons.
		AppHelpers.ResizeCheckAndRadioButtons(pnlHidden);

		SetChicagoHeaders();

		btnIDF.Text = Localizer2.GetLocalizedString("4894") + "...";
		btnIDF.Click += btnIDF_Click;
		chkSmooth.CheckedChanged += chkSmooth_CheckedChanged;
	}

	/// <summary>
	/// The same depth unit is used for both total and intense rainfall. The field is set here as
	/// well as the labels.
	/// </summary>
	private void SetUnitTexts() {
		lblDepthUnit.Text = depthUnit = FormRaingage.GetRainDepthUnit();
		lblMins.Text = lblMins2.Text = lblMins3.Text
						= Localizer2.GetLocalizedString("4337");

		lblTimestep.Text = Localizer2.GetLocalizedString("4292");
		lblIntenseBegins.Text = Localizer2.GetLocalizedString("4293");
		lblIntenseDuration.Text = Localizer2.GetLocalizedString("4294");

		lblRainfallUnits.Text = depthUnit;
		lblDurationUnits.Text = Localizer2.GetLocalizedString("3481");

		lblTotalDuration.Text = Localizer2.GetLocalizedString("4297");
		lblIntenseRainfall.Text = Localizer2.GetLocalizedString("4298");
	}

	/// <summary>
	/// Sized like cmbRainFormat (108 × 19) before it is positioned, so it is centered on lblIDF:
	/// 343 - (19-13)/2 = 340. ShowIdf's AddRow moves it again.
	/// </summary>
	private void CreateIdfButton() {
		btnIdfCurve = FormMain.CreateStatusButton();
		btnIdfCurve.TrimText = true;
		btnIdfCurve.UseHoverColor = true;
		btnIdfCurve.HoverColor = Color.White;
		btnIdfCurve.FlatStyle = FlatStyle.Standard;
		pnlHidden.Controls.Add(btnIdfCurve);
		btnIdfCurve.Size = cmbRainFormat.Size;
		btnIdfCurve.TabIndex = 2;
		btnIdfCurve.Location = new System.Drawing.Point(cmbReturnPeriod.Location.X,
															lblIDF.Location.Y - (btnIdfCurve.Height - lblIDF.Height) / 2);
		btnIdfCurve.Click += btnIdfCurve_Click;
	}

	/// <summary>
	/// Changing the return period enables defaults for one rebuild, so fields that fail validation
	/// are replaced with defaults instead of showing an error.
	/// </summary>
	private void cmbReturnPeriod_SelectedIndexChanged(object sender,
													EventArgs e) {
		if (isUpdating) {
			return;
		}

		applyDefaults = true;
		UpdateStorm();
		applyDefaults = false;
	}

	/// <summary>
	/// Locks the button while FormIDF is open. The dialog is seeded with the current curve name and
	/// return period, and its selection is read back before it is disposed.
	/// </summary>
	private void btnIdfCurve_Click(object sender, EventArgs e) {
		try {
			btnIdfCurve.Locked = true;

			FormIDF formIDF = new FormIDF();
			formIDF.SetSelectOnOpen(true);
			formIDF.SetOkButtonText(Localizer2.GetLocalizedString("9776"));
			formIDF.selectedName = btnIdfCurve.Text;
			formIDF.selectedDuration = AppHelpers.ParseDoubleOrZero(cmbReturnPeriod.Text);
			formIDF.ShowDialog();
			string tempstring = formIDF.selectedName;
			// The double is formatted with the current culture. FillReturnPeriods matches labels
			// by exact string equality, so the period is reselected only when a duration label has
			// the same text.
			string tempstring2 = formIDF.selectedDuration.ToString();
			formIDF.Dispose();

			SelectIdf(tempstring, tempstring2);
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		} finally {
			btnIdfCurve.Locked = false;
			formMain.Graph.UpdateCommandStates();
		}
	}

	/// <summary>
	/// Shows the name on the button and loads the curve. Any selected IdfStorm is told to release
	/// its curve, then the storm is rebuilt with defaults. isUpdating stays set during the rebuild,
	/// so text that the rebuild writes into controls does not start another rebuild.
	/// </summary>
	private void SelectIdf(string idfName, string returnPeriod) {
		btnIdfCurve.Text = idfName;
		btnIdfCurve.Refresh();

		bool tempb = isUpdating;
		try {
			// block other handlers while the return period list is rebuilt
			isUpdating = true;
			idfCurve = IdfCurve.LoadByName(idfName);
			FillReturnPeriods(returnPeriod);

			IdfStorm idfStorm = GetSelectedStorm() as IdfStorm;
			if (idfStorm != null) {
				idfStorm.ReleaseCurve();
			}

			applyDefaults = true;
			UpdateStorm();
			applyDefaults = false;
		} finally {
			isUpdating = tempb;
		}
	}

	/// <summary>
	/// Leaves the combo empty when no curve is loaded, and leaves SelectedIndex at -1 when no label
	/// matches, so ApplyIdfInputs rejects it. Unlike FillCombo, the number of drop-down rows grows
	/// with the label count, without the 18-row cap.
	/// </summary>
	private void FillReturnPeriods(string returnPeriod) {
		// identify return periods
		cmbReturnPeriod.Items.Clear();
		if (idfCurve != null) {
			string[] atemp = idfCurve.GetDurationLabels();
			if (atemp.Length != 0) {
				cmbReturnPeriod.AddItems(atemp);

				for (int i = 0; i < atemp.Length; i++) {
					if (atemp[i] == returnPeriod) {
						cmbReturnPeriod.SelectedIndex = i;
						break;
					}
				}
				if (cmbReturnPeriod.DropDownItems < atemp.Length) {
					cmbReturnPeriod.DropDownItems = atemp.Length;
				}
			}
		}

		cmbReturnPeriod.Refresh();
	}

	/// <summary>
	/// Records the grid that AddRow lays controls out on. The values come from designer positions
	/// and are worked out above with the fields.
	/// </summary>
	private void StoreLayoutMetrics() {
		labelRowStep = lblArea.Location.Y - lblDepth.Location.Y;
		controlRowStep = cmbHuffArea.Location.Y - txtSCSDepth.Location.Y;
		labelX = lblDepth.Location.X;
		labelStartY = lblDepth.Location.Y;
		controlX = txtSCSDepth.Location.X;
		controlStartY = txtSCSDepth.Location.Y;
		unitX = lblDepthUnit.Location.X;

		// save all controls in the hidden panel
		hiddenControls = new List<Control>();
		foreach (Control temp in pnlHidden.Controls) {
			hiddenControls.Add(temp);
		}
		// The panel only holds controls that are not in use; ShowStormControls moves them out.
		pnlHidden.Visible = false;
	}

	/// <summary>
	/// Disables every parameter control. AddRow enables only those the current storm type shows, so
	/// a control left over from another type stays disabled.
	/// </summary>
	private void DisableHiddenControls() {
		foreach (Control control in hiddenControls) {
			control.Enabled = false;
		}
	}

	/// <summary>
	/// Builds three text columns and a combo column (indexes 0 to 3, used throughout) with a single
	/// editable row. Row and header each get half the grid height minus one; a 47-pixel grid gives
	/// 23 each.
	/// </summary>
	private void SetupChicagoGrid() {
		for (int i = 0; i < 3; i++) {
			gridChicago.Columns.Add("col" + i.ToString(), "col");
		}

		AddTimeUnitsColumn();

		AppHelpers.StyleGridWithHeader(gridChicago, 18);
		gridChicago.Rows.Add();
		gridChicago.CellValueChanged += gridChicago_CellValueChanged;
		gridChicago.CurrentCellDirtyStateChanged += gridChicago_CurrentCellDirtyStateChanged;
		gridChicago.ReadOnly = false;
		gridChicago.Rows[0].Height = gridChicago.ColumnHeadersHeight
										= (gridChicago.Height - 1) / 2;
	}

	/// <summary>
	/// Commits a combo cell as soon as a value is picked, so CellValueChanged fires right away
	/// instead of when the cell loses focus.
	/// </summary>
	private void gridChicago_CurrentCellDirtyStateChanged(object sender,
															EventArgs e) {
		if (gridChicago.CurrentCell is
			DataGridViewComboBoxCell) {
			gridChicago.CommitEdit(DataGridViewDataErrorContexts.Commit);
			gridChicago.EndEdit();
		}
	}

	/// <summary>
	/// Only row 0 exists; the check guards against header or other indexes.
	/// </summary>
	private void gridChicago_CellValueChanged(object sender,
											DataGridViewCellEventArgs e) {
		if (isUpdating) {
			return;
		}

		if (e.RowIndex == 0) {
			UpdateStorm();
		}
	}

	/// <summary>
	/// Sizes the units column to its header text plus 8 pixels, minus 1, and splits the remaining
	/// width evenly over a, b and c. For example, a 210-pixel grid with a 40-pixel header gives 47
	/// for units and (210-48)/3 = 54 for each of the others.
	/// </summary>
	private void SizeChicagoColumns() {
		// set last column
		int x = AppHelpers.MeasureTextWidth(gridChicago.Columns[3].HeaderText,
									gridChicago.Font)
				+ 8;
		gridChicago.Columns[3].Width = x - 1;

		// set rest equal width
		x = (gridChicago.Width - x)
			/ (gridChicago.Columns.Count - 1);
		for (int i = 0; i < gridChicago.Columns.Count - 1; i++) {
			gridChicago.Columns[i].Width = x;
		}
	}

	private void SetChicagoHeaders() {
		gridChicago.Columns[0].HeaderText = "a";
		gridChicago.Columns[1].HeaderText = "b";
		gridChicago.Columns[2].HeaderText = "c";
		gridChicago.Columns[3].HeaderText
				= Localizer2.GetLocalizedString("9631");

		SizeChicagoColumns();
	}

	/// <summary>
	/// All four cells change under isUpdating, so the cell handler does not rebuild after each one.
	/// The finally block restores the flag and rebuilds once, even if a cell assignment throws.
	/// </summary>
	private void SetChicagoParameters(PowerCurveFit curve, bool inHours) {
		// set parameters in grid
		bool tempb = isUpdating;
		isUpdating = true;

		try {
			gridChicago.Rows[0].Cells[0].Value = curve.Coefficient;
			gridChicago.Rows[0].Cells[1].Value = curve.Offset;
			gridChicago.Rows[0].Cells[2].Value = curve.Exponent;
			if (inHours) {
				gridChicago.Rows[0].Cells[3].Value = "h";
			} else {
				gridChicago.Rows[0].Cells[3].Value = "min";
			}
		} finally // ensure state is restored
		{
			isUpdating = tempb;
			UpdateStorm();
		} // gui should be refreshed at this point
	}

	/// <summary>
	/// "min" and "h" are the exact strings that GetChicagoTimeUnits and SetChicagoParameters
	/// compare against. SetChicagoHeaders replaces the header text.
	/// </summary>
	private void AddTimeUnitsColumn() {
		DataGridViewComboBoxColumn col = new DataGridViewComboBoxColumn();
		ComboCellTemplate cell = new ComboCellTemplate();

		col.HeaderText = "time units";
		col.Name = "col" + (gridChicago.Columns.Count).ToString();
		col.CellTemplate = cell;
		col.FlatStyle = FlatStyle.Popup;
		col.Items.Add("min");
		col.Items.Add("h");
		gridChicago.Columns.Add(col);
	}

	/// <summary>
	/// The raingage mode OK button gets its own caption and tooltip; btnOK.Tag is already 0.
	/// </summary>
	private void SetupRaingageMode() {
		btnOK.Text = Localizer2.GetLocalizedString("792");
		AppHelpers.ExpandButtonWidth(btnOK);
		btnOK.ButtonProperties.TooltipInfo.ContentText
				= Localizer2.GetLocalizedString("8473");
	}

	/// <summary>
	/// Sized to its text plus 24 pixels at OK's height and placed 6 pixels left of OK. It is added
	/// to OK's parent, and LayoutControls keeps it there.
	/// </summary>
	private void CreateModifyButton() {
		// create button 2
		btnModify = new NButton();
		btnModify.Text = Localizer2.GetLocalizedString("8474");
		int x = AppHelpers.MeasureTextWidth(btnModify.Text,
										btnModify.Font)
				+ 24;
		btnModify.Size = new Size(x,
									btnOK.Height);
		btnOK.Parent.Controls.Add(btnModify);

		x = btnOK.Location.X - 6 - x;
		btnModify.Location = new Point(x, btnOK.Location.Y);

		btnModify.ButtonProperties.TooltipInfo.ContentTextRenderMode = Nevron.UI.TextRenderMode.SingleBitPerPixel;
		btnModify.ButtonProperties.TooltipInfo.VisibleDuration = 0;
		btnModify.ButtonProperties.TooltipInfo.ContentText = Localizer2.GetLocalizedString("8475");
		btnModify.Renderer = new ButtonThemeRenderer(btnModify);

		btnModify.Click += btnModify_Click;
	}

	/// <summary>
	/// Tag true tells the caller that an existing time series was changed; the OK path then runs as
	/// usual.
	/// </summary>
	private void btnModify_Click(object sender, EventArgs e) {
		//Indicate to calling form that changes where made to an existing time series
		this.Tag = true;
		btnOK_Click(null, null);
	}

	/// <summary>
	/// The name is validated only when Tag holds an int, and the constructor always sets one. The
	/// depth unit suffix is added only after acceptance succeeds, just before the form closes.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e) {
		int tempi = -1;
		bool tempb = false;

		if (btnOK.Tag is int) {
			tempi = (int)btnOK.Tag;

			// verify selections
			if (!ValidateStormName()) {
				return;
			}
		}

		if (tempi == 0) { // raingage editor
			tempb = AcceptForRaingage();
		} else if (tempi == 1) { // tools
			tempb = AddToProject();
		}

		if (tempb) {
			if (cmbRainFormat.SelectedIndex == 0) {
				depthUnit += Localizer2.GetLocalizedString("4359");
			}
			Close();
		}
	}

	/// <summary>
	/// Without a built series the dialog stays open, and OK has no effect.
	/// </summary>
	private bool AcceptForRaingage() {
		if (timeseries != null) {
			DialogResult = DialogResult.OK;
			return true;
		}

		return false;
	}

	/// <summary>
	/// The trimmed name becomes the series ID, so AddToProject and the raingage caller use the
	/// edited name.
	/// </summary>
	private bool ValidateStormName() {
		string name = txtName.Text?.Trim();
		string message;
		if (!PyValidate.ValidateName(name, out message)) {
			FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
			txtName.Focus();
			return false;
		}

		if (timeseries != null) {
			timeseries.ID = name;
		}
		return true;
	}

	private void chkSmooth_CheckedChanged(object sender, EventArgs e) {
		if (isUpdating) {
			return;
		}
		UpdateStorm();
	}

	/// <summary>
	/// Clears pnlDS, lays out the new type's rows and rebuilds with defaults allowed. Both flags
	/// are reset to false afterwards, not restored, because this handler is a top-level entry
	/// point.
	/// </summary>
	private void lstStormType_SelectedIndexChanged(object sender, EventArgs e) {
		try {
			isUpdating = true;
			applyDefaults = true;

			pnlDS.Controls.Clear();

			pnlDS.SuspendLayout();
			ShowStormControls();
			UpdateStorm();
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		} finally {
			isUpdating = false;
			applyDefaults = false;
			pnlDS.ResumeLayout();
		}
	}

	/// <summary>
	/// PrepareLayout disables every control and resets the row positions. The Show* method for the
	/// type adds rows from the top down, and FitPanel sizes pnlDS to them.
	/// </summary>
	private void ShowStormControls() {
		RainfallStormModel storm = GetSelectedStorm();
		if (storm == null) {
			return;
		}

		// update shared controls based on type
		PrepareLayout(storm);

		// update sub controls
		switch (storm.profileKind) {
			case ProfileKind.const_0: // custom
			ShowCustom();
			break;
			case ProfileKind.const_1: // scs
			ShowScs();
			break;
			case ProfileKind.const_2: // aes
			ShowAes();
			break;
			case ProfileKind.const_3: // chicago
			ShowChicago();
			break;
			case ProfileKind.const_4: // huff
			ShowHuff();
			break;
			case ProfileKind.const_5: // Hurricane
			ShowHurricane();
			break;
			case ProfileKind.const_6: // Timmins
			ShowTimmins();
			break;
			case ProfileKind.const_7: // scs asc
			ShowSasCs();
			break;
			case ProfileKind.const_8: // Calgary
			ShowCalgary();
			break;
			case ProfileKind.const_9: // Edmonton
			ShowEdmonton();
			break;
			case ProfileKind.const_10: // IDF
			ShowIdf();
			break;
			case ProfileKind.const_11: // NOAATP-30
			ShowNoaa();
			break;
			case ProfileKind.const_12: // NRCC
			ShowNrcc();
			break;
			case ProfileKind.const_13: // MSE
			ShowMse();
			break;
			case ProfileKind.const_14: // California
			ShowCalifornia();
			break;
			case ProfileKind.const_15: // Nevada
			ShowNevada();
			break;
			case ProfileKind.const_16: // Florida Type II
			ShowFlorida();
			break;
		}

		FitPanel();
	}

	/// <summary>
	/// A fixed 24-hour duration and 30-minute interval are shown as default text in disabled
	/// placeholder combos.
	/// </summary>
	private void ShowFlorida() {
		AddRow(lblDepth, txtFloridaTypeIIDepth, lblDepthUnit, true);
		AddRow(lblDuration, cmbDummy, null, false);
		SetFixedText(cmbDummy, string.Format(hoursFormat, 24));
		AddRow(lblRainInterval, cmbDummy2, null, false);
		SetFixedText(cmbDummy2, string.Format(minutesFormat, 30));
		ShowRainFormat();
	}

	private void ShowNevada() {
		AddRow(lblDepth, txtNevadaDepth, lblDepthUnit, true);
		AddRow(lblType, cmbNevadaType, null, true);
		AddRow(lblDuration, cmbDummy, null, false);
		SetFixedText(cmbDummy, string.Format(hoursFormat, 24));
		AddRow(lblRainInterval, cmbDummy2, null, false);
		SetFixedText(cmbDummy2, string.Format(minutesFormat, 6));
		ShowRainFormat();
	}

	private void ShowCalifornia() {
		AddRow(lblDepth, txtCaliforniaDepth, lblDepthUnit, true);
		AddRow(lblType, cmbCaliforniaType, null, true);
		AddRow(lblDuration, cmbDummy, null, false);
		SetFixedText(cmbDummy, string.Format(hoursFormat, 24));
		AddRow(lblRainInterval, cmbDummy2, null, false);
		SetFixedText(cmbDummy2, string.Format(minutesFormat, 6));
		ShowRainFormat();
	}

	private void ShowMse() {
		AddRow(lblDepth, txtMSEDepth, lblDepthUnit, true);
		AddRow(lblType, cmbMSEType, null, true);
		AddRow(lblDuration, cmbDummy, null, false);
		SetFixedText(cmbDummy, string.Format(hoursFormat, 24));
		AddRow(lblRainInterval, cmbDummy2, null, false);
		SetFixedText(cmbDummy2, string.Format(minutesFormat, 6));
		ShowRainFormat();
	}

	private void ShowNrcc() {
		AddRow(lblDepth, txtNRCCDepth, lblDepthUnit, true);
		AddRow(lblType, cmbNRCCType, null, true);
		AddRow(lblDuration, cmbDummy, null, false);
		SetFixedText(cmbDummy, string.Format(hoursFormat, 24));
		AddRow(lblRainInterval, cmbDummy2, null, false);
		SetFixedText(cmbDummy2, string.Format(minutesFormat, 6));
		ShowRainFormat();
	}

	private void ShowNoaa() {
		AddRow(lblDepth, txtNOAADepth, lblDepthUnit, true);
		AddRow(lblType, cmbNOAAType, null, true);
		AddRow(lblDuration, cmbDummy, null, false);
		SetFixedText(cmbDummy, string.Format(hoursFormat, 24));
		AddRow(lblRainInterval, cmbDummy2, null, false);
		SetFixedText(cmbDummy2, string.Format(minutesFormat, 6));
		ShowRainFormat();
	}

	/// <summary>
	/// Every row is editable. The time step row reuses lblRainInterval with txtDt in minutes.
	/// </summary>
	private void ShowCustom() {
		// total depth
		AddRow(lblDepth, txtHt, lblDepthUnit, true);

		// total duration
		AddRow(lblTotalDuration, txtDp, lblDurationUnits, true);

		// intense rainfall
		AddRow(lblIntenseRainfall, txtHp, lblRainfallUnits, true);

		// intense duration
		AddRow(lblIntenseDuration, txtD, lblMins, true);

		// time passed
		AddRow(lblIntenseBegins, txtT, lblMins2, true);

		// time step
		AddRow(lblRainInterval, txtDt, lblMins3, true);
		ShowRainFormat();
	}

	/// <summary>
	/// There is no depth row here; a, b and c come from gridChicago above the panel.
	/// </summary>
	private void ShowChicago() {
		// r
		AddRow(lblr, txtR, null, true);

		// duration
		AddRow(lblDuration, txtChicagoDuration, lblDurationUnits, true);

		// rain interval
		AddRow(lblRainInterval, cmbRainInterval, lblIntervalUnits, true);
		ShowRainFormat();
	}

	private void ShowScs() {
		AddRow(lblDepth, txtSCSDepth, lblDepthUnit, true);
		AddRow(lblType, cmbSCSType, null, true);
		AddRow(lblDuration, cmbSCSDuration, null, true);

		// Also disabled when a 48-hour entry at index 4 is selected.
		AddRow(lblRainInterval, cmbSCSInterval, null,
					cmbSCSDuration.SelectedIndex == 3 //24hour means "h:min" is not displayed
				);
		ShowRainFormat();
	}

	/// <summary>
	/// AES uses a fixed 1-hour duration and 5-minute interval.
	/// </summary>
	private void ShowAes() {
		AddRow(lblDepth, txtAESDepth, lblDepthUnit, true);
		AddRow(lblType, cmbAESType, null, true);

		ShowFixedDuration(string.Format(hoursFormat, 1));

		ShowFixedInterval(string.Format(minutesFormat, 5));
		ShowRainFormat();
	}

	private void ShowSasCs() {
		// total depth
		AddRow(lblDepth, txtSASCSDepth, lblDepthUnit, true);

		AddRow(lblType, cmbSASCSType, null, true);

		// 24 hours/5min
		ShowFixedDuration(string.Format(hoursFormat, 24));
		ShowFixedInterval(string.Format(minutesFormat, 5));
		ShowRainFormat();
	}

	/// <summary>
	/// For example, four AddRow calls starting at Y 8 with a step of 27 leave controlY at 116,
	/// which becomes the panel height. The series grid then starts right below the panel.
	/// </summary>
	private void FitPanel() {
		int max = Math.Max(controlY, 8); // 8 is padding from top of panel
		pnlDS.Height = max;
		max += pnlDS.Location.Y;
		gridTS.Location = new Point(gridTS.Location.X, max);

		SizeGrid(); // resize to fit low
	}

	/// <summary>
	/// Shows the IDF button, grid and image only for the Chicago kind and puts pnlDS just under
	/// that grid. For other kinds, pnlDS.Y = 25 - 8 = 17, so the first control lines up with the
	/// top of the storm list.
	/// </summary>
	private void PrepareLayout(RainfallStormModel storm) {
		DisableHiddenControls();

		btnIDF.Visible = gridChicago.Visible
						= picChicago.Visible
							= storm.profileKind == ProfileKind.const_3;

		labelY = labelStartY;
		controlY = controlStartY;
		if (storm.profileKind == ProfileKind.const_3) {
			// chicago
			pnlDS.Location = new Point(pnlDS.Location.X, gridChicago.Bounds.Bottom - 1);
		} else {
			pnlDS.Location = new Point(pnlDS.Location.X, lstStormType.Location.Y - controlStartY);
		}
	}

	/// <summary>
	/// Huff uses the editable shared rain interval combo, with duration entered in minutes.
	/// </summary>
	private void ShowHuff() {
		// total depth
		AddRow(lblDepth, txtHuffDepth, lblDepthUnit, true);

		// area cmb
		AddRow(lblArea, cmbHuffArea, lblHuffAreaUnits, true);

		// quartile cmb
		AddRow(lblHuffQuartile, cmbHuffQuartile, null, true);

		// huff duration
		AddRow(lblDuration, txtHuffDuration, lblMins, true);

		// rain interval
		AddRow(lblRainInterval, cmbRainInterval, lblIntervalUnits, true);

		ShowRainFormat();
	}

	/// <summary>
	/// Hurricane and Timmins differ only in the area combo; both fix 12 hours at 60 minutes.
	/// </summary>
	private void ShowHurricane() {
		// area
		AddRow(lblArea, cmbHurricaneArea, lblkm2, true);

		ShowFixedDuration(string.Format(hoursFormat, 12));
		ShowFixedInterval(string.Format(minutesFormat, 60));
		ShowRainFormat();
	}

	private void ShowTimmins() {
		// area
		AddRow(lblArea, cmbTimminsArea, lblkm2, true);

		ShowFixedDuration(string.Format(hoursFormat, 12));
		ShowFixedInterval(string.Format(minutesFormat, 60));
		ShowRainFormat();
	}

	/// <summary>
	/// The duration row is disabled when type index 9 is chosen, matching UpdateCalgaryDuration.
	/// </summary>
	private void ShowCalgary() {
		AddRow(lblReturnPeriod, cmbCalgaryType, null, true);

		// duration
		if (cmbCalgaryDuration.SelectedIndex < 0) {
			cmbCalgaryDuration.SelectedIndex = 0;
		}
		AddRow(lblDuration, cmbCalgaryDuration, null, !(cmbCalgaryType.SelectedIndex == 9));

		ShowFixedInterval(string.Format(minutesFormat, 5));
		ShowFixedRainFormat();
	}

	/// <summary>
	/// Forces format 0 and disables the combo. ApplyInputs then sends 0 because the combo is
	/// disabled.
	/// </summary>
	private void ShowFixedRainFormat() {
		AddRow(lblRainFormat, cmbRainFormat, null, false);
		cmbRainFormat.SelectedIndex = 0;
	}

	/// <summary>
	/// Type index 1 uses 24 h at 15 min; any other index uses 4 h at 5 min, matching
	/// UpdateEdmontonDefaults.
	/// </summary>
	private void ShowEdmonton() {
		AddRow(lblType, cmbEdmontonType, null, true);
		AddRow(lblReturnPeriod, cmbEdmontonReturnPeriods, null, true);

		if (cmbEdmontonType.SelectedIndex == 1) { // SCS
			ShowFixedDuration(string.Format(hoursFormat, 24));
			ShowFixedInterval(string.Format(minutesFormat, 15));
		} else { // AES
			ShowFixedDuration(string.Format(hoursFormat, 4));
			ShowFixedInterval(string.Format(minutesFormat, 5));
		}

		ShowFixedRainFormat();
	}

	/// <summary>
	/// The check box sits under the return period row, then the fixed 24-hour duration and 6-minute
	/// interval follow.
	/// </summary>
	private void ShowIdf() {
		AddRow(lblIDF, btnIdfCurve, null, true);
		AddRow(lblReturnPeriod, cmbReturnPeriod, lblYears, true);
		AddCheckBox(chkSmooth);
		ShowFixedDuration(string.Format(hoursFormat, 24));
		ShowFixedInterval(string.Format(minutesFormat, 6));
		ShowRainFormat();
	}

	/// <summary>
	/// Sets the placeholder text before placing the row. ShowFlorida does the same in the reverse
	/// order, which gives the same result.
	/// </summary>
	private void ShowFixedDuration(string text) {
		SetFixedText(cmbDummy, text);
		AddRow(lblDuration, cmbDummy, null, false);
	}

	private void ShowFixedInterval(string text) {
		SetFixedText(cmbDummy2, text);
		AddRow(lblRainInterval, cmbDummy2, null, false);
	}

	private void ShowRainFormat() {
		AddRow(lblRainFormat, cmbRainFormat, null, true);
	}

	/// <summary>
	/// Places label, control and unit on one row and advances both positions by one step. A null
	/// label or unit is skipped, but the row still counts.
	/// </summary>
	private void AddRow(Label label, Control control,
							Label unitLabel, bool enabled) {
		PlaceLabel(label, enabled);
		PlaceControl(control, enabled);
		PlaceUnitLabel(unitLabel, enabled);

		labelY += labelRowStep;
		controlY += controlRowStep;
	}

	/// <summary>
	/// Nudges the check box up 3 and left 2, then advances less than a full row. With a 27-pixel
	/// step, the label and control both end up 22 pixels lower: -3 + 25 for the control, 27 - 5 for
	/// the label.
	/// </summary>
	private void AddCheckBox(Control control) {
		if (control != null) {
			controlY -= 3;
			control.Enabled = true;
			control.Location = new Point(controlX - 2, controlY);
			pnlDS.Controls.Add(control);
			labelY += labelRowStep - 5;
			controlY += controlRowStep - 2;
		}
	}

	private void PlaceUnitLabel(Label label, bool enabled) {
		if (label != null) {
			label.Enabled = enabled;
			label.Location = new Point(unitX, labelY);
			pnlDS.Controls.Add(label);
		}
	}

	private void PlaceControl(Control control, bool enabled) {
		if (control != null) {
			control.Enabled = enabled;
			control.Location = new Point(controlX, controlY);
			pnlDS.Controls.Add(control);
		}
	}

	private void PlaceLabel(Label label, bool enabled) {
		if (label != null) {
			label.Enabled = enabled;
			label.Location = new Point(labelX, labelY);
			pnlDS.Controls.Add(label);
		}
	}

	/// <summary>
	/// Returns null when nothing is selected or the index is out of range.
	/// </summary>
	private RainfallStormModel GetSelectedStorm() {
		RainfallStormModel storm = null;
		int tempi = lstStormType.SelectedIndex;
		if (tempi >= 0 && tempi < lstStormType.Items.Count) {
			storm = (RainfallStormModel)lstStormType.Items[tempi].Tag;
		}

		return storm;
	}

	/// <summary>
	/// Clears the storm's message and series name, validates inputs, builds the series and then
	/// shows it or shows a message. The index is read first so that finally can tell whether the
	/// storm type changed since the last build.
	/// </summary>
	private void UpdateStorm() {
		// update actual controls
		int index = lstStormType.SelectedIndex;
		RainfallStormModel storm = GetSelectedStorm();
		if (storm == null) {
			ShowMessage(Localizer2.GetLocalizedString("4335"));
			return;
		}
		try {
			storm.SetMessage(null);

			storm.SetSeriesName(null);

			//Return false if there was an issue with input
			if (!ApplyInputs(storm)) {
				timeseries = null;
			} else {
				storm.MakeSeries();
				timeseries = storm.GetResultSeries();

				SetStormTag(storm.GetIntervalText());
			}

			// A null series can also follow successful input if the build produced none. If the
			// storm set no message, the display is left as it was.
			if (timeseries == null) {
				if (!String.IsNullOrEmpty(storm.GetMessage())) {
					ShowMessage(storm.GetMessage());
				}
				return;
			}

			// all good!
			txtName.Text = timeseries.ID;
			ShowTimeseries();
			btnOK.Enabled = true;
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		} finally {
			// When the type changed or the name is empty, the name becomes the series ID or, if
			// there is no series, the storm's description. Updating lastStormIndex here lets
			// UpdateDefaultName work on later edits.
			if (index != lastStormIndex || string.IsNullOrEmpty(txtName.Text)) {
				if (timeseries == null) {
					txtName.Text = storm.GetStormDescription();
				} else {
					txtName.Text = timeseries.ID;
				}

				lastStormIndex = index;
			}
		}
	}

	/// <summary>
	/// Passes the rain format (0 when the combo is disabled), then the type-specific settings.
	/// Types that pick a depth box get a shared depth check at the end; Custom, Chicago, Huff and
	/// IDF return through their own checks and skip it.
	/// </summary>
	private bool ApplyInputs(RainfallStormModel storm) {
		TextBox depthBox = null;

		if (cmbRainFormat.Enabled) {
			storm.SetRainFormat(cmbRainFormat.SelectedIndex);
		} else {
			storm.SetRainFormat(0);
		}

		switch (storm.profileKind) {
			case ProfileKind.const_0: // custom
			return ApplyCustomInputs(storm);
			case ProfileKind.const_1: // SCS
			storm.SetStormTypes(ScsStorm.typeNames);
			depthBox = txtSCSDepth;
			ScsStorm scsStorm = storm as ScsStorm;
			if (scsStorm != null) {
				scsStorm.SelectType(cmbSCSType.Text);

				// duration
				if (cmbSCSDuration.SelectedIndex == 4) {
					scsStorm.SetDurationHours(48);
				} else if (cmbSCSDuration.SelectedIndex == 3) {
					scsStorm.SetDurationHours(24);
				} else if (cmbSCSDuration.SelectedIndex == 2) {
					scsStorm.SetDurationHours(18);
				} else if (cmbSCSDuration.SelectedIndex == 1) {
					scsStorm.SetDurationHours(12);
				} else if (cmbSCSDuration.SelectedIndex == 0) {
					scsStorm.SetDurationHours(6);
				}

				// interval
				if (cmbSCSInterval.SelectedIndex == 0) {
					scsStorm.SetTimeStep(6);
				} else if (cmbSCSInterval.SelectedIndex == 1) {
					scsStorm.SetTimeStep(15);
				} else if (cmbSCSInterval.SelectedIndex == 2 || cmbSCSDuration.SelectedIndex == 4) {
					scsStorm.SetTimeStep(30);
				} else {
					scsStorm.SetTimeStep(6);
				}
			}
			break;
			case ProfileKind.const_2: // AES
			storm.SetStormTypes(RegionalProfile.RegionNames);
			RegionalProfile regionalProfile = storm as RegionalProfile;
			if (regionalProfile != null) {
				depthBox = txtAESDepth;
				regionalProfile.SelectType(cmbAESType.Text);
			}
			break;
			case ProfileKind.const_3: // Chicago
			return ApplyChicagoInputs(storm);
			case ProfileKind.const_4: // huff
			return ApplyHuffInputs(storm);
			case ProfileKind.const_5: // Hurricane
			HurricaneStorm hurricaneStorm = storm as HurricaneStorm;
			// Hurricane and Timmins storms both take their area through set_Range.
			if (hurricaneStorm != null) {
				hurricaneStorm.set_Range(cmbHurricaneArea.Text);
			}
			break;
			case ProfileKind.const_6: // Timmins
			HurricaneStorm timminsStorm = storm as HurricaneStorm;
			if (timminsStorm != null) {
				timminsStorm.set_Range(cmbTimminsArea.Text);
			}
			break;
			case ProfileKind.const_7: // SCS ASC
			storm.SetStormTypes(SasCsStorm.stormTypeNames);
			SasCsStorm sasCsStorm = storm as SasCsStorm;
			if (sasCsStorm != null) {
				depthBox = txtSASCSDepth;
				sasCsStorm.SelectType(cmbSASCSType.Text);
			}
			break;
			case ProfileKind.const_8: // Calgary
			CalgaryStorm calgaryStorm = storm as CalgaryStorm;
			if (calgaryStorm != null) {
				// Duration index 0 or 9 builds a 1-hour storm; any other index builds a 24-hour
				// storm.
				calgaryStorm.ChooseReturnPeriod(cmbCalgaryType.Text);

				if (cmbCalgaryDuration.SelectedIndex == 0
					|| cmbCalgaryDuration.SelectedIndex == 9) { // Chicago or all
					calgaryStorm.SetDurationHours(1);
				} else {
					calgaryStorm.SetDurationHours(24);
				}
			}
			break;
			case ProfileKind.const_9: // Edmonton
			storm.SetStormTypes(CalgaryStorm.edmontonTypes);
			CalgaryStorm edmontonStorm = storm as CalgaryStorm;
			if (edmontonStorm != null) {
				edmontonStorm.SelectType(cmbEdmontonType.Text);
				edmontonStorm.ChooseReturnPeriod(cmbEdmontonReturnPeriods.Text);
			}
			break;
			case ProfileKind.const_10: // IDF
			return ApplyIdfInputs(storm);
			case ProfileKind.const_11: // NOAATP-30
			storm.SetStormTypes(NoaaStorm.TypeNames);
			NoaaStorm noaaStorm = storm as NoaaStorm;
			if (noaaStorm != null) {
				noaaStorm.SelectType(cmbNOAAType.Text);
				depthBox = txtNOAADepth;
			}
			break;
			case ProfileKind.const_12: // NRCC
			storm.SetStormTypes(NrccStorm.TypeNames);
			NrccStorm nrccStorm = storm as NrccStorm;
			if (nrccStorm != null) {
				nrccStorm.SelectType(cmbNRCCType.Text);
				depthBox = txtNRCCDepth;
			}
			break;
			case ProfileKind.const_13: // MSE
			storm.SetStormTypes(MseStorm.TypeNames);
			MseStorm mseStorm = storm as MseStorm;
			if (mseStorm != null) {
				mseStorm.SelectType(cmbMSEType.Text);
				depthBox = txtMSEDepth;
			}
			break;
			case ProfileKind.const_14: // California
			storm.SetStormTypes(CaliforniaStorm.stormTypeNames);
			CaliforniaStorm californiaStorm = storm as CaliforniaStorm;
			if (californiaStorm != null) {
				californiaStorm.SelectType(cmbCaliforniaType.Text);
				depthBox = txtCaliforniaDepth;
			}
			break;
			case ProfileKind.const_15: // Nevada
			storm.SetStormTypes(NevadaStorm.DistributionNames);
			NevadaStorm nevadaStorm = storm as NevadaStorm;
			if (nevadaStorm != null) {
				nevadaStorm.SelectType(cmbNevadaType.Text);
				depthBox = txtNevadaDepth;
			}
			break;
			case ProfileKind.const_16: // Florida Type II
			FloridaStorm floridaStorm = storm as FloridaStorm;
			// Florida only uses the shared depth check below.
			if (floridaStorm != null) {
				depthBox = txtFloridaTypeIIDepth;
			}
			break;
			default:
			break;
		}

		// check depth is non-zero
		if (depthBox != null) {
			// Blank or unparseable text counts as zero. When defaults apply, the box is reset to
			// "1" and the build goes on instead of stopping.
			storm.SetTotalDepth(AppHelpers.ParseDoubleOrZero(depthBox.Text));
			if (storm.GetTotalDepth() <= 0) {
				if (!applyDefaults) {
					ShowMessage(Localizer2.GetLocalizedString("4343"));
					return false;
				}

				depthBox.Text = "1";
			}
		}

		return true;
	}

	/// <summary>
	/// The checks run in order and stop at the first failure: total depth, then intense depth
	/// (between 0 and the total), then intense minutes, total hours, start minute and time step.
	/// Depths are multiplied by 25.4 only when the project uses US units; both are scaled the same
	/// way, so the later comparison between them does not change.
	/// </summary>
	private bool ApplyCustomInputs(RainfallStormModel storm) {
		// total depth
		bool usUnits = formMain.GetProject() != null
						&& formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usUS;
		double ht = AppHelpers.ParseDoubleOrZero(txtHt.Text);
		if (ht <= 0) {
			ShowMessage(Localizer2.GetLocalizedString("4340"));
			return false;
		}

		// intense depth
		double hp = AppHelpers.ParseDoubleOrZero(txtHp.Text);
		if (hp <= 0
			|| hp >= ht) {
			ShowMessage(Localizer2.GetLocalizedString("4370"));
			return false;
		}

		if (usUnits) {
			ht *= 25.4f;
			hp *= 25.4f;
		}

		// intense duration
		int d = AppHelpers.ToIntOrZero(txtD.Text);
		if (d <= 0) {
			ShowMessage(Localizer2.GetLocalizedString("4371"));
			return false;
		}

		// total duration
		double dp = AppHelpers.ParseDoubleOrZero(txtDp.Text);
		// dp is in hours and d in minutes, so the total must exceed the block: 4 h = 240 > 60.
		if (dp * 60 <= d) {
			ShowMessage(string.Format(Localizer2.GetLocalizedString("4372"), d));
			return false;
		}

		// time passed
		int t = AppHelpers.ToIntOrZero(txtT.Text);
		// The block must end within the storm. With 240 total and a 60-minute block, the start
		// must be between 0 and 180.
		if (t < 0
			|| t > dp * 60 - d) {
			ShowMessage(Localizer2.GetLocalizedString("4373"));
			return false;
		}

		// time step
		int dt = AppHelpers.ToIntOrZero(txtDt.Text);
		if (dt <= 0
			|| dt >= d) {
			ShowMessage(Localizer2.GetLocalizedString("4374"));
			return false;
		}

		//we've started to tighten input checking to avoid crashes
		//and to ensure more error checking in the EPA SWMM engine
		//The later calculations here will eventually result in
		//numbers that don't work for EPA SWMM:
		//i.e. bigger numbers in front of biggest numbers on right
		//we will trap things as early as we can
		//note that because time step must be less then the duration
		//the slope calculation below will eventually evaluate to a number
		//greater then 1 (so non-valid EPA SWMM numbers)
		double tempm = ((double)hp) / d;
		// Average intensity of the part outside the block, per minute. Build stops if this is
		// higher than the block's own intensity, hp/d.
		double tempb = (ht - hp) / (dp * 60 - d);
		if (tempm < tempb) {
			ShowMessage(Localizer2.GetLocalizedString("4375"));
			return false;
		}

		// xk = xm + (k-1)*dt/60
		// yk = ym + (k-1) * (ym-yb) * dt / 60 / (dp/60-d/60)
		// tan = (ym-yb)*dt/(dp/60-d/60);
		// sum = (1+xm+2) * xm /2 * (ym-yb)/(dp/60-d/60)
		// ym+yb -tan = d/60*hs
		// [d/60*ym + (ym-yb)*d/60*(xm+1)/(dp/60-d/60)]dt = d/60*hs
		// hs = ym + (ym-yb)*(xm+1)/(dp/60-d/60)*dt
		//
		CustomStorm customStorm = storm as CustomStorm;
		// Block settings apply only when the storm really is a CustomStorm; the time step is set
		// on any storm.
		if (customStorm != null) {
			customStorm.SetTotalDepth(ht);
			customStorm.SetDurationHours(dp);
			customStorm.SetBlockMinutes(d);
			customStorm.SetBlockDepth(hp);
			customStorm.SetBlockStart(t);
		}
		storm.SetTimeStep(dt);

		return true;
	}

	/// <summary>
	/// "h:mm" text becomes minutes, using at most two characters after the colon: "1:30" gives 90
	/// and "0:05" gives 5. Text without a colon is read as hours, so "0.25" gives 15. A leading
	/// colon (":30") takes the hours path, fails to parse and shows a message.
	/// </summary>
	private bool TryReadInterval(ComboBoxWithDefaultText combo, ref int interval) {
		string text = combo.Text;
		int index = text.IndexOf(":");
		if (index > 0) {
			int hours = AppHelpers.ToIntOrZero(text.Substring(0, index));
			text = text.Substring(index + 1);
			if (text.Length > 2) {
				text = text.Substring(0, 2);
			}

			int mins = AppHelpers.ToIntOrZero(text);

			// round to nearest time interval unit
			interval = (hours * 60) + mins;
		} else {
			try {
				interval = (int)(Convert.ToDouble(combo.Text) * 60);
			} catch {
				ShowMessage(Localizer2.GetLocalizedString("4341"));
				combo.Focus();
				return false;
			}
		}
		// When defaults apply, a non-positive result becomes 5 minutes and the combo is set to
		// item 1, so validation does not stop.
		if (interval <= 0) {
			if (!applyDefaults) {
				ShowMessage(Localizer2.GetLocalizedString("4342"));
				return false;
			}

			interval = 5;
			combo.SelectedIndex = 1;
		}

		return true;
	}

	/// <summary>
	/// Clears the series grid, hides the chart and centers the message over the chart's area. OK is
	/// disabled until a later build succeeds.
	/// </summary>
	private void ShowMessage(string message) {
		// toggle graphs
		gridTS.DataSource = null;
		gridTS.Columns.Clear();
		graphStorm.Visible = false;
		lblMsg.Visible = true;

		// write message
		lblMsg.Text = message;
		lblMsg.Location = new System.Drawing.Point((graphStorm.Width - lblMsg.Width) / 2
													+ graphStorm.Location.X,
													lblMsg.Location.Y);

		btnOK.Enabled = false;
	}

	/// <summary>
	/// Lets the user fit Chicago a, b and c from an IDF curve. The name and duration are remembered
	/// even when no curve comes back, and the grid changes only when one does.
	/// </summary>
	private void btnIDF_Click(object sender, EventArgs e) {
		try {
			FormIDF formIDF = new FormIDF();
			formIDF.SetSelectOnOpen(true);
			formIDF.SetOkButtonText(Localizer2.GetLocalizedString("9775"));
			formIDF.selectedName = chicagoIdfName;
			formIDF.selectedDuration = chicagoIdfDuration;
			formIDF.ShowDialog();
			PowerCurveFit curve = formIDF.selectedCurve;
			bool inHours = formIDF.useHourUnits;
			chicagoIdfName = formIDF.selectedName;
			chicagoIdfDuration = formIDF.selectedDuration;
			formIDF.Dispose();

			if (curve != null) {
				SetChicagoParameters(curve, inHours);
			}
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Shared by every numeric text box: refresh the default name, then rebuild.
	/// </summary>
	private void txtFloridaTypeIIDepth_TextChanged(object sender, EventArgs e) {
		if (isUpdating) {
			return;
		}
		UpdateDefaultName();
		UpdateStorm();
	}

	/// <summary>
	/// Acts only while the storm type is unchanged since the last build, and never for Calgary
	/// storms. It replaces the name with the storm's description only when the current name has the
	/// pattern the code checks for.
	/// </summary>
	private void UpdateDefaultName() {
		int index = lstStormType.SelectedIndex;
		RainfallStormModel storm = GetSelectedStorm();
		if (storm == null) {
			return;
		}

		if (lastStormIndex != index) {
			return;
		}

		// leave calgary storms alone
		if (storm is CalgaryStorm) {
			return;
		}

		// change typical chicago names
		if (storm is ChicagoStorm) {
			// Looks for the "Chicago_" prefix and the first "h" in the name, and compares that
			// position with the prefix length.
			string prefix = "Chicago_";
			string text = txtName.Text;
			int pos = text.IndexOf("h");
			if (text.StartsWith(prefix) && pos >= prefix.Length) {
				if (pos == prefix.Length) {
					txtName.Text = storm.GetStormDescription();
					return;
				}
				text = text.Substring(prefix.Length, pos - prefix.Length);
				double num;
				if (AppHelpers.TryParseDouble(text, out num)) {
					txtName.Text = storm.GetStormDescription();
				}
			}
		} else {
			// change typical names that start with the method name
			string text = txtName.Text;
			// Other types use the storm name with spaces turned into underscores as the prefix,
			// and the depth unit as the suffix. For a storm named "Abc" with unit "mm", "Abc_25mm"
			// leaves "_25mm" after the prefix; the unit is at 3, "25" parses as a number, and the
			// name is replaced.
			string prefix = storm.GetStormName().Replace(
												' ', '_');

			if (text.StartsWith(prefix) && text.EndsWith(depthUnit)) {
				text = text.Substring(prefix.Length);
				int pos = text.IndexOf(depthUnit);
				if (pos >= 1) {
					if (pos == 1) {
						txtName.Text = storm.GetStormDescription();
						return;
					}

					text = text.Substring(1, pos - 1);
					double num;
					if (AppHelpers.TryParseDouble(text, out num)) {
						txtName.Text = storm.GetStormDescription();
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns false without a project. When neither method_0 nor method_1 of the realtime run
	/// manager is true, it asks before overwriting a same-named entry in project list 22 or 2. It
	/// then puts the series into list 22 and a new raingage built from it into list 2. In any other
	/// case it shows the run manager's help and adds nothing.
	/// </summary>
	private bool AddToProject() {
		if (formMain.GetProject() == null) {
			return false;
		}

		// check if compatible gages exist in model
		string compatibilityErrors = "";
		string newRaingageName = timeseries.ID;
		bool conflictExists = false;

		// if this dialog is being called from output plot, skip this bit
		if (!formMain.GetRealtimeRunManager().method_0()
			&& !formMain.GetRealtimeRunManager().method_1()) {
			string newTimeseriesFormat = cmbRainFormat.Text;

			if (formMain.GetProject().Lists[22].ContainsKey(newRaingageName)) {
				conflictExists = true;
				compatibilityErrors = string.Format(Localizer2.GetLocalizedString("4364"), newRaingageName);
			}
			if (formMain.GetProject().Lists[2].ContainsKey(newRaingageName)) {
				conflictExists = true;
				compatibilityErrors += string.Format(Localizer2.GetLocalizedString("4365"), newRaingageName);
			}
			if (conflictExists) {
				compatibilityErrors += Localizer2.GetLocalizedString("4366");
				// Answering No leaves both lists untouched and keeps the dialog open.
				if (FormMessage.ShowTextWithKindCaption(compatibilityErrors,
											Localizer2.GetLocalizedString("4250"), MessageButtons.YesNo,
											MessageBoxIcon.Question) == DlgResult.No) {
					return false;
				}
			}

			// remove conflicts
			if (formMain.GetProject().Lists[22].ContainsKey(newRaingageName)) {
				formMain.GetProject().Lists[22].Remove(newRaingageName);
			}
			formMain.GetProject().Lists[22].Add(newRaingageName, timeseries);

			// add raingage
			TRaingage newRaingage = new TRaingage {
				ID = newRaingageName
			};
			// The depth unit is read here before btnOK_Click appends its suffix, and the format
			// text is taken from the combo's current text.
			newRaingage.Data[8] = "TIMESERIES";
			newRaingage.Data[14] = depthUnit.ToUpper();
			newRaingage.Data[6] = GetStormTag();
			newRaingage.Data[5] = newTimeseriesFormat.ToUpper();
			newRaingage.Data[10] = newRaingageName;

			if (formMain.GetProject().Lists[2].ContainsKey(newRaingageName)) {
				formMain.GetProject().Lists[2].Remove(newRaingageName);
			}
			formMain.GetProject().Lists[2].Add(newRaingageName, newRaingage);
			formMain.GetProject().SetHasChanged(false);
			formMain.RefreshStatusSafe(true);
			formMain.ApplyStableStateAt(2);

			return true;
		}

		formMain.GetRealtimeRunManager().ShowHelp();
		return false;
	}

	/// <summary>
	/// Fits a whole number of rows between the grid top and the list bottom, and adds the leftover
	/// pixels to the header so both bottoms line up. For example, with top 272, bottom 460, a
	/// 29-pixel header and 22-pixel rows: (460-272-29)/22 = 7 rows, height 29 + 154 = 183, leftover
	/// 5, so the header becomes 34 and the height 188.
	/// </summary>
	private void SizeGrid() {
		this.SuspendLayout();
		gridTS.Visible = false;
		AppHelpers.StyleGridWithHeader(gridTS, 34);
		int rowHeight = gridTS.RowTemplate.Height;
		int nRows = (lstStormType.Bounds.Bottom - gridTS.Location.Y
					- gridTS.ColumnHeadersHeight) / rowHeight;
		int newHeight = gridTS.ColumnHeadersHeight + nRows * rowHeight;
		int diff = lstStormType.Bounds.Bottom - gridTS.Location.Y - newHeight;
		if (diff > 0) {
			newHeight += diff;
			gridTS.ColumnHeadersHeight += diff;
		}
		gridTS.Height = newHeight;
		gridTS.ScrollBars = ScrollBars.Vertical;
		gridTS.Visible = true;
		this.ResumeLayout(true);
	}

	/// <summary>
	/// Clears the selection and text so the combo shows the default text, and disables it so it
	/// only displays that text.
	/// </summary>
	private void SetFixedText(ComboBoxWithDefaultText combo, string text) {
		combo.SelectedIndex = -1;
		combo.Text = string.Empty;
		combo.DefaultText = text;
		combo.Enabled = false;
		combo.Refresh();
	}

	/// <summary>
	/// FillGrid must run first, because ReadGraphData reads the chart points back from the grid
	/// cells.
	/// </summary>
	private void ShowTimeseries() {
		if (timeseries == null) {
			return;
		}
		lblMsg.Visible = false;
		graphStorm.Visible = true;

		// update chart
		FillGrid();

		// update graph
		FormRaingage.SetGraphTitles(graphStorm, GetGraphTitle(), timeseries.ID);
		bool stepGraph = UseStepGraph();
		double[] array;
		float[] array2;
		ReadGraphData(stepGraph, out array, out array2);
		FormRaingage.PlotRainfall(graphStorm, stepGraph, array, array2);
		AlignNameBox();
	}

	/// <summary>
	/// Copies the series into a three-column string table. The date column is hidden but stays in
	/// the data. The value header carries the depth unit, plus a localized suffix for Calgary
	/// storms or rain format 0.
	/// </summary>
	private void FillGrid() {
		if (timeseries == null) {
			return;
		}

		string[] row = new string[3];
		DataTable dataTable = CreateTable();

		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("4358"),
												timeseries.ID),
											timeseries.Values.Count,
											false);

		for (int i = 0; i < timeseries.Values.Count; i++) {
			progress.Increment(0);
			row[0] = timeseries.Dates[i];
			row[1] = timeseries.Times[i];
			row[2] = timeseries.Values[i];
			// The row array is reused; DataRowCollection.Add copies its values into a new row each
			// time.
			dataTable.Rows.Add(row);
		}
		progress.Finish();

		gridTS.Columns.Clear();
		gridTS.DataSource = dataTable;

		gridTS.Columns[0].HeaderText = Localizer2.GetLocalizedString("3916");
		gridTS.Columns[1].HeaderText = Localizer2.GetLocalizedString("3915");
		if (formMain.GetProject() != null) {
			string tempstring = depthUnit;
			if (IsCalgaryStorm()) {
				tempstring += Localizer2.GetLocalizedString("4359");
			} else if (cmbRainFormat.SelectedIndex == 0) {
				tempstring += Localizer2.GetLocalizedString("4359");
			}

			gridTS.Columns[2].HeaderText = string.Format(Localizer2.GetLocalizedString("4360"), tempstring);
		} else {
			gridTS.Columns[2].HeaderText = Localizer2.GetLocalizedString("2179");
		}

		gridTS.Columns[0].Visible = false;
		SizeGridColumns();
	}

	/// <summary>
	/// Splits the width, less the scroll bar when shown, between the two visible columns. A
	/// 209-pixel grid with a 17-pixel bar gives (208-17)/2 = 95 each.
	/// </summary>
	private void SizeGridColumns() {
		int columnWidth = gridTS.Width - 1;

		if (gridTS.IsVerticalScrollBarVisible()) {
			columnWidth -= gridTS.ScrollBarWidth;
		}
		columnWidth /= 2;
		for (int i = 1; i < gridTS.Columns.Count; i++) {
			gridTS.Columns[i].Width = columnWidth;
		}

		gridTS.SyncScrollBars();
	}

	private bool IsCalgaryStorm() {
		return GetSelectedStorm() is CalgaryStorm;
	}

	/// <summary>
	/// Column order is Date, Time, Value; FillGrid and ReadGraphData use indexes 0, 1 and 2.
	/// </summary>
	private DataTable CreateTable() {
		DataTable dataTable = new DataTable();
		dataTable.Columns.Add("Date", typeof(string));
		dataTable.Columns.Add("Time", typeof(string));
		dataTable.Columns.Add("Value", typeof(string));

		return dataTable;
	}

	/// <summary>
	/// Format index 2 adds a localized prefix, with no space after it for CJK languages. Format
	/// index 0 adds a suffix to the unit.
	/// </summary>
	private string GetGraphTitle() {
		string str = "";
		if (cmbRainFormat.SelectedIndex == 2) {
			str = Localizer2.GetLocalizedString("4269");
			if (!Localizer2.IsCjkLanguage()) {
				str += " ";
			}
		}

		if (formMain.GetProject() != null) {
			string unit = depthUnit;
			if (cmbRainFormat.SelectedIndex == 0) {
				unit += Localizer2.GetLocalizedString("4359");
			}

			str += string.Format(Localizer2.GetLocalizedString("4360"), unit);
		} else {
			str += Localizer2.GetLocalizedString("2179");
		}

		return str;
	}

	/// <summary>
	/// Each non-empty date cell resets the base date, and each time cell is parsed as hours,
	/// minutes and seconds added to it. A row that fails to parse is logged and skipped whole,
	/// because the values are added only after every parse has succeeded.
	/// </summary>
	private void ReadGraphData(bool stepGraph, out double[] xValues,
							out float[] yValues) {
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("4362"),
											gridTS.Rows.Count, false);
		List<double> list = new List<double>();
		List<float> list2 = new List<float>();
		DateTime startDate =
			FormTSEditor.GetSimulationStart(formMain.GetProject());
		int num = 0;
		for (int i = 0; i < gridTS.Rows.Count; i++) {
			try {
				if (gridTS.Rows[i].Cells[0].Value != null
					&& gridTS.Rows[i].Cells[0].Value.ToString() != "") {
					startDate = DateTime.Parse(gridTS.Rows[i].Cells[0].Value.ToString(),
										formMain.dateTimeFormat,
										DateTimeStyles.NoCurrentDateDefault);
				}

				int hours;
				int minutes;
				int seconds;
				AppHelpers.TryParseDms(gridTS.Rows[i].Cells[1].Value.ToString(), out hours, out minutes, out seconds);
				DateTime pointDate = startDate;
				pointDate = pointDate.AddHours(hours);
				pointDate = pointDate.AddMinutes(minutes);
				pointDate = pointDate.AddSeconds(seconds);

				double item = pointDate.ToOADate();
				float value = Convert.ToSingle(gridTS.Rows[i].Cells[2].Value);
				// Each point is added twice. Then the first copy's partner (index num-3) takes
				// this point's X, so the value holds flat until the next time. For (t0,v0),(t1,v1)
				// the X values become t0,t1,t1,t1 with Y v0,v0,v1,v1.
				if (stepGraph) {
					list.Add(item);
					list2.Add(value);
					list.Add(item);
					list2.Add(value);
					num += 2;
					if (i != 0) {
						list[num - 3]
							= list[num - 1];
					}
				} else {
					list.Add(item);
					list2.Add(value);
				}
			} catch (Exception ex) {
				Console.Write(ex.Message);
			}
			progress.Increment(0);
		}
		progress.Finish();
		xValues = list.ToArray();
		yValues = list2.ToArray();
	}

	/// <summary>
	/// Ignored while isUpdating is set. Some senders first adjust dependent controls, and then any
	/// change rebuilds the series.
	/// </summary>
	private void cmbNevadaType_SelectedIndexChanged(object sender,
													EventArgs e) {
		if (isUpdating) {
			return;
		}

		if (sender == cmbCalgaryType) {
			UpdateCalgaryDuration();
		} else if (sender == cmbSCSDuration) {
			UpdateScsInterval();
		} else if (sender == cmbSCSType) {
			UpdateScsDurations();
		} else if (sender == cmbEdmontonType) {
			UpdateEdmontonDefaults();
		}

		UpdateStorm();
	}

	/// <summary>
	/// The 48-hour duration is offered only for SCS type index 2. The count checks keep it from
	/// being added twice, and moving off that type resets a 48-hour selection to 6 hours before
	/// removing the entry.
	/// </summary>
	private void UpdateScsDurations() {
		// offer the 48 hr choice only for this SCS type
		if (cmbSCSType.SelectedIndex == 2) {
			if (cmbSCSDuration.Items.Count == 4) {
				cmbSCSDuration.Items.Add(string.Format(hoursFormat, 48));
				cmbSCSDuration.Refresh();
			}
		} else // set
		{
			if (cmbSCSDuration.Items.Count == 5) {
				if (cmbSCSDuration.SelectedIndex == 4) {
					cmbSCSDuration.SelectedIndex = 0;
				}

				cmbSCSDuration.Items.RemoveAt(4);
				cmbSCSDuration.Refresh();
			}
		}
	}

	/// <summary>
	/// Index 4 disables the interval and shows 30 minutes as default text with no selection.
	/// Indexes 0 to 2 disable it and force 6 minutes. Index 3 enables it. These states match the
	/// interval mapping in ApplyInputs.
	/// </summary>
	private void UpdateScsInterval() {
		// toggle duration based on storm duration

		// scs
		if (cmbSCSDuration.SelectedIndex == 4) { // all
			lblRainInterval.Enabled = cmbSCSInterval.Enabled = false;

			cmbSCSInterval.SelectedIndex = -1;
			cmbSCSInterval.DefaultText = string.Format(minutesFormat, 30);
		} else if (cmbSCSDuration.SelectedIndex < 3) { // 24<
			lblRainInterval.Enabled = cmbSCSInterval.Enabled = false;
			cmbSCSInterval.SelectedIndex = 0;
		} else {
			lblRainInterval.Enabled = cmbSCSInterval.Enabled = true;

			if (cmbSCSInterval.SelectedIndex == -1) {
				cmbSCSInterval.SelectedIndex = 0;
			}
		}
	}

	/// <summary>
	/// Changes only the default text of the fixed placeholder combos, so the shown values match
	/// ShowEdmonton without redoing the layout.
	/// </summary>
	private void UpdateEdmontonDefaults() {
		if (cmbEdmontonType.SelectedIndex == 1) // SCS
		{
			cmbDummy.DefaultText = string.Format(hoursFormat, 24);
			cmbDummy2.DefaultText = string.Format(minutesFormat, 15);
		} else // AES
		{
			cmbDummy.DefaultText = string.Format(hoursFormat, 4);
			cmbDummy2.DefaultText = string.Format(minutesFormat, 5);
		}

		cmbDummy.Refresh();
		cmbDummy2.Refresh();
	}

	/// <summary>
	/// Type index 9 disables the duration and forces index 0, which ApplyInputs turns into 1 hour.
	/// lblDuration is shared with other storm types.
	/// </summary>
	private void UpdateCalgaryDuration() {
		// toggle duration based on storm duration
		if (cmbCalgaryType.SelectedIndex == 9) { // all
			lblDuration.Enabled = cmbCalgaryDuration.Enabled = false;
			cmbCalgaryDuration.SelectedIndex = 0;
		} else {
			lblDuration.Enabled = cmbCalgaryDuration.Enabled = true;
		}
	}

	private void copyCommand_Click(object sender, CommandEventArgs e) {
		gridTS.CopySelectionToClipboard(true, null);
	}

	/// <summary>
	/// On a right click, sets whether Copy is enabled from the current selection, then shows the
	/// menu at the cursor.
	/// </summary>
	private void gridTS_MouseClick(object sender, MouseEventArgs e) {
		if (e.Button == MouseButtons.Right) {
			UpdateCopyCommand();
			gridContextMenu.Show(sender, Cursor.Position);
		}
	}

	private void UpdateCopyCommand() {
		// enable/disable copy
		DataGridViewSelectedCellCollection selected = gridTS.SelectedCells;
		if (selected != null && selected.Count > 0) {
			copyCommand.Enabled = true;
		} else {
			copyCommand.Enabled = false;
		}
	}

	/// <summary>
	/// The sender is the combo's inner text box, so its parent is the combo that was edited. Text
	/// from any combo other than cmbRainInterval is copied into it under isUpdating before the
	/// rebuild.
	/// </summary>
	private void RainInterval_TextChanged(object sender, EventArgs e) {
		if (isUpdating) {
			return;
		}

		// update parent since this is editable
		NTextBox textBox = (NTextBox)sender;
		ComboBoxWithDefaultText tempp = (ComboBoxWithDefaultText)textBox.Parent;
		if ((object)tempp != (object)cmbRainInterval) {
			bool tempb = isUpdating;
			isUpdating = true;
			cmbRainInterval.Text = tempp.Text;
			isUpdating = tempb;
		}

		UpdateStorm();
	}

	/// <summary>
	/// Lets the caller read the chosen rain format after the dialog closes.
	/// </summary>
	public int GetRainFormatIndex() {
		return cmbRainFormat.SelectedIndex;
	}

	/// <summary>
	/// The interval is read first, and a failure there stops everything. Then the checks are a &gt;
	/// 0, b &gt;= 0 (an empty b becomes "0"), c &gt; 0, duration longer than the interval, and 0
	/// &lt; r &lt; 1. When defaults apply, each failing value is written back to its control
	/// instead of showing a message.
	/// </summary>
	private bool ApplyChicagoInputs(RainfallStormModel storm) {
		ChicagoStorm chicagoStorm = storm as ChicagoStorm;

		// retrieve a, b, c, r
		int interval = 0;
		if (!TryReadInterval(cmbRainInterval, ref interval)) {
			return false;
		}

		double a = AppHelpers.ToDoubleOrZero(gridChicago.Rows[0].Cells[0].Value);
		if (a <= 0) {
			if (!applyDefaults) {
				ShowMessage(Localizer2.GetLocalizedString("4347"));
				return false;
			}

			a = 410.76;
			gridChicago.Rows[0].Cells[0].Value = "410.76";
		}

		if (gridChicago.Rows[0].Cells[1].Value == null) {
			gridChicago.Rows[0].Cells[1].Value = "0";
		}
		double b = AppHelpers.ToDoubleOrZero(gridChicago.Rows[0].Cells[1].Value);
		if (b < 0) {
			if (!applyDefaults) {
				ShowMessage(Localizer2.GetLocalizedString("4353"));
				return false;
			}

			b = 1.533;
			gridChicago.Rows[0].Cells[1].Value = "1.533";
		}

		double c = AppHelpers.ToDoubleOrZero(gridChicago.Rows[0].Cells[2].Value);
		if (c <= 0) {
			if (!applyDefaults) {
				ShowMessage(Localizer2.GetLocalizedString("4349"));
				return false;
			}

			c = 0.656;
			gridChicago.Rows[0].Cells[2].Value = "0.656";
		}

		// update duration depending on whether controls are visible
		double duration
			= AppHelpers.ParseDoubleOrZero(txtChicagoDuration.Text);
		// The storm gets the typed duration before the check below, which can still replace the
		// local value.
		chicagoStorm.SetDurationHours(duration);
		duration = duration * 60;

		// Compared in minutes: 3 h is 180, which is more than 5; 0.05 h is 3, which fails against
		// a 5-minute interval.
		if (duration <= interval) {
			if (!applyDefaults) {
				ShowMessage(string.Format(Localizer2.GetLocalizedString("4344"), interval));
				return false;
			}

			duration = 180;
			txtChicagoDuration.Text = "3";
		}

		double r = AppHelpers.ParseDoubleOrZero(txtR.Text);

		if (r <= 0 || r >= 1) {
			if (!applyDefaults) {
				ShowMessage(Localizer2.GetLocalizedString("4350"));
				return false;
			}

			r = 0.35;
			txtR.Text = "0.35";
		}

		chicagoStorm.SetIdfCoefficients(a, b, c, r, duration, interval);
		chicagoStorm.ApplyTimeUnits(GetChicagoTimeUnits());

		return true;
	}

	/// <summary>
	/// Cell text "h" maps to 1; anything else, including an empty cell, maps to 0.
	/// </summary>
	private int GetChicagoTimeUnits() {
		// return 0 for min; 1 for h
		if (gridChicago.Rows[0].Cells[3].Value?.ToString() == "h") {
			return 1;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Requires a loaded curve and a positive return period that is also a list item. Both error
	/// messages are stored on the storm and shown. The storm's own CanMakeStorm has the last word,
	/// and a storm that is not an IdfStorm returns false with no message.
	/// </summary>
	private bool ApplyIdfInputs(RainfallStormModel storm) {
		if (idfCurve == null) {
			storm.SetMessage(string.Format(Localizer2.GetLocalizedString("1719"),
										AppHelpers.StripUnitSuffix(lblIDF.Text)));
			ShowMessage(storm.GetMessage());
			return false;
		}

		double returnPeriod = AppHelpers.ParseDoubleOrZero(cmbReturnPeriod.Text);

		if (returnPeriod <= 0 || cmbReturnPeriod.SelectedIndex < 0) {
			storm.SetMessage(string.Format(Localizer2.GetLocalizedString("8456"),
										AppHelpers.StripUnitSuffix(lblReturnPeriod.Text), returnPeriod));
			ShowMessage(storm.GetMessage());
			return false;
		}

		IdfStorm idfStorm = storm as IdfStorm;
		if (idfStorm != null) {
			idfStorm.UseIdfCurve(idfCurve);
			idfStorm.ChooseReturnPeriod(returnPeriod);
			idfStorm.UseSmoothing(chkSmooth.Checked);

			if (!storm.CanMakeStorm()) {
				ShowMessage(storm.GetMessage());
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Falls back to the button text when no curve loaded, so a name that failed to load is saved
	/// and tried again next time.
	/// </summary>
	private string GetIdfName() {
		if (idfCurve != null) {
			return idfCurve.Name;
		}

		return btnIdfCurve.Text;
	}

	/// <summary>
	/// Huff durations are in minutes; a duration equal to the interval passes. The step count is
	/// the duration divided by the interval, rounded up: 60/5 gives 12 and 61/5 gives 13. More than
	/// 1000 steps is rejected, so 1440 minutes at 1 fails. TryReadInterval guarantees a positive
	/// interval before the division.
	/// </summary>
	private bool ApplyHuffInputs(RainfallStormModel storm) {
		int interval = 0;
		if (!TryReadInterval(cmbRainInterval, ref interval)) {
			return false;
		}

		//Need to check the time interval before we execute other input
		//checks because that one might assign a control a valid value
		//which will prevent the input check for the time interval from
		//blocking hence allowing you to by-pass that input check
		double depth = AppHelpers.ParseDoubleOrZero(txtHuffDepth.Text);
		if (depth <= 0) {
			if (!applyDefaults) {
				ShowMessage(Localizer2.GetLocalizedString("4343"));
				return false;
			}

			depth = 1;
			txtHuffDepth.Text = "1";
		}

		int duration = AppHelpers.ToIntOrZero(txtHuffDuration.Text);
		if (duration < interval) {
			if (!applyDefaults) {
				ShowMessage(string.Format(Localizer2.GetLocalizedString("4344"), interval));
				return false;
			}

			duration = 60;
			txtHuffDuration.Text = "60";
		}

		int step = duration / interval;
		if (duration % interval > 0) {
			step++;
		}

		if (step > 1000) {
			ShowMessage(Localizer2.GetLocalizedString("4346"));
			return false;
		}

		QuartileRainfallSeries huffStorm = storm as QuartileRainfallSeries;
		if (huffStorm != null) {
			huffStorm.set_Range(cmbHuffArea.Text);
			huffStorm.set_Quartile(cmbHuffQuartile.Text);
			huffStorm.SetTotalDepth(depth);
			huffStorm.SetTimeStep(interval);
			// Minutes become hours, so 90 gives 1.5.
			huffStorm.SetDurationHours(duration / 60d);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Calgary storms always plot as steps; other types plot as steps unless rain format index 2 is
	/// chosen.
	/// </summary>
	private bool UseStepGraph() {
		bool tempb;
		if (IsCalgaryStorm()) {
			tempb = true;
		} else {
			tempb = cmbRainFormat.SelectedIndex != 2;
		}

		return tempb;
	}

	protected override void Dispose(bool disposing) {
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}
}
