/*
 * Describes one indexed point: where it sits, the shape uid it came from, an optional label and
 * radius, and the Distance that FindNearest writes during a search.
 */
using System;
using TatukGIS.NDK;

internal class SpatialItem
{
    internal String Label;
    internal TGIS_Point Location;
    internal long ShapeUid;
    internal ShapeRing Attributes;
    internal double Distance;

    internal double Radius { get; private set; }

    internal SpatialItem(double radius)
    {
        Radius = radius;
    }

    internal SpatialItem(TGIS_Shape shape, string fieldName)
    {
        ShapeUid = shape.Uid;
        // The location is the first point of the first part, unlike the centroid used by
        // BuildItems.
        Location = shape.GetPoint(0, 0);
        Label = ShapeExtensions.GetName(shape);
        Radius = AppHelpers.ToDoubleOrZero(shape.GetField(fieldName));
    }

    internal SpatialItem(string label, TGIS_Point location, double radius = 0d)
    {
        // A uid of -1 marks an item not tied to a layer shape.
        ShapeUid = -1L;
        Location = location;
        Label = label;
        Radius = radius;
    }
}
