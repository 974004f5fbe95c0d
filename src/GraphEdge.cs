/*
 * An edge holding one line shape and the ids of its end nodes.
 */
using TatukGIS.NDK;

internal class GraphEdge
{
    internal int Id;
    internal int StartNodeId;
    internal int EndNodeId;
    internal TGIS_Shape Shape;

    internal GraphEdge(TGIS_Shape shape)
    {
        this.Shape = shape;
    }
}
