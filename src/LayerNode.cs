/*
 * Maps a flat parameter index onto one layer array of a LID entry, reading the value as a double
 * or writing it back as a string. The five start offsets given at construction split the index
 * space into surface, pavement, soil, storage and drain ranges. Each range runs from its start up
 * to the next start that the process type uses. The LID's ProcessType picks which ranges exist, so
 * the same index can land in different arrays for different types. GetLayerValue and SetLayerValue
 * share the same branch layout, so a value written for an index is read back from the same slot.
 */
using System;
using System.Windows.Forms;

internal class LayerNode : TreeNode
{
    /// <summary>
    /// Five start offsets, read in order as surface, pavement, soil, storage and drain; the array
    /// is held by reference.
    /// </summary>
    private int[] layerStarts;

    internal LayerNode(int layerIndex, int[] layerStarts)
    {
        this.layerStarts = layerStarts;
        // The layer index is kept in Tag as a boxed int; nothing in this class reads it back.
        base.Tag = layerIndex;
    }

    /// <summary>
    /// Finds the array and element for parameterIndex under the LID's ProcessType and parses that
    /// string. Example: starts {0, 4, 4, 9, 12}, type 0 and index 10 fail the surface [0, 4) and
    /// soil [4, 9) tests, hit storage [9, 12) and read StorageLayer[1].
    /// </summary>
    internal double GetLayerValue(LidSection.TLID lid, int parameterIndex)
    {
        int surfaceStart = this.layerStarts[0];
        int pavementStart = this.layerStarts[1];
        int soilStart = this.layerStarts[2];
        int storageStart = this.layerStarts[3];
        int drainStart = this.layerStarts[4];
        string text = null;
        switch (lid.ProcessType)
        {
            // Surface, soil, storage and drain; the pavement start is skipped, so the surface
            // range runs up to the soil start.
            case 0:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    text = lid.SurfaceLayer[parameterIndex - surfaceStart];
                    break;
                }
                if (parameterIndex >= soilStart && parameterIndex < storageStart)
                {
                    text = lid.SoilLayer[parameterIndex - soilStart];
                    break;
                }
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    text = lid.StorageLayer[parameterIndex - storageStart];
                    break;
                }
                // Last branch: the offset from drainStart is compared only against the drain array
                // length.
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    text = lid.DrainLayer[parameterIndex - drainStart];
                    break;
                }
                break;
            // Surface, storage and drain, with no soil range; indexes from the soil start up to
            // the storage start match no earlier test here.
            case 1:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    text = lid.SurfaceLayer[parameterIndex - surfaceStart];
                    break;
                }
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    text = lid.StorageLayer[parameterIndex - storageStart];
                    break;
                }
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    text = lid.DrainLayer[parameterIndex - drainStart];
                    break;
                }
                break;
            // The only type using all five ranges, and the only one whose surface range ends at
            // the pavement start.
            case 2:
                if (parameterIndex >= surfaceStart && parameterIndex < pavementStart)
                {
                    text = lid.SurfaceLayer[parameterIndex - surfaceStart];
                    break;
                }
                if (parameterIndex >= pavementStart && parameterIndex < soilStart)
                {
                    text = lid.PavementLayer[parameterIndex - pavementStart];
                    break;
                }
                if (parameterIndex >= soilStart && parameterIndex < storageStart)
                {
                    text = lid.SoilLayer[parameterIndex - soilStart];
                    break;
                }
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    text = lid.StorageLayer[parameterIndex - storageStart];
                    break;
                }
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    text = lid.DrainLayer[parameterIndex - drainStart];
                    break;
                }
                break;
            // Only storage and drain ranges exist.
            case 3:
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    text = lid.StorageLayer[parameterIndex - storageStart];
                    break;
                }
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    text = lid.DrainLayer[parameterIndex - drainStart];
                    break;
                }
                break;
            // Only the surface range exists.
            case 4:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    text = lid.SurfaceLayer[parameterIndex - surfaceStart];
                    break;
                }
                break;
            // Surface, soil and storage, with no drain range.
            case 5:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    text = lid.SurfaceLayer[parameterIndex - surfaceStart];
                    break;
                }
                if (parameterIndex >= soilStart && parameterIndex < storageStart)
                {
                    text = lid.SoilLayer[parameterIndex - soilStart];
                    break;
                }
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    text = lid.StorageLayer[parameterIndex - storageStart];
                    break;
                }
                break;
            // Surface and soil, then the drain-mat array takes the place of the drain array at the
            // drain start.
            case 6:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    text = lid.SurfaceLayer[parameterIndex - surfaceStart];
                    break;
                }
                if (parameterIndex >= soilStart && parameterIndex < storageStart)
                {
                    text = lid.SoilLayer[parameterIndex - soilStart];
                    break;
                }
                if (parameterIndex - drainStart < lid.DrainMatLayer.Length)
                {
                    text = lid.DrainMatLayer[parameterIndex - drainStart];
                    break;
                }
                break;
            // Surface offset 0 maps to element 0, and higher offsets shift up by one, so element 1
            // is never addressed. Example: surface start 0 and index 2 read SurfaceLayer[3]. Only
            // surface and drain ranges exist for this type.
            case 7:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    int index = parameterIndex - surfaceStart;
                    if (index > 0)
                    {
                        index++;
                    }
                    text = lid.SurfaceLayer[index];
                    break;
                }
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    text = lid.DrainLayer[parameterIndex - drainStart];
                    break;
                }
                break;
        }
        return Convert.ToDouble(text);
    }

    /// <summary>
    /// Mirrors GetLayerValue's ranges and case 7 shift, but stores the raw string without parsing
    /// it. An index outside every range of the type, or an unknown ProcessType, leaves the LID
    /// unchanged.
    /// </summary>
    internal void SetLayerValue(LidSection.TLID lid, int parameterIndex, string value)
    {
        int surfaceStart = this.layerStarts[0];
        int pavementStart = this.layerStarts[1];
        int soilStart = this.layerStarts[2];
        int storageStart = this.layerStarts[3];
        int drainStart = this.layerStarts[4];
        switch (lid.ProcessType)
        {
            case 0:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    lid.SurfaceLayer[parameterIndex - surfaceStart] = value;
                    return;
                }
                if (parameterIndex >= soilStart && parameterIndex < storageStart)
                {
                    lid.SoilLayer[parameterIndex - soilStart] = value;
                    return;
                }
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    lid.StorageLayer[parameterIndex - storageStart] = value;
                    return;
                }
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    lid.DrainLayer[parameterIndex - drainStart] = value;
                    return;
                }
                break;
            case 1:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    lid.SurfaceLayer[parameterIndex - surfaceStart] = value;
                    return;
                }
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    lid.StorageLayer[parameterIndex - storageStart] = value;
                    return;
                }
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    lid.DrainLayer[parameterIndex - drainStart] = value;
                    return;
                }
                break;
            case 2:
                if (parameterIndex >= surfaceStart && parameterIndex < pavementStart)
                {
                    lid.SurfaceLayer[parameterIndex - surfaceStart] = value;
                    return;
                }
                if (parameterIndex >= pavementStart && parameterIndex < soilStart)
                {
                    lid.PavementLayer[parameterIndex - pavementStart] = value;
                    return;
                }
                if (parameterIndex >= soilStart && parameterIndex < storageStart)
                {
                    lid.SoilLayer[parameterIndex - soilStart] = value;
                    return;
                }
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    lid.StorageLayer[parameterIndex - storageStart] = value;
                    return;
                }
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    lid.DrainLayer[parameterIndex - drainStart] = value;
                    return;
                }
                break;
            case 3:
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    lid.StorageLayer[parameterIndex - storageStart] = value;
                    return;
                }
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    lid.DrainLayer[parameterIndex - drainStart] = value;
                    return;
                }
                break;
            case 4:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    lid.SurfaceLayer[parameterIndex - surfaceStart] = value;
                    return;
                }
                break;
            case 5:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    lid.SurfaceLayer[parameterIndex - surfaceStart] = value;
                    return;
                }
                if (parameterIndex >= soilStart && parameterIndex < storageStart)
                {
                    lid.SoilLayer[parameterIndex - soilStart] = value;
                    return;
                }
                if (parameterIndex >= storageStart && parameterIndex < drainStart)
                {
                    lid.StorageLayer[parameterIndex - storageStart] = value;
                    return;
                }
                break;
            case 6:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    lid.SurfaceLayer[parameterIndex - surfaceStart] = value;
                    return;
                }
                if (parameterIndex >= soilStart && parameterIndex < storageStart)
                {
                    lid.SoilLayer[parameterIndex - soilStart] = value;
                    return;
                }
                if (parameterIndex - drainStart < lid.DrainMatLayer.Length)
                {
                    lid.DrainMatLayer[parameterIndex - drainStart] = value;
                    return;
                }
                break;
            case 7:
                if (parameterIndex >= surfaceStart && parameterIndex < soilStart)
                {
                    int index = parameterIndex - surfaceStart;
                    if (index > 0)
                    {
                        index++;
                    }
                    // Same shift as in GetLayerValue: offset 1 writes element 2.
                    lid.SurfaceLayer[index] = value;
                    return;
                }
                if (parameterIndex - drainStart < lid.DrainLayer.Length)
                {
                    lid.DrainLayer[parameterIndex - drainStart] = value;
                    return;
                }
                break;
            // Any other ProcessType writes nothing.
            default:
                return;
        }
    }
}
