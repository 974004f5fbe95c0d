/*
 * Shows a ReportItem in a FormReporting, hides it, and reports visibility and title.
 */
using System.Windows.Forms;

internal interface IReportHost
{
	Control Parent { get; }

	string GetTitle();

	void Show(ReportItem item, FormReporting form);

	void Hide();

	bool IsVisible();
}
