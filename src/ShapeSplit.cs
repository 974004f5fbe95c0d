/*
 * Breaks a target shape into parts by intersecting it with shapes of a source layer, recording the
 * fraction of the target each part covers; here by length, in subclasses possibly by area.
 * ValidateAgainstLayer and ValidateStoredShapes fill Parts through ValidateShapes, which also
 * keeps the source layer for WeightedFieldSum. Normalize can rescale shares to sum to 1.
 * ComputeWeights and WeightedFieldSum then turn shares into per-class weights or a weighted field
 * total. A fraction above 1 rejects the part and sets the error message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;

public class ShapeSplit
{
    public string get_ErrorMessage()
    {
        return this.errorMessage;
    }

    private void set_ErrorMessage(string message)
    {
        this.errorMessage = message;
    }

    public virtual bool IsValid()
    {
        // Positive length is required because ComputeFraction divides by it.
        return this.Length > 0.0;
    }

    internal ShapeSplit(TGIS_Shape shape, string nameField)
    {
        this.Uid = shape.Uid;
        this.Name = AppHelpers.GetShapeLabel(shape, nameField);
        this.Parts = new List<AreaPart>();
        this.Length = shape.Length();
    }

    internal double[] ComputeWeights(Dictionary<string, int> indexByName, TGIS_LayerVector sourceLayer, string nameField)
    {
        double[] array = new double[indexByName.Count];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = 0.0;
        }
        double num = 0.0;
        for (int j = 0; j < this.Parts.Count; j++)
        {
            // Each part's name is re-read through nameField, replacing the name set in TryAddPart.
            // Parts whose source is gone or whose name has no class index add nothing.
            TGIS_Shape shape = sourceLayer.GetShape(this.Parts[j].ShapeUid);
            if (shape != null)
            {
                shape = shape.MakeEditable();
                this.Parts[j].Name = AppHelpers.GetShapeFieldString(shape, nameField);
                int index;
                if (indexByName.ContainsKey(this.Parts[j].Name) && indexByName.TryGetValue(this.Parts[j].Name, out index))
                {
                    array[index] += this.Parts[j].Share;
                    num += this.Parts[j].Share;
                }
            }
        }
        // The uncovered remainder goes to the other class: shares 0.3 and 0.5 give it 0.2. If
        // shares reach 1, it gets nothing.
        if (indexByName.ContainsKey(FormAreaWeighting.otherClassName) && num < 1.0)
        {
            int index;
            if (indexByName.TryGetValue(FormAreaWeighting.otherClassName, out index))
            {
                array[index] += 1.0 - num;
            }
        }
        return array;
    }

    internal void ValidateAgainstLayer(TGIS_Shape shape, TGIS_LayerVector sourceLayer, string nameField, StringBuilder errors)
    {
        // Candidate source uids are found first, then intersected using the shared topology.
        List<long> list = VectorLayerExtensions.FindShapesWithProgress(sourceLayer, shape, null);
        this.ValidateShapes(AppHelpers.SharedTopology(), shape, list, sourceLayer, nameField, errors);
    }

    internal void ValidateShapes(TGIS_Topology topology, TGIS_Shape shape, List<long> uids, TGIS_LayerVector sourceLayer, string nameField, StringBuilder errors)
    {
        this.layer = sourceLayer;
        // Parts are rebuilt on each call, discarding earlier results.
        this.Parts.Clear();
        for (int i = 0; i < uids.Count; i++)
        {
            TGIS_Shape source = sourceLayer.GetShape(uids[i]);
            if (source == null)
            {
                continue;
            }
            source = source.MakeEditable();
            // A null piece means no overlap and is skipped without an error.
            TGIS_Shape piece = ShapeExtensions.Intersect(topology, shape, source, false);
            if (piece != null && !this.TryAddPart(source, piece, nameField))
            {
                // A null errors builder silently drops the message.
                errors?.AppendLine(this.get_ErrorMessage());
            }
        }
    }

    internal void ValidateStoredShapes(TGIS_Shape shape, TGIS_LayerVector sourceLayer, string nameField, StringBuilder errors)
    {
        // A separate topology with the shared tolerance is used. pendingUids must have been set by
        // SetPendingUids first, or reading its Count throws.
        TGIS_Topology topology = new TGIS_Topology();
        topology.Tolerance = AppHelpers.SharedTopology().Tolerance;
        this.ValidateShapes(topology, shape, this.pendingUids, sourceLayer, nameField, errors);
    }

    internal void SetPendingUids(List<long> uids)
    {
        this.pendingUids = uids;
    }

    public bool TryAddPart(TGIS_Shape source, TGIS_Shape piece, string nameField)
    {
        AreaPart part = new AreaPart();
        part.Name = AppHelpers.GetShapeLabel(source, nameField);
        part.ShapeUid = source.Uid;
        double num = this.ComputeFraction(part, piece);
        // Exactly 1.0 passes; 1.000001, after rounding, is rejected and the part is not added.
        if (num > 1.0)
        {
            this.set_ErrorMessage(string.Format("Fraction = {0}, Shape Dst Uid = {1}, Shape Src Uid = {2}", num, this.Uid, source.Uid));
            return false;
        }
        part.Share = num;
        this.Parts.Add(part);
        return true;
    }

    protected virtual double ComputeFraction(AreaPart part, TGIS_Shape piece)
    {
        part.Length = piece.Length();
        // A 30-unit piece of a 120-unit target gives 0.25.
        return Math.Round(part.Length / this.Length, 6);
    }

    internal virtual void Normalize()
    {
        double num = 0.0;
        for (int i = 0; i < this.Parts.Count; i++)
        {
            num += this.Parts[i].Length;
        }
        if (num > 0.0)
        {
            for (int j = 0; j < this.Parts.Count; j++)
            {
                this.Parts[j].Share = this.Parts[j].Length / num;
            }
        }
    }

    internal double WeightedFieldSum(string fieldName)
    {
        double num = 0.0;
        for (int i = 0; i < this.Parts.Count; i++)
        {
            // Uses the layer from the last ValidateShapes call, so that call must come first.
            // Shares 0.25 and 0.75 with field values 4 and 8 give 7.
            TGIS_Shape shape = this.layer.GetShape(this.Parts[i].ShapeUid);
            if (shape != null)
            {
                shape = shape.MakeEditable();
                double value = AppHelpers.ToDoubleOrZero(shape.GetField(fieldName));
                num += this.Parts[i].Share * value;
            }
        }
        return num;
    }

    private TGIS_LayerVector layer;

    public string Name;

    public long Uid;

    public double Length;

    public List<AreaPart> Parts;

    private string errorMessage;

    /// <summary>
    /// Uids stored by SetPendingUids for ValidateStoredShapes; not copied, so later changes to that
    /// list are seen.
    /// </summary>
    private List<long> pendingUids;
}
