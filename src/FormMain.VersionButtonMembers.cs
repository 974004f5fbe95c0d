using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// Further names under which the main window's own files reach its members.
/// </summary>
public partial class FormMain
{
	// The line over the docked panels that follows the documents list (DocumentList.linkedView).
	internal Control7 previewPopup
	{
		get => extraControl;
		set => extraControl = value;
	}

	// The shared graph and map favourites, read again for each opened project.
	private SharedFavoriteManager settingsStore => SharedFavoriteManager.Instance();

	/// <summary>
	/// Keeps the position of the dragged point shapes before the move is applied, so that
	/// UndoLastEdit can put each one back.
	/// </summary>
	private void SaveDraggedPointPositions(TGIS_Point point)
	{
		TGIS_LayerVector layer = GetCurrentVectorLayer();
		if (layer == null || !IsDraggingShape || !MapPanel.ncommand_16.Checked || !VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Point))
		{
			return;
		}
		List<long> ids = AppHelpers.GetSelectedShapeIds(layer);
		for (int i = 0; i < ids.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(ids[i]);
			if (shape != null)
			{
				_undoStack.Push(new LayerInfo2(layer.Name, ids[i], shape.Centroid()));
			}
		}
	}

	// The SWMM-only docked window and tool panel that an EPANET project hides; no file builds them,
	// so they stand empty until a layout fills them.
	private readonly PCSWMM.LayeredWindow engineDockWindow = new PCSWMM.LayeredWindow();

	private readonly System.Windows.Forms.Panel swmmToolPanel = new System.Windows.Forms.Panel();
}
