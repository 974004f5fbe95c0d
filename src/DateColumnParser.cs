/*
 * Works out how each grid row yields a timestamp from per-column type codes, then parses rows into
 * DateTime values. The constructor splits the current culture's short date pattern into three
 * parts and a separator. TryLoadColumns checks that the column types make a usable date, asking
 * the user for a start date when none exists. MapColumns records the column indices, Initialize
 * builds the date format, and TryParseRow then relies on all of this state for each row.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

internal class DateColumnParser
{
	/// <summary>
	/// Column type codes returned by the getColumnType callback; the scanning loops below compare
	/// against these same numbers written as literals.
	/// </summary>
	private const int DateTimeColumnType = 3;

	private const int DateColumnType = 4;

	private const int TimeColumnType = 5;

	private const int YearColumnType = 6;

	private const int MonthColumnType = 7;

	private const int DayColumnType = 8;

	private const int HourColumnType = 9;

	private const int MinuteColumnType = 10;

	private bool useStartDate;

	private bool useRowInterval;

	private int intervalMinutes;

	private DateTime startDate;

	private int timeColumn;

	private int dateTimeColumn;

	private int dateColumn;

	private int yearColumn;

	private int minuteColumn;

	private int dayColumn;

	private int monthColumn;

	private int hourColumn;

	internal string FirstDatePart;

	internal string SecondDatePart;

	internal string ThirdDatePart;

	internal string DateSeparator;

	private DateTimeFormatInfo dateFormat;

	private string[] datePatterns;

	private bool hasDateSeparator;

	private bool suppressMessages;

	private bool requireDate;

	private int firstDataRow;

	private string rowErrorFormat;

	private string valueErrorFormat;

	public DateColumnParser()
	{
		// Expects the separator to occur twice in the pattern; for "M/d/yyyy" with "/" the parts
		// become "M", "d" and "yyyy".
		string pattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
		DateSeparator = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
		FirstDatePart = pattern.Substring(0, pattern.IndexOf(DateSeparator));
		pattern = pattern.Substring(pattern.IndexOf(DateSeparator) + 1);
		SecondDatePart = pattern.Substring(0, pattern.IndexOf(DateSeparator));
		ThirdDatePart = pattern.Substring(pattern.IndexOf(DateSeparator) + 1);
		rowErrorFormat = Localizer2.GetLocalizedString("951");
		valueErrorFormat = Localizer2.GetLocalizedString("952");
	}

	public void Configure(bool suppress, bool require, int firstRow)
	{
		suppressMessages = suppress;
		requireDate = require;
		firstDataRow = firstRow;
	}

	/// <summary>
	/// Checks the types in priority order: a date-time column (3) is enough, then a date column
	/// (4), then a year column (6), which also needs month (7) and day (8). With none of these, it
	/// fails when date columns are required or when month or day appear alone; otherwise it asks
	/// for a start date.
	/// </summary>
	internal bool TryLoadColumns(DataGridViewRow row, Func<int, int> getColumnType, bool requireDateColumns, out string message)
	{
		int num = row.Cells.Count;
		DateTime now = DateTime.Now;
		int[] array = new int[num];
		message = null;
		useStartDate = false;
		useRowInterval = false;
		for (int i = 0; i < num; i++)
		{
			array[i] = getColumnType(i);
		}
		int j;
		for (j = 0; j < num && array[j] != 3; j++)
		{
		}
		if (j >= num)
		{
			for (j = 0; j < num && array[j] != 4; j++)
			{
			}
			if (j >= num)
			{
				for (j = 0; j < num && array[j] != 6; j++)
				{
				}
				if (j >= num)
				{
					if (requireDateColumns)
					{
						message = Localizer2.GetLocalizedString("940");
						return false;
					}
					for (j = 0; j < num && array[j] != 7 && array[j] != 8; j++)
					{
					}
					if (j < num)
					{
						message = Localizer2.GetLocalizedString("940");
						return false;
					}
					for (j = 0; j < num && array[j] != 5 && array[j] != 9 && array[j] != 10; j++)
					{
					}
					// With no time, hour or minute column, each row is offset from the start date
					// by a fixed interval, which defaults to 1 minute.
					if (j >= num)
					{
						useRowInterval = true;
						intervalMinutes = 1;
					}
					else
					{
						useRowInterval = false;
						intervalMinutes = 0;
					}
					for (j = 0; j < num && array[j] != 5; j++)
					{
					}
					// includeTime goes false when a time column exists, or when both hour and
					// minute columns exist, since the rows then carry their own time of day.
					bool includeTime = true;
					if (j < num)
					{
						includeTime = false;
					}
					else
					{
						for (j = 0; j < num && array[j] != 9; j++)
						{
						}
						if (j < num)
						{
							for (j = 0; j < num && array[j] != 10; j++)
							{
							}
							if (j < num)
							{
								includeTime = false;
							}
						}
					}
					startDate = now;
					// The dialog may change all three values; when it is cancelled, message 941 is
					// set only if messages are not suppressed.
					if (!StitchUtilities.ShowStartDialog(ref startDate, ref intervalMinutes, ref includeTime))
					{
						if (!suppressMessages)
						{
							message = Localizer2.GetLocalizedString("941");
						}
						return false;
					}
					// TryParseRow then uses startDate as the base date of every row.
					useStartDate = true;
				}
				else
				{
					for (j = 0; j < num && array[j] != 7; j++)
					{
					}
					if (j >= num)
					{
						message = Localizer2.GetLocalizedString("940");
						return false;
					}
					for (j = 0; j < num && array[j] != 8; j++)
					{
					}
					if (j >= num)
					{
						message = Localizer2.GetLocalizedString("940");
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Stores the first column of each type, with -1 meaning absent. A date-time column returns
	/// early and leaves every other index at -1, and a date column takes precedence over year,
	/// month and day.
	/// </summary>
	internal void MapColumns(DataGridViewRow row, Func<int, int> getColumnType)
	{
		int num = row.Cells.Count;
		int[] array = new int[num];
		dateTimeColumn = -1;
		dateColumn = -1;
		timeColumn = -1;
		yearColumn = -1;
		monthColumn = -1;
		dayColumn = -1;
		hourColumn = -1;
		minuteColumn = -1;
		for (int i = 0; i < num; i++)
		{
			array[i] = getColumnType(i);
		}
		int j;
		for (j = 0; j < num && array[j] != 3; j++)
		{
		}
		if (j < num)
		{
			dateTimeColumn = j;
			return;
		}
		for (j = 0; j < num && array[j] != 4; j++)
		{
		}
		if (j < num)
		{
			dateColumn = j;
		}
		else
		{
			for (j = 0; j < num && array[j] != 6; j++)
			{
			}
			if (j < num)
			{
				yearColumn = j;
			}
			for (j = 0; j < num && array[j] != 7; j++)
			{
			}
			if (j < num)
			{
				monthColumn = j;
			}
			for (j = 0; j < num && array[j] != 8; j++)
			{
			}
			if (j < num)
			{
				dayColumn = j;
			}
		}
		for (j = 0; j < num && array[j] != 5; j++)
		{
		}
		// A time column also returns early, so hour and minute columns are not mapped beside it.
		if (j < num)
		{
			timeColumn = j;
			return;
		}
		for (j = 0; j < num && array[j] != 9; j++)
		{
		}
		if (j < num)
		{
			hourColumn = j;
		}
		for (j = 0; j < num && array[j] != 10; j++)
		{
		}
		if (j < num)
		{
			minuteColumn = j;
		}
	}

	internal bool HasRequiredColumns()
	{
		// Fails only when messages are shown, a date is required, and neither a date column nor
		// all three of year, month and day are mapped.
		if (!suppressMessages && requireDate && dateColumn < 0 && (yearColumn < 0 || monthColumn < 0 || dayColumn < 0))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns false and appends a line to errors for a bad cell. When no date source is mapped,
	/// the base date is whatever timestamp the caller passed in.
	/// </summary>
	internal bool TryParseRow(string[] fields, int rowIndex, ref DateTime timestamp, StringBuilder errors)
	{
		int num;
		if (dateTimeColumn >= 0)
		{
			string dateTimeText = fields[dateTimeColumn];
			if (!AppHelpers.TryParseDateTimeWithFormat(dateTimeText, dateFormat, ref timestamp))
			{
				errors.AppendLine(string.Format(rowErrorFormat, rowIndex) + string.Format(valueErrorFormat, dateTimeText, datePatterns[0]));
				return false;
			}
		}
		else
		{
			if (useStartDate)
			{
				timestamp = startDate;
			}
			else if (dateColumn >= 0)
			{
				string dateText = fields[dateColumn];
				// With a separator, parsing goes through dateFormat; with none, the cell must
				// match the pattern exactly.
				if (hasDateSeparator)
				{
					if (!AppHelpers.TryParseDateTimeWithFormat(dateText, dateFormat, ref timestamp))
					{
						errors.AppendLine(string.Format(rowErrorFormat, rowIndex) + string.Format(valueErrorFormat, dateText, datePatterns[0]));
						return false;
					}
				}
				else if (!AppHelpers.TryParseExactDate(dateText, datePatterns[0], ref timestamp))
				{
					errors.AppendLine(string.Format(rowErrorFormat, rowIndex) + string.Format(valueErrorFormat, dateText, datePatterns[0]));
					return false;
				}
			}
			else if (yearColumn >= 0 && monthColumn >= 0 && dayColumn >= 0)
			{
				int year = AppHelpers.ToIntOrZero(fields[yearColumn]);
				int month = AppHelpers.ToIntOrZero(fields[monthColumn]);
				int day = AppHelpers.ToIntOrZero(fields[dayColumn]);
				// Year, month and day cells that do not parse become zero, and the row then
				// fails with an error message.
				try
				{
					timestamp = new DateTime(year, month, day, 0, 0, 0);
				}
				catch (ArgumentOutOfRangeException)
				{
					errors.AppendLine(string.Format(rowErrorFormat, rowIndex) + string.Format(valueErrorFormat, fields[yearColumn] + DateSeparator + fields[monthColumn] + DateSeparator + fields[dayColumn], datePatterns[0]));
					return false;
				}
			}
			if (useRowInterval)
			{
				// For example, intervalMinutes 15, firstDataRow 2 and rowIndex 5 give 15 * 3 * 60
				// = 2700 seconds, so 45 minutes are added.
				long num2 = intervalMinutes * (rowIndex - firstDataRow) * 60;
				timestamp = timestamp.AddSeconds(num2);
			}
			else
			{
				double value;
				if (timeColumn >= 0)
				{
					string text = fields[timeColumn];
					if (string.IsNullOrEmpty(text))
					{
						// An empty time cell fails the row without adding an error line.
						return false;
					}
					DateTime dateTime2;
					try
					{
						// Text with no colon is read as an OLE Automation date, where the fraction
						// is the share of a day, so 0.5 becomes 12:00.
						if (text.IndexOf(':') < 0)
						{
							value = Convert.ToDouble(text);
							dateTime2 = DateTime.FromOADate(value);
						}
						else
						{
							// "24:30" becomes "0:30" and the base date moves forward one day.
							if (text.StartsWith("24:"))
							{
								text = "0:" + text.Substring(3);
								timestamp = timestamp.AddDays(1.0);
							}
							dateTime2 = DateTime.Parse(text, dateFormat);
						}
					}
					catch
					{
						errors.AppendLine(string.Format(rowErrorFormat, rowIndex) + string.Format(valueErrorFormat, text, datePatterns[0]));
						return false;
					}
					// Only the hour, minute and second of the parsed time are added, so its date
					// part and milliseconds are dropped; 13:45:10 adds 46800 + 2700 + 10 = 49510
					// seconds.
					int num3 = dateTime2.Hour * 3600;
					num = dateTime2.Minute;
					num3 += num * 60;
					num = dateTime2.Second;
					timestamp = timestamp.AddSeconds(num3 + num);
				}
				else
				{
					value = 0.0;
					if (hourColumn >= 0)
					{
						// Cells that do not parse count as zero, and fractions are kept, so an
						// hour cell of "1.5" adds 5400 seconds.
						value = AppHelpers.ParseDoubleOrZero(fields[hourColumn]) * 3600.0;
					}
					if (minuteColumn >= 0)
					{
						value += AppHelpers.ParseDoubleOrZero(fields[minuteColumn]) * 60.0;
					}
					if (value != 0.0)
					{
						timestamp = timestamp.AddSeconds(value);
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Must run before TryParseRow, which uses dateFormat and datePatterns[0]. The one pattern
	/// becomes the short date ('d') pattern, and an empty separator switches date cells to exact
	/// parsing.
	/// </summary>
	internal void Initialize()
	{
		dateFormat = new DateTimeFormatInfo();
		datePatterns = new string[1]
		{
			BuildDatePattern()
		};
		dateFormat.SetAllDateTimePatterns(datePatterns, 'd');
		hasDateSeparator = !string.IsNullOrEmpty(DateSeparator);
	}

	internal string BuildDatePattern()
	{
		// Built from the current parts each time it is called, so changes to the internal parts
		// made before Initialize take effect.
		return FirstDatePart + DateSeparator + SecondDatePart + DateSeparator + ThirdDatePart;
	}
}
