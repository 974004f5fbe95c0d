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

	internal bool imethod_0() => this.IsEnabled();

	internal bool imethod_10(out TGIS_LayerVector layer) => this.TryGetLayer(out layer);

	internal bool method_3(TGIS_Layer layer) => this.IsSubcatchmentLayer(layer);

	internal TGIS_Shape method_17(string name) => this.GetShape(name);

	internal void method_29(TGIS_Shape shape, bool isNew, List<TField> fields) => this.AddShape(shape, isNew, fields);

	internal bool method_37(string name) => this.IdExists(name);

	internal string method_38() => this.GenerateId();
}
