/*
 * Unknown is last (5), so default(DeriveType) is PollutantLoading, not Unknown.
 */
namespace PCSWMM.Enums
{
    internal enum DeriveType
    {
        PollutantLoading,
        ErosionIndex,
        ShearStress,
        ResidenceTime,
        Custom,
        Unknown
    }
}
