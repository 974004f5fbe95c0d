/*
 * Holds, for one layer field, the favorite page bound to each element, keyed by element name
 * without regard to case. The bindings feed three outputs: cell styles in the grid, a
 * row-per-element DataTable for export, and the static page cache that the gallery reads. Numeric
 * fields use the page's numeric style and all others its general style. Pages are replaced,
 * renamed or removed by key, so each element has at most one page in a field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

internal class FieldBinding
{
  private string fieldName;
  private Dictionary<string, FavoritePage> pages;
  private bool isNumeric;
  private DataGridViewCellStyle columnStyle;

  internal string FieldName()
  {
    return this.fieldName;
  }

  internal int PageCount()
  {
    return this.pages.Count;
  }

  internal bool IsNumeric()
  {
    return this.isNumeric;
  }

  internal FieldBinding(string name, bool numeric)
  {
    this.fieldName = name;
    this.isNumeric = numeric;
    this.columnStyle = AppContext.MainForm.GIStable.CloneDefaultCellStyle();
    if (numeric)
      this.columnStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
    // With case-insensitive keys, "J1" and "j1" name the same element.
    this.pages = new Dictionary<string, FavoritePage>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
  }

  public override string ToString()
  {
    return this.FieldName();
  }

  internal void SetPage(string elementName, FavoritePage page)
  {
    // Removing first and then adding replaces any existing binding; Add alone would throw on a
    // duplicate key.
    if (this.pages.ContainsKey(elementName))
      this.pages.Remove(elementName);
    this.pages.Add(elementName, page);
  }

  internal void RemovePagesFor(List<FavoritePage> pageList)
  {
    for (int index = 0; index < pageList.Count; ++index)
    {
      // Keys are collected first because removing from the dictionary while enumerating it would
      // throw.
      foreach (string key in this.FindKeysFor(pageList[index]))
        this.pages.Remove(key);
    }
  }

  private List<string> FindKeysFor(FavoritePage page)
  {
    List<string> stringList = new List<string>();
    if (page == null)
      return stringList;
    foreach (KeyValuePair<string, FavoritePage> keyValuePair in this.pages)
    {
      FavoritePage current = keyValuePair.Value;
      // Matches by reference or by equal FavoriteId, so a separately loaded copy of the same page
      // is also found.
      if ((object) current == (object) page || current.FavoriteId == page.FavoriteId)
        stringList.Add(keyValuePair.Key);
    }
    return stringList;
  }

  internal void FillRowValues(DataTable dataTable, int column, Dictionary<string, int> rowLookup)
  {
    int index;
    object[] objArray = new object[dataTable.Columns.Count];
    // Slot 0 holds the element name. Every other column starts at 0, so a row created here reads 0
    // for fields that have no binding for that element.
    for (index = 1; index < objArray.Length; ++index)
      objArray[index] = (object) 0;
    // Example: field A binds J1 and J2, and field B binds J2 and J3. With A in column 1 and B in
    // column 2, the shared lookup yields rows J1 (id, 0), J2 (id, id) and J3 (0, id).
    foreach (KeyValuePair<string, FavoritePage> keyValuePair in this.pages)
    {
      if (rowLookup.ContainsKey(keyValuePair.Key))
      {
        rowLookup.TryGetValue(keyValuePair.Key, out index);
      }
      else
      {
        index = dataTable.Rows.Count;
        objArray[0] = (object) keyValuePair.Key;
        dataTable.Rows.Add(objArray);
        rowLookup.Add(keyValuePair.Key, index);
      }
      dataTable.Rows[index][column] = (object) keyValuePair.Value.FavoriteId;
    }
  }

  internal void BindCell(string elementName, FavoritePage page, DataGridViewCell cell)
  {
    if (this.pages.ContainsKey(elementName))
      this.pages.Remove(elementName);
    if (page != null)
    {
      this.pages.Add(elementName, page);
      if (this.IsNumeric())
      {
        cell.Style = page.NumericStyle;
      }
      else
      {
        cell.Style = page.GeneralStyle;
      }
    }
    else
      cell.Style = (DataGridViewCellStyle) null;
  }

  internal void ApplyCellStyles(ScrollableDataGridView grid, int column)
  {
    grid.Columns[column].DefaultCellStyle = this.columnStyle;
    if (this.pages.Count == 0)
      return;
    for (int rowIndex = 0; rowIndex < grid.Rows.Count; ++rowIndex)
    {
      // Rows are matched to bindings through the cell in the column named Name; a row without a
      // match has its style cleared.
      string key = grid.Rows[rowIndex].Cells["Name"]?.Value?.ToString();
      if (key != null && this.pages.ContainsKey(key))
      {
        FavoritePage page;
        this.pages.TryGetValue(key, out page);
        if (this.IsNumeric())
          grid.Rows[rowIndex].Cells[column].Style = page.NumericStyle;
        else
          grid.Rows[rowIndex].Cells[column].Style = page.GeneralStyle;
        // Each page shown in the grid is added to the shared cache, which the gallery fill uses to
        // decide which favorites to list.
        if (!DataSourceManager.pageCache.ContainsKey(page.FavoriteId))
          DataSourceManager.pageCache.Add(page.FavoriteId, page);
      }
      else
        grid.Rows[rowIndex].Cells[column].Style = (DataGridViewCellStyle) null;
    }
  }

  internal void ReplacePage(FavoritePage newPage, FavoritePage oldPage)
  {
    foreach (string key in this.FindKeysBoundTo(oldPage).Keys)
    {
      this.pages.Remove(key);
      this.pages.Add(key, newPage);
    }
  }

  private Dictionary<string, int> FindKeysBoundTo(FavoritePage page)
  {
    Dictionary<string, int> dictionary = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    foreach (KeyValuePair<string, FavoritePage> keyValuePair in this.pages)
    {
      // Only reference equality is used here, unlike FindKeysFor, which also matches on
      // FavoriteId.
      if ((object) keyValuePair.Value == (object) page)
        dictionary.Add(keyValuePair.Key, 0);
    }
    return dictionary;
  }

  internal void RenameKeys(Dictionary<string, string> renames)
  {
    if (renames == null || renames.Count == 0)
      return;
    foreach (KeyValuePair<string, string> keyValuePair in renames)
    {
      // Each binding moves from the old element name to the new one; names not bound in this field
      // are ignored.
      if (this.pages.ContainsKey(keyValuePair.Key))
      {
        FavoritePage page;
        this.pages.TryGetValue(keyValuePair.Key, out page);
        this.pages.Remove(keyValuePair.Key);
        this.SetPage(keyValuePair.Value, page);
      }
    }
  }
}
