using System;
using System.Collections.Generic;
using System.IO;
using Gigasoft.ProEssentials;
using PCSWMM;

// Form of the program's own, written from its callers: the time series editor, and the helpers
// that turn a loaded series into a project time series.
public class FormTSEditor : ProjectObjectEditorForm
{
	public FormTSEditor(FormMain mainForm, bool selectMode, string title, string okText)
		: base(mainForm, 22, selectMode, title, "Time Series", okText)
	{
		this.grid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_RowsChanged);
		this.grid.UserAddedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.grid_RowsChanged);
		this.grid.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.grid_RowsChanged);
	}

	/// <summary>Set while the grid is cleared for another series.</summary>
	private bool clearing;

	/// <summary>ID of the time series selected when the form opens.</summary>
	internal string InitialSeriesId
	{
		get { return this.SelectedId; }
		set { this.SelectedId = value; }
	}

	protected override TObject NewItem(string id)
	{
		return new TTimeseries();
	}

	protected override void lstItems_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.grid.EndEdit();
		this.clearing = true;
		this.grid.Rows.Clear();
		this.grid.Columns.Clear();
		TTimeseries series = this.Current as TTimeseries;
		if (series == null)
		{
			this.clearing = false;
			return;
		}
		this.grid.Columns.Add("Date", "Date");
		this.grid.Columns.Add("Time", "Time");
		this.grid.Columns.Add("Value", "Value");
		this.grid.AllowUserToAddRows = true;
		for (int i = 0; i < series.Values.Count; i++)
		{
			this.grid.Rows.Add(i < series.Dates.Count ? series.Dates[i] : string.Empty, i < series.Times.Count ? series.Times[i] : string.Empty, series.Values[i]);
		}
		this.clearing = false;
	}

	/// <summary>
	/// Edited, added and deleted rows go back to the series (its dates, times and values, one row
	/// of the grid each), and the project is marked changed. Rows removed as the form is
	/// disposed are no edit.
	/// </summary>
	private void grid_RowsChanged(object sender, EventArgs e)
	{
		TTimeseries series = this.Current as TTimeseries;
		if (series == null || this.clearing || base.Disposing)
		{
			return;
		}
		series.Dates.Clear();
		series.Times.Clear();
		series.Values.Clear();
		foreach (System.Windows.Forms.DataGridViewRow row in this.grid.Rows)
		{
			if (!row.IsNewRow)
			{
				series.AppendRow(new object[] { Cell(row, 0), Cell(row, 1), Cell(row, 2) });
			}
		}
		this.Project.SetHasChanged(true);
	}

	/// <summary>Only the values are numbers; dates and times are written as text.</summary>
	protected override bool IsNumber(int rowIndex, int columnIndex)
	{
		return columnIndex == 2;
	}

	protected override void Restore(TObject item, TObject copy)
	{
		TTimeseries series = (TTimeseries)item;
		series.Dates = ((TTimeseries)copy).Dates;
		series.Times = ((TTimeseries)copy).Times;
		series.Values = ((TTimeseries)copy).Values;
	}

	private static string Cell(System.Windows.Forms.DataGridViewRow row, int column)
	{
		object value = row.Cells[column].Value;
		return value == null ? string.Empty : value.ToString().Trim();
	}

	/// <summary>Nothing is cached; kept for the language change that resets all editors.</summary>
	internal static void ResetCache()
	{
	}

	/// <summary>Header line of an exported time series file.</summary>
	internal static string BuildExportHeader()
	{
		return "Time series data exported " + DateTime.Now.ToString("g");
	}

	internal static string GetFileHeader()
	{
		return FormTSEditor.BuildExportHeader();
	}

	/// <summary>The project's simulation start; today when there is no project.</summary>
	internal static DateTime GetSimulationStart(TProject project)
	{
		return project == null ? DateTime.Today : project.GetStartDateTime();
	}

	internal static DateTime GetStartDate(TProject project)
	{
		return FormTSEditor.GetSimulationStart(project);
	}

	/// <summary>An interval in minutes as H:MM, rounded to the minute.</summary>
	internal static string FormatMinutes(double minutes)
	{
		return FormRaingage.MinutesToTimeText((int)Math.Round(minutes));
	}

	internal static string FormatInterval(double minutes)
	{
		return FormTSEditor.FormatMinutes(minutes);
	}

	/// <summary>
	/// With useLink, a series read from a file becomes a project time series that names the file
	/// instead of holding the values.
	/// </summary>
	internal static bool IsLinked(TimeSeriesType series, bool useLink, string fileName, out TTimeseries result)
	{
		result = null;
		string path = fileName;
		if (path == null && series.Fn != null && series.Fn.TSFile != null)
		{
			path = series.Fn.TSFile.FilePath;
		}
		if (!useLink || string.IsNullOrEmpty(path) || !File.Exists(path))
		{
			return false;
		}
		result = new TTimeseries();
		result.ID = series.ID;
		result.Filename = path;
		return true;
	}

	/// <summary>
	/// A project time series holding the values of a loaded series; false when it has none.
	/// </summary>
	internal static bool ToProjectTimeseries(TimeSeriesType series, bool isRainfall, string source, out TTimeseries result)
	{
		result = null;
		if (series == null || series.Time == null || series.Time.Length == 0)
		{
			return false;
		}
		result = series.ToTTimeseries(false);
		if (!string.IsNullOrEmpty(source))
		{
			result.Comment = source;
		}
		return result.Values.Count > 0;
	}

	internal static bool TryCreateTimeseries(TimeSeriesType series, bool isRainfall, string source, out TTimeseries result)
	{
		return FormTSEditor.ToProjectTimeseries(series, isRainfall, source, out result);
	}

	/// <summary>Clears a chart's data and annotations before it is drawn again.</summary>
	internal static void ClearChart(Pesgo chart)
	{
		chart.PeData.Subsets = 0;
		chart.PeData.Points = 0;
		chart.PeAnnotation.Graph.X.Clear();
		chart.PeAnnotation.Graph.Y.Clear();
		chart.PeAnnotation.Graph.Type.Clear();
		chart.PeAnnotation.Graph.Text.Clear();
		chart.PeAnnotation.Graph.Color.Clear();
	}
}
