/*
 * Plain Scatter is zero; event statistics run from EventScatter 1 to EventTotal 5.
 */
namespace PCSWMM.Enums
{
    internal enum ScatterType
    {
        Scatter,
        EventScatter,
        EventMax,
        EventMin,
        EventMean,
        EventTotal
    }
}
