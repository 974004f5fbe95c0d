/*
 * Describes the ten value columns of a subcatchment runoff summary: field definitions, localized
 * column headers and per-column unit labels. It also maps a parsed report line into a record's ten
 * values. The three tables are built together on first use and cached in static fields. ResetCache
 * clears them, so the next getter rebuilds all three and re-reads every localized string.
 */
using TatukGIS.NDK;

internal class RunoffReportFormat
{
	internal const int ColumnTotal = 10;

	private static FieldCatalog.FieldDefinition[] fieldDefinitions;

	private static string[] headers;

	private static string[,] unitLabels;

	internal const int FirstColumn = 0;

	internal const int SecondColumn = 1;

	internal const int ThirdColumn = 2;

	internal const int FourthColumn = 3;

	internal const int FifthColumn = 4;

	internal const int SixthColumn = 5;

	internal const int SeventhColumn = 6;

	internal const int EighthColumn = 7;

	internal const int NinthColumn = 8;

	internal const int TenthColumn = 9;

	static RunoffReportFormat()
	{
		RunoffReportFormat.ResetCache();
	}

	public static void ResetCache()
	{
		RunoffReportFormat.fieldDefinitions = null;
		RunoffReportFormat.headers = null;
		RunoffReportFormat.unitLabels = null;
	}

	/// <summary>
	/// Any getter that finds its own table null rebuilds all three tables at once.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] GetFieldDefinitions()
	{
		if (RunoffReportFormat.fieldDefinitions == null)
		{
			RunoffReportFormat.BuildTables();
		}
		return RunoffReportFormat.fieldDefinitions;
	}

	public static string[] GetHeaders()
	{
		if (RunoffReportFormat.headers == null)
		{
			RunoffReportFormat.BuildTables();
		}
		return RunoffReportFormat.headers;
	}

	public static string[,] GetUnitLabels()
	{
		if (RunoffReportFormat.unitLabels == null)
		{
			RunoffReportFormat.BuildTables();
		}
		return RunoffReportFormat.unitLabels;
	}

	/// <summary>
	/// The three arrays are parallel by column index 0 to 9. The first and last definitions also
	/// give a second field name, a read-only edit style and a float type; the rest use the
	/// two-argument constructor.
	/// </summary>
	private static void BuildTables()
	{
		RunoffReportFormat.fieldDefinitions = new FieldCatalog.FieldDefinition[]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3438"), "TotPrecip", "TotalPrecip", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3439"), "TotalRunon"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3440"), "TotalEvap"),
			new FieldCatalog.FieldDefinition(AppConstants.ViewLabel, "TotalInfil"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9976"), "ImpRunoff"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9977"), "PerRunoff"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3441"), "TotRunoffD"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3442"), "TotRunoffV"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3443"), "PeakRunoff"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3444"), "RunoffCoef", "RunoffCoeff", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float)
		};
		RunoffReportFormat.headers = new string[]
		{
			Localizer2.GetLocalizedString("3445"),
			Localizer2.GetLocalizedString("3446"),
			Localizer2.GetLocalizedString("3447"),
			Localizer2.GetLocalizedString("3448"),
			Localizer2.GetLocalizedString("9978"),
			Localizer2.GetLocalizedString("9979"),
			Localizer2.GetLocalizedString("3449"),
			Localizer2.GetLocalizedString("3450"),
			Localizer2.GetLocalizedString("3451"),
			Localizer2.GetLocalizedString("3452")
		};
		string usUnit = Localizer2.GetLocalizedString("1605");
		string siUnit = Localizer2.GetLocalizedString("1602");
		// Each row holds one column's two unit labels, usUnit in slot 0 and siUnit in slot 1. Rows
		// 0 to 6 share the same pair, row 7 has its own, and the last two columns have no unit.
		RunoffReportFormat.unitLabels = new string[,]
		{
			{
				usUnit,
				siUnit
			},
			{
				usUnit,
				siUnit
			},
			{
				usUnit,
				siUnit
			},
			{
				usUnit,
				siUnit
			},
			{
				usUnit,
				siUnit
			},
			{
				usUnit,
				siUnit
			},
			{
				usUnit,
				siUnit
			},
			{
				Localizer2.GetLocalizedString("1614"),
				Localizer2.GetLocalizedString("1615")
			},
			{
				"",
				""
			},
			{
				"",
				""
			}
		};
	}

	/// <summary>
	/// fields[0] is never read; values start at fields[1]. From version 51013 on, fields 1 to 10
	/// map straight to values 0 to 9, so the array needs at least 11 entries. Older lines have no
	/// values for columns 4 and 5, which are filled with "0", and fields 5 to 8 shift to columns 6
	/// to 9; for example, fields[5] lands in Values[6].
	/// </summary>
	internal static void FillRunoffRecord(double version, SwmmReportImporter.SubcatchmentRecord record, string[] fields)
	{
		if (version >= 51013.0)
		{
			record.Values[0] = fields[1];
			record.Values[1] = fields[2];
			record.Values[2] = fields[3];
			record.Values[3] = fields[4];
			record.Values[4] = fields[5];
			record.Values[5] = fields[6];
			record.Values[6] = fields[7];
			record.Values[7] = fields[8];
			record.Values[8] = fields[9];
			record.Values[9] = fields[10];
			return;
		}
		record.Values[0] = fields[1];
		record.Values[1] = fields[2];
		record.Values[2] = fields[3];
		record.Values[3] = fields[4];
		record.Values[4] = "0";
		record.Values[5] = "0";
		record.Values[6] = fields[5];
		record.Values[7] = fields[6];
		record.Values[8] = fields[7];
		record.Values[9] = fields[8];
	}

	/// <summary>
	/// True only for columns 4 and 5, the two columns FillRunoffRecord fills with "0" for versions
	/// before 51013.
	/// </summary>
	internal static bool IsFourthOrFifthStage(int columnIndex)
	{
		int index = columnIndex;
		if (index != 4)
		{
			if (index != 5)
			{
				return false;
			}
		}
		return true;
	}

	public RunoffReportFormat()
	{
	}
}
