using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

//------------------------------------------------------------------------------
//                             Options Editor Form                             
//------------------------------------------------------------------------------
// This form changes options that are tied to the SWMM project being edited.

public partial class FormOptionsEditor : HelpAwareForm
{
    /// <summary>
    /// Builds every settings panel at the same 488x388 size; layout stays suspended until all
    /// children are added, so positions apply in one pass.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.grpProcessModels = new Nevron.UI.WinForm.Controls.NGroupBox();
        this.chkWaterAge = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkRDII = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkFlowRouting = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkGroundWater = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkSnowMelt = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkRainfall = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkWaterQuality = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.grpRoutingMethod = new Nevron.UI.WinForm.Controls.NGroupBox();
        this.optDynWave = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optKinWave = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optSteadyFlow = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.grpMisc = new Nevron.UI.WinForm.Controls.NGroupBox();
        this.lblFlowUnits = new System.Windows.Forms.Label();
        this.cmbFlowUnits = new ItemGridControl();
        this.txtMinSlope = new CaptionTextBox();
        this.lblMinSlope = new System.Windows.Forms.Label();
        this.chkAllowPonding = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkReportInput = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.chkRptControl = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.grpInfil = new Nevron.UI.WinForm.Controls.NGroupBox();
        this.optMGreenAmpt = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optMHorton = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optCurveNumber = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optGreenAmpt = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.optHorton = new Nevron.UI.WinForm.Controls.NRadioButton();
        this.grpEvents = new Nevron.UI.WinForm.Controls.NGroupBox();
        this.btnAddEvent = new Nevron.UI.WinForm.Controls.NButton();
        this.btnDeleteAllEvents = new Nevron.UI.WinForm.Controls.NButton();
        this.btnDeleteEvent = new Nevron.UI.WinForm.Controls.NButton();
        this.lblEvEndTime = new System.Windows.Forms.Label();
        this.datEvEnd = new DropButtonDateTimePicker();
        this.timEvEnd = new DropButtonDateTimePicker();
        this.lblEvEndDate = new System.Windows.Forms.Label();
        this.lblEvStartTime = new System.Windows.Forms.Label();
        this.datEvStart = new DropButtonDateTimePicker();
        this.timEvStart = new DropButtonDateTimePicker();
        this.lblEvStartDate = new System.Windows.Forms.Label();
        this.lblEventsNotes = new System.Windows.Forms.Label();
        this.gridEvents = new ScrollableDataGridView();
        this.btnEdit = new Nevron.UI.WinForm.Controls.NButton();
        this.label27 = new System.Windows.Forms.Label();
        this.btnClear = new Nevron.UI.WinForm.Controls.NButton();
        this.btnRemove = new Nevron.UI.WinForm.Controls.NButton();
        this.btnAdd = new Nevron.UI.WinForm.Controls.NButton();
        this.ntcReporting = new Control4();
        this.ntpNodes = new Nevron.UI.WinForm.Controls.NTabPage();
        this.lstNodes = new ThemedListBox();
        this.chkAllNodes = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.ntpLinks = new Nevron.UI.WinForm.Controls.NTabPage();
        this.chkAllLinks = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.lstLinks = new ThemedListBox();
        this.ntpSubcatch = new Nevron.UI.WinForm.Controls.NTabPage();
        this.lstSub = new ThemedListBox();
        this.chkAllSub = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.cmbThreads = new ComboBoxWithDefaultText();
        this.lblThreads = new System.Windows.Forms.Label();
        this.lblMinStepUnits = new System.Windows.Forms.Label();
        this.lblMinStep = new System.Windows.Forms.Label();
        this.txtMinStep = new CaptionTextBox();
        this.lblHeadTolUnits = new System.Windows.Forms.Label();
        this.lblMinSurfaceAreaUnits = new System.Windows.Forms.Label();
        this.lblConduitLengtheningUnits = new System.Windows.Forms.Label();
        this.btnDefaults = new Nevron.UI.WinForm.Controls.NButton();
        this.lblHeadTol = new System.Windows.Forms.Label();
        this.txtHeadTol = new CaptionTextBox();
        this.lblMaxTrials = new System.Windows.Forms.Label();
        this.numMaxTrials = new SkinnedUpDown();
        this.lblMinSurfaceArea = new System.Windows.Forms.Label();
        this.txtSurfaceArea = new CaptionTextBox();
        this.lblConduitLengthening = new System.Windows.Forms.Label();
        this.txtTimeStep = new CaptionTextBox();
        this.lblAdjustedPercent = new System.Windows.Forms.Label();
        this.numFactor = new SkinnedUpDown();
        this.chkUseTimeStep = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.lblLatFlowUnits = new System.Windows.Forms.Label();
        this.lblSysFlowUnits = new System.Windows.Forms.Label();
        this.numLatFlowTol = new SkinnedUpDown();
        this.lblLatFlowTol = new System.Windows.Forms.Label();
        this.timWet = new DropButtonDateTimePicker();
        this.numSysFlowTol = new SkinnedUpDown();
        this.timDry = new DropButtonDateTimePicker();
        this.lblSysFlowTol = new System.Windows.Forms.Label();
        this.timReport = new DropButtonDateTimePicker();
        this.chkSkipSteady = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.numReportDays = new SkinnedUpDown();
        this.numDryDays = new SkinnedUpDown();
        this.numWetDays = new SkinnedUpDown();
        this.txtRouting = new CaptionTextBox();
        this.lblSeconds = new System.Windows.Forms.Label();
        this.lblRouting = new System.Windows.Forms.Label();
        this.lblWWRunoff = new System.Windows.Forms.Label();
        this.lblDWRunoff = new System.Windows.Forms.Label();
        this.label12 = new System.Windows.Forms.Label();
        this.label13 = new System.Windows.Forms.Label();
        this.lblReporting = new System.Windows.Forms.Label();
        this.btnDeleteFile = new Nevron.UI.WinForm.Controls.NButton();
        this.btnEditFile = new Nevron.UI.WinForm.Controls.NButton();
        this.btnAddFile = new Nevron.UI.WinForm.Controls.NButton();
        this.lstFiles = new ThemedListBox();
        this.label24 = new System.Windows.Forms.Label();
        this.chkSync = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.txtDuration = new CaptionTextBox();
        this.lblDuration = new System.Windows.Forms.Label();
        this.datEndAnalysis = new DropButtonDateTimePicker();
        this.datStartReport = new DropButtonDateTimePicker();
        this.datStartAnalysis = new DropButtonDateTimePicker();
        this.datEndSweep = new DropButtonDateTimePicker();
        this.datStartSweep = new DropButtonDateTimePicker();
        this.timEndAnalysis = new DropButtonDateTimePicker();
        this.timStartReport = new DropButtonDateTimePicker();
        this.timStartAnalysis = new DropButtonDateTimePicker();
        this.cmbTimeSeries = new ItemGridControl();
        this.lblTimeSeries = new System.Windows.Forms.Label();
        this.txtDryDays = new CaptionTextBox();
        this.label8 = new System.Windows.Forms.Label();
        this.label7 = new System.Windows.Forms.Label();
        this.label6 = new System.Windows.Forms.Label();
        this.label5 = new System.Windows.Forms.Label();
        this.label4 = new System.Windows.Forms.Label();
        this.lblTime = new System.Windows.Forms.Label();
        this.lblDate = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.pnlResidenceTimeNodes = new System.Windows.Forms.Panel();
        this.lblResidenceTime = new System.Windows.Forms.Label();
        this.lstResidenceTimeNodes = new ThemedListBox();
        this.btnEditResidenceTimeNodes = new Nevron.UI.WinForm.Controls.NButton();
        this.btnAddResidenceTimeNode = new Nevron.UI.WinForm.Controls.NButton();
        this.btnClearResidenceTimeNodes = new Nevron.UI.WinForm.Controls.NButton();
        this.btnRemoveResidenceTimeNodes = new Nevron.UI.WinForm.Controls.NButton();
        this.lstItems = new ThemedListBox();
        this.pnlGeneral = new System.Windows.Forms.Panel();
        this.pnlDates = new System.Windows.Forms.Panel();
        this.pnlReport = new System.Windows.Forms.Panel();
        this.chkReportAverage = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.pnlDynamicWave = new System.Windows.Forms.Panel();
        this.lblTotalThreads = new System.Windows.Forms.Label();
        this.cmbInertialTerms = new ComboBoxWithDefaultText();
        this.lblInertialTerms = new System.Windows.Forms.Label();
        this.cmbNormalFlow = new ComboBoxWithDefaultText();
        this.lblNormalFlow = new System.Windows.Forms.Label();
        this.cmbForceMainEq = new ComboBoxWithDefaultText();
        this.lblForceMainEq = new System.Windows.Forms.Label();
        this.cmbSurchargeMethod = new ComboBoxWithDefaultText();
        this.lblSurchargeMethod = new System.Windows.Forms.Label();
        this.pnlTimeStep = new System.Windows.Forms.Panel();
        this.timRuleStep = new DropButtonDateTimePicker();
        this.lblRuleStep = new System.Windows.Forms.Label();
        this.pnlFiles = new System.Windows.Forms.Panel();
        this.pnlEvents = new System.Windows.Forms.Panel();
        this.grpProcessModels.SuspendLayout();
        this.grpRoutingMethod.SuspendLayout();
        this.grpMisc.SuspendLayout();
        this.grpInfil.SuspendLayout();
        this.grpEvents.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.gridEvents)).BeginInit();
        this.ntcReporting.SuspendLayout();
        this.ntpNodes.SuspendLayout();
        this.ntpLinks.SuspendLayout();
        this.ntpSubcatch.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numMaxTrials)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numFactor)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numLatFlowTol)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numSysFlowTol)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numReportDays)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numDryDays)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numWetDays)).BeginInit();
        this.pnlResidenceTimeNodes.SuspendLayout();
        this.pnlGeneral.SuspendLayout();
        this.pnlDates.SuspendLayout();
        this.pnlReport.SuspendLayout();
        this.pnlDynamicWave.SuspendLayout();
        this.pnlTimeStep.SuspendLayout();
        this.pnlFiles.SuspendLayout();
        this.pnlEvents.SuspendLayout();
        this.SuspendLayout();
        // 
        // btnOK
        // 
        this.btnOK.Location = new System.Drawing.Point(469, 401);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 28;
        this.btnOK.Text = "&OK";
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(549, 401);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 29;
        this.btnCancel.Text = "&Cancel";
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        // 
        // grpProcessModels
        // 
        this.grpProcessModels.Controls.Add(this.chkWaterAge);
        this.grpProcessModels.Controls.Add(this.chkRDII);
        this.grpProcessModels.Controls.Add(this.chkFlowRouting);
        this.grpProcessModels.Controls.Add(this.chkGroundWater);
        this.grpProcessModels.Controls.Add(this.chkSnowMelt);
        this.grpProcessModels.Controls.Add(this.chkRainfall);
        this.grpProcessModels.Controls.Add(this.chkWaterQuality);
        this.grpProcessModels.ImageIndex = 0;
        this.grpProcessModels.Location = new System.Drawing.Point(2, 3);
        this.grpProcessModels.Name = "grpProcessModels";
        this.grpProcessModels.Size = new System.Drawing.Size(230, 208);
        this.grpProcessModels.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.List;
        this.grpProcessModels.TabIndex = 2;
        this.grpProcessModels.TabStop = false;
        this.grpProcessModels.Text = "Process models";
        // 
        // chkWaterAge
        // 
        this.chkWaterAge.ButtonProperties.BorderOffset = 2;
        this.chkWaterAge.Location = new System.Drawing.Point(12, 178);
        this.chkWaterAge.Name = "chkWaterAge";
        this.chkWaterAge.Size = new System.Drawing.Size(151, 17);
        this.chkWaterAge.TabIndex = 8;
        this.chkWaterAge.Text = "Water age";
        // 
        // chkRDII
        // 
        this.chkRDII.ButtonProperties.BorderOffset = 2;
        this.chkRDII.Location = new System.Drawing.Point(12, 48);
        this.chkRDII.Name = "chkRDII";
        this.chkRDII.Size = new System.Drawing.Size(147, 17);
        this.chkRDII.TabIndex = 3;
        this.chkRDII.Text = "Rainfall Dependent I/I";
        // 
        // chkFlowRouting
        // 
        this.chkFlowRouting.ButtonProperties.BorderOffset = 2;
        this.chkFlowRouting.Location = new System.Drawing.Point(12, 126);
        this.chkFlowRouting.Name = "chkFlowRouting";
        this.chkFlowRouting.Size = new System.Drawing.Size(151, 17);
        this.chkFlowRouting.TabIndex = 6;
        this.chkFlowRouting.Text = "Flow routing";
        // 
        // chkGroundWater
        // 
        this.chkGroundWater.ButtonProperties.BorderOffset = 2;
        this.chkGroundWater.Location = new System.Drawing.Point(12, 100);
        this.chkGroundWater.Name = "chkGroundWater";
        this.chkGroundWater.Size = new System.Drawing.Size(151, 17);
        this.chkGroundWater.TabIndex = 5;
        this.chkGroundWater.Text = "Groundwater";
        // 
        // chkSnowMelt
        // 
        this.chkSnowMelt.ButtonProperties.BorderOffset = 2;
        this.chkSnowMelt.Location = new System.Drawing.Point(12, 74);
        this.chkSnowMelt.Name = "chkSnowMelt";
        this.chkSnowMelt.Size = new System.Drawing.Size(151, 17);
        this.chkSnowMelt.TabIndex = 4;
        this.chkSnowMelt.Text = "Snow melt";
        // 
        // chkRainfall
        // 
        this.chkRainfall.ButtonProperties.BorderOffset = 2;
        this.chkRainfall.Location = new System.Drawing.Point(12, 22);
        this.chkRainfall.Name = "chkRainfall";
        this.chkRainfall.Size = new System.Drawing.Size(147, 17);
        this.chkRainfall.TabIndex = 2;
        this.chkRainfall.Text = "Rainfall/Runoff";
        // 
        // chkWaterQuality
        // 
        this.chkWaterQuality.ButtonProperties.BorderOffset = 2;
        this.chkWaterQuality.Location = new System.Drawing.Point(12, 152);
        this.chkWaterQuality.Name = "chkWaterQuality";
        this.chkWaterQuality.Size = new System.Drawing.Size(151, 17);
        this.chkWaterQuality.TabIndex = 7;
        this.chkWaterQuality.Text = "Water quality";
        // 
        // grpRoutingMethod
        // 
        this.grpRoutingMethod.Controls.Add(this.optDynWave);
        this.grpRoutingMethod.Controls.Add(this.optKinWave);
        this.grpRoutingMethod.Controls.Add(this.optSteadyFlow);
        this.grpRoutingMethod.ImageIndex = 0;
        this.grpRoutingMethod.Location = new System.Drawing.Point(2, 226);
        this.grpRoutingMethod.Name = "grpRoutingMethod";
        this.grpRoutingMethod.Size = new System.Drawing.Size(230, 156);
        this.grpRoutingMethod.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.List;
        this.grpRoutingMethod.TabIndex = 18;
        this.grpRoutingMethod.TabStop = false;
        this.grpRoutingMethod.Text = "Routing method";
        // 
        // optDynWave
        // 
        this.optDynWave.ButtonProperties.BorderOffset = 2;
        this.optDynWave.Location = new System.Drawing.Point(12, 111);
        this.optDynWave.Name = "optDynWave";
        this.optDynWave.Size = new System.Drawing.Size(145, 17);
        this.optDynWave.TabIndex = 20;
        this.optDynWave.Text = "Dynamic Wave";
        // 
        // optKinWave
        // 
        this.optKinWave.ButtonProperties.BorderOffset = 2;
        this.optKinWave.Checked = true;
        this.optKinWave.Location = new System.Drawing.Point(12, 70);
        this.optKinWave.Name = "optKinWave";
        this.optKinWave.Size = new System.Drawing.Size(145, 17);
        this.optKinWave.TabIndex = 19;
        this.optKinWave.TabStop = true;
        this.optKinWave.Text = "Kinematic Wave";
        // 
        // optSteadyFlow
        // 
        this.optSteadyFlow.ButtonProperties.BorderOffset = 2;
        this.optSteadyFlow.Location = new System.Drawing.Point(12, 29);
        this.optSteadyFlow.Name = "optSteadyFlow";
        this.optSteadyFlow.Size = new System.Drawing.Size(145, 17);
        this.optSteadyFlow.TabIndex = 18;
        this.optSteadyFlow.Text = "Steady Flow";
        // 
        // grpMisc
        // 
        this.grpMisc.Controls.Add(this.lblFlowUnits);
        this.grpMisc.Controls.Add(this.cmbFlowUnits);
        this.grpMisc.Controls.Add(this.txtMinSlope);
        this.grpMisc.Controls.Add(this.lblMinSlope);
        this.grpMisc.Controls.Add(this.chkAllowPonding);
        this.grpMisc.ImageIndex = 0;
        this.grpMisc.Location = new System.Drawing.Point(244, 226);
        this.grpMisc.Name = "grpMisc";
        this.grpMisc.Size = new System.Drawing.Size(230, 156);
        this.grpMisc.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.List;
        this.grpMisc.TabIndex = 21;
        this.grpMisc.TabStop = false;
        this.grpMisc.Text = "Miscellaneous";
        // 
        // lblFlowUnits
        // 
        this.lblFlowUnits.AutoSize = true;
        this.lblFlowUnits.Location = new System.Drawing.Point(12, 115);
        this.lblFlowUnits.Name = "lblFlowUnits";
        this.lblFlowUnits.Size = new System.Drawing.Size(57, 13);
        this.lblFlowUnits.TabIndex = 42;
        this.lblFlowUnits.Text = "Flow units:";
        this.lblFlowUnits.TextAlign = System.Drawing.ContentAlignment.TopRight;
        // 
        // cmbFlowUnits
        // 
        this.cmbFlowUnits.IsHighlighted(false);
        this.cmbFlowUnits.HighlightColor(System.Drawing.Color.White);
        this.cmbFlowUnits.Caption(null);
        this.cmbFlowUnits.PopupWidth(69);
        this.cmbFlowUnits.IsActive(true);
        this.cmbFlowUnits.Location = new System.Drawing.Point(155, 111);
        this.cmbFlowUnits.Name = "cmbFlowUnits";
        this.cmbFlowUnits.Size = new System.Drawing.Size(69, 22);
        this.cmbFlowUnits.TabIndex = 25;
        // 
        // txtMinSlope
        // 
        this.txtMinSlope.Caption = null;
        this.txtMinSlope.SetPasteFilterEnabled(false);
        this.txtMinSlope.Location = new System.Drawing.Point(155, 72);
        this.txtMinSlope.Name = "txtMinSlope";
        this.txtMinSlope.Size = new System.Drawing.Size(69, 18);
        this.txtMinSlope.TabIndex = 23;
        this.txtMinSlope.Text = "0";
        this.txtMinSlope.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // lblMinSlope
        // 
        this.lblMinSlope.AutoSize = true;
        this.lblMinSlope.Location = new System.Drawing.Point(12, 74);
        this.lblMinSlope.Name = "lblMinSlope";
        this.lblMinSlope.Size = new System.Drawing.Size(117, 13);
        this.lblMinSlope.TabIndex = 39;
        this.lblMinSlope.Text = "Minimum conduit slope:";
        // 
        // chkAllowPonding
        // 
        this.chkAllowPonding.ButtonProperties.BorderOffset = 2;
        this.chkAllowPonding.Location = new System.Drawing.Point(12, 29);
        this.chkAllowPonding.Name = "chkAllowPonding";
        this.chkAllowPonding.Size = new System.Drawing.Size(172, 17);
        this.chkAllowPonding.TabIndex = 22;
        this.chkAllowPonding.Text = "Allow ponding";
        // 
        // chkReportInput
        // 
        this.chkReportInput.ButtonProperties.BorderOffset = 2;
        this.chkReportInput.Location = new System.Drawing.Point(10, 312);
        this.chkReportInput.Name = "chkReportInput";
        this.chkReportInput.Size = new System.Drawing.Size(149, 17);
        this.chkReportInput.TabIndex = 16;
        this.chkReportInput.Text = "Report input summary";
        // 
        // chkRptControl
        // 
        this.chkRptControl.ButtonProperties.BorderOffset = 2;
        this.chkRptControl.Location = new System.Drawing.Point(10, 338);
        this.chkRptControl.Name = "chkRptControl";
        this.chkRptControl.Size = new System.Drawing.Size(168, 17);
        this.chkRptControl.TabIndex = 17;
        this.chkRptControl.Text = "Report control actions";
        // 
        // grpInfil
        // 
        this.grpInfil.Controls.Add(this.optMGreenAmpt);
        this.grpInfil.Controls.Add(this.optMHorton);
        this.grpInfil.Controls.Add(this.optCurveNumber);
        this.grpInfil.Controls.Add(this.optGreenAmpt);
        this.grpInfil.Controls.Add(this.optHorton);
        this.grpInfil.ImageIndex = 0;
        this.grpInfil.Location = new System.Drawing.Point(244, 3);
        this.grpInfil.Name = "grpInfil";
        this.grpInfil.Size = new System.Drawing.Size(230, 208);
        this.grpInfil.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.List;
        this.grpInfil.TabIndex = 9;
        this.grpInfil.TabStop = false;
        this.grpInfil.Text = "Infiltration model";
        // 
        // optMGreenAmpt
        // 
        this.optMGreenAmpt.ButtonProperties.BorderOffset = 2;
        this.optMGreenAmpt.Location = new System.Drawing.Point(12, 138);
        this.optMGreenAmpt.Name = "optMGreenAmpt";
        this.optMGreenAmpt.Size = new System.Drawing.Size(146, 17);
        this.optMGreenAmpt.TabIndex = 10;
        this.optMGreenAmpt.Text = "Modified Green Ampt";
        // 
        // optMHorton
        // 
        this.optMHorton.ButtonProperties.BorderOffset = 2;
        this.optMHorton.Location = new System.Drawing.Point(12, 64);
        this.optMHorton.Name = "optMHorton";
        this.optMHorton.Size = new System.Drawing.Size(146, 17);
        this.optMHorton.TabIndex = 10;
        this.optMHorton.Text = "Modified Horton";
        // 
        // optCurveNumber
        // 
        this.optCurveNumber.ButtonProperties.BorderOffset = 2;
        this.optCurveNumber.Location = new System.Drawing.Point(12, 175);
        this.optCurveNumber.Name = "optCurveNumber";
        this.optCurveNumber.Size = new System.Drawing.Size(146, 17);
        this.optCurveNumber.TabIndex = 10;
        this.optCurveNumber.Text = "Curve Number";
        this.optCurveNumber.CheckedChanged += new System.EventHandler(this.optHorton_CheckedChanged);
        // 
        // optGreenAmpt
        // 
        this.optGreenAmpt.ButtonProperties.BorderOffset = 2;
        this.optGreenAmpt.Location = new System.Drawing.Point(12, 101);
        this.optGreenAmpt.Name = "optGreenAmpt";
        this.optGreenAmpt.Size = new System.Drawing.Size(146, 17);
        this.optGreenAmpt.TabIndex = 10;
        this.optGreenAmpt.Text = "Green Ampt";
        this.optGreenAmpt.CheckedChanged += new System.EventHandler(this.optHorton_CheckedChanged);
        // 
        // optHorton
        // 
        this.optHorton.ButtonProperties.BorderOffset = 2;
        this.optHorton.Checked = true;
        this.optHorton.Location = new System.Drawing.Point(12, 27);
        this.optHorton.Name = "optHorton";
        this.optHorton.Size = new System.Drawing.Size(146, 17);
        this.optHorton.TabIndex = 10;
        this.optHorton.TabStop = true;
        this.optHorton.Text = "Horton";
        this.optHorton.CheckedChanged += new System.EventHandler(this.optHorton_CheckedChanged);
        // 
        // grpEvents
        // 
        this.grpEvents.Controls.Add(this.btnAddEvent);
        this.grpEvents.Controls.Add(this.btnDeleteAllEvents);
        this.grpEvents.Controls.Add(this.btnDeleteEvent);
        this.grpEvents.Controls.Add(this.lblEvEndTime);
        this.grpEvents.Controls.Add(this.datEvEnd);
        this.grpEvents.Controls.Add(this.timEvEnd);
        this.grpEvents.Controls.Add(this.lblEvEndDate);
        this.grpEvents.Controls.Add(this.lblEvStartTime);
        this.grpEvents.Controls.Add(this.datEvStart);
        this.grpEvents.Controls.Add(this.timEvStart);
        this.grpEvents.Controls.Add(this.lblEvStartDate);
        this.grpEvents.ImageIndex = 0;
        this.grpEvents.Location = new System.Drawing.Point(2, 272);
        this.grpEvents.Name = "grpEvents";
        this.grpEvents.Size = new System.Drawing.Size(472, 110);
        this.grpEvents.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.List;
        this.grpEvents.TabIndex = 41;
        this.grpEvents.TabStop = false;
        this.grpEvents.Text = "Modify the selected event";
        // 
        // btnAddEvent
        // 
        this.btnAddEvent.Location = new System.Drawing.Point(98, 78);
        this.btnAddEvent.Name = "btnAddEvent";
        this.btnAddEvent.Size = new System.Drawing.Size(88, 23);
        this.btnAddEvent.TabIndex = 11;
        this.btnAddEvent.Text = "Add";
        // 
        // btnDeleteAllEvents
        // 
        this.btnDeleteAllEvents.Location = new System.Drawing.Point(286, 78);
        this.btnDeleteAllEvents.Name = "btnDeleteAllEvents";
        this.btnDeleteAllEvents.Size = new System.Drawing.Size(88, 23);
        this.btnDeleteAllEvents.TabIndex = 13;
        this.btnDeleteAllEvents.Text = "Delete all";
        // 
        // btnDeleteEvent
        // 
        this.btnDeleteEvent.Location = new System.Drawing.Point(192, 78);
        this.btnDeleteEvent.Name = "btnDeleteEvent";
        this.btnDeleteEvent.Size = new System.Drawing.Size(88, 23);
        this.btnDeleteEvent.TabIndex = 12;
        this.btnDeleteEvent.Text = "Delete";
        // 
        // lblEvEndTime
        // 
        this.lblEvEndTime.AutoSize = true;
        this.lblEvEndTime.Location = new System.Drawing.Point(260, 50);
        this.lblEvEndTime.Name = "lblEvEndTime";
        this.lblEvEndTime.Size = new System.Drawing.Size(51, 13);
        this.lblEvEndTime.TabIndex = 11;
        this.lblEvEndTime.Text = "Start time";
        // 
        // datEvEnd
        // 
        this.datEvEnd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.datEvEnd.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.datEvEnd.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datEvEnd.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.datEvEnd.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.datEvEnd.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.datEvEnd.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.datEvEnd.CustomFormat = "MM/dd/yyyy";
        this.datEvEnd.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datEvEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.datEvEnd.Location = new System.Drawing.Point(360, 21);
        this.datEvEnd.Name = "datEvEnd";
        this.datEvEnd.Size = new System.Drawing.Size(102, 21);
        this.datEvEnd.TabIndex = 8;
        // 
        // timEvEnd
        // 
        this.timEvEnd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.timEvEnd.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.timEvEnd.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timEvEnd.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.timEvEnd.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.timEvEnd.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.timEvEnd.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.timEvEnd.CustomFormat = "H:mm";
        this.timEvEnd.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timEvEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timEvEnd.Location = new System.Drawing.Point(360, 48);
        this.timEvEnd.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
        this.timEvEnd.Name = "timEvEnd";
        this.timEvEnd.ShowUpDown = true;
        this.timEvEnd.Size = new System.Drawing.Size(102, 21);
        this.timEvEnd.TabIndex = 9;
        // 
        // lblEvEndDate
        // 
        this.lblEvEndDate.AutoSize = true;
        this.lblEvEndDate.Location = new System.Drawing.Point(260, 25);
        this.lblEvEndDate.Name = "lblEvEndDate";
        this.lblEvEndDate.Size = new System.Drawing.Size(53, 13);
        this.lblEvEndDate.TabIndex = 8;
        this.lblEvEndDate.Text = "Start date";
        // 
        // lblEvStartTime
        // 
        this.lblEvStartTime.AutoSize = true;
        this.lblEvStartTime.Location = new System.Drawing.Point(14, 50);
        this.lblEvStartTime.Name = "lblEvStartTime";
        this.lblEvStartTime.Size = new System.Drawing.Size(51, 13);
        this.lblEvStartTime.TabIndex = 7;
        this.lblEvStartTime.Text = "Start time";
        // 
        // datEvStart
        // 
        this.datEvStart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.datEvStart.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.datEvStart.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datEvStart.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.datEvStart.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.datEvStart.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.datEvStart.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.datEvStart.CustomFormat = "MM/dd/yyyy";
        this.datEvStart.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datEvStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.datEvStart.Location = new System.Drawing.Point(114, 21);
        this.datEvStart.Name = "datEvStart";
        this.datEvStart.Size = new System.Drawing.Size(102, 21);
        this.datEvStart.TabIndex = 6;
        // 
        // timEvStart
        // 
        this.timEvStart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.timEvStart.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.timEvStart.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timEvStart.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.timEvStart.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.timEvStart.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.timEvStart.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.timEvStart.CustomFormat = "H:mm";
        this.timEvStart.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timEvStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timEvStart.Location = new System.Drawing.Point(114, 48);
        this.timEvStart.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
        this.timEvStart.Name = "timEvStart";
        this.timEvStart.ShowUpDown = true;
        this.timEvStart.Size = new System.Drawing.Size(102, 21);
        this.timEvStart.TabIndex = 7;
        // 
        // lblEvStartDate
        // 
        this.lblEvStartDate.AutoSize = true;
        this.lblEvStartDate.Location = new System.Drawing.Point(14, 25);
        this.lblEvStartDate.Name = "lblEvStartDate";
        this.lblEvStartDate.Size = new System.Drawing.Size(53, 13);
        this.lblEvStartDate.TabIndex = 4;
        this.lblEvStartDate.Text = "Start date";
        // 
        // lblEventsNotes
        // 
        this.lblEventsNotes.Location = new System.Drawing.Point(0, 9);
        this.lblEventsNotes.Name = "lblEventsNotes";
        this.lblEventsNotes.Size = new System.Drawing.Size(475, 32);
        this.lblEventsNotes.TabIndex = 40;
        this.lblEventsNotes.Text = "place \r\nholder";
        // 
        // gridEvents
        // 
        this.gridEvents.AllowUserToAddRows = false;
        this.gridEvents.AllowUserToDeleteRows = false;
        this.gridEvents.AllowUserToResizeColumns = false;
        this.gridEvents.AllowUserToResizeRows = false;
        this.gridEvents.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.gridEvents.ColumnHeadersHeight = 32;
        this.gridEvents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        this.gridEvents.EnableHeadersVisualStyles = false;
        this.gridEvents.Location = new System.Drawing.Point(2, 48);
        this.gridEvents.Name = "gridEvents";
        this.gridEvents.RowHeadersVisible = false;
        this.gridEvents.ScrollBars = System.Windows.Forms.ScrollBars.None;
        this.gridEvents.Size = new System.Drawing.Size(472, 217);
        this.gridEvents.TabIndex = 5;
        // 
        // btnEdit
        // 
        this.btnEdit.Location = new System.Drawing.Point(399, 92);
        this.btnEdit.Name = "btnEdit";
        this.btnEdit.Size = new System.Drawing.Size(75, 23);
        this.btnEdit.TabIndex = 9;
        this.btnEdit.Text = "Edit";
        this.btnEdit.UseVisualStyleBackColor = false;
        // 
        // label27
        // 
        this.label27.AutoSize = true;
        this.label27.Location = new System.Drawing.Point(3, 12);
        this.label27.Name = "label27";
        this.label27.Size = new System.Drawing.Size(176, 13);
        this.label27.TabIndex = 11;
        this.label27.Text = "Select objects for detailed reporting:";
        // 
        // btnClear
        // 
        this.btnClear.Location = new System.Drawing.Point(399, 150);
        this.btnClear.Name = "btnClear";
        this.btnClear.Size = new System.Drawing.Size(75, 23);
        this.btnClear.TabIndex = 11;
        this.btnClear.Text = "Clear";
        this.btnClear.UseVisualStyleBackColor = false;
        // 
        // btnRemove
        // 
        this.btnRemove.Location = new System.Drawing.Point(399, 121);
        this.btnRemove.Name = "btnRemove";
        this.btnRemove.Size = new System.Drawing.Size(75, 23);
        this.btnRemove.TabIndex = 10;
        this.btnRemove.Text = "Remove";
        this.btnRemove.UseVisualStyleBackColor = false;
        // 
        // btnAdd
        // 
        this.btnAdd.Location = new System.Drawing.Point(399, 63);
        this.btnAdd.Name = "btnAdd";
        this.btnAdd.Size = new System.Drawing.Size(75, 23);
        this.btnAdd.TabIndex = 8;
        this.btnAdd.Text = "Add";
        this.btnAdd.UseVisualStyleBackColor = false;
        // 
        // ntcReporting
        // 
        this.ntcReporting.CloseTabOnMiddleClick = false;
        this.ntcReporting.Controls.Add(this.ntpNodes);
        this.ntcReporting.Controls.Add(this.ntpLinks);
        this.ntcReporting.Controls.Add(this.ntpSubcatch);
        this.ntcReporting.HasArrows = false;
        this.ntcReporting.Location = new System.Drawing.Point(2, 28);
        this.ntcReporting.Name = "ntcReporting";
        this.ntcReporting.Padding = new System.Windows.Forms.Padding(4, 29, 4, 4);
        this.ntcReporting.Selectable = true;
        this.ntcReporting.SelectedIndex = 2;
        this.ntcReporting.ShowFocusRect = false;
        this.ntcReporting.Size = new System.Drawing.Size(385, 278);
        this.ntcReporting.TabCurveWidth = 0;
        this.ntcReporting.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.Scroll;
        this.ntcReporting.TabIndex = 7;
        // 
        // ntpNodes
        // 
        this.ntpNodes.Controls.Add(this.lstNodes);
        this.ntpNodes.Controls.Add(this.chkAllNodes);
        this.ntpNodes.Location = new System.Drawing.Point(4, 29);
        this.ntpNodes.Name = "ntpNodes";
        this.ntpNodes.Size = new System.Drawing.Size(377, 245);
        this.ntpNodes.TabIndex = 2;
        this.ntpNodes.Text = "Nodes";
        // 
        // lstNodes
        // 
        this.lstNodes.CheckBoxDataMember = "";
        this.lstNodes.IntegralHeight = false;
        this.lstNodes.Location = new System.Drawing.Point(6, 6);
        this.lstNodes.Name = "lstNodes";
        this.lstNodes.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
        this.lstNodes.Size = new System.Drawing.Size(365, 208);
        this.lstNodes.TabIndex = 7;
        // 
        // chkAllNodes
        // 
        this.chkAllNodes.AutoSize = true;
        this.chkAllNodes.ButtonProperties.BorderOffset = 2;
        this.chkAllNodes.Location = new System.Drawing.Point(4, 223);
        this.chkAllNodes.Name = "chkAllNodes";
        this.chkAllNodes.Size = new System.Drawing.Size(69, 17);
        this.chkAllNodes.TabIndex = 7;
        this.chkAllNodes.Text = "All nodes";
        // 
        // ntpLinks
        // 
        this.ntpLinks.Controls.Add(this.chkAllLinks);
        this.ntpLinks.Controls.Add(this.lstLinks);
        this.ntpLinks.Location = new System.Drawing.Point(4, 29);
        this.ntpLinks.Name = "ntpLinks";
        this.ntpLinks.Size = new System.Drawing.Size(377, 245);
        this.ntpLinks.TabIndex = 3;
        this.ntpLinks.Text = "Links";
        // 
        // chkAllLinks
        // 
        this.chkAllLinks.ButtonProperties.BorderOffset = 2;
        this.chkAllLinks.Location = new System.Drawing.Point(4, 223);
        this.chkAllLinks.Name = "chkAllLinks";
        this.chkAllLinks.Size = new System.Drawing.Size(169, 17);
        this.chkAllLinks.TabIndex = 7;
        this.chkAllLinks.Text = "All links";
        // 
        // lstLinks
        // 
        this.lstLinks.CheckBoxDataMember = "";
        this.lstLinks.IntegralHeight = false;
        this.lstLinks.Location = new System.Drawing.Point(6, 6);
        this.lstLinks.Name = "lstLinks";
        this.lstLinks.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
        this.lstLinks.Size = new System.Drawing.Size(365, 208);
        this.lstLinks.TabIndex = 3;
        // 
        // ntpSubcatch
        // 
        this.ntpSubcatch.Controls.Add(this.lstSub);
        this.ntpSubcatch.Controls.Add(this.chkAllSub);
        this.ntpSubcatch.Location = new System.Drawing.Point(4, 29);
        this.ntpSubcatch.Name = "ntpSubcatch";
        this.ntpSubcatch.Size = new System.Drawing.Size(377, 245);
        this.ntpSubcatch.TabIndex = 1;
        this.ntpSubcatch.Text = "Subcatchments";
        // 
        // lstSub
        // 
        this.lstSub.CheckBoxDataMember = "";
        this.lstSub.IntegralHeight = false;
        this.lstSub.Location = new System.Drawing.Point(6, 6);
        this.lstSub.Name = "lstSub";
        this.lstSub.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
        this.lstSub.Size = new System.Drawing.Size(365, 208);
        this.lstSub.TabIndex = 7;
        // 
        // chkAllSub
        // 
        this.chkAllSub.ButtonProperties.BorderOffset = 2;
        this.chkAllSub.Location = new System.Drawing.Point(4, 223);
        this.chkAllSub.Name = "chkAllSub";
        this.chkAllSub.Size = new System.Drawing.Size(169, 17);
        this.chkAllSub.TabIndex = 1;
        this.chkAllSub.Text = "All subcatchments";
        // 
        // cmbThreads
        // 
        this.cmbThreads.DefaultText = null;
        this.cmbThreads.ListProperties.CheckBoxDataMember = "";
        this.cmbThreads.ListProperties.DataSource = null;
        this.cmbThreads.ListProperties.DisplayMember = "";
        this.cmbThreads.Location = new System.Drawing.Point(278, 312);
        this.cmbThreads.Name = "cmbThreads";
        this.cmbThreads.SetDropDownOffset(0);
        this.cmbThreads.Size = new System.Drawing.Size(64, 21);
        this.cmbThreads.TabIndex = 13;
        this.cmbThreads.Text = "0";
        // 
        // lblThreads
        // 
        this.lblThreads.AutoSize = true;
        this.lblThreads.Location = new System.Drawing.Point(21, 314);
        this.lblThreads.Name = "lblThreads";
        this.lblThreads.Size = new System.Drawing.Size(200, 13);
        this.lblThreads.TabIndex = 70;
        this.lblThreads.Text = "Time Step For Conduit Lengthening (sec)";
        // 
        // lblMinStepUnits
        // 
        this.lblMinStepUnits.AutoSize = true;
        this.lblMinStepUnits.Location = new System.Drawing.Point(348, 172);
        this.lblMinStepUnits.Name = "lblMinStepUnits";
        this.lblMinStepUnits.Size = new System.Drawing.Size(15, 13);
        this.lblMinStepUnits.TabIndex = 68;
        this.lblMinStepUnits.Text = "%";
        // 
        // lblMinStep
        // 
        this.lblMinStep.AutoSize = true;
        this.lblMinStep.Location = new System.Drawing.Point(21, 172);
        this.lblMinStep.Name = "lblMinStep";
        this.lblMinStep.Size = new System.Drawing.Size(200, 13);
        this.lblMinStep.TabIndex = 67;
        this.lblMinStep.Text = "Time Step For Conduit Lengthening (sec)";
        // 
        // txtMinStep
        // 
        this.txtMinStep.Caption = null;
        this.txtMinStep.SetPasteFilterEnabled(false);
        this.txtMinStep.Location = new System.Drawing.Point(278, 170);
        this.txtMinStep.Name = "txtMinStep";
        this.txtMinStep.Size = new System.Drawing.Size(64, 18);
        this.txtMinStep.TabIndex = 8;
        this.txtMinStep.Text = "0";
        this.txtMinStep.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // lblHeadTolUnits
        // 
        this.lblHeadTolUnits.AutoSize = true;
        this.lblHeadTolUnits.Location = new System.Drawing.Point(348, 284);
        this.lblHeadTolUnits.Name = "lblHeadTolUnits";
        this.lblHeadTolUnits.Size = new System.Drawing.Size(15, 13);
        this.lblHeadTolUnits.TabIndex = 65;
        this.lblHeadTolUnits.Text = "%";
        // 
        // lblMinSurfaceAreaUnits
        // 
        this.lblMinSurfaceAreaUnits.AutoSize = true;
        this.lblMinSurfaceAreaUnits.Location = new System.Drawing.Point(348, 228);
        this.lblMinSurfaceAreaUnits.Name = "lblMinSurfaceAreaUnits";
        this.lblMinSurfaceAreaUnits.Size = new System.Drawing.Size(15, 13);
        this.lblMinSurfaceAreaUnits.TabIndex = 64;
        this.lblMinSurfaceAreaUnits.Text = "%";
        // 
        // lblConduitLengtheningUnits
        // 
        this.lblConduitLengtheningUnits.AutoSize = true;
        this.lblConduitLengtheningUnits.Location = new System.Drawing.Point(348, 200);
        this.lblConduitLengtheningUnits.Name = "lblConduitLengtheningUnits";
        this.lblConduitLengtheningUnits.Size = new System.Drawing.Size(15, 13);
        this.lblConduitLengtheningUnits.TabIndex = 63;
        this.lblConduitLengtheningUnits.Text = "%";
        // 
        // btnDefaults
        // 
        this.btnDefaults.Location = new System.Drawing.Point(362, 359);
        this.btnDefaults.Name = "btnDefaults";
        this.btnDefaults.Size = new System.Drawing.Size(112, 23);
        this.btnDefaults.TabIndex = 14;
        this.btnDefaults.Text = "Apply defaults";
        this.btnDefaults.UseVisualStyleBackColor = false;
        // 
        // lblHeadTol
        // 
        this.lblHeadTol.AutoSize = true;
        this.lblHeadTol.Location = new System.Drawing.Point(21, 284);
        this.lblHeadTol.Name = "lblHeadTol";
        this.lblHeadTol.Size = new System.Drawing.Size(178, 13);
        this.lblHeadTol.TabIndex = 62;
        this.lblHeadTol.Text = "Head Convergence Tolerance (feet)";
        // 
        // txtHeadTol
        // 
        this.txtHeadTol.Caption = null;
        this.txtHeadTol.SetPasteFilterEnabled(false);
        this.txtHeadTol.Location = new System.Drawing.Point(278, 284);
        this.txtHeadTol.Name = "txtHeadTol";
        this.txtHeadTol.Size = new System.Drawing.Size(64, 18);
        this.txtHeadTol.TabIndex = 12;
        this.txtHeadTol.Text = "0";
        this.txtHeadTol.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // lblMaxTrials
        // 
        this.lblMaxTrials.AutoSize = true;
        this.lblMaxTrials.Location = new System.Drawing.Point(21, 256);
        this.lblMaxTrials.Name = "lblMaxTrials";
        this.lblMaxTrials.Size = new System.Drawing.Size(148, 13);
        this.lblMaxTrials.TabIndex = 60;
        this.lblMaxTrials.Text = "Maximum Trials per Time Step";
        // 
        // numMaxTrials
        // 
        this.numMaxTrials.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.numMaxTrials.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.numMaxTrials.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.numMaxTrials.Location = new System.Drawing.Point(278, 254);
        this.numMaxTrials.Name = "numMaxTrials";
        this.numMaxTrials.Size = new System.Drawing.Size(64, 20);
        this.numMaxTrials.TabIndex = 11;
        this.numMaxTrials.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // lblMinSurfaceArea
        // 
        this.lblMinSurfaceArea.AutoSize = true;
        this.lblMinSurfaceArea.Location = new System.Drawing.Point(21, 228);
        this.lblMinSurfaceArea.Name = "lblMinSurfaceArea";
        this.lblMinSurfaceArea.Size = new System.Drawing.Size(206, 13);
        this.lblMinSurfaceArea.TabIndex = 37;
        this.lblMinSurfaceArea.Text = "Minimum Nodal Surface Area (square feet)";
        // 
        // txtSurfaceArea
        // 
        this.txtSurfaceArea.Caption = null;
        this.txtSurfaceArea.SetPasteFilterEnabled(false);
        this.txtSurfaceArea.Location = new System.Drawing.Point(278, 226);
        this.txtSurfaceArea.Name = "txtSurfaceArea";
        this.txtSurfaceArea.Size = new System.Drawing.Size(64, 18);
        this.txtSurfaceArea.TabIndex = 10;
        this.txtSurfaceArea.Text = "0";
        this.txtSurfaceArea.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // lblConduitLengthening
        // 
        this.lblConduitLengthening.AutoSize = true;
        this.lblConduitLengthening.Location = new System.Drawing.Point(21, 200);
        this.lblConduitLengthening.Name = "lblConduitLengthening";
        this.lblConduitLengthening.Size = new System.Drawing.Size(200, 13);
        this.lblConduitLengthening.TabIndex = 37;
        this.lblConduitLengthening.Text = "Time Step For Conduit Lengthening (sec)";
        // 
        // txtTimeStep
        // 
        this.txtTimeStep.Caption = null;
        this.txtTimeStep.SetPasteFilterEnabled(false);
        this.txtTimeStep.Location = new System.Drawing.Point(278, 198);
        this.txtTimeStep.Name = "txtTimeStep";
        this.txtTimeStep.Size = new System.Drawing.Size(64, 18);
        this.txtTimeStep.TabIndex = 9;
        this.txtTimeStep.Text = "0";
        this.txtTimeStep.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // lblAdjustedPercent
        // 
        this.lblAdjustedPercent.AutoSize = true;
        this.lblAdjustedPercent.Location = new System.Drawing.Point(348, 143);
        this.lblAdjustedPercent.Name = "lblAdjustedPercent";
        this.lblAdjustedPercent.Size = new System.Drawing.Size(15, 13);
        this.lblAdjustedPercent.TabIndex = 58;
        this.lblAdjustedPercent.Text = "%";
        // 
        // numFactor
        // 
        this.numFactor.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.numFactor.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.numFactor.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.numFactor.Location = new System.Drawing.Point(278, 140);
        this.numFactor.Name = "numFactor";
        this.numFactor.Size = new System.Drawing.Size(64, 20);
        this.numFactor.TabIndex = 7;
        this.numFactor.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // chkUseTimeStep
        // 
        this.chkUseTimeStep.ButtonProperties.BorderOffset = 2;
        this.chkUseTimeStep.Location = new System.Drawing.Point(23, 140);
        this.chkUseTimeStep.Name = "chkUseTimeStep";
        this.chkUseTimeStep.Size = new System.Drawing.Size(193, 17);
        this.chkUseTimeStep.TabIndex = 6;
        this.chkUseTimeStep.Text = "Use Variable Time Steps ";
        this.chkUseTimeStep.CheckedChanged += new System.EventHandler(this.chkUseTimeStep_CheckedChanged);
        // 
        // lblLatFlowUnits
        // 
        this.lblLatFlowUnits.AutoSize = true;
        this.lblLatFlowUnits.Location = new System.Drawing.Point(410, 329);
        this.lblLatFlowUnits.Name = "lblLatFlowUnits";
        this.lblLatFlowUnits.Size = new System.Drawing.Size(15, 13);
        this.lblLatFlowUnits.TabIndex = 31;
        this.lblLatFlowUnits.Text = "%";
        // 
        // lblSysFlowUnits
        // 
        this.lblSysFlowUnits.AutoSize = true;
        this.lblSysFlowUnits.Location = new System.Drawing.Point(410, 295);
        this.lblSysFlowUnits.Name = "lblSysFlowUnits";
        this.lblSysFlowUnits.Size = new System.Drawing.Size(15, 13);
        this.lblSysFlowUnits.TabIndex = 30;
        this.lblSysFlowUnits.Text = "%";
        // 
        // numLatFlowTol
        // 
        this.numLatFlowTol.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.numLatFlowTol.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.numLatFlowTol.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.numLatFlowTol.Location = new System.Drawing.Point(340, 327);
        this.numLatFlowTol.Name = "numLatFlowTol";
        this.numLatFlowTol.Size = new System.Drawing.Size(64, 20);
        this.numLatFlowTol.TabIndex = 13;
        this.numLatFlowTol.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // lblLatFlowTol
        // 
        this.lblLatFlowTol.Location = new System.Drawing.Point(148, 329);
        this.lblLatFlowTol.Name = "lblLatFlowTol";
        this.lblLatFlowTol.Size = new System.Drawing.Size(186, 13);
        this.lblLatFlowTol.TabIndex = 24;
        this.lblLatFlowTol.Text = "Lateral Flow Tolerance";
        this.lblLatFlowTol.TextAlign = System.Drawing.ContentAlignment.TopRight;
        // 
        // timWet
        // 
        this.timWet.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.timWet.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.timWet.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timWet.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.timWet.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.timWet.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.timWet.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
        this.timWet.CustomFormat = "H:mm:ss";
        this.timWet.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timWet.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timWet.Location = new System.Drawing.Point(289, 140);
        this.timWet.Name = "timWet";
        this.timWet.ShowUpDown = true;
        this.timWet.Size = new System.Drawing.Size(80, 21);
        this.timWet.TabIndex = 7;
        // 
        // numSysFlowTol
        // 
        this.numSysFlowTol.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.numSysFlowTol.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.numSysFlowTol.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.numSysFlowTol.Location = new System.Drawing.Point(340, 293);
        this.numSysFlowTol.Name = "numSysFlowTol";
        this.numSysFlowTol.Size = new System.Drawing.Size(64, 20);
        this.numSysFlowTol.TabIndex = 12;
        this.numSysFlowTol.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // timDry
        // 
        this.timDry.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.timDry.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.timDry.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timDry.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.timDry.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.timDry.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.timDry.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.timDry.CustomFormat = "H:mm:ss";
        this.timDry.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timDry.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timDry.Location = new System.Drawing.Point(289, 100);
        this.timDry.Name = "timDry";
        this.timDry.ShowUpDown = true;
        this.timDry.Size = new System.Drawing.Size(80, 21);
        this.timDry.TabIndex = 5;
        // 
        // lblSysFlowTol
        // 
        this.lblSysFlowTol.Location = new System.Drawing.Point(148, 295);
        this.lblSysFlowTol.Name = "lblSysFlowTol";
        this.lblSysFlowTol.Size = new System.Drawing.Size(186, 13);
        this.lblSysFlowTol.TabIndex = 22;
        this.lblSysFlowTol.Text = "System Flow Tolerance";
        this.lblSysFlowTol.TextAlign = System.Drawing.ContentAlignment.TopRight;
        // 
        // timReport
        // 
        this.timReport.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.timReport.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.timReport.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timReport.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.timReport.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.timReport.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.timReport.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.timReport.CustomFormat = "H:mm:ss";
        this.timReport.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timReport.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timReport.Location = new System.Drawing.Point(289, 60);
        this.timReport.Name = "timReport";
        this.timReport.ShowUpDown = true;
        this.timReport.Size = new System.Drawing.Size(80, 21);
        this.timReport.TabIndex = 3;
        // 
        // chkSkipSteady
        // 
        this.chkSkipSteady.ButtonProperties.BorderOffset = 2;
        this.chkSkipSteady.Location = new System.Drawing.Point(186, 263);
        this.chkSkipSteady.Name = "chkSkipSteady";
        this.chkSkipSteady.Size = new System.Drawing.Size(168, 17);
        this.chkSkipSteady.TabIndex = 11;
        this.chkSkipSteady.Text = "Skip steady periods";
        // 
        // numReportDays
        // 
        this.numReportDays.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.numReportDays.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.numReportDays.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.numReportDays.Location = new System.Drawing.Point(188, 60);
        this.numReportDays.Name = "numReportDays";
        this.numReportDays.Size = new System.Drawing.Size(79, 20);
        this.numReportDays.TabIndex = 2;
        this.numReportDays.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // numDryDays
        // 
        this.numDryDays.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.numDryDays.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.numDryDays.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.numDryDays.Location = new System.Drawing.Point(188, 100);
        this.numDryDays.Name = "numDryDays";
        this.numDryDays.Size = new System.Drawing.Size(79, 20);
        this.numDryDays.TabIndex = 4;
        this.numDryDays.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // numWetDays
        // 
        this.numWetDays.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.numWetDays.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.numWetDays.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.numWetDays.Location = new System.Drawing.Point(188, 140);
        this.numWetDays.Name = "numWetDays";
        this.numWetDays.Size = new System.Drawing.Size(79, 20);
        this.numWetDays.TabIndex = 6;
        this.numWetDays.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // txtRouting
        // 
        this.txtRouting.Caption = null;
        this.txtRouting.SetPasteFilterEnabled(false);
        this.txtRouting.Location = new System.Drawing.Point(188, 220);
        this.txtRouting.Name = "txtRouting";
        this.txtRouting.Size = new System.Drawing.Size(79, 18);
        this.txtRouting.TabIndex = 9;
        this.txtRouting.Text = "0";
        this.txtRouting.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // lblSeconds
        // 
        this.lblSeconds.AutoSize = true;
        this.lblSeconds.Location = new System.Drawing.Point(286, 222);
        this.lblSeconds.Name = "lblSeconds";
        this.lblSeconds.Size = new System.Drawing.Size(49, 13);
        this.lblSeconds.TabIndex = 29;
        this.lblSeconds.Text = "Seconds";
        // 
        // lblRouting
        // 
        this.lblRouting.AutoSize = true;
        this.lblRouting.Location = new System.Drawing.Point(21, 222);
        this.lblRouting.Name = "lblRouting";
        this.lblRouting.Size = new System.Drawing.Size(44, 13);
        this.lblRouting.TabIndex = 21;
        this.lblRouting.Text = "Routing";
        // 
        // lblWWRunoff
        // 
        this.lblWWRunoff.AutoSize = true;
        this.lblWWRunoff.Location = new System.Drawing.Point(21, 140);
        this.lblWWRunoff.Name = "lblWWRunoff";
        this.lblWWRunoff.Size = new System.Drawing.Size(42, 13);
        this.lblWWRunoff.TabIndex = 20;
        this.lblWWRunoff.Text = "Runoff:";
        // 
        // lblDWRunoff
        // 
        this.lblDWRunoff.AutoSize = true;
        this.lblDWRunoff.Location = new System.Drawing.Point(21, 100);
        this.lblDWRunoff.Name = "lblDWRunoff";
        this.lblDWRunoff.Size = new System.Drawing.Size(42, 13);
        this.lblDWRunoff.TabIndex = 19;
        this.lblDWRunoff.Text = "Runoff:";
        // 
        // label12
        // 
        this.label12.AutoSize = true;
        this.label12.Location = new System.Drawing.Point(286, 33);
        this.label12.Name = "label12";
        this.label12.Size = new System.Drawing.Size(69, 13);
        this.label12.TabIndex = 18;
        this.label12.Text = "Time (H:M:S)";
        // 
        // label13
        // 
        this.label13.AutoSize = true;
        this.label13.Location = new System.Drawing.Point(185, 33);
        this.label13.Name = "label13";
        this.label13.Size = new System.Drawing.Size(31, 13);
        this.label13.TabIndex = 17;
        this.label13.Text = "Days";
        // 
        // lblReporting
        // 
        this.lblReporting.AutoSize = true;
        this.lblReporting.Location = new System.Drawing.Point(21, 60);
        this.lblReporting.Name = "lblReporting";
        this.lblReporting.Size = new System.Drawing.Size(53, 13);
        this.lblReporting.TabIndex = 16;
        this.lblReporting.Text = "Reporting";
        // 
        // btnDeleteFile
        // 
        this.btnDeleteFile.Location = new System.Drawing.Point(282, 327);
        this.btnDeleteFile.Name = "btnDeleteFile";
        this.btnDeleteFile.Size = new System.Drawing.Size(75, 23);
        this.btnDeleteFile.TabIndex = 5;
        this.btnDeleteFile.Text = "Delete";
        this.btnDeleteFile.Click += new System.EventHandler(this.btnDeleteFile_Click);
        // 
        // btnEditFile
        // 
        this.btnEditFile.Location = new System.Drawing.Point(201, 327);
        this.btnEditFile.Name = "btnEditFile";
        this.btnEditFile.Size = new System.Drawing.Size(75, 23);
        this.btnEditFile.TabIndex = 4;
        this.btnEditFile.Text = "Edit...";
        this.btnEditFile.Click += new System.EventHandler(this.btnEditFile_Click);
        // 
        // btnAddFile
        // 
        this.btnAddFile.Location = new System.Drawing.Point(120, 327);
        this.btnAddFile.Name = "btnAddFile";
        this.btnAddFile.Size = new System.Drawing.Size(75, 23);
        this.btnAddFile.TabIndex = 3;
        this.btnAddFile.Text = "Add...";
        this.btnAddFile.Click += new System.EventHandler(this.btnAddFile_Click);
        // 
        // lstFiles
        // 
        this.lstFiles.CheckBoxDataMember = "";
        this.lstFiles.IntegralHeight = false;
        this.lstFiles.Location = new System.Drawing.Point(2, 28);
        this.lstFiles.Name = "lstFiles";
        this.lstFiles.Size = new System.Drawing.Size(472, 288);
        this.lstFiles.TabIndex = 2;
        // 
        // label24
        // 
        this.label24.AutoSize = true;
        this.label24.Location = new System.Drawing.Point(3, 12);
        this.label24.Name = "label24";
        this.label24.Size = new System.Drawing.Size(180, 13);
        this.label24.TabIndex = 36;
        this.label24.Text = "Specify interface files to use or save:";
        // 
        // chkSync
        // 
        this.chkSync.ButtonProperties.BorderOffset = 2;
        this.chkSync.Checked = true;
        this.chkSync.CheckState = System.Windows.Forms.CheckState.Checked;
        this.chkSync.Location = new System.Drawing.Point(385, 72);
        this.chkSync.Name = "chkSync";
        this.chkSync.Size = new System.Drawing.Size(82, 20);
        this.chkSync.TabIndex = 4;
        this.chkSync.Text = "Sync";
        // 
        // txtDuration
        // 
        this.txtDuration.Caption = null;
        this.txtDuration.SetPasteFilterEnabled(false);
        this.txtDuration.Location = new System.Drawing.Point(385, 144);
        this.txtDuration.Name = "txtDuration";
        this.txtDuration.Size = new System.Drawing.Size(59, 18);
        this.txtDuration.TabIndex = 9;
        this.txtDuration.Text = "0";
        this.txtDuration.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtDuration.TextChanged += new System.EventHandler(this.txtDuration_TextChanged);
        // 
        // lblDuration
        // 
        this.lblDuration.AutoSize = true;
        this.lblDuration.Location = new System.Drawing.Point(382, 124);
        this.lblDuration.Name = "lblDuration";
        this.lblDuration.Size = new System.Drawing.Size(62, 13);
        this.lblDuration.TabIndex = 52;
        this.lblDuration.Text = "Duration (h)";
        // 
        // datEndAnalysis
        // 
        this.datEndAnalysis.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.datEndAnalysis.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.datEndAnalysis.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datEndAnalysis.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.datEndAnalysis.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.datEndAnalysis.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.datEndAnalysis.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.datEndAnalysis.CustomFormat = "MM/dd/yyyy";
        this.datEndAnalysis.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datEndAnalysis.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.datEndAnalysis.Location = new System.Drawing.Point(189, 142);
        this.datEndAnalysis.Name = "datEndAnalysis";
        this.datEndAnalysis.Size = new System.Drawing.Size(102, 21);
        this.datEndAnalysis.TabIndex = 7;
        this.datEndAnalysis.ValueChanged += new System.EventHandler(this.timEndAnalysis_ValueChanged);
        // 
        // datStartReport
        // 
        this.datStartReport.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.datStartReport.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.datStartReport.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datStartReport.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.datStartReport.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.datStartReport.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.datStartReport.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.datStartReport.CustomFormat = "MM/dd/yyyy";
        this.datStartReport.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datStartReport.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.datStartReport.Location = new System.Drawing.Point(189, 95);
        this.datStartReport.Name = "datStartReport";
        this.datStartReport.Size = new System.Drawing.Size(102, 21);
        this.datStartReport.TabIndex = 5;
        // 
        // datStartAnalysis
        // 
        this.datStartAnalysis.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.datStartAnalysis.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.datStartAnalysis.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datStartAnalysis.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.datStartAnalysis.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.datStartAnalysis.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.datStartAnalysis.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.datStartAnalysis.CustomFormat = "MM/dd/yyyy";
        this.datStartAnalysis.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datStartAnalysis.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.datStartAnalysis.Location = new System.Drawing.Point(189, 48);
        this.datStartAnalysis.Name = "datStartAnalysis";
        this.datStartAnalysis.Size = new System.Drawing.Size(102, 21);
        this.datStartAnalysis.TabIndex = 2;
        this.datStartAnalysis.ValueChanged += new System.EventHandler(this.timStartAnalysis_ValueChanged);
        // 
        // datEndSweep
        // 
        this.datEndSweep.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.datEndSweep.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.datEndSweep.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datEndSweep.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.datEndSweep.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.datEndSweep.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.datEndSweep.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.datEndSweep.CustomFormat = "MM/dd";
        this.datEndSweep.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datEndSweep.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.datEndSweep.Location = new System.Drawing.Point(189, 232);
        this.datEndSweep.Name = "datEndSweep";
        this.datEndSweep.ShowUpDown = true;
        this.datEndSweep.Size = new System.Drawing.Size(60, 21);
        this.datEndSweep.TabIndex = 11;
        // 
        // datStartSweep
        // 
        this.datStartSweep.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.datStartSweep.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.datStartSweep.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datStartSweep.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.datStartSweep.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.datStartSweep.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.datStartSweep.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.datStartSweep.CustomFormat = "MM/dd";
        this.datStartSweep.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.datStartSweep.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.datStartSweep.Location = new System.Drawing.Point(189, 189);
        this.datStartSweep.Name = "datStartSweep";
        this.datStartSweep.ShowUpDown = true;
        this.datStartSweep.Size = new System.Drawing.Size(60, 21);
        this.datStartSweep.TabIndex = 10;
        // 
        // timEndAnalysis
        // 
        this.timEndAnalysis.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.timEndAnalysis.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timEndAnalysis.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.timEndAnalysis.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.timEndAnalysis.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.timEndAnalysis.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.timEndAnalysis.CustomFormat = "H:mm:ss";
        this.timEndAnalysis.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timEndAnalysis.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timEndAnalysis.Location = new System.Drawing.Point(297, 142);
        this.timEndAnalysis.Name = "timEndAnalysis";
        this.timEndAnalysis.ShowUpDown = true;
        this.timEndAnalysis.Size = new System.Drawing.Size(80, 21);
        this.timEndAnalysis.TabIndex = 8;
        this.timEndAnalysis.ValueChanged += new System.EventHandler(this.timEndAnalysis_ValueChanged);
        // 
        // timStartReport
        // 
        this.timStartReport.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.timStartReport.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.timStartReport.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timStartReport.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.timStartReport.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.timStartReport.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.timStartReport.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.timStartReport.CustomFormat = "H:mm:ss";
        this.timStartReport.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timStartReport.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timStartReport.Location = new System.Drawing.Point(297, 95);
        this.timStartReport.Name = "timStartReport";
        this.timStartReport.ShowUpDown = true;
        this.timStartReport.Size = new System.Drawing.Size(80, 21);
        this.timStartReport.TabIndex = 6;
        // 
        // timStartAnalysis
        // 
        this.timStartAnalysis.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.timStartAnalysis.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.timStartAnalysis.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timStartAnalysis.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.timStartAnalysis.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.timStartAnalysis.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.timStartAnalysis.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(127)))), ((int)(((byte)(127)))));
        this.timStartAnalysis.CustomFormat = "H:mm:ss";
        this.timStartAnalysis.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timStartAnalysis.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timStartAnalysis.Location = new System.Drawing.Point(297, 48);
        this.timStartAnalysis.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
        this.timStartAnalysis.Name = "timStartAnalysis";
        this.timStartAnalysis.ShowUpDown = true;
        this.timStartAnalysis.Size = new System.Drawing.Size(80, 21);
        this.timStartAnalysis.TabIndex = 3;
        this.timStartAnalysis.ValueChanged += new System.EventHandler(this.timStartAnalysis_ValueChanged);
        // 
        // cmbTimeSeries
        // 
        this.cmbTimeSeries.IsHighlighted(false);
        this.cmbTimeSeries.HighlightColor(System.Drawing.Color.White);
        this.cmbTimeSeries.Caption(null);
        this.cmbTimeSeries.PopupWidth(179);
        this.cmbTimeSeries.IsActive(true);
        this.cmbTimeSeries.Location = new System.Drawing.Point(189, 325);
        this.cmbTimeSeries.Name = "cmbTimeSeries";
        this.cmbTimeSeries.Size = new System.Drawing.Size(179, 22);
        this.cmbTimeSeries.TabIndex = 13;
        this.cmbTimeSeries.SelectedIndexChanged(new System.EventHandler(this.OnTimeSeriesSelected));
        // 
        // lblTimeSeries
        // 
        this.lblTimeSeries.AutoSize = true;
        this.lblTimeSeries.Location = new System.Drawing.Point(21, 322);
        this.lblTimeSeries.Name = "lblTimeSeries";
        this.lblTimeSeries.Size = new System.Drawing.Size(104, 26);
        this.lblTimeSeries.TabIndex = 34;
        this.lblTimeSeries.Text = "Set simulation period\r\nfrom time series";
        // 
        // txtDryDays
        // 
        this.txtDryDays.Caption = null;
        this.txtDryDays.SetPasteFilterEnabled(false);
        this.txtDryDays.Location = new System.Drawing.Point(189, 283);
        this.txtDryDays.Name = "txtDryDays";
        this.txtDryDays.Size = new System.Drawing.Size(59, 18);
        this.txtDryDays.TabIndex = 12;
        this.txtDryDays.Text = "0";
        this.txtDryDays.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.Location = new System.Drawing.Point(21, 283);
        this.label8.Name = "label8";
        this.label8.Size = new System.Drawing.Size(104, 13);
        this.label8.TabIndex = 7;
        this.label8.Text = "Antecedent dry days";
        // 
        // label7
        // 
        this.label7.AutoSize = true;
        this.label7.Location = new System.Drawing.Point(21, 236);
        this.label7.Name = "label7";
        this.label7.Size = new System.Drawing.Size(89, 13);
        this.label7.TabIndex = 6;
        this.label7.Text = "End sweeping on";
        // 
        // label6
        // 
        this.label6.AutoSize = true;
        this.label6.Location = new System.Drawing.Point(21, 189);
        this.label6.Name = "label6";
        this.label6.Size = new System.Drawing.Size(92, 13);
        this.label6.TabIndex = 5;
        this.label6.Text = "Start sweeping on";
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new System.Drawing.Point(21, 142);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(81, 13);
        this.label5.TabIndex = 4;
        this.label5.Text = "End analysis on";
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(21, 95);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(88, 13);
        this.label4.TabIndex = 3;
        this.label4.Text = "Start reporting on";
        // 
        // lblTime
        // 
        this.lblTime.AutoSize = true;
        this.lblTime.Location = new System.Drawing.Point(294, 26);
        this.lblTime.Name = "lblTime";
        this.lblTime.Size = new System.Drawing.Size(69, 13);
        this.lblTime.TabIndex = 2;
        this.lblTime.Text = "Time (H:M:S)";
        // 
        // lblDate
        // 
        this.lblDate.AutoSize = true;
        this.lblDate.Location = new System.Drawing.Point(186, 26);
        this.lblDate.Name = "lblDate";
        this.lblDate.Size = new System.Drawing.Size(73, 13);
        this.lblDate.TabIndex = 1;
        this.lblDate.Text = "Date (M/D/Y)";
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(21, 48);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(84, 13);
        this.label1.TabIndex = 0;
        this.label1.Text = "Start analysis on";
        // 
        // pnlResidenceTimeNodes
        // 
        this.pnlResidenceTimeNodes.Controls.Add(this.lblResidenceTime);
        this.pnlResidenceTimeNodes.Controls.Add(this.lstResidenceTimeNodes);
        this.pnlResidenceTimeNodes.Controls.Add(this.btnEditResidenceTimeNodes);
        this.pnlResidenceTimeNodes.Controls.Add(this.btnAddResidenceTimeNode);
        this.pnlResidenceTimeNodes.Controls.Add(this.btnClearResidenceTimeNodes);
        this.pnlResidenceTimeNodes.Controls.Add(this.btnRemoveResidenceTimeNodes);
        this.pnlResidenceTimeNodes.Location = new System.Drawing.Point(644, 678);
        this.pnlResidenceTimeNodes.Name = "pnlResidenceTimeNodes";
        this.pnlResidenceTimeNodes.Size = new System.Drawing.Size(488, 388);
        this.pnlResidenceTimeNodes.TabIndex = 3;
        // 
        // lblResidenceTime
        // 
        this.lblResidenceTime.AutoSize = true;
        this.lblResidenceTime.Location = new System.Drawing.Point(14, 6);
        this.lblResidenceTime.Name = "lblResidenceTime";
        this.lblResidenceTime.Size = new System.Drawing.Size(57, 13);
        this.lblResidenceTime.TabIndex = 43;
        this.lblResidenceTime.Text = "Flow units:";
        this.lblResidenceTime.TextAlign = System.Drawing.ContentAlignment.TopRight;
        // 
        // lstResidenceTimeNodes
        // 
        this.lstResidenceTimeNodes.CheckBoxDataMember = "";
        this.lstResidenceTimeNodes.IntegralHeight = false;
        this.lstResidenceTimeNodes.Location = new System.Drawing.Point(17, 22);
        this.lstResidenceTimeNodes.Name = "lstResidenceTimeNodes";
        this.lstResidenceTimeNodes.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
        this.lstResidenceTimeNodes.Size = new System.Drawing.Size(352, 334);
        this.lstResidenceTimeNodes.TabIndex = 4;
        // 
        // btnEditResidenceTimeNodes
        // 
        this.btnEditResidenceTimeNodes.Location = new System.Drawing.Point(381, 51);
        this.btnEditResidenceTimeNodes.Name = "btnEditResidenceTimeNodes";
        this.btnEditResidenceTimeNodes.Size = new System.Drawing.Size(75, 23);
        this.btnEditResidenceTimeNodes.TabIndex = 6;
        this.btnEditResidenceTimeNodes.Text = "Edit";
        this.btnEditResidenceTimeNodes.UseVisualStyleBackColor = false;
        // 
        // btnAddResidenceTimeNode
        // 
        this.btnAddResidenceTimeNode.Location = new System.Drawing.Point(381, 22);
        this.btnAddResidenceTimeNode.Name = "btnAddResidenceTimeNode";
        this.btnAddResidenceTimeNode.Size = new System.Drawing.Size(75, 23);
        this.btnAddResidenceTimeNode.TabIndex = 5;
        this.btnAddResidenceTimeNode.Text = "Add";
        this.btnAddResidenceTimeNode.UseVisualStyleBackColor = false;
        // 
        // btnClearResidenceTimeNodes
        // 
        this.btnClearResidenceTimeNodes.Location = new System.Drawing.Point(381, 109);
        this.btnClearResidenceTimeNodes.Name = "btnClearResidenceTimeNodes";
        this.btnClearResidenceTimeNodes.Size = new System.Drawing.Size(75, 23);
        this.btnClearResidenceTimeNodes.TabIndex = 8;
        this.btnClearResidenceTimeNodes.Text = "Clear";
        this.btnClearResidenceTimeNodes.UseVisualStyleBackColor = false;
        // 
        // btnRemoveResidenceTimeNodes
        // 
        this.btnRemoveResidenceTimeNodes.Location = new System.Drawing.Point(381, 80);
        this.btnRemoveResidenceTimeNodes.Name = "btnRemoveResidenceTimeNodes";
        this.btnRemoveResidenceTimeNodes.Size = new System.Drawing.Size(75, 23);
        this.btnRemoveResidenceTimeNodes.TabIndex = 7;
        this.btnRemoveResidenceTimeNodes.Text = "Remove";
        this.btnRemoveResidenceTimeNodes.UseVisualStyleBackColor = false;
        // 
        // lstItems
        // 
        this.lstItems.CheckBoxDataMember = "";
        this.lstItems.IntegralHeight = false;
        this.lstItems.Location = new System.Drawing.Point(12, 16);
        this.lstItems.Name = "lstItems";
        this.lstItems.Size = new System.Drawing.Size(128, 373);
        this.lstItems.TabIndex = 1;
        // 
        // pnlGeneral
        // 
        this.pnlGeneral.Controls.Add(this.grpProcessModels);
        this.pnlGeneral.Controls.Add(this.grpRoutingMethod);
        this.pnlGeneral.Controls.Add(this.grpMisc);
        this.pnlGeneral.Controls.Add(this.grpInfil);
        this.pnlGeneral.Location = new System.Drawing.Point(150, 7);
        this.pnlGeneral.Name = "pnlGeneral";
        this.pnlGeneral.Size = new System.Drawing.Size(488, 388);
        this.pnlGeneral.TabIndex = 2;
        // 
        // pnlDates
        // 
        this.pnlDates.Controls.Add(this.chkSync);
        this.pnlDates.Controls.Add(this.label1);
        this.pnlDates.Controls.Add(this.txtDuration);
        this.pnlDates.Controls.Add(this.lblDate);
        this.pnlDates.Controls.Add(this.lblDuration);
        this.pnlDates.Controls.Add(this.lblTime);
        this.pnlDates.Controls.Add(this.datEndAnalysis);
        this.pnlDates.Controls.Add(this.label4);
        this.pnlDates.Controls.Add(this.datStartReport);
        this.pnlDates.Controls.Add(this.label5);
        this.pnlDates.Controls.Add(this.datStartAnalysis);
        this.pnlDates.Controls.Add(this.label6);
        this.pnlDates.Controls.Add(this.datEndSweep);
        this.pnlDates.Controls.Add(this.label7);
        this.pnlDates.Controls.Add(this.datStartSweep);
        this.pnlDates.Controls.Add(this.label8);
        this.pnlDates.Controls.Add(this.timEndAnalysis);
        this.pnlDates.Controls.Add(this.txtDryDays);
        this.pnlDates.Controls.Add(this.timStartReport);
        this.pnlDates.Controls.Add(this.lblTimeSeries);
        this.pnlDates.Controls.Add(this.timStartAnalysis);
        this.pnlDates.Controls.Add(this.cmbTimeSeries);
        this.pnlDates.Location = new System.Drawing.Point(658, 789);
        this.pnlDates.Name = "pnlDates";
        this.pnlDates.Size = new System.Drawing.Size(488, 388);
        this.pnlDates.TabIndex = 2;
        // 
        // pnlReport
        // 
        this.pnlReport.Controls.Add(this.chkReportAverage);
        this.pnlReport.Controls.Add(this.btnEdit);
        this.pnlReport.Controls.Add(this.label27);
        this.pnlReport.Controls.Add(this.ntcReporting);
        this.pnlReport.Controls.Add(this.chkReportInput);
        this.pnlReport.Controls.Add(this.btnClear);
        this.pnlReport.Controls.Add(this.btnAdd);
        this.pnlReport.Controls.Add(this.chkRptControl);
        this.pnlReport.Controls.Add(this.btnRemove);
        this.pnlReport.Location = new System.Drawing.Point(858, 8);
        this.pnlReport.Name = "pnlReport";
        this.pnlReport.Size = new System.Drawing.Size(488, 388);
        this.pnlReport.TabIndex = 2;
        // 
        // chkReportAverage
        // 
        this.chkReportAverage.AutoSize = true;
        this.chkReportAverage.ButtonProperties.BorderOffset = 2;
        this.chkReportAverage.Location = new System.Drawing.Point(10, 364);
        this.chkReportAverage.Name = "chkReportAverage";
        this.chkReportAverage.Size = new System.Drawing.Size(69, 17);
        this.chkReportAverage.TabIndex = 18;
        this.chkReportAverage.Text = "All nodes";
        // 
        // pnlDynamicWave
        // 
        this.pnlDynamicWave.Controls.Add(this.lblTotalThreads);
        this.pnlDynamicWave.Controls.Add(this.cmbInertialTerms);
        this.pnlDynamicWave.Controls.Add(this.lblInertialTerms);
        this.pnlDynamicWave.Controls.Add(this.cmbNormalFlow);
        this.pnlDynamicWave.Controls.Add(this.lblNormalFlow);
        this.pnlDynamicWave.Controls.Add(this.cmbForceMainEq);
        this.pnlDynamicWave.Controls.Add(this.lblForceMainEq);
        this.pnlDynamicWave.Controls.Add(this.cmbSurchargeMethod);
        this.pnlDynamicWave.Controls.Add(this.lblSurchargeMethod);
        this.pnlDynamicWave.Controls.Add(this.cmbThreads);
        this.pnlDynamicWave.Controls.Add(this.lblThreads);
        this.pnlDynamicWave.Controls.Add(this.lblMinStepUnits);
        this.pnlDynamicWave.Controls.Add(this.chkUseTimeStep);
        this.pnlDynamicWave.Controls.Add(this.lblMinStep);
        this.pnlDynamicWave.Controls.Add(this.txtMinStep);
        this.pnlDynamicWave.Controls.Add(this.numFactor);
        this.pnlDynamicWave.Controls.Add(this.lblHeadTolUnits);
        this.pnlDynamicWave.Controls.Add(this.lblAdjustedPercent);
        this.pnlDynamicWave.Controls.Add(this.lblMinSurfaceAreaUnits);
        this.pnlDynamicWave.Controls.Add(this.txtTimeStep);
        this.pnlDynamicWave.Controls.Add(this.lblConduitLengtheningUnits);
        this.pnlDynamicWave.Controls.Add(this.lblConduitLengthening);
        this.pnlDynamicWave.Controls.Add(this.btnDefaults);
        this.pnlDynamicWave.Controls.Add(this.txtSurfaceArea);
        this.pnlDynamicWave.Controls.Add(this.lblHeadTol);
        this.pnlDynamicWave.Controls.Add(this.lblMinSurfaceArea);
        this.pnlDynamicWave.Controls.Add(this.txtHeadTol);
        this.pnlDynamicWave.Controls.Add(this.numMaxTrials);
        this.pnlDynamicWave.Controls.Add(this.lblMaxTrials);
        this.pnlDynamicWave.Location = new System.Drawing.Point(658, 8);
        this.pnlDynamicWave.Name = "pnlDynamicWave";
        this.pnlDynamicWave.Size = new System.Drawing.Size(488, 388);
        this.pnlDynamicWave.TabIndex = 2;
        // 
        // lblTotalThreads
        // 
        this.lblTotalThreads.AutoSize = true;
        this.lblTotalThreads.Location = new System.Drawing.Point(348, 315);
        this.lblTotalThreads.Name = "lblTotalThreads";
        this.lblTotalThreads.Size = new System.Drawing.Size(200, 13);
        this.lblTotalThreads.TabIndex = 79;
        this.lblTotalThreads.Text = "Time Step For Conduit Lengthening (sec)";
        // 
        // cmbInertialTerms
        // 
        this.cmbInertialTerms.DefaultText = null;
        this.cmbInertialTerms.ListProperties.CheckBoxDataMember = "";
        this.cmbInertialTerms.ListProperties.DataSource = null;
        this.cmbInertialTerms.ListProperties.DisplayMember = "";
        this.cmbInertialTerms.Location = new System.Drawing.Point(278, 20);
        this.cmbInertialTerms.Name = "cmbInertialTerms";
        this.cmbInertialTerms.SetDropDownOffset(0);
        this.cmbInertialTerms.Size = new System.Drawing.Size(158, 21);
        this.cmbInertialTerms.TabIndex = 1;
        this.cmbInertialTerms.Text = "0";
        // 
        // lblInertialTerms
        // 
        this.lblInertialTerms.AutoSize = true;
        this.lblInertialTerms.Location = new System.Drawing.Point(21, 22);
        this.lblInertialTerms.Name = "lblInertialTerms";
        this.lblInertialTerms.Size = new System.Drawing.Size(200, 13);
        this.lblInertialTerms.TabIndex = 78;
        this.lblInertialTerms.Text = "Time Step For Conduit Lengthening (sec)";
        // 
        // cmbNormalFlow
        // 
        this.cmbNormalFlow.DefaultText = null;
        this.cmbNormalFlow.ListProperties.CheckBoxDataMember = "";
        this.cmbNormalFlow.ListProperties.DataSource = null;
        this.cmbNormalFlow.ListProperties.DisplayMember = "";
        this.cmbNormalFlow.Location = new System.Drawing.Point(278, 50);
        this.cmbNormalFlow.Name = "cmbNormalFlow";
        this.cmbNormalFlow.SetDropDownOffset(0);
        this.cmbNormalFlow.Size = new System.Drawing.Size(158, 21);
        this.cmbNormalFlow.TabIndex = 2;
        this.cmbNormalFlow.Text = "0";
        // 
        // lblNormalFlow
        // 
        this.lblNormalFlow.AutoSize = true;
        this.lblNormalFlow.Location = new System.Drawing.Point(21, 52);
        this.lblNormalFlow.Name = "lblNormalFlow";
        this.lblNormalFlow.Size = new System.Drawing.Size(200, 13);
        this.lblNormalFlow.TabIndex = 76;
        this.lblNormalFlow.Text = "Time Step For Conduit Lengthening (sec)";
        // 
        // cmbForceMainEq
        // 
        this.cmbForceMainEq.DefaultText = null;
        this.cmbForceMainEq.ListProperties.CheckBoxDataMember = "";
        this.cmbForceMainEq.ListProperties.DataSource = null;
        this.cmbForceMainEq.ListProperties.DisplayMember = "";
        this.cmbForceMainEq.Location = new System.Drawing.Point(278, 80);
        this.cmbForceMainEq.Name = "cmbForceMainEq";
        this.cmbForceMainEq.SetDropDownOffset(0);
        this.cmbForceMainEq.Size = new System.Drawing.Size(158, 21);
        this.cmbForceMainEq.TabIndex = 3;
        this.cmbForceMainEq.Text = "0";
        // 
        // lblForceMainEq
        // 
        this.lblForceMainEq.AutoSize = true;
        this.lblForceMainEq.Location = new System.Drawing.Point(21, 82);
        this.lblForceMainEq.Name = "lblForceMainEq";
        this.lblForceMainEq.Size = new System.Drawing.Size(200, 13);
        this.lblForceMainEq.TabIndex = 74;
        this.lblForceMainEq.Text = "Time Step For Conduit Lengthening (sec)";
        // 
        // cmbSurchargeMethod
        // 
        this.cmbSurchargeMethod.DefaultText = null;
        this.cmbSurchargeMethod.ListProperties.CheckBoxDataMember = "";
        this.cmbSurchargeMethod.ListProperties.DataSource = null;
        this.cmbSurchargeMethod.ListProperties.DisplayMember = "";
        this.cmbSurchargeMethod.Location = new System.Drawing.Point(278, 110);
        this.cmbSurchargeMethod.Name = "cmbSurchargeMethod";
        this.cmbSurchargeMethod.SetDropDownOffset(0);
        this.cmbSurchargeMethod.Size = new System.Drawing.Size(158, 21);
        this.cmbSurchargeMethod.TabIndex = 5;
        this.cmbSurchargeMethod.Text = "0";
        // 
        // lblSurchargeMethod
        // 
        this.lblSurchargeMethod.AutoSize = true;
        this.lblSurchargeMethod.Location = new System.Drawing.Point(21, 112);
        this.lblSurchargeMethod.Name = "lblSurchargeMethod";
        this.lblSurchargeMethod.Size = new System.Drawing.Size(200, 13);
        this.lblSurchargeMethod.TabIndex = 72;
        this.lblSurchargeMethod.Text = "Time Step For Conduit Lengthening (sec)";
        // 
        // pnlTimeStep
        // 
        this.pnlTimeStep.Controls.Add(this.timRuleStep);
        this.pnlTimeStep.Controls.Add(this.lblRuleStep);
        this.pnlTimeStep.Controls.Add(this.lblLatFlowUnits);
        this.pnlTimeStep.Controls.Add(this.lblReporting);
        this.pnlTimeStep.Controls.Add(this.lblSysFlowUnits);
        this.pnlTimeStep.Controls.Add(this.label13);
        this.pnlTimeStep.Controls.Add(this.numLatFlowTol);
        this.pnlTimeStep.Controls.Add(this.label12);
        this.pnlTimeStep.Controls.Add(this.lblLatFlowTol);
        this.pnlTimeStep.Controls.Add(this.lblDWRunoff);
        this.pnlTimeStep.Controls.Add(this.timWet);
        this.pnlTimeStep.Controls.Add(this.lblWWRunoff);
        this.pnlTimeStep.Controls.Add(this.numSysFlowTol);
        this.pnlTimeStep.Controls.Add(this.lblRouting);
        this.pnlTimeStep.Controls.Add(this.timDry);
        this.pnlTimeStep.Controls.Add(this.lblSeconds);
        this.pnlTimeStep.Controls.Add(this.lblSysFlowTol);
        this.pnlTimeStep.Controls.Add(this.txtRouting);
        this.pnlTimeStep.Controls.Add(this.timReport);
        this.pnlTimeStep.Controls.Add(this.numWetDays);
        this.pnlTimeStep.Controls.Add(this.chkSkipSteady);
        this.pnlTimeStep.Controls.Add(this.numDryDays);
        this.pnlTimeStep.Controls.Add(this.numReportDays);
        this.pnlTimeStep.Location = new System.Drawing.Point(658, 7777);
        this.pnlTimeStep.Name = "pnlTimeStep";
        this.pnlTimeStep.Size = new System.Drawing.Size(488, 388);
        this.pnlTimeStep.TabIndex = 2;
        // 
        // timRuleStep
        // 
        this.timRuleStep.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
        this.timRuleStep.Border.Style = Nevron.UI.BorderStyle3D.Flat;
        this.timRuleStep.CalendarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timRuleStep.CalendarMonthBackground = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(235)))), ((int)(((byte)(235)))));
        this.timRuleStep.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(76)))), ((int)(((byte)(76)))));
        this.timRuleStep.CalendarTitleForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
        this.timRuleStep.CalendarTrailingForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
        this.timRuleStep.CustomFormat = "H:mm:ss";
        this.timRuleStep.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.timRuleStep.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timRuleStep.Location = new System.Drawing.Point(289, 180);
        this.timRuleStep.Name = "timRuleStep";
        this.timRuleStep.ShowUpDown = true;
        this.timRuleStep.Size = new System.Drawing.Size(80, 21);
        this.timRuleStep.TabIndex = 8;
        // 
        // lblRuleStep
        // 
        this.lblRuleStep.AutoSize = true;
        this.lblRuleStep.Location = new System.Drawing.Point(21, 180);
        this.lblRuleStep.Name = "lblRuleStep";
        this.lblRuleStep.Size = new System.Drawing.Size(42, 13);
        this.lblRuleStep.TabIndex = 33;
        this.lblRuleStep.Text = "Runoff:";
        // 
        // pnlFiles
        // 
        this.pnlFiles.Controls.Add(this.btnDeleteFile);
        this.pnlFiles.Controls.Add(this.label24);
        this.pnlFiles.Controls.Add(this.btnEditFile);
        this.pnlFiles.Controls.Add(this.lstFiles);
        this.pnlFiles.Controls.Add(this.btnAddFile);
        this.pnlFiles.Location = new System.Drawing.Point(658, 788);
        this.pnlFiles.Name = "pnlFiles";
        this.pnlFiles.Size = new System.Drawing.Size(488, 388);
        this.pnlFiles.TabIndex = 2;
        // 
        // pnlEvents
        //         
        this.pnlEvents.Controls.Add(this.grpEvents);
        this.pnlEvents.Controls.Add(this.lblEventsNotes);
        this.pnlEvents.Controls.Add(this.gridEvents);
        this.pnlEvents.Location = new System.Drawing.Point(888, 788);
        this.pnlEvents.Name = "pnlEvents";
        this.pnlEvents.Size = new System.Drawing.Size(488, 388);
        this.pnlEvents.TabIndex = 2;
        // 
        // FormOptionsEditor
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(1454, 485);
        this.Controls.Add(this.pnlDynamicWave);        
        this.Controls.Add(this.pnlReport);        
        this.Controls.Add(this.pnlResidenceTimeNodes);        
        this.Controls.Add(this.pnlEvents);
        this.Controls.Add(this.pnlGeneral);    
        this.Controls.Add(this.pnlFiles);
        this.Controls.Add(this.pnlTimeStep);    
        this.Controls.Add(this.pnlDates);        
        this.Controls.Add(this.lstItems);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Name = "FormOptionsEditor";
        this.Text = "Simulation Options";
        this.grpProcessModels.ResumeLayout(false);
        this.grpRoutingMethod.ResumeLayout(false);
        this.grpMisc.ResumeLayout(false);
        this.grpMisc.PerformLayout();
        this.grpInfil.ResumeLayout(false);
        this.grpEvents.ResumeLayout(false);
        this.grpEvents.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.gridEvents)).EndInit();
        this.ntcReporting.ResumeLayout(false);
        this.ntpNodes.ResumeLayout(false);
        this.ntpNodes.PerformLayout();
        this.ntpLinks.ResumeLayout(false);
        this.ntpSubcatch.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.numMaxTrials)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numFactor)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numLatFlowTol)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numSysFlowTol)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numReportDays)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numDryDays)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numWetDays)).EndInit();
        this.pnlResidenceTimeNodes.ResumeLayout(false);
        this.pnlResidenceTimeNodes.PerformLayout();
        this.pnlGeneral.ResumeLayout(false);
        this.pnlDates.ResumeLayout(false);
        this.pnlDates.PerformLayout();
        this.pnlReport.ResumeLayout(false);
        this.pnlReport.PerformLayout();
        this.pnlDynamicWave.ResumeLayout(false);
        this.pnlDynamicWave.PerformLayout();
        this.pnlTimeStep.ResumeLayout(false);
        this.pnlTimeStep.PerformLayout();
        this.pnlFiles.ResumeLayout(false);
        this.pnlFiles.PerformLayout();
        this.pnlEvents.ResumeLayout(false);
        this.ResumeLayout(false);

    }
}
