/*
 * Gives the mesh builder's members further names. Every property here gets and sets a field or
 * property kept elsewhere in the class, and every method passes its arguments straight to another
 * method and returns that result. Several names share one target, so a value written through one
 * name is read back through the others. Nothing is stored here and no call order is added; the
 * rules on input, nulls and side effects are those of the target members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using PCSWMM.Scripts;
using PCSWMM.Utility;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using TatukGIS.RTL;
using LyrProp = PCSWMM.LyrProp;

/// <summary>
/// Other names under which the mesh builder's parts are reached.
/// </summary>
internal partial class MeshBuilder
{
	/// <summary>
	/// bool_4 writes IsEnabled, which Enabled, IsSelected, Has2DResults and CacheProfiles also
	/// read, so changing it through any writable name changes all five.
	/// </summary>
	internal bool bool_4 { get { return IsEnabled; } set { IsEnabled = value; } }
	internal bool bool_5 { get { return NeedsRefresh; } set { NeedsRefresh = value; } }
	/// <summary>
	/// Static and get-only, so DefaultDepth can't be changed through double_1.
	/// </summary>
	internal static double double_1 { get { return DefaultDepth; } }
	internal double double_5 { get { return MinElevation; } set { MinElevation = value; } }
	/// <summary>
	/// gclass38_10, ExtraWseFields and MeshNodeFields all hold AuxFieldDefinitions; assigning a new
	/// array through one replaces it for all three.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] gclass38_10 { get { return AuxFieldDefinitions; } set { AuxFieldDefinitions = value; } }
	/// <summary>
	/// gclass38_9, resultFields, ExtraCellFields and MeshCellFields are four names for
	/// FieldDefinitions.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] gclass38_9 { get { return FieldDefinitions; } set { FieldDefinitions = value; } }
	internal int int_52 { get { return processedCount; } set { processedCount = value; } }
	internal List<string> list_1 { get { return pendingNames; } set { pendingNames = value; } }
	/// <summary>
	/// py2DCreateMesh_0 and createMeshTool both reach createMeshScript.
	/// </summary>
	internal Py2DCreateMesh py2DCreateMesh_0 { get { return createMeshScript; } set { createMeshScript = value; } }
	internal string string_53 { get { return LayerName; } set { LayerName = value; } }
	internal string string_54 { get { return PointsLayerName; } set { PointsLayerName = value; } }
	internal string string_58 { get { return DemLayerName; } set { DemLayerName = value; } }
	internal string string_61 { get { return BreaklineLayerName; } set { BreaklineLayerName = value; } }

	internal string method_0() { return GetObstructionLayerName(); }
	internal bool method_18(IniFile ini) { return ReadModelingFlag(ini); }
	internal bool method_30(out TGIS_LayerVector tgis_LayerVector_0) { return TryGetObstructionLayer(out tgis_LayerVector_0); }
	internal bool method_41(string string_68) { return IsSettingsFileMatch(string_68); }
	internal bool method_43(out TGIS_LayerVector tgis_LayerVector_0) { return TryGetCellLayer(out tgis_LayerVector_0); }
	internal float method_236(string junctionName, double elevation, float value) { return AdjustForJunctionElevation(junctionName, elevation, value); }
	internal FileType method_239() { return GetSelectedFileType(); }
	/// <summary>
	/// Both out values come from TryGetNodeLayer; TryGetJunctionLayer calls the same method but
	/// drops the error text.
	/// </summary>
	internal bool method_242(out TGIS_LayerVector layer, out string error) { return TryGetNodeLayer(out layer, out error); }
	/// <summary>
	/// value is passed by ref, so ValidateEditValue can rewrite the caller's string; the outcome
	/// comes back through error, not a return value.
	/// </summary>
	internal void method_253(TGIS_LayerVector layer, string fieldName, ref string value, out string error) { ValidateEditValue(layer, fieldName, ref value, out error); }
	/// <summary>
	/// Called with no argument, BuildFieldDefinitions gets applySettings as true.
	/// </summary>
	internal void method_257(bool applySettings = true) { BuildFieldDefinitions(applySettings); }
	internal bool method_270(string layerName) { return IsManagedLayerName(layerName); }

	internal FormMain formMain { get { return mainForm; } set { mainForm = value; } }
	internal Py2DCreateMesh createMeshTool { get { return createMeshScript; } set { createMeshScript = value; } }
	internal FieldCatalog.FieldDefinition[] resultFields { get { return FieldDefinitions; } set { FieldDefinitions = value; } }
	internal FieldCatalog.FieldDefinition[] ExtraCellFields { get { return FieldDefinitions; } set { FieldDefinitions = value; } }
	internal FieldCatalog.FieldDefinition[] MeshCellFields { get { return FieldDefinitions; } set { FieldDefinitions = value; } }
	internal FieldCatalog.FieldDefinition[] ExtraWseFields { get { return AuxFieldDefinitions; } set { AuxFieldDefinitions = value; } }
	internal FieldCatalog.FieldDefinition[] MeshNodeFields { get { return AuxFieldDefinitions; } set { AuxFieldDefinitions = value; } }

	internal partial class CellShape
	{
		/// <summary>
		/// Each alias gets and sets the matching member (Shape, Outline, Extent, Centroid), so both
		/// names always see the same value.
		/// </summary>
		internal TGIS_Shape tgis_Shape_0 { get { return Shape; } set { Shape = value; } }
		internal TGIS_ShapeArc tgis_ShapeArc_0 { get { return Outline; } set { Outline = value; } }
		internal TGIS_Extent tgis_Extent_0 { get { return Extent; } set { Extent = value; } }
		internal TGIS_Point tgis_Point_0 { get { return Centroid; } set { Centroid = value; } }
	}

	/// <summary>
	/// smethod_31, AddLayerFields, SetupLayerFields and HasRequiredFields make the identical
	/// AddMissingFields call, so each may add fields to the layer, not only test it.
	/// </summary>
	internal static bool smethod_31(TGIS_LayerVector layer, TGIS_ShapeType shapeType, FieldCatalog.FieldDefinition[] fields) { return AddMissingFields(layer, shapeType, fields); }
	internal static bool AddLayerFields(TGIS_LayerVector layer, TGIS_ShapeType shapeType, FieldCatalog.FieldDefinition[] fields) { return AddMissingFields(layer, shapeType, fields); }
	internal static bool SetupLayerFields(TGIS_LayerVector layer, TGIS_ShapeType shapeType, FieldCatalog.FieldDefinition[] fields) { return AddMissingFields(layer, shapeType, fields); }
	/// <summary>
	/// The int from BuildVoronoiCells is returned as is, and nameCell is handed on unchanged.
	/// </summary>
	private int GenerateVoronoiCells(TGIS_ShapePolygon boundary, TGIS_LayerVector pointLayer, Dictionary<long, int> cellIndex, bool unusedFlag, Func<TGIS_Shape, double, string> nameCell) { return BuildVoronoiCells(boundary, pointLayer, cellIndex, unusedFlag, nameCell); }
	/// <summary>
	/// MergeOverlappingParts and CleanPolygonParts are the same MergeOuterParts call on the given
	/// shape.
	/// </summary>
	private void MergeOverlappingParts(TGIS_Shape shape) { MergeOuterParts(shape); }
	private void ReplaceNodesInPolygon(TGIS_ShapePolygon boundary, bool fineBuffer) { ClearMeshInPolygon(boundary, fineBuffer); }
	/// <summary>
	/// TryGetLayer forwards the name to TryGetFlowLayer; both out values come from there.
	/// </summary>
	internal bool TryGetLayer(string layerName, out TGIS_LayerVector layer, out string error) { return TryGetFlowLayer(layerName, out layer, out error); }
	internal double GetCellSize(TGIS_Shape shape) { return GetMinCellSize(shape); }
	/// <summary>
	/// Shapes found by FindUndersizedCells go into the caller's result list; selectedOnly is passed
	/// on unchanged.
	/// </summary>
	internal void CollectProblemShapes(TGIS_LayerVector layer, bool selectedOnly, List<long> result) { FindUndersizedCells(layer, selectedOnly, result); }

	// The 2D layer names under the names the 2D dialogs and tools use.
	internal string BoundingLayerName { get { return LayerName; } }
	/// <summary>
	/// Get-only; returns PointsLayerName, the same value string_54 reads.
	/// </summary>
	internal string NodesLayerName { get { return PointsLayerName; } }
	/// <summary>
	/// Setting goes through SetPointsLayerName, whereas string_54's setter assigns PointsLayerName
	/// directly.
	/// </summary>
	internal void SetNodesLayerName(string value) { SetPointsLayerName(value); }
	internal string ElevationPointsLayerName { get { return CustomLayerName; } }
	internal void SetElevationPointsLayerName(string value) { SetElevationsLayerName(value); }
	/// <summary>
	/// ElevationLayerName and string_58 both give DemLayerName; only string_58 can set it.
	/// </summary>
	internal string ElevationLayerName { get { return DemLayerName; } }
	internal string MeshLayerName { get { return CellLayerName; } }
	internal bool Enabled { get { return IsEnabled; } set { IsEnabled = value; } }
	internal bool TryGetMeshEntitiesLayer(out TGIS_LayerVector layer) { return TryGetBoundingLayer(out layer); }
	/// <summary>
	/// The error from TryGetNodeLayer is kept in a local and dropped, so callers get only the bool
	/// and the layer; method_242 returns the message too.
	/// </summary>
	internal bool TryGetJunctionLayer(out TGIS_LayerVector layer) { string error; return TryGetNodeLayer(out layer, out error); }
	// True when the layer takes the shape type; any of the fields it lacks are added to it.
	internal static bool HasRequiredFields(TGIS_LayerVector layer, TGIS_ShapeType shapeType, FieldCatalog.FieldDefinition[] fields) { return AddMissingFields(layer, shapeType, fields); }

	/// <summary>
	/// junctionIndex comes before junctionIds here and in FinalizeCells, but after it in
	/// CreateCellsFromShapes; their value types differ (int and long), so a swapped call won't
	/// compile.
	/// </summary>
	private bool ClipAndNameShape(TGIS_Shape cell, Dictionary<string, int> junctionIndex, Dictionary<string, long> junctionIds, string namePrefix, Action<TGIS_Shape> collect) { return ClipAndNameCell(cell, junctionIndex, junctionIds, namePrefix, collect); }
	private void CleanPolygonParts(TGIS_Shape shape) { MergeOuterParts(shape); }
	/// <summary>
	/// When left out, boundary is null and is passed to SplitMultipartCells that way.
	/// </summary>
	private void CreateCellsFromShapes(Dictionary<long, int> cellIndex, Dictionary<string, long> junctionIds, Dictionary<string, int> junctionIndex, string namePrefix, bool mergeSmallCells, TGIS_ShapePolygon boundary = null) { SplitMultipartCells(cellIndex, junctionIds, junctionIndex, namePrefix, mergeSmallCells, boundary); }
	private void SortCellsByArea(List<CellInfo> cells) { SortByArea(cells); }
	/// <summary>
	/// log is the caller's StringBuilder, so whatever TryFindFunction appends stays with the
	/// caller; the found function comes back through out.
	/// </summary>
	internal bool TryGetFunction(string category, string typeName, bool load, System.Text.StringBuilder log, out FunctionType function) { return TryFindFunction(category, typeName, load, log, out function); }
	internal FileType GetSeriesFile(TGIS_LayerVector layer) { return GetOrCreateFileType(layer); }
	internal void CreateRiskMap() { CreateRiskmapLayer(); }
	internal void RunRainGrid() { OpenRainOnGridDialog(); }
	internal void RunInflow2D() { OpenInflowDialog(); }
	// Scenario layers of 2D modelling: the hydrograph layer (HG names) and the WSE outline layer (WSE names).
	internal bool IsSelected { get { return IsEnabled; } }
	/// <summary>
	/// KeySubcatchArea and SecondGroupName both return ConduitLayerName, and GraphSection and
	/// FirstGroupName both return NodeLayerName.
	/// </summary>
	internal string KeySubcatchArea { get { return ConduitLayerName; } }
	internal string GraphSection { get { return NodeLayerName; } }
	// 2D results and the mesh profile cache are only there while 2D modelling is active.
	internal bool Has2DResults { get { return IsEnabled; } }
	internal bool CacheProfiles { get { return IsEnabled; } }
	// The 2D series groups of the graph's file tree, after the cells: the WSE outline layer and the hydrograph layer.
	internal string GetTreePath(string layerName) { return GetLayerFilePath(layerName); }
	internal string FirstGroupName { get { return NodeLayerName; } }
	internal string SecondGroupName { get { return ConduitLayerName; } }
	internal void WriteSettings(ProjectFile project, int category) { SaveSettings(project, category); }
}
