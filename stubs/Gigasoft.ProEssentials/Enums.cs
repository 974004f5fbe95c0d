// Stand-in for the ProEssentials chart library (Gigasoft.ProEssentials): the enumerations of its
// chart properties, with the member names the program uses; the values are this stand-in's own
// (distinct within each type, a neutral member first where the program relies on a default).
// Only what the program calls.
namespace Gigasoft.ProEssentials.Enums
{
	/// <summary>
	/// This enum has no members, and neither do the other empty ones below, so only a cast value
	/// such as the default 0 can be held. The ProEssentials enums of these names define named
	/// settings.
	/// </summary>
	public enum AllowDataLabels { }

	public enum AllowZooming { None, Horizontal, HorzAndVert }

	public enum AnnotationHotSpot { }

	public enum AnnotationInFront { Yes, BehindSubsetsBars, InFront }

	public enum GraphAnnotationType { }

	public enum AutoExplode { }

	public enum BestFitDegree { }

	public enum BevelStyle { None }

	public enum CursorMode { DataPoint }

	public enum CursorPromptLocation { ToolTip, Below }

	public enum CursorPromptStyle { None, XYValues, Both }

	public enum DataPrecision { OneDecimal, TwoDecimals }

	public enum DataShadows { None, ThreeDimensional }

	public enum EmfDC { None, Screen, Display }

	public enum EmfType { GdiPlus, EmfPlusDual }

	public enum Filter2D { None, Disable, FilterPoints, MinMaxSameAbscissa, Cubic }

	public enum FontSize { Large, Medium }

	public enum GradientStyle { TopToBottom }

	public enum GraphPlottingMethod { Bar }

	public enum GridLineControl { Both, YAxis, None }

	public enum GridStyle { Thin, Thick, Dot }

	public enum GroupingPercent { }

	public enum HotSpotSize { Large }

	/// <summary>None is what a spot away from any chart part reads as.</summary>
	public enum HotSpotType { None, Subset }

	public enum LegendLocation { Top, Bottom, Right }

	public enum LegendStyle { TwoLine, OneLine, Standard, Generic_Text }

	public enum LineAnnotationType { Thin, ThinSolid, MediumThinSolid, XOnly }

	public enum LineType
	{
		ThinSolid,
		Dash,
		Dot,
		DashDot,
		DashDotDot,
		MediumSolid,
		ExtraThickSolid,
		MediumThinSolid,
		MediumDash,
		MediumDot,
		MediumDashDot,
		MediumDashDotDot,
		ExtraThinSolid,
		ExtraExtraThinSolid,
		ExtraThinDash,
		ExtraThinDot,
		ExtraThinDashDot,
		ExtraThinDashDotDot,
		DotLine2,
		WideDashLine,
	}

	public enum ManualScaleControl { None, Min, Max, MinMax }

	public enum MinimumPointSize { Medium }

	public enum MouseWheelFunction { Horizontal_Zoom_WF, HorizontalZoom, HorizontalVerticalZoom }

	public enum MultiAxesSeparators { None, Thin, Medium, YesSeparatorsYAxis }

	public enum MultiAxisStyle { GroupAllAxes, SeparateAxes, SepAxisWFs }

	public enum PieGradientStyle { }

	public enum PlotGradientStyle { None, NoGradient }

	public enum PointSize { Medium, Large, Small }

	public enum PointType
	{
		Plus,
		Cross,
		Dot,
		DotSolid,
		Square,
		SquareSolid,
		Diamond,
		DiamondSolid,
		UpTriangle,
		UpTriangleSolid,
		DownTriangle,
		DownTriangleSolid,
		Pixel,
		Dash,
		ArrowN,
		ArrowNE,
		ArrowE,
		ArrowSE,
		ArrowS,
		ArrowSW,
		ArrowW,
		ArrowNW,
	}

	public enum QuickStyle { LightInset }

	public enum RenderEngine { Software_High_Speed, Hybrid, Direct2D }

	public enum ScaleControl { Normal, Linear, Log, Scientific }

	public enum SequentialData { Disable, Ascending, IncreasingNo, IncreasingYes, PESetFirstLast }

	public enum SGraphPlottingMethod { Line, Point, Area, Step }

	public enum SGraphTALocation { BottomRight }

	public enum ShowAxis { All, AxisLabels, LabelOnly, OnAllWorkingFunction }

	public enum ShowMargins { None, Left }

	public enum ShowTickMarks { None, Hide, Outside_And_Inside }

	public enum TABorder { SingleLine, DropShadow, DeskShadow, Custom, TAB_LEFT_BOTTOM }

	public enum TAJustification { Left, Center, Right }

	public enum TAMoveable { }

	public enum TextShadows { BoldText }

	public enum ViewingStyle { Color, DayLight }

	public enum ZoomInterfaceOnly { None }

	public enum ZoomStyle { Ro2Not, XYZStandard }
}
