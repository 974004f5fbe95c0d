/*
 * Keeps a shape together with the Uid and Extent it had when the snapshot was made, exposed
 * through three getters.
 */
using TatukGIS.NDK;

internal class ShapeSnapshot
{
	private readonly long uid;

	private readonly TGIS_Extent extent;

	private readonly TGIS_Shape shape;

	internal long GetUid()
	{
		return this.uid;
	}

	internal TGIS_Extent GetExtent()
	{
		return this.extent;
	}

	internal TGIS_Shape GetShape()
	{
		return this.shape;
	}

	/// <summary>
	/// Uid and Extent are read once here, and the getters return these stored values.
	/// </summary>
	internal ShapeSnapshot(TGIS_Shape sourceShape)
	{
		this.uid = sourceShape.Uid;
		this.extent = sourceShape.Extent;
		this.shape = sourceShape;
	}
}
