/*
 * Reads the OWS sections of a capabilities document into fields for the service title, abstract,
 * type and version, plus a list of parsed layers. Each Read method takes one section element,
 * returns at once on null, and walks the children by index with a count-minus-one loop.
 * ReadContents turns every Layer child into a LayerInfo and appends it to Layers. A layer whose
 * parsing throws is dropped.
 */
using System;
using System.Collections.Generic;


using TatukGIS.NDK;
using TatukGIS.RTL.XML;
using TatukGIS.RTL;

internal class ServiceCapabilities : CapabilitiesBase
{
  internal string Title;

  internal string Abstract;

  internal string ServiceType;

  internal string ServiceTypeVersion;

  /// <summary>
  /// Nothing here clears this list, so repeated ReadContents calls keep appending.
  /// </summary>
  internal TList<LayerInfo> Layers = new TList<LayerInfo>();

  public string GetTitle()
  {
    return this.Title;
  }

  public string GetAbstract()
  {
    return this.Abstract;
  }

  public string GetServiceType()
  {
    return this.ServiceType;
  }

  public string GetServiceTypeVersion()
  {
    return this.ServiceTypeVersion;
  }

  public void ReadServiceIdentification(IXMLNode node)
  {
    if (node == null)
    {
      return;
    }
    // Child names are matched with their "ows:" prefix included.
    this.Title = this.GetChildNodeText(node, "ows:Title");
    this.Abstract = this.GetChildNodeText(node, "ows:Abstract");
    this.ServiceType = this.GetChildNodeText(node, "ows:ServiceType");
    this.ServiceTypeVersion = this.GetChildNodeText(node, "ows:ServiceTypeVersion");
  }

  public void ReadServiceProvider(IXMLNode node)
  {
    if (node == null)
    {
      return;
    }
    this.GetChildNodeText(node, "ows:ProviderName");
    TatukGIS.RTL.__Global.VarToString(this.GetChildAttributeValue(node, "ows:ProviderSite", "xlink:href"));
    this.GetChildNodeText(node.ChildNodes.FindNode("ows:ServiceContact"), "ows:IndividualName");
  }

  public void ReadOperationsMetadata(IXMLNode node)
  {
    Dictionary<string, TList<OperationOption>> tdictionary = new Dictionary<string, TList<OperationOption>>();
    if (node == null)
    {
      return;
    }
    int num = node.ChildNodes.Count - 1;
    int i = 0;
    if (0 > num)
    {
      return;
    }
    num++;
    do
    {
      IXMLNode nodes = node.ChildNodes.get_Nodes(i);
      if (nodes.NodeName == "ows:Operation")
      {
        // Each Operation's name attribute keys a list of options built from the element children
        // of its DCP/HTTP node.
        string key = TatukGIS.RTL.__Global.VarToString(this.GetAttributeValue(nodes, "name"));
        IXMLNode nodes2 = nodes.ChildNodes.get_Nodes("ows:DCP").ChildNodes.get_Nodes("ows:HTTP");
        TList<OperationOption> tlist = new TList<OperationOption>();
        int num2 = nodes2.ChildNodes.Count - 1;
        int j = 0;
        if (0 <= num2)
        {
          num2++;
          do
          {
            IXMLNode nodes3 = nodes2.ChildNodes.get_Nodes(j);
            // Only element children count, so text or comment nodes between them are skipped.
            if (nodes3.NodeType == System.Xml.XmlNodeType.Element)
            {
              OperationOption item = new OperationOption();
              // An entry missing its href or the Constraint/AllowedValues/Value path is dropped by
              // the empty catch, and the rest are kept.
              try
              {
                item.SetIdentifier(TatukGIS.RTL.__Global.VarToString(this.GetAttributeValue(nodes3, "xlink:href")));
                item.SetTitle(nodes3.ChildNodes.get_Nodes("ows:Constraint").ChildNodes.get_Nodes("ows:AllowedValues").ChildNodes.get_Nodes("ows:Value").Text);
                ((List<OperationOption>)tlist).Add(item);
              }
              catch (Exception)
              {
              }
            }
            j++;
          }
          while (j != num2);
        }
        ((Dictionary<string, TList<OperationOption>>)tdictionary).Add(key, tlist);
      }
      i++;
    }
    while (i != num);
  }

  public void ReadContents(IXMLNode node)
  {
    if (node == null)
    {
      return;
    }
    int num = node.ChildNodes.Count - 1;
    int i = 0;
    if (0 > num)
    {
      return;
    }
    num++;
    do
    {
      IXMLNode nodes = node.ChildNodes.get_Nodes(i);
      if (nodes.NodeName == "Layer")
      {
        LayerInfo item = new LayerInfo();
        // ParseLayer runs before the add, so a layer that throws part-way is never added.
        try
        {
          item.ParseLayer(nodes);
          ((List<LayerInfo>)this.Layers).Add(item);
        }
        catch (Exception)
        {
        }
      }
      i++;
    }
    while (i != num);
  }
}
