using PCSWMM;

/// <summary>
/// The MSE design storm: the 24-hour NRCS Mid-Southeast distributions 1 to 6.
/// </summary>
internal class MseStorm : RegionalTableStorm
{
	internal static readonly string[] TypeNames = new string[] { "MSE1", "MSE2", "MSE3", "MSE4", "MSE5", "MSE6" };

	internal static string[] StormTypes
	{
		get
		{
			return TypeNames;
		}
	}

	internal MseStorm(string name, ProfileKind kind)
		: base(name, kind, TypeNames)
	{
	}
}
