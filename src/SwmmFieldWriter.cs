/*
 * Writes one edited value, given as a column number plus text, into the matching field of a
 * hydrology model object, returning whether anything was stored. Plain objects such as rain gages,
 * pollutants, land uses, snowpacks, LID definitions and climatology data get the string put
 * straight into an array slot or property. Subcatchments, nodes and links instead go through
 * SetSubcatchField, SetNodeField or ApplyLinkValue. Each of those finds the object's map shape,
 * lets the user decline if the layer field is an expression, writes the shape attribute, and only
 * then updates the object and requests an attribute refresh. Column numbers become data indices
 * through switch tables, and unmapped columns return false.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.IO;
using LyrProp = PCSWMM.LyrProp;

internal class SwmmFieldWriter
{
	/// <summary>
	/// Columns 1–7 map to Data slots 5, 6, 7, 8, 10, 13 and 14. Slots 9, 11 and 12 cannot be
	/// reached from here. Column 5 writes Data[10], and any other column returns false with nothing
	/// changed.
	/// </summary>
	internal static bool SetRaingageField(TRaingage raingage, int column, string value)
	{
		bool result = false;
		switch (column)
		{
		case 1:
			raingage.Data[5] = value;
			result = true;
			break;
		case 2:
			raingage.Data[6] = value;
			result = true;
			break;
		case 3:
			raingage.Data[7] = value;
			result = true;
			break;
		case 4:
			raingage.Data[8] = value;
			result = true;
			break;
		case 5:
			raingage.Data[10] = value;
			result = true;
			break;
		case 6:
			raingage.Data[13] = value;
			result = true;
			break;
		case 7:
			raingage.Data[14] = value;
			result = true;
			break;
		}
		return result;
	}

	/// <summary>
	/// The column is used directly as the Data index, with no mapping or range check. Column 3
	/// writes Data[3], and the method returns true whenever the assignment does not throw.
	/// </summary>
	internal static bool SetAquiferField(TAquifer aquifer, int column, string value)
	{
		aquifer.Data[column] = value;
		return true;
	}

	internal static bool SetSubcatchGroundwaterField(TSubcatch subcatch, int column, string value)
	{
		// Converts the 1-based column to a 0-based GWData index: column 1 writes GWData[0].
		// Columns past the array length, or 0 and below, return false.
		column--;
		if (column >= 0 && column < subcatch.GWData.Length)
		{
			subcatch.GWData[column] = value;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Columns 1–8 map to Data indices 5, 6, 7, 10, 8, 9, 18 and 22, so columns 4–6 do not follow
	/// index order. The subcatchment field catalog entry at the same index names the layer
	/// attribute to update.
	/// </summary>
	internal static bool SetSubcatchMainField(TSubcatch subcatch, int column, string value)
	{
		int dataIndex = -1;
		bool result = false;
		switch (column)
		{
		case 1:
			dataIndex = 5;
			break;
		case 2:
			dataIndex = 6;
			break;
		case 3:
			dataIndex = 7;
			break;
		case 4:
			dataIndex = 10;
			break;
		case 5:
			dataIndex = 8;
			break;
		case 6:
			dataIndex = 9;
			break;
		case 7:
			dataIndex = 18;
			break;
		case 8:
			dataIndex = 22;
			break;
		}
		// -1 marks an unmapped column. Every mapped index is positive, so the > 0 test is enough.
		if (dataIndex > 0)
		{
			result = SetSubcatchField(subcatch, FieldCatalog.GetSubcatchmentFields()[dataIndex], dataIndex, value, -1, false);
		}
		return result;
	}

	/// <summary>
	/// Parameter columns 1–7 map to consecutive Data indices 11–17, which is the column plus 10.
	/// Column 4 writes index 14 through the shared subcatchment path.
	/// </summary>
	internal static bool SetSubcatchParameterField(TSubcatch subcatch, int column, string value)
	{
		int dataIndex = -1;
		bool result = false;
		switch (column)
		{
		case 1:
			dataIndex = 11;
			break;
		case 2:
			dataIndex = 12;
			break;
		case 3:
			dataIndex = 13;
			break;
		case 4:
			dataIndex = 14;
			break;
		case 5:
			dataIndex = 15;
			break;
		case 6:
			dataIndex = 16;
			break;
		case 7:
			dataIndex = 17;
			break;
		}
		if (dataIndex > 0)
		{
			result = SetSubcatchField(subcatch, FieldCatalog.GetSubcatchmentFields()[dataIndex], dataIndex, value, -1, false);
		}
		return result;
	}

	/// <summary>
	/// The column-to-field table depends on the subcatchment's current infiltration model, read
	/// from GetInfilModelIndex. Model 2 has three value columns and then the model name. Models 0
	/// and 3 have five value columns using indices 25–29. Models 1 and 4 use 30–32. For example,
	/// model 0 with column 4 becomes 3 after the decrement and selects field 28.
	/// </summary>
	internal static bool SetSubcatchInfiltrationField(TSubcatch subcatch, int column, string value)
	{
		int dataIndex = -1;
		bool result = false;
		bool isModelName = false;
		int modelIndex = subcatch.GetInfilModelIndex(null);
		// From here on, the column is 0-based. The same number is later used as the InfilData
		// position.
		column--;
		switch (modelIndex)
		{
		case 2:
			switch (column)
			{
			case 0:
				dataIndex = 33;
				break;
			case 1:
				dataIndex = 31;
				break;
			case 2:
				dataIndex = 28;
				break;
			case 3:
				isModelName = true;
				break;
			}
			break;
		case 0:
		case 3:
			switch (column)
			{
			case 0:
				dataIndex = 25;
				break;
			case 1:
				dataIndex = 26;
				break;
			case 2:
				dataIndex = 27;
				break;
			case 3:
				dataIndex = 28;
				break;
			case 4:
				dataIndex = 29;
				break;
			case 5:
				isModelName = true;
				break;
			}
			break;
		case 1:
		case 4:
			switch (column)
			{
			case 0:
				dataIndex = 30;
				break;
			case 1:
				dataIndex = 31;
				break;
			case 2:
				dataIndex = 32;
				break;
			case 3:
				isModelName = true;
				break;
			}
			break;
		}
		if (dataIndex > 0)
		{
			// The 0-based column is passed as infilIndex, and SetSubcatchField checks infilIndex
			// first. So the value lands in InfilData[column], not Data[dataIndex], and dataIndex
			// only picks the layer field. isModelName is always false on this branch.
			result = SetSubcatchField(subcatch, FieldCatalog.GetSubcatchmentFields()[dataIndex], dataIndex, value, column, isModelName);
		}
		else if (isModelName)
		{
			// The model-name cell may hold several quoted fields, and only the last one is kept.
			// With dataIndex and infilIndex both -1, SetSubcatchField stores the result in
			// InfilModel.
			List<string> list = new List<string>();
			int index = 0;
			AppHelpers.SplitQuotedFields(value, ref list, ref index);
			if (list.Count > 1)
			{
				value = list[list.Count - 1];
			}
			result = SetSubcatchField(subcatch, FieldCatalog.InfiltrationModelField, -1, value, -1, isModelName);
		}
		return result;
	}

	/// <summary>
	/// This is the shared write path for subcatchments. If the shape is missing, it shows a message
	/// and returns false before anything changes. If an expression field is declined, it also
	/// returns false unchanged. Otherwise the shape attribute is written first, then at most one
	/// object slot. Callers that pass -1, -1 and false change only the layer attribute and then
	/// update their own structures, as the land-use, loading, flow-equation and seasonal-pattern
	/// setters do.
	/// </summary>
	private static bool SetSubcatchField(TSubcatch subcatch, FieldCatalog.FieldDefinition field, int dataIndex, string value, int infilIndex, bool isInfilModel = false)
	{
		TatukGIS.NDK.TGIS_Shape shape = null;
		FormMain mainForm = AppContext.MainForm;
		shape = mainForm.gclass27_0.FindSubcatchShape(subcatch.ID);
		if (shape == null)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3671"), subcatch.ID, AppConstants.DisplayLabels()[0]), System.Windows.Forms.MessageBoxIcon.Hand);
			return false;
		}
		string fieldName = field.GetLayerFieldName();
		LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(shape.Layer);
		LyrProp.TField tfield = config.GetFieldFromDictionary(fieldName);
		// A field with no dictionary entry does not block the write here. Only an expression field
		// whose change is not confirmed stops it.
		if (tfield != null && tfield.IsExpression && !tfield.ConfirmWidthExpression(config))
		{
			return false;
		}
		List<LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName);
		// Passes the fields linked to this attribute, and whether there are any, along with the
		// new value.
		mainForm.SetShapeAttribute(shape, fieldName, value, list.Count > 0, list, false);
		// The order of checks is the rule: a non-negative infilIndex wins over dataIndex, and
		// dataIndex wins over the model-name flag.
		if (infilIndex >= 0)
		{
			subcatch.InfilData[infilIndex] = value;
		}
		else if (dataIndex >= 0)
		{
			subcatch.Data[dataIndex] = value;
		}
		else if (isInfilModel)
		{
			subcatch.InfilModel = value;
		}
		mainForm.RefreshAttributesAsync();
		return true;
	}

	/// <summary>
	/// Works like SetSubcatchField, but takes the shape from the node. layerType is used both for
	/// the error label and for the expression confirmation. A dataIndex of -1 writes only the layer
	/// attribute, leaving node.Data to the caller's own structure.
	/// </summary>
	internal static bool SetNodeField(int layerType, TBaseNode node, FieldCatalog.FieldDefinition field, int dataIndex, string value)
	{
		TatukGIS.NDK.TGIS_Shape shape = null;
		FormMain mainForm = AppContext.MainForm;
		shape = ((node != null) ? node.GetShape() : null);
		if (shape == null)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3671"), node?.ID, mainForm.GetShortNameAt(layerType)), System.Windows.Forms.MessageBoxIcon.Hand);
			return false;
		}
		string fieldName = field.GetLayerFieldName();
		LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(shape.Layer);
		LyrProp.TField tfield = config.GetFieldFromDictionary(fieldName);
		// If the user does not confirm changing an expression field, both the shape and the node
		// stay as they were.
		if (tfield.IsExpression && !tfield.ConfirmChange(config, layerType))
		{
			return false;
		}
		// Indices 1 and 2 first go through ShapeMeasures.SetNodeCoordinate. If that returns false,
		// the method returns before any attribute or Data write.
		if (dataIndex == 1 || dataIndex == 2)
		{
			if (!ShapeMeasures.SetNodeCoordinate(shape, node, dataIndex, value))
			{
				return false;
			}
		}
		List<LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName);
		mainForm.SetShapeAttribute(shape, fieldName, value, list.Count > 0, list, false);
		if (dataIndex >= 0)
		{
			node.Data[dataIndex] = value;
		}
		mainForm.RefreshAttributesAsync();
		return true;
	}

	/// <summary>
	/// link.ObjType picks the layer type and field catalog: 8 uses layer 5 with conduit fields, 10
	/// uses layer 7 with orifice fields, and 11 uses layer 8 with weir fields. Any other type
	/// leaves dataIndex at -1 and returns false.
	/// </summary>
	internal static bool SetLinkTypeField(TLink link, string shapeName, int column, string value)
	{
		int dataIndex = -1;
		bool result = false;
		int layerType = -1;
		FieldCatalog.FieldDefinition[] fields = null;
		if (link.ObjType == 8)
		{
			layerType = 5;
			fields = FieldCatalog.ConduitFields();
			// The cross-section shape code redirects two columns. Column 2 goes to 22 for code 5,
			// to 26 for code 6, and to 17 otherwise. Column 3 goes to 23 for code 24, and to 18
			// otherwise.
			int shapeCode = FormXsect.FindShapeIndex(shapeName);
			switch (column)
			{
			case 1:
				dataIndex = 16;
				break;
			case 2:
				if (shapeCode == 5)
				{
					dataIndex = 22;
				}
				else if (shapeCode == 6)
				{
					dataIndex = 26;
				}
				else
				{
					dataIndex = 17;
				}
				break;
			case 3:
				if (shapeCode == 24)
				{
					dataIndex = 23;
				}
				else
				{
					dataIndex = 18;
				}
				break;
			case 4:
				dataIndex = 19;
				break;
			case 5:
				dataIndex = 20;
				break;
			case 6:
				dataIndex = 21;
				break;
			case 7:
				dataIndex = 24;
				break;
			}
		}
		else if (link.ObjType == 10)
		{
			layerType = 7;
			fields = FieldCatalog.OrificeFields();
			switch (column)
			{
			case 1:
				dataIndex = 6;
				break;
			case 2:
				dataIndex = 7;
				break;
			case 3:
				dataIndex = 8;
				break;
			}
		}
		else if (link.ObjType == 11)
		{
			layerType = 8;
			fields = FieldCatalog.WeirFields();
			switch (column)
			{
			case 1:
			{
				// The input is uppercased and compared with WeirShapeKeywords, and the stored
				// value becomes a WeirTypeKeywords entry. A match on the first shape keyword asks
				// the user to choose among type keywords 0, 1 and 4.
				value = value.ToUpper();
				if (value == FieldCatalog.WeirShapeKeywords[0])
				{
					TaskDialog dialog = new TaskDialog(null);
					dialog.AddButton(101, null, FieldCatalog.WeirTypeKeywords[0]);
					dialog.AddButton(102, null, FieldCatalog.WeirTypeKeywords[1]);
					dialog.AddButton(103, null, FieldCatalog.WeirTypeKeywords[4]);
					dialog.ConfigureDialog("Pull values", Localizer2.GetLocalizedString("3123") + AppConstants.ColonSeparator(), Nevron.UI.WinForm.Controls.TaskDialogButtons.Cancel, 101);
					// Any result other than 101–103, such as cancel, leaves dataIndex at -1, so
					// nothing is written.
					int choice = dialog.ShowDialog();
					if (choice == 101)
					{
						value = FieldCatalog.WeirTypeKeywords[0];
						dataIndex = 5;
					}
					else if (choice == 102)
					{
						value = FieldCatalog.WeirTypeKeywords[1];
						dataIndex = 5;
					}
					else if (choice == 103)
					{
						value = FieldCatalog.WeirTypeKeywords[4];
						dataIndex = 5;
					}
				}
				else
				{
					// Translates the shape keyword at position i into the type keyword at the same
					// position. With no match, dataIndex stays -1 and the method returns false.
					for (int i = 0; i < FieldCatalog.WeirShapeKeywords.Length; i++)
					{
						if (!(FieldCatalog.WeirShapeKeywords[i] == value))
						{
							continue;
						}
						value = FieldCatalog.WeirTypeKeywords[i];
						dataIndex = 5;
						break;
					}
				}
				break;
			}
			case 2:
				dataIndex = 6;
				break;
			case 3:
				dataIndex = 7;
				break;
			// Columns 4 and 5 both write slot 8, so whichever is applied last wins.
			case 4:
			case 5:
				dataIndex = 8;
				break;
			}
		}
		if (dataIndex > 0)
		{
			// The catalog for the link's type is indexed with the same number used for link.Data.
			result = ApplyLinkValue(layerType, link, fields[dataIndex], dataIndex, value, false);
		}
		return result;
	}

	/// <summary>
	/// Shared write path for links. With isInlet set, the value goes to link.Inlet.Data and the
	/// endpoint logic is skipped. Otherwise indices 1 and 2 reconnect the link through
	/// ShapeMeasures.ReconnectLink. On failure it shows the returned error text and stops before
	/// the attribute write. On success it redraws the viewer.
	/// </summary>
	internal static bool ApplyLinkValue(int layerType, TLink link, FieldCatalog.FieldDefinition field, int dataIndex, string value, bool isInlet = false)
	{
		TatukGIS.NDK.TGIS_Shape shape = null;
		FormMain mainForm = AppContext.MainForm;
		shape = ((link != null) ? link.GetLinkShape() : null);
		if (shape == null)
		{
			string text = string.Format(Localizer2.GetLocalizedString("3671"), link.ID, mainForm.GetShortNameAt(layerType));
			FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
			return false;
		}
		string fieldName = field.GetLayerFieldName();
		LyrProp.TField tfield = VectorLayerExtensions.GetOrCreateLayerWrapper(shape.Layer).GetFieldFromDictionary(fieldName);
		// If clearing the expression is not confirmed, the shape and link stay as they were.
		if (tfield.IsExpression && !tfield.ConfirmClearExpression(layerType))
		{
			return false;
		}
		if (!isInlet)
		{
			if (dataIndex == 1 || dataIndex == 2)
			{
				if (!ShapeMeasures.ReconnectLink(shape, mainForm.AdjustTypeIndex(layerType), link.ID, dataIndex, value, out string errorText))
				{
					FormMessage.ShowTextWithIcon(errorText, System.Windows.Forms.MessageBoxIcon.Hand);
					return false;
				}
				mainForm.RefreshViewer();
			}
		}
		List<LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName);
		mainForm.SetShapeAttribute(shape, fieldName, value, list.Count > 0, list, false);
		if (isInlet)
		{
			link.Inlet.Data[dataIndex] = value;
		}
		else
		{
			link.Data[dataIndex] = value;
		}
		mainForm.RefreshAttributesAsync();
		return true;
	}

	/// <summary>
	/// Always uses conduit layer 5 and the conduit catalog, whatever the link's ObjType. Columns
	/// 1–5 map to indices 11, 12, 13, 15 and 14.
	/// </summary>
	internal static bool SetLinkSecondaryField(TLink link, int column, string value)
	{
		int dataIndex = -1;
		bool result = false;
		switch (column)
		{
		case 1:
			dataIndex = 11;
			break;
		case 2:
			dataIndex = 12;
			break;
		case 3:
			dataIndex = 13;
			break;
		case 4:
			dataIndex = 15;
			break;
		case 5:
			dataIndex = 14;
			break;
		}
		if (dataIndex > 0)
		{
			result = ApplyLinkValue(5, link, FieldCatalog.ConduitFields()[dataIndex], dataIndex, value, false);
		}
		return result;
	}

	/// <summary>
	/// Writes directly into the pollutant with no map layer involved. Columns 1–4 keep their
	/// number, columns 5–8 go to 7–10, and columns 9 and 10 go to 5 and 6.
	/// </summary>
	internal static bool SetPollutantField(TPollutant pollutant, int column, string value)
	{
		int dataIndex = -1;
		bool result = false;
		switch (column)
		{
		case 1:
			dataIndex = 1;
			break;
		case 2:
			dataIndex = 2;
			break;
		case 3:
			dataIndex = 3;
			break;
		case 4:
			dataIndex = 4;
			break;
		case 5:
			dataIndex = 7;
			break;
		case 6:
			dataIndex = 8;
			break;
		case 7:
			dataIndex = 9;
			break;
		case 8:
			dataIndex = 10;
			break;
		case 9:
			dataIndex = 5;
			break;
		case 10:
			dataIndex = 6;
			break;
		}
		if (dataIndex > 0)
		{
			pollutant.Data[dataIndex] = value;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Columns 1–3 go to Data 0–2. The later test is &gt;= 0 because index 0 is a valid target
	/// here.
	/// </summary>
	internal static bool SetLanduseField(TLanduse landuse, int column, string value)
	{
		int dataIndex = -1;
		bool result = false;
		switch (column)
		{
		case 1:
			dataIndex = 0;
			break;
		case 2:
			dataIndex = 1;
			break;
		case 3:
			dataIndex = 2;
			break;
		}
		if (dataIndex >= 0)
		{
			landuse.Data[dataIndex] = value;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// The source is looked up by pollutant name before the column is checked. Column 2 writes
	/// BuildupData[0], and columns below 2 return false.
	/// </summary>
	internal static bool SetLanduseBuildupField(TLanduse landuse, string pollutantName, int column, string value)
	{
		bool result = false;
		TNonpointSource source = landuse.GetOrAddNonpointSource(pollutantName);
		int index = column - 2;
		if (source != null && index >= 0)
		{
			source.BuildupData[index] = value;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Same mapping as the buildup setter, but into WashoffData: column 4 writes WashoffData[2].
	/// </summary>
	internal static bool SetLanduseWashoffField(TLanduse landuse, string pollutantName, int column, string value)
	{
		bool result = false;
		TNonpointSource source = landuse.GetOrAddNonpointSource(pollutantName);
		int index = column - 2;
		if (source != null && index >= 0)
		{
			source.WashoffData[index] = value;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Land-use attribute fields sit in gclass38_0 directly after the fixed subcatchment fields,
	/// one per entry in project list 27. For example, with 40 fixed fields and 3 land uses, indices
	/// 40–42 are searched by caption, ignoring case and surrounding spaces. Only a land use already
	/// present in subcatch.LandUses is updated.
	/// </summary>
	internal static bool SetSubcatchLandUsePercent(TSubcatch subcatch, string landuseName, string value)
	{
		int end;
		bool result = false;
		TSubcatch.TCoverage coverage;
		FieldCatalog.FieldDefinition field = null;
		FormMain mainForm = AppContext.MainForm;
		end = FieldCatalog.GetSubcatchmentFields().Length + mainForm.GetProject().Lists[27].Count;
		int index = FieldCatalog.GetSubcatchmentFields().Length;
		while (index < end)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.gclass27_0.gclass38_0[index].CaptionText, landuseName))
			{
				field = mainForm.gclass27_0.gclass38_0[index];
				break;
			}
			index++;
		}
		if (field == null)
		{
			return false;
		}
		index = 0;
		while (index < subcatch.LandUses.Count)
		{
			coverage = subcatch.LandUses[index];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(coverage.landuseName, landuseName))
			{
				// Percent is assigned before SetSubcatchField runs. It is not undone if that call
				// returns false.
				coverage.Percent = value;
				result = SetSubcatchField(subcatch, field, -1, value, -1, false);
				break;
			}
			index++;
		}
		return result;
	}

	/// <summary>
	/// Pollutant loading fields follow the land-use block, one per entry in list 26. With 40 fixed
	/// fields, 3 land uses and 2 pollutants, indices 43–44 are searched. The subcatchment must
	/// already list the pollutant in Loadings.
	/// </summary>
	internal static bool SetSubcatchPollutantLoading(TSubcatch subcatch, string pollutantName, string value)
	{
		int index;
		int end;
		bool result = false;
		TSubcatch.TLoadings loadings;
		FieldCatalog.FieldDefinition field = null;
		FormMain mainForm = AppContext.MainForm;
		end = FieldCatalog.GetSubcatchmentFields().Length + mainForm.GetProject().Lists[27].Count;
		index = end;
		end += mainForm.GetProject().Lists[26].Count;
		while (index < end)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.gclass27_0.gclass38_0[index].CaptionText, pollutantName))
			{
				field = mainForm.gclass27_0.gclass38_0[index];
				break;
			}
			index++;
		}
		if (field == null)
		{
			return false;
		}
		index = 0;
		while (index < subcatch.Loadings.Count)
		{
			loadings = subcatch.Loadings[index];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(loadings.PollutName, pollutantName))
			{
				loadings.Loadings = value;
				result = SetSubcatchField(subcatch, field, -1, value, -1, false);
				break;
			}
			index++;
		}
		return result;
	}

	/// <summary>
	/// The surface is found by prefix match against SnowPackSurfaceKeywords, and column 2 becomes
	/// index 0. Surface 0 sends indices 6 and above to FracPlowable. Surfaces 1 and 2 accept
	/// indices 0–6 only. Surface 3 writes Plowing for indices 0–6. Any other surface returns false.
	/// </summary>
	internal static bool SetSnowpackField(TSnowpack snowpack, string surfaceName, int column, string value)
	{
		bool result = false;
		int index = column - 2;
		int surface = AppHelpers.FindPrefixIndex(surfaceName, FieldCatalog.SnowPackSurfaceKeywords, 7);
		if (surface < 0 || index < 0)
		{
			return false;
		}
		switch (surface)
		{
		case 0:
			if (index >= 6)
			{
				snowpack.FracPlowable = value;
			}
			else
			{
				snowpack.Data[surface, index] = value;
			}
			result = true;
			break;
		case 1:
		case 2:
			if (index < 7)
			{
				snowpack.Data[surface, index] = value;
				result = true;
			}
			break;
		case 3:
			result = true;
			if (index < 6)
			{
				snowpack.Plowing[index] = value;
			}
			else if (index == 6)
			{
				snowpack.Plowing[index] = value;
			}
			else
			{
				result = false;
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// tokens[1] names the layer, matched in uppercase against LidSection.LayerKeywords, and column
	/// 2 becomes index 0. Layers 0–5 each write their own array.
	/// </summary>
	internal static bool SetLidLayerField(LidSection.TLID lid, string[] tokens, int column, string value)
	{
		bool result = false;
		string layerName = tokens[1];
		int index = column - 2;
		int layer = SwmmInputWriter.IndexOfOption(LidSection.LayerKeywords, layerName.ToUpper());
		if (layer < 0 || index < 0)
		{
			return false;
		}
		switch (layer)
		{
		case 0:
			lid.SurfaceLayer[index] = value;
			result = true;
			break;
		case 1:
			lid.PavementLayer[index] = value;
			result = true;
			break;
		case 2:
			lid.SoilLayer[index] = value;
			result = true;
			break;
		case 3:
			lid.StorageLayer[index] = value;
			result = true;
			break;
		case 4:
			lid.DrainLayer[index] = value;
			result = true;
			break;
		case 5:
			lid.DrainMatLayer[index] = value;
			result = true;
			break;
		case 6:
			// Removal entries come as name/value pairs, so only odd columns carry a value, with
			// the pollutant name in the token before it. For example, column 3 reads its name from
			// tokens[2]. The value must parse as a float, and the pollutant must already be a key.
			if (column % 2 == 1)
			{
				string pollutantName = tokens[column - 1];
				float removal;
				if (lid.DrainRemovals.ContainsKey(pollutantName) && AppHelpers.TryParseFloat(value, out removal))
				{
					lid.DrainRemovals[pollutantName] = removal;
					result = true;
				}
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// The unit is found by ID, ignoring case and surrounding spaces, and column 2 becomes index 0.
	/// Indices 0–4 map directly to Data. Index 5 goes to Data[6], index 7 to Data[9], and index 8
	/// to Data[5]. Anything higher returns false.
	/// </summary>
	internal static bool SetLidUnitField(TSubcatch subcatch, string lidName, int column, string value)
	{
		bool result = false;
		int index = column - 2;
		LidSection.TLIDUnit lidUnit = null;
		int i;
		for (i = 0; i < subcatch.LIDs.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(subcatch.LIDs[i].ID, lidName))
			{
				lidUnit = subcatch.LIDs[i];
				break;
			}
		}
		if (lidUnit != null && index >= 0)
		{
			if (index < 5)
			{
				lidUnit.Data[index] = value;
				result = true;
			}
			else if (index == 5)
			{
				lidUnit.Data[6] = value;
				result = true;
			}
			else if (index == 6)
			{
				// "*" clears the file name stored in Data[7]. Otherwise the path is split into a
				// file name in Data[7] and a folder in Data[8].
				if (value == "*")
				{
					lidUnit.Data[7] = string.Empty;
				}
				else
				{
					StripQuotes(ref value);
					string folder = Path.GetDirectoryName(value);
					string fileName = Path.GetFileName(value);
					// A bare file name takes its folder from the directory of
					// gclass1_0.string_108.
					if (string.IsNullOrEmpty(folder))
					{
						folder = Path.GetDirectoryName(AppContext.MainForm.gclass1_0.string_108);
					}
					lidUnit.Data[7] = fileName;
					lidUnit.Data[8] = folder;
				}
				result = true;
			}
			else if (index == 7)
			{
				lidUnit.Data[9] = value;
				result = true;
			}
			else if (index == 8)
			{
				lidUnit.Data[5] = value;
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Removes at most one leading and one trailing double quote, each checked on its own side. "a
	/// b" with quotes becomes a b. A lone " becomes an empty string, because after the first cut
	/// last is -1.
	/// </summary>
	private static void StripQuotes(ref string text)
	{
		if (text.Length > 0 && text[0] == '"')
		{
			text = text.Substring(1);
		}
		int last = text.Length - 1;
		if (last >= 0 && text[last] == '"')
		{
			text = text.Substring(0, last);
		}
	}

	/// <summary>
	/// tokens[0] picks the adjustment kind, and column 1 writes slot 0 of the chosen array. A
	/// keyword not in AdjustmentKeywords is passed on to SetSubcatchAdjustmentPattern, which
	/// ignores the column.
	/// </summary>
	internal static bool SetClimatologyAdjustment(TProject project, string[] tokens, int column, string value)
	{
		bool result = false;
		int month = column - 1;
		int kind = SwmmInputWriter.IndexOfOption(FieldCatalog.AdjustmentKeywords, tokens[0].ToUpper());
		if (kind < 0)
		{
			return SetSubcatchAdjustmentPattern(project, tokens, value);
		}
		if (month < 0)
		{
			return false;
		}
		switch (kind)
		{
		case 0:
			project.Climatology.TempAdjust[month] = value;
			result = true;
			break;
		case 1:
			project.Climatology.EvapAdjust[month] = value;
			result = true;
			break;
		case 2:
			project.Climatology.RainAdjust[month] = value;
			result = true;
			break;
		case 3:
			project.Climatology.CondAdjust[month] = value;
			result = true;
			break;
		}
		return result;
	}

	/// <summary>
	/// Keywords 0–2 in SubcatchAdjustmentKeywords map to subcatchment Data 19–21. tokens[1] names
	/// the subcatchment, and an unknown name returns false.
	/// </summary>
	private static bool SetSubcatchAdjustmentPattern(TProject project, string[] tokens, string value)
	{
		int index = SwmmInputWriter.IndexOfOption(FieldCatalog.SubcatchAdjustmentKeywords, tokens[0].ToUpper());
		if (index < 0)
		{
			return false;
		}
		TSubcatch subcatch = project.FindSubcatch(tokens[1]);
		if (subcatch == null)
		{
			return false;
		}
		switch (index)
		{
		case 0:
			index = 19;
			break;
		case 1:
			index = 20;
			break;
		case 2:
			index = 21;
			break;
		default:
			return false;
		}
		return SetSubcatchField(subcatch, FieldCatalog.GetSubcatchmentFields()[index], index, value, -1, false);
	}

	/// <summary>
	/// Matching is exact and case-sensitive on "LATERAL" (field 48) or "DEEP" (field 49). -1 is
	/// passed as dataIndex, so Data is untouched. The equation property is set only after the shape
	/// write succeeds.
	/// </summary>
	internal static bool SetGwFlowEquation(TSubcatch subcatch, string flowKind, string value)
	{
		int dataIndex = -1;
		bool result = false;
		bool isDeep = false;
		if (flowKind == "LATERAL")
		{
			dataIndex = 48;
		}
		else if (flowKind == "DEEP")
		{
			isDeep = true;
			dataIndex = 49;
		}
		if (dataIndex > 0 && (result = SetSubcatchField(subcatch, FieldCatalog.GetSubcatchmentFields()[dataIndex], -1, value, -1, false)))
		{
			if (isDeep)
			{
				subcatch.GwDeepFlowEqn = value;
			}
			else
			{
				subcatch.GwLatFlowEqn = value;
			}
		}
		return result;
	}

	internal static bool SetSeasonalPatternField(TSubcatch subcatch, string patternName, string value)
	{
		int index = 0;
		bool result = false;
		FieldCatalog.FieldDefinition field = null;
		index = 0;
		// The position of the matched pattern is also used as the SeasonPatts index. So the order
		// of Patterns() must line up with the SeasonPatts slots.
		while (index < SeasonalPatterns.Patterns().Length)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(SeasonalPatterns.Patterns()[index].ShortName, patternName))
			{
				field = SeasonalPatterns.Patterns()[index];
				break;
			}
			index++;
		}
		if (field != null && (result = SetSubcatchField(subcatch, field, -1, value, -1, false)))
		{
			subcatch.SeasonPatts[index] = value;
		}
		return result;
	}

	/// <summary>
	/// Writes slot 4 of whatever kind of object is given. TSubcatch is tested before the node, link
	/// and rain gage types. Every node kind uses entry 4 of the storage unit catalog, and every
	/// link uses the conduit catalog. Null or any other type returns false.
	/// </summary>
	internal static bool SetObjectField(TObject obj, string value)
	{
		int dataIndex = 0;
		bool result = false;
		if (obj != null)
		{
			dataIndex = 4;
			TSubcatch subcatch = obj as TSubcatch;
			if (subcatch != null)
			{
				result = SetSubcatchField(subcatch, FieldCatalog.GetSubcatchmentFields()[dataIndex], dataIndex, value, -1, false);
			}
			else if (obj is TBaseNode node)
			{
				result = SetNodeField(node.GetShapeLayerType(), node, FieldCatalog.GetStorageUnitFields()[dataIndex], dataIndex, value);
			}
			else if (obj is TLink link)
			{
				result = ApplyLinkValue(link.GetTypeIndex(), link, FieldCatalog.ConduitFields()[dataIndex], dataIndex, value, false);
			}
			else if (obj is TRaingage raingage)
			{
				raingage.Data[dataIndex] = value;
				result = true;
			}
		}
		return result;
	}

	internal static bool SetNodeTreatment(TNode node, string pollutantName, string value)
	{
		FieldCatalog.FieldDefinition field = null;
		ProjectLayerSync layerSync = AppContext.MainForm.gclass27_0;
		int index = 0;
		while (index < layerSync.gclass38_2.Length)
		{
			// Treatment fields in gclass38_2 are matched by ModelObjectName, not caption.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(layerSync.gclass38_2[index].ModelObjectName, pollutantName))
			{
				field = layerSync.gclass38_2[index];
				break;
			}
			index++;
		}
		if (node != null && field != null)
		{
			// node.ObjType - 3 is passed as the layer type, as in the inflow setters. The
			// Treatment dictionary is updated or extended only after the layer write succeeds.
			bool result = SetNodeField(node.ObjType - 3, node, field, -1, value);
			if (result)
			{
				if (node.Treatment.ContainsKey(pollutantName))
				{
					node.Treatment[pollutantName] = value;
					return result;
				}
				node.Treatment.Add(pollutantName, value);
			}
			return result;
		}
		return false;
	}

	/// <summary>
	/// Column 1 sets X and column 2 sets Y. Data keeps the raw text, while the numeric property
	/// gets the result of AppHelpers.ParseDoubleOrZero.
	/// </summary>
	internal static bool SetRaingageCoordinate(TRaingage raingage, int column, string value)
	{
		bool result = false;
		switch (column)
		{
		case 2:
			raingage.Data[2] = value;
			raingage.Y = AppHelpers.ParseDoubleOrZero(value);
			result = true;
			break;
		case 1:
			raingage.Data[1] = value;
			raingage.X = AppHelpers.ParseDoubleOrZero(value);
			result = true;
			break;
		}
		return result;
	}

	/// <summary>
	/// Column 1 sets the rain gage name, and column 2 returns false. From column 3 on, tokens[1]
	/// and tokens[2] pick the month and the response by prefix. Indices 0–2 go to Params and 3–5 go
	/// to InitAbs. For example, column 7 gives index 4, which writes InitAbs[month, 1, response].
	/// </summary>
	internal static bool SetHydrographField(THydrograph hydrograph, string[] tokens, int column, string value)
	{
		bool result = false;
		if (column == 1)
		{
			hydrograph.Raingage = value;
			result = true;
		}
		else if (column > 2)
		{
			int index = column - 3;
			if (index < 0)
			{
				return false;
			}
			int month = AppHelpers.FindPrefixIndex(tokens[1], FieldCatalog.HydrographMonths, 3);
			int response = AppHelpers.FindPrefixIndex(tokens[2], FieldCatalog.HydrographResponses, 3);
			if (response >= 0 && month >= 0)
			{
				if (index < 3)
				{
					hydrograph.Params[month, index, response] = value;
					result = true;
				}
				else if (index < 6)
				{
					index -= 3;
					hydrograph.InitAbs[month, index, response] = value;
					result = true;
				}
			}
			else
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Keyword 0 sets the map extent, with columns 1–4 as lower-left X, lower-left Y, upper-right X
	/// and upper-right Y. Keyword 1 picks the units from the first character of the value, and the
	/// keyword position is cast to MapUnitKind.
	/// </summary>
	internal static bool SetMapDimensionField(TProject project, string keyword, int column, string value)
	{
		bool result = false;
		int index = AppHelpers.FindPrefixIndex(keyword, FieldCatalog.MapKeywords, 4);
		if (index == 0)
		{
			double coordinate = AppHelpers.ParseDoubleOrZero(value);
			switch (column)
			{
			case 1:
				project.MapDimension.LowerLeft.X = coordinate;
				result = true;
				break;
			case 2:
				project.MapDimension.LowerLeft.Y = coordinate;
				result = true;
				break;
			case 3:
				project.MapDimension.UpperRight.X = coordinate;
				result = true;
				break;
			case 4:
				project.MapDimension.UpperRight.Y = coordinate;
				result = true;
				break;
			}
		}
		else if (index == 1)
		{
			index = AppHelpers.FindPrefixIndex(value.Substring(0, 1), FieldCatalog.MapUnitKeywords, 1);
			if (index >= 0)
			{
				project.MapDimension.SetMapUnits((FieldCatalog.MapUnitKind)index);
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// The inflow must already exist in DXInflow under the constituent key. For anything except
	/// FLOW, only inflow.Data[column - 1] changes, with no map update.
	/// </summary>
	internal static bool SetNodeInflow(TNode node, string constituent, int column, string value)
	{
		int fieldIndex = -1;
		bool result = false;
		TInflow inflow = null;
		if (node != null && node.DXInflow.ContainsKey(constituent))
		{
			node.DXInflow.TryGetValue(constituent, out inflow);
		}
		if (inflow == null)
		{
			return false;
		}
		bool isFlow = AppHelpers.EqualsIgnoreCaseTrimmed(constituent, "FLOW");
		StripQuotes(ref value);
		if (!isFlow)
		{
			inflow.Data[column - 1] = value;
			return true;
		}
		// For FLOW, columns 2, 5, 6 and 7 map to node inflow fields 2, 3, 0 and 1, and other
		// columns return false. The layer is written before inflow.Data, so a declined change
		// leaves both untouched.
		switch (column)
		{
		case 2:
			fieldIndex = 2;
			break;
		case 5:
			fieldIndex = 3;
			break;
		case 6:
			fieldIndex = 0;
			break;
		case 7:
			fieldIndex = 1;
			break;
		}
		if (fieldIndex >= 0 && (result = SetNodeField(node.ObjType - 3, node, FieldCatalog.GetNodeInflowFields()[fieldIndex], -1, value)))
		{
			inflow.Data[column - 1] = value;
		}
		return result;
	}

	/// <summary>
	/// Dry-weather columns 2–6 map to node inflow fields 4–8, and the value goes to
	/// inflow.Data[column - 1] after the layer write. Quotes are stripped only for mapped columns.
	/// </summary>
	internal static bool SetNodeDryWeatherInflow(TNode node, string constituent, int column, string value)
	{
		int fieldIndex = -1;
		bool result = false;
		TInflow inflow = null;
		if (node != null && node.DWInflow.ContainsKey(constituent))
		{
			node.DWInflow.TryGetValue(constituent, out inflow);
		}
		if (inflow == null)
		{
			return false;
		}
		switch (column)
		{
		case 2:
			fieldIndex = 4;
			break;
		case 3:
			fieldIndex = 5;
			break;
		case 4:
			fieldIndex = 6;
			break;
		case 5:
			fieldIndex = 7;
			break;
		case 6:
			fieldIndex = 8;
			break;
		}
		if (fieldIndex >= 0)
		{
			StripQuotes(ref value);
			if (result = SetNodeField(node.ObjType - 3, node, FieldCatalog.GetNodeInflowFields()[fieldIndex], -1, value))
			{
				inflow.Data[column - 1] = value;
			}
		}
		return result;
	}

	/// <summary>
	/// Uses node inflow field 10. IIArea is parsed from the text only after the layer write
	/// succeeds.
	/// </summary>
	internal static bool SetNodeInflowArea(TNode node, string value)
	{
		if (node == null)
		{
			return false;
		}
		bool result = SetNodeField(node.ObjType - 3, node, FieldCatalog.GetNodeInflowFields()[10], -1, value);
		if (result)
		{
			node.IIArea = AppHelpers.ParseDoubleOrZero(value);
		}
		return result;
	}

	/// <summary>
	/// Columns 1 and 2 are passed as dataIndex, so they take the coordinate path in SetNodeField.
	/// Every node kind uses the junction field catalog.
	/// </summary>
	internal static bool SetBaseNodeField(TBaseNode node, int column, string value)
	{
		int fieldIndex = -1;
		bool result = false;
		if (node == null)
		{
			return false;
		}
		if (column == 1)
		{
			fieldIndex = 1;
		}
		else if (column == 2)
		{
			fieldIndex = 2;
		}
		if (fieldIndex > 0)
		{
			result = SetNodeField(node.GetShapeLayerType(), node, FieldCatalog.GetJunctionFields()[fieldIndex], column, value);
		}
		return result;
	}

	/// <summary>
	/// tokens[0] picks the record type by prefix. Type 0 takes a time series in column 1. Type 1
	/// takes a file in column 1, with quotes stripped, and a start date in column 2. Type 2 needs
	/// MONTHLY in tokens[1]. Type 4 sends IMPERVIOUS to row 0 and PERVIOUS to row 1. For example,
	/// column 3 with PERVIOUS writes ADCurve[1, 1].
	/// </summary>
	internal static bool SetClimatologyTimeseries(TClimatology climatology, List<string> tokens, int column, string value)
	{
		bool result = false;
		int index = AppHelpers.FindPrefixIndex(tokens[0].ToUpper(), FieldCatalog.TemperatureKeywords, 10);
		switch (index)
		{
		case 0:
			if (column == 1)
			{
				climatology.TempTseries = value;
				result = true;
			}
			break;
		case 1:
			if (column == 1)
			{
				StripQuotes(ref value);
				climatology.TempFile = value;
				result = true;
			}
			else if (column == 2)
			{
				climatology.TempStartDate = value;
				result = true;
			}
			break;
		case 2:
			index = column - 2;
			if (AppHelpers.EqualsIgnoreCaseTrimmed(tokens[1], "MONTHLY") && index >= 0)
			{
				climatology.WindSpeed[index] = value;
				result = true;
			}
			break;
		case 3:
			index = column - 1;
			if (index >= 0)
			{
				climatology.SnowMelt[index] = value;
				result = true;
			}
			break;
		case 4:
			index = column - 2;
			if (AppHelpers.EqualsIgnoreCaseTrimmed(tokens[1], "IMPERVIOUS") && index >= 0)
			{
				climatology.ADCurve[0, index] = value;
				result = true;
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(tokens[1], "PERVIOUS") && index >= 0)
			{
				climatology.ADCurve[1, index] = value;
				result = true;
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// Column 1 writes slot 0 for kinds 0, 2 and 3, and kinds 0 and 3 share EvapData. For kind 6,
	/// "YES" (ignoring case) sets dry-only and any other text clears it. Kind 5 and unmatched
	/// keywords return false.
	/// </summary>
	internal static bool SetEvaporationField(TClimatology climatology, string keyword, int column, string value)
	{
		bool result = false;
		int kind;
		int index = column - 1;
		keyword = keyword.ToUpper();
		kind = AppHelpers.FindPrefixIndex(keyword, FieldCatalog.EvaporationKeywords, 4);
		switch (kind)
		{
		case 0:
			climatology.EvapData[index] = value;
			result = true;
			break;
		case 1:
			climatology.EvapTseries = value;
			result = true;
			break;
		case 2:
			climatology.PanData[index] = value;
			result = true;
			break;
		case 3:
			climatology.EvapData[index] = value;
			result = true;
			break;
		case 4:
			climatology.RecoveryPat = value;
			result = true;
			break;
		case 6:
			if (AppHelpers.EqualsIgnoreCaseTrimmed(value, "YES"))
			{
				climatology.EvapDryOnly = true;
			}
			else
			{
				climatology.EvapDryOnly = false;
			}
			result = true;
			break;
		}
		return result;
	}

	/// <summary>
	/// Kind 1 writes the backdrop extent only if the value parses, so bad text leaves the old
	/// coordinate in place. Kind 0 stores the file name with quotes stripped. Other kinds return
	/// false.
	/// </summary>
	internal static bool SetMapBackdropField(TMapBackDrop backdrop, string keyword, int column, string value)
	{
		bool result = false;
		keyword = keyword.ToUpper();
		int kind = AppHelpers.FindPrefixIndex(keyword, FieldCatalog.BackdropKeywords, 4);
		switch (kind)
		{
		case 1:
		{
			if (AppHelpers.TryParseDouble(value, out var coordinate))
			{
				switch (column)
				{
				case 1:
					backdrop.LowerLeft.X = coordinate;
					result = true;
					break;
				case 2:
					backdrop.LowerLeft.Y = coordinate;
					result = true;
					break;
				case 3:
					backdrop.UpperRight.X = coordinate;
					result = true;
					break;
				case 4:
					backdrop.UpperRight.Y = coordinate;
					result = true;
					break;
				}
			}
			break;
		}
		case 0:
			StripQuotes(ref value);
			backdrop.Filename = value;
			result = true;
			break;
		}
		return result;
	}
}
