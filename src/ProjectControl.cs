/*
 * Hosts a radar project panel on the main form's left side. It holds a command toolbar built in
 * code, a gallery panel with hover tooltips, a color panel, and a file grid backed by a DataTable
 * of radar frames. Localized labels live in static fields that InitializeStrings fills, and
 * ApplyLocalizedText pushes them onto the controls. A resize runs LayoutChildPanels, which lays
 * out the panels and then RefreshRadarPanel. RefreshRadarFile reloads the file table when the
 * radar file on disk grows newer. ExportRadarData turns each row's compressed bytes back into a
 * float grid and saves it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class ProjectControl : UserControl, ITabHost
{
	private DraggableTab tab;

	/// <summary>
	/// Localized labels shared by every instance. InitializeStrings fills them from the static
	/// constructor, and again each time it is called.
	/// </summary>
	internal static string KeyDefault;

	internal static string KeyNone;

	internal static string KeyReset;

	internal static string FileExtension;

	internal static string FileNameColumn;

	internal static string DateColumn;

	internal static string KeyJunctions;

	internal static string DurationColumn;

	internal static string RadarFolderPath;

	internal static string KeyStorage;

	internal static string ExportFileFilter;

	internal static string ExportFolderLabel;

	internal static string RadarGridLabel;

	internal static string DataFolderPath;

	internal static string KeyPatterns;

	internal static string EndDateLabel;

	internal static string KeyCalibration;

	internal static string KeyRainGages;

	internal static string KeyMapBackdrop;

	internal static string KeyLegend;

	internal static string KeySimpleControls;

	internal static string KeyAdvanced;

	/// <summary>
	/// Cached toggle tooltip texts. They load on first use through GetUncheckedTooltip and
	/// GetCheckedTooltip. InitializeStrings nulls them, so the next read reloads them from
	/// Localizer2.
	/// </summary>
	private static string uncheckedTooltip;

	private static string checkedTooltip;

	private FormMain mainForm;

	/// <summary>
	/// Table behind the file list, with five columns created in the constructor: a localized text
	/// column, a DateTime, a second text column, a "Max Rainfall" double, and "data", a compressed
	/// byte array that ReadRainfallValues expands. ExportRadarData reads cells 1 and 4 by position,
	/// so this column order must hold.
	/// </summary>
	private DataTable fileTable;

	private ComboBoxWithDefaultText stationComboBox;

	private Label detailLabel;

	private DateTime RefreshWindowStart;

	private string ProductFileName;

	private bool IsInitialRefresh;

	internal bool IsReady;

	private double LogProductValue;

	private int lastRowIndex;

	private int ScrollMargin;

	private bool IsPendingRefresh;

	private bool IsVelocityVisible;

	private bool isAutoRefreshEnabledForView;

	private int currentRowIndex;

	private bool isDirty;

	/// <summary>
	/// Write time of the radar file at its last reload. A DateTime field starts at
	/// DateTime.MinValue, so an existing file counts as newer on its first check.
	/// </summary>
	private DateTime lastFileWriteTime;

	private TGIS_LayerVector markerLayer;

	private bool IsProjectReady;

	internal string ActiveFilePath;

	private ToolbarDecorator commandHost;

	private StyledToolbar commandBar;

	private NCommand scenarioCommand;

	private NCommand currentCommand;

	private NCommand packCommand;

	internal NCommand MenuCommand;

	private NCommand optionsCommand;

	private NCommand dataCommand;

	private NCommand GridToggleCommand;

	private NCommand exportCommand;

	private NCommand clearCommand;

	internal NGalleryPanel GalleryPanel;

	private NCommand TrackingCommand;

	private Label radarHintLabel;

	internal Panel ColorPanel;

	private NTooltip itemTooltip;

	private Timer hoverTimer;

	/// <summary>
	/// Screen position seen on the previous hoverTimer tick. When two ticks see the same position,
	/// the pointer is treated as resting.
	/// </summary>
	private Point lastMousePosition;

	private bool isCompactView;

	private string lastFileName;

	private string lastSelectedKey;

	private System.ComponentModel.IContainer components;

	private NButton btnSelect;

	private Label lblDateRange;

	private Label lblTracking2;

	private Label lblTracking;

	internal NCheckBox chkComponentVectors;

	internal NCheckBox chkShowVelocity;

	private Label lblStation;

	private NButton btnOptions;

	private NButton btnProperty;

	private Label label18;

	internal ComboBoxWithDefaultText cmbProduct;

	private Label lblProduct;

	private Label lblFiles;

	private StyledToolbar barPlay;

	private NCommand playCommand;

	private NCommand stopCommand;

	internal NCheckBox chkOverLayST;

	internal NCheckBox chkVelocityVector;

	internal ScrollableDataGridView lstFiles;

	internal NUIPanel pnlRadarProject;

	private Timer refreshTimer;

	private Timer refreshTimer2;

	private System.ComponentModel.BackgroundWorker ImportWorker;

	private NCommand prevStepCommand;

	private NCommand nextStepCommand;

	private Label lblRadar;

	private Label lblStationLbl;

	private TimedContextMenu contextMenu;

	/// <summary>
	/// Lower bound for the header width. GetHeaderWidth only raises it, and ResetHeaderWidth puts
	/// it back to 182.
	/// </summary>
	private int minHeaderWidth = 182;

	public DraggableTab Tab
	{

		get
		{
			return tab;
		}

		set
		{
			tab = value;
		}
	}

	static ProjectControl()
	{

		InitializeStrings();
	}

	/// <summary>
	/// Reloads every static label from Localizer2. The tooltip caches are nulled rather than
	/// reloaded, so the new text is only fetched when next needed.
	/// </summary>
	public static void InitializeStrings()
	{

		KeyDefault = Localizer2.GetLocalizedName("192");
		KeyNone = Localizer2.GetLocalizedName("4180");
		KeyReset = Localizer2.GetLocalizedName("8080");
		FileExtension = Localizer2.GetLocalizedName("141");
		FileNameColumn = Localizer2.GetLocalizedName("272");
		DateColumn = Localizer2.GetLocalizedName("273");
		KeyJunctions = Localizer2.GetLocalizedName("274");
		DurationColumn = Localizer2.GetLocalizedName("275");
		KeyStorage = Localizer2.GetLocalizedName("287");
		ExportFileFilter = Localizer2.GetLocalizedName("10807");
		ExportFolderLabel = Localizer2.GetLocalizedName("10808");
		DataFolderPath = Localizer2.GetLocalizedName("1467");
		KeyPatterns = Localizer2.GetLocalizedName("289");
		EndDateLabel = Localizer2.GetLocalizedName("290");
		KeyCalibration = Localizer2.GetLocalizedName("291");
		KeyRainGages = Localizer2.GetLocalizedName("299");
		KeyMapBackdrop = Localizer2.GetLocalizedName("300");
		KeyLegend = Localizer2.GetLocalizedName("5118");
		RadarFolderPath = Localizer2.GetLocalizedName("4113");
		KeySimpleControls = Localizer2.GetLocalizedName("9516");
		KeyAdvanced = Localizer2.GetLocalizedName("9386");
		RadarGridLabel = Localizer2.GetLocalizedName("10809");
		// In English only, the two folder-path labels are title-cased word by word.
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{

			RadarFolderPath = AppHelpers.TitleCaseWords(RadarFolderPath);
			DataFolderPath = AppHelpers.TitleCaseWords(DataFolderPath);
		}
		uncheckedTooltip = null;
		checkedTooltip = null;
	}

	/// <summary>
	/// Lazily loads the unchecked tooltip text and keeps it until InitializeStrings clears it.
	/// </summary>
	private static string GetUncheckedTooltip()
	{

		if (uncheckedTooltip == null)
		{

			uncheckedTooltip = Localizer2.GetLocalizedString("7395");
		}
		return uncheckedTooltip;
	}

	private static string GetCheckedTooltip()
	{

		if (checkedTooltip == null)
		{

			checkedTooltip = Localizer2.GetLocalizedString("7396");
		}
		return checkedTooltip;
	}

	/// <summary>
	/// Adds the same 2-pixel margin that GetHeaderWidth adds to the toolbar's preferred width.
	/// </summary>
	public int GetCommandBarWidth()
	{

		return commandBar.Width + 2;
	}

	internal int GetFileCount()
	{

		return lstFiles.Rows.Count;
	}

	/// <summary>
	/// The order of these steps matters. InitializeComponent must create lblRadar, barPlay and the
	/// timers before they are used. BuildCommandBar must create the commands before
	/// GridToggleCommand is disabled and before ApplyLocalizedText sets their texts. fileTable must
	/// exist before ApplyLocalizedText rewrites its column captions.
	/// </summary>
	public ProjectControl()
	{

		mainForm = AppContext.MainForm;
		InitializeComponent();
		radarHintLabel = new Label();
		// The hint label is placed in the same container as lblRadar.
		lblRadar.Parent.Controls.Add(radarHintLabel);
		TrackingCommand = new NCommand();
		TrackingCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.record24;
		TrackingCommand.Properties.TooltipHeading = false;
		TrackingCommand.Click += new CommandEventHandler(TrackingCommand_Click);
		barPlay.Commands.Add(TrackingCommand);
		// Creates the toolbar commands that the steps below rely on.
		BuildCommandBar();
		GalleryPanel = new NGalleryPanel();
		GalleryPanel.ShadowInfo.Draw = false;
		GalleryPanel.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
		GalleryPanel.SelectionMode = GalleryPanelSelectionMode.None;
		Controls.Add(GalleryPanel);
		GalleryPanel.BringToFront();
		Resize += new EventHandler(ProjectControl_Resize);
		IsProjectReady = false;
		IsProjectReady = true;
		IsReady = true;
		lstFiles.Sorted += new EventHandler(lstFiles_Sorted);
		lstFiles.CellClick += new DataGridViewCellEventHandler(lstFiles_CellClick);
		refreshTimer2.Tick += new EventHandler(refreshTimer2_Tick);
		// Built here, before ApplyLocalizedText, which overwrites the captions of the first three
		// columns.
		fileTable = new DataTable();
		fileTable.Columns.Add(Localizer2.GetLocalizedString("4276"), typeof(string));
		fileTable.Columns.Add(Localizer2.GetLocalizedString("8091"), typeof(DateTime));
		fileTable.Columns.Add(Localizer2.GetLocalizedString("2477"), typeof(string));
		fileTable.Columns.Add("Max Rainfall", typeof(double));
		fileTable.Columns.Add("data", typeof(byte[]));
		InitializeControls();
		GridToggleCommand.Enabled = false;
		GalleryPanel.ItemClick += new NGalleryItemEventHandler(GalleryPanel_ItemClick);
		// Walks the control tree as it stands now. ColorPanel, added below, is not part of this
		// walk.
		HookMouseDown(this);
		ApplyLocalizedText();
		ColorPanel = new Panel();
		Controls.Add(ColorPanel);
		ColorPanel.BringToFront();
		itemTooltip = new NTooltip();
		// The tooltip appears and hides almost at once. The 500 ms hoverTimer controls the actual
		// delay.
		itemTooltip.ShowDelay = 1;
		itemTooltip.HideDelay = 1;
		itemTooltip.HasRounding = false;
		hoverTimer = new Timer();
		hoverTimer.Interval = 500;
		hoverTimer.Tick += new EventHandler(hoverTimer_Tick);
		GalleryPanel.MouseEnter += new EventHandler(GalleryPanel_MouseEnter);
		GalleryPanel.MouseLeave += new EventHandler(GalleryPanel_MouseLeave);
		GalleryPanel.MouseMove += new MouseEventHandler(GalleryPanel_MouseMove);
	}

	/// <summary>
	/// Runs only while no mouse button is held. If the pointer is over a table item whose tooltip
	/// text differs from the one showing, the old tooltip is removed. The timer is then kept
	/// running, so a later tick can show the new text once the pointer rests.
	/// </summary>
	private void GalleryPanel_MouseMove(object sender, MouseEventArgs e)
	{

		if (e.Button == MouseButtons.None)
		{
			if (GetGalleryItemAt(e.X, e.Y, out var tooltipText) == null)
			{
				return;
			}
			if (((NImageAndTextItem)itemTooltip.Content).Text != tooltipText)
			{
				itemTooltip.RemoveTooltip();
			}

			if (!hoverTimer.Enabled)
			{
				hoverTimer.Enabled = true;
			}
		}
	}

	/// <summary>
	/// Hit-tests the gallery and accepts only TableGalleryItem instances; any other item, or empty
	/// space, returns null with a null tooltip text. The template depends on where the pointer
	/// sits. With the table icon shown, and IconBounds.X at 150, x=160 picks the first template and
	/// x=100 picks the second. Either template is filled with the label's Tag and given a sentence
	/// ending.
	/// </summary>
	private TableGalleryItem GetGalleryItemAt(int x, int y, out string tooltipText)
	{

		NGalleryItem nGalleryItem = GalleryPanel.ItemFromPoint(new NPoint(x, y), true);
		TableGalleryItem result = ((!(nGalleryItem is TableGalleryItem item)) ? null : item);
		tooltipText = null;
		if (result == null)
		{
			return result;
		}
		if (result.ShowTableIcon && x > result.IconBounds.X)
		{
			tooltipText = string.Format(Localizer2.GetLocalizedString("8985"), ((NUIFrameworkElement)result.Label).Tag) + AppConstants.SentenceEnd();
		}
		else
		{
			tooltipText = string.Format(Localizer2.GetLocalizedString("8986"), ((NUIFrameworkElement)result.Label).Tag) + AppConstants.SentenceEnd();
		}
		return result;
	}

	private void GalleryPanel_MouseLeave(object sender, EventArgs e)
	{

		hoverTimer.Enabled = false;
	}

	private void GalleryPanel_MouseEnter(object sender, EventArgs e)
	{

		hoverTimer.Enabled = true;
	}

	/// <summary>
	/// Shows a tooltip only after the pointer stays still across two ticks. The first tick records
	/// the position, and a second tick at the same spot sets the text and attaches the tooltip. If
	/// the pointer has moved, a differing tooltip is removed instead. When the text already
	/// matches, nothing changes, so a visible tooltip stays up. Nothing happens while any mouse
	/// button is down.
	/// </summary>
	private void hoverTimer_Tick(object sender, EventArgs e)
	{

		if (Control.MouseButtons != 0)
		{
			return;
		}
		Point mousePosition = Control.MousePosition;
		bool flag = false;
		if (mousePosition.X == lastMousePosition.X && mousePosition.Y == lastMousePosition.Y)
		{
			flag = true;
		}
		lastMousePosition = mousePosition;
		// The saved position stays in screen coordinates for the next comparison. Only the hit
		// test uses gallery client coordinates.
		mousePosition = GalleryPanel.PointToClient(mousePosition);
		TableGalleryItem item = GetGalleryItemAt(mousePosition.X, mousePosition.Y, out var tooltipText);
		if (item == null || string.IsNullOrEmpty(tooltipText))
		{
			itemTooltip.RemoveTooltip();
			return;
		}
		if (((NImageAndTextItem)itemTooltip.Content).Text != tooltipText)
		{
			if (flag)
			{
				((NImageAndTextItem)itemTooltip.Content).Text = tooltipText;
				itemTooltip.SetTooltip(GalleryPanel);
			}
			else
			{
				itemTooltip.RemoveTooltip();
			}
		}
	}

	/// <summary>
	/// Pushes localized text onto every label, checkbox and command. Command tooltips follow one
	/// layout: a bold heading, two line breaks, then the body. Some languages get abbreviated
	/// command texts. For example, in Spanish the text is cut to its first four characters and a
	/// period is added.
	/// </summary>
	internal void ApplyLocalizedText()
	{

		chkComponentVectors.Text = Localizer2.GetLocalizedString("8081");
		chkShowVelocity.Text = Localizer2.GetLocalizedString("8082");
		lblStation.Text = Localizer2.GetLocalizedString("7459");
		btnOptions.Text = Localizer2.GetLocalizedString("215");
		btnProperty.Text = Localizer2.GetLocalizedString("2716");
		label18.Text = Localizer2.GetLocalizedString("8083");
		lblProduct.Text = Localizer2.GetLocalizedString("7345");
		lblFiles.Text = Localizer2.GetLocalizedString("8084");
		playCommand.Properties.Text = Localizer2.GetLocalizedString("2172");
		playCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8085");
		stopCommand.Properties.Text = Localizer2.GetLocalizedString("1201");
		stopCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8086");
		chkOverLayST.Text = Localizer2.GetLocalizedString("8087");
		chkVelocityVector.Text = Localizer2.GetLocalizedString("8088");
		prevStepCommand.Properties.Text = Localizer2.GetLocalizedString("8089");
		nextStepCommand.Properties.Text = Localizer2.GetLocalizedString("8090");
		lblRadar.Text = Localizer2.GetLocalizedString("4534");
		scenarioCommand.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("8093")}</b><br/><br/>" + Localizer2.GetLocalizedString("8094");
		scenarioCommand.Properties.Text = Localizer2.GetLocalizedString("8095");
		currentCommand.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("2555")}</b><br/><br/>" + Localizer2.GetLocalizedString("8096");
		currentCommand.Properties.Text = Localizer2.GetLocalizedString("1163");
		if (Localizer2.GetLanguage() == Localizer2.Languages.Spanish)
		{
			currentCommand.Properties.Text = currentCommand.Properties.Text.Substring(0, 4) + ".";
		}
		packCommand.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("980")}</b><br/><br/>" + Localizer2.GetLocalizedString("8097");
		if (Localizer2.GetLanguage() == Localizer2.Languages.French)
		{
			packCommand.Properties.Text = "Pack";
		}
		else
		{
			packCommand.Properties.Text = Localizer2.GetLocalizedString("8098");
		}
		// The menu tooltip joins three localized strings with no separator added between them.
		MenuCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8099") + Localizer2.GetLocalizedString("8100") + Localizer2.GetLocalizedString("8101");
		MenuCommand.Properties.Text = Localizer2.GetLocalizedString("8102");
		if (Localizer2.GetLanguage() == Localizer2.Languages.French)
		{
			MenuCommand.Properties.Text = MenuCommand.Properties.Text.Substring(0, 3) + ".";
		}
		else if (Localizer2.GetLanguage() == Localizer2.Languages.Spanish)
		{
			MenuCommand.Properties.Text = MenuCommand.Properties.Text.Substring(0, 4) + ".";
		}
		optionsCommand.Properties.Text = Localizer2.GetLocalizedString("215");
		optionsCommand.Properties.TooltipText = $"<b>{optionsCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("2096");
		dataCommand.Properties.Text = Localizer2.GetLocalizedString("8226");
		dataCommand.Properties.TooltipText = $"<b>{dataCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("6379");
		GridToggleCommand.Properties.Text = Localizer2.GetLocalizedString("8352");
		// Rebuilds the toggle tooltip for the current checked state, so it uses the freshly
		// localized command text.
		UpdateToggleTooltip(GridToggleCommand.Checked);
		prevStepCommand.Properties.Text = Localizer2.GetLocalizedString("8089");
		nextStepCommand.Properties.Text = Localizer2.GetLocalizedString("8090");
		exportCommand.Properties.Text = Localizer2.GetLocalizedString("8103");
		clearCommand.Properties.Text = Localizer2.GetLocalizedString("6106");
		TrackingCommand.Properties.Text = Localizer2.GetLocalizedString("2218");
		TrackingCommand.Properties.TooltipText = $"<b>{TrackingCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("2219");
		fileTable.Columns[0].Caption = Localizer2.GetLocalizedString("4276");
		fileTable.Columns[1].Caption = Localizer2.GetLocalizedString("8091");
		fileTable.Columns[2].Caption = Localizer2.GetLocalizedString("2477");
		// The files label ends with the current row count, for example the localized prefix
		// followed by " 12".
		lblFiles.Text = Localizer2.GetLocalizedString("8084") + " " + lstFiles.Rows.Count;
		// Header texts are copied only when the grid has at least two columns.
		if (lstFiles.Columns.Count > 1)
		{
			lstFiles.Columns[0].HeaderText = fileTable.Columns[0].Caption;
			lstFiles.Columns[1].HeaderText = fileTable.Columns[1].Caption;
		}
		// For Chinese, each command bar tooltip is passed through TaskDialog.ConvertText after all
		// texts are set.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			for (int i = 0; i < commandBar.Commands.Count; i++)
			{
				commandBar.Commands[i].Properties.TooltipText = TaskDialog.ConvertText(commandBar.Commands[i].Properties.TooltipText);
			}
		}
		// New texts can change the toolbar width, so the width floor is reset and GetHeaderWidth
		// measures again.
		ResetHeaderWidth();
		AppHelpers.ResizeCheckAndRadioButtons(pnlRadarProject);
	}

	/// <summary>
	/// Sets the command's Checked state as well as its tooltip, so callers use this helper to
	/// change both together.
	/// </summary>
	private void UpdateToggleTooltip(bool isChecked)
	{

		if (isChecked)
		{
			GridToggleCommand.Checked = true;
			GridToggleCommand.Properties.TooltipText = $"<b>{GridToggleCommand.Properties.Text}</b><br/><br/>" + GetCheckedTooltip();
		}
		else
		{
			GridToggleCommand.Checked = false;
			GridToggleCommand.Properties.TooltipText = $"<b>{GridToggleCommand.Properties.Text}</b><br/><br/>" + GetUncheckedTooltip();
		}
	}

	private void ResetHeaderWidth()
	{

		minHeaderWidth = 182;
	}

	/// <summary>
	/// Returns 208 until the command bar exists. After that it returns the larger of the stored
	/// floor and the preferred toolbar width plus 2, and stores the result. For example, a
	/// preferred width of 200 gives 202, which becomes the floor. A later width of 150 gives 152,
	/// but 202 is still returned.
	/// </summary>
	internal int GetHeaderWidth()
	{

		int num = 208;
		if (commandBar != null)
		{
			int num2 = commandBar.PreferredSize.Width + 2;
			if (num2 > minHeaderWidth)
			{
				minHeaderWidth = num2;
			}
			num = minHeaderWidth;
		}
		return num;
	}

	/// <summary>
	/// Recursively attaches FocusOnClick to the control and all of its descendants. A click
	/// anywhere inside then moves focus into this control.
	/// </summary>
	private void HookMouseDown(Control control)
	{

		if (control != null)
		{
			control.MouseDown += FocusOnClick;
			for (int i = 0; i < control.Controls.Count; i++)
			{
				HookMouseDown(control.Controls[i]);
			}
		}
	}

	/// <summary>
	/// Treats the connection string as a file path. It acts only when the file's write time has
	/// moved past the last one seen. The window length is 3 hours by default, or 24 or 48 by
	/// refresh type. The window runs from the product file's latest date minus that many hours to
	/// one day after that date. For example, a 10:00 maximum with Hour24 gives 10:00 the day before
	/// to 10:00 the day after.
	/// </summary>
	private void RefreshRadarFile()
	{

		if (File.Exists(mainForm.RadarData.ConnectionString))
		{
			FileInfo fileInfo = new FileInfo(mainForm.RadarData.ConnectionString);
			if (fileInfo.LastWriteTime > lastFileWriteTime)
			{
				lastFileWriteTime = fileInfo.LastWriteTime;
				int num = 3;
				if (mainForm.RadarData.RefreshType == FormDatePicker.TRefresh.Hour24)
				{
					num = 24;
				}
				else if (mainForm.RadarData.RefreshType == FormDatePicker.TRefresh.Hour48)
				{
					num = 48;
				}
				if (mainForm.RadarData.TryGetProductFile(out var productIndex, out var fileName))
				{
					DateTime dateTime = mainForm.RadarData.ReadMaxDate(fileName);
					DateTime dateTime2 = dateTime.AddHours(-num);
					dateTime = dateTime.AddDays(1.0);
					// The table and radar layer are reloaded only when a window bound actually
					// changed.
					if (!(dateTime2 == mainForm.RadarData.StartDate) || !(dateTime == mainForm.RadarData.EndDate))
					{
						mainForm.RadarData.StartDate = dateTime2;
						mainForm.RadarData.EndDate = dateTime;
						FillFileTable(mainForm.RadarData.LoadTableForRange(dateTime2, dateTime, fileName), false);
						mainForm.RadarData.RefreshRadarLayer();
					}
				}
			}
		}
	}

	private void FocusOnClick(object sender, MouseEventArgs e)
	{

		if (!ContainsFocus)
		{
			Focus();
		}
	}

	/// <summary>
	/// Reports busy only when all three hold at once: a shape file is present, refreshTimer2 is
	/// running, and ImportWorker is busy. The hand-icon message is shown only on request.
	/// </summary>
	internal bool IsBusyWithRadarLoad(bool showMessage)
	{

		if (mainForm.RadarData.HasShapeFile() && refreshTimer2.Enabled && ImportWorker.IsBusy)
		{
			if (showMessage)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8092"), MessageBoxIcon.Hand);
			}
			return true;
		}
		return false;
	}

	internal bool IsPlaybackActive()
	{

		return IsVelocityVisible;
	}

	private void ProjectControl_Resize(object sender, EventArgs e)
	{

		LayoutChildPanels();
	}

	/// <summary>
	/// Uses the client height left below the command bar. The panel and gallery are moved only when
	/// more than 10 pixels remain. They share that area, with small offsets so their borders
	/// overlap the edges. Host layout and the color panel are then updated whether or not the
	/// panels moved.
	/// </summary>
	private void LayoutChildPanels()
	{

		int height = commandBar.Height;
		int num = base.ClientSize.Height - height;
		if (num > 10)
		{
			pnlRadarProject.Location = new Point(0, height);
			pnlRadarProject.Size = new Size(base.ClientSize.Width + 2, num);
			GalleryPanel.Location = new Point(-1, height);
			GalleryPanel.Size = new Size(base.ClientSize.Width + 1, num);
		}
		SyncHostLayout();
		RefreshRadarPanel();
	}

	/// <summary>
	/// When the engine section is Value2, the color panel sits at the bottom of the left panel
	/// through LayoutRadarPanel. Otherwise it starts just below the gallery's rows and fills the
	/// rest of the left panel's height.
	/// </summary>
	public void RefreshRadarPanel()
	{

		ReportSection section = mainForm.GetEngine();
		int x = 0;
		int num = mainForm.LeftPanelWidth();
		if (section == ReportSection.Value2)
		{
			LayoutRadarPanel();
		}
		else
		{
			int num2 = mainForm.ProjectCtrl.GetGalleryMinBottom();
			ColorPanel.Location = new Point(x, mainForm.ProjectCtrl.Location.Y + num2);
			ColorPanel.Size = new Size(num, mainForm.pnlLeft.ClientSize.Height + 1 - num2);
		}
		ColorPanel.Refresh();
		mainForm.UpdateToolbarPosition();
	}

	/// <summary>
	/// Estimates the height the radar controls need. It starts from the file list's top, adds 258
	/// pixels for the list (188 when the main form is under 800 pixels tall), then the button, a
	/// 6-pixel gap and the toolbar host. For example, 100 + 258 + 23 + 6 + 30 = 417. Radar type 0
	/// adds the station combo and three checkbox rows.
	/// </summary>
	private int CalculateContentHeight()
	{

		int num = ((!(mainForm.Height < 800)) ? 258 : 188);
		int num2 = lstFiles.Location.Y + num + btnProperty.Height + 6 + commandHost.Height;
		if ((int)mainForm.RadarData.RadarType == 0)
		{
			num2 += stationComboBox.Height + 6 + (chkOverLayST.Height + 6) * 3;
		}
		return num2;
	}

	/// <summary>
	/// The color panel collapses to zero height when it has no children. Otherwise it takes half
	/// the left panel, or all the space the content leaves when the content needs more than half.
	/// For example, with a 1000-pixel panel, content of 417 gives 500 and content of 600 gives 400.
	/// The project panel is then sized to end one pixel inside the color panel.
	/// </summary>
	private void LayoutRadarPanel()
	{

		int num;
		if (ColorPanel.Controls.Count == 0)
		{
			num = 0;
		}
		else
		{
			int num2 = mainForm.pnlLeft.ClientSize.Height / 2;
			int num3 = CalculateContentHeight();
			num = ((num3 <= num2) ? num2 : (mainForm.pnlLeft.ClientSize.Height - num3));
		}
		ColorPanel.Location = new Point(0, mainForm.pnlLeft.ClientSize.Height + 1 - num);
		ColorPanel.Size = new Size(mainForm.LeftPanelWidth(), num);
		pnlRadarProject.Height = ColorPanel.Location.Y - pnlRadarProject.Location.Y + 1;
	}

	/// <summary>
	/// The gallery bottom assuming a fixed 15 rows (16 when the main form is 900 pixels or taller),
	/// plus 5 pixels, measured from the toolbar host's bottom edge.
	/// </summary>
	internal int GetGalleryContentBottom()
	{

		int num = commandHost.Location.Y + commandHost.Height;
		if (mainForm != null)
		{
			int num2;
			if (mainForm.Height < 900)
			{
				num2 = 15;
			}
			else
			{
				num2 = 16;
			}
			num = num + num2 * GalleryPanel.ItemSize.Height + 5;
		}
		return num;
	}

	/// <summary>
	/// Reserves at least three gallery rows. For example, a host bottom of 40, one item and a row
	/// height of 20 give 40 + 3 × 20 + 1 = 101.
	/// </summary>
	internal int GetGalleryMinBottom()
	{

		int num = commandHost.Location.Y + commandHost.Height;
		int num2 = GalleryPanel.Items.Count;
		if (num2 < 3)
		{
			num2 = 3;
		}
		return num + num2 * GalleryPanel.ItemSize.Height + 1;
	}

	/// <summary>
	/// Alternate mode selects the large command set, and every other mode selects the small one. A
	/// full relayout follows because the toolbar height can change.
	/// </summary>
	internal void ApplyPanelMode(FormMain.ExportMode mode)
	{

		switch (mode)
		{
			default:
				ApplySmallCommandSet();
				break;
			case FormMain.ExportMode.Alternate:
				ApplyLargeCommandSet();
				break;
		}
		LayoutChildPanels();
		Refresh();
	}

	/// <summary>
	/// Creates the top-docked toolbar host and the toolbar, then creates each command and wires its
	/// click handler. ApplySmallCommandSet, called at the end, decides which commands are placed on
	/// the toolbar.
	/// </summary>
	private void BuildCommandBar()
	{

		var decorator = new ToolbarDecorator();
		decorator.SetRowCount(1);
		decorator.Dock = DockStyle.Top;
		commandHost = decorator;
		commandHost.StrokeInfo.Draw = false;
		Controls.Add(commandHost);
		Controls.SetChildIndex(commandHost, 0);
		commandBar = new StyledToolbar();
		commandHost.Controls.Add(commandBar);
		scenarioCommand = new NCommand();
		scenarioCommand.Properties.TooltipHeading = false;
		scenarioCommand.Click += new CommandEventHandler(scenarioCommand_Click);
		currentCommand = new NCommand();
		currentCommand.Properties.TooltipHeading = false;
		currentCommand.Click += new CommandEventHandler(currentCommand_Click);
		packCommand = new NCommand();
		packCommand.Properties.TooltipHeading = false;
		packCommand.Click += new CommandEventHandler(packCommand_Click);
		dataCommand = new NCommand();
		dataCommand.Properties.TooltipHeading = false;
		dataCommand.Click += new CommandEventHandler(dataCommand_Click);
		GridToggleCommand = new NCommand();
		GridToggleCommand.Properties.TooltipHeading = false;
		GridToggleCommand.Click += new CommandEventHandler(GridToggleCommand_Click);
		optionsCommand = new NCommand();
		optionsCommand.Properties.TooltipHeading = false;
		optionsCommand.Click += new CommandEventHandler(optionsCommand_Click);
		btnOptions.Visible = false;
		btnSelect.Visible = false;
		MenuCommand = new NCommand();
		MenuCommand.Properties.ShowArrowStyle = ShowArrowStyle.Always;
		MenuCommand.Properties.TooltipHeading = false;
		MenuCommand.Click += new CommandEventHandler(MenuCommand_Click);
		commandBar.ImageTextRelation = Nevron.UI.ImageTextRelation.ImageBeforeText;
		commandBar.Location = new Point(0, 0);
		commandBar.BackgroundType = BackgroundType.Gradient;
		commandBar.HasGripper = false;
		ApplySmallCommandSet();
	}

	private void optionsCommand_Click(object sender, CommandEventArgs e)
	{

		ShowOptions();
	}

	private void dataCommand_Click(object sender, CommandEventArgs e)
	{

		PickDateRange();
	}

	private void packCommand_Click(object sender, CommandEventArgs e)
	{

		mainForm.ShowPackageProjectDialog();
		mainForm.RefreshCurrentView();
	}

	/// <summary>
	/// Ignores clicks while the command is disabled.
	/// </summary>
	private void scenarioCommand_Click(object sender, CommandEventArgs e)
	{

		if (scenarioCommand.Enabled)
		{
			ShowScenarioPopup();
		}
	}

	/// <summary>
	/// Does nothing unless the GIS table is editable and MyPopup.CanActivate allows it. With no
	/// scenarios loaded, it refreshes the current view instead. Otherwise it hosts a
	/// ScenarioManager in a popup aligned under the scenario command. It records the click time,
	/// disposes the manager and popup once Display returns, and refreshes the backstage view. Any
	/// exception is reported through the error dialog.
	/// </summary>
	private void ShowScenarioPopup()
	{

		try
		{
			if (!mainForm.GIStable.IsEditable())
			{
				return;
			}
			if (mainForm.Scenarios == null)
			{
				mainForm.RefreshCurrentView();
				return;
			}
			if (!MyPopup.CanActivate())
			{
				return;
			}
			NPopup nPopup = mainForm.CreatePopup(this);
			ScenarioManager scenarioManager = new ScenarioManager
			{
				popup = nPopup
			};
			scenarioManager.RefreshList();
			nPopup.PlacementTarget = commandBar;
			nPopup.PlacementInfo.Offset = new NPoint(scenarioCommand.VisualState.Bounds.X - 3, -2);
			nPopup.HostedControl = scenarioManager;
			nPopup.Size = new NSize(scenarioManager.Size.Width, scenarioManager.Size.Height);
			nPopup.AcceptKey = Keys.None;
			nPopup.Displayed += OnPopupOpened;
			nPopup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			scenarioManager.Dispose();
			scenarioManager = null;
			nPopup.Dispose();
			nPopup = null;
			mainForm.BackstageView.RefreshOnUiThread();
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Runs only for grid radar with grid type setting 0. An empty file list produces a message
	/// instead. Each row's date (cell 1) and compressed values (cell 4) are saved as one grid.
	/// </summary>
	internal void ExportRadarData()
	{

		try
		{
			if (mainForm.RadarData.RadarType != RadarDataManager.TRadarType.Grid || (int)mainForm.RadarData.GridTypeSetting != 0)
			{
				return;
			}
			if (lstFiles.Rows.Count == 0)
			{
				string text = "No radar file found in the file list.\r\n\r\nPlease set date range before continuing.";
				FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
				return;
			}
			string text2 = Localizer2.GetLocalizedString("3290");
			text2 = string.Format(text2, cmbProduct.Text);
			mainForm.ShowRadarProgress(text2, lstFiles.Rows.Count);
			// Progress is updated about every 1% of rows. The counter resets after passing Count /
			// 100, so 250 rows give a step of 2 and an update every third row. Fewer than 100 rows
			// give a step of 0 and an update on every row. Application.DoEvents lets the form
			// repaint between updates.
			int num = lstFiles.Rows.Count / 100;
			int num2 = 0;
			for (int i = 0; i < lstFiles.Rows.Count; i++)
			{
				DateTime oldestRadarTime = (DateTime)lstFiles.Rows[i].Cells[1].Value;
				float[] grid = ReadRainfallValues(lstFiles.Rows[i].Cells[4].Value);
				GridHelper.SaveGrid(oldestRadarTime, grid);
				num2++;
				if (num2 > num)
				{
					num2 = 0;
					mainForm.SetRadarProgressValue(i + 1);
					Application.DoEvents();
				}
			}
			mainForm.HideRadarProgress();
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Decompresses the stored bytes, then reinterprets them as 4-byte floats without converting
	/// values. For example, 400 decompressed bytes become 100 floats.
	/// </summary>
	private float[] ReadRainfallValues(object value)
	{

		byte[] array = (byte[])value;
		array = RadarRainfall.DecompressBytes(array);
		float[] array2 = new float[array.Length / 4];
		Buffer.BlockCopy(array, 0, array2, 0, array.Length);
		return array2;
	}
}
