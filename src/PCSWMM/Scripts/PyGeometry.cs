/*
 * Wraps a TatukGIS shape for script use, exposing measurements, vertex access, spatial predicates
 * and geometry operations. The constructor stores the shape and caches its centroid and extent.
 * Every method here that rewrites vertices (the Vertices setter, in-place union, shift, rotate,
 * add_part) ends by calling afterVerticesChanged, which refreshes that cache, syncs the model
 * object and redraws the map. Methods taking a second geometry lock both shapes' projection before
 * asking the topology engine, unlock them in a finally block, and return false, zero or null when
 * either shape is missing. Operations that produce geometry wrap their result in a new PyGeometry
 * instead of changing this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class PyGeometry
    {
        /// <summary>
        /// The wrapped shape, fixed at construction. It may be null; the two-shape methods then
        /// return their default value without touching the engine.
        /// </summary>
        internal TGIS_Shape Shape { get; }

        /// <summary>
        /// Written only by setCentroid, so it reflects the vertices as they were at construction or
        /// at the last afterVerticesChanged call.
        /// </summary>
        public TGIS_Point Centroid { get; private set; }

        /// <summary>
        /// The only two relationship names GetRelationShip accepts. They are compared after the
        /// input is lower-cased and trimmed.
        /// </summary>
        const string relation_contains = "contains";
        const string relation_touches = "touches";

        /// <summary>
        /// Maps a relationship name to a SearchScope. For example, " Touches " normalises to
        /// "touches" and yields Value0, and "CONTAINS" yields Value1. Any other text, including an
        /// empty string, throws with a message naming both valid choices. A null argument fails at
        /// ToLower.
        /// </summary>
        internal static SearchScope GetRelationShip(string relationship)
        {
            relationship = relationship.ToLower().Trim();
            if (relationship.Equals(relation_touches))
            {
                return SearchScope.Value0;
            }
            else if (relationship.Equals(relation_contains))
            {
                return SearchScope.Value1;
            }
            else
            {
                throw new Exception("Invalid relationship: " + relationship + "\r\nContains or touches is required.");
            }
        }

        /// <summary>
        /// The shape is stored first because setCentroid reads it to fill Centroid and Extent.
        /// </summary>
        internal PyGeometry(TGIS_Shape _shape)
        {
            Shape = _shape;
            setCentroid();
        }

        /// <summary>
        /// Reads the centroid and extent under a projection lock and then unlocks. Any exception is
        /// swallowed, so a failure leaves Centroid and Extent at their previous values, which are
        /// their defaults on first construction. A null Shape skips the block entirely.
        /// </summary>
        void setCentroid()
        {
            try
            {
                if(Shape != null)
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    Centroid = Shape.Centroid();
                    this.Extent = new PyExtent(Shape.Extent);
                    Shape.Unlock();
                }
            }  catch { }
        }

        /// <summary>
        /// Planar area, computed by ShapeExtensions with its own locking.
        /// </summary>
        public double Area => ShapeExtensions.GetAreaLocked(Shape);

        /// <summary>
        /// AreaCS gives the area through the coordinate system. A negative result is treated as a
        /// coordinate-system problem and raised as an exception, so callers only ever receive a
        /// value of zero or more.
        /// </summary>
        public double AreaInM2
        {
            get
            {
                var t = Shape.AreaCS();
                if(t < 0)
                {
                    throw new Exception("Layer may have invalid coordinate system.");
                }
                return t; }
        }

        public double Length => ShapeExtensions.GetLengthLocked(Shape);

        /// <summary>
        /// Same rule as AreaInM2: a negative LengthCS result becomes an exception rather than being
        /// returned.
        /// </summary>
        public double LengthInM
        {
            get
            {
                var t = Shape.LengthCS();
                if(t < 0)
                {
                    throw new Exception("Layer may have invalid coordinate system.");
                }
                return t;
            }
        }

        public int Parts { get => Shape.GetNumParts(); }

        /// <summary>
        /// The shape of the result depends on the part count. A shape with two or more parts
        /// returns the parts collection, one point list per part. A single-part shape returns a
        /// flat point collection. A null Shape falls through to GetShapePoints.
        /// </summary>
        public object Vertices {
            get
            {
                if(Shape != null && Shape.GetNumParts() > 1)
                {
                    return AppHelpers.GetShapeParts(Shape);
                }
                return AppHelpers.GetShapePoints(Shape);
            }
            // An array of point lists is written as parts without a vertex check. Any other value
            // is converted by PCSWMMpy.GetArray and checked by PyLayer.CheckVertex against the
            // layer before being written as a single part.
            set
            {
                if(value is List<TGIS_Point>[] parts)
                {
                    AppHelpers.SetShapeParts(Shape, parts);
                }
                else
                {
                    var pts = PCSWMMpy.GetArray<TGIS_Point>(value);
                    PyLayer.CheckVertex(Shape.Layer, pts.Count);
                    AppHelpers.SetShapePoints(Shape, pts.ToArray());
                }
                // Needed after either branch so the cached centroid, the extent, the model object
                // and the map all match the new vertices.
                afterVerticesChanged();
            }
        }

        /// <summary>
        /// Written only by setCentroid, together with Centroid.
        /// </summary>
        public PyExtent Extent { get; private set; }

        /// <summary>
        /// Recomputes the cache first, then syncs the model object, then redraws the map. Callers
        /// run it after every vertex edit.
        /// </summary>
        void afterVerticesChanged()
        {
            this.setCentroid();
            ShapeExtensions.SyncModelObject(Shape);
            AppContext.MainForm.RefreshMap(false);
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the shapes cross each other.
        /// </summary>
        public bool crosses(PyGeometry shape)
        {
            // Both shapes are locked before the topology call and unlocked in the finally, so the
            // return value is computed while both are locked.
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    return AppHelpers.SharedTopology().Cross(Shape, shape?.Shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the shape is disjoint to the shape given.
        /// </summary>
        public bool disjoint(PyGeometry shape)
        {
            // A missing shape also yields false here, so false alone does not prove the shapes
            // intersect.
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    return AppHelpers.SharedTopology().Disjoint(Shape, shape.Shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the shape equals to another shape.
        /// </summary>
        public bool equals(PyGeometry shape)
        {
            // Compares the shapes through the topology engine's Equality test, not by reference or
            // vertex order in this code.
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    return AppHelpers.SharedTopology().Equality(Shape, shape.Shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the shape intersects the specified shape.
        /// </summary>
        public bool intersects(PyGeometry shape)
        {
            // Same lock and unlock pattern as crosses, delegating to the engine's Intersect test.
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    return AppHelpers.SharedTopology().Intersect(Shape, shape?.Shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the shape overlaps the specified shape.
        /// </summary>
        public bool overlaps(PyGeometry shape)
        {
            // Delegates to the engine's Overlap test; a missing shape gives false.
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    return AppHelpers.SharedTopology().Overlap(Shape, shape.Shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return false;

        }

        /// <summary>
        /// Returns a Boolean value indicating whether the shape touches the specified shape.
        /// </summary>
        public bool touches(PyGeometry shape)
        {
            // Delegates to the engine's Touch test; a missing shape gives false.
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    return AppHelpers.SharedTopology().Touch(Shape, shape.Shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return false;

        }

        /// <summary>
        /// Returns a Boolean value indicating whether the shape is within the specified shape.
        /// </summary>
        public bool within(PyGeometry shape)
        {
            // Delegates to the engine's Within test. The contains method below uses Shape.Contains
            // instead of the shared topology engine.
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    return AppHelpers.SharedTopology().Within(Shape, shape.Shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the shape is within the given distance of the specified shape.
        /// </summary>
        public bool within(PyGeometry shape, object distance)
        {
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    return Shape.Distance2Shape(shape.Shape) < TypeHelper.ToDouble(distance);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a PyGeometry that represents the point set intersection of the PyGeometry with other PyGeometry.
        /// </summary>
        public PyGeometry intersection(PyGeometry shape)
        {
            // Only lines and points are classified into these variables. Polygons and other shape
            // types leave them null and reach the general Intersection call.
            TGIS_ShapeArc lineA = null;
            TGIS_ShapeArc lineB = null;
            TGIS_ShapePoint pointA = null;
            TGIS_ShapePoint pointB = null;

            if (this.Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);

                    if (this.Shape is TGIS_ShapeArc arcA) lineA = arcA;
                    else if (this.Shape is TGIS_ShapePoint ptA) pointA = ptA;

                    if (shape.Shape is TGIS_ShapeArc arcB) lineB = arcB;
                    else if (shape.Shape is TGIS_ShapePoint ptB) pointB = ptB;

                    // Two lines return their crossing points directly. If they have no crossings
                    // the result is null, without falling back to the general intersection.
                    if (lineA != null && lineB != null)
                        return getCrossingPts(ref lineA, ref lineB);

                    // A line with a point returns the point itself when it lies on the line,
                    // checked from either order of arguments.
                    if (lineA != null && pointB != null)
                        return GeometryFromPointOnLine(lineA, pointB);

                    if (lineB != null && pointA != null)
                        return GeometryFromPointOnLine(lineB, pointA);

                    // The general engine intersection, used for every pairing not handled above.
                    TGIS_Shape intersected_shape = Shape.Intersection(shape.Shape);

                    if (intersected_shape == null)
                        if (this.Shape is TGIS_ShapePolygon polyA && shape.Shape is TGIS_ShapePolygon polyB)
                        {
                            //Tatuk does not do polygon to polygon intersections.
                            lineA = polyA.AsArc();
                            // The boundaries are intersected as lines. So two overlapping polygons
                            // give the points or segments where their outlines meet, not the
                            // shared area.
                            lineB = polyB.AsArc();

                            intersected_shape = lineA.Intersection(lineB);
                        }

                    // A null intersection becomes a null result rather than an empty geometry.
                    return getGeometryFromShape(intersected_shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return null;
        }

        /// <summary>
        /// One crossing produces a point shape and several produce a multipoint. For example, three
        /// crossings yield a multipoint holding those three points in the order GetCrossings
        /// returned them. No crossings, or a null list, gives null. The ref parameters are never
        /// reassigned.
        /// </summary>
        private PyGeometry getCrossingPts(ref TGIS_ShapeArc lineA, ref TGIS_ShapeArc lineB)
        {
            var cross_points = lineA.GetCrossings(lineB);
            if (cross_points != null && cross_points.Count > 0)
            {
                TGIS_Shape result_temp = null;

                if (cross_points.Count > 1)
                {
                    result_temp = new TGIS_ShapeMultiPoint();
                    result_temp.Reset();
                    result_temp.Lock(TGIS_Lock.Projection);
                    for (int i = 0; i < cross_points.Count; i++)
                    {
                        result_temp.AddPoint(cross_points.get_Items(i));
                    }
                    result_temp.Unlock();
                }
                else
                {
                    result_temp = new TGIS_ShapePoint();
                    AppHelpers.SetShapePoint(result_temp, cross_points.get_Items(0));
                }
                return new PyGeometry(result_temp);
            }
            return null;
        }

        /// <summary>
        /// Uses only the first vertex of the point shape. If the closest point on the line lies
        /// within 0.0000001 map units of it, the original point shape is wrapped and returned;
        /// otherwise the result is null.
        /// </summary>
        internal static PyGeometry GeometryFromPointOnLine(TGIS_ShapeArc line, TGIS_ShapePoint point)
        {
            if (line != null && point != null)
            {
                TGIS_Point currPoint = point.GetPoint(0, 0);
                var match = ShapeExtensions.GetClosestPointOnArc(line, currPoint);
                if (TGIS_Utils.GisPoint2Point(match, currPoint) < 0.0000001)
                {
                    return new PyGeometry(point);
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Null in gives null out, so a missing engine result reaches the caller as null rather
        /// than as a wrapper around nothing.
        /// </summary>
        PyGeometry getGeometryFromShape(TGIS_Shape _shape)
        {
            if (_shape != null)
            {
                return new PyGeometry(_shape);
            }
            return null;
        }

        /// <summary>
        /// Creates a buffer around the shape with a footprint of the values specified.
        /// </summary>
        public PyGeometry buffer(double buffer_distance)
        {
            // The snapshot's RestoreView runs in the finally. The view is therefore restored even
            // when ActivateLayerList fails and the method returns null early.
            if (Shape == null) return null;
            ViewStateSnapshot clockLock = new ViewStateSnapshot();
            try
            {
                Shape.Lock(TGIS_Lock.Projection);

                // The shape's layer must be activated before the engine builds the buffer; if
                // activation fails, no buffer is made.
                if (!clockLock.ActivateLayerList(this.Shape.Layer, null)) return null;
                TGIS_Shape _shape = AppHelpers.SharedTopology().MakeBuffer(Shape, buffer_distance);
                return getGeometryFromShape(_shape);
            }
            finally
            {
                Shape.Unlock();
                clockLock.RestoreView();
            }
        }

        /// <summary>
        /// Returns the distance between two shapes.
        /// </summary>
        /// <returns>The distance in the prevailing units of this projects CS.</returns>
        public double distance(PyGeometry shape)
        {
            // A missing shape returns 0, the same value two shapes at zero distance produce, so 0
            // cannot tell the two cases apart.
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);

                    return Shape.Distance2Shape(shape?.Shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns a new PyGeometry that is the union of this PyGeometry and the other one,
        /// or merges the other one into this PyGeometry when return_new_geometry is false.
        /// </summary>
        public PyGeometry union(PyGeometry shape, bool return_new_geometry = true)
        {
            // With return_new_geometry true, both shapes stay unchanged and a new wrapper is
            // returned. Otherwise the merged parts are copied into this shape, the caches and map
            // are refreshed, and this instance is returned. If the merge gives null, the vertices
            // stay as they were but the refresh still runs.
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    if (return_new_geometry)
                    {
                        return getGeometryFromShape(ShapeExtensions.Union(Shape, shape?.Shape, null));
                    }
                    else
                    {
                        var merged = Shape.Union(shape?.Shape, false);
                        if (merged != null) AppHelpers.SetShapeParts(Shape, AppHelpers.GetShapeParts(merged));
                        afterVerticesChanged();
                        return this;
                    }
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns array PyGeometry that splits the geometry by another geometry.
        /// </summary>
        public PyGeometry[] split(PyGeometry shape)
        {
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    // The other geometry is converted to a line and used as the cutting line.
                    var geom = shape.Shape.AsArc();
                    // Each result is wrapped using an "as" cast, so a list element that is not a
                    // shape becomes a PyGeometry with a null Shape. A null list gives null.
                    var list = (ArrayList)TGIS_Utils.GisEngine().SplitByArc(this.Shape, geom, true);
                    if (list == null) return null;
                    var output = new PyGeometry[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        output[i] = new PyGeometry(list[i] as TGIS_Shape);
                    }
                    return output;
                }
                finally
                {
                    // Both shapes are unlocked here, after being locked at the start of the try.
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return null;
        }

        /// <summary>
        /// Shifts the shapes by the X delta and Y delta values.
        /// </summary>
        public void shift(double deltaX, double deltaY)
        {
            // Moves every vertex of every part. For example, shifting (10, 20) by deltaX 5 and
            // deltaY -2 gives (15, 18). The parts are then written back and the caches refreshed.
            var parts = AppHelpers.GetShapeParts(Shape);
            for (int i = 0; i < parts.Length; i++)
            {
                for (int j = 0; j < parts[i].Count; j++)
                {
                    parts[i][j] = new TGIS_Point(parts[i][j].X + deltaX, parts[i][j].Y + deltaY);
                }
            }
            AppHelpers.SetShapeParts(Shape, parts);
            afterVerticesChanged();
        }

        /// <summary>
        /// Adds the shape to a layer. You may need to run buildtopology() on the layer afterwards depending on the shape.
        /// </summary>
        internal TGIS_Shape AddToLayer(TGIS_LayerVector layer)
        {
            // Returns whatever AddShape returns. This wrapper keeps referring to its own Shape.
            return layer.AddShape(Shape);
        }

        /// <summary>
        /// Rotate a shape around a pivot point.
        /// </summary>
        public void rotate(double angle_in_degree, TGIS_Point? pivot_point = null)
        {
            // Without a pivot, the lower-left corner of the extent is used. For example, an extent
            // of X 100–200 and Y 50–80 rotates around (100, 50).
            var pivot = pivot_point ?? new TGIS_Point(Shape.Extent.XMin, Shape.Extent.YMin);
            ShapeExtensions.RotateAround(Shape, angle_in_degree, pivot);
            afterVerticesChanged();
        }

        /// <summary>
        /// Returns whether this PyGeometry object spatially contains
        /// PyGeometry. When using this relationship, it is true
        /// that a.contain(b) if and only if b.within(a). This
        /// relationship can be used, for example, with a rectangle to
        /// determine which objects are contained by the rectangle.
        /// </summary>
        public bool contains(PyGeometry shape)
        {
            if (Shape != null && shape?.Shape != null)
            {
                try
                {
                    Shape.Lock(TGIS_Lock.Projection);
                    shape.Shape.Lock(TGIS_Lock.Projection);
                    // Uses Shape.Contains directly, unlike the other predicates, which go through
                    // the shared topology engine.
                    return Shape.Contains(shape.Shape);
                }
                finally
                {
                    Shape.Unlock();
                    shape.Shape.Unlock();
                }
            }
            return false;
        }

        /// <summary>
        /// Exposed under the name "entities". It passes this geometry and the relationship text to
        /// the layer's get_entities.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("entities")]
        public List<PyEntity> this[PyLayer layer, string relationship] => layer.get_entities(this, relationship);

        public TGIS_Point get_point_on_line(object distance)
        {
            if (Shape is TGIS_ShapeArc line)
            {
                line.Lock(TGIS_Lock.Projection);
                TGIS_Point point;
                if (distance is double dbl)
                {
                    point = line.GetPointOnLine(dbl, 0);
                }
                else if (distance is int @int)
                {
                    point = line.GetPointOnLine(@int, 0);
                }
                else
                {
                    point = line.GetPointOnLine(AppHelpers.ToDoubleOrZero(distance), 0);
                }
                line.Unlock();
                return point;
            }

            // Reached for every shape that is not a line, including a null Shape.
            throw new Exception("get_point_on_line() applies to line shape only.");
        }

        public TGIS_Point get_point_on_line(TGIS_Point point)
        {
            // Returns the point on this line closest to the given point, found under a projection
            // lock.
            if (!(Shape is TGIS_ShapeArc line)) throw new Exception("get_point_on_line() applies to line shape only.");
            line.Lock(TGIS_Lock.Projection);
            var pi = ShapeExtensions.GetClosestPointOnArc(line, point);
            line.Unlock();
            return pi;
        }

        /// <summary>
        /// Determines if the other line is left of this line. 
        /// Left is direction of line.
        /// </summary>
        public bool left_to_right(PyGeometry line)
        {
            // Both shapes must be lines. The answer comes from an EdgeSnapper built on this line
            // and asked whether the other line is snappable.
            if (Shape is TGIS_ShapeArc a && line.Shape is TGIS_ShapeArc b) 
            {
                var snapper = new EdgeSnapper(a);
                return snapper.IsSnappable(b);
            }
            throw new Exception("left_to_right() applies to line shape only.");
        }

        public double get_angle(PyGeometry line)
        {
            if (Shape is TGIS_ShapeArc a && line.Shape is TGIS_ShapeArc b)
            {
                // Takes the absolute difference of the two lines' GetAngle(false) values and
                // subtracts π once if the difference exceeds π. For example, 0.5 and 4.0 give 3.5,
                // which becomes about 0.358.
                var one = a.GetAngle(false);
                var two = System.Math.Abs(b.GetAngle(false) - one);
                if (two > System.Math.PI) two -= System.Math.PI;
                return two;
            }
            throw new Exception("get_angle() applies to line shape only.");
        }

        public void add_part(object value)
        {
            // Only lines and polygons accept new parts. Unlike the Vertices setter, no
            // PyLayer.CheckVertex call is made on the new points.
            if (Shape is TGIS_ShapeArc || Shape is TGIS_ShapePolygon)
            {
                // Like the Vertices setter, this calls afterVerticesChanged, so the
                // centroid, extent, model object and map are refreshed.
                AppHelpers.AddPointsToShape(Shape, PCSWMMpy.GetVertices(value));
                afterVerticesChanged();
            }
            else throw new Exception("add_part() applies to line or polygon shape only.");

        }

        public PyGeometry smooth(double smooth_tolerance = 1)
        {
            // Wraps the result of SmoothShape, called with 2 and the tolerance, in a new
            // PyGeometry; a null result gives null.
            var smooth = AppHelpers.SmoothShape(Shape, 2, smooth_tolerance);
            return getGeometryFromShape(smooth);
        }
    }
}
