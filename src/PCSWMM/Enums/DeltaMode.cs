/*
 * Difference modes; Delta is zero, so default(DeltaMode) is Delta, not None.
 */
namespace PCSWMM.Enums
{
    internal enum DeltaMode
    {
        Delta,
        DeltaPercent,
        None
    }
}
