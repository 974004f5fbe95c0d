/*
 * Holds the rainfall depth a time series delivers within a gage's window, from StartTime for
 * Duration minutes. The constructor stores gage, duration, series and the series volume, then
 * Accumulate sums value times hours per interval. FindStartIndex and FindEndIndex add the partial
 * intervals at the window edges straight into accumulated, so Accumulate resets it first. The
 * scaled total is that sum times the constructor's factor. Every setter is private, so a window is
 * fixed once built.
 */
using System;

internal struct RainfallWindow
{
	private PCSWMM.TimeSeriesType series;
    private double scale;
    private double accumulated;
	
	private PCSWMM.TRaingage gage;
    private double scaledTotal;
    private double duration;

	internal readonly PCSWMM.TimeSeriesType GetSeries()
	{
		return this.series;
	}

	private void SetSeries(PCSWMM.TimeSeriesType value)
	{
		this.series = value;
	}

	internal readonly double GetScale()
	{
		return this.scale;
	}

	private void SetScale(double value)
	{
		this.scale = value;
	}

	internal readonly double GetAccumulated()
	{
		return this.accumulated;
	}

	private void SetAccumulated(double value)
	{
		this.accumulated = value;
	}

	internal readonly PCSWMM.TRaingage GetGage()
	{
		return this.gage;
	}

	private void SetGage(PCSWMM.TRaingage value)
	{
		this.gage = value;
	}

	internal readonly double GetScaledTotal()
	{
		return this.scaledTotal;
	}

	private void SetScaledTotal(double value)
	{
		this.scaledTotal = value;
	}

	internal readonly double GetDuration()
	{
		return this.duration;
	}

	private void SetDuration(double value)
	{
		this.duration = value;
	}

	internal RainfallWindow(PCSWMM.TRaingage rainGage, PCSWMM.TimeSeriesType timeSeries, double factor) : this()
	{
		this.SetGage(rainGage);
		// rainGage is dereferenced here, so it must not be null.
		this.SetDuration(rainGage.Duration);
		this.SetSeries(timeSeries);
		this.SetAccumulated(0.0);
		this.SetScaledTotal(0.0);
		// Scale is the whole series volume rounded to 3 decimals, and it is 0 when there is no
		// series. Accumulate is skipped when there is no series, so both totals stay 0.
		this.SetScale((timeSeries != null) ? System.Math.Round(timeSeries.ComputeVolume(), 3) : 0.0);
		if (timeSeries != null)
		{
			this.Accumulate(factor);
		}
	}
	/// <summary>
	/// Calls FindStartIndex before FindEndIndex, then adds whole intervals from start up to end.
	/// Example: samples at 0:00, 1:00, 2:00 and 3:00 with values 2, 4, 6 and a window from 0:30
	/// lasting 120 minutes. The start adds 0.5 h × 2 = 1, the end adds 0.5 h × 6 = 3, and the loop
	/// adds 1 h × 4 = 4, for 8. A factor of 0.5 then gives a scaled total of 4.
	/// </summary>
	private void Accumulate(double factor)
	{
		this.SetAccumulated(0.0);
		int i = this.FindStartIndex();
		for (int num = this.FindEndIndex(i); i < num; i++)
		{
			System.TimeSpan timeSpan = this.GetSeries().Time[i + 1] - this.GetSeries().Time[i];
			this.SetAccumulated(this.GetAccumulated() + (this.GetSeries().Value[i] * timeSpan.TotalHours));
		}
		this.SetScaledTotal(this.GetAccumulated() * factor);
	}

	/// <summary>
	/// Window end is StartTime plus Duration minutes. An exact sample match returns that index. An
	/// end inside an interval adds that interval's value times the hours from its sample to the
	/// end, then returns its index. Otherwise the result stays 0.
	/// </summary>
	private int FindEndIndex(int startIndex)
	{
		int result = 0;
		System.DateTime dateTime = this.GetGage().StartTime.AddMinutes(this.GetGage().Duration);
		// The final sample is not tested in the loop; a window ending there or beyond is handled
		// after it and ends at the final sample.
		for (int i = startIndex + 1; i < this.GetSeries().Time.Length - 1; i++)
		{
			System.DateTime dateTime2 = this.GetSeries().Time[i];
			if (dateTime2 == dateTime)
			{
				result = i;
				break;
			}
			if (dateTime2 >= dateTime || dateTime >= this.GetSeries().Time[i + 1])
			{
				continue;
			}
			System.TimeSpan timeSpan = dateTime - dateTime2;
			this.SetAccumulated(this.GetAccumulated() + this.GetSeries().Value[i] * timeSpan.TotalHours);
			result = i;
			break;
		}
		int last = this.GetSeries().Time.Length - 1;
		if (last >= 0 && dateTime >= this.GetSeries().Time[last])
		{
			result = last;
		}
		return result;
	}

	/// <summary>
	/// An exact match returns that index. A start inside an interval adds the part from the start
	/// to the next sample and returns the next index, so Accumulate does not count that interval
	/// again. With no match the result is 0, which sums from the first sample.
	/// </summary>
	private int FindStartIndex()
	{
		int result = 0;
		for (int i = 0; i < this.GetSeries().Time.Length - 1; i++)
		{
			System.DateTime dateTime = this.GetSeries().Time[i];
			if (dateTime == this.GetGage().StartTime)
			{
				result = i;
				break;
			}
			if (dateTime >= this.GetGage().StartTime || this.GetGage().StartTime >= this.GetSeries().Time[i + 1])
			{
				continue;
			}
			System.TimeSpan timeSpan = this.GetSeries().Time[i + 1] - this.GetGage().StartTime;
			this.SetAccumulated(this.GetAccumulated() + this.GetSeries().Value[i] * timeSpan.TotalHours);
			result = i + 1;
			break;
		}
		return result;
	}
}
