using PCSWMM;

/// <summary>
/// A 24-hour design storm whose cumulative distributions are published regional tables, one a type;
/// the type is chosen by name (method_11) among the subclass's list. The tables are not available
/// here, so such a storm has no profile and says so.
/// </summary>
internal abstract class RegionalTableStorm : DesignStormTypeModel
{
	private readonly string[] types;

	protected RegionalTableStorm(string name, ProfileKind kind, string[] types)
		: base(name, kind)
	{
		this.types = types;
		this.SetStormTypes(types);
		this.SetDurationHours(24.0);
	}

	/// <summary>The name carries the chosen type.</summary>
	protected override string BuildLabel()
	{
		int type = this.GetSelectedTypeIndex();
		this.SeriesName = types[type >= 0 && type < types.Length ? type : 0];
		return base.BuildLabel();
	}

	public override bool HasData()
	{
		this.SetTitle("The " + this.GetStormName() + " distribution table is not available.");
		return false;
	}

	public override TTimeseries GenerateSeries()
	{
		return this.HasData() ? base.GenerateSeries() : null;
	}
}
