using PCSWMM;

/// <summary>
/// The NOAA design storm: the 24-hour NRCS distributions A to D derived from NOAA rainfall frequency data.
/// The type is chosen by name (method_11) among string_7.
/// </summary>
internal class NoaaStorm : DesignStormTypeModel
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
		: base(name, kind)
	{
		this.imethod_9(string_7);
		this.imethod_5(24.0);
	}

	/// <summary>The name carries the chosen type.</summary>
	protected override string BuildLabel()
	{
		int type = this.method_12();
		this.SeriesName = string_7[type >= 0 && type < string_7.Length ? type : 0];
		return base.BuildLabel();
	}

	// The distribution tables are published regional data that are not available here, so this storm has no profile.
	public override bool HasData()
	{
		this.SetTitle("The " + this.method_0() + " distribution table is not available.");
		return false;
	}

	public override TTimeseries GenerateSeries()
	{
		return this.HasData() ? base.GenerateSeries() : null;
	}
}
