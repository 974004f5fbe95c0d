/*
 * Deletes and edits the rows shown in the attribute grid, and also builds the grid's column sets
 * and lays out its header controls. A Delete key press goes to DeleteSelectedRows. That method
 * either blanks a single cell for editing, deletes map shapes when the grid shows the current GIS
 * layer, or hands off to DeleteSelectedItems for project lists, LID units, inlets or demands, each
 * behind a Yes/No or Yes/No/Cancel dialog. After a list changes, RestoreScrollPosition reloads the
 * table, and RefreshProjectState updates gallery entries when a list becomes empty or stops being
 * empty. SelectRowForItem opens the editor form matching currentTableId and reselects the edited
 * item. The Build* methods rebuild dataTable's columns and columnIndexByName, and the Layout*
 * methods position the header label, color palette and row controls.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.System;
using PCSWMM;
using PCSWMM.EPANET;
using PCSWMM.Utility;

public partial class GISTable : UserControl, ITabHost, IListHost, IFavoriteStore
{
    /// <summary>
    /// Makes a button column whose cells are FlatButtonCell instances, so every row added to the
    /// column gets that cell type. FlatStyle.System hands the button drawing to the operating
    /// system.
    /// </summary>
    internal static DataGridViewButtonColumn CreateButtonColumn(string name, string headerText)
    {
        DataGridViewButtonColumn result = new DataGridViewButtonColumn();
        FlatButtonCell cellTemplate = new FlatButtonCell();
        result.HeaderText = headerText;
        result.Name = name;
        result.CellTemplate = cellTemplate;
        result.FlatStyle = FlatStyle.System;
        return result;
    }

    /// <summary>
    /// Handles key releases on the grid. Delete removes or blanks the selection, and navigation
    /// keys (Next and Prior are Page Down and Page Up) refresh the header styles after the current
    /// cell has moved. Ctrl+V pastes only while mainForm.draggableTab4 is visible.
    /// </summary>
    private void grid_KeyUp(object sender, KeyEventArgs e)
    {
        // Equality rather than a flag test means Ctrl must be the only modifier held, so
        // Ctrl+Shift+V does not paste.
        bool ctrlDown = Control.ModifierKeys == Keys.Control;
        if (e.KeyCode == Keys.Delete)
        {
            DeleteSelectedRows();
        }
        else if (e.KeyCode == Keys.Home || e.KeyCode == Keys.End || e.KeyCode == Keys.Next || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
        {
            RefreshHeaderStyles();
        }
        else if (e.KeyCode == Keys.V && ctrlDown && mainForm.draggableTab4.Visible)
        {
            PasteFromClipboard();
        }
    }

    /// <summary>
    /// Entry point for the Delete key. Nothing is removed while the realtime run manager's method_0
    /// or method_1 returns true; its help is shown instead. Any exception along the way ends in the
    /// error dialog rather than escaping the key handler.
    /// </summary>
    private void DeleteSelectedRows()
    {
        try
        {
            if (!mainForm.GetRealtimeRunManager().method_0() && !mainForm.GetRealtimeRunManager().method_1())
            {
                DataGridViewSelectedCellCollection selectedCells = grid.SelectedCells;
                // With exactly one cell selected, Delete blanks that cell's value in the editor
                // instead of deleting rows, so a single click followed by Delete never removes a
                // record.
                if (selectedCells != null && selectedCells.Count == 1)
                {
                    EditCell(selectedCells[0]);
                }
                else if (selectedRowIndexes.Count == 0)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7874"), MessageBoxIcon.Hand);
                }
                else if (tgis_Layer_0 == null)
                {
                    DeleteSelectedItems();
                }
                else
                {
                    // If the map's current layer has changed since the grid was filled, the grid
                    // is reloaded for the new layer and nothing is deleted on this key press.
                    if (tgis_Layer_0 != mainForm.GetCurrentLayer())
                    {
                        RefreshLayerAsync(mainForm.GetCurrentLayer());
                    }
                    else
                    {
                        // The grid selection is pushed to the map first, because
                        // DeleteShapesFromLayer acts on the layer's selected shapes.
                        SyncSelectionToMap(false);
                        TGIS_LayerVector layer = (TGIS_LayerVector)tgis_Layer_0;
                        mainForm.DeleteShapesFromLayer(layer, true, true);
                    }
                }
            }
            else
            {
                mainForm.GetRealtimeRunManager().ShowHelp();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Puts the given cell into edit mode with its content selected, then empties the editing
    /// control's text. The stored value changes only when the user commits the edit. Read-only
    /// columns are left alone.
    /// </summary>
    private void EditCell(DataGridViewCell cell)
    {
        int columnIndex = cell.ColumnIndex;
        if (grid.Columns[columnIndex].ReadOnly)
        {
            return;
        }
        if (columnIndex >= 0 && columnIndex < grid.Columns.Count)
        {
            int rowIndex = cell.RowIndex;
            if (rowIndex >= 0 && rowIndex < grid.Rows.Count)
            {
                grid.CurrentCell = grid.Rows[rowIndex].Cells[columnIndex];
                grid.BeginEdit(true);
                if (grid.EditingControl != null)
                {
                    grid.EditingControl.Text = "";
                }
            }
        }
    }

    /// <summary>
    /// Removes the LID units on the selected rows from their subcatchments after a Yes/No question.
    /// Rows that hold no unit are skipped, and if none hold one the method returns silently.
    /// </summary>
    private void RemoveLidsFromSubcatchments()
    {
        List<LidSection.TLIDUnit> list = new List<LidSection.TLIDUnit>();
        for (int i = 0; i < selectedRowIndexes.Count; i++)
        {
            LidSection.TLIDUnit tlidunit = GetTlidUnit(selectedRowIndexes[i]);
            if (tlidunit != null)
            {
                list.Add(tlidunit);
            }
        }
        if (list.Count == 0)
        {
            return;
        }
        string text;
        if (list.Count == 1)
        {
            // For a single unit the message names it using the first selected row's pendingText
            // cell, the column BuildUnitColumns creates to hold the unit object.
            text = string.Format(Localizer2.GetLocalizedString("4130"), grid.Rows[selectedRowIndexes[0]].Cells[pendingText].Value, baseViewName);
        }
        else
        {
            text = string.Format(Localizer2.GetLocalizedString("4131"), list.Count, baseViewName);
        }
        if (FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
        {
            return;
        }
        // Each unit is located in its own subcatchment's LIDs list by reference. Only the first
        // match is removed, and UpdateLidFields refreshes that subcatchment's LID-derived fields
        // right after the removal.
        for (int i = 0; i < list.Count; i++)
        {
            TSubcatch sub = list[i].Sub;
            int j;
            for (j = 0; j < sub.LIDs.Count; j++)
            {
                if (sub.LIDs[j] == list[i])
                {
                    break;
                }
            }
            if (j < sub.LIDs.Count)
            {
                sub.LIDs.RemoveAt(j);
                sub.UpdateLidFields();
            }
        }
        mainForm.RefreshStatusSafe(true);
    }

    /// <summary>
    /// Detaches the inlet from every link on the selected rows after a Yes/No question. The links
    /// themselves stay in the project; only their Inlet reference and inlet fields are cleared.
    /// </summary>
    private void ClearInletsOfLinks()
    {
        List<TLink> list = new List<TLink>();
        for (int i = 0; i < selectedRowIndexes.Count; i++)
        {
            TLink tlink = GetLinkAt(selectedRowIndexes[i]);
            if (tlink != null)
            {
                list.Add(tlink);
            }
        }
        if (list.Count == 0)
        {
            return;
        }
        string text;
        if (list.Count == 1)
        {
            // The single-link message shows the first selected row's value in the column captioned
            // like the first inlet property.
            text = string.Format(Localizer2.GetLocalizedString("10805"), grid.Rows[selectedRowIndexes[0]].Cells[GetInletColumnName()].Value);
        }
        else
        {
            text = string.Format(Localizer2.GetLocalizedString("10806"), list.Count);
        }
        if (FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
        {
            return;
        }
        for (int i = 0; i < list.Count; i++)
        {
            list[i].Inlet = null;
            list[i].WriteInletFields(null);
        }
        mainForm.RefreshStatusSafe(true);
    }

    /// <summary>
    /// The inlet column caption is taken from the first entry of FormInletUsage's inlet property
    /// list, so it follows whatever caption that list gives.
    /// </summary>
    private string GetInletColumnName()
    {
        return FormInletUsage.GetInletProperties()[0].CaptionText;
    }

    /// <summary>
    /// Reads the object in the row's name column and returns it only when it is a TLink. Empty
    /// cells and any other object type give null.
    /// </summary>
    private TLink GetLinkAt(int rowIndex)
    {
        object obj = grid.Rows[rowIndex].Cells[GetTableName()].Value;
        if (obj != null)
        {
            TLink tlink = obj as TLink;
            if (tlink != null)
            {
                return tlink;
            }
        }
        return null;
    }

    /// <summary>
    /// Deletes the selected items of a project-list table. The branch is picked in a fixed order:
    /// LID units (SWMM), inlets (SWMM), EPANET demands, and otherwise plain list entries. The grid
    /// row count is taken before deleting, so RefreshProjectState can detect a list going from
    /// populated to empty.
    /// </summary>
    private void DeleteSelectedItems()
    {
        TBaseProject tbaseProject = mainForm.GetActiveProject();
        try
        {
            if (tbaseProject != null)
            {
                if (grid.Rows.Count != 0)
                {
                    int num = grid.Rows.Count;
                    string text;
                    if (mainForm.IsSwmmEngine() && IsLidTabSelected())
                    {
                        text = ProjectControl.RadarFolderPath;
                        RemoveLidsFromSubcatchments();
                    }
                    else if (IsExtraTabSelected())
                    {
                        ClearInletsOfLinks();
                    }
                    else if (IsInletTable())
                    {
                        // Declining the demand question returns before the reload, so the grid
                        // stays as it was.
                        if (!DeleteJunctionsWithConfirmation())
                        {
                            return;
                        }
                    }
                    else
                    {
                        text = baseViewName;
                        // Tables outside IsEditableTable's set can't lose items from here; the
                        // method returns without touching the grid.
                        if (!IsEditableTable())
                        {
                            return;
                        }
                        List<string> list = GetSelectedColumnValues();
                        bool flag;
                        if (!ConfirmDeletion(list, out flag))
                        {
                            return;
                        }
                        try
                        {
                            AppHelpers.ShowWaitCursor();
                            // In SWMM, tables 26 and 27 always have references to a deleted item
                            // cleared, even if the user chose to keep them in the dialog.
                            if (mainForm.IsSwmmEngine() && (currentTableId == 26 || currentTableId == 27))
                            {
                                flag = true;
                            }
                            mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("7879"), list.Count, text), list.Count);
                            // Ids no longer in the list are skipped, and for them Step is not
                            // called, so the progress bar can end below list.Count. Example: for
                            // ids a, b, c where b is already gone, Step is called with 1 and 3.
                            for (int i = 0; i < list.Count; i++)
                            {
                                if (tbaseProject.Lists[currentTableId].ContainsKey(list[i]))
                                {
                                    if (flag)
                                    {
                                        // References are rewritten to an empty id before the item
                                        // is removed, so they are cleared while the item still
                                        // exists in the list.
                                        tbaseProject.UpdateReferences(currentTableId, list[i], "");
                                    }
                                    tbaseProject.Lists[currentTableId].Remove(list[i]);
                                    mainForm.Step(i + 1);
                                }
                            }
                            mainForm.CloseBar();
                            mainForm.RefreshStatusSafe(true);
                        }
                        finally
                        {
                            AppHelpers.ResetCursor();
                        }
                    }
                    // Both the LID and inlet branches also reach this point, even when their
                    // dialogs were declined, so the table is reloaded either way.
                    RestoreScrollPosition();
                    RefreshProjectState(num);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Asks before clearing demands, counting selected rows rather than distinct junctions. On Yes,
    /// each junction behind the selected demand rows gets ResetDemands exactly once. Returns false
    /// only when the user declines.
    /// </summary>
    private bool DeleteJunctionsWithConfirmation()
    {
        if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("9990"), selectedRowIndexes.Count) + "\r\n\r\n" + Localizer2.GetLocalizedString("9991"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
        {
            return false;
        }
        foreach (TJunc tjunc in GetJunctionsForDemands(selectedRowIndexes))
        {
            tjunc.ResetDemands();
        }
        mainForm.RefreshStatusSafe(true);
        return true;
    }

    /// <summary>
    /// Maps demand rows to their junctions. Rows whose key cell holds no TDemand, and demands whose
    /// junction isn't found, are skipped. With no EPANET project the null-conditional lookup yields
    /// null and the result is empty.
    /// </summary>
    internal List<TJunc> GetJunctionsForDemands(List<int> rowIndexes)
    {
        List<TJunc> list = new List<TJunc>();
        // Junction IDs are compared without regard to case, so two demands on "J1" and "j1" give
        // one junction, kept in first-seen order.
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        string text = GetKeyColumnName();
        for (int i = 0; i < rowIndexes.Count; i++)
        {
            TDemand tdemand = grid.Rows[rowIndexes[i]].Cells[text].Value as TDemand;
            if (tdemand != null)
            {
                TJunc tjunc = mainForm.GetEpanetProject()?.FindJunction(tdemand.JunName);
                if (tjunc != null && !dictionary.ContainsKey(tjunc.ID))
                {
                    dictionary.Add(tjunc.ID, i);
                    list.Add(tjunc);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Lists the tables whose items DeleteSelectedItems may remove by id: EPANET tables 6 and 7,
    /// and a fixed set of SWMM tables. EPANET table 13 is absent here because IsInletTable routes
    /// it to the demand branch first.
    /// </summary>
    private bool IsEditableTable()
    {
        if (mainForm.IsEpanetEngine())
        {
            if (currentTableId == 7 || currentTableId == 6)
            {
                return true;
            }
            return false;
        }
        else
        {
            switch (currentTableId)
            {
                case 2:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                case 28:
                case 31:
                case 32:
                case 35:
                case 36:
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Asks one three-button question. Cancel aborts, Yes also clears references, and any other
    /// result deletes without touching references. An empty id list shows a warning and returns
    /// false with deleteReferences left false.
    /// </summary>
    private bool ConfirmDeletion(List<string> ids, out bool deleteReferences)
    {
        deleteReferences = false;
        if (ids.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7875"), MessageBoxIcon.Hand);
            return false;
        }
        string text;
        if (ids.Count == 1)
        {
            text = string.Format(Localizer2.GetLocalizedString("7876"), ids[0], baseViewName);
        }
        else
        {
            text = string.Format(Localizer2.GetLocalizedString("7877"), ids.Count, baseViewName);
        }
        // The reference question is appended to both the single-item and the multi-item message.
        text += string.Format(Localizer2.GetLocalizedString("7878"), baseViewName);
        DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.const_3, MessageBoxIcon.Question);
        if (dlgResult == DlgResult.Cancel)
        {
            return false;
        }
        deleteReferences = (dlgResult == DlgResult.Yes);
        return true;
    }

    /// <summary>
    /// Returns the size of the underlying project list after an edit; the grid row count is only
    /// the fallback for tables not listed here. EPANET table 13 counts list 0, and SWMM curve
    /// tables 14–21 all use the combined curve entry count.
    /// </summary>
    private int GetRowCount(int tableId)
    {
        int result = grid.Rows.Count;
        if (mainForm.IsEpanetEngine())
        {
            if (tableId == 13)
            {
                result = mainForm.GetEpanetProject().Lists[0].Count;
            }
            else
            {
                result = mainForm.GetEpanetProject().Lists[tableId].Count;
            }
        }
        else
        {
            switch (tableId)
            {
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                    result = mainForm.GetProject().CountCurveEntries();
                    break;
                case 23:
                    result = mainForm.GetProject().Lists[23].Count;
                    break;
                case 25:
                    result = mainForm.GetProject().Lists[25].Count;
                    break;
                case 27:
                    result = mainForm.GetProject().Lists[27].Count;
                    break;
                case 32:
                    // Table 32 counts LID units when its LID tab is selected and LID controls
                    // otherwise; table 36 in the next group likewise counts valid inlets when its
                    // extra tab is selected.
                    if (IsLidTabSelected())
                    {
                        result = mainForm.GetProject().CountLidUnits();
                    }
                    else
                    {
                        result = mainForm.GetProject().Lists[32].Count;
                    }
                    break;
                case 2:
                case 22:
                case 24:
                case 26:
                case 28:
                case 31:
                case 35:
                case 36:
                    if (IsExtraTabSelected())
                    {
                        result = mainForm.GetProject().CountValidInlets();
                    }
                    else
                    {
                        result = mainForm.GetProject().Lists[tableId].Count;
                    }
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Grays out the selected tab page when the grid has no rows and clears the gray when it has
    /// some. Nothing happens while the tab control is hidden or the selected tab isn't a
    /// StyledTabPage.
    /// </summary>
    private void UpdateEmptyState()
    {
        if (((Control)control4_0).Visible)
        {
            StyledTabPage tabPage = control4_0.SelectedTab as StyledTabPage;
            if (tabPage != null)
            {
                tabPage.SetGrayedOut(grid.Rows.Count == 0);
            }
        }
    }

    /// <summary>
    /// Opens the LID usage dialog modally for the unit on the given row, then selects that row's
    /// default cell again, because the dialog's changes may have altered the selection. Rows
    /// without a unit do nothing.
    /// </summary>
    private void ShowLidUsage(int rowIndex)
    {
        try
        {
            LidSection.TLIDUnit tlidunit = GetTlidUnit(rowIndex);
            if (tlidunit != null)
            {
                FormLIDUsage formLIDUsage = new FormLIDUsage(AppContext.MainForm, null);
                formLIDUsage.SetLidUnit(tlidunit);
                formLIDUsage.ShowDialog();
                formLIDUsage.Dispose();
                grid.ClearSelection();
                grid.Rows[rowIndex].Cells[GetDefaultName()].Selected = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Opens the inlet usage dialog for the link on the row, but only when the link already has an
    /// inlet.
    /// </summary>
    private void ShowInletUsage(int rowIndex)
    {
        try
        {
            TLink linksItem = GetLinkAt(rowIndex);
            if (linksItem != null && linksItem.Inlet != null)
            {
                FormInletUsage formInletUsage = new FormInletUsage(linksItem, null);
                formInletUsage.ShowDialog();
                formInletUsage.Dispose();
                grid.ClearSelection();
                // If the inlet survived the dialog and the row still exists, the row is
                // reselected. If the dialog removed the inlet, the link's inlet fields are cleared
                // and the attribute view refreshed.
                if (linksItem.Inlet != null && rowIndex < grid.Rows.Count)
                {
                    grid.Rows[rowIndex].Cells[GetDefaultName()].Selected = true;
                }
                else if (linksItem.Inlet == null)
                {
                    linksItem.WriteInletFields(null);
                    mainForm.RefreshAttributesAsync();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Reloads the current table via LoadTable and then restores the horizontal offset and first
    /// visible row saved before the reload. A zero offset or row 0 is the default after loading and
    /// is not reapplied, and a row index beyond the new row count is ignored.
    /// </summary>
    private void RestoreScrollPosition()
    {
        int horizontalScrollingOffset = grid.HorizontalScrollingOffset;
        int rowIndex = grid.FirstDisplayedScrollingRowIndex;
        LoadTable(currentTableId);
        if (horizontalScrollingOffset > 0)
        {
            grid.HorizontalScrollingOffset = horizontalScrollingOffset;
        }
        if (rowIndex > 0 && rowIndex < grid.Rows.Count)
        {
            grid.FirstDisplayedScrollingRowIndex = rowIndex;
        }
    }

    /// <summary>
    /// True for the SWMM LID tab: table 32, with the tab control visible and its last tab selected.
    /// That tab must sit past index 7, so the control needs at least nine tabs.
    /// </summary>
    internal bool IsLidTabSelected()
    {
        return mainForm.IsSwmmEngine() && currentTableId == 32 && ((Control)control4_0).Visible && control4_0.SelectedIndex == control4_0.TabPages.Count - 1 && control4_0.SelectedIndex > 7;
    }

    /// <summary>
    /// Same test as IsLidTabSelected for SWMM table 36, where the last tab must sit past index 6,
    /// so at least eight tabs are needed.
    /// </summary>
    internal bool IsExtraTabSelected()
    {
        return mainForm.IsSwmmEngine() && currentTableId == 36 && ((Control)control4_0).Visible && control4_0.SelectedIndex == control4_0.TabPages.Count - 1 && control4_0.SelectedIndex > 6;
    }

    /// <summary>
    /// True for EPANET table 13, which other methods in this partial treat as the demand table.
    /// </summary>
    internal bool IsInletTable()
    {
        return mainForm.IsEpanetEngine() && currentTableId == 13;
    }

    /// <summary>
    /// Opens the editor for the item on a row and afterwards puts the selection back on that item.
    /// The LID and inlet tabs open usage dialogs instead.
    /// </summary>
    private void SelectRowForItem(int rowIndex)
    {
        if (IsLidTabSelected())
        {
            ShowLidUsage(rowIndex);
            return;
        }
        if (IsExtraTabSelected())
        {
            ShowInletUsage(rowIndex);
            return;
        }
        string text = GetKeyColumnName();
        // The key and row count are captured before the editor opens, because the edit may rename,
        // add or remove items and reorder the grid.
        string key = grid.Rows[rowIndex].Cells[text].Value.ToString();
        int rowCount = grid.Rows.Count;
        if (mainForm.IsEpanetEngine())
        {
            ApplyProjectEdit(key);
        }
        else
        {
            ApplyEdit(key);
        }
        // Only a synchronized grid is reloaded here; otherwise the rows keep their current
        // content.
        if (isSynchronized)
        {
            RestoreScrollPosition();
        }
        grid.ClearSelection();
        int i;
        // Finds the row whose key matches the saved key, ignoring case and surrounding blanks. If
        // the item is gone but rows remain, the first row is selected. Example: after deleting
        // "TS1" in the editor, row 0 becomes current.
        for (i = 0; i < grid.Rows.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(key, grid.Rows[i].Cells[text].Value.ToString()))
            {
                break;
            }
        }
        if (i >= grid.Rows.Count && grid.Rows.Count > 0)
        {
            i = 0;
        }
        if (i < grid.Rows.Count)
        {
            grid.Rows[i].Cells[GetDefaultName()].Selected = true;
            grid.CurrentCell = grid.Rows[i].Cells[GetDefaultName()];
        }
        RefreshProjectState(rowCount);
    }

    /// <summary>
    /// Demand rows are keyed by the first inlet label column; all other tables by the table's name
    /// column.
    /// </summary>
    private string GetKeyColumnName()
    {
        if (IsInletTable())
        {
            return ModelConstants.InletLabelList()[0];
        }
        return GetTableName();
    }

    /// <summary>
    /// Updates project-wide item counts after the grid changed, given the row count from before the
    /// change. Galleries are touched only when the list was empty before or is empty now.
    /// </summary>
    private void RefreshProjectState(int previousCount)
    {
        int rowCount = GetRowCount(currentTableId);
        if (grid.Rows.Count == 0)
        {
            UpdateEmptyState();
        }
        if (previousCount == 0 || rowCount == 0)
        {
            string text = baseViewName;
            if (IsLidTabSelected())
            {
                // The LID and extra tabs keep their own gallery entries, named by the
                // RadarFolderPath and RadarGridLabel texts instead of baseViewName.
                text = ProjectControl.RadarFolderPath;
            }
            else if (IsExtraTabSelected())
            {
                text = ProjectControl.RadarGridLabel;
            }
            // EPANET always refreshes both galleries with the new count and stops here, even when
            // the count did not change.
            if (mainForm.IsEpanetEngine())
            {
                UpdateGalleryItemCount(text, rowCount);
                mainForm.ProjectCtrl.AddGalleryItem(text, rowCount);
                return;
            }
            if (previousCount != rowCount && !string.IsNullOrEmpty(text))
            {
                // For SWMM, a list that just became empty is removed from the side bar when its
                // panel is visible, otherwise its count is set to zero. The project control then
                // removes the entry in compact mode or shows it with a zero count.
                if (rowCount == 0)
                {
                    if (isPanelVisible)
                    {
                        RemoveGalleryItem(text);
                        LayoutSideBar();
                    }
                    else
                    {
                        UpdateGalleryItemCount(text, rowCount);
                    }
                    if (mainForm.ProjectCtrl.CompactMode)
                    {
                        mainForm.ProjectCtrl.RemoveGalleryItem(text);
                        return;
                    }
                    mainForm.ProjectCtrl.AddGalleryItem(text, rowCount);
                    return;
                }
                // A list that just gained items gets its count updated. In compact mode the
                // project gallery is rebuilt rather than given one entry.
                if (previousCount == 0)
                {
                    UpdateGalleryItemCount(text, rowCount);
                    if (mainForm.ProjectCtrl.CompactMode)
                    {
                        mainForm.ProjectCtrl.PopulateGallery(true);
                        return;
                    }
                    mainForm.ProjectCtrl.AddGalleryItem(text, rowCount);
                }
            }
        }
    }

    /// <summary>
    /// EPANET editor dispatch: 6 opens the pattern form, 7 the curve form and 13 the demands form.
    /// Any other table opens nothing.
    /// </summary>
    private void ApplyProjectEdit(string itemId)
    {
        switch (currentTableId)
        {
            case 6:
                mainForm.gclass27_0.ShowPatternForm(itemId);
                return;
            case 7:
                mainForm.gclass27_0.ShowCurveFormFor(currentTableId, itemId);
                return;
            default:
                if (currentTableId != 13)
                {
                    return;
                }
                mainForm.gclass27_0.ShowDemandsForm(itemId);
                break;
        }
    }

    /// <summary>
    /// SWMM editor dispatch keyed by currentTableId; tables 29, 30, 33, 34 and ids without a case
    /// open nothing.
    /// </summary>
    private void ApplyEdit(string itemId)
    {
        switch (currentTableId)
        {
            case 2:
                mainForm.gclass27_0.ShowRaingageForm(itemId);
                return;
            case 14:
            case 15:
            case 16:
            case 17:
            case 18:
            case 19:
            case 20:
            case 21:
                mainForm.gclass27_0.ShowCurveFormFor(currentTableId, itemId);
                return;
            case 22:
                mainForm.gclass27_0.ShowTimeSeriesForm(itemId);
                return;
            case 23:
                mainForm.gclass27_0.ShowPatternForm(itemId);
                return;
            case 24:
                mainForm.gclass27_0.ShowTransectForm(itemId);
                return;
            case 25:
                {
                    // The hydrograph form receives the selected tab's Tag as an int, or 0 when no
                    // tab is selected.
                    int tag = 0;
                    if (control4_0.SelectedTab != null)
                    {
                        tag = (int)control4_0.SelectedTab.Tag;
                    }
                    mainForm.gclass27_0.ShowHydrographForm(itemId, tag);
                    return;
                }
            case 26:
                mainForm.gclass27_0.ShowPollutantForm(itemId);
                return;
            case 27:
                mainForm.gclass27_0.ShowLanduseForm(itemId);
                return;
            case 28:
                mainForm.gclass27_0.ShowAquiferForm(itemId);
                return;
            case 29:
            case 30:
            case 33:
            case 34:
                break;
            case 31:
                mainForm.gclass27_0.ShowSnowPackForm(itemId);
                return;
            case 32:
                mainForm.gclass27_0.ShowLidForm(itemId);
                return;
            default:
                switch (currentTableId)
                {
                    case 35:
                        mainForm.gclass27_0.ShowStreetForm(itemId);
                        return;
                    case 36:
                        mainForm.gclass27_0.ShowInletForm(itemId);
                        return;
                }
                break;
        }
    }

    /// <summary>
    /// True when the grid is bound to a pixel layer, or to any layer whose grid has a GIS_UID
    /// column while the map has a current layer.
    /// </summary>
    internal bool IsGisLayerBound()
    {
        return (tgis_Layer_0 != null && tgis_Layer_0 is TGIS_LayerPixel) ||
            (tgis_Layer_0 != null && grid.Columns["GIS_UID"] != null && (mainForm != null && mainForm.GetCurrentLayer() != null));
    }

    /// <summary>
    /// Hands out a copy of the grid's default cell style, so callers can change it without
    /// affecting the grid.
    /// </summary>
    internal DataGridViewCellStyle CloneDefaultCellStyle()
    {
        return grid.DefaultCellStyle.Clone();
    }

    /// <summary>
    /// A left click only refreshes header styles. A right click on an unselected cell first makes
    /// it the only selected cell, so the context menu acts on what was clicked. Clicks on headers
    /// (row or column -1) keep the existing selection.
    /// </summary>
    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            RefreshHeaderStyles();
            return;
        }
        if (e.Button == MouseButtons.Right)
        {
            DataGridView.HitTestInfo hitTestInfo = grid.HitTest(e.X, e.Y);
            if (hitTestInfo.ColumnIndex >= 0 && hitTestInfo.RowIndex >= 0 && !grid.Rows[hitTestInfo.RowIndex].Cells[hitTestInfo.ColumnIndex].Selected)
            {
                grid.ClearSelection();
                grid.Rows[hitTestInfo.RowIndex].Cells[hitTestInfo.ColumnIndex].Selected = true;
                RefreshHeaderStyles();
                grid.Refresh();
            }
            bool hasSelection = HasSelection();
            // Adding a favorite needs both a selection and a bound layer; the other commands
            // depend only on the selection or on CanCopySelection.
            commandAddFavorite.Enabled = (hasSelection && tgis_Layer_0 != null);
            commandRemoveFavorite.Enabled = hasSelection;
            commandRenameFavorite.Enabled = CanCopySelection();
            centerViewCommand.Enabled = hasSelection;
            gclass84_0.Show(Control.MousePosition);
        }
    }

    /// <summary>
    /// Opens the editor for the one selected row of a project-list table. Layer-bound grids and
    /// selections that are not a single row are ignored.
    /// </summary>
    private void addRecordCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (tgis_Layer_0 == null)
            {
                int rowIndex;
                if (!TryGetSingleRow(out rowIndex))
                {
                    return;
                }
                SelectRowForItem(rowIndex);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Any pending cell edit is committed first; if the commit fails, the selection is left
    /// unchanged.
    /// </summary>
    private void commandExport_Click(object sender, CommandEventArgs e)
    {
        if (!TryCommitGridEdit())
        {
            return;
        }
        SelectAllRows();
    }

    /// <summary>
    /// Rebuilds the data table's columns for a LID layer type: the name column, an export label
    /// column for type 3, the layer's value columns, and a trailing description column. A negative
    /// type gives one localized column in place of the layer columns.
    /// </summary>
    private void BuildColumnsForTable(int tableType)
    {
        ResetDataTable();
        columnIndexByName.Clear();
        dataTable.Columns.Add(GetTableName(), typeof(string));
        if (tableType < 0)
        {
            dataTable.Columns.Add(Localizer2.GetLocalizedString("7880"), typeof(string));
        }
        else
        {
            if (tableType == 3)
            {
                dataTable.Columns.Add(GetExportLabel(), typeof(string));
            }
            bool hasTextColumn = tableType == 0 || tableType == 1 || tableType == 2 || tableType == 3;
            int[] layerIndexes;
            int textIndex;
            List<string> list = LidSection.TLID.BuildLayerList(tableType, out layerIndexes, out textIndex);
            // The layer indexes are relative to the layer list, so the number of leading columns
            // already added is added to them. Example: with type 3 there are two leading columns,
            // so a layer index of 4 becomes column 6.
            firstUnitColumn = layerIndexes[0] + dataTable.Columns.Count;
            filterColumnIndex = layerIndexes[1] + dataTable.Columns.Count;
            itemHeight = layerIndexes[2] + dataTable.Columns.Count;
            fourthUnitColumn = layerIndexes[3] + dataTable.Columns.Count;
            fifthUnitColumn = layerIndexes[4] + dataTable.Columns.Count;
            int count = dataTable.Columns.Count;
            pendingRowIndex = layerIndexes[5];
            for (int i = 0; i < list.Count; i++)
            {
                // The list entry at textIndex becomes a string column only for types 0 to 3. All
                // other entries are float columns whose caption maps to their list position in
                // columnIndexByName.
                if (i == textIndex)
                {
                    if (hasTextColumn)
                    {
                        dataTable.Columns.Add(list[i], typeof(string));
                    }
                }
                else
                {
                    dataTable.Columns.Add(list[i], typeof(float));
                    columnIndexByName.Add(list[i], i);
                }
            }
            // pendingRowIndex gets the same leading-column offset as the other indexes, applied
            // after the loop.
            pendingRowIndex += count;
        }
        // lastColumnIndex is the position of the description column added on the next line.
        lastColumnIndex = dataTable.Columns.Count;
        dataTable.Columns.Add(GetDialogTitle(), typeof(string));
    }

    /// <summary>
    /// Rebuilds columns for the LID unit table: a key column, a column holding the TLIDUnit object
    /// itself, then one column per LidSection name.
    /// </summary>
    private void BuildUnitColumns()
    {
        ResetDataTable();
        columnIndexByName.Clear();
        keyColumnName = Localizer2.GetLocalizedName("6722");
        pendingText = Localizer2.GetLocalizedName("8725");
        dataTable.Columns.Add(keyColumnName, typeof(string));
        dataTable.Columns.Add(pendingText, typeof(LidSection.TLIDUnit));
        string text;
        string text2;
        string text3;
        // Names 1 and 2 get unit suffixes that depend on whether the project uses SI units.
        if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usSI)
        {
            text2 = AppConstants.ErrorCaption;
            text3 = AppConstants.WarningCaption;
        }
        else
        {
            text2 = AppConstants.ConfirmCaption;
            text3 = AppConstants.QuestionCaption;
        }
        for (int i = 0; i < LidSection.Names.Length; i++)
        {
            text = LidSection.Names[i];
            if (i == 1)
            {
                text += text2;
            }
            else if (i == 2)
            {
                text += text3;
            }
            // Names 0 and 6 are integer columns and names 1 to 5 float columns tracked in
            // columnIndexByName. Names from 7 on are text.
            if (i == 0 || i == 6)
            {
                dataTable.Columns.Add(text, typeof(int));
            }
            else if (i < 7)
            {
                dataTable.Columns.Add(text, typeof(float));
                columnIndexByName.Add(text, i);
            }
            else
            {
                dataTable.Columns.Add(text, typeof(string));
            }
        }
    }

    /// <summary>
    /// Rebuilds columns from field definitions. Heading entries make no column, and only analysed
    /// fields are entered in columnIndexByName, mapped to their index in the definitions array.
    /// </summary>
    private void BuildColumnsFromDefinitions(FieldCatalog.FieldDefinition[] fields, bool addDescription, bool addNameColumn = false)
    {
        ResetDataTable();
        string text;
        if (addNameColumn)
        {
            DataColumn dataColumn = new DataColumn(GetTableName(), typeof(string));
            dataTable.Columns.Add(dataColumn);
        }
        columnIndexByName.Clear();
        for (int i = 0; i < fields.Length; i++)
        {
            // The first field, the name, makes the table's name column (GetTableName), whose
            // caption may be an absent text.
            text = i == 0 ? GetTableName() : fields[i].CaptionText;
            if (fields[i].Style != FieldCatalog.TEditStyle.esHeading)
            {
                // The two helpers may append unit text to the caption before the column is
                // created, so the column name includes any units.
                FormInletUsage.AppendUnitSuffix(fields, i, ref text);
                FormStreetEditor.AppendUnitText(fields, i, ref text);
                Type type = fields[i].GetDataType();
                dataTable.Columns.Add(text, type);
                if (fields[i].IsAnalysed)
                {
                    columnIndexByName.Add(text, i);
                }
            }
        }
        // With registration checked, the gage table gets two extra columns, a date and a number.
        if (FormMain.IsRegistrationChecked && fields == FormRaingage.GetGageFields())
        {
            dataTable.Columns.Add(GetGroupLabel(), typeof(DateTime));
            dataTable.Columns.Add(GetMessageText(), typeof(double));
        }
        if (addDescription)
        {
            dataTable.Columns.Add(GetDialogTitle(), typeof(string));
        }
    }

    /// <summary>
    /// Disables the palette and header label and resets both: the label then shows only the suffix
    /// text, and the palette's value is set to -1.
    /// </summary>
    private void DisableInfo()
    {
        cellColorPalette.Enabled = false;
        headerLabel.Enabled = false;
        SetInfoText("", -1);
        cellColorPalette.SetValue(-1);
    }

    /// <summary>
    /// Sets the header label to text plus a localized suffix and passes text and index to the
    /// palette. Nothing happens before the tab and its gcontrol11_0 exist. A null text keeps the
    /// current label but still re-lays out the controls.
    /// </summary>
    private void SetInfoText(string text, int index)
    {
        if (this.tab == null || Tab.gcontrol11_0 == null)
        {
            return;
        }
        if (text != null)
        {
            headerLabel.Text = text + Localizer2.GetLocalizedString("7892");
        }
        LayoutInfoControls();
        cellColorPalette.SetFieldName(text);
        cellColorPalette.SetValue(index);
    }

    /// <summary>
    /// Places the header label and the palette left to right after the leading header controls,
    /// with 6-pixel gaps.
    /// </summary>
    private void LayoutInfoControls()
    {
        int num = 108;
        int num2;
        // A label narrower than 108 pixels is padded on the left so its right edge stays at the
        // same place. Example: an 80-pixel label gets 28 pixels of padding.
        if (headerLabel.Width < 108)
        {
            num2 = num - headerLabel.Width;
        }
        else
        {
            num2 = 0;
        }
        // In the alternate icon mode the label follows gclass113_4, or the bottom separator when
        // that control is hidden; otherwise it follows gclass113_0.
        if (Tab.IconSize == FormMain.ExportMode.Alternate)
        {
            if (gclass113_4.Visible)
            {
                num2 = num2 + gclass113_4.Location.X + gclass113_4.Width + 6;
            }
            else
            {
                num2 = bottomSeparator.Location.X + 6;
            }
        }
        else
        {
            num2 = num2 + gclass113_0.Location.X + gclass113_0.Width + 6;
        }
        int num3 = (headerPanel.Height - headerLabel.Height) / 2;
        headerLabel.Location = new System.Drawing.Point(num2, num3);
        num2 = num2 + headerLabel.Width + 6;
        // The palette keeps equal top and bottom margins equal to its current Y position. It is
        // moved, and the secondary controls re-laid out, only when its position or height actually
        // changes; the search box is laid out every time.
        int num4 = headerPanel.Height - cellColorPalette.Location.Y * 2;
        if (num2 != cellColorPalette.Location.X || num4 != cellColorPalette.Height)
        {
            cellColorPalette.Location = new System.Drawing.Point(num2, cellColorPalette.Location.Y);
            cellColorPalette.Height = num4;
            cellColorPalette.BringToFront();
            LayoutSecondaryControls();
        }
        LayoutSearchBox();
    }

    /// <summary>
    /// Places rowLayout so it spans from its leading control to the palette's right edge. With
    /// large icons, the layout and secondaryInfoLabel are centered as a vertical pair with a
    /// 6-pixel gap, and the label is centered under rowLayout 8 pixels above the panel bottom and
    /// shown only when rowLayout is visible.
    /// </summary>
    private void LayoutSecondaryControls()
    {
        if (IsLargeIconSize())
        {
            int num = gclass113_4.Bounds.Right + 6;
            int num2 = (headerPanel.Height - rowLayout.Height - 6 - secondaryInfoLabel.Height) / 2;
            rowLayout.Location = new System.Drawing.Point(num, num2);
            rowLayout.Width = cellColorPalette.Bounds.Right - num;
            secondaryInfoLabel.Visible = rowLayout.Visible;
            num += (rowLayout.Width - secondaryInfoLabel.Width) / 2;
            num2 = headerPanel.Height - 8 - secondaryInfoLabel.Height;
            secondaryInfoLabel.Location = new System.Drawing.Point(num, num2);
            return;
        }
        // Without large icons the secondary label is hidden and rowLayout alone is centered
        // vertically after gclass113_0.
        secondaryInfoLabel.Visible = false;
        int num3 = gclass113_0.Bounds.Right + 6;
        int num4 = (headerPanel.Height - rowLayout.Height) / 2;
        rowLayout.Location = new System.Drawing.Point(num3, num4);
        rowLayout.Width = cellColorPalette.Bounds.Right - num3;
    }
}
