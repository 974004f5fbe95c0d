/*
 * A graph vertex at one point, listing each edge whose start or end snapped to it.
 */
using System.Collections.Generic;
using System.Drawing;

using TatukGIS.NDK;

internal class GraphNode
{
    internal int Id;
    internal TGIS_Point Point;
    internal List<GraphEdge> Edges;

    internal GraphNode(TGIS_Point point)
    {
        this.Edges = new List<GraphEdge>();
        this.Point = point;
    }
}
