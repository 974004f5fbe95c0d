/*
 * None is zero, so a default TBorderStyle means no border style.
 */
namespace PCSWMM.Enums
{
    public enum TBorderStyle
    {
        None,
        Solid,
        Dash,
        DashDot,
        DashDotDot,
        Dot
    }
}
