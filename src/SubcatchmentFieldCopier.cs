/*
 * Copies selected subcatchment data during a sync of layer 0: LIDs, vertices, the infiltration
 * model and its values, groundwater values and equations, seasonal patterns, pollutant loadings
 * and land uses. CheckTreeNode and CheckGeometryNode translate checked tree nodes into index
 * lists, name lists and flags. CopyObjectData runs the base copy first and then applies each of
 * these from the source to the target. The seasonal pattern lookup is built once in the
 * constructor.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using System.Collections.Generic;
using System.Windows.Forms;

internal class SubcatchmentFieldCopier : ProjectLayerSyncTask
{
	private SubcatchLayer subcatchLayer;

	private List<int> infilIndexes;

	private List<int> gwDataIndexes;

	private List<int> seasonPatternIndexes;

	/// <summary>
	/// Maps each field name to its position in SeasonalPatterns.Patterns(), ignoring case.
	/// </summary>
	private Dictionary<string, int> seasonPatternLookup;

	private List<string> loadingPollutants;

	private List<string> landUses;

	private bool copyLatFlowEqn;

	private bool copyDeepFlowEqn;

	private bool copyInfilModel;

	private bool copyLids;

	internal SubcatchmentFieldCopier()
		: base(0, AppConstants.ToolbarLabels()[0])
	{
		SetLayerIndex(0);
		subcatchLayer = (SubcatchLayer)GetLayer();
		infilIndexes = new List<int>();
		gwDataIndexes = new List<int>();
		loadingPollutants = new List<string>();
		landUses = new List<string>();
		copyLatFlowEqn = false;
		copyDeepFlowEqn = false;
		copyInfilModel = false;
		copyLids = false;
		InitializeSeasonPatterns();
	}

	private void InitializeSeasonPatterns()
	{
		seasonPatternIndexes = new List<int>();
		seasonPatternLookup = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
		FieldCatalog.FieldDefinition[] array = SeasonalPatterns.Patterns();
		for (int i = 0; i < array.Length; i++)
		{
			// Dictionary.Add throws if two patterns return the same field name.
			seasonPatternLookup.Add(array[i].GetFieldName(), i);
		}
	}

	internal override bool IsFieldImportable(TField field)
	{
		// The infiltration model field is importable whatever the base rules say.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, FieldCatalog.InfilModelField.GetFieldName()))
		{
			return true;
		}
		return base.IsFieldImportable(field);
	}

	protected override bool CheckGeometryNode(KindedTreeNode treeNode)
	{
		if (treeNode != null && treeNode.GetNodeKind() == AnchorKind.Option0)
		{
			copyLids = true;
			return true;
		}
		return base.CheckGeometryNode(treeNode);
	}

	internal override bool CheckTreeNode(NTreeNode node)
	{
		ProjectLayerSync layerSync = AppContext.MainForm.LayerSync;
		if (node != null)
		{
			TField field = ((NLightUIObject)node).Tag as TField;
			if (field != null)
			{
				// Any infiltration value also sets copyInfilModel, so the model is copied along
				// with its values.
				if (subcatchLayer.InfilIndex.ContainsKey(field.Name))
				{
					int item = subcatchLayer.InfilIndex[field.Name];
					infilIndexes.Add(item);
					copyInfilModel = true;
					return true;
				}
				if (subcatchLayer.GwDataIndex.ContainsKey(field.Name))
				{
					int item = subcatchLayer.GwDataIndex[field.Name];
					gwDataIndexes.Add(item);
					return true;
				}
				if (seasonPatternLookup.ContainsKey(field.Name))
				{
					int item = seasonPatternLookup[field.Name];
					seasonPatternIndexes.Add(item);
					return true;
				}
				// The fields at positions 48 and 49 of the catalog's subcatchment list switch on
				// copying of the lateral and deep flow equations.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, FieldCatalog.GetSubcatchFields()[48].GetFieldName()))
				{
					copyLatFlowEqn = true;
					return true;
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, FieldCatalog.GetSubcatchFields()[49].GetFieldName()))
				{
					copyDeepFlowEqn = true;
					return true;
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, FieldCatalog.InfilModelField.GetFieldName()))
				{
					copyInfilModel = true;
					return true;
				}
				if (field.Name.StartsWith("IB_"))
				{
					int i;
					// Loading and land-use fields come after the catalog's fixed fields in
					// layerSync.SubcatchFields, so the search starts past them. A match stores the
					// definition's ObjectName, which is the key later passed to the loading and
					// land-use calls. A prefixed name with no match falls through to the base.
					for (i = FieldCatalog.GetSubcatchFields().Length; i < layerSync.SubcatchFields.Length; i++)
					{
						FieldCatalog.FieldDefinition definition = layerSync.SubcatchFields[i];
						if (AppHelpers.EqualsIgnoreCaseTrimmed(definition.GetFieldName(), field.Name))
						{
							loadingPollutants.Add(definition.ObjectName);
							return true;
						}
					}
				}
				else if (field.Name.StartsWith("LU_"))
				{
					int i;
					for (i = FieldCatalog.GetSubcatchFields().Length; i < layerSync.SubcatchFields.Length; i++)
					{
						FieldCatalog.FieldDefinition definition = layerSync.SubcatchFields[i];
						if (AppHelpers.EqualsIgnoreCaseTrimmed(definition.GetFieldName(), field.Name))
						{
							landUses.Add(definition.ObjectName);
							return true;
						}
					}
				}
			}
		}
		return base.CheckTreeNode(node);
	}

	protected override void CopyObjectData(TObject source, TObject target)
	{
		// The base copy runs first, so anything written below replaces what it may have set on the
		// same properties.
		base.CopyObjectData(source, target);
		// These are direct casts, so an object that is not a TSubcatch throws InvalidCastException
		// here.
		TSubcatch sourceSubcatch = (TSubcatch)source;
		TSubcatch targetSubcatch = (TSubcatch)target;
		// Set by any groundwater slot or equation copy, so that HasGroundWater is then taken from
		// the source to match the copied data.
		bool groundwaterChanged = false;
		if (copyLids || GetCopyGeometry())
		{
			// A single Copy of the source supplies both the LIDs and the vertices.
			TSubcatch copy = sourceSubcatch.Copy() as TSubcatch;
			if (copyLids)
			{
				targetSubcatch.LIDs = copy.LIDs;
			}
			if (GetCopyGeometry())
			{
				targetSubcatch.Vertices = copy.Vertices;
			}
		}
		if (copyInfilModel)
		{
			targetSubcatch.InfilModel = sourceSubcatch.InfilModel;
		}
		int i;
		for (i = 0; i < infilIndexes.Count; i++)
		{
			targetSubcatch.InfilData[infilIndexes[i]] = sourceSubcatch.InfilData[infilIndexes[i]];
		}
		for (i = 0; i < gwDataIndexes.Count; i++)
		{
			targetSubcatch.GWData[gwDataIndexes[i]] = sourceSubcatch.GWData[gwDataIndexes[i]];
			groundwaterChanged = true;
		}
		for (i = 0; i < seasonPatternIndexes.Count; i++)
		{
			targetSubcatch.SeasonPatts[seasonPatternIndexes[i]] = sourceSubcatch.SeasonPatts[seasonPatternIndexes[i]];
		}
		for (i = 0; i < loadingPollutants.Count; i++)
		{
			TSubcatch.TLoadings loading;
			// A loading missing from the source is removed from the target. For example, if TSS is
			// selected and absent on the source, the target loses its TSS loading.
			if (sourceSubcatch.TryGetLoading(loadingPollutants[i], out loading))
			{
				targetSubcatch.SetLoading(loadingPollutants[i], loading.Loadings);
			}
			else
			{
				targetSubcatch.RemoveLoading(loadingPollutants[i]);
			}
		}
		for (i = 0; i < landUses.Count; i++)
		{
			TSubcatch.TCoverage coverage;
			// A land use absent from the source is removed from the target, in the same way as the
			// loadings above.
			if (sourceSubcatch.TryGetLandUse(landUses[i], out coverage))
			{
				targetSubcatch.SetLandUse(landUses[i], coverage.Percent);
			}
			else
			{
				targetSubcatch.RemoveLandUse(landUses[i]);
			}
		}
		if (copyLatFlowEqn)
		{
			targetSubcatch.GwLatFlowEqn = sourceSubcatch.GwLatFlowEqn;
			groundwaterChanged = true;
		}
		if (copyDeepFlowEqn)
		{
			targetSubcatch.GwDeepFlowEqn = sourceSubcatch.GwDeepFlowEqn;
			groundwaterChanged = true;
		}
		if (groundwaterChanged)
		{
			targetSubcatch.HasGroundWater = sourceSubcatch.HasGroundWater;
		}
	}
}
