/*
 * Turns a TatukGIS layer into a list entry whose text is the layer's name; the caption is kept
 * alongside it. Value is set to the item itself, which is how FindItemIndex finds the layer name
 * behind an entry.
 */
using TatukGIS.NDK;

internal class LayerItem : ListItem
{
	private readonly string layerName;

	private readonly string layerCaption;

	public string GetLayerName()
	{
		return this.layerName;
	}

	public string GetLayerCaption()
	{
		return this.layerCaption;
	}

	public LayerItem(TGIS_Layer layer)
		: base(layer.Name)
	{
		this.layerName = layer?.Name;
		this.layerCaption = layer?.Caption;
		this.Value = this;
		base.SetText(this.GetLayerName());
	}
}
