/*
 * Custom is zero, so a default TFontSize is Custom, not Small.
 */
namespace PCSWMM.Enums
{
    public enum TFontSize
    {
        Custom,
        Small,
        Medium,
        Large
    }
}
