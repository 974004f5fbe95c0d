/*
 * Runs FlowRouter.FillSinks on a FloatGrid of the source layer, encodes flow directions into the
 * returned grid, then writes that grid to the output layer.
 */
using System.Runtime.Versioning;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class FlowDirectionOperation : RasterOperation
{
	protected override void Execute()
	{
		FloatGrid grid = new FlowRouter().FillSinks(new FloatGrid(this.sourceLayer));
		WatershedDelineator.EncodeFlowDirections(grid);
		grid.ReplaceNoDataAndWrite(this.outputLayer);
	}

	internal override string GetOperationName()
	{
		return "Flow_Dir";
	}
}
