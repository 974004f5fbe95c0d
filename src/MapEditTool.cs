using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// The shape edit under way in the map viewer of the main window: active while the viewer's
/// editor holds a shape, and finished by ending that edit.
/// </summary>
internal class MapEditTool
{
	private readonly TGIS_ViewerWnd viewer;

	internal MapEditTool(TGIS_ViewerWnd viewer)
	{
		this.viewer = viewer;
	}

	internal bool IsActive()
	{
		return viewer.Mode == TGIS_ViewerMode.Edit && viewer.Editor.CurrentShape != null;
	}

	internal bool IsPending()
	{
		return viewer.Mode != TGIS_ViewerMode.Edit && viewer.Editor.CurrentShape != null;
	}

	internal bool IsWaiting()
	{
		return viewer.Mode == TGIS_ViewerMode.Edit && viewer.Editor.CurrentShape == null;
	}

	internal void Finish()
	{
		viewer.Editor.EndEdit();
		viewer.Mode = TGIS_ViewerMode.Select;
	}

	internal void Complete()
	{
		Finish();
	}
}
