/*
 * A TatukGIS vector layer subclass that adds no members of its own.
 */
using TatukGIS.NDK;

internal class PlainVectorLayer : TGIS_LayerVector
{
}
