/// <summary>
/// Read-only report settings; of these, only the PDF path has a setter.
/// </summary>
internal interface IReportOptions
{
	bool AddCoverPage { get; }

	bool AddFooter { get; }

	bool MarkAsDraft { get; }

	string PDFPath { get; }

	string Name { get; }

	void SetPdfPath(string path);
}
