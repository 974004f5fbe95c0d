/*
 * Exposes three numeric slots of an LID control's drain mat layer array as properties. Reads parse
 * the stored text to a double, or give zero when it doesn't parse. Writes go through the owning
 * control's SetValue with the slot index.
 */
namespace PCSWMM.Scripts
{
    /// <summary>
    /// Describes the properties of an drain matric layer
    /// </summary>
    public class PyLIDDrainMatLayer
    {
        PyLIDControl objLID;
        LidSection.TLID TheLID;

        internal PyLIDDrainMatLayer(PyLIDControl LID)
        {
            this.objLID = LID;
            // The setters pass this cached LID's DrainMatLayer field by reference, so SetValue can
            // write straight into it.
            this.TheLID = LID.TheLID;
        }

        public object Thickness
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainMatLayer[0]); }
            set { objLID.SetValue(ref TheLID.DrainMatLayer, 0, value); }
        }
        public object VoidFrac
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainMatLayer[1]); }
            set { objLID.SetValue(ref TheLID.DrainMatLayer, 1, value); }
        }
        public object Roughness
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainMatLayer[2]); }
            set { objLID.SetValue(ref TheLID.DrainMatLayer, 2, value); }
        }
    }
}
