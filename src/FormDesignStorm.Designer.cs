public partial class FormDesignStorm {
	private System.ComponentModel.IContainer components;
	private ComboBoxWithDefaultText cmbCalgaryType;
	private System.Windows.Forms.Label lblType;
	private Nevron.UI.WinForm.Controls.NCheckBox chkSmooth;
	private System.Windows.Forms.Label lblYears;
	private System.Windows.Forms.Label lblReturnPeriod;
	private ComboBoxWithDefaultText cmbReturnPeriod;
	private System.Windows.Forms.Label lblIDF;
	private System.Windows.Forms.Label lblName;
	private CaptionTextBox txtName;
	private ComboBoxWithDefaultText cmbRainFormat;
	private System.Windows.Forms.Label lblRainFormat;
	private ComboBoxWithDefaultText cmbHuffArea;
	private System.Windows.Forms.Label lblArea;
	private ComboBoxWithDefaultText cmbHuffQuartile;
	private System.Windows.Forms.Label lblHuffQuartile;
	private System.Windows.Forms.Panel pnlHidden;
	private CaptionTextBox txtHuffDepth;
	private CaptionTextBox txtFloridaTypeIIDepth;
	private CaptionTextBox txtNevadaDepth;
	private CaptionTextBox txtCaliforniaDepth;
	private CaptionTextBox txtMSEDepth;
	private CaptionTextBox txtNRCCDepth;
	private CaptionTextBox txtNOAADepth;
	private System.Windows.Forms.Label lblMins2;
	private CaptionTextBox txtT;
	private System.Windows.Forms.Label lblMins3;
	private CaptionTextBox txtDt;
	private System.Windows.Forms.Label lblTimestep;
	private System.Windows.Forms.Label lblIntenseBegins;
	private CaptionTextBox txtHp;
	private System.Windows.Forms.Label lblMins;
	private CaptionTextBox txtD;
	private System.Windows.Forms.Label lblIntenseDuration;
	private System.Windows.Forms.Label lblIntenseRainfall;
	private System.Windows.Forms.Label lblMsg;
	private System.Windows.Forms.Panel pnlDS;
	private ScrollableDataGridView gridChicago;
	private Nevron.UI.WinForm.Controls.NButton btnIDF;
	private ComboBoxWithDefaultText cmbRainInterval;
	private System.Windows.Forms.Label lblRainInterval;
	private ScrollableDataGridView gridTS;
	private ThemedListBox lstStormType;
	private TimedContextMenu gridContextMenu;
	private Nevron.UI.WinForm.Controls.NCommand copyCommand;
	private System.Windows.Forms.Label lblTotalDuration;
	private System.Windows.Forms.Label lblRainfallUnits;
	private CaptionTextBox txtAESDepth;
	private CaptionTextBox txtSCSDepth;
	private CaptionTextBox txtSASCSDepth;
	private CaptionTextBox txtChicagoDuration;
	private System.Windows.Forms.Label lblIntervalUnits;
	private ComboBoxWithDefaultText cmbNOAAType;

	private void InitializeComponent() {
		cmbCalgaryType = new ComboBoxWithDefaultText();
		lblType = new System.Windows.Forms.Label();
		chkSmooth = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblYears = new System.Windows.Forms.Label();
		lblReturnPeriod = new System.Windows.Forms.Label();
		cmbReturnPeriod = new ComboBoxWithDefaultText();
		lblIDF = new System.Windows.Forms.Label();
		lblName = new System.Windows.Forms.Label();
		txtName = new CaptionTextBox();
		cmbRainFormat = new ComboBoxWithDefaultText();
		lblRainFormat = new System.Windows.Forms.Label();
		cmbHuffArea = new ComboBoxWithDefaultText();
		lblArea = new System.Windows.Forms.Label();
		cmbHuffQuartile = new ComboBoxWithDefaultText();
		lblHuffQuartile = new System.Windows.Forms.Label();
		pnlHidden = new System.Windows.Forms.Panel();
		cmbEdmontonType = new ComboBoxWithDefaultText();
		txtFloridaTypeIIDepth = new CaptionTextBox();
		cmbNevadaType = new ComboBoxWithDefaultText();
		txtNevadaDepth = new CaptionTextBox();
		cmbCaliforniaType = new ComboBoxWithDefaultText();
		txtCaliforniaDepth = new CaptionTextBox();
		cmbMSEType = new ComboBoxWithDefaultText();
		txtMSEDepth = new CaptionTextBox();
		cmbNRCCType = new ComboBoxWithDefaultText();
		txtNRCCDepth = new CaptionTextBox();
		cmbNOAAType = new ComboBoxWithDefaultText();
		txtNOAADepth = new CaptionTextBox();
		lblIntervalUnits = new System.Windows.Forms.Label();
		txtChicagoDuration = new CaptionTextBox();
		txtSASCSDepth = new CaptionTextBox();
		txtAESDepth = new CaptionTextBox();
		txtSCSDepth = new CaptionTextBox();
		txtHuffDepth = new CaptionTextBox();
		lblRainfallUnits = new System.Windows.Forms.Label();
		lblTotalDuration = new System.Windows.Forms.Label();
		cmbDummy2 = new ComboBoxWithDefaultText();
		cmbDummy = new ComboBoxWithDefaultText();
		cmbEdmontonReturnPeriods = new ComboBoxWithDefaultText();
		txtHt = new CaptionTextBox();
		txtDp = new CaptionTextBox();
		cmbSCSInterval = new ComboBoxWithDefaultText();
		cmbSCSDuration = new ComboBoxWithDefaultText();
		cmbCalgaryDuration = new ComboBoxWithDefaultText();
		cmbRainInterval = new ComboBoxWithDefaultText();
		cmbAESType = new ComboBoxWithDefaultText();
		lblRainInterval = new System.Windows.Forms.Label();
		cmbSASCSType = new ComboBoxWithDefaultText();
		lblDurationUnits = new System.Windows.Forms.Label();
		cmbSCSType = new ComboBoxWithDefaultText();
		txtHuffDuration = new CaptionTextBox();
		cmbTimminsArea = new ComboBoxWithDefaultText();
		txtR = new CaptionTextBox();
		lblDuration = new System.Windows.Forms.Label();
		lblr = new System.Windows.Forms.Label();
		lblkm2 = new System.Windows.Forms.Label();
		lblMins2 = new System.Windows.Forms.Label();
		cmbHurricaneArea = new ComboBoxWithDefaultText();
		lblHuffAreaUnits = new System.Windows.Forms.Label();
		txtT = new CaptionTextBox();
		lblMins3 = new System.Windows.Forms.Label();
		txtDt = new CaptionTextBox();
		lblTimestep = new System.Windows.Forms.Label();
		lblIntenseBegins = new System.Windows.Forms.Label();
		txtHp = new CaptionTextBox();
		lblDepth = new System.Windows.Forms.Label();
		lblMins = new System.Windows.Forms.Label();
		lblDepthUnit = new System.Windows.Forms.Label();
		txtD = new CaptionTextBox();
		lblIntenseDuration = new System.Windows.Forms.Label();
		lblIntenseRainfall = new System.Windows.Forms.Label();
		lblMsg = new System.Windows.Forms.Label();
		pnlDS = new System.Windows.Forms.Panel();
		gridChicago = new ScrollableDataGridView();
		btnIDF = new Nevron.UI.WinForm.Controls.NButton();
		picChicago = new System.Windows.Forms.PictureBox();
		gridTS = new ScrollableDataGridView();
		lblStormType = new System.Windows.Forms.Label();
		lstStormType = new ThemedListBox();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		gridContextMenu = new TimedContextMenu();
		copyCommand = new Nevron.UI.WinForm.Controls.NCommand();
		pnlHidden.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)gridChicago).BeginInit();
		((System.ComponentModel.ISupportInitialize)picChicago).BeginInit();
		((System.ComponentModel.ISupportInitialize)gridTS).BeginInit();
		this.SuspendLayout();
		// 
		// cmbCalgaryType
		// 
		cmbCalgaryType.DefaultText = null;
		cmbCalgaryType.ListProperties.CheckBoxDataMember = "";
		cmbCalgaryType.ListProperties.DataSource = null;
		cmbCalgaryType.ListProperties.DisplayMember = "";
		cmbCalgaryType.Location = new System.Drawing.Point(103, 268);
		cmbCalgaryType.Name = "cmbCalgaryType";
		cmbCalgaryType.SetDropDownOffset(0);
		cmbCalgaryType.Size = new System.Drawing.Size(108, 19);
		cmbCalgaryType.TabIndex = 5;
		// 
		// lblType
		// 
		lblType.Location = new System.Drawing.Point(3, 271);
		lblType.Name = "lblType";
		lblType.Size = new System.Drawing.Size(95, 13);
		lblType.TabIndex = 28;
		lblType.Text = "Type";
		lblType.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// chkSmooth
		// 
		chkSmooth.ButtonProperties.BorderOffset = 2;
		chkSmooth.Location = new System.Drawing.Point(101, 392);
		chkSmooth.Name = "chkSmooth";
		chkSmooth.Size = new System.Drawing.Size(95, 20);
		chkSmooth.TabIndex = 5;
		chkSmooth.Text = "Smoothed";
		// 
		// lblYears
		// 
		lblYears.AutoSize = true;
		lblYears.Location = new System.Drawing.Point(175, 371);
		lblYears.Name = "lblYears";
		lblYears.Size = new System.Drawing.Size(32, 13);
		lblYears.TabIndex = 17;
		lblYears.Text = "years";
		// 
		// lblReturnPeriod
		// 
		lblReturnPeriod.Location = new System.Drawing.Point(3, 371);
		lblReturnPeriod.Name = "lblReturnPeriod";
		lblReturnPeriod.Size = new System.Drawing.Size(95, 13);
		lblReturnPeriod.TabIndex = 3;
		lblReturnPeriod.Text = "Return period";
		lblReturnPeriod.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// cmbReturnPeriod
		// 
		cmbReturnPeriod.DefaultText = null;
		cmbReturnPeriod.ListProperties.CheckBoxDataMember = "";
		cmbReturnPeriod.ListProperties.DataSource = null;
		cmbReturnPeriod.ListProperties.DisplayMember = "";
		cmbReturnPeriod.Location = new System.Drawing.Point(103, 368);
		cmbReturnPeriod.Name = "cmbReturnPeriod";
		cmbReturnPeriod.SetDropDownOffset(0);
		cmbReturnPeriod.Size = new System.Drawing.Size(68, 19);
		cmbReturnPeriod.TabIndex = 3;
		// 
		// lblIDF
		// 
		lblIDF.Location = new System.Drawing.Point(3, 343);
		lblIDF.Name = "lblIDF";
		lblIDF.Size = new System.Drawing.Size(95, 13);
		lblIDF.TabIndex = 16;
		lblIDF.Text = "IDF";
		lblIDF.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// lblName
		// 
		lblName.AutoSize = true;
		lblName.Location = new System.Drawing.Point(569, 9);
		lblName.Name = "lblName";
		lblName.Size = new System.Drawing.Size(35, 13);
		lblName.TabIndex = 58;
		lblName.Text = "Name";
		lblName.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// txtName
		// 
		txtName.Caption = null;
		txtName.SetPasteFilterEnabled(false);
		txtName.Location = new System.Drawing.Point(572, 25);
		txtName.Name = "txtName";
		txtName.Size = new System.Drawing.Size(318, 19);
		txtName.TabIndex = 58;
		txtName.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
		// 
		// cmbRainFormat
		// 
		cmbRainFormat.DefaultText = null;
		cmbRainFormat.ListProperties.CheckBoxDataMember = "";
		cmbRainFormat.ListProperties.DataSource = null;
		cmbRainFormat.ListProperties.DisplayMember = "";
		cmbRainFormat.Location = new System.Drawing.Point(103, 517);
		cmbRainFormat.Name = "cmbRainFormat";
		cmbRainFormat.SetDropDownOffset(0);
		cmbRainFormat.Size = new System.Drawing.Size(108, 19);
		cmbRainFormat.TabIndex = 19;
		// 
		// lblRainFormat
		// 
		lblRainFormat.BackColor = System.Drawing.Color.Transparent;
		lblRainFormat.Location = new System.Drawing.Point(5, 519);
		lblRainFormat.Name = "lblRainFormat";
		lblRainFormat.Size = new System.Drawing.Size(93, 13);
		lblRainFormat.TabIndex = 50;
		lblRainFormat.Text = "Rain format";
		lblRainFormat.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// cmbHuffArea
		// 
		cmbHuffArea.DefaultText = null;
		cmbHuffArea.ListProperties.CheckBoxDataMember = "";
		cmbHuffArea.ListProperties.DataSource = null;
		cmbHuffArea.ListProperties.DisplayMember = "";
		cmbHuffArea.Location = new System.Drawing.Point(103, 35);
		cmbHuffArea.Name = "cmbHuffArea";
		cmbHuffArea.SetDropDownOffset(0);
		cmbHuffArea.Size = new System.Drawing.Size(68, 19);
		cmbHuffArea.TabIndex = 5;
		// 
		// lblArea
		// 
		lblArea.Location = new System.Drawing.Point(3, 38);
		lblArea.Name = "lblArea";
		lblArea.Size = new System.Drawing.Size(95, 13);
		lblArea.TabIndex = 38;
		lblArea.Text = "Area";
		lblArea.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// cmbHuffQuartile
		// 
		cmbHuffQuartile.DefaultText = null;
		cmbHuffQuartile.ListProperties.CheckBoxDataMember = "";
		cmbHuffQuartile.ListProperties.DataSource = null;
		cmbHuffQuartile.ListProperties.DisplayMember = "";
		cmbHuffQuartile.Location = new System.Drawing.Point(103, 193);
		cmbHuffQuartile.Name = "cmbHuffQuartile";
		cmbHuffQuartile.SetDropDownOffset(0);
		cmbHuffQuartile.Size = new System.Drawing.Size(68, 19);
		cmbHuffQuartile.TabIndex = 6;
		// 
		// lblHuffQuartile
		// 
		lblHuffQuartile.Location = new System.Drawing.Point(3, 196);
		lblHuffQuartile.Name = "lblHuffQuartile";
		lblHuffQuartile.Size = new System.Drawing.Size(95, 13);
		lblHuffQuartile.TabIndex = 36;
		lblHuffQuartile.Text = "Quartile";
		lblHuffQuartile.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// pnlHidden
		// 
		pnlHidden.Controls.Add(cmbEdmontonType);
		pnlHidden.Controls.Add(txtFloridaTypeIIDepth);
		pnlHidden.Controls.Add(cmbNevadaType);
		pnlHidden.Controls.Add(txtNevadaDepth);
		pnlHidden.Controls.Add(cmbCaliforniaType);
		pnlHidden.Controls.Add(txtCaliforniaDepth);
		pnlHidden.Controls.Add(cmbMSEType);
		pnlHidden.Controls.Add(txtMSEDepth);
		pnlHidden.Controls.Add(cmbNRCCType);
		pnlHidden.Controls.Add(txtNRCCDepth);
		pnlHidden.Controls.Add(cmbNOAAType);
		pnlHidden.Controls.Add(txtNOAADepth);
		pnlHidden.Controls.Add(lblIntervalUnits);
		pnlHidden.Controls.Add(txtChicagoDuration);
		pnlHidden.Controls.Add(txtSASCSDepth);
		pnlHidden.Controls.Add(txtAESDepth);
		pnlHidden.Controls.Add(txtSCSDepth);
		pnlHidden.Controls.Add(txtHuffDepth);
		pnlHidden.Controls.Add(lblRainfallUnits);
		pnlHidden.Controls.Add(lblTotalDuration);
		pnlHidden.Controls.Add(cmbDummy2);
		pnlHidden.Controls.Add(cmbDummy);
		pnlHidden.Controls.Add(cmbEdmontonReturnPeriods);
		pnlHidden.Controls.Add(txtHt);
		pnlHidden.Controls.Add(txtDp);
		pnlHidden.Controls.Add(cmbSCSInterval);
		pnlHidden.Controls.Add(cmbSCSDuration);
		pnlHidden.Controls.Add(cmbCalgaryDuration);
		pnlHidden.Controls.Add(cmbRainInterval);
		pnlHidden.Controls.Add(cmbAESType);
		pnlHidden.Controls.Add(lblRainInterval);
		pnlHidden.Controls.Add(cmbSASCSType);
		pnlHidden.Controls.Add(lblDurationUnits);
		pnlHidden.Controls.Add(cmbSCSType);
		pnlHidden.Controls.Add(txtHuffDuration);
		pnlHidden.Controls.Add(cmbTimminsArea);
		pnlHidden.Controls.Add(cmbRainFormat);
		pnlHidden.Controls.Add(txtR);
		pnlHidden.Controls.Add(lblRainFormat);
		pnlHidden.Controls.Add(chkSmooth);
		pnlHidden.Controls.Add(lblDuration);
		pnlHidden.Controls.Add(lblYears);
		pnlHidden.Controls.Add(lblr);
		pnlHidden.Controls.Add(lblkm2);
		pnlHidden.Controls.Add(lblReturnPeriod);
		pnlHidden.Controls.Add(lblMins2);
		pnlHidden.Controls.Add(cmbReturnPeriod);
		pnlHidden.Controls.Add(cmbCalgaryType);
		pnlHidden.Controls.Add(lblIDF);
		pnlHidden.Controls.Add(lblType);
		pnlHidden.Controls.Add(cmbHurricaneArea);
		pnlHidden.Controls.Add(cmbHuffArea);
		pnlHidden.Controls.Add(lblHuffAreaUnits);
		pnlHidden.Controls.Add(lblArea);
		pnlHidden.Controls.Add(cmbHuffQuartile);
		pnlHidden.Controls.Add(txtT);
		pnlHidden.Controls.Add(lblHuffQuartile);
		pnlHidden.Controls.Add(lblMins3);
		pnlHidden.Controls.Add(txtDt);
		pnlHidden.Controls.Add(lblTimestep);
		pnlHidden.Controls.Add(lblIntenseBegins);
		pnlHidden.Controls.Add(txtHp);
		pnlHidden.Controls.Add(lblDepth);
		pnlHidden.Controls.Add(lblMins);
		pnlHidden.Controls.Add(lblDepthUnit);
		pnlHidden.Controls.Add(txtD);
		pnlHidden.Controls.Add(lblIntenseDuration);
		pnlHidden.Controls.Add(lblIntenseRainfall);
		pnlHidden.Location = new System.Drawing.Point(1057, 0);
		pnlHidden.Name = "pnlHidden";
		pnlHidden.Size = new System.Drawing.Size(412, 738);
		pnlHidden.TabIndex = 57;
		// 
		// cmbEdmontonType
		// 
		cmbEdmontonType.DefaultText = null;
		cmbEdmontonType.ListProperties.CheckBoxDataMember = "";
		cmbEdmontonType.ListProperties.DataSource = null;
		cmbEdmontonType.ListProperties.DisplayMember = "";
		cmbEdmontonType.Location = new System.Drawing.Point(5, 237);
		cmbEdmontonType.Name = "cmbEdmontonType";
		cmbEdmontonType.SetDropDownOffset(0);
		cmbEdmontonType.Size = new System.Drawing.Size(108, 19);
		cmbEdmontonType.TabIndex = 63;
		// 
		// txtFloridaTypeIIDepth
		// 
		txtFloridaTypeIIDepth.Caption = null;
		txtFloridaTypeIIDepth.SetPasteFilterEnabled(false);
		txtFloridaTypeIIDepth.Location = new System.Drawing.Point(281, 403);
		txtFloridaTypeIIDepth.Name = "txtFloridaTypeIIDepth";
		txtFloridaTypeIIDepth.Size = new System.Drawing.Size(68, 19);
		txtFloridaTypeIIDepth.TabIndex = 3;
		// 
		// cmbNevadaType
		// 
		cmbNevadaType.DefaultText = null;
		cmbNevadaType.ListProperties.CheckBoxDataMember = "";
		cmbNevadaType.ListProperties.DataSource = null;
		cmbNevadaType.ListProperties.DisplayMember = "";
		cmbNevadaType.Location = new System.Drawing.Point(281, 378);
		cmbNevadaType.Name = "cmbNevadaType";
		cmbNevadaType.SetDropDownOffset(0);
		cmbNevadaType.Size = new System.Drawing.Size(108, 19);
		cmbNevadaType.TabIndex = 5;
		// 
		// txtNevadaDepth
		// 
		txtNevadaDepth.Caption = null;
		txtNevadaDepth.SetPasteFilterEnabled(false);
		txtNevadaDepth.Location = new System.Drawing.Point(281, 356);
		txtNevadaDepth.Name = "txtNevadaDepth";
		txtNevadaDepth.Size = new System.Drawing.Size(68, 19);
		txtNevadaDepth.TabIndex = 3;
		// 
		// cmbCaliforniaType
		// 
		cmbCaliforniaType.DefaultText = null;
		cmbCaliforniaType.ListProperties.CheckBoxDataMember = "";
		cmbCaliforniaType.ListProperties.DataSource = null;
		cmbCaliforniaType.ListProperties.DisplayMember = "";
		cmbCaliforniaType.Location = new System.Drawing.Point(281, 331);
		cmbCaliforniaType.Name = "cmbCaliforniaType";
		cmbCaliforniaType.SetDropDownOffset(0);
		cmbCaliforniaType.Size = new System.Drawing.Size(108, 19);
		cmbCaliforniaType.TabIndex = 5;
		// 
		// txtCaliforniaDepth
		// 
		txtCaliforniaDepth.Caption = null;
		txtCaliforniaDepth.SetPasteFilterEnabled(false);
		txtCaliforniaDepth.Location = new System.Drawing.Point(281, 309);
		txtCaliforniaDepth.Name = "txtCaliforniaDepth";
		txtCaliforniaDepth.Size = new System.Drawing.Size(68, 19);
		txtCaliforniaDepth.TabIndex = 3;
		// 
		// cmbMSEType
		// 
		cmbMSEType.DefaultText = null;
		cmbMSEType.ListProperties.CheckBoxDataMember = "";
		cmbMSEType.ListProperties.DataSource = null;
		cmbMSEType.ListProperties.DisplayMember = "";
		cmbMSEType.Location = new System.Drawing.Point(281, 284);
		cmbMSEType.Name = "cmbMSEType";
		cmbMSEType.SetDropDownOffset(0);
		cmbMSEType.Size = new System.Drawing.Size(108, 19);
		cmbMSEType.TabIndex = 5;
		// 
		// txtMSEDepth
		// 
		txtMSEDepth.Caption = null;
		txtMSEDepth.SetPasteFilterEnabled(false);
		txtMSEDepth.Location = new System.Drawing.Point(281, 262);
		txtMSEDepth.Name = "txtMSEDepth";
		txtMSEDepth.Size = new System.Drawing.Size(68, 19);
		txtMSEDepth.TabIndex = 3;
		// 
		// cmbNRCCType
		// 
		cmbNRCCType.DefaultText = null;
		cmbNRCCType.ListProperties.CheckBoxDataMember = "";
		cmbNRCCType.ListProperties.DataSource = null;
		cmbNRCCType.ListProperties.DisplayMember = "";
		cmbNRCCType.Location = new System.Drawing.Point(281, 237);
		cmbNRCCType.Name = "cmbNRCCType";
		cmbNRCCType.SetDropDownOffset(0);
		cmbNRCCType.Size = new System.Drawing.Size(108, 19);
		cmbNRCCType.TabIndex = 5;
		// 
		// txtNRCCDepth
		// 
		txtNRCCDepth.Caption = null;
		txtNRCCDepth.SetPasteFilterEnabled(false);
		txtNRCCDepth.Location = new System.Drawing.Point(281, 215);
		txtNRCCDepth.Name = "txtNRCCDepth";
		txtNRCCDepth.Size = new System.Drawing.Size(68, 19);
		txtNRCCDepth.TabIndex = 3;
		// 
		// cmbNOAAType
		// 
		cmbNOAAType.DefaultText = null;
		cmbNOAAType.ListProperties.CheckBoxDataMember = "";
		cmbNOAAType.ListProperties.DataSource = null;
		cmbNOAAType.ListProperties.DisplayMember = "";
		cmbNOAAType.Location = new System.Drawing.Point(281, 190);
		cmbNOAAType.Name = "cmbNOAAType";
		cmbNOAAType.SetDropDownOffset(0);
		cmbNOAAType.Size = new System.Drawing.Size(108, 19);
		cmbNOAAType.TabIndex = 5;
		// 
		// txtNOAADepth
		// 
		txtNOAADepth.Caption = null;
		txtNOAADepth.SetPasteFilterEnabled(false);
		txtNOAADepth.Location = new System.Drawing.Point(281, 168);
		txtNOAADepth.Name = "txtNOAADepth";
		txtNOAADepth.Size = new System.Drawing.Size(68, 19);
		txtNOAADepth.TabIndex = 3;
		// 
		// lblIntervalUnits
		// 
		lblIntervalUnits.AutoSize = true;
		lblIntervalUnits.Location = new System.Drawing.Point(173, 495);
		lblIntervalUnits.Name = "lblIntervalUnits";
		lblIntervalUnits.Size = new System.Drawing.Size(32, 13);
		lblIntervalUnits.TabIndex = 62;
		lblIntervalUnits.Text = "h:min";
		// 
		// txtChicagoDuration
		// 
		txtChicagoDuration.Caption = null;
		txtChicagoDuration.SetPasteFilterEnabled(false);
		txtChicagoDuration.Location = new System.Drawing.Point(281, 453);
		txtChicagoDuration.Name = "txtChicagoDuration";
		txtChicagoDuration.Size = new System.Drawing.Size(68, 19);
		txtChicagoDuration.TabIndex = 8;
		// 
		// txtSASCSDepth
		// 
		txtSASCSDepth.Caption = null;
		txtSASCSDepth.SetPasteFilterEnabled(false);
		txtSASCSDepth.Location = new System.Drawing.Point(281, 34);
		txtSASCSDepth.Name = "txtSASCSDepth";
		txtSASCSDepth.Size = new System.Drawing.Size(68, 19);
		txtSASCSDepth.TabIndex = 3;
		// 
		// txtAESDepth
		// 
		txtAESDepth.Caption = null;
		txtAESDepth.SetPasteFilterEnabled(false);
		txtAESDepth.Location = new System.Drawing.Point(281, 59);
		txtAESDepth.Name = "txtAESDepth";
		txtAESDepth.Size = new System.Drawing.Size(68, 19);
		txtAESDepth.TabIndex = 3;
		// 
		// txtSCSDepth
		// 
		txtSCSDepth.Caption = null;
		txtSCSDepth.SetPasteFilterEnabled(false);
		txtSCSDepth.Location = new System.Drawing.Point(103, 8);
		txtSCSDepth.Name = "txtSCSDepth";
		txtSCSDepth.Size = new System.Drawing.Size(68, 19);
		txtSCSDepth.TabIndex = 3;
		// 
		// txtHuffDepth
		// 
		txtHuffDepth.Caption = null;
		txtHuffDepth.SetPasteFilterEnabled(false);
		txtHuffDepth.Location = new System.Drawing.Point(281, 9);
		txtHuffDepth.Name = "txtHuffDepth";
		txtHuffDepth.Size = new System.Drawing.Size(68, 19);
		txtHuffDepth.TabIndex = 3;
		// 
		// lblRainfallUnits
		// 
		lblRainfallUnits.AutoSize = true;
		lblRainfallUnits.Location = new System.Drawing.Point(177, 65);
		lblRainfallUnits.Name = "lblRainfallUnits";
		lblRainfallUnits.Size = new System.Drawing.Size(23, 13);
		lblRainfallUnits.TabIndex = 61;
		lblRainfallUnits.Text = "mm";
		// 
		// lblTotalDuration
		// 
		lblTotalDuration.Location = new System.Drawing.Point(3, 440);
		lblTotalDuration.Name = "lblTotalDuration";
		lblTotalDuration.Size = new System.Drawing.Size(95, 13);
		lblTotalDuration.TabIndex = 59;
		lblTotalDuration.Text = "Duration";
		lblTotalDuration.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// cmbDummy2
		// 
		cmbDummy2.DefaultText = null;
		cmbDummy2.ListProperties.CheckBoxDataMember = "";
		cmbDummy2.ListProperties.DataSource = null;
		cmbDummy2.ListProperties.DisplayMember = "";
		cmbDummy2.Location = new System.Drawing.Point(103, 664);
		cmbDummy2.Name = "cmbDummy2";
		cmbDummy2.SetDropDownOffset(0);
		cmbDummy2.Size = new System.Drawing.Size(108, 19);
		cmbDummy2.TabIndex = 58;
		// 
		// cmbDummy
		// 
		cmbDummy.DefaultText = null;
		cmbDummy.ListProperties.CheckBoxDataMember = "";
		cmbDummy.ListProperties.DataSource = null;
		cmbDummy.ListProperties.DisplayMember = "";
		cmbDummy.Location = new System.Drawing.Point(103, 639);
		cmbDummy.Name = "cmbDummy";
		cmbDummy.SetDropDownOffset(0);
		cmbDummy.Size = new System.Drawing.Size(108, 19);
		cmbDummy.TabIndex = 57;
		// 
		// cmbEdmontonReturnPeriods
		// 
		cmbEdmontonReturnPeriods.DefaultText = null;
		cmbEdmontonReturnPeriods.ListProperties.CheckBoxDataMember = "";
		cmbEdmontonReturnPeriods.ListProperties.DataSource = null;
		cmbEdmontonReturnPeriods.ListProperties.DisplayMember = "";
		cmbEdmontonReturnPeriods.Location = new System.Drawing.Point(6, 268);
		cmbEdmontonReturnPeriods.Name = "cmbEdmontonReturnPeriods";
		cmbEdmontonReturnPeriods.SetDropDownOffset(0);
		cmbEdmontonReturnPeriods.Size = new System.Drawing.Size(108, 19);
		cmbEdmontonReturnPeriods.TabIndex = 5;
		// 
		// txtHt
		// 
		txtHt.Caption = null;
		txtHt.SetPasteFilterEnabled(false);
		txtHt.Location = new System.Drawing.Point(281, 116);
		txtHt.Name = "txtHt";
		txtHt.Size = new System.Drawing.Size(68, 19);
		txtHt.TabIndex = 3;
		// 
		// txtDp
		// 
		txtDp.Caption = null;
		txtDp.SetPasteFilterEnabled(false);
		txtDp.Location = new System.Drawing.Point(281, 143);
		txtDp.Name = "txtDp";
		txtDp.Size = new System.Drawing.Size(68, 19);
		txtDp.TabIndex = 5;
		// 
		// cmbSCSInterval
		// 
		cmbSCSInterval.DefaultText = null;
		cmbSCSInterval.ListProperties.CheckBoxDataMember = "";
		cmbSCSInterval.ListProperties.DataSource = null;
		cmbSCSInterval.ListProperties.DisplayMember = "";
		cmbSCSInterval.Location = new System.Drawing.Point(103, 562);
		cmbSCSInterval.Name = "cmbSCSInterval";
		cmbSCSInterval.SetDropDownOffset(0);
		cmbSCSInterval.Size = new System.Drawing.Size(108, 19);
		cmbSCSInterval.TabIndex = 7;
		// 
		// cmbSCSDuration
		// 
		cmbSCSDuration.DefaultText = null;
		cmbSCSDuration.ListProperties.CheckBoxDataMember = "";
		cmbSCSDuration.ListProperties.DataSource = null;
		cmbSCSDuration.ListProperties.DisplayMember = "";
		cmbSCSDuration.Location = new System.Drawing.Point(103, 539);
		cmbSCSDuration.Name = "cmbSCSDuration";
		cmbSCSDuration.SetDropDownOffset(0);
		cmbSCSDuration.Size = new System.Drawing.Size(108, 19);
		cmbSCSDuration.TabIndex = 6;
		// 
		// cmbCalgaryDuration
		// 
		cmbCalgaryDuration.DefaultText = null;
		cmbCalgaryDuration.ListProperties.CheckBoxDataMember = "";
		cmbCalgaryDuration.ListProperties.DataSource = null;
		cmbCalgaryDuration.ListProperties.DisplayMember = "";
		cmbCalgaryDuration.Location = new System.Drawing.Point(103, 440);
		cmbCalgaryDuration.Name = "cmbCalgaryDuration";
		cmbCalgaryDuration.SetDropDownOffset(0);
		cmbCalgaryDuration.Size = new System.Drawing.Size(108, 19);
		cmbCalgaryDuration.TabIndex = 51;
		// 
		// cmbRainInterval
		// 
		cmbRainInterval.DefaultText = null;
		cmbRainInterval.Editable = true;
		cmbRainInterval.ListProperties.CheckBoxDataMember = "";
		cmbRainInterval.ListProperties.DataSource = null;
		cmbRainInterval.ListProperties.DisplayMember = "";
		cmbRainInterval.Location = new System.Drawing.Point(103, 492);
		cmbRainInterval.Name = "cmbRainInterval";
		cmbRainInterval.SetDropDownOffset(0);
		cmbRainInterval.Size = new System.Drawing.Size(68, 19);
		cmbRainInterval.TabIndex = 18;
		// 
		// cmbAESType
		// 
		cmbAESType.DefaultText = null;
		cmbAESType.ListProperties.CheckBoxDataMember = "";
		cmbAESType.ListProperties.DataSource = null;
		cmbAESType.ListProperties.DisplayMember = "";
		cmbAESType.Location = new System.Drawing.Point(103, 343);
		cmbAESType.Name = "cmbAESType";
		cmbAESType.SetDropDownOffset(0);
		cmbAESType.Size = new System.Drawing.Size(108, 19);
		cmbAESType.TabIndex = 5;
		// 
		// lblRainInterval
		// 
		lblRainInterval.Location = new System.Drawing.Point(4, 495);
		lblRainInterval.Name = "lblRainInterval";
		lblRainInterval.Size = new System.Drawing.Size(95, 13);
		lblRainInterval.TabIndex = 30;
		lblRainInterval.Text = "Rain interval";
		lblRainInterval.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// cmbSASCSType
		// 
		cmbSASCSType.DefaultText = null;
		cmbSASCSType.ListProperties.CheckBoxDataMember = "";
		cmbSASCSType.ListProperties.DataSource = null;
		cmbSASCSType.ListProperties.DisplayMember = "";
		cmbSASCSType.Location = new System.Drawing.Point(103, 318);
		cmbSASCSType.Name = "cmbSASCSType";
		cmbSASCSType.SetDropDownOffset(0);
		cmbSASCSType.Size = new System.Drawing.Size(108, 19);
		cmbSASCSType.TabIndex = 5;
		// 
		// lblDurationUnits
		// 
		lblDurationUnits.AutoSize = true;
		lblDurationUnits.Location = new System.Drawing.Point(173, 468);
		lblDurationUnits.Name = "lblDurationUnits";
		lblDurationUnits.Size = new System.Drawing.Size(33, 13);
		lblDurationUnits.TabIndex = 27;
		lblDurationUnits.Text = "hours";
		// 
		// cmbSCSType
		// 
		cmbSCSType.DefaultText = null;
		cmbSCSType.ListProperties.CheckBoxDataMember = "";
		cmbSCSType.ListProperties.DataSource = null;
		cmbSCSType.ListProperties.DisplayMember = "";
		cmbSCSType.Location = new System.Drawing.Point(103, 293);
		cmbSCSType.Name = "cmbSCSType";
		cmbSCSType.SetDropDownOffset(0);
		cmbSCSType.Size = new System.Drawing.Size(108, 19);
		cmbSCSType.TabIndex = 5;
		// 
		// txtHuffDuration
		// 
		txtHuffDuration.Caption = null;
		txtHuffDuration.SetPasteFilterEnabled(false);
		txtHuffDuration.Location = new System.Drawing.Point(103, 465);
		txtHuffDuration.Name = "txtHuffDuration";
		txtHuffDuration.Size = new System.Drawing.Size(68, 19);
		txtHuffDuration.TabIndex = 7;
		// 
		// cmbTimminsArea
		// 
		cmbTimminsArea.DefaultText = null;
		cmbTimminsArea.ListProperties.CheckBoxDataMember = "";
		cmbTimminsArea.ListProperties.DataSource = null;
		cmbTimminsArea.ListProperties.DisplayMember = "";
		cmbTimminsArea.Location = new System.Drawing.Point(103, 243);
		cmbTimminsArea.Name = "cmbTimminsArea";
		cmbTimminsArea.SetDropDownOffset(0);
		cmbTimminsArea.Size = new System.Drawing.Size(68, 19);
		cmbTimminsArea.TabIndex = 3;
		// 
		// txtR
		// 
		txtR.Caption = null;
		txtR.SetPasteFilterEnabled(false);
		txtR.Location = new System.Drawing.Point(103, 415);
		txtR.Name = "txtR";
		txtR.Size = new System.Drawing.Size(68, 19);
		txtR.TabIndex = 7;
		// 
		// lblDuration
		// 
		lblDuration.Location = new System.Drawing.Point(4, 468);
		lblDuration.Name = "lblDuration";
		lblDuration.Size = new System.Drawing.Size(95, 13);
		lblDuration.TabIndex = 21;
		lblDuration.Text = "Duration";
		lblDuration.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// lblr
		// 
		lblr.Location = new System.Drawing.Point(3, 418);
		lblr.Name = "lblr";
		lblr.Size = new System.Drawing.Size(95, 13);
		lblr.TabIndex = 20;
		lblr.Text = "r";
		lblr.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// lblkm2
		// 
		lblkm2.AutoSize = true;
		lblkm2.Location = new System.Drawing.Point(175, 221);
		lblkm2.Name = "lblkm2";
		lblkm2.Size = new System.Drawing.Size(27, 13);
		lblkm2.TabIndex = 44;
		lblkm2.Text = "km2";
		// 
		// lblMins2
		// 
		lblMins2.AutoSize = true;
		lblMins2.Location = new System.Drawing.Point(175, 119);
		lblMins2.Name = "lblMins2";
		lblMins2.Size = new System.Drawing.Size(43, 13);
		lblMins2.TabIndex = 47;
		lblMins2.Text = "minutes";
		// 
		// cmbHurricaneArea
		// 
		cmbHurricaneArea.DefaultText = null;
		cmbHurricaneArea.ListProperties.CheckBoxDataMember = "";
		cmbHurricaneArea.ListProperties.DataSource = null;
		cmbHurricaneArea.ListProperties.DisplayMember = "";
		cmbHurricaneArea.Location = new System.Drawing.Point(103, 218);
		cmbHurricaneArea.Name = "cmbHurricaneArea";
		cmbHurricaneArea.SetDropDownOffset(0);
		cmbHurricaneArea.Size = new System.Drawing.Size(68, 19);
		cmbHurricaneArea.TabIndex = 3;
		// 
		// lblHuffAreaUnits
		// 
		lblHuffAreaUnits.AutoSize = true;
		lblHuffAreaUnits.Location = new System.Drawing.Point(175, 38);
		lblHuffAreaUnits.Name = "lblHuffAreaUnits";
		lblHuffAreaUnits.Size = new System.Drawing.Size(37, 13);
		lblHuffAreaUnits.TabIndex = 42;
		lblHuffAreaUnits.Text = "sq. mi.";
		// 
		// txtT
		// 
		txtT.Caption = null;
		txtT.SetPasteFilterEnabled(false);
		txtT.Location = new System.Drawing.Point(103, 116);
		txtT.Name = "txtT";
		txtT.Size = new System.Drawing.Size(68, 19);
		txtT.TabIndex = 8;
		// 
		// lblMins3
		// 
		lblMins3.AutoSize = true;
		lblMins3.Location = new System.Drawing.Point(175, 146);
		lblMins3.Name = "lblMins3";
		lblMins3.Size = new System.Drawing.Size(43, 13);
		lblMins3.TabIndex = 46;
		lblMins3.Text = "minutes";
		// 
		// txtDt
		// 
		txtDt.Caption = null;
		txtDt.SetPasteFilterEnabled(false);
		txtDt.Location = new System.Drawing.Point(103, 143);
		txtDt.Name = "txtDt";
		txtDt.Size = new System.Drawing.Size(68, 19);
		txtDt.TabIndex = 9;
		// 
		// lblTimestep
		// 
		lblTimestep.Location = new System.Drawing.Point(3, 146);
		lblTimestep.Name = "lblTimestep";
		lblTimestep.Size = new System.Drawing.Size(95, 13);
		lblTimestep.TabIndex = 43;
		lblTimestep.Text = "Time step";
		lblTimestep.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// lblIntenseBegins
		// 
		lblIntenseBegins.Location = new System.Drawing.Point(3, 119);
		lblIntenseBegins.Name = "lblIntenseBegins";
		lblIntenseBegins.Size = new System.Drawing.Size(95, 13);
		lblIntenseBegins.TabIndex = 42;
		lblIntenseBegins.Text = "Intense begins";
		lblIntenseBegins.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// txtHp
		// 
		txtHp.Caption = null;
		txtHp.SetPasteFilterEnabled(false);
		txtHp.Location = new System.Drawing.Point(103, 62);
		txtHp.Name = "txtHp";
		txtHp.Size = new System.Drawing.Size(68, 19);
		txtHp.TabIndex = 6;
		// 
		// lblDepth
		// 
		lblDepth.Location = new System.Drawing.Point(3, 11);
		lblDepth.Name = "lblDepth";
		lblDepth.Size = new System.Drawing.Size(95, 13);
		lblDepth.TabIndex = 3;
		lblDepth.Text = "Total rainfall";
		lblDepth.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// lblMins
		// 
		lblMins.AutoSize = true;
		lblMins.Location = new System.Drawing.Point(175, 92);
		lblMins.Name = "lblMins";
		lblMins.Size = new System.Drawing.Size(43, 13);
		lblMins.TabIndex = 40;
		lblMins.Text = "minutes";
		// 
		// lblDepthUnit
		// 
		lblDepthUnit.AutoSize = true;
		lblDepthUnit.Location = new System.Drawing.Point(175, 11);
		lblDepthUnit.Name = "lblDepthUnit";
		lblDepthUnit.Size = new System.Drawing.Size(23, 13);
		lblDepthUnit.TabIndex = 2;
		lblDepthUnit.Text = "mm";
		// 
		// txtD
		// 
		txtD.Caption = null;
		txtD.SetPasteFilterEnabled(false);
		txtD.Location = new System.Drawing.Point(103, 89);
		txtD.Name = "txtD";
		txtD.Size = new System.Drawing.Size(68, 19);
		txtD.TabIndex = 7;
		// 
		// lblIntenseDuration
		// 
		lblIntenseDuration.Location = new System.Drawing.Point(3, 92);
		lblIntenseDuration.Name = "lblIntenseDuration";
		lblIntenseDuration.Size = new System.Drawing.Size(95, 13);
		lblIntenseDuration.TabIndex = 37;
		lblIntenseDuration.Text = "Intense duration";
		lblIntenseDuration.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// lblIntenseRainfall
		// 
		lblIntenseRainfall.Location = new System.Drawing.Point(3, 65);
		lblIntenseRainfall.Name = "lblIntenseRainfall";
		lblIntenseRainfall.Size = new System.Drawing.Size(95, 13);
		lblIntenseRainfall.TabIndex = 28;
		lblIntenseRainfall.Text = "Intense rainfall";
		lblIntenseRainfall.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// lblMsg
		// 
		lblMsg.AutoSize = true;
		lblMsg.Location = new System.Drawing.Point(645, 215);
		lblMsg.Name = "lblMsg";
		lblMsg.Size = new System.Drawing.Size(27, 13);
		lblMsg.TabIndex = 51;
		lblMsg.Text = "Msg";
		// 
		// pnlDS
		// 
		pnlDS.BackColor = System.Drawing.Color.Transparent;
		pnlDS.Location = new System.Drawing.Point(250, 147);
		pnlDS.Name = "pnlDS";
		pnlDS.Size = new System.Drawing.Size(218, 118);
		pnlDS.TabIndex = 45;
		// 
		// gridChicago
		// 
		gridChicago.AllowUserToAddRows = false;
		gridChicago.AllowUserToDeleteRows = false;
		gridChicago.AllowUserToResizeColumns = false;
		gridChicago.AllowUserToResizeRows = false;
		gridChicago.BorderStyle = System.Windows.Forms.BorderStyle.None;
		gridChicago.ColumnHeadersHeight = 29;
		gridChicago.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
		gridChicago.Location = new System.Drawing.Point(252, 56);
		gridChicago.Name = "gridChicago";
		gridChicago.ReadOnly = true;
		gridChicago.RowHeadersVisible = false;
		gridChicago.RowHeadersWidth = 51;
		gridChicago.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		gridChicago.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
		gridChicago.Size = new System.Drawing.Size(210, 47);
		gridChicago.TabIndex = 3;
		// 
		// btnIDF
		// 
		btnIDF.Location = new System.Drawing.Point(401, 25);
		btnIDF.Name = "btnIDF";
		btnIDF.Size = new System.Drawing.Size(60, 23);
		btnIDF.TabIndex = 2;
		btnIDF.Text = "IDF...";
		// 
		// picChicago
		// 
		picChicago.Location = new System.Drawing.Point(294, 15);
		picChicago.Name = "picChicago";
		picChicago.Size = new System.Drawing.Size(68, 36);
		picChicago.TabIndex = 31;
		picChicago.TabStop = false;
		// 
		// gridTS
		// 
		gridTS.AllowUserToAddRows = false;
		gridTS.AllowUserToDeleteRows = false;
		gridTS.AllowUserToResizeColumns = false;
		gridTS.AllowUserToResizeRows = false;
		gridTS.BorderStyle = System.Windows.Forms.BorderStyle.None;
		gridTS.ColumnHeadersHeight = 29;
		gridTS.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
		gridTS.Location = new System.Drawing.Point(252, 272);
		gridTS.Name = "gridTS";
		gridTS.ReadOnly = true;
		gridTS.RowHeadersVisible = false;
		gridTS.RowHeadersWidth = 51;
		gridTS.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		gridTS.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
		gridTS.Size = new System.Drawing.Size(209, 188);
		gridTS.TabIndex = 48;
		// 
		// lblStormType
		// 
		lblStormType.AutoSize = true;
		lblStormType.Location = new System.Drawing.Point(12, 9);
		lblStormType.Name = "lblStormType";
		lblStormType.Size = new System.Drawing.Size(34, 13);
		lblStormType.TabIndex = 41;
		lblStormType.Text = "Type:";
		// 
		// lstStormType
		// 
		lstStormType.CheckBoxDataMember = "";
		lstStormType.IntegralHeight = false;
		lstStormType.Location = new System.Drawing.Point(15, 25);
		lstStormType.Name = "lstStormType";
		lstStormType.ShowFocusRect = true;
		lstStormType.Size = new System.Drawing.Size(228, 435);
		lstStormType.TabIndex = 1;
		// 
		// btnCancel
		// 
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(911, 518);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 60;
		btnCancel.Text = "&Cancel";
		// 
		// btnOK
		// 
		btnOK.Location = new System.Drawing.Point(830, 518);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 59;
		btnOK.Text = "&OK";
		// 
		// gridContextMenu
		// 
		gridContextMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] { copyCommand});
		// 
		// copyCommand
		// 
		copyCommand.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut(System.Windows.Forms.Keys.C, System.Windows.Forms.Keys.Control);
		copyCommand.Properties.Text = "Copy";
		// 
		// FormDesignStorm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(1481, 750);
		this.Controls.Add(pnlDS);
		this.Controls.Add(gridChicago);
		this.Controls.Add(btnIDF);
		this.Controls.Add(btnCancel);
		this.Controls.Add(btnOK);
		this.Controls.Add(picChicago);
		this.Controls.Add(lblName);
		this.Controls.Add(txtName);
		this.Controls.Add(pnlHidden);
		this.Controls.Add(lblMsg);
		this.Controls.Add(gridTS);
		this.Controls.Add(lblStormType);
		this.Controls.Add(lstStormType);
		this.MinimumSize = new System.Drawing.Size(888, 406);
		this.Name = "FormDesignStorm";
		this.Text = "FormDesignStorm";
		pnlHidden.ResumeLayout(false);
		pnlHidden.PerformLayout();
		((System.ComponentModel.ISupportInitialize)gridChicago).EndInit();
		((System.ComponentModel.ISupportInitialize)picChicago).EndInit();
		((System.ComponentModel.ISupportInitialize)gridTS).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	private ComboBoxWithDefaultText cmbDummy2;
	private ComboBoxWithDefaultText cmbDummy;
	private ComboBoxWithDefaultText cmbEdmontonReturnPeriods;
	private CaptionTextBox txtHt;
	private CaptionTextBox txtDp;
	private ComboBoxWithDefaultText cmbSCSInterval;
	private ComboBoxWithDefaultText cmbSCSDuration;
	private ComboBoxWithDefaultText cmbCalgaryDuration;
	private ComboBoxWithDefaultText cmbAESType;
	private ComboBoxWithDefaultText cmbSASCSType;
	private ComboBoxWithDefaultText cmbSCSType;
	private ComboBoxWithDefaultText cmbTimminsArea;
	private CaptionTextBox txtR;
	private System.Windows.Forms.Label lblDuration;
	private System.Windows.Forms.Label lblr;
	private System.Windows.Forms.Label lblkm2;
	private ComboBoxWithDefaultText cmbHurricaneArea;
	private System.Windows.Forms.Label lblHuffAreaUnits;
	private System.Windows.Forms.Label lblDepthUnit;
	private System.Windows.Forms.PictureBox picChicago;
	private System.Windows.Forms.Label lblDurationUnits;
	private CaptionTextBox txtHuffDuration;
	private Nevron.UI.WinForm.Controls.NButton btnOK;
	private Nevron.UI.WinForm.Controls.NButton btnCancel;
	private System.Windows.Forms.Label lblDepth;
	private System.Windows.Forms.Label lblStormType;
	private ComboBoxWithDefaultText cmbNevadaType;
	private ComboBoxWithDefaultText cmbCaliforniaType;
	private ComboBoxWithDefaultText cmbMSEType;
	private ComboBoxWithDefaultText cmbNRCCType;
	private ComboBoxWithDefaultText cmbEdmontonType;
}
