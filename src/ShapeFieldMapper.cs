/*
 * Copies attribute values onto the shapes of a target vector layer, taking them either from the
 * nearest shape of a source vector layer or from statistics sampled from a raster layer. The
 * constructor resolves the layers by name from the main viewer. LoadFields then fills the source
 * and target field lists, BuildColumns turns them into a mapping grid, and CollectMappings reads
 * the user's choices back as FieldSpec entries. ValidateMappings checks numeric compatibility
 * before ApplyMappingToShapes, ApplyValuesToShapes or ExportToDataTable write values, log each
 * change and count the shapes they update. FieldAliases and ResultFieldNames translate between
 * displayed captions and stored field names.
 */
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// Keeps the resolved layers and field lists between calls of one mapping session; LoadFields must
/// run before BuildColumns, because only LoadFields creates targetFields.
/// </summary>
internal class ShapeFieldMapper
{
	/// <summary>
	/// A raster source leaves sourceLayer null, so this gives false for it.
	/// </summary>
	internal bool HasPolygonSource()
	{
		return this.get_SourceLayer() != null && this.get_SourceLayer().DefaultShapeType == TGIS_ShapeType.Polygon;
	}

	internal TGIS_LayerVector get_TargetLayer()
	{
		return this.targetLayer;
	}

	private void SetTargetLayer(TGIS_LayerVector layer)
	{
		this.targetLayer = layer;
	}

	internal TGIS_LayerVector get_SourceLayer()
	{
		return this.sourceLayer;
	}

	private void SetSourceLayer(TGIS_LayerVector layer)
	{
		this.sourceLayer = layer;
	}

	internal TGIS_LayerPixel get_PixelLayer()
	{
		return this.pixelLayer;
	}

	private void SetPixelLayer(TGIS_LayerPixel layer)
	{
		this.pixelLayer = layer;
	}

	/// <summary>
	/// True when the source name resolved to a raster layer instead of a vector layer.
	/// </summary>
	internal bool HasPixelLayer()
	{
		return this.get_PixelLayer() != null;
	}

	/// <summary>
	/// The constructor sets this false, and LoadTargetFields sets it true once it takes the
	/// model-layer branch.
	/// </summary>
	internal bool get_IsBusy()
	{
		return this.isBusy;
	}

	private void SetIsBusy(bool value)
	{
		this.isBusy = value;
	}

	internal ShapeFieldMapper(string sourceLayerName, string targetLayerName, bool selectedOnly, double maxDistance)
	{
		this.selectedOnly = selectedOnly;
		this.maxDistance = maxDistance;
		this.formMain = AppContext.MainForm;
		// The direct cast throws if the named layer exists but is not a vector layer; a null
		// result from Get stays null.
		this.SetTargetLayer((TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(targetLayerName));
		// The source may be vector or raster, so at most one of sourceLayer and pixelLayer is set;
		// both stay null when the name matches neither kind.
		TGIS_LayerVector vectorLayer = this.formMain.tgis_ViewerWnd_0.Get(sourceLayerName) as TGIS_LayerVector;
		if (vectorLayer != null)
		{
			this.SetSourceLayer(vectorLayer);
		}
		else
		{
			TGIS_LayerPixel rasterLayer = this.formMain.tgis_ViewerWnd_0.Get(sourceLayerName) as TGIS_LayerPixel;
			if (rasterLayer != null)
			{
				this.SetPixelLayer(rasterLayer);
			}
		}
		// Both maps start null, and every reader below checks for null, so a layer that needs no
		// caption translation simply leaves them unset.
		this.FieldAliases = (this.ResultFieldNames = null);
		this.SetIsBusy(false);
	}

	/// <summary>
	/// When includeAllFields is false, both loaders offer only Number and Float fields.
	/// </summary>
	internal void LoadFields(bool includeAllFields)
	{
		this.includeAllFields = includeAllFields;
		this.LoadSourceFields();
		this.LoadTargetFields();
	}

	/// <summary>
	/// A raster source returns here before sourceFields is created, so sourceFields stays null and
	/// BuildColumns adds no source column.
	/// </summary>
	private void LoadSourceFields()
	{
		if (this.get_SourceLayer() == null)
		{
			return;
		}
		Dictionary<string, string> fieldNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		Dictionary<string, string> reversedNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		this.sourceFields = new List<string>();
		// Entry 0 is the placeholder for "no source field": BuildColumns uses it as the default
		// choice, and CollectMappings skips rows that still show it.
		this.sourceFields.Add(FormMain.InfoCaption());
		// For SWMM-engine layers that pass IsExcludedLayer, fields are listed by catalog caption
		// instead of stored name, and FieldAliases maps each caption back to its stored name.
		if (this.formMain.IsSwmmEngine() && AppHelpers.IsExcludedLayer(this.get_SourceLayer()))
		{
			this.FieldAliases = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			FieldCatalog.GetLayerFieldNames(this.get_SourceLayer(), ref fieldNames, false);
			foreach (KeyValuePair<string, string> keyValuePair in fieldNames)
			{
				// The catalog map goes from caption to stored name; inverting it lets a stored
				// field name find its caption.
				reversedNames.Add(keyValuePair.Value, keyValuePair.Key);
			}
			for (int i = 0; i < this.get_SourceLayer().Fields.Count; i++)
			{
				TGIS_FieldInfo fieldInfo = this.get_SourceLayer().FieldInfo(i);
				if (this.includeAllFields || fieldInfo.FieldType == TGIS_FieldType.Number || fieldInfo.FieldType == TGIS_FieldType.Float)
				{
					string name = fieldInfo.Name;
					string key;
					// Example: a stored field "ROUGH" with the caption "Roughness" is listed as
					// "Roughness" and gives FieldAliases["Roughness"] = "ROUGH"; a field with no
					// caption is listed under its own name without an alias.
					if (reversedNames.ContainsKey(name))
					{
						reversedNames.TryGetValue(name, out key);
						this.FieldAliases.Add(key, name);
					}
					else
					{
						key = name;
					}
					this.sourceFields.Add(key);
				}
			}
			return;
		}
		// Other layers list the stored field names unchanged.
		for (int j = 0; j < this.get_SourceLayer().Fields.Count; j++)
		{
			TGIS_FieldInfo fieldInfo2 = this.get_SourceLayer().FieldInfo(j);
			if (this.includeAllFields || fieldInfo2.FieldType == TGIS_FieldType.Number || fieldInfo2.FieldType == TGIS_FieldType.Float)
			{
				this.sourceFields.Add(fieldInfo2.Name);
			}
		}
	}

	/// <summary>
	/// Model layers (known layer names or the runoff subcatchment layer) list captions of writable
	/// fields and record caption to stored name in ResultFieldNames. Every other layer lists stored
	/// names that are absent from the layer's cached field configuration.
	/// </summary>
	private void LoadTargetFields()
	{
		Dictionary<string, string> fieldNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		Dictionary<string, string> reversedNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		this.targetFields = new List<string>();
		if (this.formMain.IsKnownLayerName(this.get_TargetLayer()?.Name) || this.formMain.GetRunoffSettings().IsSubcatchmentLayer(this.get_TargetLayer()))
		{
			int layerIndex = this.formMain.GetLayerNameIndex(this.get_TargetLayer().Name);
			this.SetIsBusy(true);
			this.ResultFieldNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			FieldCatalog.GetLayerFieldNames(this.get_TargetLayer(), ref fieldNames, false);
			// Everything up to the inversion removes entries by caption key: the hidden field, the
			// layer-specific caption, "Name", read-only fields and cached fields.
			this.RemoveHiddenFields(this.get_TargetLayer(), fieldNames);
			if (layerIndex == 0)
			{
				string hiddenName = FieldCatalog.GetSubcatchmentFields()[23].CaptionText;
				if (fieldNames.ContainsKey(hiddenName))
				{
					fieldNames.Remove(hiddenName);
				}
			}
			if (fieldNames.ContainsKey("Name"))
			{
				fieldNames.Remove("Name");
			}
			Dictionary<string, string> excludedFields = null;
			// Read-only fields are removed so that no mapping can target them.
			FieldCatalog.GetReadOnlyFieldNames(this.get_TargetLayer(), ref excludedFields);
			foreach (string key in excludedFields.Keys)
			{
				if (fieldNames.ContainsKey(key))
				{
					fieldNames.Remove(key);
				}
			}
			// Cached fields are matched by long name, with the short name used when the long name
			// is empty.
			List<PCSWMM.LyrProp.TField> cachedFields = LayerFieldConfig.GetCachedFields(this.get_TargetLayer());
			for (int i = 0; i < cachedFields.Count; i++)
			{
				string text = cachedFields[i].LongName;
				if (string.IsNullOrEmpty(text))
				{
					text = cachedFields[i].Name;
				}
				if (fieldNames.ContainsKey(text))
				{
					fieldNames.Remove(text);
				}
			}
			// After inversion, the removals below are keyed by stored short name instead of by
			// caption.
			foreach (KeyValuePair<string, string> keyValuePair in fieldNames)
			{
				reversedNames.Add(keyValuePair.Value, keyValuePair.Key);
			}
			if (this.formMain.IsLayerTypeExtended(layerIndex))
			{
				if (reversedNames.ContainsKey(ControlRulesProperty.GetControlRulesItem().ShortName))
				{
					reversedNames.Remove(ControlRulesProperty.GetControlRulesItem().ShortName);
				}
				if (this.formMain.IsEpanetEngine() && reversedNames.ContainsKey(SimpleRuleManager.GetRuleInfo().ShortName))
				{
					reversedNames.Remove(SimpleRuleManager.GetRuleInfo().ShortName);
				}
			}
			if (layerIndex == 5 && this.formMain.IsSwmmEngine())
			{
				if (reversedNames.ContainsKey("Slope"))
				{
					reversedNames.Remove("Slope");
				}
			}
			else if (this.formMain.IsEpanetEngine() && layerIndex == 0)
			{
				string text2 = ModelConstants.JunctionColumnList()[8].GetLayerFieldName();
				if (reversedNames.ContainsKey(text2))
				{
					reversedNames.Remove(text2);
				}
			}
			// Fields come out in the layer's own field order. X and Y are skipped even when
			// numeric, and a field is kept only if its stored name survived every removal above.
			for (int j = 0; j < this.get_TargetLayer().Fields.Count; j++)
			{
				TGIS_FieldInfo fieldInfo = this.get_TargetLayer().FieldInfo(j);
				if (this.includeAllFields || fieldInfo.FieldType == TGIS_FieldType.Number || fieldInfo.FieldType == TGIS_FieldType.Float)
				{
					string name = fieldInfo.Name;
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(name, "X") && !AppHelpers.EqualsIgnoreCaseTrimmed(name, "Y") && reversedNames.ContainsKey(name))
					{
						string displayName;
						reversedNames.TryGetValue(name, out displayName);
						this.ResultFieldNames.Add(displayName, name);
						this.targetFields.Add(displayName);
					}
				}
			}
			return;
		}
		// In this branch reversedNames is reused as a set of configured field names, each mapped
		// to itself.
		reversedNames.Clear();
		List<PCSWMM.LyrProp.TField> layerFields = LayerFieldConfig.GetCachedFields(this.get_TargetLayer());
		for (int k = 0; k < layerFields.Count; k++)
		{
			string fieldName = layerFields[k].LongName;
			if (string.IsNullOrEmpty(fieldName))
			{
				fieldName = layerFields[k].Name;
			}
			// This guard stops duplicate long names from making Add throw.
			if (!reversedNames.ContainsKey(fieldName))
			{
				reversedNames.Add(fieldName, fieldName);
			}
		}
		LayerFieldConfig fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(this.get_TargetLayer());
		for (int m = 0; m < this.get_TargetLayer().Fields.Count; m++)
		{
			TGIS_FieldInfo fieldInfo2 = this.get_TargetLayer().FieldInfo(m);
			if (this.includeAllFields || fieldInfo2.FieldType == TGIS_FieldType.Number || fieldInfo2.FieldType == TGIS_FieldType.Float)
			{
				string name2 = fieldInfo2.Name;
				// Fields that appear in the cached configuration are left out, so only fields
				// outside it are offered.
				if (!reversedNames.ContainsKey(name2))
				{
					// While model results exist and the mesh builder flag is set, fields that the
					// wrapper marks as results are skipped as well.
					if (FormMain.HasResults && this.formMain.GetMeshBuilder().bool_4)
					{
						PCSWMM.LyrProp.TField field = fieldConfig.GetFieldFromDictionary(name2);
						if (field != null && field.IsResults)
						{
							continue;
						}
					}
					this.targetFields.Add(name2);
				}
			}
		}
	}

	/// <summary>
	/// Looks up the catalog definitions for the layer (index 0 for the subcatchment layer,
	/// otherwise the layer's name index). It then removes from fieldNames the caption of the first
	/// definition whose short name is present; the break limits each call to one removal.
	/// </summary>
	private void RemoveHiddenFields(TGIS_LayerVector layer, Dictionary<string, string> fieldNames)
	{
		if (layer == null)
		{
			return;
		}
		try
		{
			FieldCatalog.FieldDefinition[] definitions;
			if (AppContext.MainForm.GetRunoffSettings().IsSubcatchmentLayer(layer))
			{
				definitions = MapControl.smethod_26(0);
			}
			else
			{
				definitions = MapControl.smethod_26(AppContext.MainForm.GetLayerNameIndex(layer.Name));
			}
			if (definitions == null)
			{
				return;
			}
			// Inverts the map so a definition's short name finds its caption key, which Remove
			// needs.
			Dictionary<string, string> reversedNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			foreach (KeyValuePair<string, string> keyValuePair in fieldNames)
			{
				reversedNames.Add(keyValuePair.Value, keyValuePair.Key);
			}
			for (int i = 0; i < definitions.Length; i++)
			{
				if (reversedNames.ContainsKey(definitions[i].ShortName))
				{
					string key;
					reversedNames.TryGetValue(definitions[i].ShortName, out key);
					fieldNames.Remove(key);
					break;
				}
			}
		}
		catch (Exception ex)
		{
			// Errors are written to the console and swallowed, which leaves fieldNames as it stood
			// when the error occurred.
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Column 0 holds the read-only target field. An aggregation combo follows when requested, and
	/// the source combo comes last when source fields exist. Each target field gets one row, and
	/// its source choice is preselected by matching stored names.
	/// </summary>
	internal void BuildColumns(ScrollableDataGridView grid, bool showAggregation, string[] aggregationNames)
	{
		grid.Columns.Clear();
		DataGridViewCell cellTemplate = new DataGridViewTextBoxCell();
		string text = string.Format(Localizer2.GetLocalizedString("18"), this.get_TargetLayer().Name);
		DataGridViewColumn targetColumn = new DataGridViewColumn();
		targetColumn.HeaderText = Localizer2.GetLocalizedString("6441") + "\r" + text;
		targetColumn.Name = text;
		targetColumn.CellTemplate = cellTemplate;
		targetColumn.ReadOnly = true;
		grid.Columns.Add(targetColumn);
		if (showAggregation)
		{
			string headerText = Localizer2.GetLocalizedString("1070");
			DataGridViewComboBoxColumn comboColumn = GISTable.CreateComboColumn(text, headerText, aggregationNames);
			grid.Columns.Add(comboColumn);
		}
		if (this.sourceFields != null)
		{
			text = string.Format(Localizer2.GetLocalizedString("18"), this.get_SourceLayer()?.Name ?? this.get_PixelLayer().Name);
			DataGridViewComboBoxColumn comboColumn = GISTable.CreateComboColumn(text, Localizer2.GetLocalizedString("6434").Replace(':', '\r') + text, this.sourceFields.ToArray());
			comboColumn.ValueType = typeof(string);
			grid.Columns.Add(comboColumn);
		}
		AppHelpers.ApplyGridStyle(grid, false, 50, true);
		grid.ScrollBars = ScrollBars.Vertical;
		// This array is reused for every row; each slot that exists is overwritten before
		// Rows.Add.
		object[] values = new object[grid.Columns.Count];
		for (int i = 0; i < this.targetFields.Count; i++)
		{
			values[0] = this.targetFields[i];
			int column = 1;
			if (showAggregation)
			{
				values[column] = aggregationNames[0];
				column++;
			}
			if (this.sourceFields != null)
			{
				// Matching compares stored names on both sides. Example: target caption
				// "Roughness" resolves to "ROUGH", and source entry "Rough" aliased to "rough"
				// matches it (case and outer spaces are ignored), so "Rough" is preselected
				// instead of the placeholder.
				string value = this.targetFields[i];
				if (this.ResultFieldNames != null && this.ResultFieldNames.ContainsKey(value))
				{
					this.ResultFieldNames.TryGetValue(value, out value);
				}
				values[column] = this.sourceFields[0];
				// The loop starts at 1 to skip the placeholder, and the first match wins.
				for (int j = 1; j < this.sourceFields.Count; j++)
				{
					string sourceName = this.sourceFields[j];
					if (this.FieldAliases != null && this.FieldAliases.ContainsKey(sourceName))
					{
						this.FieldAliases.TryGetValue(sourceName, out sourceName);
					}
					if (AppHelpers.EqualsIgnoreCaseTrimmed(sourceName, value))
					{
						values[column] = this.sourceFields[j];
						break;
					}
				}
			}
			grid.Rows.Add(values);
		}
	}

	/// <summary>
	/// Each row whose last cell (the source combo) holds a real field becomes a FieldSpec. Name and
	/// Details hold the displayed target and source texts, Tag and Description hold the stored
	/// target and source names, and FieldType and Decimals come from the target field.
	/// </summary>
	internal List<FieldSpec> CollectMappings(ScrollableDataGridView grid, string[] aggregationNames)
	{
		List<FieldSpec> list = new List<FieldSpec>();
		int lastColumn = grid.Columns.Count - 1;
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			if (grid.Rows[i].Cells[lastColumn].Value != null)
			{
				string text = grid.Rows[i].Cells[lastColumn].Value.ToString();
				if (!(text == FormMain.InfoCaption()))
				{
					FieldSpec item = default(FieldSpec);
					item.Details = text;
					if (this.FieldAliases != null && this.FieldAliases.ContainsKey(text))
					{
						this.FieldAliases.TryGetValue(text, out text);
					}
					item.Description = text;
					text = grid.Rows[i].Cells[0].Value.ToString();
					item.Name = text;
					if (this.ResultFieldNames != null && this.ResultFieldNames.ContainsKey(text))
					{
						this.ResultFieldNames.TryGetValue(text, out text);
					}
					item.Tag = text;
					// When the stored target name is not found, FieldType and Decimals keep their
					// default values.
					int fieldIndex = this.get_TargetLayer().FindFieldInternal(text);
					if (fieldIndex >= 0)
					{
						item.FieldType = this.get_TargetLayer().FieldInfo(fieldIndex).FieldType;
						if (item.IsNumber)
						{
							item.Decimals = FormAreaWeighting.GetDecimals(this.get_TargetLayer(), text);
						}
					}
					// Cell 1 is the aggregation combo when that column is shown; otherwise it is
					// the source combo, and AggregateKind then stays 0 unless the text equals an
					// aggregation name.
					string aggregation = grid.Rows[i].Cells[1].Value.ToString();
					int aggregateKind = 0;
					if (aggregationNames != null)
					{
						// AggregateKind is the position of the chosen name in aggregationNames,
						// for example "Max" in {"Mean","Max"} gives 1; with no match it stays 0.
						for (int j = 0; j < aggregationNames.Length; j++)
						{
							if (AppHelpers.EqualsIgnoreCaseTrimmed(aggregation, aggregationNames[j]))
							{
								aggregateKind = j;
								break;
							}
						}
					}
					item.AggregateKind = aggregateKind;
					item.Category = aggregation;
					list.Add(item);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// An empty or null list is rejected. A numeric target field requires a numeric source field,
	/// while a non-numeric target accepts any source field type; the first conflict shows a message
	/// with the target's stored name and returns false.
	/// </summary>
	internal bool ValidateMappings(List<FieldSpec> mappings)
	{
		if (mappings == null || mappings.Count < 1)
		{
			return false;
		}
		int i;
		for (i = 0; i < mappings.Count; i++)
		{
			int fieldIndex = this.get_TargetLayer().FindFieldInternal(mappings[i].Tag);
			TGIS_FieldInfo fieldInfo = this.get_TargetLayer().FieldInfo(fieldIndex);
			if (fieldInfo.FieldType == TGIS_FieldType.Float || fieldInfo.FieldType == TGIS_FieldType.Number)
			{
				fieldIndex = this.get_SourceLayer().FindField(mappings[i].Description);
				fieldInfo = this.get_SourceLayer().FieldInfo(fieldIndex);
				if (fieldInfo.FieldType != TGIS_FieldType.Float && fieldInfo.FieldType != TGIS_FieldType.Number)
				{
					break;
				}
			}
		}
		// i equals the count only when the loop finished without a break.
		if (i == mappings.Count)
		{
			return true;
		}
		FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("10365"), mappings[i].Tag), MessageBoxIcon.Hand);
		return false;
	}

	/// <summary>
	/// For each target shape, this finds the closest source shape and, if that shape is close
	/// enough, copies every mapped field from it. Each change is logged, and count counts every
	/// matched shape, including the one where the user cancels.
	/// </summary>
	internal void ApplyMappingToShapes(List<FieldSpec> mappings, QueryFavorite query, out StringBuilder log, out int count)
	{
		bool canceled = false;
		log = new StringBuilder();
		count = 0;
		// The source side always uses all shapes, filtered by the query when one is given; the
		// selection flag limits only the targets.
		List<ShapeMetrics> sourceItems = this.CreateMetrics(this.get_SourceLayer(), false);
		if (query != null)
		{
			sourceItems = query.FilterByQuery(this.get_SourceLayer(), sourceItems);
		}
		List<ShapeMetrics> targetItems = this.CreateMetrics(this.get_TargetLayer(), this.selectedOnly);
		this.formMain.GetLayerNameIndex(this.get_TargetLayer().Name);
		string layerLabel = FormAreaWeighting.GetLayerLabel(this.get_TargetLayer());
		string header = Localizer2.GetLocalizedString("6458");
		// These are the configuration entries of the mapped target fields; ApplyExpressionFields
		// receives them after each shape's values are written.
		List<PCSWMM.LyrProp.TField> expressionFields = LayerFieldConfig.GetFieldsByNames(this.get_TargetLayer(), mappings.Select((FieldSpec spec) => spec.Tag).ToArray<string>());
		string nameField;
		AppHelpers.TryGetNameField(this.get_TargetLayer(), out nameField);
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("4904"), targetItems.Count, false);
		for (int i = 0; i < targetItems.Count; i++)
		{
			ShapeMetrics nearest = this.FindNearest(targetItems[i], sourceItems);
			if (nearest != null)
			{
				double distance = targetItems[i].DistanceTo(nearest);
				// A maxDistance of zero or less disables the limit. Example: with a limit of 50, a
				// nearest distance of 62.3 skips the shape, and it is neither counted nor logged.
				if (this.maxDistance <= 0.0 || distance <= this.maxDistance)
				{
					count++;
					TGIS_Shape targetShape = this.get_TargetLayer().GetShape(targetItems[i].ShapeUid);
					targetShape = targetShape.MakeEditable();
					log.Append(string.Format("\r\n\r\n{0}: \t{1}", layerLabel, AppHelpers.GetShapeLabel(targetShape, nameField)));
					log.Append(string.Format(Localizer2.GetLocalizedString("10366"), this.get_SourceLayer().Name, nearest.ShapeUid));
					log.Append("\r\n" + Localizer2.GetLocalizedString("1976") + ": " + distance.ToString());
					log.Append(header);
					TGIS_Shape sourceShape = this.get_SourceLayer().GetShape(nearest.ShapeUid);
					sourceShape = sourceShape.MakeEditable();
					for (int j = 0; j < mappings.Count; j++)
					{
						string targetField = mappings[j].Tag;
						string sourceField = mappings[j].Description;
						log.Append("\r\n      " + AppHelpers.PadWithSpaces(16, mappings[j].Name) + "\t" + AppHelpers.PadWithSpaces(12, AppHelpers.GetShapeFieldString(targetShape, targetField)) + "\t");
						try
						{
							object value = sourceShape.GetField(sourceField);
							if (mappings[j].IsNumber)
							{
								double number = AppHelpers.ToDoubleOrZero(value);
								number = Math.Round(number, mappings[j].Decimals);
								targetShape.SetField(targetField, number);
								log.Append(number.ToString());
							}
							else
							{
								targetShape.SetField(targetField, value);
								log.Append(value.ToString());
							}
							// The open attribute table is updated only when it shows the target
							// layer.
							if (this.formMain.GetCurrentLayer().Name == targetShape.Layer.Name)
							{
								this.formMain.GIStable.SetCellValueForShape(targetShape, targetField, value);
							}
						}
						catch (Exception ex)
						{
							// On a write error the user may continue with the next field, or
							// cancel. Cancelling stops this shape's fields, still applies
							// expression fields, and then leaves the shape loop.
							if (FormMessage.ShowTextWithKindAndIcon(ex.Message, MessageButtons.const_1, MessageBoxIcon.Hand) == DlgResult.Cancel)
							{
								log.Append("\r\n\r\n Operation is canceled.");
								canceled = true;
								break;
							}
						}
					}
					ShapeExtensions.ApplyExpressionFields(targetShape, expressionFields);
					if (canceled)
					{
						break;
					}
					// Progress advances only for matched shapes, so it can end below the total
					// given to its constructor.
					progress.Increment(0);
				}
			}
		}
		progress.Finish();
	}

	/// <summary>
	/// This is a linear scan. The strict comparison keeps the earliest of equally close candidates,
	/// and an empty list returns null. Example: distances {4, 2, 2} select index 1.
	/// </summary>
	private ShapeMetrics FindNearest(ShapeMetrics item, List<ShapeMetrics> candidates)
	{
		int bestIndex = -1;
		double bestDistance = double.MaxValue;
		for (int i = 0; i < candidates.Count; i++)
		{
			double distance = item.DistanceTo(candidates[i]);
			if (distance < bestDistance)
			{
				bestDistance = distance;
				bestIndex = i;
			}
		}
		if (bestIndex < 0)
		{
			return null;
		}
		return candidates[bestIndex];
	}

	/// <summary>
	/// Metrics follow the order of the shape ids. An arc layer type chooses ArcShapeMetric whatever
	/// the shape's class; polygon shapes get PolygonLayerMetric, and all other shapes get the base
	/// ShapeMetrics.
	/// </summary>
	private List<ShapeMetrics> CreateMetrics(TGIS_LayerVector layer, bool selectedOnly)
	{
		List<ShapeMetrics> list = new List<ShapeMetrics>();
		List<long> shapeIds;
		if (selectedOnly)
		{
			shapeIds = AppHelpers.GetSelectedShapeIds(layer);
		}
		else
		{
			shapeIds = AppHelpers.GetAllShapeIds(layer);
		}
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]);
			ShapeMetrics item;
			if (layer.DefaultShapeType == TGIS_ShapeType.Arc)
			{
				item = new ArcShapeMetric(shape);
			}
			else if (shape is TGIS_ShapePolygon)
			{
				item = new PolygonLayerMetric(shape);
			}
			else
			{
				item = new ShapeMetrics(shape);
			}
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Writes raster-derived values into the mapped target fields. A point target samples the pixel
	/// under its first vertex, and every mapping of that shape receives that one value. Any other
	/// shape type uses per-shape statistics selected by each mapping's AggregateKind.
	/// </summary>
	internal void ApplyValuesToShapes(List<FieldSpec> mappings, out StringBuilder log, out int count)
	{
		bool canceled = false;
		// Declared outside the loop and reassigned for each point shape before use.
		double pixelValue = 0.0;
		List<ShapeMetrics> items = this.CreateMetrics(this.get_TargetLayer(), this.selectedOnly);
		log = new StringBuilder();
		count = 0;
		this.formMain.GetLayerNameIndex(this.get_TargetLayer().Name);
		string layerLabel = FormAreaWeighting.GetLayerLabel(this.get_TargetLayer());
		string header = Localizer2.GetLocalizedString("6458");
		List<PCSWMM.LyrProp.TField> expressionFields = LayerFieldConfig.GetFieldsByNames(this.get_TargetLayer(), mappings.Select((FieldSpec spec) => spec.Tag).ToArray<string>());
		string nameField;
		AppHelpers.TryGetNameField(this.get_TargetLayer(), out nameField);
		// Statistics are computed in parallel only for non-point layers; point layers read single
		// pixels instead.
		if (this.get_TargetLayer().DefaultShapeType != TGIS_ShapeType.Point)
		{
			this.ComputeStatisticsParallel(items);
		}
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("4904"), items.Count, false);
		for (int i = 0; i < items.Count; i++)
		{
			TGIS_Shape shape = this.get_TargetLayer().GetShape(items[i].ShapeUid);
			shape = shape.MakeEditable();
			if (this.get_TargetLayer().DefaultShapeType == TGIS_ShapeType.Point)
			{
				TGIS_Point point = shape.GetPoint(0, 0);
				// A point where no pixel value is available is skipped without being counted or
				// logged.
				if (!VectorLayerExtensions.TryGetPixelValue(this.get_PixelLayer(), point, out pixelValue))
				{
					continue;
				}
			}
			count++;
			log.Append(string.Format("\r\n\r\n{0}: \t{1}", layerLabel, AppHelpers.GetShapeLabel(shape, nameField)));
			log.Append(header);
			for (int j = 0; j < mappings.Count; j++)
			{
				string targetField = mappings[j].Tag;
				log.Append("\r\n      " + AppHelpers.PadWithSpaces(16, mappings[j].Name) + "\t" + AppHelpers.PadWithSpaces(12, AppHelpers.GetShapeFieldString(shape, targetField)) + "\t");
				try
				{
					double value;
					if (this.get_TargetLayer().DefaultShapeType == TGIS_ShapeType.Point)
					{
						value = pixelValue;
					}
					else
					{
						// The log is passed in, so GetStatistic can add its own notes to it.
						value = items[i].GetStatistic(mappings[j].AggregateKind, log);
					}
					value = Math.Round(value, mappings[j].Decimals);
					shape.SetField(targetField, value);
					log.Append(value.ToString());
					if (this.formMain.GetCurrentLayer().Name == shape.Layer.Name)
					{
						this.formMain.GIStable.SetCellValueForShape(shape, targetField, value);
					}
				}
				catch (Exception ex)
				{
					if (FormMessage.ShowTextWithKindAndIcon(ex.Message, MessageButtons.const_1, MessageBoxIcon.Hand) == DlgResult.Cancel)
					{
						log.Append("\r\n\r\n Operation is canceled.");
						canceled = true;
						break;
					}
				}
			}
			ShapeExtensions.ApplyExpressionFields(shape, expressionFields);
			if (canceled)
			{
				break;
			}
			progress.Increment(0);
		}
		progress.Finish();
	}

	/// <summary>
	/// Computes statistics for every item on a background task while the calling thread polls every
	/// 200 ms and reports completed counts to the main form. The call blocks until the task ends
	/// and then rethrows any task exception here.
	/// </summary>
	private void ComputeStatisticsParallel(List<ShapeMetrics> items)
	{
		ShapeFieldMapper.ParallelState state = new ShapeFieldMapper.ParallelState();
		state.Items = items;
		state.Owner = this;
		state.Progress = new ProgressCounter(Localizer2.GetLocalizedString("4904"), state.Items.Count, true);
		state.CompletedCount = 0;
		// All workers share one FloatGrid built from the raster layer.
		state.Sampler = new FloatGrid(this.get_PixelLayer());
		Task task = Task.Factory.StartNew(new Action(state.RunParallel));
		int reported = 0;
		while (true)
		{
			if (state.CompletedCount > reported)
			{
				this.formMain.SetRange(state.CompletedCount, 1);
				reported = state.CompletedCount;
			}
			// Polling stops only when the task status is RanToCompletion or Faulted.
			if (task.Status == TaskStatus.RanToCompletion || task.Status == TaskStatus.Faulted)
			{
				break;
			}
			Thread.Sleep(200);
		}
		state.Progress.Finish();
		// GetResult surfaces a faulted task's exception on the calling thread after the progress
		// display is closed.
		task.GetAwaiter().GetResult();
	}

	/// <summary>
	/// For each target shape, this blends the class vectors by the shape's class weights from the
	/// raster, writes the blended values into fieldNames rounded to each field's decimals, and adds
	/// a table row holding the label and class percentages. It returns true whether or not the user
	/// cancels.
	/// </summary>
	internal bool ExportToDataTable(Dictionary<string, float[]> classVectors, List<string> fieldNames, bool normalize, out StringBuilder log, out int count, out DataTable table)
	{
		bool canceled = false;
		log = new StringBuilder();
		count = 0;
		List<ShapeMetrics> items = this.CreateMetrics(this.get_TargetLayer(), this.selectedOnly);
		this.formMain.GetLayerNameIndex(this.get_TargetLayer().Name);
		string layerLabel = FormAreaWeighting.GetLayerLabel(this.get_TargetLayer());
		string header = Localizer2.GetLocalizedString("6458");
		List<PCSWMM.LyrProp.TField> expressionFields = LayerFieldConfig.GetFieldsByNames(this.get_TargetLayer(), fieldNames.ToArray());
		int[] decimals = FormAreaWeighting.GetDecimalsOfFields(this.get_TargetLayer(), fieldNames);
		string nameField;
		AppHelpers.TryGetNameField(this.get_TargetLayer(), out nameField);
		table = FormAreaWeighting.CreateClassShareTable(classVectors, layerLabel);
		int index = 0;
		// Each class key gets its position in classVectors' enumeration order, which is the index
		// that BlendClassVectors receives.
		Dictionary<string, int> classIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		foreach (string key in classVectors.Keys)
		{
			classIndexes.Add(key, index);
			index++;
		}
		this.ComputeStatisticsParallel(items);
		// This array is reused: slot 0 holds the shape label and slot k+1 holds the percentage for
		// class k.
		object[] values = new object[table.Columns.Count];
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("4904"), items.Count, false);
		for (int i = 0; i < items.Count; i++)
		{
			TGIS_Shape shape = this.get_TargetLayer().GetShape(items[i].ShapeUid);
			shape = shape.MakeEditable();
			count++;
			values[0] = AppHelpers.GetShapeLabel(shape, nameField);
			log.Append(string.Format("\r\n\r\n{0}: \t{1}", layerLabel, values[0]));
			log.Append(header);
			// blended is indexed in the same order as fieldNames, so blended[j] goes to
			// fieldNames[j].
			double[] blended = items[i].BlendClassVectors(classVectors, classIndexes, normalize, fieldNames);
			for (int j = 0; j < fieldNames.Count; j++)
			{
				string fieldName = fieldNames[j];
				log.Append("\r\n      " + AppHelpers.PadWithSpaces(16, fieldName) + "\t" + AppHelpers.PadWithSpaces(12, AppHelpers.GetShapeFieldString(shape, fieldName)) + "\t");
				try
				{
					double value = Math.Round(blended[j], decimals[j]);
					shape.SetField(fieldName, value);
					log.Append(value.ToString());
					if (this.formMain.GetCurrentLayer().Name == shape.Layer.Name)
					{
						this.formMain.GIStable.SetCellValueForShape(shape, fieldName, value);
					}
				}
				catch (Exception ex)
				{
					if (FormMessage.ShowTextWithKindAndIcon(ex.Message, MessageButtons.const_1, MessageBoxIcon.Hand) == DlgResult.Cancel)
					{
						log.Append("\r\n\r\n Operation is canceled.");
						canceled = true;
						break;
					}
				}
			}
			// A weight is stored as a percentage rounded to 3 decimals; for example, 0.123456
			// becomes 12.346.
			for (int k = 0; k < items[i].ClassWeights.Length; k++)
			{
				values[k + 1] = Math.Round(items[i].ClassWeights[k] * 100.0, 3);
			}
			// The row is added even when the user cancelled partway through this shape, before the
			// loop breaks.
			table.Rows.Add(values);
			ShapeExtensions.ApplyExpressionFields(shape, expressionFields);
			if (canceled)
			{
				break;
			}
			progress.Increment(0);
		}
		progress.Finish();
		return true;
	}

	/// <summary>
	/// Maps each source list entry, the placeholder included, to itself, ignoring case. A raster
	/// source or an unloaded list gives an empty map, and a failing Add returns the entries added
	/// so far.
	/// </summary>
	internal Dictionary<string, string> BuildFieldLookup()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		try
		{
			if (!this.HasPixelLayer() && this.sourceFields != null)
			{
				for (int i = 0; i < this.sourceFields.Count; i++)
				{
					dictionary.Add(this.sourceFields[i], this.sourceFields[i]);
				}
			}
		}
		catch
		{
		}
		return dictionary;
	}

	private TGIS_LayerVector targetLayer;

	private TGIS_LayerVector sourceLayer;

	private TGIS_LayerPixel pixelLayer;

	/// <summary>
	/// Maps a displayed source caption to the stored source field name; it is filled only for
	/// catalog-captioned source layers.
	/// </summary>
	internal Dictionary<string, string> FieldAliases;

	/// <summary>
	/// Maps a displayed target caption to the stored target field name; it is filled only for model
	/// target layers.
	/// </summary>
	internal Dictionary<string, string> ResultFieldNames;

	/// <summary>
	/// Displayed target field names, one per grid row in this order.
	/// </summary>
	private List<string> targetFields;

	/// <summary>
	/// Entry 0 is always the placeholder caption, and the rest are displayed source field names.
	/// </summary>
	private List<string> sourceFields;

	private bool includeAllFields;

	private bool selectedOnly;

	/// <summary>
	/// Zero or less means any nearest source shape is accepted.
	/// </summary>
	private double maxDistance;

	private bool isBusy;

	private FormMain formMain;

	/// <summary>
	/// Holds the state shared by the background parallel loop and the thread that polls its
	/// progress.
	/// </summary>
	private sealed class ParallelState
	{
		public ParallelState()
		{
		}

		internal void IncrementCompletedCount()
		{
			// Locking on Progress makes increments from parallel workers one at a time, so
			// concurrent updates cannot lose counts.
			lock (this.Progress)
			{
				int completed = this.CompletedCount;
				this.CompletedCount = completed + 1;
			}
		}

		internal void RunParallel()
		{
			// Uses one worker per processor, and the item delegate is created once and cached in
			// ItemAction.
			Parallel.For(0, this.Items.Count, new ParallelOptions
			{
				MaxDegreeOfParallelism = Environment.ProcessorCount
			}, this.ItemAction ?? (this.ItemAction = new Action<int>(this.ProcessItem)));
		}

		internal void ProcessItem(int index)
		{
			// Each item computes its own statistics from the shared sampler against the target
			// layer, then reports completion.
			this.Items[index].ComputeStatistics(this.Sampler, this.Owner.get_TargetLayer());
			this.IncrementCompletedCount();
		}

		public ProgressCounter Progress;

		public int CompletedCount;

		public List<ShapeMetrics> Items;

		public FloatGrid Sampler;

		public ShapeFieldMapper Owner;

		public Action<int> ItemAction;
	}
}
