/*
 * Syncs one map-backed object type from the active project into a target project. It can copy
 * whole objects, or only the attributes whose tree nodes were checked. CheckTreeNode turns checked
 * nodes into copy flags, Data indexes and shape field names, and CopyObjectData and
 * CopyShapeFields later apply just those choices, so CheckTreeNode calls must come before
 * ApplyChanges. ApplyChanges resets the counters, opens a writer layer when shape fields are
 * chosen, picks names from the map selection in Value0 or clears the target list in Value2, runs
 * TransferObjects, stores the results by ID, logs a summary and saves the writer.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

internal class ProjectLayerSyncTask : ProjectSyncTask
{
	/// <summary>
	/// The layer is looked up once by type name in the main viewer, using the EPANET group name
	/// table when that engine is active, and then cached. Only this first lookup loads layerFields,
	/// so a layer passed to the constructor leaves layerFields null.
	/// </summary>
	internal PcswmmVectorLayer GetLayer()
	{
		if (this.layer == null)
		{
			FormMain formMain = AppContext.MainForm;
			if (formMain.IsEpanetEngine())
			{
				this.layer = (PcswmmVectorLayer)formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[this.GetLayerIndex()]);
			}
			else
			{
				this.layer = (PcswmmVectorLayer)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[this.GetLayerIndex()]);
			}
			LayerFieldConfig fieldConfig = this.layer.UserObject as LayerFieldConfig;
			if (fieldConfig != null)
			{
				this.layerFields = fieldConfig.GetFieldDictionary();
			}
		}
		return this.layer;
	}

	public int GetLayerIndex()
	{
		return this.layerIndex;
	}

	protected void SetLayerIndex(int value)
	{
		this.layerIndex = value;
	}

	public bool IsLinkLayer()
	{
		return this.isLinkLayer;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected bool GetCopyGeometry()
	{
		return this.copyGeometry;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected void SetCopyGeometry(bool value)
	{
		this.copyGeometry = value;
	}

	/// <summary>
	/// isLinkLayer and isNodeLayer decide whether InletNode/OutletNode and X/Y are treated as
	/// special fields in CheckTreeNode and IsFieldImportable.
	/// </summary>
	internal ProjectLayerSyncTask(int layerIndex, string name) : base(name)
	{
		this.SetLayerIndex(layerIndex);
		this.isLinkLayer = AppContext.MainForm.IsLayerTypeExtended(layerIndex);
		this.isNodeLayer = AppContext.MainForm.IsLayerTypeEnabled(layerIndex);
		this.copyInletNode = false;
		this.copyOutletNode = false;
		this.copyX = false;
		this.copyY = false;
		this.copyDescription = false;
		this.linkedFieldIndexes = new List<int>();
		this.selectedFields = new List<TField>();
	}

	/// <summary>
	/// Used when the layer is already known. layerIndex stays 0 and the link and node flags stay
	/// false, so among the special fields only Descript is recognized.
	/// </summary>
	public ProjectLayerSyncTask(SubcatchmentLayer sourceLayer) : base(sourceLayer.Name)
	{
		this.layer = sourceLayer;
		this.linkedFieldIndexes = new List<int>();
		this.selectedFields = new List<TField>();
	}

	/// <summary>
	/// Mode Value2 calls this before the transfer, so the target list ends up holding only fresh
	/// copies.
	/// </summary>
	protected virtual void ClearProjectList(TBaseProject targetProject)
	{
		targetProject.Lists[this.GetObjectType()].Clear();
	}

	protected virtual PcswmmVectorLayer CreateWriter(TBaseProject targetProject)
	{
		return new ShapeStorageWriter(this.GetLayer(), targetProject);
	}

	/// <summary>
	/// When this is false, ApplyChanges creates no writer in that call, and shape updates are
	/// guarded by the targetLayer null checks.
	/// </summary>
	protected virtual bool HasSelectedFields()
	{
		return this.selectedFields != null && this.selectedFields.Count > 0;
	}

	internal override void ApplyChanges(TBaseProject targetProject, DrawMode2 mode)
	{
		TGIS_ViewerBmp tgis_ViewerBmp = null;
		this.ResetCounters();
		if (this.HasSelectedFields())
		{
			this.targetLayer = this.CreateWriter(targetProject);
			// The writer is hosted in an off-screen viewer, which is closed and disposed after
			// saving.
			tgis_ViewerBmp = new TGIS_ViewerBmp();
			tgis_ViewerBmp.Add(this.targetLayer);
			// If the writer refuses the new fields, this type stops before any object changes, and
			// no summary is logged.
			if (!this.targetLayer.ConfirmNewFields(this.selectedFields))
			{
				return;
			}
			// Maps target shape names to shape ids, so an existing shape is reused rather than
			// duplicated.
			this.targetShapeIds = VectorLayerExtensions.BuildShapeNameIndex(this.targetLayer);
		}
		Dictionary<string, int> dictionary = null;
		// Value0 limits the transfer to objects whose shapes are selected on the source layer.
		// Value2 empties the target list first.
		if (mode == DrawMode2.Value0)
		{
			dictionary = this.BuildNameIndex(this.GetLayer());
		}
		else if (mode == DrawMode2.Value2)
		{
			this.ClearProjectList(targetProject);
		}
		List<TObject> transferred = this.TransferObjects(this.GetMainProject(), targetProject, dictionary, mode);
		// Updated objects were taken out of the target dictionary during the transfer, so this
		// loop puts them back under their ID and also inserts the new copies.
		if (transferred != null && transferred.Count > 0)
		{
			for (int i = 0; i < transferred.Count; i++)
			{
				TObject tobject = transferred[i];
				targetProject.Lists[this.GetObjectType()][tobject.ID] = tobject;
			}
		}
		this.ReportSummary(this.GetTypeName(this.GetObjectType()), mode);
		// Shape changes are saved only after every object has been processed.
		if (this.targetLayer != null)
		{
			this.targetLayer.SaveData();
			tgis_ViewerBmp.Close();
			tgis_ViewerBmp.Dispose();
		}
	}

	/// <summary>
	/// Matched objects are updated in place through CopyObjectData, so only the chosen attributes
	/// change. Value1 never adds objects. Example: in Value0 with J1 and J2 selected and only J1 in
	/// the target, J1 is updated and logged as updated, J2 is copied and logged as added, and
	/// unselected sources are ignored.
	/// </summary>
	protected override List<TObject> TransferObjects(TBaseProject sourceProject, TBaseProject targetProject, Dictionary<string, int> selectedNames, DrawMode2 mode)
	{
		List<TObject> transferred = new List<TObject>();
		Dictionary<string, TObject> sourceObjects = sourceProject.Lists[this.GetObjectType()];
		Dictionary<string, TObject> targetObjects = targetProject.Lists[this.GetObjectType()];
		foreach (TObject sourceObject in sourceObjects.Values)
		{
			if (mode != DrawMode2.Value1)
			{
				if (mode != DrawMode2.Value0)
				{
					if (mode == DrawMode2.Value2)
					{
						this.AddCopy(transferred, sourceObject);
					}
				}
				else if (selectedNames.ContainsKey(sourceObject.ID))
				{
					if (targetObjects.ContainsKey(sourceObject.ID))
					{
						TObject targetObject = targetObjects[sourceObject.ID];
						this.CopyObjectData(sourceObject, targetObject);
						targetObjects.Remove(sourceObject.ID);
						transferred.Add(targetObject);
						this.RecordId(targetObject.ID, false);
					}
					else
					{
						this.AddCopy(transferred, sourceObject);
					}
				}
			}
			else if (targetObjects.ContainsKey(sourceObject.ID))
			{
				TObject matchedObject = targetObjects[sourceObject.ID];
				this.CopyObjectData(sourceObject, matchedObject);
				targetObjects.Remove(sourceObject.ID);
				transferred.Add(matchedObject);
				this.RecordId(matchedObject.ID, false);
			}
		}
		return transferred;
	}

	/// <summary>
	/// When a writer exists, the copy's shape is found by ID or built, then filled from the source
	/// object's shape.
	/// </summary>
	private void AddCopy(List<TObject> result, TObject source)
	{
		TObject tobject = source.CreateCopy();
		result.Add(tobject);
		if (this.targetLayer != null)
		{
			this.UpdateTargetShape(source.GetMapShape(), tobject);
		}
		this.RecordId(tobject.ID, true);
	}

	/// <summary>
	/// A checked field is matched in this order: Descript, the link endpoints, the node
	/// coordinates, a field in the layer's FieldIndexes (copied through Data), then a layerFields
	/// field (copied on the shape). The first match wins. An unmatched field falls to the base,
	/// which returns false.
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
				if (AppHelpers.EqualsIgnoreCaseTrimmed(tfield.Name, "Descript"))
				{
					this.copyDescription = true;
					return true;
				}
				if (this.isLinkLayer)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(tfield.Name, "InletNode"))
					{
						this.copyInletNode = true;
						return true;
					}
					if (AppHelpers.EqualsIgnoreCaseTrimmed(tfield.Name, "OutletNode"))
					{
						this.copyOutletNode = true;
						return true;
					}
				}
				if (this.isNodeLayer)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(tfield.Name, "X"))
					{
						this.copyX = true;
						return true;
					}
					if (AppHelpers.EqualsIgnoreCaseTrimmed(tfield.Name, "Y"))
					{
						this.copyY = true;
						return true;
					}
				}
				if (this.layer.FieldIndexes.ContainsKey(tfield.Name))
				{
					int item = this.layer.FieldIndexes[tfield.Name];
					this.linkedFieldIndexes.Add(item);
					return true;
				}
				if (this.layerFields != null && this.layerFields.ContainsKey(tfield.Name))
				{
					this.selectedFields.Add(tfield);
					return true;
				}
			}
		}
		return base.CheckTreeNode(node);
	}

	protected virtual bool CheckGeometryNode(KindedTreeNode node)
	{
		// Only kind Option1 turns on geometry copying; any other kinded node is reported as not
		// handled.
		if (node.GetNodeKind() == AnchorKind.Option1)
		{
			this.SetCopyGeometry(true);
			return true;
		}
		return false;
	}

	protected virtual void CopyObjectData(TObject source, TObject target)
	{
		// When Descript is chosen, Data slot 3 is what gets copied, and pending notes on the
		// source are committed first so the copied value is up to date.
		if (this.copyDescription)
		{
			if (source.IsChanged)
			{
				source.CommitNotes();
			}
			target.Data[3] = source.Data[3];
		}
		TLink sourceLink = source as TLink;
		if (sourceLink != null)
		{
			TLink targetLink = target as TLink;
			if (targetLink != null)
			{
				// With geometry copying on, the target takes the vertex list of a CreateCopy of
				// the source link.
				if (this.GetCopyGeometry())
				{
					TLink linkCopy = sourceLink.CreateCopy() as TLink;
					targetLink.VList = linkCopy.VList;
				}
				if (this.copyInletNode)
				{
					targetLink.Node1 = sourceLink.Node1;
				}
				if (this.copyOutletNode)
				{
					targetLink.Node2 = sourceLink.Node2;
				}
			}
		}
		TBaseNode sourceNode = source as TBaseNode;
		if (sourceNode != null)
		{
			TBaseNode targetNode = target as TBaseNode;
			if (targetNode != null)
			{
				if (this.copyX)
				{
					targetNode.X = sourceNode.X;
				}
				if (this.copyY)
				{
					targetNode.Y = sourceNode.Y;
				}
			}
		}
		// These indexes come from the layer's FieldIndexes, so these attributes move object to
		// object without touching shapes.
		for (int i = 0; i < this.linkedFieldIndexes.Count; i++)
		{
			target.Data[this.linkedFieldIndexes[i]] = source.Data[this.linkedFieldIndexes[i]];
		}
		if (this.targetLayer != null)
		{
			TGIS_Shape shape = source.GetMapShape();
			this.UpdateTargetShape(shape, target);
		}
	}

	/// <summary>
	/// Reuses the target shape whose name matches the target's ID. Otherwise it builds a new shape
	/// for the target and seeds all its fields from the source shape. The result may be null, which
	/// CopyShapeFields tolerates.
	/// </summary>
	private TGIS_Shape GetTargetShape(TGIS_Shape sourceShape, TObject target)
	{
		TGIS_Shape result;
		if (this.targetShapeIds.ContainsKey(target.ID))
		{
			result = this.targetLayer.GetShape(this.targetShapeIds[target.ID]);
		}
		else
		{
			result = this.targetLayer.BuildShape(target);
			if (result != null)
			{
				result.CopyFields(sourceShape);
			}
		}
		return result;
	}

	private void UpdateTargetShape(TGIS_Shape sourceShape, TObject target)
	{
		TGIS_Shape targetShape = this.GetTargetShape(sourceShape, target);
		this.CopyShapeFields(sourceShape, targetShape);
	}

	/// <summary>
	/// Sets each selected field by name on an editable version of the target shape, then copies
	/// geometry if that is enabled. If either shape is null, nothing happens.
	/// </summary>
	protected void CopyShapeFields(TGIS_Shape sourceShape, TGIS_Shape targetShape)
	{
		if (sourceShape != null && targetShape != null)
		{
			targetShape = targetShape.MakeEditable();
			for (int i = 0; i < this.selectedFields.Count; i++)
			{
				targetShape.SetField(this.selectedFields[i].Name, sourceShape.GetField(this.selectedFields[i].Name));
			}
			if (this.GetCopyGeometry())
			{
				targetShape.CopyGeometry(sourceShape);
				return;
			}
		}
	}

	/// <summary>
	/// Uses the same special names as CheckTreeNode. Any other name is importable if it is in
	/// layerFields or is a field defined on the layer.
	/// </summary>
	internal virtual bool IsFieldImportable(TField field)
	{
		if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, "Descript"))
		{
			return true;
		}
		if (this.isLinkLayer)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, "InletNode"))
			{
				return true;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, "OutletNode"))
			{
				return true;
			}
		}
		if (this.isNodeLayer)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, "X"))
			{
				return true;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, "Y"))
			{
				return true;
			}
		}
		if (this.layerFields != null && this.layerFields.ContainsKey(field.Name))
		{
			return true;
		}
		return this.GetLayer().IsDefinedField(field.Name);
	}

	private PcswmmVectorLayer layer;

	private int layerIndex;

	private bool isLinkLayer;

	private bool isNodeLayer;

	private bool copyInletNode;

	private bool copyOutletNode;

	private bool copyDescription;

	private bool copyX;

	private bool copyY;

	/// <summary>
	/// Set by CheckGeometryNode. It makes CopyObjectData replace link vertices and CopyShapeFields
	/// copy shape geometry.
	/// </summary>
	private bool copyGeometry;

	/// <summary>
	/// Data positions chosen in CheckTreeNode and copied object to object in CopyObjectData.
	/// </summary>
	protected List<int> linkedFieldIndexes;

	/// <summary>
	/// Shape fields chosen in CheckTreeNode. They are passed to the writer's ConfirmNewFields and
	/// copied by CopyShapeFields.
	/// </summary>
	protected List<TField> selectedFields;

	/// <summary>
	/// Field names from the layer's LayerFieldConfig. It is null until the first GetLayer lookup,
	/// or when the layer has no such config.
	/// </summary>
	private Dictionary<string, TField> layerFields;

	/// <summary>
	/// Writer layer that receives shape fields; ApplyChanges assigns it only when HasSelectedFields
	/// is true.
	/// </summary>
	protected PcswmmVectorLayer targetLayer;

	/// <summary>
	/// Maps target shape names to shape ids. It is built when the writer is created, and entries
	/// are removed as they are matched.
	/// </summary>
	protected Dictionary<string, long> targetShapeIds;
}
