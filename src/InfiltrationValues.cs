/*
 * Resolves a subcatchment value from a choice field. When the field holds the first label, the
 * value comes from the subcatchment's retention depth and is written back into field 4. Otherwise
 * the value is read from field 4.
 */
using System;
using PCSWMM.Properties;
using TatukGIS.NDK;

internal class InfiltrationValues
{
	internal static readonly string[] ChoiceLabels = new string[2] { "0.2 S", "User entered value" };

	private const int DefaultChoiceIndex = 0;

	internal static double ResolveValue(TGIS_Shape shape, SubcatchmentModel subcatchment)
	{
		double value;
		if (IsDefaultSelected(shape))
		{
			value = subcatchment.GetRetentionDepth();
			subcatchment.project.GetLayerAccess().SetFieldValue(shape, RunoffOptions.FieldDefinitions()[4], value);
		}
		else
		{
			value = ReadUserValue(shape);
		}
		return value;
	}

	internal static bool IsDefaultSelected(TGIS_Shape shape)
	{
		string fieldName = RunoffOptions.FieldDefinitions()[3].GetFieldName();
		// This is an exact string match, so any other text, including an empty field, counts as a
		// user-entered value.
		return AppHelpers.GetShapeFieldString(shape, fieldName) == ChoiceLabels[DefaultChoiceIndex];
	}

	private static double ReadUserValue(TGIS_Shape shape)
	{
		string fieldName = RunoffOptions.FieldDefinitions()[4].GetFieldName();
		return Convert.ToDouble(shape.GetField(fieldName));
	}
}
