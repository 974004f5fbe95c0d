/*
 * Shows the current project's text next to a chosen scenario's text in two rich text boxes, with a
 * gallery of sections (galSections) that scrolls both boxes to the picked section. Clicks in the
 * text select the matching shape on the map. The mode is fixed when the control is built. With
 * _bDynamicWave set, RefreshAsync runs BuildReportLines on a worker thread, then
 * LoadSectionsFromList, then RenderReportsAsync, where ItemFactory writes RTF with comparison
 * marks and fills _rpt1Links. Without it, LoadScenarioAsync reads report files from disk, and
 * LoadSections and ParseReportSections find sections by searching for title text. The _bLoading
 * and _bNeedReload flags keep these passes from overlapping: a request made during a pass is held
 * as pending and replayed after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.GraphicsCore;
using TatukGIS.NDK;

public partial class StatusDetail : UserControl, ITabHost, IListHost
{
	/// <summary>
	/// FormatInputText colours headers and comments only when TextLength is non-zero and at most
	/// this value. The value is compared with a character count, not a byte count, so 2,000,000
	/// characters pass and 2,000,001 skip all colouring.
	/// </summary>
	private const int N_FIND_BUFFER_SIZE = 2000000;  //2MB

	/// <summary>
	/// Chooses how the two report panels are laid out. Full hides the scenario panel, Horizontal
	/// stacks the project panel above the scenario panel, and Vetical puts them side by side.
	/// ApplyViewState and InitializeViews parse style strings with Enum.Parse by member name, so a
	/// renamed member no longer matches an older string and falls back to Full.
	/// </summary>
	public enum TWindowStyle
	{
		Full = 0,
		Horizontal = 1,
		Vetical = 2,
	}

	/// <summary>
	/// Lets RefreshScenarioList marshal FillScenarioList onto the UI thread through Control.Invoke.
	/// </summary>
	private delegate void ScenarioListRefresher();

	/// <summary>
	/// Set by DockList and cleared by HostList. While it is true, Update_Layout shows lblSections
	/// and sizes pnlLeft, and the ShowPrjSection_* methods move the report panels right by the
	/// docked panel's width.
	/// </summary>
	private bool _bListDocked;
	/// <summary>
	/// In file mode, the scroll methods search for this run of asterisks near a section title. The
	/// caret then lands on the banner line above the title rather than on the title itself.
	/// </summary>
	private const string ITEM_QUESTION = "*********";
	/// <summary>
	/// The label caches from here down start as null and are filled on first use by their accessor
	/// methods. ResetCaches sets them back to null so that the text is fetched again.
	/// </summary>
	private static string _sArmSection = null;
	private static string _sOverview = null;
	private static string _sSummaryEnd = null;
	private static string _sNoReport = null;
	/// <summary>
	/// Scaled once when the type is first used. DockList uses it as the width of the docked
	/// pnlLeft, and the layout methods use it as the left offset of the report panels.
	/// </summary>
	private static int _iMinPanelHeight = AppHelpers.ScaleVertical(150);
	/// <summary>
	/// Runs parallel to reportSectionTitles: SectionLabels()[i] is the display text for
	/// reportSectionTitles[i]. Both arrays must keep the same 34 entries in the same order.
	/// </summary>
	private static string[] _sSections = null;
	/// <summary>
	/// Literal titles searched for in report text. LoadSwmmSections matches entries 0 and 1 (the
	/// two-space-indented WARNING and ERROR markers) case-sensitively and all others
	/// case-insensitively. SetSectionType compares trimmed title lines against these strings
	/// exactly. HighlightMessageCodes uses entries 0 and 1 as line markers.
	/// </summary>
	internal static readonly string[] reportSectionTitles = { "  WARNING", "  ERROR",
			"Element Count",
			"Pollutant Summary", "Landuse Summary", "Raingage Summary", "Subcatchment Summary", "LID Control Summary",
			"Node Summary", "Link Summary", "Cross Section Summary", "Transect Summary", "Street Summary", "Rainfall File Summary",
			"Analysis Options", "Control Actions", "Continuity", "Highest Flow Instability", "Subcatchment Runoff Summary", "LID Performance Summary", "Subcatchment Washoff Summary",
			"Groundwater Summary", "Node Depth Summary", "Node Inflow Summary", "Node Surcharge Summary", "Node Flooding Summary", "Storage Volume Summary",
			"Outfall Loading Summary", "Street Flow Summary", "Link Flow Summary", "Flow Classification Summary", "Conduit Surcharge Summary", "Pumping Summary",
			"Link Pollutant Load Summary" };

	#region Section Indexes
	/// <summary>
	/// Each constant below must equal the position of its title in reportSectionTitles. For
	/// example, entry 16 is "Continuity", which SelectContinuity reads through INDEX_CONTINUITY.
	/// Inserting a title shifts every later index.
	/// </summary>
	private const int INDEX_WARNING = 0;
	private const int INDEX_ERROR = 1;
	private const int INDEX_SUBCATCHMENT_SUMMARY = 6;
	private const int INDEX_NODE_SUMMARY = 8;
	private const int INDEX_LINK_SUMMARY = 9;
	private const int INDEX_CROSS_SECTION_SUMMARY = 10;
	private const int INDEX_CONTINUITY = 16;
	private const int INDEX_SUBCATCHMENT_RUNOFF_SUMMARY = 18;
	private const int INDEX_SUBCATCHMENT_WASHOFF_SUMMARY = 20;
	private const int INDEX_GROUNDWATER_SUMMARY = 21;
	private const int INDEX_NODE_DEPTH_SUMMARY = 22;
	private const int INDEX_NODE_INFLOW_SUMMARY = 23;
	private const int INDEX_NODE_SURCHARGE_SUMMARY = 24;
	internal const int NodeFloodingIndex = 25;
	private const int INDEX_STORAGE_VOLUME_SUMMARY = 26;
	private const int INDEX_OUTFALL_LOADING_SUMMARY = 27;
	private const int INDEX_STREET_FLOW_SUMMARY = 28;
	private const int INDEX_LINK_FLOW_SUMMARY = 29;
	private const int INDEX_FLOW_CLASSIFICATION_SUMMARY = 30;
	internal const int ConduitSurchargeIndex = 31;
	private const int INDEX_PUMPING_SUMMARY = 32;
	private const int INDEX_LINK_POLLUTANT_LOAD_SUMMARY = 33;
	#endregion

	#region EPANET Reports
	/// <summary>
	/// Titles searched for when the engine is not IsSwmmEngine(). MassBalanceLabels()[i] gives the
	/// display text for massBalanceTitles[i], so the two arrays must keep the same order.
	/// </summary>
	internal static readonly string[] massBalanceTitles = { "Hydraulic Status", "Water Quality Mass Balance" };
	private static string[] _sMassBalanceSections = null;
	#endregion

	#region Member Variables
	private FormMain formMain;
	/// <summary>
	/// The tag of the section the user last chose: a title string, OverviewLabel(),
	/// SummaryEndLabel() or ArmSectionLabel(). The scroll methods search for it, and AddSectionItem
	/// uses it to reselect the matching gallery item after a rebuild.
	/// </summary>
	private string _sCurrentSection;

	/// <summary>
	/// Fixed by the constructor. When true, text is generated from the active project and compared
	/// line by line. When false, report files are read from disk. Most methods return early in one
	/// of the two modes.
	/// </summary>
	private bool _bDynamicWave;
	private TWindowStyle _windowStyle;
	private bool _bViewsShown;
	/// <summary>
	/// True while a build or render pass is in progress. RefreshAsync, RenderReportsAsync and
	/// LoadScenarioAsync return at once while it is set, and SetPendingRefresh uses it to decide
	/// whether to defer through _timer.
	/// </summary>
	private bool _bLoading;
	/// <summary>
	/// Created only in dynamic-wave mode, as a 500 ms one-shot timer. timer_Tick retries a refresh
	/// that was requested while _bLoading was set.
	/// </summary>
	private System.Windows.Forms.Timer _timer;
	/// <summary>
	/// A refresh request that has not yet run. RefreshAsync without bForce does nothing unless this
	/// is set. LoadScenarioAsync also reads nothing unless it is set, which is why ApplyViewState
	/// sets it first.
	/// </summary>
	private bool _bNeedReload;
	private TimedContextMenu _popupMenu;
	private Nevron.UI.WinForm.Controls.NCommand _menuCopy;
	private Nevron.UI.WinForm.Controls.NCommand _menuJumpToObject;
	private Nevron.UI.WinForm.Controls.NCommand _menuFind;
	private bool _bEditable;
	/// <summary>
	/// Set by InitializeViews from formMain.gclass1_0.string_111. In the split layouts, this file
	/// goes into txtProject while currentPath goes into txtScenario.
	/// </summary>
	private string _sOldRptFile;
	internal string currentPath;
	private CollapsiblePanel _panel;
	private Legend _legend;
	private Nevron.UI.WinForm.Controls.NCommand _cmdPull;
	private Nevron.UI.WinForm.Controls.NCommand _menuPull;
	private Nevron.UI.WinForm.Controls.NCommand _btnCurrentRpt;
	/// <summary>
	/// The project sections, holding title ranges and entries, for IsSwmmEngine(); _rpt3Sections
	/// plays the same role for IsEpanetEngine(). GetProjectSections picks between them.
	/// </summary>
	private List<ComparisonGroup> _rpt1Sections;
	/// <summary>
	/// One InputLine per project line, each with PairedLine pointing at the matching scenario line.
	/// ItemFactory fills it during a compare or render. PrjSection_Jump and GetCurrentScenarioSpan
	/// use it to map a caret offset in one box to the other box.
	/// </summary>
	private List<InputLine> _rpt1Links;
	/// <summary>
	/// The scenario sections for IsSwmmEngine(); _rpt4Sections holds them for IsEpanetEngine().
	/// GetScenarioSections picks between them.
	/// </summary>
	private List<ComparisonGroup> _rpt2Sections;
	private List<ComparisonGroup> _rpt3Sections;
	private List<ComparisonGroup> _rpt4Sections;
	private Class763 _btnVTC;
	internal static string progressCaption;
	/// <summary>
	/// Set on mouse-down in either box. The click handlers act only if mouse-up falls within 5
	/// pixels of it, so a drag that selects text does not also trigger a jump.
	/// </summary>
	private System.Drawing.Point _evMenuPt;
	/// <summary>
	/// The length of the ARM report text that AppendArmReport put in front of the report. Character
	/// indices below this value fall in that prefix, which IsInArmText tests.
	/// </summary>
	private int _iArmTextLength;
	public Control[] dockedControls;
	/// <summary>
	/// Holds the file path of the scenario whose text or lines were last loaded, not its text.
	/// BuildReportLines and LoadScenarioAsync compare it with the selected path to avoid reloading
	/// the same scenario.
	/// </summary>
	private string _sPrevScenFileText;
	/// <summary>
	/// The generated project input lines. When the scenario is the current file, _scenarioLines may
	/// refer to the same list instance.
	/// </summary>
	private List<string> _projectLines;
	private List<string> _scenarioLines;
	/// <summary>
	/// Per-line tags from the exporter of the last BuildReportLines pass. LoadScenarioLines passes
	/// the same list when it splits the scenario lines into sections.
	/// </summary>
	private List<int> _lineTags;
	/// <summary>
	/// A callback run once at the end of RenderReportsAsync and then cleared. It stays pending if
	/// no render reaches that point.
	/// </summary>
	internal Action pendingAction;
	/// <summary>
	/// The print preview that PrintAsync shows on a worker thread. It is null when no preview is
	/// open.
	/// </summary>
	private SetupPrintPreviewDialog _printDialog;
	#endregion

	private System.ComponentModel.IContainer components;
	private ComboBoxWithDefaultText cmbScenarios;
	private System.Windows.Forms.Label lblProject;
	private StyledToolbar barCommands;
	private Nevron.UI.WinForm.Controls.NCommand _btnProjShowBoth;
	private Nevron.UI.WinForm.Controls.NCommand _btnProjShowProject;
	private Nevron.UI.WinForm.Controls.NCommand _btnProjShowScenario;
	private System.Windows.Forms.RichTextBox txtProject;
	private System.Windows.Forms.RichTextBox txtScenario;
	private Nevron.UI.WinForm.Controls.NUIPanel pnlProject;
	private System.Windows.Forms.Label lblVerify;
	private System.Windows.Forms.PictureBox picVerify;
	private System.Windows.Forms.PictureBox picCurrent;
	private System.Windows.Forms.Label lblScenario;
	private Nevron.UI.WinForm.Controls.NUIPanel pnlScenario;
	internal Nevron.UI.WinForm.Controls.NGalleryPanel galSections;
	private System.Windows.Forms.Label lblSections;
	private ToolbarDecorator toolbarDecorator;
	private Nevron.UI.WinForm.Controls.NUIPanel pnlLeft;

	public DraggableTab Tab
	{
		get;
		set;
	}
	public Control List
	{
		get;
		set;
	}
	public Control Host
	{
		get;
		set;
	}

	/// <summary>
	/// Moves the gallery out of the collapsible panel into the left panel, which is pnlLeft,
	/// _iMinPanelHeight pixels wide. hidePanel runs only when this control sits directly in the
	/// main form. Gallery items span the full gallery width, and Update_Layout then shifts the
	/// report panels right.
	/// </summary>
	public void DockList(Action hidePanel,
	 int width)
	{
		if(TopLevelControl == formMain && hidePanel != null)
			hidePanel();

		_bListDocked = true;
		pnlLeft.Visible = true;

		_panel.Visible = false;
		if(galSections.Parent != pnlLeft)
		{
			if(galSections.Parent != null)
				galSections.Parent.Controls.Remove(galSections);

			galSections.Dock = DockStyle.None;
			pnlLeft.Controls.Add(galSections);
		}
		pnlLeft.Width = _iMinPanelHeight;

		galSections.StrokeInfo.Draw = false;

		// The -2 offset and the extra pixel of width hide the gallery's own edge inside pnlLeft.
		galSections.Location = new System.Drawing.Point(-2, -2);
		galSections.Width = pnlLeft.Width + 1;
		int padding = galSections.Width;
		galSections.ItemSize = new Nevron.GraphicsCore.NSize(padding, formMain.int_16);
		Update_Layout();
	}

	/// <summary>
	/// txtScenario counts as active only while it is visible and holds focus; in every other case
	/// the project box is returned.
	/// </summary>
	internal RichTextBox GetActiveTextBox()
	{
		if(txtScenario.Visible && txtScenario.ContainsFocus)
			return txtScenario;
		return txtProject;
	}

	/// <summary>
	/// The reverse of DockList. It puts galSections back inside List, which the constructor set to
	/// the collapsible panel, and puts List into Host so the gallery shows as a separate panel.
	/// Nothing happens unless both List and Host are set.
	/// </summary>
	public void HostList(Action showPanel)
	{
		if(showPanel != null)
			showPanel();

		if(List != null && Host != null)
		{
			// For this engine value, the host is emptied and the method stops without changing
			// _bListDocked or moving the gallery.
			if(formMain.GetEngine() == ReportSection.Value2)
			{
				Host.Controls.Clear();
				formMain.HideToolbarOverlay();
				formMain.ProjectCtrl.RefreshRadarPanel();
				return;
			}
			_bListDocked = false;
			pnlLeft.Visible = false;
			_panel.Visible = true;
			// List is reparented into Host only for the two engines. galSections is moved into
			// List in every case.
			if(formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
			{
				if(List.Parent != Host)
				{
					if(List.Parent != null)
						List.Parent.Controls.Remove(List);
					Host.Controls.Add(List);
					List.Dock = DockStyle.Fill;
					formMain.ProjectCtrl.RefreshRadarPanel();
				}
				List.BringToFront();
			}
			if(galSections.Parent != List)
			{
				if(galSections.Parent != null)
					galSections.Parent.Controls.Remove(galSections);
				List.Controls.Add(galSections);
			}

			int padding = galSections.Width + 2;
			galSections.ItemSize = new Nevron.GraphicsCore.NSize(padding, formMain.int_16);
			galSections.StrokeInfo.Draw = false;

			Update_Layout();
		}
	}

	/// <summary>
	/// Runs ResetCaches once when the type is first used. Besides the label fields, this also
	/// resets the ReportWriter labels and the ItemFactory section lists.
	/// </summary>
	static StatusDetail()
	{
		ResetCaches();
	}

	/// <summary>
	/// Sets every cached label to null, so each accessor fetches its text again from Localizer2 on
	/// its next call. It also resets the shared ReportWriter and ItemFactory state.
	/// </summary>
	public static void ResetCaches()
	{
		_sOverview = null;
		_sSummaryEnd = null;
		_sNoReport = null;
		_sSections = null;
		_sMassBalanceSections = null;
		_sArmSection = null;
		ReportWriter.ResetLabels(null);
		ItemFactory.ClearSectionLists();
	}

	private static string ArmSectionLabel()
	{
		if(_sArmSection == null)
			_sArmSection = Localizer2.GetLocalizedString("9676");
		return _sArmSection;
	}

	internal static string OverviewLabel()
	{
		if(_sOverview == null)
			_sOverview = Localizer2.GetLocalizedString("8158");
		return _sOverview;
	}

	private static string SummaryEndLabel()
	{
		if(_sSummaryEnd == null)
			_sSummaryEnd = Localizer2.GetLocalizedString("8159");
		return _sSummaryEnd;
	}

	/// <summary>
	/// The cached text keeps its original wording. The "SWMM" to "EPANET" replacement is applied on
	/// each call for the EPANET engine, so switching engines back and forth shows the right name.
	/// ParseReportSections compares the box text with this result to detect the placeholder.
	/// </summary>
	private static string NoReportText()
	{
		if(_sNoReport == null)
			_sNoReport = Localizer2.GetLocalizedString("8160");
		if(global::AppContext.MainForm.IsEpanetEngine())
			return _sNoReport.Replace("SWMM", "EPANET");
		return _sNoReport;
	}

	/// <summary>
	/// Built once on first call. Its order must follow reportSectionTitles, because
	/// LoadSwmmSections indexes both arrays with the same i.
	/// </summary>
	private static string[] SectionLabels()
	{
		if(_sSections == null)
		{
			_sSections = new string[] { Localizer2.GetLocalizedString("8165"), Localizer2.GetLocalizedString("8166"), Localizer2.GetLocalizedString("8162"),
				Localizer2.GetLocalizedString("289"), Localizer2.GetLocalizedString("8163"), Localizer2.GetLocalizedString("271"), Localizer2.GetLocalizedString("135"),
				ProjectControl.DurationColumn, Localizer2.GetLocalizedString("276"), Localizer2.GetLocalizedString("281"), Localizer2.GetLocalizedString("2142"),
				ProjectControl.KeyStorage, ProjectControl.ExportFileFilter, Localizer2.GetLocalizedString("8164"), Localizer2.GetLocalizedString("8161"),
				Localizer2.GetLocalizedString("6328"), Localizer2.GetLocalizedString("8167"), Localizer2.GetLocalizedString("8168"), Localizer2.GetLocalizedString("8169"),
				Localizer2.GetLocalizedString("8170"), Localizer2.GetLocalizedString("8171"), Localizer2.GetLocalizedString("1475"), Localizer2.GetLocalizedString("8172"),
				Localizer2.GetLocalizedString("8173"), Localizer2.GetLocalizedString("8174"), Localizer2.GetLocalizedString("8175"), Localizer2.GetLocalizedString("8176"),
				Localizer2.GetLocalizedString("8177"), Localizer2.GetLocalizedString("10657"), Localizer2.GetLocalizedString("8178"), Localizer2.GetLocalizedString("8179"),
				Localizer2.GetLocalizedString("8180"), Localizer2.GetLocalizedString("8181"), Localizer2.GetLocalizedString("1715") };
		}
		return _sSections;
	}

	private static string[] MassBalanceLabels()
	{
		if(_sMassBalanceSections == null)
			_sMassBalanceSections = new string[] { Localizer2.GetLocalizedString("10277"), Localizer2.GetLocalizedString("10278") };
		return _sMassBalanceSections;
	}

	public TWindowStyle GetWindowStyle()
	{
		return _windowStyle;
	}

	public string GetScenarioName()
	{
		return cmbScenarios.Text;
	}

	/// <summary>
	/// The gallery's Tag is set by AddSectionItem and by the selection handler. When it is null or
	/// not a string, the overview label stands in for the selection.
	/// </summary>
	public string GetSelectedSection()
	{
		if(galSections.Tag != null)
		{
			string result = galSections.Tag as string;
			if(result != null)
				return result;
		}
		return OverviewLabel();
	}

	internal bool IsLoading()
	{
		return _bLoading;
	}

	/// <summary>
	/// Has no effect outside dynamic-wave mode. Clearing the flag while a refresh is pending, with
	/// the tab visible, starts that refresh at once.
	/// </summary>
	internal void SetLoading(bool bValue)
	{
		if(_bDynamicWave)
		{
			_bLoading = bValue;
			if(!_bLoading && _bNeedReload && formMain.draggableTab7.Visible)
			{
				RefreshAsync(false, false);
			}
		}
	}

	internal bool IsPendingRefresh()
	{
		return _bNeedReload;
	}

	/// <summary>
	/// In dynamic-wave mode, a request made during a load only sets the flag and restarts the 500
	/// ms timer, so several requests in a burst lead to one timer_Tick. When idle, it refreshes at
	/// once if the tab is visible, marshalling to the UI thread when called from elsewhere. In file
	/// mode it only stores the flag for LoadScenarioAsync.
	/// </summary>
	internal void SetPendingRefresh(bool bValue)
	{
		if(_bDynamicWave)
		{
			if(_bLoading)
			{
				_bNeedReload = bValue;
				if(_bNeedReload)
				{
					// Stop then Start restarts the interval, so the tick comes 500 ms after the
					// most recent request rather than the first one.
					_timer.Stop();
					_timer.Start();
					_timer.Enabled = true;
					return;
				}
			}
			else
			{
				_bNeedReload = bValue;
				if(_bNeedReload && formMain.draggableTab7.Visible)
				{
					if(this.InvokeRequired)
					{
						Action<bool, bool> d = new Action<bool, bool>(RefreshAsync);
						this.Invoke(d, new object[] { false, false });
						return;
					}
					RefreshAsync(false, false);
					return;
				}
			}
		}
		else
			_bNeedReload = bValue;
	}

	/// <summary>
	/// The order below matters. _panel, _legend and _btnVTC must exist before ApplyLocalizedText,
	/// which sets the panel header, positions the legend and updates _btnVTC. The _rpt*Sections
	/// lists are created after ApplyLocalizedText, so the LoadSectionsFromList call inside it can
	/// see null lists and relies on its null check.
	/// </summary>
	public StatusDetail(FormMain fm,
	 bool bDynamicWave, bool bEditable)
	{
		_bDynamicWave = bDynamicWave;
		formMain = fm;
		_bNeedReload = false;
		_bEditable = bEditable;

		InitializeComponent();
		// Both boxes only display text. Scenario changes reach the project only through the pull
		// command, which calls InputLine.ApplyEdit.
		txtProject.ReadOnly = true;
		txtScenario.ReadOnly = true;

		picVerify.Visible = bEditable;
		picCurrent.Visible = bEditable;

		// The context menu is shared by both text boxes. txtScenario_MouseUp enables its commands
		// and tags them with the selected name just before showing it.
		_popupMenu = new TimedContextMenu();

		_menuCopy = new Nevron.UI.WinForm.Controls.NCommand();
		_menuCopy.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_copy;
		_menuCopy.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(_menuCopy_Click);
		_menuPull = new Nevron.UI.WinForm.Controls.NCommand();
		_menuPull.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(_cmdPull_Click);
		_menuJumpToObject = new Nevron.UI.WinForm.Controls.NCommand();
		_menuJumpToObject.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_selectMode;
		_menuJumpToObject.Properties.BeginGroup = true;
		_menuJumpToObject.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(_menuJumpToObject_Click);
		_menuFind = new Nevron.UI.WinForm.Controls.NCommand();
		_menuFind.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_Find;
		_menuFind.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(_menuFind_Click);

		ListBoxExtensions.AddCommands(_popupMenu.Commands, new Nevron.UI.WinForm.Controls.NCommand[]{_menuCopy,
			_menuPull,_menuJumpToObject,
			_menuFind});

		txtProject.MouseUp += new MouseEventHandler(txtScenario_MouseUp);
		txtScenario.MouseUp += new MouseEventHandler(txtScenario_MouseUp);

		_btnProjShowBoth.Properties.TooltipHeading = false;
		_btnProjShowBoth.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
		_btnProjShowProject.Properties.TooltipHeading = false;
		_btnProjShowProject.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
		_btnProjShowScenario.Properties.TooltipHeading = false;
		_btnProjShowScenario.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;

		pnlScenario.Visible = false;
		lblScenario.Text = null;

		lblVerify.Visible = false;

		galSections.SelectionMode = Nevron.UI.WinForm.Controls.GalleryPanelSelectionMode.SelectOne;
		galSections.ItemSelectionChanged += new Nevron.UI.WinForm.Controls.NGalleryItemSelectionChangedEventHandler(galSections_ItemSelectionChanged);
		if(_bEditable)
		{
			dockedControls = new Control[] { lblProject, lblVerify, picCurrent, picVerify, txtProject, txtScenario };
			galSections.Location = new System.Drawing.Point(0, 0);
		}

		galSections.ShowFocusRect = false;
		galSections.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
		galSections.ShadowInfo.Draw = false;
		galSections.FillInfo.Draw = true;
		galSections.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.VBox;
		GISTable.SetControlDoubleBuffered(txtProject, true);
		GISTable.SetControlDoubleBuffered(txtScenario, true);
		barCommands.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
		lblScenario.BackColor = Color.Transparent;
		lblVerify.BackColor = Color.Transparent;
		cmbScenarios.BringToFront();
		pnlProject.BringToFront();
		txtProject.LinkClicked += new LinkClickedEventHandler(txtScenario_LinkClicked);
		txtScenario.LinkClicked += new LinkClickedEventHandler(txtScenario_LinkClicked);
		txtProject.MouseDown += new MouseEventHandler(txtScenario_MouseDown);
		txtProject.MouseClick += new MouseEventHandler(txtProject_MouseClick);

		// Automatic URL detection is turned off, so plain addresses in the text are not made into
		// links. Only links in the loaded RTF reach txtScenario_LinkClicked.
		txtProject.DetectUrls = false;
		txtScenario.DetectUrls = false;

		txtScenario.MouseDown += new MouseEventHandler(txtScenario_MouseDown);
		txtScenario.MouseClick += new MouseEventHandler(txtScenario_MouseClick);
		// With HideSelection off, the span selected in the box without focus stays highlighted.
		// PrjSection_Jump relies on this to show the matching span in both boxes at once.
		txtScenario.HideSelection = false;
		txtProject.HideSelection = false;
		_panel = new CollapsiblePanel();
		_panel.SetUseHeaderOffset(false);
		_panel.SetContent(galSections);
		lblProject.ForeColor = FormMain.darkGrayColor;
		lblScenario.ForeColor = FormMain.darkGrayColor;
		lblSections.ForeColor = FormMain.darkGrayColor;
		// The collapsible panel wrapping galSections is what HostList places into Host.
		List = _panel;

		_legend = new Legend();
		_legend.SetFillColor(Color.FromArgb(251, 236, 168));
		_legend.Visible = false;
		_legend.SetTextColor(lblProject.ForeColor);
		// The legend lives beside lblProject, and lblProject_SizeChanged repositions it whenever
		// the label moves or resizes.
		lblProject.Parent.Controls.Add(_legend);
		lblProject.LocationChanged += new EventHandler(lblProject_SizeChanged);
		lblProject.SizeChanged += new EventHandler(lblProject_SizeChanged);

		// The pull and current-report commands and the retry timer exist only in dynamic-wave
		// mode. The many later null checks on _cmdPull and _btnCurrentRpt cover file mode.
		if(bDynamicWave)
		{
			_cmdPull = new Nevron.UI.WinForm.Controls.NCommand();
			_cmdPull.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(_cmdPull_Click);
			_cmdPull.Properties.TooltipHeading = false;

			_btnProjShowBoth.Properties.BeginGroup = true;

			_btnCurrentRpt = new Nevron.UI.WinForm.Controls.NCommand();
			_btnCurrentRpt.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(_btnCurrentRpt_Click);
			_btnCurrentRpt.Properties.TooltipHeading = false;
			_btnCurrentRpt.Properties.BeginGroup = true;
			_btnCurrentRpt.Checked = true;

			_timer = new System.Windows.Forms.Timer() { Interval = 500, Enabled = false };
			_timer.Tick += new EventHandler(timer_Tick);
		}
		_btnVTC = new Class763(this);
		_btnVTC.CreateLink(toolbarDecorator);
		ApplyLocalizedText();
		// Starts with 16-pixel toolbar images; OnToolbarStateChanged switches to 32 pixels later
		// if needed.
		_RptImages16();
		_rpt1Sections = new List<ComparisonGroup>();
		_rpt2Sections = new List<ComparisonGroup>();
		_rpt3Sections = new List<ComparisonGroup>();
		_rpt4Sections = new List<ComparisonGroup>();
	}

	/// <summary>
	/// A one-shot tick: the timer disables itself first. If formMain.GetBoolFlag() is true,
	/// _bNeedReload stays set and the refresh waits for a later SetLoading(false) or refresh
	/// request.
	/// </summary>
	private void timer_Tick(object sender, EventArgs e)
	{
		_timer.Enabled = false;
		if(IsPendingRefresh())
		{
			if(formMain.GetBoolFlag())
				return;
			RefreshAsync(false, false);
		}
	}

	/// <summary>
	/// Rebuilds the toolbar for the current engine. The current-report toggle is added only when
	/// IsSwmmEngine() is true. The last statement copies the show-both command's style, so the
	/// re-added commands match the current 16- or 32-pixel mode.
	/// </summary>
	private void Update_MenuCmd()
	{
		if(_bDynamicWave)
		{
			barCommands.Commands.Clear();
			if(formMain.IsSwmmEngine())
				ListBoxExtensions.AddCommands(barCommands.Commands, new Nevron.UI.WinForm.Controls.NCommand[]{ _cmdPull,
						_btnCurrentRpt, _btnProjShowBoth, _btnProjShowScenario, _btnProjShowProject});
			else
				ListBoxExtensions.AddCommands(barCommands.Commands, new Nevron.UI.WinForm.Controls.NCommand[]{ _cmdPull,
						_btnProjShowBoth, _btnProjShowScenario, _btnProjShowProject});

			_cmdPull.Properties.Style = _btnCurrentRpt.Properties.Style
				= _btnProjShowBoth.Properties.Style;
		}
	}

	/// <summary>
	/// Flips the current-report flag, regenerates the scenario lines with the new flag, then forces
	/// a refresh that also reloads the scenario text. The project lines pick up the flag again in
	/// BuildReportLines.
	/// </summary>
	private void _btnCurrentRpt_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		_btnCurrentRpt.Checked = !_btnCurrentRpt.Checked;
		LoadScenarioLines();
		RefreshAsync(true, true);
	}

	/// <summary>
	/// Finds the scenario line and span under the txtScenario caret and applies that span through
	/// InputLine.ApplyEdit. When no span lies at the caret, a stop message is shown. The finally
	/// block puts both carets back where they were and scrolls to them if the edit moved them.
	/// </summary>
	private void _cmdPull_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		int iRpt1Start = txtProject.SelectionStart;
		int iRpt2Start = txtScenario.SelectionStart;
		try
		{
			InputLine prjSection;
			LineSpan haveObject;
			GetCurrentScenarioSpan(out prjSection, out haveObject);
			if(prjSection != null && haveObject != null)
			{
				lblProject.Focus();
				prjSection.ApplyEdit(haveObject);
				return;
			}
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9035"), MessageBoxIcon.Stop);
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
		finally
		{
			if(iRpt1Start != txtProject.SelectionStart)
			{
				txtProject.SelectionStart = iRpt1Start;
				txtProject.ScrollToCaret();
			}
			if(iRpt2Start != txtScenario.SelectionStart)
			{
				txtScenario.SelectionStart = iRpt2Start;
				txtScenario.ScrollToCaret();
			}
		}
	}

	/// <summary>
	/// Places the legend 28 pixels right of lblProject and centres it on the label vertically. For
	/// example, a label at Y 4 with height 13 and a legend of height 21 gives Y = 4 - (21 - 13) / 2
	/// = 0. The card button is then placed after whichever of the two is shown.
	/// </summary>
	private void lblProject_SizeChanged(object sender, EventArgs e)
	{
		_legend.Location = new System.Drawing.Point(lblProject.Bounds.Right + 28,
			lblProject.Location.Y - (_legend.Height - lblProject.Height) / 2);

		Update_CardButton();
	}

	public void ShowMenu()
	{
	}

	/// <summary>
	/// Reapplies all localized texts and rebuilds the gallery in the new language. The show
	/// buttons' texts are set three times. The tooltips are built from the second set, while the
	/// third set at the end is what the buttons finally display.
	/// </summary>
	internal void ApplyLocalizedText()
	{
		lblProject.Text = Localizer2.GetLocalizedString("5630");

		_btnProjShowBoth.Properties.Text = Localizer2.GetLocalizedString("8182");
		_btnProjShowProject.Properties.Text = Localizer2.GetLocalizedString("8183");
		_btnProjShowScenario.Properties.Text = Localizer2.GetLocalizedString("8184");

		lblScenario.Text = Localizer2.GetLocalizedString("5630");

		lblVerify.Text = Localizer2.GetLocalizedString("5630");
		_panel.SetHeaderText(Localizer2.GetLocalizedString("1687"));

		_menuCopy.Properties.Text = Localizer2.GetLocalizedString("451");
		_menuJumpToObject.Properties.Text = Localizer2.GetLocalizedString("8186");
		_menuFind.Properties.Text = Localizer2.GetLocalizedString("8187");
		_btnProjShowBoth.Properties.Text = Localizer2.GetLocalizedString("8188");
		_btnProjShowProject.Properties.Text = Localizer2.GetLocalizedString("8189");
		_btnProjShowScenario.Properties.Text = Localizer2.GetLocalizedString("8190");
		_menuPull.Properties.Text = Localizer2.GetLocalizedString("9036");

		if(_bDynamicWave)
		{
			_btnProjShowBoth.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", _btnProjShowBoth.Properties.Text)
				+ Localizer2.GetLocalizedString("8191"));

			_btnProjShowProject.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", _btnProjShowProject.Properties.Text)
				+ Localizer2.GetLocalizedString("8192"));

			_btnProjShowScenario.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", _btnProjShowScenario.Properties.Text)
				+ Localizer2.GetLocalizedString("8193"));

			// In dynamic-wave mode the gallery is rebuilt from the parsed section lists; the other
			// branch rescans the report text in txtProject.
			LoadSectionsFromList();

			if(_cmdPull != null)
			{
				_cmdPull.Properties.Text = Localizer2.GetLocalizedString("9037");
				_cmdPull.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>",
					_cmdPull.Properties.Text) + Localizer2.GetLocalizedString("9038"));
				// The tooltip heading keeps the text set just above, but the button caption is
				// replaced with the menu pull text.
				_cmdPull.Properties.Text = _menuPull.Properties.Text;
			}

			if(_btnCurrentRpt != null)
			{
				_btnCurrentRpt.Properties.Text = Localizer2.GetLocalizedString("10482");
				_btnCurrentRpt.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>",
					_btnCurrentRpt.Properties.Text) + Localizer2.GetLocalizedString("10483"));
			}
		}
		else
		{
			_btnProjShowBoth.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", _btnProjShowBoth.Properties.Text)
				+ Localizer2.GetLocalizedString("8194"));

			_btnProjShowProject.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", _btnProjShowProject.Properties.Text)
				+ Localizer2.GetLocalizedString("8195"));

			_btnProjShowScenario.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", _btnProjShowScenario.Properties.Text)
				+ Localizer2.GetLocalizedString("8196"));

			LoadSections(txtProject.Text);
		}

		_btnProjShowBoth.Properties.Text = Localizer2.GetLocalizedString("8197");
		_btnProjShowProject.Properties.Text = Localizer2.GetLocalizedString("8198");
		_btnProjShowScenario.Properties.Text = Localizer2.GetLocalizedString("8199");

		progressCaption = Localizer2.GetLocalizedString("8200");

		_legend.SetBadgeText(Localizer2.GetLocalizedString("9039"));
		// The label texts just changed width, so the legend and card button are repositioned.
		lblProject_SizeChanged(null, null);
		_btnVTC.UpdateText();

		Update_Layout();
	}

	/// <summary>
	/// Selects the word around iRtbStartIndex on its line and extends the selection to a closing or
	/// opening double quote when a quoted name is cut. For the line "  J1   10.5" with a click at
	/// offset 8, the walk back stops at the space at 6 and the walk forward reaches 11. After the
	/// leading space is dropped, "10.5" is selected at offsets 7 to 10.
	/// </summary>
	private void SearchAndHighlight(RichTextBox richTextBox, int iRtbStartIndex)
	{
		try
		{
			int line = richTextBox.GetLineFromCharIndex(iRtbStartIndex);

			string sLine = richTextBox.Lines[line];
			// From here on, line holds the character index where the clicked line starts, not the
			// line number.
			line = richTextBox.GetFirstCharIndexFromLine(line);
			int iOffsetInLine, iMaxOffsetInLine;
			iOffsetInLine = iMaxOffsetInLine = (iRtbStartIndex - line);

			// Tabs become spaces in the copy only. Each tab still counts as one character, so
			// offsets stay valid in the box.
			if(sLine.IndexOf('\t') >= 0)
				sLine = sLine.Replace('\t', ' ');
			SkipSpaces(sLine, true, ref iOffsetInLine);
			// The walk back reached the line start, so the first word of the line is taken instead
			// of the one under the click.
			if(iOffsetInLine <= 0)
			{
				iOffsetInLine = 0;
				SkipSpaces(sLine, false, ref iOffsetInLine);
				iMaxOffsetInLine = iOffsetInLine;
				SkipWord(sLine, false, ref iMaxOffsetInLine);
			}
			else
			{
				iMaxOffsetInLine = iOffsetInLine;
				SkipWord(sLine, true, ref iOffsetInLine);
				SkipWord(sLine, false, ref iMaxOffsetInLine);
			}

			if(iMaxOffsetInLine > iOffsetInLine)
			{
				string newFindingItem = sLine.Substring(iOffsetInLine, iMaxOffsetInLine - iOffsetInLine).Trim();
				if(newFindingItem.Length > 0)
				{
					bool bHadSpace = false;
					// A token that opens with a quote but has no closing quote in it is extended
					// forward to just past the next quote in the line.
					if(newFindingItem[0] == '"')
					{
						for(int i = 1; i < newFindingItem.Length; ++i)
						{
							if(newFindingItem[i] == '"')
							{
								bHadSpace = true;
								break;
							}
						}
						if(!bHadSpace)
						{
							for(; iMaxOffsetInLine < sLine.Length; ++iMaxOffsetInLine)
							{
								if(sLine[iMaxOffsetInLine] == '"')
								{
									++iMaxOffsetInLine;
									break;
								}
							}
						}
					}
					else if(newFindingItem[newFindingItem.Length - 1] == '"')
					{
						for(int i = 1; i < newFindingItem.Length - 1; ++i)
						{
							if(newFindingItem[i] == '"')
							{
								bHadSpace = true;
								break;
							}
						}
						if(!bHadSpace)
						{
							for(; iOffsetInLine > 0; --iOffsetInLine)
							{
								if(sLine[iOffsetInLine] == '"')
									break;
							}
						}
					}
				}

				int nLineLength = iMaxOffsetInLine - iOffsetInLine;
				// The backward word walk stops on the separating space, so that one character is
				// dropped from the selection.
				if(iOffsetInLine >= 0 && sLine[iOffsetInLine] == ' ')
				{
					iOffsetInLine++;
					nLineLength--;
				}
				// make our selection active in the editor instead
				iOffsetInLine += line;
				// Selects only when the range differs, which avoids redundant repaints on repeated
				// clicks.
				if(richTextBox.SelectionStart != iOffsetInLine || richTextBox.SelectionLength != nLineLength)
					richTextBox.Select(iOffsetInLine, nLineLength);
			}
		}
		catch(Exception e2) // Something failed, just ignore it all, this is a convenience thing not a necessity
		{
			System.Console.Write(e2.ToString());
		}
	}

	/// <summary>
	/// Backward mode first clamps iPos to the last character and stops at index 0 even when that
	/// character is a space. Forward mode stops at the string length, so iPos can end equal to
	/// sLine.Length.
	/// </summary>
	private void SkipSpaces(string sLine, bool bBackward, ref int iPos)
	{
		if(bBackward)
		{
			if(iPos >= sLine.Length)
			{
				iPos = sLine.Length - 1;
			}
			while(iPos > 0)
			{
				if(sLine[iPos] != ' ')
				{
					break;
				}
				iPos--;
			}
			return;
		}
		while(iPos < sLine.Length && sLine[iPos] == ' ')
		{
			iPos++;
		}
	}

	/// <summary>
	/// Backward mode leaves iPos on the space before the word, or at 0. Forward mode leaves it on
	/// the first space after the word, or at the end of the string.
	/// </summary>
	private void SkipWord(string sLine, bool bBackward, ref int iPos)
	{
		if(bBackward)
		{
			while(iPos > 0)
			{
				if(sLine[iPos] == ' ')
				{
					break;
				}
				iPos--;
			}
			return;
		}
		while(iPos < sLine.Length && sLine[iPos] != ' ')
		{
			iPos++;
		}
	}

	private void txtScenario_MouseDown(object sender, MouseEventArgs e)
	{
		_evMenuPt = e.Location;
	}

	/// <summary>
	/// nActualCharIndex is the character at x = 5 on the clicked row, close to the line start, so
	/// the difference gives the column passed to JumpFromSectionLine. ARM text is checked only in
	/// file mode with runoff settings enabled, and such clicks skip the section lookup.
	/// PrjSection_Jump runs in every case and selects the word, which Selected_FastHighlightText
	/// then reads.
	/// </summary>
	private void txtProject_MouseClick(object sender, MouseEventArgs e)
	{
		try
		{
			System.Drawing.Point ptClick = e.Location;
			if(Math.Abs(ptClick.X - _evMenuPt.X) < 5 && Math.Abs(ptClick.Y - _evMenuPt.Y) < 5)
			{
				int iRtbCharIndex = txtProject.GetCharIndexFromPosition(e.Location);
				int iRtbStartLine = txtProject.GetLineFromCharIndex(iRtbCharIndex);

				int nActualCharIndex = txtProject.GetCharIndexFromPosition(new System.Drawing.Point(5, e.Y));
				bool bInArmText;
				if(!_bDynamicWave && formMain.GetRunoffSettings().IsEnabled())
					bInArmText = IsInArmText(iRtbCharIndex);
				else
					bInArmText = false;

				if(!bInArmText)
					JumpFromSectionLine(iRtbStartLine, iRtbCharIndex - nActualCharIndex);

				PrjSection_Jump(sender as RichTextBox, iRtbCharIndex);
				if(bInArmText)
					Selected_FastHighlightText();
			}
		}
		catch(Exception e1) // Something failed, just ignore it all, this is a convenience thing not a necessity
		{
			System.Console.Write(e1.ToString());
		}
	}

	/// <summary>
	/// Reads the word that PrjSection_Jump has just selected in txtProject and selects the matching
	/// shape from the runoff settings, without zooming. It must therefore run after that selection.
	/// </summary>
	private void Selected_FastHighlightText()
	{
		string sFind;
		if(GetSelectedObjectName(out sFind))
		{
			TGIS_Shape ndkShape = formMain.GetRunoffSettings().GetShape(sFind);
			LayerShape_Select_LocateView(ndkShape, false);
		}
	}

	/// <summary>
	/// Clicks in the scenario box skip the section lookup and go straight to word selection and
	/// cross-box sync.
	/// </summary>
	private void txtScenario_MouseClick(object sender, MouseEventArgs e)
	{
		try
		{
			System.Drawing.Point ptClick = e.Location;
			if(Math.Abs(ptClick.X - _evMenuPt.X) < 5 && Math.Abs(ptClick.Y - _evMenuPt.Y) < 5)
			{
				int iRtbCharIndex = txtScenario.GetCharIndexFromPosition(e.Location);
				PrjSection_Jump(sender as RichTextBox, iRtbCharIndex);
			}
		}
		catch(Exception e1) // Something failed, just ignore it all, this is a convenience thing not a necessity
		{
			System.Console.Write(e1.ToString());
		}
	}

	private List<ComparisonGroup> GetProjectSections()
	{
		return formMain.IsEpanetEngine() ? _rpt3Sections : _rpt1Sections;
	}

	/// <summary>
	/// Clears the engine's list in place instead of replacing it, so the same list instance stays
	/// in the field. A new list is created only when the field is null.
	/// </summary>
	private List<ComparisonGroup> ClearProjectSections()
	{
		if(formMain.IsEpanetEngine())
		{
			if(_rpt3Sections == null)
				_rpt3Sections = new List<ComparisonGroup>();
			else
				_rpt3Sections.Clear();
			return _rpt3Sections;
		}
		if(_rpt1Sections == null)
			_rpt1Sections = new List<ComparisonGroup>();
		else
			_rpt1Sections.Clear();
		return _rpt1Sections;
	}

	private List<ComparisonGroup> GetScenarioSections()
	{
		return formMain.IsEpanetEngine() ? _rpt4Sections : _rpt2Sections;
	}

	private List<ComparisonGroup> ClearScenarioSections()
	{
		if(formMain.IsEpanetEngine())
		{
			if(_rpt4Sections == null)
				_rpt4Sections = new List<ComparisonGroup>();
			else
				_rpt4Sections.Clear();
			return _rpt4Sections;
		}
		if(_rpt2Sections == null)
			_rpt2Sections = new List<ComparisonGroup>();
		else
			_rpt2Sections.Clear();
		return _rpt2Sections;
	}

	/// <summary>
	/// Finds the project section whose line bounds contain iLine and asks it for the object name at
	/// that column. A found name is jumped to through a copy of the section carrying the MatchIndex
	/// returned by GetEntryValue, so the stored section keeps its own value. Without a name, the
	/// EPANET engine dispatches on TypeCode, and IsSwmmEngine() does so only for TypeCode 49.
	/// </summary>
	private void JumpFromSectionLine(int iLine, int iOffsetInLine)
	{
		ComparisonGroup theSection;
		List<ComparisonGroup> sections = GetProjectSections();
		if(sections == null || sections.Count == 0) return;

		int i;
		for(i = 0; i < sections.Count; ++i)
		{
			if(sections[i].IsInBounds(iLine)) break;
		}
		if(i >= sections.Count) return;

		theSection = sections[i];

		int iMatchIndex = theSection.MatchIndex;
		string objectName = theSection.GetEntryValue(iLine, iOffsetInLine, ref iMatchIndex);

		if(!string.IsNullOrEmpty(objectName))
		{
			theSection = new ComparisonGroup(theSection.SectionName, theSection.Key, 0, theSection.TypeCode);
			theSection.MatchIndex = iMatchIndex;
			PrjSection_JumpToShape(theSection, objectName, false);
			return;
		}
		if(formMain.IsEpanetEngine())
		{
			JumpFromEpanetLine(theSection, iLine);
			return;
		}
		if(formMain.IsSwmmEngine() && theSection.TypeCode == 49)
		{
			JumpToObject(theSection, iLine);
		}
	}

	private bool IsInArmText(int iCharIndex)
	{
		return iCharIndex < _iArmTextLength;
	}

	/// <summary>
	/// Each TypeCode listed here is routed to its own lookup; other codes do nothing.
	/// </summary>
	private void JumpFromEpanetLine(ComparisonGroup theInfo, int iLine)
	{
		if(theInfo.TypeCode == 18)
		{
			JumpToQualityObject(theInfo, iLine);
			return;
		}
		if(theInfo.TypeCode == 29)
		{
			JumpToObject(theInfo, iLine);
			return;
		}
		if(theInfo.TypeCode == 11)
		{
			JumpToPump(theInfo, iLine);
		}
	}

	/// <summary>
	/// Jumps only when the line splits into at least three tokens and the first one is "pump", in
	/// any case. The second token is the name looked up, with MatchIndex 4 passed to the layer
	/// checks.
	/// </summary>
	private void JumpToPump(ComparisonGroup theInfo,
	 int iLine)
	{
		InputLine projSection = theInfo == null ? null : theInfo.FindEntryByCode(iLine);

		List<string> projItemTokens = projSection == null ? null : projSection.SplitTokens();

		if(projItemTokens != null && projItemTokens.Count >= 3)
		{
			if(projItemTokens[0]?.ToLower() == "pump")
			{
				theInfo = new ComparisonGroup(theInfo.SectionName, theInfo.Key, 0, theInfo.TypeCode);
				theInfo.MatchIndex = 4;
				PrjSection_JumpToShape(theInfo, projItemTokens[1], false);
			}
		}
	}

	/// <summary>
	/// Resolves the line to a project object and jumps to it unless it is a raingage. The
	/// MatchIndex is ObjType for the EPANET engine and ObjType - 3 otherwise, so an ObjType of 4
	/// gives 1.
	/// </summary>
	private void JumpToObject(ComparisonGroup theInfo,
	 int iLine)
	{
		InputLine projSection = theInfo == null ? null : theInfo.FindEntryByCode(iLine);

		PCSWMM.TObject clickedObject = null;
		if(projSection != null)
		{
			string sClickItemName;
			clickedObject = projSection.ResolveObject(formMain.GetActiveProject(), out sClickItemName);
		}

		if(clickedObject != null && !(clickedObject is PCSWMM.TRaingage))
		{
			theInfo = new ComparisonGroup(theInfo.SectionName, theInfo.Key, 0, theInfo.TypeCode);
			if(formMain.IsEpanetEngine())
				theInfo.MatchIndex = clickedObject.ObjType;
			else
				theInfo.MatchIndex = clickedObject.ObjType - 3;
			PrjSection_JumpToShape(theInfo, clickedObject.ID, false);
		}
	}

	/// <summary>
	/// Requires more than two quoted fields on the line. FindPrefixIndex matches the first field
	/// against ModelConstants.QualityKeywords: results 4 and 5 jump with MatchIndex 3, result 6
	/// jumps with MatchIndex 2, and any other result does nothing.
	/// </summary>
	private void JumpToQualityObject(ComparisonGroup theInfo,
	 int iLine)
	{
		InputLine projSection = theInfo?.FindEntryByCode(iLine);
		if(projSection != null)
		{
			List<string> projItemTokens = new List<string>();

			int index = 0;
			AppHelpers.SplitQuotedFields(projSection.GetText(), ref projItemTokens, ref index);
			if(index > 2)
			{
				switch(AppHelpers.FindPrefixIndex(projItemTokens[0], ModelConstants.QualityKeywords, 4))
				{
				case 4:
				case 5:
					theInfo = new ComparisonGroup(theInfo.SectionName, theInfo.Key, 0, theInfo.TypeCode);
					theInfo.MatchIndex = 3;
					PrjSection_JumpToShape(theInfo, projItemTokens[1], false);
					break;
				case 6:
					theInfo = new ComparisonGroup(theInfo.SectionName, theInfo.Key, 0, theInfo.TypeCode);
					theInfo.MatchIndex = 2;
					PrjSection_JumpToShape(theInfo, projItemTokens[1], false);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Selects the clicked word first. When links exist and the scenario panel is shown, it finds
	/// the link whose line holds the click, using the paired scenario line for clicks in
	/// txtScenario, and jumps to the object key under the click. It then scrolls the other box so
	/// the paired line keeps the same distance from the top. Finally it selects the matching span
	/// in both boxes.
	/// </summary>
	private void PrjSection_Jump(RichTextBox rtbClicked,
	 int iCharIndex)
	{
		bool bJumped = false;
		try
		{
			SearchAndHighlight(rtbClicked, iCharIndex);

			if(_rpt1Links != null && _rpt1Links.Count != 0)
			{
				// Returning here still runs the finally block, which disables the pull command.
				if(!pnlScenario.Visible)
					return;
				InputLine prjSection = null;
				bool bScenario = rtbClicked == txtScenario;
				int i = 0;
				for(; i < _rpt1Links.Count; i++)
				{
					prjSection = _rpt1Links[i];
					if(bScenario)
						prjSection = prjSection.PairedLine;
					if(prjSection != null && prjSection.ContainsOffset(iCharIndex))
						break;
				}

				if(i >= _rpt1Links.Count)
					return;

				InputLine prjSection2 = prjSection.PairedLine;
				if(prjSection2 == null)
					return;

				// A key is read only from lines with a space after their first character, in
				// sections whose MatchIndex is not negative.
				int index = prjSection.GetText().IndexOf(' ');
				if(index > 0 && prjSection.Section != null && prjSection.Section.MatchIndex >= 0)
				{
					int iMatchIndex = prjSection.Section.MatchIndex;
					string sFind = prjSection.ReadKeyAt(iCharIndex - prjSection.GetStartOffset(), ref iMatchIndex);
					if(!string.IsNullOrEmpty(sFind))
					{
						ComparisonGroup jumpSection = new ComparisonGroup(prjSection.Section.SectionName, prjSection.Section.Key, 0, iMatchIndex);
						PrjSection_JumpToShape(jumpSection, sFind, false);
					}
				}
				int iSpanIndex;
				LineSpan theFindInfo = prjSection.FindSpan(iCharIndex, out iSpanIndex);

				RichTextBox rtbOther;
				if(bScenario)
					rtbOther = txtProject;
				else
					rtbOther = txtScenario;

				int iClickLine = rtbClicked.GetLineFromCharIndex(iCharIndex);
				int iTopLine = rtbClicked.GetCharIndexFromPosition(new System.Drawing.Point(0, 0));
				iTopLine = rtbClicked.GetLineFromCharIndex(iTopLine);
				int iClickLineOffs = iClickLine - iTopLine;

				int iPairedLine = rtbOther.GetLineFromCharIndex(prjSection2.GetStartOffset());
				int iTarget = iPairedLine - iClickLineOffs;
				if(iTarget <= 0)
					iTarget = 0;
				else
					iTarget = rtbOther.GetFirstCharIndexFromLine(iTarget);

				int iOtherTop = rtbOther.GetCharIndexFromPosition(new System.Drawing.Point(0, 0));
				// Scrolls only when the target differs from the current top by more than two
				// characters, which avoids jitter from small offsets.
				if(Math.Abs(iTarget - iOtherTop) > 2)
				{
					rtbOther.Select(iTarget, 0);
					rtbOther.ScrollToCaret();
				}
				if(theFindInfo != null)
				{
					rtbClicked.Select(theFindInfo.GetOffset(), theFindInfo.GetLength());
					theFindInfo = prjSection2.SpanAt(iSpanIndex);
					if(theFindInfo != null)
					{
						rtbOther.Select(theFindInfo.GetOffset(), theFindInfo.GetLength());
					}
					bJumped = true;
				}
				return;
			}
		}
		finally
		{
			// Pull is enabled only when a span was matched in this click. Every early return
			// leaves it disabled.
			if(_cmdPull != null)
				_cmdPull.Enabled = bJumped;
		}
	}

	/// <summary>
	/// Uses the txtScenario caret and searches the paired scenario lines of _rpt1Links. When no
	/// line contains the caret, both outputs stay null; otherwise lineSpan may still be null if no
	/// span covers it.
	/// </summary>
	private void GetCurrentScenarioSpan(out InputLine inputLine, out LineSpan lineSpan)
	{
		int iRtbSelStart = txtScenario.SelectionStart;
		inputLine = null;
		lineSpan = null;
		for(int index = 0; index < _rpt1Links.Count; index++)
		{
			InputLine value = _rpt1Links[index].PairedLine;
			if(value != null && value.ContainsOffset(iRtbSelStart))
			{
				inputLine = value;
				break;
			}
		}
		if(inputLine == null)
			return;

		int iSpanIndex;
		lineSpan = inputLine.FindSpan(iRtbSelStart, out iSpanIndex);
	}

	/// <summary>
	/// The Alternate mode uses 32-pixel images with text under them, and all other modes use
	/// 16-pixel images only. The toolbar returns early when it already matches the mode, and images
	/// are swapped only when the width differs.
	/// </summary>
	internal void OnToolbarStateChanged(FormMain.ExportMode mode)
	{
		if(Tab.gcontrol11_0.IsToolbarIconSize(barCommands, mode))
			return;

		if(mode == FormMain.ExportMode.Alternate)
		{
			if(barCommands.ImageSize.Width != 32)
				_RptImages32();
		}
		else if(barCommands.ImageSize.Width != 16)
		{
			_RptImages16();
		}
		StatusDetail_Resize(null, null);
	}

	private void _RptImages32()
	{
		barCommands.SuspendLayout();
		ControlExtensions.ApplyLargeImageSize(barCommands);
		barCommands.ImageTextRelation = ImageTextRelation.ImageAboveText;
		for(int i = 0; i < barCommands.Commands.Count; i++)
		{
			barCommands.Commands[i].Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.ImageAndText;
		}

		_btnProjShowBoth.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.one32;
		_btnProjShowProject.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.two32;
		_btnProjShowScenario.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.horiz_32;
		if(_btnCurrentRpt != null)
		{
			_btnCurrentRpt.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_report;
		}
		UpdatePullImage();
		barCommands.ResumeLayout();
	}

	private void _RptImages16()
	{
		barCommands.SuspendLayout();
		barCommands.ImageSize = new System.Drawing.Size(16, 16);
		for(int i = 0; i < barCommands.Commands.Count; i++)
		{
			barCommands.Commands[i].Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
		}

		_btnProjShowBoth.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.onePanel16;
		_btnProjShowProject.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.twoPanel16;
		_btnProjShowScenario.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.horiz_16;
		if(_btnCurrentRpt != null)
		{
			_btnCurrentRpt.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_report;
		}
		UpdatePullImage();
		barCommands.ResumeLayout();
	}

	/// <summary>
	/// The side-by-side layout, with _btnProjShowProject checked, gets the vertical pull image, and
	/// the other layouts get the horizontal one, at the current toolbar image size.
	/// </summary>
	private void UpdatePullImage()
	{
		if(_cmdPull == null)
			return;

		if(barCommands.ImageSize.Width == 32)
		{
			if(_btnProjShowProject.Checked)
				_cmdPull.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_pull_v;
			else
				_cmdPull.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_pull_h;
		}
		else
		{
			if(_btnProjShowProject.Checked)
				_cmdPull.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_pull_v;
			else
				_cmdPull.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_pull_h;
		}
	}

	/// <summary>
	/// The three show commands act as a radio group: all are unchecked, then the clicked one is
	/// checked before the layout runs. In editable mode the files are reloaded: the full view shows
	/// currentPath alone, and the split views show _sOldRptFile beside currentPath.
	/// </summary>
	private void _btnProjShow_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		_btnProjShowBoth.Checked = false;
		_btnProjShowProject.Checked = false;
		_btnProjShowScenario.Checked = false;
		((Nevron.UI.WinForm.Controls.NCommand)sender).Checked = true;
		StatusDetail_Resize(null, null);
		if(_bEditable)
		{
			if(_btnProjShowBoth.Checked)
				LoadReportFile(currentPath, true);
			else
			{
				LoadReportFile(_sOldRptFile, true);
				LoadReportFile(currentPath, false);
			}
		}
		if(formMain.gclass1_0 != null && !_bEditable)
			formMain.gclass1_0.method_115();
	}

	/// <summary>
	/// Keeps the scenario combo at least 300 pixels wide before laying out. Layout errors are only
	/// written to the console.
	/// </summary>
	private void StatusDetail_Resize(object sender, EventArgs e)
	{
		try
		{
			if(cmbScenarios.Width < 300)
				cmbScenarios.Width = 300;
			lblProject_SizeChanged(null, null);
			Update_Layout();
		}
		catch(Exception exc)
		{
			System.Console.Write(exc.ToString());
		}
	}

	/// <summary>
	/// Lays out the toolbar, the docked section panel and then the report panels for the checked
	/// show command, recording the matching TWindowStyle. When radarDataManager reports a shape
	/// file, the project panel fills the whole control and the rest is skipped.
	/// </summary>
	private void Update_Layout()
	{
		int cmdToolHeight = barCommands.Height;
		if(toolbarDecorator.Height != cmdToolHeight)
			toolbarDecorator.LayoutToolbars();

		if(!formMain.IsSwmmEngine() && !formMain.IsEpanetEngine())
		{
			lblSections.Visible = false;
		}
		else
		{
			lblSections.Visible = _bListDocked;
			if(_bListDocked)
			{
				pnlLeft.Location = new System.Drawing.Point(-1, cmdToolHeight);
				pnlLeft.Height = this.ClientSize.Height - pnlLeft.Location.Y + 1;
				galSections.Height = pnlLeft.Height - galSections.Location.Y - 1;
			}
		}

		if(formMain != null && formMain.radarDataManager.HasShapeFile())
		{
			pnlProject.Location = new System.Drawing.Point(-1, -1);
			pnlProject.Width = this.Width + 2;
			pnlProject.Height = this.Height - pnlProject.Location.Y;
			return;
		}

		// Resize is hooked inside InitializeComponent, so this can run before the constructor
		// creates _legend.
		if(_legend == null) return;

		if(_btnProjShowScenario.Checked)
		{
			ShowPrjSection_Horizontal();
			_windowStyle = TWindowStyle.Horizontal;
		}
		else if(_btnProjShowProject.Checked)
		{
			ShowPrjSection_Vertical();
			_windowStyle = TWindowStyle.Vetical;
		}
		else
		{
			ShowPrjSection_Full();
			_windowStyle = TWindowStyle.Full;
		}

		// Puts lblSections 6 pixels above the toolbar's bottom edge. For example, a 26-pixel
		// toolbar and a 13-pixel label give Y = 26 - 6 - 13 = 7.
		cmdToolHeight = cmdToolHeight - 6 - lblSections.Height;
		lblSections.Location = new System.Drawing.Point(lblSections.Location.X, cmdToolHeight);
	}

	/// <summary>
	/// Gives the project panel the top half below the toolbar and the scenario panel the rest,
	/// below a gap for the combo. With Height 544 and a toolbar top of 22, clientHeight is (544 -
	/// 22) / 2 = 261, and a 22-pixel combo puts the scenario panel at Y = 22 + 261 + 22 + 4 = 309.
	/// A left offset of -1 hides the panels' left border when nothing is docked.
	/// </summary>
	private void ShowPrjSection_Horizontal()
	{
		int clientWidth, clientHeight, cmdToolHeight;

		bool bScenarioVisible = pnlScenario.Visible;

		_legend.Visible = false;
		lblScenario.Visible = false;
		pnlScenario.Visible = true;

		cmdToolHeight = toolbarDecorator.Height - 2;
		int rptPnlLeft = -1;
		if(!formMain.radarDataManager.HasShapeFile() && _bListDocked)
			rptPnlLeft = _iMinPanelHeight + formMain.OuterSplitterWidth() - 1;

		clientWidth = this.Width + 1 - rptPnlLeft;
		clientHeight = (this.Height - cmdToolHeight) / 2;

		pnlProject.Location = new System.Drawing.Point(rptPnlLeft, cmdToolHeight);
		pnlProject.Size = new System.Drawing.Size(clientWidth, clientHeight);

		pnlScenario.Location = new System.Drawing.Point(rptPnlLeft, cmdToolHeight + clientHeight + cmbScenarios.Height + 4);
		pnlScenario.Size = new System.Drawing.Size(clientWidth, this.Height - pnlScenario.Location.Y + 1);

		if(_bEditable)
			ShowVerify_Horizontal();
		else
		{
			if(rptPnlLeft < 0)
				lblProject.Location = new System.Drawing.Point(rptPnlLeft + 6, cmdToolHeight - 6 - lblProject.Height);
			else
				lblProject.Location = new System.Drawing.Point(rptPnlLeft, cmdToolHeight - 6 - lblProject.Height);

			cmbScenarios.Visible = true;
			lblVerify.Visible = false;
			lblScenario.Text = lblProject.Text;
			cmdToolHeight = pnlScenario.Location.Y - 3 - lblScenario.Height;

			if(!this.Controls.Contains(lblScenario))
				this.Controls.Add(lblScenario);
			lblScenario.Location = new System.Drawing.Point(lblProject.Location.X, cmdToolHeight);

			// Centres the combo vertically in the gap between the two panels.
			int pnlComboHeight = (pnlScenario.Location.Y
				- pnlProject.Location.Y - pnlProject.Height - cmbScenarios.Height) / 2;
			cmbScenarios.Location = new System.Drawing.Point(pnlScenario.Location.X,
				pnlScenario.Location.Y - pnlComboHeight - cmbScenarios.Height);

			// With one item or fewer there is nothing to choose, so a static label replaces the
			// combo.
			if(cmbScenarios.Items.Count > 1)
			{
				cmbScenarios.Visible = true;
				lblScenario.Visible = false;
			}
			else
			{
				cmbScenarios.Visible = false;
				lblScenario.Visible = true;
			}

			if(cmbScenarios.SelectedIndex < 0 && formMain.gclass1_0 != null)
			{
				cmbScenarios.SelectedIndex = FindCurrentScenarioIndex();
			}

			UpdatePullImage();
			// Renders only when the scenario panel was hidden before this layout, so repeated
			// resizes do not rebuild the text.
			if(!bScenarioVisible)
			{
				RenderReportsAsync(false, false);
			}
		}
		Update_CardButton();
	}

	/// <summary>
	/// Editable-mode layout: a current icon and label above the project panel, and a verify icon
	/// and label centred in the gap above the scenario panel, instead of the combo.
	/// </summary>
	private void ShowVerify_Horizontal()
	{
		int top = toolbarDecorator.Height - 2;
		top = Math.Max(1, top - 6 - picCurrent.Height);
		picCurrent.Location = new System.Drawing.Point(1, top);
		int left = 1 + picCurrent.Width + 6;
		lblProject.Location = new System.Drawing.Point(left, top + (picCurrent.Height - lblProject.Height) / 2);
		picCurrent.Visible = true;
		picVerify.Visible = true;

		top = (pnlScenario.Location.Y - pnlProject.Location.Y - pnlProject.Height - picVerify.Height) / 2;
		picVerify.Location = new System.Drawing.Point(picCurrent.Location.X, pnlScenario.Location.Y - top - picVerify.Height);
		if(!this.Controls.Contains(lblVerify))
			this.Controls.Add(lblVerify);
		lblVerify.Location = new System.Drawing.Point(picVerify.Location.X + picVerify.Width + 6,
			picVerify.Location.Y + (picVerify.Height - lblVerify.Height) / 2);
		lblVerify.Visible = true;
		lblProject.Visible = true;
		cmbScenarios.Visible = false;
		pnlLeft.Visible = false;
	}

	/// <summary>
	/// Returns the index of the first list entry whose string_108 equals the active one, or -1 when
	/// there is no match or the lookup throws.
	/// </summary>
	private int FindCurrentScenarioIndex()
	{
		int index = -1;
		try
		{
			for(int i = 0; i < formMain.gclass1_0.list_0.Count; i++)
			{
				if(formMain.gclass1_0.list_0[i].gclass1_0.string_108 == formMain.gclass1_0.string_108)
				{
					index = i;
					break;
				}
			}
		}
		catch
		{
		}
		return index;
	}

	/// <summary>
	/// Splits the width between the panels. With Width 1528 and no docked panel (left -1), each
	/// gets (1528 + 1) / 2 = 764 pixels; the scenario panel starts at X 765 and takes 1529 - 765 =
	/// 764. Labels and the combo sit in the toolbar row above.
	/// </summary>
	private void ShowPrjSection_Vertical()
	{
		int clientWidth, clientHeight, cmdToolHeight;

		bool bScenarioVisible = pnlScenario.Visible;
		_legend.Visible = false;
		pnlScenario.Visible = true;

		cmdToolHeight = toolbarDecorator.Height - 2;
		int rptPnlLeft = -1;
		if(!formMain.radarDataManager.HasShapeFile() && _bListDocked)
			rptPnlLeft = _iMinPanelHeight + formMain.OuterSplitterWidth() - 1;

		clientWidth = (this.Width - rptPnlLeft) / 2;
		clientHeight = this.Height - cmdToolHeight + 1;

		pnlProject.Location = new System.Drawing.Point(rptPnlLeft, cmdToolHeight);
		pnlProject.Size = new System.Drawing.Size(clientWidth, clientHeight);

		pnlScenario.Location = new System.Drawing.Point(rptPnlLeft + clientWidth + 2, cmdToolHeight);
		pnlScenario.Size = new System.Drawing.Size(this.Width + 1 - pnlScenario.Location.X, clientHeight);

		if(_bEditable)
			ShowVerify_Vertical();
		else
		{
			if(rptPnlLeft < 0)
				lblProject.Location = new System.Drawing.Point(rptPnlLeft + 6, cmdToolHeight - 6 - lblProject.Height);
			else
				lblProject.Location = new System.Drawing.Point(rptPnlLeft, cmdToolHeight - 6 - lblProject.Height);

			// The combo sits 6 pixels above the panel top, but never higher than half of the
			// toolbar height left over after the combo.
			cmdToolHeight = cmdToolHeight - 6 - cmbScenarios.Height;
			int iToolbarHeight = toolbarDecorator.Height - cmbScenarios.Height;
			if(cmdToolHeight < iToolbarHeight / 2)
				cmdToolHeight = iToolbarHeight / 2;

			cmbScenarios.Location = new System.Drawing.Point(pnlScenario.Location.X, cmdToolHeight);

			lblScenario.Text = lblProject.Text;
			if(!toolbarDecorator.Controls.Contains(lblScenario))
				toolbarDecorator.Controls.Add(lblScenario);
			lblScenario.Location = new System.Drawing.Point(cmbScenarios.Location.X + 2, lblProject.Location.Y);
			if(cmbScenarios.Items.Count > 1)
			{
				cmbScenarios.Visible = true;
				lblScenario.Visible = false;
			}
			else
			{
				cmbScenarios.Visible = false;
				lblScenario.Visible = true;
			}
			lblVerify.Visible = false;

			// Shrinks the combo so it stops at the command bar, with a floor of 20 pixels. For
			// example, a combo at X 765 with width 319 ends at 1084; a bar at 1046 overlaps by 38,
			// giving a width of 281.
			clientWidth = cmbScenarios.Location.X + cmbScenarios.Width;
			if(clientWidth > barCommands.Location.X)
			{
				clientWidth -= barCommands.Location.X;
				clientWidth = cmbScenarios.Width - clientWidth;
				if(clientWidth < 20) clientWidth = 20;
				cmbScenarios.Width = clientWidth;
			}
			if(cmbScenarios.SelectedIndex < 0 && formMain.gclass1_0 != null)
			{
				cmbScenarios.SelectedIndex = FindCurrentScenarioIndex();
			}

			UpdatePullImage();
			if(!bScenarioVisible)
			{
				RenderReportsAsync(false, false);
			}
		}
		Update_CardButton();
	}

	private void ShowVerify_Vertical()
	{
		int top = toolbarDecorator.Height - 2;
		top = Math.Max(1, top - 6 - picCurrent.Height);
		picCurrent.Visible = true;
		picCurrent.Location = new System.Drawing.Point(1, top);
		int left = 1 + picCurrent.Width + 6;
		lblProject.Location = new System.Drawing.Point(left, top + (picCurrent.Height - lblProject.Height) / 2);
		picVerify.Location = new System.Drawing.Point(pnlScenario.Location.X, picCurrent.Location.Y);
		left = picVerify.Location.X + picVerify.Width + 6;
		if(!toolbarDecorator.Controls.Contains(lblVerify))
			toolbarDecorator.Controls.Add(lblVerify);
		lblVerify.Location = new System.Drawing.Point(left, lblProject.Location.Y);
		lblVerify.Visible = true;
		lblProject.Visible = true;
		lblScenario.Visible = false;
		cmbScenarios.Visible = false;
	}

	/// <summary>
	/// In dynamic-wave mode with the scenario panel hidden, it asks ItemFactory to mark lines in
	/// txtProject alone. The view commands are disabled until the factory calls
	/// SetViewCommandsEnabled back when it finishes.
	/// </summary>
	internal void BeginSpanScan()
	{
		if(_bDynamicWave && !pnlScenario.Visible && formMain.GetActiveProject() != null)
		{
			if(formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
			{
				ResetLinks();
				lblProject.Focus();
				ItemFactory factory = ItemFactory.GetInstance();
				factory.projectInputFile = formMain.gclass1_0.string_108;
				factory.caretPosition = txtProject.SelectionStart;
				SetViewCommandsEnabled(false);
				factory.MarkDefaultLinesAsync(txtProject, galSections, _rpt1Links, GetProjectSections(), new Action<bool>(SetViewCommandsEnabled));
			}
		}
	}

	private void ResetLinks()
	{
		if(_rpt1Links == null)
		{
			_rpt1Links = new List<InputLine>();
			return;
		}
		_rpt1Links.Clear();
	}

	private void SetViewCommandsEnabled(bool bEnabled)
	{
		_btnProjShowBoth.Enabled = _btnProjShowProject.Enabled = bEnabled;
		_btnProjShowScenario.Enabled = bEnabled;
		cmbScenarios.Enabled = bEnabled;
	}

	/// <summary>
	/// Starts the asynchronous line comparison between the two boxes. When the selected scenario is
	/// the project's own input file, the project RTF is copied, the section marks are cleared and
	/// pull is disabled. IsSelectedScenario lets the factory check that the combo still shows the
	/// scenario it was started for.
	/// </summary>
	private void BeginCompare(bool bReload = false)
	{
		if(_bDynamicWave && pnlScenario.Visible && txtScenario.Visible && formMain.gclass1_0 != null)
		{
			bool bNoneScenarioSelected;
			string currentFilePath = GetScenarioFilePath(out bNoneScenarioSelected);
			ResetLinks();
			ClearHighlight(txtProject);
			_cmdPull.Enabled = true;
			if(!string.IsNullOrEmpty(currentFilePath) && File.Exists(currentFilePath))
			{
				if(AppHelpers.EqualsIgnoreCaseTrimmed(currentFilePath, formMain.gclass1_0.string_108))
				{
					ResetSectionMarks();
					_cmdPull.Enabled = false;
					txtScenario.Rtf = txtProject.Rtf;
					formMain.CloseBar();
					return;
				}
				if(bReload)
				{
					int iLineCount;
					txtScenario.Text = ProjectTextExporter.JoinLines(_scenarioLines, out iLineCount);
					FormatInputText(txtScenario, iLineCount, GetScenarioSections());
				}
				lblProject.Focus();
				ItemFactory factory = ItemFactory.GetInstance();
				factory.projectInputFile = formMain.gclass1_0.string_108;
				factory.scenarioIndex = cmbScenarios.SelectedIndex;
				factory.CompareAsync(txtProject, txtScenario, _rpt1Links, GetProjectSections(), GetScenarioSections(), galSections,
					new Func<int, bool>(IsSelectedScenario), new Action<bool>(SetViewCommandsEnabled));
			}
		}
	}

	private bool IsSelectedScenario(int index)
	{
		return index == cmbScenarios.SelectedIndex;
	}

	/// <summary>
	/// LockWindowUpdate stops repaints while the whole text is selected and recoloured. The first
	/// visible character is then restored so the view does not jump.
	/// </summary>
	private void ClearHighlight(RichTextBox richTextBox)
	{
		int iTopIndex = GetTopCharIndex(richTextBox);
		NativeMethods.LockWindowUpdate(richTextBox.Handle);
		richTextBox.SelectAll();
		richTextBox.SelectionBackColor = richTextBox.BackColor;
		richTextBox.SelectionLength = 0;
		NativeMethods.LockWindowUpdate(IntPtr.Zero);
		richTextBox.SelectionStart = iTopIndex;
		richTextBox.ScrollToCaret();
	}

	/// <summary>
	/// The cast holds because AddSectionItem is the only place that adds gallery items, and it
	/// always creates SectionGalleryItem.
	/// </summary>
	private void ResetSectionMarks()
	{
		for(int i = 0; i < galSections.Items.Count; i++)
		{
			((SectionGalleryItem)galSections.Items[i]).ResetStatus();
		}
		galSections.Refresh();
	}

	/// <summary>
	/// Hides the scenario side and gives the project panel the full client area. In file mode the
	/// legend shows only in dynamic-wave mode. When the scenario panel was visible before, the
	/// comparison highlights and marks are cleared and a single-box span scan starts.
	/// </summary>
	private void ShowPrjSection_Full()
	{
		bool bScenarioVisible = pnlScenario.Visible;
		if(_cmdPull != null)
		{
			_cmdPull.Enabled = false;
		}
		if(_legend == null)
		{
			return;
		}
		pnlScenario.Visible = false;
		lblScenario.Visible = false;
		cmbScenarios.Visible = false;

		int toobarHeight = toolbarDecorator.Height - 2;
		int panelLeft = -1;
		if(!formMain.radarDataManager.HasShapeFile() && _bListDocked)
		{
			panelLeft = _iMinPanelHeight + formMain.OuterSplitterWidth() - 1;
		}

		pnlProject.Location = new System.Drawing.Point(panelLeft, toobarHeight);
		pnlProject.Size = new System.Drawing.Size(this.Width + 1 - panelLeft, this.Height - toobarHeight + 1);

		if(_bEditable)
		{
			lblProject.Visible = false;
			picCurrent.Visible = false;
			picVerify.Location = new System.Drawing.Point(Math.Max(panelLeft, 1),
				Math.Max(1, toobarHeight - 6 - picVerify.Height));
			panelLeft = picVerify.Location.X + picVerify.Width + 6;
			if(!toolbarDecorator.Controls.Contains(lblVerify))
				toolbarDecorator.Controls.Add(lblVerify);
			lblVerify.Location = new System.Drawing.Point(panelLeft,
				picVerify.Location.Y + (picVerify.Height - lblVerify.Height) / 2);
			lblVerify.Visible = true;
		}
		else
		{
			_legend.Visible = _bDynamicWave;
			lblVerify.Visible = false;
			lblProject.Visible = true;

			if(panelLeft < 0)
				lblProject.Location = new System.Drawing.Point(panelLeft + 6,
					toobarHeight - 6 - lblProject.Height);
			else
				lblProject.Location = new System.Drawing.Point(panelLeft,
					toobarHeight - 6 - lblProject.Height);

			if(bScenarioVisible)
			{
				ClearHighlight(txtProject);
				ResetSectionMarks();
				BeginSpanScan();
			}
		}
		Update_CardButton();
	}

	/// <summary>
	/// Puts the card button after the legend when the legend is showing (dynamic-wave mode,
	/// scenario hidden), otherwise after lblProject, at the legend's Y.
	/// </summary>
	private void Update_CardButton()
	{
		int shapeRight;
		if(_bDynamicWave && !pnlScenario.Visible)
			shapeRight = _legend.Bounds.Right;
		else
			shapeRight = lblProject.Bounds.Right;
		_btnVTC.PlaceAt(shapeRight + LayoutHelpers.FormMargin, _legend.Location.Y);
	}

	/// <summary>
	/// Ignored while _bViewsShown is set, which FillScenarioList, ClearAll and ApplyViewState use
	/// to suppress it during programmatic changes. The browse entry, whose Value is null, opens a
	/// file dialog instead. In dynamic-wave mode a change regenerates the scenario lines and
	/// renders with reload; in file mode the scenario text is read and scrolled to the current
	/// section.
	/// </summary>
	private void cmbScenarios_SelectedIndexChanged(object sender, EventArgs e)
	{
		try
		{
			if(formMain.gclass1_0 != null && formMain.gclass1_0.list_0 != null)
			{
				if(_bViewsShown)
					return;
				txtScenario.Text = null;
				if(_btnProjShowBoth.Checked)
				{
					pnlScenario.Visible = false;
				}
				else
				{
					pnlScenario.Visible = true;
				}
				bool noScenarioSelected;
				string currentFilePath = GetScenarioFilePath(out noScenarioSelected);

				if(noScenarioSelected)
				{
					BrowseExternalReport();
					return;
				}
				if(!File.Exists(currentFilePath))
				{
					// The missing-file message is shown only when the tab is visible or there is
					// no tab.
					if(Tab == null || Tab.Visible)
					{
						ScenarioManager.CheckFileExistence(Localizer2.GetLocalizedString("8093"));
					}
					return;
				}

				cmbScenarios.TooltipInfo.CaptionText = cmbScenarios.Text;
				cmbScenarios.TooltipInfo.ContentText = currentFilePath;

				_scenarioLines = null;
				if(_bDynamicWave)
				{
					LoadScenarioLines();
					formMain.SetProgressBar(Localizer2.GetLocalizedString("8200"), 3);
					if((formMain.IsSwmmEngine() || formMain.IsEpanetEngine()) && pnlScenario.Visible)
					{
						RenderReportsAsync(true, true);
					}
				}
				else
				{
					txtScenario.Text = GetScenarioText(currentFilePath);
					ScrollScenarioToSection();
				}

				if(!_bViewsShown && formMain.gclass1_0 != null)
				{
					if(_bDynamicWave)
					{
						if(formMain.gclass1_0.string_125 != cmbScenarios.Text)
							formMain.gclass1_0.method_115();
					}
					else
					{
						if(formMain.gclass1_0.string_128 != cmbScenarios.Text)
							formMain.gclass1_0.method_115();
					}
				}
			}
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	/// <summary>
	/// Remembers the path as loaded. A scenario whose path equals the project's string_111 reuses
	/// the project box's text instead of reading the file again. Invoke is needed because
	/// LoadScenarioAsync calls this from a worker thread.
	/// </summary>
	private string GetScenarioText(string sCurrentFilePath)
	{
		if(File.Exists(sCurrentFilePath))
		{
			_sPrevScenFileText = sCurrentFilePath;
			if(AppHelpers.EqualsIgnoreCaseTrimmed(formMain.gclass1_0.string_111, sCurrentFilePath))
			{
				if(this.InvokeRequired)
				{
					Func<object> d = new Func<object>(() => txtProject.Text);
					return this.Invoke(d)?.ToString();
				}
				return txtProject.Text;
			}

			return ReadReportFile(sCurrentFilePath);
		}
		return NoReportText();
	}

	/// <summary>
	/// Always clears the scenario sections first. When the scenario is the current file, it shares
	/// the _projectLines list and leaves the scenario sections empty. Otherwise it takes the
	/// matching ProjectScenario by InputPath, or opens a new one, and exports its lines with
	/// formMain.bool_18 cleared. The flag is restored even if the export throws.
	/// </summary>
	private void LoadScenarioLines()
	{
		List<ComparisonGroup> sections = ClearScenarioSections();
		if(formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
		{
			if(pnlScenario.Visible && _bDynamicWave)
			{
				if(IsScenario_ExistCurFile())
				{
					_scenarioLines = _projectLines;
					return;
				}
				bool bNoneScenarioSelected;
				string currentFilePath = GetScenarioFilePath(out bNoneScenarioSelected);
				if(File.Exists(currentFilePath))
				{
					ProjectScenario tDocInfos = null;
					for(int i = 0; i < formMain.gclass1_0.list_0.Count; i++)
					{
						if(formMain.gclass1_0.list_0[i].InputPath == currentFilePath)
						{
							tDocInfos = formMain.gclass1_0.list_0[i];
							break;
						}
					}
					if(tDocInfos == null)
						tDocInfos = new ProjectScenario(currentFilePath, false);
					bool needChange = formMain.bool_18;
					formMain.bool_18 = false;

					try
					{
						ProjectTextExporter exporter = tDocInfos.LoadProject(null).CreateInputWriter(tDocInfos.gclass1_0.tswmm_0);
						_scenarioLines = exporter.CreateExtraLines(_btnCurrentRpt.Checked);
						_sPrevScenFileText = currentFilePath;
					}
					finally
					{
						formMain.bool_18 = needChange;
					}
					ItemFactory.SplitSections(sections, _scenarioLines, DragState.Value3, _lineTags);
				}
			}
		}
	}

	/// <summary>
	/// The chosen folder becomes the new initial directory and is written to the registry. An
	/// existing combo entry with the same path is reused; otherwise a new entry is inserted before
	/// the last item, the browse entry. Selecting the entry fires the selection handler again.
	/// Cancelling clears the selection.
	/// </summary>
	private void BrowseExternalReport()
	{
		ListItem comboboxScenarioItem = null;

		string fileName = null;
		OpenFileDialog dlg = new OpenFileDialog();
		try
		{
			dlg.Filter = Localizer2.GetLocalizedString("518");
			dlg.InitialDirectory = formMain.StatusText2;
			dlg.Title = Localizer2.GetLocalizedString("542");
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				fileName = dlg.FileName;
				// The dialog is disposed as soon as a file is chosen and set to null, so the
				// finally block disposes it only on the cancel and error paths.
				dlg.Dispose();
				dlg = null;
				string sFolderName = Path.GetDirectoryName(fileName);
				if(sFolderName != formMain.StatusText2)
				{
					formMain.StatusText2 = sFolderName;
					AppHelpers.WriteRegistryString(null, "General", "Open Project Folder", formMain.StatusText2);
				}

				if(!formMain.UnpackageIfNeeded(ref fileName))
					fileName = null;
			}

			if(!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
			{
				bool bFound = false;
				for(int num = 0; num < cmbScenarios.Items.Count; num++)
				{
					// Assumes each combo item's Tag is a ListItem, as FillScenarioList and this
					// method create.
					comboboxScenarioItem = (ListItem)cmbScenarios.Items[num].Tag;
					if(comboboxScenarioItem.Value is string)
					{
						string sFilePath = comboboxScenarioItem.Value as string;
						if(AppHelpers.EqualsIgnoreCaseTrimmed(sFilePath, fileName))
						{
							bFound = true;
							break;
						}
					}
				}
				if(!bFound)
				{
					comboboxScenarioItem = new ListItem(Path.GetFileNameWithoutExtension(fileName));
					comboboxScenarioItem.Value = fileName;
					cmbScenarios.Items.Insert(cmbScenarios.Items.Count - 1, comboboxScenarioItem);
				}
				cmbScenarios.SelectMatchingItem(comboboxScenarioItem);
				return;
			}
			cmbScenarios.SelectedIndex = -1;
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
		finally
		{
			if(dlg != null)
			{
				dlg.Dispose();
			}
		}
	}

	/// <summary>
	/// Compares with ==, which is case-sensitive, against string_108 in dynamic-wave mode and
	/// string_111 in file mode. The browse entry and errors both give false.
	/// </summary>
	private bool IsScenario_ExistCurFile()
	{
		try
		{
			if(formMain.gclass1_0 == null) return false;
			string fullCurrentFilePath;
			if(_bDynamicWave)
				fullCurrentFilePath = formMain.gclass1_0.string_108;
			else
				fullCurrentFilePath = formMain.gclass1_0.string_111;

			bool bNoneScenarioSelected;
			string currentFilePath = GetScenarioFilePath(out bNoneScenarioSelected);
			if(bNoneScenarioSelected)
				return false;

			return currentFilePath == fullCurrentFilePath;
		}
		catch(Exception exc)
		{
			System.Console.Write(exc.ToString());
		}
		return false;
	}

	/// <summary>
	/// Gets the file path associated with the currently selected scenario item in the scenario selection control.
	/// </summary>
	/// <returns>The file path of the selected scenario item if available; otherwise, null. The out parameter indicates whether the
	/// item without a file is selected. </returns>
	private string GetScenarioFilePath(out bool bNoneScenarioSelected)
	{
		string currentFilePath = null;
		bNoneScenarioSelected = false;
		if(cmbScenarios.GetSelectedObject() != null)
		{
			ListItem comboboxScenarioItem = cmbScenarios.GetSelectedObject() as ListItem;
			if(comboboxScenarioItem != null)
			{
				// A null Value marks the browse entry that FillScenarioList appends in
				// dynamic-wave mode.
				if(comboboxScenarioItem.Value == null)
				{
					bNoneScenarioSelected = true;
					return currentFilePath;
				}

				string sFilePath = comboboxScenarioItem.Value as string;
				if(sFilePath != null)
				{
					currentFilePath = sFilePath;
					return currentFilePath;
				}
			}
		}
		return currentFilePath;
	}

	/// <summary>
	/// The overview and ARM labels go to the top and the summary-end label goes to the end. Any
	/// other section is found by a case-insensitive search for its title. In file mode the caret
	/// moves back to the last banner before the title, searching from 100 characters ahead of it.
	/// For example, a title at 5000 with banners at 4950 and 5100 lands on 4950.
	/// </summary>
	private void ScrollScenarioToSection()
	{
		try
		{
			if(!string.IsNullOrEmpty(_sCurrentSection) && !string.IsNullOrEmpty(txtScenario.Text))
			{
				txtScenario.SelectionLength = 0;
				if(_sCurrentSection == OverviewLabel() || _sCurrentSection == ArmSectionLabel())
				{
					if(txtScenario.SelectionStart != 0)
					{
						txtScenario.SelectionStart = 0;
						txtScenario.ScrollToCaret();
					}
					return;
				}
				int index2;
				if(_sCurrentSection == SummaryEndLabel())
				{
					index2 = (txtScenario.Text != null) ? (txtScenario.Text.Length) : (0);
					if(txtScenario.SelectionStart != index2)
					{
						txtScenario.SelectionStart = index2;
						txtScenario.ScrollToCaret();
					}
					return;
				}
				index2 = txtScenario.Text.IndexOf(_sCurrentSection, StringComparison.InvariantCultureIgnoreCase);
				if(_sCurrentSection != "" && index2 >= 0)
				{
					if(!_bDynamicWave)
					{
						try
						{
							int searchStart = index2 - 100;
							if(searchStart < 0)
							{
								searchStart = 0;
							}
							int bannerIndex = txtScenario.Text.IndexOf(ITEM_QUESTION, searchStart);
							while(bannerIndex < index2)
							{
								searchStart = bannerIndex;
								bannerIndex = txtScenario.Text.IndexOf(ITEM_QUESTION, searchStart + ITEM_QUESTION.Length);
								if(searchStart == -1)
								{
									break;
								}
							}
							index2 = searchStart;
						}
						catch
						{
						}
					}
					if(index2 != txtScenario.SelectionStart)
					{
						txtScenario.SelectionStart = index2;
						txtScenario.ScrollToCaret();
					}
				}
			}
		}
		catch(Exception exc)
		{
			System.Console.Write(exc.ToString());
		}
	}

	/// <summary>
	/// Right-click only. Copy needs a selection in the clicked box. Find and jump are tagged with
	/// the name selected in txtProject, whichever box was clicked. Pull needs the scenario panel,
	/// dynamic-wave mode and a selection in txtScenario.
	/// </summary>
	private void txtScenario_MouseUp(object sender, MouseEventArgs e)
	{
		bool bHasSelection = false;
		try
		{
			if(e.Button == MouseButtons.Right)
			{
				if(((RichTextBox)sender).SelectionLength > 0)
				{
					bHasSelection = true;
				}
				_menuCopy.Enabled = bHasSelection;
				string sName;
				bool bFound = GetSelectedObjectName(out sName);
				_menuFind.Enabled = bFound;
				_menuFind.Properties.Tag = sName;
				_menuJumpToObject.Enabled = bFound;
				_menuJumpToObject.Properties.Tag = sName;
				_menuPull.Enabled = pnlScenario.Visible && _bDynamicWave && txtScenario.SelectionLength > 0;
				_popupMenu.Show(Control.MousePosition);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// The trimmed txtProject selection counts as an object name only for the two engines and only
	/// when it has no separator characters. sName is set even when the result is false.
	/// </summary>
	private bool GetSelectedObjectName(out string sName)
	{
		bool bFound = false;
		sName = txtProject.SelectedText;
		if(formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
		{
			if(!string.IsNullOrEmpty(sName))
			{
				sName = sName.Trim();
				if(!AppHelpers.ContainsSeparatorChars(sName))
				{
					bFound = true;
				}
			}
		}
		return bFound;
	}

	/// <summary>
	/// _bViewsShown keeps the combo handler from reacting while the items are cleared. It is reset
	/// after the try block, so an exception still re-enables the handler.
	/// </summary>
	public void ClearAll()
	{
		try
		{
			_bViewsShown = true;
			txtProject.Text = null;
			txtScenario.Text = null;

			cmbScenarios.Items.Clear();
			cmbScenarios.Text = null;
			lblScenario.Text = lblProject.Text = Localizer2.GetLocalizedString("5630");
			galSections.Items.Clear();
			galSections.Tag = null;

			StatusDetail_Resize(null, null);

			ResetProjectSections();
			_projectLines = null;
			_scenarioLines = null;
			_sPrevScenFileText = null;
			CloseDialog();
		}
		catch(Exception exc)
		{
			System.Console.Write(exc.ToString());
		}
		_bViewsShown = false;
	}

	private void ResetProjectSections()
	{
		if(_rpt1Sections != null)
			_rpt1Sections.Clear();
		if(_rpt3Sections != null)
			_rpt3Sections.Clear();
	}

	public bool HasProjectSelection()
	{
		if(txtProject.SelectionLength > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Dynamic-wave mode only, and never while another pass is loading. Scans on txtProject are
	/// cancelled, then the lines are built on a worker thread and the gallery is rebuilt on the UI
	/// thread. _bLoading is cleared before RenderReportsAsync, because that method returns at once
	/// while the flag is set.
	/// </summary>
	internal async void RefreshAsync(bool bForce, bool bReloadScenario = false)
	{
		if(!_bDynamicWave)
			return;
		if(formMain.gclass1_0 == null || _bLoading)
			return;
		try
		{
			// An unforced call does work only when a refresh is pending.
			if(!bForce && !_bNeedReload)
				return;
			_bNeedReload = false;
			_bLoading = true;
			ItemFactory.GetInstance().CancelScans(txtProject);
			await Task.Run(new Action(BuildReportLines));
			LoadSectionsFromList();
			_bLoading = false;
			RenderReportsAsync(bReloadScenario, false);
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	/// <summary>
	/// Builds RTF streams on a worker thread: paired streams when the scenario is visible,
	/// otherwise the project alone. They are then loaded into the boxes on the UI thread. If no
	/// stream was produced, or loading failed partway, the plain-text path runs instead. Afterwards
	/// it re-scrolls to the current section and runs pendingAction once.
	/// </summary>
	private async void RenderReportsAsync(bool bReloadScenario, bool bReselect = false)
	{
		if(_bLoading || _projectLines == null)
		{
			formMain.CloseBar();
			return;
		}
		_bLoading = true;
		if(pnlScenario.Visible && _scenarioLines == null)
		{
			LoadScenarioLines();
		}
		MemoryStream projectStream = null;
		MemoryStream scenarioStream = null;
		// The section lists are read here on the UI thread, before the worker starts.
		List<ComparisonGroup> scenarioSections = GetScenarioSections();
		List<ComparisonGroup> projectSections = GetProjectSections();
		await Task.Run(() =>
		{
			try
			{
				ResetLinks();
				if(pnlScenario.Visible)
				{
					ItemFactory.GetInstance().CompareToRtf(txtProject.BackColor, _rpt1Links, _projectLines, projectSections,
						_scenarioLines, scenarioSections, out projectStream, out scenarioStream);
				}
				else
				{
					ItemFactory.GetInstance().WriteProjectRtf(txtProject.BackColor, _projectLines, _rpt1Links, projectSections, out projectStream);
				}
			}
			catch
			{
			}
		});

		// Stays true unless a stream was loaded completely, which is how failures fall back to
		// ReloadPlainReports.
		bool bPlainReload = true;
		if(projectStream != null)
		{
			try
			{
				formMain.SetProgressBar(progressCaption, 3);
				formMain.SetRange(1, 1);
				if(pnlScenario.Visible)
				{
					projectStream.Position = 0L;
					txtProject.LoadFile(projectStream, RichTextBoxStreamType.RichText);
					formMain.SetRange(2, 1);
					scenarioStream.Position = 0L;
					txtScenario.LoadFile(scenarioStream, RichTextBoxStreamType.RichText);
					formMain.SetRange(3, 1);
					bPlainReload = false;
					ItemFactory.GetInstance().ShowCompareStatuses(galSections, projectSections, scenarioSections);
					if(bReselect)
						ScrollScenarioToSection();
				}
				else
				{
					projectStream.Position = 0L;
					txtProject.LoadFile(projectStream, RichTextBoxStreamType.RichText);
					formMain.SetRange(2, 1);
					bPlainReload = false;
					ItemFactory.GetInstance().ShowSectionStatuses(galSections, projectSections);
				}
			}
			catch
			{
			}
			finally
			{
				formMain.CloseBar();
			}
		}
		if(bPlainReload)
		{
			ReloadPlainReports(bReloadScenario);
		}
		GC.Collect();
		SetSearchTerm(_sCurrentSection);
		_bLoading = false;
		CloseDialog();
		if(pendingAction != null)
		{
			pendingAction();
			pendingAction = null;
		}
	}

	/// <summary>
	/// PrintAsync shows the dialog on a worker thread, so closing it is marshalled to that thread
	/// through Invoke.
	/// </summary>
	private void CloseDialog()
	{
		if(_printDialog != null && !_printDialog.IsDisposed)
		{
			if(_printDialog.InvokeRequired)
			{
				_printDialog.Invoke(new Action(() => DisposeDialog()));
				return;
			}
			DisposeDialog();
		}
	}

	/// <summary>
	/// The plain-text fallback: joins the project lines, formats them, then starts either the
	/// two-box comparison or the single-box span scan.
	/// </summary>
	private void ReloadPlainReports(bool bReload)
	{
		string projectText;
		int iLineCount;
		projectText = ProjectTextExporter.JoinLines(_projectLines, out iLineCount);

		formMain.SetProgressBar(Localizer2.GetLocalizedString("8200"), 3);
		LoadProjectText(projectText, iLineCount);
		if(pnlScenario.Visible)
		{
			BeginCompare(bReload);
		}
		else
		{
			BeginSpanScan();
		}
		projectText = null;
	}

	/// <summary>
	/// Keeps the caret at its old index when that index still lies inside the new text; otherwise
	/// the caret goes to 0. LockWindowUpdate hides the repaints made while formatting.
	/// </summary>
	private void LoadProjectText(string sText, int iLineCount)
	{
		if(sText == null)
		{
			return;
		}
		int selectionStart = txtProject.SelectionStart;
		try
		{
			NativeMethods.LockWindowUpdate(txtProject.Handle);
			txtProject.Text = sText;
			formMain.SetRange(2, 1);
			FormatInputText(txtProject, iLineCount, GetProjectSections());
		}
		finally
		{
			NativeMethods.LockWindowUpdate(IntPtr.Zero);
			if(selectionStart >= 0 && selectionStart < sText.Length)
			{
				txtProject.Select(selectionStart, 0);
			}
			else
			{
				txtProject.Select(0, 0);
			}
			txtProject.ScrollToCaret();
		}
	}

	/// <summary>
	/// The character at (5, 5) is the first visible one, which callers store to restore the scroll
	/// position after replacing text.
	/// </summary>
	internal static int GetTopCharIndex(RichTextBox richTextBox)
	{
		System.Drawing.Point point = new System.Drawing.Point(5, 5);
		return richTextBox.GetCharIndexFromPosition(point);
	}

	/// <summary>
	/// When ShadeMarkedLines handles the box, nothing else is done. Otherwise, in texts under the
	/// size limit, each "[...]" pair gets the section font if it is "[GWF]" or if FindPrefixIndex
	/// matches it against the engine's headers. With fewer than 1000 lines, each ";" comment up to
	/// the next newline is also coloured green. For example, "[JUNCTIONS]" at offset 0 is selected
	/// with length 11.
	/// </summary>
	private void FormatInputText(RichTextBox rtbOutput, int iLineCount, List<ComparisonGroup> sections)
	{
		try
		{
			Font cfont;
			ItemFactory.GetInstance().ApplyFont(rtbOutput, out cfont);
			if(ItemFactory.GetInstance().ShadeMarkedLines(rtbOutput, sections))
				return;

			int textLength = rtbOutput.TextLength;
			if(textLength <= N_FIND_BUFFER_SIZE && textLength != 0)
			{
				string sBuffer = rtbOutput.Text;

				string[] sectionHeaders;
				if(formMain.IsEpanetEngine())
				{
					sectionHeaders = ModelConstants.SectionHeaders;
				}
				else
				{
					sectionHeaders = AppConstants.SectionHeaders;
				}
				int i = sBuffer.IndexOf('[');
				int index2 = i;
				while(index2 >= 0)
				{
					int j = sBuffer.IndexOf(']', index2 + 1);
					if(j <= index2)
					{
						break;
					}

					int length2 = j - index2 + 1;
					string sSectionName = sBuffer.Substring(index2, length2);
					if(sSectionName == "[GWF]")
					{
						i = 1;
					}
					else
					{
						i = AppHelpers.FindPrefixIndex(sSectionName, sectionHeaders, 5);
					}
					if(i >= 0)
					{
						rtbOutput.Select(index2, length2);
						rtbOutput.SelectionFont = cfont;
					}
					index2 = sBuffer.IndexOf('[', j + 1);
				}

				formMain.Step(2);
				if(iLineCount < 1000)
				{
					string newline = "\n";
					i = sBuffer.IndexOf(';');
					index2 = i;

					while(index2 >= 0)
					{
						int j2 = sBuffer.IndexOf(newline, index2 + 1);
						if(j2 <= index2)
						{
							break;
						}
						rtbOutput.Select(index2, j2 - index2);
						rtbOutput.SelectionColor = Color.Green;
						index2 = sBuffer.IndexOf(';', j2 + 1);
					}
				}
				sBuffer = null;
				formMain.Step(3);
				formMain.CloseBar();
				return;
			}
			formMain.CloseBar();
		}
		finally
		{
			rtbOutput.HideSelection = false;
		}
	}

	/// <summary>
	/// ERROR markers are processed before WARNING ones. The final Select(0, 0) removes the
	/// selection left by the last highlight.
	/// </summary>
	private void HighlightMessages(RichTextBox rtbOutput)
	{
		try
		{
			if(rtbOutput == null)
			{
				return;
			}
			string sText = rtbOutput.Text;
			EmphasizeLine(rtbOutput, sText, "This is a new version of ARM - your feedback and suggestions are solicited.");
			HighlightMessageCodes(rtbOutput, sText, reportSectionTitles[1], false);
			HighlightMessageCodes(rtbOutput, sText, reportSectionTitles[0], true);
			rtbOutput.Select(0, 0);
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	/// <summary>
	/// Applies the SendComboBoxInfo call to the marker's text up to the end of its line. Nothing
	/// happens when the marker is absent or has no newline after it.
	/// </summary>
	private void EmphasizeLine(RichTextBox rtbOutput, string sText, string sMarker)
	{
		string newline = "\n";
		int index = sText.IndexOf(sMarker, 0);
		if(index < 0)
			return;
		int index2 = sText.IndexOf(newline, index + 1);
		if(index2 <= index)
			return;
		rtbOutput.SelectionStart = index;
		rtbOutput.SelectionLength = index2 - index;
		NativeWindowHelper.SendComboBoxInfo(rtbOutput.Handle);
	}

	private void HighlightMessageCodes(RichTextBox rtbOutput, string sText, string sMarker, bool bWarnings)
	{
		string newline = "\n";
		string lineWord = "line ";
		int red = 0;
		int start = sText.IndexOf(sMarker, 0);
		while(start >= 0)
		{
			int lineEnd = sText.IndexOf(newline, start + 1);
			if(lineEnd <= start)
			{
				break;
			}
			start += 2;
			int colonIndex = sText.IndexOf(':', start - 2 + sMarker.Length);
			if(start < colonIndex && colonIndex < lineEnd)
			{
				rtbOutput.SelectionStart = start;
				rtbOutput.SelectionLength = colonIndex - start;
				NativeWindowHelper.SendComboBoxInfo(rtbOutput.Handle);
				if(bWarnings)
				{
					string code = sText.Substring(start, colonIndex - start);
					if(code.EndsWith(" 02") || code.EndsWith(" 03") || code.EndsWith(" 04") || code.EndsWith(" 05") || code.EndsWith(" 08"))
					{
						lineEnd = sText.IndexOf(newline, colonIndex);
						if(lineEnd > colonIndex)
						{
							colonIndex = sText.LastIndexOf(' ', lineEnd);
							if(start < colonIndex)
							{
								start = colonIndex + 1;
								rtbOutput.SelectionStart = start;
								rtbOutput.SelectionLength = lineEnd - start;
								NativeWindowHelper.SendComboBoxInfo(rtbOutput.Handle);
								red++;
							}
						}
					}
				}
				else
				{
					start = sText.IndexOf(lineWord, colonIndex);
					if(colonIndex < start && start < lineEnd)
					{
						colonIndex = sText.IndexOf(" of", start);
						if(start < colonIndex && colonIndex < lineEnd)
						{
							rtbOutput.SelectionStart = start;
							rtbOutput.SelectionLength = colonIndex - start;
							NativeWindowHelper.SendComboBoxInfo(rtbOutput.Handle);
							red++;
						}
					}
				}
			}
			start = sText.IndexOf(sMarker, lineEnd + 1);
			if(red > 100 && bWarnings)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Links starting with "WARNING " or "ERROR " open a help page built from the link text plus
	/// Help.GetHashParameter(). "line " links go to the main form's details panel. Web addresses
	/// open directly. The ARM feedback sentence opens the feedback form, and any other text is
	/// looked up as a shape name.
	/// </summary>
	private void txtScenario_LinkClicked(object sender, LinkClickedEventArgs e)
	{
		try
		{
			string sNodeName = e.LinkText;
			if(string.IsNullOrEmpty(sNodeName))
			{
				return;
			}
			if(!sNodeName.StartsWith("WARNING ") &&
				!sNodeName.StartsWith("ERROR "))
			{
				if(sNodeName.StartsWith("line "))
				{
					formMain.draggableTab7.Activate();
					formMain.DetailsPanel.JumpToLine(sNodeName);
				}
				else if(!sNodeName.StartsWith("http://") &&
					!sNodeName.StartsWith("https://"))
				{
					if(sNodeName == "This is a new version of ARM - your feedback and suggestions are solicited.")
					{
						FormRunoff.OpenBetaFeedback();
					}
					else
					{
						PrjSection_JumpToShape(null, sNodeName, false);
					}
				}
				else
				{
					AppHelpers.OpenFileInBackground(sNodeName);
				}
				return;
			}
			sNodeName = "https://help.example/SWMM5ErrorHelp.aspx?Error=" + sNodeName + Help.GetHashParameter();
			AppHelpers.OpenFileInBackground(sNodeName);
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	/// <summary>
	/// Turns "line N" into the zero-based index N - 1 and finds the parsed section whose bounds
	/// contain it. The line is scrolled to mid-view: for a box 319 pixels high with a 15-pixel
	/// font, 319 / 16 = 19 visible lines, (19 - 1) / 2 = 9, so the view scrolls to line N - 1 - 9.
	/// The entry is then selected and its key is looked up on the map.
	/// </summary>
	private void JumpToLine(string sLink)
	{
		ComparisonGroup sectionInfos;
		List<ComparisonGroup> rpt1Sections = GetProjectSections();
		if(!string.IsNullOrEmpty(sLink) && sLink.Length >= 5 && rpt1Sections != null)
		{
			sLink = sLink.Substring(5);
			int iNumber = AppHelpers.ToIntOrZero(sLink);
			iNumber--;
			if(iNumber <= 0)
			{
				return;
			}
			sectionInfos = null;

			for(int i = 0; i < rpt1Sections.Count; i++)
			{
				if(rpt1Sections[i].lowerBound <= iNumber && iNumber <= rpt1Sections[i].upperBound)
				{
					sectionInfos = rpt1Sections[i];
					break;
				}
			}
			if(sectionInfos == null)
			{
				return;
			}
			InputLine prjSection = sectionInfos.FindEntryBySortedKey(iNumber);
			if(prjSection == null)
			{
				return;
			}

			int line_height = txtProject.Height / (txtProject.Font.Height + 1);
			line_height = (line_height - 1) / 2;
			int line = iNumber - line_height;
			if(line < 0)
			{
				line = 0;
			}
			line = txtProject.GetFirstCharIndexFromLine(line);
			txtProject.Select(line, 0);
			txtProject.ScrollToCaret();
			txtProject.Select(prjSection.GetStartOffset(), prjSection.GetLength());

			string sObjectName = prjSection.ReadKeyAt(0, ref line);
			if(!string.IsNullOrEmpty(sObjectName))
			{
				PrjSection_JumpToShape(sectionInfos, sObjectName, false);
			}
		}
	}

	internal void RefreshLayout()
	{
		StatusDetail_Resize(null, null);
	}

	/// <summary>
	/// A missing file empties the box. Otherwise the lines are rejoined with CRLF, and the previous
	/// first visible character is restored unless bScrollToTop is set or the index falls outside
	/// the new text.
	/// </summary>
	internal void LoadProjectFile(string sFilePath, bool bScrollToTop)
	{
		if(!File.Exists(sFilePath))
		{
			txtProject.Text = "";
			return;
		}

		int index = GetTopCharIndex(txtProject);
		string[] strInfos = AppHelpers.ReadTextLines(sFilePath);
		string text = "";
		for(int i = 0; i < strInfos.Length; i++)
		{
			text = text + strInfos[i] + "\r\n";
		}
		txtProject.Text = text;

		txtProject.SelectionLength = 0;

		if(bScrollToTop)
		{
			txtProject.SelectionStart = 0;
			return;
		}
		if(index >= 0 && index < text.Length)
		{
			txtProject.SelectionStart = index;
		}
		else
		{
			txtProject.SelectionStart = 0;
		}
		txtProject.ScrollToCaret();
	}

	internal void SetProjectText(string sText, bool bScrollToTop)
	{
		int index = GetTopCharIndex(txtProject);
		txtProject.Text = sText;

		txtProject.SelectionLength = 0;

		if(bScrollToTop)
		{
			txtProject.SelectionStart = 0;
			return;
		}
		if(index >= 0 && index < txtProject.Text.Length)
			txtProject.SelectionStart = index;
		else
			txtProject.SelectionStart = 0;
		txtProject.ScrollToCaret();
	}

	/// <summary>
	/// A toolbar shorter than the icon shows that no layout has run yet, so one is forced first.
	/// Then the same file placement as _btnProjShow_Click applies.
	/// </summary>
	internal void ReloadViews()
	{
		if(toolbarDecorator.Height < picCurrent.Height)
			StatusDetail_Resize(null, null);

		if(_btnProjShowBoth.Checked)
		{
			LoadReportFile(currentPath, true);
			return;
		}
		LoadReportFile(_sOldRptFile, true);
		LoadReportFile(currentPath, false);
	}

	/// <summary>
	/// Does nothing in dynamic-wave mode, which generates text instead of reading it. The caret
	/// index is kept when it still fits the new text. Only the project box rebuilds the gallery,
	/// and a non-overview section is scrolled to afterwards.
	/// </summary>
	internal void LoadReportFile(string sFilePath, bool bProject)
	{
		RichTextBox oRtb;

		if(bProject)
		{
			oRtb = txtProject;
		}
		else
		{
			oRtb = txtScenario;
		}
		if(_bDynamicWave) return;

		int index = oRtb.SelectionStart;

		if(!File.Exists(sFilePath))
		{
			oRtb.Text = NoReportText();
			return;
		}

		string text = AppHelpers.ReadTextFile(sFilePath);
		oRtb.Text = text;
		oRtb.SelectionLength = 0;
		if(index >= 0 && index < text.Length)
		{
			oRtb.SelectionStart = index;
		}
		else
		{
			oRtb.SelectionStart = 0;
		}
		oRtb.ScrollToCaret();
		if(bProject)
		{
			LoadSections(text);
		}
		if(_sCurrentSection != OverviewLabel() &&
			!string.IsNullOrEmpty(_sCurrentSection))
		{
			if(bProject)
			{
				ScrollProjectToSection();
				return;
			}
			ScrollScenarioToSection();
		}
	}

	/// <summary>
	/// Prepends the ARM report, then reads files under 55 MB whole. For larger files it copies
	/// lines up to the "Control Actions Taken" title and up to 12 more lines, ending at a banner
	/// after the first two. It then skips lines up to the next banner, counting them, writes a
	/// localized note with the count, and copies the rest. When that title never appears, every
	/// line is copied.
	/// </summary>
	private string ReadReportFile(string sFilePath)
	{
		FileStream stream = null;
		StreamReader reader = null;
		FileInfo fileInfo;
		StringBuilder sb = new StringBuilder();
		string sLine;
		int iMaxSizeMb = 55;
		int iCount, iLineNumber;
		string sMarker = "  **************";
		try
		{
			AppHelpers.ShowWaitCursor();
			if(!File.Exists(sFilePath))
			{
				return null;
			}
			AppendArmReport(sb, sFilePath);
			fileInfo = new FileInfo(sFilePath);
			if(fileInfo.Length / 1024d / 1024d < iMaxSizeMb)
			{
				return sb.ToString() + AppHelpers.ReadTextFile(sFilePath);
			}
			stream = new FileStream(sFilePath, FileMode.Open, FileAccess.Read);
			reader = new StreamReader(stream, AppHelpers.DefaultEncoding());
			// iStep is first the progress maximum (length / 100) and then becomes a lines-per-step
			// count. For a 104,857,600-byte file, 1,048,576 becomes 10,485, so Step is called
			// about every 10,486 lines.
			int iStep = (int)(fileInfo.Length / 100L);
			global::AppContext.MainForm.SetProgressBar(Localizer2.GetLocalizedString("3552"), iStep);
			iStep /= 100;
			int iStepCounter = 0;
			iLineNumber = 0;
			bool bControlActions = false;
			sLine = reader.ReadLine();
			while(sLine != null)
			{
				iLineNumber++;
				sb.AppendLine(sLine);
				if(sLine.StartsWith(sMarker))
				{
					iLineNumber++;
					sLine = reader.ReadLine();
					sb.AppendLine(sLine);
					if(sLine == "  Control Actions Taken")
					{
						bControlActions = true;
						break;
					}
				}
				sLine = reader.ReadLine();
			}
			if(bControlActions)
			{
				for(iCount = 0; iCount < 12; iCount++)
				{
					iLineNumber++;
					sLine = reader.ReadLine();
					if(sLine.StartsWith(sMarker) && iCount > 1)
					{
						break;
					}
					sb.AppendLine(sLine);
				}
			}
			iCount = 0;
			while(sLine != null)
			{
				iLineNumber++;
				iStepCounter++;
				if(iStepCounter > iStep)
				{
					iStepCounter = 0;
					formMain.Step(iLineNumber);
				}
				iCount++;
				if(sLine.StartsWith(sMarker))
				{
					break;
				}
				sLine = reader.ReadLine();
			}
			if(iCount > 0)
			{
				sb.AppendLine();
				sb.AppendLine(string.Format(Localizer2.GetLocalizedString("8201"), iCount));
				sb.AppendLine();
			}
			while(sLine != null)
			{
				iLineNumber++;
				iStepCounter++;
				if(iStepCounter > iStep)
				{
					iStepCounter = 0;
					formMain.Step(iLineNumber);
				}
				sb.AppendLine(sLine);
				sLine = reader.ReadLine();
			}
			reader.Close();
			reader = null;
			stream = null;
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
		finally
		{
			if(reader != null)
			{
				reader.Close();
			}
			else if(stream != null)
			{
				stream.Close();
			}
			AppHelpers.ResetCursor();
			formMain.CloseBar();
		}
		return sb.ToString();
	}

	/// <summary>
	/// _iArmTextLength is set even when nothing is appended; it is 0 when the builder was empty.
	/// </summary>
	private void AppendArmReport(StringBuilder sb, string sFilePath)
	{
		string sArmFile = ArmInterfaceExporter.GetReportFilePath(sFilePath);
		if(File.Exists(sArmFile) && formMain.GetRunoffSettings().IsEnabled())
		{
			sb.Append(File.ReadAllText(sArmFile));
		}
		_iArmTextLength = sb.Length;
	}

	/// <summary>
	/// File mode only, and only when a reload is pending; otherwise projectText stays null and the
	/// method just closes the progress bar. The worker reads the report, plus the scenario text
	/// when its path changed, or reuses the report when the scenario is the current file. The UI
	/// thread then sets the text, builds the gallery, parses sections and clears the pending flag.
	/// The finally block always scrolls to the current section or restores the top line.
	/// </summary>
	internal async void LoadScenarioAsync(string sFilePath)
	{
		string filePath = sFilePath;
		string projectText = null;
		string scenarioText = null;
		int iTopIndex = GetTopCharIndex(txtProject);
		try
		{
			try
			{
				if(_bDynamicWave)
					return;
				if(formMain.gclass1_0 == null || _bLoading)
					return;
				if(_bNeedReload)
				{
					_bNeedReload = false;
					_bLoading = true;
					await Task.Run(() =>
					{
						ResetProjectSections();
						_iArmTextLength = 0;
						formMain.SetProgressBar(Localizer2.GetLocalizedString("8202"), 8);
						formMain.Step(1);
						if(!File.Exists(filePath))
							projectText = NoReportText();
						else
							projectText = ReadReportFile(filePath);
						if(pnlScenario.Visible)
						{
							bool bNoneScenarioSelected;
							filePath = GetScenarioFilePath(out bNoneScenarioSelected);
							if(filePath != _sPrevScenFileText)
								scenarioText = GetScenarioText(filePath);
						}
						else if(IsScenario_ExistCurFile())
						{
							scenarioText = projectText;
						}
					});
				}
				_bLoading = false;
				if(projectText == null)
				{
					formMain.CloseBar();
					return;
				}
				txtProject.Text = projectText;
				txtProject.SelectionLength = 0;
				formMain.SetRange(2, 1);
				if(scenarioText != null)
				{
					txtScenario.Text = scenarioText;
					txtScenario.SelectionLength = 0;
					formMain.SetRange(3, 1);
				}
				LoadSections(projectText);
				formMain.SetProgressBar(Localizer2.GetLocalizedString("8202"), 8);
				formMain.SetRange(6, 1);
				ParseReportSections();
				formMain.SetRange(7, 1);
				projectText = null;
				formMain.SetRange(8, 1);
				formMain.CloseBar();
				SetPendingRefresh(false);
			}
			catch(Exception exc)
			{
				txtProject.Text = AppHelpers.GetExceptionDetails(exc);
			}
		}
		finally
		{
			if(_sCurrentSection != OverviewLabel() && !string.IsNullOrEmpty(_sCurrentSection))
			{
				ScrollProjectToSection();
				ScrollScenarioToSection();
			}
			else
			{
				txtProject.SelectionStart = iTopIndex;
			}
		}
	}

	private void ParseReportSections()
	{
		if(formMain.IsEpanetEngine())
			return;
		if(_rpt1Sections == null)
			_rpt1Sections = new List<ComparisonGroup>();
		else
			_rpt1Sections.Clear();
		if(string.IsNullOrEmpty(txtProject.Text))
			return;
		if(txtProject.Text == NoReportText())
			return;

		string[] lines;
		string sLine;
		int iStart, iNext;
		string sMarker = "  ***********";
		string sPrevLine = null;
		bool bIsTitle;
		ComparisonGroup lastSection;
		ComparisonGroup currentSection = null;
		try
		{
			AppHelpers.ShowWaitCursor();
			lines = txtProject.Text.Split(new char[] { '\n' });
			lastSection = null;
			iStart = 0;
			for(int i = 0; i < lines.Length; i++)
			{
				sLine = lines[i];
				iNext = iStart + sLine.Length + 1;
				if(string.IsNullOrWhiteSpace(sLine))
				{
					iStart = iNext;
					sPrevLine = sLine;
					continue;
				}
				bIsTitle = false;
				if(sPrevLine != null && sPrevLine.StartsWith(sMarker) && i + 1 < lines.Length && lines[i + 1].StartsWith(sMarker))
				{
					bIsTitle = true;
					sPrevLine = sLine;
					iStart = iNext;
					i++;
					sLine = lines[i];
					iNext = iStart + sLine.Length + 1;
				}
				if(bIsTitle)
				{
					sPrevLine = sPrevLine.Trim();
					currentSection = new ComparisonGroup(sPrevLine, sPrevLine, iStart, -1);
					currentSection.lowerBound = i;
					_rpt1Sections.Add(currentSection);
					if(lastSection != null)
					{
						lastSection.RangeEnd = iStart;
						lastSection.upperBound = i - 1;
					}
					lastSection = currentSection;
					SetSectionType(currentSection);
				}
				else
				{
					if(currentSection == null)
					{
						iStart = iNext;
						sPrevLine = sLine;
						continue;
					}
					InputLine entry = new InputLine(sLine, iStart, i, DragState.Value0);
					currentSection.AddEntry(entry);
				}
				sPrevLine = sLine;
				iStart = iNext;
			}
			if(lastSection != null)
			{
				lastSection.RangeEnd = iStart;
				lastSection.upperBound = lines.Length - 1;
			}
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Sets the MatchIndex that PrjSection_JumpToShape passes to the layer checks, first by a few
	/// exact names and then by position in reportSectionTitles. Titles matching neither keep the -1
	/// given by ParseReportSections.
	/// </summary>
	private void SetSectionType(ComparisonGroup section)
	{
		string sName = section.SectionName;
		if(sName == "Node InFlow Summary")
		{
			section.MatchIndex = 1;
			return;
		}
		if(sName == "LID Control Summary" || sName == "LID Performance Summary")
		{
			section.MatchIndex = 0;
			return;
		}
		if(sName == "Highest Continuity Errors")
		{
			section.MatchIndex = 1;
			return;
		}
		if(sName == "Most Frequent Nonconverging Nodes")
		{
			section.MatchIndex = 1;
			return;
		}
		if(sName == "Time-Step Critical Elements")
		{
			section.MatchIndex = 5;
			return;
		}
		if(sName == "Highest Flow Instability Indexes")
		{
			section.MatchIndex = 5;
			return;
		}
		int index = 0;
		for(; index < reportSectionTitles.Length; index++)
		{
			if(reportSectionTitles[index] == sName)
				break;
		}
		if(index >= reportSectionTitles.Length)
			return;

		if(index == INDEX_SUBCATCHMENT_SUMMARY)
			section.MatchIndex = 0;
		else if(index == INDEX_GROUNDWATER_SUMMARY)
			section.MatchIndex = 0;
		else if(index == INDEX_NODE_SUMMARY)
			section.MatchIndex = 1;
		else if(index == INDEX_LINK_SUMMARY)
			section.MatchIndex = 5;
		else if(index == INDEX_CROSS_SECTION_SUMMARY || index == INDEX_STREET_FLOW_SUMMARY)
			section.MatchIndex = 5;
		else if(index == INDEX_SUBCATCHMENT_RUNOFF_SUMMARY)
			section.MatchIndex = 0;
		else if(index == INDEX_SUBCATCHMENT_WASHOFF_SUMMARY)
			section.MatchIndex = 0;
		else if(index == INDEX_NODE_DEPTH_SUMMARY || index == INDEX_NODE_INFLOW_SUMMARY || index == INDEX_NODE_SURCHARGE_SUMMARY
			|| index == NodeFloodingIndex || index == INDEX_STORAGE_VOLUME_SUMMARY || index == INDEX_OUTFALL_LOADING_SUMMARY)
			section.MatchIndex = 1;
		else if(index == INDEX_LINK_FLOW_SUMMARY || index == INDEX_FLOW_CLASSIFICATION_SUMMARY || index == ConduitSurchargeIndex
			|| index == INDEX_PUMPING_SUMMARY || index == INDEX_LINK_POLLUTANT_LOAD_SUMMARY)
			section.MatchIndex = 5;
	}

	/// <summary>
	/// A second call only brings the open preview to the front. The lines and font are read on the
	/// UI thread, then the dialog is shown modally on a worker thread; _printDialog is cleared when
	/// the dialog closes or fails.
	/// </summary>
	internal async void PrintAsync()
	{
		if(_printDialog != null && !_printDialog.IsDisposed)
		{
			AppHelpers.BringFormToFront(_printDialog);
			return;
		}
		string[] lines = txtProject.Lines;
		Font font = txtProject.Font;
		await Task.Run(() =>
		{
			try
			{
				SetupPrintPreviewDialog dialog = new SetupPrintPreviewDialog();
				_printDialog = dialog;
				dialog.Shown += (s, args) => NativeMethods.SetForegroundWindow(dialog.Handle);
				TextPrintDocument document = new TextPrintDocument(lines, font, dialog.Text);
				dialog.Document = document;
				dialog.ShowDialog();
				dialog.Dispose();
			}
			catch(Exception exc)
			{
				System.Console.WriteLine(exc.Message.ToString());
			}
			finally
			{
				_printDialog = null;
			}
		});
	}

	internal void SelectAllProject()
	{
		txtProject.Focus();
		txtProject.SelectAll();
	}

	/// <summary>
	/// When the tab for the current mode is selected, focus moves to the project box, so copying
	/// prefers it. The scenario box is copied only when it has focus itself.
	/// </summary>
	internal void CopySelection()
	{
		if(_bDynamicWave)
		{
			if(formMain.draggableTab7.IsSelected)
				txtProject.Focus();
		}
		else if(formMain.draggableTab8.IsSelected)
		{
			txtProject.Focus();
		}
		if(txtProject.Focused)
		{
			if(txtProject.SelectionLength > 0)
			{
				Clipboard.SetText(txtProject.SelectedText);
				return;
			}
		}
		else if(txtScenario.Focused && txtScenario.SelectionLength > 0)
		{
			Clipboard.SetText(txtScenario.SelectedText);
		}
	}

	/// <summary>
	/// Works like ScrollScenarioToSection, but overview alone goes to the top here. When no banner
	/// is found after the search start, the caret goes one character before the title instead, and
	/// a negative index is clamped to 0.
	/// </summary>
	private void ScrollProjectToSection()
	{
		try
		{
			if(string.IsNullOrEmpty(_sCurrentSection))
				return;
			txtProject.SelectionLength = 0;
			if(_sCurrentSection == OverviewLabel())
			{
				if(txtProject.SelectionStart != 0)
				{
					txtProject.SelectionStart = 0;
					txtProject.ScrollToCaret();
				}
				return;
			}
			int index;
			if(_sCurrentSection == SummaryEndLabel())
			{
				index = (txtProject.Text != null) ? (txtProject.Text.Length) : (0);
				if(txtProject.SelectionStart != index)
				{
					txtProject.SelectionStart = index;
					txtProject.ScrollToCaret();
				}
				return;
			}
			index = txtProject.Text.IndexOf(_sCurrentSection, StringComparison.InvariantCultureIgnoreCase);
			if(_sCurrentSection != "" && index >= 0)
			{
				if(!_bDynamicWave)
				{
					int searchStart = index - 100;
					if(searchStart < 0)
					{
						searchStart = 0;
					}
					int bannerIndex = txtProject.Text.IndexOf(ITEM_QUESTION, searchStart);
					if(bannerIndex > 0)
					{
						while(bannerIndex < index)
						{
							searchStart = bannerIndex;
							bannerIndex = txtProject.Text.IndexOf(ITEM_QUESTION, searchStart + ITEM_QUESTION.Length);
							if(searchStart == -1)
							{
								break;
							}
						}
						index = searchStart;
					}
					else
					{
						index--;
					}
				}
				if(index != txtProject.SelectionStart)
				{
					if(index < 0)
						index = 0;
					txtProject.SelectionStart = index;
					txtProject.ScrollToCaret();
				}
			}
		}
		catch(Exception exc)
		{
			System.Console.Write(exc.ToString());
		}
	}

	/// <summary>
	/// Restores a saved section and layout. _bViewsShown blocks the combo handler while the
	/// scenario list is refilled, and a stale _bLoading is cleared so the refresh below is not
	/// skipped. Dynamic-wave mode rebuilds the toolbar and refreshes if its tab is visible. File
	/// mode sets the pending flag first, because LoadScenarioAsync reads only when it is set.
	/// </summary>
	public void ApplyViewState(string sSection,
		string sWindowStyle)
	{
		try
		{
			AppHelpers.ShowWaitCursor();

			if(txtProject.IsDisposed) return;
			if(formMain.gclass1_0 == null) return;
			_bViewsShown = true;
			try
			{
				_windowStyle = (TWindowStyle)Enum.Parse(typeof(TWindowStyle), sWindowStyle);
			}
			catch
			{
				_windowStyle = TWindowStyle.Full;
			}

			_btnProjShowBoth.Checked = false;
			_btnProjShowProject.Checked = false;
			_btnProjShowScenario.Checked = false;
			_bLoading = false;

			switch(_windowStyle)
			{
			default:
				_btnProjShowBoth.Checked = true;
				break;
			case TWindowStyle.Full:
				_btnProjShowBoth.Checked = true;
				break;
			case TWindowStyle.Horizontal:
				_btnProjShowScenario.Checked = true;
				break;
			case TWindowStyle.Vetical:
				_btnProjShowProject.Checked = true;
				break;
			}
			StatusDetail_Resize(null, null);

			_sCurrentSection = sSection;
			RefreshScenarioList();
			if(_bDynamicWave)
			{
				Update_MenuCmd();
				SetViewCommandsEnabled(true);
				lblProject.Text = Path.GetFileName(formMain.gclass1_0.string_108);
				if(formMain.draggableTab7.Visible)
				{
					RefreshAsync(true, false);
				}
			}
			else
			{
				lblProject.Text = Path.GetFileName(formMain.gclass1_0.string_111);
				if(formMain.draggableTab8.Visible)
				{
					SetPendingRefresh(true);
					LoadScenarioAsync(formMain.gclass1_0.string_111);
				}
			}
			barCommands.Focus();
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
		finally
		{
			if(formMain == null || !formMain.IsBusy)
				AppHelpers.ResetCursor();
		}
		_bViewsShown = false;
	}

	internal void RefreshScenarioList()
	{
		if(this.InvokeRequired)
		{
			ScenarioListRefresher method = new ScenarioListRefresher(FillScenarioList);
			this.Invoke(method, new object[0]);
			return;
		}
		FillScenarioList();
	}

	/// <summary>
	/// Finds the index of the current scenario, using string_125 in dynamic-wave mode and
	/// string_128 in file mode. It lists every scenario with InputPath or string_111 as its value
	/// and, in dynamic-wave mode, a final browse entry whose value is null. The full layout shows
	/// no selection; the others fall back to the first item. Selecting happens under _bViewsShown
	/// so the handler does not load anything.
	/// </summary>
	private void FillScenarioList()
	{
		ListItem comboboxScenarioItem;
		int iValue = -1;
		string sCurrent;
		if(_bDynamicWave)
			sCurrent = formMain.gclass1_0.string_125;
		else
			sCurrent = formMain.gclass1_0.string_128;
		for(int i = 0; i < formMain.gclass1_0.list_0.Count; i++)
		{
			if(formMain.gclass1_0.list_0[i].gclass1_0.string_124 == sCurrent)
			{
				iValue = i;
				break;
			}
		}

		cmbScenarios.Items.Clear();
		for(int j = 0; j < formMain.gclass1_0.list_0.Count; j++)
		{
			comboboxScenarioItem = new ListItem(Path.GetFileNameWithoutExtension(formMain.gclass1_0.list_0[j].InputPath));
			if(_bDynamicWave)
			{
				comboboxScenarioItem.Value = formMain.gclass1_0.list_0[j].InputPath;
			}
			else
			{
				comboboxScenarioItem.Value = formMain.gclass1_0.list_0[j].gclass1_0.string_111;
			}
			cmbScenarios.Items.Add(comboboxScenarioItem);
		}

		if(_bDynamicWave)
		{
			comboboxScenarioItem = new ListItem(Localizer2.GetLocalizedString("890") + "...");
			comboboxScenarioItem.Value = null;
			cmbScenarios.Items.Add(comboboxScenarioItem);
		}
		if(_windowStyle == TWindowStyle.Full)
		{
			iValue = -1;
		}
		else if(cmbScenarios.Items.Count > 0 && iValue < 0)
		{
			iValue = 0;
		}
		_bViewsShown = true;
		cmbScenarios.SelectedIndex = iValue;
		_bViewsShown = false;
		if(_windowStyle != TWindowStyle.Full)
		{
			if(cmbScenarios.Items.Count <= 1)
			{
				cmbScenarios.Visible = false;
				lblScenario.Visible = true;
				return;
			}
			lblScenario.Visible = false;
			cmbScenarios.Visible = true;
		}
	}

	/// <summary>
	/// Rebuilds the gallery from report text: the overview first, then the engine's sections found
	/// in the text, then the summary end. The item whose tag matches _sCurrentSection is selected,
	/// or none when there is no match. Warnings or errors found in the text are highlighted.
	/// </summary>
	private void LoadSections(string sText)
	{
		try
		{
			Nevron.UI.WinForm.Controls.NGalleryItem old = null;
			bool bHasMessages = false;
			galSections.Items.Clear();
			galSections.Tag = null;
			AddSectionItem(OverviewLabel(), OverviewLabel(), ref old);
			if(string.IsNullOrEmpty(sText))
				return;

			if(formMain.IsSwmmEngine())
			{
				LoadSwmmSections(sText, ref bHasMessages);
			}
			else
			{
				LoadEpanetSections(sText);
			}

			AddSectionItem(SummaryEndLabel(), SummaryEndLabel(), ref old);

			if(old == null)
			{
				old = galSections.Items[0];
				galSections.DeselectAllButOne(old);
				old.Selected = false;
			}
			else
			{
				galSections.DeselectAllButOne(old);
				old.Selected = true;
			}
			if(bHasMessages)
			{
				HighlightMessages(txtProject);
			}
			sText = null;
			formMain.CloseBar();
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	/// <summary>
	/// A title counts only when it is found at an index above 0. SectionLabels()[i] supplies the
	/// display text for title i, and Step(i) advances the progress bar once per title.
	/// </summary>
	private void LoadSwmmSections(string sText, ref bool bHasMessages)
	{
		int index;
		Nevron.UI.WinForm.Controls.NGalleryItem old = null;
		formMain.SetProgressBar(Localizer2.GetLocalizedString("8202"), reportSectionTitles.Length);

		LoadArmSections(sText, ref old);
		for(int i = 0; i < reportSectionTitles.Length; i++)
		{
			if(i != INDEX_ERROR && i != INDEX_WARNING)
			{
				index = sText.IndexOf(reportSectionTitles[i], StringComparison.InvariantCultureIgnoreCase);
			}
			else
			{
				index = sText.IndexOf(reportSectionTitles[i]);
			}
			if(index > 0)
			{
				AddSectionItem(SectionLabels()[i], reportSectionTitles[i], ref old);
				if(i == INDEX_ERROR || i == INDEX_WARNING)
				{
					bHasMessages = true;
				}
			}
			formMain.Step(i);
		}
	}

	private void LoadEpanetSections(string sText)
	{
		Nevron.UI.WinForm.Controls.NGalleryItem old = null;
		for(int i = 0; i < massBalanceTitles.Length; i++)
		{
			if(sText.IndexOf(massBalanceTitles[i], StringComparison.InvariantCultureIgnoreCase) > 0)
			{
				AddSectionItem(MassBalanceLabels()[i], massBalanceTitles[i], ref old);
			}
		}
	}

	/// <summary>
	/// ARM sections are listed only when the ARM header starts within the first five characters,
	/// but not at index 0.
	/// </summary>
	private void LoadArmSections(string sText, ref Nevron.UI.WinForm.Controls.NGalleryItem old)
	{
		int index = sText.IndexOf("ALTERNATIVE RUNOFF METHOD (ARM) - PCSWMM VERSION ");
		if(index > 0 && index < 5)
		{
			AddSectionItem(ArmSectionLabel(), ArmSectionLabel(), ref old);
			for(int j = 0; j < ReportWriter.SectionTitles.Length; j++)
			{
				index = sText.IndexOf(ReportWriter.SectionTitles[j]);
				if(index > 0)
				{
					AddSectionItem(ReportWriter.GetLabels()[j],
						ReportWriter.SectionTitles[j], ref old);
				}
			}
		}
	}

	internal void SetSearchTerm(string sSection)
	{
		if(formMain != null && formMain.gclass1_0 != null)
		{
			_sCurrentSection = sSection;
			ScrollProjectToSection();
			ScrollScenarioToSection();
		}
	}

	internal void SelectContinuity()
	{
		if(formMain != null && formMain.gclass1_0 != null)
		{
			_sCurrentSection = reportSectionTitles[INDEX_CONTINUITY];
			ScrollProjectToSection();
			ScrollScenarioToSection();
		}
	}

	internal void SelectSummary()
	{
		if(formMain != null && formMain.gclass1_0 != null)
		{
			_sCurrentSection = OverviewLabel();
			ScrollProjectToSection();
			ScrollScenarioToSection();
		}
	}

	/// <summary>
	/// Dynamic-wave counterpart of LoadSections. Each parsed project section is shown by its Key
	/// and tagged with its SectionName, between the overview and summary-end items.
	/// </summary>
	private void LoadSectionsFromList()
	{
		try
		{
			Nevron.UI.WinForm.Controls.NGalleryItem old = null;
			galSections.Items.Clear();
			galSections.Tag = null;
			AddSectionItem(OverviewLabel(), OverviewLabel(), ref old);
			List<ComparisonGroup> rpt1Sections = GetProjectSections();
			if(rpt1Sections != null)
			{
				for(int i = 0; i < rpt1Sections.Count; i++)
				{
					AddSectionItem(rpt1Sections[i].Key, rpt1Sections[i].SectionName, ref old);
				}
			}
			AddSectionItem(SummaryEndLabel(), SummaryEndLabel(), ref old);

			if(old == null)
			{
				old = galSections.Items[0];
				galSections.DeselectAllButOne(old);
				old.Selected = false;
			}
			else
			{
				galSections.DeselectAllButOne(old);
				old.Selected = true;
			}
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	/// <summary>
	/// The label shows strText, while strTag is the string the scroll methods search for. When the
	/// tag equals _sCurrentSection, ignoring case and surrounding spaces, the gallery tag and old
	/// are set so the caller selects this item.
	/// </summary>
	private void AddSectionItem(string strText, string strTag, ref Nevron.UI.WinForm.Controls.NGalleryItem old)
	{
		Nevron.UI.WinForm.Controls.NGalleryItem cardBtn = new SectionGalleryItem(false);

		NLabelElement label = cardBtn.Label;

		label.Suspend();
		ProjectControl.FormatItemLabel(label, strText, 8, string.Empty, this.Font);
		label.Tag = strTag;
		label.Animatable = false;
		LayerGalleryPanel.ConfigureLabel(label);
		label.Resume(false);

		galSections.Items.Add(cardBtn);
		if(!string.IsNullOrEmpty(_sCurrentSection) && AppHelpers.EqualsIgnoreCaseTrimmed(_sCurrentSection, strTag))
		{
			galSections.Tag = strTag;
			old = cardBtn;
		}
	}

	private void _menuCopy_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		CopySelection();
	}

	/// <summary>
	/// Sets up the editable comparison: current and verify icons, the report file captured in
	/// _sOldRptFile, and the saved layout, then reloads both boxes. Any exception is swallowed and
	/// leaves the setup partial.
	/// </summary>
	public void InitializeViews(string sSection, string sWindowStyle)
	{
		try
		{
			_sCurrentSection = sSection;

			lblVerify.Text = Localizer2.GetLocalizedString("6215");
			lblProject.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("1203"));

			_sOldRptFile = formMain.gclass1_0.string_111;
			picCurrent.Visible = true;
			picVerify.Visible = true;

			_btnProjShowBoth.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", _btnProjShowBoth.Properties.Text)
				+ Localizer2.GetLocalizedString("8203");

			_btnProjShowProject.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", _btnProjShowProject.Properties.Text)
				+ Localizer2.GetLocalizedString("8204");

			_btnProjShowScenario.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", _btnProjShowScenario.Properties.Text)
				+ Localizer2.GetLocalizedString("8205");

			if(string.IsNullOrEmpty(sWindowStyle))
			{
				_windowStyle = TWindowStyle.Full;
			}
			else
			{
				try
				{
					_windowStyle = (TWindowStyle)Enum.Parse(typeof(TWindowStyle), sWindowStyle);
				}
				catch
				{
					_windowStyle = TWindowStyle.Full;
				}
			}
			_btnProjShowBoth.Checked = false;
			_btnProjShowProject.Checked = false;
			_btnProjShowScenario.Checked = false;
			switch(_windowStyle)
			{
			default:
				_btnProjShowBoth.Checked = true;
				break;
			case TWindowStyle.Full:
				_btnProjShowBoth.Checked = true;
				break;
			case TWindowStyle.Horizontal:
				_btnProjShowScenario.Checked = true;
				break;
			case TWindowStyle.Vetical:
				_btnProjShowProject.Checked = true;
				break;
			}
			ReloadViews();
			ApplyPalette();
		}
		catch { }
	}

	/// <summary>
	/// Reads the name stored on _menuJumpToObject; txtScenario_MouseUp stores the same name on both
	/// commands. Find differs from jump only in zooming to the shape.
	/// </summary>
	private void _menuFind_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		try
		{
			if(_menuJumpToObject.Properties.Tag == null)
				return;
			string sFind;
			string sPattern = _menuJumpToObject.Properties.Tag as string;
			if(sPattern != null)
			{
				sFind = sPattern;
				PrjSection_JumpToShape(null, sFind, true);
			}
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	private void _menuJumpToObject_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		try
		{
			if(_menuJumpToObject.Properties.Tag == null)
				return;
			string sFind;
			string sPattern = _menuJumpToObject.Properties.Tag as string;
			if(sPattern != null)
			{
				sFind = sPattern;
				PrjSection_JumpToShape(null, sFind, false);
			}
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	/// <summary>
	/// Tries up to four shape lookups by name in a fixed order and stops at the first shape found.
	/// Each of the first three runs only when the section's MatchIndex passes its check:
	/// IsLayerTypeEnabled, IsLayerTypeExtended, or equal to 0. A null section tries all of them,
	/// and only a null section falls back to the runoff settings' shapes.
	/// </summary>
	private void PrjSection_JumpToShape(ComparisonGroup section,
	 string sName, bool bZoom)
	{
		if(section == null ||
			formMain.IsLayerTypeEnabled(section.MatchIndex))
		{
			TGIS_Shape nodeShape = formMain.gclass27_0.method_61(sName);
			if(LayerShape_Select_LocateView(nodeShape, bZoom))
				return;
		}

		TGIS_Shape linkShape;
		if(section == null ||
			formMain.IsLayerTypeExtended(section.MatchIndex))
		{
			linkShape = formMain.gclass27_0.method_63(sName);
			if(LayerShape_Select_LocateView(linkShape, bZoom))
				return;
		}

		TGIS_Shape subcShape;
		if(section == null || section.MatchIndex == 0)
		{
			subcShape = formMain.gclass27_0.method_55(sName);
			if(LayerShape_Select_LocateView(subcShape, bZoom))
				return;
		}
		if(section == null && formMain.GetRunoffSettings().IsEnabled())
		{
			subcShape = formMain.GetRunoffSettings().GetShape(sName);
			LayerShape_Select_LocateView(subcShape, bZoom);
		}
	}

	/// <summary>
	/// Returns true only when a shape was given. The viewer is reset, the shape is selected and its
	/// layer is shown.
	/// </summary>
	private bool LayerShape_Select_LocateView(TGIS_Shape shape,
	 bool bZoom)
	{
		if(shape != null)
		{
			formMain.ResetViewer();
			ShapeExtensions.Select(shape);
			LocateShape(shape.Layer, bZoom);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds the shape's layer and refreshes attributes. With bZoom set it focuses or activates the
	/// map tab and zooms.
	/// </summary>
	private void LocateShape(TGIS_LayerVector layerThatShapeInside,
		bool bZoom)
	{
		if(layerThatShapeInside == null) return;

		formMain.AddLayerAndRefresh(layerThatShapeInside);
		formMain.RefreshAttributesAsync();

		if(bZoom)
		{
			if(formMain.draggableTab1.Visible)
			{
				formMain.MapPanel.Focus();
			}
			else
			{
				formMain.draggableTab1.Activate();
			}

			formMain.ZoomToLayers(true);
		}
	}

	public void ApplyPalette()
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(galSections);

		galSections.BackColor = formMain.color_3;
		this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlDark;
		galSections.FillInfo.Color = formMain.color_3;
		txtProject.BackColor = formMain.color_3;
		txtProject.ForeColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText;
		txtScenario.BackColor = formMain.color_3;
		txtScenario.ForeColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText;
	}

	public void ClearSelection()
	{
		if(txtProject.SelectionLength > 0)
		{
			txtProject.SelectionLength = 0;
		}
	}

	/// <summary>
	/// Ignores items without a string tag and reselecting the current section. Overview and ARM
	/// send both boxes to the top; any other section is searched for in both texts.
	/// </summary>
	private void galSections_ItemSelectionChanged(object sender, Nevron.UI.WinForm.Controls.NGalleryItemSelectionChangedEventArgs e)
	{
		try
		{
			if(e != null && e.Item != null && e.Item.Label != null)
			{
				string sectionTitle = null;

				string result = e.Item.Label.Tag as string;
				if(result != null)
					sectionTitle = result;
				if(string.IsNullOrEmpty(sectionTitle))
				{
					return;
				}
				if(_sCurrentSection == sectionTitle)
				{
					return;
				}
				if(!(sectionTitle == OverviewLabel()) && !(sectionTitle == ArmSectionLabel()))
				{
					galSections.Tag = sectionTitle;
					_sCurrentSection = sectionTitle;

					ScrollProjectToSection();
					ScrollScenarioToSection();
					if(formMain.gclass1_0 != null && !_bEditable)
						formMain.gclass1_0.method_115();
				}
				else
				{
					galSections.Tag = sectionTitle;
					_sCurrentSection = sectionTitle;
					if(txtProject.SelectionStart != 0)
					{
						txtProject.Select(0, 0);
						txtProject.ScrollToCaret();
					}
					if(txtScenario.SelectionStart != 0)
					{
						txtScenario.Select(0, 0);
						txtScenario.ScrollToCaret();
					}
					if(formMain.gclass1_0 != null && !_bEditable)
					{
						formMain.gclass1_0.method_115();
					}
				}
			}
		}
		catch(Exception exc)
		{
			AppHelpers.ShowErrorDialog(exc, null);
		}
	}

	/// <summary>
	/// Reloads only when the changed file is the scenario the visible combo currently shows.
	/// </summary>
	internal void OnScenarioChanged(string sFilePath)
	{
		if(sFilePath == null)
		{
			return;
		}
		bool bNone;
		if(cmbScenarios.Visible && GetScenarioFilePath(out bNone) == sFilePath)
		{
			cmbScenarios_SelectedIndexChanged(null, null);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if(disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. Most positions and sizes set here are overwritten by Update_Layout. Resize
	/// is hooked here, before the constructor creates _legend.
	/// </summary>
	private void InitializeComponent()
	{
		cmbScenarios = new ComboBoxWithDefaultText();
		lblProject = new System.Windows.Forms.Label();
		barCommands = new StyledToolbar();
		_btnProjShowBoth = new Nevron.UI.WinForm.Controls.NCommand();
		_btnProjShowProject = new Nevron.UI.WinForm.Controls.NCommand();
		_btnProjShowScenario = new Nevron.UI.WinForm.Controls.NCommand();
		lblScenario = new System.Windows.Forms.Label();
		lblVerify = new System.Windows.Forms.Label();
		picCurrent = new System.Windows.Forms.PictureBox();
		pnlScenario = new Nevron.UI.WinForm.Controls.NUIPanel();
		txtScenario = new System.Windows.Forms.RichTextBox();
		picVerify = new System.Windows.Forms.PictureBox();
		pnlProject = new Nevron.UI.WinForm.Controls.NUIPanel();
		txtProject = new System.Windows.Forms.RichTextBox();
		lblSections = new System.Windows.Forms.Label();
		galSections = new Nevron.UI.WinForm.Controls.NGalleryPanel();
		toolbarDecorator = new ToolbarDecorator();
		pnlLeft = new Nevron.UI.WinForm.Controls.NUIPanel();
		((System.ComponentModel.ISupportInitialize)(picCurrent)).BeginInit();
		pnlScenario.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(picVerify)).BeginInit();
		pnlProject.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(galSections)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(toolbarDecorator)).BeginInit();
		toolbarDecorator.SuspendLayout();
		SuspendLayout();

		cmbScenarios.ListProperties.CheckBoxDataMember = "";
		cmbScenarios.ListProperties.DataSource = null;
		cmbScenarios.ListProperties.DisplayMember = "";
		cmbScenarios.Location = new System.Drawing.Point(893, 238);
		cmbScenarios.Name = "cmbScenarios";
		cmbScenarios.Size = new System.Drawing.Size(319, 22);
		cmbScenarios.TabIndex = 3;
		cmbScenarios.Text = "nComboBox1";
		cmbScenarios.SelectedIndexChanged += new System.EventHandler(this.cmbScenarios_SelectedIndexChanged);

		lblProject.AutoSize = true;
		lblProject.BackColor = System.Drawing.Color.Transparent;
		lblProject.Location = new System.Drawing.Point(186, 0);
		lblProject.Name = "lblProject";
		lblProject.Size = new System.Drawing.Size(40, 13);
		lblProject.TabIndex = 4;
		lblProject.Text = "Project";

		barCommands.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
			_btnProjShowBoth,
			_btnProjShowProject,
			_btnProjShowScenario});
		barCommands.Dock = System.Windows.Forms.DockStyle.Right;
		barCommands.HasGripper = false;
		barCommands.Location = new System.Drawing.Point(1046, 0);
		barCommands.Name = "barCommands";
		barCommands.Size = new System.Drawing.Size(70, 26);
		barCommands.Text = "nToolbar1";

		_btnProjShowBoth.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.full;
		_btnProjShowBoth.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
		_btnProjShowBoth.Properties.Text = "Full window";
		_btnProjShowBoth.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this._btnProjShow_Click);

		_btnProjShowProject.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.horizontal;
		_btnProjShowProject.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
		_btnProjShowProject.Properties.Text = "Horizontal windows";
		_btnProjShowProject.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this._btnProjShow_Click);

		_btnProjShowScenario.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.vertical;
		_btnProjShowScenario.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Image;
		_btnProjShowScenario.Properties.Text = "Vertical windows";
		_btnProjShowScenario.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this._btnProjShow_Click);

		lblScenario.AutoSize = true;
		lblScenario.BackColor = System.Drawing.Color.Transparent;
		lblScenario.Location = new System.Drawing.Point(1238, 243);
		lblScenario.Name = "lblScenario";
		lblScenario.Size = new System.Drawing.Size(40, 13);
		lblScenario.TabIndex = 9;
		lblScenario.Text = "Project";

		lblVerify.AutoSize = true;
		lblVerify.BackColor = System.Drawing.Color.Transparent;
		lblVerify.Location = new System.Drawing.Point(1343, 242);
		lblVerify.Name = "lblVerify";
		lblVerify.Size = new System.Drawing.Size(40, 13);
		lblVerify.TabIndex = 6;
		lblVerify.Text = "Project";

		picCurrent.Image = PCSWMM.Properties.Resources.current24;
		picCurrent.Location = new System.Drawing.Point(185, -6);
		picCurrent.Name = "picCurrent";
		picCurrent.Size = new System.Drawing.Size(24, 24);
		picCurrent.TabIndex = 7;
		picCurrent.TabStop = false;

		pnlScenario.Controls.Add(txtScenario);
		pnlScenario.FillInfo.Draw = false;
		pnlScenario.Location = new System.Drawing.Point(570, 55);
		pnlScenario.Name = "pnlScenario";
		pnlScenario.Size = new System.Drawing.Size(264, 320);
		pnlScenario.TabIndex = 9;
		pnlScenario.Text = "nuiPanel1";

		txtScenario.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		txtScenario.BorderStyle = System.Windows.Forms.BorderStyle.None;
		txtScenario.Dock = System.Windows.Forms.DockStyle.Fill;
		txtScenario.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		txtScenario.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		txtScenario.Location = new System.Drawing.Point(0, 0);
		txtScenario.Name = "txtScenario";
		txtScenario.Size = new System.Drawing.Size(262, 318);
		txtScenario.TabIndex = 5;
		txtScenario.Text = "";
		txtScenario.WordWrap = false;

		picVerify.Image = PCSWMM.Properties.Resources.verify24;
		picVerify.Location = new System.Drawing.Point(933, 130);
		picVerify.Name = "picVerify";
		picVerify.Size = new System.Drawing.Size(24, 24);
		picVerify.TabIndex = 8;
		picVerify.TabStop = false;

		pnlProject.Controls.Add(txtProject);
		pnlProject.FillInfo.Draw = false;
		pnlProject.Location = new System.Drawing.Point(276, 55);
		pnlProject.Name = "pnlProject";
		pnlProject.Size = new System.Drawing.Size(288, 321);
		pnlProject.TabIndex = 6;
		pnlProject.Text = "nuiPanel1";

		txtProject.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		txtProject.BorderStyle = System.Windows.Forms.BorderStyle.None;
		txtProject.Dock = System.Windows.Forms.DockStyle.Fill;
		txtProject.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		txtProject.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		txtProject.Location = new System.Drawing.Point(0, 0);
		txtProject.Name = "txtProject";
		txtProject.Size = new System.Drawing.Size(286, 319);
		txtProject.TabIndex = 4;
		txtProject.Text = "";
		txtProject.WordWrap = false;

		lblSections.AutoSize = true;
		lblSections.BackColor = System.Drawing.Color.Transparent;
		lblSections.Location = new System.Drawing.Point(5, 5);
		lblSections.Name = "lblSections";
		lblSections.Size = new System.Drawing.Size(51, 13);
		lblSections.TabIndex = 11;
		lblSections.Text = "Sections:";

		galSections.FillInfo.Draw = false;
		galSections.Location = new System.Drawing.Point(107, 56);
		galSections.Name = "galSections";
		galSections.ShadowInfo.Draw = false;
		galSections.Size = new System.Drawing.Size(140, 248);
		galSections.TabIndex = 9;
		galSections.Text = "nGalleryPanel1";

		toolbarDecorator.Controls.Add(lblSections);
		toolbarDecorator.Controls.Add(picCurrent);
		toolbarDecorator.Controls.Add(barCommands);
		toolbarDecorator.Controls.Add(lblProject);
		toolbarDecorator.Location = new System.Drawing.Point(0, 0);
		toolbarDecorator.Dock = System.Windows.Forms.DockStyle.Top;
		toolbarDecorator.Name = "toolbarDecorator";
		toolbarDecorator.Size = new System.Drawing.Size(1115, 22);
		toolbarDecorator.StrokeInfo.Draw = false;
		toolbarDecorator.TabIndex = 11;
		toolbarDecorator.Text = "nDecorator1";

		pnlLeft.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
		pnlLeft.Location = new System.Drawing.Point(8, 322);
		pnlLeft.Name = "pnlLeft";
		pnlLeft.Size = new System.Drawing.Size(169, 183);
		pnlLeft.TabIndex = 12;

		AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		Controls.Add(pnlLeft);
		Controls.Add(pnlScenario);
		Controls.Add(picVerify);
		Controls.Add(galSections);
		Controls.Add(lblScenario);
		Controls.Add(pnlProject);
		Controls.Add(cmbScenarios);
		Controls.Add(lblVerify);
		Controls.Add(toolbarDecorator);
		Name = "StatusDetail";
		Size = new System.Drawing.Size(1528, 544);
		Resize += new System.EventHandler(this.StatusDetail_Resize);
		((System.ComponentModel.ISupportInitialize)(picCurrent)).EndInit();
		pnlScenario.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(picVerify)).EndInit();
		pnlProject.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(galSections)).EndInit();
		((System.ComponentModel.ISupportInitialize)(toolbarDecorator)).EndInit();
		toolbarDecorator.ResumeLayout(false);
		toolbarDecorator.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}

	/// <summary>
	/// Runs on a worker thread from RefreshAsync. formMain.bool_18 is cleared during the export and
	/// restored afterwards. The project lines and tags are regenerated with the current-report flag
	/// and split into sections. Scenario lines are reloaded only when the selected path differs
	/// from the last one, or are shared when the scenario is the current file. Exceptions are
	/// swallowed and leave the previous fields.
	/// </summary>
	private void BuildReportLines()
	{
		bool bOldFlag = formMain.bool_18;
		try
		{
			formMain.bool_18 = false;
			formMain.SetProgressBar(progressCaption, 3);
			formMain.SetRange(1, 1);
			ProjectTextExporter exporter = formMain.GetActiveProject().CreateInputWriter(formMain.gclass1_0.tswmm_0);
			_projectLines = exporter.CreateExtraLines(_btnCurrentRpt.Checked);
			_lineTags = exporter.lineTags;
			formMain.SetRange(2, 1);
			ItemFactory.SplitSections(ClearProjectSections(), _projectLines, DragState.Value0, _lineTags);
			formMain.SetRange(3, 1);
			if(pnlScenario.Visible)
			{
				bool bNoneScenarioSelected;
				if(GetScenarioFilePath(out bNoneScenarioSelected) != _sPrevScenFileText)
				{
					LoadScenarioLines();
				}
			}
			else if(IsScenario_ExistCurFile())
			{
				_scenarioLines = _projectLines;
			}
			formMain.CloseBar();
		}
		catch
		{
		}
		finally
		{
			formMain.bool_18 = bOldFlag;
		}
	}

	/// <summary>
	/// Must run on the dialog's thread; CloseDialog marshals it there.
	/// </summary>
	private void DisposeDialog()
	{
		_printDialog.Close();
		_printDialog.Dispose();
		_printDialog = null;
	}

	/// <summary>
	/// A gallery item that draws a coloured dot for its section's comparison status. UpdateStatus
	/// ranks the states: Value4 always replaces the current state, Value1 stays until Value4 or
	/// ResetStatus, Value3 replaces only Value0, and Value1 replaces Value0 or Value3. For example,
	/// Value0 then Value3 then Value1 gives Value1, and a later Value3 leaves it unchanged.
	/// </summary>
	internal class SectionGalleryItem : TableGalleryItem
	{
		/// <summary>
		/// The grey dot for marked items. It replaces the removed colour in state Value3 and is
		/// also drawn for marked items in states without their own colour.
		/// </summary>
		private static Color _markedColor = Color.FromArgb(178, 178, 178);
		private DragState _status;
		private bool _bMarked;

		internal bool IsMarked()
		{
			return _bMarked;
		}

		internal void SetMarked(bool bValue)
		{
			_bMarked = bValue;
		}

		internal SectionGalleryItem(bool bShowTopLine) : base(bShowTopLine)
		{
			_status = DragState.Value0;
			_bMarked = false;
		}

		internal void UpdateStatus(DragState status)
		{
			if(status == DragState.Value4)
			{
				_status = status;
				return;
			}
			if(_status == DragState.Value1)
			{
				return;
			}
			if(status == DragState.Value3 && _status == DragState.Value0)
			{
				_status = DragState.Value3;
				return;
			}
			if(status == DragState.Value1)
			{
				_status = DragState.Value1;
			}
		}

		internal void ResetStatus()
		{
			_status = DragState.Value0;
			_bMarked = false;
		}

		/// <summary>
		/// The dot is a square the height of the item at its right end, shrunk by ControlGap on
		/// each side. For bounds X 0, width 140, height 20, the square starts at X 120 with width
		/// 20 before shrinking. The item bounds are read from NGalleryItem's private m_Bounds field
		/// by reflection.
		/// </summary>
		protected override void PaintContent(NPaintContext context)
		{
			bool bDraw = false;
			Color color = Color.Empty;
			base.PaintContent(context);
			switch(_status)
			{
			case DragState.Value1:
				bDraw = true;
				color = InputLine.ChangedSpanColor;
				break;
			case DragState.Value3:
				bDraw = true;
				if(IsMarked())
					color = _markedColor;
				else
					color = InputLine.RemovedColor;
				break;
			case DragState.Value4:
				bDraw = true;
				color = Color.FromArgb(255, 215, 88);
				break;
			default:
				if(IsMarked())
				{
					bDraw = true;
					color = _markedColor;
				}
				break;
			}
			if(bDraw)
			{
				Rectangle bounds = ((NRectangle)AppHelpers.GetPrivateFieldValue(this, "m_Bounds", typeof(Nevron.UI.WinForm.Controls.NGalleryItem))).ToRectangle();
				bounds.X = bounds.Right - bounds.Height;
				bounds.Width = bounds.Height;
				bounds.Inflate(-LayoutHelpers.ControlGap, -LayoutHelpers.ControlGap);
				SolidBrush brush = new SolidBrush(color);
				Graphics graphics = context.Graphics;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.FillEllipse(brush, bounds);
				brush.Dispose();
			}
		}
	}
}
