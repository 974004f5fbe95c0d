/*
 * Lists a WCS endpoint's coverages in a tree view and adds a chosen coverage as a map layer.
 * Populate loads the capabilities, fills the tree with sorted coverage names, and copies image
 * formats, CRS names and axis-order flags into inherited members. AddNamed then builds a layer
 * path from the inherited query string plus the coverage name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class WcsService : WmtsLayerOptions, ITreeBuilder
{
	public WcsService(string url)
	{
		SetEndpoint(new ServiceEndpoint(url, "WCS"));
	}

	public void Build()
	{
	}

	public bool IsEmpty()
	{
		return false;
	}

	public void AddNamed(INamed item)
	{
		// Read before the layer is added, so ShowLayerOnMap learns whether the map was empty
		// beforehand.
		bool empty = AppContext.MainForm.tgis_ViewerWnd_0.IsEmpty;
		// For example, a coverage named "dem" appends "&Layer=dem&TimeOut=3000" to the query
		// string.
		TGIS_Layer layer = CreateLayer(BuildQueryString() + "&Layer=" + item.Name + "&TimeOut=3000");
		FormWS.ShowLayerOnMap(empty, layer?.Name);
	}

	internal static TGIS_Layer CreateLayer(string path)
	{
		return ConfigureLayer(new TGIS_LayerWCS(), path);
	}

	internal static TGIS_Layer ConfigureLayer(TGIS_Layer layer, string path)
	{
		layer.Path = path;
		FormMain formMain = AppContext.MainForm;
		formMain.AddLayerWithRefresh(layer, false);
		// Returns the layer looked up in the viewer by name, which need not be the instance passed
		// in.
		return VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, layer.Name);
	}

	public void Populate(MultiSelectTreeView treeView, Action<TreeNode> action)
	{
		TGIS_FileWCS file = new TGIS_FileWCS(null, null);
		List<FeatureNode> list = LoadCoverages(file);
		// Sorting relies on FeatureNode.CompareTo, so the nodes are ordered by name.
		list.Sort();
		treeView.BeginUpdate();
		treeView.Nodes.Clear();
		for (int i = 0; i < list.Count; i++)
		{
			TreeNode treeNode = new TreeNode();
			treeNode.Text = list[i].Name;
			treeNode.ImageIndex = 2;
			treeNode.SelectedImageIndex = 2;
			treeNode.Tag = list[i];
			treeView.Nodes.Add(treeNode);
		}
		treeView.EndUpdate();
		if (file.ImageFormats != null)
		{
			for (int j = 0; j < file.ImageFormats.Count; j++)
			{
				// Image formats go into LayerNames and CRS names into StyleNames. Neither list is
				// cleared here, so each call adds to what is already there.
				LayerNames.Add(file.ImageFormats.get_Strings(j));
			}
		}
		for (int k = 0; k < file.AllCRS.Count; k++)
		{
			StyleNames.Add(file.AllCRS.get_Strings(k));
		}
		AxisOrderReversed = file.AxisOrderReversed;
		AxisOrderIgnored = file.AxisOrderIgnored;
	}

	private List<FeatureNode> LoadCoverages(TGIS_FileWCS file)
	{
		List<FeatureNode> list = new List<FeatureNode>();
		// The timeout must be set before Load for it to affect the request.
		file.TimeOut = 2000;
		file.Load(GetEndpoint().BuildUrl(), null);
		for (int i = 0; i < file.AllCoverages.Count; i++)
		{
			list.Add(new FeatureNode(file.AllCoverages.get_Strings(i)));
		}
		return list;
	}
}
