using PCSWMM;

/// <summary>
/// The Calgary and Edmonton design storms. A Calgary storm is chosen by return period
/// (ChooseReturnPeriod) and lasts 1 hour or 24 hours (calgaryDurations); "All" takes every return period at the
/// 1-hour duration. An Edmonton storm is chosen by type (method_11): AES, 4 hours at 5 minutes,
/// or SCS, 24 hours at 15 minutes; and by return period (ChooseReturnPeriod). The series is in the fixed
/// intensity format.
/// </summary>
internal class CalgaryStorm : DesignStormTypeModel
{
	/// <summary>The Calgary storm durations.</summary>
	internal static readonly string[] calgaryDurations = new string[] { "1 hour", "24 hours" };

	/// <summary>The Calgary return periods; index 9 is all of them.</summary>
	internal static readonly string[] calgaryReturnPeriods = new string[] { "2 Year", "5 Year", "10 Year", "25 Year", "50 Year", "100 Year", "200 Year", "500 Year", "1000 Year", "All" };

	/// <summary>The Edmonton return periods.</summary>
	internal static readonly string[] edmontonReturnPeriods = new string[] { "2 Year", "5 Year", "10 Year", "25 Year", "50 Year", "100 Year" };

	/// <summary>The Edmonton storm types.</summary>
	internal static readonly string[] edmontonTypes = new string[] { "AES", "SCS" };

	private string returnPeriod;

	internal static string[] ReturnPeriods
	{
		get
		{
			return calgaryReturnPeriods;
		}
	}

	internal static string[] EdmontonReturnPeriods
	{
		get
		{
			return edmontonReturnPeriods;
		}
	}

	internal static string[] EdmontonTypes
	{
		get
		{
			return edmontonTypes;
		}
	}

	internal CalgaryStorm(string name, ProfileKind kind)
		: base(name, kind)
	{
		if (kind == ProfileKind.Edmonton)
		{
			this.SetStormTypes(edmontonTypes);
			this.SetDurationHours(4.0);
		}
		else
		{
			this.SetDurationHours(1.0);
		}
		this.SetTimeStep(5);
	}

	/// <summary>Chooses the return period by its name.</summary>
	internal void ChooseReturnPeriod(string period)
	{
		this.returnPeriod = period;
	}

	internal void SetReturnPeriod(string period)
	{
		this.returnPeriod = period;
	}

	/// <summary>The name carries the type (Edmonton) and the return period.</summary>
	protected override string BuildLabel()
	{
		this.SeriesName = this.Kind == ProfileKind.Edmonton ? edmontonTypes[this.GetSelectedTypeIndex() == 1 ? 1 : 0] + "_" + this.returnPeriod : this.returnPeriod;
		return base.BuildLabel();
	}

	// The Calgary and Edmonton design storm tables are published city data that are not available here, so this storm has no profile.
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
