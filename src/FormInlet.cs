/*
 * Edits the project's inlet definitions in a modal dialog. A grid lists the inlets of project list
 * 36, and the panel beside it shows one selected inlet's name, type and twelve data columns, with
 * tab pages and a picture or curve graph that change with the type. Edits reach the TInlet held in
 * the grid's Tag only when StoreInlet runs, which happens on selection change, Add or OK whenever
 * isDirty is set. Two name maps filled by GetIdMaps let OK apply renames, ask about removed inlets
 * and write the grid back to the project. Static helpers supply type names, field definitions,
 * per-type column ranges and default inlet lines.
 */
using Gigasoft.ProEssentials;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public class FormInlet : HelpAwareForm
{
    /// <summary>
    /// Inlet type indices. They follow the order of InletTypeKeys, InletTypeCodes,
    /// GetInletTypeNames and the entries added to cmbType, so a combo index is used directly as
    /// TInlet.InletType.
    /// </summary>
    public const int GrateTypeIndex = 0;
    public const int CurbTypeIndex = 1;
    public const int CombinationTypeIndex = 2;
    public const int SlottedTypeIndex = 3;
    public const int DropGrateTypeIndex = 4;
    public const int DropCurbTypeIndex = 5;
    public const int CustomTypeIndex = 6;
    /// <summary>
    /// Seven keys, one per type index. InletTypeCodes below differs only at the combination index,
    /// where it holds an empty string.
    /// </summary>
    internal static readonly string[] InletTypeKeys = new string[] { "GRATE", "CURB", "COMBINATION", "SLOTTED", "DROP_GRATE", "DROP_CURB", "CUSTOM" };
    public static readonly string[] InletTypeCodes = new string[] { "GRATE", "CURB", "", "SLOTTED", "DROP_GRATE", "DROP_CURB", "CUSTOM" };
    /// <summary>
    /// Caches filled lazily by GetInletTypeNames and GetFieldDefinitions and cleared by
    /// ResetCaches.
    /// </summary>
    private static string[] inletTypeNames;
    private static FieldCatalog.FieldDefinition[] fieldDefinitions;
    /// <summary>
    /// Positions in TInlet.Data and in the field definitions array; ShowInlet and StoreInlet read
    /// and write Data with these same positions.
    /// </summary>
    public const int GrateTypeColumn = 0;
    public const int GrateLengthColumn = 1;
    public const int GrateWidthColumn = 2;
    public const int OpenFractionColumn = 3;
    public const int SplashVelocityColumn = 4;
    public const int CurbLengthColumn = 5;
    public const int CurbHeightColumn = 6;
    public const int ThroatAngleColumn = 7;
    public const int DrainLengthColumn = 8;
    public const int DrainWidthColumn = 9;
    public const int DiversionCurveColumn = 10;
    public const int RatingCurveColumn = 11;
    /// <summary>
    /// Pixel x-coordinate of lblList, not a data column.
    /// </summary>
    public const int LabelLeftOffset = 12;
    public const int LastGrateColumn = 8;
    /// <summary>
    /// One default value per data column, 0 through 11; the two curve columns are empty. In this
    /// class only the first entry is read, by BuildDefaultInlets.
    /// </summary>
    public static readonly string[] DefaultInletData = new string[] { "P_BAR-50", "2", "2", "0.8", "0", "2", "0.5", "VERTICAL", "4", "0.5", "", "" };
    /// <summary>
    /// Index 7, GENERIC, is the only grate type for which UpdateGrateFieldsVisibility shows the
    /// open fraction and splash velocity fields.
    /// </summary>
    public static readonly string[] GrateTypeOptions = new string[] { "P_BAR-50", "P_BAR-50x100", "P_BAR-30", "CURVED_VANE", "TILT_BAR-45", "TILT_BAR-30", "RETICULINE", "GENERIC" };
    /// <summary>
    /// Same position as ThroatAngleColumn; GetTypeColumnRange uses this name as the upper bound of
    /// the curb columns.
    /// </summary>
    public const int CurbAngleColumn = 7;
    public static readonly string[] CurbAngleOptions = new string[] { "VERTICAL", "INCLINED", "HORIZONTAL" };
    /// <summary>
    /// Built on the first call of GetDefaultInlets and, unlike the other two caches, not cleared by
    /// ResetCaches.
    /// </summary>
    private static InputLine[] defaultInlets;
    private const string DefaultIdPrefix = "Inlet";
    private FormMain formMain;
    /// <summary>
    /// Set only by btnOK_Click after a successful save; FormClosing turns it into the dialog
    /// result.
    /// </summary>
    private bool isAccepted;
    /// <summary>
    /// True when the shown inlet has edits in the controls that StoreInlet has not yet copied into
    /// the Tag inlet.
    /// </summary>
    private bool isDirty;
    /// <summary>
    /// While true, change events raised by code filling the controls do not set isDirty.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// ID of the inlet as shown. It is compared with the edited name to detect a rename, and
    /// ValidateName lets it through as not a duplicate.
    /// </summary>
    private string originalName;
    /// <summary>
    /// Passed to FillGrid when loading, and set to the grid's selected text on OK.
    /// </summary>
    internal string selectedInletList;
    /// <summary>
    /// True once any inlet was stored, added or deleted; SaveChanges writes the grid back to the
    /// project only when it is set.
    /// </summary>
    private bool hasChanges;
    /// <summary>
    /// Both maps are filled by GetIdMaps. AddNewInlet, RenameEntry and RemoveSelectedEntries keep
    /// them in step with the grid, and ApplyRenames and FindRemovedIds read them on save.
    /// </summary>
    private Dictionary<string, string> currentIds;
    private Dictionary<string, string> nameMap;
    /// <summary>
    /// Created in code by CreateGraph at the picture box's bounds; the two are toggled so only one
    /// shows.
    /// </summary>
    private Gigasoft.ProEssentials.Pesgo Graph;
    /// <summary>
    /// Built on the first hover of the OK button and reused after that.
    /// </summary>
    private Image hoverImage;
    private Image normalImage;
    private System.ComponentModel.IContainer components;
    private Label lblList;
    private NButton btnAdd;
    private NButton btnDel;
    private ItemGrid lstInlet;
    private SerializableTextColumn tColumn1;
    private Label lblType;
    private ItemGridControl cmbType;
    private CaptionTextBox txtName;
    private Label lblName;
    private NButton btnOK;
    private Control4 ntc;
    private NTabPage ntpGrate;
    private CaptionTextBox txtGrateWidth;
    private CaptionTextBox txtGrateLength;
    private ItemGridControl cmbGrateType;
    private Label lblGrateWidth;
    private Label lblGrateLength;
    private Label lblGrateType;
    private PictureBox pic;
    private NButton btnCancel;
    private NTabPage ntpCurb;
    private NTabPage ntpDrain;
    private NTabPage ntpCustom;
    private CaptionTextBox txtGrateSplashV;
    private Label lblGrateSplashV;
    private CaptionTextBox txtGrateOpenFrac;
    private Label lblGrateOpenFrac;
    private ItemGridControl cmbCurbAngle;
    private Label lblCurbAngle;
    private CaptionTextBox txtCurbHeight;
    private Label lblCurbHeight;
    private CaptionTextBox txtCurbLength;
    private Label lblCurbLength;
    private CaptionTextBox txtDrainWidth;
    private Label lblDrainWidth;
    private CaptionTextBox txtDrainLength;
    private Label lblDrainLength;
    private ComboBoxWithDefaultText cmbCurves;
    private Label lblCurveName;
    private NRadioButton optDiversion;
    private Label lblCustomType;
    private NRadioButton optRating;
    private NButton btnEditCurve;
    private ImageList imgs;
    private Label lblNoCurve;
    #region Static Methods

    /// <summary>
    /// Only clears the caches, so the first getter call builds them.
    /// </summary>
    static FormInlet() { ResetCaches(); }

    /// <summary>
    /// Drops the cached type names and field definitions, so the next getter call builds them again
    /// from Localizer2.
    /// </summary>
    public static void ResetCaches()
    {
        fieldDefinitions = null;
        inletTypeNames = null;
    }

    public static string[] GetInletTypeNames()
    {
        if (inletTypeNames == null)
        {
            // Seven names in type index order. The last uses the same string key as the custom tab
            // caption in setText.
            inletTypeNames = new string[]{
                Localizer2.GetLocalizedString("10667"),
                Localizer2.GetLocalizedString("10668"),
                Localizer2.GetLocalizedString("10669"),
                Localizer2.GetLocalizedString("10670"),
                Localizer2.GetLocalizedString("10671"),
                Localizer2.GetLocalizedString("10672"),
                Localizer2.GetLocalizedString("110")
            };
        }
        return inletTypeNames;
    }

    public static FieldCatalog.FieldDefinition[] GetFieldDefinitions()
    {
        if (fieldDefinitions == null)
        {
            string strings = Localizer2.GetLocalizedString("1158");
            // Twelve definitions in column order 0 to 11, so the column constants index this
            // array. The curve columns use an editable combo style, while grate type and throat
            // angle use a fixed list.
            fieldDefinitions = new FieldCatalog.FieldDefinition[]{
                new FieldCatalog.FieldDefinition(strings, "GrateType", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String, false),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10673"), "GrateLength", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10674"), "GrateWidth", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10675"), "OpenFraction", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10676"), "SplashVelocity", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2891"), "CurbLength", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4419"), "CurbHeight", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10677"), "ThroatAngle", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String, false),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10678"), "DrainLength", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10679"), "DrainWidth", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10680"), "Diversion", FieldCatalog.TEditStyle.esComboEdit, TatukGIS.NDK.TGIS_FieldType.String, false),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3061"), "Rating", FieldCatalog.TEditStyle.esComboEdit, TatukGIS.NDK.TGIS_FieldType.String, false)
            };
            // Runs once per build, on the whole array.
            FieldCatalog.NumberFields(fieldDefinitions);
        }
        return fieldDefinitions;
    }

    /// <summary>
    /// Gives the inclusive range of data columns that apply to an inlet type. Curb (1) gives 5 to 7
    /// and combination (2) gives 0 to 7, spanning grate and curb fields. Slotted (3) gives 8 to 9,
    /// grate (0) and drop grate (4) give 0 to 4, drop curb (5) gives 5 to 6 without the throat
    /// angle, and custom (6) gives 10 to 11. Any other value, such as -1, gives 0 to 0.
    /// </summary>
    internal static void GetTypeColumnRange(int inletType, out int firstColumn, out int lastColumn)
    {
        switch (inletType)
        {
            #region Switch Cases
            default:
                lastColumn = 0;
                firstColumn = 0;
                return;
            case 1:
                firstColumn = FormInlet.CurbLengthColumn;
                lastColumn = FormInlet.CurbAngleColumn;
                return;
            case 2:
                firstColumn = 0;
                lastColumn = FormInlet.CurbAngleColumn;
                return;
            case 3:
                firstColumn = FormInlet.DrainLengthColumn;
                lastColumn = FormInlet.DrainWidthColumn;
                return;
            case 0:
            case 4:
                firstColumn = 0;
                lastColumn = FormInlet.SplashVelocityColumn;
                return;
            case 5:
                firstColumn = FormInlet.CurbLengthColumn;
                lastColumn = FormInlet.CurbHeightColumn;
                return;
            case 6:
                firstColumn = FormInlet.DiversionCurveColumn;
                lastColumn = FormInlet.RatingCurveColumn;
                return;
            #endregion
        }
    }

    /// <summary>
    /// Adds unit suffixes to the cached field definitions, with the labels chosen by the project's
    /// unit system. The first label goes to the six length, width and height columns. The second,
    /// wrapped as " (x)", goes to the splash velocity column.
    /// </summary>
    internal static void ApplyUnitLabels()
    {
        string strings;
        string strings1;
        if (AppContext.MainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            strings = AppConstants.WarningCaption;
            strings1 = AppConstants.ImportLabel;
        }
        else
        {
            strings = AppConstants.QuestionCaption;
            strings1 = AppConstants.PrintLabel;
        }
        strings1 = string.Format(" ({0})", strings1);
        for (int i = 0; i < FormInlet.GetFieldDefinitions().Length; i = i + 1)
        {
            if (i == FormInlet.CurbHeightColumn || i == FormInlet.GrateWidthColumn || i == FormInlet.GrateLengthColumn || i == FormInlet.CurbLengthColumn || i == FormInlet.DrainWidthColumn || i == FormInlet.DrainLengthColumn)
            {
                FormInlet.GetFieldDefinitions()[i].WithSameUnits(strings);
            }
            else if (i == FormInlet.SplashVelocityColumn)
            {
                FormInlet.GetFieldDefinitions()[i].WithSameUnits(strings1);
            }
        }
    }

    /// <summary>
    /// Collects the inlet names referenced by links. Each object in project list 8 is cast to TLink
    /// and its inlet's Data[0] is read; null links, null inlets and empty names are skipped. Keys
    /// compare case-insensitively and every value is 1, so the result works as a set. A null
    /// project gives an empty dictionary.
    /// </summary>
    public static Dictionary<string, int> GetConnectedInletIds(TProject project)
    {
        Dictionary<string, int> dictionaries = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        if (project != null)
        {
            string inletName;
            foreach (KeyValuePair<string, TObject> entry in project.Lists[8])
            {
                inletName = ((TLink)entry.Value)?.Inlet?.Data[0];
                if (string.IsNullOrEmpty(inletName) || dictionaries.ContainsKey(inletName))
                {
                    continue;
                }
                dictionaries[inletName] = 1;
            }
        }
        return dictionaries;
    }

    internal static InputLine[] GetDefaultInlets()
    {
        if (defaultInlets == null)
        {
            FormInlet.BuildDefaultInlets();
        }
        return defaultInlets;
    }

    /// <summary>
    /// Builds one data line per type index. A TInlet with grate type GENERIC is formatted for each
    /// type, grate and drop grate get P_BAR-50 in its place, and the leading text up to the first
    /// space found from position 2 is cut off.
    /// </summary>
    private static void BuildDefaultInlets()
    {
        FormInlet.defaultInlets = new InputLine[FormInlet.InletTypeCodes.Length];
        int i;
        string line;
        TInlet genericInlet = new TInlet();
        genericInlet.Data[0] = "GENERIC";
        for (int j = 0; j < (int)FormInlet.InletTypeCodes.Length; j++)
        {
            genericInlet.InletType = j;
            line = genericInlet.FormatLine(' ', out _);
            if (j == FormInlet.DropGrateTypeIndex || j == FormInlet.GrateTypeIndex)
            {
                line = line.Replace("GENERIC", FormInlet.DefaultInletData[0]);
            }
            if (line != null)
            {
                if (line.Length > 2)
                {
                    // The search starts at 2, so a space in the first two characters is not used.
                    // For "ab cd ef" it finds the space at 2 and keeps " cd ef", space included.
                    // With no such space the line stays whole.
                    i = line.IndexOf(' ', 2);
                    if (i > 0)
                    {
                        line = line.Substring(i);
                    }
                }
            }
            FormInlet.defaultInlets[j] = new InputLine(line, DragState.Value0);
        }
    }
    #endregion


    /// <summary>
    /// CreateGraph must follow InitializeComponent because it copies pic's bounds. isLoading stays
    /// true until FormInlet_Shown has loaded the grid, so events raised during setup do not mark
    /// the form dirty.
    /// </summary>
    public FormInlet(FormMain mainForm)
    {
        this.HelpTopic = 258;
        this.formMain = mainForm;
        this.InitializeComponent();
        this.CreateGraph();
        this.pic.Visible = false;
        this.lblNoCurve.Visible = false;
        // Diversion is the starting curve kind, so GetCurveListIndex begins at list 15.
        this.optDiversion.Checked = true;
        this.setText();
        this.formMain = mainForm;
        this.isAccepted = false;
        this.isLoading = true;
        this.lstInlet.SetRowHeight(LayoutHelpers.ButtonHeight);
        this.lstInlet.SetSingleSelection(false);
        this.cmbCurves.Editable = true;
        this.CancelButton = this.btnCancel;
        this.AcceptButton = this.btnOK;
        FormMain.ApplyButtonTheme(this);
        this.attachEventHandlers();
    }

    /// <summary>
    /// Labels are built from localized text plus a unit label picked by the project's unit system.
    /// Splash velocity gets the second label, wrapped in parentheses.
    /// </summary>
    protected override void setText()
    {
        string str;
        string str1;
        if (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            str = AppConstants.WarningCaption;
            str1 = AppConstants.ImportLabel;
        }
        else
        {
            str = AppConstants.QuestionCaption;
            str1 = AppConstants.PrintLabel;
        }
        str1 = string.Format(" ({0})", str1);
        this.Text = Localizer2.GetLocalizedString("10681");
        this.lblList.Text = ProjectControl.ExportFolderLabel + AppConstants.ColonSeparator();
        this.lblName.Text = Localizer2.GetLocalizedString("22");
        this.lblType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();
        // Copies lblType's text, so it must stay after the line that sets it. The curb and drain
        // labels below copy the grate labels the same way.
        this.lblGrateType.Text = this.lblType.Text;
        this.lblGrateLength.Text = Localizer2.GetLocalizedString("1340") + str + AppConstants.ColonSeparator();
        this.lblGrateWidth.Text = Localizer2.GetLocalizedString("1159") + str + AppConstants.ColonSeparator();
        this.lblGrateOpenFrac.Text = Localizer2.GetLocalizedString("10675") + AppConstants.ColonSeparator();
        this.lblGrateSplashV.Text = Localizer2.GetLocalizedString("10676") + str1 + AppConstants.ColonSeparator();
        this.lblCurbLength.Text = this.lblGrateLength.Text;
        this.lblCurbHeight.Text = Localizer2.GetLocalizedString("3103") + str + AppConstants.ColonSeparator();
        this.lblCurbAngle.Text = Localizer2.GetLocalizedString("10677") + AppConstants.ColonSeparator();
        this.lblDrainWidth.Text = this.lblGrateWidth.Text;
        this.lblDrainLength.Text = this.lblGrateLength.Text;
        this.lblNoCurve.Text = Localizer2.GetLocalizedString("10682");
        this.lblCustomType.Text = Localizer2.GetLocalizedString("10683");
        this.optDiversion.Text = Localizer2.GetLocalizedString("10684");
        this.optRating.Text = Localizer2.GetLocalizedString("10685");
        this.lblCurveName.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("3008")) + AppConstants.ColonSeparator();
        this.ntpGrate.Text = Localizer2.GetLocalizedString("10667");
        this.ntpCurb.Text = Localizer2.GetLocalizedString("10668");
        this.ntpDrain.Text = Localizer2.GetLocalizedString("10670");
        this.ntpCustom.Text = Localizer2.GetLocalizedString("110");
        this.btnDel.Text = Localizer2.GetLocalizedString("3712");
        this.btnAdd.Text = Localizer2.GetLocalizedString("1162");
        this.btnOK.Text = Localizer2.GetLocalizedString("4");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
    }
    /// <summary>
    /// Any close that does not come through a successful btnOK_Click, including the close box and
    /// Cancel, reports Cancel.
    /// </summary>
    private void FormInlet_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this.isAccepted)
        {
            this.DialogResult = DialogResult.OK;
            return;
        }
        this.DialogResult = DialogResult.Cancel;
    }
    /// <summary>
    /// Fills the three combos in the same order as the type constants and option arrays, so
    /// SelectedIndex values map straight to type indices and array positions.
    /// </summary>
    private void FormInlet_Load(object sender, EventArgs e)
    {
        this.BackColor = NUIManager.Palette.Control;
        NUIManager.ApplyPalette(this);
        AppHelpers.ResizeCheckAndRadioButtons(this.ntpCustom);
        this.cmbType.items.AddTexts(FormInlet.GetInletTypeNames());
        this.cmbGrateType.items.AddTexts(FormInlet.GrateTypeOptions);
        this.cmbCurbAngle.items.AddTexts(FormInlet.CurbAngleOptions);
    }
    /// <summary>
    /// Refills cmbCurves from the project list chosen by the radio buttons: 15 for diversion, 17
    /// for rating.
    /// </summary>
    private void LoadCurveList()
    {
        this.cmbCurves.Items.Clear();
        this.formMain.GetProject().FillItemSink(this.cmbCurves, this.GetCurveListIndex());
    }
    private int GetCurveListIndex()
    {
        if (this.optDiversion.Checked)
        {
            return 15;
        }
        return 17;
    }
    /// <summary>
    /// Most text and selection changes share cmbCurves_TextChanged, which marks the form dirty and
    /// redraws the graph only when the curve combo is the sender. The numeric boxes also get
    /// HandleDecimalKeyPress to filter key presses.
    /// </summary>
    protected override void attachEventHandlers()
    {
        Load += new EventHandler(FormInlet_Load);
        FormClosing += new FormClosingEventHandler(FormInlet_FormClosing);
        lstInlet.KeyUp += new KeyEventHandler(lstInlet_KeyUp);
        lstInlet.MouseUp += new MouseEventHandler(lstInlet_MouseUp);
        txtCurbHeight.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        txtGrateLength.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        txtGrateWidth.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        txtGrateOpenFrac.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        txtGrateSplashV.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        txtCurbLength.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        txtCurbHeight.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.cmbCurbAngle.SelectedIndexChanged(new EventHandler(cmbCurves_TextChanged));
        txtDrainLength.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        txtDrainWidth.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        txtName.TextChanged += new EventHandler(cmbCurves_TextChanged);
        txtGrateLength.TextChanged += new EventHandler(cmbCurves_TextChanged);
        txtGrateWidth.TextChanged += new EventHandler(cmbCurves_TextChanged);
        txtGrateOpenFrac.TextChanged += new EventHandler(cmbCurves_TextChanged);
        txtGrateSplashV.TextChanged += new EventHandler(cmbCurves_TextChanged);
        txtCurbLength.TextChanged += new EventHandler(cmbCurves_TextChanged);
        txtCurbHeight.TextChanged += new EventHandler(cmbCurves_TextChanged);
        txtDrainLength.TextChanged += new EventHandler(cmbCurves_TextChanged);
        txtDrainWidth.TextChanged += new EventHandler(cmbCurves_TextChanged);
        this.cmbType.SelectedIndexChanged(new EventHandler(cmbType_SelectedIndexChanged));
        this.cmbGrateType.SelectedIndexChanged(new EventHandler(cmbGrateType_SelectedIndexChanged));
        optDiversion.CheckedChanged += new EventHandler(optRating_CheckedChanged);
        optRating.CheckedChanged += new EventHandler(optRating_CheckedChanged);
        cmbCurves.SelectedIndexChanged += new EventHandler(cmbCurves_TextChanged);
        cmbCurves.TextChanged += new EventHandler(cmbCurves_TextChanged);
        btnEditCurve.Click += new EventHandler(btnEditCurve_Click);
        btnAdd.Click += new EventHandler(btnAdd_Click);
        btnDel.Click += new EventHandler(btnDel_Click);
        btnOK.Click += new EventHandler(btnOK_Click);
        btnCancel.Click += new EventHandler(btnCancel_Click);
        this.Shown += new EventHandler(this.FormInlet_Shown);
    }
    /// <summary>
    /// Opens the curve editor for the current curve kind, with the combo's text preselected. j is 1
    /// for list 15 and 3 for list 17, the same CurveKindNames positions ShowCurveGraph uses. The
    /// caption gains the inlet ID when an inlet is loaded.
    /// </summary>
    private void btnEditCurve_Click(object sender, EventArgs e)
    {
        string curveName = this.cmbCurves.Text;
        int i = this.GetCurveListIndex();
        int j = i - 14;
        string caption = string.Concat(FormCurve.CurveKindNames[j], " ", Localizer2.GetLocalizedString("2655"));
        string iD = (this.lstInlet.Tag as TInlet)?.ID;
        if (iD != null)
        {
            caption = string.Concat(caption, AppConstants.ColonSeparator(), iD);
        }
        FormCurve formCurve = new FormCurve(AppContext.MainForm, true, caption, iD);
        formCurve.CurrentObjectType = i;
        formCurve.SelectedCurveId = curveName;
        // On Cancel the combo's own text is kept, so the list is still refreshed and that name
        // reselected.
        if (formCurve.ShowDialog() == DialogResult.OK)
        {
            curveName = formCurve.SelectedCurveId;
        }
        formCurve.Dispose();
        if (curveName != null)
        {
            if (curveName.Length > 0)
            {
                // Rebuilt from the current keys of list i, so curves added in the editor appear.
                this.cmbCurves.Items.Clear();
                foreach (string key in this.formMain.GetProject().Lists[i].Keys)
                {
                    this.cmbCurves.Items.Add(key);
                }
                this.cmbCurves.SelectMatchingItem(curveName);
            }
        }
    }
    /// <summary>
    /// Marks the form dirty only for user changes, then shows or hides the GENERIC-only fields.
    /// </summary>
    private void cmbGrateType_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (!this.isLoading)
        {
            this.isDirty = true;
        }
        this.UpdateGrateFieldsVisibility();
    }
    /// <summary>
    /// A type change updates the picture or graph, then the tab pages, then the selected tab.
    /// </summary>
    private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (!this.isLoading)
        {
            this.isDirty = true;
        }
        this.UpdatePicture();
        this.ShowTypeTabs();
        this.SelectTypeTab();
    }
    /// <summary>
    /// Removes all tab pages and adds only those for the chosen type; combination gets both grate
    /// and curb pages. The curb angle field is shown for curb and combination and hidden for drop
    /// curb.
    /// </summary>
    private void ShowTypeTabs()
    {
        this.ntc.TabPages.Clear();
        switch (this.cmbType.SelectedIndex())
        {
            case 0:
                this.ntc.TabPages.Add(this.ntpGrate);
                break;
            case 1:
                Label label = this.lblCurbAngle;
                this.cmbCurbAngle.Visible = true;
                label.Visible = true;
                this.ntc.TabPages.Add(this.ntpCurb);
                break;
            case 2:
                this.ntc.TabPages.Add(this.ntpGrate);
                Label label1 = this.lblCurbAngle;
                this.cmbCurbAngle.Visible = label1.Visible = true;
                this.ntc.TabPages.Add(this.ntpCurb);
                break;
            case 3:
                this.ntc.TabPages.Add(this.ntpDrain);
                break;
            case 4:
                this.ntc.TabPages.Add(this.ntpGrate);
                break;
            case 5:
                Label label2 = this.lblCurbAngle;
                bool flag = this.cmbCurbAngle.Visible = false;
                label2.Visible = flag;
                this.ntc.TabPages.Add(this.ntpCurb);
                break;
            case 6:
                this.ntc.TabPages.Add(this.ntpCustom);
                break;
        }
        this.UpdateGrateFieldsVisibility();
    }
    /// <summary>
    /// Open fraction and splash velocity are shown only for grate type index 7, GENERIC.
    /// </summary>
    private void UpdateGrateFieldsVisibility()
    {
        bool visible = this.cmbGrateType.SelectedIndex() == 7;
        this.lblGrateOpenFrac.Visible = visible;
        this.txtGrateOpenFrac.Visible = visible;
        this.lblGrateSplashV.Visible = visible;
        this.txtGrateSplashV.Visible = visible;
    }
    /// <summary>
    /// For the six fixed types the graph is hidden and a bundled picture is shown. For custom the
    /// picture box is hidden and ShowCurveGraph chooses between the graph and a message. Any other
    /// index clears the image.
    /// </summary>
    private void UpdatePicture()
    {
        this.pic.Visible = !(this.cmbType.SelectedIndex() == 6);
        if (this.pic.Visible)
        {
            this.Graph.Visible = false;
        }
        switch (this.cmbType.SelectedIndex())
        {
            default:
                {
                    this.pic.BackgroundImage = null;
                    break;
                }
            case 0:
                {
                    this.pic.BackgroundImage = Resources.grate1;
                    break;
                }
            case 1:
                {
                    this.pic.BackgroundImage = Resources.curbOpening1;
                    break;
                }
            case 2:
                {
                    this.pic.BackgroundImage = Resources.combination1;
                    break;
                }
            case 3:
                {
                    this.pic.BackgroundImage = Resources.slottedInlet1;
                    break;
                }
            case 4:
                {
                    this.pic.BackgroundImage = Resources.DropGrate1;
                    break;
                }
            case 5:
                {
                    this.pic.BackgroundImage = Resources.DropCurb1;
                    break;
                }
            case 6:
                {
                    this.ShowCurveGraph();
                    break;
                }
        }
    }
    /// <summary>
    /// Draws the selected curve of the chosen kind, or shows lblNoCurve when the combo is empty or
    /// names no curve in list 15 or 17. Layout and axis titles are set before the lookup, from the
    /// unit system name and, for rating, the length unit label.
    /// </summary>
    private void ShowCurveGraph()
    {
        TCurve tCurve = null;
        int i = 0;
        string curveName = this.cmbCurves.Text;
        if (!string.IsNullOrEmpty(curveName))
        {
            string strings;
            string str;
            string strings1 = string.Format(" ({0})", formMain.GetActiveProject().GetUnitSystemName());
            if (formMain.GetActiveProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
            {
                str = AppConstants.WarningCaption;
            }
            else
            {
                str = AppConstants.QuestionCaption;
            }
            if (optDiversion.Checked)
            {
                i = 15;
                strings = Localizer2.GetLocalizedString("10686") + strings1;
                str = string.Concat(FormCurve.CurveKindNames[1], " ", Localizer2.GetLocalizedString("2655"), AppConstants.ColonSeparator(), curveName);
            }
            else
            {
                i = 17;
                strings = Localizer2.GetLocalizedString("10687") + str;
                str = string.Concat(FormCurve.CurveKindNames[3], " ", Localizer2.GetLocalizedString("2655"), AppConstants.ColonSeparator(), curveName);
            }
            string str1 = Localizer2.GetLocalizedString("10688") + "\n" + strings1;
            // Looks the name up in the same list index that fills the combo for this kind.
            tCurve = formMain.GetProject().FindCurve(i, curveName);
            FormCurve.ConfigureGraphLayout(Graph, strings, str1, str, false, formMain);
            Graph.PeGrid.Option.AxisNumberSpacing = 2;
        }
        if (tCurve == null)
        {
            if (string.IsNullOrEmpty(curveName))
            {
                lblNoCurve.Text = Localizer2.GetLocalizedString("10682");
            }
            else
            {
                lblNoCurve.Text = string.Format(Localizer2.GetLocalizedString("2874"), Localizer2.GetLocalizedString("2655"), curveName);
            }
            // Centers the message in the space to the right of txtName. With the initial sizes,
            // 331 + (623 - 331 - 66) / 2 gives 444.
            lblNoCurve.Left = txtName.Right + (ClientRectangle.Width - txtName.Right - lblNoCurve.Width) / 2;
            Graph.Visible = false;
            pic.Visible = false;
            lblNoCurve.Visible = true;
            return;
        }
        Graph.Visible = true;
        pic.Visible = false;
        lblNoCurve.Visible = false;
        FormCurve.PlotSingleCurve(Graph, tCurve, i);
    }
    private void SelectTypeTab()
    {
        int i = 0;
        switch (this.cmbType.SelectedIndex())
        {
            case 0:
                i = 0;
                break;
            case 1:
                i = 1;
                break;
            case 2:
                i = 0;
                break;
            case 3:
                i = 2;
                break;
            case 4:
                i = 0;
                break;
            case 5:
                i = 1;
                break;
            case 6:
                i = 3;
                break;
        }
        this.ntc.SelectedIndex = i;
    }
    /// <summary>
    /// Refresh paints the form before the load starts. isLoading is cleared only after the grid is
    /// filled and the first selection is shown.
    /// </summary>
    private void FormInlet_Shown(object sender, EventArgs e)
    {
        try
        {
            this.Refresh();
            this.LoadInlets();
            this.lstInlet_MouseUp(this.lstInlet, null);
            this.ActiveControl = this.lstInlet;
            this.isLoading = false;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }
    /// <summary>
    /// GetIdMaps replaces both maps through its out parameters. FillGrid then fills the grid,
    /// passing selectedInletList, and the MouseUp call shows the resulting selection. The wait
    /// cursor is reset even if loading throws.
    /// </summary>
    private void LoadInlets()
    {
        try
        {
            if (this.nameMap != null)
            {
                this.nameMap.Clear();
            }
            if (this.currentIds != null)
            {
                this.currentIds.Clear();
            }
            AppHelpers.ShowWaitCursor();
            this.formMain.GetActiveProject().GetIdMaps(36, out this.currentIds, out this.nameMap);
            this.formMain.GetActiveProject().FillGrid(this.lstInlet, 36, this.selectedInletList);
            this.lstInlet_MouseUp(null, null);
            this.lstInlet.Visible = true;
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }
    /// <summary>
    /// Shared by many controls: marks the form dirty outside loading, and redraws the graph only
    /// for the curve combo.
    /// </summary>
    private void cmbCurves_TextChanged(object sender, EventArgs e)
    {
        if (!this.isLoading)
        {
            this.isDirty = true;
        }
        if (sender == this.cmbCurves)
        {
            this.ShowCurveGraph();
        }
    }
    /// <summary>
    /// Both radio buttons use this handler. The curve list is refilled for the chosen kind before
    /// the graph is redrawn.
    /// </summary>
    private void optRating_CheckedChanged(object sender, EventArgs e)
    {
        if (!this.isLoading)
        {
            this.isDirty = true;
        }
        this.LoadCurveList();
        this.ShowCurveGraph();
    }
    /// <summary>
    /// Stores the shown inlet's edits, if any. When StoreInlet refuses, the grid is reset to the
    /// inlet being edited, found by its ID, so the user stays on it. Callers stop on false.
    /// </summary>
    private bool CommitPendingChanges()
    {
        if (this.isDirty)
        {
            string iD = null;
            TInlet tag = this.lstInlet.Tag as TInlet;
            if (tag != null)
            {
                iD = tag.ID;
            }
            if (!this.StoreInlet())
            {
                this.lstInlet.DeselectAll();
                this.lstInlet.SelectByName(iD, this.formMain.GetProject().CurrentItem[36]);
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Runs on every selection change, including keys and calls with null arguments. Pending edits
    /// are stored first. Exactly one selected row becomes the project's current item and has its
    /// inlet loaded. Zero or several rows clear the Tag and disable editing, so StoreInlet then has
    /// nothing to write.
    /// </summary>
    private void lstInlet_MouseUp(object sender, MouseEventArgs e)
    {
        if (!this.CommitPendingChanges())
        {
            return;
        }
        if (this.lstInlet.GetSelectedItems().Count <= 1 && this.lstInlet.GetSelectedItems().Count != 0)
        {
            if (this.lstInlet.GetSelectedItems().Count == 1)
            {
                this.EnableEditing(true);
                ListItem listItem = this.lstInlet.GetSelectedItems()[0];
                this.formMain.GetProject().CurrentItem[36] = listItem.GetIndex();
                TInlet untyped = listItem.Value as TInlet;
                if (untyped != null)
                {
                    this.ShowInlet(untyped);
                    this.btnDel.Enabled = true;
                }
                else
                {
                    this.EnableEditing(false);
                }
                this.Refresh();
            }
            return;
        }
        this.lstInlet.Tag = null;
        this.EnableEditing(false);
        this.lstInlet.Refresh();
    }
    private void EnableEditing(bool enabled)
    {
        this.txtName.Enabled = enabled;
        this.cmbType.Enabled = enabled;
        this.optDiversion.Enabled = this.optRating.Enabled = enabled;
        this.ntc.Enabled = enabled;
    }
    /// <summary>
    /// Ctrl+A selects every row, which disables editing through lstInlet_MouseUp. Navigation keys
    /// also go through lstInlet_MouseUp, so keyboard moves load the inlet like clicks do.
    /// </summary>
    private void lstInlet_KeyUp(object sender, KeyEventArgs e)
    {
        bool ctrlDown = (ModifierKeys == Keys.Control);
        if (e.KeyCode == Keys.A & ctrlDown)
        {
            this.lstInlet.SelectAll();
            this.lstInlet_MouseUp(this.lstInlet, null);
            return;
        }
        if (e.KeyCode == Keys.Delete)
        {
            this.btnDel_Click(this.btnDel, null);
        }
        if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Next || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
        {
            this.lstInlet_MouseUp(sender, null);
        }
    }
    /// <summary>
    /// When either realtime run manager check is true, only ShowHelp runs. Otherwise pending edits
    /// must store successfully before a new inlet is added.
    /// </summary>
    private void btnAdd_Click(object sender, EventArgs e)
    {
        if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
        {
            if (this.isDirty && !this.StoreInlet())
            {
                return;
            }
            this.AddNewInlet();
            this.EnableEditing(true);
            this.txtName.Focus();
            return;
        }
        this.formMain.GetRealtimeRunManager().ShowHelp();
    }
    /// <summary>
    /// The new ID comes from MakeUniqueId with prefix Inlet and both maps. It is mapped to itself
    /// in both maps, so ApplyRenames skips it. ShowInlet runs before the row is added and selected,
    /// so the Tag already holds the new inlet.
    /// </summary>
    private void AddNewInlet()
    {
        TInlet tInlet = new TInlet();
        tInlet.ID = FormAquifer.MakeUniqueId(DefaultIdPrefix, this.nameMap, this.currentIds);
        this.nameMap.Add(tInlet.ID, tInlet.ID);
        this.currentIds.Add(tInlet.ID, tInlet.ID);
        this.ShowInlet(tInlet);
        FormTransect.AddAndSelect(this.lstInlet, tInlet);
        this.hasChanges = true;
    }
    /// <summary>
    /// isDirty is cleared before lstInlet_MouseUp, which would otherwise try to store the removed
    /// inlet's unsaved edits.
    /// </summary>
    private void btnDel_Click(object sender, EventArgs e)
    {
        FormTransect.RemoveSelectedEntries(this.lstInlet, this.currentIds, this.nameMap);
        this.isDirty = false;
        this.lstInlet_MouseUp(null, null);
        this.hasChanges = true;
    }
    /// <summary>
    /// Closes only after SaveChanges succeeds. The project's current inlet and the selection text
    /// are then recorded, and isAccepted makes FormClosing report OK.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        if (!this.SaveChanges())
        {
            return;
        }
        // Runs only after the grid has been written to list 36.
        this.formMain.ApplyStableStateAt(36);
        this.formMain.GetProject().CurrentItem[36] = this.lstInlet.GetSelectedRow();
        this.formMain.RefreshAttributesAsync();
        this.selectedInletList = this.lstInlet.GetSelectedText();
        this.isAccepted = true;
        this.Close();
    }
    /// <summary>
    /// Disables the form while saving and re-enables it in finally, also on the early returns,
    /// unless it was disposed meanwhile. First pending edits are stored. If anything changed,
    /// removed inlets are confirmed, renames applied and the grid's objects written to list 36. Any
    /// exception is shown and counts as failure.
    /// </summary>
    private bool SaveChanges()
    {
        bool saved;
        try
        {
            try
            {
                this.Enabled = false;
                if (this.isDirty && !this.StoreInlet())
                {
                    saved = false;
                }
                else
                {
                    if (this.hasChanges)
                    {
                        if (!this.ConfirmRemovedInlets())
                        {
                            return false;
                        }
                        this.ApplyRenames();
                        FormTransect.StoreListObjects(this.lstInlet, 36);
                    }
                    // Cleared after success, so a later save with no new changes skips the rename
                    // and removal steps.
                    this.hasChanges = false;
                    return true;
                }
            }
            catch (Exception exception)
            {
                AppHelpers.ShowErrorDialog(exception, null);
                saved = false;
            }
        }
        finally
        {
            if (!this.IsDisposed)
            {
                this.Enabled = true;
            }
        }
        return saved;
    }
    /// <summary>
    /// Each map entry whose two names differ is passed to RenameInletIds, value first and key
    /// second; entries mapped to themselves are skipped.
    /// </summary>
    private void ApplyRenames()
    {
        foreach (KeyValuePair<string, string> entry in this.nameMap)
        {
            if (entry.Key == entry.Value)
            {
                continue;
            }
            this.formMain.GetProject().RenameInletIds(entry.Value, entry.Key);
        }
    }
    /// <summary>
    /// Finds inlets in list 36 that are no longer among the current IDs and asks about them with
    /// Yes, No and Cancel. Yes passes each removed ID with an empty string to RenameInletIds and
    /// reports the summed return values. No skips that step but lets the save go on. Cancel returns
    /// false and stops the save.
    /// </summary>
    private bool ConfirmRemovedInlets()
    {
        string message;
        DlgResult dlgResult;
        bool clearReferences = true;
        Dictionary<string, int> removedIds = FormAquifer.FindRemovedIds(36, this.currentIds, out string removedId);
        if (removedIds.Count == 0)
        {
            return true;
        }
        // A single removal is named through the out ID. Several are reported by count together
        // with the lowercased list label.
        if (removedIds.Count == 1)
        {
            message = string.Format(Localizer2.GetLocalizedString("10689"), removedId);
        }
        else
        {
            message = string.Format(Localizer2.GetLocalizedString("7877"), removedIds.Count, ProjectControl.ExportFolderLabel.ToLower());
        }
        message = message + "\r\n\r\n" + Localizer2.GetLocalizedString("10690");
        dlgResult = FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.YesNoCancel, MessageBoxIcon.Question);
        if (dlgResult == DlgResult.No)
        {
            clearReferences = false;
        }
        else if (dlgResult == DlgResult.Cancel)
        {
            return false;
        }
        if (clearReferences)
        {
            int clearedCount = 0;
            foreach (string key in removedIds.Keys)
            {
                clearedCount = clearedCount + this.formMain.GetProject().RenameInletIds(key, string.Empty);
            }
            FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("5406"), clearedCount), this.Text, MessageBoxIcon.Asterisk);
        }
        return true;
    }
    /// <summary>
    /// Clears isAccepted, so FormClosing reports Cancel.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.isAccepted = false;
        this.Close();
    }
    /// <summary>
    /// Copies every data column into the controls whatever the type, so fields of other types
    /// survive a type switch. isLoading keeps the change events raised here from setting isDirty,
    /// and both flags are reset at the end.
    /// </summary>
    private void ShowInlet(TInlet inlet)
    {
        this.isLoading = true;
        this.lstInlet.Tag = inlet;
        this.originalName = inlet.ID;
        this.txtName.Text = inlet.ID;
        this.cmbType.SelectedIndex(inlet.InletType);
        this.cmbGrateType.SelectedIndex(AppHelpers.IndexOfTrimmedMatch(inlet.Data[0], FormInlet.GrateTypeOptions));
        this.txtGrateLength.Text = inlet.Data[1];
        this.txtGrateWidth.Text = inlet.Data[2];
        this.txtGrateOpenFrac.Text = inlet.Data[3];
        this.txtGrateSplashV.Text = inlet.Data[4];
        this.txtCurbLength.Text = inlet.Data[5];
        this.txtCurbHeight.Text = inlet.Data[6];
        this.cmbCurbAngle.SelectedIndex(AppHelpers.IndexOfTrimmedMatch(inlet.Data[7], FormInlet.CurbAngleOptions));
        this.txtDrainLength.Text = inlet.Data[8];
        this.txtDrainWidth.Text = inlet.Data[9];
        // For custom inlets, the diversion curve is used when it names an existing curve in list
        // 15; otherwise the rating curve is used if found in list 17. With neither, the combo
        // stays empty and the radio buttons keep their last state.
        if (inlet.InletType == 6)
        {
            this.cmbCurves.Text = string.Empty;
            string item = inlet.Data[FormInlet.DiversionCurveColumn];
            if (!string.IsNullOrEmpty(item) && this.formMain.GetProject().Lists[15].ContainsKey(item))
            {
                // Checked is set before LoadCurveList, so the list is filled for the matching
                // kind.
                this.optDiversion.Checked = true;
                this.LoadCurveList();
                this.cmbCurves.Text = item;
                this.ShowCurveGraph();
            }
            else
            {
                item = inlet.Data[FormInlet.RatingCurveColumn];
                if (!string.IsNullOrEmpty(item) && this.formMain.GetProject().Lists[17].ContainsKey(item))
                {
                    this.optRating.Checked = true;
                    this.LoadCurveList();
                    this.cmbCurves.Text = item;
                    this.ShowCurveGraph();
                }
            }
        }
        this.isDirty = false;
        this.isLoading = false;
    }
    /// <summary>
    /// Calls ShowHelp and returns false when either realtime run manager check is true. Returns
    /// true and does nothing when no inlet is shown, and false when the name fails validation.
    /// Otherwise it renames the grid entry if the trimmed name changed and writes columns 0 to 9
    /// into the Tag inlet, plus the curve columns for custom inlets.
    /// </summary>
    private bool StoreInlet()
    {
        if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
        {
            TInlet tag = (TInlet)this.lstInlet.Tag;
            if (tag == null)
            {
                return true;
            }
            if (!this.ValidateName(true))
            {
                return false;
            }
            string newName = this.txtName.Text.Trim();
            if (newName != this.originalName)
            {
                FormTransect.RenameEntry(this.lstInlet, this.originalName, newName, this.nameMap, this.currentIds);
            }
            tag.ID = this.txtName.Text;
            tag.InletType = this.cmbType.SelectedIndex();
            tag.Data[0] = this.cmbGrateType.Text;
            // Empty numeric boxes are stored as "0".
            tag.Data[1] = this.GetValueOrZero(this.txtGrateLength);
            tag.Data[2] = this.GetValueOrZero(this.txtGrateWidth);
            tag.Data[3] = this.GetValueOrZero(this.txtGrateOpenFrac);
            tag.Data[4] = this.GetValueOrZero(this.txtGrateSplashV);
            tag.Data[5] = this.GetValueOrZero(this.txtCurbLength);
            tag.Data[6] = this.GetValueOrZero(this.txtCurbHeight);
            tag.Data[7] = this.cmbCurbAngle.Text;
            tag.Data[8] = this.GetValueOrZero(this.txtDrainLength);
            tag.Data[9] = this.GetValueOrZero(this.txtDrainWidth);
            // Only the column for the selected curve kind keeps a name and the other is cleared,
            // so ShowInlet picks the same kind on reload. Non-custom inlets keep whatever curve
            // names they had.
            if (tag.InletType == 6)
            {
                if (this.optDiversion.Checked)
                {
                    tag.Data[FormInlet.DiversionCurveColumn] = this.cmbCurves.Text.Trim();
                    tag.Data[FormInlet.RatingCurveColumn] = string.Empty;
                }
                else
                {
                    tag.Data[FormInlet.RatingCurveColumn] = this.cmbCurves.Text.Trim();
                    tag.Data[FormInlet.DiversionCurveColumn] = string.Empty;
                }
            }
            this.isDirty = false;
            // Marks the list as changed, so SaveChanges writes it back.
            this.hasChanges = true;
            return true;
        }
        this.formMain.GetRealtimeRunManager().ShowHelp();
        return false;
    }
    /// <summary>
    /// Checks the trimmed name in order: not empty, no separator characters, and not already in
    /// nameMap unless it is the inlet's original name. Each failure focuses txtName; showMessages
    /// only controls whether a message box appears.
    /// </summary>
    private bool ValidateName(bool showMessages)
    {
        string name = this.txtName.Text;
        if (name != null)
        {
            name = name.Trim();
        }
        if (string.IsNullOrEmpty(name))
        {
            if (showMessages)
            {
                FormMessage.ShowTextWithCaptionAndIcon(AppHelpers.FormatCaption(this.lblName.Text), this.Text, MessageBoxIcon.Hand);
            }
            this.txtName.Focus();
            return false;
        }
        if (AppHelpers.ContainsSeparatorChars(name))
        {
            if (showMessages)
            {
                AppHelpers.ShowFailureMessage();
            }
            this.txtName.Focus();
            this.txtName.SelectAll();
            return false;
        }
        if (name != this.originalName && this.nameMap.ContainsKey(name))
        {
            if (showMessages)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4942"), MessageBoxIcon.Hand);
            }
            this.txtName.Focus();
            this.txtName.SelectAll();
            return false;
        }
        return true;
    }
    /// <summary>
    /// Trims the box text and turns an empty result into "0": "  " gives "0" and " 2.5 " gives
    /// "2.5".
    /// </summary>
    private string GetValueOrZero(NTextBox textBox)
    {
        string value = textBox.Text.Trim();
        if (string.IsNullOrEmpty(value))
        {
            value = "0";
        }
        return value;
    }
    /// <summary>
    /// Copies pic's bounds and is brought to the front, so both controls occupy the same spot and
    /// the code toggles their Visible flags.
    /// </summary>
    private void CreateGraph()
    {
        this.Graph = new Pesgo();
        this.Graph.Name = "Graph";
        this.Graph.Bounds = this.pic.Bounds;
        this.Graph.TabIndex = 50;
        this.Controls.Add(this.Graph);
        this.Graph.BringToFront();
        this.Graph.Visible = false;
    }
    /// <summary>
    /// Switches the grid to single selection and reshapes the OK button to show hintText, ending 6
    /// pixels left of Cancel. The hover handlers then swap the button's image.
    /// </summary>
    internal void ShowOkHint(string hintText)
    {
        this.lstInlet.SetSingleSelection(true);
        int right = this.btnCancel.Left - 6;
        FormPattern.FitOkButton(this.btnOK, hintText, right, true);
        this.btnOK.MouseEnter += new EventHandler(this.btnOK_MouseEnter);
        this.btnOK.MouseLeave += new EventHandler(this.btnOK_MouseLeave);
    }
    private void btnOK_MouseLeave(object sender, EventArgs e)
    {
        if (this.btnOK.Image != null)
        {
            this.btnOK.Image = this.normalImage;
        }
    }
    /// <summary>
    /// On the first hover the current image is kept as normalImage and a hover image is built;
    /// later hovers reuse both. Nothing happens when the button has no image.
    /// </summary>
    private void btnOK_MouseEnter(object sender, EventArgs e)
    {
        if (this.btnOK.Image != null)
        {
            if (this.hoverImage == null)
            {
                this.normalImage = this.btnOK.Image;
                this.hoverImage = FormPattern.CreateHoverImage(this.btnOK);
            }
            this.btnOK.Image = this.hoverImage;
        }
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Builds and places the controls. The placeholder label, tab and button texts set here are
    /// replaced by setText.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(FormInlet));
        this.lblList = new Label();
        this.btnAdd = new NButton();
        this.btnDel = new NButton();
        this.lblType = new Label();
        this.lblName = new Label();
        this.btnOK = new NButton();
        this.pic = new PictureBox();
        this.btnCancel = new NButton();
        this.cmbType = new ItemGridControl();
        this.txtName = new CaptionTextBox();
        this.ntc = new Control4();
        this.ntpGrate = new NTabPage();
        this.txtGrateSplashV = new CaptionTextBox();
        this.lblGrateSplashV = new Label();
        this.txtGrateOpenFrac = new CaptionTextBox();
        this.lblGrateOpenFrac = new Label();
        this.txtGrateWidth = new CaptionTextBox();
        this.txtGrateLength = new CaptionTextBox();
        this.cmbGrateType = new ItemGridControl();
        this.lblGrateWidth = new Label();
        this.lblGrateLength = new Label();
        this.lblGrateType = new Label();
        this.ntpCurb = new NTabPage();
        this.cmbCurbAngle = new ItemGridControl();
        this.lblCurbAngle = new Label();
        this.txtCurbHeight = new CaptionTextBox();
        this.lblCurbHeight = new Label();
        this.txtCurbLength = new CaptionTextBox();
        this.lblCurbLength = new Label();
        this.ntpDrain = new NTabPage();
        this.txtDrainWidth = new CaptionTextBox();
        this.lblDrainWidth = new Label();
        this.txtDrainLength = new CaptionTextBox();
        this.lblDrainLength = new Label();
        this.ntpCustom = new NTabPage();
        this.btnEditCurve = new NButton();
        this.optRating = new NRadioButton();
        this.cmbCurves = new ComboBoxWithDefaultText();
        this.lblCurveName = new Label();
        this.optDiversion = new NRadioButton();
        this.lblCustomType = new Label();
        this.lstInlet = new ItemGrid();
        this.tColumn1 = new SerializableTextColumn();
        this.imgs = new ImageList(this.components);
        this.lblNoCurve = new Label();
        ((System.ComponentModel.ISupportInitialize)this.pic).BeginInit();
        this.ntc.SuspendLayout();
        this.ntpGrate.SuspendLayout();
        this.ntpCurb.SuspendLayout();
        this.ntpDrain.SuspendLayout();
        this.ntpCustom.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this.lstInlet).BeginInit();
        base.SuspendLayout();
        this.lblList.AutoSize = true;
        this.lblList.Location = new Point(FormInlet.LabelLeftOffset, 9);
        this.lblList.Name = "lblList";
        this.lblList.Size = new Size(57, 13);
        this.lblList.TabIndex = 86;
        this.lblList.Text = "Transects:";
        this.btnAdd.Location = new Point(15, 402);
        this.btnAdd.Name = "btnAdd";
        this.btnAdd.Size = new Size(75, 23);
        this.btnAdd.TabIndex = 84;
        this.btnAdd.Text = "&Add";
        this.btnAdd.UseVisualStyleBackColor = false;
        this.btnDel.Location = new Point(96, 402);
        this.btnDel.Name = "btnDel";
        this.btnDel.Size = new Size(75, 23);
        this.btnDel.TabIndex = 85;
        this.btnDel.Text = "&Del";
        this.btnDel.UseVisualStyleBackColor = false;
        this.lblType.AutoSize = true;
        this.lblType.Location = new Point(179, 48);
        this.lblType.Name = "lblType";
        this.lblType.Size = new Size(30, 13);
        this.lblType.TabIndex = 93;
        this.lblType.Text = "type:";
        this.lblName.AutoSize = true;
        this.lblName.Location = new Point(179, 9);
        this.lblName.Name = "lblName";
        this.lblName.Size = new Size(38, 13);
        this.lblName.TabIndex = 92;
        this.lblName.Text = "Name:";
        this.btnOK.Location = new Point(455, 402);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(75, 23);
        this.btnOK.TabIndex = 90;
        this.btnOK.Text = "&OK";
        this.pic.BackgroundImageLayout = ImageLayout.Stretch;
        this.pic.Location = new Point(348, 16);
        this.pic.Name = "pic";
        this.pic.Size = new Size(263, 182);
        this.pic.TabIndex = 17;
        this.pic.TabStop = false;
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(536, 402);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 91;
        this.btnCancel.Text = "&Cancel";
        this.cmbType.IsHighlighted(false);
        this.cmbType.HighlightColor(Color.White);
        this.cmbType.Caption(null);
        this.cmbType.PopupWidth(149);
        this.cmbType.IsActive(true);
        this.cmbType.Location = new Point(182, 64);
        this.cmbType.Name = "cmbType";
        this.cmbType.Size = new Size(149, 20);
        this.cmbType.TabIndex = 88;
        this.txtName.Caption = null;
        this.txtName.SetPasteFilterEnabled(false);
        this.txtName.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.txtName.Location = new Point(182, 25);
        this.txtName.Name = "txtName";
        this.txtName.Size = new Size(149, 18);
        this.txtName.TabIndex = 87;
        this.ntc.CloseTabOnMiddleClick = false;
        this.ntc.Controls.Add(this.ntpGrate);
        this.ntc.Controls.Add(this.ntpCurb);
        this.ntc.Controls.Add(this.ntpDrain);
        this.ntc.Controls.Add(this.ntpCustom);
        this.ntc.HasArrows = false;
        this.ntc.Location = new Point(182, 187);
        this.ntc.Name = "ntc";
        this.ntc.Padding = new Padding(4, 29, 4, 4);
        this.ntc.Selectable = true;
        this.ntc.SelectedIndex = 0;
        this.ntc.ShowFocusRect = false;
        this.ntc.Size = new Size(429, 206);
        this.ntc.TabCurveWidth = 0;
        this.ntc.TabFitMode = default(Nevron.UI.WinForm.Controls.TabFitMode);
        this.ntc.TabIndex = 89;
        this.ntpGrate.Controls.Add(this.txtGrateSplashV);
        this.ntpGrate.Controls.Add(this.lblGrateSplashV);
        this.ntpGrate.Controls.Add(this.txtGrateOpenFrac);
        this.ntpGrate.Controls.Add(this.lblGrateOpenFrac);
        this.ntpGrate.Controls.Add(this.txtGrateWidth);
        this.ntpGrate.Controls.Add(this.txtGrateLength);
        this.ntpGrate.Controls.Add(this.cmbGrateType);
        this.ntpGrate.Controls.Add(this.lblGrateWidth);
        this.ntpGrate.Controls.Add(this.lblGrateLength);
        this.ntpGrate.Controls.Add(this.lblGrateType);
        this.ntpGrate.Location = new Point(4, 29);
        this.ntpGrate.Name = "ntpGrate";
        this.ntpGrate.Size = new Size(421, 173);
        this.ntpGrate.TabIndex = 12;
        this.ntpGrate.Text = "Grate";
        this.txtGrateSplashV.Caption = null;
        this.txtGrateSplashV.SetPasteFilterEnabled(false);
        this.txtGrateSplashV.Location = new Point(228, 142);
        this.txtGrateSplashV.Name = "txtGrateSplashV";
        this.txtGrateSplashV.Size = new Size(76, 18);
        this.txtGrateSplashV.TabIndex = 58;
        this.lblGrateSplashV.AutoSize = true;
        this.lblGrateSplashV.Location = new Point(13, 142);
        this.lblGrateSplashV.Name = "lblGrateSplashV";
        this.lblGrateSplashV.Size = new Size(61, 13);
        this.lblGrateSplashV.TabIndex = 59;
        this.lblGrateSplashV.Text = "Roughness";
        this.txtGrateOpenFrac.Caption = null;
        this.txtGrateOpenFrac.SetPasteFilterEnabled(false);
        this.txtGrateOpenFrac.Location = new Point(228, 111);
        this.txtGrateOpenFrac.Name = "txtGrateOpenFrac";
        this.txtGrateOpenFrac.Size = new Size(76, 18);
        this.txtGrateOpenFrac.TabIndex = 56;
        this.lblGrateOpenFrac.AutoSize = true;
        this.lblGrateOpenFrac.Location = new Point(13, 111);
        this.lblGrateOpenFrac.Name = "lblGrateOpenFrac";
        this.lblGrateOpenFrac.Size = new Size(61, 13);
        this.lblGrateOpenFrac.TabIndex = 57;
        this.lblGrateOpenFrac.Text = "Roughness";
        this.txtGrateWidth.Caption = null;
        this.txtGrateWidth.SetPasteFilterEnabled(false);
        this.txtGrateWidth.Location = new Point(228, 80);
        this.txtGrateWidth.Name = "txtGrateWidth";
        this.txtGrateWidth.Size = new Size(76, 18);
        this.txtGrateWidth.TabIndex = 52;
        this.txtGrateLength.Caption = null;
        this.txtGrateLength.SetPasteFilterEnabled(false);
        this.txtGrateLength.Location = new Point(228, 49);
        this.txtGrateLength.Name = "txtGrateLength";
        this.txtGrateLength.Size = new Size(76, 18);
        this.txtGrateLength.TabIndex = 51;
        this.cmbGrateType.IsHighlighted(false);
        this.cmbGrateType.HighlightColor(Color.White);
        this.cmbGrateType.Caption(null);
        this.cmbGrateType.PopupWidth(140);
        this.cmbGrateType.IsActive(true);
        this.cmbGrateType.Location = new Point(228, 18);
        this.cmbGrateType.Name = "cmbGrateType";
        this.cmbGrateType.Size = new Size(140, 20);
        this.cmbGrateType.TabIndex = 50;
        this.lblGrateWidth.AutoSize = true;
        this.lblGrateWidth.Location = new Point(13, 80);
        this.lblGrateWidth.Name = "lblGrateWidth";
        this.lblGrateWidth.Size = new Size(61, 13);
        this.lblGrateWidth.TabIndex = 55;
        this.lblGrateWidth.Text = "Roughness";
        this.lblGrateLength.AutoSize = true;
        this.lblGrateLength.Location = new Point(13, 49);
        this.lblGrateLength.Name = "lblGrateLength";
        this.lblGrateLength.Size = new Size(66, 13);
        this.lblGrateLength.TabIndex = 54;
        this.lblGrateLength.Text = "Void fraction";
        this.lblGrateType.AutoSize = true;
        this.lblGrateType.Location = new Point(13, 18);
        this.lblGrateType.Name = "lblGrateType";
        this.lblGrateType.Size = new Size(56, 13);
        this.lblGrateType.TabIndex = 53;
        this.lblGrateType.Text = "Thickness";
        this.ntpCurb.Controls.Add(this.cmbCurbAngle);
        this.ntpCurb.Controls.Add(this.lblCurbAngle);
        this.ntpCurb.Controls.Add(this.txtCurbHeight);
        this.ntpCurb.Controls.Add(this.lblCurbHeight);
        this.ntpCurb.Controls.Add(this.txtCurbLength);
        this.ntpCurb.Controls.Add(this.lblCurbLength);
        this.ntpCurb.Location = new Point(4, 29);
        this.ntpCurb.Name = "ntpCurb";
        this.ntpCurb.Size = new Size(421, 173);
        this.ntpCurb.TabIndex = 13;
        this.ntpCurb.Text = "Curb opening";
        this.cmbCurbAngle.IsHighlighted(false);
        this.cmbCurbAngle.HighlightColor(Color.White);
        this.cmbCurbAngle.Caption(null);
        this.cmbCurbAngle.PopupWidth(140);
        this.cmbCurbAngle.IsActive(true);
        this.cmbCurbAngle.Location = new Point(228, 80);
        this.cmbCurbAngle.Name = "cmbCurbAngle";
        this.cmbCurbAngle.Size = new Size(140, 20);
        this.cmbCurbAngle.TabIndex = 64;
        this.lblCurbAngle.AutoSize = true;
        this.lblCurbAngle.Location = new Point(13, 80);
        this.lblCurbAngle.Name = "lblCurbAngle";
        this.lblCurbAngle.Size = new Size(56, 13);
        this.lblCurbAngle.TabIndex = 65;
        this.lblCurbAngle.Text = "Thickness";
        this.txtCurbHeight.Caption = null;
        this.txtCurbHeight.SetPasteFilterEnabled(false);
        this.txtCurbHeight.Location = new Point(228, 49);
        this.txtCurbHeight.Name = "txtCurbHeight";
        this.txtCurbHeight.Size = new Size(76, 18);
        this.txtCurbHeight.TabIndex = 62;
        this.lblCurbHeight.AutoSize = true;
        this.lblCurbHeight.Location = new Point(13, 49);
        this.lblCurbHeight.Name = "lblCurbHeight";
        this.lblCurbHeight.Size = new Size(61, 13);
        this.lblCurbHeight.TabIndex = 63;
        this.lblCurbHeight.Text = "Roughness";
        this.txtCurbLength.Caption = null;
        this.txtCurbLength.SetPasteFilterEnabled(false);
        this.txtCurbLength.Location = new Point(228, 18);
        this.txtCurbLength.Name = "txtCurbLength";
        this.txtCurbLength.Size = new Size(76, 18);
        this.txtCurbLength.TabIndex = 60;
        this.lblCurbLength.AutoSize = true;
        this.lblCurbLength.Location = new Point(13, 18);
        this.lblCurbLength.Name = "lblCurbLength";
        this.lblCurbLength.Size = new Size(61, 13);
        this.lblCurbLength.TabIndex = 61;
        this.lblCurbLength.Text = "Roughness";
        this.ntpDrain.Controls.Add(this.txtDrainWidth);
        this.ntpDrain.Controls.Add(this.lblDrainWidth);
        this.ntpDrain.Controls.Add(this.txtDrainLength);
        this.ntpDrain.Controls.Add(this.lblDrainLength);
        this.ntpDrain.Location = new Point(4, 29);
        this.ntpDrain.Name = "ntpDrain";
        this.ntpDrain.Size = new Size(421, 173);
        this.ntpDrain.TabIndex = 14;
        this.ntpDrain.Text = "Slotted drain";
        this.txtDrainWidth.Caption = null;
        this.txtDrainWidth.SetPasteFilterEnabled(false);
        this.txtDrainWidth.Location = new Point(228, 49);
        this.txtDrainWidth.Name = "txtDrainWidth";
        this.txtDrainWidth.Size = new Size(76, 18);
        this.txtDrainWidth.TabIndex = 66;
        this.lblDrainWidth.AutoSize = true;
        this.lblDrainWidth.Location = new Point(13, 49);
        this.lblDrainWidth.Name = "lblDrainWidth";
        this.lblDrainWidth.Size = new Size(61, 13);
        this.lblDrainWidth.TabIndex = 67;
        this.lblDrainWidth.Text = "Roughness";
        this.txtDrainLength.Caption = null;
        this.txtDrainLength.SetPasteFilterEnabled(false);
        this.txtDrainLength.Location = new Point(228, 18);
        this.txtDrainLength.Name = "txtDrainLength";
        this.txtDrainLength.Size = new Size(76, 18);
        this.txtDrainLength.TabIndex = 64;
        this.lblDrainLength.AutoSize = true;
        this.lblDrainLength.Location = new Point(13, 18);
        this.lblDrainLength.Name = "lblDrainLength";
        this.lblDrainLength.Size = new Size(61, 13);
        this.lblDrainLength.TabIndex = 65;
        this.lblDrainLength.Text = "Roughness";
        this.ntpCustom.Controls.Add(this.btnEditCurve);
        this.ntpCustom.Controls.Add(this.optRating);
        this.ntpCustom.Controls.Add(this.cmbCurves);
        this.ntpCustom.Controls.Add(this.lblCurveName);
        this.ntpCustom.Controls.Add(this.optDiversion);
        this.ntpCustom.Controls.Add(this.lblCustomType);
        this.ntpCustom.Location = new Point(4, 29);
        this.ntpCustom.Name = "ntpCustom";
        this.ntpCustom.Size = new Size(421, 173);
        this.ntpCustom.TabIndex = 15;
        this.ntpCustom.Text = "Custom";
        this.btnEditCurve.Image = Resources.edit16;
        this.btnEditCurve.Location = new Point(165, 109);
        this.btnEditCurve.Name = "btnEditCurve";
        this.btnEditCurve.Size = new Size(22, 22);
        this.btnEditCurve.TabIndex = 71;
        this.btnEditCurve.UseVisualStyleBackColor = false;
        this.optRating.ButtonProperties.BorderOffset = 2;
        this.optRating.Location = new Point(40, 61);
        this.optRating.Name = "optRating";
        this.optRating.Size = new Size(190, 18);
        this.optRating.TabIndex = 70;
        this.cmbCurves.DefaultText = null;
        this.cmbCurves.ListProperties.CheckBoxDataMember = "";
        this.cmbCurves.ListProperties.DataSource = null;
        this.cmbCurves.ListProperties.DisplayMember = "";
        this.cmbCurves.Location = new Point(16, 110);
        this.cmbCurves.Name = "cmbCurves";
        this.cmbCurves.SetDropDownOffset(0);
        this.cmbCurves.Size = new Size(140, 20);
        this.cmbCurves.TabIndex = 68;
        this.lblCurveName.AutoSize = true;
        this.lblCurveName.Location = new Point(13, 94);
        this.lblCurveName.Name = "lblCurveName";
        this.lblCurveName.Size = new Size(56, 13);
        this.lblCurveName.TabIndex = 69;
        this.lblCurveName.Text = "Thickness";
        this.optDiversion.ButtonProperties.BorderOffset = 2;
        this.optDiversion.Location = new Point(40, 37);
        this.optDiversion.Name = "optDiversion";
        this.optDiversion.Size = new Size(190, 18);
        this.optDiversion.TabIndex = 66;
        this.lblCustomType.AutoSize = true;
        this.lblCustomType.Location = new Point(13, 18);
        this.lblCustomType.Name = "lblCustomType";
        this.lblCustomType.Size = new Size(61, 13);
        this.lblCustomType.TabIndex = 67;
        this.lblCustomType.Text = "Roughness";
        this.lstInlet.AllowUserToAddRows = false;
        this.lstInlet.AllowUserToDeleteRows = false;
        this.lstInlet.AllowUserToResizeColumns = false;
        this.lstInlet.AllowUserToResizeRows = false;
        this.lstInlet.BackgroundColor = Color.White;
        this.lstInlet.ColumnHeadersVisible = false;
        this.lstInlet.GetColumnCollection().AddRange(new DataGridViewColumn[] { this.tColumn1 });
        this.lstInlet.GridColor = Color.White;
        this.lstInlet.SetRowHeight(22);
        this.lstInlet.Location = new Point(15, 24);
        this.lstInlet.Name = "lstInlet";
        this.lstInlet.ReadOnly = true;
        this.lstInlet.RowHeadersVisible = false;
        this.lstInlet.ScrollBars = ScrollBars.Vertical;
        this.lstInlet.SetSelectedRow(-1);
        this.lstInlet.SelectionMode = DataGridViewSelectionMode.CellSelect;
        this.lstInlet.SetSingleSelection(true);
        this.lstInlet.Size = new Size(156, 369);
        this.lstInlet.TabIndex = 83;
        this.tColumn1.HeaderText = "Name";
        this.tColumn1.Name = "tColumn1";
        this.tColumn1.ReadOnly = true;
        this.tColumn1.Width = 156;
        this.imgs.ImageStream = (ImageListStreamer)componentResourceManager.GetObject("imgs.ImageStream");
        this.imgs.TransparentColor = Color.Transparent;
        this.imgs.Images.SetKeyName(0, "combination1.png");
        this.imgs.Images.SetKeyName(1, "curbOpening1.png");
        this.imgs.Images.SetKeyName(2, "CustomInlet2.png");
        this.imgs.Images.SetKeyName(3, "DropCurb1.png");
        this.imgs.Images.SetKeyName(4, "DropGrate1.png");
        this.imgs.Images.SetKeyName(5, "grate1.png");
        this.imgs.Images.SetKeyName(6, "slottedInlet1.png");
        this.lblNoCurve.AutoSize = true;
        this.lblNoCurve.Location = new Point(410, 83);
        this.lblNoCurve.Name = "lblNoCurve";
        this.lblNoCurve.Size = new Size(66, 13);
        this.lblNoCurve.TabIndex = 94;
        this.lblNoCurve.Text = "Void fraction";
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(623, 437);
        base.Controls.Add(this.lblType);
        base.Controls.Add(this.pic);
        base.Controls.Add(this.cmbType);
        base.Controls.Add(this.txtName);
        base.Controls.Add(this.lblName);
        base.Controls.Add(this.btnOK);
        base.Controls.Add(this.ntc);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.lblList);
        base.Controls.Add(this.btnAdd);
        base.Controls.Add(this.btnDel);
        base.Controls.Add(this.lstInlet);
        base.Controls.Add(this.lblNoCurve);
        base.Name = "FormInlet";
        this.Text = "FormInlet";
        ((System.ComponentModel.ISupportInitialize)this.pic).EndInit();
        this.ntc.ResumeLayout(false);
        this.ntpGrate.ResumeLayout(false);
        this.ntpGrate.PerformLayout();
        this.ntpCurb.ResumeLayout(false);
        this.ntpCurb.PerformLayout();
        this.ntpDrain.ResumeLayout(false);
        this.ntpDrain.PerformLayout();
        this.ntpCustom.ResumeLayout(false);
        this.ntpCustom.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)this.lstInlet).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
