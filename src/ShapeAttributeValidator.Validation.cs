/*
 * Checks attribute edits on map shapes of an EPANET or SWMM model and routes accepted edits to the
 * right setter. ValidateAttribute runs first: it trims the value, maps the layer type onto the
 * objectType numbering, rejects read-only fields, then passes the field to a per-object validator.
 * That validator matches an option list, tests a numeric range, or falls back to CheckRequired.
 * SetAttributeValue stores the shape, its layer name and objectType in shared fields before
 * choosing a node, link or subcatchment setter. Every rejection leaves its message in lastError,
 * and an option match rewrites the caller's value to the listed spelling.
 */
using System;
using System.Linq;
using PCSWMM;
using TatukGIS.NDK;

public partial class ShapeAttributeValidator
{
	/// <summary>
	/// Entry point for applying an edit. It returns false without doing anything when the shape is
	/// null. EPANET layer types 0–5 map directly to nodes and links. SWMM types 3–12 go to
	/// subcatchments, nodes or links.
	/// </summary>
	public bool SetAttributeValue(int layerType, string id, TGIS_Shape shape, int fieldIndex, string value)
	{
		// flag is never set to true, so every path that does not reach a setter returns false.
		bool flag = false;
		// objectId is updated before the null check, so it changes even when the call returns
		// false.
		objectId = id;
		if (shape != null)
		{
			// The setters called below read these fields. layerName is also the layer named in
			// IsReadOnlyField's messages, and ValidateAttribute does not refresh it.
			layerName = ((TGIS_Layer)shape.Layer).Name;
			currentShape = shape;
			objectType = layerType;
			if (formMain.IsEpanetEngine())
			{
				// Under EPANET, any layer type outside 0–5 returns false here and never reaches
				// the SWMM ranges below.
				if (layerType >= 0 && layerType <= 2)
				{
					return SetNodeAttribute(fieldIndex, value);
				}
				if (layerType >= 3 && layerType <= 5)
				{
					return SetLinkAttribute(fieldIndex, value, id);
				}
				return flag;
			}
			// Under SWMM, layer types 0–2 and anything above 12 fall through to false.
			if (layerType == 3)
			{
				return SetSubcatchmentAttribute(fieldIndex, value);
			}
			if (layerType >= 4 && layerType <= 7)
			{
				return SetNodeAttribute(fieldIndex, value);
			}
			if (layerType >= 8 && layerType <= 12)
			{
				// A zero in conduit field 17 is accepted when the shape has a custom section. In
				// that case the value is not passed to SetLinkAttribute, where CheckRequired would
				// reject it.
				if (layerType == 8 && fieldIndex == 17 && IsZero(value) && ShapeExtensions.HasCustomSection(shape))
				{
					return true;
				}
				return SetLinkAttribute(fieldIndex, value, id);
			}
			return flag;
		}
		return flag;
	}

	/// <summary>
	/// Name text is limited to 31 characters under EPANET and 255 otherwise, and may not contain
	/// separator characters. The EPANET message reuses the 255-character text, with "255" replaced
	/// by 31.
	/// </summary>
	internal static bool ValidateTextAttribute(string itemId, string fieldName, string text, ref string message)
	{
		// The EPANET limit is tested first, so a 40-character name under EPANET fails with the 31
		// limit rather than passing the 255 test. text must not be null; ValidateAttribute turns
		// null into empty before calling.
		if (AppContext.MainForm.IsEpanetEngine() && text.Length > 31)
		{
			message = string.Format(Localizer2.GetLocalizedString("3677"), fieldName, itemId);
			message = message.Replace("255", 31.ToString());
			return false;
		}
		if (text.Length > 255)
		{
			message = string.Format(Localizer2.GetLocalizedString("3677"), fieldName, itemId);
			return false;
		}
		// Characters are only checked once the length fits, so an over-long text reports its
		// length, not its characters.
		if (AppHelpers.ContainsSeparatorChars(text))
		{
			message = string.Format(Localizer2.GetLocalizedString("3678"), itemId, fieldName, text);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks an edited value before it is applied. Value is trimmed, and null becomes empty.
	/// Option fields may have value rewritten to the matching option's exact spelling. Unknown
	/// layer types pass.
	/// </summary>
	internal bool ValidateAttribute(int layerType, string itemId, string fieldName, int fieldIndex, ref string value, bool isNameField)
	{
		if (!formMain.IsValidLayerType(layerType))
		{
			return true;
		}
		// Under EPANET the layer type is already in the objectType numbering.
		if (formMain.IsEpanetEngine())
		{
			objectType = layerType;
		}
		else
		{
			// SWMM layer types here are 3 lower than the objectType numbering used by
			// CheckRequired. For example, layer 5 (conduit) becomes objectType 8.
			objectType = layerType + 3;
		}
		// Every check below sees non-null trimmed text, and the caller's value is changed through
		// ref even when validation fails.
		if (value == null)
		{
			value = string.Empty;
		}
		else
		{
			value = value.Trim();
		}
		// SWMM subcatchment fields 5 and 6 are checked like names, so only length and characters
		// are tested, not numbers.
		if (formMain.IsSwmmEngine() && layerType == 0 && (fieldIndex == 6 || fieldIndex == 5))
		{
			// isNameField is a by-value parameter, so forcing it true affects only this call.
			isNameField = true;
		}
		if (isNameField)
		{
			// An empty name is rejected only if CheckRequired rejects it for this field; otherwise
			// it still goes through the text checks.
			if (string.IsNullOrEmpty(value) && layerType >= 0 && !CheckRequired(fieldIndex, value))
			{
				return false;
			}
			return ValidateTextAttribute(itemId, fieldName, value, ref lastError);
		}
		// Fields 3 and 4 are handled here for every layer type and both engines, before any
		// read-only or per-type check.
		if (fieldIndex == 3)
		{
			if (value.Length > 255)
			{
				lastError = string.Format(Localizer2.GetLocalizedString("3679"), itemId);
				return false;
			}
			return true;
		}
		if (fieldIndex == 4)
		{
			if (value.Length > 255)
			{
				lastError = string.Format(Localizer2.GetLocalizedString("3680"), itemId);
				return false;
			}
			// This rejects a space only after the first character. A leading space would already
			// have been removed by the trim above.
			if (value.IndexOf(' ') > 0)
			{
				lastError = string.Format(Localizer2.GetLocalizedString("3681"), itemId, fieldName, value);
				return false;
			}
			return true;
		}
		if (formMain.IsEpanetEngine())
		{
			switch (layerType)
			{
			case 0:
				return ValidateJunction(fieldIndex, itemId, ref value);
			case 1:
				return ValidateReservoir(fieldIndex, itemId, ref value);
			case 2:
				return ValidateTank(fieldIndex, itemId, ref value);
			case 3:
				// IsReadOnlyField runs before ValidatePipe, so ValidatePipe's option check for
				// fields 12 and 13 runs only while validationSuppressed is set. The pump (13, 14)
				// and valve (11, 12) cases work the same way.
				if (IsReadOnlyField(fieldIndex, layerName, fieldName, 12, 13))
				{
					return false;
				}
				return ValidatePipe(fieldIndex, itemId, ref value);
			case 4:
				if (IsReadOnlyField(fieldIndex, layerName, fieldName, 13, 14))
				{
					return false;
				}
				return ValidateEpanetPump(fieldIndex, itemId, ref value);
			case 5:
				if (IsReadOnlyField(fieldIndex, layerName, fieldName, 11, 12))
				{
					return false;
				}
				return ValidateValve(fieldIndex, itemId, ref value);
			// EPANET layer types above 5 pass without checks.
			default:
				return true;
			}
		}
		else if (formMain.IsLayerTypeEnabled(layerType) && IsReadOnlyField(fieldIndex, layerName, fieldName, 5, 6))
		{
			return false;
		}
		// Each SWMM validator takes its display label from DisplayLabels at the same index as its
		// layer type; for example, layer 5 goes to ValidateConduit, which uses DisplayLabels()[5].
		switch (layerType)
		{
		case 0:
			if (IsReadOnlyField(fieldIndex, layerName, fieldName, 23, 24))
			{
				return false;
			}
			return ValidateSubcatchment(fieldIndex, itemId, ref value);
		case 1:
			// Layer type 1 has no option or range fields, only the required check.
			return CheckRequired(fieldIndex, value);
		case 2:
			return ValidateOutfall(fieldIndex, itemId, ref value);
		case 3:
			return ValidateDivider(fieldIndex, itemId, ref value);
		case 4:
			return ValidateStorage(fieldIndex, itemId, ref value);
		case 5:
			// Field 25 is refused here, so ValidateConduit's option check for it runs only while
			// validation is suppressed. The same holds for the pump, orifice, weir and outlet
			// fields refused below.
			if (IsReadOnlyField(fieldIndex, layerName, fieldName, 25))
			{
				return false;
			}
			return ValidateConduit(fieldIndex, itemId, ref value);
		case 6:
			if (IsReadOnlyField(fieldIndex, layerName, fieldName, 9))
			{
				return false;
			}
			return ValidatePump(fieldIndex, itemId, ref value);
		case 7:
			if (IsReadOnlyField(fieldIndex, layerName, fieldName, 13))
			{
				return false;
			}
			return ValidateOrifice(fieldIndex, itemId, ref value);
		case 8:
			if (IsReadOnlyField(fieldIndex, layerName, fieldName, 18))
			{
				return false;
			}
			return ValidateWeir(fieldIndex, itemId, ref value);
		case 9:
			if (IsReadOnlyField(fieldIndex, layerName, fieldName, 11))
			{
				return false;
			}
			return ValidateOutlet(fieldIndex, itemId, ref value);
		}
		// SWMM layer types above 9 pass without checks.
		return true;
	}

	/// <summary>
	/// When validationSuppressed is set, no field counts as read-only. Otherwise, a match sets
	/// lastError.
	/// </summary>
	private bool IsReadOnlyField(int fieldIndex, string layer, string fieldName, params int[] readOnlyFields)
	{
		if (ShapeAttributeValidator.validationSuppressed)
		{
			return false;
		}
		// The first listed index equal to fieldIndex ends the search; an empty list never matches.
		for (int i = 0; i < readOnlyFields.Length; i++)
		{
			if (fieldIndex == readOnlyFields[i])
			{
				lastError = string.Format(Localizer2.GetLocalizedString("10481"), layer, fieldName);
				return true;
			}
		}
		return false;
	}

	private bool ValidateJunction(int fieldIndex, string itemId, ref string value)
	{
		// The InletLabelList entry is chosen by the same position as the EPANET layer type (0
		// here). The field list is indexed only for option fields, so other field numbers never
		// read from it.
		string label = ModelConstants.InletLabelList()[0];
		FieldCatalog.FieldDefinition[] fields = ModelConstants.JunctionColumnList();
		if (fieldIndex == 13)
		{
			return ValidateOption(ModelConstants.QualityParamNames, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateReservoir(int fieldIndex, string itemId, ref string value)
	{
		string label = ModelConstants.InletLabelList()[1];
		FieldCatalog.FieldDefinition[] fields = ModelConstants.ReservoirColumnList();
		if (fieldIndex == 10)
		{
			return ValidateOption(ModelConstants.QualityParamNames, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateTank(int fieldIndex, string itemId, ref string value)
	{
		string label = ModelConstants.InletLabelList()[2];
		FieldCatalog.FieldDefinition[] fields = ModelConstants.TankColumnList();
		// Fields 12, 18 and 19 each use their own option list; all other fields get only the
		// required check.
		if (fieldIndex == 12)
		{
			return ValidateOption(ModelConstants.MixingModelNames, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 18)
		{
			return ValidateOption(ModelConstants.QualityParamNames, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 19)
		{
			return ValidateOption(ModelConstants.YesNoValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateValve(int fieldIndex, string itemId, ref string value)
	{
		string label = ModelConstants.InletLabelList()[5];
		FieldCatalog.FieldDefinition[] fields = ModelConstants.ValveColumnList();
		if (fieldIndex == 6)
		{
			return ValidateOption(ModelConstants.ValveTypeCodes, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 10)
		{
			return ValidateOption(ModelConstants.StatusValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 11 || fieldIndex == 12)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateEpanetPump(int fieldIndex, string itemId, ref string value)
	{
		string label = ModelConstants.InletLabelList()[4];
		FieldCatalog.FieldDefinition[] fields = ModelConstants.PumpColumnList();
		if (fieldIndex == 9)
		{
			return ValidateOption(ModelConstants.OpenClosedValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 13 || fieldIndex == 14)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidatePipe(int fieldIndex, string itemId, ref string value)
	{
		string label = ModelConstants.InletLabelList()[3];
		FieldCatalog.FieldDefinition[] fields = ModelConstants.PipeColumnList();
		if (fieldIndex == 9)
		{
			return ValidateOption(ModelConstants.PipeStatusValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 12 || fieldIndex == 13)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateOutlet(int fieldIndex, string itemId, ref string value)
	{
		string label = AppConstants.DisplayLabels()[9];
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.OutletFields();
		if (fieldIndex == 6 || fieldIndex == 11)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 7)
		{
			return ValidateOption(FieldCatalog.OutletRatingCurveKeywords, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateWeir(int fieldIndex, string itemId, ref string value)
	{
		string label = AppConstants.DisplayLabels()[8];
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.WeirFields();
		if (fieldIndex == 11 || fieldIndex == 18)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 5)
		{
			return ValidateOption(FieldCatalog.WeirTypeKeywords, ref value, fields[5].CaptionText, label, itemId);
		}
		// Field 12 must be a whole number of zero or more. Text that fails to parse is treated the
		// same as a negative value.
		if (fieldIndex == 12)
		{
			try
			{
				if (Convert.ToInt32(value) >= 0)
				{
					return true;
				}
			}
			catch
			{
			}
			lastError = string.Format(Localizer2.GetLocalizedString("3682"), fields[12].CaptionText, value, label, itemId);
			return false;
		}
		if (fieldIndex == 17)
		{
			return ValidateOption(FieldCatalog.RoadSurfaceKeywords, ref value, fields[17].CaptionText, label, itemId);
		}
		if (fieldIndex == 14)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateOrifice(int fieldIndex, string itemId, ref string value)
	{
		string label = AppConstants.DisplayLabels()[7];
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.OrificeFields();
		if (fieldIndex == 11 || fieldIndex == 13)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 6)
		{
			return ValidateOption(FieldCatalog.OrificeShapeKeywords, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 5)
		{
			return ValidateOption(FieldCatalog.OrificeTypeKeywords, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidatePump(int fieldIndex, string itemId, ref string value)
	{
		string label = AppConstants.DisplayLabels()[6];
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.PumpFields();
		if (fieldIndex == 6)
		{
			return ValidateOption(FieldCatalog.PumpInitialStatusValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 9)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateConduit(int fieldIndex, string itemId, ref string value)
	{
		string label = AppConstants.DisplayLabels()[5];
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.ConduitFields();
		if (fieldIndex == 15 || fieldIndex == 25)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		// The section name is accepted if FormXsect recognises it, and value is replaced by the
		// record's canonical first value.
		if (fieldIndex == 16)
		{
			ImportRecord section = FormXsect.FindShapeRecord(value);
			if (section != null)
			{
				value = section.values[0];
				return true;
			}
			lastError = string.Format(Localizer2.GetLocalizedString("3682"), fields[16].CaptionText, value, label, itemId);
			return false;
		}
		// Field 21 must be an integer of 1 or more. For example, "0" and "1.5" both fail.
		if (fieldIndex == 21)
		{
			try
			{
				if (Convert.ToInt32(value) >= 1)
				{
					return true;
				}
			}
			catch
			{
			}
			lastError = string.Format(Localizer2.GetLocalizedString("3682"), fields[21].CaptionText, value, label, itemId);
			return false;
		}
		if (fieldIndex == 27)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		// Only the conduit passes itemId to CheckRequired, using its three-argument form.
		return CheckRequired(fieldIndex, value, itemId);
	}

	private bool ValidateStorage(int fieldIndex, string itemId, ref string value)
	{
		string label = AppConstants.DisplayLabels()[4];
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.GetStorageUnitFields();
		if (fieldIndex == 14)
		{
			return ValidateOption(FieldCatalog.StorageShapeValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateDivider(int fieldIndex, string itemId, ref string value)
	{
		string label = AppConstants.DisplayLabels()[3];
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.GetDividerFields();
		if (fieldIndex == 13)
		{
			return ValidateOption(FieldCatalog.DividerTypeKeywords, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateOutfall(int fieldIndex, string itemId, ref string value)
	{
		string label = AppConstants.DisplayLabels()[2];
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.OutfallFields();
		if (fieldIndex == 8)
		{
			return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 10)
		{
			return ValidateOption(FieldCatalog.OutfallTypeKeywords, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		return CheckRequired(fieldIndex, value);
	}

	private bool ValidateSubcatchment(int fieldIndex, string itemId, ref string value)
	{
		string label = AppConstants.DisplayLabels()[0];
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.GetSubcatchmentFields();
		if (fieldIndex == 16)
		{
			return ValidateOption(FieldCatalog.SubareaRoutingValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
		}
		if (fieldIndex == 17)
		{
			// A value inside 0–100 does not return here; like fields 15, 10 and 9, it still goes
			// on to CheckRequired at the end.
			if (!IsPercentage(value))
			{
				lastError = string.Format(Localizer2.GetLocalizedString("3682"), fields[17].CaptionText, value, label, itemId);
				return false;
			}
		}
		else if (fieldIndex == 15)
		{
			if (!IsPercentage(value))
			{
				lastError = string.Format(Localizer2.GetLocalizedString("3682"), fields[15].CaptionText, value, label, itemId);
				return false;
			}
		}
		else if (fieldIndex == 10)
		{
			if (!IsPercentage(value))
			{
				lastError = string.Format(Localizer2.GetLocalizedString("3682"), fields[10].CaptionText, value, label, itemId);
				return false;
			}
		}
		else if (fieldIndex == 9)
		{
			// Field 9 accepts any number of zero or more, so 250 passes and -1 fails.
			if (!IsNonNegative(value))
			{
				lastError = string.Format(Localizer2.GetLocalizedString("3682"), fields[9].CaptionText, value, label, itemId);
				return false;
			}
		}
		else
		{
			// Fields 50 and 999 are checked against a list of options and return straight away,
			// without the required check.
			if (fieldIndex == 50)
			{
				return ValidateOption(FieldCatalog.PollutantUnitValues, ref value, fields[fieldIndex].CaptionText, label, itemId);
			}
			if (fieldIndex == 999)
			{
				// 999 is not a position in fields, so the caption comes from
				// InfiltrationModelField instead.
				return ValidateOption(FieldCatalog.InfiltrationModelKeywords, ref value, FieldCatalog.InfiltrationModelField.CaptionText, label, itemId);
			}
			if (fieldIndex == 32)
			{
				if (!IsFraction(value))
				{
					// The message from 10385 is joined after a CR LF, so the error carries both
					// texts on separate lines.
					lastError = string.Format(Localizer2.GetLocalizedString("3682"), fields[32].CaptionText, value, label, itemId) + "\r\n" + string.Format(Localizer2.GetLocalizedString("10385"), fields[32].CaptionText);
					return false;
				}
			}
			else if (fieldIndex == 33 && !IsBelowHundred(value))
			{
				lastError = string.Format(Localizer2.GetLocalizedString("3682"), fields[33].CaptionText, value, label, itemId) + "\r\n" + string.Format(Localizer2.GetLocalizedString("10380"), fields[33].CaptionText);
				return false;
			}
		}
		return CheckRequired(fieldIndex, value);
	}

	/// <summary>
	/// Accepts 0 up to but not including 100. For example, 99.9 passes and 100 fails.
	/// </summary>
	private bool IsBelowHundred(object value)
	{
		try
		{
			double num = Convert.ToDouble(value);
			if (num >= 0.0 && num < 100.0)
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	internal static bool IsFraction(object value)
	{
		try
		{
			// Both ends are included: 0 and 1 pass, 1.01 fails.
			double num = Convert.ToDouble(value);
			if (num >= 0.0 && num <= 1.0)
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	internal static bool IsPercentage(object value)
	{
		try
		{
			// Both ends are included, so 100 passes here, unlike in IsBelowHundred.
			double num = Convert.ToDouble(value);
			if (num >= 0.0 && num <= 100.0)
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	internal static bool IsNonNegative(object value)
	{
		try
		{
			// Any number of zero or more passes; there is no upper bound.
			if (Convert.ToDouble(value) >= 0.0)
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Matching ignores case and surrounding spaces. On success, value takes the option's exact
	/// spelling.
	/// </summary>
	private bool ValidateOption(string[] options, ref string value, string fieldTitle, string label, string itemId)
	{
		if (MatchOption(options, ref value))
		{
			return true;
		}
		// value is unchanged on failure, so the message quotes the trimmed text the caller gave.
		lastError = string.Format(Localizer2.GetLocalizedString("3682"), fieldTitle, value, label, itemId);
		return false;
	}

	internal static bool MatchOption(string[] options, ref string value)
	{
		// Options are tried in order and the first match wins, so when two options differ only in
		// case, the earlier spelling is used.
		for (int i = 0; i < options.Length; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(options[i], value))
			{
				value = options[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Empty text gets the required-value message. Text that does not parse as a double gets a
	/// message naming the field's title.
	/// </summary>
	public bool ValidateNumericValue(string itemId, int fieldIndex, string value)
	{
		// Null and empty are both caught here, before any parsing.
		if (string.IsNullOrEmpty(value))
		{
			lastError = ShapeAttributeValidator.GetRequiredValueText();
			return false;
		}
		try
		{
			// The parsed number is discarded; only whether the text parses matters.
			Convert.ToDouble(value);
		}
		catch
		{
			// The caption comes from the seepage-loss field list, so fieldIndex must be a position
			// in that list.
			lastError = string.Format(Localizer2.GetLocalizedString("3683"), FieldCatalog.GetSeepageLossFields()[fieldIndex].CaptionText, value, itemId);
			return false;
		}
		return true;
	}

	internal bool ValidateConduitValue(string conduitId, string value)
	{
		// A missing main form or project is reported in the same way as a missing conduit.
		TProject project = AppContext.MainForm?.GetProject();
		// 8 is the conduit objectType also used by SetAttributeValue's SWMM link range.
		TLink tLink = ((project != null) ? project.FindLink(8, conduitId) : null);
		if (tLink == null)
		{
			lastError = string.Format(Localizer2.GetLocalizedString("6417"), conduitId);
			return false;
		}
		// TryValidateInlet decides the result and may write its own message into lastError.
		return tLink.TryValidateInlet(value, ref lastError);
	}

	/// <summary>
	/// Collects the distinct XSection values of the selected shapes. Every section shape that does
	/// not accept this inlet produces one line, and all lines are joined into lastError.
	/// </summary>
	internal bool ValidateInletSections(System.Collections.Generic.List<long> shapeIds, TGIS_LayerVector layer, string inletId)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		TProject project = AppContext.MainForm?.GetProject();
		TInlet tInlet = project?.FindInlet(inletId);
		if (tInlet == null)
		{
			// A missing project is reported in the same way as a missing inlet.
			lastError = string.Format(Localizer2.GetLocalizedString("10795"), inletId);
			return false;
		}
		// Only the distinct XSection values matter; the counts in the dictionary are not used
		// here.
		System.Collections.Generic.Dictionary<string, int> dictionary = VectorLayerExtensions.BuildValueCountsFromIds(layer, shapeIds, "XSection");
		foreach (string key in dictionary.Keys)
		{
			// Each section value is turned into a shape code, and the inlet must appear among the
			// inlet ids the project gives for that code.
			if (!project.GetInletIds(TLink.ParseShapeCode(key)).Contains(inletId))
			{
				string value = string.Format("Inlet '{0}' ({1}) cannot apply to {2} conduit.", inletId, tInlet.GetTypeName(), key);
				stringBuilder.AppendLine(value);
			}
		}
		// With no selected shapes nothing is checked, and the method returns true.
		if (stringBuilder.Length > 0)
		{
			lastError = stringBuilder.ToString();
			return false;
		}
		return true;
	}
}
