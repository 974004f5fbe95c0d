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
	internal static readonly RainfallStormModel[] gclass290_0 = new RainfallStormModel[]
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
	internal ProfileKind genum45_0;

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
		this.genum45_0 = kind;
	}

	internal ProfileKind Kind
	{
		get
		{
			return this.genum45_0;
		}
	}

	/// <summary>The name of the storm kind, as the form lists it.</summary>
	internal string method_0()
	{
		return this.stormName;
	}

	/// <summary>The total rainfall depth.</summary>
	internal double method_2()
	{
		return this.totalDepth;
	}

	internal void method_3(double depth)
	{
		this.totalDepth = depth;
	}

	internal void SetTotalRainfall(double depth)
	{
		this.totalDepth = depth;
	}

	/// <summary>The time step in minutes.</summary>
	internal int method_4()
	{
		return this.step;
	}

	internal void method_5(int minutes)
	{
		this.step = minutes;
	}

	internal void SetRainInterval(int minutes)
	{
		this.step = minutes;
	}

	/// <summary>Chooses the storm type or region by its name in the columns.</summary>
	internal void method_11(string type)
	{
		this.selectedType = type;
	}

	internal void SetDesignStormType(string type)
	{
		this.selectedType = type;
	}

	/// <summary>The position of the chosen type or region in the columns, else the default one.</summary>
	protected int method_12()
	{
		int index = AppHelpers.IndexOfTrimmedMatch(this.selectedType, this.columns);
		return index >= 0 ? index : this.GetDefaultRegionIndex();
	}


	/// <summary>The depth unit of the project: inches for US units (and without a project), else millimetres.</summary>
	internal string method_6()
	{
		TProject project = AppContext.MainForm?.GetProject();
		if (project == null || (int)project.UnitSystem == 0)
		{
			return "in";
		}
		return "mm";
	}

	/// <summary>An empty series for the storm to fill, with its rows given as time offsets.</summary>
	internal TTimeseries method_9()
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
		return (this.method_0() + "_" + this.method_2().ToString() + this.method_6()).Replace(' ', '_');
	}

	/// <summary>The storm profile, as the percentage or fraction table the storm kind uses.</summary>
	protected internal virtual double[] vmethod_0()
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
		TTimeseries timeseries = this.method_9();
		this.imethod_7(FormatTime(this.method_4()));
		for (int i = 0; i < minutes.Length; i++)
		{
			timeseries.Dates.Add("");
			timeseries.Times.Add(FormatTime(minutes[i]));
			timeseries.Values.Add(cumulative[i].ToString());
		}
		if (this.imethod_2() != 2)
		{
			timeseries.ComputeDifferences();
		}
		if (this.imethod_2() == 0)
		{
			timeseries.ScaleFromPerMinute(this.method_4());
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
		return this.method_0();
	}

	internal void imethod_1(string name) => this.SetName(name);

	internal int imethod_2() => this.GetIndex();

	internal void imethod_3(int index) => this.SetIndex(index);

	internal double imethod_4() => this.GetFactor();

	internal void imethod_5(double factor) => this.SetFactor(factor);

	internal string imethod_6() => this.GetUnits();

	internal void imethod_7(string units) => this.SetUnits(units);

	internal string[] imethod_8() => this.GetColumns();

	internal void imethod_9(string[] columns) => this.SetColumns(columns);

	internal TTimeseries imethod_10() => this.GetSeries();

	internal string imethod_12() => this.GetTitle();

	internal void imethod_13(string title) => this.SetTitle(title);

	internal bool imethod_14() => this.HasData();

	internal TTimeseries imethod_15() => this.Clone();

	internal string imethod_16() => this.GetDescription();

	internal string imethod_17() => this.GetSource();
}
