/*
 * Holds one node's location, the uid of its source shape (-1 when created from plain points) and
 * its name.
 */
using TatukGIS.NDK;

internal class NodeSite
{
	private readonly TGIS_Point location;
	private readonly long shapeUid;
	private readonly string name;
    internal NodeSite(TGIS_Point location, long shapeUid, string name)
    {
      this.location = location;
      this.shapeUid = shapeUid;
      this.name = name;
    }
	internal TGIS_Point Location
	{
		get { return location; }
	}
	internal long ShapeUid
	{
		get { return shapeUid; }
	}
	internal string Name
	{
		get { return name; }
	}
}
