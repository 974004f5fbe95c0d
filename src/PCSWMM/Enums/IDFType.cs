/*
 * AC has value 5, not next to AB (0) and ABC (1).
 */
namespace PCSWMM.Enums
{
    internal enum IDFType
    {
        AB,
        ABC,
        Tabular,
        NOAA,
        Canada,
        AC
    }
}
