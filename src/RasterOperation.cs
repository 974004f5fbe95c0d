/*
 * Base class for raster steps. CreateTempRaster records the source layer and creates an output
 * layer named "TEMP_" plus the operation name plus the source name with spaces turned into
 * underscores. Apply then builds that output to match the source's coordinate system, extent and
 * pixel size, opens it, and runs the subclass's Execute. CreateTempRaster must run before Apply,
 * or both layers are null.
 */
using System;
using System.Runtime.Versioning;
using System.Windows.Forms;
using TatukGIS.NDK;

internal abstract class RasterOperation
{
	protected void BuildOutput()
	{
		this.outputLayer.Build(true, ((TGIS_Layer)this.sourceLayer).CS, ((TGIS_Layer)this.sourceLayer).Extent, this.sourceLayer.BitWidth, this.sourceLayer.BitHeight);
		((TGIS_Layer)this.outputLayer).Open();
	}

	internal PixelRaster CreateTempRaster(TGIS_LayerPixel source)
	{
		this.sourceLayer = source;
		this.outputLayer = new TGIS_LayerPixel
		{
			Name = "TEMP_" + this.GetOperationName() + "_" + ((TGIS_Layer)source).Name.Replace(' ', '_')
		};
		this.resultRaster = new PixelRaster(this.outputLayer, true, 0);
		return this.resultRaster;
	}

	internal void Apply()
	{
		this.BuildOutput();
		this.Execute();
	}

	protected abstract void Execute();

	internal abstract string GetOperationName();

	internal TGIS_LayerPixel outputLayer;

	protected TGIS_LayerPixel sourceLayer;

	protected PixelRaster resultRaster;
}
