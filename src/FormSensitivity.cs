using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

public partial class FormSensitivity : Form
{
#if REPEAT_HELD_OUT // repeat of FormSensitivity.PanelLayout in FormSensitivity.Designer.cs (built: it has Error, which FormSensitivity.Setup.cs and .Panels.cs use)
	private enum PanelLayout
	{
		Observed,
		Simulated,
		Combined,
		Difference,
		Residuals,
		Ratio
	}
#endif

	private static string CachedOutputFolder;
	internal const string LogFileName = "SRTCLOG.txt";
	internal const int PanelGap = 0;
	internal const int SecondSeriesKind = 1;
	internal const int StatusPaused = 2;
	internal const int BottomMargin = 3;
	private static string CachedSrtcPath;
	private static string CachedDataFolder;
	private static string CachedExtension;
	private static string CachedHeaderText;
	internal const int StatusDefault = 0;
	private static string CachedFooterText;
	private static string CachedTitleText;
	private static string CachedTempPath;
	private static string CachedUnitsLabel;
	private static string CachedUnitsSuffix;
	private static string CachedMetricLabel;
	private static string CachedImperialLabel;
	private static string CachedRealizationLabel;
	private static string CachedNoteText;
	private static Dictionary<string, int> attributeIndexByName;
	private static bool IsLoadingSettings;
	private static bool IsUnitsMetric;
	private static bool IsCalibrationMode;
	private static bool IsDirty;
	private static bool IsBusy;
	private static bool ShowWarnings;
	private static bool IsOptimizing;
	private static bool AllowCancel;
	private static bool IsEventSelected;
	private static bool UseDefaultTuning;
	private static bool UseDefaultObjective;
	private static bool UseDefaultErrors;
	private static bool UseDefaultEvents;
	private static string CachedCaption;
	private static string CachedDescription;
	private static int DefaultTabIndex;
	private FormMain MainForm;
	private bool isSaving;
	private bool isAutoRefreshEnabled;
	private int selectedNodeIndex;
	private TreeNode SelectedNode;
	private int sourceIndex;
	private List<int> SelectedColumnKinds;
	private Label[] labelCells;
	private ClickJumpTrackBar[] trackBars;
	private NCommand[] navCommands;
	private NCommand[] tuningCommands;
	private NTextBox[] textBoxes;
	private PictureBox[] pictureBoxes;
	private int[] tabOrderIndices;
	private Label[] statusLabels;
	internal TimeSeriesType FlowSeries;
	private TimeSeriesType PrimarySeries;
	private TimeSeriesType simulatedTimeSeriesType;
	private TimeSeriesType OtherSeries;
	private FileType inputFileType;
	private FileType currentFileType;
	private FileType InputFile;
	private bool RedrawOnChange;
	private bool backupObservedFlag;
	private bool isPlotVisible;
	internal GraphStyleSet graphStyles;
	internal List<FunctionType> FunctionTypes;
	private TimeRange timeRange;
	private bool isDragging;
	private bool SkipSeriesRedraw;
	private int IterationCount;
	private int MaxIterations;
	private int AnnotationIndex;
	private FunctionType SensitivityFunction;
	private NCommand AddCommand;
	private NCommand RemoveCommand;
	private NCommand EditCommand;
	private NCommand SaveCommand;
	private NCommand LoadCommand;
	private NCommand ResetCommand;
	private NCommand RunCommand2;
	private NCommand StopCommand;
	private NCommand ExportCommand;
	private NCommand ImportCommand;
	private NCommand UndoCommand;
	private NCommand RedoCommand;
	private NCommand CopyCommand;
	private NCommand PasteCommand;
	private NCommand ZoomInCommand;
	private NCommand ZoomOutCommand;
	private NCommand PrintCommand;
	private NCommand HelpCommand;
	private NCommand OptionsCommand;
	private NCommand RefreshCommand;
	private NCommand SelectAllCommand;
	private NCommand ClearCommand;
	private NCommand ApplyCommand;
	private NCommand CloseCommand;
	private Stack<IndexHolder> undoStack;
	private Stack<IndexHolder> redoStack;
	private DateTime LastRunTime;
	private bool isDirtyFlag;
	private ComboBoxWithDefaultText cmbSavedLocations;
	private List<Verification> savedEntries;
	private SensitivityChartPanel[] chartPanels;
	private NCommand NewCommand;
	private NCommand ConfirmCommand;
	private NCommand DetailsCommand;
	private PanelLayout panelLayout;
	private NCommand HelpLinkCommand;
	private bool isInitialized;
	internal CalibrationManager ChartOptions;
	private Image IconOpen;
	private Image IconSave;
	private Image IconRun;
	private Image IconStop;
	private Image IconExport;
	private Image IconImport;
	private Image IconHelp;
	private Image IconOptions;
	private Image IconRefresh;
	private Image IconClose;
	private Image IconAdd;
	private Image IconRemove;
	private NTabPage mainTabPage;
	private SensitivityGradientTab gradientTab;
	private BackgroundWorker tuningWorker;
	private bool isTuningCanceled;
	private bool isWorking;
	private bool isProgressShown;
	private int progressValue;
	private int progressMax;
	private IContainer components;
	private Label lblTitle;
	private NButton btnNext;
	private NButton btnCancel;
	private TreeView lstAttributes;
	internal ProjectTreeView tvwProject;
	private NUIPanel pnlOutside;
	private NHScrollBar sbarH;
	private NUIPanel pnlInside;
	private SplitContainer spltMain;
	private Control4 nTabControl1;
	private NTabPage ntpTuning;
	private NTabPage ntpObjFn;
	private StyledToolbar barOptions;
	private NCommand MenuCommand;
	private NCommand ApplyCommand2;
	private NCommand CopyCommand2;
	private NCommand RunCommand;
	private NCommand ApplyAllCommand;
	private NCommand GraphCommand;
	private NCommand ApplyCommand3;
	private NCommand PauseCommand;
	private ObjFunction objFnTab;
	private NTabPage ntpErrFn;
	private ErrFunction errorTab;
	private NCommand FullExtentCommand;
	private NProgressBar barProgress;
	private BackgroundWorker calibrationWorker;
	private NCommand BackStepCommand;
	private NCommand FilterTreeCommand;
	private NCommand RetryCommand;
	private NCommand ReportCommand;
	private NTabPage ntpEvents;
	private EventsManager eventsTab;
	private NCommand MaxCommand;
	private NCommand MeanCommand;
	private NCommand TotalCommand;
	private NCommand MoveUpCommand;
	private NCommand MoveDownCommand;
	private Label lblSummary;
	private Label lblNotes;
	private Label lblParas;
	private NCheckBox chkObservedOnly;
	private StyledToolbar barCommands;
	private NCommand AddCommand2;
	private NCommand AddItemCommand;
	private NCommand FilterCommand;
	private NCommand ExpandCommand;
	private NCommand MinCommand;
	private ItemGridControl cmbRealization;
	private Label lblRealization;
	private NCommand ConfirmRealizationCommand;
	private NCommand CancelRealizationCommand;

	private Color AccentBlue = Color.FromArgb(51, 153, 255);
	private Color BrownAccent = Color.FromArgb(153, 51, 0);
	private Color GreenAccent = Color.FromArgb(153, 204, 51);
	private Color FourthSeriesColor = Color.FromArgb(102, 102, 102);
	internal float scaleFactor = 1f;

	/// <summary>
	/// Static defaults apply once per process, before any instance exists. Every cached string
	/// starts null, so each getter loads its text on first use.
	/// </summary>
	static FormSensitivity()
	{
		UseDefaultTuning = true;
		UseDefaultObjective = true;
		UseDefaultErrors = true;
		UseDefaultEvents = true;
		DefaultTabIndex = 1;
		ResetCachedStrings();
	}

	/// <summary>
	/// Clears every cached string. The next call to each getter reads its text again from
	/// Localizer2. This is the only way to refresh text that was already loaded.
	/// </summary>
	public static void ResetCachedStrings()
	{
		CachedSrtcPath = null;
		CachedDataFolder = null;
		CachedExtension = null;
		CachedHeaderText = null;
		CachedFooterText = null;
		CachedTitleText = null;
		CachedTempPath = null;
		CachedUnitsLabel = null;
		CachedUnitsSuffix = null;
		CachedMetricLabel = null;
		CachedImperialLabel = null;
		CachedOutputFolder = null;
		CachedRealizationLabel = null;
		CachedNoteText = null;
	}

	/// <summary>
	/// The getters below share one lazy pattern. A null cache triggers a lookup, and the result is
	/// kept until ResetCachedStrings runs.
	/// </summary>
	internal static string GetOutputFolder()
	{
		if (CachedOutputFolder == null)
		{
			CachedOutputFolder = Localizer2.GetLocalizedString("18");
		}
		return CachedOutputFolder;
	}

	/// <summary>
	/// Title casing applies only when the UI language is English. Other languages keep the
	/// localized text exactly as returned.
	/// </summary>
	internal static string GetSrtcPath()
	{
		if (CachedSrtcPath == null)
		{
			CachedSrtcPath = Localizer2.GetLocalizedString("1203");
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
			{
				CachedSrtcPath = AppHelpers.TitleCaseWords(CachedSrtcPath);
			}
		}
		return CachedSrtcPath;
	}

	internal static string GetDataFolder()
	{
		if (CachedDataFolder == null)
		{
			CachedDataFolder = Localizer2.GetLocalizedString("4889");
		}
		return CachedDataFolder;
	}

	internal static string GetExtension()
	{
		if (CachedExtension == null)
		{
			CachedExtension = Localizer2.GetLocalizedString("6214");
		}
		return CachedExtension;
	}

	internal static string GetHeaderText()
	{
		if (CachedHeaderText == null)
		{
			CachedHeaderText = Localizer2.GetLocalizedString("6215");
		}
		return CachedHeaderText;
	}

	internal static string GetFooterText()
	{
		if (CachedFooterText == null)
		{
			CachedFooterText = Localizer2.GetLocalizedString("6217");
		}
		return CachedFooterText;
	}

	internal static string GetTitleText()
	{
		if (CachedTitleText == null)
		{
			CachedTitleText = Localizer2.GetLocalizedString("6218");
		}
		return CachedTitleText;
	}

	internal static string GetTempPath()
	{
		if (CachedTempPath == null)
		{
			CachedTempPath = Localizer2.GetLocalizedString("4880");
		}
		return CachedTempPath;
	}

	/// <summary>
	/// This getter fills and returns CachedRealizationLabel, not the field its name suggests.
	/// ResetCachedStrings clears it along with the rest.
	/// </summary>
	internal static string GetUnitsLabel()
	{
		if (CachedRealizationLabel == null)
		{
			CachedRealizationLabel = Localizer2.GetLocalizedString("10766");
		}
		return CachedRealizationLabel;
	}

	/// <summary>
	/// This getter fills and returns CachedNoteText.
	/// </summary>
	internal static string GetUnitsSuffix()
	{
		if (CachedNoteText == null)
		{
			CachedNoteText = Localizer2.GetLocalizedString("10767");
		}
		return CachedNoteText;
	}

	/// <summary>
	/// This getter fills and returns CachedUnitsLabel.
	/// </summary>
	internal static string GetMetricLabel()
	{
		if (CachedUnitsLabel == null)
		{
			CachedUnitsLabel = Localizer2.GetLocalizedString("6220");
		}
		return CachedUnitsLabel;
	}

	/// <summary>
	/// This getter fills and returns CachedUnitsSuffix.
	/// </summary>
	internal static string GetImperialLabel()
	{
		if (CachedUnitsSuffix == null)
		{
			CachedUnitsSuffix = Localizer2.GetLocalizedString("6221");
		}
		return CachedUnitsSuffix;
	}

	/// <summary>
	/// This getter fills and returns CachedMetricLabel.
	/// </summary>
	internal static string GetRealizationLabel()
	{
		if (CachedMetricLabel == null)
		{
			CachedMetricLabel = Localizer2.GetLocalizedString("6222");
		}
		return CachedMetricLabel;
	}

	/// <summary>
	/// This getter fills and returns CachedImperialLabel.
	/// </summary>
	internal static string GetNoteText()
	{
		if (CachedImperialLabel == null)
		{
			CachedImperialLabel = Localizer2.GetLocalizedString("6223");
		}
		return CachedImperialLabel;
	}

	internal string GetObjectiveText()
	{
		return objFnTab.ExportText;
	}

	internal string GetErrorText()
	{
		return errorTab.exportText;
	}

	internal string GetEventsSummary()
	{
		return eventsTab.BuildClipboardText();
	}

	internal EventsManager GetEventsManager()
	{
		return eventsTab;
	}

	internal bool IsObjFnTabSelected()
	{
		return nTabControl1.SelectedTab == ntpObjFn;
	}

	internal bool IsErrFnTabSelected()
	{
		return nTabControl1.SelectedTab == ntpErrFn;
	}

	internal bool IsEventsTabSelected()
	{
		return nTabControl1.SelectedTab == ntpEvents;
	}

	internal TreeNode GetProjectTreeNode()
	{
		return SelectedNode;
	}

	public FormSensitivity(FormMain mainForm)
	{
		isInitialized = true;
		MainForm = mainForm;
		Owner = mainForm;
		isAutoRefreshEnabled = false;
		FunctionTypes = new List<FunctionType>();
		undoStack = new Stack<IndexHolder>();
		redoStack = new Stack<IndexHolder>();
		savedEntries = new List<Verification>();
		LastRunTime = new DateTime(999, 9, 9);
		InitializeComponent();
		ApplyLocalizedText();
		// The realization combo must be filled and given a selection before UpdateSummary runs.
		// Otherwise the first summary would have no realization count to show.
		InitializeRealizationCombo();
		UpdateSummary();
		FormMain.ApplyFormStyle(this);
		MaxCommand.Checked = true;
		AppHelpers.ResizeCheckAndRadioButtons(this);
		MinCommand.Click += new CommandEventHandler(MinCommand_Click);
		ChartOptions = new CalibrationManager();
		barOptions.ImageSize = AppHelpers.ScaleDimensions(24, 24);
		barProgress.TabStop = false;
		nTabControl1.TabStop = false;
		tvwProject.TabStop = false;
		// Right-aligns Cancel with the right edge of lblNotes, then places Next 6 px to its left.
		// Buttons only ever move right. If the label ends left of Cancel, both keep their designer
		// positions.
		int left = lblNotes.Bounds.Right - btnCancel.Width;
		if (left > btnCancel.Location.X)
		{
			btnCancel.Location = new Point(left, btnCancel.Location.Y);
			left = left - 6 - btnNext.Width;
			btnNext.Location = new Point(left, btnNext.Location.Y);
		}
		try
		{
			// DefaultTabIndex is set to 1 in the static constructor, so new windows start with
			// PanelLayout.Simulated.
			panelLayout = (PanelLayout)DefaultTabIndex;
		}
		catch
		{
			panelLayout = PanelLayout.Observed;
		}
		// Sizes the client area to leave a 12 px margin right of and below Cancel. This must
		// follow the button move above, or the window would be sized to the old position.
		ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
		// The toolbar and split view start hidden, so the window first shows only the compact
		// layout sized above.
		barOptions.Visible = false;
		spltMain.Visible = false;
		global::HelpButton.AttachTo(this, 89);
		tuningWorker = new BackgroundWorker();
	}

	/// <summary>
	/// Offers 2, 4 or 8 realizations, with index 1 ("4") selected by default.
	/// </summary>
	private void InitializeRealizationCombo()
	{
		cmbRealization.items.AddRange(new string[] { "2", "4", "8" });
		cmbRealization.SelectedIndex(1);
		// Keeps at least 6 px between the label and the combo. The combo only moves right, for
		// example when localized label text is wider than the designer layout.
		int left = lblRealization.Bounds.Right + 6;
		if (left > cmbRealization.Location.X)
		{
			cmbRealization.Location = new Point(left, cmbRealization.Location.Y);
		}
		// The handler is attached after the default selection is set. Setting index 1 above
		// therefore never reaches OnRealizationChanged, and the constructor calls UpdateSummary
		// itself.
		cmbRealization.SelectedIndexChanged(new EventHandler(OnRealizationChanged));
	}

	/// <summary>
	/// Every change of realization count rebuilds the summary text, so it always reflects the
	/// current choice.
	/// </summary>
	private void OnRealizationChanged(object sender, EventArgs e)
	{
		UpdateSummary();
	}
}
