/*
 * Conduit choices numbered 0 to 4; ShorterConduit is the zero default.
 */
namespace PCSWMM.Enums
{
    public enum JoinPreference
    {
        ShorterConduit,
        LongerConduit,
        ClosestSlope,
        UpstreamConduit,
        DownstreamConduit
    }
}
