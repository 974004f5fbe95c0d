/*
 * Handles several parts of the table view: selecting whole rows through the row headers, building
 * a layer's column list from field catalogs, and running exports under a busy flag and a wait
 * cursor. It also finds the grid and the column positions for a saved favorite table. As the
 * control's width changes, it switches toolbar commands between icon-only and icon-with-text, and
 * it sizes the splitter. Row selection keeps selectedRowIndexes in step with the highlighted cells
 * and holds columnSelectionActive true until it finishes and raises grid_SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class GISTable
{
    /// <summary>
    /// The grid uses cell selection, so a row is selected by marking each of its cells, and
    /// selectedRowIndexes records which rows are selected. Only an exact Control or an exact Shift
    /// modifier counts, so Control+Shift acts as a plain click.
    /// </summary>
    private void grid_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        try
        {
            if (e.Button != MouseButtons.Left)
                return;
            if (e.RowIndex < 0 || e.RowIndex >= this.grid.Rows.Count)
                return;
            // Stays true until ResetSelectionState clears it and then calls the selection-changed
            // handler.
            this.columnSelectionActive = true;
            bool isControl = Control.ModifierKeys == Keys.Control;
            bool isShift = Control.ModifierKeys == Keys.Shift;
            // A plain or Shift click starts a new set of rows; a Control click adds to the
            // existing set.
            if (!isControl)
            {
                this.selectedRowIndexes.Clear();
            }
            this.grid.SuspendLayout();
            // With no current cell there is no anchor, so only the clicked row is selected. This
            // path returns from inside the try, so it resumes layout and resets state itself.
            if (this.grid.CurrentCell == null)
            {
                this.grid.Rows[e.RowIndex].Selected = true;
                this.grid.ResumeLayout(performLayout: false);
                this.ResetSelectionState();
                return;
            }
            int anchorRow = this.grid.CurrentCell.RowIndex;
            int clickedRow = e.RowIndex;
            int column = this.grid.CurrentCell.ColumnIndex;
            // Moves the current cell to the clicked row in the same column, which makes that row
            // the anchor for a later Shift click. A Shift click leaves the anchor where it was.
            if (!isShift)
            {
                if (column >= 0)
                {
                    this.grid.CurrentCell = this.grid.Rows[e.RowIndex].Cells[column];
                }
            }
            this.grid.ClearSelection();
            // Orders the two ends so the loop runs upward: anchor row 7 and clicked row 3 select
            // rows 3 through 7 and record each of them.
            if (isShift)
            {
                int lastRow = clickedRow;
                if (anchorRow > clickedRow)
                {
                    lastRow = anchorRow;
                    anchorRow = clickedRow;
                }
                clickedRow = anchorRow;
                while (clickedRow <= lastRow)
                {
                    column = 0;
                    while (column < this.grid.Columns.Count)
                    {
                        this.grid.Rows[clickedRow].Cells[column].Selected = true;
                        column++;
                    }
                    this.selectedRowIndexes.Add(clickedRow);
                    clickedRow++;
                }
            }
            else if (isControl)
            {
                // Toggles the clicked row, then reselects every recorded row, because
                // ClearSelection above removed the earlier highlight.
                if (this.selectedRowIndexes.Contains(clickedRow))
                {
                    this.selectedRowIndexes.Remove(clickedRow);
                }
                else
                {
                    this.selectedRowIndexes.Add(clickedRow);
                }
                clickedRow = 0;
                while (clickedRow < this.selectedRowIndexes.Count)
                {
                    column = 0;
                    while (column < this.grid.Columns.Count)
                    {
                        this.grid.Rows[this.selectedRowIndexes[clickedRow]].Cells[column].Selected = true;
                        column++;
                    }
                    clickedRow++;
                }
            }
            else
            {
                column = 0;
                while (column < this.grid.Columns.Count)
                {
                    this.grid.Rows[e.RowIndex].Cells[column].Selected = true;
                    column++;
                }
                this.selectedRowIndexes.Add(clickedRow);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        // Reached after either a completed selection or a reported error, so the grid's layout
        // resumes on both paths.
        this.grid.ResumeLayout(performLayout: false);
        this.ResetSelectionState();
    }

    private void ResetSelectionState()
    {
        this.columnSelectionActive = false;
        this.grid_SelectionChanged(this.grid, null);
    }

    /// <summary>
    /// Adds columns in catalog order for fields the layer actually has. Each match is removed from
    /// the layer map, so it is added only once even if the catalog repeats a name. For the head and
    /// node catalogs, extra definitions from the mesh builder are appended as Number columns. Layer
    /// fields left unmatched go to AppendFieldLabels. A null layer returns with columns untouched;
    /// a null list is created.
    /// </summary>
    internal static void BuildFieldList(TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] fields, int unitIndex, bool appendUnits, ref List<ColumnInfo2> columns)
    {
        if (layer == null)
        {
            return;
        }
        if (columns == null)
        {
            columns = new List<ColumnInfo2>();
        }
        Dictionary<string, ColumnInfo2> layerColumns = GISTable.GetLayerFieldMap(layer);
        for (int i = 0; i < fields.Length; i++)
        {
            FieldCatalog.FieldDefinition field = fields[i];
            if (layerColumns.ContainsKey(field.ShortName))
            {
                layerColumns.Remove(field.ShortName);
                string fieldName = field.ShortName;
                string text;
                // The unit suffix at unitIndex is appended directly to the caption text.
                if (appendUnits)
                {
                    text = field.CaptionText + field.Suffixes[unitIndex];
                }
                else
                {
                    text = field.CaptionText;
                }
                string caption = text;
                ColumnInfo2 item = new ColumnInfo2(fieldName, caption, field.LayerFieldType, 3);
                // Catalog fields with a read-only style are flagged isRequired.
                if (field.IsReadOnlyStyle())
                {
                    item.isRequired = true;
                }
                columns.Add(item);
            }
        }
        FieldCatalog.FieldDefinition[] other;
        // These are reference comparisons, so only the exact array instances returned by
        // HeadFields or NodeFields bring in the mesh builder's extra definitions.
        if (fields == MeshBuilder.HeadFields())
        {
            other = AppContext.MainForm.GetMeshBuilder().gclass38_10;
        }
        else if (fields == MeshBuilder.NodeFields())
        {
            other = AppContext.MainForm.GetMeshBuilder().gclass38_9;
        }
        else
        {
            other = null;
        }
        if (other != null && other.Length != 0)
        {
            for (int i = 0; i < other.Length; i++)
            {
                FieldCatalog.FieldDefinition field = other[i];
                string fieldName = field.ShortName;
                if (layerColumns.ContainsKey(fieldName))
                {
                    layerColumns.Remove(fieldName);
                    string name = fieldName;
                    string text;
                    if (appendUnits)
                    {
                        text = field.CaptionText + field.Suffixes[unitIndex];
                    }
                    else
                    {
                        text = field.CaptionText;
                    }
                    string caption = text;
                    ColumnInfo2 item = new ColumnInfo2(name, caption, TGIS_FieldType.Number);
                    if (field.IsReadOnlyStyle())
                    {
                        item.isRequired = true;
                    }
                    columns.Add(item);
                }
            }
        }
        VectorLayerExtensions.AppendFieldLabels(layer, columns, layerColumns);
    }

    /// <summary>
    /// isExporting stays true while Export runs. The finally block restores the cursor and clears
    /// the flag even when Export throws, and the exception still reaches the caller.
    /// </summary>
    internal void ExecuteWithProgress(TableExportBase exporter, StringBuilder log, Action<string> progress, IExporter target)
    {
        try
        {
            this.isExporting = true;
            AppHelpers.ShowWaitCursor();
            exporter.Export(log, progress, target);
        }
        finally
        {
            AppHelpers.ResetCursor();
            this.isExporting = false;
        }
    }

    /// <summary>
    /// Returns null with columnIndexes null when the layer cannot be selected. It returns null with
    /// an empty list when no favorite column is found in the grid. Problems are appended to log.
    /// </summary>
    internal DataGridView FindTableGrid(string tableName, StringBuilder log, out List<int> columnIndexes)
    {
        columnIndexes = null;
        if (!this.TrySelectLayer(tableName, log))
        {
            return null;
        }
        this.mainForm.GetDefaultSettings().TryGetValue(tableName, out FavoriteTable favorite);
        if (!this.CollectColumnIndexes(tableName, favorite, log, out columnIndexes))
        {
            return null;
        }
        return this.grid;
    }

    /// <summary>
    /// Column indexes follow the favorite's column order, and names with no grid column are logged
    /// and skipped. When none match, the same message is logged once more with an empty column name
    /// and false is returned.
    /// </summary>
    private bool CollectColumnIndexes(string tableName, FavoriteTable favorite, StringBuilder log, out List<int> columnIndexes)
    {
        columnIndexes = new List<int>();
        foreach (string text in favorite.ColumnOrder.Keys)
        {
            // The string indexer gives null for an unknown column name rather than throwing.
            DataGridViewColumn dataGridViewColumn = this.grid.Columns[text];
            if (dataGridViewColumn != null)
            {
                columnIndexes.Add(dataGridViewColumn.Index);
            }
            else
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2801"), text, tableName));
            }
        }
        if (columnIndexes.Count == 0)
        {
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2801"), string.Empty, tableName));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Acts only in the Alternate icon mode. Expanding tries to give the first command pair text,
    /// and tries the second pair only once the first fits or already has text. Collapsing drops
    /// text when fewer than 258 pixels remain to the right of gcontrol7_0. Exceptions are written
    /// to the console and not rethrown.
    /// </summary>
    internal void AdjustToolbarStyles(bool expand)
    {
        try
        {
            if (this.Tab.IconSize != FormMain.ExportMode.Alternate)
            {
                return;
            }
            if (expand)
            {
                if (this.commandOpen.Properties.Style != CommandStyle.ImageAndText)
                {
                    if (this.TryFitToolbar(this.gclass113_1, this.commandOpen, this.commandClose))
                    {
                        if (this.beginGroupCommand.Properties.Style != CommandStyle.ImageAndText)
                        {
                            this.TryFitToolbar(this.gclass113_3, this.beginGroupCommand, this.commandMoveDown);
                        }
                    }
                }
                else if (this.beginGroupCommand.Properties.Style != CommandStyle.ImageAndText)
                {
                    this.TryFitToolbar(this.gclass113_3, this.beginGroupCommand, this.commandMoveDown);
                }
                this.LayoutSearchBox();
            }
            else
            {
                if (this.beginGroupCommand.Properties.Style != CommandStyle.Image)
                {
                    // Both collapse checks use the same width, so when space is short both pairs
                    // turn icon-only together.
                    if ((base.ClientSize.Width - this.gcontrol7_0.Location.X) < 258)
                    {
                        this.beginGroupCommand.Properties.Style = CommandStyle.Image;
                        this.commandMoveDown.Properties.Style = CommandStyle.Image;
                        this.SetInfoText(null, -1);
                    }
                }
                if (this.commandOpen.Properties.Style != CommandStyle.Image)
                {
                    if ((base.ClientSize.Width - this.gcontrol7_0.Location.X) < 258)
                    {
                        this.commandOpen.Properties.Style = CommandStyle.Image;
                        this.commandClose.Properties.Style = CommandStyle.Image;
                        this.SetInfoText(null, -1);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Returns true without any change when the toolbar is hidden, so a hidden first toolbar still
    /// lets the second pair expand. The pair fits when gclass113_4's right edge plus the wider
    /// label plus 258 is below the control width: a right edge of 400 and a text width of 60 give
    /// 718, which fits a width of 800.
    /// </summary>
    private bool TryFitToolbar(NToolbar toolbar, NCommand firstCommand, NCommand secondCommand)
    {
        if (!toolbar.Visible)
        {
            return true;
        }
        float width = AppHelpers.MeasureTextWidth(firstCommand.Properties.Text, toolbar.Font);
        float otherWidth = AppHelpers.MeasureTextWidth(secondCommand.Properties.Text, toolbar.Font);
        if (otherWidth > width)
        {
            width = otherWidth;
        }
        float right = (float)this.gclass113_4.Bounds.Right + width + (float)258;
        if ((double)right < (double)base.Width)
        {
            firstCommand.Properties.Style = CommandStyle.ImageAndText;
            secondCommand.Properties.Style = CommandStyle.ImageAndText;
            this.SetInfoText(null, -1);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The toggled check state is saved at once under the General key's Synchronize Table value.
    /// </summary>
    private void commandFilter_Click(object sender, CommandEventArgs e)
    {
        this.commandFilter.Checked = !this.commandFilter.Checked;
        AppHelpers.WriteRegistryObject(null, "General", "Synchronize Table", this.commandFilter.Checked);
    }

    /// <summary>
    /// Clamps the width so the splitter ends 6 pixels inside the client area. In Alternate mode the
    /// center label is centered over it, 6 pixels above the header panel's bottom: X 200, width 300
    /// and label width 100 give a left of 300.
    /// </summary>
    internal void SetSplitterWidth(int width)
    {
        if (width > ((base.ClientSize.Width - this.gcontrol7_0.Location.X) - 6))
        {
            width = ((base.ClientSize.Width - this.gcontrol7_0.Location.X) - 6);
        }
        this.gcontrol7_0.Width = width;
        if (this.Tab.IconSize == FormMain.ExportMode.Alternate)
        {
            int left = width;
            left = this.gcontrol7_0.Location.X + (left - this.centerLabel.Width) / 2;
            int top = this.headerPanel.Height - 6 - this.centerLabel.Height;
            this.centerLabel.Location = new System.Drawing.Point(left, top);
        }
    }

    /// <summary>
    /// Keeps the gallery item width and takes the item height from the main form's int_16.
    /// </summary>
    internal void RefreshGallery()
    {
        this.layerGallery.UpdateItemHeight();
        this.galleryPanel.ItemSize = new NSize((float)this.galleryPanel.ItemSize.Width, (float)this.mainForm.int_16);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The grid is set to cell selection mode, which is why the row-header handler marks each cell
    /// itself.
    /// </summary>
    private void InitializeComponent()
    {
        this.grid = new ScrollableDataGridView();
        this.control4_0 = new Control4();
        this.lblNoDataSet = new NRichTextLabel();
        this.pnlMain = new CollapsiblePanel();
        this.pnlLeft = new ContentHost();
        ((ISupportInitialize)(this.grid)).BeginInit();
        ((ISupportInitialize)(this.lblNoDataSet)).BeginInit();
        this.pnlMain.SuspendLayout();
        base.SuspendLayout();
        this.grid.AllowUserToAddRows = false;
        this.grid.AllowUserToDeleteRows = false;
        this.grid.AllowUserToResizeRows = false;
        this.grid.BorderStyle = BorderStyle.None;
        this.grid.EnableHeadersVisualStyles = false;
        this.grid.Location = new Point(57, 104);
        this.grid.Name = "grid";
        this.grid.RowHeadersWidth = 22;
        this.grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
        this.grid.Size = new Size(312, 117);
        this.grid.TabIndex = 1;
        this.grid.CellMouseDown += new DataGridViewCellMouseEventHandler(this.grid_CellMouseDown);
        this.grid.RowHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.grid_RowHeaderMouseClick);
        this.control4_0.CloseTabOnMiddleClick = false;
        this.control4_0.HasArrows = false;
        this.control4_0.Location = new Point(415, 104);
        this.control4_0.Name = "ntc";
        this.control4_0.Padding = new System.Windows.Forms.Padding(4, 24, 4, 4);
        this.control4_0.Selectable = true;
        this.control4_0.SelectedIndex = -1;
        this.control4_0.ShowFocusRect = false;
        this.control4_0.Size = new Size(186, 220);
        this.control4_0.TabCurveWidth = 0;
        this.control4_0.TabFitMode = TabFitMode.None;
        this.control4_0.TabIndex = 51;
        this.control4_0.SelectedTabChanged += new EventHandler(this.tabControl_SelectedTabChanged);
        this.lblNoDataSet.BackColor = Color.Transparent;
        this.lblNoDataSet.FillInfo.Draw = false;
        this.lblNoDataSet.Location = new Point(-1, 39);
        this.lblNoDataSet.Name = "lblNoDataSet";
        this.lblNoDataSet.ShadowInfo.Draw = false;
        this.lblNoDataSet.Size = new Size(300, 50);
        this.lblNoDataSet.StrokeInfo.Draw = false;
        this.lblNoDataSet.TabIndex = 60;
        this.pnlMain.Controls.Add(this.lblNoDataSet);
        this.pnlMain.Controls.Add(this.control4_0);
        this.pnlMain.Controls.Add(this.grid);
        this.pnlMain.Location = new Point(247, 50);
        this.pnlMain.Name = "pnlMain";
        this.pnlMain.Size = new Size(714, 407);
        this.pnlMain.TabIndex = 61;
        this.pnlLeft.Location = new Point(24, 50);
        this.pnlLeft.Name = "pnlLeft";
        this.pnlLeft.Size = new Size(166, 264);
        this.pnlLeft.TabIndex = 62;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.pnlLeft);
        base.Controls.Add(this.pnlMain);
        base.Name = "GISTable";
        base.Size = new Size(1022, 537);
        base.Resize += new EventHandler(this.GISTable_Resize);
        ((ISupportInitialize)(this.grid)).EndInit();
        ((ISupportInitialize)(this.lblNoDataSet)).EndInit();
        this.pnlMain.ResumeLayout(false);
        base.ResumeLayout(false);
    }

    /// <summary>
    /// Holds dates already parsed from strings, keyed by the source text.
    /// </summary>
    private struct DateCache
    {
        public Dictionary<string, DateTime> dates;

        public string format;
    }

    /// <summary>
    /// Only successful parses are cached, so a string that fails to parse is parsed again on each
    /// call. cache.dates must be non-null before the first call.
    /// </summary>
    private static bool TryGetCachedDate(string key, out DateTime date, ref GISTable.DateCache cache)
    {
        if (cache.dates.ContainsKey(key))
        {
            cache.dates.TryGetValue(key, out date);
            return true;
        }
        bool result = AppHelpers.TryParseUsDateOut(key, out date);
        if (result)
        {
            cache.dates.Add(key, date);
        }
        return result;
    }

    /// <summary>
    /// Shows the message with the hand icon, then passes -1 to gcontrol7_0's SelectedIndex.
    /// </summary>
    private void ShowErrorAndReset(string message)
    {
        FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
        this.gcontrol7_0.SelectedIndex(-1);
    }
}
