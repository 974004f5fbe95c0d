public partial class ProjectFile
{
	/// <summary>
	/// Reads the settings the given project keeps in its database, once its layers are open (the
	/// main window hands in the project it opened).
	/// </summary>
	internal void Load(ProjectFile project) => project.LoadSettings();
}
