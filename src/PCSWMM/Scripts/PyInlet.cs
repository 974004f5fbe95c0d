/*
 * Gives scripts typed access to an inlet's design parameters, each bound to a fixed slot of the
 * object's Data array: grate slots 0 to 4, curb slots 5 to 7, slotted drain slots 8 and 9, and
 * custom curves in 10 and 11. Numeric getters convert the stored string with ToNumberObject, while
 * list and curve properties return it as it is. Setters go through the base class helpers, which
 * validate, store the string and refresh status.
 */
using System;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class PyInlet : PyNonVisualObject
    {
        private TInlet inlet;
        /// <summary>
        /// The typed inlet is cached for Type before the base class stores the object and the
        /// project.
        /// </summary>
        internal override void SetObject(TObject obj, TBaseProject project)
        {
            inlet = obj as TInlet;
            base.SetObject(obj, project);
        }

        public string Type
        {
            get
            {
                // Returns null when the object is not a TInlet.
                return inlet?.GetTypeName();
            }
        }
        #region Grate Inlet Properties

        public string GrateType
        {
            get
            {
                return Object.Data[0];
            }
            set
            {
                // The value is checked against FormInlet.GrateTypeOptions, and the text that
                // PyValidate.CheckList returns is what gets stored.
                SetListProp(0, FormInlet.GrateTypeOptions, value);
            }
        }

        public object GrateLength
        {
            get
            {
                return AppHelpers.ToNumberObject(Object.Data[1]);
            }
            set
            {
                SetVauleProp(1, value);
            }
        }

        public object GrateWidth
        {
            get
            {
                return AppHelpers.ToNumberObject(Object.Data[2]);
            }
            set
            {
                SetVauleProp(2, value);
            }
        }

        public object GrateOpenFrac
        {
            get
            {
                return AppHelpers.ToNumberObject(Object.Data[3]);
            }
            set
            {
                SetVauleProp(3, value);
            }
        }

        public object GrateSplashVelocity
        {
            get
            {
                return AppHelpers.ToNumberObject(Object.Data[4]);
            }
            set
            {
                SetVauleProp(4, value);
            }
        }

        #endregion

        #region Curb Inlet Properties

        public object CurbLength
        {
            get
            {
                return AppHelpers.ToNumberObject(Object.Data[5]);
            }
            set
            {
                SetVauleProp(5, value);
            }
        }

        public object CurbHeight
        {
            get
            {
                return AppHelpers.ToNumberObject(Object.Data[6]);
            }
            set
            {
                SetVauleProp(6, value);
            }
        }

        public string CurbThroatAngle
        {
            get
            {
                return Object.Data[7];
            }
            set
            {
                // Validated against FormInlet.CurbAngleOptions the same way as GrateType.
                SetListProp(7, FormInlet.CurbAngleOptions, value);
            }
        }

        #endregion

        #region Slotted Drain Inlet Properties

        public object SlottedDrainLength
        {
            get
            {
                return AppHelpers.ToNumberObject(Object.Data[8]);
            }
            set
            {
                SetVauleProp(8, value);
            }
        }

        public object SlottedDrainWidth
        {
            get
            {
                return AppHelpers.ToNumberObject(Object.Data[9]);
            }
            set
            {
                SetVauleProp(9, value);
            }
        }

        #endregion

        #region Custom Inlet Input

        public string DiversionCurve
        {
            get
            {
                return Object.Data[10];
            }
            set
            {
                // Curve names pass PyValidate.CheckName before they are stored.
                SetNameProp(10, value);
            }
        }

        public string RatingCurve
        {
            get
            {
                return Object.Data[11];
            }
            set
            {
                SetNameProp(11, value);
            }
        }

        #endregion
        #region Construtions
        /// <summary>
        /// Parameterless; the object is attached later through SetObject.
        /// </summary>
        public PyInlet() : base() { }
        #endregion
    }
}
