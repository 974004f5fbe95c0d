using System;

/// <summary>
/// The SCS (NRCS) design storm: the 24-hour Type I, IA, II and III cumulative rainfall
/// distributions of TR-55, given as fractions of the total depth at tabulated hours. A shorter
/// storm is the central part of the 24-hour curve around its peak, rescaled to the full depth; the
/// 48-hour Type II storm is the 24-hour curve stretched to twice the length. The type is chosen by name
/// (method_11); the profile is the cumulative fraction at each time step, which DesignStormTypeModel turns into the series.
/// </summary>
internal class ScsStorm : DesignStormTypeModel
{
	internal static readonly string[] typeNames = new string[] { "Type I", "Type IA", "Type II", "Type III" };

	internal static string[] StormTypes
	{
		get
		{
			return typeNames;
		}
	}

	/// <summary>The hours at which each distribution is tabulated.</summary>
	private static readonly double[][] Hours = new double[][]
	{
		new double[] { 0, 2, 4, 6, 7, 8, 8.5, 9, 9.5, 9.75, 10, 10.5, 11, 11.5, 12, 13, 14, 16, 20, 24 },
		new double[] { 0, 2, 4, 6, 7, 7.5, 8, 8.5, 9, 9.5, 10, 10.5, 11, 11.5, 12, 13, 14, 16, 20, 24 },
		new double[] { 0, 2, 4, 6, 7, 8, 8.5, 9, 9.5, 10, 10.5, 11, 11.5, 11.75, 12, 12.5, 13, 13.5, 14, 16, 20, 24 },
		new double[] { 0, 2, 4, 6, 7, 8, 8.5, 9, 9.5, 10, 10.5, 11, 11.5, 12, 12.5, 13, 13.5, 14, 16, 20, 24 }
	};

	/// <summary>The cumulative fraction of the total depth at each tabulated hour.</summary>
	private static readonly double[][] Fractions = new double[][]
	{
		new double[] { 0, 0.035, 0.076, 0.125, 0.156, 0.194, 0.219, 0.254, 0.303, 0.362, 0.515, 0.583, 0.624, 0.654, 0.682, 0.727, 0.767, 0.830, 0.926, 1.0 },
		new double[] { 0, 0.050, 0.116, 0.206, 0.268, 0.310, 0.425, 0.480, 0.520, 0.550, 0.577, 0.601, 0.624, 0.645, 0.664, 0.701, 0.736, 0.800, 0.906, 1.0 },
		new double[] { 0, 0.022, 0.048, 0.080, 0.098, 0.120, 0.133, 0.147, 0.163, 0.181, 0.204, 0.235, 0.283, 0.357, 0.663, 0.735, 0.772, 0.799, 0.820, 0.880, 0.952, 1.0 },
		new double[] { 0, 0.020, 0.043, 0.072, 0.089, 0.115, 0.130, 0.148, 0.167, 0.189, 0.216, 0.250, 0.298, 0.500, 0.702, 0.751, 0.785, 0.811, 0.886, 0.957, 1.0 }
	};

	internal ScsStorm(string name, ProfileKind kind)
		: base(name, kind)
	{
		this.SetStormTypes(typeNames);
		this.SetDurationHours(24.0);
		this.SetTimeStep(6);
	}

	/// <summary>Type II when no listed type is chosen.</summary>
	protected override int GetDefaultRegionIndex()
	{
		return 2;
	}

	/// <summary>The name carries the chosen type.</summary>
	protected override string BuildLabel()
	{
		this.SeriesName = typeNames[this.TypeIndex()];
		return base.BuildLabel();
	}

	private int TypeIndex()
	{
		int type = this.GetSelectedTypeIndex();
		return type >= 0 && type < typeNames.Length ? type : 2;
	}

	/// <summary>The profile is a cumulative fraction per step, not a percentage.</summary>
	protected override bool UseDirectValues()
	{
		return true;
	}

	/// <summary>Cumulative fractions at 0, one step, two steps ... up to the duration.</summary>
	protected override double[] GetSelectedProfile()
	{
		int type = this.TypeIndex();
		double hours = this.GetDurationHours();
		int step = this.GetTimeStep();
		if (hours <= 0.0 || step <= 0)
		{
			return null;
		}
		int steps = (int)Math.Ceiling(hours * 60.0 / step);
		double[] profile = new double[steps + 1];
		for (int i = 0; i <= steps; i++)
		{
			double t = Math.Min(i * step / 60.0, hours);
			profile[i] = this.CumulativeAt(type, t, hours);
		}
		return profile;
	}

	/// <summary>The cumulative fraction t hours into a storm of the given length.</summary>
	private double CumulativeAt(int type, double t, double hours)
	{
		if (hours >= 24.0)
		{
			// 24 hours, or the 48-hour storm as the 24-hour curve stretched.
			return Interpolate(type, t * 24.0 / hours);
		}
		// The central part of the 24-hour curve, from 12 - hours/2 to 12 + hours/2.
		double start = 12.0 - hours / 2.0;
		double low = Interpolate(type, start);
		double high = Interpolate(type, start + hours);
		return (Interpolate(type, start + t) - low) / (high - low);
	}

	private static double Interpolate(int type, double hour)
	{
		double[] hours = Hours[type];
		double[] fractions = Fractions[type];
		if (hour <= hours[0])
		{
			return fractions[0];
		}
		for (int i = 1; i < hours.Length; i++)
		{
			if (hour <= hours[i])
			{
				return fractions[i - 1] + (fractions[i] - fractions[i - 1]) * (hour - hours[i - 1]) / (hours[i] - hours[i - 1]);
			}
		}
		return fractions[fractions.Length - 1];
	}
}
