/*
 * Named layer that reports its index, takes bounds with a TatukGIS extent, and invalidates.
 */
using TatukGIS.NDK;

internal interface INamedLayer
{
	string Name { get; }

	int GetLayerIndex();

	void SetLayerBounds(int left, int top, int width, int height, TGIS_Extent extent);

	void Invalidate();
}
