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

/// <summary>
/// Holds one target layer's import state: the column-to-field mappings, the open source layer or
/// table columns, the import options and the created/updated counters. Call ImportShapes or
/// ImportRows once per source; each call resets the report target and rebuilds the active mappings.
/// </summary>
internal partial class LayerImportItem
{
	private FormMain formMain;

	private ImportToLayers owner;

	private StringBuilder report;

	internal TGIS_LayerVector TargetLayer;

	private List<TField> cachedFields;

	private bool isProjectLayer;

	private bool isNodeLayer;

	private bool isLinkLayer;

	private bool isAreaLayer;

	private bool isArmLayer;

	private int layerIndex;

	private int objectListIndex;

	private bool hasWholeWorldShape;

	private Dictionary<string, string> targetFields;

	private Dictionary<string, string> fieldDescriptions;

	private List<ReportField> fieldMappings;

	private List<ReportField> activeMappings;

	private string nameFieldName;

	private string idColumnName;

	private int nameMappingIndex;

	internal StyleSettings Options;

	internal int CreatedCount;

	internal int UpdatedCount;

	internal bool HasImported;

	private Dictionary<string, int> columnIndexes;

	internal TGIS_LayerVector SourceLayer;

	internal TGIS_LayerVector SecondarySourceLayer;

	internal string SourceXColumn;

	internal string SourceYColumn;

	private double nextOffset;

	private double spacing;

	private Dictionary<string, string> existingFields;

	private ReportField idMapping;

	private LayerImportEntry savedEntry;

	private bool filterToSelection;

	private string unnamedText;

	private string renamedFormat;

	private string changesHeaderFormat;

	private string changeLineFormat;

	private string fromNodeKey;

	private string toNodeKey;

	private string createdFormat;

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

	internal LayerImportItem(TGIS_LayerVector targetLayer, ImportToLayers importToLayers)
	{
		owner = importToLayers;
		formMain = AppContext.MainForm;
		TargetLayer = targetLayer;
		// Cached field list of the target layer. ImportRows and ImportFromLayer reload it, because
		// fields can be added to the layer between construction and import.
		cachedFields = LayerFieldConfig.GetCachedFields(TargetLayer);
		// -1 means no target field matched owner.ConfirmationText. CanImport then refuses project
		// and arm layers, and HasIdColumn reports no ID column.
		nameMappingIndex = -1;
		// Source column lookups are case-insensitive, so a column "name" matches a mapping
		// expression "Name".
		columnIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		// Order matters here. InitializeLayerKind sets layerIndex, which BuildTargetFields reads,
		// and BuildTargetFields sets the node, link and area flags, which BuildMappings reads
		// through CreateMapping.
		InitializeLayerKind();
		BuildTargetFields();
		BuildMappings();
		Options = new StyleSettings();
		CreatedCount = 0;
		UpdatedCount = 0;
		HasImported = false;
		unnamedText = Localizer2.GetLocalizedString("372");
		renamedFormat = Localizer2.GetLocalizedString("373");
		changesHeaderFormat = Localizer2.GetLocalizedString("374");
		changeLineFormat = Localizer2.GetLocalizedString("375");
		fromNodeKey = Localizer2.GetLocalizedString("383");
		toNodeKey = Localizer2.GetLocalizedString("385");
		// The format strings are loaded once here, so the report text follows the UI language that
		// was active when the item was created.
		createdFormat = Localizer2.GetLocalizedString("366");
	}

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
	/// Sets layerIndex, objectListIndex and the project and arm flags. It only clears the node,
	/// link and area flags; BuildTargetFields sets them again later.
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
			// Outside the EPANET engine, the project object lists are offset by 3 from the layer
			// index. For example, layer 0 uses list 3, the same list CreateSubcatchment writes to.
			// CreateLinkObject and CreateNodeObject subtract the 3 again to get the layer kind.
			objectListIndex = layerIndex + 3;
		}
		isProjectLayer = formMain.IsValidLayerType(layerIndex);
		isArmLayer = (formMain.method_11().method_3(TargetLayer));
		// This is true when the target layer has at least one shape in the whole-world extent,
		// which means the layer is not empty.
		hasWholeWorldShape = (TargetLayer.FindFirst(TGIS_Utils.GisWholeWorld()) != null);
	}

	/// <summary>
	/// Rebuilds targetFields, keyed by display label with the field name as value, and then removes
	/// the fields that must not be mapped for this kind of layer. Any exception from the removal
	/// steps is swallowed, so targetFields can end up only partly filtered.
	/// </summary>
	private void BuildTargetFields()
	{
		targetFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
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
			FieldCatalog.smethod_74(TargetLayer, ref targetFields, false);
			FieldCatalog.smethod_74(TargetLayer, ref modelFields, true);
			FieldCatalog.smethod_77(GetLayerIndex(), ref fieldDescriptions);
		}
		// The target's own fields (a user layer's, or one just added with "+") are offered too,
		// except the model fields (listed above, computed, or left out below), the expression
		// fields and the result fields that the layer's field configuration adds.
		LayerFieldConfig targetConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(TargetLayer);
		foreach (TGIS_FieldInfo info in LayerUtils.GetActiveFields(TargetLayer))
		{
			if (!modelFields.ContainsValue(info.Name) && !targetFields.ContainsKey(info.Name) && !cachedFields.Exists(field => field.Name == info.Name) && targetConfig.FindFieldAny(info.Name)?.IsResults != true)
			{
				targetFields.Add(info.Name, info.Name);
			}
		}
		try
		{
			RemoveExistingFields();
			// Area is checked first. SWMM layer 0 or an arm layer counts as an area even if it
			// would also qualify as a node or link layer.
			if ((layerIndex == 0 && formMain.IsSwmmEngine()) || formMain.method_11().method_3(TargetLayer))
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

	/// <summary>
	/// Removes link fields that are kept outside the column mapping: the control-rules field, one
	/// extra field on SWMM layer 5, and the EPANET rule field.
	/// </summary>
	private void RemoveLinkFields()
	{
		// By caption and by name: without its caption text the field goes by its name.
		RemoveField(ControlRulesProperty.GetControlRulesItem());
		string text;
		if (formMain.IsSwmmEngine() && GetLayerIndex() == 5)
		{
			text = FieldCatalog.smethod_47()[28].string_0;
			if (targetFields.ContainsKey(text))
			{
				targetFields.Remove(text);
			}
		}
		if (formMain.IsEpanetEngine())
		{
			text = SimpleRuleManager.GetRuleInfo().string_0;
			if (targetFields.ContainsKey(text))
			{
				targetFields.Remove(text);
			}
		}
	}

	/// <summary>
	/// Removes computed node fields. The SWMM branch then rebuilds the dictionary so that the
	/// rim-elevation field, and on layers other than 2 the definition-8 field, are listed directly
	/// after "InvertElev" in the mapping grid. AddRimElevationButton depends on this order.
	/// </summary>
	private void RemoveNodeFields()
	{
		if (formMain.IsSwmmEngine() && isNodeLayer)
		{
			targetFields.Remove(Localizer2.GetLocalizedString("346"));
			targetFields.Remove(Localizer2.GetLocalizedString("347"));
			FieldCatalog.FieldDefinition definition = FieldCatalog.smethod_35()[8];
			RemoveField(definition);
			RemoveField(FieldCatalog.smethod_34());
			Dictionary<string, string> dictionary = targetFields;
			// A new dictionary is built because Dictionary cannot insert entries at a chosen
			// position. Re-adding in enumeration order is the only way here to place entries after
			// a given key.
			targetFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			foreach (KeyValuePair<string, string> item in dictionary)
			{
				if (!targetFields.ContainsKey(item.Key))
				{
					targetFields.Add(item.Key, item.Value);
					if (AppHelpers.EqualsIgnoreCaseTrimmed(item.Value, "InvertElev"))
					{
						string rimField = FieldCatalog.smethod_34().string_0;
						// Add throws if the key is already there. RemoveField above has just taken
						// out both the label and the name, so the key is missing at this point.
						targetFields.Add(rimField, "RimElev");
						if (layerIndex != 2)
						{
							targetFields.Add(definition.string_0, definition.string_1);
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
	/// Removes the definition by label (string_0) and by field name (string_1), because
	/// targetFields keys can be either, depending on how smethod_74 built them.
	/// </summary>
	private void RemoveField(FieldCatalog.FieldDefinition definition)
	{
		if (targetFields.ContainsKey(definition.string_0))
		{
			targetFields.Remove(definition.string_0);
		}
		if (targetFields.ContainsKey(definition.string_1))
		{
			targetFields.Remove(definition.string_1);
		}
	}

	/// <summary>
	/// Removes the X/Y coordinate labels, because area coordinates come from GetCoordinate and not
	/// from mappings. On SWMM layer 0 it moves definitions 8 and 51 to sit right after "Area",
	/// which AddAreaButton relies on.
	/// </summary>
	private void RemoveAreaFields()
	{
		// X and Y go by caption, or by name where the caption text is absent.
		RemoveField(FieldCatalog.smethod_30()[1]);
		RemoveField(FieldCatalog.smethod_30()[2]);
		if (layerIndex == 0 && formMain.IsSwmmEngine())
		{
			RemoveField(FieldCatalog.smethod_30()[24]);
			RemoveField(FieldCatalog.smethod_30()[23]);
			FieldCatalog.FieldDefinition definition = FieldCatalog.smethod_30()[8];
			RemoveField(definition);
			RemoveField(FieldCatalog.smethod_30()[51]);
			Dictionary<string, string> dictionary = targetFields;
			targetFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			foreach (KeyValuePair<string, string> item in dictionary)
			{
				if (!targetFields.ContainsKey(item.Key))
				{
					targetFields.Add(item.Key, item.Value);
					if (AppHelpers.EqualsIgnoreCaseTrimmed(item.Value, "Area"))
					{
						targetFields.Add(definition.string_0, definition.string_1);
						// The second definition is fetched again because definition 51 was removed
						// before the rebuild. It is placed right after definition 8.
						definition = FieldCatalog.smethod_30()[51];
						targetFields.Add(definition.string_0, definition.string_1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes fields the catalog marks as excluded, and every field of the layer's cached field
	/// list, matched by long name and falling back to the short name. Only catalog fields that are
	/// not already layer fields remain.
	/// </summary>
	private void RemoveExistingFields()
	{
		Dictionary<string, string> excluded = null;
		FieldCatalog.smethod_82(TargetLayer, ref excluded);
		// This assumes smethod_82 always fills excluded. If it stays null, this throws, and the
		// empty catch in BuildTargetFields skips the removals that follow.
		foreach (string item in excluded.Keys)
		{
			targetFields.Remove(item);
		}
		for (int i = 0; i < cachedFields.Count; i++)
		{
			string text = cachedFields[i].LongName;
			if (string.IsNullOrEmpty(text))
			{
				text = cachedFields[i].Name;
			}
			if (targetFields.ContainsKey(text))
			{
				targetFields.Remove(text);
			}
		}
	}

	/// <summary>
	/// Creates one mapping per target field, all starting as "no match". It also records the name
	/// field: its position is nameMappingIndex and its field name is nameFieldName.
	/// </summary>
	private void BuildMappings()
	{
		fieldMappings = new List<ReportField>();
		foreach (KeyValuePair<string, string> field in targetFields)
		{
			ReportField item = CreateMapping(AppendDescription(field.Key), owner.NoMatchValue, field.Value);
			// If no key matches, nameMappingIndex keeps its previous value, because
			// RefreshMappings does not reset it to -1.
			// Without its caption text the name field goes by its attribute name (FieldCatalog.smethod_74).
			if (AppHelpers.EqualsIgnoreCaseTrimmed(string.IsNullOrEmpty(owner.ConfirmationText) ? "Name" : owner.ConfirmationText, field.Key))
			{
				nameMappingIndex = fieldMappings.Count;
				nameFieldName = field.Value;
			}
			fieldMappings.Add(item);
		}
	}

	private string AppendDescription(string label)
	{
		if (fieldDescriptions != null && fieldDescriptions.ContainsKey(label))
		{
			string description;
			fieldDescriptions.TryGetValue(label, out description);
			if (!string.IsNullOrEmpty(description))
			{
				// A description that already ends with ")" is appended with no space and no added
				// parentheses.
				if (!description.EndsWith(")"))
				{
					description = " (" + description + ")";
				}
				label += description;
			}
		}
		return label;
	}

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
	/// Resets mappings to "no match". While the selection filter is on, only fields present in the
	/// target layer's field map are reset; the others keep their expressions.
	/// </summary>
	internal void ApplySelectionFilter()
	{
		if (0 >= fieldMappings.Count)
		{
			return;
		}
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			bool flag = true;
			if (filterToSelection && selectionFilter != null && selectionFilter.Count > 0)
			{
				string fieldName = fieldMappings[i].FieldName;
				if (!selectionFilter.ContainsKey(fieldName))
				{
					flag = false;
				}
			}
			if (flag)
			{
				fieldMappings[i].Expression = owner.NoMatchValue;
			}
		}
	}

	/// <summary>
	/// Imports the rows of a database table. Each row either updates the shape whose ID matches or
	/// creates a new one. step is the spacing used when rows have no coordinates or link ends.
	/// </summary>
	internal void ImportRows(DataTable table, double step, StringBuilder log)
	{
		string text;
		if (isProjectLayer)
		{
			text = formMain.GetLongNameAt(GetLayerIndex());
		}
		else
		{
			text = ((TGIS_Layer)TargetLayer).Name;
		}
		if (table == null || table.Rows.Count == 0)
		{
			return;
		}
		// The mappings are saved to the registry before the early return below, so they are
		// remembered even when no column is mapped.
		RecordRegistryValues();
		report = log;
		spacing = step;
		int i;
		for (i = 0; i < fieldMappings.Count; i++)
		{
			string expression = fieldMappings[i].Expression;
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(expression, owner.NoMatchValue))
			{
				break;
			}
		}
		// The import stops only when every mapping is "no match" and geometry updating is also
		// off, leaving nothing to apply.
		if (i >= fieldMappings.Count && !Options.IsEnabled)
		{
			return;
		}
		if (Options.IsDirty)
		{
			ClearTargetLayer();
		}
		bool flag = HasIdColumn();
		// num starts as the mapping index of the name field and is replaced by its source column
		// index. If that column is missing, flag is cleared so num is not used to index row values
		// below.
		int num = GetXFieldIndex();
		if (flag)
		{
			if (columnIndexes.ContainsKey(idColumnName))
			{
				columnIndexes.TryGetValue(idColumnName, out num);
			}
			else
			{
				Report(string.Format(Localizer2.GetLocalizedString("378"), idColumnName, text));
				flag = false;
			}
		}
		HasImported = true;
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("356"), text), table.Rows.Count, false);
		existingFields = FormImport.GetIdFields(TargetLayer);
		cachedFields = LayerFieldConfig.GetCachedFields(TargetLayer);
		BuildRowMappings();
		for (i = 0; i < table.Rows.Count; i++)
		{
			object[] itemArray = table.Rows[i].ItemArray;
			// With IsHidden set, the import only updates. A row that has no ID, or that arrives
			// when no ID column is mapped, is reported and does not create a shape.
			if (Options.IsHidden)
			{
				if (flag)
				{
					string text2 = itemArray[num].ToString();
					text2 = text2.Trim();
					// Strips one leading and one trailing quote, then trims again. For example, "
					// 'J 1' " becomes "J 1", and the separator step below then turns it into
					// "J_1".
					if (text2.StartsWith("'") || text2.StartsWith("\""))
					{
						text2 = text2.Substring(1);
					}
					if (text2.EndsWith("'") || text2.EndsWith("\""))
					{
						text2 = text2.Substring(0, text2.Length - 1);
					}
					text2 = text2.Trim();
					if (AppHelpers.ContainsSeparatorChars(text2))
					{
						text2 = AppHelpers.ReplaceSeparatorsWithUnderscore(text2);
					}
					// A changed ID is written back into the row copy, so mappings that read the ID
					// column pick up the cleaned value.
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(text2, itemArray[num].ToString()))
					{
						Report(string.Format(Localizer2.GetLocalizedString("379"), itemArray[num], text2));
						itemArray[num] = text2;
					}
					if (text2 != "")
					{
						UpdateFromRow(itemArray, text2, flag);
					}
					else
					{
						// The reported number is the zero-based row index.
						Report(string.Format(Localizer2.GetLocalizedString("380"), i));
					}
				}
				else
				{
					Report(string.Format(Localizer2.GetLocalizedString("381"), SourceYColumn));
				}
			}
			else if (flag)
			{
				string text2 = itemArray[num].ToString();
				text2 = text2.Trim();
				if (text2.StartsWith("'") || text2.StartsWith("\""))
				{
					text2 = text2.Substring(1);
				}
				if (text2.EndsWith("'") || text2.EndsWith("\""))
				{
					text2 = text2.Substring(0, text2.Length - 1);
				}
				text2 = text2.Trim();
				if (AppHelpers.ContainsSeparatorChars(text2))
				{
					text2 = AppHelpers.ReplaceSeparatorsWithUnderscore(text2);
				}
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(text2, itemArray[num].ToString()))
				{
					Report(string.Format(Localizer2.GetLocalizedString("379"), itemArray[num], text2));
					itemArray[num] = text2;
				}
				if (text2 != "")
				{
					UpdateFromRow(itemArray, text2, flag);
				}
				else
				{
					// A row whose ID is empty after cleaning is created as a new shape, so names
					// are assigned later by AssignDefaultNames.
					CreateFromRow(itemArray, flag);
				}
			}
			else
			{
				CreateFromRow(itemArray, flag);
			}
			progress.Increment(0);
		}
		progress.Finish();
		((TGIS_Layer)TargetLayer).RecalcExtent();
		VectorLayerExtensions.AssignDefaultNames(TargetLayer);
		VectorLayerExtensions.ReportSelectionResult(TargetLayer, null);
	}

	/// <summary>
	/// Uses the layer already open in the viewer when it is there. Otherwise it opens the layer
	/// from the entry's path and table.
	/// </summary>
	internal bool SetSourceLayer(LayerImportEntry entry)
	{
		TGIS_LayerVector tGIS_LayerVector = formMain.tgis_ViewerWnd_0.Get(entry.GetSourceLayer()) as TGIS_LayerVector;
		if (tGIS_LayerVector != null)
		{
			return AssignSourceLayer(tGIS_LayerVector);
		}
		return SetSourceFromPath(entry.GetLayerPath(), entry.GetTableName(), true);
	}

	/// <summary>
	/// Adds mapping validation errors, and a warning pair when the source and target coordinate
	/// systems differ. No reprojection is done here.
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
			string text = string.Format(Localizer2.GetLocalizedString("2664"), ((TGIS_Layer)TargetLayer).Name, formMain.FormatCsStatus(((TGIS_Layer)TargetLayer).CS));
			warnings.AppendLine(text);
			text = Localizer2.GetLocalizedString("8990");
			text = string.Format(text, ((TGIS_Layer)SourceLayer).Name, formMain.FormatCsStatus(((TGIS_Layer)SourceLayer).CS));
			warnings.AppendLine(text);
			warnings.AppendLine();
		}
	}

	internal void ImportShapes(StringBuilder log)
	{
		if (!CanImport())
		{
			return;
		}
		HasImported = true;
		report = log;
		RecordRegistryValues();
		// Turns off smart sizing of markers when the source is multipoint, so many imported points
		// are drawn at full size.
		if (SourceLayer.DefaultShapeType == TGIS_ShapeType.MultiPoint)
		{
			((TGIS_ParamsFeature)TargetLayer.Params.Marker).SmartSize = 0;
		}
		if (Options.IsDirty)
		{
			ClearTargetLayer();
		}
		// The primary source is imported before the secondary one. A secondary shape with the same
		// ID therefore updates the shape the primary created.
		ImportFromLayer(SourceLayer);
		if (SecondarySourceLayer != null)
		{
			ImportFromLayer(SecondarySourceLayer);
			SecondarySourceLayer = null;
		}
		SourceLayer = null;
		((TGIS_Layer)TargetLayer).RecalcExtent();
		VectorLayerExtensions.AssignDefaultNames(TargetLayer);
		VectorLayerExtensions.ReportSelectionResult(TargetLayer, null);
	}

	/// <summary>
	/// Walks every shape of source and updates or creates the matching target shape, following the
	/// same rules as ImportRows. activeMappings must already be built by ValidateImportTarget.
	/// </summary>
	private void ImportFromLayer(TGIS_LayerVector source)
	{
		bool flag = HasIdColumn();
		List<long> list = AppHelpers.GetAllShapeIds(source);
		int num = list.Count;
		if (num == 0)
		{
			return;
		}
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("356"), ((TGIS_Layer)TargetLayer).Name), num, false);
		// Must run after HasIdColumn, which sets idColumnName, the value this method compares
		// against.
		FindIdMapping();
		cachedFields = LayerFieldConfig.GetCachedFields(TargetLayer);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape shape = source.GetShape(list[i]);
			if (shape != null)
			{
				// The editable copy lets mappings write to the source shape's fields without an
				// error, for example when EvaluateShape needs a writable shape.
				shape = shape.MakeEditable();
				if (Options.IsHidden)
				{
					if (flag)
					{
						string text = GetShapeId(shape);
						if (text != "")
						{
							UpdateFromShape(shape, text);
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
				else if (flag)
				{
					string text = GetShapeId(shape);
					if (text != "")
					{
						UpdateFromShape(shape, text);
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
	/// Finds the active mapping whose expression is the ID column, so IDs are read through that
	/// mapping's evaluation. If none is found, GetShapeId falls back to reading the raw field.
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

	private void BuildActiveMappings(StringBuilder errors)
	{
		activeMappings = new List<ReportField>();
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			ReportField item = fieldMappings[i];
			// When default tagging is on, TAG is always written with the constant Options.Text,
			// even if its mapping is "no match".
			if (Options.IsDefault && AppHelpers.EqualsIgnoreCaseTrimmed(item.FieldName, "TAG"))
			{
				item = new ConstantReportField("TAG", item.FieldName, Options.Text);
				activeMappings.Add(item);
			}
			else if (!AppHelpers.EqualsIgnoreCaseTrimmed(item.Expression, owner.NoMatchValue))
			{
				// The flag records whether the field already exists on the target layer.
				// ApplyValue uses it to decide whether to replace separators in the value.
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
	/// Lists the source fields missing from the target, each marked IsNew so the caller can add
	/// them.
	/// </summary>
	internal List<TField> GetNewSourceFields()
	{
		List<TField> list = new List<TField>();
		if (SourceLayer != null)
		{
			bool isShapefile = TargetLayer is TGIS_LayerSHP;
			Dictionary<string, int> targetIndexes = LayerUtils.GetFieldIndexMap(TargetLayer);
			Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(SourceLayer);
			LayerFieldConfig sourceConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(SourceLayer);
			foreach (KeyValuePair<string, int> item in dictionary)
			{
				if (!targetIndexes.ContainsKey(item.Key))
				{
					// Shapefile field names are limited to 10 characters. A longer source name
					// whose first 10 characters match an existing target field counts as already
					// present.
					if (isShapefile && item.Key.Length > 10)
					{
						string text = item.Key.Substring(0, 10);
						if (targetIndexes.ContainsKey(text))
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
	/// The row version of BuildActiveMappings. It keeps only the mappings whose source column
	/// exists and stores the column index for FormatValue.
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
			// The constant TAG mapping needs no source column. Index 0 only has to be valid for
			// FormatValue.
			columnIndex = 0;
			return true;
		}
		return false;
	}

	private ReportField CreateMapping(string label, string expression, string fieldName)
	{
		bool flag = false;
		bool flag2 = false;
		if (isNodeLayer)
		{
			// Node X and Y fields are flagged so that ApplyRowMappings moves the point when either
			// of them changes.
			flag = fieldName == "X";
			flag2 = fieldName == "Y";
		}
		ReportField mapping = new ReportField(label, expression, fieldName, TargetLayer);
		mapping.IsSorted2 = flag;
		mapping.IsGrouped2 = flag2;
		return mapping;
	}

	/// <summary>
	/// Deletes all target shapes. On a project layer it also clears the model object list and the
	/// layer's registration. Errors are shown to the user and not rethrown, so an import can
	/// continue on a partly cleared layer.
	/// </summary>
	private void ClearTargetLayer()
	{
		try
		{
			if (TargetLayer == null)
			{
				return;
			}
			List<long> list = AppHelpers.GetAllShapeIds(TargetLayer);
			if (isProjectLayer)
			{
				formMain.struct37_0[GetLayerIndex()].method_6(false);
				formMain.GetProject().Lists[objectListIndex].Clear();
				formMain.MarkLayerDirty(GetLayerIndex());
			}
			else if (isArmLayer)
			{
				formMain.method_11().ClearShapes();
			}
			for (int i = 0; i < list.Count; i++)
			{
				TargetLayer.Delete(list[i]);
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	internal bool SetSourceFromPath(string path, string layerName, bool showMessages = true)
	{
		// The target layer cannot be its own source.
		if (TargetLayer != null && ((TGIS_Layer)TargetLayer).Path == path)
		{
			return false;
		}
		TGIS_LayerVector layer = OpenSourceLayer(path, layerName);
		if (layer == null)
		{
			return false;
		}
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
	/// Opens the source by its extension and adds it to the viewer. It returns null for .mdb,
	/// because that path goes through the SQL layer dialog and the table columns arrive later
	/// through LoadColumnIndexesFromReader.
	/// </summary>
	private TGIS_LayerVector OpenSourceLayer(string path, string layerName)
	{
		TGIS_LayerVector tGIS_LayerVector = null;
		string extension = Path.GetExtension(path);
		if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".gdb"))
		{
			FileGdbLayerLoader.OpenLayer(path, layerName);
			TGIS_Layer gdbLayer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, layerName);
			TGIS_LayerVector tGIS_LayerVector2 = gdbLayer as TGIS_LayerVector;
			if (tGIS_LayerVector2 != null)
			{
				tGIS_LayerVector = tGIS_LayerVector2;
			}
			return tGIS_LayerVector;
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
		TGIS_Layer tGIS_Layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
		// If a layer with the same name already exists, it is reused only when it comes from the
		// same path. Otherwise the import is refused.
		if (!formMain.ResolveLayerDuplicate(ref tGIS_Layer))
		{
			TGIS_LayerVector tGIS_LayerVector3 = formMain.tgis_ViewerWnd_0.Get(tGIS_Layer.Name) as TGIS_LayerVector;
			if (tGIS_LayerVector3 != null && ((TGIS_Layer)tGIS_LayerVector3).Path == path)
			{
				return tGIS_LayerVector3;
			}
			FormMain.AppendMessage(string.Format(Localizer2.GetLocalizedString("228"), tGIS_Layer.Name));
			return null;
		}
		TGIS_LayerVector tGIS_LayerVector4 = tGIS_Layer as TGIS_LayerVector;
		if (tGIS_LayerVector4 != null)
		{
			tGIS_LayerVector = tGIS_LayerVector4;
		}
		if (tGIS_LayerVector != null)
		{
			formMain.AddLayerWithRefresh(tGIS_LayerVector, false);
		}
		return tGIS_LayerVector;
	}

	private TGIS_LayerVector OpenGpkgSource(string path, string layerName)
	{
		// With no layer name given, the GeoPackage layer whose name matches the target name
		// (spaces as underscores) is chosen, and the first layer if none matches.
		if (string.IsNullOrEmpty(layerName))
		{
			List<string> list = new GpkgLayerImporter(path).GetLayerNames();
			string text = ((TGIS_Layer)TargetLayer).Name;
			if (text.IndexOf(' ') > 0)
			{
				text = text.Replace(' ', '_');
			}
			if (list.Count > 0)
			{
				int num = list.IndexOf(text);
				if (num < 0)
				{
					num = 0;
				}
				layerName = list[num];
			}
		}
		ArmLayerController.ReplaceSpacesInLayerName(ref layerName);
		string prefix = LayerLoader.GetLayerPrefix(path, layerName, AppContext.MainForm.tgis_ViewerWnd_0);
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
			// Lets the UI repaint before a possibly long open. Any failure to open returns null
			// with no message.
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
	/// Returns false when the layer is already the source, so the caller knows nothing changed. A
	/// new source always clears the secondary source and rebinds the mappings.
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
			if (layer.DefaultShapeType == TGIS_ShapeType.MultiPoint && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("354"), ((TGIS_Layer)layer).Name, formMain.GetLayerNames()[GetLayerIndex()]), MessageButtons.OkCancel, MessageBoxIcon.Question) == DlgResult.Cancel)
			{
				formMain.DeleteLayerByName(((TGIS_Layer)layer).Name);
				return false;
			}
			// For infiltration layers, a companion polygon shapefile next to the source is
			// imported as a second source after the points.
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
	/// Maps each field to a source column with the same name, or failing that with the same label,
	/// ignoring case. All other fields become "no match", and any earlier manual choices are
	/// discarded.
	/// </summary>
	internal void RebindMappings()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		foreach (string key in columnIndexes.Keys)
		{
			dictionary.Add(key, key);
		}
		for (int i = 0; i < fieldMappings.Count; i++)
		{
			ReportField mapping = fieldMappings[i];
			string text;
			if (dictionary.ContainsKey(mapping.FieldName))
			{
				dictionary.TryGetValue(mapping.FieldName, out text);
				mapping.Expression = text;
			}
			else if (dictionary.ContainsKey(mapping.Label))
			{
				dictionary.TryGetValue(mapping.Label, out text);
				mapping.Expression = text;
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
	/// Checks only the first shape. Polygon layers need at least 3 points, point layers at most 1,
	/// and line layers at least 2. The checks stop at the first failure.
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
		// Project and arm layers need a valid name mapping, because their model objects are keyed
		// by name.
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
	/// Also sets idColumnName as a side effect, to the source column mapped to the name field, or
	/// to null. Call it before reading idColumnName.
	/// </summary>
	internal bool HasIdColumn()
	{
		idColumnName = null;
		bool result = false;
		if (GetXFieldIndex() >= 0 && GetXFieldIndex() < fieldMappings.Count)
		{
			string text = fieldMappings[GetXFieldIndex()].Expression;
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, owner.NoMatchValue))
			{
				result = true;
				idColumnName = text;
			}
		}
		return result;
	}

	private void UpdateFromShape(TGIS_Shape sourceShape, string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return;
		}
		// A space at index 0 is not replaced, so a leading space is kept. Inner spaces become
		// underscores to match how the model stores names.
		if (id.IndexOf(" ") > 0)
		{
			id = id.Replace(' ', '_');
		}
		TGIS_Shape targetShape = FindTargetShape(id);
		if (targetShape == null)
		{
			// A missing target creates a new shape only when neither update-only nor selected-only
			// mode is on.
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
		if (Options.IsLocked)
		{
			return;
		}
		if (Options.IsSelected && !targetShape.IsSelected)
		{
			Report(string.Format(Localizer2.GetLocalizedString("371"), id, ((TGIS_Layer)TargetLayer).Name));
			return;
		}
		if (Options.IsEnabled)
		{
			// The geometry is copied first, and the node's position and connected links then
			// follow the new shape.
			formMain.gclass27_0.CopyShapeGeometry(sourceShape, ref targetShape, true);
			if (isNodeLayer)
			{
				TBaseNode node = formMain.GetActiveProject().vmethod_11(objectListIndex, id);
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

	private TGIS_Shape FindTargetShape(string id)
	{
		TGIS_Shape result;
		if (isProjectLayer)
		{
			result = formMain.FindShape(layerIndex, id);
		}
		else if (isArmLayer)
		{
			result = formMain.method_11().method_17(id);
		}
		else
		{
			result = null;
			// Single quotes are doubled for the query. Zero matches, or more than one, leave the
			// result null, so an ambiguous ID creates a new shape.
			List<long> list = VectorLayerExtensions.GetShapeIdsByExpression(TargetLayer, string.Format("{0}='{1}'", nameFieldName, id.Replace("'", "''")));
			if (list.Count == 1)
			{
				result = TargetLayer.GetShape(list[0]);
				result = result.MakeEditable();
			}
		}
		return result;
	}

	private void CreateFromShape(TGIS_Shape sourceShape)
	{
		try
		{
			// Shape creation is retried with the default dimension, and then with the source's
			// shape type.
			TGIS_Shape tGIS_Shape = TargetLayer.CreateShape(TargetLayer.DefaultShapeType);
			if (tGIS_Shape == null)
			{
				tGIS_Shape = TargetLayer.CreateShape(TargetLayer.DefaultShapeType, TargetLayer.DefaultDimension);
			}
			if (tGIS_Shape == null)
			{
				tGIS_Shape = TargetLayer.CreateShape(sourceShape.ShapeType);
			}
			formMain.gclass27_0.CopyShapeGeometry(sourceShape, ref tGIS_Shape, false);
			TGIS_Shape newShape = tGIS_Shape.MakeEditable();
			bool reportChanges;
			if (!isProjectLayer && !isArmLayer)
			{
				reportChanges = true;
			}
			else
			{
				// For model layers the name is written first and the mappings are applied
				// silently, so the model object is created from the mapped values. Mappings then
				// run again with reporting, and the expression fields are applied.
				CopyName(sourceShape, newShape);
				ApplyShapeMappings(sourceShape, newShape, false, null);
				CreateProjectObject(newShape);
				reportChanges = false;
			}
			ApplyShapeMappings(sourceShape, newShape, reportChanges, cachedFields);
			CreatedCount++;
			string text;
			if (nameFieldName != null)
			{
				text = AppHelpers.GetShapeFieldString(newShape, nameFieldName);
			}
			else
			{
				text = null;
			}
			if (text != null && text != "")
			{
				Report(string.Format(createdFormat, text, ((TGIS_Layer)TargetLayer).Name));
			}
		}
		catch (Exception ex)
		{
			Report(ex.Message);
		}
	}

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
	/// Writes each active mapping's value from the source shape to the target. Evaluation errors
	/// are reported only when reportChanges is set. Expression fields are recalculated afterwards.
	/// </summary>
	private void ApplyShapeMappings(TGIS_Shape sourceShape, TGIS_Shape targetShape, bool reportChanges, List<TField> fields)
	{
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
	/// Writes one mapped value when it differs, ignoring case, and logs the old and new value. It
	/// returns true only when SetField succeeded. An empty value is never written to Name.
	/// </summary>
	private bool ApplyValue(TGIS_Shape shape, ReportField mapping, string value, bool reportChanges, bool hasName, string name, ref bool headerWritten)
	{
		bool result = false;
		string text = mapping.FieldName;
		string text2 = AppHelpers.GetShapeFieldString(shape, text);
		if (mapping.IsIncluded2 && AppHelpers.ContainsSeparatorChars(value))
		{
			string text3 = AppHelpers.ReplaceSeparatorsWithUnderscore(value);
			if (reportChanges)
			{
				Report(string.Format(renamedFormat, text, value, mapping.Expression, text3));
			}
			value = text3;
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "Name"))
			{
				name = value;
			}
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "TAG") && AppHelpers.ContainsSeparatorChars(value))
		{
			string text3 = AppHelpers.ReplaceSeparatorsWithUnderscore(value);
			value = text3;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(text2, value))
		{
			// Even when the value is unchanged, the style is still applied to the model object.
			if (hasName && isProjectLayer && Options.Style != formMain.GIStable.method_8())
			{
				formMain.ModelBridge.UpdatePage(GetLayerIndex(), text, name, Options.Style);
			}
			return false;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "Name") && value == "")
		{
			return false;
		}
		bool flag = false;
		try
		{
			shape.SetField(text, value);
			if (hasName && isProjectLayer && Options.Style != formMain.GIStable.method_8())
			{
				formMain.ModelBridge.UpdatePage(GetLayerIndex(), text, name, Options.Style);
			}
			result = true;
		}
		catch
		{
			flag = true;
		}
		if (reportChanges)
		{
			if (!headerWritten)
			{
				Report(string.Format(changesHeaderFormat, name));
				headerWritten = true;
			}
			// The field is padded to 20 characters and the old value to 5, so the change lines
			// form columns.
			Report(string.Format(changeLineFormat, AppHelpers.PadWithSpaces(20, text), AppHelpers.PadWithSpaces(5, text2), value));
			if (flag)
			{
				Report($"Error: '{value}' is invalid for field '{text}'.");
			}
		}
		return result;
	}

	/// <summary>
	/// The row version of UpdateFromShape. In locked mode a found target is left unchanged and is
	/// not counted.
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

	private void CreateFromRow(object[] row, bool hasId)
	{
		string text = "";
		try
		{
			if (TargetLayer == null)
			{
				return;
			}
			bool missingNode = false;
			// num becomes the source column index of the ID, not the mapping index, once the
			// column is found.
			int num = GetXFieldIndex();
			if (num >= 0 && num < row.Length && hasId)
			{
				if (columnIndexes.ContainsKey(idColumnName))
				{
					columnIndexes.TryGetValue(idColumnName, out num);
					text = row[num].ToString();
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
				x = GetCoordinate(row, text, true);
				y = GetCoordinate(row, text, false);
			}
			TGIS_Shape tGIS_Shape = TargetLayer.CreateShape(TargetLayer.DefaultShapeType);
			if (tGIS_Shape == null)
			{
				tGIS_Shape = TargetLayer.CreateShape(TargetLayer.DefaultShapeType, TargetLayer.DefaultDimension);
			}
			// The extent is locked while points are added, so it is recomputed once at Unlock.
			tGIS_Shape.Lock(TGIS_Lock.Extent);
			if (isNodeLayer)
			{
				AddPoint(tGIS_Shape, x, y);
			}
			else if (isAreaLayer)
			{
				AddSquare(tGIS_Shape, x, y);
			}
			else if (isLinkLayer)
			{
				tGIS_Shape.AddPart();
				tGIS_Shape.AddPoint(GetNodePoint(fromNodeKey, row, ref missingNode));
				tGIS_Shape.AddPoint(GetNodePoint(toNodeKey, row, ref missingNode));
				if (missingNode)
				{
					// A link with a missing end moves the fallback offset, so the next such link
					// is placed on a new row and does not overlap.
					nextOffset += spacing;
				}
			}
			else
			{
				AddDefaultGeometry(tGIS_Shape, row);
			}
			tGIS_Shape.Unlock();
			tGIS_Shape = tGIS_Shape.MakeEditable();
			if (!string.IsNullOrEmpty(text))
			{
				tGIS_Shape.SetField("Name", text);
			}
			if (!isProjectLayer && !isArmLayer)
			{
				ApplyRowMappings(row, tGIS_Shape, true, cachedFields);
			}
			else
			{
				// Model layers get three passes. The first reports the mapped values, the second
				// creates the model object from them, and the third applies the expression fields
				// silently.
				ApplyRowMappings(row, tGIS_Shape, true, null);
				CreateProjectObject(tGIS_Shape);
				ApplyRowMappings(row, tGIS_Shape, false, cachedFields);
			}
			CreatedCount++;
			text = ((tGIS_Shape != null) ? ShapeExtensions.GetName(tGIS_Shape) : null);
			if (text != "")
			{
				Report(string.Format(Localizer2.GetLocalizedString("366"), text, ((TGIS_Layer)TargetLayer).Name));
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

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
	/// Builds a square of side spacing centred on (x, y). For example, spacing 10 at (0, 0) gives
	/// the corners (5,-5), (5,5), (-5,5), (-5,-5).
	/// </summary>
	private void AddSquare(TGIS_Shape shape, double x, double y)
	{
		double num = spacing / 2.0;
		shape.AddPart();
		shape.AddPoint(new TGIS_Point(x + num, y - num));
		shape.AddPoint(new TGIS_Point(x + num, y + num));
		shape.AddPoint(new TGIS_Point(x - num, y + num));
		shape.AddPoint(new TGIS_Point(x - num, y - num));
	}

	/// <summary>
	/// Finds the location of a link end or outlet from the node named in the mapped column, using
	/// the node's centroid. If it cannot be found, the from end goes to (0, nextOffset) and the to
	/// end to (spacing, nextOffset).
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
			int num = -1;
			if (columnIndexes.ContainsKey(fieldName))
			{
				columnIndexes.TryGetValue(fieldName, out num);
			}
			if (num < 0)
			{
				missing = true;
			}
			else
			{
				string nodeName = row[num].ToString();
				TGIS_Shape tGIS_Shape = formMain.gclass27_0.FindShapeInAnyLayer(nodeName);
				if (tGIS_Shape == null)
				{
					missing = true;
				}
				else
				{
					result = tGIS_Shape.Centroid();
				}
			}
		}
		else
		{
			missing = true;
		}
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
	/// Reads X or Y from the mapped coordinate column, falling back to a column named "X" or "Y".
	/// If that fails, areas take the point of their outlet node, X is 0, and Y takes nextOffset,
	/// which then moves by spacing.
	/// </summary>
	private double GetCoordinate(object[] row, string name, bool isX)
	{
		double num = 0.0;
		bool flag = true;
		int num2 = -1;
		string text;
		if (isX)
		{
			text = owner.ReportTitleText;
			if (columnIndexes.ContainsKey(owner.ReportTitleText))
			{
				columnIndexes.TryGetValue(owner.ReportTitleText, out num2);
			}
			else if (columnIndexes.ContainsKey("X"))
			{
				columnIndexes.TryGetValue("X", out num2);
			}
		}
		else
		{
			text = owner.ReportHeaderText;
			if (columnIndexes.ContainsKey(owner.ReportHeaderText))
			{
				columnIndexes.TryGetValue(owner.ReportHeaderText, out num2);
			}
			else if (columnIndexes.ContainsKey("Y"))
			{
				columnIndexes.TryGetValue("Y", out num2);
			}
		}
		if (0 <= num2)
		{
			try
			{
				num = Convert.ToDouble(row[num2]);
				flag = false;
			}
			catch
			{
				if (name != null)
				{
					Report(string.Format(Localizer2.GetLocalizedString("382"), name, text, row[num2]));
				}
			}
		}
		if (flag)
		{
			if (isAreaLayer)
			{
				flag = false;
				TGIS_Point tGIS_Point = GetNodePoint(Localizer2.GetLocalizedString("384"), row, ref flag);
				num = ((!isX) ? tGIS_Point.Y : tGIS_Point.X);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(text, owner.ReportTitleText))
			{
				num = 0.0;
			}
			else
			{
				num = nextOffset;
				nextOffset += spacing;
			}
		}
		return num;
	}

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
	/// If a column name appears twice, the first column index is kept.
	/// </summary>
	internal void LoadColumnIndexesFromReader(DbDataReader reader, bool rebind)
	{
		columnIndexes.Clear();
		if (reader != null)
		{
			for (int i = 0; i < reader.FieldCount; i++)
			{
				string text = reader.GetName(i);
				if (!columnIndexes.ContainsKey(text))
				{
					columnIndexes.Add(text, i);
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
	/// Lists the column choices: "no match" first, then the source columns, then any expressions
	/// already mapped that are not among them.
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
			string text = fieldMappings[i].Expression;
			if (!list.Contains(text))
			{
				list.Add(text);
			}
		}
		return list;
	}

	/// <summary>
	/// Saves each mapped column under the layer and field, in the current user's registry. If the
	/// name field is not mapped, nothing is saved.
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
			string text = fieldMappings[i].Expression;
			if (!string.IsNullOrEmpty(text) && !AppHelpers.EqualsIgnoreCaseTrimmed(text, owner.NoMatchValue))
			{
				string text2 = fieldMappings[i].FieldName;
				SaveRegistryValue(name, text2, text);
			}
		}
	}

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
			// With a source layer, the column is saved under the source layer's name. Without one,
			// the column goes to value "1", and the other numbered values move down in their
			// existing order with duplicates removed.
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
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			for (int i = 0; i < valueNames.Length; i++)
			{
				// The dictionary index is only used to keep unique values; renumbering follows
				// enumeration order.
				if (!IsNumeric(valueNames[i]))
				{
					continue;
				}
				string text = (string)registryKey.GetValue(valueNames[i]);
				if (!string.IsNullOrEmpty(text) && !dictionary.ContainsKey(text))
				{
					dictionary.Add(text, i);
				}
			}
			registryKey.SetValue("1", column);
			int num = 2;
			foreach (string key in dictionary.Keys)
			{
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(key, column))
				{
					registryKey.SetValue(num.ToString() ?? "", key);
					num++;
				}
			}
			registryKey.Close();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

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

	private RegistryKey OpenRegistryKey(string layerName, string fieldName, bool create)
	{
		string str = "Import\\";
		string name = "Software\\PCSWMM.NET\\" + str + layerName + "\\" + fieldName;
		RegistryKey registryKey = Registry.CurrentUser;
		registryKey = registryKey.OpenSubKey(name, writable: true);
		if (registryKey == null && create)
		{
			registryKey = Registry.CurrentUser;
			registryKey = registryKey.CreateSubKey(name);
		}
		return registryKey;
	}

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

	private void AddRimElevationButton(ScrollableDataGridView grid)
	{
		// Two rows are added to account for rows the grid has before the mappings, and only one
		// when ShowNotes is on. The button goes on the rim-elevation row that BuildTargetFields
		// placed after "InvertElev".
		if (formMain.IsSwmmEngine() && isNodeLayer && layerIndex != 2)
		{
			int num = IndexOfField("InvertElev");
			// A match at index 0 gets no button.
			if (0 < num)
			{
				num += (formMain.ShowNotes ? 1 : 2);
				SetCellButton(grid.Rows[num].Cells[1]);
			}
		}
	}

	private void SetCellButton(DataGridViewCell cell)
	{
		CellButton button = new CellButton(cell.DataGridView);
		cell.Value = button;
		cell.Style.NullValue = button;
	}

	private void AddAreaButton(ScrollableDataGridView grid)
	{
		if (formMain.IsSwmmEngine() && layerIndex == 0)
		{
			int num = IndexOfField("Area");
			if (0 < num)
			{
				num += (formMain.IsMapReady ? 2 : 1);
				SetCellButton(grid.Rows[num].Cells[1]);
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
	/// Restores saved column choices. Mapped fields are redirected to the column saved for this
	/// source layer. Unmapped fields take the saved column, or else the first remembered column
	/// that exists in the current source.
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
					string text2 = GetSavedColumn(name, text);
					if (text2 != null)
					{
						fieldMappings[i].Expression = text2;
					}
				}
				continue;
			}
			text = fieldMappings[i].FieldName;
			string text3 = GetSavedColumn(name, text);
			if (text3 != null)
			{
				fieldMappings[i].Expression = text3;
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
	/// Saves the current mappings so the filtered reset in ApplySelectionFilter can be undone with
	/// ApplySavedEntry.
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
				Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
				for (int i = 0; i < valueNames.Length; i++)
				{
					string text = (string)registryKey.GetValue(valueNames[i]);
					if (!string.IsNullOrEmpty(text) && !dictionary.ContainsKey(text))
					{
						dictionary.Add(text, i);
					}
				}
				foreach (string key in dictionary.Keys)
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
		formMain.method_11().method_29(shape, true, cachedFields);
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
				name = formMain.GetProject().vmethod_15(false);
				shape.SetField("Name", name);
			}
			TGIS_Point tGIS_Point = ShapeExtensions.GetCentroidLocked(shape);
			TSubcatch tSubcatch = new TSubcatch(formMain.GetProject())
			{
				ID = name,
				X = tGIS_Point.X,
				Y = tGIS_Point.Y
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
		int num = objectListIndex;
		int layerKind = (formMain.IsEpanetEngine() ? num : (num - 3));
		FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerKind);
		if (definitions == null)
		{
			string text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("368"), false);
			owner.AppendReportLine(text);
			return;
		}
		shape = shape.MakeEditable();
		string name = GetOrCreateName(shape, project, num, false);
		AddLink(project, num, name);
		RegisterShape(shape, layerKind, name);
		formMain.gclass27_0.OrientLinkShape(shape);
		ApplyDefaults(shape, name, definitions, num, project.DefProp[num].Data, report);
		if (formMain.GetSettingsFlag())
		{
			if (num == 8 && formMain.IsSwmmEngine())
			{
				ShapeMeasures.UpdateShapeLength(shape, report);
			}
			else if (formMain.IsEpanetEngine() && num == 3)
			{
				ShapeMeasures.UpdateShapeLength(shape, report);
			}
		}
		PCSWMM.TLink tLink = formMain.GetActiveProject().vmethod_13(num, name);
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
		int num = objectListIndex;
		PCSWMM.TBaseProject project = formMain.GetActiveProject();
		int layerKind = (formMain.IsEpanetEngine() ? num : (num - 3));
		FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerKind);
		if (definitions != null && project != null)
		{
			shape = shape.MakeEditable();
			string name = GetOrCreateName(shape, project, num, true);
			AddNode(project, num, name);
			RegisterShape(shape, layerKind, name);
			TGIS_Point tGIS_Point = ShapeExtensions.GetCentroidLocked(shape);
			shape.SetField("X", tGIS_Point.X);
			shape.SetField("Y", tGIS_Point.Y);
			ApplyDefaults(shape, name, definitions, num, project.DefProp[num].Data, report);
			if (formMain.IsSwmmEngine())
			{
				string fieldName = FieldCatalog.smethod_32()[3].string_1;
				shape.SetField(fieldName, "1.0");
				if (num == 7)
				{
					for (int i = 0; i < FieldCatalog.smethod_44().Length; i++)
					{
						fieldName = FieldCatalog.smethod_44()[i].string_1;
						shape.SetField(fieldName, "0");
					}
				}
			}
			formMain.GetActiveProject().vmethod_11(num, name)?.LoadFromShape(shape, definitions);
		}
		else
		{
			string text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("369"), false);
			owner.AppendReportLine(text);
		}
	}

	private void RegisterShape(TGIS_Shape shape, int layerKind, string name)
	{
		if (!formMain.struct37_0[layerKind].method_13(name))
		{
			formMain.struct37_0[layerKind].method_7(shape, name);
		}
	}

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
		// Definitions 0 to 2 are skipped. Empty field names, null defaults and, on kind-eight
		// lists, definitions 23 and 28 are also left alone.
		for (int i = 3; i < definitions.Length; i++)
		{
			string text = definitions[i].method_7();
			if (text == "" || (source != null && AppHelpers.GetShapeFieldString(source, text) != ""))
			{
				continue;
			}
			if (formMain.IsKindEightIndex(listIndex))
			{
				switch (i)
				{
				case 23:
				case 28:
					continue;
				}
			}
			string text2 = defaults[i];
			if (text2 == null)
			{
				continue;
			}
			// On kind-eight lists, a "*" default for definitions 7 and 8 is written as "0".
			if (text2 == "*" && formMain.IsKindEightIndex(listIndex) && (i == 7 || i == 8))
			{
				text2 = "0";
			}
			try
			{
				shape.SetField(text, text2);
			}
			catch
			{
				if (report != null)
				{
					report.AppendLine(string.Format(Localizer2.GetLocalizedString("367"), text2, definitions[i].string_0, ((TGIS_Layer)shape.Layer).Name, name));
				}
			}
		}
	}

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
	/// Returns the shape's name with separators replaced, or a new name from the project when it is
	/// empty, and writes it back to the shape.
	/// </summary>
	private string GetOrCreateName(TGIS_Shape shape, PCSWMM.TBaseProject project, int listIndex, bool isNode)
	{
		string text = ShapeExtensions.GetName(shape);
		if (AppHelpers.ContainsSeparatorChars(text))
		{
			text = AppHelpers.ReplaceSeparatorsWithUnderscore(text);
			shape.SetField("Name", text);
		}
		if (text == "")
		{
			if (isNode)
			{
				text = project.vmethod_16(listIndex, true);
			}
			else
			{
				text = project.method_14(listIndex, false);
			}
			shape.SetField("Name", text);
		}
		return text;
	}
}
