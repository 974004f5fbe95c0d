/*
 * Runs a duration-frequency analysis of one time series on a background thread and shows the
 * results in a dialog with three tabs: a ranked table, a return-period table and a scatter graph.
 * The constructor gives the series and the analysis settings to an IdfCurveBuilder. When the form
 * is first shown, a BackgroundWorker calls its Run. On completion, the builder's eventTable and
 * summaryTable are bound to the grids, and PlotIdfGraph fills graphLogIFD through the builder.
 * Static helpers for labels, ranks, plotting positions, fit statistics, series plots and table
 * annotations are exposed as internal or public. Closing the form or pressing Cancel sets the
 * builder's cancel flag, and a cancelled run closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;
using Nevron.System;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

public class FormEventDurationAnalysis : HelpAwareForm
{
	/// <summary>
	/// Durations in minutes, index-aligned with GetDurationLabels: 5 to 60 minutes, then 2 to 24
	/// hours expressed as 120 to 1440.
	/// </summary>
	internal static readonly int[] DurationMinutes;

	/// <summary>
	/// Lazily built cache; ResetCaches sets it to null so the next getter call rebuilds it from the
	/// current localized strings.
	/// </summary>
	private static string[] durationLabels;

	private static string[] abcGroupLabels;

	/// <summary>
	/// Five entries, used as both the column names and the header texts of gridABC.
	/// </summary>
	private static string[] abcSubgroupLabels;

	/// <summary>
	/// The value 2 equals the gridABC column index that InitializeAbcGrid hides and the copy
	/// helpers skip when periodAnalysis.isEnabled is false.
	/// </summary>
	internal const int HiddenColumnIndex = 2;

	internal const int FormPadding = 4;

	/// <summary>
	/// Six labels, index-aligned with ReturnPeriods.
	/// </summary>
	private static string[] returnPeriodLabels;

	/// <summary>
	/// Return periods in years; GetSeriesColors sizes its array from this length.
	/// </summary>
	internal static readonly int[] ReturnPeriods;

	private TimeSeriesType timeSeries;

	private PeriodAnalysis periodAnalysis;

	/// <summary>
	/// Drop-down on barIFD; SetupTabsAndToolbar fills it with the four copy commands below.
	/// </summary>
	private NCommand optionsPopupCommand;

	private NCommand pageCommandOne;

	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	private NCommand editShapeCommand;

	/// <summary>
	/// Stays null until the Shown handler creates it, which is why FormClosing checks it for null.
	/// </summary>
	private BackgroundWorker worker;

	private IdfCurveBuilder curveBuilder;

	/// <summary>
	/// Filled lazily by GetSeriesColors; ResetCaches does not clear it.
	/// </summary>
	internal static Color[] SeriesColors;

	private IContainer components;

	private Control4 tabControl;

	private NTabPage ntpTable;

	private ScrollableDataGridView gridRank;

	private NTabPage ntpLogIFD;

	private Gigasoft.ProEssentials.Pesgo graphLogIFD;

	private StyledToolbar barIFD;

	/// <summary>
	/// Checked state selects log or linear axes for graphLogIFD; SetInitialState turns it on, so
	/// the first plot uses log axes.
	/// </summary>
	private NCommand flagCommand;

	private NTabPage ntpReturnPeriod;

	private ScrollableDataGridView gridReturn;

	/// <summary>
	/// Sits on the form itself rather than inside a tab page, and is hidden on load.
	/// </summary>
	private ScrollableDataGridView gridABC;

	private Gigasoft.ProEssentials.Pesgo graphB;

	private Gigasoft.ProEssentials.Pesgo graphA;

	private NUIPanel pnlIFD;

	private NButton btnCancel;

	/// <summary>
	/// Builds ten labels from two localized formats: minute counts for the first five and hour
	/// counts for the last five. Index 5, for example, gives a label for 2 hours, which matches
	/// DurationMinutes[5] = 120.
	/// </summary>
	internal static string[] GetDurationLabels()
	{
		if (durationLabels == null)
		{
			string arg = Localizer2.GetLocalizedString("5293");
			string arg2 = Localizer2.GetLocalizedString("4875");
			durationLabels = new string[10]
			{
				string.Format(arg, 5),
				string.Format(arg, 10),
				string.Format(arg, 15),
				string.Format(arg, 30),
				string.Format(arg, 60),
				string.Format(arg2, 2),
				string.Format(arg2, 3),
				string.Format(arg2, 6),
				string.Format(arg2, 12),
				string.Format(arg2, 24)
			};
		}
		return durationLabels;
	}

	internal static string[] GetAbcGroupLabels()
	{
		if (abcGroupLabels == null)
		{
			abcGroupLabels = new string[4]
			{
				Localizer2.GetLocalizedString("4879"),
				"A",
				"B",
				Localizer2.GetLocalizedString("4880")
			};
		}
		return abcGroupLabels;
	}

	internal static string[] GetAbcSubgroupLabels()
	{
		if (abcSubgroupLabels == null)
		{
			abcSubgroupLabels = new string[5]
			{
				Localizer2.GetLocalizedString("4881"),
				"a",
				"b",
				"c",
				Localizer2.GetLocalizedString("4880")
			};
		}
		return abcSubgroupLabels;
	}

	/// <summary>
	/// One localized format applied to 2, 5, 10, 25, 50 and 100, the same values as ReturnPeriods.
	/// </summary>
	internal static string[] GetReturnPeriodLabels()
	{
		if (returnPeriodLabels == null)
		{
			string arg = Localizer2.GetLocalizedString("4882");
			returnPeriodLabels = new string[6]
			{
				string.Format(arg, 2),
				string.Format(arg, 5),
				string.Format(arg, 10),
				string.Format(arg, 25),
				string.Format(arg, 50),
				string.Format(arg, 100)
			};
		}
		return returnPeriodLabels;
	}

	/// <summary>
	/// Clears the four label caches so they are rebuilt, for example after a language change;
	/// SeriesColors is not included.
	/// </summary>
	public static void ResetCaches()
	{
		durationLabels = null;
		abcGroupLabels = null;
		abcSubgroupLabels = null;
		returnPeriodLabels = null;
	}

	/// <summary>
	/// Fills the two value arrays once per process. The labels stay unbuilt until a getter first
	/// asks for them.
	/// </summary>
	static FormEventDurationAnalysis()
	{
		DurationMinutes = new int[10] { 5, 10, 15, 30, 60, 120, 180, 360, 720, 1440 };
		ReturnPeriods = new int[6] { 2, 5, 10, 25, 50, 100 };
		ResetCaches();
	}

	/// <summary>
	/// Order matters here. setText and CreateCopyCommands touch controls that InitializeComponent
	/// creates, and CreateCopyCommands copies tab texts that setText has just set. StartPosition is
	/// Manual because CenterOnScreen sets Location during Load.
	/// </summary>
	public FormEventDurationAnalysis(FormMain formMain, TimeSeriesType series, PeriodAnalysis analysis)
	{
		HelpTopic = 22;
		base.Owner = formMain;
		curveBuilder = new IdfCurveBuilder();
		curveBuilder.SetSource(series, analysis);
		timeSeries = series;
		periodAnalysis = analysis;
		InitializeComponent();
		setText();
		base.FormClosing += FormEventDurationAnalysis_FormClosing;
		base.Resize += FormEventDurationAnalysis_Resize;
		base.StartPosition = FormStartPosition.Manual;
		FormMain.ApplyButtonTheme(this);
		CreateCopyCommands();
	}

	/// <summary>
	/// Creates the copy commands and wires their handlers. They are attached to optionsPopupCommand
	/// later, in SetupTabsAndToolbar.
	/// </summary>
	private void CreateCopyCommands()
	{
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_copy;
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("451");
		optionsPopupCommand.Properties.Style = CommandStyle.ImageAndText;
		optionsPopupCommand.Properties.ShowArrowStyle = ShowArrowStyle.WhenNeeded;
		optionsPopupCommand.Properties.DropDownBehavior = DropDownBehavior.Normal;
		pageCommandOne = new NCommand();
		pageCommandOne.Properties.Text = ntpTable.Text;
		pageCommandOne.Click += pageCommandOne_Click;
		editShapeCommand = new NCommand();
		editShapeCommand.Properties.Text = ntpReturnPeriod.Text;
		editShapeCommand.Click += editShapeCommand_Click;
		pageCommandTwo = new NCommand();
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("4902");
		pageCommandTwo.Click += pageCommandTwo_Click;
		pageCommandThree = new NCommand();
		pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("4903");
		pageCommandThree.Click += pageCommandThree_Click;
	}

	/// <summary>
	/// ntpTable.Text set here is replaced during Load by SetupTabsAndToolbar with a format that
	/// includes the series function type.
	/// </summary>
	protected override void setText()
	{
		ntpTable.Text = Localizer2.GetLocalizedString("4893");
		ntpLogIFD.Text = Localizer2.GetLocalizedString("4895");
		flagCommand.Properties.Text = Localizer2.GetLocalizedString("4891");
		ntpReturnPeriod.Text = Localizer2.GetLocalizedString("4896");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		Text = Localizer2.GetLocalizedString("4897");
	}

	/// <summary>
	/// For example, 30 returns true and 45 returns false.
	/// </summary>
	internal static bool IsDurationMinute(int minutes)
	{
		return ContainsValue(DurationMinutes, minutes);
	}

	/// <summary>
	/// Linear scan; an empty array returns false.
	/// </summary>
	internal static bool ContainsValue(int[] values, int value)
	{
		for (int i = 0; i < values.Length; i++)
		{
			if (values[i] == value)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Keeps a 12 px margin on the right and bottom and aligns Cancel's right edge with the tab
	/// control's right edge. With a client width of 1130 and the tab at x = 12, the tab width
	/// becomes 1130 − 12 − 12 = 1106.
	/// </summary>
	private void FormEventDurationAnalysis_Resize(object sender, EventArgs e)
	{
		int num = base.ClientSize.Width - 12;
		tabControl.Width = num - tabControl.Location.X;
		tabControl.Height = base.ClientSize.Height - 12 - tabControl.Location.Y;
		btnCancel.Location = new Point(tabControl.Bounds.Right - btnCancel.Width, btnCancel.Location.Y);
	}

	/// <summary>
	/// If the calculation is still running, both the builder and the worker are asked to stop. The
	/// three graphs are then disposed. Worker_RunWorkerCompleted checks IsDisposed because it can
	/// fire after this handler has run.
	/// </summary>
	private void FormEventDurationAnalysis_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (worker != null && worker.IsBusy)
		{
			curveBuilder.Cancel();
			worker.CancelAsync();
		}
		graphA.Dispose();
		graphB.Dispose();
		graphLogIFD.Dispose();
	}

	/// <summary>
	/// A negative selected index means no starting duration, so the form closes before any setup.
	/// Otherwise the Shown handler is attached here, so the calculation starts only once the form
	/// is visible.
	/// </summary>
	private void FormEventDurationAnalysis_Load(object sender, EventArgs e)
	{
		if (periodAnalysis.GetSelectedIndex() < 0)
		{
			base.Close();
		}
		else
		{
			CenterOnScreen();
			NUIManager.ApplyPalette(this);
			base.BackColor = NUIManager.Palette.Control;
			SetupTabsAndToolbar();
			base.Shown += FormEventDurationAnalysis_Shown;
			ApplyNullValueStyle();
			AppHelpers.ApplyGridStyle(gridRank, false, 23, true);
			InitializeReturnGrid();
			InitializeAbcGrid();
			SetInitialState();
		}
	}

	/// <summary>
	/// The graphs stay hidden until results exist; PlotIdfGraph makes graphLogIFD visible.
	/// </summary>
	private void SetInitialState()
	{
		gridRank.ReadOnly = true;
		gridRank.ScrollBars = ScrollBars.Both;
		graphLogIFD.Visible = false;
		graphA.Visible = false;
		graphB.Visible = false;
		flagCommand.Checked = true;
	}

	/// <summary>
	/// Shares the grid width, less 22 px, equally between columns. A width of 361 with 7 columns
	/// gives (361 − 22) / 7 = 48 px each. It needs at least one column, so it runs only after
	/// summaryTable is bound.
	/// </summary>
	private void FitReturnGridColumns()
	{
		gridReturn.SelectionMode = DataGridViewSelectionMode.CellSelect;
		int num = (gridReturn.Width - 22) / gridReturn.Columns.Count;
		for (int i = 0; i < gridReturn.Columns.Count; i++)
		{
			gridReturn.Columns[i].Width = num;
		}
	}

	/// <summary>
	/// Adds one column per subgroup label and one row per return period. Only the first cell of
	/// each row is filled; the other cells stay null and display the NullValue text set by
	/// ApplyNullValueStyle. When showLabels is false, the last header is replaced with fixed text.
	/// </summary>
	private void InitializeAbcGrid()
	{
		for (int i = 0; i < GetAbcSubgroupLabels().Length; i++)
		{
			gridABC.Columns.Add(GetAbcSubgroupLabels()[i], GetAbcSubgroupLabels()[i]);
		}
		if (!periodAnalysis.showLabels)
		{
			gridABC.Columns[gridABC.Columns.Count - 1].HeaderText = "Residuals";
		}
		AppHelpers.ApplyGridStyle(gridABC, false, 23, true);
		gridABC.Visible = false;
		gridABC.ReadOnly = true;
		// The same array serves every row; only element 0 changes between rows.
		object[] array = new object[gridABC.Columns.Count];
		for (int j = 0; j < GetReturnPeriodLabels().Length; j++)
		{
			array[0] = GetReturnPeriodLabels()[j];
			gridABC.Rows.Add(array);
		}
		// Column 2 is hidden here. GetRowText and GetHeaderText apply the same rule so that copied
		// text matches what the grid shows.
		if (!periodAnalysis.isEnabled)
		{
			gridABC.Columns[2].Visible = false;
		}
	}

	private void InitializeReturnGrid()
	{
		AppHelpers.ApplyGridStyle(gridReturn, false, 23, true);
		gridReturn.ReadOnly = true;
	}

	/// <summary>
	/// Clamps the 1130×888 size to the screen's working area, keeping 22 px spare in height, then
	/// centers the form in that space. On a 1920×1040 area the height 888 fits within 1018, and the
	/// location becomes ((1920 − 1130) / 2, (1018 − 888) / 2) = (395, 65).
	/// </summary>
	private void CenterOnScreen()
	{
		int width = 1130;
		int height = 888;
		Rectangle workingArea = Screen.GetWorkingArea(this);
		if (width > workingArea.Width)
		{
			width = workingArea.Width;
		}
		if (height > workingArea.Height - 22)
		{
			height = workingArea.Height - 22;
		}
		base.Size = new Size(width, height);
		width = (workingArea.Width - width) / 2;
		height = (workingArea.Height - 22 - height) / 2;
		base.Location = new Point(width, height);
	}

	/// <summary>
	/// Both collections are cleared first, so calling this again does not duplicate pages or
	/// commands. The pages are re-added in the order table, return period, graph. pageCommandOne's
	/// text is refreshed because ntpTable.Text changes just above. BeginGroup on pageCommandTwo
	/// separates the two text copies from the two image copies.
	/// </summary>
	private void SetupTabsAndToolbar()
	{
		tabControl.TabPages.Clear();
		optionsPopupCommand.Commands.Clear();
		barIFD.BackgroundType = BackgroundType.Transparent;
		tabControl.TabPages.AddRange(new NTabPage[3] { ntpTable, ntpReturnPeriod, ntpLogIFD });
		ntpTable.Text = string.Format(Localizer2.GetLocalizedString("4907"), timeSeries.Fn.Type);
		barIFD.Commands.Add(optionsPopupCommand);
		barIFD.ImageTextRelation = ImageTextRelation.ImageOnly;
		pageCommandTwo.Properties.BeginGroup = true;
		pageCommandOne.Properties.Text = ntpTable.Text;
		optionsPopupCommand.Commands.AddRange(new NCommand[4] { pageCommandOne, editShapeCommand, pageCommandTwo, pageCommandThree });
	}

	/// <summary>
	/// One cloned style is shared by all three grids, so every null cell shows
	/// FormMain.localizedLabel6.
	/// </summary>
	private void ApplyNullValueStyle()
	{
		DataGridViewCellStyle dataGridViewCellStyle = gridRank.DefaultCellStyle.Clone();
		dataGridViewCellStyle.NullValue = FormMain.localizedLabel6;
		gridRank.DefaultCellStyle = dataGridViewCellStyle;
		gridReturn.DefaultCellStyle = dataGridViewCellStyle;
		gridABC.DefaultCellStyle = dataGridViewCellStyle;
	}

	/// <summary>
	/// Refresh paints the form before the work starts. ResetCursor in the finally block runs as
	/// soon as RunWorkerAsync returns, not when the work ends. The catch only sees failures that
	/// happen while starting the worker.
	/// </summary>
	private void FormEventDurationAnalysis_Shown(object sender, EventArgs e)
	{
		Refresh();
		try
		{
			AppHelpers.ShowWaitCursor();
			btnCancel.Click += btnCancel_Click;
			worker = new BackgroundWorker();
			worker.DoWork += Worker_DoWork;
			worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
			worker.WorkerSupportsCancellation = true;
			worker.RunWorkerAsync();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Measures the span from the first to the last timestamp in 365-day years, adds one year when
	/// the leftover days exceed the year count, and never returns less than 1. For 800 days: 800 /
	/// 365 = 2, leftover 70 &gt; 2, so the result is 3. For 100 days the count is 0, which becomes
	/// 1. Time must be non-empty.
	/// </summary>
	internal static int ComputeReturnPeriodYears(TimeSeriesType series)
	{
		DateTime dateTime = series.Time[0];
		TimeSpan timeSpan = series.Time[series.Time.Length - 1] - dateTime;
		int num = (int)timeSpan.TotalDays / 365;
		if (timeSpan.TotalDays - (double)(365 * num) > (double)num)
		{
			num++;
		}
		if (num == 0)
		{
			num = 1;
		}
		return num;
	}

	/// <summary>
	/// Only sets the builder's cancel flag; the completion handler then closes the form.
	/// </summary>
	private void btnCancel_Click(object sender, EventArgs e)
	{
		curveBuilder.Cancel();
	}

	/// <summary>
	/// Binds the two result tables and sizes the columns. The rank column is 28 px wide, and the
	/// other columns share the remaining width after 18 px for the scrollbar. A width of 1064 with
	/// 11 columns gives (1064 − 18 − 28) / 10 = 101 px each. At least two columns are needed.
	/// </summary>
	private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		if (base.IsDisposed)
		{
			return;
		}
		if (curveBuilder.IsCancelled)
		{
			base.Close();
			return;
		}
		btnCancel.Visible = false;
		gridRank.DataSource = curveBuilder.eventTable;
		gridReturn.DataSource = curveBuilder.summaryTable;
		FitReturnGridColumns();
		int num = 28;
		gridRank.Columns[0].Width = 28;
		num = (gridRank.Width - 18 - 28) / (gridRank.Columns.Count - 1);
		for (int i = 1; i < gridRank.Columns.Count; i++)
		{
			gridRank.Columns[i].Width = num;
		}
		PlotIdfGraph();
	}

	/// <summary>
	/// Runs on a worker thread and touches only curveBuilder, not any control.
	/// </summary>
	private void Worker_DoWork(object sender, DoWorkEventArgs e)
	{
		curveBuilder.Run();
	}

	/// <summary>
	/// Expects values already sorted, so equal values sit next to each other. Each tie takes the
	/// rank of the first value in its run, and the next distinct value gets its 1-based position:
	/// [9, 7, 7, 5] gives [1, 2, 2, 4]. The list must hold at least one value, because array[0] is
	/// always set.
	/// </summary>
	public static int[] ComputeRanks(List<float> values)
	{
		int[] array = new int[values.Count];
		array[0] = 1;
		int i = 1;
		while (i < array.Length)
		{
			while (i < array.Length && values[i] == values[i - 1])
			{
				array[i] = array[i - 1];
				i++;
			}
			if (i < array.Length)
			{
				array[i] = i + 1;
				i++;
			}
		}
		return array;
	}

	/// <summary>
	/// Maps a 1-based rank among count values to an exceedance fraction using the selected formula;
	/// unlisted values fall back to rank / (count + 1), as Weibull does. For rank 1 of 10: Weibull
	/// gives 1/11 ≈ 0.091, Hazen gives 0.05, Gringorten gives 0.56 / 10.12 ≈ 0.055. In Custom, an
	/// offset of 0 gives Weibull and 0.5 gives Hazen.
	/// </summary>
	public static double ComputePlottingPosition(PeriodAnalysis analysis, double rank, double count)
	{
		double result = 0.0;
		switch (analysis.plottingPosition)
		{
			default:
				result = rank / (count + 1.0);
				break;
			case FormIDFOptions.TPlottingPositions.California:
				result = rank / count;
				break;
			case FormIDFOptions.TPlottingPositions.Unknown:
				result = (rank - 1.0) / count;
				break;
			case FormIDFOptions.TPlottingPositions.Hazen:
				result = (rank - 0.5) / count;
				break;
			case FormIDFOptions.TPlottingPositions.Chegodayev:
				result = (rank - 0.3) / (count + 0.4);
				break;
			case FormIDFOptions.TPlottingPositions.Weibull:
				result = rank / (count + 1.0);
				break;
			case FormIDFOptions.TPlottingPositions.Blom:
				result = (rank - 0.375) / (count + 0.25);
				break;
			case FormIDFOptions.TPlottingPositions.Gringorten:
				result = (rank - 0.44) / (count + 0.12);
				break;
			case FormIDFOptions.TPlottingPositions.Cunnane:
				result = (rank - 0.4) / (count + 0.2);
				break;
			case FormIDFOptions.TPlottingPositions.Custom:
				result = (rank - analysis.offset) / (count + 1.0 - 2.0 * analysis.offset);
				break;
		}
		return result;
	}

	/// <summary>
	/// Settings shared by every graph in this form. The main form's appearance and legend layout
	/// are applied last, so they win where they overlap with these.
	/// </summary>
	internal static void ApplyGraphDefaults(Gigasoft.ProEssentials.Pesgo graph)
	{
		GigaChart.ApplyDefaultGraphSetup(graph);
		graph.PeColor.BitmapGradientMode = true;
		graph.PeColor.Text = Color.Black;
		graph.PeColor.Desk = Color.White;
		graph.PeColor.GraphForeground = Color.Gray;
		graph.PeConfigure.ImageAdjustTop = 50;
		graph.PeConfigure.ImageAdjustBottom = 50;
		graph.PeConfigure.ImageAdjustLeft = 50;
		graph.PeData.UsingXDataii = false;
		graph.PeData.DateTimeMode = false;
		graph.PeGrid.Option.LogScaleExpLabels = false;
		graph.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.None;
		graph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
		graph.PePlot.Allow.Spline = false;
		graph.PePlot.Allow.PointsPlusSpline = false;
		graph.PePlot.Allow.Area = false;
		graph.PeUserInterface.Scrollbar.ScrollingHorzZoom = false;
		graph.PeUserInterface.Menu.AnnotationControl = false;
		graph.PeUserInterface.HotSpot.Data = true;
		graph.PeUserInterface.HotSpot.Size = HotSpotSize.Large;
		graph.PeUserInterface.Cursor.PromptTracking = true;
		AppContext.MainForm.Graph.ApplyGraphAppearance(graph);
		AppContext.MainForm.Graph.ApplyLegendLayout(graph);
	}

	/// <summary>
	/// Builds two subsets per duration, from the selected index to the end of the list. The first
	/// half of the labels are plain durations; the second half use a localized format. With
	/// selected index 2 there are 8 durations, so 16 subsets, and each subset has one point per
	/// gridRank row. If gridRank has no rows, nothing is plotted and the graph stays hidden.
	/// </summary>
	private void PlotIdfGraph()
	{
		string[] array = GetDurationLabels();
		try
		{
			graphLogIFD.Visible = false;
			int rows = gridRank.Rows.Count;
			// Total value count handed to PlotResults: rows × subsets.
			int num = rows * (array.Length - periodAnalysis.GetSelectedIndex()) * 2;
			if (num >= 1)
			{
				graphLogIFD.PeData.X.Clear();
				graphLogIFD.PeData.Y.Clear();
				graphLogIFD.PeData.Points = rows;
				graphLogIFD.PeData.Subsets = (array.Length - periodAnalysis.GetSelectedIndex()) * 2;
				curveBuilder.PlotResults(graphLogIFD, num);
				graphLogIFD.PeGrid.WorkingAxis = 0;
				graphLogIFD.PeString.SubTitle = string.Format(Localizer2.GetLocalizedString("4918"), timeSeries.ID);
				int labelIndex = 0;
				int durationIndex = periodAnalysis.GetSelectedIndex();
				while (durationIndex < array.Length)
				{
					graphLogIFD.PeString.SubsetLabels[labelIndex] = string.Format("{0}", array[durationIndex]);
					labelIndex++;
					durationIndex++;
				}
				// Restarts at the selected index so the second half of the labels lines up with
				// the second set of subsets.
				durationIndex = periodAnalysis.GetSelectedIndex();
				while (durationIndex < array.Length)
				{
					graphLogIFD.PeString.SubsetLabels[labelIndex] = string.Format(Localizer2.GetLocalizedString("4919"), array[durationIndex]);
					labelIndex++;
					durationIndex++;
				}
				// Defaults are applied after the data and labels, and the axis scale is set after
				// the defaults.
				ApplyGraphDefaults(graphLogIFD);
				if (flagCommand.Checked)
				{
					graphLogIFD.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Log;
					graphLogIFD.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Log;
				}
				else
				{
					graphLogIFD.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Linear;
					graphLogIFD.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Linear;
				}
				graphLogIFD.PeGrid.WorkingAxis = 0;
				graphLogIFD.PeString.XAxisLabel = Localizer2.GetLocalizedString("4742");
				graphLogIFD.PeString.YAxisLabel = timeSeries.Fn.Name;
				graphLogIFD.PePlot.Method = SGraphPlottingMethod.Point;
				graphLogIFD.Visible = true;
				graphLogIFD.PeFunction.ReinitializeResetImage();
				graphLogIFD.Refresh();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Flips the state, then rebuilds the whole graph.
	/// </summary>
	private void flagCommand_Click(object sender, CommandEventArgs e)
	{
		flagCommand.Checked = !flagCommand.Checked;
		PlotIdfGraph();
	}

	/// <summary>
	/// Returns 1 − SSres / SStot. Observed [1, 2, 3] with predicted [1, 2, 4] gives mean 2, SStot 2
	/// and SSres 1, so 0.5. If all observed values are equal, SStot is 0 and the double division
	/// yields NaN or −Infinity rather than throwing. predicted must be at least as long as
	/// observed.
	/// </summary>
	internal static double ComputeRSquared(double[] observed, double[] predicted)
	{
		double num = 0.0;
		for (int i = 0; i < observed.Length; i++)
		{
			num += observed[i];
		}
		double mean = num / (double)observed.Length;
		double totalSquares = 0.0;
		for (int i = 0; i < observed.Length; i++)
		{
			num = observed[i] - mean;
			totalSquares += num * num;
		}
		double residualSquares = 0.0;
		for (int i = 0; i < observed.Length; i++)
		{
			num = observed[i] - predicted[i];
			residualSquares += num * num;
		}
		return 1.0 - residualSquares / totalSquares;
	}

	/// <summary>
	/// Colors are index-aligned with ReturnPeriods, one per return period.
	/// </summary>
	internal static Color[] GetSeriesColors()
	{
		if (SeriesColors == null)
		{
			SeriesColors = new Color[ReturnPeriods.Length];
			SeriesColors[0] = Color.FromArgb(184, 134, 11);
			SeriesColors[1] = Color.FromArgb(255, 165, 0);
			SeriesColors[2] = Color.FromArgb(60, 179, 113);
			SeriesColors[3] = Color.FromArgb(30, 144, 255);
			SeriesColors[4] = Color.FromArgb(123, 104, 238);
			SeriesColors[5] = Color.FromArgb(205, 92, 92);
		}
		return SeriesColors;
	}

	/// <summary>
	/// Replaces the graph's data with the given x and y arrays. On a log scale, zero y values are
	/// overwritten in the caller's own array with −99999 before upload. Log mode without
	/// hideDurationTicks adds x-axis tick annotations; any other case clears them. The axis scale
	/// is set after ReinitializeResetImage.
	/// </summary>
	internal static void PlotSeries(Gigasoft.ProEssentials.Pesgo graph, bool logScale, float[] xValues, float[] yValues, string label, bool hideDurationTicks)
	{
		graph.PeData.X.Clear();
		graph.PeData.Y.Clear();
		if (logScale)
		{
			for (int i = 0; i < yValues.Length; i++)
			{
				if (yValues[i] == 0f)
				{
					yValues[i] = -99999f;
				}
			}
		}
		Gigasoft.ProEssentials.Api.PEvsetW(graph.PeSpecial.HObject, 2135, xValues, xValues.Length);
		Gigasoft.ProEssentials.Api.PEvsetW(graph.PeSpecial.HObject, 2140, yValues, yValues.Length);
		graph.PeGrid.WorkingAxis = 0;
		graph.PeString.SubTitle = string.Empty;
		graph.PeString.YAxisLabel = string.Format(Localizer2.GetLocalizedString("4916"), label);
		ApplyGraphDefaults(graph);
		graph.PePlot.Method = SGraphPlottingMethod.Point;
		graph.Visible = true;
		if (logScale && !hideDurationTicks)
		{
			graph.PeAnnotation.Line.BottomMargin = "xx";
			int[] array = new int[7] { 10, 15, 20, 30, 40, 50, 60 };
			int[] array2 = new int[8] { 2, 3, 4, 5, 10, 15, 20, 24 };
			int num = 0;
			for (int i = 0; i < array.Length; i++)
			{
				graph.PeAnnotation.Line.XAxisType[num] = LineAnnotationType.XOnly;
				// Minute ticks are placed in hours, so 15 maps to 15 / 60 = 0.25. The hour ticks
				// below use their values as they stand, giving 15 annotations in all.
				graph.PeAnnotation.Line.XAxis[num] = array[i] / 60.0;
				graph.PeAnnotation.Line.XAxisText[num] = "|h " + array[i].ToString();
				num++;
			}
			for (int i = 0; i < array2.Length; i++)
			{
				graph.PeAnnotation.Line.XAxisType[num] = LineAnnotationType.XOnly;
				graph.PeAnnotation.Line.XAxis[num] = array2[i];
				graph.PeAnnotation.Line.XAxisText[num] = "|h " + array2[i].ToString();
				num++;
			}
			graph.PeAnnotation.Line.TextSize = 110;
			graph.PeGrid.Option.ShowXAxis = ShowAxis.AxisLabels;
			graph.PeString.XAxisLabel = Localizer2.GetLocalizedString("4923");
			graph.PeAnnotation.InFront = true;
			graph.PeAnnotation.Show = true;
		}
		else
		{
			graph.PeAnnotation.Line.BottomMargin = string.Empty;
			graph.PeAnnotation.Line.XAxisText.Clear();
			graph.PeAnnotation.Line.XAxis.Clear();
			graph.PeAnnotation.Line.XAxisType.Clear();
			graph.PeGrid.Option.ShowXAxis = ShowAxis.All;
			graph.PeString.XAxisLabel = Localizer2.GetLocalizedString("4139");
		}
		graph.PeFunction.ReinitializeResetImage();
		if (logScale)
		{
			graph.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Log;
			graph.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Log;
		}
		else
		{
			graph.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Linear;
			graph.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Linear;
		}
		graph.Refresh();
	}

	/// <summary>
	/// Copies a DataTable into the graph's table annotation: one header row of captions, then one
	/// row per data row, so 6 data rows make 7 annotation rows. The first column is left-aligned;
	/// the other headers are centered with six spaces of lead, and their data is right-aligned.
	/// When show is false or table is null, rows and columns are set to 0.
	/// </summary>
	internal static void FillTableAnnotation(Gigasoft.ProEssentials.Pesgo graph, bool show, DataTable table)
	{
		graph.PeAnnotation.Table.Working = 0;
		graph.PeAnnotation.Table.Text.Clear();
		graph.PeAnnotation.Table.Justification.Clear();
		graph.PeAnnotation.Table.ColumnWidth.Clear();
		if (show && table != null)
		{
			int count = table.Columns.Count;
			graph.PeAnnotation.Table.Rows = table.Rows.Count + 1;
			graph.PeAnnotation.Table.Columns = count;
			graph.PeAnnotation.Table.TextSize = 88;
			for (int i = 0; i < count; i++)
			{
				graph.PeAnnotation.Table.ColumnWidth[i] = 8;
			}
			for (int i = 0; i < count; i++)
			{
				if (i == 0)
				{
					graph.PeAnnotation.Table.Text[0, i] = table.Columns[i].Caption;
					graph.PeAnnotation.Table.Justification[0, i] = TAJustification.Left;
				}
				else
				{
					graph.PeAnnotation.Table.Text[0, i] = "      " + table.Columns[i].Caption;
					graph.PeAnnotation.Table.Justification[0, i] = TAJustification.Center;
				}
			}
			for (int i = 0; i < table.Rows.Count; i++)
			{
				for (int j = 0; j < count; j++)
				{
					// DBNull cells pass this check, and their ToString gives an empty string.
					if (table.Rows[i].ItemArray[j] == null)
					{
						graph.PeAnnotation.Table.Text[i + 1, j] = string.Empty;
					}
					else
					{
						graph.PeAnnotation.Table.Text[i + 1, j] = table.Rows[i].ItemArray[j].ToString();
					}
					if (j == 0)
					{
						graph.PeAnnotation.Table.Justification[i + 1, j] = TAJustification.Left;
					}
					else
					{
						graph.PeAnnotation.Table.Justification[i + 1, j] = TAJustification.Right;
					}
				}
			}
			graph.PeAnnotation.Table.Show = true;
			graph.PeAnnotation.Table.Location = SGraphTALocation.BottomRight;
			graph.PeAnnotation.Table.Border = TABorder.SingleLine;
			graph.PeAnnotation.Table.BackColor = Color.White;
			graph.PeAnnotation.Table.ForeColor = Color.Black;
			graph.PeAnnotation.Table.GradientStyle = PlotGradientStyle.None;
			graph.PeAnnotation.Table.BevelStyle = BevelStyle.None;
			graph.PeAnnotation.Table.HeaderColumn = false;
			graph.PeAnnotation.Table.HeaderRows = 0;
			graph.PeAnnotation.Table.Font = graph.PeFont.Label.Font;
			graph.Refresh();
		}
		else
		{
			graph.PeAnnotation.Table.Rows = 0;
			graph.PeAnnotation.Table.Columns = 0;
			graph.Refresh();
		}
	}

	/// <summary>
	/// Sum of squared differences: [1, 2, 3] against [1, 2, 4] gives 1. An empty input gives 0.
	/// </summary>
	internal static double ComputeSumSquaredError(double[] observed, double[] predicted)
	{
		double num = 0.0;
		for (int i = 0; i < observed.Length; i++)
		{
			num += (observed[i] - predicted[i]) * (observed[i] - predicted[i]);
		}
		return num;
	}

	/// <summary>
	/// Values not listed return null; AppendHeader's string concatenation then adds nothing.
	/// </summary>
	internal static string GetPlottingPositionName(FormIDFOptions.TPlottingPositions position)
	{
		return position switch
		{
			FormIDFOptions.TPlottingPositions.California => Localizer2.GetLocalizedString("4766"), 
			FormIDFOptions.TPlottingPositions.Unknown => Localizer2.GetLocalizedString("4767"), 
			FormIDFOptions.TPlottingPositions.Hazen => Localizer2.GetLocalizedString("4768"), 
			FormIDFOptions.TPlottingPositions.Chegodayev => Localizer2.GetLocalizedString("4769"), 
			FormIDFOptions.TPlottingPositions.Weibull => Localizer2.GetLocalizedString("4770"), 
			FormIDFOptions.TPlottingPositions.Blom => Localizer2.GetLocalizedString("4771"), 
			FormIDFOptions.TPlottingPositions.Gringorten => Localizer2.GetLocalizedString("4772"), 
			FormIDFOptions.TPlottingPositions.Cunnane => Localizer2.GetLocalizedString("8918"), 
			FormIDFOptions.TPlottingPositions.Custom => Localizer2.GetLocalizedString("110"), 
			_ => null, 
		};
	}

	/// <summary>
	/// Enlarges the graph for export, copies it as a metafile of fixed size, then restores the
	/// on-screen layout.
	/// </summary>
	private void pageCommandThree_Click(object sender, CommandEventArgs e)
	{
		try
		{
			GetExportSize(graphLogIFD, out var width, out var height);
			PrepareForExport(graphLogIFD, width, height, 4f);
			graphLogIFD.PeFunction.Image.EmfToClipboard(22960, 16510, EmfType.EmfPlusDual, EmfDC.Display, false);
			RestoreAfterExport(graphLogIFD);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Sizes a 9 × 6.5 inch image at the graph's DPI, falling back to the export DPI when a DPI
	/// reads 0, with a minimum of 1024×768. At 96 dpi, 864×624 is raised to 1024×768; at 300 dpi
	/// the result is 2700×1950.
	/// </summary>
	private void GetExportSize(Gigasoft.ProEssentials.Pesgo graph, out int width, out int height)
	{
		int dpiX = graph.PeFunction.Image.DpiX;
		if (dpiX == 0)
		{
			dpiX = graph.PeFunction.Image.ExportImageDpi;
		}
		int dpiY = graph.PeFunction.Image.DpiY;
		if (dpiY == 0)
		{
			dpiY = graph.PeFunction.Image.ExportImageDpi;
		}
		width = 9 * dpiX;
		height = (int)(6.5 * (double)dpiY);
		if (width < 1024)
		{
			width = 1024;
		}
		if (height < 768)
		{
			height = 768;
		}
	}

	/// <summary>
	/// The graph is undocked so that the explicit Size takes effect.
	/// </summary>
	private void PrepareForExport(Gigasoft.ProEssentials.Pesgo graph, int width, int height, float fontScale)
	{
		graph.Dock = DockStyle.None;
		graph.Size = new Size(width, height);
		graph.PeFont.SizeGlobalCntl = fontScale;
		graph.PePlot.PointSize = PointSize.Large;
		graph.PeColor.GridBold = true;
		graph.PeColor.GridBands = false;
		graph.Refresh();
	}

	/// <summary>
	/// Docking back to Fill returns the graph to its panel size.
	/// </summary>
	private void RestoreAfterExport(Gigasoft.ProEssentials.Pesgo graph)
	{
		graph.Dock = DockStyle.Fill;
		GigaChart.ApplyFontDefaults(graph);
		graph.PePlot.PointSize = PointSize.Medium;
		graph.PeColor.GridBold = false;
		graph.PeColor.GridBands = true;
		graph.Refresh();
	}

	/// <summary>
	/// Copies the return-period grid to the clipboard as tab-separated text under the common
	/// header.
	/// </summary>
	private void editShapeCommand_Click(object sender, CommandEventArgs e)
	{
		StringBuilder stringBuilder = new StringBuilder();
		AppendHeader(stringBuilder);
		AppendGrid(stringBuilder, ntpReturnPeriod.Text, gridReturn);
		Clipboard.SetText(stringBuilder.ToString());
		stringBuilder.Length = 0;
	}

	/// <summary>
	/// Copies the graph to the clipboard as a bitmap at the size from GetExportSize.
	/// </summary>
	private void pageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		try
		{
			GetExportSize(graphLogIFD, out var width, out var height);
			PrepareForExport(graphLogIFD, width, height, 4f);
			graphLogIFD.PeFunction.Image.BitmapToClipboard(width, height);
			RestoreAfterExport(graphLogIFD);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		StringBuilder stringBuilder = new StringBuilder();
		AppendHeader(stringBuilder);
		AppendGrid(stringBuilder, ntpTable.Text, gridRank);
		Clipboard.SetText(stringBuilder.ToString());
		stringBuilder.Length = 0;
	}

	/// <summary>
	/// Writes the series line, the averages line and the plotting-position line, then a blank line.
	/// Custom positions also append their offset as b.
	/// </summary>
	private void AppendHeader(StringBuilder builder)
	{
		builder.AppendLine(string.Format(Localizer2.GetLocalizedString("4924"), timeSeries.Fn.Name, timeSeries.ID));
		string empty = Localizer2.GetLocalizedString("4925") + "\t";
		empty = ((!periodAnalysis.showAverages) ? (empty + Localizer2.GetLocalizedString("4927")) : (empty + Localizer2.GetLocalizedString("4926")));
		builder.AppendLine(empty);
		empty = Localizer2.GetLocalizedString("4765") + ":\t" + GetPlottingPositionName(periodAnalysis.plottingPosition);
		if (periodAnalysis.plottingPosition == FormIDFOptions.TPlottingPositions.Custom)
		{
			empty = empty + " b = " + periodAnalysis.offset;
		}
		builder.AppendLine(empty);
		builder.AppendLine();
	}

	/// <summary>
	/// Writes the title, then the header line, then one tab-separated line per grid row.
	/// </summary>
	private void AppendGrid(StringBuilder builder, string title, DataGridView grid)
	{
		builder.AppendLine(title);
		string text = GetHeaderText(grid);
		builder.AppendLine(text);
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			text = GetRowText(grid, i);
			builder.AppendLine(text);
		}
	}

	/// <summary>
	/// Null cells become empty strings. Column 2 of gridABC is skipped under the same rule used in
	/// GetHeaderText, so the rows stay aligned with the header. A grid with no columns returns
	/// null.
	/// </summary>
	private string GetRowText(DataGridView grid, int rowIndex)
	{
		string text = null;
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			if (grid == gridABC && !periodAnalysis.isEnabled && i == 2)
			{
				continue;
			}
			string text2 = ((grid.Rows[rowIndex].Cells[i].Value != null) ? grid.Rows[rowIndex].Cells[i].Value.ToString() : string.Empty);
			text = ((i != 0) ? (text + "\t" + text2) : text2);
		}
		return text;
	}

	/// <summary>
	/// Keeps a column unless it is gridABC's column 2 while isEnabled is false, which is the
	/// negation of GetRowText's skip test.
	/// </summary>
	private string GetHeaderText(DataGridView grid)
	{
		string text = null;
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			if (grid != gridABC || periodAnalysis.isEnabled || i != 2)
			{
				text = ((i != 0) ? (text + "\t" + grid.Columns[i].HeaderText) : grid.Columns[i].HeaderText);
			}
		}
		return text;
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
	/// The page order and the texts set here are replaced during setText and SetupTabsAndToolbar,
	/// and CenterOnScreen replaces the size on Load.
	/// </summary>
	private void InitializeComponent()
	{
		this.tabControl = new Control4();
		this.ntpLogIFD = new Nevron.UI.WinForm.Controls.NTabPage();
		this.pnlIFD = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.graphLogIFD = new Gigasoft.ProEssentials.Pesgo();
		this.barIFD = new StyledToolbar();
		this.flagCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.ntpTable = new Nevron.UI.WinForm.Controls.NTabPage();
		this.gridRank = new ScrollableDataGridView();
		this.ntpReturnPeriod = new Nevron.UI.WinForm.Controls.NTabPage();
		this.graphB = new Gigasoft.ProEssentials.Pesgo();
		this.graphA = new Gigasoft.ProEssentials.Pesgo();
		this.gridReturn = new ScrollableDataGridView();
		this.gridABC = new ScrollableDataGridView();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.tabControl.SuspendLayout();
		this.ntpLogIFD.SuspendLayout();
		this.pnlIFD.SuspendLayout();
		this.ntpTable.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.gridRank).BeginInit();
		this.ntpReturnPeriod.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.gridReturn).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.gridABC).BeginInit();
		base.SuspendLayout();
		this.tabControl.CloseTabOnMiddleClick = false;
		this.tabControl.Controls.Add(this.ntpLogIFD);
		this.tabControl.Controls.Add(this.ntpTable);
		this.tabControl.Controls.Add(this.ntpReturnPeriod);
		this.tabControl.HasArrows = false;
		this.tabControl.Location = new System.Drawing.Point(12, 12);
		this.tabControl.Name = "ntc";
		this.tabControl.Padding = new System.Windows.Forms.Padding(4, 29, 4, 4);
		this.tabControl.Selectable = true;
		this.tabControl.SelectedIndex = 0;
		this.tabControl.ShowFocusRect = false;
		this.tabControl.Size = new System.Drawing.Size(1072, 670);
		this.tabControl.TabCurveWidth = 0;
		this.tabControl.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.Shrink;
		this.tabControl.TabIndex = 0;
		this.ntpLogIFD.Controls.Add(this.pnlIFD);
		this.ntpLogIFD.Controls.Add(this.barIFD);
		this.ntpLogIFD.Location = new System.Drawing.Point(4, 29);
		this.ntpLogIFD.Name = "ntpLogIFD";
		this.ntpLogIFD.Size = new System.Drawing.Size(1064, 637);
		this.ntpLogIFD.TabIndex = 3;
		this.ntpLogIFD.Text = "IFD";
		this.pnlIFD.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
		this.pnlIFD.Controls.Add(this.graphLogIFD);
		this.pnlIFD.FillInfo.Draw = false;
		this.pnlIFD.Location = new System.Drawing.Point(6, 34);
		this.pnlIFD.Name = "pnlIFD";
		this.pnlIFD.Size = new System.Drawing.Size(1052, 597);
		this.pnlIFD.TabIndex = 4;
		this.pnlIFD.Text = "nuiPanel1";
		this.pnlIFD.UseCustomScrollBars = true;
		this.graphLogIFD.Dock = System.Windows.Forms.DockStyle.Fill;
		this.graphLogIFD.Location = new System.Drawing.Point(0, 0);
		this.graphLogIFD.Name = "graphLogIFD";
		this.graphLogIFD.Size = new System.Drawing.Size(1050, 595);
		this.graphLogIFD.TabIndex = 3;
		this.barIFD.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[]
		{
			this.flagCommand
		});
		this.barIFD.HasGripper = false;
		this.barIFD.ImageTextRelation = Nevron.UI.ImageTextRelation.TextBeside;
		this.barIFD.Location = new System.Drawing.Point(4, 2);
		this.barIFD.Name = "barIFD";
		this.barIFD.Size = new System.Drawing.Size(37, 26);
		this.barIFD.Text = "nToolbar1";
		this.flagCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Text;
		this.flagCommand.Properties.Text = "Log";
		this.flagCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.flagCommand_Click);
		this.ntpTable.Controls.Add(this.gridRank);
		this.ntpTable.Location = new System.Drawing.Point(4, 29);
		this.ntpTable.Name = "ntpTable";
		this.ntpTable.Size = new System.Drawing.Size(1064, 637);
		this.ntpTable.TabIndex = 1;
		this.ntpTable.Text = "Ranked Rain Intensities";
		this.gridRank.AllowUserToAddRows = false;
		this.gridRank.AllowUserToDeleteRows = false;
		this.gridRank.AllowUserToResizeRows = false;
		this.gridRank.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.gridRank.Dock = System.Windows.Forms.DockStyle.Fill;
		this.gridRank.EnableHeadersVisualStyles = false;
		this.gridRank.Location = new System.Drawing.Point(0, 0);
		this.gridRank.Name = "gridRank";
		this.gridRank.RowHeadersVisible = false;
		this.gridRank.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
		this.gridRank.Size = new System.Drawing.Size(1064, 637);
		this.gridRank.TabIndex = 2;
		this.ntpReturnPeriod.Controls.Add(this.graphB);
		this.ntpReturnPeriod.Controls.Add(this.graphA);
		this.ntpReturnPeriod.Controls.Add(this.gridReturn);
		this.ntpReturnPeriod.Location = new System.Drawing.Point(4, 29);
		this.ntpReturnPeriod.Name = "ntpReturnPeriod";
		this.ntpReturnPeriod.Size = new System.Drawing.Size(1064, 637);
		this.ntpReturnPeriod.TabIndex = 4;
		this.ntpReturnPeriod.Text = "Return Period Parameters";
		this.graphB.Location = new System.Drawing.Point(367, 358);
		this.graphB.Name = "graphB";
		this.graphB.Size = new System.Drawing.Size(722, 350);
		this.graphB.TabIndex = 16;
		this.graphA.Location = new System.Drawing.Point(367, 0);
		this.graphA.Name = "graphA";
		this.graphA.Size = new System.Drawing.Size(722, 350);
		this.graphA.TabIndex = 15;
		this.gridReturn.AllowUserToAddRows = false;
		this.gridReturn.AllowUserToDeleteRows = false;
		this.gridReturn.AllowUserToResizeRows = false;
		this.gridReturn.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.gridReturn.EnableHeadersVisualStyles = false;
		this.gridReturn.Location = new System.Drawing.Point(0, 0);
		this.gridReturn.Name = "gridReturn";
		this.gridReturn.RowHeadersVisible = false;
		this.gridReturn.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
		this.gridReturn.Size = new System.Drawing.Size(361, 503);
		this.gridReturn.TabIndex = 3;
		this.gridABC.AllowUserToAddRows = false;
		this.gridABC.AllowUserToDeleteRows = false;
		this.gridABC.AllowUserToResizeRows = false;
		this.gridABC.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.gridABC.EnableHeadersVisualStyles = false;
		this.gridABC.Location = new System.Drawing.Point(1119, 454);
		this.gridABC.Name = "gridABC";
		this.gridABC.RowHeadersVisible = false;
		this.gridABC.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
		this.gridABC.Size = new System.Drawing.Size(300, 266);
		this.gridABC.TabIndex = 3;
		this.btnCancel.Location = new System.Drawing.Point(888, 6);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 25);
		this.btnCancel.TabIndex = 4;
		this.btnCancel.Text = "Cancel";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(1431, 732);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.gridABC);
		base.Controls.Add(this.tabControl);
		base.Name = "FormEventDurationAnalysis";
		this.Text = "Intensity Duration Frequency Curves";
		base.Load += new System.EventHandler(this.FormEventDurationAnalysis_Load);
		this.tabControl.ResumeLayout(false);
		this.ntpLogIFD.ResumeLayout(false);
		this.ntpLogIFD.PerformLayout();
		this.pnlIFD.ResumeLayout(false);
		this.ntpTable.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)this.gridRank).EndInit();
		this.ntpReturnPeriod.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)this.gridReturn).EndInit();
		((System.ComponentModel.ISupportInitialize)this.gridABC).EndInit();
		base.ResumeLayout(false);
	}
}
