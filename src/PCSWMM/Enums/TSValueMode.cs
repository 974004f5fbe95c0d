/*
 * Value selection modes; DateTime is zero and so the default.
 */
namespace PCSWMM.Enums
{
    internal enum TSValueMode
    {
        DateTime,
        FirstValue,
        LastValue,
        SimulationStartDate,
        LatestValueAt
    }
}
