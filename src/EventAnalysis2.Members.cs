/// <summary>
/// The events analysis as the report form and the project save reach it.
/// </summary>
internal partial class EventAnalysis2
{
    // The settings category the project file reads the events analysis from.
    private const int SettingsCategory = 31;

    /// <summary>
    /// Whether the report rows are whole years (true) or months.
    /// </summary>
    internal bool IsAnnualReport => this.PerYear;

    internal void WriteSettings(ProjectFile project) => this.SaveSettings(project, SettingsCategory);
}
