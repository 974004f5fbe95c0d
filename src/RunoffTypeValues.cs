/*
 * Returns a value for each shape based on a method named in a shape field. For a recognised
 * method, it evaluates that method's formula from the subcatchment's slope, width, area and
 * related fields, then writes the result into field definition 1. Otherwise it reads the value
 * already stored in that field. TryGetMethod chooses between the two paths, and ComputeFromMethod
 * does the calculation.
 */
using System;
using TatukGIS.NDK;

internal class RunoffTypeValues
{
	internal const int ScsMethod = 0;

	internal const int FaaMethod = 1;

	private const int KirpichMethod = 2;

	internal const int KerbyMethod = 3;

	private const int BransbyWilliamsMethod = 4;

	internal const int SeokyeongMethod = 5;

	private const int UserEnteredMethod = 6;

	internal const int DefaultMethod = 0;

	private const int NoRunoffMethod = 7;

	private const int ModratRunoffMethod = 8;

	internal static readonly string[] MethodNames = new string[7] { "SCS", "FAA (Airport)", "Kirpich", "Kerby", "Bransby Williams", "Seokyeong", "User entered value" };

	internal static readonly string[] ModratMethodNames = new string[2] { "LA MODRAT", "User entered value" };

	internal static double ComputeConcentrationTime(TGIS_Shape shape, SubcatchmentModel subcatchment)
	{
		int method;
		if (TryGetMethod(shape, out method))
		{
			return ComputeFromMethod(shape, subcatchment, method);
		}
		return GetEnteredValue(shape);
	}

	private static double ComputeFromMethod(TGIS_Shape shape, SubcatchmentModel subcatchment, int method)
	{
		double num;
		double num2;
		double num3;
		double num4;
		double num5;
		double num6;
		double num7 = 0.0;
		// Prepares the inputs in both unit sets: num is the slope value on the non-SI scale (SI
		// values are multiplied by 3.28084), num5 is the same value on the SI scale, and num6 is
		// the area in hectares (acres are multiplied by 0.404686).
		if (subcatchment.exporter.Project().UnitSystem != FieldCatalog.TUnitSystem.SI)
		{
			num = subcatchment.GetSlope();
			num5 = subcatchment.GetSlope() / 3.28084;
			num6 = subcatchment.GetArea() * 0.404686;
		}
		else
		{
			num = subcatchment.GetSlope() * 3.28084;
			num5 = subcatchment.GetSlope();
			num6 = subcatchment.GetArea();
		}
		// num2 is the width divided by 100. A zero width returns 0 before any formula runs or
		// anything is written.
		num2 = subcatchment.GetWidth() / 100.0;
		if (num2 == 0.0)
		{
			return 0.0;
		}
		switch (method)
		{
		case 0:
			if (subcatchment.CheckCurveNumber())
			{
				// Runs only when CheckCurveNumber passes; otherwise the result stays 0, and that 0
				// is still written back.
				num7 = Math.Pow(num, 0.8) * Math.Pow(1000.0 / subcatchment.GetCurveNumber() - 9.0, 0.7) / (1140.0 * Math.Sqrt(subcatchment.GetWidth()));
				num7 *= 60.0;
			}
			break;
		case 1:
		{
			FieldCatalog.FieldDefinition definition = RunoffOptions.FieldDefinitions()[9];
			string text = AppHelpers.GetShapeFieldString(shape, definition.GetFieldName());
			num3 = Convert.ToDouble(text);
			if (num3 >= 0.0 && num3 <= 1.0)
			{
				num7 = 1.8 * (1.1 - num3) * Math.Sqrt(num) / Math.Pow(subcatchment.GetWidth(), 1.0 / 3.0);
			}
			else
			{
				subcatchment.exporter.LogError(subcatchment.BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("9608"), definition.Caption + " (" + text + ")") + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("9609"));
			}
			break;
		}
		case 2:
			num7 = 0.0078 * Math.Pow(num, 0.77) / Math.Pow(num2, 0.385);
			break;
		case 3:
			num4 = Convert.ToDouble(shape.GetField(RunoffOptions.FieldDefinitions()[19].GetFieldName()));
			num7 = 0.828 * Math.Pow(num4 * num / Math.Sqrt(num2), 0.467);
			break;
		case 4:
			num7 = 14.6 * num5 / 1000.0 / (Math.Pow(num6 / 100.0, 0.1) * Math.Pow(num2, 0.2));
			break;
		case 5:
			num7 = 12.84 * num5 / 1000.0 * Math.Pow(num5 * num2, -0.144);
			break;
		}
		// Any method without a case above, such as 6, reaches this line with 0, and that 0 is
		// stored on the shape.
		subcatchment.exporter.Host().ApplyShapeValue(shape, RunoffOptions.FieldDefinitions()[1], num7);
		return num7;
	}

	internal static bool TryGetMethod(TGIS_Shape shape, out int method)
	{
		// Defaults to 6 so that a name not found in MethodNames yields false. A runoff type of 7
		// also yields false. Type 8 accepts only "LA MODRAT", matched case-insensitively after
		// trimming, and leaves method at 6.
		method = 6;
		string value = AppHelpers.GetShapeFieldString(shape, "RunoffType");
		ArmLayerController.TryFindRunoffMethod(ref value, false, out var runoffMethod);
		if (runoffMethod == NoRunoffMethod)
		{
			return false;
		}
		string field = RunoffOptions.FieldDefinitions()[0].GetFieldName();
		string x = AppHelpers.GetShapeFieldString(shape, field);
		if (runoffMethod == ModratRunoffMethod)
		{
			return AppHelpers.EqualsIgnoreCaseTrimmed(x, ModratMethodNames[0]);
		}
		for (int i = 0; i < MethodNames.Length; i++)
		{
			if (x == MethodNames[i])
			{
				method = i;
				break;
			}
		}
		return method < 6;
	}

	private static double GetEnteredValue(TGIS_Shape shape)
	{
		string field = RunoffOptions.FieldDefinitions()[1].GetFieldName();
		return Convert.ToDouble(shape.GetField(field));
	}
}
