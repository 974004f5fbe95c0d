/// <summary>
/// Turns one layer's attribute, or a pixel layer's height range, into colored style sections. For
/// vector layers, choosing a column gathers its values once into the column's tracker. The grid is
/// then filled with thresholds by equal intervals, quantiles or recursive mean splits, or with one
/// section per distinct string, and a step histogram with ramp-colored bands is drawn beside it.
/// For pixel layers only a min/max range and a zone count are used, and they produce altitude map
/// zones. Apply stores the choices in the main form's LayerWizardSettings under the layer name,
/// which LoadSettings reads back next time, and rewrites the layer's styles.
/// </summary>
public class LayerWizard : System.Windows.Forms.Form
{
	/// <summary>
	/// Main form that supplies the viewer, the saved wizard settings keyed by layer name, and the
	/// engine checks used for captions and queries.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// Vector layer looked up by name in LoadSettings; it stays null for other settings, and
	/// statistics gathering, number formatting and function lookup all read it.
	/// </summary>
	private TatukGIS.NDK.TGIS_LayerVector vectorLayer;

	/// <summary>
	/// Settings of the layer being edited; apply writes section styles, pixel zones, caption and
	/// height range into it.
	/// </summary>
	private LayerSettings layerSettings;

	/// <summary>
	/// True only after apply has built sections or zones; closing sets it back to false, so a
	/// caller can tell whether the layer changed.
	/// </summary>
	internal bool IsApplied;

	/// <summary>
	/// Histogram chart created in the constructor and moved in DrawHistogram so its plot area lines
	/// up with the attribute box and the threshold header.
	/// </summary>
	private Gigasoft.ProEssentials.Pesgo histogramChart;

	/// <summary>
	/// Vertical line over the left edge of the grid, kept at the grid's position and height by
	/// DrawHistogram.
	/// </summary>
	private SeparatorLine separatorLine;

	/// <summary>
	/// Menu command for equal-interval thresholds; checked by default and saved as
	/// LineStyle.Value0.
	/// </summary>
	private Nevron.UI.WinForm.Controls.NCommand optionsPopupCommand;

	/// <summary>
	/// Menu command for quantile thresholds, saved as LineStyle.Value1. Its Tag keeps the section
	/// count last used while pageCommandTwo was checked, so that count comes back when that mode is
	/// chosen again.
	/// </summary>
	private Nevron.UI.WinForm.Controls.NCommand pageCommandOne;

	/// <summary>
	/// Menu command for recursive mean-split thresholds with power-of-two section counts, saved as
	/// LineStyle.Value2. Its Tag keeps the section count that was in use just before this mode was
	/// entered.
	/// </summary>
	private Nevron.UI.WinForm.Controls.NCommand pageCommandTwo;

	/// <summary>
	/// Menu command that opens FormRange for the selected column; enabled only while equal
	/// intervals are chosen.
	/// </summary>
	private Nevron.UI.WinForm.Controls.NCommand pageCommandThree;

	/// <summary>
	/// Menu command that switches rounding of intervals and split points in RoundInterval on or
	/// off; its state is copied to roundValues.
	/// </summary>
	private Nevron.UI.WinForm.Controls.NCommand editShapeCommand;

	/// <summary>
	/// Cell value captured when an edit starts and written back when the edit is rejected.
	/// </summary>
	private double previousCellValue;

	/// <summary>
	/// Set while code changes numSections, the mode commands or the attribute box, so their
	/// handlers skip recomputation; each such change clears it again right after.
	/// </summary>
	private bool isUpdating;

	/// <summary>
	/// Upper limit for distinct-value sections; it equals numSections' maximum set in the
	/// constructor.
	/// </summary>
	internal const int MaxSectionCount = 255;

	/// <summary>
	/// Small arrow bitmap under the ramp; its Tag text and its location drive lblPosition through
	/// the handlers below.
	/// </summary>
	private System.Windows.Forms.PictureBox positionMarker;

	/// <summary>
	/// Localized message with its last punctuation mark removed and wrapped in parentheses; used as
	/// a format string with the layer caption when a layer has no features.
	/// </summary>
	private string noFeaturesFormat;

	/// <summary>
	/// Static, so the rounding choice carries over to every wizard opened later in the same
	/// process.
	/// </summary>
	private static bool roundValues = true;

	/// <summary>
	/// True once LoadFixedAttribute has put a single expression column in the list; LoadAttributes
	/// then leaves the list alone.
	/// </summary>
	private bool isFixedAttribute;

	/// <summary>
	/// Section count seen by the previous numSections change, the base for doubling or halving in
	/// binary-split mode.
	/// </summary>
	private int lastSectionCount;

	private System.ComponentModel.IContainer components;

	internal ItemGridControl cmbAttribute;

	private System.Windows.Forms.Label lblRenderExp;

	private Nevron.UI.WinForm.Controls.NButton btnClose;

	private Nevron.UI.WinForm.Controls.NButton btnCreate;

	private System.Windows.Forms.Label lblSections;

	private System.Windows.Forms.Label lblColorRamp;

	/// <summary>
	/// Section count, 1 to 255 and 5 at start; in binary-split mode it is forced to a power of two
	/// from 2 to 128.
	/// </summary>
	private SkinnedUpDown numSections;

	private CommandOptionButton btnSections;

	private ColorRamp ramp;

	private CommandOptionButton btnRamp;

	/// <summary>
	/// One-column list of thresholds in rising order, one fewer than the section count; edits are
	/// checked in grid_CellEndEdit.
	/// </summary>
	private ScrollableDataGridView grid;

	private System.Windows.Forms.Label lblError;

	private Nevron.UI.WinForm.Controls.NUIPanel pnlHeader;

	private System.Windows.Forms.Label lblHeader;

	/// <summary>
	/// Zone count for pixel layers, 2 to 255.
	/// </summary>
	private SkinnedUpDown numGrid;

	private System.Windows.Forms.Label lblGrid;

	private Nevron.UI.WinForm.Controls.NCheckBox chkRandomColor;

	private System.Windows.Forms.Label lblPosition;

	/// <summary>
	/// Holds the min and max height boxes; visible only for pixel layers.
	/// </summary>
	private Nevron.UI.WinForm.Controls.NUIPanel pnlDEM;

	private System.Windows.Forms.Label lblMax;

	private CaptionTextBox txtMax;

	private System.Windows.Forms.Label lblMin;

	private CaptionTextBox txtMin;

	/// <summary>
	/// Sets localized texts, builds the two fill-from-layer toolbars, the ramp position marker, the
	/// section menu and the histogram chart, then wires the events. Layout that depends on the
	/// layer kind is done later in LoadSettings.
	/// </summary>
	public LayerWizard()
	{
		isFixedAttribute = false;
		formMain = AppContext.MainForm;
		InitializeComponent();
		lblPosition.Text = null;
		((System.Windows.Forms.Control)btnClose).Text = Localizer2.GetLocalizedString("168");
		lblRenderExp.Text = Localizer2.GetLocalizedString("108") + AppConstants.ColonSeparator();
		// French uses a fixed label here instead of the localized text.
		if (Localizer2.GetLanguage() == Localizer2.Languages.French)
		{
			lblSections.Text = "Classes";
		}
		else
		{
			lblSections.Text = Localizer2.GetLocalizedString("1687") + AppConstants.ColonSeparator();
		}
		lblColorRamp.Text = Localizer2.GetLocalizedString("8580");
		lblHeader.Text = Localizer2.GetLocalizedString("8622");
		((System.Windows.Forms.Control)chkRandomColor).Text = Localizer2.GetLocalizedString("8623");
		Text = Localizer2.GetLocalizedString("8610");
		lblHeader.BackColor = System.Drawing.Color.Transparent;
		lblGrid.Text = Localizer2.GetLocalizedString("8619") + AppConstants.ColonSeparator();
		lblMin.Text = Localizer2.GetLocalizedString("4733") + AppConstants.ColonSeparator();
		lblMax.Text = Localizer2.GetLocalizedString("4732") + AppConstants.ColonSeparator();
		cmbAttribute.Caption(Localizer2.GetLocalizedString("8581"));
		cmbAttribute.IsActive(false);
		lblGrid.Location = lblRenderExp.Location;
		// The pixel zone count shares the row of the section count and lines up with the attribute
		// box, since only one of the two is shown at a time.
		numGrid.Location = new System.Drawing.Point(cmbAttribute.Location.X, numSections.Location.Y);
		numGrid.Minimum = new decimal(2);
		numGrid.Maximum = new decimal(255);
		numGrid.Value = new decimal(108);
		cmbAttribute.SetMaxVisibleRows(16);
		noFeaturesFormat = Localizer2.GetLocalizedString("1883");
		// Example: a localized text ending in a period loses that period, so the final format
		// reads as the text inside parentheses.
		if (!string.IsNullOrEmpty(noFeaturesFormat) && char.IsPunctuation(noFeaturesFormat[noFeaturesFormat.Length - 1]))
		{
			noFeaturesFormat = noFeaturesFormat.Substring(0, noFeaturesFormat.Length - 1);
		}
		noFeaturesFormat = "(" + noFeaturesFormat + ")";
		lblError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
		AppHelpers.ConfigureDialog(this, btnCreate, btnClose, FormMain.ArrangeForm);
		pnlDEM.Border.Style = (Nevron.UI.BorderStyle3D)1;
		((System.Windows.Forms.Control)txtMin).KeyPress += new System.Windows.Forms.KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
		((System.Windows.Forms.Control)txtMax).KeyPress += new System.Windows.Forms.KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
		// Each toolbar holds one command that copies the layer's own minimum or maximum height
		// into the box beside it; both sit 6 pixels right of txtMin and are centered vertically on
		// their own box.
		StyledToolbar toolbar = new StyledToolbar();
		Nevron.UI.WinForm.Controls.NCommand command = new Nevron.UI.WinForm.Controls.NCommand();
		command.Properties.Text = Localizer2.GetLocalizedString("462");
		command.Properties.Style = (Nevron.UI.WinForm.Controls.CommandStyle)2;
		command.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(SetMinFromLayer);
		((Nevron.UI.WinForm.Controls.NCommandParent)toolbar).Commands.Add(command);
		((System.Windows.Forms.Control)pnlDEM).Controls.Add((System.Windows.Forms.Control)toolbar);
		((System.Windows.Forms.Control)toolbar).Location = new System.Drawing.Point(((System.Windows.Forms.Control)txtMin).Bounds.Right + 6, ((System.Windows.Forms.Control)txtMin).Location.Y - (((System.Windows.Forms.Control)toolbar).Height - ((System.Windows.Forms.Control)txtMin).Height) / 2);
		toolbar = new StyledToolbar();
		command = new Nevron.UI.WinForm.Controls.NCommand();
		command.Properties.Text = Localizer2.GetLocalizedString("462");
		command.Properties.Style = (Nevron.UI.WinForm.Controls.CommandStyle)2;
		command.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(SetMaxFromLayer);
		((Nevron.UI.WinForm.Controls.NCommandParent)toolbar).Commands.Add(command);
		((System.Windows.Forms.Control)pnlDEM).Controls.Add((System.Windows.Forms.Control)toolbar);
		((System.Windows.Forms.Control)toolbar).Location = new System.Drawing.Point(((System.Windows.Forms.Control)txtMin).Bounds.Right + 6, ((System.Windows.Forms.Control)txtMax).Location.Y - (((System.Windows.Forms.Control)toolbar).Height - ((System.Windows.Forms.Control)txtMin).Height) / 2);
		lblPosition.BringToFront();
		ramp.MouseLeave += new System.EventHandler(ramp_MouseLeave);
		ramp.SetRampClickHandler(new ColorRamp.RampClickDelegate(Ramp_Click));
		// The marker is an 8 by 6 bitmap with an arrow drawn into its top three rows, placed just
		// under the ramp; lblPosition sits below it and follows its visibility and location
		// through the two handlers.
		positionMarker = new System.Windows.Forms.PictureBox();
		positionMarker.Location = new System.Drawing.Point(88, ramp.Bounds.Bottom);
		positionMarker.Size = new System.Drawing.Size(8, 6);
		positionMarker.BackColor = System.Drawing.Color.Transparent;
		positionMarker.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
		lblPosition.Parent.Controls.Add(positionMarker);
		positionMarker.Visible = false;
		lblPosition.Visible = true;
		positionMarker.BackgroundImage = new System.Drawing.Bitmap(8, 6);
		lblPosition.Location = new System.Drawing.Point(88, positionMarker.Bounds.Bottom);
		Nevron.UI.WinForm.Controls.NUIRenderer.DrawArrow(System.Drawing.Graphics.FromImage(positionMarker.BackgroundImage), new System.Drawing.Rectangle(0, 0, 8, 3), (Nevron.UI.Direction)4, Nevron.UI.WinForm.Controls.NUIManager.Palette.Border, true);
		positionMarker.LocationChanged += new System.EventHandler(positionMarker_LocationChanged);
		positionMarker.VisibleChanged += new System.EventHandler(positionMarker_VisibleChanged);
		ramp.PositionMarker = positionMarker;
		// The section menu holds three threshold modes that exclude each other, a FormRange entry
		// in its own group and the rounding toggle.
		optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("8624");
		optionsPopupCommand.Checked = true;
		optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(optionsPopupCommand_Click);
		btnSections.Commands.Add(optionsPopupCommand);
		pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
		pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("8625");
		pageCommandOne.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(pageCommandOne_Click);
		btnSections.Commands.Add(pageCommandOne);
		pageCommandTwo = new Nevron.UI.WinForm.Controls.NCommand();
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("8626");
		pageCommandTwo.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(pageCommandTwo_Click);
		btnSections.Commands.Add(pageCommandTwo);
		pageCommandThree = new Nevron.UI.WinForm.Controls.NCommand();
		pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("2145") + "...";
		pageCommandThree.Properties.BeginGroup = true;
		pageCommandThree.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(pageCommandThree_Click);
		btnSections.Commands.Add(pageCommandThree);
		editShapeCommand = new Nevron.UI.WinForm.Controls.NCommand();
		editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("1068");
		// Rounding starts from the static field, so it matches the choice made in the last wizard.
		editShapeCommand.Checked = roundValues;
		editShapeCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(editShapeCommand_Click);
		btnSections.Commands.Add(editShapeCommand);
		btnSections.SetArrowWidth(((System.Windows.Forms.Control)btnSections).Width);
		btnRamp.SetArrowWidth(((System.Windows.Forms.Control)btnRamp).Width);
		btnRamp.Mode = (Nevron.UI.WinForm.Controls.OptionButtonMode)0;
		btnRamp.SetUseArrowGlyph(true);
		// The chart is added in code, 28 pixels left of the attribute box; DrawHistogram later
		// moves it so the plot area itself starts at the box.
		histogramChart = new Gigasoft.ProEssentials.Pesgo();
		((System.Windows.Forms.Control)histogramChart).Location = new System.Drawing.Point(cmbAttribute.Location.X - 28, ((System.Windows.Forms.Control)pnlHeader).Location.Y - 2);
		Controls.Add((System.Windows.Forms.Control)histogramChart);
		numSections.Minimum = decimal.One;
		numSections.Maximum = new decimal(255);
		numSections.Value = new decimal(5);
		grid.Columns.Add("col0", "col0");
		AppHelpers.StyleGridWithHeader(grid, 22);
		// The single threshold column is 18 pixels narrower than the grid, leaving room for the
		// vertical scroll bar.
		grid.Columns[0].Width = grid.Width - 18;
		grid.RowHeadersVisible = false;
		grid.ColumnHeadersVisible = false;
		grid.AllowUserToResizeColumns = false;
		grid.AllowUserToResizeRows = false;
		grid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		grid.GridColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Border;
		// Editable so thresholds can be typed; the begin and end edit handlers keep them rising.
		grid.ReadOnly = false;
		grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		grid.MultiSelect = false;
		cmbAttribute.SelectedIndexChanged(new System.EventHandler(cmbAttribute_SelectedIndexChanged));
		btnRamp.ArrowClick += new System.EventHandler(btnRamp_ArrowClick);
		((System.Windows.Forms.Control)btnCreate).Click += new System.EventHandler(btnCreate_Click);
		((System.Windows.Forms.Control)btnClose).Click += new System.EventHandler(btnClose_Click);
		numSections.ValueChanged += new System.EventHandler(numSections_ValueChanged);
		numSections.KeyUp += new System.Windows.Forms.KeyEventHandler(numSections_KeyUp);
		grid.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(grid_CellBeginEdit);
		grid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(grid_CellEndEdit);
		// The separator is a 3 pixel wide vertical line at the grid's left edge, brought in front
		// of the grid.
		separatorLine = new SeparatorLine();
		separatorLine.BackColor = System.Drawing.Color.Transparent;
		separatorLine.SetDrawShadow(false);
		separatorLine.SetPadding(0);
		separatorLine.SetDashStyle(System.Drawing.Drawing2D.DashStyle.Solid);
		separatorLine.SetThickness(1);
		separatorLine.Location = new System.Drawing.Point(((System.Windows.Forms.Control)pnlHeader).Location.X, grid.Location.Y);
		separatorLine.SetOrientation(ToggleState.Value1);
		separatorLine.Size = new System.Drawing.Size(3, grid.Height);
		Controls.Add(separatorLine);
		separatorLine.BringToFront();
		((System.Windows.Forms.Control)btnSections).BringToFront();
		AppHelpers.ResizeCheckAndRadioButtons(this);
		AppHelpers.ResizeCheckAndRadioButtons(pnlDEM);
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		grid.BackgroundColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		// Ramp changes only redraw the histogram colors; thresholds are left as they are.
		ramp.SetRampChangedHandler(new ColorRamp.RampChangedDelegate(Ramp_Changed));
	}

	/// <summary>
	/// Flips rounding, stores it for later wizards, and recomputes thresholds because RoundInterval
	/// reads this command's state.
	/// </summary>
	private void editShapeCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		editShapeCommand.Checked = !editShapeCommand.Checked;
		roundValues = editShapeCommand.Checked;
		RecalculateAndRefresh();
	}

	/// <summary>
	/// Clicking the ramp itself opens the same picker as its arrow button.
	/// </summary>
	private void Ramp_Click(object sender, System.EventArgs e)
	{
		btnRamp_ArrowClick(null, null);
	}

	private void positionMarker_VisibleChanged(object sender, System.EventArgs e)
	{
		lblPosition.Visible = positionMarker.Visible;
	}

	/// <summary>
	/// Centers lblPosition under the marker's middle; a string Tag on the marker becomes the label
	/// text.
	/// </summary>
	private void positionMarker_LocationChanged(object sender, System.EventArgs e)
	{
		if (positionMarker.Tag is string)
		{
			lblPosition.Text = (string)positionMarker.Tag;
		}
		lblPosition.Location = new System.Drawing.Point(positionMarker.Location.X + positionMarker.Width / 2 - lblPosition.Width / 2, lblPosition.Location.Y);
	}

	private void ramp_MouseLeave(object sender, System.EventArgs e)
	{
		positionMarker.Visible = false;
	}

	public void SetTitle(string title)
	{
		Text = title;
	}

	/// <summary>
	/// Entry point before the form is shown: binds the layer, lays out the section controls
	/// relative to lblSections, then fills the controls from the settings. For a fixed attribute it
	/// selects the only item and applies a function range when one exists.
	/// </summary>
	public void LoadSettings(LayerSettings settings)
	{
		layerSettings = settings;
		IsApplied = false;
		if (settings.IsVector)
		{
			// Only vector settings look up vectorLayer; for others it keeps any earlier value or
			// null.
			vectorLayer = (TatukGIS.NDK.TGIS_LayerVector)(object)formMain.ViewerWnd.Get(settings.LayerName);
		}
		((System.Windows.Forms.Control)pnlDEM).Visible = settings.IsPixelLayer;
		// Layout: the attribute box ends 12 pixels before lblSections and the ramp ends 10 past
		// it; the section button, header and grid are then right-aligned with the ramp button,
		// with the header filling the space left of the button.
		int sectionsLeft = lblSections.Location.X;
		cmbAttribute.Width = sectionsLeft - 12 - cmbAttribute.Location.X;
		ramp.Width = sectionsLeft + 10 - ramp.Location.X;
		ramp.AlignArrowButton(btnRamp, numSections.Right);
		((System.Windows.Forms.Control)btnRamp).BringToFront();
		((System.Windows.Forms.Control)btnSections).Location = new System.Drawing.Point(((System.Windows.Forms.Control)btnRamp).Location.X, ((System.Windows.Forms.Control)btnSections).Location.Y);
		((System.Windows.Forms.Control)pnlHeader).Location = new System.Drawing.Point(((System.Windows.Forms.Control)btnSections).Location.X - ((System.Windows.Forms.Control)pnlHeader).Width + 1, ((System.Windows.Forms.Control)pnlHeader).Location.Y);
		((System.Windows.Forms.Control)btnSections).Height = ((System.Windows.Forms.Control)pnlHeader).Height;
		((System.Windows.Forms.Control)btnSections).Width = ((System.Windows.Forms.Control)btnRamp).Width;
		((System.Windows.Forms.Control)btnSections).Location = new System.Drawing.Point(((System.Windows.Forms.Control)btnRamp).Bounds.Right - ((System.Windows.Forms.Control)btnSections).Width, ((System.Windows.Forms.Control)pnlHeader).Location.Y);
		((System.Windows.Forms.Control)pnlHeader).Location = new System.Drawing.Point(((System.Windows.Forms.Control)btnSections).Location.X + 1 - ((System.Windows.Forms.Control)pnlHeader).Width, ((System.Windows.Forms.Control)pnlHeader).Location.Y);
		((System.Windows.Forms.Control)pnlHeader).Width = ((System.Windows.Forms.Control)btnSections).Location.X + 1 - ((System.Windows.Forms.Control)pnlHeader).Location.X;
		grid.Width = ((System.Windows.Forms.Control)btnSections).Bounds.Right - ((System.Windows.Forms.Control)pnlHeader).Location.X;
		grid.Location = new System.Drawing.Point(((System.Windows.Forms.Control)pnlHeader).Location.X, ((System.Windows.Forms.Control)pnlHeader).Bounds.Bottom);
		((System.Windows.Forms.Control)histogramChart).Size = new System.Drawing.Size(((System.Windows.Forms.Control)pnlHeader).Location.X + 22 - ((System.Windows.Forms.Control)histogramChart).Location.X, ((System.Windows.Forms.Control)btnClose).Location.Y - ((System.Windows.Forms.Control)histogramChart).Location.Y - 3);
		// Runs with isUpdating set, so the attribute handler recomputes only once at its end.
		InitializeFromSettings();
		if (isFixedAttribute)
		{
			// A fixed attribute list holds one item, so index 0 is that expression.
			if (cmbAttribute.SelectedIndex() < 0)
			{
				cmbAttribute.SelectedIndex(0);
			}
			ApplyFunctionRange();
		}
		lblColorRamp.Location = new System.Drawing.Point(lblColorRamp.Location.X, ((System.Windows.Forms.Control)btnRamp).Location.Y + (((System.Windows.Forms.Control)btnRamp).Height - lblColorRamp.Height) / 2);
	}

	/// <summary>
	/// Copies the pixel layer's own minimum height into the box; ValidateRange checks it only on
	/// apply.
	/// </summary>
	private void SetMinFromLayer(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		TatukGIS.NDK.TGIS_LayerPixel pixelLayer = (TatukGIS.NDK.TGIS_LayerPixel)(object)formMain.ViewerWnd.Get(layerSettings.LayerName);
		((System.Windows.Forms.Control)txtMin).Text = pixelLayer.MinHeight.ToString();
	}

	/// <summary>
	/// Same as SetMinFromLayer for the maximum height.
	/// </summary>
	private void SetMaxFromLayer(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		TatukGIS.NDK.TGIS_LayerPixel pixelLayer = (TatukGIS.NDK.TGIS_LayerPixel)(object)formMain.ViewerWnd.Get(layerSettings.LayerName);
		((System.Windows.Forms.Control)txtMax).Text = pixelLayer.MaxHeight.ToString();
	}

	/// <summary>
	/// Redraws the histogram with the new colors without recomputing thresholds.
	/// </summary>
	private void Ramp_Changed(object sender, System.EventArgs e)
	{
		RefreshChart(false);
	}

	/// <summary>
	/// Saves the value before editing so a rejected edit can restore it; an empty cell counts as 0.
	/// </summary>
	private void grid_CellBeginEdit(object sender, System.Windows.Forms.DataGridViewCellCancelEventArgs e)
	{
		if (grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == null)
		{
			previousCellValue = 0.0;
		}
		else
		{
			previousCellValue = AppHelpers.ToDoubleOrZero(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
		}
	}

	/// <summary>
	/// Keeps thresholds strictly rising. A value that is not a number, is not above the row above,
	/// or is not below the row below is replaced by the saved old value. Example: with rows 10, 20
	/// and 30, setting the middle row to 35 reverts it to 20, while 25 is kept and the chart
	/// redraws its bins without recomputing thresholds.
	/// </summary>
	private void grid_CellEndEdit(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
	{
		try
		{
			if (!TryGetDouble(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value, out var newValue))
			{
				grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = previousCellValue;
				return;
			}
			// An unchanged value skips the redraw.
			if (newValue == previousCellValue)
			{
				return;
			}
			if (e.RowIndex > 0)
			{
				// A row above that is empty or not numeric also rejects the edit.
				if (!TryGetDouble(grid.Rows[e.RowIndex - 1].Cells[e.ColumnIndex].Value, out var previousRowValue) || newValue <= previousRowValue)
				{
					grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = previousCellValue;
					return;
				}
			}
			int nextRow = e.RowIndex + 1;
			// The last row has no upper neighbour, so only the row above limits it.
			if (nextRow < grid.Rows.Count && (!TryGetDouble(grid.Rows[nextRow].Cells[e.ColumnIndex].Value, out var nextRowValue) || newValue >= nextRowValue))
			{
				grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = previousCellValue;
				return;
			}
		}
		catch
		{
			// Any failure while checking restores the old value.
			grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = previousCellValue;
			return;
		}
		RefreshChart(false);
	}

	private bool TryGetDouble(object value, out double result)
	{
		result = 0.0;
		try
		{
			if (value == null)
			{
				return false;
			}
			result = System.Convert.ToDouble(value);
			return true;
		}
		catch
		{
			result = 0.0;
			return false;
		}
	}

	/// <summary>
	/// In binary-split mode one step up or down doubles or halves the last count, limited to 2 and
	/// 128. Example: with a last count of 8, stepping to 9 gives 16 and stepping to 7 gives 4.
	/// </summary>
	private void numSections_ValueChanged(object sender, System.EventArgs e)
	{
		// Changes made by code only record the new count as the base for the next step.
		if (isUpdating)
		{
			lastSectionCount = (int)numSections.Value;
			return;
		}
		int sectionCount = (int)numSections.Value;
		if (pageCommandTwo.Checked)
		{
			if (sectionCount > lastSectionCount)
			{
				sectionCount = lastSectionCount * 2;
				if (sectionCount > 128)
				{
					sectionCount = 128;
				}
			}
			else if (sectionCount < lastSectionCount)
			{
				sectionCount = lastSectionCount / 2;
				if (sectionCount < 2)
				{
					sectionCount = 2;
				}
			}
			// Setting Value re-enters this handler, which then only records the count because
			// isUpdating is set.
			isUpdating = true;
			numSections.Value = sectionCount;
			isUpdating = false;
		}
		lastSectionCount = sectionCount;
		RecalculateAndRefresh();
	}

	/// <summary>
	/// Each key release recomputes from numSections' current Value, so counts typed into the box
	/// also take effect.
	/// </summary>
	private void numSections_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		if (!isUpdating)
		{
			RecalculateAndRefresh();
		}
	}

	/// <summary>
	/// Switching to quantiles. When leaving binary-split mode its count is kept in pageCommandOne's
	/// Tag, and the count from before that mode, kept in pageCommandTwo's Tag, is restored. While
	/// isUpdating is set only the check marks change.
	/// </summary>
	private void pageCommandOne_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		if (pageCommandTwo.Checked)
		{
			pageCommandOne.Properties.Tag = numSections.Value;
		}
		pageCommandOne.Checked = true;
		optionsPopupCommand.Checked = false;
		pageCommandTwo.Checked = false;
		// FormRange belongs to equal intervals only.
		pageCommandThree.Enabled = false;
		if (!isUpdating)
		{
			RestoreSectionCountFromTag();
			RecalculateAndRefresh();
		}
	}

	/// <summary>
	/// Equal-interval mode; it uses the same count handover as pageCommandOne_Click and enables the
	/// FormRange entry.
	/// </summary>
	private void optionsPopupCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		if (pageCommandTwo.Checked)
		{
			pageCommandOne.Properties.Tag = numSections.Value;
		}
		optionsPopupCommand.Checked = true;
		pageCommandOne.Checked = false;
		pageCommandTwo.Checked = false;
		pageCommandThree.Enabled = true;
		if (!isUpdating)
		{
			RestoreSectionCountFromTag();
			RecalculateAndRefresh();
		}
	}

	/// <summary>
	/// Restores the count saved in pageCommandTwo's Tag when binary-split mode was entered; a
	/// converted value of 1 or less leaves numSections alone.
	/// </summary>
	private void RestoreSectionCountFromTag()
	{
		int sectionCount = AppHelpers.ToIntOrZero(pageCommandTwo.Properties.Tag);
		if (sectionCount > 1)
		{
			isUpdating = true;
			numSections.Value = sectionCount;
			isUpdating = false;
		}
	}

	/// <summary>
	/// Opens FormRange with the column's tracker and the current count. A changed count is pushed
	/// into numSections, whose change handler recomputes; an unchanged one recomputes here. Pixel
	/// layers return at once, and errors are shown in a dialog.
	/// </summary>
	private void pageCommandThree_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		try
		{
			if (layerSettings.IsPixelLayer)
			{
				return;
			}
			FormRange formRange = new FormRange(((ColumnInfo2)cmbAttribute.items.GetItem(cmbAttribute.SelectedIndex()).Value).tracker);
			int sectionCount = (int)numSections.Value;
			formRange.SectionCount = sectionCount;
			if (formRange.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				if (sectionCount != formRange.SectionCount)
				{
					numSections.Value = formRange.SectionCount;
				}
				else
				{
					RecalculateAndRefresh();
				}
			}
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Entering binary-split mode saves the current count in its own Tag and restores the count
	/// last used in this mode from pageCommandOne's Tag when that is above 1. Under isUpdating the
	/// change handler records that count without doubling it.
	/// </summary>
	private void pageCommandTwo_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		pageCommandOne.Checked = false;
		optionsPopupCommand.Checked = false;
		pageCommandTwo.Checked = true;
		pageCommandThree.Enabled = false;
		if (!isUpdating)
		{
			pageCommandTwo.Properties.Tag = numSections.Value;
			int sectionCount = AppHelpers.ToIntOrZero(pageCommandOne.Properties.Tag);
			if (sectionCount > 1)
			{
				isUpdating = true;
				numSections.Value = sectionCount;
				isUpdating = false;
			}
			RecalculateAndRefresh();
		}
	}

	/// <summary>
	/// Closing without applying leaves IsApplied false for the caller.
	/// </summary>
	private void btnClose_Click(object sender, System.EventArgs e)
	{
		IsApplied = false;
		Close();
	}

	/// <summary>
	/// Checks that both boxes are filled and that max is above min, then stores both heights in
	/// layerSettings; each failure shows a message and focuses the box concerned.
	/// </summary>
	private bool ValidateRange()
	{
		if (string.IsNullOrEmpty(((System.Windows.Forms.Control)txtMin).Text))
		{
			AppHelpers.ShowInvalidInputMessage(lblMin.Text, txtMin);
			return false;
		}
		double minValue = AppHelpers.ParseDoubleOrZero(((System.Windows.Forms.Control)txtMin).Text);
		if (string.IsNullOrEmpty(((System.Windows.Forms.Control)txtMax).Text))
		{
			AppHelpers.ShowInvalidInputMessage(lblMax.Text, txtMax);
			return false;
		}
		double maxValue = AppHelpers.ParseDoubleOrZero(((System.Windows.Forms.Control)txtMax).Text);
		// Equal values are rejected too: min 5 with max 5 fails.
		if (maxValue <= minValue)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("99"), ((System.Windows.Forms.Control)txtMax).Text), System.Windows.Forms.MessageBoxIcon.Hand);
			((System.Windows.Forms.Control)txtMax).Focus();
			((System.Windows.Forms.TextBoxBase)txtMax).SelectAll();
			return false;
		}
		layerSettings.MaxHeight = maxValue;
		layerSettings.MinHeight = minValue;
		return true;
	}

	/// <summary>
	/// First stores the wizard state in formMain.LayerWizardSettings under the layer name, creating
	/// the entry on first apply, then builds zones or sections and closes. A failed range check
	/// returns before Close, so the dialog stays open.
	/// </summary>
	private void btnCreate_Click(object sender, System.EventArgs e)
	{
		if (!formMain.LayerWizardSettings.ContainsKey(layerSettings.LayerName))
		{
			formMain.LayerWizardSettings.Add(layerSettings.LayerName, new ColumnInfo3());
		}
		// The entry is known to exist here, since it was added just above when missing.
		formMain.LayerWizardSettings.TryGetValue(layerSettings.LayerName, out var savedSettings);
		savedSettings.ColorRamp = ramp.GetColorRamp();
		if (layerSettings.IsVector)
		{
			if (cmbAttribute.SelectedIndex() >= 0)
			{
				savedSettings.Title = cmbAttribute.Text;
			}
			else
			{
				savedSettings.Title = string.Empty;
			}
			// Index holds the section count for vector layers and the zone count for others.
			savedSettings.Index = (int)numSections.Value;
			if (savedSettings.Items.Count > 0)
			{
				savedSettings.Items.Clear();
			}
			// Threshold cells are saved as they stand, empty ones included.
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				savedSettings.Items.Add(grid.Rows[i].Cells[0].Value);
			}
			// The checked mode is stored as LineStyle Value0, Value1 or Value2, which
			// RestoreSavedSettings maps back to the commands.
			if (optionsPopupCommand.Checked)
			{
				savedSettings.Style = LineStyle.Value0;
			}
			else if (pageCommandOne.Checked)
			{
				savedSettings.Style = LineStyle.Value1;
			}
			else if (pageCommandTwo.Checked)
			{
				savedSettings.Style = LineStyle.Value2;
			}
		}
		else
		{
			savedSettings.Index = (int)numGrid.Value;
		}
		// Pixel layers are checked before vector ones, so a pixel setting never builds vector
		// sections.
		if (layerSettings.IsPixelLayer)
		{
			if (!ValidateRange())
			{
				return;
			}
			ApplyPixelZones();
		}
		else if (layerSettings.IsVector)
		{
			layerSettings.DefaultSection.Visible = true;
			if (cmbAttribute.SelectedIndex() >= 0)
			{
				ColumnInfo2 column = (ColumnInfo2)cmbAttribute.items.GetItem(cmbAttribute.SelectedIndex()).Value;
				// Non-value-type columns, which LoadAttributes limits to strings, get one section
				// per distinct value; value types get boolean or threshold sections.
				if (!column.GetValueType().IsValueType)
				{
					BuildUniqueValueSections(column);
					IsApplied = true;
				}
				else if (column.GetValueType().IsValueType)
				{
					if (column.FieldType == TatukGIS.NDK.TGIS_FieldType.Boolean)
					{
						BuildBooleanSections(column);
					}
					else
					{
						BuildNumericSections(column);
					}
					// A polygon layer with a clear default brush, or a line layer with a clear
					// pen, would draw its sections without color, so every section is switched to
					// solid.
					if (layerSettings.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon && layerSettings.DefaultSection.Area.Pattern == TatukGIS.NDK.TGIS_BrushStyle.Clear)
					{
						for (int j = 0; j < layerSettings.SectionStyles.Count; j++)
						{
							layerSettings.SectionStyles[j].Area.Pattern = TatukGIS.NDK.TGIS_BrushStyle.Solid;
						}
					}
					else if (layerSettings.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Arc && layerSettings.DefaultSection.Line.Style == TatukGIS.NDK.TGIS_PenStyle.Clear)
					{
						for (int j = 0; j < layerSettings.SectionStyles.Count; j++)
						{
							layerSettings.SectionStyles[j].Line.Style = TatukGIS.NDK.TGIS_PenStyle.Solid;
						}
					}
					// The layer caption gains the attribute name in sentence case.
					SetLegendName(layerSettings, cmbAttribute.Text);
					layerSettings.NeedsRefresh = true;
					IsApplied = true;
				}
			}
		}
		Close();
	}

	/// <summary>
	/// Replaces all sections with two, queries "= True" and "= False", each with its own legend and
	/// one of two colors taken from the ramp.
	/// </summary>
	private void BuildBooleanSections(ColumnInfo2 column)
	{
		System.Drawing.Color[] colors = ramp.GetColorRamp().GetColors(2);
		string fieldName = column.name;
		layerSettings.SectionStyles.Clear();
		StyleSection section = new StyleSection(layerSettings.DefaultSection, layerSettings.ShapeType);
		section.IsRendered = false;
		section.HasZones = false;
		section.Query = $"{fieldName} = True";
		section.Legend = $"{fieldName}: True";
		ApplySectionColor(section, colors[0]);
		layerSettings.SectionStyles.Add(section);
		section = new StyleSection(layerSettings.DefaultSection, layerSettings.ShapeType);
		section.IsRendered = false;
		section.HasZones = false;
		section.Query = $"{fieldName} = False";
		section.Legend = $"{fieldName}: False";
		ApplySectionColor(section, colors[1]);
		layerSettings.SectionStyles.Add(section);
	}

	/// <summary>
	/// Turns the leading non-empty thresholds into one section below the first, one per consecutive
	/// pair, and one at or above the last, so n thresholds give n+1 sections and n+1 ramp colors.
	/// Example: thresholds 10 and 20 on field F give "F &lt; 10", "F &gt;= 10 AND F &lt; 20" and "F
	/// &gt;= 20".
	/// </summary>
	private void BuildNumericSections(ColumnInfo2 column)
	{
		int colorCount = grid.Rows.Count + 1;
		int i;
		// Counts thresholds up to the first empty cell; any rows after it are ignored.
		for (i = 0; i < grid.Rows.Count && grid.Rows[i].Cells[0].Value != null; i++)
		{
		}
		colorCount = i + 1;
		System.Drawing.Color[] colors = ramp.GetColorRamp().GetColors(colorCount);
		string fieldName = column.name;
		// The column's raw format text, with a leading space, is appended to each legend.
		string units = column.GetRawFormat();
		if (!string.IsNullOrEmpty(units))
		{
			units = " " + units;
		}
		double upperValue = 0.0;
		layerSettings.SectionStyles.Clear();
		PCSWMM.LyrProp.TField field = PCSWMM.LyrProp.TField.FindField(vectorLayer, fieldName);
		string depthFilter = null;
		bool is2DCells = false;
		// Only on the 2D cells layer with 2D results: WSE sections also require Depth > 0 and
		// MaxWSE sections require MaxDepth > 0.
		if (formMain.IsSwmmEngine() && formMain.GetModelOptions().Has2DResults && AppHelpers.EqualsIgnoreCaseTrimmed(layerSettings.LayerName, "2D cells"))
		{
			is2DCells = true;
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "WSE"))
			{
				depthFilter = " AND Depth > 0";
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "MaxWSE"))
			{
				depthFilter = " AND MaxDepth > 0";
			}
		}
		string lowerText = null;
		for (i = 0; i < grid.Rows.Count && grid.Rows[i].Cells[0].Value != null; i++)
		{
			StyleSection section = new StyleSection(layerSettings.DefaultSection, layerSettings.ShapeType);
			section.IsRendered = false;
			section.HasZones = false;
			if (i == 0)
			{
				upperValue = AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[0].Value);
				// When the field can format the value, its text replaces the raw number in the
				// legend.
				if (field != null && field.FormatCurrency(upperValue, out lowerText))
				{
					section.Legend = $"< {lowerText}{units}";
				}
				else
				{
					section.Legend = $"< {upperValue}{units}";
				}
				section.Query = $"{fieldName} < {upperValue}";
				// On 2D cells, the first section of Depth, MaxDepth or MaxVelocit also requires
				// the field to be above 0, so zero values fall outside every section.
				if (is2DCells)
				{
					if (depthFilter != null)
					{
						section.Query += depthFilter;
					}
					else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Depth") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "MaxDepth") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "MaxVelocit"))
					{
						section.Query = $"{fieldName} > 0 AND " + section.Query;
					}
				}
			}
			else
			{
				double lowerValue = AppHelpers.ToDoubleOrZero(grid.Rows[i - 1].Cells[0].Value);
				upperValue = AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[0].Value);
				section.Query = $"{fieldName} >= {lowerValue} AND {fieldName} < {upperValue}";
				string upperText;
				if (field != null && field.FormatCurrency(upperValue, out upperText) && field.FormatCurrency(lowerValue, out lowerText))
				{
					section.Legend = $"{lowerText} - {upperText}{units}";
				}
				else
				{
					section.Legend = $"{lowerValue} - {upperValue}{units}";
				}
				if (depthFilter != null)
				{
					section.Query += depthFilter;
				}
			}
			ApplySectionColor(section, colors[i]);
			layerSettings.SectionStyles.Add(section);
		}
		// With no thresholds the loop does not run, upperValue stays 0, and only one section, "F
		// >= 0", is made with the first color.
		double lastValue = upperValue;
		StyleSection lastSection = new StyleSection(layerSettings.DefaultSection, layerSettings.ShapeType);
		lastSection.IsRendered = false;
		lastSection.HasZones = false;
		lastSection.Query = $"{fieldName} >= {lastValue}";
		if (field != null && field.FormatCurrency(lastValue, out lowerText))
		{
			lastSection.Legend = $">= {lowerText}{units}";
		}
		else
		{
			lastSection.Legend = $">= {lastValue}{units}";
		}
		if (depthFilter != null)
		{
			lastSection.Query += depthFilter;
		}
		// Here i equals the threshold count, which indexes the last of the colorCount colors.
		ApplySectionColor(lastSection, colors[i]);
		layerSettings.SectionStyles.Add(lastSection);
	}

	/// <summary>
	/// Builds the layer caption from a base label chosen by engine and layer index, or from the
	/// layer name, followed by the attribute name in sentence case. The 2D cells layer uses a
	/// localized label instead, and in English its last character is dropped before the attribute
	/// is added.
	/// </summary>
	internal static void SetLegendName(LayerSettings settings, string attributeName)
	{
		FormMain mainForm = AppContext.MainForm;
		string text;
		if (mainForm.IsSwmmEngine() && mainForm.GetModelOptions().Has2DResults && AppHelpers.EqualsIgnoreCaseTrimmed(settings.LayerName, "2D cells"))
		{
			text = Localizer2.GetLocalizedString("790");
			if (string.IsNullOrEmpty(attributeName))
			{
				settings.Caption = text;
				return;
			}
			attributeName = ToSentenceCase(attributeName);
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
			{
				text = text.Substring(0, text.Length - 1);
			}
			settings.Caption = text + " " + attributeName;
			return;
		}
		// Known layer types get their label from engine-specific lists, with one list for captions
		// without an attribute and another for captions with one.
		int layerIndex = mainForm.GetLayerNameIndex(settings.LayerName);
		if (mainForm.IsValidLayerType(layerIndex))
		{
			if (mainForm.IsEpanetEngine())
			{
				if (string.IsNullOrEmpty(attributeName))
				{
					settings.Caption = ModelConstants.OutletLabelList()[layerIndex];
				}
				else
				{
					settings.Caption = ModelConstants.InletLabelList()[layerIndex];
				}
			}
			else if (string.IsNullOrEmpty(attributeName))
			{
				settings.Caption = AppConstants.ToolbarLabels()[layerIndex];
			}
			else
			{
				settings.Caption = AppConstants.DisplayLabels()[layerIndex];
			}
		}
		else
		{
			settings.Caption = settings.LayerName;
		}
		if (!string.IsNullOrEmpty(attributeName))
		{
			attributeName = ToSentenceCase(attributeName);
			settings.Caption = settings.Caption + " " + attributeName;
		}
	}

	/// <summary>
	/// Splits on spaces, dropping empty parts, and lowercases every word that holds a lowercase
	/// letter; words without one, such as all-capital names or numbers, stay as they are. Example:
	/// "Max  Depth WSE" becomes "max depth WSE".
	/// </summary>
	internal static string ToSentenceCase(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		char[] separator = new char[1] { ' ' };
		string[] words = value.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
		if (words.Length != 0)
		{
			for (int i = 0; i < words.Length; i++)
			{
				string word = words[i];
				int j;
				// Stops at the first lowercase letter; reaching the end of the word means there is
				// none.
				for (j = 0; j < word.Length && (char.IsPunctuation(word[j]) || !char.IsLower(word[j])); j++)
				{
				}
				if (j < word.Length)
				{
					word = word.ToLower();
				}
				if (i == 0)
				{
					value = word;
				}
				else
				{
					value = value + " " + word;
				}
			}
		}
		return value;
	}

	/// <summary>
	/// Called after ValidateRange succeeds; parses both boxes again as floats and fills the pixel
	/// section with numGrid zones.
	/// </summary>
	private void ApplyPixelZones()
	{
		float minValue = AppHelpers.ParseFloatOrZero(((System.Windows.Forms.Control)txtMin).Text);
		float maxValue = AppHelpers.ParseFloatOrZero(((System.Windows.Forms.Control)txtMax).Text);
		int zoneCount = (int)numGrid.Value;
		FillAltitudeZones(layerSettings.PixelSection, ramp.GetColorRamp(), zoneCount, minValue, maxValue);
		layerSettings.NeedsRefresh = true;
		IsApplied = true;
	}

	/// <summary>
	/// Splits min to max into zoneCount equal zones, each stored as "from,to,R:G:B:A" with
	/// invariant number format. The last zone's upper bound is raised by 0.00001 so the maximum
	/// falls inside. Example: 0 to 100 in 4 zones gives 0-25, 25-50, 50-75 and 75-100.00001.
	/// </summary>
	internal static void FillAltitudeZones(TatukGIS.NDK.TGIS_ParamsSectionPixel pixelSection, ColorRamp2 colorRamp, int zoneCount, double minValue, double maxValue)
	{
		// Zero or negative counts return before the existing zones are cleared.
		if (zoneCount <= 0)
		{
			return;
		}
		// Colors are taken for the requested count before a degenerate range reduces it to one
		// zone.
		System.Drawing.Color[] colors = colorRamp.GetColors(zoneCount);
		double interval = (maxValue - minValue) / (double)zoneCount;
		pixelSection.Pixel.AltitudeMapZones.Clear();
		// A max at or below min yields one zone from min to max plus 0.00001, colored with the
		// first color.
		if (interval <= 0.0)
		{
			zoneCount = 1;
			interval = 1.0;
		}
		string zone;
		double upperLimit = maxValue;
		// Bounds are rounded to 6 decimals, and each upper bound becomes the next lower bound, so
		// zones meet without gaps.
		minValue = System.Math.Round(minValue, 6);
		for (int i = 0; i < zoneCount; i++)
		{
			maxValue = ((i != zoneCount - 1) ? (minValue + interval) : (upperLimit + 1E-05));
			maxValue = System.Math.Round(maxValue, 6);
			string color = $"{colors[i].R}:{colors[i].G}:{colors[i].B}:{colors[i].A}";
			zone = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", minValue, maxValue, color);
			pixelSection.Pixel.AltitudeMapZones.Add(zone);
			minValue = maxValue;
		}
	}

	/// <summary>
	/// Colors every part the shape type includes: the line for arcs, the marker for points and
	/// multipoints, and the area for polygons.
	/// </summary>
	private void ApplySectionColor(StyleSection section, System.Drawing.Color color)
	{
		if (VectorLayerExtensions.HasShapeTypeFlags(layerSettings.ShapeType, TatukGIS.NDK.TGIS_ShapeType.Arc))
		{
			section.Line.Color = ConversionExtensions.ToTatukColor(color);
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(layerSettings.ShapeType, TatukGIS.NDK.TGIS_ShapeType.MultiPoint) || VectorLayerExtensions.HasShapeTypeFlags(layerSettings.ShapeType, TatukGIS.NDK.TGIS_ShapeType.Point))
		{
			section.Marker.Color = ConversionExtensions.ToTatukColor(color);
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(layerSettings.ShapeType, TatukGIS.NDK.TGIS_ShapeType.Polygon))
		{
			section.Area.Color = ConversionExtensions.ToTatukColor(color);
		}
	}

	/// <summary>
	/// Pixel layers show only the ramp, zone count and range panel; vector layers show attribute,
	/// section count, chart, grid and header. The apply button text also differs by kind.
	/// </summary>
	private void UpdateControlVisibility()
	{
		((System.Windows.Forms.Control)histogramChart).Visible = !layerSettings.IsPixelLayer;
		separatorLine.Visible = !layerSettings.IsPixelLayer;
		((System.Windows.Forms.Control)btnSections).Visible = !layerSettings.IsPixelLayer;
		lblRenderExp.Visible = !layerSettings.IsPixelLayer;
		cmbAttribute.Visible = !layerSettings.IsPixelLayer;
		lblSections.Visible = !layerSettings.IsPixelLayer;
		numSections.Visible = !layerSettings.IsPixelLayer;
		((System.Windows.Forms.Control)chkRandomColor).Visible = ((System.Windows.Forms.Control)pnlHeader).Visible = !layerSettings.IsPixelLayer;
		grid.Visible = !layerSettings.IsPixelLayer;
		lblGrid.Visible = layerSettings.IsPixelLayer;
		numGrid.Visible = layerSettings.IsPixelLayer;
		if (layerSettings.IsPixelLayer)
		{
			((System.Windows.Forms.Control)btnCreate).Text = Localizer2.GetLocalizedString("8627");
		}
		else
		{
			((System.Windows.Forms.Control)btnCreate).Text = Localizer2.GetLocalizedString("8628");
		}
	}

	/// <summary>
	/// Fills the controls with isUpdating set so no handler recomputes midway, then restores the
	/// saved state for this layer name or sets the default ramp, and finally runs the attribute
	/// handler once for vector layers. The finally block clears isUpdating even after an error.
	/// </summary>
	private void InitializeFromSettings()
	{
		try
		{
			isUpdating = true;
			UpdateControlVisibility();
			if (layerSettings.IsPixelLayer)
			{
				// The lookup result is discarded; a layer of another type makes the cast throw,
				// and the catch shows that as an error.
				_ = (TatukGIS.NDK.TGIS_LayerPixel)(object)formMain.ViewerWnd.Get(layerSettings.LayerName);
				((System.Windows.Forms.Control)txtMin).Text = layerSettings.MinHeight.ToString();
				((System.Windows.Forms.Control)txtMax).Text = layerSettings.MaxHeight.ToString();
				((System.Windows.Forms.Control)btnCreate).Enabled = true;
				((System.Windows.Forms.Control)btnRamp).Enabled = true;
				ramp.Enabled = true;
				lblColorRamp.Enabled = true;
			}
			else if (layerSettings.IsVector && vectorLayer != null)
			{
				LoadAttributes(vectorLayer);
			}
			if (formMain.LayerWizardSettings.ContainsKey(layerSettings.LayerName))
			{
				RestoreSavedSettings();
			}
			else
			{
				ramp.SetColorRamp(ColorRamp2.CreateDefault());
			}
			isUpdating = false;
			if (layerSettings.IsVector)
			{
				cmbAttribute_SelectedIndexChanged(null, null);
			}
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			isUpdating = false;
		}
	}

	/// <summary>
	/// Runs under isUpdating, so the mode click handlers only set check marks and numSections
	/// changes only record the count; the ramp and the saved threshold cells are then put back.
	/// </summary>
	private void RestoreSavedSettings()
	{
		formMain.LayerWizardSettings.TryGetValue(layerSettings.LayerName, out var savedSettings);
		cmbAttribute.DisplayText(savedSettings.Title);
		numSections.Value = savedSettings.Index;
		if (savedSettings.Style == LineStyle.Value1)
		{
			pageCommandOne_Click(null, null);
		}
		else if (savedSettings.Style == LineStyle.Value0)
		{
			optionsPopupCommand_Click(null, null);
		}
		else if (savedSettings.Style == LineStyle.Value2)
		{
			pageCommandTwo_Click(null, null);
		}
		ramp.SetColorRamp(savedSettings.ColorRamp);
		grid.Rows.Clear();
		if (savedSettings.Items != null && savedSettings.Items.Count > 0)
		{
			// One row is added per saved cell, and each is filled in the saved order.
			grid.Rows.Add(savedSettings.Items.Count);
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				grid.Rows[i].Cells[0].Value = savedSettings.Items[i];
			}
		}
	}

	/// <summary>
	/// Lists the layer's value-type and string columns, each with a fresh tracker built from
	/// caption and field name and told whether the column is a value type.
	/// </summary>
	private void LoadAttributes(TatukGIS.NDK.TGIS_LayerVector layer)
	{
		if (isFixedAttribute)
		{
			return;
		}
		cmbAttribute.items.Clear();
		System.Collections.Generic.List<ColumnInfo2> columns = formMain.GIStable.GetColumns(layer, true, false);
		for (int i = 0; i < columns.Count; i++)
		{
			if (columns[i].GetValueType().IsValueType || columns[i].FieldType == TatukGIS.NDK.TGIS_FieldType.String)
			{
				string fieldName = columns[i].name;
				ListItem item = new ListItem(columns[i]);
				item.SetText(columns[i].caption);
				cmbAttribute.items.Add(item);
				columns[i].tracker = new TimeSeriesTracker(columns[i].caption, fieldName, columns[i].GetValueType().IsValueType);
			}
		}
	}

	/// <summary>
	/// Shows the ramp picker in a popup under the ramp button, as wide as the span from the
	/// attribute box to the button and as tall as the screen space below it less 38 pixels. After
	/// Display returns, the picker's applyRequested and selectedRamp decide whether the ramp
	/// changes; only the colors are redrawn.
	/// </summary>
	private void btnRamp_ArrowClick(object sender, System.EventArgs e)
	{
		try
		{
			if (!MyPopup.CanActivate())
			{
				return;
			}
			System.Drawing.Point point = ((System.Windows.Forms.Control)btnRamp).Location;
			point = ((System.Windows.Forms.Control)btnRamp).PointToScreen(point);
			System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.GetWorkingArea((System.Windows.Forms.Control)btnRamp);
			Nevron.UI.WinForm.Controls.NPopup popup = formMain.CreatePopup(this);
			ColorRampManager colorRampManager = new ColorRampManager(popup, ((System.Windows.Forms.Control)btnRamp).Bounds.Right - cmbAttribute.Location.X, workingArea.Height - point.Y - ((System.Windows.Forms.Control)btnRamp).Height - 38);
			colorRampManager.selectedRamp = ramp.GetColorRamp();
			popup.PlacementTarget = (System.Windows.Forms.Control)btnRamp;
			popup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(((System.Windows.Forms.Control)btnRamp).Width - colorRampManager.Width, -1);
			popup.HostedControl = colorRampManager;
			popup.Rounding = (Nevron.UI.PopupRounding)0;
			popup.Size = new Nevron.GraphicsCore.NSize(colorRampManager.Size.Width, colorRampManager.Size.Height);
			popup.Displayed += new System.EventHandler(Popup_Displayed);
			colorRampManager.Tag = popup;
			popup.Display();
			MyPopup.lastClickTime = System.DateTime.Now;
			((System.ComponentModel.Component)popup).Dispose();
			popup = null;
			// Results are read before the picker is disposed.
			bool applyRequested = colorRampManager.applyRequested;
			ColorRamp2 selectedRamp = colorRampManager.selectedRamp;
			colorRampManager.Dispose();
			colorRampManager = null;
			if (applyRequested)
			{
				ramp.SetColorRamp(selectedRamp);
				ramp.Invalidate();
				RefreshChart(false);
			}
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Lets the picker handle keys once it is on screen.
	/// </summary>
	private void Popup_Displayed(object sender, System.EventArgs e)
	{
		if (((Nevron.UI.WinForm.Controls.NPopup)sender).HostedControl is ColorRampManager colorRampManager)
		{
			colorRampManager.HookKeyDown();
		}
	}

	/// <summary>
	/// Draws random colors out of the list while three or more remain, then appends the last two in
	/// their original order. Example: five colors give three random picks followed by the two left
	/// over.
	/// </summary>
	private System.Drawing.Color[] ShuffleColors(System.Drawing.Color[] colors)
	{
		System.Random random = new System.Random();
		System.Collections.Generic.List<System.Drawing.Color> shuffled = new System.Collections.Generic.List<System.Drawing.Color>();
		System.Collections.Generic.List<System.Drawing.Color> remaining = new System.Collections.Generic.List<System.Drawing.Color>();
		remaining.AddRange(colors);
		while (remaining.Count >= 3)
		{
			int index = random.Next(remaining.Count);
			if (index >= 0 && index < remaining.Count)
			{
				shuffled.Add(remaining[index]);
				remaining.RemoveAt(index);
			}
		}
		shuffled.AddRange(remaining);
		return shuffled.ToArray();
	}

	/// <summary>
	/// One section per distinct string, with query "column = 'value'" and single quotes doubled,
	/// colored from the ramp and shuffled when chkRandomColor is checked. At most 254 value
	/// sections are added; then a copy of the default style with an empty query and a localized
	/// legend is put first and becomes the new DefaultSection.
	/// </summary>
	private void BuildUniqueValueSections(ColumnInfo2 column)
	{
		if (layerSettings == null || column == null)
		{
			return;
		}
		TimeSeriesTracker statistics = column.tracker;
		try
		{
			layerSettings.SectionStyles.Clear();
			int valueCount = statistics.LookupTable.Count;
			// Colors are sampled for at most 255 values.
			if (valueCount > 255)
			{
				valueCount = 255;
			}
			System.Drawing.Color[] colors;
			if (valueCount > 0)
			{
				layerSettings.DefaultSection.IsRendered = false;
				layerSettings.DefaultSection.HasZones = false;
				layerSettings.DefaultSection.Visible = true;
				colors = ramp.GetColorRamp().GetColors(valueCount);
				if (((System.Windows.Forms.CheckBox)chkRandomColor).Checked)
				{
					colors = ShuffleColors(colors);
				}
				valueCount = 0;
				foreach (string key in statistics.LookupTable.Keys)
				{
					System.Drawing.Color color = colors[valueCount++];
					StyleSection section = layerSettings.DefaultSection.CopyStyle();
					// Single quotes are doubled inside the quoted value: it's becomes 'it''s'.
					section.Query = $"{column.name} = '{key.Replace("'", "''")}'";
					section.Legend = $"{key}";
					if (VectorLayerExtensions.HasShapeTypeFlags(layerSettings.ShapeType, TatukGIS.NDK.TGIS_ShapeType.Polygon))
					{
						section.Area.Color = ConversionExtensions.ToTatukColor(color);
						section.Area.ShowLegend = true;
					}
					if (VectorLayerExtensions.HasShapeTypeFlags(layerSettings.ShapeType, TatukGIS.NDK.TGIS_ShapeType.Point))
					{
						section.Marker.Color = ConversionExtensions.ToTatukColor(color);
						section.Marker.ShowLegend = true;
					}
					if (VectorLayerExtensions.HasShapeTypeFlags(layerSettings.ShapeType, TatukGIS.NDK.TGIS_ShapeType.Arc))
					{
						section.Line.Color = ConversionExtensions.ToTatukColor(color);
						section.Line.ShowLegend = true;
					}
					// Stops at 254 so that, with the default section inserted in front, the list
					// holds at most 255.
					if (layerSettings.SectionStyles.Count >= 254)
					{
						break;
					}
					layerSettings.SectionStyles.Add(section);
					// One color per value; running out of colors also ends the loop.
					if (colors != null && valueCount >= colors.Length)
					{
						break;
					}
				}
			}
			// The default section copy gets the base style from the layer settings and matches
			// every shape, as its query is empty.
			StyleSection defaultSection = layerSettings.DefaultSection.CopyStyle();
			LayerProperties.CopyBaseStyle(defaultSection, layerSettings);
			defaultSection.Query = string.Empty;
			defaultSection.Legend = Localizer2.GetLocalizedString("1055");
			layerSettings.SectionStyles.Insert(0, defaultSection);
			if (layerSettings.SectionStyles.Count > 0)
			{
				layerSettings.DefaultSection = layerSettings.SectionStyles[0];
			}
			else
			{
				layerSettings.DefaultSection = null;
			}
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// True shows the count, chart, grid and header for numeric columns; false hides them, and only
	/// then does the random color box show, provided a column is selected. The ramp is enabled
	/// whenever a column is selected.
	/// </summary>
	private void SetNumericControlsEnabled(bool enabled)
	{
		lblSections.Enabled = (numSections.Enabled = (((System.Windows.Forms.Control)btnSections).Enabled = enabled));
		((System.Windows.Forms.Control)histogramChart).Visible = (grid.Visible = (separatorLine.Visible = (((System.Windows.Forms.Control)pnlHeader).Visible = (((System.Windows.Forms.Control)btnSections).Visible = enabled))));
		((System.Windows.Forms.Control)chkRandomColor).Visible = !enabled && cmbAttribute.SelectedIndex() >= 0;
		lblColorRamp.Enabled = (ramp.Enabled = (((System.Windows.Forms.Control)btnRamp).Enabled = cmbAttribute.SelectedIndex() >= 0));
	}

	/// <summary>
	/// With no selection, apply and the numeric controls are disabled. Otherwise the column's
	/// tracker statistics are filled once over every shape of the layer, then thresholds and chart
	/// are recomputed. Boolean columns are fixed at 2 sections with the numeric controls hidden.
	/// </summary>
	private void cmbAttribute_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		if (isUpdating)
		{
			return;
		}
		if (cmbAttribute.SelectedIndex() < 0)
		{
			SetNumericControlsEnabled(false);
			((System.Windows.Forms.Control)btnCreate).Enabled = false;
			lblError.Visible = false;
			return;
		}
		((System.Windows.Forms.Control)btnCreate).Enabled = true;
		ColumnInfo2 column = (ColumnInfo2)cmbAttribute.items.GetItem(cmbAttribute.SelectedIndex()).Value;
		if (column == null)
		{
			return;
		}
		if (column.GetValueType().IsValueType)
		{
			if (column.FieldType == TatukGIS.NDK.TGIS_FieldType.Boolean)
			{
				SetNumericControlsEnabled(false);
				((System.Windows.Forms.Control)chkRandomColor).Visible = false;
				// If this changes the value, numSections_ValueChanged also recomputes before the
				// call below.
				numSections.Value = 2m;
			}
			else
			{
				SetNumericControlsEnabled(true);
			}
			TimeSeriesTracker statistics = column.tracker;
			// ComputeFieldStatistics sets NeedsRefresh once it has run, so each tracker gathers
			// its statistics only once.
			if (!statistics.NeedsRefresh)
			{
				ComputeFieldStatistics(vectorLayer, AppHelpers.GetAllShapeIds(vectorLayer), statistics);
			}
			RecalculateAndRefresh();
		}
		else
		{
			SetNumericControlsEnabled(false);
			lblError.Visible = false;
			TimeSeriesTracker statistics = column.tracker;
			if (!statistics.NeedsRefresh)
			{
				ComputeFieldStatistics(vectorLayer, AppHelpers.GetAllShapeIds(vectorLayer), statistics);
			}
			RecalculateAndRefresh();
		}
	}

	/// <summary>
	/// Reads the field named by the tracker's Label from each listed shape. Analyzable trackers get
	/// a sorted Values array with MinValue and MaxValue taken from its ends; others collect each
	/// distinct text once in LookupTable. Above 1000 shapes a progress bar advances about every
	/// hundredth shape.
	/// </summary>
	internal static void ComputeFieldStatistics(TatukGIS.NDK.TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds, TimeSeriesTracker statistics)
	{
		FormMain mainForm = AppContext.MainForm;
		try
		{
			AppHelpers.ShowWaitCursor();
			// Marked as done before any work, so an empty list or a failure is not retried on the
			// next selection.
			statistics.NeedsRefresh = true;
			int shapeCount = shapeIds.Count;
			statistics.LocationCount = shapeCount;
			if (shapeCount == 0)
			{
				return;
			}
			if (statistics.IsAnalyzable)
			{
				statistics.Values = new double[shapeCount];
			}
			bool showProgress;
			if (showProgress = shapeCount > 1000)
			{
				mainForm.SetProgressBar(Localizer2.GetLocalizedString("6523"), shapeCount);
			}
			int sinceLastStep = 0;
			// Example: 5000 shapes give an interval of 50, and the bar steps on every 51st shape
			// because the counter must exceed the interval.
			int progressInterval = shapeCount / 100;
			for (int i = 0; i < shapeIds.Count; i++)
			{
				TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(shapeIds[i]);
				shape = shape.MakeEditable();
				if (statistics.IsAnalyzable)
				{
					double value = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, statistics.Label));
					statistics.Values[i] = value;
				}
				else
				{
					// Only the text matters for string columns; each distinct text is stored once
					// with a count of 1.
					string text = AppHelpers.GetShapeFieldString(shape, statistics.Label);
					if (!statistics.LookupTable.ContainsKey(text))
					{
						statistics.LookupTable.Add(text, 1);
					}
				}
				if (showProgress)
				{
					sinceLastStep++;
					if (sinceLastStep > progressInterval)
					{
						sinceLastStep = 0;
						mainForm.Step(i);
					}
				}
			}
			if (statistics.IsAnalyzable)
			{
				// Sorting lets the quantile, split and histogram code walk the values in order;
				// min and max are then the first and last entries.
				System.Array.Sort(statistics.Values);
				statistics.MinValue = statistics.Values[0];
				int lastIndex = statistics.Values.Length - 1;
				statistics.MaxValue = statistics.Values[lastIndex];
			}
			if (showProgress)
			{
				mainForm.CloseBar();
			}
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Replaces the chart and separator with a message centered over the chart's horizontal span.
	/// </summary>
	private void ShowError(string message)
	{
		separatorLine.Visible = false;
		((System.Windows.Forms.Control)histogramChart).Visible = false;
		lblError.Text = message;
		lblError.Location = new System.Drawing.Point((((System.Windows.Forms.Control)histogramChart).Width - lblError.Width) / 2 + ((System.Windows.Forms.Control)histogramChart).Location.X, lblError.Location.Y);
		lblError.Visible = true;
	}

	/// <summary>
	/// Fills edges and counts for the chart: edges[0] is the minimum, the inner edges are the grid
	/// thresholds, the last edge is the maximum, and counts[k] is the number of sorted values from
	/// edges[k] up to edges[k+1]. Example: values 1 to 10 with thresholds 3, 5, 7 and 9 give counts
	/// 2, 2, 2, 2, 2 and a trailing 0. Returns false when there are no numeric values.
	/// </summary>
	private bool ComputeHistogram(TimeSeriesTracker statistics, ref float[] edges, ref int[] counts, out float step)
	{
		step = 1f;
		if (statistics.IsAnalyzable && statistics.Values != null && statistics.Values.Length != 0)
		{
			// A single distinct value gets three edges one unit apart with every location counted
			// in the middle bin; the passed arrays are replaced.
			if (statistics.MinValue == statistics.MaxValue)
			{
				edges = new float[3];
				counts = new int[3];
				float singleValue = (float)statistics.MinValue;
				edges[0] = singleValue - 1f;
				counts[0] = 0;
				edges[1] = singleValue;
				counts[1] = statistics.LocationCount;
				edges[2] = singleValue + 1f;
				counts[2] = 0;
			}
			else
			{
				// Step is the equal-interval width, used to widen a last bin that would be empty
				// or reversed and as margin on the X axis.
				step = (float)(statistics.MaxValue - statistics.MinValue) / (float)(int)numSections.Value;
				int startIndex = 0;
				edges[0] = (float)statistics.MinValue;
				counts[0] = 0;
				int last = counts.Length - 1;
				edges[last] = (float)statistics.MaxValue;
				counts[last] = 0;
				for (int i = 1; i < edges.Length - 1; i++)
				{
					int count = 0;
					float threshold = AppHelpers.ToFloatOrZero(grid.Rows[i - 1].Cells[0].Value);
					int j;
					// Values are sorted, so each bin continues where the previous one stopped.
					for (j = startIndex; j < statistics.Values.Length && statistics.Values[j] < threshold; j++)
					{
						count++;
					}
					startIndex = j;
					edges[i] = threshold;
					counts[i - 1] = count;
				}
				last = counts.Length - 2;
				// A last threshold at or above the maximum would give a zero or negative last bin,
				// so the right edge moves one step past it.
				if (edges[last] >= edges[last + 1])
				{
					edges[last + 1] = edges[last] + step;
				}
				// Everything at or above the last threshold goes into the final bin.
				int remaining = statistics.Values.Length - startIndex;
				counts[last] = remaining;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Acts only for vector layers with a selected column: recalculate rebuilds the grid thresholds
	/// first, and the histogram is redrawn either way.
	/// </summary>
	private void RefreshChart(bool recalculate)
	{
		if (!layerSettings.IsPixelLayer && cmbAttribute.SelectedIndex() >= 0)
		{
			ColumnInfo2 column = (ColumnInfo2)cmbAttribute.items.GetItem(cmbAttribute.SelectedIndex()).Value;
			if (recalculate)
			{
				ComputeThresholds(column.tracker);
			}
			DrawHistogram(column);
		}
	}

	private void RecalculateAndRefresh()
	{
		RefreshChart(true);
	}

	/// <summary>
	/// Clears the grid and refills it for the checked mode. String columns instead set the count to
	/// their number of distinct values, capped at 255 with a warning, and leave the grid empty.
	/// Equal intervals start at a rounded first value and add the rounded interval.
	/// </summary>
	private void ComputeThresholds(TimeSeriesTracker statistics)
	{
		grid.Rows.Clear();
		int sectionCount = (int)numSections.Value;
		if (!statistics.IsAnalyzable)
		{
			// Example: ten distinct strings set numSections to 10; zero distinct values are raised
			// to the minimum of 1.
			sectionCount = statistics.LookupTable.Count;
			if (sectionCount > MaxSectionCount)
			{
				ShowError(Localizer2.GetLocalizedString("8629"));
				sectionCount = MaxSectionCount;
			}
			else if ((decimal)sectionCount < numSections.Minimum)
			{
				sectionCount = (int)numSections.Minimum;
			}
			isUpdating = true;
			numSections.Value = sectionCount;
			isUpdating = false;
		}
		else if (optionsPopupCommand.Checked)
		{
			if (sectionCount < 2)
			{
				return;
			}
			// Example: min 0, max 100 and 5 sections give an interval of 20, which stays 20 after
			// rounding, so the four rows read 20, 40, 60 and 80.
			double interval = (statistics.MaxValue - statistics.MinValue) / (double)sectionCount;
			grid.Rows.Add(sectionCount - 1);
			double value;
			interval = RoundInterval(interval, statistics.MinValue, out value);
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				grid.Rows[i].Cells[0].Value = System.Math.Round(value, 3);
				value += interval;
				// Stops past the maximum or when the interval is 0, leaving the later rows empty.
				if (value > statistics.MaxValue || interval == 0.0)
				{
					break;
				}
			}
		}
		else if (pageCommandOne.Checked)
		{
			ComputeQuantileThresholds(statistics);
		}
		else if (pageCommandTwo.Checked)
		{
			ComputeBinarySplitThresholds(statistics);
		}
	}

	/// <summary>
	/// Snaps the count to a power of two from 2 to 128, switching at 1.5 times each power, so 3 to
	/// 5 give 4, 6 to 11 give 8 and 12 to 23 give 16. The sorted values are then split recursively
	/// at their mean to the matching depth, duplicates are dropped, and the sorted split points
	/// fill the grid. Example: 10 becomes 8 sections at depth 3, with up to 1 + 2 + 4 = 7
	/// thresholds.
	/// </summary>
	private void ComputeBinarySplitThresholds(TimeSeriesTracker statistics)
	{
		int sectionCount = (int)numSections.Value;
		System.Collections.Generic.List<double> thresholds = new System.Collections.Generic.List<double>();
		int requestedCount = sectionCount;
		int depth;
		if (sectionCount < 3)
		{
			depth = 1;
			sectionCount = 2;
		}
		else if (sectionCount < 6)
		{
			depth = 2;
			sectionCount = 4;
		}
		else if (sectionCount < 12)
		{
			depth = 3;
			sectionCount = 8;
		}
		else if (sectionCount < 24)
		{
			depth = 4;
			sectionCount = 16;
		}
		else if (sectionCount < 48)
		{
			depth = 5;
			sectionCount = 32;
		}
		else if (sectionCount < 96)
		{
			depth = 6;
			sectionCount = 64;
		}
		else
		{
			depth = 7;
			sectionCount = 128;
		}
		if (requestedCount != sectionCount)
		{
			isUpdating = true;
			numSections.Value = sectionCount;
			isUpdating = false;
		}
		// Rows are made for the snapped count, even when fewer distinct splits are found below.
		grid.Rows.Add(sectionCount - 1);
		if (statistics.Values == null || statistics.Values.Length == 0)
		{
			return;
		}
		// A single value becomes the only threshold.
		if (statistics.Values.Length == 1)
		{
			grid.Rows[0].Cells[0].Value = statistics.Values[0];
			return;
		}
		SplitRange(statistics.Values, 0, statistics.Values.Length - 1, depth, thresholds);
		int i;
		// After sorting, equal neighbours are dropped so the grid holds distinct values; rows
		// beyond their count stay empty.
		if (thresholds.Count > 1)
		{
			thresholds.Sort();
			int lastIndex = thresholds.Count - 1;
			for (i = 0; i < lastIndex; i++)
			{
				if (thresholds[i] == thresholds[i + 1])
				{
					thresholds.RemoveAt(i);
					lastIndex--;
					i--;
				}
			}
		}
		for (i = 0; i < thresholds.Count; i++)
		{
			grid.Rows[i].Cells[0].Value = thresholds[i];
		}
	}

	/// <summary>
	/// Adds one split for values[start..end] and recurses into both halves until depth reaches 1.
	/// The split is a rounded point between the two neighbours around the mean. Example: 1, 2, 3,
	/// 10 has a mean of 4, so the neighbours are 3 and 10, and NiceMidpoint gives 7.5 with rounding
	/// on.
	/// </summary>
	private void SplitRange(double[] values, int start, int end, int depth, System.Collections.Generic.List<double> thresholds)
	{
		if (start >= end)
		{
			return;
		}
		// A range of one repeated value contributes that value and is not split further.
		if (values[start] == values[end])
		{
			thresholds.Add(values[start]);
			return;
		}
		double splitValue = Mean(values, start, end);
		int leftEnd;
		int rightStart = (leftEnd = (end + start) / 2);
		int i;
		// Finds the first i with values[i] <= mean <= values[i+1]; when none is found, the range
		// is halved by index and the raw mean is kept as the split.
		for (i = start; i < end && (!(values[i] <= splitValue) || splitValue > values[i + 1]); i++)
		{
		}
		if (i < end)
		{
			splitValue = NiceMidpoint(values[i], values[i + 1]);
			leftEnd = i;
			rightStart = i + 1;
		}
		thresholds.Add(splitValue);
		if (depth != 1)
		{
			depth--;
			SplitRange(values, start, leftEnd, depth, thresholds);
			SplitRange(values, rightStart, end, depth, thresholds);
		}
	}

	/// <summary>
	/// Average of values[start..end] inclusive; a single element returns itself.
	/// </summary>
	private double Mean(double[] values, int start, int end)
	{
		double sum = 0.0;
		if (start < end)
		{
			for (int i = start; i <= end; i++)
			{
				sum += values[i];
			}
			sum /= (double)(end - start + 1);
			return sum;
		}
		return values[start];
	}

	/// <summary>
	/// Aims for sections with equal counts: distinct values are summed with their counts, and a
	/// split is placed between two distinct values once adding the next would exceed the target
	/// size. Example: 10 values in 3 sections give a target of 3 with one value left over, so after
	/// 2 splits the target grows to 4.
	/// </summary>
	private void ComputeQuantileThresholds(TimeSeriesTracker statistics)
	{
		int sectionSize = (int)numSections.Value;
		System.Collections.Generic.List<double> thresholds = new System.Collections.Generic.List<double>();
		bool hasRemainder = false;
		int remainderLimit = 0;
		grid.Rows.Clear();
		// Fewer than two sections leaves the grid empty.
		if (sectionSize < 2)
		{
			return;
		}
		grid.Rows.Add(sectionSize - 1);
		System.Collections.Generic.Dictionary<double, int> valueCounts = new System.Collections.Generic.Dictionary<double, int>();
		if (statistics.Values != null)
		{
			// Values are added from the end of the sorted array, the largest first; the loop below
			// inserts each lower split at the front of the list.
			for (int i = statistics.Values.Length - 1; i >= 0; i--)
			{
				if (valueCounts.ContainsKey(statistics.Values[i]))
				{
					valueCounts[statistics.Values[i]]++;
				}
				else
				{
					valueCounts.Add(statistics.Values[i], 1);
				}
			}
			int sectionCount = sectionSize;
			// The target size is values per section, at least 1.
			sectionSize = statistics.Values.Length / sectionSize;
			if (sectionSize == 0)
			{
				sectionSize = 1;
			}
			if (sectionSize * sectionCount < statistics.Values.Length)
			{
				hasRemainder = true;
				remainderLimit = sectionCount - (statistics.Values.Length - sectionSize * sectionCount);
			}
		}
		int accumulated = 0;
		int found = 0;
		double lastSplitKey = 0.0;
		double previousKey = 0.0;
		double lastAccumulatedKey = 0.0;
		double lowestSplit = double.MaxValue;
		foreach (System.Collections.Generic.KeyValuePair<double, int> item in valueCounts)
		{
			int total = accumulated + item.Value;
			// A split needs at least one value already in the current section, so a single large
			// group never leaves an empty section.
			if (total > sectionSize && accumulated > 0)
			{
				accumulated = item.Value;
				lastSplitKey = item.Key;
				double splitValue = NiceMidpoint(item.Key, previousKey);
				previousKey = item.Key;
				// Only splits below every earlier one are kept, which keeps the list rising from
				// its front.
				if (splitValue < lowestSplit)
				{
					lowestSplit = splitValue;
					thresholds.Insert(0, splitValue);
					found++;
					if (found >= grid.Rows.Count)
					{
						break;
					}
					if (hasRemainder && thresholds.Count >= remainderLimit)
					{
						hasRemainder = false;
						sectionSize++;
					}
				}
			}
			else
			{
				accumulated = total;
				lastAccumulatedKey = item.Key;
				previousKey = item.Key;
			}
		}
		// With no split found, the last value summed becomes the only threshold; otherwise it is
		// inserted at the front when it lies above the last split key and rows remain.
		if (found == 0)
		{
			thresholds.Insert(0, lastAccumulatedKey);
		}
		else if (lastSplitKey < lastAccumulatedKey && found < grid.Rows.Count)
		{
			thresholds.Insert(0, lastAccumulatedKey);
		}
		for (int m = 0; m < thresholds.Count; m++)
		{
			grid.Rows[m].Cells[0].Value = thresholds[m];
		}
	}

	/// <summary>
	/// Aims for a rounded point between lower and upper: RoundInterval rounds half the gap and
	/// snaps lower plus that half to a multiple of it. The step is halved until it is below the
	/// gap, and the point is moved back inside when it lands on, or within about one millionth of,
	/// either bound. Equal inputs return upper. Example: 3 and 10 give a half of 3.5, rounded to
	/// 2.5, and 6.5 snaps to 7.5.
	/// </summary>
	private double NiceMidpoint(double lower, double upper)
	{
		double tolerance = 9.999999974752427E-07;
		double upperBound = upper;
		double halfInterval = (upper - lower) / 2.0;
		if (halfInterval == 0.0)
		{
			return upper;
		}
		halfInterval = RoundInterval(halfInterval, lower, out var roundedValue);
		while (halfInterval >= upperBound - lower)
		{
			halfInterval /= 2.0;
		}
		double midpoint = roundedValue;
		if (midpoint >= upper || System.Math.Abs(midpoint - upper) < tolerance)
		{
			midpoint -= halfInterval;
		}
		if (midpoint <= lower || System.Math.Abs(lower - midpoint) < tolerance)
		{
			midpoint += halfInterval;
		}
		// The result is kept to 3 decimals, matching the equal-interval grid values.
		return System.Math.Round(midpoint, 3);
	}

	/// <summary>
	/// With rounding on, maps the interval to 0.1, 0.2, 0.25, 0.5 or 1 times its power of ten and
	/// snaps startValue plus the original interval to a multiple of the result; with rounding off,
	/// both come back unchanged. Example: 37 scales to 0.37, becomes 0.25 and then 25, and a start
	/// of 0 plus 37 snaps to 25.
	/// </summary>
	private double RoundInterval(double interval, double startValue, out double firstValue)
	{
		double magnitude = 1.0;
		double rounded = interval;
		firstValue = startValue + rounded;
		if (editShapeCommand.Checked)
		{
			if (interval != 0.0)
			{
				if (interval >= 1.0)
				{
					while (rounded > 1.0)
					{
						rounded /= 10.0;
						magnitude *= 10.0;
					}
				}
				else if (interval < 0.1 && interval > 0.0)
				{
					while (rounded < 0.1)
					{
						rounded *= 10.0;
						magnitude /= 10.0;
					}
					rounded = System.Math.Round(rounded, 3);
				}
				if (rounded <= 0.12)
				{
					rounded = 0.1;
				}
				else if (rounded <= 0.22)
				{
					rounded = 0.2;
				}
				else if (rounded <= 0.37)
				{
					rounded = 0.25;
				}
				else if (rounded <= 0.7)
				{
					rounded = 0.5;
				}
				else
				{
					rounded = 1.0;
				}
				rounded = System.Math.Round(rounded * magnitude, 6);
			}
			if (rounded != 0.0)
			{
				// Math.Round rounds halves to even by default, so 2.5 steps become 2.
				double steps = System.Math.Round(firstValue / rounded);
				firstValue = steps * rounded;
			}
		}
		firstValue = System.Math.Round(firstValue, 6);
		return rounded;
	}

	/// <summary>
	/// Draws the bins as one black step line from ComputeHistogram's edges and counts and adds
	/// ramp-colored annotations for each non-empty bin. It then moves the chart, header, grid and
	/// separator so the plot area spans from the attribute box to the header. Only numeric trackers
	/// are drawn, and errors are written to the console.
	/// </summary>
	private void DrawHistogram(ColumnInfo2 column)
	{
		if (column == null)
		{
			return;
		}
		TimeSeriesTracker statistics = column.tracker;
		if (statistics == null || !statistics.IsAnalyzable)
		{
			return;
		}
		try
		{
			// With no values, the message names the series and, when the layer has no locations,
			// adds the layer caption as well.
			if (statistics.Values == null || statistics.Values.Length == 0)
			{
				string message = string.Format(Localizer2.GetLocalizedString("6524"), statistics.SeriesName);
				if (statistics.LocationCount == 0 && vectorLayer != null)
				{
					message = message + "\r\n" + string.Format(noFeaturesFormat, vectorLayer.Caption);
				}
				ShowError(message);
				return;
			}
			int maxCount = 0;
			double cellValue;
			// Bins follow the larger of the section count and rows + 1, cut short at the first row
			// that is not a number. Example: a count of 5 with 4 numeric rows gives 5 bins and
			// arrays of 6.
			int edgeCount = (int)numSections.Value;
			if (edgeCount < grid.Rows.Count + 1)
			{
				edgeCount = grid.Rows.Count + 1;
			}
			int i;
			for (i = 0; i < grid.Rows.Count; i++)
			{
				if (!TryGetDouble(grid.Rows[i].Cells[0].Value, out cellValue))
				{
					edgeCount = i + 1;
					break;
				}
			}
			float[] edges = new float[edgeCount + 1];
			int[] counts = new int[edgeCount + 1];
			if (!ComputeHistogram(statistics, ref edges, ref counts, out var step))
			{
				ShowError(string.Format(Localizer2.GetLocalizedString("6525"), statistics.SeriesName));
				return;
			}
			lblError.Visible = false;
			GigaChart.ClearGraphAnnotations(histogramChart);
			((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).Subsets = 1;
			((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).Points = edges.Length * 2;
			((Gigasoft.ProEssentials.ConfigureItems)histogramChart.PeConfigure).ImageAdjustTop = 22;
			int point = -1;
			// Each edge gets two points, the previous count and its own, so the line rises and
			// falls vertically at every edge; the last edge drops back to 0.
			for (i = 0; i < edges.Length - 1; i++)
			{
				point++;
				((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).X[0, point] = edges[i];
				((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).Y[0, point] = ((i == 0) ? 0f : (float)counts[i - 1]);
				point++;
				((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).X[0, point] = edges[i];
				((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).Y[0, point] = counts[i];
				if (counts[i] > maxCount)
				{
					maxCount = counts[i];
				}
			}
			point++;
			((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).X[0, point] = edges[i];
			((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).Y[0, point] = counts[i - 1];
			point++;
			((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).X[0, point] = edges[i];
			((Gigasoft.ProEssentials.DataItems)histogramChart.PeData).Y[0, point] = 0f;
			// The Y axis gets 10 percent headroom, at least 1: a peak of 47 gives 51.
			i = maxCount / 10;
			if (i == 0)
			{
				i = 1;
			}
			maxCount += i;
			// The X axis extends one step beyond both outer edges.
			float minX = edges[0] - step;
			float maxX = edges[edges.Length - 1] + step;
			((Gigasoft.ProEssentials.TextItems)histogramChart.PeString).MainTitle = string.Empty;
			((Gigasoft.ProEssentials.TextItems)histogramChart.PeString).SubTitle = string.Empty;
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				((Gigasoft.ProEssentials.BaseGraphTextItems)histogramChart.PeString).YAxisLabel = Localizer2.GetLocalizedString("1372");
			}
			else
			{
				((Gigasoft.ProEssentials.BaseGraphTextItems)histogramChart.PeString).YAxisLabel = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("1372"));
			}
			((Gigasoft.ProEssentials.BaseGraphTextItems)histogramChart.PeString).XAxisLabel = cmbAttribute.Text;
			histogramChart.PePlot.Method = Gigasoft.ProEssentials.Enums.SGraphPlottingMethod.Line;
			((Gigasoft.ProEssentials.PlotItems)histogramChart.PePlot).SubsetColors[0] = System.Drawing.Color.Black;
			((Gigasoft.ProEssentials.PlotItems)histogramChart.PePlot).SubsetLineTypes[0] = Gigasoft.ProEssentials.Enums.LineType.ThinSolid;
			((Gigasoft.ProEssentials.BGLegendItems)histogramChart.PeLegend).Show = false;
			histogramChart.PePlot.DataShadows = Gigasoft.ProEssentials.Enums.DataShadows.None;
			((Gigasoft.ProEssentials.GridItems)histogramChart.PeGrid).LineControl = Gigasoft.ProEssentials.Enums.GridLineControl.None;
			((Gigasoft.ProEssentials.FontItems)histogramChart.PeFont).FontSize = Gigasoft.ProEssentials.Enums.FontSize.Medium;
			GigaChart.ApplyFontDefaults(histogramChart);
			((Gigasoft.ProEssentials.ColorItems)histogramChart.PeColor).BitmapGradientMode = true;
			((Gigasoft.ProEssentials.ConfigureItems)histogramChart.PeConfigure).PrepareImages = true;
			((Gigasoft.ProEssentials.ConfigureItems)histogramChart.PeConfigure).BorderTypes = Gigasoft.ProEssentials.Enums.TABorder.SingleLine;
			GigaChart.ApplyRenderQuality(histogramChart, formMain.Graph.Settings.Display.RenderQuality);
			((Gigasoft.ProEssentials.ColorItems)histogramChart.PeColor).QuickStyle = Gigasoft.ProEssentials.Enums.QuickStyle.LightInset;
			((Gigasoft.ProEssentials.ColorItems)histogramChart.PeColor).Text = System.Drawing.Color.Black;
			((Gigasoft.ProEssentials.ColorItems)histogramChart.PeColor).GraphForeground = Nevron.UI.WinForm.Controls.NUIManager.Palette.Border;
			((Gigasoft.ProEssentials.BaseGraphOptionGridItems)histogramChart.PeGrid.Option).ShowTickMarkX = (Gigasoft.ProEssentials.Enums.ShowTickMarks)2;
			((Gigasoft.ProEssentials.BaseGraphOptionGridItems)histogramChart.PeGrid.Option).ShowTickMarkY = (Gigasoft.ProEssentials.Enums.ShowTickMarks)2;
			histogramChart.PeData.NullDataValueX = -99999.0;
			((Gigasoft.ProEssentials.BaseGraphDataItems)histogramChart.PeData).NullDataValue = -99999.0;
			histogramChart.PeData.ScaleForXData = 0;
			((Gigasoft.ProEssentials.BaseGraphDataItems)histogramChart.PeData).AutoScaleData = true;
			histogramChart.PePlot.Option.AllowDataLabels = (Gigasoft.ProEssentials.Enums.AllowDataLabels)2;
			((Gigasoft.ProEssentials.ConfigureGridItems)histogramChart.PeGrid.Configure).ManualScaleControlY = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
			((Gigasoft.ProEssentials.ConfigureGridItems)histogramChart.PeGrid.Configure).ManualMinY = 0.0;
			((Gigasoft.ProEssentials.ConfigureGridItems)histogramChart.PeGrid.Configure).ManualMaxY = maxCount;
			histogramChart.PeGrid.Configure.ManualScaleControlX = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
			histogramChart.PeGrid.Configure.ManualMinX = minX;
			histogramChart.PeGrid.Configure.ManualMaxX = maxX;
			((Gigasoft.ProEssentials.BaseGraphColorItems)histogramChart.PeColor).GridBold = true;
			histogramChart.PeColor.GridBands = false;
			((Gigasoft.ProEssentials.AllowUIItems)histogramChart.PeUserInterface.Allow).Popup = false;
			((Gigasoft.ProEssentials.FunctionItems)histogramChart.PeFunction).ReinitializeResetImage();
			((System.Windows.Forms.Control)histogramChart).Refresh();
			// One ramp color per bin, so band colors match the sections apply would build.
			System.Drawing.Color[] colors = ramp.GetColorRamp().GetColors(edges.Length - 1);
			int annotation = -1;
			histogramChart.PeGrid.WorkingAxis = 0;
			histogramChart.PeAnnotation.Graph.Show = true;
			((Gigasoft.ProEssentials.AnnotationItems)histogramChart.PeAnnotation).Show = true;
			((Gigasoft.ProEssentials.AnnotationItems)histogramChart.PeAnnotation).InFront = false;
			// Empty or zero-width bins get no annotation; each drawn bin uses three annotations in
			// its ramp color.
			for (i = 1; i < edges.Length; i++)
			{
				if (counts[i - 1] != 0 && !(edges[i] <= edges[i - 1]))
				{
					annotation++;
					histogramChart.PeAnnotation.Graph.Axis[annotation] = 0;
					histogramChart.PeAnnotation.Graph.X[annotation] = edges[i - 1];
					histogramChart.PeAnnotation.Graph.Y[annotation] = counts[i - 1];
					histogramChart.PeAnnotation.Graph.Type[annotation] = 46;
					histogramChart.PeAnnotation.Graph.Text[annotation] = string.Empty;
					histogramChart.PeAnnotation.Graph.Color[annotation] = colors[i - 1];
					annotation++;
					histogramChart.PeAnnotation.Graph.Axis[annotation] = 0;
					histogramChart.PeAnnotation.Graph.X[annotation] = edges[i];
					histogramChart.PeAnnotation.Graph.Y[annotation] = 0.0;
					histogramChart.PeAnnotation.Graph.Type[annotation] = 47;
					histogramChart.PeAnnotation.Graph.Text[annotation] = string.Empty;
					histogramChart.PeAnnotation.Graph.Color[annotation] = colors[i - 1];
					annotation++;
					histogramChart.PeAnnotation.Graph.Axis[annotation] = 0;
					histogramChart.PeAnnotation.Graph.X[annotation] = 0.0;
					histogramChart.PeAnnotation.Graph.Y[annotation] = 0.0;
					histogramChart.PeAnnotation.Graph.Type[annotation] = 55;
					histogramChart.PeAnnotation.Graph.Text[annotation] = string.Empty;
					histogramChart.PeAnnotation.Graph.Color[annotation] = colors[i - 1];
				}
			}
			((System.Windows.Forms.Control)histogramChart).Refresh();
			// The chart is moved so the left edge of its plot area sits at the attribute box, and
			// widened so the plot ends at the header.
			System.Drawing.Rectangle rectGraph = ((Gigasoft.ProEssentials.FunctionItems)histogramChart.PeFunction).GetRectGraph();
			i = rectGraph.X + ((System.Windows.Forms.Control)histogramChart).Location.X;
			if (i != cmbAttribute.Location.X)
			{
				((System.Windows.Forms.Control)histogramChart).Location = new System.Drawing.Point(cmbAttribute.Location.X - rectGraph.X, ((System.Windows.Forms.Control)histogramChart).Location.Y);
			}
			i = ((System.Windows.Forms.Control)pnlHeader).Location.X - cmbAttribute.Location.X;
			if (i != rectGraph.Width)
			{
				((System.Windows.Forms.Control)histogramChart).Width += i - rectGraph.Width;
			}
			((System.Windows.Forms.Control)pnlHeader).Location = new System.Drawing.Point(((System.Windows.Forms.Control)pnlHeader).Location.X, rectGraph.Y + ((System.Windows.Forms.Control)histogramChart).Location.Y);
			((System.Windows.Forms.Control)btnSections).Location = new System.Drawing.Point(((System.Windows.Forms.Control)btnSections).Location.X, ((System.Windows.Forms.Control)pnlHeader).Location.Y);
			// Grid and separator take the plot's top and height, below the header.
			grid.Columns[0].Width = ((System.Windows.Forms.Control)pnlHeader).Width - 1;
			grid.Location = new System.Drawing.Point(((System.Windows.Forms.Control)pnlHeader).Location.X, ((System.Windows.Forms.Control)pnlHeader).Bounds.Bottom - 1);
			grid.Height = rectGraph.Height + 2 - ((System.Windows.Forms.Control)pnlHeader).Height;
			separatorLine.Location = new System.Drawing.Point(grid.Location.X, grid.Location.Y);
			separatorLine.Height = rectGraph.Height - ((System.Windows.Forms.Control)pnlHeader).Height + 2;
		}
		catch (System.Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Computes thresholds and draws once the form is on screen, after the layout set in
	/// LoadSettings.
	/// </summary>
	protected override void OnShown(System.EventArgs e)
	{
		base.OnShown(e);
		RecalculateAndRefresh();
	}

	/// <summary>
	/// Replaces the attribute list with one expression column, disables the box, sets
	/// isFixedAttribute so LoadAttributes keeps it, and trims the section menu. LoadSettings
	/// selects it and applies a function range only when this ran first.
	/// </summary>
	internal void LoadFixedAttribute(LayerStyle layerStyle)
	{
		isFixedAttribute = true;
		cmbAttribute.items.Clear();
		ListItem item = CreateAttributeFromField(layerStyle);
		cmbAttribute.items.Add(item);
		cmbAttribute.SelectedIndex(0);
		cmbAttribute.Enabled = false;
		SetFixedAttributeCommands();
	}

	/// <summary>
	/// When the matching function's max exceeds its min, that range replaces the tracker's min and
	/// max, and thresholds are recomputed.
	/// </summary>
	private void ApplyFunctionRange()
	{
		ColumnInfo2 column = null;
		if (cmbAttribute.SelectedIndex() >= 0)
		{
			column = (ColumnInfo2)cmbAttribute.items.GetItem(cmbAttribute.SelectedIndex()).Value;
		}
		PCSWMM.FunctionType function = FindFunction(column);
		if (function != null && function.Max > function.Min)
		{
			column.tracker.MaxValue = function.Max;
			column.tracker.MinValue = function.Min;
			RecalculateAndRefresh();
		}
	}

	/// <summary>
	/// Searches the active file for a function by the column caption and a category chosen from the
	/// layer's shape type, loading it first when needed; returns null when there is none.
	/// </summary>
	private PCSWMM.FunctionType FindFunction(ColumnInfo2 column)
	{
		if (vectorLayer == null || column == null)
		{
			return null;
		}
		string category;
		if (vectorLayer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Arc)
		{
			category = AppConstants.PrintMenuTitle;
		}
		else if (vectorLayer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon)
		{
			category = AppConstants.OpenMenuLabel;
		}
		else
		{
			category = AppConstants.SaveMenuLabel;
		}
		PCSWMM.FileType file = formMain.GetContext().GetActiveFile();
		if (file != null && file.TryFindFunction(category, column.caption, out var function))
		{
			if (!function.Loaded)
			{
				function.Load(function.Index);
			}
			return function;
		}
		return null;
	}

	/// <summary>
	/// Leaves only equal intervals, FormRange and rounding in the menu, with equal intervals
	/// checked.
	/// </summary>
	private void SetFixedAttributeCommands()
	{
		((System.Collections.CollectionBase)btnSections.Commands).Clear();
		btnSections.Commands.Add(optionsPopupCommand);
		btnSections.Commands.Add(pageCommandThree);
		btnSections.Commands.Add(editShapeCommand);
		optionsPopupCommand.Checked = true;
	}

	/// <summary>
	/// Wraps the style's expression and title in a Float column with a tracker created with true,
	/// as LoadAttributes does for value-type columns; a null style gives a null name and caption.
	/// </summary>
	internal static ListItem CreateAttributeFromField(LayerStyle layerStyle)
	{
		ColumnInfo2 column = new ColumnInfo2(layerStyle?.Expression, layerStyle?.Title, TatukGIS.NDK.TGIS_FieldType.Float, 3);
		column.tracker = new TimeSeriesTracker(column.caption, column.name, true);
		ListItem item = new ListItem(column);
		item.SetText(column.caption);
		return item;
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
	/// Designer layout; many of the positions and sizes set here are recomputed by the constructor,
	/// LoadSettings and DrawHistogram.
	/// </summary>
	private void InitializeComponent()
	{
		ColorRamp2 defaultRamp = new ColorRamp2();
		lblError = new System.Windows.Forms.Label();
		lblColorRamp = new System.Windows.Forms.Label();
		lblSections = new System.Windows.Forms.Label();
		btnClose = new Nevron.UI.WinForm.Controls.NButton();
		btnCreate = new Nevron.UI.WinForm.Controls.NButton();
		lblRenderExp = new System.Windows.Forms.Label();
		pnlHeader = new Nevron.UI.WinForm.Controls.NUIPanel();
		lblHeader = new System.Windows.Forms.Label();
		lblGrid = new System.Windows.Forms.Label();
		chkRandomColor = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblPosition = new System.Windows.Forms.Label();
		pnlDEM = new Nevron.UI.WinForm.Controls.NUIPanel();
		lblMax = new System.Windows.Forms.Label();
		txtMax = new CaptionTextBox();
		lblMin = new System.Windows.Forms.Label();
		txtMin = new CaptionTextBox();
		numGrid = new SkinnedUpDown();
		grid = new ScrollableDataGridView();
		btnRamp = new CommandOptionButton();
		ramp = new ColorRamp();
		btnSections = new CommandOptionButton();
		numSections = new SkinnedUpDown();
		cmbAttribute = new ItemGridControl();
		((System.Windows.Forms.Control)pnlHeader).SuspendLayout();
		((System.Windows.Forms.Control)pnlDEM).SuspendLayout();
		((System.ComponentModel.ISupportInitialize)numGrid).BeginInit();
		((System.ComponentModel.ISupportInitialize)grid).BeginInit();
		((System.ComponentModel.ISupportInitialize)numSections).BeginInit();
		SuspendLayout();
		lblError.AutoSize = true;
		lblError.Location = new System.Drawing.Point(434, 225);
		lblError.Name = "lblError";
		lblError.Size = new System.Drawing.Size(0, 13);
		lblError.TabIndex = 163;
		lblColorRamp.AutoSize = true;
		lblColorRamp.Location = new System.Drawing.Point(25, 110);
		lblColorRamp.Name = "lblColorRamp";
		lblColorRamp.Size = new System.Drawing.Size(35, 13);
		lblColorRamp.TabIndex = 157;
		lblColorRamp.Text = "Ramp";
		lblSections.AutoSize = true;
		lblSections.Location = new System.Drawing.Point(408, 45);
		lblSections.Name = "lblSections";
		lblSections.Size = new System.Drawing.Size(51, 13);
		lblSections.TabIndex = 156;
		lblSections.Text = "Sections:";
		((System.Windows.Forms.Button)btnClose).DialogResult = System.Windows.Forms.DialogResult.Cancel;
		((System.Windows.Forms.Control)btnClose).Location = new System.Drawing.Point(497, 326);
		((System.Windows.Forms.Control)btnClose).Name = "btnClose";
		((System.Windows.Forms.Control)btnClose).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)btnClose).TabIndex = 126;
		((System.Windows.Forms.Control)btnClose).Text = "&Close";
		((System.Windows.Forms.ButtonBase)btnClose).UseVisualStyleBackColor = false;
		((System.Windows.Forms.Control)btnCreate).Location = new System.Drawing.Point(381, 326);
		((System.Windows.Forms.Control)btnCreate).Name = "btnCreate";
		((System.Windows.Forms.Control)btnCreate).Size = new System.Drawing.Size(110, 23);
		((System.Windows.Forms.Control)btnCreate).TabIndex = 125;
		((System.Windows.Forms.Control)btnCreate).Text = "A&pply";
		((System.Windows.Forms.ButtonBase)btnCreate).UseVisualStyleBackColor = false;
		lblRenderExp.AutoSize = true;
		lblRenderExp.Location = new System.Drawing.Point(25, 45);
		lblRenderExp.Name = "lblRenderExp";
		lblRenderExp.Size = new System.Drawing.Size(49, 13);
		lblRenderExp.TabIndex = 124;
		lblRenderExp.Text = "Attribute:";
		((System.Windows.Forms.Control)pnlHeader).Controls.Add(lblHeader);
		pnlHeader.FillInfo.FillStyle = (Nevron.UI.WinForm.Controls.FillStyle)1;
		((System.Windows.Forms.Control)pnlHeader).Location = new System.Drawing.Point(448, 154);
		((System.Windows.Forms.Control)pnlHeader).Name = "pnlHeader";
		((System.Windows.Forms.Control)pnlHeader).Size = new System.Drawing.Size(56, 23);
		((System.Windows.Forms.Control)pnlHeader).TabIndex = 164;
		((System.Windows.Forms.Control)pnlHeader).Text = "nuiPanel1";
		pnlHeader.UseCustomScrollBars = true;
		lblHeader.AutoSize = true;
		lblHeader.Location = new System.Drawing.Point(3, 4);
		lblHeader.Name = "lblHeader";
		lblHeader.Size = new System.Drawing.Size(57, 13);
		lblHeader.TabIndex = 165;
		lblHeader.Text = "Threshold:";
		lblGrid.AutoSize = true;
		lblGrid.Location = new System.Drawing.Point(147, 19);
		lblGrid.Name = "lblGrid";
		lblGrid.Size = new System.Drawing.Size(57, 13);
		lblGrid.TabIndex = 165;
		lblGrid.Text = "Threshold:";
		chkRandomColor.ButtonProperties.BorderOffset = 2;
		((System.Windows.Forms.Control)chkRandomColor).Location = new System.Drawing.Point(96, 156);
		((System.Windows.Forms.Control)chkRandomColor).Name = "chkRandomColor";
		((System.Windows.Forms.Control)chkRandomColor).Size = new System.Drawing.Size(193, 19);
		((System.Windows.Forms.Control)chkRandomColor).TabIndex = 167;
		((System.Windows.Forms.Control)chkRandomColor).Tag = "";
		((System.Windows.Forms.Control)chkRandomColor).Text = "Random color for string field";
		lblPosition.AutoSize = true;
		lblPosition.Location = new System.Drawing.Point(220, 130);
		lblPosition.Name = "lblPosition";
		lblPosition.Size = new System.Drawing.Size(113, 13);
		lblPosition.TabIndex = 168;
		lblPosition.Text = "Color ramp position (%)";
		((System.Windows.Forms.Control)pnlDEM).Controls.Add(lblMax);
		((System.Windows.Forms.Control)pnlDEM).Controls.Add((System.Windows.Forms.Control)txtMax);
		((System.Windows.Forms.Control)pnlDEM).Controls.Add(lblMin);
		((System.Windows.Forms.Control)pnlDEM).Controls.Add((System.Windows.Forms.Control)txtMin);
		((Nevron.UI.WinForm.Controls.NRenderInfo)pnlDEM.FillInfo).Draw = false;
		((System.Windows.Forms.Control)pnlDEM).Location = new System.Drawing.Point(58, 182);
		((System.Windows.Forms.Control)pnlDEM).Name = "pnlDEM";
		((System.Windows.Forms.Control)pnlDEM).Size = new System.Drawing.Size(311, 80);
		((System.Windows.Forms.Control)pnlDEM).TabIndex = 169;
		((System.Windows.Forms.Control)pnlDEM).Text = "nuiPanel1";
		pnlDEM.UseCustomScrollBars = true;
		lblMax.AutoSize = true;
		lblMax.Location = new System.Drawing.Point(36, 47);
		lblMax.Name = "lblMax";
		lblMax.Size = new System.Drawing.Size(27, 13);
		lblMax.TabIndex = 158;
		lblMax.Text = "Max";
		txtMax.Caption = null;
		txtMax.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)txtMax).Location = new System.Drawing.Point(108, 47);
		((System.Windows.Forms.Control)txtMax).Name = "txtMax";
		((System.Windows.Forms.Control)txtMax).Size = new System.Drawing.Size(108, 18);
		((System.Windows.Forms.Control)txtMax).TabIndex = 156;
		lblMin.AutoSize = true;
		lblMin.Location = new System.Drawing.Point(36, 14);
		lblMin.Name = "lblMin";
		lblMin.Size = new System.Drawing.Size(24, 13);
		lblMin.TabIndex = 157;
		lblMin.Text = "Min";
		txtMin.Caption = null;
		txtMin.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)txtMin).Location = new System.Drawing.Point(108, 13);
		((System.Windows.Forms.Control)txtMin).Name = "txtMin";
		((System.Windows.Forms.Control)txtMin).Size = new System.Drawing.Size(108, 18);
		((System.Windows.Forms.Control)txtMin).TabIndex = 155;
		numGrid.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		numGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
		numGrid.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		numGrid.Location = new System.Drawing.Point(217, 16);
		numGrid.Name = "numGrid";
		numGrid.Size = new System.Drawing.Size(47, 20);
		numGrid.TabIndex = 166;
		grid.AllowUserToAddRows = false;
		grid.AllowUserToDeleteRows = false;
		grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		grid.Location = new System.Drawing.Point(448, 175);
		grid.Name = "grid";
		grid.ReadOnly = true;
		grid.Size = new System.Drawing.Size(75, 142);
		grid.TabIndex = 162;
		btnRamp.SetArrowWidth(13);
		((Nevron.UI.WinForm.Controls.NButton)btnRamp).ButtonProperties.ShowFocusRect = false;
		((System.Windows.Forms.ButtonBase)btnRamp).FlatAppearance.BorderColor = System.Drawing.Color.Blue;
		((System.Windows.Forms.Control)btnRamp).Location = new System.Drawing.Point(505, 105);
		((System.Windows.Forms.Control)btnRamp).Name = "btnRamp";
		((System.Windows.Forms.Control)btnRamp).Size = new System.Drawing.Size(18, 21);
		((System.Windows.Forms.Control)btnRamp).TabIndex = 161;
		ramp.SetShowPosition(true);
		ramp.Location = new System.Drawing.Point(89, 79);
		ramp.Name = "ramp";
		ramp.SetColorRamp(defaultRamp);
		ramp.Size = new System.Drawing.Size(410, 48);
		ramp.TabIndex = 160;
		btnSections.SetArrowWidth(13);
		((Nevron.UI.WinForm.Controls.NButton)btnSections).ButtonProperties.ShowFocusRect = false;
		((System.Windows.Forms.ButtonBase)btnSections).FlatAppearance.BorderColor = System.Drawing.Color.Blue;
		((System.Windows.Forms.Control)btnSections).Location = new System.Drawing.Point(505, 154);
		((System.Windows.Forms.Control)btnSections).Name = "btnSections";
		((System.Windows.Forms.Control)btnSections).Size = new System.Drawing.Size(18, 21);
		((System.Windows.Forms.Control)btnSections).TabIndex = 159;
		numSections.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		numSections.BorderStyle = System.Windows.Forms.BorderStyle.None;
		numSections.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		numSections.Location = new System.Drawing.Point(476, 42);
		numSections.Name = "numSections";
		numSections.Size = new System.Drawing.Size(47, 20);
		numSections.TabIndex = 158;
		cmbAttribute.IsHighlighted(false);
		cmbAttribute.HighlightColor(System.Drawing.Color.White);
		cmbAttribute.Caption(null);
		cmbAttribute.PopupWidth(249);
		cmbAttribute.IsActive(true);
		cmbAttribute.Location = new System.Drawing.Point(98, 42);
		cmbAttribute.Name = "cmbAttribute";
		cmbAttribute.Size = new System.Drawing.Size(249, 21);
		cmbAttribute.TabIndex = 122;
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(584, 361);
		Controls.Add((System.Windows.Forms.Control)pnlDEM);
		Controls.Add(lblPosition);
		Controls.Add((System.Windows.Forms.Control)chkRandomColor);
		Controls.Add(numGrid);
		Controls.Add(lblGrid);
		Controls.Add((System.Windows.Forms.Control)pnlHeader);
		Controls.Add(lblError);
		Controls.Add(grid);
		Controls.Add((System.Windows.Forms.Control)btnRamp);
		Controls.Add(ramp);
		Controls.Add((System.Windows.Forms.Control)btnSections);
		Controls.Add(numSections);
		Controls.Add(lblColorRamp);
		Controls.Add(lblSections);
		Controls.Add((System.Windows.Forms.Control)btnClose);
		Controls.Add((System.Windows.Forms.Control)btnCreate);
		Controls.Add(cmbAttribute);
		Controls.Add(lblRenderExp);
		Name = "LayerWizard";
		((System.Windows.Forms.Control)pnlHeader).ResumeLayout(false);
		((System.Windows.Forms.Control)pnlHeader).PerformLayout();
		((System.Windows.Forms.Control)pnlDEM).ResumeLayout(false);
		((System.Windows.Forms.Control)pnlDEM).PerformLayout();
		((System.ComponentModel.ISupportInitialize)numGrid).EndInit();
		((System.ComponentModel.ISupportInitialize)grid).EndInit();
		((System.ComponentModel.ISupportInitialize)numSections).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
