/*
 * Vertical alignment choices; Top is zero and so the default.
 */
namespace PCSWMM.Enums
{
    public enum VAlign
    {
        Top,
        Middle,
        Bottom,
    }
}
