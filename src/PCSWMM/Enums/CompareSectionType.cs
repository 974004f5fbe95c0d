/*
 * Comparison modes named by key count; OneKey is the zero default.
 */
namespace PCSWMM.Enums
{
    internal enum CompareSectionType
    {
        OneKey,
        TwoKey,
        ThreeKey,
        NoKey,
        MultiKeys,
    }
}
