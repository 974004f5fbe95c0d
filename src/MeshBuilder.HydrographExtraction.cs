/// <summary>
/// Names under which the main window's 2D tools reach the 2D results.
/// </summary>
internal partial class MeshBuilder
{
	/// <summary>Set before ExtractHydrographs so the cells and their time series are read again.</summary>
	internal bool hasTimeArray
	{
		get { return NeedsRefresh; }
		set { NeedsRefresh = value; }
	}

	/// <summary>The hydrographs of the 2D cells: the cells are rebuilt with their result series.</summary>
	internal void ExtractHydrographs(bool updateScreen) => RebuildCells(updateScreen);

	/// <summary>The hydrographs along chosen lines (the line time series dialog).</summary>
	internal void ExtractHydrographsFromSelection() => OpenLineTimeseriesForm();

	/// <summary>The hydrographs of the 2D node layer, interpolated from the cell results.</summary>
	internal void ExtractHydrographsFromLayer() => BuildPollutantReport();

	/// <summary>The render 2D tool: the choice of cell style (mesh, elevation, depth, WSE, velocity).</summary>
	internal void Render2D() => ShowSelectionDialog();

	/// <summary>The 2D result files of the opened project are registered for every scenario.</summary>
	internal void LoadResults() => RegisterLayerFiles();

	/// <summary>
	/// The 2D results file of the cell layer is dropped before the report is read again; the
	/// import that follows redraws, so the flag is not needed here.
	/// </summary>
	internal void ClearResults(bool refresh) => RemoveTempLayer();
}
