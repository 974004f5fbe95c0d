using System;
using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

/// <summary>
/// Snapshots of the map selection: the selected shapes of every vector layer. A snapshot can be
/// taken (TakeSnapshot) and put back (Restore). The user can also save the current selection
/// (SaveCurrentSelection) and pick a saved one again from the drop-down of a button (FillSavedSelectionMenu); saved
/// selections belong to the open project and are dropped when another project opens (Clear).
/// </summary>
internal class SelectionStore
{
	private static readonly List<SelectionStore> savedSelections = new List<SelectionStore>();

	private readonly Dictionary<string, List<long>> selectedIds = new Dictionary<string, List<long>>(StringComparer.OrdinalIgnoreCase);

	private readonly string label;

	private SelectionStore(string label)
	{
		this.label = label;
	}

	/// <summary>Drops the saved selections.</summary>
	internal static void Clear()
	{
		savedSelections.Clear();
	}

	/// <summary>Saves the current selection; false when nothing is selected.</summary>
	internal static bool SaveCurrentSelection()
	{
		SelectionStore selection = Capture(DateTime.Now.ToString("G"));
		if (selection.selectedIds.Count == 0)
		{
			return false;
		}
		savedSelections.Add(selection);
		return true;
	}

	/// <summary>The current selection, to be put back later with Restore.</summary>
	internal static SelectionStore TakeSnapshot()
	{
		return Capture(null);
	}

	/// <summary>Lists the saved selections in the button's drop-down; choosing one selects it again.</summary>
	internal static void FillSavedSelectionMenu(CommandOptionButton button)
	{
		button.Commands.Clear();
		foreach (SelectionStore selection in savedSelections)
		{
			NCommand command = new NCommand();
			command.Properties.Text = selection.label;
			SelectionStore chosen = selection;
			command.Click += (sender, e) => chosen.Restore();
			button.Commands.Add(command);
		}
		button.Enabled = savedSelections.Count > 0;
	}

	/// <summary>Selects exactly the shapes of the snapshot again, on the layers still open.</summary>
	internal void Restore()
	{
		FormMain mainForm = AppContext.MainForm;
		if (mainForm?.tgis_ViewerWnd_0 == null)
		{
			return;
		}
		foreach (TGIS_LayerVector layer in LayerUtils.GetViewerVectorLayers(mainForm.tgis_ViewerWnd_0))
		{
			layer.DeselectAll();
			if (!selectedIds.TryGetValue(layer.Name, out List<long> ids))
			{
				continue;
			}
			foreach (long id in ids)
			{
				TGIS_Shape shape = layer.GetShape(id);
				if (shape != null)
				{
					shape.MakeEditable().IsSelected = true;
				}
			}
		}
		mainForm.tgis_ViewerWnd_0.InvalidateWholeMap();
	}

	private static SelectionStore Capture(string label)
	{
		SelectionStore selection = new SelectionStore(label);
		FormMain mainForm = AppContext.MainForm;
		if (mainForm?.tgis_ViewerWnd_0 == null)
		{
			return selection;
		}
		foreach (TGIS_LayerVector layer in LayerUtils.GetViewerVectorLayers(mainForm.tgis_ViewerWnd_0))
		{
			List<long> ids = AppHelpers.GetSelectedShapeIds(layer);
			if (ids.Count > 0)
			{
				selection.selectedIds[layer.Name] = ids;
			}
		}
		return selection;
	}
}
