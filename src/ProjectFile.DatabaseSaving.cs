/*
 * Saves and loads a project's state in a SQLite database with three tables: settings rows (Name,
 * Category, Value), named binary blobs (Name, Data) and report rows (Name, Key, Value). On save,
 * AddRecord and AddTypedRecord buffer rows in the in-memory layerTable and scenarioTable.
 * FlushRecords and FlushTypedRecords then write each buffer in one transaction, while blobs and
 * text go straight to the open connection through SaveBlob. Every load method follows the same
 * pattern: open read-only, refresh columnIndexes from sqlite_master, check that the needed table
 * exists, read the settings table, and close the connection in a finally block. The shared
 * databaseConnection and columnIndexes fields must be set before the Clear, Save and Flush helpers
 * run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;


using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.User_Controls;

using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class ProjectFile
{
	private List<TField> ListFields(LayerFieldConfig fieldConfig)
	{
		// Values come out in the dictionary's enumeration order. Callers that pair this list with
		// positional @fN parameters must use the same list for the SQL and for the binding.
		return fieldConfig.GetFieldDictionary().Values.ToList<TField>();
	}

	private string BuildInsertSql(string tableName, List<TField> fields, bool includeGeometry)
	{
		// Builds the column list and the parameter list side by side so that position i of each
		// matches. For example, table Nodes with fields [A, B] and geometry gives "INSERT INTO
		// Nodes (Name, [A], [B], Geo_Data) VALUES (@name, @f0, @f1, @data)".
		string sql = string.Format("INSERT INTO {0} ({1}", tableName, "Name");
		string values = "@name";
		for (int i = 0; i < fields.Count; i++)
		{
			// Field names are wrapped in brackets so that names with spaces or reserved words
			// still form a valid column reference.
			sql = sql + ", [" + fields[i].Name + "]";
			values = values + ", @f" + i.ToString();
		}
		if (includeGeometry)
		{
			sql += ", Geo_Data";
			values += ", @data";
		}
		sql += string.Format(") VALUES ({0})", values);
		return sql;
	}

	private void BindShapeParameters(SQLiteCommand command, TGIS_Shape shape, List<TField> fields, bool includeGeometry)
	{
		// Clearing first lets one prepared command be reused for every shape. Parameters from the
		// previous shape would otherwise pile up.
		command.Parameters.Clear();
		command.Parameters.AddWithValue("@name", shape.GetField("Name"));
		for (int i = 0; i < fields.Count; i++)
		{
			string parameterName = "@f" + i.ToString();
			// The parameter index must follow the same field order used by BuildInsertSql, or
			// values land in the wrong columns.
			command.Parameters.AddWithValue(parameterName, shape.GetField(fields[i].Name));
		}
		if (includeGeometry)
		{
			command.Parameters.AddWithValue("@data", this.SerializeGeometry(shape));
		}
	}

	private object SerializeGeometry(TGIS_Shape shape)
	{
		// Each part is written as a 4-byte Int32 point count followed by that many X,Y pairs. Null
		// or empty parts are skipped with no marker, so a reader sees only the parts that had
		// points.
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
		object result;
		using (MemoryStream memoryStream = new MemoryStream())
		{
			using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
			{
				for (int i = 0; i < parts.Length; i++)
				{
					if (parts[i] != null && parts[i].Count != 0)
					{
						binaryWriter.Write(parts[i].Count);
						for (int j = 0; j < parts[i].Count; j++)
						{
							binaryWriter.Write(parts[i][j].X);
							binaryWriter.Write(parts[i][j].Y);
						}
					}
				}
			}
			// ToArray runs after the BinaryWriter has been disposed. Disposal has already flushed
			// all writes, and MemoryStream.ToArray still works on a closed stream.
			result = memoryStream.ToArray();
		}
		// The bytes are returned as object so they can be passed straight to AddWithValue as a
		// BLOB value.
		return result;
	}

	private void DropTable(string tableName)
	{
		string sql = string.Format("Drop TABLE {0}", tableName);
		this.ExecuteSql(sql);
	}

	private void ExecuteSql(string sql)
	{
		// Any SQL error is handed to HandleException and not rethrown, so callers such as the
		// Clear methods carry on after a failed statement.
		try
		{
			SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand();
			sqliteCommand.CommandText = sql;
			sqliteCommand.ExecuteNonQuery();
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
		}
	}

	private string CreateBlobsTableSql()
	{
		// Blob rows are only ever appended. Replacing a named blob needs a delete first, as
		// SaveLayerProperties does.
		return string.Format("Create TABLE {0}(Name TEXT, Data BLOB)", blobsSection);
	}

	private string CreateSettingsTableSql()
	{
		return string.Format("Create TABLE {0}(Name TEXT, Category INTEGER, Value TEXT)", SettingsSectionKey);
	}

	/// <summary>
	/// Column names are made unique with a case-insensitive dictionary. "Name" is seeded first, so a
	/// field called Name is not added a second time.
	/// </summary>
	private string BuildCreateTableSql(string tableName, List<TField> fields, bool includeGeometry)
	{
		// The values stored here are never read. Only the case-insensitive key check matters, and
		// it drops a later field whose name differs only in case from an earlier one.
		Dictionary<string, int> columnTypes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		string sql = string.Format("Create TABLE {0}(Name TEXT", tableName);
		columnTypes.Add("Name", 8);
		for (int i = 0; i < fields.Count; i++)
		{
			if (!columnTypes.ContainsKey(fields[i].Name))
			{
				columnTypes[fields[i].Name] = i;
				// The SQL type text comes from the field's type and decimal setting. The column
				// name is bracketed for the same reason as in BuildInsertSql.
				string column = ViewerExtensions.GetFieldTypeName(fields[i].FieldType, fields[i].NewDecimal);
				column = string.Format(", [{0}] {1}", fields[i].Name, column);
				sql += column;
			}
		}
		// The geometry column is last and is only present when requested, matching the trailing
		// @data parameter of BuildInsertSql.
		if (includeGeometry)
		{
			sql += ", Geo_Data Blob)";
		}
		else
		{
			sql += ")";
		}
		return sql;
	}

	private string UserFieldsTableName(string layerName)
	{
		return this.GetTableName(layerName) + "_User_Fields";
	}

	private string ResultsTableName(string layerName)
	{
		return this.GetTableName(layerName) + "_Results";
	}

	private Dictionary<string, int> LoadTableNames()
	{
		// Case-insensitive keys let the section checks elsewhere match a table regardless of how
		// its name was cased when created. Only the keys are used.
		Dictionary<string, int> tableNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		string commandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
		SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand();
		sqliteCommand.CommandText = commandText;
		SQLiteDataReader sqliteDataReader = sqliteCommand.ExecuteReader();
		while (sqliteDataReader.Read())
		{
			string tableName = sqliteDataReader.GetString(0);
			// Add would throw on a repeated key. SQLite table names are unique ignoring case, so
			// each name appears once.
			tableNames.Add(tableName, 8);
		}
		return tableNames;
	}

	private void OpenReadWrite()
	{
		// Opens a writable connection on DatabasePath. The connection replaces any earlier one
		// held in databaseConnection, so callers close the previous connection first through
		// CloseConnection.
		this.databaseConnection = new SQLiteConnection(string.Format("Data Source={0}; Version = 3; New = True; Compress = True; ", this.DatabasePath));
		// ParseViaFramework makes System.Data.SQLite parse the connection string with the
		// framework's standard connection-string rules.
		this.databaseConnection.ParseViaFramework = true;
		this.databaseConnection.Open();
	}

	private void OpenReadOnly()
	{
		// Read-only mode is used by every load path, so loading can never change the file.
		this.databaseConnection = new SQLiteConnection(string.Format("Data Source={0}; Version = 3; Mode = ReadOnly; Compress = True; ", this.DatabasePath));
		this.databaseConnection.ParseViaFramework = true;
		this.databaseConnection.Open();
	}

	private void CloseConnection()
	{
		// The null check lets CloseConnection run in finally blocks even when opening failed or
		// never happened. The field always ends up null.
		if (this.databaseConnection != null)
		{
			this.databaseConnection.Close();
			this.databaseConnection.Dispose();
			// A forced collection runs after disposal so that any finalizable objects still tied
			// to the connection are released.
			GC.Collect();
		}
		this.databaseConnection = null;
	}

	private void ClearBlobs()
	{
		// Relies on columnIndexes having been filled by LoadTableNames for this file. If it is
		// stale, the method may try to create a table that already exists, and ExecuteSql reports
		// the error.
		if (this.columnIndexes.ContainsKey(blobsSection))
		{
			this.ExecuteSql("DELETE from Blobs");
			return;
		}
		this.ExecuteSql(this.CreateBlobsTableSql());
	}

	private void ClearSettings()
	{
		// Same rule as ClearBlobs: existing rows are deleted, otherwise the table is created
		// empty. In both cases the save then starts from an empty settings table.
		if (this.columnIndexes.ContainsKey(SettingsSectionKey))
		{
			this.ExecuteSql("DELETE from Settings");
			return;
		}
		this.ExecuteSql(this.CreateSettingsTableSql());
	}

	private void ClearReports()
	{
		if (this.columnIndexes.ContainsKey(reportsSection))
		{
			this.ExecuteSql("DELETE from Reports");
			return;
		}
		// The column order here (Name, Key, Value) must match the insert in FlushTypedRecords.
		string sql = string.Format("Create TABLE {0}(Name TEXT, Key TEXT, Value Text)", reportsSection);
		this.ExecuteSql(sql);
	}

	/// <summary>
	/// These steps write straight to the blobs table, so the blobs table must exist on the open
	/// connection before this runs.
	/// </summary>
	private void SaveAllSections()
	{
		this.SaveCoordinateSystem();
		this.SaveDataSources();
		this.SaveAllLayerProperties();
		this.SaveGraphSettings();
		this.SaveScriptSettings();
	}

	private void SaveProject()
	{
		// The header goes first and the layer paths follow. Layer keys are 1-based: three layers
		// give keys LayerKeyPrefix+"1" through LayerKeyPrefix+"3".
		this.SaveHeaderInfo();
		for (int i = 0; i < this.LayerPaths.Count; i++)
		{
			string key = LayerKeyPrefix + (i + 1).ToString();
			this.AddRecord(SecondaryShapeType, key, this.LayerPaths[i]);
		}
		this.SaveTemplatesAndScripts();
		// Each panel writes under its own category number, so the loader can tell their records
		// apart.
		this.mainForm.GetLayerPanel().WriteSettings(this, 2);
		// Network, results and statistics settings are only saved when a network is loaded. The
		// results-related parts also require the SWMM engine.
		if (FormMain.IsNetworkLoaded)
		{
			this.mainForm.GetNetworkPanel().WriteSettings(this, 3);
			if (FormMain.IsCompactMode)
			{
				this.mainForm.GetTablePanel().WriteSettings(this, 4, 6);
			}
			if (this.mainForm.IsSwmmEngine())
			{
				this.mainForm.GetResultsPanel().WriteSettings(this, 5);
				if (FormMain.HasResults)
				{
					this.mainForm.GetStatisticsPanel().WriteSettings(this, 1);
					ProjectFile.WriteLegendEntries(this, SettingIndex36, this.analysisSteps);
				}
				if (this.mainForm.ScenarioManager != null)
				{
					this.mainForm.ScenarioManager.SaveSettings(this);
				}
				this.mainForm.ModelBridge.ReportSettings.WriteSettings(this);
				this.SaveSummaryItems();
			}
		}
		if (this.mainForm.IsSwmmEngine())
		{
			this.mainForm.ModelBridge.CalibrationSettings.SaveSettings(this, SettingIndex50);
			this.mainForm.GetRunoffSettings().WriteSettings(this, 7);
		}
		this.WriteScenarioSettings(8);
		this.WriteOutputSettings(9);
		// The map panel writes under two categories, 10 and SettingIndex49.
		this.RegisterHandlers();
		this.mainForm.MapPanel.WriteSettings(this, 10, SettingIndex49);
		this.SaveRecordSets();
		this.SaveItemSettings();
		this.SaveProfiles(this.mainForm.GetActiveProject());
		this.SaveCustomRecords();
	}

	private void SaveCustomRecords()
	{
		ProjectFile.SectionCursor cursor;
		cursor.owner = this;
		cursor.index = 0;
		if (this.mainForm.HydraulicPanel.GetSections() == null)
		{
			return;
		}
		// Starts at section 8, so the first eight hydraulic sections are never saved here. The
		// cursor is passed by ref, so its index carries on across all sections.
		for (int i = 8; i < this.mainForm.HydraulicPanel.GetSections().Length; i++)
		{
			this.SaveCustomRecord(this.mainForm.HydraulicPanel.GetSections()[i].GetName(), ref cursor);
		}
	}

	internal void SaveFirstTextRecord(StringBuilder builder)
	{
		this.SaveText(uncertaintyKey, builder.ToString());
	}

	internal void SaveSecondTextRecord(StringBuilder builder)
	{
		this.SaveText(dataSourceKey, builder.ToString());
	}

	private void SaveProfiles(TBaseProject project)
	{
		ProjectFile.ProfileCursor cursor = new ProjectFile.ProfileCursor();
		cursor.owner = this;
		cursor.index = 0;
		// Nothing is written when there are no profiles. A null Profiles dictionary is treated
		// like an empty one.
		if (project.Profiles == null || project.Profiles.Count == 0)
		{
			return;
		}
		List<TProfileFavorite> profiles = new List<TProfileFavorite>();
		using (Dictionary<string, TProfileFavorite>.ValueCollection.Enumerator enumerator = project.Profiles.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ProjectFile.ProfileEntry entry = new ProjectFile.ProfileEntry();
				entry.cursor = cursor;
				entry.profile = enumerator.Current;
				// Shared profiles are skipped. Only the project's own profiles are written and
				// collected for the later EPANET pass.
				if (!entry.profile.IsShared)
				{
					string record = entry.profile.ToRecord();
					if (record != null)
					{
						// The key suffix comes from entry.cursor.index, which is advanced only
						// after a record is actually written.
						this.AddRecord(SettingIndex43, ProjectFile.LocationKey + entry.cursor.index.ToString(), entry.profile.Name + "=" + record);
						int nextIndex = entry.cursor.index;
						entry.cursor.index = nextIndex + 1;
					}
					entry.profile.Properties.WriteSavedProfile(new Action<string>(entry.WriteProperty), entry.profile.ProfileLineName);
					profiles.Add(entry.profile);
				}
			}
		}
		// The extra property records in category SettingIndex44 are only produced for the EPANET
		// engine and only when at least one profile was written.
		if (AppContext.MainForm.IsEpanetEngine() && profiles.Count > 0)
		{
			this.ReadProfileProperties(profiles, new Action<string, string>(this.SaveProfileRecord));
		}
	}

	private void SaveProfileRecord(string name, string value)
	{
		this.AddRecord(SettingIndex44, name, value);
	}

	private void SaveLayerStyles()
	{
		// Counters are reset even when there are no favorites, so numbering restarts on every
		// save.
		GraphFavorite.ResetCounters();
		if (this.mainForm.GetGraphFavorites().Count <= 0)
		{
			return;
		}
		foreach (KeyValuePair<string, GraphFavorite> entry in this.mainForm.GetGraphFavorites())
		{
			GraphFavorite value = entry.Value;
			if (value != null)
			{
				if (!value.IsShared)
				{
					value.SaveToProject(this);
				}
			}
		}
	}

	private void SaveTemplatesAndScripts()
	{
		if (this.mainForm.GetRecentFiles() != null)
		{
			for (int i = 0; i < this.mainForm.GetRecentFiles().Count; i++)
			{
				// Keys are 0-based: two recent files give Template0 and Template1. Null or empty
				// entries are dropped by AddRecord.
				this.AddRecord(SettingIndex40, "Template" + i.ToString(), this.mainForm.GetRecentFiles()[i]);
			}
		}
		// Unlike the recent-files list, the recent-projects list is not checked for null before
		// use.
		for (int j = 0; j < this.mainForm.GetRecentProjects().Count; j++)
		{
			this.AddRecord(SettingIndex41, "Script" + j.ToString(), this.mainForm.GetRecentProjects()[j]);
		}
	}

	private void SaveNameSet(Dictionary<string, bool> names, string key)
	{
		// Each name is preceded by a tab. For example, names a and b give "\ta\tb". An empty set
		// yields an empty string, which AddRecord discards, so no record is written.
		string value = string.Empty;
		foreach (string name in names.Keys)
		{
			value = value + "\t" + name;
		}
		this.AddRecord(0, key, value);
	}

	private void SaveRecordSets()
	{
		if (this.mainForm.GetMapFavorites() == null || this.mainForm.GetMapFavorites().Count == 0)
		{
			return;
		}
		// index is passed by ref, so each MapFavorite continues the numbering left by the previous
		// one.
		int index = 0;
		foreach (MapFavorite mapFavorite in this.mainForm.GetMapFavorites().Values)
		{
			mapFavorite.WriteConfig(this, SettingIndex34, ref index);
		}
	}

	private void SaveItemSettings()
	{
		// One running index is shared by every table, so keys stay unique across all tables in
		// category SettingIndex35.
		int index = 0;
		string record = string.Empty;
		int category = SettingIndex35;
		foreach (FavoriteTable table in AppContext.MainForm.GetDefaultSettings().Values)
		{
			if (!table.IsShared)
			{
				// The number after "=" tags the record kind: 1 is the query definition, 2 the
				// filter, 3 the sort, 4 the layout, 5 the table's own record, and 6 the column
				// order.
				record = string.Concat(new string[]
				{
					table.Name,
					"=1,",
					table.IsQuery.ToString(),
					",",
					table.TableKind.ToString(),
					",",
					table.QueryText
				});
				this.AddRecord(category, ProjectFile.LocationKey + index.ToString(), record);
				index++;
				if (!string.IsNullOrEmpty(table.FilterText))
				{
					record = table.Name + "=2," + table.FilterText;
					this.AddRecord(category, ProjectFile.LocationKey + index.ToString(), record);
					index++;
				}
				if (!string.IsNullOrEmpty(table.SortText))
				{
					record = table.Name + "=3," + table.SortText;
					this.AddRecord(category, ProjectFile.LocationKey + index.ToString(), record);
					index++;
				}
				// A layout record is written only when LayoutMode is between 0 and 4. Any other
				// mode leaves no kind-4 record.
				if (table.LayoutMode >= 0 && table.LayoutMode <= 4)
				{
					record = string.Concat(new string[]
					{
						table.Name,
						"=4,",
						table.LayoutMode.ToString(),
						"-",
						table.LayoutValue.ToString()
					});
					this.AddRecord(category, ProjectFile.LocationKey + index.ToString(), record);
					index++;
				}
				string tableRecord = table.ToRecord();
				if (tableRecord != null)
				{
					this.AddRecord(category, ProjectFile.LocationKey + index.ToString(), table.Name + "=5," + tableRecord);
					index++;
				}
				record = null;
				int columnCount = 0;
				foreach (string columnName in table.ColumnOrder.Keys)
				{
					if (record == null)
					{
						record = columnName;
					}
					else
					{
						record = record + "," + columnName;
					}
					columnCount++;
					// Column names are split into records of at most ten. For example, 23 columns
					// give three "=6," records holding 10, 10 and 3 names.
					if (columnCount >= 10)
					{
						record = table.Name + "=6," + record;
						this.AddRecord(category, ProjectFile.LocationKey + index.ToString(), record);
						index++;
						record = null;
						columnCount = 0;
					}
				}
				// Writes the leftover partial chunk. When the column count is an exact multiple of
				// ten, record is already null and nothing more is written.
				if (record != null)
				{
					record = table.Name + "=6," + record;
					this.AddRecord(category, ProjectFile.LocationKey + index.ToString(), record);
					index++;
				}
			}
		}
	}

	private void SaveHeaderInfo()
	{
		// rowCount is incremented before it is written, so the stored value counts saves,
		// including this one.
		this.rowCount++;
		this.AddRecord(0, ProjectFile.SaveCountKey, this.rowCount.ToString());
		this.AddRecord(0, ProjectFile.pcswmmVersionKey, FormWelcome.GetFileVersion());
		if (this.mainForm.IsEpanetEngine())
		{
			this.AddRecord(0, ProjectFile.projectTypeKey, "EPANET");
		}
		else
		{
			this.AddRecord(0, ProjectFile.projectTypeKey, "SWMM5");
		}
		this.AddRecord(0, ProjectFile.VersionKey, 3.ToString());
		this.AddRecord(0, "CodePage", AppHelpers.DefaultEncoding().CodePage.ToString());
		bool value = this.mainForm.GetSettingsFlag();
		this.AddRecord(0, ProjectFile.AutoLengthKey, value.ToString());
		if (!string.IsNullOrEmpty(this.flowPathLabel))
		{
			this.AddRecord(0, ProjectFile.FlowPathKey, this.flowPathLabel);
		}
		// This record is always written. A null-coalesced ToString still yields the text of
		// PathwayPriority.
		this.AddRecord(0, ProjectFile.PathwayPriorityKey, this.mainForm.ModelBridge.PathwayPriority.ToString() ?? "");
		if (!string.IsNullOrEmpty(this.mainForm.ModelBridge.PathwayTag))
		{
			this.AddRecord(0, ProjectFile.PathwayTagKey, this.mainForm.ModelBridge.PathwayTag);
		}
		// The animation time is stored as an OLE Automation date number. It is written only when
		// its year is later than MinValidYear, so an unset timestamp is left out.
		if (this.GetTimestamp().Year > MinValidYear)
		{
			this.AddRecord(0, ProjectFile.AnimationTimeKey, this.GetTimestamp().ToOADate().ToString());
		}
		if (this.mainForm.GetProject() != null && this.mainForm.IsSwmmEngine())
		{
			if (!string.IsNullOrEmpty(this.mainForm.ModelBridge.RadarLayer))
			{
				this.AddRecord(0, ProjectFile.RadarLayerKey, this.mainForm.ModelBridge.RadarLayer);
			}
			if (!string.IsNullOrEmpty(this.mainForm.ModelBridge.RaingageFile))
			{
				this.AddRecord(0, ProjectFile.RaingageFileKey, this.mainForm.ModelBridge.RaingageFile);
			}
			// This value is only written for a loaded SWMM project. It reads item 10 of the
			// default properties at index SettingIndex34.
			this.AddRecord(0, "WEIR_Coeff", this.mainForm.GetProject().DefProp[SettingIndex34].Data[10]);
		}
		FormIDFOptions.TPlottingPositions plottingPositions = this.mainForm.ModelBridge.PlottingPositions;
		this.AddRecord(0, "Plotting Position", plottingPositions.ToString());
		this.SaveNameSet(this.SelectedNames, ProjectFile.ProfileGroupsKey);
		this.SaveNameSet(this.mainForm.GetTableGroups(), ProjectFile.tableGroupsKey);
		this.SaveNameSet(this.mainForm.GetGraphGroups(), ProjectFile.graphGroupsKey);
		this.SaveSimulationSettings();
		this.SaveCoordinatesAndExtent();
		this.SaveOptions();
	}

	private void SaveOptions()
	{
		LayerExporter exporter = this.mainForm.ModelBridge.Exporter;
		// All exporter options share category 28. Boolean and integer options are stored as their
		// ToString text.
		this.AddRecord(28, ProjectFile.fileNameKey, exporter.baseName);
		this.AddRecord(28, ProjectFile.folderKey, exporter.outputFolder);
		this.AddRecord(28, ProjectFile.formatKey, exporter.formatIndex.ToString());
		this.AddRecord(28, ProjectFile.ignoreEmptyLayerKey, exporter.requireFeatures.ToString());
		this.AddRecord(28, "Layers", exporter.JoinLayerNames());
		this.AddRecord(28, ProjectFile.selectedOnlyKey, exporter.selectedOnly.ToString());
		this.AddRecord(28, ProjectFile.useSingleFileKey, exporter.singleFileOutput.ToString());
		this.AddRecord(28, ProjectFile.overwriteKey, exporter.overwriteExisting.ToString());
		this.AddRecord(28, ProjectFile.currentLayerKey, exporter.includeAttributes.ToString());
		this.AddRecord(28, ProjectFile.allLayersKey, exporter.reprojectLayers.ToString());
		this.AddRecord(28, ProjectFile.swmm5LayersKey, exporter.keepSource.ToString());
	}

	private void SaveCoordinatesAndExtent()
	{
		TGIS_CSCoordinateSystem activeSystem = this.mainForm.GetActiveCoordinateSystem();
		// The coordinate system and visible extent are written as name/value pairs through
		// WriteSettingValue.
		ProjectFile.EnumerateCoordinateSystem(activeSystem, new Action<string, string>(this.WriteSettingValue));
		ProjectFile.SaveVisibleExtent(this.mainForm.GisViewer, activeSystem, new Action<string, string>(this.WriteSettingValue));
		TGIS_Extent extent = default(TGIS_Extent);
		// The model extent is written only when the layers produce one. Otherwise the four extent
		// keys are absent.
		if (this.mainForm.TryGetLayersExtent(out extent, true, false))
		{
			this.AddRecord(0, ProjectFile.modelXMaxKey, extent.XMax.ToString() ?? "");
			this.AddRecord(0, ProjectFile.modelXMinKey, extent.XMin.ToString() ?? "");
			this.AddRecord(0, ProjectFile.modelYMaxKey, extent.YMax.ToString() ?? "");
			this.AddRecord(0, ProjectFile.modelYMinKey, extent.YMin.ToString() ?? "");
		}
	}

	internal void SaveRecord(string name, string value)
	{
		this.AddRecord(SettingIndex48, name, value);
	}

	private void SaveSimulationSettings()
	{
		this.AddRecord(0, ProjectFile.DetailScenarioLabel, this.DetailScenarioText);
		this.AddRecord(0, ProjectFile.DetailBookmarkLabel, this.DetailBookmarkText);
		this.AddRecord(0, ProjectFile.DetailStyleLabel, this.DetailStyleText);
		this.AddRecord(0, ProjectFile.StatusScenarioLabel, this.StatusScenarioText);
		this.AddRecord(0, ProjectFile.StatusBookmarkLabel, this.StatusBookmarkText);
		this.AddRecord(0, ProjectFile.StatusStyleLabel, this.StatusStyleText);
	}

	internal void AddRecord(int category, string name, string value)
	{
		// Empty or null values are never stored. A reader has to supply its own default for any
		// missing key.
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		// Column order (name, category, value) must match the ItemArray indices read in
		// FlushRecords.
		this.layerTable.Rows.Add(new object[]
		{
			name,
			category,
			value
		});
	}

	internal void AddTypedRecord(string name, string key, string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		// Column order (name, key, value) must match the ItemArray indices read in
		// FlushTypedRecords.
		this.scenarioTable.Rows.Add(new object[]
		{
			name,
			key,
			value
		});
	}

	private void FlushRecords()
	{
		// Nothing happens when the buffer is missing or empty. The buffer itself is not cleared
		// here.
		if (this.layerTable == null || this.layerTable.Rows.Count == 0)
		{
			return;
		}
		try
		{
			using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
			{
				// All rows go in one transaction. If any insert throws, Commit is never reached
				// and disposing the transaction rolls back the whole batch, with the exception
				// written only to the console.
				using (SQLiteTransaction sqliteTransaction = this.databaseConnection.BeginTransaction())
				{
					sqliteCommand.CommandText = string.Format("INSERT INTO {0} (Name, Category, Value) VALUES (@name, @cate, @data)", SettingsSectionKey);
					for (int i = 0; i < this.layerTable.Rows.Count; i++)
					{
						sqliteCommand.Parameters.Clear();
						sqliteCommand.Parameters.Add("@name", DbType.String).Value = this.layerTable.Rows[i].ItemArray[0];
						sqliteCommand.Parameters.Add("@cate", DbType.Int32).Value = this.layerTable.Rows[i].ItemArray[1];
						sqliteCommand.Parameters.Add("@data", DbType.String).Value = this.layerTable.Rows[i].ItemArray[2];
						sqliteCommand.ExecuteNonQuery();
					}
					sqliteTransaction.Commit();
				}
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex);
		}
	}

	private void FlushTypedRecords()
	{
		if (this.scenarioTable == null || this.scenarioTable.Rows.Count == 0)
		{
			return;
		}
		try
		{
			using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
			{
				using (SQLiteTransaction sqliteTransaction = this.databaseConnection.BeginTransaction())
				{
					sqliteCommand.CommandText = string.Format("INSERT INTO {0} (Name, Key, Value) VALUES (@name, @key, @data)", reportsSection);
					for (int i = 0; i < this.scenarioTable.Rows.Count; i++)
					{
						sqliteCommand.Parameters.Clear();
						sqliteCommand.Parameters.Add("@name", DbType.String).Value = this.scenarioTable.Rows[i].ItemArray[0];
						sqliteCommand.Parameters.Add("@key", DbType.String).Value = this.scenarioTable.Rows[i].ItemArray[1];
						sqliteCommand.Parameters.Add("@data", DbType.String).Value = this.scenarioTable.Rows[i].ItemArray[2];
						sqliteCommand.ExecuteNonQuery();
					}
					sqliteTransaction.Commit();
				}
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex);
		}
	}

	private void SaveCoordinateSystem()
	{
		// The WKT is taken from the layer named by ObjectTypeNames[1]. Nothing is saved when that
		// layer or its coordinate system is missing.
		TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, AppConstants.ObjectTypeNames[1]);
		if (layer != null && layer.CS != null)
		{
			this.SaveText(coordinateSystemKey, layer.CS.PrettyWKT);
		}
	}

	private void SaveAllLayerProperties()
	{
		foreach (string item in this.GetLayerNames(false))
		{
			TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, item) as TGIS_LayerVector;
			if (layer != null)
			{
				LayerFieldConfig config = layer.UserObject as LayerFieldConfig;
				if (config != null)
				{
					// Each vector layer whose UserObject is a LayerFieldConfig gets one blob named
					// layer name + "_props". Other layers are skipped.
					this.SaveBlob(layer.Name + "_props", config.ToBytes());
				}
			}
		}
	}

	/// <summary>
	/// Saves a single layer's properties outside a full project save. It opens and closes its own
	/// connection, so it must not be called while another connection is held in databaseConnection.
	/// </summary>
	internal void SaveLayerProperties(PcswmmVectorLayer layer)
	{
		LayerFieldConfig config = layer.UserObject as LayerFieldConfig;
		if (config == null)
		{
			return;
		}
		try
		{
			this.OpenReadWrite();
			string tableName = layer.Name + "_props";
			this.columnIndexes = this.LoadTableNames();
			// The old blob is deleted before the insert because SaveBlob only appends. Without the
			// delete, each save would add another row with the same name.
			if (this.columnIndexes.ContainsKey(blobsSection))
			{
				using (SQLiteCommand command = this.databaseConnection.CreateCommand())
				{
					command.CommandText = string.Format("Delete from {0} where Name=@name", blobsSection);
					command.Parameters.Add("@name", DbType.String).Value = tableName;
					command.ExecuteNonQuery();
				}
			}
			else
			{
				this.ExecuteSql(this.CreateBlobsTableSql());
			}
			this.SaveBlob(tableName, config.ToBytes());
		}
		catch (Exception ex)
		{
			// Errors are shown to the user in a dialog, and the connection is still closed in
			// finally.
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			this.CloseConnection();
		}
	}

	private void SaveGraphSettings()
	{
		string summary = this.mainForm.Graph.GetDeriveTool().GetModelSummary();
		string fileName = this.SettingsFileName();
		// The summary text is stored under the name ProjectName + ".tsd.ini". SaveText skips it
		// when the summary is empty.
		this.SaveText(fileName, summary);
	}

	private void SaveScriptSettings()
	{
		try
		{
			if (this.currentScenario == null)
			{
				return;
			}
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// The writer is disposed before ToArray so that its buffered text is flushed into
				// the stream. Any failure is silently ignored and leaves no blob.
				using (StreamWriter writer = new StreamWriter(memoryStream))
				{
					this.currentScenario.WriteTo(writer);
				}
				byte[] data = memoryStream.ToArray();
				this.SaveBlob(ProjectFile.lastImportKey, data);
			}
		}
		catch
		{
		}
	}

	private string SettingsFileName()
	{
		return this.ProjectName + ".tsd.ini";
	}

	private void SaveDataSources()
	{
		ProjectFile.CalibrationState state = default(ProjectFile.CalibrationState);
		state.owner = this;
		state.source = null;
		state.layerNames = this.mainForm.GetLayerNames();
		// PrepareDataSources fills state by ref before WriteDataSources consumes it. The rendering
		// text is saved in between.
		state.hasSources = this.PrepareDataSources(ref state);
		string lines = MapFavorite.CreateDefault().SerializeToLines();
		this.SaveText(ProjectFile.renderingKey, lines);
		this.WriteDataSources(ref state);
	}

	private void SaveText(string name, string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		// Text is stored as UTF-8 bytes with no byte-order mark. Empty or null text is skipped.
		byte[] bytes = Encoding.UTF8.GetBytes(text);
		this.SaveBlob(name, bytes);
	}

	private void SaveBlob(string name, byte[] data)
	{
		// Empty data is never written, so a missing blob and an empty blob cannot be told apart.
		if (data == null || data.Length == 0)
		{
			return;
		}
		using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
		{
			sqliteCommand.CommandText = string.Format("INSERT INTO {0} (Name, Data) VALUES (@name, @data)", blobsSection);
			sqliteCommand.Parameters.Add("@name", DbType.String).Value = name;
			// The explicit size and DbType.Binary store the array as a BLOB of exactly data.Length
			// bytes.
			sqliteCommand.Parameters.Add("@data", DbType.Binary, data.Length).Value = data;
			sqliteCommand.ExecuteNonQuery();
		}
	}

	internal void LoadSettings()
	{
		// When LoadSummaryItems reports success, the database is not opened at all.
		if (this.LoadSummaryItems())
		{
			return;
		}
		try
		{
			if (File.Exists(this.DatabasePath))
			{
				this.OpenReadOnly();
				this.columnIndexes = this.LoadTableNames();
				// Settings are only read and applied when the settings table exists. A missing
				// file or table leaves current settings untouched.
				if (this.columnIndexes.ContainsKey(SettingsSectionKey))
				{
					this.LoadSettingsTable();
					this.ApplySettings();
				}
			}
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
		}
		finally
		{
			this.CloseConnection();
		}
	}

	internal void LoadRecordSets(Dictionary<string, MapFavorite> favorites)
	{
		try
		{
			if (File.Exists(this.DatabasePath))
			{
				this.OpenReadOnly();
				this.columnIndexes = this.LoadTableNames();
				if (this.columnIndexes.ContainsKey(SettingsSectionKey))
				{
					this.LoadSettingsTable();
					// Only category SettingIndex34 rows are passed on, and they fill the caller's
					// dictionary in place.
					MapFavorite.ParseLines(this.GetSettingValues(SettingIndex34).ToArray<string>(), favorites);
				}
			}
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
		}
		finally
		{
			this.CloseConnection();
		}
	}

	internal List<StyleInfo> LoadReports()
	{
		List<StyleInfo> result = new List<StyleInfo>();
		try
		{
			if (File.Exists(this.DatabasePath))
			{
				this.OpenReadOnly();
				this.columnIndexes = this.LoadTableNames();
				if (this.columnIndexes.ContainsKey(SettingsSectionKey))
				{
					this.LoadSettingsTable();
					// Styles come from the PrimaryShapeType category. An empty list is returned
					// when the file, the table or the read fails.
					List<string> values = this.GetSettingValues(PrimaryShapeType);
					result = this.ParseStyles(values, false);
				}
			}
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
		}
		finally
		{
			this.CloseConnection();
		}
		return result;
	}

	internal void LoadItemSettings(Dictionary<string, FavoriteTable> tables)
	{
		try
		{
			if (File.Exists(this.DatabasePath))
			{
				this.OpenReadOnly();
				this.columnIndexes = this.LoadTableNames();
				if (this.columnIndexes.ContainsKey(SettingsSectionKey))
				{
					this.LoadSettingsTable();
					FavoriteTable.ParseEntries(this.GetSettingValues(SettingIndex35), tables, false);
				}
			}
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
		}
		finally
		{
			this.CloseConnection();
		}
	}

	internal bool[] LoadFeatureFlags()
	{
		// Slots 0, 1 and 3 come from the settings table and slot 2 from the INI file. Every slot
		// defaults to false when its source is missing or any error occurs, since the catch is
		// empty.
		bool[] options = new bool[4];
		try
		{
			if (File.Exists(this.DatabasePath))
			{
				this.OpenReadOnly();
				this.columnIndexes = this.LoadTableNames();
				if (this.columnIndexes.ContainsKey(SettingsSectionKey))
				{
					this.LoadSettingsTable();
					options[0] = AppHelpers.ToBoolOrFalse(this.LookupSetting("Alternative Runoff", "false"));
					options[1] = AppHelpers.ToBoolOrFalse(this.LookupSetting2("2DModeling", "false"));
					options[3] = AppHelpers.ToBoolOrFalse(this.LookupSetting3("Flooding Analysis", "false"));
				}
			}
			if (File.Exists(this.IniFilePath))
			{
				IniFile iniFile = new IniFile(this.IniFilePath);
				options[2] = AppHelpers.ToBoolOrFalse(iniFile.ReadValue("Erosion", "ErosionOn", "false"));
			}
		}
		catch
		{
		}
		finally
		{
			this.CloseConnection();
		}
		return options;
	}

	internal void LoadProfiles(TBaseProject project)
	{
		try
		{
			if (File.Exists(this.DatabasePath))
			{
				this.OpenReadOnly();
				this.columnIndexes = this.LoadTableNames();
				if (this.columnIndexes.ContainsKey(SettingsSectionKey))
				{
					this.LoadSettingsTable();
					ProjectFile.ApplyProfileProperties(this.GetSettingValues(SettingIndex43), project);
				}
			}
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
		}
		finally
		{
			this.CloseConnection();
		}
	}

	private bool LoadDisplaySettings()
	{
		bool result;
		try
		{
			// No File.Exists check is made here. An open failure is reported through
			// HandleException and returns false, while a file without a settings table still
			// returns true.
			this.OpenReadOnly();
			this.columnIndexes = this.LoadTableNames();
			if (this.columnIndexes.ContainsKey(SettingsSectionKey))
			{
				this.LoadSettingsTable();
				this.mainForm.ModelBridge.CalibrationSettings.LoadSettings(new Func<string, string, string>(this.ReadSetting));
			}
			result = true;
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
			result = false;
		}
		finally
		{
			this.CloseConnection();
		}
		return result;
	}

	internal bool LoadProjectData(ArmSimulationRunner runner, TProject project)
	{
		bool result;
		try
		{
			if (File.Exists(this.DatabasePath))
			{
				this.OpenReadOnly();
				this.columnIndexes = this.LoadTableNames();
				// Blobs are loaded before settings, so a coordinate system read from the blobs can
				// take precedence when the viewer's CS is chosen below.
				if (this.columnIndexes.ContainsKey(blobsSection))
				{
					this.LoadBlobs();
				}
				if (this.columnIndexes.ContainsKey(SettingsSectionKey))
				{
					this.LoadSettingsTable();
					TGIS_ViewerBmp viewer = runner.GetViewer();
					if (this.projectCoordinateSystem != null)
					{
						viewer.CS = this.projectCoordinateSystem;
					}
					else
					{
						viewer.CS = ProjectFile.BuildCoordinateSystem(new Func<string, string>(this.ReadCoordinateSetting));
					}
					RunoffSettings.LoadSettings(runner, project, new Func<string, string, string>(this.ReadRunoffSetting), new Func<string, string, string>(this.ReadRunoffSetting));
					// Returning here still runs the finally block, so the connection is closed.
					// The method returns true only when the settings table was found.
					return true;
				}
			}
			result = false;
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
			result = false;
		}
		finally
		{
			this.CloseConnection();
		}
		return result;
	}

	internal bool ConfirmAlternativeRunoff(RunoffSettings runoffSettings, Func<bool> confirm)
	{
		bool result;
		try
		{
			this.OpenReadWrite();
			// Uses the columnIndexes left by an earlier load. This method does not call
			// LoadTableNames itself.
			if (this.columnIndexes.ContainsKey(SettingsSectionKey))
			{
				this.LoadSettingsTable();
				runoffSettings.ApplySettings(new Func<string, string, string>(this.ReadRunoffSetting2), new Func<string, string, string>(this.ReadRunoffSetting2));
				if (!runoffSettings.IsEnabled())
				{
					// Returns false only when the user declines or an error occurs. Otherwise it
					// returns true, including when alternative runoff was already enabled.
					if (!confirm())
					{
						result = false;
						return result;
					}
					runoffSettings.SetEnabled(true);
					// Stored in category 7 as the text of the bool, so it reads back as "True".
					this.UpsertSetting(7, "Alternative Runoff", runoffSettings.IsEnabled().ToString());
				}
			}
			result = true;
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
			result = false;
		}
		finally
		{
			this.CloseConnection();
		}
		return result;
	}

	private void UpsertSetting(int category, string name, string value)
	{
		try
		{
			using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
			{
				sqliteCommand.CommandText = string.Format("Select * From {0} WHERE Category = @cate AND Name = @name", SettingsSectionKey);
				sqliteCommand.Parameters.Add("@cate", DbType.Int32).Value = category;
				sqliteCommand.Parameters.Add("@name", DbType.String).Value = name;
				SQLiteDataReader sqliteDataReader = sqliteCommand.ExecuteReader();
				bool exists = sqliteDataReader.Read();
				// The reader is closed before the same command is reused. A command cannot run
				// again while its reader is still open.
				sqliteDataReader.Close();
				if (exists)
				{
					sqliteCommand.CommandText = string.Format("UPDATE {0} SET Value = @value WHERE Category = @cate AND Name = @name", SettingsSectionKey);
					// Parameters are cleared because the update and insert use different parameter
					// names (@value and @data) from the select.
					sqliteCommand.Parameters.Clear();
					sqliteCommand.Parameters.Add("@value", DbType.String).Value = value;
					sqliteCommand.Parameters.Add("@cate", DbType.Int32).Value = category;
					sqliteCommand.Parameters.Add("@name", DbType.String).Value = name;
					sqliteCommand.ExecuteNonQuery();
				}
				else
				{
					sqliteCommand.CommandText = string.Format("INSERT INTO {0} (Name, Category, Value) VALUES (@name, @cate, @data)", SettingsSectionKey);
					sqliteCommand.Parameters.Clear();
					sqliteCommand.Parameters.Add("@name", DbType.String).Value = name;
					sqliteCommand.Parameters.Add("@cate", DbType.Int32).Value = category;
					sqliteCommand.Parameters.Add("@data", DbType.String).Value = value;
					sqliteCommand.ExecuteNonQuery();
				}
			}
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
		}
	}
}
