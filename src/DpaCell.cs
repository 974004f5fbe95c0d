/*
 * Turns a series of running-total rainfall readings for one grid cell into per-interval increments
 * and rates. AddRainfall keeps Timestamps and Amounts as parallel lists of increments whose sum
 * tracks the latest reading, dropping entries older than one hour before the new time.
 * AddRainfallWithRate then appends the newest increment divided by its interval length to
 * RainfallSeries, one value per call.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class DpaCell
{
	public string Name;

	public TGIS_Point Center;

	public bool IsInitialized;

	public List<double> RainfallSeries;

	public List<DateTime> Timestamps;

	public List<double> Amounts;

	public long LinkedShapeUid;

	public long CellShapeUid;

	public DateTime LastTime;

	public DpaCell(string name)
	{
		Name = name;
		IsInitialized = false;
		RainfallSeries = new List<double>();
		Timestamps = new List<DateTime>();
		Amounts = new List<double>();
	}

	public void AddRainfall(DateTime time, double amount)
	{
		// A zero reading restarts the window with a single zero entry and marks the cell
		// initialized. Until that happens, every later increment is forced to zero, so totals only
		// count from a zero baseline.
		if (amount == 0.0)
		{
			Timestamps.Clear();
			Amounts.Clear();
			Timestamps.Add(time);
			LastTime = time;
			Amounts.Add(amount);
			IsInitialized = true;
			return;
		}
		if (Timestamps.Count == 0)
		{
			if (IsInitialized)
			{
				Timestamps.Add(time);
				Amounts.Add(amount);
			}
			else
			{
				Timestamps.Add(time);
				Amounts.Add(0.0);
			}
			LastTime = time;
			return;
		}
		// LastTime moves only on a zero reading, on a first entry, or after a trim, so this gap
		// can span several readings.
		TimeSpan timeSpan = time - LastTime;
		if (timeSpan.TotalHours > 1.0)
		{
			// Example: entries 10:00 (0), 10:30 (3), 11:00 (2), LastTime 10:00, new reading 4 at
			// 11:15. windowStart is 10:15, so the 10:30 increment is prorated to 900/1800 × 3 =
			// 1.5 and the 10:00 entry is dropped. The new increment is then 4 − 3.5 = 0.5.
			DateTime windowStart = time.AddHours(-1.0);
			if (windowStart > LastTime && windowStart < Timestamps[0])
			{
				if (Amounts[0] != 0.0)
				{
					timeSpan = Timestamps[0] - LastTime;
					double totalSeconds = timeSpan.TotalSeconds;
					timeSpan = Timestamps[0] - windowStart;
					double remaining = timeSpan.TotalSeconds * Amounts[0] / totalSeconds;
					Amounts[0] = remaining;
				}
			}
			else
			{
				int i;
				if (windowStart >= Timestamps[Timestamps.Count - 1])
				{
					Timestamps.Clear();
					Amounts.Clear();
				}
				for (i = 1; i < Timestamps.Count; i++)
				{
					if (windowStart == Timestamps[i])
					{
						for (int j = i; j >= 0; j--)
						{
							Timestamps.RemoveAt(j);
							Amounts.RemoveAt(j);
						}
						break;
					}
					if (windowStart > Timestamps[i - 1] && windowStart < Timestamps[i])
					{
						if (Amounts[i] != 0.0)
						{
							timeSpan = Timestamps[i] - Timestamps[i - 1];
							double intervalSeconds = timeSpan.TotalSeconds;
							timeSpan = Timestamps[i] - windowStart;
							double remaining = timeSpan.TotalSeconds * Amounts[i] / intervalSeconds;
							Amounts[i] = remaining;
						}
						for (int k = i - 1; k >= 0; k--)
						{
							Timestamps.RemoveAt(k);
							Amounts.RemoveAt(k);
						}
						break;
					}
				}
			}
			LastTime = windowStart;
		}
		// The new increment is the reading less the retained increments, clamped below at zero.
		if (IsInitialized)
		{
			for (int k = 0; k < Amounts.Count; k++)
			{
				amount -= Amounts[k];
			}
		}
		else
		{
			amount = 0.0;
		}
		if (amount < 0.0)
		{
			amount = 0.0;
		}
		Timestamps.Add(time);
		Amounts.Add(amount);
	}

	public void AddRainfallWithRate(DateTime time, double amount)
	{
		AddRainfall(time, amount);
		// With one entry, previousTime equals time and the rate is zero. Otherwise an increment of
		// 0.5 over 15 minutes gives 2.0 per hour.
		amount = Amounts[Amounts.Count - 1];
		DateTime previousTime = Timestamps[Timestamps.Count - 1];
		if (Timestamps.Count > 1)
		{
			previousTime = Timestamps[Timestamps.Count - 2];
		}
		TimeSpan timeSpan = time - previousTime;
		double rate = 0.0;
		rate = ((!(timeSpan.TotalHours > 0.0)) ? 0.0 : (amount / timeSpan.TotalHours));
		RainfallSeries.Add(rate);
	}
}
