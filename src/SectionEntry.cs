/*
 * Wraps one vector-layer parameter section as a legend entry whose visibility and caption the
 * legend editor reads and writes. The caption comes from the section's legend text, or from its
 * query when that is empty.
 */
using System.Diagnostics;
using System.Drawing;
using TatukGIS.NDK;

[DebuggerDisplay("Name = {Caption}")]
internal class SectionEntry
{
  private LayerLegendItem layerItem;
  /// <summary>
  /// Written directly by the legend editor when a section row is checked.
  /// </summary>
  internal bool visible;
  private TGIS_ParamsSectionVector paramsSection;
  private string caption;
  private string legend;

  internal TGIS_ParamsSectionVector GetParamsSection()
  {
    return this.paramsSection;
  }

  internal string GetCaption() => this.caption;

  internal void SetCaption(string value) => this.caption = value;

  internal string GetLegend() => this.legend;

  internal void SetLegend(string value) => this.legend = value;

  public SectionEntry(TGIS_ParamsAbstract parameters, LayerLegendItem owner)
  {
    this.layerItem = owner;
    // Parameters that are not a vector section leave paramsSection and caption null and visible
    // false.
    if (!(parameters is TGIS_ParamsSectionVector))
      return;
    this.paramsSection = (TGIS_ParamsSectionVector) parameters;
    // Copies the section's own flag unless an owner exists and is hidden; a null owner also uses
    // the section's flag.
    this.visible = owner != null && !owner.isVisible ? false : this.paramsSection.Visible;
    this.SetLegend(this.paramsSection.Legend);
    if (string.IsNullOrEmpty(this.GetLegend()))
      this.SetLegend(this.paramsSection.Query);
    this.SetCaption(this.GetLegend());
  }

  /// <summary>
  /// True only when the section has a render expression and the colour for the layer's shape kind
  /// counts as map background. Flags are tested in order: arc, polygon, multipoint, point. The
  /// first match decides.
  /// </summary>
  internal bool HasExpressionColor()
  {
    bool flag = false;
    if (VectorLayerExtensions.HasShapeTypeFlags(this.layerItem.shapeType, TGIS_ShapeType.Arc))
      flag = !string.IsNullOrEmpty(this.paramsSection.Render.Expression) && ConversionExtensions.IsMapBackgroundColor(this.paramsSection.Line.Color);
    else if (VectorLayerExtensions.HasShapeTypeFlags(this.layerItem.shapeType, TGIS_ShapeType.Polygon))
      flag = !string.IsNullOrEmpty(this.paramsSection.Render.Expression) && ConversionExtensions.IsMapBackgroundColor(this.paramsSection.Area.Color);
    else if (VectorLayerExtensions.HasShapeTypeFlags(this.layerItem.shapeType, TGIS_ShapeType.MultiPoint))
      flag = !string.IsNullOrEmpty(this.paramsSection.Render.Expression) && ConversionExtensions.IsMapBackgroundColor(this.paramsSection.Marker.Color);
    else if (VectorLayerExtensions.HasShapeTypeFlags(this.layerItem.shapeType, TGIS_ShapeType.Point))
      flag = !string.IsNullOrEmpty(this.paramsSection.Render.Expression) && ConversionExtensions.IsMapBackgroundColor(this.paramsSection.Marker.Color);
    return flag;
  }
}
