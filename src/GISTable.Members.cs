using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Other names under which the attribute table's parts are reached.
/// </summary>
public partial class GISTable
{
    internal TGIS_Layer tgis_Layer_0
    {
        get { return this.currentLayer; }
        set { this.currentLayer = value; }
    }

    private Control4 control4_0
    {
        get { return this.tabControl; }
        set { this.tabControl = value; }
    }

    private ProfileSelector gcontrol7_0
    {
        get { return this.profileSelector; }
        set { this.profileSelector = value; }
    }

    private TimedContextMenu gclass84_0
    {
        get { return this.contextMenu; }
        set { this.contextMenu = value; }
    }

    private FavoriteTable gclass44_0
    {
        get { return this.currentFavorite; }
        set { this.currentFavorite = value; }
    }

    private StyledToolbar gclass113_0
    {
        get { return mainToolbar; }
        set { mainToolbar = value; }
    }

    private StyledToolbar gclass113_1
    {
        get { return secondToolbar; }
        set { secondToolbar = value; }
    }

    private StyledToolbar gclass113_2
    {
        get { return thirdToolbar; }
        set { thirdToolbar = value; }
    }

    private StyledToolbar gclass113_3
    {
        get { return fourthToolbar; }
        set { fourthToolbar = value; }
    }

    private StyledToolbar gclass113_4
    {
        get { return fifthToolbar; }
        set { fifthToolbar = value; }
    }

    internal List<ColumnInfo2> GetColumns(TGIS_LayerVector layer, bool includeHidden, bool includeExtra) => this.GetFieldsForLayer(layer, includeHidden, includeExtra);

    /// <summary>
    /// Set when the table was hidden while its layer changed; the table is loaded again when it is
    /// next shown (OnTableActivated reloads while isSynchronized is set).
    /// </summary>
    internal bool NeedsRefresh
    {
        get { return this.isSynchronized; }
        set { this.isSynchronized = value; }
    }

    internal DataGridViewCellStyle ReadOnlyCellStyle => this.alternateCellStyle;

    /// <summary>
    /// The layer's fields (deleted ones left out) by name, each as a column captioned with the
    /// field name.
    /// </summary>
    internal static Dictionary<string, ColumnInfo2> GetLayerFieldMap(TGIS_LayerVector layer)
    {
        Dictionary<string, ColumnInfo2> dictionary = new Dictionary<string, ColumnInfo2>(StringComparer.OrdinalIgnoreCase);
        if (layer == null || layer.Fields == null)
        {
            return dictionary;
        }
        for (int i = 0; i < layer.Fields.Count; i++)
        {
            TGIS_FieldInfo field = layer.Fields[i];
            if (field.Deleted || dictionary.ContainsKey(field.Name))
            {
                continue;
            }
            dictionary.Add(field.Name, new ColumnInfo2(field.Name, field.Name, field.FieldType, 3));
        }
        return dictionary;
    }

    internal static Dictionary<string, ColumnInfo2> GetColumnInfos(TGIS_LayerVector layer) => GetLayerFieldMap(layer);

    /// <summary>
    /// Loads the attribute table of a vector layer: its columns, then one row per shape (the
    /// selected shapes only when the selection command is checked). Any other layer clears the
    /// table.
    /// </summary>
    internal void ShowLayer(TGIS_Layer layer)
    {
        if (this.mainForm == null || this.columnSelectionActive)
        {
            return;
        }
        TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
        if (vectorLayer == null)
        {
            this.ResetGrid(false);
            return;
        }
        if (!this.TryCommitGridEdit())
        {
            return;
        }
        this.columnSelectionActive = true;
        try
        {
            this.ScrollGridToLeftEdge();
            this.grid.DataSource = null;
            this.grid.Columns.Clear();
            this.ClearTabPages();
            this.control4_0.Visible = false;
            this.lblNoDataSet.Visible = false;
            this.currentTableId = -1;
            this.currentLayer = vectorLayer;
            this.baseViewName = vectorLayer.Name;
            this.isSynchronized = false;
            List<ColumnInfo2> columns = this.GetFieldsForLayer(vectorLayer, true, true);
            this.dataTable = this.BuildDataTable(columns);
            this.FillTableRows(vectorLayer, columns);
            this.grid.DataSource = this.dataTable;
            this.ApplyHeaderCaptions(this.dataTable);
            for (int i = 0; i < columns.Count; i++)
            {
                if (columns[i].isRequired || vectorLayer.IsReadOnly)
                {
                    this.MakeColumnReadOnly(columns[i].name);
                }
            }
            for (int i = columns.Count; i < this.grid.Columns.Count; i++)
            {
                this.MakeColumnReadOnlyAt(i);
            }
            this.HideInternalColumns();
            this.ConvertLookupColumns(vectorLayer);
            this.ApplySortFromState(this.dataTable);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            this.UpdateCommandStates();
        }
        this.grid.Visible = true;
        this.DisableColumnSorting();
        this.FitColumnWidths();
        this.AlignColumnsByType();
        this.ResetSelectionState();
    }

    internal void RefreshLayerAsync(TGIS_Layer layer) => this.ShowLayer(layer);

    internal void ReloadLayer(string layerName)
    {
        if (this.IsLayerNamed(layerName))
        {
            this.ShowLayer(this.currentLayer);
        }
    }

    internal void ShowLayerTable(int tableId) => this.LoadTable(tableId);

    /// <summary>True while the table shows a layer or a model table.</summary>
    internal bool HasLayer() => this.currentLayer != null || this.currentTableId >= 0;

    internal bool IsTableLayer(string layerName) => this.IsLayerNamed(layerName);

    /// <summary>A layer's rows are rebuilt as a whole; a model table is reloaded by its id.</summary>
    internal bool IsFullRefreshNeeded() => this.currentLayer != null;

    internal void RefreshRow(int tableId)
    {
        if (this.currentLayer == null && this.currentTableId == tableId)
        {
            this.LoadTable(tableId);
        }
    }

    internal bool ConfirmPendingEdits() => this.TryCommitGridEdit();

    internal bool CommitEdits() => this.TryCommitGridEdit();

    internal bool CanClose() => this.TryCommitGridEdit();

    internal void UpdateToolbarLayout(bool expand) => this.AdjustToolbarStyles(expand);

    internal bool IsShowingSelected() => this.IsCommand4On();

    internal bool IsFilteredView() => this.IsCommand5On();

    internal bool IsEditable() => this.IsEditableTable();

    internal void Clear(bool clearGallery) => this.ResetGrid(clearGallery);

    internal string string_29 => this.currentLayer != null ? this.currentLayer.Name : null;

    internal bool bool_2
    {
        get { return this.NeedsRefresh; }
        set { this.NeedsRefresh = value; }
    }

    /// <summary>The name of the column holding the current cell, or null.</summary>
    internal string GetCurrentColumnName()
    {
        if (this.grid.CurrentCell == null || this.grid.CurrentCell.ColumnIndex < 0)
        {
            return null;
        }
        return this.grid.Columns[this.grid.CurrentCell.ColumnIndex].Name;
    }

    private List<int> GetSummaryColumns() => this.GetSelectedColumnIndexes();

    /// <summary>The names of the given grid columns, in the same order.</summary>
    private List<string> GetSummaryColumnNames(List<int> columns)
    {
        List<string> names = new List<string>();
        for (int i = 0; i < columns.Count; i++)
        {
            names.Add(this.grid.Columns[columns[i]].Name);
        }
        return names;
    }

    /// <summary>
    /// Fills the tab strip with one tab per name, captioned with its item count and tagged with its
    /// index, then shows the tab last used for this table (the curve kind for curve tables), which
    /// loads its rows through tabControl_SelectedTabChanged.
    /// </summary>
    private void BuildTabs(string[] names, int[] counts)
    {
        this.isEditing2 = true;
        try
        {
            this.control4_0.TabPages.Clear();
            for (int i = 0; i < names.Length; i++)
            {
                string text = counts != null && i < counts.Length ? string.Format("{0} ({1})", names[i], counts[i]) : names[i];
                NTabPage page = new NTabPage(text);
                page.Tag = i;
                this.control4_0.TabPages.Add(page);
            }
            this.control4_0.Visible = true;
            int index;
            switch (this.currentTableId)
            {
                case 23:
                    index = this.LastTabIndexes[0];
                    break;
                case 25:
                    index = this.LastTabIndexes[1];
                    break;
                case 27:
                    index = this.LastTabIndexes[2];
                    break;
                case 32:
                    index = this.LastTabIndexes[3];
                    break;
                case 36:
                    index = this.LastTabIndexes[5];
                    break;
                default:
                    index = this.currentTableId >= 14 && this.currentTableId <= 21 ? this.currentTableId - 14 : 0;
                    break;
            }
            if (index < 0 || index >= this.control4_0.TabPages.Count)
            {
                index = 0;
            }
            this.control4_0.SelectedIndex = index;
        }
        finally
        {
            this.isEditing2 = false;
        }
        if (this.control4_0.TabPages.Count > 0)
        {
            this.tabControl_SelectedTabChanged(this.control4_0, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Fills the pattern table (23) for the pattern type of the selected tab: ID, comment and one
    /// factor column per slot, in the column order BuildPatternObject writes back.
    /// </summary>
    private void LoadPatternGrid()
    {
        try
        {
            int patternType = (int)this.tabControl.SelectedTab.Tag;
            string[] factorColumns;
            switch (patternType)
            {
                case 0:
                    factorColumns = FormPattern.GetMonthNames();
                    break;
                case 1:
                    factorColumns = FormPattern.GetDayNames();
                    break;
                default:
                    List<string> hours = new List<string>();
                    for (int i = 0; i < FormPattern.hourLabels.Length; i++)
                    {
                        hours.Add(FormPattern.hourLabels[i] + "AM");
                    }
                    for (int i = 0; i < FormPattern.hourLabels.Length; i++)
                    {
                        hours.Add(FormPattern.hourLabels[i] + "PM");
                    }
                    factorColumns = hours.ToArray();
                    break;
            }
            List<string> names = new List<string> { GetTableName(), GetCancelCaption() };
            List<Type> types = new List<Type> { typeof(string), typeof(string) };
            for (int i = 0; i < factorColumns.Length; i++)
            {
                names.Add(factorColumns[i]);
                types.Add(typeof(double));
            }
            this.DefineColumns(names.ToArray(), types.ToArray(), false);
            foreach (KeyValuePair<string, PCSWMM.TObject> item in this.mainForm.GetProject().Lists[23])
            {
                PCSWMM.TPattern pattern = (PCSWMM.TPattern)item.Value;
                if (pattern.PatternType != patternType)
                {
                    continue;
                }
                object[] values = new object[this.dataTable.Columns.Count];
                values[0] = pattern.ID;
                values[1] = pattern.Comment;
                for (int i = 0; i < factorColumns.Length && i < pattern.Data.Length; i++)
                {
                    if (double.TryParse(pattern.Data[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double factor))
                    {
                        values[2 + i] = factor;
                    }
                }
                this.dataTable.Rows.Add(values);
            }
            this.columnSelectionActive = true;
            this.ApplySortFromState(this.dataTable);
            this.grid.Columns[GetTableName()].Frozen = true;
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
    // The favourite, filter and toolbar parts below are kept in GISTable.Designer.old.cs under
    // these names.

    internal void ApplyFavoriteLayout(FavoriteTable favorite) => this.ApplyFavorite(favorite);

    private void ApplyTableState(FavoriteTable favorite) => this.ApplyFavorite(favorite);

    private BaseFavorite CreateFavorite() => this.CreateFavoriteFromView();

    private void ApplyFilter(string rowFilter) => this.ApplyRowFilter(rowFilter);

    internal void RefreshTable(bool fullReset) => this.ReloadView(fullReset);

    internal void RefreshData() => this.ReloadView(true);

    /// <summary>
    /// Keeps the value before the edit (compared and restored by the end-edit code), and for a
    /// model table finds the object of the row, which TryEditCell writes into.
    /// </summary>
    private void grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
        this.contextObject = this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
        if (this.tgis_Layer_0 == null && this.grid.Columns.Contains(GetTableName()))
        {
            this.ResolveActiveObject(this.grid.Rows[e.RowIndex].Cells[GetTableName()].Value?.ToString());
        }
    }

    /// <summary>
    /// Shows the saved table view of this name; when there is none (e.g. it was just deleted),
    /// the table's own view is shown again.
    /// </summary>
    internal void OpenTable(string name)
    {
        FavoriteTable favorite;
        if (string.IsNullOrEmpty(name) || !this.mainForm.GetDefaultSettings().TryGetValue(name, out favorite))
        {
            favorite = this.GetOrCreateViewState();
        }
        this.ApplyFavorite(favorite);
    }

    /// <summary>
    /// Writes an edited cell of a SWMM model table (not a map layer) into its object. The object
    /// is the one found by ResolveActiveObject for the row; the ID column renames it.
    /// </summary>
    internal bool TryEditCell(int rowIndex, int columnIndex, ref string text, bool showMessages, out string error)
    {
        if (this.currentTableId == 34 || this.IsLidTabSelected())
        {
            // LID usage rows hold the unit object of the row; TrySetCellValue writes the unit.
            string unitError = null;
            bool written = this.TrySetCellValue(rowIndex, columnIndex, ref text, showMessages, ref unitError);
            error = unitError;
            return written;
        }
        string id = this.grid.Rows[rowIndex].Cells[GetTableName()].Value?.ToString();
        // The table's own check (a gage's format, interval, source, units...) comes first; a
        // refused value is shown, or returned as the error when no message is wanted.
        System.Text.StringBuilder refused = showMessages ? null : new System.Text.StringBuilder();
        if (!this.ValidateCellValue(id, columnIndex, ref text, showMessages, refused))
        {
            error = refused?.ToString();
            return false;
        }
        TObject target = this.GetActiveObject();
        if (target == null)
        {
            this.ResolveActiveObject(id);
            target = this.GetActiveObject();
        }
        return this.WriteCell(this.mainForm.GetProject(), target, rowIndex, columnIndex, ref text, showMessages, out error);
    }

    /// <summary>Writes an edited cell of an EPANET model table into its object.</summary>
    internal bool TryCommitCell(int rowIndex, int columnIndex, ref string text, bool showMessages, out string error)
    {
        TBaseProject project = this.mainForm.GetEpanetProject();
        string id = this.grid.Rows[rowIndex].Cells[0].Value?.ToString();
        TObject target = null;
        if (project != null && this.currentTableId == 13)
        {
            // A demand row carries its demand in the key column; the junction's own demand and
            // pattern follow its first demand.
            error = null;
            PCSWMM.EPANET.TDemand demand = this.grid.Rows[rowIndex].Cells[0].Value as PCSWMM.EPANET.TDemand;
            PCSWMM.EPANET.TJunc junction = demand == null || columnIndex == 0 ? null : this.mainForm.GetEpanetProject().FindJunction(demand.JunName);
            if (junction == null)
            {
                return false;
            }
            this.grid.Rows[rowIndex].Cells[columnIndex].Value = text;
            demand.ReadFromRow(this.grid.Rows[rowIndex], this.grid.Columns[1].Name, this.grid.Columns[2].Name, this.grid.Columns[3].Name);
            junction.SyncDataFromDemands();
            junction.IsChanged = true;
            return true;
        }
        if (project != null && id != null && this.contextObject != null && columnIndex == 0)
        {
            // An edited ID cell holds the new name already, so the object is found by the old one.
            id = this.contextObject.ToString();
        }
        if (project != null && id != null)
        {
            project.Lists[this.currentTableId].TryGetValue(id.Trim(), out target);
        }
        return this.WriteCell(project, target, rowIndex, columnIndex, ref text, showMessages, out error);
    }

    private TObject GetActiveObject()
    {
        switch (this.currentTableId)
        {
            case 2: return this.raingage;
            case 23: return this.pattern;
            case 24: return this.selectedTransect;
            case 25: return this.hydrograph;
            case 26: return this.pollutant;
            case 27: return this.landuse;
            case 28: return this.aquifer;
            case 31: return this.selectedSnowpack;
            case 32: return this.lid;
            case 35: return this.selectedStreet;
            case 36: return this.inlet;
            case 14: case 15: case 16: case 17: case 18: case 19: case 20: case 21: return this.curve;
            default: return null;
        }
    }

    /// <summary>
    /// The ID column renames the object (the name must be new and not blank) and updates the
    /// references to it. Any other column is written into the object: the tables with their own
    /// row builder read the whole row back, the rain gage, aquifer and snow-pack tables go through
    /// SwmmFieldWriter, a pump curve's type column sets its type, a comment column sets Comment,
    /// and the other tables keep one Data slot per column, in column order.
    /// </summary>
    private bool WriteCell(TBaseProject project, TObject target, int rowIndex, int columnIndex, ref string text, bool showMessages, out string error)
    {
        error = null;
        if (project == null || target == null)
        {
            return false;
        }
        text = text?.Trim() ?? string.Empty;
        Dictionary<string, TObject> list = project.Lists[this.currentTableId];
        string columnName = this.grid.Columns[columnIndex].Name;
        if (columnIndex == 0 || columnName == GetTableName())
        {
            string oldName = target.ID;
            if (text.Length == 0 || (!AppHelpers.EqualsIgnoreCaseTrimmed(text, oldName) && list.ContainsKey(text)))
            {
                error = text;
                if (showMessages)
                {
                    FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
                }
                return false;
            }
            list.Remove(oldName);
            target.ID = text;
            list[text] = target;
            project.ApplyEditAction(this.currentTableId, oldName, text);
        }
        else
        {
            this.grid.Rows[rowIndex].Cells[columnIndex].Value = text;
            bool written;
            switch (this.currentTableId)
            {
                case 23:
                    written = this.BuildPatternObject(rowIndex, target.ID) != null;
                    break;
                case 25:
                    written = this.BuildHydrographObject(rowIndex, target.ID) != null;
                    break;
                case 32:
                    written = this.BuildTlidObject(rowIndex, target.ID) != null;
                    break;
                case 27 when target is TLanduse landuseItem:
                    written = this.WriteLanduseCell(landuseItem, this.dataTable.Columns[columnName].Ordinal, text);
                    break;
                case 2 when target is TRaingage gage:
                {
                    // The columns are the rain gage fields less the headings, named by their captions.
                    int field = Array.FindIndex(FormRaingage.GetGageFields(), definition => definition.CaptionText == columnName);
                    written = field > 0;
                    if (written)
                    {
                        gage.Data[field] = text;
                    }
                    break;
                }
                case 28 when target is TAquifer aquiferItem:
                    written = SwmmFieldWriter.SetAquiferField(aquiferItem, columnIndex, text);
                    break;
                case 31 when target is TSnowpack snowpack:
                {
                    // Column 1 is the plowable fraction (the plowable line's eighth value), then six
                    // plowable, seven impervious, seven pervious and seven removal columns; a line's
                    // values start at its third field.
                    int ordinal = this.dataTable.Columns[columnName].Ordinal;
                    int surface = ordinal < 8 ? 0 : (ordinal - 1) / 7;
                    written = surface < 4 && SwmmFieldWriter.SetSnowpackField(snowpack, FieldCatalog.SnowPackSurfaceKeywords[surface], ordinal == 1 ? 8 : surface == 0 ? ordinal : ordinal - 7 * surface + 1, text);
                    break;
                }
                case 16 when columnName == GetApplyCaption() && target is TCurve pumpCurve:
                    // The pump type is written as the curve editor writes it, e.g. TYPE3 as Pump3.
                    int code = Array.IndexOf(FormCurve.PumpTypeNames, text);
                    written = code >= 0;
                    if (written)
                    {
                        pumpCurve.CurveCode = code;
                        pumpCurve.CurveType = FormCurve.CurveKindNames[2] + (code + 1);
                    }
                    break;
                default:
                    System.Reflection.FieldInfo comment = target.GetType().GetField("Comment");
                    if (columnName == GetCancelCaption() && comment != null)
                    {
                        comment.SetValue(target, text);
                        written = true;
                    }
                    else
                    {
                        int slot = this.dataTable.Columns.Contains(columnName) ? this.dataTable.Columns[columnName].Ordinal : columnIndex;
                        if (this.currentTableId == 36)
                        {
                            slot = Array.FindIndex(FormInlet.GetFieldDefinitions(), field => field.CaptionText == columnName);
                        }
                        else if (this.currentTableId == 24 || this.currentTableId == 35)
                        {
                            // These tables show ID and comment before the Data slots.
                            slot -= 2;
                        }
                        written = target.Data != null && slot >= 0 && slot < target.Data.Length;
                        if (written)
                        {
                            target.Data[slot] = text;
                        }
                    }
                    break;
            }
            if (!written)
            {
                return false;
            }
        }
        target.IsChanged = true;
        return true;
    }

    /// <summary>
    /// Fills the unit hydrograph table (25) for the month of the selected tab: ID, rain gage, the
    /// R, T and K of each term and the three initial abstraction depths of each term, in the
    /// column order BuildHydrographObject writes back.
    /// </summary>
    private void LoadHydrographGrid()
    {
        try
        {
            int month = (int)this.tabControl.SelectedTab.Tag;
            FieldCatalog.FieldDefinition[] fields = FormHydrograph.GetFieldDefinitions();
            List<string> names = new List<string> { GetTableName() };
            List<Type> types = new List<Type> { typeof(string) };
            for (int i = 1; i < fields.Length; i++)
            {
                names.Add(fields[i].CaptionText);
                types.Add(typeof(string));
            }
            this.DefineColumns(names.ToArray(), types.ToArray(), false);
            foreach (KeyValuePair<string, TObject> item in this.mainForm.GetProject().Lists[25])
            {
                THydrograph unitHydrograph = (THydrograph)item.Value;
                object[] values = new object[this.dataTable.Columns.Count];
                values[0] = unitHydrograph.ID;
                values[1] = unitHydrograph.Raingage;
                int column = 2;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        values[column++] = unitHydrograph.Params[month, j, i];
                    }
                }
                for (int k = 0; k < 3; k++)
                {
                    for (int l = 0; l < 3; l++)
                    {
                        values[column++] = unitHydrograph.InitAbs[month, l, k];
                    }
                }
                this.dataTable.Rows.Add(values);
            }
            this.columnSelectionActive = true;
            this.ApplySortFromState(this.dataTable);
            this.grid.Columns[GetTableName()].Frozen = true;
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
    /// Fills the transect table (24): ID, comment and the transect's Data slots (roughness, bank
    /// stations and modifiers), named as in the transect editor.
    /// </summary>
    private void LoadStreetGrid()
    {
        this.LoadObjectGrid(24, FormTransect.GetTransectFields(), 2, item => ((TTransect)item).Comment);
    }

    /// <summary>
    /// Fills the street table (35): ID, comment and the street's Data slots, named as in the
    /// street editor.
    /// </summary>
    private void LoadTransectGrid()
    {
        this.LoadObjectGrid(35, FormStreetEditor.GetColumnDefinitions(), 0, item => ((TStreet)item).Comment);
    }

    /// <summary>
    /// One row per object of a project list: ID, comment, then Data[0], Data[1], ... under the
    /// names and types of fields[first], fields[first + 1], ... (a number column holds the slot
    /// as a number, or nothing); WriteCell writes a cell back into the same slot.
    /// </summary>
    private void LoadObjectGrid(int listIndex, FieldCatalog.FieldDefinition[] fields, int first, Func<TObject, string> getComment)
    {
        try
        {
            List<string> names = new List<string> { GetTableName(), GetCancelCaption() };
            List<Type> types = new List<Type> { typeof(string), typeof(string) };
            for (int i = first; i < fields.Length; i++)
            {
                names.Add(fields[i].CaptionText);
                types.Add(fields[i].GetDataType());
            }
            this.DefineColumns(names.ToArray(), types.ToArray(), false);
            foreach (KeyValuePair<string, TObject> item in this.mainForm.GetProject().Lists[listIndex])
            {
                object[] values = new object[this.dataTable.Columns.Count];
                values[0] = item.Value.ID;
                values[1] = getComment(item.Value);
                for (int i = 0; i < fields.Length - first && item.Value.Data != null && i < item.Value.Data.Length; i++)
                {
                    if (types[2 + i] == typeof(string))
                    {
                        values[2 + i] = item.Value.Data[i];
                    }
                    else if (double.TryParse(item.Value.Data[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
                    {
                        values[2 + i] = number;
                    }
                }
                this.dataTable.Rows.Add(values);
            }
            this.columnSelectionActive = true;
            this.ApplySortFromState(this.dataTable);
            this.grid.Columns[GetTableName()].Frozen = true;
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
    /// Fills the inlet table (36). A tab of one inlet type lists the inlets of that type with the
    /// Data columns the type uses (FormInlet.GetTypeColumnRange); the first tab lists all inlets
    /// with all the columns. The tab after the types lists the conduits with an inlet, the ID
    /// column holding the conduit (GetLinkAt reads it for the row's edit and delete), then its
    /// inlet usage in the columns of FormInletUsage.GetInletProperties(); those cells are
    /// read-only, the row's button edits the usage in FormInletUsage.
    /// </summary>
    private void LoadInletGrid()
    {
        try
        {
            int inletType = (int)this.tabControl.SelectedTab.Tag - 1;
            bool usage = inletType >= FormInlet.GetInletTypeNames().Length;
            bool singleType = inletType >= 0 && !usage;
            FieldCatalog.FieldDefinition[] fields = usage ? FormInletUsage.GetInletProperties() : FormInlet.GetFieldDefinitions();
            int first = 0;
            int last = fields.Length - 1;
            if (singleType)
            {
                FormInlet.GetTypeColumnRange(inletType, out first, out last);
            }
            List<string> names = new List<string> { GetTableName() };
            List<Type> types = new List<Type> { usage ? typeof(TLink) : typeof(string) };
            for (int i = first; i <= last; i++)
            {
                names.Add(fields[i].CaptionText);
                types.Add(typeof(string));
            }
            this.DefineColumns(names.ToArray(), types.ToArray(), false);
            foreach (TObject listed in this.mainForm.GetProject().Lists[usage ? 8 : 36].Values)
            {
                TInlet inletItem = listed as TInlet;
                TObject item = usage ? (listed as TLink)?.Inlet : inletItem;
                if (item == null || (usage && !((TInletUsage)item).IsValid()) || (singleType && inletItem.InletType != inletType))
                {
                    continue;
                }
                object[] values = new object[this.dataTable.Columns.Count];
                values[0] = usage ? (object)listed : item.ID;
                for (int i = first; i <= last && i < item.Data.Length; i++)
                {
                    values[1 + i - first] = item.Data[i];
                }
                this.dataTable.Rows.Add(values);
            }
            this.columnSelectionActive = true;
            this.ApplySortFromState(this.dataTable);
            if (usage)
            {
                foreach (DataGridViewColumn column in this.grid.Columns)
                {
                    column.ReadOnly = true;
                }
                this.AddTextButtonColumn();
            }
            this.grid.Columns[GetTableName()].Frozen = true;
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
    /// Fills the LID control table (32). The first tab lists all controls with their type; a tab
    /// of one LID type lists the controls of that type with the layer columns BuildTlidObject
    /// writes back, plus the drain removal of each pollutant where the type has a drain. The
    /// tab after the types shows the LID usage rows.
    /// </summary>
    private void LoadLidGrid()
    {
        int processType = (int)this.tabControl.SelectedTab.Tag - 1;
        if (processType >= LidSection.Labels.Length)
        {
            this.LoadLidRows();
            return;
        }
        try
        {
            // Builds the layer captions (TLID.Attr_*) for this LID type.
            LidSection.TLID.BuildLayerList(processType, out _, out _);
            List<string[]> layerColumns = new List<string[]>();
            List<Func<LidSection.TLID, string[]>> layerValues = new List<Func<LidSection.TLID, string[]>>();
            bool covered = false;
            bool removals = false;
            switch (processType)
            {
                case 0:
                case 1:
                case 2:
                    layerColumns.Add(LidSection.TLID.Attr_SurfaceLayer);
                    layerValues.Add(item => item.SurfaceLayer);
                    if (processType != 1)
                    {
                        layerColumns.Add(LidSection.TLID.Attr_SoilLayer);
                        layerValues.Add(item => item.SoilLayer);
                    }
                    if (processType == 2)
                    {
                        layerColumns.Add(LidSection.TLID.Attr_PavementLayer);
                        layerValues.Add(item => item.PavementLayer);
                    }
                    layerColumns.Add(LidSection.TLID.Attr_StorageLayer);
                    layerValues.Add(item => item.StorageLayer);
                    layerColumns.Add(LidSection.TLID.Attr_DrainLayer);
                    layerValues.Add(item => item.DrainLayer);
                    removals = true;
                    break;
                case 3:
                    covered = true;
                    layerColumns.Add(LidSection.TLID.Attr_StorageLayer);
                    layerValues.Add(item => item.StorageLayer);
                    layerColumns.Add(LidSection.TLID.Attr_DrainLayer);
                    layerValues.Add(item => item.DrainLayer);
                    removals = true;
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                    layerColumns.Add(LidSection.TLID.Attr_SurfaceLayer);
                    layerValues.Add(item => item.SurfaceLayer);
                    if (processType == 5 || processType == 6)
                    {
                        layerColumns.Add(LidSection.TLID.Attr_SoilLayer);
                        layerValues.Add(item => item.SoilLayer);
                    }
                    if (processType == 5)
                    {
                        layerColumns.Add(LidSection.TLID.Attr_StorageLayer);
                        layerValues.Add(item => item.StorageLayer);
                    }
                    if (processType == 6)
                    {
                        layerColumns.Add(LidSection.TLID.Attr_DrainMatLayer);
                        layerValues.Add(item => item.DrainMatLayer);
                    }
                    if (processType == 7)
                    {
                        layerColumns.Add(LidSection.TLID.Attr_DownspoutLayer);
                        layerValues.Add(item => item.DrainLayer);
                    }
                    break;
            }
            List<string> names = new List<string> { GetTableName() };
            if (processType < 0)
            {
                names.Add(GetExportLabel());
            }
            if (covered)
            {
                names.Add(GetExportLabel());
            }
            foreach (string[] columns in layerColumns)
            {
                foreach (string column in columns)
                {
                    if (!names.Contains(column))
                    {
                        names.Add(column);
                    }
                }
            }
            List<string> pollutants = new List<string>(this.mainForm.GetProject().Lists[26].Keys);
            if (removals)
            {
                foreach (string pollutantName in pollutants)
                {
                    names.Add(LidSection.TLID.UncertaintyLabel(pollutantName));
                }
            }
            Type[] types = new Type[names.Count];
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = typeof(string);
            }
            this.DefineColumns(names.ToArray(), types, false);
            foreach (KeyValuePair<string, TObject> item in this.mainForm.GetProject().Lists[32])
            {
                LidSection.TLID control = (LidSection.TLID)item.Value;
                if (processType >= 0 && control.ProcessType != processType)
                {
                    continue;
                }
                DataRow row = this.dataTable.NewRow();
                row[GetTableName()] = control.ID;
                if (processType < 0 && control.ProcessType >= 0 && control.ProcessType < LidSection.Labels.Length)
                {
                    row[GetExportLabel()] = LidSection.Labels[control.ProcessType];
                }
                if (covered)
                {
                    row[GetExportLabel()] = control.Covered ? "YES" : "NO";
                }
                for (int layer = 0; layer < layerColumns.Count; layer++)
                {
                    string[] columns = layerColumns[layer];
                    string[] values = layerValues[layer](control);
                    for (int i = 0; i < columns.Length && values != null && i < values.Length; i++)
                    {
                        row[columns[i]] = values[i];
                    }
                }
                if (removals)
                {
                    foreach (string pollutantName in pollutants)
                    {
                        if (control.DrainRemovals.TryGetValue(pollutantName, out float removal))
                        {
                            row[LidSection.TLID.UncertaintyLabel(pollutantName)] = removal.ToString();
                        }
                    }
                }
                this.dataTable.Rows.Add(row);
            }
            this.columnSelectionActive = true;
            this.ApplySortFromState(this.dataTable);
            this.grid.Columns[GetTableName()].Frozen = true;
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
    /// Fills the LID usage table: one row per LID unit of each subcatchment, with the subcatchment,
    /// the unit itself and its values in the columns of BuildUnitColumns (the slots TrySetCellValue
    /// writes: Data[0..6], the report file from Data[8] and Data[7], and Data[9]).
    /// </summary>
    private void LoadLidRows()
    {
        try
        {
            this.BuildUnitColumns();
            foreach (TObject item in this.mainForm.GetProject().Lists[3].Values)
            {
                TSubcatch sub = item as TSubcatch;
                if (sub == null)
                {
                    continue;
                }
                foreach (LidSection.TLIDUnit unit in sub.LIDs)
                {
                    DataRow row = this.dataTable.NewRow();
                    row[this.keyColumnName] = sub.ID;
                    row[this.pendingText] = unit;
                    for (int i = 0; i < LidSection.Names.Length; i++)
                    {
                        string value;
                        if (i < 7)
                        {
                            value = unit.Data[i];
                        }
                        else if (i == 7)
                        {
                            value = string.IsNullOrEmpty(unit.Data[7]) ? null : System.IO.Path.Combine(unit.Data[8] ?? string.Empty, unit.Data[7]);
                        }
                        else
                        {
                            value = unit.Data[9];
                        }
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }
                        DataColumn column = this.dataTable.Columns[2 + i];
                        if (column.DataType == typeof(int))
                        {
                            if (int.TryParse(value, out int number))
                            {
                                row[column] = number;
                            }
                        }
                        else if (column.DataType == typeof(float))
                        {
                            if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float number))
                            {
                                row[column] = number;
                            }
                        }
                        else
                        {
                            row[column] = value;
                        }
                    }
                    this.dataTable.Rows.Add(row);
                }
            }
            this.columnSelectionActive = true;
            this.ApplySortFromState(this.dataTable);
            this.grid.Columns[this.keyColumnName].Frozen = true;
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
    /// Fills the land use table (27). The first tab holds the general fields (description and
    /// street sweeping: Data[3], then Data[0..2]); the tab of a pollutant holds the buildup and
    /// washoff fields of the land use's nonpoint source for that pollutant.
    /// </summary>
    private void LoadLandUseGrid()
    {
        try
        {
            int tab = (int)this.tabControl.SelectedTab.Tag;
            List<string> names = new List<string> { GetTableName() };
            if (tab == 0)
            {
                FieldCatalog.FieldDefinition[] general = FormLanduse.GetGeneralFields();
                names.Add(general[1].CaptionText);
                for (int i = 3; i < general.Length; i++)
                {
                    names.Add(general[i].CaptionText);
                }
            }
            else
            {
                foreach (FieldCatalog.FieldDefinition field in FormLanduse.GetBuildupFields())
                {
                    names.Add(field.CaptionText);
                }
                foreach (FieldCatalog.FieldDefinition field in FormLanduse.GetWashoffFields())
                {
                    // A washoff caption equal to a buildup one (the function) gets a trailing
                    // no-break space, so the column name is unique but reads the same.
                    names.Add(names.Contains(field.CaptionText) ? field.CaptionText + "\u00A0" : field.CaptionText);
                }
            }
            Type[] types = new Type[names.Count];
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = typeof(string);
            }
            this.DefineColumns(names.ToArray(), types, false);
            foreach (KeyValuePair<string, TObject> item in this.mainForm.GetProject().Lists[27])
            {
                TLanduse landuseItem = (TLanduse)item.Value;
                object[] values = new object[this.dataTable.Columns.Count];
                values[0] = landuseItem.ID;
                if (tab == 0)
                {
                    values[1] = landuseItem.Data[3];
                    for (int i = 0; i < 3; i++)
                    {
                        values[2 + i] = landuseItem.Data[i];
                    }
                }
                else
                {
                    TNonpointSource source = landuseItem.GetOrAddNonpointSource(this.columnNames[tab]);
                    for (int i = 0; i < source.BuildupData.Length && i < 5; i++)
                    {
                        values[1 + i] = source.BuildupData[i];
                    }
                    for (int i = 0; i < source.WashoffData.Length && i < 5; i++)
                    {
                        values[6 + i] = source.WashoffData[i];
                    }
                }
                this.dataTable.Rows.Add(values);
            }
            this.columnSelectionActive = true;
            this.ApplySortFromState(this.dataTable);
            this.grid.Columns[GetTableName()].Frozen = true;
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

    /// <summary>Writes a land use cell back into the slot LoadLandUseGrid read it from.</summary>
    private bool WriteLanduseCell(TLanduse landuseItem, int column, string text)
    {
        int tab = (int)this.tabControl.SelectedTab.Tag;
        if (tab == 0)
        {
            if (column == 1)
            {
                landuseItem.Data[3] = text;
                return true;
            }
            if (column >= 2 && column <= 4)
            {
                landuseItem.Data[column - 2] = text;
                return true;
            }
            return false;
        }
        TNonpointSource source = landuseItem.GetOrAddNonpointSource(this.columnNames[tab]);
        if (column >= 1 && column <= 5)
        {
            source.BuildupData[column - 1] = text;
            return true;
        }
        if (column >= 6 && column <= 10)
        {
            source.WashoffData[column - 6] = text;
            return true;
        }
        return false;
    }

    // The old layout code names the toolbars by their contents: open/close, delete row,
    // group/move down (see the fitting in GISTable.Toolbar.cs) and copy/paste.
    private StyledToolbar clipboardToolbar => secondToolbar;

    private StyledToolbar selectToolbar => thirdToolbar;

    private StyledToolbar replaceToolbar => fourthToolbar;

    private StyledToolbar swmmToolbar => fifthToolbar;

    private ProfileSelector favoritesBox => this.profileSelector;

    /// <summary>Which toolbar layout (large or small) is applied.</summary>
    private FormMain.ExportMode toolbarMode;
}
