using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

/// <summary>
/// Table of the annual peaks of a series (largest first, as the graph hands them): rank, peak,
/// exceedance probability by the plotting position chosen in the IDF options, and the return
/// period in years (its inverse).
/// </summary>
public class FormAnnualPeakValues : Form
{
	public FormAnnualPeakValues(PeriodAnalysis analysis, List<float> peaks, PCSWMM.TimeSeriesType timeSeries)
	{
		Text = timeSeries?.ID ?? string.Empty;
		StartPosition = FormStartPosition.CenterParent;
		MinimizeBox = false;
		ShowInTaskbar = false;
		ClientSize = new Size(420, 400);
		DataGridView grid = new DataGridView
		{
			Location = new Point(8, 8),
			Size = new Size(404, 350),
			Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
			ReadOnly = true,
			AllowUserToAddRows = false,
			AllowUserToDeleteRows = false,
			RowHeadersVisible = false,
			AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
			ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText
		};
		string units = timeSeries?.Fn?.DataUnits;
		grid.Columns.Add("rank", "#");
		grid.Columns.Add("peak", string.IsNullOrEmpty(units) ? timeSeries?.ID ?? string.Empty : units);
		grid.Columns.Add("p", "P");
		grid.Columns.Add("t", "T");
		int count = peaks.Count;
		for (int i = 0; i < count; i++)
		{
			double p = FormEventDurationAnalysis.ComputePlottingPosition(analysis, i + 1, count);
			string period = p > 0.0 ? (1.0 / p).ToString("0.##", CultureInfo.CurrentCulture) : string.Empty;
			grid.Rows.Add(i + 1, peaks[i].ToString("0.###", CultureInfo.CurrentCulture), p.ToString("0.####", CultureInfo.CurrentCulture), period);
		}
		Button btnClose = new Button { Text = Localizer2.GetLocalizedString("199"), DialogResult = DialogResult.Cancel, Location = new Point(337, 366), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
		CancelButton = btnClose;
		Controls.AddRange(new Control[] { grid, btnClose });
	}
}
