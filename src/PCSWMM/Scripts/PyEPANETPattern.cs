/*
 * Exposes a pattern's description and its list of multipliers to scripts. The multipliers are kept
 * as strings on the pattern and returned to scripts as parsed floats.
 */
using System.Collections.Generic;
using PCSWMM.EPANET;

namespace PCSWMM.Scripts
{
    public class PyEPANETPattern:PyNonVisualObject
    {
        TPattern pattern;
        internal override void SetObject(TObject obj, TBaseProject project)
        {
            pattern = obj as TPattern;
            base.SetObject(obj, project);
        }

        public string Description
        {
            get { return pattern.Comment; }
            set { pattern.Comment = value; }
        }
        public object Multipliers
        {
            get { return getData(); }
            set { setData(value); }
        }

        /// <summary>
        /// Each stored string is parsed with ParseFloatOrZero and boxed into the returned object
        /// array.
        /// </summary>
        object[] getData()
        {
            List<object> lstPairs = new List<object>();
            for (int i = 0; i < pattern.Multipliers.Count; i++)
            {
                lstPairs.Add(AppHelpers.ParseFloatOrZero(pattern.Multipliers[i]));
            }
            return lstPairs.ToArray();
        }
        void setData(object data)
        {
            // Every entry is validated before the list is cleared, so a non-number anywhere
            // leaves the pattern's multipliers as they were.
            List<object> lstPairs = PCSWMMpy.GetArray<object>(data);
            foreach (object value in lstPairs)
                PyValidate.CheckNumber(value);
            pattern.Multipliers.Clear();
            for (int i = 0; i < lstPairs.Count; i++)
            {
                // Each value is stored with ToString, so a script's number is kept as its .NET
                // text form.
                pattern.Multipliers.Add(lstPairs[i].ToString());
            }
            Changed();
        }
    }
}
