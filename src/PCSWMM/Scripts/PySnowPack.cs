/*
 * Exposes a snowpack's plowing settings and its three per-surface parameter groups to scripts.
 * SetObject must run before any property is used, because it captures the underlying snowpack and
 * builds the surface wrappers. Plowing values live in a text array: slot 0 is a depth, slots 1 to
 * 5 are fractions checked by Check1, and slot 6 is a subcatchment name. Each setter validates,
 * stores text and calls Changed.
 */
using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Allows scripting of project's snow pacck objects
    /// </summary>
    public class PySnowPack : PyNonVisualObject
    {
        internal TSnowpack Snowpack { get; private set; }
        internal override void SetObject(TObject obj, TBaseProject project)
        {
            // Snowpack must be assigned before the surfaces are built, because each
            // PySnowPackSurface copies this property in its constructor. Building them first would
            // give them the previous snowpack, or null on the first call.
            this.Snowpack = obj as TSnowpack;
            //Initialize Surfaces
            this.PlowableSurface = new PySnowPackSurface(this, 0);
            // Each index picks the surface's row in the snowpack Data array: 0 plowable, 1
            // impervious, 2 pervious.
            this.ImpervSurface = new PySnowPackSurface(this, 1);
            this.PervSurface = new PySnowPackSurface(this, 2);
            base.SetObject(obj, project);
        }
        public PySnowPackSurface PlowableSurface { get; private set; }
        public PySnowPackSurface ImpervSurface { get; private set; }
        public PySnowPackSurface PervSurface { get; private set; }
        public object PlowableFrac
        {
            get { return AppHelpers.ParseDoubleOrZero(Snowpack.FracPlowable); }
            set
            {
                PyValidate.Check1(value);
                // After Check1, the value's text is stored, or null when the value is null.
                Snowpack.FracPlowable = value?.ToString();
                Changed();
            }
        }
        public object BeginRemovalDepth
        {
            get { return AppHelpers.ParseDoubleOrZero(Snowpack.Plowing[0]); }
            set
            {
                // The depth is stored as the text CheckNumber returns.
                Snowpack.Plowing[0] = PyValidate.CheckNumber(value);
                Changed();
            }
        }
        public object FracOutOfWatershed
        {
            get { return AppHelpers.ParseDoubleOrZero(Snowpack.Plowing[1]); }
            set { setRemovalFraction(1, value); }
        }
        public object FracToImpervArea
        {
            get { return AppHelpers.ParseDoubleOrZero(Snowpack.Plowing[2]); }
            set { setRemovalFraction(2, value); }
        }
        public object FracToPervArea
        {
            get { return AppHelpers.ParseDoubleOrZero(Snowpack.Plowing[3]); }
            set { setRemovalFraction(3, value); }
        }
        public object FracToImmediateMelt
        {
            get { return AppHelpers.ParseDoubleOrZero(Snowpack.Plowing[4]); }
            set { setRemovalFraction(4, value); }
        }
        public object FracToSubcatchment
        {
            get { return AppHelpers.ParseDoubleOrZero(Snowpack.Plowing[5]); }
            set { setRemovalFraction(5, value); }
        }
        public string Subcatchment
        {
            get { return Snowpack.Plowing[6]; }
            set
            {
                PyValidate.CheckName(value);
                Snowpack.Plowing[6] = value;
                Changed();
            }
        }

        private void setRemovalFraction(int attr_Index, Object value)
        {
            PyValidate.Check1(value);
            // The value has just passed Check1, and its text goes into the given plowing slot, one
            // of 1 to 5.
            Snowpack.Plowing[attr_Index] = value.ToString();
            Changed();
        }
    }
}
