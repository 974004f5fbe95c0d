using PCSWMM;

/// <summary>
/// The NOAA design storm: the 24-hour NRCS distributions A to D derived from NOAA rainfall frequency data.
/// </summary>
internal class NoaaStorm : RegionalTableStorm
{
	internal static readonly string[] TypeNames = new string[] { "NOAA_A", "NOAA_B", "NOAA_C", "NOAA_D" };

	internal static string[] StormTypes
	{
		get
		{
			return TypeNames;
		}
	}

	internal NoaaStorm(string name, ProfileKind kind)
		: base(name, kind, TypeNames)
	{
	}
}
