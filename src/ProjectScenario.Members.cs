using System;

/// <summary>
/// Other names under which callers reach a scenario's project file, times and report importer.
/// </summary>
public partial class ProjectScenario
{
    internal ProjectFile gclass1_0
    {
        get { return projectFile; }
        set { projectFile = value; }
    }

    public DateTime[] dateTime_0
    {
        get { return TimeStamps; }
        set { TimeStamps = value; }
    }

    internal SwmmReportImporter gclass173_0
    {
        get { return reportImporter; }
        set { reportImporter = value; }
    }

    internal bool bool_1
    {
        get { return isSameFile; }
        set { isSameFile = value; }
    }

    internal bool bool_2
    {
        get { return ShowHeader; }
        set { ShowHeader = value; }
    }

    internal bool bool_3
    {
        get { return ShowFooter; }
        set { ShowFooter = value; }
    }

    internal bool bool_4
    {
        get { return IsDirty; }
        set { IsDirty = value; }
    }

    internal ProjectFile ProjectFile => projectFile;

    /// <summary>
    /// The first time of this scenario's results, or DateTime.MinValue when none are loaded.
    /// </summary>
    internal DateTime GetStartTime()
    {
        if (TimeStamps == null || TimeStamps.Length == 0)
        {
            return DateTime.MinValue;
        }
        return TimeStamps[0];
    }

    public string GetFilePath() => FilePath;
}
