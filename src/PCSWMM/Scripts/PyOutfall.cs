/*
 * Wraps an outfall node for scripts, mapping its properties onto the node's Data strings at
 * positions 8 through 13. Getters read the string at a fixed position, and FixedStage is parsed
 * through AppHelpers.ParseDoubleOrZero. Each setter passes the outfall field catalog and that same
 * position to a PyNode helper chosen by field kind: SetListField for fixed choices, SetNameField
 * for references by name, and SetValueField for the number.
 */
using System;

namespace PCSWMM.Scripts
{
    public class PyOutfall : PyNode
    {
        public string TideGate
        {
            get
            {
                return this.TheNode.Data[8];
            }
            set
            {
                this.SetListField(FieldCatalog.GetOutfallFields(), 8, FieldCatalog.PollutantUnitValues, value);
            }
        }
        public string RouteTo
        {
            get
            {
                return this.TheNode.Data[9];
            }
            set
            {
                // RouteTo, Curve and Series hold names of other objects, so they go through
                // SetNameField rather than being checked against a list of allowed values.
                this.SetNameField(FieldCatalog.GetOutfallFields(), 9, value);
            }
        }
        public string Type
        {
            get
            {
                return this.TheNode.Data[10];
            }
            set
            {
                this.SetListField(FieldCatalog.GetOutfallFields(), 10, FieldCatalog.OutfallTypeValues, value);
            }
        }
        public object FixedStage
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheNode.Data[11]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetOutfallFields(), 11, value);
            }
        }
        public string Curve
        {
            get
            {
                return this.TheNode.Data[12];
            }
            set
            {
                this.SetNameField(FieldCatalog.GetOutfallFields(), 12, value);
            }
        }
        public string Series
        {
            get
            {
                return this.TheNode.Data[13];
            }
            set
            {
                this.SetNameField(FieldCatalog.GetOutfallFields(), 13, value);
            }
        }
        internal PyOutfall(TNode node, TBaseProject project)
            : base(node, project)
        {
        }
    }
}
