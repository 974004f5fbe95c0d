/*
 * Runs a TatukGIS DEM generator on the source layer over its whole extent and writes into the
 * output layer, using the operation kind given at construction; busy events are ignored.
 */
using System;
using System.Runtime.Versioning;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class DemGenerationOperation : RasterOperation
{
	public DemGenerationOperation(TGIS_DemOperation operation)
	{
		this.demOperation = operation;
	}

	protected override void Execute()
	{
		new TGIS_DemGenerator().Process(this.sourceLayer, ((TGIS_Layer)this.sourceLayer).Extent, this.outputLayer, this.demOperation, delegate(object sender, TGIS_BusyEventArgs e)
		{
		});
	}

	internal override string GetOperationName()
	{
		return this.demOperation.ToString().Replace("TatukGIS.NDK.TGIS_DemOperation", "");
	}

	internal TGIS_DemOperation demOperation;
}
