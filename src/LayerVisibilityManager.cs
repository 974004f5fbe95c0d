/*
 * Keeps one boolean flag per layer name for the vector layers in the main form's viewer, and
 * changes those flags when layers are toggled, added or reloaded. IsVisible reads a stored flag,
 * or works out a default from the layer's name without storing it. SetState, RegisterLayer and
 * RegisterIfMissing write flags, and RefreshStates rebuilds the whole table from the viewer's
 * current items. ToggleLayer flips a registered flag. When the flag turns false on a non-cell
 * layer, it can ask the user to unlock the layer or swap it for a copy; ReplaceWithCopy does the
 * swap in the viewer and returns the new layer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TatukGIS.NDK;
using PCSWMM.Properties;
using PCSWMM.Utility;
using PCSWMM;
using Nevron.UI.WinForm.Docking;
using Nevron.UI.WinForm.Controls;


class LayerVisibilityManager
{
	/// <summary>
	/// Owner form whose viewer, layer control and attribute control are read and updated by every
	/// method here.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// Keys are layer names. A name that is absent is not the same as false: ToggleLayer ignores
	/// absent names, and IsVisible works out a default for them.
	/// </summary>
	private Dictionary<string, bool> layerStates;

	
	internal LayerVisibilityManager(FormMain formMain)
	{
		this.formMain = formMain;
		// Names are compared ignoring case, so "Pipes" and "pipes" share one entry.
		layerStates = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
	}

    /// <summary>
    /// Returns the stored flag of the named layer, or its default flag if none is stored
    /// </summary>
	internal bool IsVisible(string layerName)
	{
		if (string.IsNullOrEmpty(layerName))
		{
			return false;
		}
		if (layerStates.ContainsKey(layerName))
		{
			bool b;
			layerStates.TryGetValue(layerName, out b);
			return b;
		}
		// The default is worked out on each call and is not stored, so it can change as the
		// viewer's layers change.
		return GetDefaultState(layerName, false);
	}

    /// <summary>
    /// Clears the flag of the given layer and refreshes it in the layer control
    /// </summary>
	internal void RemoveLayer(TGIS_Layer layer)
	{
		if (layer == null)
		{
			return;
		}
		// Stores false instead of removing the entry, so ToggleLayer can still find this layer
		// afterwards.
		SetState(layer.Name, false);
		formMain.layerCtrl.gclass283_0.RefreshLayerItem(layer);
	}

    /// <summary>
    /// Stores the flag of the named layer
    /// </summary>
	internal void SetState(string layerName, bool state)
	{
		if (string.IsNullOrEmpty(layerName))
		{
			return;
		}
		if (layerStates.ContainsKey(layerName))
		{
			layerStates[layerName] = state;
			return;
		}
		layerStates.Add(layerName, state);
	}

    /// <summary>
    /// Toggles the flag of the given vector layer, optionally asking whether to unlock it or to use an editable copy
    /// </summary>
	internal void ToggleLayer(TGIS_Layer layer, bool prompt)
	{
		TGIS_LayerVector vectorLayer;
		int choice;
		// Returns early for null, pixel or non-vector layers, and for vector layers that have no
		// stored flag. A layer must be registered before it can be toggled.
		if (layer == null || layer is TGIS_LayerPixel || (vectorLayer = (layer as TGIS_LayerVector)) == null || !layerStates.ContainsKey(vectorLayer.Name))
		{
			return;
		}
		bool b;
		layerStates.TryGetValue(vectorLayer.Name, out b);
		// b now holds the new value. Turning a flag on clears the layer's selection, and if it is
		// the current layer, it also empties the attribute panel.
		if ((b = !b))
		{
			vectorLayer.DeselectAll();
			if (layer == formMain.GetCurrentLayer())
			{
				formMain.attrCtrl.ShowShapeFields(null);
			}
		}
		// The prompt appears only when the flag is turning off and the layer is not a cell layer.
		if (prompt && !b && IsEditable(vectorLayer))
		{
			choice = AskUnlockChoice(vectorLayer);
			// Button 0 unlocks the layer in place and button 1 replaces it with a copy. Any other
			// result, such as Cancel, leaves the flag unchanged.
			if (choice != 0 && choice != 1)
			{
				return;
			}
			if (choice == 1)
			{
				// From here on, vectorLayer is the copy, so the new flag is stored under the
				// copy's name and the original name's entry is left as it was.
				vectorLayer = ReplaceWithCopy(vectorLayer);
				if (vectorLayer == null)
				{
					return;
				}
			}
		}
		SetState(vectorLayer.Name, b);
		formMain.layerCtrl.gclass283_0.RefreshLayerItem(vectorLayer);
		formMain.GIStable.SetActiveLayer(vectorLayer);
		if (vectorLayer == formMain.GetCurrentLayer())
		{
			formMain.ApplyStableState();
		}
	}

	/// <summary>
	/// Offers to save unsaved edits, writes a copy to copyPath, and then swaps the original for the
	/// copy at the same position in the viewer. Returns the copy, or null on cancel or any failure.
	/// </summary>
	private TGIS_LayerVector ReplaceWithCopy(TGIS_LayerVector layer)
	{
		try
		{
			string copyPath;
			int index;
			TGIS_Layer newLayer;
			if (layer.MustSave())
			{
				DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("627"), layer.Name), Localizer2.GetLocalizedString("748"), MessageButtons.const_3, MessageBoxIcon.Question);
				// Cancel aborts with nothing changed. Yes saves first, and No goes on without
				// saving.
				if (dlgResult == DlgResult.Cancel)
				{
					return null;
				}
				if (dlgResult == DlgResult.Yes)
				{
					ProjectFile.SaveLayerSafely(layer);
				}
			}
			if (!formMain.MapPanel.method_254(layer, TGIS_Utils.GisWholeWorld(), string.Empty, false, false, out copyPath))
			{
				return null;
			}
			// The original's index is found before it is deleted. If the original is not found,
			// index ends equal to Count.
			index = 0;
			for (; index < formMain.tgis_ViewerWnd_0.Items.Count; index++) {
				if (formMain.tgis_ViewerWnd_0.Items.get_Items(index) == layer) {
					break;
				}
			}
			// Removal and insertion happen while the viewer is locked. The finally block unlocks
			// it again if an exception left it locked.
			formMain.tgis_ViewerWnd_0.Lock();
			formMain.DeleteLayerByName(layer.Name);
			// The layer name is the file name without its extension, so "Pipes_copy.shp" gives
			// "Pipes_copy".
			newLayer = TGIS_Utils.GisCreateLayer(System.IO.Path.GetFileNameWithoutExtension(copyPath), copyPath);
			newLayer.CS = layer.CS;
			formMain.AddLayerMarshalled(formMain.tgis_ViewerWnd_0, newLayer, false);
			formMain.AddRecentLayer(copyPath);
			// A flowPathLabel that pointed to the old name is moved to the copy's name.
			if (layer.Name != newLayer.Name && formMain.gclass1_0 != null && layer.Name == formMain.gclass1_0.flowPathLabel)
			{
				formMain.gclass1_0.flowPathLabel = newLayer.Name;
			}
			layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(newLayer.Name);
			// The loop moves items index..Count-2 up one slot, writing over the last slot, and
			// then puts the copy at index. With the copy last, [A,C,N] and index 1 become [A,N,C].
			// Nothing moves when the original was last or was not found.
			if (index < formMain.tgis_ViewerWnd_0.Items.Count - 1)
			{
				for (int i = formMain.tgis_ViewerWnd_0.Items.Count - 1; i > index; i--)
				{
					formMain.tgis_ViewerWnd_0.Items.set_Items(i, formMain.tgis_ViewerWnd_0.Items.get_Items(i - 1));
				}
				formMain.tgis_ViewerWnd_0.Items.set_Items(index, layer);
			}
			formMain.SetCurrentLayer(layer);
			formMain.layerCtrl.gclass283_0.RefreshGallery();
			formMain.tgis_ViewerWnd_0.Unlock();
			formMain.SaveAll();
			return layer;
		}
		catch (Exception exception)
		{
			// Any error is shown to the user and gives null. Work already done, such as deleting
			// the original, is not undone.
			AppHelpers.ShowErrorDialog(exception, null);
			return null;
		}
		finally
		{
			if (formMain.tgis_ViewerWnd_0.IsLocked)
			{
				formMain.tgis_ViewerWnd_0.Unlock();
			}
		}
	}

	/// <summary>
	/// Shows a task dialog with button id 0 to unlock, id 1 to copy, and Cancel, and returns the id
	/// of the button pressed. If the verification box is checked, formMain.bool_8 is set to false.
	/// </summary>
	private int AskUnlockChoice(TGIS_LayerVector layer)
	{
		string title = Localizer2.GetLocalizedString("748");
		int num = 0;
		TaskDialog dialog = new TaskDialog(formMain);
		dialog.AddButtonWithDetail(num, Resources.unlock48, Localizer2.GetLocalizedString("671"), Localizer2.GetLocalizedString("749"));
		dialog.AddButtonWithDetail(++num, Resources.copy48, Localizer2.GetLocalizedString("750"), Localizer2.GetLocalizedString("751"));
		dialog.SetVerificationText(Localizer2.GetLocalizedString("752"));
		// The layer's source path is shown if there is one; otherwise its name is shown.
		string text = VectorLayerExtensions.GetLayerSourcePath(layer, true);
		if (string.IsNullOrEmpty(text))
		{
			text = layer.Name;
		}

        dialog.ConfigureDialogWithDetails(title, Localizer2.GetLocalizedString("753"), text, TaskDialogButtons.Cancel, 0);
		int result = dialog.ShowDialog();
		if (dialog.VerificationChecked)
		{
			formMain.bool_8 = false;
		}
		return result;
	}

    /// <summary>
    /// Returns false for cell layers, true otherwise
    /// </summary>
	private bool IsEditable(TGIS_LayerVector layer)
	{
		if (VectorLayerExtensions.IsCellLayerType(layer))
		{
			return false;
		}
		return true;
	}

    /// <summary>
    /// Rebuilds the flags of all vector layers in the viewer; the default model layers (if requested) and the layers whose flag was false get false
    /// </summary>
	internal void RefreshStates(bool includeModelLayers)
	{
		int i;
		bool b;
		// Holds the names that will get false. Only the keys are read; the int values are never
		// used.
		Dictionary<string, int> clearedLayers = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		if (includeModelLayers)
		{
			// Model names go in first, so stored false flags with the same names are skipped when
			// merged below instead of being added twice.
			AddModelLayerNames(clearedLayers);
		}
		foreach (KeyValuePair<string, bool> entry in layerStates)
		{
			if (!string.IsNullOrEmpty(entry.Key) && !clearedLayers.ContainsKey(entry.Key) && !entry.Value)
			{
				clearedLayers.Add(entry.Key, 0);
			}
		}
		// Entries for layers that have left the viewer are dropped, and every other vector layer
		// gets true. For example, {Roads:false, Rivers:true} with a viewer holding Roads, Rivers
		// and Parcels becomes {Roads:false, Rivers:true, Parcels:true}.
		layerStates.Clear();
		for (i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
		{
			TGIS_LayerVector vectorLayer = formMain.tgis_ViewerWnd_0.Items.get_Items(i) as TGIS_LayerVector;
			if (vectorLayer != null)
			{
				b = true;
				if (clearedLayers.ContainsKey(vectorLayer.Name))
				{
					b = false;
				}
				layerStates.Add(vectorLayer.Name, b);
			}
		}
	}

	/// <summary>
	/// Adds the current engine's object type names, each with its array index as the value. Add
	/// throws on a duplicate, so the dictionary must not already hold these names; RefreshStates
	/// passes a fresh one.
	/// </summary>
	private void AddModelLayerNames(Dictionary<string, int> layerNames)
	{
		int i;
		if (formMain.IsEpanetEngine())
		{
			for (i = 0; i < ModelConstants.ObjectGroupNames.Length; i++)
			{
				layerNames.Add(ModelConstants.ObjectGroupNames[i], i);
			}
			return;
		}
		for (i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
		{
			layerNames.Add(AppConstants.ObjectTypeNames[i], i);
		}
		layerNames.Add("ARM Subcatchments", 8);
	}

    /// <summary>
    /// Stores the flag of the given vector layer: the inverse of the argument if the layer is known, else its default flag.
    /// </summary>
	internal void RegisterLayer(TGIS_LayerVector layer, bool cleared)
	{
		if (layer == null)
		{
			return;
		}
		if (layerStates.ContainsKey(layer.Name))
		{
			layerStates[layer.Name] = !cleared;
			return;
		}
		bool state = GetDefaultState(layer.Name, cleared);
		layerStates.Add(layer.Name, state);
		// Also registers the current layer. This cannot loop forever, because the nested
		// RegisterLayer call adds the entry before it calls here again, and the second check then
		// returns.
		RegisterIfMissing(formMain.GetCurrentLayer());
	}

    /// <summary>
    /// Returns the default flag of the named layer: true only for a vector layer in the viewer that is not one of the program's own layers
    /// </summary>
	private bool GetDefaultState(string layerName, bool cleared)
	{
		bool state = false;
		// Gives false for names the form already knows, when cleared is set, for the
		// point-of-interest layer name, and for a subcatchment layer chosen in the runoff
		// settings. Otherwise it gives true only if the viewer holds a vector layer with that
		// name.
		if (!(formMain.IsKnownLayerName(layerName) | cleared) && !(layerName == "__PCSWMM_POI_Layer__") && !formMain.GetRunoffSettings().IsSubcatchmentSelected(layerName))
		{
			TGIS_LayerVector vectorLayer = formMain.tgis_ViewerWnd_0.Get(layerName) as TGIS_LayerVector;
			if (vectorLayer != null)
			{
				state = true;
			}
		}
		else
		{
			state = false;
		}
		// When a network is loaded, any name that RainfallDataHelper reads as a date is forced to
		// false, whatever the checks above gave.
		if (FormMain.IsNetworkLoaded && RainfallDataHelper.TryGetDate(layerName, out var _))
		{
			state = false;
		}
		return state;
	}

	/// <summary>
	/// Does nothing for null or non-vector layers. An existing flag is never overwritten; a new
	/// layer gets its default flag with cleared set to false.
	/// </summary>
	internal void RegisterIfMissing(TGIS_Layer layer)
	{
		TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
		if (vectorLayer != null)
		{
			if (layerStates.ContainsKey(vectorLayer.Name))
			{
				return;
			}
			RegisterLayer(vectorLayer, false);
		}
	}
}
