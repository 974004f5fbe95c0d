/*
 * Holds one node of a hydraulic profile: label data inherited from LabelLayout, elevations read
 * from a GIS shape's attribute fields, and per-time-step result arrays. LoadState first fills the
 * shared label state, then reads elevations by one of two paths chosen by IsEpanetEngine(). On the
 * non-EPANET path a switch on Priority picks which fields to read. Nodes that pass the 2D checks
 * also get a side elevation built from the project node's boundary height and link offsets.
 * ResetResults and AllocateResults prepare the result arrays, and IsSurchargedAt and IsFlowingAt
 * read them by step index.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using PCSWMM.Profile;
using TatukGIS.NDK;

[System.Diagnostics.DebuggerDisplay("Name = {Name}")]
public partial class NodeElevationData : LabelLayout
{
    // Fields
    public float TopElevation;
    /// <summary>
    /// Copied from TopElevation at the end of every load path, and kept equal to it when
    /// ApplyRimElevation re-reads the rim.
    /// </summary>
    public float DisplayElevation;
    public float InvertElevation;
    public float SurchargeDepth;
    public float SecondaryValue;
    /// <summary>
    /// Set true only by the two side-elevation loaders; once true, CanAdjustElevation returns
    /// false.
    /// </summary>
    public bool IsOverridden;
    /// <summary>
    /// Read from a hydraulic field and raised to InvertElevation if lower, so it never sits below
    /// the invert.
    /// </summary>
    public float SurchargeElevation;
    public float SideElevation;
    /// <summary>
    /// CopyFrom assigns this reference, so both objects then share one list.
    /// </summary>
    public List<ConduitLink> Links;
    /// <summary>
    /// ResetResults sets this to 0; AllocateResults does not change it.
    /// </summary>
    public int ResultCount;
    /// <summary>
    /// Indexed by time step in IsSurchargedAt, which reads it only when HasResults is true.
    /// </summary>
    public float[] WaterLevels;
    public float[] Velocities;
    public float[] Depths;
    public float[] Flows;
    public float[] SurfaceAreas;
    public float[] Volumes;
    public float[] Heads;
    public float[] Inflows;
    public float[] Outflows;
    public bool HasResults;
    public bool HasSeries;
    public bool IsTimeBased;
    public DateTime ResultTimestamp;
    public List<SelectableShape> UpstreamSections;
    public List<SelectableShape> DownstreamSections;
    public float[] ViewHeads;
    public float[] ViewFlows;
    public bool IsLabelled;
    public bool IsSelected;

    // Methods
    public float EffectiveSideElevation()
    {
        // Returns at least 0.01 above SurchargeElevation; for example, surcharge 10.0 and side
        // 10.0 give 10.01, while side 12.0 gives 12.0.
        return Math.Max((float)(this.SurchargeElevation + 0.01f), this.SideElevation);
    }

    /// <summary>
    /// Only Links is created here; the result arrays stay null until AllocateResults runs.
    /// </summary>
    public NodeElevationData()
    {
        this.Links = new List<ConduitLink>();
    }

    /// <summary>
    /// Copies label and elevation fields but no result arrays or flags; a null source leaves this
    /// object unchanged.
    /// </summary>
    public void CopyFrom(NodeElevationData source)
    {
        if (source == null)
        {
            return;
        }
        this.Caption = source.Caption;
        this.ShapeId = source.ShapeId;
        this.FontName = source.FontName;
        this.TopElevation = source.TopElevation;
        this.DisplayElevation = source.DisplayElevation;
        this.InvertElevation = source.InvertElevation;
        this.SurchargeDepth = source.SurchargeDepth;
        this.Tooltip = source.Tooltip;
        this.Priority = source.Priority;
        this.Links = source.Links;
        this.SecondaryValue = source.SecondaryValue;
        this.IsOverridden = source.IsOverridden;
        this.SurchargeElevation = source.SurchargeElevation;
        this.SideElevation = source.SideElevation;
        this.Index = source.Index;
    }

    /// <summary>
    /// FontName must hold the layer name before GetLayerNameIndex derives Priority from it.
    /// SurchargeDepth and SecondaryValue are zeroed so each elevation loader sets only what applies
    /// to it.
    /// </summary>
    private void LoadCommonState(TGIS_Shape shape)
    {
        FormMain mainForm = AppContext.MainForm;
        // Null when there is no current profile; the label block below is then skipped, and
        // Tooltip keeps its earlier value.
        ProfileProperties properties = mainForm.HydraulicPanel.GetCurrentProfile()?.GetProfile();
        this.ShapeId = shape.Uid;
        this.SecondaryValue = 0f;
        this.SurchargeDepth = 0f;
        this.FontName = shape.Layer.Name;
        this.Caption = ShapeExtensions.GetName(shape);
        this.Priority = mainForm.GetLayerNameIndex(this.FontName);
        this.Index = 0;
        // A label field of "NONE", compared case-insensitively after trimming, turns labels off
        // just as an empty one does.
        if (((properties != null) && !string.IsNullOrEmpty(properties.NodeLabelField)) && !AppHelpers.EqualsIgnoreCaseTrimmed(properties.NodeLabelField, "NONE"))
        {
            int style;
            this.Tooltip = this.BuildLabelText(shape, properties.NodeLabelField);
            this.Index = properties.NodeLabelStyle;
            // The per-shape style replaces the profile default only when a style field is named
            // and its value parses.
            if (!(string.IsNullOrEmpty(properties.NodeLabelStyleField) || !ProfileRenderer.TryParseLabelIndex(AppHelpers.GetShapeFieldString(shape, properties.NodeLabelStyleField), out style)))
            {
                this.Index = style;
            }
        }
    }

    /// <summary>
    /// Under EPANET this is true for Priority 1 or 2; otherwise it is true only for Priority 4.
    /// </summary>
    internal virtual bool HasBackwaterState()
    {
        if (AppContext.MainForm.IsEpanetEngine())
        {
            return ((this.Priority == 1) || (this.Priority == 2));
        }
        return (this.Priority == 4);
    }

    /// <summary>
    /// The checks run in order: an overridden node and a hidden label both give false, force then
    /// gives true, and otherwise HasBackwaterState decides.
    /// </summary>
    internal bool CanAdjustElevation(bool force)
    {
        if (this.IsOverridden)
        {
            return false;
        }
        if (!this.IsLabelHidden())
        {
            if (force)
            {
                return true;
            }
            return this.HasBackwaterState();
        }
        return false;
    }

    /// <summary>
    /// Priority must be a valid index into whichever list the engine selects, or the indexer
    /// throws.
    /// </summary>
    internal virtual string GetStateName()
    {
        if (AppContext.MainForm.IsEpanetEngine())
        {
            return ModelConstants.InletLabelList()[this.Priority];
        }
        return AppConstants.DisplayLabels()[this.Priority];
    }

    /// <summary>
    /// Common state must load first, because both elevation loaders use the Priority and Caption it
    /// sets.
    /// </summary>
    internal virtual void LoadState(TGIS_Shape shape)
    {
        this.LoadCommonState(shape);
        if (AppContext.MainForm.IsEpanetEngine())
        {
            this.LoadEpanetElevation(shape);
        }
        else
        {
            this.LoadSwmmElevation(shape);
        }
    }

    private void LoadEpanetElevation(TGIS_Shape shape)
    {
        this.InvertElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, ModelConstants.GetElevationLabel(this.Priority)));
        // When the panel reports a depth for this caption, that depth is the top; otherwise the
        // top falls back to the invert.
        if (AppContext.MainForm.HydraulicPanel.TryGetLinkDepth(this.Caption, out float depth))
        {
            this.TopElevation = depth;
        }
        else
        {
            this.TopElevation = this.InvertElevation;
        }
        this.DisplayElevation = this.TopElevation;
    }

    /// <summary>
    /// Priorities 1, 3 and 4 take the top as Depth plus invert; Priority 2 takes it from RimElev.
    /// Any other Priority leaves the elevations as they were, yet DisplayElevation is still copied
    /// from TopElevation.
    /// </summary>
    private void LoadSwmmElevation(TGIS_Shape shape)
    {
        float rimElevation;
        string secondaryField = FieldCatalog.GetJunctionFields()[11].GetLayerFieldName();
        int digits = 3;
        switch (this.Priority)
        {
            case 1:
                this.InvertElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "InvertElev"));
                this.LoadJunctionSideElevation(shape);
                // Rounded to three decimals; for example, invert 100.25 and Depth 2.1234 give
                // 102.3734, stored as 102.373.
                this.TopElevation = (float)Math.Round((double)((AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Depth")) + this.InvertElevation)), digits);
                this.SurchargeDepth = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "SurchDepth"));
                this.SecondaryValue = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, secondaryField));
                break;

            // Invert must be read before LoadOutfallSideElevation, which clamps the surcharge
            // elevation against it.
            case 2:
                this.InvertElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "InvertElev"));
                this.LoadOutfallSideElevation(shape);
                rimElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "RimElev"));
                // A rim at or below the invert is ignored; for example, invert 50 and rim 48 give
                // a top of 50.
                if (rimElevation <= this.InvertElevation)
                {
                    this.TopElevation = this.InvertElevation;
                    break;
                }
                this.TopElevation = rimElevation;
                break;

            case 3:
                this.InvertElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "InvertElev"));
                this.TopElevation = (float)Math.Round((double)((AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Depth")) + this.InvertElevation)), digits);
                this.SurchargeDepth = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "SurchDepth"));
                this.SecondaryValue = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, secondaryField));
                break;

            case 4:
                this.InvertElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "InvertElev"));
                this.TopElevation = (float)Math.Round((double)((AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Depth")) + this.InvertElevation)), digits);
                this.SurchargeDepth = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "SurchDepth"));
                this.SecondaryValue = 0f;
                break;
        }
        this.DisplayElevation = this.TopElevation;
    }

    /// <summary>
    /// Runs only when the mesh builder's bool_4 is set and the shape passes IsIn2D; the other case
    /// leaves IsOverridden and both side fields untouched.
    /// </summary>
    private void LoadJunctionSideElevation(TGIS_Shape shape)
    {
        if (AppContext.MainForm.GetMeshBuilder().bool_4 && ShapeExtensions.IsIn2D(shape))
        {
            string field = HydraulicFields.GetDefinitions()[2].ShortName;
            this.IsOverridden = true;
            this.SurchargeElevation = (float)AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, field));
            // Example: a field value of 95 with an invert of 98 stores 98.
            if (this.SurchargeElevation < this.InvertElevation)
            {
                this.SurchargeElevation = this.InvertElevation;
            }
            this.SideElevation = this.ComputeSideElevation(4);
        }
    }

    private void LoadOutfallSideElevation(TGIS_Shape shape)
    {
        if (AppContext.MainForm.GetMeshBuilder().bool_4 && ShapeExtensions.IsOut2D(shape))
        {
            string field = HydraulicFields.GetDefinitions()[2].ShortName;
            this.IsOverridden = true;
            this.SurchargeElevation = (float)AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, field));
            if (this.SurchargeElevation < this.InvertElevation)
            {
                this.SurchargeElevation = this.InvertElevation;
            }
            this.SideElevation = this.ComputeSideElevation(5);
        }
    }

    /// <summary>
    /// Returns the highest of the surcharge elevation, the panel's boundary height and the highest
    /// link offset level; for example, 101, 102.5 and 101.8 give 102.5. If no project node matches
    /// the caption, it returns the surcharge elevation alone.
    /// </summary>
    private float ComputeSideElevation(int nodeKind)
    {
        float elevation = this.SurchargeElevation;
        TNode node = AppContext.MainForm.GetProject().GetNodeInList(nodeKind, this.Caption);
        if (node != null)
        {
            float boundaryHeight = AppContext.MainForm.HydraulicPanel.GetMaxBoundaryHeight(node, this.InvertElevation);
            if (boundaryHeight > elevation)
            {
                elevation = boundaryHeight;
            }
            float linkElevation = this.GetMaxLinkOffsetElevation(node);
            if (linkElevation > elevation)
            {
                elevation = linkElevation;
            }
        }
        return elevation;
    }

    /// <summary>
    /// Starts from the invert, so the result is never below it, then rounds to three decimals.
    /// </summary>
    private float GetMaxLinkOffsetElevation(TNode node)
    {
        double maxElevation = this.InvertElevation;
        bool hasValidConduits = AppContext.MainForm.HasValidConduits();
        for (int i = 0; i < node.Links.Count; i++)
        {
            if (node.Links[i] != null)
            {
                TGIS_Shape linkShape = node.Links[i].GetLinkShape();
                // Null link shapes and shapes without a 2D tag are skipped.
                if ((linkShape != null) && ShapeExtensions.IsAny2DTag(linkShape))
                {
                    linkShape = linkShape.MakeEditable();
                    double elevation = this.GetLinkOffsetElevation(node.ID, node.Links[i], linkShape, hasValidConduits);
                    if (elevation > maxElevation)
                    {
                        maxElevation = elevation;
                    }
                }
            }
        }
        return (float)Math.Round(maxElevation, 3);
    }

    /// <summary>
    /// InOffset is used when this node is the link's Node1, compared case-insensitively after
    /// trimming; any other match uses OutOffset.
    /// </summary>
    private double GetLinkOffsetElevation(string nodeId, TLink link, TGIS_Shape shape, bool hasValidConduits)
    {
        double offset;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(nodeId, link.Node1))
        {
            offset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "InOffset"));
        }
        else
        {
            offset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "OutOffset"));
        }
        return ProfileView.ComputeSectionLevel(hasValidConduits, this.InvertElevation, offset, 0.0);
    }

    /// <summary>
    /// Clears the listed arrays to null and the flags to false, so IsSurchargedAt and IsFlowingAt
    /// return false until new results are loaded.
    /// </summary>
    internal virtual void ResetResults()
    {
        this.ResultCount = 0;
        this.ResultTimestamp = new DateTime();
        this.WaterLevels = null;
        this.HasResults = false;
        this.HasSeries = false;
        this.Depths = null;
        this.Flows = null;
        this.Volumes = null;
        this.Heads = null;
        this.SurfaceAreas = null;
        this.IsTimeBased = false;
        this.Inflows = null;
        this.Outflows = null;
        this.ViewHeads = null;
        this.ViewFlows = null;
        this.IsLabelled = false;
        this.IsSelected = false;
    }

    /// <summary>
    /// Heads and SurfaceAreas serve the non-EPANET engine and ViewHeads and ViewFlows serve EPANET;
    /// each is sized to count. This method sets neither HasResults nor ResultCount.
    /// </summary>
    internal virtual void AllocateResults(long count)
    {
        this.WaterLevels = new float[count];
        this.Depths = new float[count];
        this.Flows = new float[count];
        if (AppContext.MainForm.IsEpanetEngine())
        {
            this.ViewHeads = new float[count];
            this.ViewFlows = new float[count];
        }
        else
        {
            this.SurfaceAreas = new float[count];
            this.Volumes = new float[count];
            this.Heads = new float[count];
        }
    }

    /// <summary>
    /// Looks up the shape by the layer named in FontName and by ShapeId.
    /// </summary>
    internal virtual bool TryLoadShape(out TGIS_Shape shape)
    {
        FormMain mainForm = AppContext.MainForm;
        TGIS_LayerVector layer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(this.FontName);
        shape = null;
        if (layer != null)
        {
            shape = layer.GetShape(this.ShapeId);
        }
        if (shape == null)
        {
            // Falls back to a lookup by Priority and Caption; a match updates ShapeId so the next
            // call finds the shape directly.
            shape = mainForm.gclass27_0.method_60(this.Priority, this.Caption);
            if (shape != null)
            {
                this.ShapeId = shape.Uid;
            }
            else
            {
                FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("5892"), mainForm.GetShortNameAt(this.Priority), this.Caption, this.FontName), AppConstants.WaitCaption, System.Windows.Forms.MessageBoxIcon.Hand);
                return false;
            }
        }
        // The caller receives whatever MakeEditable returns, not the shape found above.
        shape = shape.MakeEditable();
        return true;
    }

    /// <summary>
    /// Under EPANET, elevations are reloaded from the shape. With ShowNotes on and Priority not 2,
    /// the object's values are written to the shape. Otherwise RimElev is read back into the
    /// object.
    /// </summary>
    internal virtual void ApplyRimElevation(TGIS_Shape shape)
    {
        FormMain mainForm = AppContext.MainForm;
        if (mainForm.IsEpanetEngine())
        {
            this.LoadEpanetElevation(shape);
        }
        else if (mainForm.ShowNotes && (this.Priority != 2))
        {
            string field = "Depth";
            // Depth is stored as text rounded to three decimals; for example, top 102.5 and invert
            // 100.25 give "2.25".
            object depth = string.Empty + Math.Round((double)(this.TopElevation - this.InvertElevation), 3).ToString();
            mainForm.SetShapeAttribute(shape, field, (string)depth, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, field), false);
            shape.SetField("RimElev", Math.Round((double)this.TopElevation, 3));
        }
        else
        {
            // A rim at or below the invert leaves TopElevation and DisplayElevation unchanged.
            float rimElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "RimElev"));
            if (rimElevation > this.InvertElevation)
            {
                this.DisplayElevation = this.TopElevation = rimElevation;
            }
        }
    }

    /// <summary>
    /// Priority 2 and nodes without results always give false.
    /// </summary>
    internal bool IsSurchargedAt(int step)
    {
        if ((this.Priority != 2) && this.HasResults)
        {
            double level = this.SurchargeDepth + this.TopElevation;
            // Example: top 100 with surcharge depth 1.5 gives a threshold of 101.5. A level of
            // 101.6 returns true and 101.5 returns true within the 0.0001 tolerance, while 101.4
            // returns false.
            if (this.WaterLevels[step] <= level)
            {
                level = Math.Abs(this.WaterLevels[step] - level);
                return (level < 0.0001);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// A hidden-label node whose velocity at this step is at most 0.001 is not flowing; any other
    /// node needs Depths plus both result flags.
    /// </summary>
    internal bool IsFlowingAt(int step)
    {
        if (this.IsLabelHidden() && (this.Velocities != null) && (this.Velocities[step] <= 0.001))
        {
            return false;
        }
        return ((this.Depths != null) && (this.HasSeries && this.HasResults));
    }
}
