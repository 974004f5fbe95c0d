/*
 * Represents one network link whose ObjType picks its kind: 3 is a pipe, 4 a pump and 5 a valve,
 * as the inline case comments mark them. Field values live in the inherited Data string array;
 * InitializeData sizes it from the matching defaults array, and slot 3 holds comment text. Each
 * override switches on ObjType to choose the column list, field count, Python wrapper, data slot
 * or depth source for that kind. For any other type they return null, -1, 0 or false.
 * GetFieldIndex turns attribute ids into Data slots, and for valves it also needs the valve type
 * code.
 */
using PCSWMM.Scripts;
using System;

namespace PCSWMM.EPANET
{
    [Serializable]
    public class TLink2 : TLink
    {
        public string Comments
        {
            get
            {
                // Null or empty comment text gives an empty string. Otherwise a leading ';' is
                // added, so "main line" becomes ";main line".
                if (string.IsNullOrEmpty(this.Data[3]))
                {
                    return string.Empty;
                }
                else
                {
                    return ";" + this.Data[3];
                }
            }
        }

        public override bool IsPipe
        {
            get { return (this.ObjType == 3); }
        }

        public TLink2()
            : base()
        {            
        }
        public TLink2(int Type)
            : base(Type)
        {           
        }

        /// <summary>
        /// Only the three link kinds get a new array. For any other ObjType, Data keeps whatever it
        /// held before.
        /// </summary>
        protected override void InitializeData()
        {
            switch (this.ObjType)
            {               
                case 3: this.Data = new string[ModelConstants.PipeDefaults.Length]; break; // PIPE
                case 4: this.Data = new string[ModelConstants.PumpDefaults.Length]; break; // PUMP
                case 5: this.Data = new string[ModelConstants.ValveDefaults.Length]; break; // VALVE                            
            }
        }

        /// <summary>
        /// These three overrides give the same fixed answers for every link kind: not irregular, no
        /// curve type and no shape name.
        /// </summary>
        internal override bool IsIrregular()
        {
            return false;
        }

        internal override bool IsValidCurveType()
        {
            return false;
        }

        internal override string GetShapeName()
        {
            return string.Empty;
        }

        internal override int GetTypeIndex()
        {
            return this.ObjType;
        }

        internal override string GetTypeName()
        {
            // ObjType is used directly as the index into ObjectGroupNames, so a value outside that
            // array throws.
            return ModelConstants.ObjectGroupNames[this.ObjType];
        }

        internal override FieldCatalog.FieldDefinition[] GetFieldDefinitions()
        {
            FieldCatalog.FieldDefinition[] lf = null;
            switch (this.ObjType)
            {
                default:
                    // For an unknown type the user sees a localized message and the method returns
                    // null, so callers must handle a null list.
                    FormMessage.ShowTextWithCaption(Localizer2.GetLocalizedString("368"), null);
                    break;
                case 3: lf = ModelConstants.PipeColumnList(); break; // PIPE
                case 4: lf = ModelConstants.PumpColumnList(); break; // PUMP
                case 5: lf = ModelConstants.ValveColumnList(); break; // VALVE
            }

            return lf;
        }

        internal override int GetFieldCount()
        {
            int num;
            switch (this.ObjType)
            {
                default:
                    // -1 marks an unknown link type and is not a real count.
                    num = -1;
                    break;
                case 3: num = ModelConstants.PipeColumnList().Length; break; // PIPE
                case 4: num = ModelConstants.PumpColumnList().Length; break; // PUMP
                case 5: num = ModelConstants.ValveColumnList().Length; break; // VALVE
            }

            return num;
        }

        internal override PyLink CreatePyLink(TBaseProject model)
        {
            switch (this.ObjType)
            {
                default:
                    return null;
                case 3: return new PyEPANETPipe(this, model);
                case 4: return new PyEPANETPump(this, model);
                case 5: return new PyEPANETValve(this, model);
            }
        }

        internal static bool HasStatusKeyword(string[] data)
        {
           // The data array must have at least seven entries. The null-conditional call keeps an
           // empty slot 6 from throwing, and the value is upper-cased first, so case does not
           // matter in the match.
           return  (data[6]?.ToUpper() == ModelConstants.ValveTypeCodes[5]);
        }

        internal override double GetMaxDepth()
        {
            // Pipes read Data[6], which is the slot for pipe attribute 4. Valves read Data[5], the
            // slot for valve attribute 3. Pumps and other types return 0.0, and the helper's name
            // says unparsable text also gives zero.
            double length = 0.0;
            switch (this.ObjType)
            {
                case 3: length = AppHelpers.ParseDoubleOrZero(Data[6]); break; // PIPE
                case 5: length = AppHelpers.ParseDoubleOrZero(Data[5]); break; // VALVE
            }
            return length;
        }

        protected override int GetFieldIndex(int AttrID, string strValve)
        {
            // Returns -1 when the type is not a link kind or the attribute id is not mapped.
            // strValve matters only for valves.
            int dataIndex = -1;
            switch (this.ObjType)
            {
                case 3: dataIndex = EPANET_PIPEDataIndex(AttrID); break; // PIPE
                case 4: dataIndex = EPANET_PUMPDataIndex(AttrID); break; // PUMP
                case 5: dataIndex = Get_VALVEDataIndex(AttrID, strValve); break; // VALVE
            }
            return dataIndex;
        }

        private int EPANET_PIPEDataIndex(int AttrID)
        {
            int dataIndex = -1;
            // Attribute ids 1 and 2 map straight to slots 1 and 2, then ids 3–7 map to slots 5–9,
            // skipping slots 3 and 4. For example, AttrID 4 gives slot 6.
            switch (AttrID)
            {
                case 1:
                    dataIndex = 1;
                    break;
                case 2:
                    dataIndex = 2;
                    break;
                case 3:
                    dataIndex = 5;
                    break;
                case 4:
                    dataIndex = 6;
                    break;
                case 5:
                    dataIndex = 7;
                    break;
                case 6:
                    dataIndex = 8;
                    break;
                case 7:
                    dataIndex = 9;
                    break;
            }
            return dataIndex;
        }

        private int EPANET_PUMPDataIndex(int AttrID)
        {
            int dataIndex = -1;
            switch (AttrID)
            {
                case 1:
                    dataIndex = 1;
                    break;
                case 2:
                    dataIndex = 2;
                    break;
                // Attribute 3 is listed but sets no slot, so it returns -1 just like any unmapped
                // id.
                case 3:
                    break;
            }

            return dataIndex;
        }

        private int Get_VALVEDataIndex(int AttrID, string strValve)
        {
            int dataIndex = -1;
            switch (AttrID)
            {
                case 1:
                    dataIndex = 1;
                    break;
                case 2:
                    dataIndex = 2;
                    break;
                case 3:
                    dataIndex = 5;
                    break;
                case 4:
                    dataIndex = 6;
                    break;
                case 5:
                    // The data slot depends on the valve's type code, compared without regard to
                    // case. A strValve that matches ValveTypeCodes[5] reads slot 8; any other
                    // code, or null, reads slot 7.
                    if (strValve?.ToUpper() == ModelConstants.ValveTypeCodes[5])
                    {
                        dataIndex = 8;
                    }
                    else
                    {
                        dataIndex = 7;
                    }
                    break;
                case 6: 
                    dataIndex = 9;
                    break;
            }

            return dataIndex;
        }

        internal override bool ApplyFieldValue(int i, string strValue)
        {
            bool epanet;
            switch (this.ObjType)
            {
                // i must be a valid index into the kind's column list, or the indexing throws. The
                // last argument passed to the writer is always false here.
                case 3: epanet = SwmmFieldWriter.ApplyLinkValue(this.ObjType, this, ModelConstants.PipeColumnList()[i], i, strValue, false); break;
                case 4: epanet = SwmmFieldWriter.ApplyLinkValue(this.ObjType, this, ModelConstants.PumpColumnList()[i], i, strValue, false); break;
                case 5: epanet = SwmmFieldWriter.ApplyLinkValue(this.ObjType, this, ModelConstants.ValveColumnList()[i], i, strValue, false); break;
                // Unknown link types report that no value was applied.
                default: epanet = false; break;
            }
            return epanet;
        }

    } // class
}
