/*
 * Wraps the source layer in a FloatGrid, runs RasterStrip.Process(null, true) on it, and writes
 * the returned grid to the output layer.
 */
using System.Runtime.Versioning;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class FillPitsOperation : RasterOperation
{
	internal override string GetOperationName()
	{
		return "FillPits";
	}

	protected override void Execute()
	{
		new RasterStrip(new FloatGrid(this.sourceLayer)).Process(null, true).ReplaceNoDataAndWrite(this.outputLayer);
	}
}
