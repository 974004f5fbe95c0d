/*
 * Printer is zero; the other three name their dpi: 150, 300, 600.
 */
namespace PCSWMM.Enums
{
    public enum TPrintResolution
    {
        Printer,
        Low_150dpi,
        Medium_300dpi,
        High_600dpi
    }
}
