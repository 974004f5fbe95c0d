/*
 * Holds one shape's name and its field values, looked up case-insensitively, with a type-based
 * default for fields never set.
 */
using PCSWMM.LyrProp;
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class OverrideRow
{
	internal string shapeName;

	private Dictionary<string, object> fieldValues;

	internal OverrideRow(string shapeName)
	{
		this.shapeName = shapeName;
		this.fieldValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Keeps the first value per name: a repeat of a name in any letter case makes Add throw, and
	/// the exception is ignored.
	/// </summary>
	internal void SetFieldValue(string fieldName, object value)
	{
		try
		{
			this.fieldValues.Add(fieldName, value);
		}
		catch
		{
		}
	}

	internal object GetFieldValue(TField field)
	{
		if (this.fieldValues.ContainsKey(field.Name))
		{
			object result;
			this.fieldValues.TryGetValue(field.Name, out result);
			return result;
		}
		// Defaults are 0 for Float and Number, the string "False" for Boolean, the current time
		// for Date, and an empty string otherwise.
		if (field.FieldType == TGIS_FieldType.Float || field.FieldType == TGIS_FieldType.Number)
		{
			return 0;
		}
		if (field.FieldType == TGIS_FieldType.Boolean)
		{
			return "False";
		}
		if (field.FieldType == TGIS_FieldType.Date)
		{
			return DateTime.Now;
		}
		return string.Empty;
	}
}
