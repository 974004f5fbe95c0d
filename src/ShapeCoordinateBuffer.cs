/*
 * Node elevation data variant that keeps its water levels across resets. AllocateResults reuses
 * the WaterLevels array when its length already equals count and always allocates fresh Depths and
 * Flows. ResetResults saves the WaterLevels reference, runs the base reset, then restores it. The
 * remaining overrides report no state, name or shape.
 */
using System.Runtime.CompilerServices;
using TatukGIS.NDK;

public class ShapeCoordinateBuffer : NodeElevationData
{
    internal ShapeCoordinateBuffer()
    {
        this.Priority = -1;
        this.ShapeId = -1L;
    }

    internal override void AllocateResults(long count)
    {
        if (this.WaterLevels == null || (long)this.WaterLevels.Length != count)
        {
            this.WaterLevels = new float[count];
        }
        this.Depths = new float[count];
        this.Flows = new float[count];
    }

    internal override void ResetResults()
    {
        float[] array = this.WaterLevels;
        base.ResetResults();
        this.WaterLevels = array;
    }

    internal override void LoadState(TGIS_Shape shape)
    {
    }

    internal override bool HasBackwaterState()
    {
        return false;
    }

    internal override string GetStateName()
    {
        return null;
    }

    internal override bool TryLoadShape(out TGIS_Shape shape)
    {
        shape = null;
        return false;
    }

    internal override void ApplyRimElevation(TGIS_Shape shape)
    {
    }

    [SpecialName]
    internal override bool IsLabelHidden()
    {
        return true;
    }
}
