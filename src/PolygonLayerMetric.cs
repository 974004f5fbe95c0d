/*
 * Keeps the layer and reloads the shape by uid on each call, so distances use the layer's current
 * geometry. A polygon is measured exactly against arcs, polygons or centroids.
 */
using TatukGIS.NDK;

internal class PolygonLayerMetric : ShapeMetrics
{
    private TGIS_LayerVector layer;

    internal PolygonLayerMetric(TGIS_Shape shape)
        : base(shape)
    {
        layer = shape.Layer;
    }

    internal TGIS_Shape GetCurrentShape()
    {
        return layer.GetShape(ShapeUid);
    }

    internal override double DistanceTo(ShapeMetrics other)
    {
        double result = -1.0;
        if (layer.GetShape(ShapeUid) is TGIS_ShapePolygon polygon)
        {
            if (other is ArcShapeMetric arcMetric)
            {
                result = polygon.Distance2Shape(arcMetric.GetArcShape());
            }
            else if (other is PolygonLayerMetric polygonMetric)
            {
                result = polygon.Distance2Shape(polygonMetric.GetCurrentShape());
            }
            else if (other != null)
            {
                result = polygon.Distance(other.Centroid, 0.0);
            }
        }
        else
        {
            // A shape that is not a polygon falls back to the base centroid or arc distance.
            result = base.DistanceTo(other);
        }
        return result;
    }
}
