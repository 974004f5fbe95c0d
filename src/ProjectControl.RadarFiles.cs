/*
 * Runs the radar-file panel of the project control. It lays the panel out by radar type, fills the
 * file grid from the main form's radar data manager, colours each row, and starts background
 * downloads on a timer. LoadRadarFile and LoadRadarData both lay out the labels and repopulate the
 * product combo, which refills the grid through RefreshFileList and FillFileTable; both then
 * record the data file's last write time, and ResetFileList clears this state again. Rows whose
 * column 3 holds -999 are the forecast rows that FillFileTable appends, ColorRow paints light
 * green and RemoveMarkedRows deletes.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

public partial class ProjectControl : UserControl, ITabHost
{
  /// <summary>
  /// Reads the date cell (column 1) of the first and last grid rows and returns them in order, so
  /// the result is right whether the grid is sorted ascending or descending. FillFileTable sorts
  /// descending, so the first row normally holds the later date. Example: first row 10:05 and last
  /// row 09:00 give start 09:00 and end 10:05. With no rows, the ref arguments are left untouched
  /// and false is returned.
  /// </summary>
  internal bool TryGetDateRange(ref DateTime startDate, ref DateTime endDate)
  {
    bool flag = false;
    if (this.lstFiles.Rows.Count >= 1)
    {
      DateTime dateTime1 = (DateTime) this.lstFiles.Rows[0].Cells[1].Value;
      DateTime dateTime2 = (DateTime) this.lstFiles.Rows[this.lstFiles.Rows.Count - 1].Cells[1].Value;
      if (dateTime1 > dateTime2)
      {
        startDate = dateTime2;
        endDate = dateTime1;
      }
      else
      {
        startDate = dateTime1;
        endDate = dateTime2;
      }
      flag = true;
    }
    return flag;
  }

  /// <summary>
  /// Reloads the current radar project: removes rainfall layers, clears three manager settings,
  /// lays out the panel and repopulates products, which also refills the grid. It then requests a
  /// project refresh and opens the options handler when the tables are not imported.
  /// </summary>
  internal void LoadRadarData()
  {
    RainfallDataHelper.RemoveRainfallLayers();
    try
    {
      this.IsReady = true;
      this.mainForm.IsBusy = true;
      // These three values are cleared before LayoutRadarLabels and PopulateProducts run, so those
      // steps read null for them here.
      this.mainForm.radarDataManager.DataDestination = (string) null;
      this.mainForm.radarDataManager.StationId = (string) null;
      this.mainForm.radarDataManager.ConnectionString = (string) null;
      this.LayoutRadarLabels();
      this.PopulateProducts();
      this.mainForm.radarDataManager.RequestProjectRefresh();
      this.mainForm.RefreshCurrentView();
      // When EnsureTablesImported returns false, the Options button handler is called directly
      // with a null sender and null args, the same path a click takes.
      if (!this.mainForm.radarDataManager.EnsureTablesImported())
        this.btnOptions_Click((object) null, (EventArgs) null);
      this.mainForm.radarDataManager.TryPrepareOutput();
      // The data file's last write time is kept in lastFileWriteTime; when the connection string
      // names no existing file, default(DateTime) is stored instead.
      if (File.Exists(this.mainForm.radarDataManager.ConnectionString))
      {
        FileInfo fileInfo = new FileInfo(this.mainForm.radarDataManager.ConnectionString);
        this.lastFileWriteTime = fileInfo.LastWriteTime;
      }
      else
        this.lastFileWriteTime = new DateTime();
    }
    finally
    {
      // This finally block runs even when a step above throws, so both busy flags are cleared. The
      // grid toggle command is enabled only for a Grid project whose grid is the default.
      this.IsReady = false;
      this.mainForm.IsBusy = false;
      if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid && this.mainForm.radarDataManager.IsGridDefault())
        ((NCommandBase) this.GridToggleCommand).Enabled = true;
      else
        ((NCommandBase) this.GridToggleCommand).Enabled = false;
    }
  }

  /// <summary>
  /// Copies four manager flags onto the option check boxes and does nothing when the main form or
  /// its manager is missing. Setting Checked raises the CheckedChanged handlers wired in
  /// InitializeControls whenever a value actually changes.
  /// </summary>
  internal void SyncOptionCheckBoxes()
  {
    if (this.mainForm == null || this.mainForm.radarDataManager == null)
      return;
    this.chkOverLayST.Checked = this.mainForm.radarDataManager.ExportEnabled;
    this.chkShowVelocity.Checked = this.mainForm.radarDataManager.BiasEnabled;
    this.chkComponentVectors.Checked = this.mainForm.radarDataManager.IsDirty;
    this.chkVelocityVector.Checked = this.mainForm.radarDataManager.IsEnabled;
  }

  /// <summary>
  /// Creates the detail label and the gclass199_0 combo on the radar panel, adds three commands to
  /// gclass84_0 and attaches the panel's event handlers. Each call adds the controls and handlers
  /// again, so it is meant to run once.
  /// </summary>
  private void InitializeControls()
  {
    this.detailLabel = new Label()
    {
      Text = Localizer2.GetLocalizedString("6002"),
      AutoSize = true
    };
    this.pnlRadarProject.Controls.Add((Control) this.detailLabel);
    this.gclass199_0 = new ComboBoxWithDefaultText();
    this.gclass199_0.ListProperties.ColumnOnLeft = false;
    // A selection change in gclass199_0 goes to cmbCone_SelectedIndexChanged; LayoutStandardMode
    // shows or hides this combo.
    this.gclass199_0.SelectedIndexChanged += new EventHandler(this.cmbCone_SelectedIndexChanged);
    this.pnlRadarProject.Controls.Add((Control) this.gclass199_0);
    this.pnlRadarProject.SizeChanged += new EventHandler(this.pnlRadarProject_SizeChanged);
    this.refreshTimer.Tick += new EventHandler(this.refreshTimer_Tick);
    this.ImportWorker.DoWork += new DoWorkEventHandler(this.ImportWorker_DoWork);
    this.ImportWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ImportWorker_RunWorkerCompleted);
    this.stopCommand.Click += new CommandEventHandler(this.stopCommand_Click);
    this.playCommand.Click += new CommandEventHandler(this.playCommand_Click);
    this.cmbProduct.SelectedIndexChanged += new EventHandler(this.cmbProduct_SelectedIndexChanged);
    this.btnProperty.Click += new EventHandler(this.btnProperty_Click);
    this.btnOptions.Click += new EventHandler(this.btnOptions_Click);
    this.lstFiles.MouseUp += new MouseEventHandler(this.lstFiles_MouseUp);
    this.lstFiles.SelectionChanged += new EventHandler(this.lstFiles_SelectionChanged);
    this.chkOverLayST.CheckedChanged += new EventHandler(this.chkOverLayST_CheckedChanged);
    this.chkShowVelocity.CheckedChanged += new EventHandler(this.chkShowVelocity_CheckedChanged);
    this.chkVelocityVector.CheckedChanged += new EventHandler(this.chkVelocityVector_CheckedChanged);
    this.chkComponentVectors.CheckedChanged += new EventHandler(this.chkComponentVectors_CheckedChanged);
    this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
    this.nextStepCommand.Click += new CommandEventHandler(this.SetEndCommand_Click);
    this.prevStepCommand.Click += new CommandEventHandler(this.SetStartCommand_Click);
    // exportCommand and clearCommand are kept in fields. The import command is held only in a
    // local, so after this method it can be reached only through gclass84_0's command list.
    this.exportCommand = new Nevron.UI.WinForm.Controls.NCommand();
    this.exportCommand.Click += new CommandEventHandler(this.ApplyShiftCommand_Click);
    this.gclass84_0.Commands.Add(this.exportCommand);
    this.clearCommand = new Nevron.UI.WinForm.Controls.NCommand();
    this.clearCommand.Click += new CommandEventHandler(this.ShiftForecastCommand_Click);
    this.gclass84_0.Commands.Add(this.clearCommand);
    Nevron.UI.WinForm.Controls.NCommand importCommand = new Nevron.UI.WinForm.Controls.NCommand();
    importCommand.Properties.Text = Localizer2.GetLocalizedString("7383");
    importCommand.Click += new CommandEventHandler(this.ImportRadarFiles_Click);
    this.gclass84_0.Commands.Add(importCommand);
  }

  /// <summary>
  /// Chooses a layout by radar type: Grib2 and Grid share the grid layout, UF has its own, and
  /// every other type uses the standard layout. It then aligns the value labels and derives
  /// ScrollMargin. It returns early when the main form or its manager is missing.
  /// </summary>
  private void LayoutRadarLabels()
  {
    if (this.mainForm == null || this.mainForm.radarDataManager == null)
      return;
    this.radarHintLabel.Text = this.mainForm.radarDataManager.RadarType.ToString();
    if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2 || this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
    {
      this.LayoutGridMode();
    }
    else
    {
      if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.UF)
        this.LayoutUfMode();
      else
        this.LayoutStandardMode();
    }
    // The value labels start 6 pixels right of the wider of the two caption labels. Example:
    // lblRadar ends at 80 and lblStationLbl at 95, so both values start at x = 101.
    int num = this.lblRadar.Bounds.Right;
    if (num < this.lblStationLbl.Bounds.Right)
      num = this.lblStationLbl.Bounds.Right;
    int x = num + 6;
    this.radarHintLabel.Location = new Point(x, this.lblRadar.Location.Y);
    this.lblStation.Location = new Point(x, this.lblStation.Location.Y);
    // ScrollMargin is the number of rows that fit in the visible grid area, minus one. Example:
    // grid height 250 and header 30 leave 220; with rows 22 high that is 10, so ScrollMargin is 9.
    // When the grid is empty, 22 is used as the row height.
    int height = this.lstFiles.Height - this.lstFiles.ColumnHeadersHeight;
    this.ScrollMargin = this.lstFiles.Rows.Count <= 0 ? height / 22 : height / this.lstFiles.Rows[0].Height;
    --this.ScrollMargin;
  }

  /// <summary>
  /// Grid layout: the file list grows to fill the panel above the play bar. The property button,
  /// all four option check boxes, the detail label and gclass199_0 are hidden.
  /// </summary>
  private void LayoutGridMode()
  {
    int panelHeight = this.pnlRadarProject.Height;
    // Example: panel height 400, list top 50, scaled gap 12, the extra 3 pixels and a play bar 25
    // high give a list height of 400 - 50 - 12 - 3 - 25 = 310. The play bar is then placed 5
    // scaled pixels below the list.
    this.lstFiles.Height = panelHeight - this.lstFiles.Location.Y - AppHelpers.ScaleVertical(12) - 3 - this.barPlay.Height;
    int y1 = this.lstFiles.Location.Y + this.lstFiles.Height + AppHelpers.ScaleVertical(5);
    this.barPlay.Location = new Point(AppHelpers.ScaleHorizontal(7), y1);
    this.btnProperty.Visible = false;
    this.chkOverLayST.Visible = false;
    this.chkShowVelocity.Visible = false;
    this.chkVelocityVector.Visible = false;
    this.chkComponentVectors.Visible = false;
    this.detailLabel.Visible = false;
    ((Control) this.gclass199_0).Visible = false;
    // Grid projects show the station caption and let UpdateStationLabel set its value. Grib2 shows
    // the status reporter's name, which is null when there is no reporter because of the
    // null-conditional call.
    if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
    {
      this.lblStationLbl.Text = Localizer2.GetLocalizedString("6114") + AppConstants.ColonSeparator();
      this.UpdateStationLabel();
    }
    else
    {
      this.lblStation.Text = this.mainForm.radarDataManager.StatusReporterInstance?.GetName();
      this.lblStationLbl.Text = Localizer2.GetLocalizedString("5420");
    }
  }

  /// <summary>
  /// UF layout: the same placement as the grid layout, but the property button stays visible and
  /// DataDestination is shown beside the station caption. The list leaves a 6-pixel scaled gap plus
  /// the play bar, and the property button lines up with the list's right edge on the play bar's
  /// row.
  /// </summary>
  private void LayoutUfMode()
  {
    int panelHeight = this.pnlRadarProject.Height;
    this.btnProperty.Visible = true;
    this.chkComponentVectors.Visible = false;
    this.chkVelocityVector.Visible = false;
    this.chkShowVelocity.Visible = false;
    this.chkOverLayST.Visible = false;
    this.detailLabel.Visible = false;
    ((Control) this.gclass199_0).Visible = false;
    this.lblStation.Text = this.mainForm.radarDataManager.DataDestination;
    this.lblStationLbl.Text = Localizer2.GetLocalizedString("7459");
    int availableHeight = panelHeight;
    Point location = this.lstFiles.Location;
    int y1 = location.Y;
    int gap = AppHelpers.ScaleVertical(6);
    int height = this.barPlay.Height;
    int y2 = availableHeight - y1 - gap - height;
    this.lstFiles.Height = y2;
    location = this.lstFiles.Location;
    int y3 = location.Y + this.lstFiles.Height + AppHelpers.ScaleVertical(5);
    this.barPlay.Location = new Point(AppHelpers.ScaleHorizontal(7), y3);
    ((Control) this.btnProperty).Location = new Point(this.lstFiles.Location.X + this.lstFiles.Width - this.btnProperty.Width, y3);
  }

  /// <summary>
  /// Standard layout for all other radar types. It reserves three check-box rows below the list,
  /// and optionally a row for the detail label and gclass199_0. It then stacks the check boxes and
  /// places the play bar and the property button below them.
  /// </summary>
  private void LayoutStandardMode()
  {
    int panelHeight = this.pnlRadarProject.Height;
    this.btnProperty.Visible = true;
    this.chkOverLayST.Visible = true;
    this.chkShowVelocity.Visible = true;
    this.chkVelocityVector.Visible = true;
    this.chkComponentVectors.Visible = true;
    this.lblStation.Text = this.mainForm.radarDataManager.DataDestination;
    this.lblStationLbl.Text = Localizer2.GetLocalizedString("7459");
    // The combo is matched to the manager's ConeOption before layout, so its text is current
    // whenever it is shown.
    this.gclass199_0.SelectMatchingItem((object) this.mainForm.radarDataManager.ConeOption);
    int availableHeight = panelHeight;
    Point location1 = this.lstFiles.Location;
    int y1 = location1.Y;
    int gap = AppHelpers.ScaleVertical(6);
    int height1 = this.chkOverLayST.Height;
    // Example: check boxes 17 high with a scaled gap of 6 give rows of 23, so three rows take 69.
    // With panel height 500, list top 40, gap 6 and a play bar 25 high, the list height is 500 -
    // 40 - 6 - 69 - 25 = 360.
    int checkRowHeight = height1 + AppHelpers.ScaleVertical(6);
    int checkRowsHeight = 3 * checkRowHeight;
    int height2 = this.barPlay.Height;
    int y2 = availableHeight - y1 - gap - checkRowsHeight - height2;
    // When ExtendToGround and ShowPcswmmVelocity are both on, the list is shortened by the combo's
    // height plus a 10-pixel scaled gap.
    if (this.mainForm.radarDataManager.ExtendToGround && this.mainForm.radarDataManager.ShowPcswmmVelocity)
    {
      int height3 = this.gclass199_0.Height;
      int comboGap = AppHelpers.ScaleVertical(10);
      y2 = y2 - height3 - comboGap;
    }
    this.lstFiles.Height = y2;
    Point point = this.lstFiles.Location;
    int y3 = point.Y + this.lstFiles.Height + AppHelpers.ScaleVertical(5);
    // The detail label and combo are shown only when the source index equals ForecastSourceIndex
    // and both flags are on. Rows below them then move down by the combo's height plus 5 scaled
    // pixels.
    if (this.mainForm.radarDataManager.GetSourceIndex() == this.mainForm.radarDataManager.ForecastSourceIndex && this.mainForm.radarDataManager.ShowPcswmmVelocity && this.mainForm.radarDataManager.ExtendToGround)
    {
      this.detailLabel.Location = new Point(this.lstFiles.Location.X, y3 + 2);
      int comboX = this.detailLabel.Location.X + this.detailLabel.Width + 6;
      ((Control) this.gclass199_0).Location = new Point(comboX, y3);
      // The combo stretches to cmbProduct's right edge. Example: cmbProduct at x 100 and 150 wide
      // ends at 250; a combo starting at 180 gets width 70.
      this.gclass199_0.Width = this.cmbProduct.Width + this.cmbProduct.Location.X - this.gclass199_0.Location.X;
      this.detailLabel.Visible = true;
      ((Control) this.gclass199_0).Visible = true;
      y3 = y3 + this.gclass199_0.Height + AppHelpers.ScaleVertical(5);
    }
    else
    {
      this.detailLabel.Visible = false;
      ((Control) this.gclass199_0).Visible = false;
    }
    // Check boxes stack with 5-pixel gaps. Each tracking label sits 3 pixels below the top of its
    // check box.
    this.chkOverLayST.Location = new Point(this.chkOverLayST.Location.X, y3);
    int y4 = y3 + this.chkOverLayST.Height + 5;
    this.chkShowVelocity.Location = new Point(this.chkShowVelocity.Location.X, y4);
    this.lblTracking.Location = new Point(this.lblTracking.Location.X, y4 + 3);
    int velocityVectorY = y4 + this.chkShowVelocity.Height + 5;
    this.chkVelocityVector.Location = new Point(this.chkVelocityVector.Location.X, velocityVectorY);
    this.lblTracking2.Location = new Point(this.lblTracking2.Location.X, velocityVectorY + 3);
    int y5 = velocityVectorY + this.chkVelocityVector.Height + 5;
    this.chkComponentVectors.Location = new Point(this.chkComponentVectors.Location.X, y5);
    ((Control) this.chkComponentVectors).Visible = false;
    this.barPlay.Location = new Point(AppHelpers.ScaleHorizontal(7), y5);
    this.btnProperty.Location = new Point(this.lstFiles.Location.X + this.lstFiles.Width - this.btnProperty.Width, y5);
  }

  /// <summary>
  /// Opens a radar project file. It sets command captions and the window title, computes
  /// LogProductValue, lays out the panel and fills products and the file list. If
  /// ConfirmOverwriteFiles returns false it closes the project; otherwise it refreshes the GIS
  /// table, the grid layer, the context files and the view.
  /// </summary>
  internal void LoadRadarFile(string fileName)
  {
    this.LayoutChildPanels();
    ((NCommandBase) this.optionsCommand).Properties.Text = Localizer2.GetLocalizedString("215");
    ((NCommandBase) this.dataCommand).Properties.Text = Localizer2.GetLocalizedString("8226");
    ((NCommandBase) this.GridToggleCommand).Properties.Text = Localizer2.GetLocalizedString("8352");
    this.mainForm.UpdateTitle(fileName);
    this.radarHintLabel.Text = this.mainForm.radarDataManager.RadarType.ToString();
    // The natural log of the animated product table's largest rainfall becomes LogProductValue,
    // which ColorRow passes to GetColorForValue. A maximum of 0 gives negative infinity, and a
    // negative maximum gives NaN.
    double num = Math.Log(FormDatePicker.QueryMaxRainfall(this.mainForm.radarDataManager, this.mainForm.radarDataManager.GetTableName(this.mainForm.radarDataManager.AnimateProduct)));
    this.LogProductValue = num;
    this.LayoutRadarLabels();
    this.Refresh();
    this.PopulateProducts();
    // refreshTimer2 is disabled in both branches; only the grid toggle differs, enabled for a
    // default Grid project.
    if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid && this.mainForm.radarDataManager.IsGridDefault())
    {
      ((NCommandBase) this.GridToggleCommand).Enabled = true;
      this.refreshTimer2.Enabled = false;
    }
    else
    {
      ((NCommandBase) this.GridToggleCommand).Enabled = false;
      this.refreshTimer2.Enabled = false;
    }
    this.mainForm.StatusText2 = Path.GetDirectoryName(fileName);
    this.mainForm.DetailsPanel.RefreshLayout();
    this.mainForm.RightStatus.RefreshLayout();
    // The product handler is called directly, so the current product selection is applied without
    // a user change.
    this.cmbProduct_SelectedIndexChanged((object) null, (EventArgs) null);
    if (!this.mainForm.radarDataManager.ConfirmOverwriteFiles())
    {
      // Without confirmation the project is closed, and none of the remaining load steps run.
      this.mainForm.CloseProjectInternal(false, false, false, true, true, (string) null);
    }
    else
    {
      this.mainForm.GIStable.RefreshForProject();
      // The grid was just refilled, so the selection handler is run again for the single selected
      // row.
      if (this.lstFiles.HasSingleSelectedRow())
        this.lstFiles_SelectionChanged((object) null, (EventArgs) null);
      if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
        GridHelper.BuildGridLayer();
      List<FileType> fileTypeList = this.mainForm.radarDataManager.GetRadarFileTypes();
      // Each radar file type reported by the manager is handed to the context's ReplaceFile before
      // the view is refreshed.
      for (int index = 0; index < fileTypeList.Count; ++index)
        this.mainForm.GetContext().ReplaceFile(fileTypeList[index]);
      this.mainForm.RefreshCurrentView();
      if (!this.mainForm.radarDataManager.EnsureTablesImported())
        this.btnOptions_Click((object) null, (EventArgs) null);
      if (File.Exists(this.mainForm.radarDataManager.ConnectionString))
      {
        FileInfo fileInfo = new FileInfo(this.mainForm.radarDataManager.ConnectionString);
        this.lastFileWriteTime = fileInfo.LastWriteTime;
      }
      else
        this.lastFileWriteTime = new DateTime();
      this.mainForm.layerCtrl.gclass283_0.RefreshGallery();
    }
  }

  /// <summary>
  /// Unloads the file list. It stops refreshTimer2 and any running import, resets the manager,
  /// empties the grid and its table and clears the output path. It also deletes the copy file if it
  /// exists, and blanks the caption of every command-bar command except currentCommand.
  /// </summary>
  internal void ResetFileList()
  {
    this.refreshTimer2.Enabled = false;
    if (this.mainForm.radarDataManager != null)
    {
      if (this.ImportWorker.IsBusy)
        this.ImportWorker.CancelAsync();
      this.mainForm.radarDataManager.StopAndReset();
      this.UpdateToggleTooltip(false);
      // The grid is unbound from fileTable before the table's rows are cleared.
      this.lstFiles.DataSource = (object) null;
      if (this.fileTable.Rows.Count > 0)
        this.fileTable.Rows.Clear();
      this.mainForm.radarDataManager.OutputPath = (string) null;
      if (this.mainForm.radarDataManager.CopyPath != null)
      {
        // A failed delete is ignored, and CopyPath is set to null either way.
        try
        {
          if (File.Exists(this.mainForm.radarDataManager.CopyPath))
            File.Delete(this.mainForm.radarDataManager.CopyPath);
        }
        catch
        {
        }
        this.mainForm.radarDataManager.CopyPath = (string) null;
      }
    }
    // Header widths and command captions are reset even when there is no manager.
    this.ResetHeaderWidth();
    for (int index = 0; index < ((CollectionBase) ((NCommandParent) this.commandBar).Commands).Count; ++index)
    {
      if (((NCommandParent) this.commandBar).Commands[index] != this.currentCommand)
        ((NCommandBase) ((NCommandParent) this.commandBar).Commands[index]).Properties.Text = string.Empty;
    }
  }

  /// <summary>
  /// Counts whole minutes since RefreshWindowStart. Once at least one minute and at least
  /// GageInterval minutes have passed, it starts ImportWorker and restarts the window. Otherwise it
  /// shows a countdown in the radar status. Example: with GageInterval 5, 7 minutes start a
  /// download, while 3 minutes show a remaining count of 2.
  /// </summary>
  internal void OnRefreshTimerTick(object sender, EventArgs e)
  {
    if (this.IsProjectReady && this.mainForm.radarDataManager != null)
    {
      TimeSpan timeSpan = DateTime.Now - this.RefreshWindowStart;
      int minutes = (int) timeSpan.TotalMinutes;
      // The minutes > 0 check stops a download from starting at zero elapsed minutes, even when
      // GageInterval is zero or negative.
      if (minutes > 0 && minutes >= this.mainForm.radarDataManager.GageInterval)
      {
        // While the worker is busy the tick does nothing and the window is not restarted, so a
        // later tick tries again.
        if (this.ImportWorker.IsBusy)
          return;
        this.ImportWorker.RunWorkerAsync();
        this.RefreshWindowStart = DateTime.Now;
        this.mainForm.SetRadarStatusText("");
      }
      else
      {
        if (this.ImportWorker.IsBusy)
          return;
        int val2 = this.mainForm.radarDataManager.GageInterval - minutes;
        // A window start that lies in the future makes minutes negative, so the remaining count
        // exceeds GageInterval. The start is then pulled back and the count capped. Example:
        // GageInterval 10 and minutes -4 give 14; the excess 4 moves the start 4 minutes earlier
        // and the count becomes 10.
        if (val2 > this.mainForm.radarDataManager.GageInterval)
        {
          val2 -= this.mainForm.radarDataManager.GageInterval;
          this.RefreshWindowStart = this.RefreshWindowStart.AddMinutes((double) -val2);
          val2 = this.mainForm.radarDataManager.GageInterval;
        }
        // A count of one minute or less uses the single-minute message; a larger count is
        // formatted into the other message.
        string text = val2 <= 1 ? Localizer2.GetLocalizedString("8105") : string.Format(Localizer2.GetLocalizedString("8104"), (object) val2);
        if (!string.IsNullOrEmpty(this.ActiveFilePath))
          text = this.ActiveFilePath + " - " + text;
        this.mainForm.SetRadarStatusText(text);
        // The countdown text is shown first; refreshTimer2 is turned off only when
        // TryRestartForResume returns true.
        if (!this.mainForm.TryRestartForResume())
          return;
        this.refreshTimer2.Enabled = false;
      }
    }
    else
      return;
  }

  /// <summary>
  /// Fills cmbProduct from the manager's product list and selects the entry matching
  /// AnimateProduct. If none matches, it selects the first entry and writes it back to the manager.
  /// It then sets ProductFileName and reloads the file list. Any exception is swallowed, so a
  /// failure leaves the combo and the list as far as they got.
  /// </summary>
  private void PopulateProducts()
  {
    try
    {
      this.cmbProduct.Items.Clear();
      LookupItem[] products = this.mainForm.radarDataManager.GetProductList();
      for (int index = 0; index < products.Length; ++index)
        this.cmbProduct.Items.Add((object) products[index].Name);
      this.cmbProduct.DropDownItems = products.Length;
      if (!((Control) this.cmbProduct).Enabled)
        this.SetProductControlsEnabled(true);
      int index1;
      // A linear scan compares names trimmed and without regard to case; it stops at the first
      // match, and index1 equals Count when nothing matches.
      for (index1 = 0; index1 < this.cmbProduct.Items.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(this.cmbProduct.Items[index1].Text, this.mainForm.radarDataManager.AnimateProduct); ++index1)
        ;
      if (index1 < this.cmbProduct.Items.Count)
        this.cmbProduct.SelectedIndex = index1;
      // With no match, the first product becomes AnimateProduct and a project refresh is requested
      // so the manager follows the new choice.
      if (index1 >= this.cmbProduct.Items.Count)
      {
        this.cmbProduct.SelectedIndex = 0;
        this.mainForm.radarDataManager.AnimateProduct = ((Control) this.cmbProduct).Text;
        this.mainForm.radarDataManager.RequestProjectRefresh();
      }
      // default(TRadarType) is the enum's zero value. Only that type takes the render folder for
      // the selected index; for it, btnProperty is disabled while index 7 is selected.
      if (this.mainForm.radarDataManager.RadarType == default (RadarDataManager.TRadarType))
      {
        this.ProductFileName = this.mainForm.radarDataManager.GetRenderFolder(this.cmbProduct.SelectedIndex);
        ((Control) this.btnProperty).Enabled = this.cmbProduct.SelectedIndex != 7;
      }
      else
        this.ProductFileName = (string) null;
      this.RefreshFileList();
    }
    catch
    {
    }
  }

  /// <summary>
  /// Loads the manager's table and rebuilds the grid from it, with error dialogs enabled.
  /// </summary>
  internal void RefreshFileList()
  {
    this.FillFileTable(this.mainForm.radarDataManager.LoadTable(), true);
  }

  /// <summary>
  /// Rebuilds fileTable from sourceTable through AddRecordRow, counting rejected rows and logging
  /// their names, and can append forecast rows marked -999. It then rebinds the grid, sizes its
  /// columns, sorts by date descending, colours the rows and restores the selection. IsReady is
  /// saved, set true while rebuilding and restored in finally. An error shows a dialog only when
  /// showErrors is true.
  /// </summary>
  internal void FillFileTable(DataTable sourceTable, bool showErrors)
  {
    bool flag = this.IsReady;
    RainfallDataHelper rainfallHelper = new RainfallDataHelper(this.mainForm.radarDataManager);
    try
    {
      if (this.mainForm.radarDataManager.RadarType == default (RadarDataManager.TRadarType))
        this.RebuildConeItems();
      StringBuilder stringBuilder = new StringBuilder();
      string productFolder = this.mainForm.radarDataManager.GetProductFolder();
      this.fileTable.Rows.Clear();
      string format = Localizer2.GetDateTimeFormat();
      this.lblDateRange.Text = string.Format(Localizer2.GetLocalizedString("5872"), (object) this.mainForm.radarDataManager.StartDate.ToString(format), (object) this.mainForm.radarDataManager.EndDate.ToString(format));
      // index1 counts the forecast rows added and later serves as the row index to select.
      int index1 = 0;
      // minDate starts at StartDate and is passed by ref to AddRecordRow, which may move it;
      // forecast files dated earlier than it are skipped.
      DateTime minDate = this.mainForm.radarDataManager.StartDate;
      this.IsReady = true;
      this.lstFiles.DataSource = (object) null;
      if (sourceTable != null && sourceTable.Rows.Count != 0)
      {
        int fileCount = sourceTable.Rows.Count;
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("8107"), fileCount, false);
        for (int index2 = 0; index2 < sourceTable.Rows.Count; ++index2)
        {
          // Each rejected row lowers fileCount and logs its column 0 value. Example: 10 source
          // rows with 2 rejected show a count of 8.
          if (!rainfallHelper.AddRecordRow(this.fileTable, sourceTable.Rows[index2].ItemArray, productFolder, ref minDate))
          {
            --fileCount;
            string str = Localizer2.GetLocalizedString("3437") + " " + sourceTable.Rows[index2].ItemArray[0].ToString() + ".";
            stringBuilder.AppendLine(str);
          }
          progress.Increment(0);
        }
        progress.Finish();
        this.lblFiles.Text = Localizer2.GetLocalizedString("8084") + " " + fileCount.ToString();
        DateTime dateTime1 = minDate;
        // Forecast rows are added only for the default radar type, the forecast source and
        // ExtendToGround.
        if (this.mainForm.radarDataManager.RadarType == default (RadarDataManager.TRadarType) && this.mainForm.radarDataManager.GetSourceIndex() == this.mainForm.radarDataManager.ForecastSourceIndex && this.mainForm.radarDataManager.ExtendToGround)
        {
          double result = 0.0;
          bool hasAngle = false;
          // With the combo visible and not empty, the hour is the text before the degree string
          // resource, parsed as a double. If the marker is missing or at position 0, or parsing
          // fails, no hour is used.
          if (((Control) this.gclass199_0).Visible && !string.IsNullOrEmpty(((Control) this.gclass199_0).Text))
          {
            string comboText = ((Control) this.gclass199_0).Text;
            if (comboText != null)
            {
              int degreeIndex = comboText.IndexOf(Resources.strDeg);
              if (degreeIndex > 0)
              {
                comboText = comboText.Substring(0, degreeIndex);
                if (AppHelpers.TryParseDouble(comboText, out result))
                  hasAngle = true;
              }
            }
          }
          else
          {
            // Otherwise the hour comes from the manager's forecast times: the middle value of
            // three, or the only value of one. Any other count gives no hour.
            List<double> forecastTimes = this.mainForm.radarDataManager.GetForecastTimes();
            if (forecastTimes != null)
            {
              if (forecastTimes.Count == 3)
              {
                result = forecastTimes[1];
                hasAngle = true;
              }
              else if (forecastTimes.Count == 1)
              {
                result = forecastTimes[0];
                hasAngle = true;
              }
            }
          }
          if (hasAngle)
          {
            string[] forecastFilesFromForecastTime = this.mainForm.radarDataManager.FindForecastFilesForHour(result);
            if (forecastFilesFromForecastTime != null)
            {
              // One array is reused for every added row; columns past index 3 stay null.
              object[] objArray = new object[this.fileTable.Columns.Count];
              for (int index2 = 0; index2 < forecastFilesFromForecastTime.Length; ++index2)
              {
                string withoutExtension = Path.GetFileNameWithoutExtension(forecastFilesFromForecastTime[index2]);
                // Only file names containing "_FC[" are used, and the text before that marker must
                // parse as a date.
                int num = withoutExtension.IndexOf("_FC[");
                if (num >= 0)
                {
                  objArray[0] = (object) withoutExtension;
                  string dateInFileName = withoutExtension.Substring(0, num);
                  // The parsed date must lie between minDate and EndDate, both inclusive;
                  // dateTime1 is overwritten by each parse.
                  if (RadarDataManager.TryParseLocalFileDate(dateInFileName, ref dateTime1) && !(dateTime1 < minDate) && !(dateTime1 > this.mainForm.radarDataManager.EndDate))
                  {
                    objArray[1] = (object) dateTime1;
                    objArray[2] = (object) forecastFilesFromForecastTime[index2];
                    // The value -999 marks the row as a forecast row, which ColorRow paints light
                    // green and RemoveMarkedRows deletes.
                    objArray[3] = (object) -999;
                    this.fileTable.Rows.Add(objArray);
                    ++index1;
                  }
                }
              }
            }
          }
        }
        this.lstFiles.DataSource = (object) this.fileTable;
        AppHelpers.ApplyGridStyle((DataGridView) this.lstFiles, true, 23, false);
        this.lstFiles.ScrollBars = ScrollBars.Vertical;
        // Columns 2 to 4 are hidden, so only the name and date show; Grid projects hide the name
        // too and give the date the full width less 20.
        this.lstFiles.Columns[2].Visible = false;
        this.lstFiles.Columns[3].Visible = false;
        this.lstFiles.Columns[4].Visible = false;
        if (this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
        {
          this.lstFiles.Columns[0].Visible = false;
          this.lstFiles.Columns[1].Width = ((Control) this.lstFiles).Width - 20;
        }
        else
        {
          this.lstFiles.Columns[0].Visible = true;
          // The name column is at least 152 scaled pixels wide and takes whatever the first row's
          // date text does not need. Example: grid width 400 and date text 120 + 2 give 400 - 122
          // - 20 = 258, which exceeds 152; the date column gets 400 - 258 - 20 = 122.
          int val2 = AppHelpers.ScaleHorizontal(152);
          if (this.lstFiles.Rows.Count > 0)
          {
            string buttonText = this.lstFiles.Rows[0].Cells[1].Value.ToString();
            int num = AppHelpers.MeasureTextWidth(buttonText, this.lstFiles.Font) + 2;
            int val1 = ((Control) this.lstFiles).Width - num - 20;
            if (val1 > val2)
              val2 = val1;
          }
          this.lstFiles.Columns[0].Width = val2;
          this.lstFiles.Columns[1].Width = ((Control) this.lstFiles).Width - val2 - 20;
        }
        this.lstFiles.Columns[0].SortMode = DataGridViewColumnSortMode.Programmatic;
        this.lstFiles.Columns[1].SortMode = DataGridViewColumnSortMode.Programmatic;
        this.lstFiles.Columns[0].HeaderText = this.fileTable.Columns[0].Caption;
        this.lstFiles.Columns[1].HeaderText = this.fileTable.Columns[1].Caption;
        DataGridViewColumn column = this.lstFiles.Columns[1];
        // The grid is sorted by date, newest first, and the header glyph is set to match.
        this.lstFiles.Sort(column, ListSortDirection.Descending);
        this.lstFiles.Columns[1].HeaderCell.SortGlyphDirection = SortOrder.Descending;
        this.isDirty = true;
        this.ColorRows();
        if (this.lstFiles.HasSingleSelectedRow())
        {
          this.IsReady = false;
          // IsReady is set false before the selection step, and finally still restores the saved
          // value. Selecting row index1 raises SelectionChanged; if that row is already selected,
          // the handler is called directly, so it runs once either way. With no forecast rows,
          // index1 is 0, the newest row after the sort.
          if (this.lstFiles.SelectedRows[0].Index != index1 && index1 >= 0 && index1 < this.lstFiles.Rows.Count)
            this.lstFiles.Rows[index1].Selected = true;
          else
            this.lstFiles_SelectionChanged((object) null, (EventArgs) null);
        }
        if (stringBuilder.Length > 0)
          this.mainForm.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
      }
      else
        this.lblFiles.Text = Localizer2.GetLocalizedString("8084") + " 0";
    }
    catch (Exception ex)
    {
      if (showErrors)
        AppHelpers.ShowErrorDialog(ex, (string) null);
    }
    finally
    {
      this.IsReady = flag;
    }
  }

  /// <summary>
  /// Colours every row from its column 3 value, using 0 for DBNull. Grid layout is suspended and a
  /// progress counter runs meanwhile. Errors show a dialog, and layout resumes in finally.
  /// </summary>
  private void ColorRows()
  {
    if (this.lstFiles.Rows.Count == 0)
      return;
    try
    {
      ((Control) this.lstFiles).SuspendLayout();
      ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("8108"), this.lstFiles.Rows.Count, false);
      for (int index = 0; index < this.lstFiles.Rows.Count; ++index)
      {
        double value = !(this.lstFiles.Rows[index].Cells[3].Value is DBNull) ? (double) this.lstFiles.Rows[index].Cells[3].Value : 0.0;
        this.ColorRow(index, value);
        progress.Increment(0);
      }
      progress.Finish();
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
    finally
    {
      ((Control) this.lstFiles).ResumeLayout();
    }
  }

  /// <summary>
  /// Indexes outside the grid are ignored. Each row gets its own clone of the grid's default style,
  /// so recolouring one row leaves the others alone. The value -999 gives light green; any other
  /// value takes the manager's colour, scaled by LogProductValue.
  /// </summary>
  private void ColorRow(int rowIndex, double value)
  {
    if (rowIndex < 0 || rowIndex >= this.lstFiles.Rows.Count)
      return;
    DataGridViewCellStyle clone = ((DataGridView) this.lstFiles).DefaultCellStyle.Clone();
    if (value == -999.0)
      clone.BackColor = Color.LightGreen;
    else
      clone.BackColor = this.mainForm.radarDataManager.GetColorForValue(value, this.LogProductValue);
    this.lstFiles.Rows[rowIndex].DefaultCellStyle = clone;
  }

  /// <summary>
  /// Deletes grid rows whose column 3 holds -999, stepping the index back after each removal so the
  /// row moved into that slot is checked too. Example: marked rows 2 and 3; row 2 is removed, the
  /// index drops to 1, and the next pass checks the new row 2. Errors go to the console, and
  /// IsReady is restored in finally.
  /// </summary>
  private void RemoveMarkedRows()
  {
    bool flag = this.IsReady;
    try
    {
      this.IsReady = true;
      for (int index = 0; index < this.lstFiles.Rows.Count; ++index)
      {
        double num = !(this.lstFiles.Rows[index].Cells[3].Value is DBNull) ? (double) this.lstFiles.Rows[index].Cells[3].Value : 0.0;
        if (num == -999.0)
        {
          this.lstFiles.Rows.RemoveAt(index);
          --index;
        }
      }
      ((Control) this.lstFiles).Refresh();
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
    finally
    {
      this.IsReady = flag;
    }
  }

  /// <summary>
  /// Called from another thread, it runs RemoveMarkedRows on the UI thread through Invoke, which
  /// waits until it finishes. On the UI thread it runs only when IsPcswmmThread returns true.
  /// </summary>
  public void RemoveMarkedRowsSafe()
  {
    if (this.InvokeRequired)
      this.Invoke((Delegate) new ProjectControl.CompletedHandler(this.RemoveMarkedRows));
    else
    {
      if (this.mainForm.IsPcswmmThread())
        this.RemoveMarkedRows();
    }
  }

  /// <summary>
  /// Runs on the worker's thread. It names the thread once, applies the localized UI culture, and
  /// downloads radar data only when the project is ready and the manager holds a default Grid
  /// project. In every other case it returns without work.
  /// </summary>
  internal void ImportWorker_DoWork(object sender, DoWorkEventArgs e)
  {
    if (!this.IsProjectReady)
      return;
    // A thread's name can be set only once, and pool threads are reused, so the name is set only
    // while it is still null.
    if (Thread.CurrentThread.Name == null)
      Thread.CurrentThread.Name = "Download Radar Files";
    Thread.CurrentThread.CurrentUICulture = Localizer2.GetThreadCulture();
    if (this.mainForm.radarDataManager == null || this.mainForm.radarDataManager.RadarType != RadarDataManager.TRadarType.Grid || !this.mainForm.radarDataManager.IsGridDefault())
      return;
    this.mainForm.radarDataManager.DownloadRadarData();
  }
}
