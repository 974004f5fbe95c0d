/*
 * Builds and maintains the attribute grid for a GIS layer or model table. GetFieldsForLayer
 * chooses the column descriptions for a layer based on engine and layer kind. BuildDataTable turns
 * them into a DataTable with four trailing GIS_ columns, and FillTableRows adds one row per shape
 * in that same order. Helpers then relabel headers, swap lookup fields into combo columns, hide
 * internal columns, size and align them. SetCellValueForShape and RefreshRowFromShape find rows by
 * the GIS_UID cell, UpdateCommandStates enables toolbar commands from the grid selection, and
 * isEditing, set by GetFieldsForLayer, steers HideInternalColumns and GetSpecialFieldNames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class GISTable : UserControl, ITabHost, IListHost, IFavoriteStore
{
	/// <summary>
	/// Does nothing unless isEditing is set. It first reloads columnIndexByName from the lookup
	/// tables for the current layer's type, then, for layer type 0 under the SWMM engine only,
	/// hides erosion and seasonal-pattern columns. Any exception is swallowed, leaving the grid as
	/// it was.
	/// </summary>
	private void HideInternalColumns()
	{
		try
		{
			if (!isEditing)
			{
				return;
			}
			// Type 0 takes the primary lookups, enabled types their own lookups, extended types
			// the extended lookups; any other type keeps the previous columnIndexByName.
			int layerType = mainForm.GetLayerTypeIndex(currentLayer);
			if (layerType == 0)
			{
				columnIndexByName = mainForm.lookupTables.GetPrimaryLookups();
			}
			else if (mainForm.IsLayerTypeEnabled(layerType))
			{
				columnIndexByName = mainForm.lookupTables.GetLookups(layerType);
			}
			else if (mainForm.IsLayerTypeExtended(layerType))
			{
				columnIndexByName = mainForm.lookupTables.GetExtendedLookups(layerType);
			}
			if (!mainForm.IsSwmmEngine() || layerType != 0)
			{
				return;
			}
			// The erosion field at index 2 is hidden only when the model is enabled, its labels
			// are loaded and buildup is shown.
			if (mainForm.GetErosionModel().IsEnabled && ErosionLabels.IsLoaded && mainForm.GetErosionModel().ShowBuildup)
			{
				string text = mainForm.GetErosionModel().GetField(2).GetFieldName();
				if (grid.Columns[text] != null)
				{
					grid.Columns[text].Visible = false;
				}
			}
			// Patterns 2 to 4 are hidden unless preview mode is on, and patterns 5 onward unless
			// batch mode is on; names with no grid column are skipped because the name indexer
			// returns null.
			if (SeasonalPatterns.Ready)
			{
				if (!SeasonalPatterns.IsPreviewMode())
				{
					for (int i = 2; i < 5; i++)
					{
						string text = SeasonalPatterns.Patterns()[i].GetFieldName();
						if (grid.Columns[text] != null)
						{
							grid.Columns[text].Visible = false;
						}
					}
				}
				if (!SeasonalPatterns.IsBatchMode())
				{
					for (int j = 5; j < SeasonalPatterns.Patterns().Length; j++)
					{
						string text = SeasonalPatterns.Patterns()[j].GetFieldName();
						if (grid.Columns[text] != null)
						{
							grid.Columns[text].Visible = false;
						}
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Each row's values must follow the column order from BuildDataTable: the listed fields, then
	/// length, area, part count and uid. Shape ids come from the hydraulic panel's filter when
	/// IsCommand5On and the layer type is enabled or extended; otherwise from the selection when
	/// commandPanelRight is checked, else from every shape.
	/// </summary>
	private void FillTableRows(TGIS_LayerVector layer, List<ColumnInfo2> columns)
	{
		List<long> list = null;
		int layerType = mainForm.GetLayerTypeIndex(layer);
		if (IsCommand5On() && (mainForm.IsLayerTypeEnabled(layerType) || mainForm.IsLayerTypeExtended(layerType)))
		{
			list = mainForm.HydraulicPanel.GetFilteredShapeIds(layerType);
		}
		else
		{
			list = ((!commandPanelRight.Checked) ? AppHelpers.GetAllShapeIds(layer) : AppHelpers.GetSelectedShapeIds(layer));
		}
		// The progress counter is sized to the number of shape ids, with one Increment per shape.
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("7863"), layer.Name), list.Count, false);
		try
		{
			AppHelpers.ShowWaitCursor();
			// One buffer is reused for every row; Rows.Add copies its values into the new row, so
			// later writes do not change earlier rows.
			object[] array = new object[dataTable.Columns.Count];
			int decimals = 3;
			for (int i = 0; i < list.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(list[i]);
				shape = shape.MakeEditable();
				progress.Increment(0);
				int column = 0;
				for (int j = 0; j < columns.Count; j++)
				{
					// Field values are read by column name in list order, so array index j matches
					// DataTable column j.
					array[column++] = shape.GetField(columns[j].name);
				}
				// The caption suffix is added only while reading the first shape, so a header is
				// marked at most once; at this point column equals columns.Count, the GIS_LENGTH
				// column.
				double length = AppHelpers.GetShapeLength(shape, out var converted);
				if (i == 0 && converted)
				{
					dataTable.Columns[column].Caption += $" ({AppConstants.ApplyLabel})";
				}
				// Rounded to three decimals, e.g. 12.34567 becomes 12.346.
				array[column++] = Math.Round(length, decimals);
				double area = AppHelpers.GetShapeArea(shape, out converted);
				if (i == 0 && converted)
				{
					dataTable.Columns[column].Caption += $" ({AppConstants.NoLabel.Trim()})";
				}
				array[column++] = Math.Round(area, decimals);
				array[column++] = shape.GetNumParts();
				array[column++] = shape.Uid;
				dataTable.Rows.Add(array);
			}
		}
		finally
		{
			// The cursor is restored even if a shape read throws; progress.Finish is reached only
			// when the loop completes.
			AppHelpers.ResetCursor();
		}
		progress.Finish();
	}

	/// <summary>
	/// Field columns come first in list order, then GIS_LENGTH, GIS_AREA, GIS_PARTS and GIS_UID;
	/// FillTableRows writes positionally into this layout and other methods find rows through
	/// GIS_UID.
	/// </summary>
	private DataTable BuildDataTable(List<ColumnInfo2> columns)
	{
		DataTable dataTable = new DataTable();
		for (int i = 0; i < columns.Count; i++)
		{
			DataColumn column = CreateDataColumn(columns[i]);
			dataTable.Columns.Add(column);
		}
		dataTable.Columns.Add("GIS_LENGTH", typeof(double));
		dataTable.Columns.Add("GIS_AREA", typeof(double));
		dataTable.Columns.Add("GIS_PARTS", typeof(int));
		dataTable.Columns.Add("GIS_UID", typeof(long));
		return dataTable;
	}

	/// <summary>
	/// Locks a column and paints it with alternateCellStyle, which ApplyTheme builds; an unknown
	/// name is ignored.
	/// </summary>
	private void MakeColumnReadOnly(string columnName)
	{
		DataGridViewColumn dataGridViewColumn = grid.Columns[columnName];
		if (dataGridViewColumn != null)
		{
			dataGridViewColumn.ReadOnly = true;
			dataGridViewColumn.DefaultCellStyle = alternateCellStyle;
		}
	}

	/// <summary>
	/// Out-of-range indices are ignored rather than thrown.
	/// </summary>
	private void MakeColumnReadOnlyAt(int columnIndex)
	{
		if (columnIndex < 0 || columnIndex >= grid.Columns.Count)
		{
			return;
		}
		DataGridViewColumn obj = grid.Columns[columnIndex];
		obj.ReadOnly = true;
		obj.DefaultCellStyle = alternateCellStyle;
	}

	/// <summary>
	/// In AlignMode.Value1 the layer action runs first; while editing, the table is reloaded only
	/// when the layer name is not listed by ContainsLayerName and the mode is Value2; outside
	/// editing the row layout is disabled.
	/// </summary>
	private void RefreshAvailability()
	{
		if (GetDisplayMode() == AlignMode.Value1)
		{
			ExecuteLayerAction();
		}
		if (isEditing)
		{
			if (!mainForm.ContainsLayerName(currentLayer.Name) && GetDisplayMode() == AlignMode.Value2)
			{
				RefreshLayerTable();
			}
		}
		else
		{
			((Control)rowLayout).Enabled = false;
		}
	}

	/// <summary>
	/// The first matching branch decides the field source, and MarkLinkedFields then flags required
	/// columns. unitSystem stays 0 when no project is active and is used as an index into unit
	/// labels.
	/// </summary>
	internal List<ColumnInfo2> GetFieldsForLayer(TGIS_LayerVector layer, bool includeHidden = true, bool includeExtra = true)
	{
		int unitSystem = 0;
		FormMain formMain = AppContext.MainForm;
		List<ColumnInfo2> list = new List<ColumnInfo2>();
		Dictionary<string, ColumnInfo2> dictionary;
		if (formMain.GetActiveProject() != null)
		{
			unitSystem = (int)formMain.GetActiveProject().UnitSystem;
		}
		int layerType = formMain.GetLayerTypeIndex(layer);
		// Side effect: isEditing is reset here for every call, and other methods in this class
		// read it afterwards.
		isEditing = formMain.IsKnownLayerName(layer.Name);
		if (isEditing)
		{
			// SWMM type 0 uses BuildColumnList; enabled types load columns and then move RimElev
			// next to InvertElev; the rest use LoadColumnsForType. All three then get unit text
			// appended to headers.
			if (formMain.IsSwmmEngine() && layerType == 0)
			{
				BuildColumnList(layer, ref list, includeHidden, includeExtra);
			}
			else if (formMain.IsLayerTypeEnabled(layerType))
			{
				LoadColumns(layer, layerType, ref list, includeHidden, includeExtra);
				MoveRimElevation(list, unitSystem);
			}
			else
			{
				LoadColumnsForType(layer, layerType, ref list, includeHidden, includeExtra);
			}
			AppendUnitsToHeaders(ref list, layerType);
		}
		else if (formMain.IsSwmmEngine() && formMain.GetTransectManager().IsTransectLayer(layer))
		{
			VectorLayerExtensions.BuildFieldLabelList(layer, TransectManager2.TransectFields(), ref list);
		}
		else if (formMain.IsSwmmEngine() && formMain.GetTransectManager().IsSwmmTransectLayer(layer))
		{
			VectorLayerExtensions.BuildFieldLabelList(layer, TransectManager2.TransectFields(), ref list);
		}
		else if (formMain.IsSwmmEngine() && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetTransectManager().FvaLayerName))
		{
			VectorLayerExtensions.BuildFieldLabelList(layer, TransectManager2.DemFields(), ref list);
		}
		else if (formMain.IsSwmmEngine() && formMain.GetStructureManager().IsStructureLayer(layer))
		{
			BuildStructureColumnList(layer, ref list, includeExtra);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && VectorLayerExtensions.Is2DCellsLayer(layer))
		{
			BuildFieldList(layer, MeshBuilder.NodeFields(), unitSystem, true, ref list);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetMeshBuilder().LayerName))
		{
			BuildFieldList(layer, MeshBuilder.SampleFields(), unitSystem, true, ref list);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetMeshBuilder().GetObstructionLayerName()))
		{
			// Each mesh builder branch calls EnsureLayerFields on the layer with the same field
			// set it then passes to BuildFieldList.
			MeshBuilder.EnsureLayerFields(layer, TGIS_ShapeType.Polygon, MeshBuilder.OutletFields(), Localizer2.GetLocalizedString("1702"));
			BuildFieldList(layer, MeshBuilder.OutletFields(), unitSystem, true, ref list);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetMeshBuilder().InflowLayerName))
		{
			MeshBuilder.EnsureLayerFields(layer, TGIS_ShapeType.Arc, MeshBuilder.FlowSeriesFields(), Localizer2.GetLocalizedString("10854"));
			BuildFieldList(layer, MeshBuilder.FlowSeriesFields(), unitSystem, true, ref list);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetMeshBuilder().ProfileLayerName))
		{
			MeshBuilder.EnsureLayerFields(layer, TGIS_ShapeType.Arc, MeshBuilder.NameFields(), Localizer2.GetLocalizedString("10856"));
			BuildFieldList(layer, MeshBuilder.NameFields(), unitSystem, true, ref list);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetMeshBuilder().GetDownspoutsLayerName()))
		{
			MeshBuilder.EnsureLayerFields(layer, TGIS_ShapeType.Point, MeshBuilder.BuildingFields(), Localizer2.GetLocalizedString("10855"));
			BuildFieldList(layer, MeshBuilder.BuildingFields(), unitSystem, true, ref list);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetMeshBuilder().ConduitLayerName))
		{
			MeshBuilder.EnsureLayerFields(layer, TGIS_ShapeType.Arc, MeshBuilder.FlowFields(), Localizer2.GetLocalizedString("1728"));
			BuildFieldList(layer, MeshBuilder.FlowFields(), unitSystem, true, ref list);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetMeshBuilder().NodeLayerName))
		{
			MeshBuilder.EnsureLayerFields(layer, TGIS_ShapeType.Point, MeshBuilder.HeadFields(), Localizer2.GetLocalizedString("5351"));
			BuildFieldList(layer, MeshBuilder.HeadFields(), unitSystem, true, ref list);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetMeshBuilder().PointsLayerName))
		{
			MeshBuilder.EnsurePointFields(layer);
			BuildFieldList(layer, MeshBuilder.ReadOnlyFields(), unitSystem, true, ref list);
		}
		else if (formMain.GetMeshBuilder().IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, formMain.GetMeshBuilder().CustomLayerName))
		{
			MeshBuilder.EnsurePointFields(layer);
			BuildFieldList(layer, MeshBuilder.ReadOnlyFields(), unitSystem, true, ref list);
		}
		else if (layer.Fields != null && formMain.radarDataManager != null && formMain.radarDataManager.HasShapeFile())
		{
			if (formMain.radarDataManager.IsValidFile(layer.Name))
			{
				dictionary = GetRadarFieldMap(layer);
				foreach (ColumnInfo2 value in dictionary.Values)
				{
					value.isRequired = true;
					list.Add(value);
				}
			}
			else if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid && GridHelper.IsGridLayer(layer))
			{
				list.AddRange(GridHelper.GetGridFields(layer));
			}
			dictionary = GetLayerFieldMap(layer);
			foreach (ColumnInfo2 item in list)
			{
				if (item.isRequired && dictionary.ContainsKey(item.name))
				{
					dictionary.Remove(item.name);
				}
			}
			VectorLayerExtensions.AppendFieldLabels(layer, list, dictionary);
		}
		else if (StorageGenerator.HasRequiredFields(layer))
		{
			StorageGenerator.UpdateFieldCaptions();
			VectorLayerExtensions.BuildFieldLabelList(layer, StorageGenerator.GetFieldDefinitions(), ref list);
		}
		else if (layer.Fields != null)
		{
			dictionary = GetLayerFieldMap(layer);
			VectorLayerExtensions.AppendFieldLabels(layer, list, dictionary);
		}
		MarkLinkedFields(list, layer);
		return list;
	}

	/// <summary>
	/// Collects special field names plus the layer's cached configured field names into one
	/// case-insensitive set, then flags each matching column as required. A name already present
	/// breaks into an attached debugger and is skipped, so Add never sees a duplicate key. Only the
	/// keys are used; the stored ints play no part in matching.
	/// </summary>
	private void MarkLinkedFields(List<ColumnInfo2> columns, TGIS_LayerVector layer)
	{
		int layerType = mainForm.GetLayerTypeIndex(layer);
		Dictionary<string, int> specialNames = GetSpecialFieldNames(layerType);
		List<PCSWMM.LyrProp.TField> list = LayerFieldConfig.GetCachedFields(layer);
		for (int i = 0; i < list.Count; i++)
		{
			string name = list[i].Name;
			if (specialNames.ContainsKey(name))
			{
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
			}
			else
			{
				specialNames.Add(name, i);
			}
		}
		// With no names to match, the column scan is skipped.
		if (specialNames.Count <= 0)
		{
			return;
		}
		for (int j = 0; j < columns.Count; j++)
		{
			if (specialNames.ContainsKey(columns[j].name))
			{
				columns[j].isRequired = true;
			}
		}
	}

	/// <summary>
	/// Returns an empty set when not editing. Keys are compared ignoring case, which
	/// MarkLinkedFields relies on when it adds more names and matches columns.
	/// </summary>
	private Dictionary<string, int> GetSpecialFieldNames(int layerType)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		if (isEditing)
		{
			if (mainForm.IsSwmmEngine() && layerType == 0)
			{
				dictionary.Add(FieldCatalog.SubcatchmentFields()[23].GetFieldName(), layerType);
				if (mainForm.GetErosionModel().IsEnabled && ErosionLabels.IsLoaded && mainForm.GetErosionModel().ShowWashoff)
				{
					dictionary.Add(mainForm.GetErosionModel().GetField(4).GetFieldName(), layerType);
				}
			}
			else if (mainForm.IsLayerTypeEnabled(layerType))
			{
				if (mainForm.IsSwmmEngine())
				{
					dictionary.Add(FieldCatalog.NodeFields()[5].GetFieldName(), 0);
					dictionary.Add(FieldCatalog.NodeFields()[6].GetFieldName(), 0);
					if (layerType == 4 && mainForm.GetProject() != null)
					{
						// Uses the loaded SWMM project's version, or SWMM5_2_4 when none is
						// loaded; the storage field at index 11 is added only when the version
						// number is at least 51006.
						double num = ((mainForm.swmmProject == null) ? SwmmVersions.ToVersionNumber(SwmmVersions.SwmmVersion.SWMM5_2_4) : SwmmVersions.ToVersionNumber(mainForm.swmmProject.swmmVersion));
						if (num >= 51006.0)
						{
							dictionary.Add(FieldCatalog.StorageFields()[11].GetFieldName(), 0);
						}
					}
				}
				else if (mainForm.IsEpanetEngine() && layerType == 0)
				{
					dictionary.Add(ModelConstants.JunctionColumnList()[8].GetFieldName(), 0);
				}
			}
			else if (mainForm.IsLayerTypeExtended(layerType))
			{
				dictionary.Add(ControlRulesProperty.GetControlRulesItem().FieldName, 0);
				if (mainForm.IsEpanetEngine())
				{
					dictionary.Add(SimpleRuleManager.GetRuleInfo().FieldName, 0);
				}
				// Under SWMM, layer type 5 also treats the literal field "Slope" as special.
				if (mainForm.IsSwmmEngine() && layerType == 5)
				{
					dictionary.Add("Slope", 0);
				}
			}
		}
		return dictionary;
	}

	/// <summary>
	/// SWMM only: moves the first RimElev column (case-insensitive, trimmed) to just after the
	/// first InvertElev column and resets its caption, name and format from the rim elevation unit
	/// label. Example: [Name, InvertElev, MaxDepth, RimElev] gives i=2, j=3, so the result is
	/// [Name, InvertElev, RimElev, MaxDepth]. Without RimElev the list is left as it is.
	/// </summary>
	private void MoveRimElevation(List<ColumnInfo2> columns, int unitSystem)
	{
		if (!mainForm.IsSwmmEngine())
		{
			return;
		}
		for (int i = 0; i < columns.Count; i++)
		{
			if (!(columns[i].name == "InvertElev"))
			{
				continue;
			}
			i++;
			for (int j = 0; j < columns.Count; j++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(columns[j].name, "RimElev"))
				{
					ColumnInfo2 value = columns[j];
					value.caption = FieldCatalog.RimElevationField().Caption + FieldCatalog.RimElevationField().UnitLabels[unitSystem];
					value.name = "RimElev";
					value.SetRawFormat(FieldCatalog.RimElevationField().UnitLabels[unitSystem]);
					columns.RemoveAt(j);
					columns.Insert(i, value);
					break;
				}
			}
			// Only the first InvertElev column is considered.
			break;
		}
	}

	/// <summary>
	/// Copies each DataTable caption onto the header of the grid column with the same name.
	/// DataTable column names are unique, so the dictionary Add cannot collide; a grid column with
	/// no match breaks into an attached debugger and keeps its header.
	/// </summary>
	private void ApplyHeaderCaptions(DataTable table)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		for (int i = 0; i < table.Columns.Count; i++)
		{
			dictionary.Add(table.Columns[i].ColumnName, table.Columns[i].Caption);
		}
		for (int j = 0; j < grid.Columns.Count; j++)
		{
			string name = grid.Columns[j].Name;
			if (dictionary.ContainsKey(name))
			{
				// name is reused to receive the caption before it becomes the header text.
				dictionary.TryGetValue(name, out name);
				grid.Columns[j].HeaderText = name;
			}
			else if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
		}
	}

	private DataColumn CreateDataColumn(ColumnInfo2 column)
	{
		// The column type comes from the field description, and its caption becomes the header
		// later through ApplyHeaderCaptions.
		return new DataColumn(column.name, column.GetValueType())
		{
			Caption = column.caption
		};
	}

	/// <summary>
	/// Visible columns whose layer field has DataEntryType 1 and a non-empty lookup list are
	/// replaced with combo columns; value-typed ones are kept as they are. list mirrors
	/// grid.Columns index for index, so each replacement can be put back at the same position.
	/// </summary>
	private void ConvertLookupColumns(TGIS_LayerVector layer)
	{
		List<DataGridViewColumn> list = new List<DataGridViewColumn>();
		try
		{
			bool flag = false;
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				DataGridViewColumn val = grid.Columns[i];
				if (val.Visible)
				{
					string headerText = val.HeaderText;
					string name = val.Name;
					PCSWMM.LyrProp.TField tField = PCSWMM.LyrProp.TField.FindField(layer, name);
					if (tField != null && tField.DataEntryType == 1 && tField.Lookups != null && tField.Lookups.Count > 0)
					{
						if (val.ValueType.IsValueType)
						{
							list.Add(val);
							continue;
						}
						string[] array = tField.Lookups.ToArray();
						// For the Outlet field of the mesh obstruction layer, project node names
						// are appended after the field's own lookup values.
						if (mainForm.GetMeshBuilder().IsEnabled && layer.Name == mainForm.GetMeshBuilder().GetObstructionLayerName() && name == "Outlet")
						{
							Dictionary<string, int> dictionary = mainForm.GetProject().GetNodeNameIndex(false);
							string[] collection = array;
							Dictionary<string, int>.KeyCollection keys = dictionary.Keys;
							List<string> list2 = new List<string>(collection.Length + keys.Count);
							list2.AddRange(collection);
							list2.AddRange(keys);
							array = list2.ToArray();
						}
						// The combo column copies binding, visibility, value type and display
						// index so it takes the original column's place without changing the
						// layout.
						DataGridViewComboBoxColumn val2 = CreateComboColumn(name, headerText, array);
						val2.DataPropertyName = name;
						val2.Visible = val.Visible;
						val2.ValueType = val.ValueType;
						val2.DisplayIndex = val.DisplayIndex;
						val = val2;
						flag = true;
					}
				}
				list.Add(val);
			}
			// Swapping runs only when at least one combo was built and the mirror covers every
			// column.
			if (flag && list.Count == grid.Columns.Count)
			{
				// Only the combo columns are swapped in place: under Mono a bound grid cleared of
				// its columns generates them all again as the first is added back.
				for (int j = 0; j < list.Count; j++)
				{
					if (grid.Columns[j] != list[j])
					{
						grid.Columns.RemoveAt(j);
						grid.Columns.Insert(j, list[j]);
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Errors are written to the console; columns already swapped before the failure stay
			// swapped.
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Sizes columns to their displayed cells, then widens any column too narrow for the longest
	/// word of its header plus ControlGap. Example: "Max Depth (ft)" splits into Max, Depth and
	/// (ft); "Depth" is the longest, and on a tie the earlier word is kept. Widths are only ever
	/// increased here.
	/// </summary>
	private void FitColumnWidths()
	{
		grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			string text = grid.Columns[i].HeaderText;
			if (text == null)
			{
				continue;
			}
			string[] words = text.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			text = words[0];
			for (int j = 1; j < words.Length; j++)
			{
				if (words[j].Length > text.Length)
				{
					text = words[j];
				}
			}
			int width = AppHelpers.MeasureTextWidth(text, grid.Font) + LayoutHelpers.ControlGap;
			if (width > grid.Columns[i].Width)
			{
				grid.Columns[i].Width = width;
			}
		}
	}

	/// <summary>
	/// Only double, int and float columns are right-aligned; every other type, long included, is
	/// left-aligned.
	/// </summary>
	private void AlignColumnsByType()
	{
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			if (grid.Columns[i].ValueType == typeof(double) || grid.Columns[i].ValueType == typeof(int) || grid.Columns[i].ValueType == typeof(float))
			{
				grid.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
			}
			else
			{
				grid.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			}
		}
		grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
	}

	/// <summary>
	/// Acts only when this grid shows the main form's current layer (paths compared ignoring case
	/// and trimmed) and the column exists. Rows are scanned linearly for a GIS_UID equal to the
	/// shape's Uid, and only the first match is set.
	/// </summary>
	public void SetCellValueForShape(TGIS_Shape shape, string columnName, object value)
	{
		if (currentLayer == null || shape == null)
		{
			return;
		}
		try
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(currentLayer.Path, mainForm.GetCurrentLayer().Path) && grid.Columns[columnName] != null)
			{
				for (int i = 0; i < grid.Rows.Count; i++)
				{
					if (AppHelpers.ToIntOrZero(grid.Rows[i].Cells["GIS_UID"].Value) == shape.Uid)
					{
						grid.Rows[i].Cells[columnName].Value = value;
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Re-reads every non GIS_ column of the matching row from the shape's fields; the length,
	/// area, parts and uid cells are left unchanged.
	/// </summary>
	public void RefreshRowFromShape(TGIS_Shape shape)
	{
		if (currentLayer == null || shape == null)
		{
			return;
		}
		try
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(currentLayer.Path, mainForm.GetCurrentLayer().Path))
			{
				return;
			}
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				if (AppHelpers.ToIntOrZero(grid.Rows[i].Cells["GIS_UID"].Value) != shape.Uid)
				{
					continue;
				}
				for (int j = 0; j < grid.Columns.Count; j++)
				{
					string name = grid.Columns[j].Name;
					if (!name.StartsWith("GIS_"))
					{
						grid.Rows[i].Cells[j].Value = shape.GetField(name);
					}
				}
				break;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Recomputes toolbar enablement from the selection, the bound layer and the current table.
	/// Layers listed by ContainsLayerName get add, delete and move-down disabled; non-layer tables
	/// allow delete only on the LID, inlet or extra tab; Save and Close are turned off again for
	/// layers whose parent is a WFS layer.
	/// </summary>
	internal void UpdateCommandStates()
	{
		if (mainForm == null || mainForm.IsDisposed)
		{
			return;
		}
		bool hasSelection = HasSelection();
		commandOpen.Enabled = hasSelection;
		// Save follows CanCopySelection, so it needs both a selection and text on the clipboard.
		commandSave.Enabled = CanCopySelection();
		commandClose.Enabled = hasSelection;
		commandSynchronize.Enabled = hasSelection;
		bool flag2 = false;
		bool singleRow = TryGetSingleRow(out var _);
		bool layerBound;
		if (layerBound = IsGisLayerBound())
		{
			if (flag2 = mainForm.ContainsLayerName(currentLayer.Name))
			{
				beginGroupCommand.Enabled = (commandDeleteRow.Enabled = false);
			}
			else
			{
				beginGroupCommand.Enabled = singleRow;
				commandDeleteRow.Enabled = hasSelection;
			}
			commandMoveDown.Properties.TooltipText = GetDeleteHelpHtml();
		}
		else
		{
			commandMoveDown.Properties.TooltipText = GetRemoveHelpHtml();
			if (!IsLidTabSelected() && !IsInletTable() && !IsExtraTabSelected())
			{
				commandDeleteRow.Enabled = false;
				beginGroupCommand.Enabled = false;
			}
			else
			{
				commandDeleteRow.Enabled = hasSelection;
				beginGroupCommand.Enabled = singleRow;
			}
		}
		centerSelectionCommand.Enabled = layerBound;
		if (flag2)
		{
			commandMoveDown.Enabled = false;
		}
		else
		{
			commandMoveDown.Enabled = grid.Visible;
		}
		commandPanelRight.Enabled = layerBound;
		commandPanelDouble.Enabled = layerBound;
		// With no layer, cell alignment is available for table ids of 2 and above except 29 and
		// 30.
		cellAlignCommand.Enabled = currentLayer != null || (currentTableId >= 2 && currentTableId != 30 && currentTableId != 29);
		addRecordCommand.Enabled = singleRow && currentLayer == null;
		commandExport.Enabled = grid.Rows.Count > 0;
		commandCopy.Enabled = mainForm.IsSwmmEngine();
		commandPaste.Enabled = mainForm.IsSwmmEngine();
		if (commandClose.Enabled && currentLayer != null && currentLayer.ParentLayer is TGIS_LayerWFS)
		{
			commandSave.Enabled = (commandClose.Enabled = false);
		}
	}

	/// <summary>
	/// True when every selected cell lies in one row; rowIndex is taken from the first selected
	/// cell even when the result is false. Example: three cells in row 4 of a ten-column grid
	/// return true with rowIndex 4.
	/// </summary>
	private bool TryGetSingleRow(out int rowIndex)
	{
		rowIndex = -1;
		try
		{
			DataGridViewSelectedCellCollection selectedCells = grid.SelectedCells;
			if (!grid.Visible || selectedCells == null || selectedCells.Count == 0)
			{
				return false;
			}
			rowIndex = selectedCells[0].RowIndex;
			if (selectedCells.Count == 1)
			{
				return true;
			}
			// More cells than columns cannot all fit in one row, so the scan is skipped.
			if (selectedCells.Count > grid.Columns.Count)
			{
				return false;
			}
			for (int i = 1; i < selectedCells.Count; i++)
			{
				if (selectedCells[i].RowIndex != rowIndex)
				{
					return false;
				}
			}
		}
		catch
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Column twin of TryGetSingleRow; more selected cells than rows means several columns.
	/// </summary>
	private bool TryGetSingleColumn(out int columnIndex)
	{
		columnIndex = -1;
		try
		{
			DataGridViewSelectedCellCollection selectedCells = grid.SelectedCells;
			if (!grid.Visible || selectedCells == null || selectedCells.Count == 0)
			{
				return false;
			}
			columnIndex = selectedCells[0].ColumnIndex;
			if (selectedCells.Count == 1)
			{
				return true;
			}
			if (selectedCells.Count > grid.Rows.Count)
			{
				return false;
			}
			for (int i = 1; i < selectedCells.Count; i++)
			{
				if (selectedCells[i].ColumnIndex != columnIndex)
				{
					return false;
				}
			}
		}
		catch
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Aborts, changing nothing, if a pending cell edit cannot be committed. Otherwise clears
	/// columns and binding, shows the no-data label, resets the layer, table id and sync flag, and
	/// optionally empties the gallery.
	/// </summary>
	public void ResetGrid(bool clearGallery)
	{
		if (!TryCommitGridEdit())
		{
			return;
		}
		ScrollGridToLeftEdge();
		grid.Columns.Clear();
		grid.DataSource = null;
		grid.Update();
		grid.Visible = false;
		lblNoDataSet.Visible = true;
		((Control)contentPanel).Visible = false;
		currentLayer = null;
		currentTableId = -1;
		isSynchronized = true;
		ClearObjectView();
		LayoutSideBar();
		if (clearGallery)
		{
			galleryPanel.Items.Clear();
		}
		((Control)cellColorPalette).Enabled = false;
		cellColorPalette.Reset();
		SetInfoText("", -1);
	}

	/// <summary>
	/// Reloads asynchronously only when showing the selection and the main form's current vector
	/// layer has the same name as the displayed layer.
	/// </summary>
	public void RefreshIfSelected()
	{
		if (mainForm.GetCurrentLayer() != null && currentLayer != null && mainForm.GetCurrentLayer() is TGIS_LayerVector && mainForm.GetCurrentLayer().Name == currentLayer.Name && commandPanelRight.Checked)
		{
			RefreshLayerAsync(currentLayer);
		}
	}

	/// <summary>
	/// An empty selection clears the clipboard. A single non-blank cell is copied as text, and a
	/// blank one shows a message. Larger selections copy through the grid's clipboard content, and
	/// the finally block restores any hidden column and the row headers even on error.
	/// </summary>
	public void CopySelection()
	{
		DataGridViewSelectedCellCollection selectedCells = grid.SelectedCells;
		if (selectedCells == null || selectedCells.Count == 0)
		{
			Clipboard.Clear();
			return;
		}
		DataGridViewColumn dataGridViewColumn = null;
		try
		{
			if (selectedCells.Count == 1)
			{
				if (selectedCells[0].Value != null && selectedCells[0].Value.ToString().Trim().Length != 0)
				{
					Clipboard.SetText(selectedCells[0].Value.ToString());
				}
				else
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7864"), MessageBoxIcon.Hand);
				}
			}
			else
			{
				// For non-layer tables the default-name column is hidden so it is left out of the
				// copied text.
				if (!IsGisLayerBound())
				{
					dataGridViewColumn = grid.Columns[GetDefaultName()];
					if (dataGridViewColumn != null)
					{
						dataGridViewColumn.Visible = false;
					}
				}
				grid.RowHeadersVisible = false;
				// commandRefresh chooses whether header text is included.
				if (commandRefresh.Checked)
				{
					grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
				}
				else
				{
					grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
				}
				DataObject clipboardContent = grid.GetClipboardContent();
				// The copy mode is set only for the GetClipboardContent call and returned to
				// Disable right after.
				grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
				Clipboard.SetText(clipboardContent.GetText());
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (dataGridViewColumn != null)
			{
				dataGridViewColumn.Visible = true;
			}
			grid.RowHeadersVisible = true;
		}
	}

	/// <summary>
	/// Rebuilds the style objects from the current palette. Each is a clone, so editing it leaves
	/// the grid defaults unchanged. headerCellStyle goes onto every existing column header, and
	/// alternateCellStyle supplies the grey look used by MakeColumnReadOnly.
	/// </summary>
	public void ApplyTheme()
	{
		try
		{
			NUIManager.ApplyPalette(this);
			AppHelpers.ApplyPaletteToGrid(grid);
			headerCellStyle = grid.ColumnHeadersDefaultCellStyle.Clone();
			headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			highlightHeaderStyle = grid.ColumnHeadersDefaultCellStyle.Clone();
			highlightHeaderStyle.BackColor = NUIManager.Palette.HighlightDark;
			highlightHeaderStyle.ForeColor = NUIManager.Palette.HighlightText;
			highlightHeaderStyle.SelectionBackColor = NUIManager.Palette.HighlightDark;
			highlightHeaderStyle.SelectionForeColor = NUIManager.Palette.HighlightText;
			highlightHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				DataGridViewColumn dataGridViewColumn = grid.Columns[i];
				dataGridViewColumn.HeaderCell.Style = headerCellStyle;
			}
			alternateCellStyle = grid.DefaultCellStyle.Clone();
			alternateCellStyle.ForeColor = Color.Gray;
			alternateCellStyle.SelectionForeColor = Color.LightGray;
			alternateCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			headerPanel.ApplyPalette();
			NUIManager.ApplyPalette((Control)galleryPanel);
			((Control)galleryPanel).BackColor = mainForm.galleryBackColor;
			layerGallery.ApplyPalette();
			rowLayout.ApplyPalette();
			this.BackColor = NUIManager.Palette.ControlDark;
			((Control)pnlMain).BackColor = NUIManager.Palette.Control;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// False when the grid reports no selected-cell collection.
	/// </summary>
	public bool HasSelection()
	{
		DataGridViewSelectedCellCollection selectedCells = grid.SelectedCells;
		if (selectedCells != null)
		{
			return selectedCells.Count > 0;
		}
		return false;
	}

	/// <summary>
	/// Needs both at least one selected cell and text on the clipboard.
	/// </summary>
	public bool CanCopySelection()
	{
		DataGridViewSelectedCellCollection selectedCells = grid.SelectedCells;
		if (selectedCells != null && selectedCells.Count != 0)
		{
			if (!AppHelpers.ClipboardHasText())
			{
				return false;
			}
			return true;
		}
		return false;
	}
}
