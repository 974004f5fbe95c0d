/*
 * Builds the property-grid rows for a node shape from its layer's field catalog, then appends more
 * groups before StoreCustomProperty saves the result. Those groups are rim elevation, inflows,
 * custom fields, surcharge fields for layer index 4, event and hydraulic columns, report columns
 * chosen by layer name, map fields and area fields. The main loop walks the field definitions in
 * order, tracks the current heading as the category, and picks the editor, caption, units and
 * description of each row. A row is dropped when TryAddProperty fails, when the engine version
 * excludes it, or when IsFieldApplicable rules it out for the current type value. The version
 * falls back to SWMM 5.2.4 when no engine settings are available.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

internal class ShapePropertyBuilder3 : ShapePropertyBuilder
{
	internal ShapePropertyBuilder3(TGIS_Shape shape)
		: base(shape)
	{
	}

	internal override void AddProperties(CustomProperty customProperty)
	{
		string typeCaption = Localizer2.GetLocalizedString("3040");
		string typeValue = "";
		int typeIndex = -1;
		TProject project = MainForm.GetProject();
		string flowUnits = project.GetUnitSystemName();
		TGIS_LayerVector layer = shape.Layer;
		double version;
		if (MainForm.HasEngineSettings() && MainForm.EngineSettings != null)
		{
			version = SwmmVersions.GetVersionNumber(MainForm.EngineSettings.EngineVersion);
		}
		else
		{
			version = SwmmVersions.GetVersionNumber(SwmmVersions.SwmmVersion.SWMM5_2_4);
		}
		// With several shapes selected, the Name, X, Y and file rows below are shown empty and
		// read-only.
		bool isFromTemplate = AppHelpers.HasMultipleSelectedShapes(layer);
		FieldCatalog.FieldDefinition[] getInlet = ProjectLayerSync.GetFieldDefinitions(LayerIndex);
		string shapeName = shape == null ? null : ShapeExtensions.GetName(shape);
		// The node is looked up by the shape's name in project list LayerIndex + 3, and its
		// coordinates are synced with the shape before any row is built.
		TNode node = project.FindNodeInList(LayerIndex + 3, shapeName);
		MainForm.LayerSync.SyncNodeCoordinates(node, shape);
		// category starts at the indented default and is replaced at each heading row;
		// ResolveCategory adjusts it in place each time.
		string category = AppConstants.DeepIndentText;
		LayerHelper.ResolveCategory(ref category);
		for (int dataVal = 0; dataVal < getInlet.Length; dataVal++)
		{
			FieldCatalog.FieldDefinition stLocStruc = getInlet[dataVal];
			// Index records the row's position in the catalog, and IsFieldApplicable and
			// IsPropertyAllowed compare against this value.
			stLocStruc.Index = dataVal;
			CustomPropertyItem property;
			// Rows that TryAddProperty rejects are skipped before the switch runs, so a rejected
			// heading row leaves the category unchanged.
			if (!TryAddProperty(stLocStruc, category, out property))
			{
				continue;
			}
			switch (stLocStruc.EditStyle)
			{
			// A heading only switches the category for the rows after it and is never added as a
			// property itself.
			case FieldCatalog.TEditStyle.esHeading:
				category = stLocStruc.Caption;
				LayerHelper.ResolveCategory(ref category);
				continue;
			case FieldCatalog.TEditStyle.esEdit:
				if (isFromTemplate)
				{
					string key = stLocStruc.Key;
					if (AppHelpers.EqualsIgnoreCaseTrimmed(key, "Name") || AppHelpers.EqualsIgnoreCaseTrimmed(key, "X") || AppHelpers.EqualsIgnoreCaseTrimmed(key, "Y"))
					{
						property.SetReadOnly(true);
						property.SetValue(string.Empty);
					}
				}
				break;
			case FieldCatalog.TEditStyle.esButton:
			{
				string caption = stLocStruc.Caption;
				// The outfall's stage series, by its field name, as the inflow series by its index.
				if (stLocStruc.Key == FieldCatalog.OutfallFields()[13].Key)
				{
					property.EditorType = typeof(ButtonEditor3);
				}
				else if (caption == FieldCatalog.GetButtonCaption())
				{
					property.EditorType = typeof(ButtonEditorType);
				}
				else if (caption == FieldCatalog.GetFileCaption())
				{
					if (isFromTemplate)
					{
						property.SetReadOnly(true);
						property.SetValue(string.Empty);
					}
					else
					{
						property.EditorType = typeof(FileEditor);
					}
				}
				else if (caption == FieldCatalog.GetColorCaption())
				{
					property.EditorType = typeof(ColorEditor);
				}
				else if (caption == FieldCatalog.GetCurveCaption() || caption == FieldCatalog.GetStorageCurveCaption())
				{
					property.EditorType = typeof(CurveEditorType);
				}
				else if (caption == FieldCatalog.GetSeriesCaption())
				{
					property.EditorType = typeof(ButtonEditor3);
				}
				break;
			}
			}
			// On layer index 2, catalog row 9 is kept only from version 51009 on, with the
			// subcatchment ids as its choices. Earlier versions drop the row entirely.
			if (LayerIndex == 2 && dataVal == 9)
			{
				if (version < 51009.0)
				{
					continue;
				}
				property.Choices = MainForm.GetProject().GetSubcatchIds();
			}
			// The type value must be read before the fields it governs, since later rows are
			// filtered against it; rows ahead of the type field are tested with an empty type and
			// always pass. The type fields are choices.
			if (stLocStruc.EditStyle == FieldCatalog.TEditStyle.esComboList && (stLocStruc.Caption == typeCaption || stLocStruc.Caption == FieldCatalog.GetShapeTypeCaption()))
			{
				typeValue = AppHelpers.GetShapeFieldString(shape, stLocStruc.GetFieldName());
				typeIndex = AppHelpers.IndexOfTrimmedMatch(typeValue, FieldCatalog.StorageTypes);
			}
			// For example, an outfall whose type matches the first entry of OutfallTypes drops
			// catalog rows 15 to 18 here.
			if (!IsFieldApplicable(layer.Name, stLocStruc, typeValue))
			{
				continue;
			}
			// The units for the current unit system are appended to both caption and description.
			// Rows 14 and 16 of layer 3 use the project's flow unit name instead.
			string prefix = stLocStruc.Units[UnitSystemIndex];
			string suffixEndSharp = stLocStruc.Caption;
			string qmax = stLocStruc.Description;
			// On layer 4, type index 5 gives rows 19 and 20 other localized captions. Rows 15 to
			// 17 get a suffix that depends on the unit system, added before the units.
			if (LayerIndex == 4)
			{
				if (typeIndex == 5)
				{
					if (dataVal == 19)
					{
						suffixEndSharp = Localizer2.GetLocalizedString("10644");
					}
					else if (dataVal == 20)
					{
						suffixEndSharp = Localizer2.GetLocalizedString("10645");
					}
				}
				if (dataVal == 15 || dataVal == 16 || dataVal == 17)
				{
					if (project.UnitSystem == FieldCatalog.TUnitSystem.SI)
					{
						qmax = qmax + AppConstants.ApplyLabel;
					}
					else
					{
						qmax = qmax + AppConstants.CancelLabel;
					}
				}
			}
			else if (LayerIndex == 3 && (dataVal == 16 || dataVal == 14))
			{
				prefix = flowUnits;
			}
			if (!string.IsNullOrEmpty(prefix))
			{
				suffixEndSharp += prefix;
				qmax += prefix;
			}
			// Layer 4 version rules: row 13 appears only for version exactly 51006; row 11 is
			// read-only with a fixed description from 51006 on; row 10 is read-only below 51013.
			// These run after the units were appended, so the added text follows the units.
			if (LayerIndex == 4)
			{
				if (dataVal == 13)
				{
					if (version != 51006.0)
					{
						continue;
					}
					qmax = qmax + AppConstants.SentenceEnd() + SwmmReportImporter.GetHeaderPrefix();
				}
				if (version >= 51006.0 && dataVal == 11)
				{
					property.SetReadOnly(true);
					qmax = Localizer2.GetLocalizedString("8799");
				}
				if (dataVal == 10)
				{
					if (version < 51013.0)
					{
						property.SetReadOnly(true);
					}
					qmax += SwmmReportImporter.GetSwmm5101Header();
				}
			}
			// Caption and description are set last so every adjustment above reaches the row.
			property.SetDisplayName(suffixEndSharp);
			property.SetDescription(qmax);
			customProperty.Properties.Add(property);
		}
		// This runs after the loop so the rim elevation row can be inserted at position 8 among
		// the rows already added.
		custProp_addInletData(customProperty, category);
		AddInflowProperties(customProperty, flowUnits);
		AddExtraFieldProperties(customProperty);
		if (LayerIndex == 4)
		{
			AddSurchargeProperties(customProperty, version);
		}
		// Event result rows are added only when UpdateColumns reports true for this shape.
		if (MainForm.Analyses.EventAnalysis.UpdateColumns(shape, AppConstants.SaveMenuLabel))
		{
			AddLookupProperties(EventAnalysis2.GetColumnDefinitions(), customProperty, EventAnalysis2.GetGroupName());
		}
		AddDimensionProperties(HydraulicFields.GetDefinitions(), customProperty, AppConstants.ItemIndentText);
		// Layer names are compared trimmed and case-insensitively. Storage report columns go only
		// to the layer named ObjectTypeNames[4]. The layer named ObjectTypeNames[2] gets runoff
		// columns, plus LidFieldDefinitions rows when project list 26 has entries.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(shape.Layer.Name, AppConstants.ObjectTypeNames[4]))
		{
			AddUnitizedProperties(StorageReportFormat.GetFieldDefinitions(), StorageReportFormat.GetHeaders(), StorageReportFormat.GetUnitLabels(), customProperty);
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(shape.Layer.Name, AppConstants.ObjectTypeNames[2]))
		{
			AddUnitizedProperties(SwmmReportImporter.GetRunoffColumns(), SwmmReportImporter.GetRunoffLabels(), SwmmReportImporter.GetRunoffUnits(), customProperty);
			if (MainForm.GetProject().Lists[26].Count > 0)
			{
				AddUnitizedProperties(MainForm.LayerSync.LidFieldDefinitions, MainForm.LayerSync.PollutantLoadLabels, MainForm.LayerSync.PollutantLoadUnits, customProperty);
			}
		}
		AddMapProperties(MainForm.MapView.MapFieldDefinitions, customProperty, true);
		LayerAreaCalculator areaCalculator = new LayerAreaCalculator();
		areaCalculator.AddCustomProperties(customProperty, shape, PropertyIndex, LayerHelper);
		// StoreCustomProperty runs only after every group has been added.
		StoreCustomProperty(customProperty);
	}

	/// <summary>
	/// Adds the surcharge group. Every row is skipped for versions below 50015 and for version
	/// exactly 51006.
	/// </summary>
	private void AddSurchargeProperties(CustomProperty customProperty, double version)
	{
		FieldCatalog.FieldDefinition[] calMax = FieldCatalog.GetSurchargeFields();
		string category = "\t\t\t\t\t" + FieldCatalog.GetSurchargeHeading();
		LayerHelper.ResolveCategory(ref category);
		string spliceAreaLabel;
		for (int i = 0; i < calMax.Length; i++)
		{
			FieldCatalog.FieldDefinition stLocStruc = calMax[i];
			stLocStruc.Index = i;
			CustomPropertyItem property;
			if (!TryAddProperty(stLocStruc, category, out property) || version < 50015.0 || version == 51006.0)
			{
				continue;
			}
			string dataVal = stLocStruc.Units[UnitSystemIndex];
			// Above 51006, row 2 shows no units. Each description then takes the units: row 1
			// formats them into its text through the placeholder, and the other rows append them.
			if (i == 2 && version > 51006.0)
			{
				dataVal = string.Empty;
			}
			property.SetUnits(dataVal);
			if (version > 51006.0)
			{
				spliceAreaLabel = FieldCatalog.GetSurchargeDescriptions()[i];
				if (i == 1)
				{
					spliceAreaLabel = string.Format(spliceAreaLabel, dataVal);
				}
				else
				{
					spliceAreaLabel += dataVal;
				}
				property.SetDescription(spliceAreaLabel);
			}
			customProperty.Properties.Add(property);
		}
	}

	/// <summary>
	/// Builds the rim elevation row by hand. Its caption has the units appended. Its description is
	/// formatted with the lowercased display label of the layer and ends with the units. Its value
	/// is read from the RimElev field.
	/// </summary>
	private void custProp_addInletData(CustomProperty customProperty, string category)
	{
		FieldCatalog.FieldDefinition stLocStruc = FieldCatalog.GetRimElevationField();
		string text = stLocStruc.Units[UnitSystemIndex];
		string text2a = stLocStruc.Caption;
		if (!string.IsNullOrEmpty(text))
		{
			text2a += text;
		}
		string text3a = string.Format(stLocStruc.Description, AppConstants.DisplayLabels()[LayerIndex].ToLower()) + text + AppConstants.SentenceEnd();
		// Every layer other than index 2 gets one more localized line in the description.
		if (LayerIndex != 2)
		{
			text3a = text3a + Environment.NewLine + Localizer2.GetLocalizedString("2668");
		}
		string text4a = AppHelpers.GetShapeFieldString(shape, "RimElev");
		int test = (int)stLocStruc.EditStyle;
		string text5a = stLocStruc.Key;
		// Any earlier index entry for this key is removed before the row is created.
		PropertyIndex.Remove(text5a);
		bool bool2;
		bool explicitCast;
		// For an expression field, the constructor flag is set to true, the edit style becomes 1,
		// and the row is locked.
		if (LayerHelper.IsExpressionField(text5a))
		{
			bool2 = true;
			test = 1;
			explicitCast = true;
		}
		else
		{
			bool2 = false;
			explicitCast = false;
		}
		CustomPropertyItem stHGInletBase2 = new CustomPropertyItem(text2a, text5a, typeof(double), category, text3a, text4a, bool2, null, null, test, customProperty.Properties.Count);
		if (explicitCast)
		{
			stHGInletBase2.Locked = explicitCast;
		}
		customProperty.Properties.InsertAt(8, stHGInletBase2);
	}

	/// <summary>
	/// An empty type value keeps every row. Otherwise the type is matched exactly against the
	/// layer's type list. A position with no case, including one past the end of the list when
	/// nothing matches, keeps the row.
	/// </summary>
	private bool IsFieldApplicable(string layerName, FieldCatalog.FieldDefinition definition, string typeValue)
	{
		bool result = true;
		if (typeValue == "")
		{
			return result;
		}
		// For this layer each type position hides a set of rows: 0 hides 15 to 18, 1 hides 14 and
		// 16 to 18, 2 hides 14 and 15, and 3 hides 14 to 18.
		if (layerName == AppConstants.ObjectTypeNames[3])
		{
			int num2 = 0;
			while (num2 < FieldCatalog.OutfallTypes.Length && !(typeValue == FieldCatalog.OutfallTypes[num2]))
			{
				num2++;
			}
			switch (num2)
			{
			case 0:
				if (definition.Index == 15 || definition.Index == 16 || definition.Index == 17 || definition.Index == 18)
				{
					result = false;
				}
				break;
			case 1:
				if (definition.Index == 14 || definition.Index == 16 || definition.Index == 17 || definition.Index == 18)
				{
					result = false;
				}
				break;
			case 2:
				if (definition.Index == 14 || definition.Index == 15)
				{
					result = false;
				}
				break;
			case 3:
				if (definition.Index == 14 || definition.Index == 15 || definition.Index == 16 || definition.Index == 17 || definition.Index == 18)
				{
					result = false;
				}
				break;
			}
			return result;
		}
		// Positions 0 and 1 hide rows 11 to 14. Positions 2 to 5 each keep one of rows 11 to 14
		// and hide the other three, so position 2 keeps 11 and position 5 keeps 14.
		if (layerName == AppConstants.ObjectTypeNames[2])
		{
			int num2 = 0;
			while (num2 < FieldCatalog.JunctionTypes.Length && !(typeValue == FieldCatalog.JunctionTypes[num2]))
			{
				num2++;
			}
			switch (num2)
			{
			case 0:
			case 1:
				if (definition.Index == 11 || definition.Index == 12 || definition.Index == 13 || definition.Index == 14)
				{
					result = false;
				}
				break;
			case 2:
				if (definition.Index == 12 || definition.Index == 13 || definition.Index == 14)
				{
					result = false;
				}
				break;
			case 3:
				if (definition.Index == 11 || definition.Index == 13 || definition.Index == 14)
				{
					result = false;
				}
				break;
			case 4:
				if (definition.Index == 11 || definition.Index == 12 || definition.Index == 14)
				{
					result = false;
				}
				break;
			case 5:
				if (definition.Index == 11 || definition.Index == 12 || definition.Index == 13)
				{
					result = false;
				}
				break;
			}
			return result;
		}
		// Storage-like rows defer to IsPropertyAllowed, which uses IndexOfOption rather than the
		// exact loop above.
		if (layerName == AppConstants.ObjectTypeNames[4])
		{
			result = IsPropertyAllowed(typeValue, definition.Index);
		}
		return result;
	}

	/// <summary>
	/// Each storage type position hides a set of rows among 15 to 22. A type that IndexOfOption
	/// places outside 0 to 5 falls to default, which hides rows 18 to 22, the same as position 0.
	/// </summary>
	internal static bool IsPropertyAllowed(string typeName, int fieldIndex)
	{
		bool allowed = true;
		int storageType = SwmmInputWriter.IndexOfOption(FieldCatalog.StorageTypes, typeName);
		switch (storageType)
		{
		case 0:
			if (fieldIndex == 18 || fieldIndex == 19 || fieldIndex == 20 || fieldIndex == 21 || fieldIndex == 22)
			{
				allowed = false;
			}
			break;
		case 1:
			if (fieldIndex == 15 || fieldIndex == 16 || fieldIndex == 17 || fieldIndex == 19 || fieldIndex == 20 || fieldIndex == 21 || fieldIndex == 22)
			{
				allowed = false;
			}
			break;
		case 2:
			if (fieldIndex == 18 || fieldIndex == 15 || fieldIndex == 16 || fieldIndex == 17 || fieldIndex == 21 || fieldIndex == 22)
			{
				allowed = false;
			}
			break;
		case 3:
			if (fieldIndex == 18 || fieldIndex == 15 || fieldIndex == 16 || fieldIndex == 17 || fieldIndex == 22)
			{
				allowed = false;
			}
			break;
		case 4:
			if (fieldIndex == 18 || fieldIndex == 15 || fieldIndex == 16 || fieldIndex == 17 || fieldIndex == 21)
			{
				allowed = false;
			}
			break;
		case 5:
			if (fieldIndex == 18 || fieldIndex == 15 || fieldIndex == 16 || fieldIndex == 17 || fieldIndex == 22)
			{
				allowed = false;
			}
			break;
		default:
			if (fieldIndex == 18 || fieldIndex == 19 || fieldIndex == 20 || fieldIndex == 21 || fieldIndex == 22)
			{
				allowed = false;
			}
			break;
		}
		return allowed;
	}

	/// <summary>
	/// Adds one row per custom field definition, but only when definitions exist. Editable rows get
	/// the list editor, and each description formats the field's label into a localized text.
	/// </summary>
	private void AddExtraFieldProperties(CustomProperty customProperty)
	{
		if (MainForm.LayerSync.CustomFieldDefinitions != null)
		{
			string text = Localizer2.GetLocalizedString("6515");
			string category = "\t\t\t\t" + Localizer2.GetLocalizedString("347");
			LayerHelper.ResolveCategory(ref category);
			CustomPropertyItem property;
			int i = 0;
			while (i < MainForm.LayerSync.CustomFieldDefinitions.Length)
			{
				FieldCatalog.FieldDefinition stLocStruc = MainForm.LayerSync.CustomFieldDefinitions[i];
				stLocStruc.Index = i;
				if (TryAddProperty(stLocStruc, category, out property))
				{
					property.SetDescription(string.Format(text, stLocStruc.Label));
					if (!property.IsReadOnly())
					{
						property.EditorType = typeof(ListEditorType);
					}
					customProperty.Properties.Add(property);
				}
				i++;
			}
		}
	}

	/// <summary>
	/// Inflow rows are grouped under the caption of node field 5. For combo-edit rows the editor
	/// depends on position: 2 gets ButtonEditor3, positions 1 and 5 to 8 get ButtonEditor2, and 9
	/// gets a list of the keys of project list 25.
	/// </summary>
	private void AddInflowProperties(CustomProperty customProperty, string flowUnits)
	{
		string text = "\t\t\t\t" + FieldCatalog.GetNodeFields()[5].Caption;
		LayerHelper.ResolveCategory(ref text);
		FieldCatalog.FieldDefinition[] inflowFields = FieldCatalog.GetInflowFields();
		for (int i = 0; i < inflowFields.Length; i++)
		{
			FieldCatalog.FieldDefinition stLocStruc;
			stLocStruc = inflowFields[i];
			stLocStruc.Index = i;
			CustomPropertyItem property;
			if (!TryAddProperty(stLocStruc, text, out property))
			{
				continue;
			}
			if (stLocStruc.EditStyle == FieldCatalog.TEditStyle.esComboEdit)
			{
				int num = i;
				if (num == 2)
				{
					property.EditorType = typeof(ButtonEditor3);
				}
				else
				{
					switch (num)
					{
					case 1:
					case 5:
					case 6:
					case 7:
					case 8:
						property.EditorType = typeof(ButtonEditor2);
						break;
					case 9:
						property.EditorType = typeof(ListEditor);
						property.Choices = new List<string>(MainForm.GetProject().Lists[25].Keys).ToArray();
						break;
					}
				}
			}
			// Rows 0 and 4 show the project flow unit name; every other row shows the catalog
			// units for the current unit system.
			string dataVal = ((i == 4 || i == 0) ? flowUnits : stLocStruc.Units[UnitSystemIndex]);
			property.SetUnits(dataVal);
			customProperty.Properties.Add(property);
		}
	}
}
