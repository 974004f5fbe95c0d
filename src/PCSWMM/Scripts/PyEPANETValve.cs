/*
 * Exposes a valve link's stored columns as script properties; getters read TheLink.Data at fixed
 * indices 5 to 10, and setters hand ModelConstants.ValveColumnList() and the same index to the
 * base-class setters.
 */
using IronPython.Runtime.Operations;

namespace PCSWMM.Scripts
{
    public class PyEPANETValve: PyLink
    { 
        internal PyEPANETValve(TLink link, TBaseProject project):base(link, project) {  }
        /// <summary>
        /// Numeric columns are stored as text and parsed on every read through ParseDoubleOrZero.
        /// </summary>
        public object Diameter { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[5]); } set { SetValueField(ModelConstants.ValveColumnList(), 5, value); } }
        /// <summary>
        /// The setter is also given ModelConstants.ValveTypeCodes as the value list.
        /// </summary>
        public string Type { get { return TheLink.Data[6]; } set { SetListField(ModelConstants.ValveColumnList(), 6, ModelConstants.ValveTypeCodes, value); } }
        public object Setting { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[7]); } set { SetValueField(ModelConstants.ValveColumnList(), 7, value); } }
        public string HeadLossCurve { get { return TheLink.Data[8]; } set { SetNameField(ModelConstants.ValveColumnList(), 8, value); } }      
        public object LossCoeff { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[9]); } set { SetValueField(ModelConstants.ValveColumnList(), 9, value); } }
        public string FixedStatus { get { return TheLink.Data[10]; } set { SetListField(ModelConstants.ValveColumnList(), 10, ModelConstants.StatusValues, value); } }
    }
}
