/*
 * Exposes an orifice link's stored attributes to scripts as typed properties over the link's Data
 * string array, at positions 5 through 12. Text properties return the stored string as is, while
 * numeric ones return the result of AppHelpers.ParseDoubleOrZero on it, boxed as object. Each
 * setter passes three things to a PyLink helper: the orifice field catalog, the same Data position
 * its getter reads, and the value. Choice fields go through SetListField with a list of allowed
 * values, and numeric fields go through SetValueField.
 */
using System;

namespace PCSWMM.Scripts
{
    public class PyOrifice : PyLink
    {
        public string Type
        {
            get
            {
                return this.TheLink.Data[5];
            }
            set
            {
                // The allowed-value list given here is what a new Type is checked against. Index 5
                // must stay equal to the getter's index, or a written value would not read back.
                this.SetListField(FieldCatalog.GetOrificeFields(), 5, FieldCatalog.OrificeTypeValues, value);
            }
        }
        public string XSection
        {
            get
            {
                return this.TheLink.Data[6];
            }
            set
            {
                this.SetListField(FieldCatalog.GetOrificeFields(), 6, FieldCatalog.OrificeShapeValues, value);
            }
        }
        /// <summary>
        /// Numeric properties are typed object so that a script can assign any value, and checking
        /// and conversion are left to SetValueField.
        /// </summary>
        public object Height
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[7]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetOrificeFields(), 7, value);
            }
        }
        public object Width
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[8]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetOrificeFields(), 8, value);
            }
        }
        public object InletOffset
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[9]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetOrificeFields(), 9, value);
            }
        }
        public object DischargeCoeff
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[10]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetOrificeFields(), 10, value);
            }
        }
        public string FlapGate
        {
            get
            {
                return this.TheLink.Data[11];
            }
            set
            {
                this.SetListField(FieldCatalog.GetOrificeFields(), 11, FieldCatalog.PollutantUnitValues, value);
            }
        }
        public object TimeToOpenOrClose
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(this.TheLink.Data[12]);
            }
            set
            {
                this.SetValueField(FieldCatalog.GetOrificeFields(), 12, value);
            }
        }
        /// <summary>
        /// Internal, so only this assembly can wrap a TLink as an orifice. Both arguments are
        /// handed to PyLink unchanged.
        /// </summary>
        internal PyOrifice(TLink aLink, TBaseProject project)
            : base(aLink, project)
        {
        }
    }
}
