using PCSWMM;

/// <summary>
/// The California design storm: the 24-hour NRCS California distributions 1 to 6.
/// </summary>
internal class CaliforniaStorm : RegionalTableStorm
{
	internal static readonly string[] stormTypeNames = new string[] { "CA_1", "CA_2", "CA_3", "CA_4", "CA_5", "CA_6" };

	internal static string[] StormTypes
	{
		get
		{
			return stormTypeNames;
		}
	}

	internal CaliforniaStorm(string name, ProfileKind kind)
		: base(name, kind, stormTypeNames)
	{
	}
}
