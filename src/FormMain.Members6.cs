using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// The numbered names under which callers reach members of the main window, each forwarding to
/// the member that FormMain declares under its readable name.
/// </summary>
public partial class FormMain
{
	// The two entries placed before the IDs in the node and subcatchment ID lists.
	internal static string string_27 => commandEllipsisLabel;

	internal static string string_28 => commandLabel;

	// Sent to a grid requester in the handshake after its request is accepted.
	internal string string_56 => fileVersion;

	// The suffixes of the script tags that belong to one kind of project.
	internal static string[] string_64 => projectTypeNames;

	// The coordinate system of the map cannot change while the georeference window is open.
	internal bool method_42() => HasGeoreferenceOwner();

	internal bool method_44() => IsPcswmmThread();

	internal bool method_98(string units) => ConfirmProjectSwitch(units);

	internal void method_101(string value, bool recordEdit) => ChangeProjectOption(value, recordEdit);

	internal bool method_102(string oldName, string newName) => ConfirmReplace(oldName, newName);

	internal void method_159() => ResetStatusDetails();

	internal void method_165(string nodeId) => ComputeLinkSlopes(nodeId);

	internal bool method_235(int index) => IsValidLayerType(index);

	internal bool method_262() => HasOpenProject();

	internal void method_281() => ExportImage();

	internal bool method_295(bool showPanel) => ToggleMeasureMode(showPanel);

	// The translate and rotate tools start the shape edit the same way their other commands do.
	internal void method_408() => StartSplitEdit();

	internal void method_427() => UndoLastEdit();

	internal void method_467(TGIS_LayerVector layer, string fieldName) => AddFieldExpression(layer, fieldName);

	internal bool method_468(TGIS_LayerVector layer, List<string> names) => TryAddExpressionFields(layer, names);

	internal bool method_469(string title, TGIS_LayerVector layer, string[] fieldNames, Form owner) => PromptExpressionFields(title, layer, fieldNames, owner);

	internal void method_476() => RunPeriodicUpdate();

	internal void method_478() => StartSplitMode();

	internal void method_484() => SaveAll();

	// Map selection menu, "Save selection...": keeps the current selection so that it can be
	// picked again later; nothing is kept when no shape is selected.
	internal void method_530() => SelectionStore.SaveCurrentSelection();

	internal void method_554(bool firstOption, bool secondOption, bool thirdOption) => ShowPreferences(firstOption, secondOption, thirdOption);

	internal string method_629() => GetUnitsText();

	internal int method_654() => GetSelectedLayerIndex();

	internal void method_660() => OpenDisplayDialog();

	internal void method_661() => OpenDisplayDialogAll();

	internal void method_773() => RefreshStableView();

	internal void method_790(bool on, bool focus, bool inGraph) => SetToolsBrowserVisible(on, focus, inGraph);
}
