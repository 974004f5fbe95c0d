/*
 * Exposes an EPANET reservoir to scripts as properties, each tied to one fixed slot of the node's
 * Data string array. Reads come straight from the node, and numeric slots are converted with
 * AppHelpers.ToNumberObject instead of being returned as raw strings. Writes go through the base
 * node helpers with the reservoir column list, using a value, name or list-checked write depending
 * on the kind of field.
 */
namespace PCSWMM.Scripts
{
    using PCSWMM.EPANET;

    public class PyEPANETReservoir : PyBaseNode
    {
        /// <summary>
        /// The same node cast to TNode2. The getters dereference it directly, so the node passed in
        /// must be a TNode2; a failed cast leaves this null.
        /// </summary>
        private TNode2 TheNode;

        internal PyEPANETReservoir(TBaseNode node, TBaseProject project) : base(node, project)
        {
            this.TheNode = node as TNode2;
        }

        /// <summary>
        /// Slots used here are 5 total head, 6 head pattern, 7 initial quality, 8 source quality, 9
        /// source pattern and 10 source type.
        /// </summary>
        public string HeadPattern
        {
            get
            {
                return this.TheNode.Data[6];
            }
            set
            {
                base.SetNameField(ModelConstants.ReservoirColumnList(), 6, value);
            }
        }

        public object InitialQuality
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[7]);
            }
            set
            {
                base.SetValueField(ModelConstants.ReservoirColumnList(), 7, value);
            }
        }

        public string SourcePattern
        {
            get
            {
                return this.TheNode.Data[9];
            }
            set
            {
                base.SetNameField(ModelConstants.ReservoirColumnList(), 9, value);
            }
        }

        public string SourceType
        {
            get
            {
                return this.TheNode.Data[10];
            }
            set
            {
                // The allowed values passed for slot 10 are ModelConstants.QualityParamNames.
                base.SetListField(ModelConstants.ReservoirColumnList(), 10, ModelConstants.QualityParamNames, value);
            }
        }

        public object SourceQuality
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[8]);
            }
            set
            {
                base.SetValueField(ModelConstants.ReservoirColumnList(), 8, value);
            }
        }

        public object TotalHead
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[5]);
            }
            set
            {
                base.SetValueField(ModelConstants.ReservoirColumnList(), 5, value);
            }
        }
    }
}
