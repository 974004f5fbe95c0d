using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

/// <summary>
/// Options of a return-period analysis (annual peaks, event durations, IDF curves): the plotting
/// position (with its offset when custom), and, when asked for, the rainfall series to analyse.
/// The choices are handed back in Analysis (periodAnalysis) and selectedTimeSeries.
/// </summary>
public class FormIDFOptions : Form
{
	/// <summary>Plotting-position formulas of the return-period analyses.</summary>
	public enum TPlottingPositions
	{
		California,
		Unknown,
		Hazen,
		Chegodayev,
		Weibull,
		Blom,
		Gringorten,
		Cunnane,
		Custom
	}

	internal PeriodAnalysis periodAnalysis = new PeriodAnalysis();

	internal TimeSeriesType selectedTimeSeries;

	private Dictionary<string, TimeSeriesType> timeSeries;

	private ComboBox cmbSeries;

	private ComboBox cmbPosition;

	private NumericUpDown numOffset;

	private CheckBox chkPeaks;

	private CheckBox chkAverages;

	/// <param name="main">Main form the analysis runs in.</param>
	/// <param name="durationOptions">Shows the peak and average choices of duration analyses.</param>
	/// <param name="selectSeries">Shows the series list filled by LoadTimeSeries.</param>
	public FormIDFOptions(FormMain main, bool durationOptions, bool selectSeries)
	{
		periodAnalysis.plottingPosition = TPlottingPositions.Gringorten;
		int y = 12;
		if (selectSeries)
		{
			Controls.Add(new Label { Text = "Series:", AutoSize = true, Location = new Point(12, y + 3) });
			cmbSeries = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, y), Width = 200 };
			Controls.Add(cmbSeries);
			y += 30;
		}
		Controls.Add(new Label { Text = "Plotting position:", AutoSize = true, Location = new Point(12, y + 3) });
		cmbPosition = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, y), Width = 200 };
		foreach (TPlottingPositions position in Enum.GetValues(typeof(TPlottingPositions)))
		{
			cmbPosition.Items.Add(FormEventDurationAnalysis.GetPlottingPositionName(position));
		}
		cmbPosition.SelectedIndex = (int)periodAnalysis.plottingPosition;
		cmbPosition.SelectedIndexChanged += cmbPosition_SelectedIndexChanged;
		Controls.Add(cmbPosition);
		y += 30;
		Controls.Add(new Label { Text = "Offset:", AutoSize = true, Location = new Point(12, y + 3) });
		numOffset = new NumericUpDown { Location = new Point(130, y), Width = 80, DecimalPlaces = 2, Increment = 0.05m, Minimum = 0m, Maximum = 0.5m, Enabled = false };
		Controls.Add(numOffset);
		y += 30;
		if (durationOptions)
		{
			chkPeaks = new CheckBox { Text = "Show peaks", AutoSize = true, Location = new Point(130, y), Checked = periodAnalysis.showPeaks };
			Controls.Add(chkPeaks);
			y += 25;
			chkAverages = new CheckBox { Text = "Show averages", AutoSize = true, Location = new Point(130, y), Checked = periodAnalysis.showAverages };
			Controls.Add(chkAverages);
			y += 30;
		}
		Button btnOK = new Button { Text = "OK", Location = new Point(174, y), Width = 75, DialogResult = DialogResult.OK };
		Button btnCancel = new Button { Text = "Cancel", Location = new Point(255, y), Width = 75, DialogResult = DialogResult.Cancel };
		btnOK.Click += btnOK_Click;
		Controls.Add(btnOK);
		Controls.Add(btnCancel);
		AcceptButton = btnOK;
		CancelButton = btnCancel;
		ClientSize = new Size(342, y + 35);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
	}

	public PeriodAnalysis Analysis
	{
		get { return periodAnalysis; }
	}

	/// <summary>Fills the series list; the first series is selected.</summary>
	internal void LoadTimeSeries(Dictionary<string, TimeSeriesType> series)
	{
		timeSeries = series;
		if (cmbSeries == null)
		{
			return;
		}
		cmbSeries.Items.Clear();
		foreach (string name in series.Keys)
		{
			cmbSeries.Items.Add(name);
		}
		if (cmbSeries.Items.Count > 0)
		{
			cmbSeries.SelectedIndex = 0;
		}
	}

	private void cmbPosition_SelectedIndexChanged(object sender, EventArgs e)
	{
		numOffset.Enabled = cmbPosition.SelectedIndex == (int)TPlottingPositions.Custom;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		periodAnalysis.plottingPosition = (TPlottingPositions)cmbPosition.SelectedIndex;
		periodAnalysis.offset = (double)numOffset.Value;
		if (chkPeaks != null)
		{
			periodAnalysis.showPeaks = chkPeaks.Checked;
			periodAnalysis.showAverages = chkAverages.Checked;
		}
		if (cmbSeries != null && timeSeries != null && cmbSeries.SelectedItem != null)
		{
			timeSeries.TryGetValue((string)cmbSeries.SelectedItem, out selectedTimeSeries);
		}
	}
}
