/*
 * Gives scripts access to a curve as paired X and Y lists that stay matched by index. Assigning
 * Data replaces the whole curve, while add_data and delete_data change one point; each change that
 * takes effect calls Changed.
 */
using System.Collections.Generic;
using System;
using IronPython.Runtime;

namespace PCSWMM.Scripts
{
    public class PyCurve:PyNonVisualObject
    {
        internal TCurve curve;
        internal override void SetObject(TObject obj, TBaseProject project)
        {
            curve = obj as TCurve;
            base.SetObject(obj, project);
        }
        public string Description { get { return curve.Comment; } set { curve.Comment = value; } }
        public object Data 
        {
            get { return getData(); }
            set { setData(value); }
        }

        /// <summary>
        /// Both lists are cleared before being refilled, so the assigned pairs replace the whole
        /// curve and the two lists keep the same length.
        /// </summary>
        void setData(object value)
        {
            List<PyPair> lstPairs = PCSWMMpy.GetArray<PyPair>(value);
            curve.Xdata.Clear();
            curve.Ydata.Clear();
            for (int i = 0; i < lstPairs.Count; i++) { 
                curve.Xdata.Add(AppHelpers.ToDoubleOrZero(lstPairs[i].X));
                curve.Ydata.Add(AppHelpers.ToDoubleOrZero(lstPairs[i].Y));
            }
            this.Changed();
        }

        /// <summary>
        /// Pairs entry i of Xdata with entry i of Ydata; the array length follows Xdata.
        /// </summary>
        PyPair[] getData()
        {
            PyPair[] result = new PyPair[curve.Xdata.Count];
            for (int i=0;i<curve.Xdata.Count;i++)
            {
                result[i] = new PyPair(curve.Xdata[i],curve.Ydata[i]);
            }
            return result;
        }

        public void add_data(object station, object elevation)
        {
            // Both values are checked before either list grows, so a bad elevation does not leave
            // an unmatched station behind.
            PyValidate.CheckNumber(station);
            PyValidate.CheckNumber(elevation);
            curve.Xdata.Add(AppHelpers.ToDoubleOrZero(station));
            curve.Ydata.Add(AppHelpers.ToDoubleOrZero(elevation));
            this.Changed();
        }
        /// <summary>
        /// Removes only the first point whose X and Y both exactly equal the given values. With no
        /// match nothing changes and Changed is not called.
        /// </summary>
        public void delete_data(object station, object elevation)
        {
            PyValidate.CheckNumber(station);
            PyValidate.CheckNumber(elevation);
            double _station = AppHelpers.ToDoubleOrZero(station);
            double _elevation = AppHelpers.ToDoubleOrZero(elevation);
            int ind = 0;
            for (;ind < curve.Xdata.Count; ind++)
            {
                if (_station == curve.Xdata[ind] && _elevation == curve.Ydata[ind])
                    break;
            }
            if (ind >= curve.Xdata.Count) return;
            curve.Xdata.RemoveAt(ind);
            curve.Ydata.RemoveAt(ind);
            this.Changed();
        }

    }
}
