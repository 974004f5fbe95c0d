/*
 * Windows Forms dialog for managing the street cross-sections of the active project: users list,
 * add, copy, convert from transects, rename, delete and edit them, with a live chart of the edited
 * profile. After the form is shown, the grid and two ID maps are filled from the project.
 * Selecting a row goes through lstStreet_MouseUp, which first commits any pending edit and then
 * copies the street into the text boxes. Any input change sets isDirty and redraws through
 * UpdateChart. OK runs ApplyChanges, which saves the edited street, clears references to removed
 * IDs in map shapes, applies renames and stores the list. The flags isLoading, isDirty and
 * hasChanges, the grid's Tag (the street being edited) and the two ID maps are shared by all these
 * steps, and isLoading must be true whenever code fills the fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using KeyPressEventHandler = System.Windows.Forms.KeyPressEventHandler;
using NButton = Nevron.UI.WinForm.Controls.NButton;
using NRadioButton = Nevron.UI.WinForm.Controls.NRadioButton;

using TatukGIS.NDK;

using PCSWMM;
using Gigasoft.ProEssentials;

/// <summary>
/// The static members (column definitions, default values, default street line) are shared by all
/// instances; the instance members drive a single editing session of the dialog.
/// </summary>
public class FormStreetEditor : HelpAwareForm
{
    /// <summary>
    /// Lazily built cache returned by GetColumnDefinitions and cleared by ResetColumnDefinitions.
    /// AppendUnitText compares arrays against this reference, so only the currently cached array
    /// gets unit suffixes.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] columnDefinitions;

    //Static variables
    public static readonly string[] DefaultValues;
    /// <summary>
    /// Built once by GetDefaultStreet and then handed out as the same instance to every caller.
    /// </summary>
    private static InputLine defaultStreetLine;

    /// <summary>
    /// Positions in a street's Data array, in the same order as DefaultValues and the column
    /// definitions. ReadStreetFromInputs and ShowStreet use these positions as literal indices 0 to
    /// 9.
    /// </summary>
    public const int TypeIndex = 0;
    public const int WidthIndex = 1;
    public const int HeightIndex = 2;
    public const int SlopeIndex = 3;
    public const int RoughnessIndex = 4;
    public const int GutterDepthIndex = 5;
    public const int GutterWidthIndex = 6;
    public const int BackingWidthIndex = 7;
    public const int BackingSlopeIndex = 8;
    public const int BackingRoughnessIndex = 9;

    /// <summary>
    /// Used as the tab index of txtSlope, which puts it between txtHeight (9) and txtRoughness (11)
    /// in the tab order.
    /// </summary>
    public const int SlopeTabIndex = 10;

    //Constant variables
    public const int MaxDataIndex = 9;
    /// <summary>
    /// Base name passed to MakeUniqueId when Add creates a street.
    /// </summary>
    private const string DefaultStreetPrefix = "Street";

    //private variables
    private FormMain formMain;
    /// <summary>
    /// Set true only by btnOK_Click after ApplyChanges succeeds. FormStreetEditor_FormClosing turns
    /// it into the DialogResult.
    /// </summary>
    private bool accepted;
    /// <summary>
    /// True when the editor fields may differ from the street stored in lstStreet.Tag. The change
    /// handlers set it; ShowStreet, SaveCurrentStreet and btnDel_Click clear it.
    /// </summary>
    private bool isDirty;
    /// <summary>
    /// While true, the change handlers neither mark the editor dirty nor redraw. It is true from
    /// construction until Shown finishes loading, and again for the duration of each ShowStreet
    /// call.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// ID the edited street had when it was shown. SaveCurrentStreet compares it with the name box
    /// to detect a rename, and ValidateName uses it so a street does not clash with its own name.
    /// </summary>
    private string currentStreetId;
    private string lengthUnits;
    /// <summary>
    /// Serves both directions: the caller may set it before showing so FillGrid preselects those
    /// rows, and btnOK_Click overwrites it with the selected text for the caller to read.
    /// </summary>
    internal string SelectedStreetIds;
    /// <summary>
    /// True once the list has been altered in this session. ApplyChanges writes nothing back to the
    /// project while it is false.
    /// </summary>
    private bool hasChanges;
    /// <summary>
    /// Filled by GetIdMaps in LoadStreets. New streets are added here with key equal to value, and
    /// the map is passed to MakeCopyId, MakeUniqueId, FindRemovedIds and the rename and remove
    /// helpers.
    /// </summary>
    private Dictionary<string, string> idLookup;
    /// <summary>
    /// Keys are the names currently in use, which ValidateName checks for duplicates. Entries whose
    /// key differs from the value are pushed to the project by ApplyRenames.
    /// </summary>
    private Dictionary<string, string> renameMap;
    private Pesgo pesgo1;
    private TimedContextMenu optionsMenu;
    private Nevron.UI.WinForm.Controls.NCommand optionsPopupCommand;
    private Nevron.UI.WinForm.Controls.NCommand pageCommandOne;
    /// <summary>
    /// Both images are created on the first hover over an image-bearing OK button and then reused.
    /// </summary>
    private Image hoverImage;
    private Image normalImage;
    /// <summary>
    /// Localized width caption with length units. It is reused as the chart's X-axis label for a
    /// half street.
    /// </summary>
    private string widthLabel;
    private IContainer components;

    private CaptionTextBox txtRoughness;
    private Label lblStRoughness;
    private CaptionTextBox txtBackingRoughness;
    private Label lblBackingRoughness;
    private CaptionTextBox txtBackingWidth;
    private Label lblBackingWidth;
    private CaptionTextBox txtBackingSlope;
    private Label lblBackingSlope;
    private NButton btnOK;
    private NRadioButton optHalf;
    private NRadioButton optFull;
    private CaptionTextBox txtSlope;
    private Label lblStSlope;
    private CaptionTextBox txtHeight;
    private Label lblCurbHeight;
    private CaptionTextBox txtWidth;
    private Label lblStWidth;
    private CaptionTextBox txtName;
    private Label lblStName;
    private NButton btnCancel;
    private Label lblList;
    private NButton btnAdd;
    private NButton btnDel;
    private SerializableTextColumn tColumn1;
    private GrayedTextGroupBox grpRequired;
    private GrayedTextGroupBox grpOptional;
    private CaptionTextBox txtGutterDepreession;
    private Label lblGutterDepreession;
    private CaptionTextBox txtGutterWidth;
    private Label lblGutterWidth;
    private NButton btnOptions;
    private ItemGrid lstStreet;
    /// <summary>
    /// DefaultValues holds one string per index constant. Position TypeIndex holds "2", the same
    /// code ReadStreetFromInputs writes for a full street.
    /// </summary>
    static FormStreetEditor()
    {
        DefaultValues = new string[] { 
            "2", "30", "0.5", "2", "0.016", "0", "0", "0", "0", "0"

        };

        ResetColumnDefinitions();
    }

    /// <summary>
    /// Forces the next GetColumnDefinitions call to rebuild the array, picking up the current
    /// localized strings.
    /// </summary>
    public static void ResetColumnDefinitions()
    {
        columnDefinitions = null;
    }

    /// <summary>
    /// Builds ten definitions in index-constant order. The type column is a combo list of strings
    /// and the rest are floats. Length columns get two unit suffixes, slope columns get " (%)" for
    /// every unit system, and the roughness columns get none.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] GetColumnDefinitions()
    {
        if (columnDefinitions == null)
        {
            string str2 = " (%)";
            columnDefinitions = new FieldCatalog.FieldDefinition[] { 
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4430"), FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4421"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4419"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4424"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithSameUnits(str2),
               new FieldCatalog.FieldDefinition(AppHelpers.StripUnitSuffix(Localizer2.GetLocalizedString("4426")), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10716"),FieldCatalog.TEditStyle.esEdit,TatukGIS.NDK.TGIS_FieldType.Float).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10709"),FieldCatalog.TEditStyle.esEdit,TatukGIS.NDK.TGIS_FieldType.Float).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10710"),FieldCatalog.TEditStyle.esEdit,TatukGIS.NDK.TGIS_FieldType.Float).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10711"),FieldCatalog.TEditStyle.esEdit,TatukGIS.NDK.TGIS_FieldType.Float).WithSameUnits(str2),
               new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10712"),FieldCatalog.TEditStyle.esEdit,TatukGIS.NDK.TGIS_FieldType.Float)};
            // Starts at 1, so every numeric column is marked analysed and the type column is left
            // as it is.
            for (int i = 1; i < columnDefinitions.Length; i++)
            {
                columnDefinitions[i].IsAnalysed = true;
            }
        }
        return columnDefinitions;
    }

    /// <summary>
    /// The project's unit-system enum value, taken as an integer, selects which suffix of the
    /// definition is appended. A different array, a stale array, or an empty suffix leaves the text
    /// unchanged.
    /// </summary>
    internal static void AppendUnitText(FieldCatalog.FieldDefinition[] definitions, int definitionIndex, ref string text)
    {
        if (definitions == columnDefinitions)
        {
            int index = (int)AppContext.MainForm.GetProject().UnitSystem;
            string str = definitions[definitionIndex].Suffixes[index];
            if (!string.IsNullOrEmpty(str))
            {
                text = text + str;
            }
        }
    }

    /// <summary>
    /// Returns a case-insensitive set of the non-empty values at Data[0x1a] of each link in project
    /// list 8, each stored with the value 1. For example, "Main" and "MAIN" collapse into one key.
    /// A null project gives an empty set.
    /// </summary>
    public static Dictionary<string, int> BuildStreetIdSet(TProject project)
    {
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        if (project != null)
        {
            foreach (KeyValuePair<string, TObject> pair in project.Lists[8])
            {
                string str = ((TLink)pair.Value).Data[0x1a];
                if (!(string.IsNullOrEmpty(str) || dictionary.ContainsKey(str)))
                {
                    dictionary[str] = 1;
                }
            }
        }
        return dictionary;
    }

    /// <summary>
    /// The data string comes from a freshly constructed TStreet joined with spaces. After the first
    /// call, every later call returns that same InputLine object.
    /// </summary>
    internal static InputLine GetDefaultStreet()
    {
        if (defaultStreetLine == null)
        {
            TStreet street = new TStreet();
            defaultStreetLine = new InputLine(street.BuildDataString(' '), DragState.Value0);
        }
        return defaultStreetLine;
    }

    /// <summary>
    /// The chart control is created in code rather than in InitializeComponent and stays hidden
    /// until UpdateChart first draws. Once the designer controls exist, it is placed to the right
    /// of the name box, stretched to the Cancel button's right edge, and ends 20 pixels above the
    /// bottom of the optional group.
    /// </summary>
    public FormStreetEditor(FormMain mainForm, bool pickMode = false, string title = null, string patternText = null)
    {
        this.HelpTopic = 0x101;
        this.formMain = mainForm;
        if (!this.DesignMode)
        {
            this.pesgo1 = new Pesgo();

            this.pesgo1.Name = "pesgo1";
            this.pesgo1.Size = new System.Drawing.Size(0x1af, 0x16b);
            this.pesgo1.TabIndex = 13;
            this.pesgo1.TabStop = false;

            // Set the Text to the control Name. If control is
            // accessed by code, this will permit easy reference.
            this.pesgo1.Text = this.pesgo1.Name;

            // Add the pesgo1 control to the controls collection of the top Form.
            this.Controls.Add(this.pesgo1);

            // Can use code to position control before making visible.
            this.pesgo1.Visible = false;
        }
        this.InitializeComponent();
        if (this.pesgo1 != null)
        {
            this.pesgo1.Location = new System.Drawing.Point(txtName.Right + LayoutHelpers.ButtonMargin, 0x19);
            this.pesgo1.Width = btnCancel.Right - pesgo1.Left;
            this.pesgo1.Height = grpOptional.Bottom - pesgo1.Top - 20;
        }

        this.FormClosing += new FormClosingEventHandler(this.FormStreetEditor_FormClosing);
        this.setText();
        this.accepted = false;
        // Set before any handler could fire. The optFull_CheckedChanged call below therefore
        // returns without marking the editor dirty or drawing.
        this.isLoading = true;
        this.CreateOptionsMenu();
        this.lstStreet.SetRowHeight(LayoutHelpers.ButtonHeight);
        // Normal mode allows multi-selection for delete and copy. Pick mode switches back to
        // single selection below.
        this.lstStreet.SetSingleSelection(false);
        this.optFull_CheckedChanged(null, null);
        this.CancelButton = this.btnCancel;
        this.AcceptButton = this.btnOK;
        FormMain.ApplyButtonTheme((Form)this);
        AppHelpers.ResizeCheckAndRadioButtons(this.optFull.Parent);
        if (pickMode)
        {
            this.lstStreet.SetSingleSelection(true);
            if (!string.IsNullOrEmpty(title))
            {
                this.Text = (string) title;
            }
            // In pick mode the OK button is refitted to the pattern text, ending 6 pixels left of
            // Cancel. The Options button is then moved to sit 6 pixels left of the refitted OK
            // button.
            int left = this.btnCancel.Left - 6;
            FormPattern.FitOkButton(this.btnOK, patternText, left, true);
            this.btnOK.MouseEnter += new System.EventHandler(this.btnOK_MouseEnter);
            this.btnOK.MouseLeave += new EventHandler(this.btnOK_MouseLeave);
            this.btnOptions.Location = new System.Drawing.Point(this.btnOK.Location.X - 6 - this.btnOptions.Width, this.btnOptions.Location.Y);
        }
    }

    /// <summary>
    /// Restores the image saved on the first MouseEnter. Nothing changes when the button has no
    /// image.
    /// </summary>
    void btnOK_MouseLeave(object sender, EventArgs e)
    {
        if (btnOK.Image != null)
            btnOK.Image = normalImage;
    }

    /// <summary>
    /// On the first hover, the current image is kept as the normal image and a hover variant is
    /// generated. Later hovers reuse both.
    /// </summary>
    void btnOK_MouseEnter(object sender, EventArgs e)
    {
        if (btnOK.Image != null)
        {
            if (hoverImage == null)
            {
                normalImage = btnOK.Image;
                hoverImage = FormPattern.CreateHoverImage(btnOK);
            }
            btnOK.Image = hoverImage;
        }
    }

    /// <summary>
    /// lengthUnits must be chosen before the labels below and widthLabel are built, because they
    /// append it. UpdateChart also uses it for the axis labels. SI projects get one caption
    /// constant and all others the other.
    /// </summary>
    protected override void setText()
    {
        this.Text = Localizer2.GetLocalizedString("4434");
        if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            this.lengthUnits = AppConstants.WarningCaption;
        }
        else
        {
            this.lengthUnits = AppConstants.QuestionCaption;
        }
        this.lblList.Text = ProjectControl.ExportFileFilter + AppConstants.ColonSeparator();
        this.grpOptional.Text = Localizer2.GetLocalizedString("1730");
        this.grpRequired.Text = Localizer2.GetLocalizedString("10713");
        this.optHalf.Text = Localizer2.GetLocalizedString("10714");
        this.optFull.Text = Localizer2.GetLocalizedString("10715");
        this.widthLabel = Localizer2.GetLocalizedString("4421") + this.lengthUnits;
        this.lblStWidth.Text = this.widthLabel + AppConstants.ColonSeparator();
        this.lblStName.Text = Localizer2.GetLocalizedString("4433");
        this.lblCurbHeight.Text = Localizer2.GetLocalizedString("4419") + this.lengthUnits + AppConstants.ColonSeparator();
        this.lblStSlope.Text = Localizer2.GetLocalizedString("4424") + " (%)" + AppConstants.ColonSeparator();
        this.lblStRoughness.Text = Localizer2.GetLocalizedString("4426");
        this.lblGutterDepreession.Text = Localizer2.GetLocalizedString("10716") + this.lengthUnits + AppConstants.ColonSeparator();
        this.lblGutterWidth.Text = Localizer2.GetLocalizedString("10709") + this.lengthUnits + AppConstants.ColonSeparator();

        this.lblBackingWidth.Text = Localizer2.GetLocalizedString("10710") + this.lengthUnits + AppConstants.ColonSeparator();
        this.lblBackingSlope.Text = Localizer2.GetLocalizedString("10711") + " (%)" + AppConstants.ColonSeparator();
        this.lblBackingRoughness.Text = Localizer2.GetLocalizedString("10712") + AppConstants.ColonSeparator();
        this.btnDel.Text = Localizer2.GetLocalizedString("3712");
        this.btnAdd.Text = Localizer2.GetLocalizedString("1162");
        this.btnOptions.Text = Localizer2.GetLocalizedString("215");
        this.btnOK.Text = Localizer2.GetLocalizedString("4");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
    }

    /// <summary>
    /// The result depends only on accepted, overriding the Cancel result set on btnCancel. Any
    /// close other than a successful OK therefore reports Cancel.
    /// </summary>
    private void FormStreetEditor_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this.accepted)
        {
            base.DialogResult = DialogResult.OK;
        }
        else
        {
            base.DialogResult = DialogResult.Cancel;
        }
    }

    /// <summary>
    /// Event handlers are attached here rather than in the constructor, so the text assignments
    /// made by InitializeComponent and setText do not fire them.
    /// </summary>
    private void FormStreetEditor_Load(object sender, EventArgs e)
    {
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.attachEventHandlers();
    }

    /// <summary>
    /// The two slope boxes use the numeric key filter and the other inputs use the decimal filter.
    /// The name box and all nine value boxes share one TextChanged handler that marks the editor
    /// dirty and redraws. Shown is subscribed here, and Load runs before it.
    /// </summary>
    protected override void attachEventHandlers()
    {
        this.lstStreet.KeyUp += new KeyEventHandler(this.lstStreet_KeyUp);
        this.lstStreet.MouseUp += new MouseEventHandler(this.lstStreet_MouseUp);

        this.txtSlope.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtHeight.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtWidth.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtRoughness.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtGutterDepreession.KeyPress += new System.Windows.Forms.KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtGutterWidth.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);

        this.txtBackingRoughness.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtBackingWidth.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtBackingSlope.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);

        this.txtName.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);
        this.txtWidth.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);
        this.txtHeight.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);
        this.txtSlope.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);
        this.txtRoughness.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);
        this.txtGutterDepreession.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);
        this.txtGutterWidth.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);

        this.txtBackingWidth.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);
        this.txtBackingSlope.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);
        this.txtBackingRoughness.TextChanged += new System.EventHandler(this.txtBackingWidth_TextChanged);
        this.optHalf.CheckedChanged += new System.EventHandler(this.optFull_CheckedChanged);
        this.optFull.CheckedChanged += new EventHandler(this.optFull_CheckedChanged);
        this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
        this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
        this.btnOK.Click +=new EventHandler(this.btnOK_Click);
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.btnOptions.Click += new EventHandler(this.btnOptions_Click);
        this.Shown += new System.EventHandler(this.FormStreetEditor_Shown);
    }

    /// <summary>
    /// The first command converts the project's transects into streets; the second duplicates the
    /// selected streets. Both end in AddStreets.
    /// </summary>
    private void CreateOptionsMenu()
    {
        this.optionsMenu = new TimedContextMenu();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("3997");
        this.optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.optionsPopupCommand_Click);
        this.optionsMenu.Commands.Add(this.optionsPopupCommand);
        this.pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
        this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("4608");
        this.pageCommandOne.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pageCommandOne_Click);
        this.optionsMenu.Commands.Add(this.pageCommandOne);
    }

    /// <summary>
    /// Opens the menu at the bottom-left corner of the Options button, converted from form
    /// coordinates to screen coordinates.
    /// </summary>
    private void btnOptions_Click(object sender, System.EventArgs e)
    {
        System.Drawing.Point p = new System.Drawing.Point(this.btnOptions.Location.X, this.btnOptions.Location.Y + this.btnOptions.Height);
        p = PointToScreen(p);
        this.optionsMenu.Show(p);
    }

    /// <summary>
    /// The same gate protects Add and SaveCurrentStreet: when either of the realtime run manager's
    /// two checks returns true, only its help is shown. Otherwise every TTransect in project list
    /// 0x18 is converted, and conversions that return null are skipped.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, EventArgs e)
    {
        if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
        {
            List<TStreet> list = new List<TStreet>();
            foreach (TObject obj2 in this.formMain.GetProject().Lists[0x18].Values)
            {
                TTransect transect = obj2 as TTransect;
                if (transect != null)
                {
                    TStreet street = transect.ConvertToStreet();
                    if (street != null)
                    {
                        list.Add(street);
                    }
                }
            }
            this.AddStreets(list);
        }
        else
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
    }

    /// <summary>
    /// The copies are clones, so editing them later leaves the original streets untouched.
    /// </summary>
    private void pageCommandOne_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        this.AddStreets(this.CopySelectedStreets());
    }

    /// <summary>
    /// Pending edits are committed first, so an invalid name stops the whole add. Each street gets
    /// a copy-style ID made unique against both maps and registered with key equal to value, so
    /// ApplyRenames never treats it as a rename. If an exception occurs, the streets added before
    /// it stay in the list.
    /// </summary>
    private void AddStreets(List<TStreet> streets)
    {
        try
        {
            TStreet street;
            string str;
            if (!this.CommitPendingEdits())
            {
                return;
            }
            int index = 0;
            while (index < streets.Count)
            {
                street = streets[index];
                str = FormAquifer.MakeCopyId(street.ID, this.renameMap, this.idLookup);
                street.ID = FormAquifer.MakeUniqueId(str, this.renameMap, this.idLookup);
                this.renameMap.Add(street.ID, street.ID);
                this.idLookup.Add(street.ID, street.ID);
                FormTransect.AddAndSelect(this.lstStreet, street);
                this.hasChanges = true;
                index++;
            }
            // Re-evaluates the editor for whatever selection AddAndSelect left behind.
            this.lstStreet_MouseUp(null, null);
        }
        catch  (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// GetSelectedItems is re-read on each pass. Rows with a null Value are skipped, and each
    /// street is cloned.
    /// </summary>
    private List<TStreet> CopySelectedStreets()
    {
        List<TStreet> list = new List<TStreet>();
        for (int i = 0; i < this.lstStreet.GetSelectedItems().Count; i++)
        {
            TStreet item = (TStreet)this.lstStreet.GetSelectedItems()[i].Value;
            if (item != null)
            {
                item = (TStreet)item.Clone();
                list.Add(item);
            }
        }
        return list;
    }

    /// <summary>
    /// A dirty street is saved first. If saving fails, for example because its name is invalid or
    /// taken, the new street is not created.
    /// </summary>
    private void btnAdd_Click(object sender, EventArgs e)
    {
        if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
        {
            if (this.isDirty && !this.SaveCurrentStreet())
            {
                return;
            }
            this.AddNewStreet();
            this.SetEditorEnabled(true);
            this.txtName.Focus();
        }
        else
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
    }

    /// <summary>
    /// Refresh paints the form before the wait cursor and loading begin. isLoading is cleared only
    /// after the grid is filled, so loading never marks the editor dirty.
    /// </summary>
    private void FormStreetEditor_Shown(object sender, EventArgs e)
    {
        try
        {
            this.Refresh();
            this.LoadStreets();
            this.lstStreet_MouseUp(this.lstStreet, null);
            this.ActiveControl = this.lstStreet;
            this.isLoading = false;
        }
        catch  (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Any old maps are cleared before GetIdMaps replaces both fields through its out parameters.
    /// List key 0x23 is the same one used for CurrentItem and StoreListObjects.
    /// </summary>
    private void LoadStreets()
    {
        try
        {
            if (this.renameMap != null)
            {
                this.renameMap.Clear();
            }
            if (this.idLookup != null)
            {
                this.idLookup.Clear();
            }
            AppHelpers.ShowWaitCursor();
            this.formMain.GetActiveProject().GetIdMaps(0x23, out this.idLookup, out this.renameMap);
            this.formMain.GetActiveProject().FillGrid(this.lstStreet, 0x23, this.SelectedStreetIds);
            this.lstStreet_MouseUp(null, null);
            this.lstStreet.Visible = true;
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Ctrl+A requires Control to be the only modifier held, so Ctrl+Shift+A does nothing here.
    /// Delete takes the Del button path. Navigation keys move the selection without a mouse-up, so
    /// they rerun the selection handler.
    /// </summary>
    private void lstStreet_KeyUp(object sender, KeyEventArgs e)
    {
        bool ctrlDown = (Control.ModifierKeys == Keys.Control);
        if ((e.KeyCode == Keys.A) && ctrlDown)
        {
            this.lstStreet.SelectAll();
            this.lstStreet_MouseUp(this.lstStreet, null);
        }
        else
        {
            if (e.KeyCode == Keys.Delete)
            {
                this.btnDel_Click(this.btnDel, null);
            }
            if (((e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Down)) || ((((e.KeyCode == Keys.Prior) || (e.KeyCode == Keys.Next)) || (e.KeyCode == Keys.Left)) || ((e.KeyCode == Keys.Right) || (e.KeyCode == Keys.Home))) || (e.KeyCode == Keys.End))
            {
                this.lstStreet_MouseUp(sender, null);
            }
        }
    }

    /// <summary>
    /// Central selection handler. It runs only if the pending edit commits; on failure the
    /// selection has already been reverted. With exactly one row selected, its index is recorded in
    /// CurrentItem[0x23] and the street is shown. With zero or several rows, the Tag is cleared, so
    /// no street is saved until a single row is chosen again.
    /// </summary>
    private void lstStreet_MouseUp(object sender, MouseEventArgs e)
    {
        if (this.CommitPendingEdits())
        {
            if ((this.lstStreet.GetSelectedItems().Count <= 1) && (this.lstStreet.GetSelectedItems().Count != 0))
            {
                if (this.lstStreet.GetSelectedItems().Count == 1)
                {
                    this.SetEditorEnabled(true);
                    ListItem item = this.lstStreet.GetSelectedItems()[0];
                    this.formMain.GetProject().CurrentItem[0x23] = item.GetIndex();
                    TStreet street = item.Value as TStreet;
                    if (street != null)
                    {
                        this.ShowStreet(street);
                        // Delete is enabled only on this path. No other code shown here disables
                        // it.
                        this.btnDel.Enabled = true;
                    }
                    else
                    {
                        this.SetEditorEnabled(false);
                    }
                    this.Refresh();
                }
            }
            else
            {
                this.lstStreet.Tag = null;
                this.SetEditorEnabled(false);
                this.lstStreet.Refresh();
            }
        }
    }

    /// <summary>
    /// Affects only the chart and the street inputs. The list, Add, Delete, OK and Cancel keep
    /// their current state.
    /// </summary>
    private void SetEditorEnabled(bool enabled)
    {
        this.txtName.Enabled = enabled;
        this.pesgo1.Enabled = enabled;
        this.optFull.Enabled = this.optHalf.Enabled = enabled;
        this.txtWidth.Enabled = enabled;
        this.txtHeight.Enabled = enabled;
        this.txtSlope.Enabled = enabled;
        this.txtRoughness.Enabled = enabled;
        this.txtGutterDepreession.Enabled = enabled;
        this.txtGutterWidth.Enabled = enabled;
        this.txtBackingWidth.Enabled = enabled;
        this.txtBackingSlope.Enabled = enabled;
        this.txtBackingRoughness.Enabled = enabled;
    }

    /// <summary>
    /// A clean editor returns true without saving. If saving fails, the grid reselects the edited
    /// street by its ID and the remembered CurrentItem row, so the user returns to the invalid
    /// input, and false stops the caller.
    /// </summary>
    private bool CommitPendingEdits()
    {
        if (this.isDirty)
        {
            string str = null;
            TStreet tag = this.lstStreet.Tag as TStreet;
            if (tag != null)
            {
                str = tag.ID;
            }
            if (!this.SaveCurrentStreet())
            {
                this.lstStreet.DeselectAll();
                this.lstStreet.SelectByName(str, this.formMain.GetProject().CurrentItem[0x23]);
                return false;
            }
        }
        return true;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.accepted = false;
        this.Close();
    }

    /// <summary>
    /// The chart is reset on every call. Only valid inputs are plotted, using a throwaway TStreet,
    /// so the street in the list is not changed while typing. Axis labels and the subtitle are set
    /// even when nothing is plotted, and the chart becomes visible on the first call.
    /// </summary>
    private void UpdateChart()
    {
        FormTransect.SetupCrossSectionChart(this.pesgo1);
        if (this.ValidateInputs(this.pesgo1))
        {
            TStreet transect = new TStreet();
            this.ReadStreetFromInputs(transect);
            TTransect transect2 = transect.ToTransect();
            AttributesControl.PlotTransectChart(this.pesgo1, transect2, this.lengthUnits, 0.0, true);
            this.DrawProfile(AppHelpers.ToFloatArray(transect2.Xdata), AppHelpers.ToFloatArray(transect2.Ydata), this.pesgo1,
            this.optFull.Checked);
        }
        this.pesgo1.PeString.YAxisLabel = Localizer2.GetLocalizedString("3103") + this.lengthUnits;

        if (this.optHalf.Checked)
        {
            this.pesgo1.PeString.XAxisLabel = this.widthLabel;
        }
        else
        {
            this.pesgo1.PeString.XAxisLabel = Localizer2.GetLocalizedString("4420") + this.lengthUnits;
        }

        this.pesgo1.PeString.MainTitle = "";
        this.pesgo1.PeString.SubTitle = Localizer2.GetLocalizedString("4425") + " " + txtName.Text;
        if (!this.pesgo1.Visible)
        {
            this.pesgo1.Visible = true;
        }
        this.pesgo1.Refresh();
    }

    /// <summary>
    /// All four of name, width, height and slope must be non-blank, and width and height must parse
    /// above zero. For example, width "30" with height "0" fails. Chart data and annotations are
    /// cleared in every case. OK is enabled on success but never disabled here.
    /// </summary>
    private bool ValidateInputs(Pesgo chart)
    {
        bool allFilled = true;
        if (string.IsNullOrEmpty(this.txtName.Text))
        {
            allFilled = false;
        }
        if (string.IsNullOrEmpty(this.txtWidth.Text))
        {
            allFilled = false;
        }
        if (string.IsNullOrEmpty(this.txtHeight.Text))
        {
            allFilled = false;
        }

        if (string.IsNullOrEmpty(this.txtSlope.Text))
        {
            allFilled = false;
        }

        float width = AppHelpers.ParseFloatOrZero(this.txtWidth.Text);
        float height = AppHelpers.ParseFloatOrZero(this.txtHeight.Text);
        if (((width <= 0.0) || (height <= 0.0)))
        {
            allFilled = false;
        }
        chart.PeData.X.Clear();
        chart.PeData.Y.Clear();
        GigaChart.ClearGraphAnnotations(chart);
        if (!allFilled)
        {
            chart.Refresh();
            return false;
        }
        this.btnOK.Enabled = true;
        return true;
    }

    /// <summary>
    /// Draws annotation points in two passes. The first pass draws linked segments: left bank from
    /// 0 to leftEnd, street from leftEnd to rightStart, right bank from rightStart to the end. Each
    /// segment starts with type 38 and continues with type 45. The second pass places type-6
    /// points, with red points at leftEnd and rightStart. For a full street with 7 points, the
    /// first pass covers 0-2, 2-4 and 4-6, and the second covers 0, 1, 3, red 2, red 4, 5 and 6.
    /// </summary>
    private void DrawProfile(float[] xValues, float[] yValues, Pesgo chart, bool isFullStreet)
    {
        int rightStart;
        int leftEnd;
        int index = 0;

        Color bankColor = Color.Brown;
        Color streetColor = Color.Blue;

        try
        {
            // A full street treats the first three and the last three points as banks. A half
            // street has no right bank, so the street runs from point 2 to the last point.
            if (isFullStreet)
            {
                leftEnd = 2;
                rightStart = xValues.Length - 3;
            }
            else
            {
                leftEnd = 2;
                rightStart = 0;
            }

            int pointIndex = 0;

            if (leftEnd > 0)
            {
                index = 0;
                while (index <= leftEnd)
                {
                    chart.PeAnnotation.Graph.X[pointIndex] = xValues[index];
                    chart.PeAnnotation.Graph.Y[pointIndex] = yValues[index];

                    if (index == 0)
                    {
                        chart.PeAnnotation.Graph.Type[pointIndex] = 38;
                    }
                    else
                    {
                        chart.PeAnnotation.Graph.Type[pointIndex] = 45;
                    }


                    chart.PeAnnotation.Graph.Color[pointIndex] = bankColor;
                    chart.PeAnnotation.Graph.Text[pointIndex] = "";
                    pointIndex++;
                    index++;
                }
            }

            int mainStart;            
            if (leftEnd > 0)
            {
                mainStart = leftEnd;
            }
            else
            {
                mainStart = 0;
            }
            int mainEnd;
            // For 7 points, rightStart is 4, so mainEnd becomes 5 and the street segment includes
            // the right curb point. A half street instead runs to the end.
            if ((rightStart > 0) && (rightStart > leftEnd))
            {
                mainEnd = rightStart + 1;
            }
            else
            {
                mainEnd = xValues.Length;
            }
            index = mainStart;
            while (index < mainEnd)
            {
                chart.PeAnnotation.Graph.X[pointIndex] = xValues[index];
                chart.PeAnnotation.Graph.Y[pointIndex] = yValues[index];
                if (index == mainStart)
                {
                    chart.PeAnnotation.Graph.Type[pointIndex] = 38;
                }
                else
                {
                    chart.PeAnnotation.Graph.Type[pointIndex] = 45;
                }
                chart.PeAnnotation.Graph.Color[pointIndex] = streetColor;
                chart.PeAnnotation.Graph.Text[pointIndex] = "";
                pointIndex++;
                index++;
            }
            if ((rightStart > 0) && (rightStart > leftEnd))
            {
                index = rightStart;
                while (index < yValues.Length)
                {
                    chart.PeAnnotation.Graph.X[pointIndex] = xValues[index];
                    chart.PeAnnotation.Graph.Y[pointIndex] = yValues[index];
                    if (index == rightStart)
                    {
                        chart.PeAnnotation.Graph.Type[pointIndex] = 38;
                    }
                    else
                    {
                        chart.PeAnnotation.Graph.Type[pointIndex] = 45;
                    }
                    chart.PeAnnotation.Graph.Color[pointIndex] = bankColor;
                    chart.PeAnnotation.Graph.Text[pointIndex] = "";
                    pointIndex++;
                    index++;
                }
            }

            index = 0;
            if (leftEnd > 0)
            {
                while (index < leftEnd)
                {
                    chart.PeAnnotation.Graph.Axis[pointIndex] = 0;
                    chart.PeAnnotation.Graph.X[pointIndex] = xValues[index];
                    chart.PeAnnotation.Graph.Y[pointIndex] = yValues[index];
                    chart.PeAnnotation.Graph.Type[pointIndex] = 6;
                    chart.PeAnnotation.Graph.Color[pointIndex] = bankColor;
                    chart.PeAnnotation.Graph.Text[pointIndex] = "";
                    pointIndex++;
                    index++;
                }
                // Skips point leftEnd, because it is drawn in red after the street points.
                index++;
            }

            // For a half street with 5 points, this pass draws points 3 and 4. Point 2 is then
            // added in red below.
            mainEnd = xValues.Length;
            if (rightStart > 0)
            {
                mainEnd = rightStart;
            }
            while (index < mainEnd)
            {
                chart.PeAnnotation.Graph.Axis[pointIndex] = 0;
                chart.PeAnnotation.Graph.X[pointIndex] = xValues[index];
                chart.PeAnnotation.Graph.Y[pointIndex] = yValues[index];
                chart.PeAnnotation.Graph.Type[pointIndex] = 6;
                chart.PeAnnotation.Graph.Color[pointIndex] = streetColor;
                chart.PeAnnotation.Graph.Text[pointIndex] = "";
                pointIndex++;
                index++;
            }

            chart.PeAnnotation.Graph.Axis[pointIndex] = 0;
            chart.PeAnnotation.Graph.X[pointIndex] = xValues[leftEnd];
            chart.PeAnnotation.Graph.Y[pointIndex] = yValues[leftEnd];
            chart.PeAnnotation.Graph.Type[pointIndex] = 6;
            chart.PeAnnotation.Graph.Color[pointIndex] = Color.Red;
            chart.PeAnnotation.Graph.Text[pointIndex] = "";
            pointIndex++;
            if ((rightStart > 0) && (rightStart > leftEnd))
            {
                chart.PeAnnotation.Graph.Axis[pointIndex] = 0;
                chart.PeAnnotation.Graph.X[pointIndex] = xValues[rightStart];
                chart.PeAnnotation.Graph.Y[pointIndex] = yValues[rightStart];
                chart.PeAnnotation.Graph.Type[pointIndex] = 6;
                chart.PeAnnotation.Graph.Color[pointIndex] = Color.Red;
                chart.PeAnnotation.Graph.Text[pointIndex] = "";
                pointIndex++;
                index = rightStart + 1;
                while (index < yValues.Length)
                {
                    chart.PeAnnotation.Graph.Axis[pointIndex] = 0;
                    chart.PeAnnotation.Graph.X[pointIndex] = xValues[index];
                    chart.PeAnnotation.Graph.Y[pointIndex] = yValues[index];
                    chart.PeAnnotation.Graph.Type[pointIndex] = 6;
                    chart.PeAnnotation.Graph.Color[pointIndex] = bankColor;
                    chart.PeAnnotation.Graph.Text[pointIndex] = "";
                    pointIndex++;
                    index++;
                }
            }
            chart.PeAnnotation.Graph.Show = true;
        }
        catch  (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    /// <summary>
    /// Shared TextChanged handler for the name box and all nine value boxes, not only the
    /// backing-width box.
    /// </summary>
    private void txtBackingWidth_TextChanged(object sender, EventArgs e)
    {
        if (!this.isLoading)
        {
            this.isDirty = true;
            this.UpdateChart();
        }
    }

    /// <summary>
    /// Both radio buttons use this handler, so one switch between half and full runs it twice: once
    /// for the button being unchecked and once for the button being checked.
    /// </summary>
    private void optFull_CheckedChanged(object sender, EventArgs e)
    {
        if (!this.isLoading)
        {
            this.isDirty = true;
            this.UpdateChart();
        }
    }

    /// <summary>
    /// isLoading stays true while the fields are filled, so their change events do nothing. After
    /// isDirty is cleared, the chart is drawn once directly. Half or full comes from IsHalfStreet,
    /// and Data indices 1-9 map to the boxes in index-constant order.
    /// </summary>
    private void ShowStreet(TStreet street)
    {
        this.isLoading = true;
        this.lstStreet.Tag = street;
        this.currentStreetId = street.ID;
        this.txtName.Text = street.ID;

        if (street.IsHalfStreet)
        {
            this.optHalf.Checked = true;
        }
        else
        {
            this.optFull.Checked = true;
        }
        this.txtWidth.Text = street.Data[1];
        this.txtHeight.Text = street.Data[2];
        this.txtSlope.Text = street.Data[3];
        this.txtRoughness.Text = street.Data[4];
        this.txtGutterDepreession.Text = street.Data[5];
        this.txtGutterWidth.Text = street.Data[6];
        this.txtBackingWidth.Text = street.Data[7];
        this.txtBackingSlope.Text = street.Data[8];
        this.txtBackingRoughness.Text = street.Data[9];
        // Only a string Tag containing " * " after its first character is rewritten with the
        // street's ID. The Tag itself is left unchanged, so the template is reused for the next
        // street.
        string toolTip = this.btnOK.Tag as string;
        if (toolTip != null)
        {
            string oldValue = " * ";
            if ((toolTip != null) && (toolTip.IndexOf(oldValue) > 0))
            {
                toolTip = toolTip.Replace(oldValue, string.Format(Localizer2.GetLocalizedString("4473"), street.ID));
                btnOK.ButtonProperties.TooltipInfo.ContentText = toolTip;
            }
        }
        this.isDirty = false;
        this.isLoading = false;
        this.UpdateChart();
    }

    /// <summary>
    /// With no street in the Tag, this returns true without saving and leaves isDirty unchanged.
    /// Otherwise, a changed trimmed name is first renamed in the grid and both maps. The inputs are
    /// then written into the listed street itself, and its maximum depth is recalculated after its
    /// data changes.
    /// </summary>
    private bool SaveCurrentStreet()
    {
        if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
        {
            TStreet tag = (TStreet)this.lstStreet.Tag;
            if (tag != null)
            {
                if (!this.ValidateName(true))
                {
                    return false;
                }
                string key = this.txtName.Text.Trim();
                if (key != this.currentStreetId)
                {
                    FormTransect.RenameEntry(this.lstStreet, this.currentStreetId, key, this.renameMap, this.idLookup);
                    this.currentStreetId = key;
                }
                this.ReadStreetFromInputs(tag);
                tag.CalculateMaxDepth();
                this.isDirty = false;
                this.hasChanges = true;
            }
            return true;
        }
        this.formMain.GetRealtimeRunManager().ShowHelp();
        return false;
    }

    /// <summary>
    /// Half streets get type "1" and full streets "2". Blank boxes are stored as "0" by
    /// GetValueText.
    /// </summary>
    private void ReadStreetFromInputs(TStreet street)
    {
        street.ID = this.txtName.Text.Trim();
        if (this.optHalf.Checked)
        {
            street.Data[0] = "1";
        }
        else
        {
            street.Data[0] = "2";
        }
        street.Data[1] = this.GetValueText(this.txtWidth);
        street.Data[2] = this.GetValueText(this.txtHeight);
        street.Data[3] = this.GetValueText(this.txtSlope);
        street.Data[4] = this.GetValueText(this.txtRoughness);
        street.Data[5] = this.GetValueText(this.txtGutterDepreession);
        street.Data[6] = this.GetValueText(this.txtGutterWidth);
        street.Data[7] = this.GetValueText(this.txtBackingWidth);
        street.Data[8] = this.GetValueText(this.txtBackingSlope);
        street.Data[9] = this.GetValueText(this.txtBackingRoughness);
    }

    /// <summary>
    /// For example, "  " or "" becomes "0" and " 1.5 " becomes "1.5".
    /// </summary>
    private string GetValueText(Nevron.UI.WinForm.Controls.NTextBox textBox)
    {
        string value = textBox.Text.Trim();
        if (string.IsNullOrEmpty(value))
        {
            value = "0";
        }
        return value;
    }

    /// <summary>
    /// The name is trimmed and must be non-empty, free of separator characters, and not already a
    /// renameMap key unless it equals the street's own current ID. Focus returns to the name box on
    /// any failure, even when showMessages is false.
    /// </summary>
    private bool ValidateName(bool showMessages)
    {
        string s1 = this.txtName.Text;
        if (s1 != null)
        {
            s1 = s1.Trim();
        }
        if (string.IsNullOrEmpty(s1))
        {
            if (showMessages)
            {
                FormMessage.ShowTextWithCaptionAndIcon(AppHelpers.FormatCaption(this.lblStName.Text), this.Text, MessageBoxIcon.Hand);
            }
            this.txtName.Focus();
            return false;
        }
        if (AppHelpers.ContainsSeparatorChars(s1))
        {
            if (showMessages)
            {
                AppHelpers.ShowFailureMessage();
            }
            this.txtName.Focus();
            this.txtName.SelectAll();
            return false;
        }
        if ((s1 != this.currentStreetId) && this.renameMap.ContainsKey(s1))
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
    /// ShowStreet runs before AddAndSelect, so the Tag and currentStreetId already refer to the new
    /// street when the grid selects it.
    /// </summary>
    private void AddNewStreet()
    {
        TStreet street = new TStreet();
        street.ID = FormAquifer.MakeUniqueId(DefaultStreetPrefix, this.renameMap, this.idLookup);
        this.renameMap.Add(street.ID, street.ID);
        this.idLookup.Add(street.ID, street.ID);
        this.ShowStreet(street);
        FormTransect.AddAndSelect(this.lstStreet, street);
        this.hasChanges = true;
    }

    /// <summary>
    /// Returns true at once when FindRemovedIds reports nothing. Cancel returns false, which stops
    /// ApplyChanges. No continues without touching the map but still returns true. Yes sets the
    /// STREET field to "*" on every shape of the layer whose value is a removed ID. Errors are
    /// shown, and the method still returns true.
    /// </summary>
    private bool UpdateRemovedStreetReferences()
    {
        string str;
        PCSWMM.Utility.DlgResult result;
        bool flag = true;
        Dictionary<string, int> dictionary = FormAquifer.FindRemovedIds(0x23, this.idLookup, out str);
        if (dictionary.Count == 0)
        {
            return true;
        }
        string str2 = Localizer2.GetLocalizedString("10717");
        if (dictionary.Count == 1)
        {
            str = string.Format(Localizer2.GetLocalizedString("10718"), str);
        }
        else
        {
            str = string.Format(Localizer2.GetLocalizedString("7877"), dictionary.Count, ProjectControl.ExportFileFilter.ToLower());
        }
        str = str + "\r\n\r\n" + Localizer2.GetLocalizedString("10719");
        result = FormMessage.ShowTextWithKindCaption(str, str2, MessageButtons.const_3, MessageBoxIcon.Question);
        if (result == PCSWMM.Utility.DlgResult.No)
        {
            flag = false;
        }
        else if (result == PCSWMM.Utility.DlgResult.Cancel)
        {
            return false;
        }
        try
        {
            if (flag)
            {
                AppHelpers.ShowWaitCursor();
                TatukGIS.NDK.TGIS_LayerVector vector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
                if (vector != null)
                {
                    int updatedCount = 0;
                    int shapeCount = 0;
                    int stepCounter = 0;
                    // The progress step is 1% of project list 8's count. For example, with 250
                    // items the step is 2, so Step runs on every third shape. With fewer than 100
                    // items the step is 0, so Step runs on every shape.
                    int stepSize = (this.formMain.GetProject().Lists[8]).Count / 100;
                    TatukGIS.NDK.TGIS_Shape shape = vector.FindFirst(TatukGIS.NDK.TGIS_Utils.GisWholeWorld());
                    List<PCSWMM.LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(vector, "STREET");
                    this.formMain.SetProgressBar(Localizer2.GetLocalizedString("10720"), (this.formMain.GetProject().Lists[8]).Count);
                    while (shape != null)
                    {
                        shapeCount++;
                        stepCounter++;
                        if (stepCounter > stepSize)
                        {
                            stepCounter = 0;
                            this.formMain.Step(shapeCount);
                        }
                        str = AppHelpers.GetShapeFieldString(shape, "STREET");
                        if (dictionary.ContainsKey(str))
                        {
                            updatedCount++;
                            shape = shape.MakeEditable();
                            this.formMain.SetShapeAttribute(shape, "STREET", "*", true, list, false);
                        }
                        shape = vector.FindNext();
                    }
                    this.formMain.CloseBar();
                    FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("5406"), updatedCount), str2, MessageBoxIcon.Asterisk);
                }
            }
        }
        catch  (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
        return true;
    }

    /// <summary>
    /// Only entries whose key differs from the value are renamed; the value is passed first and the
    /// key second.
    /// </summary>
    private void ApplyRenames()
    {
        foreach (KeyValuePair<string, string> pair in this.renameMap)
        {
            if (pair.Key != pair.Value)
            {
                this.formMain.GetProject().RenameGageLayerOtherField(pair.Value, pair.Key);
            }
        }
    }

    /// <summary>
    /// The form is disabled while changes are applied. The edited street is saved first so that its
    /// rename is in renameMap before ApplyRenames runs. References to removed streets are handled
    /// before the list is stored. hasChanges is cleared only on success. A failed save, a Cancel,
    /// or an exception returns false.
    /// </summary>
    private bool ApplyChanges()
    {
        try
        {
            this.Enabled = false;
            if (this.isDirty && !this.SaveCurrentStreet())
            {
                return false;
            }
            if (this.hasChanges)
            {
                if (!this.UpdateRemovedStreetReferences())
                {
                    return false;
                }
                this.ApplyRenames();
                FormTransect.StoreListObjects(this.lstStreet, 0x23);
                // Attributes are refreshed only when the selected layer index is 5.
                if (this.formMain.GetSelectedLayerIndex() == 5)
                {
                    this.formMain.RefreshAttributesAsync();
                }
            }
            this.hasChanges = false;
            return true;
        }
        catch  (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            if (!this.IsDisposed)
            {
                this.Enabled = true;
            }
        }
        return false;
    }

    /// <summary>
    /// Outside pick mode, the project's stable state is applied and the selected row becomes the
    /// current item. In both modes the selected text is exposed through SelectedStreetIds before
    /// the dialog closes as accepted.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        if (this.ApplyChanges())
        {
            if (!this.lstStreet.GetSingleSelection())
            {
                this.formMain.ApplyStableStateAt(0x23);
                this.formMain.GetProject().CurrentItem[0x23] = this.lstStreet.GetSelectedRow();
            }
            this.SelectedStreetIds = this.lstStreet.GetSelectedText();
            this.accepted = true;
            this.Close();
        }
    }

    /// <summary>
    /// isDirty is cleared before the selection handler runs, so CommitPendingEdits does not try to
    /// save a street that was just removed.
    /// </summary>
    private void btnDel_Click(object sender, EventArgs e)
    {
        FormTransect.RemoveSelectedEntries(this.lstStreet, this.idLookup, this.renameMap);
        this.isDirty = false;
        this.lstStreet_MouseUp(null, null);
        this.hasChanges = true;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The static texts set here are replaced by setText. The chart is not created here. optHalf
    /// starts checked, and the single-selection mode set on the grid is later changed to
    /// multi-selection by the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        this.txtRoughness = new CaptionTextBox();
        this.lblStRoughness = new System.Windows.Forms.Label();
        this.txtBackingRoughness = new CaptionTextBox();
        this.lblBackingRoughness = new System.Windows.Forms.Label();
        this.txtBackingWidth = new CaptionTextBox();
        this.lblBackingWidth = new System.Windows.Forms.Label();
        this.txtBackingSlope = new CaptionTextBox();
        this.lblBackingSlope = new System.Windows.Forms.Label();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.optHalf = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optFull = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.txtSlope = new CaptionTextBox();
        this.lblStSlope = new System.Windows.Forms.Label();
        this.txtHeight = new CaptionTextBox();
        this.lblCurbHeight = new System.Windows.Forms.Label();
        this.txtWidth = new CaptionTextBox();
        this.lblStWidth = new System.Windows.Forms.Label();
        this.txtName = new CaptionTextBox();
        this.lblStName = new System.Windows.Forms.Label();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.lblList = new System.Windows.Forms.Label();
        this.btnAdd = new Nevron.UI.WinForm.Controls.NButton();
        this.btnDel = new Nevron.UI.WinForm.Controls.NButton();
        this.lstStreet = new ItemGrid();
        this.tColumn1 = new SerializableTextColumn();
        this.grpRequired = new GrayedTextGroupBox();
        this.grpOptional = new GrayedTextGroupBox();
        this.txtGutterDepreession = new CaptionTextBox();
        this.lblGutterDepreession = new System.Windows.Forms.Label();
        this.txtGutterWidth = new CaptionTextBox();
        this.lblGutterWidth = new System.Windows.Forms.Label();
        this.btnOptions = new Nevron.UI.WinForm.Controls.NButton();
        ((System.ComponentModel.ISupportInitialize)(this.lstStreet)).BeginInit();
        this.grpRequired.SuspendLayout();
        this.grpOptional.SuspendLayout();
        base.SuspendLayout();
        // 
        // txtRoughness
        //
        this.txtRoughness.SetPasteFilterEnabled(false);
        this.txtRoughness.Caption = null;
        this.txtRoughness.Location = new System.Drawing.Point(219, 163);
        this.txtRoughness.Margin = new System.Windows.Forms.Padding(4);
        this.txtRoughness.Name = "txtRoughness";
        this.txtRoughness.Size = new System.Drawing.Size(184, 22);
        this.txtRoughness.TabIndex = 11;
        // 
        // lblStRoughness
        // 
        this.lblStRoughness.AutoSize = true;
        this.lblStRoughness.Location = new System.Drawing.Point(215, 140);
        this.lblStRoughness.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblStRoughness.Name = "lblStRoughness";
        this.lblStRoughness.Size = new System.Drawing.Size(111, 16);
        this.lblStRoughness.TabIndex = 81;
        this.lblStRoughness.Text = "Street roughness:";
        // 
        // txtBackingRoughness
        //
        this.txtBackingRoughness.SetPasteFilterEnabled(false);
        this.txtBackingRoughness.Caption = null;
        this.txtBackingRoughness.Location = new System.Drawing.Point(219, 157);
        this.txtBackingRoughness.Margin = new System.Windows.Forms.Padding(4);
        this.txtBackingRoughness.Name = "txtBackingRoughness";
        this.txtBackingRoughness.Size = new System.Drawing.Size(184, 22);
        this.txtBackingRoughness.TabIndex = 19;
        // 
        // lblBackingRoughness
        // 
        this.lblBackingRoughness.AutoSize = true;
        this.lblBackingRoughness.Location = new System.Drawing.Point(215, 134);
        this.lblBackingRoughness.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblBackingRoughness.Name = "lblBackingRoughness";
        this.lblBackingRoughness.Size = new System.Drawing.Size(135, 16);
        this.lblBackingRoughness.TabIndex = 79;
        this.lblBackingRoughness.Text = "Overbank roughness:";
        // 
        // txtBackingWidth
        //
        this.txtBackingWidth.SetPasteFilterEnabled(false);
        this.txtBackingWidth.Caption = null;
        this.txtBackingWidth.Location = new System.Drawing.Point(219, 46);
        this.txtBackingWidth.Margin = new System.Windows.Forms.Padding(4);
        this.txtBackingWidth.Name = "txtBackingWidth";
        this.txtBackingWidth.Size = new System.Drawing.Size(184, 22);
        this.txtBackingWidth.TabIndex = 17;
        // 
        // lblBackingWidth
        // 
        this.lblBackingWidth.AutoSize = true;
        this.lblBackingWidth.Location = new System.Drawing.Point(215, 23);
        this.lblBackingWidth.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblBackingWidth.Name = "lblBackingWidth";
        this.lblBackingWidth.Size = new System.Drawing.Size(46, 16);
        this.lblBackingWidth.TabIndex = 77;
        this.lblBackingWidth.Text = "Height";
        // 
        // txtBackingSlope
        //
        this.txtBackingSlope.SetPasteFilterEnabled(false);
        this.txtBackingSlope.Caption = null;
        this.txtBackingSlope.Location = new System.Drawing.Point(219, 101);
        this.txtBackingSlope.Margin = new System.Windows.Forms.Padding(4);
        this.txtBackingSlope.Name = "txtBackingSlope";
        this.txtBackingSlope.Size = new System.Drawing.Size(184, 22);
        this.txtBackingSlope.TabIndex = 18;
        // 
        // lblBackingSlope
        // 
        this.lblBackingSlope.AutoSize = true;
        this.lblBackingSlope.Location = new System.Drawing.Point(215, 79);
        this.lblBackingSlope.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblBackingSlope.Name = "lblBackingSlope";
        this.lblBackingSlope.Size = new System.Drawing.Size(46, 16);
        this.lblBackingSlope.TabIndex = 75;
        this.lblBackingSlope.Text = "Slope:";
        // 
        // btnOK
        // 
        this.btnOK.Location = new System.Drawing.Point(947, 519);
        this.btnOK.Margin = new System.Windows.Forms.Padding(4);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(100, 28);
        this.btnOK.TabIndex = 28;
        this.btnOK.Text = "Create";
        this.btnOK.UseVisualStyleBackColor = false;
        // 
        // optHalf
        //
        this.optHalf.ButtonProperties.BorderOffset = 2;
        this.optHalf.Checked = true;
        this.optHalf.Location = new System.Drawing.Point(24, 52);
        this.optHalf.Margin = new System.Windows.Forms.Padding(4);
        this.optHalf.Name = "optHalf";
        this.optHalf.Size = new System.Drawing.Size(121, 21);
        this.optHalf.TabIndex = 7;
        this.optHalf.TabStop = true;
        this.optHalf.Text = "Half street";
        // 
        // optFull
        //
        this.optFull.ButtonProperties.BorderOffset = 2;
        this.optFull.Location = new System.Drawing.Point(24, 23);
        this.optFull.Margin = new System.Windows.Forms.Padding(4);
        this.optFull.Name = "optFull";
        this.optFull.Size = new System.Drawing.Size(121, 21);
        this.optFull.TabIndex = 6;
        this.optFull.Text = "Full street";
        // 
        // txtSlope
        //
        this.txtSlope.SetPasteFilterEnabled(false);
        this.txtSlope.Caption = null;
        this.txtSlope.Location = new System.Drawing.Point(219, 108);
        this.txtSlope.Margin = new System.Windows.Forms.Padding(4);
        this.txtSlope.Name = "txtSlope";
        this.txtSlope.Size = new System.Drawing.Size(184, 22);
        this.txtSlope.TabIndex = SlopeTabIndex;
        // 
        // lblStSlope
        // 
        this.lblStSlope.AutoSize = true;
        this.lblStSlope.Location = new System.Drawing.Point(215, 85);
        this.lblStSlope.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblStSlope.Name = "lblStSlope";
        this.lblStSlope.Size = new System.Drawing.Size(46, 16);
        this.lblStSlope.TabIndex = 66;
        this.lblStSlope.Text = "Slope:";
        // 
        // txtHeight
        //
        this.txtHeight.SetPasteFilterEnabled(false);
        this.txtHeight.Caption = null;
        this.txtHeight.Location = new System.Drawing.Point(12, 163);
        this.txtHeight.Margin = new System.Windows.Forms.Padding(4);
        this.txtHeight.Name = "txtHeight";
        this.txtHeight.Size = new System.Drawing.Size(184, 22);
        this.txtHeight.TabIndex = 9;
        // 
        // lblCurbHeight
        // 
        this.lblCurbHeight.AutoSize = true;
        this.lblCurbHeight.Location = new System.Drawing.Point(8, 140);
        this.lblCurbHeight.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblCurbHeight.Name = "lblCurbHeight";
        this.lblCurbHeight.Size = new System.Drawing.Size(77, 16);
        this.lblCurbHeight.TabIndex = 64;
        this.lblCurbHeight.Text = "Curb height:";
        // 
        // txtWidth
        //
        this.txtWidth.SetPasteFilterEnabled(false);
        this.txtWidth.Caption = null;
        this.txtWidth.Location = new System.Drawing.Point(12, 108);
        this.txtWidth.Margin = new System.Windows.Forms.Padding(4);
        this.txtWidth.Name = "txtWidth";
        this.txtWidth.Size = new System.Drawing.Size(184, 22);
        this.txtWidth.TabIndex = 8;
        // 
        // lblStWidth
        // 
        this.lblStWidth.AutoSize = true;
        this.lblStWidth.Location = new System.Drawing.Point(8, 85);
        this.lblStWidth.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblStWidth.Name = "lblStWidth";
        this.lblStWidth.Size = new System.Drawing.Size(78, 16);
        this.lblStWidth.TabIndex = 62;
        this.lblStWidth.Text = "Street width:";
        // 
        // txtName
        //
        this.txtName.SetPasteFilterEnabled(false);
        this.txtName.Caption = null;
        this.txtName.Location = new System.Drawing.Point(248, 31);
        this.txtName.Margin = new System.Windows.Forms.Padding(4);
        this.txtName.Name = "txtName";
        this.txtName.Size = new System.Drawing.Size(416, 22);
        this.txtName.TabIndex = 5;
        // 
        // lblStName
        // 
        this.lblStName.AutoSize = true;
        this.lblStName.Location = new System.Drawing.Point(244, 11);
        this.lblStName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblStName.Name = "lblStName";
        this.lblStName.Size = new System.Drawing.Size(82, 16);
        this.lblStName.TabIndex = 60;
        this.lblStName.Text = "Street name:";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(1055, 519);
        this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(100, 28);
        this.btnCancel.TabIndex = 29;
        this.btnCancel.Text = "&Cancel";
        this.btnCancel.UseVisualStyleBackColor = false;
        // 
        // lblList
        // 
        this.lblList.AutoSize = true;
        this.lblList.Location = new System.Drawing.Point(16, 11);
        this.lblList.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblList.Name = "lblList";
        this.lblList.Size = new System.Drawing.Size(70, 16);
        this.lblList.TabIndex = 82;
        this.lblList.Text = "Transects:";
        // 
        // btnAdd
        // 
        this.btnAdd.Location = new System.Drawing.Point(20, 519);
        this.btnAdd.Margin = new System.Windows.Forms.Padding(4);
        this.btnAdd.Name = "btnAdd";
        this.btnAdd.Size = new System.Drawing.Size(100, 28);
        this.btnAdd.TabIndex = 2;
        this.btnAdd.Text = "&Add";
        this.btnAdd.UseVisualStyleBackColor = false;
        // 
        // btnDel
        // 
        this.btnDel.Location = new System.Drawing.Point(128, 519);
        this.btnDel.Margin = new System.Windows.Forms.Padding(4);
        this.btnDel.Name = "btnDel";
        this.btnDel.Size = new System.Drawing.Size(100, 28);
        this.btnDel.TabIndex = 3;
        this.btnDel.Text = "&Del";
        this.btnDel.UseVisualStyleBackColor = false;
        // 
        // lstStreet
        // 
        this.lstStreet.AllowUserToAddRows = false;
        this.lstStreet.AllowUserToDeleteRows = false;
        this.lstStreet.AllowUserToResizeColumns = false;
        this.lstStreet.AllowUserToResizeRows = false;
        this.lstStreet.BackgroundColor = System.Drawing.Color.White;
        this.lstStreet.ColumnHeadersHeight = 0x1d;
        this.lstStreet.ColumnHeadersVisible = false;
        this.lstStreet.GetColumnCollection().AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.tColumn1 });
        this.lstStreet.GridColor = System.Drawing.Color.White;
        this.lstStreet.SetRowHeight(0x16);
        this.lstStreet.Location = new System.Drawing.Point(20, 30);
        this.lstStreet.Margin = new System.Windows.Forms.Padding(4);
        this.lstStreet.Name = "lstStreet";
        this.lstStreet.ReadOnly = true;
        this.lstStreet.RowHeadersVisible = false;
        this.lstStreet.RowHeadersWidth = 0x33;
        this.lstStreet.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.lstStreet.SetSelectedRow(-1);
        this.lstStreet.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
        this.lstStreet.SetSingleSelection(true);
        this.lstStreet.Size = new System.Drawing.Size(0xd0, 0x1e2);
        this.lstStreet.TabIndex = 1;
        // 
        // tColumn1
        // 
        this.tColumn1.HeaderText = "Name";
        this.tColumn1.MinimumWidth = 6;
        this.tColumn1.Name = "tColumn1";
        this.tColumn1.ReadOnly = true;
        this.tColumn1.Width = 0xd0;
        // 
        // grpRequired
        // 
        this.grpRequired.Controls.Add(this.optFull);
        this.grpRequired.Controls.Add(this.optHalf);
        this.grpRequired.Controls.Add(this.lblStWidth);
        this.grpRequired.Controls.Add(this.txtWidth);
        this.grpRequired.Controls.Add(this.lblCurbHeight);
        this.grpRequired.Controls.Add(this.txtHeight);
        this.grpRequired.Controls.Add(this.txtSlope);
        this.grpRequired.Controls.Add(this.lblStSlope);
        this.grpRequired.Controls.Add(this.lblStRoughness);
        this.grpRequired.Controls.Add(this.txtRoughness);
        this.grpRequired.BorderVisible = true;
        this.grpRequired.Location = new System.Drawing.Point(248, 78);
        this.grpRequired.Margin = new System.Windows.Forms.Padding(4);
        this.grpRequired.Name = "grpRequired";
        this.grpRequired.Padding = new System.Windows.Forms.Padding(4);
        this.grpRequired.Size = new System.Drawing.Size(0x1a0, 0xcb);
        this.grpRequired.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.Default;
        this.grpRequired.TabIndex = 6;
        this.grpRequired.TabStop = false;
        this.grpRequired.Text = "Required";
        // 
        // grpOptional
        // 
        this.grpOptional.Controls.Add(this.txtGutterDepreession);
        this.grpOptional.Controls.Add(this.lblGutterDepreession);
        this.grpOptional.Controls.Add(this.lblBackingWidth);
        this.grpOptional.Controls.Add(this.txtGutterWidth);
        this.grpOptional.Controls.Add(this.txtBackingWidth);
        this.grpOptional.Controls.Add(this.lblGutterWidth);
        this.grpOptional.Controls.Add(this.lblBackingSlope);
        this.grpOptional.Controls.Add(this.txtBackingRoughness);
        this.grpOptional.Controls.Add(this.txtBackingSlope);
        this.grpOptional.Controls.Add(this.lblBackingRoughness);
        this.grpOptional.BorderVisible = true;
        this.grpOptional.Location = new System.Drawing.Point(248, 309);
        this.grpOptional.Margin = new System.Windows.Forms.Padding(4);
        this.grpOptional.Name = "grpOptional";
        this.grpOptional.Padding = new System.Windows.Forms.Padding(4);
        this.grpOptional.Size = new System.Drawing.Size(0x1a0, 0xcb);
        this.grpOptional.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.Default;
        this.grpOptional.TabIndex = 15;
        this.grpOptional.TabStop = false;
        this.grpOptional.Text = "Optional";
        // 
        // txtGutterDepreession
        //
        this.txtGutterDepreession.SetPasteFilterEnabled(false);
        this.txtGutterDepreession.Caption = null;
        this.txtGutterDepreession.Location = new System.Drawing.Point(12, 46);
        this.txtGutterDepreession.Margin = new System.Windows.Forms.Padding(4);
        this.txtGutterDepreession.Name = "txtGutterDepreession";
        this.txtGutterDepreession.Size = new System.Drawing.Size(184, 22);
        this.txtGutterDepreession.TabIndex = 15;
        // 
        // lblGutterDepreession
        // 
        this.lblGutterDepreession.AutoSize = true;
        this.lblGutterDepreession.Location = new System.Drawing.Point(8, 23);
        this.lblGutterDepreession.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblGutterDepreession.Name = "lblGutterDepreession";
        this.lblGutterDepreession.Size = new System.Drawing.Size(46, 16);
        this.lblGutterDepreession.TabIndex = 91;
        this.lblGutterDepreession.Text = "Height";
        // 
        // txtGutterWidth
        //
        this.txtGutterWidth.SetPasteFilterEnabled(false);
        this.txtGutterWidth.Caption = null;
        this.txtGutterWidth.Location = new System.Drawing.Point(12, 101);
        this.txtGutterWidth.Margin = new System.Windows.Forms.Padding(4);
        this.txtGutterWidth.Name = "txtGutterWidth";
        this.txtGutterWidth.Size = new System.Drawing.Size(184, 22);
        this.txtGutterWidth.TabIndex = 16;
        // 
        // lblGutterWidth
        // 
        this.lblGutterWidth.AutoSize = true;
        this.lblGutterWidth.Location = new System.Drawing.Point(8, 79);
        this.lblGutterWidth.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lblGutterWidth.Name = "lblGutterWidth";
        this.lblGutterWidth.Size = new System.Drawing.Size(46, 16);
        this.lblGutterWidth.TabIndex = 90;
        this.lblGutterWidth.Text = "Slope:";
        // 
        // btnOptions
        // 
        this.btnOptions.Location = new System.Drawing.Point(839, 519);
        this.btnOptions.Margin = new System.Windows.Forms.Padding(4);
        this.btnOptions.Name = "btnOptions";
        this.btnOptions.Size = new System.Drawing.Size(100, 28);
        this.btnOptions.TabIndex = 0x1b;
        this.btnOptions.Text = "Options";
        this.btnOptions.UseVisualStyleBackColor = false;
        // 
        // FormStreetEditor
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(8f, 16f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(0x493, 0x232);
        this.Controls.Add(this.btnOptions);
        this.Controls.Add(this.grpOptional);
        this.Controls.Add(this.grpRequired);
        this.Controls.Add(this.lblList);
        this.Controls.Add(this.btnAdd);
        this.Controls.Add(this.btnDel);
        this.Controls.Add(this.lstStreet);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.txtName);
        this.Controls.Add(this.lblStName);
        this.Margin = new System.Windows.Forms.Padding(4);
        this.Name = "FormStreetEditor";
        this.Text = "Street Creator";
        this.Load += new System.EventHandler(this.FormStreetEditor_Load);
        ((System.ComponentModel.ISupportInitialize)(this.lstStreet)).EndInit();
        this.grpRequired.ResumeLayout(false);
        this.grpRequired.PerformLayout();
        this.grpOptional.ResumeLayout(false);
        this.grpOptional.PerformLayout();
        base.ResumeLayout(false);
        base.PerformLayout();

    }
}
