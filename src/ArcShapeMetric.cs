/*
 * Measures distance from an arc shape to another shape metric. An arc or a polygon-layer metric is
 * measured shape to shape. Any other metric is measured from the arc point nearest that metric's
 * centroid to the centroid itself.
 */
using System.Runtime.CompilerServices;
using TatukGIS.NDK;

internal class ArcShapeMetric : ShapeMetrics
{
    private TGIS_ShapeArc arc;

    [SpecialName]
    internal TGIS_ShapeArc GetArcShape()
    {
        return arc;
    }

    internal ArcShapeMetric(TGIS_Shape shape)
        : base(shape)
    {
        arc = shape.AsArc();
    }

    internal override double DistanceTo(ShapeMetrics other)
    {
        double result = -1.0;
        if (other is ArcShapeMetric arcMetric)
        {
            result = arc.Distance2Shape(arcMetric.arc);
        }
        else if (other is PolygonLayerMetric polygonMetric)
        {
            result = arc.Distance2Shape(polygonMetric.GetCurrentShape());
        }
        else
        {
            // Any other metric has only a centroid, so the distance is point to point from the
            // nearest point on this arc.
            result = TGIS_Utils.GisPoint2Point(ShapeExtensions.GetClosestPointOnArc(arc, other.Centroid), other.Centroid);
        }
        return result;
    }
}
