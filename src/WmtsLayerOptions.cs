using System.Collections.Generic;


using TatukGIS.NDK;
using TatukGIS.RTL.XML;
using TatukGIS.RTL;

class WmtsLayerOptions
{
  private ServiceEndpoint endpoint;

  internal string TileMatrixSet;
  internal string Crs;
  internal string ImageFormat;

  internal bool AxisOrderReversed;
  internal bool AxisOrderIgnored;

  internal System.Collections.Generic.List<string> LayerNames = new System.Collections.Generic.List<string>();
  internal System.Collections.Generic.List<string> StyleNames = new System.Collections.Generic.List<string>();

  public ServiceEndpoint GetEndpoint()
  {
    return this.endpoint;
  }

  public void SetEndpoint(ServiceEndpoint value)
  {
    this.endpoint = value;
  }

  protected string BuildQueryString()
  {
    // Options are appended as query parameters to the endpoint's base string; empty values and
    // false flags are left out.
    string text = this.GetEndpoint().BuildUrl();
    if (!string.IsNullOrEmpty(this.TileMatrixSet))
    {
      text = text + "&TileMatrixSet=" + this.TileMatrixSet;
    }
    if (!string.IsNullOrEmpty(this.Crs))
    {
      text = text + "&CRS=" + this.Crs;
    }
    if (!string.IsNullOrEmpty(this.ImageFormat))
    {
      text = text + "&ImageFormat=" + this.ImageFormat;
    }
    if (this.AxisOrderReversed)
    {
      // Writes "True", since this line runs only when the flag is set.
      text = text + "&AxisOrderReversed=" + this.AxisOrderReversed.ToString();
    }
    if (this.AxisOrderIgnored)
    {
      text += "&AxisOrderIgnored=True";
    }
    return text;
  }

  internal void FillLayerList(ItemGridControl control)
  {
    this.FillList(control, this.LayerNames);
  }

  internal void FillStyleList(ItemGridControl control)
  {
    this.FillList(control, this.StyleNames);
  }

  private void FillList(ItemGridControl control, List<string> names)
  {
    // The earlier selection is kept across refills when it is still in range, and is 0 when
    // nothing was selected.
    int num = control.SelectedIndex();
    control.items.method_11();
    foreach (string text in names)
    {
      control.items.method_5(text);
    }
    if (num < 0)
    {
      num = 0;
    }
    // With an empty list no selection is set.
    if (num < control.items.method_2())
    {
      control.SelectedIndex(num);
    }
  }
}
