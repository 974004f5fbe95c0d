/*
 * Shows the project's documentation entries (PoiEntry items from formMain.GetPOIs()) as a grid on
 * the left, a preview of the selected entry on the right, and an edit or read-only details panel
 * underneath. ApplyFilter and FilterByEntity choose the entries, and PopulateGrid binds them to
 * the grid through a fresh DataTable. ReadSelection then copies the selected rows into
 * selectedPois and snapshots their shown values into the original* fields. A grid selection change
 * runs HandleSelectionChanged, which first offers to save edits made to the previous selection and
 * then calls ShowDetails; ShowDetails picks one preview view and awaits an off-thread file check
 * before ShowPreview. SaveChanges writes only the fields that differ from the snapshot to every
 * selected entry, and suppressSelectionChanged mutes the grid event while code rebuilds or
 * reselects rows; dropped files, links, HTML and text become new entries, and SaveLayout stores
 * the widths the constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;

/// <summary>
/// Popup control holding the documentation grid, the preview area and the details panels; all state
/// lives in instance fields except the two lazily built caches of localized text.
/// </summary>
public class POIControl : MyPopup
{
	/// <summary>
	/// Lazily built header texts for the five grid columns; ResetStatics sets this back to null so
	/// the next ColumnHeaders call reads them again through Localizer2.
	/// </summary>
	private static string[] columnHeaders;

	/// <summary>
	/// Column positions in the grid and in each row array that FillRow builds: 0 holds the PoiEntry
	/// itself, 1 its extension, 2 its date, 3 its link text, and 4 stays hidden and unfilled.
	/// </summary>
	private const int ColumnItem = 0;

	private const int ColumnType = 1;

	private const int ColumnLink = 3;

	private const int ColumnDate = 2;

	private const int ColumnHidden = 4;

	/// <summary>
	/// Section name under which the frame and column widths are stored; the constructor and
	/// SaveLayout spell it out as the same literal.
	/// </summary>
	public const string SettingsSection = "Documentation";

	private const string FrameWidthKey = "Frame Width";

	private const string ColumnsKey = "Documentation\\Columns";

	/// <summary>
	/// Cached localized text shown when more than one entry is selected; MultipleSelectionText
	/// builds it on first use.
	/// </summary>
	private static string multipleSelectionText;

	private FormMain formMain;

	private SelectionFilter selectionFilter;

	/// <summary>
	/// Set by ShowPreview once an .rtf file is loaded into txtRTF and cleared by ShowDetails;
	/// PromptSaveRtf offers saving only while this is true and rtfFilePath is set.
	/// </summary>
	private bool rtfLoaded;

	private string rtfFilePath;

	/// <summary>
	/// Entries behind the selected grid rows, refilled in place by ReadSelection. Commands, saving
	/// and the preview all read this list rather than the grid, so it must be refreshed after the
	/// grid selection changes.
	/// </summary>
	private List<PoiEntry> selectedPois;

	/// <summary>
	/// Snapshot of the values shown in the edit panel, taken by ShowEditDetails or
	/// ShowReadOnlyDetails. HasUnsavedChanges compares the boxes against it, and SaveChanges
	/// updates it after writing, so a second save with no new edits writes nothing.
	/// </summary>
	private string originalName;

	private string originalComments;

	private string originalEntity;

	private DateTime originalDate;

	/// <summary>
	/// Tag names of the snapshot. Only the keys matter, and for a multi-selection it stays empty
	/// unless every entry has the same key set.
	/// </summary>
	private Dictionary<string, int> originalTags;

	private DataGridViewCellStyle headerStyle;

	/// <summary>
	/// Raised by grid_SelectionChanged just before HandleSelectionChanged and lowered in that
	/// method's finally block; the unsaved-changes prompt appears only while it is set.
	/// </summary>
	private bool selectionChangedByUser;

	/// <summary>
	/// While true, grid_SelectionChanged ignores the grid's event. PopulateGrid, ReselectPois and
	/// the failed-save paths raise it so that selections made by code do not rerun the details or
	/// the prompts.
	/// </summary>
	private bool suppressSelectionChanged;

	/// <summary>
	/// Right-click menu over the grid; grid_MouseUp sets each command's Enabled state from the
	/// current selection before showing it.
	/// </summary>
	private TimedContextMenu contextMenu;

	private NCommand copyCommand;

	private NCommand selectAllCommand;

	/// <summary>
	/// Menu version of the add-layers action; addLayersCommand is a link-style twin shown in
	/// barFix, and both share addLayersCommand_Click.
	/// </summary>
	private NCommand addLayersMenuCommand;

	/// <summary>
	/// Menu version of the graph action; graphCommand is its link-style twin for barFix, and both
	/// run graphCommand_Click.
	/// </summary>
	private NCommand graphMenuCommand;

	private NCommand openFolderCommand;

	private NCommand addLayersCommand;

	private NCommand graphCommand;

	/// <summary>
	/// Table the grid is bound to; PopulateGrid disposes it and builds a new one on every refill.
	/// </summary>
	private DataTable gridTable;

	/// <summary>
	/// Left panel width read from settings in the constructor. It is 352 when no value is stored
	/// and is clamped so the right side keeps at least 100 pixels.
	/// </summary>
	private int frameWidth;

	/// <summary>
	/// Link offered in barFix in place of loading an image larger than 10 MB; its Tag holds the
	/// image path that loadImageCommand_Click loads.
	/// </summary>
	private NCommand loadImageCommand;

	/// <summary>
	/// When true, ApplyFilter returns at once without rebuilding the grid.
	/// </summary>
	public bool suspendRefresh;

	private IContainer components;

	internal NUIPanel pnlLeft;

	private NSplitter splitter;

	private RichTextBox txtRTF;

	private WebBrowser webPOI;

	private Label lblNoImg;

	private ScrollableDataGridView grid;

	private Label lblName;

	private Label lblComments;

	private Label lblLinkto;

	private Label lblTags;

	private Label lblDate2;

	private CaptionTextBox txtComments;

	private CaptionTextBox txtTags;

	private CaptionTextBox txtName;

	private NButton btnSave;

	private Label lblFilename;

	private CaptionTextBox txtEntity;

	private Label lblMultiple1;

	private NButton btnTag;

	private NUIPanel pnlRight;

	private NUIPanel pnlNonEdit;

	private NUIPanel pnlEdit;

	private Label lblLinkto2;

	private Label lblComments2;

	private Label lblName2;

	private DropButtonDateTimePicker datReceived;

	private Label lblDate;

	/// <summary>
	/// Small toolbar inside the preview area that holds one command at a time: fixCommand,
	/// addLayersCommand, graphCommand or loadImageCommand. Each is swapped in by clearing the
	/// command list first.
	/// </summary>
	private StyledToolbar barFix;

	private NCommand fixCommand;

	private SideSplitter mySplitter;

	/// <summary>
	/// Shown in place of the edit and read-only panels when nothing is selected; LayoutPanels gives
	/// it the edit panel's location and size.
	/// </summary>
	private NUIPanel pnlEmpty;

	private ImageViewer picBox;

	/// <summary>
	/// Starts both localized-text caches empty so they are built on first use.
	/// </summary>
	static POIControl()
	{
		ResetStatics();
	}

	/// <summary>
	/// Drops both cached localized texts; the next ColumnHeaders or MultipleSelectionText call
	/// builds them again.
	/// </summary>
	public static void ResetStatics()
	{
		columnHeaders = null;
		multipleSelectionText = null;
	}

	/// <summary>
	/// Returns the cached five header texts, building them on the first call. The length of this
	/// array fixes how many columns the constructor, PopulateGrid and the width settings deal with.
	/// </summary>
	private static string[] ColumnHeaders()
	{
		if (columnHeaders == null)
		{
			columnHeaders = new string[5]
			{
				Localizer2.GetLocalizedString("119"),
				Localizer2.GetLocalizedString("1158"),
				Localizer2.GetLocalizedString("8048"),
				Localizer2.GetLocalizedString("8049"),
				Localizer2.GetLocalizedString("8050")
			};
		}
		return columnHeaders;
	}

	private static string MultipleSelectionText()
	{
		if (multipleSelectionText == null)
		{
			multipleSelectionText = Localizer2.GetLocalizedString("8051");
		}
		return multipleSelectionText;
	}

	public SelectionFilter GetSelectionFilter()
	{
		return selectionFilter;
	}

	public void SetSelectionFilter(SelectionFilter value)
	{
		selectionFilter = value;
	}

	public POIControl()
	{
		// Stored width of the left panel, or 352 when no value exists under the "Documentation"
		// section.
		frameWidth = AppHelpers.ReadRegistryInt(null, "Documentation", "Frame Width", 352);
		// Default column widths. Each is replaced by the value stored under that column's index in
		// "Documentation\Columns", the same keys SaveLayout writes.
		int[] widths = new int[ColumnHeaders().Length];
		widths[0] = 266;
		widths[1] = 66;
		widths[2] = 99;
		widths[3] = 99;
		widths[4] = 199;
		for (int i = 0; i < widths.Length; i++)
		{
			widths[i] = AppHelpers.ReadRegistryInt(null, "Documentation\\Columns", i.ToString(), widths[i]);
		}
		// Every later line touches child controls, so InitializeComponent_1 must run before them.
		formMain = AppContext.MainForm;
		originalTags = new Dictionary<string, int>();
		InitializeComponent_1();
		HideTitleBar();
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		splitter.BackColor = NUIManager.Palette.Control;
		pnlRight.FillInfo.Draw = true;
		pnlRight.FillInfo.FillStyle = FillStyle.Solid;
		// All four preview views start hidden; ShowDetails and ShowPreview switch on the one an
		// entry needs.
		webPOI.Location = new Point(12, 12);
		picBox.Dock = DockStyle.Fill;
		picBox.UseGradientBackground = false;
		txtRTF.Location = webPOI.Location;
		webPOI.Visible = false;
		picBox.Visible = false;
		txtRTF.Visible = false;
		lblNoImg.Visible = false;
		lblNoImg.BackColor = Color.Transparent;
		lblNoImg.TextAlign = ContentAlignment.TopCenter;
		grid.AllowUserToResizeRows = false;
		// ShowEditDetails clamps each date into MinDate and MaxDate before assigning it, so
		// lowering MinDate here widens the range of dates shown unchanged.
		datReceived.MinDate = default(DateTime);
		// These starting columns only carry widths and header texts until the first PopulateGrid,
		// which clears them and binds the grid to its DataTable.
		for (int j = 0; j < ColumnHeaders().Length; j++)
		{
			string name = "col" + j;
			grid.Columns.Add(name, ColumnHeaders()[j]);
		}
		for (int k = 0; k < grid.Columns.Count; k++)
		{
			grid.Columns[k].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			grid.Columns[k].Width = widths[k];
		}
		AppHelpers.StyleGridWithHeader(grid, 32);
		grid.RowHeadersVisible = false;
		grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		grid.ScrollBars = ScrollBars.Both;
		grid.MultiSelect = true;
		grid.Width = pnlLeft.Width;
		grid.AllowUserToResizeRows = false;
		grid.Dock = DockStyle.None;
		grid.Location = new Point(-1, -1);
		GISTable.SetControlDoubleBuffered(grid, true);
		grid.Columns[4].Visible = false;
		// Keeps at least 100 pixels for the right side; with a client width of 1019, a stored
		// width of 1000 becomes 919.
		int maxWidth = ClientSize.Width - 100;
		if (frameWidth > maxWidth)
		{
			frameWidth = maxWidth;
		}
		pnlLeft.Width = frameWidth;
		picBox.Dock = DockStyle.Fill;
		webPOI.Dock = DockStyle.Fill;
		txtRTF.Dock = DockStyle.Fill;
		// Reading Handle creates the native window of the rich text box if it does not exist yet,
		// so the margins can be applied now.
		NativeMethods.SetEditMargins(6, 6, txtRTF.Handle);
		selectedPois = new List<PoiEntry>();
		pnlLeft.FillInfo.FillStyle = FillStyle.Solid;
		pnlRight.FillInfo.FillStyle = FillStyle.Solid;
		lblDate2.BringToFront();
		// Handlers are attached only after the grid and the views are set up, so the setup above
		// does not run them.
		Resize += POIControl_Resize;
		grid.SelectionChanged += grid_SelectionChanged;
		grid.CellDoubleClick += grid_CellDoubleClick;
		picBox.MouseDoubleClick += picBox_MouseDoubleClick;
		pnlLeft.Resize += pnlLeft_Resize;
		btnTag.Click += btnTag_Click;
		lblNoImg.DoubleClick += lblNoImg_DoubleClick;
		btnSave.Renderer = new ButtonThemeRenderer(btnSave);
		btnSave.Click += btnSave_Click;
		grid.DragEnter += grid_DragEnter;
		grid.DragDrop += grid_DragDrop;
		grid.AllowDrop = true;
		grid.TabStop = false;
		barFix.Visible = false;
		loadImageCommand = new NCommand();
		loadImageCommand.Properties.Style = CommandStyle.Link;
		loadImageCommand.Click += loadImageCommand_Click;
		// Text boxes start just right of the widest of the three left labels. With the starting
		// label widths 38, 59 and 42 and lblLinkto at x 6, they start at 59 + 6 + 6 = 71. lblTags
		// then goes to 71 + 139 + 6 = 216, and txtTags to 216 + 34 + 6 = 256.
		int labelWidth = lblName.Width;
		if (lblComments.Width > labelWidth)
		{
			labelWidth = lblComments.Width;
		}
		if (lblLinkto.Width > labelWidth)
		{
			labelWidth = lblLinkto.Width;
		}
		labelWidth = labelWidth + lblLinkto.Location.X + 6;
		txtName.Location = new Point(labelWidth, txtName.Location.Y);
		txtComments.Location = new Point(labelWidth, txtComments.Location.Y);
		lblMultiple1.Location = new Point(labelWidth, lblMultiple1.Location.Y);
		txtEntity.Location = new Point(labelWidth, txtEntity.Location.Y);
		labelWidth = labelWidth + txtEntity.Width + 6;
		lblTags.Location = new Point(labelWidth, lblTags.Location.Y);
		labelWidth = labelWidth + lblTags.Width + 6;
		txtTags.Location = new Point(labelWidth, txtTags.Location.Y);
		fixCommand.Click += fixCommand_Click;
		barFix.BackgroundType = BackgroundType.Solid;
		contextMenu = new TimedContextMenu();
		copyCommand = new NCommand();
		copyCommand.Click += copyCommand_Click;
		selectAllCommand = new NCommand();
		selectAllCommand.Click += selectAllCommand_Click;
		addLayersMenuCommand = new NCommand();
		addLayersMenuCommand.Properties.BeginGroup = true;
		addLayersMenuCommand.Click += addLayersCommand_Click;
		graphMenuCommand = new NCommand();
		graphMenuCommand.Click += graphCommand_Click;
		openFolderCommand = new NCommand();
		openFolderCommand.Properties.BeginGroup = true;
		openFolderCommand.Click += openFolderCommand_Click;
		// BeginGroup on the add-layers and open-folder items starts a new group in the menu,
		// splitting it into copy/select, layer/graph and folder sections.
		contextMenu.Commands.AddRange(new NCommand[5]
		{
			copyCommand,
			selectAllCommand,
			addLayersMenuCommand,
			graphMenuCommand,
			openFolderCommand
		});
		// Link-style twins of the menu commands, shown alone in barFix under the preview.
		addLayersCommand = new NCommand();
		addLayersCommand.Properties.Style = CommandStyle.Link;
		addLayersCommand.Click += addLayersCommand_Click;
		graphCommand = new NCommand();
		graphCommand.Properties.Style = CommandStyle.Link;
		graphCommand.Click += graphCommand_Click;
		grid.MouseUp += grid_MouseUp;
		// Must come after every command above is created, since RefreshLabels sets their texts.
		RefreshLabels();
		lblNoImg.BringToFront();
		barFix.BringToFront();
		grid.MouseEnter += grid_MouseEnter;
		picBox.MouseEnter += picBox_MouseEnter;
		// Narrows the splitter to 2 pixels; MinSize 258 is also the minimum that
		// UpdateColumnHeaders pads the visible grid columns up to.
		splitter.MinimumSize = new Size(2, splitter.MinimumSize.Height);
		splitter.Size = new Size(2, splitter.Size.Height);
		splitter.MinSize = 258;
		pnlEdit.FillInfo.FillStyle = FillStyle.Solid;
		pnlNonEdit.FillInfo.FillStyle = FillStyle.Solid;
		pnlEmpty.FillInfo.FillStyle = FillStyle.Solid;
		pnlRight.FillInfo.FillStyle = FillStyle.Solid;
		pnlEdit.FillInfo.Draw = true;
		pnlNonEdit.FillInfo.Draw = true;
		pnlEmpty.FillInfo.Draw = true;
		pnlLeft.FillInfo.FillStyle = FillStyle.Solid;
		pnlLeft.FillInfo.Draw = true;
	}

	/// <summary>
	/// Applies localized text to every label, button and command, then moves the text boxes right
	/// when a translated label has grown past their left edge.
	/// </summary>
	internal void RefreshLabels()
	{
		lblDate2.Text = Localizer2.GetLocalizedString("8052");
		lblFilename.Text = Localizer2.GetLocalizedString("509") + AppConstants.ColonSeparator();
		lblName2.Text = Localizer2.GetLocalizedString("22");
		lblComments2.Text = Localizer2.GetLocalizedString("240") + AppConstants.ColonSeparator();
		lblLinkto2.Text = Localizer2.GetLocalizedString("8054");
		lblComments.Text = lblComments2.Text;
		lblName.Text = Localizer2.GetLocalizedString("22");
		lblDate.Text = Localizer2.GetLocalizedString("8055");
		lblLinkto.Text = Localizer2.GetLocalizedString("8054");
		lblTags.Text = Localizer2.GetLocalizedString("8338") + AppConstants.ColonSeparator();
		lblMultiple1.Text = Localizer2.GetLocalizedString("8055");
		btnSave.Text = Localizer2.GetLocalizedString("1163");
		fixCommand.Properties.Text = Localizer2.GetLocalizedString("8057");
		lblNoImg.Text = Localizer2.GetLocalizedString("8036");
		UpdateColumnHeaders();
		fixCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8058");
		copyCommand.Properties.Text = Localizer2.GetLocalizedString("451");
		selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("13");
		addLayersMenuCommand.Properties.Text = Localizer2.GetLocalizedString("8059");
		graphMenuCommand.Properties.Text = Localizer2.GetLocalizedString("8060");
		addLayersCommand.Properties.Text = addLayersMenuCommand.Properties.Text;
		addLayersCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8061");
		graphCommand.Properties.Text = graphMenuCommand.Properties.Text;
		graphCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8062");
		openFolderCommand.Properties.Text = Localizer2.GetLocalizedString("2483");
		// The right edge of the widest left label is compared with the left edge of txtComments.
		// Only when the label reaches past it are the three boxes passed to AlignControlsLeft with
		// that edge; txtTags is handled the same way against lblTags.
		int rightEdge = AppHelpers.GetMaxRightEdge(new Control[] { lblName, lblComments, lblLinkto });
		if (rightEdge > txtComments.Location.X)
		{
			AppHelpers.AlignControlsLeft(new Control[] { txtName, txtComments, txtEntity }, rightEdge, true);
		}
		rightEdge = AppHelpers.GetMaxRightEdge(new Control[] { lblTags });
		if (rightEdge > txtTags.Location.X)
		{
			AppHelpers.AlignControlsLeft(new Control[] { txtTags }, rightEdge, true);
		}
	}

	/// <summary>
	/// Makes the image viewer the active control of this popup as soon as the pointer enters it.
	/// </summary>
	private void picBox_MouseEnter(object sender, EventArgs e)
	{
		base.ActiveControl = picBox;
	}

	/// <summary>
	/// Makes the grid the active control as soon as the pointer enters it.
	/// </summary>
	private void grid_MouseEnter(object sender, EventArgs e)
	{
		base.ActiveControl = grid;
	}

	/// <summary>
	/// Collects the selected file paths without duplicates, keeping first-seen order and ignoring
	/// case, so "A.tsb", "a.TSB" and "B.dat" become "A.tsb" and "B.dat". The graph tab is activated
	/// when hidden. A single event-file entry is selected by name in the graph; otherwise all paths
	/// are opened there.
	/// </summary>
	private void graphCommand_Click(object sender, CommandEventArgs e)
	{
		List<string> list = new List<string>();
		Dictionary<string, int> seen = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < selectedPois.Count; i++)
		{
			if (!seen.ContainsKey(selectedPois[i].FilePath))
			{
				seen.Add(selectedPois[i].FilePath, i);
				list.Add(selectedPois[i].FilePath);
			}
		}
		if (!formMain.draggableTab3.Visible)
		{
			formMain.draggableTab3.Activate();
		}
		if (selectedPois.Count == 1 && selectedPois[0].IsEventFile)
		{
			formMain.Graph.SelectEventsByName(list[0], true);
		}
		else
		{
			formMain.Graph.OpenFilePaths(list, false);
		}
	}

	/// <summary>
	/// Uses the same case-insensitive, order-keeping de-duplication of the selected paths as the
	/// graph action, then hands the list to formMain.AddLayers.
	/// </summary>
	private void addLayersCommand_Click(object sender, CommandEventArgs e)
	{
		List<string> list = new List<string>();
		Dictionary<string, int> seen = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < selectedPois.Count; i++)
		{
			if (!seen.ContainsKey(selectedPois[i].FilePath))
			{
				seen.Add(selectedPois[i].FilePath, i);
				list.Add(selectedPois[i].FilePath);
			}
		}
		formMain.AddLayers(list, true);
	}

	/// <summary>
	/// Only a right-button release opens the menu. Each item is enabled from the state at that
	/// moment, and Open folder needs exactly one selected row whose entry is a local file.
	/// </summary>
	private void grid_MouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Right)
		{
			return;
		}
		copyCommand.Enabled = grid.HasSelectedRows();
		selectAllCommand.Enabled = grid.Rows.Count > 0;
		addLayersMenuCommand.Enabled = CanAddAsLayers();
		graphMenuCommand.Enabled = CanGraph();
		PoiEntry tPOI = null;
		if (grid.HasSingleSelectedRow())
		{
			tPOI = (PoiEntry)grid.SelectedRows[0].Cells[0].Value;
		}
		openFolderCommand.Enabled = tPOI != null && tPOI.Source == PoiEntry.PoiSource.File && tPOI.IsLocalFile();
		contextMenu.Show(MousePosition);
	}

	/// <summary>
	/// True only when at least one entry is selected and every one is a local file flagged IsLayer;
	/// a null or empty selection gives false.
	/// </summary>
	private bool CanAddAsLayers()
	{
		if (selectedPois != null && selectedPois.Count > 0)
		{
			for (int i = 0; i < selectedPois.Count; i++)
			{
				if (!selectedPois[i].IsLocalFile() || !selectedPois[i].IsLayer)
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Decides whether a path names a file that can be drawn as a map layer. BMP, JPEG, PNG and
	/// TIFF images count only when a world file with the same name sits beside them (.bpw, .jgw,
	/// .pgw or .tfw). Any other extension counts when it is in the list, compared ignoring case and
	/// surrounding space. For example, "D:\maps\site.png" is true only if "D:\maps\site.pgw"
	/// exists, "roads.shp" is true, and a path with no extension is false.
	/// </summary>
	internal static bool HasGeoReference(string path)
	{
		string[] layerExtensions = new string[57]
		{
			".csv", ".dgn", ".dxf", ".e00", ".gml", ".xml", ".gpx", ".kml", ".mif", ".rt1",
			".shp", ".tab", ".ttkls", ".xml", ".000", ".ddf", ".DWG", ".ffs", ".gdf", ".json",
			".geojson", ".lft", ".pft", ".tft", ".opt", ".dlg", ".OSM", ".rim", ".b", ".bil",
			".dem", ".bmp", ".ecw", ".gif", ".img", ".jp2", ".jpg", ".jpeg", ".png", ".sid",
			".tif", ".tiff", ".toc", ".ttkps", ".ddf", ".psi", ".ADF", ".BT", ".DEM", ".DT0",
			".DT1", ".DT2", ".GRD", ".ASC", ".FLT", ".ttkwp", ".gpkg"
		};
		if (string.IsNullOrEmpty(path))
		{
			return false;
		}
		string extension = Path.GetExtension(path);
		if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".bmp"))
		{
			if (File.Exists(Path.ChangeExtension(path, ".bpw")))
			{
				return true;
			}
			return false;
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpeg") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpg"))
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".png"))
			{
				if (File.Exists(Path.ChangeExtension(path, ".pgw")))
				{
					return true;
				}
				return false;
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tif") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tiff"))
			{
				for (int i = 0; i < layerExtensions.Length; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, layerExtensions[i]))
					{
						return true;
					}
				}
				return false;
			}
			if (File.Exists(Path.ChangeExtension(path, ".tfw")))
			{
				return true;
			}
			return false;
		}
		if (File.Exists(Path.ChangeExtension(path, ".jgw")))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A single event-file entry can always be graphed. Otherwise every selected entry must be a
	/// local file flagged IsTimeseries, and an empty or null selection gives false.
	/// </summary>
	private bool CanGraph()
	{
		if (selectedPois != null && selectedPois.Count > 0)
		{
			if (selectedPois.Count == 1 && selectedPois[0].IsEventFile)
			{
				return true;
			}
			for (int i = 0; i < selectedPois.Count; i++)
			{
				if (!selectedPois[i].IsLocalFile() || !selectedPois[i].IsTimeseries)
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Lowercases the extension and looks for an exact match, so "flow.DAT" is true, while an empty
	/// path or a path with no extension is false.
	/// </summary>
	internal static bool IsTimeseriesFile(string path)
	{
		string[] timeseriesExtensions = new string[13]
		{
			".tsb", ".desbordes", ".tsf", ".tsd", ".tsl", ".ndc", ".inp", ".out", ".rpt", ".dat",
			".dss", ".mdb", ".accdb"
		};
		if (string.IsNullOrEmpty(path))
		{
			return false;
		}
		string text = Path.GetExtension(path);
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		text = text.ToLower();
		for (int i = 0; i < timeseriesExtensions.Length; i++)
		{
			if (!(text != timeseriesExtensions[i]))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Errors from selecting all rows are swallowed, so this menu item never raises a dialog.
	/// </summary>
	private void selectAllCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (grid.Rows.Count > 0)
			{
				grid.SelectAll();
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Copies the selected rows to the clipboard; any error is swallowed.
	/// </summary>
	private void copyCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			grid.CopySelectionToClipboard(true, null);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Opens the folder of the single selected local file; errors are shown in the standard error
	/// dialog.
	/// </summary>
	private void openFolderCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (grid.HasSingleSelectedRow())
			{
				PoiEntry tPOI = (PoiEntry)grid.SelectedRows[0].Cells[0].Value;
				if (tPOI.IsLocalFile())
				{
					AppHelpers.OpenInExplorer(tPOI.FilePath);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Each of these three methods swaps the single command in barFix and shows the bar; placing it
	/// is left to CenterMessage or ShowPreview.
	/// </summary>
	private void ShowFixCommand()
	{
		barFix.Commands.Clear();
		barFix.Commands.Add(fixCommand);
		barFix.Visible = true;
	}

	private void ShowAddLayersCommand()
	{
		barFix.Commands.Clear();
		barFix.Commands.Add(addLayersCommand);
		barFix.Visible = true;
	}

	private void ShowGraphCommand()
	{
		barFix.Commands.Clear();
		barFix.Commands.Add(graphCommand);
		barFix.Visible = true;
	}

	/// <summary>
	/// Fills the preview for one entry after ShowPreviewAsync has checked, on a pool thread,
	/// whether its file exists.
	/// </summary>
	private void ShowPreview(PoiEntry poi, bool fileExists)
	{
		try
		{
			// The file check was awaited, so the user may have changed rows in the meantime; a
			// result for anything other than the current single selection is dropped.
			if (selectedPois.Count != 1 || selectedPois[0] != poi)
			{
				return;
			}
			if (poi == null)
			{
				return;
			}
			string filePath = poi.FilePath;
			// Missing file: shows its icon, a message naming the file, and the fixCommand link
			// below the centre.
			if (!fileExists)
			{
				picBox.Tag = filePath;
				lblNoImg.Visible = true;
				picBox.Visible = true;
				picBox.BackgroundImage = POIList.GetFileIcon(filePath);
				lblNoImg.Text = string.Format(Localizer2.GetLocalizedString("376"), Path.GetFileName(filePath));
				ShowFixCommand();
				CenterMessage(false);
				return;
			}
			// The extension is lowercased and cut at a "?", so "report.RTF?x=1" is treated as
			// ".rtf".
			string text = Path.GetExtension(filePath);
			text = text.ToLower().Trim();
			if (text.IndexOf("?") > 0)
			{
				text = text.Substring(0, text.IndexOf("?"));
			}
			// RTF files open in the editable txtRTF; rtfLoaded and rtfFilePath let PromptSaveRtf
			// offer to save edits when the user moves on.
			if (text == ".rtf")
			{
				txtRTF.Visible = true;
				try
				{
					txtRTF.LoadFile(filePath, RichTextBoxStreamType.RichText);
					txtRTF.Modified = false;
					rtfLoaded = true;
					rtfFilePath = filePath;
				}
				catch (Exception ex)
				{
					FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
					return;
				}
				txtRTF.BackColor = Color.White;
			}
			else if (!AppHelpers.IsImageFile(filePath) && (text != ".pdf" || !formMain.Documentation.IsShowPdfChecked()))
			{
				// Reached for files that are neither images nor a PDF shown under the show-PDF
				// option; images and such PDFs go to the final branch. Script files are embedded
				// as an object in a generated page.
				if (AppHelpers.IsScriptFile(filePath))
				{
					// The path is HTML-encoded into the object's URL parameter. Setting
					// DocumentText may not take effect at once, so the loop sets it again and
					// pumps pending messages with DoEvents until it reads back the same text,
					// giving up after about a hundred tries.
					string documentText = $"<table width=100% height=100%><tr><td align=\"center\"><OBJECT ID=\"WMP\" CLASSID=\"CLSID:6BF52A52-394A-11d3-B153-00C04F79FAA6\">');<PARAM name=\"autoStart\" value=\"true\"/>');<PARAM name=\"UIMode\" value=\"full\"/><PARAM name=\"URL\" value=\"{WebUtility.HtmlEncode(filePath)}\"/></td></tr></table>";
					webPOI.Visible = true;
					webPOI.DocumentText = documentText;
					int attempts = 0;
					while (webPOI.DocumentText != documentText)
					{
						webPOI.DocumentText = documentText;
						attempts++;
						if (attempts > 100)
						{
							break;
						}
						Application.DoEvents();
					}
					webPOI.Refresh();
				}
				else if (text != "" && AppHelpers.EqualsIgnoreCaseTrimmed(text, ".swf"))
				{
					// Same retry loop, with the object sized 17 pixels narrower than the browser.
					string documentText2 = $"<table width=100% height=100%><tr><td align=\"center\"><object width=\"{webPOI.Width - 17}\" type=\"application/x-shockwave-flash\" id=\"FLASH\"><param value=\"{WebUtility.HtmlEncode(filePath)}\" name=\"movie\" /><param value=\"transparent\" name=\"wmode\" /><param value=\"reg\" name=\"version\" /></object></td></tr></table>";
					webPOI.Visible = true;
					int attempts2 = 0;
					while (webPOI.DocumentText != documentText2)
					{
						webPOI.DocumentText = documentText2;
						attempts2++;
						if (attempts2 > 100)
						{
							break;
						}
						Application.DoEvents();
					}
					webPOI.Update();
				}
				else
				{
					// Any other file shows its icon and name through ShowFileIcon, which reads the
					// path from picBox.Tag.
					lblNoImg.Visible = true;
					picBox.Tag = filePath;
					ShowFileIcon();
				}
			}
			else
			{
				// Within the image branch, a path that IsProjectFile accepts is shown in picBox;
				// any other path goes to NavigateToFile.
				if (AppHelpers.IsProjectFile(filePath))
				{
					bool canAddAsLayers = CanAddAsLayers();
					Image image;
					try
					{
						// When the selection can be added as layers, a .thm thumbnail beside the
						// file is shown if present, otherwise the logo. Otherwise the file itself
						// is loaded through LoadImageOrOffer, which skips large files and returns
						// null, leaving the logo in place while barFix offers to load the file.
						if (canAddAsLayers)
						{
							string thumbnailPath = Path.ChangeExtension(filePath, ".thm");
							image = ((!File.Exists(thumbnailPath)) ? Resources.logo_icon_72 : AppHelpers.LoadImageFromFile(thumbnailPath));
						}
						else
						{
							image = LoadImageOrOffer(filePath);
						}
						if (image == null)
						{
							image = Resources.logo_icon_72;
						}
						picBox.Visible = true;
						picBox.Image = image;
					}
					catch (Exception ex2)
					{
						// An OutOfMemoryException gets a localized message instead of its own
						// text. The file name is then added on a second line, and the entry's
						// PreviewImage or the logo is shown.
						lblNoImg.Text = ((!(ex2 is OutOfMemoryException)) ? ex2.Message : Localizer2.GetLocalizedString("8063"));
						lblNoImg.Visible = true;
						lblNoImg.Text = lblNoImg.Text + "\r\n" + Localizer2.GetLocalizedString("8043") + Path.GetFileName(filePath);
						CenterMessage(false);
						Image image2;
						if (poi.PreviewImage != null)
						{
							image2 = poi.PreviewImage;
						}
						else
						{
							image2 = Resources.logo_icon_72;
						}
						picBox.Visible = true;
						picBox.Image = image2;
						return;
					}
					picBox.PanEnabled = true;
					lblNoImg.Visible = false;
					if (canAddAsLayers)
					{
						ShowAddLayersCommand();
						// Puts the add-layers link 6 pixels under the image, assuming the image is
						// centred vertically. With a panel height of 337 and an image 72 pixels
						// high, y = (337 - 72) / 2 + 72 + 6 = 210.
						int y = (pnlRight.Height - image.Height) / 2 + image.Height + 6;
						barFix.Location = new Point((pnlRight.Width - barFix.Width) / 2, y);
					}
				}
				else
				{
					NavigateToFile(filePath);
				}
			}
		}
		catch (Exception ex3)
		{
			AppHelpers.ShowErrorDialog(ex3, null);
		}
	}

	private void NavigateToFile(string path)
	{
		try
		{
			if (FormMain.FilledOptionEnabled)
			{
				webPOI.Visible = false;
				lblNoImg.Visible = true;
				picBox.Tag = path;
				ShowFileIcon();
			}
			else
			{
				webPOI.Visible = true;
				Uri url = new Uri("file:///" + path);
				webPOI.Navigate(url);
				webPOI.Update();
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}

	/// <summary>
	/// Returns null and offers a load link instead of loading when the file exceeds 10 MB, measured
	/// as bytes / 1024 / 1024. A 15,728,640-byte file is 15.0 MB, and the link text gets 15. A
	/// missing file, or one of 10 MB or less, goes straight to LoadImageFromFile.
	/// </summary>
	private Image LoadImageOrOffer(string path)
	{
		if (File.Exists(path))
		{
			FileInfo fileInfo = new FileInfo(path);
			double sizeMegabytes = (double)fileInfo.Length / 1024.0 / 1024.0;
			if (sizeMegabytes > 10.0)
			{
				loadImageCommand.Properties.Text = string.Format(Localizer2.GetLocalizedString("9213"), Math.Round(sizeMegabytes, 1));
				loadImageCommand.Properties.Tag = path;
				barFix.Commands.Clear();
				barFix.Commands.Add(loadImageCommand);
				barFix.Visible = true;
				lblNoImg.Visible = false;
				CenterMessage(false);
				return null;
			}
		}
		return AppHelpers.LoadImageFromFile(path);
	}

	/// <summary>
	/// Hides the link and repaints its parent before the slow load, so the bar vanishes at once;
	/// the wait cursor is reset even when loading throws.
	/// </summary>
	private void loadImageCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			barFix.Visible = false;
			barFix.Parent.Refresh();
			Image image = AppHelpers.LoadImageFromFile(loadImageCommand.Properties.Tag.ToString());
			picBox.Image = image;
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
	/// Shows the icon for the path in picBox.Tag with a message naming it, then offers the
	/// add-layers or graph link when one applies. The message text is reset first, so repeated
	/// calls from POIControl_Resize do not stack file names. With no path in Tag, only a visible
	/// barFix is re-centred.
	/// </summary>
	private void ShowFileIcon()
	{
		if (picBox.Tag is string)
		{
			lblNoImg.Text = Localizer2.GetLocalizedString("8043");
			string text = picBox.Tag as string;
			Image image;
			// A georeferenced file shows its .thm thumbnail when one exists beside it; any other
			// file shows the file-type icon.
			if (HasGeoReference(text))
			{
				string thumbnailPath = Path.ChangeExtension(text, ".thm");
				image = ((!File.Exists(thumbnailPath)) ? POIList.GetFileIcon(text) : AppHelpers.LoadImageFromFile(thumbnailPath));
			}
			else
			{
				image = POIList.GetFileIcon(text);
			}
			// The image is assigned only when the viewer has a non-zero width and height.
			if (picBox.Width > 0 && picBox.Height > 0)
			{
				picBox.Visible = true;
				picBox.BackgroundImage = image;
			}
			// The file name goes on its own line when the label text plus the name measure wider
			// than the right panel; otherwise it is appended directly.
			if (AppHelpers.MeasureTextWidth(lblNoImg.Text + Path.GetFileName(text), lblNoImg.Font) > pnlRight.Width)
			{
				lblNoImg.Text = lblNoImg.Text + "\r\n" + Path.GetFileName(text);
			}
			else
			{
				lblNoImg.Text += Path.GetFileName(text);
			}
			if (CanAddAsLayers())
			{
				ShowAddLayersCommand();
			}
			else if (CanGraph())
			{
				ShowGraphCommand();
			}
			CenterMessage(false);
		}
		else if (barFix.Visible)
		{
			CenterMessage(true);
		}
	}

	/// <summary>
	/// Shown only in read-only mode (list toggle unchecked), right-aligned 6 pixels from the right
	/// panel's edge.
	/// </summary>
	private void ShowLastModified(DateTime lastModified)
	{
		if (!formMain.Documentation.GetListToggleChecked())
		{
			lblDate2.Text = Localizer2.GetLocalizedString("8052") + " " + lastModified;
			lblDate2.Location = new Point(pnlRight.Width - 6 - lblDate2.Width, lblDate2.Location.Y);
			lblDate2.Visible = true;
			lblDate2.Refresh();
		}
	}

	/// <summary>
	/// Opens the editor for the selected entry through the documentation view.
	/// </summary>
	private void fixCommand_Click(object sender, CommandEventArgs e)
	{
		formMain.Documentation.EditSelectedPoi(false);
	}

	/// <summary>
	/// Double-clicking the message acts like double-clicking the preview.
	/// </summary>
	private void lblNoImg_DoubleClick(object sender, EventArgs e)
	{
		picBox_MouseDoubleClick(null, null);
	}

	/// <summary>
	/// RowIndex is -1 for the header row, so only a double-click on a data row opens the entry.
	/// </summary>
	private void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
	{
		if (e.RowIndex >= 0)
		{
			picBox_MouseDoubleClick(null, null);
		}
	}

	/// <summary>
	/// Writes the left panel width and every column width under the keys the constructor reads.
	/// </summary>
	public void SaveLayout()
	{
		AppHelpers.WriteRegistryInt(null, "Documentation", "Frame Width", pnlLeft.Width);
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			AppHelpers.WriteRegistryInt(null, "Documentation\\Columns", i.ToString(), grid.Columns[i].Width);
		}
	}

	private void btnSave_Click(object sender, EventArgs e)
	{
		SaveChanges();
	}

	/// <summary>
	/// Writes edited fields back to every selected entry. Returns true on success or when nothing
	/// is selected, and false when the name is empty or something throws. Each field is compared
	/// with its snapshot, and only the differing ones are written and copied into the snapshot. The
	/// name is edited only for a single selection. A change of entity also sets the result flag,
	/// which places all entries again and refreshes the map. The finally block clears
	/// Documentation.isReady on every path, the early return included.
	/// </summary>
	private bool SaveChanges()
	{
		bool changed = false;
		bool result = false;
		try
		{
			if (selectedPois != null && selectedPois.Count != 0)
			{
				DateTime value;
				Dictionary<string, int> dictionary;
				if (selectedPois.Count == 1)
				{
					string text = txtName.Text;
					// Empty or all-space names are refused before anything is written, and focus
					// goes back to the name box.
					text = ((text != null) ? text.Trim() : null);
					if (string.IsNullOrEmpty(text))
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6316"), MessageBoxIcon.Hand);
						txtName.Focus();
						return false;
					}
					if (text != originalName)
					{
						selectedPois[0].Name = text;
						originalName = text;
						changed = true;
					}
				}
				string fieldText = txtComments.Text;
				fieldText = ((fieldText != null) ? fieldText.Trim() : null);
				if (originalComments != fieldText)
				{
					originalComments = fieldText;
					changed = true;
					for (int i = 0; i < selectedPois.Count; i++)
					{
						PoiEntry tPOI = selectedPois[i];
						tPOI.Comments = fieldText;
					}
				}
				value = datReceived.Value;
				// Only year, month and day are compared, so a time-of-day difference never counts
				// as an edit; the picker's full value is what gets stored.
				if (value.Year != originalDate.Year || value.Month != originalDate.Month || value.Day != originalDate.Day)
				{
					originalDate = value;
					changed = true;
					for (int j = 0; j < selectedPois.Count; j++)
					{
						PoiEntry tPOI2 = selectedPois[j];
						tPOI2.DateReceived = value;
					}
				}
				fieldText = txtEntity.Text;
				fieldText = ((fieldText != null) ? fieldText.Trim() : null);
				if (originalEntity != fieldText)
				{
					originalEntity = fieldText;
					changed = true;
					result = true;
					for (int k = 0; k < selectedPois.Count; k++)
					{
						PoiEntry tPOI3 = selectedPois[k];
						tPOI3.EntityID = fieldText;
					}
				}
				// Tags are split on ';' and ',' and trimmed, keeping the first of each repeat, so
				// "a; b,,a" yields a and b. This dictionary uses the default comparer, so "Road"
				// and "road" are separate tags here.
				fieldText = txtTags.Text;
				dictionary = new Dictionary<string, int>();
				if (fieldText != null)
				{
					char[] separator = new char[2] { ';', ',' };
					string[] tagParts = fieldText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
					for (int l = 0; l < tagParts.Length; l++)
					{
						tagParts[l] = tagParts[l].Trim();
						if (!string.IsNullOrEmpty(tagParts[l]) && !dictionary.ContainsKey(tagParts[l]))
						{
							dictionary.Add(tagParts[l], l);
						}
					}
				}
				// Tags have changed when the counts differ or any new name is missing from the
				// snapshot. Equal counts with all names present mean the same set, whatever the
				// order.
				bool tagsChanged = false;
				if (dictionary.Count != originalTags.Count)
				{
					tagsChanged = true;
				}
				else if (dictionary.Count > 0)
				{
					using (Dictionary<string, int>.KeyCollection.Enumerator enumerator = dictionary.Keys.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							if (!originalTags.ContainsKey(enumerator.Current))
							{
								tagsChanged = true;
								break;
							}
						}
					}
				}
				if (tagsChanged)
				{
					originalTags = dictionary;
					changed = true;
					// Every selected entry's tags are replaced with the new set; the stored value
					// is that entry's index in the selection.
					for (int m = 0; m < selectedPois.Count; m++)
					{
						PoiEntry tPOI4 = selectedPois[m];
						tPOI4.Tags.Clear();
						foreach (string key in dictionary.Keys)
						{
							tPOI4.Tags.Add(key, m);
						}
					}
					// The tag set feeds the type list, so the list is rebuilt after any tag
					// change.
					formMain.Documentation.GetDocumentList().RefreshTypeList();
				}
				if (changed)
				{
					// Rewrites the grid cells of the edited entries so the name, date and link
					// columns show the new values.
					RefreshSelectedRows();
					if (result)
					{
						formMain.gclass35_0.PlaceAllPois();
						if (formMain.PoiPanel.Visible)
						{
							formMain.PoiPanel.Visible = false;
						}
						if (formMain.MapPanel.method_12().Filled2)
						{
							formMain.RefreshViewer();
						}
					}
					// Any change marks the documentation as modified.
					formMain.Documentation.MarkDirty();
				}
				return true;
			}
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			formMain.Documentation.isReady = false;
		}
		return false;
	}

	/// <summary>
	/// For each grid row whose entry is one of the selected ones, compared by reference, rewrites
	/// its cells through UpdateRow.
	/// </summary>
	private void RefreshSelectedRows()
	{
		if (selectedPois == null || selectedPois.Count == 0)
		{
			return;
		}
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			PoiEntry tPOI = grid.Rows[i].Cells[0].Value as PoiEntry;
			for (int j = 0; j < selectedPois.Count; j++)
			{
				if (tPOI == selectedPois[j])
				{
					UpdateRow(i, tPOI);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Appends the current selection to target. ReadSelection clears selectedPois in place, so
	/// callers copy into their own list before rebuilding the grid.
	/// </summary>
	private void CopySelection(List<PoiEntry> target)
	{
		if (target != null && selectedPois != null)
		{
			if (selectedPois.Count != 0)
			{
				target.AddRange(selectedPois);
			}
			return;
		}
	}

	internal void ReselectPois(List<PoiEntry> pois)
	{
		// Selecting rows one by one would raise SelectionChanged for each row. The flag mutes
		// those events, and a single call at the end refreshes the details once, unless the
		// caller had muted them itself.
		bool callerMuted = suppressSelectionChanged;
		suppressSelectionChanged = true;
		grid.ClearSelection();
		// Rows are matched to the wanted entries by reference, not by name or path.
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			PoiEntry tPOI = grid.Rows[i].Cells[0].Value as PoiEntry;
			for (int j = 0; j < pois.Count; j++)
			{
				if (tPOI == pois[j])
				{
					grid.Rows[i].Selected = true;
					break;
				}
			}
		}
		suppressSelectionChanged = callerMuted;
		// This is raised by hand after the flag is restored. grid_SelectionChanged marks it as a
		// user change, so unsaved edits can still prompt here, unless the caller had muted it.
		grid_SelectionChanged(grid, null);
	}

	/// <summary>
	/// Opens the tag picker at the tag button; picked names are added to txtTags.
	/// </summary>
	private void btnTag_Click(object sender, EventArgs e)
	{
		ShowTagPicker(GetTagSuggestions(), txtTags, btnTag);
	}

	/// <summary>
	/// Builds a popup listing tag names; clicking one appends it to tagsBox. The button closes the
	/// popup through ClosePopupOnClick, which finds the popup in the button's Tag.
	/// </summary>
	internal static void ShowTagPicker(List<string> suggestions, CaptionTextBox tagsBox, Control target)
	{
		try
		{
			if (!MyPopup.CanActivate())
			{
				return;
			}
			FormMain formMain = AppContext.MainForm;
			NUIPanel nUIPanel = new NUIPanel();
			// The starting height is three quarters of the pointer's screen Y, but at least 390
			// scaled pixels; it is shrunk later to fit the items.
			int pickerHeight = Control.MousePosition.Y;
			pickerHeight = pickerHeight * 3 / 4;
			if (pickerHeight < AppHelpers.ScaleVertical(390))
			{
				pickerHeight = AppHelpers.ScaleVertical(390);
			}
			nUIPanel.SuspendLayout();
			nUIPanel.Size = new Size(AppHelpers.ScaleHorizontal(200), pickerHeight);
			nUIPanel.FillInfo.FillStyle = FillStyle.Solid;
			nUIPanel.Border.Style = BorderStyle3D.Flat;
			Label label = new Label
			{
				Text = Localizer2.GetLocalizedString("8064"),
				AutoSize = true,
				BackColor = Color.Transparent,
				Location = new Point(6, 6)
			};
			SeparatedGalleryPanel galleryPanel = new SeparatedGalleryPanel
			{
				Location = new Point(6, AppHelpers.ScaleVertical(25)),
				SelectionMode = GalleryPanelSelectionMode.Multiple
			};
			galleryPanel.ShadowInfo.Draw = false;
			galleryPanel.FillInfo.FillStyle = FillStyle.Solid;
			galleryPanel.FillInfo.Color = formMain.color_3;
			List<string> list = suggestions;
			galleryPanel.ItemClick += delegate(object sender, NGalleryItemEventArgs e)
			{
				try
				{
					// Only items whose label Tag is null add a tag. The name is added after "; "
					// unless the box already contains that text anywhere, which is a plain
					// substring test.
					if (e.Item.Label.Tag == null)
					{
						string tag = e.Item.Label.Text;
						if (tagsBox.Text == null)
						{
							tagsBox.Text = tag;
						}
						else if (tagsBox.Text.IndexOf(tag) < 0)
						{
							string currentTags = tagsBox.Text.Trim();
							currentTags = ((currentTags.Length != 0) ? (currentTags + "; " + tag) : tag);
							tagsBox.Text = currentTags;
						}
					}
				}
				finally
				{
					// Runs even when adding the tag throws, so the gallery's selection is reset
					// after every click.
					NGalleryPanel clickedPanel = sender as NGalleryPanel;
					if (clickedPanel != null)
					{
						clickedPanel.DeselectAllButOne(null);
						clickedPanel.Invalidate();
					}
				}
			};
			galleryPanel.ItemSize = new NSize(galleryPanel.Width - 27, formMain.int_16);
			galleryPanel.ItemLayout = GalleryPanelLayout.SingleRow;
			// Case-insensitive set of the suggestions already listed, handed to
			// CollectNewTypeNames together with list.
			Dictionary<string, int> seen = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			for (int i = 0; i < list.Count; i++)
			{
				if (!seen.ContainsKey(list[i]))
				{
					seen.Add(list[i], i);
				}
			}
			for (int j = 0; j < list.Count; j++)
			{
				NGalleryItem nGalleryItem = new NGalleryItem();
				nGalleryItem.Label.Text = list[j];
				galleryPanel.Items.Add(nGalleryItem);
			}
			// Whatever list holds after CollectNewTypeNames is appended after a separator at the
			// last item of the first group, but only when list is not empty.
			formMain.Documentation.GetDocumentList().CollectNewTypeNames(list, seen);
			if (list.Count > 0)
			{
				galleryPanel.SeparatorIndex = galleryPanel.Items.Count - 1;
				for (int k = 0; k < list.Count; k++)
				{
					NGalleryItem nGalleryItem2 = new NGalleryItem();
					nGalleryItem2.Label.Text = list[k];
					galleryPanel.Items.Add(nGalleryItem2);
				}
			}
			// Shrinks the panel to what the items need. With a 390-pixel panel, the gallery at y
			// 25 and 10 items of 20 pixels, needed = 11 × 20 = 220 and spare = 390 - 11 - 23 - 25
			// - 6 - 220 = 105, so the panel becomes 285 pixels high. The panel never grows here.
			pickerHeight = (galleryPanel.Items.Count + 1) * galleryPanel.ItemSize.Height;
			pickerHeight = nUIPanel.Height - 11 - 23 - galleryPanel.Location.Y - 6 - pickerHeight;
			if (pickerHeight > 0)
			{
				nUIPanel.Height -= pickerHeight;
			}
			NButton nButton = new NButton();
			nButton.Renderer = new ButtonThemeRenderer(nButton);
			nButton.Size = AppHelpers.ScaleDimensions(75, 23);
			nButton.Text = AppConstants.WarningDialogTitle;
			nButton.Location = new Point(nUIPanel.Width - 12 - nButton.Width, nUIPanel.Height - 11 - nButton.Height);
			nButton.Click += ClosePopupOnClick;
			galleryPanel.Size = new Size(nUIPanel.Width - 18, nButton.Location.Y - galleryPanel.Location.Y - 6);
			nUIPanel.Controls.Add(label);
			nUIPanel.Controls.Add(galleryPanel);
			nUIPanel.Controls.Add(nButton);
			nUIPanel.ResumeLayout();
			nUIPanel.TabIndex = 1;
			galleryPanel.TabIndex = 2;
			nButton.TabIndex = 3;
			// The button's Tag carries the popup so ClosePopupOnClick can close it; the panel and
			// the popup are disposed as soon as Display returns.
			NPopup nPopup = formMain.CreatePopup(target);
			nPopup.PlacementTarget = target;
			nPopup.HostedControl = nUIPanel;
			nButton.Tag = nPopup;
			nPopup.Size = new NSize(nUIPanel.Size);
			nPopup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			nUIPanel.Dispose();
			nUIPanel = null;
			nPopup.Dispose();
			nPopup = null;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Builds the suggestion names: one fixed set when IsEpanetEngine is true and another
	/// otherwise, with three more names when IsSwmmVersionAtLeast is true. Repeated names are kept.
	/// </summary>
	private List<string> GetTagSuggestions()
	{
		List<string> names = new List<string>();
		if (AppContext.MainForm.IsEpanetEngine())
		{
			names.AddRange(ModelConstants.OutletLabelList());
			names.Add(ProjectControl.KeyLegend);
			names.Add(ProjectControl.KeyCalibration);
		}
		else
		{
			names.Add(ProjectControl.FileExtension);
			names.Add(ProjectControl.FileNameColumn);
			names.Add(ProjectControl.DateColumn);
			names.Add(ProjectControl.KeyJunctions);
			names.Add(ProjectControl.DurationColumn);
			names.AddRange(AppConstants.ToolbarLabels());
			names.Add(ProjectControl.KeyStorage);
			if (formMain.IsSwmmVersionAtLeast())
			{
				names.Add(ProjectControl.ExportFileFilter);
				names.Add(ProjectControl.ExportFolderLabel);
				names.Add(ProjectControl.RadarGridLabel);
			}
			names.Add(ProjectControl.KeyPatterns);
			names.Add(ProjectControl.EndDateLabel);
			names.AddRange(FormCurve.LocalizedCurveKindNames());
			names.Add(ProjectControl.KeyMapBackdrop);
			names.Add(ProjectControl.KeyRainGages);
		}
		return names;
	}

	/// <summary>
	/// The grid fills the left panel. The rest is laid out again only when the right-side panels no
	/// longer start just after the left panel and the splitter.
	/// </summary>
	private void pnlLeft_Resize(object sender, EventArgs e)
	{
		grid.Size = new Size(pnlLeft.Width, pnlLeft.Height);
		if (pnlLeft.Width + splitter.Width != pnlEdit.Location.X)
		{
			LayoutPanels();
		}
	}

	/// <summary>
	/// With exactly one file-based entry selected, opens its file when the file exists and
	/// otherwise opens the entry editor; errors only reach the console.
	/// </summary>
	private void picBox_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		PoiEntry tPOI = null;
		try
		{
			if (selectedPois != null && selectedPois.Count == 1)
			{
				tPOI = selectedPois[0];
			}
			if (tPOI != null && tPOI.Source == PoiEntry.PoiSource.File)
			{
				string filePath = tPOI.FilePath;
				if (File.Exists(filePath))
				{
					AppHelpers.OpenFileInBackground(filePath);
				}
				else
				{
					formMain.Documentation.EditSelectedPoi(false);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns the entry of the single selected row, or null when zero or several rows are
	/// selected.
	/// </summary>
	public PoiEntry GetFocusedPoi()
	{
		PoiEntry result = null;
		if (grid.HasSingleSelectedRow())
		{
			result = grid.SelectedRows[0].Cells[0].Value as PoiEntry;
		}
		return result;
	}

	public int GetSelectedCount()
	{
		int result = 0;
		if (grid.SelectedRows != null)
		{
			result = grid.SelectedRows.Count;
		}
		return result;
	}

	/// <summary>
	/// Deletes the entries behind the selected rows after one confirmation naming their count.
	/// Flickr entries are skipped and reported once at the end. Each other entry is found in
	/// formMain.GetPOIs() by reference and left alone if absent. Otherwise it is removed from its
	/// entity group and, when it has a coordinate, from the map layer, and then from the list. The
	/// map refreshes only if a group or the layer actually changed.
	/// </summary>
	public void DeleteSelectedPois()
	{
		List<PoiEntry> list = new List<PoiEntry>();
		if (grid.SelectedRows != null)
		{
			for (int i = 0; i < grid.SelectedRows.Count; i++)
			{
				PoiEntry tPOI = grid.SelectedRows[i].Cells[0].Value as PoiEntry;
				if (tPOI != null)
				{
					list.Add(tPOI);
				}
			}
		}
		int count = list.Count;
		if (count <= 0)
		{
			return;
		}
		// The map layer may be absent, so every later use checks it for null.
		TatukGIS.NDK.TGIS_LayerVector poiLayer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get("__PCSWMM_POI_Layer__");
		bool mapChanged = false;
		bool skippedFlickr = false;
		if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("8065"), count), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
		{
			return;
		}
		for (int j = 0; j < list.Count; j++)
		{
			PoiEntry tPOI2 = list[j];
			if (tPOI2.Source == PoiEntry.PoiSource.Flickr)
			{
				skippedFlickr = true;
				continue;
			}
			int poiIndex;
			for (poiIndex = 0; poiIndex < formMain.GetPOIs().Count && formMain.GetPOIs()[poiIndex] != tPOI2; poiIndex++)
			{
			}
			if (poiIndex >= formMain.GetPOIs().Count)
			{
				continue;
			}
			if (!string.IsNullOrEmpty(tPOI2.EntityID))
			{
				formMain.gclass35_0.RemovePoiFromGroup(tPOI2.EntityID, tPOI2, out var removed);
				if (removed)
				{
					mapChanged = true;
				}
			}
			if (tPOI2.HasCoordinate && poiLayer != null)
			{
				poiLayer.Delete(tPOI2.Uid);
				mapChanged = true;
			}
			formMain.GetPOIs().RemoveAt(poiIndex);
		}
		if (mapChanged)
		{
			formMain.RefreshViewer();
			formMain.RefreshAttributesAsync();
		}
		if (skippedFlickr)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8066"), MessageBoxIcon.Asterisk);
		}
	}

	/// <summary>
	/// Clears the selection and selects row 0; with suppressSelectionChanged off, this runs the
	/// normal selection handling.
	/// </summary>
	public void SelectFirstRow()
	{
		if (grid.Rows.Count > 0)
		{
			grid.ClearSelection();
			grid.Rows[0].Selected = true;
		}
	}

	/// <summary>
	/// Selects the last row and scrolls it to the top of the view.
	/// </summary>
	public void SelectLastRow()
	{
		if (grid.Rows.Count > 0)
		{
			grid.ClearSelection();
			int lastRow = grid.Rows.Count - 1;
			grid.Rows[lastRow].Selected = true;
			grid.FirstDisplayedScrollingRowIndex = lastRow;
		}
	}

	/// <summary>
	/// Adds the first row holding this entry to the selection without clearing the others.
	/// </summary>
	public void SelectPoi(PoiEntry poi)
	{
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			if (grid.Rows[i].Cells[0].Value as PoiEntry == poi)
			{
				grid.Rows[i].Selected = true;
				break;
			}
		}
	}

	/// <summary>
	/// Rebuilds the grid from formMain.GetPOIs() under the current SelectionFilter, keeping the
	/// selected entries that survive the filter. Layers and Timeseries test the entry flags, and
	/// Photos and Videos test MediaType. Documents, and any other value, keep entries whose
	/// MediaType is Unknown. All uses the main list directly.
	/// </summary>
	public void ApplyFilter()
	{
		if (suspendRefresh)
		{
			return;
		}
		try
		{
			List<PoiEntry> list;
			if (selectionFilter == SelectionFilter.All)
			{
				list = formMain.GetPOIs();
			}
			else
			{
				PoiEntry.MediaKind mediaKind;
				if (selectionFilter == SelectionFilter.Photos)
				{
					mediaKind = PoiEntry.MediaKind.Image;
				}
				else if (selectionFilter == SelectionFilter.Videos)
				{
					mediaKind = PoiEntry.MediaKind.Video;
				}
				else if (selectionFilter == SelectionFilter.Documents)
				{
					mediaKind = PoiEntry.MediaKind.Unknown;
				}
				else
				{
					mediaKind = PoiEntry.MediaKind.Unknown;
				}
				list = new List<PoiEntry>();
				for (int i = 0; i < formMain.GetPOIs().Count; i++)
				{
					if (GetSelectionFilter() == SelectionFilter.Layers)
					{
						if (formMain.GetPOIs()[i].IsLayer)
						{
							list.Add(formMain.GetPOIs()[i]);
						}
					}
					else if (GetSelectionFilter() == SelectionFilter.Timeseries)
					{
						if (formMain.GetPOIs()[i].IsTimeseries)
						{
							list.Add(formMain.GetPOIs()[i]);
						}
					}
					else if (formMain.GetPOIs()[i].MediaType == mediaKind)
					{
						list.Add(formMain.GetPOIs()[i]);
					}
				}
			}
			// The old selection is copied first, since PopulateGrid clears the grid selection and
			// ReadSelection then empties selectedPois. Entries no longer shown are simply not
			// reselected, and if none remain, the first row is selected.
			List<PoiEntry> previousSelection = new List<PoiEntry>();
			CopySelection(previousSelection);
			PopulateGrid(list);
			ReadSelection();
			if (previousSelection.Count > 0)
			{
				ReselectPois(previousSelection);
			}
			if (GetSelectedCount() == 0)
			{
				SelectFirstRow();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Shows only entries whose EntityID matches, ignoring case and surrounding space; no earlier
	/// selection is restored.
	/// </summary>
	internal void FilterByEntity(string entityId)
	{
		List<PoiEntry> list = new List<PoiEntry>();
		try
		{
			if (formMain != null)
			{
				for (int i = 0; i < formMain.GetPOIs().Count; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetPOIs()[i].EntityID, entityId))
					{
						list.Add(formMain.GetPOIs()[i]);
					}
				}
			}
			PopulateGrid(list);
			ReadSelection();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Replaces the grid's contents with the given entries, narrowed further by the type chosen in
	/// the document list. Column 0 of the new table holds the PoiEntry object so later code can
	/// read it back from Cells[0].Value; the other columns are strings.
	/// </summary>
	private void PopulateGrid(List<PoiEntry> pois)
	{
		if (grid.IsDisposed)
		{
			return;
		}
		if (gridTable != null)
		{
			gridTable.Dispose();
			gridTable = null;
		}
		gridTable = new DataTable();
		for (int i = 0; i < ColumnHeaders().Length; i++)
		{
			DataColumn dataColumn = new DataColumn("Col" + i);
			if (i == 0)
			{
				dataColumn.DataType = typeof(PoiEntry);
			}
			else
			{
				dataColumn.DataType = typeof(string);
			}
			dataColumn.Caption = ColumnHeaders()[i];
			gridTable.Columns.Add(dataColumn);
		}
		grid.Visible = true;
		// The document list may limit rows to one extension, compared exactly, and to entries
		// carrying one tag.
		formMain.Documentation.GetDocumentList().GetSelectedTypeInfo(out var filterByExtension, out var extensionFilter, out var filterByTag, out var tagFilter);
		// Binding the new table changes the selection, so the grid event stays muted until the
		// table is bound and sized.
		suppressSelectionChanged = true;
		if (pois != null && pois.Count > 0)
		{
			for (int j = 0; j < pois.Count; j++)
			{
				PoiEntry tPOI = pois[j];
				if (filterByExtension)
				{
					string s = tPOI.GetFileExtension();
					if (s != extensionFilter)
					{
						continue;
					}
				}
				if (filterByTag && !tPOI.Tags.ContainsKey(tagFilter))
				{
					continue;
				}
				object[] rowValues = new object[gridTable.Columns.Count];
				FillRow(rowValues, tPOI);
				gridTable.Rows.Add(rowValues);
			}
		}
		// The sort column and direction are read before Columns.Clear drops them, then reapplied
		// by index to the new columns.
		int sortColumn = -1;
		SortOrder sortOrder = grid.SortOrder;
		if (grid.SortedColumn != null)
		{
			sortColumn = grid.SortedColumn.Index;
		}
		grid.Columns.Clear();
		grid.DataSource = gridTable;
		if (sortColumn >= 0)
		{
			if (sortOrder == SortOrder.Ascending)
			{
				grid.Sort(grid.Columns[sortColumn], ListSortDirection.Ascending);
			}
			else if (sortOrder == SortOrder.Descending)
			{
				grid.Sort(grid.Columns[sortColumn], ListSortDirection.Descending);
			}
		}
		grid.AutoResizeColumns();
		UpdateColumnHeaders();
		grid.SyncScrollBars();
		grid.Focus();
		// The flag is lowered before ClearSelection, so if that call changes the selection,
		// grid_SelectionChanged runs with nothing selected.
		suppressSelectionChanged = false;
		grid.ClearSelection();
	}

	/// <summary>
	/// Sizes columns to their contents, reapplies the header texts and keeps column 4 hidden.
	/// Column 0 is widened so the four visible columns plus 18 pixels reach splitter.MinSize. With
	/// widths 100, 40, 70 and 20, the total of 248 is 10 short of 258, so column 0 becomes 110.
	/// </summary>
	private void UpdateColumnHeaders()
	{
		grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			grid.Columns[i].HeaderText = ColumnHeaders()[i];
		}
		grid.Columns[0].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
		int totalWidth = 18;
		for (int j = 0; j < 4; j++)
		{
			totalWidth += grid.Columns[j].Width;
		}
		grid.Columns[4].Visible = false;
		if (totalWidth < splitter.MinSize)
		{
			grid.Columns[0].Width += splitter.MinSize - totalWidth;
		}
	}

	/// <summary>
	/// Builds one row: the entry itself, its extension, its date, and a link column. The link
	/// column shows the entity ID, else "(longitude, latitude)", else a localized placeholder.
	/// UpdateRow must produce the same cells.
	/// </summary>
	private void FillRow(object[] row, PoiEntry poi)
	{
		row[0] = poi;
		row[2] = poi.DateReceived.ToShortDateString();
		row[1] = poi.GetFileExtension();
		if (!string.IsNullOrEmpty(poi.EntityID))
		{
			row[3] = poi.EntityID;
		}
		else if (poi.HasCoordinate)
		{
			row[3] = $"({poi.Longitude}, {poi.Latitude})";
		}
		else
		{
			row[3] = Localizer2.GetLocalizedString("5630");
		}
	}

	/// <summary>
	/// Rewrites an existing grid row with the same cell layout that FillRow uses.
	/// </summary>
	private void UpdateRow(int rowIndex, PoiEntry poi)
	{
		grid.Rows[rowIndex].Cells[0].Value = poi;
		grid.Rows[rowIndex].Cells[2].Value = poi.DateReceived.ToShortDateString();
		grid.Rows[rowIndex].Cells[1].Value = poi.GetFileExtension();
		if (!string.IsNullOrEmpty(poi.EntityID))
		{
			grid.Rows[rowIndex].Cells[3].Value = poi.EntityID;
		}
		else if (poi.HasCoordinate)
		{
			grid.Rows[rowIndex].Cells[3].Value = $"({poi.Longitude}, {poi.Latitude})";
		}
		else
		{
			grid.Rows[rowIndex].Cells[3].Value = Localizer2.GetLocalizedString("5630");
		}
	}

	/// <summary>
	/// Reports whether the edit panel differs from the snapshot. It answers false outside edit
	/// mode, with nothing selected, with txtComments disabled (a Flickr entry is selected) or with
	/// the edit panel hidden. Text comparisons ignore case and surrounding space, and the date is
	/// compared only by year, month and day. Tags are parsed as in SaveChanges but matched ignoring
	/// case. Exceptions are shown and reported as no changes.
	/// </summary>
	private bool HasUnsavedChanges()
	{
		if (!formMain.Documentation.GetListToggleChecked())
		{
			return false;
		}
		try
		{
			if (selectedPois.Count == 0)
			{
				return false;
			}
			if (!txtComments.Enabled)
			{
				return false;
			}
			if (!pnlEdit.Visible)
			{
				return false;
			}
			if (selectedPois.Count == 1)
			{
				string text = txtName.Text;
				text = ((text != null) ? text.Trim() : null);
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, originalName))
				{
					return true;
				}
			}
			string fieldText = txtComments.Text;
			fieldText = ((fieldText != null) ? fieldText.Trim() : null);
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(originalComments, fieldText))
			{
				return true;
			}
			DateTime value = datReceived.Value;
			if (value.Year != originalDate.Year || value.Month != originalDate.Month || value.Day != originalDate.Day)
			{
				return true;
			}
			fieldText = txtEntity.Text;
			fieldText = ((fieldText != null) ? fieldText.Trim() : null);
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(originalEntity, fieldText))
			{
				return true;
			}
			fieldText = txtTags.Text;
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			if (fieldText != null)
			{
				char[] separator = new char[2] { ';', ',' };
				string[] tagParts = fieldText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < tagParts.Length; i++)
				{
					tagParts[i] = tagParts[i].Trim();
					if (!string.IsNullOrEmpty(tagParts[i]) && !dictionary.ContainsKey(tagParts[i]))
					{
						dictionary.Add(tagParts[i], i);
					}
				}
			}
			if (dictionary.Count != originalTags.Count)
			{
				return true;
			}
			if (dictionary.Count > 0)
			{
				using Dictionary<string, int>.KeyCollection.Enumerator enumerator = dictionary.Keys.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if (!originalTags.ContainsKey(enumerator.Current))
					{
						return true;
					}
				}
				return false;
			}
			return false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Returns true when the caller may go on. Yes saves; if saving fails, the same rows are
	/// reselected with events muted and false is returned. Cancel returns false. Any other answer,
	/// or no unsaved change at all, returns true and leaves the edits unsaved.
	/// </summary>
	public bool ConfirmDiscardChanges()
	{
		if (HasUnsavedChanges())
		{
			switch (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("8071"), MessageButtons.const_3, MessageBoxIcon.Question))
			{
			case DlgResult.Yes:
				if (!SaveChanges())
				{
					suppressSelectionChanged = true;
					ReselectPois(selectedPois);
					suppressSelectionChanged = false;
					return false;
				}
				break;
			case DlgResult.Cancel:
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Runs for each unmuted selection change. At the prompt, selectedPois still holds the previous
	/// selection, because ReadSelection runs later inside ShowDetails. The question therefore names
	/// the old entries, and a save writes the old edits to them. If that save fails, the old rows
	/// are selected again and the new selection is abandoned. Answering No lets ShowDetails
	/// overwrite the boxes, and the edits are lost.
	/// </summary>
	private void HandleSelectionChanged()
	{
		try
		{
			if (formMain == null || formMain.Documentation == null)
			{
				return;
			}
			if (selectionChangedByUser && HasUnsavedChanges())
			{
				string question;
				if (selectedPois.Count == 1)
				{
					question = string.Format(Localizer2.GetLocalizedString("8072"), selectedPois[0].Name);
				}
				else
				{
					question = string.Format(Localizer2.GetLocalizedString("8073"), selectedPois.Count);
				}
				if (FormMessage.ShowTextWithKindAndIcon(question, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes && !SaveChanges())
				{
					suppressSelectionChanged = true;
					ReselectPois(selectedPois);
					suppressSelectionChanged = false;
					return;
				}
			}
			// The preview is built only for a single selected row. Zero or several rows call
			// ShowDetails with null, which still refreshes the details panel.
			grid.Refresh();
			if (grid.HasSingleSelectedRow())
			{
				PoiEntry poi = grid.SelectedRows[0].Cells[0].Value as PoiEntry;
				ShowDetails(poi);
			}
			else
			{
				ShowDetails(null);
			}
			formMain.Documentation.UpdateCommandStates();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			selectionChangedByUser = false;
		}
	}

	/// <summary>
	/// Selection changes made while suppressSelectionChanged is set never reach the handler or its
	/// prompt.
	/// </summary>
	private void grid_SelectionChanged(object sender, EventArgs e)
	{
		if (!suppressSelectionChanged)
		{
			selectionChangedByUser = true;
			HandleSelectionChanged();
		}
	}

	/// <summary>
	/// Rebuilds selectedPois from the grid, picks the edit or read-only panel from the list toggle,
	/// resets the snapshot and fills the panel; with nothing selected, only pnlEmpty is shown.
	/// </summary>
	public void ReadSelection()
	{
		try
		{
			selectedPois.Clear();
			DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
			if (selectedRows != null)
			{
				for (int i = 0; i < selectedRows.Count; i++)
				{
					PoiEntry tPOI = selectedRows[i].Cells[0].Value as PoiEntry;
					if (tPOI != null)
					{
						selectedPois.Add(tPOI);
					}
				}
			}
			pnlEmpty.Visible = false;
			if (formMain.Documentation.GetListToggleChecked())
			{
				pnlEdit.Visible = true;
				pnlNonEdit.Visible = false;
			}
			else
			{
				pnlEdit.Visible = false;
				pnlNonEdit.Visible = true;
			}
			originalTags.Clear();
			originalName = string.Empty;
			originalComments = string.Empty;
			originalEntity = string.Empty;
			// The snapshot date starts as the current time and stays so when no entry is selected
			// or a Flickr entry blocks editing.
			originalDate = DateTime.Now;
			txtName.Text = string.Empty;
			if (selectedPois.Count == 0)
			{
				pnlEdit.Visible = false;
				pnlNonEdit.Visible = false;
				pnlEmpty.Visible = true;
			}
			else if (formMain.Documentation.GetListToggleChecked())
			{
				ShowEditDetails();
			}
			else
			{
				ShowReadOnlyDetails();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Fills the edit boxes and the snapshot from the selection. If any selected entry comes from
	/// Flickr, every box is disabled, a notice replaces the name, and the snapshot keeps its reset
	/// values.
	/// </summary>
	private void ShowEditDetails()
	{
		for (int i = 0; i < selectedPois.Count; i++)
		{
			if (selectedPois[i].Source == PoiEntry.PoiSource.Flickr)
			{
				lblMultiple1.Text = Localizer2.GetLocalizedString("8074");
				lblMultiple1.Visible = true;
				txtName.Visible = false;
				lblDate.Enabled = false;
				datReceived.Enabled = false;
				txtComments.Enabled = false;
				txtEntity.Enabled = false;
				txtTags.Enabled = false;
				btnTag.Enabled = false;
				btnSave.Enabled = false;
				return;
			}
		}
		lblDate.Enabled = true;
		datReceived.Enabled = true;
		txtComments.Enabled = true;
		txtEntity.Enabled = true;
		txtTags.Enabled = true;
		btnTag.Enabled = true;
		btnSave.Enabled = true;
		if (selectedPois.Count == 1)
		{
			PoiEntry tPOI = selectedPois[0];
			originalName = tPOI.Name;
			originalComments = tPOI.Comments;
			originalEntity = tPOI.EntityID;
			foreach (string key in tPOI.Tags.Keys)
			{
				originalTags.Add(key, 0);
			}
			lblMultiple1.Visible = false;
			txtName.Visible = true;
			originalDate = tPOI.DateReceived;
		}
		else
		{
			// For several entries, the name box is hidden. Each other field starts from the first
			// entry and is kept only if every entry shares it; otherwise it is emptied, so
			// comments "x", "x" and "y" give an empty box. The date is the first entry's and is
			// not compared.
			lblMultiple1.Text = MultipleSelectionText();
			lblMultiple1.Visible = true;
			txtName.Visible = false;
			lblNoImg.Visible = true;
			lblNoImg.Text = MultipleSelectionText();
			CenterMessage(true);
			PoiEntry tPOI2 = selectedPois[0];
			originalName = string.Empty;
			originalComments = tPOI2.Comments;
			originalEntity = tPOI2.EntityID;
			originalDate = tPOI2.DateReceived;
			foreach (string key2 in tPOI2.Tags.Keys)
			{
				originalTags.Add(key2, 0);
			}
			for (int j = 1; j < selectedPois.Count; j++)
			{
				PoiEntry tPOI3 = selectedPois[j];
				if (tPOI3.Comments == originalComments)
				{
					continue;
				}
				originalComments = string.Empty;
				break;
			}
			for (int k = 1; k < selectedPois.Count; k++)
			{
				PoiEntry tPOI4 = selectedPois[k];
				if (tPOI4.EntityID == originalEntity)
				{
					continue;
				}
				originalEntity = string.Empty;
				break;
			}
			for (int l = 0; l < selectedPois.Count; l++)
			{
				PoiEntry tPOI5 = selectedPois[l];
				if (tPOI5.Comments == originalComments)
				{
					continue;
				}
				originalComments = string.Empty;
				break;
			}
			// Tags are kept only if every entry has exactly the snapshot's key set; one differing
			// count or name clears them.
			for (int m = 0; m < selectedPois.Count; m++)
			{
				PoiEntry tPOI6 = selectedPois[m];
				if (tPOI6.Tags.Count != originalTags.Count)
				{
					originalTags.Clear();
					break;
				}
				bool sameTags = true;
				using (Dictionary<string, int>.KeyCollection.Enumerator enumerator2 = tPOI6.Tags.Keys.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						if (!originalTags.ContainsKey(enumerator2.Current))
						{
							sameTags = false;
							originalTags.Clear();
							break;
						}
					}
				}
				if (!sameTags)
				{
					break;
				}
			}
		}
		// A null comment becomes empty so it matches the trimmed empty text in txtComments instead
		// of counting as an edit on the next save.
		if (originalComments == null)
		{
			originalComments = string.Empty;
		}
		txtName.Text = originalName;
		// The date is clamped into the picker's range, and the clamped value becomes the snapshot,
		// so comparisons use what is shown.
		if (originalDate < datReceived.MinDate)
		{
			originalDate = datReceived.MinDate;
		}
		if (originalDate > datReceived.MaxDate)
		{
			originalDate = datReceived.MaxDate;
		}
		datReceived.Value = originalDate;
		txtComments.Text = originalComments;
		txtEntity.Text = originalEntity;
		// Tag names are joined with "; " in dictionary order; with no tags, the box is given null.
		string text = null;
		foreach (string key3 in originalTags.Keys)
		{
			if (text == null)
			{
				text = key3;
			}
			else
			{
				text = text + "; " + key3;
			}
		}
		txtTags.Text = text;
	}

	/// <summary>
	/// Read-only counterpart of ShowEditDetails. A Flickr entry anywhere in the selection shows
	/// only a notice. One entry shows its name, plus its path under a local or remote caption for a
	/// file, or its HTML for an HTML entry. Several entries keep the entity and comments only when
	/// all agree; otherwise these show empty.
	/// </summary>
	private void ShowReadOnlyDetails()
	{
		for (int i = 0; i < selectedPois.Count; i++)
		{
			if (selectedPois[i].Source == PoiEntry.PoiSource.Flickr)
			{
				lblName2.Text = Localizer2.GetLocalizedString("8074");
				lblLinkto2.Visible = false;
				lblComments2.Visible = false;
				lblFilename.Visible = false;
				lblDate2.Visible = false;
				return;
			}
		}
		lblLinkto2.Visible = true;
		lblComments2.Visible = true;
		lblDate2.Visible = false;
		if (selectedPois.Count == 1)
		{
			PoiEntry tPOI = selectedPois[0];
			lblName2.Text = tPOI.Name;
			originalComments = tPOI.Comments;
			originalEntity = tPOI.EntityID;
			if (tPOI.Source == PoiEntry.PoiSource.File)
			{
				if (tPOI.IsLocalFile())
				{
					lblFilename.Text = Localizer2.GetLocalizedString("509") + AppConstants.ColonSeparator() + " " + tPOI.FilePath;
					lblFilename.Visible = true;
				}
				else
				{
					lblFilename.Text = Localizer2.GetLocalizedString("3261") + AppConstants.ColonSeparator() + " " + tPOI.FilePath;
					lblFilename.Visible = true;
				}
			}
			else if (tPOI.Source == PoiEntry.PoiSource.Html)
			{
				lblFilename.Text = Localizer2.GetLocalizedString("21") + AppConstants.ColonSeparator() + " " + tPOI.HTML;
				lblFilename.Visible = true;
			}
		}
		else
		{
			lblName2.Text = MultipleSelectionText();
			lblFilename.Visible = false;
			lblNoImg.Visible = true;
			lblNoImg.Text = MultipleSelectionText();
			CenterMessage(true);
			PoiEntry tPOI2 = selectedPois[0];
			originalComments = tPOI2.Comments;
			originalEntity = tPOI2.EntityID;
			for (int j = 1; j < selectedPois.Count; j++)
			{
				PoiEntry tPOI3 = selectedPois[j];
				if (tPOI3.EntityID == originalEntity)
				{
					continue;
				}
				originalEntity = string.Empty;
				break;
			}
			for (int k = 0; k < selectedPois.Count; k++)
			{
				PoiEntry tPOI4 = selectedPois[k];
				if (tPOI4.Comments != originalComments)
				{
					originalComments = string.Empty;
					break;
				}
			}
		}
		// The link label ends with the entity ID or a localized placeholder and is right-aligned 6
		// pixels inside the panel.
		lblComments2.Text = originalComments;
		lblLinkto2.Text = Localizer2.GetLocalizedString("8054") + " ";
		if (!string.IsNullOrEmpty(originalEntity))
		{
			lblLinkto2.Text += originalEntity;
		}
		else
		{
			lblLinkto2.Text += Localizer2.GetLocalizedString("5630");
		}
		lblLinkto2.Location = new Point(pnlNonEdit.Width - 6 - lblLinkto2.Width, lblLinkto2.Location.Y);
	}

	/// <summary>
	/// Refreshes the details panel, then replaces the preview with the view this entry needs. The
	/// method is async void, so callers do not wait for the file check, and every exception goes to
	/// the console.
	/// </summary>
	internal async void ShowDetails(PoiEntry poi)
	{
		try
		{
			ReadSelection();
			picBox.Tag = null;
			picBox.PanEnabled = false;
			// Offers to save edits to a previously shown RTF before its view is hidden and
			// rtfLoaded is cleared; in the other order, the edits would be dropped without asking.
			PromptSaveRtf();
			picBox.Visible = false;
			webPOI.Visible = false;
			txtRTF.Visible = false;
			lblNoImg.Visible = false;
			barFix.Visible = false;
			rtfLoaded = false;
			// A null entry means zero or several selected rows; only the add-layers or graph link
			// may be offered.
			if (poi == null)
			{
				if (CanAddAsLayers())
				{
					ShowAddLayersCommand();
				}
				else if (CanGraph())
				{
					ShowGraphCommand();
				}
				return;
			}
			// Flickr entries show the medium-size image from FormFlickr with panning enabled.
			if (poi.Source == PoiEntry.PoiSource.Flickr)
			{
				picBox.Visible = true;
				Image image = FormFlickr.LoadMediumImage(poi.FlickrPhoto);
				picBox.PanEnabled = true;
				picBox.Image = image;
				return;
			}
			if (poi.Source == PoiEntry.PoiSource.Html)
			{
				webPOI.Visible = true;
				// The entry's HTML is placed in a bare page and assigned with the same retry loop
				// used for embedded objects.
				string documentText = $"<html><body>{poi.HTML}</body></html>";
				int attempts = 0;
				while (webPOI.DocumentText != documentText)
				{
					webPOI.DocumentText = documentText;
					attempts++;
					if (attempts > 100)
					{
						break;
					}
					Application.DoEvents();
					webPOI.Update();
				}
				return;
			}
			// An empty path leaves every view hidden.
			string text = poi.FilePath.Trim();
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			// Remote addresses go straight to the browser. Script files go through the embedded
			// object; anything else is opened by setting Url until it reads back equal, with at
			// most about a hundred tries.
			if (text.StartsWith("http://") || text.StartsWith("https://") || text.StartsWith("ftp://"))
			{
				webPOI.Visible = true;
				if (AppHelpers.IsScriptFile(text))
				{
					string documentText2 = $"<table width=100% height=100%><tr><td align=\"center\"><OBJECT ID=\"WMP\" CLASSID=\"CLSID:6BF52A52-394A-11d3-B153-00C04F79FAA6\">');<PARAM name=\"autoStart\" value=\"true\"/>');<PARAM name=\"UIMode\" value=\"full\"/><PARAM name=\"URL\" value=\"{WebUtility.HtmlEncode(text)}\"/></td></tr></table>";
					int attempts2 = 0;
					while (webPOI.DocumentText != documentText2)
					{
						webPOI.DocumentText = documentText2;
						attempts2++;
						if (attempts2 > 100)
						{
							break;
						}
						Application.DoEvents();
					}
				}
				else
				{
					webPOI.Stop();
					webPOI.AllowNavigation = true;
					Uri url = new Uri(text);
					int attempts3 = 0;
					while (webPOI.Url != url)
					{
						webPOI.Url = url;
						attempts3++;
						if (attempts3 > 100)
						{
							break;
						}
						Application.DoEvents();
					}
				}
				return;
			}
			// Refresh paints the message at once, so it shows while the slower loading below runs.
			if (AppHelpers.IsProjectFile(text))
			{
				lblNoImg.Text = Localizer2.GetLocalizedString("8077");
				lblNoImg.Visible = true;
				CenterMessage(true);
				Refresh();
			}
			bool showPdf = false;
			// The extension test is exact, so ".PDF" is not treated as a PDF here.
			if (poi.Source == PoiEntry.PoiSource.File && Path.GetExtension(poi.FilePath) == ".pdf" && formMain.Documentation.IsShowPdfChecked())
			{
				showPdf = true;
			}
			if (!showPdf)
			{
				await ShowPreviewAsync(poi);
			}
			else
			{
				NavigateToFile(poi.FilePath);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// File.Exists runs on a pool thread so a slow path does not block the UI. The await resumes on
	/// the UI thread, where ShowLastModified and ShowPreview touch controls. Errors are swallowed.
	/// </summary>
	private async Task ShowPreviewAsync(PoiEntry poi)
	{
		try
		{
			if (poi == null)
			{
				return;
			}
			bool fileExists = await Task.Run(() => File.Exists(poi.FilePath));
			if (fileExists)
			{
				FileInfo fileInfo = new FileInfo(poi.FilePath);
				ShowLastModified(fileInfo.LastWriteTime);
			}
			ShowPreview(poi, fileExists);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Centres lblNoImg horizontally, never closer than 20 pixels to the left edge. Vertically, it
	/// is either centred or placed 43 pixels below the middle. barFix goes 6 pixels below a visible
	/// label, or at the label's height otherwise. With a 706 × 337 panel and a 93 × 13 label, x =
	/// 306, y = 211 when not centred, and the bar sits at 230.
	/// </summary>
	private void CenterMessage(bool centerVertically)
	{
		int x = (pnlRight.Width - lblNoImg.Width) / 2;
		int y;
		if (centerVertically)
		{
			y = (pnlRight.Height - lblNoImg.Height) / 2;
		}
		else
		{
			y = pnlRight.Height / 2 + 43;
		}
		if (x < 20)
		{
			x = 20;
		}
		lblNoImg.Location = new Point(x, y);
		if (lblNoImg.Visible)
		{
			y = lblNoImg.Location.Y + lblNoImg.Height + 6;
		}
		barFix.Location = new Point((pnlRight.Width - barFix.Width) / 2, y);
	}

	/// <summary>
	/// Asks whether to write edits back to the loaded RTF file. Modified is cleared whatever the
	/// answer, so the question is not repeated for the same edits. A failed save shows its message.
	/// </summary>
	internal void PromptSaveRtf()
	{
		if (!rtfLoaded || !txtRTF.Modified || string.IsNullOrEmpty(rtfFilePath))
		{
			return;
		}
		if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("8040"), rtfFilePath), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
		{
			try
			{
				txtRTF.SaveFile(rtfFilePath, RichTextBoxStreamType.RichText);
			}
			catch (Exception ex)
			{
				FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
			}
		}
		txtRTF.Modified = false;
	}

	/// <summary>
	/// Any selection can be deleted except a single Flickr entry; in a larger selection,
	/// DeleteSelectedPois skips Flickr entries itself.
	/// </summary>
	internal bool HasDeletableSelection()
	{
		DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
		if (selectedRows == null)
		{
			return false;
		}
		if (selectedRows.Count == 1)
		{
			PoiEntry tPOI = selectedRows[0].Cells[0].Value as PoiEntry;
			if (tPOI != null && tPOI.Source == PoiEntry.PoiSource.Flickr)
			{
				return false;
			}
		}
		return selectedRows.Count > 0;
	}

	/// <summary>
	/// True only for a single selected row whose entry is not from Flickr.
	/// </summary>
	internal bool IsSelectedEditable()
	{
		if (grid.HasSingleSelectedRow())
		{
			PoiEntry tPOI = grid.SelectedRows[0].Cells[0].Value as PoiEntry;
			if (tPOI != null && tPOI.Source != PoiEntry.PoiSource.Flickr)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Lays out the panels by hand. The left panel is capped at the client width minus 100, or at
	/// half the width when that cap is under 10. pnlRight spans from the splitter to the right edge
	/// and leaves room below for mySplitter and the details panels, which share one location.
	/// Controls inside the edit panel are right-aligned with 6-pixel gaps, and the text boxes
	/// stretch into the remaining space.
	/// </summary>
	private void LayoutPanels()
	{
		int maxLeftWidth = ClientSize.Width - 100;
		if (maxLeftWidth < 10)
		{
			maxLeftWidth = ClientSize.Width / 2;
		}
		if (pnlLeft.Width > maxLeftWidth)
		{
			pnlLeft.Width = maxLeftWidth;
		}
		int num2 = pnlLeft.Width + splitter.Width;
		pnlRight.Location = new Point(num2, 0);
		pnlRight.Width = ClientSize.Width - num2;
		int num3 = ClientSize.Height - pnlEdit.Height - mySplitter.Height;
		pnlRight.Height = num3;
		num3 += mySplitter.Height;
		num2 = pnlRight.Location.X;
		pnlEdit.Location = new Point(num2, num3);
		pnlEdit.Width = pnlRight.Width;
		pnlNonEdit.Location = new Point(num2, num3);
		pnlNonEdit.Width = pnlRight.Width;
		pnlEmpty.Location = pnlEdit.Location;
		pnlEmpty.Size = pnlEdit.Size;
		num3 = lblTags.Location.Y - 5;
		num2 = pnlEdit.Width - 6 - btnSave.Width;
		btnSave.Location = new Point(num2, num3);
		num2 = num2 - 6 - btnTag.Width;
		btnTag.Location = new Point(num2, txtTags.Location.Y);
		num2 = num2 - 2 - txtTags.Location.X;
		if (num2 > 0)
		{
			txtTags.Width = num2;
		}
		num2 = pnlEdit.Width - 6 - txtComments.Location.X;
		if (num2 > 0)
		{
			txtComments.Width = num2;
		}
		num2 = pnlEdit.Width - 6 - datReceived.Width;
		datReceived.Location = new Point(num2, datReceived.Location.Y);
		num2 = num2 - 6 - lblDate.Width;
		lblDate.Location = new Point(num2, lblName.Location.Y);
		num2 = num2 - 6 - txtName.Location.X;
		if (num2 > 0)
		{
			txtName.Width = num2;
		}
		num2 = pnlNonEdit.Width - 6 - lblDate2.Width;
		lblDate2.Location = new Point(num2, lblFilename.Location.Y);
		num2 = pnlNonEdit.Width - 6 - lblLinkto2.Width;
		lblLinkto2.Location = new Point(num2, lblLinkto2.Location.Y);
		// The last grid column takes up the difference between the left panel width and the sum of
		// all column widths, but only when its new width exceeds 50. A 352-pixel panel, columns
		// summing to 300 and a last column of 100 give 152.
		maxLeftWidth = 0;
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			maxLeftWidth += grid.Columns[i].Width;
		}
		int num4 = pnlLeft.Width - maxLeftWidth;
		int index = grid.Columns.Count - 1;
		maxLeftWidth = grid.Columns[index].Width + num4;
		if (maxLeftWidth > 50)
		{
			grid.Columns[index].Width = maxLeftWidth;
		}
	}

	/// <summary>
	/// Skipped while the main window is minimized. After layout, the icon and message, or a visible
	/// link bar, are placed again for the new size.
	/// </summary>
	private void POIControl_Resize(object sender, EventArgs e)
	{
		if (formMain != null && formMain.WindowState != FormWindowState.Minimized)
		{
			LayoutPanels();
			if (picBox.Visible && picBox.Tag is string)
			{
				ShowFileIcon();
			}
			else if (barFix.Visible)
			{
				ShowFileIcon();
			}
		}
	}

	/// <summary>
	/// Reapplies palette colours to the control, the grid and the panels. Each header cell gets a
	/// centred clone of the grid's header style, and all columns sort automatically on a header
	/// click.
	/// </summary>
	public void ApplyTheme()
	{
		try
		{
			NUIManager.ApplyPalette(this);
			BackColor = NUIManager.Palette.Control;
			AppHelpers.ApplyPaletteToGrid(grid);
			splitter.BackColor = NUIManager.Palette.Control;
			headerStyle = grid.ColumnHeadersDefaultCellStyle.Clone();
			headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				grid.Columns[i].HeaderCell.Style = headerStyle;
				grid.Columns[i].SortMode = DataGridViewColumnSortMode.Automatic;
			}
			pnlRight.FillInfo.Color = (picBox.BackColor = Color.White);
			pnlEdit.FillInfo.Color = (pnlNonEdit.FillInfo.Color = (pnlEmpty.FillInfo.Color = NUIManager.Palette.Control));
			pnlLeft.FillInfo.Color = formMain.color_3;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Dropped files and text are accepted as a copy; anything else is refused.
	/// </summary>
	private void grid_DragEnter(object sender, DragEventArgs e)
	{
		if (e.Data.GetDataPresent(DataFormats.FileDrop))
		{
			e.Effect = DragDropEffects.Copy;
		}
		else if (e.Data.GetDataPresent(DataFormats.Text))
		{
			e.Effect = DragDropEffects.Copy;
		}
		else
		{
			e.Effect = DragDropEffects.None;
		}
	}

	private void grid_DragDrop(object sender, DragEventArgs e)
	{
		HandleDrop(e);
	}

	/// <summary>
	/// Turns dropped data into new entries. It stops when method_0 of the realtime run manager is
	/// true (showing its help), when no project can be opened, or when unsaved edits are not
	/// resolved. Files already listed, matched by path ignoring case, are counted and reported
	/// once. Dropped text becomes a URL entry, an HTML entry through FormAddPOI, or a new RTF file.
	/// </summary>
	private void HandleDrop(DragEventArgs dragEventArgs)
	{
		int duplicateCount = 0;
		List<PoiEntry> list = new List<PoiEntry>();
		try
		{
			if (dragEventArgs.Data == null)
			{
				return;
			}
			if (formMain.GetRealtimeRunManager().method_0())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
				return;
			}
			if (string.IsNullOrEmpty(formMain.GetNotes()) || !File.Exists(formMain.GetNotes()))
			{
				if (!formMain.Documentation.EnsureProjectOpen())
				{
					return;
				}
			}
			if (!ConfirmDiscardChanges())
			{
				return;
			}
			if (dragEventArgs.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string[] files = (string[])dragEventArgs.Data.GetData(DataFormats.FileDrop);
				if (files != null && files.Length != 0)
				{
					bool anyAdded = false;
					for (int i = 0; i < files.Length; i++)
					{
						string text = files[i];
						// Null, empty or missing paths are skipped. Shortcuts are resolved to
						// their target, and .url files to the URL in their InternetShortcut
						// section; an empty result is skipped. The existence check applies to the
						// shortcut file, not to its target.
						if (text == null || !(text != "") || !File.Exists(text))
						{
							continue;
						}
						if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(text), ".lnk"))
						{
							PathStore shortcut = new PathStore(text);
							text = shortcut.FilePath;
							if ("" == text)
							{
								continue;
							}
						}
						else if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(text), ".url"))
						{
							IniFile iniFile = new IniFile(text);
							text = iniFile.ReadSetting("InternetShortcut", "URL", "");
							if ("" == text)
							{
								continue;
							}
						}
						bool alreadyPresent = false;
						for (int j = 0; j < formMain.GetPOIs().Count; j++)
						{
							if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetPOIs()[j].FilePath, text))
							{
								duplicateCount++;
								alreadyPresent = true;
								break;
							}
						}
						if (!alreadyPresent)
						{
							formMain.locationPaths.SetPath(7, Path.GetDirectoryName(text));
							// New entries take the file name without extension as their name and
							// the current time as their date, get the tag of the selected type,
							// and join the main list.
							PoiEntry tPOI = new PoiEntry(text, string.Empty, Path.GetFileNameWithoutExtension(text))
							{
								DateReceived = DateTime.Now
							};
							list.Add(tPOI);
							formMain.Documentation.GetDocumentList().AddSelectedTypeTag(tPOI);
							formMain.GetPOIs().Add(tPOI);
							anyAdded = true;
						}
					}
					// A single duplicate gets its own message; several get one message with their
					// count.
					if (duplicateCount > 0)
					{
						string message;
						if (duplicateCount == 1)
						{
							message = Localizer2.GetLocalizedString("7767");
						}
						else
						{
							message = string.Format(Localizer2.GetLocalizedString("8078"), duplicateCount);
						}
						FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Asterisk);
					}
					// Only when something was added are the type list, the grid and the modified
					// state refreshed.
					if (anyAdded)
					{
						formMain.Documentation.GetDocumentList().RefreshTypeList();
						ApplyFilter();
						formMain.Documentation.MarkDirty();
					}
				}
			}
			else
			{
				if (!dragEventArgs.Data.GetDataPresent(DataFormats.Text))
				{
					return;
				}
				string droppedText;
				try
				{
					droppedText = (string)dragEventArgs.Data.GetData(DataFormats.Text);
				}
				catch (Exception ex)
				{
					FormMessage.ShowText(ex.Message);
					return;
				}
				if (droppedText == null)
				{
					return;
				}
				droppedText = droppedText.Trim();
				PoiEntry tPOI2 = new PoiEntry
				{
					EntityID = string.Empty,
					DateReceived = DateTime.Now
				};
				// Text starting with one of these schemes is stored as a file-source entry whose
				// path and name are the whole text.
				if (droppedText.StartsWith("http://") || droppedText.StartsWith("https://") || droppedText.StartsWith("ftp://") || droppedText.StartsWith("file:///"))
				{
					tPOI2.Source = PoiEntry.PoiSource.File;
					tPOI2.FilePath = droppedText;
					tPOI2.Name = droppedText;
				}
				else if (droppedText.StartsWith("<"))
				{
					tPOI2.Source = PoiEntry.PoiSource.Html;
					tPOI2.HTML = droppedText;
					FormAddPOI formAddPOI = new FormAddPOI(formMain)
					{
						poi = tPOI2
					};
					if (formAddPOI.ShowDialog() == DialogResult.OK)
					{
						if (formAddPOI.poi != null)
						{
							tPOI2 = formAddPOI.poi;
						}
					}
					else
					{
						return;
					}
				}
				else if (!SaveRtfAsNewFile(tPOI2, droppedText, txtRTF))
				{
					// Plain text is saved as a new RTF file chosen by the user; cancelling or a
					// failed save abandons the drop.
					return;
				}
				tPOI2.UpdateMediaType();
				list.Add(tPOI2);
				formMain.Documentation.GetDocumentList().AddSelectedTypeTag(tPOI2);
				formMain.GetPOIs().Add(tPOI2);
				formMain.Documentation.GetDocumentList().RefreshTypeList();
				ApplyFilter();
				formMain.Documentation.MarkDirty();
			}
		}
		catch (Exception ex2)
		{
			AppHelpers.ShowErrorDialog(ex2, null);
		}
		finally
		{
			// Runs even after an error. Edit mode is switched on before the new entries are
			// selected, so ReadSelection shows them in the edit panel.
			if (list.Count > 0)
			{
				formMain.Documentation.SetListToggleChecked(true);
				ReselectPois(list);
			}
		}
	}

	/// <summary>
	/// Asks for a file name, appends ".rtf" when it is missing, and refuses a path that an entry
	/// already uses. The content is put into the rich text box as plain text and saved as RTF.
	/// Modified is then cleared so PromptSaveRtf does not ask about it. On success, poi becomes a
	/// file entry named after the file, extension included.
	/// </summary>
	internal static bool SaveRtfAsNewFile(PoiEntry poi, string content, RichTextBox richTextBox)
	{
		FormMain formMain = AppContext.MainForm;
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		try
		{
			saveFileDialog.Filter = Localizer2.GetLocalizedString("8046");
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
			{
				return false;
			}
			string text = saveFileDialog.FileName;
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(text), ".rtf"))
			{
				text += ".rtf";
			}
			for (int i = 0; i < formMain.GetPOIs().Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetPOIs()[i].FilePath, text))
				{
					content = Localizer2.GetLocalizedString("7767");
					FormMessage.ShowTextWithIcon(content, MessageBoxIcon.Asterisk);
					return false;
				}
			}
			richTextBox.Text = content;
			try
			{
				richTextBox.SaveFile(text, RichTextBoxStreamType.RichText);
			}
			catch (Exception ex)
			{
				FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
				return false;
			}
			richTextBox.Modified = false;
			poi.FilePath = text;
			poi.Source = PoiEntry.PoiSource.File;
			poi.Name = Path.GetFileName(text);
			formMain.locationPaths.SetPath(7, Path.GetDirectoryName(text));
			return true;
		}
		catch (Exception ex2)
		{
			AppHelpers.ShowErrorDialog(ex2, null);
			return false;
		}
		finally
		{
			saveFileDialog.Dispose();
		}
	}

	/// <summary>
	/// Disposes the container of child components before the base class disposes the control.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates the child controls with their starting sizes and places them; the constructor and
	/// LayoutPanels move and resize most of them afterwards. Layout is suspended while they are
	/// added and resumed at the end.
	/// </summary>
	private void InitializeComponent_1()
	{
		pnlLeft = new NUIPanel();
		grid = new ScrollableDataGridView();
		pnlNonEdit = new NUIPanel();
		lblDate2 = new Label();
		lblFilename = new Label();
		lblName2 = new Label();
		lblComments2 = new Label();
		lblLinkto2 = new Label();
		pnlEdit = new NUIPanel();
		lblComments = new Label();
		lblName = new Label();
		lblDate = new Label();
		datReceived = new DropButtonDateTimePicker();
		btnTag = new NButton();
		lblLinkto = new Label();
		lblTags = new Label();
		lblMultiple1 = new Label();
		txtEntity = new CaptionTextBox();
		txtName = new CaptionTextBox();
		txtTags = new CaptionTextBox();
		btnSave = new NButton();
		txtComments = new CaptionTextBox();
		pnlRight = new NUIPanel();
		picBox = new ImageViewer();
		barFix = new StyledToolbar();
		fixCommand = new NCommand();
		lblNoImg = new Label();
		webPOI = new WebBrowser();
		txtRTF = new RichTextBox();
		splitter = new NSplitter();
		pnlEmpty = new NUIPanel();
		mySplitter = new SideSplitter();
		pnlLeft.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)grid).BeginInit();
		pnlNonEdit.SuspendLayout();
		pnlEdit.SuspendLayout();
		pnlRight.SuspendLayout();
		SuspendLayout();
		pnlLeft.Controls.Add(grid);
		pnlLeft.Dock = DockStyle.Left;
		pnlLeft.Location = new Point(0, 0);
		pnlLeft.Name = "pnlLeft";
		pnlLeft.Size = new Size(308, 580);
		pnlLeft.TabIndex = 0;
		grid.AllowUserToAddRows = false;
		grid.AllowUserToDeleteRows = false;
		grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		grid.Location = new Point(16, 22);
		grid.Name = "grid";
		grid.ReadOnly = true;
		grid.Size = new Size(243, 209);
		grid.TabIndex = 20;
		pnlNonEdit.Controls.Add(lblDate2);
		pnlNonEdit.Controls.Add(lblFilename);
		pnlNonEdit.Controls.Add(lblName2);
		pnlNonEdit.Controls.Add(lblComments2);
		pnlNonEdit.Controls.Add(lblLinkto2);
		pnlNonEdit.FillInfo.Draw = false;
		pnlNonEdit.Location = new Point(313, 497);
		pnlNonEdit.Name = "pnlNonEdit";
		pnlNonEdit.Size = new Size(696, 80);
		pnlNonEdit.TabIndex = 40;
		pnlNonEdit.Text = "nuiPanel1";
		lblDate2.AutoSize = true;
		lblDate2.BackColor = Color.Transparent;
		lblDate2.Location = new Point(315, 56);
		lblDate2.Name = "lblDate2";
		lblDate2.Size = new Size(72, 13);
		lblDate2.TabIndex = 26;
		lblDate2.Text = "Last modified:";
		lblFilename.AutoSize = true;
		lblFilename.BackColor = Color.Transparent;
		lblFilename.Location = new Point(6, 56);
		lblFilename.Name = "lblFilename";
		lblFilename.Size = new Size(26, 13);
		lblFilename.TabIndex = 35;
		lblFilename.Text = "File:";
		lblName2.AutoSize = true;
		lblName2.BackColor = Color.Transparent;
		lblName2.Location = new Point(6, 8);
		lblName2.Name = "lblName2";
		lblName2.Size = new Size(38, 13);
		lblName2.TabIndex = 26;
		lblName2.Text = "Name:";
		lblComments2.AutoSize = true;
		lblComments2.BackColor = Color.Transparent;
		lblComments2.Location = new Point(6, 32);
		lblComments2.Name = "lblComments2";
		lblComments2.Size = new Size(59, 13);
		lblComments2.TabIndex = 30;
		lblComments2.Text = "Comments:";
		lblLinkto2.AutoSize = true;
		lblLinkto2.BackColor = Color.Transparent;
		lblLinkto2.Location = new Point(373, 8);
		lblLinkto2.Name = "lblLinkto2";
		lblLinkto2.Size = new Size(42, 13);
		lblLinkto2.TabIndex = 38;
		lblLinkto2.Text = "Link to:";
		pnlEdit.Controls.Add(lblComments);
		pnlEdit.Controls.Add(lblName);
		pnlEdit.Controls.Add(lblDate);
		pnlEdit.Controls.Add(datReceived);
		pnlEdit.Controls.Add(btnTag);
		pnlEdit.Controls.Add(lblLinkto);
		pnlEdit.Controls.Add(lblTags);
		pnlEdit.Controls.Add(lblMultiple1);
		pnlEdit.Controls.Add(txtEntity);
		pnlEdit.Controls.Add(txtName);
		pnlEdit.Controls.Add(txtTags);
		pnlEdit.Controls.Add(btnSave);
		pnlEdit.Controls.Add(txtComments);
		pnlEdit.FillInfo.Draw = false;
		pnlEdit.Location = new Point(313, 407);
		pnlEdit.Name = "pnlEdit";
		pnlEdit.Size = new Size(696, 80);
		pnlEdit.TabIndex = 39;
		pnlEdit.Text = "nuiPanel1";
		lblComments.AutoSize = true;
		lblComments.BackColor = Color.Transparent;
		lblComments.Location = new Point(6, 32);
		lblComments.Name = "lblComments";
		lblComments.Size = new Size(59, 13);
		lblComments.TabIndex = 29;
		lblComments.Text = "Comments:";
		lblName.AutoSize = true;
		lblName.BackColor = Color.Transparent;
		lblName.Location = new Point(6, 8);
		lblName.Name = "lblName";
		lblName.Size = new Size(38, 13);
		lblName.TabIndex = 25;
		lblName.Text = "Name:";
		lblDate.AutoSize = true;
		lblDate.BackColor = Color.Transparent;
		lblDate.Location = new Point(325, 8);
		lblDate.Name = "lblDate";
		lblDate.Size = new Size(77, 13);
		lblDate.TabIndex = 40;
		lblDate.Text = "Date received:";
		datReceived.BackColor = Color.FromArgb(245, 245, 245);
		datReceived.Border.Style = BorderStyle3D.Bump;
		datReceived.CalendarForeColor = Color.FromArgb(0, 0, 0);
		datReceived.CalendarMonthBackground = Color.FromArgb(235, 235, 235);
		datReceived.CalendarTitleBackColor = Color.FromArgb(76, 76, 76);
		datReceived.CalendarTitleForeColor = Color.FromArgb(242, 242, 242);
		datReceived.CalendarTrailingForeColor = Color.FromArgb(153, 153, 153);
		datReceived.CustomFormat = "";
		datReceived.ForeColor = Color.FromArgb(0, 0, 0);
		datReceived.Format = DateTimePickerFormat.Custom;
		datReceived.Location = new Point(403, 4);
		datReceived.Name = "datReceived";
		datReceived.Size = new Size(103, 21);
		datReceived.TabIndex = 39;
		btnTag.Location = new Point(675, 54);
		btnTag.Name = "btnTag";
		btnTag.Size = new Size(18, 18);
		btnTag.TabIndex = 6;
		btnTag.Text = "...";
		btnTag.UseVisualStyleBackColor = false;
		lblLinkto.AutoSize = true;
		lblLinkto.BackColor = Color.Transparent;
		lblLinkto.Location = new Point(6, 56);
		lblLinkto.Name = "lblLinkto";
		lblLinkto.Size = new Size(42, 13);
		lblLinkto.TabIndex = 28;
		lblLinkto.Text = "Link to:";
		lblTags.AutoSize = true;
		lblTags.BackColor = Color.Transparent;
		lblTags.Location = new Point(218, 56);
		lblTags.Name = "lblTags";
		lblTags.Size = new Size(34, 13);
		lblTags.TabIndex = 27;
		lblTags.Text = "Tags:";
		lblMultiple1.AutoSize = true;
		lblMultiple1.BackColor = Color.Transparent;
		lblMultiple1.Location = new Point(512, 8);
		lblMultiple1.Name = "lblMultiple1";
		lblMultiple1.Size = new Size(77, 13);
		lblMultiple1.TabIndex = 37;
		lblMultiple1.Text = "Date received:";
		txtEntity.Caption = null;
		txtEntity.SetPasteFilterEnabled(false);
		txtEntity.Location = new Point(73, 54);
		txtEntity.Name = "txtEntity";
		txtEntity.Size = new Size(139, 18);
		txtEntity.TabIndex = 4;
		txtName.Caption = null;
		txtName.SetPasteFilterEnabled(false);
		txtName.Location = new Point(50, 6);
		txtName.Name = "txtName";
		txtName.Size = new Size(269, 18);
		txtName.TabIndex = 1;
		txtTags.Caption = null;
		txtTags.SetPasteFilterEnabled(false);
		txtTags.Location = new Point(258, 54);
		txtTags.Name = "txtTags";
		txtTags.Size = new Size(414, 18);
		txtTags.TabIndex = 5;
		btnSave.Location = new Point(608, 12);
		btnSave.Name = "btnSave";
		btnSave.Size = new Size(75, 23);
		btnSave.TabIndex = 7;
		btnSave.Text = "Save";
		btnSave.UseVisualStyleBackColor = false;
		txtComments.Caption = null;
		txtComments.SetPasteFilterEnabled(false);
		txtComments.Location = new Point(71, 30);
		txtComments.Name = "txtComments";
		txtComments.Size = new Size(550, 18);
		txtComments.TabIndex = 2;
		pnlRight.BackgroundImageLayout = ImageLayout.Center;
		pnlRight.Controls.Add(picBox);
		pnlRight.Controls.Add(barFix);
		pnlRight.Controls.Add(lblNoImg);
		pnlRight.Controls.Add(webPOI);
		pnlRight.Controls.Add(txtRTF);
		pnlRight.Dock = DockStyle.Top;
		pnlRight.FillInfo.Draw = false;
		pnlRight.Location = new Point(313, 0);
		pnlRight.Name = "pnlRight";
		pnlRight.Size = new Size(706, 337);
		pnlRight.TabIndex = 2;
		pnlRight.Text = "nuiPanel1";
		picBox.BackColor = Color.White;
		picBox.Image = null;
		picBox.Location = new Point(54, 207);
		picBox.Mode = ImageViewer.ViewMode2.Pan;
		picBox.Name = "picBox";
		picBox.PanButton = MouseButtons.Left;
		picBox.ScrollBarVisibility = ScrollBars.Both;
		picBox.Size = new Size(133, 99);
		picBox.StretchToFit = false;
		picBox.TabIndex = 20;
		picBox.Text = "myPictureBox1";
		picBox.Zoom = 1f;
		picBox.PanEnabled = true;
		barFix.Commands.AddRange(new NCommand[1] { fixCommand });
		barFix.HasGripper = false;
		barFix.Location = new Point(324, 167);
		barFix.Name = "barFix";
		barFix.Size = new Size(57, 26);
		barFix.Text = "nToolbar1";
		fixCommand.Properties.Style = CommandStyle.Link;
		fixCommand.Properties.Text = "Fix now";
		lblNoImg.AutoSize = true;
		lblNoImg.BackColor = Color.Transparent;
		lblNoImg.Location = new Point(142, 177);
		lblNoImg.Name = "lblNoImg";
		lblNoImg.Size = new Size(93, 13);
		lblNoImg.TabIndex = 17;
		lblNoImg.Text = "Image unavailable";
		webPOI.AllowWebBrowserDrop = false;
		webPOI.Location = new Point(463, 22);
		webPOI.MinimumSize = new Size(20, 20);
		webPOI.Name = "webPOI";
		webPOI.Size = new Size(139, 139);
		webPOI.TabIndex = 0;
		txtRTF.BackColor = Color.FromArgb(245, 245, 245);
		txtRTF.BorderStyle = BorderStyle.None;
		txtRTF.ForeColor = Color.FromArgb(0, 0, 0);
		txtRTF.Location = new Point(187, 22);
		txtRTF.Name = "txtRTF";
		txtRTF.Size = new Size(139, 139);
		txtRTF.TabIndex = 0;
		txtRTF.Text = "";
		splitter.Location = new Point(308, 0);
		splitter.MinimumSize = new Size(5, 34);
		splitter.MinSize = 309;
		splitter.Name = "splitter";
		splitter.Size = new Size(5, 580);
		splitter.TabIndex = 2;
		splitter.TabStop = false;
		pnlEmpty.FillInfo.Draw = false;
		pnlEmpty.Location = new Point(314, 348);
		pnlEmpty.Name = "pnlEmpty";
		pnlEmpty.Size = new Size(696, 48);
		pnlEmpty.TabIndex = 42;
		pnlEmpty.Text = "nuiPanel1";
		mySplitter.Dock = DockStyle.Top;
		mySplitter.Location = new Point(313, 337);
		mySplitter.MinSize = 150;
		mySplitter.Name = "mySplitter";
		mySplitter.Size = new Size(706, 2);
		mySplitter.TabIndex = 41;
		mySplitter.TabStop = false;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		BackColor = SystemColors.ButtonFace;
		// Docked children are laid out from the last added to the first. pnlLeft, added last,
		// therefore takes the left edge before the top-docked pnlRight and mySplitter fill from
		// the top of what remains.
		base.Controls.Add(pnlEmpty);
		base.Controls.Add(mySplitter);
		base.Controls.Add(pnlRight);
		base.Controls.Add(pnlEdit);
		base.Controls.Add(pnlNonEdit);
		base.Controls.Add(splitter);
		base.Controls.Add(pnlLeft);
		base.Name = "POIControl";
		base.Size = new Size(1019, 580);
		pnlLeft.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)grid).EndInit();
		pnlNonEdit.ResumeLayout(false);
		pnlNonEdit.PerformLayout();
		pnlEdit.ResumeLayout(false);
		pnlEdit.PerformLayout();
		pnlRight.ResumeLayout(false);
		pnlRight.PerformLayout();
		ResumeLayout(false);
	}

	/// <summary>
	/// The popup travels in the button's Tag, set by ShowTagPicker; a button without one does
	/// nothing.
	/// </summary>
	internal static void ClosePopupOnClick(object sender, EventArgs e)
	{
		NButton nButton = (NButton)sender;
		if (nButton.Tag is NPopup)
		{
			(nButton.Tag as NPopup).Close();
		}
	}

	private delegate void DateChangedHandler(DateTime date);

	/// <summary>
	/// Filters applied by ApplyFilter: Layers and Timeseries test entry flags, Photos and Videos
	/// test the media kind, and Documents keeps entries with Unknown media.
	/// </summary>
	public enum SelectionFilter
	{
		All,
		Photos,
		Videos,
		Documents,
		Layers,
		Timeseries
	}
}
