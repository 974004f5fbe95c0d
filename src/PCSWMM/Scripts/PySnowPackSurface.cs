/*
 * Exposes one surface's row of the snowpack's two-dimensional Data text array as seven numeric
 * properties. The row comes from the index the owning PySnowPack passes at construction, and each
 * property's column is its slot, 0 to 6. Getters parse the cell to a double or zero. Setters go
 * through setProp, which validates, writes and marks the project changed.
 */
namespace PCSWMM.Scripts
{
    /// <summary>
    /// Allows scripting of project's snow pacck objects
    /// </summary>
    public class PySnowPackSurface
    {
        private PySnowPack objSnowpack;
        //Reference to project snow pack data
        private TSnowpack snowpack;
        //Surface index; Plowable, Impervious or Pervious
        private int surfaceIndex;

        internal PySnowPackSurface(PySnowPack pySnowPack, int surfaceIndex)
        {
            this.objSnowpack = pySnowPack;
            // The snowpack reference is copied once, so it is whatever the owner held at
            // construction. The owner's SetObject builds new surface objects each time it assigns
            // a snowpack.
            this.snowpack = pySnowPack.Snowpack;
            this.surfaceIndex = surfaceIndex;
        }

        public object MinMeltCoeff
        {
            // For ImpervSurface, with index 1, this reads Data[1, 0].
            get { return AppHelpers.ParseDoubleOrZero(snowpack.Data[surfaceIndex, 0]); }
            set { setProp(0, value); }
        }
        public object MaxMeltCoeff
        {
            get { return AppHelpers.ParseDoubleOrZero(snowpack.Data[surfaceIndex, 1]); }
            set { setProp(1, value); }
        }
        public  object BaseTemperature
        {
            get { return AppHelpers.ParseDoubleOrZero(snowpack.Data[surfaceIndex, 2]); }
            set { setProp(2, value); }
        }
        public  object FracFreeWaterCapacity
        {
            get { return AppHelpers.ParseDoubleOrZero(snowpack.Data[surfaceIndex, 3]); }
            set { setProp(3, value); }
        }
        public object InitialSnowDepth
        {
            get { return AppHelpers.ParseDoubleOrZero(snowpack.Data[surfaceIndex, 4]); }
            set { setProp(4, value); }
        }
        public object InitialFreeWater
        {
            get { return AppHelpers.ParseDoubleOrZero(snowpack.Data[surfaceIndex, 5]); }
            set { setProp(5, value); }
        }
        public object DepthAtFullCover
        {
            get { return AppHelpers.ParseDoubleOrZero(snowpack.Data[surfaceIndex, 6]); }
            set { setProp(6, value); }
        }

        private void setProp(int attr_Index, object value)
        {
            // CheckNumber's text result is written at this surface's row and the given column.
            // Changed is then raised on the owning PySnowPack, which shares the same snowpack.
            snowpack.Data[surfaceIndex, attr_Index] = PyValidate.CheckNumber(value);
            //Trigger the project is changed flags
            objSnowpack.Changed();
        }
    }
}
