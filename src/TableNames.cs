/// <summary>
/// Maps bracketed table names to fixed integer indexes and sorts those indexes into ranges.
/// ParseTableIndex converts a name to its index and, as a side effect, records in the static
/// lastGroup which object group the table belongs to. GetLastGroup reads that value, so it must be
/// called after the parse it concerns and before the next one. The Is*Index methods test an index
/// against the unit, user and data-source ranges defined by the constants.
/// </summary>
internal class TableNames
{
	#region Unit table names

	/// <summary>
	/// Unit table names; ParseTableIndex matches each one exactly, brackets and case included.
	/// </summary>
	internal const string RaingageUnitsTable = "[UN_Raingages]";
	internal const string SubcatchmentUnitsTable = "[UN_Subcatchments]";
	internal const string InfiltrationUnitsTable = "[UN_Infiltrations]";
	internal const string GroundwaterUnitsTable = "[UN_Groundwaters]";
	internal const string CoverageUnitsTable = "[UN_Coverages]";
	internal const string LoadingUnitsTable = "[UN_Loadings]";
	internal const string AquiferUnitsTable = "[UN_Aquifers]";
	internal const string SnowpackUnitsTable = "[UN_Snowpacks]";
	internal const string HydrographUnitsTable = "[UN_Hydrographs]";
	internal const string JunctionUnitsTable = "[UN_Junctions]";
	internal const string OutfallUnitsTable = "[UN_Outfalls]";
	internal const string DividerUnitsTable = "[UN_Dividers]";
	internal const string StorageUnitsTable = "[UN_Storages]";
	internal const string ConduitUnitsTable = "[UN_Conduits]";
	internal const string PumpUnitsTable = "[UN_Pumps]";
	internal const string OrificeUnitsTable = "[UN_Orifices]";
	internal const string WeirUnitsTable = "[UN_Weirs]";
	internal const string OutletUnitsTable = "[UN_Outlets]";
	internal const string TransectUnitsTable = "[UN_Transects]";
	internal const string PollutantUnitsTable = "[UN_Pollutants]";
	internal const string LanduseUnitsTable = "[UN_Landuses]";
	internal const string NonpointUnitsTable = "[UN_Nonpoint]";
	internal const string PatternUnitsTable = "[UN_Patterns]";
	internal const string LidUnitsTable = "[UN_LID]";
	internal const string LidRemovalsUnitsTable = "[UN_LID_Removals]";
	internal const string LidUsageUnitsTable = "[UN_LIDUsage]";
	internal const string StreetUnitsTable = "[UN_Street]";
	internal const string InletUnitsTable = "[UN_Inlet]";
	internal const string InletUsageUnitsTable = "[UN_InletUsage]";
	internal const string SubcatchmentUserUnitsTable = "[UN_Subcatchments_User]";
	internal const string JunctionUserUnitsTable = "[UN_Junctions_User]";
	internal const string OutfallUserUnitsTable = "[UN_Outfalls_User]";
	internal const string DividerUserUnitsTable = "[UN_Dividers_User]";
	internal const string StorageUserUnitsTable = "[UN_Storages_User]";
	internal const string ConduitUserUnitsTable = "[UN_Conduits_User]";
	internal const string PumpUserUnitsTable = "[UN_Pumps_User]";
	internal const string OrificeUserUnitsTable = "[UN_Orifices_User]";
	internal const string WeirUserUnitsTable = "[UN_Weirs_User]";
	internal const string OutletUserUnitsTable = "[UN_Outlets_User]";

	#endregion

	#region Unit table indexes

	/// <summary>
	/// Bounds used by IsObjectTypeIndex; the range 0–35 takes in the per-object indexes, the user
	/// indexes 25–34 and LidRemovalsIndex at 35.
	/// </summary>
	private const int FirstUnitsIndex = 0;
	private const int LastUnitsIndex = 35;

	/// <summary>
	/// Per-object unit indexes run 0–24 in declaration order, so a new unit table needs its own
	/// free value inside the ranges the Is*Index methods test.
	/// </summary>
	internal const int RaingageIndex = 0;
	internal const int SubcatchmentIndex = 1;
	internal const int InfiltrationIndex = 2;
	internal const int GroundwaterIndex = 3;
	internal const int CoverageIndex = 4;
	internal const int LoadingIndex = 5;
	internal const int AquiferIndex = 6;
	internal const int SnowpackIndex = 7;
	internal const int HydrographIndex = 8;
	internal const int JunctionIndex = 9;
	internal const int OutfallIndex = 10;
	internal const int DividerIndex = 11;
	internal const int StorageIndex = 12;
	internal const int ConduitIndex = 13;
	internal const int PumpIndex = 14;
	internal const int OrificeIndex = 15;
	internal const int WeirIndex = 16;
	internal const int OutletIndex = 17;
	internal const int TransectIndex = 18;
	internal const int PollutantIndex = 19;
	internal const int LanduseIndex = 20;
	internal const int NonpointIndex = 21;
	internal const int PatternIndex = 22;
	internal const int LidIndex = 23;
	internal const int LidUsageIndex = 24;
	/// <summary>
	/// Sits at 35, after the user indexes, so it still lies inside the 0–35 range tested by
	/// IsObjectTypeIndex but outside the 25–34 range tested by IsUserIndex.
	/// </summary>
	internal const int LidRemovalsIndex = 35;
	/// <summary>
	/// User tables follow at 25–34 in the same object order as their groups 0–9 in ParseTableIndex.
	/// </summary>
	internal const int SubcatchmentUserIndex = 25;
	internal const int JunctionUserIndex = 26;
	internal const int OutfallUserIndex = 27;
	internal const int DividerUserIndex = 28;
	internal const int StorageUserIndex = 29;
	internal const int ConduitUserIndex = 30;
	internal const int PumpUserIndex = 31;
	internal const int OrificeUserIndex = 32;
	internal const int WeirUserIndex = 33;
	internal const int OutletUserIndex = 34;
	/// <summary>
	/// These three lie outside 0–52 in their own range 80–82, which IsObjectTypeIndex checks
	/// separately and IsDataSourceIndex never accepts.
	/// </summary>
	internal const int StreetIndex = 80;
	internal const int InletIndex = 81;
	internal const int InletUsageIndex = 82;

	#endregion

	#region Data source tables

	/// <summary>
	/// Data source table names. The last six, Junctions2 through Valve, form a second set whose
	/// groups restart at 0 in ParseTableIndex.
	/// </summary>
	internal const string TablesDataSource = "[DS_Tables]";
	internal const string SubcatchmentDataSource = "[DS_Subcatchments]";
	internal const string JunctionDataSource = "[DS_Junctions]";
	internal const string OutfallDataSource = "[DS_Outfalls]";
	internal const string DividerDataSource = "[DS_Dividers]";
	internal const string StorageDataSource = "[DS_Storages]";
	internal const string ConduitDataSource = "[DS_Conduits]";
	internal const string PumpDataSource = "[DS_Pumps]";
	internal const string OrificeDataSource = "[DS_Orifices]";
	internal const string WeirDataSource = "[DS_Weirs]";
	internal const string OutletDataSource = "[DS_Outlets]";
	internal const string Junctions2DataSource = "[DS_Junctions2]";
	internal const string ReservoirDataSource = "[DS_Reservoir]";
	internal const string TankDataSource = "[DS_Tank]";
	internal const string PipeDataSource = "[DS_Pipe]";
	internal const string Pumps2DataSource = "[DS_Pumps2]";
	internal const string ValveDataSource = "[DS_Valve]";

	/// <summary>
	/// Bounds used by IsDataSourceIndex; 36–52 covers every data source index, including
	/// TablesDataSourceIndex at 52.
	/// </summary>
	private const int FirstDataSourceIndex = 36;
	private const int LastDataSourceIndex = 52;

	/// <summary>
	/// Placed at the end of the data source range rather than the start, so the per-object data
	/// source tables keep 36–51 in the same order as their declarations.
	/// </summary>
	internal const int TablesDataSourceIndex = 52;
	internal const int SubcatchmentDataSourceIndex = 36;
	internal const int JunctionDataSourceIndex = 37;
	internal const int OutfallDataSourceIndex = 38;
	internal const int DividerDataSourceIndex = 39;
	internal const int StorageDataSourceIndex = 40;
	internal const int ConduitDataSourceIndex = 41;
	internal const int PumpDataSourceIndex = 42;
	internal const int OrificeDataSourceIndex = 43;
	internal const int WeirDataSourceIndex = 44;
	internal const int OutletDataSourceIndex = 45;
	internal const int Junctions2DataSourceIndex = 46;
	internal const int ReservoirDataSourceIndex = 47;
	internal const int TankDataSourceIndex = 48;
	internal const int PipeDataSourceIndex = 49;
	internal const int Pumps2DataSourceIndex = 50;
	internal const int ValveDataSourceIndex = 51;

	#endregion

	/// <summary>
	/// Shared static state overwritten by every ParseTableIndex call; -1 means the last name had no
	/// group.
	/// </summary>
	private static int lastGroup;

	/// <summary>
	/// The object group found by the last call to ParseTableIndex, or -1.
	/// </summary>
	internal static int GetLastGroup()
	{
		// Meaningful only right after a ParseTableIndex call, because any later call replaces the
		// value.
		return lastGroup;
	}

	/// <summary>
	/// Returns the index of the named table, or -1 if the name is unknown.
	/// </summary>
	internal static int ParseTableIndex(string name)
	{
		// Both results start at -1, so an unknown name returns -1 and leaves the group at -1. A
		// null name also ends this way, since it matches no case in a string switch.
		int index = -1;
		lastGroup = -1;

		// Tables that belong to one kind of object set lastGroup. Groups 0–9 run from
		// subcatchments through outlets for the unit, user and first data source tables, and 0–5
		// cover the second data source set. For example, "[UN_Weirs_User]" yields index 33 and
		// group 8, "[DS_Pumps2]" yields 50 and group 4, and "[UN_Pollutants]" yields 19 with group
		// -1.
		switch (name)
		{
			case RaingageUnitsTable: index = RaingageIndex; break;
			case SubcatchmentUnitsTable: index = SubcatchmentIndex; lastGroup = 0; break;
			case InfiltrationUnitsTable: index = InfiltrationIndex; break;
			case GroundwaterUnitsTable: index = GroundwaterIndex; break;
			case CoverageUnitsTable: index = CoverageIndex; break;
			case LoadingUnitsTable: index = LoadingIndex; break;
			case AquiferUnitsTable: index = AquiferIndex; break;
			case SnowpackUnitsTable: index = SnowpackIndex; break;
			case HydrographUnitsTable: index = HydrographIndex; break;
			case JunctionUnitsTable: index = JunctionIndex; lastGroup = 1; break;
			case OutfallUnitsTable: index = OutfallIndex; lastGroup = 2; break;
			case DividerUnitsTable: index = DividerIndex; lastGroup = 3; break;
			case StorageUnitsTable: index = StorageIndex; lastGroup = 4; break;
			case ConduitUnitsTable: index = ConduitIndex; lastGroup = 5; break;
			case PumpUnitsTable: index = PumpIndex; lastGroup = 6; break;
			case OrificeUnitsTable: index = OrificeIndex; lastGroup = 7; break;
			case WeirUnitsTable: index = WeirIndex; lastGroup = 8; break;
			case OutletUnitsTable: index = OutletIndex; lastGroup = 9; break;
			case TransectUnitsTable: index = TransectIndex; break;
			case PollutantUnitsTable: index = PollutantIndex; break;
			case LanduseUnitsTable: index = LanduseIndex; break;
			case NonpointUnitsTable: index = NonpointIndex; break;
			case PatternUnitsTable: index = PatternIndex; break;
			case LidUnitsTable: index = LidIndex; break;
			case LidRemovalsUnitsTable: index = LidRemovalsIndex; break;
			case LidUsageUnitsTable: index = LidUsageIndex; break;
			case StreetUnitsTable: index = StreetIndex; break;
			case InletUnitsTable: index = InletIndex; break;
			case InletUsageUnitsTable: index = InletUsageIndex; break;
			case SubcatchmentUserUnitsTable: index = SubcatchmentUserIndex; lastGroup = 0; break;
			case JunctionUserUnitsTable: index = JunctionUserIndex; lastGroup = 1; break;
			case OutfallUserUnitsTable: index = OutfallUserIndex; lastGroup = 2; break;
			case DividerUserUnitsTable: index = DividerUserIndex; lastGroup = 3; break;
			case StorageUserUnitsTable: index = StorageUserIndex; lastGroup = 4; break;
			case ConduitUserUnitsTable: index = ConduitUserIndex; lastGroup = 5; break;
			case PumpUserUnitsTable: index = PumpUserIndex; lastGroup = 6; break;
			case OrificeUserUnitsTable: index = OrificeUserIndex; lastGroup = 7; break;
			case WeirUserUnitsTable: index = WeirUserIndex; lastGroup = 8; break;
			case OutletUserUnitsTable: index = OutletUserIndex; lastGroup = 9; break;
			case TablesDataSource: index = TablesDataSourceIndex; break;
			case SubcatchmentDataSource: index = SubcatchmentDataSourceIndex; lastGroup = 0; break;
			case JunctionDataSource: index = JunctionDataSourceIndex; lastGroup = 1; break;
			case OutfallDataSource: index = OutfallDataSourceIndex; lastGroup = 2; break;
			case DividerDataSource: index = DividerDataSourceIndex; lastGroup = 3; break;
			case StorageDataSource: index = StorageDataSourceIndex; lastGroup = 4; break;
			case ConduitDataSource: index = ConduitDataSourceIndex; lastGroup = 5; break;
			case PumpDataSource: index = PumpDataSourceIndex; lastGroup = 6; break;
			case OrificeDataSource: index = OrificeDataSourceIndex; lastGroup = 7; break;
			case WeirDataSource: index = WeirDataSourceIndex; lastGroup = 8; break;
			case OutletDataSource: index = OutletDataSourceIndex; lastGroup = 9; break;
			case Junctions2DataSource: index = Junctions2DataSourceIndex; lastGroup = 0; break;
			case ReservoirDataSource: index = ReservoirDataSourceIndex; lastGroup = 1; break;
			case TankDataSource: index = TankDataSourceIndex; lastGroup = 2; break;
			case PipeDataSource: index = PipeDataSourceIndex; lastGroup = 3; break;
			case Pumps2DataSource: index = Pumps2DataSourceIndex; lastGroup = 4; break;
			case ValveDataSource: index = ValveDataSourceIndex; lastGroup = 5; break;
		}

		return index;
	}

	internal static bool IsObjectTypeIndex(int index)
	{
		// Street, inlet and inlet usage indexes 80–82 are accepted first. For example, 81 returns
		// true, while 50, a data source index, falls through and fails the 0–35 test.
		if (index >= StreetIndex && index <= InletUsageIndex)
		{
			return true;
		}
		return index >= FirstUnitsIndex && index <= LastUnitsIndex;
	}

	internal static bool IsUserIndex(int index)
	{
		// Accepts 25–34, subcatchment user through outlet user; LidRemovalsIndex at 35 lies just
		// past the upper bound.
		return index >= SubcatchmentUserIndex && index <= OutletUserIndex;
	}

	internal static bool IsDataSourceIndex(int index)
	{
		// Accepts 36–52. An unknown-name result of -1 returns false here and in the other two
		// range tests.
		return index >= FirstDataSourceIndex && index <= LastDataSourceIndex;
	}
}
