/*
 * Pinned values; Both is 2, not One|Multiple, since this isn't a flags enum.
 */
namespace PCSWMM
{
    public enum TOutput
    {
        One = 0,
        Multiple = 1,
        Both = 2
    }
}
