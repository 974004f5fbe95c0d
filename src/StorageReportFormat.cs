/// <summary>
/// Describes the eight value columns of a storage unit summary: field definitions, localized
/// headers and unit labels. It also maps a parsed report line into a record's eight values across
/// three report layouts chosen by version. The tables are built together lazily and cached in
/// static fields until ResetCache clears them.
/// </summary>
internal class StorageReportFormat
{
	internal const int ColumnCount = 8;

	private const int FirstColumn = 0;

	private const int SecondColumn = 1;

	internal const int ThirdColumn = 2;

	private const int FourthColumn = 3;

	internal const int FifthColumn = 4;

	internal const int SixthColumn = 5;

	internal const int SeventhColumn = 6;

	internal const int EighthColumn = 7;

	private static FieldCatalog.FieldDefinition[] fieldDefinitions;

	private static string[] headers;

	private static string[,] unitLabels;

	static StorageReportFormat()
	{
		StorageReportFormat.ResetCache();
	}

	public static void ResetCache()
	{
		StorageReportFormat.fieldDefinitions = null;
		StorageReportFormat.headers = null;
		StorageReportFormat.unitLabels = null;
	}

	public static FieldCatalog.FieldDefinition[] GetFieldDefinitions()
	{
		if (StorageReportFormat.fieldDefinitions == null)
		{
			StorageReportFormat.BuildTables();
		}
		return StorageReportFormat.fieldDefinitions;
	}

	public static string[] GetHeaders()
	{
		if (StorageReportFormat.headers == null)
		{
			StorageReportFormat.BuildTables();
		}
		return StorageReportFormat.headers;
	}

	public static string[,] GetUnitLabels()
	{
		if (StorageReportFormat.unitLabels == null)
		{
			StorageReportFormat.BuildTables();
		}
		return StorageReportFormat.unitLabels;
	}

	/// <summary>
	/// All three arrays are parallel by column index 0 to 7.
	/// </summary>
	private static void BuildTables()
	{
		StorageReportFormat.fieldDefinitions = new FieldCatalog.FieldDefinition[]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3484"), "AvgVolume"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3485"), "AvgPercent"),
			new FieldCatalog.FieldDefinition(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("1528")), "EvapLoss"),
			new FieldCatalog.FieldDefinition(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("1529")), "InfilLoss"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3486"), "PcntLoss"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1829"), "MaxVolume"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3487"), "MaxPercent"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3488"), "MaxOutflow")
		};
		StorageReportFormat.headers = new string[]
		{
			Localizer2.GetLocalizedString("3489"),
			Localizer2.GetLocalizedString("3490"),
			Localizer2.GetLocalizedString("919"),
			Localizer2.GetLocalizedString("197"),
			Localizer2.GetLocalizedString("3491"),
			Localizer2.GetLocalizedString("3492"),
			Localizer2.GetLocalizedString("3493"),
			Localizer2.GetLocalizedString("3494")
		};
		// Rows 0 and 5 use a localized pair of unit labels, the last column has none, and every
		// other column is a percentage.
		StorageReportFormat.unitLabels = new string[,]
		{
			{
				Localizer2.GetLocalizedString("2678"),
				Localizer2.GetLocalizedString("2677")
			},
			{
				"%",
				"%"
			},
			{
				"%",
				"%"
			},
			{
				"%",
				"%"
			},
			{
				"%",
				"%"
			},
			{
				Localizer2.GetLocalizedString("2678"),
				Localizer2.GetLocalizedString("2677")
			},
			{
				"%",
				"%"
			},
			{
				"",
				""
			}
		};
	}

	/// <summary>
	/// True only for columns 2 and 3, which FillStorageRecord fills with "0" for versions before
	/// 51006.
	/// </summary>
	internal static bool IsSecondOrThirdStage(int columnIndex)
	{
		int index = columnIndex;
		if (index != 2)
		{
			if (index != 3)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// fields[0] is never read. From version 51006 on, column 4 is not read from the line but is
	/// the sum of fields[3] and fields[4]; "12.5" and "3" give 15.5, written with the current
	/// culture's ToString. Fields 7 and 8 are skipped and fields[9] fills column 7, so 10 entries
	/// are needed.
	/// </summary>
	internal static void FillStorageRecord(double version, SwmmReportImporter.StorageRecord record, string[] fields)
	{
		if (version >= 51006.0)
		{
			record.Values[0] = fields[1];
			record.Values[1] = fields[2];
			record.Values[2] = fields[3];
			record.Values[3] = fields[4];
			double evaporationLoss = AppHelpers.ParseDoubleOrZero(fields[3]);
			double infiltrationLoss = AppHelpers.ParseDoubleOrZero(fields[4]);
			double totalLoss = evaporationLoss + infiltrationLoss;
			record.Values[4] = totalLoss.ToString();
			record.Values[5] = fields[5];
			record.Values[6] = fields[6];
			record.Values[7] = fields[9];
			return;
		}
		// From 50018 up to 51006, the two loss columns are "0", fields 3 to 5 fill columns 4 to 6,
		// and fields[8] fills column 7, so 9 entries are needed.
		if (version >= 50018.0)
		{
			record.Values[0] = fields[1];
			record.Values[1] = fields[2];
			record.Values[2] = "0";
			record.Values[3] = "0";
			record.Values[4] = fields[3];
			record.Values[5] = fields[4];
			record.Values[6] = fields[5];
			record.Values[7] = fields[8];
			return;
		}
		// Before 50018, columns 2 to 4 are "0", fields 3 and 4 fill columns 5 and 6, and fields[7]
		// fills column 7, so 8 entries are needed.
		record.Values[0] = fields[1];
		record.Values[1] = fields[2];
		record.Values[2] = "0";
		record.Values[3] = "0";
		record.Values[4] = "0";
		record.Values[5] = fields[3];
		record.Values[6] = fields[4];
		record.Values[7] = fields[7];
	}

	public StorageReportFormat()
	{
	}
}
