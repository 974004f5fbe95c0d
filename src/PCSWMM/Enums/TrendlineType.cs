/*
 * Trendline choices; None is zero, and the two lines come before curves 2 to 4.
 */
namespace PCSWMM.Enums
{
    internal enum TrendlineType
    {
        None,
        BestFitLine,
        BestFitLine0,
        BestFitCurve2,
        BestFitCurve3,
        BestFitCurve4
    }
}
