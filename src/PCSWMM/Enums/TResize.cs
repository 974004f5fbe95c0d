/*
 * Eight edge and corner handles run clockwise from UpperLeft (0 to 7), then All, Start, End,
 * AnchorPoint; None is 12, not zero.
 */
namespace PCSWMM.Enums
{
    public enum TResize
    {
        UpperLeft,
        Upper,
        UpperRight,
        Right,
        LowerRight,
        Lower,
        LowerLeft,
        Left,
        All,
        Start,
        End,
        AnchorPoint,
        None,
    }
}
