/*
 * Snapping modes; None is zero and Intersection is three.
 */
namespace PCSWMM.GISUtils
{
    internal enum SnapModes
    {
        None,
        SnapOnly,
        Union,
        Intersection
    }
}
