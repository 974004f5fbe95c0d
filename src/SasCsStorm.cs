using PCSWMM;

/// <summary>
/// The Southern African SCS (SCS-SA) design storm: 24-hour cumulative distributions of types 1 to 4.
/// </summary>
internal class SasCsStorm : RegionalTableStorm
{
	internal static readonly string[] stormTypeNames = new string[] { "Type 1", "Type 2", "Type 3", "Type 4" };

	internal static string[] StormTypes
	{
		get
		{
			return stormTypeNames;
		}
	}

	internal SasCsStorm(string name, ProfileKind kind)
		: base(name, kind, stormTypeNames)
	{
	}
}
