#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Nevron.UI.WinForm.Controls;
using PCSWMM;

#endregion

public partial class FormSensitivity : System.Windows.Forms.Form
{
	#region PlotType enum

	public enum PlotType : int
	{
		Max = 0,
		Min = 1,
		Mean = 2,
		Total = 3
	}

	#endregion

	/// <summary>
	/// Values are distinct bits, so layouts can be combined with bitwise OR.
	/// </summary>
	internal enum PanelLayout
	{
		Observed = 1,
		Simulated = 2,
		Error = 4
	}

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSensitivity));
		this.lblTitle = new System.Windows.Forms.Label();
		this.lstAttributes = new System.Windows.Forms.TreeView();
		this.btnNext = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.tvwProject = new ProjectTreeView();
		this.pnlOutside = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.sbarH = new Nevron.UI.WinForm.Controls.NHScrollBar();
		this.pnlInside = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.spltMain = new System.Windows.Forms.SplitContainer();
		this.barCommands = new StyledToolbar();
		this.AddCommand2 = new Nevron.UI.WinForm.Controls.NCommand();
		this.AddItemCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.control4_0 = new Control4();
		this.ntpTuning = new Nevron.UI.WinForm.Controls.NTabPage();
		this.ntpObjFn = new Nevron.UI.WinForm.Controls.NTabPage();
		this.objFn = new ObjFunction();
		this.ntpErrFn = new Nevron.UI.WinForm.Controls.NTabPage();
		this.errFn = new ErrFunction();
		this.ntpEvents = new Nevron.UI.WinForm.Controls.NTabPage();
		this.eventsManager = new EventsManager();
		this.barOptions = new StyledToolbar();
		this.MenuCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.MoveDownCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.BackStepCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.FilterTreeCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.RetryCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.ReportCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.ApplyCommand2 = new Nevron.UI.WinForm.Controls.NCommand();
		this.MoveUpCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.CopyCommand2 = new Nevron.UI.WinForm.Controls.NCommand();
		this.RunCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.ApplyAllCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.FullExtentCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.GraphCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.ApplyCommand3 = new Nevron.UI.WinForm.Controls.NCommand();
		this.MaxCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.MinCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.MeanCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.TotalCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.PauseCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.ConfirmRealizationCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.CancelRealizationCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.FilterCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.ExpandCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.barProgress = new Nevron.UI.WinForm.Controls.NProgressBar();
		this.calibrationWorker = new System.ComponentModel.BackgroundWorker();
		this.lblSummary = new System.Windows.Forms.Label();
		this.lblNotes = new System.Windows.Forms.Label();
		this.lblParas = new System.Windows.Forms.Label();
		this.chkObservedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.cmbRealization = new ItemGridControl();
		this.lblRealization = new System.Windows.Forms.Label();
		this.pnlOutside.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.spltMain)).BeginInit();
		this.spltMain.Panel1.SuspendLayout();
		this.spltMain.Panel2.SuspendLayout();
		this.spltMain.SuspendLayout();
		this.control4_0.SuspendLayout();
		this.ntpTuning.SuspendLayout();
		this.ntpObjFn.SuspendLayout();
		this.ntpErrFn.SuspendLayout();
		this.ntpEvents.SuspendLayout();
		this.SuspendLayout();
		// 
		// lblTitle
		// 
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.lblTitle.Location = new System.Drawing.Point(25, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new System.Drawing.Size(129, 13);
		this.lblTitle.TabIndex = 9;
		this.lblTitle.Text = "SRTC Calibration tool";
		// 
		// lstAttributes
		// 
		this.lstAttributes.CheckBoxes = true;
		this.lstAttributes.HideSelection = false;
		this.lstAttributes.Location = new System.Drawing.Point(28, 127);
		this.lstAttributes.Name = "lstAttributes";
		this.lstAttributes.Size = new System.Drawing.Size(233, 224);
		this.lstAttributes.TabIndex = 1;
		this.lstAttributes.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.lstAttributes_AfterCheck);
		// 
		// btnNext
		// 
		this.btnNext.Location = new System.Drawing.Point(364, 328);
		this.btnNext.Name = "btnNext";
		this.btnNext.Size = new System.Drawing.Size(75, 23);
		this.btnNext.TabIndex = 3;
		this.btnNext.Text = "Next";
		this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
		// 
		// btnCancel
		// 
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(445, 328);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 4;
		this.btnCancel.Text = "Cancel";
		// 
		// tvwProject
		// 
		this.tvwProject.AllowDrop = true;
		this.tvwProject.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tvwProject.HideSelection = false;
		this.tvwProject.ImageIndex = 0;
		this.tvwProject.Indent = 8;
		this.tvwProject.Location = new System.Drawing.Point(0, 0);
		this.tvwProject.Name = "tvwProject";
		this.tvwProject.SelectedImageIndex = 0;
		this.tvwProject.ShowPlusMinus = false;
		this.tvwProject.ShowRootLines = false;
		this.tvwProject.Size = new System.Drawing.Size(229, 528);
		this.tvwProject.TabIndex = 8;
		this.tvwProject.TabStop = false;
		this.tvwProject.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvwProject_NodeMouseClick);
		this.tvwProject.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvwProject_MouseDown);
		// 
		// pnlOutside
		// 
		this.pnlOutside.Controls.Add(this.sbarH);
		this.pnlOutside.Controls.Add(this.pnlInside);
		this.pnlOutside.Dock = System.Windows.Forms.DockStyle.Fill;
		this.pnlOutside.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
		this.pnlOutside.Location = new System.Drawing.Point(0, 0);
		this.pnlOutside.Name = "pnlOutside";
		this.pnlOutside.Size = new System.Drawing.Size(379, 169);
		this.pnlOutside.TabIndex = 9;
		this.pnlOutside.Text = "nuiPanel1";
		this.pnlOutside.UseCustomScrollBars = true;
		// 
		// sbarH
		// 
		this.sbarH.Location = new System.Drawing.Point(5, 110);
		this.sbarH.MinimumSize = new System.Drawing.Size(34, 17);
		this.sbarH.Name = "sbarH";
		this.sbarH.Size = new System.Drawing.Size(357, 17);
		this.sbarH.SmallChange = 5;
		this.sbarH.TabIndex = 2;
		this.sbarH.Text = "nhScrollBar1";
		this.sbarH.ValueChanged += new Nevron.UI.WinForm.Controls.ScrollBarEventHandler(this.sbarH_ValueChanged);
		// 
		// pnlInside
		// 
		this.pnlInside.Border.Style = Nevron.UI.BorderStyle3D.Flat;
		this.pnlInside.FillInfo.Draw = false;
		this.pnlInside.Location = new System.Drawing.Point(19, 3);
		this.pnlInside.Name = "pnlInside";
		this.pnlInside.Size = new System.Drawing.Size(268, 88);
		this.pnlInside.TabIndex = 1;
		this.pnlInside.Text = "nuiPanel1";
		this.pnlInside.UseCustomScrollBars = true;
		// 
		// spltMain
		// 
		this.spltMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
		this.spltMain.IsSplitterFixed = true;
		this.spltMain.Location = new System.Drawing.Point(766, 49);
		this.spltMain.Name = "spltMain";
		// 
		// spltMain.Panel1
		// 
		this.spltMain.Panel1.Controls.Add(this.tvwProject);
		// 
		// spltMain.Panel2
		// 
		this.spltMain.Panel2.Controls.Add(this.barCommands);
		this.spltMain.Panel2.Controls.Add(this.control4_0);
		this.spltMain.Size = new System.Drawing.Size(859, 528);
		this.spltMain.SplitterDistance = 229;
		this.spltMain.SplitterWidth = 1;
		this.spltMain.TabIndex = 7;
		this.spltMain.TabStop = false;
		// 
		// barCommands
		// 
		this.barCommands.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.AddCommand2});
		this.barCommands.HasGripper = false;
		this.barCommands.ImageSize = new System.Drawing.Size(24, 24);
		this.barCommands.Location = new System.Drawing.Point(474, 290);
		this.barCommands.Name = "barCommands";
		this.barCommands.Size = new System.Drawing.Size(47, 34);
		this.barCommands.Text = "nToolbar1";
		// 
		// AddCommand2
		// 
		this.AddCommand2.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.AddItemCommand});
		this.AddCommand2.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.add24;
		this.AddCommand2.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.DropDown;
		// 
		// control4_0
		// 
		this.control4_0.CloseTabOnMiddleClick = false;
		this.control4_0.Controls.Add(this.ntpEvents);
		this.control4_0.Controls.Add(this.ntpTuning);
		this.control4_0.Controls.Add(this.ntpObjFn);
		this.control4_0.Controls.Add(this.ntpErrFn);
		this.control4_0.HasArrows = false;
		this.control4_0.Location = new System.Drawing.Point(3, 326);
		this.control4_0.Name = "ntc";
		this.control4_0.Padding = new System.Windows.Forms.Padding(4, 29, 4, 4);
		this.control4_0.Selectable = true;
		this.control4_0.SelectedIndex = 3;
		this.control4_0.ShowFocusRect = false;
		this.control4_0.Size = new System.Drawing.Size(387, 202);
		this.control4_0.TabCurveWidth = 0;
		this.control4_0.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.FitContents;
		this.control4_0.TabIndex = 0;
		// 
		// ntpTuning
		// 
		this.ntpTuning.Controls.Add(this.pnlOutside);
		this.ntpTuning.Location = new System.Drawing.Point(4, 29);
		this.ntpTuning.Name = "ntpTuning";
		this.ntpTuning.Size = new System.Drawing.Size(379, 169);
		this.ntpTuning.TabIndex = 1;
		this.ntpTuning.Text = "Radio Tuning";
		// 
		// ntpObjFn
		// 
		this.ntpObjFn.Controls.Add(this.objFn);
		this.ntpObjFn.Location = new System.Drawing.Point(4, 29);
		this.ntpObjFn.Name = "ntpObjFn";
		this.ntpObjFn.Size = new System.Drawing.Size(379, 169);
		this.ntpObjFn.TabIndex = 2;
		this.ntpObjFn.Text = "Objective Fns";
		// 
		// objFn
		// 
		this.objFn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
		this.objFn.Dock = System.Windows.Forms.DockStyle.Fill;
		this.objFn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
		this.objFn.Location = new System.Drawing.Point(0, 0);
		this.objFn.Name = "objFn";
		this.objFn.Size = new System.Drawing.Size(379, 169);
		this.objFn.TabIndex = 0;
		// 
		// ntpErrFn
		// 
		this.ntpErrFn.Controls.Add(this.errFn);
		this.ntpErrFn.Location = new System.Drawing.Point(4, 29);
		this.ntpErrFn.Name = "ntpErrFn";
		this.ntpErrFn.Size = new System.Drawing.Size(379, 169);
		this.ntpErrFn.TabIndex = 3;
		this.ntpErrFn.Text = "Error Fns";
		// 
		// errFn
		// 
		this.errFn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
		this.errFn.Dock = System.Windows.Forms.DockStyle.Fill;
		this.errFn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
		this.errFn.Location = new System.Drawing.Point(0, 0);
		this.errFn.Name = "errFn";
		this.errFn.Size = new System.Drawing.Size(379, 169);
		this.errFn.TabIndex = 0;
		// 
		// ntpEvents
		// 
		this.ntpEvents.Controls.Add(this.eventsManager);
		this.ntpEvents.Location = new System.Drawing.Point(4, 29);
		this.ntpEvents.Name = "ntpEvents";
		this.ntpEvents.Size = new System.Drawing.Size(379, 169);
		this.ntpEvents.TabIndex = 4;
		this.ntpEvents.Text = "Events";
		// 
		// eventsManager
		// 
		this.eventsManager.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
		this.eventsManager.Dock = System.Windows.Forms.DockStyle.Fill;
		this.eventsManager.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
		this.eventsManager.Location = new System.Drawing.Point(0, 0);
		this.eventsManager.Name = "eventsManager";
		this.eventsManager.Size = new System.Drawing.Size(379, 169);
		this.eventsManager.TabIndex = 0;
		// 
		// barOptions
		// 
		this.barOptions.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.MenuCommand,
        this.ApplyCommand2,
        this.MoveUpCommand,
        this.CopyCommand2,
        this.RunCommand,
        this.ApplyAllCommand,
        this.FullExtentCommand,
        this.GraphCommand,
        this.ApplyCommand3,
        this.PauseCommand,
        this.ConfirmRealizationCommand,
        this.CancelRealizationCommand,
        this.FilterCommand});
		this.barOptions.Location = new System.Drawing.Point(812, 9);
		this.barOptions.Name = "barOptions";
		this.barOptions.Size = new System.Drawing.Size(469, 34);
		this.barOptions.Text = "nToolbar1";
		// 
		// MenuCommand
		// 
		this.MenuCommand.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.MoveDownCommand,
        this.BackStepCommand,
        this.FilterTreeCommand,
        this.RetryCommand,
        this.ReportCommand});
		this.MenuCommand.Properties.DropDownBehavior = Nevron.UI.WinForm.Controls.DropDownBehavior.ShowLeft;
		this.MenuCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.menu24;
		this.MenuCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.DropDown;
		this.MenuCommand.Properties.Text = "Menu";
		// 
		// MoveDownCommand
		// 
		this.MoveDownCommand.Properties.Text = "Open Observed Time Series...";
		// 
		// BackStepCommand
		// 
		this.BackStepCommand.Properties.BeginGroup = true;
		this.BackStepCommand.Properties.Text = "Show Error";
		// 
		// FilterTreeCommand
		// 
		this.FilterTreeCommand.Properties.Text = "Filter Selection Tree List";
		// 
		// RetryCommand
		// 
		this.RetryCommand.Properties.Text = "Thick Lines";
		// 
		// ReportCommand
		// 
		this.ReportCommand.Properties.BeginGroup = true;
		this.ReportCommand.Properties.Text = "Show Events";
		// 
		// ApplyCommand2
		// 
		this.ApplyCommand2.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.ApplyCommand2_Click);
		// 
		// MoveUpCommand
		// 
		this.MoveUpCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.openProject24;
		this.MoveUpCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.MoveUpCommand_Click);
		// 
		// CopyCommand2
		// 
		this.CopyCommand2.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.copy24;
		// 
		// RunCommand
		// 
		this.RunCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.run24;
		this.RunCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.RunCommand_Click);
		// 
		// ApplyAllCommand
		// 
		this.ApplyAllCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.save24;
		this.ApplyAllCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.SaveResultsCommand_Click);
		// 
		// FullExtentCommand
		// 
		this.FullExtentCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.fullExtent24;
		this.FullExtentCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.ResetZoomCommand_Click);
		// 
		// GraphCommand
		// 
		this.GraphCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.Graph24;
		this.GraphCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.GraphCommand_Click);
		// 
		// ApplyCommand3
		// 
		this.ApplyCommand3.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.MaxCommand,
        this.MinCommand,
        this.MeanCommand,
        this.TotalCommand});
		this.ApplyCommand3.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.ObsVsComp;
		this.ApplyCommand3.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.ApplyCommand3_Click);
		// 
		// MaxCommand
		// 
		this.MaxCommand.Properties.Text = "Max";
		this.MaxCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.MaxCommand_Click);
		// 
		// MinCommand
		// 
		this.MinCommand.Properties.Text = "Min";
		// 
		// MeanCommand
		// 
		this.MeanCommand.Properties.Text = "Mean";
		this.MeanCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.MeanCommand_Click);
		// 
		// TotalCommand
		// 
		this.TotalCommand.Properties.Text = "Total";
		this.TotalCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.TotalCommand_Click);
		// 
		// PauseCommand
		// 
		this.PauseCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.report24;
		// 
		// FilterCommand
		// 
		this.FilterCommand.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.ExpandCommand});
		this.FilterCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.filter24;
		this.FilterCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.DropDown;
		// 
		// barProgress
		// 
		this.barProgress.Location = new System.Drawing.Point(432, 14);
		this.barProgress.Name = "barProgress";
		this.barProgress.Size = new System.Drawing.Size(374, 22);
		this.barProgress.TabIndex = 6;
		this.barProgress.TabStop = false;
		this.barProgress.Text = "nProgressBar1";
		// 
		// calibrationWorker
		// 
		this.calibrationWorker.WorkerSupportsCancellation = true;
		// 
		// lblSummary
		// 
		this.lblSummary.AutoSize = true;
		this.lblSummary.BackColor = System.Drawing.Color.Transparent;
		this.lblSummary.Location = new System.Drawing.Point(267, 127);
		this.lblSummary.Name = "lblSummary";
		this.lblSummary.Size = new System.Drawing.Size(65, 13);
		this.lblSummary.TabIndex = 31;
		this.lblSummary.Text = "place holder";
		// 
		// lblNotes
		// 
		this.lblNotes.AutoSize = true;
		this.lblNotes.BackColor = System.Drawing.Color.Transparent;
		this.lblNotes.Location = new System.Drawing.Point(25, 40);
		this.lblNotes.Name = "lblNotes";
		this.lblNotes.Size = new System.Drawing.Size(65, 13);
		this.lblNotes.TabIndex = 30;
		this.lblNotes.Text = "place holder";
		// 
		// lblParas
		// 
		this.lblParas.AutoSize = true;
		this.lblParas.BackColor = System.Drawing.Color.Transparent;
		this.lblParas.Location = new System.Drawing.Point(25, 111);
		this.lblParas.Name = "lblParas";
		this.lblParas.Size = new System.Drawing.Size(111, 13);
		this.lblParas.TabIndex = 32;
		this.lblParas.Text = "Uncertain parameters:";
		// 
		// chkObservedOnly
		// 
		this.chkObservedOnly.ButtonProperties.BorderOffset = 2;
		this.chkObservedOnly.Location = new System.Drawing.Point(270, 305);
		this.chkObservedOnly.Name = "chkObservedOnly";
		this.chkObservedOnly.Size = new System.Drawing.Size(250, 17);
		this.chkObservedOnly.TabIndex = 2;
		this.chkObservedOnly.Text = "Calibrate to observed locations only";
		this.chkObservedOnly.CheckedChanged += new System.EventHandler(this.chkObservedOnly_CheckedChanged);
		// 
		// cmbRealization
		// 
		this.cmbRealization.Location = new System.Drawing.Point(337, 280);
		this.cmbRealization.Name = "cmbRealization";
		this.cmbRealization.Size = new System.Drawing.Size(55, 21);
		this.cmbRealization.TabIndex = 34;
		// 
		// lblRealization
		// 
		this.lblRealization.AutoSize = true;
		this.lblRealization.BackColor = System.Drawing.Color.Transparent;
		this.lblRealization.Location = new System.Drawing.Point(267, 282);
		this.lblRealization.Name = "lblRealization";
		this.lblRealization.Size = new System.Drawing.Size(65, 13);
		this.lblRealization.TabIndex = 35;
		this.lblRealization.Text = "place holder";
		// 
		// FormSensitivity
		// 
		this.AcceptButton = this.btnNext;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.btnCancel;
		this.ClientSize = new System.Drawing.Size(1475, 618);
		this.Controls.Add(this.lblRealization);
		this.Controls.Add(this.cmbRealization);
		this.Controls.Add(this.chkObservedOnly);
		this.Controls.Add(this.lblParas);
		this.Controls.Add(this.lblSummary);
		this.Controls.Add(this.lblNotes);
		this.Controls.Add(this.barProgress);
		this.Controls.Add(this.barOptions);
		this.Controls.Add(this.spltMain);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.btnNext);
		this.Controls.Add(this.lstAttributes);
		this.Controls.Add(this.lblTitle);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		this.KeyPreview = true;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "FormSensitivity";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Sensitivity Analysis";
		this.Load += new System.EventHandler(this.FormSensitivity_Load);
		this.Shown += new System.EventHandler(this.FormSensitivity_Shown);
		this.Resize += new System.EventHandler(this.FormSensitivity_Resize);
		this.pnlOutside.ResumeLayout(false);
		this.spltMain.Panel1.ResumeLayout(false);
		this.spltMain.Panel2.ResumeLayout(false);
		this.spltMain.Panel2.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.spltMain)).EndInit();
		this.spltMain.ResumeLayout(false);
		this.control4_0.ResumeLayout(false);
		this.ntpTuning.ResumeLayout(false);
		this.ntpObjFn.ResumeLayout(false);
		this.ntpErrFn.ResumeLayout(false);
		this.ntpEvents.ResumeLayout(false);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#region Delegate classes

	private delegate void StepHandler(int value);
	private delegate void CountHandler(int value);
	private delegate void CompletedHandler();

	#endregion

	#region Nested type: StepCounter

	private sealed class StepCounter
	{
		public int stepCount;
		public FormSensitivity owner;

		public StepCounter()
		{
		}

		/// <summary>
		/// Requires owner to be set first; a null owner throws here.
		/// </summary>
		internal void IncrementAndNotify()
		{
			// Each call advances the count by exactly one and pushes the new total to the owning
			// form's progress bar, so the bar's maximum must match the number of increments a run
			// makes.
			this.stepCount = this.stepCount + 1;
			this.owner.SetProgressValue(this.stepCount);
		}
	}

	#endregion

	internal static void NoOpOne()
	{
	}
	internal static void NoOpTwo()
	{
	}
	internal static void NoOpThree()
	{
	}
}

public class ParameterSpec
{
	public string label;
	public int minimum;
	public int maximum;
	public int decimals;
	public ParameterSpec(string labelText, int minimumValue, int maximumValue)
	{
		this.label = labelText;
		this.minimum = minimumValue;
		this.maximum = maximumValue;
		// Decimals always start at four; the constructor takes no precision argument.
		this.decimals = 4;
	}
}

public class IndexHolder
{
	public int index;
	public int low;
	public int high;
	public IndexHolder(int value)
	{
		this.index = value;
	}
}
