using PCSWMM;
/// <summary>
/// Other names under which the sensitivity form's parts are reached, and the events tab that
/// InitializeComponent creates.
/// </summary>
public partial class FormSensitivity
{
	private EventsManager eventsManager;

	private SensitivityChartPanel[] gclass135_0
	{
		get { return chartPanels; }
		set { chartPanels = value; }
	}

	private Control4 control4_0
	{
		get { return nTabControl1; }
		set { nTabControl1 = value; }
	}

	private Control4 functionTabs => nTabControl1;

	private SensitivityChartPanel[] methods_panels => chartPanels;

	private ClickJumpTrackBar[] objFnTrackBars => trackBars;

	private ObjFunction objFn
	{
		get { return objFnTab; }
		set { objFnTab = value; }
	}

	private ErrFunction errFn
	{
		get { return errorTab; }
		set { errorTab = value; }
	}

	private GraphStyleSet gclass69_0
	{
		get { return graphStyles; }
		set { graphStyles = value; }
	}

	internal GraphStyleSet graphStyleSet
	{
		get { return graphStyles; }
		set { graphStyles = value; }
	}

	private TimeRange gclass65_0
	{
		get { return timeRange; }
		set { timeRange = value; }
	}

	private PanelLayout enum10_0
	{
		get { return panelLayout; }
		set { panelLayout = value; }
	}

	private Control4 tabControl => nTabControl1;

	private SensitivityChartPanel[] plotInfo => chartPanels;

	/// <summary>The graph styles hold the selected series (category, type, units, location).</summary>
	private GraphStyleSet fittingPanel => graphStyles;
}
