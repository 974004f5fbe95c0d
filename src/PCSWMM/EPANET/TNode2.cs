/*
 * Serves as the shared node class for junctions, reservoirs and tanks, choosing behavior by
 * ObjType: 0 junction, 1 reservoir, 2 tank. Each type picks its own column list from
 * ModelConstants, which drives field definitions, field writes and the sub-type code, and its own
 * script wrapper. Values live in a 20-slot Data array whose slot 3 holds comment text, and
 * GetFieldIndex maps numbered input fields onto these slots. For any other ObjType the type
 * switches return null, -1 or false, and GetFieldDefinitions also shows a message.
 */
using PCSWMM.LyrProp;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM.EPANET
{
    [Serializable]
    public class TNode2 : TBaseNode
    {
        /// <summary>
        /// Empty when slot 3 is empty, otherwise prefixed with ';' so it can follow data on an
        /// input line as a comment.
        /// </summary>
        public string Comments
        {
            get
            {
                if (string.IsNullOrEmpty(Data[3]))
                {
                    return string.Empty;
                }
                return ";" + Data[3];
            }
        }

        public TNode2()
        {
            InitializeData();
        }

        public TNode2(int objType)
            : base(objType)
        {
            InitializeData();
        }

        /// <summary>
        /// Called from both constructors; 20 slots cover every slot index used by the node and
        /// junction code, the highest being 16.
        /// </summary>
        protected override void InitializeData()
        {
            Data = new string[20];
            UncertainData = new int[8];
        }

        /// <summary>
        /// MakeEditable's result replaces the parameter, so the field writes and the base call both
        /// act on the editable shape. Nothing is written when shape is null or the ObjType has no
        /// column list.
        /// </summary>
        internal override void WriteShapeFields(TGIS_Shape shape, List<TField> fields = null)
        {
            FieldCatalog.FieldDefinition[] array = GetFieldDefinitions();
            if (shape != null && array != null)
            {
                shape = shape.MakeEditable();
                WriteFieldsToShape(array, shape);
                base.WriteShapeFields(shape, fields);
            }
        }

        internal override FieldCatalog.FieldDefinition[] GetFieldDefinitions()
        {
            FieldCatalog.FieldDefinition[] result = null;
            switch (ObjType)
            {
                case 0:
                    result = ModelConstants.JunctionColumnList();
                    break;
                case 1:
                    result = ModelConstants.ReservoirColumnList();
                    break;
                case 2:
                    result = ModelConstants.TankColumnList();
                    break;
                default:
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2644"), ObjType), MessageBoxIcon.Hand);
                    break;
            }
            return result;
        }

        internal override PCSWMM.Scripts.PyVisualObject CreatePyVisualObject(TBaseProject project)
        {
            switch (ObjType)
            {
                case 0:
                    return new PCSWMM.Scripts.PyEPANETJunction(this, project);
                case 1:
                    return new PCSWMM.Scripts.PyEPANETReservoir(this, project);
                case 2:
                    return new PCSWMM.Scripts.PyEPANETTank(this, project);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The code is the length of the type's column list, so a junction yields the junction
        /// column count.
        /// </summary>
        internal override int GetSubTypeCode()
        {
            int result;
            switch (ObjType)
            {
                case 0:
                    result = ModelConstants.JunctionColumnList().Length;
                    break;
                case 1:
                    result = ModelConstants.ReservoirColumnList().Length;
                    break;
                case 2:
                    result = ModelConstants.TankColumnList().Length;
                    break;
                default:
                    result = -1;
                    break;
            }
            return result;
        }

        internal override int GetShapeLayerType()
        {
            return ObjType;
        }

        /// <summary>
        /// Both this and GetLayerName index arrays by ObjType, so ObjType must be a valid index
        /// into them.
        /// </summary>
        internal override string GetTableName()
        {
            return ModelConstants.ObjectGroupNames[ObjType];
        }

        internal override string GetLayerName()
        {
            return ModelConstants.InletLabelList()[ObjType];
        }

        /// <summary>
        /// index selects the column definition, and SetNodeField also receives it with the type
        /// code and value; unknown types return false.
        /// </summary>
        internal override bool WriteFieldValue(int index, string value)
        {
            var result = false;
            switch (ObjType)
            {
                case 0:
                    result = SwmmFieldWriter.SetNodeField(0, this, ModelConstants.JunctionColumnList()[index], index, value);
                    break;
                case 1:
                    result = SwmmFieldWriter.SetNodeField(1, this, ModelConstants.ReservoirColumnList()[index], index, value);
                    break;
                case 2:
                    result = SwmmFieldWriter.SetNodeField(2, this, ModelConstants.TankColumnList()[index], index, value);
                    break;
            }
            return result;
        }

        /// <summary>
        /// A fieldIndex of -99 with a valid layer type returns slot 3, the comment slot, before the
        /// type switch runs; handled is left false.
        /// </summary>
        protected override int GetFieldIndex(ref int fieldIndex, string[] values, out bool handled)
        {
            int result = -1;
            handled = false;
            if (fieldIndex == -99 && AppContext.MainForm.IsValidLayerType(ObjType))
            {
                return 3;
            }
            switch (ObjType)
            {
                case 0:
                    result = GetJunctionFieldIndex(fieldIndex);
                    break;
                case 1:
                    result = GetReservoirFieldIndex(fieldIndex);
                    break;
                case 2:
                    result = GetTankFieldIndex(fieldIndex);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Fields 1 to 3 map to slots 5 to 7, the Elev, Demand and Pattern slots of
        /// TJunc.TConstants; field 2 gives 6, anything else -1.
        /// </summary>
        private int GetJunctionFieldIndex(int fieldIndex)
        {
            int result = -1;
            switch (fieldIndex)
            {
                case 1:
                    result = 5;
                    break;
                case 2:
                    result = 6;
                    break;
                case 3:
                    result = 7;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Only fields 1 and 2 map, to slots 5 and 6.
        /// </summary>
        private int GetReservoirFieldIndex(int fieldIndex)
        {
            int result = -1;
            switch (fieldIndex)
            {
                case 2:
                    result = 6;
                    break;
                case 1:
                    result = 5;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Fields 1 through 7 map to slots 5 through 11, each four higher; field 4 gives 8.
        /// </summary>
        private int GetTankFieldIndex(int fieldIndex)
        {
            int result = -1;
            switch (fieldIndex)
            {
                case 1:
                    result = 5;
                    break;
                case 2:
                    result = 6;
                    break;
                case 3:
                    result = 7;
                    break;
                case 4:
                    result = 8;
                    break;
                case 5:
                    result = 9;
                    break;
                case 6:
                    result = 10;
                    break;
                case 7:
                    result = 11;
                    break;
            }
            return result;
        }

        /// <summary>
        /// A fixed slot per type; for every type GetSecondaryIndex returns one above it (10 and 11,
        /// 7 and 8, 15 and 16).
        /// </summary>
        internal override int GetPrimaryIndex()
        {
            int result = -1;
            switch (ObjType)
            {
                case 0:
                    result = 10;
                    break;
                case 1:
                    result = 7;
                    break;
                case 2:
                    result = 15;
                    break;
            }
            return result;
        }

        internal override int GetSecondaryIndex()
        {
            int result = -1;
            switch (ObjType)
            {
                case 0:
                    result = 11;
                    break;
                case 1:
                    result = 8;
                    break;
                case 2:
                    result = 16;
                    break;
            }
            return result;
        }
    }
}
