/*
 * Holds a curve as two parallel lists of X and Y values, with a type string, a comment and a
 * numeric code. It can copy itself and turn its type string into an object type code. SetCurveType
 * stores the text and derives ObjType from where the text falls in FormCurve.CurveKindNames.
 * GetCurveTypeIndex looks the same text up in a different table, ModelConstants.LossTypeNames.
 */
namespace PCSWMM
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    [Serializable]
    public class TCurve : TObject
    {
        public string Comment;
        public string CurveType;
        public int CurveCode;
        /// <summary>
        /// Xdata and Ydata are parallel, so point i is (Xdata[i], Ydata[i]). Clone reads Ydata at
        /// every Xdata index, so the two lists must stay the same length.
        /// </summary>
        public List<double> Xdata;
        public List<double> Ydata;

        public TCurve()
        {
            this.ObjType = 7;
            this.Initialize();
        }

        public TCurve(int objType)
        {
            this.ObjType = objType;
            this.Initialize();
        }

        /// <summary>
        /// Both constructors call this after setting ObjType. ID, CurveType and Comment start as
        /// empty strings, not null.
        /// </summary>
        private void Initialize()
        {
            this.ID = string.Empty;
            this.Xdata = new List<double>();
            this.Ydata = new List<double>();
            this.CurveCode = 0;
            this.CurveType = string.Empty;
            this.Comment = string.Empty;
        }

        public override TObject Clone()
        {
            TCurve copy = new TCurve(this.ObjType);
            copy.ID = this.ID;
            copy.CurveCode = this.CurveCode;
            copy.Comment = this.Comment;
            copy.CurveType = this.CurveType;
            for (int i = 0; i < this.Xdata.Count; i++)
            {
                copy.Xdata.Add(this.Xdata[i]);
                copy.Ydata.Add(this.Ydata[i]);
            }
            return copy;
        }

        internal void SetCurveType(string curveType)
        {
            this.CurveType = curveType;
            // A match inside the name table sets ObjType to index + 14, so the first name gives
            // 14. No match, or an index outside the table, sets ObjType to -1.
            int index = AppHelpers.FindPrefixIndex(curveType, FormCurve.CurveKindNames, 4);
            if ((index >= 0) && (index < FormCurve.CurveKindNames.Length))
            {
                this.ObjType = index + 14;
            }
            else
            {
                this.ObjType = -1;
            }
        }

        internal int GetCurveTypeIndex()
        {
            return AppHelpers.FindPrefixIndex(this.CurveType, ModelConstants.LossTypeNames, 4);
        }
    }
}
