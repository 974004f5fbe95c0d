using System;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

/// <summary>
/// Graph properties popup: a property grid of the graph settings (GraphStyleSet.Properties) of
/// the graph tab that opened it; each change is applied to the settings, saved and redrawn. The
/// static part builds and applies the same rows for the other grids (scatter properties), reads
/// the saved settings, and holds the row names. The choice types of the settings are stored by
/// name (Enum.Parse), so their order is free.
/// </summary>
public class FormGraphProperties : UserControl
{
	private static string[] cachedNames;

	private readonly GigaChart chart;

	private readonly ProcessStage stage;

	private readonly PropertyGrid propertyGrid;

	private readonly CustomProperty properties;

	private PropertyGrid exceedanceGrid;

	/// <summary>The popup that hosts this control; set by the graph before display.</summary>
	internal NPopup popup;

	public FormGraphProperties(GigaChart chart, ProcessStage stage, bool exceedanceEnabled)
	{
		this.chart = chart;
		this.stage = stage;
		Size = new Size(360, exceedanceEnabled && stage == ProcessStage.Value2 ? 560 : 420);
		propertyGrid = new PropertyGrid();
		propertyGrid.Dock = DockStyle.Fill;
		propertyGrid.ToolbarVisible = false;
		Controls.Add(propertyGrid);
		properties = new CustomProperty();
		AddGraphRows(properties, chart.gclass69_0, stage);
		properties.SetValue += OnSetValue;
	}

	/// <summary>Shows the exceedance plot's settings below the graph settings (duration tab).</summary>
	internal void SetExceedanceSettings(object settings)
	{
		if (settings == null)
		{
			return;
		}
		exceedanceGrid = new PropertyGrid();
		exceedanceGrid.Dock = DockStyle.Bottom;
		exceedanceGrid.Height = 140;
		exceedanceGrid.ToolbarVisible = false;
		exceedanceGrid.HelpVisible = false;
		Controls.Add(exceedanceGrid);
		exceedanceGrid.SelectedObject = settings;
		exceedanceGrid.PropertyValueChanged += delegate
		{
			chart.RefreshView(true);
		};
	}

	/// <summary>Called once the popup is on screen: the grid is filled then, so it sizes to the shown width.</summary>
	internal void OnDisplayed()
	{
		propertyGrid.SelectedObject = properties;
		propertyGrid.Focus();
	}

	private void OnSetValue(object sender, PropertyEventArgs e)
	{
		CustomPropertyItem item = e.GetProperty();
		object value = e.GetValue();
		item.SetValue(value);
		if (ApplyGraphRow(chart.gclass69_0, item.GetCaption(), value?.ToString() ?? string.Empty, stage))
		{
			chart.SaveSettings();
			chart.RefreshView(true);
		}
	}

	/// <summary>Names of the rows, built once; ClearCachedNames drops them with the other cached texts.</summary>
	private static string[] Names()
	{
		if (cachedNames == null)
		{
			cachedNames = new string[] { "Location", "Color", "Line Style", "Point Style", "Type", "Category", string.Empty };
		}
		return cachedNames;
	}

	internal static void ClearCachedNames()
	{
		cachedNames = null;
	}

	/// <summary>Category of the location style rows.</summary>
	internal static string GetLocationCategory()
	{
		return Names()[0];
	}

	/// <summary>Text appended to the descriptions of the colour and point style rows.</summary>
	internal static string GetDescriptionSuffix()
	{
		return Names()[6];
	}

	/// <summary>Name of the function type row (its choices are the graph's function types).</summary>
	internal static string GetFunctionTypeRowName()
	{
		return Names()[4];
	}

	/// <summary>Name of the function category row.</summary>
	internal static string GetFunctionCategoryRowName()
	{
		return Names()[5];
	}

	/// <summary>Name of the location row.</summary>
	internal static string GetLocationRowName()
	{
		return Names()[0];
	}

	/// <summary>Name of the line style row.</summary>
	internal static string GetLineStyleRowName()
	{
		return Names()[2];
	}

	/// <summary>Name of the colour row.</summary>
	internal static string GetColorRowName()
	{
		return Names()[1];
	}

	/// <summary>Name of the point style row.</summary>
	internal static string GetPointStyleRowName()
	{
		return Names()[3];
	}

	/// <summary>The graph settings rows of the scatter plot's grid.</summary>
	internal static void AddScatterGraphRows(CustomProperty properties, GraphStyleSet styles)
	{
		AddGraphRows(properties, styles, ProcessStage.Value1);
	}

	/// <summary>
	/// Adds the rows of the graph settings: the titles of the given tab (0 time series, 1 scatter,
	/// 2 duration, 3 IDF), the function type and category, and the display options. Each row is
	/// named by the key its value is saved under.
	/// </summary>
	internal static void AddGraphRows(CustomProperty properties, GraphStyleSet styles, ProcessStage stage)
	{
		GraphPropertiesState state = styles.Properties;
		string category = GigaChart.GeneralGroup;
		GetTitles(ref state, stage, out string mainTitle, out string subTitle);
		Add(properties, GigaChart.MainTitleKey, typeof(string), category, mainTitle ?? string.Empty);
		Add(properties, GigaChart.SubTitleKey, typeof(string), category, subTitle ?? string.Empty);
		properties.Properties.Add(new CustomPropertyItem(GetFunctionTypeRowName(), typeof(string), category, string.Empty, state.TypeName ?? string.Empty, false, typeof(ComboListEditor), null, 3, 0));
		properties.Properties.Add(new CustomPropertyItem(GetFunctionCategoryRowName(), typeof(string), category, string.Empty, state.Category ?? string.Empty, false, typeof(ComboListEditor), null, 3, 0));
		Add(properties, GigaChart.FontSizeKey, typeof(FontSize), category, state.FontSize);
		Add(properties, GigaChart.GridLineKey, typeof(GridLineControl), category, state.GridLines);
		Add(properties, GigaChart.GridStyleKey, typeof(GridStyle), category, state.GridStyle);
		Add(properties, GigaChart.GridBandsKey, typeof(OnOffType), category, state.GridBands);
		Add(properties, GigaChart.MinorTicksKey, typeof(HideShowType), category, state.MinorTicks);
		Add(properties, GigaChart.DataPointsKey, typeof(HideShowType), category, state.DataPoints);
		Add(properties, GigaChart.PointFillKey, typeof(PointFill), category, state.PointFill);
		Add(properties, GigaChart.PointOutlineKey, typeof(OnOffType), category, state.PointOutline);
		Add(properties, GigaChart.LegendStyleKey, typeof(TLegendStyle), category, state.LegendStyle);
		Add(properties, GigaChart.SeparateYAxisKey, typeof(OnOffType), category, state.SeparateYAxis);
		Add(properties, GigaChart.LockYAxisKey, typeof(OnOffType), category, state.LockYAxis);
		Add(properties, GigaChart.InvertRainfallKey, typeof(OnOffType), category, state.InvertRainfall);
		Add(properties, GigaChart.AntiAliasKey, typeof(OnOffType), category, state.AntiAlias);
		Add(properties, GigaChart.ZoomStyleKey, typeof(ZoomStyleType), category, state.ZoomStyle);
		Add(properties, GigaChart.ZoomWindowKey, typeof(OnOffType), category, state.ZoomWindow);
		Add(properties, GigaChart.PlaybackKey, typeof(HideShowType), category, state.Playback);
	}

	private static void Add(CustomProperty properties, string name, Type type, string category, object value)
	{
		properties.Properties.Add(new CustomPropertyItem(name, type, category, string.Empty, value, false));
	}

	private static void GetTitles(ref GraphPropertiesState state, ProcessStage stage, out string mainTitle, out string subTitle)
	{
		switch (stage)
		{
		case ProcessStage.Value1:
			mainTitle = state.ScatterMainTitle;
			subTitle = state.ScatterSubTitle;
			break;
		case ProcessStage.Value2:
			mainTitle = state.MainTitle2;
			subTitle = state.SubTitle2;
			break;
		case ProcessStage.Value3:
			mainTitle = state.MainTitle3;
			subTitle = state.SubTitle3;
			break;
		default:
			mainTitle = state.MainTitle;
			subTitle = state.SubTitle;
			break;
		}
	}

	/// <summary>
	/// Applies the text of a graph settings row to the settings. Returns false for a row that is
	/// not one of the graph settings (the caller handles it), or for a choice it cannot read.
	/// </summary>
	internal static bool ApplyGraphRow(GraphStyleSet styles, string name, string value, ProcessStage stage)
	{
		try
		{
			return Apply(ref styles.Properties, name, value, stage);
		}
		catch (ArgumentException)
		{
			return false;
		}
	}

	private static bool Apply(ref GraphPropertiesState state, string name, string value, ProcessStage stage)
	{
		if (name == GigaChart.MainTitleKey || name == GigaChart.SubTitleKey)
		{
			bool main = name == GigaChart.MainTitleKey;
			switch (stage)
			{
			case ProcessStage.Value1:
				if (main) state.ScatterMainTitle = value; else state.ScatterSubTitle = value;
				break;
			case ProcessStage.Value2:
				if (main) state.MainTitle2 = value; else state.SubTitle2 = value;
				break;
			case ProcessStage.Value3:
				if (main) state.MainTitle3 = value; else state.SubTitle3 = value;
				break;
			default:
				if (main) state.MainTitle = value; else state.SubTitle = value;
				break;
			}
			return true;
		}
		if (name == GetFunctionTypeRowName())
		{
			state.TypeName = value;
			return true;
		}
		if (name == GetFunctionCategoryRowName())
		{
			state.Category = value;
			return true;
		}
		switch (name)
		{
		case GigaChart.FontSizeKey:
			state.FontSize = Parse<FontSize>(value);
			return true;
		case GigaChart.GridLineKey:
			state.GridLines = Parse<GridLineControl>(value);
			return true;
		case GigaChart.GridStyleKey:
			state.GridStyle = Parse<GridStyle>(value);
			return true;
		case GigaChart.GridBandsKey:
			state.GridBands = Parse<OnOffType>(value);
			return true;
		case GigaChart.MinorTicksKey:
			state.MinorTicks = Parse<HideShowType>(value);
			return true;
		case GigaChart.DataPointsKey:
			state.DataPoints = Parse<HideShowType>(value);
			return true;
		case GigaChart.PointFillKey:
			state.PointFill = Parse<PointFill>(value);
			return true;
		case GigaChart.PointOutlineKey:
			state.PointOutline = Parse<OnOffType>(value);
			return true;
		case GigaChart.LegendStyleKey:
			state.LegendStyle = Parse<TLegendStyle>(value);
			return true;
		case GigaChart.SeparateYAxisKey:
			state.SeparateYAxis = Parse<OnOffType>(value);
			return true;
		case GigaChart.LockYAxisKey:
			state.LockYAxis = Parse<OnOffType>(value);
			return true;
		case GigaChart.InvertRainfallKey:
			state.InvertRainfall = Parse<OnOffType>(value);
			return true;
		case GigaChart.AntiAliasKey:
			state.AntiAlias = Parse<OnOffType>(value);
			return true;
		case GigaChart.ZoomStyleKey:
			state.ZoomStyle = Parse<ZoomStyleType>(value);
			return true;
		case GigaChart.ZoomWindowKey:
			state.ZoomWindow = Parse<OnOffType>(value);
			return true;
		case GigaChart.PlaybackKey:
			state.Playback = Parse<HideShowType>(value);
			return true;
		}
		return false;
	}

	private static T Parse<T>(string value) where T : struct
	{
		return (T)Enum.Parse(typeof(T), value);
	}

	private static T Read<T>(string group, string key, T defaultValue) where T : struct
	{
		string stored = AppHelpers.ReadRegistryString(GigaChart.GraphSection, group, key, defaultValue.ToString());
		return Enum.TryParse(stored, out T result) ? result : defaultValue;
	}

	/// <summary>
	/// Reads the graph settings saved by GigaChart.SaveSettings (same section, groups and keys);
	/// a missing or unreadable value keeps its default.
	/// </summary>
	internal static void LoadDefaults(GraphStyleSet styles)
	{
		string general = GigaChart.GeneralGroup;
		string scatter = GigaChart.ScatterPlotName;
		string section = GigaChart.GraphSection;
		GraphPropertiesState state = styles.Properties;
		state.DataPoints = Read(general, GigaChart.DataPointsKey, HideShowType.Hide);
		state.FontSize = Read(general, GigaChart.FontSizeKey, state.FontSize);
		state.GridLines = Read(general, GigaChart.GridLineKey, state.GridLines);
		state.InvertRainfall = Read(general, GigaChart.InvertRainfallKey, OnOffType.On);
		state.MainTitle = AppHelpers.ReadRegistryString(section, general, GigaChart.MainTitleKey, string.Empty);
		state.SubTitle = AppHelpers.ReadRegistryString(section, general, GigaChart.SubTitleKey, string.Empty);
		state.MainTitle2 = AppHelpers.ReadRegistryString(section, general, "Main Title2", string.Empty);
		state.SubTitle2 = AppHelpers.ReadRegistryString(section, general, "Sub Title2", string.Empty);
		state.ScatterMainTitle = AppHelpers.ReadRegistryString(section, scatter, GigaChart.MainTitleKey, string.Empty);
		state.ScatterSubTitle = AppHelpers.ReadRegistryString(section, scatter, GigaChart.SubTitleKey, string.Empty);
		state.MainTitle3 = AppHelpers.ReadRegistryString(section, general, "Main Title3", string.Empty);
		state.SubTitle3 = AppHelpers.ReadRegistryString(section, general, "Sub Title3", string.Empty);
		state.AntiAlias = Read(general, GigaChart.AntiAliasKey, OnOffType.On);
		state.ZoomStyle = Read(general, GigaChart.ZoomStyleKey, ZoomStyleType.FullZoom);
		state.ZoomWindow = Read(general, GigaChart.ZoomWindowKey, OnOffType.Off);
		state.Playback = Read(general, GigaChart.PlaybackKey, HideShowType.Hide);
		state.SeparateYAxis = Read(general, GigaChart.SeparateYAxisKey, OnOffType.Off);
		state.LockYAxis = Read(general, GigaChart.LockYAxisKey, OnOffType.Off);
		state.LegendStyle = Read(general, GigaChart.LegendStyleKey, TLegendStyle.TopSingleLine);
		state.PointOutline = Read(general, GigaChart.PointOutlineKey, OnOffType.Off);
		state.PointFill = Read(general, GigaChart.PointFillKey, PointFill.Solid);
		state.GridStyle = Read(general, GigaChart.GridStyleKey, GridStyle.Thin);
		state.GridBands = Read(general, GigaChart.GridBandsKey, OnOffType.Off);
		state.MinorTicks = Read(general, GigaChart.MinorTicksKey, HideShowType.Hide);
		styles.Properties = state;
	}

	/// <summary>
	/// Renames the function category of a category node of the graph's tree (every function under
	/// it, and the node's own function). Returns false when the name is unchanged.
	/// </summary>
	internal static bool RenameFunctionCategory(TreeNode node, string label)
	{
		if (string.Equals(node.Text, label, StringComparison.Ordinal))
		{
			return false;
		}
		if (node.Tag is FunctionType function)
		{
			function.Category = label;
		}
		foreach (TreeNode child in node.Nodes)
		{
			if (child.Tag is FunctionType childFunction)
			{
				childFunction.Category = label;
			}
		}
		return true;
	}

	public enum OnOffType
	{
		Off,
		On
	}

	public enum HideShowType
	{
		Hide,
		Show
	}

	/// <summary>Grid lines: thin, else dotted.</summary>
	public enum GridStyle
	{
		Thin,
		Dot
	}

	/// <summary>Fill of the data points: plain, or one of three gradients.</summary>
	public enum PointFill
	{
		Solid,
		BottomGradient,
		CenterGradient,
		UpperLeftGradient
	}

	public enum TLegendStyle
	{
		TopSingleLine,
		BottomSingleLine,
		RightMultiLine,
		InsideOverlapMultiLine
	}

	/// <summary>Zooming allowed: both axes, the x axis only (callers name it both ways), or none.</summary>
	public enum ZoomStyleType
	{
		FullZoom,
		XAxisOnly,
		XZoomOnly = XAxisOnly,
		None
	}
}
