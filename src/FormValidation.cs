/*
 * Shows a dialog that checks the attribute values of map objects against minimum and maximum
 * limits, with one tab per object type. On load, each type gets a range table filled with built-in
 * defaults or with limits read from a tab-separated .ini file in the app-data folder, and the user
 * can edit, save or delete these sets. Validate rebuilds the per-type ranges from the tables,
 * tests every shape on each layer that isn't tagged to be skipped, and collects violations into
 * per-type result tables. The one grid is moved into whichever tab is selected and bound to that
 * type's range or result table. Selecting result rows selects the matching shapes on the map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public class FormValidation : HelpAwareForm
{
	/// <summary>
	/// Flow unit labels that IsFlowUnit and ConvertValue match after lowercasing and trimming.
	/// </summary>
	private const string FlowUnitCfs = "cfs";

	private const string FlowUnitGpm = "gpm";

	private const string FlowUnitMgd = "mgd";

	private const string FlowUnitCms = "cms";

	private const string FlowUnitLps = "lps";

	private const string FlowUnitLitersPerSecond = "l/s";

	private const string FlowUnitMld = "mld";

	private const string FlowUnitMegalitersPerDay = "ml/d";

	/// <summary>
	/// Combo entry for the built-in limits; it can't be deleted, and selecting it refills the
	/// tables from defaultRanges.
	/// </summary>
	internal const string DefaultSource = "Default";

	/// <summary>
	/// Combo entry for limits edited in the grid but not saved; grid_CellEndEdit switches to it
	/// when a Default value is edited.
	/// </summary>
	internal const string CustomSource = "Custom";

	/// <summary>
	/// Registry value, under "General", holding the last set used for validation; the Shown handler
	/// reads it back.
	/// </summary>
	private const string SourceSettingKey = "Validation Source";

	/// <summary>
	/// Row position of the conduit inlet offset in the conduit range table, the same row
	/// FillRangeTable and SaveValidationFile read for the stored inlet offset.
	/// </summary>
	private const int ConduitInletOffsetRow = 2;

	private const int ConduitOutletOffsetRow = 3;

	private const int OrificeOffsetRow = 2;

	private const int WeirOffsetRow = 3;

	private const int OutletOffsetRow = 0;

	/// <summary>
	/// Column position of the minimum in a range table, after the attribute and units columns.
	/// </summary>
	private const int MinimumColumnIndex = 2;

	/// <summary>
	/// Per object type, the ranges keyed by attribute title, matched without regard to case.
	/// LoadValidationFile fills them from a file, and RunValidation rebuilds them from the edited
	/// tables before checking shapes.
	/// </summary>
	private Dictionary<string, NamedRange>[] rangesByType;

	/// <summary>
	/// Per object type, maps each row title shown in the range table to the layer field that holds
	/// the value; FillRangeTable builds it and CheckShape uses it to read shape attributes.
	/// </summary>
	private Dictionary<string, string>[] fieldNamesByType;

	/// <summary>
	/// Index of the [section] being parsed in a validation file, or -1 while outside any known
	/// section, so that range lines are then ignored.
	/// </summary>
	private int currentSection;

	/// <summary>
	/// Line counter quoted in parse error messages.
	/// </summary>
	private long lineNumber;

	/// <summary>
	/// Parse and check messages gathered here and shown as one text by ShowErrorLog.
	/// </summary>
	private StringBuilder errorLog;

	/// <summary>
	/// One editable table per object type with columns title, units, minimum and maximum; the tab
	/// index, the Tag of each tab and the array index all use the same type numbering.
	/// </summary>
	private DataTable[] rangeTables;

	/// <summary>
	/// One table per object type holding the violations found by the last validation, built with
	/// the columns in resultColumnNames.
	/// </summary>
	private DataTable[] resultTables;

	/// <summary>
	/// Number of violations per object type in the last run; a count above zero gives the tab the
	/// failure icon and a listing in the report.
	/// </summary>
	private int[] violationCounts;

	/// <summary>
	/// Built-in limit tables in the same type order as FieldIndexesByType, each holding one min/max
	/// pair per listed field.
	/// </summary>
	private List<double[,]> defaultRanges;

	private FormMain formMain;

	private readonly string validateText = Localizer2.GetLocalizedString("7184");

	private readonly string selectHintText = Localizer2.GetLocalizedString("7185");

	private readonly string introText = Localizer2.GetLocalizedString("7186");

	/// <summary>
	/// Result table column headers. The first three columns hold text (attribute, units, object
	/// name) and the last five hold numbers (value, maximum, minimum, percent above maximum,
	/// percent below minimum), matching the order CheckShape fills.
	/// </summary>
	private string[] resultColumnNames = new string[8]
	{
		Localizer2.GetLocalizedString("108"),
		Localizer2.GetLocalizedString("3191"),
		Localizer2.GetLocalizedString("1371"),
		Localizer2.GetLocalizedString("109"),
		Localizer2.GetLocalizedString("7187"),
		Localizer2.GetLocalizedString("7188"),
		Localizer2.GetLocalizedString("4999") + " (%)",
		Localizer2.GetLocalizedString("7190")
	};

	private readonly string attributeColumnName = Localizer2.GetLocalizedString("119");

	private readonly string unitsColumnName = Localizer2.GetLocalizedString("3191");

	private readonly string minimumColumnName = Localizer2.GetLocalizedString("7191");

	private readonly string maximumColumnName = Localizer2.GetLocalizedString("7192");

	private string settingsDirectory;

	private bool isValidated;

	/// <summary>
	/// First project option value, used as the units of the two conduit flow attributes.
	/// </summary>
	private string projectFlowUnits;

	private readonly string offsetNoteText = Localizer2.GetLocalizedString("7182");

	private readonly string offsetCellText = Localizer2.GetLocalizedString("7183");

	/// <summary>
	/// Default min/max pairs for subcatchments, stored in the field's imperial units. Row k applies
	/// to the field at position k of SubcatchmentFields, so both arrays must keep the same length
	/// and order.
	/// </summary>
	private static readonly double[,] SubcatchmentRanges = new double[20, 2]
	{
		{ 0.001, 10000.0 },
		{ 5.0, 1000000.0 },
		{ 0.001, 20.0 },
		{ 0.0, 100.0 },
		{ 0.01, 0.024 },
		{ 0.05, 0.45 },
		{ 0.01, 0.11 },
		{ 0.01, 0.25 },
		{ 0.0, 100.0 },
		{ 0.0, 100.0 },
		{ 0.0, 1000000.0 },
		{ 0.25, 10.0 },
		{ 0.0, 0.45 },
		{ 3.0, 6.0 },
		{ 0.5, 10.0 },
		{ 0.0, 10.0 },
		{ 2.0, 15.0 },
		{ 0.0, 0.45 },
		{ 0.2, 0.35 },
		{ 25.0, 98.0 }
	};

	/// <summary>
	/// Field catalog indexes checked for subcatchments; positions 25 to 33 are dropped in
	/// FillRangeTable for engine versions below 50015 unless they are parameters of the project's
	/// infiltration model.
	/// </summary>
	private static readonly int[] SubcatchmentFields = new int[20]
	{
		7, 8, 9, 10, 11, 12, 13, 14, 15, 17,
		18, 25, 26, 27, 28, 29, 30, 31, 32, 33
	};

	private static readonly double[,] JunctionRanges = new double[5, 2]
	{
		{ -1000.0, 10000.0 },
		{ 0.5, 20.0 },
		{ 0.0, 20.0 },
		{ 0.0, 1000.0 },
		{ 0.0, 435600.0 }
	};

	private static readonly int[] JunctionFields = new int[5] { 7, 8, 9, 10, 11 };

	private static readonly double[,] OutfallRanges = new double[1, 2] { { -1000.0, 10000.0 } };

	private static readonly int[] OutfallFields = new int[1] { 7 };

	private static readonly double[,] DividerRanges = new double[5, 2]
	{
		{ -1000.0, 10000.0 },
		{ 0.5, 20.0 },
		{ 0.0, 20.0 },
		{ 0.0, 1000.0 },
		{ 0.0, 435600.0 }
	};

	private static readonly int[] DividerFields = new int[5] { 7, 8, 9, 10, 11 };

	private static readonly double[,] StorageRanges = new double[6, 2]
	{
		{ -1000.0, 10000.0 },
		{ 0.5, 20.0 },
		{ 0.0, 20.0 },
		{ 0.0, 1000.0 },
		{ 0.0, 435600.0 },
		{ 0.0, 1.0 }
	};

	private static readonly int[] StorageFields = new int[6] { 7, 8, 9, 10, 11, 12 };

	private static readonly double[,] ConduitRanges = new double[14, 2]
	{
		{ 5.0, 10000.0 },
		{ 0.01, 0.026 },
		{ 0.0, 5.0 },
		{ 0.0, 5.0 },
		{ 0.0, 100.0 },
		{ 0.0, 100.0 },
		{ 0.0, 1.0 },
		{ 0.0, 1.0 },
		{ 0.0, 1.0 },
		{ 0.5, 10.0 },
		{ 0.0, 10.0 },
		{ 0.0, 100.0 },
		{ 0.0, 100.0 },
		{ 0.0, 2.0 }
	};

	/// <summary>
	/// Conduit field indexes; 7 and 8 sit at table rows 2 and 3 (the offset rows), and 9 and 10 are
	/// the two flow attributes converted to project flow units.
	/// </summary>
	private static readonly int[] ConduitFields = new int[14]
	{
		5, 6, 7, 8, 9, 10, 11, 12, 13, 17,
		18, 19, 20, 21
	};

	private static readonly double[,] PumpRanges = new double[2, 2] { { 0.0, 25.0 }, { 0.0, 1.0 } };

	private static readonly int[] PumpFields = new int[2] { 7, 8 };

	private static readonly double[,] OrificeRanges = new double[5, 2]
	{
		{ 0.0, 2.0 },
		{ 0.0, 2.0 },
		{ 0.0, 5.0 },
		{ 0.5, 0.7 },
		{ 0.0, 1.0 }
	};

	private static readonly int[] OrificeFields = new int[5] { 7, 8, 9, 10, 12 };

	private static readonly double[,] WeirRanges = new double[7, 2]
	{
		{ 0.0, 10.0 },
		{ 0.0, 20.0 },
		{ 0.0, 100.0 },
		{ 0.0, 5.0 },
		{ 0.5, 0.7 },
		{ 0.0, 3.0 },
		{ 0.0, 1.0 }
	};

	private static readonly int[] WeirFields = new int[7] { 6, 7, 8, 9, 10, 12, 13 };

	private static readonly double[,] OutletRanges = new double[3, 2]
	{
		{ 0.0, 20.0 },
		{ 0.0, 1.0 },
		{ 0.0, 1.0 }
	};

	private static readonly int[] OutletFields = new int[3] { 5, 8, 9 };

	/// <summary>
	/// Field lists per object type, indexed by the same type number as defaultRanges, rangeTables
	/// and the tabs.
	/// </summary>
	private static readonly int[][] FieldIndexesByType = new int[10][] { SubcatchmentFields, JunctionFields, OutfallFields, DividerFields, StorageFields, ConduitFields, PumpFields, OrificeFields, WeirFields, OutletFields };

	private IContainer components;

	private Label label3;

	private Label lblMessage;

	private NButton btnValidate;

	private NButton btnClose;

	private ScrollableDataGridView grid;

	private Control4 tabControl;

	private StyledToolbar toolbar;

	private NCommand cmdSave;

	private NCommand cmdDelete;

	internal ItemGridControl cmbValSrc;

	private Label lblSavedNames;

	private Panel pnlSelectSrc;

	private ImageList imageList;

	private PictureBox picBox;

	private NButton btnBack;

	private NCheckBox chkCenterSelection;

	private NCommand cmdSelectAll;

	private NCheckBox chkShowProfile;

	private NButton btnSelectAll;

	private TimedContextMenu contextMenu;

	private Label lblIgnoreTag;

	private CaptionTextBox txtTag;

	/// <summary>
	/// Offset limits kept apart from the grid when the project has no valid conduits, because those
	/// rows then show placeholder text instead of numbers; SaveValidationFile writes these values
	/// in their place.
	/// </summary>
	private double conduitInletOffsetMin;

	private double conduitInletOffsetMax;

	private double conduitOutletOffsetMin;

	private double conduitOutletOffsetMax;

	private double orificeOffsetMin;

	private double orificeOffsetMax;

	private double weirOffsetMin;

	private double weirOffsetMax;

	private double outletOffsetMin;

	private double outletOffsetMax;

	/// <summary>
	/// Set while the grid is being rebound or bulk-selected, so grid_SelectionChanged doesn't redo
	/// the map selection for every intermediate change.
	/// </summary>
	private bool suppressSelectionChanged;

	/// <summary>
	/// Result of formMain.HasValidConduits at load; when false, offset rows of conduits, orifices,
	/// weirs and outlets are shown read-only with placeholder text.
	/// </summary>
	private bool hasValidConduits;

	/// <summary>
	/// Localizes the captions and then adjusts the layout so that longer translated text fits.
	/// </summary>
	public FormValidation(FormMain mainForm)
	{
		HelpTopic = 56;
		InitializeComponent();
		label3.Text = Localizer2.GetLocalizedString("7193");
		lblMessage.Text = introText;
		btnValidate.Text = Localizer2.GetLocalizedString("7184");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		lblSavedNames.Text = Localizer2.GetLocalizedString("7196");
		btnBack.Text = Localizer2.GetLocalizedString("1290");
		chkShowProfile.Text = Localizer2.GetLocalizedString("654");
		btnSelectAll.Text = Localizer2.GetLocalizedString("13");
		Text = Localizer2.GetLocalizedString("7197");
		cmdSave.Properties.TooltipText = Localizer2.GetLocalizedString("7194");
		cmdDelete.Properties.TooltipText = Localizer2.GetLocalizedString("7195");
		chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
		cmdSelectAll.Properties.Text = Localizer2.GetLocalizedString("13");
		lblIgnoreTag.Text = Localizer2.GetLocalizedString("9205");
		formMain = mainForm;
		// The dialog is owned by the form that hosts the map viewer when there is one, otherwise
		// by the main form.
		if (formMain.tgis_ViewerWnd_0.TopLevelControl is Form)
		{
			base.Owner = (Form)formMain.tgis_ViewerWnd_0.TopLevelControl;
		}
		else
		{
			base.Owner = formMain;
		}
		errorLog = new StringBuilder();
		isValidated = false;
		FormMain.ApplyButtonTheme(this);
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			label3.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
		}
		// Widens the select-all button to its text plus 10 pixels, but never narrows it.
		int extent = AppHelpers.MeasureTextWidth(btnSelectAll.Text, btnSelectAll.Font) + 10;
		if (extent > btnSelectAll.Width)
		{
			btnSelectAll.Width = extent;
		}
		// If the saved-sets label overlaps the combo, the combo moves right by the overlap and
		// shrinks by the same amount, keeping its right edge fixed.
		extent = lblSavedNames.Bounds.Right + 6;
		if (extent > cmbValSrc.Location.X)
		{
			extent -= cmbValSrc.Location.X;
			cmbValSrc.Location = new Point(cmbValSrc.Location.X + extent, cmbValSrc.Location.Y);
			cmbValSrc.Width -= extent;
		}
		// When the message label is wider than the client area, the form widens and the buttons
		// are placed again from the right. Example: with a width of 800 and Close 75 wide, Close
		// goes to x=713, Validate to 632 and Back to 551.
		extent = lblMessage.Bounds.Right + 12;
		if (extent > ClientSize.Width)
		{
			ClientSize = new Size(extent, ClientSize.Height);
			extent = extent - 12 - btnClose.Width;
			btnClose.Location = new Point(extent, btnClose.Location.Y);
			extent = extent - 6 - btnValidate.Width;
			btnValidate.Location = new Point(extent, btnValidate.Location.Y);
			extent = extent - 6 - btnBack.Width;
			btnBack.Location = new Point(extent, btnBack.Location.Y);
			tabControl.Width = ClientSize.Width - tabControl.Location.X * 2;
		}
		// Puts the tag text box 6 pixels right of its label, whose width depends on the translated
		// text.
		extent = lblIgnoreTag.Bounds.Right + 6;
		txtTag.Location = new Point(extent, txtTag.Location.Y);
		lblIgnoreTag.SendToBack();
		txtTag.SendToBack();
		tabControl.TabStop = false;
		grid.TabStop = false;
		LayoutHelpers.AlignRightOf(toolbar, cmbValSrc);
	}

	/// <summary>
	/// Builds the per-type tables, dictionaries and tabs before the form is shown; an exception is
	/// reported in a message box and leaves the form partly set up.
	/// </summary>
	private void FormValidation_Load(object sender, EventArgs e)
	{
		try
		{
			NUIManager.ApplyPalette(this);
			BackColor = NUIManager.Palette.Control;
			hasValidConduits = formMain.HasValidConduits();
			// Image 0 marks a tab with violations and image 1 a passing tab; RunValidation sets
			// ImageIndex using these positions.
			imageList.Images.Clear();
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			imageList.Images.Add(PCSWMM.Properties.Resources._16_deleteShape);
			imageList.Images.Add(PCSWMM.Properties.Resources._16_commit);
			btnBack.Visible = false;
			chkCenterSelection.Visible = false;
			chkShowProfile.Visible = false;
			btnSelectAll.Visible = false;
			if (!hasValidConduits)
			{
				lblMessage.Text += offsetNoteText;
			}
			projectFlowUnits = formMain.GetProject().Options.Data[0];
			settingsDirectory = AppHelpers.GetAppDataDirectory();
			cmbValSrc.items.Clear();
			// Each .ini file in the app-data folder is one saved set, listed by its file name
			// after Default.
			string[] files = Directory.GetFiles(settingsDirectory, "*.ini", SearchOption.TopDirectoryOnly);
			cmbValSrc.items.AddText(DefaultSource);
			for (int i = 0; i < files.Length; i++)
			{
				string name = Path.GetFileNameWithoutExtension(files[i]);
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(name, "") && !string.IsNullOrEmpty(name))
				{
					cmbValSrc.items.AddText(name);
				}
			}
			defaultRanges = new List<double[,]>
			{
				SubcatchmentRanges,
				JunctionRanges,
				OutfallRanges,
				DividerRanges,
				StorageRanges,
				ConduitRanges,
				PumpRanges,
				OrificeRanges,
				WeirRanges,
				OutletRanges
			};
			// All per-type arrays are sized by the toolbar label count, so every loop over types
			// stays within the same range.
			rangesByType = new Dictionary<string, NamedRange>[AppConstants.ToolbarLabels().Length];
			fieldNamesByType = new Dictionary<string, string>[AppConstants.ToolbarLabels().Length];
			for (int i = 0; i < rangesByType.Length; i++)
			{
				rangesByType[i] = new Dictionary<string, NamedRange>(StringComparer.InvariantCultureIgnoreCase);
				fieldNamesByType[i] = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			}
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
			{
				resultColumnNames[2] = AppHelpers.TitleCaseWords(resultColumnNames[2]);
			}
			tabControl.TabPages.Clear();
			rangeTables = new DataTable[AppConstants.ToolbarLabels().Length];
			resultTables = new DataTable[AppConstants.ToolbarLabels().Length];
			violationCounts = new int[AppConstants.ToolbarLabels().Length];
			for (int typeIndex = 0; typeIndex < AppConstants.ToolbarLabels().Length; typeIndex++)
			{
				rangeTables[typeIndex] = new DataTable();
				resultTables[typeIndex] = new DataTable();
				for (int column = 0; column < resultColumnNames.Length; column++)
				{
					if (column < 3)
					{
						resultTables[typeIndex].Columns.Add(resultColumnNames[column], typeof(string));
					}
					else
					{
						resultTables[typeIndex].Columns.Add(resultColumnNames[column], typeof(double));
					}
				}
				rangeTables[typeIndex].Columns.Add(attributeColumnName, typeof(string));
				rangeTables[typeIndex].Columns.Add(unitsColumnName, typeof(string));
				// Without valid conduits, the min/max columns of the link types other than pumps
				// hold text so that MarkOffsetRows can put its placeholder in them.
				if (!hasValidConduits && typeIndex >= 5 && typeIndex != 6)
				{
					rangeTables[typeIndex].Columns.Add(minimumColumnName, typeof(string));
					rangeTables[typeIndex].Columns.Add(maximumColumnName, typeof(string));
				}
				else
				{
					rangeTables[typeIndex].Columns.Add(minimumColumnName, typeof(double));
					rangeTables[typeIndex].Columns.Add(maximumColumnName, typeof(double));
				}
				// Each tab's Tag stores its type index, which the tab, selection and profile
				// handlers cast back to int.
				NTabPage tabPage = new NTabPage();
				tabPage.Name = AppConstants.ToolbarLabels()[typeIndex];
				tabPage.Text = AppConstants.ToolbarLabels()[typeIndex];
				tabPage.Tag = typeIndex;
				tabControl.TabPages.Add(tabPage);
			}
			AppHelpers.ResizeCheckAndRadioButtons(this);
			base.Shown += FormValidation_Shown;
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Runs after the form is visible, so that selecting the saved source can load a file and show
	/// parse errors over the dialog.
	/// </summary>
	private void FormValidation_Shown(object sender, EventArgs e)
	{
		string source = AppHelpers.ReadRegistryString(null, "General", SourceSettingKey, DefaultSource);
		int index;
		// Looks for the saved source among the combo items; if it isn't listed, index 0 (Default)
		// is selected.
		for (index = 0; index < cmbValSrc.items.method_2(); index++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbValSrc.items.method_10(index).GetText(), source))
			{
				break;
			}
		}
		if (index < cmbValSrc.items.method_2())
		{
			cmbValSrc.SelectedIndex(index);
		}
		else
		{
			cmbValSrc.SelectedIndex(0);
		}
		// When the saved source is Custom, the tables get the default limits and deletion is
		// disabled.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(source, CustomSource))
		{
			cmdDelete.Enabled = false;
			int unitSystem = (int)formMain.GetProject().UnitSystem;
			for (int j = 0; j < rangeTables.Length; j++)
			{
				FillRangeTable(j, unitSystem, useLoadedRanges: false);
			}
			tabControl_SelectedTabChanged(tabControl, null);
		}
	}

	/// <summary>
	/// Reads a saved set line by line into rangesByType, replacing what was there. Blank lines and
	/// lines starting with ';' are skipped, "[name]" lines switch the section and other lines are
	/// parsed as ranges only inside a known section. Errors are shown once at the end, even when an
	/// exception stops the loop.
	/// </summary>
	private void LoadValidationFile(string path)
	{
		if (string.IsNullOrEmpty(path) || !File.Exists(path))
		{
			return;
		}
		string[] lines = AppHelpers.ReadTextLines(path);
		try
		{
			currentSection = -1;
			errorLog = new StringBuilder();
			for (int i = 0; i < rangesByType.Length; i++)
			{
				rangesByType[i].Clear();
			}
			for (int j = 0; j < lines.Length; j++)
			{
				string line = lines[j];
				lineNumber++;
				line = line.Trim();
				if ("" == line || line.StartsWith(";"))
				{
					continue;
				}
				string candidate = line;
				bool isHeader = false;
				if (candidate.StartsWith("[") && candidate.EndsWith("]"))
				{
					isHeader = true;
				}
				if (isHeader)
				{
					ParseSectionHeader(line);
				}
				else if (currentSection >= 0)
				{
					ParseRangeLine(line);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			ShowErrorLog();
		}
	}

	/// <summary>
	/// Expects exactly four tab-separated fields: title, units, minimum, maximum, as written by
	/// SaveValidationFile. Any bad number, an empty title or a title already seen in the section
	/// adds a message and skips the line; only the first bad number of a line is reported.
	/// </summary>
	private void ParseRangeLine(string line)
	{
		char[] separator = new char[1] { '\t' };
		try
		{
			string[] parts = line.Split(separator);
			if (parts.Length != 4)
			{
				errorLog.Append(string.Format(Localizer2.GetLocalizedString("7198"), lineNumber, line));
				return;
			}
			double minimum = 0.0;
			double maximum = 0.0;
			if (!AppHelpers.TryParseDouble(parts[2], out minimum))
			{
				errorLog.AppendLine(string.Format(Localizer2.GetLocalizedString("7199"), parts[2], lineNumber, line));
			}
			else if (!AppHelpers.TryParseDouble(parts[3], out maximum))
			{
				errorLog.AppendLine(string.Format(Localizer2.GetLocalizedString("7200"), parts[3], lineNumber, line));
			}
			else
			{
				string title = parts[0];
				if (string.IsNullOrEmpty(title))
				{
					errorLog.AppendLine(string.Format(Localizer2.GetLocalizedString("7201"), lineNumber, line));
					return;
				}
				title = title.Trim();
				// Duplicate titles are found without regard to case, because the dictionaries use
				// an ignore-case comparer.
				if (rangesByType[currentSection].ContainsKey(title))
				{
					errorLog.AppendLine(string.Format(Localizer2.GetLocalizedString("7202"), title, lineNumber, line));
					return;
				}
				string units = parts[1].Trim();
				NamedRange range = new NamedRange(title, units, minimum, maximum);
				rangesByType[currentSection].Add(range.Title, range);
			}
		}
		catch (Exception ex)
		{
			errorLog.AppendLine(string.Format(Localizer2.GetLocalizedString("7203"), ex.Message, lineNumber, line));
		}
	}

	/// <summary>
	/// Strips the brackets and matches the name, ignoring case and padding, against
	/// ObjectTypeNames; a name with no match sets the section to -1, so the lines that follow are
	/// dropped.
	/// </summary>
	private void ParseSectionHeader(string line)
	{
		line = line.Substring(1);
		line = line.Substring(0, line.Length - 1);
		int i;
		for (i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
		{
			string typeName = AppConstants.ObjectTypeNames[i];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(line, typeName))
			{
				currentSection = i;
				break;
			}
		}
		if (i >= AppConstants.ToolbarLabels().Length)
		{
			currentSection = -1;
		}
	}

	/// <summary>
	/// Shows the gathered messages in a modal text viewer; nothing appears when the log is empty.
	/// </summary>
	private void ShowErrorLog()
	{
		string text = errorLog.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			FormTextEditor formTextEditor = new FormTextEditor(formMain, true, Localizer2.GetLocalizedString("3553"));
			formTextEditor.SetEditorText(text);
			formTextEditor.showActionButton = false;
			formTextEditor.ShowDialog();
			formTextEditor.Dispose();
		}
	}

	/// <summary>
	/// Rebuilds one type's range table and its title-to-field map. Each row takes its defaults from
	/// the same position in defaultRanges, converts them to SI or project flow units if needed, and
	/// then uses the limits from a loaded file instead when useLoadedRanges is set and a range with
	/// that title exists. A type index outside 0..9 is ignored.
	/// </summary>
	private void FillRangeTable(int typeIndex, int unitSystem, bool useLoadedRanges)
	{
		try
		{
			if (typeIndex < 0 || typeIndex >= rangeTables.Length)
			{
				return;
			}
			DataTable table = rangeTables[typeIndex];
			FieldCatalog.FieldDefinition[] definitions;
			switch (typeIndex)
			{
			default:
				return;
			case 0:
				definitions = FieldCatalog.GetSubcatchmentFields();
				break;
			case 1:
				definitions = FieldCatalog.GetJunctionFields();
				break;
			case 2:
				definitions = FieldCatalog.OutfallFields();
				break;
			case 3:
				definitions = FieldCatalog.GetDividerFields();
				break;
			case 4:
				definitions = FieldCatalog.GetStorageUnitFields();
				break;
			case 5:
				definitions = FieldCatalog.ConduitFields();
				break;
			case 6:
				definitions = FieldCatalog.PumpFields();
				break;
			case 7:
				definitions = FieldCatalog.OrificeFields();
				break;
			case 8:
				definitions = FieldCatalog.WeirFields();
				break;
			case 9:
				definitions = FieldCatalog.OutletFields();
				break;
			}
			object[] rowValues = new object[4];
			NamedRange range = null;
			fieldNamesByType[typeIndex].Clear();
			table.Rows.Clear();
			int flowDefault = formMain.GetProject().Options.GetInfiltrationModelIndex();
			double version = SwmmVersions.GetNumber(formMain.gclass1_0.tswmm_0);
			int[] fieldIndexes = FieldIndexesByType[typeIndex];
			// The defaults index is i, the position in the field list, not the table row, so
			// skipping a field never moves the defaults of the fields after it.
			for (int i = 0; i < fieldIndexes.Length; i++)
			{
				int fieldIndex = fieldIndexes[i];
				FieldCatalog.FieldDefinition definition = definitions[fieldIndex];
				// The caption is the row title, falling back to the layer field name when there is
				// no caption.
				string title = string.IsNullOrEmpty(definition.CaptionText) ? definition.GetLayerFieldName() : definition.CaptionText;
				if (typeIndex == 0 && version < 50015.0 && fieldIndex >= 25 && fieldIndex <= 33 && !ChartFieldWriter.IsInfiltrationParameter(flowDefault, definition.ShortName))
				{
					continue;
				}
				string fieldName = definition.GetLayerFieldName();
				if (string.IsNullOrEmpty(fieldName))
				{
					continue;
				}
				rowValues[0] = title;
				string units = NamedRange.StripParentheses(definition.Suffixes[unitSystem]);
				double minimum = defaultRanges[typeIndex][i, 0];
				double maximum = defaultRanges[typeIndex][i, 1];
				// Defaults are stored in the units of Suffixes[0], so for SI projects they are
				// converted from those units; the last two outlet attributes instead get no units
				// and keep their values.
				if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
				{
					if (typeIndex == 9 && (fieldIndex == 8 || fieldIndex == 9))
					{
						units = "";
					}
					else
					{
						minimum = ConvertUnitValue(minimum, NamedRange.StripParentheses(definition.Suffixes[0]));
						maximum = ConvertUnitValue(maximum, NamedRange.StripParentheses(definition.Suffixes[0]));
					}
				}
				rowValues[1] = units;
				// The two conduit flow attributes are shown in project flow units. Example: a 100
				// cfs default in cms becomes 100 / 35.3146667 ≈ 2.83.
				if (typeIndex == 5 && (fieldIndex == 9 || fieldIndex == 10))
				{
					rowValues[1] = projectFlowUnits;
					units = projectFlowUnits;
					minimum = ConvertValue(minimum, "cfs", units);
					maximum = ConvertValue(maximum, "cfs", units);
				}
				fieldNamesByType[typeIndex].Add(title, fieldName);
				if (useLoadedRanges)
				{
					rangesByType[typeIndex].TryGetValue(title, out range);
					if (range != null)
					{
						double loadedMinimum = range.Minimum;
						double loadedMaximum = range.Maximum;
						// Loaded limits are converted from the range's Note to the row units, so a
						// set saved under other units still compares correctly; rows with no units
						// keep the loaded numbers.
						if (!string.IsNullOrEmpty(units))
						{
							loadedMinimum = ConvertValue(loadedMinimum, range.Note, units);
							loadedMaximum = ConvertValue(loadedMaximum, range.Note, units);
						}
						rowValues[2] = loadedMinimum;
						rowValues[3] = loadedMaximum;
					}
					else
					{
						rowValues[2] = minimum;
						rowValues[3] = maximum;
					}
				}
				else
				{
					rowValues[2] = minimum;
					rowValues[3] = maximum;
				}
				table.Rows.Add(rowValues);
			}
			// Copies the offset rows' numbers into the offset fields before MarkOffsetRows
			// overwrites those cells with placeholder text; any failure here, such as a missing
			// row, leaves the fields as they were.
			if (!hasValidConduits)
			{
				try
				{
					if (typeIndex == 5)
					{
						string value = rangeTables[5].Rows[2].ItemArray[2].ToString();
						conduitInletOffsetMin = Convert.ToDouble(value);
						value = rangeTables[5].Rows[2].ItemArray[3].ToString();
						conduitInletOffsetMax = Convert.ToDouble(value);
						value = rangeTables[5].Rows[3].ItemArray[2].ToString();
						conduitOutletOffsetMin = Convert.ToDouble(value);
						value = rangeTables[5].Rows[3].ItemArray[3].ToString();
						conduitOutletOffsetMax = Convert.ToDouble(value);
					}
					else if (typeIndex == 7)
					{
						string value = rangeTables[7].Rows[2].ItemArray[2].ToString();
						orificeOffsetMin = Convert.ToDouble(value);
						value = rangeTables[7].Rows[2].ItemArray[3].ToString();
						orificeOffsetMax = Convert.ToDouble(value);
					}
					else if (typeIndex == 8)
					{
						string value = rangeTables[8].Rows[3].ItemArray[2].ToString();
						weirOffsetMin = Convert.ToDouble(value);
						value = rangeTables[8].Rows[3].ItemArray[3].ToString();
						weirOffsetMax = Convert.ToDouble(value);
					}
					else if (typeIndex == 9)
					{
						string value = rangeTables[9].Rows[0].ItemArray[2].ToString();
						outletOffsetMin = Convert.ToDouble(value);
						value = rangeTables[9].Rows[0].ItemArray[3].ToString();
						outletOffsetMax = Convert.ToDouble(value);
					}
				}
				catch
				{
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// The same button first validates, then turns into the report button; its caption tells which
	/// mode is active.
	/// </summary>
	private void btnValidate_Click(object sender, EventArgs e)
	{
		try
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(btnValidate.Text, validateText))
			{
				// Commits a pending cell edit so the value being typed reaches the range table
				// before it is read.
				grid.EndEdit();
				if (!string.IsNullOrEmpty(cmbValSrc.Text))
				{
					AppHelpers.WriteRegistryString(null, "General", SourceSettingKey, cmbValSrc.Text);
				}
				// The check and tab controls shown next only make sense for results, and btnBack
				// hides them again.
				RunValidation();
				btnBack.Visible = true;
				chkCenterSelection.Visible = true;
				chkShowProfile.Visible = true;
				btnSelectAll.Visible = true;
			}
			else if (formMain.GetRealtimeRunManager().method_0())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
			}
			else
			{
				ShowReport();
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Builds a text report with the violation counts, each failing type's result rows and every
	/// type's limits, and shows it in a modal viewer.
	/// </summary>
	private void ShowReport()
	{
		StringBuilder report = new StringBuilder();
		report.AppendLine(AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("7204"), formMain.gclass1_0.string_124));
		report.AppendLine(string.Format(Localizer2.GetLocalizedString("7205"), cmbValSrc.Text));
		for (int i = 0; i < violationCounts.Length; i++)
		{
			if (violationCounts[i] > 0)
			{
				report.AppendLine(string.Format(Localizer2.GetLocalizedString("7206"), violationCounts[i], AppConstants.ObjectTypeNames[i]));
			}
		}
		int selectedIndex = tabControl.SelectedIndex;
		for (int tab = 0; tab < tabControl.TabPages.Count; tab++)
		{
			if (violationCounts[tab] <= 0)
			{
				continue;
			}
			// The grid is shared between tabs, so selecting each failing tab rebinds it to that
			// type's results before its rows are read; the tab selected before is restored
			// afterwards.
			tabControl.SelectedIndex = tab;
			report.AppendLine(string.Format(Localizer2.GetLocalizedString("7207"), AppConstants.ToolbarLabels()[tab]));
			string line = "";
			for (int column = 0; column < resultColumnNames.Length; column++)
			{
				// The units column is padded to 4 characters and every other column to 10, keeping
				// the header above its values.
				if (column == 1)
				{
					line = line + AppHelpers.PadWithSpaces(4, resultColumnNames[column]) + "\t";
				}
				else
				{
					line = line + AppHelpers.PadWithSpaces(10, resultColumnNames[column]) + "\t";
				}
			}
			report.AppendLine(line);
			for (int row = 0; row < grid.Rows.Count; row++)
			{
				line = "";
				for (int column = 0; column < grid.Columns.Count; column++)
				{
					if (column == 1)
					{
						line = line + AppHelpers.PadWithSpaces(4, grid.Rows[row].Cells[column].Value.ToString()) + "\t";
					}
					else
					{
						line = line + AppHelpers.PadWithSpaces(10, grid.Rows[row].Cells[column].Value.ToString()) + "\t";
					}
				}
				report.AppendLine(line);
			}
		}
		report.AppendLine(Localizer2.GetLocalizedString("7208"));
		for (int typeIndex = 0; typeIndex < rangeTables.Length; typeIndex++)
		{
			report.AppendLine(string.Format(Localizer2.GetLocalizedString("7207"), AppConstants.ToolbarLabels()[typeIndex]));
			report.AppendLine(Localizer2.GetLocalizedString("7209"));
			for (int row = 0; row < rangeTables[typeIndex].Rows.Count; row++)
			{
				string value = AppHelpers.PadWithSpaces(16, rangeTables[typeIndex].Rows[row][0].ToString()) + "\t" + AppHelpers.PadWithSpaces(8, rangeTables[typeIndex].Rows[row][1].ToString()) + "\t" + AppHelpers.PadWithSpaces(11, rangeTables[typeIndex].Rows[row][2].ToString()) + "\t" + rangeTables[typeIndex].Rows[row][3].ToString();
				report.AppendLine(value);
			}
		}
		tabControl.SelectedIndex = selectedIndex;
		string reportText = report.ToString();
		FormTextEditor formTextEditor = new FormTextEditor(this, true, Localizer2.GetLocalizedString("7210"));
		formTextEditor.showActionButton = false;
		formTextEditor.SetEditorText(reportText);
		formTextEditor.ShowDialog();
		formTextEditor.Dispose();
	}

	/// <summary>
	/// Writes every range table as a set that LoadValidationFile reads back: a heading line, then
	/// per type a "[TypeName]" line, one padded tab-separated row per attribute and a blank line.
	/// FileMode.Create replaces any file already at the path.
	/// </summary>
	private void SaveValidationFile(string path)
	{
		StringBuilder content = new StringBuilder();
		content.AppendLine(Localizer2.GetLocalizedString("7211"));
		for (int typeIndex = 0; typeIndex < rangeTables.Length; typeIndex++)
		{
			string typeName = AppConstants.ObjectTypeNames[typeIndex];
			content.AppendLine("[" + typeName + "]");
			for (int row = 0; row < rangeTables[typeIndex].Rows.Count; row++)
			{
				string title = rangeTables[typeIndex].Rows[row][0].ToString();
				string units = rangeTables[typeIndex].Rows[row][1].ToString();
				string minimum = rangeTables[typeIndex].Rows[row][2].ToString();
				string maximum = rangeTables[typeIndex].Rows[row][3].ToString();
				// Offset rows hold placeholder text in the grid, so the stored offset numbers are
				// written instead.
				if (!hasValidConduits)
				{
					if (typeIndex == 5)
					{
						if (row == 2)
						{
							minimum = conduitInletOffsetMin.ToString();
							maximum = conduitInletOffsetMax.ToString();
						}
						else if (row == 3)
						{
							minimum = conduitOutletOffsetMin.ToString();
							maximum = conduitOutletOffsetMax.ToString();
						}
					}
					else if (typeIndex == 7)
					{
						if (row == 2)
						{
							minimum = orificeOffsetMin.ToString();
							maximum = orificeOffsetMax.ToString();
						}
					}
					else if (typeIndex == 8)
					{
						if (row == 3)
						{
							minimum = weirOffsetMin.ToString();
							maximum = weirOffsetMax.ToString();
						}
					}
					else if (typeIndex == 9 && row == 0)
					{
						minimum = outletOffsetMin.ToString();
						maximum = outletOffsetMax.ToString();
					}
				}
				string line = AppHelpers.PadWithSpaces(16, title) + "\t";
				line = line + AppHelpers.PadWithSpaces(8, units) + "\t";
				line = line + AppHelpers.PadWithSpaces(11, minimum) + "\t";
				line += maximum;
				content.AppendLine(line);
			}
			content.AppendLine();
		}
		string text = content.ToString();
		StreamWriter streamWriter = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
		streamWriter.WriteLine(text);
		streamWriter.Close();
	}

	/// <summary>
	/// Rebuilds rangesByType from the edited tables, checks each shape of each loaded layer against
	/// every range, then switches the dialog into result mode with an icon per tab and a pass or
	/// fail picture. Exceptions show an error dialog; the cursor is always reset.
	/// </summary>
	private void RunValidation()
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			double minOffset = 0.0;
			double maxOffset = 0.0;
			// Without valid conduits, one shared offset range is taken from the first junction row
			// the title comparison accepts; both bounds stay 0 when no row matches.
			if (!hasValidConduits)
			{
				int junctionIndex = 1;
				for (int i = 0; i < rangeTables[junctionIndex].Rows.Count; i++)
				{
					string title = rangeTables[junctionIndex].Rows[i][0].ToString();
					if (AppHelpers.EqualsIgnoreCaseTrimmed(title, ""))
					{
						minOffset = AppHelpers.ParseDoubleOrZero(rangeTables[junctionIndex].Rows[i][2].ToString());
						maxOffset = AppHelpers.ParseDoubleOrZero(rangeTables[junctionIndex].Rows[i][3].ToString());
						break;
					}
				}
			}
			for (int typeIndex = 0; typeIndex < rangeTables.Length; typeIndex++)
			{
				rangesByType[typeIndex].Clear();
				for (int row = 0; row < rangeTables[typeIndex].Rows.Count; row++)
				{
					string title = rangeTables[typeIndex].Rows[row][0].ToString();
					string units = rangeTables[typeIndex].Rows[row][1].ToString();
					// Text that isn't a number, such as the offset placeholder, goes through
					// ParseDoubleOrZero.
					double minimum = AppHelpers.ParseDoubleOrZero(rangeTables[typeIndex].Rows[row][2].ToString());
					double maximum = AppHelpers.ParseDoubleOrZero(rangeTables[typeIndex].Rows[row][3].ToString());
					try
					{
						// IndexOf > 0 matches titles that contain "Offset" after their first
						// character; those rows get the shared junction limits instead of their
						// cells.
						if (!hasValidConduits && typeIndex >= 5 && typeIndex != 6 && title.IndexOf("Offset") > 0)
						{
							minimum = minOffset;
							maximum = maxOffset;
						}
						NamedRange range = new NamedRange(title, units, minimum, maximum);
						rangesByType[typeIndex].Add(title, range);
					}
					catch (Exception ex)
					{
						Console.Write(ex.Message);
					}
				}
			}
			// Types whose layer isn't loaded in the viewer are skipped, and their result tables
			// stay empty.
			for (int typeIndex = 0; typeIndex < AppConstants.ObjectTypeNames.Length; typeIndex++)
			{
				TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[typeIndex]);
				if (layer == null)
				{
					continue;
				}
				foreach (KeyValuePair<string, NamedRange> item in rangesByType[typeIndex])
				{
					NamedRange range = item.Value;
					ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("7212"), range.Title, AppConstants.ObjectTypeNames[typeIndex]), formMain.shapeNameIndexes[typeIndex].Count(), false);
					// The skipped shapes are collected again for each range, from the tag
					// currently in the text box.
					Dictionary<string, int> ignoredShapes = GetIgnoredShapes(layer);
					foreach (KeyValuePair<string, NamedShapeRef> shapeItem in formMain.shapeNameIndexes[typeIndex].EnsureEntries())
					{
						if (!ignoredShapes.ContainsKey(shapeItem.Key))
						{
							CheckShape(shapeItem.Value, typeIndex, layer, range);
							progress.Increment(0);
						}
					}
					progress.Finish();
				}
			}
			isValidated = true;
			tabControl_SelectedTabChanged(tabControl, null);
			pnlSelectSrc.Visible = false;
			btnValidate.Text = Localizer2.GetLocalizedString("1360");
			bool hasViolations = false;
			tabControl.ImageList = imageList;
			// Tab position i is used as the type index, which matches the order the tabs were
			// added in.
			for (int i = 0; i < violationCounts.Length; i++)
			{
				NTabPage tabPage = tabControl.TabPages[i];
				if (violationCounts[i] > 0)
				{
					hasViolations = true;
					tabPage.ImageIndex = 0;
				}
				else
				{
					tabPage.ImageIndex = 1;
				}
			}
			if (hasViolations)
			{
				picBox.BackgroundImage = PCSWMM.Properties.Resources.ValidationNo;
			}
			else
			{
				lblMessage.Text = Localizer2.GetLocalizedString("7213");
				picBox.BackgroundImage = PCSWMM.Properties.Resources.greenCheckMark48;
			}
			// Moves the tabs up into the space left by the hidden source panel and stretches them
			// down to 6 pixels above the Close button.
			tabControl.Location = new Point(tabControl.Location.X, AppHelpers.ScaleVertical(80));
			tabControl.Height = btnClose.Location.Y - 6 - tabControl.Location.Y;
		}
		catch (Exception ex2)
		{
			AppHelpers.ShowErrorDialog(ex2, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Returns the names of the shapes whose Tag field equals the text box value, matched without
	/// regard to case; an empty box returns an empty set. Single quotes are doubled for the filter,
	/// so O'Hara becomes Tag='O''Hara'. Only the keys are used; the value is the position in the id
	/// list.
	/// </summary>
	private Dictionary<string, int> GetIgnoredShapes(TGIS_LayerVector layer)
	{
		Dictionary<string, int> ignoredShapes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		if (!string.IsNullOrEmpty(txtTag.Text))
		{
			string filter = $"Tag='{txtTag.Text.Replace("'", "''")}'";
			List<long> shapeIds = VectorLayerExtensions.GetShapeIdsByExpression(layer, filter);
			for (int i = 0; i < shapeIds.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(shapeIds[i]).MakeEditable();
				string key = (shape == null) ? null : ShapeExtensions.GetName(shape);
				if (!ignoredShapes.ContainsKey(key))
				{
					ignoredShapes.Add(key, i);
				}
			}
		}
		return ignoredShapes;
	}

	/// <summary>
	/// Reads the shape's field named by the range title and adds a result row when the value is
	/// below the minimum or above the maximum. A shape that isn't found or a title with no field
	/// map entry is skipped; conversion errors go to errorLog.
	/// </summary>
	private void CheckShape(NamedShapeRef shapeRef, int typeIndex, TGIS_LayerVector layer, NamedRange range)
	{
		object[] rowValues = new object[resultTables[0].Columns.Count];
		try
		{
			if (layer != null)
			{
				TGIS_Shape shape = layer.GetShape(shapeRef.Uid);
				if (shape == null)
				{
					return;
				}
				shape = shape.MakeEditable();
				if (!fieldNamesByType[typeIndex].ContainsKey(range.Title))
				{
					return;
				}
				string fieldName = fieldNamesByType[typeIndex][range.Title];
				double value = Convert.ToDouble(shape.GetField(fieldName));
				if (value < range.Minimum || value > range.Maximum)
				{
					rowValues[0] = range.Title;
					rowValues[1] = range.Note;
					rowValues[2] = (shape == null) ? null : ShapeExtensions.GetName(shape);
					rowValues[3] = value;
					rowValues[4] = range.Maximum;
					rowValues[5] = range.Minimum;
					// Percentages measure how far outside the range the value lies: with maximum
					// 10 and value 12, (12 - 10) * 100 / 10 = 20; with minimum 0.5 and value 0.4
					// the under value is |(-0.1) * 100 / 0.5| = 20. The unused side is 0.
					if (!(value > range.Maximum))
					{
						rowValues[6] = 0.0;
					}
					else
					{
						rowValues[6] = Math.Round(Math.Abs((value - range.Maximum) * 100.0 / range.Maximum), 2);
					}
					if (!(value < range.Minimum))
					{
						rowValues[7] = 0.0;
					}
					else
					{
						rowValues[7] = Math.Round(Math.Abs((value - range.Minimum) * 100.0 / range.Minimum), 2);
					}
					resultTables[typeIndex].Rows.Add(rowValues);
					violationCounts[typeIndex]++;
				}
			}
		}
		catch (Exception ex)
		{
			errorLog.AppendLine(ex.Message);
		}
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Moves the shared grid into the selected tab and binds it to that type's result table after
	/// validation or to its range table before. The sort column and order are kept across the
	/// rebinding, and the finally block always clears the suppress flag and applies the selection
	/// once.
	/// </summary>
	private void tabControl_SelectedTabChanged(object sender, EventArgs e)
	{
		try
		{
			suppressSelectionChanged = true;
			NTabPage selectedTab = tabControl.SelectedTab;
			if (selectedTab == null)
			{
				return;
			}
			int typeIndex = (int)selectedTab.Tag;
			selectedTab.Controls.Add(grid);
			grid.Dock = DockStyle.Fill;
			int sortedColumn = ((grid.SortedColumn != null) ? grid.SortedColumn.Index : (-1));
			SortOrder sortOrder = grid.SortOrder;
			grid.DataSource = null;
			grid.Columns.Clear();
			grid.Refresh();
			if (isValidated)
			{
				// A type with no violations shows only a message and an empty grid.
				if (violationCounts[typeIndex] <= 0)
				{
					grid.DataSource = null;
					lblMessage.Text = string.Format(Localizer2.GetLocalizedString("7215"), AppConstants.DisplayLabels()[typeIndex]);
					return;
				}
				grid.DataSource = resultTables[typeIndex];
				lblMessage.Text = string.Format(Localizer2.GetLocalizedString("7214"), violationCounts[typeIndex], AppConstants.DisplayLabels()[typeIndex]) + selectHintText;
				AppHelpers.StyleGrid(grid);
				// Narrows the units column to 48 pixels and gives any surplus above 16 to the
				// attribute column. Example: a width of 100 gives 36 extra pixels to column 0.
				int extraWidth = grid.Columns[1].Width - 48 - 16;
				grid.Columns[1].Width = 48;
				if (extraWidth > 0)
				{
					grid.Columns[0].Width += extraWidth;
				}
				grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
				if (sortedColumn >= 0 && sortedColumn < grid.Columns.Count)
				{
					switch (sortOrder)
					{
					case SortOrder.Ascending:
						grid.Sort(grid.Columns[sortedColumn], ListSortDirection.Ascending);
						break;
					case SortOrder.Descending:
						grid.Sort(grid.Columns[sortedColumn], ListSortDirection.Descending);
						break;
					}
				}
				// Called with null arguments, this only returns, because the right-click menu
				// opens only for a real mouse event.
				grid_MouseUp(null, null);
			}
			else
			{
				grid.DataSource = rangeTables[typeIndex];
				AppHelpers.StyleGrid(grid);
				// In edit mode only the minimum and maximum columns can be edited; title and units
				// are styled like headers.
				grid.ReadOnly = false;
				grid.Columns[0].ReadOnly = true;
				grid.Columns[1].ReadOnly = true;
				grid.Columns[0].DefaultCellStyle = grid.ColumnHeadersDefaultCellStyle;
				grid.Columns[1].DefaultCellStyle = grid.ColumnHeadersDefaultCellStyle;
				if (!hasValidConduits && typeIndex >= 5 && typeIndex != 6)
				{
					MarkOffsetRows();
				}
			}
		}
		finally
		{
			suppressSelectionChanged = false;
			grid_SelectionChanged(null, null);
		}
	}

	/// <summary>
	/// Makes every row whose title contains "Offset" after its first character read-only and puts
	/// the placeholder in both limit cells; the text columns created at load accept it.
	/// </summary>
	private void MarkOffsetRows()
	{
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			if (grid.Rows[i].Cells[0].Value.ToString().IndexOf("Offset") > 0)
			{
				grid.Rows[i].ReadOnly = true;
				grid.Rows[i].Cells[2].Value = offsetCellText;
				grid.Rows[i].Cells[3].Value = offsetCellText;
			}
		}
	}

	/// <summary>
	/// Reports a value the grid cannot store in a cell, such as text typed into a numeric limit
	/// column.
	/// </summary>
	private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
	{
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7216"), MessageBoxIcon.Hand);
	}

	/// <summary>
	/// Deletes the selected saved set after confirmation and removes it from the combo. Default and
	/// empty names are ignored, and when GetRealtimeRunManager().method_0() or method_1() returns
	/// true, help is shown instead.
	/// </summary>
	private void cmdDelete_Click(object sender, CommandEventArgs e)
	{
		string text = cmbValSrc.Text;
		try
		{
			if (formMain.GetRealtimeRunManager().method_0() || formMain.GetRealtimeRunManager().method_1())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
				return;
			}
			if (string.IsNullOrEmpty(text) || AppHelpers.EqualsIgnoreCaseTrimmed(text, DefaultSource))
			{
				return;
			}
			string path = settingsDirectory + "\\" + text + ".ini";
			if (File.Exists(path))
			{
				if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("7217"), text), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.No)
				{
					return;
				}
				File.Delete(path);
			}
			// Selects the entry before the removed one; entries are kept in the order they were
			// added.
			int index = cmbValSrc.SelectedIndex();
			cmbValSrc.items.RemoveText(text);
			cmbValSrc.SelectedIndex(index - 1);
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Asks for a set name, offering the saved names other than Default and Custom, and writes the
	/// current tables to &lt;name&gt;.ini. An existing file is overwritten only after confirmation,
	/// and in that case no second combo entry is added.
	/// </summary>
	private void cmdSave_Click(object sender, CommandEventArgs e)
	{
		List<string> savedNames = new List<string>();
		if (formMain.GetRealtimeRunManager().method_0())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		for (int i = 0; i < cmbValSrc.items.method_2(); i++)
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(cmbValSrc.items.method_10(i).GetText(), DefaultSource) && !AppHelpers.EqualsIgnoreCaseTrimmed(cmbValSrc.items.method_10(i).GetText(), CustomSource))
			{
				savedNames.Add(cmbValSrc.items.method_10(i).GetText());
			}
		}
		FormSaveValidate formSaveValidate = new FormSaveValidate(formMain, savedNames, cmbValSrc.Text);
		DialogResult dialogResult = formSaveValidate.ShowDialog();
		string name = formSaveValidate.SelectedSource;
		formSaveValidate.Dispose();
		if (dialogResult != DialogResult.OK)
		{
			return;
		}
		bool overwrite = false;
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		string path = settingsDirectory + "\\" + name + ".ini";
		if (File.Exists(path))
		{
			if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("7218"), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.No)
			{
				return;
			}
			overwrite = true;
		}
		// Commits a pending cell edit so the file gets the value still being typed.
		grid.EndEdit();
		SaveValidationFile(path);
		if (!overwrite)
		{
			cmbValSrc.items.AddText(name);
		}
		cmbValSrc.DisplayText(name);
	}

	/// <summary>
	/// Loads the limits of the chosen source into the range tables; it is ignored during result
	/// mode so that rebuilding the tables cannot replace what was validated. Custom keeps the
	/// current edited tables, and a set whose file has vanished is reported and removed from the
	/// list.
	/// </summary>
	private void cmbValSrc_SelectedIndexChanged(object sender, EventArgs e)
	{
		string text = cmbValSrc.Text;
		if (isValidated)
		{
			return;
		}
		bool useLoadedRanges;
		if (AppHelpers.EqualsIgnoreCaseTrimmed(text, DefaultSource))
		{
			cmdDelete.Enabled = false;
			useLoadedRanges = false;
		}
		else
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text, CustomSource))
			{
				cmdDelete.Enabled = false;
				return;
			}
			cmdDelete.Enabled = true;
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			string path = settingsDirectory + "\\" + text + ".ini";
			if (!File.Exists(path))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7219"), MessageBoxIcon.Hand);
				cmbValSrc.items.RemoveText(text);
				return;
			}
			LoadValidationFile(path);
			useLoadedRanges = true;
		}
		int unitSystem = (int)formMain.GetProject().UnitSystem;
		for (int i = 0; i < rangeTables.Length; i++)
		{
			FillRangeTable(i, unitSystem, useLoadedRanges);
		}
		tabControl_SelectedTabChanged(tabControl, null);
	}

	/// <summary>
	/// Opens the context menu on a right-click in result mode.
	/// </summary>
	private void grid_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (!isValidated)
			{
				return;
			}
			if (e != null && e.Button == MouseButtons.Right)
			{
				contextMenu.Show(sender, Cursor.Position);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Selects on the map the shapes named in column 2 of the selected result rows, with the viewer
	/// locked, then zooms or shows a profile as the check boxes ask. It returns at once before
	/// validation or while the flag is set, and the lock is always released.
	/// </summary>
	private void grid_SelectionChanged(object sender, EventArgs e)
	{
		if (suppressSelectionChanged || !isValidated)
		{
			return;
		}
		int typeIndex = (int)tabControl.SelectedTab.Tag;
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[typeIndex]);
		if (layer == null)
		{
			return;
		}
		ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
		try
		{
			AppHelpers.ShowWaitCursor();
			formMain.ResetViewer();
			DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
			ProgressCounter progress = new ProgressCounter(AppConstants.InfoDialogTitle, selectedRows.Count, false);
			for (int i = 0; i < selectedRows.Count; i++)
			{
				string shapeName = selectedRows[i].Cells[2].Value.ToString();
				TGIS_Shape shape = formMain.FindShape(typeIndex, shapeName);
				if (shape != null)
				{
					ShapeExtensions.Select(shape);
				}
				progress.Increment(0);
			}
			progress.Finish();
			formMain.RefreshLayerDisplay(layer);
			if (chkCenterSelection.Checked)
			{
				formMain.ZoomToLayers(!chkShowProfile.Checked);
			}
			if (chkShowProfile.Checked)
			{
				ShowProfile();
			}
			formMain.RefreshAttributesAsync();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
			viewerLock.ReleaseLock();
		}
	}

	/// <summary>
	/// Returns from results to editing: clears all results and counts, removes the tab icons,
	/// restores the intro text and layout and rebinds the grid to the range tables.
	/// </summary>
	private void btnBack_Click(object sender, EventArgs e)
	{
		btnSelectAll.Visible = false;
		btnBack.Visible = false;
		isValidated = false;
		chkCenterSelection.Visible = false;
		chkShowProfile.Visible = false;
		tabControl.Location = new Point(tabControl.Location.X, txtTag.Bounds.Bottom + 6);
		tabControl.Height = btnValidate.Location.Y - 6 - tabControl.Location.Y;
		for (int i = 0; i < violationCounts.Length; i++)
		{
			violationCounts[i] = 0;
			resultTables[i].Rows.Clear();
		}
		for (int j = 0; j < tabControl.TabPages.Count; j++)
		{
			tabControl.TabPages[j].ImageIndex = -1;
		}
		picBox.BackgroundImage = PCSWMM.Properties.Resources.Validation;
		pnlSelectSrc.Visible = true;
		btnValidate.Text = validateText;
		lblMessage.Text = introText;
		if (!hasValidConduits)
		{
			lblMessage.Text += offsetNoteText;
		}
		tabControl_SelectedTabChanged(tabControl, null);
		grid.ReadOnly = false;
	}

	private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
	{
		if (chkCenterSelection.Checked)
		{
			formMain.ZoomToLayers(!chkShowProfile.Checked);
		}
	}

	/// <summary>
	/// Accepts a flow unit label, ignoring case and padding, including the catalog's
	/// cubic-meters-per-second label.
	/// </summary>
	private bool IsFlowUnit(string units)
	{
		units = units.ToLower().Trim();
		if (units == FieldCatalog.GetCubicMetersPerSecondLabel())
		{
			return true;
		}
		switch (units)
		{
		default:
			return false;
		case "cfs":
		case "lps":
		case "mgd":
		case "gpm":
		case "cms":
		case "mld":
		case "l/s":
		case "ml/d":
			return true;
		}
	}

	/// <summary>
	/// Converts between units. Flow units go through cfs: the input becomes cfs and cfs then
	/// becomes the target unit. Example: 1 mgd = 1000000 / 7.48051945 / 86400 ≈ 1.547 cfs. Other
	/// units change only between a metric and an imperial unit, and only when ConvertUnit's result
	/// units equal the target; otherwise the value comes back only rounded.
	/// </summary>
	private double ConvertValue(double value, string fromUnits, string toUnits)
	{
		float factor = 1f;
		string convertedUnits = "";
		// Equal labels return the value unrounded, before any conversion.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fromUnits, toUnits))
		{
			return value;
		}
		fromUnits = fromUnits.ToLower().Trim();
		toUnits = toUnits.ToLower().Trim();
		if (IsFlowUnit(fromUnits))
		{
			switch (fromUnits)
			{
			default:
				if (fromUnits == FieldCatalog.GetCubicMetersPerSecondLabel())
				{
					value *= 35.3146667;
				}
				break;
			case "cfs":
				break;
			case "lps":
			case "l/s":
				value *= 0.0353146667;
				break;
			case "mgd":
				value = value * 1000000.0 / 7.48051945 / 24.0 / 60.0 / 60.0;
				break;
			case "gpm":
				value = value / 7.48051945 / 60.0;
				break;
			case "cms":
				value *= 35.3146667;
				break;
			case "mld":
			case "ml/d":
				value = 0.0353146667 * value * 1000000.0 / 24.0 / 60.0 / 60.0;
				break;
			}
			switch (toUnits)
			{
			default:
				if (toUnits == FieldCatalog.GetCubicMetersPerSecondLabel())
				{
					value /= 35.3146667;
				}
				break;
			case "cfs":
				break;
			case "lps":
			case "l/s":
				value /= 0.0353146667;
				break;
			case "mgd":
				value = value * 7.48051945 * 24.0 * 60.0 * 60.0 / 1000000.0;
				break;
			case "gpm":
				value = value * 7.48051945 * 60.0;
				break;
			case "cms":
				value /= 35.3146667;
				break;
			case "mld":
			case "ml/d":
				value = value / 0.0353146667 * 24.0 * 60.0 * 60.0 / 1000000.0;
				break;
			}
		}
		else if ((AppHelpers.IsMetricUnit(fromUnits) && AppHelpers.IsImperialUnit(toUnits)) || (AppHelpers.IsImperialUnit(fromUnits) && AppHelpers.IsMetricUnit(toUnits)))
		{
			AppHelpers.ConvertUnit(fromUnits, ref convertedUnits, ref factor);
			value = (AppHelpers.EqualsIgnoreCaseTrimmed(convertedUnits, toUnits) ? factor * value : value);
		}
		return AppHelpers.RoundToDefaultPrecision(value);
	}

	/// <summary>
	/// Scales a value by the factor ConvertUnit gives for the units, then rounds it the same way
	/// ConvertValue does.
	/// </summary>
	private double ConvertUnitValue(double value, string units)
	{
		float factor = 1f;
		string convertedUnits = null;
		AppHelpers.ConvertUnit(units, ref convertedUnits, ref factor);
		return AppHelpers.RoundToDefaultPrecision(value * factor);
	}

	private void cmdSelectAll_Click(object sender, CommandEventArgs e)
	{
		grid.SelectAll();
	}

	private void chkShowProfile_CheckedChanged(object sender, EventArgs e)
	{
		if (chkShowProfile.Checked)
		{
			ShowProfile();
		}
	}

	/// <summary>
	/// Shows a profile only when exactly one result row is selected. The tab's type index plus 3 is
	/// the project object type used to look up the node or link named in column 2; other types show
	/// nothing.
	/// </summary>
	private void ShowProfile()
	{
		if (grid.SelectedRows.Count == 1)
		{
			int rowIndex = grid.SelectedRows[0].Index;
			string shapeName = grid.Rows[rowIndex].Cells[2].Value.ToString();
			int objectType = (int)tabControl.SelectedTab.Tag;
			objectType += 3;
			if (formMain.GetProject().IsNodeList(objectType))
			{
				PCSWMM.TNode node = formMain.GetProject().GetNodeInList(objectType, shapeName);
				formMain.HydraulicPanel.ShowProfileForNode(node);
			}
			else if (formMain.GetProject().IsLinkList(objectType))
			{
				PCSWMM.TLink link = formMain.GetProject().FindLinkInList(objectType, shapeName);
				formMain.HydraulicPanel.ShowProfileForLink(link);
			}
		}
	}

	/// <summary>
	/// Editing a cell while Default is selected switches the combo to Custom, adding that entry the
	/// first time, so saving later doesn't pass the edited limits off as the defaults.
	/// </summary>
	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(cmbValSrc.Text, DefaultSource))
		{
			return;
		}
		for (int i = 0; i < cmbValSrc.items.method_2(); i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbValSrc.items.method_10(i).GetText(), CustomSource))
			{
				cmbValSrc.SelectedIndex(i);
				return;
			}
		}
		cmbValSrc.items.AddText(CustomSource);
		cmbValSrc.SelectedIndex(cmbValSrc.items.method_2() - 1);
	}

	/// <summary>
	/// Selects every row with the suppress flag set, then runs the map selection once for the whole
	/// set.
	/// </summary>
	private void btnSelectAll_Click(object sender, EventArgs e)
	{
		suppressSelectionChanged = true;
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			grid.Rows[i].Selected = true;
		}
		suppressSelectionChanged = false;
		grid_SelectionChanged(grid, null);
		grid.Focus();
	}

	/// <summary>
	/// Removes the Ctrl+A shortcut, the owner link and the context menu before the form closes.
	/// </summary>
	private void FormValidation_FormClosing(object sender, FormClosingEventArgs e)
	{
		cmdSelectAll.Properties.Shortcut = null;
		base.Owner = null;
		AppHelpers.DisposeContextMenu(contextMenu);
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
	/// Creates and lays out the controls and wires their events; the visible texts set here are
	/// replaced by localized text in the constructor.
	/// </summary>
	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormValidation));
		label3 = new System.Windows.Forms.Label();
		lblMessage = new System.Windows.Forms.Label();
		btnValidate = new Nevron.UI.WinForm.Controls.NButton();
		btnClose = new Nevron.UI.WinForm.Controls.NButton();
		grid = new ScrollableDataGridView();
		tabControl = new Control4();
		toolbar = new StyledToolbar();
		cmdSave = new Nevron.UI.WinForm.Controls.NCommand();
		cmdDelete = new Nevron.UI.WinForm.Controls.NCommand();
		cmbValSrc = new ItemGridControl();
		lblSavedNames = new System.Windows.Forms.Label();
		pnlSelectSrc = new System.Windows.Forms.Panel();
		imageList = new System.Windows.Forms.ImageList(components);
		picBox = new System.Windows.Forms.PictureBox();
		btnBack = new Nevron.UI.WinForm.Controls.NButton();
		chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
		contextMenu = new TimedContextMenu();
		cmdSelectAll = new Nevron.UI.WinForm.Controls.NCommand();
		chkShowProfile = new Nevron.UI.WinForm.Controls.NCheckBox();
		btnSelectAll = new Nevron.UI.WinForm.Controls.NButton();
		lblIgnoreTag = new System.Windows.Forms.Label();
		txtTag = new CaptionTextBox();
		((System.ComponentModel.ISupportInitialize)grid).BeginInit();
		pnlSelectSrc.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)picBox).BeginInit();
		SuspendLayout();
		label3.AutoSize = true;
		label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		label3.Location = new System.Drawing.Point(79, 22);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(150, 13);
		label3.TabIndex = 32;
		label3.Text = "Validate SWMM5 Entities";
		lblMessage.AutoSize = true;
		lblMessage.Location = new System.Drawing.Point(79, 43);
		lblMessage.Name = "lbl";
		lblMessage.Size = new System.Drawing.Size(35, 26);
		lblMessage.TabIndex = 29;
		lblMessage.Text = "some \r\ntext";
		btnValidate.Location = new System.Drawing.Point(572, 490);
		btnValidate.Name = "btnValidate";
		btnValidate.Size = new System.Drawing.Size(75, 23);
		btnValidate.TabIndex = 8;
		btnValidate.Text = "&Validate";
		btnValidate.Click += new System.EventHandler(btnValidate_Click);
		btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(653, 490);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 9;
		btnClose.Text = "&Close";
		btnClose.Click += new System.EventHandler(btnClose_Click);
		grid.AllowUserToAddRows = false;
		grid.AllowUserToDeleteRows = false;
		grid.AllowUserToOrderColumns = true;
		grid.AllowUserToResizeColumns = false;
		grid.AllowUserToResizeRows = false;
		grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		grid.Location = new System.Drawing.Point(226, 499);
		grid.Name = "grid";
		grid.RowHeadersVisible = false;
		grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		grid.Size = new System.Drawing.Size(240, 150);
		grid.TabIndex = 41;
		grid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(grid_CellEndEdit);
		grid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(grid_DataError);
		grid.SelectionChanged += new System.EventHandler(grid_SelectionChanged);
		grid.MouseUp += new System.Windows.Forms.MouseEventHandler(grid_MouseUp);
		tabControl.CloseTabOnMiddleClick = false;
		tabControl.HasArrows = false;
		tabControl.Location = new System.Drawing.Point(12, 145);
		tabControl.Name = "ntc";
		tabControl.Padding = new System.Windows.Forms.Padding(4, 24, 4, 4);
		tabControl.Selectable = true;
		tabControl.SelectedIndex = -1;
		tabControl.ShowFocusRect = false;
		tabControl.Size = new System.Drawing.Size(716, 336);
		tabControl.TabCurveWidth = 0;
		tabControl.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.None;
		tabControl.TabIndex = 3;
		tabControl.SelectedTabChanged += new System.EventHandler(tabControl_SelectedTabChanged);
		toolbar.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[2] { cmdSave, cmdDelete });
		toolbar.HasGripper = false;
		toolbar.Location = new System.Drawing.Point(683, 2);
		toolbar.Name = "bar";
		toolbar.Size = new System.Drawing.Size(48, 26);
		cmdSave.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_save;
		cmdSave.Properties.TooltipText = "Save validation set...";
		cmdSave.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdSave_Click);
		cmdDelete.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		cmdDelete.Properties.TooltipText = "Delete current validation set";
		cmdDelete.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdDelete_Click);
		cmbValSrc.IsHighlighted(false);
		cmbValSrc.HighlightColor(System.Drawing.Color.White);
		cmbValSrc.Caption(null);
		cmbValSrc.PopupWidth(579);
		cmbValSrc.IsActive(true);
		cmbValSrc.Location = new System.Drawing.Point(98, 5);
		cmbValSrc.Name = "cmbValSrc";
		cmbValSrc.Size = new System.Drawing.Size(579, 22);
		cmbValSrc.TabIndex = 1;
		cmbValSrc.SelectedIndexChanged(cmbValSrc_SelectedIndexChanged);
		lblSavedNames.AutoSize = true;
		lblSavedNames.Location = new System.Drawing.Point(12, 8);
		lblSavedNames.Name = "lblSavedNames";
		lblSavedNames.Size = new System.Drawing.Size(73, 13);
		lblSavedNames.TabIndex = 48;
		lblSavedNames.Text = "Validation set:";
		pnlSelectSrc.Controls.Add(lblSavedNames);
		pnlSelectSrc.Controls.Add(cmbValSrc);
		pnlSelectSrc.Controls.Add(toolbar);
		pnlSelectSrc.Location = new System.Drawing.Point(-2, 81);
		pnlSelectSrc.Name = "pnlSelectSrc";
		pnlSelectSrc.Size = new System.Drawing.Size(740, 30);
		pnlSelectSrc.TabIndex = 50;
		imageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imgList.ImageStream");
		imageList.TransparentColor = System.Drawing.Color.Transparent;
		imageList.Images.SetKeyName(0, "2001-cancel.png");
		imageList.Images.SetKeyName(1, "2000-ok.png");
		picBox.BackgroundImage = PCSWMM.Properties.Resources.Validation;
		picBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
		picBox.Location = new System.Drawing.Point(13, 12);
		picBox.Name = "picBox";
		picBox.Size = new System.Drawing.Size(60, 60);
		picBox.TabIndex = 51;
		picBox.TabStop = false;
		btnBack.Location = new System.Drawing.Point(491, 490);
		btnBack.Name = "btnBack";
		btnBack.Size = new System.Drawing.Size(75, 23);
		btnBack.TabIndex = 7;
		btnBack.Text = "&Back";
		btnBack.Click += new System.EventHandler(btnBack_Click);
		chkCenterSelection.ButtonProperties.BorderOffset = 2;
		chkCenterSelection.Location = new System.Drawing.Point(626, 42);
		chkCenterSelection.Name = "chkCenterSelection";
		chkCenterSelection.Size = new System.Drawing.Size(112, 17);
		chkCenterSelection.TabIndex = 2;
		chkCenterSelection.Text = "Center selection";
		chkCenterSelection.CheckedChanged += new System.EventHandler(chkCenterSelection_CheckedChanged);
		contextMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1] { cmdSelectAll });
		contextMenu.MenuOptions.ColumnOnLeft = false;
		cmdSelectAll.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut(Keys.A, Keys.Control);
		cmdSelectAll.Properties.Text = "Select All";
		cmdSelectAll.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdSelectAll_Click);
		chkShowProfile.ButtonProperties.BorderOffset = 2;
		chkShowProfile.Location = new System.Drawing.Point(626, 19);
		chkShowProfile.Name = "chkShowProfile";
		chkShowProfile.Size = new System.Drawing.Size(112, 17);
		chkShowProfile.TabIndex = 1;
		chkShowProfile.Text = "Show profile";
		chkShowProfile.CheckedChanged += new System.EventHandler(chkShowProfile_CheckedChanged);
		btnSelectAll.Location = new System.Drawing.Point(12, 490);
		btnSelectAll.Name = "btnSelectAll";
		btnSelectAll.Size = new System.Drawing.Size(75, 23);
		btnSelectAll.TabIndex = 6;
		btnSelectAll.Text = "Select all";
		btnSelectAll.Click += new System.EventHandler(btnSelectAll_Click);
		lblIgnoreTag.AutoSize = true;
		lblIgnoreTag.Location = new System.Drawing.Point(11, 117);
		lblIgnoreTag.Name = "lblIgnoreTag";
		lblIgnoreTag.Size = new System.Drawing.Size(73, 13);
		lblIgnoreTag.TabIndex = 50;
		lblIgnoreTag.Text = "Validation set:";
		txtTag.Caption = null;
		txtTag.SetPasteFilterEnabled(false);
		txtTag.Location = new System.Drawing.Point(90, 115);
		txtTag.Name = "txtTag";
		txtTag.Size = new System.Drawing.Size(124, 20);
		txtTag.TabIndex = 2;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = btnClose;
		base.ClientSize = new System.Drawing.Size(744, 525);
		base.Controls.Add(txtTag);
		base.Controls.Add(lblIgnoreTag);
		base.Controls.Add(chkShowProfile);
		base.Controls.Add(chkCenterSelection);
		base.Controls.Add(btnSelectAll);
		base.Controls.Add(btnBack);
		base.Controls.Add(picBox);
		base.Controls.Add(pnlSelectSrc);
		base.Controls.Add(btnValidate);
		base.Controls.Add(btnClose);
		base.Controls.Add(grid);
		base.Controls.Add(tabControl);
		base.Controls.Add(label3);
		base.Controls.Add(lblMessage);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormValidation";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Attribute Validation";
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormValidation_FormClosing);
		base.Load += new System.EventHandler(FormValidation_Load);
		((System.ComponentModel.ISupportInitialize)grid).EndInit();
		pnlSelectSrc.ResumeLayout(performLayout: false);
		pnlSelectSrc.PerformLayout();
		((System.ComponentModel.ISupportInitialize)picBox).EndInit();
		ResumeLayout(performLayout: false);
		PerformLayout();
	}
}
