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
	static ProjectLayerSync()
	{
		ProjectLayerSync.LoadTexts();
	}

	public static void LoadTexts()
	{
		ProjectLayerSync.titleEditorCaption = Localizer2.GetLocalizedString("2659");
		ProjectLayerSync.tooManyFieldsMessage = Localizer2.GetLocalizedString("2660");
		ProjectLayerSync.lidFieldNameFormat = Localizer2.GetLocalizedString("2661");
		ProjectLayerSync.lidFieldLabelFormat = Localizer2.GetLocalizedString("2662");
		ProjectLayerSync.flagSettingKey = Localizer2.GetLocalizedString("2669");
		ProjectLayerSync.profileSettingKey = Localizer2.GetLocalizedString("2670");
		ProjectLayerSync.flowUnits = Localizer2.GetLocalizedString("2671");
		ProjectLayerSync.volumeUnits = Localizer2.GetLocalizedString("2672");
		ProjectLayerSync.depthUnits = Localizer2.GetLocalizedString("2673");
		ProjectLayerSync.DefaultProjectTitle = Localizer2.GetLocalizedString("2676");
	}

	public ProjectLayerSync(FormMain mainForm)
	{
		this.formMain = mainForm;
	}

	/// <summary>
	/// Removes the catalog field for objectName from the first layer and from the definition
	/// arrays. For the inlet prefix it also removes the matching LD_ field from the object-type
	/// layer at index 2 and from layers 5 and up, and the TE_ field from layers 1 to 4. It returns
	/// true only when the inlet branch finishes.
	/// </summary>
	internal bool RemoveFieldFromLayer(string prefix, string objectName)
	{
		TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector = this.formMain.GetFirstLayer();
		// With no first layer there is nothing to delete from, so the definitions stay unchanged.
		if (tgis_LayerVector == null)
		{
			return false;
		}
		int num = 0;
		while (num < this.FieldDefinitions.Length)
		{
			if (this.FieldDefinitions[num] != null && AppHelpers.EqualsIgnoreCaseTrimmed(this.FieldDefinitions[num].CaptionText, objectName))
			{
				break;
			}
			num++;
		}
		// objectName is not in the catalog, so no field or definition is touched.
		if (num >= this.FieldDefinitions.Length)
		{
			return false;
		}
		string name = this.FieldDefinitions[num].GetLayerFieldName();
		// A failed DeleteField is ignored, so the definition is still removed even if the layer
		// field stays.
		try
		{
			tgis_LayerVector.DeleteField(name);
		}
		catch
		{
		}
		this.RemoveFieldDefinitionAt(num);
		// LidDrainDefinitions is null when the project has no entries in list 26. The inlet
		// cleanup is skipped in that case and the method returns false, even though the catalog
		// entry was already removed.
		if (this.LidDrainDefinitions != null && AppHelpers.EqualsIgnoreCaseTrimmed(prefix, ProjectLayerSync.InletPrefix))
		{
			num = 0;
			while (num < this.LidDrainDefinitions.Length)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(this.LidDrainDefinitions[num].ModelObjectName, objectName))
				{
					break;
				}
				num++;
			}
			// No drain definition matches the name. The catalog entry is already gone at this
			// point, but the LD_ and TE_ fields are left in place.
			if (num >= this.LidDrainDefinitions.Length)
			{
				return false;
			}
			name = this.LidDrainDefinitions[num].GetLayerFieldName();
			try
			{
				tgis_LayerVector.DeleteField(name);
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
			try
			{
				TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector2 = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
				if (tgis_LayerVector2 != null)
				{
					tgis_LayerVector2.DeleteField(name);
				}
				for (int i = 5; i < AppConstants.ObjectTypeNames.Length; i++)
				{
					tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
					if (tgis_LayerVector != null)
					{
						tgis_LayerVector.DeleteField(name);
					}
				}
				// Every prefix is three characters long, so Substring of the prefix length swaps
				// one prefix for another and keeps the rest. Example: "LD_Biorete" becomes
				// "TE_Biorete".
				string name2 = ProjectLayerSync.TerminalPrefix + name.Substring(ProjectLayerSync.LidDrainPrefix.Length);
				for (int i = 1; i <= 4; i++)
				{
					tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
					if (tgis_LayerVector != null)
					{
						tgis_LayerVector.DeleteField(name2);
					}
				}
			}
			catch (Exception ex2)
			{
				Console.Write(ex2.Message);
			}
			this.RemoveLidDefinitionAt(num);
			this.formMain.RefreshStableView();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Rebuilds FieldDefinitions and FieldStates one element shorter and keeps their indices
	/// aligned. Only indices from 1 to Length-1 are removed; any other index leaves both arrays
	/// unchanged.
	/// </summary>
	private void RemoveFieldDefinitionAt(int index)
	{
		try
		{
			if (index > 0 && index < this.FieldDefinitions.Length)
			{
				int num = this.FieldDefinitions.Length - 1;
				FieldCatalog.FieldDefinition[] array = new FieldCatalog.FieldDefinition[num];
				string[] array2 = new string[num];
				for (int i = 0; i < index; i++)
				{
					array[i] = this.FieldDefinitions[i];
					array2[i] = this.FieldStates[i];
				}
				for (int i = index; i < num; i++)
				{
					array[i] = this.FieldDefinitions[i + 1];
					array2[i] = this.FieldStates[i + 1];
				}
				this.FieldDefinitions = array;
				this.FieldStates = array2;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Shrinks the four LID arrays together so that entry i still refers to the same LID in each of
	/// them. The index range is the same as in RemoveFieldDefinitionAt.
	/// </summary>
	private void RemoveLidDefinitionAt(int index)
	{
		try
		{
			if (index > 0 && index < this.LidDrainDefinitions.Length)
			{
				int num = this.LidDrainDefinitions.Length - 1;
				FieldCatalog.FieldDefinition[] array = new FieldCatalog.FieldDefinition[num];
				string[] array2 = new string[num];
				string[] array3 = new string[num];
				string[,] array4 = new string[num, 2];
				for (int i = 0; i < index; i++)
				{
					array[i] = this.LidDrainDefinitions[i];
					array2[i] = this.LidFieldNames[i];
					array3[i] = this.LidFieldLabels[i];
					array4[i, 0] = this.LidFieldDefaults[i, 0];
					array4[i, 1] = this.LidFieldDefaults[i, 1];
				}
				for (int i = index; i < num; i++)
				{
					array[i] = this.LidDrainDefinitions[i + 1];
					array2[i] = this.LidFieldNames[i + 1];
					array3[i] = this.LidFieldLabels[i + 1];
					array4[i, 0] = this.LidFieldDefaults[i + 1, 0];
					array4[i, 1] = this.LidFieldDefaults[i + 1, 1];
				}
				this.LidDrainDefinitions = array;
				this.LidFieldNames = array2;
				this.LidFieldLabels = array3;
				this.LidFieldDefaults = array4;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Renames the custom field for oldName to newName on every layer that carries it, then updates
	/// the definitions. The lookup matches on both the display name and the key prefix, so an LU_
	/// entry and an IB_ entry with the same name stay separate. If no definition exists yet, the
	/// field is created under the new name instead.
	/// </summary>
	internal void UpdateFieldDefinition(string prefix, string oldName, string newName)
	{
		// The original name is kept here because the definitions are looked up again after they
		// have been renamed.
		string text = oldName;
		TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector = this.formMain.GetFirstLayer();
		if (tgis_LayerVector == null)
		{
			return;
		}
		int num = 0;
		while (num < this.FieldDefinitions.Length)
		{
			if (this.FieldDefinitions[num] != null && AppHelpers.EqualsIgnoreCaseTrimmed(this.FieldDefinitions[num].CaptionText, oldName) && this.FieldDefinitions[num].ShortName.StartsWith(prefix))
			{
				break;
			}
			num++;
		}
		if (num >= this.FieldDefinitions.Length)
		{
			this.EnsureLayerField(prefix, newName);
			return;
		}
		string fieldName = this.FieldDefinitions[num].GetLayerFieldName();
		num = tgis_LayerVector.FindFieldInternal(fieldName);
		// When the old field is not on the layer, the new field is created with a width of 20 and
		// 5 decimals.
		int num2 = 20;
		int num3 = 5;
		if (num >= 0 && num < tgis_LayerVector.Fields.Count)
		{
			num2 = tgis_LayerVector.FieldInfo(num).Width;
			num3 = tgis_LayerVector.FieldInfo(num).Decimal;
		}
		string text2 = prefix + newName;
		text2 = ProjectLayerSync.SanitizeFieldName(text2);
		string text3 = ProjectLayerSync.BuildShortFieldKey(prefix, newName);
		// The short key has not changed, for example when only characters after the tenth one
		// differ. The layer is left alone, and the definitions are not updated either.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(text3, fieldName))
		{
			return;
		}
		ProjectLayerSync.RenameOrAddField(tgis_LayerVector, fieldName, text3, num2, num3);
		try
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(prefix, ProjectLayerSync.InletPrefix))
			{
				// The LD_ field is renamed in step with the IB_ field, using the same
				// three-character prefix swap.
				fieldName = ProjectLayerSync.LidDrainPrefix + fieldName.Substring(ProjectLayerSync.InletPrefix.Length);
				string text4 = ProjectLayerSync.LidDrainPrefix + text3.Substring(ProjectLayerSync.InletPrefix.Length);
				ProjectLayerSync.RenameOrAddField(tgis_LayerVector, fieldName, text4, num2, num3);
				TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector2 = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
				if (tgis_LayerVector2 != null)
				{
					ProjectLayerSync.RenameOrAddField(tgis_LayerVector2, fieldName, text4, num2, num3);
				}
				for (num = 5; num < AppConstants.ObjectTypeNames.Length; num++)
				{
					tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[num]);
					if (tgis_LayerVector != null)
					{
						ProjectLayerSync.RenameOrAddField(tgis_LayerVector, fieldName, text4, num2, num3);
					}
				}
				FieldCatalog.FieldDefinition definition;
				int i = 0;
				while (i < this.LidDrainDefinitions.Length)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(text, this.LidDrainDefinitions[i].ModelObjectName))
					{
						break;
					}
					i++;
				}
				if (i < this.LidDrainDefinitions.Length)
				{
					definition = this.LidDrainDefinitions[i];
					definition.ModelObjectName = newName;
					definition.CaptionText = Localizer2.GetLocalizedString("4735") + AppConstants.WordSpacing() + newName;
					// Any sanitized name longer than 3 characters has something after the prefix.
					// A name that is only the prefix gets an empty long field name.
					if (text2 != null && text2.Length > 3)
					{
						definition.LongFieldName = ProjectLayerSync.LidDrainPrefix + text2.Substring(ProjectLayerSync.InletPrefix.Length);
					}
					else
					{
						definition.LongFieldName = string.Empty;
					}
					definition.ShortName = text4;
					this.LidFieldNames[i] = string.Format(ProjectLayerSync.lidFieldNameFormat, newName);
					this.LidFieldLabels[i] = string.Format(ProjectLayerSync.lidFieldLabelFormat, newName);
				}
				string terminalField = ProjectLayerSync.TerminalPrefix + fieldName.Substring(ProjectLayerSync.LidDrainPrefix.Length);
				string name = ProjectLayerSync.TerminalPrefix + text4.Substring(ProjectLayerSync.LidDrainPrefix.Length);
				// The TE_ fields on layers 1 to 4 are text fields with a width of 255 and 0
				// decimals, unlike the numeric LD_ fields.
				for (num = 1; num <= 4; num++)
				{
					tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[num]);
					if (tgis_LayerVector != null)
					{
						ProjectLayerSync.RenameOrAddField(tgis_LayerVector, terminalField, name, 255, 0);
					}
				}
				num = 0;
				while (num < this.LidButtonDefinitions.Length)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(text, this.LidButtonDefinitions[num].ModelObjectName))
					{
						break;
					}
					num++;
				}
				if (num < this.LidButtonDefinitions.Length)
				{
					definition = this.LidButtonDefinitions[num];
					definition.ModelObjectName = newName;
					definition.CaptionText = newName + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("347");
					if (text2 != null && text2.Length > 3)
					{
						definition.LongFieldName = ProjectLayerSync.LidDrainPrefix + text2.Substring(ProjectLayerSync.InletPrefix.Length);
					}
					else
					{
						definition.LongFieldName = string.Empty;
					}
					definition.ShortName = name;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		this.formMain.RefreshStatusSafe(true);
		this.formMain.MarkLayerDirty(0);
		num = 0;
		while (num < this.FieldDefinitions.Length)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text, this.FieldDefinitions[num].CaptionText) && this.FieldDefinitions[num].ShortName.StartsWith(prefix))
			{
				break;
			}
			num++;
		}
		if (num < this.FieldDefinitions.Length)
		{
			FieldCatalog.FieldDefinition definition2 = this.FieldDefinitions[num];
			definition2.CaptionText = newName;
			definition2.LongFieldName = text2;
			definition2.ShortName = text3;
			// FieldDefinition appears to be a reference type, so this write stores the same object
			// that was just changed.
			this.FieldDefinitions.SetValue(definition2, num);
			if (AppHelpers.EqualsIgnoreCaseTrimmed(prefix, ProjectLayerSync.InletPrefix))
			{
				definition2.WithDescriptionText(string.Format(FieldCatalog.GetInitialBuildupDescriptionFormat(), newName));
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(prefix, ProjectLayerSync.LidUsagePrefix))
			{
				definition2.WithDescriptionText(string.Format(FieldCatalog.GetLandUseDescriptionFormat(), newName));
			}
		}
		this.formMain.RefreshStableView();
	}

	/// <summary>
	/// Brings a layer field from oldName to newName.
	/// </summary>
	internal static void RenameOrAddField(TatukGIS.NDK.TGIS_LayerVector layer, string oldName, string newName, int width, int decimals)
	{
		TatukGIS.NDK.TGIS_FieldInfo tgis_FieldInfo;
		bool flag = false;
		try
		{
			int num = layer.FindFieldInternal(oldName);
			if (num >= 0)
			{
				tgis_FieldInfo = layer.FieldInfo(num);
				// A field that is only marked deleted is still found by FindFieldInternal.
				// Clearing the flag brings it back rather than adding a duplicate.
				if (tgis_FieldInfo.Deleted)
				{
					tgis_FieldInfo.Deleted = false;
				}
			}
			else
			{
				flag = true;
			}
			num = layer.FindFieldInternal(newName);
			if (num >= 0)
			{
				tgis_FieldInfo = layer.FieldInfo(num);
				if (tgis_FieldInfo.Deleted)
				{
					tgis_FieldInfo.Deleted = false;
				}
				num = layer.FindFieldInternal(oldName);
				if (num >= 0)
				{
					layer.DeleteField(oldName);
				}
				return;
			}
			if (flag)
			{
				layer.AddField(newName, TatukGIS.NDK.TGIS_FieldType.Float, width, decimals);
			}
			else
			{
				layer.RenameField(oldName, newName, width, decimals);
				// The rename is only pending in NewName. Setting Name as well lets later lookups
				// in the same session find the field by its new name.
				for (num = 0; num < layer.Fields.Count; num++)
				{
					tgis_FieldInfo = layer.FieldInfo(num);
					if (tgis_FieldInfo.NewName == newName)
					{
						tgis_FieldInfo.Name = newName;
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
	/// Returns true only when a new field was added. An existing field, whether live or undeleted,
	/// returns false, and so does an error, which is shown in a dialog.
	/// </summary>
	internal static bool EnsureField(TatukGIS.NDK.TGIS_LayerVector layer, string fieldName, TatukGIS.NDK.TGIS_FieldType fieldType, int width, int decimals)
	{
		try
		{
			int num = layer.FindFieldInternal(fieldName);
			if (num >= 0)
			{
				TatukGIS.NDK.TGIS_FieldInfo tgis_FieldInfo = layer.FieldInfo(num);
				if (tgis_FieldInfo.Deleted)
				{
					tgis_FieldInfo.Deleted = false;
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
	/// there. The LID arrays are sized to list 26 and are null when that list is empty.
	/// </summary>
	internal void RebuildFieldDefinitions()
	{
		TProject tproject = this.formMain.GetProject();
		TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector = this.formMain.GetFirstLayer();
		int num;
		if (tproject == null)
		{
			this.FieldDefinitions = FieldCatalog.GetSubcatchmentFields();
			this.FieldStates = FieldCatalog.SubcatchmentDefaults;
			return;
		}
		num = FieldCatalog.GetSubcatchmentFields().Length;
		// The size is fixed before the loops run. If the 254 cap stops them early, the trailing
		// slots stay null, which is why lookups check entries for null.
		num = num + tproject.Lists[27].Count + tproject.Lists[26].Count;
		this.FieldDefinitions = new FieldCatalog.FieldDefinition[num];
		this.FieldStates = new string[num];
		int i;
		for (i = 0; i < FieldCatalog.GetSubcatchmentFields().Length; i++)
		{
			this.FieldDefinitions[i] = FieldCatalog.GetSubcatchmentFields()[i];
			this.FieldStates[i] = FieldCatalog.SubcatchmentDefaults[i];
		}
		if (tproject.Lists[26].Count > 0)
		{
			this.LidFieldNames = new string[tproject.Lists[26].Count];
			this.LidFieldLabels = new string[tproject.Lists[26].Count];
			this.LidDrainDefinitions = new FieldCatalog.FieldDefinition[tproject.Lists[26].Count];
			this.LidFieldDefaults = new string[tproject.Lists[26].Count, 2];
			this.LidButtonDefinitions = new FieldCatalog.FieldDefinition[this.LidDrainDefinitions.Length];
		}
		else
		{
			this.LidFieldNames = null;
			this.LidFieldLabels = null;
			this.LidDrainDefinitions = null;
			this.LidFieldDefaults = null;
			this.LidButtonDefinitions = null;
		}
		Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(tgis_LayerVector);
		foreach (string current_L in tproject.Lists[27].Keys)
		{
			string name = ProjectLayerSync.LidUsagePrefix + current_L;
			name = ProjectLayerSync.SanitizeFieldName(name);
			string value = ProjectLayerSync.BuildShortFieldKey(ProjectLayerSync.LidUsagePrefix, current_L);
			// The field is created only when neither the long sanitized name nor the short key is
			// already on the layer. Adding the name to the dictionary afterwards keeps a later
			// duplicate from creating it twice.
			if (!dictionary.ContainsKey(name) && !dictionary.ContainsKey(value) && tgis_LayerVector != null)
			{
				// Under the bool_0 setting, or when the long name is empty, the 10-character short
				// key is used as the field name.
				if (!FieldCatalog.FieldDefinition.UseShortNames && !string.IsNullOrEmpty(name))
				{
					ProjectLayerSync.EnsureField(tgis_LayerVector, name, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					dictionary.Add(name, 0);
				}
				else
				{
					ProjectLayerSync.EnsureField(tgis_LayerVector, value, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					dictionary.Add(value, 0);
				}
			}
			this.FieldDefinitions[i] = new FieldCatalog.FieldDefinition(current_L, value, name, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float);
			this.FieldDefinitions[i].WithDescriptionText(string.Format(FieldCatalog.GetLandUseDescriptionFormat(), current_L));
			this.FieldDefinitions[i].ModelObjectName = current_L;
			this.FieldStates[i] = "0";
			i++;
			// The cap is 254 definitions in total, base catalog included. The user is told and the
			// rest of the names are skipped.
			if (i >= 254)
			{
				FormMessage.ShowTextWithIcon(ProjectLayerSync.tooManyFieldsMessage, MessageBoxIcon.Hand);
				break;
			}
		}
		TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector2 = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
		int num2 = 0;
		string str = Localizer2.GetLocalizedString("4735") + AppConstants.WordSpacing();
		string str2 = AppConstants.WordSpacing() + Localizer2.GetLocalizedString("347");
		string name4 = null;
		foreach (string current_Z in tproject.Lists[26].Keys)
		{
			string name2 = ProjectLayerSync.InletPrefix + current_Z;
			name2 = ProjectLayerSync.SanitizeFieldName(name2);
			string value2 = ProjectLayerSync.BuildShortFieldKey(ProjectLayerSync.InletPrefix, current_Z);
			if (!dictionary.ContainsKey(name2) && !dictionary.ContainsKey(value2) && tgis_LayerVector != null)
			{
				if (!FieldCatalog.FieldDefinition.UseShortNames && !string.IsNullOrEmpty(name2))
				{
					ProjectLayerSync.EnsureField(tgis_LayerVector, name2, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					dictionary.Add(name2, 0);
				}
				else
				{
					ProjectLayerSync.EnsureField(tgis_LayerVector, value2, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					dictionary.Add(value2, 0);
				}
			}
			this.FieldStates[i] = "0";
			this.FieldDefinitions[i] = new FieldCatalog.FieldDefinition(current_Z, value2, name2, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithUnitSuffixes(FieldCatalog.GetBuildupUnitsUS(), FieldCatalog.GetBuildupUnitsSI()).WithDescriptionText(string.Format(FieldCatalog.GetInitialBuildupDescriptionFormat(), current_Z));
			this.FieldDefinitions[i].ModelObjectName = current_Z;
			i++;
			// This derives the LD_ drain key from the IB_ key, for example "IB_Biorete" becomes
			// "LD_Biorete". The TE_ button key is derived from that in turn.
			value2 = ProjectLayerSync.LidDrainPrefix + value2.Substring(ProjectLayerSync.InletPrefix.Length);
			if (name2.Length > 3)
			{
				name2 = ProjectLayerSync.LidDrainPrefix + name2.Substring(ProjectLayerSync.InletPrefix.Length);
			}
			string name3 = ProjectLayerSync.TerminalPrefix + value2.Substring(ProjectLayerSync.LidDrainPrefix.Length);
			if (name2.Length > 3)
			{
				// name4 is set only when the long name has content. Otherwise it keeps the value
				// from the previous loop pass, and stays null on the first pass.
				name4 = ProjectLayerSync.TerminalPrefix + name2.Substring(ProjectLayerSync.LidDrainPrefix.Length);
			}
			this.LidButtonDefinitions[num2] = new FieldCatalog.FieldDefinition(current_Z + str2, name3, name4, FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String, 255)
			{
				ModelObjectName = current_Z
			};
			this.LidDrainDefinitions[num2] = new FieldCatalog.FieldDefinition(str + current_Z, value2, name2, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float)
			{
				ModelObjectName = current_Z
			};
			// Index num2 counts only list 26 entries, so these arrays stay aligned with
			// LidDrainDefinitions rather than with FieldDefinitions.
			this.LidFieldNames[num2] = string.Format(ProjectLayerSync.lidFieldNameFormat, current_Z);
			this.LidFieldLabels[num2] = string.Format(ProjectLayerSync.lidFieldLabelFormat, current_Z);
			this.LidFieldDefaults[num2, 0] = FieldCatalog.GetLidDrainUnitsUS();
			this.LidFieldDefaults[num2, 1] = FieldCatalog.GetLidDrainUnitsSI();
			num2++;
			if (!dictionary.ContainsKey(name2) && !dictionary.ContainsKey(value2) && tgis_LayerVector != null)
			{
				if (!FieldCatalog.FieldDefinition.UseShortNames && !string.IsNullOrEmpty(name2))
				{
					ProjectLayerSync.EnsureField(tgis_LayerVector, name2, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					dictionary.Add(name2, 0);
				}
				else
				{
					ProjectLayerSync.EnsureField(tgis_LayerVector, value2, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					dictionary.Add(value2, 0);
				}
			}
			// The LD_ field is also needed on the object-type layer at index 2, and it is checked
			// there separately.
			if (tgis_LayerVector2 != null)
			{
				if (!FieldCatalog.FieldDefinition.UseShortNames && !string.IsNullOrEmpty(name2))
				{
					if (tgis_LayerVector2.FindFieldInternal(name2) < 0)
					{
						ProjectLayerSync.EnsureField(tgis_LayerVector2, name2, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
					}
				}
				else if (tgis_LayerVector2.FindFieldInternal(value2) < 0)
				{
					ProjectLayerSync.EnsureField(tgis_LayerVector2, value2, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5);
				}
			}
			if (i >= 254)
			{
				FormMessage.ShowTextWithIcon(ProjectLayerSync.tooManyFieldsMessage, MessageBoxIcon.Hand);
				break;
			}
		}
		if (FormMain.HasResults && this.formMain.method_10().IsEnabled)
		{
			this.formMain.method_10().BuildFieldDefinitions(true);
		}
	}

	/// <summary>
	/// Keeps ASCII digits, ASCII letters and underscore, and replaces every other character with
	/// "_". The output always has the same length as the input. Example: "LU_rain garden-2" gives
	/// "LU_rain_garden_2"; accented letters are also replaced.
	/// </summary>
	internal static string SanitizeFieldName(string name)
	{
		char[] array = name.ToCharArray();
		string text = "";
		for (int i = 0; i < array.Length; i++)
		{
			int num = (int)array[i];
			bool flag = false;
			if (num >= 48 && num <= 57)
			{
				flag = true;
			}
			if (num >= 65 && num <= 90)
			{
				flag = true;
			}
			if (num >= 97 && num <= 122)
			{
				flag = true;
			}
			if (num == 95)
			{
				flag = true;
			}
			if (flag)
			{
				text += array[i].ToString();
			}
			else
			{
				text += "_";
			}
		}
		return text;
	}

	/// <summary>
	/// Creates or replaces the subcatchment for a drawn polygon. A shape with an empty name gets a
	/// generated ID, and its attributes are then written from the new object.
	/// </summary>
	private TSubcatch CreateSubcatchment(TatukGIS.NDK.TGIS_Shape shape, bool overwrite)
	{
		TProject tproject = this.formMain.GetProject();
		if (tproject == null)
		{
			return null;
		}
		string text = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		bool flag = false;
		if (text == "")
		{
			flag = true;
			text = tproject.GenerateSubcatchId(true);
		}
		TSubcatch tsubcatch = new TSubcatch(tproject);
		tsubcatch.ID = text;
		// An existing entry with the same ID is removed first, so drawing a shape again replaces
		// the model object instead of failing on a duplicate key.
		if (tproject.Lists[3].ContainsKey(text))
		{
			tproject.Lists[3].Remove(text);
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
		this.formMain.struct37_0[0].method_7(shape, text);
		tproject.ApplyDefaultsToSubcatch(tsubcatch);
		TatukGIS.NDK.TGIS_Point tgis_Point = shape.Centroid();
		// The centroid is converted to the viewer's coordinate system when the layer's system
		// differs, unless the shape is already locked at projection level.
		if (!((TatukGIS.NDK.TGIS_Layer)shape.Layer).CS.Equals(this.formMain.tgis_ViewerWnd_0.CS) && shape.LockLevel < TatukGIS.NDK.TGIS_Lock.Projection)
		{
			tgis_Point = ((TatukGIS.NDK.TGIS_Layer)shape.Layer).CS.FromCS(this.formMain.tgis_ViewerWnd_0.CS, tgis_Point);
		}
		tsubcatch.X = tgis_Point.X;
		tsubcatch.Y = tgis_Point.Y;
		tsubcatch.LoadGeometry(shape);
		// New or overwritten objects write all their fields to the shape. Otherwise only X and Y
		// are written, and the other attributes are read back from the shape.
		if (flag || overwrite)
		{
			tsubcatch.CreateOnLayer(shape, null);
		}
		else
		{
			this.formMain.SetShapeAttribute(shape, "X", tsubcatch.X, false, null, false);
			this.formMain.SetShapeAttribute(shape, "Y", tsubcatch.Y, false, null, false);
			this.SyncSubcatchmentFields(shape, tsubcatch);
		}
		if (this.formMain.GetSettingsFlag())
		{
			ShapeMeasures.UpdateShapeArea(shape, null);
		}
		return tsubcatch;
	}

	/// <summary>
	/// Creates a link from a drawn arc. The index table position is the object type itself for
	/// EPANET, and the object type minus 3 for SWMM (for example, type 8 maps to position 5).
	/// </summary>
	internal TLink CreateLink(TatukGIS.NDK.TGIS_Shape shape, int objectType, bool overwrite, StringBuilder log, List<TField> fields = null)
	{
		TBaseProject tbaseProject = this.formMain.GetActiveProject();
		if (tbaseProject == null)
		{
			return null;
		}
		string text = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		string text2;
		bool flag;
		if (text == "")
		{
			flag = true;
			text2 = tbaseProject.method_14(objectType, true);
		}
		else
		{
			flag = false;
			text2 = text;
		}
		TLink tlink = tbaseProject.method_8(objectType, text2);
		AppHelpers.CopyStringArray(tbaseProject.DefProp[objectType].Data, tlink.Data);
		int obj;
		if (this.formMain.IsEpanetEngine())
		{
			obj = objectType;
		}
		else
		{
			obj = objectType - 3;
		}
		this.formMain.struct37_0[obj].method_7(shape, text2);
		tbaseProject.method_10(tlink);
		tlink.LoadNodesFromShape(shape);
		tlink.AddToNodes(tbaseProject);
		// The arc is oriented after the nodes are attached and before fields are written, so
		// length and slope use the final direction.
		this.OrientLinkShape(shape);
		if (flag || overwrite)
		{
			shape = shape.MakeEditable();
			this.ApplyShapeProperties(shape, null);
			tlink.WriteToShape(shape, null);
		}
		else
		{
			tlink.LoadFromShape(shape);
		}
		// Only type 8 in SWMM, or type 3 in EPANET, gets its length or slope updated. Which one
		// depends on the settings flag.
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
	/// Points the arc so that it starts at its inlet node. If the inlet node can't be found, it
	/// makes the arc end at its outlet node instead. Parts are joined first because only part 0 is
	/// read.
	/// </summary>
	internal void OrientLinkShape(TatukGIS.NDK.TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		ShapeExtensions.JoinParts(shape);
		int num = shape.GetNumPoints() - 1;
		// A shape with one point or none has no direction to fix.
		if (num <= 0)
		{
			return;
		}
		TatukGIS.NDK.TGIS_Point point = shape.GetPoint(0, 0);
		TatukGIS.NDK.TGIS_Point point2 = shape.GetPoint(0, num);
		string name = AppHelpers.GetShapeFieldString(shape, "InletNode");
		TatukGIS.NDK.TGIS_Shape tgis_Shape = this.FindShapeInAnyLayer(name);
		if (tgis_Shape != null)
		{
			TatukGIS.NDK.TGIS_Point tgis_Point = tgis_Shape.GetPoint(0, 0);
			double num2 = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(tgis_Point, point);
			double num3 = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(tgis_Point, point2);
			// The start point is farther from the inlet node than the end point is, so the arc
			// runs backwards.
			if (num2 > num3)
			{
				this.ReverseShapePoints(shape);
				return;
			}
		}
		else
		{
			string name2 = AppHelpers.GetShapeFieldString(shape, "OutletNode");
			TatukGIS.NDK.TGIS_Shape tgis_Shape2 = this.FindShapeInAnyLayer(name2);
			if (tgis_Shape2 == null)
			{
				return;
			}
			TatukGIS.NDK.TGIS_Point tgis_Point2 = tgis_Shape2.GetPoint(0, 0);
			double num2 = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(tgis_Point2, point);
			double num3 = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(tgis_Point2, point2);
			// The start point is nearer the outlet node than the end point is, so the arc runs
			// backwards.
			if (num2 < num3)
			{
				this.ReverseShapePoints(shape);
			}
		}
	}

	/// <summary>
	/// Same rule as OrientLinkShape but for one known node: the arc is reversed when its last point
	/// is nearer that node than its first point.
	/// </summary>
	internal void OrientLinkToNode(TatukGIS.NDK.TGIS_Shape shape, string nodeId)
	{
		if (shape == null)
		{
			return;
		}
		TatukGIS.NDK.TGIS_Shape tgis_Shape = this.formMain.gclass27_0.FindShapeInAnyLayer(nodeId);
		if (tgis_Shape != null)
		{
			TatukGIS.NDK.TGIS_Point point = tgis_Shape.GetPoint(0, 0);
			TatukGIS.NDK.TGIS_Point point2 = shape.GetPoint(0, 0);
			TatukGIS.NDK.TGIS_Point point3 = shape.GetPoint(0, shape.GetNumPoints() - 1);
			double num = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, point2);
			double num2 = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, point3);
			if (num > num2)
			{
				this.formMain.gclass27_0.ReverseShapePoints(shape);
			}
		}
	}

	/// <summary>
	/// Rewrites the points of part 0 in reverse order. Any other parts are dropped by Reset, and
	/// the result is a single part.
	/// </summary>
	internal void ReverseShapePoints(TatukGIS.NDK.TGIS_Shape shape)
	{
		TBaseProject tbaseProject = this.formMain.GetActiveProject();
		try
		{
			if (shape != null && tbaseProject != null)
			{
				List<TatukGIS.NDK.TGIS_Point> list = new List<TatukGIS.NDK.TGIS_Point>();
				int numPoints = shape.GetNumPoints();
				for (int num = 0; num < numPoints; num++)
				{
					list.Insert(0, shape.GetPoint(0, num));
				}
				shape.Reset();
				// The extent lock keeps the extent from being recalculated on every point added.
				shape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
				shape.AddPart();
				for (int num = 0; num < list.Count; num++)
				{
					shape.AddPoint(list[num]);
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
	/// Creates or loads a node. skipIndex leaves the shape out of the name index, for example when
	/// the caller registers it itself. Project defaults are copied into Data before any shape
	/// values are read.
	/// </summary>
	internal TBaseNode CreateNode(TatukGIS.NDK.TGIS_Shape shape, int objectType, bool skipIndex, bool overwrite)
	{
		TBaseProject tbaseProject = this.formMain.GetActiveProject();
		string value = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		string tid;
		bool flag;
		if (string.IsNullOrEmpty(value))
		{
			flag = true;
			tid = tbaseProject.CreateNewId(objectType, true);
		}
		else
		{
			flag = false;
			tid = value;
		}
		TBaseNode tbaseNode = tbaseProject.GetOrCreateNode(objectType, tid);
		AppHelpers.CopyStringArray(tbaseProject.DefProp[objectType].Data, tbaseNode.Data);
		if (!skipIndex)
		{
			if (this.formMain.IsEpanetEngine())
			{
				this.formMain.struct37_0[objectType].method_7(shape, tid);
			}
			else
			{
				int num2 = objectType - 3;
				this.formMain.struct37_0[num2].method_7(shape, tid);
			}
		}
		tbaseNode.SyncPositionFromShape(shape);
		if (flag || overwrite)
		{
			shape = shape.MakeEditable();
			tbaseNode.WriteShapeFields(shape, null);
		}
		else
		{
			tbaseNode.LoadFromShape(shape, tbaseNode.GetFieldDefinitions());
			ShapeExtensions.ApplyAutoExpressions(shape);
		}
		return tbaseNode;
	}

	internal void EditProjectTitle()
	{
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
		VectorLayerExtensions.GetOrCreateLayerWrapper(shape?.Layer).RefreshShape(shape, fields);
	}

	/// <summary>
	/// Sends a new shape to the right constructor. SWMM layer index + 3 gives the object type: 3 is
	/// a subcatchment, 4 to 7 are nodes, and 8 to 12 are links.
	/// </summary>
	internal void ProcessNewShape(TatukGIS.NDK.TGIS_Shape shape, bool overwrite, StringBuilder log, List<TField> fields = null)
	{
		if (shape != null && !shape.IsDeleted)
		{
			if (this.formMain.IsEpanetEngine())
			{
				this.CreateEpanetObject(shape, overwrite, log);
				return;
			}
			if (this.formMain.method_11().method_3(shape.Layer))
			{
				this.formMain.method_11().method_29(shape, overwrite, null);
				return;
			}
			int num = this.formMain.GetLayerNameIndex(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name);
			num += 3;
			switch (num)
			{
			case 3:
				this.CreateSubcatchmentShape(shape, overwrite);
				return;
			case 4:
			case 5:
			case 6:
			case 7:
				// Node fields are cleared without running expressions, because CreateNode then
				// loads values from the shape.
				this.ClearLayerFieldValues(shape, false);
				this.CreateNode(shape, num, false, overwrite);
				return;
			case 8:
			case 9:
			case 10:
			case 11:
			case 12:
				this.CreateLink(shape, num, overwrite, log, fields);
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
		// EPANET group indices 0 to 2 are nodes and 3 to 5 are links. Any other index is ignored.
		int num = ModelConstants.GetObjectGroupIndex(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name);
		if (num >= 0 && num <= 2)
		{
			this.CreateNode(shape, num, false, overwrite);
			return;
		}
		switch (num)
		{
		case 3:
		case 4:
		case 5:
			this.CreateLink(shape, num, overwrite, log, null);
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Resets every field that FieldCatalog lists for the layer: text fields become empty and other
	/// fields become "0". The map is inverted into a dictionary that ignores case. Two entries with
	/// the same value make Add throw, and that error is shown in a dialog.
	/// </summary>
	internal void ClearLayerFieldValues(TatukGIS.NDK.TGIS_Shape shape, bool applyExpressions = true)
	{
		if (shape == null)
		{
			return;
		}
		try
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			Dictionary<string, string> dictionary2 = null;
			FieldCatalog.GetReadOnlyFieldNames(shape.Layer, ref dictionary2);
			foreach (KeyValuePair<string, string> keyValuePair in dictionary2)
			{
				dictionary.Add(keyValuePair.Value, keyValuePair.Key);
			}
			shape = shape.MakeEditable();
			for (int i = 0; i < shape.Layer.Fields.Count; i++)
			{
				TatukGIS.NDK.TGIS_FieldInfo tgis_FieldInfo = shape.Layer.FieldInfo(i);
				string name = tgis_FieldInfo.Name;
				if (dictionary.ContainsKey(name))
				{
					if (tgis_FieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.String)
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
		if (this.formMain.IsEpanetEngine())
		{
			this.ShowEpanetPatternForm(selectedId);
			return;
		}
		FormPattern formPattern = new FormPattern(this.formMain, false, null, null);
		formPattern.string_8 = selectedId;
		formPattern.ShowDialog();
		formPattern.Dispose();
	}

	private void ShowEpanetPatternForm(string selectedId)
	{
		FormENPattern formENPattern = new FormENPattern(false, null, null);
		formENPattern.string_3 = selectedId;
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
		formHydrograph.string_14 = selectedId;
		formHydrograph.int_14 = objectType;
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
	/// Picks the column set for an object type according to the active engine.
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
	/// Finds a definition by field name, ignoring case and surrounding spaces. On the main
	/// FieldDefinitions array, one special field also matches and returns the index 999, which no
	/// array entry has.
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
	/// Type 0 prefers the live project definitions, including the custom LU_ and IB_ entries, and
	/// falls back to the base catalog. Types outside 0 to 9 return null.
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

	/// <summary>
	/// Refills the property grid for a shape. Any error is written to the console, and when a
	/// debugger is attached it stops there.
	/// </summary>
	internal void LoadShapeProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		try
		{
			customProperty.Properties.Clear();
			if (this.formMain.IsSwmmEngine())
			{
				this.LoadSwmmShapeProperties(shape, customProperty);
			}
			else if (this.formMain.IsEpanetEngine())
			{
				this.LoadEpanetShapeProperties(shape, customProperty);
			}
			else if (this.formMain.gclass309_0.method_8())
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
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Checks the layer kinds in order, and the first match builds the grid. A known model layer
	/// whose builder is null leaves the grid empty.
	/// </summary>
	private void LoadSwmmShapeProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		if (this.formMain.IsKnownLayerName(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name))
		{
			ShapePropertyBuilder builder = ShapePropertyBuilder.CreateBuilder(shape);
			if (builder != null)
			{
				builder.AddProperties(customProperty);
				return;
			}
		}
		else if (this.formMain.method_11().method_3(shape.Layer))
		{
			new RunoffPropertyBuilder(shape).AddProperties(customProperty);
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_7().string_30))
		{
			this.formMain.method_7().method_80(shape, customProperty, true);
		}
		else if (this.formMain.method_7().method_16(shape.Layer) || this.formMain.method_7().method_17(shape.Layer))
		{
			this.formMain.method_7().method_80(shape, customProperty, false);
		}
		else if (this.formMain.method_10().IsEnabled)
		{
			if (VectorLayerExtensions.Is2DCellsLayer(shape.Layer))
			{
				this.formMain.method_10().AddCustomProperties(shape, customProperty);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_10().LayerName))
			{
				this.formMain.method_10().BuildShapeProperties(shape, customProperty);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_10().PointsLayerName))
			{
				this.formMain.method_10().BuildSimpleShapeProperties(shape, customProperty);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_10().CustomLayerName))
			{
				this.formMain.method_10().BuildSimpleShapeProperties(shape, customProperty);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_10().ConduitLayerName))
			{
				this.formMain.method_10().ApplyCustomProperties(shape, customProperty, MeshBuilder.FlowFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_10().NodeLayerName))
			{
				this.formMain.method_10().ApplyCustomProperties(shape, customProperty, MeshBuilder.HeadFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_10().GetObstructionLayerName()))
			{
				this.formMain.method_10().ApplyCustomProperties(shape, customProperty, MeshBuilder.OutletFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_10().InflowLayerName))
			{
				this.formMain.method_10().ApplyCustomProperties(shape, customProperty, MeshBuilder.FlowSeriesFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_10().GetDownspoutsLayerName()))
			{
				this.formMain.method_10().ApplyCustomProperties(shape, customProperty, MeshBuilder.BuildingFields());
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, this.formMain.method_10().ProfileLayerName))
			{
				this.formMain.method_10().ApplyCustomProperties(shape, customProperty, MeshBuilder.NameFields());
			}
			else
			{
				this.AddLayerProperties(shape, customProperty);
			}
		}
		else if (StorageGenerator.HasRequiredFields(shape.Layer))
		{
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
		int num = ModelConstants.GetObjectGroupIndex(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name);
		if (ModelConstants.IsNodeGroupIndex(num))
		{
			this.LoadEpanetNodeProperties(shape, customProperty);
			return;
		}
		if (ModelConstants.IsLinkGroupIndex(num))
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
		int num = ModelConstants.GetObjectGroupIndex(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name);
		tid = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
		TBaseNode tbaseNode = tproject.vmethod_11(num, tid);
		this.SyncNodeCoordinates(tbaseNode, shape);
		this.AddEpanetProperties(shape, customProperty);
	}

	private void AddEpanetProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		new EpanetPropertyBuilder(shape).AddProperties(customProperty);
	}

	/// <summary>
	/// Only arc layers are handled. An arc with no model link is created from the shape first, so
	/// the grid has an object to show.
	/// </summary>
	private void LoadEpanetLinkProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		PCSWMM.EPANET.TProject2 tproject = this.formMain.GetEpanetProject();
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

	internal static List<TatukGIS.NDK.TGIS_FieldInfo> GetFieldInfos(TatukGIS.NDK.TGIS_LayerVector layer, Dictionary<string, int> fieldIndices)
	{
		List<TatukGIS.NDK.TGIS_FieldInfo> list = new List<TatukGIS.NDK.TGIS_FieldInfo>();
		foreach (KeyValuePair<string, int> keyValuePair in fieldIndices)
		{
			list.Add(layer.FieldInfo(keyValuePair.Value));
		}
		return list;
	}

	/// <summary>
	/// If the stored X and Y fields differ from the shape's reference point by more than the
	/// tolerance, the user is asked which one to keep. The tolerance is 1e-5 for geographic layers
	/// (degrees) and 0.05 otherwise (layer units). Differences are rounded to 6 decimals before the
	/// comparison. A null node is created from the shape instead.
	/// </summary>
	internal void SyncNodeCoordinates(TBaseNode node, TatukGIS.NDK.TGIS_Shape shape)
	{
		TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector = shape.Layer;
		int typeIndex;
		string typeLabel;
		if (this.formMain.IsEpanetEngine())
		{
			typeIndex = ModelConstants.GetObjectGroupIndex(((TatukGIS.NDK.TGIS_Layer)tgis_LayerVector).Name);
			typeLabel = ModelConstants.InletLabelList()[typeIndex];
		}
		else
		{
			typeIndex = this.formMain.GetLayerNameIndex(((TatukGIS.NDK.TGIS_Layer)tgis_LayerVector).Name);
			typeLabel = AppConstants.DisplayLabels()[typeIndex];
		}
		if (node == null)
		{
			this.ProcessNewShape(shape, false, null, null);
			this.formMain.RefreshStatusSafe(true);
			return;
		}
		double num;
		if (((TatukGIS.NDK.TGIS_Layer)tgis_LayerVector).CS is TatukGIS.NDK.TGIS_CSGeographicCoordinateSystem)
		{
			num = 1E-05;
		}
		else
		{
			num = 0.05;
		}
		double num2 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "X"));
		double num3 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Y"));
		TatukGIS.NDK.TGIS_Point tgis_Point = ShapeExtensions.GetReferencePoint(shape, true);
		double num4 = Math.Round(Math.Abs(num2 - tgis_Point.X), 6);
		double num5 = Math.Round(Math.Abs(num3 - tgis_Point.Y), 6);
		if (num4 <= num && num5 <= num)
		{
			return;
		}
		try
		{
			string text;
			if (((TatukGIS.NDK.TGIS_Layer)tgis_LayerVector).CS != null && !(((TatukGIS.NDK.TGIS_Layer)tgis_LayerVector).CS is TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem))
			{
				text = string.Format(Localizer2.GetLocalizedString("2664"), typeLabel, string.Format("{0} (EPSG = {1})", ((TatukGIS.NDK.TGIS_Layer)tgis_LayerVector).CS.ToString(), ((TatukGIS.NDK.TGIS_CSAbstract)((TatukGIS.NDK.TGIS_Layer)tgis_LayerVector).CS).EPSG));
			}
			else
			{
				text = string.Format(Localizer2.GetLocalizedString("2664"), typeLabel, Localizer2.GetLocalizedString("500"));
			}
			if (this.formMain.tgis_ViewerWnd_0.CS != null && !(this.formMain.tgis_ViewerWnd_0.CS is TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem))
			{
				text += string.Format(Localizer2.GetLocalizedString("2665"), string.Format("{0} (EPSG = {1})", this.formMain.tgis_ViewerWnd_0.CS.ToString(), ((TatukGIS.NDK.TGIS_CSAbstract)this.formMain.tgis_ViewerWnd_0.CS).EPSG));
			}
			else
			{
				text += string.Format(Localizer2.GetLocalizedString("2665"), Localizer2.GetLocalizedString("500"));
			}
			TaskDialog dialog = new TaskDialog(this.formMain);
			dialog.method_8(0, Resources.refresh48, Localizer2.GetLocalizedString("2666"), string.Format("({0}, {1})", tgis_Point.X, tgis_Point.Y));
			dialog.method_8(1, Resources.cancel48, Localizer2.GetLocalizedString("2667"), string.Format("({0}, {1})", num2, num3));
			dialog.method_10(string.Empty, string.Format(Localizer2.GetLocalizedString("964"), typeLabel, node.ID), text, TaskDialogButtons.None, 0);
			// Choice 0 keeps the map position and copies it into the node. Any other choice leaves
			// the node as it is.
			if (dialog.method_11() == 0)
			{
				node.SyncPositionFromShape(shape);
				this.formMain.DetailsPanel.method_7(true);
			}
		}
		catch
		{
		}
	}

	private void AddLayerProperties(TatukGIS.NDK.TGIS_Shape shape, CustomProperty customProperty)
	{
		LayerFieldConfig.AddPropertiesTo(LayerUtils.GetActiveFields(shape.Layer), shape, customProperty);
		AppContext.customProperty_0 = customProperty;
	}

	/// <summary>
	/// Sets which cross-section property rows are read-only, and which editors they use, for the
	/// shape at catalog index num. Rows are picked by their code: 17 to 23 and 26. Shapes 5, 6, 25
	/// and 26 make rows 17 to 21 all read-only. For shape 0, row 19 is turned off below version
	/// 51006.
	/// </summary>
	public void ApplyXsectRules(CustomProperty customProperty, string shapeName)
	{
		int num = FormXsect.FindShapeIndex(shapeName);
		if (num < 0)
		{
			return;
		}
		ImportRecord record = FormXsect.GetShapes()[num];
		bool flag = true;
		bool flag2;
		bool flag3;
		bool flag4;
		bool flag5 = true;
		flag2 = record.HasSecondValue();
		flag3 = record.NeedsReview();
		flag4 = record.HasFourthValue();
		bool flag6 = false;
		bool flag7 = false;
		bool flag8 = false;
		if (num == 5 || num == 6 || num == 25 || num == 26)
		{
			flag = false;
			flag2 = false;
			flag3 = false;
			flag4 = false;
			flag5 = false;
		}
		else if (num == 0 && SwmmVersions.GetNumber(this.formMain.gclass1_0.tswmm_0) < 51006.0)
		{
			flag3 = false;
		}
		if (num == 5)
		{
			flag6 = true;
		}
		else if (num == 24)
		{
			flag7 = true;
		}
		else if (num == 6)
		{
			flag8 = true;
		}
		num = 0;
		while (num < customProperty.Properties.Count)
		{
			int num2 = customProperty.Properties[num].GetRowIndex();
			if (num2 == 17)
			{
				// The row receives the negation of its flag.
				customProperty.Properties[num].ChangeReadOnly(flag ^ true);
			}
			else if (num2 == 18)
			{
				customProperty.Properties[num].ChangeReadOnly(flag2 ^ true);
			}
			else if (num2 == 19)
			{
				customProperty.Properties[num].ChangeReadOnly(flag3 ^ true);
			}
			else if (num2 == 20)
			{
				customProperty.Properties[num].ChangeReadOnly(flag4 ^ true);
			}
			else if (num2 == 21)
			{
				customProperty.Properties[num].ChangeReadOnly(flag5 ^ true);
			}
			else if (num2 == 22)
			{
				if (!flag6)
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
			else if (num2 == 26)
			{
				if (!flag8)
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
			else if (num2 == 23)
			{
				if (flag7)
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

	/// <summary>
	/// Sets only the first property whose name starts with namePrefix.
	/// </summary>
	public void SetPropertyValue(CustomProperty customProperty, string namePrefix, string value)
	{
		int num = 0;
		while (num < customProperty.Properties.Count)
		{
			if (customProperty.Properties[num].GetCaption().StartsWith(namePrefix))
			{
				customProperty.Properties[num].SetCurrentValue(value);
				return;
			}
			num++;
		}
	}

	/// <summary>
	/// For a few report column sets, the alternate name is used instead of the field name. Which
	/// columns are affected depends on the layer type and the field index. Comparing by reference
	/// only matches when the caller passes the same array those getters return.
	/// </summary>
	internal static string ResolveFieldName(string fieldName, string alternateName, int fieldIndex, int layerIndex, FieldCatalog.FieldDefinition[] definitions)
	{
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
	/// Builds a field key by joining the prefix and name, sanitizing the result, and cutting it to
	/// at most 11 characters. Example: "LU_" + "Rain Garden 2" gives "LU_Rain_Gar".
	/// </summary>
	internal static string BuildFieldKey(string prefix, string name)
	{
		string text = prefix + name;
		text = ProjectLayerSync.SanitizeFieldName(text);
		if (text.Length > 11)
		{
			text = text.Substring(0, 11);
		}
		return text;
	}

	/// <summary>
	/// Same as BuildFieldKey but cut to 10 characters. This is the key the layer fields are created
	/// and renamed with. Example: "IB_" + "Bioretention1" gives "IB_Biorete". Two names that share
	/// their first seven sanitized characters therefore produce the same key.
	/// </summary>
	internal static string BuildShortFieldKey(string prefix, string name)
	{
		string text = prefix + name;
		text = ProjectLayerSync.SanitizeFieldName(text);
		if (text.Length > 10)
		{
			text = text.Substring(0, 10);
		}
		return text;
	}

	/// <summary>
	/// Adds the short-key field to the first layer. For the inlet prefix it also adds LD_ numeric
	/// fields to layer 2 and layers 5 and up, and TE_ text fields with a width of 255 to layers 1
	/// to 4. The view is refreshed only if some field was actually added.
	/// </summary>
	internal void EnsureLayerField(string prefix, string name)
	{
		bool flag = false;
		TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector = this.formMain.GetFirstLayer();
		if (tgis_LayerVector != null)
		{
			string text = ProjectLayerSync.BuildShortFieldKey(prefix, name);
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			try
			{
				if (ProjectLayerSync.EnsureField(tgis_LayerVector, text, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5))
				{
					flag = true;
				}
				if (prefix == ProjectLayerSync.InletPrefix)
				{
					text = ProjectLayerSync.LidDrainPrefix + text.Substring(ProjectLayerSync.InletPrefix.Length);
					if (ProjectLayerSync.EnsureField(tgis_LayerVector, text, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5))
					{
						flag = true;
					}
					tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
					if (tgis_LayerVector != null && ProjectLayerSync.EnsureField(tgis_LayerVector, text, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5))
					{
						flag = true;
					}
					for (int i = 5; i < AppConstants.ObjectTypeNames.Length; i++)
					{
						tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
						if (tgis_LayerVector != null && ProjectLayerSync.EnsureField(tgis_LayerVector, text, TatukGIS.NDK.TGIS_FieldType.Float, 32, 5))
						{
							flag = true;
						}
					}
					text = ProjectLayerSync.TerminalPrefix + text.Substring(ProjectLayerSync.LidDrainPrefix.Length);
					for (int i = 1; i <= 4; i++)
					{
						tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
						if (tgis_LayerVector != null && ProjectLayerSync.EnsureField(tgis_LayerVector, text, TatukGIS.NDK.TGIS_FieldType.String, 255, 0))
						{
							flag = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
				// After an error, the last field name tried is undeleted on the layer being
				// processed, if it is there.
				for (int j = 0; j < tgis_LayerVector.Fields.Count; j++)
				{
					TatukGIS.NDK.TGIS_FieldInfo tgis_FieldInfo = tgis_LayerVector.FieldInfo(j);
					if (AppHelpers.EqualsIgnoreCaseTrimmed(tgis_FieldInfo.Name, text))
					{
						if (tgis_FieldInfo.Deleted)
						{
							tgis_FieldInfo.Deleted = false;
						}
						break;
					}
				}
			}
			if (flag)
			{
				this.formMain.RefreshStableView();
			}
		}
	}

	internal bool ResolveLayerTarget(TatukGIS.NDK.TGIS_LayerVector layer, string objectId, out string layerName)
	{
		bool result = false;
		layerName = layer.Name;
		int num = this.formMain.GetLayerNameIndex(layerName);
		if (this.formMain.IsLayerTypeExtended(num))
		{
			result = this.FindInExtendedLayers(objectId, ref layerName);
		}
		else if (this.formMain.IsLayerTypeEnabled(num))
		{
			result = this.FindInEnabledLayers(objectId, ref layerName);
		}
		else if (this.formMain.IsKindZeroIndex(num))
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
				int num = enumerator.Current;
				if (this.formMain.struct37_0[num].method_13(objectId))
				{
					if (this.formMain.IsEpanetEngine())
					{
						layerName = ModelConstants.ObjectGroupNames[num];
					}
					else
					{
						layerName = AppConstants.ObjectTypeNames[num];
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
				int num = enumerator.Current;
				if (this.formMain.struct37_0[num].method_13(objectId))
				{
					if (this.formMain.IsEpanetEngine())
					{
						layerName = ModelConstants.ObjectGroupNames[num];
					}
					else
					{
						layerName = AppConstants.ObjectTypeNames[num];
					}
					return true;
				}
			}
		}
		return false;
	}

	private bool FindInSubcatchmentLayer(string objectId)
	{
		return this.formMain.struct37_0[0].method_13(objectId);
	}

	/// <summary>
	/// Removes an object from the index, the table and the project list. The list index is the
	/// layer index for EPANET and 3 + the layer index for SWMM. With deleteLinks, a node's attached
	/// links are deleted first.
	/// </summary>
	internal void DeleteObject(string layerName, string objectId, bool deleteLinks)
	{
		int num = this.formMain.GetLayerNameIndex(layerName);
		if (num >= 0 && num < AppConstants.ObjectTypeNames.Length)
		{
			try
			{
				TBaseProject tbaseProject = this.formMain.GetActiveProject();
				long num2 = this.formMain.struct37_0[num].method_10(objectId);
				if (deleteLinks && this.formMain.IsLayerTypeEnabled(num))
				{
					this.DeleteNodeLinks(objectId);
				}
				if (this.formMain.IsLayerTypeExtended(num))
				{
					this.formMain.HydraulicPanel.method_186(objectId);
					TLink tlink = tbaseProject.FindAnyLink(objectId);
					if (tlink != null)
					{
						tlink.RemoveFromNodes(tbaseProject);
					}
				}
				if (num2 > 0L && this.formMain.GIStable.method_91(layerName))
				{
					this.formMain.GIStable.method_83(num2);
				}
				if (this.formMain.IsEpanetEngine())
				{
					tbaseProject.Lists[num].Remove(objectId);
				}
				else
				{
					tbaseProject.Lists[3 + num].Remove(objectId);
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
			if (this.formMain.gclass34_0 == null)
			{
				this.formMain.gclass34_0 = new ProfileTracer(this.formMain);
			}
			TBaseNode tbaseNode = null;
			tbaseNode = this.formMain.GetActiveProject().vmethod_10(nodeId);
			if (tbaseNode == null)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2633"), nodeId), MessageBoxIcon.Hand);
			}
			else
			{
				if (tbaseNode.Links.Count == 0)
				{
					this.formMain.gclass34_0.method_24();
				}
				// The links are copied first, so deletions that detach links from this node don't
				// change the list being walked.
				List<TLink> list = new List<TLink>();
				int num = 0;
				while (num < tbaseNode.Links.Count)
				{
					TLink item = tbaseNode.Links[num];
					list.Add(item);
					num++;
				}
				num = 0;
				while (num < list.Count)
				{
					TLink tlink = list[num];
					string linkLayerName = tlink.GetTypeName();
					this.DeleteObject(linkLayerName, tlink.ID, false);
					num++;
				}
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Model shapes go through DeleteObject, and other shapes are deleted from their layer
	/// directly. If the shape is open in the editor, the edit is ended so the editor doesn't keep a
	/// removed shape.
	/// </summary>
	internal void DeleteShape(TatukGIS.NDK.TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector = shape.Layer;
		string objectId;
		if (this.formMain.IsKnownLayerName(((TatukGIS.NDK.TGIS_Layer)tgis_LayerVector).Name))
		{
			objectId = ShapeExtensions.GetName(shape);
			this.DeleteObject(((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name, objectId, true);
		}
		else if (this.formMain.method_11().method_3(tgis_LayerVector))
		{
			this.formMain.method_11().DeleteShape(shape);
		}
		else
		{
			tgis_LayerVector.Delete(shape.Uid);
		}
		if (this.formMain.tgis_ViewerWnd_0.Editor.CurrentShape == shape)
		{
			this.formMain.tgis_ViewerWnd_0.Editor.DeleteShape();
			this.formMain.tgis_ViewerWnd_0.Editor.EndEdit();
		}
	}

	/// <summary>
	/// Replaces the target's geometry with the source's, converting coordinates when the two
	/// layers' systems differ and conversion is possible. A point target on an infiltration layer
	/// takes the centroid of a polygon source. When the version check passes, the point is first
	/// swapped for a new polygon shape, and target is updated through ref.
	/// </summary>
	internal void CopyShapeGeometry(TatukGIS.NDK.TGIS_Shape source, ref TatukGIS.NDK.TGIS_Shape target, bool orientLinks)
	{
		bool flag = false;
		try
		{
			if (target == null)
			{
				return;
			}
			if (target.Layer is InfiltrationLayer && source.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon && target.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Point && this.formMain.IsSwmmVersionAtLeast())
			{
				TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector = target.Layer;
				TatukGIS.NDK.TGIS_Shape tgis_Shape = tgis_LayerVector.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Polygon);
				if (tgis_Shape != null)
				{
					tgis_Shape.CopyFields(target);
					tgis_LayerVector.Delete(target.Uid);
					target = tgis_Shape;
					this.formMain.struct37_0[4].method_7(tgis_Shape, ShapeExtensions.GetName(tgis_Shape));
				}
			}
			target = target.MakeEditable();
			target.Reset();
			source.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
			target.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
			if (target.Layer != null && ((TatukGIS.NDK.TGIS_Layer)target.Layer).CS != null && source.Layer != null)
			{
				flag = (!((TatukGIS.NDK.TGIS_Layer)target.Layer).CS.Equals(((TatukGIS.NDK.TGIS_Layer)source.Layer).CS) && ((TatukGIS.NDK.TGIS_Layer)source.Layer).CS.CanConvert(((TatukGIS.NDK.TGIS_Layer)target.Layer).CS));
			}
			if (target.Layer is InfiltrationLayer && source.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon && target.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Point)
			{
				TatukGIS.NDK.TGIS_Point tgis_Point = source.Centroid();
				if (flag)
				{
					tgis_Point = ((TatukGIS.NDK.TGIS_Layer)target.Layer).CS.FromCS(((TatukGIS.NDK.TGIS_Layer)source.Layer).CS, tgis_Point);
				}
				target.AddPart();
				target.AddPoint(tgis_Point);
			}
			else
			{
				int numParts = source.GetNumParts();
				for (int i = 0; i < numParts; i++)
				{
					target.AddPart();
					int partSize = source.GetPartSize(i);
					for (int j = 0; j < partSize; j++)
					{
						TatukGIS.NDK.TGIS_Point tgis_Point = source.GetPoint(i, j);
						if (flag)
						{
							tgis_Point = ((TatukGIS.NDK.TGIS_Layer)target.Layer).CS.FromCS(((TatukGIS.NDK.TGIS_Layer)source.Layer).CS, tgis_Point);
						}
						target.AddPoint(tgis_Point);
					}
				}
			}
			target.Unlock();
			source.Unlock();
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
			if (!string.IsNullOrEmpty(objectId) && this.formMain.IsSwmmEngine())
			{
				return this.formMain.struct37_0[0].method_12(objectId);
			}
		}
		catch
		{
		}
		return null;
	}

	internal FieldCatalog.FieldDefinition FindLidButtonDefinition(string lidId)
	{
		int num = 0;
		while (num < this.LidButtonDefinitions.Length)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(lidId, this.LidButtonDefinitions[num].ModelObjectName))
			{
				return this.LidButtonDefinitions[num];
			}
			num++;
		}
		return null;
	}

	internal FieldCatalog.FieldDefinition FindNodeFieldDefinition(string name)
	{
		// The IB_ definitions come after the base catalog and the LU_ entries, so only that range
		// is searched.
		int num = FieldCatalog.GetSubcatchmentFields().Length + this.formMain.GetProject().Lists[27].Count;
		int num2 = num;
		num2 += this.formMain.GetProject().Lists[26].Count;
		while (num < num2)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.FieldDefinitions[num].CaptionText))
			{
				return this.FieldDefinitions[num];
			}
			num++;
		}
		return null;
	}

	internal FieldCatalog.FieldDefinition FindLidUsageDefinition(string name)
	{
		int num = FieldCatalog.GetSubcatchmentFields().Length;
		int num2 = num;
		num2 += this.formMain.GetProject().Lists[27].Count;
		while (num < num2)
		{
			FieldCatalog.FieldDefinition result = this.FieldDefinitions[num];
			if (name == result.CaptionText && result.ShortName.StartsWith(ProjectLayerSync.LidUsagePrefix))
			{
				return result;
			}
			num++;
		}
		return null;
	}

	internal TatukGIS.NDK.TGIS_Point GetShapeCentroid(string objectId)
	{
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
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				return this.formMain.struct37_0[layerIndex].method_12(objectId);
			}
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// Node layers are 0 to 2 for EPANET and 1 to 4 for SWMM. The first match wins.
	/// </summary>
	internal TatukGIS.NDK.TGIS_Shape FindShapeInAnyLayer(string objectId)
	{
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				int num;
				int num2;
				if (this.formMain.IsEpanetEngine())
				{
					num = 0;
					num2 = 2;
				}
				else
				{
					num = 1;
					num2 = 4;
				}
				for (int i = num; i <= num2; i++)
				{
					TatukGIS.NDK.TGIS_Shape tgis_Shape = (null != this.formMain.struct37_0) ? this.formMain.struct37_0[i].method_12(objectId) : null;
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

	internal TatukGIS.NDK.TGIS_Shape FindShapeByIndex(int layerIndex, string objectId)
	{
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				if (layerIndex >= 0 && layerIndex < this.formMain.struct37_0.Length)
				{
					return this.formMain.struct37_0[layerIndex].method_12(objectId);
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
	/// Link layers are 3 to 5 for EPANET and 5 to 9 for SWMM.
	/// </summary>
	internal TatukGIS.NDK.TGIS_Shape FindShapeInLinkLayers(string objectId)
	{
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				int num;
				int num2;
				if (this.formMain.IsEpanetEngine())
				{
					num = 3;
					num2 = 5;
				}
				else
				{
					num = 5;
					num2 = 9;
				}
				for (int i = num; i <= num2; i++)
				{
					TatukGIS.NDK.TGIS_Shape tgis_Shape = this.formMain.struct37_0[i].method_12(objectId);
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

	internal TatukGIS.NDK.TGIS_Shape FindShapeInLayerByMode(string objectId)
	{
		TatukGIS.NDK.TGIS_Shape result = null;
		try
		{
			if (!string.IsNullOrEmpty(objectId))
			{
				if (this.formMain.IsEpanetEngine())
				{
					result = this.formMain.struct37_0[3].method_12(objectId);
				}
				else
				{
					result = this.formMain.struct37_0[5].method_12(objectId);
				}
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Reloads an existing model object from its shape's attributes. Objects that aren't found are
	/// left alone. The EPANET path is handled by ApplyNodeValues.
	/// </summary>
	public void AssignShapeToObject(int objectType, TatukGIS.NDK.TGIS_Shape shape)
	{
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
	/// The name is trimmed before the lookup, and a null shape makes Trim throw. Types 3 to 5 call
	/// into the link without a null check.
	/// </summary>
	internal bool ApplyNodeValues(TatukGIS.NDK.TGIS_Shape shape, int objectType)
	{
		bool flag = false;
		TBaseProject tbaseProject = this.formMain.GetActiveProject();
		string tid = (shape != null) ? ShapeExtensions.GetName(shape) : null;
		tid = tid.Trim();
		switch (objectType)
		{
		case 0:
		{
			TBaseNode tbaseNode = tbaseProject.vmethod_11(0, tid);
			flag = this.ApplyEpanetNodeFields(shape, tbaseNode, ModelConstants.JunctionColumnList());
			break;
		}
		case 1:
		{
			TBaseNode tbaseNode = tbaseProject.vmethod_11(1, tid);
			flag = this.ApplyEpanetNodeFields(shape, tbaseNode, ModelConstants.ReservoirColumnList());
			break;
		}
		case 2:
		{
			TBaseNode tbaseNode = tbaseProject.vmethod_11(2, tid);
			flag = this.ApplyEpanetNodeFields(shape, tbaseNode, ModelConstants.TankColumnList());
			break;
		}
		case 3:
		{
			TLink tlink = tbaseProject.FindLink(3, tid);
			flag = tlink.LoadFromShapeWithFields(shape, ModelConstants.PipeColumnList());
			break;
		}
		case 4:
		{
			TLink tlink = tbaseProject.FindLink(4, tid);
			flag = tlink.LoadFromShapeWithFields(shape, ModelConstants.PumpColumnList());
			break;
		}
		case 5:
		{
			TLink tlink = tbaseProject.FindLink(5, tid);
			flag = tlink.LoadFromShapeWithFields(shape, ModelConstants.ValveColumnList());
			break;
		}
		}
		return flag;
	}

	public void OffsetShapeGeometry(TatukGIS.NDK.TGIS_Shape shape, double offsetX, double offsetY)
	{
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
		List<TatukGIS.NDK.TGIS_Point>[] array = new List<TatukGIS.NDK.TGIS_Point>[numParts];
		numParts = 0;
		while (numParts < array.Length)
		{
			array[numParts] = new List<TatukGIS.NDK.TGIS_Point>();
			int partSize = shape.GetPartSize(numParts);
			for (int i = 0; i < partSize; i++)
			{
				TatukGIS.NDK.TGIS_Point item = shape.GetPoint(numParts, i);
				item.X += offsetX;
				item.Y += offsetY;
				array[numParts].Add(item);
			}
			numParts++;
		}
		shape.Reset();
		for (int i = 0; i < array.Length; i++)
		{
			shape.AddPart();
			int count = array[i].Count;
			for (numParts = 0; numParts < count; numParts++)
			{
				shape.AddPoint(array[i][numParts]);
			}
		}
		shape.Unlock();
		if (this.formMain.method_10().IsEnabled && ((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name == this.formMain.method_10().PointsLayerName)
		{
			this.formMain.method_10().UpdateShapeAttributes(shape);
		}
	}

	/// <summary>
	/// Copies the shape's attribute values into the subcatchment, then writes the LID count back to
	/// the shape. It returns false when the shape or subcatchment is null, or when any step throws;
	/// the exception text is written to the console.
	/// </summary>
	public bool SyncSubcatchmentFields(TatukGIS.NDK.TGIS_Shape shape, TSubcatch subcatch)
	{
		if (shape != null && subcatch != null)
		{
			try
			{
				subcatch.ID = ShapeExtensions.GetName(shape);
				// Indices 3 to 22 of FieldDefinitions are the subcatchment's own columns. Index 3
				// goes to the notes, and every other index goes to the matching slot of Data.
				for (int i = 3; i <= 22; i++)
				{
					string text = AppHelpers.GetShapeFieldString(shape, this.FieldDefinitions[i].GetLayerFieldName());
					// An empty value in column 5 or 6 becomes "*", so those two slots are never
					// left blank.
					if (string.IsNullOrEmpty(text) && (i == 5 || i == 6))
					{
						text = "*";
					}
					if (i == 3)
					{
						if (subcatch.GeneralNotes != text)
						{
							subcatch.GeneralNotes = text;
						}
						subcatch.method_3();
					}
					else
					{
						subcatch.Data[i] = text;
					}
				}
				subcatch.LinkToOutfall(this.formMain.GetProject());
				// Entry 23 of the base catalog holds the LID count. The count is written only when
				// it differs from the stored text, which avoids marking an unchanged shape as
				// edited.
				string name = FieldCatalog.GetSubcatchmentFields()[23].GetLayerFieldName();
				string text2;
				if (subcatch.LIDs != null && subcatch.LIDs.Count > 0)
				{
					int num = subcatch.LIDs.Count;
					text2 = num.ToString();
				}
				else
				{
					text2 = "0";
				}
				if (AppHelpers.GetShapeFieldString(shape, name) != text2)
				{
					shape.SetField(name, text2);
				}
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

	/// <summary>
	/// Converts a value between the two ways of writing "no value", depending on the version
	/// number. Only field indices 9 and above are touched. At version 51006 or later, empty text
	/// and -99 both become "*". Below that version, "*" and -99 both become empty text. Any other
	/// value is returned unchanged.
	/// </summary>
	internal static string NormalizeFieldValue(string value, int fieldIndex, double version)
	{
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

	/// <summary>
	/// Resets LID fields 35 to 47. Fields 35 and 36 are cleared to empty text, 37 to 42 are set to
	/// 0, and 43 to 46 are set to -99, the value NormalizeFieldValue treats as missing. The two
	/// equation fields are cleared as well.
	/// </summary>
	public void ClearLidFields(TatukGIS.NDK.TGIS_Shape shape, bool refresh)
	{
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
		for (int i = 0; i < FormInletUsage.GetInletProperties().Length; i++)
		{
			string text = FormInletUsage.GetInletProperties()[i].GetLayerFieldName();
			if (FormInletUsage.GetInletProperties()[i].LayerFieldType == TatukGIS.NDK.TGIS_FieldType.String)
			{
				this.formMain.SetShapeAttribute(shape, text, "", false, null, false);
			}
			else
			{
				this.formMain.SetShapeAttribute(shape, text, 0, false, null, false);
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
		try
		{
			if (this.formMain.GetProject() == null)
			{
				return;
			}
			TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
			if (tgis_LayerVector == null)
			{
				return;
			}
			ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("2638"), this.formMain.struct37_0[0].method_0(), false);
			foreach (NamedShapeRef shapeRef in this.formMain.struct37_0[0].method_1().Values)
			{
				TatukGIS.NDK.TGIS_Shape tgis_Shape = tgis_LayerVector.GetShape(shapeRef.Uid);
				if (tgis_Shape != null)
				{
					tgis_Shape = tgis_Shape.MakeEditable();
					TSubcatch tsubcatch = this.formMain.GetProject().FindSubcatch(shapeRef.Name);
					if (tsubcatch != null)
					{
						tsubcatch.LoadInfiltration(tgis_Shape);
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
		TatukGIS.NDK.TGIS_Shape tgis_Shape = node.CreateShape(layer);
		if (tgis_Shape == null)
		{
			return;
		}
		this.ApplyShapeProperties(tgis_Shape, null);
		node.WriteShapeFields(tgis_Shape, null);
		int objType = node.ObjType;
		this.formMain.struct37_0[objType].method_7(tgis_Shape, node.ID);
	}

	private bool ApplyEpanetNodeFields(TatukGIS.NDK.TGIS_Shape shape, TBaseNode node, FieldCatalog.FieldDefinition[] definitions)
	{
		try
		{
			if (shape != null && node != null)
			{
				node.ID = ShapeExtensions.GetName(shape);
				// Columns 0 to 2 are skipped. Columns with an empty field name have no layer field
				// to read.
				for (int i = 3; i < definitions.Length; i++)
				{
					string text = definitions[i].GetLayerFieldName();
					if (text != "")
					{
						string value = AppHelpers.GetShapeFieldString(shape, text);
						node.Data[i] = value;
					}
				}
				PCSWMM.EPANET.TJunc junc = node as PCSWMM.EPANET.TJunc;
				if (junc != null)
				{
					// Data slots 6 and 7 are copied into the first demand entry so that it keeps
					// matching the junction's base demand and pattern.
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

	/// <summary>
	/// Fields are reset to catalog defaults before the node writes its own values, so fields the
	/// node doesn't set keep their defaults. The index table position is the object type minus 3.
	/// </summary>
	internal void UpdateNodeShape(TatukGIS.NDK.TGIS_LayerVector layer, TNode node, List<TField> fields)
	{
		TatukGIS.NDK.TGIS_Shape tgis_Shape = node.CreateShape(layer);
		if (tgis_Shape == null)
		{
			return;
		}
		this.ApplyShapeProperties(tgis_Shape, fields);
		this.ResetNodeFields(tgis_Shape);
		node.WriteShapeFields(tgis_Shape, fields);
		int index = node.ObjType - 3;
		this.formMain.struct37_0[index].method_7(tgis_Shape, node.ID);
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
			string text = FieldCatalog.GetNodeInflowFields()[i].GetLayerFieldName();
			string value = FieldCatalog.InflowDefaults[i];
			if (text != "")
			{
				this.formMain.SetShapeAttribute(shape, text, value, false, null, false);
			}
		}
	}

	/// <summary>
	/// Project lists 4 to 7 hold nodes, and their shapes are found at layer index (list - 3).
	/// </summary>
	internal void RefreshNodeValues()
	{
		for (int i = 4; i <= 7; i++)
		{
			int obj = i - 3;
			foreach (KeyValuePair<string, TObject> keyValuePair in this.formMain.GetProject().Lists[i])
			{
				string key = keyValuePair.Key;
				TatukGIS.NDK.TGIS_Shape tgis_Shape = this.formMain.FindShape(obj, key);
				if (tgis_Shape != null)
				{
					((TNode)keyValuePair.Value).WriteInflowFields(tgis_Shape, null);
				}
			}
		}
	}

	internal const string LidUsagePrefix = "LU_";

	internal const string InletPrefix = "IB_";

	internal const string LidDrainPrefix = "LD_";

	internal const string ErrorPrefix = "ER_";

	internal const string TerminalPrefix = "TE_";

	private static string titleEditorCaption;

	private static string tooManyFieldsMessage;

	private static string lidFieldNameFormat;

	private static string lidFieldLabelFormat;

	private static string flagSettingKey;

	private static string profileSettingKey;

	private static string flowUnits;

	private static string volumeUnits;

	private static string depthUnits;

	internal static string DefaultProjectTitle;

	private FormMain formMain;

	internal FieldCatalog.FieldDefinition[] FieldDefinitions;

	internal string[] FieldStates;

	internal FieldCatalog.FieldDefinition[] LidDrainDefinitions;

	internal string[] LidFieldNames;

	internal string[] LidFieldLabels;

	internal string[,] LidFieldDefaults;

	internal FieldCatalog.FieldDefinition[] LidButtonDefinitions;

	internal string[] PendingFieldNames;

	internal string[] PendingFieldLabels;

	/// <summary>
	/// Remembers the rule count when the form opens. On close it reports the old count and the new
	/// count to the caller.
	/// </summary>
	private sealed class ControlFormClosedHandler
	{
		internal void OnControlFormClosed(object sender, FormClosedEventArgs e)
		{
			if (this.Owner.formMain.GetActiveProject() != null)
			{
				int num = this.Owner.formMain.GetActiveProject().ControlRules.Count;
				this.RulesChanged(this.RuleCount, num);
				this.Owner.formMain.Activate();
			}
		}

		public ProjectLayerSync Owner;

		public Action<int, int> RulesChanged;

		public int RuleCount;
	}
}
