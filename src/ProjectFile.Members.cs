using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using PCSWMM.User_Controls;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using TatukGIS.RTL;

/// <summary>
/// Other names under which the project file's parts are reached.
/// </summary>
public partial class ProjectFile
{
	internal bool bool_5 { get { return ResultsLoaded; } set { ResultsLoaded = value; } }
	internal bool bool_7 { get { return KeepTempFiles; } set { KeepTempFiles = value; } }
	internal bool bool_8 { get { return showLabels; } set { showLabels = value; } }
	internal bool bool_9 { get { return showLegend; } set { showLegend = value; } }
	internal Dictionary<string, PageCache> dictionary_0 { get { return SummaryFilterGroups; } set { SummaryFilterGroups = value; } }
	internal Dictionary<string, bool> dictionary_1 { get { return SelectedNames; } set { SelectedNames = value; } }
	internal double double_1 { get { return calibrationFactor1; } set { calibrationFactor1 = value; } }
	internal double double_2 { get { return ReferenceExtent; } set { ReferenceExtent = value; } }
	internal double double_3 { get { return calibrationFactor3; } set { calibrationFactor3 = value; } }
	internal int int_15 { get { return LineColor; } set { LineColor = value; } }
	internal int int_16 { get { return Opacity; } set { Opacity = value; } }
	internal int int_17 { get { return timeStepIndex; } set { timeStepIndex = value; } }
	internal int int_18 { get { return durationHours; } set { durationHours = value; } }
	internal int int_19 { get { return frameCount; } set { frameCount = value; } }
	internal int int_20 { get { return decimalPlaces; } set { decimalPlaces = value; } }
	internal List<ProjectScenario> list_0 { get { return Scenarios; } set { Scenarios = value; } }
	internal List<string> list_1 { get { return LayerPaths; } set { LayerPaths = value; } }
	internal List<Entry> list_2 { get { return SummaryItems; } set { SummaryItems = value; } }
	internal List<string> list_5 { get { return layerPaths; } set { layerPaths = value; } }
	internal string string_104 { get { return BaseDirectory; } set { BaseDirectory = value; } }
	internal string string_106 { get { return AnalysisFolder; } set { AnalysisFolder = value; } }
	internal string string_107 { get { return IniFilePath; } set { IniFilePath = value; } }
	internal string string_108 { get { return InputFilePath; } set { InputFilePath = value; } }
	internal string string_110 { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string string_111 { get { return ReportFilePath; } set { ReportFilePath = value; } }
	internal string string_114 { get { return ArmFilePath; } set { ArmFilePath = value; } }
	internal string string_115 { get { return ExtraLayerPath; } set { ExtraLayerPath = value; } }
	internal string string_116 { get { return TimeSeriesReportPath; } set { TimeSeriesReportPath = value; } }
	internal string string_118 { get { return ArmReportPath; } set { ArmReportPath = value; } }
	internal string string_124 { get { return ProjectName; } set { ProjectName = value; } }
	internal string string_125 { get { return DetailScenarioText; } set { DetailScenarioText = value; } }
	internal string string_128 { get { return StatusScenarioText; } set { StatusScenarioText = value; } }
	internal string string_131 { get { return flowPathLabel; } set { flowPathLabel = value; } }
	internal string string_132 { get { return LineStyle; } set { LineStyle = value; } }
	internal string string_134 { get { return notes; } set { notes = value; } }
	internal string string_135 { get { return sourceName; } set { sourceName = value; } }
	internal string string_136 { get { return targetName; } set { targetName = value; } }
	internal string string_137 { get { return defaultKey; } set { defaultKey = value; } }
	internal string string_138 { get { return titleText; } set { titleText = value; } }
	internal string string_139 { get { return StartingDate; } set { StartingDate = value; } }
	internal PCSWMM.EPANET.VEPANET vepanet_0 { get { return epanetVersion; } set { epanetVersion = value; } }

	internal bool method_6(string text) { return TrySetStartDate(text); }
	internal void method_18() { MarkCurrentResultsHidden(); }
	internal bool method_19() { return HasValidResults(); }
	internal void method_22(DateTime date) { SetLastReportDate(date); }
	internal void method_84(string path) { RemoveRecentLayer(path); }
	internal void method_88() { RefreshLinkedScenarios(); }
	internal string method_92(string path) { return GetScenarioBaseName(path); }
	internal string method_93(string path) { return GetScenarioSuffix(path); }
	internal string method_94() { return GetCurrentScenarioName(); }
	internal string method_95(string path) { return GetScenarioNameForFile(path); }
	internal DateTime method_104() { return GetTimestamp(); }
	internal void method_105(DateTime value) { SetTimestamp(value); }
	internal bool method_106(string path, out ProjectScenario scenario) { return TryGetScenarioByPath(path, out scenario); }
	internal bool method_107(string name, out ProjectScenario scenario) { return TryGetScenarioByName(name, out scenario); }
	internal bool method_114(bool checkFooter) { return HasActiveScenario(checkFooter); }
	internal void method_115() { RequestRefresh(); }
	internal void method_116() { ShowLayerSelection(); }
	internal void method_121() { ResetDefaults(); }
	internal void method_135(TGIS_LayerVector layer) { SaveLayerTable(layer); }
	internal void method_140() { RebuildDatabase(); }
	internal List<string> method_148(bool includeAll = false) { return GetLayerNames(includeAll); }

	internal SwmmVersions.SwmmVersion tswmm_0 { get { return swmmVersion; } set { swmmVersion = value; } }
	internal SwmmVersions.SwmmVersion SwmmVersion { get { return swmmVersion; } set { swmmVersion = value; } }
	internal List<ProjectScenario> m_scenarioArray { get { return Scenarios; } set { Scenarios = value; } }
	internal string InputPath { get { return InputFilePath; } set { InputFilePath = value; } }
	internal string ModelInputPath { get { return InputFilePath; } set { InputFilePath = value; } }
	internal string OutputPath { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string ResultsFileName { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string ResultsFilePath { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string FilePath { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string ReportPath { get { return ReportFilePath; } set { ReportFilePath = value; } }
	internal string ReportFile { get { return ReportFilePath; } set { ReportFilePath = value; } }
	internal string FileTitle { get { return ProjectName; } set { ProjectName = value; } }
	internal string Name { get { return ProjectName; } set { ProjectName = value; } }
	internal string DisplayName { get { return ProjectName; } set { ProjectName = value; } }
	internal string FileName { get { return ProjectName; } set { ProjectName = value; } }

	private TGIS_CSCoordinateSystem projectCoordinateSystem { get { return coordinateSystem; } set { coordinateSystem = value; } }

	// Errors of the settings database and of saving are shown in the common error dialog.
	private void HandleException(Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
	private void ShowSaveError(Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }

	/// <summary>
	/// The source files of a project copy, and the matching target paths when a target project is given.
	/// </summary>
	internal struct FileCopyPlan
	{
		internal List<string> Sources;
		internal List<string> Targets;
	}

	/// <summary>
	/// Adds a source file that exists, and its target path when the plan collects targets, so that
	/// sources and targets keep matching indexes.
	/// </summary>
	private static void AddFilePair(string source, string target, ref FileCopyPlan plan)
	{
		if (string.IsNullOrEmpty(source) || !File.Exists(source))
		{
			return;
		}
		plan.Sources.Add(source);
		if (plan.Targets != null)
		{
			plan.Targets.Add(target);
		}
	}

	internal string ActiveScenarioName { get { return GetCurrentScenarioName(); } }
	// Callers pass either a scenario input path or a scenario name.
	internal bool TryGetScenario(string key, out ProjectScenario scenario) { return TryGetScenarioByPath(key, out scenario) || TryGetScenarioByName(key, out scenario); }
	internal bool TryGetScenarioByInput(string path, out ProjectScenario scenario) { return TryGetScenarioByPath(path, out scenario); }
	internal bool FindScenario(string path, out ProjectScenario scenario) { return TryGetScenarioByPath(path, out scenario); }
	internal string GetScenarioPath(string path) { return GetScenarioNameForFile(path); }
}
