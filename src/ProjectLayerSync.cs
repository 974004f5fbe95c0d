/*
 * Keeps project model objects and the GIS vector layers that display them in step, through the
 * main form's project, viewer and per-layer name indexes. New shapes reach ProcessNewShape, which
 * picks the engine and layer and then builds a subcatchment, node or link, while other methods
 * read shape fields back into existing objects or delete an object from its name index, result
 * table and project list together. RebuildFieldDefinitions lays out FieldDefinitions and the
 * parallel pollutant arrays, which the Find and Update methods depend on. The SWMM path numbers
 * object types from 3 (name index = type − 3), and the EPANET path uses the type as the index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using Nevron.UI.WinForm.Controls;

public partial class ProjectLayerSync
{
	/// <summary>
	/// Runs LoadTexts before any static member is used, so the localized captions, messages and
	/// format strings exist before the first instance. LoadTexts is public, so it can be called
	/// again to replace them.
	/// </summary>
	static ProjectLayerSync()
	{
		ProjectLayerSync.LoadTexts();
	}

	public static void LoadTexts()
	{
		// Each text is fetched by its key from Localizer2. loadNameFormat and loadLabelFormat are
		// later passed to string.Format with a pollutant name as the only argument.
		ProjectLayerSync.titleEditorCaption = Localizer2.GetLocalizedString("2659");
		ProjectLayerSync.tooManyFieldsMessage = Localizer2.GetLocalizedString("2660");
		ProjectLayerSync.loadNameFormat = Localizer2.GetLocalizedString("2661");
		ProjectLayerSync.loadLabelFormat = Localizer2.GetLocalizedString("2662");
		ProjectLayerSync.flagSettingKey = Localizer2.GetLocalizedString("2669");
		ProjectLayerSync.profileSettingKey = Localizer2.GetLocalizedString("2670");
		ProjectLayerSync.flowUnits = Localizer2.GetLocalizedString("2671");
		ProjectLayerSync.volumeUnits = Localizer2.GetLocalizedString("2672");
		ProjectLayerSync.depthUnits = Localizer2.GetLocalizedString("2673");
		ProjectLayerSync.DefaultProjectTitle = Localizer2.GetLocalizedString("2676");
	}

	/// <summary>
	/// The main form supplies the project, the map viewer, the layers and the name indexes that
	/// nearly every method here uses, and the reference is kept for the life of the instance.
	/// </summary>
	public ProjectLayerSync(FormMain mainForm)
	{
		this.formMain = mainForm;
	}

	/// <summary>
	/// Removes the catalog field for objectName from the first layer and from the definition
	/// arrays. For the initial-buildup prefix it also removes the matching LD_ field from the object-type
	/// layer at index 2 and from layers 5 and up, and the TE_ field from layers 1 to 4. It returns
	/// true only when the initial-buildup branch finishes.
	/// </summary>
	internal bool RemoveFieldFromLayer(string prefix, string objectName)
	{
		TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.GetFirstLayer();
		if (layer == null)
		{
			return false;
		}
		// The catalog entry is matched by caption, trimmed and ignoring case. Null slots are
		// skipped; RebuildFieldDefinitions leaves them when it stops at its field limit.
		int index = 0;
		while (index < this.FieldDefinitions.Length)
		{
			if (this.FieldDefinitions[index] != null && AppHelpers.EqualsIgnoreCaseTrimmed(this.FieldDefinitions[index].CaptionText, objectName))
			{
				break;
			}
			index++;
		}
		if (index >= this.FieldDefinitions.Length)
		{
			return false;
		}
		string name = this.FieldDefinitions[index].GetLayerFieldName();
		try
		{
			// A failure while deleting the layer field is ignored, so the catalog entry is still
			// removed below.
			layer.DeleteField(name);
		}
		catch
		{
		}
		// FieldStates shrinks together with FieldDefinitions, so a state stays at the same
		// position as its definition.
		this.RemoveFieldDefinitionAt(index);
		// PollutantLoadDefinitions is null when the project has no entries in list 26. The initial-buildup
		// cleanup is skipped in that case and the method returns false, even though the catalog
		// entry was already removed.
		if (this.PollutantLoadDefinitions != null && AppHelpers.EqualsIgnoreCaseTrimmed(prefix, ProjectLayerSync.InitialBuildupPrefix))
		{
			index = 0;
			while (index < this.PollutantLoadDefinitions.Length)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(this.PollutantLoadDefinitions[index].ModelObjectName, objectName))
				{
					break;
				}
				index++;
			}
			if (index >= this.PollutantLoadDefinitions.Length)
			{
				return false;
			}
			// The LD_ name comes from the load definition. The same name is removed from the first
			// layer, from the layer at ObjectTypeNames[2] and from every layer from index 5 to the
			// end of ObjectTypeNames.
			name = this.PollutantLoadDefinitions[index].GetLayerFieldName();
			try
			{
				layer.DeleteField(name);
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
			try
			{
				TatukGIS.NDK.TGIS_LayerVector outfallLayer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
				if (outfallLayer != null)
				{
					outfallLayer.DeleteField(name);
				}
				for (int i = 5; i < AppConstants.ObjectTypeNames.Length; i++)
				{
					layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
					if (layer != null)
					{
						layer.DeleteField(name);
					}
				}
				// The TE_ name is made by swapping the three-character LD_ prefix, so LD_TSS
				// becomes TE_TSS, and it is removed from layers 1 to 4.
				string treatmentField = ProjectLayerSync.TreatmentPrefix + name.Substring(ProjectLayerSync.PollutantLoadPrefix.Length);
				for (int i = 1; i <= 4; i++)
				{
					layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
					if (layer != null)
					{
						layer.DeleteField(treatmentField);
					}
				}
			}
			catch (Exception ex2)
			{
				Console.Write(ex2.Message);
			}
			// The pollutant arrays shrink only after the layer fields are gone, while index still
			// points at the matched pollutant.
			this.RemovePollutantDefinitionAt(index);
			this.formMain.RefreshStableView();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Copies the entries before index unchanged and moves each later entry down by one into arrays
	/// that are one shorter. With five entries and index 2, old entries 3 and 4 end up at 2 and 3.
	/// Any exception is swallowed and the arrays stay as they were.
	/// </summary>
	private void RemoveFieldDefinitionAt(int index)
	{
		try
		{
			if (index > 0 && index < this.FieldDefinitions.Length)
			{
				int newLength = this.FieldDefinitions.Length - 1;
				FieldCatalog.FieldDefinition[] definitions = new FieldCatalog.FieldDefinition[newLength];
				string[] states = new string[newLength];
				for (int i = 0; i < index; i++)
				{
					definitions[i] = this.FieldDefinitions[i];
					states[i] = this.FieldStates[i];
				}
				for (int i = index; i < newLength; i++)
				{
					definitions[i] = this.FieldDefinitions[i + 1];
					states[i] = this.FieldStates[i + 1];
				}
				this.FieldDefinitions = definitions;
				this.FieldStates = states;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Shrinks the four pollutant-load arrays together so that entry i still refers to the same pollutant in each of
	/// them. Indices from 0 to Length-1 are removed; any other index leaves the arrays unchanged.
	/// </summary>
	private void RemovePollutantDefinitionAt(int index)
	{
		try
		{
			if (index >= 0 && index < this.PollutantLoadDefinitions.Length)
			{
				int newLength = this.PollutantLoadDefinitions.Length - 1;
				FieldCatalog.FieldDefinition[] definitions = new FieldCatalog.FieldDefinition[newLength];
				string[] names = new string[newLength];
				string[] labels = new string[newLength];
				// Column 0 holds the US unit text and column 1 the SI text, as filled in
				// RebuildFieldDefinitions, and both columns shift together.
				string[,] units = new string[newLength, 2];
				for (int i = 0; i < index; i++)
				{
					definitions[i] = this.PollutantLoadDefinitions[i];
					names[i] = this.PollutantLoadNames[i];
					labels[i] = this.PollutantLoadLabels[i];
					units[i, 0] = this.PollutantLoadUnits[i, 0];
					units[i, 1] = this.PollutantLoadUnits[i, 1];
				}
				for (int i = index; i < newLength; i++)
				{
					definitions[i] = this.PollutantLoadDefinitions[i + 1];
					names[i] = this.PollutantLoadNames[i + 1];
					labels[i] = this.PollutantLoadLabels[i + 1];
					units[i, 0] = this.PollutantLoadUnits[i + 1, 0];
					units[i, 1] = this.PollutantLoadUnits[i + 1, 1];
				}
				this.PollutantLoadDefinitions = definitions;
				this.PollutantLoadNames = names;
				this.PollutantLoadLabels = labels;
				this.PollutantLoadUnits = units;
			}
		}
		catch
		{
		}
	}

	internal void UpdateFieldDefinition(string prefix, string oldName, string newName)
	{
		// originalName keeps the name from before the rename. The pollutant, treatment and catalog
		// lookups later in the method all search by it, because those entries still carry the old
		// name.
		string originalName = oldName;
		TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.GetFirstLayer();
		if (layer == null)
		{
			return;
		}
		int index = 0;
		while (index < this.FieldDefinitions.Length)
		{
			// Both the old caption and a ShortName starting with prefix must match, so a land use
			// and a pollutant with the same name are kept apart.
			if (this.FieldDefinitions[index] != null && AppHelpers.EqualsIgnoreCaseTrimmed(this.FieldDefinitions[index].CaptionText, oldName) && this.FieldDefinitions[index].ShortName.StartsWith(prefix))
			{
				break;
			}
			index++;
		}
		if (index >= this.FieldDefinitions.Length)
		{
			// No catalog entry has the old name, so the field is created under the new name and
			// nothing else changes.
			this.EnsureLayerField(prefix, newName);
			return;
		}
		string fieldName = this.FieldDefinitions[index].GetLayerFieldName();
		index = layer.FindFieldInternal(fieldName);
		// Width 20 and 5 decimals are used only when the current field is missing from the layer.
		// Otherwise the existing field's width and decimals carry over into the renamed or new
		// field.
		int width = 20;
		int decimals = 5;
		if (index >= 0 && index < layer.Fields.Count)
		{
			width = layer.FieldInfo(index).Width;
			decimals = layer.FieldInfo(index).Decimal;
		}
		// longFieldName is the full sanitized name and shortKey is the same text cut to ten
		// characters. For example, prefix IB_ and name Total Solids give IB_Total_Solids and
		// IB_Total_S.
		string longFieldName = prefix + newName;
		longFieldName = ProjectLayerSync.SanitizeFieldName(longFieldName);
		string shortKey = ProjectLayerSync.BuildShortFieldKey(prefix, newName);
		// The short key has not changed, for example when only characters after the tenth one
		// differ. The layer field is left alone, but the definitions are still updated.
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(shortKey, fieldName))
		{
			ProjectLayerSync.RenameOrAddField(layer, fieldName, shortKey, width, decimals);
		}
		try
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(prefix, ProjectLayerSync.InitialBuildupPrefix))
			{
				// Both names move to their pollutant-load form by replacing the first three
				// characters, so IB_Total_S becomes LD_Total_S. The LD_ field then follows the
				// rename on the first layer, the ObjectTypeNames[2] layer and layers 5 and up.
				fieldName = ProjectLayerSync.PollutantLoadPrefix + fieldName.Substring(ProjectLayerSync.InitialBuildupPrefix.Length);
				string loadKey = ProjectLayerSync.PollutantLoadPrefix + shortKey.Substring(ProjectLayerSync.InitialBuildupPrefix.Length);
				ProjectLayerSync.RenameOrAddField(layer, fieldName, loadKey, width, decimals);
				TatukGIS.NDK.TGIS_LayerVector outfallLayer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
				if (outfallLayer != null)
				{
					ProjectLayerSync.RenameOrAddField(outfallLayer, fieldName, loadKey, width, decimals);
				}
				for (index = 5; index < AppConstants.ObjectTypeNames.Length; index++)
				{
					layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[index]);
					if (layer != null)
					{
						ProjectLayerSync.RenameOrAddField(layer, fieldName, loadKey, width, decimals);
					}
				}
				FieldCatalog.FieldDefinition definition;
				int i = 0;
				// The load definition is found by originalName because its ModelObjectName still
				// holds the old name. Its caption, long and short names, and the entries at the
				// same index in PollutantLoadNames and PollutantLoadLabels are then rewritten for
				// newName.
				while (i < this.PollutantLoadDefinitions.Length)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(originalName, this.PollutantLoadDefinitions[i].ModelObjectName))
					{
						break;
					}
					i++;
				}
				if (i < this.PollutantLoadDefinitions.Length)
				{
					definition = this.PollutantLoadDefinitions[i];
					definition.ModelObjectName = newName;
					definition.CaptionText = Localizer2.GetLocalizedString("4735") + AppConstants.WordSpacing() + newName;
					if (longFieldName != null && longFieldName.Length > 3)
					{
						definition.LongFieldName = ProjectLayerSync.PollutantLoadPrefix + longFieldName.Substring(ProjectLayerSync.InitialBuildupPrefix.Length);
					}
					else
					{
						definition.LongFieldName = string.Empty;
					}
					definition.ShortName = loadKey;
					this.PollutantLoadNames[i] = string.Format(ProjectLayerSync.loadNameFormat, newName);
					this.PollutantLoadLabels[i] = string.Format(ProjectLayerSync.loadLabelFormat, newName);
				}
				// TE_ fields are text fields of width 255 on layers 1 to 4. Their old and new
				// names come from the LD_ names by the same prefix swap.
				string oldTreatmentField = ProjectLayerSync.TreatmentPrefix + fieldName.Substring(ProjectLayerSync.PollutantLoadPrefix.Length);
				string newTreatmentField = ProjectLayerSync.TreatmentPrefix + loadKey.Substring(ProjectLayerSync.PollutantLoadPrefix.Length);
				for (index = 1; index <= 4; index++)
				{
					layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[index]);
					if (layer != null)
					{
						ProjectLayerSync.RenameOrAddField(layer, oldTreatmentField, newTreatmentField, 255, 0);
					}
				}
				index = 0;
				while (index < this.TreatmentDefinitions.Length)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(originalName, this.TreatmentDefinitions[index].ModelObjectName))
					{
						break;
					}
					index++;
				}
				if (index < this.TreatmentDefinitions.Length)
				{
					definition = this.TreatmentDefinitions[index];
					definition.ModelObjectName = newName;
					definition.CaptionText = newName + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("347");
					if (longFieldName != null && longFieldName.Length > 3)
					{
						definition.LongFieldName = ProjectLayerSync.PollutantLoadPrefix + longFieldName.Substring(ProjectLayerSync.InitialBuildupPrefix.Length);
					}
					else
					{
						definition.LongFieldName = string.Empty;
					}
					definition.ShortName = newTreatmentField;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		// The status and the first layer are refreshed after the layer fields change and before
		// the catalog entry itself is renamed.
		this.formMain.RefreshStatusSafe(true);
		this.formMain.MarkLayerDirty(0);
		// The catalog entry is searched again by originalName and prefix, because index was reused
		// by the field lookup and the layer loops above.
		index = 0;
		while (index < this.FieldDefinitions.Length)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(originalName, this.FieldDefinitions[index].CaptionText) && this.FieldDefinitions[index].ShortName.StartsWith(prefix))
			{
				break;
			}
			index++;
		}
		if (index < this.FieldDefinitions.Length)
		{
			FieldCatalog.FieldDefinition catalogDefinition = this.FieldDefinitions[index];
			catalogDefinition.CaptionText = newName;
			catalogDefinition.LongFieldName = longFieldName;
			catalogDefinition.ShortName = shortKey;
			this.FieldDefinitions.SetValue(catalogDefinition, index);
			// Only the IB_ and LU_ prefixes get a new description built from their format string.
			// Other prefixes keep the old description text.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(prefix, ProjectLayerSync.InitialBuildupPrefix))
			{
				catalogDefinition.WithDescriptionText(string.Format(FieldCatalog.GetInitialBuildupDescriptionFormat(), newName));
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(prefix, ProjectLayerSync.LandUsePrefix))
			{
				catalogDefinition.WithDescriptionText(string.Format(FieldCatalog.GetLandUseDescriptionFormat(), newName));
			}
		}
		this.formMain.RefreshStableView();
	}

	/// <summary>
	/// Moves a layer field from oldName to newName. If newName already exists, it is undeleted, and
	/// oldName is deleted when present and different. Otherwise, an existing oldName is renamed
	/// with the given width and decimals. When neither name exists, a new Float field called
	/// newName is added. Errors are shown in a dialog rather than thrown.
	/// </summary>
	internal static void RenameOrAddField(TatukGIS.NDK.TGIS_LayerVector layer, string oldName, string newName, int width, int decimals)
	{
		TatukGIS.NDK.TGIS_FieldInfo fieldInfo;
		bool addNew = false;
		try
		{
			int fieldIndex = layer.FindFieldInternal(oldName);
			if (fieldIndex >= 0)
			{
				fieldInfo = layer.FieldInfo(fieldIndex);
				if (fieldInfo.Deleted)
				{
					fieldInfo.Deleted = false;
				}
			}
			else
			{
				addNew = true;
			}
			fieldIndex = layer.FindFieldInternal(newName);
			if (fieldIndex >= 0)
			{
				fieldInfo = layer.FieldInfo(fieldIndex);
				if (fieldInfo.Deleted)
				{
					fieldInfo.Deleted = false;
				}
				fieldIndex = layer.FindFieldInternal(oldName);
				// A field brought to its own name is kept, not deleted.
				if (fieldIndex >= 0 && !AppHelpers.EqualsIgnoreCaseTrimmed(oldName, newName))
				{
					layer.DeleteField(oldName);
				}
				return;
			}
			if (addNew)
			{
				layer.AddField(newName, TatukGIS.NDK.TGIS_FieldType.Float, width, decimals);
			}
			else
			{
				layer.RenameField(oldName, newName, width, decimals);
				// After RenameField, the first field whose NewName equals newName also gets that
				// value as its Name.
				for (fieldIndex = 0; fieldIndex < layer.Fields.Count; fieldIndex++)
				{
					fieldInfo = layer.FieldInfo(fieldIndex);
					if (fieldInfo.NewName == newName)
					{
						fieldInfo.Name = newName;
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Returns true only when it adds a field. A field that already exists, even one marked
	/// deleted, is undeleted and gives false, and an error is shown and also gives false.
	/// EnsureLayerField relies on this to refresh only after a real addition.
	/// </summary>
	internal static bool EnsureField(TatukGIS.NDK.TGIS_LayerVector layer, string fieldName, TatukGIS.NDK.TGIS_FieldType fieldType, int width, int decimals)
	{
		try
		{
			int fieldIndex = layer.FindFieldInternal(fieldName);
			if (fieldIndex >= 0)
			{
				TatukGIS.NDK.TGIS_FieldInfo fieldInfo = layer.FieldInfo(fieldIndex);
				if (fieldInfo.Deleted)
				{
					fieldInfo.Deleted = false;
				}
				return false;
			}
			layer.AddField(fieldName, fieldType, width, decimals);
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Rebuilds FieldDefinitions as the base catalog, then one entry per item in list 27 (LU_),
	/// then one per item in list 26 (IB_). Each entry goes into the first layer if it is missing
	/// there. The pollutant-load arrays are sized to list 26 and are null when that list is empty.
	/// </summary>
	internal void RebuildFieldDefinitions()
	{
		TProject project = this.formMain.GetProject();
		TatukGIS.NDK.TGIS_LayerVector subcatchLayer = this.formMain.GetFirstLayer();
		int count;
		// With no project, FieldDefinitions falls back to the base subcatchment catalog and its
		// default states, and the pollutant arrays are left unchanged.
		if (project == null)
		{
			this.FieldDefinitions = FieldCatalog.GetSubcatchmentFields();
			this.FieldStates = FieldCatalog.SubcatchmentDefaults;
			return;
		}
		count = FieldCatalog.GetSubcatchmentFields().Length;
		// Example: 40 base entries, 3 items in list 27 and 2 in list 26 give 45 slots, with 0 to
		// 39 for the base, 40 to 42 for LU_ entries and 43 and 44 for IB_ entries.
		count = count + project.Lists[27].Count + project.Lists[26].Count;
		this.FieldDefinitions = new FieldCatalog.FieldDefinition[count];
		this.FieldStates = new string[count];
		int i;
		for (i = 0; i < FieldCatalog.GetSubcatchmentFields().Length; i++)
		{
			this.FieldDefinitions[i] = FieldCatalog.GetSubcatchmentFields()[i];
			this.FieldStates[i] = FieldCatalog.SubcatchmentDefaults[i];
		}
		if (project.Lists[26].Count > 0)
		{
			this.PollutantLoadNames = new string[project.Lists[26].Count];
			this.PollutantLoadLabels = new string[project.Lists[26].Count];
			this.PollutantLoadDefinitions = new FieldCatalog.FieldDefinition[project.Lists[26].Count];
			this.PollutantLoadUnits = new string[project.Lists[26].Count, 2];
			this.TreatmentDefinitions = new FieldCatalog.FieldDefinition[this.PollutantLoadDefinitions.Length];
		}
		else
		{
			this.PollutantLoadNames = null;
			this.PollutantLoadLabels = null;
			this.PollutantLoadDefinitions = null;
			this.PollutantLoadUnits = null;
			this.TreatmentDefinitions = null;
		}
		// existingFields starts with the first layer's current field names. Each field added below
		// is put in it too, so a name is not added twice when two items sanitize to the same key.
		Dictionary<string, int> existingFields = LayerUtils.GetFieldIndexMap(subcatchLayer);
		foreach (string landUseName in project.Lists[27].Keys)
		{
			string longName = ProjectLayerSync.LandUsePrefix + landUseName;
			longName = ProjectLayerSync.SanitizeFieldName(longName);
			string shortKey = ProjectLayerSync.BuildShortFieldKey(ProjectLayerSync.LandUsePrefix, landUseName);
			if (!existingFields.ContainsKey(longName) && !existingFields.ContainsKey(shortKey) && subcatchLayer != null)
			{
				// The long name is created unless FieldDefinition.UseShortNames is set or the long
				// name is empty, and the short key is created otherwise. The definition records
				// both names either way.
				if (!FieldCatalog.FieldDefinition.UseShortNames && !string.IsNullOrEmpty(longName))
				{
					ProjectLayerSync.EnsureField(subcatchLayer, longName, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					existingFields.Add(longName, 0);
				}
				else
				{
					ProjectLayerSync.EnsureField(subcatchLayer, shortKey, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					existingFields.Add(shortKey, 0);
				}
			}
			this.FieldDefinitions[i] = new FieldCatalog.FieldDefinition(landUseName, shortKey, longName, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float);
			this.FieldDefinitions[i].WithDescriptionText(string.Format(FieldCatalog.GetLandUseDescriptionFormat(), landUseName));
			this.FieldDefinitions[i].ModelObjectName = landUseName;
			// LU_ entries start with the state "0". i then moves past the slot just filled.
			this.FieldStates[i] = "0";
			i++;
			// i counts every filled slot, including the base catalog. At 254, a message is shown
			// and the loop stops, and the slots not yet filled stay null.
			if (i >= 254)
			{
				FormMessage.ShowTextWithIcon(ProjectLayerSync.tooManyFieldsMessage, MessageBoxIcon.Hand);
				break;
			}
		}
		TatukGIS.NDK.TGIS_LayerVector outfallLayer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
		int pollutantIndex = 0;
		string loadLabelPrefix = Localizer2.GetLocalizedString("4735") + AppConstants.WordSpacing();
		string treatmentLabelSuffix = AppConstants.WordSpacing() + Localizer2.GetLocalizedString("347");
		string treatmentLongName = null;
		// Each key of list 26 fills one IB_ catalog slot at i and one slot at pollutantIndex in
		// the load, treatment, name, label and unit arrays.
		foreach (string pollutantName in project.Lists[26].Keys)
		{
			string pollutantLongName = ProjectLayerSync.InitialBuildupPrefix + pollutantName;
			pollutantLongName = ProjectLayerSync.SanitizeFieldName(pollutantLongName);
			string pollutantKey = ProjectLayerSync.BuildShortFieldKey(ProjectLayerSync.InitialBuildupPrefix, pollutantName);
			if (!existingFields.ContainsKey(pollutantLongName) && !existingFields.ContainsKey(pollutantKey) && subcatchLayer != null)
			{
				if (!FieldCatalog.FieldDefinition.UseShortNames && !string.IsNullOrEmpty(pollutantLongName))
				{
					ProjectLayerSync.EnsureField(subcatchLayer, pollutantLongName, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					existingFields.Add(pollutantLongName, 0);
				}
				else
				{
					ProjectLayerSync.EnsureField(subcatchLayer, pollutantKey, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					existingFields.Add(pollutantKey, 0);
				}
			}
			this.FieldStates[i] = "0";
			this.FieldDefinitions[i] = new FieldCatalog.FieldDefinition(pollutantName, pollutantKey, pollutantLongName, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithUnitSuffixes(FieldCatalog.GetBuildupUnitsUS(), FieldCatalog.GetBuildupUnitsSI()).WithDescriptionText(string.Format(FieldCatalog.GetInitialBuildupDescriptionFormat(), pollutantName));
			this.FieldDefinitions[i].ModelObjectName = pollutantName;
			i++;
			// The LD_ key and long name reuse the IB_ ones with the first three characters
			// swapped, so IB_TSS becomes LD_TSS. A long name of three characters or fewer is not
			// converted.
			pollutantKey = ProjectLayerSync.PollutantLoadPrefix + pollutantKey.Substring(ProjectLayerSync.InitialBuildupPrefix.Length);
			if (pollutantLongName.Length > 3)
			{
				pollutantLongName = ProjectLayerSync.PollutantLoadPrefix + pollutantLongName.Substring(ProjectLayerSync.InitialBuildupPrefix.Length);
			}
			// The TE_ key comes from the LD_ key by the same three-character swap.
			string treatmentKey = ProjectLayerSync.TreatmentPrefix + pollutantKey.Substring(ProjectLayerSync.PollutantLoadPrefix.Length);
			if (pollutantLongName.Length > 3)
			{
				// treatmentLongName is set only when the long name has content. Otherwise it keeps the value
				// from the previous loop pass, and stays null on the first pass.
				treatmentLongName = ProjectLayerSync.TreatmentPrefix + pollutantLongName.Substring(ProjectLayerSync.PollutantLoadPrefix.Length);
			}
			this.TreatmentDefinitions[pollutantIndex] = new FieldCatalog.FieldDefinition(pollutantName + treatmentLabelSuffix, treatmentKey, treatmentLongName, FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String, 255)
			{
				ModelObjectName = pollutantName
			};
			this.PollutantLoadDefinitions[pollutantIndex] = new FieldCatalog.FieldDefinition(loadLabelPrefix + pollutantName, pollutantKey, pollutantLongName, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float)
			{
				ModelObjectName = pollutantName
			};
			// Index pollutantIndex counts only list 26 entries, so these arrays stay aligned with
			// PollutantLoadDefinitions rather than with FieldDefinitions.
			this.PollutantLoadNames[pollutantIndex] = string.Format(ProjectLayerSync.loadNameFormat, pollutantName);
			this.PollutantLoadLabels[pollutantIndex] = string.Format(ProjectLayerSync.loadLabelFormat, pollutantName);
			this.PollutantLoadUnits[pollutantIndex, 0] = FieldCatalog.GetLidDrainUnitsUS();
			this.PollutantLoadUnits[pollutantIndex, 1] = FieldCatalog.GetLidDrainUnitsSI();
			pollutantIndex++;
			// The LD_ field is added to the first layer by the same long-or-short rule as the IB_
			// field above.
			if (!existingFields.ContainsKey(pollutantLongName) && !existingFields.ContainsKey(pollutantKey) && subcatchLayer != null)
			{
				if (!FieldCatalog.FieldDefinition.UseShortNames && !string.IsNullOrEmpty(pollutantLongName))
				{
					ProjectLayerSync.EnsureField(subcatchLayer, pollutantLongName, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					existingFields.Add(pollutantLongName, 0);
				}
				else
				{
					ProjectLayerSync.EnsureField(subcatchLayer, pollutantKey, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					existingFields.Add(pollutantKey, 0);
				}
			}
			// The layer at ObjectTypeNames[2] gets the LD_ field as well, under the long or short
			// name chosen by the same rule, unless that name is already there.
			if (outfallLayer != null)
			{
				if (!FieldCatalog.FieldDefinition.UseShortNames && !string.IsNullOrEmpty(pollutantLongName))
				{
					if (outfallLayer.FindFieldInternal(pollutantLongName) < 0)
					{
						ProjectLayerSync.EnsureField(outfallLayer, pollutantLongName, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					}
				}
				else if (outfallLayer.FindFieldInternal(pollutantKey) < 0)
				{
					ProjectLayerSync.EnsureField(outfallLayer, pollutantKey, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
				}
			}
			// The limit is checked after a pollutant's slots are all filled, so the pollutant that
			// reaches 254 is complete in every array.
			if (i >= 254)
			{
				FormMessage.ShowTextWithIcon(ProjectLayerSync.tooManyFieldsMessage, MessageBoxIcon.Hand);
				break;
			}
		}
		// When results exist and the mesh builder is enabled, its field definitions are rebuilt
		// too.
		if (FormMain.HasResults && this.formMain.GetMeshBuilder().IsEnabled)
		{
			this.formMain.GetMeshBuilder().BuildFieldDefinitions(true);
		}
	}

	/// <summary>
	/// Keeps ASCII digits, ASCII letters and underscores and turns every other character into an
	/// underscore, so the length stays the same. For example, LU_Res Area-1 becomes LU_Res_Area_1,
	/// and an accented letter also becomes an underscore.
	/// </summary>
	internal static string SanitizeFieldName(string name)
	{
		char[] chars = name.ToCharArray();
		string result = "";
		for (int i = 0; i < chars.Length; i++)
		{
			int code = (int)chars[i];
			bool allowed = false;
			if (code >= 48 && code <= 57)
			{
				allowed = true;
			}
			if (code >= 65 && code <= 90)
			{
				allowed = true;
			}
			if (code >= 97 && code <= 122)
			{
				allowed = true;
			}
			if (code == 95)
			{
				allowed = true;
			}
			if (allowed)
			{
				result += chars[i].ToString();
			}
			else
			{
				result += "_";
			}
		}
		return result;
	}

	/// <summary>
	/// Builds a subcatchment for a shape and registers it. An empty shape name gets a generated ID,
	/// and the object is then written onto the shape. A named shape keeps its name as ID, and the
	/// object reads its values from the shape unless overwrite is set.
	/// </summary>
	private TSubcatch CreateSubcatchment(TatukGIS.NDK.TGIS_Shape shape, bool overwrite)
	{
		TProject tproject = this.formMain.GetProject();
		if (tproject == null)
		{
			return null;
		}
		string id = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		bool isNew = false;
		if (id == "")
		{
			isNew = true;
			id = tproject.GenerateSubcatchId(true);
		}
		TSubcatch tsubcatch = new TSubcatch(tproject);
		tsubcatch.ID = id;
		// Any entry with the same ID is removed first, so the new object replaces it. If Add still
		// throws, a message is shown and null is returned.
		if (tproject.Lists[3].ContainsKey(id))
		{
			tproject.Lists[3].Remove(id);
		}
		try
		{
			tproject.Lists[3].Add(tsubcatch.ID, tsubcatch);
		}
		catch
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2663"), tsubcatch.ID), MessageBoxIcon.Hand);
			return null;
		}
		this.formMain.shapeNameIndexes[0].Register(shape, id);
		tproject.ApplyDefaultsToSubcatch(tsubcatch);
		TatukGIS.NDK.TGIS_Point centroid = shape.Centroid();
		// The centroid is converted to the viewer's coordinate system only when the layer's system
		// differs and the shape's lock level is below Projection.
		if (!((TatukGIS.NDK.TGIS_Layer)shape.Layer).CS.Equals(this.formMain.tgis_ViewerWnd_0.CS) && shape.LockLevel < TatukGIS.NDK.TGIS_Lock.Projection)
		{
			centroid = ((TatukGIS.NDK.TGIS_Layer)shape.Layer).CS.FromCS(this.formMain.tgis_ViewerWnd_0.CS, centroid);
		}
		tsubcatch.X = centroid.X;
		tsubcatch.Y = centroid.Y;
		tsubcatch.LoadGeometry(shape);
		// For a new shape or with overwrite, the object's values go onto the shape. Otherwise only
		// X and Y are written, and SyncSubcatchmentFields reads the remaining values from the
		// shape into the object.
		if (isNew || overwrite)
		{
			tsubcatch.CreateOnLayer(shape, null);
		}
		else
		{
			this.formMain.SetShapeAttribute(shape, "X", tsubcatch.X, false, null, false);
			this.formMain.SetShapeAttribute(shape, "Y", tsubcatch.Y, false, null, false);
			this.SyncSubcatchmentFields(shape, tsubcatch);
		}
		// The shape's area is recalculated only when GetSettingsFlag is true.
		if (this.formMain.GetSettingsFlag())
		{
			ShapeMeasures.UpdateShapeArea(shape, null);
		}
		return tsubcatch;
	}

	internal TLink CreateLink(TatukGIS.NDK.TGIS_Shape shape, int objectType, bool overwrite, StringBuilder log, List<TField> fields = null)
	{
		TBaseProject tbaseProject = this.formMain.GetActiveProject();
		if (tbaseProject == null)
		{
			return null;
		}
		string shapeName = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		string id;
		bool isNew;
		// Only an empty shape name makes a new generated ID. Any other name is used as the link ID
		// as it stands.
		if (shapeName == "")
		{
			isNew = true;
			id = tbaseProject.GenerateId(objectType, true);
		}
		else
		{
			isNew = false;
			id = shapeName;
		}
		TLink tlink = tbaseProject.CreateLink(objectType, id);
		AppHelpers.CopyStringArray(tbaseProject.DefProp[objectType].Data, tlink.Data);
		int indexPosition;
		// The EPANET path numbers types from 0 and uses the type as the name-index position.
		// Otherwise types start at 3, so conduit type 8 is registered at index 5.
		if (this.formMain.IsEpanetEngine())
		{
			indexPosition = objectType;
		}
		else
		{
			indexPosition = objectType - 3;
		}
		this.formMain.shapeNameIndexes[indexPosition].Register(shape, id);
		// The link joins the project list and its end nodes before the shape is oriented.
		// Orientation happens before values are written to the shape or read from it.
		tbaseProject.AddLinkToList(tlink);
		tlink.LoadNodesFromShape(shape);
		tlink.AddToNodes(tbaseProject);
		this.OrientLinkShape(shape);
		if (isNew || overwrite)
		{
			shape = shape.MakeEditable();
			this.ApplyShapeProperties(shape, null);
			tlink.WriteToShape(shape, null);
		}
		else
		{
			tlink.LoadFromShape(shape);
		}
		// For type 8 on the SWMM engine, the length is recalculated when GetSettingsFlag is true,
		// and otherwise AppendSlopeForShape runs with the log and fields. On EPANET, type 3 gets
		// only the length update, and only when the flag is set.
		if (objectType == 8 && this.formMain.IsSwmmEngine())
		{
			if (this.formMain.GetSettingsFlag())
			{
				ShapeMeasures.UpdateShapeLength(shape, log);
			}
			else
			{
				this.formMain.AppendSlopeForShape(shape, log, this.formMain.HasValidConduits(), fields);
			}
		}
		else if (this.formMain.IsEpanetEngine() && objectType == 3 && this.formMain.GetSettingsFlag())
		{
			ShapeMeasures.UpdateShapeLength(shape, log);
		}
		return tlink;
	}

	/// <summary>
	/// Makes the first vertex lie nearest the inlet node. Parts are joined first, and a shape with
	/// fewer than two points is left alone. Example: inlet at (0,0), first point (10,0) and last
	/// point (1,0) give 10 &gt; 1, so the points are reversed.
	/// </summary>
	internal void OrientLinkShape(TatukGIS.NDK.TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		ShapeExtensions.JoinParts(shape);
		int lastIndex = shape.GetNumPoints() - 1;
		if (lastIndex <= 0)
		{
			return;
		}
		TatukGIS.NDK.TGIS_Point firstPoint = shape.GetPoint(0, 0);
		TatukGIS.NDK.TGIS_Point lastPoint = shape.GetPoint(0, lastIndex);
		string inletName = AppHelpers.GetShapeFieldString(shape, "InletNode");
		// Node shapes are looked up only in the node name indexes through FindShapeInAnyLayer. An
		// empty or unknown name gives null, and the outlet rule is then tried.
		TatukGIS.NDK.TGIS_Shape inletShape = this.FindShapeInAnyLayer(inletName);
		if (inletShape != null)
		{
			TatukGIS.NDK.TGIS_Point inletPoint = inletShape.GetPoint(0, 0);
			double startToInlet = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(inletPoint, firstPoint);
			double endToInlet = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(inletPoint, lastPoint);
			if (startToInlet > endToInlet)
			{
				this.ReverseShapePoints(shape);
				return;
			}
		}
		else
		{
			string outletName = AppHelpers.GetShapeFieldString(shape, "OutletNode");
			TatukGIS.NDK.TGIS_Shape outletShape = this.FindShapeInAnyLayer(outletName);
			if (outletShape == null)
			{
				return;
			}
			TatukGIS.NDK.TGIS_Point outletPoint = outletShape.GetPoint(0, 0);
			double startToOutlet = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(outletPoint, firstPoint);
			double endToOutlet = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(outletPoint, lastPoint);
			// With no inlet found, the shape is reversed when the outlet lies nearer the first
			// vertex than the last, so the link ends at its outlet.
			if (startToOutlet < endToOutlet)
			{
				this.ReverseShapePoints(shape);
			}
		}
	}

	/// <summary>
	/// Reverses the shape when nodeId's shape lies nearer the last vertex than the first, so the
	/// link starts at that node. Unlike OrientLinkShape, it joins no parts and checks no point
	/// count, and the lookup and reversal go through formMain.gclass27_0.
	/// </summary>
	internal void OrientLinkToNode(TatukGIS.NDK.TGIS_Shape shape, string nodeId)
	{
		if (shape == null)
		{
			return;
		}
		TatukGIS.NDK.TGIS_Shape nodeShape = this.formMain.gclass27_0.FindShapeInAnyLayer(nodeId);
		if (nodeShape != null)
		{
			TatukGIS.NDK.TGIS_Point nodePoint = nodeShape.GetPoint(0, 0);
			TatukGIS.NDK.TGIS_Point firstPoint = shape.GetPoint(0, 0);
			TatukGIS.NDK.TGIS_Point lastPoint = shape.GetPoint(0, shape.GetNumPoints() - 1);
			double startDistance = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(nodePoint, firstPoint);
			double endDistance = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(nodePoint, lastPoint);
			if (startDistance > endDistance)
			{
				this.formMain.gclass27_0.ReverseShapePoints(shape);
			}
		}
	}

	/// <summary>
	/// Reads GetNumPoints points from part 0 in reverse order, clears the shape and writes them
	/// back as a single part between Lock(Extent) and Unlock. Nothing changes when there is no
	/// active project. Errors are shown in a dialog.
	/// </summary>
	internal void ReverseShapePoints(TatukGIS.NDK.TGIS_Shape shape)
	{
		TBaseProject tbaseProject = this.formMain.GetActiveProject();
		try
		{
			if (shape != null && tbaseProject != null)
			{
				List<TatukGIS.NDK.TGIS_Point> reversedPoints = new List<TatukGIS.NDK.TGIS_Point>();
				int numPoints = shape.GetNumPoints();
				for (int i = 0; i < numPoints; i++)
				{
					reversedPoints.Insert(0, shape.GetPoint(0, i));
				}
				shape.Reset();
				shape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
				shape.AddPart();
				for (int j = 0; j < reversedPoints.Count; j++)
				{
					shape.AddPoint(reversedPoints[j]);
				}
				shape.Unlock();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Finds or creates the node for a shape. A null or empty name gets a new ID. Project defaults
	/// from DefProp are copied into the node's data before any shape values are read over them.
	/// When skipIndex is true, the name index is left untouched.
	/// </summary>
	internal TBaseNode CreateNode(TatukGIS.NDK.TGIS_Shape shape, int objectType, bool skipIndex, bool overwrite)
	{
		TBaseProject tbaseProject = this.formMain.GetActiveProject();
		string shapeName = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		string tid;
		bool isNew;
		if (string.IsNullOrEmpty(shapeName))
		{
			isNew = true;
			tid = tbaseProject.CreateNewId(objectType, true);
		}
		else
		{
			isNew = false;
			tid = shapeName;
		}
		TBaseNode tbaseNode = tbaseProject.GetOrCreateNode(objectType, tid);
		AppHelpers.CopyStringArray(tbaseProject.DefProp[objectType].Data, tbaseNode.Data);
		if (!skipIndex)
		{
			if (this.formMain.IsEpanetEngine())
			{
				this.formMain.shapeNameIndexes[objectType].Register(shape, tid);
			}
			else
			{
				int indexPosition = objectType - 3;
				this.formMain.shapeNameIndexes[indexPosition].Register(shape, tid);
			}
		}
		// The node's position is taken from the shape before any fields are written or read.
		tbaseNode.SyncPositionFromShape(shape);
		if (isNew || overwrite)
		{
			shape = shape.MakeEditable();
			tbaseNode.WriteShapeFields(shape, null);
		}
		else
		{
			// For an existing shape, the node reads its values using its own field definitions,
			// and then the shape's auto expressions are applied.
			tbaseNode.LoadFromShape(shape, tbaseNode.GetFieldDefinitions());
			ShapeExtensions.ApplyAutoExpressions(shape);
		}
		return tbaseNode;
	}

	internal void EditProjectTitle()
	{
		// The editor opens modally with the current title. The title changes only when the dialog
		// returns OK, and the editor is disposed after it closes.
		FormTextEditor formTextEditor = new FormTextEditor(this.formMain, false, ProjectLayerSync.titleEditorCaption);
		formTextEditor.SetEditorText(this.formMain.GetActiveProject().Title);
		FormTextEditor formTextEditor2 = formTextEditor;
		if (formTextEditor2.ShowDialog() == DialogResult.OK)
		{
			this.formMain.UpdateProjectTitleSafe(this.formMain.GetActiveProject(), formTextEditor2.GetEditorText());
		}
		formTextEditor2.Dispose();
	}

	internal void ApplyShapeProperties(TatukGIS.NDK.TGIS_Shape shape, List<TField> fields)
	{
		// Refreshes the shape through the wrapper of its layer, which is found or created for that
		// layer, passing the given field list.
		VectorLayerExtensions.GetOrCreateLayerWrapper(shape?.Layer).RefreshShape(shape, fields);
	}

	internal void ProcessNewShape(TatukGIS.NDK.TGIS_Shape shape, bool overwrite, StringBuilder log, List<TField> fields = null)
	{
		// Null or deleted shapes are ignored. EPANET shapes go to CreateEpanetObject, shapes on
		// the runoff-settings subcatchment layer go to the runoff settings, and all other shapes
		// are routed by their layer index.
		if (shape != null && !shape.IsDeleted)
		{
			if (this.formMain.IsEpanetEngine())
			{
				this.CreateEpanetObject(shape, overwrite, log);
				return;
			}
			if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(shape.Layer))
			{
				this.formMain.GetRunoffSettings().AddShape(shape, overwrite, null);
				return;
			}
			int objectType = this.formMain.GetLayerNameIndex(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name);
			// Layer index 0 becomes type 3 (subcatchment), 1 to 4 become nodes 4 to 7, and 5 to 9
			// become links 8 to 12. Any other result falls to default, and nothing is created.
			objectType += 3;
			switch (objectType)
			{
			case 3:
				this.CreateSubcatchmentShape(shape, overwrite);
				return;
			case 4:
			case 5:
			case 6:
			case 7:
				// For nodes, the listed fields are cleared before the node is built and without
				// auto expressions. For links and subcatchments, they are cleared after creation,
				// with expressions applied.
				this.ClearLayerFieldValues(shape, false);
				this.CreateNode(shape, objectType, false, overwrite);
				return;
			case 8:
			case 9:
			case 10:
			case 11:
			case 12:
				this.CreateLink(shape, objectType, overwrite, log, fields);
				this.ClearLayerFieldValues(shape, true);
				return;
			default:
				return;
			}
		}
	}

	internal TSubcatch CreateSubcatchmentShape(TatukGIS.NDK.TGIS_Shape shape, bool overwrite)
	{
		TSubcatch tsubcatch = this.CreateSubcatchment(shape, overwrite);
		this.ClearLayerFieldValues(shape, true);
		return tsubcatch;
	}

	private void CreateEpanetObject(TatukGIS.NDK.TGIS_Shape shape, bool overwrite, StringBuilder log)
	{
		// The EPANET group index of the layer name chooses the object: 0 to 2 are nodes, 3 to 5
		// are links, and any other value is ignored.
		int groupIndex = ModelConstants.GetObjectGroupIndex(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name);
		if (groupIndex >= 0 && groupIndex <= 2)
		{
			this.CreateNode(shape, groupIndex, false, overwrite);
			return;
		}
		switch (groupIndex)
		{
		case 3:
		case 4:
		case 5:
			this.CreateLink(shape, groupIndex, overwrite, log, null);
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Resets the fields whose names appear as values in the map from
	/// FieldCatalog.GetReadOnlyFieldNames, setting text fields to empty and other fields to "0".
	/// Names match without regard to case. A duplicate value makes Add throw, and the catch then
	/// shows the error with no field reset.
	/// </summary>
	internal void ClearLayerFieldValues(TatukGIS.NDK.TGIS_Shape shape, bool applyExpressions = true)
	{
		if (shape == null)
		{
			return;
		}
		try
		{
			Dictionary<string, string> catalogFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			Dictionary<string, string> fieldMap = null;
			FieldCatalog.GetReadOnlyFieldNames(shape.Layer, ref fieldMap);
			foreach (KeyValuePair<string, string> keyValuePair in fieldMap)
			{
				catalogFields.Add(keyValuePair.Value, keyValuePair.Key);
			}
			// The editable shape returned here is the one written to from now on.
			shape = shape.MakeEditable();
			for (int i = 0; i < shape.Layer.Fields.Count; i++)
			{
				TatukGIS.NDK.TGIS_FieldInfo fieldInfo = shape.Layer.FieldInfo(i);
				string name = fieldInfo.Name;
				if (catalogFields.ContainsKey(name))
				{
					if (fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.String)
					{
						this.formMain.SetShapeAttribute(shape, name, "", false, null, false);
					}
					else
					{
						this.formMain.SetShapeAttribute(shape, name, "0", false, null, false);
					}
				}
			}
			if (applyExpressions)
			{
				ShapeExtensions.ApplyAutoExpressions(shape);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Each of these Show methods opens its editor modally with the given ID preselected and
	/// disposes the form once it closes.
	/// </summary>
	internal void ShowRaingageForm(string selectedId)
	{
		FormRaingage formRaingage = new FormRaingage(this.formMain, false);
		formRaingage.SelectedGageId = selectedId;
		formRaingage.ShowDialog();
		formRaingage.Dispose();
	}

	internal void ShowPollutantForm(string selectedId)
	{
		FormPollutant formPollutant = new FormPollutant(this.formMain);
		formPollutant.currentId = selectedId;
		formPollutant.ShowDialog();
		formPollutant.Dispose();
	}

	internal void ShowLanduseForm(string selectedId)
	{
		FormLanduse formLanduse = new FormLanduse(this.formMain);
		formLanduse.SelectedLanduseKey = selectedId;
		formLanduse.ShowDialog();
		formLanduse.Dispose();
	}

	internal void ShowAquiferForm(string selectedId)
	{
		FormAquifer formAquifer = new FormAquifer(this.formMain);
		formAquifer.selectedId = selectedId;
		formAquifer.ShowDialog();
		formAquifer.Dispose();
	}

	internal void ShowSnowPackForm(string selectedId)
	{
		FormSnowPack formSnowPack = new FormSnowPack(this.formMain);
		formSnowPack.string_6 = selectedId;
		formSnowPack.ShowDialog();
		formSnowPack.Dispose();
	}

	internal void ShowTransectForm(string selectedId)
	{
		FormTransect formTransect = new FormTransect(this.formMain, false, null, null);
		formTransect.SelectedTransectId = selectedId;
		formTransect.ShowDialog();
		formTransect.Dispose();
	}

	internal void ShowStreetForm(string selectedId)
	{
		FormStreetEditor formStreetEditor = new FormStreetEditor(this.formMain, false, null, null);
		formStreetEditor.SelectedStreetIds = selectedId;
		formStreetEditor.ShowDialog();
		formStreetEditor.Dispose();
	}

	internal void ShowInletForm(string selectedId)
	{
		FormInlet formInlet = new FormInlet(this.formMain);
		formInlet.selectedInletList = selectedId;
		formInlet.ShowDialog();
		formInlet.Dispose();
	}

	internal void ShowPatternForm(string selectedId)
	{
		// EPANET projects use their own pattern editor, and the standard one is not opened.
		if (this.formMain.IsEpanetEngine())
		{
			this.ShowEpanetPatternForm(selectedId);
			return;
		}
		FormPattern formPattern = new FormPattern(this.formMain, false, null, null);
		formPattern.selectedPatternId = selectedId;
		formPattern.ShowDialog();
		formPattern.Dispose();
	}

	private void ShowEpanetPatternForm(string selectedId)
	{
		FormENPattern formENPattern = new FormENPattern(false, null, null);
		formENPattern.SelectedPatternId = selectedId;
		formENPattern.ShowDialog();
		formENPattern.Dispose();
	}

	internal void ShowDemandsForm(string selectedId)
	{
		FormENDemands formENDemands = new FormENDemands();
		formENDemands.pendingSelectionName = selectedId;
		formENDemands.ShowDialog();
		formENDemands.Dispose();
	}

	internal void ShowTimeSeriesForm(string selectedId)
	{
		FormTSEditor formTSEditor = new FormTSEditor(this.formMain, false, null, null);
		formTSEditor.InitialSeriesId = selectedId;
		formTSEditor.ShowDialog();
		formTSEditor.Dispose();
	}

	internal void ShowCurveForm()
	{
		FormCurve formCurve = new FormCurve(this.formMain, false, null, null);
		formCurve.ShowDialog();
		formCurve.Dispose();
	}

	internal void ShowCurveFormFor(int objectType, string selectedId)
	{
		FormCurve formCurve = new FormCurve(this.formMain, false, null, null);
		formCurve.CurrentObjectType = objectType;
		formCurve.SelectedCurveId = selectedId;
		formCurve.ShowDialog();
		formCurve.Dispose();
	}

	internal void ShowHydrographForm(string selectedId, int objectType)
	{
		FormHydrograph formHydrograph = new FormHydrograph(this.formMain, false, null, null);
		formHydrograph.SelectedHydrographId = selectedId;
		formHydrograph.openedObjectType = objectType;
		formHydrograph.ShowDialog();
		formHydrograph.Dispose();
	}

	internal void ShowLidForm(string selectedId)
	{
		try
		{
			FormLID formLID = new FormLID(this.formMain);
			formLID.string_2 = selectedId;
			formLID.ShowDialog();
			formLID.Dispose();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Opens the control-rules form non-modally. The rule count is taken before opening. If the
	/// form is already open, it is only brought forward, and rulesChanged is not hooked up for this
	/// call. Otherwise the handler reports the old and new counts when the form closes.
	/// </summary>
	internal void ShowControlRulesForm(Action<int, int> rulesChanged)
	{
		ProjectLayerSync.ControlFormClosedHandler handler = new ProjectLayerSync.ControlFormClosedHandler();
		handler.Owner = this;
		handler.RulesChanged = rulesChanged;
		try
		{
			handler.RuleCount = this.formMain.GetActiveProject().ControlRules.Count;
			FormControl formControl = this.formMain.FindOpenForm<FormControl>() as FormControl;
			if (formControl != null)
			{
				formControl.Activate();
			}
			else
			{
				FormControl formControl2 = new FormControl(false);
				formControl2.FormClosed += new FormClosedEventHandler(handler.OnControlFormClosed);
				formControl2.Show();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal void ShowOptionsEditor(int pageIndex, bool flag)
	{
		// On EPANET, a separate options dialog opens and pageIndex and flag are not used.
		// Otherwise the editor opens at pageIndex, with flag stored in bool_3.
		if (this.formMain.IsEpanetEngine())
		{
			FormENOptions formENOptions = new FormENOptions();
			formENOptions.ShowDialog();
			formENOptions.Dispose();
			return;
		}
		FormOptionsEditor formOptionsEditor = new FormOptionsEditor(this.formMain.GetProject(), this.formMain, pageIndex);
		formOptionsEditor.bool_3 = flag;
		formOptionsEditor.ShowDialog();
		formOptionsEditor.Dispose();
	}

	internal void ShowClimatologyForm()
	{
		FormClimatology formClimatology = new FormClimatology(this.formMain.GetProject(), this.formMain);
		formClimatology.ShowDialog();
		formClimatology.Dispose();
	}

	/// <summary>
	/// Returns the column definitions for an object type numbered from 0, as the layer indexes are.
	/// It uses the EPANET group columns on that engine and the SWMM catalog otherwise.
	/// </summary>
	internal static FieldCatalog.FieldDefinition[] GetFieldDefinitions(int objectType)
	{
		FieldCatalog.FieldDefinition[] result;
		if (AppContext.MainForm.IsEpanetEngine())
		{
			result = ModelConstants.GetColumnsForGroup(objectType);
		}
		else
		{
			result = ProjectLayerSync.GetSwmmFieldDefinitions(objectType);
		}
		return result;
	}

	/// <summary>
	/// Searches by layer field name, trimmed and ignoring case, and the first match wins. If
	/// nothing matches and definitions is the very array held in
	/// AppContext.MainForm.gclass27_0.FieldDefinitions, the infiltration model field's short name
	/// still succeeds with index 999, which is not a position in that array.
	/// </summary>
	internal static bool TryFindFieldIndex(FieldCatalog.FieldDefinition[] definitions, string fieldName, out int index)
	{
		index = -1;
		if (definitions != null)
		{
			int i = 0;
			while (i < definitions.Length)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(definitions[i].GetLayerFieldName(), fieldName))
				{
					index = i;
					return true;
				}
				i++;
			}
		}
		if (definitions == AppContext.MainForm.gclass27_0.FieldDefinitions && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.InfiltrationModelField.ShortName))
		{
			index = 999;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Type 0 returns the live subcatchment catalog with its LU_ and IB_ entries and falls back to
	/// the base catalog when that is unavailable. Types 1 to 9 return fixed catalogs, and any other
	/// type returns null.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] GetSwmmFieldDefinitions(int objectType)
	{
		FieldCatalog.FieldDefinition[] result = null;
		switch (objectType)
		{
		case 0:
			result = AppContext.MainForm?.gclass27_0?.FieldDefinitions;
			if (result == null)
			{
				result = FieldCatalog.GetSubcatchmentFields();
			}
			break;
		case 1:
			result = FieldCatalog.GetJunctionFields();
			break;
		case 2:
			result = FieldCatalog.OutfallFields();
			break;
		case 3:
			result = FieldCatalog.GetDividerFields();
			break;
		case 4:
			result = FieldCatalog.GetStorageUnitFields();
			break;
		case 5:
			result = FieldCatalog.ConduitFields();
			break;
		case 6:
			result = FieldCatalog.PumpFields();
			break;
		case 7:
			result = FieldCatalog.OrificeFields();
			break;
		case 8:
			result = FieldCatalog.WeirFields();
			break;
		case 9:
			result = FieldCatalog.OutletFields();
			break;
		}
		return result;
	}

	internal void LoadShapeProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		try
		{
			// Properties are cleared first, so the grid never mixes two shapes. When neither
			// engine is active, the rainfall helper is tried if the radar data manager has a
			// shapefile, and plain layer fields are used otherwise.
			customProperty.Properties.Clear();
			if (this.formMain.IsSwmmEngine())
			{
				this.LoadSwmmShapeProperties(shape, customProperty);
			}
			else if (this.formMain.IsEpanetEngine())
			{
				this.LoadEpanetShapeProperties(shape, customProperty);
			}
			else if (this.formMain.radarDataManager.HasShapeFile())
			{
				if (!RainfallDataHelper.TryGetCustomProperty(shape, ref customProperty))
				{
					this.AddLayerProperties(shape, customProperty);
				}
			}
			else
			{
				this.AddLayerProperties(shape, customProperty);
			}
		}
		catch (Exception ex)
		{
			// Errors are written to the console, and execution breaks into the debugger when one
			// is attached.
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			Console.Write(ex.ToString());
		}
	}

	private void LoadSwmmShapeProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		// The first matching layer check wins, in this order: known model layers, the runoff
		// subcatchment layer, transect layers, mesh layers, storage-generator layers, then plain
		// layer fields. A known model layer whose builder is null gets no properties at all.
		if (this.formMain.IsKnownLayerName(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name))
		{
			ShapePropertyBuilder builder = ShapePropertyBuilder.CreateBuilder(shape);
			if (builder != null)
			{
				builder.AddProperties(customProperty);
				return;
			}
		}
		else if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(shape.Layer))
		{
			new RunoffPropertyBuilder(shape).AddProperties(customProperty);
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetTransectManager().FvaLayerName))
		{
			this.formMain.GetTransectManager().DefineShapeProperties(shape, customProperty, true);
		}
		else if (this.formMain.GetTransectManager().method_16(shape.Layer) || this.formMain.GetTransectManager().method_17(shape.Layer))
		{
			this.formMain.GetTransectManager().DefineShapeProperties(shape, customProperty, false);
		}
		else if (this.formMain.GetMeshBuilder().IsEnabled)
		{
			// Mesh layers are matched by name in a fixed order, and each name comes with its own
			// field set. A layer that matches none of them falls back to plain layer fields.
			if (VectorLayerExtensions.Is2DCellsLayer(shape.Layer))
			{
				this.formMain.GetMeshBuilder().AddCustomProperties(shape, customProperty);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetMeshBuilder().LayerName))
			{
				this.formMain.GetMeshBuilder().BuildShapeProperties(shape, customProperty);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetMeshBuilder().PointsLayerName))
			{
				this.formMain.GetMeshBuilder().BuildSimpleShapeProperties(shape, customProperty);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetMeshBuilder().CustomLayerName))
			{
				this.formMain.GetMeshBuilder().BuildSimpleShapeProperties(shape, customProperty);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetMeshBuilder().ConduitLayerName))
			{
				this.formMain.GetMeshBuilder().ApplyCustomProperties(shape, customProperty, MeshBuilder.FlowFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetMeshBuilder().NodeLayerName))
			{
				this.formMain.GetMeshBuilder().ApplyCustomProperties(shape, customProperty, MeshBuilder.HeadFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetMeshBuilder().GetObstructionLayerName()))
			{
				this.formMain.GetMeshBuilder().ApplyCustomProperties(shape, customProperty, MeshBuilder.OutletFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetMeshBuilder().InflowLayerName))
			{
				this.formMain.GetMeshBuilder().ApplyCustomProperties(shape, customProperty, MeshBuilder.FlowSeriesFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetMeshBuilder().GetDownspoutsLayerName()))
			{
				this.formMain.GetMeshBuilder().ApplyCustomProperties(shape, customProperty, MeshBuilder.BuildingFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.GetMeshBuilder().ProfileLayerName))
			{
				this.formMain.GetMeshBuilder().ApplyCustomProperties(shape, customProperty, MeshBuilder.NameFields());
			}
			else
			{
				this.AddLayerProperties(shape, customProperty);
			}
		}
		else if (StorageGenerator.HasRequiredFields(shape.Layer))
		{
			// Captions are refreshed before the storage field definitions are used to build the
			// grid.
			StorageGenerator.UpdateFieldCaptions();
			ShapeExtensions.BuildCustomProperties(shape, customProperty, StorageGenerator.GetFieldDefinitions(), AppConstants.DeepIndentText, false);
		}
		else
		{
			this.AddLayerProperties(shape, customProperty);
		}
	}

	private void LoadEpanetShapeProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		// The group index of the layer decides between node and link properties, and any other
		// layer gets plain layer fields.
		int groupIndex = ModelConstants.GetObjectGroupIndex(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name);
		if (ModelConstants.IsNodeGroupIndex(groupIndex))
		{
			this.LoadEpanetNodeProperties(shape, customProperty);
			return;
		}
		if (ModelConstants.IsLinkGroupIndex(groupIndex))
		{
			this.LoadEpanetLinkProperties(shape, customProperty);
			return;
		}
		this.AddLayerProperties(shape, customProperty);
	}

	private void LoadEpanetNodeProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		PCSWMM.EPANET.TProject2 tproject = this.formMain.GetEpanetProject();
		string tid;
		int groupIndex = ModelConstants.GetObjectGroupIndex(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name);
		tid = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
		// The node's stored coordinates are checked against the shape before the properties are
		// shown. SyncNodeCoordinates also creates the node when the lookup returns null.
		TBaseNode tbaseNode = tproject.LookupNode(groupIndex, tid);
		this.SyncNodeCoordinates(tbaseNode, shape);
		this.AddEpanetProperties(shape, customProperty);
	}

	private void AddEpanetProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		new EpanetPropertyBuilder(shape).AddProperties(customProperty);
	}

	private void LoadEpanetLinkProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		PCSWMM.EPANET.TProject2 tproject = this.formMain.GetEpanetProject();
		// Only arc layers are handled, and shapes on other layers get no properties. A link
		// missing from the project is created from the shape first, and the status is refreshed.
		if (shape.Layer.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Arc)
		{
			return;
		}
		int type = ModelConstants.GetObjectGroupIndex(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name);
		string tid = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		if (tproject.FindLink(type, tid) == null)
		{
			this.ProcessNewShape(shape, false, null, null);
			this.formMain.RefreshStatusSafe(true);
		}
		this.AddEpanetProperties(shape, customProperty);
	}

	/// <summary>
	/// Returns the field info for each dictionary value, taken as a field index, in the
	/// dictionary's enumeration order.
	/// </summary>
	internal static List<TatukGIS.NDK.TGIS_FieldInfo> GetFieldInfos(TatukGIS.NDK.TGIS_LayerVector layer, Dictionary<string, int> fieldIndices)
	{
		List<TatukGIS.NDK.TGIS_FieldInfo> fieldInfos = new List<TatukGIS.NDK.TGIS_FieldInfo>();
		foreach (KeyValuePair<string, int> keyValuePair in fieldIndices)
		{
			fieldInfos.Add(layer.FieldInfo(keyValuePair.Value));
		}
		return fieldInfos;
	}

	internal void SyncNodeCoordinates(TBaseNode node, TatukGIS.NDK.TGIS_Shape shape)
	{
		TatukGIS.NDK.TGIS_LayerVector layer = shape.Layer;
		int typeIndex;
		string typeLabel;
		if (this.formMain.IsEpanetEngine())
		{
			typeIndex = ModelConstants.GetObjectGroupIndex(((TatukGIS.NDK.TGIS_Layer)layer).Name);
			typeLabel = ModelConstants.InletLabelList()[typeIndex];
		}
		else
		{
			typeIndex = this.formMain.GetLayerNameIndex(((TatukGIS.NDK.TGIS_Layer)layer).Name);
			typeLabel = AppConstants.DisplayLabels()[typeIndex];
		}
		// A missing node is created from the shape, and no coordinate check follows.
		if (node == null)
		{
			this.ProcessNewShape(shape, false, null, null);
			this.formMain.RefreshStatusSafe(true);
			return;
		}
		double tolerance;
		// The tolerance is 1e-5 for a geographic system, whose coordinates are degrees, and 0.05
		// otherwise.
		if (((TatukGIS.NDK.TGIS_Layer)layer).CS is TatukGIS.NDK.TGIS_CSGeographicCoordinateSystem)
		{
			tolerance = 1E-05;
		}
		else
		{
			tolerance = 0.05;
		}
		double fieldX = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "X"));
		double fieldY = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Y"));
		TatukGIS.NDK.TGIS_Point referencePoint = ShapeExtensions.GetReferencePoint(shape, true);
		// Differences are rounded to six decimals before the comparison. Example on a projected
		// layer: a field X of 100.00 against a shape X of 100.04 gives 0.04, within 0.05, so no
		// prompt appears, while 100.10 would give 0.1 and a prompt.
		double diffX = Math.Round(Math.Abs(fieldX - referencePoint.X), 6);
		double diffY = Math.Round(Math.Abs(fieldY - referencePoint.Y), 6);
		if (diffX <= tolerance && diffY <= tolerance)
		{
			return;
		}
		try
		{
			// The message names the layer's and the viewer's coordinate systems with their EPSG
			// codes, or uses a fallback text when a system is missing or unknown.
			string message;
			if (((TatukGIS.NDK.TGIS_Layer)layer).CS != null && !(((TatukGIS.NDK.TGIS_Layer)layer).CS is TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem))
			{
				message = string.Format(Localizer2.GetLocalizedString("2664"), typeLabel, string.Format("{0} (EPSG = {1})", ((TatukGIS.NDK.TGIS_Layer)layer).CS.ToString(), ((TatukGIS.NDK.TGIS_CSAbstract)((TatukGIS.NDK.TGIS_Layer)layer).CS).EPSG));
			}
			else
			{
				message = string.Format(Localizer2.GetLocalizedString("2664"), typeLabel, Localizer2.GetLocalizedString("500"));
			}
			if (this.formMain.tgis_ViewerWnd_0.CS != null && !(this.formMain.tgis_ViewerWnd_0.CS is TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem))
			{
				message += string.Format(Localizer2.GetLocalizedString("2665"), string.Format("{0} (EPSG = {1})", this.formMain.tgis_ViewerWnd_0.CS.ToString(), ((TatukGIS.NDK.TGIS_CSAbstract)this.formMain.tgis_ViewerWnd_0.CS).EPSG));
			}
			else
			{
				message += string.Format(Localizer2.GetLocalizedString("2665"), Localizer2.GetLocalizedString("500"));
			}
			TaskDialog dialog = new TaskDialog(this.formMain);
			// Button 0 shows the shape's reference point, and button 1 shows the stored field
			// values. Only a result of 0 moves the node to the shape and marks the details panel
			// for refresh. Errors while building or showing the dialog are ignored.
			dialog.AddButtonWithDetail(0, Resources.refresh48, Localizer2.GetLocalizedString("2666"), string.Format("({0}, {1})", referencePoint.X, referencePoint.Y));
			dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("2667"), string.Format("({0}, {1})", fieldX, fieldY));
			dialog.ConfigureDialogWithDetails(string.Empty, string.Format(Localizer2.GetLocalizedString("964"), typeLabel, node.ID), message, TaskDialogButtons.None, 0);
			if (dialog.ShowDialog() == 0)
			{
				node.SyncPositionFromShape(shape);
				this.formMain.DetailsPanel.SetPendingRefresh(true);
			}
		}
		catch
		{
		}
	}

	private void AddLayerProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		// The layer's active fields are shown, and the same property object is also stored in
		// AppContext.customProperty_0.
		LayerFieldConfig.AddPropertiesTo(LayerUtils.GetActiveFields(shape.Layer), shape, customProperty);
		AppContext.customProperty_0 = customProperty;
	}

	public void ApplyXsectRules(CustomProperty customProperty, string shapeName)
	{
		// Sets which cross-section rows of the grid can be edited, based on the shape's index in
		// FormXsect.GetShapes(). A name that is not found changes nothing. Rows 18 to 20 follow
		// the record's own checks. Indices 5, 6, 25 and 26 lock rows 17 to 21, and index 0 with a
		// SwmmVersions number below 51006.0 locks row 19.
		int num = FormXsect.FindShapeIndex(shapeName);
		if (num < 0)
		{
			return;
		}
		ImportRecord record = FormXsect.GetShapes()[num];
		bool row17Editable = true;
		bool row18Editable;
		bool row19Editable;
		bool row20Editable;
		bool row21Editable = true;
		row18Editable = record.HasSecondValue();
		row19Editable = record.NeedsReview();
		row20Editable = record.HasFourthValue();
		bool useChoiceEditor = false;
		bool useCurveEditor = false;
		bool usePatternEditor = false;
		if (num == 5 || num == 6 || num == 25 || num == 26)
		{
			row17Editable = false;
			row18Editable = false;
			row19Editable = false;
			row20Editable = false;
			row21Editable = false;
		}
		else if (num == 0 && SwmmVersions.GetNumber(this.formMain.gclass1_0.tswmm_0) < 51006.0)
		{
			row19Editable = false;
		}
		// Special editors: index 5 enables the choice editor on row 22, index 24 the curve editor
		// on row 23, and index 6 the pattern editor on row 26. Without a match, those rows become
		// read-only and lose their editor.
		if (num == 5)
		{
			useChoiceEditor = true;
		}
		else if (num == 24)
		{
			useCurveEditor = true;
		}
		else if (num == 6)
		{
			usePatternEditor = true;
		}
		// num is reused as the property counter, since the shape index is not needed after this
		// point. x ^ true equals !x, so each row is read-only exactly when its editable flag is
		// false.
		num = 0;
		while (num < customProperty.Properties.Count)
		{
			int rowCode = customProperty.Properties[num].GetRowIndex();
			if (rowCode == 17)
			{
				customProperty.Properties[num].ChangeReadOnly(row17Editable ^ true);
			}
			else if (rowCode == 18)
			{
				customProperty.Properties[num].ChangeReadOnly(row18Editable ^ true);
			}
			else if (rowCode == 19)
			{
				customProperty.Properties[num].ChangeReadOnly(row19Editable ^ true);
			}
			else if (rowCode == 20)
			{
				customProperty.Properties[num].ChangeReadOnly(row20Editable ^ true);
			}
			else if (rowCode == 21)
			{
				customProperty.Properties[num].ChangeReadOnly(row21Editable ^ true);
			}
			else if (rowCode == 22)
			{
				if (!useChoiceEditor)
				{
					customProperty.Properties[num].ChangeReadOnly(true);
					customProperty.Properties[num].editor = null;
				}
				else
				{
					customProperty.Properties[num].ChangeReadOnly(false);
					customProperty.Properties[num].editor = typeof(ChoiceEditorType);
				}
			}
			else if (rowCode == 26)
			{
				if (!usePatternEditor)
				{
					customProperty.Properties[num].ChangeReadOnly(true);
					customProperty.Properties[num].editor = null;
				}
				else
				{
					customProperty.Properties[num].ChangeReadOnly(false);
					customProperty.Properties[num].editor = typeof(PatternEditorType);
				}
			}
			else if (rowCode == 23)
			{
				if (useCurveEditor)
				{
					customProperty.Properties[num].ChangeReadOnly(false);
					customProperty.Properties[num].editor = typeof(CurveEditorType);
				}
				else
				{
					customProperty.Properties[num].ChangeReadOnly(true);
					customProperty.Properties[num].editor = null;
				}
			}
			num++;
		}
	}

	public void SetPropertyValue(CustomProperty customProperty, string namePrefix, string value)
	{
		// Sets only the first property whose caption starts with namePrefix. Later matches are
		// left alone, and nothing happens when none matches.
		int index = 0;
		while (index < customProperty.Properties.Count)
		{
			if (customProperty.Properties[index].GetCaption().StartsWith(namePrefix))
			{
				customProperty.Properties[index].SetCurrentValue(value);
				return;
			}
			index++;
		}
	}

	internal static string ResolveFieldName(string fieldName, string alternateName, int fieldIndex, int layerIndex, FieldCatalog.FieldDefinition[] definitions)
	{
		// Returns alternateName instead of fieldName for a fixed set of definition-array and
		// field-index pairs, chosen by the layer's kind: extended, enabled, index 0, or any other.
		// The arrays are compared by reference, so a pair matches only when the caller passes the
		// very instance its getter returned. Every other combination returns fieldName unchanged.
		if (AppContext.MainForm.IsLayerTypeExtended(layerIndex))
		{
			if (fieldIndex == 0 && definitions == SwmmReportImporter.GetNodeInflowColumns())
			{
				fieldName = alternateName;
			}
			else if (fieldIndex == 0 && definitions == SwmmReportImporter.GetNodeSurchargeColumns())
			{
				fieldName = alternateName;
			}
			else if (fieldIndex == 0 && definitions == SwmmReportImporter.GetNodeFloodingColumns())
			{
				fieldName = alternateName;
			}
			else if (fieldIndex == 0 && definitions == SwmmReportImporter.GetOutfallColumns())
			{
				fieldName = alternateName;
			}
			else if (fieldIndex == 0 && definitions == SwmmReportImporter.GetStorageColumns())
			{
				fieldName = alternateName;
			}
			else if (fieldIndex == 3 && definitions == SwmmReportImporter.GetPumpColumns())
			{
				fieldName = alternateName;
			}
			else if (fieldIndex == 2 && definitions == SwmmReportImporter.GetPumpColumns())
			{
				fieldName = alternateName;
			}
			else if (definitions == SpreadFields.GetDefinitions() && (fieldIndex == 7 || fieldIndex == 8))
			{
				fieldName = alternateName;
			}
		}
		else if (AppContext.MainForm.IsLayerTypeEnabled(layerIndex))
		{
			// In this branch the HydraulicFields check stands on its own, while the storage and
			// runoff checks form an if-else pair.
			if ((fieldIndex == 5 || fieldIndex == 6 || fieldIndex == 14) && definitions == HydraulicFields.GetDefinitions())
			{
				fieldName = alternateName;
			}
			if (layerIndex == 4 && fieldIndex == 7 && definitions == StorageReportFormat.GetFieldDefinitions())
			{
				fieldName = alternateName;
			}
			else if (layerIndex == 2 && (fieldIndex == 1 || fieldIndex == 2) && definitions == SwmmReportImporter.GetRunoffColumns())
			{
				fieldName = alternateName;
			}
		}
		else if (layerIndex == 0)
		{
			if (definitions == RunoffReportFormat.GetFieldDefinitions() && fieldIndex == 8)
			{
				fieldName = alternateName;
			}
			else if (definitions == GroundwaterFields.GetDefinitions() && fieldIndex == 3)
			{
				fieldName = alternateName;
			}
		}
		else if (definitions == RunoffOptions.TotalDefinitions() && fieldIndex == 4)
		{
			fieldName = alternateName;
		}
		return fieldName;
	}

	/// <summary>
	/// Works like BuildShortFieldKey but keeps up to eleven characters. For example, IB_ plus
	/// TotalSuspended gives IB_TotalSus here and IB_TotalSu from the short version.
	/// </summary>
	internal static string BuildFieldKey(string prefix, string name)
	{
		string key = prefix + name;
		key = ProjectLayerSync.SanitizeFieldName(key);
		if (key.Length > 11)
		{
			key = key.Substring(0, 11);
		}
		return key;
	}

	internal static string BuildShortFieldKey(string prefix, string name)
	{
		// The key is sanitized before it is cut, so the ten characters are counted after
		// replacement. The result is never longer than ten characters.
		string key = prefix + name;
		key = ProjectLayerSync.SanitizeFieldName(key);
		if (key.Length > 10)
		{
			key = key.Substring(0, 10);
		}
		return key;
	}

	/// <summary>
	/// Adds the short-key field to the first layer. For the initial-buildup prefix it also adds LD_ numeric
	/// fields to layer 2 and layers 5 and up, and TE_ text fields with a width of 255 to layers 1
	/// to 4. The view is refreshed only if some field was actually added.
	/// </summary>
	internal void EnsureLayerField(string prefix, string name)
	{
		// added becomes true only when EnsureField really creates a field, and undeleting a field
		// does not count.
		bool added = false;
		TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.GetFirstLayer();
		if (layer != null)
		{
			string fieldKey = ProjectLayerSync.BuildShortFieldKey(prefix, name);
			// An empty key adds nothing, and the method returns without refreshing.
			if (string.IsNullOrEmpty(fieldKey))
			{
				return;
			}
			try
			{
				if (ProjectLayerSync.EnsureField(layer, fieldKey, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5))
				{
					added = true;
				}
				// The prefix is compared exactly and case-sensitively here. UpdateFieldDefinition
				// and RemoveFieldFromLayer compare it trimmed and without regard to case.
				if (prefix == ProjectLayerSync.InitialBuildupPrefix)
				{
					fieldKey = ProjectLayerSync.PollutantLoadPrefix + fieldKey.Substring(ProjectLayerSync.InitialBuildupPrefix.Length);
					if (ProjectLayerSync.EnsureField(layer, fieldKey, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5))
					{
						added = true;
					}
					layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
					if (layer != null && ProjectLayerSync.EnsureField(layer, fieldKey, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5))
					{
						added = true;
					}
					for (int i = 5; i < AppConstants.ObjectTypeNames.Length; i++)
					{
						layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
						if (layer != null && ProjectLayerSync.EnsureField(layer, fieldKey, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5))
						{
							added = true;
						}
					}
					fieldKey = ProjectLayerSync.TreatmentPrefix + fieldKey.Substring(ProjectLayerSync.PollutantLoadPrefix.Length);
					for (int i = 1; i <= 4; i++)
					{
						layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
						if (layer != null && ProjectLayerSync.EnsureField(layer, fieldKey, TatukGIS.NDK.TGIS_FieldType.String, 255, 0))
						{
							added = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On error, the field named by the current fieldKey is undeleted in whichever
				// layer was being processed, and the refresh check still runs.
				Console.Write(ex.ToString());
				for (int j = 0; j < layer.Fields.Count; j++)
				{
					TatukGIS.NDK.TGIS_FieldInfo fieldInfo = layer.FieldInfo(j);
					if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldInfo.Name, fieldKey))
					{
						if (fieldInfo.Deleted)
						{
							fieldInfo.Deleted = false;
						}
						break;
					}
				}
			}
			if (added)
			{
				this.formMain.RefreshStableView();
			}
		}
	}

	internal bool ResolveLayerTarget(TatukGIS.NDK.TGIS_LayerVector layer, string objectId, out string layerName)
	{
		// Tells whether objectId is registered for the layer's kind. Extended and enabled kinds
		// search the candidate indexes from MapPanel and set layerName to the first layer that has
		// the ID. The kind-zero path checks only index 0 and keeps the layer's own name, and any
		// other kind returns false.
		bool result = false;
		layerName = layer.Name;
		int layerIndex = this.formMain.GetLayerNameIndex(layerName);
		if (this.formMain.IsLayerTypeExtended(layerIndex))
		{
			result = this.FindInExtendedLayers(objectId, ref layerName);
		}
		else if (this.formMain.IsLayerTypeEnabled(layerIndex))
		{
			result = this.FindInEnabledLayers(objectId, ref layerName);
		}
		else if (this.formMain.IsKindZeroIndex(layerIndex))
		{
			result = this.FindInSubcatchmentLayer(objectId);
		}
		return result;
	}

	private bool FindInExtendedLayers(string objectId, ref string layerName)
	{
		using (List<int>.Enumerator enumerator = this.formMain.MapPanel.method_141().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int layerIndex = enumerator.Current;
				if (this.formMain.shapeNameIndexes[layerIndex].Contains(objectId))
				{
					if (this.formMain.IsEpanetEngine())
					{
						// Layer names come from ObjectGroupNames on EPANET and from
						// ObjectTypeNames otherwise, both indexed by the candidate position.
						layerName = ModelConstants.ObjectGroupNames[layerIndex];
					}
					else
					{
						layerName = AppConstants.ObjectTypeNames[layerIndex];
					}
					return true;
				}
			}
		}
		return false;
	}

	private bool FindInEnabledLayers(string objectId, ref string layerName)
	{
		using (List<int>.Enumerator enumerator = this.formMain.MapPanel.method_138().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int layerIndex = enumerator.Current;
				if (this.formMain.shapeNameIndexes[layerIndex].Contains(objectId))
				{
					if (this.formMain.IsEpanetEngine())
					{
						layerName = ModelConstants.ObjectGroupNames[layerIndex];
					}
					else
					{
						layerName = AppConstants.ObjectTypeNames[layerIndex];
					}
					return true;
				}
			}
		}
		return false;
	}

	private bool FindInSubcatchmentLayer(string objectId)
	{
		return this.formMain.shapeNameIndexes[0].Contains(objectId);
	}

	internal void DeleteObject(string layerName, string objectId, bool deleteLinks)
	{
		// Removes an object from its name index, the result table and the project list. A layer
		// index outside ObjectTypeNames shows a message instead.
		int layerIndex = this.formMain.GetLayerNameIndex(layerName);
		if (layerIndex >= 0 && layerIndex < AppConstants.ObjectTypeNames.Length)
		{
			try
			{
				TBaseProject tbaseProject = this.formMain.GetActiveProject();
				long shapeUid = this.formMain.shapeNameIndexes[layerIndex].DeleteByName(objectId);
				// For enabled-kind layers with deleteLinks set, the connected links are deleted
				// first through DeleteNodeLinks. That method calls back here with deleteLinks
				// false, so recursion stops after one level.
				if (deleteLinks && this.formMain.IsLayerTypeEnabled(layerIndex))
				{
					this.DeleteNodeLinks(objectId);
				}
				if (this.formMain.IsLayerTypeExtended(layerIndex))
				{
					this.formMain.HydraulicPanel.RemoveFromPanels(objectId);
					TLink tlink = tbaseProject.FindAnyLink(objectId);
					if (tlink != null)
					{
						tlink.RemoveFromNodes(tbaseProject);
					}
				}
				// The table row is removed only when the name index returned a positive uid and
				// the table shows this layer.
				if (shapeUid > 0L && this.formMain.GIStable.IsLayerNamed(layerName))
				{
					this.formMain.GIStable.RemoveRowByUid(shapeUid);
				}
				if (this.formMain.IsEpanetEngine())
				{
					tbaseProject.Lists[layerIndex].Remove(objectId);
				}
				else
				{
					// The project list index is layerIndex on EPANET and 3 + layerIndex otherwise,
					// so layer 5 maps to list 8.
					tbaseProject.Lists[3 + layerIndex].Remove(objectId);
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
		else
		{
			FormMessage.ShowText(string.Format(Localizer2.GetLocalizedString("2679"), layerName));
		}
	}

	private void DeleteNodeLinks(string nodeId)
	{
		try
		{
			// The ProfileTracer is created on first use, and PrepareProject runs when the node has
			// no links, before the link list is read.
			if (this.formMain.gclass34_0 == null)
			{
				this.formMain.gclass34_0 = new ProfileTracer(this.formMain);
			}
			TBaseNode tbaseNode = null;
			tbaseNode = this.formMain.GetActiveProject().FindNodeInAnyList(nodeId);
			if (tbaseNode == null)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2633"), nodeId), MessageBoxIcon.Hand);
			}
			else
			{
				if (tbaseNode.Links.Count == 0)
				{
					this.formMain.gclass34_0.PrepareProject();
				}
				// The links are copied into a separate list first, so the deletion loop does not
				// walk tbaseNode.Links while DeleteObject detaches each link from its nodes.
				List<TLink> links = new List<TLink>();
				int index = 0;
				while (index < tbaseNode.Links.Count)
				{
					TLink item = tbaseNode.Links[index];
					links.Add(item);
					index++;
				}
				index = 0;
				while (index < links.Count)
				{
					TLink tlink = links[index];
					string linkLayerName = tlink.GetTypeName();
					this.DeleteObject(linkLayerName, tlink.ID, false);
					index++;
				}
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
		}
	}

	internal void DeleteShape(TatukGIS.NDK.TGIS_Shape shape)
	{
		// Deletion goes through whichever part owns the layer: model objects through DeleteObject
		// with links, runoff shapes through the runoff settings, and any other shape directly from
		// its layer. Afterwards, if the editor holds this same shape, its edit is ended too.
		if (shape == null)
		{
			return;
		}
		TatukGIS.NDK.TGIS_LayerVector layer = shape.Layer;
		string objectId;
		if (this.formMain.IsKnownLayerName(((TatukGIS.NDK.TGIS_Layer)layer).Name))
		{
			objectId = ShapeExtensions.GetName(shape);
			this.DeleteObject(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, objectId, true);
		}
		else if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(layer))
		{
			this.formMain.GetRunoffSettings().DeleteShape(shape);
		}
		else
		{
			layer.Delete(shape.Uid);
		}
		if (this.formMain.tgis_ViewerWnd_0.Editor.CurrentShape == shape)
		{
			this.formMain.tgis_ViewerWnd_0.Editor.DeleteShape();
			this.formMain.tgis_ViewerWnd_0.Editor.EndEdit();
		}
	}

	internal void CopyShapeGeometry(TatukGIS.NDK.TGIS_Shape source, ref TatukGIS.NDK.TGIS_Shape target, bool orientLinks)
	{
		// Replaces the target's geometry with the source's and converts points into the target's
		// coordinate system when the systems differ and conversion is possible. target is passed
		// by ref because it can be swapped for an editable or a new shape.
		bool convert = false;
		try
		{
			if (target == null)
			{
				return;
			}
			// When the target is a point on an InfiltrationLayer, the source is a polygon and
			// IsSwmmVersionAtLeast is true, a new polygon takes the target's fields, the point is
			// deleted, and the polygon is registered in name index 4. The target is then a
			// polygon, so the centroid branch below runs only when this swap did not happen.
			if (target.Layer is InfiltrationLayer && source.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon && target.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Point && this.formMain.IsSwmmVersionAtLeast())
			{
				TatukGIS.NDK.TGIS_LayerVector layer = target.Layer;
				TatukGIS.NDK.TGIS_Shape polygon = layer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Polygon);
				if (polygon != null)
				{
					polygon.CopyFields(target);
					layer.Delete(target.Uid);
					target = polygon;
					this.formMain.shapeNameIndexes[4].Register(polygon, ShapeExtensions.GetName(polygon));
				}
			}
			target = target.MakeEditable();
			target.Reset();
			// Both shapes stay locked at Projection while the points are copied, and both are
			// unlocked afterwards.
			source.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
			target.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
			if (target.Layer != null && ((TatukGIS.NDK.TGIS_Layer)target.Layer).CS != null && source.Layer != null)
			{
				convert = (!((TatukGIS.NDK.TGIS_Layer)target.Layer).CS.Equals(((TatukGIS.NDK.TGIS_Layer)source.Layer).CS) && ((TatukGIS.NDK.TGIS_Layer)source.Layer).CS.CanConvert(((TatukGIS.NDK.TGIS_Layer)target.Layer).CS));
			}
			if (target.Layer is InfiltrationLayer && source.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon && target.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Point)
			{
				TatukGIS.NDK.TGIS_Point centroid = source.Centroid();
				if (convert)
				{
					centroid = ((TatukGIS.NDK.TGIS_Layer)target.Layer).CS.FromCS(((TatukGIS.NDK.TGIS_Layer)source.Layer).CS, centroid);
				}
				target.AddPart();
				target.AddPoint(centroid);
			}
			else
			{
				// Parts are copied in order, part by part and point by point, converting each
				// point when needed.
				int numParts = source.GetNumParts();
				for (int i = 0; i < numParts; i++)
				{
					target.AddPart();
					int partSize = source.GetPartSize(i);
					for (int j = 0; j < partSize; j++)
					{
						TatukGIS.NDK.TGIS_Point point = source.GetPoint(i, j);
						if (convert)
						{
							point = ((TatukGIS.NDK.TGIS_Layer)target.Layer).CS.FromCS(((TatukGIS.NDK.TGIS_Layer)source.Layer).CS, point);
						}
						target.AddPoint(point);
					}
				}
			}
			target.Unlock();
			source.Unlock();
			// Targets on arc layers can be oriented to their inlet or outlet node after the copy.
			if (orientLinks && target.Layer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Arc)
			{
				this.OrientLinkShape(target);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal TatukGIS.NDK.TGIS_Shape FindSubcatchShape(string objectId)
	{
		try
		{
			// Only the SWMM engine is searched. An empty ID, the other engine or any error gives
			// null.
			if (!string.IsNullOrEmpty(objectId) && this.formMain.IsSwmmEngine())
			{
				return this.formMain.shapeNameIndexes[0].GetEditableShape(objectId);
			}
		}
		catch
		{
		}
		return null;
	}

	internal FieldCatalog.FieldDefinition FindTreatmentDefinition(string pollutantName)
	{
		// Returns the first treatment definition whose ModelObjectName matches, trimmed and
		// ignoring case, or null when none matches.
		int index = 0;
		while (index < this.TreatmentDefinitions.Length)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(pollutantName, this.TreatmentDefinitions[index].ModelObjectName))
			{
				return this.TreatmentDefinitions[index];
			}
			index++;
		}
		return null;
	}

	internal FieldCatalog.FieldDefinition FindInitialBuildupDefinition(string name)
	{
		// Searches only the IB_ block laid out by RebuildFieldDefinitions, which comes after the
		// base catalog and one entry per item of list 27. Example: 40 base entries, 3 land uses
		// and 2 pollutants means slots 43 and 44 are checked. This relies on both lists being
		// unchanged since the last rebuild.
		int index = FieldCatalog.GetSubcatchmentFields().Length + this.formMain.GetProject().Lists[27].Count;
		int end = index;
		end += this.formMain.GetProject().Lists[26].Count;
		while (index < end)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.FieldDefinitions[index].CaptionText))
			{
				return this.FieldDefinitions[index];
			}
			index++;
		}
		return null;
	}

	internal FieldCatalog.FieldDefinition FindLandUseDefinition(string name)
	{
		// Searches the LU_ block, from the base count to the base count plus list 27. The caption
		// must match exactly and case-sensitively, and ShortName must start with LU_.
		int index = FieldCatalog.GetSubcatchmentFields().Length;
		int end = index;
		end += this.formMain.GetProject().Lists[27].Count;
		while (index < end)
		{
			FieldCatalog.FieldDefinition result = this.FieldDefinitions[index];
			if (name == result.CaptionText && result.ShortName.StartsWith(ProjectLayerSync.LandUsePrefix))
			{
				return result;
			}
			index++;
		}
		return null;
	}

	internal TatukGIS.NDK.TGIS_Point GetShapeCentroid(string objectId)
	{
		// Returns the default point when no node shape is found. The centroid is computed under a
		// Projection lock.
		TatukGIS.NDK.TGIS_Point result = default(TatukGIS.NDK.TGIS_Point);
		TatukGIS.NDK.TGIS_Shape tgis_Shape = this.FindShapeInAnyLayer(objectId);
		if (tgis_Shape != null)
		{
			tgis_Shape.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
			result = tgis_Shape.Centroid();
			tgis_Shape.Unlock();
		}
		return result;
	}

	internal TatukGIS.NDK.TGIS_Shape FindShapeInLayer(int layerIndex, string objectId)
	{
		// layerIndex is not range-checked here, so a bad index, like any other error, gives null.
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				return this.formMain.shapeNameIndexes[layerIndex].GetEditableShape(objectId);
			}
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// Searches the node name indexes, 0 to 2 on EPANET and 1 to 4 otherwise, and returns the first
	/// hit.
	/// </summary>
	internal TatukGIS.NDK.TGIS_Shape FindShapeInAnyLayer(string objectId)
	{
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				int firstLayer;
				int lastLayer;
				if (this.formMain.IsEpanetEngine())
				{
					firstLayer = 0;
					lastLayer = 2;
				}
				else
				{
					firstLayer = 1;
					lastLayer = 4;
				}
				for (int i = firstLayer; i <= lastLayer; i++)
				{
					TatukGIS.NDK.TGIS_Shape tgis_Shape = (null != this.formMain.shapeNameIndexes) ? this.formMain.shapeNameIndexes[i].GetEditableShape(objectId) : null;
					if (tgis_Shape != null)
					{
						return tgis_Shape;
					}
				}
			}
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// Works like FindShapeInLayer, but an index outside shapeNameIndexes returns null at once.
	/// </summary>
	internal TatukGIS.NDK.TGIS_Shape FindShapeByIndex(int layerIndex, string objectId)
	{
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				if (layerIndex >= 0 && layerIndex < this.formMain.shapeNameIndexes.Length)
				{
					return this.formMain.shapeNameIndexes[layerIndex].GetEditableShape(objectId);
				}
				return null;
			}
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// Searches the link name indexes, 3 to 5 on EPANET and 5 to 9 otherwise, and returns the first
	/// hit.
	/// </summary>
	internal TatukGIS.NDK.TGIS_Shape FindShapeInLinkLayers(string objectId)
	{
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				int firstLayer;
				int lastLayer;
				if (this.formMain.IsEpanetEngine())
				{
					firstLayer = 3;
					lastLayer = 5;
				}
				else
				{
					firstLayer = 5;
					lastLayer = 9;
				}
				for (int i = firstLayer; i <= lastLayer; i++)
				{
					TatukGIS.NDK.TGIS_Shape tgis_Shape = this.formMain.shapeNameIndexes[i].GetEditableShape(objectId);
					if (tgis_Shape != null)
					{
						return tgis_Shape;
					}
				}
			}
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// Looks only at the first link name index: 3 on EPANET and 5 otherwise.
	/// </summary>
	internal TatukGIS.NDK.TGIS_Shape FindShapeInLayerByMode(string objectId)
	{
		TatukGIS.NDK.TGIS_Shape result = null;
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				if (this.formMain.IsEpanetEngine())
				{
					result = this.formMain.shapeNameIndexes[3].GetEditableShape(objectId);
				}
				else
				{
					result = this.formMain.shapeNameIndexes[5].GetEditableShape(objectId);
				}
			}
		}
		catch
		{
		}
		return result;
	}

	public void AssignShapeToObject(int objectType, TatukGIS.NDK.TGIS_Shape shape)
	{
		// Reads a shape's values into its existing object. EPANET goes to ApplyNodeValues with the
		// same type. Otherwise SWMM types 3 to 12 each read with their own catalog, and
		// subcatchments go through gclass27_0.SyncSubcatchmentFields. Objects that are not found
		// and other types are left unchanged.
		if (shape == null)
		{
			return;
		}
		if (this.formMain.IsEpanetEngine())
		{
			this.ApplyNodeValues(shape, objectType);
			return;
		}
		TProject tproject = this.formMain.GetProject();
		string tid = ShapeExtensions.GetName(shape);
		switch (objectType)
		{
		case 3:
		{
			TSubcatch tsubcatch = tproject.FindSubcatch(tid);
			if (tsubcatch != null)
			{
				this.formMain.gclass27_0.SyncSubcatchmentFields(shape, tsubcatch);
				return;
			}
			break;
		}
		case 4:
		{
			TNode tnode = tproject.FindNodeInList(4, tid);
			if (tnode != null)
			{
				tnode.LoadFromShape(shape, FieldCatalog.GetJunctionFields());
				return;
			}
			break;
		}
		case 5:
		{
			TNode tnode = tproject.FindNodeInList(5, tid);
			if (tnode != null)
			{
				tnode.LoadFromShape(shape, FieldCatalog.OutfallFields());
				return;
			}
			break;
		}
		case 6:
		{
			TNode tnode = tproject.FindNodeInList(6, tid);
			if (tnode != null)
			{
				tnode.LoadFromShape(shape, FieldCatalog.GetDividerFields());
				return;
			}
			break;
		}
		case 7:
		{
			TNode tnode = tproject.FindNodeInList(7, tid);
			if (tnode != null)
			{
				tnode.LoadFromShape(shape, FieldCatalog.GetStorageUnitFields());
				return;
			}
			break;
		}
		case 8:
		{
			TLink tlink = tproject.FindLink(8, tid);
			if (tlink != null)
			{
				tlink.LoadFromShapeWithFields(shape, FieldCatalog.ConduitFields());
				return;
			}
			break;
		}
		case 9:
		{
			TLink tlink = tproject.FindLink(9, tid);
			if (tlink != null)
			{
				tlink.LoadFromShapeWithFields(shape, FieldCatalog.PumpFields());
				return;
			}
			break;
		}
		case 10:
		{
			TLink tlink = tproject.FindLink(10, tid);
			if (tlink != null)
			{
				tlink.LoadFromShapeWithFields(shape, FieldCatalog.OrificeFields());
				return;
			}
			break;
		}
		case 11:
		{
			TLink tlink = tproject.FindLink(11, tid);
			if (tlink != null)
			{
				tlink.LoadFromShapeWithFields(shape, FieldCatalog.WeirFields());
				return;
			}
			break;
		}
		case 12:
		{
			TLink tlink = tproject.FindLink(12, tid);
			if (tlink != null)
			{
				tlink.LoadFromShapeWithFields(shape, FieldCatalog.OutletFields());
			}
			break;
		}
		}
	}

	/// <summary>
	/// The name is trimmed before the lookup, and a null shape makes Trim throw. A node or link
	/// that isn't found is left alone.
	/// </summary>
	internal bool ApplyNodeValues(TatukGIS.NDK.TGIS_Shape shape, int objectType)
	{
		bool applied = false;
		TBaseProject tbaseProject = this.formMain.GetActiveProject();
		string tid = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		tid = tid.Trim();
		// EPANET types 0 to 2 are nodes read by ApplyEpanetNodeFields, and 3 to 5 are links read
		// by LoadFromShapeWithFields. applied is true only when the object is found and its load
		// reports success, and any other type gives false.
		switch (objectType)
		{
		case 0:
		{
			TBaseNode tbaseNode = tbaseProject.LookupNode(0, tid);
			applied = this.ApplyEpanetNodeFields(shape, tbaseNode, ModelConstants.JunctionColumnList());
			break;
		}
		case 1:
		{
			TBaseNode tbaseNode = tbaseProject.LookupNode(1, tid);
			applied = this.ApplyEpanetNodeFields(shape, tbaseNode, ModelConstants.ReservoirColumnList());
			break;
		}
		case 2:
		{
			TBaseNode tbaseNode = tbaseProject.LookupNode(2, tid);
			applied = this.ApplyEpanetNodeFields(shape, tbaseNode, ModelConstants.TankColumnList());
			break;
		}
		case 3:
		{
			TLink tlink = tbaseProject.FindLink(3, tid);
			applied = tlink != null && tlink.LoadFromShapeWithFields(shape, ModelConstants.PipeColumnList());
			break;
		}
		case 4:
		{
			TLink tlink = tbaseProject.FindLink(4, tid);
			applied = tlink != null && tlink.LoadFromShapeWithFields(shape, ModelConstants.PumpColumnList());
			break;
		}
		case 5:
		{
			TLink tlink = tbaseProject.FindLink(5, tid);
			applied = tlink != null && tlink.LoadFromShapeWithFields(shape, ModelConstants.ValveColumnList());
			break;
		}
		}
		return applied;
	}

	public void OffsetShapeGeometry(TatukGIS.NDK.TGIS_Shape shape, double offsetX, double offsetY)
	{
		// Moves every vertex by (offsetX, offsetY). For example, offset (2, −1) moves (10, 5) to
		// (12, 4). The points are collected per part first because Reset clears the shape, and
		// they are then added back part by part.
		if (shape == null)
		{
			return;
		}
		shape = shape.MakeEditable();
		shape.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
		int numParts = shape.GetNumParts();
		if (numParts <= 0)
		{
			return;
		}
		List<TatukGIS.NDK.TGIS_Point>[] partPoints = new List<TatukGIS.NDK.TGIS_Point>[numParts];
		// numParts is reused as the part counter and later as the point counter in the rebuild
		// loop.
		numParts = 0;
		while (numParts < partPoints.Length)
		{
			partPoints[numParts] = new List<TatukGIS.NDK.TGIS_Point>();
			int partSize = shape.GetPartSize(numParts);
			for (int i = 0; i < partSize; i++)
			{
				TatukGIS.NDK.TGIS_Point item = shape.GetPoint(numParts, i);
				item.X += offsetX;
				item.Y += offsetY;
				partPoints[numParts].Add(item);
			}
			numParts++;
		}
		shape.Reset();
		for (int i = 0; i < partPoints.Length; i++)
		{
			shape.AddPart();
			int count = partPoints[i].Count;
			for (numParts = 0; numParts < count; numParts++)
			{
				shape.AddPoint(partPoints[i][numParts]);
			}
		}
		shape.Unlock();
		// Shapes on the mesh builder's points layer also get their attributes updated after the
		// move.
		if (this.formMain.GetMeshBuilder().IsEnabled && ((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name == this.formMain.GetMeshBuilder().PointsLayerName)
		{
			this.formMain.GetMeshBuilder().UpdateShapeAttributes(shape);
		}
	}

	public bool SyncSubcatchmentFields(TatukGIS.NDK.TGIS_Shape shape, TSubcatch subcatch)
	{
		// Copies the shape's field values into the subcatchment. It returns false when either
		// argument is null or any step throws, and steps already done stay applied.
		if (shape != null && subcatch != null)
		{
			try
			{
				subcatch.ID = ShapeExtensions.GetName(shape);
				// Definitions 3 to 22 are read by layer field name. Entry 3 becomes the notes and
				// is committed on every call, and entries 4 to 22 go into Data at the same index.
				// Empty values at 5 and 6 become "*".
				for (int i = 3; i <= 22; i++)
				{
					string value = AppHelpers.GetShapeFieldString(shape, this.FieldDefinitions[i].GetLayerFieldName());
					if (string.IsNullOrEmpty(value) && (i == 5 || i == 6))
					{
						value = "*";
					}
					if (i == 3)
					{
						if (subcatch.GeneralNotes != value)
						{
							subcatch.GeneralNotes = value;
						}
						subcatch.CommitNotes();
					}
					else
					{
						subcatch.Data[i] = value;
					}
				}
				subcatch.LinkToOutfall(this.formMain.GetProject());
				// The LID count field is named by base catalog entry 23 and is written only when
				// its text differs, so an unchanged shape is not touched.
				string name = FieldCatalog.GetSubcatchmentFields()[23].GetLayerFieldName();
				string lidCountText;
				if (subcatch.LIDs != null && subcatch.LIDs.Count > 0)
				{
					int lidCount = subcatch.LIDs.Count;
					lidCountText = lidCount.ToString();
				}
				else
				{
					lidCountText = "0";
				}
				if (AppHelpers.GetShapeFieldString(shape, name) != lidCountText)
				{
					shape.SetField(name, lidCountText);
				}
				// Infiltration, groundwater, seasonal patterns, land uses and loadings are read
				// after Data has been filled.
				subcatch.LoadInfiltration(shape);
				subcatch.LoadGroundWater(shape);
				SeasonalPatterns.ReadFromShape(shape, subcatch);
				subcatch.LoadLandUses(shape);
				subcatch.LoadLoadings(shape);
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
				return false;
			}
			return true;
		}
		return false;
	}

	internal static string NormalizeFieldValue(string value, int fieldIndex, double version)
	{
		// Adjusts missing-value markers for fieldIndex 9 and up, and lower indexes are returned as
		// they are. At version 51006.0 or above, an empty value or −99 becomes "*". Below that
		// version, "*" and −99 become empty. Example: −99 at 51005.0 gives an empty string.
		if (fieldIndex >= 9)
		{
			if (string.IsNullOrEmpty(value))
			{
				if (version >= 51006.0)
				{
					value = "*";
				}
			}
			else if (value == "*")
			{
				if (version < 51006.0)
				{
					value = string.Empty;
				}
			}
			else if (AppHelpers.ParseDoubleOrZero(value) == -99.0)
			{
				if (version >= 51006.0)
				{
					value = "*";
				}
				else
				{
					value = string.Empty;
				}
			}
		}
		return value;
	}

	public void ClearLidFields(TatukGIS.NDK.TGIS_Shape shape, bool refresh)
	{
		// Clears the LID-related entries of FieldDefinitions: 35 and 36 become empty, 37 to 43
		// become 0, and 44 to 47 become −99, and the two equation fields are emptied. The refresh
		// is optional, while auto expressions are always applied, after the refresh.
		shape = shape.MakeEditable();
		for (int i = 35; i < 44; i++)
		{
			string text = this.FieldDefinitions[i].GetLayerFieldName();
			if (i <= 36)
			{
				this.formMain.SetShapeAttribute(shape, text, "", false, null, false);
			}
			else
			{
				this.formMain.SetShapeAttribute(shape, text, 0, false, null, false);
			}
		}
		for (int i = 44; i < 48; i++)
		{
			string text = this.FieldDefinitions[i].GetLayerFieldName();
			this.formMain.SetShapeAttribute(shape, text, -99, false, null, false);
		}
		this.formMain.SetShapeAttribute(shape, "LFEquation", string.Empty, false, null, false);
		this.formMain.SetShapeAttribute(shape, "DFEquation", string.Empty, false, null, false);
		if (refresh)
		{
			this.formMain.RefreshStableView();
		}
		ShapeExtensions.ApplyAutoExpressions(shape);
	}

	internal void ClearInletUsageFields(TatukGIS.NDK.TGIS_Shape shape, bool refresh)
	{
		shape = shape.MakeEditable();
		// Each inlet property field is reset by type, with text fields emptied and all others set
		// to 0.
		for (int i = 0; i < FormInletUsage.GetInletProperties().Length; i++)
		{
			string fieldName = FormInletUsage.GetInletProperties()[i].GetLayerFieldName();
			if (FormInletUsage.GetInletProperties()[i].LayerFieldType == TatukGIS.NDK.TGIS_FieldType.String)
			{
				this.formMain.SetShapeAttribute(shape, fieldName, "", false, null, false);
			}
			else
			{
				this.formMain.SetShapeAttribute(shape, fieldName, 0, false, null, false);
			}
		}
		if (refresh)
		{
			this.formMain.RefreshStableView();
		}
		ShapeExtensions.ApplyAutoExpressions(shape);
	}

	internal void UpdateSubcatchmentShapes()
	{
		// Re-reads infiltration values from every shape in subcatchment name index 0 into the
		// matching subcatchment. The progress total is the index count, but only shapes with a
		// matching subcatchment advance it. Errors are shown in a dialog.
		try
		{
			if (this.formMain.GetProject() == null)
			{
				return;
			}
			TatukGIS.NDK.TGIS_LayerVector subcatchLayer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
			if (subcatchLayer == null)
			{
				return;
			}
			ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("2638"), this.formMain.shapeNameIndexes[0].Count(), false);
			foreach (NamedShapeRef shapeRef in this.formMain.shapeNameIndexes[0].EnsureEntries().Values)
			{
				TatukGIS.NDK.TGIS_Shape subcatchShape = subcatchLayer.GetShape(shapeRef.Uid);
				if (subcatchShape != null)
				{
					subcatchShape = subcatchShape.MakeEditable();
					TSubcatch tsubcatch = this.formMain.GetProject().FindSubcatch(shapeRef.Name);
					if (tsubcatch != null)
					{
						tsubcatch.LoadInfiltration(subcatchShape);
						progress.Increment(0);
					}
				}
			}
			progress.Finish();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal void UpdateEpanetNodeShape(TatukGIS.NDK.TGIS_LayerVector layer, PCSWMM.EPANET.TNode2 node)
	{
		// Creates the shape for an EPANET node, applies the layer properties and writes the node's
		// fields. It registers the shape at ObjType, because EPANET types are name-index
		// positions. Nothing happens when CreateShape returns null.
		TatukGIS.NDK.TGIS_Shape shape = node.CreateShape(layer);
		if (shape == null)
		{
			return;
		}
		this.ApplyShapeProperties(shape, null);
		node.WriteShapeFields(shape, null);
		int objType = node.ObjType;
		this.formMain.shapeNameIndexes[objType].Register(shape, node.ID);
	}

	private bool ApplyEpanetNodeFields(TatukGIS.NDK.TGIS_Shape shape, TBaseNode node, FieldCatalog.FieldDefinition[] definitions)
	{
		try
		{
			if (shape != null && node != null)
			{
				// The ID comes from the shape name. Definitions from index 3 upward copy into Data
				// at the same index, and empty field names are skipped.
				node.ID = ShapeExtensions.GetName(shape);
				for (int i = 3; i < definitions.Length; i++)
				{
					string fieldName = definitions[i].GetLayerFieldName();
					if (fieldName != "")
					{
						string value = AppHelpers.GetShapeFieldString(shape, fieldName);
						node.Data[i] = value;
					}
				}
				PCSWMM.EPANET.TJunc junc = node as PCSWMM.EPANET.TJunc;
				if (junc != null)
				{
					// For a junction, the first demand mirrors Data[6] and Data[7], and
					// EnsureDemandCount runs when there are no demands.
					if (junc.Demands != null && junc.Demands.Count > 0)
					{
						junc.Demands[0].Demand = junc.Data[6];
						junc.Demands[0].Pattern = junc.Data[7];
					}
					else
					{
						junc.EnsureDemandCount();
					}
				}
				return true;
			}
			return false;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return false;
		}
	}

	internal void UpdateNodeShape(TatukGIS.NDK.TGIS_LayerVector layer, TNode node, List<TField> fields)
	{
		// Creates and fills the shape for a SWMM node, and nothing happens when CreateShape
		// returns null.
		TatukGIS.NDK.TGIS_Shape shape = node.CreateShape(layer);
		if (shape == null)
		{
			return;
		}
		this.ApplyShapeProperties(shape, fields);
		// Inflow defaults are written before the node's fields, so the node's own values overwrite
		// them. The shape is registered at ObjType − 3.
		this.ResetNodeFields(shape);
		node.WriteShapeFields(shape, fields);
		int index = node.ObjType - 3;
		this.formMain.shapeNameIndexes[index].Register(shape, node.ID);
	}

	private void ResetNodeFields(TatukGIS.NDK.TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		shape = shape.MakeEditable();
		for (int i = 0; i < FieldCatalog.GetNodeInflowFields().Length; i++)
		{
			string fieldName = FieldCatalog.GetNodeInflowFields()[i].GetLayerFieldName();
			string value = FieldCatalog.InflowDefaults[i];
			if (fieldName != "")
			{
				this.formMain.SetShapeAttribute(shape, fieldName, value, false, null, false);
			}
		}
	}

	internal void RefreshNodeValues()
	{
		// Project lists 4 to 7 hold the nodes by ID, and list i matches layer index i − 3 (1 to
		// 4). Each shape that is found gets its inflow fields rewritten, and missing shapes are
		// skipped.
		for (int i = 4; i <= 7; i++)
		{
			int layerIndex = i - 3;
			foreach (KeyValuePair<string, TObject> keyValuePair in this.formMain.GetProject().Lists[i])
			{
				string key = keyValuePair.Key;
				TatukGIS.NDK.TGIS_Shape shape = this.formMain.FindShape(layerIndex, key);
				if (shape != null)
				{
					((TNode)keyValuePair.Value).WriteInflowFields(shape, null);
				}
			}
		}
	}

	/// <summary>
	/// All prefix constants are three characters long. Code that swaps IB_ for LD_ or LD_ for TE_
	/// with Substring(prefix.Length) relies on them having the same length.
	/// </summary>
	internal const string LandUsePrefix = "LU_";

	internal const string InitialBuildupPrefix = "IB_";

	internal const string PollutantLoadPrefix = "LD_";

	internal const string ErrorPrefix = "ER_";

	internal const string TreatmentPrefix = "TE_";

	private static string titleEditorCaption;

	private static string tooManyFieldsMessage;

	private static string loadNameFormat;

	private static string loadLabelFormat;

	private static string flagSettingKey;

	private static string profileSettingKey;

	private static string flowUnits;

	private static string volumeUnits;

	private static string depthUnits;

	internal static string DefaultProjectTitle;

	private FormMain formMain;

	/// <summary>
	/// Filled in three blocks in this order: the base subcatchment catalog, one LU_ entry per item
	/// of list 27, then one IB_ entry per item of list 26. Slots past the field limit stay null.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] FieldDefinitions;

	/// <summary>
	/// Holds one state per entry at the same position as FieldDefinitions, and the two arrays
	/// always change length together.
	/// </summary>
	internal string[] FieldStates;

	/// <summary>
	/// This and the next four arrays are indexed by pollutant in list 26 order and stay the same
	/// length. All of them are null when list 26 is empty.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] PollutantLoadDefinitions;

	internal string[] PollutantLoadNames;

	internal string[] PollutantLoadLabels;

	internal string[,] PollutantLoadUnits;

	internal FieldCatalog.FieldDefinition[] TreatmentDefinitions;

	internal string[] PendingFieldNames;

	internal string[] PendingFieldLabels;

	/// <summary>
	/// Carries the owner, the callback and the rule count taken when the form opened. On close, if
	/// a project is still active, it reports the old and new counts and then brings the main form
	/// forward.
	/// </summary>
	private sealed class ControlFormClosedHandler
	{
		internal void OnControlFormClosed(object sender, FormClosedEventArgs e)
		{
			if (this.Owner.formMain.GetActiveProject() != null)
			{
				int newRuleCount = this.Owner.formMain.GetActiveProject().ControlRules.Count;
				this.RulesChanged(this.RuleCount, newRuleCount);
				this.Owner.formMain.Activate();
			}
		}

		public ProjectLayerSync Owner;

		public Action<int, int> RulesChanged;

		public int RuleCount;
	}
}
