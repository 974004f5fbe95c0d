using TatukGIS.NDK;

/// <summary>
/// Other names under which the import form reaches the target and source layers.
/// </summary>
internal partial class LayerImportItem
{
	/// <summary>The target layer (TargetLayer).</summary>
	internal TGIS_LayerVector tgis_LayerVector_0
	{
		get { return TargetLayer; }
		set { TargetLayer = value; }
	}

	/// <summary>The open source layer (SourceLayer).</summary>
	internal TGIS_LayerVector tgis_LayerVector_1
	{
		get { return SourceLayer; }
		set { SourceLayer = value; }
	}
}
