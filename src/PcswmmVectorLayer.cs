/*
 * Builds an editable in-memory TatukGIS vector layer whose shapes mirror the objects in one list
 * of a PCSWMM project, and writes field edits back to those objects. setUp builds the fields
 * (definition fields, type-specific fields, then user and table-column fields), makes a default
 * value per field, and indexes two optional SQLite-loaded tables by their first column. It then
 * creates one shape per project object through the overridable CreateShapeFor and fills its fields
 * from the defaults, the object's data and the table rows. LoadPrimaryTable and LoadSecondaryTable
 * must run before setUp for their rows to be merged. Once loading is done, the
 * ShapeFieldChangeEvent handler copies edits of mapped fields and Descript into the matching
 * project object, unless field events are suspended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

internal class PcswmmVectorLayer : TatukGIS.NDK.TGIS_LayerVectorUDF
{
	/// <summary>
	/// Taken from the base layer in InitializeLayer and null if that lookup yields no dictionary;
	/// AddField removes a name from it before adding, and ClearCaches empties it.
	/// </summary>
	internal Dictionary<string, int> ExcludedFields;

	internal Dictionary<string, int> HiddenFields;

	/// <summary>
	/// Index into GetProject().Lists choosing the object list this layer shows; AddShapesFromTable
	/// and FindObject both read it.
	/// </summary>
	private int listIndex;

	/// <summary>
	/// Chooses field layout and geometry: CreateShape maps 0–2 to points and 3–5 to arcs, while
	/// CreateShapeByType maps 0 to a polygon, 1–4 to points and 5–9 to arcs.
	/// </summary>
	private int objectType;

	/// <summary>
	/// Set to true only by LoadSecondaryTable, when the object type is 5 and the secondary table
	/// has a Slope column.
	/// </summary>
	private bool hasSlope;

	protected FieldCatalog.FieldDefinition[] fieldDefinitions;

	/// <summary>
	/// Case-insensitive map from layer field name to a slot in TObject.Data; SetDataFields reads it
	/// to fill shapes and ApplyFieldChange reads it to write edits back.
	/// </summary>
	internal Dictionary<string, int> FieldIndexes;

	protected FormMain MainForm;

	private PCSWMM.TBaseProject project;

	/// <summary>
	/// Gates the extra RimElev and infiltration-model fields added in AddDefinedFields.
	/// </summary>
	private bool isProjectBacked;

	private ProjectFile storage;

	/// <summary>
	/// Template copied for every new shape, so fields that no object value or table row sets still
	/// hold a type-based default.
	/// </summary>
	private TatukGIS.NDK.TGIS_FieldList defaultFieldValues;

	/// <summary>
	/// First column holds the object ID; every other column is written to the layer field of the
	/// same name.
	/// </summary>
	private DataTable primaryTable;

	/// <summary>
	/// Applied after the primary table, so its values win for columns both tables share.
	/// </summary>
	private DataTable secondaryTable;

	/// <summary>
	/// Row positions keyed by ID; null when the table is missing or empty, which
	/// SetFieldValuesFromTable treats as having no rows.
	/// </summary>
	private Dictionary<string, int> primaryRowIndex;

	private Dictionary<string, int> secondaryRowIndex;

	/// <summary>
	/// While true, OnShapeFieldChange ignores edits, so bulk field writes do not reach project
	/// objects.
	/// </summary>
	private bool fieldEventsSuspended;

	[SpecialName]
	internal int GetListIndex()
	{
		return listIndex;
	}

	[SpecialName]
	private void SetListIndex(int value)
	{
		listIndex = value;
	}

	[SpecialName]
	internal int GetObjectType()
	{
		return objectType;
	}

	[SpecialName]
	private void SetObjectType(int value)
	{
		objectType = value;
	}

	[SpecialName]
	internal bool GetHasSlope()
	{
		return hasSlope;
	}

	[SpecialName]
	private void SetHasSlope(bool value)
	{
		hasSlope = value;
	}

	[SpecialName]
	protected PCSWMM.TBaseProject GetProject()
	{
		return project;
	}

	[SpecialName]
	private void SetProject(PCSWMM.TBaseProject value)
	{
		project = value;
	}

	[SpecialName]
	protected bool GetIsProjectBacked()
	{
		return isProjectBacked;
	}

	[SpecialName]
	private void SetIsProjectBacked(bool value)
	{
		isProjectBacked = value;
	}

	[SpecialName]
	internal ProjectFile GetStorage()
	{
		return storage;
	}

	[SpecialName]
	private void SetStorage(ProjectFile value)
	{
		storage = value;
	}

	/// <summary>
	/// Calls the static reset methods of NodeLayer, LinkLayer, SubcatchLayer and LinkLayer2 in
	/// turn; no state of this layer instance is touched.
	/// </summary>
	internal static void ResetHelpers()
	{
		NodeLayer.ResetTreatmentNameMap();
		LinkLayer.ResetCaches();
		SubcatchLayer.ClearCaches2();
		LinkLayer2.ClearCtrlRuleIds();
	}

	/// <summary>
	/// Always throws, so a revert request on this layer ends in an exception rather than a reload.
	/// </summary>
	public override void RevertAll()
	{
		throw new Exception("Cannot revert PCSWMM layer.");
	}

	/// <summary>
	/// Storage falls back to the main form's project file when none is passed; the project is the
	/// one active at construction and can be replaced later through AssignProject.
	/// </summary>
	internal PcswmmVectorLayer(FieldCatalog.FieldDefinition[] definitions, int listIndex, int objectType, ProjectFile projectFile = null)
	{
		fieldDefinitions = definitions;
		SetListIndex(listIndex);
		SetObjectType(objectType);
		SetHasSlope(false);
		MainForm = AppContext.MainForm;
		if (projectFile != null)
		{
			SetStorage(projectFile);
		}
		else
		{
			SetStorage(MainForm.gclass1_0);
		}
		SetProject(MainForm.GetActiveProject());
		// Subcatchment layers are always project-backed; other layers follow whether the main form
		// reports the SWMM engine.
		if (this is SubcatchmentLayer)
		{
			SetIsProjectBacked(true);
		}
		else
		{
			SetIsProjectBacked(MainForm.IsSwmmEngine());
		}
		// Runs last so that FieldIndexes exists before any field setup uses it.
		InitializeLayer();
	}

	internal void AssignProject(PCSWMM.TBaseProject baseProject)
	{
		SetProject(baseProject);
	}

	private void InitializeLayer()
	{
		base.InMemory = true;
		FIsReadOnly = false;
		base.DefaultDimension = TatukGIS.NDK.TGIS_DimensionType.XYZ;
		// The value is kept only when the lookup returns a Dictionary<string, int>; otherwise the
		// field stays null, which AddField and ClearCaches both allow.
		if (AppHelpers.GetPrivateFieldValue(this, "jZfH", typeof(TatukGIS.NDK.TGIS_LayerVector)) is Dictionary<string, int> excluded)
		{
			ExcludedFields = excluded;
		}
		if (AppHelpers.GetPrivateFieldValue(this, "qZfQ", typeof(TatukGIS.NDK.TGIS_LayerVector)) is Dictionary<string, int> hidden)
		{
			HiddenFields = hidden;
		}
		InitializeFieldIndexes();
	}

	public override void Prepare()
	{
		base.Prepare();
		// Clears the read-only flag again after base preparation so the layer stays editable.
		FIsReadOnly = false;
	}

	/// <summary>
	/// Shares the source's definition array, opens a new ProjectFile on the given project's path,
	/// and copies name and shape settings; it is project-backed only when baseProject is a
	/// TProject.
	/// </summary>
	public PcswmmVectorLayer(PcswmmVectorLayer source, PCSWMM.TBaseProject baseProject)
	{
		fieldDefinitions = source.fieldDefinitions;
		SetListIndex(source.GetListIndex());
		SetObjectType(source.GetObjectType());
		SetHasSlope(false);
		SetStorage(new ProjectFile(baseProject.FilePath, false));
		SetProject(baseProject);
		SetIsProjectBacked(baseProject is PCSWMM.TProject);
		base.Name = source.Name;
		base.SupportedShapes = source.SupportedShapes;
		base.DefaultShapeType = source.DefaultShapeType;
		InitializeLayer();
	}

	/// <summary>
	/// Lists every field in fields whose name is not yet on the layer and asks a Yes/No question
	/// showing them under the project name. No returns false and adds nothing; Yes adds each
	/// missing field. When nothing is missing it returns true without asking. ClearCaches runs
	/// first, emptying the hidden and excluded sets.
	/// </summary>
	internal virtual bool ConfirmNewFields(List<PCSWMM.LyrProp.TField> fields)
	{
		ClearCaches();
		Dictionary<string, int> fieldIndexes = VectorLayerExtensions.GetFieldIndexMap(this);
		StringBuilder stringBuilder = new StringBuilder();
		foreach (PCSWMM.LyrProp.TField item in fields)
		{
			if (!fieldIndexes.ContainsKey(item.Name))
			{
				stringBuilder.AppendLine("    " + item.Name);
			}
		}
		if (stringBuilder.Length > 0)
		{
			if (FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("10842") + "\r\n\r\n" + GetStorage().ProjectName + AppConstants.ColonSeparator() + "\r\n" + stringBuilder.ToString() + "\r\n\r\n" + Localizer2.GetLocalizedString("10843"), base.Name, MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
			{
				return false;
			}
			{
				foreach (PCSWMM.LyrProp.TField item2 in fields)
				{
					if (!fieldIndexes.ContainsKey(item2.Name))
					{
						VectorLayerExtensions.AddOrMergeField(this, item2);
					}
				}
				return true;
			}
		}
		return true;
	}

	protected override void setUp3()
	{
		base.setUp3();
		// After base setup, labels default to white.
		base.Params.Labels.Color = TatukGIS.NDK.TGIS_Color.White;
	}

	internal virtual bool IsDefinedField(string fieldName)
	{
		return FieldIndexes.ContainsKey(fieldName);
	}

	/// <summary>
	/// Any exception from the base lookup empties the hidden and excluded sets and is reported as
	/// not found, -1.
	/// </summary>
	public override int FindField(string _name)
	{
		try
		{
			return base.FindField(_name);
		}
		catch
		{
			ClearCaches();
			return -1;
		}
	}

	/// <summary>
	/// Pre-increments: setUp sets lastUid to -1, so the first call after setup returns 0, the next
	/// 1.
	/// </summary>
	public override long GetLastUid()
	{
		lastUid++;
		return lastUid;
	}

	protected virtual void InitializeFieldIndexes()
	{
		// Case-insensitive, and it starts with TAG mapped to Data slot 4, the same slot
		// FillCustomValues reads; subclasses add entries, for instance through RegisterFieldIndex.
		FieldIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		FieldIndexes.Add("TAG", 4);
	}

	public override void SaveData()
	{
	}

	/// <summary>
	/// Order matters: the path comes before the fields, the default template is built only after
	/// every field exists so that it covers them all, and the row indexes are built before shapes
	/// are filled. Shapes are added with the cursor open, then the cursor is marked at end and the
	/// layer as unmodified.
	/// </summary>
	protected override void setUp()
	{
		FUseRTree = false;
		AssignPath();
		SetupFields();
		ClearCaches();
		BuildDefaultFieldValues();
		primaryRowIndex = BuildRowIndex(primaryTable);
		secondaryRowIndex = BuildRowIndex(secondaryTable);
		FSubType |= 5;
		cursorUdf[0].currShape = null;
		cursorUdf[0].isEof = false;
		cursorUdf[0].currUid = 1L;
		lastUid = -1L;
		AddShapesFromTable(secondaryRowIndex, primaryRowIndex);
		cursorUdf[0].isEof = true;
		FFileInfo = "PCSWMM Vector layer";
		FIsModified = false;
		base.ConfigName = string.Empty;
		OnSetupComplete();
	}

	internal void AssignPath()
	{
		if (GetStorage() != null)
		{
			// The path is the storage output path for the layer name plus ".mem", so Name must be
			// set before setup.
			base.Path = GetStorage().GetOutputPath(base.Name) + ".mem";
		}
	}

	protected virtual void OnSetupComplete()
	{
	}

	/// <summary>
	/// Keys are the first column's text, compared without case; a repeated key keeps the last row,
	/// so rows "J1" then "j1" give {"J1": 1}. Returns null for a null or empty table.
	/// </summary>
	private Dictionary<string, int> BuildRowIndex(DataTable table)
	{
		if (table != null && table.Rows.Count != 0)
		{
			Dictionary<string, int> rowsById = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < table.Rows.Count; i++)
			{
				string key = table.Rows[i].ItemArray[0].ToString();
				if (rowsById.ContainsKey(key))
				{
					rowsById[key] = i;
				}
				else
				{
					rowsById.Add(key, i);
				}
			}
			return rowsById;
		}
		return null;
	}

	/// <summary>
	/// String gives "", Number and Float give 0, Boolean gives false, Date gives the time of setup,
	/// and any other type gives null; subclasses may then adjust the list in OnFieldValuesBuilt.
	/// </summary>
	private void BuildDefaultFieldValues()
	{
		defaultFieldValues = new TatukGIS.NDK.TGIS_FieldList();
		for (int i = 0; i < base.Fields.Count; i++)
		{
			TatukGIS.NDK.TGIS_FieldInfo fieldInfo = FieldInfo(i);
			if (fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.String)
			{
				defaultFieldValues.Add(i, string.Empty);
				continue;
			}
			if (fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Number || fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Float)
			{
				defaultFieldValues.Add(i, 0);
				continue;
			}
			if (fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Boolean)
			{
				defaultFieldValues.Add(i, false);
				continue;
			}
			if (fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Date)
			{
				defaultFieldValues.Add(i, DateTime.Now);
			}
			else
			{
				defaultFieldValues.Add(i, null);
			}
		}
		OnFieldValuesBuilt(defaultFieldValues);
	}

	protected virtual void OnFieldValuesBuilt(TatukGIS.NDK.TGIS_FieldList fieldValues)
	{
	}

	protected virtual void SetupFields()
	{
		// AddObjectFields runs last and skips names that are already fields.
		AddBaseFields();
		AddSpecificFields();
		AddObjectFields();
	}

	/// <summary>
	/// Loads user fields into the layer's config, adds primary-table columns, then creates each
	/// config field the layer lacks; a field whose creation throws is skipped so the rest still
	/// load. For a geographic CS with an arc or region default shape, config.EnforceXYDigits is
	/// called.
	/// </summary>
	internal virtual void AddObjectFields()
	{
		LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(this);
		GetStorage().LoadUserFields(config, this);
		AddTableColumnFields(config);
		Dictionary<string, int> fieldIndexes = VectorLayerExtensions.GetFieldIndexMap(this);
		for (int i = 0; i < config.fieldList.Count; i++)
		{
			try
			{
				PCSWMM.LyrProp.TField tField = config.fieldList[i];
				if (!fieldIndexes.ContainsKey(tField.Name))
				{
					AddField(tField.Name, tField.FieldType, tField.Width, tField.Decimal);
				}
			}
			catch
			{
			}
		}
		if (base.CS != null && base.CS is TatukGIS.NDK.TGIS_CSGeographicCoordinateSystem && (VectorLayerExtensions.HasShapeTypeFlags(base.DefaultShapeType, TatukGIS.NDK.TGIS_ShapeType.Arc) || VectorLayerExtensions.HasShapeTypeFlags(base.DefaultShapeType, TatukGIS.NDK.TGIS_ShapeType.Region)))
		{
			config.EnforceXYDigits();
		}
	}

	/// <summary>
	/// Each primary-table column other than Name (case-insensitive, trimmed) that the config lacks
	/// becomes a config field: a value-type column such as double or int becomes Number 32/5,
	/// anything else String of width 50.
	/// </summary>
	private void AddTableColumnFields(LayerFieldConfig config)
	{
		if (primaryTable == null)
		{
			return;
		}
		for (int i = 0; i < primaryTable.Columns.Count; i++)
		{
			DataColumn dataColumn = primaryTable.Columns[i];
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(dataColumn.ColumnName, "Name") && config.FindListField(dataColumn.ColumnName) == null)
			{
				TatukGIS.NDK.TGIS_FieldInfo fieldInfo = new TatukGIS.NDK.TGIS_FieldInfo();
				fieldInfo.Name = (fieldInfo.NewName = dataColumn.ColumnName);
				if (dataColumn.DataType.IsValueType)
				{
					fieldInfo.FieldType = TatukGIS.NDK.TGIS_FieldType.Number;
					fieldInfo.Width = 32;
					fieldInfo.Decimal = 5;
				}
				else
				{
					fieldInfo.FieldType = TatukGIS.NDK.TGIS_FieldType.String;
					fieldInfo.Width = 50;
				}
				config.GetOrAddField(fieldInfo);
			}
		}
	}

	protected virtual void AddBaseFields()
	{
		AddDefinedFields(fieldDefinitions, GetObjectType());
	}

	/// <summary>
	/// Adds the type-specific definitions from LayerAreaCalculator under the same rules; unless
	/// that call returns the fieldDefinitions array itself, RimElev and the infiltration field are
	/// not added here.
	/// </summary>
	protected virtual void AddSpecificFields()
	{
		FieldCatalog.FieldDefinition[] definitions = LayerAreaCalculator.GetFieldDefinitions(GetObjectType());
		AddFieldDefinitions(definitions);
	}

	/// <summary>
	/// Type 4 hides indexes 1 and 2, and index 3 shows only for type 3: (4,3) gives false, (3,3)
	/// true, (0,1) true.
	/// </summary>
	internal static bool IsFieldVisible(int type, int index)
	{
		if (type == 4)
		{
			if (index == 1 || index == 2)
			{
				return false;
			}
		}
		if (index == 3 && type != 3)
		{
			return false;
		}
		return true;
	}

	protected void AddDefinedFields(FieldCatalog.FieldDefinition[] definitions, int type)
	{
		if (definitions == null)
		{
			return;
		}
		// IsReservedCategory is called only when the layer is project-backed, and only once per
		// call.
		bool reservedCategory = GetIsProjectBacked() && GetProject().IsReservedCategory(type);
		for (int i = 0; i < definitions.Length; i++)
		{
			FieldCatalog.FieldDefinition definition = definitions[i];
			string fieldName = definition.GetLayerFieldName();
			// The comparison is by reference, so visibility filtering applies only when the exact
			// link-column array is passed.
			if (string.IsNullOrEmpty(fieldName) || (definitions == PcswmmResultUpdater.GetLinkColumns() && !IsFieldVisible(type, i)))
			{
				continue;
			}
			AddField(fieldName, definition.LayerFieldType, definition.FieldWidth, definition.FieldDecimals);
			// The extra fields below are inserted only while walking this layer's own definition
			// array, right after the field at index 7 or 24.
			if (definitions != fieldDefinitions)
			{
				continue;
			}
			if (reservedCategory && i == 7)
			{
				AddField("RimElev", TatukGIS.NDK.TGIS_FieldType.Number, 32, 5);
			}
			if (GetIsProjectBacked() && type == 0 && i == 24)
			{
				definition = FieldCatalog.InfiltrationModelField;
				AddField(definition.ShortName, definition.LayerFieldType, definition.FieldWidth, definition.FieldDecimals);
			}
		}
	}

	protected TatukGIS.NDK.TGIS_FieldList CopyFieldValues()
	{
		// Each shape gets its own copy so edits never alter the shared template.
		TatukGIS.NDK.TGIS_FieldList values = new TatukGIS.NDK.TGIS_FieldList();
		defaultFieldValues.CopyTo(values);
		return values;
	}

	protected void SetFieldValuesFor(string id, Dictionary<string, int> primaryIndex, Dictionary<string, int> secondaryIndex, TatukGIS.NDK.TGIS_FieldList fieldValues)
	{
		// Primary first, then secondary, so secondary values overwrite shared columns.
		SetFieldValuesFromTable(id, primaryIndex, primaryTable, fieldValues);
		SetFieldValuesFromTable(id, secondaryIndex, secondaryTable, fieldValues);
	}

	private void SetFieldValuesFromTable(string id, Dictionary<string, int> rowIndex, DataTable table, TatukGIS.NDK.TGIS_FieldList fieldValues)
	{
		if (rowIndex != null && rowIndex.ContainsKey(id))
		{
			rowIndex.TryGetValue(id, out var value);
			// Starts at column 1 because column 0 is the ID used for the row lookup.
			for (int i = 1; i < table.Columns.Count; i++)
			{
				SetFieldValue(table.Columns[i].ColumnName, table.Rows[value].ItemArray[i], fieldValues);
			}
		}
	}

	protected void SetFieldValue(string fieldName, object value, TatukGIS.NDK.TGIS_FieldList fieldValues)
	{
		// Null values leave the default in place and unknown field names are ignored.
		if (value != null)
		{
			int index = FindFieldInternal(fieldName);
			if (index >= 0)
			{
				fieldValues[index] = value;
			}
		}
	}

	internal void LoadPrimaryTable(System.Data.SQLite.SQLiteDataReader reader)
	{
		primaryTable = new DataTable();
		// Reads all rows from the reader and replaces any earlier table.
		primaryTable.Load(reader);
	}

	internal void LoadSecondaryTable(System.Data.SQLite.SQLiteDataReader reader)
	{
		secondaryTable = new DataTable();
		secondaryTable.Load(reader);
		if (GetObjectType() == 5)
		{
			for (int i = 0; i < secondaryTable.Columns.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(secondaryTable.Columns[i].ColumnName, "Slope"))
				{
					SetHasSlope(true);
				}
			}
		}
		Dictionary<string, int> fieldIndexes = VectorLayerExtensions.GetFieldIndexMap(this);
		for (int j = 0; j < secondaryTable.Columns.Count; j++)
		{
			string columnName = secondaryTable.Columns[j].ColumnName;
			// Columns that are not yet fields and pass MapControl.smethod_25 for this object type
			// are added as Number 32/5, and UserObject is set to null after each add.
			if (!fieldIndexes.ContainsKey(columnName) && MapControl.smethod_25(columnName, GetObjectType()))
			{
				AddField(columnName, TatukGIS.NDK.TGIS_FieldType.Number, 32, 5);
				base.UserObject = null;
			}
		}
	}

	protected virtual void AddShapesFromTable(Dictionary<string, int> secondaryIndex, Dictionary<string, int> primaryIndex)
	{
		// Progress total is the size of the project list shown by this layer.
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("2643"), base.Name), GetProject().Lists[GetListIndex()].Count, false);
		List<PCSWMM.LyrProp.TField> cachedFields = LayerFieldConfig.GetCachedFields(this);
		foreach (KeyValuePair<string, PCSWMM.TObject> item in GetProject().Lists[GetListIndex()])
		{
			cursorUdf[0].currShape = base.AddShape(CreateShapeFor(item.Value));
			// A null shape means the object is skipped and progress does not advance.
			if (cursorUdf[0].currShape != null)
			{
				PopulateShape(cursorUdf[0].currShape, item.Value, primaryIndex, secondaryIndex);
				ShapeExtensions.ApplyExpressionFields(cursorUdf[0].currShape, cachedFields);
				progress.Increment(1);
			}
		}
		progress.Finish();
		// Subscribed only after every shape is filled, so the initial population is not written
		// back to project objects.
		SubscribeShapeChanges();
	}

	protected void AddFieldDefinitions(FieldCatalog.FieldDefinition[] definitions)
	{
		AddDefinedFields(definitions, GetObjectType());
	}

	internal void RegisterFieldIndex(FieldCatalog.FieldDefinition[] definitions, int index)
	{
		string fieldName = definitions[index].GetLayerFieldName();
		if (!string.IsNullOrEmpty(fieldName))
		{
			// Dictionary.Add throws if the name (ignoring case) is already mapped; empty names are
			// skipped.
			FieldIndexes.Add(fieldName, index);
		}
	}

	internal void SubscribeShapeChanges()
	{
		base.ShapeFieldChangeEvent += OnShapeFieldChange;
	}

	protected void FillShapeFromObject(TatukGIS.NDK.TGIS_Shape shape, PCSWMM.TObject obj)
	{
		PopulateShape(shape, obj, primaryRowIndex, secondaryRowIndex);
	}

	/// <summary>
	/// Installs a fresh copy of the defaults on the shape, writes identity fields, fills object
	/// values, then table rows last so that table values win over object data for the same field.
	/// </summary>
	protected void PopulateShape(TatukGIS.NDK.TGIS_Shape shape, PCSWMM.TObject obj, Dictionary<string, int> primaryIndex, Dictionary<string, int> secondaryIndex)
	{
		TatukGIS.NDK.TGIS_FieldList fieldValues = CopyFieldValues();
		AppHelpers.SetPrivateFieldValue(shape, "mappedFields", typeof(TatukGIS.NDK.TGIS_Shape), fieldValues);
		WriteIdentityFields(shape, obj);
		FillCustomValues(shape, obj, fieldValues);
		SetFieldValuesFor(obj.ID, primaryIndex, secondaryIndex, fieldValues);
	}

	private void WriteIdentityFields(TatukGIS.NDK.TGIS_Shape shape, PCSWMM.TObject obj)
	{
		// Links write their own fields through SaveToShape and skip Name, X and Y; other objects
		// get Name, plus X and Y when they are nodes.
		shape = shape.MakeEditable();
		if (obj is PCSWMM.TLink)
		{
			(obj as PCSWMM.TLink).SaveToShape(shape);
			return;
		}
		shape.SetField("Name", obj.ID);
		if (obj is PCSWMM.TBaseNode tBaseNode)
		{
			shape.SetField("X", tBaseNode.X);
			shape.SetField("Y", tBaseNode.Y);
		}
	}

	protected virtual void FillCustomValues(TatukGIS.NDK.TGIS_Shape shape, PCSWMM.TObject obj, TatukGIS.NDK.TGIS_FieldList fieldValues)
	{
		// Descript comes from GeneralNotes and TAG from Data[4]; then every FieldIndexes entry is
		// filled from Data.
		SetFieldValue("Descript", obj.GeneralNotes, fieldValues);
		SetFieldValue("TAG", obj.Data[4], fieldValues);
		SetDataFields(fieldValues, FieldIndexes, obj.Data);
	}

	/// <summary>
	/// Non-numeric fields receive the raw string. For numeric fields "*" becomes -99; other text is
	/// converted by ParseDoubleOrZero. Entries with no matching layer field are skipped.
	/// </summary>
	protected void SetDataFields(TatukGIS.NDK.TGIS_FieldList fieldValues, Dictionary<string, int> indexes, string[] data)
	{
		foreach (KeyValuePair<string, int> item in indexes)
		{
			int index = FindFieldInternal(item.Key);
			if (index < 0)
			{
				continue;
			}
			TatukGIS.NDK.TGIS_FieldInfo fieldInfo = FieldInfo(index);
			if (fieldInfo.FieldType != TatukGIS.NDK.TGIS_FieldType.Number && fieldInfo.FieldType != TatukGIS.NDK.TGIS_FieldType.Float)
			{
				fieldValues[index] = data[item.Value];
			}
			else if (data[item.Value] == "*")
			{
				fieldValues[index] = -99;
			}
			else
			{
				fieldValues[index] = AppHelpers.ParseDoubleOrZero(data[item.Value]);
			}
		}
	}

	protected virtual TatukGIS.NDK.TGIS_Shape CreateShapeFor(PCSWMM.TObject obj)
	{
		// Returns null here; a null result means AddShapesFromTable adds no shape for the object.
		return null;
	}

	internal virtual TatukGIS.NDK.TGIS_Shape BuildShape(PCSWMM.TObject obj)
	{
		return null;
	}

	protected TatukGIS.NDK.TGIS_Shape CreateShape(PCSWMM.TObject obj)
	{
		TatukGIS.NDK.TGIS_Shape result = null;
		switch (GetObjectType())
		{
		case 0:
		case 1:
		case 2:
			result = CreatePointShape(obj);
			break;
		case 3:
		case 4:
		case 5:
			result = CreateLinkShape(obj);
			break;
		}
		return result;
	}

	protected TatukGIS.NDK.TGIS_Shape CreateShapeByType(PCSWMM.TObject obj)
	{
		TatukGIS.NDK.TGIS_Shape result = null;
		switch (GetObjectType())
		{
		case 0:
			result = CreateSubcatchmentShape(obj);
			break;
		case 1:
		case 2:
		case 3:
		case 4:
			result = CreatePointShape(obj);
			break;
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
			result = CreateLinkShape(obj);
			break;
		}
		return result;
	}

	private TatukGIS.NDK.TGIS_Shape CreateSubcatchmentShape(PCSWMM.TObject obj)
	{
		// The cast throws InvalidCastException for any object that is not a TSubcatch; the
		// subcatchment writes its own geometry into the polygon.
		PCSWMM.TSubcatch tSubcatch = (PCSWMM.TSubcatch)obj;
		TatukGIS.NDK.TGIS_Shape polygon = new TatukGIS.NDK.TGIS_ShapePolygon(null, null, false, -1L, null, TatukGIS.NDK.TGIS_DimensionType.XYZ);
		tSubcatch.WriteGeometry(polygon);
		return polygon;
	}

	protected virtual TatukGIS.NDK.TGIS_Shape CreatePointShape(PCSWMM.TObject obj)
	{
		// Builds a single-point shape at the node's X and Y, locked to projection while points are
		// added; non-node objects fail the cast.
		PCSWMM.TBaseNode tBaseNode = (PCSWMM.TBaseNode)obj;
		TatukGIS.NDK.TGIS_Shape point = new TatukGIS.NDK.TGIS_ShapePoint(null, null, false, -1L, null, TatukGIS.NDK.TGIS_DimensionType.XYZ);
		point.Reset();
		point.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
		point.AddPart();
		point.AddPoint(new TatukGIS.NDK.TGIS_Point(tBaseNode.X, tBaseNode.Y));
		point.Unlock();
		return point;
	}

	/// <summary>
	/// Builds the polyline from the start node, the link's vertices, then the end node, dropping a
	/// vertex that lies within IsSamePoint tolerance of its neighbour. Example: start (0,0),
	/// vertices [(0,0),(5,5)], end (10,0) gives (0,0),(5,5),(10,0).
	/// </summary>
	protected TatukGIS.NDK.TGIS_Shape CreateLinkShape(PCSWMM.TObject obj)
	{
		PCSWMM.TLink tLink = (PCSWMM.TLink)obj;
		List<TatukGIS.NDK.TGIS_Point> points = new List<TatukGIS.NDK.TGIS_Point>();
		PCSWMM.TBaseNode tBaseNode = GetProject().FindNodeInAnyList(tLink.Node1);
		if (tBaseNode != null)
		{
			TatukGIS.NDK.TGIS_Point item = new TatukGIS.NDK.TGIS_Point(tBaseNode.X, tBaseNode.Y);
			points.Add(item);
		}
		List<TatukGIS.NDK.TGIS_Point> vertices = tLink.GetPoints();
		if (vertices != null && vertices.Count > 0)
		{
			if (points.Count > 0 && IsSamePoint(points[0], vertices[0]))
			{
				vertices.RemoveAt(0);
			}
			points.AddRange(vertices);
		}
		tBaseNode = GetProject().FindNodeInAnyList(tLink.Node2);
		if (tBaseNode != null)
		{
			TatukGIS.NDK.TGIS_Point endPoint = new TatukGIS.NDK.TGIS_Point(tBaseNode.X, tBaseNode.Y);
			// With fewer than two points the end node is always added, so start (0,0) with no
			// vertices and end (0,0) gives the two points (0,0),(0,0).
			if (points.Count < 2 || !IsSamePoint(points[points.Count - 1], endPoint))
			{
				points.Add(endPoint);
			}
		}
		if (points.Count == 0)
		{
			// With no nodes and no vertices the arc is a single point at the layer extent's
			// centre: X 0–100 and Y 0–50 give (50,25).
			TatukGIS.NDK.TGIS_Point item2 = new TatukGIS.NDK.TGIS_Point((base.Extent.XMax + base.Extent.XMin) / 2.0, (base.Extent.YMax + base.Extent.YMin) / 2.0);
			points.Add(item2);
		}
		TatukGIS.NDK.TGIS_Shape arc = new TatukGIS.NDK.TGIS_ShapeArc(null, null, false, -1L, null, TatukGIS.NDK.TGIS_DimensionType.XYZ);
		arc.Reset();
		arc.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
		arc.AddPart();
		for (int i = 0; i < points.Count; i++)
		{
			arc.AddPoint(points[i]);
		}
		arc.Unlock();
		return arc;
	}

	internal void SuspendFieldEvents()
	{
		// Not counted: one ResumeFieldEvents re-enables handling however many times this was
		// called.
		fieldEventsSuspended = true;
	}

	internal void ResumeFieldEvents()
	{
		fieldEventsSuspended = false;
	}

	private void OnShapeFieldChange(object sender, TatukGIS.NDK.TGIS_ShapeFieldChangeEventArgs e)
	{
		if (!fieldEventsSuspended)
		{
			ApplyFieldChange(e);
		}
	}

	/// <summary>
	/// An edit to a field in FieldIndexes is written as text into the object's Data slot; an edit
	/// to Descript goes to GeneralNotes; other fields, and shapes with no matching object, are
	/// ignored.
	/// </summary>
	internal virtual void ApplyFieldChange(TatukGIS.NDK.TGIS_ShapeFieldChangeEventArgs args)
	{
		TatukGIS.NDK.TGIS_FieldInfo fieldInfo = FieldInfo(args.Id);
		if (FieldIndexes.ContainsKey(fieldInfo.Name))
		{
			FieldIndexes.TryGetValue(fieldInfo.Name, out var value);
			TatukGIS.NDK.TGIS_Shape shape = args.Shape;
			PCSWMM.TObject tObject = FindObject(shape);
			if (tObject != null)
			{
				tObject.Data[value] = AppHelpers.GetShapeFieldString(shape, fieldInfo.Name);
			}
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldInfo.Name, "Descript"))
		{
			TatukGIS.NDK.TGIS_Shape descShape = args.Shape;
			PCSWMM.TObject tObject2 = FindObject(descShape);
			if (tObject2 != null)
			{
				tObject2.GeneralNotes = AppHelpers.GetShapeFieldString(descShape, fieldInfo.Name);
			}
		}
	}

	internal PCSWMM.TObject FindObject(TatukGIS.NDK.TGIS_Shape shape)
	{
		// Null for a null shape, an empty name, or a name missing from this layer's project list.
		string name = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		if (GetProject().Lists[GetListIndex()].ContainsKey(name))
		{
			GetProject().Lists[GetListIndex()].TryGetValue(name, out var value);
			return value;
		}
		return null;
	}

	/// <summary>
	/// Copies CS and structure, then adds each shape to target and sets every field in the field
	/// index map by name, and finally copies display parameters; a null target does nothing.
	/// </summary>
	internal void ExportToLayer(TatukGIS.NDK.TGIS_LayerVector target)
	{
		if (target == null)
		{
			return;
		}
		target.CS = base.CS;
		target.ImportStructure(this);
		Dictionary<string, int> fieldIndexes = VectorLayerExtensions.GetFieldIndexMap(this);
		List<long> shapeIds = AppHelpers.GetAllShapeIds(this);
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("2639"), base.Name), shapeIds.Count, false);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TatukGIS.NDK.TGIS_Shape shape = GetShape(shapeIds[i]);
			TatukGIS.NDK.TGIS_Shape copy = target.AddShape(shape);
			foreach (string key in fieldIndexes.Keys)
			{
				copy.SetField(key, shape.GetField(key));
			}
			progress.Increment(0);
		}
		progress.Finish();
		VectorLayerExtensions.CopyParamsFrom(target, this);
	}

	internal void CopyShapeFields(TatukGIS.NDK.TGIS_Shape source, TatukGIS.NDK.TGIS_Shape target)
	{
		// Saves and restores the previous flag in finally, so nested calls and exceptions keep the
		// caller's state while CopyFields writes without reaching project objects.
		bool suspended = fieldEventsSuspended;
		fieldEventsSuspended = true;
		try
		{
			target.CopyFields(source);
		}
		finally
		{
			fieldEventsSuspended = suspended;
		}
	}

	/// <summary>
	/// Renames the field to an unused underscore name, then deletes it under that name. For "Depth"
	/// with "_Depth" taken, it tries "_Depth0", then "_Depth1", and so on. An unknown name does
	/// nothing.
	/// </summary>
	internal void HideField(string fieldName)
	{
		int index = FindFieldInternal(fieldName);
		if (index < 0)
		{
			return;
		}
		TatukGIS.NDK.TGIS_FieldInfo fieldInfo = FieldInfo(index);
		string newName = "_" + fieldName;
		int suffix = 0;
		while (FindFieldInternal(newName) >= 0)
		{
			newName = "_" + fieldName + suffix;
			suffix++;
		}
		RenameField(fieldName, newName, fieldInfo.Width, fieldInfo.Decimal);
		fieldInfo.Name = newName;
		fieldName = newName;
		DeleteField(fieldName);
	}

	public override void AddField(string _name, TatukGIS.NDK.TGIS_FieldType _type, int _width, int _decimal)
	{
		// Removing the name from the hidden and excluded sets first means the new field is listed
		// in neither.
		if (HiddenFields != null && HiddenFields.ContainsKey(_name))
		{
			HiddenFields.Remove(_name);
		}
		if (ExcludedFields != null && ExcludedFields.ContainsKey(_name))
		{
			ExcludedFields.Remove(_name);
		}
		base.AddField(_name, _type, _width, _decimal);
	}

	internal void ClearCaches()
	{
		// Does nothing for a set that is null.
		HiddenFields?.Clear();
		ExcludedFields?.Clear();
	}

	internal TatukGIS.NDK.TGIS_Layer ExportAsLayer()
	{
		// Exports over the full extent and default shape type into a plain TGIS_LayerVector, then
		// copies name, caption and parameters through string form.
		TatukGIS.NDK.TGIS_LayerVector copy = new TatukGIS.NDK.TGIS_LayerVector();
		base.ExportLayer(copy, base.Extent, base.DefaultShapeType, "", false);
		copy.Name = base.Name;
		copy.Caption = base.Caption;
		TatukGIS.RTL.TStringList tStringList = new TatukGIS.RTL.TStringList();
		base.ParamsList.SaveToStrings(tStringList);
		copy.ParamsList.LoadFromStrings(tStringList);
		return copy;
	}

	private bool IsSamePoint(TatukGIS.NDK.TGIS_Point first, TatukGIS.NDK.TGIS_Point second)
	{
		// Tolerance is 0.001 in projected units and 1E-05 for a geographic CS; the test is
		// strictly less than.
		double distance = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(first, second);
		double tolerance = 0.001;
		if (base.CS is TatukGIS.NDK.TGIS_CSGeographicCoordinateSystem)
		{
			tolerance = 1E-05;
		}
		return distance < tolerance;
	}
}
