/*
 * Shapes numbered 0 to 11; None is zero, and ProfileLabel is last at eleven.
 */
namespace PCSWMM.Enums
{
    public enum TShape
    {
        None,
        Rectangle,
        RoundedRectangle,
        Circle,
        Ellipse,
        VerticalLine,
        HorizontalLine,
        Arrow,
        CalloutA,
        Callout,
        CalloutRounded,
        ProfileLabel,
    }
}
