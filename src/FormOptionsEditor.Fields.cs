/// <summary>
/// The controls that InitializeComponent creates.
/// </summary>
public partial class FormOptionsEditor : HelpAwareForm
{
    private System.ComponentModel.IContainer components;

    private Nevron.UI.WinForm.Controls.NButton btnOK;

    private Nevron.UI.WinForm.Controls.NButton btnCancel;

    /// <summary>
    /// The process model boxes inside it are loaded from the flags at options positions 29 to 34,
    /// each box checked when its flag is not the yes text.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NGroupBox grpProcessModels;

    /// <summary>
    /// Unlike the other process boxes, this one is checked when options position 43 holds the yes
    /// text, with no inversion.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NCheckBox chkWaterAge;

    private Nevron.UI.WinForm.Controls.NCheckBox chkRDII;

    private Nevron.UI.WinForm.Controls.NCheckBox chkFlowRouting;

    private Nevron.UI.WinForm.Controls.NCheckBox chkGroundWater;

    private Nevron.UI.WinForm.Controls.NCheckBox chkSnowMelt;

    private Nevron.UI.WinForm.Controls.NCheckBox chkRainfall;

    private Nevron.UI.WinForm.Controls.NCheckBox chkWaterQuality;

    /// <summary>
    /// Its three radio buttons are set from options position 2 by comparing it with KINWAVE, STEADY
    /// and DYNWAVE; a stored value matching none of them leaves all three unchecked.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NGroupBox grpRoutingMethod;

    private Nevron.UI.WinForm.Controls.NRadioButton optDynWave;

    private Nevron.UI.WinForm.Controls.NRadioButton optKinWave;

    private Nevron.UI.WinForm.Controls.NRadioButton optSteadyFlow;

    private Nevron.UI.WinForm.Controls.NGroupBox grpMisc;

    private System.Windows.Forms.Label lblFlowUnits;

    /// <summary>
    /// Items follow FieldCatalog.FlowUnitKeywords in order, so the selected index doubles as the
    /// keyword index; a stored unit not in that list selects the first keyword.
    /// </summary>
    private ItemGridControl cmbFlowUnits;

    private CaptionTextBox txtMinSlope;

    private System.Windows.Forms.Label lblMinSlope;

    private Nevron.UI.WinForm.Controls.NCheckBox chkAllowPonding;

    private Nevron.UI.WinForm.Controls.NCheckBox chkReportInput;

    private Nevron.UI.WinForm.Controls.NCheckBox chkRptControl;

    /// <summary>
    /// The five radio buttons are compared, trimmed and ignoring case, with options position 1;
    /// optMGreenAmpt compares with FieldCatalog.InfiltrationModelKeywords[4] instead of a literal.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NGroupBox grpInfil;

    private Nevron.UI.WinForm.Controls.NRadioButton optMGreenAmpt;

    private Nevron.UI.WinForm.Controls.NRadioButton optMHorton;

    private Nevron.UI.WinForm.Controls.NRadioButton optCurveNumber;

    private Nevron.UI.WinForm.Controls.NRadioButton optGreenAmpt;

    private Nevron.UI.WinForm.Controls.NRadioButton optHorton;

    private Nevron.UI.WinForm.Controls.NGroupBox grpEvents;

    private Nevron.UI.WinForm.Controls.NButton btnAddEvent;

    private Nevron.UI.WinForm.Controls.NButton btnDeleteAllEvents;

    private Nevron.UI.WinForm.Controls.NButton btnDeleteEvent;

    private System.Windows.Forms.Label lblEvEndTime;

    /// <summary>
    /// Paired with timEvEnd: the date comes from this picker and the time from the other, and
    /// btnAddEvent_Click writes the date as MM/DD/YYYY and the time as HH:MM, so seconds are
    /// dropped.
    /// </summary>
    private DropButtonDateTimePicker datEvEnd;

    private DropButtonDateTimePicker timEvEnd;

    private System.Windows.Forms.Label lblEvEndDate;

    private System.Windows.Forms.Label lblEvStartTime;

    private DropButtonDateTimePicker datEvStart;

    private DropButtonDateTimePicker timEvStart;

    private System.Windows.Forms.Label lblEvStartDate;

    private System.Windows.Forms.Label lblEventsNotes;

    /// <summary>
    /// Column 0 is the enabled check box, and columns 1 to 4 hold start date, start time, end date
    /// and end time as read-only text; LoadEvents rebuilds all columns each time it runs.
    /// </summary>
    private ScrollableDataGridView gridEvents;

    private Nevron.UI.WinForm.Controls.NButton btnEdit;

    private System.Windows.Forms.Label label27;

    private Nevron.UI.WinForm.Controls.NButton btnClear;

    private Nevron.UI.WinForm.Controls.NButton btnRemove;

    private Nevron.UI.WinForm.Controls.NButton btnAdd;

    private Control4 ntcReporting;

    private Nevron.UI.WinForm.Controls.NTabPage ntpNodes;

    /// <summary>
    /// Filled from project.NodeNames, while chkAllNodes mirrors project.ReportAllNodes; lstLinks
    /// and lstSub follow the same pattern with LinkNames and SubNames.
    /// </summary>
    private ThemedListBox lstNodes;

    private Nevron.UI.WinForm.Controls.NCheckBox chkAllNodes;

    private Nevron.UI.WinForm.Controls.NTabPage ntpLinks;

    private Nevron.UI.WinForm.Controls.NCheckBox chkAllLinks;

    private ThemedListBox lstLinks;

    private Nevron.UI.WinForm.Controls.NTabPage ntpSubcatch;

    private ThemedListBox lstSub;

    private Nevron.UI.WinForm.Controls.NCheckBox chkAllSub;

    /// <summary>
    /// Holds the strings 1 up to the processor count; its Text is set straight from options
    /// position 40, so a stored value outside that range is still shown.
    /// </summary>
    private ComboBoxWithDefaultText cmbThreads;

    private System.Windows.Forms.Label lblThreads;

    private System.Windows.Forms.Label lblMinStepUnits;

    private System.Windows.Forms.Label lblMinStep;

    private CaptionTextBox txtMinStep;

    private System.Windows.Forms.Label lblHeadTolUnits;

    private System.Windows.Forms.Label lblMinSurfaceAreaUnits;

    private System.Windows.Forms.Label lblConduitLengtheningUnits;

    private Nevron.UI.WinForm.Controls.NButton btnDefaults;

    private System.Windows.Forms.Label lblHeadTol;

    private CaptionTextBox txtHeadTol;

    private System.Windows.Forms.Label lblMaxTrials;

    /// <summary>
    /// Loaded through SetUpDown, so a stored value that fails to parse becomes 0 and is then raised
    /// to the control's Minimum.
    /// </summary>
    private SkinnedUpDown numMaxTrials;

    private System.Windows.Forms.Label lblMinSurfaceArea;

    private CaptionTextBox txtSurfaceArea;

    private System.Windows.Forms.Label lblConduitLengthening;

    private CaptionTextBox txtTimeStep;

    private System.Windows.Forms.Label lblAdjustedPercent;

    /// <summary>
    /// Only written when the stored factor at options position 18 is above 0; otherwise it keeps
    /// its earlier value and chkUseTimeStep is cleared.
    /// </summary>
    private SkinnedUpDown numFactor;

    private Nevron.UI.WinForm.Controls.NCheckBox chkUseTimeStep;

    private System.Windows.Forms.Label lblLatFlowUnits;

    private System.Windows.Forms.Label lblSysFlowUnits;

    private SkinnedUpDown numLatFlowTol;

    private System.Windows.Forms.Label lblLatFlowTol;

    private DropButtonDateTimePicker timWet;

    private SkinnedUpDown numSysFlowTol;

    private DropButtonDateTimePicker timDry;

    private System.Windows.Forms.Label lblSysFlowTol;

    private DropButtonDateTimePicker timReport;

    private Nevron.UI.WinForm.Controls.NCheckBox chkSkipSteady;

    private SkinnedUpDown numReportDays;

    private SkinnedUpDown numDryDays;

    private SkinnedUpDown numWetDays;

    private CaptionTextBox txtRouting;

    private System.Windows.Forms.Label lblSeconds;

    private System.Windows.Forms.Label lblRouting;

    private System.Windows.Forms.Label lblWWRunoff;

    private System.Windows.Forms.Label lblDWRunoff;

    private System.Windows.Forms.Label label12;

    private System.Windows.Forms.Label label13;

    private System.Windows.Forms.Label lblReporting;

    private Nevron.UI.WinForm.Controls.NButton btnDeleteFile;

    private Nevron.UI.WinForm.Controls.NButton btnEditFile;

    private Nevron.UI.WinForm.Controls.NButton btnAddFile;

    private ThemedListBox lstFiles;

    private System.Windows.Forms.Label label24;

    /// <summary>
    /// Checked on load when the analysis start and the report start are the same instant, date and
    /// time together.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NCheckBox chkSync;

    private CaptionTextBox txtDuration;

    private System.Windows.Forms.Label lblDuration;

    private DropButtonDateTimePicker datEndAnalysis;

    private DropButtonDateTimePicker datStartReport;

    private DropButtonDateTimePicker datStartAnalysis;

    /// <summary>
    /// The sweep pickers are loaded with year 2000 so that February 29 is accepted; an unreadable
    /// stored value shows December 31 here and January 1 in datStartSweep.
    /// </summary>
    private DropButtonDateTimePicker datEndSweep;

    private DropButtonDateTimePicker datStartSweep;

    private DropButtonDateTimePicker timEndAnalysis;

    private DropButtonDateTimePicker timStartReport;

    private DropButtonDateTimePicker timStartAnalysis;

    /// <summary>
    /// The first two entries are allSeriesText and commonPeriodText, followed by the keys of
    /// project.Lists[22], so time series names start at index 2.
    /// </summary>
    private ItemGridControl cmbTimeSeries;

    private System.Windows.Forms.Label lblTimeSeries;

    private CaptionTextBox txtDryDays;

    private System.Windows.Forms.Label label8;

    private System.Windows.Forms.Label label7;

    private System.Windows.Forms.Label label6;

    private System.Windows.Forms.Label label5;

    private System.Windows.Forms.Label label4;

    private System.Windows.Forms.Label lblTime;

    private System.Windows.Forms.Label lblDate;

    private System.Windows.Forms.Label label1;

    private System.Windows.Forms.Panel pnlResidenceTimeNodes;

    private System.Windows.Forms.Label lblResidenceTime;

    private ThemedListBox lstResidenceTimeNodes;

    private Nevron.UI.WinForm.Controls.NButton btnEditResidenceTimeNodes;

    private Nevron.UI.WinForm.Controls.NButton btnAddResidenceTimeNode;

    private Nevron.UI.WinForm.Controls.NButton btnClearResidenceTimeNodes;

    private Nevron.UI.WinForm.Controls.NButton btnRemoveResidenceTimeNodes;

    /// <summary>
    /// Entry i names pages[i]; changing the selection shows that page through ShowPage.
    /// </summary>
    private ThemedListBox lstItems;

    /// <summary>
    /// Every page is moved to this panel's location, and its right edge sets the dialog's width.
    /// </summary>
    private System.Windows.Forms.Panel pnlGeneral;

    private System.Windows.Forms.Panel pnlDates;

    private System.Windows.Forms.Panel pnlReport;

    private Nevron.UI.WinForm.Controls.NCheckBox chkReportAverage;

    private System.Windows.Forms.Panel pnlDynamicWave;

    private System.Windows.Forms.Label lblTotalThreads;

    /// <summary>
    /// Items NONE, PARTIAL, FULL; LoadOptions maps a stored value outside them to index 0.
    /// </summary>
    private ComboBoxWithDefaultText cmbInertialTerms;

    private System.Windows.Forms.Label lblInertialTerms;

    private ComboBoxWithDefaultText cmbNormalFlow;

    private System.Windows.Forms.Label lblNormalFlow;

    private ComboBoxWithDefaultText cmbForceMainEq;

    private System.Windows.Forms.Label lblForceMainEq;

    private ComboBoxWithDefaultText cmbSurchargeMethod;

    private System.Windows.Forms.Label lblSurchargeMethod;

    private System.Windows.Forms.Panel pnlTimeStep;

    /// <summary>
    /// Only the time of day is meaningful: its date is today and the time comes from options
    /// position 42.
    /// </summary>
    private DropButtonDateTimePicker timRuleStep;

    private System.Windows.Forms.Label lblRuleStep;

    private System.Windows.Forms.Panel pnlFiles;

    private System.Windows.Forms.Panel pnlEvents;
}
