/*
 * Shows the time of the selected entry in a time series as button text. A click or arrow click
 * opens a popup line chart of the series, with a vertical line at the selected time. A left click
 * on the chart is converted to a time and snapped to the nearest sample. The popup is then closed,
 * and if the index changed the text is updated and PointSelected is raised. The chart is created
 * once and reused. The series times are converted to OLE dates and cached until a different time
 * array is passed in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

internal class TimeSeriesPicker : CommandOptionButton
{
	public event TimeSeriesPicker.PointSelectedHandler PointSelected
	{
		add
		{
			// The handlers are stored in pointSelected, which chart_MouseClick invokes directly.
			this.pointSelected = (Delegate.Combine(this.pointSelected, value) as TimeSeriesPicker.PointSelectedHandler);
		}
		remove
		{
			this.pointSelected = (Delegate.Remove(this.pointSelected, value) as TimeSeriesPicker.PointSelectedHandler);
		}
	}

	public TimeSeriesType Series
	{
		get
		{
			return this.series;
		}
		set
		{
			this.series = value;
		}
	}

	public int SelectedIndex
	{
		get
		{
			return this.selectedIndex;
		}
		set
		{
			this.selectedIndex = value;
		}
	}

	public TimeSeriesPicker()
	{
		base.Location = new Point(8, 8);
		base.Size = new Size(150, 23);
		// A plain click and an arrow click both open the chart.
		this.Click += new EventHandler(this.TimeSeriesPicker_ArrowClick);
		base.ArrowClick += new EventHandler(this.TimeSeriesPicker_ArrowClick);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		// The lazily created chart is disposed and cleared here.
		if (this.chart != null)
		{
			this.chart.Dispose();
			this.chart = null;
		}
	}

	private void TimeSeriesPicker_ArrowClick(object sender, EventArgs e)
	{
		this.ShowChartPopup();
	}

	private void ShowChartPopup()
	{
		try
		{
			// Without a series the click does nothing.
			if (this.Series != null)
			{
				this.PrepareChart();
				NPopup popup = AppContext.MainForm.CreatePopup(this);
				popup.PlacementTarget = this;
				popup.HostedControl = this.chart;
				popup.Size = new Nevron.GraphicsCore.NSize(this.chart.Size);
				// The popup is kept in the chart's Tag so chart_MouseClick can close it after a
				// pick.
				this.chart.Tag = popup;
				popup.Display();
				popup.Dispose();
				popup = null;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void PrepareChart()
	{
		this.EnsureChart();
		// The shared chart settings are applied first, so the picker-specific properties set after
		// them take effect.
		AppContext.MainForm.Graph.ApplyChartSettings(this.chart);
		this.chart.PeUserInterface.Allow.Zooming = AllowZooming.None;
		this.LoadChartData();
		this.chart.PeGrid.WorkingAxis = 0;
		this.chart.PePlot.Method = SGraphPlottingMethod.Line;
		this.chart.PeColor.GraphForeground = Color.Gray;
		this.chart.PeColor.Text = Color.Black;
		this.chart.PeData.SequentialDataX = SequentialData.IncreasingYes;
		this.chart.PeData.SequentialDataY = SequentialData.IncreasingNo;
		this.chart.PeUserInterface.HotSpot.Data = false;
		this.chart.PeUserInterface.Cursor.Mode = CursorMode.DataPoint;
		this.chart.PeUserInterface.Cursor.MouseCursorControl = true;
		this.MarkSelectedTime();
		this.ConfigureYAxis();
		this.chart.PeFunction.ReinitializeResetImage();
		this.chart.PeData.DateTimeMode = true;
		this.chart.Refresh();
	}

	private void ConfigureYAxis()
	{
		this.chart.PeString.YAxisLabel = this.Series.Fn.Name;
		if (!this.Series.MaxMinSet)
		{
			this.Series.UpdateMinMax();
		}
		if (this.Series.MaxValue > this.Series.MinValue)
		{
			// Pads the range by one twelfth on each side: min 0 and max 12 give an axis from -1 to
			// 13. A flat series, where max is not above min, falls back to automatic scaling.
			double margin = (this.Series.MaxValue - this.Series.MinValue) / 12f;
			this.chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
			this.chart.PeGrid.Configure.ManualMaxY = this.Series.MaxValue + margin;
			this.chart.PeGrid.Configure.ManualMinY = this.Series.MinValue - margin;
			return;
		}
		this.chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
	}

	private void MarkSelectedTime()
	{
		// LoadChartData must have filled times first. A SelectedIndex outside the time array
		// throws here.
		this.chart.PeAnnotation.Line.XAxis[0] = this.times[this.SelectedIndex];
		this.chart.PeAnnotation.Line.XAxisType[0] = LineAnnotationType.MediumThinSolid;
		this.chart.PeAnnotation.Line.XAxisColor[0] = AppContext.MainForm.CursorLineColor;
	}

	private void LoadChartData()
	{
		// These variables exist only to satisfy the by-reference parameter of PEvsetEx.
		double timeDummy = 0.0;
		float valueDummy = 0f;
		this.CacheTimes(this.Series);
		this.chart.PeData.Subsets = 1;
		this.chart.PeData.Points = this.Series.Value.Length;
		LocationStyle style = AppContext.MainForm.Graph.GetLocationStyle(this.Series.ID);
		this.chart.PeColor.SubsetColors[0] = style.Color;
		this.chart.PePlot.SubsetLineTypes[0] = style.LineType;
		this.chart.PePlot.SubsetPointTypes[0] = style.PointType;
		// The cached dates and the series values are handed to the chart object. Both transfers
		// use times.Length as the count, while the point count comes from Value.Length.
		Api.PEvsetEx(this.chart.PeSpecial.HObject, 3013, 0, this.times.Length, this.times, ref timeDummy);
		Api.PEvsetEx(this.chart.PeSpecial.HObject, 2140, 0, this.times.Length, this.Series.Value, ref valueDummy);
	}

	private void CacheTimes(TimeSeriesType timeSeries)
	{
		// Times are converted to OLE dates once and cached. They are rebuilt whenever the source
		// time array differs from the one they were built from.
		if (this.times == null || !object.ReferenceEquals(this.timesSource, timeSeries.Time))
		{
			this.timesSource = timeSeries.Time;
			this.times = new double[timeSeries.Time.Length];
			for (int i = 0; i < this.times.Length; i++)
			{
				this.times[i] = timeSeries.Time[i].ToOADate();
			}
		}
	}

	private void EnsureChart()
	{
		if (this.chart == null)
		{
			this.chart = new Pesgo();
			this.chart.Size = AppHelpers.ScaleDimensions(600, 218);
			this.chart.MouseClick += new MouseEventHandler(this.chart_MouseClick);
		}
	}

	private void chart_MouseClick(object sender, MouseEventArgs e)
	{
		try
		{
			if (e.Button == MouseButtons.Left)
			{
				int subset = 0;
				int x = e.X;
				int y = e.Y;
				double xValue = 0.0;
				double yValue = 0.0;
				// The pixel is converted to a graph x value, which is an OLE date because the
				// chart's x data are OLE dates.
				this.chart.PeFunction.ConvPixelToGraph(ref subset, ref x, ref y, ref xValue, ref yValue, false, false, false);
				int index = this.FindNearestIndex(xValue);
				((NPopup)this.chart.Tag)?.Close();
				this.chart.PeFunction.Reset();
				this.chart.Refresh();
				// PointSelected is raised only when the picked index differs from the current one.
				if (index != this.SelectedIndex)
				{
					this.SelectedIndex = index;
					this.UpdateText();
					if (this.pointSelected != null)
					{
						this.pointSelected(this, new PointSelectedEventArgs(index));
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private int FindNearestIndex(double time)
	{
		// Returns 0 when there are no times or the time lies before the first sample, and the last
		// index when it lies beyond the last. Between two samples the nearer one wins, and ties go
		// to the later one. Example: with times 1, 3 and 7 and time 5, the gaps are 2 and 2, so
		// index 2 is returned.
		if (this.times != null && time >= this.times[0])
		{
			for (int i = 1; i < this.times.Length; i++)
			{
				if (time == this.times[i - 1])
				{
					return i - 1;
				}
				if (time == this.times[i])
				{
					return i;
				}
				if (this.times[i - 1] < time && time < this.times[i])
				{
					if (time - this.times[i - 1] >= this.times[i] - time)
					{
						return i;
					}
					return i - 1;
				}
			}
			return this.times.Length - 1;
		}
		return 0;
	}

	internal void LoadSeries(TimeSeriesType timeSeries, int index)
	{
		this.Series = timeSeries;
		this.SelectedIndex = index;
		// Data are loaded on demand before UpdateText reads the time array.
		if (timeSeries != null && !timeSeries.IsLoaded)
		{
			timeSeries.EnsureLoaded();
		}
		this.UpdateText();
	}

	private void UpdateText()
	{
		// A null series or time array leaves the text null. Otherwise the text is the selected
		// time's default string.
		this.Text = this.Series?.Time?[this.SelectedIndex].ToString();
	}

	internal int GetPreferredWidth()
	{
		// The width is the text width plus two button heights.
		return AppHelpers.MeasureTextWidth(this.Text, this.Font) + base.Height * 2;
	}

	public delegate void PointSelectedHandler(object sender, PointSelectedEventArgs e);

	private TimeSeriesPicker.PointSelectedHandler pointSelected;

	private Pesgo chart;

	private double[] times;

	/// <summary>
	/// The time array the cached OLE dates were built from, compared by reference.
	/// </summary>
	private object timesSource;

	private TimeSeriesType series;

	private int selectedIndex;
}

internal class PointSelectedEventArgs : EventArgs
{
	public PointSelectedEventArgs(int selectedIndex)
	{
		this.SelectedIndex = selectedIndex;
	}

	public int SelectedIndex;
}
