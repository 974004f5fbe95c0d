/*
 * Pairs a System.Drawing Bitmap with a TatukGIS TGIS_Color value.
 */
using System.Drawing;
using TatukGIS.NDK;

internal struct ImageColor
{
	public Bitmap Image;

	public TGIS_Color Color;
}
