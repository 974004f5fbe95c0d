/*
 * Builds conduit and node records for export by loading each link and node shape through the main
 * form's gclass34_0, then adds EndNode's record and its connected conduits. Callers fill Links,
 * Nodes and EndNode before calling BuildRecords. Each call replaces LinkRecords, NodeRecords and
 * PartIndices. If any link or node fails to load, the method returns early, leaving the lists
 * partly filled and EndNode not added.
 */
using System;
using TatukGIS.NDK;

internal class ModelExporter
{
    internal System.Collections.Generic.List<PCSWMM.TLink> Links;

    internal System.Collections.Generic.List<PCSWMM.TNode> Nodes;

    internal System.Collections.Generic.List<ConduitLink> LinkRecords;

    internal System.Collections.Generic.List<NodeElevationData> NodeRecords;

    internal System.Collections.Generic.List<int> PartIndices;

    internal double Offset;

    internal PCSWMM.TNode EndNode;

    internal ModelExporter()
    {
        Offset = 0.0;
        Links = new System.Collections.Generic.List<PCSWMM.TLink>();
        Nodes = new System.Collections.Generic.List<PCSWMM.TNode>();
    }

    internal void BuildRecords()
    {
        FormMain formMain = AppContext.MainForm;
        LinkRecords = new System.Collections.Generic.List<ConduitLink>();
        NodeRecords = new System.Collections.Generic.List<NodeElevationData>();
        PartIndices = new System.Collections.Generic.List<int>();
        // Keys are each link's string_0, compared case-insensitively, so Add throws on a
        // duplicate. AddConnectedConduits receives this map.
        System.Collections.Generic.Dictionary<string, ConduitLink> dictionary = new System.Collections.Generic.Dictionary<string, ConduitLink>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < Links.Count; i++)
        {
            TGIS_Shape shape = Links[i].GetLinkShape();
            ConduitLink link = new ConduitLink();
            if (!formMain.gclass34_0.LoadConduit(shape, link))
            {
                return;
            }
            LinkRecords.Add(link);
            dictionary.Add(link.string_0, link);
        }
        for (int i = 0; i < Nodes.Count; i++)
        {
            TGIS_Shape shape = Nodes[i].GetShape();
            NodeElevationData node = new NodeElevationData();
            if (!formMain.gclass34_0.LoadNode(shape, node, true))
            {
                return;
            }
            NodeRecords.Add(node);
        }
        int index;
        // Each link index is added twice, then the link count once. For example, two links give 0,
        // 0, 1, 1, 2.
        for (index = 0; index < Links.Count; index++)
        {
            PartIndices.Add(index);
            PartIndices.Add(index);
        }
        PartIndices.Add(index);

        // EndNode must be non-null here. Its record goes after all records from Nodes.
        TGIS_Shape endShape = EndNode.GetShape();
        NodeElevationData endNodeData = new NodeElevationData();
        formMain.gclass34_0.LoadNode(endShape, endNodeData, true);
        NodeRecords.Add(endNodeData);
        formMain.gclass34_0.AddConnectedConduits(endNodeData, dictionary);
    }
}
