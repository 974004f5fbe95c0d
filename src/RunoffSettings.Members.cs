using System.Collections.Generic;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

/// <summary>
/// Other names under which the program's files call members of the runoff settings.
/// </summary>
public partial class RunoffSettings
{
	// The last settings object whose layer caption needed resetting (see EnsureLayerFields).
	internal static RunoffSettings settings;

	internal bool imethod_10(out TGIS_LayerVector layer) => this.TryGetLayer(out layer);
}
