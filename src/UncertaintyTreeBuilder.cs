/*
 * Builds a WinForms tree of every model parameter that has uncertainty turned on for at least one
 * object in the current project, grouped under one root node per object category. PopulateTree
 * drives a progress bar and calls one builder per category in a fixed order; most builders return
 * early on an empty project list, scan each object's uncertainty array for a positive entry per
 * parameter slot, and add a root only when something qualifies. Root tags hold the project list
 * index and child tags hold field or slot indexes. The fieldConfig field is shared: the
 * subcatchment, node and link builders set it before their helpers read it. Each builder catches
 * its own exceptions, so one failing category does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;
using LyrProp = PCSWMM.LyrProp;

internal class UncertaintyTreeBuilder
{
	/// <summary>
	/// Same values as the tags -5 and -6 that AddLanduseNodes writes for its non-column landuse
	/// parameters.
	/// </summary>
	internal const int OffsetMinusFive = -5;

	internal const int OffsetMinusSix = -6;

	/// <summary>
	/// SortOrderOne to SortOrderThree have the same values as the tags 1, 2 and 3 that
	/// AddSnowpackNodes gives its three label groups.
	/// </summary>
	internal const int SortOrderOne = 1;

	internal const int SortOrderTwo = 2;

	internal const int SortOrderThree = 3;

	/// <summary>
	/// Target control; top-level category nodes are appended to its Nodes collection in the order
	/// PopulateTree calls the builders.
	/// </summary>
	private System.Windows.Forms.TreeView treeView;

	private FormMain formMain;

	/// <summary>
	/// Layer field settings for the category being built; reassigned by each subcatchment, node or
	/// link builder and may be null when the map has no layer of that name.
	/// </summary>
	private LayerFieldConfig fieldConfig;

	internal UncertaintyTreeBuilder(System.Windows.Forms.TreeView treeView)
	{
		this.treeView = treeView;
		// The project is not cached; every builder calls GetProject again, so the tree reflects
		// the project as it is while building.
		formMain = AppContext.MainForm;
	}

	internal void PopulateTree()
	{
		// Max is 25; steps 1 to 21 follow the fixed builders and 22 to 24 follow the three
		// optional ones.
		formMain.SetProgressBar(Localizer2.GetLocalizedString("6264"), 25);
		AddRaingageNodes();
		formMain.Step(1);
		AddSubcatchmentNodes();
		formMain.Step(2);
		AddAquiferNodes();
		formMain.Step(3);
		AddSnowpackNodes();
		formMain.Step(4);
		AddHydrographNodes();
		formMain.Step(5);
		// List indexes 4 to 7 are node categories and 8 to 12 link categories; the builders
		// subtract 3 to get the layer index, so junctions (4) use layer 1 and toolbar label 1.
		AddNodeLayerNodes(FieldCatalog.GetJunctionFields(), IndexSetHelper.JunctionValues, 4);
		formMain.Step(6);
		AddNodeLayerNodes(FieldCatalog.OutfallFields(), IndexSetHelper.OutfallValues, 5);
		formMain.Step(7);
		AddNodeLayerNodes(FieldCatalog.GetDividerFields(), IndexSetHelper.DividerValues, 6);
		formMain.Step(8);
		AddNodeLayerNodes(FieldCatalog.GetStorageUnitFields(), IndexSetHelper.StorageValues, 7);
		formMain.Step(9);
		AddLinkLayerNodes(FieldCatalog.ConduitFields(), IndexSetHelper.ConduitValues, 8);
		formMain.Step(10);
		AddLinkLayerNodes(FieldCatalog.PumpFields(), IndexSetHelper.PumpValues, 9);
		formMain.Step(11);
		AddLinkLayerNodes(FieldCatalog.OrificeFields(), IndexSetHelper.OrificeValues, 10);
		formMain.Step(12);
		AddLinkLayerNodes(FieldCatalog.WeirFields(), IndexSetHelper.WeirValues, 11);
		formMain.Step(13);
		AddLinkLayerNodes(FieldCatalog.OutletFields(), IndexSetHelper.OutletValues, 12);
		formMain.Step(14);
		AddTransectNodes();
		formMain.Step(15);
		AddPollutantNodes();
		formMain.Step(16);
		AddLanduseNodes();
		formMain.Step(17);
		AddPatternNodes();
		formMain.Step(18);
		AddEncroachmentNodes();
		formMain.Step(19);
		AddLidControlNodes();
		formMain.Step(20);
		AddLidUnitNodes();
		formMain.Step(21);
		int step = 22;
		// The street, inlet and inlet usage categories are only added when this version check
		// passes; step keeps counting from 22.
		if (formMain.IsSwmmVersionAtLeast())
		{
			AddEntityNodes(ProjectControl.ExportFileFilter, 35, FormStreetEditor.GetColumnDefinitions());
			formMain.Step(step++);
			AddEntityNodes(ProjectControl.ExportFolderLabel, 36, FormInlet.GetFieldDefinitions());
			formMain.Step(step++);
			AddInletUsageNodes();
			formMain.Step(step++);
		}
		formMain.CloseBar();
	}

	/// <summary>
	/// Creates a top-level node, attaches it to the tree at once, and returns it so the caller can
	/// add children.
	/// </summary>
	private System.Windows.Forms.TreeNode AddRootNode(string text, object tag)
	{
		System.Windows.Forms.TreeNode treeNode = new System.Windows.Forms.TreeNode();
		treeNode.Text = text;
		treeNode.Tag = tag;
		treeView.Nodes.Add(treeNode);
		return treeNode;
	}

	/// <summary>
	/// ParameterNode instances are added as they are, keeping the decimals and indexes set by the
	/// field helpers.
	/// </summary>
	private void AddParameterNodes(System.Windows.Forms.TreeNode parent, List<ParameterNode> nodes)
	{
		for (int i = 0; i < nodes.Count; i++)
		{
			parent.Nodes.Add(nodes[i]);
		}
	}

	/// <summary>
	/// Each child keeps its ParameterSpec as the tag, so the label, field index and slot travel
	/// with the node.
	/// </summary>
	private void AddSpecNodes(System.Windows.Forms.TreeNode parent, List<ParameterSpec> specs)
	{
		for (int i = 0; i < specs.Count; i++)
		{
			System.Windows.Forms.TreeNode treeNode = new System.Windows.Forms.TreeNode();
			treeNode.Text = specs[i].label;
			treeNode.Tag = specs[i];
			parent.Nodes.Add(treeNode);
		}
	}

	/// <summary>
	/// When tags is given it is read at the same index as texts, so it must have at least
	/// texts.Count entries; when null the children get no tag.
	/// </summary>
	private void AddTextNodes(System.Windows.Forms.TreeNode parent, List<string> texts, List<int> tags = null)
	{
		for (int i = 0; i < texts.Count; i++)
		{
			System.Windows.Forms.TreeNode treeNode = new System.Windows.Forms.TreeNode();
			treeNode.Text = texts[i].Trim();
			if (tags != null)
			{
				treeNode.Tag = tags[i];
			}
			parent.Nodes.Add(treeNode);
		}
	}

	private void AddRaingageNodes()
	{
		try
		{
			// List 2 holds rain gages; an empty list adds nothing.
			if (formMain.GetProject().Lists[2].Count == 0)
			{
				return;
			}
			bool uncertain = false;
			foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[2])
			{
				// Only slot 0 of each gage's uncertainty array is checked, and the first gage with
				// a positive value is enough.
				if (((TRaingage)item.Value).UncertainData[0] > 0)
				{
					uncertain = true;
					break;
				}
			}
			if (uncertain)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(ProjectControl.FileExtension, 2);
				System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode();
				// The single child shows the caption of gage field 7 and carries 7 as its tag.
				treeNode2.Text = FormRaingage.GetGageFields()[7].CaptionText.Trim();
				treeNode2.Tag = 7;
				treeNode.Nodes.Add(treeNode2);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddSubcatchmentNodes()
	{
		try
		{
			if (formMain.GetProject().Lists[3].Count == 0)
			{
				return;
			}
			List<ParameterNode> list = new List<ParameterNode>();
			// Layer 0 settings must be loaded before the field helpers below, because their
			// LoadDecimals calls read fieldConfig.
			fieldConfig = GetFieldConfig(0);
			AddSubcatchmentFields(list);
			AddInfiltrationFields(list);
			AddGroundwaterFields(list);
			AddLanduseFields(list);
			AddLoadingFields(list);
			// Runs last because it removes built-in entries that match layer field long names
			// already in the list, then appends user-defined names.
			AddExtraLayerFields(list, 3);
			if (list.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(AppConstants.ToolbarLabels()[0], 3);
				AddParameterNodes(treeNode, list);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddSubcatchmentFields(List<ParameterNode> nodes)
	{
		// Slot i of UncertainData pairs with entry i of SubcatchmentValues, not with the field
		// index itself.
		for (int i = 0; i < IndexSetHelper.SubcatchmentValues.Length; i++)
		{
			FieldCatalog.FieldDefinition field = FieldCatalog.GetSubcatchmentFields()[IndexSetHelper.SubcatchmentValues[i]];
			string label = field.CaptionText;
			bool uncertain = false;
			foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[3])
			{
				if (((TSubcatch)item.Value).UncertainData[i] > 0)
				{
					uncertain = true;
					break;
				}
			}
			if (uncertain)
			{
				// The node keeps both the field index and the slot, e.g. the third entry gives
				// slot 2 with field index SubcatchmentValues[2].
				ParameterNode node = new ParameterNode(label, IndexSetHelper.SubcatchmentValues[i], i, ItemState2.Option0);
				node.LoadDecimals(fieldConfig, field.GetLayerFieldName(), true);
				nodes.Add(node);
			}
		}
	}

	private void AddInfiltrationFields(List<ParameterNode> nodes)
	{
		AddInfiltrationFieldRange(nodes, IndexSetHelper.InfiltrationValues);
	}

	private void AddInfiltrationFieldRange(List<ParameterNode> nodes, int[] indexes)
	{
		// A null index set adds nothing.
		if (indexes == null)
		{
			return;
		}
		for (int i = 0; i < indexes.Length; i++)
		{
			FieldCatalog.FieldDefinition field = FieldCatalog.GetSubcatchmentFields()[indexes[i]];
			string label = field.CaptionText;
			bool uncertain = false;
			foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[3])
			{
				// Infiltration uncertainty is stored densely, so slot i follows position i in the
				// index set.
				if (((TSubcatch)item.Value).InfilUncertainData[i] > 0)
				{
					uncertain = true;
					break;
				}
			}
			if (uncertain)
			{
				// Field indexes are shifted down by 25 and the result is used for both node
				// indexes, e.g. field 28 becomes 3.
				int index = indexes[i] - 25;
				ParameterNode node = new ParameterNode(label, index, index, ItemState2.Option1);
				node.LoadDecimals(fieldConfig, field.GetLayerFieldName(), true);
				nodes.Add(node);
			}
		}
	}

	private void AddGroundwaterFields(List<ParameterNode> nodes)
	{
		// Groundwater fields 37 to 47 are eleven fields stored in GWUncertainData slots 0 to 10.
		for (int i = 37; i <= 47; i++)
		{
			FieldCatalog.FieldDefinition field = FieldCatalog.GetSubcatchmentFields()[i];
			string label = field.CaptionText;
			bool uncertain = false;
			foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[3])
			{
				if (((TSubcatch)item.Value).GWUncertainData[i - 37] > 0)
				{
					uncertain = true;
					break;
				}
			}
			if (uncertain)
			{
				// The first index is the field minus 35 and the slot is the field minus 37, e.g.
				// field 40 gives 5 and 3.
				ParameterNode node = new ParameterNode(label, i - 35, i - 37, ItemState2.Option2);
				node.LoadDecimals(fieldConfig, field.GetLayerFieldName(), true);
				nodes.Add(node);
			}
		}
	}

	private void AddLanduseFields(List<ParameterNode> nodes)
	{
		// List 27 holds landuse names; without any, no landuse parameters can be uncertain.
		if (formMain.GetProject().Lists[27].Count <= 0)
		{
			return;
		}
		foreach (string key in formMain.GetProject().Lists[27].Keys)
		{
			// Each landuse name adds at most one node: the search over subcatchments stops at the
			// first one whose matching entry is uncertain.
			foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[3])
			{
				TSubcatch subcatch = (TSubcatch)item.Value;
				bool added = false;
				for (int i = 0; i < subcatch.LandUses.Count; i++)
				{
					// Names match case-insensitively after trimming; the first match in a
					// subcatchment ends its search whether or not that entry is uncertain, so a
					// later duplicate entry is never checked.
					if (AppHelpers.EqualsIgnoreCaseTrimmed(key, subcatch.LandUses[i].landuseName))
					{
						if (subcatch.LandUses[i].Uncertain > 0)
						{
							added = true;
							// The node is labelled by the landuse name and carries zero for both
							// indexes; the name identifies it.
							ParameterNode node = new ParameterNode(key, 0, 0, ItemState2.Option3);
							node.ApplyLookupDecimals();
							nodes.Add(node);
						}
						break;
					}
				}
				if (added)
				{
					break;
				}
			}
		}
	}

	private void AddLoadingFields(List<ParameterNode> nodes)
	{
		if (formMain.GetProject().Lists[26].Count <= 0)
		{
			return;
		}
		// Same search as AddLanduseFields, over pollutant names in list 26 matched against each
		// subcatchment's loadings.
		foreach (string key in formMain.GetProject().Lists[26].Keys)
		{
			foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[3])
			{
				TSubcatch subcatch = (TSubcatch)item.Value;
				bool added = false;
				for (int i = 0; i < subcatch.Loadings.Count; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(key, subcatch.Loadings[i].PollutName))
					{
						if (subcatch.Loadings[i].Uncertain > 0)
						{
							added = true;
							// Loading nodes take their decimals from ApplyInputDecimals instead of
							// the layer settings.
							ParameterNode node = new ParameterNode(key, 0, 0, ItemState2.Option4);
							node.ApplyInputDecimals();
							nodes.Add(node);
						}
						break;
					}
				}
				if (added)
				{
					break;
				}
			}
		}
	}

	private void AddExtraLayerFields(List<ParameterNode> nodes, int listIndex)
	{
		// Project list indexes are three above layer indexes, e.g. subcatchment list 3 maps to
		// layer 0.
		int layerIndex = listIndex - 3;
		RemoveLayerFieldDuplicates(nodes, layerIndex);
		// User-defined uncertain names for this list; none means nothing to append after duplicate
		// removal.
		List<string> list = IndexSetHelper.GetUserUncertaintyNames(formMain.GetProject(), listIndex);
		if (list.Count <= 0)
		{
			return;
		}
		Dictionary<string, int> dictionary = GetLayerFieldIndex(layerIndex);
		for (int i = 0; i < list.Count; i++)
		{
			// Names that are already layer field names are skipped; an empty index map lets every
			// user name through.
			if (!dictionary.ContainsKey(list[i]))
			{
				ParameterNode node = new ParameterNode(list[i], 0, 0, ItemState2.Option7);
				// User names are passed as they are with false, unlike built-in fields which pass
				// their layer field name with true.
				node.LoadDecimals(fieldConfig, list[i], false);
				nodes.Add(node);
			}
		}
	}

	/// <summary>
	/// Removes built-in nodes whose caption equals the long name of a field the layer configuration
	/// reports as present, so they are not listed twice.
	/// </summary>
	private void RemoveLayerFieldDuplicates(List<ParameterNode> nodes, int layerIndex)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		try
		{
			if (nodes.Count == 0)
			{
				return;
			}
			// With no nodes or no matching layer nothing is removed.
			TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[layerIndex]);
			if (layer == null)
			{
				return;
			}
			LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
			List<LyrProp.TField> list = LayerFieldConfig.GetCachedFields(layer);
			for (int i = 0; i < list.Count; i++)
			{
				// Only fields with a long name and present in the layer configuration count; the
				// map index is not used after this.
				if (!string.IsNullOrEmpty(list[i].LongName) && config.HasField(list[i].Name))
				{
					// A repeated long name makes Add throw, which the catch absorbs before any
					// node is removed.
					dictionary.Add(list[i].LongName, i);
				}
			}
			// Walks backwards so RemoveAt does not shift nodes that are still to be checked.
			for (int num = nodes.Count - 1; num >= 0; num--)
			{
				if (dictionary.ContainsKey(nodes[num].Text))
				{
					nodes.RemoveAt(num);
				}
			}
		}
		catch (Exception ex)
		{
			// Stops in the debugger when one is attached, then logs, so the failure is visible
			// during development without stopping tree building.
			if (System.Diagnostics.Debugger.IsAttached)
			{
				System.Diagnostics.Debugger.Break();
			}
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Maps each cached layer field name to its position; on any failure the map built so far is
	/// returned, possibly empty.
	/// </summary>
	private Dictionary<string, int> GetLayerFieldIndex(int layerIndex)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		try
		{
			List<LyrProp.TField> list = LayerFieldConfig.GetCachedFields((TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[layerIndex]));
			for (int i = 0; i < list.Count; i++)
			{
				dictionary.Add(list[i].Name, i);
			}
		}
		catch (Exception ex)
		{
			if (System.Diagnostics.Debugger.IsAttached)
			{
				System.Diagnostics.Debugger.Break();
			}
			Console.Write(ex.ToString());
		}
		return dictionary;
	}

	private void AddAquiferNodes()
	{
		try
		{
			List<ParameterSpec> list = new List<ParameterSpec>();
			if (formMain.GetProject().Lists[28].Count == 0)
			{
				return;
			}
			// num is a dense slot counting only analysed columns, while i is the column position;
			// with columns 0 and 2 analysed and 1 not, slots 0 and 1 map to columns 0 and 2.
			int num = 0;
			for (int i = 0; i < FormAquifer.EditorColumns().Length; i++)
			{
				if (!FormAquifer.EditorColumns()[i].IsAnalysed)
				{
					continue;
				}
				string text = FormAquifer.EditorColumns()[i].CaptionText.Trim();
				foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[28])
				{
					// The first aquifer with a positive value in the slot adds the parameter once.
					if (((TAquifer)item.Value).UncertainData[num] > 0)
					{
						list.Add(new ParameterSpec(text, i, num));
						break;
					}
				}
				num++;
			}
			if (list.Count > 0)
			{
				// The root tag is 28, the aquifer list index.
				System.Windows.Forms.TreeNode treeNode = AddRootNode(ProjectControl.FileNameColumn, 28);
				AddSpecNodes(treeNode, list);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Generic version of the aquifer scan for a list and its field definitions, used for the
	/// version-gated street and inlet categories.
	/// </summary>
	private void AddEntityNodes(string title, int listIndex, FieldCatalog.FieldDefinition[] fields)
	{
		try
		{
			List<ParameterSpec> list = new List<ParameterSpec>();
			if (formMain.GetProject().Lists[listIndex].Count == 0)
			{
				return;
			}
			int num2 = 0;
			// num2 advances only for analysed fields, so uncertainty slots stay dense while num
			// keeps the field position.
			for (int num = 0; num < fields.Length; num++)
			{
				if (fields[num].IsAnalysed)
				{
					string text = fields[num].CaptionText.Trim();
					foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[listIndex])
					{
						// Values that are not TEntity are skipped instead of failing the cast.
						TEntity tEntity = item.Value as TEntity;
						if (tEntity != null && tEntity.UncertainData[num2] > 0)
						{
							list.Add(new ParameterSpec(text, num, num2));
							break;
						}
					}
					num2++;
				}
			}
			if (list.Count > 0)
			{
				// The root is tagged with the list index passed in, 35 or 36.
				System.Windows.Forms.TreeNode treeNode = AddRootNode(title, listIndex);
				AddSpecNodes(treeNode, list);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddInletUsageNodes()
	{
		try
		{
			List<ParameterSpec> list = new List<ParameterSpec>();
			// The check is on list 36, while the scan below reads inlets attached to links in list
			// 8.
			if (formMain.GetProject().Lists[36].Count == 0)
			{
				return;
			}
			int num2 = 0;
			for (int num = 0; num < FormInletUsage.GetInletProperties().Length; num++)
			{
				if (FormInletUsage.GetInletProperties()[num].IsAnalysed)
				{
					string text = FormInletUsage.GetInletProperties()[num].CaptionText.Trim();
					foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[8])
					{
						TLink tLink = item.Value as TLink;
						// Links without an inlet are skipped; slot num2 is dense over analysed
						// inlet properties.
						if (tLink != null && tLink.Inlet != null && tLink.Inlet.UncertainData[num2] > 0)
						{
							ParameterSpec spec = new ParameterSpec(text, num, num2);
							// Property 2 is shown with no decimals.
							if (num == 2)
							{
								spec.decimals = 0;
							}
							list.Add(spec);
							break;
						}
					}
					num2++;
				}
			}
			if (list.Count > 0)
			{
				// The root tag is 37, not the list index 36 checked above.
				System.Windows.Forms.TreeNode treeNode = AddRootNode(ProjectControl.RadarGridLabel, 37);
				AddSpecNodes(treeNode, list);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddSnowpackNodes()
	{
		try
		{
			if (formMain.GetProject().Lists[31].Count == 0)
			{
				return;
			}
			List<string> labels = new List<string>();
			List<int> tags = new List<int>();
			// Labels are built in the same order as the snowpack uncertainty slots: slot 0 is this
			// file label with tag 1.
			labels.Add(GISTable.GetFileLabel());
			tags.Add(1);
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 7; j++)
				{
					// The first surface stops at six parameters and the other two use all seven,
					// giving 20 slots with tag 2 after slot 0.
					if (i == 0 && j == 6)
					{
						break;
					}
					string item = FormSnowPack.GetSurfaceNames()[i + 1] + " " + FormSnowPack.GetSurfaceParameterNames()[j];
					labels.Add(item);
					tags.Add(2);
				}
			}
			// The break at 6 limits this group to six labels with tag 3, for 27 labels in all.
			for (int k = 0; k < 7; k++)
			{
				if (k == 6)
				{
					break;
				}
				labels.Add(GISTable.GetToolTipTexts()[k]);
				tags.Add(3);
			}
			List<string> usedLabels = new List<string>();
			List<int> usedTags = new List<int>();
			for (int l = 0; l < labels.Count; l++)
			{
				foreach (KeyValuePair<string, TObject> item2 in formMain.GetProject().Lists[31])
				{
					// Label l pairs with uncertainty slot l; the first snowpack with a positive
					// value adds it.
					if (((TSnowpack)item2.Value).UncertainData[l] > 0)
					{
						usedLabels.Add(labels[l]);
						usedTags.Add(tags[l]);
						break;
					}
				}
			}
			if (usedLabels.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(ProjectControl.DateColumn, 31);
				AddTextNodes(treeNode, usedLabels, usedTags);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddHydrographNodes()
	{
		try
		{
			if (formMain.GetProject().Lists[25].Count == 0)
			{
				return;
			}
			List<string> labels = new List<string>();
			// Each entry pairs a column label with its uncertainty slot.
			foreach (KeyValuePair<string, int> item in FormHydrograph.GetUncertainColumns())
			{
				string key = item.Key;
				int value = item.Value;
				foreach (KeyValuePair<string, TObject> item2 in formMain.GetProject().Lists[25])
				{
					if (((THydrograph)item2.Value).UncertainData[value] > 0)
					{
						labels.Add(key);
						break;
					}
				}
			}
			if (labels.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(ProjectControl.KeyJunctions, 25);
				// Hydrograph children get no tag; only their text identifies them.
				AddTextNodes(treeNode, labels);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddNodeLayerNodes(FieldCatalog.FieldDefinition[] fields, int[] indexes, int listIndex)
	{
		try
		{
			if (formMain.GetProject().Lists[listIndex].Count == 0)
			{
				return;
			}
			int num = listIndex - 3;
			List<ParameterNode> list = new List<ParameterNode>();
			// Layer settings for this category must be set before LoadDecimals runs in the loops
			// below.
			fieldConfig = GetFieldConfig(num);
			int i;
			for (i = 0; i < indexes.Length; i++)
			{
				FieldCatalog.FieldDefinition field = fields[indexes[i]];
				string label = field.CaptionText;
				foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[listIndex])
				{
					// Base fields occupy slots 0 to indexes.Length - 1 in the node's uncertainty
					// array.
					if (((TNode)item.Value).UncertainData[i] > 0)
					{
						ParameterNode node = new ParameterNode(label, indexes[i], i, ItemState2.Option0);
						node.LoadDecimals(fieldConfig, field.GetLayerFieldName(), true);
						list.Add(node);
						break;
					}
				}
			}
			// After the loop i equals indexes.Length, so inflow slots continue right after the
			// base fields; with 10 base fields and 3 inflows they are slots 10 to 12.
			int num2 = i;
			FieldCatalog.FieldDefinition field2;
			for (int j = 0; j < IndexSetHelper.InflowValues.Length; j++)
			{
				field2 = FieldCatalog.GetNodeInflowFields()[IndexSetHelper.InflowValues[j]];
				string label2 = field2.CaptionText;
				foreach (KeyValuePair<string, TObject> item3 in formMain.GetProject().Lists[listIndex])
				{
					if (((TNode)item3.Value).UncertainData[num2] > 0)
					{
						ParameterNode node2 = new ParameterNode(label2, IndexSetHelper.InflowValues[j], num2, ItemState2.Option5);
						node2.LoadDecimals(fieldConfig, field2.GetLayerFieldName(), true);
						list.Add(node2);
						break;
					}
				}
				num2++;
			}
			// Layer 4 is list 7, the storage units, whose seepage loss fields take the slots after
			// the inflows.
			if (num == 4)
			{
				for (i = 0; i < FieldCatalog.GetSeepageLossFields().Length; i++)
				{
					field2 = FieldCatalog.GetSeepageLossFields()[i];
					string label3 = field2.CaptionText;
					// Reads list 7 directly, which is the same list as listIndex whenever this
					// branch runs.
					foreach (KeyValuePair<string, TObject> item5 in formMain.GetProject().Lists[7])
					{
						if (((TNode)item5.Value).UncertainData[num2] > 0)
						{
							ParameterNode node3 = new ParameterNode(label3, i, num2, ItemState2.Option6);
							node3.LoadDecimals(fieldConfig, field2.GetLayerFieldName(), true);
							list.Add(node3);
							break;
						}
					}
					num2++;
				}
			}
			// User and layer fields are merged after all built-in fields so duplicate removal sees
			// the full list.
			AddExtraLayerFields(list, listIndex);
			if (list.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(AppConstants.ToolbarLabels()[num], listIndex);
				AddParameterNodes(treeNode, list);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Same as AddNodeLayerNodes for link lists, with only the base fields in slots 0 upward.
	/// </summary>
	private void AddLinkLayerNodes(FieldCatalog.FieldDefinition[] fields, int[] indexes, int listIndex)
	{
		try
		{
			if (formMain.GetProject().Lists[listIndex].Count == 0)
			{
				return;
			}
			int num = listIndex - 3;
			List<ParameterNode> list = new List<ParameterNode>();
			fieldConfig = GetFieldConfig(num);
			for (int i = 0; i < indexes.Length; i++)
			{
				FieldCatalog.FieldDefinition field = fields[indexes[i]];
				string label = field.CaptionText;
				foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[listIndex])
				{
					if (((TLink)item.Value).UncertainData[i] > 0)
					{
						ParameterNode node = new ParameterNode(label, indexes[i], i, ItemState2.Option0);
						node.LoadDecimals(fieldConfig, field.GetLayerFieldName(), true);
						list.Add(node);
						break;
					}
				}
			}
			AddExtraLayerFields(list, listIndex);
			if (list.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(AppConstants.ToolbarLabels()[num], listIndex);
				AddParameterNodes(treeNode, list);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns null when the viewer has no layer under this layer index's name, which leaves
	/// fieldConfig null for that category.
	/// </summary>
	private LayerFieldConfig GetFieldConfig(int layerIndex)
	{
		TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[layerIndex]);
		if (tGIS_LayerVector == null)
		{
			return null;
		}
		return VectorLayerExtensions.GetOrCreateLayerWrapper(tGIS_LayerVector);
	}

	private void AddTransectNodes()
	{
		try
		{
			if (formMain.GetProject().Lists[24].Count == 0)
			{
				return;
			}
			List<string> labels = new List<string>();
			List<int> tags = new List<int>();
			// slot is dense over analysed transect fields, while i is the field position.
			int slot = 0;
			for (int i = 0; i < FormTransect.GetTransectFields().Length; i++)
			{
				if (!FormTransect.GetTransectFields()[i].IsAnalysed)
				{
					continue;
				}
				string label = FormTransect.GetTransectFields()[i].CaptionText;
				foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[24])
				{
					if (((TTransect)item.Value).UncertainData[slot] > 0)
					{
						labels.Add(label);
						// The tag is the field position minus 2, e.g. field 5 is tagged 3.
						tags.Add(i - 2);
						break;
					}
				}
				slot++;
			}
			if (labels.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(ProjectControl.KeyStorage, 24);
				AddTextNodes(treeNode, labels, tags);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddPollutantNodes()
	{
		try
		{
			if (formMain.GetProject().Lists[26].Count == 0)
			{
				return;
			}
			int num = 0;
			// Same dense slot scan as the aquifers, over pollutant fields in list 26.
			List<ParameterSpec> list = new List<ParameterSpec>();
			int i;
			for (i = 0; i < FieldCatalog.PollutantFields().Length; i++)
			{
				if (!FieldCatalog.PollutantFields()[i].IsAnalysed)
				{
					continue;
				}
				string label = FieldCatalog.PollutantFields()[i].CaptionText;
				foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[26])
				{
					if (((TPollutant)item.Value).UncertainData[num] > 0)
					{
						list.Add(new ParameterSpec(label, i, num));
						break;
					}
				}
				num++;
			}
			if (list.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(ProjectControl.KeyPatterns, 26);
				for (i = 0; i < list.Count; i++)
				{
					// Built inline instead of through AddSpecNodes so the label is trimmed before
					// display; the tag is still the ParameterSpec.
					System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode();
					treeNode2.Text = list[i].label.Trim();
					treeNode2.Tag = list[i];
					treeNode.Nodes.Add(treeNode2);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddLanduseNodes()
	{
		try
		{
			if (formMain.GetProject().Lists[27].Count == 0)
			{
				return;
			}
			List<string> labels = new List<string>();
			List<int> tags = new List<int>();
			// Column 0 is skipped, so column i reads uncertainty slot i-1 and is tagged i-1.
			for (int i = 1; i < GISTable.GetColumnNames().Length; i++)
			{
				foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[27])
				{
					if (((TLanduse)item.Value).UncertainData[i - 1] > 0)
					{
						labels.Add(GISTable.GetColumnNames()[i]);
						tags.Add(i - 1);
						break;
					}
				}
			}
			int num = 0;
			for (int j = 0; j < GISTable.GetMenuItemTexts().Length; j++)
			{
				// Menu items 0, 4 and 5 have no uncertainty slot, so num counts only the rest:
				// items 1, 2, 3 map to slots 0, 1, 2 and item 6 to slot 3.
				switch (j)
				{
				case 0:
				case 4:
				case 5:
					continue;
				}
				foreach (KeyValuePair<string, TObject> item2 in formMain.GetProject().Lists[27])
				{
					if (((TLanduse)item2.Value).UncertainNonData[num] > 0)
					{
						labels.Add(GISTable.GetMenuItemTexts()[j]);
						// Item 5 is skipped above, so items 6 and later are tagged -6 and items 1
						// to 3 are tagged -5.
						if (j >= 5)
						{
							tags.Add(-6);
						}
						else
						{
							tags.Add(-5);
						}
						break;
					}
				}
				num++;
			}
			if (labels.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(ProjectControl.EndDateLabel, 27);
				AddTextNodes(treeNode, labels, tags);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddPatternNodes()
	{
		try
		{
			if (formMain.GetProject().Lists[23].Count == 0)
			{
				return;
			}
			List<string> labels = new List<string>();
			// The root is held back and added only at the end if at least one pattern group
			// qualified.
			System.Windows.Forms.TreeNode treeNode = new System.Windows.Forms.TreeNode();
			treeNode.Text = ProjectControl.KeyMapBackdrop;
			treeNode.Tag = 23;
			List<int> tags = new List<int>();
			int num;
			for (num = 0; num < FormPattern.GetMonthNames().Length; num++)
			{
				foreach (KeyValuePair<string, TObject> item in formMain.GetProject().Lists[23])
				{
					TPattern tPattern = (TPattern)item.Value;
					// Only patterns of type 0 are checked against the month labels; each type has
					// its own group and label set.
					if (tPattern.PatternType == 0 && tPattern.UncertainData[num] > 0)
					{
						labels.Add(FormPattern.GetMonthNames()[num]);
						tags.Add(num);
						break;
					}
				}
			}
			if (labels.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode();
				treeNode2.Text = GISTable.GetColumnTitles()[0];
				// Group tags 0 to 3 match the pattern type, and child tags hold the slot index.
				treeNode2.Tag = 0;
				AddTextNodes(treeNode2, labels, tags);
				treeNode.Nodes.Add(treeNode2);
			}
			labels.Clear();
			tags.Clear();
			for (num = 0; num < FormPattern.GetDayNames().Length; num++)
			{
				foreach (KeyValuePair<string, TObject> item3 in formMain.GetProject().Lists[23])
				{
					TPattern tPattern2 = (TPattern)item3.Value;
					if (tPattern2.PatternType == 1 && tPattern2.UncertainData[num] > 0)
					{
						labels.Add(FormPattern.GetDayNames()[num]);
						tags.Add(num);
						break;
					}
				}
			}
			if (labels.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode();
				treeNode3.Text = GISTable.GetColumnTitles()[1];
				treeNode3.Tag = 1;
				AddTextNodes(treeNode3, labels, tags);
				treeNode.Nodes.Add(treeNode3);
			}
			// Hour labels are all AM entries followed by all PM entries, so a slot equal to the AM
			// count is the first PM label.
			List<string> hourLabels = new List<string>();
			for (num = 0; num < FormPattern.hourLabels.Length; num++)
			{
				hourLabels.Add(FormPattern.hourLabels[num] + "AM");
			}
			for (num = 0; num < FormPattern.hourLabels.Length; num++)
			{
				hourLabels.Add(FormPattern.hourLabels[num] + "PM");
			}
			labels.Clear();
			tags.Clear();
			for (num = 0; num < hourLabels.Count; num++)
			{
				foreach (KeyValuePair<string, TObject> item4 in formMain.GetProject().Lists[23])
				{
					TPattern tPattern3 = (TPattern)item4.Value;
					if (tPattern3.PatternType == 2 && tPattern3.UncertainData[num] > 0)
					{
						labels.Add(hourLabels[num]);
						tags.Add(num);
						break;
					}
				}
			}
			if (labels.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode();
				treeNode4.Text = GISTable.GetColumnTitles()[2];
				treeNode4.Tag = 2;
				AddTextNodes(treeNode4, labels, tags);
				treeNode.Nodes.Add(treeNode4);
			}
			labels.Clear();
			tags.Clear();
			for (num = 0; num < hourLabels.Count; num++)
			{
				foreach (KeyValuePair<string, TObject> item5 in formMain.GetProject().Lists[23])
				{
					TPattern tPattern4 = (TPattern)item5.Value;
					if (tPattern4.PatternType == 3 && tPattern4.UncertainData[num] > 0)
					{
						labels.Add(hourLabels[num]);
						tags.Add(num);
						break;
					}
				}
			}
			if (labels.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode();
				treeNode5.Text = GISTable.GetColumnTitles()[3];
				treeNode5.Tag = 3;
				AddTextNodes(treeNode5, labels, tags);
				treeNode.Nodes.Add(treeNode5);
			}
			// Added here instead of through AddRootNode, because the group may turn out empty.
			if (treeNode.Nodes.Count > 0)
			{
				treeView.Nodes.Add(treeNode);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddEncroachmentNodes()
	{
		try
		{
			// Encroachment entries are only listed when a network is loaded.
			if (!FormMain.IsNetworkLoaded)
			{
				return;
			}
			if (formMain.GetProject().Lists[24].Count == 0)
			{
				return;
			}
			List<TTransect> list = new List<TTransect>();
			foreach (TObject value in formMain.GetProject().Lists[24].Values)
			{
				TTransect tTransect = (TTransect)value;
				// A transect qualifies when either side has a positive encroachment and it has an
				// Original to write to.
				if ((tTransect.LeftEncroach > 0.0 || tTransect.RightEncroach > 0.0) && tTransect.Original != null)
				{
					list.Add(tTransect);
				}
			}
			if (list.Count <= 0)
			{
				return;
			}
			System.Windows.Forms.TreeNode treeNode = AddRootNode(Localizer2.GetLocalizedString("6313"), 33);
			for (int i = 0; i < list.Count; i++)
			{
				TTransect tTransect2 = list[i];
				// Copies the current encroachment values onto the Original while building, so
				// building the tree changes that data.
				tTransect2.Original.LeftEncroach = tTransect2.LeftEncroach;
				tTransect2.Original.RightEncroach = tTransect2.RightEncroach;
				if (tTransect2.LeftEncroach > 0.0)
				{
					System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode();
					treeNode2.Text = string.Format(Localizer2.GetLocalizedString("6290"), (object)tTransect2.ID).Trim();
					// Left entries are tagged 0 and right entries 1; transects differ only in the
					// text, which holds the transect ID.
					treeNode2.Tag = 0;
					treeNode.Nodes.Add(treeNode2);
				}
				if (tTransect2.RightEncroach > 0.0)
				{
					System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode();
					treeNode3.Text = string.Format(Localizer2.GetLocalizedString("6291"), (object)tTransect2.ID).Trim();
					treeNode3.Tag = 1;
					treeNode.Nodes.Add(treeNode3);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddLidUnitNodes()
	{
		try
		{
			if (formMain.GetProject().Lists[32].Count == 0)
			{
				return;
			}
			// LID units live on subcatchments, so both the LID list and the subcatchment list must
			// be non-empty.
			if (formMain.GetProject().Lists[3].Count == 0)
			{
				return;
			}
			List<LidSection.TLIDUnit> list = new List<LidSection.TLIDUnit>();
			foreach (TSubcatch value in formMain.GetProject().Lists[3].Values)
			{
				for (int i = 0; i < value.LIDs.Count; i++)
				{
					LidSection.TLIDUnit tLIDUnit = value.LIDs[i];
					if (tLIDUnit.HasUncertainty())
					{
						list.Add(tLIDUnit);
					}
				}
			}
			if (list.Count == 0)
			{
				return;
			}
			List<string> labels = new List<string>();
			List<int> tags = new List<int>();
			// Only slots 1 to 5 are checked, each labelled from LidSection.Names and tagged with
			// its slot.
			for (int j = 1; j < 6; j++)
			{
				string item = LidSection.Names[j];
				for (int k = 0; k < list.Count; k++)
				{
					if (list[k].UncertainData[j] > 0)
					{
						labels.Add(item);
						tags.Add(j);
						break;
					}
				}
			}
			if (labels.Count > 0)
			{
				System.Windows.Forms.TreeNode treeNode = AddRootNode(ProjectControl.RadarFolderPath, 34);
				AddTextNodes(treeNode, labels, tags);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void AddLidControlNodes()
	{
		try
		{
			if (formMain.GetProject().Lists[32].Count == 0)
			{
				return;
			}
			// Root is tagged 32 and added only if at least one process type produced a child.
			System.Windows.Forms.TreeNode treeNode = new System.Windows.Forms.TreeNode();
			treeNode.Text = Localizer2.GetLocalizedString("275");
			treeNode.Tag = 32;
			for (int i = 0; i < LidSection.Labels.Length; i++)
			{
				AddLidLayerNodes(treeNode, i);
			}
			if (treeNode.Nodes.Count > 0)
			{
				treeView.Nodes.Add(treeNode);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Adds one child per process type holding each layer slot that is uncertain for any LID of
	/// that type, plus pollutant removal entries for storage types.
	/// </summary>
	private void AddLidLayerNodes(System.Windows.Forms.TreeNode parent, int lidType)
	{
		List<LidSection.TLID> list = formMain.GetProject().GetLidsByProcessType(lidType);
		if (list.Count == 0)
		{
			return;
		}
		System.Windows.Forms.TreeNode treeNode = new System.Windows.Forms.TreeNode();
		treeNode.Text = LidSection.Labels[lidType];
		treeNode.Tag = lidType;
		string label;
		int[] layerIndexes;
		int count;
		List<string> list2 = LidSection.TLID.BuildLayerList(lidType, out layerIndexes, out count);
		for (int i = 0; i < list2.Count; i++)
		{
			// At most the first 27 layer entries are checked.
			if (i >= 27)
			{
				break;
			}
			for (int j = 0; j < list.Count; j++)
			{
				if (list[j].UncertainData[i] > 0)
				{
					label = list2[i];
					int num2 = label.IndexOf(" (");
					// Cuts text from the first " (" when it is not at the start, e.g. "Depth (in)"
					// becomes "Depth".
					if (num2 > 0)
					{
						label = label.Substring(0, num2);
					}
					// The node keeps the slot and the layer index map returned by BuildLayerList.
					LayerNode node = new LayerNode(i, layerIndexes);
					node.Text = label.Trim();
					treeNode.Nodes.Add(node);
					break;
				}
			}
		}
		// Removal entries need pollutants to exist and a storage process type.
		if (formMain.GetProject().Lists[26].Count > 0 && LidSection.TLID.IsStorageType(lidType))
		{
			AddLidRemovalNodes(treeNode, lidType, list);
		}
		if (treeNode.Nodes.Count > 0)
		{
			parent.Nodes.Add(treeNode);
		}
	}

	/// <summary>
	/// Adds one RemovalNode per pollutant name found in any LID's uncertain removals; the first LID
	/// holding it is enough, so each pollutant appears once.
	/// </summary>
	private void AddLidRemovalNodes(System.Windows.Forms.TreeNode parent, int lidType, List<LidSection.TLID> lids)
	{
		foreach (string key in formMain.GetProject().Lists[26].Keys)
		{
			for (int i = 0; i < lids.Count; i++)
			{
				if (lids[i].UncertainRemovals.ContainsKey(key))
				{
					parent.Nodes.Add(new RemovalNode(lidType, key));
					break;
				}
			}
		}
	}
}
