/// <summary>
/// Paths the project keeps for its companion files.
/// </summary>
internal class ProjectManager
{
	internal string RadarSettingsPath;

	internal void SetRadarSettingsPath(string path)
	{
		RadarSettingsPath = path;
	}
}
