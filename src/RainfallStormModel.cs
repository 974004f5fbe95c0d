using PCSWMM;

/// <summary>
/// Base of the design storms: a rainfall time series made from a storm profile, a total depth,
/// a duration and a time step. As an ISeriesData the name, rain format index, duration
/// ("factor", hours), interval text ("units", e.g. "0:05"), storm type list ("columns"), result
/// series, message ("title"), data check and description are reached through the interface; the
/// imethod_N names are the same members under the names the storm classes and the design storm
/// form use. Each storm kind overrides one of the naming, profile and series hooks below.
/// </summary>
internal class RainfallStormModel : ISeriesData
{
	/// <summary>
	/// The storms the design storm form lists, in its order (the order of the kinds).
	/// </summary>
	internal static readonly RainfallStormModel[] Storms = new RainfallStormModel[]
	{
		new CustomStorm("Custom", ProfileKind.Custom),
		new ScsStorm("SCS", ProfileKind.Scs),
		new RegionalProfile("AES", ProfileKind.Aes),
		new ChicagoStorm("Chicago", ProfileKind.Chicago),
		new QuartileRainfallSeries("Huff", ProfileKind.Huff),
		new HurricaneStorm("Hurricane Hazel", ProfileKind.HurricaneHazel),
		new HurricaneStorm("Timmins", ProfileKind.Timmins),
		new SasCsStorm("SCS-SA", ProfileKind.SouthAfricaScs),
		new CalgaryStorm("Calgary", ProfileKind.Calgary),
		new CalgaryStorm("Edmonton", ProfileKind.Edmonton),
		new IdfStorm("Symmetric", ProfileKind.Symmetric),
		new NoaaStorm("NOAA TP-30", ProfileKind.Noaa),
		new NrccStorm("NRCC", ProfileKind.Nrcc),
		new MseStorm("MSE", ProfileKind.Mse),
		new CaliforniaStorm("California", ProfileKind.California),
		new NevadaStorm("Nevada", ProfileKind.Nevada),
		new FloridaStorm("Florida Type II", ProfileKind.FloridaTypeII)
	};

	/// <summary>The kind of storm.</summary>
	internal ProfileKind profileKind;

	private readonly string stormName;

	private string name;

	private int formatIndex;

	private double duration;

	private string interval;

	private string[] columns;

	private TTimeseries series;

	private string title;

	private double totalDepth;

	private int step = 5;

	private bool describing;

	private string selectedType;

	internal RainfallStormModel(string name, ProfileKind kind)
	{
		this.stormName = name;
		this.profileKind = kind;
	}

	internal ProfileKind Kind
	{
		get
		{
			return this.profileKind;
		}
	}

	/// <summary>The name of the storm kind, as the form lists it.</summary>
	internal string GetStormName()
	{
		return this.stormName;
	}

	/// <summary>The total rainfall depth.</summary>
	internal double GetTotalDepth()
	{
		return this.totalDepth;
	}

	internal void SetTotalDepth(double depth)
	{
		this.totalDepth = depth;
	}

	internal void SetTotalRainfall(double depth)
	{
		this.totalDepth = depth;
	}

	/// <summary>The time step in minutes.</summary>
	internal int GetTimeStep()
	{
		return this.step;
	}

	internal void SetTimeStep(int minutes)
	{
		this.step = minutes;
	}

	internal void SetRainInterval(int minutes)
	{
		this.step = minutes;
	}

	/// <summary>Chooses the storm type or region by its name in the columns.</summary>
	internal void SelectType(string type)
	{
		this.selectedType = type;
	}

	internal void SetDesignStormType(string type)
	{
		this.selectedType = type;
	}

	/// <summary>The position of the chosen type or region in the columns, else the default one.</summary>
	protected int GetSelectedTypeIndex()
	{
		int index = AppHelpers.IndexOfTrimmedMatch(this.selectedType, this.columns);
		return index >= 0 ? index : this.GetDefaultRegionIndex();
	}


	/// <summary>The depth unit of the project: inches for US units (and without a project), else millimetres.</summary>
	internal string GetDepthUnit()
	{
		TProject project = AppContext.MainForm?.GetProject();
		if (project == null || (int)project.UnitSystem == 0)
		{
			return "in";
		}
		return "mm";
	}

	/// <summary>An empty series for the storm to fill, with its rows given as time offsets.</summary>
	internal TTimeseries NewSeries()
	{
		TTimeseries timeseries = new TTimeseries();
		timeseries.ID = this.GetName();
		return timeseries;
	}

	/// <summary>"H:MM" for a time offset in minutes.</summary>
	internal static string FormatTime(int minutes)
	{
		return (minutes / 60).ToString() + ":" + (minutes % 60).ToString("00");
	}

	// Hooks. Each storm kind overrides one of each chain; the chains end in the defaults.

	protected virtual string BuildStormName()
	{
		return this.BuildSeriesName();
	}

	protected virtual string BuildSeriesName()
	{
		return this.BuildLabel();
	}

	/// <summary>The default description: kind, total depth and unit, e.g. "SCS_25mm".</summary>
	protected virtual string BuildLabel()
	{
		return this.DefaultDescription();
	}

	private string DefaultDescription()
	{
		return (this.GetStormName() + "_" + this.GetTotalDepth().ToString() + this.GetDepthUnit()).Replace(' ', '_');
	}

	/// <summary>The storm profile, as the percentage or fraction table the storm kind uses.</summary>
	protected internal virtual double[] GetStormProfile()
	{
		return this.GetQuartileValues();
	}

	protected virtual double[] GetQuartileValues()
	{
		return this.GetSelectedProfile();
	}

	protected virtual double[] GetSelectedProfile()
	{
		return null;
	}

	/// <summary>The index of the region or type used when none of the listed ones is chosen.</summary>
	protected virtual int GetDefaultRegionIndex()
	{
		return 0;
	}

	/// <summary>Makes the series; null when the inputs give none.</summary>
	public virtual TTimeseries GenerateSeries()
	{
		return this.CreateSeries();
	}

	public virtual TTimeseries CreateSeries()
	{
		return null;
	}

	/// <summary>
	/// The series made from cumulative depths at the given minutes, in the project's rain format:
	/// 0 intensity, 1 volume per step, 2 cumulative.
	/// </summary>
	protected TTimeseries BuildFromCumulative(int[] minutes, double[] cumulative)
	{
		TTimeseries timeseries = this.NewSeries();
		this.SetIntervalText(FormatTime(this.GetTimeStep()));
		for (int i = 0; i < minutes.Length; i++)
		{
			timeseries.Dates.Add("");
			timeseries.Times.Add(FormatTime(minutes[i]));
			timeseries.Values.Add(cumulative[i].ToString());
		}
		if (this.GetRainFormat() != 2)
		{
			timeseries.ComputeDifferences();
		}
		if (this.GetRainFormat() == 0)
		{
			timeseries.ScaleFromPerMinute(this.GetTimeStep());
		}
		timeseries.RoundValues();
		return timeseries;
	}

	// ISeriesData

	/// <summary>The name of the result series; by default the storm's description.</summary>
	public string GetName()
	{
		return string.IsNullOrEmpty(this.name) ? this.GetDescription() : this.name;
	}

	public void SetName(string name)
	{
		this.name = name;
	}

	/// <summary>The rain format: 0 intensity, 1 volume, 2 cumulative.</summary>
	public int GetIndex()
	{
		return this.formatIndex;
	}

	public void SetIndex(int index)
	{
		this.formatIndex = index;
	}

	/// <summary>The duration in hours.</summary>
	public double GetFactor()
	{
		return this.duration;
	}

	public void SetFactor(double factor)
	{
		this.duration = factor;
	}

	/// <summary>The rain interval of the series, "H:MM".</summary>
	public string GetUnits()
	{
		return this.interval;
	}

	public void SetUnits(string units)
	{
		this.interval = units;
	}

	/// <summary>The storm types or regions to choose from.</summary>
	public string[] GetColumns()
	{
		return this.columns;
	}

	public void SetColumns(string[] columns)
	{
		this.columns = columns;
	}

	public TTimeseries GetSeries()
	{
		return this.series;
	}

	public void SetSeries(TTimeseries series)
	{
		this.series = series;
	}

	/// <summary>The message of the last check or run; empty when all went well.</summary>
	public string GetTitle()
	{
		return this.title;
	}

	public void SetTitle(string title)
	{
		this.title = title;
	}

	/// <summary>Whether the inputs can make a storm; when not, GetTitle says why.</summary>
	public virtual bool HasData()
	{
		return string.IsNullOrEmpty(this.title);
	}

	/// <summary>Makes the series from the current inputs and keeps it as the result.</summary>
	public TTimeseries Clone()
	{
		this.series = this.GenerateSeries();
		return this.series;
	}

	/// <summary>The description of the storm, used as the default series name.</summary>
	public string GetDescription()
	{
		// A storm kind may fall back on the description while building its own name.
		if (this.describing)
		{
			return this.DefaultDescription();
		}
		this.describing = true;
		try
		{
			return this.BuildStormName();
		}
		finally
		{
			this.describing = false;
		}
	}

	/// <summary>Where the storm profile comes from, for the series comment: the storm kind.</summary>
	public string GetSource()
	{
		return this.GetStormName();
	}

	internal void SetSeriesName(string name) => this.SetName(name);

	internal int GetRainFormat() => this.GetIndex();

	internal void SetRainFormat(int index) => this.SetIndex(index);

	internal double GetDurationHours() => this.GetFactor();

	internal void SetDurationHours(double factor) => this.SetFactor(factor);

	internal string GetIntervalText() => this.GetUnits();

	internal void SetIntervalText(string units) => this.SetUnits(units);

	internal string[] GetStormTypes() => this.GetColumns();

	internal void SetStormTypes(string[] columns) => this.SetColumns(columns);

	internal TTimeseries GetResultSeries() => this.GetSeries();

	internal string GetMessage() => this.GetTitle();

	internal void SetMessage(string title) => this.SetTitle(title);

	internal bool CanMakeStorm() => this.HasData();

	internal TTimeseries MakeSeries() => this.Clone();

	internal string GetStormDescription() => this.GetDescription();

	internal string GetProfileSource() => this.GetSource();
}
