/*
 * Lists a WFS server's feature types in a tree and adds a chosen one to the map as a WFS layer.
 * Populate loads the capabilities from the endpoint URL and wraps each feature in a CoverageNode
 * sorted by name. It also appends the server's data formats and distinct default SRS codes to the
 * inherited name lists. AddNamed appends the item's name as TYPENAME to the built query string and
 * opens that URL as a layer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TatukGIS.NDK;

internal class WfsService : WmtsLayerOptions, ITreeBuilder
{
  public WfsService(string url) => this.SetEndpoint(new ServiceEndpoint(url, "WFS"));

  public void Build()
  {
  }

  public bool IsEmpty() => false;

  public void AddNamed(INamed item)
  {
    // Read before the layer is added, so ShowLayerOnMap knows whether the map was empty; the layer
    // name is null if creation returns null.
    bool flag = AppContext.MainForm.tgis_ViewerWnd_0.IsEmpty;
    string layerName = WfsService.CreateWfsLayer(this.BuildQueryString() + "&TYPENAME=" + item.Name)?.Name;
    FormWS.ShowLayerOnMap(flag, layerName);
  }

  internal static TGIS_Layer CreateWfsLayer(string url)
  {
    return WcsService.ConfigureLayer(new TGIS_LayerWFS(), url);
  }

  public void Populate(MultiSelectTreeView treeView, Action<TreeNode> nodeAction)
  {
    treeView.BeginUpdate();
    treeView.Nodes.Clear();
    foreach (CoverageNode coverageNode in this.LoadFeatures())
    {
      TreeNode treeNode = new TreeNode();
      treeNode.Text = coverageNode.Name;
      treeNode.ImageIndex = 2;
      treeNode.SelectedImageIndex = 2;
      treeNode.Tag = coverageNode;
      treeView.Nodes.Add(treeNode);
    }
    treeView.EndUpdate();
  }

  private List<CoverageNode> LoadFeatures()
  {
    List<CoverageNode> nodeList = new List<CoverageNode>();
    TGIS_FileWFS tgisFileWfs = new TGIS_FileWFS((IGIS_Viewer) null, (object) null);
    tgisFileWfs.TimeOut = 5000;
    tgisFileWfs.Load(this.GetEndpoint().BuildUrl());
    Dictionary<string, int> srsIndex = new Dictionary<string, int>();
    // On a load error the message is shown and an empty list returned, so the tree is left cleared
    // and the name lists untouched.
    if (!string.IsNullOrEmpty(tgisFileWfs.Error))
    {
      FormMessage.ShowTextWithIcon(tgisFileWfs.Error, MessageBoxIcon.Hand);
      return nodeList;
    }
    if (tgisFileWfs.FeaturesCount > 0)
    {
      TGIS_WFSFeature tgisWfsFeature;
      for (int index = 0; index < tgisFileWfs.FeaturesCount; ++index)
      {
        tgisWfsFeature = tgisFileWfs.get_Feature(index);
        nodeList.Add(new CoverageNode(tgisWfsFeature));
        // Maps each distinct default SRS to the index of its first feature; only the keys are
        // used.
        if (!string.IsNullOrEmpty(tgisWfsFeature.DefaultSRS) && !srsIndex.ContainsKey(tgisWfsFeature.DefaultSRS))
          srsIndex.Add(tgisWfsFeature.DefaultSRS, index);
      }
    }
    // Sorts by name through CoverageNode.CompareTo.
    nodeList.Sort();
    // Data formats go into LayerNames and SRS codes into StyleNames.
    for (int index = 0; index < tgisFileWfs.DataFormats.Count; ++index)
      this.LayerNames.Add(tgisFileWfs.DataFormats[index]);
    foreach (string key in srsIndex.Keys)
      this.StyleNames.Add(key);
    return nodeList;
  }
}
