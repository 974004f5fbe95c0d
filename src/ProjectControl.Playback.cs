/*
 * Runs radar playback and the periodic grid refresh for the project panel. When the background
 * import finishes, it resets the status strip and refills the file table; when the manager is set
 * to animate the latest data, it also narrows the date window to the last AnimationHours and
 * starts playback. refreshTimer drives playback: each tick moves currentRowIndex by lastRowIndex,
 * which is +1 or -1, and wraps at either end. refreshTimer2 drives the grid refresh, which
 * GridToggleCommand starts and StopRefresh ends. The play, stop, pause and tick handlers share
 * IsVelocityVisible, isDirty, IsPendingRefresh and isAutoRefreshEnabledForView, and these flags
 * decide whether a tick re-arms the timer. The *Safe methods marshal worker-thread calls onto the
 * control's thread before touching lstFiles and fileTable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using TatukGIS.NDK;
using PCSWMM.Utility;

using Nevron.UI.WinForm.Controls;

public partial class ProjectControl : UserControl, ITabHost
{
    #region Radar Backgroundworker
    /// <summary>
    /// Completion handler for ImportWorker. It returns at once if the project is not ready or the
    /// main form is disposed. The try block acts on the result. The outer finally disables the
    /// panel and playback commands while another auto refresh may be started, and its inner finally
    /// always re-enables them. refreshTimer2 is re-enabled only while the grid toggle is checked.
    /// Exceptions at either level are written to the console and not shown to the user.
    /// </summary>
    internal void ImportWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
        if(!IsProjectReady || mainForm.IsDisposed) return;
        try
        {
            mainForm.RefreshStatusBarLayout();
            // IsInitialRefresh is set true when the grid toggle is switched off and false when it
            // is switched on. In this branch the wait indicator is cleared and the whole table is
            // reloaded from the manager.
            if (IsInitialRefresh)
            {
                UpdateToggleTooltip(false);
                mainForm.staRadarWait.Text = "";
                mainForm.staRadarWait.BackColor = NUIManager.Palette.Control;
                FillFileTable(mainForm.RadarManager.LoadTable(), true);
            }
            else if (GridToggleCommand.Checked)
            {
                // While grid refresh is on, a tick runs immediately so the next download cycle
                // does not wait for the timer interval.
                refreshTimer2_Tick(null, null);
            }
            else
            {
                mainForm.staRadarWait.Text = "";
                mainForm.staRadarWait.BackColor = NUIManager.Palette.Control;
            }
            if (mainForm.RadarManager.AfterDownload == RadarDataManager.TAfterDownload.AnimateLast)
            {
                // Any running playback is stopped first, so the reload below starts from a clean
                // state.
                if (IsVelocityVisible || refreshTimer.Enabled)
                    stopCommand_Click(null, null);

                // Window example: the first row is 10:00, the last is 16:00 and AnimationHours is
                // 3. The later end (16:00) becomes EndDate and 13:00 becomes StartDate, so play
                // animates only those three hours. Comparing both ends handles tables sorted in
                // either direction.
                if (lstFiles.Rows.Count != 0 && mainForm.RadarManager.AnimationHours > 0)
                {
                    DateTime dateTime1 = (DateTime)lstFiles.Rows[0].Cells[1].Value;
                    DateTime dateTime2 = (DateTime)lstFiles.Rows[lstFiles.Rows.Count - 1].Cells[1].Value;
                    if (dateTime1 > dateTime2)
                        dateTime2 = dateTime1;
                    DateTime dateTime3 = dateTime2.AddHours(-mainForm.RadarManager.AnimationHours);
                    mainForm.RadarManager.StartDate = dateTime3;
                    mainForm.RadarManager.EndDate = dateTime2;
                    FillFileTable(mainForm.RadarManager.LoadTable(), false);
                    playCommand_Click(null, null);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        finally
        {
            try
            {
                // The inner finally re-enables these controls even if RefreshRadarFile or hiding
                // the progress bar throws.
                Enabled = false;
                playCommand.Enabled = false;
                stopCommand.Enabled = false;
                TrackingCommand.Enabled = false;
                refreshTimer2.Enabled = false;
                // A new file refresh is queued here only when auto refresh is on and the refresh
                // type is not Custom.
                if (mainForm.RadarManager.RefreshType != FormDatePicker.TRefresh.Custom && mainForm.RadarManager.AutoRefresh)
                    RefreshRadarFile();
                // The progress bar is hidden only when the worker completed without being
                // cancelled.
                if (!e.Cancelled)
                    mainForm.GetProgressBar().SetVisible(false);
                GC.Collect();
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            finally
            {
                Enabled = true;
                playCommand.Enabled = true;
                stopCommand.Enabled = true;
                TrackingCommand.Enabled = true;
                if (GridToggleCommand.Checked)
                    refreshTimer2.Enabled = true;
            }

        }
    }
    #endregion


    #region Btn

    /// <summary>
    /// Starts the periodic grid refresh only when a shape file exists, output can be prepared, and
    /// the manager is a default Grid source. A failed shape or output check returns without
    /// touching the timer. If both checks pass but the source is not a default grid, refreshTimer2
    /// is switched off.
    /// </summary>
    internal void CheckGridRefresh()
    {
        if (!mainForm.RadarManager.HasShapeFile())
            return;
        if (!mainForm.RadarManager.TryPrepareOutput())
            return;
        if (mainForm.RadarManager != null && mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grid && mainForm.RadarManager.IsGridDefault())
        {
            StartGridRefresh();
            return;
        }
        refreshTimer2.Enabled = false;
    }
    /// <summary>
    /// An out-of-range GageInterval (below 5 or above 60) is reset to 30. The refresh window then
    /// starts two intervals back, so 30 gives now minus 60 minutes. The first tick is fired
    /// directly instead of waiting for the timer.
    /// </summary>
    private void StartGridRefresh()
    {
        if (mainForm.RadarManager.GageInterval < 5 || mainForm.RadarManager.GageInterval > 60)
            mainForm.RadarManager.GageInterval = 30;
        UpdateToggleTooltip(true);
        RefreshWindowStart = DateTime.Now.AddMinutes(-2 * mainForm.RadarManager.GageInterval);
        refreshTimer2.Enabled = true;
        refreshTimer2_Tick(refreshTimer2, null);
    }
    /// <summary>
    /// Product change handler. It ignores the change while IsReady is set, which
    /// ReloadRadarSelection and RefreshSelection do while they repopulate or reselect.
    /// </summary>
    private void cmbProduct_SelectedIndexChanged(object sender, EventArgs e)
    {
        if(!IsProjectReady)
        {
            return;
        }

        if (IsReady)
            return;
        // The selected file's time is captured before the table is replaced, so
        // SelectRowNearestTime can return to the same moment in the new product's list. flag
        // records whether that time could be parsed.
        DateTime dateTime = DateTime.Now;
        bool flag = false;
        if (lstFiles.HasSingleSelectedRow() && RadarDataManager.TryParseLocalFileDate(lstFiles.SelectedRows[0].Cells[0].Value.ToString(), ref dateTime))
            flag = true;
        if (string.IsNullOrEmpty(mainForm.RadarManager.GetRootFolder()))
            return;
        // Playback is paused before its layers are cleared and its row list is replaced.
        if (refreshTimer.Enabled)
            PausePlayback();
        ProductFileName = mainForm.RadarManager.GetRenderFolder(cmbProduct.SelectedIndex);
        mainForm.RadarManager.AnimateProduct = cmbProduct.Text;
        mainForm.RadarManager.RequestProjectRefresh();
        ClearMapLayersExcept(null);
        lblTracking.Text = "";
        lblTracking2.Text = "";
        LayoutRadarLabels();
        double maxRainfall = FormDatePicker.QueryMaxRainfall(mainForm.RadarManager, mainForm.RadarManager.GetTableName(mainForm.RadarManager.AnimateProduct));
        // LogProductValue holds the natural logarithm of the new product's maximum rainfall, taken
        // from the product's table.
        LogProductValue = Math.Log(maxRainfall);
        FillFileTable(mainForm.RadarManager.LoadTable(), true);
        // The property button is disabled for product index 7. The velocity checkbox is enabled
        // for indexes below 6 or from 8 upward. Component vectors need the velocity box to be both
        // enabled and checked.
        btnProperty.Enabled = cmbProduct.SelectedIndex != 7;
        chkVelocityVector.Enabled = cmbProduct.SelectedIndex < 6 || cmbProduct.SelectedIndex >= 8;
        chkComponentVectors.Enabled = chkVelocityVector.Enabled && chkVelocityVector.Checked;
        // Reselection happens only if a time was captured and the new table has rows.
        if (!flag || lstFiles.Rows.Count <= 0)
            return;
        SelectRowNearestTime(dateTime);
    }
    /// <summary>
    /// Requires at least one row in lstFiles, because the fallback below reads rows 0 and Count-1
    /// without a check; the shown caller checks this first. The first pass selects a row whose
    /// parsed file time equals the time exactly. Then, if the selected row is more than
    /// ScrollMargin rows from the first displayed row, the first displayed row is set to the
    /// difference between the two indexes.
    /// </summary>
    private void SelectRowNearestTime(DateTime time)
    {
        DateTime dateTime1 = DateTime.Now;
        int index = 0;
        for (; index < lstFiles.Rows.Count; ++index)
        {
            if (RadarDataManager.TryParseLocalFileDate(lstFiles.Rows[index].Cells[0].Value.ToString(), ref dateTime1) && dateTime1 == time)
            {
                lstFiles.Rows[index].Selected = true;
                int indexScrollingRowIndex = lstFiles.FirstDisplayedScrollingRowIndex;
                if (indexScrollingRowIndex - index > ScrollMargin)
                    lstFiles.FirstDisplayedScrollingRowIndex = indexScrollingRowIndex - index;
                if (index - indexScrollingRowIndex > ScrollMargin)
                    lstFiles.FirstDisplayedScrollingRowIndex = index - indexScrollingRowIndex;
                return;
            }
        }
        // No exact match was found. Both end times are parsed and swapped so that dateTime1 is the
        // earliest, whatever the sort order. Example with rows 10:00, 11:00 and 12:00: a time of
        // 09:00 selects row 0, and 13:00 selects the last row.
        DateTime dateTime2;
        int num = lstFiles.Rows.Count;
        dateTime1 = dateTime2 = time;
        RadarDataManager.TryParseLocalFileDate(lstFiles.Rows[0].Cells[0].Value.ToString(), ref dateTime1);
        RadarDataManager.TryParseLocalFileDate(lstFiles.Rows[num - 1].Cells[0].Value.ToString(), ref dateTime2);
        if (dateTime1 > dateTime2)
        {
            DateTime dateTime3 = dateTime1;
            dateTime1 = dateTime2;
            dateTime2 = dateTime3;
        }
        if (time < dateTime1)
        {
            lstFiles.FirstDisplayedScrollingRowIndex = 0;
            lstFiles.Rows[0].Selected = true;
        }
        else
        {
            // A time past the newest file selects the last row. The scroll target, Count minus
            // ScrollMargin, is clamped into the range 0 to Count-1.
            if (time > dateTime2)
            {
                lstFiles.Rows[num - 1].Selected = true;
                int val2 = num - ScrollMargin;
                if (val2 < 0)
                    val2 = 0;
                if (val2 >= lstFiles.Rows.Count)
                    val2 = lstFiles.Rows.Count - 1;
                lstFiles.FirstDisplayedScrollingRowIndex = val2;
                return;
            }
            // Inside the range, the loop looks for the adjacent pair that strictly brackets the
            // time and selects the pair's first row. That row is the earlier time in an ascending
            // table and the later time in a descending one. For example, 10:30 selects the 10:00
            // row in an ascending list.
            index = 0;
            for (; index < lstFiles.Rows.Count - 1; ++index)
            {
                RadarDataManager.TryParseLocalFileDate(lstFiles.Rows[index].Cells[0].Value.ToString(), ref dateTime1);
                RadarDataManager.TryParseLocalFileDate(lstFiles.Rows[index + 1].Cells[0].Value.ToString(), ref dateTime2);
                if (dateTime1 > dateTime2)
                {
                    DateTime dateTime3 = dateTime1;
                    dateTime1 = dateTime2;
                    dateTime2 = dateTime3;
                }
                if (time > dateTime1 && time < dateTime2)
                {
                    lstFiles.Rows[index].Selected = true;
                    int indexScrollingRowIndex = lstFiles.FirstDisplayedScrollingRowIndex;
                    if (indexScrollingRowIndex - index > ScrollMargin)
                        lstFiles.FirstDisplayedScrollingRowIndex = indexScrollingRowIndex - index;
                    if (index - indexScrollingRowIndex <= ScrollMargin)
                        return;
                    lstFiles.FirstDisplayedScrollingRowIndex = index - indexScrollingRowIndex;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Opens the layer properties dialog for the selected file's map layer. PrepareRadarPanel fills
    /// flag; when flag is true, the grid refresh timer is restarted and ticked once after the
    /// dialog or the error message. Any exception is shown in the error dialog.
    /// </summary>
    private void btnProperty_Click(object sender, EventArgs e)
    {
        if(!IsProjectReady)
        {
            return;
        }
        try
        {
            if (string.IsNullOrEmpty(mainForm.RadarManager.GetRootFolder()))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8109"), MessageBoxIcon.Hand);
                return;
            }
            bool flag = false;
            if (!PrepareRadarPanel(false, ref flag))
                return;

            string productFile = mainForm.RadarManager.GetRenderFolder(cmbProduct.SelectedIndex);
            string str;
            if (lstFiles.HasSingleSelectedRow())
            {
                str = lstFiles.SelectedRows[0].Cells[0].Value.ToString();
            }
            else
            {
                // With no single selection, the playback position picks the layer. An index past
                // the last row gives an empty name.
                if (currentRowIndex >= lstFiles.Rows.Count)
                {   
                    str = "";
                }
                else
                {
                    str = lstFiles.Rows[currentRowIndex].Cells[0].Value.ToString();
                }
            }
            TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)mainForm.MapViewer.Get(str);
            if (tgis_LayerVector == null)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8110"), MessageBoxIcon.Hand);
                pnlRadarProject.Enabled = true;
                if (flag)
                {
                    refreshTimer2.Enabled = true;
                    refreshTimer2_Tick(null, null);
                }
            }
            else
            {
                // The dialog is given the product's render folder path with ".ini" appended. It is
                // shown modally and disposed once closed.
                RadarLayerPropertiesForm propertiesForm = new RadarLayerPropertiesForm(mainForm, tgis_LayerVector, productFile + ".ini");
                propertiesForm.ShowDialog();
                propertiesForm.Dispose();
                pnlRadarProject.Enabled = true;
                if (flag)
                {
                    refreshTimer2.Enabled = true;
                    refreshTimer2_Tick(null, null);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    private void btnOptions_Click(object sender, EventArgs e)
    {
        ShowOptions();
    }
    /// <summary>
    /// Opens the options form without blocking. DataDestination is saved first so the table is
    /// reloaded only if it has changed by the time Show returns. PrepareRadarPanel can cancel the
    /// whole action. flag is passed to the form as ResumeRefresh.
    /// </summary>
    private void ShowOptions()
    {
        if(!IsProjectReady)
        {
            return;
        }

        bool flag = false;
        string str = mainForm.RadarManager.DataDestination;
        if (!PrepareRadarPanel(true, ref flag))
            return;
        // Any options forms already owned by the main form are closed so they do not stay open
        // beside the new one. After a close, the index steps back so the array, read again, is
        // checked from that position.
        for (int index = 0; index < mainForm.OwnedForms.Length; ++index)
        {
            if (mainForm.OwnedForms[index] is FormOptions)
            {
                mainForm.OwnedForms[index].Close();
                --index;
                if (index < 0)
                    index = 0;
            }
        }
        new FormOptions(mainForm)
        {
            ResumeRefresh = flag
        }.Show();
        UpdateStationLabel();
        if (mainForm.RadarManager.DataDestination == str)
            return;
        FillFileTable(mainForm.RadarManager.LoadTable(), true);
    }
    /// <summary>
    /// Re-enables the radar panel and sets the grid refresh timer. A tick fires immediately only
    /// when enabling and while the grid toggle command is enabled.
    /// </summary>
    internal void SetRefreshEnabled(bool enabled)
    {
        pnlRadarProject.Enabled = true;
        refreshTimer2.Enabled = enabled;
        UpdateStationLabel();
        if (!enabled || !GridToggleCommand.Enabled)
            return;
        refreshTimer2_Tick(null, null);
    }
    /// <summary>
    /// Canadian grid sources show a localized title followed by the layer style's name and site id.
    /// Every other source shows the data destination.
    /// </summary>
    private void UpdateStationLabel()
    {
        if (mainForm.RadarManager.GridTypeSetting == RadarDataManager.TGridType.Canadian && mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grid)
            lblStation.Text = Localizer2.GetLocalizedString("8867") + string.Format(" - {0} ({1})", mainForm.RadarManager.LayerStyleInstance.Name, mainForm.RadarManager.LayerStyleInstance.SiteId);
        else
            lblStation.Text = mainForm.RadarManager.DataDestination;
    }
    #endregion

    #region Action

    /// <summary>
    /// Reloading products always forces a table reload too. While products are repopulated, IsReady
    /// and mainForm.IsBusy stay true, so the product change handler ignores the changes.
    /// lastFileWriteTime records the connection file's last write time, or default(DateTime) if the
    /// file is missing.
    /// </summary>
    internal void ReloadRadarSelection(bool reloadTable, bool reloadProducts)
    {
        if (reloadProducts)
        {
            reloadTable = true;
            try
            {
                IsReady = true;
                mainForm.IsBusy = true;
                LayoutRadarLabels();
                PopulateProducts();
                mainForm.RadarManager.RequestProjectRefresh();
                mainForm.RefreshCurrentView();
                if (File.Exists(mainForm.RadarManager.ConnectionString))
                {
                    FileInfo fileInfo = new FileInfo(mainForm.RadarManager.ConnectionString);
                    lastFileWriteTime = fileInfo.LastWriteTime;
                }
                else
                    lastFileWriteTime = new DateTime();
            }
            finally
            {
                // The finally resets both busy flags even if repopulating throws. It enables the
                // grid toggle only for a default Grid source.
                IsReady = false;
                mainForm.IsBusy = false;
                if (mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grid && mainForm.RadarManager.IsGridDefault())
                    GridToggleCommand.Enabled = true;
                else
                    GridToggleCommand.Enabled = false;
            }
        }
        // The refresh tick or the status reset runs on every call, not only when products are
        // reloaded.
        if (GridToggleCommand.Checked)
            this.refreshTimer2_Tick(null, null);
        else
        {
            this.mainForm.staRadarWait.Text = "";
            this.mainForm.staRadarWait.BackColor = NUIManager.Palette.Control;
        }
        if (!reloadTable)
            return;
        this.FillFileTable(this.mainForm.RadarManager.LoadTable(), true);
    }

    internal string GetSelectedPath()
    {
        // Returns lastSelectedKey as stored; this method does not compute it.
        return this.lastSelectedKey;
    }
    #endregion

    #region Event

    #region Animating

    
    /// <summary>
    /// Resets playback to the start. isAutoRefreshEnabledForView is set so a tick already in
    /// progress does not re-arm the timer. isDirty is set so the next play validates again and
    /// recomputes the start index. The radar layers are cleared, row 0 is selected, and the product
    /// controls are unlocked.
    /// </summary>
    private void stopCommand_Click(object sender, CommandEventArgs e)
    {
        if(!IsProjectReady)
        {
            return;
        }
        isAutoRefreshEnabledForView = true;
        refreshTimer.Enabled = false;
        IsVelocityVisible = false;
        playCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.Play24;
        playCommand.Properties.Text = Localizer2.GetLocalizedString("2172");
        playCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8085");
        barPlay.Refresh();
        isDirty = true;
        ClearMapLayersExcept(null);
        currentRowIndex = 0;
        if (lstFiles.Rows.Count > 0)
        {
            lstFiles.FirstDisplayedScrollingRowIndex = 0;
            lstFiles.Rows[0].Selected = true;
        }
        SetProductControlsEnabled(true);
    }



    /// <summary>
    /// Whatever value is passed, every column's sort mode is set to Programmatic, so clicking a
    /// header does not reorder the rows on its own.
    /// </summary>
    private void SetProductControlsEnabled(bool enabled)
    {
        cmbProduct.Enabled = enabled;
        btnSelect.Enabled = enabled;
        btnOptions.Enabled = enabled;
        btnProperty.Enabled = enabled;
        for (int index = 0; index < lstFiles.Columns.Count; ++index)
            lstFiles.Columns[index].SortMode = DataGridViewColumnSortMode.Programmatic;
    }

    private void playCommand_Click(object sender, CommandEventArgs e)
    {
        if(!IsProjectReady)
        {
            return;
        }

        TogglePlayback();
    }
    /// <summary>
    /// Toggles between pause and play. IsPendingRefresh is set first and is cleared only on the
    /// play path, so during a pause a tick in progress will not re-arm refreshTimer. When
    /// validation fails, the early return skips the reset of isAutoRefreshEnabledForView and the
    /// toolbar refresh.
    /// </summary>
    private void TogglePlayback()
    {
        this.IsPendingRefresh = true;
        try
        {
            if (this.IsVelocityVisible)
            {
                this.refreshTimer.Enabled = false;
                this.IsVelocityVisible = false;
                this.playCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.Play24;
                this.playCommand.Properties.Text = Localizer2.GetLocalizedString("2172");
                this.playCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8085");
                this.SetProductControlsEnabled(true);
            }
            else
            {
                // After a stop or on the first play, the setup is validated again. If grid refresh
                // is running and the worker is busy, the user may choose to stop it. The previous
                // track is cleared and the start row is recomputed; ResetPlaybackIndex also
                // enables the timer.
                if (this.isDirty)
                {
                    this.PausePlayback();
                    if (!this.ValidatePlaybackSetup())
                        return;
                    if (this.refreshTimer2.Enabled && this.ImportWorker.IsBusy && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("8111"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                        this.StopRefresh();
                    this.ClearPreviousTrack();
                    this.ResetPlaybackIndex();
                    this.isDirty = false;
                }
                // Only the layer for the current row stays on the map. A position out of range
                // passes null, and that removes every radar layer.
                string layerName = null;
                if (this.currentRowIndex >= 0 && this.currentRowIndex < this.lstFiles.Rows.Count)
                    layerName = this.lstFiles.Rows[this.currentRowIndex].Cells[0].Value.ToString();
                this.ClearMapLayersExcept(layerName);
                this.IsPendingRefresh = false;
                this.IsVelocityVisible = true;
                this.playCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.Pause24;
                this.playCommand.Properties.Text = Localizer2.GetLocalizedString("2173");
                this.playCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8112");
                this.refreshTimer.Enabled = true;
                this.SetProductControlsEnabled(false);
            }
            this.isAutoRefreshEnabledForView = false;
            this.barPlay.Refresh();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Playback tick. It stops if the project is not ready or there is no shape file. With one row
    /// or none, it stops, shows a message and calls the play handler. Otherwise it advances only
    /// while the main form's IsReady2 is false and the timer is still enabled. The timer is
    /// disabled while the step runs.
    /// </summary>
    private void refreshTimer_Tick(object sender, EventArgs e)
    {
        if (!IsProjectReady || !this.mainForm.RadarManager.HasShapeFile())
        {
            this.refreshTimer.Enabled = false;
            return;
        }
        bool flag = false;
        try
        {
            if (this.lstFiles.Rows.Count <= 1)
            {
                this.refreshTimer.Enabled = false;
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8113"), MessageBoxIcon.Hand);
                this.playCommand_Click(null, null);
            }
            else if (!this.mainForm.IsReady2() && this.refreshTimer.Enabled)
            {
                this.refreshTimer.Enabled = false;
                this.IsVelocityVisible = true;
                // The step is lastRowIndex, which ValidatePlaybackSetup sets. Wrap example with 5
                // rows: stepping +1 from row 4 gives 5, which wraps to 0; stepping -1 from row 0
                // gives -1, which wraps to 4. In both cases flag marks the wrap.
                this.currentRowIndex += lastRowIndex;
                if (currentRowIndex >= lstFiles.Rows.Count)
                {
                    currentRowIndex = 0;
                    flag = true;
                }
                else if (currentRowIndex < 0)
                {
                    currentRowIndex = lstFiles.Rows.Count - 1;
                    flag = true;
                }

                if (currentRowIndex < lstFiles.Rows.Count)
                {
                    lstFiles.Rows[currentRowIndex].Selected = true;
                    // Forward steps keep the current row no more than ScrollMargin rows below the
                    // first displayed row. With the top at 0, a margin of 10 and row 12, the top
                    // moves to 2. A row above the view resets the top to 0 going forward, or
                    // scrolls to the row itself going backward.
                    if (lastRowIndex > 0)
                    {
                        int val1 = currentRowIndex - lstFiles.FirstDisplayedScrollingRowIndex;
                        if (val1 < 0)
                            lstFiles.FirstDisplayedScrollingRowIndex = 0;
                        else if (val1 > ScrollMargin)
                        {
                            lstFiles.FirstDisplayedScrollingRowIndex = currentRowIndex - ScrollMargin;
                        }
                    }
                    else
                    {
                        int val1 = currentRowIndex - lstFiles.FirstDisplayedScrollingRowIndex;
                        if (val1 < 0)
                        {
                            lstFiles.FirstDisplayedScrollingRowIndex = currentRowIndex;
                        }
                        else if (val1 > ScrollMargin)
                        {
                            lstFiles.FirstDisplayedScrollingRowIndex = currentRowIndex - ScrollMargin;
                        }
                    }
                }
                if (TrackingCommand.Checked)
                    mainForm.MapPanel.RefreshTrackLayer();
                // The timer is re-armed unless a toggle or stop has set its flag during the tick.
                // Both flags are cleared afterwards.
                if (!IsPendingRefresh && !isAutoRefreshEnabledForView)
                    refreshTimer.Enabled = true;
                // With tracking on, a wrap ends the loop. The timer is stopped and the tracking
                // command handler is called.
                if (TrackingCommand.Checked && flag)
                {
                    refreshTimer.Enabled = false;
                    TrackingCommand_Click(null, null);
                }
                IsPendingRefresh = false;
                isAutoRefreshEnabledForView = false;
            }
        }
        catch (Exception ex)
        {
            // On error the timer is re-armed under the same flag rule. If tracking was on, it is
            // switched off and the timer stopped instead.
            Console.Write(ex.ToString());
            if (!IsPendingRefresh && !isAutoRefreshEnabledForView)
                refreshTimer.Enabled = true;
            if (TrackingCommand.Checked)
            {
                TrackingCommand.Checked = false;
                refreshTimer.Enabled = false;
            }
        }
    }
    #endregion
    /// <summary>
    /// Requests a stop from the manager, disables the grid timer and asks the worker to cancel. If
    /// the worker is already idle, the status is cleared now. Otherwise a wait message is shown
    /// while the worker finishes.
    /// </summary>
    private void StopRefresh()
    {
        mainForm.RadarManager.RequestStop();
        refreshTimer2.Enabled = false;
        ImportWorker.CancelAsync();
        if (!ImportWorker.IsBusy)
        {
            UpdateToggleTooltip(false);
            mainForm.staRadarWait.Text = "";
            mainForm.staRadarWait.BackColor = NUIManager.Palette.Control;
            mainForm.HideRadarWait();
        }
        else
            mainForm.ShowRadarWait(Localizer2.GetLocalizedString("7386"));
    }
    /// <summary>
    /// Checks for a root folder, a selected product and at least two rows. Each failure shows a
    /// message and focuses the related control. lastRowIndex is -1 when the first row is later than
    /// the last. Stepping up from the bottom of a descending table then moves from earlier to later
    /// times.
    /// </summary>
    private bool ValidatePlaybackSetup()
    {
        if (string.IsNullOrEmpty(mainForm.RadarManager.GetRootFolder()))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8114"), MessageBoxIcon.Hand);
            return false;
        }
        if (cmbProduct.SelectedIndex < 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5435"), MessageBoxIcon.Hand);
            cmbProduct.Focus();
            return false;
        }
        if (lstFiles.Rows.Count < 2)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8113"), MessageBoxIcon.Hand);
            lstFiles.Focus();
            return false;
        }
        DateTime dateTime1 = (DateTime)lstFiles.Rows[0].Cells[1].Value;
        DateTime dateTime2 = (DateTime)lstFiles.Rows[lstFiles.Rows.Count - 1].Cells[1].Value;
        if (dateTime1 > dateTime2)
            lastRowIndex = -1;
        else
            lastRowIndex = 1;
        return true;
    }

    /// <summary>
    /// Runs only for radar types other than Grib2 and Grid. Rainfall layer names are collected
    /// first and deleted in a second pass, so the map's item list is not changed while it is being
    /// walked. Names are compared trimmed and without regard to case. The tracking label is reset
    /// and the viewer redrawn.
    /// </summary>
    internal void ClearMapLayersExcept(string keepLayerName)
    {
        if (mainForm.RadarManager.RadarType != RadarDataManager.TRadarType.Grib2 && mainForm.RadarManager.RadarType != RadarDataManager.TRadarType.Grid)
        {

            List<string> list = new List<string>();
            int dex = 0;
            TGIS_Layer layer;
            for (; dex < mainForm.MapViewer.Items.Count; dex++)
            {
                
                layer = (TGIS_Layer)mainForm.MapViewer.Items.get_Items(dex);
                if (RainfallDataHelper.IsRainfallLayer(layer))
                    list.Add(layer.Name);
            }
            dex = 0;
            for (; dex < list.Count; dex++)
            {
                Console.WriteLine("CurrentLayerName1 " + list[dex]);
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(keepLayerName, list[dex]))
                    mainForm.DeleteLayerByName(list[dex]);
            }
            ResetTrackingLabel();
            mainForm.RefreshViewer();
        }
    }
    /// <summary>
    /// With fewer than two rows, the index and timer are left unchanged. Otherwise playback starts
    /// at the single selected row or at row 0, and refreshTimer is enabled.
    /// </summary>
    private void ResetPlaybackIndex()
    {
        if (lstFiles.Rows.Count < 2)
            return;
        if (this.lstFiles.HasSingleSelectedRow())
            this.currentRowIndex = this.lstFiles.SelectedRows[0].Index;
        else
            this.currentRowIndex = 0;
        this.refreshTimer.Enabled = true;
    }

    /// <summary>
    /// Unlike the pause branch of TogglePlayback, this sets only the play image and leaves the
    /// button text and tooltip unchanged.
    /// </summary>
    private void PausePlayback()
    {
        this.refreshTimer.Enabled = false;
        this.IsVelocityVisible = false;
        this.playCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.Play24;
    }

    /// <summary>
    /// Switches the grid refresh. Starting requires the output to be prepared. If playback is
    /// running, the user may choose to pause it. The refresh window starts two gage intervals back,
    /// the current product is recorded as the one to animate, and a tick fires immediately.
    /// Switching off marks the next completion as initial and stops the refresh. Exceptions are
    /// shown as a message box.
    /// </summary>
    private void GridToggleCommand_Click(object sender, CommandEventArgs e)
    {
        if(!IsProjectReady)
        {
            return;
        }

        try
        {
            if (!GridToggleCommand.Checked)
            {
                if (!mainForm.RadarManager.TryPrepareOutput())
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8115"), MessageBoxIcon.Hand);
                    return;
                }
                if (this.refreshTimer.Enabled && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("8117"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                    this.PausePlayback();
                TGIS_LayerVector gridLayer;
                List<AreaBasedShape> gridShapes;
                mainForm.RadarManager.TryGetGageLayer(true, out gridLayer, out gridShapes);
                this.RefreshWindowStart = DateTime.Now.AddMinutes(-2 * this.mainForm.RadarManager.GageInterval);
                this.refreshTimer2.Enabled = true;
                this.mainForm.RadarManager.AnimateProduct = this.cmbProduct.Text;
                this.refreshTimer2_Tick(this.refreshTimer2, null);
                this.IsInitialRefresh = false;
                this.UpdateToggleTooltip(true);
            }
            else
            {
                this.IsInitialRefresh = true;
                this.StopRefresh();
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Builds a row sized to fileTable's columns. Column 0 holds the file name without extension, 1
    /// the date parsed from the path, 2 the full path and 3 the maximum rainfall. For Grib2 and
    /// Grid sources, column 4 holds data when the table has more than four columns. Errors are
    /// written to the console.
    /// </summary>
    private void AddFileRow(string filePath, double maxRainfall, object data)
    {
        object[] objArray = new object[this.fileTable.Columns.Count];
        try
        {
            if (!this.mainForm.RadarManager.HasShapeFile())
                return;
            objArray[0] = Path.GetFileNameWithoutExtension(filePath);
            DateTime dateTime1;
            if (RainfallDataHelper.TryGetDate(filePath, out dateTime1))
            {
                objArray[1] = dateTime1;
                if (this.mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grib2 || this.mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grid)
                {
                    if (objArray.Length > 4)
                        objArray[4] = data;
                }
            }
            objArray[2] = filePath;
            objArray[3] = maxRainfall;
            // The bounds are exclusive. With StartDate 10:00, a file stamped exactly 10:00 is
            // skipped, and so is one at EndDate.
            if (dateTime1 <= this.mainForm.RadarManager.StartDate || dateTime1 >= this.mainForm.RadarManager.EndDate)
                return;
            // The duplicate check compares only the first and last rows. An empty grid with no
            // data source or fewer than two columns is first reloaded from the manager and checked
            // again.
            if (this.lstFiles.Rows.Count > 0)
            {
                if (this.RowExistsForTime(dateTime1))
                    return;
            }
            else if (this.lstFiles.DataSource == null || this.lstFiles.Columns.Count < 2)
            {
                FillFileTable(mainForm.RadarManager.LoadTable(), false);
                if (RowExistsForTime(dateTime1))
                    return;
            }
            // The scroll position is saved and restored around the insert so that adding a row
            // does not move the view. Row 0 is not restored.
            int scrollingRowIndex = this.lstFiles.FirstDisplayedScrollingRowIndex;
            this.lstFiles.SuspendLayout();
            this.fileTable.Rows.Add(objArray);
            if (scrollingRowIndex > 0)
                this.lstFiles.FirstDisplayedScrollingRowIndex = scrollingRowIndex;
            this.lstFiles.ResumeLayout();
            // The row that is coloured depends on the sort glyph of column 1: the top row when it
            // is descending, otherwise the bottom row.
            if (this.lstFiles.Columns[1].HeaderCell.SortGlyphDirection == SortOrder.Descending)
                this.ColorRow(0, maxRainfall);
            else
                this.ColorRow(this.lstFiles.Rows.Count - 1, maxRainfall);
            // The count label is updated only while the grid is bound to fileTable and more than
            // one row exists. Otherwise the whole table is reloaded from the manager.
            if (this.lstFiles.DataSource == this.fileTable && this.fileTable.Rows.Count != 1)
                this.lblFiles.Text = string.Format(Localizer2.GetLocalizedString("8106"), this.lstFiles.Rows.Count);
            else
                this.FillFileTable(this.mainForm.RadarManager.LoadTable(), false);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    /// <summary>
    /// Checks only the first row and, when there are at least two rows, the last row. With 3 rows,
    /// index is pre-decremented to 2.
    /// </summary>
    private bool RowExistsForTime(DateTime time)
    {
        if (this.lstFiles.Rows.Count > 0)
        {
            if ((DateTime)this.lstFiles.Rows[0].Cells[1].Value == time)
                return true;
            int index = this.lstFiles.Rows.Count;
            if (index > 1 && (DateTime)this.lstFiles.Rows[--index].Cells[1].Value == time)
                return true;
        }
        return false;
    }
    /// <summary>
    /// From another thread, Invoke blocks the caller until AddFileRow has run on the control's
    /// thread. On the control's thread, the row is added directly only if the main form reports it
    /// as its own thread; otherwise nothing happens.
    /// </summary>
    internal void AddFileRowSafe(string filePath, double maxRainfall, object data)
    {
        if(!IsProjectReady)
        {
            return;
        }

        if (this.InvokeRequired)
            this.Invoke(new ProjectControl.AddFileDelegate(this.AddFileRow), filePath, maxRainfall, data);
        else if (this.mainForm.IsPcswmmThread())
            this.AddFileRow(filePath, maxRainfall, data);
    }
    /// <summary>
    /// Selects the newest row: the last row when the first is earlier than the last, otherwise row
    /// 0 (equal ends included). When the last row is more than ScrollMargin below the top, the top
    /// becomes index - ScrollMargin + 2; with 50 rows and a margin of 10 that is 41.
    /// </summary>
    private void ScrollToLatestRow()
    {
        if (!this.mainForm.RadarManager.HasShapeFile())
            return;
        if (this.lstFiles.Rows.Count > 0)
        {
            DateTime dateTime1 = (DateTime)this.lstFiles.Rows[0].Cells[1].Value;
            DateTime dateTime2 = (DateTime)this.lstFiles.Rows[this.lstFiles.Rows.Count - 1].Cells[1].Value;
            if (dateTime1 < dateTime2)
            {
                int index = this.lstFiles.Rows.Count - 1;
                if (index - this.lstFiles.FirstDisplayedScrollingRowIndex > ScrollMargin)
                    this.lstFiles.FirstDisplayedScrollingRowIndex = index - ScrollMargin + 2;
                this.lstFiles.Rows[index].Selected = true;
            }
            else
            {
                lstFiles.FirstDisplayedScrollingRowIndex = 0;
                lstFiles.Rows[0].Selected = true;
            }
        }
        this.lstFiles.Refresh();
    }
    /// <summary>
    /// Follows the same thread rules as AddFileRowSafe, and does nothing when the project is not
    /// ready.
    /// </summary>
    internal void ScrollToLatestRowSafe()
    {
        if(!IsProjectReady)
        {
            return;
        }
        if (this.InvokeRequired)
            this.Invoke(new ProjectControl.RefreshHandler(this.ScrollToLatestRow));
        else if (this.mainForm.IsPcswmmThread())
            this.ScrollToLatestRow();
    }
    /// <summary>
    /// Sets the layer's markers to red boxes of size -8 with an outline width of 1.
    /// </summary>
    private void StyleMarkerLayer(TGIS_LayerVector layer)
    {
        layer.Params.Marker.Style = TGIS_MarkerStyle.Box;
        layer.Params.Marker.Size = -8;
        layer.Params.Marker.Color = TGIS_Color.Red;
        layer.Params.Marker.OutlineWidth = 1;
    }
    /// <summary>
    /// Sets lines to the colour RGB(0, 128, 255) with width -3 and outline width 1.
    /// </summary>
    private void StyleLineLayer(TGIS_LayerVector layer)
    {
        layer.Params.Line.Color = TGIS_Color.FromRGB(0, 128, byte.MaxValue);
        layer.Params.Line.Width = -3;
        layer.Params.Line.OutlineWidth = 1;
    }


    /// <summary>
    /// With no rows, it does nothing. If exactly one row is not selected, IsReady is held true
    /// while the selection is cleared and row 0 is selected, then cleared. The selection handler is
    /// then called once directly so it runs even when the selection did not change.
    /// </summary>
    internal void RefreshSelection()
    {
        if (this.lstFiles.Rows.Count == 0)
            return;
        if (this.lstFiles.SelectedRows.Count != 1)
        {
            this.IsReady = true;
            this.lstFiles.ClearSelection();
            this.IsReady = true;
            this.lstFiles.Rows[0].Selected = true;
            this.IsReady = false;
        }
        this.lstFiles_SelectionChanged(this.lstFiles, null);
    }

    #endregion

}
