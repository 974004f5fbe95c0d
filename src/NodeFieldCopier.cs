/*
 * Copies selected node data during a layer sync: vertices, infiltration values, direct and
 * dry-weather inflows, RDII values and treatment entries. CheckTreeNode sorts each checked field
 * node into a list according to which layer index map holds its name. CheckGeometryNode records
 * the checked child names under the two inflow anchor kinds. CopyObjectData reads those lists to
 * copy each selected part from the source node to the target node, then calls the base copy.
 * CheckVersion turns geometry copying off with a warning when the version number is below 52002.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using System.Collections.Generic;

internal class NodeFieldCopier : ProjectLayerSyncTask
{
	private bool isInfiltrationLayer;

	private InfiltrationLayer infiltrationLayer;

	private List<int> infilIndexes;

	private NodeLayer nodeLayer;

	private List<int> directInflowIndexes;

	private List<int> dryWeatherIndexes;

	private List<int> rdiiIndexes;

	private List<string> treatmentPollutants;

	private Dictionary<string, int> directInflowChecked;

	private Dictionary<string, int> dryWeatherChecked;

	internal NodeFieldCopier(int layerIndex)
		: base(layerIndex, AppConstants.ToolbarLabels()[layerIndex])
	{
		SetLayerIndex(layerIndex);
		nodeLayer = (NodeLayer)GetLayer();
		if (nodeLayer is InfiltrationLayer)
		{
			isInfiltrationLayer = true;
			infiltrationLayer = (InfiltrationLayer)nodeLayer;
		}
		infilIndexes = new List<int>();
		directInflowIndexes = new List<int>();
		dryWeatherIndexes = new List<int>();
		rdiiIndexes = new List<int>();
		treatmentPollutants = new List<string>();
		// Keys are child node texts from the tree, matched without regard to case; only the keys
		// are read later, never the stored value.
		directInflowChecked = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
		dryWeatherChecked = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
	}

	protected override bool CheckGeometryNode(KindedTreeNode treeNode)
	{
		if (treeNode != null && treeNode.GetNodeKind() == AnchorKind.Option2)
		{
			// Under an Option2 anchor each checked child's text becomes a direct-inflow key, and
			// under Option3 a dry-weather key; returning true keeps the base from handling these
			// anchors.
			foreach (NTreeNode node in treeNode.Nodes)
			{
				if (node.CheckState == ItemCheckState.Checked)
				{
					directInflowChecked[node.Text] = 8;
				}
			}
			return true;
		}
		if (treeNode != null && treeNode.GetNodeKind() == AnchorKind.Option3)
		{
			foreach (NTreeNode node2 in treeNode.Nodes)
			{
				if (node2.CheckState == ItemCheckState.Checked)
				{
					dryWeatherChecked[node2.Text] = 8;
				}
			}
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
				// A name found in more than one map is claimed by the first matching branch, so
				// the order of these checks decides where it goes.
				if (isInfiltrationLayer && infiltrationLayer.InfiltrationIndex.ContainsKey(field.Name))
				{
					int item = infiltrationLayer.InfiltrationIndex[field.Name];
					infilIndexes.Add(item);
					return true;
				}
				if (nodeLayer.DirectInflowIndex.ContainsKey(field.Name))
				{
					// The layer map gives an inflow type, and TInflow.DXLookup turns that type
					// into a slot in the FLOW inflow's Data; a type missing from the lookup
					// rejects the node instead of passing it to the base.
					int type = nodeLayer.DirectInflowIndex[field.Name];
					if (TInflow.DXLookup.ContainsKey(type))
					{
						directInflowIndexes.Add(TInflow.DXLookup[type]);
						return true;
					}
					return false;
				}
				if (nodeLayer.DryWeatherInflowIndex.ContainsKey(field.Name))
				{
					int type2 = nodeLayer.DryWeatherInflowIndex[field.Name];
					if (TInflow.DWLookup.ContainsKey(type2))
					{
						dryWeatherIndexes.Add(TInflow.DWLookup[type2]);
						return true;
					}
					return false;
				}
				if (nodeLayer.RdiiInflowIndex.ContainsKey(field.Name))
				{
					int rdiiIndex = nodeLayer.RdiiInflowIndex[field.Name];
					rdiiIndexes.Add(rdiiIndex);
					return true;
				}
				// Treatment fields are matched by trimmed, case-insensitive name against
				// layerSync.NodeFields and stored by pollutant name; a TE_ name with no match
				// falls through to the base.
				if (field.Name.StartsWith("TE_") && layerSync.NodeFields != null)
				{
					int i;
					for (i = 0; i < layerSync.NodeFields.Length; i++)
					{
						FieldCatalog.FieldDefinition definition = layerSync.NodeFields[i];
						if (AppHelpers.EqualsIgnoreCaseTrimmed(definition.GetFieldName(), field.Name))
						{
							treatmentPollutants.Add(definition.PollutantName);
							return true;
						}
					}
				}
			}
		}
		return base.CheckTreeNode(node);
	}

	internal override bool CheckVersion(SwmmVersions.SwmmVersion version)
	{
		if (GetCopyGeometry() && SwmmVersions.GetVersionNumber(version) < 52002.0)
		{
			SetWarning(string.Format(Localizer2.GetLocalizedString("10845"), Localizer2.GetLocalizedString("10846"), SwmmVersions.GetVersionText(version)));
			SetCopyGeometry(false);
			return true;
		}
		return base.CheckVersion(version);
	}

	protected override void CopyObjectData(TObject source, TObject target)
	{
		TNode sourceNode = source as TNode;
		if (sourceNode != null)
		{
			TNode targetNode = target as TNode;
			if (targetNode != null)
			{
				if (GetCopyGeometry())
				{
					TNode copy = sourceNode.Copy() as TNode;
					targetNode.Vertices = copy.Vertices;
				}
				if (infilIndexes.Count > 0)
				{
					int i;
					for (i = 0; i < infilIndexes.Count; i++)
					{
						targetNode.InfilData[infilIndexes[i]] = sourceNode.InfilData[infilIndexes[i]];
					}
				}
				CopyInflows(directInflowIndexes, targetNode.DXInflow, sourceNode.DXInflow, directInflowChecked);
				CopyInflows(dryWeatherIndexes, targetNode.DWInflow, sourceNode.DWInflow, dryWeatherChecked);
				if (rdiiIndexes.Count > 0)
				{
					for (int i = 0; i < rdiiIndexes.Count; i++)
					{
						// Slot 0 selects IIGroup and any other slot selects IIArea.
						if (rdiiIndexes[i] == 0)
						{
							targetNode.IIGroup = sourceNode.IIGroup;
						}
						else
						{
							targetNode.IIArea = sourceNode.IIArea;
						}
					}
				}
				if (treatmentPollutants.Count > 0)
				{
					int i;
					for (i = 0; i < treatmentPollutants.Count; i++)
					{
						// A pollutant missing from the source's Treatment is set to null on the
						// target, so each selected pollutant ends up matching the source.
						if (sourceNode.Treatment.ContainsKey(treatmentPollutants[i]))
						{
							targetNode.SetTreatment(treatmentPollutants[i], sourceNode.Treatment[treatmentPollutants[i]]);
						}
						else
						{
							targetNode.SetTreatment(treatmentPollutants[i], null);
						}
					}
				}
				// The base copy runs only when both objects are TNode; otherwise this method does
				// nothing.
				base.CopyObjectData(source, target);
			}
		}
	}

	/// <summary>
	/// Works in two stages. First the FLOW entry is synced slot by slot from indexes. Then each
	/// other checked key is made to match the source: it is duplicated onto the target if the
	/// source has it, and removed from the target if not.
	/// </summary>
	private static void CopyInflows(List<int> indexes, Dictionary<string, TInflow> targetInflows, Dictionary<string, TInflow> sourceInflows, Dictionary<string, int> checkedKeys)
	{
		if (indexes.Count > 0)
		{
			targetInflows.TryGetValue("FLOW", out var targetFlow);
			sourceInflows.TryGetValue("FLOW", out var sourceFlow);
			// If both FLOW entries exist, only the selected slots change. If only the source has
			// one, it is duplicated whole, and if only the target has one, it is removed. If
			// neither has one, nothing happens.
			if (targetFlow != null && sourceFlow != null)
			{
				for (int i = 0; i < indexes.Count; i++)
				{
					targetFlow.Data[indexes[i]] = sourceFlow.Data[indexes[i]];
				}
			}
			else if (sourceFlow != null && targetFlow == null)
			{
				targetFlow = sourceFlow.Duplicate();
				targetInflows["FLOW"] = targetFlow;
			}
			else if (sourceFlow == null && targetFlow != null)
			{
				targetInflows.Remove("FLOW");
			}
		}
		if (checkedKeys.Count <= 0)
		{
			return;
		}
		checkedKeys = new Dictionary<string, int>(checkedKeys, System.StringComparer.OrdinalIgnoreCase);
		foreach (KeyValuePair<string, TInflow> pair in sourceInflows)
		{
			TInflow inflow = pair.Value;
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(pair.Key, "FLOW") && checkedKeys.ContainsKey(pair.Key))
			{
				targetInflows[pair.Key] = inflow.Duplicate();
				// Only this call's copy of the checked keys is emptied; the shared dictionary keeps
				// every key.
				checkedKeys.Remove(pair.Key);
			}
		}
		// What remains are checked names the source lacks. For example, with TSS and BOD checked
		// and only TSS in the source, TSS is duplicated onto the target and BOD is removed from
		// it.
		foreach (KeyValuePair<string, int> remaining in checkedKeys)
		{
			targetInflows.Remove(remaining.Key);
		}
	}
}
