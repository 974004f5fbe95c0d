/*
 * Holds a shape's Uid, its layer's name and a caller-given name, for lookup by name later.
 */
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using TatukGIS.NDK;

public class NamedShapeRef
{
	public long Uid;

	public string Name;

	public string LayerName;

	public NamedShapeRef(TGIS_Shape shape, string name)
	{
		this.LayerName = ((TGIS_Layer)shape.Layer).Name;
		this.Uid = shape.Uid;
		this.Name = name;
	}
}
