/*
 * Holds a saved table view for a favorites list: filter, sort, query, table kind, column layout
 * and a layout mode/value pair. It stores these views in and restores them from the "Saved Tables"
 * section of an INI file. SaveAll writes each table as a series of numbered "Location" keys. Each
 * value has the form name=code,payload: code 1 is the header, 2 the filter, 3 the sort, 4 the
 * layout, 5 the record text from ToRecord, and 6 the column names. ParseEntries reads these lines
 * back and dispatches on the code. Code 1 creates the table, and codes 2 to 6 only update a table
 * already in the dictionary, so a table's header line must come before its other lines.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

public class FavoriteTable : PCSWMM.BaseFavorite
{
    public FavoriteTable()
    {
        // Column names are matched without regard to case. A LayoutMode of -1 means no layout
        // state is stored.
        this.ColumnOrder = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        this.LayoutMode = -1;
        this.LayoutValue = 0;
    }

    public FavoriteTable Clone()
    {
        FavoriteTable table = new FavoriteTable
        {
            Name = base.Name,
            IsShared = base.IsShared,
            CreateBy = base.CreateBy,
            LastViewed = base.LastViewed,
            Created = base.Created,
            Group = base.Group,
            FilterText = this.FilterText,
            SortText = this.SortText,
            IsQuery = this.IsQuery,
            QueryText = this.QueryText,
            TableKind = this.TableKind,
            MinVisibleColumns = this.MinVisibleColumns,
            LayoutMode = this.LayoutMode,
            LayoutValue = this.LayoutValue
        };
        // Copies the column entries into the clone's own dictionary, which the constructor creates
        // with the same case-insensitive comparer.
        foreach (KeyValuePair<string, int> keyValuePair in this.ColumnOrder)
        {
            table.ColumnOrder.Add(keyValuePair.Key, keyValuePair.Value);
        }
        return table;
    }

    public bool IsSameAs(FavoriteTable other)
    {
        bool result;
        if (other == null)
        {
            result = false;
        }
        else if (this.FilterText != other.FilterText)
        {
            result = false;
        }
        else if (this.SortText != other.SortText)
        {
            result = false;
        }
        else if (this.IsQuery != other.IsQuery)
        {
            result = false;
        }
        else if (this.IsQuery && this.QueryText != other.QueryText)
        {
            result = false;
        }
        else if (this.TableKind != other.TableKind)
        {
            result = false;
        }
        else if (this.LayoutMode != other.LayoutMode)
        {
            result = false;
        }
        else if (this.LayoutValue != other.LayoutValue)
        {
            result = false;
        }
        else if (other.ColumnOrder.Count != this.ColumnOrder.Count)
        {
            result = false;
        }
        else
        {
            result = true;
            foreach (string key in this.ColumnOrder.Keys)
            {
                if (!other.ColumnOrder.ContainsKey(key))
                {
                    result = false;
                    break;
                }
            }
        }
        return result;
    }

    internal void SetLayoutState(int layoutValue)
    {
        try
        {
            // Under the EPANET engine nothing changes, and any earlier layout state is kept.
            if (!AppContext.MainForm.IsEpanetEngine())
            {
                // Maps groups of table kinds to a layout mode. Example: kind 23 gives mode 0 and
                // kind 36 gives mode 5. Any unlisted kind gives mode -1 and leaves LayoutValue as
                // it was.
                switch (this.TableKind)
                {
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                        this.LayoutMode = 4;
                        this.LayoutValue = layoutValue;
                        break;
                    case 23:
                        this.LayoutMode = 0;
                        this.LayoutValue = layoutValue;
                        break;
                    case 25:
                        this.LayoutMode = 1;
                        this.LayoutValue = layoutValue;
                        break;
                    case 27:
                        this.LayoutMode = 2;
                        this.LayoutValue = layoutValue;
                        break;
                    case 32:
                        this.LayoutMode = 3;
                        this.LayoutValue = layoutValue;
                        break;
                    case 36:
                        this.LayoutMode = 5;
                        this.LayoutValue = layoutValue;
                        break;
                    default:
                        this.LayoutMode = -1;
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            Console.Write(ex.ToString());
            this.LayoutMode = -1;
        }
    }

    public static void SaveAll(IniFile iniFile, List<FavoriteTable> tables)
    {
        try
        {
            if (iniFile != null)
            {
                // One counter runs across all tables, so the keys Location0, Location1 and so on
                // are unique within the section.
                int keyIndex = 0;
                foreach (FavoriteTable table in tables)
                {
                    // Header line (code 1): IsQuery, TableKind and QueryText. It is written first
                    // for each table so that loading can create the table before the other codes
                    // refer to it.
                    string entry = table.Name + "=1," + table.IsQuery.ToString() + "," + table.TableKind.ToString() + "," + table.QueryText;
                    iniFile.WriteSetting("Saved Tables", "Location" + keyIndex.ToString(), entry);
                    keyIndex++;
                    if (!string.IsNullOrEmpty(table.FilterText))
                    {
                        entry = table.Name + "=2," + table.FilterText;
                        iniFile.WriteSetting("Saved Tables", "Location" + keyIndex.ToString(), entry);
                        keyIndex++;
                    }
                    if (!string.IsNullOrEmpty(table.SortText))
                    {
                        entry = table.Name + "=3," + table.SortText;
                        iniFile.WriteSetting("Saved Tables", "Location" + keyIndex.ToString(), entry);
                        keyIndex++;
                    }
                    // Only layout modes 0 through 4 are written, as "mode-value". Example: mode 4
                    // with value 12 gives "Name=4,4-12".
                    if (table.LayoutMode >= 0 && table.LayoutMode <= 4)
                    {
                        entry = table.Name + "=4," + table.LayoutMode.ToString() + "-" + table.LayoutValue.ToString();
                        iniFile.WriteSetting("Saved Tables", "Location" + keyIndex.ToString(), entry);
                        keyIndex++;
                    }
                    string text2 = table.ToRecord();
                    if (text2 != null)
                    {
                        iniFile.WriteSetting("Saved Tables", "Location" + keyIndex.ToString(), table.Name + "=5," + text2);
                        keyIndex++;
                    }
                    // Reused below to gather column names.
                    text2 = null;
                    int namesInLine = 0;
                    foreach (string column in table.ColumnOrder.Keys)
                    {
                        if (text2 == null)
                        {
                            text2 = column;
                        }
                        else
                        {
                            text2 = text2 + "," + column;
                        }
                        namesInLine++;
                        // Column names are written ten per line. Example: 12 columns produce one
                        // code 6 line with 10 names and a second line with the remaining 2.
                        if (namesInLine >= 10)
                        {
                            text2 = table.Name + "=6," + text2;
                            iniFile.WriteSetting("Saved Tables", "Location" + keyIndex.ToString(), text2);
                            keyIndex++;
                            text2 = null;
                            namesInLine = 0;
                        }
                    }
                    if (text2 != null)
                    {
                        text2 = table.Name + "=6," + text2;
                        iniFile.WriteSetting("Saved Tables", "Location" + keyIndex.ToString(), text2);
                        keyIndex++;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    public static void LoadAll(IniFile iniFile, Dictionary<string, FavoriteTable> tables, bool isShared)
    {
        // A null INI file yields null lines, which ParseEntries treats as nothing to load.
        List<string> lines = ((iniFile != null) ? iniFile.ReadSectionLines("Saved Tables", 327670L) : null);
        FavoriteTable.ParseEntries(lines, tables, isShared);
    }

    public static void ParseEntries(List<string> lines, Dictionary<string, FavoriteTable> tables, bool isShared)
    {
        try
        {
            if (lines != null)
            {
                char c = '=';
                for (int i = 0; i < lines.Count; i++)
                {
                    string text = lines[i];
                    // Each line is read as key=name=code,payload. The text up to the first '=' is
                    // dropped, and the name runs to the second '='. Lines lacking either '=', or
                    // where the name would be empty, are skipped.
                    int separator = text.IndexOf(c);
                    if (separator <= 0)
                    {
                        continue;
                    }
                    text = text.Substring(separator + 1);
                    separator = text.IndexOf(c);
                    if (separator <= 0)
                    {
                        continue;
                    }
                    string name = text.Substring(0, separator);
                    text = text.Substring(separator + 1);
                    // Needs at least the two-character code and one payload character. Unknown
                    // codes are ignored.
                    if (text.Length >= 3)
                    {
                        string a = text.Substring(0, 2);
                        FavoriteTable table;
                        if (a == "1,")
                        {
                            FavoriteTable.ParseHeader(tables, isShared, name, text.Substring(2));
                        }
                        else if (a == "2,")
                        {
                            if (tables.ContainsKey(name))
                            {
                                tables.TryGetValue(name, out table);
                                table.FilterText = text.Substring(2);
                            }
                        }
                        else if (a == "3,")
                        {
                            if (tables.ContainsKey(name))
                            {
                                tables.TryGetValue(name, out table);
                                table.SortText = text.Substring(2);
                            }
                        }
                        else if (a == "4,")
                        {
                            FavoriteTable.ParseLayout(tables, name, text.Substring(2));
                        }
                        else if (a == "5,")
                        {
                            if (tables.ContainsKey(name))
                            {
                                tables.TryGetValue(name, out table);
                                table.ReadRecord(text.Substring(2));
                            }
                        }
                        else if (a == "6,")
                        {
                            FavoriteTable.ParseColumns(tables, name, text.Substring(2));
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private static void ParseLayout(Dictionary<string, FavoriteTable> tables, string name, string value)
    {
        // Example: "4-12" sets LayoutMode to 4 from the single first character and LayoutValue to
        // 12 from the text after the separator. A value part that does not parse resets the mode
        // to -1.
        if (value.Length >= 3)
        {
            if (tables.ContainsKey(name))
            {
                FavoriteTable table;
                tables.TryGetValue(name, out table);
                int number;
                if (AppHelpers.TryToInt(value.Substring(0, 1), out number))
                {
                    table.LayoutMode = number;
                    value = value.Substring(2);
                    if (AppHelpers.TryToInt(value, out number))
                    {
                        table.LayoutValue = number;
                    }
                    else
                    {
                        table.LayoutMode = -1;
                    }
                }
            }
        }
    }

    private static void ParseHeader(Dictionary<string, FavoriteTable> tables, bool isShared, string name, string value)
    {
        char[] separator = new char[]
        {
            ','
        };
        // A name already loaded keeps its first header; later headers for it are ignored.
        if (!tables.ContainsKey(name))
        {
            // Splitting into at most three parts keeps commas inside the query text. Example:
            // "True,14,SELECT a,b" gives IsQuery from "True", TableKind 14 and QueryText "SELECT
            // a,b".
            string[] array = value.Split(separator, 3, StringSplitOptions.None);
            if (array.Length >= 3)
            {
                FavoriteTable table = new FavoriteTable
                {
                    IsShared = isShared,
                    Name = name.Trim(),
                    IsQuery = AppHelpers.ToBoolOrFalse(array[0]),
                    TableKind = AppHelpers.ToIntOrZero(array[1]),
                    QueryText = array[2]
                };
                tables.Add(table.Name, table);
            }
        }
    }

    private static void ParseColumns(Dictionary<string, FavoriteTable> tables, string name, string value)
    {
        char[] separator = new char[]
        {
            ','
        };
        if (tables.ContainsKey(name))
        {
            FavoriteTable table;
            tables.TryGetValue(name, out table);
            // Each name is stored with its position within this line alone. A name already present
            // keeps its first position.
            string[] array = value.Split(separator, StringSplitOptions.None);
            for (int i = 0; i < array.Length; i++)
            {
                if (!table.ColumnOrder.ContainsKey(array[i]))
                {
                    table.ColumnOrder.Add(array[i], i);
                }
            }
        }
    }

    internal void CaptureColumns(ScrollableDataGridView grid)
    {
        // Visible columns are ordered by DisplayIndex. ColumnOrder is rebuilt mapping each name to
        // its display index, and hidden columns are left out.
        System.Collections.Generic.SortedList<int, string> sortedList = new System.Collections.Generic.SortedList<int, string>();
        this.ColumnOrder.Clear();
        for (int i = 0; i < grid.ColumnCount; i++)
        {
            if (grid.Columns[i].Visible)
            {
                string name = grid.Columns[i].Name;
                sortedList.Add(grid.Columns[i].DisplayIndex, name);
            }
        }
        foreach (System.Collections.Generic.KeyValuePair<int, string> keyValuePair in sortedList)
        {
            this.ColumnOrder.Add(keyValuePair.Value, keyValuePair.Key);
        }
    }

    public bool NeedsColumnFilter(DataGridView dataGridView)
    {
        bool result;
        // A saved filter always needs filtering. Otherwise filtering is needed when fewer columns
        // are visible than MinVisibleColumns. Example: a minimum of 5 with 3 visible columns
        // returns true.
        if (!string.IsNullOrEmpty(this.FilterText))
        {
            result = true;
        }
        else
        {
            int visibleCount = 0;
            for (int i = 0; i < dataGridView.Columns.Count; i++)
            {
                if (dataGridView.Columns[i].Visible)
                {
                    visibleCount++;
                }
            }
            result = (visibleCount < this.MinVisibleColumns);
        }
        return result;
    }

    public string FilterText;

    public string SortText;

    /// <summary>
    /// Maps a column name (case-insensitive) to its position.
    /// </summary>
    public Dictionary<string, int> ColumnOrder;

    public bool IsQuery;

    public string QueryText;

    public int TableKind;

    public int MinVisibleColumns;

    /// <summary>
    /// -1 for none, otherwise a mode chosen by SetLayoutState or read back by ParseLayout.
    /// LayoutValue is paired with it.
    /// </summary>
    public int LayoutMode;

    public int LayoutValue;
}
