/*
 * Builds a WMS URL from a scheme, host, port and path plus default query parameters: VERSION
 * 1.1.1, SERVICE WMS and an XML exception format. Subclasses add more defaults. ToString writes
 * the query built from defaultParameters into the UriBuilder and returns the full URL; ToUri
 * parses that string again.
 */
using System;
using System.Collections;
using System.Text;

public abstract class WmsRequestBase
{
  private UriBuilder uriBuilder;
  private Hashtable parameters;
  protected Hashtable defaultParameters;

  public WmsRequestBase()
  {
    this.InitializeDefaults();
    this.parameters = new Hashtable();
  }

  public WmsRequestBase(Uri uri)
  {
    // Only the scheme, host, port and path are kept; any query or fragment of the given URI is
    // dropped.
    this.uriBuilder = new UriBuilder(uri.Scheme, uri.Host, uri.Port, uri.AbsolutePath);
    this.InitializeDefaults();
    this.parameters = new Hashtable();
  }

  private void InitializeDefaults()
  {
    this.defaultParameters = new Hashtable();
    this.defaultParameters["VERSION"] = "1.1.1";
    this.defaultParameters["SERVICE"] = "WMS";
    this.defaultParameters["EXCEPTIONS"] = "application/vnd.ogc.se_xml";
  }

  public Hashtable GetParameters()
  {
    return this.parameters;
  }

  public void SetBaseUri(Uri uri)
  {
    this.uriBuilder = new UriBuilder(uri.Scheme, uri.Host, uri.Port, uri.AbsolutePath);
  }

  public Uri ToUri()
  {
    return new Uri(this.ToString());
  }

  private string BuildQuery()
  {
    StringBuilder stringBuilder = new StringBuilder();
    // Hashtable order is not fixed, and every pair ends with '&', giving for example
    // "SERVICE=WMS&VERSION=1.1.1&...&".
    IDictionaryEnumerator enumerator = this.defaultParameters.GetEnumerator();
    while (enumerator.MoveNext())
    {
      stringBuilder.Append(enumerator.Key as string);
      stringBuilder.Append("=");
      stringBuilder.Append(enumerator.Value as string);
      stringBuilder.Append("&");
    }
    return stringBuilder.ToString();
  }

  public override string ToString()
  {
    this.uriBuilder.Query = this.BuildQuery();
    return this.uriBuilder.Uri.ToString();
  }
}
