/*
 * Stitch choices numbered 0 to 2; UsePreceding is the zero default.
 */
namespace PCSWMM.Enums
{
    public enum StitchTSType
    {
        UsePreceding,
        UseFollowing,
        UseAverage,
    }
}
