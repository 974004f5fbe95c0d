/*
 * Stores tab-separated lookup tables as text files under the application data folder, and applies
 * batch renames of project objects. LookupTables reads a file into a DataTable, taking the first
 * non-blank line as the column names, and writes tables back in the same layout. ProjectObjectList
 * holds one list-view row per object of a layer, with the old ID first and the new values in later
 * columns; CommitChanges writes those values into both the map shapes and the project objects,
 * then re-keys the project list. RowData turns a fixed set of strings into such a row.
 * LayerIdAssigner builds storage curves from polygons over a raster by running CollectBuilders,
 * LoadCells and SaveCurves in that order, and can find or create a node shape for a builder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using PCSWMM;
using TatukGIS.NDK;


/// <summary>
/// Static helpers for reading, writing, listing and deleting lookup-table text files, plus two
/// small string parsers. Errors are shown in a dialog and are not rethrown.
/// </summary>
public class LookupTables
{
	private const string TableExtension = ".txt";

	private const string FolderName = "Lookup Tables";

	public const string PathSeparator = "\\";

	private static char[] Separators = new char[] { '\t' };

	/// <summary>
	/// Returns full paths of the .txt files in the tables folder. Returns null, not an empty array,
	/// when the folder does not exist or when an error was shown.
	/// </summary>
	public static string[] GetTableFiles()
	{
		string[] result = null;
		try
		{
			string folder = GetTablesFolder();
			if (Directory.Exists(folder))
			{
				result = Directory.GetFiles(folder, "*.txt");
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}

		return result;
	}

	/// <summary>
	/// Turns the file paths into bare table names, for example "...\Lookup Tables\Pumps.txt"
	/// becomes "Pumps". A null result from GetTableFiles gives an empty array, so callers never
	/// receive null.
	/// </summary>
	public static string[] GetTableNames()
	{
		List<string> list2 = new List<string>();

		string[] tableFiles = GetTableFiles();

		if (tableFiles != null)
		{
			for (int i = 0; i < tableFiles.Length; i++)
			{
				list2.Add(Path.GetFileNameWithoutExtension(tableFiles[i]));
			}
		}

		return list2.ToArray();
	}

	/// <summary>
	/// The folder path is built by plain concatenation, so it is only correct when
	/// GetAppDataDirectory ends with a separator. EnsureDirectory is called on every lookup, before
	/// any file access.
	/// </summary>
	private static string GetTablesFolder()
	{
		string text = AppHelpers.GetAppDataDirectory() + "Lookup Tables\\";

		ProjectFile.EnsureDirectory(text, false);

		return text;
	}

	/// <summary>
	/// The name is joined to the folder and extension as given, with no check for path characters.
	/// The same path is used to load, save and delete, so all three act on one file per name.
	/// </summary>
	internal static string GetTableFilePath(string tableName)
	{
		return GetTablesFolder() + tableName + ".txt";
	}

	/// <summary>
	/// Returns null when the file is missing, when it holds only blank lines, or when any step
	/// throws. The first non-empty line becomes the header and each later non-empty line a row. An
	/// exception in any row discards the whole table, including a cell that cannot be converted to
	/// double or a duplicate column name.
	/// </summary>
	public static System.Data.DataTable LoadTable(string tableName)
	{
		System.Data.DataTable result = null;

		try
		{
			string filename = GetTableFilePath(tableName);

			if (File.Exists(filename))
			{
				// The reader is disposed in the finally block, so the file is released even when a
				// row throws.
				StreamReader streamReader = new StreamReader(filename);
				try
				{
					while (!streamReader.EndOfStream)
					{
						string line = streamReader.ReadLine();

						if (!string.IsNullOrEmpty(line))
						{
							if (result == null)
							{
								result = CreateTable(line);
							}
							else
							{
								AddRow(result, line);
							}
						}
					}

				}
				finally
				{
					if (streamReader != null)
					{
						((IDisposable)streamReader).Dispose();
					}
				}
			}
		}
		catch (Exception e)
		{
			result = null;

			AppHelpers.ShowErrorDialog(e, null);
		}

		return result;
	}

	/// <summary>
	/// Columns are split on tabs with empty entries dropped, and names are trimmed. Column 0 is
	/// typed as string and every later column as double. For example, the header
	/// "Name\tDepth\tArea" gives a string Name column and two double columns.
	/// </summary>
	private static System.Data.DataTable CreateTable(string headerLine)
	{
		string[] headers = headerLine.Split(Separators, StringSplitOptions.RemoveEmptyEntries);

		System.Data.DataTable dataTable = new System.Data.DataTable();

		for (int i = 0; i < headers.Length; i++)
		{
			string empty = headers[i].Trim();
			DataColumn dataColumn = new DataColumn(empty);

			dataColumn.Caption = empty;
			if (i == 0)
			{
				dataColumn.DataType = typeof(string);
			}
			else
			{
				dataColumn.DataType = typeof(double);
			}

			dataTable.Columns.Add(dataColumn);
		}

		return dataTable;
	}

	/// <summary>
	/// Rows whose cell count differs from the column count are skipped without notice. Because
	/// empty entries are dropped, "A\t\t2" splits into two cells and fits only a two-column table.
	/// The string cells are passed as an object array, and the DataTable converts each one to its
	/// column type.
	/// </summary>
	private static void AddRow(System.Data.DataTable table, string line)
	{
		string[] cells = line.Split(Separators, StringSplitOptions.RemoveEmptyEntries);

		if (cells.Length == table.Columns.Count)
		{
			DataRowCollection rows = table.Rows;

			object[] values = cells;

			rows.Add(values);
		}
	}

	/// <summary>
	/// Deletes the named file if it exists; an absent file is not an error. Failures are shown in a
	/// dialog.
	/// </summary>
	public static void DeleteTable(string tableName)
	{
		try
		{
			string text = GetTableFilePath(tableName);

			if (File.Exists(text))
			{
				File.Delete(text);
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Writes nothing, and leaves any existing file as it is, when the name is empty, the table is
	/// null, the table has no rows, or it has fewer than two columns. Otherwise the file is
	/// overwritten: first the header line, then one tab-joined line per row.
	/// </summary>
	public static void SaveTable(string tableName, System.Data.DataTable table)
	{
		try
		{
			if (string.IsNullOrEmpty(tableName))
			{
				return;
			}

			if (table == null || table.Rows.Count == 0 || table.Columns.Count < 2)
			{
				return;
			}

			string fileName = GetTableFilePath(tableName);
			using (StreamWriter streamWriter = new StreamWriter(fileName))
			{
				streamWriter.WriteLine(FormatHeader(table));
				for (int i = 0; i < table.Rows.Count; i++)
				{
					streamWriter.WriteLine(FormatRow(table, i));
				}
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Joins column captions with tabs. LoadTable sets each caption to the column name, so a loaded
	/// table saves back with the same header. With no columns the result stays null.
	/// </summary>
	private static string FormatHeader(System.Data.DataTable table)
	{
		string result = null;

		for (int i = 0; i < table.Columns.Count; i++)
		{
			if (i == 0)
			{
				result = ToText(table.Columns[i].Caption);
			}
			else
			{
				result = result + "\t" + ToText(table.Columns[i].Caption);
			}
		}

		return result;
	}

	/// <summary>
	/// Turns null into an empty string so that concatenation never prints a null; any other value
	/// uses its own ToString.
	/// </summary>
	private static string ToText(object value)
	{
		if (value == null)
		{
			return string.Empty;
		}

		return value.ToString();
	}

	/// <summary>
	/// Builds one tab-joined line from the cells of the row at rowIndex, in column order. This
	/// matches the cell order that AddRow expects on reload.
	/// </summary>
	private static string FormatRow(System.Data.DataTable table, int rowIndex)
	{
		string result = null;

		for (int i = 0; i < table.Columns.Count; i++)
		{
			if (i == 0)
			{
				result = ToText(table.Rows[rowIndex][i]);
			}
			else
			{
				result = result + "\t" + ToText(table.Rows[rowIndex][i]);
			}
		}

		return result;
	}

	/// <summary>
	/// Returns the text before the first space, trimmed; for example "Orifice 12" gives "Orifice".
	/// Text with no space, or with a space at index 0, is returned unchanged, and null stays null.
	/// </summary>
	public static string GetFirstWord(string text)
	{
		string result = text;

		if (result != null)
		{
			int spaceIndex = result.IndexOf(' ');

			if (spaceIndex > 0)
			{
				result = result.Substring(0, spaceIndex).Trim();
			}
		}

		return result;
	}

	/// <summary>
	/// Takes the text after the first space, then keeps what lies between the first "(" and the
	/// following ")". For example, "Curve (Pond1)" gives "(Pond1)", then "Pond1)", then "Pond1".
	/// Without a space after index 0 the result is empty; with no parentheses the trimmed remainder
	/// is returned.
	/// </summary>
	public static string GetParenthesizedArgument(string value)
	{
		string text = string.Empty;

		if (value != null)
		{
			int spaceIndex = value.IndexOf(' ');

			if (spaceIndex > 0)
			{
				text = value.Substring(spaceIndex).Trim();
				spaceIndex = text.IndexOf('(');

				if (spaceIndex >= 0)
				{
					text = text.Substring(spaceIndex + 1);
				}

				spaceIndex = text.IndexOf(')');

				if (spaceIndex > 0)
				{
					text = text.Substring(0, spaceIndex);
				}
			}
		}

		return text;
	}
}



/// <summary>
/// Rename list for one map layer, kept in the inherited list view. Rows are filled through AddItem
/// or UpdateLinkItem, node renames are propagated by the label methods, and CommitChanges writes
/// the edited columns back to the project.
/// </summary>
internal class ProjectObjectList : LinkGridBuilder
{
	/// <summary>
	/// Column layout of each row: 0 is the old ID and 1 the new ID. For links, 2 and 3 are the old
	/// and new inlet and 4 and 5 the old and new outlet. For subcatchments, 3 is the outlet and 5
	/// the groundwater node. For nodes, 3 is the link column.
	/// </summary>
	private const int OldIdColumn = 0;

	private const int NewIdColumn = 1;

	private const int NewInletColumn = 3;

	private const int NewOutletColumn = 5;

	private const int SubcatchOutletColumn = 3;

	private const int GroundwaterNodeColumn = 5;

	private const int NodeLinkColumn = 3;

    private string prefix;

    private string suffix;

    /// <summary>
    /// Text that BuildIdWithAffixes puts before each derived ID; null or empty adds nothing.
    /// </summary>
    public string Prefix
    {
        get
        {
            return this.prefix;
        }
        internal set
        {
            this.prefix = value;
        }
    }

    /// <summary>
    /// Text that BuildIdWithAffixes appends after each derived ID; null or empty adds nothing.
    /// </summary>
    public string Suffix
    {
        get
        {
            return this.suffix;
        }
        internal set
        {
            this.suffix = value;
        }
    }

    public int ColumnCount
    {
        get
        {
            return ((ListView)this.shapeListView).Columns.Count;
        }
    }

    /// <summary>
    /// The second base argument is passed as null; the list is bound to its layer by name only.
    /// </summary>
    public ProjectObjectList(string layerName) : base(layerName, null)
    {
    }

    /// <summary>
    /// Appends one summary row to the grid. Cell 0 holds the layer title, using the saved ARM name
    /// for the "ARM Subcatchments" layer. Cells 1 and 2 hold the prefix and suffix, and cell 4
    /// holds this list itself so the row can be mapped back to it; cell 3 is left as it is.
    /// </summary>
    internal void AddToGrid(ScrollableDataGridView grid)
    {
        grid.Rows.Add();

        int rowIndex = grid.Rows.Count - 1;

        if (this.GetLayerName() == "ARM Subcatchments")
        {
            grid.Rows[rowIndex].Cells[0].Value = ArmLayerController.savedLayerName;
        }
        else
        {
            grid.Rows[rowIndex].Cells[0].Value = this.mainForm.GetShortNameAt(this.GetLayerIndex());
        }

        grid.Rows[rowIndex].Cells[1].Value = this.Prefix;
        grid.Rows[rowIndex].Cells[2].Value = this.Suffix;
        grid.Rows[rowIndex].Cells[4].Value = this;
    }

    internal void AddItem(ListViewItem item)
    {
        ((ListView)this.shapeListView).Items.Add(item);
    }

    /// <summary>
    /// Finds the row whose old ID equals the link ID, or appends a new seven-column row built from
    /// the link's current values. After the search, num points at that row: when nothing matched,
    /// num equals the count before the append, which is the new row's index. Then only one end is
    /// renamed, with the inlet checked first, so a link whose two ends are both nodeId gets only
    /// its new inlet set.
    /// </summary>
    internal void UpdateLinkItem(PCSWMM.TLink link, string nodeId, string newNodeId, string lastValue)
    {
        int num = 0;

        ListViewItem listViewItem = null;

        while (num < ((ListView)this.shapeListView).Items.Count)
        {
            listViewItem = ((ListView)this.shapeListView).Items[num];

            if (listViewItem.SubItems[0].Text == link.ID)
            {
                break;
            }

            num++;
        }

        if (num >= ((ListView)this.shapeListView).Items.Count)
        {
            listViewItem = new ListViewItem(link.ID);
            listViewItem.SubItems.Add(link.ID);
            listViewItem.SubItems.Add(link.Node1);
            listViewItem.SubItems.Add(link.Node1);
            listViewItem.SubItems.Add(link.Node2);
            listViewItem.SubItems.Add(link.Node2);
            listViewItem.SubItems.Add(lastValue);

            ((ListView)this.shapeListView).Items.Add(listViewItem);
        }

        if (link.Node1 == nodeId)
        {
            ((ListView)this.shapeListView).Items[num].SubItems[3].Text = newNodeId;

            return;
        }

        if (link.Node2 == nodeId)
        {
            ((ListView)this.shapeListView).Items[num].SubItems[5].Text = newNodeId;
        }
    }

    /// <summary>
    /// For every row whose old outlet (column 4) is a key in renamedNodes, writes the mapped new
    /// name into the new-outlet column 5. Rows with empty or unmapped outlets keep their value.
    /// Nothing is done under the EPANET engine.
    /// </summary>
    internal void ApplyOutletLabels(Dictionary<string, string> renamedNodes)
    {
        if (base.mainForm.IsEpanetEngine())
        {
            return;
        }

        int num = 4;

        for (int i = 0; i < ((ListView)this.shapeListView).Items.Count; i++)
        {
            string text = ((ListView)this.shapeListView).Items[i].SubItems[num].Text;

            if (!string.IsNullOrEmpty(text) && renamedNodes.ContainsKey(text))
            {
                renamedNodes.TryGetValue(text, out text);
                ((ListView)this.shapeListView).Items[i].SubItems[5].Text = text;
            }
        }
    }

    /// <summary>
    /// Same as ApplyOutletLabels but for inlets: reads old inlet column 2 and writes new inlet
    /// column 3.
    /// </summary>
    internal void ApplyInletLabels(Dictionary<string, string> renamedNodes)
    {
        if (base.mainForm.IsEpanetEngine())
        {
            return;
        }

        int num = 2;

        for (int i = 0; i < ((ListView)this.shapeListView).Items.Count; i++)
        {
            string text = ((ListView)this.shapeListView).Items[i].SubItems[num].Text;

            if (!string.IsNullOrEmpty(text) && renamedNodes.ContainsKey(text))
            {
                renamedNodes.TryGetValue(text, out text);
                ((ListView)this.shapeListView).Items[i].SubItems[3].Text = text;
            }
        }
    }

    /// <summary>
    /// Picks one rename routine by layer. Under SWMM, layer index 0 is treated as subcatchments.
    /// Otherwise a layer for which IsLayerTypeEnabled is true goes to node renaming, and failing
    /// that a layer for which IsLayerTypeExtended is true goes to link renaming. Any other layer is
    /// left unchanged without a message.
    /// </summary>
    internal void CommitChanges(StringBuilder messages)
    {
        if (this.mainForm.IsSwmmEngine() && this.GetLayerIndex() == 0)
        {
            this.RenameSubcatchments(messages);
            return;
        }

        if (this.mainForm.IsLayerTypeEnabled(this.GetLayerIndex()))
        {
            this.RenameNodes(messages);
            return;
        }

        if (this.mainForm.IsLayerTypeExtended(this.GetLayerIndex()))
        {
            this.RenameLinks(messages);
        }
    }

    /// <summary>
    /// For each row, looks up the node by its old ID and renames both its shape's Name field and
    /// the node object. Rows whose node or shape is not found add message "2874" with the layer
    /// title and ID. Renamed nodes are collected under their old IDs and re-keyed in the project
    /// list at the end.
    /// </summary>
    private void RenameNodes(StringBuilder messages)
    {
        TatukGIS.NDK.TGIS_Shape shape = null;

        TBaseProject project = this.mainForm.GetActiveProject();

        Dictionary<string, TObject> dictionary = new Dictionary<string, TObject>(StringComparer.InvariantCultureIgnoreCase);

        string text = this.mainForm.GetShortNameAt(this.GetLayerIndex());

        int layerType = this.mainForm.AdjustTypeIndex(this.GetLayerIndex());

        for (int i = 0; i < ((ListView)this.shapeListView).Items.Count; i++)
        {
            string itemId = ((ListView)this.shapeListView).Items[i].SubItems[0].Text;

            PCSWMM.TBaseNode node = project.LookupNode(layerType, itemId);

            // Assigns shape from the node while testing it, so shape is null whenever node is
            // null.
            if ((shape = ((node != null) ? node.GetShape() : null)) != null && node != null)
            {
                string key = itemId;

                // Field writes go to the editable copy returned by MakeEditable, which is kept in
                // shape for the later SetField calls.
                shape = shape.MakeEditable();

                itemId = ((ListView)this.shapeListView).Items[i].SubItems[1].Text;

                shape.SetField("Name", itemId);

                node.ID = itemId;

                // Under SWMM, layer index 3 also carries a link value: column 3 is written to the
                // shape's "Link" field and to slot 12 of the node's data.
                if (this.mainForm.IsSwmmEngine() && this.GetLayerIndex() == 3)
                {
                    itemId = ((ListView)this.shapeListView).Items[i].SubItems[3].Text;

                    shape.SetField("Link", itemId);

                    node.Data[12] = itemId;
                }

                // The check compares the new ID with the new IDs already collected, ignoring case.
                // A later row whose new name repeats one is reported and left out of the list
                // update. Its shape and object are still renamed.
                if (dictionary.Values.Any(v => string.Equals(v.ID, node.ID, StringComparison.InvariantCultureIgnoreCase)))
                {
                    messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6849"), text, node.ID));
                }
                else
                {
                    dictionary.Add(key, node);
                }
            }
            else
            {
                messages.AppendLine(string.Format(Localizer2.GetLocalizedString("2874"), text, itemId));
            }
        }

        this.UpdateProjectLists(dictionary);
    }

    /// <summary>
    /// Renames links like RenameNodes does, and also writes the new inlet and outlet from columns 3
    /// and 5 to the InletNode and OutletNode fields and to Node1 and Node2. The shape comes from
    /// method_62 by layer index and old ID, and the link from the project list by type index. Both
    /// must be found, or the row is reported with "2874".
    /// </summary>
    private void RenameLinks(StringBuilder messages)
    {
        TatukGIS.NDK.TGIS_Shape shape = null;

        PCSWMM.TLink link = null;

        TBaseProject project = this.mainForm.GetActiveProject();

        string text;

        string layerTitle;

        int typeIndex;

        Dictionary<string, TObject> dictionary = new Dictionary<string, TObject>(StringComparer.InvariantCultureIgnoreCase);

        layerTitle = this.mainForm.GetShortNameAt(this.GetLayerIndex());

        typeIndex = this.mainForm.AdjustTypeIndex(this.GetLayerIndex());

        for (int i = 0; i < ((ListView)this.shapeListView).Items.Count; i++)
        {
            text = ((ListView)this.shapeListView).Items[i].SubItems[0].Text;

            shape = base.mainForm.gclass27_0.method_62(this.GetLayerIndex(), text);

            link = project.FindLinkInList(typeIndex, text);

            if (shape != null && link != null)
            {
                // Keeps the old ID as the dictionary key, because text is reused for the new name
                // and node values below.
                string text2 = text;

                shape = shape.MakeEditable();

                text = ((ListView)this.shapeListView).Items[i].SubItems[1].Text;

                shape.SetField("Name", text);

                link.ID = text;

                text = ((ListView)this.shapeListView).Items[i].SubItems[3].Text;

                shape.SetField("InletNode", text);

                link.Node1 = text;

                text = ((ListView)this.shapeListView).Items[i].SubItems[5].Text;

                shape.SetField("OutletNode", text);

                link.Node2 = text;

                // Reported duplicates are still renamed on the shape and link, but are left out of
                // the project list re-keying.
                if (dictionary.Values.Any(v => string.Equals(v.ID, link.ID, StringComparison.InvariantCultureIgnoreCase)))
                {
                    messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6849"), layerTitle, link.ID));
                }
                else
                {
                    dictionary.Add(text2, link);
                }
            }
            else
            {
                messages.AppendLine(string.Format(Localizer2.GetLocalizedString("2874"), layerTitle, text));
            }
        }

        this.UpdateProjectLists(dictionary);
    }

    /// <summary>
    /// Renames subcatchments: the new ID goes to Name and ID, and the column 3 outlet goes to the
    /// "Outlet" field and Data[6]. The groundwater column 5 is written only when the subcatchment
    /// has groundwater, into the field whose short name is at index 36 of the subcatchment field
    /// list and into GWData[1]. Duplicate handling and messages match RenameNodes.
    /// </summary>
    private void RenameSubcatchments(StringBuilder messages)
    {
        TatukGIS.NDK.TGIS_Shape shape = null;

        PCSWMM.TSubcatch subcatch = null;

        // Resolved once before the loop, because the field name is the same for every row.
        string groundwaterField = FieldCatalog.GetSubcatchmentFields()[36].ShortName;

        string layerTitle;

        Dictionary<string, TObject> dictionary = new Dictionary<string, TObject>(StringComparer.InvariantCultureIgnoreCase);

        string text;

        layerTitle = this.mainForm.GetShortNameAt(this.GetLayerIndex());

        for (int i = 0; i < ((ListView)this.shapeListView).Items.Count; i++)
        {
            text = ((ListView)this.shapeListView).Items[i].SubItems[0].Text;

            shape = this.mainForm.gclass27_0.method_55(text);

            subcatch = this.mainForm.GetProject().LookupSubcatch(text);

            if (shape != null && subcatch != null)
            {
                string text2 = text;

                shape = shape.MakeEditable();

                text = ((ListView)this.shapeListView).Items[i].SubItems[1].Text;

                shape.SetField("Name", text);

                subcatch.ID = text;

                text = ((ListView)this.shapeListView).Items[i].SubItems[3].Text;

                shape.SetField("Outlet", text);

                subcatch.Data[6] = text;

                if (subcatch.HasGroundWater)
                {
                    text = ((ListView)this.shapeListView).Items[i].SubItems[5].Text;

                    shape.SetField(groundwaterField, text);

                    subcatch.GWData[1] = text;
                }

                if (dictionary.Values.Any(v => string.Equals(v.ID, subcatch.ID, StringComparison.InvariantCultureIgnoreCase)))
                {
                    messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6849"), layerTitle, subcatch.ID));
                }
                else
                {
                    dictionary.Add(text2, subcatch);
                }
            }
            else
            {
                messages.AppendLine(string.Format(Localizer2.GetLocalizedString("2874"), layerTitle, text));
            }
        }

        this.UpdateProjectLists(dictionary);
    }

    /// <summary>
    /// Keys of renamedObjects are old IDs, and each value's ID is already the new one. The project
    /// list for the layer's adjusted type index is therefore re-keyed from old to new.
    /// </summary>
    private void UpdateProjectLists(Dictionary<string, TObject> renamedObjects)
    {
        TBaseProject project = this.mainForm.GetActiveProject();

        int typeIndex = this.mainForm.AdjustTypeIndex(this.GetLayerIndex());

        // All old entries are removed before any is added, so an object whose ID did not change,
        // or whose new ID was another object's old ID, is re-added instead of colliding.
        foreach (KeyValuePair<string, TObject> current in renamedObjects)
        {
            project.Lists[typeIndex].Remove(current.Key);
        }

        foreach (KeyValuePair<string, TObject> current in renamedObjects)
        {
            project.Lists[typeIndex].Add(current.Value.ID, current.Value);
        }
    }

    /// <summary>
    /// Applies the Name and Outlet columns to the shapes held by the runoff settings, looked up by
    /// old ID. Missing shapes add message "2874" under the saved ARM layer name. Unlike
    /// CommitChanges, only shapes change here and no project object is touched.
    /// </summary>
    internal void ApplyShapeEdits(StringBuilder messages)
    {
        TatukGIS.NDK.TGIS_Shape shape = null;

        string text;

        string layerTitle = ArmLayerController.savedLayerName;

        List<PCSWMM.LyrProp.TField> list = null;

        for (int i = 0; i < ((ListView)this.shapeListView).Items.Count; i++)
        {
            string itemId = ((ListView)this.shapeListView).Items[i].SubItems[0].Text;

            shape = base.mainForm.GetRunoffSettings().GetShape(itemId);

            if (shape == null)
            {
                messages.AppendLine(string.Format(Localizer2.GetLocalizedString("2874"), layerTitle, itemId));
            }
            else
            {
                shape = shape.MakeEditable();

                text = ((ListView)this.shapeListView).Items[i].SubItems[1].Text;

                shape.SetField("Name", text);

                text = ((ListView)this.shapeListView).Items[i].SubItems[3].Text;

                shape.SetField("Outlet", text);

                // The field list is resolved once, from the layer of the first shape found, and
                // reused for every later shape. This assumes all rows come from the same layer.
                if (list == null)
                {
                    list = LayerFieldConfig.GetFieldsByNames(shape.Layer, new string[]
                    {
                        "Name",

                        "Outlet"
                    });
                }

                ShapeExtensions.ApplyExpressionFields(shape, list);
            }
        }

        // Runs once after the loop, even when no shape was found.
        base.mainForm.GetRunoffSettings().LoadShapes();
    }

    /// <summary>
    /// Derives the ID from baseId and number, then wraps it in the optional prefix and suffix. For
    /// example, with prefix "N" and suffix "x" the result is "N" + DeriveName(baseId, number) +
    /// "x".
    /// </summary>
    internal string BuildIdWithAffixes(string baseId, int number)
    {
        string text = FormRenumber.DeriveName(baseId, number);

        if (!string.IsNullOrEmpty(this.Prefix))
        {
            text = this.Prefix + text;
        }

        if (!string.IsNullOrEmpty(this.Suffix))
        {
            text += this.Suffix;
        }

        return text;
    }
}


/// <summary>
/// Fixed-length string row. The indexer throws outside 0 to count - 1.
/// </summary>
internal class RowData
{
	private string[] values;

	internal bool isDirty;

	internal string this[int index]
	{
		get
		{
			return values[index];
		}
		set
		{
			values[index] = value;
		}
	}

	internal RowData(int count)
	{
		values = new string[count];
	}

	/// <summary>
	/// values[0] becomes the item text and the rest become subitems in order, so the item follows
	/// the same column layout as the values. A RowData built with count 0 throws here.
	/// </summary>
	internal ListViewItem ToListViewItem()
	{
		ListViewItem listViewItem = new ListViewItem(values[0]);

		for (int i = 1; i < values.Length; i++)
		{
			listViewItem.SubItems.Add(values[i]);
		}

		return listViewItem;
	}
}



/// <summary>
/// Builds a storage curve for each polygon in sourceLayer from a raster chosen by layerName, then
/// ties each curve to a node on the node layer. Renumber drives the whole run, and its log collects
/// per-shape messages that are written out at the end.
/// </summary>
internal class LayerIdAssigner
{
    private FormMain mainForm;

    internal const int InitialValue = 0;

    internal string layerName;

    internal string prefixText;

    internal int idDigits;

    internal bool useAlternateOrder;

    internal bool createMissingShapes;

    private TatukGIS.NDK.TGIS_LayerVector sourceLayer;

    private TatukGIS.NDK.TGIS_LayerVector nodeLayer;

    internal int shapeCount;

    internal double scaleX = 1.0;

    internal bool snapToGrid = true;

    internal double scaleY = 1.0;

    internal bool autoRenumber = true;

    internal double lengthFactor;

    internal FloatGrid layerSettings;

    private StringBuilder log;

    private List<StorageCurveBuilder> builders;

    private bool shapesCreated = false;

    private double searchDistance;

    private double maxDistance;

    internal double SearchDistance
    {
        get
        {
            return this.searchDistance;
        }
        private set
        {
            this.searchDistance = value;
        }
    }

    internal double MaxDistance
    {
        get
        {
            return this.maxDistance;
        }
        private set
        {
            this.maxDistance = value;
        }
    }

    private string coordinateSystemCode;

    internal string CoordinateSystemCode
    {
        get
        {
            return this.coordinateSystemCode;
        }
        private set
        {
            this.coordinateSystemCode = value;
        }
    }

    /// <summary>
    /// Accepts only a non-null polygon layer, and only when AddMissingFieldsWithPrompt reports
    /// success for the storage field definitions. On refusal the previous source layer is kept and
    /// false is returned.
    /// </summary>
    internal bool TrySetSourceLayer(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        if (layer != null && layer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon && VectorLayerExtensions.AddMissingFieldsWithPrompt(layer, StorageGenerator.GetFieldDefinitions()))
        {
            this.sourceLayer = layer;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the whole build. It saves the viewer's coordinate system and visible extent, resolves
    /// the raster and node layer, and checks their coordinate systems. It then collects builders,
    /// loads raster cells and saves curves, in that order, because each step needs the previous
    /// one. Exceptions are logged rather than thrown. The finally block restores the view only when
    /// the coordinate-system check set flag, and writes any log text, including after an early
    /// return.
    /// </summary>
    internal void Renumber(double distance)
    {
        TatukGIS.NDK.TGIS_CSCoordinateSystem coordinateSystem = null;

        bool flag = false;

        this.mainForm = AppContext.MainForm;

        coordinateSystem = this.mainForm.tgis_ViewerWnd_0.CS;

        TatukGIS.NDK.TGIS_Extent visibleExtent = this.mainForm.tgis_ViewerWnd_0.VisibleExtent;

        this.SearchDistance = distance;

        // Created before the try, so the finally block can always read its length.
        this.log = new StringBuilder();

        try
        {
            this.shapesCreated = false;

            TatukGIS.NDK.TGIS_LayerPixel pixelLayer;

            if (!this.mainForm.GetTransectManager().method_46(this.layerName, out pixelLayer))
            {
                return;
            }

            this.nodeLayer = (TatukGIS.NDK.TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[4]);

            if (!this.mainForm.CheckLayerCoordinateSystems(this.nodeLayer, new List<TatukGIS.NDK.TGIS_Layer>
            {
                pixelLayer
            }
            , out flag))
            {
                return;
            }

            // The curve count is captured before any curve is saved, and a count of 0 triggers the
            // gallery refreshes after the run.
            int selectionMode = this.mainForm.GetProject().GetCurveCount();

            this.layerSettings = new FloatGrid(pixelLayer);

            // MaxDistance holds the raster's cell area as returned by FloatGrid.CellArea.
            this.MaxDistance = this.layerSettings.CellArea();

            this.CoordinateSystemCode = this.mainForm.GetUnitsForCs(((TatukGIS.NDK.TGIS_Layer)pixelLayer).CS);

            this.CollectBuilders();

            this.LoadCells();

            this.SaveCurves();

            // Extent recalculation and a viewer refresh are needed only when AssignNewId added
            // shapes to the node layer.
            if (this.shapesCreated)
            {
                ((TatukGIS.NDK.TGIS_Layer)this.nodeLayer).RecalcExtent();

                this.mainForm.RefreshViewer();
            }

            if (selectionMode == 0)
            {
                this.mainForm.ProjectCtrl.RefreshGallery();

                this.mainForm.GIStable.RefreshGallery(this.mainForm.GIStable.IsFiltered());
            }

            this.mainForm.RefreshAttributesAsync();

            this.mainForm.RefreshStatusSafe(true);
        }
        catch (Exception e)
        {
            this.LogMessage(AppHelpers.GetExceptionDetails(e));
        }
        finally
        {
            if (flag)
            {
                this.mainForm.SetCoordinateSystem(coordinateSystem);

                this.mainForm.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
            }

            if (this.log.Length > 0)
            {
                this.mainForm.WriteLogMessage(this.log.ToString(), AppConstants.ApplicationTitle);
            }
        }
    }

    /// <summary>
    /// More than 8 builders uses the parallel path with a progress display. With 8 or fewer, each
    /// builder's LoadCells runs in turn on the calling thread.
    /// </summary>
    private void LoadCells()
    {
        if (this.builders.Count > 8)
        {
            this.LoadCellsParallel();

            return;
        }

        foreach (StorageCurveBuilder current in this.builders)
        {
            current.LoadCells();
        }
    }

    /// <summary>
    /// Runs the builders' LoadPolygonCells through Parallel.For on a background task, using up to
    /// one worker per processor. Each finished polygon increments num under a lock on progress. The
    /// calling thread polls every 200 ms and passes num to SetRange only when it has grown; i holds
    /// the last value shown.
    /// </summary>
    private void LoadCellsParallel()
    {
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("10098") + "...", this.builders.Count, true);

        int num = 0;

        int i = 0;

        System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Factory.StartNew(delegate
        {
            System.Threading.Tasks.Parallel.For(0, this.builders.Count, new System.Threading.Tasks.ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            }
            , delegate (int index)
            {
                this.builders[index].LoadPolygonCells(delegate
                {
                    lock (progress)
                    {
                        num++;
                    }
                }
                );
            }
            );
        }
        );

        while (true)
        {
            if (num > i)
            {
                this.mainForm.SetRange(num, 1);

                i = num;
            }

            // The loop stops on success or on a fault. A fault inside Parallel.For is rethrown
            // after the progress display is finished.
            if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion || task.Status == System.Threading.Tasks.TaskStatus.Faulted)
            {
                break;
            }

            System.Threading.Thread.Sleep(200);
        }

        // The progress display is finished before Wait, so it closes even when the task faulted.
        // The exception from Wait then reaches Renumber's catch.
        progress.Finish();

        task.Wait();
    }

    internal void LogMessage(string message)
    {
        this.log.AppendLine(message);
    }

    /// <summary>
    /// Builds one StorageCurveBuilder per selected shape, or per shape in the layer when
    /// useAlternateOrder is false. Blank names get a generated name, and spaces and semicolons
    /// become underscores, so "Pond A;1" becomes "Pond_A_1". Keys are then compared ignoring case:
    /// the first shape with a key is kept, and later ones are logged with message "1953" and their
    /// shape ID, then dropped.
    /// </summary>
    private void CollectBuilders()
    {
        List<long> ids;

        if (this.useAlternateOrder)
        {
            ids = AppHelpers.GetSelectedShapeIds(this.sourceLayer);
        }
        else
        {
            ids = AppHelpers.GetAllShapeIds(this.sourceLayer);
        }

        this.builders = new List<StorageCurveBuilder>();

        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // Counts of the existing Name values serve as the set of used names, so generated names
        // avoid names already in the layer.
        Dictionary<string, int> dictionary2 = VectorLayerExtensions.BuildValueCounts(this.sourceLayer, "Name");

        for (int i = 0; i < ids.Count; i++)
        {
            StorageCurveBuilder builder = new StorageCurveBuilder(this.sourceLayer.GetShape(ids[i]).MakeEditable(), this);

            string value;

            if (string.IsNullOrEmpty(value = builder.ShapeKey))
            {
                value = this.GenerateUniqueName(dictionary2);

                builder.SetName(value);
            }

            if (value.IndexOf(' ') >= 0)
            {
                value = value.Replace(' ', '_');

                builder.SetName(value);
            }

            if (value.IndexOf(';') >= 0)
            {
                value = value.Replace(';', '_');

                builder.SetName(value);
            }

            if (dictionary.ContainsKey(builder.ShapeKey))
            {
                this.LogMessage(string.Format(Localizer2.GetLocalizedString("1953"), builder.ShapeKey, ids[i]));
            }
            else
            {
                dictionary.Add(builder.ShapeKey, i);

                this.builders.Add(builder);
            }
        }
    }

    /// <summary>
    /// Restarts the ID sequence at 1 on every call, then draws IDs until one is not in usedNames.
    /// The chosen ID is added to usedNames, so the next call in the same run skips it.
    /// </summary>
    private string GenerateUniqueName(Dictionary<string, int> usedNames)
    {
        this.mainForm.GetProject().IDPrefix[7].NextID = 1;

        string text = this.mainForm.GetProject().IDPrefix[7].GetNextId(1);

        while (usedNames.ContainsKey(text))
        {
            text = this.mainForm.GetProject().IDPrefix[7].GetNextId(1);
        }

        usedNames.Add(text, 0);

        return text;
    }

    /// <summary>
    /// Buffers the shape by one raster cell width and subtracts the shape, leaving a ring around
    /// it. It then returns the smallest and largest raster values sampled inside that ring. An
    /// empty sample list or any error returns false, with both outputs left at 0.
    /// </summary>
    internal bool TryGetDistanceRange(TatukGIS.NDK.TGIS_Shape shape, out double maxValue, out double minValue)
    {
        double num = 0.0;

        float num2 = 0f;

        minValue = num;

        maxValue = (double)num2;

        try
        {
            List<SamplePoint> list = InverseDistanceSampler.CollectPointsInside(AppHelpers.SharedTopology().MakeBuffer(shape, this.layerSettings.CellWidth()).Difference(shape, true).AsPolygon(), this.layerSettings, true);

            maxValue = (minValue = (double)list[0].value);

            for (int i = 1; i < list.Count; i++)
            {
                if ((double)list[i].value < minValue)
                {
                    minValue = (double)list[i].value;
                }

                if ((double)list[i].value > maxValue)
                {
                    maxValue = (double)list[i].value;
                }
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Creates and saves each curve in builder order. The two flags are shared by reference across
    /// all builders, so a value set while saving one builder is seen by the next.
    /// </summary>
    private void SaveCurves()
    {
        bool firstFlag = false;

        bool secondFlag = false;

        for (int i = 0; i < this.builders.Count; i++)
        {
            this.builders[i].CreateCurve();

            this.builders[i].SaveCurve(ref firstFlag, ref secondFlag);
        }
    }

    /// <summary>
    /// Returns the name of the first node-layer shape related to the given shape under
    /// SearchScope.Value1. Returns null when there is none, or when the editable copy is null.
    /// </summary>
    internal string FindExistingId(TatukGIS.NDK.TGIS_Shape shape)
    {
        List<long> ids = VectorLayerExtensions.FindRelatedShapes(this.nodeLayer, shape, SearchScope.Value1, null);

        if (ids.Count == 0)
        {
            return null;
        }

        shape = this.nodeLayer.GetShape(ids[0]);

        shape = shape.MakeEditable();

        if (shape == null)
        {
            return null;
        }

        return ShapeExtensions.GetName(shape);
    }

    /// <summary>
    /// Reuses an existing node when one lies at the builder's lowest point: the first vertex must
    /// be less than 1.0 coordinate units away, and this is logged with "10099". Otherwise it
    /// creates a shape on the node layer, as the builder's polygon when createMissingShapes is set
    /// or as a point at the lowest point otherwise. The shape is turned into a node with method_10
    /// and type 7, storage fields are written, and shapesCreated is set so Renumber refreshes the
    /// view. Returns the node ID, or null when no node was made.
    /// </summary>
    internal string AssignNewId(StorageCurveBuilder builder)
    {
        bool alreadyExists;

        PCSWMM.TBaseNode node;

        TatukGIS.NDK.TGIS_Shape shape = this.mainForm.FindShapeAt(this.nodeLayer, builder.LowestPoint.location);

        if (shape != null && TatukGIS.NDK.TGIS_Utils.GisPoint2Point(shape.GetPoint(0, 0), builder.LowestPoint.location) < 1.0)
        {
            string text = (shape != null) ? ShapeExtensions.GetName(shape) : null;

            this.LogMessage(builder.ShapeKey + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("10099"), text));

            return text;
        }

        alreadyExists = false;

        if (this.createMissingShapes)
        {
            shape = this.nodeLayer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Polygon);

            builder.CopyGeometryTo(shape);
        }
        else
        {
            shape = AppHelpers.CreatePointShape(this.nodeLayer, builder.LowestPoint.location);
        }

        VectorLayerExtensions.GetOrCreateLayerWrapper(this.nodeLayer).RefreshShape(shape, null);

        // When the builder's key is already an ID on the map, the Name attribute is not set, and
        // the ID that method_10 assigns is logged against the key with "10100".
        if (this.mainForm.GetProject().IsIdOnMap(builder.ShapeKey))
        {
            alreadyExists = true;
        }
        else
        {
            this.mainForm.SetShapeAttribute(shape, "Name", builder.ShapeKey, false, null, false);
        }

        node = this.mainForm.gclass27_0.method_10(shape, 7, false, true);

        builder.WriteStorageFields(shape, (node != null) ? node.ID : null);

        this.shapesCreated = true;

        if (alreadyExists && node != null)
        {
            this.LogMessage(string.Format(Localizer2.GetLocalizedString("10100"), builder.ShapeKey, node.ID));
        }

        return (node != null) ? node.ID : null;
    }
}
