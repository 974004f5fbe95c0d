using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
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

    private CollapsiblePanel gclass49_0 => this.galleryPanelHost;

    /// <summary>The tab that hosts the table.</summary>
    private DraggableTab gclass280_0 => this.tab;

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

    internal List<ColumnInfo2> method_63(TGIS_LayerVector layer, bool includeHidden, bool includeExtra) => this.GetFieldsForLayer(layer, includeHidden, includeExtra);

    internal List<ColumnInfo2> GetColumns(TGIS_LayerVector layer, bool includeHidden, bool includeExtra) => this.GetFieldsForLayer(layer, includeHidden, includeExtra);

    internal FavoritePage method_8() => this.GetViewModel();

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

    internal static Dictionary<string, ColumnInfo2> smethod_33(TGIS_LayerVector layer) => GetLayerFieldMap(layer);

    internal static Dictionary<string, ColumnInfo2> GetColumnInfos(TGIS_LayerVector layer) => GetLayerFieldMap(layer);

    internal static NGalleryPanel smethod_28() => CreateGalleryPanel();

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

    internal void method_54(TGIS_Layer layer) => this.ShowLayer(layer);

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

    internal bool method_91(string layerName) => this.IsLayerNamed(layerName);

    internal void method_83(long uid) => this.RemoveRowByUid(uid);

    internal void method_72(TGIS_Shape shape, string columnName, object value) => this.SetCellValueForShape(shape, columnName, value);

    internal void method_255(string layerName) => this.RemoveViewState(layerName);

    internal bool method_53() => this.TryCommitGridEdit();

    internal bool ConfirmPendingEdits() => this.TryCommitGridEdit();

    internal bool CommitEdits() => this.TryCommitGridEdit();

    internal bool CanClose() => this.TryCommitGridEdit();

    internal DataGridViewCellStyle method_189() => this.CloneDefaultCellStyle();

    internal bool method_20() => this.IsFiltered();

    internal void method_18(bool filtered) => this.RefreshGallery(filtered);

    internal void method_24(string key) => this.RemoveGalleryItem(key);

    internal void method_25(string key, int count) => this.UpdateGalleryItemCount(key, count);

    internal void method_15(List<string> items, int index) => this.ForwardListItems(items, index);

    internal void method_17(TGIS_Layer layer) => this.SetActiveLayer(layer);

    internal int method_207() => this.GetPanelWidth();

    internal void method_208(FormMain.ExportMode mode) => this.ApplyIconSize(mode);

    internal void method_271(bool expand) => this.AdjustToolbarStyles(expand);

    internal void UpdateToolbarLayout(bool expand) => this.AdjustToolbarStyles(expand);

    internal void method_78() => this.RefreshIfSelected();

    internal bool IsShowingSelected() => this.IsCommand4On();

    internal bool IsFilteredView() => this.IsCommand5On();

    internal bool method_5() => this.IsCommand5On();

    internal bool IsEditable() => this.IsEditableTable();

    internal void Clear(bool clearGallery) => this.ResetGrid(clearGallery);

    internal void method_74() => this.UpdateCommandStates();

    internal void method_80() => this.ReloadView(true);

    internal bool method_188() => this.IsGisLayerBound();

    internal string string_29 => this.currentLayer != null ? this.currentLayer.Name : null;

    internal bool bool_2
    {
        get { return this.NeedsRefresh; }
        set { this.NeedsRefresh = value; }
    }

    private List<int> method_235() => this.GetSelectedColumnIndexes();

    /// <summary>The name of the column holding the current cell, or null.</summary>
    internal string method_233()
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
                    factorColumns = FormPattern.smethod_3();
                    break;
                case 1:
                    factorColumns = FormPattern.smethod_4();
                    break;
                default:
                    List<string> hours = new List<string>();
                    for (int i = 0; i < FormPattern.string_6.Length; i++)
                    {
                        hours.Add(FormPattern.string_6[i] + "AM");
                    }
                    for (int i = 0; i < FormPattern.string_6.Length; i++)
                    {
                        hours.Add(FormPattern.string_6[i] + "PM");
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
}
