/*
 * Gives scripts access to a pump link's curve name, initial status, startup depth and shutoff
 * depth, held at Data positions 5 to 8. Each is written through the PyLink helper suited to its
 * kind of field, using the pump field catalog.
 */
namespace PCSWMM.Scripts
{
    public class PySWMMPump : PyLink
    {
        public string Curve
        {
            get
            {
                return this.TheLink.Data[5];
            }
            set
            {
                this.SetNameField(FieldCatalog.GetPumpFields(), 5, value);
            }
        }
        public string InitialStatus
        {
            get
            {
                return this.TheLink.Data[6];
            }
            set
            {
                // InitialStatus can only be set to an entry of the PumpStatusValues list passed to
                // SetListField.
                this.SetListField(FieldCatalog.GetPumpFields(), 6, FieldCatalog.PumpStatusValues, value);
            }
        }
        /// <summary>
        /// The depth getters return the parsed double boxed as object, so scripts receive a number
        /// rather than the stored text.
        /// </summary>
        public object StartupDepth
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[7]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetPumpFields(), 7, value);
            }
        }
        public object ShutoffDepth
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[8]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetPumpFields(), 8, value);
            }
        }
        internal PySWMMPump(TLink aLink, TBaseProject project)
            : base(aLink, project)
        {
        }
    }
}
