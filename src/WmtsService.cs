/*
 * Lists the layers of a WMTS endpoint in a tree and adds a chosen one to the map. GetLayers reads
 * layer names from the endpoint and merges them into TileSetNode objects. Populate sorts these and
 * adds one tagged tree node for each. AddNamed appends the chosen name to the query string and
 * passes the new layer to the map.
 */
using TatukGIS.NDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

internal class WmtsService : WmtsLayerOptions, ITreeBuilder
{
    public WmtsService(string connectionString) { SetEndpoint(new ServiceEndpoint(connectionString, "WMTS")); }
    public void Build()
    {
    }

    public bool IsEmpty() { return false; }

    public void AddNamed(INamed toAdd)
    {
        // This is read before the layer is created, so ShowLayerOnMap learns whether the map had
        // no layers beforehand.
        bool isMapEmpty = AppContext.MainForm.MapControl.IsEmpty;

        string sCon = BuildQueryString() + "&Layer=" + toAdd.Name;
        TGIS_Layer layer = CreateWmtsLayer(sCon);
        FormWS.ShowLayerOnMap(isMapEmpty, layer?.Name);
    }

    internal static TatukGIS.NDK.TGIS_Layer CreateWmtsLayer(string conString)
    {
        var layer = new TGIS_LayerWMTS();
        return WcsService.ConfigureLayer(layer, conString);
    }

    public void Populate(MultiSelectTreeView taskTreeView, Action<System.Windows.Forms.TreeNode> treeNode_selected)
    {
        taskTreeView.BeginUpdate();
        taskTreeView.Nodes.Clear();
        var layers = GetLayers();
        layers.Sort();
        foreach (TileSetNode l in layers)
        {
            var node = new TreeNode();
            node.Text = l.Name;
            node.ImageIndex = 2;
            node.SelectedImageIndex = 2;
            node.Tag = l;
            taskTreeView.Nodes.Add(node);
        }
        taskTreeView.EndUpdate();
    }

    private List<TileSetNode> GetLayers()
    {
        var layers = new Dictionary<string, TileSetNode>();
        TileSetNode layer;
        //parse names
        var w = new TGIS_LayerWMTS {Path = GetEndpoint().BuildUrl()};
        var allNames = w.GetAvailableLayers();
        TGIS_Tokenizer zr = new TGIS_Tokenizer();
        
        foreach (var item in allNames)
        {

            zr.Execute(item.Name, new char[] { ';' });
            var names = zr.Result;
            // Only names with exactly three semicolon parts are used. For example, "a;b;c" and
            // then "a;d;c" give one node "a" holding b and d in one set and c once in the other.
            // LayerNames gets b and d, and StyleNames gets c once, since duplicates are checked
            // per node only.
            if (names != null && names.Count==3)
            {
                if (layers.ContainsKey(names[0]))
                {
                    layers.TryGetValue(names[0], out layer);
                }
                else
                {
                    layer = new TileSetNode(names[0], item);
                    layers.Add(layer.Name, layer);
                }

                if (layer.AddLayerName(names[1]))
                {
                    LayerNames.Add(names[1]);
                }

                if (layer.AddFormat(names[2]))
                {
                    StyleNames.Add(names[2]);
                }
            }
        }
        return layers.Values.ToList();
    }
}
