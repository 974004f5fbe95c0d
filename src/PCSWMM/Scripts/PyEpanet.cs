namespace PCSWMM.Scripts
{
    /// <summary>
    /// An object representing EPANET Pipe
    /// </summary>
    public class PyEPANETPipe : PyLink
    {
        /// <summary>
        /// Each property reads TheLink.Data at a fixed index and passes the same index to its
        /// setter with PipeColumnList, so the getter and setter indices must change together.
        /// Number fields are read through ParseDoubleOrZero and typed object, while InitialStatus
        /// returns the raw Data text and is checked against PipeStatusOptions. The constructor is
        /// internal, so scripts receive pipes from the host and cannot create them.
        /// </summary>
        internal PyEPANETPipe(PCSWMM.TLink link, PCSWMM.TBaseProject project) : base(link, project) { }

        /// <summary>
        /// Pipe length (ft or m)
        /// </summary>
        public object Length { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[5]); } set { SetValueField(ModelConstants.PipeColumnList(), 5, value); } }
        /// <summary>
        /// Diameter (in or mm)
        /// </summary>
        public object Diameter { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[6]); } set { SetValueField(ModelConstants.PipeColumnList(), 6, value); } }
        /// <summary>
        /// Roughness coeff.
        /// </summary>
        public object Roughness { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[7]); } set { SetValueField(ModelConstants.PipeColumnList(), 7, value); } }
        /// <summary>
        /// Loss coeff.
        /// </summary>
        public object LossCoeff { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[8]); } set { SetValueField(ModelConstants.PipeColumnList(), 8, value); } }
        /// <summary>
        /// Pipe initial status
        /// </summary>
        public string InitialStatus { get { return TheLink.Data[9]; } set { SetListField(ModelConstants.PipeColumnList(), 9, ModelConstants.PipeStatusValues, value); } }
        /// <summary>
        /// Bulk coeff
        /// </summary>
        public object BulkCoeff { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[10]); } set { SetValueField(ModelConstants.PipeColumnList(), 10, value); } }
        /// <summary>
        /// Wall coeff
        /// </summary>
        public object WallCoeff { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[11]); } set { SetValueField(ModelConstants.PipeColumnList(), 11, value); } }

    }

    /// <summary>
    /// An object representing EPANET Pump
    /// </summary>
    public class PyEPANETPump : PyLink
    {
        /// <summary>
        /// Pump fields occupy Data[5] to Data[12], one slot more than pipes, and every setter takes
        /// PumpColumnList with the same index its getter reads. Curve and pattern names are
        /// returned as stored text and set through SetNameField. InitialStatus is checked against
        /// OpenClosedValues rather than the pipe status options, so the two link types accept
        /// different status sets.
        /// </summary>
        internal PyEPANETPump(PCSWMM.TLink link, PCSWMM.TBaseProject project) : base(link, project) { }

        /// <summary>
        /// Pump curve name
        /// </summary>
        public string PumpCurve { get { return TheLink.Data[5]; } set { SetNameField(ModelConstants.PumpColumnList(), 5, value); } }
        /// <summary>
        /// Pump Power (kW)
        /// </summary>
        public object Power { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[6]); } set { SetValueField(ModelConstants.PumpColumnList(), 6, value); } }
        /// <summary>
        /// Pump initial speed setting
        /// </summary>
        public object Speed { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[7]); } set { SetValueField(ModelConstants.PumpColumnList(), 7, value); } }
        /// <summary>
        /// Pump speed pattern name
        /// </summary>
        public string Pattern { get { return TheLink.Data[8]; } set { SetNameField(ModelConstants.PumpColumnList(), 8, value); } }
        /// <summary>
        /// Pump initial status
        /// </summary>
        public string InitialStatus { get { return TheLink.Data[9]; } set { SetListField(ModelConstants.PumpColumnList(), 9, ModelConstants.OpenClosedValues, value); } }
        /// <summary>
        /// Pump effieciency curve name
        /// </summary>
        public string EfficiencyCurve { get { return TheLink.Data[10]; } set { SetNameField(ModelConstants.PumpColumnList(), 10, value); } }
        /// <summary>
        /// Pump energy price
        /// </summary>
        public object EnergyPrice { get { return AppHelpers.ParseDoubleOrZero(TheLink.Data[11]); } set { SetValueField(ModelConstants.PumpColumnList(), 11, value); } }
        /// <summary>
        /// Pump energy price pattern name
        /// </summary>
        public string PricePattern { get { return TheLink.Data[12]; } set { SetNameField(ModelConstants.PumpColumnList(), 12, value); } }

    }

}
