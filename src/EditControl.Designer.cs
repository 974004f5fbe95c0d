using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public partial class EditControl : UserControl
{
    private void InitializeComponent()
    {
        lblTitle = new Label();
        lblDuration = new Label();
        pnlTimestep = new NUIPanel();
        chkSetZero = new NCheckBox();
        label6 = new Label();
        numConsolidate = new SkinnedUpDown();
        optConsolidate = new NRadioButton();
        optMakeStep = new NRadioButton();
        txtShiftDate = new MaskedTextBox();
        label4 = new Label();
        label3 = new Label();
        label2 = new Label();
        txtShift = new CaptionTextBox();
        txtTimestep = new CaptionTextBox();
        optTimestep4 = new NRadioButton();
        optTimestep3 = new NRadioButton();
        optTimestep2 = new NRadioButton();
        optTimestep1 = new NRadioButton();
        optTimestep0 = new NRadioButton();
        pnlAdd = new NUIPanel();
        cmbSum = new ItemGridControl();
        label5 = new Label();
        txtSumID = new CaptionTextBox();
        label7 = new Label();
        chkExtendSum = new NCheckBox();
        optAddSum = new NRadioButton();
        cmbAdd = new ItemGridControl();
        lblSum = new Label();
        txtAdd = new CaptionTextBox();
        optAdd0 = new NRadioButton();
        chkExtend = new NCheckBox();
        optAdd1 = new NRadioButton();
        lblAdd = new Label();
        pnlMultiply = new NUIPanel();
        cmbMultiply = new ItemGridControl();
        optMultiply1 = new NRadioButton();
        chkExtendMultiply = new NCheckBox();
        optMultiply0 = new NRadioButton();
        txtMultiply = new CaptionTextBox();
        lblMultiply = new Label();
        pnlDivide = new NUIPanel();
        cmbDivide = new ItemGridControl();
        optDivide1 = new NRadioButton();
        chkExtendDivide = new NCheckBox();
        optDivide0 = new NRadioButton();
        txtDivide = new CaptionTextBox();
        lblDivide = new Label();
        pnlSubtract = new NUIPanel();
        cmbSubtract = new ItemGridControl();
        txtSubtract = new CaptionTextBox();
        optSubtract0 = new NRadioButton();
        chkNegativeValues = new NCheckBox();
        optSubtract1 = new NRadioButton();
        label16 = new Label();
        pnlMaxMin = new NUIPanel();
        txtMin = new CaptionTextBox();
        txtMax = new CaptionTextBox();
        optMin = new NRadioButton();
        optMax = new NRadioButton();
        pnlConvert = new NUIPanel();
        optRainfallDepth = new NRadioButton();
        optRainfallPreceeding = new NRadioButton();
        optUSUnits = new NRadioButton();
        optMetric = new NRadioButton();
        optRainfallIntensities = new NRadioButton();
        optRainfallFollowing = new NRadioButton();
        pnlCrop = new NUIPanel();
        optCropInterpolate = new NRadioButton();
        optCropExisting = new NRadioButton();
        label18 = new Label();
        pnlSplit = new NUIPanel();
        pnlSplitByEvents = new Panel();
        optInterpolate = new NRadioButton();
        optCrop = new NRadioButton();
        pnlSplitByValue = new Panel();
        lblSplit = new Label();
        label21 = new Label();
        txtSplit = new CaptionTextBox();
        txtNewSplitID = new CaptionTextBox();
        lblUnits = new Label();
        optSplitByEvents = new NRadioButton();
        optSplitByValue = new NRadioButton();
        header = new NDecorator();
        picTitle = new PictureBox();
        btnEdit = new NButton();
        pnlMain = new NUIPanel();
        lstItems = new NGalleryPanel();
        pnlDuplicate = new NUIPanel();
        lblDuplicate = new Label();
        pnlStitch = new NUIPanel();
        txtStitchName = new CaptionTextBox();
        lblStitchName = new Label();
        optUseAverage = new NRadioButton();
        lblOverlap = new Label();
        pnlGaps = new Panel();
        lblGaps = new Label();
        chkGaps2Zeros = new NCheckBox();
        optUseFollowing = new NRadioButton();
        optUsePreceding = new NRadioButton();
        lblStitch = new Label();
        chkSelectedEventsOnly = new NCheckBox();
        pnlTimestep.SuspendLayout();
        ((ISupportInitialize)numConsolidate).BeginInit();
        pnlAdd.SuspendLayout();
        pnlMultiply.SuspendLayout();
        pnlDivide.SuspendLayout();
        pnlSubtract.SuspendLayout();
        pnlMaxMin.SuspendLayout();
        pnlConvert.SuspendLayout();
        pnlCrop.SuspendLayout();
        pnlSplit.SuspendLayout();
        pnlSplitByEvents.SuspendLayout();
        pnlSplitByValue.SuspendLayout();
        ((ISupportInitialize)header).BeginInit();
        header.SuspendLayout();
        ((ISupportInitialize)picTitle).BeginInit();
        pnlMain.SuspendLayout();
        ((ISupportInitialize)lstItems).BeginInit();
        pnlDuplicate.SuspendLayout();
        pnlStitch.SuspendLayout();
        pnlGaps.SuspendLayout();
        SuspendLayout();
        // 
        // lblTitle
        // 
        lblTitle.AutoSize = true;
        lblTitle.Location = new Point(50, 16);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(65, 13);
        lblTitle.TabIndex = 27;
        lblTitle.Text = "place holder";
        // 
        // lblDuration
        // 
        lblDuration.AutoSize = true;
        lblDuration.Location = new Point(50, 43);
        lblDuration.Name = "lblDuration";
        lblDuration.Size = new Size(65, 13);
        lblDuration.TabIndex = 28;
        lblDuration.Text = "place holder";
        // 
        // pnlTimestep
        // 
        pnlTimestep.Controls.Add(chkSetZero);
        pnlTimestep.Controls.Add(label6);
        pnlTimestep.Controls.Add(numConsolidate);
        pnlTimestep.Controls.Add(optConsolidate);
        pnlTimestep.Controls.Add(optMakeStep);
        pnlTimestep.Controls.Add(txtShiftDate);
        pnlTimestep.Controls.Add(label4);
        pnlTimestep.Controls.Add(label3);
        pnlTimestep.Controls.Add(label2);
        pnlTimestep.Controls.Add(txtShift);
        pnlTimestep.Controls.Add(txtTimestep);
        pnlTimestep.Controls.Add(optTimestep4);
        pnlTimestep.Controls.Add(optTimestep3);
        pnlTimestep.Controls.Add(optTimestep2);
        pnlTimestep.Controls.Add(optTimestep1);
        pnlTimestep.Controls.Add(optTimestep0);
        pnlTimestep.Location = new Point(129, 6);
        pnlTimestep.Name = "pnlTimestep";
        pnlTimestep.Size = new Size(500, 198);
        pnlTimestep.TabIndex = 3;
        pnlTimestep.UseCustomScrollBars = true;
        // 
        // chkSetZero
        // 
        chkSetZero.ButtonProperties.BorderOffset = 2;
        chkSetZero.Enabled = false;
        chkSetZero.Location = new Point(68, 177);
        chkSetZero.Name = "chkSetZero";
        chkSetZero.Size = new Size(296, 17);
        chkSetZero.TabIndex = 15;
        chkSetZero.Text = "Set interevent to zero";
        // 
        // label6
        // 
        label6.AutoSize = true;
        label6.Location = new Point(362, 154);
        label6.Name = "label6";
        label6.Size = new Size(33, 13);
        label6.TabIndex = 45;
        label6.Text = "hours";
        // 
        // numConsolidate
        // 
        numConsolidate.BackColor = Color.FromArgb(245, 245, 245);
        numConsolidate.BorderStyle = BorderStyle.None;
        numConsolidate.ForeColor = Color.FromArgb(0, 0, 0);
        numConsolidate.Location = new Point(302, 151);
        numConsolidate.Name = "numConsolidate";
        numConsolidate.Size = new Size(54, 20);
        numConsolidate.TabIndex = 14;
        // 
        // optConsolidate
        // 
        optConsolidate.ButtonProperties.BorderOffset = 2;
        optConsolidate.Location = new Point(46, 153);
        optConsolidate.Name = "optConsolidate";
        optConsolidate.Size = new Size(157, 17);
        optConsolidate.TabIndex = 13;
        optConsolidate.Text = "place holder";
        // 
        // optMakeStep
        // 
        optMakeStep.ButtonProperties.BorderOffset = 2;
        optMakeStep.Location = new Point(46, 128);
        optMakeStep.Name = "optMakeStep";
        optMakeStep.Size = new Size(157, 17);
        optMakeStep.TabIndex = 12;
        optMakeStep.Text = "Make step time series";
        // 
        // txtShiftDate
        // 
        txtShiftDate.BackColor = Color.FromArgb(245, 245, 245);
        txtShiftDate.ForeColor = Color.FromArgb(0, 0, 0);
        txtShiftDate.InsertKeyMode = InsertKeyMode.Overwrite;
        txtShiftDate.Location = new Point(271, 78);
        txtShiftDate.Mask = "0000/00/00 00:00:00";
        txtShiftDate.Name = "txtShiftDate";
        txtShiftDate.Size = new Size(110, 20);
        txtShiftDate.TabIndex = 10;
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new Point(383, 81);
        label4.Name = "label4";
        label4.Size = new Size(118, 13);
        label4.TabIndex = 23;
        label4.Text = "(yyyy/mm/dd hh:mm:ss)";
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new Point(275, 54);
        label3.Name = "label3";
        label3.Size = new Size(43, 13);
        label3.TabIndex = 22;
        label3.Text = "minutes";
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(295, 3);
        label2.Name = "label2";
        label2.Size = new Size(43, 13);
        label2.TabIndex = 21;
        label2.Text = "minutes";
        // 
        // txtShift
        // 
        txtShift.Caption = null;
        txtShift.SetPasteFilterEnabled(false);
        txtShift.Location = new Point(209, 52);
        txtShift.Name = "txtShift";
        txtShift.Size = new Size(64, 18);
        txtShift.TabIndex = 8;
        // 
        // txtTimestep
        // 
        txtTimestep.Caption = null;
        txtTimestep.SetPasteFilterEnabled(false);
        txtTimestep.Location = new Point(229, 2);
        txtTimestep.Name = "txtTimestep";
        txtTimestep.Size = new Size(60, 18);
        txtTimestep.TabIndex = 5;
        // 
        // optTimestep4
        // 
        optTimestep4.ButtonProperties.BorderOffset = 2;
        optTimestep4.Location = new Point(46, 103);
        optTimestep4.Name = "optTimestep4";
        optTimestep4.Size = new Size(284, 17);
        optTimestep4.TabIndex = 11;
        optTimestep4.Text = "Remove repeated zero value timesteps";
        // 
        // optTimestep3
        // 
        optTimestep3.ButtonProperties.BorderOffset = 2;
        optTimestep3.Location = new Point(46, 78);
        optTimestep3.Name = "optTimestep3";
        optTimestep3.Size = new Size(236, 17);
        optTimestep3.TabIndex = 9;
        optTimestep3.Text = "Shift time series to starting date";
        // 
        // optTimestep2
        // 
        optTimestep2.ButtonProperties.BorderOffset = 2;
        optTimestep2.Location = new Point(46, 53);
        optTimestep2.Name = "optTimestep2";
        optTimestep2.Size = new Size(121, 17);
        optTimestep2.TabIndex = 7;
        optTimestep2.Text = "Shift time series by";
        // 
        // optTimestep1
        // 
        optTimestep1.ButtonProperties.BorderOffset = 2;
        optTimestep1.Location = new Point(46, 28);
        optTimestep1.Name = "optTimestep1";
        optTimestep1.Size = new Size(331, 17);
        optTimestep1.TabIndex = 6;
        optTimestep1.Text = "Interpolate to the timestep of";
        // 
        // optTimestep0
        // 
        optTimestep0.ButtonProperties.BorderOffset = 2;
        optTimestep0.Checked = true;
        optTimestep0.Location = new Point(46, 3);
        optTimestep0.Name = "optTimestep0";
        optTimestep0.Size = new Size(193, 17);
        optTimestep0.TabIndex = 4;
        optTimestep0.TabStop = true;
        optTimestep0.Text = "Interpolate to a fixed timestep of";
        // 
        // pnlAdd
        // 
        pnlAdd.Controls.Add(cmbSum);
        pnlAdd.Controls.Add(label5);
        pnlAdd.Controls.Add(txtSumID);
        pnlAdd.Controls.Add(label7);
        pnlAdd.Controls.Add(chkExtendSum);
        pnlAdd.Controls.Add(optAddSum);
        pnlAdd.Controls.Add(cmbAdd);
        pnlAdd.Controls.Add(lblSum);
        pnlAdd.Controls.Add(txtAdd);
        pnlAdd.Controls.Add(optAdd0);
        pnlAdd.Controls.Add(chkExtend);
        pnlAdd.Controls.Add(optAdd1);
        pnlAdd.Controls.Add(lblAdd);
        pnlAdd.Location = new Point(635, 6);
        pnlAdd.Name = "pnlAdd";
        pnlAdd.Size = new Size(500, 188);
        pnlAdd.TabIndex = 3;
        pnlAdd.UseCustomScrollBars = true;
        // 
        // cmbSum
        // 
        cmbSum.IsHighlighted(false);
        cmbSum.HighlightColor(Color.White);
        cmbSum.Caption(null);
        cmbSum.PopupWidth(220);
        cmbSum.IsActive(true);
        cmbSum.Location = new Point(186, 140);
        cmbSum.Name = "cmbSum";
        cmbSum.Size = new Size(220, 21);
        cmbSum.TabIndex = 11;
        // 
        // label5
        // 
        label5.AutoSize = true;
        label5.Location = new Point(65, 143);
        label5.Name = "label5";
        label5.Size = new Size(97, 13);
        label5.TabIndex = 48;
        label5.Text = "Use time step from:";
        // 
        // txtSumID
        // 
        txtSumID.Caption = null;
        txtSumID.SetPasteFilterEnabled(false);
        txtSumID.Location = new Point(186, 117);
        txtSumID.Name = "txtSumID";
        txtSumID.Size = new Size(89, 18);
        txtSumID.TabIndex = 10;
        // 
        // label7
        // 
        label7.AutoSize = true;
        label7.Location = new Point(65, 119);
        label7.Name = "label7";
        label7.Size = new Size(113, 13);
        label7.TabIndex = 45;
        label7.Text = "New time series name:";
        // 
        // chkExtendSum
        // 
        chkExtendSum.ButtonProperties.BorderOffset = 2;
        chkExtendSum.Enabled = false;
        chkExtendSum.Location = new Point(68, 166);
        chkExtendSum.Name = "chkExtendSum";
        chkExtendSum.Size = new Size(296, 17);
        chkExtendSum.TabIndex = 12;
        chkExtendSum.Text = "Extend time series where required";
        // 
        // optAddSum
        // 
        optAddSum.ButtonProperties.BorderOffset = 2;
        optAddSum.Location = new Point(46, 96);
        optAddSum.Name = "optAddSum";
        optAddSum.Size = new Size(135, 17);
        optAddSum.TabIndex = 9;
        optAddSum.Text = "Sum time series:";
        // 
        // cmbAdd
        // 
        cmbAdd.IsHighlighted(false);
        cmbAdd.HighlightColor(Color.White);
        cmbAdd.Caption(null);
        cmbAdd.PopupWidth(220);
        cmbAdd.IsActive(true);
        cmbAdd.Location = new Point(186, 49);
        cmbAdd.Name = "cmbAdd";
        cmbAdd.Size = new Size(220, 21);
        cmbAdd.TabIndex = 7;
        // 
        // lblSum
        // 
        lblSum.AutoSize = true;
        lblSum.Location = new Point(65, 52);
        lblSum.Name = "lblSum";
        lblSum.Size = new Size(96, 13);
        lblSum.TabIndex = 28;
        lblSum.Text = "Time series to add:";
        // 
        // txtAdd
        // 
        txtAdd.Caption = null;
        txtAdd.SetPasteFilterEnabled(false);
        txtAdd.Location = new Point(96, 2);
        txtAdd.Name = "txtAdd";
        txtAdd.Size = new Size(59, 18);
        txtAdd.TabIndex = 5;
        // 
        // optAdd0
        // 
        optAdd0.ButtonProperties.BorderOffset = 2;
        optAdd0.Checked = true;
        optAdd0.Location = new Point(46, 3);
        optAdd0.Name = "optAdd0";
        optAdd0.Size = new Size(66, 17);
        optAdd0.TabIndex = 4;
        optAdd0.TabStop = true;
        optAdd0.Text = "Add";
        // 
        // chkExtend
        // 
        chkExtend.ButtonProperties.BorderOffset = 2;
        chkExtend.Enabled = false;
        chkExtend.Location = new Point(68, 73);
        chkExtend.Name = "chkExtend";
        chkExtend.Size = new Size(296, 17);
        chkExtend.TabIndex = 8;
        chkExtend.Text = "Extend time series where required";
        // 
        // optAdd1
        // 
        optAdd1.ButtonProperties.BorderOffset = 2;
        optAdd1.Location = new Point(46, 27);
        optAdd1.Name = "optAdd1";
        optAdd1.Size = new Size(135, 17);
        optAdd1.TabIndex = 6;
        optAdd1.Text = "Add time series:";
        // 
        // lblAdd
        // 
        lblAdd.AutoSize = true;
        lblAdd.Location = new Point(157, 4);
        lblAdd.Name = "lblAdd";
        lblAdd.Size = new Size(68, 13);
        lblAdd.TabIndex = 24;
        lblAdd.Text = "to time series";
        // 
        // pnlMultiply
        // 
        pnlMultiply.Controls.Add(cmbMultiply);
        pnlMultiply.Controls.Add(optMultiply1);
        pnlMultiply.Controls.Add(chkExtendMultiply);
        pnlMultiply.Controls.Add(optMultiply0);
        pnlMultiply.Controls.Add(txtMultiply);
        pnlMultiply.Controls.Add(lblMultiply);
        pnlMultiply.Location = new Point(129, 208);
        pnlMultiply.Name = "pnlMultiply";
        pnlMultiply.Size = new Size(500, 181);
        pnlMultiply.TabIndex = 3;
        pnlMultiply.UseCustomScrollBars = true;
        // 
        // cmbMultiply
        // 
        cmbMultiply.IsHighlighted(false);
        cmbMultiply.HighlightColor(Color.White);
        cmbMultiply.Caption(null);
        cmbMultiply.PopupWidth(220);
        cmbMultiply.IsActive(true);
        cmbMultiply.Location = new Point(186, 54);
        cmbMultiply.Name = "cmbMultiply";
        cmbMultiply.Size = new Size(220, 21);
        cmbMultiply.TabIndex = 7;
        // 
        // optMultiply1
        // 
        optMultiply1.ButtonProperties.BorderOffset = 2;
        optMultiply1.Location = new Point(68, 57);
        optMultiply1.Name = "optMultiply1";
        optMultiply1.Size = new Size(63, 17);
        optMultiply1.TabIndex = 46;
        optMultiply1.Text = "Time series:";
        // 
        // chkExtendMultiply
        // 
        chkExtendMultiply.ButtonProperties.BorderOffset = 2;
        chkExtendMultiply.Enabled = false;
        chkExtendMultiply.Location = new Point(110, 85);
        chkExtendMultiply.Name = "chkExtendMultiply";
        chkExtendMultiply.Size = new Size(296, 17);
        chkExtendMultiply.TabIndex = 8;
        chkExtendMultiply.Text = "Extend time series where required";
        // 
        // optMultiply0
        // 
        optMultiply0.ButtonProperties.BorderOffset = 2;
        optMultiply0.Location = new Point(68, 29);
        optMultiply0.Name = "optMultiply0";
        optMultiply0.Size = new Size(135, 17);
        optMultiply0.TabIndex = 6;
        optMultiply0.Text = "value";
        // 
        // txtMultiply
        // 
        txtMultiply.Caption = null;
        txtMultiply.SetPasteFilterEnabled(false);
        txtMultiply.Location = new Point(200, 28);
        txtMultiply.Name = "txtMultiply";
        txtMultiply.Size = new Size(64, 18);
        txtMultiply.TabIndex = 5;
        // 
        // lblMultiply
        // 
        lblMultiply.AutoSize = true;
        lblMultiply.Location = new Point(45, 3);
        lblMultiply.Name = "lblMultiply";
        lblMultiply.Size = new Size(108, 13);
        lblMultiply.TabIndex = 4;
        lblMultiply.Text = "Multiply time series by";
        // 
        // pnlDivide
        // 
        pnlDivide.Controls.Add(cmbDivide);
        pnlDivide.Controls.Add(optDivide1);
        pnlDivide.Controls.Add(chkExtendDivide);
        pnlDivide.Controls.Add(optDivide0);
        pnlDivide.Controls.Add(txtDivide);
        pnlDivide.Controls.Add(lblDivide);
        pnlDivide.Location = new Point(635, 208);
        pnlDivide.Name = "pnlDivide";
        pnlDivide.Size = new Size(500, 181);
        pnlDivide.TabIndex = 3;
        pnlDivide.UseCustomScrollBars = true;
        // 
        // cmbDivide
        // 
        cmbDivide.IsHighlighted(false);
        cmbDivide.HighlightColor(Color.White);
        cmbDivide.Caption(null);
        cmbDivide.PopupWidth(220);
        cmbDivide.IsActive(true);
        cmbDivide.Location = new Point(170, 54);
        cmbDivide.Name = "cmbDivide";
        cmbDivide.Size = new Size(220, 21);
        cmbDivide.TabIndex = 7;
        // 
        // optDivide1
        // 
        optDivide1.ButtonProperties.BorderOffset = 2;
        optDivide1.Location = new Point(68, 57);
        optDivide1.Name = "optDivide1";
        optDivide1.Size = new Size(63, 17);
        optDivide1.TabIndex = 46;
        optDivide1.Text = "Time series:";
        // 
        // chkExtendDivide
        // 
        chkExtendDivide.ButtonProperties.BorderOffset = 2;
        chkExtendDivide.Enabled = false;
        chkExtendDivide.Location = new Point(110, 85);
        chkExtendDivide.Name = "chkExtendDivide";
        chkExtendDivide.Size = new Size(296, 17);
        chkExtendDivide.TabIndex = 8;
        chkExtendDivide.Text = "Extend time series where required";
        // 
        // optDivide0
        // 
        optDivide0.ButtonProperties.BorderOffset = 2;
        optDivide0.Location = new Point(68, 29);
        optDivide0.Name = "optDivide0";
        optDivide0.Size = new Size(135, 17);
        optDivide0.TabIndex = 6;
        optDivide0.Text = "value";
        // 
        // txtDivide
        // 
        txtDivide.Caption = null;
        txtDivide.SetPasteFilterEnabled(false);
        txtDivide.Location = new Point(209, 28);
        txtDivide.Name = "txtDivide";
        txtDivide.Size = new Size(64, 18);
        txtDivide.TabIndex = 5;
        // 
        // lblDivide
        // 
        lblDivide.AutoSize = true;
        lblDivide.Location = new Point(45, 3);
        lblDivide.Name = "lblDivide";
        lblDivide.Size = new Size(103, 13);
        lblDivide.TabIndex = 4;
        lblDivide.Text = "Divide time series by";
        // 
        // pnlSubtract
        // 
        pnlSubtract.Controls.Add(cmbSubtract);
        pnlSubtract.Controls.Add(txtSubtract);
        pnlSubtract.Controls.Add(optSubtract0);
        pnlSubtract.Controls.Add(chkNegativeValues);
        pnlSubtract.Controls.Add(optSubtract1);
        pnlSubtract.Controls.Add(label16);
        pnlSubtract.Location = new Point(1141, 6);
        pnlSubtract.Name = "pnlSubtract";
        pnlSubtract.Size = new Size(500, 181);
        pnlSubtract.TabIndex = 3;
        pnlSubtract.UseCustomScrollBars = true;
        // 
        // cmbSubtract
        // 
        cmbSubtract.IsHighlighted(false);
        cmbSubtract.HighlightColor(Color.White);
        cmbSubtract.Caption(null);
        cmbSubtract.PopupWidth(220);
        cmbSubtract.IsActive(true);
        cmbSubtract.Location = new Point(179, 29);
        cmbSubtract.Name = "cmbSubtract";
        cmbSubtract.Size = new Size(220, 21);
        cmbSubtract.TabIndex = 7;
        // 
        // txtSubtract
        // 
        txtSubtract.Caption = null;
        txtSubtract.SetPasteFilterEnabled(false);
        txtSubtract.Location = new Point(128, 2);
        txtSubtract.Name = "txtSubtract";
        txtSubtract.Size = new Size(54, 18);
        txtSubtract.TabIndex = 5;
        // 
        // optSubtract0
        // 
        optSubtract0.ButtonProperties.BorderOffset = 2;
        optSubtract0.Checked = true;
        optSubtract0.Location = new Point(46, 3);
        optSubtract0.Name = "optSubtract0";
        optSubtract0.Size = new Size(86, 17);
        optSubtract0.TabIndex = 4;
        optSubtract0.TabStop = true;
        optSubtract0.Text = "Subtract";
        // 
        // chkNegativeValues
        // 
        chkNegativeValues.ButtonProperties.BorderOffset = 2;
        chkNegativeValues.Location = new Point(46, 58);
        chkNegativeValues.Name = "chkNegativeValues";
        chkNegativeValues.Size = new Size(206, 17);
        chkNegativeValues.TabIndex = 8;
        chkNegativeValues.Text = "Allow negative values";
        // 
        // optSubtract1
        // 
        optSubtract1.ButtonProperties.BorderOffset = 2;
        optSubtract1.Location = new Point(46, 31);
        optSubtract1.Name = "optSubtract1";
        optSubtract1.Size = new Size(125, 17);
        optSubtract1.TabIndex = 6;
        optSubtract1.Text = "Subtract time series";
        // 
        // label16
        // 
        label16.Location = new Point(188, 4);
        label16.Name = "label16";
        label16.Size = new Size(160, 13);
        label16.TabIndex = 19;
        label16.Text = "from time series";
        // 
        // pnlMaxMin
        // 
        pnlMaxMin.Controls.Add(txtMin);
        pnlMaxMin.Controls.Add(txtMax);
        pnlMaxMin.Controls.Add(optMin);
        pnlMaxMin.Controls.Add(optMax);
        pnlMaxMin.Location = new Point(1141, 202);
        pnlMaxMin.Name = "pnlMaxMin";
        pnlMaxMin.Size = new Size(500, 181);
        pnlMaxMin.TabIndex = 3;
        pnlMaxMin.UseCustomScrollBars = true;
        // 
        // txtMin
        // 
        txtMin.Caption = null;
        txtMin.SetPasteFilterEnabled(false);
        txtMin.Location = new Point(213, 30);
        txtMin.Name = "txtMin";
        txtMin.Size = new Size(64, 18);
        txtMin.TabIndex = 7;
        // 
        // txtMax
        // 
        txtMax.Caption = null;
        txtMax.SetPasteFilterEnabled(false);
        txtMax.Location = new Point(213, 2);
        txtMax.Name = "txtMax";
        txtMax.Size = new Size(64, 18);
        txtMax.TabIndex = 5;
        // 
        // optMin
        // 
        optMin.ButtonProperties.BorderOffset = 2;
        optMin.Location = new Point(46, 31);
        optMin.Name = "optMin";
        optMin.Size = new Size(145, 17);
        optMin.TabIndex = 6;
        optMin.Text = "Set a minimum limit of";
        // 
        // optMax
        // 
        optMax.ButtonProperties.BorderOffset = 2;
        optMax.Checked = true;
        optMax.Location = new Point(46, 3);
        optMax.Name = "optMax";
        optMax.Size = new Size(145, 17);
        optMax.TabIndex = 4;
        optMax.TabStop = true;
        optMax.Text = "Set a maximum limit of";
        // 
        // pnlConvert
        // 
        pnlConvert.Controls.Add(optRainfallDepth);
        pnlConvert.Controls.Add(optRainfallPreceeding);
        pnlConvert.Controls.Add(optUSUnits);
        pnlConvert.Controls.Add(optMetric);
        pnlConvert.Controls.Add(optRainfallIntensities);
        pnlConvert.Controls.Add(optRainfallFollowing);
        pnlConvert.Location = new Point(1141, 398);
        pnlConvert.Name = "pnlConvert";
        pnlConvert.Size = new Size(500, 181);
        pnlConvert.TabIndex = 3;
        pnlConvert.UseCustomScrollBars = true;
        // 
        // optRainfallDepth
        // 
        optRainfallDepth.ButtonProperties.BorderOffset = 2;
        optRainfallDepth.Location = new Point(46, 72);
        optRainfallDepth.Name = "optRainfallDepth";
        optRainfallDepth.Size = new Size(414, 17);
        optRainfallDepth.TabIndex = 7;
        optRainfallDepth.Text = "Convert rainfall intensities to depths(assumes following interval values)";
        // 
        // optRainfallPreceeding
        // 
        optRainfallPreceeding.ButtonProperties.BorderOffset = 2;
        optRainfallPreceeding.Location = new Point(46, 26);
        optRainfallPreceeding.Name = "optRainfallPreceeding";
        optRainfallPreceeding.Size = new Size(416, 17);
        optRainfallPreceeding.TabIndex = 5;
        optRainfallPreceeding.Text = "Convert rainfall from following interval values to preceeding interval values";
        // 
        // optUSUnits
        // 
        optUSUnits.ButtonProperties.BorderOffset = 2;
        optUSUnits.Location = new Point(46, 118);
        optUSUnits.Name = "optUSUnits";
        optUSUnits.Size = new Size(238, 17);
        optUSUnits.TabIndex = 9;
        optUSUnits.Text = "Convert to U.S. units";
        // 
        // optMetric
        // 
        optMetric.ButtonProperties.BorderOffset = 2;
        optMetric.Location = new Point(46, 95);
        optMetric.Name = "optMetric";
        optMetric.Size = new Size(238, 17);
        optMetric.TabIndex = 8;
        optMetric.Text = "Convert to metric units";
        // 
        // optRainfallIntensities
        // 
        optRainfallIntensities.ButtonProperties.BorderOffset = 2;
        optRainfallIntensities.Location = new Point(46, 49);
        optRainfallIntensities.Name = "optRainfallIntensities";
        optRainfallIntensities.Size = new Size(414, 17);
        optRainfallIntensities.TabIndex = 6;
        optRainfallIntensities.Text = "Convert rainfall depths to intensities (assumes following interval values)";
        // 
        // optRainfallFollowing
        // 
        optRainfallFollowing.ButtonProperties.BorderOffset = 2;
        optRainfallFollowing.Checked = true;
        optRainfallFollowing.Location = new Point(46, 3);
        optRainfallFollowing.Name = "optRainfallFollowing";
        optRainfallFollowing.Size = new Size(416, 17);
        optRainfallFollowing.TabIndex = 4;
        optRainfallFollowing.TabStop = true;
        optRainfallFollowing.Text = "Convert rainfall from preceding interval values to following interval values";
        // 
        // pnlCrop
        // 
        pnlCrop.Controls.Add(optCropInterpolate);
        pnlCrop.Controls.Add(optCropExisting);
        pnlCrop.Controls.Add(label18);
        pnlCrop.Location = new Point(635, 398);
        pnlCrop.Name = "pnlCrop";
        pnlCrop.Size = new Size(500, 181);
        pnlCrop.TabIndex = 3;
        pnlCrop.UseCustomScrollBars = true;
        // 
        // optCropInterpolate
        // 
        optCropInterpolate.ButtonProperties.BorderOffset = 2;
        optCropInterpolate.Checked = true;
        optCropInterpolate.Location = new Point(68, 29);
        optCropInterpolate.Name = "optCropInterpolate";
        optCropInterpolate.Size = new Size(279, 17);
        optCropInterpolate.TabIndex = 4;
        optCropInterpolate.TabStop = true;
        optCropInterpolate.Text = "Interpolate starting and stopping data points";
        // 
        // optCropExisting
        // 
        optCropExisting.ButtonProperties.BorderOffset = 2;
        optCropExisting.Location = new Point(68, 57);
        optCropExisting.Name = "optCropExisting";
        optCropExisting.Size = new Size(336, 17);
        optCropExisting.TabIndex = 5;
        optCropExisting.Text = "Crop to existing data points";
        // 
        // label18
        // 
        label18.AutoSize = true;
        label18.Location = new Point(45, 3);
        label18.Name = "label18";
        label18.Size = new Size(174, 13);
        label18.TabIndex = 27;
        label18.Text = "Crop time series to selected portion:";
        // 
        // pnlSplit
        // 
        pnlSplit.Controls.Add(pnlSplitByValue);
        pnlSplit.Controls.Add(optSplitByEvents);
        pnlSplit.Controls.Add(optSplitByValue);
        pnlSplit.Controls.Add(pnlSplitByEvents);
        pnlSplit.Location = new Point(129, 398);
        pnlSplit.Name = "pnlSplit";
        pnlSplit.Size = new Size(500, 181);
        pnlSplit.TabIndex = 3;
        pnlSplit.UseCustomScrollBars = true;
        // 
        // pnlSplitByEvents
        // 
        pnlSplitByEvents.AutoSize = true;
        pnlSplitByEvents.Controls.Add(chkSelectedEventsOnly);
        pnlSplitByEvents.Controls.Add(optInterpolate);
        pnlSplitByEvents.Controls.Add(optCrop);
        pnlSplitByEvents.Location = new Point(93, 105);
        pnlSplitByEvents.Name = "pnlSplitByEvents";
        pnlSplitByEvents.Size = new Size(402, 75);
        pnlSplitByEvents.TabIndex = 5;
        pnlSplitByEvents.Text = "Timeseries segments by:";
        // 
        // optInterpolate
        // 
        optInterpolate.ButtonProperties.BorderOffset = 2;
        optInterpolate.Checked = true;
        optInterpolate.Location = new Point(3, 3);
        optInterpolate.Name = "optInterpolate";
        optInterpolate.Size = new Size(225, 17);
        optInterpolate.TabIndex = 6;
        optInterpolate.TabStop = true;
        optInterpolate.Text = "Interpolate starting and stopping data points";
        // 
        // optCrop
        // 
        optCrop.ButtonProperties.BorderOffset = 2;
        optCrop.Location = new Point(3, 28);
        optCrop.Name = "optCrop";
        optCrop.Size = new Size(225, 17);
        optCrop.TabIndex = 7;
        optCrop.Text = "Crop to existing data points";
        // 
        // pnlSplitByValue
        // 
        pnlSplitByValue.Controls.Add(lblSplit);
        pnlSplitByValue.Controls.Add(label21);
        pnlSplitByValue.Controls.Add(txtSplit);
        pnlSplitByValue.Controls.Add(txtNewSplitID);
        pnlSplitByValue.Controls.Add(lblUnits);
        pnlSplitByValue.Location = new Point(94, 25);
        pnlSplitByValue.Name = "pnlSplitByValue";
        pnlSplitByValue.Size = new Size(401, 51);
        pnlSplitByValue.TabIndex = 5;
        pnlSplitByValue.Text = "place holder";
        // 
        // lblSplit
        // 
        lblSplit.AutoSize = true;
        lblSplit.Location = new Point(3, 5);
        lblSplit.Name = "lblSplit";
        lblSplit.Size = new Size(94, 13);
        lblSplit.TabIndex = 19;
        lblSplit.Text = "Split time series at:";
        // 
        // label21
        // 
        label21.AutoSize = true;
        label21.Location = new Point(3, 32);
        label21.Name = "label21";
        label21.Size = new Size(113, 13);
        label21.TabIndex = 21;
        label21.Text = "New time series name:";
        // 
        // txtSplit
        // 
        txtSplit.Caption = null;
        txtSplit.SetPasteFilterEnabled(false);
        txtSplit.Location = new Point(151, 3);
        txtSplit.Name = "txtSplit";
        txtSplit.Size = new Size(64, 18);
        txtSplit.TabIndex = 6;
        // 
        // txtNewSplitID
        // 
        txtNewSplitID.Caption = null;
        txtNewSplitID.SetPasteFilterEnabled(false);
        txtNewSplitID.Location = new Point(151, 30);
        txtNewSplitID.Name = "txtNewSplitID";
        txtNewSplitID.Size = new Size(89, 18);
        txtNewSplitID.TabIndex = 7;
        // 
        // lblUnits
        // 
        lblUnits.AutoSize = true;
        lblUnits.Location = new Point(221, 5);
        lblUnits.Name = "lblUnits";
        lblUnits.Size = new Size(65, 13);
        lblUnits.TabIndex = 31;
        lblUnits.Text = "place holder";
        // 
        // optSplitByEvents
        // 
        optSplitByEvents.ButtonProperties.BorderOffset = 2;
        optSplitByEvents.Location = new Point(48, 82);
        optSplitByEvents.Name = "optSplitByEvents";
        optSplitByEvents.Size = new Size(279, 17);
        optSplitByEvents.TabIndex = 5;
        optSplitByEvents.Text = "Split time series by events";
        // 
        // optSplitByValue
        // 
        optSplitByValue.ButtonProperties.BorderOffset = 2;
        optSplitByValue.Checked = true;
        optSplitByValue.Location = new Point(46, 3);
        optSplitByValue.Name = "optSplitByValue";
        optSplitByValue.Size = new Size(336, 17);
        optSplitByValue.TabIndex = 6;
        optSplitByValue.TabStop = true;
        optSplitByValue.Text = "Split time series at a threshold value:";
        // 
        // header
        // 
        header.Controls.Add(picTitle);
        header.Controls.Add(btnEdit);
        header.Controls.Add(lblTitle);
        header.Dock = DockStyle.Top;
        ((NRenderInfo)header.FillInfo).Draw = false;
        header.Location = new Point(0, 0);
        header.Name = "header";
        header.Size = new Size(812, 42);
        ((NRenderInfo)header.StrokeInfo).Draw = false;
        header.TabIndex = 45;
        header.Text = "nDecorator16";
        // 
        // picTitle
        // 
        picTitle.Location = new Point(12, 7);
        picTitle.Name = "picTitle";
        picTitle.Size = new Size(32, 32);
        picTitle.TabIndex = 41;
        picTitle.TabStop = false;
        // 
        // btnEdit
        // 
        btnEdit.Location = new Point(456, 9);
        btnEdit.Name = "btnEdit";
        btnEdit.Size = new Size(75, 21);
        btnEdit.TabIndex = 18;
        btnEdit.Text = "Execute";
        btnEdit.UseVisualStyleBackColor = false;
        // 
        // pnlMain
        // 
        pnlMain.Controls.Add(header);
        pnlMain.Controls.Add(lblDuration);
        pnlMain.Location = new Point(612, 603);
        pnlMain.Name = "pnlMain";
        pnlMain.Size = new Size(814, 111);
        pnlMain.TabIndex = 2;
        pnlMain.UseCustomScrollBars = true;
        // 
        // lstItems
        // 
        lstItems.Location = new Point(3, 3);
        lstItems.Name = "lstItems";
        ((NRenderInfo)((NShadowDecorator)lstItems).ShadowInfo).Draw = false;
        lstItems.Size = new Size(117, 576);
        lstItems.TabIndex = 1;
        lstItems.Text = "nGalleryPanel1";
        // 
        // pnlDuplicate
        // 
        pnlDuplicate.Controls.Add(lblDuplicate);
        pnlDuplicate.Location = new Point(56, 603);
        pnlDuplicate.Name = "pnlDuplicate";
        pnlDuplicate.Size = new Size(500, 181);
        pnlDuplicate.TabIndex = 3;
        pnlDuplicate.UseCustomScrollBars = true;
        // 
        // lblDuplicate
        // 
        lblDuplicate.AutoSize = true;
        lblDuplicate.Location = new Point(45, 3);
        lblDuplicate.Name = "lblDuplicate";
        lblDuplicate.Size = new Size(65, 13);
        lblDuplicate.TabIndex = 19;
        lblDuplicate.Text = "place holder";
        // 
        // pnlStitch
        // 
        pnlStitch.Controls.Add(txtStitchName);
        pnlStitch.Controls.Add(lblStitchName);
        pnlStitch.Controls.Add(optUseAverage);
        pnlStitch.Controls.Add(lblOverlap);
        pnlStitch.Controls.Add(pnlGaps);
        pnlStitch.Controls.Add(optUseFollowing);
        pnlStitch.Controls.Add(optUsePreceding);
        pnlStitch.Controls.Add(lblStitch);
        pnlStitch.Location = new Point(635, 730);
        pnlStitch.Name = "pnlStitch";
        pnlStitch.Size = new Size(500, 181);
        pnlStitch.TabIndex = 47;
        pnlStitch.UseCustomScrollBars = true;
        // 
        // txtStitchName
        // 
        txtStitchName.Caption = null;
        txtStitchName.SetPasteFilterEnabled(false);
        txtStitchName.Location = new Point(193, 27);
        txtStitchName.Name = "txtStitchName";
        txtStitchName.Size = new Size(89, 18);
        txtStitchName.TabIndex = 5;
        // 
        // lblStitchName
        // 
        lblStitchName.AutoSize = true;
        lblStitchName.Location = new Point(45, 29);
        lblStitchName.Name = "lblStitchName";
        lblStitchName.Size = new Size(113, 13);
        lblStitchName.TabIndex = 51;
        lblStitchName.Text = "New time series name:";
        // 
        // optUseAverage
        // 
        optUseAverage.ButtonProperties.BorderOffset = 2;
        optUseAverage.Location = new Point(68, 113);
        optUseAverage.Name = "optUseAverage";
        optUseAverage.Size = new Size(63, 17);
        optUseAverage.TabIndex = 8;
        optUseAverage.Text = "Time series:";
        // 
        // lblOverlap
        // 
        lblOverlap.AutoSize = true;
        lblOverlap.Location = new Point(45, 51);
        lblOverlap.Name = "lblOverlap";
        lblOverlap.Size = new Size(103, 13);
        lblOverlap.TabIndex = 48;
        lblOverlap.Text = "Divide time series by";
        // 
        // pnlGaps
        // 
        pnlGaps.BackColor = Color.Transparent;
        pnlGaps.Controls.Add(lblGaps);
        pnlGaps.Controls.Add(chkGaps2Zeros);
        pnlGaps.Location = new Point(3, 134);
        pnlGaps.Name = "pnlGaps";
        pnlGaps.Size = new Size(492, 46);
        pnlGaps.TabIndex = 9;
        // 
        // lblGaps
        // 
        lblGaps.AutoSize = true;
        lblGaps.Location = new Point(42, 3);
        lblGaps.Name = "lblGaps";
        lblGaps.Size = new Size(103, 13);
        lblGaps.TabIndex = 49;
        lblGaps.Text = "Divide time series by";
        // 
        // chkGaps2Zeros
        // 
        chkGaps2Zeros.ButtonProperties.BorderOffset = 2;
        chkGaps2Zeros.Location = new Point(65, 23);
        chkGaps2Zeros.Name = "chkGaps2Zeros";
        chkGaps2Zeros.Size = new Size(296, 17);
        chkGaps2Zeros.TabIndex = 12;
        chkGaps2Zeros.Text = "Extend time series where required";
        // 
        // optUseFollowing
        // 
        optUseFollowing.ButtonProperties.BorderOffset = 2;
        optUseFollowing.Location = new Point(68, 92);
        optUseFollowing.Name = "optUseFollowing";
        optUseFollowing.Size = new Size(63, 17);
        optUseFollowing.TabIndex = 7;
        optUseFollowing.Text = "Time series:";
        // 
        // optUsePreceding
        // 
        optUsePreceding.ButtonProperties.BorderOffset = 2;
        optUsePreceding.Location = new Point(68, 71);
        optUsePreceding.Name = "optUsePreceding";
        optUsePreceding.Size = new Size(135, 17);
        optUsePreceding.TabIndex = 6;
        optUsePreceding.Text = "value";
        // 
        // lblStitch
        // 
        lblStitch.AutoSize = true;
        lblStitch.Location = new Point(45, 3);
        lblStitch.Name = "lblStitch";
        lblStitch.Size = new Size(103, 13);
        lblStitch.TabIndex = 4;
        lblStitch.Text = "Divide time series by";
        // 
        // chkSelectedEventsOnly
        // 
        chkSelectedEventsOnly.ButtonProperties.BorderOffset = 2;
        chkSelectedEventsOnly.Enabled = false;
        chkSelectedEventsOnly.Location = new Point(3, 51);
        chkSelectedEventsOnly.Name = "chkSelectedEventsOnly";
        chkSelectedEventsOnly.Size = new Size(296, 17);
        chkSelectedEventsOnly.TabIndex = 9;
        chkSelectedEventsOnly.Text = "Selected event only";
        // 
        // EditControl
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(pnlStitch);
        Controls.Add(pnlDuplicate);
        Controls.Add(lstItems);
        Controls.Add(pnlMain);
        Controls.Add(pnlConvert);
        Controls.Add(pnlMaxMin);
        Controls.Add(pnlCrop);
        Controls.Add(pnlSubtract);
        Controls.Add(pnlSplit);
        Controls.Add(pnlDivide);
        Controls.Add(pnlMultiply);
        Controls.Add(pnlAdd);
        Controls.Add(pnlTimestep);
        Name = "EditControl";
        Size = new Size(1612, 988);
        pnlTimestep.ResumeLayout(false);
        pnlTimestep.PerformLayout();
        ((ISupportInitialize)numConsolidate).EndInit();
        pnlAdd.ResumeLayout(false);
        pnlAdd.PerformLayout();
        pnlMultiply.ResumeLayout(false);
        pnlMultiply.PerformLayout();
        pnlDivide.ResumeLayout(false);
        pnlDivide.PerformLayout();
        pnlSubtract.ResumeLayout(false);
        pnlMaxMin.ResumeLayout(false);
        pnlConvert.ResumeLayout(false);
        pnlCrop.ResumeLayout(false);
        pnlCrop.PerformLayout();
        pnlSplit.ResumeLayout(false);
        pnlSplit.PerformLayout();
        pnlSplitByEvents.ResumeLayout(false);
        pnlSplitByValue.ResumeLayout(false);
        pnlSplitByValue.PerformLayout();
        ((ISupportInitialize)header).EndInit();
        header.ResumeLayout(false);
        header.PerformLayout();
        ((ISupportInitialize)picTitle).EndInit();
        pnlMain.ResumeLayout(false);
        pnlMain.PerformLayout();
        ((ISupportInitialize)lstItems).EndInit();
        pnlDuplicate.ResumeLayout(false);
        pnlDuplicate.PerformLayout();
        pnlStitch.ResumeLayout(false);
        pnlStitch.PerformLayout();
        pnlGaps.ResumeLayout(false);
        pnlGaps.PerformLayout();
        ResumeLayout(false);
    }
}
