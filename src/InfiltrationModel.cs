/*
 * Base for infiltration methods chosen by a method name stored in a shape field. Create reads that
 * name, writing "Green-Ampt" into the shape when the field is blank, and maps it to an index in
 * MethodNames. It then builds the matching subclass and fills in the unit system, shape and
 * subcatchment before Validate and OnInitialize run, so overrides can use them. An unrecognized
 * name logs an error and yields null. Monthly adjustment factors come from project climatology,
 * and SetMonth selects one; the base virtual hooks return zero, an empty array or nothing.
 */
using System;

internal partial class InfiltrationModel
{
	/// <summary>
	/// These indices match the order of MethodNames and the cases in CreateModel.
	/// </summary>
	internal const int MethodHorton = 0;
	internal const int MethodGreenAmpt = 1;
	internal const int MethodScsCn = 2;
	internal const int MethodInitialConstant = 3;
	protected const int IndexFirst = 0;
	protected const int IndexSecond = 1;
	protected const double Tolerance = 1E-06;
	protected const double SmallTolerance = 1E-10;
	protected const int SecondsPerDay = 86400;
	protected const double TimeStepHours = 0.004167;
	internal const int StatusUnset = 0;
	internal const int StatusSet = 1;
	internal const int StatusLinked = 2;
	internal static readonly string[] MethodNames = new string[4]
	{
		"Horton",
		"Green-Ampt",
		"SCS CN",
		"Initial and const. rate"
	};
	/// <summary>
	/// A 3 by 2 table; GetTableValueForModel picks the column from unitSystem, so that code must be
	/// 0 or 1.
	/// </summary>
	private static double[,] conversionFactors = new double[3, 2]
	{
		{ 43200.0, 1097280.0 },
		{ 12.0, 304.8 },
		{ 2.2956E-05, 9.2903E-06 }
	};
	private double[] monthlyFactors;
	internal double currentFactor;
	internal double adjustFactor;
	protected TatukGIS.NDK.TGIS_Shape shape;
	protected SubcatchmentModel context;
	private int unitSystem;

	internal void InitializeMonthlyFactors(PCSWMM.TProject project)
	{
		currentFactor = 1.0;
		adjustFactor = 1.0;
		monthlyFactors = new double[12];
		string[] array = project?.Climatology.CondAdjust;
		for (int i = 0; i < monthlyFactors.Length; i++)
		{
			if (array != null && !string.IsNullOrEmpty(array[i]))
			{
				monthlyFactors[i] = System.Convert.ToDouble(array[i]);
			}
			else
			{
				monthlyFactors[i] = 1.0;
			}
		}
	}

	internal void SetMonth(System.DateTime date)
	{
		// Requires InitializeMonthlyFactors to have run; January maps to index 0 and December to
		// index 11.
		currentFactor = monthlyFactors[date.Month - 1];
	}

	internal static InfiltrationModel Create(TatukGIS.NDK.TGIS_Shape sourceShape, SubcatchmentModel subcatchment)
	{
		InfiltrationModel model = CreateModel(GetModelIndex(sourceShape));
		if (model != null)
		{
			model.unitSystem = subcatchment.GetUnitSystemCode();
			model.shape = sourceShape;
			model.context = subcatchment;
			model.Validate();
			model.OnInitialize();
		}
		else
		{
			subcatchment.exporter.LogError(Localizer2.GetLocalizedString("9740") + AppConstants.ColonSeparator() + GetMethodName(sourceShape));
		}
		return model;
	}

	/// <summary>
	/// May write to the shape: a blank method field is set to the default and yields index 1.
	/// </summary>
	internal static int GetModelIndex(TatukGIS.NDK.TGIS_Shape sourceShape)
	{
		string text = GetMethodName(sourceShape);
		if (string.IsNullOrEmpty(text))
		{
			text = AssignDefaultMethod(sourceShape);
		}
		return FindMethodIndex(text);
	}

	private static string GetMethodName(TatukGIS.NDK.TGIS_Shape sourceShape)
	{
		string fieldName = RunoffOptions.FieldDefinitions()[2].ShortName;
		return AppHelpers.GetShapeFieldString(sourceShape, fieldName);
	}

	private static string AssignDefaultMethod(TatukGIS.NDK.TGIS_Shape sourceShape)
	{
		string text = RunoffOptions.FieldDefinitions()[2].ShortName;
		string text2 = MethodNames[1];
		sourceShape.SetField(text, text2);
		return text2;
	}

	/// <summary>
	/// Returns null for -1 or any index outside 0 to 3.
	/// </summary>
	private static InfiltrationModel CreateModel(int methodIndex)
	{
		InfiltrationModel result = null;
		switch (methodIndex)
		{
		case 0:
			result = new HortonModel();
			break;
		case 1:
			result = new GreenAmptModel();
			break;
		case 2:
			result = new ExponentialInfiltration();
			break;
		case 3:
			result = new InitialConstantRateModel();
			break;
		}
		return result;
	}

	internal static int FindMethodIndex(string methodName)
	{
		for (int i = 0; i < MethodNames.Length; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(methodName, MethodNames[i]))
			{
				return i;
			}
		}
		// -1 means no name in MethodNames matched.
		return -1;
	}

	internal virtual double ComputeRate(double value1, double value2, double value3)
	{
		return 0.0;
	}

	/// <summary>
	/// Logs the shape's Name and the computed values when ValidateResult returns 0; the base
	/// returns 0 for every input, so subclasses that do not override it always log.
	/// </summary>
	private void Validate()
	{
		double[] array = ComputeSeries();
		if (ValidateResult(array) == 0)
		{
			context.exporter.LogError(string.Format(Localizer2.GetLocalizedString("9741"), shape.GetField("Name")) + string.Join<double>(", ", array));
		}
	}

	protected virtual double[] ComputeSeries()
	{
		return new double[0];
	}

	protected virtual int ValidateResult(double[] values)
	{
		return 0;
	}

	protected virtual void OnInitialize()
	{
	}

	protected virtual void AdjustResult(ref double[] values)
	{
	}

	protected virtual void OnAfterCompute(double[] values)
	{
	}

	internal static double GetTableValue(int row, int column)
	{
		return conversionFactors[row, column];
	}

	internal double GetTableValueForModel(int row)
	{
		return conversionFactors[row, unitSystem];
	}

	protected double AbsoluteValue(double value)
	{
		return System.Math.Abs(value);
	}

	protected double MinOf(double value1, double value2)
	{
		return System.Math.Min(value1, value2);
	}

	protected double MaxOf(double value1, double value2)
	{
		return System.Math.Max(value1, value2);
	}

	protected double NaturalLog(double value)
	{
		return System.Math.Log(value);
	}

	protected double Exponential(double value)
	{
		return System.Math.Exp(value);
	}

	protected double SquareRoot(double value)
	{
		return System.Math.Sqrt(value);
	}

	/// <summary>
	/// True only for indices 0 and 1; the other names and unknown names give false.
	/// </summary>
	internal static bool IsSupportedMethod(string methodName)
	{
		switch (FindMethodIndex(methodName))
		{
		default:
			return false;
		case 0:
		case 1:
			return true;
		}
	}
}
