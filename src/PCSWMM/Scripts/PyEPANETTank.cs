/*
 * Exposes an EPANET tank to scripts as properties, each tied to one index of the node's Data
 * string array, from 5 (elevation) through 19 (overflow flag). Reads come straight from the node,
 * and numeric slots go through AppHelpers.ToNumberObject. Writes use the base node's
 * SetValueField, SetNameField or SetListField with the tank column list. Writing CanOverflow first
 * checks the project's EPANET version with CheckVersion2_2 and throws on engines below the
 * threshold.
 */
namespace PCSWMM.Scripts
{
    using PCSWMM.EPANET;
    using System;

    public class PyEPANETTank : PyBaseNode
    {
        /// <summary>
        /// A typed view of the node given to the base. The getters dereference it directly, so the
        /// node must be a TNode2; a failed cast leaves this null.
        /// </summary>
        private TNode2 TheNode;

        internal PyEPANETTank(TBaseNode node, TBaseProject project) : base(node, project)
        {
            this.TheNode = node as TNode2;
        }

        /// <summary>
        /// Returns normally when the project's version code reaches the threshold, and otherwise
        /// throws with the attribute name in the message. The project is cast to TProject2, so a
        /// project of another type raises an InvalidCastException.
        /// </summary>
        internal static void CheckVersion2_2(TBaseProject Project, string attr)
        {
            // The version text from InpFileWriter is turned into a numeric code so that it can be
            // compared against a single threshold.
            if (EngineWrapper.GetVersionCode(InpFileWriter.GetEpanetVersion((TProject2) Project)) < 20201.0)
            {
                throw new Exception(string.Format("Cannot edit {0}: apply to EPANET2.2 or later.", attr));
            }
        }

        /// <summary>
        /// Diameter is slot 9, between MaxLevel (8) and MinVol (10); the properties are not
        /// declared in slot order.
        /// </summary>
        public object Diameter
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[9]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 9, value);
            }
        }

        public object Elev
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[5]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 5, value);
            }
        }

        public object InitialLevel
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[6]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 6, value);
            }
        }

        public object InitialQuality
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[15]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 15, value);
            }
        }

        public object MaxLevel
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[8]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 8, value);
            }
        }

        public object MinLevel
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[7]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 7, value);
            }
        }

        public object MinVol
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[10]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 10, value);
            }
        }

        /// <summary>
        /// This slot holds a curve name, so it is read back as the raw string and written with
        /// SetNameField rather than a numeric write.
        /// </summary>
        public string VolCurve
        {
            get
            {
                return this.TheNode.Data[11];
            }
            set
            {
                base.SetNameField(ModelConstants.TankColumnList(), 11, value);
            }
        }

        /// <summary>
        /// Index 0x13 is 19, the slot after SourceType at 0x12 (18).
        /// </summary>
        public string CanOverflow
        {
            get
            {
                return this.TheNode.Data[0x13];
            }
            set
            {
                // The version check runs before the write, so on an older engine the exception
                // leaves the slot unchanged.
                CheckVersion2_2(base.Project, "CanOverflow");
                base.SetListField(ModelConstants.TankColumnList(), 0x13, ModelConstants.YesNoValues, value);
            }
        }

        public string MixingModel
        {
            get
            {
                return this.TheNode.Data[12];
            }
            set
            {
                // The allowed values passed for slot 12 are ModelConstants.MixingModelNames.
                base.SetListField(ModelConstants.TankColumnList(), 12, ModelConstants.MixingModelNames, value);
            }
        }

        public object MixingFrac
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[13]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 13, value);
            }
        }

        public object ReactionCoeff
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[14]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 14, value);
            }
        }

        /// <summary>
        /// The hex indexes 0x10, 0x11 and 0x12 used here are slots 16, 17 and 18, which follow
        /// InitialQuality at 15.
        /// </summary>
        public object SourceQuality
        {
            get
            {
                return AppHelpers.ToNumberObject(this.TheNode.Data[0x10]);
            }
            set
            {
                base.SetValueField(ModelConstants.TankColumnList(), 0x10, value);
            }
        }

        public string SourcePattern
        {
            get
            {
                return this.TheNode.Data[0x11];
            }
            set
            {
                base.SetNameField(ModelConstants.TankColumnList(), 0x11, value);
            }
        }

        public string SourceType
        {
            get
            {
                return this.TheNode.Data[0x12];
            }
            set
            {
                base.SetListField(ModelConstants.TankColumnList(), 0x12, ModelConstants.QualityParamNames, value);
            }
        }
    }
}
