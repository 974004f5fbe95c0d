/*
 * Shared base for the table exporters: it holds the table names, output format, database link and
 * output path, and runs the export loop. Export asks the subclass for the table folder. Then, for
 * each table name, it asks GetDataGrid for a grid and the indices of the columns to write. Each
 * grid goes through link to a database, through AccessDatabase to outputPath, or to a
 * tab-separated text file, depending on format. Problems are gathered in a local log and appended
 * under a localized heading to the caller's builder. Subclasses supply the folder, the grids and
 * the settings keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM.Enums;
using PCSWMM.Timeseries;

internal abstract class TableExportBase
{
    internal List<string> tableNames;
    internal TableFormat format;
    internal TimeseriesLink link;
    internal string outputPath;
    protected FormMain mainForm;
    protected ReportItem reportItemDetails;

    internal TableExportBase(ReportItem reportItemDetails)
    {
        mainForm = AppContext.MainForm;
        this.reportItemDetails = reportItemDetails;
        // Reset creates the table list and the link, so both exist before a subclass constructor
        // body runs.
        Reset();
    }

    internal void Reset()
    {
        // An existing list instance is kept and cleared, so any code holding a reference to
        // tableNames sees the cleared list.
        if (tableNames == null)
        {
            tableNames = new List<string>();
        }
        else
        {
            tableNames.Clear();
        }

        link = new TimeseriesLink();
        format = TableFormat.TEXT;
        outputPath = null;
    }

    internal void Export(StringBuilder stringBuilder, Action<string> action, IExporter formStableCallback)
    {
        if (tableNames.Count > 0)
        {
            string tableFolderPath = GetSourceText();
            // The file-created callback is passed on only when UploadFtp is set; otherwise text
            // files are still written, but no callback is told about them.
            if (reportItemDetails.UploadFtp) {
                ExportTablesToRrm(stringBuilder, tableFolderPath, action, formStableCallback);
            } else {
                ExportTablesToRrm(stringBuilder, tableFolderPath, null, formStableCallback);
            }
        }
    }

    private void ExportTablesToRrm(StringBuilder stringBuilder, string tableFolderPath, Action<string> action, IExporter formStableCallback)
    {
        StringBuilder log = new StringBuilder();
        AccessTableExporter exporter = new AccessTableExporter(mainForm, false);
        if (tableNames.Count == 0)
            return;
        try
        {
            for (int tableIndex = 0; tableIndex < tableNames.Count; tableIndex++)
            {
                string tableName = tableNames[tableIndex];
                List<int> sqlColumnIds;
                DataGridView table = GetDataGrid(tableName, log, out sqlColumnIds);
                // Tables with no grid or no rows are skipped without a log entry.
                if (table == null || table.Rows.Count == 0)
                    continue;

                // Names longer than 64 characters are logged and skipped before any output is
                // written.
                if (tableName.Length > 64)
                {
                    log.AppendLine("Table name is too long (>64 characters): " + tableName);
                    continue;
                }
                if (format == TableFormat.SQL)
                    exporter.WriteGridTable(link, tableName, table, sqlColumnIds, log);
                else if (format == TableFormat.MDB)
                    AccessDatabase.ExportGridColumns(outputPath, tableName, table, sqlColumnIds, log);
                else
                    StoreAsRrmTextTable(tableFolderPath, tableName, table, sqlColumnIds, log, action);

                // Which callback method is used depends on the concrete subclass; any other
                // subclass gets no callback.
                if (this is TsqlTableExport && formStableCallback != null)
                    formStableCallback.ExportGridRows(table, sqlColumnIds, tableName);
                else if (this is SummaryTableExport && formStableCallback != null)
                    formStableCallback.ExportGridSelection(table, sqlColumnIds, tableName);
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the loop, so tables after the one that failed are not exported;
            // the message and stack trace go to the log.
            log.AppendLine(ex.Message);
            log.AppendLine(ex.StackTrace);
        }
        string logText = log.ToString();
        // The caller's builder gets the localized heading and the log only when something was
        // logged.
        if (!string.IsNullOrEmpty(logText))
        {
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("7937"));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(logText);
        }
    }

    private void StoreAsRrmTextTable(string folderPath, string tableName, DataGridView grid, List<int> columnIds, StringBuilder log, Action<string> fileCreated)
    {
        try
        {
            string newTextLine, text2;
            var myStringBuilder = new StringBuilder();
            // The header comes first, then one line per grid row, each with its columns in
            // columnIds order.
            text2 = GetHeaderNamesFromDataGridView(grid, columnIds);
            myStringBuilder.AppendLine(text2);
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                text2 = GetRowFromDataGridView(grid, i, columnIds);
                myStringBuilder.AppendLine(text2);
            }
            if (tableName.IndexOf('\'') >= 0)
            {
                // Apostrophes become underscores, so "Peak's Flow" is written as "Peak_s
                // Flow.txt".
                tableName = tableName.Replace('\'', '_');
            }
            // folderPath is joined without a separator, so it must already end with one.
            newTextLine = folderPath + tableName + ".txt";
            text2 = myStringBuilder.ToString();
            File.WriteAllText(newTextLine, text2, AppHelpers.DefaultEncoding());
            if (fileCreated != null)
            {
                fileCreated(newTextLine);
            }
            myStringBuilder.Length = 0;
            text2 = null;
        }
        catch (Exception ex)
        {
            // Errors here are logged per table, and the calling loop goes on with the next table.
            log.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
    }

    private string GetRowFromDataGridView(DataGridView grid, int rowIndex, List<int> columnIds)
    {
        string cellText = null;
        string row = string.Empty;
        for (int i = 0; i < columnIds.Count; i++)
        {
            if (grid.Rows[rowIndex].Cells[columnIds[i]].Value == null)
            {
                // An empty cell becomes an empty string, so every line keeps the same number of
                // tab-separated fields.
                cellText = string.Empty;
            }
            else
            {
                cellText = grid.Rows[rowIndex].Cells[columnIds[i]].Value.ToString();
            }
            // The first cell starts the line, and every later cell is joined after a tab.
            if (i == 0)
            {
                row = cellText;
            }
            else
            {
                row = row + "\t" + cellText;
            }
        }
        return row;
    }

    private string GetHeaderNamesFromDataGridView(DataGridView grid, List<int> columnIds)
    {
        string header = string.Empty;
        for (int i = 0; i < columnIds.Count; i++)
        {
            DataGridViewColumn column = grid.Columns[columnIds[i]];
            // A null column adds nothing to the header.
            if (column != null)
            {
                if (i == 0)
                {
                    header = column.HeaderText;
                }
                else
                {
                    header = header + "\t" + column.HeaderText;
                }
            }
        }
        return header;
    }

    protected void SetTableNames(string lines)
    {
        string[] splitLines;
        char[] splitCharacter = new char[] { ',' };
        tableNames.Clear();
        if (lines != null && lines.Length > 0)
        {
            // "A, B,,C" gives A, B and C; a piece made only of spaces survives the split and is
            // kept as an empty name after Trim.
            splitLines = lines.Split(splitCharacter, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < splitLines.Length; i++)
            {
                tableNames.Add(splitLines[i].Trim());
            }
        }
    }

    protected void SetFormat(string inputText)
    {
        try
        {
            // Enum.Parse is case-sensitive here, so a null, unknown or differently cased value
            // throws and the format falls back to TEXT.
            format = (TableFormat)Enum.Parse(typeof(TableFormat), inputText);
        }
        catch
        {
            format = TableFormat.TEXT;
        }
    }

    internal string GetConnectionText()
    {
        // Fills the placeholders of the localized format string with the server first, then the
        // database.
        return string.Format(Localizer2.GetLocalizedString("6172"), link.Server, link.Database);
    }

    /// <summary>
    /// Returns the folder that text tables are written into.
    /// </summary>
    protected abstract string GetSourceText();

    /// <summary>
    /// Returns the grid for a table name together with the indices of the columns to export, and
    /// may append messages to stringBuilder; a null or row-less grid makes the loop skip that
    /// table.
    /// </summary>
    protected abstract DataGridView GetDataGrid(string tableName, StringBuilder stringBuilder, out List<int> sqlColumnIds);

    /// <summary>
    /// Does nothing by default; subclasses write their own keys.
    /// </summary>
    internal virtual void WriteSettings(Action<string, string, string> writeToInf, string sectionKey)
    {
    }

    internal virtual void ReadSettings(Func<string, string, string, string> readFromInfString, string sectionKey)
    {
    }
}
