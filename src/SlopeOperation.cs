/*
 * Wraps the source layer in a FloatGrid, passes it to FlowRouter.ComputeDrainage, and writes the
 * returned grid to the output layer.
 */
using System.Runtime.Versioning;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class SlopeOperation : RasterOperation
{
	protected override void Execute()
	{
		new FlowRouter().ComputeDrainage(new FloatGrid(this.sourceLayer)).ReplaceNoDataAndWrite(this.outputLayer);
	}

	internal override string GetOperationName()
	{
		return "Slope";
	}
}
