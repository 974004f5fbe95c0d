/// <summary>
/// Turns a day count since 1970 into yyyymmdd. Day 1 gives 19700101 and day 32 gives 19700201, with
/// every year divisible by 4 treated as leap. Counts beyond 2097 return -999.
/// </summary>
internal class RadarCodeConverter
{
	public static int DaysToDate(int days)
	{
		int[] monthDays = new int[12]
		{
			31, 28, 31, 30, 31, 30, 31, 31, 30, 31,
			30, 31
		};
		int total = 0;
		int year = 0;
		int month = 0;
		bool leapYear = false;
		bool found = false;
		for (year = 1970; year < 2098; year++)
		{
			leapYear = false;
			if (year % 4 == 0)
			{
				leapYear = true;
			}
			for (month = 0; month < 12; month++)
			{
				total += monthDays[month];
				if (month == 1 && leapYear)
				{
					total++;
				}
				if (total >= days)
				{
					found = true;
					break;
				}
			}
			if (found)
			{
				break;
			}
		}
		if (!found)
		{
			return -999;
		}
		int monthLength = monthDays[month];
		if (month == 1 && leapYear)
		{
			monthLength++;
		}
		int day = monthLength - (total - days);
		month++;
		return year * 10000 + month * 100 + day;
	}
}
