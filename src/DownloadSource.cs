/*
 * A WMS request that adds REQUEST=GetCapabilities to the base defaults in either constructor.
 */
using System;

public class DownloadSource : WmsRequestBase
{
  public DownloadSource()
  {
    this.SetRequestType();
  }

  public DownloadSource(Uri uri)
    : base(uri)
  {
    this.SetRequestType();
  }

  private void SetRequestType()
  {
    this.defaultParameters["REQUEST"] = "GetCapabilities";
  }
}
