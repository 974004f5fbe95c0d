public partial class ReportManager
{
    /// <summary>
    /// Writes reports into the given project section by passing both arguments to SaveReportsTo.
    /// </summary>
    internal void WriteSettings(ProjectFile project, int section) => SaveReportsTo(project, section);
}
