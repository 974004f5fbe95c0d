using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Members of the main window that callers reach under names no file declared: flags the
/// window keeps for its tools, status panels and overlays its layout code sizes, and the
/// questions callers ask about the loaded layers.
/// </summary>
public partial class FormMain
{
	// Flags the window keeps; the tools read them to choose between fields and code paths.
	internal bool bool_9;

	internal bool bool_15;

	internal bool HighlightSelection;

	internal bool UsesNodeDepth;

	internal bool LinkScenarioLayers;

	internal bool exportSelectedOnly;

	// The tool the map had in use; cleared when the window starts.
	private object activeTool;

	// The overlay laid over the project header; UpdateToolbarPosition places it and
	// HideToolbarOverlay hides it.
	private readonly Control toolbarOverlay = new Panel { Visible = false };

	// Status panels whose widths LayoutStatusBarPanels keeps free beside the progress panel.
	private readonly NStatusBarPanel staCoordinates = new NStatusBarPanel();

	private readonly NStatusBarPanel staScale = new NStatusBarPanel();

	// Reads a localized text by its id (used to load the texts in the background at start).
	private static class ResourceText
	{
		internal static string Get(string id) => Localizer2.GetLocalizedString(id);
	}

	internal void UpdateToolbarStates() => UpdateCommandStates();

	// Writes the chart favorites after the chart has imported saved ones; the flag is not used.
	internal void SaveFavorites(bool flag) => ChartFavoritesController.SaveFavorites();

	// The map's "save layer as" exports the current layer; the export itself asks whether only
	// the selected shapes are written, so the flag is not used.
	internal void SaveLayerAs(TGIS_Layer layer, bool selectedOnly) => ExportActiveLayer();

	// The map's command captioned as the layer panel's restructure command, with the arguments
	// that command passes (false, null).
	internal void OpenAttributeTable(bool flag, object arg) => ShowRestructureDialog(flag, (PCSWMM.LyrProp.TField)arg);

	internal bool IsArmEnabled() => GetArmModule().IsEnabled();

	// While the map is rendered to an image the viewer's overlay paint does not run, so the
	// outlet arrows of the selected shapes are drawn with the layer's renderer instead.
	private void DrawRenderOverlay(TGIS_RendererAbstract renderer, TGIS_LayerVector layer) => DrawOutletLinks(renderer, layer);

	// No layer is marked as animated beyond the checks the map makes itself.
	internal bool IsAnimatedLayer(TGIS_Layer layer) => false;

	// Whether the project has the layer of object type 5 that holds links drawn in the profile.
	internal bool HasExternalLinks() => MapViewer.Get(AppConstants.ObjectTypeNames[5]) != null;
}
