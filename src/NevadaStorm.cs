using PCSWMM;

/// <summary>
/// The Nevada design storm: the 24-hour NRCS Nevada distributions.
/// </summary>
internal class NevadaStorm : RegionalTableStorm
{
	internal static readonly string[] DistributionNames = new string[] { "NV_1", "NV_2", "NV_3", "NV_4" };

	internal static string[] StormTypes
	{
		get
		{
			return DistributionNames;
		}
	}

	internal NevadaStorm(string name, ProfileKind kind)
		: base(name, kind, DistributionNames)
	{
	}
}
