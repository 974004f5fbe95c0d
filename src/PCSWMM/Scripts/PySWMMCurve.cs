using System;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// This class is used in Python for scripting and is NOT used in the PCSWMM app.
    /// </summary>
    public class PySWMMCurve : PyCurve
    {
        const string TYPE = "TYPE";

        public override string ToString()
        {
            return Name + ", " + Type;
        }

        /// <summary>
        /// Get curve type (Storage, Shape, Divider, Diversion, Tide, pump Type1, Pump type2, Pump Type3 or Pump Type4).
        /// </summary>
        public string Type
        {
            get
            {
                // Pump curves report the pump kind name instead of their stored CurveType.
                if (curve.ObjType == ObjectType.PumpCurve)
                {
                    return FormCurve.CurveKindNames[2]; //Pump
                }
                else
                {
                    return curve.CurveType;
                }
            }
        }

        /// <summary>
        /// Get or set the Pump curve type (TYPE1 to TYPE5), only applies to Pump Curves.
        /// </summary>
        public string PumpType
        {
            get
            {
                // CurveCode is zero-based, so a code of 0 reads as TYPE1 and 4 reads as TYPE5.
                int v1 = curve.CurveCode + 1;
                return TYPE + v1.ToString();
            }
            set
            {
                int v1;
                if (curve.ObjType == ObjectType.PumpCurve)
                {
                    v1 = 0;
                    if (value.StartsWith(TYPE, StringComparison.OrdinalIgnoreCase))
                    {
                        // The text after the four-letter "TYPE" prefix is parsed; a missing or
                        // non-numeric suffix gives 0 and is rejected below.
                        v1 = AppHelpers.ToIntOrZero(value.Substring(4));
                    }

                    if (v1 >= 1 && v1 <= 5)
                    {
                        // TYPE5 needs SWMM 5.2.1 or later, but only for the current project.
                        if (v1 == 5 && IsCurrentProject)
                        {
                            if (!AppContext.MainForm.IsSwmm521OrLater()) //5.2.1
                            {
                                throw new Exception("TYPE5 only applies to SWMM5.2.1 or later.");
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid pump curve type: " + value);
                    }
                }
                else
                {
                    throw new Exception(curve.ID + AppConstants.ColonSeparator() + "PumpType applies to pump curve only.");
                }

                // Both the zero-based code and the kind name plus number are updated, so Type and
                // PumpType stay consistent.
                curve.CurveCode = v1 - 1;
                curve.CurveType = FormCurve.CurveKindNames[2] + v1.ToString();

                Changed();
            }
        }
    }
}
