/*
 * Maps each field of one GIS vector layer, chosen by its position in the main form's layer list,
 * to a FieldBinding, with field names compared without regard to case. The map is kept in step
 * with the layer's active fields and paints page styles onto the grid's editable columns. It
 * records new bindings from grid selections or loaded rows and writes the bound fields out as a
 * tab-separated section. Page merges, renames and removals are passed on to every binding.
 */
#pragma warning disable 0105

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;

#pragma warning restore 0105

#pragma warning disable 0105

internal class LayerFieldMap
{
  private const string IdColumn = "ID";
  private int tableIndex;
  private Dictionary<string, FieldBinding> bindings;

  internal LayerFieldMap(int index)
  {
    // tableIndex both selects the layer from GetLayerNames and picks the section header written on
    // export.
    this.tableIndex = index;
    this.bindings = new Dictionary<string, FieldBinding>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
  }

  internal void SyncFields()
  {
    string key;
    List<TatukGIS.NDK.TGIS_FieldInfo> fields = this.GetFields();
    // Building a new dictionary keeps existing bindings for fields still present, creates fresh
    // ones for new fields and drops bindings for fields the layer no longer has.
    Dictionary<string, FieldBinding> dictionary = new Dictionary<string, FieldBinding>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    for (int index = 0; index < fields.Count; ++index)
    {
      FieldBinding binding;
      if (this.bindings.ContainsKey(key = fields[index].Name))
        this.bindings.TryGetValue(key, out binding);
      else
        binding = new FieldBinding(key, this.IsNumericField(fields[index]));
      // If two fields share a name ignoring case, only the first is kept.
      if (!dictionary.ContainsKey(key))
        dictionary.Add(key, binding);
    }
    this.bindings = dictionary;
  }

  internal void RebuildFields()
  {
    List<TatukGIS.NDK.TGIS_FieldInfo> fields = this.GetFields();
    // Unlike SyncFields, this discards every earlier binding, so all page assignments are lost.
    this.bindings.Clear();
    for (int index = 0; index < fields.Count; ++index)
    {
      string key;
      FieldBinding binding = new FieldBinding(key = fields[index].Name, this.IsNumericField(fields[index]));
      if (!this.bindings.ContainsKey(key))
        this.bindings.Add(key, binding);
    }
  }

  private bool IsNumericField(TatukGIS.NDK.TGIS_FieldInfo fieldInfo)
  {
    // Only Float and Number fields count as numeric; they get right-aligned columns and the page's
    // numeric style.
    return fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Float || fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Number;
  }

  private List<TatukGIS.NDK.TGIS_FieldInfo> GetFields()
  {
    FormMain formMain = AppContext.MainForm;
    string[] layerNames = formMain.GetLayerNames();
    return LayerUtils.GetActiveFields((TatukGIS.NDK.TGIS_LayerVector) formMain.tgis_ViewerWnd_0.Get(layerNames[this.tableIndex]));
  }

  internal void RemovePages(List<FavoritePage> pages)
  {
    foreach (FieldBinding binding in this.bindings.Values)
      binding?.RemovePagesFor(pages);
  }

  internal bool HasField(string fieldName)
  {
    return this.bindings.ContainsKey(fieldName);
  }

  internal void ApplyColumnStyles(ScrollableDataGridView grid)
  {
    for (int index = 0; index < grid.Columns.Count; ++index)
    {
      // Read-only columns are skipped, and a column is styled only when its name matches a field
      // of this layer.
      if (!grid.Columns[index].ReadOnly)
      {
        string name;
        if (this.bindings.ContainsKey(name = grid.Columns[index].Name))
        {
          FieldBinding binding;
          this.bindings.TryGetValue(name, out binding);
          binding.ApplyCellStyles(grid, index);
        }
      }
    }
  }

  /// <summary>
  /// Binds the given page to every selected cell in an editable bound column, or clears the binding
  /// when page is null, using the row's Name cell as the element key.
  /// </summary>
  internal void ApplySelectedCells(ScrollableDataGridView grid, FavoritePage page)
  {
    for (int columnIndex = 0; columnIndex < grid.Columns.Count; ++columnIndex)
    {
      if (!grid.Columns[columnIndex].ReadOnly)
      {
        string name;
        if (this.bindings.ContainsKey(name = grid.Columns[columnIndex].Name))
        {
          FieldBinding binding;
          this.bindings.TryGetValue(name, out binding);
          for (int rowIndex = 0; rowIndex < grid.Rows.Count; ++rowIndex)
          {
            if (grid.Rows[rowIndex].Cells[columnIndex].Selected)
            {
              string elementName = grid.Rows[rowIndex].Cells["Name"]?.Value?.ToString();
              if (!string.IsNullOrEmpty(elementName))
                binding.BindCell(elementName, page, grid.Rows[rowIndex].Cells[columnIndex]);
            }
          }
        }
      }
    }
  }

  internal void RenameFields(Dictionary<string, string> renames)
  {
    if (renames == null || renames.Count == 0)
      return;
    foreach (FieldBinding binding in this.bindings.Values)
      binding.RenameKeys(renames);
  }

  internal void BindPage(string fieldName, string elementName, FavoritePage page)
  {
    // Unknown fields are ignored, so rows read for fields that the layer does not have are
    // dropped.
    if (!this.bindings.ContainsKey(fieldName))
      return;
    FieldBinding binding;
    this.bindings.TryGetValue(fieldName, out binding);
    binding?.SetPage(elementName, page);
  }

  internal void WriteTable(StringBuilder builder)
  {
    DataTable dataTable = this.BuildTable();
    if (dataTable == null)
      return;
    // The section is a header line, a tab-joined column line starting with ID, one tab-joined line
    // per element and a closing blank line.
    builder.AppendLine(this.GetSectionHeader(this.tableIndex));
    builder.AppendLine(this.GetHeaderLine(dataTable));
    this.WriteRows(builder, dataTable);
  }

  private string GetSectionHeader(int index)
  {
    string str = string.Empty;
    // Indices 0 to 9 map to sections; any other index yields an empty header line.
    switch (index)
    {
      case 0:
        str = "[DS_Subcatchments]";
        break;
      case 1:
        str = "[DS_Junctions]";
        break;
      case 2:
        str = "[DS_Outfalls]";
        break;
      case 3:
        str = "[DS_Dividers]";
        break;
      case 4:
        str = "[DS_Storages]";
        break;
      case 5:
        str = "[DS_Conduits]";
        break;
      case 6:
        str = "[DS_Pumps]";
        break;
      case 7:
        str = "[DS_Orifices]";
        break;
      case 8:
        str = "[DS_Weirs]";
        break;
      case 9:
        str = "[DS_Outlets]";
        break;
    }
    return str;
  }

  private string GetHeaderLine(DataTable dataTable)
  {
    string[] strArray = new string[dataTable.Columns.Count];
    for (int index = 0; index < dataTable.Columns.Count; ++index)
      strArray[index] = dataTable.Columns[index].ColumnName;
    return string.Join("\t", strArray);
  }

  private void WriteRows(StringBuilder builder, DataTable dataTable)
  {
    string separator = "\t";
    for (int index = 0; index < dataTable.Rows.Count; ++index)
    {
      string str = string.Join(separator, dataTable.Rows[index].ItemArray);
      builder.AppendLine(str);
    }
    builder.AppendLine();
  }

  private DataTable BuildTable()
  {
    DataTable dataTable = (DataTable) null;
    List<FieldBinding> usedBindings = this.GetUsedBindings();
    // No table is built when no binding holds a page, so WriteTable writes nothing for this layer.
    if (usedBindings.Count > 0)
    {
      dataTable = new DataTable();
      dataTable.Columns.Add(IdColumn);
      for (int index = 0; index < usedBindings.Count; ++index)
        dataTable.Columns.Add(usedBindings[index].FieldName());
      this.FillTable(dataTable, usedBindings);
    }
    return dataTable;
  }

  private List<FieldBinding> GetUsedBindings()
  {
    List<FieldBinding> usedBindings = new List<FieldBinding>();
    foreach (FieldBinding binding in this.bindings.Values)
    {
      if (binding != null && binding.PageCount() > 0)
        usedBindings.Add(binding);
    }
    return usedBindings;
  }

  private void FillTable(DataTable dataTable, List<FieldBinding> usedBindings)
  {
    Dictionary<string, int> rowLookup = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    // Column 0 is ID, so binding i writes to column i + 1, and the shared rowLookup lets all
    // bindings reuse one row per element.
    for (int index = 0; index < usedBindings.Count; ++index)
      usedBindings[index].FillRowValues(dataTable, index + 1, rowLookup);
  }

  internal void UnbindPage(FavoritePage newPage, FavoritePage oldPage)
  {
    // Every binding that points at oldPage is repointed to newPage.
    foreach (FieldBinding binding in this.bindings.Values)
      binding.ReplacePage(newPage, oldPage);
  }
}

#pragma warning restore 0105
