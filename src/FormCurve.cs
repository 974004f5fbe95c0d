/*
 * Implements a modal curve editor: a list of named curves per curve kind, a name, description and
 * type editor, a three-column grid of index, X and Y, and a ProEssentials chart that replots the
 * grid as it changes. By default each of the eight kinds in CurveKindNames (object types 14 to 21)
 * gets its own tab and list; when formMain.IsEpanetEngine() is true ("Epanet mode" below) one list
 * of object type 7 is used instead. Selecting in a list goes through lstCurve_MouseUp, which
 * commits pending edits with CommitCurrentCurve and loads the next curve with ShowCurve. grid.Tag
 * holds the curve being edited, isLoading stops code-driven changes from setting isDirty, and
 * listChanged and nameMap track each kind until OK writes the flagged lists back to the project.
 * The plotting and layout helpers are internal static, so they need no dialog instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;

public class FormCurve : HelpAwareForm
{
	/// <summary>
	/// Text shown in lblPumpType when FitPumpCurve finds no fit. It is loaded once, when the class
	/// is first used, so ResetCachedStrings does not affect it.
	/// </summary>
	private static readonly string PumpFitFailedText = Localizer2.GetLocalizedString("10405");

	/// <summary>
	/// Format for the fitted pump equation: {0} is the shutoff head a, {1} the signed coefficient b
	/// and {2} the exponent c, for example "Head = 100.00 -0.25(Flow)^2.00".
	/// </summary>
	private const string PumpEquationFormat = "Head = {0} {1}(Flow)^{2}";

	/// <summary>
	/// The smallest gap FitPumpCurve accepts between successive heads and flows, and the smallest
	/// allowed shutoff head, before it tries a fit.
	/// </summary>
	private const double FitTolerance = 0.000001;

	/// <summary>
	/// Each null-initialized static string or array below is a cache that its accessor fills on
	/// first use. ResetCachedStrings sets them all back to null.
	/// </summary>
	private static string emptyNameMessage = null;

	internal const string CurveWord = "Curve";

	/// <summary>
	/// Registry value under "General" that selects the storage plot style: true plots radius and
	/// false plots area. CreateOptionsMenu, PlotCurves and PlotCurveByMode read it, and the two
	/// option commands write it.
	/// </summary>
	internal const string PlotRadiusKey = "Plot Radius";

	/// <summary>
	/// The grid always has at least this many rows, so there are empty rows to type into.
	/// ResetGridRows raises smaller counts to this value: a 3-point curve still gets 100 rows.
	/// </summary>
	private const int MinimumRowCount = 100;

	private static string duplicateNameMessage = null;

	private static string loadDialogTitle = null;

	private static string saveDialogTitle = null;

	private static string fileFilter = null;

	private static string fileHeader = null;

	private static string[] localizedCurveKindNames = null;

	/// <summary>
	/// Invariant kind names. Index i corresponds to object type 14 + i (see
	/// ObjectTypeFromKindIndex), so Pump is type 16, Shape is 18 and Storage is 19. ApplyCurveType
	/// stores these strings in TCurve.CurveType. The order must match the KindXxxIndex constants
	/// and every per-kind localized array.
	/// </summary>
	internal static readonly string[] CurveKindNames = new string[8]
	{
		"Control", "Diversion", "Pump", "Rating", "Shape", "Storage", "Tidal", "Weir"
	};

	/// <summary>
	/// These constants mirror the positions in CurveKindNames. The methods here mostly compare
	/// CurrentObjectType with the literal object types 16, 18 and 19 instead.
	/// </summary>
	internal const int KindControlIndex = 0;

	internal const int KindDiversionIndex = 1;

	internal const int KindPumpIndex = 2;

	internal const int KindRatingIndex = 3;

	internal const int KindShapeIndex = 4;

	internal const int KindStorageIndex = 5;

	internal const int KindTidalIndex = 6;

	internal const int KindWeirIndex = 7;

	/// <summary>
	/// Header arrays are indexed by kind index. The matching unit arrays have a second dimension of
	/// two, chosen by (int)UnitSystem of the project.
	/// </summary>
	private static string[] xColumnHeaders = null;

	private static string[,] xColumnUnits = null;

	private static string[] yColumnHeaders = null;

	private static string[,] yColumnUnits = null;

	private const int PumpTypeCount = 5;

	/// <summary>
	/// Pump sub-types offered in cmbType for Pump curves. The selected index becomes
	/// TCurve.CurveCode, and ApplyCurveType appends CurveCode + 1 to "Pump". LoadCurveToControls
	/// offers the fifth entry only when IsSwmmVersionAtLeast() returns true.
	/// </summary>
	internal static readonly string[] PumpTypeNames = new string[5] { "TYPE1", "TYPE2", "TYPE3", "TYPE4", "TYPE5" };

	private static string[] pumpTypeColumnOneHeaders = null;

	private static string[,] pumpTypeColumnOneUnits = null;

	private static string[] pumpTypeDescriptions = null;

	/// <summary>
	/// Object type of the kind shown last. Because the field is static, it is kept across dialog
	/// instances. It is -1 until CreateTabPages picks the first non-empty kind, and it is updated
	/// on load and on closing.
	/// </summary>
	private static int lastObjectType = -1;

	/// <summary>
	/// Epanet-mode axis headers, one entry for each of the four ModelConstants.LossTypeNames
	/// indexes. InitEpanetHeaders fills them and UpdateEpanetHeaders reads them.
	/// </summary>
	private static string[] epanetXHeaders;

	private static string[] epanetYHeaders;

	/// <summary>
	/// Unit suffixes in " (unit)" form, one per loss type index. They stay null when there is no
	/// Epanet project, and string concatenation then adds nothing to the header.
	/// </summary>
	private string[] epanetXUnits;

	private string[] epanetYUnits;

	/// <summary>
	/// Index into ModelConstants.LossTypeNames that AddNewCurve uses for a new Epanet curve. It is
	/// 1 by default and CurrentPumpTypeIndex in Epanet select mode.
	/// </summary>
	private int newCurveTypeIndex;

	/// <summary>
	/// The loss type index required in Epanet select mode. ValidateEpanetType checks it before OK
	/// is accepted.
	/// </summary>
	internal static int CurrentPumpTypeIndex;

	/// <summary>
	/// ID of the curve to preselect when the lists are filled. ShowCurve updates it, and on OK it
	/// is set to the text selected in the active list.
	/// </summary>
	internal string SelectedCurveId;

	/// <summary>
	/// Object type of the active kind: 14 to 21, or 7 in Epanet mode. A caller may set it before
	/// the dialog is shown; FormCurve_Load falls back to lastObjectType when it is below 14.
	/// </summary>
	internal int CurrentObjectType;

	/// <summary>
	/// Always CurrentObjectType - 14 outside Epanet mode, where it stays 0. It indexes curveLists,
	/// listChanged and the per-kind maps in nameMap.
	/// </summary>
	private int currentKindIndex;

	/// <summary>
	/// Header style reused for the read-only index column. Its selection colors equal its normal
	/// colors, so the row numbers never show as selected.
	/// </summary>
	private DataGridViewCellStyle indexCellStyle;

	private bool graphMaximized;

	/// <summary>
	/// Set when the name, description, type or grid data change while isLoading is false. ShowCurve
	/// and CommitCurrentCurve clear it. Switching curves or tabs, adding a curve and OK commit
	/// first only while it is set.
	/// </summary>
	private bool isDirty;

	/// <summary>
	/// Set by grid_CellBeginEdit, so grid_CellEndEdit marks the curve dirty only for an edit the
	/// user started, not for values written by code.
	/// </summary>
	private bool isEditing;

	/// <summary>
	/// Cell text before the edit, or null when the cell was empty. grid_CellEndEdit restores it
	/// when the new text does not parse as a number.
	/// </summary>
	private string valueBeforeEdit;

	/// <summary>
	/// True only after OK completes. FormCurve_FormClosing turns it into DialogResult.OK; any other
	/// close gives Cancel.
	/// </summary>
	private bool accepted;

	/// <summary>
	/// Flow unit name of the active project. It is used in the Diversion, Pump and Rating headers
	/// and in the Epanet unit suffixes.
	/// </summary>
	private string flowUnits;

	/// <summary>
	/// ID of the curve when it was loaded or last renamed. CommitCurrentCurve compares the edited
	/// name with it to decide whether to run the duplicate check and rename the list entry.
	/// </summary>
	private string originalName;

	/// <summary>
	/// True while code fills the controls, so the TextChanged and SelectedIndexChanged handlers do
	/// not set isDirty. It also stops tabControl_SelectedTabChanged from reacting to its own tab
	/// revert.
	/// </summary>
	private bool isLoading;

	/// <summary>
	/// A left press on the graph sets this flag and any drag while pressed sets mouseDragged.
	/// Graph_MouseUp undoes the zoom only for a press without a drag.
	/// </summary>
	private bool mouseDownOnGraph;

	private bool mouseDragged;

	private FormMain formMain;

	private TimedContextMenu optionsMenu;

	private NCommand plotAreaCommand;

	private NCommand plotRadiusCommand;

	/// <summary>
	/// One flag per list: eight kinds, or one in Epanet mode. A flag is set when a curve in that
	/// list is added, deleted or committed, and only flagged lists are written back on OK.
	/// </summary>
	private bool[] listChanged;

	/// <summary>
	/// Per kind, this holds the id maps read from the project and the names added, renamed or
	/// removed in this dialog. It drives the duplicate checks, new IDs, renames and aliases.
	/// </summary>
	private NameMapTable nameMap;

	/// <summary>
	/// One list per kind. With tabs, each kind has its own ItemGrid. Without tabs, lstCurve serves
	/// the current kind and the other entries stay null. Epanet mode uses lstCurve at index 0.
	/// </summary>
	private ItemGrid[] curveLists;

	/// <summary>
	/// Created only by SetupEpanetMode. PlotCurveFromGrid shows it, together with lblPumpType, only
	/// while a pump fit is drawn.
	/// </summary>
	private Label equationLabel;

	/// <summary>
	/// Created in code by CreateGraph, not by InitializeComponent, and placed by PositionGraph.
	/// </summary>
	private Gigasoft.ProEssentials.Pesgo Graph;

	/// <summary>
	/// The OK button's images are swapped on mouse enter and leave in select mode. The hover image
	/// is made once, from the image the button had on the first hover.
	/// </summary>
	private Image hoverImage;

	private Image normalImage;

	private System.ComponentModel.IContainer components;

	private NButton btnOK;

	private NButton btnCancel;

	private NButton btnSave;

	private NButton btnLoad;

	private Label label18;

	private Label label1;

	private ScrollableDataGridView grid;

	private CaptionTextBox txtName;

	private CaptionTextBox txtDesc;

	private ComboBoxWithDefaultText cmbType;

	private Label lblType;

	private ItemGrid lstCurve;

	private NButton btnDel;

	private NButton btnAdd;

	private Label lblList;

	private Label label2;

	private NButton btnEdit;

	private Label lblPumpType;

	private DataGridViewTextBoxColumn DepthRatio;

	private DataGridViewTextBoxColumn Column1;

	private DataGridViewTextBoxColumn Column2;

	private NCommand copyCommand;

	private NCommand pasteCommand;

	private NCommand clearCommand;

	private NCommand insertFromClipboardCommand;

	private NCommand insertRowCommand;

	private NCommand deleteRowsCommand;

	private NCommand deleteAllCommand;

	private NButton btnOptions;

	private Label lblError;

	private Panel pnlMain;

	private Control4 tabControl;

	private SerializableTextColumn tColumn1;

	private TimedContextMenu gridMenu;

	/// <summary>
	/// The constructor localizes the fixed texts, sizes the client area to the Cancel button and
	/// then branches. Select mode makes the list single-selection, fits the OK button with its
	/// tooltip and hides the tab control. Edit mode builds the tabs, unless Epanet mode sets up its
	/// single list instead. The lists themselves are filled later in FormCurve_Shown, after
	/// FormCurve_Load has chosen the kind.
	/// </summary>
	public FormCurve(FormMain mainForm, bool selectMode, string title, string okTooltip)
	{
		if (mainForm.IsEpanetEngine())
		{
			HelpTopic = 212;
		}
		else
		{
			HelpTopic = 136;
		}
		InitializeComponent();
		// CreateGraph adds the chart to the form's controls so that FormCurve_Load and
		// PositionGraph can place it later.
		CreateGraph();
		((Control)btnOK).Text = Localizer2.GetLocalizedString("4");
		((Control)btnCancel).Text = Localizer2.GetLocalizedString("3");
		((Control)btnSave).Text = Localizer2.GetLocalizedString("114");
		((Control)btnLoad).Text = Localizer2.GetLocalizedString("3888");
		label18.Text = Localizer2.GetLocalizedString("22");
		label1.Text = Localizer2.GetLocalizedString("1811") + AppConstants.ColonSeparator();
		lblType.Text = Localizer2.GetLocalizedString("3890");
		((Control)btnDel).Text = Localizer2.GetLocalizedString("3712");
		((Control)btnAdd).Text = Localizer2.GetLocalizedString("1162");
		lblList.Text = Localizer2.GetLocalizedString("291") + AppConstants.ColonSeparator();
		label2.Text = Localizer2.GetLocalizedString("6738") + AppConstants.ColonSeparator();
		copyCommand.Properties.Text = Localizer2.GetLocalizedString("451");
		pasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
		clearCommand.Properties.Text = Localizer2.GetLocalizedString("243");
		insertFromClipboardCommand.Properties.Text = Localizer2.GetLocalizedString("3893");
		insertRowCommand.Properties.Text = Localizer2.GetLocalizedString("3894");
		deleteRowsCommand.Properties.Text = Localizer2.GetLocalizedString("3895");
		deleteAllCommand.Properties.Text = Localizer2.GetLocalizedString("3896");
		((Control)btnOptions).Text = Localizer2.GetLocalizedString("215");
		Text = Localizer2.GetLocalizedString("3897");
		formMain = mainForm;
		Owner = (Form)mainForm;
		accepted = false;
		// These pump type names are replaced per curve by LoadCurveToControls, and by the loss
		// type names when SetupEpanetMode runs.
		cmbType.AddItems(PumpTypeNames);
		// Shrinks the designer's wide client area so it ends 12 pixels right of and below the
		// Cancel button. Controls placed beyond that edge stay hidden until layout code moves
		// them.
		ClientSize = new Size(((Control)btnCancel).Bounds.Right + 12, ((Control)btnCancel).Bounds.Bottom + 12);
		FormMain.ApplyButtonTheme(this);
		CreateOptionsMenu();
		// Read before SetupEpanetMode runs, because InitEpanetUnits builds the Epanet flow
		// suffixes from it.
		flowUnits = formMain.GetActiveProject().GetUnitSystemName();
		((Control)btnOptions).Click += new EventHandler(btnOptions_Click);
		AppHelpers.SetButtonTooltip(btnAdd, Localizer2.GetLocalizedString("3898"));
		AppHelpers.SetButtonTooltip(btnDel, Localizer2.GetLocalizedString("3899"));
		AppHelpers.SetButtonTooltip(btnOK, Localizer2.GetLocalizedString("3717"));
		AppHelpers.SetButtonTooltip(btnCancel, Localizer2.GetLocalizedString("3718"));
		AppHelpers.SetButtonTooltip(btnEdit, Localizer2.GetLocalizedString("3900"));
		AppHelpers.SetButtonTooltip(btnLoad, Localizer2.GetLocalizedString("3901"));
		AppHelpers.SetButtonTooltip(btnSave, Localizer2.GetLocalizedString("3902"));
		Shown += new EventHandler(FormCurve_Shown);
		pnlMain.Resize += new EventHandler(pnlMain_Resize);
		lstCurve.SetSingleSelection(false);
		cmbType.SelectedIndexChanged += new EventHandler(cmbType_SelectedIndexChanged);
		// Default loss type index for new Epanet curves; Epanet select mode replaces it below.
		newCurveTypeIndex = 1;
		if (selectMode)
		{
			lstCurve.SetSingleSelection(true);
			if (!string.IsNullOrEmpty(title))
			{
				Text = title;
			}
			// Room for the OK button: from the right edge of Save to the right edge of Options,
			// less a 6-pixel gap. FitOkButton sizes the button to fit.
			int num = ((Control)btnOptions).Bounds.Right - ((Control)btnSave).Bounds.Right - 6;
			FormPattern.FitOkButton(btnOK, okTooltip, num, true);
			((Control)btnOK).MouseEnter += new EventHandler(btnOK_MouseEnter);
			((Control)btnOK).MouseLeave += new EventHandler(btnOK_MouseLeave);
			((Control)btnOptions).Location = new System.Drawing.Point(((Control)btnOK).Location.X - 6 - ((Control)btnOptions).Width, ((Control)btnOptions).Location.Y);
			// Without tabs, the panel ends 6 pixels above the row of buttons.
			pnlMain.Height = ((Control)btnAdd).Location.Y - 6 - pnlMain.Location.Y;
			((Control)tabControl).Visible = false;
			if (formMain.IsEpanetEngine())
			{
				SetupEpanetMode();
				// In Epanet select mode, new curves start with the type the caller expects, so
				// they pass ValidateEpanetType.
				newCurveTypeIndex = CurrentPumpTypeIndex;
			}
		}
		else
		{
			if (formMain.IsEpanetEngine())
			{
				SetupEpanetMode();
			}
			else
			{
				// Tabs exist only in edit mode outside Epanet mode. In select mode only lstCurve,
				// for the current kind, is used.
				CreateTabPages();
			}
		}
	}

	/// <summary>
	/// Creates the chart and wires its data hot spot and mouse events. The fixed location here is
	/// temporary until PositionGraph moves the chart.
	/// </summary>
	private void CreateGraph()
	{
		Graph = new Gigasoft.ProEssentials.Pesgo();
		((Control)Graph).Location = new System.Drawing.Point(1238, 47);
		((Control)Graph).Name = "Graph";
		((Control)Graph).Size = new System.Drawing.Size(429, 316);
		((Control)Graph).TabIndex = 50;
		// Clicking a plotted point selects the matching grid row (see Graph_PeDataHotSpot).
		Graph.PeDataHotSpot += new Gigasoft.ProEssentials.Pesgo.DataHotSpotEventHandler(Graph_PeDataHotSpot);
		((Control)Graph).MouseDoubleClick += new MouseEventHandler(Graph_MouseDoubleClick);
		((Control)Graph).MouseDown += new MouseEventHandler(Graph_MouseDown);
		((Control)Graph).MouseMove += new MouseEventHandler(Graph_MouseMove);
		((Control)Graph).MouseUp += new MouseEventHandler(Graph_MouseUp);
		Controls.Add((Control)Graph);
	}

	/// <summary>
	/// Rearranges the editor for Epanet mode. It adds an equation caption above lblPumpType, which
	/// will show the fitted equation, relabels lblType, hides the tabs and Options, prepares the
	/// headers and units, and loads the loss type names into cmbType.
	/// </summary>
	private void SetupEpanetMode()
	{
		equationLabel = new Label();
		lblPumpType.Parent.Controls.Add(equationLabel);
		equationLabel.Location = new System.Drawing.Point(lblPumpType.Location.X, lblType.Location.Y);
		equationLabel.Text = Localizer2.GetLocalizedString("4936") + AppConstants.ColonSeparator();
		lblPumpType.Location = new System.Drawing.Point(equationLabel.Location.X, ((Control)cmbType).Location.Y + 2);
		equationLabel.Visible = false;
		equationLabel.AutoSize = true;
		lblType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();
		pnlMain.Height = ((Control)btnAdd).Location.Y - 6 - pnlMain.Location.Y;
		((Control)tabControl).Visible = false;
		((Control)btnOptions).Visible = false;
		InitEpanetHeaders();
		InitEpanetUnits();
		cmbType.Items.Clear();
		cmbType.AddItems(ModelConstants.LossTypeNames);
		// Setting SelectedIndex runs cmbType_SelectedIndexChanged, which reads the Epanet headers
		// and units, so these must be built just above.
		cmbType.SelectedIndex = 0;
	}

	/// <summary>
	/// X and Y headers for each loss type index. Entries 1 to 3 share the same X header.
	/// </summary>
	private void InitEpanetHeaders()
	{
		string text = Localizer2.GetLocalizedString("905");
		epanetXHeaders = new string[4]
		{
			Localizer2.GetLocalizedString("3103"),
			text,
			text,
			text
		};
		epanetYHeaders = new string[4]
		{
			Localizer2.GetLocalizedString("1828"),
			AppConstants.MessageTitleText,
			Localizer2.GetLocalizedString("9286"),
			Localizer2.GetLocalizedString("9287")
		};
	}

	/// <summary>
	/// Unit suffixes for each loss type. Index 0 takes the first unit string on X and the second on
	/// Y. Indexes 1 to 3 take the flow units on X, and index 2 takes " (%)" on Y. The project's
	/// unit system decides which pair of AppConstants strings is used.
	/// </summary>
	private void InitEpanetUnits()
	{
		epanetXUnits = new string[epanetXHeaders.Length];
		epanetYUnits = new string[epanetYHeaders.Length];
		if (formMain.GetEpanetProject() != null)
		{
			string format;
			string text;
			if (formMain.GetEpanetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
			{
				format = AppConstants.ApplyLabel;
				text = AppConstants.InfoCaption;
			}
			else
			{
				format = AppConstants.CancelLabel;
				text = AppConstants.FileNotFoundMessage;
			}
			format = string.Format(" ({0})", (object)format);
			string text2 = string.Format(" ({0})", (object)flowUnits);
			epanetXUnits[0] = format;
			epanetXUnits[1] = text2;
			epanetXUnits[2] = text2;
			epanetXUnits[3] = text2;
			epanetYUnits[0] = text;
			epanetYUnits[1] = format;
			epanetYUnits[2] = " (%)";
			epanetYUnits[3] = format;
		}
	}

	/// <summary>
	/// Clears every lazily cached localized string and array, so the next accessor call reads it
	/// from Localizer2 again. PumpFitFailedText and the Epanet arrays are not affected.
	/// </summary>
	public static void ResetCachedStrings()
	{
		emptyNameMessage = null;
		duplicateNameMessage = null;
		loadDialogTitle = null;
		saveDialogTitle = null;
		fileFilter = null;
		fileHeader = null;
		localizedCurveKindNames = null;
		xColumnHeaders = null;
		xColumnUnits = null;
		pumpTypeColumnOneHeaders = null;
		pumpTypeColumnOneUnits = null;
		yColumnHeaders = null;
		yColumnUnits = null;
		pumpTypeDescriptions = null;
	}

	/// <summary>
	/// All accessors below follow one pattern: load from Localizer2 on the first call, cache in the
	/// static field, and return the cache until ResetCachedStrings clears it.
	/// </summary>
	private static string EmptyNameMessage()
	{
		if (emptyNameMessage == null)
		{
			emptyNameMessage = Localizer2.GetLocalizedString("3866");
		}
		return emptyNameMessage;
	}

	internal static string DuplicateNameMessage()
	{
		if (duplicateNameMessage == null)
		{
			duplicateNameMessage = Localizer2.GetLocalizedString("3867");
		}
		return duplicateNameMessage;
	}

	private static string LoadDialogTitle()
	{
		if (loadDialogTitle == null)
		{
			loadDialogTitle = Localizer2.GetLocalizedString("3869");
		}
		return loadDialogTitle;
	}

	private static string SaveDialogTitle()
	{
		if (saveDialogTitle == null)
		{
			saveDialogTitle = Localizer2.GetLocalizedString("3870");
		}
		return saveDialogTitle;
	}

	private static string FileFilter()
	{
		if (fileFilter == null)
		{
			fileFilter = Localizer2.GetLocalizedString("3871");
		}
		return fileFilter;
	}

	private static string FileHeader()
	{
		if (fileHeader == null)
		{
			fileHeader = Localizer2.GetLocalizedString("3872");
		}
		return fileHeader;
	}

	/// <summary>
	/// Localized kind names in CurveKindNames order. They are used for tab captions, list labels,
	/// graph subtitles and CurveKindNameFor.
	/// </summary>
	internal static string[] LocalizedCurveKindNames()
	{
		if (localizedCurveKindNames == null)
		{
			localizedCurveKindNames = new string[8]
			{
				Localizer2.GetLocalizedName("1468"),
				Localizer2.GetLocalizedName("1469"),
				Localizer2.GetLocalizedName("1470"),
				Localizer2.GetLocalizedName("1471"),
				Localizer2.GetLocalizedName("1472"),
				Localizer2.GetLocalizedName("1473"),
				Localizer2.GetLocalizedName("1474"),
				Localizer2.GetLocalizedName("9865")
			};
		}
		return localizedCurveKindNames;
	}

	/// <summary>
	/// X header for each kind index. The Pump entry is empty: for Pump curves,
	/// cmbType_SelectedIndexChanged writes the column 1 header from PumpTypeColumnOneHeaders
	/// instead.
	/// </summary>
	private static string[] XColumnHeaders()
	{
		if (xColumnHeaders == null)
		{
			xColumnHeaders = new string[8]
			{
				Localizer2.GetLocalizedString("3874"),
				Localizer2.GetLocalizedString("2119"),
				"",
				AppConstants.MessageTitleText,
				Localizer2.GetLocalizedString("458") + " /",
				Localizer2.GetLocalizedString("458"),
				Localizer2.GetLocalizedString("914"),
				AppConstants.MessageTitleText
			};
		}
		return xColumnHeaders;
	}

	/// <summary>
	/// X units for each kind, with the column chosen by (int)UnitSystem. The Diversion row is not
	/// used, because SelectObjectType uses flowUnits for type 15.
	/// </summary>
	private static string[,] XColumnUnits()
	{
		if (xColumnUnits == null)
		{
			string text = AppConstants.QuestionCaption.Trim();
			string text2 = AppConstants.WarningCaption.Trim();
			xColumnUnits = new string[8, 2]
			{
				{
					Localizer2.GetLocalizedString("109"),
					Localizer2.GetLocalizedString("109")
				},
				{
					"",
					""
				},
				{
					"",
					""
				},
				{ text, text2 },
				{
					Localizer2.GetLocalizedString("8359"),
					Localizer2.GetLocalizedString("8359")
				},
				{ text, text2 },
				{
					Localizer2.GetLocalizedString("8361"),
					Localizer2.GetLocalizedString("8361")
				},
				{ text, text2 }
			};
		}
		return xColumnUnits;
	}

	/// <summary>
	/// Y header for each kind. Headers ending in " /" continue on the unit line that
	/// SelectObjectType adds after "\r\n".
	/// </summary>
	private static string[] YColumnHeaders()
	{
		if (yColumnHeaders == null)
		{
			yColumnHeaders = new string[8]
			{
				Localizer2.GetLocalizedString("3879"),
				Localizer2.GetLocalizedString("3880"),
				Localizer2.GetLocalizedString("905"),
				Localizer2.GetLocalizedString("3880"),
				Localizer2.GetLocalizedString("1159") + " /",
				AppConstants.NameLabel,
				Localizer2.GetLocalizedString("3882"),
				Localizer2.GetLocalizedString("3028")
			};
		}
		return yColumnHeaders;
	}

	/// <summary>
	/// Y units for each kind. SelectObjectType uses flowUnits instead for types 15 to 17, so those
	/// rows are not used there. PlotStorageArea reads row 5 (Storage) for its axis label.
	/// </summary>
	private static string[,] YColumnUnits()
	{
		if (yColumnUnits == null)
		{
			yColumnUnits = new string[8, 2]
			{
				{
					Localizer2.GetLocalizedString("3883"),
					Localizer2.GetLocalizedString("3883")
				},
				{
					"",
					""
				},
				{
					"",
					""
				},
				{
					"",
					""
				},
				{
					Localizer2.GetLocalizedString("8359"),
					Localizer2.GetLocalizedString("8359")
				},
				{
					AppConstants.ConfirmCaption,
					AppConstants.ErrorCaption
				},
				{
					AppConstants.QuestionCaption,
					AppConstants.WarningCaption
				},
				{
					"",
					""
				}
			};
		}
		return yColumnUnits;
	}

	/// <summary>
	/// Column 1 header for each pump type, indexed by cmbType.SelectedIndex, with one entry per
	/// PumpTypeNames item.
	/// </summary>
	internal static string[] PumpTypeColumnOneHeaders()
	{
		if (pumpTypeColumnOneHeaders == null)
		{
			pumpTypeColumnOneHeaders = new string[5]
			{
				Localizer2.GetLocalizedString("1828"),
				Localizer2.GetLocalizedString("458"),
				AppConstants.MessageTitleText,
				Localizer2.GetLocalizedString("458"),
				AppConstants.MessageTitleText
			};
		}
		return pumpTypeColumnOneHeaders;
	}

	/// <summary>
	/// Unit suffixes matching PumpTypeColumnOneHeaders, with the column chosen by (int)UnitSystem.
	/// </summary>
	internal static string[,] PumpTypeColumnOneUnits()
	{
		if (pumpTypeColumnOneUnits == null)
		{
			string text = AppConstants.QuestionCaption.Trim();
			string text2 = AppConstants.WarningCaption.Trim();
			pumpTypeColumnOneUnits = new string[5, 2]
			{
				{
					Localizer2.GetLocalizedString("3875"),
					Localizer2.GetLocalizedString("3876")
				},
				{ text, text2 },
				{ text, text2 },
				{ text, text2 },
				{ text, text2 }
			};
		}
		return pumpTypeColumnOneUnits;
	}

	/// <summary>
	/// Description shown in lblPumpType for each pump type.
	/// </summary>
	private static string[] PumpTypeDescriptions()
	{
		if (pumpTypeDescriptions == null)
		{
			pumpTypeDescriptions = new string[5]
			{
				Localizer2.GetLocalizedString("3884"),
				Localizer2.GetLocalizedString("3885"),
				Localizer2.GetLocalizedString("3886"),
				Localizer2.GetLocalizedString("3887"),
				Localizer2.GetLocalizedString("10666")
			};
		}
		return pumpTypeDescriptions;
	}

	/// <summary>
	/// Builds one tab per curve kind and grays it out when the project's list for that kind
	/// (Lists[14 + i]) is empty. If no kind is remembered yet, it sets lastObjectType to the first
	/// non-empty kind, or to 14 when all are empty. It then takes lstCurve out of pnlMain, shifts
	/// the other editor controls left by the freed width, and lays pnlMain over the tab area to the
	/// right of where each tab's list goes; FormCurve_Shown creates those lists.
	/// </summary>
	private void CreateTabPages()
	{
		for (int i = 0; i < CurveKindNames.Length; i++)
		{
			StyledTabPage page = new StyledTabPage();
			((Control)page).Text = LocalizedCurveKindNames()[i];
			((Control)page).Tag = i;
			if (formMain != null && formMain.GetProject() != null)
			{
				page.SetGrayedOut(formMain.GetProject().Lists[14 + i].Count == 0);
				if (lastObjectType < 14 && formMain.GetProject().Lists[14 + i].Count > 0)
				{
					lastObjectType = 14 + i;
				}
			}
			tabControl.TabPages.Add(page);
		}
		if (lastObjectType < 14)
		{
			lastObjectType = 14;
		}
		((Control)tabControl).Location = new System.Drawing.Point(((Control)btnAdd).Location.X, pnlMain.Location.Y);
		((Control)tabControl).Width = ((Control)btnCancel).Bounds.Right - ((Control)tabControl).Location.X;
		((Control)tabControl).Height = ((Control)btnAdd).Location.Y - 6 - ((Control)tabControl).Location.Y;
		// Width freed by removing the list. With the designer layout this is 174 - 4 = 170 pixels.
		int num = ((Control)txtName).Location.X - lstCurve.Location.X;
		pnlMain.Controls.Remove(lblList);
		pnlMain.Controls.Remove(lstCurve);
		foreach (Control control in pnlMain.Controls)
		{
			control.Location = new System.Drawing.Point(control.Location.X - num, control.Location.Y);
		}
		if (tabControl.SelectedTab != null)
		{
			System.Drawing.Rectangle bounds = ((Control)tabControl.SelectedTab).Bounds;
			// The selected tab's bounds are relative to tabControl. Offsetting them by its
			// location, plus num to leave room for the tab's list, and narrowing by num gives the
			// panel bounds in form coordinates.
			bounds.Offset(((Control)tabControl).Location.X + num, ((Control)tabControl).Location.Y);
			bounds.Width -= num;
			pnlMain.Bounds = bounds;
		}
		else
		{
			// Used when no tab is selected: page left + 5-pixel list margin + list width + 3-pixel
			// gap, and 32 pixels below the top of the tab control.
			pnlMain.Location = new System.Drawing.Point(((Control)tabControl).Location.X + ((Control)tabControl.TabPages[0]).Location.X + 5 + lstCurve.Width + 3, ((Control)tabControl).Location.Y + 32);
			pnlMain.Size = new Size(((Control)btnCancel).Bounds.Right - 6 - pnlMain.Location.X, ((Control)tabControl).Bounds.Bottom - 6 - pnlMain.Location.Y);
		}
		// The panel lies over the tab control instead of inside a page, so it must be in front to
		// stay visible.
		pnlMain.BringToFront();
	}

	private void btnOK_MouseLeave(object sender, EventArgs e)
	{
		if (((ButtonBase)btnOK).Image != null)
		{
			((ButtonBase)btnOK).Image = normalImage;
		}
	}

	private void btnOK_MouseEnter(object sender, EventArgs e)
	{
		// The hover image is built on the first hover only; the original image is kept so
		// MouseLeave can restore it.
		if (((ButtonBase)btnOK).Image != null)
		{
			if (hoverImage == null)
			{
				normalImage = ((ButtonBase)btnOK).Image;
				hoverImage = FormPattern.CreateHoverImage(btnOK);
			}
			((ButtonBase)btnOK).Image = hoverImage;
		}
	}

	/// <summary>
	/// Sets the current kind: type 7 in Epanet mode, otherwise the caller's type, or lastObjectType
	/// when that is below 14. It then styles the grid and creates its blank rows. FormCurve_Shown
	/// runs afterwards and relies on CurrentObjectType being set here.
	/// </summary>
	private void FormCurve_Load(object sender, EventArgs e)
	{
		if (formMain.IsEpanetEngine())
		{
			CurrentObjectType = 7;
		}
		else
		{
			if (CurrentObjectType < 14)
			{
				CurrentObjectType = lastObjectType;
			}
			SelectObjectType(CurrentObjectType);
			lastObjectType = CurrentObjectType;
		}
		((Control)Graph).BringToFront();
		PositionGraph();
		tabControl.CloseTabOnMiddleClick = false;
		grid.BackgroundColor = NUIManager.Palette.Control;
		this.BackColor = NUIManager.Palette.Control;
		lblError.Text = Localizer2.GetLocalizedString("3903");
		// Centers the error label in the space to the right of the description box.
		lblError.Location = new System.Drawing.Point((ClientSize.Width - ((Control)txtDesc).Bounds.Right - lblError.Width) / 2 + ((Control)txtDesc).Bounds.Right, lblError.Location.Y);
		lblError.SendToBack();
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			// Gives each column a third of the grid width less 6; ShowCurve sets the final widths
			// when a curve is loaded.
			grid.Columns[i].Width = grid.Width / 3 - 6;
		}
		NUIManager.ApplyPalette((Control)this);
		grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
		grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
		// Header height passed to StyleGridWithHeader: 50 for Spanish and 35 for other languages.
		int num = ((!(Localizer2.GetLanguage() == Localizer2.Languages.Spanish)) ? 35 : 50);
		AppHelpers.StyleGridWithHeader(grid, num);
		lstCurve.SetRowHeight(LayoutHelpers.ButtonHeight);
		num = grid.RowTemplate.Height;
		// Snaps the grid height to the header plus a whole number of rows. With height 240, header
		// 35 and row height 22: (240 - 35) / 22 = 9 rows, so the height becomes 35 + 9 × 22 = 233.
		int num2 = (grid.Height - grid.ColumnHeadersHeight) / num;
		num2 = grid.ColumnHeadersHeight + num2 * num;
		grid.Height = num2;
		grid.ScrollBars = ScrollBars.Vertical;
		indexCellStyle = grid.ColumnHeadersDefaultCellStyle;
		indexCellStyle.SelectionBackColor = indexCellStyle.BackColor;
		indexCellStyle.SelectionForeColor = indexCellStyle.ForeColor;
		grid.Columns[0].ReadOnly = true;
		grid.Columns[0].DefaultCellStyle = indexCellStyle;
		// Starts with 100 numbered empty rows.
		ResetGridRows(MinimumRowCount);
	}

	/// <summary>
	/// Creates one list and one change flag per kind (one of each in Epanet mode). It fills each
	/// list from the project, preselecting the current curve only in the active kind, and stores
	/// each kind's id maps in nameMap. It then selects the active tab and subscribes to tab changes
	/// only after that, so this first selection does not run tabControl_SelectedTabChanged. Finally
	/// it loads the selected curve through lstCurve_MouseUp.
	/// </summary>
	private void FormCurve_Shown(object sender, EventArgs e)
	{
		try
		{
			Refresh();
			listChanged = ((!formMain.IsEpanetEngine()) ? new bool[CurveKindNames.Length] : new bool[1]);
			nameMap = new NameMapTable(listChanged.Length);
			curveLists = new ItemGrid[listChanged.Length];
			// Each per-tab list runs from below its label to the bottom of the panel.
			int listHeight = pnlMain.Height - 1 - lstCurve.Location.Y;
			int index;
			for (index = 0; index < listChanged.Length; index++)
			{
				listChanged[index] = false;
				if (formMain.IsEpanetEngine())
				{
					curveLists[index] = lstCurve;
				}
				else if (((Control)tabControl).Visible || index + 14 == CurrentObjectType)
				{
					if (((Control)tabControl).Visible)
					{
						Label label = new Label();
						label.AutoSize = true;
						label.Location = new System.Drawing.Point(2, 3);
						label.Text = LocalizedCurveKindNames()[index] + AppConstants.ColonSeparator();
						curveLists[index] = new ItemGrid();
						curveLists[index].SetRowHeight(lstCurve.GetRowHeight());
						curveLists[index].Location = new System.Drawing.Point(5, label.Location.Y + lblList.Height + 3);
						curveLists[index].SetSingleSelection(false);
						curveLists[index].Size = new System.Drawing.Size(lstCurve.Width, listHeight);
						// Per-tab lists share lstCurve's key and mouse handlers, which always act
						// on curveLists[currentKindIndex].
						curveLists[index].KeyUp += new KeyEventHandler(lstCurve_KeyUp);
						curveLists[index].MouseUp += new MouseEventHandler(lstCurve_MouseUp);
						((Control)tabControl.TabPages[index]).Controls.Add(label);
						((Control)tabControl.TabPages[index]).Controls.Add(curveLists[index]);
					}
					else
					{
						curveLists[index] = lstCurve;
					}
				}
				TBaseProject project = formMain.GetActiveProject();
				Dictionary<string, string> dictionaryItems;
				Dictionary<string, string> dictionarySchema;
				if (formMain.IsEpanetEngine())
				{
					project.GetIdMaps(7, out dictionaryItems, out dictionarySchema);
					project.FillGrid(curveLists[index], 7, SelectedCurveId);
				}
				else
				{
					project.GetIdMaps(index + 14, out dictionaryItems, out dictionarySchema);
					// Only the active kind preselects SelectedCurveId; the other kinds are filled
					// with no selection.
					if (index == currentKindIndex)
					{
						project.FillGrid(curveLists[index], index + 14, SelectedCurveId);
					}
					else
					{
						project.FillGrid(curveLists[index], index + 14, string.Empty);
					}
				}
				nameMap.SetMaps(index, dictionarySchema, dictionaryItems);
			}
			if (formMain.IsSwmmEngine())
			{
				// index now holds the active kind and is used for ActiveControl below.
				index = CurrentObjectType - 14;
				if (((Control)tabControl).Visible)
				{
					tabControl.SelectedIndex = index;
					tabControl.SelectedTabChanged += new EventHandler(tabControl_SelectedTabChanged);
				}
				((Control)tabControl).Tag = CurrentObjectType;
			}
			else if (formMain.IsEpanetEngine())
			{
				UpdateEpanetHeaders();
				index = 0;
			}
			// Called with null arguments only to load the list's current selection into the
			// editor.
			lstCurve_MouseUp(null, null);
			ActiveControl = curveLists[index];
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Runs for OK, Cancel and the close box alike. It sets DialogResult from accepted, remembers
	/// the kind for the next dialog and disposes both context menus.
	/// </summary>
	private void FormCurve_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
		}
		lastObjectType = CurrentObjectType;
		Owner = null;
		DisposeMenus();
	}

	private void DisposeMenus()
	{
		AppHelpers.DisposeContextMenu(gridMenu);
		AppHelpers.DisposeContextMenu(optionsMenu);
	}

	/// <summary>
	/// Fits the list (only when there are no tabs), the grid and the graph to the panel height,
	/// leaving 1 pixel at the bottom. The graph width comes from the panel width less 3.
	/// </summary>
	private void pnlMain_Resize(object sender, EventArgs e)
	{
		int num;
		if (!((Control)tabControl).Visible)
		{
			num = pnlMain.Height - 1 - lstCurve.Location.Y;
			lstCurve.Height = num;
		}
		num = pnlMain.Height - 1 - grid.Location.Y;
		grid.Height = num;
		num = pnlMain.Height - 1 - ((Control)Graph).Location.Y;
		((Control)Graph).Height = num;
		((Control)Graph).Width = pnlMain.Width - 3 - ((Control)Graph).Location.X;
	}

	/// <summary>
	/// Each header is the header text, a line break and the unit for the selected loss type. A
	/// selection outside the arrays falls back to index 0.
	/// </summary>
	private void UpdateEpanetHeaders()
	{
		int num = cmbType.SelectedIndex;
		if (num < 0 || num >= epanetXHeaders.Length)
		{
			num = 0;
		}
		grid.Columns[1].HeaderText = epanetXHeaders[num] + "\r\n" + epanetXUnits[num];
		grid.Columns[2].HeaderText = epanetYHeaders[num] + "\r\n" + epanetYUnits[num];
	}

	/// <summary>
	/// Sets CurrentObjectType and currentKindIndex and writes both column headers as header + line
	/// break + unit. The pump type controls are shown only for Pump (16), and Options only for
	/// Storage (19). A type outside 14 to 21 closes the dialog.
	/// </summary>
	private void SelectObjectType(int objectType)
	{
		CurrentObjectType = objectType;
		currentKindIndex = CurrentObjectType - 14;
		if (currentKindIndex >= 0 && currentKindIndex < CurveKindNames.Length)
		{
			string text = XColumnHeaders()[currentKindIndex];
			// Diversion X uses the project's flow unit name in parentheses instead of the unit
			// table.
			if (CurrentObjectType == 15)
			{
				text = text + "\r\n(" + flowUnits + ")";
			}
			else
			{
				// For example, Storage with UnitSystem 1 reads XColumnUnits()[5, 1].
				text = text + "\r\n" + XColumnUnits()[currentKindIndex, (int)formMain.GetProject().UnitSystem];
			}
			grid.Columns[1].HeaderText = text;
			text = YColumnHeaders()[currentKindIndex];
			switch (CurrentObjectType)
			{
			default:
				text = text + "\r\n" + YColumnUnits()[currentKindIndex, (int)formMain.GetProject().UnitSystem];
				break;
			// Types 15 to 17 take the flow unit name on Y instead of the unit table.
			case 15:
			case 16:
			case 17:
				text = text + "\r\n(" + flowUnits + ")";
				break;
			}
			grid.Columns[2].HeaderText = text;
			lblPumpType.Text = string.Empty;
			if (CurrentObjectType == 16)
			{
				lblPumpType.Visible = true;
				lblType.Visible = true;
				((Control)cmbType).Visible = true;
			}
			else
			{
				lblPumpType.Visible = false;
				lblType.Visible = false;
				((Control)cmbType).Visible = false;
			}
			PositionGraph();
			((Control)btnOptions).Visible = CurrentObjectType == 19;
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// If the current curve cannot be committed, the tab is switched back while isLoading is set,
	/// so this handler ignores its own revert. Otherwise the new kind becomes active and its
	/// selection is loaded.
	/// </summary>
	private void tabControl_SelectedTabChanged(object sender, EventArgs e)
	{
		if (!isLoading)
		{
			if (isDirty && !CommitCurrentCurve())
			{
				isLoading = true;
				tabControl.SelectedIndex = currentKindIndex;
				isLoading = false;
				return;
			}
			int num = tabControl.SelectedIndex;
			SelectObjectType(num + 14);
			curveLists[currentKindIndex].FitColumnWidth();
			lstCurve_MouseUp(null, null);
		}
	}

	/// <summary>
	/// Builds an empty curve of the active kind, or of type 7 with the default loss type in Epanet
	/// mode. It gets an ID that nameMap.ContainsAnyName reports as unused, is shown in the editor,
	/// appended and selected in the active list, and its name and the list change are recorded.
	/// CommitCurrentCurve fills in its data later.
	/// </summary>
	private void AddNewCurve()
	{
		TCurve curve;
		if (formMain.IsEpanetEngine())
		{
			curve = new TCurve(7);
			curve.CurveType = ModelConstants.LossTypeNames[newCurveTypeIndex];
		}
		else
		{
			curve = new TCurve(currentKindIndex + 14);
			ApplyCurveType(curve);
		}
		curve.ID = formMain.GetActiveProject().CreateUntakenId(curve.ObjType, new Func<string, bool>(nameMap.ContainsAnyName));
		// ShowCurve makes the new curve grid.Tag before it is added to the list.
		ShowCurve(curve);
		FormTransect.AddAndSelect(curveLists[currentKindIndex], curve);
		nameMap.AddName(currentKindIndex, curve.ID);
		listChanged[currentKindIndex] = true;
	}

	/// <summary>
	/// Loads a curve into the editor while isLoading is set. It records originalName, clears
	/// isDirty and isEditing, makes the curve grid.Tag so later commits write to it, fills the
	/// controls, updates the OK tooltip and sizes the columns.
	/// </summary>
	private void ShowCurve(TCurve curve)
	{
		isLoading = true;
		if (curve == null)
		{
			return;
		}
		originalName = curve.ID;
		isDirty = false;
		isEditing = false;
		SelectedCurveId = curve.ID;
		grid.Tag = curve;
		LoadCurveToControls(curve);
		grid.ClearSelection();
		string text;
		// When btnOK.Tag holds a string containing " * " after its first character, that marker is
		// replaced by localized text naming the curve, and the result becomes the tooltip.
		if ((text = ((Control)btnOK).Tag as string) != null)
		{
			string text2 = " * ";
			if (text != null && text.IndexOf(text2) > 0)
			{
				text = text.Replace(text2, string.Format(Localizer2.GetLocalizedString("3904"), (object)curve.ID));
				btnOK.ButtonProperties.TooltipInfo.ContentText = text;
			}
		}
		grid.Columns[0].Width = AppHelpers.ScaleHorizontal(30);
		// Columns 1 and 2 split the width left after the scaled 30-pixel index column, one border
		// pixel and the scrollbar. For a grid 218 wide with a 17-pixel scrollbar: (218 - 30 - 1 -
		// 17) / 2 = 85 each.
		int num = (grid.Width - grid.Columns[0].Width - 1 - grid.ScrollBarWidth) / 2;
		grid.Columns[1].Width = num;
		grid.Columns[2].Width = num;
		grid.SyncScrollBars();
		isLoading = false;
	}

	/// <summary>
	/// Replaces all rows with max(rowCount, 100) numbered empty rows: 250 gives 250 rows, while 0
	/// or 3 give 100.
	/// </summary>
	private void ResetGridRows(int rowCount)
	{
		grid.Rows.Clear();
		rowCount = Math.Max(rowCount, MinimumRowCount);
		grid.Rows.Add(rowCount);
		for (int i = 0; i < rowCount; i++)
		{
			grid.Rows[i].Cells[0].Value = i + 1;
		}
		grid.SyncScrollBars();
	}

	/// <summary>
	/// Copies the name, description, type and points into the controls. X values are written from
	/// the top and every row below them is cleared, and Y values are handled the same way
	/// separately, so lists of different lengths leave rows with only one value. On any exception
	/// the grid returns to 100 empty rows and grid.Tag is cleared, so that curve cannot be
	/// committed.
	/// </summary>
	private void LoadCurveToControls(TCurve curve)
	{
		try
		{
			((Control)txtName).Text = curve.ID;
			((Control)txtDesc).Text = curve.Comment;
			if (formMain.IsEpanetEngine())
			{
				// The stored type is matched to a loss type name by FindPrefixIndex, with 4 as its
				// last argument. When nothing matches, index 1 is used and written back to the
				// curve.
				int num = AppHelpers.FindPrefixIndex(curve.CurveType, ModelConstants.LossTypeNames, 4);
				if (num < 0)
				{
					num = 1;
					curve.CurveType = ModelConstants.LossTypeNames[1];
				}
				cmbType.SelectedIndex = num;
			}
			else if (CurrentObjectType == 16)
			{
				((Control)cmbType).Visible = true;
				lblType.Visible = true;
				cmbType.Items.Clear();
				// TYPE5 is offered only when IsSwmmVersionAtLeast() is true. Setting SelectedIndex
				// to CurveCode then runs cmbType_SelectedIndexChanged, which writes the pump
				// headers without marking the curve dirty because isLoading is set.
				int num = ((!formMain.IsSwmmVersionAtLeast()) ? (PumpTypeNames.Length - 1) : PumpTypeNames.Length);
				for (int i = 0; i < num; i++)
				{
					cmbType.Items.Add(PumpTypeNames[i]);
				}
				cmbType.SelectedIndex = curve.CurveCode;
			}
			else
			{
				((Control)cmbType).Visible = false;
				lblType.Visible = false;
			}
			grid.ScrollBars = ScrollBars.Vertical;
			ResetGridRows(curve.Xdata.Count);
			for (int i = 0; i < curve.Xdata.Count; i++)
			{
				grid.Rows[i].Cells[1].Value = curve.Xdata[i];
			}
			for (int i = curve.Xdata.Count; i < grid.Rows.Count; i++)
			{
				grid.Rows[i].Cells[1].Value = null;
			}
			for (int i = 0; i < curve.Ydata.Count; i++)
			{
				grid.Rows[i].Cells[2].Value = curve.Ydata[i];
			}
			for (int i = curve.Ydata.Count; i < grid.Rows.Count; i++)
			{
				grid.Rows[i].Cells[2].Value = null;
			}
			grid.FirstDisplayedScrollingRowIndex = 0;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			ResetGridRows(0);
			grid.Tag = null;
		}
	}

	/// <summary>
	/// Fills any grid with a curve's points, first replacing the columns with three unnamed ones if
	/// the grid does not have exactly three. Only min(Xdata.Count, Ydata.Count) rows are added and
	/// column 0 stays empty. A positive scale multiplies both X and Y, so 0.5 turns (4, 10) into
	/// (2, 5); a zero or negative scale copies the values unchanged. A null grid or curve does
	/// nothing.
	/// </summary>
	internal static void FillGridFromCurve(DataGridView dataGridView, TCurve curve, float scale)
	{
		if (curve != null && dataGridView != null)
		{
			if (dataGridView.Columns.Count != 3)
			{
				dataGridView.Columns.Clear();
				for (int i = 0; i < 3; i++)
				{
					dataGridView.Columns.Add("", "");
				}
			}
			dataGridView.Rows.Clear();
			int num = curve.Xdata.Count;
			if (num > curve.Ydata.Count)
			{
				num = curve.Ydata.Count;
			}
			object[] array = new object[3];
			for (int i = 0; i < num; i++)
			{
				array[0] = "";
				if (scale > 0f)
				{
					array[1] = curve.Xdata[i] * scale;
					array[2] = curve.Ydata[i] * scale;
				}
				else
				{
					array[1] = curve.Xdata[i];
					array[2] = curve.Ydata[i];
				}
				dataGridView.Rows.Add(array);
			}
		}
	}

	/// <summary>
	/// When the realtime run manager's method_0() returns true, its ShowHelp runs and nothing is
	/// saved. Otherwise the chosen folder is stored under location path 19 and SaveCurveFile writes
	/// the grid. Errors are shown, and the dialog is disposed in every case.
	/// </summary>
	private void btnSave_Click(object sender, EventArgs e)
	{
		if (formMain.GetRealtimeRunManager().method_0())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		SaveFileDialog saveFileDialog = CreateSaveDialog();
		try
		{
			if (saveFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				formMain.locationPaths.SetPath(19, Path.GetDirectoryName(saveFileDialog.FileName));
				SaveCurveFile(saveFileDialog.FileName);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			saveFileDialog.Dispose();
		}
	}

	/// <summary>
	/// Writes the text format that btnLoad_Click reads: a header line, the description, then one "X
	/// Y" line for each grid row whose two cells are both non-empty, in grid order. Values are
	/// written as cell text without validation. FileMode.Create overwrites an existing file.
	/// </summary>
	private void SaveCurveFile(string fileName)
	{
		using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
		using (StreamWriter streamWriter = new StreamWriter(stream, AppHelpers.DefaultEncoding()))
		{
			streamWriter.WriteLine(FileHeader());
			string text = ((Control)txtDesc).Text;
			// CRLF pairs inside the description become single CR characters. The replacement is
			// skipped when the first CRLF is at position 0.
			if (!string.IsNullOrEmpty(text) && text.IndexOf("\r\n") > 0)
			{
				text = text.Replace("\r\n", "\r");
			}
			streamWriter.WriteLine(text);
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				if (grid.Rows[i].Cells[1].Value != null && grid.Rows[i].Cells[2].Value != null)
				{
					text = grid.Rows[i].Cells[1].Value.ToString();
					string text2 = grid.Rows[i].Cells[2].Value.ToString();
					if (text2.Length > 0 && text.Length > 0)
					{
						streamWriter.WriteLine(text + " " + text2);
					}
				}
			}
		}
	}

	private SaveFileDialog CreateSaveDialog()
	{
		return new SaveFileDialog
		{
			Title = SaveDialogTitle(),
			Filter = FileFilter(),
			InitialDirectory = formMain.locationPaths.GetPath(19),
			FileName = "*.dat"
		};
	}

	/// <summary>
	/// Unless the realtime run manager blocks editing, this reads a file in the SaveCurveFile
	/// format. The first two lines (header and description) are skipped, and each later line with
	/// at least two tab- or space-separated fields fills columns 1 and 2 of the next row. Existing
	/// values are cleared but the rows are kept, and rows are added when the file has more data
	/// lines than the grid has rows. The description box is not changed. The data is only marked
	/// dirty and plotted; it reaches the curve on the next commit.
	/// </summary>
	private void btnLoad_Click(object sender, EventArgs e)
	{
		if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			try
			{
				openFileDialog.Title = LoadDialogTitle();
				openFileDialog.Filter = FileFilter();
				openFileDialog.FileName = "*.dat";
				openFileDialog.CheckFileExists = true;
				openFileDialog.AddExtension = true;
				openFileDialog.InitialDirectory = formMain.locationPaths.GetPath(19);
				if (openFileDialog.ShowDialog() != DialogResult.Cancel)
				{
					formMain.locationPaths.SetPath(19, Path.GetDirectoryName(openFileDialog.FileName));
					string[] array = AppHelpers.ReadTextLines(openFileDialog.FileName);
					// Fewer than three lines means there is no data line, so an error is shown and
					// the grid is left unchanged.
					if (array != null && array.Length >= 3)
					{
						grid.ClearSelection();
						for (int i = 0; i < grid.Rows.Count; i++)
						{
							grid.Rows[i].Cells[1].Value = null;
							grid.Rows[i].Cells[2].Value = null;
						}
						int pointCount = array.Length - 2;
						if (grid.Rows.Count < pointCount)
						{
							grid.Rows.Add(pointCount - grid.Rows.Count);
						}
						int rowIndex = 0;
						char[] separator = new char[2] { '\t', ' ' };
						for (int i = 2; i < array.Length; i++)
						{
							// Both "0.5\t12.3" and "0.5   12.3" give the fields "0.5" and "12.3";
							// any further fields are ignored.
							string[] fields = array[i].Split(separator, StringSplitOptions.RemoveEmptyEntries);
							if (fields.Length >= 2)
							{
								grid.Rows[rowIndex].Cells[1].Value = fields[0];
								grid.Rows[rowIndex].Cells[2].Value = fields[1];
								rowIndex++;
							}
						}
						isDirty = true;
						((Control)txtDesc).Focus();
						RefreshGraph();
					}
					else
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3905"), MessageBoxIcon.Hand);
					}
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			finally
			{
				openFileDialog.Dispose();
			}
		}
		else
		{
			formMain.GetRealtimeRunManager().ShowHelp();
		}
	}

	/// <summary>
	/// Validates the name and writes the editor back into the curve held in grid.Tag. It returns
	/// false, changing nothing, when the name is empty, contains separator characters, is longer
	/// than 31 characters in Epanet mode, or duplicates another name. A rename updates the list
	/// entry and nameMap before the data is copied. It returns true with nothing to do when no
	/// curve is loaded, and false when the realtime run manager blocks editing.
	/// </summary>
	private bool CommitCurrentCurve()
	{
		if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
		{
			TCurve curve = (TCurve)grid.Tag;
			if (curve == null)
			{
				return true;
			}
			string text = ((Control)txtName).Text.Trim();
			if (text.Length == 0)
			{
				FormMessage.ShowTextWithIcon(EmptyNameMessage(), MessageBoxIcon.Hand);
				((Control)txtName).Focus();
				return false;
			}
			if (AppHelpers.ContainsSeparatorChars(text))
			{
				AppHelpers.ShowFailureMessage();
				((Control)txtName).Focus();
				((TextBoxBase)txtName).SelectAll();
				return false;
			}
			if (formMain.IsEpanetEngine() && text.Length > 31)
			{
				// Any "255" in the formatted message is replaced by 31 to match this check.
				FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3677"), (object)"Name", (object)text).Replace("255", 31.ToString()), Text, MessageBoxIcon.Hand);
				((Control)txtName).Focus();
				return false;
			}
			// The duplicate check and list rename run only when the name changed, so an unchanged
			// name never collides with itself.
			if (text != originalName)
			{
				if (nameMap.ContainsName(text))
				{
					FormMessage.ShowTextWithIcon(DuplicateNameMessage(), MessageBoxIcon.Hand);
					((TextBoxBase)txtName).SelectAll();
					((Control)txtName).Focus();
					return false;
				}
				FormTransect.RenameEntry(curveLists[currentKindIndex], originalName, text, nameMap.GetAliases(currentKindIndex), nameMap.GetFields(currentKindIndex));
				originalName = text;
			}
			curve.ID = text;
			curve.Comment = ((Control)txtDesc).Text;
			if (formMain.IsEpanetEngine())
			{
				curve.CurveType = ((Control)cmbType).Text;
			}
			else
			{
				ApplyCurveType(curve);
			}
			// Points are rebuilt from every row where both cells hold a value, in row order; rows
			// with only one value are skipped.
			curve.Ydata.Clear();
			curve.Xdata.Clear();
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				if (grid.Rows[i].Cells[1].Value != null && grid.Rows[i].Cells[2].Value != null)
				{
					curve.Xdata.Add(AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[1].Value));
					curve.Ydata.Add(AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[2].Value));
				}
			}
			listChanged[currentKindIndex] = true;
			isDirty = false;
			return true;
		}
		formMain.GetRealtimeRunManager().ShowHelp();
		return false;
	}

	/// <summary>
	/// Sets the curve's type to the active kind's invariant name. For Pump it also stores cmbType's
	/// index as CurveCode (selecting index 0 first if nothing is selected) and appends CurveCode +
	/// 1, so index 2 gives "Pump3".
	/// </summary>
	private void ApplyCurveType(TCurve curve)
	{
		curve.CurveType = CurveKindNames[currentKindIndex];
		if (CurrentObjectType == 16)
		{
			if (cmbType.SelectedIndex < 0)
			{
				cmbType.SelectedIndex = 0;
			}
			curve.CurveCode = cmbType.SelectedIndex;
			curve.CurveType = curve.CurveType + (curve.CurveCode + 1).ToString();
		}
	}

	/// <summary>
	/// Commits pending edits first; on failure the dialog stays open. The form is disabled while
	/// the lists are written, and re-enabled before it closes (Mono doesn't close a disabled form).
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		// Continues only when nothing is pending or the commit succeeds; otherwise the dialog
		// stays as it is.
		if (!isDirty || CommitCurrentCurve())
		{
			try
			{
				Enabled = false;
				// Returning early here or after a cancelled rename prompt leaves the dialog open;
				// the finally block re-enables it.
				if (ValidateEpanetType())
				{
					if (AnyListChanged())
					{
						if (!ConfirmRenames())
						{
							// Choosing Cancel in the rename prompt keeps the dialog open and
							// writes nothing.
							return;
						}
						// Aliases are applied and lists saved only after the rename prompt, and
						// only for flagged lists.
						nameMap.ApplyAliases(listChanged, new Func<string, int>(GetCurveCategory));
						SaveListsToProject();
						formMain.RefreshAttributesAsync();
					}
					// In edit mode (multiple selection) the selected rows become the project's
					// current items; select mode skips this.
					if (!lstCurve.GetSingleSelection())
					{
						StoreSelection();
					}
					// SelectedCurveId holds the active list's selected text once the dialog has
					// closed.
					SelectedCurveId = curveLists[currentKindIndex].GetSelectedText();
					accepted = true;
					Enabled = true;
					Close();
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			finally
			{
				if (!IsDisposed)
				{
					Enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Applies only in Epanet select mode: the chosen loss type must equal CurrentPumpTypeIndex.
	/// Otherwise a message names the expected type and OK is refused.
	/// </summary>
	private bool ValidateEpanetType()
	{
		if (lstCurve.GetSingleSelection() && formMain.IsEpanetEngine() && cmbType.SelectedIndex != CurrentPumpTypeIndex)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("9288"), (object)ModelConstants.LossTypeNames[CurrentPumpTypeIndex]), MessageBoxIcon.Hand);
			((Control)cmbType).Focus();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Calls ApplyStableStateAt, then records the selected row of each list as the project's
	/// current item for its object type (only type 7 in Epanet mode). Kinds without a list are
	/// skipped.
	/// </summary>
	private void StoreSelection()
	{
		if (formMain.IsEpanetEngine())
		{
			formMain.ApplyStableStateAt(7);
			formMain.GetEpanetProject().CurrentItem[7] = curveLists[0].GetSelectedRow();
			return;
		}
		formMain.ApplyStableStateAt(lastObjectType);
		for (int i = 0; i < curveLists.Length; i++)
		{
			if (curveLists[i] != null)
			{
				formMain.GetProject().CurrentItem[i + 14] = curveLists[i].GetSelectedRow();
			}
		}
	}

	private bool AnyListChanged()
	{
		for (int i = 0; i < listChanged.Length; i++)
		{
			if (listChanged[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// For each flagged kind that has a list, replaces the project list (Lists[14 + i]) with the
	/// curves in the dialog list, in list order. When two entries share an ID, the first one is
	/// kept. Unflagged kinds are left untouched.
	/// </summary>
	private void SaveListsToProject()
	{
		if (formMain.IsEpanetEngine())
		{
			SaveEpanetList();
			return;
		}
		for (int i = 0; i < curveLists.Length; i++)
		{
			if (listChanged[i] && curveLists[i] != null)
			{
				int num = i + 14;
				formMain.GetProject().Lists[num].Clear();
				for (int j = 0; j < curveLists[i].Items.method_2(); j++)
				{
					TObject tObject = (TObject)curveLists[i].Items.method_10(j).Value;
					if (!formMain.GetProject().Lists[num].ContainsKey(tObject.ID))
					{
						formMain.GetProject().Lists[num].Add(tObject.ID, tObject);
					}
				}
			}
		}
		formMain.GetProject().SetHasChanged(false);
		formMain.RefreshStatusSafe(true);
	}

	/// <summary>
	/// The same replacement for the single Epanet list, which is project list 7.
	/// </summary>
	private void SaveEpanetList()
	{
		if (listChanged[0] && curveLists[0] != null)
		{
			formMain.GetEpanetProject().Lists[7].Clear();
			for (int i = 0; i < curveLists[0].Items.method_2(); i++)
			{
				TObject tObject = (TObject)curveLists[0].Items.method_10(i).Value;
				if (!formMain.GetEpanetProject().Lists[7].ContainsKey(tObject.ID))
				{
					formMain.GetEpanetProject().Lists[7].Add(tObject.ID, tObject);
				}
			}
			formMain.GetEpanetProject().SetHasChanged(false);
			formMain.RefreshStatusSafe(true);
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		accepted = false;
		Close();
	}

	/// <summary>
	/// Marks the curve dirty unless loading, then updates the headers for the new type (and,
	/// outside Epanet mode, the pump description), treating a negative index as 0. The type is
	/// applied to the loaded curve at once and the graph is replotted, so the new type shows
	/// immediately; pump codes 0 and 1, for example, plot as steps.
	/// </summary>
	private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (!isLoading)
		{
			isDirty = true;
		}
		int num = cmbType.SelectedIndex;
		if (num < 0)
		{
			num = 0;
		}
		if (formMain.IsEpanetEngine())
		{
			UpdateEpanetHeaders();
		}
		else
		{
			grid.Columns[1].HeaderText = PumpTypeColumnOneHeaders()[num] + "\r\n" + PumpTypeColumnOneUnits()[num, (int)formMain.GetProject().UnitSystem];
			lblPumpType.Text = PumpTypeDescriptions()[num];
		}
		TCurve curve = (TCurve)grid.Tag;
		if (curve != null)
		{
			if (formMain.IsEpanetEngine())
			{
				curve.CurveType = ((Control)cmbType).Text;
			}
			else
			{
				ApplyCurveType(curve);
			}
		}
		RefreshGraph();
	}

	/// <summary>
	/// Records the cell's value before editing so an invalid entry can be undone.
	/// </summary>
	private void grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
	{
		if (grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == null)
		{
			valueBeforeEdit = null;
		}
		else
		{
			valueBeforeEdit = grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();
		}
		isEditing = true;
	}

	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		if (grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value != null)
		{
			string text = grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();
			try
			{
				Convert.ToDouble(text);
				// The curve becomes dirty only for an edit the user started (isEditing).
				if (isEditing && !isDirty)
				{
					isDirty = true;
				}
				RefreshGraph();
				isEditing = false;
			}
			catch (Exception ex)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("99"), (object)text) + ex.Message, MessageBoxIcon.Hand);
				grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = valueBeforeEdit;
			}
		}
	}

	/// <summary>
	/// Commits the current curve first when it is dirty, so its edits are kept. It then adds the
	/// new curve, removes the gray from the tab and enables the editor.
	/// </summary>
	private void btnAdd_Click(object sender, EventArgs e)
	{
		if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
		{
			if (!isDirty || CommitCurrentCurve())
			{
				AddNewCurve();
				if (tabControl.TabPages.Count > 0)
				{
					StyledTabPage page = tabControl.SelectedTab as StyledTabPage;
					if (page != null)
					{
						page.SetGrayedOut(false);
						((Control)tabControl).Refresh();
					}
				}
				RefreshGraph();
				SetEditorEnabled(true);
				((Control)txtName).Focus();
			}
		}
		else
		{
			formMain.GetRealtimeRunManager().ShowHelp();
		}
	}

	/// <summary>
	/// Removes every selected entry from the active list and from nameMap, and drops pending edits
	/// by clearing isDirty, so nothing is committed. It then reloads the editor for the new
	/// selection and grays the tab when the list is empty. Project lists change only when OK is
	/// pressed.
	/// </summary>
	private void btnDel_Click(object sender, EventArgs e)
	{
		FormTransect.RemoveSelectedEntries(curveLists[currentKindIndex], nameMap.GetFields(currentKindIndex), nameMap.GetAliases(currentKindIndex));
		isDirty = false;
		lstCurve_MouseUp(null, null);
		listChanged[currentKindIndex] = true;
		if (curveLists[currentKindIndex].Items.method_2() == 0)
		{
			StyledTabPage page = tabControl.SelectedTab as StyledTabPage;
			if (page != null)
			{
				page.SetGrayedOut(true);
				((Control)tabControl).Refresh();
			}
		}
	}

	/// <summary>
	/// Enables or disables every editing control. Disabling clears the grid rows and both text
	/// boxes but keeps isDirty as it was, because clearing the text runs the TextChanged handlers.
	/// The graph stays when exactly one item is selected; otherwise it is hidden and lblError is
	/// shown.
	/// </summary>
	private void SetEditorEnabled(bool enabled)
	{
		((Control)txtName).Enabled = enabled;
		((Control)txtDesc).Enabled = enabled;
		((Control)btnEdit).Enabled = enabled;
		grid.Enabled = enabled;
		((Control)Graph).Enabled = enabled;
		((Control)cmbType).Enabled = enabled;
		((Control)btnSave).Enabled = enabled;
		((Control)btnLoad).Enabled = enabled;
		if (!enabled)
		{
			grid.Rows.Clear();
			bool wasDirty = isDirty;
			((Control)txtName).Text = null;
			((Control)txtDesc).Text = null;
			isDirty = wasDirty;
			if (curveLists[currentKindIndex] != null && curveLists[currentKindIndex].GetSelectedItems() != null && curveLists[currentKindIndex].GetSelectedItems().Count == 1)
			{
				RefreshGraph();
				return;
			}
			((Control)Graph).Visible = false;
			lblError.Visible = true;
		}
	}

	/// <summary>
	/// The central selection handler, also called with null arguments after tab changes, deletions
	/// and key presses. A dirty curve is committed first; if that fails, the previous curve is
	/// selected again and nothing else changes. With no curve or several curves selected the editor
	/// is disabled, and several are overlaid on the graph. With exactly one, it becomes the
	/// project's current item and is loaded into the editor.
	/// </summary>
	private void lstCurve_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (isDirty)
			{
				string text = null;
				if (grid.Tag is TCurve)
				{
					text = ((TCurve)grid.Tag).ID;
				}
				if (!CommitCurrentCurve())
				{
					curveLists[currentKindIndex].DeselectAll();
					// Selects the curve whose commit failed again by its name, passing the
					// project's current item for this type.
					curveLists[currentKindIndex].SelectByName(text, formMain.GetActiveProject().CurrentItem[CurrentObjectType]);
					return;
				}
			}
			if (curveLists[currentKindIndex].GetSelectedItems().Count > 1 || curveLists[currentKindIndex].GetSelectedItems().Count == 0)
			{
				SetEditorEnabled(false);
				curveLists[currentKindIndex].Refresh();
				if (curveLists[currentKindIndex].GetSelectedItems().Count > 1)
				{
					PlotSelectedCurves(curveLists[currentKindIndex]);
				}
			}
			else if (curveLists[currentKindIndex].GetSelectedItems().Count == 1)
			{
				SetEditorEnabled(true);
				UpdateCurrentItem();
				if (curveLists[currentKindIndex].GetSelectedRow() >= 0)
				{
					TCurve curve = (TCurve)curveLists[currentKindIndex].Items.method_10(curveLists[currentKindIndex].GetSelectedRow()).Value;
					ShowCurve(curve);
					RefreshGraph();
					((Control)btnDel).Enabled = true;
				}
				else
				{
					SetEditorEnabled(false);
				}
				Refresh();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Stores the selected row as the project's current item for the active type (type 7 in Epanet
	/// mode).
	/// </summary>
	private void UpdateCurrentItem()
	{
		if (formMain.IsEpanetEngine())
		{
			formMain.GetEpanetProject().CurrentItem[7] = curveLists[0].GetSelectedRow();
		}
		else
		{
			formMain.GetProject().CurrentItem[CurrentObjectType] = curveLists[currentKindIndex].GetSelectedRow();
		}
	}

	/// <summary>
	/// Replots from the grid, not from the stored curve, so uncommitted edits show. Shape curves
	/// (18) are drawn by PlotGridData straight from the grid, without ClearChart. Storage curves
	/// (19) go through PlotStorageFromGrid. All other kinds, and every Epanet curve, go through
	/// PlotCurveFromGrid.
	/// </summary>
	private void RefreshGraph()
	{
		TCurve curve = (TCurve)grid.Tag;
		ConfigureGraph(curve);
		if (formMain.IsEpanetEngine())
		{
			FormTSEditor.ClearChart(Graph);
			PlotCurveFromGrid(curve);
		}
		else
		{
			if (CurrentObjectType != 18)
			{
				FormTSEditor.ClearChart(Graph);
			}
			if (CurrentObjectType == 19)
			{
				PlotStorageFromGrid(curve);
			}
			else if (CurrentObjectType == 18)
			{
				PlotGridData(Graph, grid, 1f);
			}
			else
			{
				PlotCurveFromGrid(curve);
			}
		}
		((Control)Graph).Refresh();
	}

	/// <summary>
	/// Axis titles are the grid headers with their line break replaced by a space, swapped when
	/// IsAxisSwapped returns true.
	/// </summary>
	private void ConfigureGraph(TCurve curve)
	{
		bool swapAxes = IsAxisSwapped();
		string text = grid.Columns[1].HeaderText;
		text = text.Replace("\r\n", " ");
		string text2 = grid.Columns[2].HeaderText;
		text2 = text2.Replace("\r\n", " ");
		string text3 = GetGraphSubTitle(curve);
		ConfigureGraphLayout(Graph, text, text2, text3, swapAxes, formMain);
	}

	/// <summary>
	/// The subtitle is the kind name and ID, or in Epanet mode the title-cased loss type and ID. It
	/// is null when no curve is loaded.
	/// </summary>
	private string GetGraphSubTitle(TCurve curve)
	{
		string result = null;
		if (curve != null)
		{
			result = ((!formMain.IsEpanetEngine()) ? (LocalizedCurveKindNames()[currentKindIndex] + ": " + curve.ID) : (AppHelpers.TitleCaseWords(((Control)cmbType).Text) + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("2655") + ": " + curve.ID));
		}
		return result;
	}

	/// <summary>
	/// True only outside Epanet mode, for Pump TYPE3 (index 2), Storage and Shape. It must match
	/// the X/Y swap that PlotCurves applies to the data.
	/// </summary>
	private bool IsAxisSwapped()
	{
		bool result = false;
		if (formMain.IsSwmmEngine())
		{
			if (CurrentObjectType == 16)
			{
				if (cmbType.SelectedIndex == 2)
				{
					result = true;
				}
			}
			else if (CurrentObjectType == 19 || CurrentObjectType == 18)
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Applies the shared chart style, axis titles and subtitle to a graph, using colors from the
	/// main form's chart and the palette. It sets -99999 as the null value for X and Y, which is
	/// the value the plotting methods write into unused slots.
	/// </summary>
	internal static void ConfigureGraphLayout(Gigasoft.ProEssentials.Pesgo pesgo, string firstColumnTitle, string secondColumnTitle, string subTitle, bool swapAxes, FormMain mainForm)
	{
		if (swapAxes)
		{
			((Gigasoft.ProEssentials.BaseGraphTextItems)pesgo.PeString).XAxisLabel = secondColumnTitle;
			((Gigasoft.ProEssentials.BaseGraphTextItems)pesgo.PeString).YAxisLabel = firstColumnTitle;
		}
		else
		{
			((Gigasoft.ProEssentials.BaseGraphTextItems)pesgo.PeString).YAxisLabel = secondColumnTitle;
			((Gigasoft.ProEssentials.BaseGraphTextItems)pesgo.PeString).XAxisLabel = firstColumnTitle;
		}
		((Gigasoft.ProEssentials.AnnotationItems)pesgo.PeAnnotation).Show = true;
		pesgo.PeGrid.GridBands = false;
		((Gigasoft.ProEssentials.BaseGraphColorItems)pesgo.PeColor).GridBold = true;
		((Gigasoft.ProEssentials.ConfigureItems)pesgo.PeConfigure).ImageAdjustLeft = 8;
		((Gigasoft.ProEssentials.ConfigureItems)pesgo.PeConfigure).ImageAdjustTop = 8;
		((Gigasoft.ProEssentials.ConfigureItems)pesgo.PeConfigure).ImageAdjustBottom = 8;
		((Gigasoft.ProEssentials.ConfigureItems)pesgo.PeConfigure).BorderTypes = Gigasoft.ProEssentials.Enums.TABorder.SingleLine;
		((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).ViewingStyle = (Gigasoft.ProEssentials.Enums.ViewingStyle)0;
		((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).BitmapGradientMode = true;
		((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).Shadow = mainForm.Graph.ChartBackColor;
		((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).GraphBackground = mainForm.Graph.ChartBackColor;
		((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).Text = NUIManager.Palette.WindowText;
		((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).GraphForeground = NUIManager.Palette.WindowText;
		((Gigasoft.ProEssentials.ConfigureItems)pesgo.PeConfigure).PrepareImages = true;
		((Gigasoft.ProEssentials.BaseGraphDataItems)pesgo.PeData).AutoScaleData = false;
		// The X axis is plain numbers, not dates.
		pesgo.PeData.DateTimeMode = false;
		((Gigasoft.ProEssentials.BaseGraphDataItems)pesgo.PeData).NullDataValue = -99999.0;
		pesgo.PeData.NullDataValueX = -99999.0;
		GigaChart.ApplyFontDefaults(pesgo);
		((Gigasoft.ProEssentials.BaseGraphOptionGridItems)pesgo.PeGrid.Option).MultiAxisStyle = (Gigasoft.ProEssentials.Enums.MultiAxisStyle)1;
		((Gigasoft.ProEssentials.BaseGraphOptionGridItems)pesgo.PeGrid.Option).MultiAxesSeparators = (Gigasoft.ProEssentials.Enums.MultiAxesSeparators)1;
		((Gigasoft.ProEssentials.GridItems)pesgo.PeGrid).LineControl = Gigasoft.ProEssentials.Enums.GridLineControl.None;
		pesgo.PeGrid.Configure.XAxisScaleControl = (Gigasoft.ProEssentials.Enums.ScaleControl)1;
		((Gigasoft.ProEssentials.GridItems)pesgo.PeGrid).Style = Gigasoft.ProEssentials.Enums.GridStyle.Dot;
		((Gigasoft.ProEssentials.LegendItems)pesgo.PeLegend).SimplePoint = true;
		((Gigasoft.ProEssentials.LegendItems)pesgo.PeLegend).SimpleLine = true;
		((Gigasoft.ProEssentials.LegendItems)pesgo.PeLegend).Style = Gigasoft.ProEssentials.Enums.LegendStyle.TwoLine;
		((Gigasoft.ProEssentials.BaseGraphOptionsPlotItems)pesgo.PePlot.Option).GradientBars = 8;
		((Gigasoft.ProEssentials.BaseGraphOptionsPlotItems)pesgo.PePlot.Option).LineShadows = true;
		pesgo.PePlot.DataShadows = Gigasoft.ProEssentials.Enums.DataShadows.None;
		pesgo.PePlot.Method = Gigasoft.ProEssentials.Enums.SGraphPlottingMethod.Point;
		pesgo.PePlot.MarkDataPoints = false;
		((Gigasoft.ProEssentials.TextItems)pesgo.PeString).MainTitle = "";
		((Gigasoft.ProEssentials.TextItems)pesgo.PeString).SubTitle = subTitle;
		pesgo.PeUserInterface.Scrollbar.ScrollingHorzZoom = true;
		((Gigasoft.ProEssentials.AllowUIItems)pesgo.PeUserInterface.Allow).Customization = false;
		((Gigasoft.ProEssentials.AllowUIItems)pesgo.PeUserInterface.Allow).FocalRect = false;
		((Gigasoft.ProEssentials.BaseGraphAllowUIItems)pesgo.PeUserInterface.Allow).Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.Horizontal;
		((Gigasoft.ProEssentials.BaseGraphMenuUIItems)pesgo.PeUserInterface.Menu).AnnotationControl = false;
		((Gigasoft.ProEssentials.BaseGraphAllowUIItems)pesgo.PeUserInterface.Allow).ZoomStyle = (Gigasoft.ProEssentials.Enums.ZoomStyle)0;
		((Gigasoft.ProEssentials.AllowUIItems)pesgo.PeUserInterface.Allow).Popup = true;
		((Gigasoft.ProEssentials.HotSpotUIItems)pesgo.PeUserInterface.HotSpot).Data = false;
		((Gigasoft.ProEssentials.HotSpotUIItems)pesgo.PeUserInterface.HotSpot).Data = true;
		((Gigasoft.ProEssentials.FontItems)pesgo.PeFont).FontSize = Gigasoft.ProEssentials.Enums.FontSize.Medium;
		((Gigasoft.ProEssentials.BaseGraphAllowUIItems)pesgo.PeUserInterface.Allow).Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.HorzAndVert;
		((Gigasoft.ProEssentials.BaseGraphColorItems)pesgo.PeColor).GridBold = true;
		pesgo.PeColor.GridBands = false;
		((Gigasoft.ProEssentials.BaseGraphScrollbarUIItems)pesgo.PeUserInterface.Scrollbar).MouseDraggingX = false;
		((Gigasoft.ProEssentials.ScrollbarUIItems)pesgo.PeUserInterface.Scrollbar).MouseWheelFunction = (Gigasoft.ProEssentials.Enums.MouseWheelFunction)2;
		((Gigasoft.ProEssentials.TextItems)pesgo.PeString).MultiBottomTitles.Clear();
		GigaChart.ApplyRenderQuality(pesgo, FormGraphProperties.OnOffType.On);
	}

	/// <summary>
	/// Copies the rows with both cells filled into a temporary curve of the same kind, leaving the
	/// loaded curve untouched. In Epanet mode, a "PUMP" curve with exactly one or three points is
	/// replaced by the output of FitPumpCurve, and the points as entered are kept so they can be
	/// marked. The equation labels are visible only in that case.
	/// </summary>
	private void PlotCurveFromGrid(TCurve curve)
	{
		if (curve == null)
		{
			return;
		}
		TCurve tCurve = new TCurve(curve.ObjType);
		tCurve.ID = curve.ID;
		tCurve.CurveCode = curve.CurveCode;
		tCurve.CurveType = curve.CurveType;
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			if (grid.Rows[i].Cells[1].Value != null && !(grid.Rows[i].Cells[1].Value.ToString() == "") && grid.Rows[i].Cells[2].Value != null && !(grid.Rows[i].Cells[2].Value.ToString() == ""))
			{
				tCurve.Xdata.Add(AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[1].Value));
				tCurve.Ydata.Add(AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[2].Value));
			}
		}
		double[] enteredY = null;
		double[] enteredX = null;
		if (formMain.IsEpanetEngine())
		{
			bool isPumpFit = false;
			if (tCurve.CurveType.ToUpper() == "PUMP")
			{
				// Any other point count is plotted as entered, with no fit.
				if (tCurve.Xdata.Count == 1 || tCurve.Xdata.Count == 3)
				{
					enteredX = tCurve.Xdata.ToArray();
					enteredY = tCurve.Ydata.ToArray();
					isPumpFit = true;
					FitPumpCurve(tCurve.Xdata.Count, tCurve);
				}
			}
			equationLabel.Visible = (lblPumpType.Visible = isPumpFit);
		}
		List<TCurve> list = new List<TCurve>();
		list.Add(tCurve);
		// PlotCurves calls GigaChart.ClearGraphAnnotations, so the marks for the entered points
		// must be added after it.
		PlotCurves(Graph, list, CurrentObjectType, true);
		AddPumpPointAnnotations(enteredX, enteredY);
	}

	/// <summary>
	/// Marks the entered points with green annotations of type 6, starting at annotation index 0.
	/// Null or empty input adds nothing, and any exception is ignored.
	/// </summary>
	private void AddPumpPointAnnotations(double[] xValues, double[] yValues)
	{
		try
		{
			if (xValues != null && xValues.Length != 0)
			{
				Color color = Color.FromArgb(0, 255, 0);
				for (int i = 0; i < xValues.Length; i++)
				{
					Graph.PeAnnotation.Graph.X[i] = xValues[i];
					Graph.PeAnnotation.Graph.Y[i] = yValues[i];
					Graph.PeAnnotation.Graph.Type[i] = 6;
					Graph.PeAnnotation.Graph.Color[i] = color;
					Graph.PeAnnotation.Graph.InFront[i] = (Gigasoft.ProEssentials.Enums.AnnotationInFront)2;
				}
				Graph.PePlot.MarkDataPoints = false;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Fits head = a + b·flow^c through three points (q0,h0), (q1,h1) and (q2,h2). With one point
	/// (q1,h1), the other two are made up: shutoff head 1.33334·h1 at zero flow, and zero head at
	/// 2·q1. It refines a for at most five passes. On success it replaces the curve's points with
	/// samples of the fit and writes the equation to lblPumpType; otherwise it writes the failure
	/// text and leaves the curve as entered.
	/// </summary>
	private bool FitPumpCurve(int pointCount, TCurve curve)
	{
		// Scratch arrays for the input points and then for the samples; at most 25 samples are
		// stored in them.
		double[] array = new double[50];
		double[] array2 = new double[50];
		for (int i = 0; i < curve.Xdata.Count; i++)
		{
			array[i] = curve.Xdata[i];
			array2[i] = curve.Ydata[i];
		}
		double q0;
		double q1;
		double h1;
		double h0;
		double q2;
		double h2;
		if (pointCount == 1)
		{
			q0 = 0.0;
			q1 = array[0];
			h1 = array2[0];
			h0 = 1.33334 * h1;
			q2 = 2.0 * q1;
			h2 = 0.0;
		}
		else
		{
			q0 = array[0];
			h0 = array2[0];
			q1 = array[1];
			h1 = array2[1];
			q2 = array[2];
			h2 = array2[2];
		}
		double a = h0;
		double b = 0.0;
		double c = 1.0;
		bool flag = false;
		// A fit is tried only when the shutoff head is positive, heads strictly fall and flows
		// strictly rise, each step by at least FitTolerance.
		if (h0 >= FitTolerance && h0 - h1 >= FitTolerance && h1 - h2 >= FitTolerance && q1 - q0 >= FitTolerance && q2 - q1 >= FitTolerance)
		{
			a = h0;
			for (int iteration = 0; iteration < 5; iteration++)
			{
				double d1 = a - h1;
				double d2 = a - h2;
				// The exponent comes from the outer points with a held fixed: c =
				// ln((a-h2)/(a-h1)) / ln(q2/q1). For one point with q1 = 10 and h1 = 75: a = h0 =
				// 100.0005, q2 = 20 and h2 = 0, so c = ln(100.0005 / 25.0005) / ln 2 ≈ 2.
				c = Math.Log(d2 / d1) / Math.Log(q2 / q1);
				// An exponent outside (0, 20] ends the attempt without a fit.
				if (c <= 0.0 || c > 20.0)
				{
					break;
				}
				// b comes from the middle point: b = -(a - h1) / q1^c, about -25 / 100 = -0.25 in
				// the example. A positive b, meaning a rising head, ends the attempt.
				b = (0.0 - d1) / Math.Pow(q1, c);
				if (b > 0.0)
				{
					break;
				}
				// New shutoff head from the first point. With q0 = 0, as in every one-point case,
				// next equals h0, so the loop converges on the first pass.
				double next = h0 - b * Math.Pow(q0, c);
				// Converged once a changes by less than 0.01.
				if (Math.Abs(next - a) < 0.01)
				{
					flag = true;
					break;
				}
				a = next;
			}
		}
		if (flag)
		{
			// At most 25 samples, fewer only when the grid has fewer rows.
			int count = 25;
			if (25 > grid.Rows.Count)
			{
				count = grid.Rows.Count;
			}
			// (-a/b)^(1/c) is the flow at which the fitted head reaches zero, and it is split into
			// count steps. In the example (100 / 0.25)^(1/2) = 20 and count 25 give a step of 0.8,
			// so the samples run 0, 0.8, ..., 19.2.
			double maxFlow = 0.0 - a / b;
			double exponent = 1.0 / c;
			double step = Math.Pow(maxFlow, exponent);
			step /= (double)count;
			array[0] = 0.0;
			array2[0] = a;
			for (int i = 1; i < count; i++)
			{
				array[i] = (double)i * step;
				array2[i] = a + b * Math.Pow(array[i], c);
			}
			curve.Xdata.Clear();
			curve.Ydata.Clear();
			for (int i = 0; i < count; i++)
			{
				curve.Xdata.Add(array[i]);
				curve.Ydata.Add(array2[i]);
			}
			// Continues past the last sample, up to 21 more steps, until the head drops below
			// 0.01. That end point is added only if its head is not negative. In the example, flow
			// 20 gives a head near 0.
			for (int i = count; i <= count + 20; i++)
			{
				double flow = (double)i * step;
				double head = a + b * Math.Pow(flow, c);
				if (head < 0.01)
				{
					if (head >= 0.0)
					{
						curve.Xdata.Add(flow);
						curve.Ydata.Add(head);
					}
					break;
				}
			}
			// b is printed with four significant digits, with a "+" added when it is positive.
			string text = b.ToString("G4");
			if (b > 0.0)
			{
				text = "+" + text;
			}
			lblPumpType.Text = string.Format(PumpEquationFormat, a.ToString("F"), text, c.ToString("F"));
		}
		else
		{
			lblPumpType.Text = PumpFitFailedText;
		}
		return flag;
	}

	/// <summary>
	/// Plots one or more curves as chart subsets that share one point count: the largest X count,
	/// expanded for the drawing mode. Pump curves with different codes are not overlaid; a message
	/// annotation and a single (0,0) point are shown instead. Pump codes 0 and 1 plot as steps.
	/// Pump code 2, Storage and Shape swap X and Y. Storage with the radius option, and Shape, draw
	/// mirrored outlines. Unused slots are filled with -99999, the chart's null value.
	/// </summary>
	private static void PlotCurves(Gigasoft.ProEssentials.Pesgo pesgo, List<TCurve> curves, int objectType, bool markPoints)
	{
		float previousX = 0f;
		if (pesgo != null && curves != null && curves.Count != 0)
		{
			((Control)pesgo).Visible = true;
			((Gigasoft.ProEssentials.DataItems)pesgo.PeData).X.Clear();
			((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Y.Clear();
			((Gigasoft.ProEssentials.PEBase)pesgo).BackColor = NUIManager.Palette.Control;
			pesgo.PeGrid.Configure.ManualScaleControlX = Gigasoft.ProEssentials.Enums.ManualScaleControl.None;
			((Gigasoft.ProEssentials.ConfigureGridItems)pesgo.PeGrid.Configure).ManualScaleControlY = Gigasoft.ProEssentials.Enums.ManualScaleControl.None;
			GigaChart.ClearGraphAnnotations(pesgo);
			((Gigasoft.ProEssentials.AnnotationItems)pesgo.PeAnnotation).Show = true;
			((Gigasoft.ProEssentials.AnnotationItems)pesgo.PeAnnotation).InFront = false;
			// The largest point count among the curves; every subset gets this many slots.
			int num = curves[0].Xdata.Count;
			for (int i = 1; i < curves.Count; i++)
			{
				if (curves[i].Xdata.Count > num)
				{
					num = curves[i].Xdata.Count;
				}
			}
			if (objectType == 16)
			{
				int code = curves[0].CurveCode;
				int j;
				for (j = 1; j < curves.Count; j++)
				{
					if (curves[j].CurveCode != code)
					{
						break;
					}
				}
				if (j < curves.Count)
				{
					num = 0;
					((Gigasoft.ProEssentials.BaseGraphFontItems)pesgo.PeFont).GraphAnnotationTextSize = 100;
					((Gigasoft.ProEssentials.BaseGraphTextItems)pesgo.PeString).XAxisLabel = null;
					((Gigasoft.ProEssentials.BaseGraphTextItems)pesgo.PeString).YAxisLabel = null;
					pesgo.PeAnnotation.Graph.X[0] = 0.0;
					pesgo.PeAnnotation.Graph.Y[0] = 0.0;
					pesgo.PeAnnotation.Graph.Color[0] = Color.Black;
					pesgo.PeAnnotation.Graph.Text[0] = Localizer2.GetLocalizedString("3906");
				}
			}
			// With nothing to plot, the chart shows a single (0,0) point.
			if (num < 1)
			{
				((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Points = 1;
				((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Subsets = 1;
				((Gigasoft.ProEssentials.DataItems)pesgo.PeData).X[0, 0] = 0f;
				((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Y[0, 0] = 0f;
				((Control)pesgo).Refresh();
				return;
			}
			bool stepped = false;
			bool swap = false;
			bool plotRadius = AppHelpers.ReadRegistryBool(null, "General", PlotRadiusKey, false);
			bool radiusMode = false;
			bool shapeMode = objectType == 18;
			if (objectType == 16)
			{
				TCurve first = curves[0];
				if (first.CurveCode == 0 || first.CurveCode == 1)
				{
					stepped = true;
				}
				if (first.CurveCode == 2)
				{
					swap = true;
				}
			}
			else if (objectType == 19 || objectType == 18)
			{
				swap = true;
			}
			// Step mode writes two points per value, (previous X, y) then (x, y). For example,
			// (1,5) and (3,8) become (0,5), (1,5), (1,8), (3,8).
			if (stepped)
			{
				num *= 2;
			}
			else if (objectType == 19 && plotRadius)
			{
				// In radius mode each point appears on both a left and a right side, with one
				// extra slot per side for a (0,0) start: (n + 1) × 2.
				num++;
				num *= 2;
				radiusMode = true;
			}
			else if (shapeMode)
			{
				// In shape mode there are two extra slots per side, for the starting (0,0) and the
				// closing points: (n + 2) × 2.
				num += 2;
				num *= 2;
			}
			// The data arrays hold all subsets back to back, num slots each.
			int total = curves.Count * num;
			float[] array = new float[total];
			float[] array2 = new float[total];
			((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Subsets = curves.Count;
			((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Points = num;
			int index = 0;
			List<float> leftX = new List<float>();
			List<float> leftY = new List<float>();
			List<float> rightX = new List<float>();
			List<float> rightY = new List<float>();
			for (int j = 0; j < curves.Count; j++)
			{
				TCurve tCurve = curves[j];
				if (radiusMode || shapeMode)
				{
					leftX.Clear();
					leftY.Clear();
					rightX.Clear();
					rightY.Clear();
				}
				for (int k = 0; k < tCurve.Xdata.Count; k++)
				{
					float x = Convert.ToSingle(tCurve.Xdata[k]);
					float y = Convert.ToSingle(tCurve.Ydata[k]);
					if (radiusMode)
					{
						float radius;
						if (y >= 0f)
						{
							// Radius of a circle with the given area, sqrt(area/π); for example
							// 314.16 gives 10. A negative area gives 0.
							radius = (float)Math.Sqrt(y / Math.PI);
						}
						else
						{
							radius = 0f;
						}
						// A curve that does not start at depth 0 first gets a (0,0) point on both
						// sides, closing the outline at the bottom.
						if (x != 0f && leftX.Count == 0)
						{
							leftX.Add(0f);
							leftY.Add(0f);
							rightX.Add(0f);
							rightY.Add(0f);
						}
						// Depth is plotted on the vertical axis and ±radius on the horizontal
						// axis.
						leftX.Add(0f - radius);
						leftY.Add(x);
						rightX.Add(radius);
						rightY.Add(x);
					}
					else if (shapeMode)
					{
						// After the swap, x is the width and y the depth; each side lies half the
						// width from the centre.
						AppHelpers.SwapValues(ref x, ref y);
						float half = x / 2f;
						if (k == 0 && y > 0f)
						{
							leftX.Add(0f);
							leftY.Add(0f);
						}
						leftX.Add(0f - half);
						leftY.Add(y);
						rightX.Add(half);
						rightY.Add(y);
						// After the last row the outline is closed at the top, through (0, 1) when
						// the top depth is below 1, and back to the left edge.
						if (k == tCurve.Xdata.Count - 1)
						{
							if (y < 1f)
							{
								rightX.Add(0f);
								rightY.Add(1f);
							}
							rightX.Add(0f - half);
							rightY.Add(y);
						}
					}
					else
					{
						if (swap)
						{
							AppHelpers.SwapValues(ref x, ref y);
						}
						if (stepped)
						{
							array[index] = previousX;
							array2[index] = y;
							index++;
						}
						array[index] = x;
						array2[index] = y;
						previousX = x;
						index++;
					}
				}
				// Left points in reverse order, then right points in order, give one continuous
				// outline: down the left side, across the bottom and up the right side.
				if (radiusMode || shapeMode)
				{
					for (int k = leftX.Count - 1; k >= 0; k--)
					{
						array[index] = leftX[k];
						array2[index] = leftY[k];
						index++;
					}
					for (int k = 0; k < rightX.Count; k++)
					{
						array[index] = rightX[k];
						array2[index] = rightY[k];
						index++;
					}
					// The rest of this subset's slots are filled with the null value, stopping at
					// the end of the array.
					for (int k = leftX.Count + rightX.Count; k < num; k++)
					{
						if (index >= total)
						{
							break;
						}
						array[index] = -99999f;
						array2[index] = -99999f;
						index++;
					}
				}
				else
				{
					// Shorter curves are padded with the null value so each subset keeps its own
					// slots.
					while (index < (j + 1) * num)
					{
						array[index] = -99999f;
						array2[index] = -99999f;
						index++;
					}
				}
				((Gigasoft.ProEssentials.TextItems)pesgo.PeString).SubsetLabels[j] = tCurve.ID;
				((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).SubsetLineTypes[j] = Gigasoft.ProEssentials.Enums.LineType.ThinSolid;
			}
			// The complete X and Y arrays are handed to the chart in one PEvsetW call each, with
			// the same property codes used elsewhere in this class.
			Gigasoft.ProEssentials.Api.PEvsetW(((Gigasoft.ProEssentials.SpecialItems)pesgo.PeSpecial).HObject, 2135, array, total);
			Gigasoft.ProEssentials.Api.PEvsetW(((Gigasoft.ProEssentials.SpecialItems)pesgo.PeSpecial).HObject, 2140, array2, total);
			pesgo.PeGrid.WorkingAxis = 0;
			((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).SubsetColors[0] = CurveSeriesColor();
			((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).SubsetLineTypes[0] = Gigasoft.ProEssentials.Enums.LineType.ThinSolid;
			((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).SubsetPointTypes[0] = Gigasoft.ProEssentials.Enums.PointType.Dot;
			((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).PointSize = (Gigasoft.ProEssentials.Enums.PointSize)1;
			pesgo.PePlot.Method = Gigasoft.ProEssentials.Enums.SGraphPlottingMethod.Point;
			if (markPoints)
			{
				pesgo.PePlot.MarkDataPoints = true;
			}
			else
			{
				pesgo.PePlot.MarkDataPoints = false;
			}
			((Control)pesgo).Refresh();
		}
	}

	/// <summary>
	/// Draws a Shape curve straight from the grid as a symmetric cross-section: column 1 is depth,
	/// column 2 is width, and each valid row gives (-width/2, depth) and (width/2, depth). Rows are
	/// checked from the bottom up: a depth must not be greater than the valid depth below it, must
	/// not be negative, and must not exceed maxDepth. Invalid rows turn red and are left out; rows
	/// that do not parse are skipped without marking. The X range is fixed and symmetric around
	/// zero.
	/// </summary>
	internal static void PlotGridData(Gigasoft.ProEssentials.Pesgo pesgo, DataGridView dataGridView, float maxDepth)
	{
		if (dataGridView.Rows.Count == 0)
		{
			return;
		}
		DataGridViewCellStyle invalidStyle = new DataGridViewCellStyle();
		invalidStyle.BackColor = Color.Red;
		DataGridViewCellStyle validStyle = new DataGridViewCellStyle();
		validStyle.BackColor = Color.White;
		List<float> list = new List<float>();
		List<float> list2 = new List<float>();
		float maxValue = 0f;
		float lastWidth = 0f;
		// Initial bound for the depth order check: the bottom valid row only has to be at most
		// 1000.
		float lastDepth = 1000f;
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		bool flag = false;
		for (int row = dataGridView.Rows.Count - 1; row >= 0; row--)
		{
			if (dataGridView.Rows[row].Cells[1].Value != null && dataGridView.Rows[row].Cells[2].Value != null && AppHelpers.TryParseFloat(dataGridView.Rows[row].Cells[2].Value.ToString(), out var width) && AppHelpers.TryParseFloat(dataGridView.Rows[row].Cells[1].Value.ToString(), out var depth))
			{
				// For depths 0, 0.5 and 0.4 from the top: scanning upward, 0.4 passes, 0.5 is
				// greater than 0.4 and turns red, and 0 passes.
				if (!(depth > lastDepth) && !(depth < 0f) && depth <= maxDepth)
				{
					dataGridView.Rows[row].Cells[1].Style = validStyle;
					dataGridView.Rows[row].Cells[2].Style = validStyle;
					list.Add((0f - width) / 2f);
					list2.Add(depth);
					if (width > maxValue)
					{
						maxValue = width;
					}
					if (depth > maxValue)
					{
						maxValue = depth;
					}
					lastWidth = width;
					lastDepth = depth;
					flag = true;
				}
				else
				{
					dictionary.Add(row, row);
					dataGridView.Rows[row].Cells[1].Style = invalidStyle;
					dataGridView.Rows[row].Cells[2].Style = invalidStyle;
				}
			}
		}
		// When the shallowest valid depth is above 0, the outline starts at (0, 0).
		if (lastDepth > 0f && flag)
		{
			list.Add(0f);
			list2.Add(0f);
		}
		// The right side is added in top-down order. After this loop, lastWidth and lastDepth hold
		// the values of the last row parsed.
		for (int row = 0; row < dataGridView.Rows.Count; row++)
		{
			if (dataGridView.Rows[row].Cells[1].Value != null && dataGridView.Rows[row].Cells[2].Value != null && !dictionary.ContainsKey(row) && AppHelpers.TryParseFloat(dataGridView.Rows[row].Cells[2].Value.ToString(), out lastWidth) && AppHelpers.TryParseFloat(dataGridView.Rows[row].Cells[1].Value.ToString(), out lastDepth))
			{
				list.Add(lastWidth / 2f);
				list2.Add(lastDepth);
			}
		}
		lastWidth = 0f - lastWidth / 2f;
		if (flag)
		{
			// When the top depth is below maxDepth, the outline goes to (0, maxDepth) and back to
			// the left edge at the top depth, closing the shape.
			if (lastDepth < maxDepth)
			{
				list.Add(0f);
				list2.Add(maxDepth);
				list.Add(lastWidth);
				list2.Add(lastDepth);
			}
			else if (lastDepth != lastWidth)
			{
				list.Add(lastWidth);
				list2.Add(lastDepth);
			}
		}
		float[] array = list.ToArray();
		float[] array2 = list2.ToArray();
		int count = array.Length;
		((Control)pesgo).Visible = true;
		((Gigasoft.ProEssentials.DataItems)pesgo.PeData).X.Clear();
		((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Y.Clear();
		((Gigasoft.ProEssentials.PEBase)pesgo).BackColor = NUIManager.Palette.Control;
		((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Points = array.Length;
		((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Subsets = 1;
		Gigasoft.ProEssentials.Api.PEvsetW(((Gigasoft.ProEssentials.SpecialItems)pesgo.PeSpecial).HObject, 2135, array, count);
		Gigasoft.ProEssentials.Api.PEvsetW(((Gigasoft.ProEssentials.SpecialItems)pesgo.PeSpecial).HObject, 2140, array2, count);
		((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).SubsetColors[0] = CurveSeriesColor();
		((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).SubsetLineTypes[0] = Gigasoft.ProEssentials.Enums.LineType.ThinSolid;
		((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).SubsetPointTypes[0] = Gigasoft.ProEssentials.Enums.PointType.Dot;
		((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).PointSize = (Gigasoft.ProEssentials.Enums.PointSize)1;
		pesgo.PePlot.Method = Gigasoft.ProEssentials.Enums.SGraphPlottingMethod.Point;
		pesgo.PePlot.MarkDataPoints = true;
		GigaChart.ClearGraphAnnotations(pesgo);
		((Gigasoft.ProEssentials.AnnotationItems)pesgo.PeAnnotation).InFront = false;
		if (array.Length != 0)
		{
			Color color = NUIManager.Palette.ControlDark;
			((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).GraphBackground = color;
			((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).BitmapGradientMode = false;
			color = Color.White;
			pesgo.PeAnnotation.Graph.X[0] = array[0];
			pesgo.PeAnnotation.Graph.Y[0] = array2[0];
			// The first point, each middle point and the last point get annotation types 74, 75
			// and 76 in white.
			pesgo.PeAnnotation.Graph.Type[0] = 74;
			pesgo.PeAnnotation.Graph.Color[0] = color;
			pesgo.PeAnnotation.Graph.Text[0] = "";
			int annotation = 1;
			for (int i = 1; i < count - 1; i++)
			{
				pesgo.PeAnnotation.Graph.X[annotation] = array[i];
				pesgo.PeAnnotation.Graph.Y[annotation] = array2[i];
				pesgo.PeAnnotation.Graph.Type[annotation] = 75;
				pesgo.PeAnnotation.Graph.Color[annotation] = color;
				pesgo.PeAnnotation.Graph.Text[annotation] = "";
				annotation++;
			}
			pesgo.PeAnnotation.Graph.X[annotation] = array[count - 1];
			pesgo.PeAnnotation.Graph.Y[annotation] = array2[count - 1];
			pesgo.PeAnnotation.Graph.Type[annotation] = 76;
			pesgo.PeAnnotation.Graph.Color[annotation] = color;
			pesgo.PeAnnotation.Graph.Text[annotation] = "";
		}
		// X range: half of the largest width or depth (at least 1), plus a fifth of that on each
		// side. A largest value of 2 gives ±(1 + 0.2) = ±1.2.
		if (maxValue < 1f)
		{
			maxValue = 1f;
		}
		maxValue /= 2f;
		double margin = maxValue / 5f;
		pesgo.PeGrid.Configure.ManualMaxX = (double)maxValue + margin;
		pesgo.PeGrid.Configure.ManualMinX = (double)(0f - maxValue) - margin;
		pesgo.PeGrid.Configure.ManualScaleControlX = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
		((Gigasoft.ProEssentials.ConfigureGridItems)pesgo.PeGrid.Configure).ManualScaleControlY = Gigasoft.ProEssentials.Enums.ManualScaleControl.None;
		((Control)pesgo).Refresh();
	}

	/// <summary>
	/// Builds a temporary curve from the filled grid rows and plots it as area or radius through
	/// PlotCurveByMode, after setting an X label from the Storage units.
	/// </summary>
	private void PlotStorageFromGrid(TCurve curve)
	{
		if (curve != null)
		{
			TCurve tCurve = new TCurve(curve.ObjType);
			tCurve.ID = curve.ID;
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				if (grid.Rows[i].Cells[1].Value != null && !(grid.Rows[i].Cells[1].Value.ToString() == "") && grid.Rows[i].Cells[2].Value != null && !(grid.Rows[i].Cells[2].Value.ToString() == ""))
				{
					tCurve.Xdata.Add(AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[1].Value));
					tCurve.Ydata.Add(AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[2].Value));
				}
			}
			((Gigasoft.ProEssentials.BaseGraphTextItems)Graph.PeString).XAxisLabel = Localizer2.GetLocalizedString("3907") + XColumnUnits()[currentKindIndex, (int)formMain.GetProject().UnitSystem];
			PlotCurveByMode(Graph, tCurve);
		}
	}

	/// <summary>
	/// Plots one curve through PlotCurves with points marked; errors are shown in a dialog rather
	/// than thrown.
	/// </summary>
	internal static void PlotSingleCurve(Gigasoft.ProEssentials.Pesgo pesgo, TCurve curve, int objectType)
	{
		try
		{
			if (pesgo != null && curve != null)
			{
				List<TCurve> list = new List<TCurve>();
				list.Add(curve);
				PlotCurves(pesgo, list, objectType, true);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Reads the PlotRadiusKey registry option and draws a storage curve as a radius outline or as
	/// an area curve; errors are shown in a dialog rather than thrown.
	/// </summary>
	internal static void PlotCurveByMode(Gigasoft.ProEssentials.Pesgo pesgo, TCurve curve)
	{
		try
		{
			bool markPoints = true;
			bool plotRadius = AppHelpers.ReadRegistryBool(null, "General", PlotRadiusKey, false);
			((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).GraphBackground = Color.White;
			if (plotRadius)
			{
				PlotStorageRadius(pesgo, curve, markPoints);
			}
			else
			{
				PlotStorageArea(pesgo, curve, markPoints);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Plots a storage curve through PlotCurves as type 19, adding the Storage Y units to the X
	/// label when a project is loaded.
	/// </summary>
	private static void PlotStorageArea(Gigasoft.ProEssentials.Pesgo pesgo, TCurve curve, bool markPoints)
	{
		if (pesgo != null && curve != null)
		{
			List<TCurve> list = new List<TCurve>();
			list.Add(curve);
			((Gigasoft.ProEssentials.BaseGraphTextItems)pesgo.PeString).XAxisLabel = AppConstants.NameLabel;
			if (AppContext.MainForm.GetProject() != null)
			{
				((Gigasoft.ProEssentials.BaseGraphTextItems)pesgo.PeString).XAxisLabel = ((Gigasoft.ProEssentials.BaseGraphTextItems)pesgo.PeString).XAxisLabel + YColumnUnits()[5, (int)AppContext.MainForm.GetProject().UnitSystem];
			}
			PlotCurves(pesgo, list, 19, markPoints);
		}
	}

	/// <summary>
	/// Draws a storage curve as a mirrored outline of radius sqrt(area/π) against depth. It adds a
	/// final pair of points 10% wider than the largest radius at the last depth, and frames the
	/// outline with annotations starting at minDepth. The X range is fixed to ±(1.1 × largest
	/// radius, less a twentieth of that), and when depths vary the Y range runs one unit past the
	/// lowest and highest depth. Points that fail conversion are skipped.
	/// </summary>
	private static void PlotStorageRadius(Gigasoft.ProEssentials.Pesgo pesgo, TCurve curve, bool markPoints)
	{
		float maxRadius = 0f;
		float radius = 0f;
		if (pesgo != null && curve != null)
		{
			List<float> leftX = new List<float>();
			List<float> leftY = new List<float>();
			List<float> rightX = new List<float>();
			List<float> rightY = new List<float>();
			float depth = 0f;
			float minDepth = 100000f;
			float maxDepth = -10000f;
			for (int i = 0; i < curve.Xdata.Count; i++)
			{
				try
				{
					depth = Convert.ToSingle(curve.Xdata[i]);
					float area = Convert.ToSingle(curve.Ydata[i]);
					if (depth > maxDepth)
					{
						maxDepth = depth;
					}
					if (depth < minDepth)
					{
						minDepth = depth;
					}
					// A negative area keeps the radius of the previous point.
					if (area >= 0f)
					{
						radius = (float)Math.Sqrt(area / Math.PI);
					}
					if (radius > maxRadius)
					{
						maxRadius = radius;
					}
					if (depth != 0f && leftX.Count == 0)
					{
						leftX.Add(0f);
						leftY.Add(0f);
						rightX.Add(0f);
						rightY.Add(0f);
					}
					leftX.Add(0f - radius);
					leftY.Add(depth);
					rightX.Add(radius);
					rightY.Add(depth);
				}
				catch
				{
				}
			}
			// A largest radius of 10 becomes 11; the added pair uses the depth of the last point.
			maxRadius += maxRadius / 10f;
			leftX.Add(0f - maxRadius);
			leftY.Add(depth);
			rightX.Add(maxRadius);
			rightY.Add(depth);
			int count = leftX.Count;
			if (count < 1)
			{
				return;
			}
			count *= 2;
			float[] array = new float[count];
			float[] array2 = new float[count];
			int index = 0;
			for (int i = leftX.Count - 1; i >= 0; i--)
			{
				array[index] = leftX[i];
				array2[index] = leftY[i];
				index++;
			}
			for (int i = 0; i < rightX.Count; i++)
			{
				array[index] = rightX[i];
				array2[index] = rightY[i];
				index++;
			}
			((Control)pesgo).Visible = true;
			((Gigasoft.ProEssentials.DataItems)pesgo.PeData).X.Clear();
			((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Y.Clear();
			((Gigasoft.ProEssentials.PEBase)pesgo).BackColor = NUIManager.Palette.Control;
			((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Points = count;
			((Gigasoft.ProEssentials.DataItems)pesgo.PeData).Subsets = 1;
			Gigasoft.ProEssentials.Api.PEvsetW(((Gigasoft.ProEssentials.SpecialItems)pesgo.PeSpecial).HObject, 2135, array, count);
			Gigasoft.ProEssentials.Api.PEvsetW(((Gigasoft.ProEssentials.SpecialItems)pesgo.PeSpecial).HObject, 2140, array2, count);
			((Gigasoft.ProEssentials.ColorItems)pesgo.PeColor).SubsetColors[0] = CurveSeriesColor();
			((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).SubsetLineTypes[0] = Gigasoft.ProEssentials.Enums.LineType.ThinSolid;
			((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).SubsetPointTypes[0] = Gigasoft.ProEssentials.Enums.PointType.Dot;
			((Gigasoft.ProEssentials.PlotItems)pesgo.PePlot).PointSize = (Gigasoft.ProEssentials.Enums.PointSize)1;
			pesgo.PePlot.Method = Gigasoft.ProEssentials.Enums.SGraphPlottingMethod.Point;
			GigaChart.ClearGraphAnnotations(pesgo);
			((Gigasoft.ProEssentials.AnnotationItems)pesgo.PeAnnotation).InFront = false;
			int annotation = 0;
			// Adds a one-unit margin below and above the depth range, only when the depths differ.
			if (maxDepth > minDepth)
			{
				minDepth -= 1f;
				maxDepth += 1f;
			}
			Color color = NUIManager.Palette.ControlDark;
			pesgo.PeAnnotation.Graph.X[annotation] = array[0];
			pesgo.PeAnnotation.Graph.Y[annotation] = minDepth;
			pesgo.PeAnnotation.Graph.Type[annotation] = 74;
			pesgo.PeAnnotation.Graph.Color[annotation] = color;
			pesgo.PeAnnotation.Graph.Text[annotation] = "";
			annotation++;
			for (int i = 0; i < count; i++)
			{
				pesgo.PeAnnotation.Graph.X[annotation] = array[i];
				pesgo.PeAnnotation.Graph.Y[annotation] = array2[i];
				pesgo.PeAnnotation.Graph.Type[annotation] = 75;
				pesgo.PeAnnotation.Graph.Color[annotation] = color;
				pesgo.PeAnnotation.Graph.Text[annotation] = "";
				annotation++;
			}
			pesgo.PeAnnotation.Graph.X[annotation] = array[count - 1];
			pesgo.PeAnnotation.Graph.Y[annotation] = minDepth;
			pesgo.PeAnnotation.Graph.Type[annotation] = 76;
			pesgo.PeAnnotation.Graph.Color[annotation] = color;
			pesgo.PeAnnotation.Graph.Text[annotation] = "";
			if (markPoints)
			{
				pesgo.PePlot.MarkDataPoints = true;
			}
			pesgo.PePlot.MarkDataPoints = true;
			// With 11 this gives an X range from -10.45 to 10.45.
			pesgo.PeGrid.Configure.ManualMaxX = maxRadius - maxRadius / 20f;
			pesgo.PeGrid.Configure.ManualMinX = 0f - maxRadius + maxRadius / 20f;
			pesgo.PeGrid.Configure.ManualScaleControlX = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
			if (maxDepth > minDepth)
			{
				((Gigasoft.ProEssentials.ConfigureGridItems)pesgo.PeGrid.Configure).ManualMinY = minDepth;
				((Gigasoft.ProEssentials.ConfigureGridItems)pesgo.PeGrid.Configure).ManualMaxY = maxDepth;
				((Gigasoft.ProEssentials.ConfigureGridItems)pesgo.PeGrid.Configure).ManualScaleControlY = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
			}
			((Control)pesgo).Refresh();
		}
	}

	/// <summary>
	/// The series color depends on the palette's color scheme: two schemes get their own colors and
	/// all others share a default.
	/// </summary>
	internal static Color CurveSeriesColor()
	{
		Color result;
		if (NUIManager.Palette.Scheme == (ColorScheme)13)
		{
			result = Color.FromArgb(112, 128, 144);
		}
		else if (NUIManager.Palette.Scheme == (ColorScheme)3)
		{
			result = Color.FromArgb(85, 107, 47);
		}
		else
		{
			result = Color.FromArgb(70, 130, 180);
		}
		return result;
	}

	/// <summary>
	/// Opens a larger text editor for the description; only OK copies the text back and marks the
	/// curve dirty.
	/// </summary>
	private void btnEdit_Click(object sender, EventArgs e)
	{
		TCurve curve = (TCurve)grid.Tag;
		if (curve != null)
		{
			FormTextEditor formTextEditor = new FormTextEditor(formMain, false, FieldCatalog.GetDescriptionCaption() + " for " + LocalizedCurveKindNames()[currentKindIndex] + ": " + curve.ID);
			formTextEditor.SetEditorText(((Control)txtDesc).Text);
			if (formTextEditor.ShowDialog() == DialogResult.OK)
			{
				((Control)txtDesc).Text = formTextEditor.GetEditorText();
				isDirty = true;
			}
			formTextEditor.Dispose();
		}
	}

	/// <summary>
	/// Typing in the name marks the curve dirty; changes made by code while isLoading is set do
	/// not.
	/// </summary>
	private void txtName_TextChanged(object sender, EventArgs e)
	{
		if (!isLoading)
		{
			isDirty = true;
		}
	}

	private void txtDesc_TextChanged(object sender, EventArgs e)
	{
		if (!isLoading)
		{
			isDirty = true;
		}
	}

	/// <summary>
	/// A double-click switches the graph between filling the form above the buttons and its normal
	/// place beside the editor.
	/// </summary>
	private void Graph_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		graphMaximized = !graphMaximized;
		((Control)Graph).BringToFront();
		if (graphMaximized)
		{
			((Control)Graph).Location = new System.Drawing.Point(6, 6);
			((Control)Graph).Width = ((Control)btnCancel).Bounds.Right - 6;
			((Control)Graph).Height = ((Control)btnCancel).Location.Y - 12;
			((Control)Graph).Refresh();
		}
		else
		{
			PositionGraph();
		}
	}

	/// <summary>
	/// Places the graph at cmbType's X, below the combo box when it is visible and level with
	/// txtName otherwise, converting panel (and tab) coordinates to form coordinates. It extends to
	/// 6 pixels left of Cancel's right edge and to 12 pixels above the buttons.
	/// </summary>
	private void PositionGraph()
	{
		int num = ((Control)cmbType).Location.X;
		int num2 = ((!((Control)cmbType).Visible) ? ((Control)txtName).Location.Y : (((Control)cmbType).Location.Y + ((Control)cmbType).Height + 6));
		num += pnlMain.Location.X;
		num2 += pnlMain.Location.Y;
		if (((Control)tabControl).Visible)
		{
			num += ((Control)tabControl).Location.X;
		}
		((Control)Graph).Location = new System.Drawing.Point(num, num2);
		int num3 = ((Control)btnCancel).Location.X + ((Control)btnCancel).Width - num - 6;
		int num4 = ((Control)btnCancel).Location.Y - 6 - 6 - num2;
		((Control)Graph).Size = new System.Drawing.Size(num3, num4);
		((Control)Graph).Refresh();
	}

	private void Graph_MouseDown(object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Left)
		{
			mouseDownOnGraph = true;
			mouseDragged = false;
		}
	}

	private void Graph_MouseMove(object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Left && mouseDownOnGraph)
		{
			mouseDragged = true;
		}
	}

	/// <summary>
	/// A left click without a drag undoes any zoom; a drag is left to the chart's own zooming.
	/// </summary>
	private void Graph_MouseUp(object sender, MouseEventArgs e)
	{
		mouseDownOnGraph = false;
		if (e.Button == MouseButtons.Left && !mouseDragged)
		{
			((Gigasoft.ProEssentials.GraphFunctionItems)Graph.PeFunction).UndoZoom();
			((Control)Graph).Refresh();
		}
	}

	/// <summary>
	/// Selects the grid row for a clicked data point and scrolls so that row sits 5 rows below the
	/// top (or row 0 when that is negative). Storage and Shape are ignored, because their plotted
	/// points do not map one to one onto rows. For Control curves (kind 0) the index is remapped
	/// around half the Y array length: with length 20, index 15 becomes 5 and index 3 becomes 6.
	/// </summary>
	private void Graph_PeDataHotSpot(object sender, Gigasoft.ProEssentials.EventArg.DataHotSpotEventArgs e)
	{
		if (CurrentObjectType == 18 || CurrentObjectType == 19)
		{
			return;
		}
		int pointIndex = e.PointIndex;
		if (currentKindIndex == 0)
		{
			int num = ((Gigasoft.ProEssentials.DataItems)Graph.PeData).Y.Length() / 2;
			if (pointIndex > num)
			{
				pointIndex -= num;
			}
			else
			{
				pointIndex = num - 1 - pointIndex;
			}
		}
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			if (i == pointIndex)
			{
				grid.Rows[i].Selected = true;
			}
			else
			{
				grid.Rows[i].Selected = false;
			}
		}
		pointIndex -= 5;
		if (pointIndex < 0)
		{
			pointIndex = 0;
		}
		grid.FirstDisplayedScrollingRowIndex = pointIndex;
	}

	/// <summary>
	/// Passes each key typed in the name through AppHelpers.MapSpaceKey.
	/// </summary>
	private void txtName_KeyPress(object sender, KeyPressEventArgs e)
	{
		e.KeyChar = (char)AppHelpers.MapSpaceKey(e.KeyChar);
	}

	/// <summary>
	/// Ctrl+A selects every curve in the active list, and Delete deletes like the Del button. After
	/// any key, lstCurve_MouseUp reloads the editor.
	/// </summary>
	private void lstCurve_KeyUp(object sender, KeyEventArgs e)
	{
		bool flag = Control.ModifierKeys == Keys.Control;
		if (e.KeyCode == Keys.A && flag)
		{
			if (curveLists[currentKindIndex] != null)
			{
				curveLists[currentKindIndex].SelectAll();
			}
		}
		else if (e.KeyCode == Keys.Delete)
		{
			btnDel_Click(btnDel, null);
		}
		lstCurve_MouseUp(sender, null);
	}

	/// <summary>
	/// A right-click opens the grid menu at the cursor, with its commands enabled for the current
	/// state.
	/// </summary>
	private void grid_MouseClick(object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Right)
		{
			UpdateGridMenu();
			gridMenu.Show(sender, Cursor.Position);
		}
	}

	/// <summary>
	/// Copy, Clear and Delete Rows need selected rows; Paste and Insert from Clipboard need text on
	/// the clipboard.
	/// </summary>
	private void UpdateGridMenu()
	{
		if (grid.HasSelectedRows())
		{
			deleteRowsCommand.Enabled = true;
			copyCommand.Enabled = true;
			clearCommand.Enabled = true;
		}
		else
		{
			copyCommand.Enabled = false;
			clearCommand.Enabled = false;
			deleteRowsCommand.Enabled = false;
		}
		if (AppHelpers.ClipboardHasText())
		{
			pasteCommand.Enabled = true;
			insertFromClipboardCommand.Enabled = true;
		}
		else
		{
			insertFromClipboardCommand.Enabled = false;
			pasteCommand.Enabled = false;
		}
	}

	/// <summary>
	/// Delete, Insert, Ctrl+V and Ctrl+C run the matching menu commands. Enter in the last row
	/// moves to the next column; from the last column it appends a row and starts editing its
	/// column 1. Tab in the read-only index column sends another Tab to move on. Exceptions are
	/// ignored.
	/// </summary>
	private void grid_KeyUp(object sender, KeyEventArgs e)
	{
		bool flag = Control.ModifierKeys == Keys.Control;
		try
		{
			if (e.KeyCode == Keys.Delete)
			{
				deleteRowsCommand_Click(deleteRowsCommand, null);
			}
			else if (e.KeyCode == Keys.Insert)
			{
				insertRowCommand_Click(insertRowCommand, null);
			}
			else if (e.KeyCode == Keys.V && flag)
			{
				pasteCommand_Click(pasteCommand, null);
			}
			else if (e.KeyCode == Keys.C && flag)
			{
				copyCommand_Click(copyCommand, null);
			}
			else if (e.KeyCode == Keys.Return)
			{
				if (grid.CurrentCell != null && grid.CurrentCell.RowIndex == grid.Rows.Count - 1)
				{
					int num = grid.CurrentCell.ColumnIndex;
					int num2 = grid.CurrentCell.RowIndex;
					if (num == grid.Columns.Count - 1)
					{
						grid.Rows.Add();
						RenumberRows();
						grid.ClearSelection();
						grid.Rows[grid.Rows.Count - 1].Selected = true;
						grid.CurrentCell = grid.Rows[grid.Rows.Count - 1].Cells[1];
						grid.BeginEdit(true);
					}
					else
					{
						num++;
						grid.CurrentCell = grid.Rows[num2].Cells[num];
						grid.BeginEdit(true);
					}
				}
			}
			else if (e.KeyCode == Keys.Tab)
			{
				DataGridViewCell currentCell = grid.CurrentCell;
				if (currentCell != null && currentCell.ColumnIndex == 0)
				{
					SendKeys.Send("{TAB}");
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Empties X and Y in the selected rows but keeps the rows and their numbers.
	/// </summary>
	private void clearCommand_Click(object sender, CommandEventArgs e)
	{
		DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
		if (selectedRows.Count == 0)
		{
			return;
		}
		for (int i = 0; i < selectedRows.Count; i++)
		{
			selectedRows[i].Cells[1].Value = null;
			selectedRows[i].Cells[2].Value = null;
		}
		isDirty = true;
		RefreshGraph();
	}

	/// <summary>
	/// Removes the selected rows from last to first, keeps at least one row and renumbers the rest;
	/// the grid is not refilled to 100 rows.
	/// </summary>
	private void deleteRowsCommand_Click(object sender, CommandEventArgs e)
	{
		DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
		if (selectedRows != null)
		{
			for (int num = selectedRows.Count - 1; num >= 0; num--)
			{
				grid.Rows.Remove(selectedRows[num]);
			}
			if (grid.Rows.Count == 0)
			{
				grid.Rows.Add();
			}
			RenumberRows();
			isDirty = true;
			grid.SyncScrollBars();
			RefreshGraph();
		}
	}

	/// <summary>
	/// After confirmation, leaves a single empty row numbered 1.
	/// </summary>
	private void deleteAllCommand_Click(object sender, CommandEventArgs e)
	{
		if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("3908"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.No)
		{
			grid.Rows.Clear();
			grid.Rows.Add();
			RenumberRows();
			isDirty = true;
			RefreshGraph();
		}
	}

	/// <summary>
	/// Inserts an empty row above the current row, or below it when Shift is held; at row 0 when
	/// there is no current cell.
	/// </summary>
	private void insertRowCommand_Click(object sender, CommandEventArgs e)
	{
		bool flag = Control.ModifierKeys == Keys.Shift;
		int num;
		if (grid.CurrentCell == null)
		{
			num = 0;
		}
		else
		{
			num = grid.CurrentCell.RowIndex;
		}
		if (flag)
		{
			num++;
		}
		DataGridViewRow row = new DataGridViewRow();
		grid.Rows.Insert(num, row);
		grid.Rows[num].Cells[0].Style = indexCellStyle;
		grid.SyncScrollBars();
		RenumberRows();
		isDirty = true;
	}

	private void copyCommand_Click(object sender, CommandEventArgs e)
	{
		grid.CopySelectionToClipboard(true, null);
	}

	/// <summary>
	/// Pastes clipboard lines, but only while the grid has focus. The separator comes from the
	/// first line: tab, else comma, else space, else tab. The first lines overwrite the selected
	/// rows in order; the remaining lines become new rows after the last selected row, or at the
	/// end when none is selected. Two-field lines fill X and Y; other lines fill columns 0 to 2
	/// from their first field, and the index is renumbered afterwards. Lines starting with ";" are
	/// skipped.
	/// </summary>
	private void pasteCommand_Click(object sender, CommandEventArgs e)
	{
		string text = Localizer2.GetLocalizedString("3799");
		try
		{
			if (!grid.Focused)
			{
				return;
			}
			if (!AppHelpers.ClipboardHasText())
			{
				FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
				return;
			}
			string line = Clipboard.GetText();
			string[] lines = line.Split(new string[1] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length < 1)
			{
				FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
				return;
			}
			List<int> selectedRows = new List<int>();
			for (int num = 0; num < grid.Rows.Count; num++)
			{
				if (grid.Rows[num].Selected)
				{
					selectedRows.Add(num);
				}
			}
			line = lines[0];
			char[] separator = new char[1];
			if (line.IndexOf('\t') >= 0)
			{
				separator[0] = '\t';
			}
			else if (line.IndexOf(',') >= 0)
			{
				separator[0] = ',';
			}
			else if (line.IndexOf(' ') >= 0)
			{
				separator[0] = ' ';
			}
			else
			{
				separator[0] = '\t';
			}
			int lineIndex = selectedRows.Count;
			if (lineIndex > lines.Length)
			{
				lineIndex = lines.Length;
			}
			grid.ClearSelection();
			for (int i = 0; i < lineIndex; i++)
			{
				line = lines[i];
				// A skipped ";" line still uses up its selected row, which keeps its old values.
				if (line.StartsWith(";"))
				{
					continue;
				}
				string[] fields = line.Split(separator);
				if (fields.Length == 2)
				{
					grid.Rows[selectedRows[i]].Cells[1].Value = fields[0];
					grid.Rows[selectedRows[i]].Cells[2].Value = fields[1];
				}
				else
				{
					for (int j = 0; j < fields.Length; j++)
					{
						if (j > 2)
						{
							break;
						}
						grid.Rows[selectedRows[i]].Cells[j].Value = fields[j];
					}
				}
				grid.Rows[selectedRows[i]].Selected = true;
			}
			int insertRow = ((selectedRows.Count != 0) ? (selectedRows[selectedRows.Count - 1] + 1) : grid.Rows.Count);
			try
			{
				for (; lineIndex < lines.Length; lineIndex++)
				{
					line = lines[lineIndex];
					if (line.StartsWith(";"))
					{
						continue;
					}
					string[] extraFields = line.Split(separator);
					DataGridViewRow row = new DataGridViewRow();
					int index = insertRow;
					insertRow++;
					grid.Rows.Insert(index, row);
					if (extraFields.Length == 2)
					{
						grid.Rows[index].Cells[1].Value = extraFields[0];
						grid.Rows[index].Cells[2].Value = extraFields[1];
					}
					else
					{
						for (int j = 0; j < extraFields.Length; j++)
						{
							if (j > 2)
							{
								break;
							}
							grid.Rows[index].Cells[j].Value = extraFields[j];
						}
					}
					grid.Rows[index].Selected = true;
				}
			}
			catch
			{
			}
			isDirty = true;
			grid.SyncScrollBars();
			RenumberRows();
			RefreshGraph();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Inserts every clipboard line as a new row, starting at the last selected row's index so that
	/// row moves down, or at the end when none is selected. It uses the same separator and field
	/// rules as paste but does not need grid focus. The inserted rows are selected afterwards.
	/// </summary>
	private void insertFromClipboardCommand_Click(object sender, CommandEventArgs e)
	{
		string text = Localizer2.GetLocalizedString("3799");
		if (!AppHelpers.ClipboardHasText())
		{
			FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
			return;
		}
		string line = Clipboard.GetText();
		string[] lines = line.Split(new string[1] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
		if (lines.Length < 1)
		{
			FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
			return;
		}
		int insertRow = 0;
		List<int> rows = new List<int>();
		for (; insertRow < grid.Rows.Count; insertRow++)
		{
			if (grid.Rows[insertRow].Selected)
			{
				rows.Add(insertRow);
			}
		}
		line = lines[0];
		char[] separator = new char[1];
		if (line.IndexOf('\t') >= 0)
		{
			separator[0] = '\t';
		}
		else if (line.IndexOf(',') >= 0)
		{
			separator[0] = ',';
		}
		else if (line.IndexOf(' ') >= 0)
		{
			separator[0] = ' ';
		}
		else
		{
			separator[0] = '\t';
		}
		insertRow = ((rows.Count != 0) ? rows[rows.Count - 1] : grid.Rows.Count);
		rows.Clear();
		try
		{
			for (int i = 0; i < lines.Length; i++)
			{
				line = lines[i];
				if (line.StartsWith(";"))
				{
					continue;
				}
				string[] fields = line.Split(separator);
				DataGridViewRow row = new DataGridViewRow();
				int rowIndex = insertRow;
				insertRow++;
				rows.Add(rowIndex);
				grid.Rows.Insert(rowIndex, row);
				grid.Rows[rowIndex].Cells[0].Style = indexCellStyle;
				if (fields.Length == 2)
				{
					grid.Rows[rowIndex].Cells[1].Value = fields[0];
					grid.Rows[rowIndex].Cells[2].Value = fields[1];
					continue;
				}
				for (int j = 0; j < fields.Length; j++)
				{
					if (j > 2)
					{
						break;
					}
					grid.Rows[rowIndex].Cells[j].Value = fields[j];
				}
			}
		}
		catch
		{
		}
		isDirty = true;
		grid.SyncScrollBars();
		RenumberRows();
		RefreshGraph();
		grid.ClearSelection();
		for (int i = 0; i < rows.Count; i++)
		{
			grid.Rows[rows[i]].Selected = true;
		}
	}

	/// <summary>
	/// Rewrites column 0 as 1-based row numbers after rows are added or removed.
	/// </summary>
	private void RenumberRows()
	{
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			grid.Rows[i].Cells[0].Value = i + 1;
		}
	}

	/// <summary>
	/// With KeyPreview on, Enter anywhere except in the description or the grid acts as OK.
	/// </summary>
	private void FormCurve_KeyPress(object sender, KeyPressEventArgs e)
	{
		if (e.KeyChar == '\r' && ActiveControl != (Control)txtDesc && ActiveControl != (Control)grid)
		{
			btnOK_Click(null, null);
		}
	}

	/// <summary>
	/// Reports whether any project object refers to the curve by ID. For each curve type, one
	/// project list is scanned and one Data field compared, ignoring case and surrounding spaces;
	/// type 14 is looked up in the pattern name index instead. A null project or curve, or any
	/// other type, gives false.
	/// </summary>
	public static bool IsCurveInUse(TProject project, int objectType, TCurve curve)
	{
		if (project != null && curve != null)
		{
			string id = curve.ID;
			switch (objectType)
			{
			case 14:
				if (project.GetPatternNameIndex().ContainsKey(id))
				{
					return true;
				}
				break;
			case 15:
				foreach (KeyValuePair<string, TObject> pair in project.Lists[6])
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(((TNode)pair.Value).Data[15], id))
					{
						return true;
					}
				}
				break;
			case 16:
				foreach (KeyValuePair<string, TObject> pair in project.Lists[9])
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(((TLink)pair.Value).Data[5], id))
					{
						return true;
					}
				}
				break;
			case 17:
				foreach (KeyValuePair<string, TObject> pair in project.Lists[12])
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(((TLink)pair.Value).Data[10], id))
					{
						return true;
					}
				}
				break;
			case 18:
				foreach (KeyValuePair<string, TObject> pair in project.Lists[8])
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(((TLink)pair.Value).Data[23], id))
					{
						return true;
					}
				}
				break;
			case 19:
				foreach (KeyValuePair<string, TObject> pair in project.Lists[7])
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(((TNode)pair.Value).Data[18], id))
					{
						return true;
					}
				}
				break;
			case 20:
				foreach (KeyValuePair<string, TObject> pair in project.Lists[5])
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(((TNode)pair.Value).Data[12], id))
					{
						return true;
					}
				}
				break;
			case 21:
				foreach (KeyValuePair<string, TObject> pair in project.Lists[11])
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(((TLink)pair.Value).Data[15], id))
					{
						return true;
					}
				}
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Opens the options menu just below the Options button.
	/// </summary>
	private void btnOptions_Click(object sender, EventArgs e)
	{
		System.Drawing.Point location = new System.Drawing.Point(((Control)btnOptions).Location.X, ((Control)btnOptions).Location.Y + ((Control)btnOptions).Height);
		location = PointToScreen(location);
		optionsMenu.Show(location);
	}

	/// <summary>
	/// Builds the two storage plot options, radius and area, which exclude each other, and checks
	/// one from the registry value. btnOptions, which opens this menu, is visible only for Storage.
	/// </summary>
	private void CreateOptionsMenu()
	{
		optionsMenu = new TimedContextMenu();
		plotAreaCommand = new NCommand();
		plotAreaCommand.Properties.Text = Localizer2.GetLocalizedString("3909");
		plotAreaCommand.Click += new CommandEventHandler(plotAreaCommand_Click);
		optionsMenu.Commands.Add(plotAreaCommand);
		plotRadiusCommand = new NCommand();
		plotRadiusCommand.Properties.Text = Localizer2.GetLocalizedString("3910");
		plotRadiusCommand.Click += new CommandEventHandler(plotRadiusCommand_Click);
		optionsMenu.Commands.Add(plotRadiusCommand);
		bool plotRadius = AppHelpers.ReadRegistryBool(null, "General", PlotRadiusKey, false);
		plotRadiusCommand.Checked = plotRadius;
		plotAreaCommand.Checked = !plotRadius;
	}

	/// <summary>
	/// Saves the radius choice and, for Storage, replots at once: several selected curves are
	/// overlaid, otherwise the grid's curve is drawn. When a shape is selected on the current
	/// layer, attributes are refreshed as well.
	/// </summary>
	private void plotRadiusCommand_Click(object sender, CommandEventArgs e)
	{
		plotRadiusCommand.Checked = true;
		plotAreaCommand.Checked = false;
		AppHelpers.WriteRegistryObject(null, "General", PlotRadiusKey, true);
		if (CurrentObjectType == 19)
		{
			TCurve curve = (TCurve)grid.Tag;
			if (curveLists[currentKindIndex] != null && curveLists[currentKindIndex].GetSelectedItems() != null && curveLists[currentKindIndex].GetSelectedItems().Count > 1)
			{
				PlotSelectedCurves(curveLists[currentKindIndex]);
			}
			else
			{
				PlotStorageFromGrid(curve);
			}
			if (AppHelpers.TryGetSelectedShapeFromLayer(formMain.GetCurrentLayer(), out var shape))
			{
				formMain.RefreshAttributesAsync();
			}
		}
	}

	/// <summary>
	/// The same steps as plotRadiusCommand_Click, but selecting the area plot.
	/// </summary>
	private void plotAreaCommand_Click(object sender, CommandEventArgs e)
	{
		plotRadiusCommand.Checked = false;
		plotAreaCommand.Checked = true;
		AppHelpers.WriteRegistryObject(null, "General", PlotRadiusKey, false);
		if (CurrentObjectType == 19)
		{
			TCurve curve = (TCurve)grid.Tag;
			if (curveLists[currentKindIndex] != null && curveLists[currentKindIndex].GetSelectedItems() != null && curveLists[currentKindIndex].GetSelectedItems().Count > 1)
			{
				PlotSelectedCurves(curveLists[currentKindIndex]);
			}
			else
			{
				PlotStorageFromGrid(curve);
			}
			if (AppHelpers.TryGetSelectedShapeFromLayer(formMain.GetCurrentLayer(), out var shape))
			{
				formMain.RefreshAttributesAsync();
			}
		}
	}

	/// <summary>
	/// Overlays the selected curves as read from the project by name, so uncommitted grid edits are
	/// not shown. Nothing is drawn unless at least two curves are found.
	/// </summary>
	private void PlotSelectedCurves(ItemGrid list)
	{
		List<TCurve> curves = GetSelectedCurves(list);
		if (curves.Count > 1)
		{
			((Control)Graph).Enabled = true;
			ConfigureGraph(null);
			((Gigasoft.ProEssentials.TextItems)Graph.PeString).SubTitle = string.Empty;
			FormTSEditor.ClearChart(Graph);
			PlotCurves(Graph, curves, CurrentObjectType, true);
		}
	}

	/// <summary>
	/// Looks up each selected name in the project for the current type; names that are not found
	/// are skipped.
	/// </summary>
	private List<TCurve> GetSelectedCurves(ItemGrid list)
	{
		List<TCurve> curves = new List<TCurve>();
		for (int i = 0; i < list.GetSelectedItems().Count; i++)
		{
			ListItem item = list.GetSelectedItems()[i];
			TCurve tCurve = ((!formMain.IsEpanetEngine()) ? formMain.GetProject().FindCurve(CurrentObjectType, item.GetText()) : formMain.GetEpanetProject().FindCurve(CurrentObjectType, item.GetText()));
			if (tCurve != null)
			{
				curves.Add(tCurve);
			}
		}
		return curves;
	}

	/// <summary>
	/// Asks once about the names nameMap reports for the changed lists, wording the message for one
	/// name or for a count. Yes renames each matching layer item to an empty string through
	/// RenameLayerItem; No continues without renaming; Cancel returns false, which aborts OK. With
	/// no names it returns true without asking.
	/// </summary>
	private bool ConfirmRenames()
	{
		string text;
		string text2 = string.Empty;
		bool flag = true;
		Dictionary<string, int> dictionary = nameMap.BuildNameIndex(listChanged);
		if (dictionary.Count == 0)
		{
			return true;
		}
		if (dictionary.Count == 1)
		{
			foreach (string key in dictionary.Keys)
			{
				text2 = key;
			}
		}
		text = ((dictionary.Count != 1) ? string.Format(Localizer2.GetLocalizedString("3912"), (object)dictionary.Count) : string.Format(Localizer2.GetLocalizedString("3911"), (object)text2));
		text += Localizer2.GetLocalizedString("3913");
		DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.const_3, MessageBoxIcon.Question);
		if (dlgResult == DlgResult.No)
		{
			flag = false;
		}
		else if (dlgResult == DlgResult.Cancel)
		{
			return false;
		}
		if (flag)
		{
			foreach (string key2 in dictionary.Keys)
			{
				formMain.GetActiveProject().RenameLayerItem(GetCurveCategory(key2), key2, string.Empty);
			}
		}
		return true;
	}

	/// <summary>
	/// Category of a curve name as found in the project; always 0 in Epanet mode.
	/// </summary>
	private int GetCurveCategory(string curveName)
	{
		if (formMain.IsEpanetEngine())
		{
			return 0;
		}
		formMain.GetProject().FindCurveWithCategory(curveName, out var category);
		return category;
	}

	/// <summary>
	/// Localized kind name for object types 14 to 21, null for any other type.
	/// </summary>
	public static string CurveKindNameFor(int objectType)
	{
		string result = null;
		int num = objectType - 14;
		if (num >= 0 && num < LocalizedCurveKindNames().Length)
		{
			result = LocalizedCurveKindNames()[num];
		}
		return result;
	}

	internal static int ObjectTypeFromKindIndex(int kindIndex)
	{
		return 14 + kindIndex;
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
	/// Designer layout. The constructor, CreateTabPages, SetupEpanetMode and FormCurve_Load later
	/// replace many of these texts, sizes and positions.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.btnSave = new Nevron.UI.WinForm.Controls.NButton();
		this.btnLoad = new Nevron.UI.WinForm.Controls.NButton();
		this.label18 = new System.Windows.Forms.Label();
		this.label1 = new System.Windows.Forms.Label();
		this.grid = new ScrollableDataGridView();
		this.DepthRatio = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.txtName = new CaptionTextBox();
		this.txtDesc = new CaptionTextBox();
		this.cmbType = new ComboBoxWithDefaultText();
		this.lblType = new System.Windows.Forms.Label();
		this.lstCurve = new ItemGrid();
		this.tColumn1 = new SerializableTextColumn();
		this.btnDel = new Nevron.UI.WinForm.Controls.NButton();
		this.btnAdd = new Nevron.UI.WinForm.Controls.NButton();
		this.lblList = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.btnEdit = new Nevron.UI.WinForm.Controls.NButton();
		this.lblPumpType = new System.Windows.Forms.Label();
		this.gridMenu = new TimedContextMenu();
		this.copyCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.pasteCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.clearCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.insertFromClipboardCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.insertRowCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.deleteRowsCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.deleteAllCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.btnOptions = new Nevron.UI.WinForm.Controls.NButton();
		this.lblError = new System.Windows.Forms.Label();
		this.pnlMain = new System.Windows.Forms.Panel();
		this.tabControl = new Control4();
		((System.ComponentModel.ISupportInitialize)this.grid).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.lstCurve).BeginInit();
		this.pnlMain.SuspendLayout();
		this.SuspendLayout();
		// btnOK
		((System.Windows.Forms.Control)this.btnOK).Location = new System.Drawing.Point(737, 451);
		((System.Windows.Forms.Control)this.btnOK).Name = "btnOK";
		((System.Windows.Forms.Control)this.btnOK).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)this.btnOK).TabIndex = 0;
		((System.Windows.Forms.Control)this.btnOK).Text = "&OK";
		((System.Windows.Forms.Control)this.btnOK).Click += new System.EventHandler(this.btnOK_Click);
		// btnCancel
		((System.Windows.Forms.Button)this.btnCancel).DialogResult = System.Windows.Forms.DialogResult.Cancel;
		((System.Windows.Forms.Control)this.btnCancel).Location = new System.Drawing.Point(818, 451);
		((System.Windows.Forms.Control)this.btnCancel).Name = "btnCancel";
		((System.Windows.Forms.Control)this.btnCancel).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)this.btnCancel).TabIndex = 1;
		((System.Windows.Forms.Control)this.btnCancel).Text = "&Cancel";
		((System.Windows.Forms.Control)this.btnCancel).Click += new System.EventHandler(this.btnCancel_Click);
		// btnSave
		((System.Windows.Forms.Control)this.btnSave).Location = new System.Drawing.Point(298, 451);
		((System.Windows.Forms.Control)this.btnSave).Name = "btnSave";
		((System.Windows.Forms.Control)this.btnSave).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)this.btnSave).TabIndex = 10;
		((System.Windows.Forms.Control)this.btnSave).Text = "&Save...";
		((System.Windows.Forms.Control)this.btnSave).Click += new System.EventHandler(this.btnSave_Click);
		// btnLoad
		((System.Windows.Forms.Control)this.btnLoad).Location = new System.Drawing.Point(217, 451);
		((System.Windows.Forms.Control)this.btnLoad).Name = "btnLoad";
		((System.Windows.Forms.Control)this.btnLoad).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)this.btnLoad).TabIndex = 9;
		((System.Windows.Forms.Control)this.btnLoad).Text = "&Load...";
		((System.Windows.Forms.Control)this.btnLoad).Click += new System.EventHandler(this.btnLoad_Click);
		// label18
		this.label18.AutoSize = true;
		this.label18.Location = new System.Drawing.Point(171, 1);
		this.label18.Name = "label18";
		this.label18.Size = new System.Drawing.Size(38, 13);
		this.label18.TabIndex = 6;
		this.label18.Text = "Name:";
		// label1
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(171, 40);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(63, 13);
		this.label1.TabIndex = 7;
		this.label1.Text = "Description:";
		// grid
		this.grid.AllowUserToAddRows = false;
		this.grid.AllowUserToDeleteRows = false;
		this.grid.AllowUserToResizeColumns = false;
		this.grid.AllowUserToResizeRows = false;
		this.grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		this.grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DepthRatio,
            this.Column1,
            this.Column2});
		this.grid.Location = new System.Drawing.Point(174, 129);
		this.grid.Name = "grid";
		this.grid.RowHeadersVisible = false;
		this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		this.grid.ShowCellToolTips = false;
		this.grid.Size = new System.Drawing.Size(218, 233);
		this.grid.TabIndex = 8;
		this.grid.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.grid_CellBeginEdit);
		this.grid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellEndEdit);
		this.grid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_KeyUp);
		this.grid.MouseClick += new System.Windows.Forms.MouseEventHandler(this.grid_MouseClick);
		// DepthRatio
		this.DepthRatio.Frozen = true;
		this.DepthRatio.HeaderText = "";
		this.DepthRatio.Name = "DepthRatio";
		// Column1
		this.Column1.HeaderText = "";
		this.Column1.Name = "Column1";
		// Column2
		this.Column2.HeaderText = "";
		this.Column2.Name = "Column2";
		// txtName
		this.txtName.Caption = null;
		this.txtName.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)this.txtName).Location = new System.Drawing.Point(174, 17);
		((System.Windows.Forms.Control)this.txtName).Name = "txtName";
		((System.Windows.Forms.Control)this.txtName).Size = new System.Drawing.Size(218, 18);
		((System.Windows.Forms.Control)this.txtName).TabIndex = 5;
		((System.Windows.Forms.Control)this.txtName).TextChanged += new System.EventHandler(this.txtName_TextChanged);
		((System.Windows.Forms.Control)this.txtName).KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtName_KeyPress);
		// txtDesc
		this.txtDesc.Caption = null;
		this.txtDesc.SetPasteFilterEnabled(false);
		((System.Windows.Forms.Control)this.txtDesc).Location = new System.Drawing.Point(174, 56);
		((System.Windows.Forms.TextBoxBase)this.txtDesc).Multiline = true;
		((System.Windows.Forms.Control)this.txtDesc).Name = "txtDesc";
		((System.Windows.Forms.TextBox)this.txtDesc).ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		((System.Windows.Forms.Control)this.txtDesc).Size = new System.Drawing.Size(217, 53);
		((System.Windows.Forms.Control)this.txtDesc).TabIndex = 6;
		((System.Windows.Forms.Control)this.txtDesc).TextChanged += new System.EventHandler(this.txtDesc_TextChanged);
		// cmbType
		this.cmbType.DefaultText = null;
		this.cmbType.ListProperties.CheckBoxDataMember = "";
		this.cmbType.ListProperties.DataSource = null;
		this.cmbType.ListProperties.DisplayMember = "";
		((System.Windows.Forms.Control)this.cmbType).Location = new System.Drawing.Point(408, 17);
		((System.Windows.Forms.Control)this.cmbType).Name = "cmbType";
		this.cmbType.SetDropDownOffset(0);
		((System.Windows.Forms.Control)this.cmbType).Size = new System.Drawing.Size(98, 20);
		((System.Windows.Forms.Control)this.cmbType).TabIndex = 11;
		// lblType
		this.lblType.AutoSize = true;
		this.lblType.Location = new System.Drawing.Point(405, 1);
		this.lblType.Name = "lblType";
		this.lblType.Size = new System.Drawing.Size(60, 13);
		this.lblType.TabIndex = 42;
		this.lblType.Text = "Pump type:";
		// lstCurve
		this.lstCurve.AllowUserToAddRows = false;
		this.lstCurve.AllowUserToDeleteRows = false;
		this.lstCurve.AllowUserToResizeColumns = false;
		this.lstCurve.AllowUserToResizeRows = false;
		this.lstCurve.BackgroundColor = System.Drawing.Color.White;
		this.lstCurve.ColumnHeadersVisible = false;
		this.lstCurve.GetColumnCollection().AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.tColumn1});
		this.lstCurve.GridColor = System.Drawing.Color.White;
		this.lstCurve.SetRowHeight(22);
		this.lstCurve.Location = new System.Drawing.Point(4, 17);
		this.lstCurve.Name = "lstCurve";
		this.lstCurve.ReadOnly = true;
		this.lstCurve.RowHeadersVisible = false;
		this.lstCurve.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		this.lstCurve.SetSelectedRow(-1);
		this.lstCurve.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
		this.lstCurve.SetSingleSelection(true);
		this.lstCurve.Size = new System.Drawing.Size(153, 345);
		this.lstCurve.TabIndex = 2;
		this.lstCurve.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lstCurve_KeyUp);
		this.lstCurve.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstCurve_MouseUp);
		// tColumn1
		this.tColumn1.HeaderText = "Name";
		this.tColumn1.Name = "tColumn1";
		this.tColumn1.ReadOnly = true;
		this.tColumn1.Width = 153;
		// btnDel
		((System.Windows.Forms.Control)this.btnDel).Location = new System.Drawing.Point(93, 451);
		((System.Windows.Forms.Control)this.btnDel).Name = "btnDel";
		((System.Windows.Forms.Control)this.btnDel).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)this.btnDel).TabIndex = 4;
		((System.Windows.Forms.Control)this.btnDel).Text = "&Del";
		((System.Windows.Forms.Control)this.btnDel).Click += new System.EventHandler(this.btnDel_Click);
		// btnAdd
		((System.Windows.Forms.Control)this.btnAdd).Location = new System.Drawing.Point(12, 451);
		((System.Windows.Forms.Control)this.btnAdd).Name = "btnAdd";
		((System.Windows.Forms.Control)this.btnAdd).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)this.btnAdd).TabIndex = 3;
		((System.Windows.Forms.Control)this.btnAdd).Text = "&Add";
		((System.Windows.Forms.Control)this.btnAdd).Click += new System.EventHandler(this.btnAdd_Click);
		// lblList
		this.lblList.AutoSize = true;
		this.lblList.Location = new System.Drawing.Point(1, 1);
		this.lblList.Name = "lblList";
		this.lblList.Size = new System.Drawing.Size(43, 13);
		this.lblList.TabIndex = 47;
		this.lblList.Text = "Curves:";
		// label2
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(171, 112);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(33, 13);
		this.label2.TabIndex = 51;
		this.label2.Text = "Data:";
		// btnEdit
		((System.Windows.Forms.Control)this.btnEdit).Location = new System.Drawing.Point(373, 39);
		((System.Windows.Forms.Control)this.btnEdit).Margin = new System.Windows.Forms.Padding(0);
		((System.Windows.Forms.Control)this.btnEdit).Name = "btnEdit";
		((System.Windows.Forms.Control)this.btnEdit).Size = new System.Drawing.Size(19, 16);
		((System.Windows.Forms.Control)this.btnEdit).TabIndex = 7;
		((System.Windows.Forms.Control)this.btnEdit).Text = "...";
		((System.Windows.Forms.Control)this.btnEdit).Click += new System.EventHandler(this.btnEdit_Click);
		// lblPumpType
		this.lblPumpType.Location = new System.Drawing.Point(512, 7);
		this.lblPumpType.Name = "lblPumpType";
		this.lblPumpType.Size = new System.Drawing.Size(361, 39);
		this.lblPumpType.TabIndex = 54;
		this.lblPumpType.Text = "pump type description";
		this.lblPumpType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// gridMenu
		this.gridMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.copyCommand,
            this.pasteCommand,
            this.clearCommand,
            this.insertFromClipboardCommand,
            this.insertRowCommand,
            this.deleteRowsCommand,
            this.deleteAllCommand});
		// copyCommand
		this.copyCommand.Properties.Text = "Copy";
		this.copyCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.copyCommand_Click);
		// pasteCommand
		this.pasteCommand.Properties.Text = "Paste";
		this.pasteCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pasteCommand_Click);
		// clearCommand
		this.clearCommand.Properties.Text = "Clear";
		this.clearCommand.Properties.TooltipText = "";
		this.clearCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearCommand_Click);
		// insertFromClipboardCommand
		this.insertFromClipboardCommand.Properties.BeginGroup = true;
		this.insertFromClipboardCommand.Properties.Text = "Insert from Clipboard";
		this.insertFromClipboardCommand.Properties.TooltipText = "";
		this.insertFromClipboardCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.insertFromClipboardCommand_Click);
		// insertRowCommand
		this.insertRowCommand.Properties.Text = "Insert Row";
		this.insertRowCommand.Properties.TooltipText = "";
		this.insertRowCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.insertRowCommand_Click);
		// deleteRowsCommand
		this.deleteRowsCommand.Properties.BeginGroup = true;
		this.deleteRowsCommand.Properties.Text = "Delete Row(s)";
		this.deleteRowsCommand.Properties.TooltipText = "";
		this.deleteRowsCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.deleteRowsCommand_Click);
		// deleteAllCommand
		this.deleteAllCommand.Properties.Text = "Delete All";
		this.deleteAllCommand.Properties.TooltipText = "";
		this.deleteAllCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.deleteAllCommand_Click);
		// btnOptions
		((System.Windows.Forms.Control)this.btnOptions).Location = new System.Drawing.Point(656, 451);
		((System.Windows.Forms.Control)this.btnOptions).Name = "btnOptions";
		((System.Windows.Forms.Control)this.btnOptions).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)this.btnOptions).TabIndex = 55;
		((System.Windows.Forms.Control)this.btnOptions).Text = "Options";
		// lblError
		this.lblError.AutoSize = true;
		this.lblError.Location = new System.Drawing.Point(391, 187);
		this.lblError.Name = "lblError";
		this.lblError.Size = new System.Drawing.Size(0, 13);
		this.lblError.TabIndex = 56;
		// pnlMain
		this.pnlMain.Controls.Add(this.lblList);
		this.pnlMain.Controls.Add(this.lblError);
		this.pnlMain.Controls.Add(this.label18);
		this.pnlMain.Controls.Add(this.label1);
		this.pnlMain.Controls.Add(this.lblPumpType);
		this.pnlMain.Controls.Add(this.grid);
		this.pnlMain.Controls.Add(this.btnEdit);
		this.pnlMain.Controls.Add(this.txtName);
		this.pnlMain.Controls.Add(this.label2);
		this.pnlMain.Controls.Add(this.txtDesc);
		this.pnlMain.Controls.Add(this.cmbType);
		this.pnlMain.Controls.Add(this.lstCurve);
		this.pnlMain.Controls.Add(this.lblType);
		this.pnlMain.Location = new System.Drawing.Point(8, 9);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new System.Drawing.Size(885, 379);
		this.pnlMain.TabIndex = 57;
		// tabControl
		this.tabControl.CloseTabOnMiddleClick = false;
		this.tabControl.HasArrows = false;
		((System.Windows.Forms.Control)this.tabControl).Location = new System.Drawing.Point(930, 89);
		((System.Windows.Forms.Control)this.tabControl).Name = "ntc";
		((System.Windows.Forms.Control)this.tabControl).Padding = new System.Windows.Forms.Padding(4, 24, 4, 4);
		this.tabControl.Selectable = true;
		this.tabControl.SelectedIndex = -1;
		this.tabControl.ShowFocusRect = false;
		((System.Windows.Forms.Control)this.tabControl).Size = new System.Drawing.Size(255, 279);
		this.tabControl.TabCurveWidth = 0;
		this.tabControl.TabFitMode = (Nevron.UI.WinForm.Controls.TabFitMode)0;
		((System.Windows.Forms.Control)this.tabControl).TabIndex = 58;
		// FormCurve
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.btnCancel;
		this.ClientSize = new System.Drawing.Size(1534, 486);
		this.Controls.Add(this.tabControl);
		this.Controls.Add(this.pnlMain);
		this.Controls.Add(this.btnOptions);
		this.Controls.Add(this.btnDel);
		this.Controls.Add(this.btnAdd);
		this.Controls.Add(this.btnLoad);
		this.Controls.Add(this.btnSave);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.btnOK);
		this.KeyPreview = true;
		this.Name = "FormCurve";
		this.Text = "Curve Editor";
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCurve_FormClosing);
		this.Load += new System.EventHandler(this.FormCurve_Load);
		this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormCurve_KeyPress);
		((System.ComponentModel.ISupportInitialize)this.grid).EndInit();
		((System.ComponentModel.ISupportInitialize)this.lstCurve).EndInit();
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		this.ResumeLayout(false);
	}
}
