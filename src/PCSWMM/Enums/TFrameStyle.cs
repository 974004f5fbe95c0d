/*
 * Frame styles; None is zero, and Custom is last at four.
 */
namespace PCSWMM.Enums
{
    public enum TFrameStyle
    {
        None,
        Simple,
        Padded,
        Shadow,
        Custom
    }
}
