using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Other names under which callers reach the main window's parts: the layer sync, the analysis
/// settings, the managers the settings hold, and the panels of the window.
/// </summary>
public partial class FormMain
{
	// The layer sync deletes model shapes, records imported series and registers the model's fields.
	internal ProjectLayerSync modelEditor => projectLayerSync;

	internal ProjectLayerSync networkUpdater => projectLayerSync;

	internal ProjectLayerSync ImportHistory => projectLayerSync;

	internal ProjectLayerSync fieldRegistry => projectLayerSync;

	internal ProfileTracer LinkSelector => gclass34_0;

	// The analysis settings keep the overview path and the layer exporter.
	internal AnalysisState session => ModelBridge;

	internal AnalysisState SyncController => ModelBridge;

	internal AnalysisState EventSettings => ModelBridge;

	internal ProjectFile graphData => projectFile;

	internal ProjectFile OutputResults => projectFile;

	internal ProjectFile m_pMapFrameData => projectFile;

	internal MapControl MapView => MapPanel;

	internal ShapeNameIndex[] ObjectCounters => shapeNameIndexes;

	internal FileRegistry ResultsHelper => fileRegistry;

	internal RadarDataManager StyleSettings => radarDataManager;

	// The window itself answers for the command bar, the edit history, the profile tools, the
	// lookup tables, the project settings and the node updates.
	internal FormMain ribbon => this;

	internal FormMain Session => this;

	internal FormMain EditHistory => this;

	internal FormMain ProfileTools => this;

	internal FormMain lookupTables => this;

	internal FormMain projectSettings => this;

	internal FormMain m_doCommand => this;

	internal FormMain modelSync => this;

	// The recent layers window; open only while it is shown.
	internal FormOpenLayer layerWindow;

	internal static string UserEnteredLabel => localizedLabel1;

	internal static string HydrographStorageText => localizedLabel6;

	internal PCSWMM.AttributesControl GetRadarPanel() => attrCtrl;

	internal TransectManager2 GetOverlayModule() => GetTransectManager();

	internal TransectManager2 GetResultsPanel() => GetTransectManager();

	internal RunoffSettings GetResultCatalog() => GetRunoffSettings();

	internal RunoffSettings GetUserLayer() => GetRunoffSettings();

	internal RunoffSettings GetLayerHost() => GetRunoffSettings();

	internal ErosionLabels GetInfiltrationModule() => GetErosionLabels();

	internal ErosionLabels GetShapeWriter() => GetErosionLabels();

	internal LocationPaths GetLayerPanel() => locationPaths;

	internal ReportManager GetNetworkPanel() => GetReportManager();

	internal StatusDetail GetOutputPanel() => DetailsPanel;

	internal List<string> GetOpenDocuments() => GetRecentProjects();

	internal RealtimeRunManager TaskQueue() => GetRealtimeRunManager();

	internal TGIS_LayerVector GetLookupLayer() => GetFirstLayer();

	internal void RefreshOverviewCommands() => UpdateCommandStates();

	internal void UpdateState() => UpdateCommandStates();

	internal void Reset() => ClearUndoStack();

	internal void SaveSettings() => MarkChanged();

	internal void Synchronize() => UpdateNodeDepth();

	internal void AddNewLayer() => OpenLayerFiles(out _);

	// The map's command captioned as the layer panel's reproject command.
	internal void ShowLayerTools() => ShowReprojectDialog();

	internal void SelectLinkShape(TGIS_Shape shape, object tag) => SetShapeSelected(shape, true);

	internal void UpdateSelectionInfo() => RefreshStableView();

	internal void ShowMissingResults() => UpdateRunStatus(false);

	// A union needs two selected shapes at least: with one, Apply deleted it and added nothing.
	internal bool ValidateShapeUnionLayer()
	{
		if (AppHelpers.CountSelectedShapes(GetCurrentVectorLayer()) >= 2)
		{
			return true;
		}
		FormMessage.ShowTextWithIcon("Select at least two shapes of the layer to unite them.", MessageBoxIcon.Hand);
		return false;
	}

	internal string SetShapeAttribute(TGIS_Shape shape, string fieldName, object value) => SetShapeAttribute(shape, fieldName, value, false, null);

	internal FieldCatalog.FieldDefinition GetLanduseField(string landuse) => projectLayerSync.FindLandUseDefinition(landuse);

	internal FieldCatalog.FieldDefinition GetPollutantField(string pollutant) => projectLayerSync.FindInitialBuildupDefinition(pollutant);

	internal void OpenUrlAsync(Control control, Uri uri) => Task.Run(() => AppHelpers.OpenDefaultBrowser(uri.AbsoluteUri));

	internal Dictionary<string, int> GetPrimaryLookups() => GetLookups(0);

	internal Dictionary<string, int> GetExtendedLookups(int layerType) => GetLookups(layerType);

	/// <summary>
	/// The fields of a model layer that take part in uncertainty and sensitivity analysis, by
	/// field name, with their position in the layer's field definitions.
	/// </summary>
	internal Dictionary<string, int> GetLookups(int layerType)
	{
		Dictionary<string, int> lookups = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerType);
		if (definitions == null)
		{
			return lookups;
		}
		for (int i = 0; i < definitions.Length; i++)
		{
			if (definitions[i].IsAnalysed)
			{
				string name = definitions[i].GetFieldName();
				if (!string.IsNullOrEmpty(name) && !lookups.ContainsKey(name))
				{
					lookups.Add(name, i);
				}
			}
		}
		return lookups;
	}

	/// <summary>
	/// Writes the model values of every node (project lists 4 to 7, layer index list - 3) to its
	/// shape, so the depth and invert fields read from the shapes match the model.
	/// </summary>
	internal void UpdateNodeDepth()
	{
		TProject tproject = GetProject();
		if (tproject == null)
		{
			return;
		}
		for (int i = 4; i <= 7; i++)
		{
			foreach (KeyValuePair<string, TObject> keyValuePair in tproject.Lists[i])
			{
				TGIS_Shape shape = FindShape(i - 3, keyValuePair.Key);
				if (shape != null)
				{
					((TNode)keyValuePair.Value).WriteShapeFields(shape, null);
				}
			}
		}
	}
}
