/*
 * Shows a report of the selected file's prolog records, both as a table and as a bar chart, with
 * copy and print actions. OpenReport checks the engine, the selected file and that the prolog
 * holds at least one record before it builds the form and assigns the prolog. The constructor
 * builds the columns and the measure list. The grid and chart are filled only in the Shown
 * handler, because the prolog is assigned after the constructor returns. The list's selected index
 * picks which value of each record is charted, and the static lastGraphType keeps that choice for
 * the next time the form opens.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public  class FormEnergyReport : HelpAwareForm
{
	private FormMain formMain;

	/// <summary>
	/// Record source for the grid and chart; assigned by OpenReport after construction, so it is
	/// null while the constructor runs.
	/// </summary>
	private FileProlog prolog;

	/// <summary>
	/// Created on the first print and reused; disposed and cleared when the form closes.
	/// </summary>
	private Dialog0 printDialog;

	/// <summary>
	/// Hidden chart used only for clipboard images, created on the first chart copy by
	/// CopyChartToClipboard.
	/// </summary>
	private Pego clipboardChart;

	private IContainer components = null;

	private Control4 tabControl;

	private NTabPage ntpTable;

	private ScrollableDataGridView grid;

	private NTabPage ntpChart;

	private Pego graph;

	private ThemedListBox lstGraphTypes;

	private NButton btnPrint;

	private NButton btnCopy;

	private NButton btnClose;

	/// <summary>
	/// Returns null with no message when the main form is not on the EPANET engine. It returns null
	/// with an error message when no file is selected or the prolog is missing or holds no records.
	/// </summary>
	internal static FormEnergyReport OpenReport()
	{
		FormMain formMain = AppContext.MainForm;
		if (!formMain.IsEpanetEngine())
		{
			return null;
		}
		FileType fileType = formMain.GetContext().GetSelectedFile();
		if (fileType == null)
		{
			FormMessage.ShowTextWithIcon(ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("2316"), false), MessageBoxIcon.Error);
			return null;
		}
		FileProlog prolog = fileType.Prolog;
		if (prolog != null && prolog.GetPollutantCount() >= 1)
		{
			// The object initializer sets prolog only after the constructor has run, so no
			// constructor step may read it.
			return new FormEnergyReport
			{
				prolog = prolog
			};
		}
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9480"), MessageBoxIcon.Error);
		return null;
	}

	public FormEnergyReport()
	{
		HelpTopic = 208;
		formMain = AppContext.MainForm;
		base.Owner = formMain;
		InitializeComponent();
		setText();
		// CreateColumns must run before FillGraphTypes, because it fills the unit-dependent title
		// at index 3 that the list then shows.
		CreateColumns();
		FillGraphTypes();
		AppHelpers.ConfigureDialog(this, null, btnClose, FormMain.ApplyButtonTheme);
		base.MinimumSize = new System.Drawing.Size(800, 600);
		attachEventHandlers();
		BackColor = NUIManager.Palette.Control;
		graph.BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
		// Clearing and re-adding the pages puts the table page first.
		tabControl.TabPages.Clear();
		tabControl.TabPages.Add(ntpTable);
		tabControl.TabPages.Add(ntpChart);
	}

	protected override void setText()
	{
		Text = Localizer2.GetLocalizedString("9481");
		btnCopy.Text = Localizer2.GetLocalizedString("451");
		btnPrint.Text = Localizer2.GetLocalizedString("2242") + "...";
		btnClose.Text = Localizer2.GetLocalizedString("168");
		ntpTable.Text = Localizer2.GetLocalizedString("472");
		ntpChart.Text = Localizer2.GetLocalizedString("9501");
	}

	protected override void attachEventHandlers()
	{
		base.FormBorderStyle = FormBorderStyle.Sizable;
		base.Shown += FormEnergyReport_Shown;
		base.FormClosing += FormEnergyReport_FormClosing;
		base.SizeChanged += FormEnergyReport_SizeChanged;
		btnCopy.Click += btnCopy_Click;
		btnPrint.Click += btnPrint_Click;
		tabControl.SelectedTabChanged += tabControl_SelectedTabChanged;
	}

	private void FormEnergyReport_SizeChanged(object sender, System.EventArgs e)
	{
		LayoutButtons();
	}

	/// <summary>
	/// Right-aligns the three buttons with a 12 px margin and 6 px gaps, then stretches the tab
	/// control to end 12 px above them. Example: a 919x518 client with 75x23 buttons puts Close at
	/// (832, 483), Copy at 751 and Print at 670, and sizes the tabs to 895x459.
	/// </summary>
	private void LayoutButtons()
	{
		int x = base.ClientSize.Width - 12 - btnClose.Width;
		int y = base.ClientSize.Height - 12 - btnClose.Height;
		btnClose.Location = new System.Drawing.Point(x, y);
		x -= btnCopy.Width + 6;
		btnCopy.Location = new System.Drawing.Point(x, y);
		x -= btnPrint.Width + 6;
		btnPrint.Location = new System.Drawing.Point(x, y);
		y -= 12;
		tabControl.Size = new System.Drawing.Size(btnClose.Bounds.Right - tabControl.Location.X, y - tabControl.Location.Y);
	}

	private void tabControl_SelectedTabChanged(object sender, System.EventArgs e)
	{
		// Printing works only for the chart, so the button is enabled only while the chart page is
		// selected.
		btnPrint.Enabled = tabControl.SelectedTab == ntpChart;
	}

	private void FormEnergyReport_FormClosing(object sender, FormClosingEventArgs e)
	{
		// The static field carries the chosen measure to the next form; an index of -1 (nothing
		// selected) is stored as 0.
		lastGraphType = lstGraphTypes.SelectedIndex;
		if (lastGraphType < 0)
		{
			lastGraphType = 0;
		}
		if (printDialog != null)
		{
			printDialog.Dispose();
			printDialog = null;
		}
		if (clipboardChart != null)
		{
			clipboardChart.Dispose();
		}
	}

	private void FormEnergyReport_Shown(object sender, System.EventArgs e)
	{
		// ConfigureGrid runs after FillGrid so that AutoResizeColumns measures the filled cells.
		FillGrid();
		ConfigureGrid();
		UpdateChart();
		// Print starts disabled; SelectedTabChanged enables it once the chart page is chosen.
		btnPrint.Enabled = false;
	}

	private void ConfigureGrid()
	{
		AppHelpers.ApplyGridStyle(grid, false, 23, false);
		grid.ScrollBars = ScrollBars.Vertical;
		grid.RowHeadersVisible = false;
		grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
		grid.ReadOnly = true;
		grid.TabStop = false;
	}

	private void FillGraphTypes()
	{
		// Column 0 is the label column and is not chartable. So list entry i names grid column
		// i+1, which shows Values[i], the value UpdateChart plots.
		for (int i = 1; i < columnTitles.Length; i++)
		{
			lstGraphTypes.Items.Add(columnTitles[i]);
		}
		// The handler is attached only after the index is set, so UpdateChart does not run here,
		// before prolog is assigned.
		lstGraphTypes.SelectedIndex = lastGraphType;
		lstGraphTypes.SelectedIndexChanged += lstGraphTypes_SelectedIndexChanged;
	}

	private void lstGraphTypes_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		UpdateChart();
	}

	private void CreateColumns()
	{
		string[] array = columnTitles;
		TBaseProject tBaseProject = formMain.GetActiveProject();
		// Index 3 of the static array is rebuilt from the plain localized string on each call, so
		// the unit suffix is added once rather than once per opened form. SI projects get
		// AppConstants.ApplyLabel plus the superscript-3 resource; other or absent projects get a
		// different localized unit.
		array[3] = Localizer2.GetLocalizedString("9482");
		if (tBaseProject != null && tBaseProject.UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			ref string reference = ref array[3];
			reference = reference + "/" + AppConstants.ApplyLabel + PCSWMM.Properties.Resources.strSuper3;
		}
		else
		{
			ref string reference2 = ref array[3];
			reference2 = reference2 + "/" + Localizer2.GetLocalizedString("6501");
		}
		for (int i = 0; i < array.Length; i++)
		{
			DataGridViewColumn dataGridViewColumn = new DataGridViewColumn();
			dataGridViewColumn.Name = "col" + i;
			dataGridViewColumn.HeaderText = array[i];
			dataGridViewColumn.CellTemplate = new DataGridViewTextBoxCell();
			// The first column holds text labels and the rest hold float values.
			if (i == 0)
			{
				dataGridViewColumn.ValueType = typeof(string);
			}
			else
			{
				dataGridViewColumn.ValueType = typeof(float);
			}
			grid.Columns.Add(dataGridViewColumn);
		}
		// The label column borrows the header cell style so its cells read as row headings.
		grid.Columns[0].DefaultCellStyle = grid.ColumnHeadersDefaultCellStyle;
	}

	private void FillGrid()
	{
		if (prolog == null)
		{
			return;
		}
		// One row per record, plus a total row and a final row for GetReportingFactor.
		grid.Rows.Add(prolog.GetPollutantCount() + 2);
		float total = 0f;
		int row = 0;
		string totalLabel = Localizer2.GetLocalizedString("9483");
		string demandChargeLabel = Localizer2.GetLocalizedString("9464");
		foreach (ValueRecord record in prolog.Pollutants)
		{
			grid.Rows[row].Cells[0].Value = record.Label;
			for (int j = 1; j < grid.Columns.Count; j++)
			{
				// Grid column j shows Values[j-1], so the six value columns hold Values[0] to
				// Values[5].
				grid.Rows[row].Cells[j].Value = record.Values[j - 1];
			}
			// Only Values[5], the value shown in column 6, is summed into the total row.
			total += record.Values[5];
			row++;
		}
		grid.Rows[row].Cells[0].Value = totalLabel;
		grid.Rows[row].Cells[6].Value = total;
		row++;
		grid.Rows[row].Cells[0].Value = demandChargeLabel;
		grid.Rows[row].Cells[6].Value = prolog.GetReportingFactor();
	}

	private void UpdateChart()
	{
		int selectedIndex = lstGraphTypes.SelectedIndex;
		if (selectedIndex < 0)
		{
			return;
		}
		ConfigureChart(graph);
		graph.PeData.Subsets = 1;
		// Pollutants[0] is read just below; OpenReport builds the form only when the record count
		// is at least 1.
		graph.PeData.Points = prolog.GetPollutantCount();
		float minValue;
		// maxValue tracks the largest value and num the smallest for the chosen measure.
		float maxValue = (minValue = prolog.Pollutants[0].Values[selectedIndex]);
		for (int i = 1; i < prolog.Pollutants.Length; i++)
		{
			if (prolog.Pollutants[i].Values[selectedIndex] > maxValue)
			{
				maxValue = prolog.Pollutants[i].Values[selectedIndex];
			}
			if (prolog.Pollutants[i].Values[selectedIndex] < minValue)
			{
				minValue = prolog.Pollutants[i].Values[selectedIndex];
			}
		}
		for (int j = 0; j < prolog.GetPollutantCount(); j++)
		{
			graph.PeData.Y[0, j] = prolog.Pollutants[j].Values[selectedIndex];
			graph.PeString.PointLabels[j] = prolog.Pollutants[j].Label;
			// Colors use the true data range, because minValue is clamped to zero only after this
			// loop.
			graph.PeColor.PointColors[0, j] = GetBarColor(minValue, maxValue, prolog.Pollutants[j].Values[selectedIndex]);
		}
		graph.PePlot.Method = GraphPlottingMethod.Bar;
		graph.PeString.MainTitle = string.Empty;
		graph.PeString.SubTitle = lstGraphTypes.Items[selectedIndex].Text;
		graph.PeString.XAxisLabel = columnTitles[0];
		// The Y axis always starts at zero or lower. Example: values from 2 to 10 give a minimum
		// of 0 and a maximum of 10 + 10/12, about 10.83, which leaves headroom above the tallest
		// bar.
		if (minValue > 0f)
		{
			minValue = 0f;
		}
		if (maxValue > minValue)
		{
			graph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
			graph.PeGrid.Configure.ManualMinY = minValue;
			graph.PeGrid.Configure.ManualMaxY = maxValue + (maxValue - minValue) / 12f;
		}
		else
		{
			// Reached only when all values are equal and not above zero; in that case only the
			// minimum is fixed.
			graph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.Min;
			graph.PeGrid.Configure.ManualMinY = minValue;
		}
		graph.PeFunction.ReinitializeResetImage();
		graph.PeString.YAxisLabel = string.Empty;
		graph.Refresh();
	}

	/// <summary>
	/// Maps a value to a red shade: 255 at or above max, 15 at or below min, and proportional in
	/// between. Example: min 2, max 10 and value 6 give 255*4/8 = 127.5, truncated to 127. When max
	/// equals min, one of the first two branches always applies, so the division never sees a zero
	/// divisor.
	/// </summary>
	private System.Drawing.Color GetBarColor(float min, float max, float value)
	{
		int red;
		if (value >= max)
		{
			red = 255;
		}
		else if (value <= min)
		{
			red = 15;
		}
		else
		{
			red = (int)(255f * (value - min) / (max - min));
		}
		return System.Drawing.Color.FromArgb(red, 0, 0);
	}

	/// <summary>
	/// Shared chart setup that UpdateChart reapplies before setting the data each time.
	/// </summary>
	internal static void ConfigureChart(Pego chart)
	{
		chart.PeConfigure.ImageAdjustTop = 50;
		chart.PeConfigure.ImageAdjustBottom = 50;
		chart.PeConfigure.ImageAdjustLeft = 50;
		chart.PeConfigure.ImageAdjustRight = 50;
		chart.PeAnnotation.Show = true;
		chart.PeAnnotation.Graph.Show = true;
		chart.PeColor.BitmapGradientMode = false;
		chart.PeConfigure.PrepareImages = true;
		chart.PeConfigure.BorderTypes = TABorder.SingleLine;
		chart.PeData.UsingXDataii = false;
		chart.PeData.DateTimeMode = false;
		chart.PeData.AutoScaleData = false;
		// Data points equal to -99999 are treated as missing by the chart.
		chart.PeData.NullDataValue = -99999.0;
		GigaChart.ApplyFontDefaultsToPego(chart);
		chart.PeGrid.Option.MultiAxisStyle = MultiAxisStyle.GroupAllAxes;
		chart.PeGrid.Option.MultiAxesSeparators = MultiAxesSeparators.Medium;
		chart.PeGrid.LineControl = GridLineControl.Both;
		chart.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Normal;
		chart.PeLegend.SimplePoint = true;
		chart.PeLegend.SimpleLine = true;
		chart.PeLegend.Style = LegendStyle.OneLine;
		chart.PePlot.DataShadows = DataShadows.None;
		chart.PeString.XAxisLabel = Localizer2.GetLocalizedString("908");
		chart.PeUserInterface.Allow.Customization = false;
		chart.PeUserInterface.Allow.FocalRect = false;
		chart.PeUserInterface.Menu.AnnotationControl = false;
		chart.PeUserInterface.Allow.ZoomStyle = ZoomStyle.Ro2Not;
		chart.PeUserInterface.Allow.Popup = false;
		chart.PeUserInterface.HotSpot.Data = true;
		chart.PeUserInterface.HotSpot.Subset = true;
		chart.PeUserInterface.Cursor.PromptTracking = false;
		chart.PeUserInterface.Cursor.PromptStyle = CursorPromptStyle.XYValues;
		chart.PeUserInterface.Cursor.PromptLocation = CursorPromptLocation.ToolTip;
		chart.PeColor.GridBold = true;
		chart.PeColor.GridBands = false;
		chart.PeUserInterface.Scrollbar.MouseDraggingX = false;
		chart.PeUserInterface.Scrollbar.MouseWheelFunction = MouseWheelFunction.HorizontalVerticalZoom;
		chart.PeString.MultiBottomTitles.Clear();
		chart.PeColor.GraphForeground = System.Drawing.Color.Black;
		chart.PeColor.Text = System.Drawing.Color.Black;
		chart.PeColor.ViewingStyle = ViewingStyle.Color;
		// Grid lines and grid style follow the main form's graph property state, which overrides
		// the LineControl value set above.
		GraphPropertiesState state = AppContext.MainForm.Graph.gclass69_0.Properties;
		chart.PeGrid.LineControl = state.GridLines;
		chart.PeColor.GridLineColor = System.Drawing.Color.LightGray;
		if (state.GridStyle == FormGraphProperties.GridStyle.Thin)
		{
			chart.PeGrid.Style = GridStyle.Thin;
		}
		else
		{
			chart.PeGrid.Style = GridStyle.Dot;
		}
		FormPattern.ApplyChartTextSettings(chart);
	}

	private void btnPrint_Click(object sender, System.EventArgs e)
	{
		try
		{
			// When the realtime run manager's method_0 returns true, its ShowHelp runs and nothing
			// is printed.
			if (formMain.GetRealtimeRunManager().method_0())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
				return;
			}
			if (tabControl.SelectedTab == ntpTable)
			{
				return;
			}
			if (printDialog == null)
			{
				printDialog = new Dialog0(true);
				printDialog.SetPegoControl(graph);
			}
			// The chart gets a white background while the print dialog is open, and the palette
			// color is restored afterwards.
			graph.BackColor = System.Drawing.Color.White;
			printDialog.ShowDialog();
			graph.BackColor = NUIManager.Palette.Control;
			graph.Refresh();
		}
		catch (System.Exception caughtException)
		{
			AppHelpers.ShowErrorDialog(caughtException, null);
		}
	}

	private void btnCopy_Click(object sender, System.EventArgs e)
	{
		if (formMain.GetRealtimeRunManager().method_0())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		try
		{
			// Copies the table when its page is selected, and the chart image otherwise.
			if (tabControl.SelectedTab == ntpTable)
			{
				FormEnergyReport.CopyGridToClipboard(grid);
			}
			else
			{
				FormEnergyReport.CopyChartToClipboard(graph, ref clipboardChart);
			}
		}
		catch (System.Exception caughtException)
		{
			AppHelpers.ShowErrorDialog(caughtException, null);
		}
	}

	/// <summary>
	/// Creates the hidden chart once per holder, sized by GetCopyImageSize. It then reapplies the
	/// source's settings on every copy, so the image always matches the current chart.
	/// </summary>
	internal static void CopyChartToClipboard(Pego source, ref Pego copy)
	{
		if (copy == null)
		{
			copy = FormAttribute.CreateHiddenControl<Pego>();
			FormAttribute.GetCopyImageSize(source.PeFunction, out var ClientWidth, out var ClientHeight);
			copy.Size = new System.Drawing.Size(ClientWidth, ClientHeight);
		}
		FormEnergyReport.CopyChartSettings(source, copy);
		copy.PeFunction.Image.BitmapToClipboard(copy.Width, copy.Height);
	}

	internal static void CopyGridToClipboard(ScrollableDataGridView dataGrid)
	{
		// MultiSelect is saved here and restored in finally, even if the copy throws.
		bool multiSelect = dataGrid.MultiSelect;
		try
		{
			dataGrid.MultiSelect = true;
			DataGridViewSelectedCellCollection selectedCells = dataGrid.SelectedCells;
			// With fewer than two cells selected, the whole grid is copied.
			if (selectedCells == null || selectedCells.Count < 2)
			{
				dataGrid.SelectAll();
			}
			dataGrid.CopySelectionToClipboard(true, null);
			// The grid's own clipboard copy mode is left disabled after this copy.
			dataGrid.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
		}
		finally
		{
			dataGrid.MultiSelect = multiSelect;
		}
	}

	private static void CopyChartSettings(Pego source, Pego target)
	{
		// Serializes the source chart's full state and loads it into the target, then overrides
		// the background, point size and font scale for the exported image.
		MemoryStream stream = source.PeFunction.SaveObjectToStream();
		target.PeFunction.LoadObjectFromStream(stream);
		target.PeColor.Desk = System.Drawing.Color.White;
		target.PePlot.PointSize = PointSize.Small;
		target.PeFont.SizeGlobalCntl = 4f;
		target.PeFunction.ReinitializeResetImage();
		target.Refresh();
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
	/// Designer layout. LayoutButtons recomputes the button and tab positions on resize, so these
	/// coordinates only set the starting layout.
	/// </summary>
	private void InitializeComponent()
	{
		this.tabControl = new Control4();
		this.ntpTable = new Nevron.UI.WinForm.Controls.NTabPage();
		this.grid = new ScrollableDataGridView();
		this.ntpChart = new Nevron.UI.WinForm.Controls.NTabPage();
		this.graph = new Gigasoft.ProEssentials.Pego();
		this.lstGraphTypes = new ThemedListBox();
		this.btnPrint = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCopy = new Nevron.UI.WinForm.Controls.NButton();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.tabControl.SuspendLayout();
		this.ntpTable.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
		this.ntpChart.SuspendLayout();
		base.SuspendLayout();

		// 
		// tabControl
		// 
		this.tabControl.CloseTabOnMiddleClick = false;
		this.tabControl.Controls.Add(this.ntpTable);
		this.tabControl.Controls.Add(this.ntpChart);
		this.tabControl.HasArrows = false;
		this.tabControl.Location = new System.Drawing.Point(12, 12);
		this.tabControl.Name = "ntc";
		this.tabControl.Padding = new System.Windows.Forms.Padding(4, 29, 4, 4);
		this.tabControl.Selectable = true;
		this.tabControl.SelectedIndex = 1;
		this.tabControl.ShowFocusRect = false;
		this.tabControl.Size = new System.Drawing.Size(895, 463);
		this.tabControl.TabCurveWidth = 0;
		this.tabControl.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.None;
		this.tabControl.TabIndex = 0;
		// 
		// ntpTable
		// 
		this.ntpTable.Controls.Add(this.grid);
		this.ntpTable.Location = new System.Drawing.Point(4, 29);
		this.ntpTable.Name = "ntpTable";
		this.ntpTable.Size = new System.Drawing.Size(887, 430);
		this.ntpTable.TabIndex = 1;
		this.ntpTable.Text = "Table";
		// 
		// grid
		// 
		this.grid.AllowUserToAddRows = false;
		this.grid.AllowUserToDeleteRows = false;
		this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
		this.grid.Location = new System.Drawing.Point(0, 0);
		this.grid.Name = "grid";
		this.grid.ReadOnly = true;
		this.grid.Size = new System.Drawing.Size(887, 430);
		this.grid.TabIndex = 0;
		// 
		// ntpChart
		// 
		this.ntpChart.Controls.Add(this.graph);
		this.ntpChart.Controls.Add(this.lstGraphTypes);
		this.ntpChart.Location = new System.Drawing.Point(4, 29);
		this.ntpChart.Name = "ntpChart";
		this.ntpChart.Size = new System.Drawing.Size(887, 430);
		this.ntpChart.TabIndex = 2;
		this.ntpChart.Text = "Chart";
		// 
		// graph
		// 
		this.graph.Dock = System.Windows.Forms.DockStyle.Fill;
		this.graph.Location = new System.Drawing.Point(186, 0);
		this.graph.Name = "graph";
		this.graph.Size = new System.Drawing.Size(701, 430);
		this.graph.TabIndex = 1;
		// 
		// lstGraphTypes
		// 
		this.lstGraphTypes.CheckBoxDataMember = "";
		this.lstGraphTypes.Dock = System.Windows.Forms.DockStyle.Left;
		this.lstGraphTypes.IntegralHeight = false;
		this.lstGraphTypes.Location = new System.Drawing.Point(0, 0);
		this.lstGraphTypes.Name = "lstGraphTypes";
		this.lstGraphTypes.Size = new System.Drawing.Size(186, 430);
		this.lstGraphTypes.TabIndex = 0;
		// 
		// btnPrint
		// 
		this.btnPrint.Location = new System.Drawing.Point(670, 483);
		this.btnPrint.Name = "btnPrint";
		this.btnPrint.Size = new System.Drawing.Size(75, 23);
		this.btnPrint.TabIndex = 9;
		this.btnPrint.Text = "Print...";
		// 
		// btnCopy
		// 
		this.btnCopy.Location = new System.Drawing.Point(751, 483);
		this.btnCopy.Name = "btnCopy";
		this.btnCopy.Size = new System.Drawing.Size(75, 23);
		this.btnCopy.TabIndex = 10;
		this.btnCopy.Text = "Copy";
		// 
		// btnClose
		// 
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(832, 483);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 11;
		this.btnClose.Text = "&Close";
		// 
		// FormEnergyReport
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(919, 518);
		this.Controls.Add(this.btnPrint);
		this.Controls.Add(this.btnCopy);
		this.Controls.Add(this.btnClose);
		this.Controls.Add(this.tabControl);
		this.Name = "FormEnergyReport";
		this.Text = "FormEnergyReport";
		this.tabControl.ResumeLayout(false);
		this.ntpTable.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
		this.ntpChart.ResumeLayout(false);
		base.ResumeLayout(false);
	}

	/// <summary>
	/// Remembered across form instances; read in FillGraphTypes and written on closing.
	/// </summary>
	private static int lastGraphType = 0;

	/// <summary>
	/// Index 0 titles the label column and the X axis; index 3 is filled by CreateColumns with a
	/// unit suffix.
	/// </summary>
	private static readonly string[] columnTitles = new string[7]
	{
		Localizer2.GetLocalizedString("3249"),
		Localizer2.GetLocalizedString("9475"),
		Localizer2.GetLocalizedString("9476"),
		string.Empty,
		Localizer2.GetLocalizedString("9477"),
		Localizer2.GetLocalizedString("9478"),
		Localizer2.GetLocalizedString("9479")
	};
}
