/*
 * Lays out a profile chart for a range of nodes and conduits, then places its labels and legend.
 * DrawChart is the entry point. ComputeLayout reserves rows for the titles and the scenario
 * legend. A fixed chain of helpers then sizes the insets, picks vertical and horizontal grid
 * steps, fixes the plot rectangle, turns scenario values into pixel rows and places the legend.
 * Many fields are written by one step and read by a later one, so the call order in DrawChart
 * matters. A non-preview renderer owns one preview renderer that shares its Conduits, Nodes and
 * Indices lists. Localized label arrays are static lazy caches that ResetCaches clears.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using PCSWMM.Profile;
using TatukGIS.NDK;

public partial class ProfileRenderer
{
	private static SolidBrush fillBrush;

	private static Pen linePen;

	private static string[] labelTexts;

	private static string[] LegendLabels;

	private static string[] LegendLabelsColon;

	private static string[] CompactLabels;

	internal const int ModeNone = 0;

	internal const int EndSide = 1;

	internal const int LabelKind2 = 2;

	internal const int LabelKind3 = 3;

	internal const int LabelKind4 = 4;

	internal const int LabelKind5 = 5;

	internal const int LabelKind6 = 6;

	internal const int LabelKind7 = 7;

	internal const int LabelKind8 = 8;

	internal const int LabelKind9 = 8;

	private static string[] AlternateConduitLabels;

	private static string[] EglTags;

	private static string[] ExportLabelBuffer = new string[8];

	internal const int MarkerKind1 = 1;

	internal const int MarkerKind2 = 2;

	internal const int MarkerKind3 = 3;

	internal const int MarkerKind4 = 4;

	internal const int MarkerKind5 = 5;

	internal const int MarkerKind6 = 6;

	internal const int MarkerKind7 = 7;

	private static string[] UnitLabelsColon;

	internal FormMain MainForm;

	private ProfileView Host;

	/// <summary>
	/// Outer drawing rectangle set by SetClipBounds; ComputeLayout derives PlotBounds from it on
	/// every DrawChart.
	/// </summary>
	internal RectangleF bounds;

	/// <summary>
	/// Area below the titles and scenario legend rows, rebuilt by ComputeLayout at the start of
	/// each DrawChart.
	/// </summary>
	internal RectangleF PlotBounds;

	internal bool IsCollecting;

	internal bool HasPreviewSegments;

	/// <summary>
	/// Created only by a non-preview renderer. It shares the same list objects, so anything added
	/// to or cleared from Conduits, Nodes or Indices here is seen there too.
	/// </summary>
	internal ProfileRenderer PreviewRenderer;

	private MapImageLayer LegendPlacer;

	internal ProfileRenderer ParentRenderer;

	internal bool HasPendingLayout;

	internal RectangleF HighlightBounds;

	internal List<ConduitLink> Conduits;

	internal List<NodeElevationData> Nodes;

	/// <summary>
	/// CountVisibleItems reads positions startIndex+1, startIndex+3, … of this list as indexes into
	/// Conduits.
	/// </summary>
	internal List<int> Indices;

	/// <summary>
	/// One entry per plotted point, 0 to PointCount-1. ItemIndex selects the Nodes entry and the
	/// ValueSeries row. The legend-fit tests read Width as the point's upper pixel y and Height as
	/// its lower pixel y.
	/// </summary>
	public ProfileSection[] Sections;

	private string[] PrimaryLabels;

	private string[] SecondaryLabels;

	/// <summary>
	/// Per scenario, a matrix indexed [item, k] with k running from 1 to that scenario's
	/// PointCount; column 0 is not read.
	/// </summary>
	public List<float[,]> ValueSeries;

	/// <summary>
	/// Pixel rows built by ComputeSeriesValues. Column 0 of each row holds the smallest pixel y of
	/// that row, which is the highest point on screen.
	/// </summary>
	public List<int[,]> ScaledSeries;

	public bool[] Flags;

	private bool Enabled;

	private bool IsLayoutDirty;

	public int HotIndex;

	public int ReservedIndex;

	private bool LegendOnSide;

	public int PointCount;

	public int startIndex;

	public int endIndex;

	public string ExportName;

	private float OffsetX;

	private float LegendSymbolWidth;

	private float ScaleX;

	private float RightEdge;

	/// <summary>
	/// Horizontal grid step in data units, chosen by ComputeXStep.
	/// </summary>
	private float ViewLeft;

	private float EndX;

	private int XTickCount;

	/// <summary>
	/// Horizontal length left over past the last whole grid step; stays zero unless FitToXAxis is
	/// set.
	/// </summary>
	private float EndY;

	private int XAxisShift;

	private float MarginLeft;

	internal float PlotRight;

	public float LevelScale;

	public float HorizontalTextBottom;

	public float ConduitTextTop;

	public float ConduitLeaderStartY;

	/// <summary>
	/// Vertical grid step in data units, chosen by ComputeYStep.
	/// </summary>
	private float Depth;

	private float Padding;

	private int YTickCount;

	/// <summary>
	/// Value of the lowest horizontal gridline, snapped to a multiple of Depth.
	/// </summary>
	private float NodeGridOriginY;

	public float PlotBottom;

	public float PlotTop;

	private float BaseY;

	private float MinValue;

	/// <summary>
	/// Horizontal data length: the summed conduit lengths, later widened to whole grid steps when
	/// the ruler is on.
	/// </summary>
	private float YRange;

	private float YSpan;

	/// <summary>
	/// Pixels per vertical data unit, set in DrawChart from the free height divided by YSpan.
	/// </summary>
	public float OverbankScale;

	/// <summary>
	/// Pixels per horizontal data unit, set in DrawChart after the gap widths for open links are
	/// reserved.
	/// </summary>
	private float nodeWidth;

	private float ConduitLegendBottom;

	private float BottomInset;

	public float LeftInset;

	private float RightInset;

	private float XAxisLabelHeight;

	private int MarkerCount;

	private int LinkCount;

	private int NodeCount;

	private int LinkLabelStep;

	private int NodeLabelStep;

	private int LayoutPass;

	private int VisibleStart;

	private int VisibleEnd;

	private string ExportFileName;

	private ProfileProperties ProfileCopy;

	private List<string> LabelBuffer;

	private bool IsGridVisible;

	private bool IsAxisLabelled;

	private bool IsSeriesShown;

	private bool IsEndDraggable;

	private bool IsLegendShown;

	private LabelManager Renderer;

	private readonly ProfileProperties Profile;

	private string OutputPath;

	internal ProfileProperties ActiveProfile;

	private RectangleF clipBounds;

	private RectangleF InnerBounds;

	private RectangleF OuterBounds;

	private bool IsBusy;

	private LabelOverlay SeriesLayout;

	private LayerKind legendCorner;

	private bool GradientWasOn;

	internal ProfileView GetHost()
	{
		return Host;
	}

	private string[] GetPrimaryLabels()
	{
		return PrimaryLabels;
	}

	private string[] GetSecondaryLabels()
	{
		return SecondaryLabels;
	}

	/// <summary>
	/// Allocates CompactLabels once and leaves every lazy cache empty so the first getter call
	/// builds it.
	/// </summary>
	static ProfileRenderer()
	{
		CompactLabels = new string[8];
		ResetCaches();
	}

	/// <summary>
	/// Nulls the six lazy arrays so the next getter call rebuilds them from the localizer.
	/// CompactLabels and ExportLabelBuffer are not touched.
	/// </summary>
	public static void ResetCaches()
	{
		LegendLabelsColon = null;
		LegendLabels = null;
		labelTexts = null;
		UnitLabelsColon = null;
		AlternateConduitLabels = null;
		EglTags = null;
	}

	internal string GetPrimaryLabel()
	{
		return GetPrimaryLabels()[0];
	}

	internal string GetSecondaryLabel()
	{
		return GetSecondaryLabels()[0];
	}

	/// <summary>
	/// For example, startIndex 4 and endIndex 10 give "Z4-10".
	/// </summary>
	public string GetRangeKey()
	{
		return "Z" + startIndex.ToString() + "-" + endIndex.ToString();
	}

	/// <summary>
	/// With the ruler on, returns the gridline-snapped rectangle from ComputePlotArea; otherwise
	/// returns the PlotBounds computed by ComputeLayout.
	/// </summary>
	internal RectangleF GetPlotBounds()
	{
		if (GetProfile().RulerOn)
		{
			return new RectangleF(MarginLeft, PlotTop, PlotRight - MarginLeft, PlotBottom - PlotTop);
		}
		return PlotBounds;
	}

	internal SolidBrush GetGridBrush()
	{
		return fillBrush;
	}

	/// <summary>
	/// Built once on first use and reused until ResetCaches. Entries 4 to 7 carry a trailing " = "
	/// separator.
	/// </summary>
	private static string[] GetReportLabels()
	{
		if (labelTexts == null)
		{
			labelTexts = new string[8];
			labelTexts[0] = Localizer2.GetLocalizedString("5942") + " ";
			labelTexts[1] = Localizer2.GetLocalizedString("5956");
			labelTexts[2] = Localizer2.GetLocalizedString("5957");
			labelTexts[3] = Localizer2.GetLocalizedString("5958");
			labelTexts[4] = Localizer2.GetLocalizedString("2987") + " = ";
			labelTexts[5] = Localizer2.GetLocalizedString("1828") + " = ";
			labelTexts[6] = ModelConstants.LegacyProjectKey() + " = ";
			labelTexts[7] = Localizer2.GetLocalizedString("9229") + " = ";
		}
		return labelTexts;
	}

	private static string[] GetLegendLabels()
	{
		if (LegendLabels == null)
		{
			LegendLabels = new string[8];
			LegendLabels[0] = string.Empty;
			LegendLabels[1] = Localizer2.GetLocalizedString("5965");
			LegendLabels[2] = Localizer2.GetLocalizedString("5966");
			LegendLabels[3] = Localizer2.GetLocalizedString("5967");
			LegendLabels[4] = Localizer2.GetLocalizedString("5968");
			LegendLabels[5] = Localizer2.GetLocalizedString("5963");
			LegendLabels[6] = Localizer2.GetLocalizedString("5962");
			LegendLabels[7] = Localizer2.GetLocalizedString("9508");
		}
		return LegendLabels;
	}

	/// <summary>
	/// Derived from GetLegendLabels by swapping '=' for ':'. The null-conditional keeps a null
	/// localized entry as null instead of throwing.
	/// </summary>
	private static string[] GetLegendLabelsColon()
	{
		if (LegendLabelsColon == null)
		{
			LegendLabelsColon = new string[8];
			LegendLabelsColon[0] = string.Empty;
			for (int i = 1; i < LegendLabelsColon.Length; i++)
			{
				LegendLabelsColon[i] = GetLegendLabels()[i]?.Replace('=', ':');
			}
		}
		return LegendLabelsColon;
	}

	private static string[] GetTableLabels()
	{
		if (AlternateConduitLabels == null)
		{
			AlternateConduitLabels = new string[8];
			AlternateConduitLabels[0] = Localizer2.GetLocalizedString("3248") + " ";
			AlternateConduitLabels[1] = Localizer2.GetLocalizedString("905") + " = ";
			AlternateConduitLabels[2] = AppConstants.DescriptionLabel + " = ";
			AlternateConduitLabels[3] = Localizer2.GetLocalizedString("458") + " = ";
			AlternateConduitLabels[4] = Localizer2.GetLocalizedString("906") + " = ";
			AlternateConduitLabels[5] = Localizer2.GetLocalizedString("1453") + " = ";
			AlternateConduitLabels[6] = Localizer2.GetLocalizedString("5954");
			AlternateConduitLabels[7] = Localizer2.GetLocalizedString("5955");
		}
		return AlternateConduitLabels;
	}

	private static string[] GetUnitLabels()
	{
		if (EglTags == null)
		{
			EglTags = new string[8];
			EglTags[0] = string.Empty;
			EglTags[1] = Localizer2.GetLocalizedString("5960");
			EglTags[2] = Localizer2.GetLocalizedString("5961");
			EglTags[3] = Localizer2.GetLocalizedString("5962");
			EglTags[4] = Localizer2.GetLocalizedString("5963");
			EglTags[5] = Localizer2.GetLocalizedString("5964");
			EglTags[6] = "I1=";
			EglTags[7] = "I2=";
		}
		return EglTags;
	}

	/// <summary>
	/// Builds the same swap as GetLegendLabelsColon but reads the localizer directly, so it does
	/// not depend on the EglTags cache being filled.
	/// </summary>
	private static string[] GetUnitLabelsColon()
	{
		if (UnitLabelsColon == null)
		{
			UnitLabelsColon = new string[8]
			{
				string.Empty,
				Localizer2.GetLocalizedString("5960").Replace('=', ':'),
				Localizer2.GetLocalizedString("5961").Replace('=', ':'),
				Localizer2.GetLocalizedString("5962").Replace('=', ':'),
				Localizer2.GetLocalizedString("5963").Replace('=', ':'),
				Localizer2.GetLocalizedString("5964").Replace('=', ':'),
				"I1:",
				"I2:"
			};
		}
		return UnitLabelsColon;
	}

	/// <summary>
	/// The child renderer is built with isPreview true, so only one level of preview is ever
	/// created. The child starts with 160 by 100 bounds until SetClipBounds is called on it.
	/// </summary>
	public ProfileRenderer(ProfileView host, bool isPreview)
	{
		Profile = new ProfileProperties(this);
		Renderer = new LabelManager(this);
		Renderer.OnError = DrawErrorText;
		MainForm = AppContext.MainForm;
		Host = host;
		Conduits = new List<ConduitLink>();
		Nodes = new List<NodeElevationData>();
		Indices = new List<int>();
		HasPreviewSegments = false;
		LegendPlacer = new MapImageLayer(this);
		if (!isPreview)
		{
			PreviewRenderer = new ProfileRenderer(host, isPreview: true);
			PreviewRenderer.ParentRenderer = this;
			PreviewRenderer.HasPreviewSegments = true;
			PreviewRenderer.Conduits = Conduits;
			PreviewRenderer.Nodes = Nodes;
			PreviewRenderer.Indices = Indices;
			PreviewRenderer.SetClipBounds(0f, 0f, 160f, 100f);
		}
	}

	public void SetClipBounds(float x, float y, float width, float height)
	{
		try
		{
			bounds = new RectangleF(x, y, width, height);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// The host reselects and repaints first; then the active profile's settings are copied into
	/// this renderer's own Profile.
	/// </summary>
	internal void RefreshChart()
	{
		GetHost().SelectMatchingProfile();
		GetHost().RefreshProfilePanel();
		if (ActiveProfile != null)
		{
			ActiveProfile.CopyTo(GetProfile(), false, true);
		}
	}

	internal string GetOutputPath()
	{
		return OutputPath;
	}

	internal void SetOutputPath(string value)
	{
		OutputPath = value;
	}

	/// <summary>
	/// The output path is cleared before Host.SelectProfile so the host receives null. Clearing the
	/// shared lists also empties the preview renderer's data.
	/// </summary>
	public void ResetChart()
	{
		try
		{
			SetOutputPath(null);
			ActiveProfile = null;
			PointCount = 0;
			startIndex = 0;
			endIndex = 0;
			Sections = null;
			Indices.Clear();
			Nodes.Clear();
			Conduits.Clear();
			LegendPlacer.ResetBounds();
			Host.SelectProfile(GetOutputPath());
			Host.pnlProfile.Refresh();
			GetProfile().Reset();
			ProfileProperties defaults = new ProfileProperties(this);
			GetProfile().CopyTo(defaults, false, true);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Drops every link label text, then rebuilds the label layout so the removed text no longer
	/// takes space.
	/// </summary>
	internal void ClearLinkLabelText(Graphics graphics)
	{
		if (Conduits == null)
		{
			return;
		}
		for (int i = 0; i < Conduits.Count; i++)
		{
			Conduits[i].Tooltip = null;
		}
		Renderer.BuildLabels(graphics);
	}

	/// <summary>
	/// Returns without rebuilding when no label field is set. Hidden links keep their old text. A
	/// link whose map shape is missing gets null text. Shapes are looked up by Priority and
	/// Caption.
	/// </summary>
	internal void UpdateLinkLabels(Graphics graphics)
	{
		if (Conduits == null || string.IsNullOrEmpty(GetProfile().LinkLabelField))
		{
			return;
		}
		for (int i = 0; i < Conduits.Count; i++)
		{
			if (!Conduits[i].IsLabelHidden())
			{
				TGIS_Shape shape = MainForm.ShapeLookup.FindLinkShape(Conduits[i].Priority, Conduits[i].Caption);
				if (shape == null)
				{
					Conduits[i].Tooltip = null;
					continue;
				}
				shape = shape.MakeEditable();
				Conduits[i].Tooltip = Conduits[i].BuildLabelText(shape, GetProfile().LinkLabelField);
			}
		}
		Renderer.BuildLabels(graphics);
	}

	/// <summary>
	/// Node counterpart of ClearLinkLabelText.
	/// </summary>
	internal void ClearNodeLabelText(Graphics graphics)
	{
		if (Nodes == null)
		{
			return;
		}
		for (int i = 0; i < Nodes.Count; i++)
		{
			Nodes[i].Tooltip = null;
		}
		Renderer.BuildLabels(graphics);
	}

	/// <summary>
	/// Node counterpart of UpdateLinkLabels; it reads NodeLabelField and looks up node shapes.
	/// </summary>
	internal void UpdateNodeLabels(Graphics graphics)
	{
		if (Nodes == null || string.IsNullOrEmpty(GetProfile().NodeLabelField))
		{
			return;
		}
		for (int i = 0; i < Nodes.Count; i++)
		{
			if (!Nodes[i].IsLabelHidden())
			{
				TGIS_Shape shape = MainForm.ShapeLookup.FindNodeShape(Nodes[i].Priority, Nodes[i].Caption);
				if (shape == null)
				{
					Nodes[i].Tooltip = null;
					continue;
				}
				shape = shape.MakeEditable();
				Nodes[i].Tooltip = Nodes[i].BuildLabelText(shape, GetProfile().NodeLabelField);
			}
		}
		Renderer.BuildLabels(graphics);
	}

	/// <summary>
	/// A node takes its style from NodeLabelStyleField when the shape exists and the value parses.
	/// Otherwise it falls back to the profile-wide NodeLabelStyle. For example, a field value of
	/// "Style 3" gives Index 2.
	/// </summary>
	internal void UpdateNodeLabelStyles(Graphics graphics)
	{
		if (Nodes == null)
		{
			return;
		}
		for (int i = 0; i < Nodes.Count; i++)
		{
			if (Nodes[i].IsLabelHidden())
			{
				continue;
			}
			if (!string.IsNullOrEmpty(GetProfile().NodeLabelStyleField))
			{
				TGIS_Shape shape = MainForm.ShapeLookup.FindNodeShape(Nodes[i].Priority, Nodes[i].Caption);
				if (shape != null)
				{
					shape = shape.MakeEditable();
					int style;
					if (TryParseLabelIndex(AppHelpers.GetShapeFieldString(shape, GetProfile().NodeLabelStyleField), out style))
					{
						Nodes[i].Index = style;
						continue;
					}
				}
			}
			Nodes[i].Index = GetProfile().NodeLabelStyle;
		}
		Renderer.BuildLabels(graphics);
	}

	/// <summary>
	/// Link counterpart of UpdateNodeLabelStyles, using LinkLabelStyleField and LinkLabelStyle.
	/// </summary>
	internal void UpdateLinkLabelStyles(Graphics graphics)
	{
		if (Conduits == null)
		{
			return;
		}
		for (int i = 0; i < Conduits.Count; i++)
		{
			if (Conduits[i].IsLabelHidden())
			{
				continue;
			}
			if (!string.IsNullOrEmpty(GetProfile().LinkLabelStyleField))
			{
				TGIS_Shape shape = MainForm.ShapeLookup.FindLinkShape(Conduits[i].Priority, Conduits[i].Caption);
				if (shape != null)
				{
					shape = shape.MakeEditable();
					int style;
					if (TryParseLabelIndex(AppHelpers.GetShapeFieldString(shape, GetProfile().LinkLabelStyleField), out style))
					{
						Conduits[i].Index = style;
						continue;
					}
				}
			}
			Conduits[i].Index = GetProfile().LinkLabelStyle;
		}
		Renderer.BuildLabels(graphics);
	}

	internal ProfileProperties GetProfile()
	{
		return Profile;
	}

	/// <summary>
	/// Skips to the first digit, then tries to parse the whole rest of the string and converts it
	/// to a zero-based index. "Style 3" gives 2 and true. "3a" and "A1B2" fail to parse and return
	/// false. "0" gives -1 and false. An empty or digit-free string returns false with index 0.
	/// </summary>
	internal static bool TryParseLabelIndex(string text, out int index)
	{
		index = 0;
		if (!string.IsNullOrEmpty(text))
		{
			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsDigit(text[i]))
				{
					continue;
				}
				if (i > 0)
				{
					text = text.Substring(i);
				}
				if (!int.TryParse(text, out index))
				{
					break;
				}
				index = index - 1;
				if (index < 0)
				{
					break;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The layout runs before the empty-range check, so PlotBounds is current even when nothing is
	/// drawn. After that, each step depends on fields written by the step before it.
	/// </summary>
	public void DrawChart(Graphics graphics)
	{
		if (graphics == null)
		{
			graphics = Host.GetHandleGraphics();
		}
		ComputeLayout(graphics);
		float width = PlotBounds.Width;
		float height = PlotBounds.Height;
		// No points are drawn when the range is empty or reversed.
		if (endIndex - startIndex <= 0)
		{
			return;
		}
		bool rulerWasOn = GetProfile().RulerOn;
		try
		{
			if (HasPreviewSegments)
			{
				// The preview never draws the ruler. The finally block puts the setting back.
				GetProfile().RulerOn = false;
			}
			if (graphics == null)
			{
				graphics = Graphics.FromHwnd(Host.Handle);
			}
			BuildColumnPairs();
			ApplyNodeLimits();
			int rowCount = CountVisibleNodeRows();
			if (HasPreviewSegments)
			{
				LeftInset = (RightInset = Host.PanelMargin);
			}
			else
			{
				LeftInset = (RightInset = Host.PixelsPerMeter);
			}
			LayoutPass = 0;
			if (HasPreviewSegments)
			{
				SetLabelSet(3);
			}
			else
			{
				LayoutLabels(graphics);
			}
			if (LegendOnSide)
			{
				MeasureLabelColumns(graphics);
			}
			else
			{
				ComputeLabelMargins(rowCount);
			}
			if (GetProfile().RulerOn)
			{
				// With the ruler on, one more row of gridLeft height is reserved at the bottom.
				BottomInset += Host.gridLeft;
			}
			ComputeValueRange();
			YSpan = BaseY - MinValue;
			// This call resets YRange to the summed conduit length and counts open links.
			// ComputeXStep below relies on that value.
			CountVisibleItems(out var openCount);
			if (GetProfile().RulerOn)
			{
				ComputeXStep();
				ComputeYStep();
				InitYRange(graphics);
			}
			// When a span is still zero, it falls back to the pixel extent, which makes the scale
			// one pixel per unit instead of dividing by zero.
			if (YSpan == 0f)
			{
				YSpan = height - ConduitLegendBottom - BottomInset;
			}
			if (YRange == 0f)
			{
				YRange = width - LeftInset - RightInset;
			}
			Enabled = true;
			// If less than 120 font-scaled pixels would remain for the plot, Enabled turns false
			// and both bottom insets collapse to the panel margin.
			float minimumHeight = 120f * Host.GetFontScale();
			if (height - ConduitLegendBottom - BottomInset < minimumHeight)
			{
				Enabled = false;
				ConduitLegendBottom = (BottomInset = Host.PanelMargin);
				if (GetProfile().RulerOn)
				{
					BottomInset += Host.gridLeft;
				}
			}
			// For example, height 500 minus 60 and 40 of insets leaves 400 px; with YSpan 20 this
			// gives 20 px per unit.
			OverbankScale = (height - ConduitLegendBottom - BottomInset) / YSpan;
			if (HasPreviewSegments)
			{
				// Each open link reserves a fixed-width gap. The preview uses axisScale for it and
				// the main chart uses axisStep.
				XAxisLabelHeight = (float)openCount * Host.axisScale;
				nodeWidth = (width - LeftInset - RightInset - XAxisLabelHeight) / YRange;
			}
			else
			{
				XAxisLabelHeight = (float)openCount * Host.axisStep;
				nodeWidth = (width - LeftInset - RightInset - XAxisLabelHeight) / YRange;
			}
			// Shifts the value to an absolute y only after OverbankScale has used it as a relative
			// inset.
			ConduitLegendBottom += PlotBounds.Y;
			LayoutPoints();
			// While the host has focus, display positions and conduit scaling are not recomputed.
			if (!Host.isFocused)
			{
				ComputeDisplayPositions();
			}
			if (!Host.isFocused && !HasPreviewSegments)
			{
				ScaleConduitValues();
			}
			ComputeSeriesValues();
			if (!HasPreviewSegments)
			{
				ScaleNodeValues();
			}
			ComputePlotArea();
			if (LegendOnSide)
			{
				LevelScale = PlotBottom + Host.gridLeft;
				HorizontalTextBottom = LevelScale + BottomInset - Host.PanelMargin;
			}
			else
			{
				if (GetProfile().LabelLines)
				{
					LevelScale = PlotBottom + Host.PanelMargin + Host.gridBottom;
				}
				else
				{
					LevelScale = PlotBottom + Host.PanelMargin;
				}
				if (GetProfile().RulerOn)
				{
					LevelScale += Host.gridLeft;
				}
				HorizontalTextBottom = LevelScale + (float)rowCount * Host.gridLeft;
				PositionNodeLabels();
			}
			// Only the main renderer places the legend; it always has a PreviewRenderer, which
			// PlaceLegend reads.
			if (!HasPreviewSegments)
			{
				LayoutPanels();
				PlaceLegend(graphics.DpiX);
			}
			if (HasCustomRange())
			{
				// The preview is laid out with the same Graphics after the main layout is
				// finished.
				PreviewRenderer.DrawChart(graphics);
			}
			// Labels are rebuilt last so they see the final positions.
			Renderer.BuildLabels(graphics);
		}
		catch (Exception ex)
		{
			DrawErrorText(graphics, ex.Message, "Set Scale");
			Console.Write(ex.ToString());
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			// Runs on the error path too, so the preview's temporary ruler switch never persists.
			GetProfile().RulerOn = rulerWasOn;
		}
	}

	/// <summary>
	/// Measures the main title and subtitle wrapped to the inner width. It then simulates flowing
	/// the shown scenario legend entries left to right, adding a row of gridLeft plus margin at
	/// each wrap. PlotBounds starts below the last row. At 96 dpi and layout scale 1,
	/// LegendSymbolWidth is 48 px and OffsetX is 24 px past area.X.
	/// </summary>
	private void ComputeLayout(Graphics graphics)
	{
		RectangleF area = bounds;
		float margin = Host.PanelMargin;
		float x = area.X;
		float y = area.Y + margin;
		float width = area.Width - margin * 2f;
		RightEdge = area.Right - margin;
		if (!string.IsNullOrEmpty(GetProfile().MainTitle))
		{
			SizeF size = graphics.MeasureString(GetProfile().MainTitle, Host.TitleFont, new SizeF(width, area.Height - margin * 2f));
			y += size.Height + margin / 2f;
		}
		if (!string.IsNullOrEmpty(GetProfile().SubTitle))
		{
			SizeF size = graphics.MeasureString(GetProfile().SubTitle, Host.LabelFont, new SizeF(width, area.Height - margin * 2f));
			y += size.Height + margin / 2f;
		}
		if (!string.IsNullOrEmpty(GetProfile().MainTitle) || !string.IsNullOrEmpty(GetProfile().SubTitle))
		{
			y += margin / 2f;
		}
		ScaleX = y;
		LegendSymbolWidth = 0.5f * graphics.DpiX * Host.GetLayoutScale();
		OffsetX = 0.25f * graphics.DpiX * Host.GetLayoutScale();
		OffsetX += area.X;
		if (Host.IsOverviewVisible && MainForm.Project.Scenarios.Count > 0)
		{
			x = OffsetX + LegendSymbolWidth + margin + graphics.MeasureString(GetHglLegendText(), Host.NoteFont).Width + margin;
			for (int i = 0; i < MainForm.Project.Scenarios.Count; i++)
			{
				// Only scenarios that are not isSameFile and have ShowHeader set take legend
				// space.
				if (!MainForm.Project.Scenarios[i].isSameFile && MainForm.Project.Scenarios[i].ShowHeader)
				{
					SizeF size = graphics.MeasureString(MainForm.Project.Scenarios[i].DisplayName, Host.NoteFont);
					if (x + LegendSymbolWidth + margin + size.Width > RightEdge)
					{
						x = OffsetX;
						y = y + Host.gridLeft + margin;
					}
					float itemWidth = LegendSymbolWidth + margin + size.Width + margin;
					x += itemWidth;
				}
			}
		}
		y = y + Host.gridLeft + margin / 2f;
		PlotBounds = new RectangleF(area.X, y, area.Width, area.Bottom - y);
	}

	/// <summary>
	/// Starts the legend at the top-right of the plot. If it is empty, its size is fitted to the
	/// preview renderer's bounds. If curves would be covered there, ChooseCorner picks another
	/// corner.
	/// </summary>
	private void PlaceLegend(float dpi)
	{
		if (LegendPlacer == null)
		{
			return;
		}
		LegendPlacer.SetDpi(dpi);
		if (!LegendPlacer.GetVisible())
		{
			return;
		}
		RectangleF legendBounds;
		if (LegendPlacer.GetBounds().IsEmpty)
		{
			Size size = LegendPlacer.FitSize(PreviewRenderer.bounds.Size);
			legendBounds = new RectangleF(GetPlotBounds().Right - PreviewRenderer.bounds.Width, PlotTop, size.Width, size.Height);
		}
		else
		{
			legendBounds = new RectangleF(GetPlotBounds().Right - LegendPlacer.GetBounds().Width, PlotTop, LegendPlacer.GetBounds().Width, LegendPlacer.GetBounds().Height);
		}
		if (!FitsTopRight(legendBounds.Size))
		{
			switch (ChooseCorner(legendBounds.Size))
			{
			case LayerKind.Value0:
				legendBounds.X = GetPlotBounds().X;
				legendBounds.Y = PlotTop;
				break;
			case LayerKind.Value1:
				legendBounds.X = GetPlotBounds().Right - legendBounds.Width;
				legendBounds.Y = PlotTop;
				break;
			case LayerKind.Value2:
				legendBounds.X = GetPlotBounds().X;
				legendBounds.Y = PlotBottom - legendBounds.Height;
				break;
			case LayerKind.Value3:
				legendBounds.X = GetPlotBounds().Right - legendBounds.Width;
				legendBounds.Y = PlotBottom - legendBounds.Height;
				break;
			}
		}
		LegendPlacer.SetBounds(legendBounds);
	}

	/// <summary>
	/// Walks points from the right until one lies left of the legend. Every point under the legend
	/// must have its upper y at or below the legend's bottom. For example, with PlotTop 50 and
	/// legend height 80, a point whose Width is 120 fails. The early break assumes OriginX
	/// increases with index.
	/// </summary>
	private bool FitsTopRight(SizeF size)
	{
		float bottom = PlotTop + size.Height;
		float left = GetPlotBounds().Right - size.Width;
		for (int i = PointCount - 1; i >= 0; i--)
		{
			if (Sections[i].OriginX < left)
			{
				break;
			}
			if (!(Sections[i].Width >= bottom))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Mirror of FitsTopRight that walks from the left edge.
	/// </summary>
	private bool FitsTopLeft(SizeF size)
	{
		float bottom = PlotTop + size.Height;
		float right = GetPlotBounds().X + size.Width;
		for (int i = 0; i < PointCount; i++)
		{
			if (Sections[i].OriginX > right)
			{
				break;
			}
			if (!(Sections[i].Width >= bottom))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Walks from the left; points under the legend must have their lower y at or above the
	/// legend's top edge.
	/// </summary>
	private bool FitsBottomLeft(SizeF size)
	{
		float top = PlotBottom - size.Height;
		float right = GetPlotBounds().X + size.Width;
		for (int i = 0; i < PointCount; i++)
		{
			if (Sections[i].OriginX > right)
			{
				break;
			}
			if (!(Sections[i].Height <= top))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Mirror of FitsBottomLeft that walks from the right edge.
	/// </summary>
	private bool FitsBottomRight(SizeF size)
	{
		float top = PlotBottom - size.Height;
		float left = GetPlotBounds().Right - size.Width;
		for (int i = PointCount - 1; i >= 0; i--)
		{
			if (Sections[i].OriginX < left)
			{
				break;
			}
			if (!(Sections[i].Height <= top))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Sums the free pixels above and below every point and picks top or bottom corners by which
	/// total is larger. It then compares the first and last points to order the four fit tests. If
	/// none fits, it returns the first corner tried in that branch. It needs at least one section.
	/// </summary>
	private LayerKind ChooseCorner(SizeF size)
	{
		double topSpace = 0.0;
		double bottomSpace = 0.0;
		LayerKind corner = LayerKind.Value1;
		for (int i = PointCount - 1; i >= 0; i--)
		{
			topSpace += (double)(Sections[i].Width - PlotTop);
			bottomSpace += (double)(PlotBottom - Sections[i].Height);
		}
		if (topSpace > bottomSpace)
		{
			if (Sections[0].Width > Sections[PointCount - 1].Width)
			{
				if (FitsTopRight(size))
				{
					return LayerKind.Value1;
				}
				if (FitsTopLeft(size))
				{
					return LayerKind.Value0;
				}
				if (FitsBottomLeft(size))
				{
					return LayerKind.Value2;
				}
				if (FitsBottomRight(size))
				{
					return LayerKind.Value3;
				}
			}
			else
			{
				corner = LayerKind.Value0;
				if (FitsTopLeft(size))
				{
					return LayerKind.Value0;
				}
				if (FitsTopRight(size))
				{
					return LayerKind.Value1;
				}
				if (FitsBottomRight(size))
				{
					return LayerKind.Value3;
				}
				if (FitsBottomLeft(size))
				{
					return LayerKind.Value2;
				}
			}
		}
		else if (Sections[0].Height > Sections[PointCount - 1].Height)
		{
			corner = LayerKind.Value3;
			if (FitsBottomRight(size))
			{
				return LayerKind.Value3;
			}
			if (FitsBottomLeft(size))
			{
				return LayerKind.Value2;
			}
			if (FitsTopLeft(size))
			{
				return LayerKind.Value0;
			}
			if (FitsTopRight(size))
			{
				return LayerKind.Value1;
			}
		}
		else
		{
			corner = LayerKind.Value2;
			if (FitsBottomLeft(size))
			{
				return LayerKind.Value2;
			}
			if (FitsBottomRight(size))
			{
				return LayerKind.Value3;
			}
			if (FitsTopRight(size))
			{
				return LayerKind.Value1;
			}
			if (FitsTopLeft(size))
			{
				return LayerKind.Value0;
			}
		}
		return corner;
	}

	/// <summary>
	/// With the ruler on, the plot edges snap to whole grid steps. For example, OverbankScale 20
	/// and Depth 0.5 give Padding 10 px, and with 9 ticks the plot is 90 px tall. Without the
	/// ruler, the plot fills PlotBounds minus the insets.
	/// </summary>
	private void ComputePlotArea()
	{
		if (!GetProfile().FitToXAxis)
		{
			XAxisShift = 0;
		}
		else
		{
			// Pixel width of the leftover length past the last grid step, plus the reserved gaps
			// for open links.
			XAxisShift = (int)((YRange - (float)XTickCount * ViewLeft) * nodeWidth + XAxisLabelHeight);
		}
		if (GetProfile().RulerOn)
		{
			EndX = nodeWidth * ViewLeft;
			MarginLeft = LeftInset + PlotBounds.X;
			PlotRight = MarginLeft + EndX * (float)XTickCount + (float)XAxisShift;
			Padding = OverbankScale * Depth;
			PlotBottom = ConduitLegendBottom + OverbankScale * (BaseY - NodeGridOriginY);
			PlotTop = PlotBottom - Padding * (float)YTickCount;
			return;
		}
		MarginLeft = LeftInset + PlotBounds.X;
		PlotRight = PlotBounds.Width - RightInset + PlotBounds.X;
		PlotBottom = PlotBounds.Height - BottomInset + PlotBounds.Y;
		PlotTop = ConduitLegendBottom;
	}

	/// <summary>
	/// Pixel y is ConduitLegendBottom + (BaseY - value) * OverbankScale. For example, 100 + (12 -
	/// 10) * 20 = 140. A failure in one scenario is logged and leaves its slot null or partly
	/// filled.
	/// </summary>
	private void ComputeSeriesValues()
	{
		ScaledSeries = new List<int[,]>();
		for (int i = 0; i < MainForm.Project.Scenarios.Count; i++)
		{
			try
			{
				ScaledSeries.Add(null);
				// A null slot is still added first so ScaledSeries stays index-aligned with
				// Project.Scenarios even for skipped or failing sets.
				if (ValueSeries == null || ValueSeries[i] == null || !Flags[i])
				{
					continue;
				}
				ScaledSeries[i] = new int[PointCount, MainForm.Project.Scenarios[i].PointCount + 1];
				for (int j = 0; j < PointCount; j++)
				{
					// Sentinel that the minimum scan below replaces. It stays only when the
					// scenario has no points.
					ScaledSeries[i][j, 0] = 1000000000;
					for (int k = 1; k < MainForm.Project.Scenarios[i].PointCount + 1; k++)
					{
						ScaledSeries[i][j, k] = (int)(ConduitLegendBottom + (BaseY - ValueSeries[i][Sections[j].ItemIndex, k]) * OverbankScale);
						if (ScaledSeries[i][j, k] < ScaledSeries[i][j, 0])
						{
							ScaledSeries[i][j, 0] = ScaledSeries[i][j, k];
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.Message);
			}
		}
	}

	/// <summary>
	/// Must follow ComputeXStep and ComputeYStep, because it widens both ranges to whole grid
	/// steps. The right inset grows by the drawn width of the top value.
	/// </summary>
	private void InitYRange(Graphics graphics)
	{
		BaseY = NodeGridOriginY + (float)YTickCount * Depth;
		MinValue = NodeGridOriginY;
		YSpan = BaseY - MinValue;
		YRange = (float)XTickCount * ViewLeft + EndY;
		string text = string.Empty + BaseY;
		RightInset += graphics.MeasureString(text, Host.NoteFont).Width;
	}

	/// <summary>
	/// Scales the span up to at least 100 and takes its leading power of ten as the unit. For
	/// example, YSpan 3.7 becomes 370 with factor 100, unit 100, ratio 3 and Depth 50. With
	/// MinValue 101.2, the origin becomes 101 and the step 0.5. The headroom is min(0.2, 0.185),
	/// and the result is 9 ticks.
	/// </summary>
	private void ComputeYStep()
	{
		string unitText = "1";
		float range = YSpan;
		float factor = 1f;
		if (range <= 0f)
		{
			range = 1f;
		}
		while (range < 100f)
		{
			range *= 10f;
			factor *= 10f;
		}
		int digits = Math.Round(range).ToString().Length - 1;
		for (int i = 0; i < digits; i++)
		{
			unitText += "0";
		}
		float unit = AppHelpers.ParseFloatOrZero(unitText);
		int ratio = (int)(range / unit);
		switch (ratio)
		{
		default:
			if (ratio == 0)
			{
				Depth = (float)AppHelpers.RoundToSignificantDigits(range / 8f, 1);
			}
			else
			{
				Depth = unit;
			}
			break;
		case 1:
		case 2:
		case 3:
			if (factor > 1f)
			{
				Depth = unit / 2f;
			}
			else
			{
				Depth = unit / 5f;
			}
			break;
		case 4:
		case 5:
		case 6:
			Depth = unit / 2f;
			break;
		}
		float scaledMin = MinValue * factor;
		if (Depth == 0f)
		{
			Depth = 1f;
		}
		// Plots shorter than 300 px get a doubled step so gridlines do not crowd.
		if (PlotBounds.Height < 300f)
		{
			Depth *= 2f;
		}
		NodeGridOriginY = (int)(scaledMin / Depth) * Depth;
		// Integer truncation rounds toward zero, so a negative minimum would start above the data.
		// For example, -130 with step 50 truncates to -100 and is then lowered to -150.
		if (scaledMin < 0f && NodeGridOriginY > scaledMin)
		{
			NodeGridOriginY -= Depth;
		}
		NodeGridOriginY /= factor;
		Depth /= factor;
		float headroom = Math.Min(MinValue - NodeGridOriginY, (BaseY - MinValue) / 20f);
		if (headroom > 0f)
		{
			BaseY += headroom;
		}
		YTickCount = (int)((BaseY - NodeGridOriginY) / Depth + 1f);
	}

	/// <summary>
	/// Example: YRange 437 gives unit 100, ratio 4 and step 50; plots under 400 px wide use 100.
	/// Without FitToXAxis this gives 9 ticks; with it, 8 ticks and an EndY of 37.
	/// </summary>
	private void ComputeXStep()
	{
		string unitText = "1";
		int digits = Math.Round(YRange).ToString().Length - 1;
		for (int i = 0; i < digits; i++)
		{
			unitText += "0";
		}
		float unit = AppHelpers.ParseFloatOrZero(unitText);
		int ratio = (int)(YRange / unit);
		switch (ratio)
		{
		default:
			ViewLeft = unit;
			break;
		case 1:
		case 2:
		case 3:
			ViewLeft = unit / 5f;
			break;
		case 4:
		case 5:
		case 6:
			ViewLeft = unit / 2f;
			break;
		}
		if (ViewLeft == 0f)
		{
			ViewLeft = 1f;
		}
		if (PlotBounds.Width < 400f)
		{
			ViewLeft *= 2f;
		}
		if (!GetProfile().FitToXAxis)
		{
			XTickCount = (int)(YRange / ViewLeft) + 1;
			EndY = 0f;
		}
		else
		{
			XTickCount = (int)(YRange / ViewLeft);
			EndY = YRange - (float)XTickCount * ViewLeft;
		}
	}

	/// <summary>
	/// A link that is not closed and not hidden is counted as open and adds no length. Every other
	/// link adds its length. Without FitToXAxis, 10% padding capped at 5 units is added, so 30
	/// becomes 33 and 80 becomes 85.
	/// </summary>
	private void CountVisibleItems(out int openCount)
	{
		YRange = 0f;
		openCount = 0;
		for (int i = startIndex + 1; i < endIndex; i += 2)
		{
			ConduitLink link = Conduits[Indices[i]];
			if (!link.IsClosed() && !link.IsLabelHidden())
			{
				openCount++;
				continue;
			}
			YRange += link.Length;
		}
		if (!GetProfile().FitToXAxis)
		{
			float extra = YRange * 0.1f;
			if (extra > 5f)
			{
				extra = 5f;
			}
			YRange += extra;
		}
	}

	/// <summary>
	/// Places each shown node label three axis offsets above LevelScale; hidden node labels keep
	/// their previous y.
	/// </summary>
	private void PositionNodeLabels()
	{
		for (int i = 0; i < PointCount; i++)
		{
			NodeElevationData node = Nodes[Sections[i].ItemIndex];
			if (!node.IsLabelHidden())
			{
				node.Bounds.Y = LevelScale - 3f * Host.axisOffset;
			}
		}
	}
}
