/*
 * Exposes the street cross-section values of the wrapped object as typed properties, each tied to
 * a fixed index in Object.Data. Getters parse the stored text with a zero fallback, and setters
 * write through SetVauleProp.
 */
using System;

namespace PCSWMM.Scripts
{
    public class PyStreet : PyNonVisualObject
    {
        private TStreet street;
        /// <summary>
        /// Stored as "2" for two-sided and "1" otherwise; only a stored value of 2 reads as true.
        /// </summary>
        public bool TwoSided { get{ return AppHelpers.ToIntOrZero(Object.Data[0]) == 2; }  set { string value_string = value ? "2" : "1"; SetVauleProp(0, value_string); } }
        /// <summary>
        /// Typed as object so setters accept any value; getters return the parsed double, or 0 when
        /// parsing fails.
        /// </summary>
        public object RoadWidth { get { return AppHelpers.ParseDoubleOrZero(Object.Data[1]); } set { SetVauleProp(1, value); } }
        public object CurbHeight { get { return AppHelpers.ParseDoubleOrZero(Object.Data[2]); } set { SetVauleProp(2, value); } }
        public object CrossSlope { get { return AppHelpers.ParseDoubleOrZero(Object.Data[3]); } set { SetVauleProp(3, value); } }
        public object StreetRoughness { get { return AppHelpers.ParseDoubleOrZero(Object.Data[4]); } set { SetVauleProp(4, value); } }
        public object GutterDepression { get { return AppHelpers.ParseDoubleOrZero(Object.Data[5]); } set { SetVauleProp(5, value); } }
        public object GutterWidth { get { return AppHelpers.ParseDoubleOrZero(Object.Data[6]); } set { SetVauleProp(6, value); } }
        public object BackingWidth { get { return AppHelpers.ParseDoubleOrZero(Object.Data[7]); } set { SetVauleProp(7, value); } }
        public object BackingSlope { get { return AppHelpers.ParseDoubleOrZero(Object.Data[8]); } set { SetVauleProp(8, value); } }
        public object BackingRoughness { get { return AppHelpers.ParseDoubleOrZero(Object.Data[9]); } set { SetVauleProp(9, value); } }
        internal override void SetObject(TObject tobject, TBaseProject project)
        {
            // The cast throws InvalidCastException if the object is not a TStreet; it runs before
            // the base class stores the object.
            street = (TStreet)tobject;
            base.SetObject(tobject, project);
        }
    }
}
