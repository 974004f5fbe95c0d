// Stand-in for the HEC-DSS library (Hec.Dss): reads and writes DSS files of time series, a format
// whose engine is not here. Opening a file works, but its catalog lists no records and a series read
// from it has no values, so the program shows its "no records" message; writing writes nothing and
// returns a non-zero status, so the program logs the series as not written. Date and interval
// helpers do the plain conversions. Only what the program calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Hec.Dss
{
	public enum RecordType
	{
		Regular
	}

	/// <summary>A record path /A/B/C/D/E/F/. The record type, data type, units and ordinates given
	/// with it are not kept: no record is written.</summary>
	public class DssPath
	{
		protected DssPath()
		{
		}

		public DssPath(string apart, string bpart, string cpart, string dpart, string epart, string fpart,
			RecordType recordType, string dataType, string units, double xOrdinate, double yOrdinate, double zOrdinate)
		{
			Apart = apart;
			Bpart = bpart;
			Cpart = cpart;
			Dpart = dpart;
			Epart = epart;
			Fpart = fpart;
		}

		public string Apart { get; }

		public string Bpart { get; }

		public string Cpart { get; }

		public string Dpart { get; }

		public string Epart { get; }

		public string Fpart { get; }
	}

	/// <summary>One catalog row standing for a whole series across its blocks.</summary>
	public class DssPathCondensed : DssPath
	{
	}

	public class DssCatalog
	{
		public IList<DssPathCondensed> CondensedPaths { get; } = new List<DssPathCondensed>();
	}

	public class TimeSeries
	{
		public DssPath Path { get; set; }

		public string Units { get; set; }

		public string DataType { get; set; }

		public DateTime[] Times { get; set; } = new DateTime[0];

		public double[] Values { get; set; } = new double[0];
	}

	public class DssReader : IDisposable
	{
		public DssReader(string fileName)
		{
		}

		/// <summary>Lists no records.</summary>
		public DssCatalog GetCatalog(bool includeRecordCounts)
		{
			return new DssCatalog();
		}

		/// <summary>Returns a series with no values.</summary>
		public TimeSeries GetTimeSeries(DssPath path)
		{
			return new TimeSeries { Path = path };
		}

		public void Dispose()
		{
		}
	}

	public class DssWriter : IDisposable
	{
		/// <summary>Status for a series that was not written.</summary>
		private const int NotWritten = -1;

		public DssWriter(string fileName)
		{
		}

		/// <summary>Writes nothing; returns a non-zero status.</summary>
		public int Write(TimeSeries timeSeries, bool storeFlags)
		{
			return NotWritten;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>DSS date and time text: date as ddMMMyyyy (e.g. 05JAN2020), time as HHmm (2400 is the
	/// end of the day).</summary>
	public static class Time
	{
		public static void DateTimeToHecDateTime(DateTime dateTime, out string hecDate, out string hecTime)
		{
			hecDate = dateTime.ToString("ddMMMyyyy", CultureInfo.InvariantCulture).ToUpperInvariant();
			hecTime = dateTime.ToString("HHmm", CultureInfo.InvariantCulture);
		}

		public static DateTime ConvertFromHecDateTime(string hecDate, string hecTime)
		{
			DateTime date = DateTime.ParseExact(hecDate.Trim(), "ddMMMyyyy", CultureInfo.InvariantCulture);
			string time = hecTime.Trim().Replace(":", "");
			int hours = int.Parse(time.Substring(0, 2), CultureInfo.InvariantCulture);
			int minutes = int.Parse(time.Substring(2, 2), CultureInfo.InvariantCulture);
			return date.AddHours(hours).AddMinutes(minutes);
		}
	}

	/// <summary>Names of the regular DSS intervals (the E part of a path).</summary>
	public static class TimeWindow
	{
		private static readonly int[] Seconds =
		{
			1, 2, 3, 4, 5, 6, 10, 15, 20, 30,
			60, 120, 180, 240, 300, 360, 600, 720, 900, 1200, 1800,
			3600, 7200, 10800, 14400, 21600, 28800, 43200, 86400, 604800
		};

		private static readonly string[] Names =
		{
			"1Second", "2Second", "3Second", "4Second", "5Second", "6Second", "10Second", "15Second", "20Second", "30Second",
			"1Minute", "2Minute", "3Minute", "4Minute", "5Minute", "6Minute", "10Minute", "12Minute", "15Minute", "20Minute", "30Minute",
			"1Hour", "2Hour", "3Hour", "4Hour", "6Hour", "8Hour", "12Hour", "1Day", "1Week"
		};

		/// <summary>The interval name for a step, or an empty string when the step is not a DSS
		/// interval.</summary>
		public static string GetInterval(TimeSpan step)
		{
			int index = Array.IndexOf(Seconds, (int)step.TotalSeconds);
			return index < 0 ? string.Empty : Names[index];
		}
	}
}
