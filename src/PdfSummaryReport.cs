/// <summary>
/// Writes a tab-delimited summary text and groups of exceedance series to a PDF through
/// PdfReportBuilder, passing itself as the IReportOptions. ExportSummary stores the target path and
/// adds a two-column table built from summaryText. It then adds one delimited-text section for each
/// series whose Summary is non-empty, and finally builds and saves. The option getters return the
/// fields, with the footer on by default and the other flags false.
/// </summary>
internal class PdfSummaryReport : IReportOptions {
    private bool addCoverPage;
    private bool markAsDraft;
    private string pdfPath;
    private string name;
    private string summaryText;
    private System.Collections.Generic.List<ExceedanceSeries>[] seriesGroups;

    public bool AddCoverPage {
        get {
            return addCoverPage;
        }
    }

    private void SetAddCoverPage(bool value) {
        addCoverPage = value;
    }

    public bool AddFooter {
        get {
            return addFooter;
        }
    }

    private void SetAddFooter(bool value) {
        addFooter = value;
    }

    public bool MarkAsDraft {
        get {
            return markAsDraft;
        }
    }

    private void SetMarkAsDraft(bool value) {
        markAsDraft = value;
    }

    public string PDFPath {
        get {
            return pdfPath;
        }
    }

    internal void SetPdfPath2(string value) {
        pdfPath = value;
    }

    public string Name {
        get {
            return name;
        }
    }

    private void SetName(string value) {
        name = value;
    }

    public void SetPdfPath(string value) {
    }

    internal void ExportSummary(string path) {
        SetPdfPath2(path);
        PdfReportBuilder builder = new PdfReportBuilder(true);
        builder.AddTable(new System.Func<System.Data.DataTable>(this.CreateSummaryTable), new System.Action<PdfTableReport>(this.FillSummaryTable), null);
        // Series are visited group by group in array order. Each section's text is the header
        // line, with the source function name in place of {0} (empty when SourceSeries or Fn is
        // null), then a CRLF, then the series Report.
        for (int i = 0; i < this.seriesGroups.Length; i++) {
            for (int j = 0; j < this.seriesGroups[i].Count; j++) {
                if (!string.IsNullOrEmpty(this.seriesGroups[i][j].Summary)) {
                    builder.AddDelimitedText(this.seriesGroups[i][j].Title, string.Format(PdfSummaryReport.HeaderFormat(), this.seriesGroups[i][j].SourceSeries?.Fn?.Name) + "\r\n" + this.seriesGroups[i][j].Report);
                }
            }
        }
        builder.BuildAndSave(this);
    }

    /// <summary>
    /// Eight tab-separated column headings; {0} takes the source series name, so the second heading
    /// reads Pre-project followed by that name.
    /// </summary>
    internal static string HeaderFormat() {
        return "Interval\tPre-project {0}\tPre-project Hours\tPre-project %Time Exceeding\tPost-project Hours\tPost-project %Time Exceeding\tPercentage\tPass/Fail";
    }

    private bool addFooter = true;

    internal PdfSummaryReport(string summaryText, System.Collections.Generic.List<ExceedanceSeries>[] seriesGroups) {
        this.summaryText = summaryText;
        this.seriesGroups = seriesGroups;
    }

    /// <summary>
    /// Two string columns with no captions; FillSummaryTable hides the header, so only the cell
    /// text shows.
    /// </summary>
    private System.Data.DataTable CreateSummaryTable() {
        System.Data.DataTable dataTable = new System.Data.DataTable();
        string text = "col1";
        dataTable.Columns.Add(text, typeof(string));
        dataTable.Columns[text].Caption = null;
        text = "col2";
        dataTable.Columns.Add(text, typeof(string));
        dataTable.Columns[text].Caption = null;
        return dataTable;
    }

    private void FillSummaryTable(PdfTableReport table) {
        table.ShowHeader = false;
        table.ShowVerticalLines = false;
        // Each line is trimmed, which drops any trailing carriage return from CRLF text, and then
        // split on tabs. A line with no tab becomes a two-cell row with the text first and null
        // second, so Storms gives [Storms, null], while Total, a tab and 12 gives [Total, 12]. A
        // blank line still adds a row, with an empty first cell.
        string[] array = this.summaryText.Split(new char[] {'\n'});
        char separator = '\t';
        string[] array2 = new string[2];
        for (int i = 0; i < array.Length; i++) {
            string[] array3 = array[i].Trim().Split(new char[] {separator});
            if (array3 != null) {
                if (array3.Length == 1) {
                    array2[0] = array3[0];
                    array3 = array2;
                }
                table.AddRow(array3);
            }
        }
    }
}
