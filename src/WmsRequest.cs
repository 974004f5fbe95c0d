/*
 * Tree builder for a WMS server whose capabilities are loaded into a CapabilitiesDocument.
 * Populate shows a root node titled with the service title, or the URL when there is none, and
 * passes it to the caller's nodeAction to fill. IsEmpty reports whether the retriever is still
 * downloading, and Build cancels it. AddNamed adds a chosen capability layer by its document URI,
 * name and caption.
 */
using System.Windows.Forms;
using TatukGIS.RTL;

internal class WmsRequest : ITreeBuilder
{
  internal string displayName;
  internal DownloadTask retriever;
  internal CapabilitiesDocument capabilities;
  private ServiceEndpoint endpoint;

  public ServiceEndpoint GetEndpoint() => this.endpoint;

  public void SetEndpoint(ServiceEndpoint endpoint) => this.endpoint = endpoint;

  internal WmsRequest(string url)
  {
    this.displayName = url;
    this.SetEndpoint(new ServiceEndpoint(url, "WMS"));
  }

  public bool IsEmpty() => this.retriever != null && this.retriever.IsRunning();

  public void Build() => this.retriever.Cancel();

  public void Populate(MultiSelectTreeView treeView, System.Action<TreeNode> nodeAction)
  {
    treeView.BeginUpdate();
    treeView.Nodes.Clear();
    // With no capabilities, or a layer count other than one, the tree is left empty.
    if (this.capabilities != null && this.capabilities.GetSource().GetLayers().Count == 1)
    {
      TreeNode treeNode = new TreeNode();
      treeNode.Text = this.capabilities.GetSource().GetServiceTitle();
      if (string.IsNullOrEmpty(treeNode.Text))
        treeNode.Text = this.displayName;
      treeNode.ImageIndex = 3;
      treeNode.SelectedImageIndex = 3;
      treeView.Nodes.Add(treeNode);
      CapabilityLayer capabilityLayer = this.capabilities.GetSource().GetLayers()[0];
      treeNode.Tag = capabilityLayer;
      // nodeAction runs before Expand and selection, so the nodes it adds are shown expanded.
      nodeAction(treeNode);
      treeNode.Expand();
      treeView.SelectedNode = treeNode;
    }
    treeView.EndUpdate();
  }

  public void AddNamed(INamed item)
  {
    // Items other than CapabilityLayer are ignored.
    if (!(item is CapabilityLayer capabilityLayer))
      return;
    FormWS.AddServerLayer(capabilityLayer.GetCapabilities().GetUri().AbsoluteUri, capabilityLayer.Name, capabilityLayer.GetLayerCaption());
  }
}
