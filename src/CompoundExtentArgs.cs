using TatukGIS.NDK;

/// <summary>A rubber-band selection of the main form: the form and the extent selected.</summary>
internal struct CompoundExtentArgs
{
	public FormMain MainForm;

	public TGIS_Extent tgis_Extent_0;
}
