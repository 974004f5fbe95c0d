using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using TatukGIS.NDK;

/// <summary>
/// Index value for one shape; the name and layer name are copied at construction and not updated
/// with the shape.
/// </summary>
public class NamedShapeRef
{
	public long Uid;

	public string Name;

	public string LayerName;

	public NamedShapeRef(TGIS_Shape tgis_Shape_0, string string_2)
	{
		this.LayerName = ((TGIS_Layer)tgis_Shape_0.Layer).Name;
		this.Uid = tgis_Shape_0.Uid;
		this.Name = string_2;
	}
}
