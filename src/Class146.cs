/*
 * Adds imported items to a project section and keeps the matching map shapes in step with them,
 * through hooks that ObjectImporter calls. PrepareObject first renames node references with the
 * pending-name pattern. AddObject registers the object in the section list and then creates its
 * shape. UpdateObject swaps the list entry and rewrites the existing shape. SetLayer must run
 * before any shape is made, because it stores the target layer and the cached field list that
 * shape creation and field writes read. VectorLayerSync passes index -1 so the base constructor
 * skips the index lookup, and it supplies its own vector layer and user-layer lookups.
 */
using PCSWMM;
using System;
using LyrProp = PCSWMM.LyrProp;

internal class VectorLayerSync : LayerSyncBase
{
    // Methods
    internal VectorLayerSync(
      TatukGIS.NDK.TGIS_LayerVector layer,
      string sectionName,
      ProjectMerger merger)
      : base(-1, sectionName, merger)
    {
        // The base constructor returns early for the -1 index, so the layer and its field cache
        // are set here instead.
        this.SetLayer(layer);
    }

    protected override bool ObjectExists(string name) => this.mainForm.GetUserLayer().HasShape(name);

    protected override TatukGIS.NDK.TGIS_Shape GetShape(string name) => this.mainForm.GetUserLayer().FindShape(name);

    /// <summary>
    /// Always enabled, whatever the layer index.
    /// </summary>
    protected override bool IsLayerEnabled() => true;

    protected override TatukGIS.NDK.TGIS_Shape CreateShape(IIdentified item)
    {
        TatukGIS.NDK.TGIS_Shape tgisShape = this.CreateNewShape();
        // The Name field gets the item ID, the same string that GetShape and ObjectExists are
        // later given.
        tgisShape.SetField("Name", (object)item.ID);
        // The shape is written with an empty field list, and an IEntity only applies its geometry
        // afterwards, to the shape already written.
        this.mainForm.GetUserLayer().WriteShape(tgisShape, true, new System.Collections.Generic.List<LyrProp.TField>());
        if (item is IEntity entity)
            entity.ApplyShape(tgisShape);
        return tgisShape;
    }
}

internal class LayerSyncBase : ObjectImporter
{
    // Data members
    private TatukGIS.NDK.TGIS_LayerVector targetLayer;
    private System.Collections.Generic.List<LyrProp.TField> layerFields;

    // Methods
    internal LayerSyncBase(int index, string sectionName, ProjectMerger merger)
      : base(index, sectionName, merger)
    {
        // A negative index means the subclass sets the layer itself.
        if (this.layerIndex < 0)
            return;
        this.SetLayer(this.mainForm.GetLayerByIndex(this.layerIndex));
    }

    protected override void AfterShapeWritten(TatukGIS.NDK.TGIS_Shape shape) => ShapeExtensions.ApplyExpressionFields(shape, this.layerFields);

    protected override TatukGIS.NDK.TGIS_Shape AddObject(IIdentified item)
    {
        // Only TObject items go into the section list; other items still reach the base and get a
        // shape.
        if (item is TObject tobject)
            this.RegisterObject(tobject);
        base.AddObject(item);
        return this.CreateShape(item);
    }

    /// <summary>
    /// Adds by ID; UpdateObject removes any existing entry first, so the Add here does not meet a
    /// duplicate ID.
    /// </summary>
    private void RegisterObject(TObject obj)
    {
        this.project.Lists[this.SectionIndex].Add(obj.ID, obj);
        // With forceReplace set, Data[4] of every registered object is overwritten with the
        // pending title.
        if (this.options.forceReplace)
            obj.Data[4] = this.options.pendingTitle;
    }

    protected override TatukGIS.NDK.TGIS_Shape UpdateObject(IIdentified item)
    {
        TatukGIS.NDK.TGIS_Shape tgisShape = this.GetShape(item.ID);
        // With no shape, the missing item is reported and null is returned before the section list
        // or the base class is touched.
        if (tgisShape == null)
        {
            this.AppendReport("\t" + string.Format(Localizer2.GetLocalizedString("2874"), (object)this.SectionName, (object)("'" + item.ID + "'")));
            return tgisShape;
        }
        if (item is TObject obj)
        {
            if (this.project.Lists[this.SectionIndex].ContainsKey(obj.ID))
                this.project.Lists[this.SectionIndex].Remove(obj.ID);
            this.RegisterObject(obj);
        }
        base.UpdateObject(item);
        // An IEntity writes itself; other items are written according to their concrete type, and
        // a type not listed leaves the shape unchanged.
        if (item is IEntity entity)
        {
            entity.ApplyShape(tgisShape);
        }
        else
        {
            switch (item)
            {
                case TNode node:
                    node.WriteToShape(tgisShape);
                    node.WriteShapeFields(tgisShape, this.layerFields);
                    break;
                case PCSWMM.EPANET.TNode2 node2:
                    node2.WriteToShape(tgisShape);
                    node2.WriteShapeFields(tgisShape, this.layerFields);
                    break;
                case TLink link:
                    link.ApplyShape(tgisShape);
                    link.WriteToShape(tgisShape, this.layerFields);
                    break;
                case TSubcatch subcatch:
                    subcatch.ApplyShape(tgisShape);
                    subcatch.ReadShape(tgisShape, this.layerFields);
                    break;
            }
        }
        return tgisShape;
    }

    /// <summary>
    /// The lookup depends on the layer kind, checked in this order; null if none of the three
    /// matches.
    /// </summary>
    protected virtual TatukGIS.NDK.TGIS_Shape GetShape(string name)
    {
        if (this.mainForm.IsLayerTypeEnabled(this.layerIndex))
            return this.mainForm.ShapeFinder.FindShape(this.layerIndex, name);
        if (this.mainForm.IsLayerTypeExtended(this.layerIndex))
            return this.mainForm.ShapeFinder.FindExtendedShape(this.layerIndex, name);
        return this.mainForm.IsKindZeroIndex(this.layerIndex) ? this.mainForm.ShapeFinder.FindDefaultShape(name) : (TatukGIS.NDK.TGIS_Shape)null;
    }

    protected virtual TatukGIS.NDK.TGIS_Shape CreateShape(IIdentified item)
    {
        if (!(item is TObject tobject))
            return (TatukGIS.NDK.TGIS_Shape)null;
        // The synchronizer writes the shape with a null field list, and the new shape is then
        // found again by the item's ID.
        this.mainForm.LayerSynchronizer.WriteObject(this.targetLayer, this.SectionIndex, tobject, (System.Collections.Generic.List<LyrProp.TField>)null);
        return this.GetShape(item.ID);
    }

    protected override void PrepareObject(IIdentified item)
    {
        // Link sections rename both end nodes; other sections act only on a subcatchment in
        // section 3 under the SWMM engine.
        if (this.project.IsLinkSection(this.SectionIndex))
        {
            if (!(item is TLink link))
                return;
            this.PrefixLinkNodes(link);
        }
        else
        {
            if (!this.mainForm.IsSwmmEngine() || this.SectionIndex != 3 || !(item is TSubcatch subcatch))
                return;
            this.PrefixSubcatchReferences(subcatch);
        }
    }

    private void PrefixSubcatchReferences(TSubcatch subcatch)
    {
        if (subcatch == null)
            return;
        string Data = subcatch.Data[6];
        // "*" is left as it is. With pendingName "A_#" and Data[6] "J1", the result is "A_J1"; a
        // null pendingName sets null.
        if (Data != "*")
        {
            Data = this.options.pendingName?.Replace("#", Data);
            subcatch.Data[6] = Data;
        }
        if (!subcatch.HasGroundWater)
            return;
        string GWData = subcatch.GWData[1];
        // An empty or "*" groundwater reference is kept unchanged.
        if (string.IsNullOrEmpty(GWData) || GWData == "*")
            return;
        string str = this.options.pendingName?.Replace("#", GWData);
        subcatch.GWData[1] = str;
    }

    private void PrefixLinkNodes(TLink link)
    {
        if (link == null)
            return;
        // Unlike subcatchments, both nodes are rewritten with no "*" or empty check.
        string node1 = link.Node1;
        string str1 = this.options.pendingName?.Replace("#", node1);
        link.Node1 = str1;
        string node2 = link.Node2;
        string str2 = this.options.pendingName?.Replace("#", node2);
        link.Node2 = str2;
    }

    protected void SetLayer(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        this.targetLayer = layer;
        this.layerFields = LayerFieldConfig.GetCachedFields(layer);
    }

    protected TatukGIS.NDK.TGIS_Shape CreateNewShape()
    {
        // If the first call yields null, it retries with the layer's default dimension; the
        // editable copy is returned, or null if both calls failed.
        TatukGIS.NDK.TGIS_Shape tgisShape = this.targetLayer.CreateShape(this.targetLayer.DefaultShapeType);
        if (tgisShape == null)
            tgisShape = this.targetLayer.CreateShape(this.targetLayer.DefaultShapeType, this.targetLayer.DefaultDimension);
        tgisShape = tgisShape?.MakeEditable();
        return tgisShape;
    }
}
