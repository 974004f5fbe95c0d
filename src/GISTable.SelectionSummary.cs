/*
 * Turns the selected grid row back into the shared pattern, hydrograph or LID object, and checks
 * edits to LID unit cells before storing them. When the tab changes, it rebuilds the single grid
 * and restores the selected row. It also sums up the style of the selected cells into header info,
 * and fills the timeseries and curve tables from project lists. The selected tab page's int Tag
 * picks the variant in every builder and loader, and currentTableId picks which one runs. While
 * columnSelectionActive is true, header restyling is skipped and data errors are quietly replaced
 * with default values. The loaders add dataTable columns, fill rows, call ApplySortFromState, then
 * add combo and button columns to the grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

public partial class GISTable : UserControl, ITabHost, IListHost, IFavoriteStore
{
    /// <summary>
    /// Returns null unless the table is 23, id is non-empty, this.pattern is set, a tab is selected
    /// and its Tag is 0 to 3. Otherwise it fills this.pattern from the row and returns that same
    /// instance, so each call overwrites the previous result.
    /// </summary>
    private TObject BuildPatternObject(int rowIndex, string id)
    {
        TPattern tPattern = null;
        if (this.currentTableId == 23 && id != "" && this.pattern != null)
        {
            int num = -1;
            NTabPage selectedTab = this.tabControl.SelectedTab;
            if (selectedTab != null)
            {
                // The tab Tag must be a boxed int; the unboxing cast throws for any other type.
                // Its value becomes both the column-name set and PatternType.
                int patternType = (int)selectedTab.Tag;
                string[] array;
                switch (patternType)
                {
                    // An unknown tag returns null before this.pattern is touched, so the shared
                    // object keeps its earlier ID and data.
                    default:
                        return null;
                    case 0:
                        array = FormPattern.GetMonthNames();
                        break;
                    case 1:
                        array = FormPattern.GetDayNames();
                        break;
                    case 2:
                    // Tags 2 and 3 share one column list: every entry of FormPattern.hourLabels with
                    // "AM" appended, then every entry again with "PM", so the AM half comes first
                    // and index num lines up with Data[num].
                    case 3:
                        {
                            List<string> list = new List<string>();
                            num = 0;
                            while (num < FormPattern.hourLabels.Length)
                            {
                                list.Add(FormPattern.hourLabels[num] + "AM");
                                num++;
                            }
                            num = 0;
                            while (num < FormPattern.hourLabels.Length)
                            {
                                list.Add(FormPattern.hourLabels[num] + "PM");
                                num++;
                            }
                            array = list.ToArray();
                            break;
                        }
                }
                // ID, type and comment are set on the existing object. Data entries for columns
                // whose cell is null keep whatever value they held before.
                tPattern = this.pattern;
                tPattern.ID = id;
                tPattern.PatternType = patternType;
                // The comment column is found by the caption GetCancelCaption() returns. A null
                // cell clears Comment to an empty string instead of keeping the old text.
                if (this.grid.Rows[rowIndex].Cells[GetCancelCaption()].Value != null)
                {
                    tPattern.Comment = this.grid.Rows[rowIndex].Cells[GetCancelCaption()].Value.ToString();
                }
                else
                {
                    tPattern.Comment = "";
                }
                // array[num] names the grid column and num is the Data slot. Column order
                // therefore decides slot order, so the first hour label with "AM" goes to Data[0].
                num = 0;
                while (num < array.Length)
                {
                    if (this.grid.Rows[rowIndex].Cells[array[num]].Value != null)
                    {
                        tPattern.Data[num] = this.grid.Rows[rowIndex].Cells[array[num]].Value.ToString();
                    }
                    num++;
                }
            }
        }
        return tPattern;
    }

    /// <summary>
    /// Fills this.hydrograph for table 25 and returns it; it returns null if the guards fail. The
    /// tab Tag selects which first-dimension slice of HasData, Params and InitAbs is rewritten, and
    /// other slices keep their values.
    /// </summary>
    private TObject BuildHydrographObject(int rowIndex, string id)
    {
        THydrograph tHydrograph = null;
        if (this.currentTableId == 25 && id != "" && this.hydrograph != null)
        {
            int num = (int)((Control)this.tabControl.SelectedTab).Tag;
            tHydrograph = this.hydrograph;
            tHydrograph.ID = id;
            // Field definition 1 is the raingage column. Its value is read with no null check, so
            // an empty raingage cell throws here.
            string name = FormHydrograph.GetFieldDefinitions()[1].CaptionText;
            tHydrograph.Raingage = this.grid.Rows[rowIndex].Cells[name].Value.ToString();
            // HasData for this slice is reset first and set again only if some Params cell is
            // non-empty. InitAbs values never affect it.
            tHydrograph.HasData[num] = false;
            // num2 walks the field definitions in order. Definitions 2 to 10 feed Params and 11 to
            // 19 feed InitAbs, because both loops advance it nine times.
            int num2 = 2;
            for (int i = 0; i < 3; i++)
            {
                // The inner index j is the second array dimension. Definitions therefore fill
                // Params[num, 0..2, 0] first, and definition 5 lands at Params[num, 0, 1].
                for (int j = 0; j < 3; j++)
                {
                    name = FormHydrograph.GetFieldDefinitions()[num2].CaptionText;
                    if (this.grid.Rows[rowIndex].Cells[name].Value != null)
                    {
                        tHydrograph.Params[num, j, i] = this.grid.Rows[rowIndex].Cells[name].Value.ToString();
                        // An empty string is stored as null, so a blank cell and a missing value
                        // end up the same. That lets the HasData test below rely on null alone.
                        if (tHydrograph.Params[num, j, i].Length == 0)
                        {
                            tHydrograph.Params[num, j, i] = null;
                        }
                    }
                    else
                    {
                        tHydrograph.Params[num, j, i] = null;
                    }
                    num2++;
                    if (tHydrograph.Params[num, j, i] != null && tHydrograph.Params[num, j, i].Length > 0)
                    {
                        tHydrograph.HasData[num] = true;
                    }
                }
            }
            // num2 carries on from 11 here, so the InitAbs definitions must directly follow the
            // nine Params definitions.
            for (int k = 0; k < 3; k++)
            {
                for (int l = 0; l < 3; l++)
                {
                    name = FormHydrograph.GetFieldDefinitions()[num2].CaptionText;
                    if (this.grid.Rows[rowIndex].Cells[name].Value != null)
                    {
                        tHydrograph.InitAbs[num, l, k] = this.grid.Rows[rowIndex].Cells[name].Value.ToString();
                        if (tHydrograph.InitAbs[num, l, k].Length == 0)
                        {
                            tHydrograph.InitAbs[num, l, k] = null;
                        }
                    }
                    else
                    {
                        tHydrograph.InitAbs[num, l, k] = null;
                    }
                    num2++;
                }
            }
        }
        return tHydrograph;
    }

    /// <summary>
    /// Fills this.lid for table 32 from the row and returns it; it returns null if the guards fail.
    /// The LID kind decides which layer arrays are reloaded, and arrays outside that kind keep
    /// their old contents.
    /// </summary>
    private TObject BuildTlidObject(int rowIndex, string id)
    {
        LidSection.TLID tLID = null;
        if (this.currentTableId == 32 && !string.IsNullOrEmpty(id) && this.lid != null)
        {
            int num = (int)((Control)this.tabControl.SelectedTab).Tag;
            // Tab Tags are one-based here, so Tag 1 gives case 0. A Tag outside 1 to 8 matches no
            // case, so only the ID is updated.
            num--;
            tLID = this.lid;
            tLID.ID = id;
            switch (num)
            {
                case 0:
                    this.LoadLayerValues(LidSection.TLID.Attr_SurfaceLayer, ref tLID.SurfaceLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_SoilLayer, ref tLID.SoilLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_StorageLayer, ref tLID.StorageLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_DrainLayer, ref tLID.DrainLayer, rowIndex);
                    this.LoadDrainRemovals(tLID, rowIndex);
                    break;
                case 1:
                    this.LoadLayerValues(LidSection.TLID.Attr_SurfaceLayer, ref tLID.SurfaceLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_StorageLayer, ref tLID.StorageLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_DrainLayer, ref tLID.DrainLayer, rowIndex);
                    this.LoadDrainRemovals(tLID, rowIndex);
                    break;
                case 2:
                    this.LoadLayerValues(LidSection.TLID.Attr_SurfaceLayer, ref tLID.SurfaceLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_SoilLayer, ref tLID.SoilLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_PavementLayer, ref tLID.PavementLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_StorageLayer, ref tLID.StorageLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_DrainLayer, ref tLID.DrainLayer, rowIndex);
                    this.LoadDrainRemovals(tLID, rowIndex);
                    break;
                case 3:
                    {
                        // The covered flag is read only when the cell holds a string, and only an
                        // exact, case-sensitive "YES" sets it true. A non-string value leaves
                        // Covered unchanged.
                        object value = this.grid.Rows[rowIndex].Cells[GetExportLabel()].Value;
                        if (value is string text)
                        {
                            tLID.Covered = text == "YES";
                        }
                        this.LoadLayerValues(LidSection.TLID.Attr_StorageLayer, ref tLID.StorageLayer, rowIndex);
                        this.LoadLayerValues(LidSection.TLID.Attr_DrainLayer, ref tLID.DrainLayer, rowIndex);
                        this.LoadDrainRemovals(tLID, rowIndex);
                        break;
                    }
                case 4:
                    this.LoadLayerValues(LidSection.TLID.Attr_SurfaceLayer, ref tLID.SurfaceLayer, rowIndex);
                    break;
                case 5:
                    this.LoadLayerValues(LidSection.TLID.Attr_SurfaceLayer, ref tLID.SurfaceLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_SoilLayer, ref tLID.SoilLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_StorageLayer, ref tLID.StorageLayer, rowIndex);
                    break;
                case 6:
                    this.LoadLayerValues(LidSection.TLID.Attr_SurfaceLayer, ref tLID.SurfaceLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_SoilLayer, ref tLID.SoilLayer, rowIndex);
                    this.LoadLayerValues(LidSection.TLID.Attr_DrainMatLayer, ref tLID.DrainMatLayer, rowIndex);
                    break;
                case 7:
                    this.LoadLayerValues(LidSection.TLID.Attr_SurfaceLayer, ref tLID.SurfaceLayer, rowIndex);
                    // This kind reads the Attr_DownspoutLayer columns but stores them in the
                    // DrainLayer array.
                    this.LoadLayerValues(LidSection.TLID.Attr_DownspoutLayer, ref tLID.DrainLayer, rowIndex);
                    break;
            }
        }
        return tLID;
    }

    /// <summary>
    /// Rebuilds target.DrainRemovals from the grid row, with one entry per key in project list 26.
    /// Clearing first means a key whose column is missing or whose cell is not a valid number is
    /// dropped instead of keeping a stale value.
    /// </summary>
    private void LoadDrainRemovals(LidSection.TLID target, int rowIndex)
    {
        target.DrainRemovals.Clear();
        foreach (string key in this.mainForm.GetProject().Lists[26].Keys)
        {
            // The column name comes from LidSection.TLID.UncertaintyLabel(key). If no such column
            // exists the lookup gives null, and the key is skipped.
            DataGridViewColumn dataGridViewColumn = this.grid.Columns[LidSection.TLID.UncertaintyLabel(key)];
            if (dataGridViewColumn != null && AppHelpers.TryToFloat(this.grid.Rows[rowIndex].Cells[dataGridViewColumn.Index].Value, out var removal))
            {
                target.DrainRemovals.Add(key, removal);
            }
        }
    }

    /// <summary>
    /// Copies columnNames[i] to values[i] for one row, writing into the existing array, so values
    /// must be at least as long as columnNames. If a column is missing, that slot keeps its old
    /// value. A null cell is written as "0".
    /// </summary>
    private void LoadLayerValues(string[] columnNames, ref string[] values, int rowIndex)
    {
        for (int i = 0; i < columnNames.Length; i++)
        {
            DataGridViewColumn dataGridViewColumn = this.grid.Columns[columnNames[i]];
            if (dataGridViewColumn == null)
            {
                continue;
            }
            object value = this.grid.Rows[rowIndex].Cells[dataGridViewColumn.Index]?.Value;
            if (value != null)
            {
                values[i] = value.ToString();
            }
            else
            {
                values[i] = "0";
            }
        }
    }

    /// <summary>
    /// Returns the cell in column pendingText only when it holds a LidSection.TLIDUnit object. A
    /// null or any other value gives null, so callers must handle a row with no unit.
    /// </summary>
    private LidSection.TLIDUnit GetTlidUnit(int rowIndex)
    {
        object value = this.grid.Rows[rowIndex].Cells[this.pendingText].Value;
        if (value != null)
        {
            LidSection.TLIDUnit lidUnit = value as LidSection.TLIDUnit;
            if (lidUnit != null)
            {
                return lidUnit;
            }
        }
        return null;
    }

    /// <summary>
    /// Checks one edited cell of an LID unit row and stores it in the row's TLIDUnit.Data. It
    /// returns false if the row has no unit, the column is not recognized, or the value is out of
    /// range. Any exception also returns false; it is shown in a dialog when showErrors is true, or
    /// copied to errorText otherwise.
    /// </summary>
    private bool TrySetCellValue(int rowIndex, int columnIndex, ref string value, bool showErrors, ref string errorText)
    {
        try
        {
            LidSection.TLIDUnit tLIDUnit = this.GetTlidUnit(rowIndex);
            if (tLIDUnit == null)
            {
                return false;
            }
            int num = -1;
            string name = this.grid.Columns[columnIndex].Name;
            // The first LidSection.Names entry that is a prefix of the column name wins. A column
            // name that starts with an earlier entry's text is therefore treated as that earlier
            // field.
            for (int i = 0; i < LidSection.Names.Length; i++)
            {
                if (name.StartsWith(LidSection.Names[i]))
                {
                    num = i;
                    break;
                }
            }
            if (num < 0)
            {
                return false;
            }
            // Names indexes above 9 are refused. Index 9 falls to the float branch below, and like
            // index 8 it writes Data[9].
            if (num > 9)
            {
                return false;
            }
            if (num == 0)
            {
                // Index 0 must be a positive integer. Convert.ToInt32 throws on text such as
                // "2.5", which ends in the catch block, while "0" or "-3" just return false.
                if (Convert.ToInt32(value) <= 0)
                {
                    return false;
                }
                tLIDUnit.Data[num] = value;
            }
            else if (num == 7)
            {
                if (string.IsNullOrEmpty(value))
                {
                    tLIDUnit.Data[7] = string.Empty;
                    tLIDUnit.Data[8] = string.Empty;
                }
                else
                {
                    // A full path is split: the file name goes to Data[7] and the folder to
                    // Data[8]. An empty value clears both.
                    string directoryName = Path.GetDirectoryName(value);
                    string fileName = Path.GetFileName(value);
                    // With no folder in the value, the folder of
                    // this.mainForm.gclass1_0.string_108 is used, but only when gclass1_0 is set;
                    // otherwise Data[8] stays empty.
                    if (string.IsNullOrEmpty(directoryName) && this.mainForm.gclass1_0 != null)
                    {
                        directoryName = Path.GetDirectoryName(this.mainForm.gclass1_0.string_108);
                    }
                    tLIDUnit.Data[7] = fileName;
                    tLIDUnit.Data[8] = directoryName;
                }
            }
            else if (num == 8)
            {
                tLIDUnit.Data[9] = value;
            }
            else
            {
                // Every remaining index must parse as a float; bad text throws and is caught
                // below. The original string, not the parsed number, is what gets stored.
                float num2 = Convert.ToSingle(value);
                if (num == 3 || num == 4 || num == 5)
                {
                    // Indexes 3 to 5 must lie between 0 and 100, so "150" or "-1" is refused.
                    // Writing the test as !(num2 >= 0) also refuses NaN.
                    if (num2 > 100f || !(num2 >= 0f))
                    {
                        return false;
                    }
                }
                else if (num == 6)
                {
                    // Index 6 becomes a 0/1 flag: "0.5" becomes "1", and "0" or "-2" becomes "0".
                    // The normalized text is written back to the cell and, through the ref
                    // parameter, to the caller.
                    if (num2 > 0f)
                    {
                        value = "1";
                    }
                    else
                    {
                        value = "0";
                    }
                    this.grid.Rows[rowIndex].Cells[columnIndex].Value = value;
                }
                tLIDUnit.Data[num] = value;
            }
            // When called with showErrors true, the main form's status is refreshed after a good
            // edit.
            if (showErrors)
            {
                this.mainForm.RefreshStatusSafe(true);
            }
            return true;
        }
        catch (Exception ex)
        {
            if (showErrors)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            else
            {
                errorText = AppHelpers.GetExceptionDetails(ex);
            }
        }
        // Only reached after an exception was caught.
        return false;
    }

    /// <summary>
    /// Rebuilds the grid for the newly selected tab. It does nothing while isEditing2 is set. The
    /// ID of a single selected row is kept so the same object can be selected again after
    /// reloading, for hydrographs and land uses only.
    /// </summary>
    private void tabControl_SelectedTabChanged(object sender, EventArgs e)
    {
        if (this.isEditing2)
        {
            return;
        }
        try
        {
            string text = null;
            // Raised before the grid is torn down so grid_DataError fills default values without a
            // message box and RefreshHeaderStyles skips work during the rebuild.
            // ResetSelectionState runs in finally even on failure.
            this.columnSelectionActive = true;
            if (this.TryGetSingleRow(out var selectedRow))
            {
                // The ID cell is read with no null check, so an empty name cell throws. The catch
                // block shows that error and the grid is not rebuilt.
                text = this.grid.Rows[selectedRow].Cells[GetTableName()].Value.ToString();
            }
            this.ScrollGridToLeftEdge();
            this.grid.DataSource = null;
            this.grid.Columns.Clear();
            ((Control)this.tabControl.SelectedTab).Controls.Add((Control)this.grid);
            this.grid.Dock = DockStyle.Fill;
            this.DisableInfo();
            int tabIndex = (int)((Control)this.tabControl.SelectedTab).Tag;
            // Each table family stores the tab it was on in its own LastTabIndexes slot: pattern
            // 0, hydrograph 1, land use 2, LID 3, curves 4, inlets 5. Any other table hides the
            // tab control instead.
            switch (this.currentTableId)
            {
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                    this.LoadCurveTable();
                    this.LastTabIndexes[4] = tabIndex;
                    break;
                case 23:
                    this.LoadPatternGrid();
                    this.LastTabIndexes[0] = tabIndex;
                    break;
                case 25:
                    this.LoadHydrographGrid();
                    this.LastTabIndexes[1] = tabIndex;
                    break;
                case 27:
                    this.LoadLandUseGrid();
                    this.LastTabIndexes[2] = tabIndex;
                    break;
                case 32:
                    this.LoadLidGrid();
                    this.LastTabIndexes[3] = tabIndex;
                    break;
                case 36:
                    this.LoadInletGrid();
                    this.LastTabIndexes[5] = tabIndex;
                    break;
                default:
                    ((Control)this.tabControl).Visible = false;
                    break;
            }
            // Only tables 25 and 27 restore the selection. The loop selects the first row whose
            // name matches the kept ID using AppHelpers.EqualsIgnoreCaseTrimmed, and tabIndex is
            // reused as the row counter.
            if ((this.currentTableId == 25 || this.currentTableId == 27) && !string.IsNullOrEmpty(text))
            {
                this.grid.ClearSelection();
                tabIndex = 0;
                while (tabIndex < this.grid.Rows.Count)
                {
                    if (this.grid.Rows[tabIndex].Cells[GetTableName()] != null && AppHelpers.EqualsIgnoreCaseTrimmed(this.grid.Rows[tabIndex].Cells[GetTableName()].Value.ToString(), text))
                    {
                        this.grid.Rows[tabIndex].Selected = true;
                        break;
                    }
                    tabIndex++;
                }
            }
            this.DisableColumnSorting();
            this.FitColumnWidths();
            this.AlignColumnsByType();
            this.ResetSelectionState();
            this.DisableInfo();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            this.ResetSelectionState();
        }
    }

    /// <summary>
    /// Handles grid data errors. It shows a message unless the error is the combo box "value is not
    /// valid" text or the grid is being rebuilt. A bad combo text may be fixed by matching it to an
    /// item; otherwise the edit is cancelled and the cell gets error text.
    /// </summary>
    private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        if (e.Exception.Message != "DataGridViewComboBoxCell value is not valid." && !this.columnSelectionActive)
        {
            FormMessage.ShowTextWithIcon(e.Exception.Message, MessageBoxIcon.Hand);
        }
        // This repair applies only to combo columns with a reference value type and
        // ComboCellTemplate items. If the cell text matches an item under
        // AppHelpers.EqualsIgnoreCaseTrimmed, the item object is stored and the method returns
        // before e.Cancel is set.
        if (this.grid.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn dataGridViewComboBoxColumn && this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value != null && dataGridViewComboBoxColumn.CellTemplate is ComboCellTemplate template && template.Items != null && !this.grid.Columns[e.ColumnIndex].ValueType.IsValueType)
        {
            string text = this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();
            int num = 0;
            while (num < template.Items.Count)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(text, template.Items[num].ToString()))
                {
                    this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = template.Items[num];
                    return;
                }
                num++;
            }
        }
        e.Cancel = true;
        this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = e.Exception.Message;
        e.ThrowException = false;
        // During a rebuild there is no edit to cancel, so the bad value is replaced: value-type
        // columns get 0 and others get null. In normal use the user's edit is cancelled instead.
        if (this.columnSelectionActive)
        {
            if (this.grid.Columns[e.ColumnIndex].ValueType.IsValueType)
            {
                this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = 0;
            }
            else
            {
                this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = null;
            }
        }
        else
        {
            this.grid.CancelEdit();
        }
        // Marks that a cell error happened, whichever path was taken.
        this.hasCellError = true;
    }

    /// <summary>
    /// Selects every cell and rebuilds selectedRowIndexes to hold every row index from 0 to
    /// Rows.Count - 1 in order. RefreshHeaderStyles is called last, after ResetSelectionState.
    /// </summary>
    internal void SelectAllRows()
    {
        this.columnSelectionActive = true;
        this.grid.SelectAll();
        this.selectedRowIndexes.Clear();
        for (int i = 0; i < this.grid.Rows.Count; i++)
        {
            this.selectedRowIndexes.Add(i);
        }
        this.grid.Focus();
        this.ResetSelectionState();
        this.RefreshHeaderStyles();
    }

    /// <summary>
    /// baseViewName is also the view name passed to FormReplaceInTable by searchCommand_Click.
    /// </summary>
    private void ShowObject(string name)
    {
        this.pnlMain.SetHeaderText(name);
        this.baseViewName = name;
    }

    private void ClearObjectView()
    {
        // The header caption is reset only when mainForm is set, but the view name, profile
        // selection and header action text are cleared in every case.
        if (this.mainForm != null)
        {
            this.pnlMain.SetHeaderText(GetHeaderCaption());
        }
        this.baseViewName = null;
        this.profileSelector.SelectedIndex(-1);
        this.pnlMain.GetHeader().ActionText = null;
    }

    /// <summary>
    /// Resets every column header to headerCellStyle, then gives highlightHeaderStyle to columns
    /// with at least one selected visible cell. It then refreshes, updates commands and the
    /// selection summary. It returns at once during a grid rebuild, and errors are only written to
    /// the console.
    /// </summary>
    private void RefreshHeaderStyles()
    {
        try
        {
            if (this.columnSelectionActive)
            {
                return;
            }
            for (int i = 0; i < this.grid.Columns.Count; i++)
            {
                this.grid.Columns[i].HeaderCell.Style = this.headerCellStyle;
            }
            List<int> list = this.GetSelectedColumnIndexes();
            for (int i = 0; i < list.Count; i++)
            {
                this.grid.Columns[list[i]].HeaderCell.Style = this.highlightHeaderStyle;
            }
            this.grid.Refresh();
            this.UpdateCommandStates();
            this.ApplySelectionSummary();
        }
        catch (Exception value)
        {
            Console.Write(value);
        }
    }

    /// <summary>
    /// In single mode it sums up the cell style tags of the selected cells. When the display mode
    /// is AlignMode.Value2 it shows the FavoritePage of the selection. In any other mode it does
    /// nothing.
    /// </summary>
    private void ApplySelectionSummary()
    {
        try
        {
            if (this.IsSingleMode())
            {
                this.ShowSelectionSummary();
            }
            else if (this.GetDisplayMode() == AlignMode.Value2)
            {
                this.ShowSelectedStyleSummary();
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    /// <summary>
    /// Must run before ShowSelectedStyleSummary, which uses rowLayout. The picker is sized to the
    /// profile selector's height so both sit level in the header panel.
    /// </summary>
    private void CreateSummaryControls()
    {
        this.secondaryInfoLabel = this.CreateTitleLabel();
        this.headerPanel.Controls.Add(this.secondaryInfoLabel);
        this.rowLayout = new DataSourcePicker(null);
        this.rowLayout.Height = this.profileSelector.Height;
        this.headerPanel.Controls.Add(this.rowLayout);
        this.summaryStyle = new FavoritePage(0, 0, null, null)
        {
            Color = Color.White
        };
    }

    private void ShowSelectedStyleSummary()
    {
        FavoritePage item = this.FindSelectedStyleTag();
        this.rowLayout.SetSelectedPage(item);
    }

    /// <summary>
    /// Returns the first selected cell's style Tag that is a FavoritePage, or null when no selected
    /// cell has one. The order follows the SelectedCells collection.
    /// </summary>
    private FavoritePage FindSelectedStyleTag()
    {
        FavoritePage result = null;
        DataGridViewSelectedCellCollection selectedCells = this.grid.SelectedCells;
        for (int i = 0; i < selectedCells.Count; i++)
        {
            FavoritePage page = selectedCells[i].Style.Tag as FavoritePage;
            if (page != null)
            {
                result = page;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Works out one shared style tag for the selection and passes it with a caption to
    /// SetInfoText. The caption is the column header when there is one summary column, or a
    /// localized text for several. If no summary columns are found, the info area is disabled.
    /// </summary>
    private void ShowSelectionSummary()
    {
        List<int> list = this.GetSummaryColumns();
        List<string> list2 = this.GetSummaryColumnNames(list);
        if (list2.Count > 0)
        {
            this.cellColorPalette.Enabled = true;
            this.headerLabel.Enabled = true;
            string caption;
            if (list2.Count == 1)
            {
                caption = this.grid.Columns[list[0]].HeaderText;
            }
            else
            {
                caption = Localizer2.GetLocalizedString("7871");
            }
            // num holds the result so far: -1 means not yet known or mixed, 0 means untagged cells
            // in a summary column, and anything else is a shared int tag.
            int num = -1;
            DataGridViewSelectedCellCollection selectedCells = this.grid.SelectedCells;
            for (int i = 0; i < selectedCells.Count; i++)
            {
                // Untagged cells count only inside summary columns. If an int tag was already
                // seen, the result becomes mixed: tags 5 then an untagged summary cell give -1,
                // and untagged then 5 also gives -1.
                if (selectedCells[i].Style.Tag == null)
                {
                    if (num == 0)
                    {
                        continue;
                    }
                    if (list.Contains(selectedCells[i].ColumnIndex))
                    {
                        if (num == -1)
                        {
                            num = 0;
                        }
                        else if (num != 0)
                        {
                            num = -1;
                            break;
                        }
                    }
                    continue;
                }
                try
                {
                    // Tagged cells count whatever their column. A Tag that is not a boxed int
                    // throws and is skipped by the empty catch. Two cells tagged 5 and 5 give 5,
                    // while 5 and 7 give -1.
                    int num2 = (int)selectedCells[i].Style.Tag;
                    if (num == -1)
                    {
                        num = num2;
                    }
                    else if (num != num2)
                    {
                        num = -1;
                        break;
                    }
                }
                catch
                {
                }
            }
            this.SetInfoText(caption, num);
        }
        else
        {
            this.DisableInfo();
        }
    }

    /// <summary>
    /// Commits a pending grid edit first and stops if that fails. For a GIS-bound layer it uses the
    /// main form's replace dialog. Otherwise it opens a modal FormReplaceInTable over the visible
    /// grid and disposes it afterwards.
    /// </summary>
    private void searchCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (!this.TryCommitGridEdit())
            {
                return;
            }
            if (this.IsGisLayerBound())
            {
                this.mainForm.ShowReplaceDialog(true);
            }
            else if (this.grid.Visible)
            {
                FormReplaceInTable formReplaceInTable = new FormReplaceInTable(this.mainForm, this.baseViewName, this.grid);
                formReplaceInTable.ShowDialog();
                formReplaceInTable.Dispose();
            }
        }
        catch (Exception e2)
        {
            AppHelpers.ShowErrorDialog(e2, null);
        }
    }

    /// <summary>
    /// Returns each row that has at least one selected cell, once per row. The result is empty when
    /// the grid is hidden. On an exception the error dialog is shown and only what was already
    /// collected, usually nothing, is returned.
    /// </summary>
    internal List<int> GetSelectedRowIndexes()
    {
        List<int> list = new List<int>();
        Dictionary<int, int> dictionary = new Dictionary<int, int>();
        try
        {
            DataGridViewSelectedCellCollection selectedCells = this.grid.SelectedCells;
            if (this.grid.Visible && selectedCells != null)
            {
                // For more than 1000 selected cells it scans every row for its first selected
                // cell, so the dictionary value is that column index. This avoids walking a large
                // SelectedCells collection.
                if (selectedCells.Count > 1000)
                {
                    for (int i = 0; i < this.grid.Rows.Count; i++)
                    {
                        int num;
                        for (num = 0; num < this.grid.Columns.Count && !this.grid.Rows[i].Cells[num].Selected; num++)
                        {
                        }
                        if (num < this.grid.Columns.Count)
                        {
                            dictionary.Add(i, num);
                        }
                    }
                }
                else
                {
                    // For smaller selections it walks the selected cells and keeps each row once.
                    // It stops as soon as every row in the grid has been seen.
                    for (int num = 0; num < selectedCells.Count; num++)
                    {
                        int rowIndex = selectedCells[num].RowIndex;
                        if (!dictionary.ContainsKey(rowIndex))
                        {
                            dictionary.Add(rowIndex, num);
                        }
                        if (dictionary.Count == this.grid.Rows.Count)
                        {
                            break;
                        }
                    }
                }
                foreach (int key in dictionary.Keys)
                {
                    list.Add(key);
                }
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        return list;
    }

    /// <summary>
    /// Returns the text of the name column (GetTableName()) for each selected row, skipping null
    /// cells. The list is empty when the grid is hidden or has no such column.
    /// </summary>
    private List<string> GetSelectedColumnValues()
    {
        List<string> list = new List<string>();
        string name = GetTableName();
        try
        {
            if (this.grid.Visible)
            {
                if (this.grid.Columns[name] == null)
                {
                    return list;
                }
                List<int> list2 = this.GetSelectedRowIndexes();
                for (int i = 0; i < list2.Count; i++)
                {
                    if (this.grid.Rows[list2[i]].Cells[name].Value != null)
                    {
                        string item = this.grid.Rows[list2[i]].Cells[name].Value.ToString();
                        list.Add(item);
                    }
                }
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        return list;
    }

    /// <summary>
    /// Returns the visible columns that have at least one selected cell, once each. Hidden columns
    /// are always left out, and the same dialog-and-return rule for errors applies.
    /// </summary>
    private List<int> GetSelectedColumnIndexes()
    {
        List<int> list = new List<int>();
        Dictionary<int, int> dictionary = new Dictionary<int, int>();
        try
        {
            DataGridViewSelectedCellCollection selectedCells = this.grid.SelectedCells;
            if (this.grid.Visible && selectedCells != null)
            {
                // When there are more selected cells than rows, each visible column is scanned
                // down its rows instead. On a 50-row grid, 120 selected cells takes this path.
                if (selectedCells.Count > this.grid.Rows.Count)
                {
                    for (int i = 0; i < this.grid.Columns.Count; i++)
                    {
                        if (!this.grid.Columns[i].Visible)
                        {
                            continue;
                        }
                        int num;
                        for (num = 0; num < this.grid.Rows.Count && !this.grid.Rows[num].Cells[i].Selected; num++)
                        {
                        }
                        if (num < this.grid.Rows.Count)
                        {
                            dictionary.Add(i, num);
                        }
                    }
                }
                else
                {
                    for (int num = 0; num < selectedCells.Count; num++)
                    {
                        int columnIndex = selectedCells[num].ColumnIndex;
                        if (this.grid.Columns[columnIndex].Visible)
                        {
                            if (!dictionary.ContainsKey(columnIndex))
                            {
                                dictionary.Add(columnIndex, num);
                            }
                            // The early stop compares with the full column count, hidden ones
                            // included.
                            if (dictionary.Count == this.grid.Columns.Count)
                            {
                                break;
                            }
                        }
                    }
                }
                foreach (int key in dictionary.Keys)
                {
                    list.Add(key);
                }
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        return list;
    }

    /// <summary>
    /// Loads the timeseries list (table 22) into dataTable, one row per series. Each row holds the
    /// ID, comment, value count, start, end, a duration text and an in-use label. It then rebuilds
    /// the grid columns, makes the computed columns read-only and widens the comment column.
    /// </summary>
    private void LoadTimeseriesTable()
    {
        if (this.currentTableId != 22)
        {
            return;
        }
        // cache.format is reused as a scratch string all through the loop. cache.dates maps
        // date-time text to parsed values, ignoring case; it is passed by ref to TryGetCachedDate
        // and cleared after the loop.
        DateCache cache = default(DateCache);
        try
        {
            DateTime startTime;
            DateTime endTime;
            startTime = endTime = DateTime.Now;
            string[] columnNames = new string[6]
            {
                GetTableName(),
                GetCancelCaption(),
                Localizer2.GetLocalizedString("4990"),
                Localizer2.GetLocalizedString("7872"),
                Localizer2.GetLocalizedString("7873"),
                Localizer2.GetLocalizedString("4301")
            };
            // Marks columns 2 to 5 (count, start, end, duration) read-only; they are set by
            // position after the grid columns are built.
            bool[] array2 = new bool[6] { false, false, true, true, true, true };
            Type[] columnTypes = new Type[6]
            {
                typeof(string),
                typeof(string),
                typeof(int),
                typeof(DateTime),
                typeof(DateTime),
                typeof(string)
            };
            this.ResetDataTable();
            for (int i = 0; i < columnNames.Length; i++)
            {
                this.dataTable.Columns.Add(columnNames[i], columnTypes[i]);
            }
            this.dataTable.Columns.Add(GetDialogTitle(), typeof(string));
            // The in-use column is added last, so its index is 6 here.
            int inUseColumn = this.dataTable.Columns.Count - 1;
            Dictionary<string, int> dictionary = this.mainForm.GetProject().GetReferencedNames();
            DateTime dateTime = default(DateTime);
            // The project start date comes from Options.Data[3] in the main form's date-time
            // format. dateTime starts as the default value and is passed by ref to be filled.
            AppHelpers.TryParseDateTimeWithFormat(this.mainForm.GetProject().Options.Data[3], this.mainForm.dateTimeFormat, ref dateTime);
            string hoursFormat = Localizer2.GetLocalizedString("1246");
            string daysFormat = Localizer2.GetLocalizedString("1245");
            string progressFormat = Localizer2.GetLocalizedString("299");
            object[] args = FieldCatalog.GetReadingSeriesProgressArgs();
            ProgressCounter progress = new ProgressCounter(string.Format(progressFormat, args), this.mainForm.GetProject().Lists[22].Count, false);
            cache.dates = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, TObject> item in this.mainForm.GetProject().Lists[22])
            {
                progress.Increment(0);
                object[] row = new object[this.dataTable.Columns.Count];
                TTimeseries tTimeseries = (TTimeseries)(object)item.Value;
                row[0] = tTimeseries.ID;
                row[1] = tTimeseries.Comment;
                if (tTimeseries.Values == null)
                {
                    row[2] = 0;
                }
                else
                {
                    row[2] = tTimeseries.Values.Count;
                }
                if (tTimeseries.Dates != null && tTimeseries.Times != null && tTimeseries.Dates.Count > 0 && tTimeseries.Times.Count > 0)
                {
                    // An empty first date means the times are relative. They are added to the
                    // start date plus the clock offset in Options.Data[4].
                    if (string.IsNullOrEmpty(tTimeseries.Dates[0]))
                    {
                        DateTime dateTime2 = dateTime;
                        cache.format = this.mainForm.GetProject().Options.Data[4];
                        // The offset is read as hours:minutes:seconds, so "6:30:15" adds 6 h, 30
                        // min and 15 s. "6:30" adds only 6 h, because no second colon is found,
                        // and text with no colon adds nothing.
                        int colonIndex = cache.format.IndexOf(":");
                        if (colonIndex > 0)
                        {
                            int startHours = AppHelpers.ToIntOrZero(cache.format.Substring(0, colonIndex));
                            dateTime2 = dateTime2.AddHours(startHours);
                            cache.format = cache.format.Substring(colonIndex + 1);
                            colonIndex = cache.format.IndexOf(":");
                            if (colonIndex > 0)
                            {
                                startHours = AppHelpers.ToIntOrZero(cache.format.Substring(0, colonIndex));
                                dateTime2 = dateTime2.AddMinutes(startHours);
                                cache.format = cache.format.Substring(colonIndex + 1);
                                startHours = AppHelpers.ToIntOrZero(cache.format);
                                dateTime2 = dateTime2.AddSeconds(startHours);
                            }
                        }
                        cache.format = tTimeseries.Times[0];
                        // First and last times are split into hours, minutes and seconds and added
                        // to the base. The parse result is not checked.
                        AppHelpers.TryParseDms(cache.format, out var hours, out var minutes, out var seconds);
                        startTime = dateTime2.AddHours(hours);
                        startTime = startTime.AddMinutes(minutes);
                        startTime = startTime.AddSeconds(seconds);
                        row[3] = startTime;
                        cache.format = tTimeseries.Times[tTimeseries.Times.Count - 1];
                        AppHelpers.TryParseDms(cache.format, out hours, out minutes, out seconds);
                        endTime = dateTime2.AddHours(hours);
                        endTime = endTime.AddMinutes(minutes);
                        endTime = endTime.AddSeconds(seconds);
                        row[4] = endTime;
                        TimeSpan timeSpan = endTime - startTime;
                        // Spans over 72 hours are shown in days, else in hours, both rounded to
                        // one decimal. 0:00 to 96:00 gives 4 with daysFormat, while 0:00 to 48:00
                        // gives 48 with hoursFormat.
                        if (timeSpan.TotalHours > 72.0)
                        {
                            cache.format = string.Format(daysFormat, Math.Round(timeSpan.TotalDays, 1));
                        }
                        else
                        {
                            cache.format = string.Format(hoursFormat, Math.Round(timeSpan.TotalHours, 1));
                        }
                        row[5] = cache.format;
                    }
                    else
                    {
                        // Absolute series join date and time text and parse them through the
                        // cache. A start or end that fails to parse leaves its cell empty, and the
                        // duration is set only when both parse.
                        cache.format = tTimeseries.Dates[0] + " " + tTimeseries.Times[0];
                        bool flag = false;
                        if (TryGetCachedDate(cache.format, out startTime, ref cache))
                        {
                            row[3] = startTime;
                            flag = true;
                        }
                        int lastIndex = tTimeseries.Dates.Count - 1;
                        cache.format = tTimeseries.Dates[lastIndex] + " " + tTimeseries.Times[lastIndex];
                        if (TryGetCachedDate(cache.format, out endTime, ref cache))
                        {
                            row[4] = endTime;
                            if (flag)
                            {
                                TimeSpan timeSpan2 = endTime - startTime;
                                if (timeSpan2.TotalHours > 72.0)
                                {
                                    cache.format = string.Format(daysFormat, Math.Round(timeSpan2.TotalDays, 1));
                                }
                                else
                                {
                                    cache.format = string.Format(hoursFormat, Math.Round(timeSpan2.TotalHours, 1));
                                }
                                row[5] = cache.format;
                            }
                        }
                    }
                }
                // FooterLabel marks series whose ID is among the project's referenced names; all
                // others get NoteLabel.
                row[inUseColumn] = (dictionary.ContainsKey(tTimeseries.ID) ? AppConstants.FooterLabel : AppConstants.NoteLabel);
                this.dataTable.Rows.Add(row);
            }
            progress.Finish();
            cache.dates.Clear();
            dictionary.Clear();
            this.columnSelectionActive = true;
            this.grid.Columns.Clear();
            this.ApplySortFromState(this.dataTable);
            this.MakeColumnReadOnlyAt(inUseColumn);
            this.AddTextButtonColumn();
            this.ResetSelectionState();
            // The space left for the comment column is the control width minus all other columns,
            // capped at 500. For example, 1200 minus 600 gives 600, capped to 500, so a 100-wide
            // comment column grows to 500.
            int num4 = Width;
            for (int i = 0; i < this.grid.Columns.Count; i++)
            {
                if (i != 1)
                {
                    num4 -= this.grid.Columns[i].Width;
                }
                // array2 is indexed by grid column position, so it relies on the grid columns
                // following dataTable order. The i < array2.Length check keeps the added button
                // column out.
                if (i < array2.Length && array2[i])
                {
                    this.MakeColumnReadOnlyAt(i);
                }
            }
            if (num4 > 500)
            {
                num4 = 500;
            }
            if (this.grid.Columns[1].Width < num4)
            {
                this.grid.Columns[1].Width = num4;
            }
            // If the comment column is still wider than the grid, it is set back to the computed
            // space, even if that is narrower.
            if (this.grid.Columns[1].Width > this.grid.Width)
            {
                this.grid.Columns[1].Width = num4;
            }
            this.grid.Columns[0].Frozen = true;
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        finally
        {
            this.ResetSelectionState();
        }
    }

    /// <summary>
    /// Curve tables must be built in this order: columns, rows, ApplySortFromState, the pump-type
    /// combo, supplemental columns, then the button column. The combo and button steps replace or
    /// add grid columns, so they come after ApplySortFromState. The first column is frozen so the
    /// curve ID stays in view when scrolling.
    /// </summary>
    private void LoadCurveTable()
    {
        try
        {
            this.BuildCurveColumns();
            this.FillCurveRows();
            this.columnSelectionActive = true;
            this.ApplySortFromState(this.dataTable);
            if (this.currentTableId == 16)
            {
                this.ApplyComboColumns(GetApplyCaption(), FormCurve.PumpTypeNames);
            }
            this.AddSupplementalColumns();
            this.AddTextButtonColumn();
            this.ResetSelectionState();
            this.FitGridFirstColumn();
            this.grid.Columns[0].Frozen = true;
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        finally
        {
            this.ResetSelectionState();
        }
    }

    /// <summary>
    /// Sets currentTableId from the tab's curve kind, so the curve table id changes with each tab.
    /// The tab handler's cases 14 to 21 rely on this to load the right list.
    /// </summary>
    private void BuildCurveColumns()
    {
        string[] columnNames = new string[3]
        {
            GetTableName(),
            GetCancelCaption(),
            GetSortLabel()
        };
        Type[] columnTypes = new Type[3]
        {
            typeof(string),
            typeof(string),
            typeof(int)
        };
        int kindIndex = (int)((Control)this.tabControl.SelectedTab).Tag;
        int objectType = FormCurve.ObjectTypeFromKindIndex(kindIndex);
        this.currentTableId = objectType;
        this.ResetDataTable();
        for (int i = 0; i < columnNames.Length; i++)
        {
            this.dataTable.Columns.Add(columnNames[i], columnTypes[i]);
        }
        // Only pump curves (16) get a type column, at index 3. In every curve table the in-use
        // column stays last.
        if (objectType == 16)
        {
            this.dataTable.Columns.Add(GetApplyCaption(), typeof(string));
        }
        this.dataTable.Columns.Add(GetDialogTitle(), typeof(string));
    }

    /// <summary>
    /// Adds one row per curve in the current list: ID, comment, point count (0 when Xdata is null),
    /// the pump type name for table 16, and whether FormCurve.IsCurveInUse reports the curve as
    /// used.
    /// </summary>
    private void FillCurveRows()
    {
        int inUseColumn = this.dataTable.Columns.Count - 1;
        foreach (KeyValuePair<string, TObject> item in this.mainForm.GetProject().Lists[this.currentTableId])
        {
            object[] values = new object[this.dataTable.Columns.Count];
            TCurve tCurve = (TCurve)(object)item.Value;
            values[0] = tCurve.ID;
            values[1] = tCurve.Comment;
            if (tCurve.Xdata == null)
            {
                values[2] = 0;
            }
            else
            {
                values[2] = tCurve.Xdata.Count;
            }
            if (this.currentTableId == 16)
            {
                // CurveCode is used directly as an index into FormCurve.PumpTypeNames.
                string text = FormCurve.PumpTypeNames[tCurve.CurveCode];
                values[3] = text;
            }
            values[inUseColumn] = ((!FormCurve.IsCurveInUse(this.mainForm.GetProject(), this.currentTableId, tCurve)) ? AppConstants.NoteLabel : AppConstants.FooterLabel);
            this.dataTable.Rows.Add(values);
        }
    }

    /// <summary>
    /// Replaces the column whose header matches columnName with a combo column of the given items,
    /// keeping its visibility, value type and binding. The grid is rebuilt only if a column was
    /// replaced.
    /// </summary>
    private void ApplyComboColumns(string columnName, string[] items)
    {
        // list mirrors the grid's columns in order, with each matching column replaced by a new
        // combo column; flag records whether any were replaced.
        List<DataGridViewColumn> list = new List<DataGridViewColumn>();
        bool flag = false;
        try
        {
            for (int i = 0; i < this.grid.Columns.Count; i++)
            {
                DataGridViewColumn dataGridViewColumn = this.grid.Columns[i];
                string headerText = dataGridViewColumn.HeaderText;
                string[] array;
                // Matching uses AppHelpers.EqualsIgnoreCaseTrimmed on the header text. The new
                // column binds to the header text as its DataPropertyName, so the header must
                // equal the bound data column's name.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(columnName, headerText))
                {
                    array = items;
                }
                else
                {
                    array = null;
                }
                if (array != null)
                {
                    DataGridViewComboBoxColumn dataGridViewComboBoxColumn = CreateComboColumn(headerText, headerText, array);
                    dataGridViewComboBoxColumn.DataPropertyName = headerText;
                    dataGridViewComboBoxColumn.Visible = dataGridViewColumn.Visible;
                    dataGridViewComboBoxColumn.ValueType = dataGridViewColumn.ValueType;
                    dataGridViewColumn = dataGridViewComboBoxColumn;
                    flag = true;
                }
                list.Add(dataGridViewColumn);
            }
            if (flag && list.Count == this.grid.Columns.Count)
            {
                // Only the combo columns are swapped in place: under Mono a bound grid cleared of
                // its columns generates them all again as the first is added back.
                for (int i = 0; i < list.Count; i++)
                {
                    // Comparing references finds exactly the replaced positions; every other
                    // column stays in place.
                    if (this.grid.Columns[i] != list[i])
                    {
                        this.grid.Columns.RemoveAt(i);
                        this.grid.Columns.Insert(i, list[i]);
                    }
                }
            }
        }
        catch (Exception value)
        {
            Console.Write(value);
        }
    }

    /// <summary>
    /// Appends an unbound button column named after GetDefaultName(), with "..." on every row's
    /// button. If the name column is narrower than 80 pixels, it is widened to 80.
    /// </summary>
    private void AddTextButtonColumn()
    {
        DataGridViewButtonColumn dataGridViewButtonColumn = CreateButtonColumn(GetDefaultName(), GetDefaultName());
        dataGridViewButtonColumn.Text = "...";
        dataGridViewButtonColumn.UseColumnTextForButtonValue = true;
        this.grid.Columns.Add(dataGridViewButtonColumn);
        if (this.grid.Columns[GetTableName()] != null && this.grid.Columns[GetTableName()].Width < 80)
        {
            this.grid.Columns[GetTableName()].Width = 80;
        }
    }
}
