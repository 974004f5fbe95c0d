/*
 * Lays out the chart control: two charts that both fill the main panel, a tab strip of function
 * pages below, a left panel and a hide button, with their mouse, resize and tab events wired.
 * SetSubsetLabel names one plotted series, and WriteTimeSeriesFile saves a series as tab-separated
 * text under two comment header lines.
 */
using Gigasoft.ProEssentials;
using Nevron.System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using PCSWMM;
  public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
  {
    /// <summary>
    /// Each container's layout is suspended before its sizes and positions are set and resumed at
    /// the end, and the grid's setup sits between BeginInit and EndInit.
    /// </summary>
    private void InitializeComponent()
    {
      DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
      DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
      DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
      this.pnlMain = new NUIPanel();
      this.lblError = new System.Windows.Forms.Label();
      this.Graph = new GraphImageCache();
      this.graphScatter = new Gigasoft.ProEssentials.Pesgo();
      this.functionsPanel = new NUIPanel();
      this.fnTabs = new Control4();
      this.ntpObjective = new NTabPage();
      this.objFn = new PCSWMM.ObjFunction();
      this.ntpError = new NTabPage();
      this.errFn = new ErrFunction();
      this.ntpStorage = new NTabPage();
      this.storageFn = new StorageFunction();
      this.ntpEdit = new NTabPage();
      this.editControl = new EditControl();
      this.ntpEvents = new NTabPage();
      this.EventsManager = new EventsManager();
      this.ntpScatter = new NTabPage();
      this.cmbDelta = new ItemGridControl();
      this.lblDelta = new System.Windows.Forms.Label();
      this.dgvEvents = new ScrollableDataGridView();
      this.barSRTC = new StyledToolbar();
      this.CommandSrtcRun = new NCommand();
      this.lblCalibration = new System.Windows.Forms.Label();
      this.cmbScatter = new ItemGridControl();
      this.cmbScatterType = new ItemGridControl();
      this.lblScatter = new System.Windows.Forms.Label();
      this.lblScatterType = new System.Windows.Forms.Label();
      this.ntpPattern = new NTabPage();
      this.ntpDuration = new NTabPage();
      this.ntpData = new NTabPage();
      this.data = new DataTab();
      this.CommandEventsRefresh = new NCommand();
      this.btnHideFn = new NButton();
      this.label22 = new System.Windows.Forms.Label();
      this.pnlLeft = new NUIPanel();
      this.idfTab2 = new NTabPage();
      this.idfTab = new PCSWMM.IDFTab();
      (this.pnlMain).SuspendLayout();
      (this.functionsPanel).SuspendLayout();
      (this.fnTabs).SuspendLayout();
      (this.ntpObjective).SuspendLayout();
      (this.ntpError).SuspendLayout();
      (this.ntpStorage).SuspendLayout();
      (this.ntpEdit).SuspendLayout();
      (this.ntpEvents).SuspendLayout();
      (this.ntpScatter).SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dgvEvents)).BeginInit();
      (this.ntpData).SuspendLayout();
      (this.idfTab2).SuspendLayout();
      (this).SuspendLayout();
      //
      // pnlMain
      //
      (this.pnlMain).Controls.Add(this.lblError);
      (this.pnlMain).Controls.Add(this.Graph);
      (this.pnlMain).Controls.Add(this.graphScatter);
      (this.pnlMain.FillInfo).Draw = false;
      (this.pnlMain).Location = new System.Drawing.Point(211, 22);
      (this.pnlMain).Name = "pnlMain";
      (this.pnlMain).Size = new System.Drawing.Size(621, 359);
      (this.pnlMain).TabIndex = 0;
      (this.pnlMain).Text = "nuiPanel1";
      this.pnlMain.UseCustomScrollBars = true;
      //
      // lblError
      //
      (this.lblError).AutoSize = true;
      (this.lblError).BackColor = System.Drawing.Color.Transparent;
      (this.lblError).Location = new System.Drawing.Point(290, 103);
      (this.lblError).Name = "lblError";
      (this.lblError).Size = new System.Drawing.Size(0, 13);
      (this.lblError).TabIndex = 34;
      //
      // Graph
      //
      Graph.ImageDirty = true;
      (this.Graph).Dock = System.Windows.Forms.DockStyle.Fill;
      Graph.Mode = YesNo.Value0;
      (this.Graph).Location = new System.Drawing.Point(0, 0);
      (this.Graph).Name = GraphSection;
      Graph.CursorColor = Color.Empty;
      (this.Graph).Size = new System.Drawing.Size(619, 357);
      (this.Graph).TabIndex = 6;
      Graph.PeDataHotSpot += new Pesgo.DataHotSpotEventHandler(this.Graph_PeDataHotSpot);
      (this.Graph).MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Graph_MouseDoubleClick);
      (this.Graph).MouseDown += new System.Windows.Forms.MouseEventHandler(this.Graph_MouseDown);
      (this.Graph).MouseMove += new System.Windows.Forms.MouseEventHandler(this.Graph_MouseMove);
      (this.Graph).MouseUp += new System.Windows.Forms.MouseEventHandler(this.Graph_MouseUp);
      //
      // graphScatter
      //
      (this.graphScatter).BackColor = System.Drawing.Color.White;
      (this.graphScatter).Dock = System.Windows.Forms.DockStyle.Fill;
      (this.graphScatter).Location = new System.Drawing.Point(0, 0);
      (this.graphScatter).Name = "graphScatter";
      (this.graphScatter).Size = new System.Drawing.Size(619, 357);
      (this.graphScatter).TabIndex = 18;
      (this.graphScatter).MouseDown += new System.Windows.Forms.MouseEventHandler(this.graphScatter_MouseDown);
      (this.graphScatter).MouseUp += new System.Windows.Forms.MouseEventHandler(this.graphScatter_MouseUp);
      //
      // functionsPanel
      //
      (this.functionsPanel).Controls.Add(this.fnTabs);
      (this.functionsPanel).Location = new System.Drawing.Point(211, 387);
      (this.functionsPanel).Name = "pnlFns";
      (this.functionsPanel).Size = new System.Drawing.Size(958, 278);
      (this.functionsPanel).TabIndex = 0;
      (this.functionsPanel).Text = "nuiPanel1";
      this.functionsPanel.UseCustomScrollBars = true;
      //
      // fnTabs
      //
      this.fnTabs.CloseTabOnMiddleClick = false;
      (this.fnTabs).Controls.Add(this.ntpObjective);
      (this.fnTabs).Controls.Add(this.ntpError);
      (this.fnTabs).Controls.Add(this.ntpStorage);
      (this.fnTabs).Controls.Add(this.ntpEdit);
      (this.fnTabs).Controls.Add(this.ntpEvents);
      (this.fnTabs).Controls.Add(this.ntpScatter);
      (this.fnTabs).Controls.Add(this.ntpPattern);
      (this.fnTabs).Controls.Add(this.ntpDuration);
      (this.fnTabs).Controls.Add(this.ntpData);
      (this.fnTabs).Controls.Add(this.idfTab2);
      this.fnTabs.HasArrows = false;
      (this.fnTabs).Location = new System.Drawing.Point(-1, 0);
      (this.fnTabs).Name = "ntc";
      (this.fnTabs).Padding = new System.Windows.Forms.Padding(4, 29, 4, 4);
      this.fnTabs.Selectable = true;
      this.fnTabs.SelectedIndex = 9;
      this.fnTabs.ShowFocusRect = false;
      (this.fnTabs).Size = new System.Drawing.Size(874, 277);
      this.fnTabs.TabCurveWidth = 0;
      this.fnTabs.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.None;
      (this.fnTabs).TabIndex = 0;
      this.fnTabs.SelectedTabChanged += new System.EventHandler(this.functionTabs_SelectedTabChanged);
      //
      // ntpObjective
      //
      (this.ntpObjective).Controls.Add(this.objFn);
      (this.ntpObjective).Location = new System.Drawing.Point(4, 29);
      (this.ntpObjective).Name = "ntpObjective";
      (this.ntpObjective).Size = new System.Drawing.Size(866, 244);
      (this.ntpObjective).TabIndex = 1;
      (this.ntpObjective).Text = "Objective Fns";
      //
      // objFn
      //
      (this.objFn).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
      (this.objFn).Dock = System.Windows.Forms.DockStyle.Fill;
      (this.objFn).ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      (this.objFn).Location = new System.Drawing.Point(0, 0);
      (this.objFn).Margin = new System.Windows.Forms.Padding(4);
      (this.objFn).Name = "objFn";
      (this.objFn).Size = new System.Drawing.Size(866, 244);
      (this.objFn).TabIndex = 0;
      //
      // ntpError
      //
      (this.ntpError).Controls.Add(this.errFn);
      (this.ntpError).Location = new System.Drawing.Point(4, 29);
      (this.ntpError).Name = "ntpError";
      (this.ntpError).Size = new System.Drawing.Size(950, 244);
      (this.ntpError).TabIndex = 2;
      (this.ntpError).Text = "Error Fns";
      //
      // errFn
      //
      (this.errFn).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
      (this.errFn).Dock = System.Windows.Forms.DockStyle.Fill;
      (this.errFn).ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      (this.errFn).Location = new System.Drawing.Point(0, 0);
      (this.errFn).Margin = new System.Windows.Forms.Padding(4);
      (this.errFn).Name = "errFn";
      (this.errFn).Size = new System.Drawing.Size(950, 244);
      (this.errFn).TabIndex = 0;
      //
      // ntpStorage
      //
      (this.ntpStorage).Controls.Add(this.storageFn);
      (this.ntpStorage).Location = new System.Drawing.Point(4, 29);
      (this.ntpStorage).Name = "ntpStorage";
      (this.ntpStorage).Size = new System.Drawing.Size(950, 244);
      (this.ntpStorage).TabIndex = 3;
      (this.ntpStorage).Text = "Storage Fns";
      //
      // storageFn
      //
      (this.storageFn).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
      (this.storageFn).Dock = System.Windows.Forms.DockStyle.Fill;
      (this.storageFn).ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      (this.storageFn).Location = new System.Drawing.Point(0, 0);
      (this.storageFn).Margin = new System.Windows.Forms.Padding(4);
      (this.storageFn).Name = "storageFn";
      (this.storageFn).Size = new System.Drawing.Size(950, 244);
      (this.storageFn).TabIndex = 0;
      //
      // ntpEdit
      //
      (this.ntpEdit).Controls.Add(this.editControl);
      (this.ntpEdit).Location = new System.Drawing.Point(4, 29);
      (this.ntpEdit).Name = "ntpEdit";
      (this.ntpEdit).Size = new System.Drawing.Size(950, 244);
      (this.ntpEdit).TabIndex = 4;
      (this.ntpEdit).Text = "Edit Fns";
      //
      // editControl
      //
      (this.editControl).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
      (this.editControl).Dock = System.Windows.Forms.DockStyle.Fill;
      (this.editControl).ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      (this.editControl).Location = new System.Drawing.Point(0, 0);
      (this.editControl).Margin = new System.Windows.Forms.Padding(4);
      (this.editControl).Name = "editControl";
      (this.editControl).Size = new System.Drawing.Size(950, 244);
      (this.editControl).TabIndex = 0;
      //
      // ntpEvents
      //
      (this.ntpEvents).Controls.Add(this.EventsManager);
      (this.ntpEvents).Location = new System.Drawing.Point(4, 29);
      (this.ntpEvents).Name = "ntpEvents";
      (this.ntpEvents).Size = new System.Drawing.Size(950, 244);
      (this.ntpEvents).TabIndex = 7;
      (this.ntpEvents).Text = "Events";
      //
      // EventsManager
      //
      (this.EventsManager).BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
      (this.EventsManager).Dock = System.Windows.Forms.DockStyle.Fill;
      (this.EventsManager).ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      (this.EventsManager).Location = new System.Drawing.Point(0, 0);
      (this.EventsManager).Margin = new System.Windows.Forms.Padding(4);
      (this.EventsManager).Name = "EventsManager";
      (this.EventsManager).Size = new System.Drawing.Size(950, 244);
      (this.EventsManager).TabIndex = 20;
      //
      // ntpScatter
      //
      (this.ntpScatter).Controls.Add(this.cmbDelta);
      (this.ntpScatter).Controls.Add(this.lblDelta);
      (this.ntpScatter).Controls.Add(this.dgvEvents);
      (this.ntpScatter).Controls.Add(this.barSRTC);
      (this.ntpScatter).Controls.Add(this.lblCalibration);
      (this.ntpScatter).Controls.Add(this.cmbScatter);
      (this.ntpScatter).Controls.Add(this.cmbScatterType);
      (this.ntpScatter).Controls.Add(this.lblScatter);
      (this.ntpScatter).Controls.Add(this.lblScatterType);
      (this.ntpScatter).Location = new System.Drawing.Point(4, 29);
      (this.ntpScatter).Name = "ntpScatter";
      (this.ntpScatter).Size = new System.Drawing.Size(866, 244);
      (this.ntpScatter).TabIndex = 8;
      (this.ntpScatter).Text = "SRTC";
      //
      // cmbDelta
      //
      cmbDelta.IsHighlighted(false);
      cmbDelta.HighlightColor(Color.White);
      cmbDelta.Caption(null);
      cmbDelta.PopupWidth(154);
      cmbDelta.IsActive(true);
      (this.cmbDelta).Location = new System.Drawing.Point(322, 29);
      (this.cmbDelta).Name = "cmbDelta";
      (this.cmbDelta).Size = new System.Drawing.Size(154, 21);
      (this.cmbDelta).TabIndex = 40;
      //
      // lblDelta
      //
      (this.lblDelta).AutoSize = true;
      (this.lblDelta).BackColor = System.Drawing.Color.Transparent;
      (this.lblDelta).Location = new System.Drawing.Point(278, 33);
      (this.lblDelta).Name = "lblDelta";
      (this.lblDelta).Size = new System.Drawing.Size(38, 13);
      (this.lblDelta).TabIndex = 39;
      (this.lblDelta).Text = "Y-axis:";
      //
      // dgvEvents
      //
      (this.dgvEvents).AllowUserToAddRows = false;
      (this.dgvEvents).AllowUserToDeleteRows = false;
      (this.dgvEvents).AllowUserToResizeColumns = false;
      (this.dgvEvents).AllowUserToResizeRows = false;
      (this.dgvEvents).BackgroundColor = System.Drawing.Color.White;
      (this.dgvEvents).BorderStyle = System.Windows.Forms.BorderStyle.None;
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      (this.dgvEvents).ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
      (this.dgvEvents).ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
      dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
      dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
      (this.dgvEvents).DefaultCellStyle = dataGridViewCellStyle2;
      (this.dgvEvents).Location = new System.Drawing.Point(8, 136);
      (this.dgvEvents).Name = "dgvEvents";
      (this.dgvEvents).ReadOnly = true;
      dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      (this.dgvEvents).RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
      (this.dgvEvents).RowHeadersVisible = false;
      (this.dgvEvents).Size = new System.Drawing.Size(439, 105);
      (this.dgvEvents).TabIndex = 37;
      (this.dgvEvents).ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvEvents_ColumnHeaderMouseClick);
      //
      // barSRTC
      //
      ((this.barSRTC).Commands).AddRange(new NCommand[] { this.CommandSrtcRun });
      (this.barSRTC).HasGripper = false;
      (this.barSRTC).Location = new System.Drawing.Point(541, 78);
      (this.barSRTC).Name = "barSRTC";
      (this.barSRTC).Size = new System.Drawing.Size(70, 26);
      (this.barSRTC).Text = "nToolbar1";
      this.CommandSrtcRun.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.Always;
      this.CommandSrtcRun.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Text;
      this.CommandSrtcRun.Properties.Text = "Options";
      //
      // lblCalibration
      //
      (this.lblCalibration).AutoSize = true;
      (this.lblCalibration).BackColor = System.Drawing.Color.Transparent;
      (this.lblCalibration).Location = new System.Drawing.Point(646, 81);
      (this.lblCalibration).Name = "lblCalibration";
      (this.lblCalibration).Size = new System.Drawing.Size(82, 13);
      (this.lblCalibration).TabIndex = 33;
      (this.lblCalibration).Text = "Event summary:";
      //
      // cmbScatter
      //
      cmbScatter.IsHighlighted(false);
      cmbScatter.HighlightColor(Color.White);
      cmbScatter.Caption(null);
      cmbScatter.PopupWidth(212);
      cmbScatter.IsActive(true);
      (this.cmbScatter).Location = new System.Drawing.Point(60, 2);
      (this.cmbScatter).Name = "cmbScatter";
      (this.cmbScatter).Size = new System.Drawing.Size(212, 21);
      (this.cmbScatter).TabIndex = 22;
      //
      // cmbScatterType
      //
      cmbScatterType.IsHighlighted(false);
      cmbScatterType.HighlightColor(Color.White);
      cmbScatterType.Caption(null);
      cmbScatterType.PopupWidth(154);
      cmbScatterType.IsActive(true);
      (this.cmbScatterType).Location = new System.Drawing.Point(322, 2);
      (this.cmbScatterType).Name = "cmbScatterType";
      (this.cmbScatterType).Size = new System.Drawing.Size(154, 21);
      (this.cmbScatterType).TabIndex = 24;
      //
      // lblScatter
      //
      (this.lblScatter).AutoSize = true;
      (this.lblScatter).BackColor = System.Drawing.Color.Transparent;
      (this.lblScatter).Location = new System.Drawing.Point(6, 6);
      (this.lblScatter).Name = "lblScatter";
      (this.lblScatter).Size = new System.Drawing.Size(38, 13);
      (this.lblScatter).TabIndex = 20;
      (this.lblScatter).Text = "X-axis:";
      //
      // lblScatterType
      //
      (this.lblScatterType).AutoSize = true;
      (this.lblScatterType).BackColor = System.Drawing.Color.Transparent;
      (this.lblScatterType).Location = new System.Drawing.Point(278, 6);
      (this.lblScatterType).Name = "lblScatterType";
      (this.lblScatterType).Size = new System.Drawing.Size(38, 13);
      (this.lblScatterType).TabIndex = 23;
      (this.lblScatterType).Text = "Y-axis:";
      //
      // ntpPattern
      //
      (this.ntpPattern).Location = new System.Drawing.Point(4, 29);
      (this.ntpPattern).Name = "ntpPattern";
      (this.ntpPattern).Size = new System.Drawing.Size(950, 244);
      (this.ntpPattern).TabIndex = 5;
      (this.ntpPattern).Text = "Time Pattern Creator";
      //
      // ntpDuration
      //
      (this.ntpDuration).Location = new System.Drawing.Point(4, 29);
      (this.ntpDuration).Name = "ntpDuration";
      (this.ntpDuration).Size = new System.Drawing.Size(950, 244);
      (this.ntpDuration).TabIndex = 9;
      (this.ntpDuration).Text = "Exceedance Summary";
      //
      // ntpData
      //
      (this.ntpData).Controls.Add(this.data);
      (this.ntpData).Location = new System.Drawing.Point(4, 29);
      (this.ntpData).Name = "ntpData";
      (this.ntpData).Size = new System.Drawing.Size(866, 244);
      (this.ntpData).TabIndex = EventGridRightMargin;
      (this.ntpData).Text = "Data";
      //
      // data
      //
      (this.data).Dock = System.Windows.Forms.DockStyle.Fill;
      (this.data).Location = new System.Drawing.Point(0, 0);
      (this.data).Name = "data";
      (this.data).Size = new System.Drawing.Size(866, 244);
      (this.data).TabIndex = 0;
      this.CommandEventsRefresh.Properties.DropDownBehavior = Nevron.UI.WinForm.Controls.DropDownBehavior.AlwaysShowAll;
      this.CommandEventsRefresh.Properties.ImageInfo.Image = Resources._16_options;
      this.CommandEventsRefresh.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.Always;
      this.CommandEventsRefresh.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.ImageAndText;
      this.CommandEventsRefresh.Properties.Text = "Options";
      //
      // btnHideFn
      //
      (this.btnHideFn).Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      (this.btnHideFn).Location = new System.Drawing.Point(1303, 185);
      (this.btnHideFn).Margin = new System.Windows.Forms.Padding(0);
      (this.btnHideFn).Name = "btnHideFn";
      (this.btnHideFn).Size = new System.Drawing.Size(18, 18);
      (this.btnHideFn).TabIndex = 15;
      (this.btnHideFn).UseVisualStyleBackColor = false;
      (this.btnHideFn).Click += new System.EventHandler(this.btnHideFn_Click);
      //
      // label22
      //
      (this.label22).AutoSize = true;
      (this.label22).BackColor = System.Drawing.Color.Transparent;
      (this.label22).Location = new System.Drawing.Point(72, 68);
      (this.label22).Name = "label22";
      (this.label22).Size = new System.Drawing.Size(67, 13);
      (this.label22).TabIndex = 2;
      (this.label22).Text = "Max outflow:";
      //
      // pnlLeft
      //
      (this.pnlLeft.FillInfo).Draw = false;
      (this.pnlLeft).Location = new System.Drawing.Point(19, 23);
      (this.pnlLeft).Name = "pnlLeft";
      (this.pnlLeft).Size = new System.Drawing.Size(174, 592);
      (this.pnlLeft).TabIndex = 16;
      this.pnlLeft.UseCustomScrollBars = true;
      //
      // idfTab2
      //
      (this.idfTab2).Controls.Add(this.idfTab);
      (this.idfTab2).Location = new System.Drawing.Point(4, 29);
      (this.idfTab2).Name = "ntpIDF";
      (this.idfTab2).Size = new System.Drawing.Size(866, 244);
      (this.idfTab2).TabIndex = ExportDirectoryIndex;
      (this.idfTab2).Text = "IDF";
      //
      // idfTab
      //
      (this.idfTab).Dock = System.Windows.Forms.DockStyle.Fill;
      (this.idfTab).Location = new System.Drawing.Point(0, 0);
      (this.idfTab).Name = "idf";
      (this.idfTab).Size = new System.Drawing.Size(866, 244);
      (this.idfTab).TabIndex = 0;
      //
      // GigaChart
      //
      (this).AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      (this).AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      (this).Controls.Add(this.pnlLeft);
      (this).Controls.Add(this.functionsPanel);
      (this).Controls.Add(this.pnlMain);
      (this).Controls.Add(this.btnHideFn);
      (this).Name = "GigaChart";
      (this).Size = new System.Drawing.Size(1370, 693);
      (this).Resize += new System.EventHandler(this.GigaChart_Resize);
      (this.pnlMain).ResumeLayout(false);
      (this.pnlMain).PerformLayout();
      (this.functionsPanel).ResumeLayout(false);
      (this.fnTabs).ResumeLayout(false);
      (this.ntpObjective).ResumeLayout(false);
      (this.ntpError).ResumeLayout(false);
      (this.ntpStorage).ResumeLayout(false);
      (this.ntpEdit).ResumeLayout(false);
      (this.ntpEvents).ResumeLayout(false);
      (this.ntpScatter).ResumeLayout(false);
      (this.ntpScatter).PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dgvEvents)).EndInit();
      (this.ntpData).ResumeLayout(false);
      (this.idfTab2).ResumeLayout(false);
      (this).ResumeLayout(false);
    }
    private void SetSubsetLabel(ref GigaChart.ExportContext context)
    {
      // Falls back to the series ID when no label is found for the file path.
      string label = this.mainForm.gclass1_0.method_93(context.File.FilePath);
        if (label != null)
        {
            // context.Index must be a valid slot in SubsetLabels.
            this.Graph.PeString.SubsetLabels[context.Index] = label.Trim();
            return;
        }
      Graph.PeString.SubsetLabels[context.Index] = context.SeriesType.ID;
    }
    private static void WriteTimeSeriesFile(PCSWMM.TimeSeriesType series, string path, ref GigaChart.ExportRequest request)
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.AppendLine(";;" + FormTSEditor.BuildExportHeader());
      stringBuilder.AppendLine(string.Format(";;{0} {1}", series.ID, request.Kind.Name));
      // FileMode.Create overwrites any file already at path.
      using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
      {
        using (StreamWriter streamWriter = new StreamWriter(fileStream, AppHelpers.DefaultEncoding()))
        {
          // Time and Value are read by the same index, so Value must be at least as long as Time.
          for (int i = 0; i < series.Time.Length; i++)
          {
            // Hours have no leading zero, so 9 am is 9:00 and 3:05 pm is 15:05.
            stringBuilder.AppendLine(string.Format("{0}\t{1}\t{2}", series.Time[i].ToString("MM/dd/yyyy"), series.Time[i].ToString("H:mm"), series.Value[i]));
            // The buffer is flushed to the file whenever it passes 20000 characters, so memory
            // stays bounded on long series; the two header lines are written with the first flush.
            if (stringBuilder.Length > 20000)
            {
              streamWriter.Write(stringBuilder.ToString());
              stringBuilder = new StringBuilder();
            }
          }
          // The final partial buffer is kept in request.Name as well as written; for a short
          // series this is the whole text, headers included.
          request.Name = stringBuilder.ToString();
          streamWriter.Write(request.Name);
        }
      }
    }
  }
