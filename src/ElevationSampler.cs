/*
 * Samples point elevations from a pixel grid layer. It tries interpolation over triangles first
 * and falls back to the raw pixel value. The constructor runs Initialize, which builds the raster
 * geometry and an empty vertex cache that every later triangle lookup reuses.
 */
using System;
using System.Collections.Generic;

using PCSWMM;
using TatukGIS.NDK;

internal class ElevationSampler
{
	private TGIS_LayerPixel gridLayer;

	private RasterGeometry rasterGeometry;

	private Dictionary<string, GridVertex> vertexCache;

	private TriangleSampler triangleSampler = new TriangleSampler();


	internal ElevationSampler(TGIS_LayerPixel layer)
	{
		this.gridLayer = layer;
		this.Initialize();
	}

	/// <summary>
	/// A point with no value from either source adds nothing, so elevations can end up shorter than
	/// points.
	/// </summary>
	internal void GetElevations(List<TGIS_Point> points, List<double> elevations, bool useTriangles = true)
	{
		foreach (TGIS_Point point in points)
		{
			double num;
			if (useTriangles && this.triangleSampler.TryGetElevationAt(this.rasterGeometry, this.vertexCache, point, out num))
			{
				num = Math.Round(num, 3);
				elevations.Add(num);
			}
			else if (VectorLayerExtensions.TryGetPixelValue(this.gridLayer, point, out num))
			{
				num = Math.Round(num, 3);
				elevations.Add(num);
			}
		}
	}
	private void Initialize()
	{
		this.rasterGeometry = new RasterGeometry(this.gridLayer);
		this.vertexCache = new Dictionary<string, GridVertex>();
	}
}
