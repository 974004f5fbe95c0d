/*
 * Two table exporters plug into TableExportBase. One pulls named grids from the main form's
 * GIStable, and the other builds summary grids through a SummaryTableBuilder. Each reads and
 * writes its connection, format, output path and table list under its own set of keys in a
 * settings section. SummaryTableExport also keeps a list of scenario names, flags the matching
 * scenarios on mainForm.gclass1_0 and fills one reusable grid for each requested table. Its Run
 * must be called before any export, because GetDataGrid uses the builder and the style names that
 * Run sets up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PCSWMM.Enums;
using PCSWMM.Timeseries;

internal class TsqlTableExport : TableExportBase
{
    private const string sectionKeyTableFormat = "SQL Tables";
    private const string sectionKeyTsqlServer = "TSQL Server";
    private const string sectionKeyTsqlDatabase = "TSQL Database";
    private const string sectionKeyTsqlUserID = "TSQL UserID";
    private const string sectionKeyTsqlPassword = "TSQL Password";
    private const string sectionKeyTablePath = "Table Path";
    private const string sectionKeyTables = "Tables";

    /// <summary>
    /// Taken from mainForm in the constructor; the base constructor has already set mainForm by the
    /// time this constructor body runs.
    /// </summary>
    private GISTable formTablePart;

    internal TsqlTableExport(ReportItem reportItemDetails) : base(reportItemDetails)
    {
        formTablePart = mainForm.GIStable;
    }

    internal override void ReadSettings(Func<string, string, string, string> readFromInfString, string sectionKey)
    {
        // A missing key gives "TEXT", and SetFormat also falls back to TEXT for any value that
        // does not parse as a TableFormat.
        string format = readFromInfString(sectionKey, sectionKeyTableFormat, "TEXT");
        SetFormat(format);

        link.Server = readFromInfString(sectionKey, sectionKeyTsqlServer, string.Empty);
        link.Database = readFromInfString(sectionKey, sectionKeyTsqlDatabase, string.Empty);
        link.UserID = readFromInfString(sectionKey, sectionKeyTsqlUserID, string.Empty);
        link.Password = readFromInfString(sectionKey, sectionKeyTsqlPassword, string.Empty);
        outputPath = readFromInfString(sectionKey, sectionKeyTablePath, string.Empty);

        // Comma-separated list; SetTableNames splits it, trims each entry and drops empty pieces.
        string tableNames = readFromInfString(sectionKey, sectionKeyTables, "");
        SetTableNames(tableNames);
    }

    internal override void WriteSettings(Action<string, string, string> writeToInf, string sectionKey)
    {
        // Nothing is written when the table list is empty, so an export with no tables leaves no
        // keys in the section, not even its connection settings.
        string names = reportItemDetails.JoinNames(tableNames);
        if (!string.IsNullOrEmpty(names)) {
            writeToInf(sectionKey, sectionKeyTables, names);
            writeToInf(sectionKey, sectionKeyTableFormat, format.ToString());
            writeToInf(sectionKey, sectionKeyTsqlDatabase, link.Database);
            writeToInf(sectionKey, sectionKeyTsqlPassword, link.Password);
            writeToInf(sectionKey, sectionKeyTsqlServer, link.Server);
            writeToInf(sectionKey, sectionKeyTsqlUserID, link.UserID);
            writeToInf(sectionKey, sectionKeyTablePath, outputPath);
        }
    }

    protected override string GetSourceText()
    {
        // The folder path comes back through the out parameter; the text export later appends the
        // table name and ".txt" to it directly.
        reportItemDetails.PrepareSubfolder("table", out string tableFolderPath);
        return tableFolderPath;
    }

    protected override System.Windows.Forms.DataGridView GetDataGrid(string tableName, System.Text.StringBuilder stringBuilder, out List<int> sqlColumnIds)
    {
        // sqlColumnIds comes from FindTableGrid, which is also handed the export log through
        // stringBuilder.
        return formTablePart.FindTableGrid(tableName, stringBuilder, out sqlColumnIds);
    }
}

internal class SummaryTableExport : TableExportBase
{
    /// <summary>
    /// These key names differ from the ones in TsqlTableExport, so both exporters can share one
    /// section without overwriting each other.
    /// </summary>
    private const string sectionKeyTableFormat = "Summary Format";
    private const string sectionKeyTsqlServer = "SSQL Server";
    private const string sectionKeyTsqlDatabase = "SSQL Database";
    private const string sectionKeyTsqlUserID = "SSQL UserID";
    private const string sectionKeyTsqlPassword = "SSQL Password";
    private const string sectionKeyTablePath = "Summary Path";
    private const string sectionKeyTables = "Summaries";
    private const string sectionKeyTablesScenario = "Summary Scenarios";

    private SummaryTableBuilder formSummaryPart;
    /// <summary>
    /// Keyed ignoring case and filled by Run; only its keys are read here, to choose between
    /// filling a grid by category or by filter.
    /// </summary>
    private Dictionary<string, int> summaryStyles;
    /// <summary>
    /// A single grid is reused for every summary table; adding and deleting rows by the user are
    /// turned off.
    /// </summary>
    private System.Windows.Forms.DataGridView summaryDataGridView;
    internal List<string> scenarioNames;

    internal SummaryTableExport(ReportItem reportItemDetails) : base(reportItemDetails)
    {
        summaryStyles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        summaryDataGridView = new System.Windows.Forms.DataGridView();
        summaryDataGridView.AllowUserToAddRows = false;
        summaryDataGridView.AllowUserToDeleteRows = false;
        scenarioNames = new List<string>();
    }

    internal override void ReadSettings(Func<string, string, string, string> readFromInfString, string sectionKey)
    {
        string format = readFromInfString(sectionKey, sectionKeyTableFormat, "TEXT");
        SetFormat(format);

        link.Server = readFromInfString(sectionKey, sectionKeyTsqlServer, string.Empty);
        link.Database = readFromInfString(sectionKey, sectionKeyTsqlDatabase, string.Empty);
        link.UserID = readFromInfString(sectionKey, sectionKeyTsqlUserID, string.Empty);
        link.Password = readFromInfString(sectionKey, sectionKeyTsqlPassword, string.Empty);
        outputPath = readFromInfString(sectionKey, sectionKeyTablePath, string.Empty);

        string tableNames = readFromInfString(sectionKey, sectionKeyTables, "");
        SetTableNames(tableNames);

        string scenarioNamesText = readFromInfString(sectionKey, sectionKeyTablesScenario, "");
        SetScenarioArray(scenarioNamesText);
    }

    /// <summary>
    /// Parses like SetTableNames: "S1, S2,,S3" becomes S1, S2 and S3, and null or empty input
    /// leaves the list empty.
    /// </summary>
    private void SetScenarioArray(string lines)
    {
        string[] splitLines;
        char[] splitCharacter = new char[] { ',' };
        scenarioNames.Clear();
        if (lines != null && lines.Length > 0) {
            splitLines = lines.Split(splitCharacter, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < splitLines.Length; i++) {
                scenarioNames.Add(splitLines[i].Trim());
            }
        }
    }

    internal override void WriteSettings(Action<string, string, string> writeToInf, string sectionKey)
    {
        string names = reportItemDetails.JoinNames(tableNames);
        if (!string.IsNullOrEmpty(names))
        {
            writeToInf(sectionKey, sectionKeyTables, names);
            writeToInf(sectionKey, sectionKeyTableFormat, format.ToString());
            writeToInf(sectionKey, sectionKeyTsqlDatabase, link.Database);
            writeToInf(sectionKey, sectionKeyTsqlPassword, link.Password);
            writeToInf(sectionKey, sectionKeyTsqlServer, link.Server);
            writeToInf(sectionKey, sectionKeyTsqlUserID, link.UserID);
            writeToInf(sectionKey, sectionKeyTablePath, outputPath);

            // Scenario names are saved only inside this branch, that is, only when at least one
            // summary table is listed.
            names = reportItemDetails.JoinNames(scenarioNames);
            writeToInf(sectionKey, sectionKeyTablesScenario, names);
        }
    }

    protected override string GetSourceText()
    {
        reportItemDetails.PrepareSubfolder("summary", out string tableFolderPath);
        return tableFolderPath;
    }

    protected override System.Windows.Forms.DataGridView GetDataGrid(string tableName, System.Text.StringBuilder stringBuilder, out List<int> sqlColumnIds)
    {
        // Names found among the category and table names gathered in Run are filled by category,
        // and any other name is treated as a filter. Run must have been called first, because
        // formSummaryPart is created there.
        if (summaryStyles.ContainsKey(tableName))
        {
            formSummaryPart.FillGridRowsByCategory(summaryDataGridView, tableName);
        }
        else
        {
            formSummaryPart.FillGridRowsByFilter(summaryDataGridView, tableName);
        }
        sqlColumnIds = formSummaryPart.BuildColumnIndexList();
        // The same grid instance is returned for every table.
        return summaryDataGridView;
    }

    internal void Run(StringBuilder message)
    {
        // Scenario flags are set first; then a new builder builds and refreshes the report and
        // sets up the grid's columns. The style names used by GetDataGrid are gathered last.
        Update_layoutOfScenariosList();
        formSummaryPart = new SummaryTableBuilder();
        formSummaryPart.BuildReport(message);
        formSummaryPart.RefreshReport(null);
        formSummaryPart.FillGridColumns(summaryDataGridView);
        Update_layoutOfSummaryStyles();
    }

    private void Update_layoutOfScenariosList()
    {
        for (int i = 0; i < mainForm.gclass1_0.Scenarios.Count; i++)
        {
            // bool_4 becomes true for scenarios whose BaseName is in scenarioNames and false for
            // all others, so flags left from an earlier run are overwritten.
            mainForm.gclass1_0.Scenarios[i].bool_4 = IsScenario(mainForm.gclass1_0.Scenarios[i].BaseName);
        }
    }

    private void Update_layoutOfSummaryStyles()
    {
        // Cleared first so that each Run starts from the current category and table names only.
        summaryStyles.Clear();
        AddStyleNamesToStyleDictionary(SummaryTableBuilder.GetCategoryNames());
        AddStyleNamesToStyleDictionary(FormSummary.BuildTableNames());
    }

    private void AddStyleNamesToStyleDictionary(string[] arrayOfSummaryKeys)
    {
        foreach (string styleName in arrayOfSummaryKeys)
        {
            // A name found in both arrays, or in two spellings that differ only in case, is added
            // once; the stored value is always 8.
            if (!summaryStyles.ContainsKey(styleName))
            {
                summaryStyles.Add(styleName, 8);
            }
        }
    }

    internal bool IsScenario(string layoutScenario)
    {
        // Exact, case-sensitive match against the trimmed names read from settings.
        for (int i = 0; i < scenarioNames.Count; i++)
        {
            if (scenarioNames[i] == layoutScenario)
                return true;
        }
        return false;
    }
}
