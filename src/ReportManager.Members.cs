using System.Linq;

/// <summary>
/// Whether automatic reporting is in effect.
/// </summary>
public partial class ReportManager
{
    /// <summary>
    /// True when at least one report is set to run automatically (see WriteAllLogs).
    /// </summary>
    internal bool IsRunning()
    {
        return reportItems.Any(item => item != null && item.AutoReport);
    }
}
