/*
 * Arrowhead styles; None is zero and so the default.
 */
namespace PCSWMM.Print
{
    public enum ArrowType
    {
        None,
        Barbed,
        Equilateral,
    }
}
