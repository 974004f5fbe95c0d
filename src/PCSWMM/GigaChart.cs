/*
 * Configures ProEssentials scientific graphs from the saved graph properties, writes those
 * properties to the registry, gathers the selected time series into grouped function lists, and
 * handles mouse presses on the main and scatter graphs. ApplyGraphSettings is the entry point for
 * a full rebuild. It clears a chart, applies library defaults through ApplyImageAndDataSettings
 * and ApplyDefaultGraphSetup, then layers user properties through ApplyTitlesAndColors,
 * ApplyLegendLayout, ApplyGraphAppearance and ApplyGridSettings, so later steps override earlier
 * ones. RefreshSelectedLocations copies check state from the file tree into each TimeSeriesType,
 * rebuilds timeSeriesTypes and functionTypes, and hands one shared item list to every dependent
 * panel. gclass69_0.Properties is the state shared by the appearance methods and SaveSettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using PCSWMM;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
	/// <summary>
	/// Persists the general graph options under GraphSection. Enum values are stored by their
	/// ToString names, and the selected edit tab is stored as an int.
	/// </summary>
	internal void SaveSettings()
	{
		// All writes share one try block, so the first write that throws skips every write after
		// it; the exception is only written to the console.
		try
		{
			AppHelpers.WriteRegistryObject(GraphSection, GeneralGroup, ShowFnPanelSetting, GetHideFunctionPanel());
			AppHelpers.WriteRegistryObject(GraphSection, GeneralGroup, ShowScenariosSetting, IsShowScenariosChecked());
			AppHelpers.WriteRegistryObject(GraphSection, GeneralGroup, ShowEventAnnotationsSetting, HasEvents);
			AppHelpers.WriteRegistryObject(GraphSection, GeneralGroup, ShowEventTitleSetting, EventsManager.ClearTitleCommand.Checked);
			AppHelpers.WriteRegistryObject(GraphSection, GeneralGroup, ShowErrorAnnotationSetting, GetIsDeriveEnabled());
			AppHelpers.WriteRegistryObject(GraphSection, GeneralGroup, ShowObjectiveSetting, ForceRedraw);
			AppHelpers.WriteRegistryInt(GraphSection, GeneralGroup, EditTabName, editControl.GetSelectedIndex());
			string value = gclass69_0.Properties.DataPoints.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, DataPointsKey, value);
			value = gclass69_0.Properties.FontSize.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, FontSizeKey, value);
			value = gclass69_0.Properties.GridLines.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, GridLineKey, value);
			value = gclass69_0.Properties.InvertRainfall.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, InvertRainfallKey, value);
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, MainTitleKey, gclass69_0.Properties.MainTitle);
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, SubTitleKey, gclass69_0.Properties.SubTitle);
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, "Main Title2", gclass69_0.Properties.MainTitle2);
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, "Sub Title2", gclass69_0.Properties.SubTitle2);
			// Scatter titles reuse the MainTitleKey and SubTitleKey names but live in the
			// ScatterPlotName group, so they do not overwrite the general titles.
			AppHelpers.WriteRegistryString(GraphSection, ScatterPlotName, MainTitleKey, gclass69_0.Properties.ScatterMainTitle);
			AppHelpers.WriteRegistryString(GraphSection, ScatterPlotName, SubTitleKey, gclass69_0.Properties.ScatterSubTitle);
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, "Main Title3", gclass69_0.Properties.MainTitle3);
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, "Sub Title3", gclass69_0.Properties.SubTitle3);
			value = gclass69_0.Properties.AntiAlias.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, AntiAliasKey, value);
			value = gclass69_0.Properties.ZoomStyle.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, ZoomStyleKey, value);
			value = gclass69_0.Properties.ZoomWindow.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, ZoomWindowKey, value);
			value = gclass69_0.Properties.Playback.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, PlaybackKey, value);
			value = gclass69_0.Properties.SeparateYAxis.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, SeparateYAxisKey, value);
			value = gclass69_0.Properties.LockYAxis.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, LockYAxisKey, value);
			value = gclass69_0.Properties.LegendStyle.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, LegendStyleKey, value);
			value = gclass69_0.Properties.PointOutline.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, PointOutlineKey, value);
			value = gclass69_0.Properties.PointFill.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, PointFillKey, value);
			value = gclass69_0.Properties.GridStyle.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, GridStyleKey, value);
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, GridBandsKey, gclass69_0.Properties.GridBands.ToString());
			value = gclass69_0.Properties.MinorTicks.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, MinorTicksKey, value);
			value = gclass69_0.DefaultLineType.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, DefaultLineStyleSetting, value);
			value = gclass69_0.DefaultPointType.ToString();
			AppHelpers.WriteRegistryString(GraphSection, GeneralGroup, DefaultPointStyleSetting, value);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Grid settings are applied first because they reset GridLineColor to light gray. The favorite
	/// check below has to run after them to override that color.
	/// </summary>
	internal void ApplyGraphAppearance(Gigasoft.ProEssentials.Pesgo chart)
	{
		ApplyGridSettings(chart);
		gclass69_0.Properties.ApplyFontSize(chart);
		if (isFavoriteModified)
		{
			chart.PeColor.GridLineColor = System.Drawing.Color.Black;
		}
		else
		{
			chart.PeColor.GridLineColor = System.Drawing.Color.LightGray;
		}
		// Any ZoomStyle other than FullZoom or XAxisOnly disables zooming.
		if (gclass69_0.Properties.ZoomStyle == FormGraphProperties.ZoomStyleType.FullZoom)
		{
			chart.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.HorzAndVert;
		}
		else if (gclass69_0.Properties.ZoomStyle == FormGraphProperties.ZoomStyleType.XAxisOnly)
		{
			chart.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.Horizontal;
		}
		else
		{
			chart.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.None;
		}
		if (gclass69_0.Properties.ZoomWindow == FormGraphProperties.OnOffType.On)
		{
			chart.PePlot.ZoomWindow.Show = true;
		}
		else
		{
			chart.PePlot.ZoomWindow.Show = false;
		}
		chart.PePlot.MarkDataPoints = gclass69_0.Properties.DataPoints == FormGraphProperties.HideShowType.Show;
		if (gclass69_0.Properties.PointOutline == FormGraphProperties.OnOffType.On)
		{
			// Alpha 150 gives a partly transparent black outline. When the outline is off, 0 is
			// written to the same raw property.
			System.Drawing.Color value = System.Drawing.Color.FromArgb(150, 0, 0, 0);
			Gigasoft.ProEssentials.Api.PEnset(chart.PeSpecial.HObject, 1939, value.ToArgb());
		}
		else
		{
			Gigasoft.ProEssentials.Api.PEnset(chart.PeSpecial.HObject, 1939, 0);
		}
		// Maps the PointFill choice to a raw library code: BottomGradient gives 1, CenterGradient
		// gives 12, UpperLeftGradient gives 16, and any other value leaves 0.
		int pe_Value = 0;
		if (gclass69_0.Properties.PointFill == FormGraphProperties.PointFill.BottomGradient)
		{
			pe_Value = 1;
		}
		else if (gclass69_0.Properties.PointFill == FormGraphProperties.PointFill.CenterGradient)
		{
			pe_Value = 12;
		}
		else if (gclass69_0.Properties.PointFill == FormGraphProperties.PointFill.UpperLeftGradient)
		{
			pe_Value = 16;
		}
		Gigasoft.ProEssentials.Api.PEnset(chart.PeSpecial.HObject, 1938, pe_Value);
		GigaChart.ApplyRenderQuality(chart, gclass69_0.Properties.AntiAlias);
		// This runs after ApplyRenderQuality, so the high-speed software engine replaces whatever
		// engine that call chose. When it is off, the engine from ApplyRenderQuality stays.
		if (gclass69_0.Properties.HighSpeedRendering == FormGraphProperties.OnOffType.On)
		{
			chart.PeConfigure.RenderEngine = Gigasoft.ProEssentials.Enums.RenderEngine.Software_High_Speed;
		}
	}

	internal void ApplyLegendLayout(Gigasoft.ProEssentials.Pesgo chart)
	{
		// An unrecognized style falls through the default label to the top single-line layout.
		// InsideOverlapMultiLine also sits at the top but uses the Generic_Text style with one
		// line per entry.
		switch (gclass69_0.Properties.LegendStyle)
		{
		default:
		case FormGraphProperties.TLegendStyle.TopSingleLine:
			chart.PeLegend.Location = Gigasoft.ProEssentials.Enums.LegendLocation.Top;
			chart.PeLegend.OneLinePerLegend = false;
			chart.PeLegend.Style = Gigasoft.ProEssentials.Enums.LegendStyle.Standard;
			break;
		case FormGraphProperties.TLegendStyle.BottomSingleLine:
			chart.PeLegend.Location = Gigasoft.ProEssentials.Enums.LegendLocation.Bottom;
			chart.PeLegend.OneLinePerLegend = false;
			chart.PeLegend.Style = Gigasoft.ProEssentials.Enums.LegendStyle.Standard;
			break;
		case FormGraphProperties.TLegendStyle.RightMultiLine:
			chart.PeLegend.Location = Gigasoft.ProEssentials.Enums.LegendLocation.Right;
			chart.PeLegend.OneLinePerLegend = true;
			chart.PeLegend.Style = Gigasoft.ProEssentials.Enums.LegendStyle.Standard;
			break;
		case FormGraphProperties.TLegendStyle.InsideOverlapMultiLine:
			chart.PeLegend.Location = Gigasoft.ProEssentials.Enums.LegendLocation.Top;
			chart.PeLegend.OneLinePerLegend = true;
			chart.PeLegend.Style = Gigasoft.ProEssentials.Enums.LegendStyle.Generic_Text;
			break;
		}
	}

	/// <summary>
	/// Forces light-gray grid and tick colors before anything else. Bands and bold grid lines are
	/// set as opposites: turning bands on turns bold off, and the reverse.
	/// </summary>
	internal void ApplyGridSettings(Gigasoft.ProEssentials.Pesgo chart)
	{
		chart.PeGrid.LineControl = gclass69_0.Properties.GridLines;
		chart.PeColor.GridLineColor = System.Drawing.Color.LightGray;
		chart.PeColor.TickColor = System.Drawing.Color.LightGray;
		if (gclass69_0.Properties.GridStyle == FormGraphProperties.GridStyle.Thin)
		{
			chart.PeGrid.Style = Gigasoft.ProEssentials.Enums.GridStyle.Thin;
		}
		else
		{
			chart.PeGrid.Style = Gigasoft.ProEssentials.Enums.GridStyle.Dot;
		}
		if (gclass69_0.Properties.GridBands == FormGraphProperties.OnOffType.On)
		{
			chart.PeColor.GridBands = true;
			chart.PeColor.GridBold = false;
		}
		else
		{
			chart.PeColor.GridBands = false;
			chart.PeColor.GridBold = true;
		}
		SetTickMarks(chart, gclass69_0.Properties.MinorTicks == FormGraphProperties.HideShowType.Show);
	}

	/// <summary>
	/// X tick marks are a single setting. Y tick marks must be set once per working axis, so the
	/// loop selects each axis in turn before assigning.
	/// </summary>
	internal static void SetTickMarks(Gigasoft.ProEssentials.Pesgo chart, bool showTicks)
	{
		Gigasoft.ProEssentials.Enums.ShowTickMarks show_tick_marks;
		if (showTicks)
		{
			chart.PeGrid.Option.ShowTickMarkX = Gigasoft.ProEssentials.Enums.ShowTickMarks.Outside_And_Inside;
			show_tick_marks = Gigasoft.ProEssentials.Enums.ShowTickMarks.Outside_And_Inside;
		}
		else
		{
			chart.PeGrid.Option.ShowTickMarkX = Gigasoft.ProEssentials.Enums.ShowTickMarks.None;
			show_tick_marks = Gigasoft.ProEssentials.Enums.ShowTickMarks.None;
		}
		int subsets = chart.PeData.Subsets;
		// The loop runs from 0 through Subsets inclusive. For example, with 3 subsets it selects
		// working axes 0, 1, 2 and 3, and WorkingAxis is left at 3 afterward.
		for (int iWork = 0; iWork <= subsets; iWork++)
		{
			chart.PeGrid.WorkingAxis = iWork;
			chart.PeGrid.Option.ShowTickMarkY = show_tick_marks;
		}
	}

	/// <summary>
	/// Only the first main title and subtitle pair is applied here. The day-light colors are fixed,
	/// and then the legend and appearance steps run in that order.
	/// </summary>
	private void ApplyTitlesAndColors(Gigasoft.ProEssentials.Pesgo chart)
	{
		chart.PeString.MainTitle = gclass69_0.Properties.MainTitle;
		chart.PeString.SubTitle = gclass69_0.Properties.SubTitle;
		chart.PeColor.GraphForeground = System.Drawing.Color.Black;
		chart.PeColor.Text = System.Drawing.Color.Black;
		chart.PeColor.GraphBackground = System.Drawing.Color.White;
		chart.PeColor.Desk = System.Drawing.Color.White;
		chart.PeColor.Shadow = System.Drawing.Color.White;
		chart.PeColor.ViewingStyle = Gigasoft.ProEssentials.Enums.ViewingStyle.DayLight;
		ApplyLegendLayout(chart);
		ApplyGraphAppearance(chart);
	}

	/// <summary>
	/// Besides the Direct2D engine and anti-aliasing, this also sets X data handling to
	/// PESetFirstLast and cubic 2D filtering, and writes two raw library properties.
	/// </summary>
	internal static void ApplyStandardRendering(Gigasoft.ProEssentials.Pesgo chart)
	{
		chart.PeConfigure.RenderEngine = Gigasoft.ProEssentials.Enums.RenderEngine.Direct2D;
		chart.PeConfigure.AntiAliasGraphics = true;
		chart.PeConfigure.AntiAliasText = true;
		chart.PeData.SequentialDataX = Gigasoft.ProEssentials.Enums.SequentialData.PESetFirstLast;
		chart.PeData.Filter2D = Gigasoft.ProEssentials.Enums.Filter2D.Cubic;
		Gigasoft.ProEssentials.Api.PEnset(chart.PeSpecial.HObject, 1937, 0);
		Gigasoft.ProEssentials.Api.PEnset(chart.PeSpecial.HObject, 3464, 1);
	}

	/// <summary>
	/// When quality is On, all settings come from ApplyStandardRendering. Otherwise the Hybrid
	/// engine is used with no filtering and no graphics anti-aliasing, while text anti-aliasing
	/// stays on.
	/// </summary>
	public static void ApplyRenderQuality(Gigasoft.ProEssentials.Pesgo chart, FormGraphProperties.OnOffType renderQuality)
	{
		if (renderQuality == FormGraphProperties.OnOffType.On)
		{
			GigaChart.ApplyStandardRendering(chart);
			return;
		}
		chart.PeData.Filter2D = Gigasoft.ProEssentials.Enums.Filter2D.None;
		chart.PeConfigure.RenderEngine = Gigasoft.ProEssentials.Enums.RenderEngine.Hybrid;
		chart.PeConfigure.AntiAliasGraphics = false;
		chart.PeConfigure.AntiAliasText = true;
	}

	/// <summary>
	/// The three flags are cleared on every press, whatever the button, so a press that hits
	/// nothing leaves no selection or edit state from an earlier press.
	/// </summary>
	private void Graph_MouseDown(object sender, MouseEventArgs e)
	{
		try
		{
			hasPendingSelection = false;
			dataEditMode = false;
			ScrollFlag = false;
			dividerX = e.X;
			firstIndex = e.X;
			// Presses while idfTab2 is selected only get the reset above.
			if (e.Button == MouseButtons.Left && control4_0.SelectedTab != idfTab2)
			{
				// Uses the last tracked mouse position rather than e, and converts points 5 pixels
				// left and right of it to graph X values, which gives a 10-pixel hit window.
				int x = Graph.PeUserInterface.Cursor.LastMouseMove.X;
				int y = Graph.PeUserInterface.Cursor.LastMouseMove.Y;
				int iSubset = 0;
				int iX = x - 5;
				int iY = y;
				double dXVal = 0.0;
				double dXVal2 = 0.0;
				double dYVal = 0.0;
				Graph.PeFunction.ConvPixelToGraph(ref iSubset, ref iX, ref iY, ref dXVal, ref dYVal, false, false, false);
				iX = x + 5;
				Graph.PeFunction.ConvPixelToGraph(ref iSubset, ref iX, ref iY, ref dXVal2, ref dYVal, false, false, false);
				// MarkerX is tested first. A press that falls within both windows only sets
				// hasPendingSelection.
				if (dXVal < MarkerX && MarkerX < dXVal2)
				{
					hasPendingSelection = true;
				}
				else if (dXVal < scaleFactor && scaleFactor < dXVal2)
				{
					dataEditMode = true;
					// When the image is dirty, the first X-axis line annotation is moved to -1.0
					// and the graph is redrawn before Mode changes.
					if (Graph.ImageDirty)
					{
						Graph.PeAnnotation.Line.XAxis[0] = -1.0;
						Graph.Refresh();
						Graph.RefreshImage();
					}
					Graph.Mode = YesNo.Value1;
				}
			}
		}
		catch (Exception exception_)
		{
			AppHelpers.ShowErrorDialog(exception_, null);
		}
	}

	/// <summary>
	/// Records where the press started so MouseUp can tell a drag from a click.
	/// </summary>
	private void graphScatter_MouseDown(object sender, MouseEventArgs e)
	{
		lastMouseLocation = new System.Drawing.Point(e.X, e.Y);
	}

	private void graphScatter_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			// A zoom entry is pushed only for a left-button release whose X and Y both differ from
			// the press point. A release that changes only one coordinate adds nothing.
			if (e.Button == MouseButtons.Left && e.X != lastMouseLocation.X && e.Y != lastMouseLocation.Y)
			{
				PushZoomHistory();
			}
		}
		catch (Exception exception_)
		{
			AppHelpers.ShowErrorDialog(exception_, null);
		}
	}

	/// <summary>
	/// Sets -99999.0 as the null data value for both X and Y, so series data must use that exact
	/// number to mark missing points. Several options set here, such as LineControl and legend
	/// Style, are overridden later by the property-driven methods.
	/// </summary>
	internal static void ApplyDefaultGraphSetup(Gigasoft.ProEssentials.Pesgo chart)
	{
		chart.PeAnnotation.Show = true;
		chart.PeAnnotation.Graph.Show = true;
		chart.PeColor.BitmapGradientMode = false;
		chart.PeConfigure.PrepareImages = true;
		chart.PeConfigure.BorderTypes = Gigasoft.ProEssentials.Enums.TABorder.DeskShadow;
		chart.PeData.AutoScaleData = false;
		chart.PeData.NullDataValue = -99999.0;
		chart.PeData.NullDataValueX = -99999.0;
		GigaChart.ApplyFontDefaults(chart);
		chart.PeGrid.Option.MultiAxisStyle = Gigasoft.ProEssentials.Enums.MultiAxisStyle.SepAxisWFs;
		chart.PeGrid.Option.MultiAxesSeparators = Gigasoft.ProEssentials.Enums.MultiAxesSeparators.YesSeparatorsYAxis;
		chart.PeGrid.LineControl = Gigasoft.ProEssentials.Enums.GridLineControl.Both;
		chart.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Scientific;
		chart.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Scientific;
		chart.PeGrid.Option.ShowXAxis = Gigasoft.ProEssentials.Enums.ShowAxis.OnAllWorkingFunction;
		chart.PeLegend.SimplePoint = true;
		chart.PeLegend.SimpleLine = true;
		chart.PeLegend.Style = Gigasoft.ProEssentials.Enums.LegendStyle.Standard;
		chart.PePlot.Allow.Spline = true;
		chart.PePlot.Allow.PointsPlusSpline = true;
		chart.PePlot.Allow.Area = true;
		chart.PePlot.DataShadows = Gigasoft.ProEssentials.Enums.DataShadows.None;
		chart.PeString.MultiBottomTitles.Clear();
		chart.PeUserInterface.Allow.Customization = false;
		chart.PeUserInterface.Allow.FocalRect = false;
		chart.PeUserInterface.Allow.ZoomStyle = Gigasoft.ProEssentials.Enums.ZoomStyle.XYZStandard;
		chart.PeUserInterface.Allow.Popup = false;
		chart.PeUserInterface.Cursor.PromptTracking = false;
		chart.PeUserInterface.Cursor.PromptStyle = Gigasoft.ProEssentials.Enums.CursorPromptStyle.Both;
		chart.PeUserInterface.Cursor.PromptLocation = Gigasoft.ProEssentials.Enums.CursorPromptLocation.Below;
		chart.PeUserInterface.Scrollbar.MouseDraggingX = false;
		chart.PeUserInterface.Scrollbar.MouseWheelFunction = Gigasoft.ProEssentials.Enums.MouseWheelFunction.Horizontal_Zoom_WF;
	}

	/// <summary>
	/// The global font size follows the display scale but never drops below 1. For example, a
	/// scaleX of 0.8 gives 1 and a scaleX of 1.5 gives 1.5.
	/// </summary>
	internal static void ApplyFontDefaults(Gigasoft.ProEssentials.Pesgo chart)
	{
		chart.PeAnnotation.Table.Font = "Arial";
		chart.PeFont.MainTitle.Font = "Arial";
		chart.PeFont.SubTitle.Font = "Arial";
		chart.PeFont.Label.Font = "Arial";
		chart.PeFont.Fixed = true;
		chart.PeFont.SizeGlobalCntl = Math.Max(1f, AppHelpers.scaleX);
	}

	/// <summary>
	/// Same font defaults as ApplyFontDefaults, but for a Pego chart and without the table
	/// annotation font.
	/// </summary>
	internal static void ApplyFontDefaultsToPego(Gigasoft.ProEssentials.Pego chart)
	{
		chart.PeFont.MainTitle.Font = "Arial";
		chart.PeFont.SubTitle.Font = "Arial";
		chart.PeFont.Label.Font = "Arial";
		chart.PeFont.Fixed = true;
		chart.PeFont.SizeGlobalCntl = Math.Max(1f, AppHelpers.scaleX);
	}

	/// <summary>
	/// Leaves more room above the plot when exactly one series is shown (150 instead of 50). It
	/// then calls ApplyDefaultGraphSetup last, so those defaults override the GridBold and
	/// GridBands values set just before.
	/// </summary>
	private void ApplyImageAndDataSettings(Gigasoft.ProEssentials.Pesgo chart)
	{
		if (timeSeriesTypes.Count == 1)
		{
			chart.PeConfigure.ImageAdjustTop = 150;
		}
		else
		{
			chart.PeConfigure.ImageAdjustTop = 50;
		}
		chart.PeConfigure.ImageAdjustBottom = 50;
		chart.PeConfigure.ImageAdjustLeft = 50;
		chart.PeConfigure.ImageAdjustRight = 50;
		chart.PeData.UsingXDataii = true;
		chart.PeData.DateTimeMode = true;
		chart.PeString.XAxisLabel = Localizer2.GetLocalizedString("908");
		chart.PeUserInterface.Scrollbar.ScrollingHorzZoom = true;
		chart.PeUserInterface.Menu.AnnotationControl = false;
		chart.PeUserInterface.HotSpot.Data = true;
		chart.PeUserInterface.HotSpot.Subset = true;
		chart.PeColor.GridBold = true;
		chart.PeColor.GridBands = false;
		GigaChart.ApplyDefaultGraphSetup(chart);
	}

	/// <summary>
	/// Rebuilds timeSeriesTypes and functionTypes from scratch. Both lists are cleared before the
	/// walk, so series that are no longer selected drop out.
	/// </summary>
	private void RefreshSelectedLocations()
	{
		try
		{
			SyncSelectionFromTree();
			LoadSelectedLocations();
			ProjectScenario scenario = null;
			// scenario stays null when gclass1_0 is null, which turns off the scenario skip
			// further down.
			mainForm.gclass1_0?.method_106(mainForm.gclass1_0?.string_108, out scenario);
			functionTypes.Clear();
			timeSeriesTypes.Clear();
			// Files without function lists are skipped. Linked files are skipped too unless
			// scenarios are shown.
			for (int i = 0; i < GetProjectModel().list_0.Count; i++)
			{
				if (GetProjectModel().list_0[i].Fns == null)
				{
					continue;
				}
				if (!IsShowScenariosChecked() && IsFileLinked(GetProjectModel().list_0[i], mainForm))
				{
					continue;
				}
				for (int j = 0; j < GetProjectModel().list_0[i].Fns.Count; j++)
				{
					PCSWMM.FunctionType functionType = GetProjectModel().list_0[i].Fns[j];
					if (functionType.Locations == null)
					{
						continue;
					}
					for (int k = 0; k < functionType.Locations.Count; k++)
					{
						PCSWMM.TimeSeriesType timeSeriesType = functionType.Locations[k];
						if (!timeSeriesType.IsSelected)
						{
							continue;
						}
						// For the active scenario, with its footer off and a tab other than
						// scatter showing, files that IsReadOnlyFile matches (the scenario model's own files) are skipped.
						if (IsShowScenariosChecked() && scenario != null && !scenario.ShowFooter && !IsScatterTabSelected() && GetProjectModel().list_0[i].IsReadOnlyFile(scenario.gclass1_0))
						{
							continue;
						}
						if (!timeSeriesType.IsLoaded)
						{
							timeSeriesType.EnsureLoaded();
						}
						int l;
						// Linear search by reference prevents adding the same TimeSeriesType twice
						// when it is reachable through more than one file or function.
						for (l = 0; l < timeSeriesTypes.Count && timeSeriesTypes[l] != timeSeriesType; l++)
						{
						}
						if (l >= timeSeriesTypes.Count)
						{
							timeSeriesTypes.Add(timeSeriesType);
							// The series is also attached to a merged function entry, so series
							// with matching type and units share one group.
							GetOrCreateFunction(functionType).Locations.Add(timeSeriesType);
						}
					}
				}
			}
			// Dependent panels are refreshed only after both lists are complete. An exception
			// shows only its message and skips this refresh.
			RefreshDependentViews();
		}
		catch (Exception exception_)
		{
			FormMessage.ShowTextWithIcon(exception_.Message, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Assumes exactly four tree levels, with a TimeSeriesType in the Tag of each fourth-level
	/// node. A series is selected only when its node's ImageKey equals SelectedKey; every other one
	/// is cleared.
	/// </summary>
	private void SyncSelectionFromTree()
	{
		foreach (TreeNode node in fileTree.Nodes)
		{
			foreach (TreeNode node2 in node.Nodes)
			{
				foreach (TreeNode node3 in node2.Nodes)
				{
					foreach (TreeNode node4 in node3.Nodes)
					{
						PCSWMM.TimeSeriesType timeSeriesType = (PCSWMM.TimeSeriesType)node4.Tag;
						if (node4.ImageKey == SelectedKey)
						{
							timeSeriesType.IsSelected = true;
						}
						else
						{
							timeSeriesType.IsSelected = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Loads data ahead of time for selected series, but only in files whose Format is const_16 and
	/// that pass the same Fns and linked-file filters as RefreshSelectedLocations.
	/// </summary>
	private void LoadSelectedLocations()
	{
		for (int i = 0; i < GetProjectModel().list_0.Count; i++)
		{
			if (GetProjectModel().list_0[i].Fns == null || (!IsShowScenariosChecked() && IsFileLinked(GetProjectModel().list_0[i], mainForm)) || GetProjectModel().list_0[i].Format != FileFormat.const_16)
			{
				continue;
			}
			for (int j = 0; j < GetProjectModel().list_0[i].Fns.Count; j++)
			{
				PCSWMM.FunctionType functionType = GetProjectModel().list_0[i].Fns[j];
				if (functionType.Locations != null)
				{
					for (int k = 0; k < functionType.Locations.Count; k++)
					{
						PCSWMM.TimeSeriesType timeSeriesType = functionType.Locations[k];
						if (timeSeriesType.IsSelected && !timeSeriesType.IsLoaded)
						{
							timeSeriesType.EnsureLoaded();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when scenarios are shown, the engine is EPANET, and both names start with
	/// LastRunMessage.
	/// </summary>
	internal bool BothStartWithPrefix(string first, string second)
	{
		if (IsShowScenariosChecked() && mainForm.IsEpanetEngine() && first.StartsWith(AppConstants.LastRunMessage) && second.StartsWith(AppConstants.LastRunMessage))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the grouped entry that matches the given function, creating it if needed. Scanning
	/// stops at the first entry that either matches type and units, or has equal DataUnits with
	/// both types carrying the prefix.
	/// </summary>
	private PCSWMM.FunctionType GetOrCreateFunction(PCSWMM.FunctionType function)
	{
		int i = 0;
		while (i < functionTypes.Count)
		{
			if (functionTypes[i].MatchesTypeAndUnits(function))
			{
				break;
			}
			if (functionTypes[i].DataUnits == function.DataUnits && BothStartWithPrefix(function.Type, functionTypes[i].Type))
			{
				// In the prefix case the existing entry is renamed to the combined label and
				// reused, so prefixed types with the same units collapse into one group.
				functionTypes[i].Type = AppConstants.LastRunMessage + AppConstants.ProjectPromptText;
				break;
			}
			int num = i + 1;
			i = num;
		}
		PCSWMM.FunctionType functionType;
		if (i >= functionTypes.Count)
		{
			// A new entry copies only Type, Category and DataUnits from the source, not its
			// locations.
			functionType = new PCSWMM.FunctionType
			{
				Type = function.Type,
				Category = function.Category,
				DataUnits = function.DataUnits
			};
			// Rainfall groups go to the front. For example, with [Flow, Depth] present, a new
			// rainfall entry gives [Rainfall, Flow, Depth]. On an empty list, Add has the same
			// effect.
			if (function.IsRainfall && functionTypes.Count > 0)
			{
				functionTypes.Insert(0, functionType);
			}
			else
			{
				functionTypes.Add(functionType);
			}
		}
		else
		{
			functionType = functionTypes[i];
		}
		return functionType;
	}

	private void RefreshDependentViews()
	{
		// Builds the item list once and gives the same instance to each consumer. objFn and idfTab
		// refresh without it.
		List<ListItem> seriesItems = editControl.BuildItemList(mainForm);
		objFn.RefreshFunctionList();
		errFn.RefreshFunctionList(seriesItems);
		storageFn.SetSeriesList(seriesItems);
		editControl.RefreshLocationLists(seriesItems);
		patternCreator.RefreshPatternSources();
		this.EventsManager.LoadSeriesList(seriesItems);
		treatmentPanel.SetSeriesItems(seriesItems);
		FillScatterOptions(seriesItems);
		data.LoadSeries(seriesItems);
		exceedancePlot.PopulateSeriesChoices(seriesItems);
		idfTab.ReloadCurves();
	}

	/// <summary>
	/// Clears all subsets and annotations, then applies defaults before user settings, so user
	/// choices win. Resetting annotationCount to -1 happens only for the main Graph.
	/// </summary>
	internal void ApplyGraphSettings(Gigasoft.ProEssentials.Pesgo chart)
	{
		try
		{
			GigaChart.ClearGraphSubsets(chart);
			GigaChart.ClearGraphAnnotations(chart);
			GigaChart.ClearTableAnnotations(chart);
			GigaChart.ClearLineAnnotations(chart);
			if (chart == Graph)
			{
				annotationCount = -1;
			}
			chart.PeFunction.ReinitializeResetImage();
			ApplyImageAndDataSettings(chart);
			ApplyTitlesAndColors(chart);
			// The legend is hidden when more than 256 series are loaded. For example, 257 series
			// hide it and 256 still show it.
			if (timeSeriesTypes != null && timeSeriesTypes.Count > 256)
			{
				chart.PeLegend.Show = false;
			}
			else
			{
				chart.PeLegend.Show = true;
			}
		}
		catch (Exception ex)
		{
			ReportError(ex, timeSeriesTypes.Count);
		}
	}
}
