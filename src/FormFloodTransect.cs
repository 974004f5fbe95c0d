/*
 * Runs a two-page dialog. The floodplain page creates transect lines along center lines over a
 * DEM. The transect-objects page turns drawn transect lines into model transects that are attached
 * to conduits. Analyze gathers the lines that intersect each conduit and builds ChannelSection
 * objects from them. It then either keeps one transect per line (split mode) or averages the lines
 * into one transect per conduit, and fills the results grid and the transects list. Apply writes
 * those transects into the project and updates conduit attributes; in split mode it also cuts each
 * conduit at its lines and adds junctions.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.RTL;
using PCSWMM;

/// <summary>
/// Analysis and Apply share instance state: transects, conduitColumnIndex and the
/// irregular-conversion flags are set during an analysis run and read back by btnApply_Click and
/// SplitConduits. Apply therefore works on whatever the most recent successful Analyze produced.
/// The floodplain page exchanges its values with the transect manager through LoadSettings and
/// SaveSettings. The transect-objects page keeps its last choices in static fields, so they survive
/// while the process runs.
/// </summary>
public class FormFloodTransect : HelpAwareForm
{
    private NCommand optionsPopupCommand;
    private NCommand pageCommandOne;
    private NCommand pageCommandTwo;
    /// <summary>
    /// Set by UpdateSelection from the cmbTransect2 layer each time a grid selection is processed,
    /// and read by SelectItemShapes. While it is null, SelectItemShapes selects nothing.
    /// </summary>
    private TGIS_LayerVector transectLayer;
    private IContainer components;
    private StyledToolbar barDEM;
    private NCommand pageCommandThree;
    private StyledToolbar barFlowpath;
    private NCommand editShapeCommand;
    private StyledToolbar barTransect;
    private NCommand flagCommand;
    private NCommand zoomInCommand;
    private NButton btnClose;
    private NButton btnCreate;
    private ItemGridControl cmbDEM;
    private Label lblDEM;
    private ItemGridControl cmbCenterLine;
    private Label lblFlowpath;
    private ItemGridControl cmbTransect;
    private Label lblTransect1;
    private Label lblNotes1;
    private NButton btnRefresh;
    private Label lblTitle1;
    private Label lblUnits1;
    private Label lblLength;
    private CaptionTextBox txtMaxTransectLength;
    private Label lblSpacing;
    private CaptionTextBox txtTransectInterval;
    private NCheckBox chkSelectedFlowpath;
    private ItemGridControl cmbAutoLength;
    private Control4 tabControl;
    private NTabPage ntpTransects;
    private NTabPage ntpFlood;
    private NButton btnCancel;
    private NButton btnAnalyze;
    private Label label2;
    private NCheckBox chkSelected;
    private Label label9;
    private ItemGridControl cmbDEM2;
    private StyledToolbar barDEM2;
    private NCommand zoomOutCommand;
    private Label lblNotes2;
    private Panel pnlResults;
    private NListView grid;
    private NCheckBox chkCenterSelection;
    private Label lblResults;
    private NButton btnReport;
    private NButton btnCopy;
    private NButton btnClose2;
    private NButton btnApply;
    /// <summary>
    /// Static, so the selected tab outlives the dialog instance. It is written in
    /// FormFloodTransect_FormClosing and applied in SetupTabs.
    /// </summary>
    private static int lastTabIndex = 0;
    internal const int ModeNone = 1;
    internal const int ModeSplit = 2;
    internal const int ModeAverage = 3;
    /// <summary>
    /// Records whether the floodplain page was the last page shown. SetupTabs lets it override
    /// lastTabIndex, and tabControl_SelectedTabChanged keeps it current.
    /// </summary>
    private static bool floodTabSelected = false;
    /// <summary>
    /// Remembered DEM and overbank layer names for the transect-objects page. They are written at
    /// close and restored after the combos are filled, because the restoring calls choose among
    /// entries already loaded.
    /// </summary>
    private static string lastDemLayerName = null;
    private static string lastOverbankLayerName = null;
    /// <summary>
    /// Written from optSplit at close and applied in LoadSettings. FormFloodTransect_Load then sets
    /// the method radio buttons again from hasTimeArray, which FormClosing fills from the same
    /// check state.
    /// </summary>
    private static bool lastSplitSelected = false;
    /// <summary>
    /// Stored as true only when the check box was both enabled and checked at close. A choice made
    /// while the other method was active is therefore not carried over.
    /// </summary>
    private static bool lastUseLowestElevation = false;
    private static bool lastUseConduitName = false;
    /// <summary>
    /// Starts true, so the first opening checks optSplit. Afterwards it mirrors optSplit at close
    /// and decides which radio button FormFloodTransect_Load checks.
    /// </summary>
    private static bool hasTimeArray = true;
    private Label label5;
    private ItemGridControl cmbOverbank;
    private StyledToolbar barOverbank;
    private NCommand fitCommand;
    private NCommand clearSelectionCommand;
    private Label label8;
    private ItemGridControl cmbTransect2;
    private StyledToolbar barTransect2;
    private NCommand selectAllCommand;
    private NRadioButton optAverage;
    private NRadioButton optSplit;
    private Label lblAutoShorten;
    private Label lblMethod;
    private Label lblUnits3;
    private Label lblStationSpacing;
    private CaptionTextBox txtStations;
    private NCheckBox chkUseConduitName;
    private NCheckBox chkLowestEl;
    /// <summary>
    /// Created empty by ResetAnalysisState and filled by AverageSections or AddSplitSections.
    /// btnApply_Click stores each entry in the project. SplitConduits casts each entry's Tag back
    /// to ChannelSection, and only AddSplitSections sets that Tag.
    /// </summary>
    private List<PCSWMM.TTransect> transects;
    private Label lblRoughnessAttribute;
    private ItemGridControl cmbRoughnessAttribute;
    private Label lblRoughnessLayer;
    private ItemGridControl cmbRoughnessLayer;
    private StyledToolbar barRoughnessLayer;
    private NCommand panLeftCommand;
    private NCommand panRightCommand;
    /// <summary>
    /// Last roughness layer and attribute names. They are restored in LoadSettings only when the
    /// matching combo has entries.
    /// </summary>
    private static string lastRoughnessLayerName = null;
    private static string lastRoughnessAttribute = null;
    /// <summary>
    /// Units caption from FormMain, read on load. It fills the units labels and is formatted into
    /// the result column headers by AddResultColumns.
    /// </summary>
    private string unitsText = null;
    private FormMain formMain;
    /// <summary>
    /// Raised by every grid SelectedIndexChanged and cleared by UpdateSelection. A key or mouse
    /// release therefore reprocesses the map selection once per change, not once per index event.
    /// </summary>
    private bool isPlaying = false;
    /// <summary>
    /// Set by a Yes answer in CheckIrregular. Later non-IRREGULAR conduits then pass without
    /// prompting. Apply and SplitConduits rewrite such conduits to IRREGULAR with Geom1 to Geom4
    /// zeroed.
    /// </summary>
    private bool convertToIrregular;
    /// <summary>
    /// Set by a No answer in CheckIrregular. Later non-IRREGULAR conduits are logged and skipped
    /// without a new prompt.
    /// </summary>
    private bool skipNonIrregular;
    /// <summary>
    /// Set by Cancel in CheckIrregular. AnalyzeTransects checks it before each conduit and abandons
    /// the run.
    /// </summary>
    private bool cancelRequested;
    /// <summary>
    /// True when the transect layer has a Name field. It controls section naming in GetSectionName
    /// and AddSplitSections, and decides whether split pieces and junctions get C and J prefixes or
    /// reuse the conduit name.
    /// </summary>
    private bool hasNameField;
    private Label lblSigma;
    private Label lblUnits2;
    private CaptionTextBox txtMinTransectLength;
    private Label lblUseFilter;
    private ItemGridControl cmbUseFilter;
    private NCheckBox chkKeepInvalidLines;
    private Label label3;
    private Label lblUnits4;
    private CaptionTextBox txtFixedDepth;
    /// <summary>
    /// Grid column that holds the conduit name: 5 normally, or 7 when AddResultColumns inserts the
    /// two overbank columns before it. btnApply_Click reads conduit names from this column, and
    /// ShowResults gives every column up to it the narrow width.
    /// </summary>
    private int conduitColumnIndex = 0;
    /// <summary>
    /// Seven localized header formats. AddResultColumns passes each through string.Format with
    /// unitsText, so any {0} in a header becomes the units text. Index 5 is where the overbank
    /// columns are inserted.
    /// </summary>
    private readonly string[] columnHeaders = new string[] { Localizer2.GetLocalizedString("6640"), Localizer2.GetLocalizedString("6641"), Localizer2.GetLocalizedString("6642"), Localizer2.GetLocalizedString("6643"), Localizer2.GetLocalizedString("6644"), Localizer2.GetLocalizedString("6645"), Localizer2.GetLocalizedString("240") };

    /// <summary>
    /// InitializeComponent has to run before setText, AddOptionsCommand and attachEventHandlers,
    /// because all three use designer-created controls. Afterwards the client size is fitted to the
    /// tab control with a 12-pixel margin on the right and bottom. The results panel, which the
    /// designer places beside the tabs, is moved to a scaled (10, 0) and hidden until an analysis
    /// succeeds.
    /// </summary>
    public FormFloodTransect(FormMain mainForm)
    {
        this.HelpTopic = 0x5c;
        this.formMain = mainForm;
        this.Owner = mainForm;
        this.InitializeComponent();
        this.setText();
        this.AddOptionsCommand();
        FormMain.ApplyButtonTheme(this);
        // For a Chinese user interface, both bold headings are rebuilt from the form's own font
        // name and size, and label3 shows a single dash.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            this.label2.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
            this.lblTitle1.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
            this.label3.Text = "-";
        }
        this.ClientSize = new Size(this.tabControl.Bounds.Right + 12, this.tabControl.Bounds.Bottom + 12);
        this.pnlResults.Location = AppHelpers.ScalePoint(10, 0);
        this.pnlResults.Visible = false;
        // The roughness attribute controls stay disabled until RoughnessLayer_SelectedIndexChanged
        // sees a selected roughness layer.
        this.lblRoughnessAttribute.Enabled = this.cmbRoughnessAttribute.Enabled = false;
        this.attachEventHandlers();
    }

    /// <summary>
    /// Wires handlers in code; btnCreate, btnClose, btnRefresh and the Load event are wired in
    /// InitializeComponent instead. Toolbar commands on the two pages share handlers:
    /// pageCommandThree and zoomOutCommand both run OpenDem_Click, and flagCommand and
    /// selectAllCommand both run OpenTransectLayer_Click. The visible captions for these commands
    /// are set in SetupCommands.
    /// </summary>
    protected override void attachEventHandlers()
    {
        // Each numeric text box gets the shared decimal key filter. The fixed depth box gets it at
        // the end of this method.
        this.txtTransectInterval.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtMaxTransectLength.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtMinTransectLength.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtStations.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.editShapeCommand.Click += new CommandEventHandler(this.OpenCenterLineLayer_Click);
        this.flagCommand.Click += new CommandEventHandler(this.OpenTransectLayer_Click);
        this.zoomInCommand.Click += new CommandEventHandler(this.NewTransectLayer_Click);
        this.pageCommandThree.Click += new CommandEventHandler(this.OpenDem_Click);
        this.selectAllCommand.Click += new CommandEventHandler(this.OpenTransectLayer_Click);
        this.zoomOutCommand.Click += new CommandEventHandler(this.OpenDem_Click);
        this.fitCommand.Click += new CommandEventHandler(this.OpenOverbankLayer_Click);
        this.clearSelectionCommand.Click += new CommandEventHandler(this.NewOverbankLayer_Click);
        this.panLeftCommand.Click += new CommandEventHandler(this.OpenRoughnessLayer_Click);
        this.panRightCommand.Click += new CommandEventHandler(this.NewRoughnessLayer_Click);
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.btnAnalyze.Click += new EventHandler(this.btnAnalyze_Click);
        this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
        this.btnReport.Click += new EventHandler(this.btnReport_Click);
        this.btnApply.Click += new EventHandler(this.btnApply_Click);
        this.optSplit.CheckedChanged += new EventHandler(this.optSplit_CheckedChanged);
        this.chkCenterSelection.CheckedChanged += new EventHandler(this.chkCenterSelection_CheckedChanged);
        this.grid.KeyUp += new KeyEventHandler(this.grid_KeyUp);
        this.grid.MouseUp += new MouseEventHandler(this.grid_MouseUp);
        this.grid.SelectedIndexChanged += new EventHandler(this.grid_SelectedIndexChanged);
        base.FormClosing += new FormClosingEventHandler(this.FormFloodTransect_FormClosing);
        // ItemGridControl takes change handlers through a SelectedIndexChanged method call that
        // receives the handler, not through an event.
        this.cmbRoughnessLayer.SelectedIndexChanged(new EventHandler(this.RoughnessLayer_SelectedIndexChanged));
        this.cmbCenterLine.SelectedIndexChanged(new EventHandler(this.CenterLine_SelectedIndexChanged));
        this.cmbAutoLength.SelectedIndexChanged(new EventHandler(this.AutoLength_SelectedIndexChanged));
        this.txtFixedDepth.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
    }

    /// <summary>
    /// Only index 3 of cmbAutoLength enables the fixed depth box and its units label. Every other
    /// index, including -1 when nothing is chosen, disables them. LoadSettings calls this directly
    /// to sync the controls after applying the saved index.
    /// </summary>
    private void AutoLength_SelectedIndexChanged(object sender, EventArgs e)
    {
        bool fixedDepth = this.cmbAutoLength.SelectedIndex() == 3;
        this.txtFixedDepth.Enabled = this.lblUnits4.Enabled = fixedDepth;
    }

    /// <summary>
    /// Minimum transect length can be edited only while FormMain reports the SWMM engine and the
    /// chosen center line layer has layer-name index 5. ValidateInput checks the minimum only while
    /// the box is enabled.
    /// </summary>
    private void CenterLine_SelectedIndexChanged(object sender, EventArgs e)
    {
        bool enabled = this.formMain.IsSwmmEngine() && (this.formMain.GetLayerNameIndex(this.cmbCenterLine.Text) == 5);
        this.txtMinTransectLength.Enabled = enabled;
    }

    /// <summary>
    /// Enables the attribute controls when a roughness layer is selected and refills the attribute
    /// list from that layer's name. An index of -1 disables the attribute controls.
    /// </summary>
    private void RoughnessLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.lblRoughnessAttribute.Enabled = this.cmbRoughnessAttribute.Enabled = this.cmbRoughnessLayer.SelectedIndex() >= 0;
        FormDEMelev.FillAttributeCombo(this.cmbRoughnessLayer.Text, this.cmbRoughnessAttribute, false, false);
    }

    /// <summary>
    /// Lets the user pick a polygon layer file through Form2DSetup.ChooseLayerFile, which receives
    /// cmbRoughnessLayer; the returned name is not used here.
    /// </summary>
    private void OpenRoughnessLayer_Click(object sender, CommandEventArgs e)
    {
        string caption = Localizer2.GetLocalizedString("9980");
        string prompt = Localizer2.GetLocalizedString("9981");
        Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Polygon, caption, prompt, this.cmbRoughnessLayer);
    }

    /// <summary>
    /// Creates a polygon layer and adds a Float field named Roughness (width 32, 5 decimals), so
    /// the new layer offers a numeric attribute that CreateAnalysisContext accepts. The new entry
    /// is then selected at position method_2() minus one.
    /// </summary>
    private void NewRoughnessLayer_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Roughness";
        TGIS_LayerVector newLayer;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Polygon, layerName, Localizer2.GetLocalizedString("639"), out newLayer, true))
        {
            newLayer.AddField("Roughness", TGIS_FieldType.Float, 0x20, 5);
            this.cmbRoughnessLayer.LoadLayer(newLayer);
            this.cmbRoughnessLayer.SelectedIndex(this.cmbRoughnessLayer.items.method_2() - 1);
        }
    }

    /// <summary>
    /// Fills localized captions and adds the four cmbAutoLength entries. Because entries are added
    /// here, a second call would append them again. The order of the entries fixes the meaning of
    /// the indices tested in AutoLength_SelectedIndexChanged (3) and ValidateInput (1).
    /// </summary>
    protected override void setText()
    {
        this.btnClose.Text = Localizer2.GetLocalizedString("199");
        this.btnCreate.Text = Localizer2.GetLocalizedString("598");
        this.lblDEM.Text = Localizer2.GetLocalizedString("6646");
        this.lblLength.Text = Localizer2.GetLocalizedString("6650") + AppConstants.ColonSeparator();
        this.lblSpacing.Text = Localizer2.GetLocalizedString("6651") + AppConstants.ColonSeparator();
        this.ntpFlood.Text = Localizer2.GetLocalizedString("9057");
        this.ntpTransects.Text = Localizer2.GetLocalizedString("6662");
        this.label5.Text = Localizer2.GetLocalizedString("6664");
        this.label2.Text = Localizer2.GetLocalizedString("6666");
        this.label8.Text = Localizer2.GetLocalizedString("6659");
        this.label9.Text = Localizer2.GetLocalizedString("6646");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
        this.btnReport.Text = Localizer2.GetLocalizedString("1291");
        this.btnCopy.Text = Localizer2.GetLocalizedString("451");
        this.btnClose2.Text = Localizer2.GetLocalizedString("199");
        this.btnApply.Text = Localizer2.GetLocalizedString("31");
        this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        this.Text = Localizer2.GetLocalizedString("6669");
        this.lblResults.Text = string.Empty;
        this.lblStationSpacing.Text = Localizer2.GetLocalizedString("6653") + AppConstants.ColonSeparator();
        this.lblTitle1.Text = Localizer2.GetLocalizedString("6649");
        this.lblNotes1.Text = Localizer2.GetLocalizedString("6670");
        this.lblFlowpath.Text = Localizer2.GetLocalizedString("10054") + AppConstants.ColonSeparator();
        this.chkSelectedFlowpath.Text = Localizer2.GetLocalizedString("6652");
        this.btnRefresh.Text = Localizer2.GetLocalizedString("9058");
        this.editShapeCommand.Properties.TooltipText = Localizer2.GetLocalizedString("7113");
        this.lblAutoShorten.Text = Localizer2.GetLocalizedString("9059");
        this.cmbAutoLength.items.AddText(Localizer2.GetLocalizedString("202"));
        this.cmbAutoLength.items.AddText(Localizer2.GetLocalizedString("9060"));
        this.cmbAutoLength.items.AddText(Localizer2.GetLocalizedString("9061"));
        this.cmbAutoLength.items.AddText(Localizer2.GetLocalizedString("10055"));
        this.lblMethod.Text = Localizer2.GetLocalizedString("9062");
        this.optAverage.Text = Localizer2.GetLocalizedString("9063");
        this.optSplit.Text = Localizer2.GetLocalizedString("6663");
        this.chkLowestEl.Text = Localizer2.GetLocalizedString("9064");
        this.chkSelected.Text = Localizer2.GetLocalizedString("6407");
        this.cmbOverbank.Caption(Localizer2.GetLocalizedString("1730"));
        this.chkUseConduitName.Text = Localizer2.GetLocalizedString("6657");
        // The floodplain page reuses label8's transect-layer caption.
        this.lblTransect1.Text = this.label8.Text;
        this.lblNotes2.Text = Localizer2.GetLocalizedString("6671");
        this.lblRoughnessLayer.Text = Localizer2.GetLocalizedString("9984") + AppConstants.ColonSeparator();
        this.lblRoughnessAttribute.Text = Localizer2.GetLocalizedString("9985") + AppConstants.ColonSeparator();
        this.lblUseFilter.Text = Localizer2.GetLocalizedString("5305") + AppConstants.ColonSeparator();
        this.cmbRoughnessLayer.Caption(Localizer2.GetLocalizedString("1730"));
        this.lblUseFilter.Text = Localizer2.GetLocalizedString("10056") + AppConstants.ColonSeparator();
        this.chkKeepInvalidLines.Text = Localizer2.GetLocalizedString("10057");
        this.lblSigma.Text = PCSWMM.Properties.Resources.strLowerSigma;
    }

    /// <summary>
    /// Creates the options command at runtime and adds it to the center line toolbar. It is not
    /// part of the designer layout.
    /// </summary>
    private void AddOptionsCommand()
    {
        this.pageCommandTwo = new NCommand();
        this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("9053");
        this.pageCommandTwo.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_options;
        this.barFlowpath.Commands.Add(this.pageCommandTwo);
        this.pageCommandTwo.Click += new CommandEventHandler(this.AdvancedOptions_Click);
    }

    /// <summary>
    /// The advanced options dialog is modal and is disposed after it closes. Any exception goes to
    /// the shared error dialog rather than escaping the command handler.
    /// </summary>
    private void AdvancedOptions_Click(object sender, CommandEventArgs e)
    {
        try
        {
            FormAdvancedOptions options = new FormAdvancedOptions();
            options.ShowDialog();
            options.Dispose();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Copies the transect-objects page choices into static fields, then calls SaveSettings to push
    /// the floodplain page values into the transect manager. This runs on every close path,
    /// including btnCancel_Click, btnClose_Click and NewOverbankLayer_Click, so both pages restore
    /// their state next time.
    /// </summary>
    private void FormFloodTransect_FormClosing(object sender, FormClosingEventArgs e)
    {
        lastDemLayerName = this.cmbDEM2.Text;
        lastOverbankLayerName = this.cmbOverbank.Text;
        lastSplitSelected = this.optSplit.Checked;
        lastRoughnessLayerName = this.cmbRoughnessLayer.Text;
        lastRoughnessAttribute = this.cmbRoughnessAttribute.Text;
        hasTimeArray = this.optSplit.Checked;
        lastTabIndex = this.tabControl.SelectedIndex;
        lastUseConduitName = this.chkUseConduitName.Enabled && this.chkUseConduitName.Checked;
        lastUseLowestElevation = this.chkLowestEl.Enabled && this.chkLowestEl.Checked;
        this.SaveSettings();
    }

    /// <summary>
    /// The order matters. Tabs and commands are set up first, then the layer combos are filled, and
    /// only then does LoadSettings select saved names among those entries. The overbank name is
    /// restored only when its combo has entries. An exception anywhere in setup is shown in the
    /// error dialog and the form stays open in whatever state was reached.
    /// </summary>
    private void FormFloodTransect_Load(object sender, EventArgs e)
    {
        try
        {
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            this.SetupTabs();
            this.SetupCommands();
            this.FillLayerLists();
            this.FillUseFilterItems();
            this.LoadSettings();
            if (this.cmbOverbank.items.method_2() > 0)
            {
                this.cmbOverbank.DisplayText(lastOverbankLayerName);
            }
            // Pre-checks the selected-center-lines-only box when the manager's center line layer
            // already has selected shapes.
            List<long> selectedIds = AppHelpers.GetSelectedShapeIds((TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(this.formMain.GetTransectManager().CenterLineLayerName));
            this.chkSelectedFlowpath.Checked = selectedIds.Count > 0;
            // hasTimeArray chooses the method radio button. This replaces what LoadSettings set
            // from lastSplitSelected; both come from optSplit at the last close.
            if (hasTimeArray)
            {
                this.optSplit.Checked = true;
            }
            else
            {
                this.optAverage.Checked = true;
            }
            this.chkLowestEl.Checked = lastUseLowestElevation;
            this.chkUseConduitName.Checked = lastUseConduitName;
            this.unitsText = this.formMain.GetUnitsText();
            this.lblUnits1.Text = this.unitsText;
            this.lblUnits4.Text = this.lblUnits2.Text = this.unitsText;
            this.lblUnits3.Text = this.unitsText;
            // Check and radio buttons are resized before AdjustLayout measures label widths and
            // shifts controls.
            AppHelpers.ResizeCheckAndRadioButtons(this.ntpFlood);
            AppHelpers.ResizeCheckAndRadioButtons(this.ntpTransects);
            AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
            this.AdjustLayout();
            this.barFlowpath.TabStop = false;
            this.barDEM.TabStop = false;
            this.barDEM2.TabStop = false;
            this.barTransect.TabStop = false;
            this.barTransect2.TabStop = false;
            // Called directly, so chkLowestEl and chkUseConduitName get enabled states that match
            // the restored method.
            this.optSplit_CheckedChanged(null, null);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// The first entry is a localized text and the rest are the numbers 0.5 to 2. The manager
    /// stores the selected index (FilterCount), not the text, so the order of the entries matters.
    /// </summary>
    private void FillUseFilterItems()
    {
        this.cmbUseFilter.items.AddText(Localizer2.GetLocalizedString("10009"));
        this.cmbUseFilter.items.AddText("0.5");
        this.cmbUseFilter.items.AddText("1");
        this.cmbUseFilter.items.AddText("1.5");
        this.cmbUseFilter.items.AddText("2");
    }

    /// <summary>
    /// Widens the form when a localized label runs past the combo column. Example: if lblTransect1
    /// starts at X 25 and is 245 wide, it ends at 270, and adding 6 gives 276. With cmbCenterLine
    /// at 258 the shift is 18, so the form and tab control grow by 18 and the floodplain page's
    /// combos, toolbars and buttons move right by 18. With no overrun nothing moves.
    /// </summary>
    private void AdjustLayout()
    {
        int position = (this.lblTransect1.Location.X + this.lblTransect1.Width) + 6;
        int shift = position - this.cmbCenterLine.Location.X;
        if (shift > 0)
        {
            int pageShift = shift;
            this.Width += shift;
            this.btnClose.Location = new Point(this.btnClose.Location.X + shift, this.btnClose.Location.Y);
            this.btnCreate.Location = new Point(this.btnCreate.Location.X + shift, this.btnCreate.Location.Y);
            this.btnRefresh.Location = new Point(this.btnRefresh.Location.X + shift, this.btnRefresh.Location.Y);
            position = this.cmbCenterLine.Location.X + shift;
            this.cmbCenterLine.Location = new Point(position, this.cmbCenterLine.Location.Y);
            this.cmbDEM.Location = new Point(position, this.cmbDEM.Location.Y);
            this.cmbTransect.Location = new Point(position, this.cmbTransect.Location.Y);
            position = (this.cmbTransect.Location.X + this.cmbTransect.Width) + 6;
            this.barFlowpath.Location = new Point(position, this.barFlowpath.Location.Y);
            this.barDEM.Location = new Point(position, this.barDEM.Location.Y);
            this.barTransect.Location = new Point(position, this.barTransect.Location.Y);
            this.tabControl.Width += pageShift;
            this.btnAnalyze.Location = new Point(this.btnAnalyze.Location.X + pageShift, this.btnAnalyze.Location.Y);
            this.btnCancel.Location = new Point(this.btnCancel.Location.X + pageShift, this.btnCancel.Location.Y);
            // The transect-objects page is measured separately against label9. Its combos move by
            // their own overrun, and each toolbar is realigned to the right of its combo. The
            // roughness attribute combo has no toolbar.
            position = (this.label9.Location.X + this.label9.Width) + 6;
            pageShift = position - this.cmbDEM2.Location.X;
            if (pageShift > 0)
            {
                this.cmbDEM2.Location = new Point(this.cmbDEM2.Location.X + pageShift, this.cmbDEM2.Location.Y);
                LayoutHelpers.AlignRightOf(this.barDEM2, this.cmbDEM2);
                this.cmbTransect2.Location = new Point(this.cmbTransect2.Location.X + pageShift, this.cmbTransect2.Location.Y);
                LayoutHelpers.AlignRightOf(this.barTransect2, this.cmbTransect2);
                this.cmbOverbank.Location = new Point(this.cmbOverbank.Location.X + pageShift, this.cmbOverbank.Location.Y);
                LayoutHelpers.AlignRightOf(this.barOverbank, this.cmbOverbank);
                this.cmbRoughnessLayer.Location = new Point(this.cmbRoughnessLayer.Location.X + pageShift, this.cmbRoughnessLayer.Location.Y);
                LayoutHelpers.AlignRightOf(this.barRoughnessLayer, this.cmbRoughnessLayer);
                this.cmbRoughnessAttribute.Location = new Point(this.cmbRoughnessAttribute.Location.X + pageShift, this.cmbRoughnessAttribute.Location.Y);
            }
        }
        // The Refresh button widens to fit its text plus 18 pixels but never shrinks below its
        // designer width.
        int buttonWidth = AppHelpers.MeasureTextWidth(this.btnRefresh.Text, this.btnRefresh.Font) + 0x12;
        if (buttonWidth > this.btnRefresh.Width)
        {
            this.btnRefresh.Width = buttonWidth;
        }
    }

    /// <summary>
    /// Loads the floodplain page from the transect manager, then restores the transect-objects page
    /// from static fields. It has to run after FillLayerLists, because DisplayText and SelectLayer
    /// pick among entries already in the combos.
    /// </summary>
    private void LoadSettings()
    {
        this.txtTransectInterval.Text = this.formMain.GetTransectManager().IntervalValue.ToString();
        this.txtMaxTransectLength.Text = this.formMain.GetTransectManager().LengthValue.ToString();
        this.txtMinTransectLength.Text = this.formMain.GetTransectManager().MinLengthValue.ToString();
        this.txtStations.Text = this.formMain.GetTransectManager().SpacingValue.ToString();
        // ArcDirection is stored as the cmbAutoLength index, and ApplyToSelection drives
        // chkKeepInvalidLines. SaveSettings writes the same properties back from the same
        // controls, so the two methods have to stay paired.
        this.cmbAutoLength.SelectedIndex(this.formMain.GetTransectManager().ArcDirection);
        this.txtFixedDepth.Text = this.formMain.GetTransectManager().FixedDepth.ToString();
        this.chkKeepInvalidLines.Checked = this.formMain.GetTransectManager().ApplyToSelection;
        this.cmbUseFilter.SelectedIndex(this.formMain.GetTransectManager().FilterCount);
        // Brings the fixed depth controls in line with the index just applied.
        this.AutoLength_SelectedIndexChanged(null, null);
        this.cmbTransect.DisplayText(this.formMain.GetTransectManager().SwmmTransectLayerName);
        this.cmbCenterLine.DisplayText(this.formMain.GetTransectManager().CenterLineLayerName);
        FormDelineation.SelectLayer(this.cmbDEM, this.formMain.GetTransectManager().DemLayerName);
        FormDelineation.SelectLayer(this.cmbDEM2, lastDemLayerName);
        // The second transect combo falls back first to the manager's transect layer name and then
        // to its first entry, so it has a selection whenever it has entries.
        if (this.cmbTransect2.items.method_2() > 0)
        {
            if (this.cmbTransect2.SelectedIndex() < 0)
            {
                this.cmbTransect2.DisplayText(this.formMain.GetTransectManager().SwmmTransectLayerName);
            }
            if (this.cmbTransect2.SelectedIndex() < 0)
            {
                this.cmbTransect2.SelectedIndex(0);
            }
        }
        if (this.cmbRoughnessLayer.items.method_2() > 0)
        {
            this.cmbRoughnessLayer.DisplayText(lastRoughnessLayerName);
        }
        if (this.cmbRoughnessAttribute.items.method_2() > 0)
        {
            this.cmbRoughnessAttribute.DisplayText(lastRoughnessAttribute);
        }
        this.optSplit.Checked = lastSplitSelected;
        // chkSelected is checked and enabled only when the chosen center line layer has selected
        // shapes. AnalyzeTransects then uses the box to limit the run to selected conduits. If the
        // combo has no selection or the name is not a vector layer, the box keeps its current
        // state.
        if (this.cmbCenterLine.SelectedIndex() >= 0)
        {
            TGIS_LayerVector layer = this.formMain.tgis_ViewerWnd_0.Get(this.cmbCenterLine.Text) as TGIS_LayerVector;
            if (layer != null)
            {
                List<long> selectedIds = AppHelpers.GetSelectedShapeIds(layer);
                this.chkSelected.Checked = selectedIds.Count > 0;
                this.chkSelected.Enabled = selectedIds.Count > 0;
            }
        }
    }

    /// <summary>
    /// Re-adds the pages so the floodplain page comes first, then restores lastTabIndex. The change
    /// handler is attached after that restore. When floodTabSelected is set, the floodplain page is
    /// selected over the stored index. CancelButton starts as btnCancel, and
    /// tabControl_SelectedTabChanged switches it per page.
    /// </summary>
    private void SetupTabs()
    {
        this.tabControl.TabPages.Clear();
        this.tabControl.TabPages.Add(this.ntpFlood);
        this.tabControl.TabPages.Add(this.ntpTransects);
        this.tabControl.SelectedIndex = lastTabIndex;
        this.tabControl.SelectedTabChanged += new EventHandler(this.tabControl_SelectedTabChanged);
        this.CancelButton = this.btnCancel;
        if (floodTabSelected)
        {
            this.tabControl.SelectedTab = this.ntpFlood;
        }
    }

    /// <summary>
    /// Assigns captions and tooltips, and creates the clear commands for the overbank and roughness
    /// toolbars. Commands with TooltipHeading turned off get a bold heading built from their own
    /// text inside the tooltip body instead.
    /// </summary>
    private void SetupCommands()
    {
        this.flagCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        this.selectAllCommand.Properties.Text = this.flagCommand.Properties.Text;
        this.flagCommand.Properties.TooltipText = this.selectAllCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6672");
        this.zoomInCommand.Properties.Text = Localizer2.GetLocalizedString("220");
        this.zoomInCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6673");
        this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("218");
        this.zoomOutCommand.Properties.Text = this.pageCommandThree.Properties.Text;
        this.pageCommandThree.Properties.TooltipText = Localizer2.GetLocalizedString("1748");
        this.zoomOutCommand.Properties.TooltipText = this.pageCommandThree.Properties.TooltipText;
        this.fitCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        this.fitCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6676");
        this.clearSelectionCommand.Properties.Text = Localizer2.GetLocalizedString("220");
        this.clearSelectionCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6677");
        this.optionsPopupCommand = new NCommand();
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("243");
        this.optionsPopupCommand.Properties.TooltipHeading = false;
        this.optionsPopupCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.optionsPopupCommand.Properties.Text) + Localizer2.GetLocalizedString("9065");
        this.optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
        this.barOverbank.Commands.Add(this.optionsPopupCommand);
        this.optionsPopupCommand.Click += new CommandEventHandler(this.ClearOverbank_Click);
        this.pageCommandOne = new NCommand();
        this.pageCommandOne.Properties.Text = this.optionsPopupCommand.Properties.Text;
        this.pageCommandOne.Properties.TooltipHeading = false;
        this.pageCommandOne.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandOne.Properties.Text) + Localizer2.GetLocalizedString("9986");
        this.pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
        this.barRoughnessLayer.Commands.Add(this.pageCommandOne);
        this.pageCommandOne.Click += new CommandEventHandler(this.ClearRoughness_Click);
        this.panLeftCommand.Properties.Text = this.fitCommand.Properties.Text;
        this.panLeftCommand.Properties.TooltipHeading = false;
        this.panLeftCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.panLeftCommand.Properties.Text) + Localizer2.GetLocalizedString("9987");
        this.panRightCommand.Properties.Text = this.clearSelectionCommand.Properties.Text;
        this.panRightCommand.Properties.TooltipHeading = false;
        this.panRightCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.panRightCommand.Properties.Text) + Localizer2.GetLocalizedString("9988");
    }

    private void ClearRoughness_Click(object sender, CommandEventArgs e)
    {
        this.cmbRoughnessLayer.SelectedIndex(-1);
    }

    /// <summary>
    /// Sorts viewer layers into the combos by kind. Every arc layer goes to the center line list.
    /// Arc layers whose names FormMain does not recognize also go to both transect lists and the
    /// overbank list. Polygon layers go to the roughness list, and layers that
    /// TransectManager2.IsGridLayer accepts go to both DEM lists. Other vector layers are not
    /// offered anywhere.
    /// </summary>
    private void FillLayerLists()
    {
        TGIS_Layer layer;
        int visibleRows;
        for (int i = 0; i < this.formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            layer = this.formMain.tgis_ViewerWnd_0.Items[i];
            TGIS_LayerVector vector = layer as TGIS_LayerVector;
            if (vector != null)
            {
                if (vector.DefaultShapeType == TGIS_ShapeType.Arc)
                {
                    this.cmbCenterLine.LoadLayer(vector);
                    if (!this.formMain.IsKnownLayerName(layer.Name))
                    {
                        this.cmbTransect.items.AddText(layer.Name);
                        this.cmbTransect2.items.AddText(layer.Name);
                        this.cmbOverbank.items.AddText(layer.Name);
                    }
                    continue;
                }
                if (vector.DefaultShapeType == TGIS_ShapeType.Polygon)
                {
                    this.cmbRoughnessLayer.LoadLayer(vector);
                }
                continue;
            }
            if (TransectManager2.IsGridLayer(layer))
            {
                this.cmbDEM.items.AddText(layer.Name);
                this.cmbDEM2.items.AddText(layer.Name);
            }
        }
        // The center line dropdown shows at most 12 rows at a time.
        if (this.cmbCenterLine.items.method_2() > 12)
        {
            visibleRows = 12;
        }
        else
        {
            visibleRows = this.cmbCenterLine.items.method_2();
        }
        this.cmbCenterLine.SetMaxVisibleRows(visibleRows);
    }

    /// <summary>
    /// Lowest-elevation junction inverts apply only when conduits are split, and naming transects
    /// after conduits applies only when averaging. Each check box is enabled for its own method and
    /// stays visible otherwise.
    /// </summary>
    private void optSplit_CheckedChanged(object sender, EventArgs e)
    {
        this.chkLowestEl.Enabled = this.optSplit.Checked;
        this.chkUseConduitName.Enabled = this.optAverage.Checked;
    }

    /// <summary>
    /// With no overbank chosen (index -1), TryGetAnalysisLayers skips the overbank checks,
    /// CreateAnalysisContext passes a null overbank layer, and the results grid omits the two bank
    /// columns.
    /// </summary>
    private void ClearOverbank_Click(object sender, CommandEventArgs e)
    {
        this.cmbOverbank.SelectedIndex(-1);
    }

    /// <summary>
    /// Validates with refreshOnly set to true, so only the DEM, the transect layer, its fields,
    /// station spacing and the auto-length file rule are checked. The form is disabled and the wait
    /// cursor shown during sampling. The finally block restores both, even after an error dialog.
    /// </summary>
    private void btnRefresh_Click(object sender, EventArgs e)
    {
        if (!this.ValidateInput(true))
        {
            return;
        }
        try
        {
            this.Enabled = false;
            AppHelpers.ShowWaitCursor();
            // The dialog values go to the transect manager and the viewer is refreshed before
            // sampling starts.
            this.SaveSettings();
            this.formMain.RefreshViewer();
            TransectSampler sampler = new TransectSampler();
            // RefreshAll runs only when RunSampling reports success.
            if (sampler.RunSampling(this.chkSelectedFlowpath.Checked, this.cmbTransect.Text))
            {
                this.formMain.GetTransectManager().RefreshAll();
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            this.Enabled = true;
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Saves settings before validating, so typed values reach the transect manager even when
    /// validation fails. Refresh repaints the disabled form before the long BuildFlowLines call,
    /// and the finally block re-enables it and restores the cursor whatever the outcome.
    /// </summary>
    private void btnCreate_Click(object sender, EventArgs e)
    {
        this.SaveSettings();
        if (!this.ValidateInput(false))
        {
            this.formMain.GetTransectManager().SpacingValue = AppHelpers.ParseDoubleOrZero(this.txtStations.Text);
            return;
        }
        try
        {
            this.Enabled = false;
            this.Refresh();
            AppHelpers.ShowWaitCursor();
            FlowLineBuilder2 builder = new FlowLineBuilder2();
            builder.BuildFlowLines(this.chkSelectedFlowpath.Checked);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            this.Enabled = true;
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Writes the floodplain page into the transect manager. Text boxes go through
    /// ParseDoubleOrZero, so empty or non-numeric text is stored as 0. Option combos store their
    /// selected index, and layer combos store their text.
    /// </summary>
    private void SaveSettings()
    {
        this.formMain.GetTransectManager().SwmmTransectLayerName = this.cmbTransect.Text;
        this.formMain.GetTransectManager().DemLayerName = this.cmbDEM.Text;
        this.formMain.GetTransectManager().CenterLineLayerName = this.cmbCenterLine.Text;
        this.formMain.GetTransectManager().IntervalValue = AppHelpers.ParseDoubleOrZero(this.txtTransectInterval.Text);
        this.formMain.GetTransectManager().LengthValue = AppHelpers.ParseDoubleOrZero(this.txtMaxTransectLength.Text);
        this.formMain.GetTransectManager().MinLengthValue = AppHelpers.ParseDoubleOrZero(this.txtMinTransectLength.Text);
        this.formMain.GetTransectManager().SpacingValue = AppHelpers.ParseDoubleOrZero(this.txtStations.Text);
        this.formMain.GetTransectManager().ArcDirection = this.cmbAutoLength.SelectedIndex();
        this.formMain.GetTransectManager().ApplyToSelection = this.chkKeepInvalidLines.Checked;
        this.formMain.GetTransectManager().FixedDepth = AppHelpers.ParseDoubleOrZero(this.txtFixedDepth.Text);
        this.formMain.GetTransectManager().FilterCount = this.cmbUseFilter.SelectedIndex();
    }

    /// <summary>
    /// Shared by both pages' open-transect commands. The chosen file goes into cmbTransect through
    /// ChooseLayerFile. When a name comes back, it is passed to MoveLayerBeforeFva and also
    /// appended to and selected in cmbTransect2, so both pages can use the layer.
    /// </summary>
    private void OpenTransectLayer_Click(object sender, CommandEventArgs e)
    {
        string caption = Localizer2.GetLocalizedString("6679");
        string prompt = Localizer2.GetLocalizedString("6680");
        string layerName = Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Arc, caption, prompt, this.cmbTransect);
        if (!string.IsNullOrEmpty(layerName))
        {
            this.formMain.GetTransectManager().MoveLayerBeforeFva(layerName);
            this.cmbTransect2.items.AddText(layerName);
            this.cmbTransect2.SelectedIndex(this.cmbTransect2.items.method_2() - 1);
        }
    }

    /// <summary>
    /// Success is judged by newLayer being non-null, not by the prompt's return value. The new
    /// layer's params list is cleared and ResetTransectLayer is applied before the layer is offered
    /// in both transect combos. GetTransectStateForLayer is then called for its name.
    /// </summary>
    private void NewTransectLayer_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Transects";
        TGIS_LayerVector newLayer = null;
        MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, layerName, Localizer2.GetLocalizedString("2026"), out newLayer, false);
        if (newLayer != null)
        {
            newLayer.ParamsList.Clear();
            this.formMain.GetTransectManager().ResetTransectLayer(newLayer);
            this.cmbTransect.AddItem(newLayer.Name);
            this.cmbTransect2.AddItem(newLayer.Name);
            this.formMain.GetTransectManager().GetTransectStateForLayer(newLayer.Name);
        }
    }

    /// <summary>
    /// The added DEM is appended to and selected in both DEM combos, so the two pages use the same
    /// grid.
    /// </summary>
    private void OpenDem_Click(object sender, CommandEventArgs e)
    {
        string layerName;
        if (BrowseDemLayer(out layerName))
        {
            this.cmbDEM.items.AddText(layerName);
            this.cmbDEM.SelectedIndex(this.cmbDEM.items.method_2() - 1);
            this.cmbDEM2.items.AddText(layerName);
            this.cmbDEM2.SelectedIndex(this.cmbDEM2.items.method_2() - 1);
        }
    }

    /// <summary>
    /// Static, so other code can browse for a DEM without this dialog. The file dialog starts in
    /// location path slot 0x16 and stores the chosen folder back there. Returns true only when
    /// AddDemLayer accepts the file; on cancel or error, layerName stays null and the result is
    /// false.
    /// </summary>
    public static bool BrowseDemLayer(out string layerName)
    {
        layerName = null;
        OpenFileDialog dialog = null;
        string title = Localizer2.GetLocalizedString("6630");
        FormMain mainForm = AppContext.MainForm;
        dialog = new OpenFileDialog();
        try
        {
            dialog.Filter = "All grid files|*.ADF;*.BT;*.DEM;*.DT0;*.DT1;*.DT2;*.GRD;*.ASC;*.FLT;*.TIF;*.TIFF;*.img|" + Localizer2.GetLocalizedString("485");
            dialog.Title = title;
            dialog.InitialDirectory = mainForm.locationPaths.GetPath(0x16);
            if (dialog.ShowDialog() != DialogResult.Cancel)
            {
                string fileName = dialog.FileName;
                mainForm.locationPaths.SetPath(0x16, Path.GetDirectoryName(fileName));
                return AddDemLayer(fileName, out layerName);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        dialog.Dispose();
        return false;
    }

    /// <summary>
    /// Creates a layer object from the file only to learn the name it would get. If a viewer layer
    /// already has that name, it is reused when its path matches (trimmed, ignoring case) and it is
    /// a grid image layer. Otherwise a name-clash message is shown and false returned; for example,
    /// two different files with the same base name cannot both be loaded. New files are added
    /// through FormMain.
    /// </summary>
    internal static bool AddDemLayer(string fileName, out string layerName)
    {
        FormMain mainForm = AppContext.MainForm;
        TGIS_Layer layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(fileName), fileName);
        layerName = layer.Name;
        TGIS_Layer existingLayer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, layerName);
        if (existingLayer != null)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(existingLayer.Path, fileName) && VectorLayerExtensions.IsGridImageLayer(existingLayer))
            {
                return true;
            }
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), layerName), MessageBoxIcon.Hand);
            return false;
        }
        // After loading, the viewer is refreshed and the layer is looked up again by the returned
        // name. A layer that loads but is not a grid gets a message and a false result.
        layerName = mainForm.AddLayerFromFile(fileName, true);
        if (layerName != null)
        {
            mainForm.RefreshViewer();
            layer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, layerName);
            if (TransectManager2.IsGridLayer(layer))
            {
                return true;
            }
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6631"), MessageBoxIcon.Hand);
        }
        return false;
    }

    /// <summary>
    /// Lets the user pick an arc layer file for the center line combo. When a name comes back, it
    /// is passed to MoveLayerBeforeFva.
    /// </summary>
    private void OpenCenterLineLayer_Click(object sender, CommandEventArgs e)
    {
        string caption = Localizer2.GetLocalizedString("2022");
        string prompt = Localizer2.GetLocalizedString("6684");
        string layerName = Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Arc, caption, prompt, this.cmbCenterLine);
        if (!string.IsNullOrEmpty(layerName))
        {
            this.formMain.GetTransectManager().MoveLayerBeforeFva(layerName);
        }
    }

    /// <summary>
    /// Puts the transect and DEM layer names into the manager, then closes.
    /// FormFloodTransect_FormClosing then also runs SaveSettings.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.formMain.GetTransectManager().SwmmTransectLayerName = this.cmbTransect.Text;
        this.formMain.GetTransectManager().DemLayerName = this.cmbDEM.Text;
        base.Close();
    }

    /// <summary>
    /// Zooms the main view only when the box becomes checked. Focus returns to the grid, so
    /// keyboard navigation through results continues.
    /// </summary>
    private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (this.chkCenterSelection.Checked)
        {
            this.formMain.ZoomToLayers(true);
        }
        this.grid.Focus();
    }

    private void grid_KeyUp(object sender, KeyEventArgs e)
    {
        if (this.isPlaying)
        {
            this.UpdateSelection();
        }
    }

    /// <summary>
    /// Only sets the flag. The actual map selection happens on the following KeyUp or MouseUp, so a
    /// multi-row gesture is processed once after it ends.
    /// </summary>
    private void grid_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.isPlaying = true;
    }

    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        if (this.isPlaying)
        {
            this.UpdateSelection();
        }
    }

    /// <summary>
    /// Callback for ShapeSelection. It marks the transect line uids stored in the row's Tag as
    /// selected in transectLayer; averaged rows carry several uids and split rows carry one. It
    /// returns null.
    /// </summary>
    private TGIS_Shape SelectItemShapes(ListViewItem item)
    {
        if (this.transectLayer != null)
        {
            List<long> uids = item.Tag as List<long>;
            if (uids != null)
            {
                VectorLayerExtensions.SetShapesSelected(this.transectLayer, uids, true);
            }
        }
        return null;
    }

    /// <summary>
    /// Clears the pending flag first, then resolves the transect layer named in cmbTransect2. If
    /// the layer is not found, transectLayer is left as TryGetVectorLayer set it and no selection
    /// is made. chkCenterSelection's state is passed through to ShapeSelection.
    /// </summary>
    private void UpdateSelection()
    {
        this.isPlaying = false;
        if (this.formMain.GetTransectManager().TryGetVectorLayer(this.cmbTransect2.Text, out this.transectLayer))
        {
            new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, null).ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(this.SelectItemShapes), this.transectLayer, null);
        }
    }

    /// <summary>
    /// Lets the user pick an arc layer file for the overbank combo through ChooseLayerFile.
    /// </summary>
    private void OpenOverbankLayer_Click(object sender, CommandEventArgs e)
    {
        string caption = Localizer2.GetLocalizedString("6713");
        string prompt = Localizer2.GetLocalizedString("6714");
        Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Arc, caption, prompt, this.cmbOverbank);
    }

    /// <summary>
    /// Creates an arc layer drawn as a 10-wide blue line with no outline and selects it as the
    /// overbank layer. If the user agrees to draw it now, settings are saved and the dialog closes
    /// before FormMain makes the layer current and begins editing.
    /// </summary>
    private void NewOverbankLayer_Click(object sender, CommandEventArgs e)
    {
        string name = "Overbank";
        TGIS_LayerVector vector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, name, Localizer2.GetLocalizedString("6716"), out vector, true))
        {
            vector.Params.Line.Width = 10;
            vector.Params.Line.Color = TGIS_Color.Blue;
            vector.Params.Line.OutlineWidth = 0;
            this.cmbOverbank.items.AddText(vector.Name);
            this.cmbOverbank.SelectedIndex(this.cmbOverbank.items.method_2() - 1);
            this.formMain.GetTransectManager().MoveLayerBeforeFva(vector.Name);
            if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("6715"), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
            {
                this.SaveSettings();
                base.Close();
                this.formMain.SetCurrentLayer(vector);
                this.formMain.BeginEdit();
            }
        }
    }

    /// <summary>
    /// Checks that all sections mark banks the same way. A bank counts as present when its
    /// LeftRoughness or RightRoughness value equals one of the section's Stations exactly, and 0
    /// never counts. The first section may have both banks or neither, and every later section must
    /// match it. Example: stations 0, 5, 10, 15 with banks 5 and 10 give true and true for that
    /// section. Fewer than two sections, a null entry or an exception returns false.
    /// </summary>
    private bool HaveMatchingBanks(List<ChannelSection> sections)
    {
        try
        {
            if ((sections != null) && (sections.Count >= 2))
            {
                // Uses exact double equality, so a bank value that differs from every station by
                // rounding counts as absent.
                Func<ChannelSection, double, bool> hasStation = delegate (ChannelSection section, double station)
                {
                    if (station == 0.0)
                    {
                        return false;
                    }
                    for (int j = 0; j < section.Stations.Count; j++)
                    {
                        if (section.Stations[j] == station)
                        {
                            return true;
                        }
                    }
                    return false;
                };
                ChannelSection first = sections[0];
                if (first == null)
                {
                    return false;
                }
                bool leftFound = hasStation(first, first.LeftRoughness);
                bool rightFound = hasStation(first, first.RightRoughness);
                if (leftFound != rightFound)
                {
                    return false;
                }
                for (int i = 1; i < sections.Count; i++)
                {
                    ChannelSection section = sections[i];
                    if (section == null)
                    {
                        return false;
                    }
                    bool sectionLeftFound = hasStation(section, section.LeftRoughness);
                    bool sectionRightFound = hasStation(section, section.RightRoughness);
                    if ((leftFound != sectionLeftFound) || (rightFound != sectionRightFound))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
            return false;
        }
    }

    /// <summary>
    /// Builds the analysis context from the DEM plus optional layers. A roughness layer is used
    /// only when its name resolves to a polygon vector layer whose chosen attribute exists and is
    /// Float or Number; otherwise the roughness layer and field stay null. Each accepted optional
    /// layer is appended to layers, so the coordinate system check in AnalyzeTransects covers it as
    /// well.
    /// </summary>
    private AnalysisContext CreateAnalysisContext(TGIS_LayerPixel demLayer, List<TGIS_Layer> layers)
    {
        TGIS_LayerVector roughnessLayer = null;
        string roughnessField = null;
        TransectManager2 manager = AppContext.MainForm.GetTransectManager();
        string roughnessLayerName = this.cmbRoughnessLayer.Text;
        TGIS_LayerVector candidate;
        TGIS_LayerVector overbankLayer;
        if (manager.TryGetVectorLayer(roughnessLayerName, out candidate) && (candidate.DefaultShapeType == TGIS_ShapeType.Polygon))
        {
            int fieldIndex = candidate.FindFieldInternal(this.cmbRoughnessAttribute.Text);
            if (fieldIndex >= 0)
            {
                TGIS_FieldInfo fieldInfo = candidate.FieldInfo(fieldIndex);
                if ((fieldInfo.FieldType == TGIS_FieldType.Float) || (fieldInfo.FieldType == TGIS_FieldType.Number))
                {
                    roughnessLayer = candidate;
                    roughnessField = fieldInfo.Name;
                    layers.Add(candidate);
                }
            }
        }
        overbankLayer = null;
        if (this.cmbOverbank.SelectedIndex() >= 0)
        {
            // TryGetAnalysisLayers has already confirmed that the overbank layer exists, and this
            // cast relies on it running first.
            overbankLayer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(this.cmbOverbank.Text);
            layers.Add(overbankLayer);
        }
        return new AnalysisContext(demLayer, overbankLayer, roughnessLayer, roughnessField);
    }

    /// <summary>
    /// Runs one analysis pass over the conduits. The viewer's coordinate system and visible extent
    /// are saved first, because CheckLayerCoordinateSystems may change the projection. The finally
    /// block restores them only when projectionChanged is set, and releases the context's layers on
    /// every exit. Returns true when the loop completes; it returns false for missing layers, no
    /// conduits, a refused projection check, a cancel, or an exception.
    /// </summary>
    private bool AnalyzeTransects()
    {
        bool projectionChanged = false;
        TGIS_CSCoordinateSystem originalCS = this.formMain.tgis_ViewerWnd_0.CS;
        TGIS_Extent originalExtent = this.formMain.tgis_ViewerWnd_0.VisibleExtent;
        AnalysisContext context = null;
        try
        {
            TGIS_LayerPixel demLayer;
            TGIS_LayerVector transectLines;
            TGIS_LayerVector conduitLayer;
            if (!this.TryGetAnalysisLayers(out demLayer, out transectLines, out conduitLayer))
            {
                return false;
            }
            // chkSelected limits the run to selected conduits; otherwise every shape in the
            // conduit layer is used.
            List<long> conduitIds = this.chkSelected.Checked ? AppHelpers.GetSelectedShapeIds(conduitLayer) : AppHelpers.GetAllShapeIds(conduitLayer);
            if (conduitIds.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6699"), MessageBoxIcon.Hand);
                // An empty selection leaves Analyze enabled so the user can select conduits and
                // retry. An empty conduit layer disables Analyze instead.
                if (!this.chkSelected.Checked)
                {
                    this.btnAnalyze.Enabled = false;
                }
                return false;
            }
            List<TGIS_Layer> layers = new List<TGIS_Layer>();
            layers.Add(demLayer);
            layers.Add(conduitLayer);
            context = this.CreateAnalysisContext(demLayer, layers);
            if (!this.formMain.CheckLayerCoordinateSystems(transectLines, layers, out projectionChanged))
            {
                return false;
            }
            StringBuilder builder = new StringBuilder();
            // Columns are added and per-run state reset before any row is produced, so the
            // transects list and irregular-conversion flags start fresh for this run.
            this.AddResultColumns();
            this.ResetAnalysisState(transectLines);
            context.SetTransectLayer(transectLines);
            this.formMain.SetProgressBar(Localizer2.GetLocalizedString("6702"), conduitIds.Count);
            // Progress steps after more than a hundredth of the conduits. Example: with 250
            // conduits the interval is 2 and Step runs on every third conduit; with fewer than 100
            // the interval is 0 and every conduit steps.
            int progressInterval = conduitIds.Count / 100;
            int progressCounter = 0;
            string messagePrefix = Localizer2.GetLocalizedString("9066") + "\r\n";
            // Shared across conduits, so a transect line that meets two conduits is claimed only
            // by the first one processed.
            Dictionary<long, int> processedTransects = new Dictionary<long, int>();
            double conversionFactor = this.GetUnitConversionFactor();
            for (int i = 0; i < conduitIds.Count; i++)
            {
                TGIS_Shape conduit = conduitLayer.GetShape(conduitIds[i]);
                conduit = conduit.MakeEditable();
                // A Cancel answer from CheckIrregular takes effect here, before the next conduit,
                // and closes the progress bar.
                if (this.cancelRequested)
                {
                    this.formMain.CloseBar();
                    return false;
                }
                List<ChannelSection> crossSections = this.CollectSections(conduit, context, transectLines, messagePrefix, builder, processedTransects);
                if (crossSections.Count > 0)
                {
                    // A factor other than 1 comes from GetUnitConversionFactor. Each section is
                    // scaled before it reaches the grid or the transects list.
                    if (conversionFactor != 1.0)
                    {
                        foreach (ChannelSection section in crossSections)
                        {
                            section.Scale(conversionFactor);
                        }
                    }
                    if (this.optSplit.Checked)
                    {
                        this.AddSplitSections(crossSections, builder);
                    }
                    else
                    {
                        this.AverageSections(crossSections, builder);
                    }
                }
                progressCounter++;
                if (progressCounter > progressInterval)
                {
                    this.formMain.Step(i);
                    progressCounter = 0;
                }
            }
            this.formMain.CloseBar();
            // Messages gathered by all helpers in builder are written to the log once, after the
            // progress bar closes.
            if (builder.Length > 0)
            {
                messagePrefix = builder.ToString();
                builder.Length = 0;
                this.formMain.WriteLogMessage(messagePrefix, AppConstants.ApplicationTitle);
            }
            return true;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            if (projectionChanged)
            {
                this.formMain.SetCoordinateSystem(originalCS);
                this.formMain.tgis_ViewerWnd_0.VisibleExtent = originalExtent;
            }
            if (context != null)
            {
                context.ReleaseLayers();
            }
        }
        return false;
    }

    /// <summary>
    /// Returns 1 unless FormMain reports the SWMM engine and a project is loaded. With genum0_0
    /// equal to const_0 and an SI project, the factor is 0.3048 (metres per foot). With const_1 and
    /// a US project, it is 3.28084 (feet per metre). Any other combination keeps 1.
    /// </summary>
    private double GetUnitConversionFactor()
    {
        double factor = 1.0;
        if (this.formMain.IsSwmmEngine() && (this.formMain.GetProject() != null))
        {
            if (this.formMain.genum0_0 != FieldCatalog.MapUnitKind.const_0)
            {
                if ((this.formMain.genum0_0 == FieldCatalog.MapUnitKind.const_1) && (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.US))
                {
                    factor = 3.28084;
                }
                return factor;
            }
            if (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
            {
                factor = 0.3048;
            }
        }
        return factor;
    }

    /// <summary>
    /// Called once per analysis before the loop. The Name field check decides naming in
    /// GetSectionName and the split step. The conversion and skip answers are reset, so the
    /// irregular prompt can appear again in this run.
    /// </summary>
    private void ResetAnalysisState(TGIS_LayerVector transectLines)
    {
        int nameFieldIndex = transectLines.FindFieldInternal("Name");
        this.hasNameField = nameFieldIndex >= 0;
        this.cancelRequested = false;
        this.convertToIrregular = false;
        this.skipNonIrregular = false;
        this.conduitColumnIndex = 5;
        if (this.cmbOverbank.SelectedIndex() >= 0)
        {
            this.conduitColumnIndex += 2;
        }
        this.transects = new List<PCSWMM.TTransect>();
    }

    /// <summary>
    /// Checks the DEM grid, the transect layer, the conduit layer (AppConstants.ObjectTypeNames[5])
    /// and, when one is chosen, the overbank layer, in that order. The first failure shows a
    /// message, focuses the relevant control and returns false. A missing conduit layer also
    /// disables Analyze. The overbank layer may not be the transect layer itself.
    /// </summary>
    private bool TryGetAnalysisLayers(out TGIS_LayerPixel demLayer, out TGIS_LayerVector transectLines, out TGIS_LayerVector conduitLayer)
    {
        transectLines = conduitLayer = null;
        if (!this.formMain.GetTransectManager().TryGetGridLayer(this.cmbDEM2.Text, out demLayer))
        {
            FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetErrorPrefix(), this.cmbDEM2.Text), MessageBoxIcon.Hand);
            this.cmbDEM2.Focus();
            return false;
        }
        if (!this.formMain.GetTransectManager().TryGetVectorLayer(this.cmbTransect2.Text, out transectLines))
        {
            FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetTransectLayerMessage(), this.cmbTransect2.Text), MessageBoxIcon.Hand);
            this.cmbTransect2.Focus();
            return false;
        }
        if (!this.formMain.GetTransectManager().TryGetVectorLayer(AppConstants.ObjectTypeNames[5], out conduitLayer))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("731"), MessageBoxIcon.Hand);
            this.btnAnalyze.Enabled = false;
            return false;
        }
        if (this.cmbOverbank.SelectedIndex() >= 0)
        {
            TGIS_LayerVector overbankLayer;
            if (!this.formMain.GetTransectManager().TryGetVectorLayer(this.cmbOverbank.Text, out overbankLayer))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6700"), this.cmbOverbank.Text), MessageBoxIcon.Hand);
                this.cmbOverbank.Focus();
                return false;
            }
            if (overbankLayer.Name == transectLines.Name)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6701"), MessageBoxIcon.Hand);
                this.cmbOverbank.Focus();
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Builds the grid headers. Without an overbank layer, the seven headers become columns 0 to 6.
    /// With one, colleft and colright are inserted before header 5, giving nine columns with the
    /// conduit name at 7. This matches conduitColumnIndex and the subitem order in AddResultRow.
    /// </summary>
    private void AddResultColumns()
    {
        string header;
        bool hasOverbank = this.cmbOverbank.SelectedIndex() >= 0;
        for (int i = 0; i < this.columnHeaders.Length; i++)
        {
            if (hasOverbank && (i == 5))
            {
                header = Localizer2.GetLocalizedString("3210");
                this.grid.Columns.Add("colleft", header);
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[this.grid.Columns.Count - 1], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.TextRightImageLeft, null, new NPadding(4, 2, 2, 4), true, SortMode.TextNumeric, true));
                header = Localizer2.GetLocalizedString("3211");
                this.grid.Columns.Add("colright", header);
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[this.grid.Columns.Count - 1], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.TextRightImageLeft, null, new NPadding(4, 2, 2, 4), true, SortMode.TextNumeric, true));
            }
            header = string.Format(this.columnHeaders[i], this.unitsText);
            this.grid.Columns.Add("col" + i.ToString(), header);
            // Header indices 2 to 4 sort as culture-aware numeric text. All other headers, and the
            // two bank columns, use plain numeric text sorting.
            if ((i >= 2) && (i < 5))
            {
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[this.grid.Columns.Count - 1], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.TextRightImageLeft, null, new NPadding(4, 2, 2, 4), true, SortMode.TextNumericWithCulture, true));
            }
            else
            {
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[this.grid.Columns.Count - 1], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.TextRightImageLeft, null, new NPadding(4, 2, 2, 4), true, SortMode.TextNumeric, true));
            }
        }
        AppHelpers.StyleListView(this.grid);
        // The center-selection check box is pinned 6 pixels from the panel's right edge before the
        // panel is shown.
        int checkBoxX = (this.pnlResults.Width - this.chkCenterSelection.Width) - 6;
        this.chkCenterSelection.Location = new Point(checkBoxX, this.chkCenterSelection.Location.Y);
        this.grid.HeaderHeight = 0x2a;
    }

    /// <summary>
    /// Gathers ChannelSection objects for one conduit. It uses transect lines that relate to the
    /// conduit by the pattern "T********", which in DE-9IM notation means the interiors intersect.
    /// Lines already claimed by an earlier conduit are skipped through processedTransects. A line
    /// is used only when its use field, TransectFields()[1], reads YES in any letter case; a
    /// missing value fails that test.
    /// </summary>
    private List<ChannelSection> CollectSections(TGIS_Shape conduit, AnalysisContext context, TGIS_LayerVector transectLines, string messagePrefix, StringBuilder log, Dictionary<long, int> processedTransects)
    {
        List<ChannelSection> sections = new List<ChannelSection>();
        try
        {
            if (conduit != null)
            {
                string sectionName = null;
                string conduitName = ShapeExtensions.GetName(conduit);
                // The localized prefix is formatted once with the conduit name and uid, and every
                // log line about this conduit starts with the result.
                messagePrefix = string.Format(messagePrefix, conduitName, conduit.Uid);
                if (this.CheckIrregular(conduit, messagePrefix, log))
                {
                    List<long> transectIds = new List<long>();
                    // Uids are collected before any shape is processed, so the FindFirst and
                    // FindNext scan finishes before GetShape and MakeEditable are called on the
                    // layer.
                    TGIS_Shape transectShape = transectLines.FindFirst(conduit.ProjectedExtent, "", conduit, "T********", true);
                    while (transectShape != null)
                    {
                        if (!processedTransects.ContainsKey(transectShape.Uid))
                        {
                            transectIds.Add(transectShape.Uid);
                            processedTransects.Add(transectShape.Uid, 0);
                        }
                        transectShape = transectLines.FindNext();
                    }
                    string useFieldName = TransectManager2.TransectFields()[1].ShortName;
                    for (int i = 0; i < transectIds.Count; i++)
                    {
                        transectShape = transectLines.GetShape(transectIds[i]);
                        TGIS_Shape editableShape = transectShape.MakeEditable();
                        if (AppHelpers.GetShapeFieldString(editableShape, useFieldName)?.ToUpper() == "YES")
                        {
                            // A line with fewer than two points cannot give a profile, so it is
                            // logged and skipped.
                            if (editableShape.GetNumPoints() < 2)
                            {
                                log.AppendLine(messagePrefix + Localizer2.GetLocalizedString("6704"));
                                continue;
                            }
                            // In split mode, a line that crosses the conduit more than once is
                            // rejected. SplitConduits later expects each line to cut the conduit
                            // into exactly two pieces.
                            if (this.optSplit.Checked)
                            {
                                TGIS_PointList crossings = editableShape.GetCrossings(conduit);
                                if ((crossings != null) && (crossings.Count > 1))
                                {
                                    log.AppendLine(messagePrefix + Localizer2.GetLocalizedString("6705"));
                                    continue;
                                }
                            }
                            // An existing transect object built from the shape is preferred. Only
                            // when CreateTransectObject returns null is a profile sampled through
                            // the analysis context.
                            PCSWMM.TTransect transect = this.formMain.GetTransectManager().CreateTransectObject(editableShape);
                            if (transect == null)
                            {
                                transect = context.SampleTransect(editableShape);
                            }
                            // Fewer than two Y values cannot form a cross-section; the count is
                            // logged and the line dropped.
                            if (transect.Ydata.Count < 2)
                            {
                                log.AppendLine(messagePrefix + string.Format(Localizer2.GetLocalizedString("6710"), transect.Ydata.Count));
                            }
                            else
                            {
                                // The name is taken before the section is added, so fallback
                                // numbering starts at 1 for the first usable line of this conduit.
                                sectionName = this.GetSectionName(editableShape, sections.Count + 1);
                                double minDepth = 0.0;
                                double maxDepth = 0.0;
                                // GetDepthRange's two outputs become MinElevation and
                                // MaxElevation, which AddResultRow shows rounded to three places.
                                transect.GetDepthRange(out minDepth, out maxDepth);
                                ChannelSection section = new ChannelSection(editableShape);
                                section.LoadFromTransect(transect);
                                section.MinElevation = minDepth;
                                section.MaxElevation = maxDepth;
                                section.ConduitName = conduitName;
                                section.SectionId = sectionName;
                                section.Length = Math.Round(editableShape.Length(), 3);
                                context.SetBankStations(section, editableShape);
                                // In split mode, the Slope property holds the distance returned by
                                // TryComputeTransectLength. SplitConduits orders the cuts by this
                                // value, so a line whose distance cannot be computed is logged and
                                // dropped.
                                if (this.optSplit.Checked)
                                {
                                    TGIS_ShapeArc transectArc = (TGIS_ShapeArc) editableShape;
                                    double distance = 0.0;
                                    if ((conduit != null) && !this.formMain.GetTransectManager().TryComputeTransectLength(transectArc, conduit, out distance))
                                    {
                                        log.AppendLine(string.Format("Failed calculating distance of transect line {0} (Conduit = {1})", section.Uid, AppHelpers.GetShapeFieldString(conduit, "Name")));
                                        continue;
                                    }
                                    section.Slope = distance;
                                }
                                sections.Add(section);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // An exception ends this conduit's collection, but the sections gathered so far are
            // still returned and processed.
            log.AppendLine(messagePrefix + AppHelpers.GetExceptionDetails(exception));
        }
        return sections;
    }

    /// <summary>
    /// With a Name field and a non-empty name, that name is used with separators replaced by
    /// underscores. Otherwise the result is "T-" plus a zero-padded index: each pass of the loop
    /// adds a 0 while the running value stays under 1000. Example: index 7 passes as 7, 70, 700,
    /// giving "T-0007"; 250 gives "T-0250"; 1000 gives "T-1000". When the field exists but is
    /// empty, the generated name is written back to the shape.
    /// </summary>
    private string GetSectionName(TGIS_Shape transectShape, int index)
    {
        string name = "T-";
        bool hasName = false;
        if (this.hasNameField)
        {
            name = AppHelpers.ReplaceSeparatorsWithUnderscore(((transectShape != null) ? ShapeExtensions.GetName(transectShape) : null));
            if (string.IsNullOrEmpty(name))
            {
                name = "T-";
            }
            else
            {
                hasName = true;
            }
        }
        if (!hasName)
        {
            for (int i = index; i < 0x3e8; i *= 10)
            {
                name = name + "0";
            }
            name = name + index.ToString();
            if (this.hasNameField)
            {
                this.formMain.SetShapeAttribute(transectShape, "Name", name, false, null, false);
            }
        }
        return name;
    }

    /// <summary>
    /// Returns true when the conduit's XSection is IRREGULAR (trimmed, ignoring case). Otherwise
    /// the user is asked once per run. Yes converts this and later conduits, No skips and logs this
    /// and later ones, and Cancel sets cancelRequested and returns false. Any other dialog result
    /// falls through to true.
    /// </summary>
    private bool CheckIrregular(TGIS_Shape conduit, string messagePrefix, StringBuilder log)
    {
        string shapeType = AppHelpers.GetShapeFieldString(conduit, "XSection");
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(shapeType, "IRREGULAR"))
        {
            string conduitName = (conduit != null) ? ShapeExtensions.GetName(conduit) : null;
            if (this.skipNonIrregular)
            {
                log.AppendLine(messagePrefix + string.Format(Localizer2.GetLocalizedString("6706"), conduitName, shapeType));
                return false;
            }
            if (!this.convertToIrregular)
            {
                FormMessage message = new FormMessage(Localizer2.GetLocalizedString("6707"), this.Text, MessageButtons.const_3, MessageBoxIcon.Question);
                message.SetYesText(Localizer2.GetLocalizedString("6708"));
                message.SetNoText(Localizer2.GetLocalizedString("6709"));
                message.ShowDialog();
                PCSWMM.Utility.DlgResult result = FormMessage.LastResult;
                message.Dispose();
                if (result == PCSWMM.Utility.DlgResult.Cancel)
                {
                    this.cancelRequested = true;
                    return false;
                }
                if (result == PCSWMM.Utility.DlgResult.Yes)
                {
                    this.convertToIrregular = true;
                    return true;
                }
                if (result == PCSWMM.Utility.DlgResult.No)
                {
                    log.AppendLine(messagePrefix + string.Format(Localizer2.GetLocalizedString("6706"), conduitName, shapeType));
                    this.skipNonIrregular = true;
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Handles one conduit in average mode. The transect ID is the conduit name, or "T-" plus the
    /// name unless chkUseConduitName is checked; for conduit C5 that gives "T-C5". A single section
    /// is renamed and used directly. Several sections are averaged, simplified and given averaged
    /// tolerances, and their uids go into one row's Tag. A failed average is logged with the
    /// conduit name and adds nothing.
    /// </summary>
    private void AverageSections(List<ChannelSection> sections, StringBuilder log)
    {
        try
        {
            string conduitName = sections[0].ConduitName;
            string transectName = this.chkUseConduitName.Checked ? conduitName : ("T-" + conduitName);
            ChannelSection section;
            List<long> uids;
            if (sections.Count == 1)
            {
                section = sections[0];
                section.SectionId = transectName;
                section.Comment = Localizer2.GetLocalizedString("6711") + sections[0].Uid.ToString();
                PCSWMM.TTransect transect = new PCSWMM.TTransect(section);
                this.transects.Add(transect);
                uids = new List<long>();
                uids.Add(sections[0].Uid);
                this.AddResultRow(section, transect.Xdata.Count, false, uids);
            }
            else
            {
                PCSWMM.TTransect averaged = new PCSWMM.TTransect();
                averaged.ID = transectName;
                if (this.BuildAverage(sections, averaged, log))
                {
                    averaged.SimplifyWithDefaultTolerance();
                    this.AverageTolerances(averaged, sections);
                    this.transects.Add(averaged);
                    section = new ChannelSection(averaged);
                    section.ConduitName = conduitName;
                    uids = new List<long>();
                    for (int i = 0; i < sections.Count; i++)
                    {
                        uids.Add(sections[i].Uid);
                    }
                    this.AddResultRow(section, averaged.Xdata.Count, true, uids);
                }
                else
                {
                    string format = Localizer2.GetLocalizedString("9067");
                    log.AppendLine(string.Format(format, conduitName));
                }
            }
        }
        catch (Exception exception)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
    }

    /// <summary>
    /// Averages the three tolerance values over the sections and rounds each to five places.
    /// Example: station tolerances 0.1, 0.2 and 0.4 give 0.7 / 3, stored as 0.23333. Data[0] holds
    /// the station value, Data[1] the elevation value and Data[2] the point value.
    /// </summary>
    private void AverageTolerances(PCSWMM.TTransect transect, List<ChannelSection> sections)
    {
        double initial = 0.0;
        double pointTolerance = 0.0f;
        double elevationTolerance = 0.0f;
        double stationTolerance = initial;
        for (int i = 0; i < sections.Count; i++)
        {
            stationTolerance += sections[i].StationTolerance;
            elevationTolerance += sections[i].ElevationTolerance;
            pointTolerance += sections[i].PointTolerance;
        }
        stationTolerance = Math.Round(stationTolerance / sections.Count, 5);
        elevationTolerance = Math.Round(elevationTolerance / sections.Count, 5);
        pointTolerance = Math.Round(pointTolerance / sections.Count, 5);
        transect.Data[0] = stationTolerance.ToString();
        transect.Data[2] = pointTolerance.ToString();
        transect.Data[1] = elevationTolerance.ToString();
    }

    /// <summary>
    /// Builds an averaged transect from several sections and sets its Comment to a localized prefix
    /// followed by the section uids, such as "12, 15, 18". Each TransectProfile is created with the
    /// comment built so far, which is null for the first. Any failing step returns false, and an
    /// exception is logged and also returns false.
    /// </summary>
    private bool BuildAverage(List<ChannelSection> sections, PCSWMM.TTransect transect, StringBuilder log)
    {
        try
        {
            int i;
            int j;
            string comment;
            List<TransectProfile> profiles = new List<TransectProfile>();
            // When the first section has LeftRoughness 0, each section's banks are both set to the
            // station of its lowest elevation (the earliest one on ties). Only the bank averaging
            // then runs, and Data[3] and Data[4] are set to "0". This sets the bank values on the
            // caller's sections, not on copies.
            if (sections[0].LeftRoughness == 0.0)
            {
                double lowestElevation;
                int lowestIndex;
                comment = null;
                for (i = 0; i < sections.Count; i++)
                {
                    lowestElevation = sections[i].Elevations[0];
                    lowestIndex = 0;
                    for (j = 1; j < sections[i].Elevations.Count; j++)
                    {
                        if (sections[i].Elevations[j] < lowestElevation)
                        {
                            lowestElevation = sections[i].Elevations[j];
                            lowestIndex = j;
                        }
                    }
                    sections[i].LeftRoughness = sections[i].Stations[lowestIndex];
                    sections[i].RightRoughness = sections[i].Stations[lowestIndex];
                    TransectProfile profile = new TransectProfile(comment);
                    profile.LoadFromInput(sections[i]);
                    profiles.Add(profile);
                    if (i == 0)
                    {
                        comment = sections[i].Uid.ToString();
                    }
                    else
                    {
                        comment = comment + ", " + sections[i].Uid.ToString();
                    }
                }
                comment = Localizer2.GetLocalizedString("3730") + comment;
                transect.Comment = comment;
                // Right banks are averaged before left banks, and either failure abandons the
                // average.
                if (!FormAverageTransects.AverageRightBanks(profiles, transect, true))
                {
                    return false;
                }
                if (!FormAverageTransects.AverageLeftBanks(profiles, transect, true))
                {
                    return false;
                }
                transect.Data[4] = "0";
                transect.Data[3] = "0";
                return true;
            }
            comment = null;
            for (i = 0; i < sections.Count; i++)
            {
                TransectProfile profile = new TransectProfile(comment);
                profile.LoadFromInput(sections[i]);
                profiles.Add(profile);
                if (i == 0)
                {
                    comment = sections[i].Uid.ToString();
                }
                else
                {
                    comment = comment + ", " + sections[i].Uid.ToString();
                }
            }
            comment = Localizer2.GetLocalizedString("3730") + comment;
            transect.Comment = comment;
            // Bank consistency is checked before anything is averaged. A mismatch fails the whole
            // average, and AverageSections logs it.
            if (!this.HaveMatchingBanks(sections))
            {
                return false;
            }
            if (!FormAverageTransects.BuildAverageTransect(profiles, transect, transect.ID))
            {
                return false;
            }
            if (!FormAverageTransects.AverageRightBanks(profiles, transect, true))
            {
                return false;
            }
            if (!FormAverageTransects.AverageLeftBanks(profiles, transect, true))
            {
                return false;
            }
            return true;
        }
        catch (Exception exception)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
        return false;
    }

    /// <summary>
    /// Subitems follow the column order from AddResultColumns: ID, length, point count, minimum and
    /// maximum elevation, the two bank values when an overbank layer is chosen, conduit name,
    /// comment. Averaged rows append a localized note to the length. The uid list in Tag is what
    /// SelectItemShapes selects on the map.
    /// </summary>
    private void AddResultRow(ChannelSection section, int pointCount, bool averaged, List<long> uids)
    {
        ListViewItem item = new ListViewItem(section.SectionId);
        string text = section.Length.ToString();
        if (averaged)
        {
            text = text + " " + Localizer2.GetLocalizedString("6712");
        }
        item.SubItems.Add(text);
        item.SubItems.Add(pointCount.ToString());
        item.SubItems.Add(Math.Round(section.MinElevation, 3).ToString());
        item.SubItems.Add(Math.Round(section.MaxElevation, 3).ToString());
        if (this.cmbOverbank.SelectedIndex() >= 0)
        {
            item.SubItems.Add(section.LeftRoughness.ToString());
            item.SubItems.Add(section.RightRoughness.ToString());
        }
        item.SubItems.Add(section.ConduitName);
        item.SubItems.Add(section.Comment);
        item.Tag = uids;
        this.grid.Items.Add(item);
    }

    /// <summary>
    /// Handles one conduit in split mode, with one transect and one row per section. Without a Name
    /// field, IDs are "T-" plus the conduit name, numbered from 1 when there are several; for
    /// example "T-C5", or "T-C5-1" and "T-C5-2". The section is stored in the transect's Tag for
    /// SplitConduits.
    /// </summary>
    private void AddSplitSections(List<ChannelSection> sections, StringBuilder log)
    {
        try
        {
            for (int i = 0; i < sections.Count; i++)
            {
                ChannelSection section = sections[i];
                string conduitName = section.ConduitName;
                if (!this.hasNameField)
                {
                    if (sections.Count == 1)
                    {
                        section.SectionId = "T-" + conduitName;
                    }
                    else
                    {
                        section.SectionId = "T-" + conduitName + "-" + (i + 1).ToString();
                    }
                }
                section.Comment = Localizer2.GetLocalizedString("6711") + section.Uid.ToString();
                PCSWMM.TTransect transect = new PCSWMM.TTransect(section);
                transect.Tag = section;
                this.transects.Add(transect);
                List<long> uids = new List<long>();
                uids.Add(section.Uid);
                this.AddResultRow(section, transect.Xdata.Count, false, uids);
            }
        }
        catch (Exception exception)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
    }

    /// <summary>
    /// Puts the floodplain page's layer names into the manager before closing;
    /// FormFloodTransect_FormClosing then runs SaveSettings as well.
    /// </summary>
    private void btnClose_Click(object sender, EventArgs e)
    {
        this.formMain.GetTransectManager().SwmmTransectLayerName = this.cmbTransect.Text;
        this.formMain.GetTransectManager().DemLayerName = this.cmbDEM.Text;
        this.formMain.GetTransectManager().CenterLineLayerName = this.cmbCenterLine.Text;
        base.Close();
    }

    /// <summary>
    /// Checks the inputs in order: DEM, center line, transect layer, transect fields, then, when
    /// refreshOnly is false, that center line and transect layers differ and that the interval and
    /// lengths are positive. Station spacing and the auto-length file rule are always checked. The
    /// first failure focuses its control and returns false.
    /// </summary>
    private bool ValidateInput(bool refreshOnly)
    {
        try
        {
            if (string.IsNullOrEmpty(this.cmbDEM.Text))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1710"), MessageBoxIcon.Hand);
                this.cmbDEM.Focus();
                return false;
            }
            if (!refreshOnly && string.IsNullOrEmpty(this.cmbCenterLine.Text))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6685"), MessageBoxIcon.Hand);
                this.cmbCenterLine.Focus();
                return false;
            }
            if (string.IsNullOrEmpty(this.cmbTransect.Text))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6686"), MessageBoxIcon.Hand);
                this.cmbTransect.Focus();
                return false;
            }
            // EnsureTransectFields may show its own message; this method only stops on false.
            if (!this.formMain.GetTransectManager().EnsureTransectFields(this.cmbTransect.Text))
            {
                return false;
            }
            if (!refreshOnly)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(this.cmbCenterLine.Text, this.cmbTransect.Text))
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6687"), MessageBoxIcon.Hand);
                    this.cmbTransect.Focus();
                    return false;
                }
                if (Convert.ToDouble(this.txtTransectInterval.Text) <= 0.0)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6688"), MessageBoxIcon.Hand);
                    this.txtTransectInterval.Focus();
                    this.txtTransectInterval.SelectAll();
                    return false;
                }
                if (Convert.ToDouble(this.txtMaxTransectLength.Text) <= 0.0)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6689"), MessageBoxIcon.Hand);
                    this.txtMaxTransectLength.Focus();
                    this.txtMaxTransectLength.SelectAll();
                    return false;
                }
                if ((Convert.ToDouble(this.txtMinTransectLength.Text) <= 0.0) && this.txtMinTransectLength.Enabled)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6689"), MessageBoxIcon.Hand);
                    this.txtMinTransectLength.Focus();
                    this.txtMinTransectLength.SelectAll();
                    return false;
                }
            }
            if (Convert.ToDouble(this.txtStations.Text) <= 0.0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6691"), MessageBoxIcon.Hand);
                this.txtStations.Focus();
                this.txtStations.SelectAll();
                return false;
            }
            // Auto-length index 1 needs FormMain's context to have a selected file. The message
            // joins the label, the chosen entry and a localized explanation.
            if ((this.cmbAutoLength.SelectedIndex() == 1) && (this.formMain.GetContext().GetSelectedFile() == null))
            {
                FormMessage.ShowTextWithIcon(this.lblAutoShorten.Text + AppConstants.WordSpacing() + this.cmbAutoLength.Text + "\r\n\r\n" + Localizer2.GetLocalizedString("2316"), MessageBoxIcon.Hand);
                this.cmbAutoLength.Focus();
                return false;
            }
            return true;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        return false;
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so analysis runs only after station spacing passes, and
    /// results are shown only when AnalyzeTransects returns true. The cursor is reset on every
    /// path.
    /// </summary>
    private void btnAnalyze_Click(object sender, EventArgs e)
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            if (this.ValidateStationSpacing() && this.AnalyzeTransects())
            {
                this.ShowResults();
            }
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Blocked when the realtime run manager's method_0 returns true; its help is shown instead.
    /// Station spacing must parse above zero. On failure, the floodplain page that holds the box is
    /// brought forward; on success, the value is stored in the manager.
    /// </summary>
    private bool ValidateStationSpacing()
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return false;
        }
        double spacing = AppHelpers.ParseDoubleOrZero(this.txtStations.Text);
        if (spacing <= 0.0)
        {
            this.tabControl.SelectedTab = this.ntpFlood;
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6691"), MessageBoxIcon.Hand);
            this.txtStations.Focus();
            this.txtStations.SelectAll();
            return false;
        }
        this.formMain.GetTransectManager().SpacingValue = spacing;
        return true;
    }

    /// <summary>
    /// Replaces the tab control with the results panel and makes Apply and the second Close the
    /// default buttons. The form is resized to the panel's buttons and centered on the primary
    /// screen's working area. Columns up to conduitColumnIndex get width 72 and the next (comment)
    /// column gets 280; without an overbank layer, columns 0 to 5 are 72 wide and column 6 is 280.
    /// </summary>
    private void ShowResults()
    {
        this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("6692"), this.grid.Items.Count);
        this.pnlResults.BringToFront();
        this.pnlResults.Visible = true;
        this.tabControl.Visible = false;
        this.AcceptButton = this.btnApply;
        this.CancelButton = this.btnClose2;
        this.ClientSize = new Size((this.btnClose2.Bounds.Right + 12) + this.pnlResults.Location.X, this.btnClose2.Bounds.Bottom + 12);
        int column = 0;
        while (column <= this.conduitColumnIndex)
        {
            this.grid.Columns[column].Width = 0x48;
            column++;
        }
        this.grid.Columns[column].Width = 280;
        int left = (Screen.PrimaryScreen.WorkingArea.Width - base.Width) / 2;
        int top = (Screen.PrimaryScreen.WorkingArea.Height - base.Height) / 2;
        base.Location = new Point(left, top);
        this.Refresh();
    }

    /// <summary>
    /// Escape maps to the Close button on the floodplain page and to Cancel on the transect-objects
    /// page. The page choice is also remembered for the next opening.
    /// </summary>
    private void tabControl_SelectedTabChanged(object sender, EventArgs e)
    {
        if (this.tabControl.SelectedTab == this.ntpFlood)
        {
            floodTabSelected = true;
            this.CancelButton = this.btnClose;
        }
        else
        {
            floodTabSelected = false;
            this.CancelButton = this.btnCancel;
        }
    }

    /// <summary>
    /// Writes analysis results into the project. It builds a map from grid rows to conduit names,
    /// then adds each transect to project list 0x18. In average mode it sets each conduit's
    /// Transect attribute, and in split mode it cuts the conduits afterwards. FormMain's status,
    /// state, attributes and gallery are refreshed, and Apply is disabled.
    /// </summary>
    private void btnApply_Click(object sender, EventArgs e)
    {
        int index;
        PCSWMM.TTransect transect;
        string conduitName;
        string transectName = null;
        bool overwriteAll = false;
        // Case-insensitive map from transect ID to the conduit name shown in its row. When several
        // rows share an ID, the first row wins.
        Dictionary<string, string> conduitsByTransect = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        bool changed = false;
        try
        {
            for (index = 0; index < this.grid.Items.Count; index++)
            {
                transectName = this.grid.Items[index].SubItems[0].Text;
                conduitName = this.grid.Items[index].SubItems[this.conduitColumnIndex].Text;
                if (!conduitsByTransect.ContainsKey(transectName))
                {
                    conduitsByTransect.Add(transectName, conduitName);
                }
            }
            TGIS_LayerVector conduitLayer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            List<string> fieldNames = new List<string>();
            fieldNames.Add("XSection");
            fieldNames.Add("Geom1");
            fieldNames.Add("Geom2");
            fieldNames.Add("Geom3");
            fieldNames.Add("Geom4");
            fieldNames.Add("Transect");
            List<PCSWMM.LyrProp.TField> attributes = LayerFieldConfig.GetFieldsByNames(conduitLayer, fieldNames.ToArray());
            for (index = 0; index < this.transects.Count; index++)
            {
                transect = this.transects[index];
                transectName = transect.ID;
                // List 0x18 is keyed by transect ID. An existing ID prompts Yes, No, Yes to all or
                // Cancel. No skips this transect, Yes to all replaces this one and later ones
                // without asking, and Cancel ends the loop; the split and refresh steps below
                // still run after a Cancel.
                if (this.formMain.GetProject().Lists[0x18].ContainsKey(transectName))
                {
                    if (overwriteAll)
                    {
                        this.formMain.GetProject().Lists[0x18].Remove(transectName);
                    }
                    else
                    {
                        PCSWMM.Utility.DlgResult result = FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("4479"), transectName), MessageButtons.const_6, MessageBoxIcon.Question);
                        if (result == PCSWMM.Utility.DlgResult.Yes2All)
                        {
                            overwriteAll = true;
                        }
                        else if (result == PCSWMM.Utility.DlgResult.No)
                        {
                            continue;
                        }
                        else if (result == PCSWMM.Utility.DlgResult.Cancel)
                        {
                            break;
                        }
                        this.formMain.GetProject().Lists[0x18].Remove(transectName);
                    }
                }
                this.formMain.GetProject().Lists[0x18].Add(transectName, transect);
                changed = true;
                // Average mode links each conduit to its transect by name. The conduit is found by
                // passing its name to gclass27_0.method_64.
                if (this.optAverage.Checked)
                {
                    conduitsByTransect.TryGetValue(transectName, out conduitName);
                    if (!string.IsNullOrEmpty(conduitName))
                    {
                        TGIS_Shape conduit = this.formMain.gclass27_0.method_64(conduitName);
                        if (conduit != null)
                        {
                            conduit = conduit.MakeEditable();
                            // A conduit that is not IRREGULAR is converted only when the user
                            // agreed during analysis; otherwise only its Transect attribute
                            // changes.
                            if (!AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(conduit, "XSection"), "IRREGULAR") && this.convertToIrregular)
                            {
                                conduit.SetField("XSection", "IRREGULAR");
                                conduit.SetField("Geom1", 0);
                                conduit.SetField("Geom2", 0);
                                conduit.SetField("Geom3", 0);
                                conduit.SetField("Geom4", 0);
                            }
                            this.formMain.SetShapeAttribute(conduit, "Transect", transectName, true, attributes, false);
                        }
                    }
                }
            }
            if (this.optSplit.Checked)
            {
                this.SplitConduits(conduitLayer, attributes);
            }
            this.formMain.RefreshStatusSafe(changed);
            this.formMain.ApplyStableState();
            this.formMain.RefreshAttributesAsync();
            this.formMain.ProjectCtrl.RefreshGallery();
            this.btnApply.Enabled = false;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Cuts each conduit that has split-mode sections at its transect lines, in order of distance.
    /// It adds a junction at each cut, adds one conduit piece per cut plus a final downstream
    /// piece, and then deletes the unsplit conduit. Missing layers, unknown conduits and failed
    /// cuts are collected in builder and written to the log at the end.
    /// </summary>
    private void SplitConduits(TGIS_LayerVector conduitLayer, List<PCSWMM.LyrProp.TField> conduitAttributes)
    {
        int index;
        int pieceNumber;
        string name;
        TGIS_Shape remainingPiece;
        TGIS_Shape upstreamPiece;
        TGIS_Shape currentConduit;
        TGIS_Shape originalConduit;
        StringBuilder builder = new StringBuilder();
        // When HasValidConduits returns true, every offset written below is 0; otherwise offsets
        // carry the interpolated or lowest invert values.
        bool zeroOffsets = this.formMain.HasValidConduits();
        List<ChannelSection> sections = null;
        Dictionary<string, string> conduitNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        TGIS_LayerVector transectLines;
        if (!this.formMain.GetTransectManager().TryGetVectorLayer(this.cmbTransect2.Text, out transectLines))
        {
            builder.AppendLine(string.Format(TransectManager2.GetTransectLayerMessage(), this.cmbTransect2.Text));
            transectLines = null;
        }
        // The Conduit field settings of the transect layer, used when each transect line is
        // relinked to its new conduit piece.
        List<PCSWMM.LyrProp.TField> transectAttributes = LayerFieldConfig.GetFieldsByAttribute(transectLines, "Conduit");
        TGIS_LayerVector junctionLayer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
        if (junctionLayer == null)
        {
            builder.AppendLine(Localizer2.GetLocalizedString("1357"));
        }
        if (conduitLayer == null)
        {
            builder.AppendLine("Can not find conduit layer.");
        }
        ViewStateSnapshot viewState = new ViewStateSnapshot();
        try
        {
            // ViewStateSnapshot activates the transect and junction layers, and the finally block
            // restores the view. If activation fails, the method returns before any split;
            // builder's messages are not logged in that case.
            if (!viewState.ActivateLayerList(transectLines, new List<TGIS_Layer>(new TGIS_Layer[] { junctionLayer })))
            {
                return;
            }
            if ((transectLines != null) && (junctionLayer != null) && (conduitLayer != null))
            {
                PCSWMM.LyrProp.TField inOffsetField = PCSWMM.LyrProp.TField.FindField(conduitLayer, "InOffset");
                PCSWMM.LyrProp.TField outOffsetField = PCSWMM.LyrProp.TField.FindField(conduitLayer, "OutOffset");
                // The sections come from each transect's Tag, so this relies on AddSplitSections
                // having produced every entry in the transects list.
                if (sections == null)
                {
                    sections = new List<ChannelSection>();
                }
                else
                {
                    sections.Clear();
                }
                for (index = 0; index < this.transects.Count; index++)
                {
                    sections.Add((ChannelSection) this.transects[index].Tag);
                }
                // Collects each conduit name once, ignoring case and empty names, so a conduit
                // with several sections is split in a single pass.
                conduitNames.Clear();
                for (index = 0; index < sections.Count; index++)
                {
                    name = sections[index].ConduitName;
                    if (!(string.IsNullOrEmpty(name) || conduitNames.ContainsKey(name)))
                    {
                        conduitNames.Add(name, name);
                    }
                }
                // Keyed by the distance stored in Slope, so cuts are made in order along the
                // conduit. A second line at the same distance is logged and left out.
                SortedList<double, ChannelSection> sectionsByDistance = new SortedList<double, ChannelSection>();
                TGIS_Topology topology = new TGIS_Topology();
                string lengthFieldName = FieldCatalog.ConduitFields()[13].ShortName;
                string outletFlagFieldName = FieldCatalog.ConduitFields()[12].ShortName;
                string inletFlagFieldName = FieldCatalog.ConduitFields()[11].ShortName;
                string text;
                foreach (string conduitName in conduitNames.Keys)
                {
                    currentConduit = this.formMain.gclass27_0.method_64(conduitName);
                    if (currentConduit == null)
                    {
                        builder.AppendLine(string.Format(Localizer2.GetLocalizedString("6417"), conduitName));
                    }
                    else
                    {
                        currentConduit = currentConduit.MakeEditable();
                        originalConduit = currentConduit;
                        sectionsByDistance.Clear();
                        for (index = 0; index < sections.Count; index++)
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(sections[index].ConduitName, conduitName))
                            {
                                if (sectionsByDistance.ContainsKey(sections[index].Slope))
                                {
                                    builder.AppendLine(string.Format("At least two transect lines at the same location {0} (Conduit = {1})", sections[index].Uid, conduitName));
                                }
                                else
                                {
                                    sectionsByDistance.Add(sections[index].Slope, sections[index]);
                                }
                            }
                        }
                        if (sectionsByDistance.Count == 0)
                        {
                            builder.AppendLine(string.Format("Failed spliting conduit {0}: no transect lines found.", conduitName));
                        }
                        else
                        {
                            TGIS_Shape newJunction;
                            TGIS_Shape inletNode = this.formMain.gclass27_0.method_61(AppHelpers.GetShapeFieldString(currentConduit, "InletNode"));
                            TGIS_Shape outletNode = this.formMain.gclass27_0.method_61(AppHelpers.GetShapeFieldString(currentConduit, "OutletNode"));
                            double invert = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inletNode, "InvertElev"));
                            double outletInvert = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(outletNode, "InvertElev"));
                            // Spreads the invert drop evenly over the new junctions. Example:
                            // inlet invert 100, outlet invert 97 and two cuts give a step of 3 / 3
                            // = 1, so the junctions get 99 and 98.
                            double invertStep = (invert - outletInvert) / (sectionsByDistance.Count + 1);
                            double depth = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(inletNode, "Depth"));
                            // Junction depth is the inlet node's depth. When the outlet node
                            // exists and its layer does not have layer-name index 2, the two
                            // depths are averaged and rounded to two places; for example, 3 and 2
                            // give 2.5.
                            if ((outletNode != null) && (this.formMain.GetLayerNameIndex(outletNode.Layer.Name) != 2))
                            {
                                depth = Math.Round((depth + AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(outletNode, "Depth"))) / 2.0, 2);
                            }
                            // Three lengths are kept: the Length field, the field named by
                            // ConduitFields()[13], and the drawn length. Pieces get each field
                            // scaled by their share of the drawn length.
                            double conduitLength = AppHelpers.ToDoubleOrZero(currentConduit.GetField("Length"));
                            double conduitFieldLength = AppHelpers.ToDoubleOrZero(currentConduit.GetField(lengthFieldName));
                            double shapeLength = currentConduit.Length();
                            pieceNumber = 0;
                            double pieceFieldLength;
                            bool isFirst = true;
                            double previousInvert = invert;
                            foreach (KeyValuePair<double, ChannelSection> pair in sectionsByDistance)
                            {
                                pieceNumber++;
                                TGIS_ShapeArc transectArc = (TGIS_ShapeArc) transectLines.GetShape(pair.Value.Uid);
                                // A usable cut returns exactly two pieces. Any other result is
                                // logged and the conduit stays unchanged for the next line.
                                object splitResult = topology.SplitByArc(currentConduit, transectArc, true);
                                ArrayList pieces = (ArrayList) splitResult;
                                if ((pieces != null) && (pieces.Count == 2))
                                {
                                    // The piece whose first vertex equals the current conduit's
                                    // first vertex is the upstream one. If neither piece starts
                                    // there, the cut is logged and skipped.
                                    TGIS_Point startPoint = currentConduit.GetPoint(0, 0);
                                    upstreamPiece = (TGIS_Shape) pieces[0];
                                    remainingPiece = (TGIS_Shape) pieces[1];
                                    TGIS_Point point = upstreamPiece.GetPoint(0, 0);
                                    if ((point.X != startPoint.X) || (point.Y != startPoint.Y))
                                    {
                                        upstreamPiece = (TGIS_Shape) pieces[1];
                                        remainingPiece = (TGIS_Shape) pieces[0];
                                        point = upstreamPiece.GetPoint(0, 0);
                                        if ((point.X != startPoint.X) || (point.Y != startPoint.Y))
                                        {
                                            builder.AppendLine(string.Format("Failed spliting conduit {1} using transect line uid = {0}.", pair.Value.Uid, conduitName));
                                            continue;
                                        }
                                    }
                                    upstreamPiece = conduitLayer.AddShape(upstreamPiece);
                                    upstreamPiece = upstreamPiece.MakeEditable();
                                    VectorLayerExtensions.CopyShapeAttributes(conduitLayer, originalConduit, upstreamPiece);
                                    if (this.hasNameField)
                                    {
                                        text = "C" + pair.Value.SectionId;
                                    }
                                    else
                                    {
                                        text = conduitName;
                                    }
                                    text = this.GetUniqueConduitName(this.formMain.GetProject(), text);
                                    upstreamPiece.SetField("Name", text);
                                    string newConduitName = text;
                                    // The new junction is placed at the last vertex of the
                                    // upstream piece, which is where the cut was made.
                                    newJunction = junctionLayer.CreateShape(TGIS_ShapeType.Point);
                                    newJunction = newJunction.MakeEditable();
                                    point = upstreamPiece.GetPoint(0, upstreamPiece.GetNumPoints() - 1);
                                    newJunction.SetPosition(point, junctionLayer, 0.0);
                                    if (this.hasNameField)
                                    {
                                        text = "J" + pair.Value.SectionId;
                                    }
                                    else
                                    {
                                        text = conduitName;
                                    }
                                    text = this.GetUniqueNodeName(this.formMain.GetProject(), text);
                                    newJunction.SetField("Name", text);
                                    this.formMain.gclass27_0.method_13(newJunction, true, null, null);
                                    // With chkLowestEl, the junction takes its section's lowest
                                    // elevation; otherwise it takes the next step down from the
                                    // previous invert.
                                    if (this.chkLowestEl.Checked)
                                    {
                                        invert = pair.Value.GetMinElevation();
                                    }
                                    else
                                    {
                                        invert -= invertStep;
                                    }
                                    this.formMain.SetShapeAttribute(newJunction, "InvertElev", invert, true, LayerFieldConfig.GetFieldsByAttribute(newJunction.Layer, "InvertElev"), false);
                                    this.formMain.SetShapeAttribute(newJunction, "Depth", depth, false, LayerFieldConfig.GetFieldsByAttribute(newJunction.Layer, "Depth"), false);
                                    upstreamPiece.SetField("InletNode", (inletNode != null) ? ShapeExtensions.GetName(inletNode) : null);
                                    upstreamPiece.SetField("OutletNode", (newJunction != null) ? ShapeExtensions.GetName(newJunction) : null);
                                    // When GetSettingsFlag returns true, Length comes from the
                                    // piece's measured length. Otherwise it is the proportional
                                    // share; for example, a Length of 120, a drawn length of 100
                                    // and a piece 40 long give 48.
                                    if (this.formMain.GetSettingsFlag())
                                    {
                                        text = ShapeMeasures.FormatLength(upstreamPiece);
                                    }
                                    else
                                    {
                                        text = Math.Round((conduitLength * upstreamPiece.Length()) / shapeLength, 3).ToString();
                                    }
                                    upstreamPiece.SetField("Length", text);
                                    this.formMain.SetShapeAttribute(transectArc, "Conduit", newConduitName, false, transectAttributes, false);
                                    // The first piece keeps the inlet side of the unsplit conduit
                                    // and only gets an OutOffset at the new junction; the flag
                                    // field ConduitFields()[12] is cleared.
                                    if (isFirst)
                                    {
                                        isFirst = false;
                                        if (zeroOffsets)
                                        {
                                            upstreamPiece.SetField("OutOffset", 0);
                                        }
                                        else
                                        {
                                            upstreamPiece.SetField("OutOffset", outOffsetField.FormatNumericValue(invert));
                                        }
                                        upstreamPiece.SetField(outletFlagFieldName, 0);
                                        // When conversion was agreed, both originalConduit and the
                                        // first piece become IRREGULAR with zeroed geometry and
                                        // this section's transect, so later pieces copy that
                                        // state.
                                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(currentConduit, "XSection"), "IRREGULAR") && this.convertToIrregular)
                                        {
                                            originalConduit.SetField("XSection", "IRREGULAR");
                                            originalConduit.SetField("Transect", pair.Value.SectionId);
                                            originalConduit.SetField("Geom1", 0);
                                            originalConduit.SetField("Geom2", 0);
                                            originalConduit.SetField("Geom3", 0);
                                            originalConduit.SetField("Geom4", 0);
                                            upstreamPiece.SetField("XSection", "IRREGULAR");
                                            upstreamPiece.SetField("Transect", pair.Value.SectionId);
                                            upstreamPiece.SetField("Geom1", 0);
                                            upstreamPiece.SetField("Geom2", 0);
                                            upstreamPiece.SetField("Geom3", 0);
                                            upstreamPiece.SetField("Geom4", 0);
                                        }
                                    }
                                    else
                                    {
                                        // Middle pieces get offsets at both ends: InOffset from
                                        // the previous junction's invert and OutOffset from the
                                        // new one. Both flag fields are cleared.
                                        if (zeroOffsets)
                                        {
                                            upstreamPiece.SetField("OutOffset", 0);
                                            upstreamPiece.SetField("InOffset", 0);
                                        }
                                        else
                                        {
                                            upstreamPiece.SetField("OutOffset", outOffsetField.FormatNumericValue(invert));
                                            upstreamPiece.SetField("InOffset", inOffsetField.FormatNumericValue(previousInvert));
                                        }
                                        upstreamPiece.SetField(inletFlagFieldName, 0);
                                        upstreamPiece.SetField(outletFlagFieldName, 0);
                                    }
                                    // originalConduit's Transect attribute is updated before the
                                    // next CopyShapeAttributes call reads from it.
                                    this.formMain.SetShapeAttribute(originalConduit, "Transect", pair.Value.SectionId, true, conduitAttributes, false);
                                    pieceFieldLength = Math.Round((conduitFieldLength * upstreamPiece.Length()) / shapeLength, 3);
                                    upstreamPiece.SetField(lengthFieldName, pieceFieldLength);
                                    this.formMain.gclass27_0.method_13(upstreamPiece, false, builder, null);
                                    // The new junction becomes the inlet for the next piece and
                                    // for the final downstream piece.
                                    inletNode = newJunction;
                                    // After the last cut, the remaining piece becomes the final
                                    // conduit. It runs from the last junction to the unsplit
                                    // conduit's outlet, with its InOffset taken from the last
                                    // invert.
                                    if (pieceNumber == sectionsByDistance.Count)
                                    {
                                        remainingPiece = conduitLayer.AddShape(remainingPiece);
                                        remainingPiece = remainingPiece.MakeEditable();
                                        VectorLayerExtensions.CopyShapeAttributes(conduitLayer, originalConduit, remainingPiece);
                                        if (this.hasNameField)
                                        {
                                            text = "C" + pair.Value.SectionId;
                                        }
                                        else
                                        {
                                            text = conduitName;
                                        }
                                        text = this.GetUniqueConduitName(this.formMain.GetProject(), text);
                                        remainingPiece.SetField("Name", text);
                                        if (zeroOffsets)
                                        {
                                            remainingPiece.SetField("InOffset", 0);
                                        }
                                        else
                                        {
                                            remainingPiece.SetField("InOffset", inOffsetField.FormatNumericValue(invert));
                                        }
                                        remainingPiece.SetField(inletFlagFieldName, 0);
                                        remainingPiece.SetField("InletNode", AppHelpers.GetShapeFieldString(inletNode, "Name"));
                                        if (this.formMain.GetSettingsFlag())
                                        {
                                            text = ShapeMeasures.FormatLength(remainingPiece);
                                        }
                                        else
                                        {
                                            text = Math.Round((conduitLength * remainingPiece.Length()) / shapeLength, 3).ToString();
                                        }
                                        remainingPiece.SetField("Length", text);
                                        pieceFieldLength = Math.Round((conduitFieldLength * remainingPiece.Length()) / shapeLength, 3);
                                        remainingPiece.SetField(lengthFieldName, pieceFieldLength);
                                        this.formMain.gclass27_0.method_13(remainingPiece, false, builder, null);
                                    }
                                    // The remaining piece becomes the shape cut by the next
                                    // transect line.
                                    currentConduit = remainingPiece;
                                    previousInvert = invert;
                                    continue;
                                }
                                builder.AppendLine(string.Format("Failed spliting conduit {1} using transect line uid = {0}.", pair.Value.Uid, conduitName));
                            }
                            // The unsplit conduit is deleted once its pieces exist, looked up by
                            // its layer name and conduit name.
                            this.formMain.gclass27_0.DeleteObject(((TGIS_Layer) originalConduit.Layer).Name, conduitName, false);
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            builder.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
        finally
        {
            viewState.RestoreView();
        }
        string message = builder.ToString();
        if (!string.IsNullOrEmpty(message))
        {
            this.formMain.WriteLogMessage(message, AppConstants.ApplicationTitle);
        }
    }

    /// <summary>
    /// Returns the name unchanged when the project does not use it anywhere. Otherwise it appends
    /// _1, _2 and so on until IsIdUsedAnywhere returns false; for example, if C12 and C12_1 are
    /// taken, the result is C12_2.
    /// </summary>
    private string GetUniqueConduitName(PCSWMM.TProject project, string name)
    {
        string prefix = name + "_";
        int suffix = 1;
        if (!project.IsIdUsedAnywhere(name))
        {
            return name;
        }
        while (project.IsIdUsedAnywhere(prefix + suffix.ToString()))
        {
            suffix++;
        }
        return (prefix + suffix.ToString());
    }

    /// <summary>
    /// Same scheme as GetUniqueConduitName, but it tests IsIdOnMap, so a junction name is checked
    /// only against IDs that test reports.
    /// </summary>
    private string GetUniqueNodeName(PCSWMM.TProject project, string name)
    {
        string prefix = name + "_";
        int suffix = 1;
        if (!project.IsIdOnMap(name))
        {
            return name;
        }
        while (project.IsIdOnMap(prefix + suffix.ToString()))
        {
            suffix++;
        }
        return (prefix + suffix.ToString());
    }

    /// <summary>
    /// Writes a report to the log window: a title line, the row count, tab-separated headers, then
    /// each cell padded to 10 characters. The headers are written only when the grid has rows.
    /// </summary>
    private void btnReport_Click(object sender, EventArgs e)
    {
        try
        {
            int row;
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("6694"), this.formMain.gclass1_0.string_124));
            builder.AppendLine(string.Format(Localizer2.GetLocalizedString("6695"), this.grid.Items.Count));
            builder.AppendLine();
            if (this.grid.Items.Count > 0)
            {
                string line = "";
                for (row = 0; row < this.grid.Columns.Count; row++)
                {
                    if (row == 0)
                    {
                        line = this.grid.Columns[row].Text;
                    }
                    else
                    {
                        line = line + "\t" + this.grid.Columns[row].Text;
                    }
                }
                builder.AppendLine(line);
                for (row = 0; row < this.grid.Items.Count; row++)
                {
                    line = AppHelpers.PadWithSpaces(10, this.grid.Items[row].SubItems[0].Text);
                    for (int column = 1; column < this.grid.Columns.Count; column++)
                    {
                        line = line + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[row].SubItems[column].Text);
                    }
                    builder.AppendLine(line);
                }
            }
            string message = builder.ToString();
            this.formMain.WriteLogMessage(message, Localizer2.GetLocalizedString("6696"));
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Copies the grid to the clipboard as tab-separated text, with the header line first. Every
    /// row has one subitem per column because AddResultRow and AddResultColumns use the same
    /// layout.
    /// </summary>
    private void btnCopy_Click(object sender, EventArgs e)
    {
        int row;
        string text;
        StringBuilder builder = new StringBuilder();
        string line = null;
        try
        {
            for (row = 0; row < this.grid.Columns.Count; row++)
            {
                if (row == 0)
                {
                    line = this.grid.Columns[row].Text;
                }
                else
                {
                    line = line + "\t" + this.grid.Columns[row].Text;
                }
            }
            builder.AppendLine(line);
            for (row = 0; row < this.grid.Items.Count; row++)
            {
                for (int column = 0; column < this.grid.Columns.Count; column++)
                {
                    if (column == 0)
                    {
                        line = this.grid.Items[row].SubItems[column].Text;
                    }
                    else
                    {
                        line = line + "\t" + this.grid.Items[row].SubItems[column].Text;
                    }
                }
                builder.AppendLine(line);
            }
            text = builder.ToString();
            Clipboard.SetText(text);
            this.grid.Focus();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Disposes the designer components container before the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The results panel starts at X 658, beside the 618-wide tab control, in a
    /// 1449-wide client area; the constructor later hides and moves it and shrinks the form to fit
    /// the tabs. btnCreate, btnClose, btnRefresh and the Load event are wired here rather than in
    /// attachEventHandlers.
    /// </summary>
    private void InitializeComponent()
    {
        this.pnlResults = new Panel();
        this.btnReport = new NButton();
        this.btnCopy = new NButton();
        this.btnClose2 = new NButton();
        this.btnApply = new NButton();
        this.grid = new NListView();
        this.chkCenterSelection = new NCheckBox();
        this.lblResults = new Label();
        this.tabControl = new Control4();
        this.ntpTransects = new NTabPage();
        this.lblRoughnessAttribute = new Label();
        this.cmbRoughnessAttribute = new ItemGridControl();
        this.lblRoughnessLayer = new Label();
        this.cmbRoughnessLayer = new ItemGridControl();
        this.barRoughnessLayer = new StyledToolbar();
        this.panLeftCommand = new NCommand();
        this.panRightCommand = new NCommand();
        this.chkUseConduitName = new NCheckBox();
        this.chkLowestEl = new NCheckBox();
        this.lblMethod = new Label();
        this.optSplit = new NRadioButton();
        this.optAverage = new NRadioButton();
        this.label5 = new Label();
        this.cmbOverbank = new ItemGridControl();
        this.barOverbank = new StyledToolbar();
        this.fitCommand = new NCommand();
        this.clearSelectionCommand = new NCommand();
        this.label2 = new Label();
        this.label8 = new Label();
        this.cmbTransect2 = new ItemGridControl();
        this.chkSelected = new NCheckBox();
        this.label9 = new Label();
        this.cmbDEM2 = new ItemGridControl();
        this.barTransect2 = new StyledToolbar();
        this.selectAllCommand = new NCommand();
        this.barDEM2 = new StyledToolbar();
        this.zoomOutCommand = new NCommand();
        this.lblNotes2 = new Label();
        this.btnCancel = new NButton();
        this.btnAnalyze = new NButton();
        this.ntpFlood = new NTabPage();
        this.label3 = new Label();
        this.lblUnits4 = new Label();
        this.txtFixedDepth = new CaptionTextBox();
        this.cmbUseFilter = new ItemGridControl();
        this.chkKeepInvalidLines = new NCheckBox();
        this.lblSigma = new Label();
        this.lblUnits2 = new Label();
        this.txtMinTransectLength = new CaptionTextBox();
        this.lblUseFilter = new Label();
        this.lblUnits3 = new Label();
        this.lblStationSpacing = new Label();
        this.txtStations = new CaptionTextBox();
        this.lblAutoShorten = new Label();
        this.cmbCenterLine = new ItemGridControl();
        this.barFlowpath = new StyledToolbar();
        this.editShapeCommand = new NCommand();
        this.barTransect = new StyledToolbar();
        this.flagCommand = new NCommand();
        this.zoomInCommand = new NCommand();
        this.lblTitle1 = new Label();
        this.lblTransect1 = new Label();
        this.cmbAutoLength = new ItemGridControl();
        this.lblFlowpath = new Label();
        this.cmbTransect = new ItemGridControl();
        this.chkSelectedFlowpath = new NCheckBox();
        this.lblDEM = new Label();
        this.cmbDEM = new ItemGridControl();
        this.lblUnits1 = new Label();
        this.btnCreate = new NButton();
        this.lblLength = new Label();
        this.btnClose = new NButton();
        this.txtMaxTransectLength = new CaptionTextBox();
        this.lblSpacing = new Label();
        this.txtTransectInterval = new CaptionTextBox();
        this.barDEM = new StyledToolbar();
        this.pageCommandThree = new NCommand();
        this.lblNotes1 = new Label();
        this.btnRefresh = new NButton();
        this.pnlResults.SuspendLayout();
        this.tabControl.SuspendLayout();
        this.ntpTransects.SuspendLayout();
        this.ntpFlood.SuspendLayout();
        this.SuspendLayout();
        // 
        // pnlResults
        // 
        this.pnlResults.Controls.Add(this.btnReport);
        this.pnlResults.Controls.Add(this.btnCopy);
        this.pnlResults.Controls.Add(this.btnClose2);
        this.pnlResults.Controls.Add(this.btnApply);
        this.pnlResults.Controls.Add(this.grid);
        this.pnlResults.Controls.Add(this.chkCenterSelection);
        this.pnlResults.Controls.Add(this.lblResults);
        this.pnlResults.Location = new Point(658, 0);
        this.pnlResults.Name = "pnlResults";
        this.pnlResults.Size = new Size(728, 500);
        this.pnlResults.TabIndex = 103;
        // 
        // btnReport
        // 
        this.btnReport.Location = new Point(481, 467);
        this.btnReport.Name = "btnReport";
        this.btnReport.Size = new Size(75, 23);
        this.btnReport.TabIndex = 4;
        this.btnReport.Text = "Report";
        this.btnReport.UseVisualStyleBackColor = false;
        // 
        // btnCopy
        // 
        this.btnCopy.Location = new Point(400, 467);
        this.btnCopy.Name = "btnCopy";
        this.btnCopy.Size = new Size(75, 23);
        this.btnCopy.TabIndex = 3;
        this.btnCopy.Text = "Copy";
        this.btnCopy.UseVisualStyleBackColor = false;
        // 
        // btnClose2
        // 
        this.btnClose2.DialogResult = DialogResult.Cancel;
        this.btnClose2.Location = new Point(643, 467);
        this.btnClose2.Name = "btnClose2";
        this.btnClose2.Size = new Size(75, 23);
        this.btnClose2.TabIndex = 6;
        this.btnClose2.Text = "Close";
        this.btnClose2.UseVisualStyleBackColor = false;
        // 
        // btnApply
        // 
        this.btnApply.Location = new Point(562, 467);
        this.btnApply.Name = "btnApply";
        this.btnApply.Size = new Size(75, 23);
        this.btnApply.TabIndex = 5;
        this.btnApply.Text = "Apply";
        this.btnApply.UseVisualStyleBackColor = false;
        // 
        // grid
        // 
        this.grid.AlternateRowColorBackColor = Color.Empty;
        this.grid.AlternateRows = true;
        this.grid.BackColor = Color.FromArgb(245, 245, 245);
        this.grid.ForeColor = Color.FromArgb(0, 0, 0);
        this.grid.FullRowSelect = true;
        this.grid.GridLines = true;
        this.grid.HeaderHeight = 32;
        this.grid.HideSelection = false;
        this.grid.Location = new Point(3, 41);
        this.grid.Name = "grid";
        this.grid.Size = new Size(715, 420);
        this.grid.TabIndex = 2;
        this.grid.UseCompatibleStateImageBehavior = false;
        this.grid.View = View.Details;
        // 
        // chkCenterSelection
        // 
        this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
        this.chkCenterSelection.Location = new Point(611, 16);
        this.chkCenterSelection.Name = "chkCenterSelection";
        this.chkCenterSelection.Size = new Size(107, 19);
        this.chkCenterSelection.TabIndex = 1;
        this.chkCenterSelection.Text = "Center selection";
        // 
        // lblResults
        // 
        this.lblResults.AutoSize = true;
        this.lblResults.Location = new Point(11, 16);
        this.lblResults.Name = "lblResults";
        this.lblResults.Size = new Size(29, 13);
        this.lblResults.TabIndex = 59;
        this.lblResults.Text = "label";
        // 
        // tabControl
        // 
        this.tabControl.CloseTabOnMiddleClick = false;
        this.tabControl.Controls.Add(this.ntpTransects);
        this.tabControl.Controls.Add(this.ntpFlood);
        this.tabControl.HasArrows = false;
        this.tabControl.Location = new Point(12, 12);
        this.tabControl.Name = "ntc";
        this.tabControl.Padding = new Padding(2, 15, 2, 2);
        this.tabControl.Selectable = true;
        this.tabControl.SelectedIndex = 0;
        this.tabControl.ShowFocusRect = false;
        this.tabControl.Size = new Size(618, 428);
        this.tabControl.TabCurveWidth = 0;
        this.tabControl.TabFitMode = TabFitMode.None;
        this.tabControl.TabIndex = 102;
        // 
        // ntpTransects
        // 
        this.ntpTransects.Controls.Add(this.lblRoughnessAttribute);
        this.ntpTransects.Controls.Add(this.cmbRoughnessAttribute);
        this.ntpTransects.Controls.Add(this.lblRoughnessLayer);
        this.ntpTransects.Controls.Add(this.cmbRoughnessLayer);
        this.ntpTransects.Controls.Add(this.barRoughnessLayer);
        this.ntpTransects.Controls.Add(this.chkUseConduitName);
        this.ntpTransects.Controls.Add(this.chkLowestEl);
        this.ntpTransects.Controls.Add(this.lblMethod);
        this.ntpTransects.Controls.Add(this.optSplit);
        this.ntpTransects.Controls.Add(this.optAverage);
        this.ntpTransects.Controls.Add(this.label5);
        this.ntpTransects.Controls.Add(this.cmbOverbank);
        this.ntpTransects.Controls.Add(this.barOverbank);
        this.ntpTransects.Controls.Add(this.label2);
        this.ntpTransects.Controls.Add(this.label8);
        this.ntpTransects.Controls.Add(this.cmbTransect2);
        this.ntpTransects.Controls.Add(this.chkSelected);
        this.ntpTransects.Controls.Add(this.label9);
        this.ntpTransects.Controls.Add(this.cmbDEM2);
        this.ntpTransects.Controls.Add(this.barTransect2);
        this.ntpTransects.Controls.Add(this.barDEM2);
        this.ntpTransects.Controls.Add(this.lblNotes2);
        this.ntpTransects.Controls.Add(this.btnCancel);
        this.ntpTransects.Controls.Add(this.btnAnalyze);
        this.ntpTransects.Location = new Point(2, 15);
        this.ntpTransects.Name = "ntpTransects";
        this.ntpTransects.Size = new Size(614, 411);
        this.ntpTransects.TabIndex = 1;
        this.ntpTransects.Text = "Transect objects";
        // 
        // lblRoughnessAttribute
        // 
        this.lblRoughnessAttribute.AutoSize = true;
        this.lblRoughnessAttribute.Location = new Point(70, 184);
        this.lblRoughnessAttribute.Name = "lblRoughnessAttribute";
        this.lblRoughnessAttribute.Size = new Size(82, 13);
        this.lblRoughnessAttribute.TabIndex = 143;
        this.lblRoughnessAttribute.Text = "Overbank layer:";
        // 
        // cmbRoughnessAttribute
        // 
        this.cmbRoughnessAttribute.IsHighlighted(false);
        this.cmbRoughnessAttribute.HighlightColor(Color.White);
        this.cmbRoughnessAttribute.Caption(null);
        this.cmbRoughnessAttribute.PopupWidth(215);
        this.cmbRoughnessAttribute.IsActive(true);
        this.cmbRoughnessAttribute.Location = new Point(258, 181);
        this.cmbRoughnessAttribute.Name = "cmbRoughnessAttribute";
        this.cmbRoughnessAttribute.Size = new Size(215, 21);
        this.cmbRoughnessAttribute.TabIndex = 5;
        // 
        // lblRoughnessLayer
        // 
        this.lblRoughnessLayer.AutoSize = true;
        this.lblRoughnessLayer.Location = new Point(25, 157);
        this.lblRoughnessLayer.Name = "lblRoughnessLayer";
        this.lblRoughnessLayer.Size = new Size(82, 13);
        this.lblRoughnessLayer.TabIndex = 140;
        this.lblRoughnessLayer.Text = "Overbank layer:";
        // 
        // cmbRoughnessLayer
        // 
        this.cmbRoughnessLayer.IsHighlighted(false);
        this.cmbRoughnessLayer.HighlightColor(Color.White);
        this.cmbRoughnessLayer.Caption(null);
        this.cmbRoughnessLayer.PopupWidth(215);
        this.cmbRoughnessLayer.IsActive(true);
        this.cmbRoughnessLayer.Location = new Point(258, 154);
        this.cmbRoughnessLayer.Name = "cmbRoughnessLayer";
        this.cmbRoughnessLayer.Size = new Size(215, 21);
        this.cmbRoughnessLayer.TabIndex = 4;
        // 
        // barRoughnessLayer
        // 
        this.barRoughnessLayer.BackgroundType = BackgroundType.Transparent;
        this.barRoughnessLayer.Commands.AddRange(new NCommand[] { this.panLeftCommand, this.panRightCommand });
        this.barRoughnessLayer.HasGripper = false;
        this.barRoughnessLayer.Location = new Point(476, 152);
        this.barRoughnessLayer.Name = "barRoughnessLayer";
        this.barRoughnessLayer.Size = new Size(48, 26);
        this.barRoughnessLayer.Tag = "";
        // 
        // panLeftCommand
        // 
        this.panLeftCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // panRightCommand
        // 
        this.panRightCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_newProject;
        // 
        // chkUseConduitName
        // 
        this.chkUseConduitName.ButtonProperties.BorderOffset = 2;
        this.chkUseConduitName.Location = new Point(108, 306);
        this.chkUseConduitName.Name = "chkUseConduitName";
        this.chkUseConduitName.Size = new Size(274, 17);
        this.chkUseConduitName.TabIndex = 9;
        this.chkUseConduitName.Text = "Assign conduit name to transect";
        // 
        // chkLowestEl
        // 
        this.chkLowestEl.ButtonProperties.BorderOffset = 2;
        this.chkLowestEl.Location = new Point(108, 260);
        this.chkLowestEl.Name = "chkLowestEl";
        this.chkLowestEl.Size = new Size(274, 17);
        this.chkLowestEl.TabIndex = 9;
        this.chkLowestEl.Text = "Apply lowest transect elevation to junctions";
        // 
        // lblMethod
        // 
        this.lblMethod.AutoSize = true;
        this.lblMethod.Location = new Point(25, 211);
        this.lblMethod.Name = "lblMethod";
        this.lblMethod.Size = new Size(65, 13);
        this.lblMethod.TabIndex = 134;
        this.lblMethod.Text = "place holder";
        // 
        // optSplit
        // 
        this.optSplit.ButtonProperties.BorderOffset = 2;
        this.optSplit.Location = new Point(70, 237);
        this.optSplit.Name = "optSplit";
        this.optSplit.Size = new Size(206, 17);
        this.optSplit.TabIndex = 8;
        this.optSplit.Text = "Number of transects per conduit";
        // 
        // optAverage
        // 
        this.optAverage.ButtonProperties.BorderOffset = 2;
        this.optAverage.Location = new Point(70, 283);
        this.optAverage.Name = "optAverage";
        this.optAverage.Size = new Size(125, 17);
        this.optAverage.TabIndex = 8;
        this.optAverage.Text = "Transect spacing";
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new Point(25, 130);
        this.label5.Name = "label5";
        this.label5.Size = new Size(82, 13);
        this.label5.TabIndex = 126;
        this.label5.Text = "Overbank layer:";
        // 
        // cmbOverbank
        // 
        this.cmbOverbank.IsHighlighted(false);
        this.cmbOverbank.HighlightColor(Color.White);
        this.cmbOverbank.Caption(null);
        this.cmbOverbank.PopupWidth(215);
        this.cmbOverbank.IsActive(true);
        this.cmbOverbank.Location = new Point(258, 127);
        this.cmbOverbank.Name = "cmbOverbank";
        this.cmbOverbank.Size = new Size(215, 21);
        this.cmbOverbank.TabIndex = 3;
        // 
        // barOverbank
        // 
        this.barOverbank.BackgroundType = BackgroundType.Transparent;
        this.barOverbank.Commands.AddRange(new NCommand[] { this.fitCommand, this.clearSelectionCommand });
        this.barOverbank.HasGripper = false;
        this.barOverbank.Location = new Point(476, 125);
        this.barOverbank.Name = "barOverbank";
        this.barOverbank.Size = new Size(48, 26);
        this.barOverbank.Tag = "";
        // 
        // fitCommand
        // 
        this.fitCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // clearSelectionCommand
        // 
        this.clearSelectionCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_newProject;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        this.label2.Location = new Point(25, 16);
        this.label2.Name = "label2";
        this.label2.Size = new Size(139, 13);
        this.label2.TabIndex = 114;
        this.label2.Text = "Create transect objects";
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.Location = new Point(25, 103);
        this.label8.Name = "label8";
        this.label8.Size = new Size(77, 13);
        this.label8.TabIndex = 111;
        this.label8.Text = "Transect layer:";
        // 
        // cmbTransect2
        // 
        this.cmbTransect2.IsHighlighted(false);
        this.cmbTransect2.HighlightColor(Color.White);
        this.cmbTransect2.Caption(null);
        this.cmbTransect2.PopupWidth(215);
        this.cmbTransect2.IsActive(true);
        this.cmbTransect2.Location = new Point(258, 100);
        this.cmbTransect2.Name = "cmbTransect2";
        this.cmbTransect2.Size = new Size(215, 21);
        this.cmbTransect2.TabIndex = 2;
        // 
        // chkSelected
        // 
        this.chkSelected.ButtonProperties.BorderOffset = 2;
        this.chkSelected.Location = new Point(28, 331);
        this.chkSelected.Name = "chkSelected";
        this.chkSelected.Size = new Size(274, 17);
        this.chkSelected.TabIndex = 12;
        this.chkSelected.Text = "Selected transect lines only";
        // 
        // label9
        // 
        this.label9.AutoSize = true;
        this.label9.Location = new Point(25, 76);
        this.label9.Name = "label9";
        this.label9.Size = new Size(176, 13);
        this.label9.TabIndex = 112;
        this.label9.Text = "Digital Elevation Model (DEM) layer:";
        // 
        // cmbDEM2
        // 
        this.cmbDEM2.IsHighlighted(false);
        this.cmbDEM2.HighlightColor(Color.White);
        this.cmbDEM2.Caption(null);
        this.cmbDEM2.PopupWidth(215);
        this.cmbDEM2.IsActive(true);
        this.cmbDEM2.Location = new Point(258, 73);
        this.cmbDEM2.Name = "cmbDEM2";
        this.cmbDEM2.Size = new Size(215, 21);
        this.cmbDEM2.TabIndex = 1;
        // 
        // barTransect2
        // 
        this.barTransect2.BackgroundType = BackgroundType.Transparent;
        this.barTransect2.Commands.AddRange(new NCommand[] { this.selectAllCommand });
        this.barTransect2.HasGripper = false;
        this.barTransect2.Location = new Point(476, 98);
        this.barTransect2.Name = "barTransect2";
        this.barTransect2.Size = new Size(26, 26);
        this.barTransect2.Tag = "";
        // 
        // selectAllCommand
        // 
        this.selectAllCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // barDEM2
        // 
        this.barDEM2.BackgroundType = BackgroundType.Transparent;
        this.barDEM2.Commands.AddRange(new NCommand[] { this.zoomOutCommand });
        this.barDEM2.HasGripper = false;
        this.barDEM2.Location = new Point(476, 71);
        this.barDEM2.Name = "barDEM2";
        this.barDEM2.Size = new Size(26, 26);
        this.barDEM2.Tag = "";
        // 
        // zoomOutCommand
        // 
        this.zoomOutCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // lblNotes2
        // 
        this.lblNotes2.AutoSize = true;
        this.lblNotes2.Location = new Point(25, 36);
        this.lblNotes2.Name = "lblNotes2";
        this.lblNotes2.Size = new Size(65, 13);
        this.lblNotes2.TabIndex = 113;
        this.lblNotes2.Text = "place holder";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(532, 369);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 18;
        this.btnCancel.Text = "Cancel";
        this.btnCancel.UseVisualStyleBackColor = false;
        // 
        // btnAnalyze
        // 
        this.btnAnalyze.Location = new Point(451, 369);
        this.btnAnalyze.Name = "btnAnalyze";
        this.btnAnalyze.Size = new Size(75, 23);
        this.btnAnalyze.TabIndex = 17;
        this.btnAnalyze.Text = "Analyze...";
        this.btnAnalyze.UseVisualStyleBackColor = false;
        // 
        // ntpFlood
        // 
        this.ntpFlood.Controls.Add(this.label3);
        this.ntpFlood.Controls.Add(this.lblUnits4);
        this.ntpFlood.Controls.Add(this.txtFixedDepth);
        this.ntpFlood.Controls.Add(this.cmbUseFilter);
        this.ntpFlood.Controls.Add(this.chkKeepInvalidLines);
        this.ntpFlood.Controls.Add(this.lblSigma);
        this.ntpFlood.Controls.Add(this.lblUnits2);
        this.ntpFlood.Controls.Add(this.txtMinTransectLength);
        this.ntpFlood.Controls.Add(this.lblUseFilter);
        this.ntpFlood.Controls.Add(this.lblUnits3);
        this.ntpFlood.Controls.Add(this.lblStationSpacing);
        this.ntpFlood.Controls.Add(this.txtStations);
        this.ntpFlood.Controls.Add(this.lblAutoShorten);
        this.ntpFlood.Controls.Add(this.cmbCenterLine);
        this.ntpFlood.Controls.Add(this.barFlowpath);
        this.ntpFlood.Controls.Add(this.barTransect);
        this.ntpFlood.Controls.Add(this.lblTitle1);
        this.ntpFlood.Controls.Add(this.lblTransect1);
        this.ntpFlood.Controls.Add(this.cmbAutoLength);
        this.ntpFlood.Controls.Add(this.lblFlowpath);
        this.ntpFlood.Controls.Add(this.cmbTransect);
        this.ntpFlood.Controls.Add(this.chkSelectedFlowpath);
        this.ntpFlood.Controls.Add(this.lblDEM);
        this.ntpFlood.Controls.Add(this.cmbDEM);
        this.ntpFlood.Controls.Add(this.lblUnits1);
        this.ntpFlood.Controls.Add(this.btnCreate);
        this.ntpFlood.Controls.Add(this.lblLength);
        this.ntpFlood.Controls.Add(this.btnClose);
        this.ntpFlood.Controls.Add(this.txtMaxTransectLength);
        this.ntpFlood.Controls.Add(this.lblSpacing);
        this.ntpFlood.Controls.Add(this.txtTransectInterval);
        this.ntpFlood.Controls.Add(this.barDEM);
        this.ntpFlood.Controls.Add(this.lblNotes1);
        this.ntpFlood.Controls.Add(this.btnRefresh);
        this.ntpFlood.Location = new Point(2, 15);
        this.ntpFlood.Name = "ntpFlood";
        this.ntpFlood.Size = new Size(614, 411);
        this.ntpFlood.TabIndex = 2;
        this.ntpFlood.Text = "Floodplain transects";
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new Point(290, 184);
        this.label3.Name = "label3";
        this.label3.Size = new Size(13, 13);
        this.label3.TabIndex = 120;
        this.label3.Text = "--";
        // 
        // lblUnits4
        // 
        this.lblUnits4.AutoSize = true;
        this.lblUnits4.Location = new Point(530, 238);
        this.lblUnits4.Name = "lblUnits4";
        this.lblUnits4.Size = new Size(52, 13);
        this.lblUnits4.TabIndex = 119;
        this.lblUnits4.Text = "map units";
        // 
        // txtFixedDepth
        // 
        this.txtFixedDepth.Caption = null;
        this.txtFixedDepth.SetPasteFilterEnabled(false);
        this.txtFixedDepth.Location = new Point(479, 236);
        this.txtFixedDepth.Name = "txtFixedDepth";
        this.txtFixedDepth.Size = new Size(45, 18);
        this.txtFixedDepth.TabIndex = 11;
        // 
        // cmbUseFilter
        // 
        this.cmbUseFilter.IsHighlighted(false);
        this.cmbUseFilter.HighlightColor(Color.White);
        this.cmbUseFilter.Caption(null);
        this.cmbUseFilter.PopupWidth(77);
        this.cmbUseFilter.IsActive(true);
        this.cmbUseFilter.Location = new Point(258, 261);
        this.cmbUseFilter.Name = "cmbUseFilter";
        this.cmbUseFilter.Size = new Size(77, 21);
        this.cmbUseFilter.TabIndex = 12;
        // 
        // chkKeepInvalidLines
        // 
        this.chkKeepInvalidLines.ButtonProperties.BorderOffset = 2;
        this.chkKeepInvalidLines.Location = new Point(28, 295);
        this.chkKeepInvalidLines.Name = "chkKeepInvalidLines";
        this.chkKeepInvalidLines.Size = new Size(274, 17);
        this.chkKeepInvalidLines.TabIndex = 15;
        this.chkKeepInvalidLines.Text = "Keep invalid transects";
        // 
        // lblSigma
        // 
        this.lblSigma.AutoSize = true;
        this.lblSigma.Location = new Point(341, 265);
        this.lblSigma.Name = "lblSigma";
        this.lblSigma.Size = new Size(30, 13);
        this.lblSigma.TabIndex = 107;
        this.lblSigma.Text = "delta";
        // 
        // lblUnits2
        // 
        this.lblUnits2.AutoSize = true;
        this.lblUnits2.Location = new Point(341, 184);
        this.lblUnits2.Name = "lblUnits2";
        this.lblUnits2.Size = new Size(52, 13);
        this.lblUnits2.TabIndex = 106;
        this.lblUnits2.Text = "map units";
        // 
        // txtMinTransectLength
        // 
        this.txtMinTransectLength.Caption = null;
        this.txtMinTransectLength.SetPasteFilterEnabled(false);
        this.txtMinTransectLength.Location = new Point(258, 182);
        this.txtMinTransectLength.Name = "txtMinTransectLength";
        this.txtMinTransectLength.Size = new Size(30, 18);
        this.txtMinTransectLength.TabIndex = 6;
        this.txtMinTransectLength.Text = "200";
        // 
        // lblUseFilter
        // 
        this.lblUseFilter.AutoSize = true;
        this.lblUseFilter.Location = new Point(25, 265);
        this.lblUseFilter.Name = "lblUseFilter";
        this.lblUseFilter.Size = new Size(94, 13);
        this.lblUseFilter.TabIndex = 104;
        this.lblUseFilter.Text = "Transect use filter:";
        // 
        // lblUnits3
        // 
        this.lblUnits3.AutoSize = true;
        this.lblUnits3.Location = new Point(341, 211);
        this.lblUnits3.Name = "lblUnits3";
        this.lblUnits3.Size = new Size(52, 13);
        this.lblUnits3.TabIndex = 100;
        this.lblUnits3.Text = "map units";
        // 
        // lblStationSpacing
        // 
        this.lblStationSpacing.AutoSize = true;
        this.lblStationSpacing.Location = new Point(25, 211);
        this.lblStationSpacing.Name = "lblStationSpacing";
        this.lblStationSpacing.Size = new Size(81, 13);
        this.lblStationSpacing.TabIndex = 99;
        this.lblStationSpacing.Text = "Transect length";
        // 
        // txtStations
        // 
        this.txtStations.Caption = null;
        this.txtStations.SetPasteFilterEnabled(false);
        this.txtStations.Location = new Point(258, 208);
        this.txtStations.Name = "txtStations";
        this.txtStations.Size = new Size(77, 18);
        this.txtStations.TabIndex = 9;
        // 
        // lblAutoShorten
        // 
        this.lblAutoShorten.AutoSize = true;
        this.lblAutoShorten.Location = new Point(25, 238);
        this.lblAutoShorten.Name = "lblAutoShorten";
        this.lblAutoShorten.Size = new Size(81, 13);
        this.lblAutoShorten.TabIndex = 94;
        this.lblAutoShorten.Text = "Transect length";
        // 
        // cmbCenterLine
        // 
        this.cmbCenterLine.IsHighlighted(false);
        this.cmbCenterLine.HighlightColor(Color.White);
        this.cmbCenterLine.Caption(null);
        this.cmbCenterLine.PopupWidth(215);
        this.cmbCenterLine.IsActive(true);
        this.cmbCenterLine.Location = new Point(258, 100);
        this.cmbCenterLine.Name = "cmbCenterLine";
        this.cmbCenterLine.Size = new Size(215, 21);
        this.cmbCenterLine.TabIndex = 2;
        // 
        // barFlowpath
        // 
        this.barFlowpath.BackgroundType = BackgroundType.Transparent;
        this.barFlowpath.Commands.AddRange(new NCommand[] { this.editShapeCommand });
        this.barFlowpath.HasGripper = false;
        this.barFlowpath.Location = new Point(476, 98);
        this.barFlowpath.Name = "barFlowpath";
        this.barFlowpath.Size = new Size(26, 26);
        this.barFlowpath.Tag = "";
        // 
        // editShapeCommand
        // 
        this.editShapeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // barTransect
        // 
        this.barTransect.BackgroundType = BackgroundType.Transparent;
        this.barTransect.Commands.AddRange(new NCommand[] { this.flagCommand, this.zoomInCommand });
        this.barTransect.HasGripper = false;
        this.barTransect.Location = new Point(476, 125);
        this.barTransect.Name = "barTransect";
        this.barTransect.Size = new Size(48, 26);
        this.barTransect.Tag = "";
        // 
        // flagCommand
        // 
        this.flagCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // zoomInCommand
        // 
        this.zoomInCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_newProject;
        // 
        // lblTitle1
        // 
        this.lblTitle1.AutoSize = true;
        this.lblTitle1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle1.Location = new Point(25, 16);
        this.lblTitle1.Name = "lblTitle1";
        this.lblTitle1.Size = new Size(159, 13);
        this.lblTitle1.TabIndex = 85;
        this.lblTitle1.Text = "Create floodplain transects";
        // 
        // lblTransect1
        // 
        this.lblTransect1.AutoSize = true;
        this.lblTransect1.Location = new Point(25, 130);
        this.lblTransect1.Name = "lblTransect1";
        this.lblTransect1.Size = new Size(124, 13);
        this.lblTransect1.TabIndex = 79;
        this.lblTransect1.Text = "Floodplain transect layer:";
        // 
        // cmbAutoLength
        // 
        this.cmbAutoLength.IsHighlighted(false);
        this.cmbAutoLength.HighlightColor(Color.White);
        this.cmbAutoLength.Caption(null);
        this.cmbAutoLength.PopupWidth(215);
        this.cmbAutoLength.IsActive(true);
        this.cmbAutoLength.Location = new Point(258, 234);
        this.cmbAutoLength.Name = "cmbAutoLength";
        this.cmbAutoLength.Size = new Size(215, 21);
        this.cmbAutoLength.TabIndex = 10;
        // 
        // lblFlowpath
        // 
        this.lblFlowpath.AutoSize = true;
        this.lblFlowpath.Location = new Point(25, 103);
        this.lblFlowpath.Name = "lblFlowpath";
        this.lblFlowpath.Size = new Size(135, 13);
        this.lblFlowpath.TabIndex = 80;
        this.lblFlowpath.Text = "Floodplain center line layer:";
        // 
        // cmbTransect
        // 
        this.cmbTransect.IsHighlighted(false);
        this.cmbTransect.HighlightColor(Color.White);
        this.cmbTransect.Caption(null);
        this.cmbTransect.PopupWidth(215);
        this.cmbTransect.IsActive(true);
        this.cmbTransect.Location = new Point(258, 127);
        this.cmbTransect.Name = "cmbTransect";
        this.cmbTransect.Size = new Size(215, 21);
        this.cmbTransect.TabIndex = 3;
        // 
        // chkSelectedFlowpath
        // 
        this.chkSelectedFlowpath.ButtonProperties.BorderOffset = 2;
        this.chkSelectedFlowpath.Location = new Point(28, 322);
        this.chkSelectedFlowpath.Name = "chkSelectedFlowpath";
        this.chkSelectedFlowpath.Size = new Size(274, 17);
        this.chkSelectedFlowpath.TabIndex = 16;
        this.chkSelectedFlowpath.Text = "Selected floodplain center lines only";
        // 
        // lblDEM
        // 
        this.lblDEM.AutoSize = true;
        this.lblDEM.Location = new Point(25, 76);
        this.lblDEM.Name = "lblDEM";
        this.lblDEM.Size = new Size(176, 13);
        this.lblDEM.TabIndex = 81;
        this.lblDEM.Text = "Digital Elevation Model (DEM) layer:";
        // 
        // cmbDEM
        // 
        this.cmbDEM.IsHighlighted(false);
        this.cmbDEM.HighlightColor(Color.White);
        this.cmbDEM.Caption(null);
        this.cmbDEM.PopupWidth(215);
        this.cmbDEM.IsActive(true);
        this.cmbDEM.Location = new Point(258, 73);
        this.cmbDEM.Name = "cmbDEM";
        this.cmbDEM.Size = new Size(215, 21);
        this.cmbDEM.TabIndex = 1;
        // 
        // lblUnits1
        // 
        this.lblUnits1.AutoSize = true;
        this.lblUnits1.Location = new Point(341, 157);
        this.lblUnits1.Name = "lblUnits1";
        this.lblUnits1.Size = new Size(52, 13);
        this.lblUnits1.TabIndex = 91;
        this.lblUnits1.Text = "map units";
        // 
        // btnCreate
        // 
        this.btnCreate.Location = new Point(451, 369);
        this.btnCreate.Name = "btnCreate";
        this.btnCreate.Size = new Size(75, 23);
        this.btnCreate.TabIndex = 18;
        this.btnCreate.Text = "Create";
        this.btnCreate.UseVisualStyleBackColor = false;
        this.btnCreate.Click += new EventHandler(this.btnCreate_Click);
        // 
        // lblLength
        // 
        this.lblLength.AutoSize = true;
        this.lblLength.Location = new Point(25, 184);
        this.lblLength.Name = "lblLength";
        this.lblLength.Size = new Size(81, 13);
        this.lblLength.TabIndex = 90;
        this.lblLength.Text = "Transect length";
        // 
        // btnClose
        // 
        this.btnClose.DialogResult = DialogResult.Cancel;
        this.btnClose.Location = new Point(532, 369);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(75, 23);
        this.btnClose.TabIndex = 19;
        this.btnClose.Text = "Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += new EventHandler(this.btnClose_Click);
        // 
        // txtMaxTransectLength
        // 
        this.txtMaxTransectLength.Caption = null;
        this.txtMaxTransectLength.SetPasteFilterEnabled(false);
        this.txtMaxTransectLength.Location = new Point(305, 182);
        this.txtMaxTransectLength.Name = "txtMaxTransectLength";
        this.txtMaxTransectLength.Size = new Size(30, 18);
        this.txtMaxTransectLength.TabIndex = 7;
        this.txtMaxTransectLength.Text = "500";
        // 
        // lblSpacing
        // 
        this.lblSpacing.AutoSize = true;
        this.lblSpacing.Location = new Point(25, 157);
        this.lblSpacing.Name = "lblSpacing";
        this.lblSpacing.Size = new Size(89, 13);
        this.lblSpacing.TabIndex = 88;
        this.lblSpacing.Text = "Transect spacing";
        // 
        // txtTransectInterval
        // 
        this.txtTransectInterval.Caption = null;
        this.txtTransectInterval.SetPasteFilterEnabled(false);
        this.txtTransectInterval.Location = new Point(258, 156);
        this.txtTransectInterval.Name = "txtTransectInterval";
        this.txtTransectInterval.Size = new Size(77, 18);
        this.txtTransectInterval.TabIndex = 4;
        // 
        // barDEM
        // 
        this.barDEM.BackgroundType = BackgroundType.Transparent;
        this.barDEM.Commands.AddRange(new NCommand[] { this.pageCommandThree });
        this.barDEM.HasGripper = false;
        this.barDEM.Location = new Point(476, 71);
        this.barDEM.Name = "barDEM";
        this.barDEM.Size = new Size(26, 26);
        this.barDEM.Tag = "";
        // 
        // pageCommandThree
        // 
        this.pageCommandThree.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        // 
        // lblNotes1
        // 
        this.lblNotes1.AutoSize = true;
        this.lblNotes1.Location = new Point(25, 36);
        this.lblNotes1.Name = "lblNotes1";
        this.lblNotes1.Size = new Size(65, 13);
        this.lblNotes1.TabIndex = 83;
        this.lblNotes1.Text = "place holder";
        // 
        // btnRefresh
        // 
        this.btnRefresh.Location = new Point(3, 369);
        this.btnRefresh.Name = "btnRefresh";
        this.btnRefresh.Size = new Size(103, 23);
        this.btnRefresh.TabIndex = 17;
        this.btnRefresh.Text = "Refresh";
        this.btnRefresh.UseVisualStyleBackColor = false;
        this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
        // 
        // FormFloodTransect
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(1449, 500);
        this.Controls.Add(this.pnlResults);
        this.Controls.Add(this.tabControl);
        this.Name = "FormFloodTransect";
        this.Text = "Transect Creator";
        this.Load += new EventHandler(this.FormFloodTransect_Load);
        this.pnlResults.ResumeLayout(false);
        this.pnlResults.PerformLayout();
        this.tabControl.ResumeLayout(false);
        this.ntpTransects.ResumeLayout(false);
        this.ntpTransects.PerformLayout();
        this.ntpFlood.ResumeLayout(false);
        this.ntpFlood.PerformLayout();
        this.ResumeLayout(false);
    }
}
