/*
 * Output extent choices; SnapRaster is zero and so the default.
 */
namespace PCSWMM.Scripts
{
    public enum PyOutputExtent
    {
        SnapRaster,
        Intersection,
        OtherLayer,
        FullExtent,
    }
}
