/*
 * Scaling modes numbered 0 to 3; Auto is the zero default.
 */
namespace PCSWMM.Enums
{
    public enum ScaleType
    {
        Auto,
        Max,
        Min,
        MinMax,
    }
}
