public partial class LocationPaths
{
    /// <summary>
    /// Forwards to SaveToProject with the same project and section.
    /// </summary>
    internal void WriteSettings(ProjectFile project, int section) => SaveToProject(project, section);
}
