/*
 * Adapts a TatukGIS pixel filter to the RasterOperation flow. Execute points the filter at the
 * source and output layers and then runs it.
 */
using System;
using System.Runtime.Versioning;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class PixelFilterOperation : RasterOperation
{
	public PixelFilterOperation(TGIS_PixelFilterAbstract pixelFilter)
	{
		this.filter = pixelFilter;
	}

	internal override string GetOperationName()
	{
		// The name is the filter's text with that prefix removed; CreateTempRaster puts it into
		// the temporary layer name.
		return this.filter.ToString().Replace("TatukGIS.NDK.TGIS_PixelFilter", "");
	}

	protected override void Execute()
	{
		this.filter.SourceLayer = this.sourceLayer;
		this.filter.DestinationLayer = this.outputLayer;
		this.filter.Execute();
	}

	internal TGIS_PixelFilterAbstract filter;
}
