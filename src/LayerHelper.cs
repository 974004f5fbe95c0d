using System;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// Layer look-ups and small layer settings used by the scripting objects: finding a map layer by
/// name, reading a grid's value at a point, the label expression of a section and the number of
/// style sections of a layer.
/// </summary>
internal static class LayerHelper
{
	/// <summary>The map layer of that name (case ignored), or null.</summary>
	internal static TGIS_Layer FindLayerByName(TGIS_ViewerWnd viewer, string name)
	{
		if (viewer == null || string.IsNullOrEmpty(name))
		{
			return null;
		}
		return viewer.Get(name);
	}

	/// <summary>As FindLayerByName, also matching a name given with surrounding spaces.</summary>
	internal static TGIS_Layer FindLayerByName2(TGIS_ViewerWnd viewer, string name)
	{
		TGIS_Layer layer = FindLayerByName(viewer, name);
		if (layer != null || viewer == null || string.IsNullOrEmpty(name))
		{
			return layer;
		}
		string trimmed = name.Trim();
		for (int i = 0; i < viewer.Items.Count; i++)
		{
			TGIS_Layer item = viewer.Items.get_Items(i);
			if (item != null && string.Equals(item.Name?.Trim(), trimmed, StringComparison.OrdinalIgnoreCase))
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>Whether the layer is a grid (elevation values), not an image.</summary>
	internal static bool IsGridImageLayer(TGIS_Layer layer)
	{
		return TransectManager2.IsGridLayer(layer);
	}

	/// <summary>The grid value at the point; false outside the grid or on a no-data cell.</summary>
	internal static bool TryGetElevationAt(TGIS_LayerPixel layer, TGIS_Point point, out double value)
	{
		value = 0.0;
		if (layer == null)
		{
			return false;
		}
		TGIS_Color color = default(TGIS_Color);
		double[] values = null;
		bool transparent = false;
		if (!layer.Locate(point, ref color, ref values, ref transparent) || transparent || values == null || values.Length == 0)
		{
			return false;
		}
		value = values[0];
		return true;
	}

	/// <summary>Whether shapes of the type belong on the layer: its default type, or any supported type while it has none.</summary>
	internal static bool HasDefaultShapeType(TGIS_LayerVector layer, TGIS_ShapeType type)
	{
		if (layer.DefaultShapeType == TGIS_ShapeType.Unknown)
		{
			return (layer.SupportedShapes & type) == type;
		}
		return layer.DefaultShapeType == type;
	}

	/// <summary>Adds or removes style sections until the layer has count of them (at least one stays).</summary>
	internal static void ResizeParamsList(TGIS_LayerVector layer, int count)
	{
		int selected = layer.ParamsList.Selected;
		while (layer.ParamsList.Count < count)
		{
			layer.ParamsList.Add();
		}
		while (layer.ParamsList.Count > Math.Max(1, count))
		{
			layer.ParamsList.Selected = layer.ParamsList.Count - 1;
			layer.ParamsList.Delete();
		}
		layer.ParamsList.Selected = Math.Min(selected, layer.ParamsList.Count - 1);
	}

	/// <summary>
	/// The section's label expression as the user writes it: an expression label (starting with
	/// ':') keeps its line breaks as "\n", which are shown as real line breaks.
	/// </summary>
	internal static string GetLabelText(TGIS_ParamsSectionVector section)
	{
		string text = section.Labels.Value ?? string.Empty;
		if (text.StartsWith(":"))
		{
			text = text.Replace("\\n", "\r\n");
		}
		return text;
	}
}
