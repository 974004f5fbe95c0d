using System;
using System.Globalization;

/// <summary>
/// The realtime and radar database. Here: how dates are written into its SQL text.
/// </summary>
internal static class AccessDatabase
{
	/// <summary>A date for an Access date literal (#...#), month first whatever the culture.</summary>
	internal static string smethod_26(DateTime date)
	{
		return date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
	}

	internal static string ToSqlDate(DateTime date)
	{
		return smethod_26(date);
	}

	/// <summary>A date as SQL Server reads it in any language setting.</summary>
	internal static string FormatDate(DateTime date)
	{
		return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
	}
}
