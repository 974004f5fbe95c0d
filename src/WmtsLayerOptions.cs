/*
 * Holds the settings for one WMTS layer: tile matrix set, CRS, image format, two axis-order flags,
 * and the available layer and style names. BuildQueryString appends each set value to the
 * endpoint's URL as a query parameter. FillLayerList and FillStyleList reload a grid control with
 * the names while trying to keep its current selection.
 */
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
    // SetEndpoint must have been called first. Every parameter below is joined with "&", never
    // "?".
    string url = this.GetEndpoint().BuildUrl();
    if (!string.IsNullOrEmpty(this.TileMatrixSet))
    {
      // Values are appended as they are, without encoding; a set named abc adds
      // "&TileMatrixSet=abc".
      url = url + "&TileMatrixSet=" + this.TileMatrixSet;
    }
    if (!string.IsNullOrEmpty(this.Crs))
    {
      url = url + "&CRS=" + this.Crs;
    }
    if (!string.IsNullOrEmpty(this.ImageFormat))
    {
      url = url + "&ImageFormat=" + this.ImageFormat;
    }
    if (this.AxisOrderReversed)
    {
      // The flag is true here, and bool.ToString gives "True", so both flags add "=True".
      url = url + "&AxisOrderReversed=" + this.AxisOrderReversed.ToString();
    }
    if (this.AxisOrderIgnored)
    {
      url += "&AxisOrderIgnored=True";
    }
    return url;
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
    // A negative previous index becomes 0. The index is restored only when it is below
    // control.items.method_2(); for example, index 5 with three names sets no selection.
    int previousIndex = control.SelectedIndex();
    control.items.Clear();
    foreach (string name in names)
    {
      control.items.AddText(name);
    }
    if (previousIndex < 0)
    {
      previousIndex = 0;
    }
    if (previousIndex < control.items.method_2())
    {
      control.SelectedIndex(previousIndex);
    }
  }
}
