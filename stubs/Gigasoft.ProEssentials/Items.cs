// Stand-in for the ProEssentials chart library (Gigasoft.ProEssentials): the property groups of
// the chart controls (PeData, PeString, PeGrid, PePlot, ...). Each group keeps the values and
// arrays the program sets and hands them back; nothing is drawn from them. A group named
// BaseGraphX extends the group X, as the program's casts expect. Only what the program calls.
using System.Drawing;
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
	// ----- PeData -----

	/// <summary>The data: Subsets sets of Points values.</summary>
	public class DataItems
	{
		public DataItems()
		{
			X = new PEDataArray<float>(this);
			Y = new PEDataArray<float>(this);
			Xii = new PEDataArray<double>(this);
		}

		public int Subsets { get; set; }

		public int Points { get; set; }

		public DataPrecision Precision { get; set; }

		/// <summary>X values [subset, point].</summary>
		public PEDataArray<float> X { get; }

		/// <summary>Y values [subset, point].</summary>
		public PEDataArray<float> Y { get; }

		/// <summary>Double precision X values [subset, point], used when UsingXDataii is set.</summary>
		public PEDataArray<double> Xii { get; }
	}

	public class BaseGraphDataItems : DataItems
	{
		public bool UsingXDataii { get; set; }

		public bool DateTimeMode { get; set; }

		public bool AutoScaleData { get; set; }

		public double NullDataValue { get; set; }

		public double NullDataValueX { get; set; }

		public int ScaleForXData { get; set; }

		public int ScaleForYData { get; set; }

		public SequentialData SequentialDataX { get; set; }

		public SequentialData SequentialDataY { get; set; }

		public Filter2D Filter2D { get; set; }
	}

	// ----- PeString -----

	public class TextItems
	{
		public string MainTitle { get; set; }

		public string SubTitle { get; set; }

		public PEArray<string> MultiBottomTitles { get; } = new PEArray<string>();

		public PEArray<string> MultiSubTitles { get; } = new PEArray<string>();

		public PEArray<string> SubsetLabels { get; } = new PEArray<string>();

		public PEArray<string> PointLabels { get; } = new PEArray<string>();
	}

	public class BaseGraphTextItems : TextItems
	{
		public string XAxisLabel { get; set; }

		public string YAxisLabel { get; set; }
	}

	/// <summary>The text group of the scientific graph (Pesgo).</summary>
	public class SGraphTextItems : BaseGraphTextItems
	{
	}

	// ----- PeAnnotation -----

	public class AnnotationItems
	{
		public bool Show { get; set; }

		public bool InFront { get; set; }

		public GraphAnnotationItems Graph { get; } = new GraphAnnotationItems();

		public LineAnnotationItems Line { get; } = new LineAnnotationItems();

		public TableAnnotationItems Table { get; } = new TableAnnotationItems();
	}

	/// <summary>Annotations placed at graph coordinates, one entry per index in each array.</summary>
	public class GraphAnnotationItems
	{
		public bool Show { get; set; }

		public bool Moveable { get; set; }

		public int TextSize { get; set; }

		public Color BackColor { get; set; }

		public PEArray<double> X { get; } = new PEArray<double>();

		public PEArray<double> Y { get; } = new PEArray<double>();

		public PEArray<int> Type { get; } = new PEArray<int>();

		public PEArray<string> Text { get; } = new PEArray<string>();

		public PEArray<Color> Color { get; } = new PEArray<Color>();

		public PEArray<int> Axis { get; } = new PEArray<int>();

		public PEArray<AnnotationInFront> InFront { get; } = new PEArray<AnnotationInFront>();

		public PEArray<bool> SubsetObstacles { get; } = new PEArray<bool>();
	}

	/// <summary>Horizontal and vertical line annotations.</summary>
	public class LineAnnotationItems
	{
		public int TextSize { get; set; }

		public ShowMargins ShowMargins { get; set; }

		public string LeftMargin { get; set; }

		public string BottomMargin { get; set; }

		public bool XAxisShow { get; set; }

		public PEArray<double> XAxis { get; } = new PEArray<double>();

		public PEArray<LineAnnotationType> XAxisType { get; } = new PEArray<LineAnnotationType>();

		public PEArray<string> XAxisText { get; } = new PEArray<string>();

		public PEArray<Color> XAxisColor { get; } = new PEArray<Color>();

		public PEArray<AnnotationInFront> XAxisInFront { get; } = new PEArray<AnnotationInFront>();

		public bool YAxisShow { get; set; }

		public PEArray<double> YAxis { get; } = new PEArray<double>();

		public PEArray<int> YAxisAxis { get; } = new PEArray<int>();

		public PEArray<LineAnnotationType> YAxisType { get; } = new PEArray<LineAnnotationType>();

		public PEArray<string> YAxisText { get; } = new PEArray<string>();

		public PEArray<Color> YAxisColor { get; } = new PEArray<Color>();

		public PEArray<AnnotationInFront> YAxisInFront { get; } = new PEArray<AnnotationInFront>();
	}

	/// <summary>The table annotation: cells [row, column] of the working table.</summary>
	public class TableAnnotationItems
	{
		public int Working { get; set; }

		public bool Show { get; set; }

		public int Rows { get; set; }

		public int Columns { get; set; }

		public int HeaderRows { get; set; }

		public bool HeaderColumn { get; set; }

		public int TextSize { get; set; }

		public string Font { get; set; }

		public Color BackColor { get; set; }

		public Color ForeColor { get; set; }

		public PlotGradientStyle GradientStyle { get; set; }

		public BevelStyle BevelStyle { get; set; }

		public TABorder Border { get; set; }

		public SGraphTALocation Location { get; set; }

		public TAMoveable Moveable { get; set; }

		public int X { get; set; }

		public int Y { get; set; }

		public PEArray2D<string> Text { get; } = new PEArray2D<string>();

		public PEArray2D<Color> Color { get; } = new PEArray2D<Color>();

		public PEArray2D<bool> Bold { get; } = new PEArray2D<bool>();

		public PEArray2D<TAJustification> Justification { get; } = new PEArray2D<TAJustification>();

		public PEArray<int> ColumnWidth { get; } = new PEArray<int>();

		/// <summary>The table is not laid out here: its rectangle sits at X, Y and has no size.</summary>
		public Rectangle GetRectTA()
		{
			return new Rectangle(X, Y, 0, 0);
		}
	}

	// ----- PeColor -----

	public class ColorItems
	{
		public bool BitmapGradientMode { get; set; }

		public QuickStyle QuickStyle { get; set; }

		public ViewingStyle ViewingStyle { get; set; }

		public Color Desk { get; set; }

		public Color Shadow { get; set; }

		public Color GraphBackground { get; set; }

		public Color GraphForeground { get; set; }

		public Color Text { get; set; }

		public PEArray<Color> SubsetColors { get; } = new PEArray<Color>();
	}

	public class BaseGraphColorItems : ColorItems
	{
		public bool GridBold { get; set; }

		public bool GridBands { get; set; }

		public Color GridLineColor { get; set; }

		public Color TickColor { get; set; }

		/// <summary>Colours of single points [subset, point].</summary>
		public PEArray2D<Color> PointColors { get; } = new PEArray2D<Color>();
	}

	// ----- PeConfigure -----

	public class ConfigureItems
	{
		public bool PrepareImages { get; set; }

		public bool CacheBmp { get; set; }

		public bool AntiAliasGraphics { get; set; }

		public bool AntiAliasText { get; set; }

		public RenderEngine RenderEngine { get; set; }

		public TextShadows TextShadows { get; set; }

		public TABorder BorderTypes { get; set; }

		public int ImageAdjustLeft { get; set; }

		public int ImageAdjustRight { get; set; }

		public int ImageAdjustTop { get; set; }

		public int ImageAdjustBottom { get; set; }
	}

	// ----- PeFont -----

	/// <summary>The face of one kind of chart text.</summary>
	public class FontFaceItems
	{
		public string Font { get; set; }

		public bool Bold { get; set; }
	}

	public class FontItems
	{
		public bool Fixed { get; set; }

		public FontSize FontSize { get; set; }

		public float SizeGlobalCntl { get; set; } = 1f;

		public FontFaceItems Label { get; } = new FontFaceItems();

		public FontFaceItems MainTitle { get; } = new FontFaceItems();

		public FontFaceItems SubTitle { get; } = new FontFaceItems();
	}

	public class BaseGraphFontItems : FontItems
	{
		public float SizeTitleCntl { get; set; } = 1f;

		public float SizeAxisLabelCntl { get; set; } = 1f;

		public float SizeGridNumberCntl { get; set; } = 1f;

		public float SizeLegendCntl { get; set; } = 1f;

		public int GraphAnnotationTextSize { get; set; }

		public int LineAnnotationTextSize { get; set; }

		public int AxesAnnotationTextSize { get; set; }
	}

	// ----- PeGrid -----

	public class GridItems
	{
		public int WorkingAxis { get; set; }

		public GridLineControl LineControl { get; set; }

		public GridStyle Style { get; set; }

		public bool GridBands { get; set; }

		public bool InFront { get; set; }

		/// <summary>How many subsets each axis holds, by axis.</summary>
		public PEArray<int> MultiAxesSubsets { get; } = new PEArray<int>();

		/// <summary>The share of the height each axis takes, by axis.</summary>
		public PEArray<float> MultiAxesProportions { get; } = new PEArray<float>();

		public BaseGraphConfigureGridItems Configure { get; } = new BaseGraphConfigureGridItems();

		public BaseGraphOptionGridItems Option { get; } = new BaseGraphOptionGridItems();

		public ZoomGridItems Zoom { get; } = new ZoomGridItems();
	}

	public class ConfigureGridItems
	{
		public ManualScaleControl ManualScaleControlX { get; set; }

		public ManualScaleControl ManualScaleControlY { get; set; }

		public double ManualMinX { get; set; }

		public double ManualMaxX { get; set; }

		public double ManualMinY { get; set; }

		public double ManualMaxY { get; set; }

		public ScaleControl XAxisScaleControl { get; set; }
	}

	public class BaseGraphConfigureGridItems : ConfigureGridItems
	{
		public ScaleControl YAxisScaleControl { get; set; }
	}

	public class BaseGraphOptionGridItems
	{
		public MultiAxisStyle MultiAxisStyle { get; set; }

		public MultiAxesSeparators MultiAxesSeparators { get; set; }

		public ShowTickMarks ShowTickMarkX { get; set; }

		public ShowTickMarks ShowTickMarkY { get; set; }

		public ShowAxis ShowXAxis { get; set; }

		public ShowAxis ShowYAxis { get; set; }

		public bool InvertedYAxis { get; set; }

		public bool LogScaleExpLabels { get; set; }

		public bool CustomGridNumbersX { get; set; }

		public double AxisNumberSpacing { get; set; }
	}

	/// <summary>The zoomed range; Mode tells whether the chart is zoomed.</summary>
	public class ZoomGridItems
	{
		/// <summary>
		/// No zooming ever happens in this stub, so Mode only changes when the program sets it. In
		/// ProEssentials the control also turns it on itself when the user zooms the chart.
		/// </summary>
		public bool Mode { get; set; }

		public double MinX { get; set; }

		public double MaxX { get; set; }

		public double MinY { get; set; }

		public double MaxY { get; set; }
	}

	// ----- PeLegend -----

	public class LegendItems
	{
		public LegendStyle Style { get; set; }

		public LegendLocation Location { get; set; }

		public bool SimplePoint { get; set; }

		public bool SimpleLine { get; set; }

		public bool ShowPieLegend { get; set; }
	}

	public class BGLegendItems : LegendItems
	{
		public bool Show { get; set; }

		public bool OneLinePerLegend { get; set; }

		public PEArray<int> SubsetsToLegend { get; } = new PEArray<int>();

		public PEArray<string> AnnotationText { get; } = new PEArray<string>();

		public PEArray<int> AnnotationType { get; } = new PEArray<int>();

		public PEArray<Color> AnnotationColor { get; } = new PEArray<Color>();

		public PEArray<int> AnnotationAxis { get; } = new PEArray<int>();
	}

	// ----- PePlot -----

	public class PlotItems
	{
		public DataShadows DataShadows { get; set; }

		public PointSize PointSize { get; set; }

		public PEArray<Color> SubsetColors { get; } = new PEArray<Color>();

		public PEArray<LineType> SubsetLineTypes { get; } = new PEArray<LineType>();

		public PEArray<PointType> SubsetPointTypes { get; } = new PEArray<PointType>();
	}

	/// <summary>The plot group of the graphs with axes (Pesgo, Pego).</summary>
	public class BaseGraphPlotItems : PlotItems
	{
		public bool MarkDataPoints { get; set; }

		public BaseGraphAllowPlotItems Allow { get; } = new BaseGraphAllowPlotItems();

		public BaseGraphOptionsPlotItems Option { get; } = new BaseGraphOptionsPlotItems();

		public ZoomWindowItems ZoomWindow { get; } = new ZoomWindowItems();
	}

	/// <summary>The plot group of the scientific graph (Pesgo).</summary>
	public class SGraphPlotItems : BaseGraphPlotItems
	{
		public SGraphPlottingMethod Method { get; set; }
	}

	/// <summary>The plot group of the graph (Pego).</summary>
	public class GraphPlotItems : BaseGraphPlotItems
	{
		public GraphPlottingMethod Method { get; set; }
	}

	/// <summary>The plot group of the pie chart (Pepco).</summary>
	public class PiePlotItems : PlotItems
	{
		public PieGradientStyle GradientStyle { get; set; }

		public GroupingPercent GroupingPercent { get; set; }

		public bool Show3DShadow { get; set; }
	}

	/// <summary>Which plotting methods the user may switch to.</summary>
	public class BaseGraphAllowPlotItems
	{
		public bool Area { get; set; }

		public bool Bar { get; set; }

		public bool Spline { get; set; }

		public bool PointsPlusSpline { get; set; }

		public bool BestFitLine { get; set; }

		public bool BestFitCurve { get; set; }
	}

	public class BaseGraphOptionsPlotItems
	{
		public int GradientBars { get; set; }

		public bool LineShadows { get; set; }

		public double BarWidth { get; set; }

		public BestFitDegree BestFitDegree { get; set; }

		public AllowDataLabels AllowDataLabels { get; set; }

		public MinimumPointSize MinimumPointSize { get; set; }

		/// <summary>
		/// Coefficients of the best-fit curves [subset, power]. The library works them out while it
		/// renders; nothing renders here, so they read as 0.
		/// </summary>
		public PEArray2D<double> BestFitCoeffs { get; } = new PEArray2D<double>();
	}

	/// <summary>The rubber band drawn while the user zooms.</summary>
	public class ZoomWindowItems
	{
		public bool Show { get; set; }

		public bool CustomColors { get; set; }

		public Color BackColor { get; set; }

		public Color ForeColor { get; set; }

		public Color GradientStart { get; set; }

		public Color GradientEnd { get; set; }

		public GradientStyle GradientStyle { get; set; }
	}

	// ----- PeSpecial -----

	public class SpecialItems
	{
		internal SpecialItems(int handle)
		{
			HObject = handle;
		}

		/// <summary>The chart's handle for the Api calls.</summary>
		public int HObject { get; }

		public int DataHotSpotLimit { get; set; }

		public int DpiX { get; set; }

		public int DpiY { get; set; }
	}

	// ----- PeUserInterface -----

	public class UserInterfaceItems
	{
		public AutoExplode AutoExplode { get; set; }

		public BaseGraphAllowUIItems Allow { get; } = new BaseGraphAllowUIItems();

		public BaseGraphCursorUIItems Cursor { get; } = new BaseGraphCursorUIItems();

		public BaseGraphHotSpotUIItems HotSpot { get; } = new BaseGraphHotSpotUIItems();

		public BaseGraphMenuUIItems Menu { get; } = new BaseGraphMenuUIItems();

		public BaseGraphScrollbarUIItems Scrollbar { get; } = new BaseGraphScrollbarUIItems();

		public DialogUIItems Dialog { get; } = new DialogUIItems();
	}

	public class AllowUIItems
	{
		public bool Customization { get; set; }

		public bool FocalRect { get; set; }

		public bool Popup { get; set; }
	}

	public class BaseGraphAllowUIItems : AllowUIItems
	{
		public AllowZooming Zooming { get; set; }

		public ZoomStyle ZoomStyle { get; set; }

		public ZoomInterfaceOnly ZoomInterfaceOnly { get; set; }
	}

	public class CursorUIItems
	{
		/// <summary>Where the mouse last moved over the chart, in client pixels.</summary>
		public Point LastMouseMove { get; internal set; }

		public CursorMode Mode { get; set; }

		public bool MouseCursorControl { get; set; }

		public int HourGlassThreshold { get; set; }
	}

	public class BaseGraphCursorUIItems : CursorUIItems
	{
		public bool PromptTracking { get; set; }

		public CursorPromptStyle PromptStyle { get; set; }

		public CursorPromptLocation PromptLocation { get; set; }
	}

	public class HotSpotUIItems
	{
		public bool Data { get; set; }

		public bool Subset { get; set; }
	}

	public class BaseGraphHotSpotUIItems : HotSpotUIItems
	{
		public HotSpotSize Size { get; set; }

		public AnnotationHotSpot GraphAnnotation { get; set; }
	}

	public class BaseGraphMenuUIItems
	{
		public bool AnnotationControl { get; set; }
	}

	public class ScrollbarUIItems
	{
		public MouseWheelFunction MouseWheelFunction { get; set; }

		public bool ScrollingHorzZoom { get; set; }
	}

	public class BaseGraphScrollbarUIItems : ScrollbarUIItems
	{
		public bool MouseDraggingX { get; set; }

		public bool ScrollingScaleControl { get; set; }
	}

	public class DialogUIItems
	{
		public bool RandomPointsToExport { get; set; }
	}
}
