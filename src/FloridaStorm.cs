using PCSWMM;

/// <summary>
/// The Florida Type II design storm: a total depth spread by the Florida modified Type II
/// distribution. It has no type or interval to choose.
/// </summary>
internal class FloridaStorm : RainfallStormModel
{
	internal FloridaStorm(string name, ProfileKind kind)
		: base(name, kind)
	{
	}

	// The Florida modified Type II table is published regional data that is not available here, so this storm has no profile.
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
