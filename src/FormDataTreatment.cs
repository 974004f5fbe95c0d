/*
 * Shows a dialog where the user picks a time series, turns audit checks on or off through seven
 * checkboxes and enters their limits, then stores the result in that series' audit settings. Load
 * fills two series grids from the main form's graph. The selection handler on the first grid finds
 * or creates the series' audit entry, takes its settings and copies them into the controls through
 * LoadSettings. Each checkbox handler enables only the inputs of its own check. OK runs
 * ValidateInput, which writes each passing section into the shared settings object and stops at
 * the first bad field; only a full pass sets accepted, which FormClosing turns into the
 * DialogResult.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Properties;

/// <summary>
/// ValidateInput writes into whatever object the treatment field holds at that moment, which is
/// either the one passed to the constructor or the audit entry found for the selected series, so
/// the caller's own reference is not always the one that receives the values.
/// </summary>
public class FormDataTreatment : HelpAwareForm
{
    /// <summary>
    /// Same order as GetCheckLabels, so entry i here and caption i there describe the same check;
    /// the constructor tags chk1 to chk6 and then chkMissing in this order.
    /// </summary>
    internal static readonly TreatmentType[] treatmentTypes = new TreatmentType[7]
    {
        TreatmentType.SensorPerformance,
        TreatmentType.SensorRange,
        TreatmentType.LocalRange,
        TreatmentType.MaintenanceDelay,
        TreatmentType.VariationSpeed,
        TreatmentType.MaterialRedundancy,
        TreatmentType.MissingData
    };
    /// <summary>
    /// Owner of the dialog, source of the series list filled in Load, and keeper of the last folder
    /// used by the browse button.
    /// </summary>
    private FormMain formMain;
    /// <summary>
    /// Replaced by the audit entry of the selected series whenever one is found; on OK it receives
    /// the chosen series and its display text.
    /// </summary>
    private TimeSeriesTreatment treatment;
    /// <summary>
    /// Read into the controls by LoadSettings and written back by ValidateInput. It is null until
    /// the first selection, where LoadSettings creates an empty one if no audit entry supplied
    /// settings.
    /// </summary>
    private SeriesSettings settings;
    /// <summary>
    /// Set only after ValidateInput passes. FormClosing maps true to OK, and any other close,
    /// including the window's close box, to Cancel.
    /// </summary>
    private bool accepted;
    private IContainer components;
    internal NButton btnCancel;
    internal NButton btnOK;
    private NCheckBox chk1;
    private Label lblTitle;
    private ItemGridControl cmbBase;
    private NCheckBox chk2;
    private NCheckBox chk3;
    private NCheckBox chk4;
    private NCheckBox chk5;
    private NCheckBox chk6;
    private Label lblFile;
    internal NButton btnBrowse;
    private CaptionTextBox txtFile;
    private Label lblPeriod;
    private CaptionTextBox txtPeriod;
    private Label lblDays;
    private CaptionTextBox txtMaxC;
    private Label lblMaxC;
    private CaptionTextBox txtMinC;
    private Label lblMinC;
    private CaptionTextBox txtMinB;
    private Label lblMinB;
    private CaptionTextBox txtMaxB;
    private Label lblMaxB;
    private Label lblRate;
    private CaptionTextBox txtMaxChange;
    private Label lblBase;
    private CaptionTextBox txtDiff;
    private Label lblDiff;
    private ItemGridControl cmbList;
    private Label lblMaxCUnits;
    private Label lblMinCUnits;
    private Label lblMaxBUnits;
    private Label lblMinBUnits;
    private Label lblMaxRateUnits;
    private Label lblDiffUnits;
    private Label lblPoints;
    private Label lblMissingUnits;
    private CaptionTextBox txtMissing;
    private Label lblMissing;
    private NCheckBox chkMissing;
    /// <summary>
    /// Static cache of the seven check captions, shared by every instance of the dialog until
    /// ResetCache clears it.
    /// </summary>
    private static string[] checkLabels;

    /// <summary>
    /// Clears the cache so that the next GetCheckLabels call reads the localized strings again.
    /// </summary>
    public static void ResetCache()
    {
        checkLabels = (string[])null;
    }

    /// <summary>
    /// Builds the captions on first use, in treatmentTypes order. The seventh uses the same string
    /// key that the constructor gives chkMissing directly.
    /// </summary>
    internal static string[] GetCheckLabels()
    {
        if (checkLabels == null)
            checkLabels = new string[7]
            {
                Localizer2.GetLocalizedString("4812"),
                Localizer2.GetLocalizedString("4813"),
                Localizer2.GetLocalizedString("4814"),
                Localizer2.GetLocalizedString("4815"),
                Localizer2.GetLocalizedString("4816"),
                Localizer2.GetLocalizedString("4817"),
                Localizer2.GetLocalizedString("8415")
            };
        return checkLabels;
    }
    /// <summary>
    /// InitializeComponent must run before any control text, tag or handler is set, because it
    /// creates the controls. cmbBase is built here rather than in the designer code, and it is
    /// placed relative to lblBase, txtFile and cmbList.
    /// </summary>
    public FormDataTreatment(TimeSeriesTreatment treatment)
    {
        this.HelpTopic = 15;
        this.treatment = treatment;
        this.accepted = false;
        this.formMain = AppContext.MainForm;
        this.Owner = (Form)this.formMain;
        this.InitializeComponent();
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.btnOK.Text = Localizer2.GetLocalizedString("4818");
        this.lblTitle.Text = Localizer2.GetLocalizedString("4819");
        this.lblFile.Text = Localizer2.GetLocalizedString("4820");
        this.lblPeriod.Text = Localizer2.GetLocalizedString("4821");
        this.lblDays.Text = Localizer2.GetLocalizedString("4169").ToLower();
        this.lblMinC.Text = Localizer2.GetLocalizedString("4823");
        this.lblMinB.Text = Localizer2.GetLocalizedString("4823");
        // One chained assignment gives both Max labels the same localized word plus the colon
        // separator.
        this.lblMaxC.Text = this.lblMaxB.Text = Localizer2.GetLocalizedString("5305") + AppConstants.ColonSeparator();
        this.lblRate.Text = Localizer2.GetLocalizedString("4824");
        this.lblBase.Text = Localizer2.GetLocalizedString("4825");
        this.lblDiff.Text = Localizer2.GetLocalizedString("4826");
        this.lblMaxCUnits.Text = Localizer2.GetLocalizedString("4169");
        this.lblMinCUnits.Text = Localizer2.GetLocalizedString("4169");
        this.lblMaxBUnits.Text = Localizer2.GetLocalizedString("4169");
        this.lblMinBUnits.Text = Localizer2.GetLocalizedString("4169");
        this.lblMaxRateUnits.Text = Localizer2.GetLocalizedString("4169");
        this.lblDiffUnits.Text = Localizer2.GetLocalizedString("4169");
        this.lblPoints.Text = Localizer2.GetLocalizedString("4169");
        this.chkMissing.Text = Localizer2.GetLocalizedString("8415");
        this.lblMissing.Text = Localizer2.GetLocalizedString("8416");
        this.lblMissingUnits.Text = Localizer2.GetLocalizedString("4291");
        this.Load += new EventHandler(this.FormDataTreatment_Load);
        AppHelpers.ConfigureDialog((Form)this, this.btnOK, this.btnCancel, (Action<Form>)(form => FormMain.ApplyButtonTheme(form)));
        this.Text = Localizer2.GetLocalizedString("4827");
        // Each check stores its TreatmentType in Tag, in treatmentTypes order. chkMissing already
        // received its caption above, so only its Tag and handler are set here.
        this.chk1.Text = GetCheckLabels()[0];
        this.chk1.Tag = (object)TreatmentType.SensorPerformance;
        this.chk1.CheckedChanged += new EventHandler(this.chk1_CheckedChanged);
        this.chk2.Text = GetCheckLabels()[1];
        this.chk2.Tag = (object)TreatmentType.SensorRange;
        this.chk2.CheckedChanged += new EventHandler(this.chk2_CheckedChanged);
        this.chk3.Text = GetCheckLabels()[2];
        this.chk3.Tag = (object)TreatmentType.LocalRange;
        this.chk3.CheckedChanged += new EventHandler(this.chk3_CheckedChanged);
        this.chk4.Text = GetCheckLabels()[3];
        this.chk4.Tag = (object)TreatmentType.MaintenanceDelay;
        this.chk4.CheckedChanged += new EventHandler(this.chk4_CheckedChanged);
        this.chk5.Text = GetCheckLabels()[4];
        this.chk5.Tag = (object)TreatmentType.VariationSpeed;
        this.chk5.CheckedChanged += new EventHandler(this.chk5_CheckedChanged);
        this.chk6.Text = GetCheckLabels()[5];
        this.chk6.Tag = (object)TreatmentType.MaterialRedundancy;
        this.chk6.CheckedChanged += new EventHandler(this.chk6_CheckedChanged);
        this.chkMissing.Tag = (object)TreatmentType.MissingData;
        this.chkMissing.CheckedChanged += new EventHandler(this.chkMissing_CheckedChanged);
        // The grid sits 6 px below lblBase and runs to txtFile's right edge, with cmbList's
        // height. With the designer layout, lblBase at X 65 and txtFile ending at 48+288=336 give
        // a width of 271.
        this.cmbBase = new ItemGridControl();
        this.cmbBase.Location = new Point(this.lblBase.Location.X, this.lblBase.Bounds.Bottom + 6);
        this.cmbBase.Size = new Size(this.txtFile.Bounds.Right - this.cmbBase.Location.X, this.cmbList.Height);
        this.cmbBase.PopupWidth(this.cmbBase.Width);
        // Tab index 15 places it between chk6 (14) and txtDiff (16) in the designer's tab order.
        this.cmbBase.TabIndex = 15;
        this.Controls.Add((Control)this.cmbBase);
        this.cmbBase.Caption(Localizer2.GetLocalizedString("4828"));
        this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        // The period field is filtered to whole numbers and every other limit field to decimals.
        // ValidateInput still parses each value, because typing filters do not cover pasted text
        // or an empty box.
        this.txtPeriod.KeyPress += new KeyPressEventHandler(AppHelpers.HandleIntegerKeyPress);
        this.txtDiff.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtMaxB.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtMaxC.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtMaxChange.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtMinB.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtMinC.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.txtMissing.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        // Changes of selection in cmbList drive the dialog: the handler loads that series' audit
        // settings and units into the form.
        this.cmbList.SelectedIndexChanged(new EventHandler(this.cmbList_SelectedIndexChanged));
        // All six unit labels start blank; cmbList_SelectedIndexChanged fills them with the
        // selected series' data units.
        Label lblMaxCUnits = this.lblMaxCUnits;
        Label lblMinCUnits = this.lblMinCUnits;
        Label lblMaxBUnits = this.lblMaxBUnits;
        Label lblMinBUnits = this.lblMinBUnits;
        string str1 = this.lblMaxRateUnits.Text = this.lblDiffUnits.Text = string.Empty;
        lblMinBUnits.Text = lblMaxBUnits.Text = str1;
        lblMaxCUnits.Text = lblMinCUnits.Text = str1;
        this.FormClosing += new FormClosingEventHandler(this.FormDataTreatment_FormClosing);
        // Widens OK when its localized text needs more room and keeps it 6 px left of Cancel. With
        // Cancel at X 364 and a text width of 130, val1 is 136, which is over 116, so OK moves to
        // 364-6-136 = 222.
        int val1 = AppHelpers.MeasureTextWidth(this.btnOK.Text, this.btnOK.Font) + 6;
        if (val1 <= this.btnOK.Width)
            return;
        this.btnOK.Width = val1;
        this.btnOK.Location = new Point(this.btnCancel.Location.X - 6 - val1, this.btnOK.Location.Y);
    }

    /// <summary>
    /// Sets the result from the flag on every close path, so only a close that passed validation
    /// reports OK.
    /// </summary>
    private void FormDataTreatment_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this.accepted)
            this.DialogResult = DialogResult.OK;
        else
            this.DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Applies the palette and sizing before filling the lists, then selects the series that
    /// matches the treatment's stored name.
    /// </summary>
    private void FormDataTreatment_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette((Control)this);
        this.BackColor = NUIManager.Palette.Control;
        AppHelpers.ResizeCheckAndRadioButtons((Form)this);
        int index = 0;
        for (int index1 = 0; index1 < this.formMain.Graph.timeSeriesTypes.Count; ++index1)
        {
            TimeSeriesType series = this.formMain.Graph.timeSeriesTypes[index1];
            ListItem item = new ListItem(this.formMain.Graph.timeSeriesTypes[index1]);
            // The item text is the series ID and its function name. ValidateInput saves this same
            // text as SeriesName, and the comparison below reads it back.
            item.SetText(string.Format("{0} {1}", (object)series.ID, (object)series.Fn.Name));
            // A later match overwrites an earlier one. With no match, or with no treatment, index
            // stays 0 and the first series is selected.
            if (this.treatment != null && item.GetText() == this.treatment.SeriesName)
                index = index1;
            // The same ListItem is added to both grids in the same order, so an index found in one
            // grid is valid in the other; LoadSettings relies on this.
            this.cmbList.items.AddItem(item);
            this.cmbBase.items.AddItem(item);
        }
        this.cmbList.SelectedIndex(index);
    }

    /// <summary>
    /// Each check reads its flag and, only when that flag is on, its values. The text boxes of an
    /// unchecked check keep whatever they showed before, possibly from another series. The flag and
    /// field pairings here must stay identical to the ones ValidateInput writes.
    /// </summary>
    private void LoadSettings()
    {
        if (this.settings == null)
            this.settings = new SeriesSettings();
        this.chk1.Checked = this.settings.isEnabled;
        if (this.chk1.Checked)
        {
            this.txtFile.Text = this.settings.label;
            this.chk4.Checked = this.settings.isSelected;
            if (this.chk4.Checked)
                this.txtPeriod.Text = this.settings.index.ToString();
        }
        this.chk2.Checked = this.settings.isVisible;
        if (this.chk2.Checked)
        {
            this.txtMaxC.Text = this.settings.endValue.ToString();
            this.txtMinC.Text = this.settings.stepValue.ToString();
        }
        this.chk3.Checked = this.settings.isLocked;
        if (this.chk3.Checked)
        {
            // txtMaxB shows minValue and txtMinB shows maxValue, the same pairing ValidateInput
            // uses when it writes them back.
            this.txtMaxB.Text = this.settings.minValue.ToString();
            this.txtMinB.Text = this.settings.maxValue.ToString();
        }
        this.chk5.Checked = this.settings.isChanged;
        if (this.chk5.Checked)
            this.txtMaxChange.Text = this.settings.defaultValue.ToString();
        this.chk6.Checked = this.settings.isReadOnly;
        if (this.chk6.Checked)
            this.txtDiff.Text = this.settings.baseValue.ToString();
        this.chkMissing.Checked = this.settings.isDefault;
        if (this.chkMissing.Checked)
            this.txtMissing.Text = this.settings.startValue.ToString();
        // The handlers are called directly so that enablement follows the loaded flags even when
        // assigning Checked raised no event. chk1 runs before chk4 because chk1 sets chk4.Enabled,
        // which chk4's handler reads.
        this.chk1_CheckedChanged((object)null, (EventArgs)null);
        this.chk4_CheckedChanged((object)null, (EventArgs)null);
        this.chk2_CheckedChanged((object)null, (EventArgs)null);
        this.chk3_CheckedChanged((object)null, (EventArgs)null);
        this.chk5_CheckedChanged((object)null, (EventArgs)null);
        this.chk6_CheckedChanged((object)null, (EventArgs)null);
        this.chkMissing_CheckedChanged((object)null, (EventArgs)null);
        int index1 = -1;
        // Looks for the stored base series by comparing item text in cmbList, which holds the same
        // items as cmbBase. The last match wins, and -1 means no match.
        for (int index2 = 0; index2 < this.cmbList.items.method_2(); ++index2)
        {
            if (this.cmbList.items.method_10(index2).GetText() == this.settings.unit)
                index1 = index2;
        }
        // cmbBase keeps its current selection when check 6 is off or the stored text names no
        // listed series.
        if (!this.chk6.Checked || index1 < 0)
            return;
        this.cmbBase.SelectedIndex(index1);
    }

    /// <summary>
    /// Finds the audit entry for the newly selected series, updates the point count and unit
    /// labels, widens the form if the count label overflows, then loads the entry's settings. Any
    /// exception is shown in a dialog instead of escaping the event.
    /// </summary>
    private void cmbList_SelectedIndexChanged(object sender, EventArgs e)
    {
        TimeSeriesTreatment auditTreatment = (TimeSeriesTreatment)null;
        try
        {
            string units = string.Empty;
            if (this.cmbList.SelectedIndex() >= 0)
            {
                TimeSeriesType series = (TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;
                units = series.Fn.DataUnits;
                if (series.Time == null)
                    this.lblPoints.Text = string.Empty;
                else
                    this.lblPoints.Text = string.Format(Localizer2.GetLocalizedString("4829"), (object)series.Time.Length);
                // Reuses the series' entry in its file's audit, or adds one when FindLocation
                // returns null.
                if (series != null && series.Fn != null && series.Fn.TSFile != null)
                    auditTreatment = series.Fn.TSFile.AuditFile.FindLocation(series) ?? series.Fn.TSFile.AuditFile.AddLocation(series);
                // The form only grows, never shrinks. If lblPoints ends at 470, the width becomes
                // 482, Cancel moves to 482-12-75 = 395 and OK to 395-6-116 = 273.
                int num2 = this.lblPoints.Bounds.Right + 12;
                if (num2 > this.ClientSize.Width)
                {
                    this.ClientSize = new Size(num2, this.ClientSize.Height);
                    int num3 = num2 - 12 - this.btnCancel.Width;
                    this.btnCancel.Location = new Point(num3, this.btnCancel.Location.Y);
                    int x = num3 - 6 - this.btnOK.Width;
                    this.btnOK.Location = new Point(x, this.btnOK.Location.Y);
                }
            }
            else
                this.lblPoints.Text = string.Empty;
            // The max-rate label shows the units followed by a localized suffix, while the other
            // five unit labels show the bare units.
            string str = units + Localizer2.GetLocalizedString("4359");
            this.lblDiffUnits.Text = units;
            this.lblMinBUnits.Text = units;
            this.lblMaxBUnits.Text = units;
            this.lblMinCUnits.Text = units;
            this.lblMaxCUnits.Text = units;
            this.lblMaxRateUnits.Text = str;
            // A series without a file has no stored audit, so the current treatment is kept.
            this.treatment = auditTreatment ?? this.treatment;
            // Settings change only together with the treatment; without an audit entry, the
            // previous series' settings stay loaded.
            if (auditTreatment != null)
                this.settings = auditTreatment.Settings;
            this.LoadSettings();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, (string)null);
        }
    }

    /// <summary>
    /// The file box, browse button, file label and the chk4 box follow chk1.
    /// </summary>
    private void chk1_CheckedChanged(object sender, EventArgs e)
    {
        Label lblFile = this.lblFile;
        bool flag1;
        this.txtFile.Enabled = flag1 = this.btnBrowse.Enabled = this.chk1.Checked;
        int num1 = flag1 ? 1 : 0;
        lblFile.Enabled = num1 != 0;
        this.chk4.Enabled = this.chk1.Checked;
        Label lblPeriod = this.lblPeriod;
        bool flag2;
        // The period controls need chk4 both enabled and checked, so unchecking chk1 disables them
        // even while chk4 stays checked.
        this.txtPeriod.Enabled = this.lblDays.Enabled = flag2 = this.chk4.Enabled && this.chk4.Checked;
        int num2 = flag2 ? 1 : 0;
        lblPeriod.Enabled = num2 != 0;
    }

    /// <summary>
    /// Uses the same rule as the end of chk1's handler, so the period controls change state
    /// correctly when chk4 is toggled on its own.
    /// </summary>
    private void chk4_CheckedChanged(object sender, EventArgs e)
    {
        Label lblPeriod = this.lblPeriod;
        bool flag;
        this.txtPeriod.Enabled = this.lblDays.Enabled = flag = this.chk4.Enabled && this.chk4.Checked;
        int num = flag ? 1 : 0;
        lblPeriod.Enabled = num != 0;
    }

    /// <summary>
    /// Both boxes, both labels and both unit labels of the first min/max pair follow chk2.
    /// </summary>
    private void chk2_CheckedChanged(object sender, EventArgs e)
    {
        Label lblMaxC = this.lblMaxC;
        Label lblMinC = this.lblMinC;
        bool flag1;
        this.lblMaxCUnits.Enabled = this.lblMinCUnits.Enabled = flag1 = this.chk2.Checked;
        bool flag2;
        this.txtMinC.Enabled = flag2 = flag1;
        bool flag3;
        this.txtMaxC.Enabled = flag3 = flag2;
        int num1 = flag3 ? 1 : 0;
        lblMinC.Enabled = num1 != 0;
        int num2 = num1;
        lblMaxC.Enabled = num2 != 0;
    }

    /// <summary>
    /// Both boxes, both labels and both unit labels of the second min/max pair follow chk3.
    /// </summary>
    private void chk3_CheckedChanged(object sender, EventArgs e)
    {
        Label lblMaxB = this.lblMaxB;
        Label lblMinB = this.lblMinB;
        bool flag1;
        this.lblMaxBUnits.Enabled = this.lblMinBUnits.Enabled = flag1 = this.chk3.Checked;
        bool flag2;
        this.txtMinB.Enabled = flag2 = flag1;
        bool flag3;
        this.txtMaxB.Enabled = flag3 = flag2;
        int num1 = flag3 ? 1 : 0;
        lblMinB.Enabled = num1 != 0;
        int num2 = num1;
        lblMaxB.Enabled = num2 != 0;
    }

    /// <summary>
    /// The max-change box, the rate label and the rate unit label follow chk5.
    /// </summary>
    private void chk5_CheckedChanged(object sender, EventArgs e)
    {
        Label lblRate = this.lblRate;
        bool flag;
        this.txtMaxChange.Enabled = this.lblMaxRateUnits.Enabled = flag = this.chk5.Checked;
        int num = flag ? 1 : 0;
        lblRate.Enabled = num != 0;
    }

    /// <summary>
    /// The base grid, the difference box and both of their labels follow chk6, together with the
    /// difference unit label.
    /// </summary>
    private void chk6_CheckedChanged(object sender, EventArgs e)
    {
        Label lblBase = this.lblBase;
        ItemGridControl baseList = this.cmbBase;
        Label lblDiff = this.lblDiff;
        bool flag1;
        this.txtDiff.Enabled = this.lblDiffUnits.Enabled = flag1 = this.chk6.Checked;
        bool flag2;
        lblDiff.Enabled = flag2 = flag1;
        int num1 = flag2 ? 1 : 0;
        baseList.Enabled = num1 != 0;
        int num2 = num1;
        lblBase.Enabled = num2 != 0;
    }

    /// <summary>
    /// The missing-data box and both of its labels follow chkMissing.
    /// </summary>
    private void chkMissing_CheckedChanged(object sender, EventArgs e)
    {
        Label lblMissingUnits = this.lblMissingUnits;
        bool flag;
        this.txtMissing.Enabled = this.lblMissing.Enabled = flag = this.chkMissing.Checked;
        int num = flag ? 1 : 0;
        lblMissingUnits.Enabled = num != 0;
    }

    /// <summary>
    /// The dialog stays open on any failure, because ValidateInput has already shown a message and
    /// moved focus to the bad field.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        if (!this.ValidateInput())
            return;
        this.accepted = true;
        this.Close();
    }

    /// <summary>
    /// Returns true only if a series is selected, every checked section parses and passes its range
    /// rules, and at least one check is on. Settings fields are written as each section passes, so
    /// a later failure returns false with earlier fields already updated.
    /// </summary>
    private bool ValidateInput()
    {
        // Two message templates, each filled with a field name. The first is used when a file or
        // base series is missing, the second when a value is unreadable or out of range.
        string extendPropertySearch = Localizer2.GetLocalizedString("1719");
        string str1 = Localizer2.GetLocalizedString("4830");
        bool flag1 = false;
        TimeSeriesType series = (TimeSeriesType)null;
        if (this.cmbList.SelectedIndex() >= 0)
            series = (TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;
        if (series == null)
        {
            int num1 = (int)FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4660"), MessageBoxIcon.Hand);
            this.cmbList.Focus();
            return false;
        }
        // The treatment receives the series and its display text before any limit is checked.
        this.treatment.TimeSeries = series;
        this.treatment.SeriesName = this.cmbList.Text;
        this.settings.isEnabled = this.chk1.Checked;
        this.settings.isVisible = this.chk2.Checked;
        this.settings.isLocked = this.chk3.Checked;
        // chk4 counts only under chk1, matching the way chk1's handler disables chk4.
        this.settings.isSelected = this.chk1.Checked && this.chk4.Checked;
        this.settings.isChanged = this.chk5.Checked;
        this.settings.isReadOnly = this.chk6.Checked;
        this.settings.isDefault = this.chkMissing.Checked;
        if (this.chk1.Checked)
        {
            // The path must be non-empty and name an existing file at the moment OK is pressed.
            if (!string.IsNullOrEmpty(this.txtFile.Text) && System.IO.File.Exists(this.txtFile.Text))
            {
                this.settings.label = this.txtFile.Text;
                if (this.chk4.Checked)
                {
                    // Values of 0 or below are rejected; for example, 7 passes and 0 fails.
                    int num1 = AppHelpers.ToIntOrZero(this.txtPeriod.Text);
                    if (num1 <= 0)
                    {
                        // The field name is the label text in lower case with its last character,
                        // the colon, removed. "Valid period:" becomes "valid period", and Math.Max
                        // keeps an empty label from giving Substring a negative length.
                        string extendPropertySearch2 = string.Format(str1, (object)this.lblPeriod.Text.ToLower().Substring(0, Math.Max(this.lblPeriod.Text.Length - 1, 0)));
                        int num2 = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                        this.txtPeriod.Focus();
                        return false;
                    }
                    this.settings.index = num1;
                }
                flag1 = true;
            }
            else
            {
                string extendPropertySearch2 = string.Format(extendPropertySearch, (object)this.lblFile.Text.ToLower().Substring(0, Math.Max(this.lblFile.Text.Length - 1, 0)));
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtFile.Focus();
                return false;
            }
        }
        // This block must run before the chk3 block, because chk3 compares against the endValue
        // and stepValue stored here.
        if (this.chk2.Checked)
        {
            double result;
            try
            {
                result = Convert.ToDouble(this.txtMaxC.Text);
            }
            catch
            {
                string extendPropertySearch2 = string.Format(str1, (object)this.lblMaxC.Text.ToLower().Substring(0, Math.Max(this.lblMaxC.Text.Length - 1, 0)));
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMaxC.Focus();
                return false;
            }
            double num1;
            try
            {
                num1 = Convert.ToDouble(this.txtMinC.Text);
            }
            catch
            {
                string extendPropertySearch2 = string.Format(str1, (object)this.lblMinC.Text.ToLower().Substring(0, Math.Max(this.lblMinC.Text.Length - 1, 0)));
                int num2 = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMinC.Focus();
                return false;
            }
            // Min must be strictly below max. Max 10 with min 10 fails, and min 9.5 passes.
            if (num1 >= result)
            {
                string str2 = this.lblMinC.Text.ToLower().Substring(0, Math.Max(this.lblMinC.Text.Length - 1, 0)) + string.Format(" (<{0})", (object)this.txtMaxC.Text);
                string extendPropertySearch2 = string.Format(str1, (object)str2);
                int num2 = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMinC.Focus();
                return false;
            }
            // These values are stored now because the chk3 checks below read them from settings.
            this.settings.endValue = result;
            this.settings.stepValue = num1;
            flag1 = true;
        }
        if (this.chk3.Checked)
        {
            double result;
            try
            {
                result = Convert.ToDouble(this.txtMaxB.Text);
            }
            catch
            {
                string extendPropertySearch2 = string.Format(str1, (object)this.lblMaxB.Text.ToLower().Substring(0, Math.Max(this.lblMaxB.Text.Length - 1, 0)));
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMaxB.Focus();
                return false;
            }
            // This cross check applies only when check 2 is on. The second max may equal the first
            // max but not exceed it: against 50, the value 50 passes and 51 fails.
            if (this.chk2.Checked && result > this.settings.endValue)
            {
                string str2 = this.lblMaxB.Text.ToLower().Substring(0, Math.Max(this.lblMaxB.Text.Length - 1, 0)) + string.Format(" (<{0})", (object)this.txtMaxC.Text);
                string extendPropertySearch2 = string.Format(str1, (object)str2);
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMaxB.Focus();
                return false;
            }
            double num1;
            try
            {
                num1 = Convert.ToDouble(this.txtMinB.Text);
            }
            catch
            {
                string extendPropertySearch2 = string.Format(str1, (object)this.lblMinB.Text.ToLower().Substring(0, Math.Max(this.lblMinB.Text.Length - 1, 0)));
                int num2 = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMinB.Focus();
                return false;
            }
            // The second min may not fall below the first min. With a first min of 2, the value
            // 1.9 fails and 2 passes.
            if (this.chk2.Checked && num1 < this.settings.stepValue)
            {
                string str2 = this.lblMinB.Text.ToLower().Substring(0, Math.Max(this.lblMinB.Text.Length - 1, 0)) + string.Format(" (>{0})", (object)this.txtMinC.Text);
                string extendPropertySearch2 = string.Format(str1, (object)str2);
                int num2 = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMinB.Focus();
                return false;
            }
            // The second range must also be non-empty on its own: a max of 5 with a min of 5
            // fails.
            if (num1 >= result)
            {
                string str2 = this.lblMinB.Text.ToLower().Substring(0, Math.Max(this.lblMinB.Text.Length - 1, 0)) + string.Format(" (<{0})", (object)this.txtMaxB.Text);
                string extendPropertySearch2 = string.Format(str1, (object)str2);
                int num2 = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMinB.Focus();
                return false;
            }
            // The max box goes to minValue and the min box to maxValue, the same pairing
            // LoadSettings reads.
            this.settings.minValue = result;
            this.settings.maxValue = num1;
            flag1 = true;
        }
        if (this.chk5.Checked)
        {
            double result;
            try
            {
                result = Convert.ToDouble(this.txtMaxChange.Text);
            }
            catch
            {
                string extendPropertySearch2 = string.Format(str1, (object)this.lblRate.Text.ToLower().Substring(0, Math.Max(this.lblRate.Text.Length - 1, 0)));
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMaxChange.Focus();
                return false;
            }
            this.settings.defaultValue = result;
            flag1 = true;
        }
        // Check 6 needs a base series that differs from the audited one, and a readable difference
        // value.
        if (this.chk6.Checked)
        {
            if (this.cmbBase.SelectedIndex() < 0)
            {
                string extendPropertySearch2 = string.Format(extendPropertySearch, (object)this.lblBase.Text.ToLower().Substring(0, Math.Max(this.lblBase.Text.Length - 1, 0)));
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.cmbBase.Focus();
                return false;
            }
            TimeSeriesType baseSeries = (TimeSeriesType)this.cmbBase.items.method_10(this.cmbBase.SelectedIndex()).Value;
            // Compares object identity of the two items' values, which works because both grids
            // share the same ListItem instances.
            if ((object)series == (object)baseSeries)
            {
                // Combines a localized sentence built from the base label and the title label with
                // the missing-selection text, separated by a blank line.
                string extendPropertySearch2 = string.Format(Localizer2.GetLocalizedString("4831"), (object)this.lblBase.Text.Substring(0, Math.Max(this.lblBase.Text.Length - 1, 0)), (object)this.lblTitle.Text.ToLower().Substring(0, Math.Max(this.lblTitle.Text.Length - 1, 0))) + "\r\n\r\n" + string.Format(extendPropertySearch, (object)this.lblBase.Text.ToLower().Substring(0, Math.Max(this.lblBase.Text.Length - 1, 0)));
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.cmbBase.Focus();
                return false;
            }
            this.settings.seriesType = baseSeries;
            // The base's display text is stored so LoadSettings can reselect it by text later.
            this.settings.unit = this.cmbBase.Text;
            double result;
            try
            {
                result = Convert.ToDouble(this.txtDiff.Text);
            }
            catch
            {
                string extendPropertySearch2 = string.Format(str1, (object)this.lblDiff.Text.ToLower().Substring(0, Math.Max(this.lblDiff.Text.Length - 1, 0)));
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtDiff.Focus();
                return false;
            }
            this.settings.baseValue = result;
            flag1 = true;
        }
        if (this.chkMissing.Checked)
        {
            double result;
            try
            {
                result = Convert.ToDouble(this.txtMissing.Text);
            }
            catch
            {
                string extendPropertySearch2 = string.Format(str1, (object)this.lblMissing.Text.ToLower().Substring(0, Math.Max(this.lblMissing.Text.Length - 1, 0)));
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMissing.Focus();
                return false;
            }
            // Zero and negative intervals are rejected with the same message as unreadable text;
            // for example, 0 fails and 0.5 passes.
            if (result <= 0.0)
            {
                string extendPropertySearch2 = string.Format(str1, (object)this.lblMissing.Text.ToLower().Substring(0, Math.Max(this.lblMissing.Text.Length - 1, 0)));
                int num = (int)FormMessage.ShowTextWithCaptionAndIcon(extendPropertySearch2, this.Text, MessageBoxIcon.Hand);
                this.txtMissing.Focus();
                return false;
            }
            this.settings.startValue = result;
            flag1 = true;
        }
        // Reached when every check is off, so OK cannot accept an audit with nothing to do.
        if (!flag1)
        {
            int num = (int)FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4832"), this.Text, MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fills txtFile from a file picker and remembers the chosen folder in path slot 26 for the
    /// next browse.
    /// </summary>
    private void btnBrowse_Click(object sender, EventArgs e)
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = GigaChart.SectionLabelC();
            // The previous folder is offered only when formMain.gclass1_0 is set; otherwise the
            // dialog's default folder is used.
            if (this.formMain.gclass1_0 != null)
                openFileDialog.InitialDirectory = this.formMain.locationPaths.GetPath(26);
            if (openFileDialog.ShowDialog() != DialogResult.Cancel)
            {
                this.txtFile.Text = openFileDialog.FileName;
                // Only a path the user confirmed is stored; Cancel leaves both the text box and
                // the saved folder unchanged.
                this.formMain.locationPaths.SetPath(26, Path.GetDirectoryName(this.txtFile.Text));
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, (string)null);
        }
        finally
        {
            openFileDialog.Dispose();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
            this.components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout with fixed pixel positions in a 451x590 client area and English placeholder
    /// texts that the constructor replaces with localized ones. The tab order runs from 0 (series
    /// list) to 20 (Cancel); cmbBase is not created here.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnCancel = new NButton();
        this.btnOK = new NButton();
        this.chk1 = new NCheckBox();
        this.lblTitle = new Label();
        this.chk2 = new NCheckBox();
        this.chk3 = new NCheckBox();
        this.chk4 = new NCheckBox();
        this.chk5 = new NCheckBox();
        this.chk6 = new NCheckBox();
        this.lblFile = new Label();
        this.btnBrowse = new NButton();
        this.txtFile = new CaptionTextBox();
        this.lblPeriod = new Label();
        this.txtPeriod = new CaptionTextBox();
        this.lblDays = new Label();
        this.txtMaxC = new CaptionTextBox();
        this.lblMaxC = new Label();
        this.txtMinC = new CaptionTextBox();
        this.lblMinC = new Label();
        this.txtMinB = new CaptionTextBox();
        this.lblMinB = new Label();
        this.txtMaxB = new CaptionTextBox();
        this.lblMaxB = new Label();
        this.lblRate = new Label();
        this.txtMaxChange = new CaptionTextBox();
        this.lblBase = new Label();
        this.txtDiff = new CaptionTextBox();
        this.lblDiff = new Label();
        this.cmbList = new ItemGridControl();
        this.lblMaxCUnits = new Label();
        this.lblMinCUnits = new Label();
        this.lblMaxBUnits = new Label();
        this.lblMinBUnits = new Label();
        this.lblMaxRateUnits = new Label();
        this.lblDiffUnits = new Label();
        this.lblPoints = new Label();
        this.lblMissingUnits = new Label();
        this.txtMissing = new CaptionTextBox();
        this.lblMissing = new Label();
        this.chkMissing = new NCheckBox();
        this.SuspendLayout();
        ((Button)this.btnCancel).DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(364, 555);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 20;
        this.btnCancel.Text = "Cancel";
        this.btnOK.Location = new Point(242, 555);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(116, 23);
        this.btnOK.TabIndex = 19;
        ((ButtonBase)this.btnOK).Text = "Audit time series";
        this.chk1.ButtonProperties.BorderOffset = 2;
        this.chk1.Location = new Point(28, 65);
        this.chk1.Name = "chk1";
        this.chk1.Size = new Size(242, 17);
        this.chk1.TabIndex = 1;
        this.lblTitle.AutoSize = true;
        this.lblTitle.BackColor = Color.Transparent;
        this.lblTitle.Cursor = Cursors.Default;
        this.lblTitle.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblTitle.ForeColor = SystemColors.ControlText;
        this.lblTitle.Location = new Point(25, 12);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.RightToLeft = RightToLeft.No;
        this.lblTitle.Size = new Size(133, 14);
        this.lblTitle.TabIndex = 68;
        this.lblTitle.Text = "Select time series to audit:";
        this.chk2.ButtonProperties.BorderOffset = 2;
        this.chk2.Location = new Point(28, 185);
        this.chk2.Name = "chk2";
        this.chk2.Size = new Size(242, 17);
        this.chk2.TabIndex = 6;
        this.chk3.ButtonProperties.BorderOffset = 2;
        this.chk3.Location = new Point(28, 262);
        this.chk3.Name = "chk3";
        this.chk3.Size = new Size(242, 17);
        this.chk3.TabIndex = 9;
        this.chk4.ButtonProperties.BorderOffset = 2;
        this.chk4.Location = new Point(48, 135);
        this.chk4.Name = "chk4";
        this.chk4.Size = new Size(242, 17);
        this.chk4.TabIndex = 4;
        this.chk5.ButtonProperties.BorderOffset = 2;
        this.chk5.Location = new Point(28, 339);
        this.chk5.Name = "chk5";
        this.chk5.Size = new Size(242, 17);
        this.chk5.TabIndex = 12;
        this.chk6.ButtonProperties.BorderOffset = 2;
        this.chk6.Location = new Point(28, 392);
        this.chk6.Name = "chk6";
        this.chk6.Size = new Size(242, 17);
        this.chk6.TabIndex = 14;
        this.lblFile.AutoSize = true;
        this.lblFile.BackColor = Color.Transparent;
        this.lblFile.Cursor = Cursors.Default;
        this.lblFile.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblFile.ForeColor = SystemColors.ControlText;
        this.lblFile.Location = new Point(45, 88);
        this.lblFile.Name = "lblFile";
        this.lblFile.RightToLeft = RightToLeft.No;
        this.lblFile.Size = new Size(157, 14);
        this.lblFile.TabIndex = 76;
        this.lblFile.Text = "Maintenance period events file:";
        ((ButtonBase)this.btnBrowse).Image = (Image)Resources._16_openProject;
        this.btnBrowse.Location = new Point(342, 103);
        this.btnBrowse.Name = "btnBrowse";
        this.btnBrowse.Size = new Size(23, 23);
        this.btnBrowse.TabIndex = 3;
        this.txtFile.Location = new Point(48, 105);
        this.txtFile.Name = "txtFile";
        this.txtFile.Size = new Size(288, 18);
        this.txtFile.TabIndex = 2;
        this.lblPeriod.BackColor = Color.Transparent;
        this.lblPeriod.Cursor = Cursors.Default;
        this.lblPeriod.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblPeriod.ForeColor = SystemColors.ControlText;
        this.lblPeriod.Location = new Point(53, 160);
        this.lblPeriod.Name = "lblPeriod";
        this.lblPeriod.RightToLeft = RightToLeft.No;
        this.lblPeriod.Size = new Size(105, 14);
        this.lblPeriod.TabIndex = 79;
        this.lblPeriod.Text = "Valid period:";
        this.lblPeriod.TextAlign = ContentAlignment.TopRight;
        this.txtPeriod.Location = new Point(168, 158);
        this.txtPeriod.Name = "txtPeriod";
        this.txtPeriod.Size = new Size(65, 18);
        this.txtPeriod.TabIndex = 5;
        this.lblDays.AutoSize = true;
        this.lblDays.BackColor = Color.Transparent;
        this.lblDays.Cursor = Cursors.Default;
        this.lblDays.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblDays.ForeColor = SystemColors.ControlText;
        this.lblDays.Location = new Point(239, 160);
        this.lblDays.Name = "lblDays";
        this.lblDays.RightToLeft = RightToLeft.No;
        this.lblDays.Size = new Size(31, 14);
        this.lblDays.TabIndex = 81;
        this.lblDays.Text = "days";
        this.txtMaxC.Location = new Point(168, 208);
        this.txtMaxC.Name = "txtMaxC";
        this.txtMaxC.Size = new Size(65, 18);
        this.txtMaxC.TabIndex = 7;
        this.lblMaxC.BackColor = Color.Transparent;
        this.lblMaxC.Cursor = Cursors.Default;
        this.lblMaxC.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMaxC.ForeColor = SystemColors.ControlText;
        this.lblMaxC.Location = new Point(53, 210);
        this.lblMaxC.Name = "lblMaxC";
        this.lblMaxC.RightToLeft = RightToLeft.No;
        this.lblMaxC.Size = new Size(105, 14);
        this.lblMaxC.TabIndex = 82;
        this.lblMaxC.Text = "Max:";
        this.lblMaxC.TextAlign = ContentAlignment.TopRight;
        this.txtMinC.Location = new Point(168, 232);
        this.txtMinC.Name = "txtMinC";
        this.txtMinC.Size = new Size(65, 18);
        this.txtMinC.TabIndex = 8;
        this.lblMinC.BackColor = Color.Transparent;
        this.lblMinC.Cursor = Cursors.Default;
        this.lblMinC.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMinC.ForeColor = SystemColors.ControlText;
        this.lblMinC.Location = new Point(53, 234);
        this.lblMinC.Name = "lblMinC";
        this.lblMinC.RightToLeft = RightToLeft.No;
        this.lblMinC.Size = new Size(105, 14);
        this.lblMinC.TabIndex = 84;
        this.lblMinC.Text = "Min:";
        this.lblMinC.TextAlign = ContentAlignment.TopRight;
        this.txtMinB.Location = new Point(168, 309);
        this.txtMinB.Name = "txtMinB";
        this.txtMinB.Size = new Size(65, 18);
        this.txtMinB.TabIndex = 11;
        this.lblMinB.BackColor = Color.Transparent;
        this.lblMinB.Cursor = Cursors.Default;
        this.lblMinB.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMinB.ForeColor = SystemColors.ControlText;
        this.lblMinB.Location = new Point(53, 311);
        this.lblMinB.Name = "lblMinB";
        this.lblMinB.RightToLeft = RightToLeft.No;
        this.lblMinB.Size = new Size(105, 14);
        this.lblMinB.TabIndex = 88;
        this.lblMinB.Text = "Min:";
        this.lblMinB.TextAlign = ContentAlignment.TopRight;
        this.txtMaxB.Location = new Point(168, 285);
        this.txtMaxB.Name = "txtMaxB";
        this.txtMaxB.Size = new Size(65, 18);
        this.txtMaxB.TabIndex = 10;
        this.lblMaxB.BackColor = Color.Transparent;
        this.lblMaxB.Cursor = Cursors.Default;
        this.lblMaxB.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMaxB.ForeColor = SystemColors.ControlText;
        this.lblMaxB.Location = new Point(53, 287);
        this.lblMaxB.Name = "lblMaxB";
        this.lblMaxB.RightToLeft = RightToLeft.No;
        this.lblMaxB.Size = new Size(105, 14);
        this.lblMaxB.TabIndex = 86;
        this.lblMaxB.Text = "Max:";
        this.lblMaxB.TextAlign = ContentAlignment.TopRight;
        this.lblRate.BackColor = Color.Transparent;
        this.lblRate.Cursor = Cursors.Default;
        this.lblRate.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblRate.ForeColor = SystemColors.ControlText;
        this.lblRate.Location = new Point(53, 364);
        this.lblRate.Name = "lblRate";
        this.lblRate.RightToLeft = RightToLeft.No;
        this.lblRate.Size = new Size(105, 14);
        this.lblRate.TabIndex = 90;
        this.lblRate.Text = "Max rate:";
        this.lblRate.TextAlign = ContentAlignment.TopRight;
        this.txtMaxChange.Location = new Point(168, 362);
        this.txtMaxChange.Name = "txtMaxChange";
        this.txtMaxChange.Size = new Size(65, 18);
        this.txtMaxChange.TabIndex = 13;
        this.lblBase.AutoSize = true;
        this.lblBase.BackColor = Color.Transparent;
        this.lblBase.Cursor = Cursors.Default;
        this.lblBase.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblBase.ForeColor = SystemColors.ControlText;
        this.lblBase.Location = new Point(65, 417);
        this.lblBase.Name = "lblBase";
        this.lblBase.RightToLeft = RightToLeft.No;
        this.lblBase.Size = new Size(77, 14);
        this.lblBase.TabIndex = 94;
        this.lblBase.Text = "Compare with:";
        this.txtDiff.Location = new Point(168, 466);
        this.txtDiff.Name = "txtDiff";
        this.txtDiff.Size = new Size(65, 18);
        this.txtDiff.TabIndex = 16;
        this.lblDiff.BackColor = Color.Transparent;
        this.lblDiff.Cursor = Cursors.Default;
        this.lblDiff.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblDiff.ForeColor = SystemColors.ControlText;
        this.lblDiff.Location = new Point(48, 468);
        this.lblDiff.Name = "lblDiff";
        this.lblDiff.RightToLeft = RightToLeft.No;
        this.lblDiff.Size = new Size(110, 14);
        this.lblDiff.TabIndex = 96;
        this.lblDiff.Text = "Max diff.:";
        this.lblDiff.TextAlign = ContentAlignment.TopRight;
        this.cmbList.Caption(null);
        this.cmbList.PopupWidth(288);
        this.cmbList.IsActive(true);
        this.cmbList.Location = new Point(48, 29);
        this.cmbList.Name = "cmbList";
        this.cmbList.Size = new Size(288, 21);
        this.cmbList.TabIndex = 0;
        this.lblMaxCUnits.AutoSize = true;
        this.lblMaxCUnits.BackColor = Color.Transparent;
        this.lblMaxCUnits.Cursor = Cursors.Default;
        this.lblMaxCUnits.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMaxCUnits.ForeColor = SystemColors.ControlText;
        this.lblMaxCUnits.Location = new Point(239, 210);
        this.lblMaxCUnits.Name = "lblMaxCUnits";
        this.lblMaxCUnits.RightToLeft = RightToLeft.No;
        this.lblMaxCUnits.Size = new Size(31, 14);
        this.lblMaxCUnits.TabIndex = 97;
        this.lblMaxCUnits.Text = "days";
        this.lblMinCUnits.AutoSize = true;
        this.lblMinCUnits.BackColor = Color.Transparent;
        this.lblMinCUnits.Cursor = Cursors.Default;
        this.lblMinCUnits.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMinCUnits.ForeColor = SystemColors.ControlText;
        this.lblMinCUnits.Location = new Point(239, 234);
        this.lblMinCUnits.Name = "lblMinCUnits";
        this.lblMinCUnits.RightToLeft = RightToLeft.No;
        this.lblMinCUnits.Size = new Size(31, 14);
        this.lblMinCUnits.TabIndex = 98;
        this.lblMinCUnits.Text = "days";
        this.lblMaxBUnits.AutoSize = true;
        this.lblMaxBUnits.BackColor = Color.Transparent;
        this.lblMaxBUnits.Cursor = Cursors.Default;
        this.lblMaxBUnits.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMaxBUnits.ForeColor = SystemColors.ControlText;
        this.lblMaxBUnits.Location = new Point(239, 287);
        this.lblMaxBUnits.Name = "lblMaxBUnits";
        this.lblMaxBUnits.RightToLeft = RightToLeft.No;
        this.lblMaxBUnits.Size = new Size(31, 14);
        this.lblMaxBUnits.TabIndex = 99;
        this.lblMaxBUnits.Text = "days";
        this.lblMinBUnits.AutoSize = true;
        this.lblMinBUnits.BackColor = Color.Transparent;
        this.lblMinBUnits.Cursor = Cursors.Default;
        this.lblMinBUnits.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMinBUnits.ForeColor = SystemColors.ControlText;
        this.lblMinBUnits.Location = new Point(239, 311);
        this.lblMinBUnits.Name = "lblMinBUnits";
        this.lblMinBUnits.RightToLeft = RightToLeft.No;
        this.lblMinBUnits.Size = new Size(31, 14);
        this.lblMinBUnits.TabIndex = 100;
        this.lblMinBUnits.Text = "days";
        this.lblMaxRateUnits.AutoSize = true;
        this.lblMaxRateUnits.BackColor = Color.Transparent;
        this.lblMaxRateUnits.Cursor = Cursors.Default;
        this.lblMaxRateUnits.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMaxRateUnits.ForeColor = SystemColors.ControlText;
        this.lblMaxRateUnits.Location = new Point(239, 364);
        this.lblMaxRateUnits.Name = "lblMaxRateUnits";
        this.lblMaxRateUnits.RightToLeft = RightToLeft.No;
        this.lblMaxRateUnits.Size = new Size(31, 14);
        this.lblMaxRateUnits.TabIndex = 101;
        this.lblMaxRateUnits.Text = "days";
        this.lblDiffUnits.AutoSize = true;
        this.lblDiffUnits.BackColor = Color.Transparent;
        this.lblDiffUnits.Cursor = Cursors.Default;
        this.lblDiffUnits.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblDiffUnits.ForeColor = SystemColors.ControlText;
        this.lblDiffUnits.Location = new Point(239, 468);
        this.lblDiffUnits.Name = "lblDiffUnits";
        this.lblDiffUnits.RightToLeft = RightToLeft.No;
        this.lblDiffUnits.Size = new Size(31, 14);
        this.lblDiffUnits.TabIndex = 102;
        this.lblDiffUnits.Text = "days";
        this.lblPoints.AutoSize = true;
        this.lblPoints.BackColor = Color.Transparent;
        this.lblPoints.Cursor = Cursors.Default;
        this.lblPoints.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblPoints.ForeColor = SystemColors.ControlText;
        this.lblPoints.Location = new Point(342, 32);
        this.lblPoints.Name = "lblPoints";
        this.lblPoints.RightToLeft = RightToLeft.No;
        this.lblPoints.Size = new Size(31, 14);
        this.lblPoints.TabIndex = 103;
        this.lblPoints.Text = "days";
        this.lblMissingUnits.AutoSize = true;
        this.lblMissingUnits.BackColor = Color.Transparent;
        this.lblMissingUnits.Cursor = Cursors.Default;
        this.lblMissingUnits.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMissingUnits.ForeColor = SystemColors.ControlText;
        this.lblMissingUnits.Location = new Point(239, 522);
        this.lblMissingUnits.Name = "lblMissingUnits";
        this.lblMissingUnits.RightToLeft = RightToLeft.No;
        this.lblMissingUnits.Size = new Size(31, 14);
        this.lblMissingUnits.TabIndex = 107;
        this.lblMissingUnits.Text = "days";
        this.txtMissing.Location = new Point(168, 520);
        this.txtMissing.Name = "txtMissing";
        this.txtMissing.Size = new Size(65, 18);
        this.txtMissing.TabIndex = 18;
        this.lblMissing.BackColor = Color.Transparent;
        this.lblMissing.Cursor = Cursors.Default;
        this.lblMissing.Font = new Font("Arial", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.lblMissing.ForeColor = SystemColors.ControlText;
        this.lblMissing.Location = new Point(48, 522);
        this.lblMissing.Name = "lblMissing";
        this.lblMissing.RightToLeft = RightToLeft.No;
        this.lblMissing.Size = new Size(110, 14);
        this.lblMissing.TabIndex = 106;
        this.lblMissing.Text = "Max time interval:";
        this.lblMissing.TextAlign = ContentAlignment.TopRight;
        this.chkMissing.ButtonProperties.BorderOffset = 2;
        this.chkMissing.Location = new Point(28, 497);
        this.chkMissing.Name = "chkMissing";
        this.chkMissing.Size = new Size(242, 17);
        this.chkMissing.TabIndex = 17;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(451, 590);
        this.Controls.Add((Control)this.lblMissingUnits);
        this.Controls.Add((Control)this.txtMissing);
        this.Controls.Add((Control)this.lblMissing);
        this.Controls.Add((Control)this.chkMissing);
        this.Controls.Add((Control)this.lblPoints);
        this.Controls.Add((Control)this.lblDiffUnits);
        this.Controls.Add((Control)this.lblMaxRateUnits);
        this.Controls.Add((Control)this.lblMinBUnits);
        this.Controls.Add((Control)this.lblMaxBUnits);
        this.Controls.Add((Control)this.lblMinCUnits);
        this.Controls.Add((Control)this.lblMaxCUnits);
        this.Controls.Add((Control)this.cmbList);
        this.Controls.Add((Control)this.txtDiff);
        this.Controls.Add((Control)this.lblDiff);
        this.Controls.Add((Control)this.lblBase);
        this.Controls.Add((Control)this.txtMaxChange);
        this.Controls.Add((Control)this.lblRate);
        this.Controls.Add((Control)this.txtMinB);
        this.Controls.Add((Control)this.lblMinB);
        this.Controls.Add((Control)this.txtMaxB);
        this.Controls.Add((Control)this.lblMaxB);
        this.Controls.Add((Control)this.txtMinC);
        this.Controls.Add((Control)this.lblMinC);
        this.Controls.Add((Control)this.txtMaxC);
        this.Controls.Add((Control)this.lblMaxC);
        this.Controls.Add((Control)this.lblDays);
        this.Controls.Add((Control)this.txtPeriod);
        this.Controls.Add((Control)this.lblPeriod);
        this.Controls.Add((Control)this.txtFile);
        this.Controls.Add((Control)this.btnBrowse);
        this.Controls.Add((Control)this.lblFile);
        this.Controls.Add((Control)this.chk6);
        this.Controls.Add((Control)this.chk5);
        this.Controls.Add((Control)this.chk4);
        this.Controls.Add((Control)this.chk3);
        this.Controls.Add((Control)this.chk2);
        this.Controls.Add((Control)this.lblTitle);
        this.Controls.Add((Control)this.chk1);
        this.Controls.Add((Control)this.btnCancel);
        this.Controls.Add((Control)this.btnOK);
        this.Name = nameof(FormDataTreatment);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
