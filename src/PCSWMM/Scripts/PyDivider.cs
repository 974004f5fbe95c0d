/*
 * Exposes a flow divider node to Python scripts as properties over slots 8 through 18 of the
 * node's string array TheNode.Data. Numeric slots are read through ToNumberObject and written with
 * SetValueField, names are written with SetNameField, and the divider type is restricted to
 * FieldCatalog.DividerTypeKeywords. Each setter uses the same index into GetDividerFields() that
 * its getter reads, and none of the setters redraws the node.
 */
using System;

namespace PCSWMM.Scripts {
    /// <summary>
    /// The editor representation of a divider node for an active model in PCSWMM.
    /// </summary>
    /// <example code=".py">
    /// from pcswmm import app, PyDivider
    /// project = app.getCurrentModel()
    /// divider = project.getNode("DV10");
    /// divider.DivertedLink = "C-11"; divider.Type = 'CUTOFF'
    /// </example>
    public class PyDivider : PyNode {
        public Object Depth {
            get { return AppHelpers.ToNumberObject(TheNode.Data[8]); }
            set { SetValueField(FieldCatalog.GetDividerFields(), 8, value); }
        }
        public Object InitialDepth {
            get { return AppHelpers.ToNumberObject(TheNode.Data[9]); }
            set { SetValueField(FieldCatalog.GetDividerFields(), 9, value); }
        }
        public Object SurchargeDepth {
            get { return AppHelpers.ToNumberObject(TheNode.Data[10]); }
            set { SetValueField(FieldCatalog.GetDividerFields(), 10, value); }
        }
        public Object PondedArea {
            get { return AppHelpers.ToNumberObject(TheNode.Data[11]); }
            set { SetValueField(FieldCatalog.GetDividerFields(), 11, value); }
        }
        /// <summary>
        /// DivertedLink and Curve are stored as names through SetNameField, and the getter returns
        /// the raw stored text.
        /// </summary>
        public string DivertedLink {
            get { return TheNode.Data[12]; }
            set { SetNameField(FieldCatalog.GetDividerFields(), 12, value); }
        }
        /// <summary>
        /// SetListField checks that Type is one of FieldCatalog.DividerTypeKeywords; the getter
        /// returns the stored keyword unchanged.
        /// </summary>
        public string Type {
            get { return TheNode.Data[13]; }
            set { SetListField(FieldCatalog.GetDividerFields(), 13, FieldCatalog.DividerTypeKeywords, value); }
        }
        public Object CutoffFlow {
            get { return AppHelpers.ToNumberObject(TheNode.Data[14]); }
            set { SetValueField(FieldCatalog.GetDividerFields(), 14, value); }
        }
        public string Curve {
            get { return TheNode.Data[15]; }
            set { SetNameField(FieldCatalog.GetDividerFields(), 15, value); }
        }
        public Object WeirMinFlow {
            get { return AppHelpers.ToNumberObject(TheNode.Data[16]); }
            set { SetValueField(FieldCatalog.GetDividerFields(), 16, value); }
        }
        public Object WeirMaxFlowDepth {
            get { return AppHelpers.ToNumberObject(TheNode.Data[17]); }
            set { SetValueField(FieldCatalog.GetDividerFields(), 17, value); }
        }
        public Object WeirCoeff {
            get { return AppHelpers.ToNumberObject(TheNode.Data[18]); }
            set { SetValueField(FieldCatalog.GetDividerFields(), 18, value); }
        }

        /// <summary>
        /// The constructor is internal, so only code in this assembly can create a divider wrapper;
        /// the node and project go to the PyNode base.
        /// </summary>
        internal PyDivider(TNode node, TBaseProject project) : base(node, project) { }
    }
}
