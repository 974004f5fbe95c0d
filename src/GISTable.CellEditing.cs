/*
 * Keeps a data grid in step with either a GIS vector layer's shapes, keyed by the GIS_UID column,
 * or a project object list such as rain gages, pollutants, aquifers and snowpacks. A finished cell
 * edit goes from grid_CellEndEdit through IsCellValueUnchanged to ApplyCellEdit, which sends the
 * text to the engine table, the project table or the layer shape, chosen by tgis_Layer_0 and
 * currentTableId. When an edit is rejected, contextObject is written back into the cell. Selection
 * handlers push selected rows to map shapes, zoom to one row's shape, and show count, sum, mean,
 * max and min when a single numeric column is selected. Each loader fills dataTable one row per
 * project object, sets columnSelectionActive so grid_SelectionChanged stays silent, then sorts,
 * swaps in combo and button columns and freezes the name column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;
using LyrProp = PCSWMM.LyrProp;

public partial class GISTable : UserControl
{
  /// <summary>
  /// Scans rows in order and removes only the first whose GIS_UID equals uid. It does nothing when
  /// no layer is bound or when no row matches. Each cell scanned is unboxed straight to long, so
  /// every row checked before the match must hold a long in GIS_UID.
  /// </summary>
  public void RemoveRowByUid(long uid)
  {
    if (this.tgis_Layer_0 == null)
      return;
    int index = 0;
    while (index < this.grid.Rows.Count)
    {
      if ((long) this.grid.Rows[index].Cells["GIS_UID"].Value == uid)
      {
        // Returning straight after RemoveAt means the row indexes that shift after a removal are
        // never read.
        this.grid.Rows.RemoveAt(index);
        return;
      }
      ++index;
    }
  }

  /// <summary>
  /// Returns true when no cell is in edit mode. Otherwise it returns EndEdit's result, which is
  /// false when the grid refuses the pending value, so callers can stop before acting on stale
  /// data.
  /// </summary>
  public bool CommitPendingEdit()
  {
    return !this.grid.IsCurrentCellInEditMode || this.grid.EndEdit();
  }

  /// <summary>
  /// Commits a finished cell edit. When the edit is blocked or throws, the cell is given back its
  /// pre-edit value held in contextObject.
  /// </summary>
  private void grid_CellEndEdit(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
  {
    int rowIndex = e.RowIndex;
    int columnIndex = e.ColumnIndex;
    try
    {
      // The edit is applied only when both run-manager checks return false. Otherwise the cell
      // reverts and the run manager's help is shown.
      if (!this.mainForm.GetRealtimeRunManager().method_0() && !this.mainForm.GetRealtimeRunManager().method_1())
      {
        object obj = this.grid.Rows[rowIndex].Cells[columnIndex].Value;
        // An unchanged value returns here, so nothing is committed, marked unsaved or refreshed.
        if (this.IsCellValueUnchanged(obj, columnIndex))
          return;
        string s = this.grid.Rows[rowIndex].Cells[columnIndex].Value != null ? this.grid.Rows[rowIndex].Cells[columnIndex].Value.ToString() : "";
        // Clears error text left by an earlier rejected edit before the new value is tried.
        if (this.grid.Rows[rowIndex].Cells[columnIndex].ErrorText != null)
          this.grid.Rows[rowIndex].Cells[columnIndex].ErrorText = (string) null;
        // s is passed by ref because ApplyCellEdit may rewrite it, for example to a rounded
        // number. refreshViews is true because this is a single interactive edit.
        this.ApplyCellEdit(rowIndex, columnIndex, ref s, true);
      }
      else
      {
        this.RestoreCellValue(rowIndex, columnIndex);
        this.mainForm.GetRealtimeRunManager().ShowHelp();
      }
    }
    catch (System.Exception ex)
    {
      // Any exception from the apply path reverts the cell before the error dialog is shown, so
      // the grid never keeps a value that was not stored.
      this.RestoreCellValue(rowIndex, columnIndex);
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
  }

  /// <summary>
  /// The reject paths in this file depend on contextObject still holding the cell's value from
  /// before the edit.
  /// </summary>
  private void RestoreCellValue(int rowIndex, int columnIndex)
  {
    this.grid.Rows[rowIndex].Cells[columnIndex].Value = this.contextObject;
  }

  /// <summary>
  /// Same-typed boxed numbers in value-type columns are compared numerically. Any other pairing
  /// falls back to comparing ToString forms. Example: int 3 against long 3 skips every typed
  /// branch, gives "3" == "3", and counts as unchanged.
  /// </summary>
  private bool IsCellValueUnchanged(object value, int columnIndex)
  {
    if (this.grid.Columns[columnIndex].ValueType.IsValueType)
    {
      if (value is float)
      {
        float num1 = (float) value;
        object obj = this.contextObject;
        if (obj is float)
        {
          // Both floats are widened to double the same way, so two equal floats still compare
          // equal.
          double num2 = (double) num1;
          double num3 = (double) (float) obj;
          return num2 == num3;
        }
      }
      if (value is double)
      {
        double num1 = (double) value;
        object obj = this.contextObject;
        if (obj is double)
        {
          double num2 = (double) obj;
          return num1 == num2;
        }
      }
      if (value is int)
      {
        int num1 = (int) value;
        object obj = this.contextObject;
        if (obj is int)
        {
          int num2 = (int) obj;
          return num1 == num2;
        }
      }
      if (value is long)
      {
        long num1 = (long) value;
        object obj = this.contextObject;
        if (obj is long)
        {
          long num2 = (long) obj;
          return num1 == num2;
        }
      }
    }
    // A null value and a null contextObject both give null strings and count as unchanged. Null
    // against an empty string counts as changed.
    string str = value?.ToString();
    object obj1 = this.contextObject;
    string strB = obj1 != null ? obj1.ToString() : (string) null;
    return str == strB;
  }

  /// <summary>
  /// Sends one cell's text to one of three stores: the engine table when the engine check passes
  /// and no layer is bound, the project table for non-map categories or table 2, or otherwise the
  /// bound vector layer's shape. It returns false after reverting the cell when the store rejects
  /// the value. It also returns true when no shape has the row's UID.
  /// </summary>
  private bool ApplyCellEdit(int rowIndex, int columnIndex, ref string text, bool refreshViews)
  {
    if (this.mainForm.IsEpanetEngine() && this.tgis_Layer_0 == null)
    {
      string error;
      // TryCommitCell's error text is not used here; a false result only reverts the cell.
      if (!this.TryCommitCell(rowIndex, columnIndex, ref text, true, out error))
      {
        this.RestoreCellValue(rowIndex, columnIndex);
        return false;
      }
      if (refreshViews)
        this.mainForm.RefreshStatusSafe(true);
    }
    else if (this.mainForm.GetProject() != null && (this.currentTableId == 2 || !this.mainForm.GetProject().IsMapLayerCategory(this.currentTableId)) && this.tgis_Layer_0 == null)
    {
      string error;
      // As in the engine branch, the error text is ignored and a failure just reverts the cell.
      if (!this.TryEditCell(rowIndex, columnIndex, ref text, true, out error))
      {
        this.RestoreCellValue(rowIndex, columnIndex);
        return false;
      }
      // The edit marks the project unsaved, as the layer branch below does.
      if (refreshViews)
        this.mainForm.RefreshStatusSafe(true);
    }
    else
    {
      // A missing or pixel layer, or a null GIS_UID on the next check, reports false without
      // reverting the cell.
      if (this.tgis_Layer_0 == null || this.tgis_Layer_0 is TGIS_LayerPixel)
        return false;
      TGIS_LayerVector tgisLayerVector = (TGIS_LayerVector) this.tgis_Layer_0;
      if (this.grid.Rows[rowIndex].Cells["GIS_UID"].Value == null)
        return false;
      long key = (long) this.grid.Rows[rowIndex].Cells["GIS_UID"].Value;
      TGIS_Shape tgisShape = tgisLayerVector.GetShape(key);
      if (tgisShape != null)
      {
        // The field is written through the shape returned by MakeEditable rather than the one
        // fetched from the layer.
        TGIS_Shape shape = tgisShape.MakeEditable();
        string columnName = this.grid.Columns[columnIndex].Name;
        TGIS_FieldInfo tgisFieldInfo = tgisLayerVector.FieldInfo(tgisLayerVector.FindField(columnName));
        // Number fields are parsed and rounded to the field's decimal count, and text is rewritten
        // to match. Example: Decimal 2 and "3.14159" give 3.14, so text becomes "3.14". Text that
        // cannot be parsed reverts the cell.
        if (tgisFieldInfo != null && tgisFieldInfo.FieldType == TGIS_FieldType.Number)
        {
          double result;
          if (!AppHelpers.TryParseDouble(text, out result))
          {
            this.RestoreCellValue(rowIndex, columnIndex);
            return false;
          }
          double num = System.Math.Round(result, tgisFieldInfo.Decimal);
          text = num.ToString();
        }
        // Under the SWMM engine, edits to the Slope column of the layer named ObjectTypeNames[5]
        // are always refused and reverted.
        if (this.mainForm.IsSwmmEngine() && tgisLayerVector.Name == AppConstants.ObjectTypeNames[5] && AppHelpers.EqualsIgnoreCaseTrimmed(columnName, "Slope"))
        {
          this.RestoreCellValue(rowIndex, columnIndex);
          return false;
        }
        // UpdateShapeField may change text again. Only its final form is shown in the cell.
        if (!this.mainForm.UpdateShapeField(shape, columnName, ref text, true, refreshViews, true))
        {
          this.RestoreCellValue(rowIndex, columnIndex);
          return false;
        }
        // Writing the stored text back lets the grid show the rounded or normalised value instead
        // of what was typed.
        this.grid.Rows[rowIndex].Cells[columnIndex].Value = (object) text;
        if (refreshViews)
        {
          // The attribute panel is updated only when it is showing this layer's selection. After
          // that exactly one refresh runs, and a radar shape file takes precedence over the
          // engine-specific refresh.
          if (this.mainForm.attrCtrl.IsShowingSelectionOf(tgisLayerVector))
            this.mainForm.attrCtrl.UpdateSelectionField(tgisLayerVector, AppHelpers.GetSelectedShapeIds(tgisLayerVector), columnName);
          if (this.mainForm.radarDataManager.HasShapeFile())
            this.mainForm.radarDataManager.RequestProjectRefresh();
          else if (this.mainForm.IsSwmmEngine())
            this.mainForm.RefreshStatusSafe(this.mainForm.IsKnownLayerName(((TGIS_Layer) tgisLayerVector).Name));
          else if (this.mainForm.IsEpanetEngine())
            this.mainForm.RefreshStatusSafe(ModelConstants.IsNodeLayerName(((TGIS_Layer) tgisLayerVector).Name));
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Puts a status-bar summary of the current selection on the main form. Errors are only written
  /// to the console, so a failed summary never interrupts selection.
  /// </summary>
  private void grid_SelectionChanged(object sender, System.EventArgs e)
  {
    try
    {
      // Loaders set columnSelectionActive while they rebuild the grid, so the selection churn they
      // cause produces no status updates.
      if (this.columnSelectionActive)
        return;
      string s;
      // The status bar belongs to FormMain, so nothing is shown when this control is hosted by any
      // other top-level form.
      if (this.TopLevelControl is FormMain)
      {
        DataGridViewSelectedCellCollection selectedCells;
        // Statistics are shown only for a numeric single-column selection. Any other non-empty
        // selection shows just the cell count, and an empty one clears the status.
        if (this.TryGetNumericSelection(out selectedCells))
          s = this.BuildSelectionSummary(selectedCells);
        else if (selectedCells != null && selectedCells.Count != 0)
          s = Localizer2.GetLocalizedString("7657") + AppConstants.ColonSeparator() + (object) selectedCells.Count;
        else
          s = string.Empty;
        this.mainForm.SetProgressStatus(s, NUIManager.Palette.Control);
      }
      else
        return;
    }
    catch (System.Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  private string BuildSelectionSummary(DataGridViewSelectedCellCollection cells)
  {
    string unit = this.GetColumnUnit(cells[0].ColumnIndex);
    // Results are rounded to 6 decimals unless the column is a numeric field of a vector layer, in
    // which case the field's FracDigits is used.
    int certainty = 6;
    if (this.tgis_Layer_0 != null)
    {
      TGIS_LayerVector tgisLayerVector;
      if ((tgisLayerVector = this.tgis_Layer_0 as TGIS_LayerVector) != null)
      {
        LyrProp.TField tfield = LyrProp.TField.FindField(tgisLayerVector, this.grid.Columns[cells[0].ColumnIndex].Name);
        if (tfield != null && tfield.IsNumeric)
          certainty = tfield.FracDigits;
      }
    }
    double max = double.MinValue;
    double min = double.MaxValue;
    double sum = 0.0;
    int count = cells.Count;
    for (int index = 0; index < cells.Count; ++index)
    {
      double value = System.Convert.ToDouble(cells[index].Value);
      if (value > max)
        max = value;
      if (value < min)
        min = value;
      sum += value;
    }
    double mean = sum / (double) count;
    string spacer = "  ";
    // Argument order for the localised template: count plus spacer, sum, unit plus spacer, mean,
    // max, min.
    return string.Format(Localizer2.GetLocalizedString("9212"), new object[6]
    {
      (object) (count.ToString() + spacer),
      (object) System.Math.Round(sum, certainty),
      (object) (unit + spacer),
      (object) System.Math.Round(mean, certainty),
      (object) System.Math.Round(max, certainty),
      (object) System.Math.Round(min, certainty)
    });
  }

  /// <summary>
  /// Takes the unit from the text after the last '(' in the header. Example: "Depth (m)" has '(' at
  /// index 6, so Substring gives "m)", the ")" is trimmed off and WordSpacing is put before "m". A
  /// header with no '(' or with '(' at index 0 gives an empty string.
  /// </summary>
  private string GetColumnUnit(int columnIndex)
  {
    string headerText = this.grid.Columns[columnIndex].HeaderText;
    int parenIndex = headerText.LastIndexOf('(');
    if (parenIndex <= 0)
      return string.Empty;
    string unit = headerText.Substring(parenIndex + 1).Trim();
    if (unit.EndsWith(")"))
      unit = unit.Substring(0, unit.Length - 1);
    return AppConstants.WordSpacing() + unit;
  }

  /// <summary>
  /// cells is always assigned, even when the result is false, so the caller can still show a plain
  /// cell count. The result is true only for two or more cells that all lie in one column whose
  /// value type is a non-DateTime value type. A Boolean column also passes this test.
  /// </summary>
  private bool TryGetNumericSelection(out DataGridViewSelectedCellCollection cells)
  {
    cells = this.grid.SelectedCells;
    if (cells != null && cells.Count >= 2)
    {
      int columnIndex = cells[0].ColumnIndex;
      if (this.grid.Columns[columnIndex].ValueType == (Type) null)
        return false;
      if (!this.grid.Columns[columnIndex].ValueType.IsValueType)
        return false;
      if (this.grid.Columns[columnIndex].ValueType == typeof (DateTime))
        return false;
      for (int index = 1; index < cells.Count; ++index)
      {
        if (cells[index].ColumnIndex != columnIndex)
          return false;
      }
      return true;
    }
    return false;
  }

  /// <summary>
  /// Handles clicks on button cells in tables not bound to a layer by selecting that row's item.
  /// Header clicks (negative indexes) and clicks while the main form is busy are ignored.
  /// </summary>
  private void grid_CellContentClick(
    object sender,
    System.Windows.Forms.DataGridViewCellEventArgs e)
  {
    try
    {
      if (this.mainForm.IsBusy || e.ColumnIndex < 0 || e.RowIndex < 0)
        return;
      if (this.tgis_Layer_0 == null)
      {
        if (this.grid.Columns[e.ColumnIndex] is DataGridViewButtonColumn)
          this.SelectRowForItem(e.RowIndex);
      }
    }
    catch (System.Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  internal bool IsLayerNamed(string name)
  {
    // Returns false when no layer is bound. Otherwise the names are compared case-insensitively
    // after trimming.
    return this.tgis_Layer_0 != null && AppHelpers.EqualsIgnoreCaseTrimmed(this.tgis_Layer_0.Name, name);
  }

  private void SelectShapesCommand_Click(object sender, CommandEventArgs e)
  {
    // A pending edit is committed first. Nothing happens when that commit fails, or when the bound
    // layer's name is one mainForm.ContainsLayerName reports.
    if (!this.TryCommitGridEdit() || this.tgis_Layer_0 != null && this.mainForm.ContainsLayerName(this.tgis_Layer_0.Name))
      return;
    // The LID, inlet and extra tabs look shapes up by the key text in each selected row. Every
    // other table syncs selection through the bound layer and can then zoom.
    if (this.IsLidTabSelected() && this.grid.Columns[this.keyColumnName] != null)
    {
      Dictionary<string, int> rowDictionary = this.BuildKeyIndex(this.keyColumnName);
      this.SelectShapes(rowDictionary, new Func<string, TGIS_Shape>(this.mainForm.gclass27_0.method_55));
    }
    else if (this.IsInletTable())
    {
      Dictionary<string, int> rowDictionary = this.BuildKeyIndex(this.GetKeyColumnName());
      this.SelectShapes(rowDictionary, new Func<string, TGIS_Shape>(this.mainForm.gclass27_0.method_61));
    }
    else if (this.IsExtraTabSelected())
    {
      Dictionary<string, int> rowDictionary = this.BuildKeyIndex(this.GetKeyColumnName());
      this.SelectShapes(rowDictionary, new Func<string, TGIS_Shape>(this.mainForm.gclass27_0.method_64));
    }
    else
    {
      this.SyncSelectionToMap(false);
      if (!this.centerSelectionCommand.Checked)
        return;
      this.mainForm.ZoomToLayers(false);
    }
  }

  /// <summary>
  /// Selects the live shape for each key while the viewer is locked. Only the first found shape's
  /// layer is cleared, with DeselectAll, and then made current. When no shape is found,
  /// ActivateSelectionLayer receives null and does nothing.
  /// </summary>
  private void SelectShapes(
    Dictionary<string, int> keys,
    Func<string, TGIS_Shape> findShape)
  {
    TGIS_LayerVector tgisLayerVector = (TGIS_LayerVector) null;
    ViewerLock viewerLock = new ViewerLock(this.mainForm.tgis_ViewerWnd_0);
    try
    {
      foreach (string key in keys.Keys)
      {
        TGIS_Shape tgisShape = findShape(key);
        if (tgisShape != null && !tgisShape.IsDeleted)
        {
          if (tgisLayerVector == null)
          {
            tgisLayerVector = (TGIS_LayerVector) tgisShape.Layer;
            tgisLayerVector.DeselectAll();
          }
          ShapeExtensions.Select(tgisShape);
        }
      }
      this.ActivateSelectionLayer(tgisLayerVector);
    }
    finally
    {
      // Releasing in finally keeps the viewer usable even if a lookup throws.
      viewerLock.ReleaseLock();
    }
  }

  /// <summary>
  /// Makes layer the current map layer and refreshes the attribute and map views. commandFilter is
  /// unchecked around SetCurrentLayer, then set back to the state IsCommand17On reported before the
  /// change.
  /// </summary>
  private void ActivateSelectionLayer(TGIS_LayerVector layer)
  {
    if (layer == null)
      return;
    if (this.mainForm.GetCurrentLayer() != layer)
    {
      bool wasChecked = this.IsCommand17On();
      this.commandFilter.Checked = false;
      this.mainForm.SetCurrentLayer(layer);
      this.commandFilter.Checked = wasChecked;
    }
    this.mainForm.RefreshAttributesAsync();
    this.mainForm.RefreshCurrentView();
  }

  /// <summary>
  /// Maps each selected row's key text to that row's position in the selected-rows list. Null cells
  /// are skipped and a repeated key keeps its first entry, so each shape is looked up only once.
  /// </summary>
  private Dictionary<string, int> BuildKeyIndex(string columnName)
  {
    Dictionary<string, int> rowsByKey = new Dictionary<string, int>();
    List<int> selectedViewRowIndexes = this.GetSelectedRowIndexes();
    for (int index = 0; index < selectedViewRowIndexes.Count; ++index)
    {
      if (this.grid.Rows[selectedViewRowIndexes[index]].Cells[columnName].Value != null)
      {
        string key = this.grid.Rows[selectedViewRowIndexes[index]].Cells[columnName].Value.ToString();
        if (!rowsByKey.ContainsKey(key))
          rowsByKey.Add(key, index);
      }
    }
    return rowsByKey;
  }

      /// <summary>
      /// Copies the grid's selection, or every row when selectAll is true, onto the bound layer's
      /// shapes. If the current map layer is a vector layer with a different path, the grid is
      /// reloaded for that layer instead. If it is missing or a pixel layer, a message is shown
      /// first.
      /// </summary>
      internal void SyncSelectionToMap(bool selectAll)
      {
          if (this.mainForm.IsBusy || this.tgis_Layer_0 == null)
              return;
          if (this.mainForm.GetCurrentLayer() != null && !(this.mainForm.GetCurrentLayer() is TGIS_LayerPixel))
          {
              if (this.mainForm.GetCurrentLayer() is TGIS_LayerVector && !AppHelpers.EqualsIgnoreCaseTrimmed(this.mainForm.GetCurrentLayer().Path, this.tgis_Layer_0.Path))
              {
                  this.RefreshLayerAsync(this.mainForm.GetCurrentLayer());
                  return;
              }
              try
              {
                  int index1;
                  // When the selection is not a single column, commandMoveDown is disabled. index1
                  // is queried again below for reselection.
                  if (!this.TryGetSingleColumn(out index1))
                      this.commandMoveDown.Enabled = false;
                  TGIS_LayerVector tgisLayer = (TGIS_LayerVector)this.tgis_Layer_0;
                  // Locking the viewer before DeselectAll stops a redraw for every shape selected.
                  // The matching Unlock is in finally.
                  this.mainForm.tgis_ViewerWnd_0.Lock();
                  tgisLayer.DeselectAll();
                  if (selectAll)
                  {
                      for (int index2 = 0; index2 < this.grid.Rows.Count; ++index2)
                      {
                          TGIS_Shape shapeByUID = tgisLayer.GetShape((long)this.grid.Rows[index2].Cells["GIS_UID"].Value);
                          if (shapeByUID != null && !shapeByUID.IsDeleted)
                              ShapeExtensions.Select(shapeByUID);
                      }
                  }
                  else
                  {
                      List<int> selectedViewRowIndexes = this.GetSelectedRowIndexes();
                      for (int index2 = 0; index2 < selectedViewRowIndexes.Count; ++index2)
                      {
                          if (this.grid.Rows[selectedViewRowIndexes[index2]].Cells["GIS_UID"].Value != null)
                          {
                              TGIS_Shape shapeByUid = tgisLayer.GetShape((long)this.grid.Rows[selectedViewRowIndexes[index2]].Cells["GIS_UID"].Value);
                              if (shapeByUid != null && !shapeByUid.IsDeleted)
                                  ShapeExtensions.Select(shapeByUid);
                          }
                      }
                  }
                  this.mainForm.RefreshAttributesAsync();
                  this.mainForm.RefreshCurrentView();
                  // With the right panel checked, the layer is refreshed and then, if one column
                  // was selected, every cell in that column is selected again. The index is
                  // bounds-checked against the current column count first.
                  if (this.commandPanelRight.Checked)
                  {
                      this.RefreshLayerAsync((TGIS_Layer)tgisLayer);
                      if (this.TryGetSingleColumn(out index1) && index1 >= 0 && index1 < this.grid.Columns.Count)
                      {
                          this.grid.ClearSelection();
                          for (int index2 = 0; index2 < this.grid.Rows.Count; ++index2)
                              this.grid.Rows[index2].Cells[index1].Selected = true;
                      }
                  }
              }
              catch (System.Exception ex)
              {
                  AppHelpers.ShowErrorDialog(ex, (string)null);
              }
              finally
              {
                  this.mainForm.tgis_ViewerWnd_0.Unlock();
              }
          }
          else
          {
              FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7865"), (object)this.tgis_Layer_0.Name), System.Windows.Forms.MessageBoxIcon.Hand);
              this.RefreshLayerAsync(this.mainForm.GetCurrentLayer());
          }
      }

  /// <summary>
  /// Zooms the map to the shape of the single selected row. Bound layers look the shape up by
  /// GIS_UID. Project tables read the key from the grid's current row and use the matching lookup.
  /// Any exception here is silently ignored.
  /// </summary>
  private void beginGroupCommand_Click(object sender, CommandEventArgs e)
  {
    if (!this.TryCommitGridEdit())
      return;
    int rowIndex;
    if (!this.TryGetSingleRow(out rowIndex))
      return;
    try
    {
      if (!this.mainForm.IsBusy && this.tgis_Layer_0 != null && !(this.tgis_Layer_0 is TGIS_LayerPixel))
      {
        if (this.tgis_Layer_0 is TGIS_LayerVector)
        {
          long key = (long) this.grid.Rows[rowIndex].Cells["GIS_UID"].Value;
          TGIS_Shape tgisShape = ((TGIS_LayerVector) this.tgis_Layer_0).GetShape(key);
          this.mainForm.ZoomToShape(tgisShape);
        }
      }
      else
      {
        string id;
        TGIS_Shape tgisShape;
        if (this.IsLidTabSelected() && this.grid.Columns[this.keyColumnName] != null)
        {
          id = this.grid.Rows[this.grid.CurrentRow.Index].Cells[this.keyColumnName].Value.ToString();
          tgisShape = this.mainForm.gclass27_0.method_55(id);
          this.mainForm.ZoomToShape(tgisShape);
        }
        else if (this.IsInletTable())
        {
          id = this.GetKeyColumnName();
          id = this.grid.Rows[this.grid.CurrentRow.Index].Cells[id].Value.ToString();
          tgisShape = this.mainForm.gclass27_0.method_61(id);
          this.mainForm.ZoomToShape(tgisShape);
        }
        else
        {
          if (!this.IsExtraTabSelected())
            return;
          // Extra-tab rows are keyed by the column named GetTableName().
          id = this.grid.Rows[this.grid.CurrentRow.Index].Cells[GetTableName()].Value.ToString();
          tgisShape = this.mainForm.gclass27_0.method_64(id);
          this.mainForm.ZoomToShape(tgisShape);
        }
      }
    }
    catch
    {
    }
  }

  /// <summary>
  /// Fills dataTable with one row per rain gage. The row length depends on IsRegistrationChecked:
  /// fields + 1 makes room for StartTime and Duration, otherwise it is fields - 1. Example: with 20
  /// fields a row has 21 slots or 19 slots. Slots 0–2 hold ID, X and Y. Later editable fields are
  /// packed in order through num3, and the last slot holds the usage label.
  /// </summary>
  private void LoadRaingages()
  {
    try
    {
      AppHelpers.ShowWaitCursor();
      this.BuildColumnsFromDefinitions(FormRaingage.GetGageFields(), true, false);
      ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7866"), this.mainForm.GetProject().Lists[2].Count, false);
      foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetProject().Lists[2])
      {
        progress.Increment(0);
        int num1;
        if (FormMain.IsRegistrationChecked)
          num1 = FormRaingage.GetGageFields().Length + 1;
        else
          num1 = FormRaingage.GetGageFields().Length - 1;
        int num2 = num1;
        object[] objArray = new object[num2];
        TRaingage tobject = (TRaingage) keyValuePair.Value;
        objArray[0] = (object) tobject.ID;
        // Zero coordinates leave their cells null. Other coordinates are rounded to 3 decimals.
        if (tobject.X != 0.0)
          objArray[1] = (object) System.Math.Round(tobject.X, 3);
        if (tobject.Y != 0.0)
          objArray[2] = (object) System.Math.Round(tobject.Y, 3);
        int num3 = 3;
        for (int index = 3; index < FormRaingage.GetGageFields().Length; ++index)
        {
          // Read-only and heading fields take no slot, which is why num3 runs apart from index.
          if (FormRaingage.GetGageFields()[index].Style != FieldCatalog.TEditStyle.esReadOnly && FormRaingage.GetGageFields()[index].Style != FieldCatalog.TEditStyle.esHeading)
          {
            // Field 14 gets a value only when Data[8] is "FILE", compared after ToUpper. Otherwise
            // its slot is set to null.
            if (index == 14)
            {
              string str = tobject.Data[8]?.ToUpper();
              if (str != "FILE")
              {
                objArray[num3++] = (object) null;
                continue;
              }
            }
            try
            {
              switch (FormRaingage.GetGageFields()[index].LayerFieldType)
              {
                case TGIS_FieldType.String:
                  objArray[num3++] = (object) tobject.Data[index];
                  break;
                // An empty numeric or date entry leaves its cell null but still advances num3, so
                // later values stay aligned; Boolean writes false instead.
                case TGIS_FieldType.Number:
                case TGIS_FieldType.Float:
                  if (tobject.Data[index] != "")
                  {
                    objArray[num3++] = (object) System.Convert.ToDouble(tobject.Data[index]);
                    break;
                  }
                  objArray[num3++] = (object) null;
                  break;
                case TGIS_FieldType.Boolean:
                  if (tobject.Data[index] != "")
                  {
                    objArray[num3++] = (object) System.Convert.ToBoolean(tobject.Data[index]);
                    break;
                  }
                  objArray[num3++] = (object) false;
                  break;
                case TGIS_FieldType.Date:
                  if (tobject.Data[index] != "")
                  {
                    objArray[num3++] = (object) System.Convert.ToDateTime(tobject.Data[index]);
                    break;
                  }
                  objArray[num3++] = (object) null;
                  break;
              }
            }
            catch (System.Exception ex)
            {
              Console.Write(ex.ToString());
            }
          }
        }
        if (FormMain.IsRegistrationChecked)
        {
          // Only registered builds add these two slots, matching the extra length chosen above.
          objArray[num3++] = (object) tobject.StartTime;
          objArray[num3++] = (object) tobject.Duration;
        }
        // FooterLabel marks a gage that IsGageUsed reports as used, and NoteLabel marks any other
        // gage.
        objArray[num3] = !FormRaingage.IsGageUsed(this.mainForm.GetProject(), tobject) ? (object) AppConstants.NoteLabel : (object) AppConstants.FooterLabel;
        this.dataTable.Rows.Add(objArray);
      }
      progress.Finish();
      // From here the grid is rebuilt from the filled table. columnSelectionActive stays true
      // until ResetSelectionState in finally clears the selection state.
      this.columnSelectionActive = true;
      this.ApplySortFromState(this.dataTable);
      this.ApplyRaingageComboColumns();
      this.grid.Columns[GetTableName()].Frozen = true;
      FavoriteTable viewState = this.GetOrCreateViewState();
      // MinVisibleColumns is taken after the combo and button columns are added, so it counts
      // them.
      viewState.MinVisibleColumns = this.grid.Columns.Count;
      this.ApplyTableState(viewState);
      this.ExecuteLayerAction();
    }
    catch (System.Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
    finally
    {
      this.ResetSelectionState();
      AppHelpers.ResetCursor();
    }
  }

  /// <summary>
  /// Swaps in combo columns for the format, source and units captions, each with its keyword list.
  /// Every swapped column keeps the header as DataPropertyName, its visibility and its value type,
  /// so binding and layout stay the same. Then the text button column is added and the
  /// GetDialogTitle() column is made read-only.
  /// </summary>
  private void ApplyRaingageComboColumns()
  {
    List<DataGridViewColumn> dataGridViewColumnList = new List<DataGridViewColumn>();
    bool flag = false;
    try
    {
      for (int index = 0; index < this.grid.Columns.Count; ++index)
      {
        DataGridViewColumn column = this.grid.Columns[index];
        string headerText = column.HeaderText;
        string[] strArray;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(FormRaingage.GetFormatCaption(), headerText))
          strArray = FieldCatalog.RainFormatKeywords;
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(FormRaingage.GetSourceCaption(), headerText))
          strArray = TRaingage.RaingageDataSource;
        else
          strArray = AppHelpers.EqualsIgnoreCaseTrimmed(FormRaingage.GetUnitsCaption(), headerText) ? FieldCatalog.RainUnitKeywords : (string[]) null;
        if (strArray != null)
        {
          DataGridViewComboBoxColumn boxColumn = CreateComboColumn(headerText, headerText, strArray);
          boxColumn.DataPropertyName = headerText;
          boxColumn.Visible = column.Visible;
          boxColumn.ValueType = column.ValueType;
          column = (DataGridViewColumn) boxColumn;
          flag = true;
        }
        dataGridViewColumnList.Add(column);
      }
      // Columns are swapped only when at least one combo was built and the list covers every grid
      // column.
      if (flag && dataGridViewColumnList.Count == this.grid.Columns.Count)
      {
        // Only the combo columns are swapped in place: under Mono a bound grid cleared of its
        // columns generates them all again as the first is added back.
        for (int index = 0; index < dataGridViewColumnList.Count; ++index)
        {
          if (this.grid.Columns[index] != dataGridViewColumnList[index])
          {
            this.grid.Columns.RemoveAt(index);
            this.grid.Columns.Insert(index, dataGridViewColumnList[index]);
          }
        }
      }
      this.AddTextButtonColumn();
      this.MakeColumnReadOnly(GetDialogTitle());
    }
    catch (System.Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  /// <summary>
  /// Runs only for table 26. Each pollutant's Data index maps straight to the same slot, so an
  /// empty, read-only or unconvertible entry leaves its slot null. Number fields become float and
  /// Float fields become double.
  /// </summary>
  private void LoadPollutants()
  {
    if (this.currentTableId != 26)
      return;
    try
    {
      this.BuildColumnsFromDefinitions(FieldCatalog.PollutantFields(), false, false);
      foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetProject().Lists[26])
      {
        object[] objArray = new object[FieldCatalog.PollutantFields().Length];
        TPollutant tobject = (TPollutant) keyValuePair.Value;
        objArray[0] = (object) tobject.ID;
        for (int index = 1; index < FieldCatalog.PollutantFields().Length; ++index)
        {
          if (FieldCatalog.PollutantFields()[index].Style != FieldCatalog.TEditStyle.esReadOnly && !string.IsNullOrEmpty(tobject.Data[index]))
          {
            try
            {
              switch (FieldCatalog.PollutantFields()[index].LayerFieldType)
              {
                case TGIS_FieldType.String:
                  objArray[index] = (object) tobject.Data[index];
                  break;
                case TGIS_FieldType.Number:
                  objArray[index] = (object) System.Convert.ToSingle(tobject.Data[index]);
                  break;
                case TGIS_FieldType.Float:
                  objArray[index] = (object) System.Convert.ToDouble(tobject.Data[index]);
                  break;
                case TGIS_FieldType.Boolean:
                  objArray[index] = (object) System.Convert.ToBoolean(tobject.Data[index]);
                  break;
                case TGIS_FieldType.Date:
                  objArray[index] = (object) System.Convert.ToDateTime(tobject.Data[index]);
                  break;
              }
            }
            catch (System.Exception ex)
            {
              // A conversion error only skips that one field, leaving it null. The row is still
              // added.
              Console.Write(ex.Message);
            }
          }
        }
        this.dataTable.Rows.Add(objArray);
      }
      this.columnSelectionActive = true;
      this.ApplySortFromState(this.dataTable);
      this.ApplyPollutantComboColumns();
      this.grid.Columns[GetTableName()].Frozen = true;
      this.ExecuteLayerAction();
    }
    catch (System.Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
    finally
    {
      this.ResetSelectionState();
    }
  }

  /// <summary>
  /// Gives combo lists to the columns captioned by pollutant fields 1 and 8, using the same
  /// in-place swap as the rain gage version.
  /// </summary>
  private void ApplyPollutantComboColumns()
  {
    List<DataGridViewColumn> dataGridViewColumnList = new List<DataGridViewColumn>();
    bool flag = false;
    try
    {
      string str1 = FieldCatalog.PollutantFields()[1].CaptionText;
      string str2 = FieldCatalog.PollutantFields()[8].CaptionText;
      for (int index = 0; index < this.grid.Columns.Count; ++index)
      {
        DataGridViewColumn column = this.grid.Columns[index];
        string headerText = column.HeaderText;
        string[] strArray;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(str1, headerText))
          strArray = FieldCatalog.PollutantYesNoValues;
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(str2, headerText))
          strArray = FieldCatalog.PollutantUnitValues;
        else
          strArray = (string[]) null;
        if (strArray != null)
        {
          DataGridViewComboBoxColumn boxColumn = CreateComboColumn(headerText, headerText, strArray);
          boxColumn.DataPropertyName = headerText;
          boxColumn.Visible = column.Visible;
          boxColumn.ValueType = column.ValueType;
          column = (DataGridViewColumn) boxColumn;
          flag = true;
        }
        dataGridViewColumnList.Add(column);
      }
      if (flag && dataGridViewColumnList.Count == this.grid.Columns.Count)
      {
        // Only the combo columns are swapped in place: under Mono a bound grid cleared of its
        // columns generates them all again as the first is added back.
        for (int index = 0; index < dataGridViewColumnList.Count; ++index)
        {
          if (this.grid.Columns[index] != dataGridViewColumnList[index])
          {
            this.grid.Columns.RemoveAt(index);
            this.grid.Columns.Insert(index, dataGridViewColumnList[index]);
          }
        }
      }
      this.AddTextButtonColumn();
    }
    catch (System.Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  /// <summary>
  /// Runs only for table 28. Field 13 is copied as text. Other non-empty fields become double, and
  /// empty fields stay null.
  /// </summary>
  private void LoadAquifers()
  {
    if (this.currentTableId != 28)
      return;
    try
    {
      this.BuildColumnsFromDefinitions(FormAquifer.EditorColumns(), true, false);
      // The last table column holds the usage label and is later made read-only.
      int index1 = this.dataTable.Columns.Count - 1;
      foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetProject().Lists[28])
      {
        object[] objArray = new object[this.dataTable.Columns.Count];
        TAquifer tobject = (TAquifer) keyValuePair.Value;
        objArray[0] = (object) tobject.ID;
        int index2;
        for (index2 = 1; index2 < FormAquifer.EditorColumns().Length; ++index2)
        {
          if (index2 == 13)
            objArray[index2] = (object) tobject.Data[index2];
          else if (tobject.Data[index2] != "")
            objArray[index2] = (object) System.Convert.ToDouble(tobject.Data[index2]);
        }
        // After the loop, index2 equals EditorColumns().Length, so the label lands in the last
        // column only when the table has exactly one column more than the editor definitions.
        objArray[index2] = !FormAquifer.IsAquiferInUse(this.mainForm.GetProject(), tobject) ? (object) AppConstants.NoteLabel : (object) AppConstants.FooterLabel;
        this.dataTable.Rows.Add(objArray);
      }
      this.grid.Columns.Clear();
      this.columnSelectionActive = true;
      this.ApplySortFromState(this.dataTable);
      this.MakeColumnReadOnlyAt(index1);
      this.AddTextButtonColumn();
      this.grid.Columns[GetTableName()].Frozen = true;
    }
    catch (System.Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
    finally
    {
      this.ResetSelectionState();
    }
  }

  /// <summary>
  /// Builds the snowpack columns by hand: ID, the file-label column (filled with FracPlowable),
  /// surfaces 1–3 × 7 parameters minus surface 1's seventh, then 7 plowing columns and the usage
  /// label. That is 1 + 1 + 20 + 7 + 1 = 30 table columns.
  /// </summary>
  private void LoadSnowpacks()
  {
    if (this.currentTableId != 31)
      return;
    try
    {
      this.columnIndexes.Clear();
      this.ResetDataTable();
      this.dataTable.Columns.Add(GetTableName(), typeof (string));
      string columnName1 = GetFileLabel();
      this.dataTable.Columns.Add(columnName1, typeof (double));
      this.columnIndexByName.Clear();
      // columnIndexByName stores a surface index or a plowing index for each name. columnIndexes
      // stores a running position, counted by num2.
      this.columnIndexByName.Add(columnName1, 0);
      this.columnIndexes.Add(columnName1, 0);
      int num2 = 1;
      int num3 = 2;
      for (int index1 = 0; index1 < 3; ++index1)
      {
        for (int index2 = 0; index2 < 7; ++index2)
        {
          if (index1 != 0 || index2 != 6)
          {
            // Surface names are read from position index1 + 1, so entry 0 of GetSurfaceNames() is
            // never used here.
            string columnName2 = FormSnowPack.GetSurfaceNames()[index1 + 1] + " " + FormSnowPack.GetSurfaceParameterNames()[index2];
            this.dataTable.Columns.Add(columnName2, typeof (double));
            this.columnIndexByName.Add(columnName2, index1);
            this.columnIndexes.Add(columnName2, num2++);
            ++num3;
          }
        }
      }
      for (int index2 = 0; index2 < 7; ++index2)
      {
        if (index2 == 6)
        {
          // The seventh plowing column is text and is left out of both index maps.
          this.dataTable.Columns.Add(GetToolTipTexts()[index2], typeof (string));
        }
        else
        {
          this.dataTable.Columns.Add(GetToolTipTexts()[index2], typeof (double));
          this.columnIndexByName.Add(GetToolTipTexts()[index2], index2);
          this.columnIndexes.Add(GetToolTipTexts()[index2], num2++);
        }
        ++num3;
      }
      this.dataTable.Columns.Add(GetDialogTitle(), typeof (string));
      foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetProject().Lists[31])
      {
        object[] objArray = new object[this.dataTable.Columns.Count];
        TSnowpack tobject = (TSnowpack) keyValuePair.Value;
        objArray[0] = (object) tobject.ID;
        objArray[1] = (object) tobject.FracPlowable;
        // num3 restarts at 2 for each row. It finishes at 2 + 20 + 7 = 29, the usage column, and
        // that value is then made read-only.
        num3 = 2;
        for (int index1 = 0; index1 < 3; ++index1)
        {
          for (int index2 = 0; index2 < 7; ++index2)
          {
            if (index1 != 0 || index2 != 6)
            {
              if (tobject.Data[index1, index2] != "")
                objArray[num3] = (object) System.Convert.ToDouble(tobject.Data[index1, index2]);
              ++num3;
            }
          }
        }
        for (int index2 = 0; index2 < 7; ++index2)
        {
          if (index2 == 6)
            objArray[num3] = (object) tobject.Plowing[index2];
          else if (tobject.Plowing[index2] != "")
            objArray[num3] = (object) System.Convert.ToDouble(tobject.Plowing[index2]);
          ++num3;
        }
        objArray[num3] = !FormSnowPack.IsPackUsed(this.mainForm.GetProject(), tobject) ? (object) AppConstants.NoteLabel : (object) AppConstants.FooterLabel;
        this.dataTable.Rows.Add(objArray);
      }
      this.grid.Columns.Clear();
      this.columnSelectionActive = true;
      this.ApplySortFromState(this.dataTable);
      this.MakeColumnReadOnlyAt(num3);
      this.AddTextButtonColumn();
      int[] numArray = new int[32]
      {
        60,
        88,
        72,
        69,
        70,
        86,
        77,
        72,
        74,
        73,
        69,
        74,
        87,
        75,
        67,
        70,
        60,
        59,
        67,
        86,
        67,
        68,
        87,
        89,
        94,
        95,
        96,
        86,
        92,
        77,
        60,
        31
      };
      // numArray gives one width per grid column in order, scaled for the display. The grid must
      // not have more columns than the 32 entries.
      for (int index = 0; index < this.grid.Columns.Count; ++index)
        this.grid.Columns[index].Width = AppHelpers.ScaleHorizontal(numArray[index]);
      this.grid.Columns[0].Frozen = true;
      // The scaled header height gives room for the long two-part surface captions.
      this.grid.ColumnHeadersHeight = AppHelpers.ScaleVertical(60);
    }
    catch (System.Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
    finally
    {
      this.ResetSelectionState();
    }
  }
}
