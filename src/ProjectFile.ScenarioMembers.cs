/// <summary>
/// Further names under which callers reach the project file: the scenario the graph compares
/// with, the engine version and name used in reports, and the output file the profile animates.
/// </summary>
public partial class ProjectFile
{
	internal string Attribute => InputFilePath;

	internal string Scenario => GetCurrentScenarioName();

	internal bool GetPair(string path, out ProjectScenario scenario) { return TryGetScenarioByPath(path, out scenario); }

	internal SwmmVersions.SwmmVersion m_swmm => swmmVersion;

	internal string m_strExtraNotes => string_124;

	internal string TimeSeriesKey => OutputFilePath;
}
