/// <summary>
/// Supplies one of eight fixed twelve-value distribution tables to its DesignStormTypeModel base,
/// chosen by the index the base reports through GetSelectedTypeIndex. RegionNames, the table fields
/// and the switch in GetSelectedProfile share one order, so an index names a region and picks its
/// table. The constructor fixes the duration at 1.0 hour and the time step at 5.
/// GetDefaultRegionIndex gives the base a starting choice of 5, the Prairies entry.
/// </summary>
internal class RegionalProfile : DesignStormTypeModel
{
    #region Static Constants
    /// <summary>
    /// Display names for the regions; position must match the case numbers in GetSelectedProfile
    /// and the RegionIndex constants.
    /// </summary>
    internal static readonly string[] RegionNames = new string[]
    {
        "Atlantic Canada",
        "Northern Quebec",
        "Southwest Quebec",
        "Northern Ontario",
        "Southern Ontario",
        "Prairies",
        "BC Interior",
        "BC Coast"
    };
    /// <summary>
    /// Each table holds twelve values that sum to exactly 100; for example, here
    /// 1+4+10+17+27+14+11+7+5+2+1+1 = 100.
    /// </summary>
    private static readonly double[] AtlanticCanadaProfile = new double[]
    {
        1.0,
        4.0,
        10.0,
        17.0,
        27.0,
        14.0,
        11.0,
        7.0,
        5.0,
        2.0,
        1.0,
        1.0
    };
    private static readonly double[] NorthernQuebecProfile = new double[]
    {
        1.0,
        6.0,
        15.0,
        32.0,
        15.0,
        11.0,
        8.0,
        5.0,
        3.0,
        2.0,
        1.0,
        1.0
    };
    private static readonly double[] SouthwestQuebecProfile = new double[]
    {
        1.0,
        4.0,
        9.0,
        18.0,
        29.0,
        14.0,
        10.0,
        7.0,
        4.0,
        2.0,
        1.0,
        1.0
    };
    private static readonly double[] NorthernOntarioProfile = new double[]
    {
        1.0,
        3.0,
        8.0,
        16.0,
        31.0,
        15.0,
        11.0,
        7.0,
        4.0,
        2.0,
        1.0,
        1.0
    };
    private static readonly double[] SouthernOntarioProfile = new double[]
    {
        1.0,
        3.0,
        8.0,
        15.0,
        28.0,
        15.0,
        12.0,
        8.0,
        5.0,
        3.0,
        1.0,
        1.0
    };
    private static readonly double[] PrairiesProfile = new double[]
    {
        1.0,
        7.0,
        17.0,
        31.0,
        13.0,
        11.0,
        8.0,
        5.0,
        3.0,
        2.0,
        1.0,
        1.0
    };
    /// <summary>
    /// Unlike the other tables, this one starts at 4 and peaks at its third value (32).
    /// </summary>
    private static readonly double[] BcInteriorProfile = new double[]
    {
        4.0,
        17.0,
        32.0,
        14.0,
        10.0,
        8.0,
        6.0,
        4.0,
        2.0,
        1.0,
        1.0,
        1.0
    };
    /// <summary>
    /// This table is the flattest: its peak is only 21, at the sixth value, with larger values on
    /// either side.
    /// </summary>
    private static readonly double[] BcCoastProfile = new double[]
    {
        1.0,
        3.0,
        6.0,
        10.0,
        15.0,
        21.0,
        16.0,
        12.0,
        8.0,
        5.0,
        2.0,
        1.0
    };
    public const int RegionIndex0 = 0;
    public const int RegionIndex1 = 1;
    public const int RegionIndex2 = 2;
    public const int RegionIndex3 = 3;
    public const int RegionIndex4 = 4;
    public const int RegionIndex5 = 5;
    public const int RegionIndex6 = 6;
    public const int RegionIndex7 = 7;
    #endregion

    #region Constructors
    internal RegionalProfile(string name, ProfileKind kind)
        : base(name, kind)
    {
        this.SetDurationHours(1.0);
        this.SetTimeStep(5);
    }
    #endregion

    /// <summary>
    /// Both this constant and GetDefaultRegionIndex give 5, which is "Prairies" in RegionNames, so
    /// a change to one needs the same change to the other.
    /// </summary>
    internal const int DefaultRegionIndex = 5;

    #region Methods
    protected override int GetDefaultRegionIndex()
    {
        return 5;
    }
    /// <summary>
    /// Maps the selected index to its table; any index outside 0 to 7 matches no case and returns
    /// null.
    /// </summary>
    protected override double[] GetSelectedProfile()
    {
        double[] result = null;
        switch (this.GetSelectedTypeIndex())
        {
            case 0:
                // Returns the shared static array itself, so any change a caller makes to its
                // values alters this region for every instance.
                result = RegionalProfile.AtlanticCanadaProfile;
                break;
            case 1:
                result = RegionalProfile.NorthernQuebecProfile;
                break;
            case 2:
                result = RegionalProfile.SouthwestQuebecProfile;
                break;
            case 3:
                result = RegionalProfile.NorthernOntarioProfile;
                break;
            case 4:
                result = RegionalProfile.SouthernOntarioProfile;
                break;
            case 5:
                result = RegionalProfile.PrairiesProfile;
                break;
            case 6:
                result = RegionalProfile.BcInteriorProfile;
                break;
            case 7:
                result = RegionalProfile.BcCoastProfile;
                break;
        }
        return result;
    }
    #endregion
}
