/// <summary>
/// Defaults of the climatology's snowmelt parameters and areal depletion curves.
/// </summary>
internal partial class ModelConstants
{
	/// <summary>
	/// Snowmelt defaults: dividing temperature, ATI weight, negative melt ratio, elevation,
	/// latitude and longitude correction.
	/// </summary>
	internal static readonly string[] SnowMeltDefaults = new string[6] { "34", "0.5", "0.6", "0.0", "50.0", "0.0" };

	/// <summary>
	/// Areal depletion curve defaults: the fraction of area covered at each of the ten depth
	/// fractions, all 1.0 (no depletion).
	/// </summary>
	internal static readonly string[] ADCurveDefaults = new string[10] { "1.0", "1.0", "1.0", "1.0", "1.0", "1.0", "1.0", "1.0", "1.0", "1.0" };
}
