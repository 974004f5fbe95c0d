/*
 * Ties a polygon's shape uid and feature ID to the slot holding its value in the rainfall arrays.
 */
using System;
using TatukGIS.NDK;

internal class McGillRecord
{
    internal long ShapeUid;

    internal int FeatureId;

    internal int Index;

    internal McGillRecord(long shapeUid, int featureId, int index)
    {
        this.ShapeUid = shapeUid;
        this.FeatureId = featureId;
        this.Index = index;
    }
}
