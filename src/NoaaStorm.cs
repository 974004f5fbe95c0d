using PCSWMM;

/// <summary>
/// The NOAA design storm: the 24-hour NRCS distributions A to D derived from NOAA rainfall frequency data.
/// </summary>
internal class NoaaStorm : RegionalTableStorm
{
	internal static readonly string[] string_7 = new string[] { "NOAA_A", "NOAA_B", "NOAA_C", "NOAA_D" };

	internal static string[] StormTypes
	{
		get
		{
			return string_7;
		}
	}

	internal NoaaStorm(string name, ProfileKind kind)
		: base(name, kind, string_7)
	{
	}
}
