/*
 * Imports records into one target vector layer, either shapes from a source layer or rows from a
 * table, by mapping source columns onto the target's fields. The constructor classifies the target
 * and builds one ReportField per offered target field; setting a source then binds each mapping to
 * a column of the same name. ImportShapes and ImportRows then walk the source, updating the target
 * shape whose name matches a record's id or creating a new shape, plus a model object on project
 * layers. ValidateImportTarget must run before ImportShapes, because it builds activeMappings,
 * which ImportShapes reads. Chosen columns are stored per user in the registry and offered again
 * by UpdateLayerNames.
 */
using Microsoft.Win32;
using PCSWMM;
using PCSWMM.EPANET;
using PCSWMM.LyrProp;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.RTL;

internal partial class LayerImportItem
{
	private FormMain formMain;

	/// <summary>
	/// The owning ImportToLayers object; it supplies NoMatchValue, ConfirmationText, the coordinate
	/// column names and the table reader, and it collects pending layer names and report lines.
	/// </summary>
	private ImportToLayers owner;

	/// <summary>
	/// Log that Report appends to; ImportRows and ImportShapes assign it before anything is
	/// reported.
	/// </summary>
	private StringBuilder report;

	internal TGIS_LayerVector TargetLayer;

	/// <summary>
	/// Field configurations of the target layer; their names are kept out of targetFields, and they
	/// are passed on so that expression fields are recomputed after values are written; reloaded
	/// before each import.
	/// </summary>
	private List<TField> cachedFields;

	private bool isProjectLayer;

	private bool isNodeLayer;

	private bool isLinkLayer;

	private bool isAreaLayer;

	private bool isArmLayer;

	/// <summary>
	/// Position of the target's name among the main form's layer names; this index selects the
	/// layer kind, the name index and the field definitions.
	/// </summary>
	private int layerIndex;

	/// <summary>
	/// Index into the project's object Lists: equal to layerIndex when IsEpanetEngine holds,
	/// otherwise layerIndex plus 3; CreateProjectObject switches on it.
	/// </summary>
	private int objectListIndex;

	private bool hasWholeWorldShape;

	/// <summary>
	/// Offered target fields, keyed by caption (or by attribute name when there is no caption) and
	/// holding the attribute name; keys compare case-insensitively.
	/// </summary>
	private Dictionary<string, string> targetFields;

	/// <summary>
	/// Caption to units text; AppendDescription adds the units to mapping labels.
	/// </summary>
	private Dictionary<string, string> fieldDescriptions;

	/// <summary>
	/// One mapping per targetFields entry, in the same order as the grid rows; Expression holds the
	/// chosen source column, or owner.NoMatchValue when the field is not mapped.
	/// </summary>
	private List<ReportField> fieldMappings;

	/// <summary>
	/// Mappings used by the current import: built by BuildActiveMappings for shapes and by
	/// BuildRowMappings for rows.
	/// </summary>
	private List<ReportField> activeMappings;

	/// <summary>
	/// Attribute name of the field matched as the name field in BuildMappings; null while none has
	/// matched.
	/// </summary>
	private string nameFieldName;

	/// <summary>
	/// Source column mapped to the name field, set by HasIdColumn; null when that field is
	/// unmapped.
	/// </summary>
	private string idColumnName;

	/// <summary>
	/// Position in fieldMappings of the name field, or -1; GetXFieldIndex returns it.
	/// </summary>
	private int nameMappingIndex;

	internal StyleSettings Options;

	internal int CreatedCount;

	internal int UpdatedCount;

	internal bool HasImported;

	/// <summary>
	/// Source column name to column position; filled from a source layer, a data reader, or
	/// cleared.
	/// </summary>
	private Dictionary<string, int> columnIndexes;

	internal TGIS_LayerVector SourceLayer;

	internal TGIS_LayerVector SecondarySourceLayer;

	internal string SourceXColumn;

	internal string SourceYColumn;

	/// <summary>
	/// Running Y coordinate for rows that lack a Y value or a link end node; each use advances it
	/// by spacing, so placeholders do not overlap.
	/// </summary>
	private double nextOffset;

	/// <summary>
	/// Step passed to ImportRows: side of generated squares, length of generated arcs and gap
	/// between placeholder positions.
	/// </summary>
	private double spacing;

	/// <summary>
	/// Fields returned by FormImport.GetIdFields; a mapping whose field is listed gets IsIncluded2,
	/// and ApplyValue then replaces separator characters in its values.
	/// </summary>
	private Dictionary<string, string> existingFields;

	/// <summary>
	/// Mapping whose Expression is the id column, if any; GetShapeId evaluates it instead of
	/// reading the raw attribute.
	/// </summary>
	private ReportField idMapping;

	/// <summary>
	/// Snapshot of the mappings, taken by StartSelectionFilter and reapplied by ApplySavedEntry.
	/// </summary>
	private LayerImportEntry savedEntry;

	private bool filterToSelection;

	private string unnamedText;

	private string renamedFormat;

	private string changesHeaderFormat;

	private string changeLineFormat;

	private string fromNodeKey;

	private string toNodeKey;

	private string createdFormat;

	/// <summary>
	/// Target field names that limit which mappings ApplySelectionFilter resets while
	/// filterToSelection is on.
	/// </summary>
	private Dictionary<string, int> selectionFilter;

	internal int GetLayerIndex()
	{
		return layerIndex;
	}

	internal bool GetHasWholeWorldShape()
	{
		return hasWholeWorldShape;
	}

	internal List<ReportField> GetFieldMappings()
	{
		return fieldMappings;
	}

	internal int GetXFieldIndex()
	{
		return nameMappingIndex;
	}

	/// <summary>
	/// Order matters here: owner is needed by BuildMappings for NoMatchValue, InitializeLayerKind
	/// sets layerIndex before BuildTargetFields reads it, and BuildTargetFields sets isNodeLayer,
	/// which CreateMapping reads to flag the X and Y mappings.
	/// </summary>
	internal LayerImportItem(TGIS_LayerVector targetLayer, ImportToLayers importToLayers)
	{
		owner = importToLayers;
		formMain = AppContext.MainForm;
		TargetLayer = targetLayer;
		cachedFields = LayerFieldConfig.GetCachedFields(TargetLayer);
		nameMappingIndex = -1;
		columnIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		InitializeLayerKind();
		BuildTargetFields();
		BuildMappings();
		Options = new StyleSettings();
		CreatedCount = 0;
		UpdatedCount = 0;
		HasImported = false;
		// Report texts are fetched once here and used as format strings by ApplyValue,
		// GetNodePoint and CreateFromShape.
		unnamedText = Localizer2.GetLocalizedString("372");
		renamedFormat = Localizer2.GetLocalizedString("373");
		changesHeaderFormat = Localizer2.GetLocalizedString("374");
		changeLineFormat = Localizer2.GetLocalizedString("375");
		fromNodeKey = Localizer2.GetLocalizedString("383");
		toNodeKey = Localizer2.GetLocalizedString("385");
		createdFormat = Localizer2.GetLocalizedString("366");
	}

	/// <summary>
	/// Rebuilds fields and mappings without resetting the layer kind, so every column choice
	/// returns to owner.NoMatchValue until a rebind.
	/// </summary>
	internal void RefreshMappings()
	{
		BuildTargetFields();
		BuildMappings();
	}

	public override string ToString()
	{
		return ((TGIS_Layer)TargetLayer)?.Name;
	}

	/// <summary>
	/// Classifies the target before any field work; the node, link and area flags are set true
	/// later, only in BuildTargetFields.
	/// </summary>
	private void InitializeLayerKind()
	{
		isNodeLayer = (isLinkLayer = (isAreaLayer = false));
		layerIndex = formMain.GetLayerNameIndex(((TGIS_Layer)TargetLayer).Name);
		if (formMain.IsEpanetEngine())
		{
			objectListIndex = layerIndex;
		}
		else
		{
			// Outside EPANET the project Lists hold three entries ahead of the layer objects, so
			// for example layer index 0 maps to list 3, which CreateProjectObject treats as
			// subcatchments.
			objectListIndex = layerIndex + 3;
		}
		isProjectLayer = formMain.IsValidLayerType(layerIndex);
		isArmLayer = (formMain.GetRunoffSettings().IsSubcatchmentLayer(TargetLayer));
		// True when FindFirst finds any shape in the whole-world extent, that is, when the target
		// already holds a shape.
		hasWholeWorldShape = (TargetLayer.FindFirst(TGIS_Utils.GisWholeWorld()) != null);
	}

	/// <summary>
	/// Builds targetFields from the engine's field definitions or the layer's field names, adds the
	/// layer's own fields, removes read-only and configured fields, then sets one kind flag and
	/// removes that kind's fields.
	/// </summary>
	private void BuildTargetFields()
	{
		targetFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		// Model field names, used only to keep the loop below from adding a model attribute a
		// second time under its plain name.
		Dictionary<string, string> modelFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		if (formMain.IsEpanetEngine())
		{
			// The water-distribution layers' fields are those of their object group, as the layer's field configuration takes them.
			FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(formMain.GetLayerTypeIndex(TargetLayer));
			FieldCatalog.AddFieldNames(definitions, targetFields, false);
			FieldCatalog.AddFieldNames(definitions, modelFields, true);
			FieldCatalog.AddFieldUnits(definitions, ref fieldDescriptions);
		}
		else
		{
			FieldCatalog.GetLayerFieldNames(TargetLayer, ref targetFields, false);
			FieldCatalog.GetLayerFieldNames(TargetLayer, ref modelFields, true);
			FieldCatalog.GetFieldUnits(GetLayerIndex(), ref fieldDescriptions);
		}
		// The target's own fields (a user layer's, or one just added with "+") are offered too,
		// except the model fields (listed above, computed, or left out below), the expression
		// fields and the result fields that the layer's field configuration adds.
		LayerFieldConfig targetConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(TargetLayer);
		// Example: a user field "Owner" that is not a model field, not already offered, not in
		// cachedFields and not a results field is offered as "Owner" to "Owner".
		foreach (TGIS_FieldInfo info in LayerUtils.GetActiveFields(TargetLayer))
		{
			if (!modelFields.ContainsValue(info.Name) && !targetFields.ContainsKey(info.Name) && !cachedFields.Exists(field => field.Name == info.Name) && targetConfig.FindFieldAny(info.Name)?.IsResults != true)
			{
				targetFields.Add(info.Name, info.Name);
			}
		}
		// An exception here leaves targetFields and the kind flags as they were at that point.
		try
		{
			RemoveExistingFields();
			// Checked in this order, so at most one flag is set per call: area first (layer 0
			// under SWMM or a runoff subcatchment layer), then node, then link.
			if ((layerIndex == 0 && formMain.IsSwmmEngine()) || formMain.GetRunoffSettings().IsSubcatchmentLayer(TargetLayer))
			{
				isAreaLayer = true;
				RemoveAreaFields();
			}
			else if (formMain.IsLayerTypeEnabled(layerIndex))
			{
				isNodeLayer = true;
				RemoveNodeFields();
			}
			else if (formMain.IsLayerTypeExtended(layerIndex))
			{
				isLinkLayer = true;
				RemoveLinkFields();
			}
		}
		catch
		{
		}
	}

	private void RemoveLinkFields()
	{
		// By caption and by name: without its caption text the field goes by its name.
		RemoveField(ControlRulesProperty.GetControlRulesItem());
		string fieldName;
		// Layer 5 under SWMM also loses conduit definition 28 by caption.
		if (formMain.IsSwmmEngine() && GetLayerIndex() == 5)
		{
			fieldName = FieldCatalog.ConduitFields()[28].CaptionText;
			if (targetFields.ContainsKey(fieldName))
			{
				targetFields.Remove(fieldName);
			}
		}
		if (formMain.IsEpanetEngine())
		{
			fieldName = SimpleRuleManager.GetRuleInfo().CaptionText;
			if (targetFields.ContainsKey(fieldName))
			{
				targetFields.Remove(fieldName);
			}
		}
	}

	/// <summary>
	/// For SWMM node layers, takes out the rim elevation field and junction definition 8, then puts
	/// them back directly after the InvertElev entry, where AddRimElevationButton expects them in
	/// the grid.
	/// </summary>
	private void RemoveNodeFields()
	{
		if (formMain.IsSwmmEngine() && isNodeLayer)
		{
			targetFields.Remove(Localizer2.GetLocalizedString("346"));
			targetFields.Remove(Localizer2.GetLocalizedString("347"));
			FieldCatalog.FieldDefinition definition = FieldCatalog.GetJunctionFields()[8];
			RemoveField(definition);
			RemoveField(FieldCatalog.GetRimElevationDefinition());
			// The rebuilt dictionary only ever receives adds, so its entries enumerate in
			// insertion order, and that order is what BuildMappings and the grid follow.
			Dictionary<string, string> previousFields = targetFields;
			targetFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			foreach (KeyValuePair<string, string> item in previousFields)
			{
				// Skips a key that was already inserted, such as a caption put in after
				// InvertElev, so Add does not throw on a duplicate.
				if (!targetFields.ContainsKey(item.Key))
				{
					targetFields.Add(item.Key, item.Value);
					if (AppHelpers.EqualsIgnoreCaseTrimmed(item.Value, "InvertElev"))
					{
						string rimField = FieldCatalog.GetRimElevationDefinition().CaptionText;
						targetFields.Add(rimField, "RimElev");
						// Layer 2 gets the rim elevation field only; other node layers also get
						// definition 8 after it.
						if (layerIndex != 2)
						{
							targetFields.Add(definition.CaptionText, definition.ShortName);
						}
					}
				}
			}
		}
		else if (formMain.IsEpanetEngine() && GetLayerIndex() == 0)
		{
			RemoveField(ModelConstants.JunctionColumnList()[8]);
		}
	}

	/// <summary>
	/// Removes a definition under both of its possible keys, caption and short name; an absent key
	/// is ignored.
	/// </summary>
	private void RemoveField(FieldCatalog.FieldDefinition definition)
	{
		if (targetFields.ContainsKey(definition.CaptionText))
		{
			targetFields.Remove(definition.CaptionText);
		}
		if (targetFields.ContainsKey(definition.ShortName))
		{
			targetFields.Remove(definition.ShortName);
		}
	}

	/// <summary>
	/// For layer 0 under SWMM, moves definitions 8 and 51 directly after the Area entry. Example:
	/// keys Name, Area, Width become Name, Area, caption 8, caption 51, Width; AddAreaButton relies
	/// on this order.
	/// </summary>
	private void RemoveAreaFields()
	{
		// X and Y go by caption, or by name where the caption text is absent.
		RemoveField(FieldCatalog.GetSubcatchmentFields()[1]);
		RemoveField(FieldCatalog.GetSubcatchmentFields()[2]);
		if (layerIndex == 0 && formMain.IsSwmmEngine())
		{
			RemoveField(FieldCatalog.GetSubcatchmentFields()[24]);
			RemoveField(FieldCatalog.GetSubcatchmentFields()[23]);
			FieldCatalog.FieldDefinition definition = FieldCatalog.GetSubcatchmentFields()[8];
			RemoveField(definition);
			RemoveField(FieldCatalog.GetSubcatchmentFields()[51]);
			Dictionary<string, string> previousFields = targetFields;
			targetFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			foreach (KeyValuePair<string, string> item in previousFields)
			{
				if (!targetFields.ContainsKey(item.Key))
				{
					targetFields.Add(item.Key, item.Value);
					if (AppHelpers.EqualsIgnoreCaseTrimmed(item.Value, "Area"))
					{
						targetFields.Add(definition.CaptionText, definition.ShortName);
						// The variable is reused, so it holds definition 51 for the second Add.
						definition = FieldCatalog.GetSubcatchmentFields()[51];
						targetFields.Add(definition.CaptionText, definition.ShortName);
					}
				}
			}
		}
	}

	/// <summary>
	/// Drops the layer's read-only fields, then every configured field, looked up by long name or,
	/// when that is empty, by name.
	/// </summary>
	private void RemoveExistingFields()
	{
		Dictionary<string, string> excluded = null;
		FieldCatalog.GetReadOnlyFieldNames(TargetLayer, ref excluded);
		foreach (string item in excluded.Keys)
		{
			targetFields.Remove(item);
		}
		for (int i = 0; i < cachedFields.Count; i++)
		{
			string fieldName = cachedFields[i].LongName;
			if (string.IsNullOrEmpty(fieldName))
			{
				fieldName = cachedFields[i].Name;
			}
			if (targetFields.ContainsKey(fieldName))
			{
				targetFields.Remove(fieldName);
			}
		}
	}

	/// <summary>
	/// Every mapping starts unmapped; the name field is found by comparing each key with
	/// owner.ConfirmationText, or with "Name" when that text is empty.
	/// </summary>
	private void BuildMappings()
	{
		fieldMappings = new List<ReportField>();
		foreach (KeyValuePair<string, string> field in targetFields)
		{
			ReportField item = CreateMapping(AppendDescription(field.Key), owner.NoMatchValue, field.Value);
			// If no key matches, nameMappingIndex keeps its previous value, because
			// RefreshMappings does not reset it to -1.
			// Without its caption text the name field goes by its attribute name (FieldCatalog.GetLayerFieldNames).
			if (AppHelpers.EqualsIgnoreCaseTrimmed(string.IsNullOrEmpty(owner.ConfirmationText) ? "Name" : owner.ConfirmationText, field.Key))
			{
				// The index of the entry about to be added, because the Add follows.
				nameMappingIndex = fieldMappings.Count;
				nameFieldName = field.Value;
			}
			fieldMappings.Add(item);
		}
	}

	/// <summary>
	/// Example: label "Area" with units "ha" gives "Area (ha)"; units that already end in ")" are
	/// appended as they are, so "(ha)" gives "Area(ha)". Labels with no units, or empty units, are
	/// returned unchanged.
	/// </summary>
	private string AppendDescription(string label)
	{
		if (fieldDescriptions != null && fieldDescriptions.ContainsKey(label))
		{
			string description;
			fieldDescriptions.TryGetValue(label, out description);
			if (!string.IsNullOrEmpty(description))
			{
				if (!description.EndsWith(")"))
				{
					description = " (" + description + ")";
				}
				label += description;
			}
		}
		return label;
	}

	/// <summary>
	/// Drops both sources, the options and the column indexes, and unmaps the mappings, honouring
	/// an active selection filter.
	/// </summary>
	internal void ResetImport()
	{
		SourceLayer = null;
		SecondarySourceLayer = null;
		Options = new StyleSettings();
		columnIndexes.Clear();
		SourceXColumn = "";
		SourceYColumn = "";
		ApplySelectionFilter();
	}

	/// <summary>
	/// Sets mappings back to owner.NoMatchValue; while a non-empty selection filter is on, only
	/// mappings whose field is in that filter are reset, and the rest keep their columns.
	/// </summary>
	internal void ApplySelectionFilter()
	{
		if (0 >= fieldMappings.Count)
		{
			return;
		}
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			bool inSelection = true;
			if (filterToSelection && selectionFilter != null && selectionFilter.Count > 0)
			{
				string fieldName = fieldMappings[i].FieldName;
				if (!selectionFilter.ContainsKey(fieldName))
				{
					inSelection = false;
				}
			}
			if (inSelection)
			{
				fieldMappings[i].Expression = owner.NoMatchValue;
			}
		}
	}

	/// <summary>
	/// Imports table rows: each row updates the target shape named by its id or creates a shape
	/// with generated geometry, and each change is written to log.
	/// </summary>
	internal void ImportRows(DataTable table, double step, StringBuilder log)
	{
		string layerName;
		if (isProjectLayer)
		{
			layerName = formMain.GetLongNameAt(GetLayerIndex());
		}
		else
		{
			layerName = ((TGIS_Layer)TargetLayer).Name;
		}
		// An empty table returns before any registry write or state change; layerName has been
		// computed but is not used.
		if (table == null || table.Rows.Count == 0)
		{
			return;
		}
		// Saves the column choices before importing, so they are kept even if rows fail.
		RecordRegistryValues();
		report = log;
		spacing = step;
		int i;
		// Stops at the first mapped field; when none is mapped and Options.IsEnabled is off, there
		// is nothing to write and the method returns.
		for (i = 0; i < fieldMappings.Count; i++)
		{
			string expression = fieldMappings[i].Expression;
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(expression, owner.NoMatchValue))
			{
				break;
			}
		}
		if (i >= fieldMappings.Count && !Options.IsEnabled)
		{
			return;
		}
		// With IsDirty set, every existing target shape and its model objects are removed first,
		// so all rows then become creations.
		if (Options.IsDirty)
		{
			ClearTargetLayer();
		}
		bool hasId = HasIdColumn();
		// num starts as the mapping index of the name field and is replaced by its source column
		// index. If that column is missing, flag is cleared so num is not used to index row values
		// below.
		int idColumn = GetXFieldIndex();
		if (hasId)
		{
			if (columnIndexes.ContainsKey(idColumnName))
			{
				columnIndexes.TryGetValue(idColumnName, out idColumn);
			}
			else
			{
				Report(string.Format(Localizer2.GetLocalizedString("378"), idColumnName, layerName));
				hasId = false;
			}
		}
		HasImported = true;
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("356"), layerName), table.Rows.Count, false);
		// existingFields must be loaded before BuildRowMappings, which sets IsIncluded2 from it.
		existingFields = FormImport.GetIdFields(TargetLayer);
		cachedFields = LayerFieldConfig.GetCachedFields(TargetLayer);
		BuildRowMappings();
		for (i = 0; i < table.Rows.Count; i++)
		{
			object[] itemArray = table.Rows[i].ItemArray;
			// IsHidden means update only: rows without an id are reported and skipped, and no
			// shape is created from them.
			if (Options.IsHidden)
			{
				if (hasId)
				{
					// Cleaning example: "  'J1' " is trimmed to "'J1'", loses one leading and one
					// trailing quote to give J1, is trimmed again, and has separator characters
					// replaced by underscores.
					string updateId = itemArray[idColumn].ToString();
					updateId = updateId.Trim();
					if (updateId.StartsWith("'") || updateId.StartsWith("\""))
					{
						updateId = updateId.Substring(1);
					}
					if (updateId.EndsWith("'") || updateId.EndsWith("\""))
					{
						updateId = updateId.Substring(0, updateId.Length - 1);
					}
					updateId = updateId.Trim();
					if (AppHelpers.ContainsSeparatorChars(updateId))
					{
						updateId = AppHelpers.ReplaceSeparatorsWithUnderscore(updateId);
					}
					// The comparison ignores case and surrounding spaces, so only real changes are
					// reported and written back into the row's value array, where later mappings
					// read the cleaned id.
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(updateId, itemArray[idColumn].ToString()))
					{
						Report(string.Format(Localizer2.GetLocalizedString("379"), itemArray[idColumn], updateId));
						itemArray[idColumn] = updateId;
					}
					if (updateId != "")
					{
						UpdateFromRow(itemArray, updateId, hasId);
					}
					else
					{
						Report(string.Format(Localizer2.GetLocalizedString("380"), i));
					}
				}
				else
				{
					Report(string.Format(Localizer2.GetLocalizedString("381"), SourceYColumn));
				}
			}
			else if (hasId)
			{
				// Same cleaning as above; here an id that is empty after cleaning leads to a new
				// shape instead of a report.
				string rowId = itemArray[idColumn].ToString();
				rowId = rowId.Trim();
				if (rowId.StartsWith("'") || rowId.StartsWith("\""))
				{
					rowId = rowId.Substring(1);
				}
				if (rowId.EndsWith("'") || rowId.EndsWith("\""))
				{
					rowId = rowId.Substring(0, rowId.Length - 1);
				}
				rowId = rowId.Trim();
				if (AppHelpers.ContainsSeparatorChars(rowId))
				{
					rowId = AppHelpers.ReplaceSeparatorsWithUnderscore(rowId);
				}
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(rowId, itemArray[idColumn].ToString()))
				{
					Report(string.Format(Localizer2.GetLocalizedString("379"), itemArray[idColumn], rowId));
					itemArray[idColumn] = rowId;
				}
				if (rowId != "")
				{
					UpdateFromRow(itemArray, rowId, hasId);
				}
				else
				{
					CreateFromRow(itemArray, hasId);
				}
			}
			else
			{
				CreateFromRow(itemArray, hasId);
			}
			progress.Increment(0);
		}
		progress.Finish();
		((TGIS_Layer)TargetLayer).RecalcExtent();
		VectorLayerExtensions.AssignDefaultNames(TargetLayer);
		VectorLayerExtensions.ReportSelectionResult(TargetLayer, null);
	}

	/// <summary>
	/// Uses the layer already open in the viewer under the entry's source name; otherwise opens it
	/// from the entry's path and table name.
	/// </summary>
	internal bool SetSourceLayer(LayerImportEntry entry)
	{
		TGIS_LayerVector sourceLayer = formMain.tgis_ViewerWnd_0.Get(entry.GetSourceLayer()) as TGIS_LayerVector;
		if (sourceLayer != null)
		{
			return AssignSourceLayer(sourceLayer);
		}
		return SetSourceFromPath(entry.GetLayerPath(), entry.GetTableName(), true);
	}

	/// <summary>
	/// Builds activeMappings, putting validation errors into errors, and warns when the two layers'
	/// coordinate systems differ; returns at once when CanImport fails.
	/// </summary>
	internal void ValidateImportTarget(StringBuilder errors, StringBuilder warnings)
	{
		if (!CanImport())
		{
			return;
		}
		existingFields = FormImport.GetIdFields(TargetLayer);
		BuildActiveMappings(errors);
		if (SourceLayer != null && TargetLayer != null && !((TGIS_Layer)TargetLayer).CS.IsSame(((TGIS_Layer)SourceLayer).CS))
		{
			string message = string.Format(Localizer2.GetLocalizedString("2664"), ((TGIS_Layer)TargetLayer).Name, formMain.FormatCsStatus(((TGIS_Layer)TargetLayer).CS));
			warnings.AppendLine(message);
			message = Localizer2.GetLocalizedString("8990");
			message = string.Format(message, ((TGIS_Layer)SourceLayer).Name, formMain.FormatCsStatus(((TGIS_Layer)SourceLayer).CS));
			warnings.AppendLine(message);
			warnings.AppendLine();
		}
	}

	/// <summary>
	/// Imports the shapes of SourceLayer, then of SecondarySourceLayer, into the target; needs
	/// activeMappings from ValidateImportTarget.
	/// </summary>
	internal void ImportShapes(StringBuilder log)
	{
		if (!CanImport())
		{
			return;
		}
		HasImported = true;
		report = log;
		RecordRegistryValues();
		// A multipoint source sets the target marker's SmartSize to 0.
		if (SourceLayer.DefaultShapeType == TGIS_ShapeType.MultiPoint)
		{
			((TGIS_ParamsFeature)TargetLayer.Params.Marker).SmartSize = 0;
		}
		if (Options.IsDirty)
		{
			ClearTargetLayer();
		}
		ImportFromLayer(SourceLayer);
		if (SecondarySourceLayer != null)
		{
			ImportFromLayer(SecondarySourceLayer);
			// Both sources are dropped afterwards, so another call without a new source fails
			// CanImport unless SourceYColumn is set.
			SecondarySourceLayer = null;
		}
		SourceLayer = null;
		((TGIS_Layer)TargetLayer).RecalcExtent();
		VectorLayerExtensions.AssignDefaultNames(TargetLayer);
		VectorLayerExtensions.ReportSelectionResult(TargetLayer, null);
	}

	/// <summary>
	/// Per-shape version of the row loop: IsHidden means update only; otherwise a shape with an id
	/// updates or creates, and one without an id creates.
	/// </summary>
	private void ImportFromLayer(TGIS_LayerVector source)
	{
		bool hasId = HasIdColumn();
		List<long> ids = AppHelpers.GetAllShapeIds(source);
		int count = ids.Count;
		if (count == 0)
		{
			return;
		}
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("356"), ((TGIS_Layer)TargetLayer).Name), count, false);
		// Must follow HasIdColumn, which sets idColumnName for this lookup.
		FindIdMapping();
		cachedFields = LayerFieldConfig.GetCachedFields(TargetLayer);
		for (int i = 0; i < ids.Count; i++)
		{
			TGIS_Shape shape = source.GetShape(ids[i]);
			// A shape id that returns no shape is skipped and does not advance the progress
			// counter.
			if (shape != null)
			{
				shape = shape.MakeEditable();
				if (Options.IsHidden)
				{
					if (hasId)
					{
						string updateId = GetShapeId(shape);
						if (updateId != "")
						{
							UpdateFromShape(shape, updateId);
						}
						else
						{
							report.AppendLine(string.Format(Localizer2.GetLocalizedString("358"), shape.Uid));
						}
					}
					else
					{
						report.AppendLine(string.Format(Localizer2.GetLocalizedString("359"), ((TGIS_Layer)source).Name));
					}
				}
				else if (hasId)
				{
					string shapeId = GetShapeId(shape);
					if (shapeId != "")
					{
						UpdateFromShape(shape, shapeId);
					}
					else
					{
						CreateFromShape(shape);
					}
				}
				else
				{
					CreateFromShape(shape);
				}
				progress.Increment(0);
			}
		}
		progress.Finish();
	}

	/// <summary>
	/// Exact, case-sensitive comparison with idColumnName; with no match GetShapeId reads the
	/// column directly from each shape.
	/// </summary>
	private void FindIdMapping()
	{
		idMapping = null;
		for (int i = 0; i < activeMappings.Count; i++)
		{
			if (activeMappings[i].Expression == idColumnName)
			{
				idMapping = activeMappings[i];
				return;
			}
		}
	}

	/// <summary>
	/// With Options.IsDefault, the TAG field always gets a constant mapping of Options.Text,
	/// whether or not it is mapped; other fields take part only when mapped and when Validate
	/// succeeds.
	/// </summary>
	private void BuildActiveMappings(StringBuilder errors)
	{
		activeMappings = new List<ReportField>();
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			ReportField item = fieldMappings[i];
			if (Options.IsDefault && AppHelpers.EqualsIgnoreCaseTrimmed(item.FieldName, "TAG"))
			{
				item = new ConstantReportField("TAG", item.FieldName, Options.Text);
				activeMappings.Add(item);
			}
			else if (!AppHelpers.EqualsIgnoreCaseTrimmed(item.Expression, owner.NoMatchValue))
			{
				// Mappings are shared objects, so this flag is also set on the fieldMappings
				// entry.
				item.IsIncluded2 = existingFields.ContainsKey(item.FieldName);
				string error;
				if (item.Validate(out error))
				{
					activeMappings.Add(item);
				}
				else
				{
					errors.AppendLine(error);
				}
			}
		}
	}

	/// <summary>
	/// Returns cloned configurations, marked IsNew, of the source fields that the target lacks; a
	/// source field without a configuration is skipped.
	/// </summary>
	internal List<TField> GetNewSourceFields()
	{
		List<TField> list = new List<TField>();
		if (SourceLayer != null)
		{
			bool isShapefile = TargetLayer is TGIS_LayerSHP;
			Dictionary<string, int> targetIndexes = LayerUtils.GetFieldIndexMap(TargetLayer);
			Dictionary<string, int> sourceIndexes = LayerUtils.GetFieldIndexMap(SourceLayer);
			LayerFieldConfig sourceConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(SourceLayer);
			foreach (KeyValuePair<string, int> item in sourceIndexes)
			{
				if (!targetIndexes.ContainsKey(item.Key))
				{
					// Shapefile field names hold at most ten characters, so "InvertElevation"
					// counts as present when the target has "InvertElev".
					if (isShapefile && item.Key.Length > 10)
					{
						string shortName = item.Key.Substring(0, 10);
						if (targetIndexes.ContainsKey(shortName))
						{
							continue;
						}
					}
					TField tField = sourceConfig.FindFieldAny(item.Key)?.Clone();
					if (tField != null)
					{
						tField.IsNew = true;
						list.Add(tField);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Row counterpart of BuildActiveMappings: each mapping that resolves to a column gets that
	/// column's position in ColumnIndex2, which FormatValue reads.
	/// </summary>
	private void BuildRowMappings()
	{
		activeMappings = new List<ReportField>();
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			ReportField item = fieldMappings[i];
			string column;
			int columnIndex;
			if (!TryGetColumnIndex(i, out column, out columnIndex))
			{
				continue;
			}
			if (Options.IsDefault && AppHelpers.EqualsIgnoreCaseTrimmed(item.FieldName, "TAG"))
			{
				item = new ConstantReportField(column, item.FieldName, Options.Text);
			}
			item.ColumnIndex2 = columnIndex;
			item.IsIncluded2 = existingFields.ContainsKey(item.FieldName);
			activeMappings.Add(item);
		}
	}

	/// <summary>
	/// Returns the column position for a mapped field, reports a mapped column the source lacks,
	/// and gives position 0 to an unmapped TAG that gets a constant.
	/// </summary>
	private bool TryGetColumnIndex(int mappingIndex, out string column, out int columnIndex)
	{
		columnIndex = -1;
		column = fieldMappings[mappingIndex].Expression;
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(column, owner.NoMatchValue))
		{
			if (columnIndexes.ContainsKey(column))
			{
				columnIndexes.TryGetValue(column, out columnIndex);
				return true;
			}
			Report(string.Format(Localizer2.GetLocalizedString("357"), column, ((TGIS_Layer)TargetLayer)?.Name));
		}
		else if (Options.IsDefault && AppHelpers.EqualsIgnoreCaseTrimmed(fieldMappings[mappingIndex].FieldName, "TAG"))
		{
			columnIndex = 0;
			return true;
		}
		return false;
	}

	/// <summary>
	/// On node layers, marks the mapping of attribute X with IsSorted2 and that of Y with
	/// IsGrouped2; ApplyRowMappings uses these flags to move the point.
	/// </summary>
	private ReportField CreateMapping(string label, string expression, string fieldName)
	{
		bool isX = false;
		bool isY = false;
		if (isNodeLayer)
		{
			isX = fieldName == "X";
			isY = fieldName == "Y";
		}
		ReportField mapping = new ReportField(label, expression, fieldName, TargetLayer);
		mapping.IsSorted2 = isX;
		mapping.IsGrouped2 = isY;
		return mapping;
	}

	/// <summary>
	/// Clears the model side first (the name index, the object list and the dirty mark, or the
	/// runoff shapes), then deletes every shape whose id was collected at the start; errors go to
	/// an error dialog.
	/// </summary>
	private void ClearTargetLayer()
	{
		try
		{
			if (TargetLayer == null)
			{
				return;
			}
			List<long> ids = AppHelpers.GetAllShapeIds(TargetLayer);
			if (isProjectLayer)
			{
				formMain.shapeNameIndexes[GetLayerIndex()].method_6(false);
				formMain.GetProject().Lists[objectListIndex].Clear();
				formMain.MarkLayerDirty(GetLayerIndex());
			}
			else if (isArmLayer)
			{
				formMain.GetRunoffSettings().ClearShapes();
			}
			for (int i = 0; i < ids.Count; i++)
			{
				TargetLayer.Delete(ids[i]);
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Opens a file as the source and validates its first shape; returns false when the path is the
	/// target's own path, when nothing opens, or when validation fails.
	/// </summary>
	internal bool SetSourceFromPath(string path, string layerName, bool showMessages = true)
	{
		if (TargetLayer != null && ((TGIS_Layer)TargetLayer).Path == path)
		{
			return false;
		}
		TGIS_LayerVector layer = OpenSourceLayer(path, layerName);
		if (layer == null)
		{
			return false;
		}
		// The layer is registered with the owner and tagged before validation; on failure it is
		// removed from the viewer again.
		owner.AddPendingFile(((TGIS_Layer)layer).Name);
		((TGIS_Layer)layer).TagInternal = 1;
		try
		{
			if (!ValidateSourceShapes(layer, showMessages))
			{
				formMain.DeleteLayerByName(((TGIS_Layer)layer).Name);
				return false;
			}
		}
		catch (Exception ex)
		{
			formMain.RemoveLayerIfPresent(((TGIS_Layer)layer).Name);
			FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
			return false;
		}
		return AssignSourceLayer(layer);
	}

	/// <summary>
	/// Chooses the opener by extension. .gdb and .gpkg come before the File.Exists test because a
	/// .gdb path names a directory; .mdb is passed to OpenSqlLayer and yields null here.
	/// </summary>
	private TGIS_LayerVector OpenSourceLayer(string path, string layerName)
	{
		TGIS_LayerVector result = null;
		string extension = Path.GetExtension(path);
		if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".gdb"))
		{
			FileGdbLayerLoader.OpenLayer(path, layerName);
			TGIS_Layer gdbLayer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, layerName);
			TGIS_LayerVector gdbVector = gdbLayer as TGIS_LayerVector;
			if (gdbVector != null)
			{
				result = gdbVector;
			}
			return result;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".gpkg"))
		{
			return OpenGpkgSource(path, layerName);
		}
		if (!File.Exists(path))
		{
			FormMain.AppendMessage(Localizer2.GetLocalizedString("4775") + "\r\n\t" + path);
			return null;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".mdb"))
		{
			formMain.OpenSqlLayer(path, owner);
			return null;
		}
		TGIS_Layer layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
		// When ResolveLayerDuplicate returns false, an open layer with the same name and path is
		// reused; with a different path the name clash is reported and null returned.
		if (!formMain.ResolveLayerDuplicate(ref layer))
		{
			TGIS_LayerVector existing = formMain.tgis_ViewerWnd_0.Get(layer.Name) as TGIS_LayerVector;
			if (existing != null && ((TGIS_Layer)existing).Path == path)
			{
				return existing;
			}
			FormMain.AppendMessage(string.Format(Localizer2.GetLocalizedString("228"), layer.Name));
			return null;
		}
		TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
		if (vectorLayer != null)
		{
			result = vectorLayer;
		}
		if (result != null)
		{
			formMain.AddLayerWithRefresh(result, false);
		}
		return result;
	}

	/// <summary>
	/// Opens one layer of a GeoPackage; without a layer name it takes the one named like the
	/// target, with spaces turned into underscores, or else the first. Example: target "Storage
	/// Units" looks for "Storage_Units".
	/// </summary>
	private TGIS_LayerVector OpenGpkgSource(string path, string layerName)
	{
		if (string.IsNullOrEmpty(layerName))
		{
			List<string> layerNames = new GpkgLayerImporter(path).GetLayerNames();
			string targetName = ((TGIS_Layer)TargetLayer).Name;
			// IndexOf greater than 0 means a name whose only space is its first character is left
			// as it is.
			if (targetName.IndexOf(' ') > 0)
			{
				targetName = targetName.Replace(' ', '_');
			}
			if (layerNames.Count > 0)
			{
				int layerIndex = layerNames.IndexOf(targetName);
				if (layerIndex < 0)
				{
					layerIndex = 0;
				}
				layerName = layerNames[layerIndex];
			}
		}
		ArmLayerController.ReplaceSpacesInLayerName(ref layerName);
		string prefix = LayerLoader.GetLayerPrefix(path, layerName, AppContext.MainForm.tgis_ViewerWnd_0);
		// A prefixed name already in the viewer is reported and nothing is opened, which keeps
		// layer names unique.
		if (!string.IsNullOrEmpty(prefix))
		{
			string fullName = prefix + layerName;
			if (formMain.tgis_ViewerWnd_0.Get(fullName) != null)
			{
				FormMain.AppendMessage(string.Format(Localizer2.GetLocalizedString("228"), fullName));
				return null;
			}
		}
		try
		{
			Application.DoEvents();
			GpkgLayerImporter.OpenGpkgLayer(path, layerName, prefix);
			return VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, prefix + layerName) as TGIS_LayerVector;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Sets a new primary source and rebinds all mappings to its columns; returns false, with no
	/// rebind, when the layer is already the source.
	/// </summary>
	internal bool AssignSourceLayer(TGIS_LayerVector layer)
	{
		if (SourceLayer == layer)
		{
			return false;
		}
		SourceLayer = layer;
		SecondarySourceLayer = null;
		if (isNodeLayer && layer != null)
		{
			// Node targets ask before taking a multipoint source; on Cancel the source layer is
			// removed from the viewer, though SourceLayer still refers to it.
			if (layer.DefaultShapeType == TGIS_ShapeType.MultiPoint && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("354"), ((TGIS_Layer)layer).Name, formMain.GetLayerNames()[GetLayerIndex()]), MessageButtons.OkCancel, MessageBoxIcon.Question) == DlgResult.Cancel)
			{
				formMain.DeleteLayerByName(((TGIS_Layer)layer).Name);
				return false;
			}
			// A shapefile imported into an InfiltrationLayer also opens its companion polygon
			// file, when present, as SecondarySourceLayer, which ImportShapes imports second.
			if (layer is TGIS_LayerSHP && TargetLayer is InfiltrationLayer)
			{
				string file = formMain.GetPolygonFilePath(((TGIS_Layer)layer).Path);
				if (File.Exists(file))
				{
					layer = OpenSourceLayer(file, Path.GetFileNameWithoutExtension(file));
					if (layer != null)
					{
						SecondarySourceLayer = layer;
						owner.AddPendingFile(((TGIS_Layer)layer).Name);
						((TGIS_Layer)layer).TagInternal = 1;
					}
				}
			}
		}
		LoadSourceColumns();
		return true;
	}

	private void LoadSourceColumns()
	{
		columnIndexes = LayerUtils.GetFieldIndexMap(SourceLayer);
		RebindMappings();
	}

	/// <summary>
	/// Maps each field to the source column with the same name, or else with the same label,
	/// case-insensitively and in the column's own spelling; every other field becomes unmapped.
	/// Example: field InvertElev and column "invertelev" give Expression "invertelev".
	/// </summary>
	internal void RebindMappings()
	{
		Dictionary<string, string> columns = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		foreach (string key in columnIndexes.Keys)
		{
			columns.Add(key, key);
		}
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			ReportField mapping = fieldMappings[i];
			string column;
			if (columns.ContainsKey(mapping.FieldName))
			{
				columns.TryGetValue(mapping.FieldName, out column);
				mapping.Expression = column;
			}
			else if (columns.ContainsKey(mapping.Label))
			{
				columns.TryGetValue(mapping.Label, out column);
				mapping.Expression = column;
			}
			else
			{
				mapping.Expression = owner.NoMatchValue;
			}
		}
	}

	internal void ResetColumnIndexes()
	{
		if (columnIndexes == null)
		{
			columnIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		}
		else
		{
			columnIndexes.Clear();
		}
		RebindMappings();
	}

	/// <summary>
	/// Checks only the first shape: kind-zero targets need at least three points, node targets at
	/// most one, link targets at least two. An empty source fails as well, with messages shown only
	/// when showMessages is set.
	/// </summary>
	private bool ValidateSourceShapes(TGIS_LayerVector layer, bool showMessages)
	{
		if (layer == null)
		{
			return false;
		}
		TGIS_Shape firstShape = null;
		using (TGIS_LayerVectorEnumerator enumerator = layer.Loop(TGIS_Utils.GisWholeWorld()).GetEnumerator())
		{
			if (enumerator.MoveNext())
			{
				firstShape = (TGIS_Shape)enumerator.Current;
			}
		}
		if (firstShape == null)
		{
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("349"), ((TGIS_Layer)layer).Name), MessageBoxIcon.Hand);
			}
			return false;
		}
		int numPoints = firstShape.GetNumPoints();
		if (formMain.IsKindZeroIndex(layerIndex) && numPoints < 3)
		{
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("350"), ((TGIS_Layer)layer).Name), MessageBoxIcon.Hand);
			}
			return false;
		}
		if (formMain.IsLayerTypeEnabled(layerIndex) && 1 < numPoints)
		{
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("351"), ((TGIS_Layer)layer).Name), MessageBoxIcon.Hand);
			}
			return false;
		}
		if (formMain.IsLayerTypeExtended(layerIndex) && numPoints < 2)
		{
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("352"), ((TGIS_Layer)layer).Name), MessageBoxIcon.Hand);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// True with a target and a source layer or a Y column set; project and runoff layers also need
	/// a name field mapping.
	/// </summary>
	internal bool CanImport()
	{
		if (TargetLayer == null)
		{
			return false;
		}
		if (SourceLayer == null && string.IsNullOrEmpty(SourceYColumn))
		{
			return false;
		}
		if (isProjectLayer || isArmLayer)
		{
			if (GetXFieldIndex() >= 0)
			{
				return GetXFieldIndex() < fieldMappings.Count;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Also sets idColumnName, or clears it, so callers must call this before they read that field.
	/// </summary>
	internal bool HasIdColumn()
	{
		idColumnName = null;
		bool result = false;
		if (GetXFieldIndex() >= 0 && GetXFieldIndex() < fieldMappings.Count)
		{
			string idColumn = fieldMappings[GetXFieldIndex()].Expression;
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(idColumn, owner.NoMatchValue))
			{
				result = true;
				idColumnName = idColumn;
			}
		}
		return result;
	}

	/// <summary>
	/// Applies one source shape to the target shape whose name equals id; when none exists it
	/// creates one, unless Options.IsHidden or Options.IsSelected is set.
	/// </summary>
	private void UpdateFromShape(TGIS_Shape sourceShape, string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return;
		}
		// Example: "J 1" becomes "J_1"; a leading space, at index 0, does not trigger the
		// replacement.
		if (id.IndexOf(" ") > 0)
		{
			id = id.Replace(' ', '_');
		}
		TGIS_Shape targetShape = FindTargetShape(id);
		if (targetShape == null)
		{
			if (!Options.IsHidden && !Options.IsSelected)
			{
				CreateFromShape(sourceShape);
			}
			else
			{
				Report(string.Format(Localizer2.GetLocalizedString("370"), id, ((TGIS_Layer)TargetLayer).Name));
			}
			return;
		}
		// Locked targets are left as they are and are not counted as updated.
		if (Options.IsLocked)
		{
			return;
		}
		if (Options.IsSelected && !targetShape.IsSelected)
		{
			Report(string.Format(Localizer2.GetLocalizedString("371"), id, ((TGIS_Layer)TargetLayer).Name));
			return;
		}
		// With IsEnabled the geometry is copied too, and a node's model position and links follow
		// the moved shape.
		if (Options.IsEnabled)
		{
			formMain.gclass27_0.CopyShapeGeometry(sourceShape, ref targetShape, true);
			if (isNodeLayer)
			{
				TBaseNode node = formMain.GetActiveProject().LookupNode(objectListIndex, id);
				if (node != null)
				{
					node.SyncPositionFromShape(targetShape);
					node.SaveLinks();
				}
			}
		}
		ApplyShapeMappings(sourceShape, targetShape, true, cachedFields);
		UpdatedCount++;
	}

	/// <summary>
	/// Project and runoff layers look up by name through the main form; other layers use an
	/// attribute query that must match exactly one shape. Example: id O'Brien queries
	/// Name='O''Brien' when nameFieldName is Name.
	/// </summary>
	private TGIS_Shape FindTargetShape(string id)
	{
		TGIS_Shape result;
		if (isProjectLayer)
		{
			result = formMain.FindShape(layerIndex, id);
		}
		else if (isArmLayer)
		{
			result = formMain.GetRunoffSettings().GetShape(id);
		}
		else
		{
			result = null;
			List<long> ids = VectorLayerExtensions.GetShapeIdsByExpression(TargetLayer, string.Format("{0}='{1}'", nameFieldName, id.Replace("'", "''")));
			if (ids.Count == 1)
			{
				result = TargetLayer.GetShape(ids[0]);
				result = result.MakeEditable();
			}
		}
		return result;
	}

	/// <summary>
	/// Shape creation tries the default type, then the default type with the default dimension,
	/// then the source's type, taking the first non-null result.
	/// </summary>
	private void CreateFromShape(TGIS_Shape sourceShape)
	{
		try
		{
			TGIS_Shape createdShape = TargetLayer.CreateShape(TargetLayer.DefaultShapeType);
			if (createdShape == null)
			{
				createdShape = TargetLayer.CreateShape(TargetLayer.DefaultShapeType, TargetLayer.DefaultDimension);
			}
			if (createdShape == null)
			{
				createdShape = TargetLayer.CreateShape(sourceShape.ShapeType);
			}
			formMain.gclass27_0.CopyShapeGeometry(sourceShape, ref createdShape, false);
			TGIS_Shape newShape = createdShape.MakeEditable();
			bool reportChanges;
			// Project and runoff layers get their values in two silent passes around
			// CreateProjectObject: the first lets the new model object read them, the second
			// restores any that the defaults overwrote. Other layers get one reported pass.
			if (!isProjectLayer && !isArmLayer)
			{
				reportChanges = true;
			}
			else
			{
				CopyName(sourceShape, newShape);
				ApplyShapeMappings(sourceShape, newShape, false, null);
				CreateProjectObject(newShape);
				reportChanges = false;
			}
			ApplyShapeMappings(sourceShape, newShape, reportChanges, cachedFields);
			CreatedCount++;
			string newName;
			if (nameFieldName != null)
			{
				newName = AppHelpers.GetShapeFieldString(newShape, nameFieldName);
			}
			else
			{
				newName = null;
			}
			if (newName != null && newName != "")
			{
				Report(string.Format(createdFormat, newName, ((TGIS_Layer)TargetLayer).Name));
			}
		}
		catch (Exception ex)
		{
			// An exception stops this shape only; its message goes to the log and the import goes
			// on.
			Report(ex.Message);
		}
	}

	/// <summary>
	/// Only the first TAG mapping counts.
	/// </summary>
	internal bool HasTagMapping()
	{
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			ReportField item = fieldMappings[i];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(item.FieldName, "TAG"))
			{
				return !AppHelpers.EqualsIgnoreCaseTrimmed(item.Expression, owner.NoMatchValue);
			}
		}
		return false;
	}

	private void CopyName(TGIS_Shape sourceShape, TGIS_Shape targetShape)
	{
		string value = GetShapeId(sourceShape);
		targetShape.SetField(nameFieldName, value);
	}

	/// <summary>
	/// Evaluates the id through idMapping when FindIdMapping found one, otherwise reads the
	/// idColumnName attribute.
	/// </summary>
	private string GetShapeId(TGIS_Shape shape)
	{
		string result;
		if (idMapping != null)
		{
			result = idMapping.EvaluateShape(shape, out _);
		}
		else
		{
			result = AppHelpers.GetShapeFieldString(shape, idColumnName);
		}
		return result;
	}

	/// <summary>
	/// Writes every active mapping into targetShape; change lines are grouped under a header that
	/// carries the target's current name, or the unnamed text.
	/// </summary>
	private void ApplyShapeMappings(TGIS_Shape sourceShape, TGIS_Shape targetShape, bool reportChanges, List<TField> fields)
	{
		// With no active mappings the method returns before the expression fields are recomputed.
		if (activeMappings == null || activeMappings.Count == 0)
		{
			return;
		}
		bool headerWritten = false;
		bool hasName = true;
		sourceShape = sourceShape.MakeEditable();
		targetShape = targetShape.MakeEditable();
		string name;
		if (nameFieldName != null)
		{
			name = AppHelpers.GetShapeFieldString(targetShape, nameFieldName);
		}
		else
		{
			name = null;
		}
		if (string.IsNullOrEmpty(name))
		{
			name = unnamedText;
			hasName = false;
		}
		for (int i = 0; i < activeMappings.Count; i++)
		{
			ReportField mapping = activeMappings[i];
			string error;
			string value = mapping.EvaluateShape(sourceShape, out error);
			// A mapping that fails to evaluate is skipped; its error is logged only when
			// reportChanges is set.
			if (error != null)
			{
				if (reportChanges)
				{
					Report(error);
				}
			}
			else
			{
				ApplyValue(targetShape, mapping, value, reportChanges, hasName, name, ref headerWritten);
			}
		}
		ShapeExtensions.ApplyExpressionFields(targetShape, fields);
		if (reportChanges && headerWritten)
		{
			Report("");
		}
	}

	/// <summary>
	/// Writes one value and returns true only when the field actually changed, which
	/// ApplyRowMappings uses to tell whether X or Y was written.
	/// </summary>
	private bool ApplyValue(TGIS_Shape shape, ReportField mapping, string value, bool reportChanges, bool hasName, string name, ref bool headerWritten)
	{
		bool result = false;
		string fieldName = mapping.FieldName;
		string currentValue = AppHelpers.GetShapeFieldString(shape, fieldName);
		// Values of id fields have separator characters replaced; a cleaned Name also changes the
		// header name, though only within this call.
		if (mapping.IsIncluded2 && AppHelpers.ContainsSeparatorChars(value))
		{
			string cleanedValue = AppHelpers.ReplaceSeparatorsWithUnderscore(value);
			if (reportChanges)
			{
				Report(string.Format(renamedFormat, fieldName, value, mapping.Expression, cleanedValue));
			}
			value = cleanedValue;
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
			{
				name = value;
			}
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "TAG") && AppHelpers.ContainsSeparatorChars(value))
		{
			string cleanedTag = AppHelpers.ReplaceSeparatorsWithUnderscore(value);
			value = cleanedTag;
		}
		// Equal values, compared without case or surrounding spaces, are not written, though the
		// model page may still be updated.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(currentValue, value))
		{
			if (hasName && isProjectLayer && Options.Style != formMain.GIStable.GetViewModel())
			{
				formMain.ModelBridge.UpdatePage(GetLayerIndex(), fieldName, name, Options.Style);
			}
			return false;
		}
		// An empty value never clears the Name field.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name") && value == "")
		{
			return false;
		}
		bool failed = false;
		try
		{
			shape.SetField(fieldName, value);
			if (hasName && isProjectLayer && Options.Style != formMain.GIStable.GetViewModel())
			{
				formMain.ModelBridge.UpdatePage(GetLayerIndex(), fieldName, name, Options.Style);
			}
			result = true;
		}
		catch
		{
			failed = true;
		}
		if (reportChanges)
		{
			if (!headerWritten)
			{
				Report(string.Format(changesHeaderFormat, name));
				headerWritten = true;
			}
			// Change line example: field padded to 20 characters, old value padded to 5, then the
			// new value; a failed write adds an error line under it.
			Report(string.Format(changeLineFormat, AppHelpers.PadWithSpaces(20, fieldName), AppHelpers.PadWithSpaces(5, currentValue), value));
			if (failed)
			{
				Report($"Error: '{value}' is invalid for field '{fieldName}'.");
			}
		}
		return result;
	}

	/// <summary>
	/// Row counterpart of UpdateFromShape: geometry is not copied here; only mapped X and Y values
	/// move a node, through ApplyRowMappings.
	/// </summary>
	private void UpdateFromRow(object[] row, string id, bool hasId)
	{
		if (!(id == "") && TargetLayer != null)
		{
			if (id.IndexOf(" ") > 0)
			{
				id = id.Replace(' ', '_');
			}
			TGIS_Shape targetShape = FindTargetShape(id);
			if (targetShape == null)
			{
				if (!Options.IsHidden && !Options.IsSelected)
				{
					CreateFromRow(row, hasId);
				}
				else
				{
					Report(string.Format(Localizer2.GetLocalizedString("370"), id, ((TGIS_Layer)TargetLayer).Name));
				}
			}
			else if (Options.IsLocked)
			{
			}
			else if (Options.IsSelected && !targetShape.IsSelected)
			{
				Report(string.Format(Localizer2.GetLocalizedString("371"), id, ((TGIS_Layer)TargetLayer).Name));
			}
			else
			{
				ApplyRowMappings(row, targetShape, true, cachedFields);
				UpdatedCount++;
			}
		}
	}

	/// <summary>
	/// Creates a shape from a row, placing it at the row's coordinates, at the end nodes' centroids
	/// for links, or at placeholder positions.
	/// </summary>
	private void CreateFromRow(object[] row, bool hasId)
	{
		string shapeId = "";
		try
		{
			if (TargetLayer == null)
			{
				return;
			}
			bool missingNode = false;
			int idColumn = GetXFieldIndex();
			// The id column's position replaces the mapping index held in idColumn.
			if (idColumn >= 0 && idColumn < row.Length && hasId)
			{
				if (columnIndexes.ContainsKey(idColumnName))
				{
					columnIndexes.TryGetValue(idColumnName, out idColumn);
					shapeId = row[idColumn].ToString();
				}
				else
				{
					Report(string.Format(Localizer2.GetLocalizedString("378"), idColumnName, ((TGIS_Layer)TargetLayer).Name));
				}
			}
			double x = 0.0;
			double y = 0.0;
			if (isNodeLayer || isAreaLayer)
			{
				x = GetCoordinate(row, shapeId, true);
				y = GetCoordinate(row, shapeId, false);
			}
			TGIS_Shape newShape = TargetLayer.CreateShape(TargetLayer.DefaultShapeType);
			if (newShape == null)
			{
				newShape = TargetLayer.CreateShape(TargetLayer.DefaultShapeType, TargetLayer.DefaultDimension);
			}
			// The extent stays locked while the points are added and is unlocked once the geometry
			// is complete.
			newShape.Lock(TGIS_Lock.Extent);
			if (isNodeLayer)
			{
				AddPoint(newShape, x, y);
			}
			else if (isAreaLayer)
			{
				AddSquare(newShape, x, y);
			}
			else if (isLinkLayer)
			{
				newShape.AddPart();
				newShape.AddPoint(GetNodePoint(fromNodeKey, row, ref missingNode));
				newShape.AddPoint(GetNodePoint(toNodeKey, row, ref missingNode));
				// A link with a missing end node moves nextOffset up by one spacing, so the next
				// placeholder link does not overlap this one.
				if (missingNode)
				{
					nextOffset += spacing;
				}
			}
			else
			{
				AddDefaultGeometry(newShape, row);
			}
			newShape.Unlock();
			newShape = newShape.MakeEditable();
			if (!string.IsNullOrEmpty(shapeId))
			{
				newShape.SetField("Name", shapeId);
			}
			// Same two-pass scheme as CreateFromShape, except that the first pass is reported and
			// the second is silent.
			if (!isProjectLayer && !isArmLayer)
			{
				ApplyRowMappings(row, newShape, true, cachedFields);
			}
			else
			{
				ApplyRowMappings(row, newShape, true, null);
				CreateProjectObject(newShape);
				ApplyRowMappings(row, newShape, false, cachedFields);
			}
			CreatedCount++;
			shapeId = ((newShape != null) ? ShapeExtensions.GetName(newShape) : null);
			if (shapeId != "")
			{
				Report(string.Format(Localizer2.GetLocalizedString("366"), shapeId, ((TGIS_Layer)TargetLayer).Name));
			}
		}
		catch (Exception ex)
		{
			// Unlike CreateFromShape, errors here go to an error dialog, not to the log.
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Geometry for layers that are not project node, area or link layers; no name is passed, so
	/// bad coordinates are not reported. Shape types other than point, polygon and arc get no
	/// points.
	/// </summary>
	private void AddDefaultGeometry(TGIS_Shape shape, object[] row)
	{
		double x = GetCoordinate(row, null, true);
		double y = GetCoordinate(row, null, false);
		if (TargetLayer.DefaultShapeType == TGIS_ShapeType.Point)
		{
			AddPoint(shape, x, y);
		}
		else if (TargetLayer.DefaultShapeType == TGIS_ShapeType.Polygon)
		{
			AddSquare(shape, x, y);
		}
		else if (TargetLayer.DefaultShapeType == TGIS_ShapeType.Arc)
		{
			shape.AddPart();
			shape.AddPoint(new TGIS_Point(x, y));
			shape.AddPoint(new TGIS_Point(x + spacing, y));
		}
	}

	/// <summary>
	/// Node layers also store the coordinates in their X and Y attributes.
	/// </summary>
	private void AddPoint(TGIS_Shape shape, double x, double y)
	{
		shape.AddPart();
		shape.AddPoint(new TGIS_Point(x, y));
		if (isNodeLayer)
		{
			shape.SetField("X", x);
			shape.SetField("Y", y);
		}
	}

	/// <summary>
	/// Square of side spacing around (x, y). Example: spacing 10 at (100, 200) gives (105,195),
	/// (105,205), (95,205) and (95,195).
	/// </summary>
	private void AddSquare(TGIS_Shape shape, double x, double y)
	{
		double halfSize = spacing / 2.0;
		shape.AddPart();
		shape.AddPoint(new TGIS_Point(x + halfSize, y - halfSize));
		shape.AddPoint(new TGIS_Point(x + halfSize, y + halfSize));
		shape.AddPoint(new TGIS_Point(x - halfSize, y + halfSize));
		shape.AddPoint(new TGIS_Point(x - halfSize, y - halfSize));
	}

	/// <summary>
	/// Finds the mapped column for the end-node key, reads the node name from the row and returns
	/// that node's centroid from any layer; on failure it returns a placeholder on the nextOffset
	/// row.
	/// </summary>
	private TGIS_Point GetNodePoint(string fieldName, object[] row, ref bool missing)
	{
		TGIS_Point result = new TGIS_Point(0, 0);
		string text = fieldName;
		int i;
		for (i = 0; i < fieldMappings.Count; i++)
		{
			ReportField item = fieldMappings[i];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(item.FieldName, fieldName))
			{
				fieldName = item.Expression;
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, owner.NoMatchValue))
				{
					break;
				}
			}
		}
		if (i < fieldMappings.Count)
		{
			int columnIndex = -1;
			if (columnIndexes.ContainsKey(fieldName))
			{
				columnIndexes.TryGetValue(fieldName, out columnIndex);
			}
			if (columnIndex < 0)
			{
				missing = true;
			}
			else
			{
				string nodeName = row[columnIndex].ToString();
				TGIS_Shape nodeShape = formMain.gclass27_0.FindShapeInAnyLayer(nodeName);
				if (nodeShape == null)
				{
					missing = true;
				}
				else
				{
					result = nodeShape.Centroid();
				}
			}
		}
		else
		{
			missing = true;
		}
		// missing may already be true on entry: once the from node was not found, the to node also
		// takes its placeholder. Example: spacing 10, nextOffset 30 gives (0,30) and (10,30).
		if (missing)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text, Localizer2.GetLocalizedString("383")))
			{
				result = new TGIS_Point(0.0, nextOffset);
			}
			else
			{
				result = new TGIS_Point(spacing, nextOffset);
			}
		}
		return result;
	}

	/// <summary>
	/// Reads X from the owner.ReportTitleText column, or else "X", and Y from
	/// owner.ReportHeaderText, or else "Y"; bad values are reported only when name is given.
	/// </summary>
	private double GetCoordinate(object[] row, string name, bool isX)
	{
		double coordinate = 0.0;
		bool missing = true;
		int columnIndex = -1;
		string columnName;
		if (isX)
		{
			columnName = owner.ReportTitleText;
			if (columnIndexes.ContainsKey(owner.ReportTitleText))
			{
				columnIndexes.TryGetValue(owner.ReportTitleText, out columnIndex);
			}
			else if (columnIndexes.ContainsKey("X"))
			{
				columnIndexes.TryGetValue("X", out columnIndex);
			}
		}
		else
		{
			columnName = owner.ReportHeaderText;
			if (columnIndexes.ContainsKey(owner.ReportHeaderText))
			{
				columnIndexes.TryGetValue(owner.ReportHeaderText, out columnIndex);
			}
			else if (columnIndexes.ContainsKey("Y"))
			{
				columnIndexes.TryGetValue("Y", out columnIndex);
			}
		}
		if (0 <= columnIndex)
		{
			try
			{
				coordinate = Convert.ToDouble(row[columnIndex]);
				missing = false;
			}
			catch
			{
				if (name != null)
				{
					Report(string.Format(Localizer2.GetLocalizedString("382"), name, columnName, row[columnIndex]));
				}
			}
		}
		// Fallbacks: area layers use the position of the node that their mapping points to; a
		// missing X is 0; a missing Y takes nextOffset and advances it. Example: spacing 10 with
		// no coordinate columns puts nodes at (0,0), (0,10), (0,20).
		if (missing)
		{
			if (isAreaLayer)
			{
				missing = false;
				TGIS_Point nodePoint = GetNodePoint(Localizer2.GetLocalizedString("384"), row, ref missing);
				coordinate = ((!isX) ? nodePoint.Y : nodePoint.X);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(columnName, owner.ReportTitleText))
			{
				coordinate = 0.0;
			}
			else
			{
				coordinate = nextOffset;
				nextOffset += spacing;
			}
		}
		return coordinate;
	}

	/// <summary>
	/// Writes the row's values into the shape through each mapping's ColumnIndex2, then moves the
	/// point when an X or Y value actually changed.
	/// </summary>
	private void ApplyRowMappings(object[] row, TGIS_Shape shape, bool reportChanges, List<TField> fields)
	{
		bool headerWritten = false;
		bool hasName = true;
		shape = shape.MakeEditable();
		string name;
		if (nameFieldName != null)
		{
			name = AppHelpers.GetShapeFieldString(shape, nameFieldName);
		}
		else
		{
			name = null;
		}
		if (string.IsNullOrEmpty(name))
		{
			hasName = false;
			name = unnamedText;
		}
		bool positionChanged = false;
		bool hasX = false;
		bool hasY = false;
		double x = 0.0;
		double y = 0.0;
		for (int i = 0; i < activeMappings.Count; i++)
		{
			ReportField mapping = activeMappings[i];
			string value = mapping.FormatValue(row);
			if (ApplyValue(shape, mapping, value, reportChanges, hasName, name, ref headerWritten) && (mapping.IsSorted2 || mapping.IsGrouped2))
			{
				if (mapping.IsSorted2)
				{
					hasX = true;
					x = AppHelpers.ParseDoubleOrZero(value);
				}
				if (mapping.IsGrouped2)
				{
					hasY = true;
					y = AppHelpers.ParseDoubleOrZero(value);
				}
				positionChanged = true;
			}
		}
		ShapeExtensions.ApplyExpressionFields(shape, fields);
		// Only the axes that changed are replaced. Example: X written as 105.5 with Y unchanged
		// moves the point to (105.5, centroid Y).
		if (positionChanged)
		{
			TGIS_Point point = shape.Centroid();
			double newX = point.X;
			double newY = point.Y;
			if (hasX)
			{
				newX = x;
			}
			if (hasY)
			{
				newY = y;
			}
			point = new TGIS_Point(newX, newY);
			AppHelpers.SetShapePoint(shape, point);
		}
		if (reportChanges && headerWritten)
		{
			Report("");
		}
	}

	private void Report(string line)
	{
		report.AppendLine(line);
	}

	/// <summary>
	/// Takes the columns of an open reader; when names repeat, the first position is kept.
	/// Rebinding is optional, so callers can keep their current choices.
	/// </summary>
	internal void LoadColumnIndexesFromReader(DbDataReader reader, bool rebind)
	{
		columnIndexes.Clear();
		if (reader != null)
		{
			for (int i = 0; i < reader.FieldCount; i++)
			{
				string columnName = reader.GetName(i);
				if (!columnIndexes.ContainsKey(columnName))
				{
					columnIndexes.Add(columnName, i);
				}
			}
		}
		if (rebind)
		{
			RebindMappings();
		}
	}

	internal void LoadColumnIndexesFromDb()
	{
		DbDataReader reader = null;
		try
		{
			// The reader is closed in finally, even when loading fails.
			reader = owner.OpenTableReader(this);
			LoadColumnIndexesFromReader(reader, false);
		}
		finally
		{
			if (reader != null)
			{
				reader.Close();
			}
		}
	}

	internal bool HasColumn(string column)
	{
		if (columnIndexes == null)
		{
			return false;
		}
		return columnIndexes.ContainsKey(column);
	}

	/// <summary>
	/// The list starts with the no-match entry, then the source columns, then any mapped column the
	/// source lacks, so an existing choice stays selectable.
	/// </summary>
	internal List<string> GetColumnNames()
	{
		List<string> list = new List<string>();
		list.Add(owner.NoMatchValue);
		if (columnIndexes != null && columnIndexes.Count > 0)
		{
			foreach (string key in columnIndexes.Keys)
			{
				list.Add(key);
			}
		}
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			string column = fieldMappings[i].Expression;
			if (!list.Contains(column))
			{
				list.Add(column);
			}
		}
		return list;
	}

	/// <summary>
	/// Saves each mapped field's column under the target's name; nothing is saved unless a name
	/// field mapping exists.
	/// </summary>
	internal void RecordRegistryValues()
	{
		if (GetXFieldIndex() < 0 || GetXFieldIndex() >= fieldMappings.Count)
		{
			return;
		}
		string name = ((TGIS_Layer)TargetLayer).Name;
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			string column = fieldMappings[i].Expression;
			if (!string.IsNullOrEmpty(column) && !AppHelpers.EqualsIgnoreCaseTrimmed(column, owner.NoMatchValue))
			{
				string fieldName = fieldMappings[i].FieldName;
				SaveRegistryValue(name, fieldName, column);
			}
		}
	}

	/// <summary>
	/// With a source layer, stores the column under the source layer's name. Otherwise keeps a
	/// recent list with numeric value names: the new column becomes "1" and the others follow
	/// without duplicates. Example: 1=Elev, 2=Invert, then saving Invert gives 1=Invert, 2=Elev.
	/// </summary>
	private void SaveRegistryValue(string layerName, string fieldName, string column)
	{
		if (string.IsNullOrEmpty(column) || string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(layerName))
		{
			return;
		}
		try
		{
			RegistryKey registryKey = OpenRegistryKey(layerName, fieldName, true);
			if (registryKey == null)
			{
				return;
			}
			if (SourceLayer != null)
			{
				registryKey.SetValue(((TGIS_Layer)SourceLayer).Name, column);
				return;
			}
			string[] valueNames = registryKey.GetValueNames();
			if (valueNames.Length == 0)
			{
				registryKey.SetValue("1", column);
				registryKey.Close();
				return;
			}
			Dictionary<string, int> uniqueColumns = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			for (int i = 0; i < valueNames.Length; i++)
			{
				if (!IsNumeric(valueNames[i]))
				{
					continue;
				}
				string savedColumn = (string)registryKey.GetValue(valueNames[i]);
				if (!string.IsNullOrEmpty(savedColumn) && !uniqueColumns.ContainsKey(savedColumn))
				{
					uniqueColumns.Add(savedColumn, i);
				}
			}
			registryKey.SetValue("1", column);
			int valueNumber = 2;
			foreach (string key in uniqueColumns.Keys)
			{
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(key, column))
				{
					registryKey.SetValue(valueNumber.ToString() ?? "", key);
					valueNumber++;
				}
			}
			registryKey.Close();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// char.IsNumber must hold for every character; an empty name passes, since no character fails.
	/// </summary>
	private bool IsNumeric(string value)
	{
		if (value == null)
		{
			return false;
		}
		for (int i = 0; i < value.Length; i++)
		{
			if (!char.IsNumber(value[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Opens, writable, the current-user key for one layer and field under the application's Import
	/// section; it is created only when create is set.
	/// </summary>
	private RegistryKey OpenRegistryKey(string layerName, string fieldName, bool create)
	{
		string section = "Import\\";
		string name = "Software\\PCSWMM.NET\\" + section + layerName + "\\" + fieldName;
		RegistryKey registryKey = Registry.CurrentUser;
		registryKey = registryKey.OpenSubKey(name, writable: true);
		if (registryKey == null && create)
		{
			registryKey = Registry.CurrentUser;
			registryKey = registryKey.CreateSubKey(name);
		}
		return registryKey;
	}

	/// <summary>
	/// One grid row per mapping: cell 0 holds the mapping object and cell 1 its column.
	/// </summary>
	internal void FillGrid(ScrollableDataGridView grid)
	{
		grid.Rows.Clear();
		if (fieldMappings != null && fieldMappings.Count != 0)
		{
			grid.Rows.Add(fieldMappings.Count);
			for (int i = 0; i < fieldMappings.Count; i++)
			{
				grid.Rows[i].Cells[0].Value = fieldMappings[i];
				grid.Rows[i].Cells[1].Value = fieldMappings[i].Expression;
			}
			AddRimElevationButton(grid);
			AddAreaButton(grid);
		}
		else
		{
			grid.Update();
		}
	}

	/// <summary>
	/// Puts a button in the row of the rim elevation field (one below InvertElev) when ShowNotes is
	/// on, or else in the row of definition 8 (two below), following RemoveNodeFields' order;
	/// InvertElev in row 0 gets no button.
	/// </summary>
	private void AddRimElevationButton(ScrollableDataGridView grid)
	{
		if (formMain.IsSwmmEngine() && isNodeLayer && layerIndex != 2)
		{
			int rowIndex = IndexOfField("InvertElev");
			if (0 < rowIndex)
			{
				rowIndex += (formMain.ShowNotes ? 1 : 2);
				SetCellButton(grid.Rows[rowIndex].Cells[1]);
			}
		}
	}

	private void SetCellButton(DataGridViewCell cell)
	{
		CellButton button = new CellButton(cell.DataGridView);
		cell.Value = button;
		cell.Style.NullValue = button;
	}

	/// <summary>
	/// Puts a button in the row of definition 51 (two below Area) when IsMapReady, or else in the
	/// row of definition 8 (one below), following RemoveAreaFields' order.
	/// </summary>
	private void AddAreaButton(ScrollableDataGridView grid)
	{
		if (formMain.IsSwmmEngine() && layerIndex == 0)
		{
			int rowIndex = IndexOfField("Area");
			if (0 < rowIndex)
			{
				rowIndex += (formMain.IsMapReady ? 2 : 1);
				SetCellButton(grid.Rows[rowIndex].Cells[1]);
			}
		}
	}

	private int IndexOfField(string fieldName)
	{
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldMappings[i].FieldName, fieldName))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Restores saved choices: a mapped field is keyed by its column name under the source layer;
	/// an unmapped field first tries the source layer's value, then the first saved column the
	/// source has. The saved entry is applied last and wins.
	/// </summary>
	internal void UpdateLayerNames()
	{
		if (!CanImport())
		{
			return;
		}
		string name = ((TGIS_Layer)TargetLayer).Name;
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			string text = fieldMappings[i].Expression;
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, owner.NoMatchValue))
			{
				if (SourceLayer != null)
				{
					string savedColumn = GetSavedColumn(name, text);
					if (savedColumn != null)
					{
						fieldMappings[i].Expression = savedColumn;
					}
				}
				continue;
			}
			text = fieldMappings[i].FieldName;
			string savedForField = GetSavedColumn(name, text);
			if (savedForField != null)
			{
				fieldMappings[i].Expression = savedForField;
				continue;
			}
			List<string> list = GetSavedColumns(name, text);
			if (list == null || list.Count == 0)
			{
				continue;
			}
			int j;
			for (j = 0; j < list.Count && !HasColumn(list[j]); j++)
			{
			}
			if (j < list.Count)
			{
				fieldMappings[i].Expression = list[j];
			}
		}
		ApplySavedEntry();
	}

	private void ApplySavedEntry()
	{
		if (savedEntry != null && savedEntry.fieldMap.Count != 0)
		{
			savedEntry.ApplyFieldMappings(this);
		}
	}

	/// <summary>
	/// Snapshots the current mappings, then limits resets to the target layer's own fields until
	/// StopSelectionFilter is called.
	/// </summary>
	internal void StartSelectionFilter()
	{
		if (savedEntry == null)
		{
			savedEntry = new LayerImportEntry(null);
		}
		SaveEntry(savedEntry);
		selectionFilter = LayerUtils.GetFieldIndexMap(TargetLayer);
		filterToSelection = true;
	}

	internal void StopSelectionFilter()
	{
		filterToSelection = false;
		selectionFilter.Clear();
	}

	private void SaveEntry(LayerImportEntry entry)
	{
		entry?.LoadFieldMappings(fieldMappings);
	}

	/// <summary>
	/// Returns null without a source layer, because values are named after the source layer.
	/// </summary>
	private string GetSavedColumn(string layerName, string fieldName)
	{
		RegistryKey registryKey = OpenRegistryKey(layerName, fieldName, false);
		if (registryKey == null)
		{
			return null;
		}
		if (SourceLayer != null)
		{
			return (string)registryKey.GetValue(((TGIS_Layer)SourceLayer).Name);
		}
		return null;
	}

	/// <summary>
	/// Returns every stored column, numbered or not, once each in registry order; null when the key
	/// or its values are missing, and the partial list when reading throws.
	/// </summary>
	private List<string> GetSavedColumns(string layerName, string fieldName)
	{
		if (!string.IsNullOrEmpty(fieldName) && !string.IsNullOrEmpty(layerName))
		{
			List<string> list = new List<string>();
			try
			{
				RegistryKey registryKey = OpenRegistryKey(layerName, fieldName, false);
				if (registryKey == null)
				{
					return null;
				}
				string[] valueNames = registryKey.GetValueNames();
				if (valueNames.Length == 0)
				{
					return null;
				}
				Dictionary<string, int> uniqueColumns = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
				for (int i = 0; i < valueNames.Length; i++)
				{
					string savedColumn = (string)registryKey.GetValue(valueNames[i]);
					if (!string.IsNullOrEmpty(savedColumn) && !uniqueColumns.ContainsKey(savedColumn))
					{
						uniqueColumns.Add(savedColumn, i);
					}
				}
				foreach (string key in uniqueColumns.Keys)
				{
					list.Add(key);
				}
				registryKey.Close();
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}
			return list;
		}
		return null;
	}

	/// <summary>
	/// Creates the model object for a new shape from objectListIndex. Outside EPANET, list 3 gives
	/// a subcatchment, lists 4 to 7 nodes and 8 to 12 links; under EPANET, lists 0 to 2 give nodes
	/// and 3 to 5 links.
	/// </summary>
	private void CreateProjectObject(TGIS_Shape shape)
	{
		if (formMain.IsEpanetEngine())
		{
			CreateEpanetObject(shape);
			return;
		}
		if (isArmLayer)
		{
			CreateArmObject(shape);
			return;
		}
		switch (objectListIndex)
		{
		case 3:
			CreateSubcatchment(shape);
			break;
		case 4:
		case 5:
		case 6:
		case 7:
			CreateNodeObject(shape);
			break;
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
			CreateLinkObject(shape);
			break;
		}
	}

	private void CreateArmObject(TGIS_Shape shape)
	{
		formMain.GetRunoffSettings().AddShape(shape, true, cachedFields);
	}

	private void CreateEpanetObject(TGIS_Shape shape)
	{
		int index = objectListIndex;
		if (index >= 0 && index <= 2)
		{
			CreateNodeObject(shape);
		}
		else if (index >= 3 && index <= 5)
		{
			CreateLinkObject(shape);
		}
	}

	/// <summary>
	/// Adds a subcatchment with the shape's name at its centroid to list 3, unless that name is
	/// already listed; an empty name gets a new id, which is written to the shape.
	/// </summary>
	private void CreateSubcatchment(TGIS_Shape shape)
	{
		try
		{
			shape = shape.MakeEditable();
			string name = (shape != null) ? ShapeExtensions.GetName(shape) : null;
			if (AppHelpers.ContainsSeparatorChars(name))
			{
				name = AppHelpers.ReplaceSeparatorsWithUnderscore(name);
			}
			if (name == "")
			{
				name = formMain.GetProject().NewSubcatchId(false);
				shape.SetField("Name", name);
			}
			TGIS_Point centroid = ShapeExtensions.GetCentroidLocked(shape);
			TSubcatch tSubcatch = new TSubcatch(formMain.GetProject())
			{
				ID = name,
				X = centroid.X,
				Y = centroid.Y
			};
			if (!formMain.GetProject().Lists[3].ContainsKey(name))
			{
				formMain.GetProject().Lists[3].Add(tSubcatch.ID, tSubcatch);
			}
			RegisterShape(shape, 0, name);
			tSubcatch.CreateOnLayer(shape, cachedFields);
			if (formMain.GetSettingsFlag() && formMain.IsSwmmEngine())
			{
				ShapeMeasures.UpdateShapeArea(shape, null);
			}
		}
		catch
		{
		}
	}

	private void CreateLinkObject(TGIS_Shape shape)
	{
		PCSWMM.TBaseProject project = formMain.GetActiveProject();
		int listIndex = objectListIndex;
		// Field definitions are indexed by layer kind, so list indexes are shifted back by 3
		// outside EPANET.
		int layerKind = (formMain.IsEpanetEngine() ? listIndex : (listIndex - 3));
		FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerKind);
		if (definitions == null)
		{
			string message = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("368"), false);
			owner.AppendReportLine(message);
			return;
		}
		shape = shape.MakeEditable();
		string name = GetOrCreateName(shape, project, listIndex, false);
		AddLink(project, listIndex, name);
		RegisterShape(shape, layerKind, name);
		formMain.gclass27_0.OrientLinkShape(shape);
		ApplyDefaults(shape, name, definitions, listIndex, project.DefProp[listIndex].Data, report);
		if (formMain.GetSettingsFlag())
		{
			if (listIndex == 8 && formMain.IsSwmmEngine())
			{
				ShapeMeasures.UpdateShapeLength(shape, report);
			}
			else if (formMain.IsEpanetEngine() && listIndex == 3)
			{
				ShapeMeasures.UpdateShapeLength(shape, report);
			}
		}
		// After loading the model link from the shape, empty InletNode and OutletNode fields take
		// the link's Node1 and Node2.
		PCSWMM.TLink tLink = formMain.GetActiveProject().FindLinkInList(listIndex, name);
		tLink?.LoadFromShapeWithFields(shape, definitions);
		if (tLink == null)
		{
			return;
		}
		object fieldEx = shape.GetFieldEx("InletNode");
		if (__Global.VarIsNull(fieldEx) || __Global.VarIsEmpty(fieldEx))
		{
			shape.SetField("InletNode", tLink.Node1);
		}
		fieldEx = shape.GetFieldEx("OutletNode");
		if (__Global.VarIsNull(fieldEx) || __Global.VarIsEmpty(fieldEx))
		{
			shape.SetField("OutletNode", tLink.Node2);
		}
	}

	private void CreateNodeObject(TGIS_Shape shape)
	{
		int listIndex = objectListIndex;
		PCSWMM.TBaseProject project = formMain.GetActiveProject();
		// Outside EPANET the layer kind is the list index minus 3, as in CreateLinkObject.
		int layerKind = (formMain.IsEpanetEngine() ? listIndex : (listIndex - 3));
		FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerKind);
		if (definitions != null && project != null)
		{
			shape = shape.MakeEditable();
			string name = GetOrCreateName(shape, project, listIndex, true);
			AddNode(project, listIndex, name);
			RegisterShape(shape, layerKind, name);
			TGIS_Point centroid = ShapeExtensions.GetCentroidLocked(shape);
			shape.SetField("X", centroid.X);
			shape.SetField("Y", centroid.Y);
			ApplyDefaults(shape, name, definitions, listIndex, project.DefProp[listIndex].Data, report);
			// SWMM nodes get inflow definition 3 set to 1.0, and list 7 also gets every
			// seepage-loss field set to 0, before the model node reloads from the shape.
			if (formMain.IsSwmmEngine())
			{
				string fieldName = FieldCatalog.GetNodeInflowFields()[3].ShortName;
				shape.SetField(fieldName, "1.0");
				if (listIndex == 7)
				{
					for (int i = 0; i < FieldCatalog.GetSeepageLossFields().Length; i++)
					{
						fieldName = FieldCatalog.GetSeepageLossFields()[i].ShortName;
						shape.SetField(fieldName, "0");
					}
				}
			}
			formMain.GetActiveProject().LookupNode(listIndex, name)?.LoadFromShape(shape, definitions);
		}
		else
		{
			string message = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("369"), false);
			owner.AppendReportLine(message);
		}
	}

	/// <summary>
	/// Registers only the first shape for a name; a later shape with the same name is not
	/// registered.
	/// </summary>
	private void RegisterShape(TGIS_Shape shape, int layerKind, string name)
	{
		if (!formMain.shapeNameIndexes[layerKind].Contains(name))
		{
			formMain.shapeNameIndexes[layerKind].Register(shape, name);
		}
	}

	/// <summary>
	/// Adds a node only when the name is new: under EPANET list 0 gets a TJunc and other lists a
	/// TNode2, otherwise a TNode.
	/// </summary>
	private void AddNode(PCSWMM.TBaseProject project, int listIndex, string name)
	{
		if (!project.Lists[listIndex].ContainsKey(name))
		{
			PCSWMM.TBaseNode tBaseNode;
			if (formMain.IsEpanetEngine())
			{
				if (listIndex == 0)
				{
					tBaseNode = new TJunc(listIndex);
				}
				else
				{
					tBaseNode = new TNode2(listIndex);
				}
			}
			else
			{
				tBaseNode = new PCSWMM.TNode(listIndex);
			}
			tBaseNode.ID = name;
			project.Lists[listIndex].Add(tBaseNode.ID, tBaseNode);
		}
	}

	/// <summary>
	/// Writes the project defaults of the list into the shape's fields; for a pasted shape (source
	/// given) only into the fields its source has no value for.
	/// </summary>
	internal static void ApplyDefaults(TGIS_Shape shape, string name, FieldCatalog.FieldDefinition[] definitions, int listIndex, string[] defaults, StringBuilder report, TGIS_Shape source = null)
	{
		FormMain formMain = AppContext.MainForm;
		// The first three definitions are never defaulted. With a source given, a field that
		// already has a value in the source keeps it; for example a source value of 5 blocks that
		// field's default.
		for (int i = 3; i < definitions.Length; i++)
		{
			string fieldName = definitions[i].GetLayerFieldName();
			if (fieldName == "" || (source != null && AppHelpers.GetShapeFieldString(source, fieldName) != ""))
			{
				continue;
			}
			// Kind-eight lists skip definitions 23 and 28, and turn a "*" default for definitions
			// 7 and 8 into "0".
			if (formMain.IsKindEightIndex(listIndex))
			{
				switch (i)
				{
				case 23:
				case 28:
					continue;
				}
			}
			string defaultValue = defaults[i];
			if (defaultValue == null)
			{
				continue;
			}
			if (defaultValue == "*" && formMain.IsKindEightIndex(listIndex) && (i == 7 || i == 8))
			{
				defaultValue = "0";
			}
			try
			{
				shape.SetField(fieldName, defaultValue);
			}
			catch
			{
				if (report != null)
				{
					report.AppendLine(string.Format(Localizer2.GetLocalizedString("367"), defaultValue, definitions[i].CaptionText, ((TGIS_Layer)shape.Layer).Name, name));
				}
			}
		}
	}

	/// <summary>
	/// Adds a link only when the name is new: TLink2 under EPANET, otherwise TLink.
	/// </summary>
	private void AddLink(PCSWMM.TBaseProject project, int listIndex, string name)
	{
		if (!project.Lists[listIndex].ContainsKey(name))
		{
			PCSWMM.TLink tLink;
			if (formMain.IsEpanetEngine())
			{
				tLink = new TLink2(listIndex);
			}
			else
			{
				tLink = new PCSWMM.TLink(listIndex);
			}
			tLink.ID = name;
			project.Lists[listIndex].Add(tLink.ID, tLink);
		}
	}

	/// <summary>
	/// Replaces separator characters in the shape's name and writes it back; an empty name gets a
	/// new id (NewId for nodes, GenerateId for links), which is also written.
	/// </summary>
	private string GetOrCreateName(TGIS_Shape shape, PCSWMM.TBaseProject project, int listIndex, bool isNode)
	{
		string name = ShapeExtensions.GetName(shape);
		if (AppHelpers.ContainsSeparatorChars(name))
		{
			name = AppHelpers.ReplaceSeparatorsWithUnderscore(name);
			shape.SetField("Name", name);
		}
		if (name == "")
		{
			if (isNode)
			{
				name = project.NewId(listIndex, true);
			}
			else
			{
				name = project.GenerateId(listIndex, false);
			}
			shape.SetField("Name", name);
		}
		return name;
	}
}
