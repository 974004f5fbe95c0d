using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// The numeric property indexes of each object type, at the index of the object's Data (see the
/// FieldCatalog field lists). The order of each set is the order of the object's uncertainty slots
/// (UncertainData), so position i of a set is slot i.
/// The main form keeps an instance (FormMain.class344_0) for the attribute tables, whose coloured
/// cells are the uncertainty levels of the objects' values: colouring a cell sets the level, and
/// the colours are shown again from the levels when a table is loaded. A layer column that is no
/// catalogued value holds a user uncertainty under the column's name.
/// </summary>
internal class IndexSetHelper
{
	private readonly FormMain mainForm;

	private readonly CellColorPalette palette;

	internal IndexSetHelper(FormMain mainForm, CellColorPalette palette)
	{
		this.mainForm = mainForm;
		this.palette = palette;
	}

	/// <summary>Sets the uncertainty level of the selected cells of a map layer's table (level 0 clears it).</summary>
	internal void SetLayerLevels(int layerIndex, DataGridView grid, List<int> rows, List<int> columns, int level)
	{
		for (int i = 0; i < rows.Count; i++)
		{
			DataGridViewRow row = grid.Rows[rows[i]];
			TEntity entity = FindRowEntity(layerIndex, row);
			if (entity == null)
			{
				continue;
			}
			for (int j = 0; j < columns.Count; j++)
			{
				if (row.Cells[columns[j]].Selected)
				{
					SetLevel(entity, layerIndex, ColumnName(grid.Columns[columns[j]]), level);
				}
			}
		}
	}

	/// <summary>Colours the cells of a map layer's table by the uncertainty levels of their values.</summary>
	internal void ColorLayerCells(int layerIndex, DataGridView grid)
	{
		foreach (DataGridViewRow row in grid.Rows)
		{
			TEntity entity = FindRowEntity(layerIndex, row);
			if (entity == null)
			{
				continue;
			}
			foreach (DataGridViewColumn column in grid.Columns)
			{
				int level = GetLevel(entity, layerIndex, ColumnName(column));
				if (level > 0)
				{
					DataGridViewCellStyle style = grid.DefaultCellStyle.Clone();
					style.BackColor = palette.GetValueColor(level);
					style.Tag = level;
					style.Alignment = DataGridViewContentAlignment.MiddleRight;
					row.Cells[column.Index].Style = style;
				}
			}
		}
	}

	/// <summary>Sets the uncertainty level of the selected cells of a non-layer table (level 0 clears it).</summary>
	internal void SetTableLevels(int tableId, DataGridView grid, List<int> rows, List<int> columns, int level)
	{
		ApplyTableLevels(tableId, grid, rows, columns, null, level);
	}

	/// <summary>As SetTableLevels for the land use table (27), whose non-general tabs keep their values under the tab's name.</summary>
	internal void SetLandUseLevels(DataGridView grid, List<int> rows, List<int> columns, string tabName, int level)
	{
		ApplyTableLevels(27, grid, rows, columns, tabName, level);
	}

	private void ApplyTableLevels(int tableId, DataGridView grid, List<int> rows, List<int> columns, string tabName, int level)
	{
		for (int i = 0; i < rows.Count; i++)
		{
			DataGridViewRow row = grid.Rows[rows[i]];
			TEntity entity = FindTableEntity(tableId, row);
			if (entity == null)
			{
				continue;
			}
			for (int j = 0; j < columns.Count; j++)
			{
				if (row.Cells[columns[j]].Selected)
				{
					string key = TableKey(tabName, ColumnName(grid.Columns[columns[j]]));
					if (level > 0)
					{
						entity.UserUncertainty[key] = level;
					}
					else
					{
						entity.UserUncertainty.Remove(key);
					}
				}
			}
		}
	}

	/// <summary>Colours the cells of a non-layer table by the uncertainty levels of their values.</summary>
	internal void ColorTableCells(int tableId, DataGridView grid)
	{
		ColorTableTabCells(tableId, grid, null);
	}

	/// <summary>As ColorTableCells for the land use table (27) and the given tab (null for the general tab).</summary>
	internal void ColorLandUseCells(DataGridView grid, string tabName)
	{
		ColorTableTabCells(27, grid, tabName);
	}

	private void ColorTableTabCells(int tableId, DataGridView grid, string tabName)
	{
		foreach (DataGridViewRow row in grid.Rows)
		{
			TEntity entity = FindTableEntity(tableId, row);
			if (entity == null)
			{
				continue;
			}
			foreach (DataGridViewColumn column in grid.Columns)
			{
				if (entity.UserUncertainty.TryGetValue(TableKey(tabName, ColumnName(column)), out int level) && level > 0)
				{
					DataGridViewCellStyle style = grid.DefaultCellStyle.Clone();
					style.BackColor = palette.GetValueColor(level);
					style.Tag = level;
					row.Cells[column.Index].Style = style;
				}
			}
		}
	}

	/// <summary>Called before cells are coloured; the levels are kept on the objects themselves, so nothing is to be saved first.</summary>
	internal void BeforeColoring()
	{
	}

	/// <summary>Called after cells are coloured: the levels are part of the project, which is now changed.</summary>
	internal void AfterColoring(DataGridView grid)
	{
		mainForm.SetProjectChanged(true);
	}

	/// <summary>Called once the project settings are read; the levels come with the objects, so there is nothing to reload.</summary>
	internal void ReloadLevels()
	{
	}

	private static string TableKey(string tabName, string columnName)
	{
		return string.IsNullOrEmpty(tabName) ? columnName : tabName + "." + columnName;
	}

	/// <summary>The object of a non-layer table row, found by the row's ID column.</summary>
	private TEntity FindTableEntity(int tableId, DataGridViewRow row)
	{
		TProject project = mainForm.GetProject();
		string idColumn = GISTable.GetTableName();
		if (project == null || row.DataGridView == null || !row.DataGridView.Columns.Contains(idColumn) || tableId < 0 || tableId >= project.Lists.Length)
		{
			return null;
		}
		object id = row.Cells[idColumn].Value;
		TEntity entity = (id == null || id == DBNull.Value) ? null : project.FindEntity(tableId, id.ToString().Trim());
		if (entity != null && entity.UserUncertainty == null)
		{
			entity.UserUncertainty = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		}
		return entity;
	}

	private static string ColumnName(DataGridViewColumn column)
	{
		return string.IsNullOrEmpty(column.DataPropertyName) ? column.Name : column.DataPropertyName;
	}

	/// <summary>The object of a layer table row, found through the row's shape (GIS_UID column).</summary>
	private TEntity FindRowEntity(int layerIndex, DataGridViewRow row)
	{
		TProject project = mainForm.GetProject();
		if (project == null || row.DataGridView == null || !row.DataGridView.Columns.Contains("GIS_UID"))
		{
			return null;
		}
		TGIS_LayerVector layer = mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[layerIndex]) as TGIS_LayerVector;
		object uid = row.Cells["GIS_UID"].Value;
		if (layer == null || uid == null || uid == DBNull.Value)
		{
			return null;
		}
		TGIS_Shape shape = layer.GetShape(Convert.ToInt64(uid));
		return shape == null ? null : project.FindEntity(layerIndex + 3, ShapeExtensions.GetName(shape));
	}

	private static int GetLevel(TEntity entity, int layerIndex, string fieldName)
	{
		int[] levels;
		int slot;
		switch (FindSlot(entity, layerIndex, fieldName, out levels, out slot))
		{
			case SlotKind.Value:
				return levels[slot];
			case SlotKind.User:
				return entity.UserUncertainty != null && entity.UserUncertainty.TryGetValue(fieldName, out int level) ? level : 0;
			default:
				return 0;
		}
	}

	private static void SetLevel(TEntity entity, int layerIndex, string fieldName, int level)
	{
		int[] levels;
		int slot;
		switch (FindSlot(entity, layerIndex, fieldName, out levels, out slot))
		{
			case SlotKind.Value:
				levels[slot] = level;
				break;
			case SlotKind.User:
				if (entity.UserUncertainty == null)
				{
					entity.UserUncertainty = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
				}
				if (level > 0)
				{
					entity.UserUncertainty[fieldName] = level;
				}
				else
				{
					entity.UserUncertainty.Remove(fieldName);
				}
				break;
		}
	}

	private enum SlotKind
	{
		None,
		Value,
		User
	}

	/// <summary>
	/// Where the level of a layer field is kept: a slot of the object's uncertainty array for a
	/// catalogued numeric value, the user uncertainties for a column the catalogue does not know,
	/// nowhere for other catalogued fields (names, texts, choices) and the GIS_ columns.
	/// </summary>
	private static SlotKind FindSlot(TEntity entity, int layerIndex, string fieldName, out int[] levels, out int slot)
	{
		levels = entity.UncertainData;
		slot = -1;
		if (string.IsNullOrEmpty(fieldName) || fieldName.StartsWith("GIS_", StringComparison.OrdinalIgnoreCase) || layerIndex < 0 || layerIndex >= LayerFields.Length)
		{
			return SlotKind.None;
		}
		FieldCatalog.FieldDefinition[] fields = LayerFields[layerIndex]();
		int field = FindField(fields, fieldName);
		if (field >= 0)
		{
			slot = Array.IndexOf(LayerSets[layerIndex], field);
			if (slot < 0 && layerIndex == 0 && entity is TSubcatch subcatch)
			{
				levels = subcatch.InfilUncertainData;
				slot = Array.IndexOf(InfiltrationValues, field);
			}
			return (levels != null && slot >= 0 && slot < levels.Length) ? SlotKind.Value : SlotKind.None;
		}
		if (layerIndex >= 1 && layerIndex <= 4)
		{
			int inflow = FindField(FieldCatalog.GetNodeInflowFields(), fieldName);
			if (inflow >= 0)
			{
				int position = Array.IndexOf(InflowValues, inflow);
				slot = position < 0 ? -1 : LayerSets[layerIndex].Length + position;
				return (levels != null && slot >= 0 && slot < levels.Length) ? SlotKind.Value : SlotKind.None;
			}
		}
		return SlotKind.User;
	}

	private static int FindField(FieldCatalog.FieldDefinition[] fields, string fieldName)
	{
		for (int i = 0; i < fields.Length; i++)
		{
			if (string.Equals(fields[i].GetShapeFieldName(), fieldName, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>The field catalogue of each map layer, by layer index (subcatchments to outlets).</summary>
	private static readonly Func<FieldCatalog.FieldDefinition[]>[] LayerFields = new Func<FieldCatalog.FieldDefinition[]>[10]
	{
		FieldCatalog.GetSubcatchmentFields, FieldCatalog.GetJunctionFields, FieldCatalog.OutfallFields, FieldCatalog.GetDividerFields, FieldCatalog.GetStorageUnitFields,
		FieldCatalog.ConduitFields, FieldCatalog.PumpFields, FieldCatalog.OrificeFields, FieldCatalog.WeirFields, FieldCatalog.OutletFields
	};

	/// <summary>Subcatchment: area, width, slope, imperviousness, roughness, depression storage, zero-imperv., percent routed, curb length.</summary>
	internal static readonly int[] SubcatchmentValues = new int[11] { 7, 8, 9, 10, 11, 12, 13, 14, 15, 17, 18 };

	/// <summary>All nine infiltration parameters, subcatchment fields 25 to 33 (InfilData 0 to 8).</summary>
	internal static readonly int[] InfiltrationValues = new int[9] { 25, 26, 27, 28, 29, 30, 31, 32, 33 };

	/// <summary>Junction: invert, max. depth, initial depth, surcharge depth, ponded area.</summary>
	internal static readonly int[] JunctionValues = new int[5] { 7, 8, 9, 10, 11 };

	/// <summary>Outfall: invert and fixed stage.</summary>
	internal static readonly int[] OutfallValues = new int[2] { 7, 11 };

	/// <summary>Divider: the junction values, cutoff flow, min. flow, weir depth and coefficient.</summary>
	internal static readonly int[] DividerValues = new int[9] { 7, 8, 9, 10, 11, 14, 16, 17, 18 };

	/// <summary>Storage: the junction values, evaporation, seepage, functional curve and shape dimensions.</summary>
	internal static readonly int[] StorageValues = new int[14] { 7, 8, 9, 10, 11, 12, 13, 15, 16, 17, 19, 20, 21, 22 };

	/// <summary>Node inflows (FieldCatalog.GetNodeInflowFields): baseline flow, scale factor, average dry weather flow, sewershed area. Their slots follow a node's own ones.</summary>
	internal static readonly int[] InflowValues = new int[4] { 0, 3, 4, 10 };

	/// <summary>Conduit: length to seepage, the four geometry values and barrels.</summary>
	internal static readonly int[] ConduitValues = new int[15] { 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 17, 18, 19, 20, 21 };

	/// <summary>Pump: startup and shutoff depth.</summary>
	internal static readonly int[] PumpValues = new int[2] { 7, 8 };

	/// <summary>Orifice: height, width, inlet offset, discharge coefficient, open/close time.</summary>
	internal static readonly int[] OrificeValues = new int[5] { 7, 8, 9, 10, 12 };

	/// <summary>Weir: height, length, side slope, inlet offset, discharge coeff., end contractions, end coeff.</summary>
	internal static readonly int[] WeirValues = new int[7] { 6, 7, 8, 9, 10, 12, 13 };

	/// <summary>Outlet: inlet offset, functional coefficient and exponent.</summary>
	internal static readonly int[] OutletValues = new int[3] { 5, 8, 9 };

	/// <summary>
	/// The subcatchment fields of an infiltration model, by its index in
	/// FieldCatalog.INFILTRATION_METHODS (Horton, Green-Ampt, curve number, modified Horton,
	/// modified Green-Ampt); an unknown index gives all of them.
	/// </summary>
	internal static int[] GetInfiltrationModelFields(int model)
	{
		switch (model)
		{
			case 0:
			case 3:
				return new int[5] { 25, 26, 27, 28, 29 };
			case 1:
			case 4:
				return new int[3] { 30, 31, 32 };
			case 2:
				return new int[3] { 33, 31, 28 };
			default:
				return InfiltrationValues;
		}
	}

	/// <summary>
	/// The attribute names that objects of the list carry a user uncertainty for, each once, in
	/// the order first met.
	/// </summary>
	internal static List<string> GetUserUncertaintyNames(TBaseProject project, int listIndex)
	{
		List<string> names = new List<string>();
		HashSet<string> seen = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
		foreach (TObject value in project.Lists[listIndex].Values)
		{
			TEntity entity = value as TEntity;
			if (entity == null || entity.UserUncertainty == null)
			{
				continue;
			}
			foreach (KeyValuePair<string, int> item in entity.UserUncertainty)
			{
				if (item.Value > 0 && seen.Add(item.Key))
				{
					names.Add(item.Key);
				}
			}
		}
		return names;
	}

	/// <summary>The value index set of each map layer, by layer index (subcatchments to outlets).</summary>
	private static readonly int[][] LayerSets = new int[10][] { SubcatchmentValues, JunctionValues, OutfallValues, DividerValues, StorageValues, ConduitValues, PumpValues, OrificeValues, WeirValues, OutletValues };
}
