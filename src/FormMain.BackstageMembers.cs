using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// The last members of the main window that callers reach under names no file declared: the
/// state the start-up handler keeps for the backstage, the keyboard clipboard actions, and the
/// names under which callers reach settings and helpers the window already holds.
/// </summary>
public partial class FormMain
{
	/// <summary>
	/// What FormMain_Shown decides about the backstage while it runs: whether the welcome page is
	/// shown, and the action that opens it later when it cannot be opened at once.
	/// </summary>
	internal class BackstageRefreshContext
	{
		internal FormMain MainForm;

		internal bool ShowWelcome;

		internal void OpenWelcomePage()
		{
			MainForm.ShowBackstageAt(Help.GetWelcomeUrl());
		}
	}

	// Ctrl+C: the table copies its selected cells when it has the focus, otherwise the selected
	// shapes of the current layer go to the map clipboard.
	private void DeleteSelection2()
	{
		if (GIStable.ContainsFocus)
		{
			GIStable.CopySelection();
			return;
		}
		MapPanel.CopySelectionToClipboard();
	}

	// Ctrl+X: moves the selected shapes to the map clipboard.
	private void HandleEditAction() => MapPanel.PasteClipboardShapes();

	// Ctrl+V and the paste of the clipboard pop-up: the table pastes the clipboard text into its
	// cells when it has the focus, otherwise the map clipboard's shapes go to the current layer.
	internal void RunFocusedClipboardAction()
	{
		if (GIStable.ContainsFocus)
		{
			GIStable.PasteFromClipboard();
			return;
		}
		new ShapePaster().Paste();
	}

	internal GClass301 Options => ModelBridge.Options;

	internal GClass301 GetOptions() => ModelBridge.Options;
}

// The model-layer questions that callers ask through GetLayerManager.
public partial class FormMain
{
	internal bool ContainsLayer(TGIS_Layer layer) => GetLayerTypeIndex(layer) >= 0;

	internal bool IsManagedLayer(TGIS_Layer layer) => GetLayerTypeIndex(layer) >= 0;

	internal bool IsNodeLayer(TGIS_Layer layer)
	{
		int index = GetLayerTypeIndex(layer);
		return index >= FirstNodeIndex && index <= LastNodeIndex;
	}

	// The list items carry the object name in their first column.
	internal TGIS_Shape GetShapeByItem(ListViewItem item) => FindShapeByName(item?.SubItems[0].Text);

	internal TGIS_Shape GetNodeShape(ListViewItem item) => FindNodeShape(item?.SubItems[0].Text);

	// A time series file that belongs to a layer on the map.
	internal bool IsLayerFile(FileType fileType) => fileType?.MapLayer != null;
}

// Names under which callers reach what the window already does or holds.
public partial class FormMain
{
	// Brings the control forward and gives it the focus.
	internal static void ActivateControl(Control control)
	{
		if (control == null)
		{
			return;
		}
		control.Select();
		control.Focus();
	}

	// The map extent shown in a screen rectangle: the extent widened to the rectangle's aspect.
	internal TGIS_Extent ScreenToMapExtent(TGIS_Extent extent, System.Drawing.Rectangle screenRect) => FitExtentToAspect(extent, screenRect);

	// The product name the dialogs print in their copyright line is the window's own.
	internal FormMain appInfo => this;

	internal FormMain ProjectData => this;

	internal void MarkChanged() => SetProjectChanged(true);

	// The erosion settings the project keeps.
	internal ErosionLabels GetErosionModel() => GetErosionLabels();

	internal ErosionLabels GetErosionModule() => GetErosionLabels();

	internal FormMain Map_Explorer => this;

	// True while the map editor has a shape of the layer open.
	internal bool IsLayerBeingEditing(TGIS_Layer layer)
	{
		TGIS_Shape shape = tgis_ViewerWnd_0.Editor.CurrentShape;
		return layer != null && shape != null && shape.Layer == layer;
	}

	// Gives the named layer on the map the look of another layer, as after exporting a copy.
	internal void CopyLayerStyle(string targetLayerName, string sourceLayerName)
	{
		if (tgis_ViewerWnd_0.Get(targetLayerName) is TGIS_LayerVector target && tgis_ViewerWnd_0.Get(sourceLayerName) is TGIS_LayerVector source)
		{
			target.ParamsList.Assign(source.ParamsList);
		}
	}

	// Writes the value to the field of each given shape of the layer, as an edit of that cell
	// would; value receives the form that was stored.
	internal void ApplyFieldValue(TGIS_LayerVector layer, List<long> uids, string fieldName, ref string value)
	{
		foreach (long uid in uids)
		{
			UpdateShapeField(layer.GetShape(uid), fieldName, ref value, false, false);
		}
	}

	// The KML export of the map: the projection check, then the export itself.
	internal bool CheckProjectReady(System.Text.StringBuilder messages, bool applyDirectly, Form owner) => ConfirmProjectionChange(messages, applyDirectly, owner);

	internal void ExportKml(ReportItem reportItem, System.Text.StringBuilder log) => ExecuteRun(reportItem, log);

	// The project file keeps the real-time settings in categories 4 and 6, where the real-time
	// manager reads them back.
	internal RealtimeRunManager GetTablePanel() => GetRealtimeRunManager();

	// The 2D settings are saved under category 1, from which the mesh builder reads them back.
	internal MeshBuilder GetStatisticsPanel() => GetMeshBuilder();

	// The subcatchment field definitions: the standard fields, then the land use and buildup ones.
	internal ProjectLayerSync Fields => projectLayerSync;

	// Half the side of the smallest view that zooming to a selection shows: 50 map units, or
	// about as many metres in degrees when the map uses a geographic coordinate system.
	private double GetMinimumScale(TGIS_Extent extent)
	{
		if (tgis_ViewerWnd_0.CS is TGIS_CSGeographicCoordinateSystem)
		{
			return 0.0005;
		}
		return 50.0;
	}

	// The layers whose shapes are deleted through the runoff settings rather than directly, as
	// DeleteShapes does.
	internal RunoffSettings GetCustomLayerManager() => GetRunoffSettings();

	// The flood analysis: its transect, flood and vulnerable-structure layers and results.
	internal TransectManager2 GetFloodAnalysisModule() => GetTransectManager();

	internal TransectManager2 GetFloodResults() => GetTransectManager();
}
