using System.Collections.Generic;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

/// <summary>
/// Further names under which the runoff layer is reached: as the user layer of imported shapes,
/// as the host of the extra subcatchment layer, and as the catalog of its result fields.
/// </summary>
public partial class RunoffSettings
{
	internal bool HasShape(string name) => this.IdExists(name);

	internal TGIS_Shape FindShape(string name) => this.GetShape(name);

	internal void WriteShape(TGIS_Shape shape, bool isNew, List<TField> fields) => this.AddShape(shape, isNew, fields);

	internal void GetExtraLayer(out TGIS_LayerVector layer) => this.TryGetLayer(out layer);

	internal bool TryGetParcelLayer(out TGIS_LayerVector layer) => this.TryGetLayer(out layer);

	internal List<FieldCatalog.FieldDefinition> GetSelectedDefinitions() => RunoffOptions.GetSelectedFields();
}
