/*
 * Syncs the shapes of a SubcatchmentLayer into a LayerCopy writer opened on the target project's
 * file path. It reuses the base ApplyChanges flow but overrides the writer, the clearing and the
 * transfer, so shapes are matched by name through targetShapeIds instead of project objects by ID.
 * The constructor records the layer's result fields, and IsFieldImportable refuses those fields
 * and "Name". TransferObjects returns null, so the base adds nothing to project lists; every
 * change goes into targetLayer, which the base saves.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class ExistingLayerSyncTask : ProjectLayerSyncTask
{
	/// <summary>
	/// Result field names are kept as a dictionary key set, whose values are never read, so
	/// IsFieldImportable can test membership directly.
	/// </summary>
	public ExistingLayerSyncTask(SubcatchmentLayer sourceLayer) : base(sourceLayer)
	{
		List<TField> list = VectorLayerExtensions.GetOrCreateLayerWrapper(sourceLayer).GetResultFields();
		this.existingFields = new Dictionary<string, int>();
		foreach (TField tfield in list)
		{
			this.existingFields[tfield.Name] = 1;
		}
	}

	/// <summary>
	/// Returns the layer's own name for the summary heading and ignores typeIndex; it returns null
	/// when no layer is found.
	/// </summary>
	protected override string GetTypeName(int typeIndex)
	{
		TGIS_Layer tgis_Layer = this.GetLayer();
		if (tgis_Layer == null)
		{
			return null;
		}
		return tgis_Layer.Name;
	}

	internal override bool IsFieldImportable(TField field)
	{
		// The "Name" test ignores case and surrounding spaces, but the result-field test is
		// case-sensitive because the dictionary uses the default comparer.
		return !(AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, "Name") || this.existingFields.ContainsKey(field.Name));
	}

	/// <summary>
	/// Unlike the base override, every checked field node goes straight into selectedFields, so
	/// each chosen field is copied shape to shape by name.
	/// </summary>
	internal override bool CheckTreeNode(NTreeNode node)
	{
		KindedTreeNode kindedNode = node as KindedTreeNode;
		if (kindedNode != null)
		{
			return this.CheckGeometryNode(kindedNode);
		}
		if (node != null)
		{
			TField tfield = node.Tag as TField;
			if (tfield != null)
			{
				this.selectedFields.Add(tfield);
				return true;
			}
		}
		return false;
	}

	protected override PcswmmVectorLayer CreateWriter(TBaseProject targetProject)
	{
		return new LayerCopy(this.GetLayer(), new ProjectFile(targetProject.FilePath, false));
	}

	/// <summary>
	/// Mode Value1 updates only names already in the target. Value0 takes only selected names,
	/// updating a match and adding anything else. Value2 adds every shape to the layer that
	/// ClearProjectList emptied. Each match is removed from targetShapeIds once updated.
	/// </summary>
	protected override List<TObject> TransferObjects(TBaseProject sourceProject, TBaseProject targetProject, Dictionary<string, int> selectedNames, DrawMode2 mode)
	{
		foreach (KeyValuePair<string, long> keyValuePair in VectorLayerExtensions.BuildShapeNameIndex(this.GetLayer()))
		{
			if (mode != DrawMode2.Value1)
			{
				if (mode != DrawMode2.Value0)
				{
					if (mode == DrawMode2.Value2)
					{
						this.AddShapeCopy(keyValuePair.Key, this.GetLayer().GetShape(keyValuePair.Value));
					}
				}
				else if (selectedNames.ContainsKey(keyValuePair.Key))
				{
					if (this.targetShapeIds.ContainsKey(keyValuePair.Key))
					{
						this.UpdateShape(keyValuePair.Value, keyValuePair.Key);
						this.targetShapeIds.Remove(keyValuePair.Key);
						this.RecordId(keyValuePair.Key, false);
					}
					else
					{
						this.AddShapeCopy(keyValuePair.Key, this.GetLayer().GetShape(keyValuePair.Value));
					}
				}
			}
			else if (this.targetShapeIds.ContainsKey(keyValuePair.Key))
			{
				this.UpdateShape(keyValuePair.Value, keyValuePair.Key);
				this.targetShapeIds.Remove(keyValuePair.Key);
				this.RecordId(keyValuePair.Key, false);
			}
		}
		return null;
	}

	private void AddShapeCopy(string name, TGIS_Shape sourceShape)
	{
		// The new shape gets the source's attributes as well as its geometry, and its name is then
		// logged as added.
		TGIS_Shape tgis_Shape = this.targetLayer.AddShape(sourceShape);
		tgis_Shape.CopyFields(sourceShape);
		this.RecordId(name, true);
	}

	private void UpdateShape(long sourceUid, string name)
	{
		TGIS_Shape shape = this.GetLayer().GetShape(sourceUid);
		long targetUid;
		// The TryGetValue result is not checked; both callers reach this only after
		// ContainsKey(name) returned true.
		this.targetShapeIds.TryGetValue(name, out targetUid);
		TGIS_Shape shape2 = this.targetLayer.GetShape(targetUid);
		this.CopyShapeFields(shape, shape2);
	}

	/// <summary>
	/// Always true, so the base ApplyChanges always creates targetLayer and targetShapeIds, which
	/// the methods here use without null checks.
	/// </summary>
	protected override bool HasSelectedFields()
	{
		return true;
	}

	/// <summary>
	/// Empties the target layer rather than a project list, and empties the index so that no later
	/// lookup finds a deleted shape.
	/// </summary>
	protected override void ClearProjectList(TBaseProject targetProject)
	{
		VectorLayerExtensions.DeleteAllShapes(this.targetLayer);
		this.targetShapeIds.Clear();
	}

	private Dictionary<string, int> existingFields;
}
