/*
 * Accepts a TatukGIS renderer instance through a single setter method.
 */
using TatukGIS.NDK;

internal interface IRendererHost
{
	void SetRenderer(TGIS_RendererAbstract renderer);
}
