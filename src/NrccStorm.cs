using PCSWMM;

/// <summary>
/// The NRCC design storm: the 24-hour distributions A to D of the Northeast Regional Climate Center.
/// </summary>
internal class NrccStorm : RegionalTableStorm
{
	internal static readonly string[] TypeNames = new string[] { "NRCC_A", "NRCC_B", "NRCC_C", "NRCC_D" };

	internal static string[] StormTypes
	{
		get
		{
			return TypeNames;
		}
	}

	internal NrccStorm(string name, ProfileKind kind)
		: base(name, kind, TypeNames)
	{
	}
}
