/*
 * Builds and lays out a page-template editor window that sits over the main form. The constructor
 * runs once per window: it calls InitializeComponent, localizes the panel headers, attaches its
 * event handlers and takes its placement from static fields. Those static fields are filled only
 * by the first instance, so later windows reuse the size, position and default styles worked out
 * then. The constructor then calls BuildToolbar, which creates every command, the toolbars and
 * spacers on pnlToolbar, and one prototype print object for each insertable item. The public
 * Get/Is methods give read-only access to the current mode and command states.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Animate;
using PCSWMM.Print;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using PCSWMM;

public partial class FormTemplate : Form, INamedForm
{
	internal const int StateOff = 0;
	internal const int BorderWidth = 1;
	private const string templatesFolder = "Templates";
	internal const string TemplateKey = "Template";
	/// <summary>
	/// Guards the one-time setup of the static fields below. Once set, it stays set, so later
	/// windows skip the screen and viewer measurements.
	/// </summary>
	private static bool isLoading;
	private static Point windowLocation;
	private static Size windowSize;
	private static FormWindowState windowState;
	private static StyleInfo defaultTextStyle;
	private static IconEntry defaultCompass;
	private static IconEntry defaultSequenceIcon;
	private static IconEntry defaultIcon;
	private NCommand CopyCommand;
	private NCommand ExportCommand;
	private NCommand SelectModeCommand;
	private NCommand EditModeCommand;
	private NCommand CdCommand;
	private NCommand ZoomCommand;
	private NCommand FullExtentCommand;
	private NCommand ProfileCommand;
	private NCommand CompassCommand;
	private NCommand ScaleCommand;
	private NCommand SequenceCommand;
	private NCommand GridCommand;
	/// <summary>
	/// Created in BuildToolbar before the first AddPrintCommand call.
	/// </summary>
	private List<NCommand> toolCommands;
	private Video videoPlayer;
	private StyledToolbar printToolbar;
	private NCommand PrintCommand;
	private StyledToolbar fileToolbar;
	private StyledToolbar modeToolbar;
	private NCommand ReportCommand;
	private NLineControl separatorTop;
	private StyledToolbar clipboardToolbar;
	private StyledToolbar objectsToolbar;
	private StyledToolbar smallObjectsToolbar;
	private NLineControl separatorBottom;
	private Panel firstSpacer;
	private Panel secondSpacer;
	private NCommand CutCommand;
	private NCommand CopyEditCommand;
	private NCommand PasteCommand;
	private NCommand DeleteCommand;
	private StyledToolbar extraToolbar;
	private NCommand NewPageCommand;
	private NCommand SaveAsTemplateCommand;
	private NCommand PageMoveCommand;
	private NCommand RenamePageCommand;
	private NCommand SavePageCommand;
	private NCommand DeletePageCommand;
	private NCommand PageToTopCommand;
	private NCommand PageUpCommand;
	private NCommand PageDownCommand;
	private NCommand PageToEndCommand;
	private bool isBusy;
	private FormMain mainForm;
	private StyledToolbar listToolbar;
	private ThemedListBox listBox;
	private NCommand DeleteObjectCommand;
	private NCommand DuplicateObjectCommand;
	private NCommand ObjectMoveCommand;
	private NCommand ObjectUpCommand;
	private NCommand ObjectDownCommand;
	private NCommand ObjectToFrontCommand;
	private NCommand ObjectToBackCommand;
	private TimedContextMenu contextMenu;
	private NCommand MenuDeleteCommand;
	private NCommand MenuDuplicateCommand;
	private NCommand MenuToFrontCommand;
	private NCommand MenuUpCommand;
	private NCommand MenuDownCommand;
	private NCommand MenuToBackCommand;
	private PrintPage currentPage;
	private PageCanvas pageCanvas;
	private List<PCSWMM.Scripts.IFileItem> fileItems;
	private PrintDocument printDocument;
	private CopyPrintPreviewDialog imageDialog;
	private TemplateMode mode;
	private int attributesHeight;
	private int objectsHeight;
	private Timer resizeTimer;
	private int retryCount;
	private bool isResizing;
	private Func<int, bool> objectFilter;
	private Func<int, bool> templateFilter;
	private Size minimumSize;
	private string currentTemplateName;
	private IContainer components;
	private NUIPanel pnlToolbar;
	private NUIPanel pnlLeft;
	private PanelHeader titleTemplates;
	private NGalleryPanel galPages;
	private SideSplitter spltLeft;
	private NUIPanel pnlMain;
	private SideSplitter spltRight;
	private Panel pnlPage;
	private NUIPanel pnlAttributes;
	internal PropertyTabGrid propGrid;
	private PanelHeader titleAttributes;
	private PanelHeader titleObjects;
	private SideSplitter objectsSplitter;
	private NUIPanel pnlObjects;
	private NUIPanel pnlTplToolbar;
	private NUIPanel pnlObjToolbar;
	private NDecorator pnlFilter;
	private ComboBoxWithDefaultText cmbFilter;
	private Label lblFilter;

	public TemplateMode GetMode()
	{
		return mode;
	}

	public bool IsEditModeChecked()
	{
		return EditModeCommand.Checked;
	}

	/// <summary>
	/// Select mode counts as active only while no drag is in progress on the page canvas, even when
	/// the command itself is checked.
	/// </summary>
	public bool IsSelectModeChecked()
	{
		return SelectModeCommand.Checked && !pageCanvas.IsDragging;
	}

	public int GetMapZoomLevel()
	{
		// Passes through whatever the main form's map panel returns from GetRemainingFrames.
		return AppContext.MainForm.MapPanel.GetRemainingFrames();
	}

	/// <summary>
	/// InitializeComponent must run before any line below, because all of them touch
	/// designer-created panels and headers.
	/// </summary>
	public FormTemplate(TemplateMode templateMode)
	{
		AppContext.ApplicationTitle = AppHelpers.GetApplicationTitle();
		PrintableMap.InitializeSharedMap();
		mainForm = AppContext.MainForm;
		mode = templateMode;
		InitializeComponent();
		// With Chinese selected, the window takes the main form's font instead of its designer
		// font.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			Font = mainForm.Font;
		}
		lblFilter.Text = Localizer2.GetLocalizedString("3787") + AppConstants.ColonSeparator();
		titleTemplates.HeaderText = Localizer2.GetLocalizedString("5627");
		titleAttributes.HeaderText = Localizer2.GetLocalizedString("2716");
		titleObjects.HeaderText = Localizer2.GetLocalizedString("5628");
		MinimizeBox = false;
		// The handlers are attached in the constructor so they are in place before Load and Shown
		// fire.
		Load += FormTemplate_Load;
		Shown += FormTemplate_Shown;
		ResizeBegin += FormTemplate_ResizeBegin;
		Resize += FormTemplate_Resize;
		KeyDown += FormTemplate_KeyDown;
		FormClosing += FormTemplate_FormClosing;
		((Control)pnlMain).Resize += pnlMain_Resize;
		((Control)pnlObjects).Resize += pnlObjects_Resize;
		pnlPage.Visible = false;
		spltLeft.paintSuppressed = true;
		objectsSplitter.paintSuppressed = true;
		spltRight.paintSuppressed = true;
		titleAttributes.ShowTopBorder = false;
		titleObjects.ShowTopBorder = false;
		titleTemplates.ShowTopBorder = false;
		titleAttributes.UseAccentText = true;
		titleObjects.UseAccentText = true;
		titleTemplates.UseAccentText = true;
		mainForm.HydraulicPanel.SaveProfileState();
		// Making the main form the owner keeps this window above it, and WinForms closes the
		// window along with its owner.
		Owner = mainForm;
		pnlPage.BackColor = Color.FromArgb(155, 155, 155);
		pnlPage.MouseUp += pnlPage_MouseUp;
		((NDecorator)galPages).FillInfo.FillStyle = (FillStyle)1;
		((NRenderInfo)((NDecorator)galPages).FillInfo).Color = mainForm.color_3;
		// Only the first construction measures the screen and loads the default styles and icons
		// into the static fields.
		if (!isLoading)
		{
			isLoading = true;
			// Both sizes are five sixths of the primary working area. The multiply comes before
			// the integer divide, so for a 1920x1080 area: 1920*5/6 = 1600 and 1080*5/6 = 900.
			int width = Screen.PrimaryScreen.WorkingArea.Width * 5 / 6;
			int height = Screen.PrimaryScreen.WorkingArea.Height * 5 / 6;
			Control viewer = (Control)mainForm.tgis_ViewerWnd_0;
			// If the area left after two left-panel widths is wider, in proportion, than the map
			// viewer, the width is cut to match the viewer's aspect. Example: left panel 200 and
			// viewer 800x800. Then (1600-400)/900 ≈ 1.33 > 1.0, so width = 900*800/800 + 400 =
			// 1300.
			if ((width - ((Control)pnlLeft).Width * 2) * 1.0 / height > viewer.Width * 1.0 / viewer.Height)
			{
				width = (int)(height * viewer.Width * 1.0 / viewer.Height + ((Control)pnlLeft).Width * 2);
			}
			// The width never exceeds the main form's current width.
			if (width > mainForm.Width)
			{
				width = mainForm.Width;
			}
			windowSize = new Size(width, height);
			// Centers the window in the working area. With 1300x900 on 1920x1080 the location is
			// (310, 90).
			windowLocation = new Point((Screen.PrimaryScreen.WorkingArea.Width - windowSize.Width) / 2, (Screen.PrimaryScreen.WorkingArea.Height - windowSize.Height) / 2);
			windowState = FormWindowState.Normal;
			defaultTextStyle = FormStyleSelector.GetDefaultStyle();
			defaultCompass = FormCompassSelector.CreateDefault();
			defaultSequenceIcon = FormIconSelector.FindIcon("seqr1c1", true);
			defaultIcon = FormIconSelector.FindIcon("r1c1", false);
		}
		// Every instance opens with the shared static placement, not a placement of its own.
		Location = windowLocation;
		Size = windowSize;
		WindowState = windowState;
		// The heights start at 550 and 200 before vertical scaling.
		attributesHeight = AppHelpers.ScaleVertical(550);
		objectsHeight = AppHelpers.ScaleVertical(200);
		((Control)pnlAttributes).Height = attributesHeight;
		// If pnlMain is too short for both panels, attributes shrinks so objects keeps its height.
		// Example: pnlMain 600 leaves 600-200 = 400, so attributes drops from 550 to 400 and
		// objects is set to 200.
		int availableHeight = ((Control)pnlMain).Height - objectsHeight;
		if (((Control)pnlAttributes).Height > availableHeight)
		{
			((Control)pnlAttributes).Height = availableHeight;
			((Control)pnlObjects).Height = objectsHeight;
		}
		// Both the title and the toolbar are set up after the size and layout above are in place.
		SetTitle(null);
		BuildToolbar();
		// The help button is attached after BuildToolbar, so the loop that shows toolbar controls
		// at the end of BuildToolbar does not reach it.
		global::HelpButton.AttachTo(pnlToolbar, 116);
	}

	/// <summary>
	/// Creates the commands first, then the toolbars and spacers on pnlToolbar, then fills each
	/// toolbar. Insertable items go through AddPrintCommand with a prototype object, an image, a
	/// label and a flag. The flag is true for map, profile, graph, scale, legend and image. It is
	/// false for compass, text, sequence and grid, and those four get a drop-down arrow and their
	/// own Click handler.
	/// </summary>
	private void BuildToolbar()
	{
		PrintCommand = new NCommand();
		PrintCommand.Properties.TooltipHeading = false;
		// Each tooltip follows the same pattern: the label in bold, two line breaks, then a
		// localized description.
		PrintCommand.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("2242")}</b><br/><br/>" + Localizer2.GetLocalizedString("5631");
		PrintCommand.Click += PrintCommand_Click;
		PrintCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.print48;
		CopyCommand = new NCommand();
		CopyCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.copy24;
		CopyCommand.Properties.Text = Localizer2.GetLocalizedString("8406");
		CopyCommand.Properties.TooltipHeading = false;
		CopyCommand.Properties.TooltipText = $"<b>{CopyCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5632");
		CopyCommand.Properties.Style = (CommandStyle)3;
		CopyCommand.Click += CopyCommand_Click;
		ExportCommand = new NCommand();
		ExportCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.exportImg24;
		ExportCommand.Properties.Text = Localizer2.GetLocalizedString("165");
		ExportCommand.Properties.TooltipHeading = false;
		ExportCommand.Properties.TooltipText = $"<b>{ExportCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5633");
		ExportCommand.Properties.Style = (CommandStyle)3;
		ExportCommand.Click += ExportCommand_Click;
		SelectModeCommand = new NCommand();
		SelectModeCommand.Properties.Text = Localizer2.GetLocalizedString("1285");
		SelectModeCommand.Properties.TooltipHeading = false;
		SelectModeCommand.Properties.TooltipText = $"<b>{SelectModeCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5634");
		SelectModeCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._32_selectMode;
		SelectModeCommand.Properties.Style = (CommandStyle)3;
		SelectModeCommand.Click += SelectModeCommand_Click;
		EditModeCommand = new NCommand();
		EditModeCommand.Properties.Text = Localizer2.GetLocalizedString("599");
		EditModeCommand.Properties.TooltipHeading = false;
		EditModeCommand.Properties.TooltipText = $"<b>{EditModeCommand.Properties.Text}</b><br/><br/>";
		EditModeCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._32_editMode;
		EditModeCommand.Properties.Style = (CommandStyle)3;
		EditModeCommand.Click += EditModeCommand_Click;
		CdCommand = new NCommand();
		CdCommand.Properties.Text = Localizer2.GetLocalizedString("2103");
		CdCommand.Properties.TooltipHeading = false;
		CdCommand.Properties.TooltipText = $"<b>{CdCommand.Properties.Text}</b><br/><br/>";
		CdCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.cd32;
		CdCommand.Properties.Style = (CommandStyle)3;
		CdCommand.Click += CdCommand_Click;
		// Starts a visual group at the select-mode button. Zoom starts a second group.
		SelectModeCommand.Properties.BeginGroup = true;
		videoPlayer = new Video();
		ZoomCommand = new NCommand();
		ZoomCommand.Properties.Text = Localizer2.GetLocalizedString("2250");
		ZoomCommand.Properties.BeginGroup = true;
		ZoomCommand.Properties.TooltipHeading = false;
		ZoomCommand.Properties.TooltipText = $"<b>{ZoomCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5637");
		ZoomCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.zoom32;
		ZoomCommand.Properties.Style = (CommandStyle)3;
		ZoomCommand.Click += ZoomCommand_Click;
		FullExtentCommand = new NCommand();
		FullExtentCommand.Properties.Text = Localizer2.GetLocalizedString("5638");
		FullExtentCommand.Properties.TooltipHeading = false;
		FullExtentCommand.Properties.TooltipText = $"<b>{FullExtentCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5639");
		FullExtentCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._32_fullExtent;
		FullExtentCommand.Properties.Text = Localizer2.GetLocalizedString("84");
		FullExtentCommand.Properties.Style = (CommandStyle)3;
		FullExtentCommand.Click += FullExtentCommand_Click;
		objectsToolbar = MapControl.smethod_16(32, pnlToolbar);
		smallObjectsToolbar = MapControl.smethod_16(24, pnlToolbar);
		secondSpacer = MapControl.smethod_17(pnlToolbar);
		clipboardToolbar = MapControl.smethod_16(24, pnlToolbar);
		modeToolbar = MapControl.smethod_16(32, pnlToolbar);
		firstSpacer = MapControl.smethod_17(pnlToolbar);
		fileToolbar = MapControl.smethod_16(24, pnlToolbar);
		printToolbar = MapControl.smethod_16(48, pnlToolbar);
		((Control)pnlToolbar).Paint += pnlToolbar_Paint;
		separatorTop = MapControl.smethod_18(firstSpacer, pnlToolbar);
		separatorBottom = MapControl.smethod_18(secondSpacer, pnlToolbar);
		((NCommandParent)printToolbar).CommandSize = new Size(48, 48);
		((NCommandParent)fileToolbar).CommandLayout = (CommandLayout)2;
		((NCommandParent)smallObjectsToolbar).CommandLayout = (CommandLayout)2;
		((NCommandParent)clipboardToolbar).CommandLayout = (CommandLayout)2;
		((NCommandParent)modeToolbar).CommandSize = new Size(32, 32);
		((NCommandParent)objectsToolbar).CommandSize = new Size(32, 32);
		toolCommands = new List<NCommand>();
		((NCommandParent)modeToolbar).Commands.AddRange(new NCommand[4] { SelectModeCommand, EditModeCommand, ZoomCommand, FullExtentCommand });
		// A localized format string. Each insertable item fills it with its own label in lower
		// case, so a label "Graph" is passed as "graph".
		string tooltipFormat = Localizer2.GetLocalizedString("5640");
		NCommand mapCommand = AddPrintCommand(new PrintableMap(null), global::PCSWMM.Properties.Resources._32_Map, Localizer2.GetLocalizedString("471"), true);
		mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5641") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		// The map command opens the group of insertable objects.
		mapCommand.Properties.BeginGroup = true;
		// The profile command is added only for the SWMM engine, so ProfileCommand stays null
		// otherwise. It is disabled when either gclass1_0 or the project is missing.
		if (mainForm.IsSwmmEngine())
		{
			mapCommand = AddPrintCommand(new ProfileObject(null, null), global::PCSWMM.Properties.Resources._32_Profile, Localizer2.GetLocalizedString("475"), true);
			ProfileCommand = mapCommand;
			if (mainForm.gclass1_0 == null || mainForm.GetProject() == null)
			{
				mapCommand.Enabled = false;
			}
			mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5642") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		}
		mapCommand = AddPrintCommand(new GraphObject(null, null), global::PCSWMM.Properties.Resources._32_Graph, Localizer2.GetLocalizedString("473"), true);
		mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5643") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		// Kept so the French branch below can shorten its label after mapCommand has been reused.
		NCommand graphCommand = mapCommand;
		CompassObject compassObject = new CompassObject(null);
		compassObject.SelectedIcon = defaultCompass;
		Image image;
		// Uses a new bitmap copied from the default compass icon's picture when there is one.
		// Otherwise it falls back to the built-in compass image.
		if (compassObject.SelectedIcon != null && compassObject.SelectedIcon.Picture != null)
		{
			image = new Bitmap(compassObject.SelectedIcon.Picture);
		}
		else
		{
			image = global::PCSWMM.Properties.Resources.compass;
		}
		CompassCommand = AddPrintCommand(compassObject, image, Localizer2.GetLocalizedString("5644"), false);
		mapCommand = CompassCommand;
		mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5645") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		CompassCommand.Properties.ShowArrowStyle = (ShowArrowStyle)2;
		CompassCommand.Click += CompassCommand_Click;
		mapCommand = AddPrintCommand(new TScale(null, false), global::PCSWMM.Properties.Resources.scale32, Localizer2.GetLocalizedString("5646"), true);
		ScaleCommand = mapCommand;
		mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5647") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		mapCommand = AddPrintCommand(new MapLegend(null), global::PCSWMM.Properties.Resources.legend32, Localizer2.GetLocalizedString("5648"), true);
		mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5649") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		TPrintObject tPrintObject;
		// A default text style with a thumbnail supplies both the button image and the prototype
		// object. Without one, the report image is used and the prototype is left null.
		if (defaultTextStyle != null && defaultTextStyle.thumbnail != null)
		{
			image = new Bitmap(defaultTextStyle.thumbnail);
			tPrintObject = defaultTextStyle.printObject;
		}
		else
		{
			image = global::PCSWMM.Properties.Resources._32_report;
			tPrintObject = null;
		}
		// This also covers a style that has a thumbnail but no print object. The new text box
		// takes defaultTextStyle, which may itself be null.
		if (tPrintObject == null)
		{
			tPrintObject = new TextBoxObject
			{
				Style = defaultTextStyle
			};
		}
		ReportCommand = AddPrintCommand(tPrintObject, image, Localizer2.GetLocalizedString("5650"), false);
		mapCommand = ReportCommand;
		mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5651") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		ReportCommand.Properties.ShowArrowStyle = (ShowArrowStyle)2;
		ReportCommand.Click += ReportCommand_Click;
		// The cast picks the constructor overload that takes a PrintPage.
		SequenceMarker sequenceMarker = new SequenceMarker((PrintPage)null);
		sequenceMarker.SelectedStyle = defaultSequenceIcon;
		// The button image is chosen in order: the preview picture when both a palette and a
		// preview exist, then a labeled render of the picture, then the built-in resource when
		// there is no picture.
		if (sequenceMarker.SelectedStyle.Picture != null)
		{
			if (sequenceMarker.SelectedStyle.Palette != null && sequenceMarker.SelectedStyle.PreviewPicture != null)
			{
				image = sequenceMarker.SelectedStyle.PreviewPicture;
			}
			else
			{
				image = FormIconSelector.RenderLabeledImage(sequenceMarker.SelectedStyle.Picture, sequenceMarker, true);
			}
		}
		else
		{
			image = global::PCSWMM.Properties.Resources.seqr1c1;
		}
		SequenceCommand = AddPrintCommand(sequenceMarker, image, Localizer2.GetLocalizedString("5140"), false);
		mapCommand = SequenceCommand;
		mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5652") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		SequenceCommand.Properties.ShowArrowStyle = (ShowArrowStyle)2;
		SequenceCommand.Click += SequenceCommand_Click;
		mapCommand = AddPrintCommand(new TImage(null), global::PCSWMM.Properties.Resources.image32, Localizer2.GetLocalizedString("5653"), true);
		mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5654") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		IconItem iconItem = new IconItem(null);
		iconItem.SelectedIcon = defaultIcon;
		// Unlike the compass, the icon's picture is used directly with no copy.
		if (iconItem.SelectedIcon != null && iconItem.SelectedIcon.Picture != null)
		{
			image = iconItem.SelectedIcon.Picture;
		}
		else
		{
			image = global::PCSWMM.Properties.Resources.r1c1;
		}
		GridCommand = AddPrintCommand(iconItem, image, Localizer2.GetLocalizedString("5655"), false);
		mapCommand = GridCommand;
		mapCommand.Properties.TooltipText = $"<b>{mapCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5656") + string.Format(tooltipFormat, mapCommand.Properties.Text.ToLower());
		GridCommand.Properties.ShowArrowStyle = (ShowArrowStyle)2;
		GridCommand.Click += GridCommand_Click;
		CutCommand = new NCommand();
		CutCommand.Properties.TooltipHeading = false;
		CutCommand.Properties.Style = (CommandStyle)1;
		CutCommand.Click += CutCommand_Click;
		CutCommand.Properties.BeginGroup = true;
		CopyEditCommand = new NCommand();
		CopyEditCommand.Properties.TooltipHeading = false;
		CopyEditCommand.Properties.Style = (CommandStyle)1;
		CopyEditCommand.Click += CopyEditCommand_Click;
		PasteCommand = new NCommand();
		PasteCommand.Properties.TooltipHeading = false;
		PasteCommand.Properties.ShowArrowStyle = (ShowArrowStyle)1;
		PasteCommand.Click += PasteCommand_Click;
		DeleteCommand = new NCommand();
		DeleteCommand.Properties.TooltipHeading = false;
		DeleteCommand.Click += DeleteCommand_Click;
		// Each label is set before its tooltip because the tooltip is built from the label text.
		CutCommand.Properties.Text = Localizer2.GetLocalizedString("2288");
		CutCommand.Properties.TooltipText = $"<b>{CutCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("8402");
		CopyEditCommand.Properties.Text = Localizer2.GetLocalizedString("451");
		CopyEditCommand.Properties.TooltipText = $"<b>{CopyEditCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("8403");
		PasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
		PasteCommand.Properties.TooltipText = $"<b>{PasteCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("8404");
		DeleteCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		DeleteCommand.Properties.TooltipText = $"<b>{DeleteCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("5666");
		CutCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.cut24;
		CopyEditCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.copy24;
		PasteCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._32_paste;
		DeleteCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._32_deleteShape;
		((NCommandParent)printToolbar).Commands.Add(PrintCommand);
		((Control)printToolbar).Size = new Size(58, 58);
		((NCommandParent)fileToolbar).Commands.Add(CopyCommand);
		((NCommandParent)fileToolbar).Commands.Add(ExportCommand);
		((NCommandParent)fileToolbar).DefaultCommandStyle = (CommandStyle)3;
		fileToolbar.ImageTextRelation = (ImageTextRelation)2;
		((NCommandParent)clipboardToolbar).Commands.Add(CutCommand);
		((NCommandParent)clipboardToolbar).Commands.Add(CopyEditCommand);
		clipboardToolbar.ImageTextRelation = (ImageTextRelation)2;
		// For French, three labels are cut to a fixed number of leading characters plus a period.
		// A 10-character label becomes 6+1 = 7 characters. This runs before the width measurement
		// below, so the shortened select label is the one measured.
		if (Localizer2.GetLanguage() == Localizer2.Languages.French)
		{
			SelectModeCommand.Properties.Text = SelectModeCommand.Properties.Text.Substring(0, 6) + ".";
			graphCommand.Properties.Text = graphCommand.Properties.Text.Substring(0, 5) + ".";
			DeleteCommand.Properties.Text = DeleteCommand.Properties.Text.Substring(0, 4) + ".";
		}
		// Sets all mode buttons to the width of the widest one, capped at 56, and keeps the 32
		// height. Widths 40, 62, 45 and 50 give (56, 32).
		int maxWidth = 0;
		for (int i = 0; i < ((NCommandParent)modeToolbar).Commands.Count; i++)
		{
			if (((NCommandParent)modeToolbar).Commands[i].VisualState.Bounds.Width > maxWidth)
			{
				maxWidth = ((NCommandParent)modeToolbar).Commands[i].VisualState.Bounds.Width;
			}
		}
		if (maxWidth > 56)
		{
			maxWidth = 56;
		}
		((NCommandParent)modeToolbar).CommandSize = new Size(maxWidth, ((NCommandParent)modeToolbar).CommandSize.Height);
		// Shows every control on pnlToolbar at this point: the toolbars, spacers and separator
		// lines created above.
		foreach (object control in ((Control)pnlToolbar).Controls)
		{
			((Control)control).Visible = true;
		}
	}
}
