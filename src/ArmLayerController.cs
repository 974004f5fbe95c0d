/*
 * Manages the map layer named "ARM Subcatchments" for the main form. It keeps an enabled flag,
 * finds, styles and reorders that layer in the viewer, writes attribute values to its shapes, and
 * looks up unit-hydrograph method names. Nearly every operation goes through mainForm, so the form
 * given to the constructor must be set before any of them run. The rain-gage helpers work as a
 * pair: ReadRainGageMap captures each named shape's RainGage value, and ApplyRainGageMap writes
 * such a map back. Both do nothing unless the SWMM engine is active and the controller is enabled.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;


public class ArmLayerController
{
	/// <summary>
	/// The viewer name of the layer this controller works with; the same text also appears as
	/// literals in the methods below, which look the layer up by it.
	/// </summary>
	internal const string SubcatchmentLayerName = "ARM Subcatchments";

	/// <summary>
	/// Set to false in the constructor; IsSubcatchmentSelected and all three rain-gage methods
	/// check it before doing anything.
	/// </summary>
	private bool enabled;

	protected FormMain mainForm;

	internal static string savedLayerName = null;

	/// <summary>
	/// Only the exact name "ARM Subcatchments" is changed, becoming "ARM_Subcatchments"; any other
	/// name, including one that differs only in case, comes back untouched through the ref
	/// parameter.
	/// </summary>
	internal static void ReplaceSpacesInLayerName(ref string layerName)
	{
		if (layerName == "ARM Subcatchments")
		{
			layerName = layerName.Replace(' ', '_');
		}
	}

	public bool IsEnabled()
	{
		return enabled;
	}

	public void SetEnabled(bool value)
	{
		enabled = value;
	}

	public ArmLayerController(FormMain form)
	{
		SetEnabled(false);
		mainForm = form;
	}

	/// <summary>
	/// Resolves the field to its layer field name, gathers the shape layer's field entries for that
	/// name, and hands all of it to the main form's SetShapeAttribute with both flags false.
	/// </summary>
	public void ApplyShapeValue(TGIS_Shape shape, FieldCatalog.FieldDefinition field, object value)
	{
		string text = field.GetLayerFieldName();
		List<PCSWMM.LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, text);
		mainForm.SetShapeAttribute(shape, text, value, false, list, false);
	}

	/// <summary>
	/// Searches RunoffOptions.UnitHydrographMethods for methodName, ignoring case and surrounding
	/// spaces. On a match, methodName is replaced by the list's own spelling and index is its
	/// position.
	/// </summary>
	internal static bool TryFindRunoffMethod(ref string methodName, bool showMessage, out int index)
	{
		int i;
		// The loop body is empty: the condition itself advances i until it finds a match or
		// reaches the end of the list.
		for (i = 0; i < RunoffOptions.UnitHydrographMethods.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(RunoffOptions.UnitHydrographMethods[i], methodName); i++)
		{
		}
		if (i < RunoffOptions.UnitHydrographMethods.Length)
		{
			methodName = RunoffOptions.UnitHydrographMethods[i];
		}
		// On a miss, index equals the list length, one past the last valid position, so callers
		// must check the return value before using it.
		index = i;
		if (i >= RunoffOptions.UnitHydrographMethods.Length)
		{
			if (showMessage)
			{
				// The message shows the caller's original text, since methodName is only
				// overwritten on a match.
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("707"), methodName), System.Windows.Forms.MessageBoxIcon.Hand);
			}
			return false;
		}
		return true;
	}

	public void OpenSubcatchmentFile()
	{
		// Proceeds only when the context call succeeds and yields a file type; the graph is then
		// loaded, its function tree synced and the view refreshed, in that order.
		if (mainForm.GetContext().method_12(mainForm.gclass1_0.string_114, true, false, out var fileType))
		{
			mainForm.Graph.method_96(mainForm.Graph.class194_0, fileType, true);
			mainForm.Graph.SyncFunctionTreeWithFile(fileType);
			mainForm.Graph.RefreshView(true);
		}
	}

	public void SaveSubcatchmentFile()
	{
		mainForm.GetContext().RemoveByPath(mainForm.gclass1_0.string_114);
	}

	/// <summary>
	/// Moves the subcatchment layer up to the position of the first object-type layer when it sits
	/// after it, shifting each layer in between back by one. Example: with subcatchments at 5 and
	/// the object layer at 2, items 2..4 move to 3..5 and the subcatchment layer lands at 2.
	/// </summary>
	private void MoveLayerToSubcatchments()
	{
		int num = mainForm.FindLayerIndex("ARM Subcatchments");
		int num2 = mainForm.FindLayerIndex(AppConstants.ObjectTypeNames[0]);
		// Nothing moves if the object layer is missing or the subcatchment layer is already at or
		// before it; a missing subcatchment layer (-1) also fails the second test.
		if (num2 >= 0 && num > num2)
		{
			TGIS_LayerAbstract layer = mainForm.tgis_ViewerWnd_0.Items[num];
			for (int num3 = num; num3 > num2; num3--)
			{
				mainForm.tgis_ViewerWnd_0.Items[num3] = mainForm.tgis_ViewerWnd_0.Items[num3 - 1];
			}
			mainForm.tgis_ViewerWnd_0.Items[num2] = (TGIS_Layer)layer;
			// The gallery is refreshed only after an actual move.
			mainForm.layerCtrl.gclass283_0.RefreshGallery();
		}
	}

	/// <summary>
	/// Rebuilds the wrapper's category order with five entries, giving the indented labels three,
	/// two and one leading tabs, then rebuilds the index from that list; a null layer is ignored.
	/// </summary>
	internal void SetupSubcatchmentFields(TGIS_LayerVector layer)
	{
		if (!(layer == null))
		{
			LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
			config.categoryOrder.Clear();
			config.categoryOrder.Add(AppConstants.DeepIndentText);
			config.categoryOrder.Add("\t\t\t" + RunoffOptions.labelIndentDeep);
			config.categoryOrder.Add("\t\t" + RunoffOptions.labelIndent);
			config.categoryOrder.Add("\t" + RunoffOptions.labelIndentAlt);
			config.categoryOrder.Add(AppConstants.ItemIndentText);
			config.BuildCategoryIndex();
		}
	}

	protected void RefreshSubcatchments()
	{
		// Runs only while the runoff settings are enabled; the style is applied before the layer
		// is reordered.
		if (mainForm.GetRunoffSettings().IsEnabled())
		{
			mainForm.gclass1_0.ShowLayerSelection();
			RunoffOptions.ApplyLayerStyle((TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get("ARM Subcatchments"));
			MoveLayerToSubcatchments();
		}
	}

	internal bool IsSubcatchmentLayer(TGIS_Layer layer)
	{
		// Returns true only for a SubcatchmentLayer instance whose name matches exactly; a layer
		// of any other type returns false even if it has that name.
		if (layer is SubcatchmentLayer)
		{
			return layer.Name == "ARM Subcatchments";
		}
		return false;
	}

	internal bool IsSubcatchmentSelected(string layerName)
	{
		// Requires the SWMM engine, the enabled flag and an exact, case-sensitive name match.
		if (mainForm.IsSwmmEngine() && IsEnabled() && layerName == "ARM Subcatchments")
		{
			return true;
		}
		return false;
	}

	public TGIS_LayerVector GetSubcatchmentLayer()
	{
		// Returns null when mainForm is null.
		return (TGIS_LayerVector)mainForm?.tgis_ViewerWnd_0.Get("ARM Subcatchments");
	}

	internal System.Collections.Generic.Dictionary<string, string> ReadRainGageMap()
	{
		// Names compare case-insensitively, so shapes named "S1" and "s1" share one entry and only
		// the first one's gage is kept.
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		// Any exception ends the scan, and whatever was gathered up to that point is returned.
		try
		{
			if (mainForm.IsSwmmEngine() && IsEnabled())
			{
				TGIS_LayerVector layer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get("ARM Subcatchments");
				List<long> list = AppHelpers.GetAllShapeIds(layer);
				for (int i = 0; i < list.Count; i++)
				{
					TGIS_Shape shape = layer.GetShape(list[i]).MakeEditable();
					string key = (shape != null) ? ShapeExtensions.GetName(shape) : null;
					if (!dictionary.ContainsKey(key))
					{
						string value = AppHelpers.GetShapeFieldString(shape, "RainGage");
						dictionary.Add(key, value);
					}
				}
			}
		}
		catch
		{
		}
		return dictionary;
	}

	/// <summary>
	/// Writes back each shape's RainGage value from the map; shapes whose name is not a key keep
	/// their value. The map's own comparer decides how names match, so a map from ReadRainGageMap
	/// matches case-insensitively.
	/// </summary>
	internal void ApplyRainGageMap(System.Collections.Generic.Dictionary<string, string> rainGages)
	{
		try
		{
			if (!mainForm.IsSwmmEngine() || !IsEnabled())
			{
				return;
			}
			TGIS_LayerVector layer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get("ARM Subcatchments");
			List<long> list = AppHelpers.GetAllShapeIds(layer);
			string value = null;
			// The field list is looked up once and reused for every shape.
			List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, "RainGage");
			for (int i = 0; i < list.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(list[i]).MakeEditable();
				string key = (shape != null) ? ShapeExtensions.GetName(shape) : null;
				if (rainGages.ContainsKey(key))
				{
					rainGages.TryGetValue(key, out value);
					mainForm.SetShapeAttribute(shape, "RainGage", value, false, fields, false);
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Sets the same gage on every shape of the layer regardless of name; an exception stops the
	/// loop, and shapes changed before it stay changed.
	/// </summary>
	internal void SetAllRainGages(string rainGage)
	{
		try
		{
			if (!mainForm.IsSwmmEngine() || !IsEnabled())
			{
				return;
			}
			TGIS_LayerVector layer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get("ARM Subcatchments");
			List<long> list = AppHelpers.GetAllShapeIds(layer);
			List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, "RainGage");
			for (int i = 0; i < list.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(list[i]).MakeEditable();
				mainForm.SetShapeAttribute(shape, "RainGage", rainGage, false, fields, false);
			}
		}
		catch
		{
		}
	}
}
