/*
 * Builds a dialog for composing a formula over a vector layer's attributes, from localized tables
 * of operators and functions, favorite expressions and a rich-text editor. Static getters build
 * those tables lazily on first call and share them across all instances until ResetCachedTables
 * clears them. The constructor creates the timer, tooltip and suggestion popup, runs
 * InitializeComponent and BuildControls, wraps the editor in a padded host panel and wires the
 * handlers. With ignoreSelection set, it hides the layer, attribute and results controls and lists
 * only the current layer. FormReplace_SizeChanged lays out the bottom button row and panels from
 * the client size, and FormReplace_KeyDown works through Escape presses in a fixed order.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Web;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class FormReplace : HelpAwareForm
{
	private const string ArgumentName = "d";
	/// <summary>
	/// Lazily set type-name strings for parameter and return types, shared by every descriptor
	/// table below.
	/// </summary>
	private static string CachedStringType;
	private static string CachedIntegerType;
	private static string CachedDoubleType;
	/// <summary>
	/// Localized descriptions shared by several table entries, each fetched once through its
	/// getter.
	/// </summary>
	private static string CachedResourceKeyOne;
	private static string CachedResourceKeyTwo;
	private static string CachedResourceKeyThree;
	/// <summary>
	/// Lazily built descriptor tables; null means the table is not built yet or was cleared by
	/// ResetCachedTables.
	/// </summary>
	private static FunctionDescriptor[] operatorTable;
	private static FunctionDescriptor[] smallOperatorTable;
	private static FunctionDescriptor[] comparisonTable;
	private static FunctionDescriptor[] functionTable;
	private static FunctionDescriptor[] stringFunctionTable;
	private static FunctionDescriptor objectFunction;
	private static FunctionDescriptor[] limitedFunctionTable;
	private const int FirstSpareCode = 5;
	private const int SecondSpareCode = 7;
	private const int FunctionTableSize = 19;
	private const int ThirdSpareCode = 21;
	private const int FourthSpareCode = 4;
	/// <summary>
	/// 27 is the numeric value of Keys.Escape, compared against KeyValue in FormReplace_KeyDown.
	/// </summary>
	private const int EscapeKeyCode = 27;
	internal const int DefaultLengthLimit = 8;
	internal const string GisUidField = "GIS_UID";
	internal const string GisLengthField = "GIS_Length";
	internal const string AreaFieldName = "GIS_Area";
	internal const string GisCoordZField = "GIS_COORD_Z";
	/// <summary>
	/// Static, so these values are shared by every instance of the form.
	/// </summary>
	private static System.Collections.Generic.Dictionary<string, string> LayerExpressions;
	private static System.Drawing.Point SavedLocation;
	private static System.Drawing.Size SavedSize;
	private FormMain mainForm;
	private TatukGIS.NDK.TGIS_LayerVector layer;
	internal string initialAttribute;
	private bool isDirty;
	/// <summary>
	/// Both arrays get one slot per layer list entry in the constructor and always have the same
	/// length.
	/// </summary>
	private System.Collections.Generic.List<long>[] allFeatureIds;
	private System.Collections.Generic.List<long>[] layerSelectedIds;
	private StyledToolbar mainToolbar;
	private Nevron.UI.WinForm.Controls.NCommand addCommand;
	private Nevron.UI.WinForm.Controls.NCommand functionCommand;
	private Nevron.UI.WinForm.Controls.NCommand deleteCommand;
	private StyledToolbar editorToolbar;
	private Nevron.UI.WinForm.Controls.NCommand browseCommand;
	private Nevron.UI.WinForm.Controls.NCommand clearCommand;
	private MyPopup favoritesPopup;
	private SeparatedGalleryPanel attributeSource;
	private SeparatedGalleryPanel galleryTabTwo;
	private Nevron.UI.WinForm.Controls.NGalleryPanel galleryPanel;
	private SeparatorLine separatorLine;
	private Nevron.UI.WinForm.Controls.NTooltip tooltip;
	private System.Windows.Forms.Timer refreshTimer;
	private LabelPopupDecorator suggestionPopup;
	/// <summary>
	/// Last time an Escape press hid the suggestion popup; FormReplace_KeyDown uses it to ignore a
	/// repeat within 0.3 seconds.
	/// </summary>
	private int selectionAnchor;
	private bool isAggregateMode;
	private System.Windows.Forms.Control editorHost;
	private System.Collections.Generic.List<PCSWMM.User_Controls.TExpressionFavorite> favoriteExpressions;
	private System.DateTime lastEscapeTime;
	private object gridBehavior;
	private bool ignoreSelection;
	internal System.Collections.Generic.List<PCSWMM.LyrProp.TField> fieldList;
	internal PCSWMM.LyrProp.TField selectedField;
	private Control4 tabControl;
	private Nevron.UI.WinForm.Controls.NTabPage attributeTab;
	private Nevron.UI.WinForm.Controls.NTabPage functionTab;
	private Nevron.UI.WinForm.Controls.NTabPage tabValues;
	internal bool allowEditing;
	internal string Expression;
	internal bool isRestricted;
	private LabelPopupDecorator exprBalloon;
	internal System.Collections.Generic.List<ColumnInfo2> attributeItems;
	private System.Collections.Generic.List<bool> selectionFlags;
	private System.Collections.Generic.List<int> attributeIndexes;
	private bool isClosing;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Label lblAttribute;
	private ItemGridControl cmbAttribute;
	private Nevron.UI.WinForm.Controls.NButton btnClose;
	private HighlightableButton btnApply;
	private System.Windows.Forms.PictureBox picChanged;
	private System.Windows.Forms.Label lblChanged;
	private System.Windows.Forms.Label lblLayer;
	private LayerGalleryPanel2 cmbLayers;
	private Nevron.UI.WinForm.Controls.NCheckBox chkSelectedOnly;
	private System.Windows.Forms.Panel pnlMain;
	private System.Windows.Forms.Label lblFavorites;
	private System.Windows.Forms.Label lblExpression;
	private System.Windows.Forms.RichTextBox txtExpression;
	private ThemedListBox lstFavorites;
	private Nevron.UI.WinForm.Controls.NButton btnReport;
	private System.Windows.Forms.Panel pnlResults;
	private Nevron.UI.WinForm.Controls.NListView grid;
	private Nevron.UI.WinForm.Controls.NCheckBox chkCenterSelection;
	private System.Windows.Forms.Label captionLabel;
	private HighlightableButton btnAnalyze;
	private System.Windows.Forms.Label lblWarning;
	private Nevron.UI.WinForm.Controls.NCheckBox chkShowAll;
	private Nevron.UI.WinForm.Controls.NButton btnBack;
	private System.Windows.Forms.Label lblWarning2;
	private Nevron.UI.WinForm.Controls.NButton btnAutoExpr;
	private Nevron.UI.WinForm.Controls.NButton btnSpecial;

	/// <summary>
	/// Nulls every lazily built static so the next getter call rebuilds it and fetches its
	/// localized strings again. ObjFn's descriptor is cleared as well, so GetMathFunctions rebuilds
	/// it too. LayerExpressions and the saved location and size are left as they are.
	/// </summary>
	public static void ResetCachedTables()
	{
		functionTable = null;
		stringFunctionTable = null;
		limitedFunctionTable = null;
		comparisonTable = null;
		smallOperatorTable = null;
		operatorTable = null;
		CachedResourceKeyThree = null;
		CachedStringType = null;
		CachedIntegerType = null;
		CachedDoubleType = null;
		CachedResourceKeyOne = null;
		CachedResourceKeyTwo = null;
		objectFunction = null;
	}

	/// <summary>
	/// Returns a fixed literal but caches it like the other statics, so after ResetCachedTables the
	/// next call sets the same value again.
	/// </summary>
	internal static string StringTypeName()
	{
		if (CachedStringType == null)
		{
			CachedStringType = "string";
		}
		return CachedStringType;
	}

	internal static string IntegerTypeName()
	{
		if (CachedIntegerType == null)
		{
			CachedIntegerType = "integer";
		}
		return CachedIntegerType;
	}

	internal static string DoubleTypeName()
	{
		if (CachedDoubleType == null)
		{
			CachedDoubleType = "double";
		}
		return CachedDoubleType;
	}

	/// <summary>
	/// Shared by Cos, Sin, Tan and Cot as their parameter description, so the string is fetched
	/// once, not four times.
	/// </summary>
	private static string GetCachedResourceKeyOne()
	{
		if (CachedResourceKeyOne == null)
		{
			CachedResourceKeyOne = Localizer2.GetLocalizedString("3368");
		}
		return CachedResourceKeyOne;
	}

	private static string GetCachedResourceKeyTwo()
	{
		if (CachedResourceKeyTwo == null)
		{
			CachedResourceKeyTwo = Localizer2.GetLocalizedString("521");
		}
		return CachedResourceKeyTwo;
	}

	private static string GetCachedResourceKeyThree()
	{
		if (CachedResourceKeyThree == null)
		{
			CachedResourceKeyThree = Localizer2.GetLocalizedString("5210");
		}
		return CachedResourceKeyThree;
	}

	/// <summary>
	/// Reduced set of three entries: both parentheses and a plus operator. Its plus label comes
	/// from a different localized key than the one GetOperators uses.
	/// </summary>
	internal static FunctionDescriptor[] GetSmallOperators()
	{
		if (smallOperatorTable == null)
		{
			smallOperatorTable = new FunctionDescriptor[3]
			{
				new FunctionDescriptor(Localizer2.GetLocalizedString("50"), "("),
				new FunctionDescriptor(Localizer2.GetLocalizedString("53"), ")"),
				new FunctionDescriptor(Localizer2.GetLocalizedString("8677"), "+")
			};
		}
		return smallOperatorTable;
	}

	internal static FunctionDescriptor[] GetOperators()
	{
		if (operatorTable == null)
		{
			operatorTable = new FunctionDescriptor[7]
			{
				new FunctionDescriptor(Localizer2.GetLocalizedString("50"), "("),
				new FunctionDescriptor(Localizer2.GetLocalizedString("53"), ")"),
				new FunctionDescriptor(Localizer2.GetLocalizedString("37"), "+"),
				new FunctionDescriptor(Localizer2.GetLocalizedString("1063"), "-"),
				new FunctionDescriptor(Localizer2.GetLocalizedString("1064"), "*"),
				new FunctionDescriptor(Localizer2.GetLocalizedString("1065"), "/"),
				new FunctionDescriptor(Localizer2.GetLocalizedString("3042"), "^")
			};
			// For the Chinese UI only, the '+' entry's label drops its first character. A
			// three-character label becomes two, while a null or one-character label is left
			// unchanged. Because this runs only while the table is being built, the label is
			// trimmed once per build.
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				int index = 2;
				string plusLabel = operatorTable[2].Name;
				if (plusLabel != null && plusLabel.Length > 1)
				{
					operatorTable[index].Name = plusLabel.Substring(1);
				}
			}
		}
		return operatorTable;
	}

	internal static FunctionDescriptor[] GetComparisonOperators()
	{
		if (comparisonTable == null)
		{
			// Every comparison, including LIKE, carries the same shared description from
			// GetCachedResourceKeyThree.
			comparisonTable = new FunctionDescriptor[7]
			{
				new FunctionDescriptor(Localizer2.GetLocalizedString("6377"), "=").WithDescription(GetCachedResourceKeyThree()),
				new FunctionDescriptor(Localizer2.GetLocalizedString("5329"), "<>").WithDescription(GetCachedResourceKeyThree()),
				new FunctionDescriptor(Localizer2.GetLocalizedString("2240"), ">").WithDescription(GetCachedResourceKeyThree()),
				new FunctionDescriptor(Localizer2.GetLocalizedString("157"), ">=").WithDescription(GetCachedResourceKeyThree()),
				new FunctionDescriptor(Localizer2.GetLocalizedString("1717"), "<").WithDescription(GetCachedResourceKeyThree()),
				new FunctionDescriptor(Localizer2.GetLocalizedString("6740"), "<=").WithDescription(GetCachedResourceKeyThree()),
				new FunctionDescriptor(Localizer2.GetLocalizedString("7714"), "LIKE").WithDescription(GetCachedResourceKeyThree())
			};
		}
		return comparisonTable;
	}

	internal static FunctionDescriptor[] GetStringFunctions()
	{
		if (stringFunctionTable == null)
		{
			// One "text" parameter description, reused by Left, Right, SubString and Replace.
			string textDescription = Localizer2.GetLocalizedString("4411");
			// Seven entries: four text functions built here, a lookup and a condition from
			// FunctionDescriptor factories, and an If that matches the If in the math table.
			stringFunctionTable = new FunctionDescriptor[7]
			{
				new FunctionDescriptor("Left", StringTypeName(), Localizer2.GetLocalizedString("5951")).AddParameter("text", StringTypeName(), textDescription).AddParameter("length", IntegerTypeName(), Localizer2.GetLocalizedString("4392")),
				new FunctionDescriptor("Right", StringTypeName(), Localizer2.GetLocalizedString("4393")).AddParameter("text", StringTypeName(), textDescription).AddParameter("length", IntegerTypeName(), Localizer2.GetLocalizedString("4392")),
				new FunctionDescriptor("SubString", StringTypeName(), Localizer2.GetLocalizedString("3889")).AddParameter("text", StringTypeName(), textDescription).AddParameter("startIndex", IntegerTypeName(), Localizer2.GetLocalizedString("8289")).AddOptionalParameter("length", IntegerTypeName(), Localizer2.GetLocalizedString("6435")),
				new FunctionDescriptor("Replace", StringTypeName(), Localizer2.GetLocalizedString("6483")).AddParameter("text", StringTypeName(), textDescription).AddParameter("oldValue", StringTypeName(), Localizer2.GetLocalizedString("3370")).AddParameter("newValue", StringTypeName(), Localizer2.GetLocalizedString("3785")),
				FunctionDescriptor.CreateLookup(false),
				FunctionDescriptor.CreateCondition(StringTypeName()),
				new FunctionDescriptor("If", DoubleTypeName(), Localizer2.GetLocalizedString("5328")).AddParameter("leftvar=rightvar", "bool", HttpUtility.HtmlEncode(Localizer2.GetLocalizedString("4468"))).AddParameter("firstExpr", DoubleTypeName(), Localizer2.GetLocalizedString("169")).AddParameter("secondExpr", DoubleTypeName(), Localizer2.GetLocalizedString("7775"))
			};
		}
		return stringFunctionTable;
	}

	internal static FunctionDescriptor[] GetMathFunctions()
	{
		if (functionTable == null)
		{
			// ObjFn is built once and kept in its own field, so a rebuilt functionTable reuses it
			// unless ResetCachedTables has also nulled it.
			if (objectFunction == null)
			{
				DateTimeFormatInfo dateTimeFormatInfo = AppHelpers.CreateUsDateFormat();
				// Appended to the EndTime parameter description as markup after a <br/> break,
				// giving the short date and short time patterns from
				// AppHelpers.CreateUsDateFormat.
				string str = "<br/>Datetime format" + AppConstants.ColonSeparator() + dateTimeFormatInfo.ShortDatePattern + " " + dateTimeFormatInfo.ShortTimePattern;
				objectFunction = new FunctionDescriptor("ObjFn", DoubleTypeName(), Localizer2.GetLocalizedString("9222")).AddParameter("FnName", StringTypeName(), Localizer2.GetLocalizedString("9223")).AddParameter("FnType", IntegerTypeName(), Localizer2.GetLocalizedString("9224") + AppConstants.ColonSeparator() + TimeSeriesStatistic.GetStatDescription()).AddParameter("Threshold", DoubleTypeName(), Localizer2.GetLocalizedString("9225")).AddParameter("MIT", DoubleTypeName(), Localizer2.GetLocalizedString("10474")).AddParameter("StartTime", StringTypeName(), Localizer2.GetLocalizedString("10475")).AddParameter("EndTime", StringTypeName(), Localizer2.GetLocalizedString("10476") + str);
			}
			// Thirty entries. Indexes 0 to 18 run from Cos to Step, and GetLimitedFunctions
			// depends on that order. Index 19 is If, 20 a condition, 21 a lookup, 22 to 25 Round,
			// Count, Max and Min, 26 ObjFn, and 27 to 29 come from other types' CreateDescriptor
			// methods.
			functionTable = new FunctionDescriptor[30]
			{
				new FunctionDescriptor("Cos", DoubleTypeName(), Localizer2.GetLocalizedString("644")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyOne()),
				new FunctionDescriptor("Sin", DoubleTypeName(), Localizer2.GetLocalizedString("1612")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyOne()),
				new FunctionDescriptor("Tan", DoubleTypeName(), Localizer2.GetLocalizedString("1175")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyOne()),
				new FunctionDescriptor("Cot", DoubleTypeName(), Localizer2.GetLocalizedString("1432")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyOne()),
				new FunctionDescriptor("Abs", DoubleTypeName(), Localizer2.GetLocalizedString("903")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyTwo()),
				new FunctionDescriptor("Sign", DoubleTypeName(), Localizer2.GetLocalizedString("4795")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyTwo()),
				new FunctionDescriptor("Sqrt", DoubleTypeName(), Localizer2.GetLocalizedString("6175")).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("590")),
				new FunctionDescriptor("Ln", DoubleTypeName(), Localizer2.GetLocalizedString("246")).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("7725")),
				new FunctionDescriptor("Exp", DoubleTypeName(), Localizer2.GetLocalizedString("4461")).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("3278")),
				new FunctionDescriptor("Asin", DoubleTypeName(), Localizer2.GetLocalizedString("8245")).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("4862")),
				new FunctionDescriptor("Acos", DoubleTypeName(), Localizer2.GetLocalizedString("1176")).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("7715")),
				new FunctionDescriptor("Atan", DoubleTypeName(), Localizer2.GetLocalizedString("2751")).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("5125")),
				new FunctionDescriptor("Acot", DoubleTypeName(), Localizer2.GetLocalizedString("5215")).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("4864")),
				new FunctionDescriptor("Sinh", DoubleTypeName(), Localizer2.GetLocalizedString("5314")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyTwo()),
				new FunctionDescriptor("Cosh", DoubleTypeName(), Localizer2.GetLocalizedString("5107")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyTwo()),
				new FunctionDescriptor("Tanh", DoubleTypeName(), Localizer2.GetLocalizedString("7355")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyTwo()),
				new FunctionDescriptor("Coth", DoubleTypeName(), Localizer2.GetLocalizedString("7299")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyTwo()),
				new FunctionDescriptor("Log10", DoubleTypeName(), Localizer2.GetLocalizedString("4833")).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("4844")),
				new FunctionDescriptor("Step", DoubleTypeName(), Localizer2.GetLocalizedString("7189")).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyTwo()),
				new FunctionDescriptor("If", DoubleTypeName(), Localizer2.GetLocalizedString("5328")).AddParameter("leftvar=rightvar", "bool", HttpUtility.HtmlEncode(Localizer2.GetLocalizedString("4468"))).AddParameter("firstExpr", DoubleTypeName(), Localizer2.GetLocalizedString("169")).AddParameter("secondExpr", DoubleTypeName(), Localizer2.GetLocalizedString("7775")),
				FunctionDescriptor.CreateCondition(DoubleTypeName()),
				FunctionDescriptor.CreateLookup(true),
				new FunctionDescriptor("Round", DoubleTypeName(), Localizer2.GetLocalizedString("1942")).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("2582")).AddParameter("digits", IntegerTypeName(), Localizer2.GetLocalizedString("5048")),
				new FunctionDescriptor("Count", DoubleTypeName(), Localizer2.GetLocalizedString("4593")),
				new FunctionDescriptor("Max", DoubleTypeName(), Localizer2.GetLocalizedString("10")).AddParameter("expr1", DoubleTypeName(), Localizer2.GetLocalizedString("211")).AddParameter("expr2", DoubleTypeName(), Localizer2.GetLocalizedString("7726")).AddParameter("...", DoubleTypeName(), string.Empty).AddParameter("exprN", DoubleTypeName(), Localizer2.GetLocalizedString("5949")),
				new FunctionDescriptor("Min", DoubleTypeName(), Localizer2.GetLocalizedString("3429")).AddParameter("expr1", DoubleTypeName(), Localizer2.GetLocalizedString("211")).AddParameter("expr2", DoubleTypeName(), Localizer2.GetLocalizedString("7726")).AddParameter("...", DoubleTypeName(), string.Empty).AddParameter("exprN", DoubleTypeName(), Localizer2.GetLocalizedString("5949")),
				objectFunction,
				WeightFunction.CreateDescriptor(),
				VertexCountField.CreateDescriptor(),
				TimeSeriesValueFunction.CreateDescriptor()
			};
		}
		return functionTable;
	}

	/// <summary>
	/// Takes the first FunctionTableSize (19) entries of the math table, Cos through Step, which
	/// stops just before If. It then swaps two of them for differently named variants that keep the
	/// same descriptions.
	/// </summary>
	internal static FunctionDescriptor[] GetLimitedFunctions()
	{
		if (limitedFunctionTable == null)
		{
			limitedFunctionTable = new FunctionDescriptor[FunctionTableSize];
			for (int i = 0; i < limitedFunctionTable.Length; i++)
			{
				// GetMathFunctions is called on each pass, but after its first call it returns the
				// cached table.
				limitedFunctionTable[i] = GetMathFunctions()[i];
			}
			// Index 5 holds Sign in the math table; the limited set names it Sgn but keeps Sign's
			// description.
			FunctionDescriptor descriptor = limitedFunctionTable[5];
			limitedFunctionTable[5] = new FunctionDescriptor("Sgn", DoubleTypeName(), descriptor.Description).AddParameter("d", DoubleTypeName(), GetCachedResourceKeyTwo());
			// Index 7 holds Ln; the limited set names it Log with Ln's description and the same
			// parameter text as Ln. Reordering the first 19 math entries would make these two
			// swaps replace the wrong functions.
			descriptor = limitedFunctionTable[7];
			limitedFunctionTable[7] = new FunctionDescriptor("Log", DoubleTypeName(), descriptor.Description).AddParameter("d", DoubleTypeName(), Localizer2.GetLocalizedString("7725"));
		}
		return limitedFunctionTable;
	}

	/// <summary>
	/// Localized on each construction, so each form instance picks up the current language.
	/// </summary>
	private readonly string DefaultTitle = Localizer2.GetLocalizedString("3427");
	private readonly string baseTitle = Localizer2.GetLocalizedString("1062");
	private readonly string addOneFavorite = Localizer2.GetLocalizedString("37");
	private readonly string subtractOneFavorite = Localizer2.GetLocalizedString("1063");
	private readonly string multiplyOneFavorite = Localizer2.GetLocalizedString("1064");
	private readonly string divideOneFavorite = Localizer2.GetLocalizedString("1065");
	private readonly string inverseWeightFavorite = Localizer2.GetLocalizedString("1067");
	private string weightFavorite = Localizer2.GetLocalizedString("9519");
	private readonly string roundFavorite = Localizer2.GetLocalizedString("1068");

	/// <summary>
	/// ignoreSelection selects the reduced mode: help topic 3 instead of 4, most layer and result
	/// controls hidden, and only the current layer in the list.
	/// </summary>
	public FormReplace(FormMain mainForm, bool ignoreSelection)
	{
		this.ignoreSelection = ignoreSelection;
		if (ignoreSelection)
		{
			base.HelpTopic = 3;
		}
		else
		{
			base.HelpTopic = 4;
		}
		// Show and hide delays of 1 make the tooltip appear and vanish almost at once.
		this.tooltip = new NTooltip
		{
			ShowDelay = 1,
			HideDelay = 1,
			HasRounding = true
		};
		// The timer calls refreshTimer_Tick every 500 ms once it is started; it is disposed with the form.
		this.components = new System.ComponentModel.Container();
		this.refreshTimer = new Timer(this.components);
		this.refreshTimer.Interval = 500;
		this.refreshTimer.Tick += new EventHandler(this.refreshTimer_Tick);
		this.suggestionPopup = new LabelPopupDecorator();
		this.suggestionPopup.StrokeInfo.Rounding = 6;
		this.mainForm = mainForm;
		base.Owner = mainForm;
		// Every control this constructor changes below is created by InitializeComponent, so it
		// must run before them.
		this.InitializeComponent();
		this.lblAttribute.Text = Localizer2.GetLocalizedString("1076");
		this.btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
		this.lblLayer.Text = Localizer2.GetLocalizedString("4653") + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("1035").ToLower();
		this.chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
		this.btnBack.Text = Localizer2.GetLocalizedString("311");
		this.btnReport.Text = Localizer2.GetLocalizedString("1291");
		this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
		this.btnClose.Text = AppConstants.WarningDialogTitle;
		this.chkShowAll.Text = Localizer2.GetLocalizedString("325");
		this.lblWarning2.Text = Localizer2.GetLocalizedString("8279");
		this.lblWarning2.ForeColor = Color.Gray;
		this.lblWarning2.Visible = false;
		// Both warning labels share one spot just right of the selected-only check box, 2 px lower
		// than it.
		this.lblWarning2.Location = new Point(this.lblWarning.Location.X, this.chkSelectedOnly.Location.Y + 2);
		this.lblWarning.Location = this.lblWarning2.Location;
		base.Width = AppHelpers.ScaleHorizontal(430);
		base.AcceptButton = this.btnApply;
		this.Text = this.baseTitle;
		this.btnAutoExpr.Text = Localizer2.GetLocalizedString("8236") + "...";
		FormMain.ApplyButtonTheme(this);
		this.FormBorderStyle = FormBorderStyle.Sizable;
		Rectangle bounds = this.pnlMain.Bounds;
		// The client height leaves 6 px below pnlMain, a button row and a 12 px bottom margin. For
		// example, a panel bottom of 300 and a button height of 23 give 341. The width adds 18 px
		// to the panel's right edge.
		int y = bounds.Bottom + 6 + this.btnAnalyze.Height + 12;
		bounds = this.pnlMain.Bounds;
		base.ClientSize = new Size(bounds.Right + 18, y);
		// The first layout becomes the smallest size the user can resize to.
		base.MinimumSize = base.Size;
		this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
		this.lblExpression.Text = Localizer2.GetLocalizedString("8595");
		this.pnlMain.BringToFront();
		// BuildControls creates the toolbars and galleries that FormReplace_SizeChanged and
		// FormReplace_KeyDown use.
		this.BuildControls();
		this.lstFavorites.SelectedIndexChanged += new EventHandler(this.lstFavorites_SelectedIndexChanged);
		// With AcceptButton and, further down, CancelButton cleared, WinForms does not turn Enter
		// into an Apply click or Escape into a close. FormReplace_KeyDown handles Escape itself.
		base.AcceptButton = null;
		this.btnReport.Click += new EventHandler(btnReport_Click);
		this.btnAnalyze.Click += new EventHandler(btnAnalyze_Click);
		this.btnBack.Click += new EventHandler(btnBack_Click);
		this.btnAutoExpr.Click += new EventHandler(btnAutoExpr_Click);
		this.cmbAttribute.HighlightColor(Color.Green);
		this.lblWarning.Text = null;
		this.txtExpression.TextChanged += new EventHandler(txtExpression_TextChanged);
		this.txtExpression.MouseEnter += new EventHandler(txtExpression_MouseEnter);
		this.txtExpression.MouseLeave += new EventHandler(txtExpression_MouseLeave);
		this.txtExpression.KeyPress += new KeyPressEventHandler(txtExpression_KeyPress);
		this.txtExpression.KeyUp += new KeyEventHandler(txtExpression_KeyUp);
		this.txtExpression.KeyDown += new KeyEventHandler(txtExpression_KeyDown);
		this.txtExpression.MouseClick += new MouseEventHandler(txtExpression_MouseClick);
		this.chkShowAll.CheckedChanged += new EventHandler(chkShowAll_CheckedChanged);
		this.btnSpecial.Click += new EventHandler(btnSpecial_Click);
		this.suggestionPopup.AnchorControl = this.txtExpression;
		base.CancelButton = null;
		base.FormClosing += new FormClosingEventHandler(FormReplace_FormClosing);
		this.txtExpression.HideSelection = false;
		// From here on, editorHost is the wrapper panel around txtExpression. Layout code must
		// move and size editorHost, not the text box inside it.
		this.editorHost = FormReplace.ConfigureEditor(this.txtExpression);
		// The suggestion popup is a child of the editor's host panel, so it draws over the editor
		// and moves with it.
		this.editorHost.Controls.Add(this.suggestionPopup);
		this.suggestionPopup.BringToFront();
		NUIManager.ApplyPalette(this.suggestionPopup);
		this.suggestionPopup.Visible = false;
		this.gridBehavior = AppHelpers.GetPrivateFieldValue(this.grid, "l1Ill1l11", typeof(NListView));
		if (ignoreSelection)
		{
			this.chkSelectedOnly.Visible = false;
			this.cmbLayers.Visible = false;
			this.lblLayer.Visible = false;
			this.lblAttribute.Visible = false;
			this.cmbAttribute.Visible = false;
			this.lblWarning.Visible = false;
			this.lblWarning2.Visible = false;
			this.picChanged.Visible = false;
			this.lblChanged.Visible = false;
			this.pnlResults.Visible = false;
			this.btnBack.Visible = false;
			this.btnAnalyze.Visible = false;
			this.btnReport.Visible = false;
			this.mainToolbar.Visible = false;
			this.chkShowAll.Visible = false;
			// In reduced mode the show-all option is forced on while its check box is hidden.
			this.chkShowAll.Checked = true;
			this.lblFavorites.Location = this.lblLayer.Location;
			this.lstFavorites.Location = this.cmbLayers.Location;
			this.lblExpression.Location = this.lblAttribute.Location;
			// The host panel goes where the attribute picker was; the text box keeps its offset
			// inside the panel.
			this.editorHost.Location = this.cmbAttribute.Location;
			// Only the current layer's name is added, and index 0 selects it.
			this.cmbLayers.items.AddText(this.mainForm.GetCurrentLayer().Name);
			this.cmbLayers.SelectedIndex(0);
			this.lblFavorites.Text = Localizer2.GetLocalizedString("4407");
			this.btnApply.SetHighlighted(true);
			this.btnAutoExpr.Visible = false;
		}
		else
		{
			FormSelect.PopulateLayerList(this.cmbLayers, true);
			this.lblFavorites.Text = Localizer2.GetLocalizedString("5166") + AppConstants.ColonSeparator();
			this.btnApply.Text = Localizer2.GetLocalizedString("1080");
		}
		// Sized from the layer list after either branch has filled it: one entry in reduced mode,
		// the full layer list otherwise.
		this.allFeatureIds = new List<long>[this.cmbLayers.items.method_2()];
		this.layerSelectedIds = new List<long>[this.allFeatureIds.Length];
	}

	/// <summary>
	/// Sets up a RichTextBox as a monospaced code editor inside a panel that matches its
	/// background, and returns that panel. The caller must size and place the returned panel, not
	/// the editor.
	/// </summary>
	internal static Control ConfigureEditor(RichTextBox editor)
	{
		editor.AcceptsTab = true;
		editor.AutoWordSelection = true;
		editor.BorderStyle = BorderStyle.None;
		editor.Font = new Font("Courier New", 9f);
		FormRestructure.WrapInPanel(editor);
		Control parent = editor.Parent;
		parent.BackColor = editor.BackColor;
		// Undocking and moving to (0,8) leaves an 8 px band above the text in the panel's colour.
		editor.Dock = DockStyle.None;
		editor.Location = new Point(0, 8);
		// On each resize, the first RichTextBox child fills the panel width and its height minus
		// 16, giving 8 px above and below. Text wraps 8 px before the right edge. For a 300 x 200
		// panel this gives a 300 x 184 editor with RightMargin 292.
		parent.SizeChanged += delegate(object sender, EventArgs e)
		{
			Control control = (Control)sender;
			foreach (Control child in control.Controls)
			{
				if (child is RichTextBox)
				{
					RichTextBox richTextBox = (RichTextBox)child;
					richTextBox.Width = control.Width;
					richTextBox.Height = control.Height - 16;
					richTextBox.RightMargin = richTextBox.Width - 8;
					break;
				}
			}
		};
		return parent;
	}

	private void chkShowAll_CheckedChanged(object sender, EventArgs e)
	{
		// Looks up the field for the chosen attribute name on the current layer and rebuilds the
		// favorites list for it. FindFieldInfo takes the name by ref and may change it.
		string attributeName = FormSelect.GetSelectedAttributeName(this.cmbAttribute);
		TGIS_FieldInfo fieldInfo = FormReplace.FindFieldInfo(this.layer, ref attributeName);
		this.RefreshFavorites(fieldInfo);
	}

	private void FormReplace_SizeChanged(object sender, EventArgs e)
	{
		// Buttons sit 12 px above the bottom edge and are placed right to left, with 6 px gaps,
		// starting from Close.
		int top = base.ClientSize.Height - 12 - this.btnClose.Height;
		// The right margin mirrors the favorites list's left inset. For a 430 px client width, a
		// list X of 12, a panel X of 0 and a Close width of 75, Close starts at 343.
		int left = base.ClientSize.Width - this.lstFavorites.Location.X - this.pnlMain.Location.X - this.btnClose.Width;
		this.btnClose.Location = new Point(left, top);
		if (this.ignoreSelection)
		{
			left = left - this.btnApply.Width - 6;
			this.btnApply.Location = new Point(left, top);
		}
		else
		{
			left = left - this.btnAnalyze.Width - 6;
			this.btnAnalyze.Location = new Point(left, top);
			this.chkShowAll.Location = new Point(this.chkShowAll.Location.X, top);
			left = left - this.btnAnalyze.Width - 6;
			this.btnApply.Location = new Point(left, top);
		}
		// pnlMain fills the height above the button row, less a 6 px gap; the favorites list and
		// the editor host share the remaining height.
		top = top - 6 - this.pnlMain.Location.Y;
		this.pnlMain.Size = new Size(base.ClientSize.Width, top);
		this.lstFavorites.Height = top - this.lstFavorites.Location.Y;
		this.editorHost.Size = new Size(this.btnClose.Bounds.Right - this.editorHost.Location.X - this.pnlMain.Location.X, this.lstFavorites.Height);
		// The editor toolbar sits on the host panel's top-right corner, overlapping it by 2 px
		// horizontally and 3 px vertically.
		this.editorToolbar.Location = new Point(this.editorHost.Bounds.Right - this.editorToolbar.Width + 2, this.editorHost.Bounds.Top - this.editorToolbar.Height + 3);
		if (this.ignoreSelection && this.exprBalloon != null)
		{
			// Only the width is given, editor width minus 18. The suggestion popup is then shifted
			// up by the balloon's resulting height so the two don't overlap.
			NSize balloonSize = new NSize(this.editorHost.Width - 18, 0);
			this.exprBalloon.ApplyAnchoredBounds(balloonSize);
			this.suggestionPopup.AnchorOffset = new Point(0, -this.exprBalloon.Height);
		}
		if (this.suggestionPopup.Visible)
		{
			this.SizeSuggestionPanel();
		}
		if (!this.ignoreSelection)
		{
			left = this.btnAnalyze.Location.X;
			left = left - this.btnAnalyze.Width - 6;
			top = this.btnClose.Location.Y;
			this.btnReport.Location = new Point(left, top);
			left = left - this.btnReport.Width - 6;
			this.btnBack.Location = new Point(left, top);
			this.grid.Size = new Size(this.btnClose.Bounds.Right - this.pnlResults.Location.X - this.grid.Location.X, this.btnClose.Bounds.Top - 6 - this.pnlResults.Location.Y - this.grid.Location.Y);
			this.pnlResults.Width = this.grid.Bounds.Right + 6;
			this.pnlResults.Height = this.grid.Bounds.Bottom + 3;
			this.chkCenterSelection.Location = new Point(this.grid.Bounds.Right - this.chkCenterSelection.Width, this.chkCenterSelection.Location.Y);
			// The auto-expression button goes left of Back when Back is visible, otherwise left of
			// Apply.
			left = ((!this.btnBack.Visible) ? this.btnApply.Location.X : this.btnBack.Location.X);
			left = left - 6 - this.btnAutoExpr.Width;
			this.btnAutoExpr.Location = new Point(left, this.btnClose.Location.Y);
		}
		// The special button lines up with the favorites list's left edge, on the same row as
		// Close.
		this.btnSpecial.Location = new Point(this.pnlMain.Location.X + this.lstFavorites.Location.X, this.btnClose.Location.Y);
	}

	internal bool IsSuggestionVisible()
	{
		return this.suggestionPopup.Visible;
	}

	/// <summary>
	/// Each Escape press does one thing: it closes an open main-toolbar popup, else an
	/// editor-toolbar popup, else hides the suggestions, else removes the tooltip, else closes the
	/// form. An open popup is found through the toolbar's Tag, which is cleared when it closes.
	/// </summary>
	private void FormReplace_KeyDown(object sender, KeyEventArgs e)
	{
		// A disposed suggestion popup means the form is being torn down, so keys are ignored.
		if (this.suggestionPopup.IsDisposed)
		{
			return;
		}
		if (e.KeyValue != FormReplace.EscapeKeyCode && e.KeyCode != Keys.Escape)
		{
			return;
		}
		NPopup nPopup = this.mainToolbar.Tag as NPopup;
		if (nPopup != null)
		{
			nPopup.Close();
			this.mainToolbar.Tag = null;
			return;
		}
		NPopup popup = this.editorToolbar.Tag as NPopup;
		if (popup != null)
		{
			popup.Close();
			this.editorToolbar.Tag = null;
			return;
		}
		// Within 0.3 s of an Escape that hid the suggestions, further presses are dropped. For
		// example, presses at 0 and 0.2 s hide the list only, while one at 0.5 s moves on to the
		// tooltip or closes the form. Only hiding the suggestions updates lastEscapeTime.
		DateTime now = DateTime.Now;
		TimeSpan sinceLastEscape = now - this.lastEscapeTime;
		if (sinceLastEscape.TotalSeconds < 0.3)
		{
			return;
		}
		if (this.suggestionPopup.Visible)
		{
			this.HideSuggestion();
			this.lastEscapeTime = now;
		}
		else if (this.tooltip.Visible)
		{
			this.tooltip.RemoveTooltip();
		}
		else
		{
			base.Close();
		}
	}
}
