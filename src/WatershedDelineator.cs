using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using TatukGIS.NDK;
using TatukGIS.RTL;
using PCSWMM;
using PCSWMM.LyrProp;
using Microsoft.Win32;
using TatukGIS.NDK.WinForms;
using PCSWMM.Properties;
using PCSWMM.Utility;

/// <summary>
/// An instance carries the settings a caller fills in before Delineate (DEM layer, area threshold,
/// burn distance, optional channel and point layer names) and the working state the pipeline steps
/// pass to one another through fields. The other internal methods are separate entry points that
/// act on the current selection or strip tagged output again.
/// </summary>
internal class WatershedDelineator
{
	/// <summary>
	/// Snapshot of the viewer taken before a run, so that RestoreViewState can reactivate layers
	/// and put back the coordinate system and extent whether the run finishes, returns early or
	/// throws. It is passed by ref so the restore sees the values Delineate filled in.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct DelineationState
	{
		/// <summary>
		/// Names of the layers that were active when the run started, mapped to their viewer index.
		/// RestoreViewState only walks the keys and reactivates each layer it can still find by
		/// name.
		/// </summary>
		public Dictionary<string, int> LayerIndices;

		/// <summary>
		/// Scratch slot reused for every layer lookup in Delineate and RestoreViewState; it carries
		/// no meaning between steps.
		/// </summary>
		public TGIS_Layer Layer;

		public WatershedDelineator Owner;

		/// <summary>
		/// Set through the out parameter of CheckLayerCoordinateSystems. When true,
		/// RestoreViewState puts back the coordinate system and visible extent captured below.
		/// </summary>
		public bool RestoreView;

		/// <summary>
		/// Captured before any layer is touched, so the view can be returned to it after the run.
		/// </summary>
		public TGIS_CSCoordinateSystem CoordinateSystem;

		public TGIS_Extent Extent;

		public IGIS_Viewer Viewer;
	}

	/// <summary>
	/// Value written to the TAG field of every conduit, junction and subcatchment the tool creates.
	/// Queries of the form TAG='WDT' later find exactly these shapes for the summary, for merging
	/// and for removal by RebuildNetwork, so shapes without this tag are treated as user data.
	/// </summary>
	internal const string ToolTag = "WDT";

	/// <summary>
	/// Used both as the shared topology tolerance and as the area below which RemoveTinyRings drops
	/// a polygon ring.
	/// </summary>
	internal const double Tolerance = 1E-05;

	/// <summary>
	/// Created lazily by GetTopology and static, so every instance and every static caller shares
	/// one topology object with the same tolerance.
	/// </summary>
	private static TGIS_Topology topology;

	private const int NoDataInteger = -99999;

	/// <summary>
	/// No-data marker given to every working grid created here; IsNoData tests on those grids rely
	/// on it.
	/// </summary>
	private const float NoDataValue = -99999f;

	private const string LinkNotFoundFormat = "Link not found: id = {0}";

	/// <summary>
	/// Highest region label handed out so far, with -1 meaning none. LabelStreamSegments and
	/// BuildWatersheds reset it before labelling, and CreateRegion raises it by one per new region.
	/// Right after labelling, regionCount + 1 is the number of labels, which sizes the array in
	/// FilterStreams and the colour range of the watershed layer.
	/// </summary>
	private int regionCount = -1;

	private const string ChannelsLayerName = "WDT Channels";

	private const string WatershedsLayerName = "WDT Watersheds";

	private const string StreamThresholdLayerName = "WDT Stream Threshold";

	internal const string ContributingAreaLayerName = "WDT Contributing Area";

	internal const string FlowDirectionLayerName = "WDT Flow Direction";

	internal const string SlopeLayerName = "WDT Slope";

	internal const string FillPitsLayerName = "WDT Fill Pits";

	private const string BurnInLayerName = "WDT Burn-in";

	internal TGIS_LayerPixel demLayer;

	internal double drainageAreaThreshold;

	internal string userChannelsLayerName;

	internal double burnDistance;

	internal bool projectionChanged;

	internal string userPointsLayerName;

	/// <summary>
	/// Maps a region label (the name a conduit was created with) to the conduit ID actually in use:
	/// a freshly generated ID when the label clashed with an existing link, or the ID of an
	/// existing duplicate link that replaced it. CreateSubcatchments and ComputeShapeDimensions
	/// read it to find each subcatchment's conduit.
	/// </summary>
	private Dictionary<string, string> channelRenames;

	/// <summary>
	/// Maps a region label to a node ID when its conduit was dropped because both ends snapped to
	/// that one node. CreateSubcatchments uses it as the outlet when no conduit is found for the
	/// label.
	/// </summary>
	private Dictionary<string, string> outletOverrides;

	/// <summary>
	/// Report counters. RemoveDanglingNodes fills removedNodes, RemoveSubcatchment adds to
	/// mergedSubcatchments, and MergeSmallSubcatchments adds the ones it could not merge to
	/// unmergedSubcatchments; Delineate prints the counts and clears the lists.
	/// </summary>
	private List<string> removedNodes;

	private List<string> mergedSubcatchments;

	private List<string> unmergedSubcatchments;

	/// <summary>
	/// Units of the DEM's coordinate system. Area thresholds, subcatchment width and flow length
	/// are converted between feet and metres according to it and the project unit system.
	/// </summary>
	private FieldCatalog.MapUnitKind mapUnits;

	private FormMain formMain;

	/// <summary>
	/// Regions built by BuildWatersheds, keyed by label (SearchState.left). ResetRegions replaces
	/// the dictionary at the start of each BuildWatersheds call.
	/// </summary>
	private OverflowDictionary<int, SearchState> regions;

	/// <summary>
	/// Filled together with fieldMap by CacheFieldInfo when RebuildNetwork runs. Both are passed to
	/// FormShapeUnion.UnionLinkShapes when conduits are merged, so RebuildNetwork has to run before
	/// MergeShortConduits or MergeDividerConduits; Delineate calls it first for that reason.
	/// </summary>
	private List<string> numericFieldNames;

	private Dictionary<string, string> fieldMap;

	/// <summary>
	/// Returns the shared topology, creating it on the first call with Tolerance. Later calls
	/// return the same object, so a tolerance change made anywhere affects all users.
	/// </summary>
	internal static TGIS_Topology GetTopology()
	{
		if (topology == null)
		{
			topology = new TGIS_Topology();
			topology.Tolerance = Tolerance;
		}
		return topology;
	}

    /// <summary>
    /// Builds a new case-insensitive map from each output raster layer name to its position number.
    /// The numbers are not contiguous (there is no 4 or 7), and the channels layer has no entry.
    /// </summary>
    internal static Dictionary<string, int> GetLayerOrder()
    {
        return new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase)
            { 
                {
                    FillPitsLayerName,
                    0
                },
                {
                    FlowDirectionLayerName,
                    1
                },
                {
                    ContributingAreaLayerName,
                    2
                },
                {
                    SlopeLayerName,
                    3
                },
                {
                    StreamThresholdLayerName,
                    5
                },
                {
                    BurnInLayerName,
                    6
                },
                {
                    WatershedsLayerName,
                    8
                }
            };
    }

	/// <summary>
	/// Runs the full delineation. Layers are checked and rasters hidden first; then the grid passes
	/// run, each timed and logged to the report; then the vector network and subcatchments are
	/// built and cleaned; finally the view is restored and the report written to the log. Any
	/// exception is shown in an error dialog, and the finally block restores the view if the normal
	/// path did not get that far.
	/// </summary>
	internal void Delineate()
	{
		DelineationState state = default(DelineationState);
		state.Owner = this;
		// Makes the view restore happen exactly once: the success path clears it before calling
		// RestoreViewState, and otherwise the finally block does the restore.
		bool restorePending = true;
		formMain = AppContext.MainForm;
		state.Viewer = formMain.tgis_ViewerWnd_0;
		TGIS_LayerPixel pixelLayer;
		TGIS_LayerVector burnLayer = null;
		bool connectConduits = false;
		string outfallLayerName = null;
		state.RestoreView = false;
		state.LayerIndices = new Dictionary<string, int>();
		// Returning here is outside the try, so nothing has been changed and there is nothing to
		// restore.
		if (demLayer == null)
		{
			return;
		}
		state.CoordinateSystem = formMain.tgis_ViewerWnd_0.CS;
		state.Extent = formMain.tgis_ViewerWnd_0.VisibleExtent;
		List<TGIS_Layer> layers = new List<TGIS_Layer>();
        // Localized word for minutes, appended to every timing line of the report.
        string minutes = Localizer2.GetLocalizedString("4291");
		try
		{
			DateTime stepStart;
			TimeSpan elapsed;
			// Matched by SetLoading(false) in RestoreViewState, which runs on every path once the
			// try is entered.
			formMain.DetailsPanel.SetLoading(true);
			// Gathers the conduit, junction and subcatchment layers plus the optional user channel
			// and point layers, so their coordinate systems can be compared with the DEM's. A name
			// that finds no layer still adds an entry to the list.
			List<string> layerNames = new List<string>();
			layerNames.Add(AppConstants.ObjectTypeNames[5]);
			layerNames.Add(AppConstants.ObjectTypeNames[1]);
			layerNames.Add(AppConstants.ObjectTypeNames[0]);
			if (!string.IsNullOrEmpty(userChannelsLayerName))
			{
				layerNames.Add(userChannelsLayerName);
			}
			if (!string.IsNullOrEmpty(userPointsLayerName))
			{
				layerNames.Add(userPointsLayerName);
			}
			for (int i = 0; i < layerNames.Count; i++)
			{
				state.Layer = VectorLayerExtensions.FindLayerByName(state.Viewer, layerNames[i]);
				layers.Add(state.Layer);
			}
			// If the coordinate systems are not accepted, the run stops here; the finally block
			// still restores the view.
			if (!formMain.CheckLayerCoordinateSystems(demLayer, layers, out state.RestoreView))
			{
				return;
			}
			mapUnits = FormCS.GetMapUnits(demLayer.CS, formMain.genum0_0);
			// Only feet and metres are handled directly; for any other unit the user is asked, and
			// any answer but Yes ends the run.
			if (mapUnits != FieldCatalog.MapUnitKind.Feet && mapUnits != FieldCatalog.MapUnitKind.Meters && DlgResult.Yes != FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("8840"), demLayer.Caption, mapUnits) + "\r\n\r\n" + Localizer2.GetLocalizedString("5295") + AppConstants.QuestionMarkText(), MessageButtons.YesNo, MessageBoxIcon.Question))
			{
				return;
			}
			DateTime startTime = DateTime.Now;
			// Removes the tagged output of an earlier run and caches the conduit field lists that
			// the merge steps need, so the new run starts from the user's own network.
			RebuildNetwork(false);
			ClearChannels();
			removedNodes = new List<string>();
			mergedSubcatchments = new List<string>();
			unmergedSubcatchments = new List<string>();
			AppHelpers.ShowWaitCursor();
			// Records every active layer and turns off the active pixel layers while grids are
			// rewritten. RestoreViewState turns every recorded layer back on.
			for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
			{
				state.Layer = (TGIS_Layer)formMain.tgis_ViewerWnd_0.Items.get_Items(i);
				if (state.Layer.Active)
				{
					state.LayerIndices.Add(state.Layer.Name, i);
					if (state.Layer is TGIS_LayerPixel)
					{
						state.Layer.Active = false;
					}
				}
			}
			// Gives junction IDs a "J" prefix when the project has none, before any junction is
			// generated; conduits get a "C" prefix the same way in BuildWatersheds.
			if (formMain.IsSwmmEngine() && string.IsNullOrEmpty(formMain.GetProject().IDPrefix[4].Prefix))
			{
				formMain.GetProject().IDPrefix[4].Prefix = "J";
			}
			bool hasOutfalls = false;
			// The layer of object type 2 serves as the outfall layer: its name is passed to
			// outfall placement and accumulation, and the flag below is set only when it holds at
			// least one shape.
			state.Layer = VectorLayerExtensions.FindLayerByName(state.Viewer, AppConstants.ObjectTypeNames[2]);
			if (state.Layer is TGIS_LayerVector outfallLayer)
			{
				outfallLayerName = state.Layer.Name;
				List<long> outfallIds = AppHelpers.GetAllShapeIds(outfallLayer);
				hasOutfalls = outfallIds != null && outfallIds.Count != 0;
			}
			string areaUnits = AppConstants.InvalidInputMessage;
			if (formMain.IsSwmmEngine() && formMain.GetProject() != null)
			{
				// Conduits are later connected to the existing network only when the project
				// already has junctions (list 4) and conduits (list 8) and the outfall layer is
				// not empty. The & evaluates both sides, which is harmless here.
				if ((formMain.GetProject().Lists[4].Count > 0 && formMain.GetProject().Lists[8].Count > 0) & hasOutfalls)
				{
					connectConduits = true;
				}
				if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usUS)
				{
					areaUnits = AppConstants.SaveFailedMessage;
				}
			}
			// All grids and shapefiles are written to the DEM's folder; the trailing backslash
			// lets names be appended directly.
			string outputFolder = Path.GetDirectoryName(demLayer.Path);
			if (!outputFolder.EndsWith("\\"))
			{
				outputFolder += "\\";
			}
			// originalGrid keeps the unburned DEM, because burning replaces demGrid and the slope
			// pass below reads the original.
			FloatGrid demGrid = new FloatGrid(demLayer);
			FloatGrid originalGrid = demGrid;
			double cellSize = demGrid.CellWidth();
			// Cells must be square within 1% of the width. For example, width 2.0 and height 2.03
			// differ by 0.03, which exceeds 0.02, so the run stops with a message.
			if (Math.Abs(cellSize - demGrid.CellHeight()) > cellSize / 100.0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9111"), MessageBoxIcon.Hand);
				return;
			}
			StringBuilder report = new StringBuilder();
			report.AppendLine($"{Localizer2.GetLocalizedString("8856")} ({formMain.gclass1_0.ProjectName})");
			report.AppendLine(FormMessage.DefaultCaption);
            report.AppendLine(Localizer2.GetLocalizedString("1207") + AppConstants.ColonSeparator() + startTime.ToString("MMM dd, yyyy H:mm tt"));
			report.AppendLine();
			report.AppendLine(Localizer2.GetLocalizedString("1708") + AppConstants.ColonSeparator() + demLayer.Name);
			report.AppendFormat("{2}: {0} x {1}\r\n", demGrid.Columns(), demGrid.Rows(), Localizer2.GetLocalizedString("1853"));
			report.AppendFormat("{2}:  {0} x {1}\r\n", cellSize, demGrid.CellHeight(), Localizer2.GetLocalizedString("6126"));
			report.AppendFormat("{2}: {0} {1}\r\n", drainageAreaThreshold, areaUnits, Localizer2.GetLocalizedString("8964"));
			// Stays null here; it is passed to RasterStrip.Process below as is.
			StreamMerger merger = null;
			// Burn-in runs only for a channel layer of arc shapes. Any other shape type sets
			// burnLayer back to null, so later steps such as BuildWatersheds get no user channels.
			if (!string.IsNullOrEmpty(userChannelsLayerName))
			{
				state.Layer = VectorLayerExtensions.FindLayerByName(state.Viewer, userChannelsLayerName);
				if (state.Layer is TGIS_LayerVector channelLayer)
				{
					burnLayer = channelLayer;
					if (burnLayer.DefaultShapeType == TGIS_ShapeType.Arc)
					{
						report.AppendLine(Localizer2.GetLocalizedString("8849") + ": " + userChannelsLayerName);
						report.AppendLine(Localizer2.GetLocalizedString("8855") + ": " + burnDistance);
						report.AppendLine();
						stepStart = DateTime.Now;
						// demGrid now holds the burned grid, which feeds the fill pass;
						// originalGrid still points to the DEM as loaded.
						demGrid = InverseDistanceSampler.BuildSampleGrid(demGrid, burnLayer, burnDistance);
						elapsed = DateTime.Now - stepStart;
						report.AppendLine($"{Localizer2.GetLocalizedString("8834")} {Math.Round(elapsed.TotalMinutes, 3)} {minutes}");
						pixelLayer = GetOrCreatePixelLayer(demGrid, BurnInLayerName, outputFolder);
						VectorLayerExtensions.CopyAltitudeZones(pixelLayer, demLayer);
					}
					else
					{
						burnLayer = null;
					}
				}
			}
			// Keeps the report layout the same when the burn-in block printed nothing.
			if (burnLayer == null)
			{
				report.AppendLine();
			}
			FloatGrid sourceGrid = demGrid;
			// Converts the threshold into square map units. For US projects 43,560 is the square
			// feet in an acre, divided by 3.28084 squared (about 4046.86) when the map is in
			// metres; otherwise 10,000 square metres per hectare, times 3.28084 squared (about
			// 107,639) when the map is in feet.
			double areaFactor;
			if (formMain.GetProject() != null && formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usUS)
			{
				areaFactor = 43560.0;
                if (mapUnits == FieldCatalog.MapUnitKind.Meters)
				{
					areaFactor = areaFactor / 3.28084 / 3.28084;
				}
			}
			else
			{
				areaFactor = 10000.0;
				if (mapUnits == FieldCatalog.MapUnitKind.Feet)
				{
					areaFactor = areaFactor * 3.28084 * 3.28084;
				}
			}
			double thresholdArea = drainageAreaThreshold * areaFactor;
			// Threshold expressed as a cell count. For example, 5 hectares on a 2 m grid gives
			// 50,000 m² and 50,000 / (2 × 2) = 12,500 cells.
			float thresholdCells = (float)(thresholdArea / sourceGrid.CellWidth() / sourceGrid.CellHeight());
			stepStart = DateTime.Now;
			// The result of this pass becomes demGrid and is saved as the Fill Pits layer;
			// sourceGrid is left as the burned or original grid.
			demGrid = new RasterStrip(sourceGrid).Process(merger, true);
			elapsed = DateTime.Now - stepStart;
			report.AppendLine($"{Localizer2.GetLocalizedString("8838")} {Math.Round(elapsed.TotalMinutes, 3)} {minutes}");
			pixelLayer = GetOrCreatePixelLayer(demGrid, FillPitsLayerName, outputFolder);
			VectorLayerExtensions.CopyAltitudeZones(pixelLayer, demLayer);
			FlowRouter router = new FlowRouter();
			// The slope grid comes from the unburned DEM, so burned channels do not show up in the
			// slope layer or the per-subcatchment slope averages.
			FloatGrid slope = router.ComputeDrainage(originalGrid);
			// Frees the original DEM once it is no longer the working grid; from here on only
			// demGrid holds elevations.
			if (originalGrid != demGrid)
			{
				originalGrid.Release();
				originalGrid = null;
			}
			pixelLayer = GetOrCreatePixelLayer(slope, SlopeLayerName, outputFolder);
			ApplySlopeColorMap(pixelLayer);
			stepStart = DateTime.Now;
			// Produces the grid that every later step reads as flow direction, holding direction
			// codes that index RasterStrip.DeltaX and DeltaY until EncodeFlowDirections rewrites
			// them.
			FloatGrid flowDirection = router.FillSinks(demGrid);
			elapsed = DateTime.Now - stepStart;
			report.AppendLine($"{Localizer2.GetLocalizedString("8835")} {Math.Round(elapsed.TotalMinutes, 3)} {minutes}");
			stepStart = DateTime.Now;
			FlowAccumulator accumulator = new FlowAccumulator();
			GridThresholder thresholder = new GridThresholder();
			FloatGrid accumulation;
			FloatGrid streams;
			// With outfalls present, a first accumulation and threshold give provisional streams,
			// and PlaceOutfalls works on flowDirection with them. Accumulation is then computed
			// again with the outfall layer and those streams. Without outfalls, the second call
			// gets null streams.
			if (hasOutfalls)
			{
				OutfallPlacer placer = new OutfallPlacer();
				accumulation = accumulator.ComputeAccumulation(flowDirection, string.Empty, null);
				streams = thresholder.Threshold(accumulation, thresholdCells);
				placer.PlaceOutfalls(flowDirection, streams, accumulation, outfallLayerName);
			}
			else
			{
				accumulation = null;
				streams = null;
			}
			accumulation = accumulator.ComputeAccumulation(flowDirection, outfallLayerName, streams);
			elapsed = DateTime.Now - stepStart;
			report.AppendLine($"{Localizer2.GetLocalizedString("8833")} {Math.Round(elapsed.TotalMinutes, 3)} {minutes}");
			pixelLayer = GetOrCreatePixelLayer(accumulation, ContributingAreaLayerName, outputFolder);
			ColorRamp2 ramp = CreateAreaRamp();
			LayerWizard.FillAltitudeZones(pixelLayer.Params, ramp, 20, 0.0, 1000.0);
			pixelLayer.Params.Pixel.GridShadow = false;
			// Streams are thresholded again from the final accumulation, so they reflect any
			// changes made by outfall placement.
			streams = thresholder.Threshold(accumulation, thresholdCells);
			// The segment grid is stored in watersheds only long enough for FilterStreams;
			// BuildWatersheds replaces it through its out parameter.
			FloatGrid watersheds = LabelStreamSegments(flowDirection, streams);
			// With 12,500 threshold cells, a segment needs at least 18,750 cells (stream plus
			// upslope) before its stream cells are redrawn, and a cell in such a segment stays a
			// stream at accumulation 4,162.5 or more.
			double minSegmentCells = 1.5 * thresholdCells;
			double minAccumulation = 0.333 * thresholdCells;
			FilterStreams(watersheds, streams, accumulation, minSegmentCells, minAccumulation);
			// Starts the list from the points of the outfall layer; BurnUserPoints then appends
			// the cells of the user point layer.
			List<Point> userCells = GetUserPointCells(flowDirection, outfallLayerName);
			BurnUserPoints(streams, accumulation, flowDirection, userCells);
			pixelLayer = GetOrCreatePixelLayer(streams, StreamThresholdLayerName, outputFolder);
			pixelLayer.Params.Pixel.AltitudeMapZones.Clear();
			// Zones split the stream grid at 0.01, so 0 draws green and stream cells (1) draw red.
			VectorLayerExtensions.AddAltitudeZone(pixelLayer, -1.0, 0.01, Color.Green);
			VectorLayerExtensions.AddAltitudeZone(pixelLayer, 0.01, pixelLayer.MaxHeight, Color.Red);
			pixelLayer.Params.Pixel.GridShadow = false;
			stepStart = DateTime.Now;
			BuildWatersheds(flowDirection, streams, accumulation, userCells, burnLayer, out watersheds, report, 1);
			elapsed = DateTime.Now - stepStart;
			report.AppendLine($"{Localizer2.GetLocalizedString("1892")} {Math.Round(elapsed.TotalMinutes, 3)} {minutes}");
			// Elevations are not needed after watersheds are built; the grid is released and a
			// collection forced to free its memory before the vector steps.
			demGrid.Release();
			GC.Collect();
			pixelLayer = GetOrCreatePixelLayer(watersheds, WatershedsLayerName, outputFolder);
            pixelLayer.Params.Pixel.GridShadow = false;
            ramp = CreateWatershedRamp();
			// Colour zones span 0 to regionCount + 1, with the range at least 10 and the zone
			// count at most 108. For example, regionCount 40 gives range 41 and 41 zones;
			// regionCount 200 gives range 201 and 108 zones.
			int zoneCount = 108;
			int maxValue = regionCount + 1;
			if (maxValue < 10)
			{
				maxValue = 10;
			}
			if (zoneCount > maxValue)
			{
				zoneCount = maxValue;
			}
			LayerWizard.FillAltitudeZones(pixelLayer.Params, ramp, zoneCount, 0.0, maxValue);
			stepStart = DateTime.Now;
			CreateSubcatchments(watersheds, slope, outputFolder, true, report);
			elapsed = DateTime.Now - stepStart;
			report.AppendLine($"{Localizer2.GetLocalizedString("8842")} {Math.Round(elapsed.TotalMinutes, 3)} {minutes}");
			// Drops conduits whose inlet and outlet are the same node before the project is
			// prepared again for the dimension step.
			RemoveLoopLinks();
			// Called after each batch of network edits and before steps that read node and link
			// relations.
			formMain.gclass34_0.PrepareProject();
			stepStart = DateTime.Now;
			// Must run before RenumberSubcatchments: it parses subcatchment names as grid labels,
			// which holds only while they keep the numbers CreateSubcatchments wrote.
			ComputeSubcatchmentDimensions(watersheds, flowDirection, accumulation);
			elapsed = DateTime.Now - stepStart;
			report.AppendLine($"{Localizer2.GetLocalizedString("8841")} {Math.Round(elapsed.TotalMinutes, 3)} {minutes}");
			// Runs after every step that uses the direction codes as DeltaX indices; once
			// rewritten, flowDirection is only saved as a layer.
			EncodeFlowDirections(flowDirection);
			pixelLayer = GetOrCreatePixelLayer(flowDirection, FlowDirectionLayerName, outputFolder);
			ApplyFlowZones(pixelLayer);
			// Dangling tagged nodes go first, then short conduits are merged using a length limit
			// derived from the cell size and threshold area.
			RemoveDanglingNodes();
			MergeShortConduits(cellSize, thresholdArea);
			if (connectConduits)
			{
				// Joins tagged conduits to the existing network within five cells, then merges the
				// divider conduits this leaves, without removing orphan junctions.
				new DemConduitConnector().ConnectDemConduits(5.0 * cellSize, report);
				formMain.gclass34_0.PrepareProject();
				MergeDividerConduits(false);
			}
			RemoveLoopLinks();
			// Merges subcatchments under half the threshold area into a neighbour that drains to
			// the same outlet and shares more than half a cell of boundary.
			MergeSmallSubcatchments(cellSize / 2.0);
			stepStart = DateTime.Now;
			TGIS_Point cellDimensions = new TGIS_Point(watersheds.CellWidth(), watersheds.CellHeight());
			// Smooths the subcatchment layer with the watershed cell size, then drops small parts
			// and merges tiny polygons.
			SmoothBoundaries((TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]), cellDimensions);
			elapsed = DateTime.Now - stepStart;
			report.AppendLine($"{Localizer2.GetLocalizedString("8853")}... {Math.Round(elapsed.TotalMinutes, 3)} {minutes}");
			// Each count is printed only when nonzero, and the list is cleared after printing.
			if (removedNodes.Count > 0)
			{
				if (report.Length > 0)
				{
					report.AppendLine();
				}
				string removedNodesFormat = Localizer2.GetLocalizedString("9072");
				report.AppendLine(string.Format(removedNodesFormat, removedNodes.Count));
				removedNodes.Clear();
			}
			if (mergedSubcatchments.Count > 0)
			{
				string mergedFormat = Localizer2.GetLocalizedString("9073");
				report.AppendLine(string.Format(mergedFormat, mergedSubcatchments.Count));
				mergedSubcatchments.Clear();
			}
			if (unmergedSubcatchments.Count > 0)
			{
				string unmergedFormat = Localizer2.GetLocalizedString("9074");
				report.AppendLine(string.Format(unmergedFormat, unmergedSubcatchments.Count));
				unmergedSubcatchments.Clear();
			}
			// Renumbering runs after all merges so the new IDs cover only surviving shapes.
			// Channels are named from the conduits afterwards, so they get the final IDs.
			RenumberSubcatchments();
			RenumberConduits();
			NameChannelsByConduit();
			// Saves the in-memory channel layer to a shapefile beside the DEM and reloads it from
			// disk.
			SaveChannelsLayer(outputFolder, ChannelsLayerName);
			formMain.MarkLayerDirty(1);
			formMain.gclass34_0.PrepareProject();
			// Cleared before RestoreViewState so the finally block does not restore a second time.
			if (restorePending)
			{
				restorePending = false;
				RestoreViewState(ref state);
				AppendSummary(report, cellSize);
				report.AppendLine();
				DateTime endTime = DateTime.Now;
				TimeSpan totalTime = endTime - startTime;
				report.AppendLine(Localizer2.GetLocalizedString("1206") + ": " + endTime.ToString("MMM dd, yyyy H:mm tt"));
				// Total time is shown in hours when it exceeds one hour and in minutes otherwise.
				if (totalTime.TotalHours > 1.0)
				{
                    string hoursLabel = Localizer2.GetLocalizedString("4296");
					report.AppendLine($"{Localizer2.GetLocalizedString("4735")}: {Math.Round(totalTime.TotalHours, 2)} {hoursLabel}");
				}
				else
				{
					report.AppendLine($"{Localizer2.GetLocalizedString("4735")}: {Math.Round(totalTime.TotalMinutes, 2)} {minutes}");
				}
				if (report.Length > 0)
				{
					formMain.WriteLogMessage(report.ToString(), string.Empty);
					report.Length = 0;
					report = null;
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			if (restorePending)
			{
				RestoreViewState(ref state);
			}
		}
	}

	/// <summary>
	/// Rewrites direction codes 2 to 8 as 128, 64, 32, 16, 8, 4 and 2, and leaves code 1 as 1, so
	/// the eight directions become single-bit values. No-data cells and any other value, such as
	/// negatives, are left unchanged. For example, a cell holding 5 becomes 16.
	/// </summary>
	internal static void EncodeFlowDirections(FloatGrid grid)
	{
		int columns = grid.Columns();
		int rows = grid.Rows();
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
				if (grid.IsNoData(j, i))
				{
					continue;
				}
				// The cast truncates, so a stored 5.0 matches case 5.
				switch ((int)grid.GetValue(j, i))
				{
				case 2:
					grid.SetValue(j, i, 128f);
					break;
				case 3:
					grid.SetValue(j, i, 64f);
					break;
				case 4:
					grid.SetValue(j, i, 32f);
					break;
				case 5:
					grid.SetValue(j, i, 16f);
					break;
				case 6:
					grid.SetValue(j, i, 8f);
					break;
				case 7:
					grid.SetValue(j, i, 4f);
					break;
				case 8:
					grid.SetValue(j, i, 2f);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Moves the channel layer to a shapefile when it is not already stored at folder + layerName +
	/// ".shp": it exports the shapes, removes the in-memory layer, reloads the file with the DEM's
	/// coordinate system and projection file, and sets the channel colour again. A missing layer or
	/// one already at that path is left alone.
	/// </summary>
	private void SaveChannelsLayer(string folder, string layerName)
	{
		TGIS_LayerVector channelLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
		if (channelLayer == null)
		{
			return;
		}
		string shapefilePath = folder + layerName + ".shp";
		if (channelLayer.Path != shapefilePath)
		{
			TGIS_LayerVector savedLayer = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(layerName, shapefilePath);
			savedLayer.Path = shapefilePath;
			savedLayer.ImportLayer(channelLayer, TGIS_Utils.GisWholeWorld(), TGIS_ShapeType.Arc, string.Empty, false);
			savedLayer.Dispose();
			formMain.DeleteLayerByName(layerName);
			TGIS_Layer reloadedLayer = TGIS_Utils.GisCreateLayer(layerName, shapefilePath);
			reloadedLayer.CS = demLayer.CS;
			VectorLayerExtensions.ApplyProjectionFile(reloadedLayer);
			formMain.AddLayerWithRefresh(reloadedLayer, false);
			// The layer is fetched again after reloading, because the earlier reference points to
			// the deleted in-memory layer.
			channelLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
			channelLayer.Params.Line.Color = ChannelColor();
		}
	}

	/// <summary>
	/// Gives each channel shape the Name returned by MapPanel.method_213 for the conduit layer;
	/// shapes for which that returns nothing keep their old name. Nothing happens when either layer
	/// is missing.
	/// </summary>
	private void NameChannelsByConduit()
	{
		TGIS_LayerVector channelLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ChannelsLayerName);
		TGIS_LayerVector conduitLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		if (channelLayer == null || conduitLayer == null)
		{
			return;
		}
        List<TField> nameFields = LayerFieldConfig.GetFieldsByAttribute(channelLayer, "Name");
		List<long> channelIds = AppHelpers.GetAllShapeIds(channelLayer);
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3415"), channelLayer.Name), channelIds.Count, false);
		for (int i = 0; i < channelIds.Count; i++)
		{
			TGIS_Shape shape = channelLayer.GetShape(channelIds[i]);
			shape = shape.MakeEditable();
			string name = formMain.MapPanel.method_213(conduitLayer, shape);
			if (!string.IsNullOrEmpty(name))
			{
				formMain.SetShapeAttribute(shape, "Name", name, false, nameFields, false);
			}
			progress.Increment(0);
		}
		progress.Finish();
	}

    /// <summary>
    /// Appends three summary lines for the tagged output: the junction count, then the conduit
    /// count with average vertex count, average length and smoothing tolerance, then the
    /// subcatchment count with the same figures using area. Only shapes whose TAG is 'WDT' are
    /// counted.
    /// </summary>
    private void AppendSummary(StringBuilder log, double cellSize)
    {
        TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
        string tagFilter = "TAG='WDT'";
        log.AppendLine();
        List<long> ids = VectorLayerExtensions.GetShapeIdsByExpression(layer, tagFilter);
        string msg = Localizer2.GetLocalizedString("1893").Trim();
        // The same localized format string is used for all three lines, with the count in slot 0
        // and the object label in slot 1.
        log.AppendFormat(msg + "\r\n", ids.Count, AppConstants.ToolbarLabels()[1]);
        layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        ids = VectorLayerExtensions.GetShapeIdsByExpression(layer, tagFilter);
        bool hasUnits = false;
        double totalSize = 0.0;
        double totalPoints = 0.0;
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            // hasUnits keeps the value from the last shape, which decides whether the average is
            // printed with a unit.
            totalSize += AppHelpers.GetShapeLength(shape, out hasUnits);
            totalPoints += (double)shape.GetNumPoints();
        }
        string averageSize;
        if (hasUnits)
        {
            if (formMain.GetProject() != null && formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usUS)
            {
                // For US projects the length is multiplied by 3.28084 and given the US unit label;
                // otherwise it is printed as is. With no tagged conduits the average divides by
                // zero and prints NaN.
                averageSize = $"{Math.Round(totalSize * 3.28084 / ids.Count, 2)} {Localizer2.GetLocalizedString("757")}";
            }
            else
            {
                averageSize = $"{Math.Round(totalSize / ids.Count, 2)} {Localizer2.GetLocalizedString("758")}";
            }
        }
        else
        {
            averageSize = $"{Math.Round(totalSize / ids.Count, 2)}";
        }
        string pointsLabel = Localizer2.GetLocalizedString("7661");
        string toleranceLabel = Localizer2.GetLocalizedString("7171");
        string lengthLabel = Localizer2.GetLocalizedString("7669");
        string areaLabel = Localizer2.GetLocalizedString("7677");
        // Labels are lower-cased for running text except in CJK languages, where case has no
        // meaning.
        if (!Localizer2.IsCjkLanguage())
        {
            pointsLabel = pointsLabel.ToLower();
            toleranceLabel = toleranceLabel.ToLower();
            lengthLabel = lengthLabel.ToLower();
            areaLabel = areaLabel.ToLower();
        }
        log.AppendFormat("{0} ({1}: {2}, {3}: {4}, {5}: {6}).\r\n", string.Format(msg, ids.Count, AppConstants.ToolbarLabels()[5]), pointsLabel, Math.Round(totalPoints / (double)ids.Count, 2), lengthLabel, averageSize, toleranceLabel, Math.Round(GetSmoothingTolerance(layer, cellSize, true), 3));
        layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
        ids = VectorLayerExtensions.GetShapeIdsByExpression(layer, tagFilter);
        hasUnits = false;
        totalSize = 0.0;
        totalPoints = 0.0;
        formMain.SetProgressBar(Localizer2.GetLocalizedString("8836"), ids.Count);
        int stepCounter = 0;
        // The progress bar moves about every one percent; with fewer than 100 shapes the interval
        // is 0 and it moves on every shape.
        int stepInterval = ids.Count / 100;
        for (int j = 0; j < ids.Count; j++)
        {
            TGIS_Shape subcatchment = layer.GetShape(ids[j]);
            subcatchment = subcatchment.MakeEditable();
            totalSize += AppHelpers.GetShapeArea(subcatchment, out hasUnits);
            totalPoints += (double)subcatchment.GetNumPoints();
            stepCounter++;
            if (stepCounter > stepInterval)
            {
                stepCounter = 0;
                formMain.Step(j);
            }
        }
        formMain.CloseBar();
        if (hasUnits)
        {
            if (formMain.GetProject() != null && formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usUS)
            {
                // Areas are averaged and divided by 10,000 (square metres to hectares); for US
                // projects they are also multiplied by 2.47105 acres per hectare.
                averageSize = $"{Math.Round(totalSize * 2.47105 / (double)ids.Count / 10000.0, 2)} {Localizer2.GetLocalizedString("7995")}";
            }
            else
            {
                averageSize = $"{Math.Round(totalSize / (double)ids.Count / 10000.0, 2)} {Localizer2.GetLocalizedString("7996")}";
            }
        }
        else
        {
            averageSize = $"{Math.Round(totalSize / (double)ids.Count, 2)}";
        }
        log.AppendFormat("{0} ({1}: {2}, {3}: {4}, {5}: {6}).\r\n", string.Format(msg, ids.Count, AppConstants.ToolbarLabels()[0]), pointsLabel, Math.Round(totalPoints / (double)ids.Count, 2), areaLabel, averageSize, toleranceLabel, Math.Round(GetSmoothingTolerance(layer, cellSize, false), 3));
    }

	/// <summary>
	/// Makes every point of the user point layer a stream cell and adds its cell to userCells, so
	/// BuildWatersheds ends a region there. Polygons use their centroid and other shapes their
	/// first vertex. Cells outside the grid are skipped, and off-stream cells with accumulation
	/// under 10 are dropped. Any exception is written to the console, and the points handled before
	/// it stay in the list.
	/// </summary>
	private void BurnUserPoints(FloatGrid streams, FloatGrid accumulation, FloatGrid flowDirection, List<Point> userCells)
	{
		try
		{
			if (string.IsNullOrEmpty(userPointsLayerName))
			{
				return;
			}
			TGIS_LayerVector pointLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(userPointsLayerName);
			List<long> pointIds = AppHelpers.GetAllShapeIds(pointLayer);
			if (pointIds.Count == 0)
			{
				return;
			}
			for (int i = 0; i < pointIds.Count; i++)
			{
				TGIS_Shape shape = pointLayer.GetShape(pointIds[i]);
				shape = shape.MakeEditable();
				TGIS_Point location;
				if (shape.ShapeType == TGIS_ShapeType.Polygon)
				{
					location = shape.Centroid();
				}
				else
				{
					location = shape.GetPoint(0, 0);
				}
				// Moves the location to a nearby cell chosen by OutfallPlacer, which is returned
				// in cell; 5 is passed through unchanged.
				OutfallPlacer.TryFindOutletFrom(flowDirection, streams, ref location, 5, out Point cell);
				if (!streams.IsInside(cell.X, cell.Y))
				{
					continue;
				}
				// A cell that is not yet a stream is promoted only with enough accumulation, and
				// is then joined to the network by the walk in TraceDownstream.
				if (streams.GetValue(cell.X, cell.Y) < 1f)
				{
					if (accumulation.GetValue(cell.X, cell.Y) < 10.0)
					{
						continue;
					}
					streams.SetValue(cell.X, cell.Y, 1f);
					TraceDownstream(cell, streams, accumulation, flowDirection);
				}
				userCells.Add(cell);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Starting at a cell already marked as stream, repeatedly steps to the neighbour that drains
	/// into the current cell with the highest accumulation among those not yet marked as stream,
	/// and marks it. The walk stops when no such neighbour has accumulation above 0. It ends in any
	/// case, because every step marks a new cell and marked cells are never chosen again.
	/// </summary>
	private static void TraceDownstream(Point start, FloatGrid streams, FloatGrid accumulation, FloatGrid flowDirection)
	{
		bool found = false;
		double bestAccumulation = 0.0;
		Point next = start;
		// Index 0 of the direction tables is skipped; indices 1 to the table length name the
		// neighbours.
		for (int i = 1; i < RasterStrip.DeltaX.Length; i++)
		{
			int x = start.X + RasterStrip.DeltaX[i];
			int y = start.Y + RasterStrip.DeltaY[i];
			if (flowDirection.IsFlowingInto(start.X, start.Y, x, y))
			{
				double neighbourValue = accumulation.GetValue(x, y);
				if (neighbourValue > bestAccumulation && !(streams.GetValue(x, y) > 0f))
				{
					next.X = x;
					next.Y = y;
					bestAccumulation = neighbourValue;
					found = true;
				}
			}
		}
		// The same neighbour search as above, repeated from each newly marked cell; found is reset
		// so the loop ends when a cell has no candidate left.
		while (found)
		{
			start = next;
			streams.SetValue(start.X, start.Y, 1f);
			found = false;
			bestAccumulation = 0.0;
			for (int i = 1; i < RasterStrip.DeltaX.Length; i++)
			{
				int x2 = start.X + RasterStrip.DeltaX[i];
				int y2 = start.Y + RasterStrip.DeltaY[i];
				if (flowDirection.IsFlowingInto(start.X, start.Y, x2, y2))
				{
					double cellAccumulation = accumulation.GetValue(x2, y2);
					if (cellAccumulation > bestAccumulation && !(streams.GetValue(x2, y2) > 0f))
					{
						next.X = x2;
						next.Y = y2;
						bestAccumulation = cellAccumulation;
						found = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Gives every subcatchment shape a freshly generated ID, in layer order. The old list is kept
	/// aside and Lists[3] replaced with an empty case-insensitive dictionary; each existing project
	/// object is moved under its new ID, and shapes without one get a new object through
	/// gclass27_0.method_14. Untagged user subcatchments are renamed as well.
	/// </summary>
	private void RenumberSubcatchments()
	{
		Dictionary<string, PCSWMM.TObject> oldSubcatchments = formMain.GetProject().Lists[3];
		TGIS_LayerVector subcatchmentLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		List<long> ids = AppHelpers.GetAllShapeIds(subcatchmentLayer);
		// Called on the name index before any name changes, ahead of the loop that writes new
		// names.
		formMain.shapeNameIndexes[0].method_6(false);
		formMain.GetProject().Lists[3] = new Dictionary<string, PCSWMM.TObject>(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i < ids.Count; i++)
		{
			TGIS_Shape shape = subcatchmentLayer.GetShape(ids[i]);
			shape = shape.MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			oldSubcatchments.TryGetValue(name, out PCSWMM.TObject item);
			// The first call passes true and the rest false; the new name is written to the shape
			// before the object is re-keyed.
			if (i == 0)
			{
				name = formMain.GetProject().GenerateSubcatchId(true);
			}
			else
			{
				name = formMain.GetProject().GenerateSubcatchId(false);
			}
			shape.SetField("Name", name);
			if (item != null)
			{
				item.ID = name;
				formMain.GetProject().Lists[3].Add(name, item);
			}
			else
			{
				formMain.gclass27_0.method_14(shape, false);
			}
		}
		formMain.shapeNameIndexes[0].ReportUnnamedShapes(subcatchmentLayer);
	}

    /// <summary>
    /// Gives the tagged conduits new generated IDs in two passes. The first pass takes each old
    /// entry out of Lists[8] and the name index and keeps the object under its old name; the second
    /// generates the new IDs, writes them to the shapes and re-adds the kept objects, or creates
    /// objects for shapes that had none. Every old name leaves the list before the first ID is
    /// generated.
    /// </summary>
    private void RenumberConduits()
    {
        TGIS_LayerVector conduitLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        StringBuilder log = new StringBuilder();
        Dictionary<string, PCSWMM.TObject> oldConduits = new Dictionary<string, PCSWMM.TObject>(StringComparer.OrdinalIgnoreCase);
        List<long> ids = VectorLayerExtensions.GetShapeIdsByExpression(conduitLayer, $"TAG='{ToolTag}'");
        if (ids.Count == 0)
        {
            return;
        }
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = conduitLayer.GetShape(ids[i]);
            shape = shape?.MakeEditable();
            string oldName = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
            formMain.GetProject().Lists[8].TryGetValue(oldName, out PCSWMM.TObject oldConduit);
            if (oldConduit != null)
            {
                oldConduits.Add(oldName, oldConduit);
            }
            formMain.GetProject().Lists[8].Remove(oldName);
            formMain.shapeNameIndexes[5].Unregister(oldName);
        }
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape conduitShape = conduitLayer.GetShape(ids[i]);
            conduitShape = conduitShape?.MakeEditable();
            string name = ((conduitShape != null) ? ShapeExtensions.GetName(conduitShape) : null);
            oldConduits.TryGetValue(name, out PCSWMM.TObject conduit);
            if (i == 0)
            {
                name = formMain.GetProject().GenerateId(8, true);
            }
            else
            {
                name = formMain.GetProject().GenerateId(8, false);
            }
            conduitShape.SetField("Name", name);
            if (conduit != null)
            {
                conduit.ID = name;
                formMain.GetProject().Lists[8].Add(name, conduit);
            }
            else
            {
                formMain.gclass27_0.method_6(conduitShape, 8, false, log, null);
            }
        }
        log.Length = 0;
        formMain.shapeNameIndexes[5].ReportUnnamedShapes(conduitLayer);
    }

	/// <summary>
	/// Colours the slope layer with 25 zones between 0 and 0.5 and turns off shading.
	/// </summary>
	internal static void ApplySlopeColorMap(TGIS_LayerPixel layer)
	{
		ColorRamp2 ramp = CreateBoundaryRamp();
		LayerWizard.FillAltitudeZones(layer.Params, ramp, 25, 0.0, 0.5);
		layer.Params.Pixel.GridShadow = false;
	}

	/// <summary>
	/// Colours the encoded flow-direction layer with eight bands, each holding exactly one value
	/// written by EncodeFlowDirections: 0–1.5 holds 1, 1.5–2.5 holds 2, 2.5–6 holds 4, 6–10 holds
	/// 8, 10–18 holds 16, 18–38 holds 32, 38–68 holds 64 and 68–129 holds 128. The colours are
	/// picked from ten samples of the grey flow ramp.
	/// </summary>
	internal static void ApplyFlowZones(TGIS_LayerPixel layer)
	{
		ColorRamp2 ramp = CreateFlowRamp();
		layer.Params.Pixel.GridShadow = false;
		Color[] colors = ramp.SampleColors(10);
		layer.Params.Pixel.AltitudeMapZones.Clear();
		string value = FormatZone(0.0, 1.5, colors[2]);
		layer.Params.Pixel.AltitudeMapZones.Add(value);
		value = FormatZone(1.5, 2.5, colors[9]);
		layer.Params.Pixel.AltitudeMapZones.Add(value);
		value = FormatZone(2.5, 6.0, colors[8]);
		layer.Params.Pixel.AltitudeMapZones.Add(value);
		value = FormatZone(6.0, 10.0, colors[7]);
		layer.Params.Pixel.AltitudeMapZones.Add(value);
		value = FormatZone(10.0, 18.0, colors[6]);
		layer.Params.Pixel.AltitudeMapZones.Add(value);
		value = FormatZone(18.0, 38.0, colors[5]);
		layer.Params.Pixel.AltitudeMapZones.Add(value);
		value = FormatZone(38.0, 68.0, colors[4]);
		layer.Params.Pixel.AltitudeMapZones.Add(value);
		value = FormatZone(68.0, 129.0, colors[3]);
		layer.Params.Pixel.AltitudeMapZones.Add(value);
	}

	/// <summary>
	/// Formats a zone as "min,max,$BBGGRR" using invariant culture, so decimals always use a dot.
	/// For example, a zone from 0 to 1.5 with colour RGB (0, 102, 255) becomes "0,1.5,$FF6600",
	/// with blue written first.
	/// </summary>
	private static string FormatZone(double minimum, double maximum, Color color)
	{
		string colorText = $"${color.B:X2}{color.G:X2}{color.R:X2}";
		return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", minimum, maximum, colorText);
	}

	/// <summary>
	/// Grey ramp with ten stops at even ninths from 0 to 100; ApplyFlowZones samples it at ten
	/// points.
	/// </summary>
	private static ColorRamp2 CreateFlowRamp()
	{
		return new ColorRamp2
		{
			stops = 
			{
				new ColorStop(Color.FromArgb(150, 150, 150), 0f),
				new ColorStop(Color.FromArgb(150, 150, 150), 11.11111f),
				new ColorStop(Color.FromArgb(119, 119, 119), 22.22222f),
				new ColorStop(Color.FromArgb(150, 150, 150), 33.33333f),
				new ColorStop(Color.FromArgb(192, 192, 192), 44.44444f),
				new ColorStop(Color.FromArgb(234, 234, 234), 55.55556f),
				new ColorStop(Color.FromArgb(192, 192, 192), 66.66666f),
				new ColorStop(Color.FromArgb(150, 150, 150), 77.77778f),
				new ColorStop(Color.FromArgb(119, 119, 119), 88.88889f),
				new ColorStop(Color.FromArgb(77, 77, 77), 100f)
			}
		};
	}

	/// <summary>
	/// Brown to yellow to green to blue ramp used for the contributing-area layer; most of the
	/// colour change sits in the low part of the 0–100 range.
	/// </summary>
	private ColorRamp2 CreateAreaRamp()
	{
		return new ColorRamp2
		{
			stops = 
			{
				new ColorStop(Color.FromArgb(102, 51, 0), 0f),
				new ColorStop(Color.FromArgb(255, 204, 0), 3f),
				new ColorStop(Color.FromArgb(51, 204, 51), 30f),
				new ColorStop(Color.FromArgb(0, 102, 255), 100f)
			}
		};
	}

	/// <summary>
	/// Thirteen alternating warm stops, so neighbouring watershed labels get different shades of
	/// brown and orange.
	/// </summary>
	private ColorRamp2 CreateWatershedRamp()
	{
		return new ColorRamp2
		{
			stops = 
			{
				new ColorStop(Color.FromArgb(134, 45, 11), 0f),
				new ColorStop(Color.FromArgb(242, 132, 57), 13.99f),
				new ColorStop(Color.FromArgb(255, 230, 98), 21f),
				new ColorStop(Color.FromArgb(242, 132, 57), 29f),
				new ColorStop(Color.FromArgb(161, 74, 46), 34.01f),
				new ColorStop(Color.FromArgb(214, 105, 46), 41.99f),
				new ColorStop(Color.FromArgb(239, 136, 41), 49f),
				new ColorStop(Color.FromArgb(161, 74, 46), 58.01f),
				new ColorStop(Color.FromArgb(251, 160, 89), 68.99f),
				new ColorStop(Color.FromArgb(239, 113, 54), 75f),
				new ColorStop(Color.FromArgb(255, 230, 98), 81.01f),
				new ColorStop(Color.FromArgb(214, 105, 46), 90.99f),
				new ColorStop(Color.FromArgb(255, 195, 107), 100f)
			}
		};
	}

	/// <summary>
	/// Two-stop light to dark brown ramp, used for the slope layer.
	/// </summary>
	internal static ColorRamp2 CreateBoundaryRamp()
	{
		return new ColorRamp2
		{
			stops = 
			{
				new ColorStop(Color.FromArgb(255, 204, 102), 0f),
				new ColorStop(Color.FromArgb(102, 51, 0), 100f)
			}
		};
	}

	private TGIS_Color ChannelColor()
	{
		return TGIS_Color.FromRGB(0, 102, 255);
	}

    /// <summary>
    /// Labels stream segments. Starting from the head cells queued by InitializeUpstreamCounts,
    /// each stream cell is processed only after all stream cells draining into it. A head or
    /// confluence starts a new label, and a cell with exactly one labelled inflow keeps that label.
    /// For example, heads A and B get 0 and 1, the cells below each keep them, and the cell where
    /// they meet gets 2. AssignUpslopeCells then copies labels to all non-stream cells.
    /// </summary>
    private FloatGrid LabelStreamSegments(FloatGrid flowDirection, FloatGrid streams)
    {
        Queue<Point> queue = new Queue<Point>();
        formMain.SetProgressBar(Localizer2.GetLocalizedString("9048"), flowDirection.Rows() + 100);
        FloatGrid segments = new FloatGrid(flowDirection, NoDataValue);
        FloatGrid labels = new FloatGrid(flowDirection, NoDataValue);
        // pending holds, for each stream cell, how many upstream stream cells are still
        // unprocessed; a cell is queued when its count drops to 0.
        FloatGrid pending = new FloatGrid(flowDirection, NoDataValue);
        InitializeUpstreamCounts(flowDirection, streams, pending, queue);
        // Labels start from 0 each call, so regionCount + 1 afterwards is the number of segments,
        // which FilterStreams relies on.
        regionCount = -1;
        while (queue.Count != 0)
        {
            Point point = queue.Dequeue();
            int x = point.X;
            int y = point.Y;
            int upstreamCount = 0;
            int lastDirection = 0;
            for (int i = 1; i <= 8; i++)
            {
                int x2 = x + RasterStrip.DeltaX[i];
                int y2 = y + RasterStrip.DeltaY[i];
                if (flowDirection.IsFlowingInto(x, y, x2, y2) && streams.GetValue(x2, y2) > 0f && !labels.IsNoData(x2, y2))
                {
                    lastDirection = i;
                    upstreamCount++;
                }
            }
            float direction = flowDirection.GetValue(x, y);
            // Cells with a negative direction are dequeued but get no label and release no
            // downstream cell.
            if (!(direction < 0f))
            {
                int directionIndex = (int)direction;
                int downX = point.X + RasterStrip.DeltaX[directionIndex];
                int downY = point.Y + RasterStrip.DeltaY[directionIndex];
                if (upstreamCount == 0)
                {
                    regionCount++;
                    labels.SetValue(x, y, regionCount);
                    segments.SetValue(x, y, regionCount);
                }
                else if (upstreamCount == 1)
                {
                    int label = (int)labels.GetValue(x + RasterStrip.DeltaX[lastDirection], y + RasterStrip.DeltaY[lastDirection]);
                    labels.SetValue(x, y, label);
                    segments.SetValue(x, y, label);
                }
                else if (upstreamCount > 1)
                {
                    regionCount++;
                    labels.SetValue(x, y, regionCount);
                    segments.SetValue(x, y, regionCount);
                }
                // Counts down the downstream cell; when it reaches 0 every inflowing stream cell
                // has a label and that cell can be processed.
                pending.AddToCell(downX, downY, -1f);
                if (pending.GetValue(downX, downY) == 0f)
                {
                    point = default(Point);
                    point.X = downX;
                    point.Y = downY;
                    queue.Enqueue(point);
                }
                formMain.IncrementProgress();
            }
        }
        // Mode 1 makes every non-stream cell take the label of the cell it drains to, so each
        // segment grows to cover its local catchment.
        AssignUpslopeCells(flowDirection, streams, segments, 1);
        labels.Release();
        pending.Release();
        return segments;
    }

    /// <summary>
    /// Groups cells by segment label, then redraws the stream cells of every segment with at least
    /// minimumCells cells: 1 where accumulation reaches minimumAccumulation and 0 elsewhere.
    /// Smaller segments are left as they were. It must run straight after LabelStreamSegments,
    /// because the array size comes from regionCount, which BuildWatersheds resets.
    /// </summary>
    private void FilterStreams(FloatGrid segments, FloatGrid streams, FloatGrid accumulation, double minimumCells, double minimumAccumulation)
    {
        int columns = segments.Columns();
        int rows = segments.Rows();
        PointCollector[] segmentCells = new PointCollector[regionCount + 1];
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                if (!segments.IsNoData(j, i))
                {
                    int segmentId = (int)segments.GetValue(j, i);
                    // Labels outside 0..regionCount are ignored rather than indexed.
                    if (segmentId >= 0 && segmentId < segmentCells.Length)
                    {
                        if (segmentCells[segmentId] == null)
                        {
                            segmentCells[segmentId] = new PointCollector();
                        }
                        segmentCells[segmentId].AddPoint(new Point(j, i));
                    }
                }
            }
        }
        for (int k = 0; k < segmentCells.Length; k++)
        {
            if (segmentCells[k] == null || (double)segmentCells[k].points.Count < minimumCells)
            {
                continue;
            }
            for (int l = 0; l < segmentCells[k].points.Count; l++)
            {
                Point point = segmentCells[k].points[l];
                if (accumulation.GetValue(point.X, point.Y) >= minimumAccumulation)
                {
                    streams.SetValue(point.X, point.Y, 1f);
                }
                else
                {
                    streams.SetValue(point.X, point.Y, 0f);
                }
            }
        }
    }

	/// <summary>
	/// Converts the first vertex of every shape in the named layer to a grid cell. No bounds check
	/// is done here; BuildWatersheds tests each cell with IsInBounds before seeding it.
	/// </summary>
	private List<Point> GetUserPointCells(FloatGrid grid, string layerName)
	{
		List<Point> cells = new List<Point>();
		if (!string.IsNullOrEmpty(layerName))
		{
			TGIS_LayerVector pointLayer = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(layerName);
			List<long> pointIds = AppHelpers.GetAllShapeIds(pointLayer);
			for (int i = 0; i < pointIds.Count; i++)
			{
				TGIS_Point point = pointLayer.GetShape(pointIds[i]).GetPoint(0, 0);
				Point cell = grid.CoordinateToPixel(point.X, point.Y);
				cells.Add(cell);
			}
		}
		return cells;
	}

	/// <summary>
	/// Removes tagged conduits shorter than a tenth of the square root of the threshold area, but
	/// never uses a limit below three cells. For example, 50,000 m² gives 22.36 m, which beats the
	/// 6 m floor on a 2 m grid. A short conduit beside a two-link tagged junction is fused with its
	/// neighbour; otherwise its inlet junction is folded into its outlet node and the inlet's other
	/// links are rewired to the outlet.
	/// </summary>
	private void MergeShortConduits(double cellSize, double thresholdArea)
	{
		FormMain mainForm = AppContext.MainForm;
		List<string> mergedIds = new List<string>();
		if (mainForm.GetProject() == null)
		{
			return;
		}
		TGIS_LayerVector junctionLayer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
		PcswmmVectorLayer conduitLayer = (PcswmmVectorLayer)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		if (conduitLayer == null || junctionLayer == null)
		{
			return;
		}
		double maxLength = 0.1 * Math.Sqrt(thresholdArea);
		if (maxLength < cellSize * 3.0)
		{
			maxLength = cellSize * 3.0;
		}
		// The length limit is written with invariant culture so the filter always sees a dot as
		// decimal separator.
		List<long> shortConduitIds = VectorLayerExtensions.GetShapeIdsByExpression(conduitLayer, $"TAG='{ToolTag}' AND [{"Length"}]<{maxLength.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
		if (shortConduitIds.Count == 0)
		{
			return;
		}
		mainForm.gclass34_0.PrepareProject();
		Dictionary<string, int> fieldIndexes = FormShapeUnion.BuildFieldIndexMap();
		List<long> shapeIds = new List<long>();
		for (int i = 0; i < shortConduitIds.Count; i++)
		{
			TGIS_Shape shape = ((TGIS_LayerVector)conduitLayer).GetShape(shortConduitIds[i]);
			shape = shape.MakeEditable();
			if (shape.IsDeleted)
			{
				continue;
			}
			string name = ShapeExtensions.GetName(shape);
			TLink link = mainForm.GetProject().FindLink(8, name);
			if (link == null)
			{
				continue;
			}
			// A series pair was found: shapeIds and mergedIds hold the two conduits in flow order
			// and the divider junction between them will be dissolved.
			if (TryGetDividerPair(link, shape.Uid, shapeIds, mergedIds, out long dividerUid, out TNode divider, out string targetId))
			{
				try
				{
					// Field events are suspended only while the union shape is built and are
					// resumed even if the union throws.
					conduitLayer.SuspendFieldEvents();
					shape = FormShapeUnion.UnionLinkShapes(conduitLayer, shapeIds, null, numericFieldNames, fieldIndexes, fieldMap, out TGIS_Shape _);
				}
				finally
				{
					conduitLayer.ResumeFieldEvents();
				}
				if (shape == null)
				{
					continue;
				}
				TNode target = mainForm.GetProject().FindNodeById(targetId);
				// Subcatchments that drained to the divider are moved to the far end of the short
				// conduit, both in the project objects and in the shapes' Outlet field.
				for (int j = 0; j < divider.OutletSubcatchments.Count; j++)
				{
					target.AddOutletSubcatchment(divider.OutletSubcatchments[j]);
					divider.OutletSubcatchments[j].Data[6] = target.ID;
					mainForm.gclass27_0.method_55(divider.OutletSubcatchments[j].ID).SetField("Outlet", target.ID);
				}
				junctionLayer.Delete(dividerUid);
				mainForm.shapeNameIndexes[1].Unregister(divider.ID);
				mainForm.GetProject().Lists[4].Remove(divider.ID);
				for (int j = 0; j < shapeIds.Count; j++)
				{
					((TGIS_LayerVector)conduitLayer).Delete(shapeIds[j]);
					mainForm.shapeNameIndexes[5].Unregister(mergedIds[j]);
					mainForm.GetProject().RemoveObject(8, mergedIds[j]);
				}
				// The union shape is added as a new conduit only when no other tagged link already
				// joins the same two nodes.
				if (!TryFindDuplicateLink(shape, out string _))
				{
					shape = ((TGIS_LayerVector)conduitLayer).AddShape(shape);
					shape = shape.MakeEditable();
					mainForm.gclass27_0.method_6(shape, 8, false, null, null);
				}
				continue;
			}
			TGIS_Shape inletShape = mainForm.gclass27_0.method_60(1, link.Node1);
			TNode inletNode = mainForm.GetProject().FindNodeInList(4, link.Node1);
			TNode outletNode = mainForm.GetProject().FindNodeById(link.Node2);
			// The collapse needs the inlet junction shape and both node objects, and is skipped
			// when the outlet node's ObjType is 5.
			if (inletShape == null || inletNode == null || outletNode == null || outletNode.ObjType == 5)
			{
				continue;
			}
			int linkIndex;
			// Looks for another link with the same two end nodes; when one exists the loop stops
			// early and the collapse is skipped.
			for (linkIndex = 0; linkIndex < inletNode.Links.Count; linkIndex++)
			{
				TLink other = inletNode.Links[linkIndex];
				if (inletNode.Links[linkIndex] != link && !(other.ID == link.ID) && other.Node1 == link.Node1 && other.Node2 == link.Node2)
				{
					break;
				}
			}
			// The inlet junction must also carry the tool tag and differ from the outlet node.
			if (linkIndex < inletNode.Links.Count || AppHelpers.GetShapeFieldString(inletShape, "TAG") != ToolTag || inletNode == null || outletNode == null || outletNode == inletNode)
			{
				continue;
			}
			for (linkIndex = 0; linkIndex < inletNode.OutletSubcatchments.Count; linkIndex++)
			{
				outletNode.AddOutletSubcatchment(inletNode.OutletSubcatchments[linkIndex]);
				inletNode.OutletSubcatchments[linkIndex].Data[6] = outletNode.ID;
				mainForm.gclass27_0.method_55(inletNode.OutletSubcatchments[linkIndex].ID).SetField("Outlet", outletNode.ID);
			}
			junctionLayer.Delete(inletShape.Uid);
			mainForm.shapeNameIndexes[1].Unregister(inletNode.ID);
			mainForm.GetProject().Lists[4].Remove(inletNode.ID);
			((TGIS_LayerVector)conduitLayer).Delete(shape.Uid);
			mainForm.shapeNameIndexes[5].Unregister(name);
			mainForm.GetProject().RemoveObject(8, name);
			// Rewires the inlet's other links onto the outlet node. Links that start at the inlet
			// now start at the outlet, and links that end there now end at the outlet; links
			// touching neither end are skipped.
			for (linkIndex = 0; linkIndex < inletNode.Links.Count; linkIndex++)
			{
				if (inletNode.Links[linkIndex] != link)
				{
					TLink other = inletNode.Links[linkIndex];
					if (other.Node1 == inletNode.ID)
					{
						other.Node1 = outletNode.ID;
						outletNode.Links.Add(other);
						mainForm.UpdateLinkNodes(other, 0.0, 0.0, true);
					}
					else
					{
						if (!(other.Node2 == inletNode.ID))
						{
							continue;
						}
						other.Node2 = outletNode.ID;
						outletNode.Links.Add(other);
						mainForm.UpdateLinkNodes(other, 0.0, 0.0, true);
					}
					TGIS_Shape otherShape = other.GetLinkShape();
					// Rewiring can create a second tagged link between the same two nodes; that
					// duplicate's shape, name entry and project object are removed.
					if (TryFindDuplicateLink(otherShape, out string duplicateId))
					{
						otherShape = mainForm.gclass27_0.method_64(duplicateId);
						if (otherShape != null)
						{
							((TGIS_LayerVector)conduitLayer).Delete(otherShape.Uid);
						}
						mainForm.shapeNameIndexes[5].Unregister(duplicateId);
						mainForm.GetProject().RemoveObject(8, duplicateId);
					}
				}
			}
		}
	}

	/// <summary>
	/// Checks whether a short conduit meets a tagged junction that has exactly two links in series
	/// with another tagged conduit. The downstream end (Node2) is tried first; if it is such a
	/// junction, the other link must leave it, and target is the short conduit's upstream node.
	/// Otherwise the upstream end is tried the same way with directions swapped. On success the two
	/// shape uids and link IDs are returned in flow order; both lists are cleared at the start, so
	/// a false result leaves them empty.
	/// </summary>
	private bool TryGetDividerPair(TLink link, long shapeUid, List<long> shapeIds, List<string> linkIds, out long dividerUid, out TNode divider, out string targetId)
	{
		dividerUid = -1L;
		divider = null;
		targetId = null;
		linkIds.Clear();
		shapeIds.Clear();
		TNode node = formMain.GetProject().FindNodeById(link.Node2);
		// A Node2 junction that matches type and link count but fails a later test returns false
		// at once; the Node1 end is not tried then.
		if (node.ObjType == 4 && node.Links.Count == 2)
		{
			TGIS_Shape nodeShape = node.GetShape();
			if (AppHelpers.GetShapeFieldString(nodeShape, "TAG") != ToolTag)
			{
				return false;
			}
			dividerUid = nodeShape.Uid;
			divider = node;
			targetId = link.Node1;
			TLink other;
			if (node.Links[0] == link && node.Links[1].Node1 == node.ID)
			{
				other = node.Links[1];
			}
			else
			{
				if (node.Links[1] != link || !(node.Links[0].Node1 == node.ID))
				{
					return false;
				}
				other = node.Links[0];
			}
			if (other == null)
			{
				return false;
			}
			if (other.ObjType != 8)
			{
				return false;
			}
			nodeShape = formMain.gclass27_0.method_64(other.ID);
			if (AppHelpers.GetShapeFieldString(nodeShape, "TAG") != ToolTag)
			{
				return false;
			}
			shapeIds.Add(shapeUid);
			shapeIds.Add(nodeShape.Uid);
			linkIds.Add(link.ID);
			linkIds.Add(other.ID);
			return true;
		}
		node = formMain.GetProject().FindNodeById(link.Node1);
		if (node.ObjType == 4 && node.Links.Count == 2)
		{
			TGIS_Shape nodeShape = node.GetShape();
			if (AppHelpers.GetShapeFieldString(nodeShape, "TAG") != ToolTag)
			{
				return false;
			}
			dividerUid = nodeShape.Uid;
			divider = node;
			targetId = link.Node2;
			TLink other;
			if (node.Links[0] == link && node.Links[1].Node2 == node.ID)
			{
				other = node.Links[1];
			}
			else if (node.Links[1] != link || !(node.Links[0].Node2 == node.ID))
			{
				return false;
			}
			else
			{
				other = node.Links[0];
			}
			if (other == null)
			{
				return false;
			}
			if (other.ObjType != 8)
			{
				return false;
			}
			nodeShape = formMain.gclass27_0.method_64(other.ID);
			if (AppHelpers.GetShapeFieldString(nodeShape, "TAG") != ToolTag)
			{
				return false;
			}
			shapeIds.Add(nodeShape.Uid);
			shapeIds.Add(shapeUid);
			linkIds.Add(other.ID);
			linkIds.Add(link.ID);
			return true;
		}
		return false;
	}

    /// <summary>
    /// Computes Width and Length for every subcatchment, rounded to the precision of those fields
    /// or 3 digits when a field is missing, then updates expression fields. Polygons left with
    /// several parts get their small parts removed with the same limits CreateSubcatchments uses.
    /// The per-shape log is built but cleared unused.
    /// </summary>
    private void ComputeSubcatchmentDimensions(FloatGrid watersheds, FloatGrid flowDirection, FloatGrid accumulation)
    {
        TGIS_LayerVector subcatchmentLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
        StringBuilder log = new StringBuilder();
        TGIS_LayerPixel slopeSource = demLayer;
        TField field = TField.FindField(subcatchmentLayer, "Length");
        int lengthDigits;
        if (field != null)
        {
            lengthDigits = field.FracDigits;
        }
        else
        {
            lengthDigits = 3;
        }
        field = TField.FindField(subcatchmentLayer, "Width");
        int widthDigits;
        if (field != null)
        {
            widthDigits = field.FracDigits;
        }
        else
        {
            widthDigits = 3;
        }
        List<TField> cachedFields = LayerFieldConfig.GetCachedFields(subcatchmentLayer);
        List<long> ids = AppHelpers.GetAllShapeIds(subcatchmentLayer);
        // The bar is sized to the shape count and then moved about every one percent of shapes.
        int step = ids.Count;
        int counter = 0;
        bool hasMultipart = false;
        formMain.SetProgressBar(Localizer2.GetLocalizedString("8841"), step);
        step /= 100;
        for (int i = 0; i < ids.Count; i++)
        {
            long uid = ids[i];
            TGIS_Shape shape = subcatchmentLayer.GetShape(uid);
            shape = shape.MakeEditable();
            ComputeShapeDimensions(shape, lengthDigits, widthDigits, watersheds, flowDirection, accumulation, log, slopeSource);
            ShapeExtensions.ApplyExpressionFields(shape, cachedFields);
            if (shape.GetNumParts() > 1)
            {
                hasMultipart = true;
            }
            counter++;
            if (counter > step)
            {
                counter = 0;
                formMain.Step(i);
            }
        }
        formMain.CloseBar();
        if (hasMultipart)
        {
            RemoveSmallParts(subcatchmentLayer, false, watersheds.CellWidth() * watersheds.CellHeight() * 2.0, watersheds.CellWidth() / 2.0);
        }
        if (log.Length > 0)
        {
            log.Length = 0;
        }
    }

    /// <summary>
    /// Finds or builds a channel through one subcatchment, extends it so both ends reach or cross
    /// the boundary, and from it derives Width and Length fields. It also adds the channel to the
    /// channels layer. Any exception is written to the console and the shape keeps its old values.
    /// </summary>
    private void ComputeShapeDimensions(TGIS_Shape shape, int lengthDigits, int widthDigits, FloatGrid watersheds, FloatGrid flowDirection, FloatGrid accumulation, StringBuilder log, TGIS_LayerPixel slopeSource)
    {
        bool newChannel = false;
        bool outletInside = false;
        double maxRatio = 4.0;
        try
        {
            if (shape == null)
            {
                return;
            }
            TGIS_Shape extension = null;
            TGIS_ShapePolygon polygon = (TGIS_ShapePolygon)shape;
            string name = ShapeExtensions.GetName(shape);
            string conduitId;
            // Looks up the conduit under a renamed ID first, so subcatchments whose conduit was
            // renamed or replaced by a duplicate in BuildWatersheds still find it.
            if (channelRenames.ContainsKey(name))
            {
                channelRenames.TryGetValue(name, out conduitId);
            }
            else
            {
                conduitId = name;
            }
            TGIS_Shape channel = formMain.gclass27_0.method_64(conduitId);
            // A zero-length conduit is treated as missing.
            if (channel != null && channel.Length() == 0.0)
            {
                channel = null;
            }
            if (channel == null)
            {
                // No usable conduit: a straight line from the cell with the highest accumulation
                // in this watershed to the outlet node is traced upstream through the polygon, and
                // the channel is marked as new.
                channel = BuildOutletChannel(shape, watersheds, accumulation);
                if (channel == null)
                {
                    return;
                }
                channel = TraceChannelUpstream(polygon, channel, watersheds, flowDirection, accumulation);
                newChannel = true;
            }
            else
            {
                channel = channel.MakeEditable();
                int numPoints = channel.GetNumPoints();
                TGIS_Point endPoint = channel.GetPoint(0, numPoints - 1);
                if (TGIS_Utils.GisIsPointInsidePolygon(endPoint, polygon))
                {
                    outletInside = true;
                }
                TGIS_Point startPoint = channel.GetPoint(0, 0);
                if (TGIS_Utils.GisIsPointInsidePolygon(startPoint, polygon))
                {
                    // The upstream end lies inside the polygon. With no inflow at its inlet the
                    // channel is traced further upstream. Otherwise it is joined to an incoming
                    // tagged conduit that starts outside the polygon, and the downstream end is
                    // extended when it is also inside.
                    TNode inlet = formMain.GetProject().FindNodeById(AppHelpers.GetShapeFieldString(channel, "InletNode"));
                    if (inlet == null)
                    {
                        return;
                    }
                    if (inlet.HasNoInflows())
                    {
                        channel = TraceChannelUpstream(polygon, channel, watersheds, flowDirection, accumulation);
                        newChannel = true;
                    }
                    else
                    {
                        TGIS_Shape joined = null;
                        for (int j = 0; j < inlet.Links.Count; j++)
                        {
                            if (inlet.Links[j].Node2 == inlet.ID && inlet.Links[j].Data[4] == ToolTag)
                            {
                                extension = formMain.gclass27_0.method_64(inlet.Links[j].ID);
                                if (extension != null)
                                {
                                    startPoint = extension.GetPoint(0, 0);
                                    if (!TGIS_Utils.GisIsPointInsidePolygon(startPoint, polygon))
                                    {
                                        extension = GetTopology().Combine(extension, channel, TGIS_TopologyCombineType.Union);
                                        if (extension != null)
                                        {
                                            joined = extension;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (joined != null)
                        {
                            if (outletInside)
                            {
                                ExtendToBoundary(joined, polygon, flowDirection.CellWidth());
                            }
                            channel = joined;
                        }
                    }
                }
                else if (outletInside)
                {
                    extension = new TGIS_ShapeArc();
                    extension.CopyGeometry(channel);
                    ExtendToBoundary(extension, polygon, flowDirection.CellWidth());
                    channel = extension;
                }
                else if (channel.Intersection(shape) == null && TryFindMaxAccumulationPoint(polygon, watersheds, accumulation, out endPoint))
                {
                    extension = new TGIS_ShapeArc();
                    extension.Reset();
                    extension.Lock(TGIS_Lock.Extent);
                    extension.AddPart();
                    extension.AddPoint(endPoint);
                    extension.AddPoint(startPoint);
                    extension.Unlock();
                    channel = TraceChannelUpstream(polygon, extension, watersheds, flowDirection, accumulation);
                }
            }
            TGIS_LayerVector channelLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ChannelsLayerName);
            if (channelLayer == null)
            {
                channelLayer = CreateChannelsLayer();
            }
            else if (channelLayer.FindFieldInternal("Slope") < 0)
            {
                channelLayer.AddField("Slope", TGIS_FieldType.Float, 20, 5);
            }
            // extension keeps a copy of the channel before TrySplitArea replaces channel with its
            // clipped part; the copy is not used afterwards.
            extension = new TGIS_ShapeArc();
            extension.CopyGeometry(channel);
            double width = 0.0;
            double shapeFactor = 0.0;
            double splitArea = 0.0;
            double area = 0.0;
            double flowLength = 0.0;
            // Width is derived only when the channel crosses the whole polygon; otherwise the
            // fields keep their values and the channel is stored with zero measures.
            if (TrySplitArea(polygon, ref channel, out splitArea, out double channelLength))
            {
                area = shape.Area();
                // ratio is area over channel length squared, capped at maxRatio 4.
                double ratio = area / (channelLength * channelLength);
                if (ratio > maxRatio)
                {
                    ratio = maxRatio;
                }
                double skew = splitArea / area;
                // With maxRatio 4 this works out to (1.5 − skew) × (16·ratio − 2·ratio²) / 7.
                // Example: area 40,000 and channel 200 give ratio 1; skew 0.6 gives 0.9 × 14 / 7 =
                // 1.8, so width is 360 and flow length 40,000 / 360 ≈ 111.1. At the cap, ratio 4
                // gives (1.5 − skew) × 32 / 7.
                shapeFactor = (1.5 - skew) * (2.0 * ratio * ratio / (1.0 - 2.0 * maxRatio) - 4.0 * maxRatio * ratio / (1.0 - 2.0 * maxRatio));
                width = shapeFactor * channelLength;
                flowLength = area / width;
                // Results are converted to feet for US projects on metre maps and to metres for
                // metric projects on foot maps; other pairs need no change.
                if (formMain.GetProject() != null && formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usUS)
                {
                    if (mapUnits == FieldCatalog.MapUnitKind.Meters)
                    {
                        width *= 3.28084;
                        flowLength *= 3.28084;
                    }
                }
                else if (mapUnits == FieldCatalog.MapUnitKind.Feet)
                {
                    width /= 3.28084;
                    flowLength /= 3.28084;
                }
                shape.SetField("Width", Math.Round(width, widthDigits));
                shape.SetField("Length", Math.Round(flowLength, lengthDigits));
                log.AppendLine(string.Format("{0} \t{1} \t{2:F3} \t{3:F3} \t{4:F3} \t{5:F3} \t{6:F3} \t{7:F3}", name, area, channelLength, skew, ratio, shapeFactor, width, flowLength));
            }
            if (channel != null)
            {
                // Stored even when the split failed, so a channel exists for every subcatchment
                // that got one.
                AddChannelShape(channelLayer, channel, name, newChannel, area, channelLength, splitArea, shapeFactor, width, flowLength, slopeSource);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Adds the channel to the channels layer with the measures used for the width calculation.
    /// Parts are joined first, newly built channels are tagged "D-end", and Slope is filled only
    /// when a slope can be read from the DEM along the shape. Null or zero-length channels are
    /// skipped.
    /// </summary>
    private void AddChannelShape(TGIS_LayerVector channelLayer, TGIS_Shape channel, string name, bool isNew, double area, double channelLength, double splitArea, double shapeFactor, double width, double flowLength, TGIS_LayerPixel slopeSource)
    {
        if (channel == null || channel.Length() == 0.0)
        {
            return;
        }
        ShapeExtensions.JoinParts(channel);
        TGIS_Shape shape = channelLayer.AddShape(channel);
        shape = shape.MakeEditable();
        shape.SetField("Name", name);
        if (isNew)
        {
            shape.SetField("TAG", "D-end");
        }
        shape.SetField("A", area);
        shape.SetField("L", channelLength);
        shape.SetField("Am", splitArea);
        shape.SetField("Y", shapeFactor);
        shape.SetField("Width", width);
        shape.SetField("Length", flowLength);
        if (slopeSource != null && VectorLayerExtensions.TryGetShapeSlopePercent(slopeSource, shape, out double slope))
        {
            shape.SetField("Slope", slope);
        }
    }

    /// <summary>
    /// Creates the in-memory channels layer in the DEM's coordinate system, with arc shapes, the
    /// channel colour and the fields AddChannelShape writes. SaveChannelsLayer later writes it to
    /// disk.
    /// </summary>
    private TGIS_LayerVector CreateChannelsLayer()
    {
        string layerName = ChannelsLayerName;
        formMain.tgis_ViewerWnd_0.Add(new TGIS_LayerVector
        {
            Name = layerName,
            CS = demLayer.CS
        });
        TGIS_LayerVector channelLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);       
        channelLayer.DefaultShapeType = TGIS_ShapeType.Arc;
        channelLayer.Params.Line.Color = ChannelColor();
        channelLayer.AddField("Name", TGIS_FieldType.String, 12, 0);
        channelLayer.AddField("TAG", TGIS_FieldType.String, 8, 0);
        channelLayer.AddField("L", TGIS_FieldType.Float, 20, 5);
        channelLayer.AddField("A", TGIS_FieldType.Float, 20, 5);
        channelLayer.AddField("Am", TGIS_FieldType.Float, 20, 5);
        channelLayer.AddField("Y", TGIS_FieldType.Float, 20, 5);
        channelLayer.AddField("Width", TGIS_FieldType.Float, 20, 5);
        channelLayer.AddField("Length", TGIS_FieldType.Float, 20, 5);
        channelLayer.AddField("Slope", TGIS_FieldType.Float, 20, 5);
        return channelLayer;
    }

    /// <summary>
    /// Deletes every shape in the channels layer so a new run starts empty; a missing layer is left
    /// alone.
    /// </summary>
    private void ClearChannels()
    {
        TGIS_LayerVector channelLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ChannelsLayerName);
        if (channelLayer == null)
        {
            return;
        }
        List<long> ids = AppHelpers.GetAllShapeIds(channelLayer);
        for (int i = 0; i < ids.Count; i++)
        {
            channelLayer.Delete(ids[i]);
        }
    }

    /// <summary>
    /// Builds a two-point line from the centre of the cell with the highest accumulation in this
    /// subcatchment's watershed to its outlet node. The subcatchment Name is parsed as the grid
    /// label, so a non-numeric name throws to the caller. Returns null when the outlet shape is
    /// missing or no cell has positive accumulation. Each call scans the whole grid.
    /// </summary>
    private TGIS_Shape BuildOutletChannel(TGIS_Shape shape, FloatGrid watersheds, FloatGrid accumulation)
    {
        Point best = default(Point);
        string outletId = AppHelpers.GetShapeFieldString(shape, "Outlet");
        TGIS_Shape outletShape = formMain.gclass27_0.method_61(outletId);
        if (outletShape == null)
        {
            return null;
        }
        TGIS_Point point = outletShape.GetPoint(0, 0);
        int label = Convert.ToInt32(shape.GetField("Name"));
        int columns = watersheds.Columns();
        int rows = watersheds.Rows();
        double maxValue = 0.0;
        TGIS_Shape result = null;
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                if (watersheds.GetValue(j, i) != label)
                {
                    continue;
                }
                if (accumulation.IsNoData(j, i))
                {
                    continue;
                }
                float value = accumulation.GetValue(j, i);
                if (value > maxValue)
                {
                    maxValue = value;
                    best.X = j;
                    best.Y = i;
                }
            }
        }
        if (maxValue > 0.0)
        {
            TGIS_Point start = accumulation.CellToPoint(best.X, best.Y);
            result = new TGIS_ShapeArc();
            result.Reset();
            result.Lock(TGIS_Lock.Extent);
            result.AddPart();
            result.AddPoint(start);
            result.AddPoint(point);
            result.Unlock();
        }
        return result;
    }

    /// <summary>
    /// While the last vertex lies inside the polygon, extends the first part by distance along the
    /// direction of its last segment. For example, previous (0,0), last (3,4) and distance 2 give
    /// segment length 5 and a new point at 1.4 × (3,4) = (4.2,5.6). A zero-length last segment is
    /// removed and the test repeated. The shape is rewritten only when a point was added.
    /// </summary>
    private void ExtendToBoundary(TGIS_Shape shape, TGIS_ShapePolygon polygon, double distance)
    {
        List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
        if (parts.Length != 0 && parts[0].Count > 1)
        {
            bool extended = false;
            while (parts[0].Count >= 2)
            {
                TGIS_Point previous = parts[0][parts[0].Count - 2];
                TGIS_Point last = parts[0][parts[0].Count - 1];
                if (!TGIS_Utils.GisIsPointInsidePolygon(last, polygon))
                {
                    break;
                }
                double segmentLength = TGIS_Utils.GisPoint2Point(last, previous);
                if (segmentLength > 0.0)
                {
                    TGIS_Point item = new TGIS_Point((1.0 + distance / segmentLength) * (last.X - previous.X) + previous.X, (1.0 + distance / segmentLength) * (last.Y - previous.Y) + previous.Y);
                    parts[0].Add(item);
                    extended = true;
                    continue;
                }
                if (segmentLength == 0.0)
                {
                    parts[0].RemoveAt(parts[0].Count - 1);
                    continue;
                }
                break;
            }
            if (extended)
            {
                AppHelpers.SetShapeParts(shape, parts);
            }
        }
    }

    /// <summary>
    /// Finds the cell with the highest accumulation among the cells carrying this polygon's label
    /// whose centres fall inside the polygon. Returns false, with the centre of cell (0,0) as
    /// point, when no such cell has accumulation above 0.
    /// </summary>
    private bool TryFindMaxAccumulationPoint(TGIS_ShapePolygon polygon, FloatGrid watersheds, FloatGrid accumulation, out TGIS_Point point)
    {
        Point best = default(Point);
        float maxValue = 0f;
        int label = Convert.ToInt32(((TGIS_Shape)polygon).GetField("Name"));
        int columns = watersheds.Columns();
        int rows = watersheds.Rows();
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                if (watersheds.GetValue(j, i) != label)
                {
                    continue;
                }
                float value = accumulation.GetValue(j, i);
                if (!(value > maxValue))
                {
                    continue;
                }
                point = accumulation.CellToPoint(j, i);
                if (TGIS_Utils.GisIsPointInsidePolygon(point, polygon))
                {
                    maxValue = value;
                    best.X = j;
                    best.Y = i;
                }
            }
        }
        point = accumulation.CellToPoint(best.X, best.Y);
        return maxValue > 0f;
    }

    /// <summary>
    /// Extends a channel upstream through a subcatchment. From the channel's first point it moves
    /// downstream to the first cell with accumulation data, then climbs by the inflowing neighbour
    /// with the highest accumulation while staying in the same label. It then stretches the top end
    /// out past the polygon boundary and prepends the result to the original channel. The channel
    /// comes back unchanged when it misses the polygon, the descent meets an invalid direction, or
    /// it lands in another watershed.
    /// </summary>
    private TGIS_Shape TraceChannelUpstream(TGIS_ShapePolygon polygon, TGIS_Shape channel, FloatGrid watersheds, FloatGrid flowDirection, FloatGrid accumulation)
    {
        int label = Convert.ToInt32(((TGIS_Shape)polygon).GetField("Name"));
        TGIS_Shape clipped = channel.Intersection(polygon);
        if (clipped == null)
        {
            return channel;
        }
        TGIS_Point point = channel.GetPoint(0, 0);
        Point cell = flowDirection.CoordinateToPixel(point.X, point.Y);
        // Moves downstream along flow directions until a cell has accumulation data, using the raw
        // direction codes.
        while (accumulation.IsNoData(cell.X, cell.Y))
        {
            int direction = (int)flowDirection.GetValue(cell.X, cell.Y);
            if (direction < 0 || direction >= RasterStrip.DeltaX.Length)
            {
                return channel;
            }
            cell.X += RasterStrip.DeltaX[direction];
            cell.Y += RasterStrip.DeltaY[direction];
        }
        if (watersheds.GetValue(cell.X, cell.Y) != label)
        {
            return channel;
        }
        List<TGIS_Point> points = new List<TGIS_Point>();
        points.Add(flowDirection.CellToPoint(cell.X, cell.Y));
        Point next = default(Point);
        bool reachedTop = false;
        // Each step moves to a cell with the same label, so the loop ends only through the break
        // when no inflowing neighbour is left, and reachedTop is then set.
        while (watersheds.GetValue(cell.X, cell.Y) == label)
        {
            bool found = false;
            float best = 0f;
            for (int i = 1; i < RasterStrip.DeltaY.Length; i++)
            {
                int x = cell.X + RasterStrip.DeltaX[i];
                int y = cell.Y + RasterStrip.DeltaY[i];
                if (watersheds.GetValue(x, y) == label && flowDirection.IsFlowingInto(cell.X, cell.Y, x, y) && !accumulation.IsNoData(x, y))
                {
                    float value = accumulation.GetValue(x, y);
                    if (value > best)
                    {
                        best = value;
                        found = true;
                        next.X = x;
                        next.Y = y;
                    }
                }
            }
            if (!found)
            {
                reachedTop = true;
                break;
            }
            points.Insert(0, flowDirection.CellToPoint(next.X, next.Y));
            cell.X = next.X;
            cell.Y = next.Y;
        }
        if (reachedTop)
        {
            bool appended = false;
            // With a single traced point, the channel's second vertex is borrowed so there is a
            // segment to extend. The new first point mirrors the second through the first: first
            // (10,10) and second (12,10) give (8,10).
            if (points.Count == 1)
            {
                points.Add(channel.GetPoint(0, 1));
                appended = true;
            }
            TGIS_Point first = points[0];
            TGIS_Point second = points[1];
            point = new TGIS_Point(2.0 * first.X - second.X, 2.0 * first.Y - second.Y);
            points.Insert(0, point);
            if (appended)
            {
                cell = flowDirection.CoordinateToPixel(point.X, point.Y);
            }
        }
        if (points.Count > 1)
        {
            // The current cell's centre is prepended unless it equals one of the first two points,
            // which avoids a zero-length segment.
            if (flowDirection.IsInBounds(cell.X, cell.Y))
            {
                point = flowDirection.CellToPoint(cell.X, cell.Y);
                if (point.X != points[0].X || point.Y != points[0].Y)
                {
                    bool insert = true;
                    if (points.Count > 1 && point.X == points[1].X && point.Y == points[1].Y)
                    {
                        insert = false;
                    }
                    if (insert)
                    {
                        points.Insert(0, point);
                    }
                }
            }
            TGIS_ShapeArc boundary = ((TGIS_Shape)polygon).AsArc();
            TGIS_Point inner;
            TGIS_Point outer;
            double distance;
            // Drops leading points while both of the first two lie within one cell width of the
            // boundary, keeping at least two points.
            while (points.Count > 2)
            {
                inner = points[1];
                outer = points[0];
                distance = boundary.Distance(outer, 0.0);
                if (distance > flowDirection.CellWidth())
                {
                    break;
                }
                distance = boundary.Distance(inner, 0.0);
                if (distance > flowDirection.CellWidth())
                {
                    break;
                }
                points.RemoveAt(0);
            }
            inner = points[0];
            int count = points.Count;
            // A first point still inside the polygon is pushed out: its nearest boundary point is
            // prepended, then a point half a cell beyond the boundary along the same direction.
            if (TGIS_Utils.GisIsPointInsidePolygon(inner, polygon))
            {
                int invert = 2;
                int end = 0;
                distance = boundary.Distance(inner, 0.0);
                double along = boundary.GetDistanceOnLine(inner, ref invert, ref end, ref distance);
                outer = boundary.GetPointOnLine(along, 0.0);
                points.Insert(0, outer);
                distance = TGIS_Utils.GisPoint2Point(outer, inner);
                if (distance > 0.0)
                {
                    double extended = flowDirection.CellWidth() / 2.0 + distance;
                    point = new TGIS_Point(extended / distance * (outer.X - inner.X) + inner.X, extended / distance * (outer.Y - inner.Y) + inner.Y);
                    points.Insert(0, point);
                }
            }
            // If points were added and the first is still inside, the top segment is extended
            // outward one cell at a time until the first point is outside; zero-length segments
            // are removed as they appear.
            if (count < points.Count && TGIS_Utils.GisIsPointInsidePolygon(points[0], polygon))
            {
                while (true)
                {
                    inner = points[1];
                    outer = points[0];
                    if (!TGIS_Utils.GisIsPointInsidePolygon(outer, polygon))
                    {
                        break;
                    }
                    distance = TGIS_Utils.GisPoint2Point(outer, inner);
                    if (distance > 0.0)
                    {
                        double extended = flowDirection.CellWidth() + distance;
                        point = new TGIS_Point(extended / distance * (outer.X - inner.X) + inner.X, extended / distance * (outer.Y - inner.Y) + inner.Y);
                        points.Insert(0, point);
                    }
                    else
                    {
                        if (distance != 0.0)
                        {
                            break;
                        }
                        points.RemoveAt(0);
                    }
                }
            }
            count = channel.GetNumPoints();
            for (int k = 0; k < count; k++)
            {
                points.Add(channel.GetPoint(0, k));
            }
            // clipped is reused only as a container: its geometry is replaced by the traced points
            // followed by all original channel points.
            clipped.Reset();
            clipped.Lock(TGIS_Lock.Extent);
            clipped.AddPart();
            for (int k = 0; k < points.Count; k++)
            {
                clipped.AddPoint(points[k]);
            }
            clipped.Unlock();
            point = points[points.Count - 1];
            if (TGIS_Utils.GisIsPointInsidePolygon(point, polygon))
            {
                ExtendToBoundary(clipped, polygon, flowDirection.CellWidth());
            }
            channel = clipped;
        }
        return channel;
    }

    /// <summary>
    /// Splits the polygon with a channel whose two ends both lie outside it. Returns the area of
    /// the largest piece and the length of the channel clipped to the polygon, and replaces channel
    /// with that clipped part. Fails when an end is inside, the split does not give at least two
    /// pieces, or the clipped channel is empty.
    /// </summary>
    private bool TrySplitArea(TGIS_ShapePolygon polygon, ref TGIS_Shape channel, out double largestArea, out double channelLength)
    {
        channelLength = 0.0;
        largestArea = 0.0;
        int numPoints = channel.GetNumPoints();
        if (TGIS_Utils.GisIsPointInsidePolygon(channel.GetPoint(0, numPoints - 1), polygon))
        {
            return false;
        }
        if (TGIS_Utils.GisIsPointInsidePolygon(channel.GetPoint(0, 0), polygon))
        {
            return false;
        }
        ArrayList parts = (ArrayList)GetTopology().SplitByArc(polygon, channel.AsArc(), true);
        if (parts == null)
        {
            return false;
        }
        if (parts.Count == 1)
        {
            return false;
        }
        for (int i = 0; i < parts.Count; i++)
        {
            double area = ((TGIS_Shape)parts[i]).Area();
            if (area > largestArea)
            {
                largestArea = area;
            }
        }
        channel = GetTopology().Intersection(polygon, channel);
        if (channel == null)
        {
            return false;
        }
        channelLength = channel.Length();
        return largestArea > 0.0 && channelLength > 0.0;
    }

    /// <summary>
    /// Writes the grid to folder + layerName + ".flt", overwriting any earlier file, and returns
    /// the matching pixel layer. If the viewer already shows a grid layer from that path it is
    /// reloaded with RevertAll; any other layer of that name is deleted and a new one created with
    /// the DEM's coordinate system. New layers are added inactive. A null grid returns null with
    /// nothing written.
    /// </summary>
    internal TGIS_LayerPixel GetOrCreatePixelLayer(FloatGrid grid, string layerName, string folder)
    {
        if (grid == null)
        {
            return null;
        }
        string gridPath = folder + layerName + ".flt";
        grid.SaveAsFloatBinary(gridPath, layerName);
        formMain = AppContext.MainForm;
        TGIS_Layer existingLayer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, layerName);
        if (existingLayer != null)
        {
            if (TransectManager2.IsGridLayer(existingLayer) && AppHelpers.EqualsIgnoreCaseTrimmed(existingLayer.Path, gridPath))
            {
                existingLayer.RevertAll();
                return (TGIS_LayerPixel)existingLayer;
            }
            formMain.DeleteLayerByName(existingLayer.Name);
        }
        existingLayer = TGIS_Utils.GisCreateLayer(layerName, gridPath);
        if (demLayer != null)
        {
            existingLayer.CS = demLayer.CS;
            VectorLayerExtensions.ApplyProjectionFile(existingLayer);
        }
        formMain.AddLayerMarshalled(formMain.tgis_ViewerWnd_0, existingLayer, false);
        existingLayer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, existingLayer.Name);
        existingLayer.Active = false;
        return (TGIS_LayerPixel)existingLayer;
    }

    /// <summary>
    /// Removes tagged junctions that have a single link leaving them and no subcatchment draining
    /// to them, together with that link when it is also tagged. Node IDs are collected and removed
    /// from Lists[4] after the loop, because removing entries while enumerating the same dictionary
    /// would throw. Replaces the list Delineate created.
    /// </summary>
    private void RemoveDanglingNodes()
    {
        removedNodes = new List<string>();
        foreach (TNode node in formMain.GetProject().Lists[4].Values)
        {
            if (node.Data[4] == ToolTag && node.Links.Count == 1 && node.Links[0].Node1 == node.ID && node.OutletSubcatchments.Count == 0)
            {
                TLink link = node.Links[0];
                TGIS_Shape shape = formMain.gclass27_0.method_64(link.ID);
                if (link.Data[4] == ToolTag && shape != null)
                {
                    shape.Layer.Delete(shape.Uid);
                    formMain.shapeNameIndexes[5].Unregister(link.ID);
                    formMain.GetProject().Lists[8].Remove(link.ID);
                    shape = node.GetShape();
                    shape.Layer.Delete(shape.Uid);
                    formMain.shapeNameIndexes[1].Unregister(node.ID);
                    removedNodes.Add(node.ID);
                }
            }
        }
        for (int i = 0; i < removedNodes.Count; i++)
        {
            formMain.GetProject().Lists[4].Remove(removedNodes[i]);
        }
    }

    /// <summary>
    /// Removes every conduit whose two ends are the same node. IDs are collected first so Lists[8]
    /// is not changed while it is enumerated.
    /// </summary>
    private void RemoveLoopLinks()
    {
        List<string> loopLinks = new List<string>();
        foreach (TLink value in formMain.GetProject().Lists[8].Values)
        {
            if (value.Node1 == value.Node2)
            {
                loopLinks.Add(value.ID);
            }
        }
        for (int i = 0; i < loopLinks.Count; i++)
        {
            TGIS_Shape shape = formMain.gclass27_0.method_64(loopLinks[i]);
            shape.Layer.Delete(shape.Uid);
            formMain.shapeNameIndexes[5].Unregister(loopLinks[i]);
            formMain.GetProject().Lists[8].Remove(loopLinks[i]);
        }
    }

    /// <summary>
    /// Returns the subcatchment layer, creating it with a Name field when missing. When keepEdits
    /// is set and the layer has shapes, which by now are only the user's because RebuildNetwork
    /// removed the tagged ones, all of them are moved into an edits layer. That layer is saved as a
    /// shapefile beside the DEM, reloaded and drawn with a red outline. RestoreEditedSubcatchments
    /// and TransferAttributes find it again by the same name formula.
    /// </summary>
    private TGIS_LayerVector PrepareSubcatchmentLayer(string folder, bool keepEdits, out bool layerExisted, out TGIS_LayerVector editsLayer)
    {
        editsLayer = null;
        TGIS_LayerVector subcatchmentLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
        if (subcatchmentLayer == null)
        {
            layerExisted = false;
            subcatchmentLayer = new TGIS_LayerVector
            {
                Name = AppConstants.ObjectTypeNames[0]
            };
            subcatchmentLayer.AddField("Name", TGIS_FieldType.String, 18, 0);
            formMain.RemoveLayerIfPresent(subcatchmentLayer.Name);
            formMain.tgis_ViewerWnd_0.Add(subcatchmentLayer);
            subcatchmentLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(subcatchmentLayer.Name);
            subcatchmentLayer.DefaultShapeType = TGIS_ShapeType.Polygon;
        }
        else
        {
            layerExisted = true;
            if (keepEdits)
            {
                TGIS_Shape shape;
                List<long> ids = AppHelpers.GetAllShapeIds(subcatchmentLayer);
                if (ids.Count > 0)
                {
                    editsLayer = new TGIS_LayerVector();
                    editsLayer.Name = Localizer2.GetLocalizedString("7646") + AppConstants.WordSpacing() + subcatchmentLayer.Caption;
                    formMain.RemoveLayerIfPresent(editsLayer.Name);
                    formMain.tgis_ViewerWnd_0.Add(editsLayer);
                    editsLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(editsLayer.Name);
                    editsLayer.DefaultShapeType = TGIS_ShapeType.Polygon;
                    editsLayer.ImportStructure(subcatchmentLayer);
                    for (int i = 0; i < ids.Count; i++)
                    {
                        shape = subcatchmentLayer.GetShape(ids[i]);
                        shape = shape.MakeEditable();
                        editsLayer.AddShape(shape).CopyFields(shape);
                        subcatchmentLayer.Delete(ids[i]);
                    }
                    // The moved shapes leave the name index and Lists[3], so the new subcatchments
                    // cannot clash with their names.
                    formMain.shapeNameIndexes[0].method_6(false);
                    formMain.GetProject().Lists[3].Clear();
                    ids.Clear();
                    string shapefilePath = folder + editsLayer.Name + ".shp";
                    TGIS_LayerVector savedLayer = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(editsLayer.Name, shapefilePath);
                    savedLayer.Path = shapefilePath;
                    savedLayer.ImportLayer(editsLayer, TGIS_Utils.GisWholeWorld(), TGIS_ShapeType.Polygon, string.Empty, false);
                    savedLayer.Dispose();
                    formMain.DeleteLayerByName(editsLayer.Name);
                    TGIS_Layer reloadedLayer = TGIS_Utils.GisCreateLayer(editsLayer.Name, shapefilePath);
                    reloadedLayer.CS = demLayer.CS;
                    formMain.AddLayerWithRefresh(reloadedLayer, false);
                    editsLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(reloadedLayer.Name);
                    editsLayer.ParamsList.Clear();
                    editsLayer.Params.Area.Pattern = TGIS_BrushStyle.Solid;
                    editsLayer.Params.Area.OutlineWidth = 20;
                    editsLayer.Params.Area.OutlineColor = TGIS_Color.Red;
                    ProjectFile.SaveLayerProperties(editsLayer, false);
                }
            }
        }
        return subcatchmentLayer;
    }

    /// <summary>
    /// Turns the watershed grid into subcatchment polygons named by their region level, repairs and
    /// rounds their geometry, and removes parts smaller than two cells. On an existing layer it
    /// also creates project objects, tags them, sets Outlet from the matching conduit or an
    /// override, sets slope as the label's mean grid slope in percent, and registers names. Finally
    /// it carries attributes over from the moved edits by area weighting.
    /// </summary>
    private void CreateSubcatchments(FloatGrid watersheds, FloatGrid slope, string folder, bool keepEdits, StringBuilder log)
    {
        TGIS_LayerVector subcatchmentLayer = PrepareSubcatchmentLayer(folder, keepEdits, out bool layerExisted, out TGIS_LayerVector editsLayer);
        double halfCell = watersheds.CellWidth() / 2.0;
        List<RegionShape> regionShapes = watersheds.BuildRegions(Localizer2.GetLocalizedString("8842"));
        int maxLevel = 0;
        List<long> ids = new List<long>();
        bool repaired = false;
        TGIS_Shape shape;
        for (int i = 0; i < regionShapes.Count; i++)
        {
            if (regionShapes[i].GetLevel() > maxLevel)
            {
                maxLevel = regionShapes[i].GetLevel();
            }
            shape = AppHelpers.SharedTopology().FixShape(regionShapes[i].GetShape(), true);
            shape = subcatchmentLayer.AddShape(shape);
            if (shape != null)
            {
                shape = shape.MakeEditable();
                shape.SetField("Name", regionShapes[i].GetLevel().ToString());
                ids.Add(shape.Uid);
                AppHelpers.SharedTopology().FixShapeEx(shape, false, true, ref repaired);
                RoundShapeCoordinates(shape);
            }
        }
        RemoveSmallParts(subcatchmentLayer, false, watersheds.CellWidth() * watersheds.CellHeight() * 2.0, halfCell);
        // A layer created just now gets polygons only: no project objects, outlets or slopes are
        // set for it.
        if (!layerExisted)
        {
            return;
        }
        formMain.SetProgressBar(Localizer2.GetLocalizedString("2642"), ids.Count);
        int step = ids.Count / 100;
        int counter = 0;
        float[] slopeSums = null;
        int[] slopeCounts = null;
        if (slope != null)
        {
            // Sized one past the highest level so a level can be used as an index directly.
            maxLevel++;
            slopeSums = new float[maxLevel];
            slopeCounts = new int[maxLevel];
            for (int i = 0; i < watersheds.Rows(); i++)
            {
                for (int j = 0; j < watersheds.Columns(); j++)
                {
                    if (!slope.IsNoData(j, i))
                    {
                        int label = (int)watersheds.GetValue(j, i);
                        if (label >= 0 && label < slopeSums.Length)
                        {
                            slopeSums[label] += slope.GetValue(j, i);
                            slopeCounts[label]++;
                        }
                    }
                }
            }
        }
        if (formMain.IsSwmmEngine() && formMain.GetProject() != null)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                shape = subcatchmentLayer.GetShape(ids[i]);
                shape = shape.MakeEditable();
                TSubcatch subcatchment = formMain.gclass27_0.method_14(shape, true);
                string name = ShapeExtensions.GetName(shape);
                formMain.SetShapeAttribute(shape, "TAG", ToolTag, false, null, false);
                string conduitId;
                // The outlet is the downstream node of the subcatchment's conduit, found under its
                // renamed ID when one was recorded. Without a conduit the outlet comes from
                // outletOverrides, or stays unset.
                if (channelRenames.ContainsKey(name))
                {
                    channelRenames.TryGetValue(name, out conduitId);
                }
                else
                {
                    conduitId = name;
                }
                string outlet;
                TLink link = formMain.GetProject().FindLink(8, conduitId);
                if (link != null)
                {
                    outlet = link.Node2;
                }
                else if (outletOverrides.ContainsKey(name))
                {
                    outletOverrides.TryGetValue(name, out outlet);
                }
                else
                {
                    outlet = null;
                }
                if (outlet != null)
                {
                    shape.SetField("Outlet", outlet);
                    if (subcatchment != null)
                    {
                        subcatchment.Data[6] = outlet;
                    }
                }
                if (slopeSums != null)
                {
                    try
                    {
                        // The name is the numeric label at this point. Example: a label with cell
                        // slopes 0.02 and 0.04 sums 0.06 over 2 cells, giving 0.03 × 100 = 3
                        // percent. A name that does not parse is skipped by the empty catch.
                        int label = Convert.ToInt32(name);
                        if (label >= 0 && label < slopeSums.Length && slopeCounts[label] > 0)
                        {
                            formMain.SetShapeAttribute(shape, "Slope", slopeSums[label] * 100f / (float)slopeCounts[label], false, null, false);
                        }
                    }
                    catch
                    {
                    }
                }
                if (!formMain.GetSettingsFlag())
                {
                    ShapeMeasures.UpdateShapeArea(shape, null);
                }
                if (!formMain.shapeNameIndexes[0].Contains(name))
                {
                    formMain.shapeNameIndexes[0].Register(shape, name);
                }
                counter++;
                if (counter > step)
                {
                    counter = 0;
                    formMain.Step(i + 1);
                }
            }
            formMain.MarkLayerDirty(0);
            formMain.RefreshStatusSafe(true);
        }
        formMain.CloseBar();
        if (editsLayer != null)
        {
            TransferAttributes(subcatchmentLayer, editsLayer, log);
        }
    }

    /// <summary>
    /// Rounds every vertex to six decimal places, so 123.4567894 becomes 123.456789, which gives
    /// neighbouring polygons identical shared coordinates.
    /// </summary>
    private void RoundShapeCoordinates(TGIS_Shape shape)
    {
        List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
        for (int i = 0; i < parts.Length; i++)
        {
            for (int j = 0; j < parts[i].Count; j++)
            {
                parts[i][j] = new TGIS_Point(Math.Round(parts[i][j].X, 6), Math.Round(parts[i][j].Y, 6));
            }
        }
        AppHelpers.SetShapeParts(shape, parts);
    }

    /// <summary>
    /// Copies numeric (Float or Number) attributes from the saved edits layer onto the new
    /// subcatchments by area-weighted overlap. Fields computed elsewhere are excluded: the runoff
    /// report fields, X, Y, Area, Width, Length, Slope and subcatchment field 23. Nothing happens
    /// when the target layer has no shapes.
    /// </summary>
    private void TransferAttributes(TGIS_LayerVector targetLayer, TGIS_LayerVector sourceLayer, StringBuilder log)
    {
        Dictionary<string, string> computedFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < RunoffReportFormat.GetFieldDefinitions().Length; i++)
        {
            computedFields.Add(RunoffReportFormat.GetFieldDefinitions()[i].GetLayerFieldName(), null);
        }
        computedFields.Add("X", null);
        computedFields.Add("Y", null);
        computedFields.Add("Area", null);
        computedFields.Add("Width", null);
        computedFields.Add("Length", null);
        computedFields.Add("Slope", null);
        computedFields.Add(FieldCatalog.GetSubcatchmentFields()[23].ShortName, null);
        List<string> carriedFields = new List<string>();
        for (int i = 0; i < targetLayer.Fields.Count; i++)
        {
            TGIS_FieldInfo fieldInfo = targetLayer.Fields.get_Items(i);
            if ((fieldInfo.FieldType == TGIS_FieldType.Float || fieldInfo.FieldType == TGIS_FieldType.Number) && !computedFields.ContainsKey(fieldInfo.Name))
            {
                carriedFields.Add(fieldInfo.Name);
            }
        }

        AreaBasedShape[] areaShapes = FormAreaWeighting.GetAreaShapes(targetLayer, false);
        if (areaShapes.Length == 0)
        {
            return;
        }
        ShapeSplit[] splits = areaShapes;
        FormAreaWeighting.FindOverlappingSources(splits, sourceLayer, targetLayer, "Name", true, log);
        StringBuilder unusedLog = new StringBuilder();
        splits = areaShapes;
        // The same list is passed in all three field-list positions; the second log and the output
        // count are discarded.
        FormAreaWeighting.TransferWeightedValues(splits, sourceLayer, targetLayer, carriedFields, carriedFields, carriedFields, "Name", true, unusedLog, out int _);
    }

    /// <summary>
    /// Merges subcatchments whose Area field is below half the drainage threshold into a neighbour,
    /// smallest first. A shape's area is read again before merging, because earlier merges can have
    /// grown it past the limit. Shapes that cannot be merged are recorded in unmergedSubcatchments.
    /// </summary>
    private void MergeSmallSubcatchments(double minimumSharedLength)
    {
        List<long> smallIds = new List<long>();
        List<double> smallAreas = new List<double>();
        TGIS_LayerVector subcatchmentLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
        List<long> ids = AppHelpers.GetAllShapeIds(subcatchmentLayer);
        double areaLimit = drainageAreaThreshold / 2.0;
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = subcatchmentLayer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            double shapeArea = AppHelpers.ToDoubleOrZero(shape.GetField("Area"));
            if (shapeArea < areaLimit)
            {
                smallIds.Add(shape.Uid);
                smallAreas.Add(shapeArea);
            }
        }
        if (smallIds.Count == 0)
        {
            return;
        }
        // Sorts the small shapes by area, swapping uid and area together so the pairs stay
        // aligned.
        for (int i = 0; i < smallAreas.Count - 1; i++)
        {
            for (int j = i + 1; j < smallAreas.Count; j++)
            {
                if (smallAreas[j] < smallAreas[i])
                {
                    double swapArea = smallAreas[j];
                    smallAreas[j] = smallAreas[i];
                    smallAreas[i] = swapArea;
                    long swapId = smallIds[j];
                    smallIds[j] = smallIds[i];
                    smallIds[i] = swapId;
                }
            }
        }
        List<TField> areaFields = LayerFieldConfig.GetFieldsByAttribute(subcatchmentLayer, "Area");
        List<TField> slopeFields = LayerFieldConfig.GetFieldsByAttribute(subcatchmentLayer, "Slope");
        formMain.SetProgressBar(Localizer2.GetLocalizedString("8843"), smallIds.Count);
        for (int i = 0; i < smallIds.Count; i++)
        {
            TGIS_Shape shape = subcatchmentLayer.GetShape(smallIds[i]);
            shape = shape.MakeEditable();
            double currentArea = AppHelpers.ToDoubleOrZero(shape.GetField("Area"));
            if (currentArea < areaLimit)
            {
                string outlet = AppHelpers.GetShapeFieldString(shape, "Outlet");
                if (!TryMergeIntoNeighbour(shape, outlet, minimumSharedLength, areaFields, slopeFields))
                {
                    string name = ShapeExtensions.GetName(shape);
                    unmergedSubcatchments.Add(name);
                }
                formMain.Step(i);
            }
        }
        formMain.CloseBar();
    }

    /// <summary>
    /// Merges the single selected subcatchment into the neighbour with the same outlet that shares
    /// the longest boundary over 3 map units. Any other selection count does nothing. The report
    /// list is reset first because RemoveSubcatchment appends to it.
    /// </summary>
    internal void MergeSelectedPair()
    {
        TGIS_LayerVector subcatchmentLayer = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
        List<long> selectedIds = AppHelpers.GetSelectedShapeIds(subcatchmentLayer);
        formMain = AppContext.MainForm;
        mergedSubcatchments = new List<string>();
        if (selectedIds.Count == 1)
        {
            TGIS_Shape shape = subcatchmentLayer.GetShape(selectedIds[0]);
            shape = shape.MakeEditable();
            string outlet = AppHelpers.GetShapeFieldString(shape, "Outlet");
            TryMergeIntoNeighbour(shape, outlet, 3.0, null, null);
        }
    }

    /// <summary>
    /// Marks two shapes, picked by the fixed uids 128 and 11455 from the subcatchment layer and the
    /// current layer, as selected, and passes them to the shared topology's Combine in intersection
    /// mode.
    /// </summary>
    internal void CombineFixedShapes()
    {
        TGIS_Shape shape = ((TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0])).GetShape(128L);
        shape = shape.MakeEditable();
        shape.IsSelected = true;  
        TGIS_Shape other = ((TGIS_LayerVector)AppContext.MainForm.GetCurrentLayer()).GetShape(11455L);
        other = other.MakeEditable();
        other.IsSelected = true;
        AppHelpers.SharedTopology().Combine(shape, other, TGIS_TopologyCombineType.Intersection, true);
    }

	/// <summary>
	/// With exactly two selected subcatchments, times 100,000 calls of the library's Union and then
	/// 100,000 of ShapeExtensions.Union, writing each total in seconds to the console.
	/// </summary>
	internal void BenchmarkUnion()
	{
		int iterations = 100000;
		TGIS_LayerVector subcatchmentLayer = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		List<long> selected = AppHelpers.GetSelectedShapeIds(subcatchmentLayer);
		if (selected.Count != 2)
		{
			return;
		}
		TGIS_Shape first = subcatchmentLayer.GetShape(selected[0]);
		first = first.MakeEditable();
		TGIS_Shape second = subcatchmentLayer.GetShape(selected[1]);
		second = second.MakeEditable();
		DateTime now = DateTime.Now;
		for (int i = 0; i < iterations; i++)
		{
			first.Union(second, true);
		}
		TimeSpan elapsed = DateTime.Now - now;
		Console.WriteLine(elapsed.TotalSeconds);
		now = DateTime.Now;
		for (int j = 0; j < iterations; j++)
		{
			ShapeExtensions.Union(first, second, null);
		}
		elapsed = DateTime.Now - now;
		Console.WriteLine(elapsed.TotalSeconds);
	}

	/// <summary>
	/// Smooths with a cell size of 1 map unit: only the selected shape when exactly one is
	/// selected, otherwise the whole subcatchment layer including small-part removal and tiny-shape
	/// merging.
	/// </summary>
	internal void SmoothSelectedShape()
	{
		TGIS_LayerVector subcatchmentLayer = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		List<long> selected = AppHelpers.GetSelectedShapeIds(subcatchmentLayer);
		double unitCellSize = 1.0;
		if (selected.Count == 1)
		{
			TGIS_Shape shape = subcatchmentLayer.GetShape(selected[0]);
			shape = shape.MakeEditable();
			formMain = AppContext.MainForm;
			double tolerance = GetSmoothingTolerance(subcatchmentLayer, unitCellSize, false);
			SmoothShape(shape, tolerance, unitCellSize, unitCellSize);
			ViewerExtensions.InvalidateMapSafe(formMain.tgis_ViewerWnd_0);
			return;
		}
		formMain = AppContext.MainForm;
		TGIS_Point cellSize = new TGIS_Point(unitCellSize, unitCellSize);
		SmoothBoundaries((TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]), cellSize);
	}

    /// <summary>
    /// Finds, among shapes whose extent overlaps this one, the neighbour with the same Outlet value
    /// that shares the longest boundary above minimumSharedLength, and unions this shape into it.
    /// If the union has more than one part nothing changes and false is returned. Otherwise the
    /// neighbour takes the new outline and the summed area and weighted slope, and this shape is
    /// deleted.
    /// </summary>
    private bool TryMergeIntoNeighbour(TGIS_Shape shape, string outlet, double minimumSharedLength, List<TField> areaFields, List<TField> slopeFields)
    {
        TGIS_LayerVector layer = shape.Layer;
        long bestUid = -1L;
        double bestLength = 0.0;
        TGIS_Shape candidate = layer.FindFirst(shape.Extent);
        while (candidate != null)
        {
            candidate = candidate.MakeEditable();
            if (shape.Uid != candidate.Uid)
            {
                string b = AppHelpers.GetShapeFieldString(candidate, "Outlet");
                if (outlet == b && TryGetSharedBoundary(shape, candidate, out TGIS_Shape _, out double sharedLength) && sharedLength > minimumSharedLength && sharedLength > bestLength)
                {
                    bestLength = sharedLength;
                    bestUid = candidate.Uid;
                }
            }
            candidate = layer.FindNext();
        }
        // A uid of 0 is not accepted as a match, because the test requires bestUid > 0.
        if (bestUid > 0 && bestLength > 0.0)
        {
            candidate = layer.GetShape(bestUid);
            candidate = candidate.MakeEditable();
            TGIS_Shape merged = GetTopology().Combine(candidate, shape, TGIS_TopologyCombineType.Union);
            if (merged.GetNumParts() > 1)
            {
                return false;
            }
            candidate.CopyGeometry(merged);
            MergeAttributes(shape, candidate, areaFields, slopeFields);
            RemoveSubcatchment(shape);
            return true;
        }
        return false;
    }

	/// <summary>
	/// Deletes the shape, takes its name out of the name index and Lists[3], and counts it as
	/// merged for the report.
	/// </summary>
	private void RemoveSubcatchment(TGIS_Shape shape)
	{
		string name = ShapeExtensions.GetName(shape);
		shape.Layer.Delete(shape.Uid);
		formMain.shapeNameIndexes[0].Unregister(name);
		formMain.GetProject().Lists[3].Remove(name);
		mergedSubcatchments.Add(name);
	}

    /// <summary>
    /// Sets the target's Area to the sum and its Slope to the area-weighted mean. For example, 2 ha
    /// at 4% and 6 ha at 2% give 8 ha and 4 × 2/8 + 2 × 6/8 = 2.5%. Two zero areas make the slope
    /// 0/0 (NaN).
    /// </summary>
    private void MergeAttributes(TGIS_Shape source, TGIS_Shape target, List<TField> areaFields, List<TField> slopeFields)
    {
        double sourceArea = AppHelpers.ToDoubleOrZero(source.GetField("Area"));
        double targetArea = AppHelpers.ToDoubleOrZero(target.GetField("Area"));
        double totalArea = sourceArea + targetArea;
        double sourceSlope = AppHelpers.ToDoubleOrZero(source.GetField("Slope"));
        double targetSlope = AppHelpers.ToDoubleOrZero(target.GetField("Slope"));
        double mergedSlope = sourceSlope * sourceArea / totalArea + targetSlope * targetArea / totalArea;
        formMain.SetShapeAttribute(target, "Area", totalArea, false, areaFields, false);
        formMain.SetShapeAttribute(target, "Slope", mergedSlope, true, slopeFields, false);
    }

    /// <summary>
    /// Smooths every shape in the layer in ascending uid order, then drops small parts (letting a
    /// part inside a neighbour just vanish) and merges tiny shapes. The loop only checks whether
    /// the ids are already ascending and sorts when they are not.
    /// </summary>
    private void SmoothBoundaries(TGIS_LayerVector layer, TGIS_Point cellSize)
    {
        int i;
        double tolerance = GetSmoothingTolerance(layer, cellSize.X, false);
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("4235"), layer.Caption), ids.Count);
        for (i = 1; i < ids.Count && ids[i - 1] <= ids[i]; i++)
        {
        }
        if (i < ids.Count)
        {
            ids.Sort();
        }
        int stepInterval = ids.Count / 100;
        int stepCounter = 0;
        for (i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            SmoothShape(shape, tolerance, cellSize.X, cellSize.Y);
            stepCounter++;
            if (stepCounter > stepInterval)
            {
                stepCounter = 0;
                formMain.Step(i + 1);
            }
        }
        formMain.CloseBar();
        RemoveSmallParts(layer, true, cellSize.X * cellSize.Y * 2.0, cellSize.X / 2.0);
        MergeTinySubcatchments(layer, cellSize);
    }

    /// <summary>
    /// Limit is the smaller of 0.01 and one hundredth of a cell: a 2 m cell gives 0.01, a 0.5 m
    /// cell 0.0025. Shapes below it are handed to MergeIntoOutletNeighbour.
    /// </summary>
    private void MergeTinySubcatchments(TGIS_LayerVector layer, TGIS_Point cellSize)
    {
        double areaLimit = Math.Min(0.01, cellSize.X * cellSize.Y / 100.0);
        List<TField> areaFields = LayerFieldConfig.GetFieldsByAttribute(layer, "Area");
        List<TField> slopeFields = LayerFieldConfig.GetFieldsByAttribute(layer, "Slope");
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            if (shape.Area() < areaLimit)
            {
                MergeIntoOutletNeighbour(shape, areaFields, slopeFields);
            }
        }
    }

    /// <summary>
    /// Picks a target for a tiny shape: the first shape in the layer whose Outlet equals this
    /// one's, with quotes doubled for the filter, or else the shape at this shape's centroid. Only
    /// attributes are merged: the target's geometry is left as it is and this shape is deleted.
    /// </summary>
    private void MergeIntoOutletNeighbour(TGIS_Shape shape, List<TField> areaFields, List<TField> slopeFields)
    {
        TGIS_Shape target = null;
        string outlet = AppHelpers.GetShapeFieldString(shape, "Outlet");
        string escapedOutlet = (outlet ?? string.Empty).Replace("'", "''");
        TGIS_Shape found = shape.Layer.FindFirst(((TGIS_Layer)shape.Layer).Extent, $"{"Outlet"}='{escapedOutlet}'");
        if (found != null)
        {
            target = found.MakeEditable();
        }
        if (target == null)
        {
            found = AppHelpers.FindShapeAtPoint(shape.Layer, shape.Centroid());
            if (found != null)
            {
                target = found.MakeEditable();
            }
        }
        if (target != null)
        {
            MergeAttributes(shape, target, areaFields, slopeFields);
            RemoveSubcatchment(shape);
        }
    }

    /// <summary>
    /// Smoothing tolerance is a base of 0.5 (conduits) or 1 (subcatchments), times 3.28084 on foot
    /// maps, capped at two thirds of a cell and floored at a tenth (conduits) or fifth
    /// (subcatchments) of a cell. Examples on a metre map: cell 2 gives 1 for subcatchments and 0.5
    /// for conduits; cell 1 gives 0.667 for subcatchments.
    /// </summary>
    private double GetSmoothingTolerance(TGIS_LayerVector layer, double cellSize, bool forConduits)
    {
        double minimumTolerance;
        double baseTolerance;
        if (forConduits)
        {
            baseTolerance = 0.5;
        }
        else
        {
            baseTolerance = 1.0;
        }
        if (FormCS.GetMapUnits(layer.CS, FieldCatalog.MapUnitKind.Millimeters) == FieldCatalog.MapUnitKind.Feet)
        {
            baseTolerance *= 3.28084;
        }
        double cappedTolerance = Math.Min(baseTolerance, cellSize * 2.0 / 3.0);
        if (forConduits)
        {
            minimumTolerance = cellSize / 10.0;
        }
        else
        {
            minimumTolerance = cellSize / 5.0;
        }
        return Math.Max(minimumTolerance, cappedTolerance);
    }

    /// <summary>
    /// For every multipart polygon, keeps the part with the most vertices and handles each other
    /// part. Parts under a tenth of minimumArea are dropped. A part merged into a neighbour is
    /// dropped from its owner. An unmerged part up to minimumArea is dropped, and larger ones stay.
    /// On a 2 m grid minimumArea is 8, so parts under 0.8 go without any merge attempt.
    /// </summary>
    private void RemoveSmallParts(TGIS_LayerVector layer, bool skipContained, double minimumArea, double minimumSharedLength)
    {
        int i;
        int j;
        int largestPartSize;
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        formMain.SetProgressBar(Localizer2.GetLocalizedString("8844"), ids.Count);
        for (i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            int numParts = shape.GetNumParts();
            if (numParts > 1)
            {
                int[] partSizes = new int[numParts];
                largestPartSize = -1;
                int mainPart = 0;
                for (j = 0; j < partSizes.Length; j++)
                {
                    partSizes[j] = shape.GetPartSize(j);
                    if (partSizes[j] > largestPartSize)
                    {
                        largestPartSize = partSizes[j];
                        mainPart = j;
                    }
                }
                for (j = 0; j < partSizes.Length; j++)
                {
                    if (j == mainPart)
                    {
                        continue;
                    }
                    TGIS_Shape part = ExtractPart(shape, j);
                    if (part.Area() < minimumArea / 10.0)
                    {
                        partSizes[j] = 0;
                        continue;
                    }
                    if (TryMergePart(layer, part, shape.Uid, skipContained, minimumSharedLength))
                    {
                        partSizes[j] = 0;
                    }
                    if (partSizes[j] > 0 && part.Area() <= minimumArea)
                    {
                        partSizes[j] = 0;
                    }
                }
                KeepParts(shape, partSizes);
            }
            formMain.Step(i);
        }
        formMain.CloseBar();
    }

    /// <summary>
    /// Unions a detached part into the neighbour that shares the longest boundary with it, provided
    /// that length exceeds the starting minimum. The running best replaces the minimum, so only a
    /// longer boundary can win later. With skipContained, a neighbour that already contains the
    /// part makes it return true at once without any union. Returns false when the union fails.
    /// </summary>
    private bool TryMergePart(TGIS_LayerVector layer, TGIS_Shape part, long ownerUid, bool skipContained, double minimumSharedLength)
    {
        long bestUid = -1L;
        TGIS_Shape candidate = (TGIS_Shape)layer.FindFirst(part.Extent);
        while (candidate != null)
        {
            candidate = candidate.MakeEditable();
            if (candidate.Uid != ownerUid)
            {
                if (skipContained && ShapeExtensions.ContainsShape(candidate, part))
                {
                    return true;
                }
                if (TryGetSharedBoundary(part, candidate, out TGIS_Shape _, out double sharedLength) && sharedLength > minimumSharedLength)
                {
                    bestUid = candidate.Uid;
                    minimumSharedLength = sharedLength;
                }
            }
            candidate = (TGIS_Shape)layer.FindNext();
        }
        if (bestUid > 0)
        {
            candidate = layer.GetShape(bestUid);
            candidate = candidate.MakeEditable();
            TGIS_Shape merged = ShapeExtensions.UnionWithTopology(GetTopology(), candidate, part, true);
            if (merged == null)
            {
                return false;
            }
            candidate.CopyGeometry(merged);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Copies one part of a polygon into a new single-part polygon, so its area and neighbours can
    /// be tested alone.
    /// </summary>
    private TGIS_Shape ExtractPart(TGIS_Shape shape, int partIndex)
    {
        int partSize = shape.GetPartSize(partIndex);
        TGIS_Shape part = new TGIS_ShapePolygon();
        part.Lock(TGIS_Lock.Projection);
        part.AddPart();
        for (int i = 0; i < partSize; i++)
        {
            TGIS_Point item = shape.GetPoint(partIndex, i);
            part.AddPoint(item);
        }
        part.Unlock();
        return part;
    }

    /// <summary>
    /// Rebuilds the polygon from the parts whose entry in partSizes is nonzero, reading that many
    /// vertices from each, and copies the result back into the shape.
    /// </summary>
    private void KeepParts(TGIS_Shape shape, int[] partSizes)
    {
        TGIS_Shape result = new TGIS_ShapePolygon();
        result.Lock(TGIS_Lock.Projection);
        for (int i = 0; i < partSizes.Length; i++)
        {
            if (partSizes[i] != 0)
            {
                result.AddPart();
                for (int j = 0; j < partSizes[i]; j++)
                {
                    result.AddPoint(shape.GetPoint(i, j));
                }
            }
        }
        result.Unlock();
        shape.CopyGeometry(result);
    }

    /// <summary>
    /// Smooths one polygon. Neighbour uids are collected first and then processed. Each shared edge
    /// is subtracted from the shape's outline, and an edge longer than the tolerance is smoothed
    /// here only when the neighbour's uid is not lower, so each shared edge is smoothed from one
    /// side. What remains of the outline, the outer boundary, is smoothed last.
    /// </summary>
    private void SmoothShape(TGIS_Shape shape, double tolerance, double cellWidth, double cellHeight)
    {
        TGIS_LayerVector layer = shape.Layer;
        TGIS_ShapeArc outerBoundary = shape.AsArc();
        List<long> neighbourIds = new List<long>();
        TGIS_Shape candidate = layer.FindFirst(shape.Extent);
        while (candidate != null)
        {
            if (candidate.Uid != shape.Uid)
            {
                neighbourIds.Add(candidate.Uid);
            }
            candidate = layer.FindNext();
        }
        for (int i = 0; i < neighbourIds.Count; i++)
        {
            candidate = layer.GetShape(neighbourIds[i]);
            candidate = candidate.MakeEditable();
            if (shape.Uid != candidate.Uid && TryGetSharedBoundary(shape, candidate, out TGIS_Shape shared, out double sharedLength))
            {
                if (outerBoundary != null)
                {
                    outerBoundary = (TGIS_ShapeArc)GetTopology().Combine(outerBoundary, shared, TGIS_TopologyCombineType.Difference);
                }
                else
                {
                    outerBoundary = null;
                }
                if (sharedLength > tolerance && candidate.Uid >= shape.Uid)
                {
                    SmoothSharedBoundary(shape, candidate, shared, tolerance, cellWidth, cellHeight);
                }
            }
        }
        SmoothOuterBoundary(shape, outerBoundary, tolerance, cellWidth, cellHeight);
    }

    /// <summary>
    /// Applies DensifyPoints to each part of a shape and returns the result as a new arc.
    /// </summary>
    private TGIS_Shape DensifyArc(TGIS_Shape shape, double cellWidth, double cellHeight)
    {
        List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
        for (int i = 0; i < parts.Length; i++)
        {
            List<TGIS_Point> densified = DensifyPoints(parts[i], cellWidth, cellHeight);
            parts[i] = densified;
        }
        TGIS_ShapeArc arc = new TGIS_ShapeArc();
        AppHelpers.SetShapeParts(arc, parts);
        return arc;
    }

    /// <summary>
    /// Adds points at one-cell spacing along long straight runs: nearly horizontal segments (height
    /// change under a tenth of a cell) longer than 1.8 cells, and the matching vertical case. For
    /// example, with 1 unit cells a run from x 0 to x 4 gets points at 1, 2 and 3; the loop stops
    /// before 3.5. Other segments are copied as they are.
    /// </summary>
    private List<TGIS_Point> DensifyPoints(List<TGIS_Point> points, double cellWidth, double cellHeight)
    {
        List<TGIS_Point> result = new List<TGIS_Point>();
        for (int i = 1; i < points.Count; i++)
        {
            result.Add(points[i - 1]);
            if (Math.Abs(points[i - 1].Y - points[i].Y) < cellHeight / 10.0 && Math.Abs(points[i - 1].X - points[i].X) > cellWidth * 1.8)
            {
                double rowY = points[i].Y;
                if (points[i - 1].X < points[i].X)
                {
                    for (double forwardX = points[i - 1].X + cellWidth; forwardX < points[i].X - cellWidth / 2.0; forwardX += cellWidth)
                    {
                        result.Add(new TGIS_Point(forwardX, rowY));
                    }
                }
                else
                {
                    for (double backwardX = points[i - 1].X - cellWidth; backwardX > points[i].X + cellWidth / 2.0; backwardX -= cellWidth)
                    {
                        result.Add(new TGIS_Point(backwardX, rowY));
                    }
                }
            }
            else if (Math.Abs(points[i - 1].X - points[i].X) < cellWidth / 10.0 && Math.Abs(points[i - 1].Y - points[i].Y) > cellHeight * 1.8)
            {
                double columnX = points[i].X;
                if (points[i - 1].Y < points[i].Y)
                {
                    for (double forwardY = points[i - 1].Y + cellHeight; forwardY < points[i].Y - cellHeight / 2.0; forwardY += cellHeight)
                    {
                        result.Add(new TGIS_Point(columnX, forwardY));
                    }
                }
                else
                {
                    for (double backwardY = points[i - 1].Y - cellHeight; backwardY > points[i].Y + cellHeight / 2.0; backwardY -= cellHeight)
                    {
                        result.Add(new TGIS_Point(columnX, backwardY));
                    }
                }
            }
        }
        int lastIndex = points.Count - 1;
        result.Add(points[lastIndex]);
        return result;
    }

    /// <summary>
    /// Smooths the part of a polygon's outline not shared with neighbours. Touching pieces are
    /// joined first. If several pieces remain, each with at least 3 points and at least 1.5 cells
    /// long is densified, smoothed and spliced back on its own; a single piece is handled as a
    /// whole. Nothing happens for a null boundary.
    /// </summary>
    private void SmoothOuterBoundary(TGIS_Shape shape, TGIS_Shape boundary, double tolerance, double cellWidth, double cellHeight)
    {
        if (boundary == null)
        {
            return;
        }
        JoinTouchingParts(boundary, null);
        if (boundary.GetNumParts() > 1)
        {
            TGIS_ShapeArc arc = new TGIS_ShapeArc();
            List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(boundary);
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Count < 3)
                {
                    continue;
                }
                AppHelpers.SetShapePoints(arc, DensifyPoints(parts[i], cellWidth, cellHeight).ToArray());
                if (arc.Length() < cellWidth * 1.5)
                {
                    continue;
                }
                TGIS_Shape smoothed = AppHelpers.SmoothShape(arc, 5, tolerance);
                if (smoothed != null)
                {
                    ReplaceBoundary(shape, arc, smoothed);
                }
            }
            return;
        }
        TGIS_Shape densified = DensifyArc(boundary, cellWidth, cellHeight);
        TGIS_Shape smoothed2 = AppHelpers.SmoothShape(densified, 5, tolerance);
        if (smoothed2 != null)
        {
            ReplaceBoundary(shape, boundary, smoothed2);
        }
    }

    /// <summary>
    /// Splices a smoothed piece into the shape's outline in place of the original piece. If nothing
    /// else remains of the outline, the smoothed piece becomes the shape. The splice is abandoned
    /// when the two pieces cross more than once away from the remainder's ends. Rings under
    /// Tolerance in area are dropped from the joined polygon.
    /// </summary>
    private void ReplaceBoundary(TGIS_Shape shape, TGIS_Shape boundary, TGIS_Shape smoothed)
    {
        if (smoothed != null && smoothed.GetNumPoints() != 0)
        {
            TGIS_ShapeArc remainder = shape.AsArc();
            remainder = (TGIS_ShapeArc)GetTopology().Combine(remainder, boundary, TGIS_TopologyCombineType.Difference);
            if (remainder == null)
            {
                shape.CopyGeometry(smoothed);
                return;
            }
            JoinTouchingParts(smoothed, null);
            TGIS_Point smoothedStart = smoothed.GetPoint(0, 0);
            JoinTouchingParts(remainder, boundary);
            TGIS_Point remainderStart = remainder.GetPoint(0, 0);
            // When both pieces start at the same point, the remainder's winding is changed before
            // joining.
            if (TGIS_Utils.GisPoint2Point(smoothedStart, remainderStart) < 1E-06)
            {
                remainder.ChangeWinding(TGIS_WindingRule.None);
            }
            if (HasMultipleCrossings(remainder, smoothed))
            {
                return;
            }
            if (JoinArcs(remainder, smoothed) is TGIS_ShapeArc joined)
            {
                remainder = joined;
                TGIS_ShapePolygon polygon = remainder.AsPolygon();
                RemoveTinyRings(polygon);
                shape.CopyGeometry(polygon);
            }
        }
    }

    /// <summary>
    /// Clears any ring of a multipart polygon whose area is below Tolerance. Single-part polygons
    /// are never changed, so a shape cannot lose its only ring here.
    /// </summary>
    private void RemoveTinyRings(TGIS_ShapePolygon polygon)
    {
        if (polygon == null)
        {
            return;
        }
        int numParts = polygon.GetNumParts();
        if (numParts <= 1)
        {
            return;
        }
        bool removedAny = false;
        TGIS_ShapePolygon ring = new TGIS_ShapePolygon();
        List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(polygon);
        for (int i = 0; i < parts.Length; i++)
        {
            AppHelpers.SetShapePoints(ring, parts[i].ToArray());
            if (ring.Area() < Tolerance)
            {
                removedAny = true;
                parts[i].Clear();
            }
        }
        if (removedAny)
        {
            AppHelpers.SetShapeParts(polygon, parts);
        }
    }

    /// <summary>
    /// Smooths the edge shared by two polygons and writes it into both, piece by piece when it has
    /// several parts. The piece filters match those of SmoothOuterBoundary.
    /// </summary>
    private void SmoothSharedBoundary(TGIS_Shape first, TGIS_Shape second, TGIS_Shape shared, double tolerance, double cellWidth, double cellHeight)
    {
        JoinTouchingParts(shared, null);
        if (shared.GetNumParts() > 1)
        {
            TGIS_ShapeArc arc = new TGIS_ShapeArc();
            List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shared);
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Count < 3)
                {
                    continue;
                }
                AppHelpers.SetShapePoints(arc, DensifyPoints(parts[i], cellWidth, cellHeight).ToArray());
                if (!(arc.Length() < cellWidth * 1.5))
                {
                    TGIS_Shape smoothed = AppHelpers.SmoothShape(arc, 5, tolerance);
                    if (smoothed != null)
                    {
                        ReplaceSharedBoundary(first, second, arc, smoothed);
                    }
                }
            }
            return;
        }
        TGIS_Shape densified = DensifyArc(shared, cellWidth, cellHeight);
        TGIS_Shape smoothed2 = AppHelpers.SmoothShape(densified, 5, tolerance);
        if (smoothed2 != null)
        {
            ReplaceSharedBoundary(first, second, shared, smoothed2);
        }
    }

    /// <summary>
    /// Puts one smoothed edge into both polygons: each outline loses the old edge and gains the
    /// smoothed one. Both shapes are replaced only when both joins succeed, so neighbours are
    /// changed together or not at all. A two-point smoothed line gets its midpoint inserted first.
    /// When a side would cross the smoothed line more than once, the method returns true without
    /// changing either shape.
    /// </summary>
    private bool ReplaceSharedBoundary(TGIS_Shape first, TGIS_Shape second, TGIS_Shape shared, TGIS_Shape smoothed)
    {
        TGIS_ShapeArc firstArc = JoinArcParts(first);
        TGIS_ShapeArc secondArc = JoinArcParts(second);
        firstArc = (TGIS_ShapeArc)GetTopology().Combine(firstArc, shared, TGIS_TopologyCombineType.Difference);
        secondArc = (TGIS_ShapeArc)GetTopology().Combine(secondArc, shared, TGIS_TopologyCombineType.Difference);
        if (smoothed.GetNumPoints() == 2)
        {
            List<TGIS_Point> points = AppHelpers.GetShapePoints(smoothed);
            TGIS_Point item = new TGIS_Point((points[0].X + points[1].X) / 2.0, (points[0].Y + points[1].Y) / 2.0);
            points.Insert(1, item);
            AppHelpers.SetShapePoints(smoothed, points.ToArray());
        }
        TGIS_Point smoothedStart = smoothed.GetPoint(0, 0);
        if (firstArc == null)
        {
            firstArc = smoothed.AsArc();
        }
        else
        {
            JoinTouchingParts(firstArc, shared);
            TGIS_Point start = firstArc.GetPoint(0, 0);
            if (TGIS_Utils.GisPoint2Point(smoothedStart, start) < 1E-06)
            {
                firstArc.ChangeWinding(TGIS_WindingRule.None);
            }
            if (HasMultipleCrossings(firstArc, smoothed))
            {
                return true;
            }
            if (ShapeExtensions.UnionWithTopology(GetTopology(), firstArc, smoothed, true) is TGIS_ShapeArc joined)
            {
                firstArc = joined;
            }
            else
            {
                return false;
            }
        }
        if (secondArc == null)
        {
            secondArc = smoothed.AsArc();
        }
        else
        {
            JoinTouchingParts(secondArc, shared);
            TGIS_Point start2 = secondArc.GetPoint(0, 0);
            if (TGIS_Utils.GisPoint2Point(smoothedStart, start2) < 1E-06)
            {
                secondArc.ChangeWinding(TGIS_WindingRule.None);
            }
            if (HasMultipleCrossings(secondArc, smoothed))
            {
                return true;
            }
            // A failed join on the second side leaves secondArc null, so neither shape is changed.
            if (ShapeExtensions.UnionWithTopology(GetTopology(), secondArc, smoothed, true) is
                TGIS_ShapeArc joined2)
            {
                secondArc = joined2;
            }
            else
            {
                secondArc = null;
            }
        }
        if (firstArc != null && secondArc != null)
        {
            firstArc = JoinArcParts(firstArc);
            secondArc = JoinArcParts(secondArc);
            TGIS_ShapePolygon firstPolygon = firstArc.AsPolygon();
            TGIS_ShapePolygon secondPolygon = secondArc.AsPolygon();
            RemoveTinyRings(firstPolygon);
            RemoveTinyRings(secondPolygon);
            first.CopyGeometry(AppHelpers.SharedTopology().FixShape(firstPolygon, true));
            second.CopyGeometry(AppHelpers.SharedTopology().FixShape(secondPolygon, true));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Joins the parts of a shape's outline into one arc by unioning each later part onto the
    /// first. A part whose union does not give an arc is left out.
    /// </summary>
    private TGIS_ShapeArc JoinArcParts(TGIS_Shape shape)
    {
        TGIS_ShapeArc arc = shape.AsArc();
        if (arc.GetNumParts() > 1)
        {
            List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(arc);
            AppHelpers.SetShapePoints(arc, parts[0].ToArray());
            for (int i = 1; i < parts.Length; i++)
            {
                TGIS_ShapeArc part = new TGIS_ShapeArc();
                AppHelpers.SetShapePoints(part, parts[i].ToArray());
                if (ShapeExtensions.UnionWithTopology(GetTopology(), arc, part, true) is TGIS_ShapeArc joined)
                {
                    arc = joined;
                }
            }
        }
        return arc;
    }

    /// <summary>
    /// Joins two arcs. When both are single parts meeting end to start within 1e-6, their points
    /// are joined directly, in whichever order links them, and the result is simplified at 0.0001
    /// if that removes vertices. Otherwise a topology union is used. The direct path writes into
    /// first.
    /// </summary>
    private TGIS_Shape JoinArcs(TGIS_Shape first, TGIS_Shape second)
    {
        List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(first);
        List<TGIS_Point>[] secondParts = AppHelpers.GetShapeParts(second);
        if (secondParts.Length == 1 && parts.Length == 1)
        {
            int num = 0;
            TGIS_Point firstStart = parts[0][0];
            TGIS_Point end = secondParts[0][secondParts[0].Count - 1];
            if (TGIS_Utils.GisPoint2Point(firstStart, end) < 1E-06)
            {
                secondParts[0].AddRange(parts[num]);
                parts[num] = secondParts[0];
                AppHelpers.SetShapeParts(first, parts);
                TGIS_Shape result;
                if ((result = first.Simplify(0.0001, true)).GetNumPoints() < first.GetNumPoints())
                {
                    return result;
                }
                return first;
            }
            TGIS_Point firstEnd = parts[num][parts[num].Count - 1];
            end = secondParts[0][0];
            if (TGIS_Utils.GisPoint2Point(firstEnd, end) < 1E-06)
            {
                parts[num].AddRange(secondParts[0]);
                AppHelpers.SetShapeParts(first, parts);
                TGIS_Shape result;
                if ((result = first.Simplify(0.0001, true)).GetNumPoints() < first.GetNumPoints())
                {
                    return result;
                }
                return first;
            }
        }
        return ShapeExtensions.UnionWithTopology(GetTopology(), first, second, true);
    }

    /// <summary>
    /// Counts the crossings between the arc and another shape, without counting a crossing at the
    /// arc's first or last vertex (each at most once). For example, 3 crossings that include both
    /// ends leave 1, so the result is false.
    /// </summary>
    private bool HasMultipleCrossings(TGIS_ShapeArc arc, TGIS_Shape other)
    {
        TGIS_PointList crossings = arc.GetCrossings(other);
        int count = (crossings == null) ? 0 : crossings.Count;
        if (count > 1)
        {
            TGIS_Point point = arc.GetPoint(0, 0);
            for (int i = 0; i < crossings.Count; i++)
            {
                if (TGIS_Utils.GisPoint2Point(point, crossings.get_Items(i)) < 1E-06)
                {
                    count--;
                    break;
                }
            }
            int numPoints = arc.GetNumPoints();
            point = arc.GetPoint(0, numPoints - 1);
            for (int i = 0; i < crossings.Count; i++)
            {
                if (TGIS_Utils.GisPoint2Point(point, crossings.get_Items(i)) < 1E-06)
                {
                    count--;
                    break;
                }
            }
        }
        return count > 1;
    }

    /// <summary>
    /// Removes or joins pieces of an outline. With a reference shape, parts of up to 8 points that
    /// intersect it are emptied. Then, if exactly two parts remain and one ends where the other
    /// starts (within 1e-6), they are joined into one, simplified at 0.0001 when that removes
    /// points. Exceptions are written to the console and leave the shape as it was.
    /// </summary>
    private void JoinTouchingParts(TGIS_Shape shape, TGIS_Shape reference)
    {
        try
        {
            if (shape == null)
            {
                return;
            }
            TGIS_Point item = default(TGIS_Point);
            List<TGIS_Point>[] parts;
            int numParts = shape.GetNumParts();
            if (numParts > 1 && reference != null)
            {
                TGIS_ShapeArc part = new TGIS_ShapeArc();
                bool flag = false;
                parts = AppHelpers.GetShapeParts(shape);
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i].Count <= 8)
                    {
                        AppHelpers.SetShapePoints(part, parts[i].ToArray());
                        TGIS_Shape common = GetTopology().Combine(reference, part, TGIS_TopologyCombineType.Intersection);
                        if (common != null)
                        {
                            parts[i].Clear();
                            flag = true;
                        }
                    }
                }
                if (flag)
                {
                    AppHelpers.SetShapeParts(shape, parts);
                    numParts = shape.GetNumParts();
                }
            }
            if (numParts == 2)
            {
                parts = AppHelpers.GetShapeParts(shape);
                TGIS_Point start = parts[0][0];
                item = parts[1][parts[1].Count - 1];
                if (TGIS_Utils.GisPoint2Point(start, item) < 1E-06)
                {
                    parts[1].AddRange(parts[0]);
                    AppHelpers.SetShapePoints(shape, parts[1].ToArray());
                    TGIS_Shape result;
                    if ((result = shape.Simplify(0.0001, true)).GetNumPoints() < shape.GetNumPoints())
                    {
                        shape.CopyGeometry(result);
                    }
                    return;
                }
                TGIS_Point start2 = parts[1][0];
                item = parts[0][parts[0].Count - 1];
                if (TGIS_Utils.GisPoint2Point(start2, item) < 1E-06)
                {
                    parts[0].AddRange(parts[1]);
                    AppHelpers.SetShapePoints(shape, parts[0].ToArray());
                    TGIS_Shape result;
                    if ((result = shape.Simplify(0.0001, true)).GetNumPoints() < shape.GetNumPoints())
                    {
                        shape.CopyGeometry(result);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Intersects the two outlines and reports the shared length. True only when that length
    /// exceeds 1e-6; shared can hold a tiny intersection even when false is returned.
    /// </summary>
    private bool TryGetSharedBoundary(TGIS_Shape first, TGIS_Shape second, out TGIS_Shape shared, out double sharedLength)
    {
        shared = null;
        sharedLength = 0.0;
        if (first != null && second != null)
        {
            shared = first.AsArc();
            if (shared == null)
            {
                return false;
            }
            shared = GetTopology().Combine(shared, second.AsArc(), TGIS_TopologyCombineType.Intersection);
            double length;
            if (shared != null)
            {
                sharedLength = (length = shared.Length());
            }
            else
            {
                length = 0.0;
            }
            return length > 1E-06;
        }
        return false;
    }

    /// <summary>
    /// Builds one region per stream segment, from heads to outlets, and turns each into a conduit.
    /// A cell is processed once every stream cell draining into it is done. Regions start at heads,
    /// confluences and user points, and each records its downstream region, stream order and
    /// magnitude. On an existing conduit layer each region becomes a tagged conduit joined to
    /// nodes; otherwise only smoothed lines are drawn. Finally watersheds gets the label of each
    /// cell's segment across the whole catchment.
    /// </summary>
    private void BuildWatersheds(FloatGrid flowDirection, FloatGrid streams, FloatGrid accumulation, List<Point> userCells, TGIS_LayerVector userChannels, out FloatGrid watersheds, StringBuilder log, int mode = 1)
    {
        double cellWidth = streams.CellWidth();
        double cellHeight = streams.CellHeight();
        formMain.SetProgressBar(Localizer2.GetLocalizedString("1892"), 58);
        // Rename and override maps are rebuilt per run so stale mappings cannot reach
        // CreateSubcatchments.
        channelRenames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        outletOverrides = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        int columns = streams.Columns();
        int rows = streams.Rows();
        FloatGrid labels = new FloatGrid(flowDirection, NoDataValue);
        watersheds = new FloatGrid(flowDirection, NoDataValue);
        ResetRegions();
        formMain.Step(1);
        if (userCells.Count > 0)
        {
            // Seeds each user cell with its point index. A value found there before the cell is
            // processed marks it as a user cell; afterwards the same grid holds region labels.
            for (int i = 0; i < userCells.Count; i++)
            {
                Point point = userCells[i];
                if (labels.IsInBounds(point.X, point.Y))
                {
                    labels.SetValue(point.X, point.Y, i);
                }
            }
        }
        FloatGrid orders = new FloatGrid();
        orders.Configure(columns, rows, cellWidth, cellHeight, NoDataValue);
        formMain.Step(2);
        Queue<Point> queue = new Queue<Point>();
        // orders first holds each stream cell's flow length to the end of its stream. CreateCell
        // reads that length before the cell is overwritten with its stream order, so both uses
        // share one grid.
        ComputeFlowLengths(orders, flowDirection, streams);
        FloatGrid pending = new FloatGrid(flowDirection, NoDataValue);
        InitializeUpstreamCounts(flowDirection, streams, pending, queue);
        int counter = 0;
        regionCount = -1;
        int step;
        bool done = false;
        while (!done)
        {
            step = queue.Count / 100;
            while (queue.Count != 0)
            {
                Point cell = queue.Dequeue();
                int x = cell.X;
                int y = cell.Y;
                int[] neighbourOrders = new int[8];
                int[] neighbourDirections = new int[8];
                long neighbourCount = 0L;
                for (int i = 1; i <= 8; i++)
                {
                    int x2 = x + RasterStrip.DeltaX[i];
                    int y2 = y + RasterStrip.DeltaY[i];
                    if (flowDirection.IsFlowingInto(x, y, x2, y2) && streams.GetValue(x2, y2) > 0f && !labels.IsNoData(x2, y2))
                    {
                        neighbourDirections[neighbourCount] = i;
                        neighbourOrders[neighbourCount] = (int)orders.GetValue(x2, y2);
                        neighbourCount++;
                    }
                }
                float direction = flowDirection.GetValue(x, y);
                bool isOutlet;
                int downX;
                int downY;
                if (direction < 0f)
                {
                    isOutlet = true;
                    downX = -1;
                    downY = -1;
                }
                else
                {
                    isOutlet = false;
                    int dir = (int)direction;
                    downX = cell.X + RasterStrip.DeltaX[dir];
                    downY = cell.Y + RasterStrip.DeltaY[dir];
                }
                bool isUserCell = false;
                int userIndex = -1;
                if (!labels.IsNoData(x, y))
                {
                    isUserCell = true;
                    userIndex = (int)labels.GetValue(x, y);
                }
                // A region ends here when there is no downstream cell, or the downstream cell is
                // outside the grid, no-data, or not exactly 1 in the streams grid.
                bool endsStream = false;
                if (isOutlet)
                {
                    endsStream = true;
                }
                else if (!streams.IsInside(downX, downY) || streams.IsNoData(downX, downY) || streams.GetValue(downX, downY) != 1f)
                {
                    endsStream = true;
                }
                // Records the cell with cost 0, accumulation as priority and the flow length read
                // from orders as weight.
                GridCell2 gridCell = CreateCell(null, accumulation, orders, x, y);
                if (neighbourCount == 0)
                {
                    // A head starts a region of order 1 and magnitude 1 containing this cell. When
                    // the region also ends here the cell is added a second time, so even a
                    // single-cell region yields a two-point line.
                    SearchState region = CreateRegion(-1, -1, -1, gridCell);
                    int label = region.left;
                    labels.SetValue(x, y, label);
                    watersheds.SetValue(x, y, label);
                    orders.SetValue(x, y, region.visitedCount);
                    // A user cell closes the region at this cell. If the stream continues, a
                    // follow-on region starts at the same cell, so the two conduits meet there.
                    // labels points downstream cells to the new region while watersheds keeps the
                    // old label.
                    if (isUserCell)
                    {
                        AddCellToRegion(label, gridCell);
                        region.columnCount = userIndex;
                        if (!endsStream)
                        {
                            SearchState next = CreateRegion(label, -1, -1, gridCell);
                            next.visitedCount = 1;
                            SetDownstreamRegion(label, next.left);
                            next.rowCount = 1;
                            MarkRegionComplete(label);
                            labels.SetValue(x, y, next.left);
                        }
                    }
                    else if (endsStream)
                    {
                        AddCellToRegion(label, gridCell);
                    }
                }
                else if (neighbourCount == 1)
                {
                    int label = (int)labels.GetValue(x + RasterStrip.DeltaX[neighbourDirections[0]], y + RasterStrip.DeltaY[neighbourDirections[0]]);
                    AddCellToRegion(label, gridCell);
                    SearchState region = GetRegion(label);
                    labels.SetValue(x, y, label);
                    watersheds.SetValue(x, y, label);
                    orders.SetValue(x, y, neighbourOrders[0]);
                    if (isUserCell)
                    {
                        region.columnCount = userIndex;
                        if (!endsStream)
                        {
                            SearchState next = CreateRegion(label, -1, -1, gridCell);
                            next.visitedCount = region.visitedCount;
                            SetDownstreamRegion(label, next.left);
                            next.rowCount = region.rowCount;
                            MarkRegionComplete(label);
                            labels.SetValue(x, y, next.left);
                        }
                    }
                }
                else if (neighbourCount > 1)
                {
                    // Two bubble passes are enough to move the two largest orders, with their
                    // directions, to the last two slots; the order of the rest does not matter.
                    for (int j = 0; j < 2; j++)
                    {
                        for (int k = 0; k < neighbourCount - 1; k++)
                        {
                            if (neighbourOrders[k] > neighbourOrders[k + 1])
                            {
                                int swap = neighbourOrders[k];
                                neighbourOrders[k] = neighbourOrders[k + 1];
                                neighbourOrders[k + 1] = swap;
                                swap = neighbourDirections[k];
                                neighbourDirections[k] = neighbourDirections[k + 1];
                                neighbourDirections[k + 1] = swap;
                            }
                        }
                    }
                    int order;
                    // Stream order follows the Strahler rule: two equal highest orders give one
                    // more, otherwise the highest carries on. For example, 1 and 1 give 2, 2 and 1
                    // give 2, and 2, 2 and 1 give 3.
                    if (neighbourOrders[neighbourCount - 2] == neighbourOrders[neighbourCount - 1])
                    {
                        order = neighbourOrders[neighbourCount - 1] + 1;
                    }
                    else
                    {
                        order = neighbourOrders[neighbourCount - 1];
                    }
                    int firstLabel = (int)labels.GetValue(x + RasterStrip.DeltaX[neighbourDirections[neighbourCount - 1]], y + RasterStrip.DeltaY[neighbourDirections[neighbourCount - 1]]);
                    int secondLabel = (int)labels.GetValue(x + RasterStrip.DeltaX[neighbourDirections[neighbourCount - 2]], y + RasterStrip.DeltaY[neighbourDirections[neighbourCount - 2]]);
                    // The confluence cell closes both joining regions and starts the new one, so
                    // their conduits share an end point. Magnitude is the sum of the two largest
                    // tributaries' values.
                    AddCellToRegion(firstLabel, gridCell);
                    AddCellToRegion(secondLabel, gridCell);
                    SearchState region = CreateRegion(firstLabel, secondLabel, -1, gridCell);
                    region.visitedCount = order;
                    SetDownstreamRegion(firstLabel, region.left);
                    SetDownstreamRegion(secondLabel, region.left);
                    region.rowCount = GetRegionOrder(firstLabel) + GetRegionOrder(secondLabel);
                    MarkRegionComplete(firstLabel);
                    MarkRegionComplete(secondLabel);
                    // Further tributaries also get the confluence cell appended and are marked
                    // complete; the confluence cell is appended to the new region once for each.
                    for (int l = 2; l < neighbourCount; l++)
                    {
                        firstLabel = region.left;
                        secondLabel = (int)labels.GetValue(x + RasterStrip.DeltaX[neighbourDirections[neighbourCount - l - 1]], y + RasterStrip.DeltaY[neighbourDirections[neighbourCount - l - 1]]);
                        AddCellToRegion(firstLabel, gridCell);
                        AddCellToRegion(secondLabel, gridCell);
                        if (firstLabel != region.left)
                        {
                            MarkRegionComplete(firstLabel);
                        }
                        if (secondLabel != region.left)
                        {
                            MarkRegionComplete(secondLabel);
                        }
                    }
                    labels.SetValue(x, y, region.left);
                    watersheds.SetValue(x, y, region.left);
                    orders.SetValue(x, y, order);
                    if (isUserCell)
                    {
                        firstLabel = region.left;
                        AddCellToRegion(firstLabel, gridCell);
                        region.columnCount = userIndex;
                        if (!endsStream)
                        {
                            region = CreateRegion(firstLabel, -1, -1, gridCell);
                            region.visitedCount = order;
                            SetDownstreamRegion(firstLabel, region.left);
                            region.rowCount = GetRegionOrder(firstLabel);
                            labels.SetValue(x, y, region.left);
                        }
                    }
                    else if (endsStream)
                    {
                        firstLabel = region.left;
                        AddCellToRegion(firstLabel, gridCell);
                    }
                }
                // Counts down the downstream cell and queues it once all its upstream stream cells
                // are done; the bounds check keeps off-grid neighbours out of the queue.
                if (!isOutlet)
                {
                    pending.AddToCell(downX, downY, -1f);
                    if (pending.IsInBounds(downX, downY) && pending.GetValue(downX, downY) == 0f)
                    {
                        cell = default(Point);
                        cell.X = downX;
                        cell.Y = downY;
                        queue.Enqueue(cell);
                    }
                }
                counter++;
                if (counter > step)
                {
                    counter = 0;
                    formMain.IncrementProgress();
                }
            }
            done = true;
        }
        List<SearchState> regionList = GetRegions(out int regionTotal, out int cellTotal);
        SortedList<int, long> conduitIds = new SortedList<int, long>();
        bool layerExisted = true;
        TGIS_LayerVector conduitLayer = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        if (conduitLayer == null)
        {
            layerExisted = false;
            conduitLayer = new TGIS_LayerVector
            {
                Name = AppConstants.ObjectTypeNames[5]
            };
            formMain.RemoveLayerIfPresent(conduitLayer.Name);
            formMain.tgis_ViewerWnd_0.Add(conduitLayer);
            conduitLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(conduitLayer.Name);
            conduitLayer.DefaultShapeType = TGIS_ShapeType.Arc;
            conduitLayer.AddField("Name", TGIS_FieldType.String, 12, 0);
        }
        double tolerance = GetSmoothingTolerance(conduitLayer, cellWidth, true);
        // Region data per row: label, first and last index into the cell arrays, downstream label,
        // two upstream labels, order, user point index and magnitude. The cell arrays hold centre
        // coordinates and the flow length, cost and contributing area of each cell.
        if (regionTotal > 0 && cellTotal > 0)
        {
            int[][] regionData = new int[regionTotal][];
            for (int j = 0; j < regionTotal; j++)
            {
                regionData[j] = new int[9];
            }
            double[][] coordinates = new double[cellTotal][];
            for (int j = 0; j < cellTotal; j++)
            {
                coordinates[j] = new double[2];
            }
            float[][] cellValues = new float[cellTotal][];
            for (int j = 0; j < cellTotal; j++)
            {
                cellValues[j] = new float[3];
            }
            FillRegionArrays(regionList, regionData, coordinates, cellValues, flowDirection);
            step = regionTotal / 100;
            for (int j = 0; j < regionTotal; j++)
            {
                int first = regionData[j][1];
                int last = regionData[j][2];
                double[] xs = new double[last - first + 1];
                double[] ys = new double[last - first + 1];
                for (int k = first; k <= last; k++)
                {
                    xs[k - first] = coordinates[k][0];
                    ys[k - first] = coordinates[k][1];
                }
                int[] data = new int[9];
                for (int k = 0; k < 9; k++)
                {
                    data[k] = regionData[j][k];
                }
                TGIS_Shape shape = CreateConduitShape(conduitLayer, data, xs, ys, last - first + 1, out int regionId);
                if (shape != null)
                {
                    // On an existing conduit layer, shapes are recorded by label so they can be
                    // linked into the network below in label order; otherwise they are only
                    // smoothed.
                    if (layerExisted)
                    {
                        conduitIds.Add(regionId, shape.Uid);
                    }
                    else
                    {
                        TGIS_Shape smoothed = AppHelpers.SmoothShape(shape, 2, tolerance);
                        if (smoothed != null)
                        {
                            shape.CopyGeometry(smoothed);
                        }
                    }
                }
                counter++;
                if (counter > step)
                {
                    counter = 0;
                    formMain.IncrementProgress();
                }
            }
            if (layerExisted)
            {
                TGIS_ParamsSectionVector section = VectorLayerExtensions.GetOrCreateParamsSection(conduitLayer, $"{"TAG"} = '{ToolTag}'");
                section.Line.Style = TGIS_PenStyle.Dash;
                section.Line.Width = 40;
                section.Line.Color = TGIS_Color.Red;
                section.Line.OutlineWidth = 0;
            }
        }
        if (layerExisted)
        {
            TGIS_LayerVector junctionLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
            List<TField> elevationFields = LayerFieldConfig.GetFieldsByAttribute(junctionLayer, "InvertElev");
            List<TField> tagFields = LayerFieldConfig.GetFieldsByAttribute(junctionLayer, "TAG");
            double snapDistance = cellWidth * 1.2;
            StringBuilder lengthLog = new StringBuilder();
            List<TField> cachedFields = LayerFieldConfig.GetCachedFields(conduitLayer);
            formMain.SetProgressBar(Localizer2.GetLocalizedString("1892"), conduitIds.Count);
            step = conduitIds.Count / 100;
            int index = 0;
            formMain.tgis_ViewerWnd_0.Lock();
            if (string.IsNullOrEmpty(formMain.GetProject().IDPrefix[8].Prefix))
            {
                formMain.GetProject().IDPrefix[8].Prefix = "C";
            }
            foreach (KeyValuePair<int, long> item in conduitIds)
            {
                index++;
                TGIS_Shape shape = conduitLayer.GetShape(item.Value);
                shape = shape.MakeEditable();
                string key = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
                string text = key;
                // A label that already names a link gets a generated ID, and the rename is
                // recorded so the subcatchment with that label can still find its conduit.
                if (formMain.GetProject().FindAnyLink(key) != null)
                {
                    key = formMain.GetProject().GenerateId(8, false);
                    shape.SetField("Name", key);
                    channelRenames.Add(text, key);
                }
                ConnectConduit(junctionLayer, shape, snapDistance, tolerance, elevationFields, tagFields, userChannels, log);
                // A conduit is dropped when both ends snapped to one node or another tagged link
                // already joins the same nodes. Its label is then pointed at that node as outlet,
                // or at the existing duplicate link.
                bool nodesLinked = AreNodesLinked(shape, out string linkedNode);
                bool duplicate = TryFindDuplicateLink(shape, out string duplicateId);
                if (nodesLinked | duplicate)
                {
                    conduitLayer.Delete(shape.Uid);
                    if (channelRenames.ContainsKey(text))
                    {
                        channelRenames.Remove(text);
                    }
                    if (duplicate)
                    {
                        channelRenames[text] = duplicateId;
                    }
                    if (nodesLinked)
                    {
                        outletOverrides[text] = linkedNode;
                    }
                }
                else
                {
                    // Kept conduits get a project link tagged with ToolTag in both the shape field
                    // and the link data, then updated expression fields and length.
                    TLink link = formMain.gclass27_0.method_6(shape, 8, true, log, null);
                    formMain.SetShapeAttribute(shape, "TAG", ToolTag, false, null, false);
                    link.Data[4] = ToolTag;
                    ShapeExtensions.ApplyExpressionFields(shape, cachedFields);
                    ShapeMeasures.UpdateShapeLength(shape, lengthLog);
                }
                counter++;
                if (counter > step)
                {
                    counter = 0;
                    formMain.SetRange(index, 1);
                }
            }
            formMain.tgis_ViewerWnd_0.Unlock();
            formMain.RefreshViewer();
        }
        formMain.CloseBar();
        // The mode passed in decides how non-stream cells are filled; Delineate uses 1, which
        // copies labels downstream to upstream.
        AssignUpslopeCells(flowDirection, streams, watersheds, mode);
    }

    /// <summary>
    /// For every stream cell with flow data, stores how many neighbouring stream cells drain into
    /// it and queues the heads (count 0) in row-major order. Non-stream cells keep no-data in
    /// counts.
    /// </summary>
    private void InitializeUpstreamCounts(FloatGrid flowDirection, FloatGrid streams, FloatGrid counts, Queue<Point> queue)
    {
        int columns = streams.Columns();
        int rows = streams.Rows();
        int stepInterval = rows / 100;
        int stepCounter = 0;
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                if (streams.GetValue(j, i) > 0f && !flowDirection.IsNoData(j, i))
                {
                    int upstreamCount = 0;
                    for (int k = 1; k <= 8; k++)
                    {
                        int x = j + RasterStrip.DeltaX[k];
                        int y = i + RasterStrip.DeltaY[k];
                        if (flowDirection.IsFlowingInto(j, i, x, y) && streams.GetValue(x, y) > 0f)
                        {
                            upstreamCount++;
                        }
                    }
                    counts.SetValue(j, i, upstreamCount);
                    if (upstreamCount == 0)
                    {
                        Point point = default(Point);
                        point.X = j;
                        point.Y = i;
                        queue.Enqueue(point);
                    }
                }
            }
            stepCounter++;
            if (stepCounter > stepInterval)
            {
                stepCounter = 0;
                formMain.Step(i);
            }
        }
    }

    /// <summary>
    /// Fills non-stream cells outward from the streams. Cells draining straight into a stream cell
    /// are queued; every other non-stream cell is marked as waiting and cleared in the output. Each
    /// processed cell takes the value of the cell it drains to in mode 1, or 1 in mode 0, and then
    /// releases the cells that drain into it. A waiting cell has only one downstream cell, so a
    /// single decrement frees it. In mode 0 stream cells are set to 1.
    /// </summary>
    private void AssignUpslopeCells(FloatGrid flowDirection, FloatGrid streams, FloatGrid output, int mode)
    {
        Queue<Point> queue = new Queue<Point>();
        int columns = streams.Columns();
        int rows = streams.Rows();
        formMain.SetProgressBar(Localizer2.GetLocalizedString("9048"), rows + 100);
        FloatGrid remaining = new FloatGrid(flowDirection, NoDataValue);
        int step = rows / 100;
        int counter = 0;
        for (int y = 0; y < rows; y++)
        {
            for (int x = 0; x < columns; x++)
            {
                if (flowDirection.IsNoData(x, y))
                {
                    continue;
                }
                if (!streams.IsNoData(x, y) && streams.GetValue(x, y) >= 1f)
                {
                    if (mode == 0)
                    {
                        output.SetValue(x, y, 1f);
                    }
                    continue;
                }
                int direction = (int)flowDirection.GetValue(x, y);
                // Cells whose direction code is 0 or negative are never queued in this first pass.
                if (direction > 0)
                {
                    int nx = x + RasterStrip.DeltaX[direction];
                    int ny = y + RasterStrip.DeltaY[direction];
                    if (!streams.IsInside(nx, ny))
                    {
                        continue;
                    }
                    if (!streams.IsNoData(nx, ny) && streams.GetValue(nx, ny) >= 1f)
                    {
                        remaining.SetValue(x, y, 0f);
                        Point item = default(Point);
                        item.X = x;
                        item.Y = y;
                        queue.Enqueue(item);
                    }
                    else
                    {
                        remaining.SetValue(x, y, 1f);
                        output.ClearCell(x, y);
                    }
                }
            }
            counter++;
            if (counter > step)
            {
                counter = 0;
                formMain.Step(y);
            }
        }
        bool done = false;
        while (!done)
        {
            step = queue.Count / 100;
            while (queue.Count != 0)
            {
                Point point = queue.Dequeue();
                int x = point.X;
                int y = point.Y;
                int direction = (int)flowDirection.GetValue(x, y);
                if (direction >= 0)
                {
                    int nx = x + RasterStrip.DeltaX[direction];
                    int ny = y + RasterStrip.DeltaY[direction];
                    if (mode > 0)
                    {
                        output.SetValue(x, y, output.GetValue(nx, ny));
                    }
                    else
                    {
                        output.SetValue(x, y, 1f);
                    }
                    for (int n = 1; n <= 8; n++)
                    {
                        nx = x + RasterStrip.DeltaX[n];
                        ny = y + RasterStrip.DeltaY[n];
                        if (flowDirection.IsFlowingInto(x, y, nx, ny))
                        {
                            remaining.AddToCell(nx, ny, -1f);
                            if (remaining.IsInBounds(nx, ny) && remaining.GetValue(nx, ny) == 0f)
                            {
                                point = default(Point);
                                point.X = nx;
                                point.Y = ny;
                                queue.Enqueue(point);
                            }
                        }
                    }
                    counter++;
                    if (counter > step)
                    {
                        counter = 0;
                        formMain.IncrementProgress();
                    }
                }
            }
            // After the queue empties, cells in the first and last rows are queued again when
            // remaining reads 0 there and nonzero in the row just outside the grid; the pass
            // repeats until that adds nothing.
            for (int x = 0; x < columns; x++)
            {
                if (remaining.GetValue(x, -1) != 0f && remaining.GetValue(x, 0) == 0f)
                {
                    Point item = default(Point);
                    item.X = x;
                    item.Y = 0;
                    queue.Enqueue(item);
                }
                if (remaining.GetValue(x, rows) != 0f && remaining.GetValue(x, rows - 1) == 0f)
                {
                    Point item = default(Point);
                    item.X = x;
                    item.Y = rows - 1;
                    queue.Enqueue(item);
                }
            }
            done = queue.Count == 0;
        }
        formMain.CloseBar();
    }

    /// <summary>
    /// Fills lengths with the distance along the stream from each stream cell to the end of its
    /// stream. Stream ends, whose downstream cell is not a stream, start at 0, and each cell
    /// upstream adds one step to its downstream neighbour's length. A cell is processed only after
    /// the one below it.
    /// </summary>
    private void ComputeFlowLengths(FloatGrid lengths, FloatGrid flowDirection, FloatGrid streams)
    {
        Queue<Point> queue = new Queue<Point>();
        double cellWidth = streams.CellWidth();
        double cellHeight = streams.CellHeight();
        double diagonal = Math.Sqrt(cellWidth * cellWidth + cellHeight * cellHeight);
        FloatGrid remaining = new FloatGrid(flowDirection, NoDataValue);
        int columns = streams.Columns();
        int rows = streams.Rows();
        try
        {
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    if (!streams.IsNoData(j, i) && !(streams.GetValue(j, i) <= 0f) && !flowDirection.IsNoData(j, i))
                    {
                        int cellDirection = (int)flowDirection.GetValue(j, i);
                        if (cellDirection >= 0 && cellDirection < 9)
                        {
                            int downX = j + RasterStrip.DeltaX[cellDirection];
                            int downY = i + RasterStrip.DeltaY[cellDirection];
                            if (!streams.IsNoData(downX, downY) && !(streams.GetValue(downX, downY) <= 0f) && !flowDirection.IsNoData(downX, downY))
                            {
                                remaining.SetValue(j, i, 1f);
                            }
                            else
                            {
                                remaining.SetValue(j, i, 0f);
                                Point item = default(Point);
                                item.X = j;
                                item.Y = i;
                                queue.Enqueue(item);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        bool done = false;
        while (!done)
        {
            while (queue.Count != 0)
            {
                Point point = queue.Dequeue();
                int x = point.X;
                int y = point.Y;
                int direction = (int)flowDirection.GetValue(x, y);
                double length = 0.0;
                if (direction > 0 && direction < RasterStrip.DeltaX.Length)
                {
                    int nextX = x + RasterStrip.DeltaX[direction];
                    int nextY = y + RasterStrip.DeltaY[direction];
                    if (!lengths.IsNoData(nextX, nextY))
                    {
                        length += lengths.GetValue(nextX, nextY);
                        // Codes 1 and 5 add the cell width, codes 3 and 7 add the cell height, and
                        // even codes add the diagonal. On a 2 × 2 grid the diagonal is 2.828, so a
                        // cell one straight and one diagonal step above a stream end gets 4.828.
                        if (direction == 1 || direction == 5)
                        {
                            length += cellWidth;
                        }
                        if (direction == 3 || direction == 7)
                        {
                            length += cellHeight;
                        }
                        if (direction % 2 == 0)
                        {
                            length += diagonal;
                        }
                    }
                }
                lengths.SetValue(x, y, (float)length);
                for (int k = 1; k <= 8; k++)
                {
                    int upX = x + RasterStrip.DeltaX[k];
                    int upY = y + RasterStrip.DeltaY[k];
                    if (!flowDirection.IsFlowingInto(x, y, upX, upY) || streams.IsNoData(upX, upY) || !(streams.GetValue(upX, upY) > 0f))
                    {
                        continue;
                    }
                    remaining.AddToCell(upX, upY, -1f);
                    if (remaining.IsInBounds(upX, upY) && remaining.GetValue(upX, upY) == 0f)
                    {
                        Point item = default(Point);
                        item.X = upX;
                        item.Y = upY;
                        queue.Enqueue(item);
                    }
                }
            }
            // Same edge-row rescan as in AssignUpslopeCells, repeated until no cell is added.
            for (int column = 0; column < columns; column++)
            {
                if (remaining.GetValue(column, -1) != 0f && remaining.GetValue(column, 0) == 0f)
                {
                    Point item = default(Point);
                    item.X = column;
                    item.Y = 0;
                    queue.Enqueue(item);
                }
                if (remaining.GetValue(column, rows) != 0f && remaining.GetValue(column, rows - 1) == 0f)
                {
                    Point item = default(Point);
                    item.X = column;
                    item.Y = rows - 1;
                    queue.Enqueue(item);
                }
            }
            done = queue.Count == 0;
        }
    }

    /// <summary>
    /// Returns the first other tagged conduit that leaves this shape's inlet node and ends at its
    /// outlet node, reading both nodes from the shape's InletNode and OutletNode fields. False when
    /// either node is missing or none matches.
    /// </summary>
    private bool TryFindDuplicateLink(TGIS_Shape shape, out string duplicateId)
    {
        duplicateId = null;
        string value = AppHelpers.GetShapeFieldString(shape, "InletNode");
        TNode inlet = formMain.GetProject().FindNodeById(value);
        if (inlet == null)
        {
            return false;
        }
        value = AppHelpers.GetShapeFieldString(shape, "OutletNode");
        TNode outlet = formMain.GetProject().FindNodeById(value);
        if (outlet == null)
        {
            return false;
        }
        value = AppHelpers.GetShapeFieldString(shape, "Name");
        for (int index = 0; index < inlet.Links.Count; index++)
        {
            TLink link = inlet.Links[index];
            if (link.ObjType == 8 && !(link.Data[4] != ToolTag) && !(link.ID == value) && link.Node1 == inlet.ID && link.Node2 == outlet.ID)
            {
                duplicateId = link.ID;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Snaps a new conduit's ends to existing nodes or creates tagged junctions for them, then sets
    /// the InletNode and OutletNode fields. Node layers are searched in the order of object types
    /// 2, 1, 4 and 3. The outlet search goes on until it finds a node other than the inlet, and
    /// uses twice the snap distance in the type 2 layer. The line is then routed along a user
    /// channel when possible, otherwise smoothed, and finally its ends are swapped if the inlet is
    /// in the type 2 list.
    /// </summary>
    private void ConnectConduit(TGIS_LayerVector junctionLayer, TGIS_Shape conduit, double snapDistance, double tolerance, List<TField> elevationFields, List<TField> tagFields, TGIS_LayerVector userChannels, StringBuilder log)
    {
        int[] nodeTypes = new int[4] { 2, 1, 4, 3 };
        string inletId = "";
        string outletId = "";
        bool inletFound = false;
        bool outletFound = false;
        TGIS_Point inletPoint = default(TGIS_Point);
        TGIS_Point outletPoint = default(TGIS_Point);
        TGIS_Shape shape;
        for (int i = 0; i < nodeTypes.Length; i++)
        {
            TGIS_LayerVector nodeLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[nodeTypes[i]]);
            if (nodeLayer == null)
            {
                // A missing node layer is only logged; the search continues with the next type.
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2628"), AppConstants.ObjectTypeNames[nodeTypes[i]]));
                continue;
            }
            if (inletId == "")
            {
                inletPoint = conduit.GetPoint(0, 0);
                shape = nodeLayer.Locate(inletPoint, snapDistance, false);
                if (shape != null)
                {
                    inletId = ShapeExtensions.GetName(shape);
                    inletFound = true;
                    inletPoint = shape.GetPoint(0, 0);
                }
            }
            if (outletId == "" || AppHelpers.EqualsIgnoreCaseTrimmed(inletId, outletId))
            {
                int index = conduit.GetNumPoints() - 1;
                outletPoint = conduit.GetPoint(0, index);
                if (nodeTypes[i] == 2)
                {
                    shape = nodeLayer.Locate(outletPoint, snapDistance * 2.0, false);
                }
                else
                {
                    shape = nodeLayer.Locate(outletPoint, snapDistance, false);
                }
                if (shape != null)
                {
                    outletId = ShapeExtensions.GetName(shape);
                    outletFound = true;
                    outletPoint = shape.GetPoint(0, 0);
                }
            }
            if (inletId != "" && outletId != "" && !AppHelpers.EqualsIgnoreCaseTrimmed(inletId, outletId))
            {
                break;
            }
        }
        int numPoints = conduit.GetNumPoints();
        TGIS_Point[] points = new TGIS_Point[numPoints];
        for (int pointIndex = 0; pointIndex < numPoints; pointIndex++)
        {
            points[pointIndex] = conduit.GetPoint(0, pointIndex);
        }
        TGIS_Point start = points[0];
        TGIS_Point end = points[points.Length - 1];
        // Found ends are moved onto their node's location before the line is used further.
        if (inletFound || outletFound)
        {
            if (inletFound)
            {
                points[0] = inletPoint;
                start = inletPoint;
            }
            if (outletFound)
            {
                points[numPoints - 1] = outletPoint;
                end = outletPoint;
            }
            AppHelpers.SetShapePoints(conduit, points);
        }
        TGIS_Point[] nodePoint = new TGIS_Point[1];
        TGIS_Point location;
        // No node at the start: the point is moved onto a nearby user channel when one is within
        // snap distance, and a new tagged junction is created there with its invert taken from the
        // DEM elevation at that point.
        if (!inletFound)
        {
            location = conduit.GetPoint(0, 0);
            if (userChannels != null)
            {
                location = ShapeExtensions.FindSnapPoint(userChannels.Locate(location, snapDistance, false), location, snapDistance, out bool snapped, out double snapDistanceFound);
                if (snapped && snapDistanceFound > 0.0)
                {
                    points[0] = location;
                    start = location;
                    AppHelpers.SetShapePoints(conduit, points);
                }
            }
            nodePoint[0] = location;
            shape = AppHelpers.CreateShapeFromArray(junctionLayer, nodePoint);
            TBaseNode node = formMain.gclass27_0.method_10(shape, 4, true, true);
            inletId = node.ID;
            if (demLayer != null && VectorLayerExtensions.TryGetPixelValue(demLayer, nodePoint[0], out double elevation))
            {
                formMain.SetShapeAttribute(shape, "InvertElev", elevation, false, elevationFields, false);
                node.Data[7] = AppHelpers.GetShapeFieldString(shape, "InvertElev");
            }
            inletFound = inletId != null;
            formMain.shapeNameIndexes[1].Register(shape, inletId);
            formMain.SetShapeAttribute(shape, "TAG", ToolTag, false, tagFields, false);
            node.Data[4] = ToolTag;
        }
        if (!outletFound)
        {
            int numPoints2 = conduit.GetNumPoints();
            location = conduit.GetPoint(0, numPoints2 - 1);
            if (userChannels != null)
            {
                location = ShapeExtensions.FindSnapPoint(userChannels.Locate(location, snapDistance, false), location, snapDistance, out bool snapped, out double snapDistanceFound);
                if (snapped && snapDistanceFound > 0.0)
                {
                    points[points.Length - 1] = location;
                    end = location;
                    AppHelpers.SetShapePoints(conduit, points);
                }
            }
            nodePoint[0] = location;
            shape = AppHelpers.CreateShapeFromArray(junctionLayer, nodePoint);
            TBaseNode node2 = formMain.gclass27_0.method_10(shape, 4, true, true);
            outletId = node2.ID;
            if (demLayer != null && VectorLayerExtensions.TryGetPixelValue(demLayer, nodePoint[0], out double elevation2))
            {
                formMain.SetShapeAttribute(shape, "InvertElev", elevation2, false, elevationFields, false);
                node2.Data[7] = AppHelpers.GetShapeFieldString(shape, "InvertElev");
            }
            outletFound = outletId != null;
            formMain.shapeNameIndexes[1].Register(shape, outletId);
            formMain.SetShapeAttribute(shape, "TAG", ToolTag, false, tagFields, false);
            node2.Data[4] = ToolTag;
        }
        if (inletFound)
        {
            formMain.SetShapeAttribute(conduit, "InletNode", inletId, false, null, false);
        }
        if (outletFound)
        {
            formMain.SetShapeAttribute(conduit, "OutletNode", outletId, false, null, false);
        }
        // Routing along a user channel replaces the geometry, so smoothing happens only when
        // routing fails.
        if (!TrySnapToUserChannels(conduit, userChannels, snapDistance, start, end))
        {
            TGIS_Shape smoothed = AppHelpers.SmoothShape(conduit, 2, tolerance);
            if (smoothed != null)
            {
                conduit.CopyGeometry(smoothed);
            }
        }
        EnsureOutfallDownstream(conduit);
    }

    /// <summary>
    /// When the inlet node is in project list 5, the one paired with the layer of object type 2
    /// searched first in ConnectConduit, the InletNode and OutletNode values are swapped. Only the
    /// fields change; the vertex order stays as it was.
    /// </summary>
    private void EnsureOutfallDownstream(TGIS_Shape conduit)
    {
        string inletId = AppHelpers.GetShapeFieldString(conduit, "InletNode");
        if (formMain.GetProject().Lists[5].ContainsKey(inletId))
        {
            string outletId = AppHelpers.GetShapeFieldString(conduit, "OutletNode");
            formMain.SetShapeAttribute(conduit, "InletNode", outletId, false, null, false);
            formMain.SetShapeAttribute(conduit, "OutletNode", inletId, false, null, false);
        }
    }

    /// <summary>
    /// Tries to route a conduit along user channel lines found within snapDistance of its extent.
    /// Channel parts that run along the conduit, as judged by IsAlongChannel, are unioned and
    /// traced from start to end. If that fails and more than two parts were found, all of them are
    /// merged by ShapeMerger and traced again. Returns false on any exception or when nothing
    /// matches.
    /// </summary>
    private bool TrySnapToUserChannels(TGIS_Shape conduit, TGIS_LayerVector userChannels, double snapDistance, TGIS_Point start, TGIS_Point end)
    {
        try
        {
            if (userChannels != null && conduit != null)
            {
                if (userChannels == conduit.Layer)
                {
                    return false;
                }
                TGIS_Extent extent = conduit.Extent;
                extent.XMax += snapDistance;
                extent.XMin -= snapDistance;
                extent.YMax += snapDistance;
                extent.YMin -= snapDistance;
                List<long> channelIds = VectorLayerExtensions.GetShapeIdsInExtent(userChannels, extent);
                TGIS_Shape combined = null;
                List<TGIS_Point>[] parts;
                List<TGIS_Shape> arcs = new List<TGIS_Shape>();
                for (int i = 0; i < channelIds.Count; i++)
                {
                    TGIS_Shape shape = userChannels.GetShape(channelIds[i]);
                    shape = shape.MakeEditable();
                    if (shape.GetNumParts() > 1)
                    {
                        parts = AppHelpers.GetShapeParts(shape);
                        for (int j = 0; j < parts.Length; j++)
                        {
                            TGIS_ShapeArc arc = new TGIS_ShapeArc();
                            AppHelpers.SetShapePoints(arc, parts[j].ToArray());
                            arcs.Add(arc);
                            if (!IsAlongChannel(arc, conduit, snapDistance))
                            {
                                continue;
                            }
                            if (combined == null)
                            {
                                combined = arc;
                                continue;
                            }
                            // A failed union ends the scan of this shape's parts; the outer loop
                            // goes on with the next shape.
                            combined = combined.Union(arc, true);
                            if (combined == null)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        TGIS_ShapeArc arc = new TGIS_ShapeArc();
                        arc.CopyGeometry(shape);
                        arcs.Add(arc);
                        if (!IsAlongChannel(arc, conduit, snapDistance))
                        {
                            continue;
                        }
                        if (combined == null)
                        {
                            combined = arc;
                        }
                        else
                        {
                            combined = combined.Union(arc, true);
                            if (combined == null)
                            {
                                break;
                            }
                        }
                    }
                }
                if (combined == null)
                {
                    return false;
                }
                if (TryTraceAlongChannel(combined, conduit, snapDistance, start, end))
                {
                    return true;
                }
                if (arcs.Count > 2)
                {
                    ShapeMerger merger = new ShapeMerger();
                    combined = merger.Merge(arcs, snapDistance, start, end);
                    return TryTraceAlongChannel(combined, conduit, snapDistance, start, end);
                }
                return false;
            }
            return false;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Cuts the section of a channel between the points nearest start and end and makes it the
    /// conduit's geometry. Only the first part to which both points snap is used. When end lies
    /// before start along the part, the part is reversed and both distances mirrored: length 100
    /// with start at 70 and end at 20 becomes 30 and 80, a 50-unit section. The section's ends are
    /// set to start and end exactly, or they are added when farther than snapDistance.
    /// </summary>
    private bool TryTraceAlongChannel(TGIS_Shape channel, TGIS_Shape conduit, double snapDistance, TGIS_Point start, TGIS_Point end)
    {
        if (channel == null)
        {
            return false;
        }
        List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(channel);
        TGIS_ShapeArc arc = new TGIS_ShapeArc();
        TGIS_Point snappedStart = default(TGIS_Point);
        TGIS_Point snappedEnd = default(TGIS_Point);
        int partIndex = -1;
        for (int i = 0; i < parts.Length; i++)
        {
            AppHelpers.SetShapePoints(arc, parts[i].ToArray());
            snappedStart = ShapeExtensions.FindSnapPoint(arc, start, snapDistance, out bool found, out double _);
            if (!found)
            {
                continue;
            }
            snappedEnd = ShapeExtensions.FindSnapPoint(arc, end, snapDistance, out found, out double _);
            if (found)
            {
                partIndex = i;
                break;
            }
        }
        if (partIndex < 0)
        {
            return false;
        }
        int invert = 2;
        int endFlag = 0;
        double distance = 0.0;
        double startDistance = arc.GetDistanceOnLine(snappedStart, ref invert, ref endFlag, ref distance);
        double endDistance = arc.GetDistanceOnLine(snappedEnd, ref invert, ref endFlag, ref distance);
        List<TGIS_Point> partPoints = parts[partIndex];
        if (endDistance < startDistance)
        {
            distance = arc.Length();
            startDistance = distance - startDistance;
            endDistance = distance - endDistance;
            partPoints.Reverse();
        }
        TGIS_Point current = partPoints[0];
        int next = 1;
        // The first call is made only to move current and next to startDistance; the second
        // returns the following stretch, with endDistance now holding the section length.
        FormShapeSplit.SplitPolyline(partPoints, ref current, startDistance, ref next);
        endDistance -= startDistance;
        List<TGIS_Point> section = FormShapeSplit.SplitPolyline(partPoints, ref current, endDistance, ref next);
        if (section != null && section.Count > 1)
        {
            distance = TGIS_Utils.GisPoint2Point(start, section[0]);
            if (distance > snapDistance)
            {
                section.Insert(0, start);
            }
            else
            {
                section[0] = start;
            }
            distance = TGIS_Utils.GisPoint2Point(end, section[section.Count - 1]);
            if (distance > snapDistance)
            {
                section.Add(end);
            }
            else
            {
                section[section.Count - 1] = end;
            }
            AppHelpers.SetShapePoints(conduit, section.ToArray());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Decides whether a channel arc runs alongside the conduit. If an end of each lies within
    /// snapDistance of the other's, it is enough that the opposite ends also meet or that one of
    /// them projects onto the other line. With no shared end, at least two of the four end points
    /// must project onto the inside of the other line, past 0 and short of its length.
    /// </summary>
    private bool IsAlongChannel(TGIS_ShapeArc arc, TGIS_Shape conduit, double snapDistance)
    {
        int num = 0;
        double distance = 0.0;
        TGIS_Point[] endPoints = new TGIS_Point[4];
        endPoints[0] = arc.GetPoint(0, 0);
        int numPoints = arc.GetNumPoints();
        endPoints[1] = arc.GetPoint(0, numPoints - 1);
        endPoints[2] = conduit.GetPoint(0, 0);
        numPoints = conduit.GetNumPoints();
        endPoints[3] = conduit.GetPoint(0, numPoints - 1);
        TGIS_Point point;
        if (TGIS_Utils.GisPoint2Point(endPoints[0], endPoints[2]) < snapDistance)
        {
            if (TGIS_Utils.GisPoint2Point(endPoints[1], endPoints[3]) < snapDistance)
            {
                return true;
            }
            point = endPoints[1];
            if (TryGetDistanceAlong(point, conduit, snapDistance, out distance) && distance > 0.0)
            {
                return true;
            }
            point = endPoints[3];
            if (TryGetDistanceAlong(point, arc, snapDistance, out distance) && distance > 0.0)
            {
                return true;
            }
            return false;
        }
        if (TGIS_Utils.GisPoint2Point(endPoints[0], endPoints[3]) < snapDistance)
        {
            if (TGIS_Utils.GisPoint2Point(endPoints[1], endPoints[2]) < snapDistance)
            {
                return true;
            }
            point = endPoints[1];
            if (TryGetDistanceAlong(point, conduit, snapDistance, out distance) && distance > 0.0)
            {
                return true;
            }
            point = endPoints[2];
            if (TryGetDistanceAlong(point, arc, snapDistance, out distance) && distance > 0.0)
            {
                return true;
            }
            return false;
        }
        if (TGIS_Utils.GisPoint2Point(endPoints[1], endPoints[3]) < snapDistance)
        {
            point = endPoints[0];
            if (TryGetDistanceAlong(point, conduit, snapDistance, out distance) && distance > 0.0)
            {
                return true;
            }
            point = endPoints[2];
            if (TryGetDistanceAlong(point, arc, snapDistance, out distance) && distance > 0.0)
            {
                return true;
            }
            return false;
        }
        if (TGIS_Utils.GisPoint2Point(endPoints[1], endPoints[2]) < snapDistance)
        {
            point = endPoints[0];
            if (TryGetDistanceAlong(point, conduit, snapDistance, out distance) && distance > 0.0)
            {
                return true;
            }
            point = endPoints[3];
            if (TryGetDistanceAlong(point, arc, snapDistance, out distance) && distance > 0.0)
            {
                return true;
            }
            return false;
        }
        point = endPoints[0];
        double length = conduit.Length();
        if (TryGetDistanceAlong(point, conduit, snapDistance, out distance) && distance > 0.0 && distance < length)
        {
            num++;
        }
        point = endPoints[1];
        if (TryGetDistanceAlong(point, conduit, snapDistance, out distance) && distance > 0.0 && distance < length)
        {
            num++;
            if (num == 2)
            {
                return true;
            }
        }
        point = endPoints[2];
        bool found = TryGetDistanceAlong(point, arc, snapDistance, out distance);
        length = arc.Length();
        if (found && distance > 0.0 && distance < length)
        {
            num++;
            if (num == 2)
            {
                return true;
            }
        }
        point = endPoints[3];
        if (TryGetDistanceAlong(point, arc, snapDistance, out distance) && distance > 0.0 && distance < length)
        {
            num++;
        }
        return num > 1;
    }

    /// <summary>
    /// Returns how far along the shape a point lies when the point is within snapDistance of it:
    /// through the library's snap point, or else by projecting onto the line and checking the
    /// distance to that position. Returns false otherwise, and also when anything throws, including
    /// when the shape is not an arc.
    /// </summary>
    private bool TryGetDistanceAlong(TGIS_Point point, TGIS_Shape shape, double snapDistance, out double distance)
    {
        distance = 0.0;
        try
        {
            if (shape != null)
            {
                shape = shape.MakeEditable();
                TGIS_ShapeArc arc = (TGIS_ShapeArc)shape;
                distance = snapDistance;
                TGIS_Point snapPoint = shape.GetSnapPoint(point, snapDistance, ref distance);
                int invert;
                int end;
                double along;
                if (distance < snapDistance)
                {
                    invert = 2;
                    end = 0;
                    distance = 0.0;
                    distance = arc.GetDistanceOnLine(snapPoint, ref invert, ref end, ref distance);
                    return true;
                }
                invert = 2;
                end = 0;
                distance = shape.Distance(point, 0.0);
                along = arc.GetDistanceOnLine(point, ref invert, ref end, ref distance);
                TGIS_Point pointOnLine = arc.GetPointOnLine(along, 0.0);
                distance = TGIS_Utils.GisPoint2Point(pointOnLine, point);
                if (distance < snapDistance)
                {
                    distance = along;
                    return true;
                }
            }
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Builds a conduit polyline from the cell centres of one region, in the order the cells were
    /// collected, upstream to downstream; the two reversals cancel. A single-cell region gets its
    /// point twice so the line has two vertices. The Name field is set to the region label, which
    /// is also returned.
    /// </summary>
    private TGIS_Shape CreateConduitShape(TGIS_LayerVector layer, int[] regionData, double[] xs, double[] ys, int count, out int regionId)
    {
        int pointCount = ((count >= 2) ? count : 2);
        double[] pointXs = new double[pointCount];
        double[] pointYs = new double[pointCount];
        double firstX = xs[0];
        double firstY = ys[0];
        double totalLength = 0.0;
        double lastX = firstX;
        double lastY = firstY;
        for (int i = 0; i < count; i++)
        {
            double x = xs[i];
            double y = ys[i];
            int reversedIndex = count - (i + 1);
            pointXs[reversedIndex] = x;
            pointYs[reversedIndex] = y;
            double stepLength = Math.Sqrt((x - lastX) * (x - lastX) + (y - lastY) * (y - lastY));
            if (stepLength > 0.0)
            {
                totalLength += stepLength;
                lastX = x;
                lastY = y;
            }
        }
        if (count < 2)
        {
            pointXs[1] = pointXs[0];
            pointYs[1] = pointYs[0];
        }
        List<TGIS_Point> points = new List<TGIS_Point>();
        for (int i = pointCount - 1; i >= 0; i--)
        {
            points.Add(new TGIS_Point(pointXs[i], pointYs[i]));
        }
        TGIS_Shape shape = AppHelpers.CreateShapeFromList(layer, points);
        regionId = regionData[0];
        shape.SetField("Name", regionId);
        return shape;
    }

    /// <summary>
    /// Returns all regions with their count and the total number of cells they hold, which sizes
    /// the arrays filled by FillRegionArrays.
    /// </summary>
    private List<SearchState> GetRegions(out int regionTotal, out int cellTotal)
    {
        regionTotal = regions.GetCount();
        cellTotal = 0;
        List<SearchState> list = regions.GetValues();
        foreach (SearchState item in list)
        {
            cellTotal += item.stepCount;
        }
        return list;
    }

    /// <summary>
    /// Writes each region's data row and its cells into the shared arrays, giving each region the
    /// next contiguous block of cell indices. It empties each region's pendingCells queue, so it
    /// can be called only once per BuildWatersheds run. Contributing area is accumulation times the
    /// cell area.
    /// </summary>
    private void FillRegionArrays(List<SearchState> regionList, int[][] regionData, double[][] coordinates, float[][] cellValues, FloatGrid grid)
    {
        int regionIndex = 0;
        int cellIndex = 0;
        if (regions.GetCount() == 0)
        {
            return;
        }
        int nextFirst = 0;
        foreach (SearchState item in regionList)
        {
            regionData[regionIndex][0] = item.left;
            regionData[regionIndex][1] = nextFirst;
            regionData[regionIndex][2] = nextFirst + item.stepCount - 1;
            nextFirst = regionData[regionIndex][2] + 1;
            regionData[regionIndex][3] = item.bottom;
            regionData[regionIndex][4] = item.top;
            regionData[regionIndex][5] = item.right;
            regionData[regionIndex][6] = item.visitedCount;
            regionData[regionIndex][7] = item.columnCount;
            regionData[regionIndex][8] = item.rowCount;
            float cellArea = (float)(grid.CellWidth() * grid.CellHeight());
            for (int i = 0; i < item.stepCount; i++)
            {
                GridCell2 cell = item.pendingCells.Dequeue();
                grid.CellCenter(cell.column, cell.row, ref coordinates[cellIndex][0], ref coordinates[cellIndex][1]);
                cellValues[cellIndex][0] = cell.weight;
                cellValues[cellIndex][1] = cell.cost;
                cellValues[cellIndex][2] = cell.priority * cellArea;
                cellIndex++;
            }
            regionIndex++;
        }
    }

    /// <summary>
    /// Magnitude of a region, or 0 for an unknown label.
    /// </summary>
    private int GetRegionOrder(int label)
    {
        SearchState region = GetRegion(label);
        if (region == null)
        {
            return 0;
        }
        return region.rowCount;
    }

    private void MarkRegionComplete(int label)
    {
        SearchState region = GetRegion(label);
        if (region != null)
        {
            region.isComplete = true;
        }
    }

    /// <summary>
    /// Returns the region for a label, or null when none was created with it; the helpers below
    /// skip unknown labels.
    /// </summary>
    private SearchState GetRegion(int label)
    {
        if (regions.TryGetValue(label, out SearchState region))
        {
            return region;
        }
        return null;
    }

    private void SetDownstreamRegion(int label, int downstreamLabel)
    {
        SearchState region = GetRegion(label);
        if (region != null)
        {
            region.bottom = downstreamLabel;
        }
    }

    /// <summary>
    /// Appends a cell to a region and raises its cell count; minimumDistance takes the cost of the
    /// last cell added.
    /// </summary>
    private void AddCellToRegion(int label, GridCell2 cell)
    {
        SearchState region = GetRegion(label);
        if (region != null)
        {
            region.stepCount++;
            region.pendingCells.Enqueue(cell);
            region.minimumDistance = cell.cost;
        }
    }

    /// <summary>
    /// Captures a cell's position and values at creation time. A null cost grid leaves cost at 0;
    /// priority and weight grids must not be null.
    /// </summary>
    private GridCell2 CreateCell(FloatGrid costGrid, FloatGrid priorityGrid, FloatGrid weightGrid, int x, int y)
    {
        GridCell2 result = default(GridCell2);
        result.column = x;
        result.row = y;
        if (costGrid != null)
        {
            result.cost = costGrid.GetValue(x, y);
        }
        result.priority = priorityGrid.GetValue(x, y);
        result.weight = weightGrid.GetValue(x, y);
        return result;
    }

    /// <summary>
    /// Creates a region under the next label (regionCount + 1) holding one cell, with order 1,
    /// magnitude 1, no user point and the given neighbour labels, and registers it.
    /// </summary>
    private SearchState CreateRegion(int firstUpstream, int secondUpstream, int downstream, GridCell2 cell)
    {
        SearchState region = new SearchState();
        region.left = regionCount + 1;
        regionCount = region.left;
        region.top = firstUpstream;
        region.right = secondUpstream;
        region.bottom = downstream;
        region.pendingCells.Enqueue(cell);
        region.stepCount = 1;
        region.threshold = cell.cost;
        region.minimumDistance = cell.cost;
        region.visitedCount = 1;
        region.isComplete = false;
        region.rowCount = 1;
        region.maximumDistance = 0.0;
        region.columnCount = -1;
        RegisterRegion(region);
        return region;
    }

    /// <summary>
    /// Adds a region under its label; a label already present is left as it is.
    /// </summary>
    private void RegisterRegion(SearchState region)
    {
        if (region != null && !regions.ContainsKey(region.left))
        {
            regions.Add(region.left, region);
        }
    }

    private void ResetRegions()
    {
        regions = new OverflowDictionary<int, SearchState>();
    }

    /// <summary>
    /// Caches the conduit layer's numeric field names and read-only field map, which the conduit
    /// union calls need later.
    /// </summary>
    private void CacheFieldInfo(TGIS_LayerVector layer)
    {
        numericFieldNames = LayerUtils.GetNumericFieldNames(layer);
        fieldMap = FieldCatalog.GetReadOnlyFields(layer);
    }

	/// <summary>
	/// Removes the output of earlier runs: tagged conduits, then divider junctions between user
	/// conduits (merging those conduits) and leftover tagged junctions, then tagged subcatchments.
	/// With restoreEdits it also offers to bring back subcatchments saved in the edits layer. The
	/// UI is refreshed at the end, and errors are shown in a dialog.
	/// </summary>
	internal void RebuildNetwork(bool restoreEdits)
	{
		formMain = AppContext.MainForm;
		try
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
			CacheFieldInfo(layer);
			RemoveToolShapes(layer);
			formMain.gclass34_0.PrepareProject();
			MergeDividerConduits(true);
			layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
			RemoveToolShapes(layer);
			if (restoreEdits)
			{
				RestoreEditedSubcatchments();
			}
			formMain.layerCtrl.gclass283_0.RefreshGallery();
			formMain.RefreshStableView();
			formMain.RefreshViewer();
			formMain.RefreshAttributesAsync();
			formMain.RefreshStatusSafe(true);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// After the user confirms, copies every shape of the edits layer back into the subcatchment
	/// layer with its attributes, registers it through gclass27_0.method_13, and deletes it from
	/// the edits layer. Returns without asking when either layer is missing or empty.
	/// </summary>
	private void RestoreEditedSubcatchments()
	{
		FormMain mainForm = AppContext.MainForm;
		TGIS_LayerVector subcatchmentLayer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		if (subcatchmentLayer == null)
		{
			return;
		}
		string editsLayerName = Localizer2.GetLocalizedString("7646") + AppConstants.WordSpacing() + subcatchmentLayer.Caption;
		TGIS_LayerVector editsLayer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(editsLayerName);
		if (editsLayer == null)
		{
			return;
		}
		List<long> ids = AppHelpers.GetAllShapeIds(editsLayer);
		if (ids.Count == 0)
		{
			return;
		}
		if (DlgResult.Yes != FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("8845"), MessageButtons.YesNo, MessageBoxIcon.Question))
		{
			return;
		}
		for (int i = 0; i < ids.Count; i++)
		{
			TGIS_Shape shape = editsLayer.GetShape(ids[i]);
			shape = shape.MakeEditable();
			TGIS_Shape added = subcatchmentLayer.AddShape(shape);
			VectorLayerExtensions.CopyShapeAttributes(subcatchmentLayer, shape, added);
			mainForm.gclass27_0.method_13(added, false, null, null);
			editsLayer.Delete(ids[i]);
		}
	}

	/// <summary>
	/// Deletes every tagged shape of a layer together with its name index entry and project object.
	/// The project list index is 3 plus the layer's index, which pairs subcatchments with list 3
	/// and conduits with list 8.
	/// </summary>
	private void RemoveToolShapes(TGIS_LayerVector layer)
	{
		FormMain mainForm = AppContext.MainForm;
		List<long> ids = VectorLayerExtensions.GetShapeIdsByExpression(layer, $"TAG='{ToolTag}'");
		if (ids.Count == 0)
		{
			return;
		}
		int layerIndex = mainForm.GetLayerNameIndex(layer.Name);
		int index = 3 + layerIndex;
		for (int i = 0; i < ids.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(ids[i]);
			shape = shape.MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			mainForm.shapeNameIndexes[layerIndex].Unregister(name);
			if (mainForm.GetProject().Lists[index].ContainsKey(name))
			{
				mainForm.GetProject().Lists[index].Remove(name);
			}
			layer.Delete(shape.Uid);
		}
	}

	/// <summary>
	/// Dissolves tagged junctions that sit between exactly two untagged conduits in series whose
	/// IDs share a common prefix. Those two conduits are unioned into one, the junction is removed,
	/// and its subcatchments are moved to the next node downstream. With removeOrphans, every other
	/// tagged junction whose links are all tagged conduits, or which has no links or no project
	/// node, is removed as well.
	/// </summary>
	private void MergeDividerConduits(bool removeOrphans)
	{
		FormMain mainForm = AppContext.MainForm;
		List<string> linkIds = new List<string>();
		TGIS_LayerVector junctionLayer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
		List<long> junctionIds = VectorLayerExtensions.GetShapeIdsByExpression(junctionLayer, $"TAG='{ToolTag}'");
		if (junctionIds.Count == 0)
		{
			return;
		}
		PcswmmVectorLayer conduitLayer = (PcswmmVectorLayer)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		Dictionary<string, int> fieldIndexes = FormShapeUnion.BuildFieldIndexMap();
		List<long> shapeIds = new List<long>();
		for (int i = 0; i < junctionIds.Count; i++)
		{
			TGIS_Shape shape = junctionLayer.GetShape(junctionIds[i]);
			shape = shape.MakeEditable();
			string junctionName = ShapeExtensions.GetName(shape);
			TNode node = mainForm.GetProject().FindNodeInList(4, junctionName);
			if (node == null || node.Links.Count != 2)
			{
				continue;
			}
			shapeIds.Clear();
			linkIds.Clear();
			linkIds.Add(node.Links[0].ID);
			linkIds.Add(node.Links[1].ID);
			if (!FormShapeUnion.TryGetCommonPrefix(linkIds, out string _))
			{
				continue;
			}
			// Series order is required: one link must end at the junction and the other start
			// there. Only untagged conduits are collected, so tagged ones never enter this merge.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[0].Node2, junctionName))
			{
				shape = mainForm.gclass27_0.method_64(node.Links[0].ID);
				if (shape == null)
				{
					continue;
				}
				if (AppHelpers.GetShapeFieldString(shape, "TAG") != ToolTag)
				{
					shapeIds.Add(shape.Uid);
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[1].Node1, junctionName))
				{
					shape = mainForm.gclass27_0.method_64(node.Links[1].ID);
					if (shape == null)
					{
						continue;
					}
					if (AppHelpers.GetShapeFieldString(shape, "TAG") != ToolTag && (shapeIds.Count == 0 || shape.Uid != shapeIds[0]))
					{
						shapeIds.Add(shape.Uid);
					}
				}
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[1].Node2, junctionName))
			{
				shape = mainForm.gclass27_0.method_64(node.Links[1].ID);
				if (shape == null)
				{
					continue;
				}
				if (AppHelpers.GetShapeFieldString(shape, "TAG") != ToolTag)
				{
					shapeIds.Add(shape.Uid);
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[0].Node1, junctionName))
				{
					shape = mainForm.gclass27_0.method_64(node.Links[0].ID);
					if (shape == null)
					{
						continue;
					}
					if (AppHelpers.GetShapeFieldString(shape, "TAG") != ToolTag && (shapeIds.Count == 0 || shape.Uid != shapeIds[0]))
					{
						shapeIds.Add(shape.Uid);
					}
				}
			}
			if (shapeIds.Count != 2)
			{
				continue;
			}
			try
			{
				conduitLayer.SuspendFieldEvents();
				shape = FormShapeUnion.UnionLinkShapes(conduitLayer, shapeIds, null, numericFieldNames, fieldIndexes, fieldMap, out TGIS_Shape _);
			}
			finally
			{
				conduitLayer.ResumeFieldEvents();
			}
			if (shape != null)
			{
				junctionLayer.Delete(junctionIds[i]);
				mainForm.shapeNameIndexes[1].Unregister(node.ID);
				mainForm.GetProject().Lists[4].Remove(node.ID);
				// Marks the junction as handled so the orphan pass below skips it.
				junctionIds[i] = -1L;
				ReassignSubcatchmentOutlets(node, mainForm.GetProject());
				for (int j = 0; j < shapeIds.Count; j++)
				{
					TLink link = mainForm.GetProject().FindLink(8, linkIds[j]);
					if (link != null)
					{
						link.RemoveFromNodes(mainForm.GetProject());
					}
					((TGIS_LayerVector)conduitLayer).Delete(shapeIds[j]);
					mainForm.shapeNameIndexes[5].Unregister(linkIds[j]);
					mainForm.GetProject().Lists[8].Remove(linkIds[j]);
				}
				shape = ((TGIS_LayerVector)conduitLayer).AddShape(shape);
				shape = shape.MakeEditable();
				mainForm.gclass27_0.method_6(shape, 8, false, null, null);
			}
		}
		if (!removeOrphans)
		{
			return;
		}
		for (int i = 0; i < junctionIds.Count; i++)
		{
			if (junctionIds[i] >= 0)
			{
				TGIS_Shape shape = junctionLayer.GetShape(junctionIds[i]);
				shape = shape.MakeEditable();
				string remainingName = ShapeExtensions.GetName(shape);
				TNode node2 = mainForm.GetProject().FindNodeInList(4, remainingName);
				if (node2 != null)
				{
					int linkIndex = 0;
					// Advances past tagged conduits; reaching the end means the junction has no
					// link of its own left to keep it.
					while (linkIndex < node2.Links.Count && node2.Links[linkIndex].ObjType == 8 && !(node2.Links[linkIndex].Data[4] != ToolTag))
					{
						linkIndex++;
					}
					if (linkIndex >= node2.Links.Count)
					{
						mainForm.shapeNameIndexes[1].Unregister(remainingName);
						mainForm.GetProject().Lists[4].Remove(remainingName);
						junctionLayer.Delete(shape.Uid);
					}
				}
				else
				{
					junctionLayer.Delete(shape.Uid);
				}
			}
		}
	}

    /// <summary>
    /// Moves every subcatchment draining to the node onto the downstream end of the node's first
    /// outgoing link, updating the project object and the shape's Outlet field. Nothing changes
    /// when the node has no such link or that end node is not found.
    /// </summary>
    private void ReassignSubcatchmentOutlets(TNode node, TProject project)
    {
        if (node == null || node.OutletSubcatchments == null || node.OutletSubcatchments.Count == 0)
        {
            return;
        }
        int linkIndex;
        TNode target = null;
        for (linkIndex = 0; linkIndex < node.Links.Count && node.Links[linkIndex].Node1 != node.ID; linkIndex++)
        {
        }
        if (linkIndex < node.Links.Count)
        {
            target = project.FindNodeById(node.Links[linkIndex].Node2);
        }
        if (target == null)
        {
            return;
        }
        for (linkIndex = 0; linkIndex < node.OutletSubcatchments.Count; linkIndex++)
        {
            target.AddOutletSubcatchment(node.OutletSubcatchments[linkIndex]);
            node.OutletSubcatchments[linkIndex].Data[6] = target.ID;
            TGIS_Shape shape = formMain.gclass27_0.method_55(node.OutletSubcatchments[linkIndex].ID);
            if (shape != null)
            {
                shape.SetField("Outlet", target.ID);
            }
        }
    }

    /// <summary>
    /// Turns the recorded layers back on, restores the coordinate system and extent when flagged,
    /// unlocks the viewer, refreshes, ends the loading state and resets the cursor. Errors are
    /// swallowed so the call cannot throw out of Delineate's finally block.
    /// </summary>
    private void RestoreViewState(ref DelineationState state)
    {
        try
        {
            foreach (string key in state.LayerIndices.Keys)
            {
                state.Layer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, key);
                if (state.Layer != null)
                {
                    state.Layer.Active = true;
                }
            }
            if (state.RestoreView)
            {
                formMain.SetCoordinateSystem(state.CoordinateSystem);                
                formMain.tgis_ViewerWnd_0.VisibleExtent = state.Extent;
            }
            if (state.Viewer.IsLocked)
            {
                state.Viewer.Unlock();
            }
            formMain.RefreshViewer();
            formMain.layerCtrl.gclass283_0.RefreshGallery();
            formMain.DetailsPanel.SetLoading(false);
            formMain.MapPanel.RefreshCommandStatesFromForm();
            AppHelpers.ResetCursor();
        }
        catch
        {
        }
    }

    /// <summary>
    /// True when the shape's InletNode and OutletNode fields name the same node, ignoring case and
    /// surrounding spaces; the outlet value is returned either way.
    /// </summary>
    internal static bool AreNodesLinked(TGIS_Shape shape, out string outletNode)
    {
        string value = AppHelpers.GetShapeFieldString(shape, "InletNode");
        outletNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
        return AppHelpers.EqualsIgnoreCaseTrimmed(value, outletNode);
    }
}
