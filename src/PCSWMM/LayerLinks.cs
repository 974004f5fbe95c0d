/*
 * Builds, for one vector layer, the list of LinkGroup objects that tie the layer's shapes to
 * functions of loaded files. The constructor runs LoadFunctions, which first adds model links
 * chosen by layer type, each keyed by a fixed "Name" field. It then adds one group per function
 * category of the layer's own file type, kept only when an attribute field resolves. Groups are
 * de-duplicated by layer, file type and category, and FindLink later looks a group and entry back
 * up from a four-part key.
 */
using System.Collections.Generic;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

namespace PCSWMM;

internal class LayerLinks
{
	internal TGIS_LayerVector Layer;

	internal List<long> ShapeIds;

	internal List<LinkGroup> Links;

	internal LayerLinks(TGIS_LayerVector layer, bool requireSelection)
	{
		Layer = layer;
		Links = new List<LinkGroup>();
		LoadFunctions(layer, requireSelection);
	}

	private void LoadFunctions(TGIS_LayerVector layer, bool requireSelection)
	{
		FormMain mainForm = global::AppContext.MainForm;
		// Layers with no path, or with no selected shapes when requireSelection is set, get no
		// groups at all.
		if (string.IsNullOrEmpty(((TGIS_Layer)layer).Path))
		{
			return;
		}
		if (requireSelection && !global::AppHelpers.HasSelectedShapes(layer))
		{
			return;
		}
		AddModelLinks(layer);
		if (!mainForm.TryGetFileType(layer, out var fileType) || fileType == null)
		{
			return;
		}
		if (fileType.Format == global::FileFormat.const_2)
		{
			mainForm.Graph.IsFileReady(fileType);
		}
		// Each function's index in fileType.Fns is passed on, so the entry records which function
		// it came from.
		for (int i = 0; i < fileType.Fns.Count; i++)
		{
			PCSWMM.FunctionType functionType = fileType.Fns[i];
			LinkGroup group = GetOrAddGroup(layer, fileType, functionType.Category, true);
			if (group != null)
			{
				group.AddEntry(functionType.Type, functionType.DataUnits, i);
			}
		}
	}

	private void AddModelLinks(TGIS_LayerVector layer)
	{
		FormMain mainForm = global::AppContext.MainForm;
		int layerIndex = mainForm.GetLayerNameIndex(((TGIS_Layer)layer).Name);
		if (mainForm.IsValidLayerType(layerIndex))
		{
			// Layer types with no link category are skipped before any file is looked up.
			if (!TryGetLinkCategory(layerIndex, out var category))
			{
				return;
			}
			// The same category is linked against both the context's selected file and the file at
			// gclass1_0.string_115; either may be absent.
			FileType fileType = mainForm.GetContext().GetSelectedFile();
			if (fileType != null)
			{
				GetOrAddGroup(layer, fileType, category, false).AddMatchingFunctions(fileType, category);
			}
			FileType fileType2 = mainForm.GetContext().FindByPath(mainForm.gclass1_0.string_115);
			if (fileType2 != null)
			{
				GetOrAddGroup(layer, fileType2, category, false).AddMatchingFunctions(fileType2, category);
			}
		}
		else if (mainForm.GetRunoffSettings().IsSubcatchmentLayer(layer))
		{
			FileType fileType3 = mainForm.GetContext().FindByPath(mainForm.gclass1_0.string_114);
			if (fileType3 != null)
			{
				string category2 = global::AppConstants.OpenMenuLabel;
				GetOrAddGroup(layer, fileType3, category2, false).AddMatchingFunctions(fileType3, category2);
			}
		}
	}

	/// <summary>
	/// Checks run in order and the first match wins: IsLayerTypeEnabled, then IsLayerTypeExtended,
	/// then the SWMM engine with layer index 0. In every other case it returns false with a null
	/// category.
	/// </summary>
	internal static bool TryGetLinkCategory(int layerIndex, out string category)
	{
		FormMain mainForm = global::AppContext.MainForm;
		category = null;
		if (mainForm.IsLayerTypeEnabled(layerIndex))
		{
			category = global::AppConstants.SaveMenuLabel;
		}
		else if (mainForm.IsLayerTypeExtended(layerIndex))
		{
			category = global::AppConstants.PrintMenuTitle;
		}
		else if (mainForm.IsSwmmEngine() && layerIndex == 0)
		{
			category = global::AppConstants.OpenMenuLabel;
		}
		return category != null;
	}

	private LinkGroup GetOrAddGroup(TGIS_LayerVector layer, PCSWMM.FileType fileType, string category, bool resolveField)
	{
		for (int i = 0; i < Links.Count; i++)
		{
			// Category is compared case-insensitively after trimming, but file type and layer must
			// be the same object references.
			if (global::AppHelpers.EqualsIgnoreCaseTrimmed(category, Links[i].Category) && fileType == Links[i].FileType && layer == Links[i].Layer)
			{
				return Links[i];
			}
		}
		LinkGroup group = new LinkGroup(layer, fileType, category);
		// A group built with field resolution is added to Links only when ResolveFieldName finds a
		// field. Groups without resolution use the literal field "Name" and are always added.
		if (resolveField)
		{
			if (group.ResolveFieldName())
			{
				Links.Add(group);
			}
		}
		else
		{
			group.FieldName = "Name";
			Links.Add(group);
		}
		return group;
	}

	public override string ToString()
	{
		return $"{((TGIS_Layer)Layer).Name} ({Links.Count} categories)";
	}

	/// <summary>
	/// linkKey holds, in elements 0 to 3, the file path, group category, entry category and entry
	/// value, all compared exactly and case-sensitively. Both outputs stay null when nothing
	/// matches, and the search stops at the first group that contains a matching entry.
	/// </summary>
	internal void FindLink(string[] linkKey, out PCSWMM.FileType fileType, out string fieldName)
	{
		fileType = null;
		fieldName = null;
		foreach (LinkGroup item in Links)
		{
			if (item.FileType != null && item.FileType.FilePath == linkKey[0] && item.Category == linkKey[1])
			{
				for (int i = 0; i < item.Entries.Count; i++)
				{
					if (item.Entries[i].Category == linkKey[2] && item.Entries[i].Value == linkKey[3])
					{
						fileType = item.FileType;
						fieldName = item.FieldName;
					}
				}
				if (fileType != null && fieldName != null)
				{
					break;
				}
			}
		}
	}
}
