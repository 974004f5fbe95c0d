/*
 * Weekly sits last at 3, after Daily, so values aren't in period order.
 */
namespace PCSWMM.Enums
{
    internal enum EventType
    {
        Yearly,
        Monthly,
        Daily,
        Weekly
    }
}
