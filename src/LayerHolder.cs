using TatukGIS.NDK;

/// <summary>The layer whose extent FormMain recalculates when it is empty or unsaved.</summary>
internal struct LayerHolder
{
	public TGIS_LayerVector Layer;
}
