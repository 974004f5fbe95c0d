using System;
using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// The names of the map layers that hold structures.
/// </summary>
internal class StructureManager
{
	internal readonly HashSet<string> LayerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

	internal bool IsStructureLayer(TGIS_Layer layer)
	{
		return layer != null && LayerNames.Contains(layer.Name);
	}
}
