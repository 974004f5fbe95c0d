using TatukGIS.NDK;

/// <summary>
/// An undo entry of a moved shape: the layer's name, the shape's uid and the point it was at
/// (its centroid before the move).
/// </summary>
internal class LayerInfo2
{
	public TGIS_Point tgis_Point_0;

	internal LayerInfo2(string layerName, long uid, TGIS_Point point)
	{
		this.Name = layerName;
		this.Id = uid;
		this.tgis_Point_0 = point;
	}

	public string Name { get; }

	public long Id { get; }
}
