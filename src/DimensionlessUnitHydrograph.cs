/*
 * Builds a runoff hydrograph for one shape from a tabulated dimensionless curve, chosen by the PRF
 * label stored on the shape. ValidateInputs calls EnsurePrfSelected, which sets SelectedIndex.
 * Every later lookup of curve, peak factor and label branches on that index, so validation has to
 * run first. PrepareInputs scales the chosen curve into absolute times and flows in the times and
 * values lists. PrepareStep instead resamples the curve at the export step and convolves it with
 * excess rainfall into runoffSeries. Both paths call ComputePeak, which sets the shared fields
 * peakValue and risingTime that the other methods read.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

internal class DimensionlessUnitHydrograph : ChannelRouting
{
	internal const string StandardLabel = "Standard (483.4)";

	private const int StandardIndex = 0;

	private const int Prf100Index = 1;

	private const int Prf150Index = 2;

	private const int Prf200Index = 3;

	private const int Prf250Index = 4;

	private const int Prf300Index = 5;

	private const int Prf350Index = 6;

	private const int Prf400Index = 7;

	private const int Prf450Index = 8;

	private const int Prf500Index = 9;

	private const int Prf550Index = 10;

	private const int Prf600Index = 11;

	private const int UserEnteredIndex = 12;

	/// <summary>
	/// Positions here are the values SelectedIndex takes: 0 is the standard curve, 1 to 11 are the
	/// tabulated PRF curves and 12 is the user-entered entry. TrySelectPrf matches the shape's text
	/// against these strings exactly.
	/// </summary>
	internal static readonly string[] PrfLabels = new string[13]
	{
		"Standard (483.4)", "100", "150", "200", "250", "300", "350", "400", "450", "500",
		"550", "600", "User entered PRF"
	};

	/// <summary>
	/// Paired by position with StandardFlowRatios, so both arrays must keep the same length (33).
	/// Times are multiples of the rising time, and the flow ratio of 1.0 sits at time ratio 1.0.
	/// </summary>
	private static readonly double[] StandardTimeRatios = new double[33]
	{
		0.0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9,
		1.0, 1.1, 1.2, 1.3, 1.4, 1.5, 1.6, 1.7, 1.8, 1.9,
		2.0, 2.2, 2.4, 2.6, 2.8, 3.0, 3.2, 3.4, 3.6, 3.8,
		4.0, 4.5, 5.0
	};

	private static readonly double[] StandardFlowRatios = new double[33]
	{
		0.0, 0.03, 0.1, 0.19, 0.31, 0.47, 0.66, 0.82, 0.93, 0.99,
		1.0, 0.99, 0.93, 0.86, 0.78, 0.68, 0.56, 0.46, 0.39, 0.33,
		0.28, 0.207, 0.147, 0.107, 0.077, 0.055, 0.04, 0.029, 0.021, 0.015,
		0.011, 0.005, 0.0
	};

	/// <summary>
	/// Flow ratios sampled on an even time grid whose spacing comes from GetRatioCurve (0.2 here),
	/// so the 1.0 at position 5 lands at time ratio 1.0. Each curve starts and ends at zero.
	/// </summary>
	private static readonly double[] Prf100Ratios = new double[]
	{
		0.0, 0.8142, 0.9228, 0.9722, 0.9941, 1.0, 0.9955, 0.984, 0.9675, 0.9475,
		0.925, 0.9007, 0.8753, 0.849, 0.8223, 0.7954, 0.7685, 0.7417, 0.7153, 0.6893,
		0.6637, 0.6387, 0.6143, 0.5905, 0.5674, 0.5449, 0.5231, 0.5019, 0.4815, 0.4618,
		0.4427, 0.4243, 0.4065, 0.3894, 0.3729, 0.3571, 0.3418, 0.3272, 0.3131, 0.2996,
		0.2866, 0.2741, 0.2621, 0.2506, 0.2396, 0.229, 0.2189, 0.2092, 0.1999, 0.191,
		0.1825, 0.1743, 0.1665, 0.159, 0.1519, 0.145, 0.1385, 0.1322, 0.1262, 0.1205,
		0.115, 0.1098, 0.1048, 0.1, 0.0954, 0.091, 0.0869, 0.0829, 0.0791, 0.0754,
		0.072, 0.0686, 0.0655, 0.0624, 0.0596, 0.0568, 0.0542, 0.0517, 0.0493, 0.047,
		0.0448, 0.0427, 0.0407, 0.0388, 0.037, 0.0353, 0.0336, 0.0321, 0.0306, 0.0291,
		0.0278, 0.0265, 0.0252, 0.024, 0.0229, 0.0218, 0.0208, 0.0198, 0.0189, 0.018,
		0.0172, 0.0164, 0.0156, 0.0148, 0.0141, 0.0135, 0.0128, 0.0122, 0.0117, 0.0111,
		0.0106, 0.0101, 0.0096, 0.0091, 0.0087, 0.0083, 0.0079, 0.0075, 0.0072, 0.0068,
		0.0065, 0.0062, 0.0059, 0.0056, 0.0054, 0.0051, 0.0049, 0.0046, 0.0044, 0.0042,
		0.004, 0.0038, 0.0036, 0.0035, 0.0033, 0.0031, 0.003, 0.0028, 0.0027, 0.0026,
		0.0025, 0.0023, 0.0022, 0.0021, 0.002, 0.0019, 0.0018, 0.0017, 0.0017, 0.0016,
		0.0015, 0.0
	};

	private static readonly double[] Prf150Ratios = new double[]
	{
		0.0, 0.6869, 0.8635, 0.9499, 0.9893, 1.0, 0.9918, 0.971, 0.9415, 0.9062,
		0.8673, 0.8262, 0.784, 0.7415, 0.6994, 0.6582, 0.6181, 0.5794, 0.5422, 0.5067,
		0.4729, 0.4409, 0.4106, 0.382, 0.3551, 0.3298, 0.3061, 0.2839, 0.2631, 0.2438,
		0.2257, 0.2088, 0.1931, 0.1786, 0.165, 0.1524, 0.1407, 0.1299, 0.1199, 0.1106,
		0.102, 0.094, 0.0866, 0.0798, 0.0735, 0.0677, 0.0623, 0.0574, 0.0528, 0.0486,
		0.0447, 0.0411, 0.0378, 0.0348, 0.032, 0.0294, 0.027, 0.0248, 0.0228, 0.0209,
		0.0192, 0.0177, 0.0162, 0.0149, 0.0137, 0.0126, 0.0115, 0.0106, 0.0097, 0.0089,
		0.0082, 0.0075, 0.0069, 0.0063, 0.0058, 0.0053, 0.0049, 0.0045, 0.0041, 0.0037,
		0.0034, 0.0031, 0.0029, 0.0026, 0.0024, 0.0022, 0.002, 0.0019, 0.0017, 0.0016,
		0.0014, 0.0013, 0.0012, 0.0011, 0.001, 0.0009, 0.0008, 0.0008, 0.0007, 0.0007,
		0.0006, 0.0005, 0.0005, 0.0005, 0.0004, 0.0004, 0.0004, 0.0003, 0.0003, 0.0003,
		0.0002, 0.0002, 0.0002, 0.0002, 0.0002, 0.0002, 0.0001, 0.0001, 0.0001, 0.0001,
		0.0001, 0.0001, 0.0001, 0.0001, 0.0001, 0.0001, 0.0001, 0.0001, 0.0
	};

	private static readonly double[] Prf200Ratios = new double[]
	{
		0.0, 0.5489, 0.7911, 0.9212, 0.983, 1.0, 0.987, 0.954, 0.9082, 0.8545,
		0.7966, 0.7372, 0.6779, 0.6203, 0.565, 0.5128, 0.4638, 0.4183, 0.3763, 0.3377,
		0.3025, 0.2704, 0.2413, 0.2151, 0.1914, 0.1701, 0.151, 0.1339, 0.1186, 0.105,
		0.0928, 0.082, 0.0724, 0.0638, 0.0563, 0.0496, 0.0437, 0.0384, 0.0338, 0.0297,
		0.0261, 0.0229, 0.0201, 0.0176, 0.0155, 0.0136, 0.0119, 0.0104, 0.0091, 0.008,
		0.007, 0.0061, 0.0054, 0.0047, 0.0041, 0.0036, 0.0031, 0.0027, 0.0024, 0.0021,
		0.0018, 0.0016, 0.0014, 0.0012, 0.0011, 0.0009, 0.0008, 0.0007, 0.0006, 0.0005,
		0.0005, 0.0004, 0.0004, 0.0003, 0.0003, 0.0002, 0.0002, 0.0002, 0.0002, 0.0001,
		0.0001, 0.0001, 0.0001, 0.0001, 0.0001, 0.0001, 0.0001, 0.0
	};

	private static readonly double[] Prf250Ratios = new double[]
	{
		0.0, 0.4142, 0.7086, 0.8863, 0.9751, 1.0, 0.9809, 0.9332, 0.868, 0.7937,
		0.7159, 0.6388, 0.5648, 0.4957, 0.4322, 0.3747, 0.3233, 0.2778, 0.2378, 0.2028,
		0.1725, 0.1463, 0.1238, 0.1045, 0.088, 0.074, 0.0621, 0.0521, 0.0436, 0.0364,
		0.0304, 0.0253, 0.0211, 0.0175, 0.0146, 0.0121, 0.01, 0.0083, 0.0069, 0.0057,
		0.0047, 0.0039, 0.0032, 0.0027, 0.0022, 0.0018, 0.0015, 0.0012, 0.001, 0.0008,
		0.0007, 0.0006, 0.0005, 0.0004, 0.0003, 0.0003, 0.0002, 0.0002, 0.0001, 0.0001,
		0.0001, 0.0001, 0.0001, 0.0001, 0.0
	};

	private static readonly double[] Prf300Ratios = new double[]
	{
		0.0, 0.2943, 0.6201, 0.8458, 0.9656, 1.0, 0.9736, 0.9085, 0.8217, 0.7257,
		0.629, 0.5369, 0.4527, 0.3776, 0.3122, 0.2561, 0.2087, 0.1691, 0.1363, 0.1093,
		0.0873, 0.0695, 0.0551, 0.0436, 0.0343, 0.027, 0.0212, 0.0166, 0.0129, 0.0101,
		0.0078, 0.0061, 0.0047, 0.0037, 0.0028, 0.0022, 0.0017, 0.0013, 0.001, 0.0008,
		0.0006, 0.0005, 0.0003, 0.0003, 0.0002, 0.0002, 0.0001, 0.0001, 0.0001, 0.0
	};

	private static readonly double[] Prf350Ratios = new double[]
	{
		0.0, 0.197, 0.53, 0.8006, 0.9546, 1.0, 0.9651, 0.8803, 0.7703, 0.6532,
		0.5402, 0.4378, 0.349, 0.2743, 0.2131, 0.1638, 0.1248, 0.0944, 0.0708, 0.0529,
		0.0392, 0.0289, 0.0213, 0.0156, 0.0114, 0.0082, 0.006, 0.0043, 0.0031, 0.0022,
		0.0016, 0.0011, 0.0008, 0.0006, 0.0004, 0.0003, 0.0002, 0.0001, 0.0001, 0.0001,
		0.0001, 0.0
	};

	/// <summary>
	/// From this curve on, the grid spacing is 0.1, so the peak moves to position 10 to stay at
	/// time ratio 1.0.
	/// </summary>
	private static readonly double[] Prf400Ratios = new double[]
	{
		0.0, 0.027, 0.1244, 0.2732, 0.4429, 0.6081, 0.7517, 0.8642, 0.9421, 0.9863,
		1.0, 0.988, 0.9555, 0.9076, 0.8491, 0.7839, 0.7155, 0.6465, 0.579, 0.5144,
		0.4538, 0.3977, 0.3465, 0.3004, 0.2591, 0.2224, 0.1902, 0.162, 0.1376, 0.1164,
		0.0982, 0.0826, 0.0693, 0.0579, 0.0484, 0.0403, 0.0335, 0.0278, 0.023, 0.019,
		0.0157, 0.0129, 0.0106, 0.0087, 0.0072, 0.0059, 0.0048, 0.0039, 0.0032, 0.0026,
		0.0021, 0.0017, 0.0014, 0.0011, 0.0009, 0.0007, 0.0006, 0.0005, 0.0004, 0.0003,
		0.0003, 0.0002, 0.0002, 0.0001, 0.0001, 0.0001, 0.0001, 0.0001, 0.0
	};

	private static readonly double[] Prf450Ratios = new double[]
	{
		0.0, 0.011, 0.0739, 0.1975, 0.3614, 0.5371, 0.7, 0.8333, 0.9282, 0.9829,
		1.0, 0.985, 0.9447, 0.8859, 0.8151, 0.7377, 0.6581, 0.5798, 0.5051, 0.4357,
		0.3725, 0.3159, 0.266, 0.2224, 0.1849, 0.1528, 0.1257, 0.1029, 0.0838, 0.068,
		0.055, 0.0443, 0.0356, 0.0285, 0.0227, 0.0181, 0.0143, 0.0114, 0.009, 0.0071,
		0.0056, 0.0044, 0.0034, 0.0027, 0.0021, 0.0016, 0.0013, 0.001, 0.0008, 0.0006,
		0.0005, 0.0004, 0.0003, 0.0002, 0.0002, 0.0001, 0.0001, 0.0001, 0.0001, 0.0
	};

	private static readonly double[] Prf500Ratios = new double[]
	{
		0.0, 0.004, 0.0414, 0.1376, 0.2881, 0.4677, 0.6466, 0.8001, 0.913, 0.9791,
		1.0, 0.9817, 0.9328, 0.8623, 0.7788, 0.6893, 0.5996, 0.5135, 0.4338, 0.3621,
		0.2989, 0.2444, 0.198, 0.1591, 0.1269, 0.1006, 0.0792, 0.062, 0.0482, 0.0374,
		0.0288, 0.0221, 0.0169, 0.0129, 0.0098, 0.0074, 0.0056, 0.0042, 0.0031, 0.0023,
		0.0017, 0.0013, 0.001, 0.0007, 0.0005, 0.0004, 0.0003, 0.0002, 0.0002, 0.0001,
		0.0001, 0.0001, 0.0
	};

	private static readonly double[] Prf550Ratios = new double[]
	{
		0.0, 0.0013, 0.0218, 0.0923, 0.2242, 0.4012, 0.5922, 0.7649, 0.8964, 0.975,
		1.0, 0.9781, 0.9198, 0.837, 0.7405, 0.6396, 0.5408, 0.449, 0.3666, 0.2951,
		0.2344, 0.184, 0.1429, 0.1099, 0.0837, 0.0633, 0.0475, 0.0354, 0.0262, 0.0193,
		0.0141, 0.0103, 0.0074, 0.0054, 0.0038, 0.0027, 0.002, 0.0014, 0.001, 0.0007,
		0.0005, 0.0003, 0.0002, 0.0002, 0.0001, 0.0001, 0.0001, 0.0
	};

	private static readonly double[] Prf600Ratios = new double[]
	{
		0.0, 0.0004, 0.0108, 0.0596, 0.1703, 0.3392, 0.5378, 0.7282, 0.8785, 0.9704,
		1.0, 0.9741, 0.9058, 0.8101, 0.7008, 0.5891, 0.4831, 0.3875, 0.3049, 0.2358,
		0.1795, 0.1348, 0.0999, 0.0732, 0.0531, 0.0381, 0.0271, 0.0191, 0.0134, 0.0093,
		0.0064, 0.0044, 0.003, 0.002, 0.0014, 0.0009, 0.0006, 0.0004, 0.0003, 0.0002,
		0.0001, 0.0001, 0.0001, 0.0
	};

	/// <summary>
	/// Starts at the standard curve and is replaced by TrySelectPrf only when a label matches;
	/// subclasses can read it.
	/// </summary>
	protected int SelectedIndex;

	internal DimensionlessUnitHydrograph(TGIS_Shape shape, ArmInterfaceExporter exporter)
		: base(shape, exporter)
	{
		SelectedIndex = 0;
	}

	protected override string GetTypeLabel()
	{
		// Index 0 gives "483.4", a negative index "284", 1 to 11 the PRF label and anything higher
		// the user-entered label, so index 5 yields "Dimensionless UH (300)".
		string text;
		if (SelectedIndex == 0)
		{
			text = "483.4";
		}
		else if (SelectedIndex < 0)
		{
			text = "284";
		}
		else if (SelectedIndex < 12)
		{
			text = PrfLabels[SelectedIndex];
		}
		else
		{
			text = FormMain.UserEnteredLabel;
		}
		return "Dimensionless UH (" + text + ")";
	}

	internal static bool IsUserEntered(TGIS_Shape shape)
	{
		// Compares the raw field text with the user-entered label using exact, case-sensitive
		// string equality, so differently cased or padded text does not count as user entered.
		string field = RunoffOptions.FieldDefinitions()[6].GetFieldName();
		return AppHelpers.GetShapeFieldString(shape, field) == PrfLabels[12];
	}

	internal override bool ValidateInputs(Dictionary<string, RainfallWindow> windows)
	{
		// Must run before base validation so that later steps see the index chosen from the
		// current shape field.
		EnsurePrfSelected();
		return base.ValidateInputs(windows);
	}

	protected virtual void EnsurePrfSelected()
	{
		FieldCatalog.FieldDefinition definition = RunoffOptions.FieldDefinitions()[6];
		string field = definition.GetFieldName();
		string text = AppHelpers.GetShapeFieldString(GetShape(), field);
		// An empty field is written back to the shape as the standard label, so validation changes
		// the shape's data as a side effect.
		if (string.IsNullOrEmpty(text))
		{
			text = PrfLabels[0];
			GetShape().SetField(field, text);
		}
		// When no label matches, the error is logged but SelectedIndex keeps its previous value,
		// and ValidateInputs still returns the base result.
		if (!TrySelectPrf(text))
		{
			exporter.LogError(BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("9608"), definition.Caption) + AppConstants.ColonSeparator() + text);
		}
	}

	private bool TrySelectPrf(string label)
	{
		// Returns at the first exact match; the labels are distinct, so the search order does not
		// change the result.
		for (int i = 0; i < PrfLabels.Length; i++)
		{
			if (PrfLabels[i] == label)
			{
				SelectedIndex = i;
				return true;
			}
		}
		return false;
	}

	internal override void PrepareInputs()
	{
		// The duration passed here is 0.133 times the storage value, while BuildRunoff passes the
		// step length instead, so the two paths get different rising times.
		ComputePeak(0.133 * GetStorage());
		double[] array;
		double[] array2;
		if (SelectedIndex == 0)
		{
			array = StandardTimeRatios;
			array2 = StandardFlowRatios;
		}
		else
		{
			// Non-standard curves carry no time table, so their time ratios are rebuilt as 0,
			// interval, 2·interval and so on, one per flow ratio.
			array2 = GetRatioCurve(out var interval);
			array = BuildTimeAxis(interval, array2.Length);
		}
		// Falling time is the curve's last time ratio minus one, in rising-time units. For the
		// standard curve ending at 5.0 with a rising time of 2, times run from 0 to 10 and
		// fallingTime is 8.
		fallingTime = array[array.Length - 1] * risingTime - risingTime;
		times = new List<double>();
		values = new List<double>();
		// Each point becomes risingTime × time ratio and peakValue × flow ratio, in freshly
		// created lists that replace any earlier ones.
		for (int i = 0; i < array.Length; i++)
		{
			times.Add(risingTime * array[i]);
			values.Add(peakValue * array2[i]);
		}
	}

	private void ComputePeak(double duration)
	{
		// Sets peakValue and risingTime, which PrepareInputs, BuildRunoff and AddPulse read. The
		// rising time is half the given duration plus 0.6 times the storage value.
		double num = 0.001114835380576551;
		peakValue = GetPeakRateFactor();
		risingTime = duration / 2.0 + 0.6 * GetStorage();
		if (exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			peakValue = peakValue * (GetArea() / 0.404686) * 0.0015625 * 60.0 / risingTime * num;
		}
		else
		{
			// Flow scales with area and inversely with rising time. For a factor of 483.4, area
			// 640 and risingTime 60, 640 × 0.0015625 = 1 and 60/60 = 1, so peakValue is 483.4. The
			// SI branch first divides the area by 0.404686 and then applies the extra constant
			// num.
			peakValue = peakValue * GetArea() * 0.0015625 * 60.0 / risingTime;
		}
	}

	/// <summary>
	/// Returns count evenly spaced values starting at zero; for interval 0.1 and count 4 the axis
	/// is 0, 0.1, 0.2, 0.3. The values are built by repeated addition, so later ones carry
	/// floating-point rounding.
	/// </summary>
	private double[] BuildTimeAxis(double interval, int count)
	{
		double num = 0.0;
		double[] array = new double[count];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = num;
			num += interval;
		}
		return array;
	}

	protected virtual double GetPeakRateFactor()
	{
		double result = 0.0;
		switch (SelectedIndex)
		{
		case 0:
			result = 483.4;
			break;
		case 1:
			result = 100.0;
			break;
		case 2:
			result = 150.0;
			break;
		case 3:
			result = 200.0;
			break;
		case 4:
			result = 250.0;
			break;
		case 5:
			result = 300.0;
			break;
		case 6:
			result = 350.0;
			break;
		case 7:
			result = 400.0;
			break;
		case 8:
			result = 450.0;
			break;
		case 9:
			result = 500.0;
			break;
		case 10:
			result = 550.0;
			break;
		case 11:
			result = 600.0;
			break;
		}
		return result;
	}

	protected virtual double[] GetRatioCurve(out double interval)
	{
		double[] result = null;
		// Curves for factors up to 350 are tabulated every 0.2 of the rising time and keep this
		// default, while the cases from index 7 on set it to 0.1. Indexes 0 and 12 have no case
		// and return null.
		interval = 0.2;
		switch (SelectedIndex)
		{
		case 1:
			result = Prf100Ratios;
			break;
		case 2:
			result = Prf150Ratios;
			break;
		case 3:
			result = Prf200Ratios;
			break;
		case 4:
			result = Prf250Ratios;
			break;
		case 5:
			result = Prf300Ratios;
			break;
		case 6:
			result = Prf350Ratios;
			break;
		case 7:
			result = Prf400Ratios;
			interval = 0.1;
			break;
		case 8:
			result = Prf450Ratios;
			interval = 0.1;
			break;
		case 9:
			result = Prf500Ratios;
			interval = 0.1;
			break;
		case 10:
			result = Prf550Ratios;
			interval = 0.1;
			break;
		case 11:
			result = Prf600Ratios;
			interval = 0.1;
			break;
		}
		return result;
	}

	internal override bool HasOutflow()
	{
		return true;
	}

	internal override void PrepareStep()
	{
		BuildRunoff(exporter.ComputeStepMinutes());
	}

	private void BuildRunoff(double stepMinutes)
	{
		double[] array;
		double[] array2;
		if (SelectedIndex == 0)
		{
			array = StandardTimeRatios;
			array2 = StandardFlowRatios;
		}
		else
		{
			array2 = GetRatioCurve(out var interval);
			array = BuildTimeAxis(interval, array2.Length);
		}
		// Runs after the curve is chosen but before resampling, because ResampleCurve scales times
		// by the risingTime that this call sets from the step length.
		ComputePeak(stepMinutes);
		// Reads the existing runoffSeries.Time range, so it has to run before the array is
		// replaced by the step grid two lines below.
		List<DateTime> stepTimes = BuildTimes(stepMinutes);
		// Rainfall values are multiplied by the step length in hours, turning each step's rate
		// into a depth before that depth scales a copy of the curve.
		float stepHours = (float)(stepMinutes / 60.0);
		runoffSeries.Time = stepTimes.ToArray();
		runoffSeries.Value = new float[runoffSeries.Time.Length];
		float[] array3 = ResampleCurve(array, array2, stepMinutes);
		TimeSeriesType rainfall = GetExcessRainfall(stepTimes);
		// Each rainfall step adds a copy of the resampled curve starting at its own index, and the
		// copies are summed. This is a discrete convolution of excess rainfall with the unit
		// curve, scaled by peakValue.
		for (int i = 0; i < rainfall.Value.Length; i++)
		{
			AddPulse(rainfall.Value[i] * stepHours, i, array3, (float)peakValue);
		}
	}

	private float[] ResampleCurve(double[] timeRatios, double[] flowRatios, double step)
	{
		// position carries the last matched segment between calls, which works because the sample
		// times only increase.
		int position = 0;
		List<float> list = new List<float>();
		double[] array = ScaleTimes(timeRatios);
		list.Add(0f);
		double num = step;
		double num2 = array[array.Length - 1];
		while (num <= num2)
		{
			float value = Interpolate(array, flowRatios, num, ref position);
			list.Add(value);
			num += step;
		}
		list.Add(0f);
		return list.ToArray();
	}

	private float Interpolate(double[] timeAxis, double[] ratios, double time, ref int start)
	{
		float result = 0f;
		// Times before the first point or after the last point clamp to the end ratios, so no
		// extrapolation occurs.
		if (time <= timeAxis[0])
		{
			return (float)ratios[0];
		}
		if (time >= timeAxis[timeAxis.Length - 1])
		{
			return (float)ratios[timeAxis.Length - 1];
		}
		// Scans forward from start for the segment where timeAxis[i-1] < time <= timeAxis[i]; if
		// none is found, the result stays 0. For an axis of 0, 10, 20 with ratios 0, 1, 0.5, time
		// 15 gives a fraction of 0.5 and a value of 0.75.
		for (int i = start; i < timeAxis.Length; i++)
		{
			if (i > 0 && timeAxis[i - 1] < time && time <= timeAxis[i])
			{
				start = i;
				if (time == timeAxis[i])
				{
					result = (float)ratios[i];
				}
				else
				{
					double num = (time - timeAxis[i - 1]) / (timeAxis[i] - timeAxis[i - 1]);
					result = (float)(ratios[i - 1] + (ratios[i] - ratios[i - 1]) * num);
				}
				break;
			}
		}
		return result;
	}

	private double[] ScaleTimes(double[] timeRatios)
	{
		double[] array = new double[timeRatios.Length];
		for (int i = 0; i < timeRatios.Length; i++)
		{
			array[i] = timeRatios[i] * risingTime;
		}
		return array;
	}

	private TimeSeriesType GetExcessRainfall(List<DateTime> stepTimes)
	{
		TimeSeriesType timeSeriesType = GetRainGage().GetSeries().Clone();
		if (infiltrationSeries != null)
		{
			// Rainfall at index i is reduced by infiltration at index i + 1 and floored at zero.
			// The last rainfall value is left unchanged, and the infiltration series must be at
			// least as long as the rainfall series.
			for (int i = 0; i < timeSeriesType.Value.Length - 1; i++)
			{
				timeSeriesType.Value[i] -= infiltrationSeries.Value[i + 1];
				if (timeSeriesType.Value[i] < 0f)
				{
					timeSeriesType.Value[i] = 0f;
				}
			}
		}
		List<float> list = new List<float>();
		// Resamples the adjusted rainfall onto the step grid with isDepth false, then replaces the
		// series data with the result, so its values line up with the new runoffSeries.Time.
		GigaChart.InterpolateIntervalValues(stepTimes, list, timeSeriesType, isDepth: false);
		timeSeriesType.SetData(stepTimes, list, clearLists: true);
		return timeSeriesType;
	}

	private void AddPulse(float volume, int start, float[] curve, float scale)
	{
		// Steps with no excess rainfall would add nothing, so they are skipped.
		if (volume != 0f)
		{
			for (int i = 0; i < curve.Length; i++)
			{
				int num = start + i;
				// Contributions past the end of the series are dropped. A pulse at index 3 with a
				// 17-entry curve into a 10-entry series fills only indexes 3 to 9.
				if (num >= runoffSeries.Value.Length)
				{
					break;
				}
				runoffSeries.Value[num] += volume * curve[i] * scale;
			}
		}
	}

	private List<DateTime> BuildTimes(double stepMinutes)
	{
		List<DateTime> list = new List<DateTime>();
		DateTime dateTime = runoffSeries.Time[runoffSeries.Time.Length - 1];
		// Steps from the first to the last existing time, inclusive. A last time that falls off
		// the grid is left out, so 0:00 to 1:00 with a 25-minute step yields 0:00, 0:25 and 0:50.
		// stepMinutes must be positive for the loop to end.
		for (DateTime dateTime2 = runoffSeries.Time[0]; dateTime2 <= dateTime; dateTime2 = dateTime2.AddMinutes(stepMinutes))
		{
			list.Add(dateTime2);
		}
		return list;
	}
}
