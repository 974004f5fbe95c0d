/*
 * Fetches a capabilities XML document over HTTP and copies its service sections into a
 * ServiceCapabilities object. Load resets the error text and fetches the URL. On a 200 response it
 * loads the stream into the shared Document and calls ParseRoot. ParseRoot either passes a
 * Capabilities root to ParseCapabilities or turns an exception report into an error message.
 * ParseCapabilities sends each recognized child section to the matching reader on Capabilities,
 * whose Layers list GetLayers returns.
 */
using System;
using System.IO;


using TatukGIS.NDK;
using TatukGIS.RTL.XML;
using TatukGIS.RTL;

class CapabilitiesParser
{
  internal IXMLDocument Document;

  internal ServiceCapabilities Capabilities;

  /// <summary>
  /// Load sets this to empty before each fetch. It is filled on a non-200 status or on an
  /// exception-report root, and stays empty for any other root element.
  /// </summary>
  internal string ErrorMessage;

  internal string GetErrorMessage()
  {
    return ErrorMessage;
  }

  internal TList<LayerInfo> GetLayers()
  {
    return this.Capabilities.Layers;
  }

  internal CapabilitiesParser()
  {
    this.Document = new TGIS_XMLDocument();
    this.Document.ParseOptions = 0x0004;
    // Capabilities is created once per parser, so layers read by repeated Load calls all land in
    // the same Layers list.
    this.Capabilities = new ServiceCapabilities();
  }

  public void Load(string url)
  {
    this.ErrorMessage = string.Empty;
    TGIS_HttpResponse tGIS_HttpResponse = TGIS_WebUtils.HttpFetch(url, null, null, true, 5000, "", "", "", "", true);
    // Any status other than 200 ends the load with the response headers and the status code as the
    // message, and Document is left as it was.
    if (tGIS_HttpResponse.Status != 200)
    {
      this.ErrorMessage = TatukGIS.RTL.__Global.Format("%s (%d)", new object[] { tGIS_HttpResponse.Headers, tGIS_HttpResponse.Status });
      return;
    }
    this.Document.LoadFromStream(tGIS_HttpResponse.Stream, 0);
    // The response stream is closed only after LoadFromStream has read it.
    tGIS_HttpResponse.Stream.Close();
    this.ParseRoot();
  }

  internal void ParseRoot()
  {
    IXMLNode documentElement = this.Document.DocumentElement;
    if (documentElement != null)
    {
      // Root names are compared exactly, so a root element with a namespace prefix matches neither
      // branch and leaves no error message.
      if (documentElement.NodeName == "Capabilities")
      {
        this.ParseCapabilities(documentElement);
        return;
      }
      if (documentElement.NodeName == "ExceptionReport" || documentElement.NodeName == "ServiceExceptionReport")
      {
        // The message inserts the text of the Exception element's ExceptionText child into the
        // localized server-error format.
        this.ErrorMessage = TatukGIS.RTL.__Global.Format(TatukGIS.NDK.__Global._rsrc(TatukGIS.NDK.__Global.GIS_RS_ERR_SERVER_ERROR), new object[]
        {
                  documentElement.ChildNodes.get_Nodes("Exception").ChildNodes.get_Nodes("ExceptionText").Text
        });
        return;
      }
    }
  }

  public void ParseCapabilities(IXMLNode node)
  {
    if (node == null)
    {
      return;
    }
    // num starts as the child count minus one, so an element with no children returns before the
    // loop. After the increment, num is the count itself and serves as the stop value. Children
    // with other names are passed over.
    int num = node.ChildNodes.Count - 1;
    int num2 = 0;
    if (0 > num)
    {
      return;
    }
    num++;
    do
    {
      IXMLNode nodes = node.ChildNodes.get_Nodes(num2);
      if (nodes.NodeName == "ows:ServiceIdentification")
      {
        this.Capabilities.ReadServiceIdentification(nodes);
      }
      else
      {
        if (nodes.NodeName == "ows:ServiceProvider")
        {
          this.Capabilities.ReadServiceProvider(nodes);
        }
        else
        {
          if (nodes.NodeName == "ows:OperationsMetadata")
          {
            this.Capabilities.ReadOperationsMetadata(nodes);
          }
          else
          {
            if (nodes.NodeName == "Contents")
            {
              this.Capabilities.ReadContents(nodes);
            }
          }
        }
      }
      num2++;
    } while (num2 != num);
  }
}
