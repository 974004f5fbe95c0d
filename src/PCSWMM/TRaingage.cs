/*
 * Holds a rain gage's fifteen property strings, map position, start time, duration and one
 * uncertainty flag. TryGetTimeSeries opens the file named in slot 12 if it exists and loads.
 * TryGetTimeSeriesFromFile then asks the file's first Fns entry for the station named in slot 13.
 * Both return false when any step fails.
 */
using System;
using System.IO;

namespace PCSWMM
{
	[Serializable]
	public class TRaingage : TObject
	{
		public TRaingage()
		{
			this.ObjType = 2;
			this.Data = new string[15];
			this.ID = "";
			AppHelpers.CopyStringArray(FormRaingage.DefaultGageData, this.Data);
			// The start time defaults to the current local time at construction.
			this.StartTime = DateTime.Now;
			this.Duration = 0.0;
			this.UncertainData = new int[1];
		}

		public override TObject CreateCopy()
		{
			TRaingage tr = new TRaingage
			{
				ID = this.ID,
				X = this.X,
				Y = this.Y
			};
			AppHelpers.CopyStringArray(this.Data, tr.Data);
			tr.StartTime = this.StartTime;
			tr.Duration = this.Duration;
			this.UncertainData.CopyTo(tr.UncertainData, 0);
			return tr;
		}

		/// <summary>
		/// An empty name, a missing file or a failed load leaves the file null, which the next call
		/// turns into false.
		/// </summary>
		internal bool TryGetTimeSeries(out TimeSeriesType timeSeries)
		{
			string text = this.Data[FILE_NAME_INDEX];
			FileType filetype = null;
			if (!string.IsNullOrEmpty(text) && File.Exists(text))
			{
				filetype = FileType.FromPath(text);
				if (!filetype.LoadContents(false))
				{
					filetype = null;
				}
			}
			return this.TryGetTimeSeriesFromFile(filetype, out timeSeries);
		}

		internal bool TryGetTimeSeriesFromFile(FileType file, out TimeSeriesType timeSeries)
		{
			timeSeries = null;
			// A null file, or one with no Fns entries, gives false.
			if (file == null || file.Fns.Count == 0)
			{
				return false;
			}
			string text = this.Data[STATION_INDEX];
			TimeSeriesType timeSeriesType;
			if (file.Fns[0].TryGetLocation(text, out timeSeriesType))
			{
				timeSeries = timeSeriesType;
				return true;
			}
			return false;
		}

		internal const int NAME_INDEX = 0;

		internal const int X_INDEX = 1;

		internal const int Y_INDEX = 2;

		internal const int DESC_INDEX = 3;

		internal const int TAG_INDEX = 4;

		internal const int RAIN_FORMAT_INDEX = 5;

		internal const int RAIN_INTERVAL_INDEX = 6;

		internal const int Snow_Catch_Factor_Index = 7;

		internal const int DATA_SRC_INDEX = 8;

		internal const int DATA_TS_INDEX = 10;

		internal const int FILE_NAME_INDEX = 12;

		internal const int STATION_INDEX = 13;

		internal const int RAIN_UNITS_INDEX = 14;

		/// <summary>
		/// The two data source names, indexed by Timeseries_Index and File_Index.
		/// </summary>
		internal static readonly string[] RaingageDataSource = new string[]
		{
			"TIMESERIES",
			"FILE"
		};

		internal const int Timeseries_Index = 0;

		internal const int File_Index = 1;

		public double X;

		public double Y;

		public int[] UncertainData;

		public DateTime StartTime;

		public double Duration;
	}
}
