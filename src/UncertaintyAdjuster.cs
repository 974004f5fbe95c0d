/*
 * Scales one chosen model parameter up or down across every project object that carries a positive
 * uncertainty for it. The constructor reads a tree node and a signed percentage: the node sets the
 * category and the parameter, and the sign sets the direction. Apply must run first, since it
 * stores the project that every Adjust routine reads. Apply then either edits GIS shape attributes
 * from each entity's per-attribute user uncertainty, or dispatches on the category to one routine
 * per object type. Each routine walks the matching project list, skips objects whose uncertainty
 * slot is not above zero, rescales the value through AdjustValue, rounds it and writes it back as
 * a string.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

internal class UncertaintyAdjuster
{
	internal const int RoundingDigits = 4;

	/// <summary>
	/// Null when the constructor received a node that is not at tree level 1 or 2.
	/// </summary>
	private TreeNode selectedNode;

	/// <summary>
	/// Object-type code used both as the ApplyToCategory switch key and as the index into
	/// project.Lists; stays 0 when the node level is unsupported.
	/// </summary>
	private int category;

	private bool isIncrease;

	/// <summary>
	/// Always zero or positive after construction; the sign of the caller's value is moved into
	/// isIncrease.
	/// </summary>
	private double magnitude;

	/// <summary>
	/// Set by Apply; every Adjust routine reads it, so none of them may run before Apply.
	/// </summary>
	private TProject project;

	/// <summary>
	/// Non-null only when the selected node is a ParameterNode; its Kind, StartIndex, EndIndex and
	/// Decimals steer the subcatchment, node and link routines.
	/// </summary>
	private ParameterNode parameterNode;

	internal TreeNode SelectedNode()
	{
		return this.selectedNode;
	}

	private void SetSelectedNode(TreeNode node)
	{
		this.selectedNode = node;
	}

	internal int Category()
	{
		return this.category;
	}

	private void SetCategory(int value)
	{
		this.category = value;
	}

	internal bool IsIncrease()
	{
		return this.isIncrease;
	}

	private void SetIsIncrease(bool value)
	{
		this.isIncrease = value;
	}

	internal double Magnitude()
	{
		return this.magnitude;
	}

	private void SetMagnitude(double value)
	{
		this.magnitude = value;
	}

	internal bool IsSpecialRule()
	{
		// Option7 sends Apply to the per-shape user-uncertainty path instead of the category
		// switch.
		return this.parameterNode != null && this.parameterNode.Kind == ItemState2.Option7;
	}

	internal UncertaintyAdjuster(TreeNode treeNode, double magnitude)
	{
		// Reset first so that a node at an unsupported level leaves the category at 0, which
		// ApplyToCategory handles in its default branch.
		this.SetCategory(0);
		this.InitializeFromNode(treeNode);
		ParameterNode node = this.SelectedNode() as ParameterNode;
		if (node != null)
		{
			this.parameterNode = node;
		}
		this.SetIsIncrease(true);
		// A negative magnitude means decrease: -20 becomes isIncrease = false with magnitude 20.
		// Zero counts as an increase and gives a factor of 1, so values change only by rounding.
		if (magnitude < 0.0)
		{
			this.SetIsIncrease(false);
			magnitude = -magnitude;
		}
		this.SetMagnitude(magnitude);
	}

	internal bool Apply(TProject targetProject, out ShapeEdit2 edit)
	{
		// The edit record is produced only on the user-uncertainty path; for every category
		// routine the caller receives null.
		edit = null;
		this.project = targetProject;
		if (this.IsSpecialRule())
		{
			return this.ApplyUserUncertainty(out edit);
		}
		return this.ApplyToCategory();
	}

	private string BuildErrorMessage(string label)
	{
		// Fills localized template 6281 with the node text and a caller-chosen label; the snowpack
		// and hydrograph routines use it for their error boxes.
		return string.Format(Localizer2.GetLocalizedString("6281"), this.SelectedNode().Text, label);
	}

	private double AdjustValue(double value, double uncertainty)
	{
		// Both percentages are divided down to fractions. For uncertainty 10 and magnitude 50 the
		// factor is 1 + 500 / 10000 = 1.05, so 20 becomes 21 on increase and about 19.048 on
		// decrease. Dividing rather than multiplying by 1 − 0.05 means a decrease exactly undoes
		// the matching increase.
		double factor = 1.0 + uncertainty * this.Magnitude() / 100.0 / 100.0;
		if (this.IsIncrease())
		{
			value *= factor;
		}
		else
		{
			value /= factor;
		}
		return value;
	}

	private void InitializeFromNode(TreeNode treeNode)
	{
		this.SetSelectedNode(treeNode);
		// Level-1 nodes take their category from the parent's Tag, which must hold a boxed int or
		// the cast throws.
		if (treeNode.Level == 1)
		{
			this.SetCategory((int)treeNode.Parent.Tag);
			return;
		}
		if (treeNode.Level == 2)
		{
			// At level 2, LID layer and removal nodes go to category 32; every other level-2 node
			// is treated as a pattern entry (23).
			if (!(treeNode is LayerNode) && !(treeNode is RemovalNode))
			{
				this.SetCategory(23);
				return;
			}
			this.SetCategory(32);
			return;
		}
		else
		{
			this.SetSelectedNode(null);
		}
	}

	private bool ApplyUserUncertainty(out ShapeEdit2 edit)
	{
		FormMain formMain = AppContext.MainForm;
		// The layer is found by name in ObjectTypeNames at Category − 3, so this path needs a
		// category of at least 3; category 3 maps to entry 0.
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[this.Category() - 3]);
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		string attribute = this.SelectedNode().Text;
		List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, attribute);
		// The edit record is created before any change so that it can collect each shape's value
		// from before the change.
		edit = new ShapeEdit2(layer.Name, attribute, fields);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			// The shape name links the GIS shape to the project entity of the same category;
			// shapes without a matching entity are skipped.
			TEntity tentity = this.project.FindEntity(this.Category(), name);
			int uncertainty;
			if (tentity != null && tentity.UserUncertainty.ContainsKey(attribute))
			{
				tentity.UserUncertainty.TryGetValue(attribute, out uncertainty);
				// Only a positive per-attribute uncertainty changes a shape; zero or negative
				// entries leave the shape as it is.
				if (uncertainty > 0)
				{
					object field = shape.GetField(attribute);
					double value = this.AdjustValue(Convert.ToDouble(field), (double)uncertainty);
					formMain.SetShapeAttribute(shape, attribute, value, true, fields, false);
					// field still holds the value read before SetShapeAttribute, so the edit
					// records the prior value for each changed shape.
					edit.AddValue(shape.Uid, field);
				}
			}
		}
		return true;
	}

	private bool ApplyToCategory()
	{
		bool result = false;
		// Categories 4–7 share one node routine and 8–12 share one link routine; 35 and 36 share
		// the generic entity routine, which reads the list for the current category.
		switch (this.Category())
		{
		case 2:
			result = this.AdjustRaingages();
			break;
		case 3:
			result = this.AdjustSubcatchments();
			break;
		case 4:
		case 5:
		case 6:
		case 7:
			result = this.AdjustNodes();
			break;
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
			result = this.AdjustLinks();
			break;
		case 23:
			result = this.AdjustPatterns();
			break;
		case 24:
			result = this.AdjustTransects();
			break;
		case 25:
			result = this.AdjustHydrographs();
			break;
		case 26:
			result = this.AdjustPollutants();
			break;
		case 27:
			result = this.AdjustLanduses();
			break;
		case 28:
			result = this.AdjustAquifers();
			break;
		case 31:
			result = this.AdjustSnowpacks();
			break;
		case 32:
			result = this.AdjustLids();
			break;
		case 33:
			result = this.AdjustEncroachment();
			break;
		case 34:
			result = this.AdjustLidUnits();
			break;
		case 35:
			result = this.AdjustEntities();
			break;
		case 36:
			result = this.AdjustEntities();
			break;
		case 37:
			result = this.AdjustInlets();
			break;
		default:
			// Unmapped categories, including 0 from an unsupported tree level, show a message and
			// return false without changing anything.
			FormMessage.ShowText(Localizer2.GetLocalizedString("6280") + this.SelectedNode().Text);
			return false;
		}
		return result;
	}

	private bool AdjustInlets()
	{
		// In the ParameterSpec tag, minimum is the data index, maximum is the uncertainty index
		// and decimals sets the rounding; a tag of any other type returns false.
		ParameterSpec spec = (this.SelectedNode().Tag as ParameterSpec);
		if (spec != null)
		{
			int dataIndex = spec.minimum;
			int uncertaintyIndex = spec.maximum;
			int decimals = spec.decimals;
			// Inlets hang off the entries of list 8, each cast to TLink; entries whose Inlet is
			// null are skipped.
			foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[8])
			{
				TEntity inlet = ((TLink)keyValuePair.Value).Inlet;
				if (inlet != null && inlet.UncertainData[uncertaintyIndex] > 0)
				{
					double adjusted = this.AdjustValue(Convert.ToDouble(inlet.Data[dataIndex]), (double)inlet.UncertainData[uncertaintyIndex]);
					adjusted = Math.Round(adjusted, decimals);
					inlet.Data[dataIndex] = adjusted.ToString();
				}
			}
			return true;
		}
		return false;
	}

	private bool AdjustEntities()
	{
		ParameterSpec spec = (this.SelectedNode().Tag as ParameterSpec);
		if (spec != null)
		{
			int dataIndex = spec.minimum;
			int uncertaintyIndex = spec.maximum;
			int decimals = spec.decimals;
			foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[this.Category()])
			{
				// The as-cast silently skips list values that are not TEntity instead of throwing.
				TEntity tentity = keyValuePair.Value as TEntity;
				if (tentity != null && tentity.UncertainData[uncertaintyIndex] > 0)
				{
					double adjusted = this.AdjustValue(Convert.ToDouble(tentity.Data[dataIndex]), (double)tentity.UncertainData[uncertaintyIndex]);
					adjusted = Math.Round(adjusted, decimals);
					tentity.Data[dataIndex] = adjusted.ToString();
				}
			}
			return true;
		}
		return false;
	}

	private bool AdjustRaingages()
	{
		// Rain gages use one fixed pair, uncertainty slot 0 and data index 7, and round to 4
		// digits, the same count as RoundingDigits.
		int uncertaintySlot = 0;
		int dataIndex = 7;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[2])
		{
			TRaingage traingage = (TRaingage)keyValuePair.Value;
			if (traingage.UncertainData[uncertaintySlot] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(traingage.Data[dataIndex]), (double)traingage.UncertainData[uncertaintySlot]);
				adjusted = Math.Round(adjusted, 4);
				traingage.Data[dataIndex] = adjusted.ToString();
			}
		}
		return true;
	}

	private bool AdjustSubcatchments()
	{
		// A subcatchment node without a ParameterNode returns false with no message.
		if (this.parameterNode == null)
		{
			return false;
		}
		// The default Kind is the main subcatchment data. Option1 is infiltration, Option2
		// groundwater, Option3 land-use shares and Option4 loadings. Any other Kind shows an error
		// and returns false.
		if (this.parameterNode.Kind == default(ItemState2))
		{
			this.AdjustSubcatchData();
		}
		else
		{
			if (this.parameterNode.Kind == ItemState2.Option1)
			{
				return this.AdjustInfiltration();
			}
			if (this.parameterNode.Kind == ItemState2.Option2)
			{
				this.AdjustGroundwater();
			}
			else if (this.parameterNode.Kind == ItemState2.Option3)
			{
				this.AdjustLanduseShares();
			}
			else
			{
				if (this.parameterNode.Kind != ItemState2.Option4)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6281"), this.SelectedNode().Text, AppConstants.ToolbarLabels()[0]), MessageBoxIcon.Hand);
					return false;
				}
				this.AdjustLoadings();
			}
		}
		return true;
	}

	private void AdjustSubcatchData()
	{
		// For ParameterNode, StartIndex is the data index and EndIndex is the index into the
		// matching uncertainty array.
		int uncertaintyIndex = this.parameterNode.EndIndex;
		int dataIndex = this.parameterNode.StartIndex;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[3])
		{
			TSubcatch tsubcatch = (TSubcatch)keyValuePair.Value;
			if (tsubcatch.UncertainData[uncertaintyIndex] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(tsubcatch.Data[dataIndex]), (double)tsubcatch.UncertainData[uncertaintyIndex]);
				adjusted = Math.Round(adjusted, this.parameterNode.Decimals);
				tsubcatch.Data[dataIndex] = adjusted.ToString();
			}
		}
	}

	private bool AdjustInfiltration()
	{
		int uncertaintyIndex = -1;
		int valueIndex = -1;
		// The node is read again from SelectedNode; the -1 defaults only survive when it is not a
		// ParameterNode, and in that case an error is shown.
		ParameterNode node = this.SelectedNode() as ParameterNode;
		if (node != null)
		{
			uncertaintyIndex = node.EndIndex;
			valueIndex = node.StartIndex;
		}
		if (uncertaintyIndex < 0)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6281"), this.SelectedNode().Text, AppConstants.ToolbarLabels()[0]), MessageBoxIcon.Hand);
			return false;
		}
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[3])
		{
			TSubcatch tsubcatch = (TSubcatch)keyValuePair.Value;
			// Infiltration values carry their own uncertainty array, InfilUncertainData, separate
			// from UncertainData.
			if (tsubcatch.InfilUncertainData[uncertaintyIndex] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(tsubcatch.InfilData[valueIndex]), (double)tsubcatch.InfilUncertainData[uncertaintyIndex]);
				adjusted = Math.Round(adjusted, this.parameterNode.Decimals);
				tsubcatch.InfilData[valueIndex] = adjusted.ToString();
			}
		}
		return true;
	}

	private void AdjustGroundwater()
	{
		int uncertaintyIndex = this.parameterNode.EndIndex;
		int valueIndex = this.parameterNode.StartIndex;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[3])
		{
			TSubcatch tsubcatch = (TSubcatch)keyValuePair.Value;
			// Only subcatchments that have groundwater and an in-range value index qualify. When
			// valueIndex + 35 < 44 (indices 0–8) the value is always converted. From index 9 on, a
			// blank or "*" entry is skipped: index 8 gives 43 and always qualifies, while index 9
			// gives 44 and is checked.
			if (tsubcatch.GWUncertainData[uncertaintyIndex] > 0 && tsubcatch.HasGroundWater && valueIndex < tsubcatch.GWData.Length && (valueIndex + 35 < 44 || (!string.IsNullOrEmpty(tsubcatch.GWData[valueIndex]) && !(tsubcatch.GWData[valueIndex] == "*"))))
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(tsubcatch.GWData[valueIndex]), (double)tsubcatch.GWUncertainData[uncertaintyIndex]);
				// For indices 9 and above, a result of exactly -99.0 is left unwritten, so the
				// stored string stays as it was.
				if (valueIndex + 35 < 44 || adjusted != -99.0)
				{
					adjusted = Math.Round(adjusted, this.parameterNode.Decimals);
					tsubcatch.GWData[valueIndex] = adjusted.ToString();
				}
			}
		}
	}

	private void AdjustLanduseShares()
	{
		string text = this.SelectedNode().Text;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[3])
		{
			TSubcatch tsubcatch = (TSubcatch)keyValuePair.Value;
			for (int i = 0; i < tsubcatch.LandUses.Count; i++)
			{
				// The node text is matched against each land-use name; every matching entry with a
				// positive Uncertain is scaled, so duplicate names are each adjusted.
				if (tsubcatch.LandUses[i].landuseName == text && tsubcatch.LandUses[i].Uncertain > 0)
				{
					double adjusted = this.AdjustValue(Convert.ToDouble(tsubcatch.LandUses[i].Percent), (double)tsubcatch.LandUses[i].Uncertain);
					adjusted = Math.Round(adjusted, this.parameterNode.Decimals);
					tsubcatch.LandUses[i].Percent = adjusted.ToString();
				}
			}
		}
	}

	private void AdjustLoadings()
	{
		string text = this.SelectedNode().Text;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[3])
		{
			TSubcatch tsubcatch = (TSubcatch)keyValuePair.Value;
			for (int i = 0; i < tsubcatch.Loadings.Count; i++)
			{
				// Works like the land-use shares loop but matches pollutant names and scales the
				// Loadings string.
				if (tsubcatch.Loadings[i].PollutName == text && tsubcatch.Loadings[i].Uncertain > 0)
				{
					double adjusted = this.AdjustValue(Convert.ToDouble(tsubcatch.Loadings[i].Loadings), (double)tsubcatch.Loadings[i].Uncertain);
					adjusted = Math.Round(adjusted, this.parameterNode.Decimals);
					tsubcatch.Loadings[i].Loadings = adjusted.ToString();
				}
			}
		}
	}

	private bool AdjustAquifers()
	{
		ParameterSpec spec = this.SelectedNode().Tag as ParameterSpec;
		if (spec != null)
		{
			ParameterSpec selected = spec;
			// Aquifers read their data and uncertainty indices from the ParameterSpec tag but
			// round to a fixed 4 digits, not to spec.decimals.
			int dataIndex = selected.minimum;
			int uncertaintyIndex = selected.maximum;
			foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[28])
			{
				TAquifer taquifer = (TAquifer)keyValuePair.Value;
				if (taquifer.UncertainData[uncertaintyIndex] > 0)
				{
					double adjusted = this.AdjustValue(Convert.ToDouble(taquifer.Data[dataIndex]), (double)taquifer.UncertainData[uncertaintyIndex]);
					adjusted = Math.Round(adjusted, 4);
					taquifer.Data[dataIndex] = adjusted.ToString();
				}
			}
			return true;
		}
		return false;
	}

	private bool AdjustSnowpacks()
	{
		// The snowpack node Tag must hold a boxed int: 1 means fraction plowable, 2 a surface
		// parameter, 3 a plowing value, and anything else gives an error.
		int parameter = (int)this.SelectedNode().Tag;
		if (parameter == 1)
		{
			this.AdjustFractionPlowable();
		}
		else if (parameter == 2)
		{
			return this.AdjustSnowpackData();
		}
		else
		{
			if (parameter == 3)
			{
				return this.AdjustPlowing();
			}
			FormMessage.ShowTextWithIcon(this.BuildErrorMessage(ProjectControl.DateColumn), MessageBoxIcon.Hand);
			return false;
		}
		return true;
	}

	private void AdjustFractionPlowable()
	{
		// Uncertainty slot 0 belongs to the fraction plowable, so the surface parameters start at
		// slot 1.
		int uncertaintySlot = 0;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[31])
		{
			TSnowpack tsnowpack = (TSnowpack)keyValuePair.Value;
			if (tsnowpack.UncertainData[uncertaintySlot] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(tsnowpack.FracPlowable), (double)tsnowpack.UncertainData[uncertaintySlot]);
				adjusted = Math.Round(adjusted, 4);
				tsnowpack.FracPlowable = adjusted.ToString();
			}
		}
	}

	private bool AdjustSnowpackData()
	{
		bool found = false;
		string attribute = this.SelectedNode().Text;
		int num = 0;
		int i;
		int j = 0;
		// Builds each label as "surface parameter", with surface names offset by one. Row 0 stops
		// at 6 parameters and rows 1 and 2 have 7, giving 20 labels. num counts every label
		// visited, including the match, so the slot is 1-based: i = 1, j = 2 gives 6 + 3 = 9.
		for (i = 0; i < 3; i++)
		{
			for (j = 0; j < 7; j++)
			{
				if (i == 0 && j == 6)
				{
					break;
				}
				num++;
				string label = FormSnowPack.GetSurfaceNames()[i + 1] + " " + FormSnowPack.GetSurfaceParameterNames()[j];
				if (attribute == label)
				{
					found = true;
					break;
				}
			}
			// On a match both loops break, so i and j keep the cell coordinates that are used to
			// index Data below.
			if (found)
			{
				break;
			}
		}
		if (!found)
		{
			FormMessage.ShowTextWithIcon(this.BuildErrorMessage(ProjectControl.DateColumn), MessageBoxIcon.Hand);
			return false;
		}
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[31])
		{
			TSnowpack tsnowpack = (TSnowpack)keyValuePair.Value;
			if (tsnowpack.UncertainData[num] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(tsnowpack.Data[i, j]), (double)tsnowpack.UncertainData[num]);
				adjusted = Math.Round(adjusted, 4);
				tsnowpack.Data[i, j] = adjusted.ToString();
			}
		}
		return true;
	}

	private bool AdjustPlowing()
	{
		string attribute = this.SelectedNode().Text;
		// Plowing slots follow slot 0 and the 20 surface slots, so they start at 21 and rise by
		// one per unmatched text: a match at index 2 gives slot 23 and Plowing[2]. The last
		// tooltip text is excluded from the search.
		int uncertaintySlot = 21;
		int plowingIndex = -1;
		for (int i = 0; i < GISTable.GetToolTipTexts().Length - 1; i++)
		{
			if (attribute == GISTable.GetToolTipTexts()[i])
			{
				plowingIndex = i;
				break;
			}
			uncertaintySlot++;
		}
		if (plowingIndex < 0)
		{
			FormMessage.ShowTextWithIcon(this.BuildErrorMessage(ProjectControl.DateColumn), MessageBoxIcon.Hand);
			return false;
		}
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[31])
		{
			TSnowpack tsnowpack = (TSnowpack)keyValuePair.Value;
			if (tsnowpack.UncertainData[uncertaintySlot] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(tsnowpack.Plowing[plowingIndex]), (double)tsnowpack.UncertainData[uncertaintySlot]);
				adjusted = Math.Round(adjusted, 4);
				tsnowpack.Plowing[plowingIndex] = adjusted.ToString();
			}
		}
		return true;
	}

	private bool AdjustHydrographs()
	{
		string text = this.SelectedNode().Text;
		int i;
		// The search starts at caption 2 and the first caption equal to the node text wins; if
		// none matches, i ends at the array length and an error is shown.
		for (i = 2; i < FormHydrograph.GetFieldDefinitions().Length; i++)
		{
			if (FormHydrograph.GetFieldDefinitions()[i].CaptionText == text)
			{
				break;
			}
		}
		if (i >= FormHydrograph.GetFieldDefinitions().Length)
		{
			FormMessage.ShowTextWithIcon(this.BuildErrorMessage(ProjectControl.KeyJunctions), MessageBoxIcon.Hand);
			return false;
		}
		// Captions 2–10 select a hydrograph parameter and 11 onward select an initial-abstraction
		// value; both kinds share the same uncertainty numbering, index − 2.
		if (i < 11)
		{
			this.AdjustHydrographParams(i);
		}
		else
		{
			this.AdjustInitialAbstraction(i);
		}
		return true;
	}

	private void AdjustHydrographParams(int index)
	{
		// Hydrograph entries 2..10 are flattened into 9 cells of a 3×3 grid, with outerIndex as the
		// outer index and num as the inner one. Example: index 7 gives 5, so outerIndex = 1 and num = 2.
		// The uncertainty slot is index − 2, which is 5 here.
		int innerIndex = index - 2;
		int uncertaintySlot = innerIndex;
		int outerIndex = innerIndex / 3;
		innerIndex -= outerIndex * 3;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[25])
		{
			THydrograph thydrograph = (THydrograph)keyValuePair.Value;
			if (thydrograph.UncertainData[uncertaintySlot] > 0)
			{
				// Once the slot is positive, all 13 first-dimension rows at that cell are scaled;
				// null cells are skipped. The array takes the inner index before the outer one.
				for (int i = 0; i < 13; i++)
				{
					if (thydrograph.Params[i, innerIndex, outerIndex] != null)
					{
						double adjusted = this.AdjustValue(Convert.ToDouble(thydrograph.Params[i, innerIndex, outerIndex]), (double)thydrograph.UncertainData[uncertaintySlot]);
						adjusted = Math.Round(adjusted, 4);
						thydrograph.Params[i, innerIndex, outerIndex] = adjusted.ToString();
					}
				}
			}
		}
	}

	private void AdjustInitialAbstraction(int index)
	{
		// Initial-abstraction entries start at 11, so index 14 gives 3, which maps to outerIndex = 1 and
		// num = 0, with uncertainty slot 12 following the nine hydrograph parameter slots.
		int innerIndex = index - 11;
		// The slot continues the parameter numbering, so index 11 gives slot 9.
		int uncertaintySlot = index - 2;
		int outerIndex = innerIndex / 3;
		innerIndex -= outerIndex * 3;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[25])
		{
			THydrograph thydrograph = (THydrograph)keyValuePair.Value;
			if (thydrograph.UncertainData[uncertaintySlot] > 0)
			{
				// Same 13-row walk as the parameter routine, applied to InitAbs with null cells
				// skipped.
				for (int i = 0; i < 13; i++)
				{
					if (thydrograph.InitAbs[i, innerIndex, outerIndex] != null)
					{
						double adjusted = this.AdjustValue(Convert.ToDouble(thydrograph.InitAbs[i, innerIndex, outerIndex]), (double)thydrograph.UncertainData[uncertaintySlot]);
						adjusted = Math.Round(adjusted, 4);
						thydrograph.InitAbs[i, innerIndex, outerIndex] = adjusted.ToString();
					}
				}
			}
		}
	}

	private bool AdjustNodes()
	{
		// A node without a ParameterNode returns false. Kinds other than Option5, the default and
		// Option6 leave the project unchanged but still return true.
		if (this.parameterNode == null)
		{
			return false;
		}
		if (this.parameterNode.Kind == ItemState2.Option5)
		{
			this.AdjustNodeInflows();
		}
		else if (this.parameterNode.Kind == default(ItemState2))
		{
			this.AdjustNodeData();
		}
		else if (this.parameterNode.Kind == ItemState2.Option6)
		{
			this.AdjustNodeInfiltration();
		}
		return true;
	}

	private void AdjustNodeInflows()
	{
		int parameterIndex = this.parameterNode.StartIndex;
		int uncertaintyIndex = this.parameterNode.EndIndex;
		foreach (TNode tnode in this.project.Lists[this.Category()].Values)
		{
			if (tnode.UncertainData[uncertaintyIndex] > 0)
			{
				// StartIndex picks the inflow value: 0 is DXInflow Data[5], 3 is DXInflow Data[4],
				// 4 is DWInflow Data[1] and 10 is the numeric IIArea. Any other index changes
				// nothing.
				switch (parameterIndex)
				{
				case 0:
				{
					TInflow tinflow;
					// Nodes without a "FLOW" entry in the inflow dictionary are skipped.
					if (tnode.DXInflow.ContainsKey("FLOW"))
					{
						tnode.DXInflow.TryGetValue("FLOW", out tinflow);
						double adjustedDirectFlow = this.AdjustValue(Convert.ToDouble(tinflow.Data[5]), (double)tnode.UncertainData[uncertaintyIndex]);
						adjustedDirectFlow = Math.Round(adjustedDirectFlow, this.parameterNode.Decimals);
						tinflow.Data[5] = adjustedDirectFlow.ToString();
					}
					continue;
				}
				case 4:
				{
					TInflow tinflow;
					if (tnode.DWInflow.ContainsKey("FLOW"))
					{
						tnode.DWInflow.TryGetValue("FLOW", out tinflow);
						double adjustedDryWeatherFlow = this.AdjustValue(Convert.ToDouble(tinflow.Data[1]), (double)tnode.UncertainData[uncertaintyIndex]);
						adjustedDryWeatherFlow = Math.Round(adjustedDryWeatherFlow, this.parameterNode.Decimals);
						tinflow.Data[1] = adjustedDryWeatherFlow.ToString();
					}
					continue;
				}
				case 3:
				{
					TInflow tinflow;
					if (tnode.DXInflow.ContainsKey("FLOW"))
					{
						tnode.DXInflow.TryGetValue("FLOW", out tinflow);
						double adjustedBaseline = this.AdjustValue(Convert.ToDouble(tinflow.Data[4]), (double)tnode.UncertainData[uncertaintyIndex]);
						adjustedBaseline = Math.Round(adjustedBaseline, this.parameterNode.Decimals);
						tinflow.Data[4] = adjustedBaseline.ToString();
					}
					continue;
				}
				case 10:
					// IIArea is already a double, so it is scaled and rounded without string
					// conversion, and only on nodes with HasRDII set.
					if (tnode.HasRDII)
					{
						double adjustedArea = this.AdjustValue(tnode.IIArea, (double)tnode.UncertainData[uncertaintyIndex]);
						adjustedArea = Math.Round(adjustedArea, this.parameterNode.Decimals);
						tnode.IIArea = adjustedArea;
					}
					continue;
				}
			}
		}
	}

	private void AdjustNodeData()
	{
		int dataIndex = this.parameterNode.StartIndex;
		int uncertaintyIndex = this.parameterNode.EndIndex;
		foreach (TNode tnode in this.project.Lists[this.Category()].Values)
		{
			if (tnode.UncertainData[uncertaintyIndex] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(tnode.Data[dataIndex]), (double)tnode.UncertainData[uncertaintyIndex]);
				adjusted = Math.Round(adjusted, this.parameterNode.Decimals);
				tnode.Data[dataIndex] = adjusted.ToString();
			}
		}
	}

	private void AdjustNodeInfiltration()
	{
		int dataIndex = this.parameterNode.StartIndex;
		int uncertaintyIndex = this.parameterNode.EndIndex;
		foreach (TNode tnode in this.project.Lists[this.Category()].Values)
		{
			if (tnode.UncertainData[uncertaintyIndex] > 0)
			{
				// Node infiltration values take their uncertainty from the main UncertainData
				// array, unlike subcatchment infiltration, which has its own.
				double adjusted = this.AdjustValue(Convert.ToDouble(tnode.InfilData[dataIndex]), (double)tnode.UncertainData[uncertaintyIndex]);
				adjusted = Math.Round(adjusted, this.parameterNode.Decimals);
				tnode.InfilData[dataIndex] = adjusted.ToString();
			}
		}
	}

	private bool AdjustLinks()
	{
		if (this.parameterNode == null)
		{
			return false;
		}
		int dataIndex = this.parameterNode.StartIndex;
		int uncertaintyIndex = this.parameterNode.EndIndex;
		// Serves categories 8–12; each entry of the category's list is cast to TLink.
		foreach (TLink tlink in this.project.Lists[this.Category()].Values)
		{
			if (tlink.UncertainData[uncertaintyIndex] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(tlink.Data[dataIndex]), (double)tlink.UncertainData[uncertaintyIndex]);
				adjusted = Math.Round(adjusted, this.parameterNode.Decimals);
				tlink.Data[dataIndex] = adjusted.ToString();
			}
		}
		return true;
	}

	private bool AdjustTransects()
	{
		// The Tag gives the data index, and tags above 2 are shifted down by 2 to give the
		// uncertainty slot: tag 5 reads Data[5] with slot 3.
		int dataIndex = (int)this.SelectedNode().Tag;
		int uncertaintySlot = dataIndex;
		if (uncertaintySlot > 2)
		{
			uncertaintySlot -= 2;
		}
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[24])
		{
			TTransect ttransect = (TTransect)keyValuePair.Value;
			if (ttransect.UncertainData[uncertaintySlot] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(ttransect.Data[dataIndex]), (double)ttransect.UncertainData[uncertaintySlot]);
				adjusted = Math.Round(adjusted, 4);
				ttransect.Data[dataIndex] = adjusted.ToString();
			}
		}
		return true;
	}

	private bool AdjustPollutants()
	{
		// Same ParameterSpec index scheme as aquifers, applied to list 26 with 4-digit rounding.
		ParameterSpec spec = this.SelectedNode().Tag as ParameterSpec;
		if (spec != null)
		{
			ParameterSpec selected = spec;
			int dataIndex = selected.minimum;
			int uncertaintyIndex = selected.maximum;
			foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[26])
			{
				TPollutant tpollutant = (TPollutant)keyValuePair.Value;
				if (tpollutant.UncertainData[uncertaintyIndex] > 0)
				{
					double adjusted = this.AdjustValue(Convert.ToDouble(tpollutant.Data[dataIndex]), (double)tpollutant.UncertainData[uncertaintyIndex]);
					adjusted = Math.Round(adjusted, 4);
					tpollutant.Data[dataIndex] = adjusted.ToString();
				}
			}
			return true;
		}
		return false;
	}

	private bool AdjustLanduses()
	{
		int dataIndex = (int)this.SelectedNode().Tag;
		// A non-negative Tag indexes Data and UncertainData directly. -5 selects buildup and -6
		// selects washoff; any other negative tag returns false with no message.
		if (dataIndex >= 0)
		{
			int uncertaintyIndex = dataIndex;
			foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[27])
			{
				TLanduse tlanduse = (TLanduse)keyValuePair.Value;
				if (tlanduse.UncertainData[uncertaintyIndex] > 0)
				{
					double adjusted = this.AdjustValue(Convert.ToDouble(tlanduse.Data[dataIndex]), (double)tlanduse.UncertainData[uncertaintyIndex]);
					adjusted = Math.Round(adjusted, 4);
					tlanduse.Data[dataIndex] = adjusted.ToString();
				}
			}
			return true;
		}
		if (dataIndex == -5)
		{
			return this.AdjustBuildup();
		}
		return dataIndex == -6 && this.AdjustWashoff();
	}

	private bool AdjustBuildup()
	{
		int buildupIndex = -1;
		int uncertaintySlot = -1;
		// Buildup menu texts 1–3 map to BuildupData[i] and landuse slot i − 1; a match at 2 uses
		// BuildupData[2] with slot 1.
		for (int i = 1; i < 4; i++)
		{
			if (GISTable.GetMenuItemTexts()[i] == this.SelectedNode().Text)
			{
				buildupIndex = i;
				uncertaintySlot = i - 1;
				break;
			}
		}
		if (buildupIndex < 0)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6283"), this.SelectedNode().Text, ProjectControl.EndDateLabel), MessageBoxIcon.Hand);
			return false;
		}
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[27])
		{
			TLanduse tlanduse = (TLanduse)keyValuePair.Value;
			// The uncertainty lives on the land use and is applied to every one of its nonpoint
			// sources.
			if (tlanduse.UncertainNonData[uncertaintySlot] > 0)
			{
				for (int i = 0; i < tlanduse.NonpointSources.Count; i++)
				{
					TNonpointSource tnonpointSource = tlanduse.NonpointSources[i];
					// For buildup index 3, sources whose BuildupData[0] is "EXT"
					// (case-insensitive, trimmed) are left unchanged.
					if (buildupIndex != 3 || !AppHelpers.EqualsIgnoreCaseTrimmed(tnonpointSource.BuildupData[0], "EXT"))
					{
						double adjusted = this.AdjustValue(Convert.ToDouble(tnonpointSource.BuildupData[buildupIndex]), (double)tlanduse.UncertainNonData[uncertaintySlot]);
						adjusted = Math.Round(adjusted, 4);
						tnonpointSource.BuildupData[buildupIndex] = adjusted.ToString();
					}
				}
			}
		}
		return true;
	}

	private bool AdjustWashoff()
	{
		int washoffIndex = -1;
		int uncertaintySlot = -1;
		// Washoff texts start at menu index 6, giving WashoffData[i − 5] and slot i − 3. Index 6
		// gives WashoffData[1] with slot 3, which follows the three buildup slots 0–2.
		for (int i = 6; i < GISTable.GetMenuItemTexts().Length; i++)
		{
			if (GISTable.GetMenuItemTexts()[i] == this.SelectedNode().Text)
			{
				washoffIndex = i - 5;
				uncertaintySlot = i - 3;
				break;
			}
		}
		if (washoffIndex < 0)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6283"), this.SelectedNode().Text, ProjectControl.EndDateLabel), MessageBoxIcon.Hand);
			return false;
		}
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[27])
		{
			TLanduse tlanduse = (TLanduse)keyValuePair.Value;
			if (tlanduse.UncertainNonData[uncertaintySlot] > 0)
			{
				for (int i = 0; i < tlanduse.NonpointSources.Count; i++)
				{
					TNonpointSource tnonpointSource = tlanduse.NonpointSources[i];
					double adjusted = this.AdjustValue(Convert.ToDouble(tnonpointSource.WashoffData[washoffIndex]), (double)tlanduse.UncertainNonData[uncertaintySlot]);
					adjusted = Math.Round(adjusted, 4);
					tnonpointSource.WashoffData[washoffIndex] = adjusted.ToString();
				}
			}
		}
		return true;
	}

	private bool AdjustPatterns()
	{
		// The parent's Tag holds the pattern type, so only patterns of that type are scaled; the
		// node's own Tag indexes the data and the slot.
		int patternType = (int)this.SelectedNode().Parent.Tag;
		int dataIndex = (int)this.SelectedNode().Tag;
		int uncertaintySlot = dataIndex;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[23])
		{
			TPattern tpattern = (TPattern)keyValuePair.Value;
			if (tpattern.PatternType == patternType && tpattern.UncertainData[uncertaintySlot] > 0)
			{
				double adjusted = this.AdjustValue(Convert.ToDouble(tpattern.Data[dataIndex]), (double)tpattern.UncertainData[uncertaintySlot]);
				adjusted = Math.Round(adjusted, 4);
				tpattern.Data[dataIndex] = adjusted.ToString();
			}
		}
		return true;
	}

	private bool AdjustEncroachment()
	{
		string text = this.SelectedNode().Text;
		// The transect name is the node text up to its first space; text with no space, or with
		// one at position 0, is used whole.
		int num = text.IndexOf(' ');
		if (num > 0)
		{
			text = text.Substring(0, num);
		}
		if (!this.project.Lists[24].ContainsKey(text))
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6391"), text), MessageBoxIcon.Hand);
			return false;
		}
		TObject tobject;
		this.project.Lists[24].TryGetValue(text, out tobject);
		TTransect ttransect = (TTransect)tobject;
		// Bank stations are read from Data[3] and Data[4], and unparsable text counts as zero.
		double leftBank = AppHelpers.ParseDoubleOrZero(ttransect.Data[3]);
		double rightBank = AppHelpers.ParseDoubleOrZero(ttransect.Data[4]);
		// Tag 0 moves the left encroachment; any other tag moves the right one. The raw magnitude
		// is the factor here, not divided by 100 as in AdjustValue. ApplyEncroachments then
		// applies the new value to the transect.
		num = (int)this.SelectedNode().Tag;
		if (num == 0)
		{
			ttransect.LeftEncroach = UncertaintyAdjuster.EncroachLeft(leftBank, ttransect.LeftEncroach, this.IsIncrease(), this.Magnitude());
			ttransect.ApplyEncroachments();
		}
		else
		{
			ttransect.RightEncroach = UncertaintyAdjuster.EncroachRight(rightBank, ttransect.RightEncroach, this.IsIncrease(), this.Magnitude());
			ttransect.ApplyEncroachments();
		}
		return true;
	}

	/// <summary>
	/// Moves the encroachment by factor times its distance from the bank: toward the bank on
	/// increase, away on decrease. Bank 10, encroach 4, factor 0.5 gives 7 or 1; factor 1 lands
	/// exactly on the bank.
	/// </summary>
	internal static double EncroachLeft(double bank, double encroach, bool increase, double factor)
	{
		double result;
		if (increase)
		{
			result = bank - encroach;
			result *= factor;
			result = encroach + result;
		}
		else
		{
			result = bank - encroach;
			result *= factor;
			result = encroach - result;
		}
		return result;
	}

	/// <summary>
	/// Mirror of the left case for a right bank below the encroachment. Bank 20, encroach 30,
	/// factor 0.5 gives 25 on increase or 35 on decrease, so an increase again moves toward the
	/// bank.
	/// </summary>
	internal static double EncroachRight(double bank, double encroach, bool increase, double factor)
	{
		double result;
		if (increase)
		{
			result = encroach - bank;
			result *= factor;
			result = encroach - result;
		}
		else
		{
			result = encroach - bank;
			result *= factor;
			result = encroach + result;
		}
		return result;
	}

	private bool AdjustLids()
	{
		// Category 32 covers both LID layer nodes and removal nodes; a node of any other type
		// returns false.
		LayerNode layerNode = this.SelectedNode() as LayerNode;
		if (layerNode != null)
		{
			this.AdjustLidLayer(layerNode);
			return true;
		}
		RemovalNode removalNode = this.SelectedNode() as RemovalNode;
		if (removalNode != null)
		{
			this.ApplyRemoval(removalNode);
			return true;
		}
		return false;
	}

	private void ApplyRemoval(RemovalNode removalNode)
	{
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[32])
		{
			LidSection.TLID tlid = (LidSection.TLID)keyValuePair.Value;
			// Each LID in list 32 is passed to the removal node together with AdjustValue as a
			// Func delegate, so the node does the per-LID work with the same direction and
			// magnitude.
			removalNode.ApplyRemovalFunction(tlid, new Func<double, double, double>(this.AdjustValue));
		}
	}

	private void AdjustLidLayer(LayerNode layerNode)
	{
		// The parent's Tag is the LID process type that must match; the node's Tag is both the
		// layer index and the uncertainty slot, and the value is read and written through the
		// layer node.
		int processType = (int)layerNode.Parent.Tag;
		int layerIndex = (int)layerNode.Tag;
		int uncertaintySlot = layerIndex;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[32])
		{
			LidSection.TLID tlid = (LidSection.TLID)keyValuePair.Value;
			if (tlid.ProcessType == processType && tlid.UncertainData[uncertaintySlot] > 0)
			{
				double value = this.AdjustValue(layerNode.GetLayerValue(tlid, layerIndex), (double)tlid.UncertainData[uncertaintySlot]);
				value = Math.Round(value, 4);
				layerNode.SetLayerValue(tlid, layerIndex, value.ToString());
			}
		}
	}

	private bool AdjustLidUnits()
	{
		int dataIndex = (int)this.SelectedNode().Tag;
		int i = dataIndex;
		// LID units live inside subcatchments, so every unit of every subcatchment is visited, and
		// the node Tag serves as both the data index and the uncertainty index.
		foreach (KeyValuePair<string, TObject> keyValuePair in this.project.Lists[3])
		{
			TSubcatch tsubcatch = (TSubcatch)keyValuePair.Value;
			for (int j = 0; j < tsubcatch.LIDs.Count; j++)
			{
				LidSection.TLIDUnit tlidunit = tsubcatch.LIDs[j];
				if (tlidunit.UncertainData[i] > 0)
				{
					double adjusted = this.AdjustValue(Convert.ToDouble(tlidunit.Data[dataIndex]), (double)tlidunit.UncertainData[i]);
					adjusted = Math.Round(adjusted, 4);
					tlidunit.Data[dataIndex] = adjusted.ToString();
				}
			}
		}
		return true;
	}
}
