/*
 * Geometry kinds; Point is zero and so the default.
 */
namespace PCSWMM.Scripts
{
    public enum ShapeType
    {
        Point,
        Line,
        Polygon
    }
}
