/*
 * Description box styles; Transparent is zero and so the default.
 */
namespace PCSWMM.Enums
{
    public enum TDescStyle
    {
        Transparent,
        Rectangle,
        RoundedRectangle,
    }
}
